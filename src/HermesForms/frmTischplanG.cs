/*
 * Shows a table plan on a handheld device and turns each user action into one request for the
 * till. The constructor builds up to eight room pages from clsVariablen.hashTischplan, each with a
 * left and a right list, and records every table's ListItem in hashTables by its plan text. Each
 * time the form is shown, Shown resets the view, recolours open and reserved tables through
 * RefreshOpenTables and starts the inactivity timer. A table tap, a typed number, an NFC or order
 * card read, a function button or a timeout writes one request through
 * OrdermanFilePCOM.WriteOrdermanFile and hides the form. _isInAction, cleared only in Shown, stops
 * the timer, table taps and function buttons from writing a second request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;
using ORDERMAN.OmanDRV.Special;
using System.Collections;
using System.IO;
using System.Data;
using KassePelrivexOrdermanSol;
using ORDERMAN.OmanDRV.Hermes.Ordercard;
using ORDERMAN.OmanDRV.Hermes.DeviceService;

namespace KassePelrivexOrdermanSol.HermesForms
{
    /// <summary>
    /// Tischplan
    /// </summary>
    internal class frmTischplanG : Form
    {
        #region Konstanten
        /// <summary>
        /// Cell indexes inside each table ListItem: cell 0 holds the icon image and cell 1 the
        /// table text. Every item built in the constructor and in RefreshOpenTables uses this
        /// layout.
        /// </summary>
        public const int TABLE_TEXT_CELL = 1;
        public const int TABLE_ICON_CELL = 0;

        /// <summary>
        /// Indexes into Device.Resources.Images. IMG_TABLE2 is the normal table icon set at build
        /// time and restored on refresh, IMG_TABLE is used for sub-table children, IMG_RES and
        /// IMG_RESOPEN come from GetImageRes, and IMG_MINUSWHITE marks the blank gap entries.
        /// </summary>
        public const int IMG_TABLE = 15;
        public const int IMG_TABLE2 = 14;
        public const int IMG_RES = 17;
        public const int IMG_RESOPEN = 18;
        public const int IMG_MINUSWHITE = 20;
        #endregion

        /// <summary>
        /// Device given to the constructor. Sol casts it with "as", so Sol is null if the device
        /// does not implement ISol.
        /// </summary>
        private IHermesDevice _device;

        #region Steuerelemente
        private TabWidget tabTischplan;
        /// <summary>
        /// Each room page has two columns: tiListN is the left list and tiListN1 the right one
        /// (tiList12 for the first page). SetList pairs them by page index 0 to 7.
        /// </summary>
        private List tiList1;
        private List tiList12;
        private List tiList2;
        private List tiList21;
        private List tiList3;
        private List tiList31;
        private List tiList4;
        private List tiList41;
        private List tiList5;
        private List tiList51;
        private List tiList6;
        private List tiList61;
        private List tiList7;
        private List tiList71;
        private List tiList8;
        private List tiList81;
        private Button btnTiAbmelden;
        private Button btnTiFunkt;
        private Button btnTiBelTische;
        private Button btnTiRekorr;
        /// <summary>
        /// The keyboard, txtTischnummer and btnTiOK are shown together in keyboard mode and hidden
        /// together whenever the plan view returns.
        /// </summary>
        private Keyboard keyboardTi;
        private ToggleButton btnTastatur;
        private Button btnTiOK;
        private Button btnBuDisp;
        private Label lblBedienerTG;
        private Textbox txtTischnummer;
        /// <summary>
        /// Only visible when reservations are on or an order card is present. Shown sets its text
        /// to "NFC" or "OC" depending on which reader is used.
        /// </summary>
        private Button btnNFC;
        #endregion

        #region Eigenschaften

        private ISol Sol { get { return _device as ISol; } }

        /// <summary>
        /// Workstation id. It is passed with every request and is part of the open-table file name
        /// read by RefreshOpenTables.
        /// </summary>
        private string _ws = string.Empty;

        /// <summary>
        /// Table number as a 16-digit string. Shown resets it to the converted "0", and it is the
        /// value T-REKORR sends.
        /// </summary>
        private string tischnummer = string.Empty;

        #endregion

        /// <summary>
        /// Shared data object. The form reads its settings (logoff minutes, button visibility,
        /// operator name) from it and writes the chosen table into Tischnummer.
        /// </summary>
        private OrdermanDaten _omdaten = null;

        /// <summary>
        /// Items marked open by the last RefreshOpenTables. The next refresh sets them back to
        /// tiGreen and empties their child groups before it reads the file again.
        /// </summary>
        private List<ListItem> vglOpenTableList = null;

        /// <summary>
        /// Items whose icon was set from reservation rows. The next refresh puts their icon back to
        /// IMG_TABLE2.
        /// </summary>
        private List<ListItem> vglResTables = null;

        /// <summary>
        /// Reservation rows, read by the columns Tablenr, Status, Name, Vorname and TimeFrom. Shown
        /// sets it to null when reservations are off.
        /// </summary>
        private System.Data.DataTable dtRes;

        /// <summary>
        /// When true and reservations are on, a table tap shows that table's reservation instead of
        /// selecting it.
        /// </summary>
        private bool isResInfo;

        /// <summary>
        /// Maps a table's plan text to the first ListItem built for it. Lookups match the text
        /// exactly, so RefreshOpenTables finds "12" but not "12.00".
        /// </summary>
        private Hashtable hashTables = null;

        /// <summary>
        /// One-second System.Timers.Timer that checks for inactivity. No SynchronizingObject is
        /// set, so Elapsed runs on a thread-pool thread.
        /// </summary>
        private System.Timers.Timer tischTimer = null;

        /// <summary>
        /// Time of the last user activity. Shown, taps, keyboard use, postbacks and order card
        /// results refresh it, and the timer measures the idle time from it.
        /// </summary>
        private DateTime vglDateTime;
        
        /// <summary>
        /// Set just before a request is written and cleared only in Shown. A second tap or tick
        /// before the form is shown again therefore writes nothing.
        /// </summary>
        private bool _isInAction = false;

        /// <summary>
        /// True while keyboard mode is on. It makes btnTiAbmelden return to the plan view instead
        /// of logging off.
        /// </summary>
        private bool _isTiKeyboardAktiv;

        /// <summary>
        /// Set in Shown when an order card is present. The Destroying handler only unhooks the
        /// reader handlers when it is true.
        /// </summary>
        private bool isOrderCardOnDevice = false;

        /// <summary>
        /// Set on the first successful NFC read so that later ReadUIDFinished events are ignored.
        /// btnResInfo_Click clears it before each read, and an invalid card clears it again.
        /// </summary>
        private bool nfcread = false;

        /// <summary>
        /// NFC-Serviceobjekt
        /// </summary>
        private INFC nfc = null;

        /// <summary>
        /// Timeoutwert für ReadNFC in Sek.
        /// </summary>
        internal int Timeout = 15;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="device"></param>
        /// <param name="workstation"></param>
        /// <param name="omdaten"></param>
        public frmTischplanG(IHermesDevice device, string workstation, OrdermanDaten omdaten)
            : base(device)
        {
            // Only the structure is built here: page layout, list items and handlers. All
            // per-display state is reset in Shown.
            _ws = workstation;
            _omdaten = omdaten;
            _device = device;

            this.hashTables = new Hashtable();

            this.tabTischplan.Height = 429;

            // The form starts in plan view. Keyboard mode is entered only through btnTastatur.
            this.keyboardTi.Visible = false;
            this.txtTischnummer.Visible = false;
            this.btnTiOK.Visible = false;

            this.Shown += new EventHandler(frmTischplanG_Shown);

            int vglCounter = 0;

            ListItem vglItem = null;

            List vglList = null;
            List vglList2 = null;

            // With reservations on, btnNFC is wired here. When the order card branch in Shown
            // runs, it removes and re-adds this same handler, so the handler stays registered only
            // once.
            if (clsVariablen.IsReservierung)
            {
                this.btnNFC.Visible = true;
                this.btnNFC.Click += new EventHandler(btnResInfo_Click);
            }

            //click-Ereignisse für die Button-Kacheln
            this.btnTiAbmelden.Click += new EventHandler(btnTiAbmelden_Click);
            this.btnTiBelTische.Click += new EventHandler(btnTiBelTische_Click);
            this.btnTiFunkt.Click += new EventHandler(btnTiFunkt_Click);
            this.btnBuDisp.Click += new EventHandler(btnBuDisp_Click);

            this.btnTiFunkt.Text = "Funkt";
            this.btnTiRekorr.Click += new EventHandler(btnTiRekorr_Click);
            this.btnTastatur.Click += new EventHandler(btnTastatur_Click);
            this.btnTiOK.Click += new EventHandler(btnTiOK_Click);

            this.Hidden += new EventHandler(frmTischplanG_Hidden);
            this.PostbackComplete += new EventHandler(frmTischplanG_PostbackComplete);

            // Every page starts with no title and zero tab width. Pages that get a room get a
            // title and width below, so unused pages show no tab.
            foreach (TabPage page in tabTischplan.Pages)
            {
                page.Text = string.Empty;
                page.TabWidth = 0;
            }

            // The room loop overwrites this with 129 when the first page gets a room.
            this.tiList12.Left = 137;

            // With no rooms, the form returns after the message. The lists, the page selection and
            // the timer are then never set up, though Shown still runs later.
            if (clsVariablen.RoomList == null || clsVariablen.RoomList.Count == 0)
            {
                MessageBox.Show(_device, "Es fehlen Räume oder es ist ein allgemeiner Fehler aufgetreten!");
                return;
            }
            else
            {
                // 400 pixels are split evenly with integer division over all rooms, counting rooms
                // that have no plan. For example, 3 rooms give 133 and 5 give 80.
                int tabwidth = 400 / clsVariablen.RoomList.Count;

                try
                {
                    if (clsVariablen.RoomList != null)
                    {
                        foreach (string room in clsVariablen.RoomList)
                        {
                            // vglCounter only grows for rooms that have a plan, so at most eight
                            // rooms fill pages 0 to 7.
                            if (vglCounter > 7)
                            {
                                break;
                            }

                            // A room without a plan uses no page, so the filled pages stay packed
                            // in RoomList order.
                            if (clsVariablen.hashTischplan != null)
                            {
                                if (clsVariablen.hashTischplan.Contains(room))
                                {
                                    // The plan must be a List<string>. Any other type throws, and
                                    // the catch below logs it; the timer is then not created here.
                                    List<string> tischPlan = (List<string>)clsVariablen.hashTischplan[room];

                                    this.tabTischplan.Pages[vglCounter].Text = room;
                                    this.tabTischplan.Pages[vglCounter].TabWidth = tabwidth;

                                    // Selects this page's two lists and hooks their cell clicks.
                                    // This runs once per page.
                                    SetList(ref vglList, ref vglList2, vglCounter);

                                    vglList.Width = 118;
                                    vglList.Left = 0;

                                    vglList2.Width = 118;
                                    vglList2.Left = 129;

                                    // isFirst flips on every entry: false sends the entry to the
                                    // left list and true to the right. The plan ["1","2","3"] puts
                                    // 1 and 3 on the left and 2 on the right.
                                    bool isFirst = false;

                                    foreach (string table in tischPlan)
                                    {
                                        if (isFirst)
                                        {
                                            vglItem = new ListItem(vglList2.Group.Definition);

                                            // "X" is a gap entry: it gets empty text, the minus
                                            // icon and the Default template, and its tag "X" makes
                                            // tiList1_CellButtonClick ignore it.
                                            if (table != "X")
                                            {
                                                vglItem.Cells[TABLE_TEXT_CELL].Value = table;
                                                vglItem.Cells[TABLE_ICON_CELL].Value = Device.Resources.Images[IMG_TABLE2];
                                                vglItem.Tag = table;
                                                vglItem.TemplateName = "tiGreen";
                                            }
                                            else
                                            {
                                                vglItem.Cells[TABLE_TEXT_CELL].Value = string.Empty;
                                                vglItem.Cells[TABLE_ICON_CELL].Value = Device.Resources.Images[IMG_MINUSWHITE];
                                                vglItem.Tag = table;
                                                vglItem.TemplateName = "Default";
                                            }

                                            vglList2.Group.Add(vglItem);
                                            
                                            isFirst = false;
                                        }
                                        else
                                        {

                                            isFirst = true;

                                            vglItem = new ListItem(vglList.Group.Definition);

                                            if (table != "X")
                                            {
                                                vglItem.Cells[TABLE_TEXT_CELL].Value = table;
                                                vglItem.Cells[TABLE_ICON_CELL].Value = Device.Resources.Images[IMG_TABLE2];
                                                vglItem.Tag = table;
                                                vglItem.TemplateName = "tiGreen";
                                            }
                                            else
                                            {
                                                vglItem.Cells[TABLE_TEXT_CELL].Value = string.Empty;
                                                vglItem.Cells[TABLE_ICON_CELL].Value = Device.Resources.Images[IMG_MINUSWHITE];
                                                vglItem.Tag = table;
                                                vglItem.TemplateName = "Default";
                                            }
                                           
                                            vglList.Group.Add(vglItem);
                                        }

                                        // The first occurrence of a text wins. All "X" gaps share
                                        // one key, so only the first gap is stored.
                                        if (!hashTables.Contains(table))
                                        {
                                            hashTables.Add(table, vglItem);
                                        }
                                    }

                                    vglCounter++;
                                }
                            }
                           
                        }

                        // Page 0 is selected and the text field focused only when the room list
                        // was usable.
                        this.tabTischplan.SelectedIndex = 0;
                        this.txtTischnummer.SetFocus();
                    }

                    // The timer is created stopped; Shown starts it each time the form appears.
                    if (_omdaten.Nachxminutenabmelden > 0)
                    {
                        tischTimer = new System.Timers.Timer();
                        tischTimer.Interval = 1000;
                        tischTimer.Elapsed += new System.Timers.ElapsedEventHandler(tischTimer_Elapsed);
                        tischTimer.Enabled = false;
                        tischTimer.Stop();
                    }
                }
                catch (Exception ex4)
                {
                    // A setup error is logged, and the form stays with whatever pages were built
                    // so far.
                    clsVariablen._logger.ErrorException("Konstruktor-TischplanG-Exception", ex4);
                }
            }
        }

        private void frmTischplanG_Hidden(object sender, EventArgs e)
        {
            // Stopping the timer here means no logoff fires while the form is hidden. Shown
            // restarts it with a fresh timestamp.
            vglDateTime = DateTime.Now;
            if (_omdaten.Nachxminutenabmelden > 0)
            {
                if (tischTimer != null)
                {
                    tischTimer.Stop();
                    tischTimer.Enabled = false;
                }
            }
        }

        void tischTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Example: with Nachxminutenabmelden = 5, the first tick at least 300 seconds after
            // the last activity writes T-KE, the same request as the logoff button, and hides the
            // form.
            if((DateTime.Now - vglDateTime).TotalMinutes >= _omdaten.Nachxminutenabmelden)
            {
                // When a request has already been written, later ticks do nothing until Shown
                // clears the flag.
                if (_isInAction) return;
                _isInAction = true;

                OrdermanFilePCOM.WriteOrdermanFile("T-KE", _ws);
                this.Hide();
            }
        }

        void frmTischplanG_Destroying(object sender, EventArgs e)
        {
            // Removes the handlers that Shown attached, using the same reader condition Shown
            // used.
            if (isOrderCardOnDevice)
            {
                Sol.OrderCard.ResultReceived -= new EventHandler<ResultEventArgs>(OrderCard_ResultReceived);

                if (Sol.IsNFCReaderAvailable && !clsVariablen.useOrdercard)
                    nfc.ReadUIDFinished -= new NFCReadUIDFinishedEventHandler(nfc_NFCReadUIDFinished);
            }
        }


        // Ergebnis des NFC-Reads
        private void nfc_NFCReadUIDFinished(object sender, NFCReadUIDFinishedEventArgs e)
        {
            string vglMsg = string.Empty;

            bool isMessage = true;

            // Results after a successful read are ignored entirely, including re-enabling the
            // form. The next btnResInfo_Click clears the flag.
            if (nfcread)
                return;

            // Failure results only choose a message. The message is shown at the end and the form
            // is re-enabled.
            switch (e.Result)
            {
                case ReadNFCResult.Cancelled: vglMsg = "NFC Read cancelled!"; break;
                case ReadNFCResult.IoError: vglMsg = "NFC Read Io Error!"; break;
                case ReadNFCResult.Testmode: vglMsg = "Setup NFC test active!"; break;
                case ReadNFCResult.Timeout: vglMsg = "NFC read timed out!"; break;
                case ReadNFCResult.Success:
                    isMessage = false;

                    nfcread = true;

                    string uidResult2 = string.Empty;

                    // Only the first tag counts, because both branches leave the loop. If
                    // ToStringNFC yields 1A2B, b is 6699 and uidResult2 is "6699" padded with
                    // spaces to 18 characters.
                    foreach (NFCTag aTag in e.Tags)
                    {
                        long b = 0;
                        try
                        {
                            Hex uidhex = new Hex(aTag.UID);
                            // A UID that does not parse (too long) or gives a negative value (16
                            // hex digits with the top bit set) cannot be evaluated.
                            b = long.Parse(uidhex.ToStringNFC(), System.Globalization.NumberStyles.HexNumber);
                        }
                        catch (Exception)
                        {
                            b = -1;
                        }

                        if (b < 0)
                        {
                            // Nothing is sent; the read ends like a failed one and the form is
                            // usable again.
                            this.nfc.CancelReadUID();
                            nfcread = false;
                            isMessage = true;
                            vglMsg = "Keine gültige Karte";
                            break;
                        }

                        // After a valid tag, the read is ended here before the request goes out.
                        this.nfc.CancelReadUID();

                        uidResult2 = b.ToString().PadRight(18);

                        // A card read selects no table, so the current table is set to 0.
                        this._omdaten.Tischnummer = 0;
                        break;
                    }
                    // After an invalid card this leaves the switch, so the message is shown and
                    // nothing is written.
                    if (isMessage) break;

                    // T-OC carries the 18-character decimal UID, and the form then hides.
                    OrdermanFilePCOM.WriteOrdermanFile("T-OC", uidResult2, _ws);
                    tischnummer = clsHelpFunc.ConvStringToString16Stellen("0");

                    Hide();

                    break;
                default:
                    vglMsg = "Unknown error!\n(Check if you use a proper version of the OmanDrv.)";
                    break;
            }
            if (isMessage)
            {
                MessageBox.Show(_device, vglMsg);
            }
            // Every result that is not ignored re-enables what btnResInfo_Click disabled, even
            // after a successful read that hid the form.
            this.Enabled = true;
            this.btnNFC.Enabled = true;
        }


        // Ergebnis des Ordercardreads
        private void OrderCard_ResultReceived(object sender, ResultEventArgs e)
        {
            vglDateTime = DateTime.Now;
            // On a timeout nothing is sent. Both controls are re-enabled by the shared lines at
            // the end.
            if (e.TimeoutOccurred)
            {
                this.btnNFC.Enabled = true;
            }
            else
            {
                // The transponder id is read as hex into a long and sent as 18-character padded
                // decimal text, the same T-OC format the NFC path produces.
                Hex hex = new Hex(e.TransponderId);

                long transponderid = Int64.Parse(hex.ToString(), System.Globalization.NumberStyles.HexNumber);

                string uidstring = transponderid.ToString().PadRight(18);

                OrdermanFilePCOM.WriteOrdermanFile("T-OC", uidstring, _ws);

                this._omdaten.Tischnummer = 0;

                tischnummer = clsHelpFunc.ConvStringToString16Stellen("0");

                Hide();
            }

            this.btnNFC.Enabled = true;
            this.Enabled = true;
        }

        /// <summary>
        /// Auswertung der über das Tischtastaturfeld eingegebenen Tischnummer
        /// </summary>
        void frmTischplanG_PostbackComplete(object sender, EventArgs e)
        {
            vglDateTime = DateTime.Now;
            try
            {
                // An empty field here returns the form to plan view instead of reporting an error.
                if (!string.IsNullOrEmpty(this.txtTischnummer.Text))
                {
                    // A number containing "-" is refused and the field is cleared.
                    if (this.txtTischnummer.Text.Contains("-"))
                    {
                        MessageBox.Show(_device, "Keine korrekte Tischnummer");
                        this.txtTischnummer.Text = string.Empty;
                        return;
                    }

                    string eingabe = clsHelpFunc.CheckSchweiz(this.txtTischnummer.Text);

                    double d = 0;

                    // A number is only accepted if the text returned by CheckSchweiz parses as a
                    // number. It is then sent as 16 digits in hundredths, which also parse as
                    // Int64 for the current table; "3.5" gives 0000000000000350.
                    if (double.TryParse(eingabe, out d))
                    {
                        eingabe = clsHelpFunc.ConvStringToString16Stellen(eingabe);

                        // A typed number is written as the bare 16-digit string, with no "T-"
                        // command text.
                        OrdermanFilePCOM.WriteOrdermanFile(eingabe, _ws);
                        this._omdaten.Tischnummer = Int64.Parse(eingabe);

                        // Resets the kept number to the converted "0" once the request is out.
                        tischnummer = clsHelpFunc.ConvStringToString16Stellen("0");

                        this.Hide();
                    }
                    else
                    {
                        MessageBox.Show(_device, "Keine korrekte Tischnummer");
                        this.txtTischnummer.Text = string.Empty;
                    }
                }
                else
                {
                    // Same reset to plan view that btnTiAbmelden and Shown perform.
                    this.btnTiOK.Visible = false;
                    this.btnTastatur.Checked = false;

                    this.tabTischplan.Visible = true;
                    this.keyboardTi.Visible = false;
                    this.txtTischnummer.Visible = false;
                }
            }
            catch (Exception)
            {
                // An error while evaluating the input ends the screen with a logoff request. The
                // exception is not logged.
                OrdermanFilePCOM.WriteOrdermanFile("T-KE", _ws);
                this.Hide();
            }
        }

        /// <summary>
        /// Listset fürs Tischvarialbles setzen
        /// </summary>
        /// <param name="vglList"></param>
        /// <param name="vglList2"></param>
        /// <param name="counter"></param>
        private void SetList(ref List vglList, ref List vglList2, int counter)
        {
            // Returns a page's left and right list through ref parameters and hooks both to the
            // shared cell handler. The constructor calls it once per page, so each list gets the
            // handler once. The default case returns the first pair without hooking.
            switch (counter)
            {
                case 0:
                    vglList = this.tiList1;
                    vglList2 = this.tiList12;
                    tiList1.CellButtonClick += new EventHandler<ListCellButtonClickEventArgs>(tiList1_CellButtonClick);
                    tiList12.CellButtonClick += new EventHandler<ListCellButtonClickEventArgs>(tiList1_CellButtonClick);
                    break;
                case 1:
                    vglList = this.tiList2;
                    vglList2 = this.tiList21;
                    tiList2.CellButtonClick += new EventHandler<ListCellButtonClickEventArgs>(tiList1_CellButtonClick);
                    tiList21.CellButtonClick += new EventHandler<ListCellButtonClickEventArgs>(tiList1_CellButtonClick);
                    break;
                case 2:
                    vglList = this.tiList3;
                    vglList2 = this.tiList31;
                    tiList3.CellButtonClick += new EventHandler<ListCellButtonClickEventArgs>(tiList1_CellButtonClick);
                    tiList31.CellButtonClick += new EventHandler<ListCellButtonClickEventArgs>(tiList1_CellButtonClick);
                    break;
                case 3:
                    vglList = this.tiList4;
                    vglList2 = this.tiList41;
                    tiList4.CellButtonClick += new EventHandler<ListCellButtonClickEventArgs>(tiList1_CellButtonClick);
                    tiList41.CellButtonClick += new EventHandler<ListCellButtonClickEventArgs>(tiList1_CellButtonClick);
                    break;
                case 4:
                    vglList = this.tiList5;
                    vglList2 = this.tiList51;
                    tiList5.CellButtonClick += new EventHandler<ListCellButtonClickEventArgs>(tiList1_CellButtonClick);
                    tiList51.CellButtonClick += new EventHandler<ListCellButtonClickEventArgs>(tiList1_CellButtonClick);
                    break;
                case 5:
                    vglList = this.tiList6;
                    vglList2 = this.tiList61;
                    tiList6.CellButtonClick += new EventHandler<ListCellButtonClickEventArgs>(tiList1_CellButtonClick);
                    tiList61.CellButtonClick += new EventHandler<ListCellButtonClickEventArgs>(tiList1_CellButtonClick);
                    break;
                case 6:
                    vglList = this.tiList7;
                    vglList2 = this.tiList71;
                    tiList7.CellButtonClick += new EventHandler<ListCellButtonClickEventArgs>(tiList1_CellButtonClick);
                    tiList71.CellButtonClick += new EventHandler<ListCellButtonClickEventArgs>(tiList1_CellButtonClick);
                    break;
                case 7:
                    vglList = this.tiList8;
                    vglList2 = this.tiList81;
                    tiList8.CellButtonClick += new EventHandler<ListCellButtonClickEventArgs>(tiList1_CellButtonClick);
                    tiList81.CellButtonClick += new EventHandler<ListCellButtonClickEventArgs>(tiList1_CellButtonClick);
                    break;
                default:
                    vglList = this.tiList1;
                    vglList2 = this.tiList12;
                    break;
            }
        }

        /// <summary>
        /// Offene geöffnete Tische aktualsieren
        /// Bei mehreren gleichen Tischnummer-Eintragungen der Offenen kommt der Tisch als rot mit dementsprechenden anderen Tischen 
        /// als Parameter zurück
        /// </summary>
        private void RefreshOpenTables()
        {
            // The file of open tables for this workstation: GetPathMfserver followed by "or", the
            // workstation id and ".txt". For example, workstation "03" reads or03.txt.
            string vglfilename = clsVariablen.GetPathMfserver + "or" + _ws + ".txt";

            // Reservation icons from the last refresh go back to the normal icon before the rows
            // are applied again.
            if (clsVariablen.IsReservierung)
            {
                if (vglResTables == null) vglResTables = new List<ListItem>();

                foreach (ListItem item in vglResTables)
                {
                    item.Cells[TABLE_ICON_CELL].Value = Device.Resources.Images[IMG_TABLE2];
                }
                vglResTables.Clear();
            }

            // A table that has several lines in the file is in this list several times. Resetting
            // the same item twice does no harm.
            if (vglOpenTableList == null) vglOpenTableList = new List<ListItem>();
            else
            {
                foreach (ListItem item in vglOpenTableList)
                {
                    item.TemplateName = "tiGreen";
                    if (item.ChildGroup.Count > 0)
                    {
                        if (item.IsExpanded) item.Collapse();
                    }
                    item.ChildGroup.Clear();
                }

                vglOpenTableList.Clear();
            }
            

            try
            {
                FileInfo file = new FileInfo(vglfilename);
                // A missing or empty file leaves every table green, but the reservation pass below
                // still runs.
                if (System.IO.File.Exists(vglfilename) && file.Length > 0)
                {
                    // The file is read as Windows-1252 text.
                    using (StreamReader srm = new StreamReader(vglfilename, System.Text.Encoding.GetEncoding(1252)))
                    {
                        string line;

                        while ((line = srm.ReadLine()) != null)
                        {
                            // Field 1 is the table number in hundredths and field 5 the block
                            // status. A line with fewer than six fields throws, and the general
                            // catch then ends the whole refresh, skipping later lines and the
                            // reservation pass.
                            string[] daten = clsHelpFunc.SplittData(line);

                            int blockstatus = 1;

                            // A block status that does not parse counts as 1.
                            if (!Int32.TryParse(daten[5].Trim(), out blockstatus))
                            {
                                blockstatus = 1;
                            }

                            bool isSameTable = false;

                            double r;

                            // Example: r = 1205 gives rounded 12.05 and roundedTable 12; since 12
                            // < 12.05 < 13, it is a sub-table. r = 1200 gives 12.00, which is not
                            // above 12, so only table 12 is marked. The cast to long truncates.
                            if (double.TryParse(daten[1].Trim(), out r))
                            {
                                double rounded = Math.Round(r / 100, 2);

                                long roundedTable = (long)Math.Round(r / 100, 2);

                                long roundedTable2 = roundedTable + 1;

                                if (rounded > roundedTable && rounded < roundedTable2)
                                {
                                    isSameTable = true;
                                }
                                else
                                    isSameTable = false;

                                // Only the whole part is looked up, so a sub-table colours its
                                // main table and is added beneath it as a child.
                                if (hashTables.Contains(roundedTable.ToString()))
                                {
                                    ListItem item = (ListItem)hashTables[roundedTable.ToString()];

                                    // Children use the list's item definition so that they render
                                    // like the main entries.
                                    if (item.ChildGroup.Count == 0)
                                    {
                                        item.ChildGroup.Definition = this.tiList1.Group.Definition;
                                    }

                                    // Open tables use tiOpen, and block status 3 switches to
                                    // tiAlt. Any other status keeps tiOpen.
                                    item.TemplateName = "tiOpen";

                                    if (blockstatus == 1)
                                        item.TemplateName = "tiOpen";
                                    if (blockstatus == 3)
                                        item.TemplateName = "tiAlt";

                                    if (isSameTable)
                                    {
                                        ListItem item2 = new ListItem(this.tiList1.Group.Definition);

                                        if (item2.ChildGroup.Count == 0)
                                            item2.ChildGroup.Definition = this.tiList1.Group.Definition;

                                        // The tag uses two decimals in the current culture.
                                        // Tapping the child sends this text through
                                        // ConvStringToString16Stellen.
                                        item2.Tag = string.Format("{0:f2}", rounded);
                                        item2.Cells[TABLE_TEXT_CELL].Value = string.Format("{0:f2}", rounded);
                                        item2.Cells[TABLE_ICON_CELL].Value = Device.Resources.Images[IMG_TABLE];
                                        item2.TemplateName = "tiOpen";

                                        if (blockstatus == 1)
                                            item2.TemplateName = "tiOpen";
                                        if (blockstatus == 3)
                                            item2.TemplateName = "tiAlt";

                                        item.ChildGroup.Add(item2);
                                    }

                                    // The main item is added once per file line, so repeats are
                                    // possible.
                                    vglOpenTableList.Add((ListItem)hashTables[roundedTable.ToString()]);
                                }
                            }
                        }

                        srm.Close();
                    }
                }

                // Reservation rows set the table icon by status. Tablenr must equal the plan text
                // exactly for the table to be found.
                if (clsVariablen.IsReservierung && dtRes != null)
                {
                    foreach (DataRow row in dtRes.Rows)
                    {
                        if (hashTables.Contains(row["Tablenr"].ToString()))
                        {
                            string status = row["Status"].ToString();
                            ListItem item = (ListItem)hashTables[row["Tablenr"].ToString()];
                            item.Cells[TABLE_ICON_CELL].Value = Device.Resources.Images[GetImageRes(status)];
                            vglResTables.Add(item);
                        }
                    }
                }
            }
            catch (IOException ioEx)
            {
                // IO and other errors are only logged, and the tables coloured so far keep their
                // state.
                clsVariablen._logger.ErrorException("RefreshOpenTables-TischplanG-IO-Exception", ioEx);
            }
            catch (Exception ex3)
            {
                clsVariablen._logger.ErrorException("RefreshOpenTables-TischplanG-Exception", ex3);
            }

        }

        private int GetImageRes(string status)
        {
            // Status A, V and U give the open-reservation icon, N gives IMG_RES, and E or any
            // other value gives the normal table icon.
            switch (status)
            {
                case "A":
                    return frmTischplanG.IMG_RESOPEN;
                case "N":
                    return frmTischplanG.IMG_RES;
                case "V":
                    return frmTischplanG.IMG_RESOPEN;
                case "U":
                    return frmTischplanG.IMG_RESOPEN;
                case "E":
                    return frmTischplanG.IMG_TABLE2;
                default:
                    return frmTischplanG.IMG_TABLE2;
            }
        }

        private string GetStatusString(string status)
        {
            // Turns a reservation status code into the German text shown in the info message.
            // Unknown codes give "kein Status".
            switch (status)
            {
                case "A":
                    return "Offen";
                case "N":
                    return "Angekommen";
                case "V":
                    return "Verspätet";
                case "U":
                    return "Überfällig";
                case "E":
                    return "hat sich erledigt";
                default:
                    return "kein Status";
            }
        }

        /// <summary>
        /// OM1 wird mit Tischnummer auf entsprechenden Editfeld ausgewählt/aufgerufen
        /// </summary>
        private void tiList1_CellButtonClick(object sender, ListCellButtonClickEventArgs e)
        {
            vglDateTime = DateTime.Now;
            try
            {
                // Items without a tag are ignored.
                if (e != null)
                {
                    if (e.Item.Tag != null)
                    {
                        // In info mode the first dtRes row whose Tablenr equals the tag supplies
                        // the status, start time and names. Without a match the default text is
                        // shown. No table is selected either way.
                        if (clsVariablen.IsReservierung && isResInfo)
                        {
                            string msg = "Keine Reservierung vorhanden";

                            foreach (DataRow row in dtRes.Rows)
                            {
                                if (row["Tablenr"].ToString() == e.Item.Tag.ToString())
                                {
                                    string name = row["Name"].ToString();
                                    string vorname = row["Vorname"].ToString();

                                    // TimeFrom is parsed from its string form with the current
                                    // culture.
                                    DateTime timeFrom = DateTime.Parse(row["TimeFrom"].ToString());

                                    string status = GetStatusString(row["Status"].ToString());

                                    msg = "Status: " + status + System.Environment.NewLine + "Reservierung ab : " + timeFrom.ToShortTimeString() + System.Environment.NewLine + name + " " + vorname;

                                    break;
                                }
                            }

                            MessageBox.Show(_device, msg);
                            return;
                        }

                        // Gap entries are placeholders and select nothing.
                        if (e.Item.Tag.ToString() == "X") return;

                        // Blocks a second table request until Shown clears the flag.
                        if (_isInAction) return;
                        _isInAction = true;

                        this.tischnummer = clsHelpFunc.ConvStringToString16Stellen(e.Item.Tag.ToString());

                        OrdermanFilePCOM.WriteOrdermanFile(this.tischnummer, _ws);
                        // The table number goes to the till as 16 digits in hundredths, and the
                        // same string is kept as the current table; a sub-table tag such as
                        // "12.05" gives 0000000000001205.
                        this._omdaten.Tischnummer = Int64.Parse(this.tischnummer);
                        this.Hide();
                    }
                }
            }
            catch (Exception ex)
            {
                #region Fehlercode
                // Any error ends the screen with a logoff request instead of a table selection.
                OrdermanFilePCOM.WriteOrdermanFile("T-KE", _ws);
                this.Hide();
                #endregion
            }
        }

        /// <summary>
        /// Bildschirmaufteilung
        /// </summary>
        private void btnBuDisp_Click(object sender, EventArgs e)
        {
            try
            {
                // Writes T-BUDISP only once per showing and then hides.
                if (_isInAction) return;
                _isInAction = true;

                OrdermanFilePCOM.WriteOrdermanFile("T-BUDISP", _ws);
                this.Hide();
            }
            catch (Exception ex)
            {
                #region Fehlercode
                OrdermanFilePCOM.WriteOrdermanFile("T-KE", _ws);
                this.Hide();
                #endregion
            }
        }

        /// <summary>
        /// NFC- oder OC-Read, je nach Omandrv-Version und Verfügbarkeit des Readers.
        /// </summary>
        void btnResInfo_Click(object sender, EventArgs e)
        {
            // Nothing happens unless ShowOrderCardButton is set. The form and button stay disabled
            // until the NFC or order card result handler re-enables them.
            if (_omdaten.ShowOrderCardButton)
            {
                this.btnNFC.Enabled = false;
                this.Enabled = false;

                if (Sol.IsNFCReaderAvailable && !clsVariablen.useOrdercard)
                {
                    nfcread = false;
                    // The NFC read waits Timeout seconds. The value is cast to byte, so anything
                    // above 255 wraps.
                    this.nfc.ReadUID((byte)Timeout);
                }
                else
                    Sol.OrderCard.Enable(5);
            }
        }

        private void btnTiOK_Click(object sender, EventArgs e)
        {
            // The postback raises PostbackComplete, which evaluates txtTischnummer.
            base.DoPostback();
        }

        private void btnTastatur_Click(object sender, EventArgs e)
        {
            vglDateTime = DateTime.Now;
            // Keyboard mode starts with "0" in the field. MaxLength 16 matches the 16-digit format
            // the number is sent in.
            if (this.btnTastatur.Checked == true)
            {
                this.tabTischplan.Visible = false;
                this.keyboardTi.Visible = true;
                this.btnTiOK.Visible = true;
                this.txtTischnummer.Text = "0";
                this.txtTischnummer.SetFocus();
                this.txtTischnummer.MaxLength = 16;
                this.txtTischnummer.Visible = true;
                this._isTiKeyboardAktiv = true;
            }
            else
            {
                this.tabTischplan.Visible = true;
                this.keyboardTi.Visible = false;
                this.txtTischnummer.Visible = false;
                this.btnTiOK.Visible = false;
                this._isTiKeyboardAktiv = false;
            }
        }

        /// <summary>
        /// OM180 Kellner um Tischnummer zu rekorrigieren
        /// </summary>
        private void btnTiRekorr_Click(object sender, EventArgs e)
        {
            try
            {
                if (_isInAction) return;
                _isInAction = true;

                // Shown always sets tischnummer to the converted "0", so this fallback applies
                // only if the field is empty.
                if (string.IsNullOrEmpty(tischnummer))
                {
                    this.tischnummer = clsHelpFunc.ConvStringToString16Stellen("0");
                }

                OrdermanFilePCOM.WriteOrdermanFile("T-REKORR", tischnummer, _ws);
                this.Hide();
            }
            catch (Exception ex)
            {
                #region Fehlercode
                OrdermanFilePCOM.WriteOrdermanFile("T-KE", _ws);
                this.Hide();
                #endregion
            }
        }

        /// <summary>
        /// Funktionsprogramm
        /// </summary>
        private void btnTiFunkt_Click(object sender, EventArgs e)
        {
            try
            {
                if (_isInAction) return;
                _isInAction = true;

                // Writes T-FUNKT once and hides.
                OrdermanFilePCOM.WriteOrdermanFile("T-FUNKT", _ws);
                this.Hide();
            }
            catch (Exception ex)
            {
                #region Fehlercode
                OrdermanFilePCOM.WriteOrdermanFile("T-KE", _ws);
                this.Hide();
                #endregion
            }
        }

        /// <summary>
        /// Bildschirm belegter Tische
        /// </summary>
        private void btnTiBelTische_Click(object sender, EventArgs e)
        {
            try
            {
                if (_isInAction) return;
                _isInAction = true;

                // Writes T-ORDISP once and hides.
                OrdermanFilePCOM.WriteOrdermanFile("T-ORDISP", _ws);
                this.Hide();
            }
            catch (Exception ex)
            {
                #region Fehlercode
                OrdermanFilePCOM.WriteOrdermanFile("T-KE", _ws);
                this.Hide();
                #endregion
            }

        }

        private void btnTiAbmelden_Click(object sender, EventArgs e)
        {
            // In keyboard mode this button only goes back to the plan view. Otherwise it writes
            // the logoff request T-KE.
            if (_isTiKeyboardAktiv)
            {
                this.btnTastatur.Checked = false;
                this.tabTischplan.Visible = true;
                this.keyboardTi.Visible = false;
                this.txtTischnummer.Visible = false;
                this.btnTiOK.Visible = false;
                this._isTiKeyboardAktiv = false;
            }
            else
            {
                if (_isInAction) return;
                _isInAction = true;

                OrdermanFilePCOM.WriteOrdermanFile("T-KE", _ws);
                this.Hide();
            }
        }

        /// <summary>
        /// Formularanzeige-Ereignis
        /// </summary>
        void frmTischplanG_Shown(object sender, EventArgs e)
        {
            // Clearing the guard here is the only way further requests become possible after one
            // was written.
            _isInAction = false;
            vglDateTime = DateTime.Now;

            this.btnTiOK.Visible = false;
            this.btnTastatur.Checked = false;
            _isTiKeyboardAktiv = false;

            this.tabTischplan.Visible = true;

            this.keyboardTi.Visible = false;
            this.txtTischnummer.Visible = false;

            this.tischnummer = clsHelpFunc.ConvStringToString16Stellen("0");

            this.lblBedienerTG.Text = _omdaten.Bedienername;

            // Without reservations, a configured order card button is re-enabled and the
            // reservation data is dropped. With reservations, the enabled state stays as the last
            // read left it.
            if (!clsVariablen.IsReservierung)
            {
                if (_omdaten.ShowOrderCardButton)
                {
                    btnNFC.Enabled = true;
                    this.Enabled = true;
                }

                dtRes = null;
            }

            // These two buttons follow the settings in _omdaten each time the form is shown.
            this.btnTiRekorr.Visible = _omdaten.showRekorrButton;
            this.btnBuDisp.Visible = _omdaten.showBudispButton;


            // The open tables are re-read on every showing, so the colours follow the current
            // file.
            RefreshOpenTables();

            // The timer is created here if the constructor did not create it, then started. Hidden
            // stops it again.
            if (_omdaten.Nachxminutenabmelden > 0)
            {
                if (_omdaten.Nachxminutenabmelden > 0)
                {
                    if (tischTimer == null)
                    {
                        tischTimer = new System.Timers.Timer();
                        tischTimer.Interval = 1000;
                        tischTimer.Elapsed += new System.Timers.ElapsedEventHandler(tischTimer_Elapsed);
                        tischTimer.Enabled = false;
                        tischTimer.Stop();
                    }
                }
                tischTimer.Enabled = true;
                tischTimer.Start();
            }

            // OC available?
            if (Sol.OrderCard != null && _omdaten.ShowOrderCardButton)
            {
                isOrderCardOnDevice = true;
                btnNFC.Visible = true;
                Sol.OrderCard.ResultReceived -= new EventHandler<ResultEventArgs>(OrderCard_ResultReceived);
                Sol.OrderCard.ResultReceived += new EventHandler<ResultEventArgs>(OrderCard_ResultReceived);

                // NFC is used when a reader is present and order cards are not forced. The button
                // text shows which reader will run.
                if (Sol.IsNFCReaderAvailable && !clsVariablen.useOrdercard)
                {
                    nfc = Sol.DeviceService.NFC;
                    nfc.ReadUIDFinished -= new NFCReadUIDFinishedEventHandler(nfc_NFCReadUIDFinished);
                    nfc.ReadUIDFinished += new NFCReadUIDFinishedEventHandler(nfc_NFCReadUIDFinished);
                    this.btnNFC.Text = "NFC";
                }
                else
                {
                    this.btnNFC.Text = "OC";
                }

                btnNFC.Click -= new EventHandler(btnResInfo_Click);
                btnNFC.Click += new EventHandler(btnResInfo_Click);
                this.Destroying -= new EventHandler(frmTischplanG_Destroying);
                this.Destroying += new EventHandler(frmTischplanG_Destroying);
            }
            else
                btnNFC.Visible = false;
        }

        /// <summary>
        /// Fixed form name returned to the base Form class.
        /// </summary>
        protected override string GetResourceFormName()
        {
            return "frmTischplanG";
        }
    }
}
