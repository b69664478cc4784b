/*
 * Asks how many of an ordered side item to take, bounded by the quantity already present. On each
 * showing the record in OrdermanDaten.Daten is split into sign, quantity, article text and amount;
 * the signed quantity is displayed and kept in vglMenge. The postback after entry checks the typed
 * value against it. It then either writes an OK record with the quantity or puts "0" back for
 * another try. Cancel and any exception write "C", and SetOmDaten gives a reused instance new data
 * before its next showing.
 */
using System;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;

namespace KassePelrivexOrdermanSol.HermesForms
{
    internal class frmMengeBeilage : PopupForm
    {
        private bool _isInAction = false;
        public string _uebergabe;
        private string _ws;
        private IHermesDevice _device;
        public OrdermanDaten _omdaten = null;
        /// <summary>
        /// Signed quantity from the last showing. It is the upper bound for the entry.
        /// </summary>
        private int vglMenge = 0;

        private Button btnCancel;
        private Button btnOK;
        private Textbox txtMenge;
        private Label lblText2;
        private Label lblText;
        private Keyboard Keyboard645;
        private Label lblVorhMenge;
        private Label lblArtikel;
        private Label lblPreis;

        public frmMengeBeilage(IHermesDevice device, string ws, OrdermanDaten omdaten)
            : base(device)
        {
            this._device = device;
            this._ws = ws;
            this._omdaten = omdaten;
        }

        protected override void OnLoad()
        {
            PostbackComplete += FrmMengeBeilage_PostbackComplete;
            Shown += FrmMengeBeilage_Shown;
            btnCancel.Click += BtnCancel_Click;
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            if (_isInAction) return;
            _isInAction = true;

            OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
            Hide();
        }

        private void FrmMengeBeilage_Shown(object sender, EventArgs e)
        {
            try
            {
                _isInAction = false;
                string[] Daten = clsHelpFunc.SplittData(_omdaten.Daten);
                string Vorzeichen = Daten[0];
                // A non-numeric quantity throws here, and the catch answers the till with a
                // cancel.
                int menge = Int32.Parse(Daten[1]);

                // Example: Daten starting "-|3" gives -3. Every entry, zero included, then fails
                // the bound check in the postback handler.
                if (Vorzeichen == "-") menge *= -1;
                vglMenge = menge;

                this.lblVorhMenge.Text = menge.ToString();
                this.lblArtikel.Text = Daten[2].ToString();
                this.lblPreis.Text = clsHelpFunc.GetStringFromBetrag(Daten[3]);
                this.txtMenge.Text = "0";

                txtMenge.SetFocus();

            }
            catch (Exception)
            {
                OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
                Hide();
            }
        }

        private void SetFocus()
        {
            // Reopens the form for input: the guard is cleared so the next postback is handled,
            // and the field shows "0" again.
            _isInAction = false;
            this.txtMenge.Text = "0";
            txtMenge.SetFocus();
        }

        public void SetOmDaten(OrdermanDaten daten)
        {
            _omdaten = daten;
        }

        private void FrmMengeBeilage_PostbackComplete(object sender, EventArgs e)
        {

            try
            {
                if (_isInAction) return;
                _isInAction = true;

                int menge = 0;
                if (Int32.TryParse(txtMenge.Text, out menge))
                {
                    // A present quantity above 9999 does not fit the four-digit field, so no entry
                    // is accepted.
                    if (vglMenge > 9999)
                    {
                        SetFocus();
                        return;
                    }
                    // Example: with vglMenge 5, "7" and "-7" are refused and "3" passes on.
                    if (Math.Abs(menge) > vglMenge)
                    {
                        SetFocus();
                        return;
                    }

                    // Negative input that passed the bound check is refused here; zero is refused
                    // below.
                    if (txtMenge.Text.Contains("-"))
                    {
                        SetFocus();
                    }
                    else
                    {
                        if (menge == 0)
                        {
                            SetFocus();
                        }
                        else
                        {
                            // Example: an entry of 3 is sent as "0003|".
                            string _buffer = String.Format("{0:D4}", menge) + "|";

                            OrdermanFilePCOM.WriteOrdermanFile("OK", _buffer, _ws);
                            Hide();
                        }
                    }
                }
                else
                    SetFocus();

            }
            catch (Exception)
            {
                OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
                Hide();
            }
        }

        protected override string GetResourceFormName()
        {
            return "frmMengeBeilage";
        }

    }
}
