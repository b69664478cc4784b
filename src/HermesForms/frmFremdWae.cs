/*
 * Shows one input field in one of two modes chosen when the form is built. With retr set, it takes
 * up to five characters that must parse as a whole number without a minus; otherwise it takes a
 * foreign-currency amount prefilled from Daten2. OnLoad wires the buttons and calls RefreshWindow,
 * which sets the labels for the mode and resets the flags. A postback runs
 * frmFremdWae_PostbackComplete, which validates the text, writes the result for workstation _ws
 * through OrdermanFilePCOM.WriteOrdermanFile and hides the form. Invalid input resets the field
 * and waits, while Cancel and the chip button write "C" instead.
 */
using System;
using System.Linq;
using ORDERMAN.OmanDRV.Hermes.Forms;
using ORDERMAN.OmanDRV.Hermes.Data;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Media;

namespace KassePelrivexOrdermanSol.HermesForms
{
    class frmFremdWae : ORDERMAN.OmanDRV.Hermes.Forms.Form
    {
        /// <summary>
        /// Set when a handler starts writing and reset on invalid input and by RefreshWindow; while
        /// it is set, further taps and postbacks are ignored.
        /// </summary>
        private bool _isInAction = false;

        private string _ws;
        private OrdermanDaten _omdaten;
        private bool _retr;
        /// <summary>
        /// Set by Cancel just before DoPostback and read in the postback handler to choose the
        /// cancel branch.
        /// </summary>
        private bool _cancel;

        #region Designer-Felder

        private Keyboard Keyboard137;
        private Label Label139;
        private Button btnOK;
        private Button btnCancel;
        private Panel Panel164;
        private Textbox txtEingabe;
        private Button btnChip;
        private Label Label199;

        #endregion

        /// <summary>
        /// Without retr the form opens in currency mode.
        /// </summary>
        public frmFremdWae(IHermesDevice device, string ws, OrdermanDaten omdaten)
            : base(device)
        {
            _ws = ws;
            _omdaten = omdaten;
            _retr = false;
        }

        public frmFremdWae(IHermesDevice device, string ws, OrdermanDaten omdaten, bool retr)
            : base(device)
        {
            _ws = ws;
            _omdaten = omdaten;
            _retr = retr;
        }

        protected override void OnLoad()
        {
            btnOK.Click += new EventHandler(btnOK_Click);
            this.PostbackComplete += new EventHandler(frmFremdWae_PostbackComplete);

            // The chip button only appears, and is only wired, in retr mode when the device data
            // reports an ISO card reader.
            if (_omdaten.IsoCardReader && _retr)
            {
				btnChip.Visible = true;
                btnChip.Click += new EventHandler(btnChip_Click);
            }

            if (_retr)
                btnCancel.Click += new EventHandler(btnCancel_Click);

            RefreshWindow(_omdaten);
        }

        protected override void OnShown()
        {
            base.OnShown();
        }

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
                txtEingabe.Text = string.Empty;
                // Five characters plus the "+" added on submit make up the six-character field
                // written in the postback handler.
                txtEingabe.MaxLength = 5;
                txtEingabe.SetFocus();
                Label199.Text = "+";
                btnCancel.Visible = true;
                Label139.Text = "Rechnungsträger";
            }
            else
            {
                Label199.Text = string.Empty;
                // Daten2 splits into a sign and a value; a first part of "-" puts a minus before
                // the formatted value, and any other sign shows none.
                string[] sWaehrung = clsHelpFunc.SplittData(_omdaten.Daten2);
                string sVorz = string.Empty;
                if (sWaehrung[0] == "-")
                    sVorz = "-";
                txtEingabe.Text = sVorz + clsHelpFunc.ConvDoubleToString2(sWaehrung[1]);
                Label139.Text = "Fremdwährungseingabe";
                txtEingabe.SetFocus();
            }
        }

        private void btnChip_Click(object sender, EventArgs e)
        {
            if (_isInAction)
                return;
            _isInAction = true;

            // Writes the same "C" as the cancel path and hides without a postback, so nothing
            // typed is sent.
            OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
            this.Hide();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            _cancel = true;
            this.DoPostback();
        }

        private void frmFremdWae_PostbackComplete(object sender, EventArgs e)
        {
            if (_isInAction)
                return;
            _isInAction = true;

            try
            {
                if (_retr)
                {
                    if (_cancel)
                    {
                        OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
                        _cancel = false;
                    }
                    else
                    {
                        // Example: "123" becomes "+123", parses to 123 and is written as "+123  ",
                        // padded to six characters; "12a" fails to parse and any text with a minus
                        // is refused, and both clear the field.
                        string roomNr = txtEingabe.Text;
                        if (!roomNr.Contains("+"))
                            roomNr = "+" + roomNr;
                        Int32 number = 0;
                        if (!Int32.TryParse(roomNr, out number) || roomNr.Contains("-"))
                        {
                            txtEingabe.Text = string.Empty;
                            txtEingabe.SetFocus();
                            // Cleared so that the corrected entry can be sent with another
                            // postback.
                            _isInAction = false;
                            return;
                        }
                        OrdermanFilePCOM.WriteOrdermanFile(roomNr.PadRight(6), _ws);
                    }
                }
                else
                {
                    string Eingabe = clsHelpFunc.CheckSchweiz(txtEingabe.Text);
                    double dout = 0;
                    // If the text does not parse as a double after CheckSchweiz, the field is
                    // reset to "0" and the handler waits for another postback.
                    if (!double.TryParse(Eingabe, out dout))
                    {
                        txtEingabe.Text = "0";
                        txtEingabe.SetFocus();
                        _isInAction = false;
                        return;
                    }
                    // The till receives the sign, a "|" separator, then the value without its sign.
                    OrdermanFilePCOM.WriteOrdermanFile(clsHelpFunc.GetVorz(Eingabe) + "|" + clsHelpFunc.ConStringToDoubleString(Eingabe.Replace("-", string.Empty)), _ws);
                }
                // The form is only hidden here; _isInAction stays set until RefreshWindow resets
                // it.
                base.Hide();
            }
            catch (Exception e1)
            {
                // After an exception the form stays open with _isInAction still set, so later
                // postbacks do nothing until RefreshWindow runs.
                clsVariablen._logger.ErrorException("frmFremdWae", e1);
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
        }

        protected override string GetResourceFormName()
        {
            return "frmFremdWae";
        }
    }
}
