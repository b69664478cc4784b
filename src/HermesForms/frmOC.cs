/*
 * Reads an order card or an NFC tag on the handheld and sends its ID to the till as an OK record.
 * Cancel, timeout and read errors send "C" instead. OnLoad subscribes to the order-card result
 * event, and also to the NFC UID event when a reader exists and clsVariablen.useOrdercard is off.
 * Each showing then starts either an NFC read, passing Timeout as a byte, or an order-card read.
 * The isCanceld flag makes results that arrive after Cancel or an accepted card do nothing, and
 * nfcread stops a second NFC success from writing again. Without an order card, the form answers
 * "C" and hides at once.
 */
using System;
using System.Text;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;
using ORDERMAN.OmanDRV.Hermes.Ordercard;

namespace KassePelrivexOrdermanSol.HermesForms
{
    internal class frmOC : Form
    {
        private string _ws;
        private IHermesDevice _device;
        private OrdermanDaten _omdaten;
        private bool _isInAction = false;

        private Button btnCancel;
        private Label Label448;

        private ISol Sol { get { return _device as ISol; } }

        /// <summary>
        /// Set once an order card is present. Cancel writes "C" only when it is set.
        /// </summary>
        private bool isOrderCardOnDevice = false;
        /// <summary>
        /// Set by Cancel or by an accepted order-card result; later results in the same showing are
        /// ignored.
        /// </summary>
        private bool isCanceld = false;
        /// <summary>
        /// True after a successful NFC read, until the next showing resets it.
        /// </summary>
        private bool nfcread = false;
        private DeviceService.INFC nfc = null;
        /// <summary>
        /// Cast to a byte when the read starts, so values above 255 wrap around.
        /// </summary>
        internal int Timeout = 15;

        public frmOC(IHermesDevice device, string ws, OrdermanDaten omdaten)
            : base(device)
        {
            _ws = ws;
            _device = device;
            _omdaten = omdaten;
        }

        private void frmOC_Destroying(object sender, EventArgs e)
        {
            if (isOrderCardOnDevice)
            {
                Sol.OrderCard.ResultReceived -= OrderCard_ResultReceived;
                nfc.ReadUIDFinished -= nfc_NFCReadUIDFinished;
            }
        }

        protected override void OnLoad()
        {
            btnCancel.Click += btnCancel_Click;

            if (Sol.OrderCard != null)
            {
                _isInAction = false;
                this.isCanceld = false;
                this.isOrderCardOnDevice = true;
                Sol.OrderCard.ResultReceived += OrderCard_ResultReceived;

                // The NFC path is taken only when a reader exists and the setting does not force
                // the order card. Otherwise nfc stays null and the order card is used.
                if (Sol.IsNFCReaderAvailable && !clsVariablen.useOrdercard)
                {
                    nfc = Sol.DeviceService.NFC;
                    nfc.ReadUIDFinished += nfc_NFCReadUIDFinished;
                    Label448.Text = "NFC wird gelesen!";
                }
            }

            Shown += frmOC_Shown;
        }

        private void frmOC_Shown(object sender, EventArgs e)
        {
            if (Sol.OrderCard != null)
            {
                _isInAction = false;
                this.isCanceld = false;
                // Reset on each showing, so a cached form reads again after an earlier cancel or
                // result.
                this.isOrderCardOnDevice = true;
                if (Sol.IsNFCReaderAvailable && !clsVariablen.useOrdercard)
                {
                    nfcread = false;
                    nfc.ReadUID((byte)Timeout);
                }
                else Sol.OrderCard.Enable(5);
            }
            else
            {
                OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
                Hide();
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            if (_isInAction) return;
            _isInAction = true;

            // Without an order card the Shown handler has already written "C", so Cancel only
            // hides.
            if (isOrderCardOnDevice)
            {
                this.isCanceld = true;
                OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
            }

            Hide();
        }

        private string UIDToText(byte[] uid)
        {
            // Example: bytes 0x0A and 0xFF give "0a ff ", with a trailing space.
            var builder = new StringBuilder();
            for (int i = 0; i < uid.Length; i++)
                builder.Append(uid[i].ToString("x2") + " ");
            return builder.ToString();
        }

        private void nfc_NFCReadUIDFinished(object sender, DeviceService.NFCReadUIDFinishedEventArgs e)
        {
            if (isCanceld)
            {
                this.isCanceld = true;
            }
            else
            {
                string message = String.Empty;
                bool isError = true;
                string rechtespane = "|";

                // A second success event after nfcread is set returns before any write.
                if (nfcread) return;

                switch (e.Result)
                {
                    case DeviceService.ReadNFCResult.Cancel:
                        message = "NFC Read cancelled!";
                        break;
                    case DeviceService.ReadNFCResult.IOError:
                        message = "NFC Read Io Error!";
                        break;
                    case DeviceService.ReadNFCResult.NfcTestActive:
                        message = "Setup NFC test active!";
                        break;
                    case DeviceService.ReadNFCResult.Timeout:
                        message = "NFC read timed out!";
                        break;
                    case DeviceService.ReadNFCResult.Success:
                        isError = false;
                        nfcread = true;
                        string numeric = String.Empty;
                        string hexStr = String.Empty;

                        // Only the first tag is used; the loop breaks after it.
                        foreach (DeviceService.NFCTag tag in e.Tags)
                        {
                            long value = 0;
                            try
                            {
                                Hex hex = new Hex(tag.UID);
                                hexStr = hex.ToStringNFC();
                                // Example: the hex text "1A2B" parses to 6699.
                                value = Int64.Parse(hex.ToStringNFC(), System.Globalization.NumberStyles.HexNumber);
                            }
                            // A UID too long for a long cannot be sent as a number; the hex text
                            // still can.
                            catch (Exception) { value = _omdaten.ReadNumericNFC ? -1 : 0; }

                            // A value that is not convertible (negative from a UID whose top bit
                            // is set) ends the read as a failed one: a cancel to the till.
                            if (value < 0)
                            {
                                OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
                                Hide();
                                return;
                            }
                            // Stops the running read once a usable tag is in hand.
                            nfc.CancelReadUID();

                            // Example: in numeric mode 6699 gives "6699" padded to 18 characters,
                            // then "|", then "000000000000006699". In hex mode the hex text is
                            // padded to 18 on both sides of the "|".
                            if (_omdaten.ReadNumericNFC)
                                numeric = value.ToString().PadRight(18) + rechtespane + String.Format("{0:D18}", value);
                            else numeric = hexStr.PadRight(18) + rechtespane + hexStr.PadRight(18);
                            break;
                        }

                        // If e.Tags is empty, numeric stays empty and an OK record with empty data
                        // is written.
                        OrdermanFilePCOM.WriteOrdermanFile("OK", numeric, _ws);
                        Hide();

                        break;
                    default:
                        message = "Unknown error!\n(Check if you use a proper version of the OmanDrv.)";
                        break;
                }

                // Every result other than success shows its message on the device, then cancels at
                // the till.
                if (isError)
                {
                    MessageBox.Show(_device, message);
                    OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
                    Hide();
                }
            }
        }

        private void OrderCard_ResultReceived(object sender, ResultEventArgs e)
        {
            if (isCanceld)
            {
                this.isCanceld = true;
            }
            else
            {
                string rechtespane = "|";

                // A timeout ends the read as a cancel.
                if (e.TimeoutOccurred)
                {
                    OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
                    Hide();
                }
                else
                {
                    // Set before writing, so any further result in this showing is ignored.
                    isCanceld = true;
                    Hex hexValue = new Hex(e.TransponderId);
                    long longValue = Int64.Parse(hexValue.ToString(), System.Globalization.NumberStyles.HexNumber);
                    // The transponder ID is always sent in numeric form. Example: 6699 gives
                    // "6699" padded to 18 characters, "|", then 18 zero-padded digits.
                    string _buffer = longValue.ToString().PadRight(18) + rechtespane + String.Format("{0:D18}", longValue);

                    OrdermanFilePCOM.WriteOrdermanFile("OK", _buffer, _ws);
                    Hide();
                }
            }
        }

        protected override string GetResourceFormName()
        {
            return "frmOC";
        }

    }
}
