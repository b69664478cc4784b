/*
 * A popup message box for an Orderman handheld, plus a small data holder for item tags. The form
 * takes its text and mode from an OrdermanDaten object. OnLoad puts the title on Label64, sets the
 * button captions for the mode, and spreads Daten2 over up to eight message labels. A button
 * press, or MessageCallBack, writes a one- or two-letter answer through OrdermanFilePCOM, tagged
 * with _ws, and then destroys the form. SetTextOnMessageBox clears the labels and runs OnLoad
 * again, so the text can change while the form stays open.
 */
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;
using System;
using System.Windows.Forms;

namespace KassePelrivexOrdermanSol.HermesForms
{  
    internal class frmShowMessageBox2 : PopupForm
    {
        /// <summary>
        /// Passed with every answer written by OrdermanFilePCOM, and included in the error log line
        /// written by OnLoad.
        /// </summary>
        private string _ws = null;

        private OrdermanDaten _omdaten = null;

        /// <summary>
        /// Stops a second answer once the first press or callback has started. OnLoad sets it back
        /// to false.
        /// </summary>
        private bool _isInAction = false;

        /// <summary>
        /// False on the first load and true after SetTextOnMessageBox. When it is true, OnLoad
        /// skips the title, the captions and the handler wiring.
        /// </summary>
        private bool _isDivBox = false;

        private IHermesDevice _device = null;

        private const string crlf = "\r\n";

        #region WindowsFormsDesigner

        private ORDERMAN.OmanDRV.Hermes.Forms.Panel Panel593;

        private ORDERMAN.OmanDRV.Hermes.Forms.Label Label64;

        private ORDERMAN.OmanDRV.Hermes.Forms.Label lblMessage;

        private ORDERMAN.OmanDRV.Hermes.Forms.Button btnCancel;

        private ORDERMAN.OmanDRV.Hermes.Forms.Button btnOk;

        private ORDERMAN.OmanDRV.Hermes.Forms.Label lblMessage2;

        private ORDERMAN.OmanDRV.Hermes.Forms.Label lblMessage3;

        private ORDERMAN.OmanDRV.Hermes.Forms.Label lblMessage4;

        private ORDERMAN.OmanDRV.Hermes.Forms.Label lblMessage5;

        private ORDERMAN.OmanDRV.Hermes.Forms.Label lblMessage6;

        private ORDERMAN.OmanDRV.Hermes.Forms.Label lblMessage7;

        private ORDERMAN.OmanDRV.Hermes.Forms.Label lblMessage8;

        /// <summary>
        /// Only stores its arguments. Labels and buttons are filled in later by OnLoad.
        /// </summary>
        public frmShowMessageBox2(IHermesDevice device, string ws, OrdermanDaten omdaten)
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

        /// <summary>
        /// Each run resets the answer guard, so a reloaded box accepts a new press.
        /// </summary>
        protected override void OnLoad()
        {
            _isInAction = false;

            try
            {
                // The Click handlers are added only on this path. If a reload added them again,
                // each press would run the handler more than once.
                if (!_isDivBox)
                {
                    Label64.Text = _omdaten.MSGBoxDaten;
                    this.btnOk.Click += new EventHandler(btnOk_Click);
                    this.btnCancel.Click += new EventHandler(btnCancel_Click);
                    // Mode 12 gives retry/cancel and mode 3 gives yes/no. Mode 4 shows only OK,
                    // mode 1 hides both buttons, and mode 2 keeps the captions from the form
                    // resource.
                    switch (_omdaten.MsgBoxMode)
                    {
                        case 12:
                            btnOk.Text = "WIEDERHOLEN";
                            btnCancel.Text = "ABBRECHEN";
                            break;
                        case 4:
                            btnOk.Text = "OK";
                            btnCancel.Visible = false;
                            break;
                        case 3:
                            btnOk.Text = "JA";
                            btnCancel.Text = "NEIN";
                            break;
                        case 1:
                            btnOk.Visible = false;
                            btnCancel.Visible = false;
                            break;
                        case 2:
                            break;

                    }
                }

                // In voucher mode, Daten2 is split on '|' into at least five parts, one for each
                // of the first five labels. With fewer parts, the indexing throws, and the catch
                // below logs it. The flag is then cleared, so the next load wraps words instead.
                if (_omdaten.ShowGutscheinDaten)
                {

                    string[] gutscheindaten = _omdaten.Daten2.Split('|');
                    lblMessage.Text = gutscheindaten[0].Trim();
                    lblMessage2.Text = gutscheindaten[1].Trim();
                    lblMessage3.Text = gutscheindaten[2].Trim();
                    lblMessage4.Text = gutscheindaten[3].Trim();
                    lblMessage5.Text = gutscheindaten[4].Trim();
                    _omdaten.ShowGutscheinDaten = false;

                }
                else
                {
                    // Starts at 1, so the third word that is appended closes a line. After each
                    // closed line the counter drops to 0 and is raised at once to 1.
                    int anzahlWörter = 1;

                    string[] wörter = _omdaten.Daten2.Split(' ');

                    string allmsgstring = string.Empty;

                    int zeile = 0;

                    // Text of 35 characters or less goes onto the first label as it is. Longer
                    // text is wrapped at three words per line. For example, "a b c d e f g" with
                    // filler gives lines "a b c ", "d e f ", and then "g " as the remainder.
                    if (_omdaten.Daten2.Length > 35)
                    {

                        foreach (string itemword in wörter)
                        {
                            // Empty parts come from repeated spaces. They are skipped without
                            // being counted as words.
                            if (string.IsNullOrEmpty(itemword))
                            {
                                continue;
                            }
                            allmsgstring = allmsgstring + itemword + " ";
                            if (anzahlWörter == 3)
                            {
                                zeile++;
                                anzahlWörter = 0;
                                // Lines past the eighth match no case, so their text is dropped.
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
                        // Writes the words left after the last full line to the next label. If the
                        // word count is a multiple of three, that label gets an empty string.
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
            }
            catch (Exception ex)
            {
                // Any exception is only logged, so the form still opens with whatever labels were
                // already set.
                WriteLog.WriteLogFile("Error: frmMessageBox" + _ws + " " + ex.Message);
            }
        }
    
        /// <summary>
        /// All eight labels are cleared, so no line of the previous message stays under the new one.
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
            // Set before OnLoad is called, so the reload only refills the labels and does not wire
            // the button handlers a second time.
            _isDivBox = true;
            this.OnLoad();
        }

        /// <summary>
        /// Writes "C" for mode 12, "N" for mode 3 and "OK" for mode 4. In any other mode nothing is
        /// written, but the form is still destroyed.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            if (_isInAction) return;
            _isInAction = true;
            if (_omdaten.MsgBoxMode == 12)
            {
                OrdermanFilePCOM.WriteOrdermanFile("C", _ws); //abbrechen
            }
            if (_omdaten.MsgBoxMode == 3)
            {
                OrdermanFilePCOM.WriteOrdermanFile("N", _ws); //nein
            }
            if (_omdaten.MsgBoxMode == 4)
            {
                OrdermanFilePCOM.WriteOrdermanFile("OK", _ws);
            }
            this.Destroy();
        }

        /// <summary>
        /// In mode 4 the OK button writes "OK", as MessageCallBack does for an Ok result.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            // In modes 12 and 3 the OK button writes "R" or "Y". In modes 1 and 2 nothing is
            // written before the form closes.
            if (_isInAction) return;
            _isInAction = true;
            if (_omdaten.MsgBoxMode == 12)
            {
                OrdermanFilePCOM.WriteOrdermanFile("R", _ws); //wiederholen
            }
            if (_omdaten.MsgBoxMode == 3)
            {
                OrdermanFilePCOM.WriteOrdermanFile("Y", _ws); //Yes
            }
            if (_omdaten.MsgBoxMode == 4)
            {
                OrdermanFilePCOM.WriteOrdermanFile("OK", _ws);
            }
            this.Destroy();
        }

        /// <summary>
        /// Maps a MessageBoxCloseReason to the same answer letters the buttons use. An Ok reason
        /// writes "R" in mode 12 and "OK" in every other mode, including mode 3. It shares the
        /// _isInAction guard with the buttons, so only the first answer is written.
        /// </summary>
        private void MessageCallBack(MessageBoxCloseReason reason, Object sender)
        {
            if (_isInAction) return;
            _isInAction = true;
            if (reason == MessageBoxCloseReason.Ok)
            {
                if (_omdaten.MsgBoxMode == 12)
                {
                    OrdermanFilePCOM.WriteOrdermanFile("R", _ws); //wiederholen
                }
                else
                {
                    OrdermanFilePCOM.WriteOrdermanFile("OK", _ws);
                }

            }
            if (reason == MessageBoxCloseReason.Cancel)
            {
                OrdermanFilePCOM.WriteOrdermanFile("C", _ws); //abbrechen
            }
            if (reason == MessageBoxCloseReason.No)
            {
                OrdermanFilePCOM.WriteOrdermanFile("N", _ws); //nein
            }
            if (reason == MessageBoxCloseReason.Yes)
            {
                OrdermanFilePCOM.WriteOrdermanFile("Y", _ws); //ja
            }

            this.Destroy();
        }

        /// <summary>
        /// Returns the class name as the form's resource name.
        /// </summary>
        protected override string GetResourceFormName()
        {
            return "frmShowMessageBox2";
        }

        #endregion
    }

    /// <summary>
    /// Holds the values kept for one item entry: position, sorter, item kind, the position of the
    /// main item, a split flag and a price string.
    /// </summary>
    internal class ItemTagObj
    {
        private string _pos;
        public string Pos
        {
            get { return _pos; }
            set { _pos = value; }
        }

        private string _sorter;
        public string Sorter
        {
            get { return _sorter; }
            set { _sorter = value; }
        }
      
        private int _artikelArt = 0;
        public int ArtikelArt
        {
            get { return _artikelArt; }
            set { _artikelArt = value; }
        }

        private bool _allowSplittBeilage = false;
        public bool AllowSplittBeilage
        {
            get { return _allowSplittBeilage; }
            set { _allowSplittBeilage = value; }
        }

        private string _posHauptartikel = string.Empty;
        public string PosHauptartikel
        {
            get { return _posHauptartikel; }
            set { _posHauptartikel = value; }
        }

        /// <summary>
        /// The "00000" default and the other initial values are overwritten by the only constructor
        /// shown, which sets every field except AllowSplittBeilage.
        /// </summary>
        private string _preis = "00000";
        public string Preis
        {
            get { return _preis; }
            set { _preis = value; }
        }

        public ItemTagObj(string pos, string sorter, int art, string poshaupt, string preis)
        {
            _pos = pos;
            _sorter = sorter;
            _artikelArt = art;
            _posHauptartikel = poshaupt;
            _preis = preis;
        }
    }
}
