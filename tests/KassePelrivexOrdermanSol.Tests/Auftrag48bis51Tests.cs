using System;
using System.Collections;
using System.IO;
using System.Reflection;
using ORDERMAN.OmanDRV.Hermes;
using Xunit;

namespace KassePelrivexOrdermanSol.Tests
{
    /// <summary>
    /// Rows 48 to 51: the order screen, the cancel quantity, the article and card lists, the
    /// guest / waiter / cancel-reason lists. The card "Speisekarte" of orderman.ini has the tabs
    /// "Trinken" (group GET) and "Essen" (groups VOR, HPT).
    /// </summary>
    public class Auftrag48bis51Tests : Kassenlauf
    {
        /// <summary>
        /// The article file as the till writes it: unused | group | group text | article number |
        /// article text | side-dish flag.
        /// </summary>
        private static readonly string[] Artikel =
        {
            "REFRESH-ARV",
            "0001|GET|Getränke|0101|Cola 0,3|",
            "0002|GET|Getränke|0102|Wasser 0,5|",
            "0003|VOR|Vorspeisen|0201|Suppe|",
            "0004|HPT|Hauptspeisen|0301|Schnitzel|",
        };

        public Auftrag48bis51Tests()
            : base("B-KARTE=T1|Speisekarte\r\nB-TAB1=Trinken|GET\r\nB-TAB2=Essen|VOR|HPT\r\nB-ENDE-KARTE\r\n")
        {
        }

        [Fact]
        public void BonierfensterZeigtTischUndKarteUndBoniert()
        {
            Kasse(Artikel);
            Kasse("REFRESH-BEDIENER", "Maier");
            Kasse("REFRESH-TINR", "0000000000001200");
            Kasse("REFRESH-TISCH", "00001|+|0002|0101|Cola 0,3|350|J|+|1330", "00002|+|0001|0301|Schnitzel|630|N|+|1330");
            Kasse("SHOW-DBOXBONIEREN");
            string bild = Bildschirm();
            Assert.Contains("lblTisch: Tisch 12", bild);
            Assert.Contains("lblBediener: MAIER", bild);
            Assert.Contains("lstBon[1]: 1 | Schnitzel", bild);
            Assert.Contains("btnTab2: Essen", bild);
            Assert.Contains("lstArtikel[1]: Wasser 0,5", bild);

            Konsole("row 1001 lstArtikel 1");
            Assert.Equal(new[] { "BONIERUNG", "00000|+|0001|0102|00000|    |0" }, Antwort());

            // Second tab: the groups, then a group's articles, booked with a quantity; 0 is refused.
            Konsole("tap 1001 btnTab2");
            Konsole("row 1001 lstGruppen 1");
            Konsole("tap 1001 tglMenge");
            Konsole("row 1001 lstArtikel 0");
            Assert.Contains("lblText2: Schnitzel", Bildschirm());
            Konsole("text 1001 txtMenge 0");
            Konsole("tap 1001 btnOK");
            Assert.True(KeineAntwort());
            Konsole("text 1001 txtMenge 2");
            Konsole("tap 1001 btnOK");
            Assert.Equal(new[] { "BONIERUNG", "00000|+|0002|0301|00000|    |0" }, Antwort());

            // A tapped position gets a new quantity for its table position; letters and 0 are
            // refused, cancel sends nothing.
            Konsole("row 1001 lstBon 0");
            Konsole("tap 1001 Button198");
            Konsole("row 1001 lstBon 1");
            Konsole("text 1001 txtMenge abc");
            Konsole("tap 1001 btnOK");
            Konsole("text 1001 txtMenge 0");
            Konsole("tap 1001 btnOK");
            Assert.True(KeineAntwort());
            Konsole("text 1001 txtMenge 3");
            Konsole("tap 1001 btnOK");
            Assert.Equal(new[] { "UPDATETI", "+|0003|00002|" }, Antwort());

            // The till moves to another table: its empty position list clears the old one.
            Kasse("REFRESH-TINR", "0000000000001300");
            Kasse("REFRESH-TISCH");
            bild = Bildschirm();
            Assert.Contains("lblTisch: Tisch 13", bild);
            Assert.Contains("lstBon: (empty)", bild);

            Konsole("tap 1001 btnTischVerlassen");
            Assert.Equal(new[] { "T-KE" }, Antwort());
        }

        [Fact]
        public void StornomengeAntwortetOKundC()
        {
            // Without the order screen DeviceApp cancels at once.
            Kasse("SHOW-DBOXMENGESTORNO", "3");
            Assert.Equal(new[] { "C" }, Antwort());

            Kasse("SHOW-DBOXBONIEREN");
            Kasse("SHOW-DBOXMENGESTORNO", "3");
            Assert.Contains("txtMenge: 3", Bildschirm());
            Konsole("text 1001 txtMenge 5");
            Konsole("tap 1001 btnOK");
            Assert.True(KeineAntwort());
            Konsole("text 1001 txtMenge 2");
            Konsole("tap 1001 btnOK");
            Assert.Equal(new[] { "OK", "0002|" }, Antwort());

            Kasse("SHOW-DBOXMENGESTORNO", "1");
            Konsole("tap 1001 Button198");
            Assert.Equal(new[] { "C" }, Antwort());
        }

        [Fact]
        public void ArtikellistenKommenAufsGeraetUndBeimNaechstenStart()
        {
            Kasse(Artikel);
            Assert.Equal(Artikel, Lies("arv001.txt"));
            Kasse("SHOW-DBOXBONIEREN");
            Assert.Contains("lstArtikel[0]: Cola 0,3", Bildschirm());

            // The next start of the program sends the saved list again.
            Konsole("off 1001");
            State = new OrdermanState(Program.LeseIni(Path.Combine(Ordner, "orderman.ini")));
            Manager = new HermesManager();
            State.Verbinden(Manager);
            Manager.Start(null, TextWriter.Synchronized(Ausgabe));
            Konsole("on 1001");
            Kasse("SHOW-DBOXBONIEREN");
            Konsole("tap 1001 btnTab2");
            Konsole("row 1001 lstGruppen 0");
            Assert.Contains("lstArtikel[0]: Suppe", Bildschirm());

            // A line with too few fields ends the load; the lists of before stay.
            Kasse("REFRESH-ARV", "0005|GET|Getränke");
            Kasse("SHOW-DBOXBONIEREN");
            Konsole("tap 1001 btnTab1");
            Assert.Contains("lstArtikel[1]: Wasser 0,5", Bildschirm());
        }

        [Fact]
        public void GaesteBedienerStornogruendeKommenAufsGeraet()
        {
            Kasse("REFRESH-GA", "ZI12|Müller|1200|", "ZI14|Schmidt|0|");
            Kasse("SHOW-DBOXGADISP", "1");
            string bild = Bildschirm();
            Assert.Contains("lstGa[0]: Müller | 12", bild);
            Assert.DoesNotContain("Schmidt", bild);
            Konsole("row 1001 lstGa 0");
            Konsole("tap 1001 btnOK");
            Assert.Equal(new[] { "ZI12    |1200" }, Antwort());

            // A guest line without a guest count still comes into the full list.
            Kasse("REFRESH-GA", "ZI12|Müller|1200|", "ZI16|Huber");
            Kasse("SHOW-DBOXGADISP", "");
            Assert.Contains("lstGa[1]: Huber", Bildschirm());
            Konsole("row 1001 lstGa 1");
            Konsole("tap 1001 btnOK");
            Assert.Equal(new[] { "ZI16    " }, Antwort());

            // An empty list reaches the handheld as one.
            Kasse("REFRESH-BD");
            Kasse("SHOW-DBOXBDDISP");
            Assert.Contains("lstBD: (empty)", Bildschirm());
            Konsole("tap 1001 btnBDOk");
            Assert.Equal(new[] { "C" }, Antwort());
            Kasse("REFRESH-BD", "0007|Maier", "0012|Huber");
            Kasse("SHOW-DBOXBDDISP");
            Konsole("row 1001 lstBD 1");
            Konsole("tap 1001 btnBDOk");
            Assert.Equal(new[] { "OK", "0012|" }, Antwort());

            Kasse("REFRESH-ARSG", "Falsch boniert", "Gast storniert");
            Kasse("SHOW-DBOXSTORNOGRUND");
            Konsole("row 1001 lstRedisp 1");
            Konsole("tap 1001 btnOK");
            Assert.Equal(new[] { "OK", "Gast storniert|" }, Antwort());
        }

        /// <summary>
        /// The minutes come from the till (SHOW-DBOXCHEF sets Nachxminutenabmelden); one minute is
        /// the shortest, so the test moves the screen's last touch back instead of waiting.
        /// </summary>
        [Fact]
        public void BonierfensterVerlaesstTischNachAblaufDerMinuten()
        {
            Kasse("SHOW-DBOXCHEF", "Maier|1");
            Konsole("tap 1001 btnCancel");
            Assert.Equal(new[] { "C" }, Antwort());
            Kasse("SHOW-DBOXBONIEREN");
            Assert.Contains("frmBonieren", Bildschirm());

            object fenster = Feld(((OrdermanDevice)((Hashtable)Feld(State, "_geraete"))[1001]).App, "_bonierFenster");
            fenster.GetType().GetField("vglDateTime", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(fenster, DateTime.Now.AddMinutes(-2));
            Assert.Equal(new[] { "T-KE" }, Antwort());
            Konsole("show 1001");
            Assert.DoesNotContain("frmBonieren", Bildschirm());
        }

        /// <summary>
        /// Nothing in the code sets BonSortierung (a per-handheld setting without a source), so the
        /// test sets it on the handheld's data; the course articles 9901/9902 come with the list.
        /// </summary>
        [Fact]
        public void GangWirdVorDemArtikelGewaehlt()
        {
            Kasse("REFRESH-ARV", "0001|GET|Getränke|0101|Cola 0,3|", "0009|GNG|Gänge|9901|1. Gang|", "0010|GNG|Gänge|9902|2. Gang|");
            ((OrdermanDevice)((Hashtable)Feld(State, "_geraete"))[1001]).OMDaten.BonSortierung = true;
            Kasse("SHOW-DBOXBONIEREN");
            Konsole("row 1001 lstArtikel 0");
            string bild = Bildschirm();
            Assert.Contains("frmGang2", bild);
            Assert.Contains("2. Gang", bild);
            Konsole("row 1001 lstGang 1");
            Konsole("tap 1001 btnGangOk");
            Assert.Equal(new[] { "BONIERUNG", "00000|+|0001|9902|00000|    |0" }, Antwort());
        }

        private static object Feld(object o, string name)
        {
            return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }
    }
}
