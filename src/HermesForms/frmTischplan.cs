/*
 * Runs the handheld's table screen when no rooms are set up: the waiter types a table number and
 * confirms it, or taps a function button or presents a card, and the form writes one answer for
 * its workstation through OrdermanFilePCOM and hides itself. Buttons, the postback, the card
 * reader results and the idle timer all share _isInAction, so the first answer of a showing wins
 * and later taps are ignored. Every input also refreshes vglDateTime, which a one-second timer
 * compares against Nachxminutenabmelden to write "T-KE" on the device thread. Shown resets this
 * state and attaches the card reader handlers; Hidden stops the timer; Destroying disposes it and
 * detaches the handlers.
 */
using System;
using System.Collections.Generic;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;
using ORDERMAN.OmanDRV.Special;
using ORDERMAN.OmanDRV.Hermes.Ordercard;
using ORDERMAN.OmanDRV.Hermes.DeviceService;

namespace KassePelrivexOrdermanSol.HermesForms
{
    /// <summary>
    /// Tischplan ohne Räume (SHOW-DBOXTISCHPLAN, wenn orderman.ini keine RAUM=-Zeilen hat). Statt
    /// der Raumkacheln von frmTischplanG wird die Tischnummer über die Tastatur eingegeben; die
    /// Antworten sind dieselben wie dort: die Tischnummer in 16 Stellen, "T-KE" (Abmelden, auch
    /// nach Nachxminutenabmelden Minuten ohne Eingabe), "T-FUNKT", "T-ORDISP", "T-REKORR" mit
    /// der Tischnummer, "T-BUDISP" und "T-OC" mit der Kartennummer.
    /// </summary>
    internal class frmTischplan : Form
    {
        /// <summary>
        /// Kept for MessageBox.Show and for BeginInvoke, which moves the timer's logout onto the
        /// device's thread; Sol is this same object seen as ISol.
        /// </summary>
        private IHermesDevice _device;

        #region Steuerelemente
        private Label lblBedienerT;
        private Label lblTischnummer;
        private Textbox txtTischnummer;
        private Keyboard keyboardTi;
        private Button btnTiOK;
        private Button btnTiAbmelden;
        private Button btnTiFunkt;
        private Button btnTiBelTische;
        private Button btnTiRekorr;
        private Button btnBuDisp;
        private Button btnNFC;
        #endregion

        #region Eigenschaften

        /// <summary>
        /// Null when the device does not implement ISol; Shown checks this before any card reader
        /// is used.
        /// </summary>
        private ISol Sol { get { return _device as ISol; } }

        /// <summary>
        /// Workstation passed with every answer file, so the answer reaches the right handheld
        /// session.
        /// </summary>
        private string _ws = string.Empty;

        #endregion

        /// <summary>
        /// Shared session data: read for the waiter name, button switches and idle minutes, and
        /// written with the chosen table number.
        /// </summary>
        private OrdermanDaten _omdaten = null;

        /// <summary>
        /// Created on the first showing that has an idle time set and reused after that; only
        /// Destroying disposes it and sets it back to null.
        /// </summary>
        private System.Timers.Timer tischTimer = null;

        /// <summary>
        /// Time of the last input; every button press, postback and card result sets it, and the
        /// timer and TimerAbmelden measure the idle time from it.
        /// </summary>
        private DateTime vglDateTime;

        /// <summary>
        /// Gilt für alle Antworten; nur Shown setzt es zurück (und eine abgelehnte Eingabe), so
        /// dass jede Anzeige höchstens eine Antwort schreibt.
        /// </summary>
        private bool _isInAction = false;

        /// <summary>
        /// Gesetzt von btnTiRekorr vor dem Postback: PostbackComplete schickt dann "T-REKORR" mit
        /// der eingegebenen Tischnummer statt der Tischnummer allein.
        /// </summary>
        private bool _isRekorr = false;

        /// <summary>
        /// Set once Shown has attached the OrderCard handler, so Destroying knows there is a
        /// handler to detach.
        /// </summary>
        private bool isOrderCardOnDevice = false;

        /// <summary>
        /// Cleared before each NFC read and set by the first tag, so further results of the same
        /// read are ignored.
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
        public frmTischplan(IHermesDevice device, string workstation, OrdermanDaten omdaten)
            : base(device)
        {
            _ws = workstation;
            _omdaten = omdaten;
            _device = device;

            try
            {
                // Button handlers are attached once here, unlike the card reader handlers, which
                // Shown attaches on every showing.
                this.btnTiOK.Click += new EventHandler(btnTiOK_Click);
                this.btnTiAbmelden.Click += new EventHandler(btnTiAbmelden_Click);
                this.btnTiFunkt.Click += new EventHandler(btnTiFunkt_Click);
                this.btnTiBelTische.Click += new EventHandler(btnTiBelTische_Click);
                this.btnTiRekorr.Click += new EventHandler(btnTiRekorr_Click);
                this.btnBuDisp.Click += new EventHandler(btnBuDisp_Click);

                this.Shown += new EventHandler(frmTischplan_Shown);
                this.Hidden += new EventHandler(frmTischplan_Hidden);
                this.Destroying += new EventHandler(frmTischplan_Destroying);
                this.PostbackComplete += new EventHandler(frmTischplan_PostbackComplete);

                foreach (KeyboardLayer kl in keyboardTi.Layers)
                {
                    if (kl.Name == "numeric")
                        kl.Enabled = true;
                    else
                        kl.Enabled = false;
                }

                // Die Tischnummer geht mit 16 Stellen an die Kasse.
                this.txtTischnummer.MaxLength = 16;
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("Konstruktor", ex.Message, "frmTischplan"));
            }
        }

        /// <summary>
        /// Formularanzeige-Ereignis: jede Anzeige beginnt neu (Sperre, Leerlaufzeit, Eingabe).
        /// </summary>
        void frmTischplan_Shown(object sender, EventArgs e)
        {
            try
            {
                // A new showing may answer again, and a leftover Rekorr mode must not change the
                // next plain table number.
                _isInAction = false;
                _isRekorr = false;
                // The idle time starts over with every showing.
                vglDateTime = DateTime.Now;

                this.lblBedienerT.Text = _omdaten.Bedienername;

                this.txtTischnummer.Text = "0";
                this.txtTischnummer.SetFocus();

                // Whether Rekorr and Bildschirmaufteilung are offered is read from the session
                // data on every showing.
                this.btnTiRekorr.Visible = _omdaten.showRekorrButton;
                this.btnBuDisp.Visible = _omdaten.showBudispButton;

                // A card read disables the whole form until its result arrives, so a new showing
                // starts enabled.
                this.Enabled = true;

                // OC bzw. NFC nur, wenn der Knopf eingestellt ist und das Gerät einen Leser hat.
                if (Sol != null && Sol.OrderCard != null && _omdaten.ShowOrderCardButton)
                {
                    // Remembered for Destroying, which only detaches the reader handlers when this
                    // was set.
                    isOrderCardOnDevice = true;
                    btnNFC.Visible = true;
                    btnNFC.Enabled = true;

                    // Jeder Handler wird vor dem Anmelden abgemeldet, damit eine erneute Anzeige
                    // keine doppelten Anmeldungen hinterlässt.
                    Sol.OrderCard.ResultReceived -= new EventHandler<ResultEventArgs>(OrderCard_ResultReceived);
                    Sol.OrderCard.ResultReceived += new EventHandler<ResultEventArgs>(OrderCard_ResultReceived);

                    // NFC is used when the device has an NFC reader and OrderCard use is not
                    // forced in clsVariablen; otherwise OrderCard is used. The button text shows
                    // which one.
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

                    // Same detach-then-attach step as for the reader events, so one tap starts one
                    // read.
                    btnNFC.Click -= new EventHandler(btnNFC_Click);
                    btnNFC.Click += new EventHandler(btnNFC_Click);
                }
                else
                    btnNFC.Visible = false;

                // Abmeldetimer nur, wenn eine Leerlaufzeit eingestellt ist.
                if (_omdaten.Nachxminutenabmelden > 0)
                {
                    // One tick a second; the timer only checks elapsed time, so the logout can
                    // come up to about a second after the idle limit.
                    if (tischTimer == null)
                    {
                        tischTimer = new System.Timers.Timer();
                        tischTimer.Interval = 1000;
                        tischTimer.Elapsed += new System.Timers.ElapsedEventHandler(tischTimer_Elapsed);
                    }
                    // Restarted on every showing, because Hidden and the timer itself stop it.
                    tischTimer.Enabled = true;
                    tischTimer.Start();
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("frmTischplan_Shown", ex.Message, "frmTischplan"));
            }
        }

        /// <summary>
        /// Stopping the timer here keeps a hidden window from sending "T-KE" on its own.
        /// </summary>
        private void frmTischplan_Hidden(object sender, EventArgs e)
        {
            // Ein verstecktes Fenster meldet sich nie selbst ab.
            if (tischTimer != null)
            {
                tischTimer.Stop();
                tischTimer.Enabled = false;
            }
        }

        /// <summary>
        /// The reader objects belong to the device, not to this form, so their handlers are removed
        /// here to keep them from calling into a destroyed form.
        /// </summary>
        void frmTischplan_Destroying(object sender, EventArgs e)
        {
            if (tischTimer != null)
            {
                tischTimer.Stop();
                tischTimer.Dispose();
                tischTimer = null;
            }

            if (isOrderCardOnDevice)
            {
                Sol.OrderCard.ResultReceived -= new EventHandler<ResultEventArgs>(OrderCard_ResultReceived);

                if (nfc != null)
                    nfc.ReadUIDFinished -= new NFCReadUIDFinishedEventHandler(nfc_NFCReadUIDFinished);
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a pool thread. Stopping the timer before
        /// BeginInvoke keeps the ticks from queuing several logouts. Example: with
        /// Nachxminutenabmelden 5, the first tick at least 300 seconds after the last input stops
        /// the timer and queues TimerAbmelden.
        /// </summary>
        void tischTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Der Timer prüft jede Sekunde die Zeit seit der letzten Eingabe. Die Abmeldung selbst
            // läuft im Thread des Geräts, wie alle anderen Antworten dieses Fensters.
            if ((DateTime.Now - vglDateTime).TotalMinutes >= _omdaten.Nachxminutenabmelden)
            {
                tischTimer.Stop();
                _device.BeginInvoke(new Action(TimerAbmelden), null);
            }
        }

        /// <summary>
        /// Runs on the device thread, where the form's state is handled, so it checks everything
        /// again instead of relying on the tick.
        /// </summary>
        private void TimerAbmelden()
        {
            try
            {
                // Another answer has already been written; the timer stays stopped until the next
                // Shown.
                if (_isInAction) return;

                // Wurde das Fenster inzwischen neu angezeigt, zählt die neue Leerlaufzeit.
                if ((DateTime.Now - vglDateTime).TotalMinutes < _omdaten.Nachxminutenabmelden)
                {
                    if (tischTimer != null) tischTimer.Start();
                    return;
                }
                // Set before writing, so a button tapped right after cannot add a second answer.
                _isInAction = true;

                OrdermanFilePCOM.WriteOrdermanFile("T-KE", _ws);
                this.Hide();
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("TimerAbmelden", ex.Message, "frmTischplan"));
            }
        }

        /// <summary>
        /// Fehlercode: jeder Fehler meldet den Kellner ab, statt das Fenster halb fertig stehen zu
        /// lassen.
        /// </summary>
        private void Fehlerabmeldung(string funktion, Exception ex)
        {
            // Does not touch _isInAction; the handlers that call it have either set the flag
            // already or leave it as it was.
            WriteLog.WriteLogFile(new LogFileArgs(funktion, ex.Message, "frmTischplan"));
            OrdermanFilePCOM.WriteOrdermanFile("T-KE", _ws);
            this.Hide();
        }

        private void btnTiOK_Click(object sender, EventArgs e)
        {
            // _isRekorr is cleared so that OK always sends the plain table number.
            vglDateTime = DateTime.Now;
            _isRekorr = false;
            base.DoPostback();
        }

        /// <summary>
        /// OM180 Kellner um Tischnummer zu rekorrigieren: die eingegebene Tischnummer geht mit dem
        /// Postback an PostbackComplete.
        /// </summary>
        private void btnTiRekorr_Click(object sender, EventArgs e)
        {
            vglDateTime = DateTime.Now;
            // Only marks the mode; the typed number is read later in PostbackComplete.
            _isRekorr = true;
            base.DoPostback();
        }

        /// <summary>
        /// Auswertung der über die Tastatur eingegebenen Tischnummer
        /// </summary>
        void frmTischplan_PostbackComplete(object sender, EventArgs e)
        {
            // The postback counts as input even when it is ignored because an answer was already
            // written.
            vglDateTime = DateTime.Now;

            if (_isInAction) return;
            _isInAction = true;

            try
            {
                // The text is trimmed and passed through clsHelpFunc.CheckSchweiz before anything
                // is parsed.
                string eingabe = clsHelpFunc.CheckSchweiz(this.txtTischnummer.Text.Trim());

                decimal tisch = 0;
                // Any "-" makes the input no number, so negative entries fail here and not after
                // parsing. Example: "12" gives isZahl true and tisch 12; "" and "abc" give false.
                bool isZahl = !eingabe.Contains("-") && decimal.TryParse(eingabe, out tisch);

                if (_isRekorr)
                {
                    // Cleared at once, so the mode holds only for this postback, whichever way it
                    // ends.
                    _isRekorr = false;

                    // Rekorr schickt immer 16 Stellen; ohne Tischnummer (leer oder 0) ist das 0,
                    // wie im grafischen Tischplan.
                    if (string.IsNullOrEmpty(eingabe) || (isZahl && tisch == 0))
                    {
                        OrdermanFilePCOM.WriteOrdermanFile("T-REKORR", clsHelpFunc.ConvStringToString16Stellen("0"), _ws);
                        this.Hide();
                        return;
                    }
                    // A non-number or negative entry in Rekorr mode falls through to the error
                    // message below.
                    if (isZahl && tisch > 0)
                    {
                        OrdermanFilePCOM.WriteOrdermanFile("T-REKORR", clsHelpFunc.ConvStringToString16Stellen(eingabe), _ws);
                        this.Hide();
                        return;
                    }
                }
                else
                {
                    if (isZahl && tisch > 0)
                    {
                        string tischnummer = clsHelpFunc.ConvStringToString16Stellen(eingabe);

                        // Int64.Parse turns the 16-place string into the stored number; if it
                        // fails, the catch logs the waiter out through Fehlerabmeldung.
                        this._omdaten.Tischnummer = Int64.Parse(tischnummer);

                        OrdermanFilePCOM.WriteOrdermanFile(tischnummer, _ws);
                        this.Hide();
                        return;
                    }
                }

                // Keine Zahl, negativ oder 0 als Tisch: Meldung, das Fenster bleibt offen.
                MessageBox.Show(_device, "Keine korrekte Tischnummer");
                this.txtTischnummer.Text = "0";
                this.txtTischnummer.SetFocus();
                // Releasing the lock lets the waiter correct the number and confirm again.
                _isInAction = false;
            }
            catch (Exception ex)
            {
                // An exception during evaluation writes "T-KE" instead of leaving the form open
                // with the lock held.
                Fehlerabmeldung("frmTischplan_PostbackComplete", ex);
            }
        }

        /// <summary>
        /// Bildschirmaufteilung
        /// </summary>
        private void btnBuDisp_Click(object sender, EventArgs e)
        {
            try
            {
                // The same guard as the other buttons: the first answer of a showing wins.
                if (_isInAction) return;
                _isInAction = true;

                OrdermanFilePCOM.WriteOrdermanFile("T-BUDISP", _ws);
                this.Hide();
            }
            catch (Exception ex)
            {
                Fehlerabmeldung("btnBuDisp_Click", ex);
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

                OrdermanFilePCOM.WriteOrdermanFile("T-FUNKT", _ws);
                this.Hide();
            }
            catch (Exception ex)
            {
                Fehlerabmeldung("btnTiFunkt_Click", ex);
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

                OrdermanFilePCOM.WriteOrdermanFile("T-ORDISP", _ws);
                this.Hide();
            }
            catch (Exception ex)
            {
                Fehlerabmeldung("btnTiBelTische_Click", ex);
            }
        }

        private void btnTiAbmelden_Click(object sender, EventArgs e)
        {
            try
            {
                // Unlike the other function buttons, a failure here is only logged; the form stays
                // shown and the lock stays set.
                if (_isInAction) return;
                _isInAction = true;

                OrdermanFilePCOM.WriteOrdermanFile("T-KE", _ws);
                this.Hide();
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("btnTiAbmelden_Click", ex.Message, "frmTischplan"));
            }
        }

        /// <summary>
        /// NFC- oder OC-Read, je nach Omandrv-Version und Verfügbarkeit des Readers. Das Fenster
        /// bleibt gesperrt, bis das Ergebnis kommt.
        /// </summary>
        void btnNFC_Click(object sender, EventArgs e)
        {
            // The press resets the idle time even when the form is already answering.
            vglDateTime = DateTime.Now;
            try
            {
                if (_isInAction) return;

                // The form is disabled until a reader result handler or the catch below enables it
                // again, so a second read cannot start meanwhile.
                this.btnNFC.Enabled = false;
                this.Enabled = false;

                if (Sol.IsNFCReaderAvailable && !clsVariablen.useOrdercard)
                {
                    nfcread = false;
                    // The Timeout field, in seconds, is cast to byte for ReadUID; its default is
                    // 15.
                    this.nfc.ReadUID((byte)Timeout);
                }
                else
                    Sol.OrderCard.Enable(5);
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("btnNFC_Click", ex.Message, "frmTischplan"));
                // The read could not be started, so the form must become usable again.
                this.btnNFC.Enabled = true;
                this.Enabled = true;
            }
        }

        /// <summary>
        /// Schickt die gelesene Kartennummer als Dezimalzahl, auf 18 Zeichen aufgefüllt. Eine
        /// Karte wählt keinen Tisch, daher wird die gemerkte Tischnummer 0.
        /// </summary>
        private void SendeKarte(long kartennummer)
        {
            // NFC and OrderCard results both end here, so the guard keeps a card from answering
            // after another answer.
            if (_isInAction) return;
            _isInAction = true;

            // PadRight fills with spaces up to 18 characters and does not cut longer numbers.
            // Example: 1234 becomes "1234" followed by 14 spaces.
            OrdermanFilePCOM.WriteOrdermanFile("T-OC", kartennummer.ToString().PadRight(18), _ws);
            this._omdaten.Tischnummer = 0;
            this.Hide();
        }

        // Ergebnis des NFC-Reads
        private void nfc_NFCReadUIDFinished(object sender, NFCReadUIDFinishedEventArgs e)
        {
            // A reader result counts as input for the idle timer.
            vglDateTime = DateTime.Now;

            // Nur das erste Ergebnis eines Lesevorgangs zählt.
            if (nfcread)
                return;

            string vglMsg = string.Empty;

            try
            {
                switch (e.Result)
                {
                    case ReadNFCResult.Cancelled: vglMsg = "NFC Read cancelled!"; break;
                    case ReadNFCResult.IoError: vglMsg = "NFC Read Io Error!"; break;
                    case ReadNFCResult.Testmode: vglMsg = "Setup NFC test active!"; break;
                    case ReadNFCResult.Timeout: vglMsg = "NFC read timed out!"; break;
                    case ReadNFCResult.Success:
                        // The first tag sets nfcread and cancels the running read, so no further
                        // tags of this read are handled.
                        foreach (NFCTag aTag in e.Tags)
                        {
                            nfcread = true;
                            this.nfc.CancelReadUID();

                            long b = 0;
                            try
                            {
                                Hex uidhex = new Hex(aTag.UID);
                                // Parsing with NumberStyles.HexNumber reads 16 hex digits as two's
                                // complement, so a UID with the top bit set becomes negative:
                                // "FFFFFFFFFFFFFFFF" gives -1. More digits overflow and are
                                // caught, which sets b to 0.
                                b = long.Parse(uidhex.ToStringNFC(), System.Globalization.NumberStyles.HexNumber);
                            }
                            catch (Exception)
                            {
                                b = 0;
                            }

                            if (b < 0)
                            {
                                vglMsg = "Keine gültige Karte";
                                break;
                            }

                            SendeKarte(b);
                            // This break leaves the foreach, so only the first tag is used; the
                            // next break leaves the switch case.
                            break;
                        }
                        break;
                    default:
                        vglMsg = "Unknown error!\n(Check if you use a proper version of the OmanDrv.)";
                        break;
                }
            }
            catch (Exception ex)
            {
                Fehlerabmeldung("nfc_NFCReadUIDFinished", ex);
            }

            // The message is shown after the switch and its catch, for every result that set one.
            if (!string.IsNullOrEmpty(vglMsg))
            {
                MessageBox.Show(_device, vglMsg);
            }
            // The form is enabled again whatever the result, including after a card was sent and
            // the form hidden.
            this.Enabled = true;
            this.btnNFC.Enabled = true;
        }

        // Ergebnis des Ordercardreads
        private void OrderCard_ResultReceived(object sender, ResultEventArgs e)
        {
            vglDateTime = DateTime.Now;
            try
            {
                // After a timeout nothing is sent; the form is only enabled again.
                if (!e.TimeoutOccurred)
                {
                    Hex hex = new Hex(e.TransponderId);

                    // As in the NFC path, a hex ID with the top bit set parses to a negative
                    // number, and an ID too long for a long throws and logs the waiter out through
                    // Fehlerabmeldung.
                    long transponderid = Int64.Parse(hex.ToString(), System.Globalization.NumberStyles.HexNumber);

                    SendeKarte(transponderid);
                }
            }
            catch (Exception ex)
            {
                Fehlerabmeldung("OrderCard_ResultReceived", ex);
            }

            this.btnNFC.Enabled = true;
            this.Enabled = true;
        }

        protected override string GetResourceFormName()
        {
            return "frmTischplan";
        }
    }
}
