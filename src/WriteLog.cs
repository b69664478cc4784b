using System;

namespace KassePelrivexOrdermanSol
{
    /// <summary>
    /// Writes the program's log lines into the one log file (through NLog, as clsVariablen._logger
    /// does) and raises LogFileEvent for each line, as OrdermanFilePCOM does for its file traffic.
    /// </summary>
    public static class WriteLog
    {
        public static event OrdermanLogFileHandler LogFileEvent;
        private static readonly NLog.Logger _log = NLog.LogManager.GetLogger("WriteLog");

        public static void OnLogFileEvent(object o, LogFileArgs e)
        {
            try
            {
                if (e.Ex != null)
                {
                    _log.Error(e.Ex, e.ToString());
                }
                else
                {
                    _log.Info(e.ToString());
                }
                if (LogFileEvent != null)
                {
                    LogFileEvent(o, e);
                }
            }
            catch (Exception)
            {
                // A log line that can't be written must not end the caller.
            }
        }

        public static void WriteLogFile(LogFileArgs e)
        {
            OnLogFileEvent(new object(), e);
        }

        public static void WriteLogFile(string text)
        {
            WriteLogFile(new LogFileArgs(string.Empty, text, string.Empty));
        }

        /// <summary>
        /// A line about one workstation's handheld.
        /// </summary>
        public static void WriteLogOrderman(string text, string ws)
        {
            WriteLogFile("WS" + ws + " " + text);
        }
    }
}
