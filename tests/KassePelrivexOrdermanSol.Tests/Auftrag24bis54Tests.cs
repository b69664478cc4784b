/*
 * Drives the bridge between the till and the handhelds from outside, one scenario per test. Each
 * test sends a till command with data lines through Kasse, acts on handheld 1001 (or 1002) with
 * Konsole lines such as tap, text, row, sign, off and on, then checks the screen text from
 * Bildschirm and the reply lines from Antwort, or that KeineAntwort holds. Several tests send the
 * same command twice, first with missing or invalid input and then with valid input.
 * Auftrag26Tests and Auftrag54BluetoothTests pass extra configuration lines to the Kassenlauf
 * base, which gives them rooms or log download on a second device.
 */
using System.IO;
using Xunit;

namespace KassePelrivexOrdermanSol.Tests
{
    public class Auftrag24bis54Tests : Kassenlauf
    {
        [Fact]
        public void RechnungNachdrucken()
        {
            // With no bill lines the print button only shows a message, and btnDown still answers
            // BILDAB.
            Kasse("SHOW-DBOXREDRUCK");
            Konsole("tap 1001 btnDruck");
            Assert.Contains("Keine Rechnung ausgewählt!", Bildschirm());
            Konsole("tap 1001 Ok");
            Konsole("tap 1001 btnDown");
            Assert.Equal(new[] { "BILDAB" }, Antwort());

            Kasse("SHOW-DBOXREDRUCK", "000123|1250|Tisch 4", "000124|830|Tisch 7");
            // The list drops the leading zeros of the number and shows the amount 830 as 8.30.
            Assert.Contains("lstRechnungen[1]: 124 | 8.30 | Tisch 7 (Def2)", Bildschirm());
            Konsole("row 1001 lstRechnungen 0");
            Konsole("tap 1001 btnDruck");
            // Row 0 is the first bill, so its number 123 comes back without leading zeros.
            Assert.Equal(new[] { "DRUCK", "01|123|" }, Antwort());
        }

        [Fact]
        public void TischplanOhneRaeume()
        {
            Kasse("SHOW-DBOXTISCHPLAN");
            // The default setup has no RAUM lines, so the plain table form appears, not the
            // graphic one.
            Assert.Contains("frmTischplan\n", Bildschirm().Replace("\r", ""));
            Konsole("tap 1001 btnTiOK");
            Assert.Contains("Keine korrekte Tischnummer", Bildschirm());
            Konsole("tap 1001 Ok");
            Konsole("text 1001 txtTischnummer 7");
            Konsole("tap 1001 btnTiOK");
            // The reply is the table number times 100, zero-padded to 16 characters: 7 gives 700,
            // so "0000000000000700".
            Assert.Equal(new[] { "0000000000000700" }, Antwort());

            Kasse("SHOW-DBOXTISCHPLAN");
            Konsole("tap 1001 btnTiBelTische");
            Assert.Equal(new[] { "T-ORDISP" }, Antwort());
        }

        [Fact]
        public void TischnummerEingeben()
        {
            Kasse("SHOW-DBOXTINR");
            // A negative table number is refused with a message, and the dialog stays open for a
            // second try.
            Konsole("text 1001 txtTischnummer -3");
            Konsole("tap 1001 btnOK");
            Assert.Contains("Sie müssen eine korrekte Tischnummer eingeben!", Bildschirm());
            Konsole("tap 1001 Ok");
            Konsole("text 1001 txtTischnummer 15");
            Konsole("tap 1001 btnOK");
            Assert.Equal(new[] { "0000000000001500" }, Antwort());

            Kasse("SHOW-DBOXTINR");
            Konsole("tap 1001 btnCancel");
            Assert.Equal(new[] { "C" }, Antwort());
        }

        [Fact]
        public void ProduktInfo()
        {
            // The first field is longer than one label line, so it wraps: lblInfo1 ends after
            // "Pommes" and the rest goes on. The second field lands in lblInfo3.
            Kasse("SHOW-DBOXPRODUKTINFO", "Schnitzel Wiener Art mit Pommes frites und Salat|Allergene: A, C");
            string bild = Bildschirm();
            Assert.Contains("lblInfo1: Schnitzel Wiener Art mit Pommes\n", bild.Replace("\r", ""));
            Assert.Contains("lblInfo3: Allergene: A, C", bild);
            Konsole("tap 1001 btnOK");
            Assert.Equal(new[] { "OK" }, Antwort());

            Kasse("SHOW-DBOXPRODUKTINFO", "Apfelstrudel");
            // With a single field nothing wraps, so lblInfo2 stays empty.
            Assert.Contains("lblInfo2: \n", Bildschirm().Replace("\r", ""));
            Konsole("tap 1001 btnOK");
            Assert.Equal(new[] { "OK" }, Antwort());
        }

        [Fact]
        public void AdresseFuerNachdruck()
        {
            Kasse("SHOW-DBOXADRESSEREDRUCK", "Firma Muster GmbH|Hauptstr. 1");
            // SETFOCUS replaces the address lines already shown, so the reply carries "Firma B",
            // not "Firma Muster GmbH".
            Kasse("SETFOCUS-DBOXADRESSEREDRUCK", "Firma B|Weg 2");
            Konsole("text 1001 txtAdresse3 9999 Dorf");
            Konsole("tap 1001 btnOK");
            // The typed third line follows the two given lines, and the unfilled address fields
            // are sent as empty fields.
            Assert.Equal(new[] { "OK", "Firma B|Weg 2|9999 Dorf|||" }, Antwort());

            // An empty address is refused; only Cancel closes the dialog, with "C".
            Kasse("SHOW-DBOXADRESSEREDRUCK-GADISP", "");
            Konsole("tap 1001 btnOK");
            Assert.Contains("Bitte eine Adresse eingeben!", Bildschirm());
            Konsole("tap 1001 Ok");
            Konsole("tap 1001 btnCancel");
            Assert.Equal(new[] { "C" }, Antwort());
        }

        [Fact]
        public void UnterschriftUndRechnungAufDemGuerteldrucker()
        {
            Kasse("SHOW-DBOXSIGN");
            Konsole("tap 1001 btnOK");
            // OK before any stroke is refused.
            Assert.Contains("Bitte unterschreiben!", Bildschirm());
            Konsole("tap 1001 Ok");
            Konsole("sign 1001 10,10 50,40 90,20");
            Konsole("tap 1001 btnOK");
            string[] antwort = Antwort();
            Assert.Equal("OK", antwort[0]);
            // The second reply line names the stored signature file under om/SIGN.
            Assert.True(File.Exists(Path.Combine(Ordner, "om", "SIGN", antwort[1])));

            // PRINT-OMG as the first job that is not a list: the bill the till left in PAOM.
            string bon = Path.Combine(Ordner, "om", "KASSE", "OM001.rec");
            File.WriteAllLines(bon, new[] { "Rechnung 4711", antwort[1], "1 Bier 3.50" }, Ansi);
            Kasse("PRINT-OMG");
            Assert.Equal(new[] { "OK" }, Antwort());
            // The printed job leaves out the second line of the bill, the one holding the
            // signature file name.
            Assert.Contains("belt printer job\n  Rechnung 4711\n  1 Bier 3.50\n", Bildschirm().Replace("\r", ""));

            // A bill that stays locked is read once more, then given up with one "F".
            using (new FileStream(bon, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                Kasse("PRINT-OMG");
                Assert.Equal(new[] { "F", "Druck abgebrochen|" }, Antwort());
            }
            // The single "F" is the only reply; releasing the lock does not lead to a later print
            // or answer.
            Assert.True(KeineAntwort());
        }

        [Fact]
        public void NachrichtAnDasGeraet()
        {
            Kasse("SHOW-DBOXMESSAGEEMPFANGEN", "Kasse 1 >> Tisch 5", "bitte abräumen");
            // Only the part after ">>" in the first line is shown, followed by the second line.
            Assert.Contains("message: Nachricht\n   Tisch 5 bitte abräumen \n", Bildschirm().Replace("\r", ""));
            // A message needs no reply.
            Assert.True(KeineAntwort());
        }

        [Fact]
        public void KasseFragtObDieBrueckeLaeuft()
        {
            Kasse("TESTORDERMANEXE");
            Assert.Equal(new[] { "OK" }, Antwort());

            // An answer that cannot be written (the exchange folder is gone) is given up; the
            // bridge goes on answering once the folder is back.
            Kasse("MBOX-YN-Q", "Wirklich stornieren?", "Frage");
            // Removing the exchange folder before the tap makes writing the "Y" answer fail.
            Directory.Delete(Austausch, true);
            Konsole("tap 1001 btnOk");
            Directory.CreateDirectory(Austausch);
            Kasse("TESTORDERMANEXE");
            // The answer lost before is not written later; the next reply is only the "OK" for the
            // new command.
            Assert.Equal(new[] { "OK" }, Antwort());
        }

        [Fact]
        public void AusUndWiederEinschalten()
        {
            Kasse("MBOX-YN-Q", "Wirklich stornieren?", "Frage");
            Konsole("off 1001");
            Konsole("on 1001");
            // State.Abfragen runs after the device comes back on, and "show" then has the question
            // shown again.
            State.Abfragen();
            Konsole("show 1001");
            Assert.Contains("Wirklich stornieren?", Bildschirm());
            Konsole("tap 1001 btnOk");
            Assert.Equal(new[] { "Y" }, Antwort());

            // A newer instruction the till wrote while the handheld was off is not overwritten.
            Konsole("off 1001");
            // This instruction arrives while the device is off and replaces the pending question.
            // After power-on the code dialog is shown, not the old question.
            Kasse("SHOW-DBOXCODE");
            Konsole("on 1001");
            State.Abfragen();
            Konsole("tap 1001 b4");
            Konsole("tap 1001 bnOK");
            Assert.Equal(new[] { "4" }, Antwort());
        }
    }

    public class Auftrag26Tests : Kassenlauf
    {
        /// <summary>
        /// Template for orderman.ini: {0} is the exchange folder, {1} the base folder for PAOM, and
        /// {2} extra lines placed before [ENDE].
        /// </summary>
        private const string Ini = "[ORDERMAN]\r\nWS001=1001\r\nPATH={0}\r\nPAOM={1}\\om\\KASSE\r\n{2}[ENDE]\r\n";

        /// <summary>
        /// Two rooms: Terrasse with tables 1, 2, 3 and an X entry, and Saal with tables 10 and 11.
        /// </summary>
        public Auftrag26Tests() : base("RAUM=Terrasse|1;2;X;3\r\nRAUM=Saal|10;11\r\n")
        {
        }

        [Fact]
        public void TischplanGrafisch()
        {
            Lege("or001.txt", "1|200|0|0|0|1", "2|1105|0|0|0|3");
            Kasse("SHOW-DBOXTISCHPLAN");
            string bild = Bildschirm();
            // Table 2 is shown with the tiOpen image and table 11 with tiAlt, following the lines
            // in or001.txt.
            Assert.Contains("tiList12[0]: [image 14] | 2 (tiOpen)", bild);
            Assert.Contains("tiList21[0]: [image 14] | 11 (tiAlt)", bild);
            Konsole("row 1001 tiList1 1");
            // Row 1 of the first list gives no reply.
            Assert.True(KeineAntwort());
            Konsole("row 1001 tiList2 0");
            // Row 0 of the second list is table 10, the first table of Saal, sent as 1000 padded
            // to 16 digits.
            Assert.Equal(new[] { "0000000000001000" }, Antwort());

            Kasse("SHOW-DBOXTISCHPLANG");
            // The graphic plan opens the number keyboard; the typed 12 is sent in the same padded
            // form, as 1200.
            Konsole("tap 1001 btnTastatur");
            Konsole("text 1001 txtTischnummer 12");
            Konsole("tap 1001 btnTiOK");
            Assert.Equal(new[] { "0000000000001200" }, Antwort());
        }

        [Fact]
        public void OhneRaeumeNachNeuemEinlesenDerIniTischplanOhneRaeume()
        {
            string ini = Path.Combine(Ordner, "orderman.ini");
            File.WriteAllText(ini, string.Format(Ini, Austausch, Ordner, ""), Ansi);
            // Setting the write time one minute ahead lets REFRESH-ARV see the ini as changed, so
            // it is read again without the RAUM lines.
            File.SetLastWriteTime(ini, System.DateTime.Now.AddMinutes(1));
            Kasse("REFRESH-ARV");
            Kasse("SHOW-DBOXTISCHPLAN");
            Assert.Contains("frmTischplan\n", Bildschirm().Replace("\r", ""));
        }
    }

    public class Auftrag54BluetoothTests : Kassenlauf
    {
        /// <summary>
        /// Enables log download and adds a second device, 1002, to the configuration.
        /// </summary>
        public Auftrag54BluetoothTests() : base("LOADLOGSFROMSOL=1\r\nWS002=1002\r\n")
        {
        }

        [Fact]
        public void EinschaltenUeberBluetoothHoltDieLogs()
        {
            Konsole("on 1002 bt");
            // Switching on over Bluetoothtooth shows a download label before anything else.
            Assert.Contains("[1002] Form\n  Label1: Downloading logs ...", Bildschirm().Replace("\r", ""));
            string[] logs = Directory.GetFiles(System.Environment.CurrentDirectory, "devicelogs_1002_*.zip", SearchOption.AllDirectories);
            Assert.NotEmpty(logs);
            // The zip files are written under the working directory, so they are deleted to keep
            // later runs from finding old ones.
            foreach (string datei in logs) File.Delete(datei);
        }
    }
}
