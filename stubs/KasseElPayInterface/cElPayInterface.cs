// Stand-in for the card-payment interface (KasseElPayInterface.cElPayInterface), NOT the real library.
// It holds only the members the program calls and never approves (or refuses) a payment itself: it writes a
// request file for the payment terminal's program and reads the answer file that program writes (in a run,
// a person or a test plays that program). Both files are in <current directory>/elpay, one key=value a line.
//
// Request elpay_in.txt (UTF-8, CRLF; written as elpay_in.tmp, then renamed), from ElPayAbbuchungRegular:
//     funktion=AbbuchungAuto | AbbuchungAutoManuell | Storno
//     betrag=...  waehrung=...  refnr=...  mdt=...  spurdaten=<card track>  param5=...  param7=...
//   A new request removes an old answer file, so that an old answer is not taken for the new one.
// Answer elpay_out.txt, written by the terminal's program (under another name, then renamed):
//     fehlercode=<int>    0 = payment done, above 0 = failed (required)
//     antwort=<text>
//     belege=1            receipts exist (anything else: none)
//   ReadOutFileAfterTransaktion reads it and deletes it and the request; it returns false when the file
//   cannot be read or has no valid fehlercode. GetFehlerAntwort gives "<fehlercode>|<antwort>",
//   GetPositiveAntwort the antwort.

using System;
using System.Diagnostics;
using System.IO;

namespace KasseElPayInterface
{
    /// <summary>The kinds of booking the till asks for. Stand-in: see the top of this file.</summary>
    public enum ElPayFunktionen
    {
        AbbuchungAuto,
        AbbuchungAutoManuell,
        Storno
    }

    /// <summary>Stand-in for the card-payment interface: see the top of this file.</summary>
    public class cElPayInterface
    {
        private readonly string _ordner = Path.Combine(Environment.CurrentDirectory, "elpay");
        private int _iFehlercode = 0;
        private bool _belegeVorhanden = false;
        private string _antwort = string.Empty;

        public int iFehlercode
        {
            get { return _iFehlercode; }
        }

        public bool BelegeVorhanden
        {
            get { return _belegeVorhanden; }
        }

        private string InDatei
        {
            get { return Path.Combine(_ordner, "elpay_in.txt"); }
        }

        private string OutDatei
        {
            get { return Path.Combine(_ordner, "elpay_out.txt"); }
        }

        /// <summary>Writes the request file; true when it was written (this says nothing about the payment).</summary>
        public bool ElPayAbbuchungRegular(ElPayFunktionen type, string betrag, string refnr, string waehrung,
            string param5, string spurdaten, string param7, string mdt)
        {
            try
            {
                Directory.CreateDirectory(_ordner);
                File.Delete(OutDatei);
                string temp = Path.Combine(_ordner, "elpay_in.tmp");
                File.WriteAllText(temp, "funktion=" + type + "\r\nbetrag=" + betrag + "\r\nwaehrung=" + waehrung
                    + "\r\nrefnr=" + refnr + "\r\nmdt=" + mdt + "\r\nspurdaten=" + spurdaten
                    + "\r\nparam5=" + param5 + "\r\nparam7=" + param7 + "\r\n");
                File.Delete(InDatei);
                File.Move(temp, InDatei);
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("ElPay stand-in: ElPayAbbuchungRegular: " + ex.Message);
                return false;
            }
        }

        public bool CheckOutFile()
        {
            return File.Exists(OutDatei);
        }

        public bool ReadOutFileAfterTransaktion()
        {
            _iFehlercode = 0;
            _belegeVorhanden = false;
            _antwort = string.Empty;
            bool gelesen = false;
            try
            {
                foreach (string zeile in File.ReadAllLines(OutDatei))
                {
                    int gleich = zeile.IndexOf('=');
                    if (gleich < 0)
                        continue;
                    string wert = zeile.Substring(gleich + 1);
                    switch (zeile.Substring(0, gleich))
                    {
                        case "fehlercode": gelesen = int.TryParse(wert, out _iFehlercode); break;
                        case "antwort": _antwort = wert; break;
                        case "belege": _belegeVorhanden = wert == "1"; break;
                    }
                }
                File.Delete(OutDatei);
                File.Delete(InDatei);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("ElPay stand-in: ReadOutFileAfterTransaktion: " + ex.Message);
                return false;
            }
            return gelesen;
        }

        public string GetFehlerAntwort()
        {
            return _iFehlercode + "|" + _antwort;
        }

        public string GetPositiveAntwort()
        {
            return _antwort;
        }
    }
}
