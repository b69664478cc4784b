/*
 * Single-entry dialog that runs in one of three modes chosen by the constructor: plain table
 * number, receipt number (isRefnrCC) or chip top-up (isChipAufwerten with OrdermanDaten). OnLoad
 * sets the title and button visibility for the mode and wires PostbackComplete. That handler
 * applies CheckSchweiz to txtEingabe, validates it for the mode and writes the result with
 * OrdermanFilePCOM.WriteOrdermanFile for the workstation string. A valid entry or an exception
 * ends in Destroy, while an invalid one shows a message and keeps the dialog open. Only the plain
 * table mode shows and wires a cancel button.
 */
using System;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;

namespace KassePelrivexOrdermanSol.HermesForms
{
    internal class frmTischUmbuchen : Form
    {
        private string _ws;
        private string _eingabe;
        private IHermesDevice _device;
        private OrdermanDaten _daten;

        private Textbox txtEingabe;
        private Keyboard keyboard;
        private Label Label115;
        private Button btnOk;
        private Button btnCancel;
        private Label lblChipwert;

        /// <summary>
        /// Guard so one postback produces one result; it is cleared on Shown, in OnLoad, and on the
        /// rejection paths that return early.
        /// </summary>
        private bool _isInAction = false;
        private bool _isRefnrCC = false;
        private bool _isChipAufwerten = false;

        #region Konstruktor
        /// <summary>
        /// Plain table mode, with neither mode flag set.
        /// </summary>
        public frmTischUmbuchen(IHermesDevice device, string ws)
            : base(device)
        {
            _ws = ws;
            _device = device;

            Shown += this.frmTischUmbuchen_Shown;
        }
        #endregion

        #region Konstruktor
        public frmTischUmbuchen(IHermesDevice device, string ws, bool isRefnrCC)
            : base(device)
        {
            this.Shown += this.frmTischUmbuchen_Shown;

            _ws = ws;
            _device = device;
            _isRefnrCC = isRefnrCC;
        }
        #endregion

        #region Konstruktor
        /// <summary>
        /// Chip top-up mode; daten supplies Daten2, the current value shown on lblChipwert.
        /// </summary>
        public frmTischUmbuchen(IHermesDevice device, string ws, bool isChipAufwerten, OrdermanDaten daten)
            : base(device)
        {
            this.Shown += this.frmTischUmbuchen_Shown;

            _ws = ws;
            _device = device;
            _isChipAufwerten = isChipAufwerten;
            _daten = daten;
        }
        #endregion

        private void frmTischUmbuchen_Shown(object sender, EventArgs e)
        {
            _isInAction = false;
        }

        protected override void OnLoad()
        {
            // Chip mode is checked first, so it takes precedence if _isRefnrCC is also set; the
            // return skips the other branches.
            if (_isChipAufwerten)
            {
                _isInAction = false;
                this.PostbackComplete += new EventHandler(frmTischUmbuchen_PostbackComplete);
                this.lblChipwert.Text = "Wert: " + clsHelpFunc.ConvDoubleToString2(_daten.Daten2);
                this.txtEingabe.Text = "0";
                this.txtEingabe.SetFocus();
                this.btnCancel.Visible = false;
                this.Label115.Text = "Chip aufwerten";
                return;
            }

            // Receipt-number mode hides cancel, so the dialog can only be left with a valid number
            // or through the exception path.
            if (_isRefnrCC)
            {
                _isInAction = false;
                this.PostbackComplete += new EventHandler(frmTischUmbuchen_PostbackComplete);
                this.txtEingabe.Text = "0";
                this.txtEingabe.SetFocus();
                this.btnCancel.Visible = false;
                this.Label115.Text = "Belegnummer eingeben";
            }
            else
            {
                this.btnCancel.Visible = true;
                // Cancel is wired only here, the only mode in which it is visible.
                this.btnCancel.Click += new EventHandler(btnCancel_Click);
                this.PostbackComplete += new EventHandler(frmTischUmbuchen_PostbackComplete);
                this.txtEingabe.SetFocus();
                this.txtEingabe.Text = "0";
                _isInAction = false;
            }
        }

        /// <summary>
        /// Reports cancellation (C) and destroys the dialog.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
            this.Destroy();
        }

        private void frmTischUmbuchen_PostbackComplete(object sender, EventArgs e)
        {
            // Guards against a second evaluation; each rejection path below clears it again so
            // that the corrected entry is evaluated.
            if (_isInAction) return;
            _isInAction = true;

            // CheckSchweiz is applied once, for all three modes, before any parsing.
            _eingabe = clsHelpFunc.CheckSchweiz(txtEingabe.Text);

            if (_isChipAufwerten)
            {
                double chipamnt = 0;

                try
                {
                    // Any text double.TryParse accepts is converted by
                    // ConvStringToDoubleStringChipValue9 and sent as an OK record; otherwise the
                    // box resets to "0" and the dialog stays open.
                    if (double.TryParse(_eingabe, out chipamnt))
                    {
                        String chipvalue = clsHelpFunc.ConvStringToDoubleStringChipValue9(_eingabe);
                        OrdermanFilePCOM.WriteOrdermanFile("OK", chipvalue, _ws);
                        this.Destroy();
                    }
                    else
                    {
                        MessageBox.Show(_device, "Sie müssen einen korrekten Wert eingeben!");
                        this.txtEingabe.Text = "0";
                        this.txtEingabe.SetFocus();
                        _isInAction = false;
                        return;

                    }
                }
                catch (Exception ex)
                {
                    clsVariablen._logger.ErrorException("frmTischUmbuchen-PostBack", ex);
                    OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
                    this.Destroy();
                }
            }
            else
            {
                if (_isRefnrCC)
                {
                    int cart;

                    try
                    {
                        // The receipt number must fit an int; it is sent as an OK record in the
                        // 12-character form from ConvStringToString12Stellen.
                        if (int.TryParse(_eingabe, out cart))
                        {
                            String retvalue = clsHelpFunc.ConvStringToString12Stellen(_eingabe);
                            OrdermanFilePCOM.WriteOrdermanFile("OK", retvalue, _ws);
                            this.Destroy();
                        }
                        else
                        {
                            MessageBox.Show(_device, "Sie müssen eine korrekte Belegnummer eingeben!");
                            this.txtEingabe.Text = "0";
                            this.txtEingabe.SetFocus();
                            _isInAction = false;
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        clsVariablen._logger.ErrorException("frmTischUmbuchen-PostBack", ex);
                        OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
                        this.Destroy();
                    }

                }
                else
                {
                    decimal tischdz = 0;

                    try
                    {
                        // Table mode writes the 16-character table string as the only payload,
                        // with no OK key. On a non-numeric entry only the message is shown, and
                        // the typed text stays in the box for correction.
                        if (decimal.TryParse(_eingabe, out tischdz))
                        {
                            _eingabe = clsHelpFunc.CheckSchweiz(_eingabe);
                            String retvalue = clsHelpFunc.ConvStringToString16Stellen(_eingabe);
                            OrdermanFilePCOM.WriteOrdermanFile(retvalue, _ws);
                            this.Destroy();
                        }
                        else
                        {
                            MessageBox.Show(_device, "Sie müssen eine korrekte Tischnummer eingeben!");
                            _isInAction = false;
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures are logged and reported as a cancel, as in the other modes.
                        clsVariablen._logger.ErrorException("frmTischUmbuchen-PostBack", ex);
                        OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
                        this.Destroy();
                    }
                }
            }
        }

        protected override string GetResourceFormName()
        {
            return "frmTischUmbuchen";
        }
    }
}
