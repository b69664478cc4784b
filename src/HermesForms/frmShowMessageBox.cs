/*
 * Message box form that shows a title from MSGBoxDaten and a body from Daten2, and answers a press
 * of one of its two buttons with a short reply through OrdermanFilePCOM. MsgBoxMode picks the
 * button texts and the replies: 12 is retry/cancel, 3 yes/no, 4 OK only, and 1 shows no buttons.
 * OnLoad sets up buttons and text. SetTextOnMessageBox clears the eight body labels and reruns
 * OnLoad with _isDivBox set, so only the body is redrawn. Each handler, guarded by _isInAction,
 * writes at most one reply and then destroys the form.
 */
using System;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;

namespace KassePelrivexOrdermanSol.HermesForms
{
    /// <summary>
    /// frmShowMessageBox is a message box <see cref="Form"/>.
    /// </summary>
    class frmShowMessageBox : Form
    {
        private string _ws;
        /// <summary>
        /// Guards against a second reply from a repeated press or callback; only OnLoad clears it.
        /// </summary>
        private bool _isInAction = false;
        private OrdermanDaten _omdaten;
        private IHermesDevice _device;
        private const string crlf = "\r\n";
        /// <summary>
        /// Once SetTextOnMessageBox has set it, OnLoad leaves the title, button texts and click
        /// handlers alone, so the handlers are not attached a second time.
        /// </summary>
        private bool _isDivBox = false;

        private Label Label64;
        private Label lblMessage;
        private Button btnCancel;
        private Button btnOk;
        private Label lblMessage2;
        private Label lblMessage3;
        private Label lblMessage4;
        private Label lblMessage5;
        private Label lblMessage6;
        private Label lblMessage7;
        private Label lblMessage8;

        /// <summary>
        /// Initializes an instance of the frmShowMessageBox <see cref="Form"/>.
        /// </summary>
        /// <param name="device">The device associated with this <see cref="Form"/>.</param>
        public frmShowMessageBox(IHermesDevice device, string ws, OrdermanDaten omdaten)
            : base(device)
        {
            try
            {
                _ws = ws;
                _omdaten = omdaten;
                _device = device;
                _isDivBox = false;
            }
            catch (Exception ex)
            {
            }
        }

        protected override void OnLoad()
        {
            // Every load, including the rerun from SetTextOnMessageBox, lets the buttons reply
            // again.
            _isInAction = false;

            try
            {
                if (_isDivBox == false)
                {
                    Label64.Text = _omdaten.MSGBoxDaten;
                    btnOk.Click += new System.EventHandler(this.btnOk_Click);
                    btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
                    // Modes without a case, such as 2, keep the button texts and visibility the
                    // form resource gives them.
                    switch (_omdaten.MsgBoxMode)
                    {
                        case 12:
                            btnOk.Text = "WIEDERHOLEN";
                            btnCancel.Text = "ABBRECHEN";
                            break;
                        case 4: //OK
                            btnOk.Text = "OK";
                            btnCancel.Visible = false;
                            break;
                        case 3: //yes/no
                            btnOk.Text = "JA";
                            btnCancel.Text = "NEIN";
                            break;
                        // Mode 1 hides both buttons, so no button press can send a reply.
                        case 1:
                            btnOk.Visible = false;
                            btnCancel.Visible = false;
                            break;
                        case 2:
                            break;
                    }
                }

                // Voucher data: Daten2 must hold at least five '|'-separated fields, each trimmed
                // onto its own label; with fewer fields the index error is caught and logged. The
                // flag is cleared so the next load wraps Daten2 as normal text.
                if (_omdaten.ShowGutscheinDaten)
                {
                    string[] gutscheindaten = _omdaten.Daten2.Split('|');
                    lblMessage.Text = gutscheindaten[0].Trim();
                    lblMessage2.Text = gutscheindaten[1].Trim();
                    lblMessage3.Text = gutscheindaten[2].Trim();
                    lblMessage4.Text = gutscheindaten[3].Trim();
                    lblMessage5.Text = gutscheindaten[4].Trim();
                    _omdaten.ShowGutscheinDaten = false;
                    return;
                }

                int anzahlWörter = 1;
                string[] wörter = _omdaten.Daten2.Split(' ');

                string allmsgstring = string.Empty;

                int zeile = 0;

                if (_omdaten.Daten2.Length > 35)
                {
                    foreach (string itemword in wörter)
                    {
                        if (string.IsNullOrEmpty(itemword))
                        {
                            continue;
                        }

                        allmsgstring += itemword + " ";

                        if (anzahlWörter == 3)
                        {
                            zeile++;

                            anzahlWörter = 0;
                            switch (zeile)
                            {
                                case 1:
                                    lblMessage.Text = allmsgstring;
                                    break;
                                case 2:
                                    lblMessage2.Text = allmsgstring;
                                    break;
                                case 3:
                                    lblMessage3.Text = allmsgstring;
                                    break;
                                case 4:
                                    lblMessage4.Text = allmsgstring;
                                    break;
                                case 5:
                                    lblMessage5.Text = allmsgstring;
                                    break;
                                case 6:
                                    lblMessage6.Text = allmsgstring;
                                    break;
                                case 7:
                                    lblMessage7.Text = allmsgstring;
                                    break;
                                case 8:
                                    lblMessage8.Text = allmsgstring;
                                    break;
                            }
                            allmsgstring = string.Empty;
                        }
                        anzahlWörter++;
                    }
                    // When the word count is a multiple of three, the remainder is empty and the
                    // next label is set to an empty string.
                    zeile++;
                    switch (zeile)
                    {
                        case 1:
                            lblMessage.Text = allmsgstring;
                            break;
                        case 2:
                            lblMessage2.Text = allmsgstring;
                            break;
                        case 3:
                            lblMessage3.Text = allmsgstring;
                            break;
                        case 4:
                            lblMessage4.Text = allmsgstring;
                            break;
                        case 5:
                            lblMessage5.Text = allmsgstring;
                            break;
                        case 6:
                            lblMessage6.Text = allmsgstring;
                            break;
                        case 7:
                            lblMessage7.Text = allmsgstring;
                            break;
                        case 8:
                            lblMessage8.Text = allmsgstring;
                            break;
                    }

                }
                else
                {
                    lblMessage.Text = _omdaten.Daten2;
                }

            }
            catch (Exception e)
            {
                WriteLog.WriteLogFile("Error: frmMessageBox" + _ws + " " + e.Message);
            }
        }

        /// <summary>
        /// Clearing all eight labels first keeps lines from an earlier, longer text from staying
        /// visible.
        /// </summary>
        public void SetTextOnMessageBox()
        {
            lblMessage.Text = string.Empty;
            lblMessage2.Text = string.Empty;
            lblMessage3.Text = string.Empty;
            lblMessage4.Text = string.Empty;
            lblMessage5.Text = string.Empty;
            lblMessage6.Text = string.Empty;
            lblMessage7.Text = string.Empty;
            lblMessage8.Text = string.Empty;
            _isDivBox = true;
            OnLoad();
        }

        /// <summary>
        /// Cancel replies "C" in mode 12, "N" in mode 3 and "OK" in mode 4. In other modes nothing
        /// is written, but the form is still destroyed.
        /// </summary>
        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            if (_isInAction) return;
            _isInAction = true;

            if (_omdaten.MsgBoxMode == 12) //retry cancel
            {
                OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
            }
            if (_omdaten.MsgBoxMode == 3)  //yes/no
            {
                OrdermanFilePCOM.WriteOrdermanFile("N", _ws);
            }
            if (_omdaten.MsgBoxMode == 4)  //Ok
            {
                OrdermanFilePCOM.WriteOrdermanFile("OK", _ws);
            }
            this.Destroy();
        }

        private void btnOk_Click(object sender, System.EventArgs e)
        {
            if (_isInAction) return;
            _isInAction = true;

            // Retry replies "R", yes replies "Y" and OK replies "OK". As with cancel, the form is
            // destroyed after any press.
            if (_omdaten.MsgBoxMode == 12)
            {
                OrdermanFilePCOM.WriteOrdermanFile("R", _ws);
            }
            if (_omdaten.MsgBoxMode == 3)
            {
                OrdermanFilePCOM.WriteOrdermanFile("Y", _ws);
            }
            if (_omdaten.MsgBoxMode == 4)
            {
                OrdermanFilePCOM.WriteOrdermanFile("OK", _ws);
            }
            this.Destroy();

        }

        /// <summary>
        /// Maps a MessageBoxCloseReason to the same replies as the buttons: Ok sends "R" in mode 12
        /// and "OK" otherwise, Cancel sends "C", No "N" and Yes "Y", and any other reason sends
        /// nothing. The guard is shared with the buttons, so within one load only the first of a
        /// button press and this callback replies.
        /// </summary>
        private void MessageCallBack(MessageBoxCloseReason reason, object sender)
        {
            if (_isInAction) return;
            _isInAction = true;

            if (reason == MessageBoxCloseReason.Ok)
            {
                if (_omdaten.MsgBoxMode == 12)
                {
                    OrdermanFilePCOM.WriteOrdermanFile("R", _ws);
                }
                else
                {
                    OrdermanFilePCOM.WriteOrdermanFile("OK", _ws);
                }
            }
            if (reason == MessageBoxCloseReason.Cancel)
            {
                OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
            }
            if (reason == MessageBoxCloseReason.No)
            {
                OrdermanFilePCOM.WriteOrdermanFile("N", _ws);
            }
            if (reason == MessageBoxCloseReason.Yes)
            {
                OrdermanFilePCOM.WriteOrdermanFile("Y", _ws);
            }
            this.Destroy();
        }

        protected override string GetResourceFormName()
        {
            return "frmShowMessageBox";
        }

    }
}
