/*
 * Tests for the till dialogs that return typed or picked values: table handover, room, guest and
 * operator lists, payment, amounts, invoice holders, counts, numbers, bill splitting, down
 * payment, side dishes and price. Each test calls Kasse with a SHOW command and its data lines,
 * drives handheld 1001 through Konsole and reads the lines the bridge writes back through Antwort.
 * The asserts show the reply formats: a leading "OK" or a command word, fields ending in "|",
 * amounts as zero-padded digits with a separate sign, and "C" for cancel. Invalid input is checked
 * with KeineAntwort before the valid entry is made. Room and guest data come from files under om
 * or from REFRESH commands sent earlier in the same test.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace KassePelrivexOrdermanSol.Tests
{
    public class Auftrag29bis43Tests : Kassenlauf
    {
        [Fact]
        public void TischUebergabe()
        {
            // An empty first field leaves the operator blank, so OK is refused with a message and
            // no reply.
            Kasse("SHOW-DBOXTISCHUEB", "|0|2");
            Assert.Contains("Label115: Tisch Übernahme", Bildschirm());
            Konsole("tap 1001 btnOk");
            Assert.Contains("Es wurde kein Bediener eingegeben!", Bildschirm());
            Assert.True(KeineAntwort());
            Konsole("tap 1001 Ok");
            Konsole("text 1001 txtBediener 12");
            Konsole("text 1001 txtTisch 3.5");
            Konsole("tap 1001 btnOk");
            // The table 3.5 is sent times 100 in 16 digits, "0000000000000350", after operator 12.
            Assert.Equal(new[] { "OK", "12|0000000000000350|" }, Antwort());
        }

        [Fact]
        public void TischUebergabeFragtBelegteTischeUndBedienerNach()
        {
            Kasse("SHOW-DBOXTISCHUEB", "7|1200|1");
            // The given table 1200 is shown divided by 100, as 12.
            Assert.Contains("txtTisch: 12", Bildschirm());
            Konsole("tap 1001 btnBelTische");
            // The occupied-tables request carries the operator 7 from the data line.
            Assert.Equal(new[] { "ORDISP", "7|" }, Antwort());
            Kasse("SHOW-DBOXTISCHUEB", "7|1200|1");
            Konsole("tap 1001 btnBediener");
            Assert.Equal(new[] { "BDDISP" }, Antwort());
            Kasse("SHOW-DBOXTISCHUEB", "7|1200|1");
            Konsole("tap 1001 btnCancel");
            Assert.Equal(new[] { "C" }, Antwort());
        }

        [Fact]
        public void ZimmerWahl()
        {
            // Lines of kazi.txt are name, room, two unused fields and a number; "0Z1" reads this
            // file.
            File.WriteAllLines(Path.Combine(Ordner, "om", "kazi.txt"), new[] { "Zeller|3|x|x|0", "Adam|12.5|x|x|7", "Huber|20|x|x|4" }, Ansi);
            Kasse("SHOW-DBOXBUDISP", "0Z1");
            Assert.Contains("lstZimmer[0]: 3 | Zeller", Bildschirm());
            Konsole("tap 1001 btnOK");
            // OK with no row picked gives no reply.
            Assert.True(KeineAntwort());
            Konsole("tap 1001 btnRefresh");
            Assert.Contains("Label276: Sortierung nach Name\n  lstZimmer[0]: 12 | Adam", Bildschirm().Replace("\r", ""));
            Konsole("row 1001 lstZimmer 0");
            Konsole("tap 1001 btnOK");
            // The room is right-aligned to six characters and the last field padded to four
            // digits: "  12.5" and "0007".
            Assert.Equal(new[] { "  12.5|0007|" }, Antwort());

            // The changed file is locked: the retry is cancelled, the next show reads it again.
            string kazi = Path.Combine(Ordner, "om", "kazi.txt");
            // A write time in the future marks the file as changed, so the next show reads it
            // again while it is locked.
            File.SetLastWriteTime(kazi, DateTime.Now.AddMinutes(1));
            using (new FileStream(kazi, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                Kasse("SHOW-DBOXBUDISP", "0Z1");
                Assert.Contains("Wiederholen?", Bildschirm());
                Konsole("tap 1001 Cancel");
                Konsole("tap 1001 btnCancel");
                Assert.Equal(new[] { "C" }, Antwort());
            }
            Kasse("SHOW-DBOXBUDISP", "0Z1");
            // With the lock gone, the show reads the file again and the list is back in its first
            // order.
            Assert.Contains("lstZimmer[0]: 3 | Zeller", Bildschirm());
        }

        [Fact]
        public void ZimmerAusZweiterDatei()
        {
            string kazi2 = Path.Combine(Ordner, "om", "kazi2.txt");
            File.WriteAllLines(kazi2, new[] { "Berg|7|x|x|1", "Auer|30|x|x|2" }, Ansi);
            // "0Z2" reads kazi2.txt; after Refresh the list is sorted by name, so Auer comes
            // first.
            Kasse("SHOW-DBOXBUDISP", "0Z2");
            Konsole("tap 1001 btnRefresh");
            Assert.Contains("lstZimmer[0]: 30 | Auer", Bildschirm());
            Konsole("tap 1001 btnCancel");
            Assert.Equal(new[] { "C" }, Antwort());

            // The changed file is locked; the retry after it is free reads this file again.
            File.SetLastWriteTime(kazi2, DateTime.Now.AddMinutes(1));
            using (new FileStream(kazi2, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                Kasse("SHOW-DBOXBUDISP", "0Z2");
            }
            // The using block has closed before this tap, so the retry runs with the file free.
            Konsole("tap 1001 Left");
            Bildschirm();
            Konsole("tap 1001 btnRefresh");
            Assert.Contains("lstZimmer[0]: 30 | Auer", Bildschirm());
        }

        [Fact]
        public void ZimmerAusBuchungsdateiUndAbbruch()
        {
            Lege("BU001.txt", "Gruber|101|x|x|5", "Lang|102|x|x|");
            // "1" takes the rooms from BU001.txt; picking Lang, whose last field is empty, sends
            // 0000.
            Kasse("SHOW-DBOXBUDISP", "1");
            Konsole("row 1001 lstZimmer 1");
            Konsole("tap 1001 btnOK");
            Assert.Equal(new[] { "   102|0000|" }, Antwort());
            // "0N" answers "C" at once without showing the list.
            Kasse("SHOW-DBOXBUDISP", "0N");
            Assert.Equal(new[] { "C" }, Antwort());
        }

        [Fact]
        public void GastWahl()
        {
            Kasse("SHOW-DBOXGADISP", "K");
            // Before REFRESH-GA there is no guest list, so the dialog is cancelled at once with
            // CANCELGA.
            Assert.Equal(new[] { "CANCELGA" }, Antwort());
            Kasse("REFRESH-GA", "MAI|Maier|300|K", "HUB|Huber|0|S", "OTT|Otto|1200|");
            Kasse("SHOW-DBOXGADISP", "K");
            // The amount 300 is shown as 3.
            Assert.Contains("lstGa[0]: Maier | 3", Bildschirm());
            Konsole("row 1001 lstGa 0");
            Konsole("tap 1001 btnOK");
            // The guest code is padded to eight characters and the amount is sent as received.
            Assert.Equal(new[] { "MAI     |300" }, Antwort());
            Kasse("SHOW-DBOXGADISP", "1");
            Konsole("row 1001 lstGa 1");
            Konsole("tap 1001 btnOK");
            // Under "1" row 1 is Otto, and the amount 1200 is again sent as received.
            Assert.Equal(new[] { "OTT     |1200" }, Antwort());
        }

        [Fact]
        public void BedienerWahl()
        {
            Kasse("SHOW-DBOXBDDISP");
            // Without a REFRESH-BD list the dialog answers "C" at once.
            Assert.Equal(new[] { "C" }, Antwort());
            Kasse("REFRESH-BD", "7|Anna", "12|Bernd");
            Kasse("SHOW-DBOXBDDISP");
            Konsole("row 1001 lstBD 1");
            Konsole("tap 1001 btnBDOk");
            Assert.Equal(new[] { "OK", "12|" }, Antwort());
            Kasse("SHOW-DBOXBDDISP");
            Konsole("tap 1001 btnBDOk");
            // OK with no row picked cancels.
            Assert.Equal(new[] { "C" }, Antwort());
            // After a pick of row 1 the list shrinks to one row; its pick is stored.
            Kasse("REFRESH-BD", "7|Anna");
            Kasse("SHOW-DBOXBDDISP");
            Konsole("row 1001 lstBD 0");
            Konsole("tap 1001 btnBDOk");
            Assert.Equal(new[] { "OK", "7|" }, Antwort());
        }

        /// <summary>SHOW-DBOXZLG: rest 25.50, preset 10.00, tenders Bar 10.00 and Karte 2x 5.50.</summary>
        private void Zahlstand(string zahlungsart)
        {
            // An empty tender record, used to fill the tender slots that have no data.
            string leer = "||+|0|+|0|";
            Kasse("SHOW-DBOXZLG",
                "X|+|000002550|+|000001000|001000000|" + zahlungsart + "|Rest|EUR|Bar|+|000001000|+|0|EUR|Karte|+|000000550|+|2|" + leer + leer,
                leer + leer + leer + leer);
        }

        [Fact]
        public void Zahlung()
        {
            Kasse("REFRESH-ZLGZART", "BAR   Bar", "KK    Kreditkarte");
            Kasse("REFRESH-ZLGWAE", "EUR", "CHF");
            Zahlstand("Bar");
            string bild = Bildschirm();
            // The rest 000002550 is shown as 25.50 and the Karte count 2 as "2x".
            Assert.Contains("lblRebetrag: 25.50", bild);
            Assert.Contains("lblZart2: Karte 2x", bild);
            Assert.Contains("listItems[1]: KK    Kreditkarte", bild);
            Konsole("tap 1001 btnKomma");
            Konsole("tap 1001 b1");
            Konsole("tap 1001 b2");
            Konsole("tap 1001 btnOK");
            // The keys Komma, 1, 2 end in the reply amount 000001200, nine digits after the sign.
            Assert.Equal(new[] { "OK", "+|000001200|" }, Antwort());
            Zahlstand("Karte");
            Assert.Contains("lblZaart: Karte", Bildschirm());
            Konsole("tap 1001 btnMinus");
            Konsole("tap 1001 b5");
            Konsole("row 1001 listItems 1");
            // Minus and 5 give -5.00. Picking a payment type sends ZART with that type and the
            // signed amount at once, without OK.
            Assert.Equal(new[] { "ZART", "KK    Kreditkarte|-|000000500|" }, Antwort());
            Zahlstand("Karte");
            Konsole("tap 1001 btnWae");
            Konsole("row 1001 listItems 1");
            // btnWae switches the list to the REFRESH-ZLGWAE currencies, so row 1 is CHF.
            Assert.Equal(new[] { "WAE", "CHF|" }, Antwort());
            Konsole("tap 1001 btnAlteWerte");
            Assert.Equal(new[] { "ALT" }, Antwort());
            Bildschirm();
            Kasse("DEL-DBOXZLG");
            // DEL-DBOXZLG removes the payment form from the screen.
            Assert.DoesNotContain("frmAndereZA", Bildschirm());
            Zahlstand("Bar");
            Konsole("tap 1001 btnCancel");
            Assert.Equal(new[] { "C" }, Antwort());
        }

        [Fact]
        public void FremdwaehrungBetrag()
        {
            Kasse("SHOW-DBOXFWBETRAG", "+|1234");
            // The data 1234 is shown as 12.34.
            Assert.Contains("txtEingabe: 12.34", Bildschirm());
            Konsole("text 1001 txtEingabe 12x");
            Konsole("tap 1001 btnOK");
            Assert.True(KeineAntwort());
            // Invalid text is refused without a reply, and the field is reset to 0.
            Assert.Contains("txtEingabe: 0", Bildschirm());
            Konsole("text 1001 txtEingabe 45.5");
            Konsole("tap 1001 btnOK");
            // 45.5 is sent as 4550 in seven digits, after the sign.
            Assert.Equal(new[] { "+|0004550" }, Antwort());
            Kasse("SHOW-DBOXFWBETRAG", "-|500");
            Konsole("tap 1001 btnOK");
            // OK on the preset value sends it back unchanged, keeping the minus sign.
            Assert.Equal(new[] { "-|0000500" }, Antwort());
        }

        [Fact]
        public void Rechnungstraeger()
        {
            // A negative number is refused; 77 is sent with a plus sign and padded to six
            // characters.
            Kasse("SHOW-DBOXRETRZI", "0|+123");
            Konsole("text 1001 txtEingabe -5");
            Konsole("tap 1001 btnOK");
            Assert.True(KeineAntwort());
            Konsole("text 1001 txtEingabe 77");
            Konsole("tap 1001 btnOK");
            Assert.Equal(new[] { "+77   " }, Antwort());
            Kasse("REFRESH-RETR", "1|+123");
            Konsole("tap 1001 btnRetrZi");
            // After REFRESH-RETR the room button sends BUDISP with the preset value, padded to six
            // characters.
            Assert.Equal(new[] { "BUDISP|+123  " }, Antwort());
            // A refused room entry leaves no BUDISP for the corrected plain OK.
            Kasse("SHOW-DBOXRETRZI", "1|+123");
            Konsole("text 1001 txtEingabe -5");
            Konsole("tap 1001 btnRetrZi");
            Assert.True(KeineAntwort());
            Konsole("text 1001 txtEingabe 77");
            Konsole("tap 1001 btnOK");
            Assert.Equal(new[] { "+77   " }, Antwort());
            Kasse("SHOW-DBOXRETRZI", "");
            Konsole("tap 1001 btnCancel");
            // An empty data line still opens the dialog, and Cancel answers "C".
            Assert.Equal(new[] { "C" }, Antwort());
        }

        [Fact]
        public void AnzahlGutscheine()
        {
            Kasse("SHOW-DBOXANZAHLGUTSCHEINE");
            Konsole("text 1001 txtEingabe x");
            Konsole("tap 1001 btnOK");
            // A non-numeric count is refused.
            Assert.True(KeineAntwort());
            Konsole("text 1001 txtEingabe 3");
            Konsole("tap 1001 btnOK");
            // The count is sent with its sign in four digits.
            Assert.Equal(new[] { "OK", "+|0003|" }, Antwort());
            Kasse("SHOW-DBOXANZAHLGUTSCHEINE");
            Konsole("tap 1001 btnCancel");
            Assert.Equal(new[] { "C" }, Antwort());
        }

        [Fact]
        public void AnzahlGaeste()
        {
            Kasse("SHOW-DBOXANZAHLGAESTE");
            Konsole("text 1001 txtEingabe ");
            Konsole("tap 1001 btnOK");
            Assert.True(KeineAntwort());
            Konsole("text 1001 txtEingabe 12");
            Konsole("tap 1001 btnOK");
            // Guest counts use five digits, and a negative count keeps its sign separate: -2
            // becomes "-|00002|".
            Assert.Equal(new[] { "OK", "+|00012|" }, Antwort());
            Kasse("SHOW-DBOXANZAHLGAESTE");
            Konsole("text 1001 txtEingabe -2");
            Konsole("tap 1001 btnOK");
            Assert.Equal(new[] { "OK", "-|00002|" }, Antwort());
            Kasse("SHOW-DBOXANZAHLGAESTE");
            Konsole("tap 1001 btnCancel");
            Assert.Equal(new[] { "C" }, Antwort());
        }

        [Fact]
        public void GutscheinUndKundennummer()
        {
            Kasse("SHOW-DBOXKUNDENNUMMER");
            Assert.Contains("Label511: Kundennummer:", Bildschirm());
            Konsole("text 1001 txtNummer falsch");
            Konsole("tap 1001 btnClear");
            // btnClear empties the number field.
            Assert.Contains("txtNummer: \n", Bildschirm().Replace("\r", ""));
            Konsole("text 1001 txtNummer k4711");
            Konsole("tap 1001 btnOK");
            // The entry is sent in upper case, K4711.
            Assert.Equal(new[] { "OK", "K4711|" }, Antwort());
            Kasse("SHOW-DBOXGUTSCHEINNUMMER");
            // The same dialog is used for voucher codes with another label, and the code is also
            // upper-cased.
            Assert.Contains("Label511: Gutscheincode:", Bildschirm());
            Konsole("text 1001 txtNummer ab-12");
            Konsole("tap 1001 btnOK");
            Assert.Equal(new[] { "OK", "AB-12|" }, Antwort());
            Kasse("SHOW-DBOXGUTSCHEINNUMMER");
            Konsole("tap 1001 btnCancel");
            Assert.Equal(new[] { "C" }, Antwort());
        }

        /// <summary>
        /// Bill lines: the third field is the quantity (2, 2 and 3).
        /// </summary>
        private static readonly string[] Rechnung =
        {
            "101|+|2|4711|Schnitzel|1250|0|0|0|0|1",
            "102|+|2|900|Pommes|300|0|0|0|0|2",
            "103|+|3|12|Bier|420|0|0|0|0|0",
        };

        [Fact]
        public void RechnungSplitten()
        {
            Kasse(new[] { "SHOW-DBOXSPLITT" }.Concat(Rechnung).ToArray());
            Konsole("row 1001 lstSplitt 1 0");
            Konsole("tap 1001 btn2");
            Konsole("row 1001 lstSplitt 1 4");
            Konsole("row 1001 lstSplitt 0 4");
            Konsole("tap 1001 btnZoom");
            Konsole("tap 1001 btnSpUm");
            // The reply lists the moved positions with four-digit counts.
            Assert.Equal(new[] { "SPLITTUM", "101|0001", "103|0002" }, Antwort());
            Kasse(new[] { "SHOW-DBOXSPLITT" }.Concat(Rechnung).ToArray());
            Konsole("tap 1001 btnSpRe");
            // btnSpRe with nothing picked sends every position with its full quantity from the
            // third field.
            Assert.Equal(new[] { "SPLITTRE", "101|0002", "102|0002", "103|0003" }, Antwort());
            // Minus main articles: one of two units moves and its side dish stays; a single unit
            // takes its side dish along whole.
            Kasse("SHOW-DBOXSPLITT", "101|-|2|4711|Schnitzel|1250|0|0|0|0|1", "102|-|2|900|Pommes|300|0|0|0|0|2",
                "103|-|1|4711|Schnitzel|1250|0|0|0|0|1", "104|-|2|900|Pommes|300|0|0|0|0|2");
            Konsole("row 1001 lstSplitt 0 4");
            Konsole("row 1001 lstSplitt 1 4");
            Konsole("tap 1001 btnSpUm");
            // The Schnitzel with quantity 2 moves one unit while its Pommes stay; the single
            // Schnitzel 103 takes Pommes 104 along with both units.
            Assert.Equal(new[] { "SPLITTUM", "101|0001", "103|0001", "104|0002" }, Antwort());
            Kasse(new[] { "SHOW-DBOXSPLITTMB" }.Concat(Rechnung).ToArray());
            Konsole("row 1001 lstSplitt 0 4");
            Konsole("tap 1001 btnMA");
            // In the SPLITTMB form btnMA answers UEBERNEHMEN with the picked position.
            Assert.Equal(new[] { "UEBERNEHMEN", "101|0001" }, Antwort());
        }

        [Fact]
        public void Anzahlung()
        {
            Kasse("SHOW-DBOXANZAHLUNG", "1|BAR|+|5000");
            // The amount 5000 is shown as 50.00.
            Assert.Contains("lblRebetr: 50.00", Bildschirm());
            Konsole("text 1001 txtZaart KK");
            Konsole("tap 1001 btnOK");
            Assert.Equal(new[] { "OK", "KK|" }, Antwort());
            // ZA001.txt has an empty middle line, which does not become a row: row 1 below is 02.
            Lege("ZA001.txt", "01|Bar|0", "", "02|Scheck|250");
            Kasse("SHOW-DBOXANZAHLUNG", "1|BAR|-|1250");
            Assert.Contains("lblRebetr: -12.50", Bildschirm());
            Konsole("tap 1001 btnUebersicht");
            Assert.Equal(new[] { "ZADISP" }, Antwort());
            Kasse("SHOW-DBOXZADISP");
            Konsole("row 1001 lstZa 1");
            Konsole("tap 1001 btnOK");
            Assert.Equal(new[] { "OK", "02|" }, Antwort());
            Kasse("SHOW-DBOXANZAHLUNG", "1|BAR|+|5000");
            Konsole("tap 1001 btnUebersicht");
            Assert.Equal(new[] { "ZADISP" }, Antwort());
            Kasse("SHOW-DBOXZADISP");
            Konsole("tap 1001 btnOK");
            // OK with no row picked sends an empty field.
            Assert.Equal(new[] { "OK", "|" }, Antwort());
            // Without sign and amount the dialog answers "C" at once.
            Kasse("SHOW-DBOXANZAHLUNG", "1|BAR");
            Assert.Equal(new[] { "C" }, Antwort());
            Kasse("SHOW-DBOXANZAHLUNG", "1|BAR|+|5000");
            Konsole("tap 1001 btnBack");
            Assert.Equal(new[] { "C" }, Antwort());
        }

        private static readonly string[] Beilagen =
        {
            "SHOW-DBOXBEILAGENGRUPPE",
            "501|Pommes|0|Beilagen||1|2|01|7",
            "502|Reis|0|Beilagen||1|2|01|7",
            "503|Salat|150|Beilagen||1|2|01|7",
        };

        [Fact]
        public void BeilagenGruppe()
        {
            Kasse(Beilagen);
            Konsole("row 1001 lstBeil 0 2");
            Konsole("row 1001 lstBeil 2 2");
            Konsole("row 1001 lstBeil 1 2");
            Konsole("row 1001 lstBeil 0 1");
            Konsole("tap 1001 btnOK");
            // The reply has one line per side dish in list order: a five-digit count and the
            // article number.
            Assert.Equal(new[] { "OK", "00000|501|", "00000|502|", "00001|503|" }, Antwort());
            Kasse(Beilagen);
            Konsole("row 1001 lstBeil 1 2");
            Konsole("tap 1001 btnOK");
            Assert.Equal(new[] { "OK", "00000|501|", "00001|502|", "00000|503|" }, Antwort());
        }

        [Fact]
        public void MengeBeilage()
        {
            Kasse("SHOW-DBOXMENGEBEILAGE", "+|3|Pommes|300");
            // The present quantity 3 from the data line is shown.
            Assert.Contains("lblVorhMenge: 3", Bildschirm());
            Konsole("text 1001 txtMenge 5");
            Konsole("tap 1001 btnOK");
            Konsole("text 1001 txtMenge ");
            Konsole("tap 1001 btnOK");
            // Neither 5, above the present 3, nor an empty field gives a reply.
            Assert.True(KeineAntwort());
            Konsole("text 1001 txtMenge 2");
            Konsole("tap 1001 btnOK");
            // The accepted quantity is sent in four digits.
            Assert.Equal(new[] { "OK", "0002|" }, Antwort());
            Kasse("SHOW-DBOXMENGEBEILAGE", "+|1|Reis|250");
            Konsole("text 1001 txtMenge -1");
            Konsole("tap 1001 btnOK");
            Konsole("tap 1001 btnCancel");
            // -1 gives no reply, so Cancel's "C" is the only line.
            Assert.Equal(new[] { "C" }, Antwort());
        }

        [Fact]
        public void PreisUndArtikeltext()
        {
            Kasse("SHOW-DBOXPREIS");
            Kasse("SHOW-DBOXPREIS");
            // A second SHOW-DBOXPREIS does not open another popup over the price form.
            Assert.DoesNotContain("popup over frmPreisText2", Bildschirm());
            Konsole("text 1001 txtPreis 12.5");
            Konsole("tap 1001 btnOK");
            // The price 12.5 is sent in cents, seven digits: 0001250.
            Assert.Equal(new[] { "OK", "0001250|" }, Antwort());
            Kasse("SHOW-DBOXARTEXT");
            Konsole("text 1001 txtText Schnitzel gross ");
            Konsole("tap 1001 btnOK");
            // The trailing space of the typed text is dropped.
            Assert.Equal(new[] { "OK", "Schnitzel gross|" }, Antwort());
            Kasse("SHOW-DBOXARTEXT");
            Konsole("tap 1001 btnCancel");
            Assert.Equal(new[] { "C" }, Antwort());
        }
    }
}
