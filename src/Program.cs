/*
 * Starts the PC side. It fixes the working folder to the program folder, sends all NLog levels to
 * orderman.log there and reads orderman.ini into clsVariablen. It then either stops with a message
 * when the ini is missing or runs frmOM until that window closes.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;

namespace KassePelrivexOrdermanSol
{
    static class Program
    {
        /// <summary>
        /// Start: the program folder is the working folder (Resources\Sol, the ini and the log lie
        /// there), the log file is set up, orderman.ini is read, then the PC window runs.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Set first, because the log path and the ini path below are built from it.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            NLog.Config.LoggingConfiguration config = new NLog.Config.LoggingConfiguration();
            NLog.Targets.FileTarget logfile = new NLog.Targets.FileTarget("logfile");
            logfile.FileName = Path.Combine(Environment.CurrentDirectory, "orderman.log");
            logfile.Layout = "${longdate} ${level} ${message} ${exception}";
            // Every level goes to the one file, with date, level, message and exception on a
            // single line.
            config.AddRuleForAllLevels(logfile);
            NLog.LogManager.Configuration = config;

            clsReadIni ini = LeseIni(Path.Combine(Environment.CurrentDirectory, "orderman.ini"));
            // The message shows the name that LeseIni stored in clsVariablen.
            if (ini.FilenotExist)
            {
                MessageBox.Show("orderman.ini nicht gefunden: " + clsVariablen.OrdermanIniFileName);
                return;
            }
            Application.Run(new frmOM(ini));
        }

        /// <summary>
        /// Sets up the tables of clsVariablen and copies the settings of orderman.ini into it.
        /// </summary>
        internal static clsReadIni LeseIni(string dateiname)
        {
            clsVariablen._logger = NLog.LogManager.GetLogger("KassePelrivexOrdermanSol");
            // Each call creates new tables, so calling LeseIni again drops what they held.
            clsVariablen.saveLastInst = new Hashtable();
            clsVariablen.saveInstFile = new Hashtable();
            clsVariablen.hashRecordsGa = new Hashtable();
            clsVariablen.hashRecordsBD = new Hashtable();
            clsVariablen.hashRecordsSG = new Hashtable();
            clsVariablen.OrdermanIniFileName = dateiname;

            clsReadIni ini = new clsReadIni(dateiname);
            clsVariablen.Path = ini.Path;
            // A missing PathOM becomes an empty string.
            clsVariablen.PathOM = ini.PathOM ?? string.Empty;
            clsVariablen.LogFunktionON = ini.LogFunktion;
            clsVariablen.LoadLogsFromSol = ini.LoadLogsFromSol;
            clsVariablen.BarBonButton = ini.BarButton;
            clsVariablen.WbonButton = ini.WbonButton;
            clsVariablen.HeaderList = ini.HeaderList;
            clsVariablen.hashKarteList = ini.HashKarteList;
            clsVariablen.hashKarteKurzBez = ini.HashKartenKurzBez;
            // Only when the file exists are its last write time and PRINTIMAGE1 from the
            // [ORDERMAN] section read; otherwise OMIniLastWriteTime and BTPrinterFilename keep
            // their earlier values.
            if (File.Exists(dateiname))
            {
                clsVariablen.OMIniLastWriteTime = File.GetLastWriteTime(dateiname);
                clsVariablen.BTPrinterFilename = new clsIniFile(dateiname).IniReadValue("ORDERMAN", "PRINTIMAGE1");
            }
            return ini;
        }
    }
}
