/*
 * One numeric entry form asks for a billing carrier number, a guest count or a voucher count,
 * chosen from _omdaten.Daten; OnShown recomputes the mode, enables only the numeric keyboard
 * layer, rewires the button handlers and calls RefreshWindow to set label, prefill and length.
 * frmRetr_PostbackComplete handles each postback, including those that Cancel and btnRetrZi start
 * with DoPostback: it checks the entry, writes one message through WriteOrdermanFile with _ws and
 * destroys the form, or resets the entry and stays open on bad input. In carrier mode the chip
 * button can start an NFC or order card read instead, whose result handlers write a CHIP message
 * and destroy the form. OnDestroying detaches those result handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;

using ORDERMAN.OmanDRV.Hermes.Forms;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Data;
using ORDERMAN.OmanDRV.Hermes.DeviceService;
using ORDERMAN.OmanDRV.Hermes.Ordercard;
using ORDERMAN.OmanDRV.Hermes.Pos;
using ORDERMAN.OmanDRV.Hermes.TransponderReader;
using ORDERMAN.OmanDRV.Hermes.TransponderReader.Status;



namespace KassePelrivexOrdermanSol.HermesForms
{
    class frmRetr : Form
    {
        private string _ws;
        private OrdermanDaten _omdaten;
        private bool _isInAction = false;
        /// <summary>
        /// Prefill for carrier mode from the second field of Daten2; if it contains "+", its first
        /// character is removed, e.g. "+123" becomes "123".
        /// </summary>
        private string _sretr = String.Empty;
        private bool _isGutscheine = false;
        private bool _isGaeste = false;
        /// <summary>
        /// True in carrier mode, i.e. when Daten is neither "GUTSCHEIN" nor "GAESTE".
        /// </summary>
        private bool _retr;
        /// <summary>
        /// Set by Cancel so the next postback sends C instead of the entry.
        /// </summary>
        private bool _cancel;
        /// <summary>
        /// Set by btnRetrZi so the entry is sent with a "BUDISP|" prefix; cleared in OnShown and on
        /// rejected input.
        /// </summary>
        private bool _SendRetrBudisp;
        private IHermesDevice _device;
        private bool isOrderCardOnDevice = false;
        /// <summary>
        /// Set after a non-OK order card result is handled; while set, later results are ignored.
        /// </summary>
        private bool isCanceld = false;
        private INFC nfc = null;
        /// <summary>
        /// Set on the first successful NFC read so a repeated finished event does nothing.
        /// </summary>
        private bool nfcread = false;
        /// <summary>
        /// Passed to ReadUID cast to byte, so values above 255 wrap.
        /// </summary>
        internal int Timeout = 15;

        private Keyboard Keyboard202;
        private Label Label199;
        private Textbox txtEingabe;
        private Button btnChip;
        private Button btnCancel;
        private Button btnOK;
        private Label Label139;
        private Button btnRetrZi;
        
        public frmRetr(IHermesDevice device)
            : base(device)
        {
        }

        /// <summary>
        /// Null when the device does not implement ISol; the chip logic dereferences it without a
        /// check.
        /// </summary>
        private ISol Sol
        {
            get { return _device as ISol; }
        }

        /// <summary>
        /// Konstruktor für frmRetr
        /// </summary>
        /// <param name="device"></param>
        /// <param name="ws"></param>
        /// <param name="omdaten"></param>
        /// <param name="retr"></param>
        public frmRetr(IHermesDevice device, string ws, OrdermanDaten omdaten, bool retr)
            : base(device)
        {
            _ws = ws;
            _omdaten = omdaten;
            _retr = retr;
            _device = device;
            // The retr argument only survives when Daten is "GUTSCHEIN" or "GAESTE"; OnShown sets
            // all three flags again anyway.
            if (omdaten.Daten == "GUTSCHEIN")
            {
                _isGutscheine = true;
            }
            else if (omdaten.Daten == "GAESTE")
            {
                _isGaeste = true;
            }
            else
                _retr = true;
            
        }
        protected override void OnLoad()
        {
            btnOK.Click +=new EventHandler(btnOK_Click);
            // PostbackComplete carries the submit logic; the OK click handler itself does nothing.
            PostbackComplete += new EventHandler(frmRetr_PostbackComplete);
        }
        private void btnRetrZi_Click(object sender, EventArgs e)
        {
            // Read by frmRetr_PostbackComplete to add the "BUDISP|" prefix to the carrier entry.
            _SendRetrBudisp = true;
            DoPostback();
        }
        void nfc_NFCReadUIDFinished(object sender, NFCReadUIDFinishedEventArgs e)
        {
            // btnChip_Click disabled the form; it is enabled again before any result is checked.
            Enabled = true;
            _isInAction = false;
            if (isCanceld)
            {
                isCanceld = true;
            }
            else
            {
                string tn = string.Empty;
                bool hasError = true;
                string m = "|";

                if (nfcread) return;

                switch (e.Result)
                {
                    case ReadNFCResult.Cancelled: tn = "NFC Read cancelled!";break;
                    case ReadNFCResult.ErrorIOException: tn = "NFC Read Io Error!"; break;
                    case ReadNFCResult.ErrorSetupActive: tn = "Setup NFC test active!"; break;
                    case ReadNFCResult.Failed: tn = "NFC read timed out!"; break;
                    case ReadNFCResult.Success:

                        hasError = false;
                        nfcread = true;

                        string tag = string.Empty;
                        string serialNo = string.Empty;

                        // Only the first tag is used: the loop either returns or breaks on it.
                        foreach (NFCTag t in e.Tags)
                        {
                            long trParsed = 0;
                            try
                            {
                                Hex hx = new Hex(t.UID);
                                serialNo = hx.ToStringNFC();
                                trParsed = long.Parse(hx.ToStringNFC(), System.Globalization.NumberStyles.HexNumber);
                            }
                            catch (Exception)
                            {
                                // Too long for a long: not convertible as a number; the hex text
                                // can still be sent.
                                trParsed = _omdaten.ReadNumericNFC ? -1 : 0;
                            }

                            // A value that is not convertible (negative from a 16-digit UID with
                            // the top bit set) ends the read as a failed one: the form stays
                            // usable and the chip button can start a new read.
                            if (trParsed < 0)
                            {
                                nfcread = false;
                                return;
                            }

                            // Stops the running read once a usable UID is found.
                            nfc.CancelReadUID();

                            if(_omdaten.ReadNumericNFC)
                                tag = "CHIP |" + trParsed.ToString().PadRight(18) + m;
                            else
                                tag = "CHIP  |" + serialNo.PadRight(18) + m;

                            break;
                        }
                        OrdermanFilePCOM.WriteOrdermanFile(tag, _ws);
                        this.Destroy();
                        break;
                    default: tn = "Unknown error!\n(Check if you use a proper version of the OmanDrv.)";break;
                }
                // Error results show their text; the form stays open and usable for a new read.
                if (hasError)
                {
                    Enabled = true;
                    MessageBox.Show(_device, tn);
                }
            }
        }
        void OrderCard_ResultReceived(object sender, ResultEventArgs e)
        {
            if (isCanceld)
            {
                isCanceld = true;
            }
            else
            {
                string m = "|";
                if (e.Result == ResultEventArgs.ReadOrdercardResult.DataOk)
                {
                    // A DataOk result sends C with no chip number.
                    OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
                    this.Destroy();
                }
                else
                {
                    isCanceld = true;

                    Hex hexValue = new Hex(e.TransponderId);
                    // Any other result sends the transponder ID turned from hex into decimal, e.g.
                    // hex "FF" gives "CHIP  |255" padded to 18 and closed with "|".
                    long tl = long.Parse(hexValue.ToString(), System.Globalization.NumberStyles.HexNumber);
                    string p = "CHIP  |" + tl.ToString().PadRight(18) + m;
                    OrdermanFilePCOM.WriteOrdermanFile(p, _ws);
                    this.Destroy();
                }

            }
        }
        /// <summary>
        /// weiter Events entsorgen
        /// </summary>
        protected override void OnDestroying()
        {
            // Der OrderCard Kram muss weg! Sonst kann es beim Schliessen zum Absturz kommen..
            if (_omdaten.ShowOrderCardButton && _retr && (Sol.IsNFCReaderAvailable || Sol.OrderCard != null))
            {
                if (Sol.OrderCard != null)
                {
                    Sol.OrderCard.ResultReceived -= OrderCard_ResultReceived;

                    if (Sol.IsNFCReaderAvailable && !clsVariablen.useOrdercard)
                    {
                        nfc.ReadUIDFinished -= new NFCReadUIDFinishedEventHandler(nfc_NFCReadUIDFinished);
                    }
                }
            }
            base.OnDestroying();
        }
        /// <summary>
        /// Widgets initialisieren
        /// </summary>
        protected override void OnShown()
        {
            // The mode is worked out again on every show, since the caller may hand in new data
            // before reshowing.
            _retr = false;
            _isGutscheine = false;
            _isGaeste = false;
            if (_omdaten.Daten == "GUTSCHEIN")
            {
                _isGutscheine = true;
            }
            else if (_omdaten.Daten == "GAESTE")
            {
                _isGaeste = true;
            }
          
            else
                _retr = true;

            // Only the layer named "numeric" stays enabled; every other keyboard layer is switched
            // off.
            foreach (KeyboardLayer kl in Keyboard202.Layers)
            {
                if (kl.Name == "numeric")
                {
                    kl.Enabled = true;
                }
                else kl.Enabled = false;
            }
            _SendRetrBudisp = false;
            // A reshown form takes off the handlers of the last show before this show attaches
            // the ones its mode needs, so one press or result runs each handler once.
            btnChip.Click -= new EventHandler(btnChip_Click);
            btnCancel.Click -= new EventHandler(btnCancel_Click);
            btnRetrZi.Click -= new EventHandler(btnRetrZi_Click);

            // The chip button appears only in carrier mode, with ShowOrderCardButton set and an
            // NFC reader or order card present.
            if (_omdaten.ShowOrderCardButton && _retr && (Sol.IsNFCReaderAvailable || Sol.OrderCard != null))
            {
                if (Sol.OrderCard != null)
                {
                    _isInAction = false;
                    isCanceld = false;
                    isOrderCardOnDevice = true;
                    Sol.OrderCard.ResultReceived -= OrderCard_ResultReceived;
                    // Removing before adding keeps the handler attached once however often the
                    // form is shown.
                    Sol.OrderCard.ResultReceived += OrderCard_ResultReceived;

                    // The NFC reader is used in preference to the order card unless
                    // clsVariablen.useOrdercard is set.
                    if (Sol.IsNFCReaderAvailable && !clsVariablen.useOrdercard){

                        nfc = Sol.DeviceService.NFC;
                        nfc.ReadUIDFinished -= new NFCReadUIDFinishedEventHandler(nfc_NFCReadUIDFinished);
                        nfc.ReadUIDFinished += new NFCReadUIDFinishedEventHandler(nfc_NFCReadUIDFinished);
                    }
                }
                btnChip.Visible = true;
                btnChip.Click += new EventHandler(btnChip_Click);
            }
            else
                btnChip.Visible = false;

            if (_retr)
            {
                btnCancel.Click += new EventHandler(btnCancel_Click);
                // Daten2 holds "1" in its first field to show btnRetrZi and the carrier prefill in
                // its second.
                if (String.IsNullOrEmpty(_omdaten.Daten2.Trim()))
                {
                    btnRetrZi.Visible = false;
                }
                else
                {
                    string[] t = clsHelpFunc.SplittData(_omdaten.Daten2);
                    if (t[0].Trim() == "1")
                    {
                        btnRetrZi.Visible = true;
                        btnRetrZi.Click += new EventHandler(btnRetrZi_Click);
                    }
                    else
                        btnRetrZi.Visible = false;
                    _sretr = t[1].Trim();
                    if (!String.IsNullOrEmpty(_sretr))
                    {
                        if (_sretr.Contains("+")) _sretr = _sretr.Remove(0, 1);
                    }
                }
            }
            if (_isGutscheine || _isGaeste)
            {
                // Voucher and guest modes also need Cancel; their handler was removed above.
                btnCancel.Click += new EventHandler(btnCancel_Click);
            }
            RefreshWindow(_omdaten);
            base.OnShown();
        }
        /// <summary>
        /// Aktualisierung des Windows
        /// </summary>
        /// <param name="omdaten"></param>
        public void RefreshWindow(OrdermanDaten omdaten)
        {
            _omdaten = omdaten;
            _cancel = false;
            _isInAction = false;
            // Carrier numbers align left, counts and amounts right.
            if(_retr)
                txtEingabe.TextAlignment = ORDERMAN.OmanDRV.Hermes.Forms.HorizontalAlignment.Left;
            else
                txtEingabe.TextAlignment = ORDERMAN.OmanDRV.Hermes.Forms.HorizontalAlignment.Right;
            if(_retr)
            {
                txtEingabe.Text = _sretr;
                // Five digits; the "+" added on submit makes six, the padded message width.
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
                    Label199.Text = String.Empty;
                    btnChip.Visible = false;
                    btnRetrZi.Visible = false;
                    // Counts start at "0"; guests allow five digits, vouchers four.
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
                    Label199.Text = String.Empty; ;
                    // Daten2 holds the sign in field 0 and the amount in field 1, e.g. "-" and an
                    // amount give a negative prefill.
                    string[] t = clsHelpFunc.SplittData(_omdaten.Daten2);
                    string vorz = String.Empty;
                    if (t[0] == "-") vorz = "-";
                    txtEingabe.Text = vorz + clsHelpFunc.ConvDoubleToString2(t[1]); ;
                    Label139.Text = "Fremdwährungseingabe";
                    txtEingabe.SetFocus();
                }
            }
        }
        /// <summary>
        /// Event For Chip
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnChip_Click(object sender, EventArgs e)
        {
            // While a read runs, the disabled form takes no input; the NFC handler enables it
            // again, and the order card handler destroys the form.
            if (_isInAction) return; //doppeltes Klicken verhindern
            if (Sol.OrderCard != null)
            {
                _isInAction = false;
                isCanceld = false;
                isOrderCardOnDevice = true;

                if (Sol.IsNFCReaderAvailable && !clsVariablen.useOrdercard)
                {
                    nfcread = false;
                    nfc.ReadUID((byte)Timeout);
                }
                else
                    Sol.OrderCard.Enable((byte)5);

                Enabled = false;
            }
            else
            {
                // With no order card, the chip button just sends C and closes.
                OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
                this.Destroy();
            }
            
        }
        /// <summary>
        /// Event For Cancel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            _cancel = true;
            DoPostback();
        }
        /// <summary>
        /// Event for OK
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void frmRetr_PostbackComplete(object sender, EventArgs e)
        {
            // Every path that leaves the form open clears the flag again, so only a finished or
            // failed submit keeps it set.
            if (_isInAction) return; //doppeltes Klicken verhindern
            _isInAction = true;
            try
            {
                if (_isGutscheine||_isGaeste)
                {
                    if (_cancel)
                    {
                        OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
                        _cancel = false;
                    }
                    else
                    {
                        // CheckSchweiz prepares the text for int.TryParse; text that does not
                        // parse resets the entry to "0".
                        string st = clsHelpFunc.CheckSchweiz(txtEingabe.Text);
                        int j = 0;
                        if (!int.TryParse(st, out j))
                        {
                            txtEingabe.Text = "0";
                            txtEingabe.SetFocus();
                            _isInAction = false;
                            return;
                        }
                        if (_isGaeste)
                        {
                            // A negative count is sent as "-|" followed by the amount padded to 5
                            // digits (guests) or 4 digits (vouchers), e.g. -3 guests become
                            // "-|00003|" and 12 vouchers "+|0012|".
                            if (j < 0)
                            {
                                j *= -1;
                                st = "-|" + string.Format("{0:D5}", j) + "|";
                            }
                            else
                            {
                                st = "+|" + string.Format("{0:D5}", j) + "|";
                            }
                        }
                        else
                        {
                            st = (j < 0 ? "-|" : "+|") + string.Format("{0:D4}", Math.Abs(j)) + "|";
                        }
                        OrdermanFilePCOM.WriteOrdermanFile("OK", st, _ws);
                    }
                    this.Destroy();
                }
                else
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
                            string s = txtEingabe.Text;
                            // An empty entry is sent as six spaces, or as "BUDISP|" and six
                            // spaces.
                            if(String.IsNullOrEmpty(s))
                            {
                                if(_SendRetrBudisp)
                                {
                                    OrdermanFilePCOM.WriteOrdermanFile("BUDISP|"+s.PadRight(6), _ws);
                                }
                                else
                                {
                                    OrdermanFilePCOM.WriteOrdermanFile(s.PadRight(6), _ws);
                                }
                                
                            }
                            else
                            {
                                // Adding "+" makes the entry six characters wide, e.g. "123"
                                // becomes "+123" and is sent as "+123  ".
                                if (!s.Contains("+")) s = "+" + s;
                                int i = 0;
                                // Entries with "-" are rejected, so negative carrier numbers never
                                // go out.
                                if (!int.TryParse(s, out i) || s.Contains("-"))
                                {
                                    txtEingabe.Text = String.Empty;
                                    txtEingabe.SetFocus();
                                    _isInAction = false;
                                    _SendRetrBudisp = false;
                                    return;
                                }
                                if (_SendRetrBudisp)
                                {
                                    OrdermanFilePCOM.WriteOrdermanFile("BUDISP|"+s.PadRight(6), _ws);
                                }
                                else
                                    OrdermanFilePCOM.WriteOrdermanFile(s.PadRight(6), _ws);
                            }
                        }
                    }
                    else
                    { 
                        // Amount entry: the sign from GetVorz and the amount from
                        // ConStringToDoubleString are sent joined by "|".
                        string st = clsHelpFunc.CheckSchweiz(txtEingabe.Text);
                        double v = 0;
                        if (!double.TryParse(st, out v))
                        {
                            txtEingabe.Text = "0";
                            txtEingabe.SetFocus();
                            _isInAction = false;
                            return;
                        }
                        OrdermanFilePCOM.WriteOrdermanFile(clsHelpFunc.GetVorz(st)+"|"+ clsHelpFunc.ConStringToDoubleString(st),_ws);
                    }
                    this.Destroy();
                }
            }
            catch (Exception ex)
            {
                // After an exception _isInAction stays set and the form stays open, so later
                // postbacks return at the guard.
                clsVariablen._logger.ErrorException ("frmFremdWae",ex);
            }
            
        }
        private void btnOK_Click(object sender, EventArgs e)
        {
            
           
        }
        protected override string GetResourceFormName()
        {
            return "frmRetr";
        }
    }
}
