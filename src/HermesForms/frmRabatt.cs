/*
 * Lets the user pick one of up to ten preset percentages or type a discount value. On postback the
 * value is checked, scaled to hundredths and written with "OK" through
 * OrdermanFilePCOM.WriteOrdermanFile; cancel writes "C" instead. OnShown reads the manual-entry
 * flag and the presets from the '|'-separated omdaten.Daten2 each time the form appears. Preset
 * buttons only copy their label into txtRabatt, and OK calls DoPostback, whose completion handler
 * checks and writes. _isInAction stops double writes and is released again whenever the input is
 * rejected.
 */
using System;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;

namespace KassePelrivexOrdermanSol.HermesForms
{
    internal class frmRabatt : Form
    {
        public string _ws = string.Empty;
        /// <summary>
        /// Kept so OnShown can show an error message on this device.
        /// </summary>
        private IHermesDevice _device;
        private Keyboard Keyboard489;
        private Button btnOK;
        private Button btnCancel;
        private Button btnRab1;
        private Button btnRab3;
        private Button btnRab5;
        private Button btnRab7;
        private Button btnRab9;
        private Button btnRab2;
        private Button btnRab4;
        private Button btnRab6;
        private Button btnRab8;
        private Button btnRab10;
        private Textbox txtRabatt;
        private Label Label503;
        private OrdermanDaten _omdaten = null;

        public frmRabatt(IHermesDevice device, string ws, OrdermanDaten omdaten)
            : base(device)
        {
            _ws = ws;
            this._device = device;
			_omdaten = omdaten;
        }

        private bool _isInAction = false;

        protected override void OnLoad()
        {
            this.btnOK.Click += new EventHandler(btnOK_Click);
            this.btnCancel.Click += new EventHandler(btnCancel_Click);
            this.btnRab1.Click += new EventHandler(btnRab1_Click);
            // All ten preset buttons share one handler, which reads the clicked button's own text.
            this.btnRab2.Click += new EventHandler(btnRab1_Click);
            this.btnRab3.Click += new EventHandler(btnRab1_Click);
            this.btnRab4.Click += new EventHandler(btnRab1_Click);
            this.btnRab5.Click += new EventHandler(btnRab1_Click);
            this.btnRab6.Click += new EventHandler(btnRab1_Click);
            this.btnRab7.Click += new EventHandler(btnRab1_Click);
            this.btnRab8.Click += new EventHandler(btnRab1_Click);
            this.btnRab9.Click += new EventHandler(btnRab1_Click);
            this.btnRab10.Click += new EventHandler(btnRab1_Click);

            this.PostbackComplete += new EventHandler(frmRabatt_PostbackComplete);
        }

        private void frmRabatt_PostbackComplete(object sender, EventArgs e)
        {
            if (_isInAction) return;

            _isInAction = true;
            // The text is normalised by CheckSchweiz before parsing, and the normalised text is
            // put back into the box.
            txtRabatt.Text = clsHelpFunc.CheckSchweiz(txtRabatt.Text);

            decimal betrag;
            // Input that does not parse resets the box to "0" and releases the guard so the user
            // can try again; nothing is written.
            if (!Decimal.TryParse(txtRabatt.Text, out betrag))
            {
                txtRabatt.Text = "0";
                txtRabatt.SetFocus();
                _isInAction = false;
                return;
            }
            // Only the upper bound is checked: 100 is accepted, while 100.01 resets the box in the
            // same way as unparsable input.
            if (betrag > 100)
            {
                txtRabatt.Text = "0";
                txtRabatt.SetFocus();
                _isInAction = false;
            }
            else
            {
                // Example: 12.5 gives 1250, written as "01250", and 12.345 gives 1235. At 100 this
                // gives 10000, which still fits D5.
                int prozent = (int)Math.Round(betrag * 100, MidpointRounding.AwayFromZero);

                // Writes five digits followed by "|" and hides rather than destroys the form, so
                // OnShown can run again later.
                OrdermanFilePCOM.WriteOrdermanFile("OK", String.Format("{0:D5}",prozent)  + "|", this._ws);
                Hide();
            }

            
        }

        private void btnRab1_Click(object sender, EventArgs e)
        {
            // Copies the preset's label, as formatted by GetFormatedRabatt, into the box; parsing
            // waits until the postback.
            txtRabatt.Text = (sender as Button).Text;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            if (_isInAction) return;

            _isInAction = true;
            OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
            Hide();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Only starts the postback; frmRabatt_PostbackComplete does the check and the write.
            this.DoPostback();
        }

        protected override void OnShown()
        {
            try
            {
                _isInAction = false;
                // Daten2 needs at least eleven '|' fields: field 0 is the manual-entry flag and
                // fields 1 to 10 are the presets. Fewer fields throw into the catch below.
                string[] sData = _omdaten.Daten2.Split(new char[] { '|' });

                if (sData[0].Trim() == "1")
                {
                    // MWST/Prozentsatz ist manuell veränderbar
                    this.Keyboard489.Visible = true;
                }
                else
                {
                    // MWST/Prozentsatz ist vorgegeben
                    this.Keyboard489.Visible = false;
                }

                // A preset of 0 or less leaves that button as the layout has it: disabled and
                // without a label, also when the form is shown again.
                foreach (Button btnRab in new Button[] { btnRab1, btnRab2, btnRab3, btnRab4, btnRab5, btnRab6, btnRab7, btnRab8, btnRab9, btnRab10 })
                {
                    btnRab.Enabled = false;
                    btnRab.Text = string.Empty;
                }
                // Each preset is parsed as an int, so a field such as "2.5" or one left blank
                // throws into the catch; "5" enables btnRab1 with its formatted label, and "0"
                // leaves it disabled.
                if (int.Parse(sData[1].Trim()) > 0)
                {
                    btnRab1.Enabled = true;
                    btnRab1.Text = clsHelpFunc.GetFormatedRabatt(sData[1]);
                }
                if (int.Parse(sData[2].Trim()) > 0)
                {
                    btnRab2.Enabled = true;
                    btnRab2.Text = clsHelpFunc.GetFormatedRabatt(sData[2]);
                }
                if (int.Parse(sData[3].Trim()) > 0)
                {
                    btnRab3.Enabled = true;
                    btnRab3.Text = clsHelpFunc.GetFormatedRabatt(sData[3]);
                }
                if (int.Parse(sData[4].Trim()) > 0)
                {
                    btnRab4.Enabled = true;
                    btnRab4.Text = clsHelpFunc.GetFormatedRabatt(sData[4]);
                }
                if (int.Parse(sData[5].Trim()) > 0)
                {
                    btnRab5.Enabled = true;
                    btnRab5.Text = clsHelpFunc.GetFormatedRabatt(sData[5]);
                }
                if (int.Parse(sData[6].Trim()) > 0)
                {
                    btnRab6.Enabled = true;
                    btnRab6.Text = clsHelpFunc.GetFormatedRabatt(sData[6]);
                }
                if (int.Parse(sData[7].Trim()) > 0)
                {
                    btnRab7.Enabled = true;
                    btnRab7.Text = clsHelpFunc.GetFormatedRabatt(sData[7]);
                }
                if (int.Parse(sData[8].Trim()) > 0)
                {
                    btnRab8.Enabled = true;
                    btnRab8.Text = clsHelpFunc.GetFormatedRabatt(sData[8]);
                }
                if (int.Parse(sData[9].Trim()) > 0)
                {
                    btnRab9.Enabled = true;
                    btnRab9.Text = clsHelpFunc.GetFormatedRabatt(sData[9]);
                }
                if (int.Parse(sData[10].Trim()) > 0)
                {
                    btnRab10.Enabled = true;
                    btnRab10.Text = clsHelpFunc.GetFormatedRabatt(sData[10]);
                }
                
                // The box restarts at "0" on every showing, so an earlier entry does not carry
                // over.
                this.txtRabatt.Text = "0";
                this.txtRabatt.SetFocus();
            }
            catch(Exception ex)
            {
                // Any failure while reading Daten2 shows the message, writes "C" as cancel does
                // and hides the form.
                MessageBox.Show(_device, "Ein Fehler ist aufgetreten! Formular wird geschlossen! " + ex.Message);
                OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
                Hide();
            }
        }

        protected override string GetResourceFormName()
        {
            return "frmRabatt";

        }
    }
}
