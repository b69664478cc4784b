/*
 * Holds the program's shared configuration and lookup state as static fields, and reads and writes
 * INI entries through the Windows profile-string functions. clsIniFile binds one file path at
 * construction, and every read or write goes to that file. The path properties and helpers in
 * clsVariablen derive directory strings from the static Path and PathOM fields, so those fields
 * have to be assigned before any of them is used. The remaining classes are small value holders: a
 * three-string record, a room and table pair rendered as a fixed-width key, and a main and side
 * position pair.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using ORDERMAN.OmanDRV.Definition;
using System.Windows.Forms;
using ORDERMAN.OmanDRV;
using KassePelrivexOrdermanSol;

namespace KassePelrivexOrdermanSol
{
    /// <summary>
    /// Each instance targets the file in path, which is passed to the kernel32 calls on every call,
    /// so changing path redirects later reads and writes.
    /// </summary>
    public class clsIniFile
    {
        public string path;
        //Imports the DLL files for accessing the INI file(Kernel32.dll)  
        [System.Runtime.InteropServices.DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        [System.Runtime.InteropServices.DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        private static extern int GetPrivateProfileString(string section, string key, string def, System.Text.StringBuilder retVal, int size, string filePath);

        public clsIniFile(string filename)
        {
            path = filename;
        }

        /// <summary>
        /// Returns the value of Key in Section, or an empty string when the key or section is
        /// missing, because the empty string is passed as the default. Values are cut to fit the
        /// 255-character buffer, so at most 254 characters come back.
        /// </summary>
        public string IniReadValue(string Section, string Key)
        {
            System.Text.StringBuilder temp = new System.Text.StringBuilder(255);
            GetPrivateProfileString(Section, Key, "", temp,  255, this.path);
              
            return temp.ToString();
        }
   
        /// <summary>
        /// Returns whatever the Windows write call reports, without checking it. In Windows,
        /// passing null as value removes the key.
        /// </summary>
        public long WriteIniValue(string section, string key, string value){
          
            return WritePrivateProfileString(section, key, value, this.path);
        }
    }
    /// <summary>
    /// Every member is static, so all parts of the program share one copy and see each other's
    /// changes. Nothing here is synchronized.
    /// </summary>
    public class clsVariablen
    {
        public static string _recDefinition = "Artikel";
        public static string Path;
        public static string PathOM;
        /// <summary>
        /// Path has to be assigned before this is read, because its Length is read directly. An
        /// empty Path falls back to the current working directory. Either way the result ends in a
        /// backslash, e.g. Path "D:\Data" gives "D:\Data\".
        /// </summary>
        public static string GetPathMfserver //für Datenbankbankzugriffe
        {
            get
            {
                if (Path.Length > 0)
                {
                    return Path + "\\";
                }
                else
                {
                    return Environment.CurrentDirectory + "\\";

                }
            }
        }
        /// <summary>
        /// Same rule as GetPathMfserver but for PathOM, which also feeds the WS, Kasse and SIGN
        /// helpers below.
        /// </summary>
        public static string GetPathOM           
        {
            get
            {
                if (PathOM.Length>0)
                {
                    return PathOM + "\\";
                }
                else
                {
                    return Environment.CurrentDirectory + "\\";

                }
            }
        }
        public static string Workstation;
        public static string OrdermanIniFileName = string.Empty;
        public static bool DoNotCheckKasseStart = false;
        public static bool schweiz = false;
        public static string OMLetzteKarte;
        public static string OMLetzteBeilagenKarte;
        public static bool ArtikelNichtVorhanden = false;
        public static bool LoadLogsFromSol = false;
        public static List<string> HeaderList;
        public static List<OrdermanBonierung> KontrollListe;
        public static Hashtable hashRecords;
        public static Hashtable hashRecordsGa;
        public static Hashtable hashRecordsZi;
        public static Hashtable hashRecordsZi2;
        public static Hashtable hashRecordsZi3;
        public static Hashtable hashRecordsBD;
        public static Hashtable hashRecordsSG;
        public static NLog.Logger _logger;
        public static Hashtable saveLastInst;
        public static Hashtable saveInstFile;
        public static bool BarBonButton = false; //gibt an, ob die Ausgabe einer Barauftragsrechnung mit einem geonderten Button eingeleitet wurde
        public static bool WbonButton = false;
        public static Hashtable hashKarteList;   //Liste der KartenNummern-> Demo ersetzen gegen Ticketkonvertierung
        public static Hashtable hashKarteKurzBez; //Liste der KartenNummern-> Demo ersetzen gegen Ticketkonvertierung
        public static Hashtable hashKarteProWS;  //Liste der Karten pro Terminal
        public static Hashtable hashTischplan = null;
        public static List<string> RoomList = null;
        public static string BTPrinterFilename = string.Empty;
        public static int BTPrinterFileXpos = 25;
        public static bool LogFunktionON = false;
        public static bool UseTischplanG = false;
        public static bool PreisFensterShown = false;
        public static bool IsReservierung = false;
        public static bool SortByName = false;
        public static bool ReadChipAtTable = false;
        public static string AnmeldungIcon = "X";
        //aktuelle Situation
        public static Hashtable hashGasteTischDetail = null;
        //ORDERMAN ini-Datei -> auf Icursor geprüft - um zu erkennen, wenn das File zugreifbar ist
        //wird benötigt, um die anderen Identifikationsdaten zu füllen -> wird nicht beim Erstaufrufen von "Reload()" gelöscht
        public static DateTime OMIniLastWriteTime;
        public static bool useOrdercard = false;
        public static string ListStyleBS = string.Empty;
        public static bool isManuellEingabeFix = false;

        /// <summary>
        /// Replaces the last segment of PathOM with a per-workstation folder: PathOM "C:\Kasse\OM"
        /// and ws "3" give "C:\Kasse\WS3\". If PathOM ends in a backslash, the folder is placed
        /// under PathOM itself. Without any backslash, the result is just "WS3\".
        /// </summary>
        public static string GetPathOfWS(string ws)
        {
            return PathOM.Substring(0, PathOM.LastIndexOf("\\") + 1) + "WS" + ws +"\\";
        }
    

        /// <summary>
        /// Returns the parent of PathOM's last segment, with or without the trailing backslash:
        /// "C:\Kasse\OM" gives "C:\Kasse" or "C:\Kasse\". The true branch needs PathOM to contain a
        /// backslash, because a LastIndexOf result of -1 makes Substring throw.
        /// </summary>
        public static string GetPathOfKasse(bool withoutDirDelimiter)
        {
            if (withoutDirDelimiter)
                return PathOM.Substring(0, PathOM.LastIndexOf("\\"));
            else
                return PathOM.Substring(0, PathOM.LastIndexOf("\\") + 1);
        }

        /// <summary>
        /// Builds a SIGN folder next to PathOM's last segment, the same way as GetPathOfWS.
        /// </summary>
        public static string GetPathOfSign()
        {
            return PathOM.Substring(0, PathOM.LastIndexOf("\\") + 1) + "SIGN\\"; 
        }
    }

    /// <summary>
    /// Read-only holder for three strings that are set once in the constructor; no property has a
    /// setter.
    /// </summary>
    public class clsZaart
    {
        string _zaart, _zabez, _zabetr;
       
        public string Zaart
        {
            get { return _zaart; }
            
        }
        public string Zabez
        {
            get{ return _zabez; }
           
        }
        public string Zabetr
        {
            get{ return _zabetr; }
           
        }
        public clsZaart (string za, string bez, string betr)
        {
            _zaart = za;
            _zabez = bez;
            _zabetr = betr;
        }
    }

    /// <summary>
    /// Formats a room and table pair as a fixed-width text key.
    /// </summary>
    class clsZimmerTisch
    {
        string _zimmer,_tischnummer;
        public clsZimmerTisch(string zimmer, string tisch)
        {
            _zimmer = zimmer;
            _tischnummer = tisch;
        }
        public override string ToString()
        {
            try
            {
                int tno = 0;
                if (!int.TryParse(_tischnummer, out tno))
                {
                    tno = 0;
                }
                // The room is right-aligned to six characters and the table number is zero-padded
                // to four digits: room "12" and table "7" give "    12|0007|". Table text that
                // does not parse becomes 0000. Room text longer than six characters is kept whole,
                // so the width is not guaranteed.
                return _zimmer.PadLeft(6) + "|" + string.Format("{0:D4}", tno) + "|";
            }
            catch
            {
                // Reached when formatting throws, for example when the room is null, so the raw
                // values are returned with a marker instead.
                return "Fehler: " + _zimmer + "|" + _tischnummer + "|";
            }
        }
    }
//Hinzugefuegt 20.10.2021
    public class cTipos
    {
        /// <summary>
        /// Five zeros mark an unset position, and ToString relies on this exact text.
        /// </summary>
        private string _posHaupt = "00000";
        private string _posBeil = "00000";
        private string _rawText = string.Empty;
        private bool _isBeilage = false;
        private bool _isHauptartikel = false;
        public string PosHaupt { get { return _posHaupt; } set { _posHaupt = value; } }
        public string PosBeil { get { return _posBeil; } set { _posBeil = value; } }
        public string RawText { get { return _rawText; } set { _rawText = value; } }
        public bool IsBeilage { get { return _isBeilage; } set { _isBeilage = value; } }
        public bool IsHauptartikel { get { return _isHauptartikel; } set { _isHauptartikel = value; } }

        /// <summary>
        /// posBeil must be numeric text, because Int32.Parse throws on null or non-digits.
        /// IsBeilage is derived once here from posBeil being above zero; assigning PosBeil later
        /// does not update it.
        /// </summary>
        public cTipos(string posHaupt, string posBeil, string rawText, bool isHauptartikel)
        {
            
            _isHauptartikel = isHauptartikel;

            _posHaupt = posHaupt;
            _posBeil = posBeil;
            if (Int32.Parse(_posBeil) > 0)
            {
                _isBeilage = true;
            }
            else
                _isBeilage = false;
            _rawText = rawText;

        }

        /// <summary>
        /// Prefers the side position over the main one. The test is textual, so only exactly
        /// "00000" selects PosHaupt; "0" is returned as is, even though the constructor counted it
        /// as no side item.
        /// </summary>
        public override string ToString()
        {
            if (_posBeil != "00000")
                return _posBeil;
            else
                return _posHaupt;
        }
    }

}
