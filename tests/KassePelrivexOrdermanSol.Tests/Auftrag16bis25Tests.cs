using System.Collections;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;

namespace KassePelrivexOrdermanSol.Tests
{
    /// <summary>
    /// Rows 16 to 23 and 25 of shared/jobs.md, run as the till and the waiter run them.
    /// </summary>
    public class Auftrag16bis25Tests : Kassenlauf
    {
        [Fact]
        public void Funktionsmenue()
        {
            // The plain "KARTE" entry shows "Keine Karte" because this run has no cards, and
            // tapping it then sends nothing. The code "XYZ" is not recognised, so it gets no
            // button.
            Kasse("SHOW-DBOXTISCHFUNKTIONEN", "AR|Artikel", "ZEIT|Zeiterfassung", "KARTE", "XYZ|Unbekannt");
            string bild = Bildschirm();
            Assert.Contains("btnZeit: Zeiterfassung", bild);
            Assert.Contains("btnKarte: Keine Karte", bild);
            Assert.DoesNotContain("Unbekannt", bild);
            Konsole("tap 1001 btnKarte");
            Assert.True(KeineAntwort());
            Konsole("tap 1001 btnZeit");
            Assert.Equal(new[] { "T-ZEIT" }, Antwort());

            Kasse("SHOW-DBOXTISCHFUNKTIONEN", "AR|Artikel", "ENDE|Abmelden");
            Konsole("tap 1001 btnArtikel");
            // The article answer always carries a second line with the current card's code. It is
            // empty here and "T1" in the card tests.
            Assert.Equal(new[] { "T-AR", "" }, Antwort());
        }

        [Fact]
        public void BelegteTische()
        {
            // Amounts arrive in cents (1210 shows as 12.10). The answer is the second field of the
            // chosen row, zero-padded to 16 digits: 500 becomes "0000000000000500".
            Kasse("SHOW-ORDISP", "T12|1200|EUR |4550", "T5|500|EUR |1210");
            Assert.Contains("lstOrdisp[1]: T5 | 5.00 | EUR 12.10", Bildschirm());
            Konsole("row 1001 lstOrdisp 1");
            Konsole("tap 1001 btnOK");
            Assert.Equal(new[] { "0000000000000500" }, Antwort());

            Kasse("SHOW-ORDISP");
            Konsole("tap 1001 btnOK");
            Assert.Equal(new[] { "C" }, Antwort());
        }

        [Fact]
        public void Zimmerliste()
        {
            // The shown room number has one decimal (2030 shows as 203.0), but the answer is the
            // raw field "2030".
            Kasse("REFRESH-GANAMEZI", "1015|Huber", "2030|Maier");
            Assert.Contains("lstOrdisp[1]: 203.0 | Maier", Bildschirm());
            Konsole("row 1001 lstOrdisp 1");
            Konsole("tap 1001 btnOK");
            Assert.Equal(new[] { "2030" }, Antwort());

            Kasse("REFRESH-GANAMEZI", "1015|Huber");
            Konsole("tap 1001 btnBack");
            Assert.Equal(new[] { "C" }, Antwort());

            // The room form is the table form: the tables use it next, with the device's data.
            Kasse("SHOW-ORDISP", "T7|700|EUR |990");
            // OK without a row tap takes the first row. With no rows at all (as in BelegteTische)
            // OK answers "C".
            Konsole("tap 1001 btnOK");
            Assert.Equal(new[] { "0000000000000700" }, Antwort());
        }

        [Fact]
        public void Bonabruf()
        {
            Kasse("SHOW-DBOXREDISP", "01|");
            Kasse("REFRESH-DBOXREDISP", "7|1250|EUR |1250", "8|990|EUR |0");
            Assert.Contains("lstRedisp[1]: 8 | 9.90 | EUR 0.00 (Def2)", Bildschirm());
            Konsole("row 1001 lstRedisp 0");
            Konsole("tap 1001 btnF2");
            Konsole("tap 1001 btnUp");
            // F2 followed by Up gives exactly one two-line answer; nothing else follows.
            Assert.Equal(new[] { "DRUCK", "01|2|" }, Antwort());
            Assert.True(KeineAntwort());
            Konsole("tap 1001 btnOK");
            Assert.Equal(new[] { "AENDERN", "01" }, Antwort());

            Kasse("REFRESH-DBOXREDISP", "9|100|EUR |100", "10|200|EUR |200");
            Konsole("tap 1001 btnUp");
            Assert.Equal(new[] { "BILDAUF" }, Antwort());
            Kasse("REFRESH-DBOXREDISP", "9|100|EUR |100", "10|200|EUR |200");
            Konsole("tap 1001 btnOK");
            // The second OK answers "02" where the first answered "01".
            Assert.Equal(new[] { "AENDERN", "02" }, Antwort());

            Bildschirm();
            // With "00" in the header the box offers no OK button.
            Kasse("SHOW-DBOXREDISP", "00|");
            Assert.DoesNotContain("btnOK:", Bildschirm());
            Konsole("tap 1001 btnBack");
            Assert.Equal(new[] { "C" }, Antwort());
        }

        [Fact]
        public void InterneKonten()
        {
            // The trailing space in "4711 " is not in the answer. Unlike the table list, OK
            // without a row tap only shows a hint, which "Ok" closes.
            Kasse("SHOW-KIDISP", "4711 |Personalessen", "4712|Werbung");
            Konsole("tap 1001 btnOK");
            Assert.Contains("text: Bitte ein Internes Konto", Bildschirm());
            Assert.True(KeineAntwort());
            Konsole("tap 1001 Ok");
            Konsole("row 1001 lstRedisp 0");
            Konsole("tap 1001 btnOK");
            Assert.Equal(new[] { "4711" }, Antwort());

            // The cached form shows the accounts the till sends now.
            Bildschirm();
            Kasse("SHOW-KIDISP", "5000|Chef");
            Assert.DoesNotContain("4711", Bildschirm());
            Konsole("row 1001 lstRedisp 0");
            Konsole("tap 1001 btnOK");
            Assert.Equal(new[] { "5000" }, Antwort());

            // Without accounts nothing is picked: OK only shows the hint.
            Kasse("SHOW-KIDISP");
            Konsole("tap 1001 btnOK");
            Assert.True(KeineAntwort());
        }

        [Fact]
        public void Stornogrund()
        {
            // Without reasons loaded by REFRESH-ARSG the box answers at once, with no tap needed.
            Kasse("SHOW-DBOXSTORNOGRUND");
            Assert.Equal(new[] { "OK", "Kein Stornogrund vorhanden" }, Antwort());

            Kasse("REFRESH-ARSG", "Falsch boniert", "Gast reklamiert");
            Kasse("SHOW-DBOXSTORNOGRUND");
            Assert.Contains("lstRedisp[1]: Gast reklamiert", Bildschirm());
            Konsole("tap 1001 btnOK");
            Assert.True(KeineAntwort());
            Konsole("tap 1001 Ok");
            Konsole("row 1001 lstRedisp 1");
            Konsole("tap 1001 btnOK");
            Assert.Equal(new[] { "OK", "Gast reklamiert|" }, Antwort());

            // The earlier selection is not kept, so OK without a new row tap sends nothing.
            Kasse("SHOW-DBOXSTORNOGRUND");
            Konsole("tap 1001 btnOK");
            Assert.True(KeineAntwort());
        }

        [Fact]
        public void AuswahlMit2Und4Und5Tasten()
        {
            Kasse("SHOW-DBOX2BUTTONS", "Ja bitte", "Nein danke");
            Assert.Contains("btn2: Nein danke", Bildschirm());
            Konsole("tap 1001 btn2");
            Assert.Equal(new[] { "BUTTON2" }, Antwort());

            Bildschirm();
            // An empty label hides its button. The "CHIP" label makes btn3 start a chip read
            // instead of answering.
            Kasse("SHOW-DBOX4BUTTONS", "Bar", "Karte", "CHIP", "");
            Assert.DoesNotContain("btn4", Bildschirm());
            Konsole("tap 1001 btn3");
            // A UID with the top bit set can't be evaluated: no answer, the chip can be read again.
            Konsole("nfc 1001 F0A1B2C3D4E5F607");
            Assert.True(KeineAntwort());
            Konsole("tap 1001 Ok");
            Konsole("tap 1001 btn3");
            Konsole("nfc 1001 0A1B2C3D");
            // The UID is padded to 15 characters before the "|": 8 hex digits plus 7 spaces.
            Assert.Equal(new[] { "CHIP", "0A1B2C3D       |" }, Antwort());

            Kasse("SHOW-DBOX5BUTTONS", "A", "B", "C", "D", "E");
            Konsole("tap 1001 btn5");
            Assert.Equal(new[] { "BUTTON5" }, Antwort());

            Kasse("SHOW-DBOX5BUTTONS", "A", "B", "C", "CHIP", "E");
            // After a failed chip read the box still takes the other buttons.
            Konsole("tap 1001 btn4");
            Konsole("nfc 1001 F0A1B2C3D4E5F607");
            Assert.True(KeineAntwort());
            Konsole("tap 1001 Ok");
            Konsole("tap 1001 btn1");
            Assert.Equal(new[] { "BUTTON1" }, Antwort());
        }

        [Fact]
        public void ChipNachTastenwahlGibtNurEineAntwort()
        {
            Kasse("SHOW-DBOX4BUTTONS", "Bar", "Karte", "CHIP", "Gutschein");
            Konsole("tap 1001 btn1");
            Assert.Equal(new[] { "BUTTON1" }, Antwort());

            // The closed box still hears the NFC reader; it must not answer the chip read.
            Kasse("SHOW-DBOXREADCHIP");
            Task.Run(() => Konsole("nfc 1001 0A1B2C3D"));
            // Here the UID is padded to 18 characters: 8 hex digits plus 10 spaces, sent twice.
            Assert.Equal(new[] { "OK", "0A1B2C3D          |0A1B2C3D          " }, Antwort());
            Assert.True(KeineAntwort());
        }

        [Fact]
        public void ChipLesen()
        {
            Kasse("SHOW-DBOXREADCHIP");
            Assert.Contains("Label448: NFC wird gelesen!", Bildschirm());
            Konsole("nfc 1001 0A1B2C3D");
            Assert.Equal(new[] { "OK", "0A1B2C3D          |0A1B2C3D          " }, Antwort());

            Kasse("SHOW-DBOXREADCHIP");
            Konsole("tap 1001 btnCancel");
            Konsole("nfc 1001 11223344");
            Assert.Equal(new[] { "C" }, Antwort());
            Assert.True(KeineAntwort());

            // Nothing in the code sets ReadNumericNFC, so the test sets it on the handheld's data.
            // An 18-digit UID does not fit a long: no chip number 0, the read ends as a cancel.
            object geraete = State.GetType().GetField("_geraete", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(State);
            ((OrdermanDevice)((Hashtable)geraete)[1001]).OMDaten.ReadNumericNFC = true;
            Kasse("SHOW-DBOXREADCHIP");
            Konsole("nfc 1001 0A1B2C3D4E5F607182");
            Assert.Equal(new[] { "C" }, Antwort());
        }

        [Fact]
        public void RechnungZahlartFormularMwst()
        {
            Kasse("SHOW-DBOXRECHNUNG", "ZM1|BA|2|Bar|1", "ZM2|KA|0|Kreditkarte", "ZM3|EC|0|EC-Karte",
                "TSUMME|+|4550", "RABATT", "GS|GU|0|Gutschein", "HA|HA|0|Haus");
            string bild = Bildschirm();
            // TSUMME is in cents: 4550 shows as 45.50.
            Assert.Contains("lblRebetr: 45.50", bild);
            Assert.Contains("lstForm[1]: Formular-2 (ArtikelA2)", bild);
            Assert.Contains("btnZM4: Haus", bild);
            Konsole("tap 1001 btnRabatt");
            // The RABATT button appears only because the invoice lists "RABATT".
            Assert.Equal(new[] { "RABATT|  |2|0|" }, Antwort());
            Konsole("row 1001 lstForm 4");
            Konsole("tap 1001 btnZM4");
            Assert.Equal(new[] { "HA|HA|0|0" }, Antwort());

            Bildschirm();
            Kasse("SHOW-DBOXRECHNUNG", "ZM1|BA|2|Bar|1", "ZM2|KA|0|Kreditkarte", "ZM3|EC|0|EC-Karte");
            Assert.DoesNotContain("btnZM4", Bildschirm());
            Konsole("tap 1001 btnZM2");
            // Tapping the ZURÜCK entry closes the list without answering.
            Assert.Contains("lstAndereZa[2]: ZURÜCK", Bildschirm());
            Konsole("row 1001 lstAndereZa 2");
            Assert.DoesNotContain("btnOKAZA", Bildschirm());
            Konsole("tap 1001 btnZM2");
            Konsole("row 1001 lstAndereZa 1");
            Konsole("tap 1001 tbMwst");
            Konsole("tap 1001 btnOKAZA");
            // Tapping tbMwst before OK turns the last field to 1; without the tap it stays 0, as
            // the ZM1 answer shows.
            Assert.Equal(new[] { "ZM3|EC|2|1" }, Antwort());

            Bildschirm();
            Kasse("SHOW-DBOXRECHNUNG", "ZM1|BA|2|Bar|1");
            Assert.Contains("tbMwst: [ ] ohne MWST", Bildschirm());
            // The list of this invoice has only ZURÜCK; OK without a tapped entry sends nothing.
            Konsole("tap 1001 btnZM2");
            Konsole("tap 1001 btnOKAZA");
            Assert.True(KeineAntwort());
            Konsole("row 1001 lstAndereZa 0");
            Bildschirm();
            // Redrawing the device shows that the list is really closed.
            Konsole("show 1001");
            Assert.DoesNotContain("btnOKAZA", Bildschirm());
            Konsole("tap 1001 btnZM1");
            Assert.Equal(new[] { "ZM1|BA|2|0" }, Antwort());
        }
    }

    public class Auftrag16KartenTests : Kassenlauf
    {
        // Eleven cards: card 1's name "1#Karte1" is part of card 11's "11#Karte11".
        public Auftrag16KartenTests()
            : base(string.Concat(Enumerable.Range(1, 11).Select(i => "B-KARTE=T" + i + "|Karte" + i + "\r\nB-TAB1=Trinken|GET\r\nB-ENDE-KARTE\r\n")))
        {
        }

        [Fact]
        public void KartenwechselRundumZurErstenKarte()
        {
            Kasse("SHOW-DBOXTISCHFUNKTIONEN", "AR|Artikel", "KARTE");
            // Eleven taps on eleven cards go full circle and land on the first card again. A name
            // match would stop on card 11 instead, since "1#Karte1" is part of "11#Karte11".
            for (int i = 0; i < 11; i++)
                Konsole("tap 1001 btnKarte");
            Konsole("tap 1001 btnArtikel");
            Assert.Equal(new[] { "T-AR", "T1" }, Antwort());
        }
    }
}
