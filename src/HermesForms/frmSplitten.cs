/*
 * Lets the user divide the positions of an order between a left and a right column on a Hermes
 * form, then writes the result through OrdermanFilePCOM. OnLoad binds the handlers and fills
 * lstSplitt from _omdaten.OMList. Keypad presses build an amount in _eingabe. A click on a row's
 * left or right cell moves that many units, or one, across through lstSplitt_CellButtonClick,
 * SplittItems and CalculateMenge, and CalculateSummen then refreshes both column totals. The
 * action buttons turn a column into "Pos|count" lines and write them with a keyword, while Cancel
 * and the inactivity timer write "C". _isInAction allows only one such write until the next show
 * or fill, and vglDateTime, reset by input, drives the timeout.
 */
using System;
using System.Collections.Generic;
using NLog;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;
using System.Drawing;


namespace KassePelrivexOrdermanSol.HermesForms
{
    /// <summary>
    /// Row cells as this class uses them: cell 0 holds the left count, cell 2 the text, cell 3 the
    /// value CalculateSummen multiplies by the counts, and cell 4 the right count (empty meaning
    /// zero); items marked 2 sit in their main item's ChildGroup.
    /// </summary>
    internal class frmSplitten : ORDERMAN.OmanDRV.Hermes.Forms.Form
    {
        /// <summary>
        /// Supplies OMList, the IsMB flag and both timeout minute values; InsertItemsToList clears
        /// IsMB after a menu fill.
        /// </summary>
        private OrdermanDaten _omdaten;
        /// <summary>
        /// Passed unchanged to every OrdermanFilePCOM.WriteOrdermanFile call.
        /// </summary>
        private string _ws;
        /// <summary>
        /// Rebuilt by each FillSplittList call and holds the "Pos|NNNN" lines that the action
        /// buttons write.
        /// </summary>
        List<string> _splittList;
        /// <summary>
        /// Keypad amount as typed digits; empty means a single unit moves. It is cleared after a
        /// move, by C, and by FillSplittList.
        /// </summary>
        private string _eingabe;
        /// <summary>
        /// Set by each handler that writes a file and hides the form, so a second click or timer
        /// tick writes nothing more; Shown and InsertItemsToList clear it again.
        /// </summary>
        bool _isInAction = false;
        /// <summary>
        /// Created on the first show that has a timeout configured and reused on later shows; it
        /// ticks once a second.
        /// </summary>
        System.Timers.Timer tischTimer = null;
        /// <summary>
        /// Time of the last user activity; the timeout is measured from here.
        /// </summary>
        DateTime vglDateTime;
        private IHermesDevice _device;
        private ORDERMAN.OmanDRV.Hermes.Forms.List lstSplitt;
        private Label Label109;
        private Panel Panel167;
        private Button btn1;
        private Button btn2;
        private Button btn3;
        private Button btn4;
        private Button btn5;
        private Button btn6;
        private Button btn7;
        private Button btn8;
        private Button btn9;
        private Button btnC;
        private Button btn0;
        private Panel Panel169;
        private Button btnCancel;
        private Button btnSpUm;
        private Button btnSpRe;
        private Button btnMA;
        private Label lblMenge;
        private Label lblSuLeft;
        private Label lblSuRight;
        private Button btnZoom;
        bool _isMA = false;
        /// <summary>
        /// Most recent item marked 1; items marked 2 are added to its child group.
        /// </summary>
        ListItem lastItem = null;
        private bool _allowSplittBeilagen = false;
        frmMengeBeilage2 _frmMengeBeilage = null;
        /// <summary>
        /// Zoom state, flipped on each press to choose between Expand and Collapse.
        /// </summary>
        bool expanded = false;
        #region Konstruktor

        /// <summary>
        /// Only the zoom and Hidden handlers are bound here; the keypad, list and action buttons
        /// are bound in OnLoad before the list is filled.
        /// </summary>
        public frmSplitten(IHermesDevice device, string ws, OrdermanDaten omdaten)
            : base(device)
        {
            _omdaten = omdaten;
            _ws = ws;
            _eingabe = string.Empty;
            _device = device;
            lblMenge.Text = string.Empty;
            this.Hidden += new EventHandler(frmSplitten_Hidden);
            this.btnZoom.Click += new EventHandler(btnZoom_Click);
        }
        #endregion
        #region Events

        /// <summary>
        /// Eredignisbehandlung der Zoom-Schaltfläche
        /// Expand und Collapse der Liste
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnZoom_Click(object sender, EventArgs e)
        {
            expanded = !expanded;
            if (expanded)
                this.lstSplitt.Expand();
            else
                this.lstSplitt.Collapse();
        }
       
        /// <summary>
        /// wird ausgelöst, wenn das Fenster ausgeblendet wird
        /// Beendet den Timer 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void frmSplitten_Hidden(object sender, EventArgs e)
        {
            // The timer exists only when a timeout is configured, and the null check covers a hide
            // before any show has created it.
            if (_omdaten.Nachxminutenabmelden > 0 || _omdaten.Tischnachxminutenverlassen > 0)
            {
                if (tischTimer != null)
                {
                    tischTimer.Stop();
                    tischTimer.Enabled = false;
                }
            }
        }
       
        /// <summary>
        /// wird aufgerufen, wenn die Timerzeit zuende ist
        /// Testet die Zeit fuer das Schliesesn des Fensters
        /// und schreibt die OM-Datei C, um das Fenster zu schliessen.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void tischTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // Picks the effective limit: the table value by default, or the logout value when
                // it is the only one set or when both are set and it is smaller. Example: logout 5
                // and table 10 give 5; logout 0 and table 10 give 10.
                double dTime = _omdaten.Tischnachxminutenverlassen;
                bool abmelden = false;
                if (_omdaten.Nachxminutenabmelden > 0 && _omdaten.Tischnachxminutenverlassen == 0)
                {
                    dTime = _omdaten.Nachxminutenabmelden;
                    abmelden = true;
                }
                else if (_omdaten.Nachxminutenabmelden > 0 && _omdaten.Tischnachxminutenverlassen > 0)
                {
                    if (_omdaten.Nachxminutenabmelden < _omdaten.Tischnachxminutenverlassen)
                    {
                        dTime = _omdaten.Nachxminutenabmelden;
                        abmelden = true;
                    }

                }

                // Minutes since the last key press, cell click or show are compared with the
                // limit; with one-second ticks the close follows the limit within about a second.
                if ((DateTime.Now - vglDateTime).TotalMinutes >= dTime)
                {
                    // Keeps a later tick from writing "C" again while the form is hiding, or after
                    // a button has already written its file.
                    if (_isInAction) return;
                    _isInAction = true;
                    OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
                    this.Hide();

                }
            }
            catch (Exception)
            {
                // On failure the guard is released so the next tick tries the close again.
                _isInAction = false;
            }
        }

        /// <summary>
        /// Wird aufgerufen, wenn die Oberflaeche geladen wurde
        /// Bindet alle Delegaten und fuegt die Artikel der Liste hinzu
        /// </summary>
        protected override void OnLoad()
        {
            // btnMA starts hidden and labelled OK; InsertItemsToList then decides which action
            // buttons are visible.
            this.btnSpRe.Click += new EventHandler(btnSpRe_Click);
            this.btnSpUm.Click += new EventHandler(btnSpUm_Click);
            this.btnCancel.Click += new EventHandler(btnCancel_Click);
            this.btnMA.Click += new EventHandler(btnMA_Click);
            this.btnMA.Text = "OK";
            this.btnMA.Visible = false;
            this.Shown += new EventHandler(frmSplitten_Shown);


            // All eleven keypad buttons share one handler, which tells them apart by their text.
            this.btn1.Click += new EventHandler(btn1_Click);
            this.btn2.Click += new EventHandler(btn1_Click);
            this.btn3.Click += new EventHandler(btn1_Click);
            this.btn4.Click += new EventHandler(btn1_Click);
            this.btn5.Click += new EventHandler(btn1_Click);
            this.btn6.Click += new EventHandler(btn1_Click);
            this.btn7.Click += new EventHandler(btn1_Click);
            this.btn8.Click += new EventHandler(btn1_Click);
            this.btn9.Click += new EventHandler(btn1_Click);
            this.btnC.Click += new EventHandler(btn1_Click);
            this.btn0.Click += new EventHandler(btn1_Click);
            this.lstSplitt.CellButtonClick += new EventHandler<ListCellButtonClickEventArgs>(lstSplitt_CellButtonClick);

            // Filled only after every handler is bound; an exception inside is logged and leaves
            // whatever rows were already added.
            this.InsertItemsToList(_omdaten.OMList);
        }
        /// <summary>
        /// wird ausgelöst, wenn die Gui gezeigt wird
        /// Die Summen werden zurückgesetzt und neu berechnet.
        /// Ist ein Abmelde- oder Tischverlassen-Wert angegeben, wird der Timer
        /// im Sekundentakt gestartet, um die Zeit seit der letzten Eingabe zu überwachen,
        /// und der Zeitstempel auf DateTime.Now gesetzt.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void frmSplitten_Shown(object sender, EventArgs e)
        {
            // Totals are cleared and recomputed on each show so they match the list as it is now.
            this.lblSuLeft.Text = string.Empty;
            this.lblSuRight.Text = string.Empty;
            CalculateSummen();
            // Re-enables the buttons and the timeout after a previous hide left the guard set.
            _isInAction = false;
            if ((_omdaten.Nachxminutenabmelden > 0 || _omdaten.Tischnachxminutenverlassen > 0) && tischTimer == null)
            {
                // Created stopped; it starts below only after vglDateTime is set, so the first
                // tick never measures from an old time.
                tischTimer = new System.Timers.Timer();
                tischTimer.Interval = 1000;
                tischTimer.Elapsed += new System.Timers.ElapsedEventHandler(tischTimer_Elapsed);
                tischTimer.Enabled = false;
                tischTimer.Stop();
            }
            if (_omdaten.Nachxminutenabmelden > 0 || _omdaten.Tischnachxminutenverlassen > 0)
            {
                // Each show restarts the inactivity clock.
                vglDateTime = System.DateTime.Now;
                tischTimer.Enabled = true;
                tischTimer.Start();
            }
        }
        /// <summary>
        /// löst die verschiedenen Tastenaktionen aus
        /// startet bei C die Eingabe neu 
        /// Der Zeitstempel fuer den Timer wird aktualisiert.
        /// der Tastenwert wird zu den bisherigen Werten hinzugefuegt.
        /// wird C gedrueckt, wird die Eingabe zerstoert.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn1_Click(object sender, EventArgs e)
        {
            if (sender != null)
            {
                // Any key press counts as activity and postpones the timeout.
                vglDateTime = DateTime.Now;
                Button btn = (Button)sender;
                // C clears the whole amount; there is no single-digit delete.
                if (btn.Text == "C")
                {
                    _eingabe = string.Empty;
                    lblMenge.Text = _eingabe;
                }
                else
                {
                    // Digits are appended as text, so 1 then 2 gives 12.
                    _eingabe += btn.Text;
                    // A leading zero is dropped: pressing 0 first leaves the amount empty, while 1
                    // then 0 still gives 10.
                    if (_eingabe.Trim() == "0")
                        _eingabe = string.Empty;
                    this.lblMenge.Text = _eingabe;

                }
            }
        }

        #endregion
        #region Methoden

        /// <summary>
        /// füllt die Liste 
        /// Kennzeichen 1 für das erste Item einer Liste (Hauptartikel),
        /// Kennzeichen 2 für die zusätzlichen Items einer Liste (Beilagen).
        /// Bei einer Menübestellung ist nur noch der Button zum Übernehmen
        /// der Menübestellung verfügbar.
        /// der Titel wird gesetzt
        /// </summary>
        /// <param name="list"></param>
        public void InsertItemsToList(List<string> list)
        {
            // Releases the write guard so the buttons work for the new list.
            _isInAction = false;
            ListItem item = null;
            string mpsigan;
            string posTag;
            string menge;
            string posText;
            string oman = "";
            try
            {
                // Replaces earlier rows so a refill does not duplicate them.
                lstSplitt.Group.Clear();
                foreach (string st in list)
                {
                    bool isFirst = false;
                    bool isNext = false;
                    item = new ListItem(lstSplitt.Group.Definition);
                    // Field 2 becomes the count, field 4 the text, field 5 the value in cell 3,
                    // and the last field the marker.
                    string[] arrItems = clsHelpFunc.SplittData(st);

                    // A "-" in field 1 marks a minus position; the sign goes in front of the
                    // count, so field 2 "003" shows as "-3".
                    if (arrItems[1].Trim() == "-")
                        mpsigan = "-";
                    else
                        mpsigan = string.Empty;

                    // Parsing and reprinting strips leading zeros; non-numeric text throws and the
                    // catch below logs it.
                    posTag = int.Parse(arrItems[2].Trim()).ToString();
                    posText = arrItems[4].Trim();
                    menge = clsHelpFunc.ConvDoubleToString2(arrItems[5].Trim());
                    ItemTagObj akt = null;
                    // Lines with twelve fields carry the marker in field 11 and an extra value in
                    // field 10; other lines carry the marker in field 10.
                    if (arrItems.Length == 12)
                    {
                        // Marker 1 opens a main item and keeps its field 0 in oman, which later
                        // items are built with; marker 0 clears oman.
                        if (arrItems[11] == "1")
                        {
                            isFirst = true;
                            oman = arrItems[0];
                        }
                        if (arrItems[11] == "2")
                            isNext = true;
                        if (arrItems[11] == "0")
                            oman = string.Empty;
                        // Field 10 is passed on only when it is above zero, otherwise an empty
                        // string is passed.
                        if (int.Parse(arrItems[10].Trim()) > 0)
                        {
                            akt = new ItemTagObj(arrItems[0].Trim(), arrItems[10].Trim(), int.Parse(arrItems[11].Trim()), oman, arrItems[5]);
                        }
                        else
                        {
                            akt = new ItemTagObj(arrItems[0].Trim(), string.Empty, int.Parse(arrItems[11].Trim()), oman, arrItems[5]);
                        }
                    }
                    else
                    {
                        if (arrItems[10] == "1")
                        {
                            isFirst = true;
                            oman = arrItems[0];
                        }
                        if (arrItems[10] == "2")
                            isNext = true;
                        if (arrItems[10] == "0")
                            oman = string.Empty;
                        akt = new ItemTagObj(arrItems[0].Trim(), string.Empty, int.Parse(arrItems[10].Trim()), oman,arrItems[5]);
                    }

                    item.Tag = akt;
                    item.Cells[0].Value = mpsigan + posTag;
                    item.Cells[2].Value = posText;
                    item.Cells[3].Value = menge;
                    item.Cells[4].Value = string.Empty;
                    // The main item's child group gets the same column definition, so its children
                    // show the same cells.
                    if (isFirst)
                    {
                        lastItem = item;
                        lastItem.ChildGroup.Definition = lstSplitt.Group.Definition;
                    }
                    // Children go under the last main item instead of the top level, so
                    // FillSplittList and CalculateSummen reach them through ChildGroup.
                    if (isNext)
                    {
                        lastItem.ChildGroup.Add(item);
                    }
                    else
                        lstSplitt.Group.Add(item);
                }
                // Menu mode shows only the OK button and clears IsMB, so the next fill returns to
                // split mode with both split buttons.
                if (_omdaten.IsMB)
                {

                    _isMA = true;
                    btnMA.Visible = true;
                    btnSpRe.Visible = false;
                    btnSpUm.Visible = false;
                    Label109.Text = "Menübestellung";
                    _omdaten.IsMB = false;
                }
                else
                {
                    btnMA.Visible = false;
                    btnSpRe.Visible = true;
                    btnSpUm.Visible = true;
                    Label109.Text = "Rechnung splitten";
                    _isMA = false;
                }
            }
            catch (Exception ex)
            {
                clsVariablen._logger.ErrorException("InsertItemsToList", ex);
            }

        }

        /// <summary>
        /// Schreibt die Positionen mit der Menge der gewählten Spalte in die Liste,
        /// die zur Kasse zurück geschrieben werden soll.
        /// </summary>
        /// <param name="index"></param>
        private void FillSplittList(int index)
        {
            // Clearing here keeps a typed amount from carrying over after the list is built.
            _eingabe = string.Empty;
            lblMenge.Text = _eingabe;
            this._splittList = new List<string>();
            string line = string.Empty;
            // With no rows the new list stays empty, and the calling handler still writes it.
            if (lstSplitt.Group.Count == 0)
                return;
            try
            {

                // index selects the column: 4 for the right side, 0 for the left.
                for (int i = 0; i < lstSplitt.Group.Count; i++)
                {
                    ItemTagObj akt = null;
                    akt = (ItemTagObj)lstSplitt.Group[i].Tag;
                    string tag = akt.Pos;
                    int num = 0;
                    // Empty or non-numeric cells fail the parse and are left out; the sign is
                    // dropped and the count padded to four digits, so "-3" becomes Pos|0003.
                    if (int.TryParse(lstSplitt.Group[i].Cells[index].Value.ToString(), out num))
                    {
                        if (num != 0)
                        {
                            num = Math.Abs(num);
                            line = tag + "|" + string.Format("{0:D4}", num);
                            _splittList.Add(line);
                        }
                        else
                            continue;
                    }
                    // Children are written as their own lines right after their main item.
                    if (lstSplitt.Group[i].ChildGroup.Count > 0)
                    {
                        foreach (ListItem child in lstSplitt.Group[i].ChildGroup)
                        {
                            akt = (ItemTagObj)child.Tag;
                            tag = akt.Pos;
                            num = 0;
                            if (int.TryParse(child.Cells[index].Value.ToString(), out num))
                            {
                                if (num != 0)
                                {
                                    num = Math.Abs(num);
                                    line = tag + "|" + string.Format("{0:D4}", num);
                                    _splittList.Add(line);
                                }
                                else
                                    continue;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                clsVariablen._logger.ErrorException("FillSplittList", ex);
            }
        }
        /// <summary>
        /// Prüft die Position, ob es weitere Artikel 
        /// mit demselben Ordermansorter gibt, die ZUSAMMEN zu splitten sind.
        /// Ist es der Fall, werden alle diese Artikel komplett gesplittet.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private bool CheckItemForSorter(ListItem item)
        {
            bool gefunden = false;
            try
            {
                // Only a Sorter above zero groups items; an empty Sorter returns false and the
                // caller splits the item alone.
                ItemTagObj akt = (ItemTagObj)item.Tag;
                if (!string.IsNullOrEmpty(akt.Sorter))
                {
                    if (int.Parse(akt.Sorter) > 0)
                    {
                        // Every top-level item and child with the same Sorter, the clicked one
                        // included, is moved right in full: the amount is set to its whole left
                        // count and a cell 4 click is simulated.
                        for (int i = 0; i < lstSplitt.Group.Count; i++)
                        {
                            ListItem ali = lstSplitt.Group[i];
                            ItemTagObj akt1 = (ItemTagObj)ali.Tag;
                            if (akt1.Sorter == akt.Sorter)
                            {
                                gefunden = true;
                                ListCellButtonClickEventArgs ap = new ListCellButtonClickEventArgs(ali, 4, new Point(0, 0));
                                _eingabe = ali.Cells[0].Value.ToString();
                                SplittItems(ap);
                            }
                            foreach (ListItem child in ali.ChildGroup)
                            {
                                ItemTagObj akt2 = (ItemTagObj)child.Tag;
                                if (akt2.Sorter == akt.Sorter)
                                {
                                    gefunden = true;
                                    ListCellButtonClickEventArgs ap = new ListCellButtonClickEventArgs(child, 4, new Point(0, 0));
                                    _eingabe = child.Cells[0].Value.ToString();
                                    SplittItems(ap);
                                }
                            }
                        }
                    }
                }
                // True tells the caller that the move is already done.
                return gefunden;
            }
            catch (Exception ex)
            {

                clsVariablen._logger.ErrorException("CheckItemForSorter", ex);
                // Items moved before the exception stay moved, and the result reports whether
                // there were any.
                return gefunden;
            }
        }


        #region Events

        /// <summary>
        /// Splittet die Items der Artikellisten, erhöht die Mengen auf der linken Seite
        /// und Vermindert die Mengen auf der rechten Seite und umgekehrt.
        /// Berechnet zum Schluß die Summen.
        /// </summary>
        /// <param name="e"></param>
        private void SplittItems(ListCellButtonClickEventArgs e)
        {
            int index = 0;
            bool verschoben = false;
            if (e.Item != null)
            {
                int minus = 0;
                // plus is the left count from cell 0, minus the right count from cell 4, and an
                // empty cell 4 counts as 0.
                int plus = int.Parse(e.Item.Cells[0].Value.ToString());
                if (!string.IsNullOrEmpty(e.Item.Cells[4].Value.ToString()))
                {
                    minus = int.Parse(e.Item.Cells[4].Value.ToString());
                }
                // Without a typed amount index stays 0 and one unit moves.
                if (string.IsNullOrEmpty(_eingabe))
                {
                    index = 0;
                }
                else
                {
                    // A full move hands a minus quantity such as "-2"; it moves by its size.
                    index = Math.Abs(int.Parse(_eingabe));
                }
                // A click on cell 0 moves units back from the right; nothing happens when the
                // right side is empty.
                if (e.CellIndex == 0)
                {
                    if (minus == 0)
                        return;
                    else if (index > 0)
                    {
                        // Example: left 1, right 3 and amount 2 give left 3, right 1.
                        CalculateMenge(ref plus, ref minus, index);
                    }
                    else
                    {
                        // Without an amount one unit moves and the right goes toward zero: for a
                        // minus position, right -2 and left -1 become right -1 and left -2.
                        if (minus < 1)
                        { plus = plus - 1; minus = minus + 1; }
                        else { plus = plus + 1; minus = minus - 1; }
                    }
                    verschoben = true;
                }
                // A click on cell 4 moves units from left to right. Example: left 3, right empty
                // and amount 2 give left 1, right 2.
                if (e.CellIndex == 4)
                {
                    if (plus == 0)
                        return;
                    else if (index > 0)
                    {
                        CalculateMenge(ref minus, ref plus, index);
                    }
                    else
                    {
                        // For a minus count the left goes up toward zero and the right goes down:
                        // left -2 becomes left -1, right -1.
                        if (plus < 0)
                        { minus = minus - 1; plus = plus + 1; }
                        else { minus = minus + 1; plus = plus - 1; }
                    }
                    verschoben = true;
                }
                if (verschoben)
                {
                    // A left count of zero still shows as 0, while a zero right count is shown
                    // empty, which CalculateSummen and FillSplittList read as nothing.
                    e.Item.Cells[0].Value = plus.ToString();
                    if (minus == 0)
                    {
                        e.Item.Cells[4].Value = string.Empty;
                    }
                    else e.Item.Cells[4].Value = minus.ToString();
                    CalculateSummen();
                }
                // The amount is used for one move; the early returns above leave it as typed.
                _eingabe = string.Empty;
                lblMenge.Text = _eingabe;
            }
        }
        /// <summary>
        /// ruft das Verändern einer Menge einer Liste auf.
        /// prüft die Zelle, welche der Zellen verändert wird.
        /// Beilagen werden nur gesplittet, wenn es für sie freigegeben ist.
        /// Wird ein Hauptartikel komplett auf die andere Seite verschoben,
        /// werden seine Beilagen mit verschoben, sonst werden die Beilagen
        /// zum Splitten freigegeben.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>        
        void lstSplitt_CellButtonClick(object sender, ListCellButtonClickEventArgs e)
        {
            int pos = 0;
            // Items with ArtikelArt 2 ignore clicks unless AllowSplittBeilage is set; the
            // partial-move branches below set it on a main item's children and the full-move
            // branches clear it.
            ItemTagObj akt = e.Item.Tag as ItemTagObj;
            if (akt.ArtikelArt == 2 && !akt.AllowSplittBeilage)
                return;
            try
            {

                // Cell 4 moves from left to right; the else branch mirrors it from right to left.
                if (e.CellIndex == 4)
                {
                    pos = 1;
                    // Items that share a Sorter are moved together by CheckItemForSorter, which
                    // replaces the normal path.
                    if (CheckItemForSorter(e.Item) && e.CellIndex == 4)
                    {
                        pos = 2;
                        return;
                    }

                    pos = 3;
                    int index = 0;
                    // A minus position counts by its size, as the keypad amount has no sign.
                    int menge = Math.Abs(int.Parse(e.Item.Cells[0].Value.ToString()));
                    if (string.IsNullOrEmpty(_eingabe))
                    {
                        index = 0;
                    }
                    else
                    {
                        index = int.Parse(_eingabe);
                    }
                    // The clamp only decides whether this is a full move; SplittItems reads
                    // _eingabe again, and CalculateMenge stops once the source count reaches zero.
                    // Example: left 3 and amount 5 count as a full move of 3.
                    if (index > menge)
                        index = menge;
                    pos = 4;
                    if (akt.ArtikelArt == 1)
                    {
                        // A full move of a main item, by a left count of 1 or an amount equal to
                        // the count, takes each child along in full and locks it against separate
                        // splitting.
                        if ((menge == 1 || menge == index) && akt.ArtikelArt == 1)
                        {
                            pos = 5;
                            SplittItems(e);
                            pos = 6;
                            foreach (ListItem aliChild in e.Item.ChildGroup)
                            {
                                pos = 7;
                                ListCellButtonClickEventArgs ap = new ListCellButtonClickEventArgs(aliChild, 4, new Point(0, 0));
                                (aliChild.Tag as ItemTagObj).AllowSplittBeilage = false;
                                // The child's whole left count becomes the amount so SplittItems
                                // moves all of it.
                                _eingabe = aliChild.Cells[0].Value.ToString();
                                SplittItems(ap);
                            }
                        }
                        else
                        {
                            // A partial move leaves the children where they are and unlocks them,
                            // so they can be divided one by one.
                            pos = 8;
                            SplittItems(e);
                            pos = 9;
                            foreach (ListItem aliChild in e.Item.ChildGroup)
                            {
                                pos = 10;
                                (aliChild.Tag as ItemTagObj).AllowSplittBeilage = true;
                            }

                        }

                    }
                    else
                    {
                        pos = 11;
                        SplittItems(e);
                    }

                }
                else
                {
                    // Mirror of the cell 4 branch: the right count decides a full move back, and
                    // the children follow with their whole right counts.
                    int menge = Math.Abs(int.Parse(e.Item.Cells[4].Value.ToString()));
                    int index = 0;
                    pos = 12;
                    if (string.IsNullOrEmpty(_eingabe))
                    {
                        index = 0;
                    }
                    else
                    {
                        pos = 13;
                        index = int.Parse(_eingabe);
                    }
                    if (index > menge)

                        index = menge;
                    pos = 14;
                    if (akt.ArtikelArt == 1)
                    {
                        pos = 15;
                        if ((menge == 1 || menge == index) && akt.ArtikelArt == 1)
                        {
                            pos = 16;
                            SplittItems(e);
                            pos = 17;
                            foreach (ListItem aliChild in e.Item.ChildGroup)
                            {
                                pos = 18;
                                ListCellButtonClickEventArgs ap = new ListCellButtonClickEventArgs(aliChild, 0, new Point(0, 0));
                                (aliChild.Tag as ItemTagObj).AllowSplittBeilage = false;
                                _eingabe = aliChild.Cells[4].Value.ToString();
                                SplittItems(ap);
                            }
                        }
                        else
                        {
                            pos = 19;
                            SplittItems(e);
                            pos = 20;
                            foreach (ListItem aliChild in e.Item.ChildGroup)
                            {
                                pos = 21;
                                (aliChild.Tag as ItemTagObj).AllowSplittBeilage = true;
                            }

                        }

                    }
                    else
                    {
                        pos = 22;
                        SplittItems(e);
                    }
                }
            }
            catch (Exception ex)
            {
                // pos names the step that ran last, so the log shows where the exception happened.
                WriteLog.WriteLogFile("Fehler bei lstSplitt_CellButtonClick: letzte Position: " + pos.ToString()
                                                                + " Message: " + ex.Message
                                                                + " Stack: " + ex.StackTrace);
            }
            finally
            {
                // Every cell click, whether it failed or not, postpones the timeout.
                vglDateTime = System.DateTime.Now;
            }
        }

        #endregion
        /// <summary>
        /// Berechnet die Summen der Spaltenwerte (linke Seite Mengen * Artikelpreis) 
        /// bzw auf der rechten Seite.
        /// Berechnet den mengenfreien Artikel wie Beilage mit. 
        /// </summary>
        private void CalculateSummen()
        {
            double menge = 0;
            double menge2 = 0;
            double art;
            double art2;

            // Top-level items and children count alike; each row adds cell 3 times its left count
            // to the left total and times its right count to the right total.
            foreach (ListItem akt in lstSplitt.Group)
            {
                art = double.Parse(akt.Cells[3].Value.ToString());
                int val;
                // An empty or non-numeric count adds nothing.
                if (!int.TryParse(akt.Cells[0].Value.ToString(), out val))
                {
                    val = 0;
                }
                int val1;
                if (!int.TryParse(akt.Cells[4].Value.ToString(), out val1))
                {
                    val1 = 0;
                }

                menge = menge + (art * val);
                menge2 = menge2 + (art * val1);
                if (akt.ChildGroup.Count > 0)
                {
                    foreach (ListItem child in akt.ChildGroup)
                    {
                        art = double.Parse(child.Cells[3].Value.ToString());
                        if (!int.TryParse(child.Cells[0].Value.ToString(), out val))
                        {
                            val = 0;
                        }
                        if (!int.TryParse(child.Cells[4].Value.ToString(), out val1))
                        {
                            val1 = 0;
                        }
                        menge = menge + (art * val);
                        menge2 = menge2 + (art * val1);
                    }
                }
            }

            // Example: cell 3 of 2.50 with left 3 and right 1 gives 7.50 and 2.50; a total of zero
            // is shown as empty.
            lblSuLeft.Text = menge == 0 ? string.Empty : string.Format("{0:F2}", menge);
            lblSuRight.Text = menge2 == 0 ? string.Empty : string.Format("{0:F2}", menge2);

        }

        /// <summary>
        /// erhoeht die jeweils andere Menge von left bzw 
        /// subtrahiert es von der gewählten Menge.
        /// </summary>
        /// <param name="meplus"></param>
        /// <param name="meminus"></param>
        /// <param name="index"></param>
        private void CalculateMenge(ref int meplus, ref int meminus, int index)
        {
            // Moves one unit per step for up to index steps, taking meminus toward zero while
            // meplus changes by the opposite amount, and stops early at zero. Example: meplus 3,
            // meminus 2 and index 5 end at 5 and 0 after two steps; meplus -1 and meminus -2 with
            // index 1 end at -2 and -1.
            int i = 0;
            while (i < index)
            {
                if (meminus > 0)
                {
                    meplus = meplus + 1;
                    meminus = meminus - 1;
                }
                else if (meminus < 0)
                {
                    meplus = meplus - 1;
                    meminus = meminus + 1;
                }
                else
                    return;
                i++;
            }
        }

        #endregion

        #region Eventhandler Button

        /// <summary>
        /// OMAN: bestellt MA
        /// _splittList wird gefüllt 
        /// Oman wird mit der Liste aufgerufen.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMA_Click(object sender, EventArgs e)
        {
            // The guard stays set until the next show or fill, so a double tap writes only one
            // file.
            if (_isInAction) return;
            _isInAction = true;
            // The right column is preferred; when it yields no lines the left column is sent, and
            // an empty list is written if both are empty.
            FillSplittList(4);
            if (_splittList.Count <= 0)
            {
                FillSplittList(0);
            }
            // The keyword sets the action in the written file, and the form hides right after.
            OrdermanFilePCOM.WriteOrdermanFile("UEBERNEHMEN", _splittList, _ws);
            this.Hide();
        }
        /// <summary>
        /// Über Oman wird die Liste der zu splittelden Artikel in die 
        /// Datei geschrieben und Oman wird aufgerufen.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void btnSpUm_Click(object sender, EventArgs e)
        {
            if (_isInAction) return;
            _isInAction = true;
            // Same flow as btnMA_Click, with the SPLITTUM keyword.
            FillSplittList(4);
            if (_splittList.Count <= 0)
            {
                FillSplittList(0);
            }
            OrdermanFilePCOM.WriteOrdermanFile("SPLITTUM", _splittList, _ws);
            this.Hide();
        }
        /// <summary>
        /// Über Oman wird die Liste der zu splittelden Artikel in die 
        /// Datei geschrieben und Oman wird aufgerufen.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void btnSpRe_Click(object sender, EventArgs e)
        {
            if (_isInAction) return;
            _isInAction = true;
            // Same flow as btnMA_Click, with the SPLITTRE keyword.
            FillSplittList(4);
            if (_splittList.Count <= 0)
            {
                FillSplittList(0);
            }
            OrdermanFilePCOM.WriteOrdermanFile("SPLITTRE", _splittList, _ws);
            this.Hide();
        }
       
        /// <summary>
        /// Cancelt das Splitten
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void btnCancel_Click(object sender, EventArgs e)
        {
            if (_isInAction) return;
            _isInAction = true;
            // Writes "C" without a list, the same as the inactivity timeout.
            OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
            this.Hide();
        }
        #endregion


        /// <summary>
        /// Returns the class name as this form's resource form name.
        /// </summary>
        protected override string GetResourceFormName()
        {
            return "frmSplitten";
        }
    }
}
