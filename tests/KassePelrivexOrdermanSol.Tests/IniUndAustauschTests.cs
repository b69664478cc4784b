/*
 * Tests the ini reader and the file exchange with the till directly, with no device manager
 * running. Each test first writes an orderman.ini through LeseIni, because ReadOrdermanFile and
 * WriteOrdermanFile find the exchange folder through the PATH read from it. The tests check what
 * the ini parse leaves in clsReadIni and the static clsVariablen, how pc-om001.txt is split into
 * instruction slots and the device's OMList, and how om-pc001.txt is written. The assembly turns
 * off parallel tests, so the static settings of one test are not overwritten by another while it
 * runs.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace KassePelrivexOrdermanSol.Tests
{
    public class IniUndAustauschTests : TestUmgebung
    {
        /// <summary>
        /// The device gets its own OrdermanDaten so that ReadOrdermanFile has an OMList to fill or
        /// clear.
        /// </summary>
        private OrdermanDevice NeuesGeraet()
        {
            OrdermanDevice od = new OrdermanDevice(1001, "001", null);
            od.OMDaten = new OrdermanDaten();
            return od;
        }

        /// <summary>
        /// Maps handheld 1001 to workstation 001, and points PATH at this test's exchange folder,
        /// so ReadOrdermanFile("001") reads pc-om001.txt from there.
        /// </summary>
        private void StandardIni()
        {
            LeseIni("[ORDERMAN]\r\nWS001=1001\r\nPATH=" + Austausch + "\r\nPAOM=" + Ordner + "\\om\\KASSE\r\n[ENDE]\r\n");
        }

        [Fact]
        public void IniLiefertArbeitsplaetzePfadeKartenUndRaeume()
        {
            // Lines before [ORDERMAN], REM lines, the non-numeric WS002 and WS004 in a later
            // section are all expected to be skipped, which leaves only the two workstations
            // counted below.
            clsReadIni ini = LeseIni(
                "REM vor dem Abschnitt zählt nichts\r\nWS009=9\r\n" +
                "[ORDERMAN]\r\n" +
                "REM WS005=5 ist auskommentiert\r\n" +
                "WS001=1001\r\nWS002=abc\r\nWS003=1003\r\n" +
                "PATH=" + Austausch + "\r\nPAOM=c:\\om\\KASSE\r\n" +
                "LOGFUNKTION=1\r\nSHOWARTIKELNUMMER=1\r\nBUTTON-BAR=1\r\nHEADER=Gasthof Grün\r\n" +
                "B-KARTE=T1|Frühstück\r\nB-TAB1=Getränke|BIER|WEIN\r\nB-TAB2=Speisen|SUPPE\r\nB-ENDE-KARTE\r\n" +
                "RAUM=Stüberl|1;2;3\r\n" +
                "[ANDERES]\r\nWS004=1004\r\n");

            Assert.False(ini.FilenotExist);
            Assert.Equal("001", ini.HashOMWS[1001]);
            Assert.Equal("003", ini.HashOMWS[1003]);
            Assert.Equal(1003, ini.HashWSOM["003"]);
            Assert.Equal(2, ini.HashOMWS.Count);
            Assert.Equal(Austausch, clsVariablen.Path);
            Assert.Equal("c:\\om\\KASSE", clsVariablen.PathOM);
            Assert.True(clsVariablen.LogFunktionON);
            Assert.True(ini.ShowArtikelNummerInList);
            Assert.True(clsVariablen.BarBonButton);
            Assert.False(clsVariablen.WbonButton);
            Assert.Equal(new List<string> { "Gasthof Grün" }, clsVariablen.HeaderList);
            // The short name T1 maps to "1#Frühstück", and that key holds the card's tabs,
            // numbered from 0 in the order of the B-TAB lines.
            Assert.Equal("1#Frühstück", clsVariablen.hashKarteKurzBez["T1"]);
            Hashtable tabs = (Hashtable)clsVariablen.hashKarteList["1#Frühstück"];
            Assert.Equal("Getränke|BIER|WEIN", tabs[0]);
            Assert.Equal("Speisen|SUPPE", tabs[1]);
            Assert.Equal(new List<string> { "1", "2", "3" }, (List<string>)clsVariablen.hashTischplan["Stüberl"]);
            Assert.True(clsVariablen.UseTischplanG);
            // The workstation path comes from PAOM with its last folder KASSE swapped for WS001.
            Assert.Equal("c:\\om\\WS001\\", clsVariablen.GetPathOfWS("001"));
        }

        [Fact]
        public void AnweisungMitListeFuelltKopfzeilenUndListeUndLoeschtDieDatei()
        {
            StandardIni();
            OrdermanDevice od = NeuesGeraet();
            Lege("pc-om001.txt", "show-ordisp", "12|Tisch 12", "14|Tisch 14");

            string[] lines = OrdermanFilePCOM.ReadOrdermanFile("001", od);

            // The first slot holds the instruction and the second is empty. The remaining two stay
            // null, because every line after the instruction went into OMList.
            Assert.Equal(new[] { "show-ordisp", "", null, null }, lines);
            Assert.Equal(new List<string> { "12|Tisch 12", "14|Tisch 14" }, od.OMDaten.OMList);
            Assert.False(File.Exists(Path.Combine(Austausch, "pc-om001.txt")));
            // The file is deleted after reading, but its content stays in saveInstFile under the
            // workstation.
            Assert.Contains("14|Tisch 14", (string)clsVariablen.saveInstFile["001"]);
        }

        [Fact]
        public void KopfzeilenBisZurMarkeUndDieMarkeSelbst()
        {
            StandardIni();
            OrdermanDevice od = NeuesGeraet();
            Lege("pc-om001.txt", "MBOX-YN-Q", "Wirklich löschen?", "Frage");
            string[] lines = OrdermanFilePCOM.ReadOrdermanFile("001", od);
            // Without a list marker, every line of the file is a header line, and the unused
            // fourth slot stays null.
            Assert.Equal(new[] { "MBOX-YN-Q", "Wirklich löschen?", "Frage", null }, lines);

            Lege("pc-om001.txt", "SHOW-DBOXZADISP", "10,00", "REFRESH-ZLGZART", "01|Bar", "02|Karte");
            lines = OrdermanFilePCOM.ReadOrdermanFile("001", od);
            // REFRESH-ZLGZART ends the header lines and takes a slot itself. Only the lines after
            // it go into OMList.
            Assert.Equal(new[] { "SHOW-DBOXZADISP", "10,00", "REFRESH-ZLGZART", null }, lines);
            Assert.Equal(new List<string> { "01|Bar", "02|Karte" }, od.OMDaten.OMList);

            // Header lines past the slots are not kept; the file is read and taken away.
            string datei = Path.Combine(Austausch, "pc-om001.txt");
            Lege("pc-om001.txt", "SHOW-DBOXZADISP", "10,00", "Tisch 4", "Kasse 1", "Bar", "REFRESH-ZLGZART", "01|Bar");
            lines = OrdermanFilePCOM.ReadOrdermanFile("001", od);
            // Four header lines compete for the three slots after the instruction. "Bar" and the
            // marker are dropped, yet "01|Bar" after the marker still reaches OMList.
            Assert.Equal(new[] { "SHOW-DBOXZADISP", "10,00", "Tisch 4", "Kasse 1" }, lines);
            Assert.Equal(new List<string> { "01|Bar" }, od.OMDaten.OMList);
            Assert.False(File.Exists(datei));
            // The two-slot overload knows no REFRESH-ZLGZART.
            Lege("pc-om001.txt", "SHOW-DBOXZADISP", "10,00", "REFRESH-ZLGZART", "01|Bar");
            // With no device to hold a list, the two-slot overload keeps only the first two lines.
            Assert.Equal(new[] { "SHOW-DBOXZADISP", "10,00" }, OrdermanFilePCOM.ReadOrdermanFile("001"));
            Assert.False(File.Exists(datei));
        }

        [Fact]
        public void OhneDateiOderLeerKommtKEINEDATEIUndDieListeWirdLeer()
        {
            StandardIni();
            OrdermanDevice od = NeuesGeraet();
            od.OMDaten.OMList = new List<string> { "alt" };
            // A missing file also empties a list left over from before.
            Assert.Equal(clsInstructions.KEINEDATEI, OrdermanFilePCOM.ReadOrdermanFile("001", od)[0]);
            Assert.Empty(od.OMDaten.OMList);

            Lege("pc-om001.txt");
            Assert.Equal(clsInstructions.KEINEDATEI, OrdermanFilePCOM.ReadOrdermanFile("001", od)[0]);
        }

        [Fact]
        public void GesperrteDateiGibtFILESPERREUndBleibtLiegen()
        {
            StandardIni();
            OrdermanDevice od = NeuesGeraet();
            Lege("pc-om001.txt", "SHOW-DBOXCODE");
            string datei = Path.Combine(Austausch, "pc-om001.txt");
            // FileShare.None holds the file locked, so the reader gets FILESPERRE in the first
            // slot and must leave the file in place.
            using (FileStream sperre = new FileStream(datei, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                Assert.Equal(clsInstructions.FILESPERRE, OrdermanFilePCOM.ReadOrdermanFile("001", od)[0]);
            }
            Assert.True(File.Exists(datei));
        }

        [Fact]
        public void AntwortWirdIn1252GeschriebenUndErstNachDemAbholenErneut()
        {
            StandardIni();
            string datei = Path.Combine(Austausch, "om-pc001.txt");
            OrdermanFilePCOM.WriteOrdermanFile("OKGrüße", "001");
            byte[] inhalt = File.ReadAllBytes(datei);
            // Index 4 is the ü of "OKGrüße", which code page 1252 writes as the single byte 0xFC.
            Assert.Equal(0xFC, inhalt[4]);

            System.Threading.Thread zweite = new System.Threading.Thread(() => OrdermanFilePCOM.WriteOrdermanFile("C", "001"));
            zweite.Start();
            // The second write waits while the earlier answer file is still there. After 300 ms it
            // has not finished and the file is unchanged.
            Assert.False(zweite.Join(300));
            Assert.Equal(new[] { "OKGrüße" }, Lies("om-pc001.txt"));
            File.Delete(datei);
            // Deleting the file, as the till does when it picks up an answer, lets the waiting
            // write finish.
            Assert.True(zweite.Join(5000));
            Assert.Equal(new[] { "C" }, Lies("om-pc001.txt"));
        }
    }
}
