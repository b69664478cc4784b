/*
 * Gathers shared constants and small types: a static class of instruction strings, several enums
 * and one event delegate. The strings are const, so assemblies that use them have the text
 * compiled in, and changing a value means rebuilding each one that reads it. The enums use default
 * numbering from zero, so reordering or inserting members changes the integer value behind every
 * later member.
 */
namespace KassePelrivexOrdermanSol
{
    /// <summary>
    /// Each value is an uppercase, hyphen-joined token, and several are prefixes of others, such as
    /// REFRESH-TISCH of REFRESH-TISCH-PGUP and SHOW-DBOXADRESSEREDRUCK of its -GADISP and -GADISPSA
    /// forms, so matching with StartsWith or Contains would confuse them and comparisons need the
    /// whole string.
    /// </summary>
    public static class clsInstructions
    {
        public const string KOMMENTAR = "KOMMENTAR";
        public const string DBOXCODE = "SHOW-DBOXCODE";
        public const string DBOXCHEF = "SHOW-DBOXCHEF";
        public const string VORSCHALTTASTE = "VORSCHALTTASTE";
        public const string TESTORDERMANEXE = "TESTORDERMANEXE";
        public const string DELDBOXCODE = "DEL-DBOXCODE";
        /// <summary>
        /// The MBOX- tokens differ only in their trailing parts, such as MBOX-YN-Q against
        /// MBOX-RC-Q, and MBOX-O-I-X extends MBOX-O-I with a third part, so one wrong letter
        /// selects a different entry.
        /// </summary>
        public const string MBOXOW = "MBOX-O-W";
        public const string MBOXOI = "MBOX-O-I";
        public const string MBOXOIX = "MBOX-O-I-X";
        public const string MBOXOQ = "MBOX-O-Q";
        public const string MBOXOC = "MBOX-O-C";
        public const string MBOXYNW = "MBOX-YN-W";
        public const string MBOXYNI = "MBOX-YN-I";
        public const string MBOXYNQ = "MBOX-YN-Q";
        public const string MBOXYNC = "MBOX-YN-C";
        public const string MBOXRCW = "MBOX-RC-W";
        public const string MBOXRCI = "MBOX-RC-I";
        public const string MBOXRCQ = "MBOX-RC-Q";
        public const string MBOXRCC = "MBOX-RC-C";
        public const string SHOWDBOXDIV = "SHOW-DBOXDIV";
        public const string DELDBOXDIV = "DEL-DBOXDIV";
        public const string LEERZ = "LEERZ";
        public const string REFRESHKENAME = "REFRESH-KENAME";
        public const string REFRESHBEDIENER = "REFRESH-BEDIENER";
        public const string REFRESHRETR = "REFRESH-RETR";
        public const string SHOWDBOXTISCHPLAN = "SHOW-DBOXTISCHPLAN";
        /// <summary>
        /// Name and text differ here: TISCHUEBERSPRINGEN holds REFRESH-TINR, while the _ALT entry
        /// holds the literal TISCHUEBERSPRINGEN, so the two compare unequal.
        /// </summary>
        public const string TISCHUEBERSPRINGEN = "REFRESH-TINR";
        public const string TISCHUEBERSPRINGEN_ALT = "TISCHUEBERSPRINGEN";
        public const string REFRESHGANAME = "REFRESH-GANAME";
        public const string REFRESHNAME = "REFRESH-NAME";
        public const string SHOWORDISP = "SHOW-ORDISP";
        public const string SHOWDBOX2BUTTONS = "SHOW-DBOX2BUTTONS";
        public const string SHOWDBOX4BUTTONS = "SHOW-DBOX4BUTTONS";
        public const string SHOWDBOX5BUTTONS = "SHOW-DBOX5BUTTONS";
        /// <summary>
        /// SHOWREDISP holds SHOW-DBOXREDISP, the same token that REFRESHREDISP uses after REFRESH-.
        /// </summary>
        public const string SHOWREDISP = "SHOW-DBOXREDISP";
        public const string REFRESHREDISP = "REFRESH-DBOXREDISP";
        public const string SHOWDBOXREADCHIP = "SHOW-DBOXREADCHIP";
        public const string SHOWDBOXBONIEREN = "SHOW-DBOXBONIEREN";
        public const string SHOWDBOXMESSAGEEMPFANGEN = "SHOW-DBOXMESSAGEEMPFANGEN";
        public const string REFRESHTISCH = "REFRESH-TISCH";
        public const string REFRESHARV = "REFRESH-ARV";
        public const string REFRESHARE = "REFRESH-ARE";
        public const string REFRESHSUTISCH = "REFRESH-SUTISCH";
        public const string REFRESHTISCHPGUP = "REFRESH-TISCH-PGUP";
        public const string REFRESHTISCHPGDN = "REFRESH-TISCH-PGDN";
        public const string SHOWDBOXREDRUCK = "SHOW-DBOXREDRUCK";
        public const string SHOWDBOXRETRZI = "SHOW-DBOXRETRZI";
        public const string REFRESHGANAMEZI = "REFRESH-GANAMEZI";
        public const string SHOWDBOXTISCHFUNKTIONEN = "SHOW-DBOXTISCHFUNKTIONEN";
        public const string SHOWDBOXSPLITT = "SHOW-DBOXSPLITT";
        public const string SHOWDBOXSPLITTMB = "SHOW-DBOXSPLITTMB";
        public const string SHOWDBOXTISCHUMBUCHEN = "SHOW-DBOXTISCHUMBUCHEN";
        public const string SHOWDBOXPREIS = "SHOW-DBOXPREIS";
        public const string SHOWDBOXARTEXT = "SHOW-DBOXARTEXT";
        public const string SHOWDBOXBEILAGEN = "SHOW-DBOXBEILAGEN";
        public const string SHOWDBOXFWBETRAG = "SHOW-DBOXFWBETRAG";
        public const string FILESPERRE = "FILESPERRE";
        public const string KEINEDATEI = "KEINEDATEI";
        /// <summary>
        /// Name and text differ: PRINTRECHNUNG holds PRINT-OMG, so searches by text will not find
        /// the name.
        /// </summary>
        public const string PRINTRECHNUNG = "PRINT-OMG";
        public const string SHOWDBOXSIGN = "SHOW-DBOXSIGN";
        public const string SHOWDBOXFAX = "SHOW-DBOXFAX";
        /// <summary>
        /// SHOWDBOXINTERNEKONTEN holds SHOW-KIDISP, whose text is unlike its name, so trace uses by
        /// the text as well as the constant.
        /// </summary>
        public const string SHOWDBOXINTERNEKONTEN = "SHOW-KIDISP";
        public const string STOPOK = "STOP-OK";
        public const string SHOWDBOXRECHNUNG = "SHOW-DBOXRECHNUNG";
        public const string REFRESHGA = "REFRESH-GA";
        public const string SHOWDBOXGADISP = "SHOW-DBOXGADISP";
        public const string INIT = "INIT";
        public const string SHOWDBOXTISCHPLANG = "SHOW-DBOXTISCHPLANG";
        public const string SHOWDBOXBUDISP = "SHOW-DBOXBUDISP";
        public const string SHOWDBOXTISCHUEB = "SHOW-DBOXTISCHUEB";
        public const string SHOWDBOXBDDISP = "SHOW-DBOXBDDISP";
        public const string REFRESHBD = "REFRESH-BD";
        public const string SHOWDBOXADRESSEREDRUCK = "SHOW-DBOXADRESSEREDRUCK";
        public const string SHOWDBOXADRESSEREDRUCKGADISP = "SHOW-DBOXADRESSEREDRUCK-GADISP";
        public const string SHOWDBOXADRESSEREDRUCKGADISPSA = "SHOW-DBOXADRESSEREDRUCK-GADISPSA";
        public const string SETFOCUSDBOXADRESSEREDRUCK = "SETFOCUS-DBOXADRESSEREDRUCK";
        public const string SHOWDBOXZLG = "SHOW-DBOXZLG";
        public const string REFRESHZLGZART = "REFRESH-ZLGZART";
        public const string REFRESHZLGWAE = "REFRESH-ZLGWAE";
        public const string SHOWDBOXANZAHLGUTSCHEINE = "SHOW-DBOXANZAHLGUTSCHEINE";
        public const string SHOWDBOXCCTRX = "SHOW-DBOXCCTRX";
        public const string SHOWDBOXCCTRXOK = "SHOW-DBOXCCTRXOK";
        public const string SHOWDBOXCCTRXREFNBRIN = "SHOW-DBOXCCTRXREFNBRIN";
        public const string SHOWDBOXCHIPVERWALTUNG = "SHOW-DBOXCHIPVERWALTUNG";
        public const string SHOWDBOXCHIPAUFWERTEN = "SHOW-DBOXCHIPAUFWERTEN";
        public const string SHOWDBOXANZAHLUNG = "SHOW-DBOXANZAHLUNG";
        public const string SHOWDBOXZADISP = "SHOW-DBOXZADISP";
        public const string DELDBOXZLG = "DEL-DBOXZLG";
        public const string SHOWDBOXMENGESTORNO = "SHOW-DBOXMENGESTORNO";
        public const string SHOWDBOXANZAHLGAESTE = "SHOW-DBOXANZAHLGAESTE";
        public const string SHOWDBOXBEILAGENGRUPPE = "SHOW-DBOXBEILAGENGRUPPE";
        public const string SHOWDBOXRABATT = "SHOW-DBOXRABATT";
        public const string SHOWDBOXGUTSCHEINNUMMER = "SHOW-DBOXGUTSCHEINNUMMER";
        public const string SHOWDBOXKUNDENNUMMER = "SHOW-DBOXKUNDENNUMMER";
        public const string SHOWDBOXPRODUKTINFO = "SHOW-DBOXPRODUKTINFO";
        public const string SHOWDBOXSTORNOGRUND = "SHOW-DBOXSTORNOGRUND";
        public const string REFRESHARSG = "REFRESH-ARSG";
        public const string SHOWDBOXMENGEBEILAGE = "SHOW-DBOXMENGEBEILAGE";
        public const string SHOWDBOXTINR = "SHOW-DBOXTINR";
    }

    /// <summary>
    /// Sparte and Sparten are separate members with values 2 and 3, so a singular or plural slip
    /// picks the other case; an unassigned field of this type reads as Alle, value 0.
    /// </summary>
    public enum TabListArt
    {
        Alle,
        Artikel,
        Sparte,
        Sparten,
        KeineDaten
        }
    
    /// <summary>
    /// Like TabListArt it starts with Alle, so a default-initialised field reads as Alle; the two
    /// are distinct types and need an explicit cast to be compared.
    /// </summary>
    public enum LastSpartenAction
    {
        Alle,
        SparteArtikel,
        Sparten
        }
    
    /// <summary>
    /// Three members numbered 0 to 2; the lower-case names mean ToString yields exactly preis, text
    /// and preistext.
    /// </summary>
    public enum PreisText {
        preis,
        text,
        preistext,
        }

    /// <summary>
    /// Follows the usual sender-plus-arguments event shape, with DisplayResultEventArgs carrying
    /// the data.
    /// </summary>
    public delegate void DisplayResultEventHandler(object sender, DisplayResultEventArgs e);

    /// <summary>
    /// Eleven members numbered 0 to 10; Redisp and RefreshRedisp are separate values, as are
    /// Dbox2Buttons, Dbox4Buttons and Dbox5Buttons, so code choosing a window must name the exact
    /// one.
    /// </summary>
    public enum MyDispWindow
    {
        Funktionen,
        Ordisp,
        Redisp,
        RefreshRedisp,
        Dbox2Buttons,
        Dbox4Buttons,
        Dbox5Buttons,
        Kidisp,
        ZiDisp,
        DboxRechnung,
        Stornogrund,
        }

    /// <summary>
    /// RECORDS is the only member and has value 0, which is also the default for the type, so an
    /// unassigned value cannot be told apart from RECORDS.
    /// </summary>
    public enum AppDataElements
    {
        RECORDS,
    }
}
