/*
 * Holds the shared session state of the handheld ordering front end: settings flags, text buffers,
 * display lists, lookup tables, a booking counter and the payment interface. Almost all of it is
 * plain get/set properties with no logic. Other code fills and reads the same instance, so
 * whatever one caller writes is what every later reader sees. The file also defines
 * OrdermanBonsortierungArtikel, which turns a 99xx article number into a two-digit sort number,
 * and OrdermanDatenArtikel, a record for a group or article entry. Most collections start null and
 * must be assigned before use, because the constructors allocate only a few.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

using ORDERMAN.OmanDRV.Hermes.Data;
using KasseElPayInterface;

namespace KassePelrivexOrdermanSol
{
    /// <summary>
    /// Only a few properties contain logic. Bedienername normalizes its value on read, BonCounter
    /// moves only through its increment and decrement methods, and MSGBoxDaten shares its storage
    /// with Daten3.
    /// </summary>
    public class OrdermanDaten
    {
        /// <summary>
        /// Starts false and is changed only through OmBeilageWGaktiv.
        /// </summary>
        private bool omBeilageWGaktiv = false;
        private string _omLetzteWarengruppe = String.Empty;
        private string retr = String.Empty;

        /// <summary>
        /// Backing text for Daten, Daten2 and Daten3. OMDaten3 also backs MSGBoxDaten, so those two
        /// properties share one value.
        /// </summary>
        private string OMDaten = String.Empty;
        private string OMDaten2 = String.Empty;
        private string OMDaten3 = String.Empty;
        /// <summary>
        /// Has no initializer, unlike its neighbours. Only the parameterless constructor sets it to
        /// empty; the other two constructors leave it null until Daten4 is set.
        /// </summary>
        private string OMDaten4;
        /// <summary>
        /// Signature file name, with and without path, and the signature data. The name without
        /// path has no initializer and stays null until set.
        /// </summary>
        private string filenameSign = String.Empty;
        private string filenameSignWithoutPath;
        private string signStream = String.Empty;
        private string m_OMKartenZuOrdnung;
        private bool bshowArtikelNummerInList = false;
        private string zimmerPfad;
        private bool isoCardReader = false;
        /// <summary>
        /// Null until assigned through GaList, because no constructor allocates it.
        /// </summary>
        private List<string> _gaList;
        /// <summary>
        /// Starts at 0. This class only stores the value; any counting happens in callers.
        /// </summary>
        private int recCounterBeil = 0;

        /// <summary>
        /// keycode, msgboxmode, tischnummer and listindex are reset to 0 by every constructor.
        /// sutisch is not reset and starts null.
        /// </summary>
        private int keycode;
        private int msgboxmode;
        private long tischnummer;
        private int listindex;
        private string sutisch;

        /// <summary>
        /// Has no setter. It starts at 0 and changes only through IncrBonCounter and
        /// DecrBonCounter.
        /// </summary>
        private int boncounter = 0;
        /// <summary>
        /// String-keyed record sets, null until RecBeilGr is assigned.
        /// </summary>
        private Dictionary<string, RecordSet> recBeilGr;
        /// <summary>
        /// Holds a key code saved from a message box and is exposed as SaveKeyCode. It is separate
        /// from the keycode field behind KeyCode.
        /// </summary>
        private int savedKeyCode = 0;
        private string bedienername;
        /// <summary>
        /// The parameterless constructor sets it to false explicitly. The other constructors rely
        /// on the field initializer, which gives the same value.
        /// </summary>
        private bool messageempfangen = false;
        private string karteLautEinstellungen;
        private bool _beilGruppeNoBon = false;

        /// <summary>
        /// Exposed as TiposHauptBeilageIndex. It starts at 0, the default int value.
        /// </summary>
        private int tiposHauptBeilageIndex;
        /// <summary>
        /// Of these lists, only omList is allocated by the constructors. omList2, omZaList, bdList
        /// and sgList stay null until their setters run.
        /// </summary>
        private List<string> omList;
        private List<string> omList2;
        private List<string> omZaList;
        private List<string> bdList;
        private List<string> sgList;
        /// <summary>
        /// Allocated empty by every constructor, so callers can add to omListWG without a null
        /// check.
        /// </summary>
        private List<OrdermanDatenArtikel> omlistWG;
        /// <summary>
        /// These are non-generic tables: keys and values are object, so readers must cast. A
        /// missing key yields null from the indexer rather than an exception. All of them stay null
        /// until assigned.
        /// </summary>
        private Hashtable hashArtikel;
        private Hashtable hashMenuArtikel;
        private Hashtable hashBeilagen;
        /// <summary>
        /// Enumerates in ascending int key order, which SortedDictionary keeps on every insert.
        /// Passing a duplicate key to Add throws.
        /// </summary>
        private SortedDictionary<int, OrdermanBonsortierungArtikel>
                omListBS;
        private Hashtable hashRecords;
        private Hashtable hashRecordsKartenSp;
        private Hashtable hashBeilproWg;

        private string tipos1Zeile = String.Empty;

        private bool _showZaDisp = false;

        /// <summary>
        /// Is true if mensa 
        /// </summary>
        private bool isMB = false;
        /// <summary>
        /// The quantity is kept as text, not as a number. Both the initializer and the
        /// parameterless constructor set it to empty.
        /// </summary>
        private string boniermenge = String.Empty;
        private bool _printerFileOnPrinter = false;

        private bool isOrdermanCardEnabled;
        private bool isBonsortierungFormLoaded = false;
        private bool isPreisTextFensterLoaded = false;
        private string kartennamen;
        /// <summary>
        /// Only the parameterless constructor creates this table. After either string constructor,
        /// HashTabKarte is null until assigned.
        /// </summary>
        private Hashtable hashTabKarte;
        private bool karteChanged;

        /// <summary>
        /// The only flag in this class that starts true, so GetBTServicesList reads true until a
        /// caller sets it false.
        /// </summary>
        private bool getBTServicesList = true;
        private bool _merkeletztekarte = false;

        /// <summary>
        /// Public fields rather than properties, read and written directly by other code. Each
        /// starts false.
        /// </summary>
        public bool CreateMaskOK = false;

        public bool AbortOrderman = false;

        public bool RefreshMBOC = false;

        public bool showBudispButton = false;

        public bool showRekorrButton = false;

        /// <summary>
        /// Gets/sets zimmer path
        /// </summary>
        public string ZimmerPfad
        {
            get { return zimmerPfad; }
            set { zimmerPfad = value; }
        }

        public bool OmBeilageWGaktiv
        {
            get { return omBeilageWGaktiv; }
            set { omBeilageWGaktiv = value; }
        }

        public string OmLetzteWarengruppe
        {
            get { return _omLetzteWarengruppe; }
            set { _omLetzteWarengruppe = value; }
        }

        public string Retr
        {
            get { return retr; }
            set { retr = value; }
        }

        public List<string> GaList
        {
            get { return _gaList; }
            set { _gaList = value; }
        }

        public int RecCounterBeil
        {
            get { return recCounterBeil; }
            set { recCounterBeil = value; }
        }

        public Dictionary<string, RecordSet> RecBeilGr
        {
            get { return recBeilGr; }
            set { recBeilGr = value; }
        }

        public string KarteLautEinstellungen
        {
            get { return karteLautEinstellungen; }
            set { karteLautEinstellungen = value; }
        }

        public bool BeilGruppeNoBon
        {
            get { return _beilGruppeNoBon; }
            set { _beilGruppeNoBon = value; }
        }

        public SortedDictionary<int, OrdermanBonsortierungArtikel> OmListBS
        {
            get { return omListBS; }
            set { omListBS = value; }
        }

        public Hashtable HashRecords
        {
            get { return hashRecords; }
            set { hashRecords = value; }
        }

        public Hashtable HashRecordsKartenSp
        {
            get { return hashRecordsKartenSp; }
            set { hashRecordsKartenSp = value; }
        }

        public Hashtable HashBeilproWg
        {
            get { return hashBeilproWg; }
            set { hashBeilproWg = value; }
        }

        public bool ShowZaDisp
        {
            get { return _showZaDisp; }
            set { _showZaDisp = value; }
        }

        public bool IsMB
        {
            get { return isMB; }
            set { isMB = value; }
        }

        public Hashtable HashTabKarte
        {
            get { return hashTabKarte; }
            set { hashTabKarte = value; }
        }

        public bool IsOrdermanCardEnabled
        {
            get { return isOrdermanCardEnabled; }
            set { isOrdermanCardEnabled = value; }
        }

        public string Kartennamen
        {
            get { return kartennamen; }
            set { kartennamen = value; }
        }

        public bool KarteChanged
        {
            get { return karteChanged; }
            set { karteChanged = value; }
        }

        private bool isFaxBeilage;

        public bool IsFaxBeilage
        {
            get { return isFaxBeilage; }
            set { isFaxBeilage = value; }
        }

        public bool PrinterFileOnPrinter
        {
            get { return _printerFileOnPrinter; }
            set { _printerFileOnPrinter = value; }
        }

        /// <summary>
        /// hashKarteBeilage, hashBeilGruppe, omlistneuebonierartikel and listBonierung start null,
        /// because no constructor allocates them.
        /// </summary>
        private Hashtable hashKarteBeilage;

        public Hashtable HashKarteBeilage
        {
            get { return hashKarteBeilage; }
            set { hashKarteBeilage = value; }
        }

        private Hashtable hashBeilGruppe;

        public Hashtable HashBeilGruppe
        {
            get { return hashBeilGruppe; }
            set { hashBeilGruppe = value; }
        }

        private List<string> omlistneuebonierartikel;

        private List<OrdermanBonierung> listBonierung;

        private bool showBetragBoniersystem = false;
        private bool showOrderCardButton = false;
        private bool _bonSortierung;
        private bool _isKundennummer;
        private string _faxArtikel;

        /// <summary>
        /// The compare dates start at DateTime.MinValue, so any real date assigned later compares
        /// greater. A caller can test against MinValue to see whether a date has been set yet.
        /// </summary>
        private DateTime _ziVglDate = DateTime.MinValue;
        private DateTime _ziVglDate2 = DateTime.MinValue;
        private DateTime _ziVglDate3 = DateTime.MinValue;
        /// <summary>
        /// Public field that stays 0 until assigned.
        /// </summary>
        public int VersionPOS;

        private bool useTischplanGrafisch = false;

        private bool m_bRefreshTischnummer = false;

        /// <summary>
        /// Null until ListZART and ListZWAE are assigned.
        /// </summary>
        private List<string> _listZART;
        private List<string> _listZWAE;

        /// <summary>
        /// 0 until set. This class only stores the value.
        /// </summary>
        private int _bonSortBegrenzung;

        /// <summary>
        /// Is true if boni system 
        /// </summary>
        public bool ShowBetragBoniersystem
        {
            get { return showBetragBoniersystem; }
            set { showBetragBoniersystem = value; }
        }

        public bool ShowOrderCardButton
        {
            get { return showOrderCardButton; }
            set { showOrderCardButton = value; }
        }

        public bool BonSortierung
        {
            get { return _bonSortierung; }
            set { _bonSortierung = value; }
        }

        public bool IsKundennummer
        {
            get { return _isKundennummer; }
            set { _isKundennummer = value; }
        }

        public string FaxArtikel
        {
            get { return _faxArtikel; }
            set { _faxArtikel = value; }
        }

        public bool UseTischplanGrafisch
        {
            get { return useTischplanGrafisch; }
            set { useTischplanGrafisch = value; }
        }

        /// <summary>
        /// Gets/sets signal to refresh tischnummer
        /// </summary>
        public bool BRefreshTischnummer
        {
            get { return m_bRefreshTischnummer; }
            set { m_bRefreshTischnummer = value; }
        }

        /// <summary>
        /// Gets/sets compare date
        /// </summary>
        public DateTime ZiVglDate
        {
            get { return _ziVglDate; }
            set { _ziVglDate = value; }
        }

        /// <summary>
        /// Gets/sets second compare date
        /// </summary>
        public DateTime ZiVglDate2
        {
            get { return _ziVglDate2; }
            set { _ziVglDate2 = value; }
        }

        /// <summary>
        /// Gets/sets third compare date
        /// </summary>
        public DateTime ZiVglDate3
        {
            get { return _ziVglDate3; }
            set { _ziVglDate3 = value; }
        }



        public List<string> SgList
        {
            get { return sgList; }
            set { sgList = value; }
        }

        public List<string> ListZART
        {
            get { return _listZART; }
            set { _listZART = value; }
        }

        public List<string> ListZWAE
        {
            get { return _listZWAE; }
            set { _listZWAE = value; }
        }

        public int BonSortBegrenzung
        {
            get { return _bonSortBegrenzung; }
            set { _bonSortBegrenzung = value; }
        }

        /// <summary>
        /// Is true if bonsortierung form is loaded
        /// </summary>
        public bool IsBonsortierungFormLoaded
        {
            get { return isBonsortierungFormLoaded; }
            set { isBonsortierungFormLoaded = value; }
        }

        /// <summary>
        /// Is true if preisTextform is loaded
        /// </summary>
        public bool IsPreisTextFensterLoaded
        {
            get { return isPreisTextFensterLoaded; }
            set { isPreisTextFensterLoaded = value; }
        }

        /// <summary>
        /// Keycode from Messagebox
        /// </summary>
        public int SaveKeyCode
        {
            get { return savedKeyCode; }
            set { savedKeyCode = value; }
        }

        /// <summary>
        /// Is signature file
        /// </summary>
        public string FilenameSign
        {
            get { return filenameSign; }
            set { filenameSign = value; }
        }

        public string FilenameSignWithoutPath
        {
            get { return filenameSignWithoutPath; }
            set { filenameSignWithoutPath = value; }
        }

        public string SignStream
        {
            get { return signStream; }
            set { signStream = value; }
        }

        /// <summary>
        /// Is boncounter
        /// </summary>
        public int BonCounter
        {
            // Read-only to callers, so the count cannot be set directly and can only be stepped by
            // one.
            get { return boncounter; }
        }

        /// <summary>
        /// Increment bon counter
        /// </summary>
        public void IncrBonCounter()
        {
            boncounter++;
        }

        public void DecrBonCounter()
        {
            // Stops at zero instead of going negative: from 1 it goes to 0, and from 0 it stays 0.
            if (boncounter > 0)
                boncounter--;
        }

        /// <summary>
        /// Show artikelnummer in list
        /// </summary>
        public bool ShowArtikelNummerInList
        {
            get { return bshowArtikelNummerInList; }
            set { bshowArtikelNummerInList = value; }
        }

        /// <summary>
        /// Paycard reader
        /// </summary>
        public bool IsoCardReader
        {
            get { return isoCardReader; }
            set { isoCardReader = value; }
        }

        /// <summary>
        /// Name des Bedieners
        /// </summary>
        public string Bedienername
        {
            get
            {
                // Normalizes on every read, while the setter stores the raw value. For example, "
                // max " reads back as "MAX", null or empty reads as empty, and a whitespace-only
                // name trims to empty. ToUpper follows the current culture.
                if (!String.IsNullOrEmpty(bedienername))
                    return bedienername.Trim().ToUpper();
                else
                    return String.Empty;
            }
            set { bedienername = value; }
        }

        private PreisText preisText;

        public PreisText PreisText
        {
            get { return preisText; }
            set { preisText = value; }
        }

        /// <summary>
        /// Settings for leaving the table and logging out. The two int fields start at 0, and this
        /// class applies no unit or range to them.
        /// </summary>
        private bool _tischNachEinerMinuteVerlassen;
        private int _tischnachxminutenverlassen;
        private int _nachxminutenabmelden;

        public bool TischNachEinerMinuteVerlassen
        {
            get { return _tischNachEinerMinuteVerlassen; }
            set { _tischNachEinerMinuteVerlassen = value; }
        }

        public int Tischnachxminutenverlassen
        {
            get { return _tischnachxminutenverlassen; }
            set { _tischnachxminutenverlassen = value; }
        }

        public int Nachxminutenabmelden
        {
            get { return _nachxminutenabmelden; }
            set { _nachxminutenabmelden = value; }
        }

        public bool Merkeletztekarte
        {
            get { return _merkeletztekarte; }
            set { _merkeletztekarte = value; }
        }

        /// <summary>
        /// Gets/sets MessageEmpfangen
        /// </summary>
        public bool MessageEmpfangen
        {
            get { return messageempfangen; }
            set { messageempfangen = value; }
        }

        /// <summary>
        /// Gets/sets tipos 1 zeile message
        /// </summary>
        public string Tipos1Zeile
        {
            get { return tipos1Zeile; }
            set { tipos1Zeile = value; }
        }

        /// <summary>
        /// Daten mit den ebenen aus der MDB ether
        /// </summary>
        public string Daten
        {
            get { return OMDaten; }
            set { OMDaten = value; }
        }

        /// <summary>
        /// Daten2 mit den ebenen aus der MDB ether
        /// </summary>
        public string Daten2
        {
            get { return OMDaten2; }
            set { OMDaten2 = value; }
        }

        /// <summary>
        /// Daten3
        /// </summary>
        public string Daten3
        {
            get { return OMDaten3; }
            set { OMDaten3 = value; }
        }

        /// <summary>
        /// Daten4
        /// </summary>
        public string Daten4
        {
            get { return OMDaten4; }
            set { OMDaten4 = value; }
        }

        /// <summary>
        /// Is true if BT services list is to be fetched
        /// </summary>
        public bool GetBTServicesList
        {
            get { return getBTServicesList; }
            set { getBTServicesList = value; }
        }

        /// <summary>
        /// Keycode fuer die Eingabe von TextEVT
        /// 0 = default
        /// 1 = OrderBemerkung
        /// 2 = TLBemerkung
        /// 3 = VLBemerkung
        /// 5 = Tischname
        /// </summary>
        public int KeyCode
        {
            get { return keycode; }
            set { keycode = value; }
        }

        /// <summary>
        /// Message box modus
        /// 0 = messagebox
        /// 1 = ajustKassenansicht
        /// 2 = show preistext
        /// 3 = show yesnobox
        /// 10 = print bonsortierung
        /// 11 = print ALLES
        /// 12 = print error message
        /// 13 = print Rechnung
        /// </summary>
        public int MsgBoxMode
        {
            get { return msgboxmode; }
            set { msgboxmode = value; }
        }

        /// <summary>
        /// Message fuer die Messagebox
        /// </summary>
        public string MSGBoxDaten
        {
            // Shares OMDaten3 with Daten3, so writing a message here replaces Daten3, and writing
            // Daten3 replaces the message.
            get { return OMDaten3; }
            set { OMDaten3 = value; }
        }

        /// <summary>
        /// Gets/sets karten zuordnung
        /// </summary>
        public string OMKartenZuOrdnung
        {
            get { return m_OMKartenZuOrdnung; }
            set { m_OMKartenZuOrdnung = value; }
        }

        /// <summary>
        /// job spooler
        /// </summary>
        public int ListIndex
        {
            get { return listindex; }
            set { listindex = value; }
        }

        /// <summary>
        /// kleine ListBox in der Kasse
        /// </summary>
        public List<string> OMList
        {
            get { return omList; }
            set { omList = value; }
        }

        /// <summary>
        /// kleine ListBox in der Kasse
        /// </summary>
        public List<string> OMList2
        {
            get { return omList2; }
            set { omList2 = value; }
        }

        public List<string> BDList
        {
            get { return bdList; }
            set { bdList = value; }
        }

        /// <summary>
        /// hashtable fuer Beilagen
        /// </summary>
        public Hashtable HashBeilagen
        {
            get { return hashBeilagen; }
            set { hashBeilagen = value; }
        }

        public List<OrdermanBonierung> ListBonierung
        {
            get { return listBonierung; }
            set { listBonierung = value; }
        }

        /// <summary>
        /// Warengruppen
        /// </summary>
        public List<OrdermanDatenArtikel> omListWG
        {
            get { return omlistWG; }
            set { omlistWG = value; }
        }

        /// <summary>
        ///Tischanzeige bei kurzen Artikelsuche 
        /// </summary>
        public long Tischnummer
        {
            get { return tischnummer; }
            set { tischnummer = value; }
        }

        /// <summary>
        /// hashtable fuer Artikelposition und Position
        /// </summary>
        public Hashtable HashArtikel
        {
            get { return hashArtikel; }
            set { hashArtikel = value; }
        }

        /// <summary>
        /// hashtable fuer Artikelposition und Position
        /// </summary>
        public Hashtable HashMenuArtikel
        {
            get { return hashMenuArtikel; }
            set { hashMenuArtikel = value; }
        }

        /// <summary>
        /// New Boniersystem
        /// Liste mit neuen bonierten Artikeln
        /// </summary>
        public List<string> OMListNeueBonierArtikel
        {
            get { return omlistneuebonierartikel; }
            set { omlistneuebonierartikel = value; }
        }

        public string SuTisch
        {
            get { return sutisch; }
            set { sutisch = value; }
        }

        /// <summary>
        /// List for zart display
        /// </summary>
        public List<string> OMZaList
        {
            get { return omZaList; }
            set { omZaList = value; }
        }

        /// <summary>
        /// Bonier menge
        /// </summary>
        public string BonierMenge
        {
            get { return boniermenge; }
            set { boniermenge = value; }
        }

        /// <summary>
        /// Index list haupt beilage
        /// </summary>
        public int TiposHauptBeilageIndex
        {
            get { return tiposHauptBeilageIndex; }
            set { tiposHauptBeilageIndex = value; }
        }

        /// <summary>
        /// Globale variable für sicherheitsabfrage
        /// </summary>
        private bool showGutscheinDaten = false;

        public bool ShowGutscheinDaten
        {
            set { showGutscheinDaten = value; }
            get { return showGutscheinDaten; }
        }

        /// <summary>
        /// PelrivexElPayInterface
        /// </summary>
        private cElPayInterface elPAYInterface;

        /// <summary>
        /// Null until a caller assigns the payment interface, because no constructor creates one.
        /// </summary>
        public cElPayInterface ElPAYInterface
        {
            get { return elPAYInterface; }
            set { elPAYInterface = value; }
        }

        private bool _elpayActiv;
        /// <summary>
        /// Allow NFC payment
        /// </summary>
        public bool ElpayActiv
        {
            get { return _elpayActiv; }
            set { _elpayActiv = value; }
        }

        /// <summary>
        /// False, the bool default, until ReadNumericNFC is set.
        /// </summary>
        private bool readNumericNFC;

        public bool ReadNumericNFC
        {
            get { return readNumericNFC; }
            set { readNumericNFC = value; }
        }


        /// <summary>
        /// The fullest initializer. Besides the shared resets, it sets OMDaten4, boniermenge and
        /// bedienername to empty, sets messageempfangen to false and creates hashTabKarte.
        /// </summary>
        public OrdermanDaten()
        {
            OMDaten = String.Empty;
            OMDaten2 = String.Empty;
            OMDaten3 = String.Empty;
            OMDaten4 = String.Empty;
            boniermenge = String.Empty;
            keycode = 0;
            msgboxmode = 0;
            listindex = 0;
            tischnummer = 0;
            omList = new List<string>();
            omlistWG = new List<OrdermanDatenArtikel>();
            bedienername = String.Empty;
            messageempfangen = false;
            hashTabKarte = new Hashtable();
        }

        /// <summary>
        /// Stores daten as Daten and resets the shared working values. Unlike the parameterless
        /// form, it leaves OMDaten4, bedienername and hashTabKarte null, though Bedienername still
        /// reads as empty.
        /// </summary>
        public OrdermanDaten(string daten)
        {
            OMDaten = daten;
            OMDaten2 = String.Empty;
            OMDaten3 = String.Empty;
            keycode = 0;
            msgboxmode = 0;
            listindex = 0;
            tischnummer = 0;
            omList = new List<string>();
            omlistWG = new List<OrdermanDatenArtikel>();
        }

        /// <summary>
        /// Same as the one-string form, but also stores daten2 as Daten2.
        /// </summary>
        public OrdermanDaten(string daten, string daten2)
        {
            OMDaten = daten;
            OMDaten2 = daten2;
            OMDaten3 = String.Empty;
            keycode = 0;
            msgboxmode = 0;
            listindex = 0;
            tischnummer = 0;
            omList = new List<string>();
            omlistWG = new List<OrdermanDatenArtikel>();
        }
    }

    /// <summary>
    /// Klasse für Sortierung der Artikel für das bonsortierungsfenster
    /// </summary>
    public class OrdermanBonsortierungArtikel
    {
        /// <summary>
        /// Bsarnr keeps the original text. Bsarnr and Bsarbez can be changed after construction,
        /// but doing so does not update Iarnr or Bsnummer.
        /// </summary>
        private String bsarnr;

        public string Bsarnr
        {
            get { return bsarnr; }
            set { bsarnr = value; }
        }
        private String bsarbez;

        public string Bsarbez
        {
            get { return bsarbez; }
            set { bsarbez = value; }
        }
        private int bsnummer;

        /// <summary>
        /// Read-only and set only by the constructor. Changing Iarnr later does not recompute it.
        /// </summary>
        public int Bsnummer
        {
            get { return bsnummer; }
        }

        /// <summary>
        /// Gets/sets Artikelsnummer
        /// </summary>
        private int iarnr = 0;

        public int Iarnr
        {
            get { return iarnr; }
            set { iarnr = value; }
        }

        /// <summary>
        /// Pads to at least two digits: 5 gives "05", 99 gives "99", 123 stays "123", and -3 gives
        /// "-03".
        /// </summary>
        public String Bonsortierungformated()
        {
            return String.Format("{0:D2}", bsnummer);
        }

        /// <summary>
        /// Initializes a new instance of the OrdermanBonsortierung class
        /// </summary>
        /// <param name="arnr">Artikelnumer als string</param>
        /// <param name="bez">Artikelname</param>
        public OrdermanBonsortierungArtikel(string arnr, string bez)
        {
            try
            {
                // The local variable shadows the field, so the field is assigned through this. The
                // sort number is the offset from 9900: for example, "9905" gives Iarnr 9905 and
                // Bsnummer 5, and numbers below 9900 give negative sort numbers.
                int iarnr = int.Parse(arnr);
                this.iarnr = iarnr;
                this.bsnummer = (iarnr - 9900);
                this.bsarnr = arnr;
                this.bsarbez = bez;
            }
            catch
            {
                // Any parse failure ends up here: null, non-numeric text, or a value outside the
                // int range. The entry then gets fixed placeholder values: number 9999, sort
                // number 99 and name "Fehler". The given bez is discarded.
                this.iarnr = 9999;
                this.bsnummer = 99;
                this.bsarnr = "9999";
                this.bsarbez = "Fehler";
            }
        }

        /// <summary>
        /// Rendert Ausgabestring nummer-bezeichnung
        /// </summary>
        public override string ToString()
        {
            // Unpadded, unlike Bonsortierungformated: sort number 5 with name Salat gives
            // "5-Salat".
            return this.bsnummer.ToString() + "-" + this.bsarbez;
        }
    }

    /// <summary>
    /// Entry type for the omListWG group list. Each constructor adds one more field to the previous
    /// one, and SparteKurz is set only by the five-argument constructor, so it stays null
    /// otherwise.
    /// </summary>
    public class OrdermanDatenArtikel
    {
        /// <summary>
        /// The parameterless constructor sets both strings to empty. The other constructors store
        /// whatever is passed, including null.
        /// </summary>
        private string WGkurz;
        private string WGbez;
        private bool WGUntergruppe;

        public OrdermanDatenArtikel()
        {
            WGkurz = String.Empty;
            WGbez = String.Empty;
            WGUntergruppe = false;
            _isArtikel = false;
        }

        public OrdermanDatenArtikel(string wgkurz, string wgbez, bool wguntergruppe)
        {
            WGkurz = wgkurz;
            WGbez = wgbez;
            WGUntergruppe = wguntergruppe;
            _isArtikel = false;
        }

        public OrdermanDatenArtikel(string wgkurz, string wgbez, bool wguntergruppe, bool isartikel)
        {
            WGkurz = wgkurz;
            WGbez = wgbez;
            WGUntergruppe = wguntergruppe;
            _isArtikel = isartikel;
        }

        public OrdermanDatenArtikel(string wgkurz, string wgbez, bool wguntergruppe, bool isartikel, string sparte)
        {
            WGkurz = wgkurz;
            WGbez = wgbez;
            WGUntergruppe = wguntergruppe;
            _isArtikel = isartikel;
            _sparteKurz = sparte;
        }

        /// <summary>
        /// Declared after the constructors, but C# still initializes it to false before any
        /// constructor body runs. Each constructor also assigns it explicitly.
        /// </summary>
        private bool _isArtikel;

        public bool IsArtikel
        {
            get { return _isArtikel; }
            set { _isArtikel = value; }
        }

        private string _sparteKurz;

        public string SparteKurz
        {
            get { return _sparteKurz; }
            set { _sparteKurz = value; }
        }

        /// <summary>
        /// Gets/Sets the WGkurz
        /// </summary>
        public string WGKurz
        {
            get { return WGkurz; }
            set { WGkurz = value; }
        }

        /// <summary>
        /// Gets/Sets the WGbez
        /// </summary>
        public string WGBez
        {
            get { return WGbez; }
            set { WGbez = value; }
        }

        /// <summary>
        /// Gets/Sets the WGUntergruppe
        /// </summary>
        public bool WGUntergruppeVorhanden
        {
            get { return WGUntergruppe; }
            set { WGUntergruppe = value; }
        }
    }
}
