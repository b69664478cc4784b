// Stand-in for the card-payment interface (KasseElPayInterface.cElPayInterface), NOT the real library.
// It was written only from the program's call sites (OrdermanDaten.ElPAYInterface, HermesForms/frmCreditCard.cs)
// and holds only the members they call. It never approves (or refuses) a payment by itself: it only writes
// a request file for the payment terminal's program and reads the answer file that program writes. In a run,
// a person or a test plays the terminal's program by reading the request and writing the answer.
//
// EXCHANGE FOLDER
//   new cElPayInterface()          -> <current directory>/elpay
//   new cElPayInterface(ordner)    -> ordner ('\' is read as '/' when not on Windows)
//   The folder is created when the first request is written.
//
// REQUEST ("in" file): <folder>/elpay_in.txt, written by ElPayAbbuchungRegular
//   UTF-8 (no BOM), one "key=value" per line, CRLF line ends, in this order:
//     funktion=AbbuchungAuto | AbbuchungAutoManuell | Storno   (the ElPayFunktionen name)
//     betrag=<betrag as passed by the till, e.g. 000000001250>
//     waehrung=<waehrung>
//     refnr=<refnr>
//     mdt=<mdt>                   (the till's field with leading zeros removed by the caller)
//     spurdaten=<card track data>
//     param5=<5th argument>       (the caller passes "")
//     param7=<7th argument>       (the caller passes "")
//     zeit=<local time, yyyy-MM-ddTHH:mm:ss>
//   The file is written under a temporary name (elpay_in.tmp) and then renamed, so it is always complete.
//   A new request replaces an old in file and removes an old out file (an answer to an earlier request
//   must not be taken as the answer to this one). The terminal's program may delete the in file when it
//   takes the request; otherwise the stand-in removes it when it has read the answer.
//
// ANSWER ("out" file): <folder>/elpay_out.txt, written by the terminal's program (a person or a test)
//   UTF-8 (a file that is not valid UTF-8 is read as Windows-1252), one "key=value" per line; keys are
//   case-insensitive, blanks around key and value are ignored, empty lines and lines starting with '#'
//   are skipped, unknown keys are ignored:
//     fehlercode=<int>   required. 0 (or below) = payment done, above 0 = payment failed.
//     antwort=<text>     the answer text (optional, default empty).
//     belege=1|0         receipts exist (optional, default 0; 1, true, ja, j, yes count as yes).
//   Write it under another name and rename it to elpay_out.txt, so that it is never read half-written.
//   An answer without a valid fehlercode is not understood: ReadOutFileAfterTransaktion returns false.
//   ReadOutFileAfterTransaktion removes the out file after reading it, understood or not.
//
// ESCAPES in values (both files): \\ = backslash, \n = LF, \r = CR, \t = TAB, \xHH = the character
//   with code HH (hex). The stand-in writes \xHH for control characters (0x00-0x1F, 0x7F-0x9F), so that
//   binary track data stays on one line.
//
// WHAT THE CALLER GETS (frmCreditCard.CheckOutFileElpay writes it to the till's om-pc<ws>.txt)
//   CheckOutFile()                 true when elpay_out.txt exists.
//   ReadOutFileAfterTransaktion()  true when the out file was read and has a valid fehlercode.
//   iFehlercode                    fehlercode of the last answer read (0 before any answer).
//   BelegeVorhanden                belege of the last answer read.
//   GetPositiveAntwort()           antwort, as written             (the bridge answers "OK" + this)
//   GetFehlerAntwort()             "<fehlercode>|<antwort>"        (the bridge answers "FB"/"F" + this,
//                                  the same "code|text" shape as its own "99|..." error lines)
//
// Example: request "betrag=000000001250" ... ; answer file
//     fehlercode=0
//     antwort=Zahlung erfolgt
//     belege=1
// makes the bridge answer the till "OK" / "Zahlung erfolgt".

using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;

namespace KasseElPayInterface
{
    /// <summary>
    /// The kinds of booking the till can ask for (type 10, 20, 60 in frmCreditCard).
    /// Stand-in: see the comment at the top of this file.
    /// </summary>
    public enum ElPayFunktionen
    {
        AbbuchungAuto,
        AbbuchungAutoManuell,
        Storno
    }

    /// <summary>
    /// Stand-in for the card-payment interface: exchanges an "in" (request) and an "out" (answer) file with
    /// the payment terminal's program in an exchange folder. Format: see the comment at the top of this file.
    /// </summary>
    public class cElPayInterface
    {
        private const string InDateiName = "elpay_in.txt";
        private const string InTempDateiName = "elpay_in.tmp";
        private const string OutDateiName = "elpay_out.txt";

        private readonly object _sperre = new object();
        private readonly string _ordner;

        private int _iFehlercode = 0;
        private bool _belegeVorhanden = false;
        private string _antwort = string.Empty;

        /// <summary>Exchange folder "elpay" under the current directory.</summary>
        public cElPayInterface()
            : this(Path.Combine(Environment.CurrentDirectory, "elpay"))
        {
        }

        /// <summary>Exchange folder <paramref name="ordner"/>.</summary>
        public cElPayInterface(string ordner)
        {
            if (string.IsNullOrEmpty(ordner))
                ordner = Path.Combine(Environment.CurrentDirectory, "elpay");
            if (Path.DirectorySeparatorChar == '/')
                ordner = ordner.Replace('\\', '/');
            _ordner = Path.GetFullPath(ordner);
        }

        /// <summary>Error code of the last answer read; above 0 means the payment failed.</summary>
        public int iFehlercode
        {
            get { return _iFehlercode; }
        }

        /// <summary>Whether the last answer read says that receipts exist.</summary>
        public bool BelegeVorhanden
        {
            get { return _belegeVorhanden; }
        }

        private string InDatei
        {
            get { return Path.Combine(_ordner, InDateiName); }
        }

        private string OutDatei
        {
            get { return Path.Combine(_ordner, OutDateiName); }
        }

        /// <summary>
        /// Writes the request (in file) for the terminal's program. True when the request was written;
        /// this says nothing about the payment, whose outcome comes only with the out file.
        /// </summary>
        public bool ElPayAbbuchungRegular(ElPayFunktionen type, string betrag, string refnr, string waehrung,
            string param5, string spurdaten, string param7, string mdt)
        {
            lock (_sperre)
            {
                ZustandLoeschen();
                try
                {
                    Directory.CreateDirectory(_ordner);

                    if (File.Exists(OutDatei))
                    {
                        Protokoll("removing an old answer file before a new request: " + OutDatei);
                        File.Delete(OutDatei);
                    }

                    StringBuilder sb = new StringBuilder();
                    Zeile(sb, "funktion", type.ToString());
                    Zeile(sb, "betrag", betrag);
                    Zeile(sb, "waehrung", waehrung);
                    Zeile(sb, "refnr", refnr);
                    Zeile(sb, "mdt", mdt);
                    Zeile(sb, "spurdaten", spurdaten);
                    Zeile(sb, "param5", param5);
                    Zeile(sb, "param7", param7);
                    Zeile(sb, "zeit", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));

                    string temp = Path.Combine(_ordner, InTempDateiName);
                    File.WriteAllText(temp, sb.ToString(), new UTF8Encoding(false));
                    if (File.Exists(InDatei))
                        File.Delete(InDatei);
                    File.Move(temp, InDatei);
                    Protokoll("request written: " + InDatei);
                    return true;
                }
                catch (Exception ex)
                {
                    Protokoll("ElPayAbbuchungRegular: " + ex.Message);
                    return false;
                }
            }
        }

        /// <summary>True when the terminal program's answer (out file) exists.</summary>
        public bool CheckOutFile()
        {
            try
            {
                return File.Exists(OutDatei);
            }
            catch (Exception ex)
            {
                Protokoll("CheckOutFile: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Reads the out file (fehlercode, antwort, belege) and removes it, and removes a leftover in file.
        /// True when the file was read and holds a valid fehlercode.
        /// </summary>
        public bool ReadOutFileAfterTransaktion()
        {
            lock (_sperre)
            {
                ZustandLoeschen();
                byte[] inhalt = null;
                try
                {
                    // The writer may still hold the file for a moment: a few short retries.
                    for (int versuch = 0; inhalt == null; versuch++)
                    {
                        try
                        {
                            inhalt = File.ReadAllBytes(OutDatei);
                        }
                        catch (IOException)
                        {
                            if (versuch >= 4 || !File.Exists(OutDatei))
                                throw;
                            Thread.Sleep(100);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Protokoll("ReadOutFileAfterTransaktion: " + ex.Message);
                    return false;
                }

                bool verstanden = false;
                try
                {
                    verstanden = Auswerten(Dekodieren(inhalt));
                    if (!verstanden)
                        Protokoll("answer file has no valid fehlercode: " + OutDatei);
                }
                catch (Exception ex)
                {
                    Protokoll("ReadOutFileAfterTransaktion: " + ex.Message);
                    verstanden = false;
                }
                finally
                {
                    Entfernen(OutDatei);
                    Entfernen(InDatei);
                }
                if (!verstanden)
                    ZustandLoeschen();
                return verstanden;
            }
        }

        /// <summary>The failed answer for the till: "&lt;fehlercode&gt;|&lt;antwort&gt;".</summary>
        public string GetFehlerAntwort()
        {
            return _iFehlercode.ToString(CultureInfo.InvariantCulture) + "|" + _antwort;
        }

        /// <summary>The positive answer for the till: the answer text as the terminal's program wrote it.</summary>
        public string GetPositiveAntwort()
        {
            return _antwort;
        }

        private void ZustandLoeschen()
        {
            _iFehlercode = 0;
            _belegeVorhanden = false;
            _antwort = string.Empty;
        }

        private bool Auswerten(string text)
        {
            bool fehlercodeGelesen = false;
            string[] zeilen = text.Split('\n');
            foreach (string roh in zeilen)
            {
                string zeile = roh.Trim();
                if (zeile.Length == 0 || zeile.StartsWith("#"))
                    continue;
                int gleich = zeile.IndexOf('=');
                if (gleich < 0)
                    continue;
                string schluessel = zeile.Substring(0, gleich).Trim().ToLowerInvariant();
                string wert = Entschluesseln(zeile.Substring(gleich + 1).Trim());
                switch (schluessel)
                {
                    case "fehlercode":
                        int code;
                        if (int.TryParse(wert.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out code))
                        {
                            _iFehlercode = code;
                            fehlercodeGelesen = true;
                        }
                        break;
                    case "antwort":
                        _antwort = wert;
                        break;
                    case "belege":
                        string b = wert.Trim().ToLowerInvariant();
                        _belegeVorhanden = b == "1" || b == "true" || b == "ja" || b == "j" || b == "yes";
                        break;
                }
            }
            return fehlercodeGelesen;
        }

        private static string Dekodieren(byte[] inhalt)
        {
            try
            {
                string text = new UTF8Encoding(false, true).GetString(inhalt);
                if (text.Length > 0 && text[0] == '\uFEFF')
                    text = text.Substring(1);
                return text;
            }
            catch (DecoderFallbackException)
            {
                return Encoding.GetEncoding(1252).GetString(inhalt);
            }
        }

        private static void Zeile(StringBuilder sb, string schluessel, string wert)
        {
            sb.Append(schluessel).Append('=').Append(Verschluesseln(wert)).Append("\r\n");
        }

        private static string Verschluesseln(string wert)
        {
            if (wert == null)
                return string.Empty;
            StringBuilder sb = new StringBuilder(wert.Length);
            foreach (char c in wert)
            {
                if (c == '\\') sb.Append("\\\\");
                else if (c == '\n') sb.Append("\\n");
                else if (c == '\r') sb.Append("\\r");
                else if (c == '\t') sb.Append("\\t");
                else if (c < 0x20 || (c >= 0x7F && c <= 0x9F)) sb.Append("\\x").Append(((int)c).ToString("X2"));
                else sb.Append(c);
            }
            return sb.ToString();
        }

        private static string Entschluesseln(string wert)
        {
            if (wert.IndexOf('\\') < 0)
                return wert;
            StringBuilder sb = new StringBuilder(wert.Length);
            for (int i = 0; i < wert.Length; i++)
            {
                char c = wert[i];
                if (c != '\\' || i + 1 >= wert.Length)
                {
                    sb.Append(c);
                    continue;
                }
                char n = wert[++i];
                int hex;
                if (n == '\\') sb.Append('\\');
                else if (n == 'n') sb.Append('\n');
                else if (n == 'r') sb.Append('\r');
                else if (n == 't') sb.Append('\t');
                else if (n == 'x' && i + 2 < wert.Length && Uri.IsHexDigit(wert[i + 1]) && Uri.IsHexDigit(wert[i + 2])
                         && int.TryParse(wert.Substring(i + 1, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out hex))
                {
                    sb.Append((char)hex);
                    i += 2;
                }
                else sb.Append('\\').Append(n);
            }
            return sb.ToString();
        }

        private static void Entfernen(string datei)
        {
            try
            {
                if (File.Exists(datei))
                    File.Delete(datei);
            }
            catch (Exception ex)
            {
                Protokoll("cannot remove " + datei + ": " + ex.Message);
            }
        }

        private static void Protokoll(string text)
        {
            // The stand-in cannot reach the program's WriteLog (it lives in the exe); Trace keeps
            // stdout free for the device console.
            Trace.WriteLine("ElPay stand-in: " + text);
        }
    }
}
