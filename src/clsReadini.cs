/*
 * Reads an Orderman INI file, encoded as Windows-1252, in three full passes, each sending every
 * line to its own handler. A handler acts only inside the [ORDERMAN] section: swRead becomes 1 on
 * that header and drops to 0 on the next line containing '['. Lines containing "REM " are skipped.
 * Pass one collects workstation numbers, paths, baud rate, COM port, option flags and header
 * lines. Pass two builds the card tables, and pass three writes room table plans into the static
 * clsVariablen. Keys are found with Contains on the upper-cased line and values are taken after
 * the last '=', so a key can match anywhere in a line.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace KassePelrivexOrdermanSol
{
    internal class clsReadIni
    {
        /// <summary>
        /// Maps a workstation number to its workstation code; hashWSOM holds the reverse map. Both
        /// are filled from WS lines.
        /// </summary>
        private Hashtable hashOMWS;
        private Hashtable hashWSOM;
        private List<string> headerList;
        /// <summary>
        /// Holds the B-TAB values of the card being read, keyed 0 to 7. After each B-ENDE-KARTE it
        /// is stored in hashKarteList and replaced by a new table.
        /// </summary>
        private Hashtable hashTabList;
        private Hashtable hashKartenKurzBez;
        /// <summary>
        /// Card name, in the form counter, '#' and text, mapped to that card's B-TAB table.
        /// </summary>
        private Hashtable hashKarteList;
        /// <summary>
        /// Workstation codes in reading order. It has 64 slots, and unused slots stay null.
        /// </summary>
        private string[] arWS;
        string path;
        string pathOM;
        string baud;
        string comport;


        #region props
        /// <summary>
        /// True only when the file does not exist; an exception during reading leaves it false.
        /// </summary>
        public bool FilenotExist;

        public Hashtable HashTabList
        {
            get
            {
                return hashTabList;
            }
            set
            {
                hashTabList = value;
            }
        }

        public Hashtable HashKartenKurzBez
        {
            get
            {
                return hashKartenKurzBez;
            }
            set
            {
                hashKartenKurzBez = value;
            }
        }

        public Hashtable HashKarteList
        {
            get
            {
                return hashKarteList;
            }
            set
            {
                hashKarteList = value;
            }
        }

        /// <summary>
        /// BarButton and WbonButton default to false and are set only by lines containing
        /// BUTTON-BAR or BUTTON-WBON.
        /// </summary>
        public bool BarButton
        {
            get { return m_barButton; }
            set { this.m_barButton = value; }
        }

        public bool WbonButton
        {
            get { return m_wbonButton; }
            set { this.m_wbonButton = value; }
        }

        #endregion


        /// <summary>
        /// Section state shared by the three handlers: 0 outside, 1 inside [ORDERMAN]. Pass one
        /// relies on its initial 0; it is reset before passes two and three.
        /// </summary>
        int swRead = 0;
        string kartennamen = string.Empty;
        string raumbez = string.Empty;
        /// <summary>
        /// Counts B-KARTE lines across the file; the count numbers the card names.
        /// </summary>
        int kartenCounter = 0;
        bool bShowArtikelNummerInList = false;
        /// <summary>
        /// Next free slot in arWS.
        /// </summary>
        int counter = 0;
        bool m_LogFunktion = false;
        bool m_LoadLogsFromSol = false;

        bool m_barButton = false;
        bool m_wbonButton = false;
        
        public clsReadIni(string Filename)
        {
            try
            {
                hashOMWS = new Hashtable();
                hashWSOM = new Hashtable();
                headerList = new List<string>();
                this.hashTabList = new Hashtable();
                this.HashKarteList = new Hashtable();
                this.hashKartenKurzBez = new Hashtable();
                // The shared room data is cleared before reading, so rooms from an earlier read do
                // not remain. Without RAUM lines, RoomList and hashTischplan stay null and
                // UseTischplanG stays false.
                clsVariablen.hashTischplan = null;
                clsVariablen.RoomList = null;
                clsVariablen.UseTischplanG = false;
                kartenCounter = 0;
                arWS = new string[64];
                path = string.Empty;
                bShowArtikelNummerInList = false;
                // With logging on, the file name is logged before anything is read.
                if (clsVariablen.LogFunktionON)
                    WriteLog.WriteLogFile(Filename);
                if (System.IO.File.Exists(Filename))
                {
                    // Pass one: workstations, settings and headers.
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(@Filename, System.Text.Encoding.GetEncoding(1252)))
                    {
                        string input;
                        while ((input = sr.ReadLine()) != null)
                        {
                            readParamValues(input);
                        }
                        sr.Close();
                    }
                    // Reset so pass two starts outside the section, since pass one can end with
                    // swRead still 1 if no line after [ORDERMAN] contains '['.
                    swRead = 0;
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(@Filename, System.Text.Encoding.GetEncoding(1252)))
                    {
                        string input;
                        while ((input = sr.ReadLine()) != null)
                        {
                            readParamValues2(input);
                        }
                        sr.Close();
                    }

                    // Pass three: rooms. swRead is reset inside this block for the same reason.
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(@Filename, System.Text.Encoding.GetEncoding(1252)))
                    {
                        swRead = 0;
                        string input;
                        while ((input = sr.ReadLine()) != null)
                        {
                            readParamValues3(input);
                        }
                        sr.Close();
                    }

                }
                else
                {
                    this.FilenotExist = true;
                }

            }
            catch (Exception ex)
            {
                // An exception leaves FilenotExist false and is reported through
                // WriteLog.OnLogFileEvent with this class name.
                this.FilenotExist = false;
                KassePelrivexOrdermanSol.WriteLog.OnLogFileEvent(new object(),
                    new KassePelrivexOrdermanSol.LogFileArgs(ex, "clsReadini",
                    ex.Message, "clsReadini"));
            }
        }

        /// <summary>
        /// Pass one handler. Only the header, REM and '[' checks return early, so one line can
        /// match several later checks. A WS line that also contains "COM", for instance, sets
        /// comport as well.
        /// </summary>
        private void readParamValues(string input)
        {
            try
            {
                // The header must match exactly after trimming, and it only counts while outside
                // the section.
                if (input.Trim() == "[ORDERMAN]" && swRead == 0)
                {
                    swRead = 1;
                    return;
                }

                // A line is skipped whole wherever "REM " appears in it, not only at its start.
                if (swRead == 1 && input.ToUpper().Contains("REM "))
                {
                    return;
                }

                // Takes the workstation code from characters 2 to 4 and the number from after the
                // last '=', so "WS001=5" maps 5 to "001" and "001" to 5. A non-numeric number
                // skips the line. A repeated number or code, a line under five characters, or a
                // 65th entry throws, and the inner catch drops the rest of the line.
                if (swRead == 1 && input.ToUpper().Contains("WS"))
                {
                    try
                    {
                        string ws = input.Substring(2, 3);
                        string sws = input.Substring(input.LastIndexOf('=') + 1);
                        int wsNummer = 0;
                        if (int.TryParse(sws, out wsNummer))
                        {
                            hashOMWS.Add(int.Parse(sws), ws);
                            hashWSOM.Add(ws, int.Parse(sws));
                            arWS[counter] = ws;
                            counter++;
                        }
                        else
                            return;
                    }
                    catch
                    {
                        return;
                    }
                }
                // PATH, PAOM, BAUD and COM keep the text after the last '='; a later matching line
                // overwrites an earlier value.
                if (swRead == 1 && input.ToUpper().Contains("PATH"))
                {
                    path = input.Substring(input.LastIndexOf('=') + 1);
                }

                if (swRead == 1 && input.ToUpper().Contains("PAOM"))
                {
                    pathOM = input.Substring(input.LastIndexOf('=') + 1);
                }

                if (swRead == 1 && input.ToUpper().Contains("BAUD"))
                {
                    baud = input.Substring(input.LastIndexOf('=') + 1);
                }

                if (swRead == 1 && input.ToUpper().Contains("COM"))
                {
                    comport = input.Substring(input.LastIndexOf('=') + 1);
                }

                // Parameter Artikelnummer anzeigen (ja = 1) (nein = 0) 
                if (swRead == 1 && input.ToUpper().Contains("SHOWARTIKELNUMMER"))
                {
                    if (input.Substring(input.LastIndexOf('=') + 1) == "1")
                    {
                        bShowArtikelNummerInList = true;
                    }
                    else
                    {
                        bShowArtikelNummerInList = false;
                    }
                }

                // LOGFUNKTION and LOADLOGSFROMSOL set the values behind LogFunktion and
                // LoadLogsFromSol; nothing here copies them into clsVariablen.
                if (swRead == 1 && input.ToUpper().Contains("LOGFUNKTION"))
                {
                    if (input.Substring(input.LastIndexOf('=') + 1) == "1")
                    {
                        this.m_LogFunktion = true;
                    }
                    else
                    {
                        this.m_LogFunktion = false;
                    }
                }

                if (swRead == 1 && input.ToUpper().Contains("LOADLOGSFROMSOL"))
                {
                    if (input.Substring(input.LastIndexOf('=') + 1) == "1")
                    {
                        this.m_LoadLogsFromSol = true;
                    }
                    else
                    {
                        this.m_LoadLogsFromSol = false;
                    }
                }

                if (swRead == 1 && input.ToUpper().Contains("BUTTON-BAR"))
                {
                    if (input.Substring(input.LastIndexOf('=') + 1) == "1")
                    {
                        this.m_barButton = true;
                    }
                    else
                    {
                        this.m_barButton = false;
                    }
                }

                if (swRead == 1 && input.ToUpper().Contains("BUTTON-WBON"))
                {
                    if (input.Substring(input.LastIndexOf('=') + 1) == "1")
                    {
                        this.m_wbonButton = true;
                    }
                    else
                    {
                        this.m_wbonButton = false;
                    }
                }


                // Parameter Log-Datei erstellen an/aus  
                if (swRead == 1 && input.ToUpper().Contains("LOGFUNKTION"))
                {
                    if (input.Substring(input.LastIndexOf('=') + 1) == "1")
                    {
                        this.m_LogFunktion = true;
                    }
                    else
                    {
                        this.m_LogFunktion = false;
                    }
                }

                // A line containing '[' ends the section. This check comes after the key checks,
                // so such a line is still read for keys.
                if (swRead == 1 && input.ToUpper().Contains("["))
                {
                    swRead = 0;
                    return;
                }

                // Each HEADER= line adds one entry to HeaderList, in file order.
                if (swRead == 1 && input.ToUpper().Contains("HEADER="))
                {
                    headerList.Add(input.Substring(input.LastIndexOf('=') + 1));
                }

                if (swRead == 1 && input.ToUpper().Contains("["))
                {
                    swRead = 0;
                    return;
                }
            }
            catch (Exception ex)
            {
                KassePelrivexOrdermanSol.WriteLog.OnLogFileEvent(new object(),
                    new KassePelrivexOrdermanSol.LogFileArgs(ex, "readParamValues",
                    ex.Message, "clsReadini"));
            }
        }

        /// <summary>
        /// Pass two handler: groups the B-TAB lines between a B-KARTE line and a B-ENDE-KARTE line
        /// into one card.
        /// </summary>
        private void readParamValues2(string input)
        {
            try
            {
                if (input.Trim() == "[ORDERMAN]" && swRead == 0)
                {
                    swRead = 1;
                    return;
                }

                if (swRead == 1 && input.ToUpper().Contains("REM "))
                {
                    return;
                }

                // Each B-KARTE line starts a card. Its short name (felder[0]) maps to counter + "#"
                // + felder[1], so the third card's value begins with "3#". A repeated short name
                // throws and the error is logged.
                if (swRead == 1 && input.ToUpper().Contains("B-KARTE"))
                {
                    kartenCounter++;
                    string aKarte= input.Substring(input.LastIndexOf('=') + 1);

                    string[] felder = clsHelpFunc.SplittData(aKarte);

                    //kommt aus ini Text oder Nr
                    kartennamen = kartenCounter+"#" + felder[1].Trim();
            
                    //kommt aus ini T1
                    hashKartenKurzBez.Add(felder[0].Trim(),kartennamen);
                }
                // B-TAB1 to B-TAB8 fill keys 0 to 7 of the current card's table. A repeated key
                // shows a message box, keeps the first value and skips the line.
                if (swRead == 1 && input.ToUpper().Contains("B-TAB1"))
                {
                    if (hashTabList.Contains(0))
                    {
                        MessageBox.Show("Achtung Karte " + input + " doppelt vergeben, orderman.ini kontrollieren!");
                        return;
                    }
                    hashTabList.Add(0, input.Substring(input.LastIndexOf('=') + 1));
                }

                if (swRead == 1 && input.ToUpper().Contains("B-TAB2"))
                {
                    if (hashTabList.Contains(1))
                    {
                        MessageBox.Show("Achtung Karte " + input + " doppelt vergeben, orderman.ini kontrollieren!");
                        return;
                    }
                    hashTabList.Add(1, input.Substring(input.LastIndexOf('=') + 1));
                }

                if (swRead == 1 && input.ToUpper().Contains("B-TAB3"))
                {
                    if (hashTabList.Contains(2))
                    {
                        MessageBox.Show("Achtung Karte " + input + " doppelt vergeben, orderman.ini kontrollieren!");
                        return;
                    }
                    hashTabList.Add(2, input.Substring(input.LastIndexOf('=') + 1));
                }

                if (swRead == 1 && input.ToUpper().Contains("B-TAB4"))
                {
                    if (hashTabList.Contains(3))
                    {
                        MessageBox.Show("Achtung Karte " + input + " doppelt vergeben, orderman.ini kontrollieren!");
                        return;
                    }
                    hashTabList.Add(3, input.Substring(input.LastIndexOf('=') + 1));
                }

                if (swRead == 1 && input.ToUpper().Contains("B-TAB5"))
                {
                    if (hashTabList.Contains(4))
                    {
                        MessageBox.Show("Achtung Karte " + input + " doppelt vergeben, orderman.ini kontrollieren!");
                        return;
                    }
                    hashTabList.Add(4, input.Substring(input.LastIndexOf('=') + 1));
                }

                if (swRead == 1 && input.ToUpper().Contains("B-TAB6"))
                {
                    if (hashTabList.Contains(5))
                    {
                        MessageBox.Show("Achtung Karte " + input + " doppelt vergeben, orderman.ini kontrollieren!");
                        return;
                    }
                    hashTabList.Add(5, input.Substring(input.LastIndexOf('=') + 1));
                }

                if (swRead == 1 && input.ToUpper().Contains("B-TAB7"))
                {
                    if (hashTabList.Contains(6))
                    {
                        MessageBox.Show("Achtung Karte " + input + " doppelt vergeben, orderman.ini kontrollieren!");
                        return;
                    }
                    hashTabList.Add(6, input.Substring(input.LastIndexOf('=') + 1));
                }

                if (swRead == 1 && input.ToUpper().Contains("B-TAB8"))
                {
                    if (hashTabList.Contains(7))
                    {
                        MessageBox.Show("Achtung Karte " + input + " doppelt vergeben, orderman.ini kontrollieren!");
                        return;
                    }
                    hashTabList.Add(7, input.Substring(input.LastIndexOf('=') + 1));
                }

                // If the card name is already a key, Add throws and the exception is logged. The
                // current table is then kept and receives the following B-TAB lines.
                if (swRead == 1 && input.ToUpper().Contains("B-ENDE-KARTE"))
                {
                    hashKarteList.Add(kartennamen, hashTabList);
                    hashTabList = new Hashtable();
                    kartennamen = string.Empty;
                }

                // Ends the section for pass two; card lines after it are ignored until another
                // [ORDERMAN] header.
                if (swRead == 1 && input.ToUpper().Contains("["))
                {
                    swRead = 0;
                    return;
                }


            }
            catch (Exception ex)
            {
                // The message and stack trace are logged, the line is skipped and reading goes on
                // with the next line.
                WriteLog.WriteLogFile("Fehler beim Lesen der Karten : " + ex.Message +" Stack: "+ex.StackTrace);
            }
        }

        /// <summary>
        /// Pass three handler: each RAUM line defines one room as a name and its list of tables.
        /// </summary>
        private void readParamValues3(string input)
        {
            List<string> tischplan = null;
                try
                {
                    if(input.Trim()=="[ORDERMAN]" && swRead==0)
                    {
                        swRead=1;
                        return;
                    }
                    if(swRead==1 && input.ToUpper().Contains("REM "))
                    {
                        return;
                    }
                    // Splits the value with clsHelpFunc.SplittData. Field 0 is the room name, and
                    // field 1 is split again with clsHelpFunc.SplittDataKomma into the room's
                    // tables. A new list is made for each line.
                    if(swRead==1 && input.ToUpper().Contains("RAUM"))
                    {
                        // UseTischplanG is turned on before the value is parsed, so it stays on
                        // even if the rest of the line fails.
                        clsVariablen.UseTischplanG=true;
                        tischplan = new List<string>();
                        string aRaum= input.Substring(input.LastIndexOf('=')+1);
                        string[] felder = clsHelpFunc.SplittData(aRaum);
                        raumbez = felder[0].Trim();
                        
                        string[] arrtische = clsHelpFunc.SplittDataKomma(felder[1].Trim());

                        foreach(string tisch in arrtische)
                        {
                            tischplan.Add(tisch);
                        }

                        // RoomList gets the name for every RAUM line, repeats included.
                        // hashTischplan keeps only the tables from the first line with that name.
                        if (clsVariablen.RoomList == null)
                            clsVariablen.RoomList = new List<string>();   
     
                        clsVariablen.RoomList.Add(raumbez);
                        if (clsVariablen.hashTischplan == null)
                            clsVariablen.hashTischplan = new Hashtable();
                        if (!clsVariablen.hashTischplan.Contains(raumbez))
                        {
                            clsVariablen.hashTischplan.Add(raumbez, tischplan);
                        }
                    }
                    if(swRead==1 && input.ToUpper().Contains("["))
                    {
                        swRead=0;
                        return;
                    }
                }
                catch(Exception ex)
                {
                    // Room errors are logged with message and stack trace, and reading continues
                    // with the next line.
                    WriteLog.WriteLogFile("Fehler beim Lesen der Räume : " + ex.Message + " Stack: " + ex.StackTrace);
                }
        }
        #region props
        public bool ShowArtikelNummerInList
        {
            get
            {
                return bShowArtikelNummerInList;
            }
        }

        public bool LogFunktion
        {
            get
            {
                return m_LogFunktion;
            }
        }

        public bool LoadLogsFromSol
        {
            get
            {
                return m_LoadLogsFromSol;
            }
        }


        public Hashtable HashOMWS
        {
            get
            {
                return hashOMWS;
            }
        }

        public Hashtable HashWSOM
        {
            get
            {
                return hashWSOM;
            }
        }

        /// <summary>
        /// Returns the 64-slot array itself; slots after the last WS entry read are null.
        /// </summary>
        public String[] WSArray
        {
            get
            {
                return arWS;
            }
        }

        public String Path
        {
            get
            {
                return path;
            }
        }

        /// <summary>
        /// PathOM, Baud and ComPort are null when their key never appears, while Path defaults to
        /// an empty string.
        /// </summary>
        public String PathOM
        {
            get
            {
                return pathOM;
            }
        }

        public String Baud
        {
            get
            {
                return baud;
            }
        }

        public String ComPort
        {
            get
            {
                return comport;
            }
        }

        /// <summary>
        /// Never returns null; an empty list is returned when none exists.
        /// </summary>
        public List<string> HeaderList
        {
            get
            {
                if (headerList == null)
                {
                    return new List<string>();
                }
                else
                {
                    return headerList;
                }
            }
        }
        #endregion
    }
}
