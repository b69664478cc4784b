/*
 * Shows up to five labelled choices and reports the picked one for the workstation in _ws via
 * OrdermanFilePCOM.WriteOrdermanFile before closing with Destroy. OnLoad fills the captions from
 * the given list; a fourth entry of CHIP turns the fourth button into a chip reader using the
 * order card driver or, when set up for it, the NFC reader. The read result comes back through
 * OrderCard_ResultReceived or nfc_NFCReadUIDFinished, which write a CHIP record or give the
 * buttons back after a failure. The shared flags isCanceld and nfcread keep a late result from
 * writing after a choice, and OnDestroying removes the reader handlers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Data;
using ORDERMAN.OmanDRV.Hermes.Forms;

namespace KassePelrivexOrdermanSol.HermesForms
{
    class frmDbox5Buttons : global::ORDERMAN.OmanDRV.Hermes.Forms.Form
    {

    #region Fields

        /// <summary>
        /// Workstation identifier used in every write of this dialog.
        /// </summary>
        private string _ws = null;
        private List<string> _list = null;
        private ORDERMAN.OmanDRV.Hermes.IHermesDevice _device = null;
        private ORDERMAN.OmanDRV.Hermes.Forms.Button btn1;
        private ORDERMAN.OmanDRV.Hermes.Forms.Button btn2;
        private ORDERMAN.OmanDRV.Hermes.Forms.Button btn3;
        private ORDERMAN.OmanDRV.Hermes.Forms.Button btn4;
        private ORDERMAN.OmanDRV.Hermes.Forms.Button btn5;
        /// <summary>
        /// Yields null when the device is not an ISol.
        /// </summary>
        private ISol Sol { get { return _device as ISol; } }
        /// <summary>
        /// Guards against handling two clicks at once; the chip path resets it immediately so the
        /// form stays usable after a failed read.
        /// </summary>
        bool _isInAction = false;
        bool _isChipEnabled = false;
        
        //orderCard properties
        bool isOrderCardOnDevice = false;
        /// <summary>
        /// Set by a plain choice or a non-timeout order card answer; from then on reader results
        /// are ignored.
        /// </summary>
        bool isCanceld = false;
        /// <summary>
        /// Read time for ReadUID; the byte cast wraps values above 255.
        /// </summary>
        internal int Timeout = 15;
        /// <summary>
        /// Marks an accepted NFC read so repeated events are ignored; cleared before each read and
        /// when the tag cannot be used.
        /// </summary>
        bool nfcread = false;
        private global::ORDERMAN.OmanDRV.Hermes.DeviceService.INFC nfc = null;
        /// <summary>
        /// Its ReadNumericNFC flag selects decimal or hex text for the NFC value.
        /// </summary>
        private OrdermanDaten _omdaten = null;
    #endregion

        public frmDbox5Buttons(IHermesDevice device, string ws, List<string> list, OrdermanDaten omdaten)
            : base(device)
        {
            _device = device;
            _ws = ws;
            _list=list;
            _omdaten = omdaten;
        }

        protected override void OnLoad()
        {
            _isChipEnabled = false;
            // Each tag is the value written for a plain choice; the fourth may become CHIP below.
            btn1.Tag = "BUTTON1";
            btn2.Tag = "BUTTON2";
            btn3.Tag = "BUTTON3";
            btn4.Tag = "BUTTON4";
            btn5.Tag = "BUTTON5";
            // One shared handler serves all five buttons and tells them apart by Tag.
            btn1.Click += new System.EventHandler(btn1_Click);
            btn2.Click += new System.EventHandler(btn1_Click);
            btn3.Click += new System.EventHandler(btn1_Click);
            btn4.Click += new System.EventHandler(btn1_Click);
            btn5.Click += new System.EventHandler(btn1_Click);
            // Any other count leaves the captions untouched and all tags at BUTTON1 to BUTTON5.
            if (_list.Count == 5)
            {
                btn1.Text = _list[0].Trim();
                btn2.Text = _list[1].Trim();
                btn3.Text = _list[2].Trim();
                btn4.Text = _list[3].Trim();

                // Compared after Trim and ToUpper, so Chip or " CHIP " also enables the reader.
                if (_list.Count > 3) if (_list[3].Trim().ToUpper() == "CHIP")
                        {
                            _isChipEnabled = true;

                            #region ORDERCARDDRIVER

                            // If there is no order card driver, btn4 keeps the tag BUTTON4 and is
                            // handled as a plain choice.
                            if (Sol.OrderCard != null)
                            {
                                _isInAction = false;
                                isCanceld = false;
                                isOrderCardOnDevice = true;
                                // Removed again in OnDestroying.
                                this.Sol.OrderCard.ResultReceived += new EventHandler<global::ORDERMAN.OmanDRV.Hermes.Ordercard.ResultEventArgs>(OrderCard_ResultReceived);
                                btn4.Tag = "CHIP";
                                #region NFC

                                // The same test in the click handler decides between an NFC read
                                // and the order card.
                                if (Sol.IsNFCReaderAvailable && clsVariablen.useOrdercard == false)
                                {
                                    this.nfc = this.Sol.DeviceService.NFC;
                                    this.nfc.ReadUIDFinished += new global::ORDERMAN.OmanDRV.Hermes.DeviceService.NFCReadUIDFinishedEventHandler(nfc_NFCReadUIDFinished);
                                }
                                #endregion


                            }
                            #endregion
                        }
                        else
                        {
                            // An empty fourth caption hides the fourth button; buttons one to
                            // three are always visible.
                            if (string.IsNullOrEmpty(_list[3].Trim())) btn4.Visible = false;
                        }
                if (_list.Count > 3)
                {
                    // An empty or blank fifth caption hides the fifth button, otherwise it becomes
                    // its caption.
                    if (string.IsNullOrEmpty(_list[4].Trim()))
                    {
                        btn5.Visible = false;
                    }
                    else btn5.Text = _list[4].Trim();
                }

            }
            _isInAction = false;
        }

        private void btn1_Click(object sender, EventArgs e)
        {
            // A second click during handling does nothing.
            if (_isInAction) return;
            _isInAction = true;

            // All tags are set in OnLoad before the handler is attached, so Tag is present here.
            if (((Button)sender).Tag.ToString().ToUpper()=="CHIP")
            {
                // Reset so the buttons respond again after a timeout or read error re-enables
                // them.
                _isInAction = false;
                isCanceld = false;
                isOrderCardOnDevice = true;

                #region PUSH MEDIA 

                if (Sol.IsNFCReaderAvailable && clsVariablen.useOrdercard == false)
                {
                    this.nfcread = false;
                    // The result is delivered later to nfc_NFCReadUIDFinished.
                    this.nfc.ReadUID((byte)this.Timeout);
                }
                else Sol.OrderCard.Enable(5);

                #endregion
                // Disabled while the read runs; re-enabled only by a timeout or read error.
                btn1.Enabled = false;
                btn2.Enabled = false;
                btn3.Enabled = false;
                btn4.Enabled = false;
                btn5.Enabled = false;
            }
            else
            {
                // Set before writing so a late order card or NFC result is ignored.
                isCanceld = true;
                // Writes the tag of the pressed button, for example BUTTON5.
                OrdermanFilePCOM.WriteOrdermanFile(((Button)sender).Tag.ToString(), _ws);
                Destroy();
            }
        }


        #region OrderCardEvents

        void OrderCard_ResultReceived(object sender, global::ORDERMAN.OmanDRV.Hermes.Ordercard.ResultEventArgs e)
        {
            // A result after a choice has been made is discarded.
            if (isCanceld == true)
            {
                isCanceld = true;
            }
            else
            {
                string rData = "|";

                // On timeout the buttons return and a message is shown; nothing is written.
                if (e.TimeoutOccurred == true)
                {
                    btn1.Enabled = true;
                    btn2.Enabled = true;
                    btn3.Enabled = true;
                    btn4.Enabled = true;
                    btn5.Enabled = true;
                    global::ORDERMAN.OmanDRV.Hermes.Forms.MessageBox.Show(_device, "Es wurde kein Chip erkannt - TIMEOUT!");
                }
                else
                {
                    // Set before writing so any repeated driver answer is ignored.
                    isCanceld = true;
                    #region TransponderData

                    Hex hx = new Hex(e.TransponderId);
                    // Hex digits become a decimal number, e.g. hex text FF gives 255.
                    Int64 _n = Int64.Parse(hx.ToString(), System.Globalization.NumberStyles.HexNumber);

                    #endregion
                    // Padded with spaces to at least 15 characters, then the bar: 255 becomes 255,
                    // twelve spaces and the bar.
                    string newVal = _n.ToString().PadRight(15) + rData;
                    OrdermanFilePCOM.WriteOrdermanFile("CHIP", newVal, _ws);
                    Destroy();

                }

            }

        }
        #endregion


        /// <summary>
        /// Renders bytes as lowercase two-digit hex, each followed by a space, e.g. 0A FF gives "0a
        /// ff ".
        /// </summary>
        private string UIDToText(byte[] uid)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < uid.Length;i++ )
            {
                sb.Append(uid[i].ToString("x2") + " ");
            }
            return sb.ToString();
        }


        #region     NFC Button

        /// <summary>
        /// NFC read result; ignored once a choice or chip was already written.
        /// </summary>
        private void nfc_NFCReadUIDFinished(object sender, global::ORDERMAN.OmanDRV.Hermes.DeviceService.NFCReadUIDFinishedEventArgs e)
        {
            string text = string.Empty;
            // Cleared only by a usable Ok read; otherwise the block after the switch gives the
            // buttons back.
            bool error = true;

            // Ignores events after an accepted read or an already written choice.
            if (nfcread == true || isCanceld) return;
            //Read Error !!
            switch (e.Result)
            {
                case global::ORDERMAN.OmanDRV.Hermes.DeviceService.ReadNFCResult.Cancelled:
                    text = "NFC Read cancelled!";
                    break;
                case global::ORDERMAN.OmanDRV.Hermes.DeviceService.ReadNFCResult.IoError:
                    text = "NFC Read Io Error!";
                    break;
                case global::ORDERMAN.OmanDRV.Hermes.DeviceService.ReadNFCResult.PPS:
                    text = "Setup NFC test active!";
                    break;
                case global::ORDERMAN.OmanDRV.Hermes.DeviceService.ReadNFCResult.Timeout:
                    text = "NFC read timed out!";
                    break;
                case global::ORDERMAN.OmanDRV.Hermes.DeviceService.ReadNFCResult.Ok:
                    error = false;
                    
                    #region Read NFC Sucess

                    // Set before the value is parsed so another event arriving meanwhile is
                    // ignored.
                    nfcread = true;

                    string newVal = string.Empty;
                    string rData = string.Empty;
                    


                    // Every path through the loop body ends in break, so only the first tag
                    // counts; an empty tag list writes an empty CHIP value.
                    foreach (global::ORDERMAN.OmanDRV.Hermes.DeviceService.NFCTag item in e.Tags)
                    {
                        #region TransponderData

                        Int64 _n = 0;
                        try
                        {
                            var hx = new Hex(item.UID);
                            // Stored before parsing so hex mode keeps the text even when
                            // Int64.Parse throws.
                            rData = hx.ToStringNFC();
                            _n = Int64.Parse(hx.ToStringNFC(), System.Globalization.NumberStyles.HexNumber);

                        }
                        catch (Exception)
                        {
                            // Too long for a long: not convertible in numeric mode; hex mode
                            // still sends the hex text.
                            _n = _omdaten.ReadNumericNFC ? -1 : 0;
                        }
                        // Negative values come from UIDs with the top bit set in 16 hex digits;
                        // nothing is written and the read ends like a failed one, so the
                        // buttons come back for a retry.
                        if (_n < 0) //NFC Transponder nicht ins Long convertierbar kann nicht ausgewertet werden
                        {
                            nfcread = false;
                            error = true;
                            text = "NFC tag cannot be evaluated!";
                            break;
                        }

                        // The reader is cancelled only after a usable value.
                        this.nfc.CancelReadUID();

                        // The decimal form or the hex text is padded to 15 characters and ends
                        // with a bar.
                        if (_omdaten.ReadNumericNFC)
                        {
                            newVal = _n.ToString().PadRight(15) + "|";
                        }
                        else newVal = rData.PadRight(15) + "|";

                        #endregion
                        break;
                    }
                    // A failed first tag leaves the switch here, skipping the write.
                    if (error) break;

                    OrdermanFilePCOM.WriteOrdermanFile("CHIP", newVal, _ws);
                    Destroy();

                    #endregion
                    break;
                default:
                    text = "Unknown error!\n(Check if you use a proper version of the OmanDrv.)";
                    break;
            }
            // Any failure gives all five buttons back and shows the text from the switch.
            if (error)
            {
                btn1.Enabled = true;
                btn2.Enabled = true;
                btn3.Enabled = true;
                btn4.Enabled = true;
                btn5.Enabled = true;
                global::ORDERMAN.OmanDRV.Hermes.Forms.MessageBox.Show(_device, text);
            }
        }
        #endregion        

        /// <summary>
        /// Detaches the reader handlers, so the device no longer keeps the closed dialog.
        /// </summary>
        protected override void OnDestroying()
        {
            // Only true once OnLoad subscribed to the order card driver.
            if (isOrderCardOnDevice)
            {
                // An equal delegate for the same method and instance removes the earlier
                // subscription.
                Sol.OrderCard.ResultReceived -= new EventHandler<global::ORDERMAN.OmanDRV.Hermes.Ordercard.ResultEventArgs>(OrderCard_ResultReceived);
                if (nfc != null)
                    nfc.ReadUIDFinished -= new global::ORDERMAN.OmanDRV.Hermes.DeviceService.NFCReadUIDFinishedEventHandler(nfc_NFCReadUIDFinished);
            }
            base.OnDestroying();
        }
        
        protected override string GetResourceFormName()
        {
            return "frmDbox5Buttons";
        }
    }
}
