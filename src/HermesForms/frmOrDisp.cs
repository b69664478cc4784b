/*
 * Shows a selectable list on a Hermes device form and reports the chosen row back through
 * OrdermanFilePCOM.WriteOrdermanFile using the string _ws. The _retr flag picks one of two row
 * layouts. It also decides what the selection value _uebergabe holds: the row's raw first field in
 * one mode, or a 16-digit string built from the second cell in the other. OnLoad wires the
 * handlers and calls RefreshList, which resets the selection and preselects the first row. Cell
 * button clicks move the highlight and the value, and OK or Back write once and hide the form,
 * guarded by _isInAction until OnShown clears it.
 */
using System;
using System.Collections.Generic;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;

namespace KassePelrivexOrdermanSol.HermesForms
{
    internal class frmOrDisp : Form
    {
        private string _ws;
        private List<string> _list;
        /// <summary>
        /// Selects both the row layout and the kind of value OK writes; RefreshList can replace it
        /// after construction.
        /// </summary>
        private bool 	_retr;
		private OrdermanDaten _omdaten;
        private List lstOrdisp;
        private Button btnBack;
        private Label Label149;
        private Button btnOK;

		public OrdermanDaten Omdaten {
			get { return _omdaten; }
			set { _omdaten = value; }
		}
		/// <summary>
		/// Always starts with _retr false, the mode in which OK stores a table number into the
		/// given OrdermanDaten.
		/// </summary>
		public frmOrDisp(IHermesDevice device, string ws, List<string> list, OrdermanDaten omdaten)
            : base(device)
        {
            _ws = ws;
            _list = list;
            _retr = false;
			_omdaten = omdaten;
		}

        /// <summary>
        /// Leaves _omdaten unassigned; when retr is false the OK handler sets Tischnummer through
        /// it, so Omdaten must be assigned before OK.
        /// </summary>
        public frmOrDisp(IHermesDevice device, string ws, List<string> list, bool retr)
            : base(device)
        {
            _ws = ws;
            _list = list;
            _retr = retr;
        }

        /// <summary>
        /// Blocks a second OK or Back after the first write; OnShown and RefreshList clear it
        /// again.
        /// </summary>
        private bool _isInAction = false;
        /// <summary>
        /// Group index of the row drawn with the Def2 template, or -1 when no row is highlighted.
        /// </summary>
        private int _oldIndex = -1;
        /// <summary>
        /// Value OK writes; when it is empty, OK writes "C" just as Back does.
        /// </summary>
        private string _uebergabe = string.Empty;

        protected override void OnLoad()
        {
            this.btnOK.Click += new EventHandler(btnOK_Click);
            this.btnBack.Click += new EventHandler(btnBack_Click);
            lstOrdisp.CellButtonClick += new EventHandler<ListCellButtonClickEventArgs>(lstOrdisp_CellButtonClick);

            // Fills the list from the constructor arguments and preselects the first row.
            RefreshList(_list, _retr);
        }

        protected override void OnShown()
        {
            // OK and Back leave _isInAction true after hiding, so this re-arms them each time the
            // form is shown again.
            _isInAction = false;

            base.OnShown();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (_isInAction) return;

            _isInAction = true;

            if (_retr)
            {
                if (!String.IsNullOrEmpty(_uebergabe))
                {
                    // Writes the raw first field of the selected row, kept in its Tag.
                    OrdermanFilePCOM.WriteOrdermanFile(_uebergabe, _ws);
                    Hide();
                }
                else
                {
                    OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
                    this.Hide();
                }
            }
            else
            {
                if (!String.IsNullOrEmpty(_uebergabe))
                {
                    long k = 0;
                    // Text that does not parse as a long gives Tischnummer 0, but the same text is
                    // still written unchanged below.
                    if (long.TryParse(_uebergabe, out k))
                    {
                        _omdaten.Tischnummer = k;
                    }
                    else
                    {
                        _omdaten.Tischnummer = 0;
                    }
                    OrdermanFilePCOM.WriteOrdermanFile(_uebergabe, _ws);
                    Hide();
                }
                else
                {
                    OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
                    this.Hide();
                }
            }
        }

        /// <summary>
        /// Reloads the rows and resets all selection state, so an existing form can be reused for a
        /// new list; the mode passed here replaces _retr.
        /// </summary>
        public void RefreshList(List<string> list, bool retr)
        {
            _list = list;
            _retr = retr;
            _isInAction = false;
            _oldIndex = -1;
            _uebergabe = string.Empty;

            this.btnOK.Visible = true;
            // Any exception, such as a row with too few fields, is logged and ends the fill early,
            // keeping the rows added so far.
            try
            {
                if (_retr)
                    this.Label149.Text = "Zimmerübersicht";
                else
                    this.Label149.Text = "Belegte Tische Übersicht";

                this.lstOrdisp.Group.Clear();

                foreach (string item in _list)
                {
                    ListItem i = new ListItem(this.lstOrdisp.Group.Definition);

                    // Rows in retr mode need at least two fields and the other mode at least four,
                    // or indexing throws into the catch below.
                    string[] values = clsHelpFunc.SplittData(item);
                    if (_retr)
                    {
                        i.Cells[0].Value = clsHelpFunc.GetStringFromZi(values[0]);
                        i.Cells[1].Value = values[1];
                        i.Cells[2].Value = string.Empty;
                        // The Tag keeps the raw first field, which becomes the selection value,
                        // while cell 0 shows its formatted text.
                        i.Tag = values[0];
                    }
                    else
                    {
                        i.Cells[0].Value = values[0];
                        i.Cells[1].Value = clsHelpFunc.GetStringFromBetrag(values[1]);
                        // Cell 2 joins field 2 with the formatted amount from field 3.
                        i.Cells[2].Value = values[2] + clsHelpFunc.GetStringFromBetrag(values[3]);
                    }

                    this.lstOrdisp.Group.Add(i);
                }

                if (this.lstOrdisp.Group.Count > 0)
                {
                    // IndexOf of item 0 is 0, so the first row starts highlighted and selected
                    // without a click.
                    _oldIndex = this.lstOrdisp.Group.IndexOf(this.lstOrdisp.Group[0]);
                    this.lstOrdisp.Group[0].TemplateName = "Def2";

                    // Uses the parameter, which equals _retr because it was just stored.
                    if (retr)
                    {
                        _uebergabe = this.lstOrdisp.Group[0].Tag.ToString();
                    }
                    else
                    {
                        ListItem item = this.lstOrdisp.Group[0];
                        // The value comes from the displayed text of cell 1 after CheckSchweiz,
                        // not from the raw field.
                        string bet = clsHelpFunc.CheckSchweiz(item.Cells[1].Value.ToString());
                        _uebergabe = clsHelpFunc.ConvStringToString16Stellen(bet);
                    }
                }
            }
            catch (Exception ex)
            {
                clsVariablen._logger.ErrorException("RefreshList-OrDisp", ex);
                WriteLog.WriteLogFile("RefreshList-Ordisp: " + ex.Message);
                
            }
        }

        /// <summary>
        /// Moves the highlight to the clicked row and recomputes _uebergabe the same way
        /// RefreshList does for the first row.
        /// </summary>
        private void lstOrdisp_CellButtonClick(object sender, ListCellButtonClickEventArgs e)
        {
            try
            {
                if (e.Item != null)
                {
                    if (_retr)
                    {
                        // Resets the previously highlighted row to the Default template; -1 means
                        // none was highlighted.
                        if (_oldIndex != -1)
                        {
                            this.lstOrdisp.Group[_oldIndex].TemplateName = "Default";
                        }
                        e.Item.TemplateName = "Def2";
                        _oldIndex = this.lstOrdisp.Group.IndexOf(e.Item);
                        _uebergabe = e.Item.Tag.ToString();
                    }
                    else
                    {
                        if (_oldIndex != -1)
                        {
                            this.lstOrdisp.Group[_oldIndex].TemplateName = "Default";
                        }
                        e.Item.TemplateName = "Def2";
                        _oldIndex = this.lstOrdisp.Group.IndexOf(e.Item);
                        string bet = clsHelpFunc.CheckSchweiz(e.Item.Cells[1].Value.ToString());
                        decimal betrag = Decimal.Parse(bet);
                        _uebergabe = clsHelpFunc.ConvStringToString16Stellen(bet);
                    }
                }


            }
            catch (Exception ex)
            {
                // A failure here is only logged; the highlight and _oldIndex may then have moved
                // while _uebergabe keeps its earlier value.
                clsVariablen._logger.ErrorException("CellButtonClick", ex);
            }
        }

        /// <summary>
        /// Writes "C" and hides, whatever row is selected.
        /// </summary>
        private void btnBack_Click(object sender, EventArgs e)
        {
            if (_isInAction) return;

            _isInAction = true;
            OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
            this.Hide();
        }

        protected override string GetResourceFormName()
        {
            return "frmOrDisp";
        }
    }
}
