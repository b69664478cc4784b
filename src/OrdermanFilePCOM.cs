/*
 * Passes text files between this program and another process, one pair per workstation id ws. The
 * WriteOrdermanFile overloads wait until the previous om-pc<ws>.txt is gone, then write a new one.
 * The ReadOrdermanFile overloads parse pc-om<ws>.txt into header lines and a list. They then save
 * its raw text per ws via CopyInstFile and delete it. CopyOrdermanSaveFileToOriginal can later
 * write that saved text back as pc-om<ws>.txt. The static list and blisteinlesen are shared by
 * every reader, so each read replaces the list the previous read left behind.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using ORDERMAN.OmanDRV;
using System.IO;
using System.Windows.Forms;

namespace KassePelrivexOrdermanSol
{
    class OrdermanFilePCOM
    {
        /// <summary>
        /// Raised from the finally of every write, so it fires whether the write succeeded or
        /// failed. Readers also raise it. The args carry the first text line, a direction tag ("OM"
        /// for written, "PC" for read) and ws.
        /// </summary>
        public static event OrdermanFileHandler OrdermanFileEvent;
        /// <summary>
        /// List lines of the most recent read. Each ReadOrdermanFile or ReadOrdermanArtikelFile
        /// call assigns a fresh List, so a reference taken earlier keeps the older content.
        /// </summary>
        private static List<string> list;
        /// <summary>
        /// Set once a marker line has been read; after that every line goes to list instead of the
        /// header slots. Each reader resets it before starting and again after a completed pass.
        /// </summary>
        private static bool blisteinlesen = false;

        private static frmOM _frmOM;

        /// <summary>
        /// The null check makes raising the event a no-op when nothing is subscribed.
        /// </summary>
        public static void OnOrdermanFileEvent(Object o, OrdermanFileArgs e)
        {
            if (OrdermanFileEvent != null)
            {
                OrdermanFileEvent(o, e);
            }
        }
        
        /// <summary>
        /// Unlike the other write overloads, this one writes to clsVariablen.Path, or to the
        /// working directory when Path is empty. DeleteOMPCFile looks in that same directory.
        /// </summary>
        public static void WriteOrdermanFile(string text, string ws)
        {
            string path;
            if (clsVariablen.Path.Length > 0 )
            {
                path = clsVariablen.Path + @"\";
            }
            else
            {
                path = System.Environment.CurrentDirectory + @"\";
            }
            // ws is trimmed, so ws " 3 " gives "...\om-pc3.txt".
            string filename = path + "om-pc" + ws.Trim() + ".txt";

            // A file still present means the previous one has not been consumed yet. The calling
            // thread polls every 50 ms and only goes on once the file is gone.
            while (File.Exists(filename))
            {
                System.Threading.Thread.Sleep(50);
            }
            try
            {
                // false overwrites any file that appeared since the wait; code page 1252 is the
                // encoding the readers use too.
                using (StreamWriter sw = new StreamWriter(filename, false, Encoding.GetEncoding(1252)))
                {
                    sw.WriteLine(text);
                    sw.Close();
                }
            }
            catch (IOException e)
            {
                // A file still held open by the other side raises IOException. The whole write is
                // then repeated, including the wait for the file to disappear. Without such a
                // file (e.g. a missing folder) a repeat would fail alike, so it is only logged.
                if (File.Exists(filename)) WriteOrdermanFile(text, ws);
                else WriteLog.WriteLogFile(e.Message);
            }
            catch (Exception e)
            {
                WriteLog.WriteLogFile(e.Message);
            }
            finally
            {
                // This runs even after a failed write. When the IOException branch recursed, every
                // nested call raises its own event as well, so one call can raise several.
                OnOrdermanFileEvent(new object(), new OrdermanFileArgs(text, "OM", ws));
            }
        }

        /// <summary>
        /// Same wait, retry and event pattern as the first overload, but the file goes to
        /// clsVariablen.GetPathMfserver. The event carries only the first line.
        /// </summary>
        public static void WriteOrdermanFile(string text, string text2, string ws)
        {
            string filename = clsVariablen.GetPathMfserver + "om-pc" + ws.Trim() + ".txt";

            while (File.Exists(filename))
            {
                System.Threading.Thread.Sleep(50);
            }
            try
            {
                using (StreamWriter sw = new StreamWriter(filename, false, Encoding.GetEncoding(1252)))
                {
                    sw.WriteLine(text);
                    sw.WriteLine(text2);
                    sw.Close();
                }
            }
            catch (IOException e)
            {
                if (File.Exists(filename)) WriteOrdermanFile(text, text2, ws);
                else WriteLog.WriteLogFile(e.Message);
            }
            catch (Exception e)
            {
                WriteLog.WriteLogFile(e.Message);
            }
            finally
            {
                OnOrdermanFileEvent(new object(), new OrdermanFileArgs(text, "OM", ws));
            }
        }
        
        /// <summary>
        /// Writes the four texts as four lines in argument order. Only text reaches the event.
        /// </summary>
        public static void WriteOrdermanFile(string text, string text2, string text3, string text4, string ws)
        {
            string filename = clsVariablen.GetPathMfserver + "om-pc" + ws.Trim() + ".txt";
            
            while (File.Exists(filename))
            {
                System.Threading.Thread.Sleep(50);
            }
            try
            {
                using (StreamWriter sw = new StreamWriter(filename, false, Encoding.GetEncoding(1252)))
                {
                    sw.WriteLine(text);
                    sw.WriteLine(text2);
                    sw.WriteLine(text3);
                    sw.WriteLine(text4);
                    sw.Close();
                }
            }
            catch (IOException e)
            {
                if (File.Exists(filename)) WriteOrdermanFile(text, text2, text3, text4, ws);
                else WriteLog.WriteLogFile(e.Message);
            }
            catch (Exception e)
            {
                WriteLog.WriteLogFile(e.Message);
            }
            finally
            {
                OnOrdermanFileEvent(new object(), new OrdermanFileArgs(text, "OM", ws));
            }
        }
        
        /// <summary>
        /// Writes text first, then one line per list entry. An empty list leaves a one-line file.
        /// </summary>
        public static void WriteOrdermanFile(string text, List<string> list, string ws)
        {
            string filename = clsVariablen.GetPathMfserver + "om-pc" + ws.Trim() + ".txt";

            while (File.Exists(filename))
            {
                System.Threading.Thread.Sleep(50);
            }
            try
            {
                using (StreamWriter sw = new StreamWriter(filename, false, Encoding.GetEncoding(1252)))
                {
                    sw.WriteLine(text);
                    foreach (string st in list)
                    {
                        sw.WriteLine(st);
                    }
                    sw.Close();
                }
            }
            catch (IOException e)
            {
                if (File.Exists(filename)) WriteOrdermanFile(text, list, ws);
                else WriteLog.WriteLogFile(e.Message);
            }
            catch (Exception e)
            {
                WriteLog.WriteLogFile(e.Message);
            }
            finally
            {
                OnOrdermanFileEvent(new object(), new OrdermanFileArgs(text, "OM", ws));
            }
        }
        
        /// <summary>
        /// Reads pc-om&lt;ws&gt;.txt and returns its header lines; the lines after the first marker
        /// go to list. lines[0] is "KEINEDATEI" when the file is missing or empty, and "FILESPERRE"
        /// on an IOException. After a full pass the raw content is saved through CopyInstFile, the
        /// file is copied for REFRESH-ARV, the event fires and the file is deleted.
        /// </summary>
        public static string[] ReadOrdermanFile(string ws, OrdermanDevice om)
        {
            bool bartcpy = false;
            bool bconnect = false;
            // Makes sure inst is taken from the first line only; markers further down may still
            // overwrite it.
            bool breadinst = false;
            string inst = string.Empty;
            blisteinlesen = false;
            string filename = string.Empty;
            // Lines up to and including the first list marker fill these four slots in file order;
            // header lines past them are not kept. Slots 2 and 3 stay null unless the file has
            // that many header lines.
            string[] lines = new string[] { string.Empty, string.Empty, null, null };
            list = new List<string>();
            try
            {
                filename = clsVariablen.GetPathMfserver + "pc-om" + ws.Trim() + ".txt";
                FileInfo fi = new FileInfo(filename);
                // File.Exists is tested first, so fi.Length is read only for an existing file; a
                // zero-length file is treated like a missing one.
                if (File.Exists(filename) && fi.Length > 0)
                {
                    int index = 0;

                    using (StreamReader sr = new StreamReader(filename, Encoding.GetEncoding(1252)))
                    {
                        string line;
                        // Example: lines "X", "Y", "REFRESH-TISCH", "T1" give lines = {X, Y,
                        // REFRESH-TISCH, null}, list = {T1} and inst "X". A file starting with
                        // "SHOW-ORDISP" puts the marker in lines[0] and every later line in list.
                        while ((line = sr.ReadLine()) != null)
                        {
                            if (!breadinst)
                            {
                                inst = line.Trim().ToUpper();
                            }

                            breadinst = true;
                            // The flag is tested before this line's own marker check, so a marker
                            // line is stored as a header and list mode starts with the next line.
                            // Once on, it stays on, and later marker lines land in list.
                            if (blisteinlesen)
                            {
                                list.Add(line);
                            }
                            else if (index < lines.Length)
                            {
                                lines[index] = line;
                                index++;
                            }

                            // A marker must fill the whole line after trimming; case is ignored
                            // through ToUpper.
                            if (line.Trim().ToUpper() == "SHOW-DBOXRECHNUNG")
                            {
                                blisteinlesen = true;

                            }
                            if (line.Trim().ToUpper() == "SHOW-DBOXMESSAGEEMPFANGEN")
                            {
                                blisteinlesen = true;

                            }
                            if (line.Trim().ToUpper() == "SHOW-ORDISP")
                            {
                                blisteinlesen = true;
                            }
                            if (line.Trim().ToUpper() == "SHOW-DBOX2BUTTONS")
                            {
                                blisteinlesen = true;
                            }
                            if (line.Trim().ToUpper() == "SHOW-DBOX4BUTTONS")
                            {
                                blisteinlesen = true;
                            }
                            if (line.Trim().ToUpper() == "SHOW-DBOX5BUTTONS")
                            {
                                blisteinlesen = true;
                            }
                            if (line.Trim().ToUpper() == "REFRESH-DBOXREDISP")
                            {
                                blisteinlesen = true;
                            }
                            if (line.Trim().ToUpper() == "REFRESH-TISCH")
                            {
                                blisteinlesen = true;
                            }
                            if (line.Trim().ToUpper() == "REFRESH-TISCH-PGUP")
                            {
                                blisteinlesen = true;
                            }
                            if (line.Trim().ToUpper() == "REFRESH-TISCH-PGDN")
                            {
                                blisteinlesen = true;
                            }
                            if (line.Trim().ToUpper() == "SHOW-DBOXREDRUCK")
                            {
                                blisteinlesen = true;
                            }
                            if (line.Trim().ToUpper() == "REFRESH-GANAMEZI")
                            {
                                blisteinlesen = true;
                            }
                            if (line.Trim().ToUpper() == "SHOW-DBOXTISCHFUNKTIONEN")
                            {
                                blisteinlesen = true;
                            }
                            if (line.Trim().ToUpper() == "SHOW-DBOXSPLITT")
                            {
                                blisteinlesen = true;
                            }
                            if (line.Trim().ToUpper() == "SHOW-DBOXSPLITTMB")
                            {
                                blisteinlesen = true;
                            }
                            if (line.Trim().ToUpper() == "SHOW-KIDISP")
                            {
                                blisteinlesen = true;
                            }
                            // REFRESH-GA and REFRESH-ARSG both force inst to "REFRESH-GA",
                            // whatever the first line was.
                            if (line.Trim().ToUpper() == "REFRESH-GA")
                            {
                                blisteinlesen = true;
                                inst = "REFRESH-GA";
                            }
                            if (line.Trim().ToUpper() == "REFRESH-ARSG")
                            {
                                blisteinlesen = true;
                                inst = "REFRESH-GA";
                            }
                            if (line.Trim().ToUpper() == "REFRESH-BD")
                            {
                                blisteinlesen = true;
                            }
                            // Only this marker sets bartcpy, so only these files get the extra arv
                            // copy below.
                            if (line.Trim().ToUpper() == "REFRESH-ARV")
                            {
                                blisteinlesen = true;
                                bartcpy = true;
                                inst = "REFRESH-ARV";
                            }
                            if (line.Trim().ToUpper() == "SHOW-DBOXBEILAGEN")
                            {
                                blisteinlesen = true;
                            }
                            if (line.Trim().ToUpper() == "SHOW-DBOXBEILAGENGRUPPE")
                            {
                                blisteinlesen = true;
                            }
                            if (line.Trim().ToUpper() == "REFRESH-ZLGWAE")
                            {
                                blisteinlesen = true;
                            }
                            if (line.Trim().ToUpper() == "REFRESH-ZLGZART")
                            {
                                blisteinlesen = true;
                            }
                            if (line.Trim().ToUpper() == "SHOW-DBOXZLG")
                            {
                                blisteinlesen = true;
                            }
                        }

                        // The reader is closed before the using block ends, so the file is no
                        // longer held open here when it is copied and deleted below.
                        sr.Close();

                        // The raw text is stored per ws before the delete, so
                        // CopyOrdermanSaveFileToOriginal can recreate the file later.
                        if (!bconnect) CopyInstFile(filename, inst, clsVariablen.GetPathMfserver, ws);

                        // inst is normally "REFRESH-ARV" here. In this overload a later REFRESH-GA
                        // or REFRESH-ARSG line would have changed it, and CopyArtikelFile then
                        // writes are<ws>.txt instead.
                        if (bartcpy)
                        {
                            CopyArtikelFile(filename, inst, clsVariablen.GetPathMfserver, ws);
                            bartcpy = false;
                        }

                        // In this overload the event fires only after a completed pass, never for
                        // KEINEDATEI or FILESPERRE.
                        OnOrdermanFileEvent(new object(), new OrdermanFileArgs(lines[0], "PC", ws));

                        // The delete comes last, so the file stays in place if any earlier step
                        // throws.
                        File.Delete(filename);

                        blisteinlesen = false;

                    }

                }

                else
                {
                    // The return still runs the finally, which hands the device the new empty
                    // list.
                    lines[0] = "KEINEDATEI";
                    return lines;
                }

            }

            catch (IOException)
            {
                // An IOException from any step, including the delete, ends here; the file is not
                // deleted by this path.
                lines[0] = "FILESPERRE";
                return lines;
            }

            catch (Exception e)
            {
                // Other failures are only logged; the header slots are returned as far as they
                // were filled.
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(e, "ReadOrdermanFile-Allgemeine Exception", string.Empty, "OrdermanFilePCOM"));
            }

            finally
            {
                // Runs on every exit. The device's OMList is replaced only when it already holds a
                // list, and then gets whatever this call collected, which may be empty or partial.
                if (om.OMDaten.OMList != null)
                {
                    om.OMDaten.OMList = list;
                }
            }
            return lines;
        }

        /// <summary>
        /// This overload has no device argument and only two header slots. It does not treat
        /// REFRESH-GA, REFRESH-ARSG, REFRESH-BD, REFRESH-ZLGWAE, REFRESH-ZLGZART or SHOW-DBOXZLG as
        /// markers, so those lines do not switch to list mode here. CopyInstFile is called after
        /// every completed pass.
        /// </summary>
        public static string[] ReadOrdermanFile(string ws)
        {
            // Declared outside the try so the catch blocks and the finally can close it; closing
            // an already closed StreamReader again has no effect.
            StreamReader sr = null;
            bool bartcpy = false;
            bool breadinst = false;
            string inst = string.Empty;
            blisteinlesen = false;
            string filename = clsVariablen.GetPathMfserver  + "pc-om" + ws.Trim() + ".txt";
            // This overload has only two header slots; header lines past them before the list
            // marker are not kept.
            string[] lines = new string[] { string.Empty, string.Empty};
            list = new List<string>();
            try
            {
                
                FileInfo fi = new FileInfo(filename);
                if (File.Exists(filename) && fi.Length > 0)
                {
                    int index = 0;
                    sr = new StreamReader(filename, Encoding.GetEncoding(1252));
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        if (!breadinst)
                        {
                            inst = line.Trim().ToUpper();
                        }

                        breadinst = true;
                        if (blisteinlesen)
                        {
                            list.Add(line);
                        }
                        else if (index < lines.Length)
                        {
                            lines[index] = line;
                            index++;
                        }

                        if (line.Trim().ToUpper() == "SHOW-DBOXMESSAGEEMPFANGEN")
                        {
                            blisteinlesen = true;

                        }
                        if (line.Trim().ToUpper() == "SHOW-ORDISP")
                        {
                            blisteinlesen = true;
                        }
                        if (line.Trim().ToUpper() == "SHOW-DBOX2BUTTONS")
                        {
                            blisteinlesen = true;
                        }
                        if (line.Trim().ToUpper() == "SHOW-DBOX5BUTTONS")
                        {
                            blisteinlesen = true;
                        }
                        if (line.Trim().ToUpper() == "SHOW-DBOX4BUTTONS")
                        {
                            blisteinlesen = true;
                        }
                        if (line.Trim().ToUpper() == "REFRESH-DBOXREDISP")
                        {
                            blisteinlesen = true;
                        }
                        if (line.Trim().ToUpper() == "REFRESH-TISCH")
                        {
                            blisteinlesen = true;
                        }
                        if (line.Trim().ToUpper() == "REFRESH-TISCH-PGUP")
                        {
                            blisteinlesen = true;
                        }
                        if (line.Trim().ToUpper() == "REFRESH-TISCH-PGDN")
                        {
                            blisteinlesen = true;
                        }
                        if (line.Trim().ToUpper() == "SHOW-DBOXREDRUCK")
                        {
                            blisteinlesen = true;
                        }
                        if (line.Trim().ToUpper() == "REFRESH-GANAMEZI")
                        {
                            blisteinlesen = true;
                        }
                        if (line.Trim().ToUpper() == "SHOW-DBOXTISCHFUNKTIONEN")
                        {
                            blisteinlesen = true;
                        }
                        if (line.Trim().ToUpper() == "SHOW-DBOXSPLITT")
                        {
                            blisteinlesen = true;
                        }
                        if (line.Trim().ToUpper() == "SHOW-DBOXSPLITTMB")
                        {
                            blisteinlesen = true;
                        }
                        if (line.Trim().ToUpper() == "SHOW-KIDISP")
                        {
                            blisteinlesen = true;
                        }
                        if (line.Trim().ToUpper() == "SHOW-DBOXRECHNUNG")
                        {
                            blisteinlesen = true;
                        }
                        if (line.Trim().ToUpper() == "REFRESH-ARV")
                        {
                            blisteinlesen = true;
                            bartcpy = true;
                            inst = "REFRESH-ARV";
                        }
                        if (line.Trim().ToUpper() == "SHOW-DBOXBEILAGEN")
                        {
                            blisteinlesen = true;
                        }
                        if (line.Trim().ToUpper() == "SHOW-DBOXBEILAGENGRUPPE")
                        {
                            blisteinlesen = true;
                        }
                        
                    }

                    sr.Close();

                    CopyInstFile(filename, inst, clsVariablen.GetPathMfserver , ws);

                    if (bartcpy)
                    {
                        CopyArtikelFile(filename, inst, clsVariablen.GetPathMfserver , ws);
                        bartcpy = false;
                    }

                    File.Delete(filename);
                    
                    blisteinlesen = false;
                }

                else
                {
                    lines[0] = "KEINEDATEI";
                    return lines;
                }

            }

            catch (IOException)
            {
                if (sr != null) sr.Close();
                lines[0] = "FILESPERRE";
                return lines;
            }

            catch (Exception e)
            {
                if (sr != null) sr.Close();
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(e, "ReadOrdermanFile-Allgemeine Exception", string.Empty, "OrdermanFilePCOM"));
            }

            finally
            {
                // Unlike the other overload, the event fires on every exit, so subscribers also
                // receive "KEINEDATEI" and "FILESPERRE" in lines[0].
                OnOrdermanFileEvent(new object(), new OrdermanFileArgs(lines[0], "PC", ws));
                if (sr != null) sr.Close();
            }
            return lines;
        }

        /// <summary>
        /// Copies the whole received file: to arv&lt;ws&gt;.txt when inst is "REFRESH-ARV",
        /// otherwise to are&lt;ws&gt;.txt, overwriting any earlier copy. A missing source does
        /// nothing; errors are logged together with the source name.
        /// </summary>
        public static void CopyArtikelFile(string filename, string inst, string path, string ws)
        {
            try
            {
                if (File.Exists(filename))
                {
                    string copyfile = string.Empty;
                    if (inst == "REFRESH-ARV")
                    {
                        copyfile = path + "arv" + ws.Trim() + ".txt";
                    }
                    else
                    {
                        copyfile = path + "are" + ws.Trim() + ".txt";
                    }
                    File.Copy(filename, copyfile, true);
                    
                }
            }

            catch (Exception e)
            {
                WriteLog.WriteLogFile(e.Message + " " + filename);

            }
        }
        
        /// <summary>
        /// Drops any saveLastInst entry for ws, then replaces the saveInstFile entry for ws with
        /// the file's full text. The entry for ws is removed even when the file no longer exists.
        /// </summary>
        public static void CopyInstFile(string filename, string inst, string path, string ws)
        {
            try
            {
                if (clsVariablen.saveLastInst.Contains(ws))
                    clsVariablen.saveLastInst.Remove(ws);

                if (File.Exists(filename))
                {
                    
                    StreamReader sr = new StreamReader(filename, Encoding.GetEncoding(1252)); 
                    // ReadToEnd keeps the line breaks, and CopyOrdermanSaveFileToOriginal writes
                    // the text back with Write in the same encoding, so the restored file matches
                    // the one read.
                    string line = sr.ReadToEnd();
                    sr.Close();
                    if (clsVariablen.saveInstFile.Contains(ws))
                    {
                        // The old entry is removed first, so Add never meets an existing key for
                        // ws.
                        clsVariablen.saveInstFile.Remove(ws);
                    }
                    clsVariablen.saveInstFile.Add(ws, line);

                }
            }
            catch (Exception e)
            {
                WriteLog.WriteLogFile(e.Message + " " + filename);

            }
        }

        /// <summary>
        /// Returns the list object the latest read created, not a copy.
        /// </summary>
        public static List<string> List 
        {
            get { return list; }
        }

        public static frmOM FrmOM
        {
            get { return _frmOM; }
            set { _frmOM = value; }
        }

        /// <summary>
        /// Builds a table from orderman-tasten&lt;ws&gt;.ini in GetPathOM; unlike the other file
        /// names, ws is not trimmed here. Only lines after the first line containing
        /// "ORDERMAN-TASTEN" are parsed. A missing file returns an empty table.
        /// </summary>
        public static Hashtable ReadOrdermanArtikelFileMenuCard(string ws)
        {
            StreamReader sr = null;
            bool bartcpy = false;
            blisteinlesen = false;
            string filename = clsVariablen.GetPathOM + "orderman-tasten" + ws + ".ini";
            Hashtable ht = new Hashtable();
            try
            {
                
                if (File.Exists(filename))
                {
                    sr = new StreamReader(filename, Encoding.GetEncoding(1252));
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        // A line is skipped when its upper-cased text contains "REM" at any
                        // position, not only at the start.
                        if (line.ToUpper().Contains("REM"))
                        {
                            continue;
                        }
                        if (bartcpy)
                        {
                            if (!(line == String.Empty))
                            {
                                // Fields are split on single spaces: "12 A B" gives key "12" with
                                // ("A", "B"). "12  A B" gives an empty second field. A line with
                                // fewer than three fields, or a repeated key, throws; the catch
                                // logs it and the table is returned with the entries added so far.
                                string[] lines = line.Split(' ');
                                ht.Add(lines[0].Trim(), new OrdermanArtikelMenu(lines[1].Trim(), lines[2].Trim()));
                            }
                        }
                        // Tested after the parse step, so the section line itself is never parsed
                        // as an entry.
                        if (line.Contains("ORDERMAN-TASTEN"))
                        {
                            bartcpy = true;
                        }
                    }
                }
                else
                {
                    return new Hashtable();
                }

            }

            catch (Exception e)
            {
                WriteLog.WriteLogFile(e.Message + " " + filename);
            }
            finally
            {
                if (sr != null) sr.Close();
            }
            return ht;
        }


        /// <summary>
        /// Reads arv&lt;ws&gt;.txt, the copy written by CopyArtikelFile, into the static list:
        /// every line after the first REFRESH-ARV line. Returns false only when the file is
        /// missing; read errors are logged and still return true. The file is left in place.
        /// </summary>
        public static bool ReadOrdermanArtikelFile(string ws)
        {
            StreamReader sr = null;
            blisteinlesen = false;
            string filename = clsVariablen.GetPathMfserver + "arv" + ws.Trim() + ".txt";
            string[] lines = new string[] { string.Empty, string.Empty };
            list = new List<string>();
            try
            {

                if (File.Exists(filename))
                {
                    int index = 0;
                    sr = new StreamReader(filename, Encoding.GetEncoding(1252));
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        if (blisteinlesen)
                        {
                            list.Add(line);
                        }
                        else if (index < lines.Length)
                        {
                            lines[index] = line;
                            index++;
                        }
                        if (line.Trim().ToUpper() == "REFRESH-ARV")
                        {
                            blisteinlesen = true;
                        }

                    }
                }
                else
                {
                    return false;
                }

            }

            catch (Exception e)
            {
                WriteLog.WriteLogFile(e.Message + " " + filename);
            }
            finally
            {
                if (sr != null) sr.Close();
                // Reset here so a later reader does not start in list mode, even after an error.
                blisteinlesen = false;
            }
            return true;
        }

        /// <summary>
        /// Deletes every file whose extension is ".sav", in any case, directly inside Path or the
        /// working directory; subfolders are not searched. Nothing is caught, so an I/O error
        /// reaches the caller.
        /// </summary>
        public static void DeleteFiles()
        {
            string path;
            if (clsVariablen.Path.Length > 0)
            {
                path = clsVariablen.Path + @"\";
            }
            else
            {
                path = System.Environment.CurrentDirectory + @"\";
            }
            string[] files = System.IO.Directory.GetFiles(path);
            foreach (string file in files)
            {
                FileInfo fi = new FileInfo(file);
                if (fi.Extension.ToLower() == ".sav")
                {
                    File.Delete(file);
                }
            }
        }

        public static void DeleteOMPCFile(string ws)
        {
            string path = string.Empty;
            string filename = string.Empty;
            if (clsVariablen.Path.Length > 0)
            {
                path = clsVariablen.Path + @"\";
            }
            else
            {
                path = System.Environment.CurrentDirectory + @"\";
            }

            try
            {
                // Uses the same directory and name as the first WriteOrdermanFile overload; the
                // upper-case "OM-PC" still finds "om-pc" because Windows file names ignore case.
                filename = path + "OM-PC" + ws.Trim() + ".txt";
                if (File.Exists(filename)) File.Delete(filename);
            }

            catch (Exception e)
            {
                WriteLog.WriteLogFile(e.Message + " " + filename);
            }
        }

        /// <summary>
        /// Recreates pc-om&lt;ws&gt;.txt from the text CopyInstFile saved for ws, overwriting any
        /// file there, so the next ReadOrdermanFile sees the same content again. The saved entry is
        /// removed as soon as it is taken, so it can be restored only once. Nothing is written when
        /// there is no entry or the saved text is empty.
        /// </summary>
        public static void CopyOrdermanSaveFileToOriginal(string ws)
        {
            string dateiname = clsVariablen.GetPathMfserver + "pc-om" + ws.Trim() + ".txt";
            string line = string.Empty;

            try
            {
                if (clsVariablen.LogFunktionON) WriteLog.WriteLogFile("WriteSaveBufferBack " + ws);

                if (clsVariablen.saveInstFile.Contains(ws))
                {
                    line = (string)clsVariablen.saveInstFile[ws];
                    clsVariablen.saveInstFile.Remove(ws);

                    if (clsVariablen.LogFunktionON) WriteLog.WriteLogFile("SaveBuffer exits: " + line + " /n/r Und Removed OK " + ws);
                }
                else
                {
                    if (clsVariablen.LogFunktionON) WriteLog.WriteLogFile("No SaveBuffer exists " + ws);
                    return;
                }

                if (string.IsNullOrEmpty(line))
                {
                    if (clsVariablen.LogFunktionON) WriteLog.WriteLogFile("SaveBuffer null or empty " + ws);
                    return;
                }

                StreamWriter sw = new StreamWriter(dateiname, false, Encoding.GetEncoding(1252));
                // Write rather than WriteLine, so no extra line break is appended to the saved
                // text.
                sw.Write(line);
                sw.Close();

                if (clsVariablen.LogFunktionON) WriteLog.WriteLogFile("SaveBuffer written OK " + ws + " " + dateiname);
                
                // This check only decides whether the success lines are logged; it does not change
                // what was written.
                if (File.Exists(dateiname))
                {
                    if (clsVariablen.LogFunktionON)
                    {
                        WriteLog.WriteLogFile("FileName erfolgreich geschrieben " + ws + " " + dateiname);
                        WriteLog.WriteLogFile("***********************************************************");
                        WriteLog.WriteLogFile(" ");
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog.WriteLogFile(e.Message + " " + dateiname);
            }
        }

    }
}
