using System;
using System.Collections;
using System.Collections.Generic;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Data;
using ORDERMAN.OmanDRV.Hermes.Forms;

namespace KassePelrivexOrdermanSol.HermesForms
{
    /// <summary>
    /// Bonierfenster (SHOW-DBOXBONIEREN, REFRESH-TISCH..., REFRESH-TINR, REFRESH-BEDIENER...):
    /// zeigt Tisch, Bediener, die Tischpositionen aus OMList (mit Summe, wenn
    /// ShowBetragBoniersystem), die Reiter der Karte (HashTabKarte) und die Warengruppen und
    /// Artikel aus den heruntergeladenen Record-Sets (HashRecordsKartenSp, HashRecords).
    /// Antworten an die Kasse:
    /// "BONIERUNG" + tipos|vorz|menge4|arnr|tiposHaupt|sparte|flag (direkt, über frmUpdateMenge
    /// oder über den Gang-Dialog frmGang2), "UPDATETI" (neue Menge einer Position über
    /// frmUpdateMenge) und "T-KE" (Tisch verlassen, auch nach Ablauf des Minutentimers).
    /// DeviceApp legt das Fenster einmal pro Einschaltung an und ruft danach nur noch
    /// RefreshMaskeBon / Show auf.
    /// </summary>
    internal class frmBonieren : Form
    {
        /// <summary>
        /// Neue Position bzw. kein Hauptartikel; dieselben Platzhalter wie in frmGang2.
        /// </summary>
        private const string TIPOS_NEU = "00000";

        /// <summary>
        /// Sparte der Bonierzeile; frmGang2 schreibt immer vier Leerzeichen, damit ist die Zeile
        /// auf allen drei Wegen gleich aufgebaut.
        /// </summary>
        private const string SPARTE_LEER = "    ";

        /// <summary>
        /// Antwort für "Tisch verlassen", derselbe Code wie im Tischplan (frmTischplanG).
        /// </summary>
        private const string TISCH_VERLASSEN = "T-KE";

        #region Steuerelemente
        private Label lblTisch;
        private Label lblBediener;
        private Label lblSumme;
        private List lstBon;
        private Button btnTab1;
        private Button btnTab2;
        private Button btnTab3;
        private Button btnTab4;
        private Button btnTab5;
        private Button btnTab6;
        private Button btnTab7;
        private Button btnTab8;
        private List lstGruppen;
        private List lstArtikel;
        private ToggleButton tglMenge;
        private Button btnGang;
        private Button btnMBOC;
        private Button btnTischVerlassen;
        #endregion

        #region Variablen
        private IHermesDevice _device;
        private string _ws = string.Empty;
        private OrdermanDaten _omdaten;

        /// <summary>
        /// Sperre gegen Doppeltipp auf "Tisch verlassen" bzw. gegen ein zweites T-KE vom Timer;
        /// nur Shown setzt sie zurück.
        /// </summary>
        private bool _isInAction = false;

        /// <summary>
        /// Gesetzt in Shown, gelöscht in Hidden (Muster frmAndereZA.isWindowShown).
        /// </summary>
        private bool _isWindowShown = false;

        private System.Timers.Timer tischTimer = null;
        private DateTime vglDateTime = DateTime.Now;

        /// <summary>
        /// Die acht Reiterknöpfe in der Reihenfolge der Kartenplätze 0..7 (B-TAB1..B-TAB8).
        /// </summary>
        private Button[] _tabButtons;
        private TabListItem[] _tabs = new TabListItem[8];
        private string _aktuelleKarte = null;
        private bool _tabsAufgebaut = false;

        /// <summary>
        /// Was der gewählte Reiter zeigt (alle Gruppen, eine Gruppe, mehrere Gruppen).
        /// </summary>
        private LastSpartenAction _spartenAktion = LastSpartenAction.Alle;
        /// <summary>
        /// Zuletzt gewählter Reiter (art = ListenSelArt.Tab, index = Kartenplatz).
        /// </summary>
        private LastListAction _letzteTabAktion = null;
        /// <summary>
        /// Zuletzt gewählte Gruppe (art = ListenSelArt.Sparte oder Untergruppe, sparte = WGKurz).
        /// </summary>
        private LastListAction _letzteListAktion = null;

        /// <summary>
        /// Die Record-Sets, aus denen die Listen zuletzt gefüllt wurden; ein neuer Download ersetzt
        /// die Tabellen, dann werden die Listen neu angehängt.
        /// </summary>
        private Hashtable _geladeneRecords = null;
        private Hashtable _geladeneKartenRecords = null;

        private int _anzahlPositionen = 0;
        private string _summeAusZeilen = string.Empty;
        private long _letzteTischnummer = -1;

        /// <summary>
        /// Bonsortierung: ob für diesen Tisch schon ein Gang gewählt wurde, und der gerade offene
        /// Gang-Dialog.
        /// </summary>
        private bool _gangGewaehlt = false;
        private bool _gangAbgebrochen = false;
        private frmGang2 _gangFenster = null;

        private frmUpdateMenge _bonierMengeFenster = null;
        private frmUpdateMenge _stornoMengeFenster = null;
        private frmUpdateMenge _updateMengeFenster = null;

        /// <summary>
        /// Ein Mengen-Dialog (frmUpdateMenge) liegt über der Maske.
        /// </summary>
        private bool _mengeFensterOffen = false;
        #endregion

        #region Konstruktor
        public frmBonieren(IHermesDevice device, string ws, OrdermanDaten daten)
            : base(device)
        {
            _device = device;
            _ws = ws;
            _omdaten = daten;

            try
            {
                _tabButtons = new Button[] { btnTab1, btnTab2, btnTab3, btnTab4, btnTab5, btnTab6, btnTab7, btnTab8 };
                foreach (Button btn in _tabButtons)
                {
                    btn.Click += new EventHandler(btnTab_Click);
                }

                lstGruppen.CellButtonClick += new EventHandler<ListCellButtonClickEventArgs>(lstGruppen_CellButtonClick);
                lstArtikel.CellButtonClick += new EventHandler<ListCellButtonClickEventArgs>(lstArtikel_CellButtonClick);
                lstBon.CellButtonClick += new EventHandler<ListCellButtonClickEventArgs>(lstBon_CellButtonClick);
                tglMenge.Click += new EventHandler(tglMenge_Click);
                btnGang.Click += new EventHandler(btnGang_Click);
                btnMBOC.Click += new EventHandler(btnMBOC_Click);
                btnTischVerlassen.Click += new EventHandler(btnTischVerlassen_Click);

                this.Shown += new EventHandler(frmBonieren_Shown);
                this.Hidden += new EventHandler(frmBonieren_Hidden);

                tglMenge.Checked = false;
                btnMBOC.Visible = _omdaten.ShowOrderCardButton;
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("Konstruktor", ex.Message, "frmBonieren"));
            }
        }
        #endregion

        #region Öffentliche Methoden (DeviceApp, frmGang2)

        /// <summary>
        /// Gelesen von DeviceApp.ShowBonierfenster: nur ein nicht angezeigtes Fenster wird erneut
        /// mit Show() geöffnet.
        /// </summary>
        public bool IsWindowShown
        {
            get { return _isWindowShown; }
        }

        /// <summary>
        /// Baut die Maske aus den OrdermanDaten neu auf; DeviceApp ruft es bei jedem
        /// ShowBonierfenster (vor Show).
        /// </summary>
        public void RefreshMaskeBon()
        {
            try
            {
                lblBediener.Text = _omdaten.Bedienername;
                ZeigeTischnummer();

                // Ein anderer Tisch beginnt ohne gewählten Gang.
                if (_omdaten.Tischnummer != _letzteTischnummer)
                {
                    _letzteTischnummer = _omdaten.Tischnummer;
                    _gangGewaehlt = false;
                }

                RefreshKarte();

                // Die Positionen bringt REFRESH-TISCH(-PGUP/-PGDN), auch eine leere Liste; die
                // Anweisungen ohne Positionen (SHOW-DBOXBONIEREN, REFRESH-BEDIENER, REFRESH-TINR ...)
                // kommen ohne Liste (null) und lassen sie stehen, außer das Fenster wird neu geöffnet.
                List<string> zeilen = _omdaten.OMList;
                if (zeilen != null || !_isWindowShown)
                {
                    BaueBonliste(zeilen);
                }
                ZeigeSumme();

                btnGang.Visible = IsBonsortierungAktiv();

                // Das Fenster ist (wieder) die Maske der Kasse: der Minutentimer läuft neu an,
                // außer ein eigener Dialog liegt noch darüber. Bei einem noch nicht angezeigten
                // Fenster macht das Shown.
                if (_isWindowShown && !IsEigenerDialogOffen())
                {
                    StarteMinutenTimer();
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("RefreshMaskeBon", ex.Message, "frmBonieren"));
            }
        }

        /// <summary>
        /// REFRESH-TINR / TISCHUEBERSPRINGEN (BRefreshTischnummer): zeigt OrdermanDaten.Tischnummer.
        /// </summary>
        public void RefreshMaskeTischnummer()
        {
            try
            {
                ZeigeTischnummer();
                if (_omdaten.Tischnummer != _letzteTischnummer)
                {
                    _letzteTischnummer = _omdaten.Tischnummer;
                    _gangGewaehlt = false;
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("RefreshMaskeTischnummer", ex.Message, "frmBonieren"));
            }
        }

        /// <summary>
        /// Nach RefreshMBOC: der Order-Card-Knopf folgt ShowOrderCardButton.
        /// </summary>
        public void RefreshMBOCButton()
        {
            try
            {
                btnMBOC.Visible = _omdaten.ShowOrderCardButton;
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("RefreshMBOCButton", ex.Message, "frmBonieren"));
            }
        }

        /// <summary>
        /// SHOW-DBOXMENGESTORNO: frmUpdateMenge im Stornomodus (Vorgabe aus Daten2); es antwortet
        /// selbst mit "OK" + "NNNN|" oder "C".
        /// </summary>
        public void ShowStornoMenge()
        {
            try
            {
                StopMinutenTimer();
                if (_stornoMengeFenster == null)
                {
                    // Nur dieser Konstruktor setzt _omdaten, den der Stornomodus für Daten2
                    // braucht; _isStornomenge setzt er nicht.
                    _stornoMengeFenster = new frmUpdateMenge(_device, _ws, false, _omdaten);
                    _stornoMengeFenster._isStornomenge = true;
                    _stornoMengeFenster.Hidden += new EventHandler(stornoMengeFenster_Hidden);
                }
                _stornoMengeFenster._omdaten = _omdaten;
                _mengeFensterOffen = true;
                _stornoMengeFenster.Show();
            }
            catch (Exception ex)
            {
                // Die Kasse wartet auf eine Antwort; ohne Dialog wird wie bei fehlendem
                // Bonierfenster abgebrochen.
                WriteLog.WriteLogFile(new LogFileArgs("ShowStornoMenge", ex.Message, "frmBonieren"));
                _mengeFensterOffen = false;
                OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
            }
        }

        /// <summary>
        /// Startet den Minutentimer neu (Zeitstempel jetzt). frmGang2 ruft es beim Abbrechen.
        /// </summary>
        public void StartMinutenTimer()
        {
            // Der Gang-Dialog meldet sein Abbrechen nur über diesen Aufruf; die Maske selbst
            // startet den Timer über StarteMinutenTimer.
            if (_gangFenster != null)
            {
                _gangAbgebrochen = true;
            }
            StarteMinutenTimer();
        }

        private void StarteMinutenTimer()
        {
            try
            {
                if (GetTimeoutMinuten() <= 0)
                    return;

                if (tischTimer == null)
                {
                    tischTimer = new System.Timers.Timer();
                    tischTimer.Interval = 1000;
                    tischTimer.Elapsed += new System.Timers.ElapsedEventHandler(tischTimer_Elapsed);
                }
                vglDateTime = DateTime.Now;
                tischTimer.Enabled = true;
                tischTimer.Start();
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("StartMinutenTimer", ex.Message, "frmBonieren"));
            }
        }

        /// <summary>
        /// Hält den Minutentimer an; DeviceApp ruft es, bevor ein anderer Dialog das Fenster
        /// verdeckt.
        /// </summary>
        public void StopMinutenTimer()
        {
            try
            {
                if (tischTimer != null)
                {
                    tischTimer.Stop();
                    tischTimer.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("StopMinutenTimer", ex.Message, "frmBonieren"));
            }
        }
        #endregion

        #region Ereignisse

        private void frmBonieren_Shown(object sender, EventArgs e)
        {
            _isInAction = false;
            _isWindowShown = true;
            if (!IsEigenerDialogOffen())
            {
                StarteMinutenTimer();
            }
        }

        private void frmBonieren_Hidden(object sender, EventArgs e)
        {
            _isWindowShown = false;
            StopMinutenTimer();
        }

        /// <summary>
        /// Minutentimer (Sekundentakt, Timer-Thread): nach Ablauf der Zeit ohne Berührung wird der
        /// Tisch auf dem Gerätethread verlassen.
        /// </summary>
        private void tischTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                double minuten = GetTimeoutMinuten();
                if (minuten > 0 && (DateTime.Now - vglDateTime).TotalMinutes >= minuten)
                {
                    StopMinutenTimer();
                    _device.BeginInvoke(new Action(MinutenTimerAbgelaufen), null);
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("tischTimer_Elapsed", ex.Message, "frmBonieren"));
            }
        }

        private void MinutenTimerAbgelaufen()
        {
            try
            {
                // Ein verdeckendes Fenster hat den Timer angehalten oder das Fenster versteckt.
                if (!_isWindowShown || IsEigenerDialogOffen())
                    return;
                // Eine Berührung zwischen Timer-Thread und Gerätethread zählt noch.
                if ((DateTime.Now - vglDateTime).TotalMinutes < GetTimeoutMinuten())
                {
                    if (tischTimer != null)
                    {
                        tischTimer.Enabled = true;
                        tischTimer.Start();
                    }
                    return;
                }
                TischVerlassen();
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("MinutenTimerAbgelaufen", ex.Message, "frmBonieren"));
            }
        }

        private void btnTischVerlassen_Click(object sender, EventArgs e)
        {
            try
            {
                TischVerlassen();
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("btnTischVerlassen_Click", ex.Message, "frmBonieren"));
            }
        }

        private void btnTab_Click(object sender, EventArgs e)
        {
            try
            {
                vglDateTime = DateTime.Now;
                int index = Array.IndexOf(_tabButtons, sender as Button);
                if (index >= 0)
                {
                    ZeigeTab(index);
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("btnTab_Click", ex.Message, "frmBonieren"));
            }
        }

        /// <summary>
        /// Tipp auf eine Warengruppe: deren Artikel kommen in lstArtikel.
        /// </summary>
        private void lstGruppen_CellButtonClick(object sender, ListCellButtonClickEventArgs e)
        {
            try
            {
                vglDateTime = DateTime.Now;
                if (e.Item == null)
                    return;
                OrdermanDatenArtikel gruppe = e.Item.Tag as OrdermanDatenArtikel;
                if (gruppe != null)
                {
                    ZeigeArtikel(gruppe);
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("lstGruppen_CellButtonClick", ex.Message, "frmBonieren"));
            }
        }

        /// <summary>
        /// Tipp auf einen Artikel: bonieren.
        /// </summary>
        private void lstArtikel_CellButtonClick(object sender, ListCellButtonClickEventArgs e)
        {
            try
            {
                vglDateTime = DateTime.Now;
                if (e.Item == null)
                    return;
                OrdermanDatenArtikel artikel = e.Item.Tag as OrdermanDatenArtikel;
                if (artikel != null)
                {
                    BucheArtikel(artikel);
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("lstArtikel_CellButtonClick", ex.Message, "frmBonieren"));
            }
        }

        /// <summary>
        /// Tipp auf eine Position: frmUpdateMenge im Änderungsmodus; es antwortet selbst mit
        /// "UPDATETI" + "+|menge4|tipos|" (tipos = ListPos der Position).
        /// </summary>
        private void lstBon_CellButtonClick(object sender, ListCellButtonClickEventArgs e)
        {
            try
            {
                vglDateTime = DateTime.Now;
                BonListItem position = e.Item == null ? null : e.Item.Tag as BonListItem;
                if (_isInAction || position == null)
                    return;
                StopMinutenTimer();
                if (_updateMengeFenster == null)
                {
                    _updateMengeFenster = new frmUpdateMenge(_device, _ws, false, false);
                    _updateMengeFenster.Hidden += new EventHandler(bonierMengeFenster_Hidden);
                }
                _updateMengeFenster._uebergabe = "|" + position.ListPos + "|";
                _mengeFensterOffen = true;
                _updateMengeFenster.Show();
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("lstBon_CellButtonClick", ex.Message, "frmBonieren"));
            }
        }

        private void tglMenge_Click(object sender, EventArgs e)
        {
            vglDateTime = DateTime.Now;
        }

        private void btnGang_Click(object sender, EventArgs e)
        {
            try
            {
                vglDateTime = DateTime.Now;
                if (_isInAction)
                    return;
                if (IsBonsortierungAktiv())
                {
                    ZeigeGang();
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("btnGang_Click", ex.Message, "frmBonieren"));
            }
        }

        private void btnMBOC_Click(object sender, EventArgs e)
        {
            // Der Knopf wird nur ein- und ausgeblendet (RefreshMBOCButton); eine Antwort dafür
            // kennt der Code nicht.
            vglDateTime = DateTime.Now;
        }

        private void gangFenster_Destroying(object sender, EventArgs e)
        {
            // frmGang2 löscht IsBonsortierungFormLoaded selbst. Ohne Abbrechen hat es die
            // Bonierzeile des Gangs geschrieben: die folgenden Artikel gehen direkt.
            if (!_gangAbgebrochen)
            {
                _gangGewaehlt = true;
            }
            _gangFenster = null;
            if (_isWindowShown)
            {
                StarteMinutenTimer();
            }
        }

        private void bonierMengeFenster_Hidden(object sender, EventArgs e)
        {
            // Auch nach "Abbrechen" (keine Antwort an die Kasse) ist die Maske wieder oben.
            _mengeFensterOffen = false;
            if (_isWindowShown)
            {
                StarteMinutenTimer();
            }
        }

        private void stornoMengeFenster_Hidden(object sender, EventArgs e)
        {
            _mengeFensterOffen = false;
            if (_isWindowShown)
            {
                StarteMinutenTimer();
            }
        }
        #endregion

        #region Bonieren

        /// <summary>
        /// Bonsortierung mit Gängen (Artikel 9900-9999 in OmListBS): vor dem ersten Artikel eines
        /// Tisches öffnet frmGang2; sonst wird mit Menge (frmUpdateMenge) oder direkt eins
        /// boniert.
        /// </summary>
        private void BucheArtikel(OrdermanDatenArtikel artikel)
        {
            if (_isInAction)
                return;

            if (IsBonsortierungAktiv() && !_gangGewaehlt)
            {
                ZeigeGang();
                return;
            }

            if (tglMenge.Checked)
            {
                tglMenge.Checked = false;
                ZeigeBonierMenge(artikel);
                return;
            }

            WriteBonierungToFile(TIPOS_NEU, "+", 1, artikel.WGKurz, TIPOS_NEU, SPARTE_LEER);
        }

        private void ZeigeGang()
        {
            if (_omdaten.IsBonsortierungFormLoaded)
                return;

            StopMinutenTimer();
            _omdaten.IsBonsortierungFormLoaded = true;
            try
            {
                _gangAbgebrochen = false;
                // "Gang vorher" nur, wenn der Tisch schon Positionen hat.
                _gangFenster = new frmGang2(_device, _ws, _omdaten, _anzahlPositionen > 0, TIPOS_NEU, this, TIPOS_NEU);
                _gangFenster.Destroying += new EventHandler(gangFenster_Destroying);
                _gangFenster.Show();
            }
            catch (Exception ex)
            {
                _omdaten.IsBonsortierungFormLoaded = false;
                _gangFenster = null;
                WriteLog.WriteLogFile(new LogFileArgs("ZeigeGang", ex.Message, "frmBonieren"));
                StarteMinutenTimer();
            }
        }

        /// <summary>
        /// frmUpdateMenge im Boniermodus; es schreibt die Bonierzeile mit der eingegebenen Menge.
        /// </summary>
        private void ZeigeBonierMenge(OrdermanDatenArtikel artikel)
        {
            StopMinutenTimer();
            if (_bonierMengeFenster == null)
            {
                _bonierMengeFenster = new frmUpdateMenge(_device, _ws, true, _omdaten);
                _bonierMengeFenster.Hidden += new EventHandler(bonierMengeFenster_Hidden);
            }
            _bonierMengeFenster._isBoniermenge = true;
            _bonierMengeFenster._isStornomenge = false;
            _bonierMengeFenster.tipos = TIPOS_NEU;
            _bonierMengeFenster.vorz = "+";
            _bonierMengeFenster.arnr = artikel.WGKurz;
            _bonierMengeFenster.tiposhaupt = TIPOS_NEU;
            _bonierMengeFenster.sparte = SPARTE_LEER;
            _bonierMengeFenster.artikelbez = artikel.WGBez;
            _mengeFensterOffen = true;
            _bonierMengeFenster.Show();
        }

        /// <summary>
        /// Dieselbe Zeile wie frmGang2/frmUpdateMenge, z.B. "00000|+|0001|4711|00000|    |0".
        /// </summary>
        private void WriteBonierungToFile(string tipos, string vorzeichen, int menge, string arnr, string tiposhaupt, string sparte)
        {
            string data = tipos + "|" + vorzeichen + "|" + String.Format("{0:d4}", menge) + "|" + arnr + "|" + tiposhaupt + "|"
                          + sparte + "|0";
            OrdermanFilePCOM.WriteOrdermanFile("BONIERUNG", data, _ws);
        }

        private void TischVerlassen()
        {
            if (_isInAction)
                return;
            _isInAction = true;

            StopMinutenTimer();
            tglMenge.Checked = false;
            _gangGewaehlt = false;
            OrdermanFilePCOM.WriteOrdermanFile(TISCH_VERLASSEN, _ws);
            this.Hide();
        }

        /// <summary>
        /// Gang-Dialog oder Mengen-Dialog dieser Maske ist offen.
        /// </summary>
        private bool IsEigenerDialogOffen()
        {
            return _gangFenster != null || _mengeFensterOffen;
        }

        private bool IsBonsortierungAktiv()
        {
            return _omdaten.BonSortierung && _omdaten.OmListBS != null && _omdaten.OmListBS.Count > 0;
        }

        /// <summary>
        /// Tischnachxminutenverlassen / Nachxminutenabmelden, die kürzere der gesetzten Zeiten
        /// (wie frmSplitten); TischNachEinerMinuteVerlassen gibt eine Minute. 0 = kein Timer.
        /// </summary>
        private double GetTimeoutMinuten()
        {
            if (_omdaten.TischNachEinerMinuteVerlassen)
                return 1;

            double minuten = _omdaten.Tischnachxminutenverlassen;
            if (_omdaten.Nachxminutenabmelden > 0 && _omdaten.Tischnachxminutenverlassen <= 0)
            {
                minuten = _omdaten.Nachxminutenabmelden;
            }
            else if (_omdaten.Nachxminutenabmelden > 0 && _omdaten.Nachxminutenabmelden < _omdaten.Tischnachxminutenverlassen)
            {
                minuten = _omdaten.Nachxminutenabmelden;
            }
            return minuten;
        }
        #endregion

        #region Tisch und Positionen

        private void ZeigeTischnummer()
        {
            // Tischnummer in Hundertsteln (wie sie der Tischplan setzt): 1200 wird "12".
            lblTisch.Text = "Tisch " + clsHelpFunc.GetTischNummerFromString(String.Format("{0:D16}", _omdaten.Tischnummer));
        }

        /// <summary>
        /// Positionszeilen (OrdermanTischPosition): 0 tipos, 1 vorz, 2 menge, 3 arnr, 4 text,
        /// 5 preis (Cent), 6 gedruckt, 7/8 Vorzeichen/Betrag der Tischsumme, danach Sortierer und
        /// Art (1 Hauptartikel, 2 Beilage, 0 sonst) wie in frmSplitten.
        /// </summary>
        private void BaueBonliste(List<string> zeilen)
        {
            lstBon.Group.Clear();
            _anzahlPositionen = 0;
            _summeAusZeilen = string.Empty;
            if (zeilen == null)
                return;

            string tiposHaupt = TIPOS_NEU;
            int index = 0;
            foreach (string zeile in zeilen)
            {
                try
                {
                    if (string.IsNullOrEmpty(zeile) || zeile.Trim().Length == 0)
                        continue;

                    string[] felder = clsHelpFunc.SplittData(zeile);
                    OrdermanTischPosition position = new OrdermanTischPosition(zeile);

                    string art = string.Empty;
                    if (felder.Length >= 12)
                        art = felder[11].Trim();
                    else if (felder.Length >= 11)
                        art = felder[10].Trim();

                    cTipos ctipos;
                    if (art == "1")
                    {
                        tiposHaupt = position.TiPos;
                        ctipos = new cTipos(position.TiPos, TIPOS_NEU, zeile, true);
                    }
                    else if (art == "2")
                    {
                        ctipos = new cTipos(tiposHaupt, position.TiPos, zeile, false);
                    }
                    else
                    {
                        tiposHaupt = TIPOS_NEU;
                        ctipos = new cTipos(position.TiPos, TIPOS_NEU, zeile, false);
                    }

                    BonListItem bonItem = new BonListItem(index, position.FArbez, position.TiPos, ctipos);

                    ListItem item = new ListItem(lstBon.Group.Definition);
                    item.Tag = bonItem;
                    item.Cells[0].Value = GetMenge(felder);
                    item.Cells[1].Value = bonItem.IsBeilage ? "  " + position.FArbez : position.FArbez;
                    item.Cells[2].Value = _omdaten.ShowBetragBoniersystem ? position.FPreis : string.Empty;
                    lstBon.Group.Add(item);

                    _summeAusZeilen = GetSumme(position.TischsummeRaw);
                    index++;
                }
                catch (Exception ex)
                {
                    WriteLog.WriteLogFile(new LogFileArgs("BaueBonliste", ex.Message + " Zeile: " + zeile, "frmBonieren"));
                }
            }
            _anzahlPositionen = index;
        }

        /// <summary>
        /// Menge mit Vorzeichen, z.B. "-" und "0002" gibt "-2".
        /// </summary>
        private static string GetMenge(string[] felder)
        {
            int menge;
            string vorz = felder[1].Trim() == "-" ? "-" : string.Empty;
            if (int.TryParse(felder[2].Trim(), out menge))
                return vorz + menge.ToString();
            return vorz + felder[2].Trim();
        }

        /// <summary>
        /// "Vorzeichen|Betrag in Cent" der Tischsumme als Betrag, leer wenn nicht lesbar.
        /// </summary>
        private static string GetSumme(string tischsummeRaw)
        {
            string[] teile = clsHelpFunc.SplittData(tischsummeRaw);
            if (teile.Length < 2 || teile[1].Trim().Length == 0)
                return string.Empty;
            double d;
            if (!double.TryParse(teile[1].Trim(), out d))
                return string.Empty;
            return clsHelpFunc.ConvDoubleToString2(teile[1].Trim(), teile[0].Trim());
        }

        private void ZeigeSumme()
        {
            if (!_omdaten.ShowBetragBoniersystem)
            {
                lblSumme.Visible = false;
                return;
            }

            string summe = _summeAusZeilen;
            if (string.IsNullOrEmpty(summe) && !string.IsNullOrEmpty(_omdaten.SuTisch))
            {
                summe = _omdaten.SuTisch.Trim();
            }
            lblSumme.Text = "Summe: " + summe;
            lblSumme.Visible = true;
        }
        #endregion

        #region Karte, Reiter, Gruppen, Artikel

        /// <summary>
        /// Stellt die Karte fest und baut die Reiter neu, wenn sie gewechselt hat (KarteChanged,
        /// anderer Kartenname); nach einem neuen Download werden die Listen neu angehängt.
        /// </summary>
        private void RefreshKarte()
        {
            ErmittleKarte();

            bool neueKarte = !_tabsAufgebaut || _omdaten.KarteChanged || _aktuelleKarte != _omdaten.Kartennamen;
            bool neueDaten = !ReferenceEquals(_geladeneRecords, _omdaten.HashRecords)
                             || !ReferenceEquals(_geladeneKartenRecords, _omdaten.HashRecordsKartenSp);

            if (neueKarte)
            {
                BaueTabs();
                _omdaten.KarteChanged = false;
                _letzteListAktion = null;
                ZeigeErstenTab();
            }
            else if (neueDaten)
            {
                // Letzte Auswahl wiederherstellen.
                LastListAction gruppe = _letzteListAktion;
                if (_letzteTabAktion != null)
                    ZeigeTab(_letzteTabAktion.index);
                else
                    ZeigeErstenTab();
                if (gruppe != null && _spartenAktion != LastSpartenAction.SparteArtikel)
                {
                    OrdermanDatenArtikel wg = SucheWarengruppe(gruppe.sparte);
                    if (wg != null)
                        ZeigeArtikel(wg);
                }
            }
        }

        /// <summary>
        /// Ohne gesetzte Reiter wird die Karte aus KarteLautEinstellungen gesucht, wie in
        /// frmFunktionen (Kurzbezeichnung -> Kartenname -> Reitertabelle).
        /// </summary>
        private void ErmittleKarte()
        {
            if (_omdaten.HashTabKarte != null && _omdaten.HashTabKarte.Count > 0 && !_omdaten.KarteChanged)
                return;

            if (string.IsNullOrEmpty(_omdaten.KarteLautEinstellungen) && clsVariablen.hashKarteProWS != null
                && clsVariablen.hashKarteProWS.Contains(_ws) && clsVariablen.hashKarteProWS[_ws] != null)
            {
                _omdaten.KarteLautEinstellungen = clsVariablen.hashKarteProWS[_ws].ToString();
            }

            if (string.IsNullOrEmpty(_omdaten.KarteLautEinstellungen) || clsVariablen.hashKarteKurzBez == null
                || clsVariablen.hashKarteList == null)
                return;

            if (clsVariablen.hashKarteKurzBez.Contains(_omdaten.KarteLautEinstellungen))
            {
                string hashkarte = clsVariablen.hashKarteKurzBez[_omdaten.KarteLautEinstellungen].ToString();
                foreach (DictionaryEntry entry in clsVariablen.hashKarteList)
                {
                    if (entry.Key.ToString() == hashkarte)
                    {
                        _omdaten.HashTabKarte = (Hashtable)entry.Value;
                        _omdaten.Kartennamen = entry.Key.ToString();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Kartenplatz i (B-TAB1..8) wird TabListItem(Eintrag, Kartenname): Index =
        /// Kartenname + Reitertext ist der Schlüssel in HashRecordsKartenSp.
        /// </summary>
        private void BaueTabs()
        {
            _aktuelleKarte = _omdaten.Kartennamen;
            _tabsAufgebaut = true;
            for (int i = 0; i < 8; i++)
            {
                string eintrag = null;
                if (_omdaten.HashTabKarte != null && _omdaten.HashTabKarte.Contains(i))
                {
                    eintrag = _omdaten.HashTabKarte[i] as string;
                }
                TabListItem tab = new TabListItem(eintrag, _omdaten.Kartennamen ?? string.Empty);
                _tabs[i] = tab;

                bool sichtbar = tab.IsVisible && tab.Art != TabListArt.KeineDaten;
                _tabButtons[i].Visible = sichtbar;
                _tabButtons[i].Text = sichtbar ? tab.Bezeichnung : string.Empty;
            }
        }

        private void ZeigeErstenTab()
        {
            for (int i = 0; i < 8; i++)
            {
                if (_tabs[i] != null && _tabs[i].IsVisible && _tabs[i].Art != TabListArt.KeineDaten)
                {
                    ZeigeTab(i);
                    return;
                }
            }

            // Keine Karte: alle Warengruppen.
            _letzteTabAktion = null;
            ZeigeAlleGruppen();
        }

        private void ZeigeTab(int index)
        {
            TabListItem tab = _tabs[index];
            if (tab == null || !tab.IsVisible || tab.Art == TabListArt.KeineDaten)
                return;

            _letzteTabAktion = new LastListAction(ListenSelArt.Tab.ToString(), index);
            _letzteListAktion = null;
            MerkeDaten();

            switch (tab.Art)
            {
                case TabListArt.Sparte:
                    // Eine Gruppe: gleich ihre Artikel.
                    _spartenAktion = LastSpartenAction.SparteArtikel;
                    lstGruppen.Group.Clear();
                    OrdermanDatenArtikel wg = SucheWarengruppe(tab.Sparte.Trim());
                    if (wg != null)
                        ZeigeArtikel(wg);
                    else
                        lstArtikel.Group.Clear();
                    break;
                case TabListArt.Sparten:
                    _spartenAktion = LastSpartenAction.Sparten;
                    lstGruppen.Group.Clear();
                    lstArtikel.Group.Clear();
                    if (_omdaten.HashRecordsKartenSp != null && _omdaten.HashRecordsKartenSp.Contains(tab.Index))
                    {
                        lstGruppen.Group.Append((RecordSet)_omdaten.HashRecordsKartenSp[tab.Index]);
                    }
                    else if (tab.ListSparteOrig != null)
                    {
                        // Kartenliste nicht auf dem Gerät: dieselben Gruppen aus omListWG.
                        foreach (string sparte in tab.ListSparteOrig)
                        {
                            OrdermanDatenArtikel gruppe = SucheWarengruppe(sparte.Trim());
                            if (gruppe != null)
                                AddGruppe(gruppe);
                        }
                    }
                    break;
                default:
                    _spartenAktion = LastSpartenAction.Alle;
                    ZeigeAlleGruppen();
                    break;
            }
        }

        private void ZeigeAlleGruppen()
        {
            _spartenAktion = LastSpartenAction.Alle;
            MerkeDaten();
            lstGruppen.Group.Clear();
            lstArtikel.Group.Clear();
            if (_omdaten.omListWG == null)
                return;
            foreach (OrdermanDatenArtikel gruppe in _omdaten.omListWG)
            {
                AddGruppe(gruppe);
            }
        }

        private void AddGruppe(OrdermanDatenArtikel gruppe)
        {
            ListItem item = new ListItem(lstGruppen.Group.Definition);
            item.Cells[0].Value = gruppe.WGBez;
            item.Tag = gruppe;
            lstGruppen.Group.Add(item);
        }

        /// <summary>
        /// Die Artikel einer Warengruppe: das heruntergeladene Record-Set HashRecords[WGKurz].
        /// Gruppen mit Untergruppen-Kennzeichen ('U') bekommen beim Download keine Einträge; ihre
        /// Artikel werden hier aus HashArtikel wie beim Download aufgebaut.
        /// </summary>
        private void ZeigeArtikel(OrdermanDatenArtikel gruppe)
        {
            MerkeDaten();
            lstArtikel.Group.Clear();
            string wgKurz = gruppe.WGKurz;

            if (!gruppe.WGUntergruppeVorhanden && _omdaten.HashRecords != null && _omdaten.HashRecords.Contains(wgKurz))
            {
                _letzteListAktion = new LastListAction(ListenSelArt.Sparte.ToString(), wgKurz);
                lstArtikel.Group.Append((RecordSet)_omdaten.HashRecords[wgKurz]);
                return;
            }

            _letzteListAktion = new LastListAction(ListenSelArt.Untergruppe.ToString(), wgKurz);
            if (_omdaten.HashArtikel == null || !_omdaten.HashArtikel.Contains(wgKurz))
                return;

            List<string> artikelListe = _omdaten.HashArtikel[wgKurz] as List<string>;
            if (artikelListe == null)
                return;

            RecordDefinition definition = _device.Resources.RecordDefinitions[_omdaten.ShowArtikelNummerInList ? "Artikel" : "Artikel3"];
            foreach (string eintrag in artikelListe)
            {
                string[] artikel = clsHelpFunc.SplittData(eintrag);
                if (artikel.Length < 2)
                    continue;
                ListItem item = new ListItem(definition);
                if (_omdaten.ShowArtikelNummerInList)
                {
                    item.Cells[0].Value = artikel[0];
                    item.Cells[1].Value = artikel[1];
                }
                else
                {
                    item.Cells[0].Value = artikel[1];
                }
                item.Tag = new OrdermanDatenArtikel(artikel[0].Trim(), artikel[1].Trim(), false, true, wgKurz);
                lstArtikel.Group.Add(item);
            }
        }

        private OrdermanDatenArtikel SucheWarengruppe(string wgKurz)
        {
            if (_omdaten.omListWG == null || string.IsNullOrEmpty(wgKurz))
                return null;
            foreach (OrdermanDatenArtikel gruppe in _omdaten.omListWG)
            {
                if (gruppe.WGKurz == wgKurz)
                    return gruppe;
            }
            return null;
        }

        private void MerkeDaten()
        {
            _geladeneRecords = _omdaten.HashRecords;
            _geladeneKartenRecords = _omdaten.HashRecordsKartenSp;
        }
        #endregion

        protected override string GetResourceFormName()
        {
            return "frmBonieren";
        }
    }
}
