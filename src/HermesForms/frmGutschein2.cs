/*
 * Lets the user type a voucher code or a customer number on the handheld and sends it to the till.
 * OK triggers a postback. When the postback completes, the upper-cased text plus "|" is written as
 * an OK record and the popup hides; Cancel writes "C" instead. OnShown resets the form for reuse
 * and picks the label from IsKundennummer, which it then clears. The _isInAction flag is reset on
 * each showing and lets only the first of OK or Cancel write.
 */
using System;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;

namespace KassePelrivexOrdermanSol.HermesForms
{
    internal class frmGutschein2 : PopupForm
    {
        /// <summary>
        /// Set by the first OK or Cancel in a showing and reset in OnShown.
        /// </summary>
        private bool _isInAction = false;
        private string _gutscheincode = String.Empty;
        private string _ws;
        private OrdermanDaten _daten;

        private Button btnOK;
        private Button btnCancel;
        private Keyboard Keyboard510;
        private Panel Panel574;
        private Textbox txtNummer;
        private Label Label511;
        private Button btnClear;

        public frmGutschein2(IHermesDevice device, string ws, OrdermanDaten omdaten) : base(device)
        {
            _ws = ws;
            _daten = omdaten;

            btnCancel.Click += btnCancel_Click;
            btnOK.Click += btnOK_Click;
            btnClear.Click += btnClear_Click;

            PostbackComplete += frmGutschein_PostbackComplete;
        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            txtNummer.Text = String.Empty;
            txtNummer.SetFocus();
        }

        private void frmGutschein_PostbackComplete(object sender, EventArgs e)
        {
            try
            {
                if (_isInAction) return;
                _isInAction = true;

                // Example: "ab12" is sent as "AB12|".
                _gutscheincode = txtNummer.Text.ToUpper() + "|";
                OrdermanFilePCOM.WriteOrdermanFile("OK", _gutscheincode, _ws);

                Hide();
            }
            catch (Exception)
            {
                // Any failure while sending ends as a cancel to the till.
                OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
                Hide();
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // DoPostback only sends the typed text back. The write happens in the PostbackComplete
            // handler.
            DoPostback();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            if (_isInAction) return;
            _isInAction = true;

            OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
            Hide();
        }

        protected override void OnShown()
        {
            if (_daten.IsKundennummer) Label511.Text = "Kundennummer:"; else Label511.Text = "Gutscheincode:";
            // Clearing the flag makes the next showing use the voucher label, unless the caller
            // sets the flag again.
            _daten.IsKundennummer = false;

            _isInAction = false;
            txtNummer.Text = String.Empty;
            txtNummer.SetFocus();
        }

        protected override void OnLoad()
        {

        }

        protected override string GetResourceFormName()
        {
            return "frmGutschein2";
        }

    }
}
