/*
 * Lets the user enter an operator number and a table number for a table handover or takeover, and
 * reports the result through OrdermanFilePCOM.WriteOrdermanFile under the workstation string
 * passed in. The constructor wires the buttons and restricts the keyboard. Shown resets the click
 * flags and prefills both boxes from the split Daten2 of the OrdermanDaten. The three action
 * buttons only set a flag and call DoPostback; PostbackComplete then reads that flag to write an
 * ORDISP, BDDISP or OK record, and hides the form unless validation rejects the entry. Cancel
 * skips the postback and writes C at once, while focusBediener and focusTisch carry the focus
 * choice over to the next showing.
 */
using System;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;

namespace KassePelrivexOrdermanSol.HermesForms
{
    internal class frmTischUeb : Form
    {
        /// <summary>
        /// Workstation key passed to every WriteOrdermanFile call of this form.
        /// </summary>
        private string _ws;
        /// <summary>
        /// Source of the prefill data (Daten2) and of VersionPOS, which switches the operator
        /// format.
        /// </summary>
        private OrdermanDaten _omdaten;
        private IHermesDevice _device;

        private Button btnOk;
        private Button btnCancel;
        private Label Label115;
        private Keyboard Keyboard299;
        private Label Label300;
        private Label Label301;
        private Textbox txtBediener;
        private Textbox txtTisch;
        private Button btnBediener;
        private Button btnBelTische;

        /// <summary>
        /// Set by every button handler and checked first, so a second tap is ignored until Shown or
        /// a rejected OK entry clears it.
        /// </summary>
        private bool _isInAction = false;
        /// <summary>
        /// Records which button started the pending postback; PostbackComplete acts on these, and
        /// only Shown resets them.
        /// </summary>
        private bool _clickedOrdisp = false;
        private bool _clickedBediener = false;
        private bool _clickedOK = false;

        /// <summary>
        /// Kept across Hide and Shown, because Shown does not reset them, so the box the user was
        /// working on gets focus when the form reappears; both false means the operator box.
        /// </summary>
        private bool focusBediener = false;
        private bool focusTisch = false;

        #region Konstruktor
        public frmTischUeb(IHermesDevice device, string ws, OrdermanDaten omdaten)
            : base(device)
        {
            _ws = ws;
            _omdaten = omdaten;
            _isInAction = false;
            _device = device;

            Shown += this.frmTischUeb_Shown;

            btnBediener.Click += new EventHandler(btnBediener_Click);
            btnBelTische.Click += new EventHandler(btnBelTische_Click);
            btnCancel.Click += new EventHandler(btnCancel_Click);
            PostbackComplete += new EventHandler(frmTischUeb_PostbackComplete);
            btnOk.Click += new EventHandler(btnOk_Click);

            // Leaves only the numeric and alphaupp layers usable; the first name is compared
            // case-sensitively and the second ignoring case, and every other layer is disabled.
            foreach (KeyboardLayer layer in Keyboard299.Layers)
                {
                    if ((layer.Name == "numeric") || (layer.Name.ToLower() == "alphaupp"))
                        {
                            layer.Enabled = true;
                        }
                    else
                    {
                        layer.Enabled = false;
                    }
                }
        }
        #endregion

        #region Events

        /// <summary>
        /// Runs after DoPostback, so txtBediener and txtTisch hold the entries from the device
        /// here. The flag blocks are independent, but the shared _isInAction guard normally lets
        /// only one flag be set per postback.
        /// </summary>
        private void frmTischUeb_PostbackComplete(object sender, EventArgs e)
        {
            try
                {
                    if (_clickedOrdisp)
                        {
                            // Open-tables request: the operator text plus a trailing bar, e.g.
                            // "12|"; the table box gets focus on the next Shown.
                            string retval = txtBediener.Text + "|";
                            OrdermanFilePCOM.WriteOrdermanFile("ORDISP", retval, _ws);
                            focusTisch = true;
                            focusBediener = false;
                        }

                    if (_clickedBediener)
                        {
                            focusBediener = true;
                            focusTisch = false;
                            // The operator request carries no data beyond the workstation; focus
                            // returns to the operator box on the next Shown.
                            OrdermanFilePCOM.WriteOrdermanFile("BDDISP", _ws);
                        }

                    if (_clickedOK)
                        {
                            focusBediener = false;
                            focusTisch = false;
                            string bediener = txtBediener.Text;

                            // A blank or whitespace-only operator is rejected; clearing
                            // _isInAction and _clickedOK lets a corrected entry be submitted, and
                            // the early return keeps the form visible.
                            if (string.IsNullOrEmpty(bediener.Trim()))
                                {
                                    MessageBox.Show(_device, "Es wurde kein Bediener eingegeben!");
                                    txtBediener.Text = string.Empty;
                                    txtBediener.SetFocus();
                                    _isInAction = false;
                                    _clickedOK = false;
                                    return;
                                }

                            string tisch = txtTisch.Text;

                            // Default payload if the conversion below throws: the exception is
                            // only logged and these sixteen zeros are sent.
                            string retvaltisch = "0000000000000000";
                            decimal tischdz = 0;

                            try
                                {
                                    tisch = clsHelpFunc.CheckSchweiz(tisch);

                                    // A numeric table, after CheckSchweiz, is converted to the
                                    // 16-character form; an empty entry is sent as the conversion
                                    // of "0", and any other non-numeric text is rejected with the
                                    // form left open.
                                    if (decimal.TryParse(tisch, out tischdz))
                                        {
                                            retvaltisch = clsHelpFunc.ConvStringToString16Stellen(tisch);
                                        }
                                    else
                                    {
                                        if (!string.IsNullOrEmpty(tisch))
                                            {
                                                MessageBox.Show(_device, "Es wurde keine korrekte Tischnummer eingegeben!");
                                                txtTisch.Text = string.Empty;
                                                txtTisch.SetFocus();
                                                _isInAction = false;
                                                _clickedOK = false;
                                                return;
                                            }
                                        else
                                        {
                                            retvaltisch = clsHelpFunc.ConvStringToString16Stellen("0");
                                        }
                                    }
                                }
                            catch (Exception ex)
                                {
                                    clsVariablen._logger.ErrorException("frmTischUmbuchen-PostBack", ex);
                                }

                            string datstr = String.Empty;

                            // Version 1.5.2.1 von 2016-07-31
                            if (_omdaten.VersionPOS >= 150201)
                                {
                                    int bedienerint;

                                    // From POS version value 150201 on, the operator must parse as
                                    // an integer and is padded to four digits, e.g. "7" becomes
                                    // "0007|<table>|"; text that does not parse is rejected like a
                                    // blank operator. Older versions send the raw text.
                                    if (int.TryParse(bediener, out bedienerint))
                                        {
                                            datstr = string.Format("{0:D4}", bedienerint) + "|" + retvaltisch + "|";
                                        }
                                    else
                                    {
                                        MessageBox.Show(_device, "Es wurde kein Bediener eingegeben!");
                                        txtBediener.Text = string.Empty;
                                        txtBediener.SetFocus();
                                        _isInAction = false;
                                        _clickedOK = false;
                                        return;
                                    }
                                }
                            else
                            {
                                datstr = bediener + "|" + retvaltisch + "|";
                            }

                            OrdermanFilePCOM.WriteOrdermanFile("OK", datstr, _ws);
                        }

                    // Reached after ORDISP, BDDISP and a successful OK alike; the form is hidden,
                    // not destroyed, so it can be shown again with its focus flags.
                    Hide();
                }
            catch (Exception ex)
                {
                    clsVariablen._logger.ErrorException("frmTischUeb-PostBack", ex);
                    // An unexpected failure is reported as a cancel (C) before hiding.
                    OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
                    Hide();
                }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            if (_isInAction) return;

            _isInAction = true;
            _clickedOK = true;

            this.DoPostback();
        }

        /// <summary>
        /// Cancel writes C directly without a postback, so the text boxes are not read.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            if (_isInAction) return;

            _isInAction = true;
            focusBediener = false;
            focusTisch = false;
            OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
            Hide();
        }

        private void btnBelTische_Click(object sender, EventArgs e)
        {
            if (_isInAction) return;

            _isInAction = true;
            _clickedOrdisp = true;

            this.DoPostback();
        }

        private void btnBediener_Click(object sender, EventArgs e)
        {
            if (_isInAction) return;

            _isInAction = true;
            _clickedBediener = true;

            this.DoPostback();
        }

        /// <summary>
        /// Runs each time the form is shown. Daten2 must split into at least three fields, read in
        /// the order operator, table, mode.
        /// </summary>
        private void frmTischUeb_Shown(object sender, EventArgs e)
        {
            _isInAction = false;
            _clickedOrdisp = false;
            _clickedBediener = false;
            _clickedOK = false;

            string[] splitted = clsHelpFunc.SplittData(_omdaten.Daten2);

            if (!string.IsNullOrEmpty(splitted[0].Trim()))
                {
                    // Version 1.5.2.1 von 2016-07-31
                    if (_omdaten.VersionPOS >= 150201)
                        {
                            txtBediener.MaxLength = 4;
                            // With the newer POS version the operator box takes four characters
                            // and the padded value is normalised, e.g. "0007" shows as "7"; a
                            // non-numeric value throws here.
                            txtBediener.Text = int.Parse(splitted[0].Trim()).ToString();
                        }
                    else
                    {
                        txtBediener.Text = splitted[0].Trim();
                    }

                }
            else
            {
                // Version 1.5.2.1 von 2016-07-31
                if (_omdaten.VersionPOS >= 150201)
                    {
                        txtBediener.MaxLength = 4;
                    }
                else
                {
                    // Older versions allow two characters when no operator is preset; when one is
                    // preset, MaxLength is left unchanged.
                    txtBediener.MaxLength = 2;
                }

                txtBediener.Text = string.Empty;
            }

            if (!string.IsNullOrEmpty(splitted[1].Trim()))
                {
                    // A table value of zero counts as no table, so the box stays empty; a positive
                    // value is turned into display form by GetTischNummerFromString.
                    if (long.Parse(splitted[1].Trim()) > 0)
                        {
                            txtTisch.Text = clsHelpFunc.GetTischNummerFromString(splitted[1].Trim());
                        }
                    else
                    {
                        txtTisch.Text = string.Empty;
                    }
                }
            else
            {
                txtTisch.Text = string.Empty;
            }

            // In the mode field, "1" titles the form Tisch Übergabe and any other value Tisch
            // Übernahme.
            if (splitted[2].Trim() == "1")
                {
                    Label115.Text = "Tisch Übergabe";
                }
            else
            {
                Label115.Text = "Tisch Übernahme";
            }

            if (focusBediener)
                {
                    txtBediener.SetFocus();
                }
            else if (focusTisch)
                {
                    txtTisch.SetFocus();
                }
            else
            {
                txtBediener.SetFocus();
            }
        }
        #endregion

        /// <summary>
        /// Empty because all handlers are wired in the constructor.
        /// </summary>
        protected override void OnLoad()
        {

        }

        protected override string GetResourceFormName()
        {
            return "frmTischUeb";
        }
    }
}
