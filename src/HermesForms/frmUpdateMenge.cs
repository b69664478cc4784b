/*
 * Quantity entry dialog with three modes. Cancellation quantity (_isStornomenge) is prefilled from
 * _omdaten.Daten2 and capped by it. Booking quantity (_isBoniermenge) writes a BONIERUNG record
 * built from the public article fields. The table quantity update writes UPDATETI with _uebergabe
 * appended. The caller sets the public fields before showing; OnLoad wires Shown, PostbackComplete
 * and Button198. PostbackComplete validates txtMenge and then either writes the record and hides,
 * or clears or restores the box and keeps the dialog open.
 */
using System;
using System.Linq;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;

namespace KassePelrivexOrdermanSol.HermesForms
{
    internal class frmUpdateMenge : Form
    {
        /// <summary>
        /// Suffix appended as is to the UPDATETI payload, with no separating bar added here.
        /// </summary>
        public string _uebergabe;
        /// <summary>
        /// Article fields read by booking mode when it builds the BONIERUNG record.
        /// </summary>
        public string tipos;
        public string vorz;
        public int menge;
        public string arnr;
        public string tiposhaupt;
        public string sparte;
        public string artikelbez;

        private string _ws;
        private IHermesDevice _device;

        private Keyboard Keyboard196;
        private Textbox txtMenge;
        private Button Button198;
        private Button btnOK;
        private Label lblText2;
        private Label lblText;

        /// <summary>
        /// Mode flags; cancellation is checked before booking in both Shown and PostbackComplete.
        /// </summary>
        public bool _isBoniermenge = false;
        public bool _isStornomenge = false;
        public OrdermanDaten _omdaten = null;

        #region Konstruktor
        public frmUpdateMenge(IHermesDevice device, string ws, bool boniermenge, bool stornomenge)
            : base(device)
        {
            _ws = ws;
            _device = device;
            _isBoniermenge = boniermenge;
            _isStornomenge = stornomenge;
        }
        #endregion

        #region Konstruktor
        /// <summary>
        /// Sets _omdaten, which cancellation mode reads in Shown; with this constructor
        /// _isStornomenge keeps its default false.
        /// </summary>
        public frmUpdateMenge(IHermesDevice device, string ws, bool boniermenge, OrdermanDaten omdaten)
            : base(device)
        {
            _ws = ws;
            _device = device;
            _isBoniermenge = boniermenge;
            _omdaten = omdaten;
        }
        #endregion

        #region Variablen
        /// <summary>
        /// Cancellation quantity taken from Daten2; it is the upper limit for a cancellation and
        /// the value restored after a rejected entry.
        /// </summary>
        private int vglStornoMenge = 0;
        #endregion

        protected override void OnLoad()
        {
            this.PostbackComplete += new EventHandler(frmUpdateMenge_PostbackComplete);
            this.Shown += new EventHandler(frmUpdateMenge_Shown);
            Button198.Click += new EventHandler(Button198_Click);
        }

        private void frmUpdateMenge_Shown(object sender, EventArgs e)
        {
            txtMenge.Text = string.Empty;
            this.txtMenge.SetFocus();

            if (_isStornomenge)
            {
                lblText.Text = string.Empty;
                // Daten2 must hold an integer, e.g. "0005" shows as 5 and sets the limit to 5.
                txtMenge.Text = int.Parse(_omdaten.Daten2).ToString();
                vglStornoMenge = int.Parse(_omdaten.Daten2);
                this.txtMenge.SetFocus();
            }
            else
            {
                if (_isBoniermenge)
                {
                    lblText.Text = "Menge ";
                    lblText2.Text = artikelbez;
                }
                else
                {
                    lblText.Text = string.Empty;
                    lblText2.Text = "Mengeneingabe: ";
                }
            }
        }

        /// <summary>
        /// Button198 closes without a result; only in cancellation mode is C written first.
        /// </summary>
        private void Button198_Click(object sender, EventArgs e)
        {
            if (_isStornomenge)
            {
                txtMenge.Text = string.Empty;
                OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
                Hide();
            }
            else
            {
                txtMenge.Text = string.Empty;
                Hide();
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            if (_isStornomenge)
            {
                OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
                Hide();
            }
            else
                this.Destroy();
        }

        private void frmUpdateMenge_PostbackComplete(object sender, EventArgs e)
        {
            int retval = 0;

            if (_isStornomenge)
            {
                retval = 0;

                // In cancellation mode, a value above 9999 or above the prefilled quantity
                // restores the prefill. A value containing a minus is written back as the parsed
                // number and nothing is sent, and zero keeps the dialog open. E.g. with limit 5,
                // entry 3 sends "0003|" under key OK.
                if (int.TryParse(txtMenge.Text, out retval))
                {
                    if (retval > 9999 || retval > vglStornoMenge)
                    {
                        this.SetFocus();
                    }
                    else if (txtMenge.Text.Contains("-"))
                    {
                        txtMenge.Text = retval.ToString();
                    }
                    else
                    {
                        if (retval == 0)
                        {
                            // Wenn die 0 eingegeben wird soll die Eingabe aufbleiben
                            SetFocus();
                        }
                        else
                        {
                            string eingabe = string.Format("{0:D4}", retval) + "|";
                            OrdermanFilePCOM.WriteOrdermanFile("OK", eingabe, _ws);
                            Hide();
                        }
                    }
                }
                else
                {
                    this.SetFocus();
                }
            }
            else
            {
                if (_isBoniermenge)
                {
                    // In booking mode, a value above 999, a minus or zero clears the box, and 1 to
                    // 999 writes BONIERUNG and hides; text that does not parse leaves the box
                    // unchanged.
                    if (int.TryParse(txtMenge.Text, out retval))
                    {
                        if (retval > 999)
                        {
                            this.SetFocus();
                            return;
                        }

                        if (txtMenge.Text.Contains("-"))
                        {
                            txtMenge.Text = string.Empty;
                        }
                        else
                        {
                            if (retval == 0)
                                txtMenge.Text = string.Empty;
                            else
                            {
                                WriteBonierungToFile(tipos, vorz, retval, arnr, tiposhaupt, sparte);
                                Hide();
                            }
                        }
                    }
                }
                else
                {
                    retval = 0;

                    if (int.TryParse(txtMenge.Text, out retval))
                    {
                        if (retval > 999)
                        {
                            this.SetFocus();
                            return;
                        }

                        if (txtMenge.Text.Contains("-"))
                        {
                            txtMenge.Text = string.Empty;
                        }
                        else
                        {
                            if (retval == 0)
                                txtMenge.Text = string.Empty;
                            else
                            {
                                string pos = "+";

                                // E.g. 12 gives "+|0012" followed directly by _uebergabe.
                                string retvalstr = pos + "|" + string.Format("{0:d4}", retval)
                                    + _uebergabe;

                                OrdermanFilePCOM.WriteOrdermanFile("UPDATETI", retvalstr, _ws);
                                Hide();
                            }
                        }
                    }
                    else
                        this.SetFocus();
                }
            }
        }

        /// <summary>
        /// Helper for rejected entries: cancellation mode restores the prefilled quantity, and the
        /// other modes focus the box and then clear it.
        /// </summary>
        private void SetFocus()
        {
            if (_isStornomenge)
            {
                txtMenge.Text = vglStornoMenge.ToString();
                this.txtMenge.SetFocus();
            }
            else
            {
                this.txtMenge.SetFocus();
                txtMenge.Text = string.Empty;
            }
        }

        private void WriteBonierungToFile(string tipos1, string vorzeichen, int menge,
            string arnr, string tiposhaupt, string sparte)
        {
            // Fields are joined by bars, with the quantity padded to four digits and a fixed
            // trailing 0, e.g. quantity 12 gives "tipos|vorz|0012|arnr|tiposhaupt|sparte|0".
            string retvalstr = tipos1 + "|" + vorzeichen + "|" + string.Format("{0:d4}", menge)
                + "|" + arnr + "|" + tiposhaupt + "|" + sparte + "|0";

            OrdermanFilePCOM.WriteOrdermanFile("BONIERUNG", retvalstr, _ws);
        }

        protected override string GetResourceFormName()
        {
            return "frmUpdateMenge";
        }
    }
}
