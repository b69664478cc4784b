/*
 * Drives every handheld from the till's instruction files. Power events from the driver's
 * HermesManager create one OrdermanDevice per serial number, bound to the workstation that
 * orderman.ini maps it to, or bring an existing one back online. Abfragen then reads each online
 * device's instruction file in power-on order. It keeps the file's lines and its trimmed,
 * upper-cased first line in fields, and passes the device on through its KasseAnforderungMBOX,
 * HandleDaten or KasseAnforderungDBOX. The same-named methods here take that OrdermanDevice, pick
 * the DeviceApp call by the stored instruction and take their argument from the file's second
 * line. Reads go through OrdermanFilePCOM's static state under the _leser lock, and the device
 * tables are changed under the _geraete lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ORDERMAN.OmanDRV.Hermes;

namespace KassePelrivexOrdermanSol
{
    /// <summary>
    /// The dispatcher, one object for all handhelds: joins each handheld that powers on to the
    /// workstation orderman.ini binds it to, reads the till's instruction files one handheld after
    /// another (OrdermanFilePCOM's state is static) and hands each instruction through the
    /// handheld's OrdermanDevice to the DeviceApp call that shows its screen.
    /// </summary>
    public class OrdermanState : IOrdermanState
    {
        /// <summary>
        /// Settings from orderman.ini that each new device needs: the serial-to-workstation table,
        /// the menu cards and the article-number flag.
        /// </summary>
        private clsReadIni _ini;
        /// <summary>
        /// Serial number -> OrdermanDevice; _reihenfolge holds them in power-on order, the poll's
        /// order; _hermesGeraete: serial number -> the driver's device.
        /// </summary>
        private Hashtable _geraete = new Hashtable();
        private List<OrdermanDevice> _reihenfolge = new List<OrdermanDevice>();
        private Hashtable _hermesGeraete = new Hashtable();
        /// <summary>
        /// The file is read into this device's data, so that a poll without a file does not empty
        /// the list a shown screen still reads; the list goes to the handheld with its instruction.
        /// It is also the lock around OrdermanFilePCOM's static state, which the poll and the
        /// handhelds' power events share.
        /// </summary>
        private OrdermanDevice _leser = new OrdermanDevice(0, string.Empty, null);
        /// <summary>
        /// The lines and instruction of the file Abfragen accepted last, shared by all devices;
        /// Zeile and the dispatch methods read them, so they always describe the device Abfragen
        /// handed over most recently.
        /// </summary>
        private string[] _lines;
        private string _anweisung;

        /// <summary>
        /// _leser gets its own OrdermanDaten so that ReadOrdermanFile has data to fill before any
        /// handheld exists; Abfragen takes OMList from it after each read.
        /// </summary>
        internal OrdermanState(clsReadIni ini)
        {
            _ini = ini;
            _leser.OMDaten = new OrdermanDaten();
        }

        /// <summary>
        /// Handles the power events of the driver's manager.
        /// </summary>
        public void Verbinden(HermesManager manager)
        {
            // Each call adds the three handlers again, so calling it twice for one manager would
            // run every handler twice per event.
            manager.PowerOn += new EventHandler<HermesManager.PowerOnEventArgs>(Manager_PowerOn);
            manager.PowerInit += new EventHandler<HermesManager.PowerOnEventArgs>(Manager_PowerInit);
            manager.PowerOff += new EventHandler<HermesManager.PowerOnEventArgs>(Manager_PowerOff);
        }

        /// <summary>
        /// A serial number already in _geraete counts as a re-power and goes to Manager_PowerInit.
        /// An unknown serial that orderman.ini maps to no workstation is logged and ignored, so no
        /// device or screen exists for it. Manager_PowerInit only calls back here for a serial it
        /// does not find, so the two cannot call each other in a loop.
        /// </summary>
        private void Manager_PowerOn(object sender, HermesManager.PowerOnEventArgs e)
        {
            try
            {
                int serial = e.Device.SerialNumber;
                OrdermanDevice od = (OrdermanDevice)_geraete[serial];
                if (od != null)
                {
                    Manager_PowerInit(sender, e);
                    return;
                }
                // The Hashtable indexer gives null for a missing key, which is the not-configured
                // case tested next.
                string ws = (string)_ini.HashOMWS[serial];
                if (ws == null)
                {
                    WriteLog.WriteLogFile(new LogFileArgs("PowerOn", "Orderman " + serial + " ist in orderman.ini keinem Arbeitsplatz zugeordnet", "OrdermanState"));
                    return;
                }
                WriteLog.WriteLogFile(new LogFileArgs("PowerOn", "Orderman " + serial + " eingeschaltet (" + e.ConnectionType + "), WS" + ws, "OrdermanState"));
                DeviceApp app = new DeviceApp(e.Device, ws);
                od = new OrdermanDevice(serial, ws, app);
                od.OMDaten = new OrdermanDaten();
                od.OMDaten.ShowArtikelNummerInList = _ini.ShowArtikelNummerInList;
                // Die Karte laut Einstellungen: die erste B-KARTE aus orderman.ini ("1#...").
                foreach (DictionaryEntry karte in _ini.HashKartenKurzBez)
                {
                    // Every match overwrites KarteLautEinstellungen, so with several "1#" entries
                    // the value kept is the last match in the Hashtable's enumeration order.
                    if (karte.Value.ToString().StartsWith("1#"))
                        od.OMDaten.KarteLautEinstellungen = karte.Key.ToString();
                }
                od.OMDaten.ElPAYInterface = new KasseElPayInterface.cElPayInterface();
                od.SetState(this);
                // The three tables change together under this lock, and Abfragen takes the same
                // lock to copy _reihenfolge. The lookups by serial in the power handlers read
                // _geraete without it.
                lock (_geraete)
                {
                    _geraete[serial] = od;
                    _reihenfolge.Add(od);
                    _hermesGeraete[serial] = e.Device;
                }
                // Abfragen polls only devices whose Status is Online, which
                // PowerOn(OrdermanDevice) further down sets.
                od.PowerOn();
                app.ProcessPowerOn(e);

                // With LoadLogsFromSol set, a handheld connected over Bluetooth also gets a
                // StartScreen for this power-on.
                if (clsVariablen.LoadLogsFromSol && e.ConnectionType == HermesManager.ConnectionType.Bluetooth)
                {
                    new StartScreen(e.Device).ProcessPowerOn(e);
                }
                bool artikelDa;
                // OrdermanFilePCOM keeps static state, so the menu-card and article reads share
                // the poll's lock. OMList takes OrdermanFilePCOM.List while the lock is still
                // held, before another read can replace it.
                lock (_leser)
                {
                    od.OMDaten.HashMenuArtikel = OrdermanFilePCOM.ReadOrdermanArtikelFileMenuCard(ws);
                    artikelDa = OrdermanFilePCOM.ReadOrdermanArtikelFile(ws);
                    od.OMDaten.OMList = OrdermanFilePCOM.List;
                }
                // Articles are loaded and sent only when ReadOrdermanArtikelFile returned true.
                // Otherwise the handheld starts without them until HandleDaten gets REFRESHARV,
                // which runs the same two steps.
                if (artikelDa)
                {
                    new clsHelpFunc(od).LadeArtikelToOM();
                    app.RunDownloadDaten(od.OMDaten);
                }
            }
            catch (Exception ex)
            {
                // A failure is logged with its exception. A device stored before the failure stays
                // in the tables, so the next power event for its serial takes the PowerInit path.
                WriteLog.WriteLogFile(new LogFileArgs(ex, "PowerOn", ex.Message, "OrdermanState"));
            }
        }

        /// <summary>
        /// Re-power of a known handheld sets it Online again and runs the app's init. An unknown
        /// serial goes to Manager_PowerOn instead, so either event can bring a handheld in for the
        /// first time.
        /// </summary>
        private void Manager_PowerInit(object sender, HermesManager.PowerOnEventArgs e)
        {
            try
            {
                OrdermanDevice od = (OrdermanDevice)_geraete[e.Device.SerialNumber];
                if (od == null)
                {
                    Manager_PowerOn(sender, e);
                    return;
                }
                WriteLog.WriteLogFile(new LogFileArgs("PowerInit", "Orderman " + od.Serial + " wieder eingeschaltet, WS" + od.WS, "OrdermanState"));
                od.PowerOn();
                od.App.ProcessPowerInit(e);
                // The existence check and the copy run under _leser, so no poll read falls between
                // them. For example, WS " 3" checks GetPathMfserver + "pc-om3.txt".
                lock (_leser)
                {
                    // An instruction the till wrote meanwhile is newer; the next poll reads it.
                    if (!System.IO.File.Exists(clsVariablen.GetPathMfserver + "pc-om" + od.WS.Trim() + ".txt"))
                        OrdermanFilePCOM.CopyOrdermanSaveFileToOriginal(od.WS);
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs(ex, "PowerInit", ex.Message, "OrdermanState"));
            }
        }

        /// <summary>
        /// Only the status changes and the device stays in every table. Abfragen skips it, and the
        /// next power-on of its serial takes the PowerInit path. An unknown serial is ignored.
        /// </summary>
        private void Manager_PowerOff(object sender, HermesManager.PowerOnEventArgs e)
        {
            OrdermanDevice od = (OrdermanDevice)_geraete[e.Device.SerialNumber];
            if (od != null)
            {
                od.PowerOff();
            }
        }

        /// <summary>
        /// One poll: the instruction file of each online handheld's workstation, one after
        /// another.
        /// </summary>
        public void Abfragen()
        {
            // Copying the list under the lock lets power events add devices while the loop runs; a
            // device added meanwhile is first polled on the next call.
            OrdermanDevice[] geraete;
            lock (_geraete)
            {
                geraete = _reihenfolge.ToArray();
            }
            foreach (OrdermanDevice od in geraete)
            {
                if (od.Status != OrdermanDevice.OrdermanStatus.Online)
                {
                    continue;
                }
                try
                {
                    // A failure here, including a file with no first line, is caught for this
                    // device only, so the other handhelds are still polled.
                    string[] lines;
                    lock (_leser)
                    {
                        lines = OrdermanFilePCOM.ReadOrdermanFile(od.WS, _leser);
                    }
                    // The instruction is the first line, trimmed and upper-cased; for example "
                    // show-x " becomes "SHOW-X", which the constants are compared against.
                    string anweisung = lines[0].Trim().ToUpper();
                    // These two instructions skip the device: the shared fields and the device's
                    // list keep their earlier values and nothing is shown.
                    if (anweisung == clsInstructions.KEINEDATEI || anweisung == clsInstructions.FILESPERRE)
                    {
                        continue;
                    }
                    // Stored only for an instruction that is handled; the device's OMList now
                    // refers to the list just read into _leser.
                    _lines = lines;
                    _anweisung = anweisung;
                    od.OMDaten.OMList = _leser.OMDaten.OMList;
                    // Routing is by prefix. "MBOX-" goes to the message box table, and "REFRESH-"
                    // plus three named instructions go to HandleDaten. Anything else goes to
                    // KasseAnforderungDBOX, whose default logs it as unhandled.
                    if (anweisung.StartsWith("MBOX-"))
                    {
                        od.KasseAnforderungMBOX();
                    }
                    else if (anweisung.StartsWith("REFRESH-") || anweisung == clsInstructions.TESTORDERMANEXE
                        || anweisung == clsInstructions.TISCHUEBERSPRINGEN_ALT || anweisung == clsInstructions.SHOWDBOXMESSAGEEMPFANGEN)
                    {
                        od.HandleDaten();
                    }
                    else
                    {
                        od.KasseAnforderungDBOX();
                    }
                }
                catch (Exception ex)
                {
                    WriteLog.WriteLogFile(new LogFileArgs(ex, "Abfragen", ex.Message, "OrdermanState"));
                }
            }
        }

        /// <summary>
        /// Returns a line of the file read last, with a null line given as empty. An index beyond
        /// the array throws IndexOutOfRangeException.
        /// </summary>
        private string Zeile(int index)
        {
            return _lines[index] ?? string.Empty;
        }

        /// <summary>
        /// Writes the unhandled instruction to the workstation's Orderman log; nothing is shown on
        /// the handheld.
        /// </summary>
        private void KeineZeile(OrdermanDevice OD)
        {
            WriteLog.WriteLogOrderman("Anweisung ohne Bearbeitung: " + _anweisung, OD.WS);
        }

        /// <summary>
        /// Online is the only status that Abfragen polls.
        /// </summary>
        public void PowerOn(OrdermanDevice OD)
        {
            OD.Status = OrdermanDevice.OrdermanStatus.Online;
        }

        public void PowerOff(OrdermanDevice OD)
        {
            OD.Status = OrdermanDevice.OrdermanStatus.Offline;
        }

        /// <summary>
        /// Three groups of instructions map to MsgBoxMode 4, 3 or 12. The file's second line goes
        /// to Daten2 and its third line to MSGBoxDaten. An instruction in none of the groups is
        /// logged and no box is shown.
        /// </summary>
        public void KasseAnforderungMBOX(OrdermanDevice OD)
        {
            OrdermanDaten daten = OD.OMDaten;
            switch (_anweisung)
            {
                case clsInstructions.MBOXOW:
                case clsInstructions.MBOXOI:
                case clsInstructions.MBOXOQ:
                case clsInstructions.MBOXOC:
                case clsInstructions.MBOXOIX:
                    daten.MsgBoxMode = 4;
                    break;
                case clsInstructions.MBOXYNW:
                case clsInstructions.MBOXYNI:
                case clsInstructions.MBOXYNQ:
                case clsInstructions.MBOXYNC:
                    daten.MsgBoxMode = 3;
                    break;
                case clsInstructions.MBOXRCW:
                case clsInstructions.MBOXRCI:
                case clsInstructions.MBOXRCQ:
                case clsInstructions.MBOXRCC:
                    daten.MsgBoxMode = 12;
                    break;
                default:
                    KeineZeile(OD);
                    return;
            }
            // This is assigned for every box shown, so a true left by an earlier MBOXOIX does not
            // carry over to the next box.
            daten.ShowGutscheinDaten = _anweisung == clsInstructions.MBOXOIX;
            daten.Daten2 = Zeile(1);
            daten.MSGBoxDaten = Zeile(2);
            OD.App.ShowMessageBoxDelegate(daten);
        }

        /// <summary>
        /// Picks the handheld screen by instruction. Most cases first put the file's second line
        /// into Daten or Daten2; SHOWDBOXRETRZI puts it into both. Paired instructions share one
        /// screen and differ only by a flag or value set here. liste is taken before the switch, so
        /// the list screens get the list read with this instruction.
        /// </summary>
        public void KasseAnforderungDBOX(OrdermanDevice OD)
        {
            OrdermanDaten daten = OD.OMDaten;
            DeviceApp app = OD.App;
            List<string> liste = daten.OMList;
            switch (_anweisung)
            {
                case clsInstructions.SHOWDBOXDIV:
                    daten.Daten2 = Zeile(1);
                    app.ShowDboxDivDelegate(daten);
                    break;
                case clsInstructions.DELDBOXDIV:
                    app.UnShowDboxDivDelegate(daten);
                    break;
                case clsInstructions.DBOXCODE:
                    app.ShowAnmeldungDelegate();
                    break;
                case clsInstructions.DBOXCHEF:
                    daten.Daten = Zeile(1);
                    app.ShowAnmeldungChefDelegate(daten);
                    break;
                case clsInstructions.SHOWDBOXRABATT:
                    daten.Daten2 = Zeile(1);
                    app.ShowRabattDelegate(daten);
                    break;
                case clsInstructions.SHOWDBOXCHIPVERWALTUNG:
                    daten.Daten2 = Zeile(1);
                    app.ShowBoxChipverwaltungDelegate(daten);
                    break;
                case clsInstructions.SHOWDBOXCHIPAUFWERTEN:
                    daten.Daten2 = Zeile(1);
                    app.ShowDboxChipAufwerten(daten);
                    break;
                case clsInstructions.SHOWDBOXTISCHUMBUCHEN:
                    app.ShowTischUmbuchenDelegate();
                    break;
                case clsInstructions.SHOWDBOXCCTRXREFNBRIN:
                    app.ShowDboxReferenznummerDelegate();
                    break;
                case clsInstructions.SHOWDBOXCCTRX:
                    daten.Daten = Zeile(1);
                    app.ShowDboxCreditCardDelegate(daten);
                    break;
                case clsInstructions.INIT:
                    app.CreateCCFormExKeyDelegate(daten);
                    break;
                case clsInstructions.SHOWDBOXCCTRXOK:
                    daten.Daten = Zeile(1);
                    app.ShowDboxInfoDelegate(daten);
                    break;
                case clsInstructions.SHOWDBOXTISCHFUNKTIONEN:
                    // These cases share one list screen: the MyDispWindow value chooses the window
                    // built from the file's list, and SHOWREDISP also passes the second line in
                    // Daten.
                    app.ShowFunktionenDelegate(liste, MyDispWindow.Funktionen, daten);
                    break;
                case clsInstructions.SHOWORDISP:
                    app.ShowFunktionenDelegate(liste, MyDispWindow.Ordisp, daten);
                    break;
                case clsInstructions.SHOWREDISP:
                    daten.Daten = Zeile(1);
                    app.ShowFunktionenDelegate(liste, MyDispWindow.Redisp, daten);
                    break;
                case clsInstructions.SHOWDBOXINTERNEKONTEN:
                    app.ShowFunktionenDelegate(liste, MyDispWindow.Kidisp, daten);
                    break;
                case clsInstructions.SHOWDBOXSTORNOGRUND:
                    app.ShowFunktionenDelegate(liste, MyDispWindow.Stornogrund, daten);
                    break;
                case clsInstructions.SHOWDBOX2BUTTONS:
                    app.ShowFunktionenDelegate(liste, MyDispWindow.Dbox2Buttons, daten);
                    break;
                case clsInstructions.SHOWDBOX4BUTTONS:
                    app.ShowFunktionenDelegate(liste, MyDispWindow.Dbox4Buttons, daten);
                    break;
                case clsInstructions.SHOWDBOX5BUTTONS:
                    app.ShowFunktionenDelegate(liste, MyDispWindow.Dbox5Buttons, daten);
                    break;
                case clsInstructions.SHOWDBOXREADCHIP:
                    app.ShowDboxOCDelegate(daten);
                    break;
                case clsInstructions.SHOWDBOXREDRUCK:
                    app.ShowFunktionenDelegate(liste, MyDispWindow.DboxRechnung, daten);
                    break;
                case clsInstructions.SHOWDBOXRECHNUNG:
                    app.ShowRechnungDelegate(daten);
                    break;
                case clsInstructions.SHOWDBOXTISCHPLANG:
                    app.ShowTischplanGDelegate(daten);
                    break;
                case clsInstructions.SHOWDBOXTISCHPLAN:
                    // SHOWDBOXTISCHPLAN opens the same screen as SHOWDBOXTISCHPLANG when
                    // clsVariablen.UseTischplanG is set.
                    if (clsVariablen.UseTischplanG)
                    {
                        app.ShowTischplanGDelegate(daten);
                    }
                    else
                    {
                        app.ShowTischplanDelegate(daten);
                    }
                    break;
                case clsInstructions.SHOWDBOXTINR:
                    app.ShowTischnummerDelegate(daten);
                    break;
                case clsInstructions.SHOWDBOXTISCHUEB:
                    daten.Daten2 = Zeile(1);
                    app.ShowTischUeberDelegate(daten);
                    break;
                case clsInstructions.SHOWDBOXBUDISP:
                    daten.Daten2 = Zeile(1);
                    app.ShowDboxZimmerDelegate(daten);
                    break;
                case clsInstructions.SHOWDBOXGADISP:
                    daten.Daten2 = Zeile(1);
                    app.ShowDboxGaDispDelegate(daten);
                    break;
                case clsInstructions.SHOWDBOXBDDISP:
                    app.ShowDboxBDDispDelegate(daten);
                    break;
                case clsInstructions.SHOWDBOXZLG:
                    daten.Daten2 = Zeile(1);
                    app.ShowDboxZLGDelegate(daten);
                    break;
                case clsInstructions.DELDBOXZLG:
                    app.CloseDboxZLGDelegate(daten);
                    break;
                case clsInstructions.SHOWDBOXFWBETRAG:
                    daten.Daten2 = Zeile(1);
                    app.ShowFremdWaeDelegate(daten);
                    break;
                case clsInstructions.SHOWDBOXRETRZI:
                    daten.Daten = Zeile(1);
                    daten.Daten2 = Zeile(1);
                    app.ShowRetrDelegate(daten);
                    break;
                case clsInstructions.SHOWDBOXANZAHLGUTSCHEINE:
                    // Daten carries a fixed marker rather than a file line, and Daten2 carries the
                    // second line.
                    daten.Daten = "GUTSCHEIN";
                    daten.Daten2 = Zeile(1);
                    app.ShowAnzahlGutscheineDelegate(daten);
                    break;
                case clsInstructions.SHOWDBOXANZAHLGAESTE:
                    daten.Daten = "GAESTE";
                    daten.Daten2 = Zeile(1);
                    app.ShowAnzahlGaesteDelegate(daten);
                    break;
                case clsInstructions.SHOWDBOXGUTSCHEINNUMMER:
                case clsInstructions.SHOWDBOXKUNDENNUMMER:
                    // Assigned both ways, so the flag is true only for SHOWDBOXKUNDENNUMMER and
                    // never left over from an earlier call.
                    daten.IsKundennummer = _anweisung == clsInstructions.SHOWDBOXKUNDENNUMMER;
                    app.ShowDboxGutscheinNummerDelegate(daten);
                    break;
                case clsInstructions.SHOWDBOXSPLITT:
                case clsInstructions.SHOWDBOXSPLITTMB:
                    daten.IsMB = _anweisung == clsInstructions.SHOWDBOXSPLITTMB;
                    app.ShowSplittenDelegate(daten);
                    break;
                case clsInstructions.SHOWDBOXANZAHLUNG:
                case clsInstructions.SHOWDBOXZADISP:
                    // One screen serves both instructions; ShowZaDisp is true only for
                    // SHOWDBOXZADISP.
                    daten.ShowZaDisp = _anweisung == clsInstructions.SHOWDBOXZADISP;
                    daten.Daten2 = Zeile(1);
                    app.ShowDboxAnzahlungDelegate(daten);
                    break;
                case clsInstructions.SHOWDBOXBEILAGENGRUPPE:
                    app.ShowBeilagenGruppeDelegate(daten);
                    break;
                case clsInstructions.SHOWDBOXMENGEBEILAGE:
                    daten.Daten = Zeile(1);
                    app.ShowMengeBeilageDelegate(daten);
                    break;
                case clsInstructions.SHOWDBOXPREIS:
                case clsInstructions.SHOWDBOXARTEXT:
                    // The preis/text choice tells the shared screen which of the two inputs to
                    // show.
                    daten.PreisText = _anweisung == clsInstructions.SHOWDBOXPREIS ? PreisText.preis : PreisText.text;
                    daten.Daten2 = Zeile(1);
                    app.ShowPreisTextDelegate(daten);
                    break;
                case clsInstructions.SHOWDBOXPRODUKTINFO:
                    daten.Daten = Zeile(1);
                    app.ShowDboxProduktInfoDelegate(daten);
                    break;
                case clsInstructions.SHOWDBOXADRESSEREDRUCK:
                case clsInstructions.SHOWDBOXADRESSEREDRUCKGADISP:
                case clsInstructions.SHOWDBOXADRESSEREDRUCKGADISPSA:
                    // Daten carries the instruction itself, so the address screen gets one of the
                    // three variants. SETFOCUSDBOXADRESSEREDRUCK passes "REFRESH" instead through
                    // the same call.
                    daten.Daten = _anweisung;
                    daten.Daten2 = Zeile(1);
                    app.ShowAdressDelegate(daten);
                    break;
                case clsInstructions.SETFOCUSDBOXADRESSEREDRUCK:
                    daten.Daten = "REFRESH";
                    daten.Daten2 = Zeile(1);
                    app.ShowAdressDelegate(daten);
                    break;
                case clsInstructions.SHOWDBOXSIGN:
                    app.ShowSignDelegate(daten);
                    break;
                case clsInstructions.PRINTRECHNUNG:
                    app.PrintBillOnBeltPrinterDelegate(daten);
                    break;
                case clsInstructions.SHOWDBOXBONIEREN:
                    // OMList is cleared before the order screen opens, so the list read with this
                    // instruction is not passed to it.
                    daten.OMList = null;
                    app.ShowBonierFensterDelegate(daten);
                    break;
                case clsInstructions.SHOWDBOXMENGESTORNO:
                    daten.Daten2 = Zeile(1);
                    app.ShowDboxMengeStornoDelegate(daten);
                    break;
                // An instruction with no case here is logged and nothing opens.
                default:
                    KeineZeile(OD);
                    break;
            }
        }

        /// <summary>
        /// Handles the "REFRESH-" instructions and the named ones routed here. Some cases only
        /// store the list in a field of OrdermanDaten for later screens, some store it and start a
        /// download to the handheld, and some redraw the order screen with a value from the second
        /// line.
        /// </summary>
        public void HandleDaten(OrdermanDevice OD)
        {
            OrdermanDaten daten = OD.OMDaten;
            DeviceApp app = OD.App;
            List<string> liste = daten.OMList;
            switch (_anweisung)
            {
                case clsInstructions.TESTORDERMANEXE:
                    // On the handheld's thread: the write waits until the till has taken the last
                    // answer, which must not hold up the poll of the other handhelds.
                    ((IHermesDevice)_hermesGeraete[OD.Serial]).BeginInvoke(new DeviceApp.MyDelegate(delegate { OrdermanFilePCOM.WriteOrdermanFile("OK", OD.WS); }), null);
                    break;
                case clsInstructions.REFRESHGANAMEZI:
                    app.ShowFunktionenDelegate(liste, MyDispWindow.ZiDisp, daten);
                    break;
                case clsInstructions.REFRESHREDISP:
                    app.ShowFunktionenDelegate(liste, MyDispWindow.RefreshRedisp, daten);
                    break;
                case clsInstructions.REFRESHZLGZART:
                    // The list is only stored in the device's data; nothing is shown or downloaded
                    // for these two.
                    daten.ListZART = liste;
                    break;
                case clsInstructions.REFRESHZLGWAE:
                    daten.ListZWAE = liste;
                    break;
                case clsInstructions.REFRESHRETR:
                    daten.Daten = Zeile(1);
                    daten.Daten2 = Zeile(1);
                    app.ShowRetrDelegate(daten);
                    break;
                case clsInstructions.REFRESHARV:
                    // Builds and downloads the articles the same way a first power-on does when
                    // its article file exists.
                    new clsHelpFunc(OD).LadeArtikelToOM();
                    app.RunDownloadDaten(daten);
                    break;
                case clsInstructions.REFRESHGA:
                    daten.GaList = liste;
                    app.RunDownloadGaDaten(daten);
                    break;
                case clsInstructions.REFRESHBD:
                    daten.BDList = liste;
                    app.RunDownloadBDDaten(daten);
                    break;
                case clsInstructions.REFRESHARSG:
                    daten.SgList = liste;
                    app.RunDownloadSgDaten(daten);
                    break;
                // Like TESTORDERMANEXE, this runs through BeginInvoke on the handheld's device
                // rather than through a DeviceApp delegate, so the poll does not wait for it.
                case clsInstructions.SHOWDBOXMESSAGEEMPFANGEN:
                    ((IHermesDevice)_hermesGeraete[OD.Serial]).BeginInvoke(new DeviceApp.MyDelegateDaten(app.ShowMessageOnSol), new object[] { daten });
                    break;
                case clsInstructions.REFRESHTISCH:
                case clsInstructions.REFRESHTISCHPGUP:
                case clsInstructions.REFRESHTISCHPGDN:
                    app.ShowBonierFensterDelegate(daten);
                    break;
                case clsInstructions.REFRESHGANAME:
                    // These cases clear OMList before redrawing the order screen; the value they
                    // need goes through its own field.
                    daten.OMList = null;
                    app.ShowBonierFensterDelegate(daten);
                    break;
                case clsInstructions.REFRESHSUTISCH:
                    daten.OMList = null;
                    daten.SuTisch = Zeile(1);
                    app.ShowBonierFensterDelegate(daten);
                    break;
                case clsInstructions.REFRESHBEDIENER:
                case clsInstructions.REFRESHKENAME:
                case clsInstructions.REFRESHNAME:
                    daten.OMList = null;
                    daten.Bedienername = Zeile(1);
                    app.ShowBonierFensterDelegate(daten);
                    break;
                case clsInstructions.TISCHUEBERSPRINGEN:
                case clsInstructions.TISCHUEBERSPRINGEN_ALT:
                    daten.OMList = null;
                    // Int64.Parse throws on an empty or non-numeric second line, and the poll's
                    // catch logs it. For example, "0000000000001200" gives 1200: table 12 in
                    // hundredths, the form frmTischnummer stores.
                    daten.Tischnummer = Int64.Parse(Zeile(1).Trim());
                    daten.BRefreshTischnummer = true;
                    app.ShowBonierFensterDelegate(daten);
                    break;
                default:
                    KeineZeile(OD);
                    break;
            }
        }

        /// <summary>
        /// These IOrdermanState members have no work in this dispatcher and return at once.
        /// </summary>
        public void CreateMask(OrdermanDevice OD)
        {
        }

        public void KasseSetMBOX(OrdermanDevice OD)
        {
        }

        public void TouchButtonPressed(OrdermanDevice OD)
        {
        }

        public void NumpadClosed(OrdermanDevice OD)
        {
        }

        public void TouchMenuCard(OrdermanDevice OD)
        {
        }

        /// <summary>
        /// One state object serves every device, so it returns itself.
        /// </summary>
        public IOrdermanState ReturnState()
        {
            return this;
        }
    }
}
