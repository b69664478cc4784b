using System;

namespace KassePelrivexOrdermanSol
{
    /// <summary>
    /// Event data of a log entry: the function and class it comes from, the message and, for
    /// error paths, the exception.
    /// </summary>
    public class LogFileArgs : EventArgs
    {
        public readonly string Funktion;
        public readonly string Message;
        public readonly string Klasse;
        public readonly Exception Ex;

        public LogFileArgs(string funktion, string message, string klasse)
        {
            Funktion = funktion;
            Message = message;
            Klasse = klasse;
        }

        public LogFileArgs(Exception ex, string funktion, string message, string klasse)
            : this(funktion, message, klasse)
        {
            Ex = ex;
        }

        public override string ToString()
        {
            string text = string.IsNullOrEmpty(Klasse) ? Message : Klasse + "." + Funktion + ": " + Message;
            if (Ex != null)
            {
                text += " " + Ex.Message;
            }
            return text;
        }
    }
}
