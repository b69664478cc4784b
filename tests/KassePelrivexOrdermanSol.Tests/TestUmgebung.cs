/*
 * Gives each test a fresh temporary folder holding the exchange folder and the om\KASSE folder.
 * LeseIni writes orderman.ini there and has the program's own start code read it. Lege and Lies
 * write and read exchange files in code page 1252, and Dispose removes the whole folder.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KassePelrivexOrdermanSol.Tests
{
    /// <summary>
    /// A fresh folder per test, with orderman.ini read by the program's own start code; the
    /// exchange folder (PATH) and the till folder (PAOM) lie inside it.
    /// </summary>
    public abstract class TestUmgebung : IDisposable
    {
        /// <summary>
        /// Every file written or read here uses code page 1252, so non-ASCII characters take one
        /// byte each.
        /// </summary>
        protected static readonly Encoding Ansi = Encoding.GetEncoding(1252);
        protected readonly string Ordner;
        protected readonly string Austausch;

        protected TestUmgebung()
        {
            // A new GUID gives every test its own folder, so files left by one test cannot reach
            // another.
            Ordner = Path.Combine(Path.GetTempPath(), "omtest-" + Guid.NewGuid().ToString("N"));
            Austausch = Path.Combine(Ordner, "mfserver");
            Directory.CreateDirectory(Austausch);
            // The ini's PAOM points at this folder.
            Directory.CreateDirectory(Path.Combine(Ordner, "om", "KASSE"));
        }

        internal clsReadIni LeseIni(string inhalt)
        {
            string ini = Path.Combine(Ordner, "orderman.ini");
            File.WriteAllText(ini, inhalt, Ansi);
            return Program.LeseIni(ini);
        }

        protected void Lege(string datei, params string[] zeilen)
        {
            File.WriteAllLines(Path.Combine(Austausch, datei), zeilen, Ansi);
        }

        protected string[] Lies(string datei)
        {
            return File.ReadAllLines(Path.Combine(Austausch, datei), Ansi);
        }

        public virtual void Dispose()
        {
            // A file the program still holds open can block the delete; the folder is then left
            // behind rather than failing the test.
            try { Directory.Delete(Ordner, true); } catch (IOException) { }
        }
    }
}
