/*
 * Event data that carries up to four strings (text, data, Spurdaten and a result) to a display
 * handler. The values are fixed at construction and exposed read-only.
 */
using System;

namespace KassePelrivexOrdermanSol
{
    public class DisplayResultEventArgs : EventArgs
    {
        private string text = String.Empty;
        private string data = String.Empty;
        private string spurdaten = String.Empty;
        private string result = String.Empty;

        /// <summary>
        /// Sets Result to empty. A null argument is stored as null; it is not replaced by the empty
        /// default.
        /// </summary>
        public DisplayResultEventArgs(string text, string data, string spurdaten)
        {
            this.text = text;
            this.data = data;
            this.spurdaten = spurdaten;
            result = String.Empty;
        }

        /// <summary>
        /// Same as the three-argument form, but also stores result.
        /// </summary>
        public DisplayResultEventArgs(string text, string data, string spurdaten, string result)
        {
            this.text = text;
            this.data = data;
            this.spurdaten = spurdaten;
            this.result = result;
        }

        public string Text
        {
            get { return text; }
        }

        public string Data
        {
            get { return data; }
        }

        public string Spurdaten
        {
            get { return spurdaten; }
        }

        public string Result
        {
            get { return result; }
        }
    }
}
