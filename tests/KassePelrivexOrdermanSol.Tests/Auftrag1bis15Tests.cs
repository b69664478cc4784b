/*
 * Drives the program for the dialogs of rows 1 to 15 and checks its screen and answers. Each test
 * sends a command with Kasse, reads the screen with Bildschirm, types or taps on handheld 1001
 * with Konsole, and compares the answer lines from Antwort. The card-payment tests also create the
 * key file MAK1001.crp and play the payment terminal by exchanging files in the elpay folder.
 * Dispose removes both, so each test starts without them.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace KassePelrivexOrdermanSol.Tests
{
    /// <summary>
    /// Rows 1 to 15 of the job table: message boxes, info box, logins, discount, chips, the
    /// one-value entries, the card payment and the two-line info.
    /// </summary>
    public class Auftrag1bis15Tests : Kassenlauf
    {
        /// <summary>
        /// Both paths lie under the test's base directory. Kartenzahlung writes the key file
        /// itself, KartenformularBereit expects INIT to create it, and Terminal exchanges its
        /// request and answer files in ElPay.
        /// </summary>
        private static readonly string Programmordner = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly string Schluesseldatei = Path.Combine(Programmordner, "MAK1001.crp");
        private static readonly string ElPay = Path.Combine(Programmordner, "elpay");

        [Fact]
        public void MeldungsboxOK()
        {
            // The text is longer than one line, so the test expects its second part, starting at
            // "bitte das Papier", in lblMessage2, and an OK-only box without a cancel button.
            Kasse("MBOX-O-W", "Drucker nicht bereit, bitte das Papier pruefen", "Warnung");
            string bild = Bildschirm();
            Assert.Contains("lblMessage2: bitte das Papier", bild);
            Assert.DoesNotContain("btnCancel", bild);
            Konsole("tap 1001 btnOk");
            Assert.Equal(new[] { "OK" }, Antwort());
        }

        [Fact]
        public void JaNeinBoxAntwortetYundN()
        {
            // A yes/no box maps btnOk to Y and btnCancel to N; the last part of the command
            // differs between the two calls, but the expected answers do not depend on it.
            Kasse("MBOX-YN-Q", "Wirklich stornieren?", "Frage");
            Assert.Contains("Wirklich stornieren?", Bildschirm());
            Konsole("tap 1001 btnOk");
            Assert.Equal(new[] { "Y" }, Antwort());

            Kasse("MBOX-YN-W", "Noch einmal?", "Achtung");
            Konsole("tap 1001 btnCancel");
            Assert.Equal(new[] { "N" }, Antwort());
        }

        [Fact]
        public void WiederholenAbbrechenBox()
        {
            // A retry/cancel box labels btnOk as WIEDERHOLEN and answers R, while btnCancel
            // answers C.
            Kasse("MBOX-RC-C", "Bon nicht gedruckt", "Fehler");
            Assert.Contains("btnOk: WIEDERHOLEN", Bildschirm());
            Konsole("tap 1001 btnOk");
            Assert.Equal(new[] { "R" }, Antwort());

            Kasse("MBOX-RC-I", "Verbindung weg", "Info");
            Konsole("tap 1001 btnCancel");
            Assert.Equal(new[] { "C" }, Antwort());
        }

        [Fact]
        public void GutscheinBox()
        {
            // The voucher text is split at "|" into one label per field: the third field, "Rest
            // 20,00", is expected in lblMessage3 and the fifth in lblMessage5.
            Kasse("MBOX-O-I-X", "Gutschein 4711|Wert 50,00|Rest 20,00|bis 31.12.2025|Hotel Post", "Gutschein");
            string bild = Bildschirm();
            Assert.Contains("lblMessage3: Rest 20,00", bild);
            Assert.Contains("lblMessage5: Hotel Post", bild);
            Konsole("tap 1001 btnOk");
            Assert.Equal(new[] { "OK" }, Antwort());
        }

        [Fact]
        public void GutscheinBoxMitZuWenigFeldernStoertDieNaechsteBoxNicht()
        {
            // Only two of the five fields are given. The box must still answer OK, and the next
            // yes/no box must still show its wrapped text in lblMessage2 and answer N.
            Kasse("MBOX-O-I-X", "Gutschein 4711|Wert 50,00", "Gutschein");
            Konsole("tap 1001 btnOk");
            Assert.Equal(new[] { "OK" }, Antwort());

            Kasse("MBOX-YN-Q", "Soll der Tisch wirklich ganz storniert werden", "Frage");
            Assert.Contains("lblMessage2: wirklich ganz storniert", Bildschirm());
            Konsole("tap 1001 btnCancel");
            Assert.Equal(new[] { "N" }, Antwort());
        }

        [Fact]
        public void InfoboxUndSchliessen()
        {
            // The first text spans three lines and ends in lblMessage3. The second, short text
            // must replace it completely, and DEL-DBOXDIV removes the form without sending an
            // answer.
            Kasse("SHOW-DBOXDIV", "Bitte warten, der Bon wird gedruckt und abgeschlossen");
            Assert.Contains("lblMessage3: und abgeschlossen", Bildschirm());
            Kasse("SHOW-DBOXDIV", "Fertig");
            string bild = Bildschirm();
            Assert.Contains("lblMessage: Fertig", bild);
            Assert.DoesNotContain("abgeschlossen", bild);
            Kasse("DEL-DBOXDIV");
            Assert.DoesNotContain("frmShowDboxDiv", Bildschirm());
            Assert.True(KeineAntwort());
        }

        [Fact]
        public void InfoboxNachAusUndEinschaltenWiederDa()
        {
            // Switching handheld 1001 off and on while the info box is shown must not stop the
            // next SHOW-DBOXDIV from showing its text.
            Kasse("SHOW-DBOXDIV", "Bitte warten");
            Konsole("off 1001");
            Konsole("on 1001");
            Kasse("SHOW-DBOXDIV", "Wieder da");
            Assert.Contains("lblMessage: Wieder da", Bildschirm());
        }

        [Fact]
        public void PinAnmeldung()
        {
            // btnC clears what was typed, so of b1, b2, btnC, b4 and b7 only 4 and 7 remain, and
            // the answer is 47.
            Kasse("SHOW-DBOXCODE");
            foreach (string taste in new[] { "b1", "b2", "btnC", "b4", "b7", "bnOK" })
            {
                Konsole("tap 1001 " + taste);
            }
            Assert.Equal(new[] { "47" }, Antwort());

            Kasse("SHOW-DBOXCODE");
            // TextBox5 must start empty on the second login, so the earlier 47 does not carry
            // over; a single 9 then answers 9.
            Assert.Contains("TextBox5: \n", Bildschirm().Replace("\r", ""));
            Konsole("tap 1001 b9");
            Konsole("tap 1001 bnOK");
            Assert.Equal(new[] { "9" }, Antwort());
        }

        [Fact]
        public void Bedieneranmeldung()
        {
            // The number typed in txtKurz is padded to four digits and followed by "|": 42 becomes
            // 0042|. On the Huber|5 login, with nothing typed, the answer is 0000|.
            Kasse("SHOW-DBOXCHEF", "Maier|0");
            Assert.Contains("lblName: Maier", Bildschirm());
            Konsole("text 1001 txtKurz 42");
            Konsole("tap 1001 btnOK");
            Assert.Equal(new[] { "OK", "0042|" }, Antwort());

            Kasse("SHOW-DBOXCHEF", "Huber|5");
            Assert.Contains("lblName: Huber", Bildschirm());
            Konsole("tap 1001 btnOK");
            Assert.Equal(new[] { "OK", "0000|" }, Antwort());

            Kasse("SHOW-DBOXCHEF", "Huber|5");
            Konsole("tap 1001 btnCancel");
            Assert.Equal(new[] { "C" }, Antwort());
        }

        [Fact]
        public void Rabatt()
        {
            // Discount amounts are given in hundredths and shown with two decimals. The fourth
            // field, 1250, labels btnRab3 as 12.50, and choosing it answers 01250|, which is five
            // digits and a "|".
            Kasse("SHOW-DBOXRABATT", "1|500|1000|1250|0|0|0|0|0|0|0");
            Assert.Contains("btnRab3: 12.50", Bildschirm());
            Konsole("tap 1001 btnRab3");
            Konsole("tap 1001 btnOK");
            Assert.Equal(new[] { "OK", "01250|" }, Antwort());

            Bildschirm();
            // A zero amount leaves btnRab3 empty and disabled. A typed 150 is not accepted, and
            // the field is reset to 0; 7.5 becomes 750 hundredths and is answered as 00750|.
            Kasse("SHOW-DBOXRABATT", "1|500|0|0|0|0|0|0|0|0|0");
            Assert.Contains("btnRab3:  (disabled)", Bildschirm());
            Konsole("text 1001 txtRabatt 150");
            Konsole("tap 1001 btnOK");
            Assert.Contains("txtRabatt: 0", Bildschirm());
            Konsole("text 1001 txtRabatt 7.5");
            Konsole("tap 1001 btnOK");
            Assert.Equal(new[] { "OK", "00750|" }, Antwort());

            // With 0 in the first field the dialog still opens, and cancel answers C alone,
            // without a value.
            Kasse("SHOW-DBOXRABATT", "0|500|1000|1250|0|0|0|0|0|0|0");
            Konsole("tap 1001 btnCancel");
            Assert.Equal(new[] { "C" }, Antwort());
        }

        [Fact]
        public void Chipverwaltung()
        {
            // The seventh field, 2550, is shown as 25.50 and the ninth field as the name; btnLoe
            // answers LOE.
            Kasse("SHOW-DBOXCHIPVERWALTUNG", "1110111|A1B2C3|12|3|2|4711|2550|10000|Maier Hans|7|P88|aktiv");
            string bild = Bildschirm();
            Assert.Contains("lblWert: 25.50", bild);
            Assert.Contains("lblName: Maier Hans", bild);
            Konsole("tap 1001 btnLoe");
            Assert.Equal(new[] { "LOE" }, Antwort());

            // With 0010000 as the first field the screen has no btnAuf, so a tap on it gives no
            // answer; btnOk then answers OK.
            Kasse("SHOW-DBOXCHIPVERWALTUNG", "0010000|B7|0|0|0|0|0|0|Gast 12|0|0|gesperrt");
            bild = Bildschirm();
            Assert.Contains("lblName: Gast 12", bild);
            Assert.DoesNotContain("btnAuf", bild);
            Konsole("tap 1001 btnAuf");
            Assert.True(KeineAntwort());
            Konsole("tap 1001 btnOk");
            Assert.Equal(new[] { "OK" }, Antwort());
        }

        [Fact]
        public void ChipAufwerten()
        {
            // The value 2550 is shown as 25.50. Text that is not a number brings up an error box,
            // which is closed with its Ok button. Then 20.5 is answered as "+|" followed by 2050
            // hundredths padded to nine digits.
            Kasse("SHOW-DBOXCHIPAUFWERTEN", "2550");
            Assert.Contains("lblChipwert: Wert: 25.50", Bildschirm());
            Konsole("text 1001 txtEingabe abc");
            Konsole("tap 1001 btnOk");
            Assert.Contains("Sie müssen einen korrekten Wert eingeben!", Bildschirm());
            Konsole("tap 1001 Ok");
            Konsole("text 1001 txtEingabe 20.5");
            Konsole("tap 1001 btnOk");
            Assert.Equal(new[] { "OK", "+|000002050" }, Antwort());
        }

        [Fact]
        public void TischUmbuchen()
        {
            // The table number is answered as sixteen digits in hundredths: 12.5 gives …1250 and 7
            // gives …0700. T7 is refused with an error box, and cancel answers C.
            Kasse("SHOW-DBOXTISCHUMBUCHEN");
            Konsole("text 1001 txtEingabe 12.5");
            Konsole("tap 1001 btnOk");
            Assert.Equal(new[] { "0000000000001250" }, Antwort());

            Kasse("SHOW-DBOXTISCHUMBUCHEN");
            Konsole("text 1001 txtEingabe T7");
            Konsole("tap 1001 btnOk");
            Assert.Contains("Sie müssen eine korrekte Tischnummer eingeben!", Bildschirm());
            Konsole("tap 1001 Ok");
            Konsole("text 1001 txtEingabe 7");
            Konsole("tap 1001 btnOk");
            Assert.Equal(new[] { "0000000000000700" }, Antwort());

            Kasse("SHOW-DBOXTISCHUMBUCHEN");
            Konsole("tap 1001 btnCancel");
            Assert.Equal(new[] { "C" }, Antwort());
        }

        [Fact]
        public void KartenBelegnummer()
        {
            // A receipt number containing a letter is refused with an error box; 123456 is
            // answered after OK, padded to twelve digits.
            Kasse("SHOW-DBOXCCTRXREFNBRIN");
            Assert.Contains("Label115: Belegnummer eingeben", Bildschirm());
            Konsole("text 1001 txtEingabe 12a");
            Konsole("tap 1001 btnOk");
            Assert.Contains("Sie müssen eine korrekte Belegnummer eingeben!", Bildschirm());
            Konsole("tap 1001 Ok");
            Konsole("text 1001 txtEingabe 123456");
            Konsole("tap 1001 btnOk");
            Assert.Equal(new[] { "OK", "000000123456" }, Antwort());
        }

        [Fact]
        public async Task Kartenzahlung()
        {
            // The fields reappear in the terminal request: 000000001250 as betrag, EUR as
            // waehrung, 4711 as refnr and 007 as mdt=7. Before the key file exists, btnReadCC only
            // reports that the master key is not set.
            Kasse("SHOW-DBOXCCTRX", "10|+|000000001250|EUR|4711|VISA|007");
            Assert.Contains("lblMasterKey: Security fehlt", Bildschirm());
            Konsole("tap 1001 btnReadCC");
            Assert.Contains("lblMasterKey: Masterkey nicht eingestellt!", Bildschirm());
            // Once a 48-byte key file exists, the same tap starts a card read instead of the
            // error.
            File.WriteAllBytes(Schluesseldatei, new byte[48]);
            Konsole("tap 1001 btnReadCC");
            // The terminal task is started before the stripe line, so it is already polling for
            // the request file when the read completes.
            Task<string> anfrage = Terminal("fehlercode=0\nantwort=Zahlung erfolgt\nbelege=1\n");
            Konsole("msr 1001 %B4111111111111111^MUSTER/HANS^2512?");
            Assert.Contains("funktion=AbbuchungAuto\r\nbetrag=000000001250\r\nwaehrung=EUR\r\nrefnr=4711\r\nmdt=7\r\n"
                + "spurdaten=%B4111111111111111^MUSTER/HANS^2512?", await anfrage);
            Assert.Equal(new[] { "OK", "Zahlung erfolgt" }, Antwort());

            // A "-" sign turns the request into funktion=Storno. The terminal's fehlercode 5 makes
            // the answer FB, followed by the code and the text joined by "|".
            Kasse("SHOW-DBOXCCTRX", "60|-|000000000800|EUR|4712|MC|001");
            Konsole("tap 1001 btnReadCC");
            anfrage = Terminal("fehlercode=5\nantwort=Karte gesperrt\nbelege=1\n");
            Konsole("msr 1001 %B5500000000000004^GAST/ANNA^2612?");
            Assert.Contains("funktion=Storno\r\nbetrag=000000000800", await anfrage);
            Assert.Equal(new[] { "FB", "5|Karte gesperrt" }, Antwort());
        }

        [Fact]
        public void KartenformularBereit()
        {
            // After the off/on sequence with bt, INIT is expected to renew the master secret on
            // the handheld, write the key file and send no answer.
            Konsole("off 1001");
            Konsole("on 1001 bt");
            Kasse("INIT");
            Assert.Contains("master secret renewed", Bildschirm());
            // The file holds the 48-byte key protected for the user, not the key itself.
            Assert.Equal(48, ProtectedData.Unprotect(File.ReadAllBytes(Schluesseldatei), null, DataProtectionScope.CurrentUser).Length);
            Assert.True(KeineAntwort());

            Kasse("SHOW-DBOXCCTRX", "10|+|000000001250|EUR|4711|VISA|007");
            string bild = Bildschirm();
            Assert.Contains("lblMasterKey: SecurityKey ist vorhanden", bild);
            Assert.Contains("btnExKey:", bild);
            Konsole("tap 1001 btnCancel");
            Assert.Equal(new[] { "F", "99|Transaktion wurde manuell abgebrochen" }, Antwort());
        }

        [Fact]
        public void ZweizeiligeInfo()
        {
            // The two "|"-separated parts go to lblInfo1 and lblInfo2, and the same form must show
            // a second pair correctly as well.
            Kasse("SHOW-DBOXCCTRXOK", "Zahlung erfolgt|Beleg 4711");
            Assert.Contains("lblInfo2: Beleg 4711", Bildschirm());
            Konsole("tap 1001 btnOK");
            Assert.Equal(new[] { "OK" }, Antwort());

            Kasse("SHOW-DBOXCCTRXOK", "Storno erfolgt|Beleg 4712");
            string bild = Bildschirm();
            Assert.Contains("lblInfo1: Storno erfolgt", bild);
            Assert.Contains("lblInfo2: Beleg 4712", bild);
            Konsole("tap 1001 btnOK");
            Assert.Equal(new[] { "OK" }, Antwort());
        }

        /// <summary>
        /// The payment terminal's program: waits for the request file, answers with the given
        /// lines (written under another name, then renamed) and returns the request.
        /// </summary>
        private static Task<string> Terminal(string antwort)
        {
            // This runs on a pool thread, so the test can go on to send the stripe line while it
            // waits. The loop polls up to 100 times at 50 ms, about five seconds. If the request
            // never appears, ReadAllText throws, and awaiting the task fails the test.
            return Task.Run(() =>
            {
                string anfrage = Path.Combine(ElPay, "elpay_in.txt");
                for (int i = 0; i < 100 && !File.Exists(anfrage); i++)
                {
                    Thread.Sleep(50);
                }
                string inhalt = File.ReadAllText(anfrage);
                // The move makes elpay_out.txt appear only after its whole text has been written.
                File.WriteAllText(Path.Combine(ElPay, "antwort.tmp"), antwort);
                File.Move(Path.Combine(ElPay, "antwort.tmp"), Path.Combine(ElPay, "elpay_out.txt"));
                return inhalt;
            });
        }

        /// <summary>
        /// File.Delete does nothing when the key file is missing, so tests that never wrote it
        /// still pass; the elpay folder is removed together with its contents.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            File.Delete(Schluesseldatei);
            if (Directory.Exists(ElPay))
            {
                Directory.Delete(ElPay, true);
            }
        }
    }
}
