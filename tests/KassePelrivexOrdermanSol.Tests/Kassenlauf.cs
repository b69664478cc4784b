using System;
using System.IO;
using System.Threading;
using ORDERMAN.OmanDRV.Hermes;

namespace KassePelrivexOrdermanSol.Tests
{
    /// <summary>
    /// The program as its users run it: orderman.ini read by the start code, the driver's manager
    /// joined to the dispatcher as frmOM joins them, handheld 1001 (workstation 001) powered on at
    /// the device console. The test plays the till: it writes pc-om001.txt, the program polls,
    /// and the test reads and takes away om-pc001.txt.
    /// </summary>
    public abstract class Kassenlauf : TestUmgebung
    {
        protected const string Serial = "1001";
        internal OrdermanState State;
        protected HermesManager Manager;
        protected StringWriter Ausgabe = new StringWriter();
        private string _altesVerzeichnis;

        protected Kassenlauf() : this(string.Empty)
        {
        }

        protected Kassenlauf(string weitereIniZeilen)
        {
            _altesVerzeichnis = Environment.CurrentDirectory;
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            clsReadIni ini = LeseIni("[ORDERMAN]\r\nWS001=1001\r\nPATH=" + Austausch + "\r\nPAOM=" + Ordner + "\\om\\KASSE\r\n"
                + weitereIniZeilen + "[ENDE]\r\n");
            State = new OrdermanState(ini);
            Manager = new HermesManager();
            State.Verbinden(Manager);
            Manager.Start(null, TextWriter.Synchronized(Ausgabe));
            Konsole("on " + Serial);
        }

        /// <summary>
        /// One line at the device console, e.g. "tap 1001 btnOk"; returns once the handheld is idle.
        /// </summary>
        protected void Konsole(string zeile)
        {
            Manager.Execute(zeile);
        }

        /// <summary>
        /// The till writes its instruction file; one poll of the program hands it to the handheld.
        /// </summary>
        protected void Kasse(params string[] zeilen)
        {
            Lege("pc-om001.txt", zeilen);
            State.Abfragen();
            Konsole("show " + Serial);
        }

        /// <summary>
        /// What the console printed since the last call.
        /// </summary>
        protected string Bildschirm()
        {
            StringBuilderLeeren();
            return _letzteAusgabe;
        }

        private string _letzteAusgabe = string.Empty;

        private void StringBuilderLeeren()
        {
            lock (Ausgabe)
            {
                _letzteAusgabe = Ausgabe.ToString();
                Ausgabe.GetStringBuilder().Clear();
            }
        }

        /// <summary>
        /// The till takes the answer file away and returns its lines; null when none came within
        /// five seconds.
        /// </summary>
        protected string[] Antwort()
        {
            string datei = Path.Combine(Austausch, "om-pc001.txt");
            for (int i = 0; i < 100; i++)
            {
                // The program may still be writing the file it has just made.
                try
                {
                    string[] zeilen = File.Exists(datei) ? Lies("om-pc001.txt") : new string[0];
                    if (zeilen.Length > 0)
                    {
                        File.Delete(datei);
                        return zeilen;
                    }
                }
                catch (IOException)
                {
                }
                Thread.Sleep(50);
            }
            return null;
        }

        /// <summary>
        /// True when no answer file is there.
        /// </summary>
        protected bool KeineAntwort()
        {
            Thread.Sleep(100);
            return !File.Exists(Path.Combine(Austausch, "om-pc001.txt"));
        }

        public override void Dispose()
        {
            Konsole("off " + Serial);
            Environment.CurrentDirectory = _altesVerzeichnis;
            base.Dispose();
        }
    }
}
