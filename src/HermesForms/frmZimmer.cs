/*
 * Lets the device user pick one entry from a room list and reports the choice by writing it
 * through OrdermanFilePCOM for _ws. It writes "C" on Cancel and on errors caught in Shown,
 * PostbackComplete, the cell click and the BU read. When the form is shown, Daten2 decides the
 * source. One source is the BU file of _ws, read straight into the list. The other is one of
 * kazi.txt, kazi2.txt or kazi3.txt: a download method parses it through its ReadKazi variant into
 * a name-sorted and a number-sorted RecordSet, caches both in a shared clsVariablen hashtable and
 * sends them to the device. A download runs only when the file's write time is newer than the
 * matching date in OrdermanDaten, so later shows reuse the cached sets, and each postback swaps
 * the list between the two cached orders.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Data;
using ORDERMAN.OmanDRV.Hermes.Forms;

namespace KassePelrivexOrdermanSol.HermesForms
{
    class frmZimmer : Form
    {
        /// <summary>
        /// Supplies Daten2 (the option characters read in Shown) and ZimmerPfad (the folder holding
        /// the kazi files). It also holds ZiVglDate, ZiVglDate2 and ZiVglDate3, the write times
        /// that decide whether a download runs.
        /// </summary>
        private OrdermanDaten _omdaten;
        private ORDERMAN.OmanDRV.Hermes.Forms.Label lblGa;
        private ORDERMAN.OmanDRV.Hermes.Forms.List lstZimmer;
        private ORDERMAN.OmanDRV.Hermes.Forms.Button btnOK;
        private ORDERMAN.OmanDRV.Hermes.Forms.Button btnCancel;
        private ORDERMAN.OmanDRV.Hermes.Forms.Label Label276;
        private ORDERMAN.OmanDRV.Hermes.Forms.Button btnRefresh;
        private IHermesDevice _device = null;
        /// <summary>
        /// Key passed to every WriteOrdermanFile call and inserted into the BU file name, so a _ws
        /// of "3" reads BU3.txt.
        /// </summary>
        private string _ws = string.Empty;
        /// <summary>
        /// The current selection. The cell click sets it and Shown clears it; OK does nothing while
        /// it is null.
        /// </summary>
        private clsZimmerTisch _gewaehltesZimmer = null;
        /// <summary>
        /// Names of the cached RecordSets: the plain name is the name-sorted set and the Z name the
        /// number-sorted set, with one pair for each of kazi.txt, kazi2.txt and kazi3.txt. They are
        /// the keys in the clsVariablen hashtables, so Shown, PostbackComplete and the download
        /// methods must use the same strings.
        /// </summary>
        private string listname = "XLISTZIMM";
        private string listnameZ = "ZIZIMMZZ";
        private string listname2 = "XLISTZIMM2";
        private string listnameZ2 = "ZIZIMMZZ2";
        private string listname3 = "XLISTZIMM3";
        private string listnameZ3 = "ZIZIMMZZ3";
        /// <summary>
        /// Position of the item currently drawn with the ArtikelA template, or -1 when none; the
        /// next click sets that position back to Default.
        /// </summary>
        private int _oldIndex = -1;
        /// <summary>
        /// True when Daten2 starts with '1'. The list then holds the BU file's items, which exist
        /// in no cached set, so PostbackComplete leaves the list as it is.
        /// </summary>
        private bool _readBuTxt = false;
        /// <summary>
        /// First set from Daten2 in Shown, then flipped by every PostbackComplete before it reloads
        /// the list.
        /// </summary>
        private bool sortbyName = false; //List is sorted by Name or Number 
        /// <summary>
        /// Any character other than '2' or '3', '1' included, selects kazi.txt in both Shown and
        /// PostbackComplete.
        /// </summary>
        private char _ziDatei = '1'; // '2' or '3' when kazi2.txt or kazi3.txt is shown
        /// <summary>
        /// A ReadKazi variant sets this when reading throws an IOException. The matching download
        /// method checks it right after the read and clears it again; all three readers share this
        /// one field.
        /// </summary>
        private bool ioErrorKazi = false;

        public frmZimmer(IHermesDevice device, string ws, OrdermanDaten omdaten) : base(device)
        {
            _device = device;
            _ws = ws;
            _omdaten = omdaten;

            // EventHandler
            this.Shown += new EventHandler(frmZimmer_Shown);
            // Shown fills the list, PostbackComplete swaps the sort order, the cell click records
            // the choice, and OK or Cancel writes the result and hides the form.
            btnOK.Click += new EventHandler(btnOK_Click);
            btnCancel.Click += new EventHandler(btnCancel_Click);
            lstZimmer.CellButtonClick += new EventHandler<ORDERMAN.OmanDRV.Hermes.Forms.ListCellButtonClickEventArgs>(lstZimmer_CellButtonClick);
            this.PostbackComplete += new EventHandler(frmZimmer_PostbackComplete);
            // Placeholder text until Shown replaces it with the sort order, or clears it for the
            // BU list.
            Label276.Text = "Liste wird geladen ....";
        }

        /// <summary>
        /// This runs after each postback. Each postback flips between the name order and the number
        /// order and reloads the list from the cached sets of the room file the show uses. The BU
        /// list has no sets and stays as read.
        /// </summary>
        private void frmZimmer_PostbackComplete(object sender, EventArgs e)
        {
            try
            {
                if (_readBuTxt) return;
                // Picks the hashtable and the two set names for the file Shown chose, with the
                // same fallback to kazi.txt for any _ziDatei other than '2' or '3'. Example:
                // _ziDatei '3' gives hashRecordsZi3 with XLISTZIMM3 and ZIZIMMZZ3.
                Hashtable sets = _ziDatei == '2' ? clsVariablen.hashRecordsZi2 : _ziDatei == '3' ? clsVariablen.hashRecordsZi3 : clsVariablen.hashRecordsZi;
                string name = _ziDatei == '2' ? listname2 : _ziDatei == '3' ? listname3 : listname;
                string nameZ = _ziDatei == '2' ? listnameZ2 : _ziDatei == '3' ? listnameZ3 : listnameZ;
                if (sortbyName)
                {
                    sortbyName = false;
                    Label276.Text = "Sortierung nach Zimmer";
                }
                else
                {
                    sortbyName = true;
                    Label276.Text = "Sortierung nach Name";
                }
                // sortbyName was flipped just above, so this branch shows the order the label now
                // names. For example, if it was false it becomes true and the name-sorted set
                // (name) is appended.
                if (sortbyName)
                {
                    // Clearing first means a missing cache entry leaves an empty list rather than
                    // the previous order.
                    lstZimmer.Group.Clear();
                    if (sets.Contains(name))
                    {
                        RecordSet items = (RecordSet)sets[name];
                        lstZimmer.Group.Append(items);
                    }
                }
                else
                {
                    lstZimmer.Group.Clear();
                    if (sets.Contains(nameZ))
                    {
                        RecordSet items = (RecordSet)sets[nameZ];
                        lstZimmer.Group.Append(items);
                    }
                }
                if (lstZimmer.Group.Count > 0)
                {
                    lstZimmer.Group[0].FirstVisibleItem();
                    // For a single entry the click handler is called directly with that item, so
                    // it is highlighted and stored as the selection and OK works without a tap.
                    if (lstZimmer.Group.Count == 1)
                        lstZimmer_CellButtonClick(lstZimmer.Group[0], new ORDERMAN.OmanDRV.Hermes.Forms.ListCellButtonClickEventArgs(lstZimmer.Group[0], 0, new System.Drawing.Point(0, 0)));
                }
            }
            catch (Exception ex)
            {
                // Any failure ends the dialog the same way as Cancel: the error is logged, "C" is
                // written for _ws and the form hides.
                clsVariablen._logger.ErrorException("frmZimmer_PostbackComplete", ex);
                OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
                Hide();
            }
        }

        /// <summary>
        /// Marks the tapped item and stores its clsZimmerTisch as the selection. Shown and
        /// PostbackComplete also call this directly to preselect a single entry.
        /// </summary>
        private void lstZimmer_CellButtonClick(object sender, ORDERMAN.OmanDRV.Hermes.Forms.ListCellButtonClickEventArgs e)
        {
            try
            {
                // A null item clears the selection, so OK does nothing until another item is
                // picked.
                if (e.Item != null)
                {
                    // Only one item carries the ArtikelA template at a time: the one at _oldIndex
                    // goes back to Default before the new one is marked.
                    if (_oldIndex != -1)
                    {
                        lstZimmer.Group[_oldIndex].TemplateName = "Default";
                    }
                    e.Item.TemplateName = "ArtikelA";
                    // IndexOf gives the position within the current list contents; Shown resets
                    // this to -1 whenever it refills the list.
                    _oldIndex = lstZimmer.Group.IndexOf(e.Item);
                    // The Tag is the clsZimmerTisch built with the item or record. A Tag of
                    // another non-null type makes the cast throw, and the catch below then ends
                    // the dialog.
                    _gewaehltesZimmer = (clsZimmerTisch)e.Item.Tag;
                }
                else
                    _gewaehltesZimmer = null;
            }
            catch (Exception ex)
            {
                // Logs to both logs, then writes "C" and hides like Cancel.
                WriteLog.WriteLogFile("lstZimmer_CellButtonClick: Error: " + ex.Message);
                clsVariablen._logger.ErrorException("frmZimmer_PostbackComplete", ex);
                OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
                Hide();
            }
        }
        private void btnCancel_Click(object sender, EventArgs e)
        {
            // "C" is the value written for _ws on Cancel and on each error path that ends the
            // dialog.
            OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
            Hide();
        }
        private void btnOK_Click(object sender, EventArgs e)
        {
            try
            {
                // Without a selection the click is ignored and the form stays open.
                if (_gewaehltesZimmer != null)
                {
                    OrdermanFilePCOM.WriteOrdermanFile(_gewaehltesZimmer.ToString(), _ws);
                    Hide();
                }
            }
            catch (Exception ex)
            {
                // An error here is only logged: nothing is written and the form stays open, so OK
                // or Cancel can be pressed again.
                WriteLog.WriteLogFile("FrmZimmer_BtnOK_Click" + ex.Message);
            }
        }

        /// <summary>
        /// Fills the list directly from the BU file of this _ws, one ListItem per line in file
        /// order, without sorting, caching or sending sets to the device.
        /// </summary>
        private void ReadBudispTxt()
        {
            StreamReader sr = null;
            try
            {
                // BU, _ws and .txt are appended directly to GetPathMfserver; for _ws "3" the name
                // ends in BU3.txt.
                string PathBudisp = clsVariablen.GetPathMfserver + "BU" + _ws + ".txt";
                // Read as code page 1252, the same encoding the kazi readers use.
                sr = new StreamReader(PathBudisp, Encoding.GetEncoding(1252));
                string s = "Artikel";
                RecordDefinition ritem = _device.Resources.RecordDefinitions[s];
                string sfile;
                // Cleared only after the file opened, so a missing file goes straight to the
                // catch, which hides the form.
                lstZimmer.Group.Clear();
                while ((sfile = sr.ReadLine()) != null)
                {
                    // Field 0 is the name, 1 the room number and 4 the table number. A line with
                    // fewer than five fields throws and ends the dialog through the catch.
                    string[] data = clsHelpFunc.SplittData(sfile);
                    string Zinr = data[1].Trim();
                    string Name = data[0].Trim();
                    string Tbnr = data[4].Trim();
                    // Unlike the kazi path, the room text goes into clsZimmerTisch as read,
                    // without parsing or rounding.
                    clsZimmerTisch item = new clsZimmerTisch(Zinr, Tbnr);
                    ListItem ienr = new ListItem(ritem);
                    ienr.Cells[0].Value = Zinr;   // Zimmer
                    ienr.Cells[1].Value = Name;   // Bez
                    ienr.Tag = item;
                    lstZimmer.Group.Add(ienr);
                }
            }
            catch (Exception Ex)
            {
                clsVariablen._logger.ErrorException("frmZimmer - ReadBuDispTxt", Ex);
                OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
                Hide();
            }
            finally
            {
                // The reader is closed in every case, including after the catch has hidden the
                // form.
                if (sr != null)
                    sr.Close();
            }
        }

        /// <summary>
        /// Parses kazi.txt into a four-column string table: truncated room number, name, table
        /// number and room number times ten. Errors are handled inside. An IOException sets
        /// ioErrorKazi and any other exception is logged with pos; both return the rows parsed so
        /// far. A missing file gives an empty table without touching ioErrorKazi.
        /// </summary>
        private DataTable ReadKazi()
        {
            int pos = 0;
            DataTable table = new DataTable("kazi");

            try
            {
                table.Columns.Add("zizinr", System.Type.GetType("System.String"));
                table.Columns.Add("ziname", System.Type.GetType("System.String"));
                table.Columns.Add("zitinr", System.Type.GetType("System.String"));
                table.Columns.Add("zizinrmitnachkomma", System.Type.GetType("System.String"));
                // When ZimmerPfad is set, the file is read from that folder with a backslash
                // added; otherwise it is read from GetPathOfKasse(false).
                string strFileName = clsVariablen.GetPathOfKasse(false) + "kazi.txt";
                if (!String.IsNullOrEmpty(_omdaten.ZimmerPfad))
                {
                    strFileName = _omdaten.ZimmerPfad + "\\kazi.txt";
                }
                else
                    strFileName = clsVariablen.GetPathOfKasse(false) + "kazi.txt";

                // A missing file returns the empty table; the download method has already checked
                // existence and shown its message.
                if (!File.Exists(strFileName))
                    return table;
                // Cleared only once the file exists, so within this method only the IOException
                // catch below can leave it true.
                ioErrorKazi = false;

                pos = 1;
                using (StreamReader sr = new StreamReader(strFileName, Encoding.GetEncoding(1252)))
                {
                    string s = string.Empty;
                    while ((s = sr.ReadLine()) != null)
                    {
                        string[] data = clsHelpFunc.SplittData(s);
                        string zine = data[0].Trim();
                        Int32 ziZimNr = 0;
                        // In Swiss mode a comma becomes a dot before parsing; otherwise
                        // Decimal.Parse uses the current culture. The cast truncates toward zero,
                        // so "12.5" gives 12 and "0.5" gives 0, and the download's filter later
                        // drops the 0.
                        if (clsVariablen.schweiz)
                            ziZimNr = (Int32)Decimal.Parse(data[1].Trim().Replace(",", "."));
                        else
                            ziZimNr = (Int32)Decimal.Parse(data[1].Trim());
                        pos = 2;
                        // Keeps the first decimal as an integer: "12.5" gives 125 and "12" gives
                        // 120. Further digits are cut, so "12.55" gives 125.
                        Int32 ziZimmerMitNachKomma = 0;
                        if (clsVariablen.schweiz)
                            ziZimmerMitNachKomma = (Int32)(Decimal.Parse(data[1].Trim().Replace(",", ".")) * 10);
                        else
                            ziZimmerMitNachKomma = (Int32)(Decimal.Parse(data[1].Trim()) * 10);

                        pos = 2;
                        Int32 ziTisch = 0;
                        // A table field that is empty or not an integer becomes 0 instead of
                        // failing the line.
                        if (!Int32.TryParse(data[4].Trim(), out ziTisch))
                        {
                            ziTisch = 0;
                        }


                        // All four values are stored as strings, which is why the download later
                        // adds an integer column for number sorting.
                        DataRow row = table.NewRow();
                        row[0] = ziZimNr.ToString();
                        row[1] = zine;
                        row[2] = ziTisch.ToString();
                        row[3] = ziZimmerMitNachKomma.ToString();
                        table.Rows.Add(row);
                    }
                }
                return table;
            }
            catch (System.IO.IOException)
            {
                // An IOException, such as a locked file, sets the flag so the download can offer a
                // retry; the caller discards the partial table returned here.
                ioErrorKazi = true;
                return table;
            }
            catch (Exception e)
            {
                // Other errors, such as a bad number or a short line, are logged with pos. The
                // rows before the failing line are returned and used as the whole list.
                WriteLog.WriteLogFile(new LogFileArgs("ReadKazi Pos = " + pos.ToString() + " :", e.Message, "frmZimmer"));
                return table;
            }
        }


        /// <summary>
        /// Same parsing as ReadKazi, for kazi2.txt; a change to one of the three readers has to be
        /// repeated in the others.
        /// </summary>
        private DataTable ReadKazi2()
        {
            int pos = 0;
            DataTable table = new DataTable("kazi");

            try
            {
                table.Columns.Add("zizinr", System.Type.GetType("System.String"));
                table.Columns.Add("ziname", System.Type.GetType("System.String"));
                table.Columns.Add("zitinr", System.Type.GetType("System.String"));
                table.Columns.Add("zizinrmitnachkomma", System.Type.GetType("System.String"));

                string strFileName = clsVariablen.GetPathOfKasse(false) + "kazi2.txt";
                if (!String.IsNullOrEmpty(_omdaten.ZimmerPfad))
                {
                    strFileName = _omdaten.ZimmerPfad + "\\kazi2.txt";
                }
                else
                    strFileName = clsVariablen.GetPathOfKasse(false) + "kazi2.txt";


                if (!File.Exists(strFileName))
                    return table;
                // ioErrorKazi is shared by all three readers; DownloadZi2ListenToSol checks it
                // right after this read.
                ioErrorKazi = false;
                pos = 1;
                using (StreamReader sr = new StreamReader(strFileName, Encoding.GetEncoding(1252)))
                {
                    string s = string.Empty;
                    while ((s = sr.ReadLine()) != null)
                    {
                        string[] data = clsHelpFunc.SplittData(s);
                        string zine = data[0].Trim();
                        Int32 ziZimNr = 0;
                        if (clsVariablen.schweiz)
                            ziZimNr = (Int32)Decimal.Parse(data[1].Trim().Replace(",", "."));
                        else
                            ziZimNr = (Int32)Decimal.Parse(data[1].Trim());
                        pos = 2;
                        Int32 ziZimmerMitNachKomma = 0;
                        if (clsVariablen.schweiz)
                            ziZimmerMitNachKomma = (Int32)(Decimal.Parse(data[1].Trim().Replace(",", ".")) * 10);
                        else
                            ziZimmerMitNachKomma = (Int32)(Decimal.Parse(data[1].Trim()) * 10);

                        pos = 2;
                        Int32 ziTisch = 0;
                        if (!Int32.TryParse(data[4].Trim(), out ziTisch))
                        {
                            ziTisch = 0;
                        }

                        DataRow row = table.NewRow();
                        row[0] = ziZimNr.ToString();
                        row[1] = zine;
                        row[2] = ziTisch.ToString();
                        row[3] = ziZimmerMitNachKomma.ToString();
                        table.Rows.Add(row);
                    }
                }
                return table;
            }
            catch (System.IO.IOException)
            {
                ioErrorKazi = true;
                return table;
            }
            catch (Exception e)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ReadKazi Pos = " + pos.ToString() + " :", e.Message, "frmZimmer"));
                return table;
            }
        }
        /// <summary>
        /// Same parsing as ReadKazi, for kazi3.txt, reporting I/O failures through the same shared
        /// ioErrorKazi flag.
        /// </summary>
        private DataTable ReadKazi3()
        {
            int pos = 0;
            DataTable table = new DataTable("kazi");

            try
            {
                table.Columns.Add("zizinr", System.Type.GetType("System.String"));
                table.Columns.Add("ziname", System.Type.GetType("System.String"));
                table.Columns.Add("zitinr", System.Type.GetType("System.String"));
                table.Columns.Add("zizinrmitnachkomma", System.Type.GetType("System.String"));

                string strFileName = clsVariablen.GetPathOfKasse(false) + "kazi3.txt";
                if (!String.IsNullOrEmpty(_omdaten.ZimmerPfad))
                {
                    strFileName = _omdaten.ZimmerPfad + "\\kazi3.txt";
                }
                else
                    strFileName = clsVariablen.GetPathOfKasse(false) + "kazi3.txt";


                if (!File.Exists(strFileName))
                    return table;
                ioErrorKazi = false;
                pos = 1;
                using (StreamReader sr = new StreamReader(strFileName, Encoding.GetEncoding(1252)))
                {
                    string s = string.Empty;
                    while ((s = sr.ReadLine()) != null)
                    {
                        string[] data = clsHelpFunc.SplittData(s);
                        string zine = data[0].Trim();
                        Int32 ziZimNr = 0;
                        if (clsVariablen.schweiz)
                            ziZimNr = (Int32)Decimal.Parse(data[1].Trim().Replace(",", "."));
                        else
                            ziZimNr = (Int32)Decimal.Parse(data[1].Trim());
                        pos = 2;
                        Int32 ziZimmerMitNachKomma = 0;
                        if (clsVariablen.schweiz)
                            ziZimmerMitNachKomma = (Int32)(Decimal.Parse(data[1].Trim().Replace(",", ".")) * 10);
                        else
                            ziZimmerMitNachKomma = (Int32)(Decimal.Parse(data[1].Trim()) * 10);

                        pos = 2;
                        Int32 ziTisch = 0;
                        if (!Int32.TryParse(data[4].Trim(), out ziTisch))
                        {
                            ziTisch = 0;
                        }


                        DataRow row = table.NewRow();
                        row[0] = ziZimNr.ToString();
                        row[1] = zine;
                        row[2] = ziTisch.ToString();
                        row[3] = ziZimmerMitNachKomma.ToString();
                        table.Rows.Add(row);
                    }
                }
                return table;
            }
            catch (System.IO.IOException)
            {
                ioErrorKazi = true;
                return table;
            }
            catch (Exception e)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ReadKazi Pos = " + pos.ToString() + " :", e.Message, "frmZimmer"));
                return table;
            }
        }
        /// <summary>
        /// "Left" is the retry choice. The failed read has reset the file's date to the default
        /// DateTime, so the download of the room file the show uses runs again instead of
        /// returning early.
        /// </summary>
        private void MessageBox_Event(MessageBoxCloseReason reason, object state)
        {
            // Any other close reason skips the retry. The date stays at its default, so the next
            // Shown starts the download again.
            if (reason == MessageBoxCloseReason.Left)
            {
                if (_ziDatei == '2')
                    DownloadZi2ListenToSol();
                else if (_ziDatei == '3')
                    DownloadZi3ListenToSol();
                else
                    DownloadZiListenToSol();
            }
            // Cleared after either button, so a cancelled retry leaves no flag set for the next
            // read.
            ioErrorKazi = false;
        }
        private void MessageBox_EventFile(MessageBoxCloseReason reason, object state)
        {
            // Closing the missing-file message ends the dialog like Cancel.
            OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
            Hide();
        }
        /// <summary>
        /// Rebuilds the kazi.txt sets when the file is newer than ZiVglDate. It reads the file with
        /// ReadKazi, fills XLISTZIMM in name order and ZIZIMMZZ in number order, and stores each in
        /// hashRecordsZi. Each set is then sent to the device with Download and Transmit. Shown and
        /// PostbackComplete only append these cached sets to the list.
        /// </summary>
        public void DownloadZiListenToSol()
        {
            frmProgress progressBarForm = null;
            int pos = 0;

            try
            {
                string strFileName = clsVariablen.GetPathOfKasse(false) + "kazi.txt";
                if (!String.IsNullOrEmpty(_omdaten.ZimmerPfad))
                {
                    strFileName = _omdaten.ZimmerPfad + "\\kazi.txt";
                }
                else
                    strFileName = clsVariablen.GetPathOfKasse(false) + "kazi.txt";

                if (File.Exists(strFileName))
                {
                    // A write time newer than the stored date is recorded and the file reloads. An
                    // equal or older one returns here and keeps the cached sets, so a second show
                    // with an unchanged file reads nothing.
                    if (File.GetLastWriteTime(strFileName) > _omdaten.ZiVglDate)
                    {
                        WriteLog.WriteLogFile("Zimmerdatei " + strFileName + " vorhanden! ");
                        // The date is stored before the file is read. If the read then fails, it
                        // is reset, so the retry or the next show reads the file again.
                        _omdaten.ZiVglDate = File.GetLastWriteTime(strFileName);
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    // Execution continues past the message. ReadKazi finds no file and returns an
                    // empty table, so both cached sets are rebuilt empty. Closing the message ends
                    // the dialog through MessageBox_EventFile.
                    WriteLog.WriteLogFile("Zimmerdatei " + strFileName + " nicht vorhanden!");
                    MessageBox.Show(_device, "Zimmerdatei " + strFileName + " nicht vorhanden!", MessageBoxButtons.OK, null, MessageBox_EventFile);
                }
                // The cache is replaced before reading. After a read error and the retry prompt,
                // hashRecordsZi is left empty until the file is read again.
                clsVariablen.hashRecordsZi = new Hashtable();
                progressBarForm = new frmProgress(_device, "Aktualisiere die ZimmerListe", "Gerät NICHT ausschalten!");
                progressBarForm.Show();

                string s = "Artikel";
                // Both sets use the Artikel record definition; cell 0 gets the truncated room
                // number and cell 1 the name.
                RecordDefinition ritem = _device.Resources.RecordDefinitions[s];
                DataTable table = ReadKazi();

                if (ioErrorKazi)
                {
                    ioErrorKazi = false;
                    _omdaten.ZiVglDate = new DateTime();
                    MessageBox.Show(_device, "Zimmer konneten nicht gelesen werden - Wiederholen?", MessageBoxButtons.OKCancelWide, null, MessageBox_Event);
                    return;
                }
                else
                    ioErrorKazi = false;

                // Name order for the first set. The filter leaves out rows whose truncated room
                // number is 0, such as "0.5", in both sets.
                DataRow[] rows = table.Select("zizinr > 0", "ziname ASC");
                // The numbers are strings, so sorting zizinr directly would put "100" before "20".
                // The added integer column zi holds the parsed numbers for a numeric sort.
                if (!table.Columns.Contains("zi"))
                    table.Columns.Add("zi", System.Type.GetType("System.Int32"));

                pos = 1;
                DataRow[] rows2 = null;
                try
                {
                    foreach (DataRow dr in table.Rows)
                    {
                        dr["zi"] = int.Parse(dr["zizinr"].ToString());
                    }
                    rows2 = table.Select("zizinr > 0", "zi ASC");
                }
                catch 
                {
                    // If any value fails to parse, the number order falls back to string order on
                    // zizinr.
                    rows2 = table.Select("zizinr > 0", "zizinr ASC");
                }

                pos = 3;

                // records is passed to each RecordSet and raised once per row, so the
                // number-sorted set is created with the value the name-sorted one ended at: with
                // 40 rows it gets 7040.
                int records = 7000;
                int pcount = 0;

                RecordSet items = new RecordSet(records, ritem, listname);

                foreach (DataRow row in rows)
                {
                    records++;
                    Record record = new Record(ritem);
                    string zizinr = row[0].ToString();
                    string ziname = row[1].ToString();
                    string zizinrmitnachkomma = row[3].ToString();
                    string zitinr = row[2].ToString();
                    if (clsVariablen.schweiz)
                        zizinrmitnachkomma = zizinrmitnachkomma.Replace(",", ".");
                    pos = 5;
                    // Turns the times-ten value back into one decimal, so "125" gives 12.5. This
                    // value, not the truncated zizinr shown in cell 0, goes into clsZimmerTisch:
                    // room 12.5 is shown as 12 but passed on as 12.5.
                    Decimal ziZinrmitnachkomma = Math.Round(Decimal.Parse(zizinrmitnachkomma.Trim()) / 10, 1);
                    pos = 6;
                    clsZimmerTisch item = new clsZimmerTisch(ziZinrmitnachkomma.ToString(), zitinr);
                    record.Cells[0].Value = zizinr;   // Zimmer
                    record.Cells[1].Value = ziname;   // Bez
                    record.Tag = item;
                    items.Add(record);
                    pos = 7;
                }
                // Hashtable.Add throws on an existing key, so an entry under this list name is
                // removed first.
                if (clsVariablen.hashRecordsZi.Contains(listname))
                    clsVariablen.hashRecordsZi.Remove(listname);
                clsVariablen.hashRecordsZi.Add(items.Name, items);

                // The name-sorted set is downloaded and transmitted before the number-sorted one
                // is built.
                _device.Data.Download(items);
                _device.Transmit();

                pos = 8;
                items = new RecordSet(records, ritem, listnameZ);
                foreach (DataRow row in rows2)
                {
                    records++;
                    Record record = new Record(ritem);
                    string zizinr = row[0].ToString();
                    string ziname = row[1].ToString();
                    string zitinr = row[2].ToString();
                    string zizinrmitnachkomma = row[3].ToString();
                    if (clsVariablen.schweiz)
                        zizinrmitnachkomma = zizinrmitnachkomma.Replace(",", ".");
                    pos = 9;
                    Decimal ziZinrmitnachkomma = Math.Round(Decimal.Parse(zizinrmitnachkomma.Trim()) / 10, 1);
                    clsZimmerTisch item = new clsZimmerTisch(ziZinrmitnachkomma.ToString(), zitinr);
                    pos = 10;
                    record.Cells[0].Value = zizinr;   // Zimmer
                    record.Cells[1].Value = ziname;   // Bez
                    record.Tag = item;
                    items.Add(record);

                    // Only the second loop advances the progress bar, by one step per row starting
                    // at 0.
                    progressBarForm.SetProgressValue(pcount);
                    pcount++;
                }
                pos = 11;
                if (clsVariablen.hashRecordsZi.Contains(listnameZ))
                    clsVariablen.hashRecordsZi.Remove(listnameZ);
                clsVariablen.hashRecordsZi.Add(items.Name, items);

                _device.Data.Download(items);
                _device.Transmit();
                pos = 12;

              

            }
            catch (Exception e)
            {
                // Errors after the date update are only logged. ZiVglDate already holds the new
                // write time, so later calls return early until the file changes again. The cache
                // keeps whatever sets were stored before the failure.
                WriteLog.WriteLogFile(new LogFileArgs("DownloadZimmerListe Pos = " + pos.ToString() + " :", e.Message, "frmZimmer"));
            }
            finally
            {
                // Runs after the early return on a read error too, since a return inside try still
                // executes finally.
                if (progressBarForm != null)
                    progressBarForm.Destroy();
            }

        }

        /// <summary>
        /// Same steps as DownloadZiListenToSol for kazi2.txt, with ZiVglDate2, hashRecordsZi2 and
        /// the sets XLISTZIMM2 and ZIZIMMZZ2; its record counter starts at 7500.
        /// </summary>
        public void DownloadZi2ListenToSol()
        {
            frmProgress progressBarForm = null;
            int pos = 0;

            try
            {
                string strFileName = clsVariablen.GetPathOfKasse(false) + "kazi2.txt";
                if (!String.IsNullOrEmpty(_omdaten.ZimmerPfad))
                {
                    strFileName = _omdaten.ZimmerPfad + "\\kazi2.txt";
                }
                else
                    strFileName = clsVariablen.GetPathOfKasse(false) + "kazi2.txt";

                if (File.Exists(strFileName))
                {
                    // Compared with ZiVglDate2 only, so kazi2.txt is reloaded independently of the
                    // other two files.
                    if (File.GetLastWriteTime(strFileName) > _omdaten.ZiVglDate2)
                    {
                        WriteLog.WriteLogFile("Zimmerdatei " + strFileName + " vorhanden! ");
                        _omdaten.ZiVglDate2 = File.GetLastWriteTime(strFileName);
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    WriteLog.WriteLogFile("Zimmerdatei " + strFileName + " nicht vorhanden!");
                    MessageBox.Show(_device, "Zimmerdatei " + strFileName + " nicht vorhanden!", MessageBoxButtons.OK, null, MessageBox_EventFile);
                }
                // Only hashRecordsZi2 is replaced; the caches of the other two files stay as they
                // are.
                clsVariablen.hashRecordsZi2 = new Hashtable();
                progressBarForm = new frmProgress(_device, "Aktualisiere die ZimmerListe", "Gerät NICHT ausschalten!");
                progressBarForm.Show();

                string s = "Artikel";
                RecordDefinition ritem = _device.Resources.RecordDefinitions[s];
                DataTable table = ReadKazi2();

                if (ioErrorKazi)
                {
                    ioErrorKazi = false;
                    // Only ZiVglDate2 is reset, so the retry reloads kazi2.txt alone.
                    _omdaten.ZiVglDate2 = new DateTime();
                    MessageBox.Show(_device, "Zimmer konneten nicht gelesen werden - Wiederholen?", MessageBoxButtons.OKCancelWide, null, MessageBox_Event);
                    return;
                }
                else
                    ioErrorKazi = false;

                DataRow[] rows = table.Select("zizinr > 0", "ziname ASC");
                if (!table.Columns.Contains("zi"))
                    table.Columns.Add("zi", System.Type.GetType("System.Int32"));

                pos = 1;
                DataRow[] rows2 = null;
                try
                {
                    foreach (DataRow dr in table.Rows)
                    {
                        dr["zi"] = int.Parse(dr["zizinr"].ToString());
                    }
                    // Numeric order through the integer column, falling back to string order below
                    // if a value does not parse.
                    rows2 = table.Select("zizinr > 0", "zi ASC");
                }
                catch
                {
                    rows2 = table.Select("zizinr > 0", "zizinr ASC");
                }

                pos = 3;

                int records = 7500;
                int pcount = 0;

                RecordSet items = new RecordSet(records, ritem, listname2);

                foreach (DataRow row in rows)
                {
                    records++;
                    Record record = new Record(ritem);
                    string zizinr = row[0].ToString();
                    string ziname = row[1].ToString();
                    string zizinrmitnachkomma = row[3].ToString();
                    string zitinr = row[2].ToString();
                    if (clsVariablen.schweiz)
                        zizinrmitnachkomma = zizinrmitnachkomma.Replace(",", ".");
                    pos = 5;
                    Decimal ziZinrmitnachkomma = Math.Round(Decimal.Parse(zizinrmitnachkomma.Trim()) / 10, 1);
                    pos = 6;
                    clsZimmerTisch item = new clsZimmerTisch(ziZinrmitnachkomma.ToString(), zitinr);
                    record.Cells[0].Value = zizinr;   // Zimmer
                    record.Cells[1].Value = ziname;   // Bez
                    record.Tag = item;
                    items.Add(record);
                    pos = 7;
                }
                if (clsVariablen.hashRecordsZi2.Contains(listname2))
                    clsVariablen.hashRecordsZi2.Remove(listname2);
                clsVariablen.hashRecordsZi2.Add(items.Name, items);

                _device.Data.Download(items);
                _device.Transmit();

                pos = 8;
                items = new RecordSet(records, ritem, listnameZ2);
                foreach (DataRow row in rows2)
                {
                    records++;
                    Record record = new Record(ritem);
                    string zizinr = row[0].ToString();
                    string ziname = row[1].ToString();
                    string zitinr = row[2].ToString();
                    string zizinrmitnachkomma = row[3].ToString();
                    if (clsVariablen.schweiz)
                        zizinrmitnachkomma = zizinrmitnachkomma.Replace(",", ".");
                    pos = 9;
                    Decimal ziZinrmitnachkomma = Math.Round(Decimal.Parse(zizinrmitnachkomma.Trim()) / 10, 1);
                    clsZimmerTisch item = new clsZimmerTisch(ziZinrmitnachkomma.ToString(), zitinr);
                    pos = 10;
                    record.Cells[0].Value = zizinr;   // Zimmer
                    record.Cells[1].Value = ziname;   // Bez
                    record.Tag = item;
                    items.Add(record);

                    progressBarForm.SetProgressValue(pcount);
                    pcount++;
                }
                pos = 11;
                if (clsVariablen.hashRecordsZi2.Contains(listnameZ2))
                    clsVariablen.hashRecordsZi2.Remove(listnameZ2);
                clsVariablen.hashRecordsZi2.Add(items.Name, items);

                _device.Data.Download(items);
                _device.Transmit();
                pos = 12;



            }
            catch (Exception e)
            {
                WriteLog.WriteLogFile(new LogFileArgs("DownloadZimmerListe Pos = " + pos.ToString() + " :", e.Message, "frmZimmer"));
            }
            finally
            {
                if (progressBarForm != null)
                    progressBarForm.Destroy();
            }

        }

        /// <summary>
        /// Same steps as DownloadZiListenToSol for kazi3.txt, with ZiVglDate3, hashRecordsZi3 and
        /// the sets XLISTZIMM3 and ZIZIMMZZ3; its record counter starts at 7750.
        /// </summary>
        public void DownloadZi3ListenToSol()
        {
            frmProgress progressBarForm = null;
            int pos = 0;

            try
            {
                string strFileName = clsVariablen.GetPathOfKasse(false) + "kazi3.txt";
                if (!String.IsNullOrEmpty(_omdaten.ZimmerPfad))
                {
                    strFileName = _omdaten.ZimmerPfad + "\\kazi3.txt";
                }
                else
                    strFileName = clsVariablen.GetPathOfKasse(false) + "kazi3.txt";

                if (File.Exists(strFileName))
                {
                    // ZiVglDate3 tracks kazi3.txt alone, so a change to another kazi file does not
                    // reload this one.
                    if (File.GetLastWriteTime(strFileName) > _omdaten.ZiVglDate3)
                    {
                        WriteLog.WriteLogFile("Zimmerdatei " + strFileName + " vorhanden! ");
                        _omdaten.ZiVglDate3 = File.GetLastWriteTime(strFileName);
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    WriteLog.WriteLogFile("Zimmerdatei " + strFileName + " nicht vorhanden!");
                    MessageBox.Show(_device, "Zimmerdatei " + strFileName + " nicht vorhanden!", MessageBoxButtons.OK, null, MessageBox_EventFile);
                }
                clsVariablen.hashRecordsZi3 = new Hashtable();
                progressBarForm = new frmProgress(_device, "Aktualisiere die ZimmerListe", "Gerät NICHT ausschalten!");
                progressBarForm.Show();

                string s = "Artikel";
                RecordDefinition ritem = _device.Resources.RecordDefinitions[s];
                DataTable table = ReadKazi3();

                if (ioErrorKazi)
                {
                    ioErrorKazi = false;
                    // Only ZiVglDate3 is reset, so the retry from MessageBox_Event reloads
                    // kazi3.txt alone.
                    _omdaten.ZiVglDate3 = new DateTime();
                    MessageBox.Show(_device, "Zimmer konneten nicht gelesen werden - Wiederholen?", MessageBoxButtons.OKCancelWide, null, MessageBox_Event);
                    return;
                }
                else
                    ioErrorKazi = false;

                DataRow[] rows = table.Select("zizinr > 0", "ziname ASC");
                if (!table.Columns.Contains("zi"))
                    table.Columns.Add("zi", System.Type.GetType("System.Int32"));

                pos = 1;
                DataRow[] rows2 = null;
                try
                {
                    foreach (DataRow dr in table.Rows)
                    {
                        dr["zi"] = int.Parse(dr["zizinr"].ToString());
                    }
                    rows2 = table.Select("zizinr > 0", "zi ASC");
                }
                catch
                {
                    rows2 = table.Select("zizinr > 0", "zizinr ASC");
                }

                pos = 3;

                int records = 7750;
                int pcount = 0;

                RecordSet items = new RecordSet(records, ritem, listname3);

                foreach (DataRow row in rows)
                {
                    records++;
                    Record record = new Record(ritem);
                    string zizinr = row[0].ToString();
                    string ziname = row[1].ToString();
                    string zizinrmitnachkomma = row[3].ToString();
                    string zitinr = row[2].ToString();
                    if (clsVariablen.schweiz)
                        zizinrmitnachkomma = zizinrmitnachkomma.Replace(",", ".");
                    pos = 5;
                    Decimal ziZinrmitnachkomma = Math.Round(Decimal.Parse(zizinrmitnachkomma.Trim()) / 10, 1);
                    pos = 6;
                    clsZimmerTisch item = new clsZimmerTisch(ziZinrmitnachkomma.ToString(), zitinr);
                    record.Cells[0].Value = zizinr;   // Zimmer
                    record.Cells[1].Value = ziname;   // Bez
                    record.Tag = item;
                    items.Add(record);
                    pos = 7;
                }
                if (clsVariablen.hashRecordsZi3.Contains(listname3))
                    clsVariablen.hashRecordsZi3.Remove(listname3);
                // Stored under the set's Name in hashRecordsZi3, where Shown and PostbackComplete
                // look it up by listname3 or listnameZ3.
                clsVariablen.hashRecordsZi3.Add(items.Name, items);

                _device.Data.Download(items);
                _device.Transmit();

                pos = 8;
                items = new RecordSet(records, ritem, listnameZ3);
                foreach (DataRow row in rows2)
                {
                    records++;
                    Record record = new Record(ritem);
                    string zizinr = row[0].ToString();
                    string ziname = row[1].ToString();
                    string zitinr = row[2].ToString();
                    string zizinrmitnachkomma = row[3].ToString();
                    if (clsVariablen.schweiz)
                        zizinrmitnachkomma = zizinrmitnachkomma.Replace(",", ".");
                    pos = 9;
                    Decimal ziZinrmitnachkomma = Math.Round(Decimal.Parse(zizinrmitnachkomma.Trim()) / 10, 1);
                    clsZimmerTisch item = new clsZimmerTisch(ziZinrmitnachkomma.ToString(), zitinr);
                    pos = 10;
                    record.Cells[0].Value = zizinr;   // Zimmer
                    record.Cells[1].Value = ziname;   // Bez
                    record.Tag = item;
                    items.Add(record);

                    progressBarForm.SetProgressValue(pcount);
                    pcount++;
                }
                pos = 11;
                if (clsVariablen.hashRecordsZi3.Contains(listnameZ3))
                    clsVariablen.hashRecordsZi3.Remove(listnameZ3);
                clsVariablen.hashRecordsZi3.Add(items.Name, items);

                _device.Data.Download(items);
                _device.Transmit();
                pos = 12;



            }
            catch (Exception e)
            {
                WriteLog.WriteLogFile(new LogFileArgs("DownloadZimmerListe Pos = " + pos.ToString() + " :", e.Message, "frmZimmer"));
            }
            finally
            {
                if (progressBarForm != null)
                    progressBarForm.Destroy();
            }

        }
        /// <summary>
        /// Resets the selection and highlight, then reads Daten2. It either fills the list from the
        /// BU file, or downloads the chosen kazi file if it changed and appends the cached set for
        /// the initial order.
        /// </summary>
        private void frmZimmer_Shown(object sender, EventArgs e)
        {
            try
            {
                _oldIndex = -1;
                _gewaehltesZimmer = null;
                // Daten2 positions: 0 is '1' for the BU list, 1 is 'N' for name order, and 2 is
                // '2' or '3' for kazi2.txt or kazi3.txt. Example: "0N2" loads kazi2.txt in name
                // order. "1" alone is enough for the BU list, while the other modes need at least
                // three characters; a shorter string throws into the catch below.
                char[] opt = _omdaten.Daten2.ToCharArray();
                if (opt[0] == '1')
                {
                    _readBuTxt = true;
                }
                else
                    _readBuTxt = false;
                if (_readBuTxt)
                {
                    // The refresh button is hidden for the BU list and shown for the kazi lists.
                    btnRefresh.Visible = false;
                    Label276.Text = string.Empty;
                    this.ReadBudispTxt();
                }
                else
                {
                    btnRefresh.Visible = true;
                    bool zi2 = false;
                    bool zi3 = false;
                    // Only '2' and '3' are matched; any other third character uses kazi.txt.
                    // _ziDatei keeps that character for PostbackComplete, which falls back the
                    // same way.
                    if (opt[2] == '2') zi2 = true;
                    if (opt[2] == '3') zi3 = true;
                    _ziDatei = opt[2];

                    // The download runs before the list is filled so the cache holds current sets.
                    // If the file is unchanged, the download returns early and the earlier sets
                    // are used.
                    if (zi2) 
                        this.DownloadZi2ListenToSol();
                    else 
                        { if (zi3) {
                            this.DownloadZi3ListenToSol(); }
                    else {
                    this.DownloadZiListenToSol(); } }

                    // This sets the label, the flag that PostbackComplete toggles and which cached
                    // set is appended just below.
                    if (opt[1] == 'N')
                    {
                        sortbyName = true;
                        Label276.Text = "Sortierung nach Name";
                    }
                    else
                    {
                        sortbyName = false;
                        Label276.Text = "Sortierung nach Zimmer";
                    }
                    lstZimmer.Group.Clear();

                    // Appends the set for the chosen file and order; if the cache has no such set,
                    // the list stays empty.
                    if (zi2 | zi3)
                    {
                        if (zi2)
                        {
                            if (sortbyName)
                            {
                                if (clsVariablen.hashRecordsZi2.Contains(listname2))
                                {
                                    RecordSet items = (RecordSet)clsVariablen.hashRecordsZi2[listname2];
                                    lstZimmer.Group.Append(items);
                                }
                            }
                            else
                            {
                                if (clsVariablen.hashRecordsZi2.Contains(listnameZ2))
                                {
                                    RecordSet items = (RecordSet)clsVariablen.hashRecordsZi2[listnameZ2];
                                    lstZimmer.Group.Append(items);
                                }
                            }

                        }
                        else
                        {
                            if (sortbyName)
                            {
                                if (clsVariablen.hashRecordsZi3.Contains(listname3))
                                {
                                    RecordSet items = (RecordSet)clsVariablen.hashRecordsZi3[listname3];
                                    lstZimmer.Group.Append(items);
                                }
                            }
                            else
                            {
                                if (clsVariablen.hashRecordsZi3.Contains(listnameZ3))
                                {
                                    RecordSet items = (RecordSet)clsVariablen.hashRecordsZi3[listnameZ3];
                                    lstZimmer.Group.Append(items);
                                }
                            }
                        }
                    }
                    else
                    {
                        if (sortbyName)
                        {
                            if (clsVariablen.hashRecordsZi.Contains(listname))
                            {
                                RecordSet items = (RecordSet)clsVariablen.hashRecordsZi[listname];
                                lstZimmer.Group.Append(items);
                            }
                        }
                        else
                        {
                            if (clsVariablen.hashRecordsZi.Contains(listnameZ))
                            {
                                RecordSet items = (RecordSet)clsVariablen.hashRecordsZi[listnameZ];
                                lstZimmer.Group.Append(items);
                            }
                        }
                    }
                }

                // Same single-entry preselection as in PostbackComplete, here also covering the BU
                // list.
                if (lstZimmer.Group.Count > 0)
                {
                    lstZimmer.Group[0].FirstVisibleItem();
                    if (lstZimmer.Group.Count == 1)
                        lstZimmer_CellButtonClick(lstZimmer.Group[0], new ORDERMAN.OmanDRV.Hermes.Forms.ListCellButtonClickEventArgs(lstZimmer.Group[0], 0, new System.Drawing.Point(0, 0)));
                }
            }
            catch (Exception)
            {
                // Errors, including a Daten2 too short for its mode, end the dialog the same way
                // as Cancel, without logging.
                OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
                Hide();
            }
        }
        /// <summary>
        /// Left empty and without a call to base.OnLoad. The controls are wired in the constructor
        /// and the list is filled in Shown.
        /// </summary>
        protected override void OnLoad()
        {
        }
        protected override string GetResourceFormName()
        {
            return "frmZimmer";
        }

    }
}
