/*
 * Runs an invoice and payment screen on a handheld device form, filled from the pipe-separated
 * strings in OrdermanDaten.OMList, and reports the user's choice back through
 * OrdermanFilePCOM.WriteOrdermanFile with the _ws key. OnLoad wires the handlers, builds the form
 * list and calls RefreshRechnungsDisplay. RefreshRechnungsDisplay sets up the payment buttons, the
 * tax toggle, the form highlight and the total from that data. A payment button stores its tag in
 * _tagUebergabae and posts back, and PostbackComplete then sends tag, form number and tax flag and
 * hides the screen. Cancel and redisplay do the same with fixed codes. _isInAction lets only one
 * of these closing messages out per showing, and OnShown clears it again.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;


using ORDERMAN.OmanDRV.Hermes;
using HF = ORDERMAN.OmanDRV.Hermes.Forms;

namespace KassePelrivexOrdermanSol.HermesForms
{
    /// <summary>
    /// One instance is reused across invoices: RefreshRechnungsDisplay can be called again with new
    /// data, and OnShown resets the panels each time the form appears.
    /// </summary>
    class frmRechnung : HF::Form
    {

        /// <summary>
        /// Key passed with every WriteOrdermanFile call, so each message goes out under this
        /// screen's key.
        /// </summary>
        private string _ws;
        /// <summary>
        /// Form number sent with payment, discount and other-payments messages; 1 to 4 are the
        /// printed forms and 0 is the "kein Ausdruck" entry.
        /// </summary>
        private int _formular = 0;
        /// <summary>
        /// Tax flag, 0 or 1, sent alongside the form number; seeded from the first data entry and
        /// changed by the toggle.
        /// </summary>
        private int _mwst = 0;
        /// <summary>
        /// Payment tag of the last tapped button or list entry; PostbackComplete sends it as the
        /// first field of its message.
        /// </summary>
        private string _tagUebergabae = string.Empty; 

        private OrdermanDaten _omdaten;

        /// <summary>
        /// Set by the first closing action so later taps or a second postback send nothing more
        /// until OnShown clears it.
        /// </summary>
        private bool   _isInAction = false;
        /// <summary>
        /// Index of the highlighted entry in lstForm, -1 when none, so the previous highlight can
        /// be reset to "Default".
        /// </summary>
        private int    _oldIndex   = -1;
        private int    _oldIndexaza   = -1;

        /// <summary>
        /// Entries of OMList whose raw text has no "ZM" anywhere; they feed payment buttons 3 to 7,
        /// discount, redisplay and the total.
        /// </summary>
        List<String> newList;
        /// <summary>
        /// Entries containing "ZM"; they feed the other-payments list and the buttons btnZm11,
        /// btnZM12 and btnZM13.
        /// </summary>
        List<String> newListZM;

        public frmRechnung(IHermesDevice device, string ws, OrdermanDaten omdaten) : base(device) 
        {
            _ws = ws;
            _omdaten = omdaten; 
        }

        private HF::Panel Panel117;
        private HF::Label Label118;
        private HF::List lstForm;
        private HF::Button btnRabatt;
        private HF::Button btnReDisp;
        private HF::Label lblRebetr;
        private HF::Panel Panel165;
        private HF::Button btnZM1;
        private HF::Button btnZM13;
        private HF::Button btnZM12;
        private HF::Button btnZm11;
        private HF::Panel pnZa;
        private HF::Button btnZM2;
        private HF::Button btnZM3;
        private HF::Button btnZM4;
        private HF::Button btnZM5;
        private HF::Button btnZM6;
        private HF::Button btnZM7;
        private HF::ToggleButton tbMwst;
        private HF::Button btnCancel;
        private HF::Panel pnAndereZa;
        private HF::List lstAndereZa;
        private HF::Button btnOKAZA;

        /// <summary>
        /// Handlers must be attached before the lists are filled and the display is refreshed,
        /// since the refresh only sets properties and relies on these handlers for any later tap.
        /// </summary>
        protected override void OnLoad()
        {
            PostbackComplete += new EventHandler(frmRechnung_PostbackComplete);
            // All ten payment buttons share one handler, which tells them apart by the Tag set in
            // RefreshRechnungsDisplay.
            btnZM1.Click += new EventHandler(btnZM1_Click);
            btnZm11.Click += new EventHandler(btnZM1_Click);
            btnZM12.Click += new EventHandler(btnZM1_Click);
            btnZM13.Click += new EventHandler(btnZM1_Click);
            btnZM2.Click += new EventHandler(btnZM1_Click);
            btnZM3.Click += new EventHandler(btnZM1_Click);
            btnZM4.Click += new EventHandler(btnZM1_Click);
            btnZM5.Click += new EventHandler(btnZM1_Click);
            btnZM6.Click += new EventHandler(btnZM1_Click);
            btnZM7.Click += new EventHandler(btnZM1_Click);
            btnOKAZA.Click += new EventHandler(btnOKAZA_Click);
            btnReDisp.Click += new EventHandler(btnReDisp_Click);
            btnRabatt.Click += new EventHandler(btnRabatt_Click);
            tbMwst.Click += new EventHandler(tbMwst_Click);
            btnCancel.Click += new EventHandler(btnCancel_Click);
            lstAndereZa.CellButtonClick += new EventHandler<HF::ListCellButtonClickEventArgs>(lstAndereZa_CellButtonClick);
            lstForm.CellButtonClick += new EventHandler<HF::ListCellButtonClickEventArgs>(lstForm_CellButtonClick);
            // The form list has to exist before RefreshRechnungsDisplay, which highlights
            // lstForm.Group entries by fixed index 0 to 4.
            FillFormulareList();
            RefreshRechnungsDisplay(_omdaten);
        }

        void btnReDisp_Click(object sender, EventArgs e)
        {
            if (_isInAction) return;
            _isInAction = true;
            // Sends the fixed code "REDISP" and closes; the button is only enabled when the data
            // held a REDISP entry.
            OrdermanFilePCOM.WriteOrdermanFile("REDISP", _ws);
            if (pnAndereZa.Visible)
                pnAndereZa.Visible = false;
            this.Hide();
        }


        void btnRabatt_Click(object sender, EventArgs e)
        {
            // Message has four fields and a trailing pipe, e.g. form 2, tax 1 gives "RABATT|
            // |2|1|". Unlike the closing actions it neither checks _isInAction nor hides the form.
            // It sends _mwst as stored and does not reread the toggle's Checked state.
            string Msg = "RABATT" + "|" + "  " + "|" + _formular.ToString() + "|" + _mwst + "|";
            OrdermanFilePCOM.WriteOrdermanFile(Msg, _ws);
        }

        void btnOKAZA_Click(object sender, EventArgs e)
        {
            // Until an entry is tapped the tag is still the list's marker, not a payment method.
            if (_tagUebergabae != "ANDEREZA")
                this.DoPostback();
        }

        void lstForm_CellButtonClick(object sender, HF::ListCellButtonClickEventArgs e)
        {
            if (e.Item != null)
            {
                // Tags are "0" to "4" as set in FillFormulareList, so the parse succeeds for every
                // entry shown.
                _formular = int.Parse(e.Item.Tag.ToString());
                if (_oldIndex != -1)
                {
                    lstForm.Group[_oldIndex].TemplateName = "Default";
                }
                // "ArtikelA2" is the template used for the selected look in both lists; "Default"
                // restores an unselected entry.
                e.Item.TemplateName = "ArtikelA2";
                _oldIndex = lstForm.Group.IndexOf(e.Item);
            }
        }

        void btnCancel_Click(object sender, EventArgs e)
        {
            if (_isInAction) return;
            _isInAction = true;
            // Cancels with the code "C"; the guard means a cancel after a payment postback in the
            // same showing sends nothing.
            OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
            if (pnAndereZa.Visible)
                pnAndereZa.Visible = false;
            this.Hide();
        }

        protected override void OnShown()
        {
            // Every showing starts on the main payment panel with the other-payments list and its
            // OK button hidden.
            pnAndereZa.Visible = false;
            btnOKAZA.Visible = false;
            pnZa.Visible = true;
            _isInAction = false;
            base.OnShown();
        }

        void lstAndereZa_CellButtonClick(object sender, HF::ListCellButtonClickEventArgs e)
        {
            if (e.Item != null)
            {
                // The previous highlight is cleared before the tag is read, so tapping "ZURÜCK"
                // also removes the old selection.
                if (_oldIndexaza != -1)
                    lstAndereZa.Group[_oldIndexaza].TemplateName = "Default";
                _tagUebergabae = e.Item.Tag.ToString();
                // The back entry returns to the main panel and forgets the list selection; its tag
                // stays in _tagUebergabae until another choice is made.
                if (_tagUebergabae == "#BACK#")
                {
                   _isInAction = false;
                    _oldIndexaza = -1;
                    pnAndereZa.Visible = false;
                    btnOKAZA.Visible = false;
                    pnZa.Visible = true;
                }
                else
                {
                    e.Item.TemplateName = "ArtikelA2";
                    _oldIndexaza = lstAndereZa.Group.IndexOf(e.Item);
                }
            }
        }

        private void FillFormulareList()
        {
            lstForm.Group.Clear();

            // The five entries must stay in this order, because RefreshRechnungsDisplay maps form
            // numbers to these positions: index 0 to 3 for forms 1 to 4 and index 4 for "0".
            HF::ListItem formular1 = new HF::ListItem(this.lstForm.Group.Definition);
            formular1.Cells[0].Value = "Formular-1";
            formular1.Tag = "1";
            this.lstForm.Group.Add(formular1);

            HF::ListItem formular2 = new HF::ListItem(this.lstForm.Group.Definition);
            formular2.Cells[0].Value = "Formular-2";
            formular2.Tag = "2";
            this.lstForm.Group.Add(formular2);

            HF::ListItem formular3 = new HF::ListItem(this.lstForm.Group.Definition);
            formular3.Cells[0].Value = "Formular-3";
            formular3.Tag = "3";
            this.lstForm.Group.Add(formular3);

            HF::ListItem formular4 = new HF::ListItem(this.lstForm.Group.Definition);
            formular4.Cells[0].Value = "Formular-4";
            formular4.Tag = "4";
            this.lstForm.Group.Add(formular4);

            HF::ListItem keinAusdruck = new HF::ListItem(this.lstForm.Group.Definition);
            keinAusdruck.Cells[0].Value = "kein Ausdruck";
            keinAusdruck.Tag = "0";
            this.lstForm.Group.Add(keinAusdruck);
        }

        private void FillAndereZaList()
        {
            lstAndereZa.Group.Clear();
            // The old highlight index belongs to the previous invoice's list.
            _oldIndexaza = -1;
            foreach (string dataString in newListZM)
            {
                // Field 0 holds the code checked for "ZM", field 1 the subcode, and field 3 the
                // text shown in the list.
                string[] split = clsHelpFunc.SplittData(dataString);
                if (split[0].Contains("ZM") )
                {
                    // Entries with subcode "BA" get neither a list entry nor a button.
                    if (split[1] == "BA")
                        continue;
                    string ZmTag = split[0] + "|" + split[1];
                    // Codes ZM2, ZM3 and ZM4 are also offered as direct buttons, in addition to
                    // their list entries below.
                    if (ZmTag.Contains("ZM2"))
                    {
                        btnZm11.Tag = ZmTag;
                        btnZm11.Text = split[1];
                        btnZm11.Visible = true;
                    }
                    if (ZmTag.Contains("ZM3"))
                    {
                        btnZM12.Tag = ZmTag;
                        btnZM12.Text = split[1];
                        btnZM12.Visible = true;
                    } 
                    if (ZmTag.Contains("ZM4"))
                    {
                        btnZM13.Tag = ZmTag;
                        btnZM13.Text = split[1];
                        btnZM13.Visible = true;
                    }
                    HF::ListItem regular = new HF::ListItem(this.lstAndereZa.Group.Definition);
                    regular.Cells[0].Value = split[3];
                    regular.Tag = ZmTag;
                    this.lstAndereZa.Group.Add(regular);
                }
            }

            // The back entry is always added last, even when no ZM entries were found, so the list
            // never leaves the user stuck.
            HF::ListItem Back = new HF::ListItem(this.lstAndereZa.Group.Definition);
            Back.Cells[0].Value = "ZURÜCK";
            Back.Tag = "#BACK#";
            this.lstAndereZa.Group.Add(Back);

        }


        public void RefreshRechnungsDisplay(OrdermanDaten omdaten)
        {

            _omdaten = omdaten;
            int count = 0;

            // Every button starts hidden so none keeps a stale label from the previous invoice.
            // Each is shown again only when the new data supplies it.
            btnZM1.Visible = false;
            btnZM2.Visible = false;
            btnZM3.Visible = false;
            btnZM4.Visible = false;
            btnZM5.Visible = false;
            btnZM6.Visible = false;
            btnZM7.Visible = false;
            btnZm11.Visible = false;
            btnZM12.Visible = false;
            btnZM13.Visible = false;
            tbMwst.Visible = false;
            btnRabatt.Visible = false;
            btnReDisp.Enabled = false;
            btnReDisp.Text = "Rechnung";

            bool favorit = false;
            
            try
            {

                newList = new List<string>();
                newListZM = new List<string>();

                // Sorting is by substring: an entry with "ZM" anywhere in its raw text, not only
                // in field 0, goes to newListZM.
                foreach(string ts in _omdaten.OMList)
                {
                    if (!ts.Contains("ZM"))
                        newList.Add(ts);
                    else
                        newListZM.Add(ts);
                }


                // count tracks the next payment button: slot 1 is btnZM1, slot 2 btnZM2 and slots
                // 3 to 7 the buttons filled from newList.
                count = 1;

                bool first = false;
                // Only the first entry of OMList is read here, as the loop always breaks at its
                // end. That entry supplies the tax flag, the form number and the first payment
                // button.
                foreach (string dataString in _omdaten.OMList)
                {
                    string[] split = clsHelpFunc.SplittData(dataString);

                    //Buttonfüllung für Zahlungsarten, auf Nachsteuer 1 prüfen 
                    if(!first)
                    {
                        if (split.Length > 4)
                        {
                            // Field 4 equal to "1" shows the toggle, starting at "ohne MWST" with
                            // _mwst 0. Any other value hides it and fixes _mwst at 1. Entries with
                            // no field 4 leave both unchanged.
                            if (split[4].Trim() == "1")
                            {
                                this.tbMwst.Visible = true;
                                _mwst = 0;
                                tbMwst.Text = "ohne MWST";
                                tbMwst.Checked = false;
                            }
                            else
                            {
                                this.tbMwst.Visible = false;
                                _mwst = 1;
                            }
                        }
                        //Daten für Formular setzen:
                        if (_oldIndex != -1)
                            lstForm.Group[_oldIndex].TemplateName = "Default";
                        // split[2] is the form number from the till; the list order is
                        // Formular-1..4 then "kein Ausdruck", so "0" maps to index 4 and "1".."4"
                        // to index minus one. Any other value highlights index 0.
                        switch (split[2])
                        {
                            case "0":
                                lstForm.Group[4].TemplateName = "ArtikelA2";
                                _oldIndex = 4;
                                break;
                            case "1":
                                lstForm.Group[0].TemplateName = "ArtikelA2";
                                _oldIndex = 0;
                                break;
                            case "2":
                                lstForm.Group[1].TemplateName = "ArtikelA2";
                                _oldIndex = 1;
                                break;
                            case "3":
                                lstForm.Group[2].TemplateName = "ArtikelA2";
                                _oldIndex = 2;
                                break;
                            case "4":
                                lstForm.Group[3].TemplateName = "ArtikelA2";
                                _oldIndex = 3;
                                break;
                            default:
                                lstForm.Group[0].TemplateName = "ArtikelA2";
                                _oldIndex = 0;
                                break;
                        }
                        // The form sent is the highlighted entry's, as when it is tapped.
                        _formular = Int32.Parse(lstForm.Group[_oldIndex].Tag.ToString());
                    }



                    // Tag format is field 0 and field 1 joined by a pipe, e.g. "A" and "B" give
                    // "A|B"; the same format is used for every payment button and list entry.
                    string tag = split[0] + "|" + split[1];
                    string cnt = split[3].Trim();

                    if (count == 1)
                    {
                        btnZM1.Tag = tag;
                        // A first entry whose subcode starts with "ZI" does not get the "Div.
                        // Zahlungsarten" button in slot 2.
                        if (tag.Contains("|ZI"))
                        {
                            favorit = true;
                        }
                        else
                            favorit = false;

                        btnZM1.Text = cnt;
                        btnZM1.Visible = true;
                    }

                    if (!first)
                    {
                        // The other-payments list is rebuilt here, once per refresh, from the ZM
                        // entries gathered above.
                        FillAndereZaList();
                        count++;
                        if ((count == 2) && !favorit)
                        {
                            btnZM2.Tag = "ANDEREZA";
                            btnZM2.Text = "Div. Zahlungsarten";
                            btnZM2.Visible = true;
                        }
                    }
                    count++;
                    first = true;
                    break;

                }


                // Buttons 3 to 7 are filled in the order of newList, skipping the RABATT, REDISP
                // and TSUMME entries. Entries past the fifth get no button, because count then
                // exceeds 7. The first OMList entry, if it lacks "ZM", is in newList too.
                count = 3;
                    foreach (string dataString in newList)
                    {
                        string[] split = clsHelpFunc.SplittData(dataString);

                        if(split[0].Trim() == "RABATT")
                        {
                            btnRabatt.Visible = true;
                        }
                        else if (split[0].Trim() == "REDISP")
                        {
                            btnReDisp.Enabled = true;
                            btnReDisp.Text = "Rg.zeigen";
                        }
                        else if (split[0].Trim() == "TSUMME")
                        {
                            string sign = string.Empty;
                            if(split[1].Trim() == "-")
                                sign = "-";
                            // Field 1 carries the sign and field 2 the amount, e.g. "-" and an
                            // amount gives the formatted amount with a leading minus.
                            lblRebetr.Text = sign + clsHelpFunc.GetStringFromBetrag(split[2]);
                        }
                        else
                        {
                            string tag = split[0] + "|" + split[1];
                            string cnt = split[3].Trim();

                            if (count == 3)
                            {
                                btnZM3.Tag = tag;
                                btnZM3.Text = cnt;
                                btnZM3.Visible = true;
                            }
                            if (count == 4)
                            {
                                btnZM4.Tag = tag;
                                btnZM4.Text = cnt;
                                btnZM4.Visible = true;
                            }
                            if (count == 5)
                            {
                                btnZM5.Tag = tag;
                                btnZM5.Text = cnt;
                                btnZM5.Visible = true;
                            }
                            if (count == 6)
                            {
                                btnZM6.Tag = tag;
                                btnZM6.Text = cnt;
                                btnZM6.Visible = true;
                            }
                            if (count == 7)
                            {
                                btnZM7.Tag = tag;
                                btnZM7.Text = cnt;
                                btnZM7.Visible = true;
                            }

                            count++;
                        }
                            
                    }

            }
            catch (Exception ex)
            {
                // Any failure, such as an entry with too few fields, is logged to both logs. The
                // screen keeps what was set up to that point, with the remaining buttons left
                // hidden.
                WriteLog.WriteLogOrderman("RefreshRechnungsdisplay: " + ex.Message,_ws);
                clsVariablen._logger.ErrorException("RefreshRechnungsDisplay", ex);
            }

        }

        void btnZM1_Click(object sender, EventArgs e)
        {
            // The cast and the Tag read assume the sender is one of the buttons wired in OnLoad
            // and that RefreshRechnungsDisplay gave it a tag.
            HF::Button sndr = (HF::Button)sender;
            _tagUebergabae = sndr.Tag.ToString();
            if (_tagUebergabae == "ANDEREZA")
            {
                // At or above this POS version, "ANDEREZA" sends "ZLG" with the form number and
                // tax flag straight to the till and closes. Below it, the list of other payment
                // methods is shown on the device instead.
                if (_omdaten.VersionPOS >= 140218)
                {
                    if (_isInAction) return;
                    _isInAction = true;

                    // A visible toggle decides the tax flag by its Checked state, overriding
                    // whatever tbMwst_Click stored.
                    if (this.tbMwst.Visible)
                    {
                        if (tbMwst.Checked)
                        {
                            _mwst = 1;
                        }
                        else
                        {
                            _mwst = 0;
                        }
                    }
                    string Msg = "ZLG   " + "|" + "  " + "|" + _formular.ToString() + "|" + _mwst + "|";
                    OrdermanFilePCOM.WriteOrdermanFile(Msg, _ws);
                    this.Hide();
                }
                else
                {
                    // The other-payments panel is laid over the main panel's area, and its list is
                    // 30 units shorter to leave room for the OK button.
                    pnAndereZa.Top = pnZa.Top;
                    pnAndereZa.Height = pnZa.Height;
                    pnAndereZa.Width = pnZa.Width  ;
                    lstAndereZa.Height = pnZa.Height - 30;
                    pnZa.Visible = false;
                    pnAndereZa.Visible = true;
                    lstAndereZa.Visible = true;
                    btnOKAZA.Visible = true;
                }
            }
            else
               DoPostback();
        }
        void tbMwst_Click(object sender, EventArgs e)
        {
            // Flips the flag and label on each tap; when sending, the toggle's Checked state is
            // read again and takes precedence.
            if(_mwst == 0)
            {
                _mwst = 1;
                tbMwst.Text = "mit MWST";
            }
            else            
            {
                _mwst = 0;
                tbMwst.Text = "ohne MWST";
            }
        }

        /// <summary>
        /// Sends the stored payment tag with form number and tax flag, e.g. tag "A|B", form 2, tax
        /// 1 gives "A|B|2|1". The form is then closed. The guard makes a repeated postback in the
        /// same showing do nothing.
        /// </summary>
        void frmRechnung_PostbackComplete(object sender, EventArgs e)
        {
            if (_isInAction) return;
            _isInAction = true;

            if (this.tbMwst.Visible)
            {
                if(tbMwst.Checked )
                {
                    _mwst = 1;
                }
                else
                {
                    _mwst = 0;
                }
            }

            string Msg = _tagUebergabae + "|" + _formular.ToString() + "|" + _mwst;
            OrdermanFilePCOM.WriteOrdermanFile(Msg, _ws);
            if (pnAndereZa.Visible)
                pnAndereZa.Visible = false;
            this.Hide();
        }

        void btnTest_Click(object sender, EventArgs e)
        {
            btnOKAZA.Visible = false;
            this.DoPostback();
        }

        protected override string GetResourceFormName()
        {
            return "frmRechnung";
        }
    }
}
