/*
 * Pop-up numeric entry form whose mode comes from _omdaten.Daten on each show: "GAESTE" asks for a
 * guest count, "GUTSCHEIN" for a voucher count, and any other value gives the five-character entry
 * labelled Rechnungsträger. RefreshWindow also has a foreign-currency layout for when none of the
 * three mode flags is set. OnShown fixes the mode, the visible buttons and their handlers, then
 * calls RefreshWindow to fill the text box. Cancel and RetrZi presses only set a flag and call
 * DoPostback. The reply for _ws is built in frmRetr2_PostbackComplete, written through
 * OrdermanFilePCOM, and then the form is hidden; the chip button replies directly.
 */
using System;
using System.Collections.Generic;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;

namespace KassePelrivexOrdermanSol.HermesForms
{
    /// <summary>
    /// frmRetr2 is a pop-up <see cref="Form"/>.
    /// </summary>
    class frmRetr2 : PopupForm
    {
        /// <summary>
        /// Identifier passed with every reply to OrdermanFilePCOM.WriteOrdermanFile.
        /// </summary>
        private string _ws;
        /// <summary>
        /// Set when a chip press or a postback starts producing a reply, so a second press or
        /// postback is ignored; it is cleared by RefreshWindow on the next show, or when entered
        /// text is rejected.
        /// </summary>
        private bool _isInAction = false;
        private OrdermanDaten _omdaten;
        /// <summary>
        /// Mode flags: the constructors and OnShown set at most one of _retr, _isGutscheine and
        /// _isGaeste, and the last two share the count-entry path.
        /// </summary>
        private bool _retr;
        /// <summary>
        /// Set by btnCancel_Click so that the following postback replies "C" instead of reading the
        /// text box.
        /// </summary>
        private bool _cancel;
        /// <summary>
        /// Pre-fill for the entry box in _retr mode, taken from the second field of Daten2 in
        /// OnShown.
        /// </summary>
        private string _sretr = string.Empty;
        private bool _isGutscheine = false;
        private bool _isGaeste = false;
        /// <summary>
        /// When set, the _retr reply is prefixed with "BUDISP|"; it is set only by btnRetrZi_Click
        /// and cleared on each show and on rejected input.
        /// </summary>
        private bool _SendRetrBudisp;

        private Panel Panel583;
        private Label Label199;
        private Textbox txtEingabe;
        private Button btnChip;
        private Button btnCancel;
        private Button btnOK;
        private Label Label139;
        private Button btnRetrZi;
        private Keyboard Keyboard591;

        /// <summary>
        /// Initializes an instance of the frmRetr2 <see cref="Form"/>.
        /// </summary>
        /// <param name="device">The device associated with this <see cref="Form"/>.</param>
        public frmRetr2(IHermesDevice device)
            : base(device)
        {

        }

        /// <summary>
        /// Leaves _retr false; the mode flags are worked out again from omdaten.Daten when the form
        /// is shown.
        /// </summary>
        public frmRetr2(IHermesDevice device, string ws, OrdermanDaten omdaten)
            : base(device)
        {
            _ws = ws;
            _omdaten = omdaten;
            _retr = false;
        }

        public frmRetr2(IHermesDevice device, string ws, OrdermanDaten omdaten, bool retr)
            : base(device)
        {
            _ws = ws;
            _omdaten = omdaten;
            _retr = retr;
            // Same mode choice as OnShown: "GUTSCHEIN" selects the voucher count, "GAESTE" the
            // guest count, and any other value the _retr entry.
            if (omdaten.Daten == "GUTSCHEIN")
            {
                _isGutscheine = true;
            }
            else
            {
                if (omdaten.Daten == "GAESTE")
                {
                    _isGaeste = true;
                }
                else
                    _retr = true;
            }
        }

        /// <summary>
        /// Attaches the postback handler, which turns every submit, cancel and RetrZi press into a
        /// reply.
        /// </summary>
        protected override void OnLoad()
        {
            btnOK.Click +=new EventHandler(btnOK_Click);
            PostbackComplete += new EventHandler(frmRetr2_PostbackComplete);
        }

        private void btnRetrZi_Click(object sender, EventArgs e)
        {
            // Only marks the request; frmRetr2_PostbackComplete reads the flag and sends the
            // entered value with the "BUDISP|" prefix.
            _SendRetrBudisp = true;
            DoPostback();
        }

        protected override void OnShown()
        {
            // The mode is recomputed from the current _omdaten on every show and overrides
            // whatever the constructor chose.
            _retr = false;
            _isGutscheine = false;
            _isGaeste = false;
            if (_omdaten.Daten == "GUTSCHEIN")
            {
                _isGutscheine = true;
            }
            else
            {
                if (_omdaten.Daten == "GAESTE")
                {
                    _isGaeste = true;
                }
                else
                    _retr = true;
            }

            // Only the keyboard layer named "numeric" stays usable; every other layer is disabled.
            foreach (KeyboardLayer kl in Keyboard591.Layers)
            {
                if (kl.Name == "numeric")
                {
                    kl.Enabled = true;
                }
                else
                    kl.Enabled = false;

            }

            #region RetrZi and chip buttons and events
            _SendRetrBudisp = false;
            // The form is reused: the click handlers of the last show are taken off before this
            // show attaches the ones its mode needs, so one press runs each handler once.
            btnChip.Click -= new EventHandler(btnChip_Click);
            btnCancel.Click -= new EventHandler(btnCancel_Click);
            btnRetrZi.Click -= new EventHandler(btnRetrZi_Click);
            // The chip button is offered only in _retr mode, and only when the data reports an ISO
            // card reader.
            if (_omdaten.IsoCardReader && _retr)
            {
                btnChip.Visible = true;
                btnChip.Click += new EventHandler(btnChip_Click);
            }
            else
                btnChip.Visible = false;

            if (_retr)
            {
                btnCancel.Click += new EventHandler(btnCancel_Click);

                if (string.IsNullOrEmpty(_omdaten.Daten2.Trim()))
                {
                    btnRetrZi.Visible = false;
                }
                else
                {
                    // Daten2 is expected to give at least two fields: a first field of "1" shows
                    // the RetrZi button, and the second field is the pre-fill text.
                    string[] d = clsHelpFunc.SplittData(_omdaten.Daten2);
                    if (d[0].Trim() == "1")
                    {
                        btnRetrZi.Visible = true;
                        btnRetrZi.Click += new EventHandler(btnRetrZi_Click);
                    }
                    else
                        btnRetrZi.Visible = false;

                    _sretr = d[1].Trim();
                    if (string.IsNullOrEmpty(_sretr) == false)
                    {
                        // Remove(0, 1) drops the first character, so "+123" becomes "123";
                        // RefreshWindow puts "+" into Label199 for this mode.
                        if (_sretr.Contains("+"))
                            _sretr = _sretr.Remove(0, 1);
                    }
                }
            }
            #endregion

            // The count modes also need cancel; RefreshWindow hides their chip and RetrZi buttons.
            if (_isGutscheine || _isGaeste)
            {
                btnCancel.Click += new EventHandler(btnCancel_Click);
            }

            this.RefreshWindow(_omdaten);
            base.OnShown();
        }

        /// <summary>
        /// Resets _cancel and _isInAction so that a reply can be produced again, then lays out the
        /// entry box for the current mode without changing the mode flags.
        /// </summary>
        public void RefreshWindow(OrdermanDaten omdaten)
        {
            _omdaten = omdaten;
            _cancel = false;
            _isInAction = false;

            if (_retr)
                txtEingabe.TextAlignment = ORDERMAN.OmanDRV.Hermes.Forms.HorizontalAlignment.Left;
            else
                txtEingabe.TextAlignment = ORDERMAN.OmanDRV.Hermes.Forms.HorizontalAlignment.Right;

            if (_retr)
            {
                txtEingabe.Text = _sretr;
                // Entry is limited to five characters; the reply pads it to six with spaces.
                txtEingabe.MaxLength = 5;
                txtEingabe.SetFocus();
                Label199.Text = "+";
                btnCancel.Visible = true;
                Label139.Text = "Rechnungsträger";
            }
            else
            {
                if (_isGutscheine || _isGaeste)
                {
                    Label199.Text = string.Empty;
                    btnChip.Visible = false;
                    btnRetrZi.Visible = false;
                    // Count modes start at "0". The length limits of five for guests and four for
                    // vouchers match the D5 and D4 zero padding in the reply.
                    txtEingabe.Text = "0";
                    if (_isGaeste)
                    {
                        txtEingabe.MaxLength = 5;
                        Label139.Text = "Anzahl Gäste";
                    }
                    else
                    {
                        txtEingabe.MaxLength = 4;
                        Label139.Text = "Anzahl Gutscheine";
                    }
                    txtEingabe.SetFocus();
                }
                else
                {

                    Label199.Text = string.Empty;
                    // Foreign-currency layout: a first field of "-" puts a minus before the amount
                    // taken from the second field.
                    string[] erg = clsHelpFunc.SplittData(_omdaten.Daten2);
                    string z = string.Empty;
                    if (erg[0] == "-") z = "-";

                    txtEingabe.Text = z + clsHelpFunc.ConvDoubleToString2(erg[1]);
                    Label139.Text = "Fremdwährungseingabe";
                    txtEingabe.SetFocus();
                }
            }
        }

        private void btnChip_Click(object sender, EventArgs e)
        {
            // Replies "C" at once, without a postback and without reading the text box, then hides
            // the form.
            if (_isInAction) return;
            _isInAction = true;

            OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
            this.Hide();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // The cancel reply is sent from frmRetr2_PostbackComplete after the postback, not
            // here.
            _cancel = true;
            DoPostback();
        }

        private void frmRetr2_PostbackComplete(object sender, EventArgs e)
        {
            // Once a reply has been written, later postbacks do nothing until RefreshWindow clears
            // the flag on the next show; after an exception the flag also stays set.
            if (_isInAction) return;
            _isInAction = true;

            try
            {
                if (_isGutscheine || _isGaeste)
                {
                    if (_cancel)
                    {
                        OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
                        _cancel = false;
                    }
                    else
                    {

                        string Anzahl = clsHelpFunc.CheckSchweiz(txtEingabe.Text);

                        int _ianz = 0;

                        // A count that does not parse resets the box to "0", clears the guard and
                        // returns without hiding, so the user can type again.
                        if (int.TryParse(Anzahl, out _ianz) == false)
                        {
                            txtEingabe.Text = "0";
                            txtEingabe.SetFocus();
                            _isInAction = false;
                            return;
                        }

                        // Sign and magnitude are sent separately: guests -3 becomes "-|00003|" and
                        // 12 becomes "+|00012|"; vouchers use four digits, so 12 becomes
                        // "+|0012|".
                        if (_isGaeste)
                        {
                            if (_ianz < 0)
                            {
                                _ianz = _ianz * -1;
                                Anzahl = "-|" + string.Format("{0:D5}", _ianz) + "|";
                            }
                            else
                            {
                                Anzahl = "+|" + string.Format("{0:D5}", _ianz) + "|";
                            }
                        }
                        else
                        {
                            if (_ianz < 0)
                            {
                                _ianz = _ianz * -1;
                                Anzahl = "-|" + string.Format("{0:D4}", _ianz) + "|";
                            }
                            else
                            {
                                Anzahl = "+|" + string.Format("{0:D4}", _ianz) + "|";
                            }
                        }

                        OrdermanFilePCOM.WriteOrdermanFile("OK", Anzahl, _ws);
                    }

                    this.Hide();
                    return;
                }
                if (_retr)
                {
                    if (_cancel)
                    {
                        OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
                        _cancel = false;
                    }
                    else
                    {

                        string _rt = txtEingabe.Text;

                        // An empty entry is still a valid reply: six spaces, or "BUDISP|" followed
                        // by six spaces.
                        if (string.IsNullOrEmpty(_rt))
                        {
                            if (_SendRetrBudisp)
                            {
                                OrdermanFilePCOM.WriteOrdermanFile("BUDISP|" + _rt.PadRight(6), _ws);
                            }
                            else
                            {
                                OrdermanFilePCOM.WriteOrdermanFile(_rt.PadRight(6), _ws);
                            }
                        }
                        else
                        {
                            // A leading "+" is added before parsing, so "42" becomes "+42" and is
                            // sent as "+42   ", padded to six characters.
                            if (_rt.Contains("+") == false) _rt = "+" + _rt;
                            int k = 0;

                            // Non-numbers and anything containing "-" clear the box, reset the
                            // guard and the BUDISP flag, and keep the form open.
                            if (int.TryParse(_rt, out k) == false || _rt.Contains("-"))
                            {
                                txtEingabe.Text = string.Empty;
                                txtEingabe.SetFocus();
                                _isInAction = false;
                                _SendRetrBudisp = false;
                                return;
                            }

                            if (_SendRetrBudisp)
                            {
                                OrdermanFilePCOM.WriteOrdermanFile("BUDISP|" + _rt.PadRight(6), _ws);
                            }
                            else
                                OrdermanFilePCOM.WriteOrdermanFile(_rt.PadRight(6), _ws);
                        }
                    }
                }
                else
                {
                    // Currency reply: the sign from GetVorz, then "|", then the amount from
                    // ConStringToDoubleString; an unparseable value resets the box to "0".
                    string w = clsHelpFunc.CheckSchweiz(txtEingabe.Text);
                    double kk = 0;

                    if (double.TryParse(w, out kk) == false)
                    {
                        txtEingabe.Text = "0";
                        txtEingabe.SetFocus();
                        _isInAction = false;
                        return;
                    }

                    OrdermanFilePCOM.WriteOrdermanFile(clsHelpFunc.GetVorz(w) + "|" + clsHelpFunc.ConStringToDoubleString(w), _ws);
                }

                // Reached after every _retr reply and every currency reply; the count modes hide
                // and return earlier.
                this.Hide();


            }
            catch (Exception ex)
            {
                clsVariablen._logger.ErrorException("frmFremdWae", ex);
            }
        }

        /// <summary>
        /// This handler does nothing; replies are built in frmRetr2_PostbackComplete.
        /// </summary>
        void btnOK_Click(object sender, EventArgs e)
        {
        }

        protected override string GetResourceFormName()
        {
            return "frmRetr2";
        }
    }
}
