/*
 * Connects the till program to one handheld device and drives its screens, lists and belt printer.
 * ProcessPowerOn and ProcessPowerInit set up resources and messaging and clear cached state. The
 * public *Delegate and Run* methods pass work to _device.BeginInvoke, and the Show* targets then
 * create a dialog form or reuse a cached one. Printing runs PrintBillOnBeltPrinter, then a
 * Bluetooth service lookup, then BtReady and PrintBill, and job_Completed writes "OK" or an "F"
 * reason through OrdermanFilePCOM. The Download*ToSol methods build numbered RecordSets from list
 * data, store them in clsVariablen tables and transmit them while a progress form is shown.
 */
using NLog;
using ORDERMAN.OmanDRV;
using ORDERMAN.OmanDRV.Devices;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Bluetooth;
using ORDERMAN.OmanDRV.Hermes.Data;
using ORDERMAN.OmanDRV.Hermes.Devices;
using ORDERMAN.OmanDRV.Hermes.FileIO;
using ORDERMAN.OmanDRV.Hermes.Forms;
using ORDERMAN.OmanDRV.Hermes.Messaging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace KassePelrivexOrdermanSol
{
    public class DeviceApp
    {
        /// <summary>
        /// Static, so every DeviceApp instance shares this one handler. The static constructor
        /// hooks its two events to the log once. Each ProcessPowerOn then passes that instance's
        /// device Messaging object to Connect.
        /// </summary>
        private static MessagingHandler _messagingHandler = new MessagingHandler();
        /// <summary>
        /// These delegate shapes match the BeginInvoke targets below: no argument, one
        /// OrdermanDaten, a string list, a PreisText, or a list plus OrdermanDaten.
        /// </summary>
        public delegate void MyDelegate();
        public delegate void MyDelegateDaten(OrdermanDaten daten);
        public delegate void MyDelegateParam(List<string> param);
        public delegate void MyDelegatePreis(PreisText param);
        public delegate void MyDelegateDatenParam(List<string> param, OrdermanDaten daten);
        /// <summary>
        /// Belt printer service found by the last BtReady or BtReadyImages run. PrintBill creates
        /// its jobs from it, so it must be set before PrintBill is reached.
        /// </summary>
        private IBeltPrinter _printer;
        private string _ws;
        /// <summary>
        /// Latest OrdermanDaten handed in by ShowFunktionenDelegate, ShowBonierfenster,
        /// ShowMengeBeilage, ShowPreisTextFenster or the print and image paths. The list-based
        /// Show* targets and BtReady read this field when they run, not when they are queued.
        /// </summary>
        private OrdermanDaten _omdaten;
        /// <summary>
        /// Exposes the cached credit card form. It is null until ShowCCElpayForm or
        /// ShowCreditCardForm builds it, and ProcessPowerInit sets it back to null.
        /// </summary>
        internal HermesForms.frmCreditCard Creditcard
        {
            get
            {
                return _creditcard;
            }
        }
        /// <summary>
        /// Progress form of the image copy started by CopyImageToDevice. The completion callback in
        /// BtReadyImages destroys it through this field.
        /// </summary>
        private HermesForms.frmProgress frmprogress = null;

        /// <summary>
        /// The job PrintBill last created that has not yet completed. job_Completed clears it.
        /// PrintBill closes a leftover one before it starts a new job.
        /// </summary>
        private ORDERMAN.OmanDRV.Hermes.Bluetooth.IBeltPrinterJob _printerJob = null;
        /// <summary>
        /// Set while PrintBill repeats a print after an IOException, so the repeat is tried only
        /// once. PrintBill's finally block resets it.
        /// </summary>
        private bool _druckWiederholt = false;
        /// <summary>
        /// Cached dialog forms. A Show* method builds a form on first use and reuses it after that,
        /// until ProcessPowerInit sets these fields back to null.
        /// </summary>
        private HermesForms.frmBonieren _bonierFenster = null;
        private HermesForms.frmTischplan _tischplan = null;
        private HermesForms.frmOrDisp _ordisp = null;
        private HermesForms.frmRechnung _rechnung = null;
        private HermesForms.frmSplitten _splitten = null;
        private HermesForms.frmFremdWae _fremdwae = null;
        private HermesForms.frmRetr _retr = null;
        private HermesForms.frmRetr _anzahlgutscheine = null;
        private HermesForms.frmRetr2 _anzahlGaeste = null;
        private HermesForms.frmAnmeldung _anmeldung = null;
        private HermesForms.frmDboxRechnung _dboxrechnung = null;
        private HermesForms.frmGaDisp _gadisp = null;
        private HermesForms.frmShowDboxDiv _dboxDiv = null;
        private HermesForms.frmOC _dboxOC = null;
        private HermesForms.frmTischplanG _tischplanG = null;
        private HermesForms.frmZimmer _dboxzimmer = null;
        private HermesForms.frmTischUeb _dboxtiueb = null;
        private HermesForms.frmDboxBdDisp _dboxbddisp = null;
        private HermesForms.frmAdresse _dboxadresse = null;
        private HermesForms.frmAndereZA _dboxandereza = null;
        private HermesForms.frmBeilagenGruppe _beilagengruppe = null;
        private HermesForms.frmGutschein2 _gutscheincode = null;
        private HermesForms.frmChipverwaltung _dboxchipverwaltung = null;
        private HermesForms.frmKiDisp _kidisp = null;
        private HermesForms.frmReDisp _redisp = null;
        private HermesForms.frmTischnummer _tischnummer = null;
        private HermesForms.frmAnzahlung _dboxanzahlung = null;
        private HermesForms.frmCreditCard _creditcard = null;
        private HermesForms.frmMengeBeilage _mengeBeilage = null;
        private HermesForms.frmShowInfo _showInfo = null;
        private HermesForms.frmRabatt _dboxrabatt = null;
        private HermesForms.frmDboxProduktInfo2 _produktinfo = null;
        private HermesForms.frmDboxChef _dboxchef = null;
        private HermesForms.frmStornoGrund _stornogrund = null;

        /// <summary>
        /// Set to false before a Bluetooth service lookup and to true once BtReady finds a belt
        /// printer.
        /// </summary>
        private bool isBeltPrinterReady = false;
        private bool NoBeltPrinterAvailable = false;
        private ORDERMAN.OmanDRV.Hermes.IHermesDevice _device = null;
        /// <summary>
        /// Connection type from the last power event. It is passed to every frmCreditCard that is
        /// built.
        /// </summary>
        private HermesManager.ConnectionType connType;
        /// <summary>
        /// Runs once per type, so the two log handlers are attached only once however many
        /// DeviceApp instances exist.
        /// </summary>
        static DeviceApp()
        {
            _messagingHandler.ReceivedMessage += delegate { WriteLog.WriteLogFile(new LogFileArgs("ReceivedMessage", "Nachricht vom Orderman empfangen", "DeviceApp")); };
            _messagingHandler.ConfirmedMessage += delegate { WriteLog.WriteLogFile(new LogFileArgs("ConfirmedMessage", "Nachricht vom Orderman bestätigt", "DeviceApp")); };
        }

        /// <summary>
        /// Only stores the device and the workstation id. Resources, messaging and forms are set up
        /// later by ProcessPowerOn or ProcessPowerInit.
        /// </summary>
        public DeviceApp(IHermesDevice device, string workstation)
        {
            _device = device;
            _ws = workstation;
        }

        /// <summary>
        /// Handles power-on. It loads the device resources from Resources\Sol under the current
        /// directory, connects the shared messaging handler, shows the PowerOn form and records the
        /// connection type. Any failure is logged and not rethrown.
        /// </summary>
        public void ProcessPowerOn(HermesManager.PowerOnEventArgs e)
        {
            try
            {
                // Built from Environment.CurrentDirectory, so the result depends on the process's
                // working directory at call time.
                string path = Environment.CurrentDirectory + "\\Resources\\Sol";
                _device.Resources.Init(path);
                // The cast to ISol throws if the device does not implement it. The catch below
                // logs that, and connType then keeps its old value.
                _messagingHandler.Connect(((ISol)_device).Messaging);
                bool isLogFileShown = false;
                // The log display flag is true only when both hold: the connection is Bluetooth
                // and clsVariablen.LoadLogsFromSol is set.
                if (e.ConnectionType == HermesManager.ConnectionType.Bluetooth && clsVariablen.LoadLogsFromSol)
                {
                    isLogFileShown = true;
                }
                HermesForms.PowerOn powerOnForm = new HermesForms.PowerOn(_device,isLogFileShown);
                powerOnForm.Show();
                
                // Stored after the form is shown, so a failure in any earlier step leaves connType
                // unchanged.
                connType = e.ConnectionType;
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("PowerOn", ex.Message, "DeviceApp"));
            }
        }

        /// <summary>
        /// Handles power init. It reloads resources, then clears every cached dialog field so the
        /// next Show* call builds a fresh form for the device. It also resets flags in _omdaten and
        /// may start a printer image download.
        /// </summary>
        public void ProcessPowerInit(HermesManager.PowerOnEventArgs e)
        {
            try
            {
                connType = e.ConnectionType;
                string path = Environment.CurrentDirectory + "\\Resources\\Sol";
                _device.Resources.Init(path);

                // All cached dialog fields are cleared here; frmprogress and _printerJob are not
                // among them. Forms that are still open are not destroyed, only forgotten.
                _bonierFenster = null;
                _tischplan = null;
                _rechnung = null;
                _ordisp = null;
                _splitten = null;
                _fremdwae = null;
                _retr = null;
                _anmeldung = null;
                _dboxrechnung = null;
                _tischplanG = null;
                _dboxzimmer = null;
                _dboxtiueb = null;
                _dboxbddisp = null;
                _dboxadresse = null;
                _gadisp = null;
                _anzahlgutscheine = null;
                _anzahlGaeste = null;
                _dboxandereza = null;
                _creditcard = null;
                _showInfo = null;
                _dboxchipverwaltung = null;
                _dboxanzahlung = null;
                _dboxOC = null;
                _beilagengruppe = null;
                _dboxrabatt = null;
                _gutscheincode = null;
                _produktinfo = null;
                _dboxchef = null;
                _redisp = null;
                _kidisp = null;
                _stornogrund = null;
                _mengeBeilage = null;
                _tischnummer = null;
                _dboxDiv = null;
                // _omdaten is null until one of the methods that store it has run. The reset
                // allows ShowPreisTextFenster to open its form again. GetBTServicesList = true
                // makes the next print look up the Bluetooth services anew.
                if (_omdaten != null)
                {
                    _omdaten.IsBonsortierungFormLoaded = false;
                    _omdaten.IsPreisTextFensterLoaded = false;
                    _omdaten.GetBTServicesList = true;
                }

                // Marker file "<serial>PRT.txt" in Resources\Sol. PrintBill writes it after it
                // downloads the bitmap image to the printer, so its presence means the image was
                // already sent for this serial number.
                string path1 = Environment.CurrentDirectory + "\\Resources\\Sol\\" + ((IDevice)_device).SerialNumber.ToString() + "PRT.txt";
                // Uses the BTPrinterFilename value already in clsVariablen.
                // LoadPrinterImagesToOrderman reads it again from the ini file. With no marker and
                // a configured image, the image copy is started.
                if (!File.Exists(path1) && !string.IsNullOrEmpty(clsVariablen.BTPrinterFilename))
                {
                    LoadPrinterImagesToOrderman(_omdaten);
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("PowerInit", ex.Message, "DeviceApp"));
            }
        }

        public void RunDownloadDaten(OrdermanDaten daten)
        {
            _device.BeginInvoke(new MyDelegateDaten(DownloadListenToSol), new object[] { daten });
        }

        public void RunDownloadGaDaten(OrdermanDaten daten)
        {
            _device.BeginInvoke(new MyDelegateDaten(DownloadGaListenToSol), new object[] { daten });
        }
        public void RunDownloadSgDaten(OrdermanDaten daten)
        {
            _device.BeginInvoke(new MyDelegateDaten(DownloadSGListenToSol), new object[] { daten });
        }
        public void RunDownloadBDDaten(OrdermanDaten daten)
        {
            _device.BeginInvoke(new MyDelegateDaten(DownloadBDListenToSol), new object[] { daten });
        }

        /// <summary>
        /// ShowMessageBox builds a new message form on each call.
        /// </summary>
        public void ShowMessageBoxDelegate(OrdermanDaten daten)
        {
            _device.BeginInvoke(new MyDelegateDaten(ShowMessageBox), new object[] { daten });
        }

        public void ShowBeilagenGruppeDelegate(OrdermanDaten daten)
        {
            _device.BeginInvoke(new MyDelegateDaten(ShowBeilagenGruppeFenster), new object[] { daten });
        }

        public void ShowBoxChipverwaltungDelegate(OrdermanDaten daten)
        {
            _device.BeginInvoke(new MyDelegateDaten(ShowChipverwaltung), new object[] { daten });
        }

        public void ShowDboxAnzahlungDelegate(OrdermanDaten daten)
        {
            _device.BeginInvoke(new MyDelegateDaten(ShowAnzahlung), new object[] { daten });
        }

        public void ShowDboxDivDelegate(OrdermanDaten daten)
        {
            _device.BeginInvoke(new MyDelegateDaten(ShowDBoxDiv), new object[] { daten });
        }
        /// <summary>
        /// Queues UnShowDBoxDiv, which destroys the cached frmShowDboxDiv so the next ShowDBoxDiv
        /// builds a new one.
        /// </summary>
        public void UnShowDboxDivDelegate(OrdermanDaten daten)
        {
            _device.BeginInvoke(new MyDelegateDaten(UnShowDBoxDiv), new object[] { daten });
        }
        public void ShowSplittenDelegate(OrdermanDaten daten)
        {
            _device.BeginInvoke(new MyDelegateDaten(ShowSplittenFenster), new object[] { daten });
        }

        public void ShowRechnungDelegate(OrdermanDaten daten)
        {
            _device.BeginInvoke(new MyDelegateDaten(ShowRechnungFenster), new object[] { daten });
        }

        public void ShowBonierFensterDelegate(OrdermanDaten omdaten)
        {
            _device.BeginInvoke(new MyDelegateDaten(ShowBonierfenster), new object[] { omdaten });
        }

        public void ShowFremdWaeDelegate(OrdermanDaten omdaten)
        {
            _device.BeginInvoke(new MyDelegateDaten(ShowFremdWae), new object[] { omdaten });
        }

        public void ShowRetrDelegate(OrdermanDaten omdaten)
        {
            _device.BeginInvoke(new MyDelegateDaten(ShowRetr), new object[] { omdaten });
        }
        public void ShowAnzahlGutscheineDelegate(OrdermanDaten omdaten)
        {
            _device.BeginInvoke(new MyDelegateDaten(ShowAnzahlGutscheine), new object[] { omdaten });
        }
        public void ShowDboxGutscheinNummerDelegate(OrdermanDaten omdaten)
        {
            _device.BeginInvoke(new MyDelegateDaten(ShowDboxGutscheinNummer), new object[] { omdaten });
        }
        public void ShowAnzahlGaesteDelegate(OrdermanDaten omdaten)
        {
            _device.BeginInvoke(new MyDelegateDaten(ShowAnzahlGaeste), new object[] { omdaten });
        }

        public void ShowDboxProduktInfoDelegate(OrdermanDaten omdaten)
        {
            _device.BeginInvoke(new MyDelegateDaten(ShowProduktInfo), new object[] { omdaten });
        }
        public void ShowPreisTextDelegate(OrdermanDaten omdaten)
        {
            _device.BeginInvoke(new MyDelegateDaten(ShowPreisTextFenster), new object[] { omdaten });
        }
        public void ShowMengeBeilageDelegate(OrdermanDaten omdaten)
        {
            _device.BeginInvoke(new MyDelegateDaten(ShowMengeBeilage), new object[] { omdaten });
        }
        /// <summary>
        /// No-argument targets are queued with a null argument array through MyDelegate.
        /// </summary>
        public void ShowAnmeldungDelegate()
        {
            _device.BeginInvoke(new MyDelegate(ShowAnmeldung), null);
        }
        public void ShowAnmeldungChefDelegate(OrdermanDaten omdaten)
        {
            _device.BeginInvoke(new MyDelegateDaten(ShowChef), new object[] { omdaten });
        }

        public void ShowTischUmbuchenDelegate()
        {
            _device.BeginInvoke(new MyDelegate(ShowTischUmbuchen), null);
        }

        /// <summary>
        /// Queues ShowCCElpayForm. That method only prepares the credit card form and does not show
        /// it.
        /// </summary>
        public void CreateCCFormExKeyDelegate(OrdermanDaten omdaten)
        {
            _device.BeginInvoke(new MyDelegateDaten(ShowCCElpayForm), new object[] { omdaten });
        }
        public void ShowDboxGaDispDelegate(OrdermanDaten omdaten)
        {
            _device.BeginInvoke(new MyDelegateDaten(ShowGaDisp), new object[] { omdaten });
        }
        public void ShowDboxBDDispDelegate(OrdermanDaten omdaten)
        {
            _device.BeginInvoke(new MyDelegateDaten(ShowBDDisp), new object[] { omdaten });
        }
        /// <summary>
        /// Paired with CloseDboxZLGDelegate. Both work on the same cached frmAndereZA.
        /// </summary>
        public void ShowDboxZLGDelegate(OrdermanDaten omdaten)
        {
            _device.BeginInvoke(new MyDelegateDaten(ShowDboxZLG), new object[] { omdaten });
        }
        public void ShowDboxZimmerDelegate(OrdermanDaten omdaten)
        {
            _device.BeginInvoke(new MyDelegateDaten(ShowZiDisp), new object[] { omdaten });
        }
        public void ShowTischplanDelegate(OrdermanDaten omdaten)
        {
            _device.BeginInvoke(new MyDelegateDaten(ShowTischplan), new object[] { omdaten });
        }
        public void ShowTischplanGDelegate(OrdermanDaten omdaten)
        {
            _device.BeginInvoke(new MyDelegateDaten(ShowTischplanG), new object[] { omdaten });
        }
        public void ShowTischUeberDelegate(OrdermanDaten omdaten)
        {
            _device.BeginInvoke(new MyDelegateDaten(ShowTischueber), new object[] { omdaten });
        }

        public void ShowTischnummerDelegate(OrdermanDaten omdaten)
        {
            _device.BeginInvoke(new MyDelegateDaten(ShowTischnummer), new object[] { omdaten });
        }
        public void ShowAdressDelegate(OrdermanDaten omdaten)
        {
            _device.BeginInvoke(new MyDelegateDaten(ShowDboxAdresse), new object[] { omdaten });
        }
        /// <summary>
        /// Entry point for printing a receipt. PrintBillOnBeltPrinter decides whether a Bluetooth
        /// service lookup must happen first.
        /// </summary>
        public void PrintBillOnBeltPrinterDelegate(OrdermanDaten omdaten)
        {
            _device.BeginInvoke(new MyDelegateDaten(PrintBillOnBeltPrinter), new object[] { omdaten });
        }

        /// <summary>
        /// Queues ShowChipAufwerten, which opens frmTischUmbuchen in the mode that takes
        /// OrdermanDaten.
        /// </summary>
        public void ShowDboxChipAufwerten(OrdermanDaten omdaten)
        {
            _device.BeginInvoke(new MyDelegateDaten(ShowChipAufwerten), new object[] { omdaten });
        }
        public void ShowSignDelegate(OrdermanDaten omdaten)
        {
            _device.BeginInvoke(new MyDelegateDaten(ShowSign), new object[] { omdaten });
        }
        public void ShowRabattDelegate(OrdermanDaten omdaten)
        {
            _device.BeginInvoke(new MyDelegateDaten(ShowRabatt), new object[] { omdaten });
        }

        public void CloseDboxZLGDelegate(OrdermanDaten omdaten)
        {
            _device.BeginInvoke(new MyDelegateDaten(CloseDboxZLG), new object[] { omdaten });
        }

        /// <summary>
        /// Stores omdaten in _omdaten first and then queues the target chosen by windows. Every
        /// target except ShowDboxRechnung reads _omdaten when it runs, so a later call that
        /// replaces _omdaten before then changes what it sees. A window value without a case queues
        /// nothing.
        /// </summary>
        public void ShowFunktionenDelegate(List<string> param, MyDispWindow windows, OrdermanDaten omdaten)
        {
            try
            {
                _omdaten = omdaten;
                switch (windows)
                {
                    case MyDispWindow.Funktionen:
                        _device.BeginInvoke(new MyDelegateParam(ShowFunktionen), new object[] { param });
                        break;
                    case MyDispWindow.Ordisp:
                        _device.BeginInvoke(new MyDelegateParam(ShowOrDisp), new object[] { param });
                        break;
                    case MyDispWindow.Redisp:
                        _device.BeginInvoke(new MyDelegateParam(ShowReDisp), new object[] { param });
                        break;
                    // RefreshRedisp shows the ReDisp form if needed and then refreshes it with
                    // param. Redisp only shows it.
                    case MyDispWindow.RefreshRedisp:
                        _device.BeginInvoke(new MyDelegateParam(RefreshReDisp), new object[] { param });
                        break;
                    case MyDispWindow.Dbox2Buttons:
                        _device.BeginInvoke(new MyDelegateParam(ShowDbox2Buttons), new object[] { param });
                        break;
                    case MyDispWindow.Dbox4Buttons:
                        _device.BeginInvoke(new MyDelegateParam(ShowDbox4Buttons), new object[] { param });
                        break;
                    case MyDispWindow.Dbox5Buttons:
                        _device.BeginInvoke(new MyDelegateParam(ShowDbox5Buttons), new object[] { param });
                        break;
                    case MyDispWindow.Kidisp:
                        _device.BeginInvoke(new MyDelegateParam(ShowKiDisp), new object[] { param });
                        break;
                    case MyDispWindow.Stornogrund:

                        _device.BeginInvoke(new MyDelegateParam(ShowStornoGrund), new object[] { param });
                        break;
                    // Resolves to the List<string> overload of ShowZiDisp, which uses the shared
                    // frmOrDisp with its flag set to true. It does not use frmZimmer.
                    case MyDispWindow.ZiDisp:

                        _device.BeginInvoke(new MyDelegateParam(ShowZiDisp), new object[] { param });
                        break;
                    // The only case that passes omdaten explicitly, through the two-argument
                    // delegate.
                    case MyDispWindow.DboxRechnung:
                        _device.BeginInvoke(new MyDelegateDatenParam(ShowDboxRechnung), new object[] { param, omdaten });
                        break;


                }
            }
            catch (Exception ex)
            {

                WriteLog.WriteLogFile(new LogFileArgs(ex, "ShowFunktionenDelegate", ex.Message, "DeviceApp"));
            }
        }

        public void ShowDboxCreditCardDelegate(OrdermanDaten omdaten)
        {
            _device.BeginInvoke(new MyDelegateDaten(ShowCreditCardForm), new object[] { omdaten });
        }

        public void ShowDboxOCDelegate(OrdermanDaten omdaten)
        {
            _device.BeginInvoke(new MyDelegateDaten(ShowDboxOC), new object[] { omdaten });
        }
        public void ShowDboxInfoDelegate(OrdermanDaten omdaten)
        {
            _device.BeginInvoke(new MyDelegateDaten(ShowInfoForm), new object[] { omdaten });
        }

        public void ShowDboxMengeStornoDelegate(OrdermanDaten omdaten)
        {
            _device.BeginInvoke(new MyDelegateDaten(ShowDboxMengeStorno), new object[] { omdaten });
        }
        /// <summary>
        /// Queues ShowReferenznummer, which opens frmTischUmbuchen with its flag set to true.
        /// </summary>
        public void ShowDboxReferenznummerDelegate()
        {
            _device.BeginInvoke(new MyDelegate(ShowReferenznummer), null);
        }
        /// <summary>
        /// Unlike most targets, this builds a new form on every call and keeps no reference to it.
        /// If a Bonierfenster exists, its minute timer is stopped first, as most targets here do
        /// before they open another form.
        /// </summary>
        public void ShowMessageBox(OrdermanDaten omdaten)
        {
            try
            {
                if (_bonierFenster != null)
                {
                    _bonierFenster.StopMinutenTimer();
                }
                HermesForms.frmShowMessageBox2 _messagebox = new HermesForms.frmShowMessageBox2(_device, _ws, omdaten);
                _messagebox.Show();
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowMessageBox", ex.Message, "ShowMessageBox"));
            }
        }

        /// <summary>
        /// Builds and shows the frmShowDboxDiv form on first call. Later calls only update its
        /// text, until UnShowDBoxDiv clears the field.
        /// </summary>
        public void ShowDBoxDiv(OrdermanDaten omdaten)
        {
            try
            {
                // Set before the form is built or refreshed, so the form can read mode 1 from
                // omdaten in either case.
                omdaten.MsgBoxMode = 1;
                if (_dboxDiv == null)
                {
                    if (_bonierFenster != null)
                    {
                        _bonierFenster.StopMinutenTimer();
                    }
                    _dboxDiv = new HermesForms.frmShowDboxDiv(_device, _ws, omdaten);
                    _dboxDiv.Show();
                }
                else
                {
                    // The existing form is not shown again here, only its text is set.
                    _dboxDiv.SetTextOnMessageBox();
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowDboxDiv", ex.Message, "ShowDboxDiv"));
            }
        }
        /// <summary>
        /// Storno quantity entry belongs to the Bonierfenster. With no Bonierfenster the till is
        /// answered with "C" and no form opens.
        /// </summary>
        public void ShowDboxMengeStorno(OrdermanDaten omdaten)
        {
            try
            {
                if (_bonierFenster != null)
                {
                    _bonierFenster.StopMinutenTimer();
                }
                if (_bonierFenster != null)
                    _bonierFenster.ShowStornoMenge();
                else
                    OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowDboxDiv", ex.Message, "ShowDboxDiv"));
            }
        }

        /// <summary>
        /// Destroys the cached div form and sets the field to null. Calling it with no form open
        /// does nothing.
        /// </summary>
        public void UnShowDBoxDiv(OrdermanDaten omdaten)
        {
            try
            {
                if (_dboxDiv != null)
                {
                    _dboxDiv.Destroy();
                    _dboxDiv = null;
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("UnShowDboxDiv", ex.Message, "UnShowDboxDiv"));
            }
        }
        /// <summary>
        /// Like most Show* targets, this does nothing when _device is null, stops the Bonierfenster
        /// minute timer, then shows the cached form or a newly built one.
        /// </summary>
        public void ShowAnmeldung()
        {
            try
            {
                if (_device != null)
                {
                    if (_bonierFenster != null)
                    {
                        _bonierFenster.StopMinutenTimer();
                    }
                    if (_anmeldung == null)
                        _anmeldung = new HermesForms.frmAnmeldung(_device, _ws);
                    _anmeldung.Show();
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowAnmeldung", ex.Message, "frmAnmeldung"));
            }

        }
        /// <summary>
        /// Unlike most targets, this leaves the Bonierfenster minute timer running. The form is
        /// built once, so later omdaten values do not reach it until ProcessPowerInit clears the
        /// field.
        /// </summary>
        public void ShowChef(OrdermanDaten omdaten)
        {
            try
            {
                if (_device != null)
                {
                    if (_dboxchef == null)
                        _dboxchef = new HermesForms.frmDboxChef(_device, _ws, omdaten);
                    _dboxchef.Show();
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowDboxChef", ex.Message, "frmDboxChef"));
            }
        }
        /// <summary>
        /// The form gets the daten of the call that built it. Later calls only show it again.
        /// </summary>
        public void ShowRabatt(OrdermanDaten daten)
        {
            try
            {
                if (_device != null)
                {
                    if (_bonierFenster != null)
                    {
                        _bonierFenster.StopMinutenTimer();
                    }
                    if (_dboxrabatt == null)
                        _dboxrabatt = new HermesForms.frmRabatt(_device, _ws, daten);
                    _dboxrabatt.Show();
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowRabatt", ex.Message, "frmRabatt"));
            }
        }
        /// <summary>
        /// Cached after the first call, so the daten passed to later calls is not used.
        /// </summary>
        public void ShowChipverwaltung(OrdermanDaten daten)
        {
            try
            {
                if (_device != null)
                {
                    if (_bonierFenster != null)
                    {
                        _bonierFenster.StopMinutenTimer();
                    }
                    if (_dboxchipverwaltung == null)
                        _dboxchipverwaltung = new HermesForms.frmChipverwaltung(_device, _ws, daten);
                    _dboxchipverwaltung.Show();
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowDboxChipverwaltung", ex.Message, "frmChipverwaltung"));
            }
        }
        /// <summary>
        /// Prepares the credit card form without showing it, and only when the device reports an
        /// MSR reader. A device that is not ISol makes sol null, and the resulting exception is
        /// logged.
        /// </summary>
        public void ShowCCElpayForm(OrdermanDaten omdaten)
        {
            try
            {
                if (_device != null)
                {
                    ISol sol = _device as ISol;
                    if (sol.IsMSRReaderAvailable)
                    {
                        if (_bonierFenster != null)
                        {
                            _bonierFenster.StopMinutenTimer();
                        }
                        // Both branches hand omdaten to the form. A new form is built with the
                        // current connType.
                        if (_creditcard == null)
                        {
                            _creditcard = new HermesForms.frmCreditCard(_device, connType, _ws);
                            _creditcard.SetOmDaten(omdaten);
                        }
                        else
                            _creditcard.SetOmDaten(omdaten);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowCCElPayForm", ex.Message, "frmCredidCard"));
            }
        }

        /// <summary>
        /// Both paths return false, whatever the value of _creditcard.
        /// </summary>
        public bool IsSecKeyRefreshing()
        {
            if (_creditcard != null)
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// ShowTischUmbuchen, ShowReferenznummer and ShowChipAufwerten all build a new
        /// frmTischUmbuchen each time. They differ only in the constructor arguments: none, true,
        /// or true plus daten.
        /// </summary>
        public void ShowTischUmbuchen()
        {
            try
            {
                if (_device != null)
                {
                    if (_bonierFenster != null)
                    {
                        _bonierFenster.StopMinutenTimer();
                    }
                    HermesForms.frmTischUmbuchen _tischum = new HermesForms.frmTischUmbuchen(_device, _ws);
                    _tischum.Show();
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowTischumbuchen", ex.Message, "frmTischumbuchen"));
            }
        }

        public void ShowReferenznummer()
        {
            try
            {
                if (_device != null)
                {
                    if (_bonierFenster != null)
                    {
                        _bonierFenster.StopMinutenTimer();
                    }
                    HermesForms.frmTischUmbuchen _tischum = new HermesForms.frmTischUmbuchen(_device, _ws, true);
                    _tischum.Show();
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowReferenznummer", ex.Message, "frmTischUmbuchen"));
            }
        }

        public void ShowChipAufwerten(OrdermanDaten daten)
        {
            try
            {
                if (_device != null)
                {
                    if (_bonierFenster != null)
                    {
                        _bonierFenster.StopMinutenTimer();
                    }
                    HermesForms.frmTischUmbuchen _tischum = new HermesForms.frmTischUmbuchen(_device, _ws, true, daten);
                    _tischum.Show();
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowReferenznummer", ex.Message, "frmTischUmbuchen"));
            }
        }

        /// <summary>
        /// On failure the error is logged and "T-KE" is written through OrdermanFilePCOM, so the
        /// till hears that the table plan did not open.
        /// </summary>
        public void ShowTischplan(OrdermanDaten omdaten)
        {
            try
            {

                if (_device != null)
                {
                    if (_bonierFenster != null)
                    {
                        _bonierFenster.StopMinutenTimer();
                    }
                    if (_tischplan == null)
                        _tischplan = new HermesForms.frmTischplan(_device, _ws, omdaten);
                    _tischplan.Show();
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowAnmeldung", ex.Message, "frmAnmeldung"));
                OrdermanFilePCOM.WriteOrdermanFile("T-KE", _ws);
            }

        }

        /// <summary>
        /// With ShowZaDisp set, a new form is shown once and ShowZaDisp is called on it, and later
        /// calls only call ShowZaDisp again. Without the flag the form is just shown. In that
        /// branch the Bonierfenster timer is not stopped.
        /// </summary>
        public void ShowAnzahlung(OrdermanDaten omdaten)
        {
            try
            {
                if (_device != null)
                {
                    if (omdaten.ShowZaDisp)
                    {
                        if (_bonierFenster != null)
                        {
                            _bonierFenster.StopMinutenTimer();
                        }
                        if (_dboxanzahlung == null)
                        {
                            _dboxanzahlung = new HermesForms.frmAnzahlung(_device, _ws, omdaten);
                            _dboxanzahlung.Show();
                        }
                        _dboxanzahlung.ShowZaDisp();
                    }
                    else
                    {
                        // Reaching this branch on an existing form shows it again with the omdaten
                        // it was built with.
                        if (_dboxanzahlung == null)
                            _dboxanzahlung = new HermesForms.frmAnzahlung(_device, _ws, omdaten);
                        _dboxanzahlung.Show();
                    }

                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowAnzahlung", ex.Message, "frmAnzahlung"));
            }

        }
        /// <summary>
        /// Graphical table plan variant. It follows the same pattern as ShowTischplan and sends the
        /// same "T-KE" answer on failure.
        /// </summary>
        public void ShowTischplanG(OrdermanDaten omdaten)
        {
            try
            {
                if (_device != null)
                {
                    if (_bonierFenster != null)
                    {
                        _bonierFenster.StopMinutenTimer();
                    }
                    if (_tischplanG == null)
                        _tischplanG = new HermesForms.frmTischplanG(_device, _ws, omdaten);
                    _tischplanG.Show();
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowTischplan-grafisch", ex.Message, "TischplanGrafisch"));
                OrdermanFilePCOM.WriteOrdermanFile("T-KE", _ws);
            }
        }

        /// <summary>
        /// An existing form gets omdaten through RefreshWindow before it is shown again, so repeat
        /// calls show current data.
        /// </summary>
        public void ShowFremdWae(OrdermanDaten omdaten)
        {
            try
            {
                if (_device != null)
                {
                    if (_bonierFenster != null)
                    {
                        _bonierFenster.StopMinutenTimer();
                    }
                    if (_fremdwae == null)
                        _fremdwae = new HermesForms.frmFremdWae(_device, _ws, omdaten);
                    else
                        _fremdwae.RefreshWindow(omdaten);
                    _fremdwae.Show();
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowAnmeldung", ex.Message, "frmAnmeldung"));
            }
        }

        /// <summary>
        /// ShowRetr and ShowAnzahlGutscheine both build a new frmRetr on each call. They differ
        /// only in the final flag, true or false, and neither caches the form.
        /// </summary>
        public void ShowRetr(OrdermanDaten omdaten)
        {
            try
            {
                if (_device != null)
                {
                    if (_bonierFenster != null)
                    {
                        _bonierFenster.StopMinutenTimer();
                    }
                    HermesForms.frmRetr retr = new HermesForms.frmRetr(_device, _ws, omdaten, true);
                    retr.Show();
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowAnmeldung", ex.Message, "frmAnmeldung"));
            }
        }
        public void ShowAnzahlGutscheine(OrdermanDaten omdaten)
        {
            try
            {
                if (_device != null)
                {
                    if (_bonierFenster != null)
                    {
                        _bonierFenster.StopMinutenTimer();
                    }
                    HermesForms.frmRetr retr = new HermesForms.frmRetr(_device, _ws, omdaten, false);
                    retr.Show();
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowAnzahlGutscheine", ex.Message, "frmAnzahlGutscheine"));
            }
        }
        /// <summary>
        /// The Bonierfenster timer is stopped only when omdaten.IsKundennummer is set. The form
        /// itself is cached after the first call.
        /// </summary>
        public void ShowDboxGutscheinNummer(OrdermanDaten omdaten)
        {
            try
            {
                if (_device != null)
                {
                    if (omdaten.IsKundennummer)
                    {
                        if (_bonierFenster != null)
                        {
                            _bonierFenster.StopMinutenTimer();
                        }
                    }
                    if (_gutscheincode == null)
                        _gutscheincode = new HermesForms.frmGutschein2(_device, _ws, omdaten);
                    _gutscheincode.Show();
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowDboxGutscheinNummer", ex.Message, "frmGutschein"));
            }
        }
        /// <summary>
        /// Uses frmRetr2 with its flag set to false, cached in _anzahlGaeste.
        /// </summary>
        public void ShowAnzahlGaeste(OrdermanDaten omdaten)
        {
            try
            {
                if (_device != null)
                {
                    if (_bonierFenster != null)
                    {
                        _bonierFenster.StopMinutenTimer();
                    }
                    if (_anzahlGaeste == null)
                        _anzahlGaeste = new HermesForms.frmRetr2(_device, _ws, omdaten, false);
                    _anzahlGaeste.Show();
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowAnzahlGaeste", ex.Message, "frmAnzahlGaeste"));
            }
        }
        /// <summary>
        /// Builds a new frmFunktionen on each call from param and the shared _omdaten.
        /// </summary>
        public void ShowFunktionen(List<string> param)
        {
            try
            {
                if (_device != null)
                {
                    if (_bonierFenster != null)
                    {
                        _bonierFenster.StopMinutenTimer();
                    }
                    HermesForms.frmFunktionen funktionen = new HermesForms.frmFunktionen(_device, _ws, param, _omdaten);
                    funktionen.Show();
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowFunktionen", ex.Message, "frmFunktionen"));
            }
        }
        /// <summary>
        /// A new form takes param and _omdaten. An existing one gets RefreshList(param, false).
        /// Omdaten is filled in only when the form has none, so a form built by the ZiDisp overload
        /// gets one on its first pass here.
        /// </summary>
        public void ShowOrDisp(List<string> param)
        {
            try
            {
                if (_device != null)
                {
                    if (_bonierFenster != null)
                    {
                        _bonierFenster.StopMinutenTimer();
                    }
                    if (_ordisp == null)
                        _ordisp = new HermesForms.frmOrDisp(_device, _ws, param, _omdaten);
                    else
                        _ordisp.RefreshList(param, false);
                    if (_ordisp.Omdaten == null)
                        _ordisp.Omdaten = _omdaten;
                    _ordisp.Show();
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowOrDisp", ex.Message, "frmOrDisp"));
            }
        }

        /// <summary>
        /// Builds a new frmGaDisp on every call and overwrites the field. Only the latest instance
        /// is kept.
        /// </summary>
        public void ShowGaDisp(OrdermanDaten omdaten)
        {
            try
            {
                if (_device != null)
                {
                    if (_bonierFenster != null)
                    {
                        _bonierFenster.StopMinutenTimer();
                    }
                    _gadisp = new HermesForms.frmGaDisp(_device, _ws, omdaten);
                    _gadisp.Show();
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowGaDisp", ex.Message, "frmGaDisp"));
            }
        }
        /// <summary>
        /// Cached form, built from the omdaten of the first call.
        /// </summary>
        public void ShowBDDisp(OrdermanDaten omdaten)
        {
            try
            {
                if (_device != null)
                {
                    if (_bonierFenster != null)
                    {
                        _bonierFenster.StopMinutenTimer();
                    }
                    if (_dboxbddisp == null)
                        _dboxbddisp = new HermesForms.frmDboxBdDisp(_device, _ws, omdaten);
                    _dboxbddisp.Show();
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowGaDisp", ex.Message, "frmGaDisp"));
            }
        }
        /// <summary>
        /// Asks the cached frmAndereZA to close through CloseAndereZa but keeps the field. A later
        /// ShowDboxZLG can therefore show the same instance again.
        /// </summary>
        public void CloseDboxZLG(OrdermanDaten omdaten)
        {
            try
            {
                if (_device != null)
                {
                    if (_bonierFenster != null)
                    {
                        _bonierFenster.StopMinutenTimer();
                    }
                    if (_dboxandereza != null)
                    {
                        _dboxandereza.CloseAndereZa();
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowGaDisp", ex.Message, "frmGaDisp"));
            }
        }
        /// <summary>
        /// There are three cases. With no form, one is built and shown. A form that is not on
        /// screen is shown again with its old data. A form on screen gets RefreshDisplay(omdaten).
        /// </summary>
        public void ShowDboxZLG(OrdermanDaten omdaten)
        {
            try
            {
                if (_device != null)
                {
                    if (_bonierFenster != null)
                    {
                        _bonierFenster.StopMinutenTimer();
                    }
                    if (_dboxandereza == null)
                    {
                        _dboxandereza = new HermesForms.frmAndereZA(_device, _ws, omdaten);
                        _dboxandereza.Show();
                    }
                    else
                    {
                        if (!_dboxandereza.isWindowShown)
                        {
                            _dboxandereza.Show();
                        }
                        else
                        {
                            _dboxandereza.RefreshDisplay(omdaten);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowGaDisp", ex.Message, "frmGaDisp"));
            }
        }
        /// <summary>
        /// OrdermanDaten overload: shows the cached frmZimmer.
        /// </summary>
        public void ShowZiDisp(OrdermanDaten omdaten)
        {
            try
            {
                if (_device != null)
                {
                    if (_bonierFenster != null)
                    {
                        _bonierFenster.StopMinutenTimer();
                    }
                    if (_dboxzimmer == null)
                        _dboxzimmer = new HermesForms.frmZimmer(_device, _ws, omdaten);
                    _dboxzimmer.Show();
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowZimmer", ex.Message, "frmZimmer"));
            }
        }
        /// <summary>
        /// List overload: shares _ordisp with ShowOrDisp but builds and refreshes it with the flag
        /// true. Whichever overload first builds the form decides how it was constructed.
        /// </summary>
        public void ShowZiDisp(List<string> param)
        {
            try
            {
                if (_device != null)
                {
                    if (_bonierFenster != null)
                    {
                        _bonierFenster.StopMinutenTimer();
                    }
                    if (_ordisp == null)
                        _ordisp = new HermesForms.frmOrDisp(_device, _ws, param, true);
                    else
                        _ordisp.RefreshList(param, true);
                    _ordisp.Show();
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowZiDisp", ex.Message, "frmZiDisp"));
            }
        }
        /// <summary>
        /// Builds a new signature form on each call.
        /// </summary>
        public void ShowSign(OrdermanDaten omdaten)
        {
            try
            {
                if (_device != null)
                {
                    if (_bonierFenster != null)
                    {
                        _bonierFenster.StopMinutenTimer();
                    }
                    HermesForms.frmDboxSign sign = new HermesForms.frmDboxSign(_device, _ws, omdaten);
                    sign.Show();
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowSign", ex.Message, "frmDboxSign"));
            }
        }

        /// <summary>
        /// An existing form only gets the new list through its Liste property before it is shown
        /// again.
        /// </summary>
        public void ShowKiDisp(List<string> param)
        {
            try
            {
                if (_device != null)
                {
                    if (_bonierFenster != null)
                    {
                        _bonierFenster.StopMinutenTimer();
                    }
                    if (_kidisp == null)
                        _kidisp = new HermesForms.frmKiDisp(_device, _ws, param, _omdaten);
                    else
                        _kidisp.Liste = param;
                    _kidisp.Show();
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowKiDisp", ex.Message, "frmKiDisp"));
            }
        }
        /// <summary>
        /// Cached form, built from the param and _omdaten of the first call.
        /// </summary>
        public void ShowStornoGrund(List<string> param)
        {
            try
            {
                if (_device != null)
                {
                    if (_bonierFenster != null)
                    {
                        _bonierFenster.StopMinutenTimer();
                    }
                    if (_stornogrund == null)
                        _stornogrund = new HermesForms.frmStornoGrund(_device, _ws, param, _omdaten);
                    _stornogrund.Show();
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowStornogrund", ex.Message, "frmStornogrund"));
            }
        }


        /// <summary>
        /// Shows the cached frmReDisp without passing it the new param. RefreshReDisp is the path
        /// that updates the list.
        /// </summary>
        public void ShowReDisp(List<string> param)
        {
            try
            {
                if (_device != null)
                {
                    if (_bonierFenster != null)
                    {
                        _bonierFenster.StopMinutenTimer();
                    }
                    if (_redisp == null)
                        _redisp = new HermesForms.frmReDisp(_device, _ws, param, _omdaten);
                    _redisp.Show();
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowReDisp", ex.Message, "frmReDisp"));
            }
        }
        /// <summary>
        /// Makes sure the form is visible, then always calls RefreshRedisp(param). A newly built
        /// form therefore gets param twice, once in its constructor and once here. The
        /// Bonierfenster timer is not touched.
        /// </summary>
        public void RefreshReDisp(List<string> param)
        {
            try
            {
                if (_device != null)
                {
                    if (_redisp == null)
                    {
                        _redisp = new HermesForms.frmReDisp(_device, _ws, param, _omdaten);
                        _redisp.Show();
                    }
                    else
                    {
                        // Show is called again only when the form reports it is not shown, so a
                        // visible form is not shown twice.
                        if (!_redisp.isShown)
                            _redisp.Show();
                    }
                    _redisp.RefreshRedisp(param);
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowReDisp", ex.Message, "frmReDisp"));
            }
        }
        /// <summary>
        /// Uses the omdaten passed in, not _omdaten. An existing form gets the new list through
        /// RefreshReList.
        /// </summary>
        public void ShowDboxRechnung(List<string> param, OrdermanDaten omdaten)
        {
            try
            {
                if (_device != null)
                {
                    if (_bonierFenster != null)
                    {
                        _bonierFenster.StopMinutenTimer();
                    }
                    if (_dboxrechnung == null)
                        _dboxrechnung = new HermesForms.frmDboxRechnung(_device, param, _ws, omdaten);
                    else
                        _dboxrechnung.RefreshReList(param);
                    _dboxrechnung.Show();
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowDboxRechnung", ex.Message, "frmDboxRechnung"));
            }
        }
        /// <summary>
        /// ShowDbox2Buttons, ShowDbox4Buttons and ShowDbox5Buttons each build a new form per call.
        /// The 4- and 5-button forms also get _omdaten.
        /// </summary>
        public void ShowDbox2Buttons(List<string> param)
        {
            try
            {
                if (_device != null)
                {
                    if (_bonierFenster != null)
                    {
                        _bonierFenster.StopMinutenTimer();
                    }
                    HermesForms.frmDbox2Buttons dbox = new HermesForms.frmDbox2Buttons(_device, _ws, param);
                    dbox.Show();
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowReDisp", ex.Message, "frmReDisp"));
            }
        }
        public void ShowDbox4Buttons(List<string> param)
        {
            try
            {
                if (_device != null)
                {
                    if (_bonierFenster != null)
                    {
                        _bonierFenster.StopMinutenTimer();
                    }
                    HermesForms.frmDbox4Buttons dbox = new HermesForms.frmDbox4Buttons(_device, _ws, param, _omdaten);
                    dbox.Show();
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowReDisp", ex.Message, "frmReDisp"));
            }
        }

        public void ShowDbox5Buttons(List<string> param)
        {
            try
            {
                if (_device != null)
                {
                    if (_bonierFenster != null)
                    {
                        _bonierFenster.StopMinutenTimer();
                    }
                    HermesForms.frmDbox5Buttons dbox = new HermesForms.frmDbox5Buttons(_device, _ws, param, _omdaten);
                    dbox.Show();
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowReDisp", ex.Message, "frmReDisp"));
            }
        }

        /// <summary>
        /// Stores daten in _omdaten and builds the Bonierfenster once. It then applies the pending
        /// refresh flags, refreshes the receipt mask and shows the window only if it is not on
        /// screen yet.
        /// </summary>
        public void ShowBonierfenster(OrdermanDaten daten)
        {
            try
            {
                if (_device != null)
                {
                    _omdaten = daten;
                    if (_bonierFenster == null)
                    {
                        _bonierFenster = new HermesForms.frmBonieren(_device, _ws, daten);
                    }
                    // BRefreshTischnummer is a one-shot request: the table-number mask is
                    // refreshed and the flag cleared, so the next call does not repeat it.
                    if (daten.BRefreshTischnummer)
                    {
                        if (_bonierFenster != null)
                        {
                            _bonierFenster.RefreshMaskeTischnummer();
                            daten.BRefreshTischnummer = false;
                        }
                    }
                    // Runs on every call, so repeat calls update the receipt mask even when the
                    // window is already shown.
                    _bonierFenster.RefreshMaskeBon();
                    // IsWindowShown guards against calling Show on a visible window.
                    if (!_bonierFenster.IsWindowShown)
                        _bonierFenster.Show();
                    // The flag is cleared before the button refresh, so the request is used up
                    // even if RefreshMBOCButton throws.
                    if (daten.RefreshMBOC)
                    {
                        daten.RefreshMBOC = false;
                        _bonierFenster.RefreshMBOCButton();
                    }

                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowBonierFenster", ex.Message, "frmBonierFenster"));
            }
        }

        /// <summary>
        /// Erstellt das Beilagengruppenfenster
        /// </summary>
        public void ShowBeilagenGruppeFenster(OrdermanDaten daten)
        {
            // Runs without a _device null check. The form keeps the daten of its first call until
            // ProcessPowerInit clears the field.
            try
            {
                if (_bonierFenster != null)
                {
                    _bonierFenster.StopMinutenTimer();
                }

                if (_beilagengruppe == null)
                    _beilagengruppe = new HermesForms.frmBeilagenGruppe(_device, _ws, daten);
                _beilagengruppe.Show();
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowBeilagenGruppe", ex.Message, "frmBeilagenGruppe"));
            }
        }

        /// <summary>
        /// Leaves the Bonierfenster timer running. The form is cached after the first call.
        /// </summary>
        public void ShowTischueber(OrdermanDaten daten)
        {
            try
            {
                if (_device != null)
                {
                    if (_dboxtiueb == null)
                        _dboxtiueb = new HermesForms.frmTischUeb(_device, _ws, daten);
                    _dboxtiueb.Show();
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowGaDisp", ex.Message, "frmGaDisp"));
            }
        }
        /// <summary>
        /// Builds a new table-number form on each call and overwrites the field.
        /// </summary>
        public void ShowTischnummer(OrdermanDaten daten)
        {
            try
            {
                if (_device != null)
                {
                    _tischnummer = new HermesForms.frmTischnummer(_device, _ws, daten);
                    _tischnummer.Show();
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowGaDisp", ex.Message, "frmGaDisp"));
            }
        }
        /// <summary>
        /// Cached product info form, built from the first call's daten.
        /// </summary>
        public void ShowProduktInfo(OrdermanDaten daten)
        {
            try
            {
                if (_device != null)
                {
                    if (_bonierFenster != null)
                    {
                        _bonierFenster.StopMinutenTimer();
                    }
                    if (_produktinfo == null)
                        _produktinfo = new HermesForms.frmDboxProduktInfo2(_device, _ws, daten);
                    _produktinfo.Show();
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowGaDisp", ex.Message, "frmGaDisp"));
            }
        }
        /// <summary>
        /// An existing form gets daten.OMList appended through InsertItemsToList before it is shown
        /// again.
        /// </summary>
        public void ShowSplittenFenster(OrdermanDaten daten)
        {
            try
            {
                if (_device != null)
                {
                    if (_splitten == null)
                        _splitten = new HermesForms.frmSplitten(_device, _ws, daten);
                    else
                        _splitten.InsertItemsToList(daten.OMList);
                    _splitten.Show();
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowSplitten", ex.Message, "frmSplitten"));
            }
        }

        /// <summary>
        /// An existing form is refreshed with daten through RefreshRechnungsDisplay before it is
        /// shown.
        /// </summary>
        public void ShowRechnungFenster(OrdermanDaten daten)
        {
            try
            {
                if (_device != null)
                {
                    if (_rechnung == null)
                        _rechnung = new HermesForms.frmRechnung(_device, _ws, daten);
                    else
                        _rechnung.RefreshRechnungsDisplay(daten);
                    _rechnung.Show();
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowRechnung", ex.Message, "frmRechnung"));
            }
        }
        /// <summary>
        /// Daten equal to "REFRESH" only refreshes the address form and does not show it. Any other
        /// value shows it. In both cases the form is built first if missing.
        /// </summary>
        public void ShowDboxAdresse(OrdermanDaten daten)
        {
            try
            {
                if (_device != null)
                {
                    if (_dboxadresse == null)
                        _dboxadresse = new HermesForms.frmAdresse(_device, _ws, daten);
                    if (daten.Daten == "REFRESH")
                    {
                        _dboxadresse.OnlyRefresh(daten);
                    }
                    else
                        _dboxadresse.Show();
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowAdresse", ex.Message, "frmAdresse"));
            }
        }
        /// <summary>
        /// Stores omdaten in _omdaten and hands it to the form through SetOmDaten on every call, so
        /// a reused form always works on the current data.
        /// </summary>
        public void ShowMengeBeilage(OrdermanDaten omdaten)
        {
            try
            {
                if (_device != null)
                {
                    _omdaten = omdaten;
                    if (_bonierFenster != null)
                    {
                        _bonierFenster.StopMinutenTimer();
                    }
                    if (_mengeBeilage == null)
                        _mengeBeilage = new HermesForms.frmMengeBeilage(_device, _ws, _omdaten);
                    _mengeBeilage.SetOmDaten(_omdaten);
                    _mengeBeilage.Show();
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowMengeBeilage", ex.Message, "frmMengeBeilage"));
            }
        }
        /// <summary>
        /// IsPreisTextFensterLoaded keeps more than one price text form from opening. The flag is
        /// set before the form is built. ProcessPowerInit clears it again.
        /// </summary>
        public void ShowPreisTextFenster(OrdermanDaten omdaten)
        {
            try
            {
                if (_device != null)
                {
                    _omdaten = omdaten;
                    if (!omdaten.IsPreisTextFensterLoaded)
                    {
                        if (_bonierFenster != null)
                        {
                            _bonierFenster.StopMinutenTimer();
                        }
                        omdaten.IsPreisTextFensterLoaded = true;
                        HermesForms.frmPreisText2 dbox = new HermesForms.frmPreisText2(_device, _ws, omdaten);
                        dbox.Show();
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowPreisText", ex.Message, "frmPreisText"));
            }
        }
        /// <summary>
        /// Unlike ShowCCElpayForm, this neither needs an MSR reader nor stops the Bonierfenster
        /// timer, and it shows the form.
        /// </summary>
        public void ShowCreditCardForm(OrdermanDaten omdaten)
        {
            try
            {
                if (_device != null)
                {
                    if (_creditcard == null)
                    {
                        _creditcard = new HermesForms.frmCreditCard(_device, connType, _ws);
                    }
                    _creditcard.SetOmDaten(omdaten);
                    _creditcard.Show();
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowGaDisp", ex.Message, "frmGaDisp"));
            }
        }
        /// <summary>
        /// Cached form, built from the first call's omdaten.
        /// </summary>
        public void ShowDboxOC(OrdermanDaten omdaten)
        {
            try
            {
                if (_device != null)
                {
                    if (_dboxOC == null)
                    {
                        _dboxOC = new HermesForms.frmOC(_device, _ws, omdaten);
                    }
                    _dboxOC.Show();
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowDboxOC", ex.Message, "frmDboxOC"));
            }
        }

        /// <summary>
        /// Cached info form, built from the first call's omdaten.
        /// </summary>
        public void ShowInfoForm(OrdermanDaten omdaten)
        {
            try
            {
                if (_device != null)
                {
                    if (_bonierFenster != null)
                    {
                        _bonierFenster.StopMinutenTimer();
                    }
                    if (_showInfo == null)
                        _showInfo = new HermesForms.frmShowInfo(_device, _ws, omdaten);
                    _showInfo.Show();
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowGaDisp", ex.Message, "frmGaDisp"));
            }
        }

        /// <summary>
        /// Callback for the Bluetooth service lookup, also called directly when no lookup is
        /// needed. It takes the first belt printer in the list, clears GetBTServicesList and prints
        /// _omdaten. If the list has no belt printer, nothing is printed and no answer is written.
        /// </summary>
        private void BtReady()
        {

            ISol _idevice = (ISol)_device;
            foreach (IBTService service in _idevice.Bluetooth.BTServices)
            {
                if (service is IBeltPrinter)
                {
                    _printer = (IBeltPrinter)service;
                    if (_printer != null)
                    {
                        isBeltPrinterReady = true;
                        // Set to false here so a repeat print, such as the IOException retry in
                        // PrintBill, reuses the found printer without a new lookup.
                        _omdaten.GetBTServicesList = false;
                        PrintBill(_omdaten);
                    }
                    else
                    {
                        OrdermanFilePCOM.WriteOrdermanFile("F", "Druck abgebrochen|", _ws);
                        return;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Callback after the service lookup in LoadPrinterImagesToOrderman. It copies the
        /// configured image file from PathOM\images to the first belt printer found, as image index
        /// 1.
        /// </summary>
        private void BtReadyImages()
        {
            ISol _idevice = (ISol)_device;
            foreach (IBTService service in _idevice.Bluetooth.BTServices)
            {
                if (service is IBeltPrinter)
                {
                    _printer = (IBeltPrinter)service;
                    if (_printer != null)
                    {
                        string imageFile = string.Empty;
                        int index = 1;
                        imageFile = clsVariablen.PathOM + "\\images\\" + clsVariablen.BTPrinterFilename;
                        // The completion callback destroys the progress form opened by
                        // CopyImageToDevice through the shared frmprogress field.
                        CopyImageToDevice(imageFile, index, delegate(object callbackArg)
                        {
                            frmprogress.Destroy();
                        });
                    }
                    break;
                }
            }
        }
        /// <summary>
        /// Shows a progress form and starts the copy through the device FileIO. The completion
        /// delegate runs callback, and the progress delegate forwards each percentage to
        /// frmprogress. The method returns before the copy ends.
        /// </summary>
        private void CopyImageToDevice(string imageFile, int index, CopyFileCallback callback)
        {
            frmprogress = new HermesForms.frmProgress(_device, "PrinterImages werden kopiert", "Bitte Gerät nicht ausschalten!");
            frmprogress.Show();

            IFileIO fileIO = ((ISol)_device).FileIO;
            fileIO.CopyFileToDeviceAsBeltprinterImage(imageFile, index,
            delegate(object arg)
            {
                if (callback != null)
                    callback(null);
            },
            null,
            delegate(object arg, int progress)
            {
                frmprogress.SetProgressValue(progress);
            },
            null);
        }

        /// <summary>
        /// Builds one belt printer job from the receipt file "OM&lt;ws&gt;.rec". If an image file
        /// is configured, a stored image is printed first. Then each text line is sent and the job
        /// is started. The result arrives later in job_Completed. With no file, or after a repeated
        /// IOException, "F" is written at once.
        /// </summary>
        public void PrintBill(OrdermanDaten omdaten)
        {
            bool specialService = false;
            IBeltPrinterJob printerJob = null;
            StreamReader sr = null;
            StringBuilder bonSortierung = new StringBuilder();
            try
            {
                // A job from an earlier call is still held. It is closed here, and the finally
                // block later writes "OK" and sets _printerJob to null.
                if (_printerJob != null)
                {
                    specialService = true;
                    _printerJob.Close();
                }

                printerJob = _printer.CreateBeltPrinterJob();
                _printerJob = printerJob;
                // Completion is reported only through job_Completed, which writes the answer and
                // closes the job.
                printerJob.Completed += new EventHandler<BeltprinterEventArgs>(job_Completed);

                // The file is decoded as codepage 1252 below, while the printer is switched to
                // codepage 1250.
                printerJob.Commands.SetCodepage(BeltPrinterCodepage.Codepage1250);
                string filename = clsVariablen.GetPathOM + "OM" + _ws + ".rec";
                // Same marker path as in ProcessPowerInit. Writing it below stops the bitmap from
                // being downloaded again on later prints.
                string printfilename = Environment.CurrentDirectory + "\\Resources\\Sol\\" + ((IDevice)_device).SerialNumber.ToString() + "PRT.txt";
                if (File.Exists(filename))
                {
                    sr = new StreamReader(filename, System.Text.Encoding.GetEncoding(1252));
                    string signStream;
                    string aktLine;
                    bool signPrint;
                    if (!string.IsNullOrEmpty(clsVariablen.BTPrinterFilename))
                    {
                        //Wenn es noch nicht auf Sol vorhanden ist dann eine PrinterImage Datei anlegen.
                        if (!File.Exists(printfilename))
                        {
                            _omdaten.PrinterFileOnPrinter = true;
                            // DownloadBitmapImage(1) runs only on the first print without a
                            // marker. The stored image 1 is printed on every print while
                            // BTPrinterFilename is set.
                            printerJob.Commands.DownloadBitmapImage(1);
                            StreamWriter sw = new StreamWriter(printfilename, false);
                            sw.WriteLine("PrinterFileOnDevice: " + ((IDevice)_device).SerialNumber.ToString());
                            sw.Close();
                        }
                        // Prints image 1 at x position BTPrinterFileXpos and y 0, then feeds 50
                        // before the text.
                        printerJob.Commands.PrintStoredImage((short)clsVariablen.BTPrinterFileXpos, 0, 1);
                        printerJob.Commands.PaperFeed(50);
                    }

                    signStream = string.Empty;
                    aktLine = string.Empty;
                    signPrint = false;
                    // Reads to the end of the file. Each line is printed followed by a carriage
                    // return.
                    while ((aktLine = sr.ReadLine()) != null)
                    {
                        // A line equal to the signature file name is not printed as text. Only
                        // signStream is set from omdaten.SignStream.
                        if (aktLine == omdaten.FilenameSignWithoutPath)
                        {
                            signStream = omdaten.SignStream;
                        }
                        else
                        {
                            printerJob.Commands.PrintText(aktLine + "\r");
                        }
                    }
                    // A paper feed of 100 follows the last line, then PrintOutJob starts the job.
                    printerJob.Commands.PaperFeed(100);
                    printerJob.Commands.PrintOutJob();
                }
                else
                {
                    // Without a receipt file nothing is printed and no job completes: "F" now.
                    printerJob.Close();
                    _printerJob = null;
                    OrdermanFilePCOM.WriteOrdermanFile("F", "Druck abgebrochen|", _ws);
                }
            }
            catch (System.IO.IOException ioEx)
            {
                // If an IOException is thrown before the job is created, printerJob is still null
                // at this point.
                printerJob.Close();
                // The closed job is not pending, so the repeat answers no "OK" for it.
                _printerJob = null;
                // The receipt file is read once more; if it still fails, the till gets "F".
                if (!_druckWiederholt)
                {
                    _druckWiederholt = true;
                    PrintBillOnBeltPrinter(omdaten);
                }
                else
                {
                    WriteLog.OnLogFileEvent(new object(), new LogFileArgs(ioEx, "PrintBillToGuertel", ioEx.Message, "DeviceApp"));
                    OrdermanFilePCOM.WriteOrdermanFile("F", "Druck abgebrochen|", _ws);
                }
            }
            catch (Exception printEx)
            {
                // Other exceptions are only logged and the job closed. No "F" answer is written on
                // this path.
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(printEx, "PrintBillToGuertel", printEx.Message, "DeviceApp"));
                if (printerJob != null)
                    printerJob.Close();
            }
            finally
            {
                if (sr != null)
                    sr.Close();
                // Reset after both the first attempt and the nested repeat, so the next print may
                // again repeat once.
                _druckWiederholt = false;
                if (specialService)
                {
                    _printerJob = null;
                    OrdermanFilePCOM.WriteOrdermanFile("OK", _ws);
                }
            }
        }
        /// <summary>
        /// Rereads PRINTIMAGE1 and PRINTIMAGE1XPOS from the ini file, then starts a Bluetooth
        /// service lookup whose callback BtReadyImages copies the image.
        /// </summary>
        public void LoadPrinterImagesToOrderman(OrdermanDaten omdaten)
        {
            clsIniFile _IniFile = new clsIniFile(clsVariablen.OrdermanIniFileName);
            clsVariablen.BTPrinterFilename = _IniFile.IniReadValue("ORDERMAN", "PRINTIMAGE1");
            string pos = _IniFile.IniReadValue("ORDERMAN", "PRINTIMAGE1XPOS");
            // Int32.Parse throws on a value that is not a whole number, and the exception goes to
            // the caller. ProcessPowerInit catches and logs it. An empty value keeps the old x
            // position.
            if (!string.IsNullOrEmpty(pos)) clsVariablen.BTPrinterFileXpos = Int32.Parse(pos);

            ISol device = _device as ISol;
            if (device != null)
            {
                if (device.Bluetooth != null)
                {
                    _omdaten = omdaten;
                    // Only when the device is ISol and has Bluetooth. Otherwise nothing is copied
                    // and nothing is reported.
                    device.Bluetooth.GetBTServices(BtReadyImages);
                }
            }

        }

        /// <summary>
        /// Stores omdaten and either asks the device for its Bluetooth services with BtReady as
        /// callback, or calls BtReady directly when GetBTServicesList is false. A device that is
        /// not ISol gets "F". An ISol device without Bluetooth gets no answer.
        /// </summary>
        public void PrintBillOnBeltPrinter(OrdermanDaten omdaten)
        {
            _omdaten = omdaten;
            if (_omdaten.GetBTServicesList)
            {
                ISol device = _device as ISol;
                if (device != null)
                {
                    isBeltPrinterReady = false;
                    if (device.Bluetooth != null)
                    {
                        _omdaten = omdaten;
                        // The lookup answers later through BtReady. The flag is cleared at once,
                        // so a second print in the meantime goes straight to BtReady.
                        device.Bluetooth.GetBTServices(BtReady);
                        _omdaten.GetBTServicesList = false;
                    }
                }
                else
                {
                    OrdermanFilePCOM.WriteOrdermanFile("F", "Druck abgebrochen|", _ws);
                }
            }
            else
            {
                BtReady();
            }
        }

        /// <summary>
        /// Turns the job result into an answer through OrdermanFilePCOM: "OK" on success, or "F"
        /// with a reason. A result code without a case writes nothing. The finally block always
        /// closes the job and clears _printerJob.
        /// </summary>
        private void job_Completed(object sender, BeltprinterEventArgs e)
        {
            IBeltPrinterJob printerJob = sender as IBeltPrinterJob;
            try
            {
                switch (e.ErrorCode)
                {
                    case BeltPrinterJobResultCode.GeneralError: // Druck Fehler
                        OrdermanFilePCOM.WriteOrdermanFile("F", "Allgemeiner Fehler|", _ws);
                        break;
                    case BeltPrinterJobResultCode.BatteryLow: // Akku leer
                        OrdermanFilePCOM.WriteOrdermanFile("F", "Akku fast leer|", _ws);
                        break;
                    case BeltPrinterJobResultCode.McuFault:
                        OrdermanFilePCOM.WriteOrdermanFile("F", "MCU Fehler|", _ws);
                        break;
                    case BeltPrinterJobResultCode.MemoryFault:
                        OrdermanFilePCOM.WriteOrdermanFile("F", "Speicherfehler|", _ws);
                        break;
                    case BeltPrinterJobResultCode.NoAnswer:
                        OrdermanFilePCOM.WriteOrdermanFile("F", "Keine Antwort vom Drucker|", _ws);
                        break;
                    // Only success writes "OK". Every handled failure writes "F" with its reason
                    // text ending in "|".
                    case BeltPrinterJobResultCode.Success: // Druck erfolgreich beeendet
                        OrdermanFilePCOM.WriteOrdermanFile("OK", _ws);
                        printerJob.Close();
                        break;
                    // These cases return instead of breaking, but the finally block still closes
                    // the job and clears _printerJob.
                    case BeltPrinterJobResultCode.PrinterPaperOut: // Papier leer
                        OrdermanFilePCOM.WriteOrdermanFile("F", "Papier aus|", _ws);
                        return;
                    case BeltPrinterJobResultCode.PrinterPaperOpen:
                        OrdermanFilePCOM.WriteOrdermanFile("F", "Papierfach ist geöffnet|", _ws);
                        return;
                    case BeltPrinterJobResultCode.PrinterNotFound: // Drucker nicht gefunden
                        OrdermanFilePCOM.WriteOrdermanFile("F", "Drucker nicht gefunden|", _ws);
                        return;
                    case BeltPrinterJobResultCode.PrinterPaperHeadFault:
                        OrdermanFilePCOM.WriteOrdermanFile("F", "Startmarkierung vom Papier nicht gefunden|", _ws);
                        break;
                    case BeltPrinterJobResultCode.PrinterTempAbnormal:
                        OrdermanFilePCOM.WriteOrdermanFile("F", "Temperatur abnormal|", _ws);
                        break;
                    case BeltPrinterJobResultCode.UserCancelled: // Druck abbgebrochen
                        OrdermanFilePCOM.WriteOrdermanFile("F", "Druck abgebrochen|", _ws);
                        break;

                }
            }
            catch (Exception ex)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(ex, "PrinterJobCompleted", ex.Message, "DeviceApp"));
            }
            finally
            {
                printerJob.Close();
                _printerJob = null;
            }
        }

        /// <summary>
        /// Message box close handler for a print repeat. Button 1 sends the job out again, and any
        /// other reason closes it.
        /// </summary>
        private void RetryPrintMessageClosed(MessageBoxCloseReason reason, object state)
        {
            IBeltPrinterJob printerJob = state as IBeltPrinterJob;
            //button 1 selected?
            if (reason == MessageBoxCloseReason.Button1Selected)
            {
                printerJob.Commands.PrintOutJob();
            }
            else
            {
                printerJob.Close();
            }

        }


        /// <summary>
        /// Writes a belt printer macro that prints one line into macro slot 1 on _printer.
        /// </summary>
        private void CreateMacro()
        {
            IBeltPrinterMacro macro = _printer.CreateBeltPrinterMacro();
            macro.Commands.PrintText("Macro executed\r");
            macro.Write(1);
        }

        /// <summary>
        /// Sends each product group that has articles as one RecordSet, numbered from 0 upward. The
        /// record definition depends on ShowArtikelNummerInList. The ini file is reread when it has
        /// changed. The finally block always goes on to DownloadKartenListenToSol, even after an
        /// error.
        /// </summary>
        public void DownloadListenToSol(OrdermanDaten omdaten)
        {
            HermesForms.frmProgress prog = null;

            omdaten.HashRecords = new Hashtable();

            // clsVariablen._recDefinition is shared; DownloadKartenListenToSol sets it to
            // "Artikel3" afterwards.
            if (omdaten.ShowArtikelNummerInList)
                clsVariablen._recDefinition = "Artikel";
            else
                clsVariablen._recDefinition = "Artikel3";

            RecordDefinition recDefinition = _device.Resources.RecordDefinitions[clsVariablen._recDefinition];
            omdaten.RecBeilGr = new Dictionary<string, RecordSet>();
            // Resets the side-dish group sets and their counter for this data, so they are built
            // anew after each download.
            omdaten.RecCounterBeil = 9000;
            try
            {
                FileInfo fi = new FileInfo(clsVariablen.OrdermanIniFileName);

                // The ini file's last write time is compared with the time stored at the last
                // read. Only a newer file is parsed again, and then KarteChanged is set.
                if (clsVariablen.OMIniLastWriteTime < fi.LastWriteTime)
                {
                    clsReadIni _read = new clsReadIni(clsVariablen.OrdermanIniFileName);
                    clsVariablen.hashKarteList = _read.HashKarteList;
                    clsVariablen.hashKarteKurzBez = _read.HashKartenKurzBez;
                    omdaten.KarteChanged = true;
                    clsVariablen.OMIniLastWriteTime = fi.LastWriteTime;
                }


                prog = new HermesForms.frmProgress(_device, "Artikellisten werden aktualisiert!", "Bitte Gerät nicht ausschalten!");
                prog.Show();
                if (clsVariablen.LogFunktionON) WriteLog.WriteLogFile("Artikel werden übertragen" + _ws);

                TabListItem tlitArtikel = new TabListItem(string.Empty);
                int numDispWindows = 0;
                // numDispWindows counts only the groups actually sent. Groups missing from
                // HashArtikel use no set number.
                foreach (OrdermanDatenArtikel listwg in omdaten.omListWG)
                {
                    // Integer division. With 3 groups the step is 33, so the bar ends at 99. With
                    // 4 groups of which 2 have articles, it goes 25 and then 50.
                    int prozentProListe = 100 / (omdaten.omListWG.Count); // 100 / Anzahl der Rezordssets und rechentechnisch abzurunden
                    if (omdaten.HashArtikel.Contains(listwg.WGKurz))
                    {
                        RecordSet dispWindow = new RecordSet(numDispWindows, recDefinition, listwg.WGKurz);
                        omdaten.HashRecords.Add(dispWindow.Name, dispWindow);
                        numDispWindows++;
                        List<string> listartnr = (List<string>)omdaten.HashArtikel[listwg.WGKurz];
                        if (listartnr != null)
                        {
                            foreach (string listartikel in listartnr)
                            {
                                Record entry = new Record(recDefinition);
                                string[] artikel = listartikel.Split('|');
                                // Groups flagged WGUntergruppeVorhanden get no entries. Their set
                                // is still created and downloaded, empty.
                                if (listwg.WGUntergruppeVorhanden)
                                {
                                }
                                else
                                {
                                    // With article numbers shown, cell 0 holds the number and cell
                                    // 1 the name. Otherwise cell 0 holds the name alone. A line
                                    // without '|' makes artikel[1] throw, and the catch ends the
                                    // whole download.
                                    if (omdaten.ShowArtikelNummerInList)
                                    {
                                        entry.Cells[0].Value = artikel[0];
                                        entry.Cells[1].Value = artikel[1];
                                    }
                                    else
                                    {
                                        entry.Cells[0].Value = artikel[1];
                                    }
                                    if (clsVariablen.LogFunktionON) WriteLog.WriteLogFile("Artikel: " + listartikel + _ws);
                                    // The Tag keeps the trimmed number, name and group code of the
                                    // article, whatever the cells show.
                                    entry.Tag = new OrdermanDatenArtikel(artikel[0].Trim(), artikel[1].Trim(), false, true, listwg.WGKurz);
                                    dispWindow.Add(entry);
                                }
                            }

                        }
                        // Each set is downloaded and transmitted as soon as it is built, so sets
                        // sent before an error stay on the device.
                        _device.Data.Download(dispWindow);
                        prog.SetProgressValue(numDispWindows * prozentProListe);
                        ((IDevice)_device).Transmit();
                    }
                }
                if (clsVariablen.LogFunktionON) WriteLog.WriteLogFile("****************** Artikelübertragung beendet **************" + _ws);
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("DownloadListen", ex.Message, "DeviceApp"));
            }
            finally
            {
                if (prog != null)
                    prog.Destroy();
                DownloadKartenListenToSol(omdaten);
            }
        }

        /// <summary>
        /// Builds the card lists from clsVariablen.hashKarteList as RecordSets numbered from 5000.
        /// Each card slot holds the product groups named in its TabListItem.
        /// </summary>
        public void DownloadKartenListenToSol(OrdermanDaten omdaten)
        {
            HermesForms.frmProgress prog = null;

            omdaten.HashRecordsKartenSp = new Hashtable();
            clsVariablen._recDefinition = "Artikel3";
            RecordDefinition recDefinition = _device.Resources.RecordDefinitions[clsVariablen._recDefinition];

            try
            {
                FileInfo fi = new FileInfo(clsVariablen.OrdermanIniFileName);

                if (clsVariablen.OMIniLastWriteTime < fi.LastWriteTime)
                {
                    clsReadIni _read = new clsReadIni(clsVariablen.OrdermanIniFileName);
                    clsVariablen.hashKarteList = _read.HashKarteList;
                    clsVariablen.hashKarteKurzBez = _read.HashKartenKurzBez;
                    omdaten.KarteChanged = true;
                    clsVariablen.OMIniLastWriteTime = fi.LastWriteTime;
                }


                prog = new HermesForms.frmProgress(_device, "Kartenlisten werden aktualisiert!", "Bitte Gerät nicht ausschalten!");
                prog.Show();
                // Numbering base for the card sets. The first set sent gets 5000, the next 5001.
                int numDispWindows = 5000;
                foreach (DictionaryEntry myEntry in clsVariablen.hashKarteList)
                {
                    Hashtable r = (Hashtable)myEntry.Value;
                    // Only slot keys 0 to 7 of each card's table are read. Other keys are ignored.
                    for (int i = 0; i < 8; i++)
                    {
                        if (r.Contains(i))
                        {
                            TabListItem tlitArtikel = new TabListItem((string)r[i], myEntry.Key.ToString());
                            // Slots whose TabListItem reports KeineDaten create no set and use no
                            // number.
                            if (tlitArtikel.Art != TabListArt.KeineDaten)
                            {
                                RecordSet dispWindow = new RecordSet(numDispWindows, recDefinition, tlitArtikel.Index);
                                omdaten.HashRecordsKartenSp.Add(dispWindow.Name, dispWindow);

                                // For each group code in the slot, only the first matching group
                                // in omListWG is added, so a duplicate code in omListWG adds one
                                // row.
                                foreach (string s1 in tlitArtikel.ListSparteOrig)
                                {
                                    foreach (OrdermanDatenArtikel list in omdaten.omListWG)
                                    {
                                        if (list.WGKurz == s1)
                                        {
                                            Record entry = new Record(recDefinition);
                                            entry.Cells[0].Value = list.WGBez;
                                            entry.Tag = list;
                                            dispWindow.Add(entry);
                                            break;
                                        }

                                    }

                                }
                                numDispWindows++;
                                _device.Data.Download(dispWindow);
                                // The counter is already incremented here, so the first set shows
                                // 3 and the tenth shows 30.
                                prog.SetProgressValue((numDispWindows - 5000) * 3);
                                ((IDevice)_device).Transmit();
                            }
                        }
                    }
                }
                if (clsVariablen.LogFunktionON) WriteLog.WriteLogFile("****************** Kartenübertragung beendet **************" + _ws);
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("DownloadListen", ex.Message, "DeviceApp"));
            }
            finally
            {
                if (prog != null)
                    prog.Destroy();
            }
        }

        /// <summary>
        /// Sends the guest list as XLISTGAX with every line, and XLISTGAS with the lines whose
        /// whole-number count is not zero. When a line is marked K or S, it also sends XLISTGA_K
        /// and XLISTGA_S. Each set replaces its earlier entry under the same name in
        /// clsVariablen.hashRecordsGa.
        /// </summary>
        public void DownloadGaListenToSol(OrdermanDaten omdaten)
        {
            HermesForms.frmProgress prog = null;
            if (clsVariablen.hashRecordsGa == null)
                clsVariablen.hashRecordsGa = new Hashtable();
            RecordSet xListGAs = null;
            RecordSet xListGAk = null;
            bool sitztailer = false;

            // The detection uses clsHelpFunc.SplittData, whereas the loops below split each line
            // on '|' themselves. One K or S line is enough to create both extra sets.
            foreach (string entry in omdaten.GaList)
            {
                string[] ga = clsHelpFunc.SplittData(entry);
                // This loop runs before the try block, so a line without a fourth field is
                // passed over here.
                if (ga.Length > 3 && (ga[3].Trim() == "K" || ga[3].Trim() == "S"))
                {
                    sitztailer = true;
                    break;
                }
            }
            // All guest sets use the "Kartei" record definition.
            RecordDefinition recDefinition = _device.Resources.RecordDefinitions["Kartei"];

            int counter = 0;
            try
            {
                prog = new HermesForms.frmProgress(_device, "Aktualisiere die GästeListen", "Gerät NICHT ausschalten!");
                prog.Show();
                int multiprog = 0;
                // Integer step per line: 7 lines give 14, so the bar shows 98. An empty list
                // leaves the step at 0 and avoids dividing by zero.
                if (omdaten.GaList.Count != 0)
                    multiprog = 100 / (omdaten.GaList.Count);

                int counterXListGAk = 1800;
                int counterXlistGAs = 1500;
                int counterXlistGAx = 1000;
                counter = 0;
                RecordSet xListGA = new RecordSet(counterXlistGAx, recDefinition, "XLISTGAX");
                if (sitztailer)
                {
                    xListGAk = new RecordSet(counterXListGAk, recDefinition, "XLISTGA_K");
                    xListGAs = new RecordSet(counterXlistGAs, recDefinition, "XLISTGA_S");
                }
                clsVariablen.hashGasteTischDetail = new Hashtable();
                // A line with fewer than two fields makes ga[1] throw. The catch below then ends
                // the method before any set is downloaded, and hashGasteTischDetail is left partly
                // filled.
                foreach (string aktGa in omdaten.GaList)
                {
                    counterXlistGAx++;
                    counter++;
                    Record entry = new Record(recDefinition);
                    string[] ga = aktGa.Split('|');
                    entry.Cells[0].Value = ga[1].Trim();
                    // A line without a guest count shows none, as a count of 0 does.
                    entry.Cells[1].Value = ga.Length > 2 ? clsHelpFunc.FormatDouble2Gaeste(clsHelpFunc.GetDoubleFromString(ga[2])) : string.Empty;
                    entry.Tag = ga[0].Trim();
                    xListGA.Add(entry);
                    // hashGasteTischDetail maps the trimmed table key to the trimmed count. On a
                    // duplicate key the later line wins, because the old entry is removed first.
                    if (ga.Length > 2)
                    {
                        if (clsVariablen.hashGasteTischDetail.Contains(ga[0].Trim()))
                        {
                            clsVariablen.hashGasteTischDetail.Remove(ga[0].Trim());
                        }
                        clsVariablen.hashGasteTischDetail.Add(ga[0].Trim(), ga[2].Trim());
                    }
                }
                // The set is stored by name, so an XLISTGAX from an earlier call is replaced, not
                // added a second time.
                if (clsVariablen.hashRecordsGa != null)
                {
                    if (clsVariablen.hashRecordsGa.Contains(xListGA.Name))
                    {
                        clsVariablen.hashRecordsGa.Remove(xListGA.Name);
                    }
                }
                else clsVariablen.hashRecordsGa = new Hashtable();
                clsVariablen.hashRecordsGa.Add(xListGA.Name, xListGA);

                _device.Data.Download(xListGA);
                prog.SetProgressValue(counter * multiprog);
                ((IDevice)_device).Transmit();
                counterXlistGAx = 2000;
                counter = 0;
                // Second pass over the same lines for XLISTGAS. counter ends at the line count
                // again, because it is incremented before any line is skipped.
                RecordSet xListGAx = new RecordSet(counterXlistGAx, recDefinition, "XLISTGAS");
                foreach (string aktGa in omdaten.GaList)
                {
                    counterXlistGAx++;
                    counter++;
                    string[] ga = aktGa.Split('|');
                    if (ga.Length > 2)
                    {
                        try
                        {
                            // long.Parse decides which lines are kept. "0" is skipped, and so is
                            // "2.5" or text, through the catch. " 3 " is kept. A skipped line also
                            // skips the K/S check below.
                            long guest = long.Parse(ga[2].Trim());
                            if (guest == 0)
                            {
                                continue;
                            }
                        }
                        catch
                        {
                            continue;
                        }
                        Record entry = new Record(recDefinition);
                        entry.Cells[0].Value = ga[1].Trim();
                        entry.Cells[1].Value = clsHelpFunc.FormatDouble2Gaeste(clsHelpFunc.GetDoubleFromString(ga[2]));
                        entry.Tag = ga[0].Trim();
                        xListGAx.Add(entry);
                    }
                    // The K and S comparisons trim the field, as the detection loop above does.
                    if (ga.Length > 3 & sitztailer)
                    {
                        if (ga[3].Trim() == "K")
                        {
                            Record entry = new Record(recDefinition);
                            entry.Cells[0].Value = ga[1].Trim();
                            entry.Cells[1].Value = clsHelpFunc.FormatDouble2Gaeste(clsHelpFunc.GetDoubleFromString(ga[2]));
                            entry.Tag = ga[0].Trim();
                            xListGAk.Add(entry);
                        }
                        if (ga[3].Trim() == "S")
                        {
                            Record entry = new Record(recDefinition);
                            entry.Cells[0].Value = ga[1].Trim();
                            entry.Cells[1].Value = clsHelpFunc.FormatDouble2Gaeste(clsHelpFunc.GetDoubleFromString(ga[2]));
                            entry.Tag = ga[0].Trim();
                            xListGAs.Add(entry);
                        }
                    }
                }
                // When no line is marked, the XLISTGA_K and XLISTGA_S entries from an earlier call
                // stay in hashRecordsGa unchanged.
                if (clsVariablen.hashRecordsGa != null)
                {
                    if (clsVariablen.hashRecordsGa.Contains(xListGAx.Name))
                    {
                        clsVariablen.hashRecordsGa.Remove(xListGAx.Name);
                    }
                }
                else clsVariablen.hashRecordsGa = new Hashtable();
                if (sitztailer)
                {
                    if (clsVariablen.hashRecordsGa != null)
                    {
                        if (clsVariablen.hashRecordsGa.Contains(xListGAk.Name))
                        {
                            clsVariablen.hashRecordsGa.Remove(xListGAk.Name);
                        }
                        if (clsVariablen.hashRecordsGa.Contains(xListGAs.Name))
                        {
                            clsVariablen.hashRecordsGa.Remove(xListGAs.Name);
                        }
                    }
                    else clsVariablen.hashRecordsGa = new Hashtable();
                }
                clsVariablen.hashRecordsGa.Add(xListGAx.Name, xListGAx);
                if (sitztailer)
                {
                    clsVariablen.hashRecordsGa.Add(xListGAs.Name, xListGAs);
                    clsVariablen.hashRecordsGa.Add(xListGAk.Name, xListGAk);
                }
                // XLISTGAX was already transmitted after the first pass. XLISTGAS and, if marked,
                // XLISTGA_K and XLISTGA_S follow here, each with the same progress value.
                _device.Data.Download(xListGAx);
                prog.SetProgressValue(counter * multiprog);
                ((IDevice)_device).Transmit();

                if (sitztailer)
                {
                    _device.Data.Download(xListGAk);
                    prog.SetProgressValue(counter * multiprog);
                    ((IDevice)_device).Transmit();
                    _device.Data.Download(xListGAs);
                    prog.SetProgressValue(counter * multiprog);
                    ((IDevice)_device).Transmit();
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("DownloadListenGa", ex.Message, "DeviceApp"));
            }
            finally
            {
                // Destroys the progress form whether the download worked or not.
                prog.Destroy();
            }
        }
        /// <summary>
        /// Same two-pass guest download with "Artikel2" records. Each record holds only the
        /// untrimmed name, it has no guest-count cell, and there are no K/S sets.
        /// </summary>
        public void DownloadGaListenToSol_alt(OrdermanDaten omdaten)
        {
            HermesForms.frmProgress prog = null;
            if (clsVariablen.hashRecordsGa == null) clsVariablen.hashRecordsGa = new Hashtable();
            RecordDefinition recDefinition = _device.Resources.RecordDefinitions["Artikel2"];
            int counter = 0;
            try
            {
                prog = new HermesForms.frmProgress(_device, "Aktualisiere die GästeListen", "Gerät NICHT ausschalten!");
                prog.Show();
                int multiprog = 0;
                if (omdaten.GaList.Count != 0)
                    multiprog = 100 / (omdaten.GaList.Count);

                int counterXlistGAx = 1000;
                counter = 0;
                RecordSet xListGA = new RecordSet(counterXlistGAx, recDefinition, "XLISTGAX");
                clsVariablen.hashGasteTischDetail = new Hashtable();
                foreach (string aktGa in omdaten.GaList)
                {
                    counterXlistGAx++;
                    counter++;
                    Record entry = new Record(recDefinition);
                    string[] ga = aktGa.Split('|');
                    entry.Cells[0].Value = ga[1];
                    entry.Tag = ga[0].Trim();
                    xListGA.Add(entry);
                    if (ga.Length > 2)
                    {
                        if (clsVariablen.hashGasteTischDetail.Contains(ga[0].Trim()))
                        {
                            clsVariablen.hashGasteTischDetail.Remove(ga[0].Trim());
                        }
                        clsVariablen.hashGasteTischDetail.Add(ga[0].Trim(), ga[2].Trim());
                    }
                }
                if (clsVariablen.hashRecordsGa != null)
                {
                    if (clsVariablen.hashRecordsGa.Contains(xListGA.Name))
                    {
                        clsVariablen.hashRecordsGa.Remove(xListGA.Name);
                    }
                }
                else clsVariablen.hashRecordsGa = new Hashtable();
                clsVariablen.hashRecordsGa.Add(xListGA.Name, xListGA);

                _device.Data.Download(xListGA);
                prog.SetProgressValue(counter * multiprog);
                ((IDevice)_device).Transmit();
                counterXlistGAx = 2000;
                counter = 0;
                RecordSet xListGAx = new RecordSet(counterXlistGAx, recDefinition, "XLISTGAS");
                foreach (string aktGa in omdaten.GaList)
                {
                    counterXlistGAx++;
                    counter++;
                    string[] ga = aktGa.Split('|');
                    if (ga.Length > 2)
                    {
                        try
                        {
                            long guest = long.Parse(ga[2].Trim());
                            if (guest == 0)
                            {
                                continue;
                            }
                        }
                        catch
                        {
                            continue;
                        }
                        Record entry = new Record(recDefinition);
                        entry.Cells[0].Value = ga[1];
                        entry.Tag = ga[0].Trim();
                        xListGAx.Add(entry);
                    }
                }
                if (clsVariablen.hashRecordsGa != null)
                {
                    if (clsVariablen.hashRecordsGa.Contains(xListGAx.Name))
                    {
                        clsVariablen.hashRecordsGa.Remove(xListGAx.Name);
                    }
                }
                else clsVariablen.hashRecordsGa = new Hashtable();
                clsVariablen.hashRecordsGa.Add(xListGAx.Name, xListGAx);
                _device.Data.Download(xListGAx);
                prog.SetProgressValue(counter * multiprog);
                ((IDevice)_device).Transmit();
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("DownloadListenGa", ex.Message, "DeviceApp"));
            }
            finally
            {
                prog.Destroy();
            }
        }

        /// <summary>
        /// Sends the list of staff entries as one RecordSet XLISTBDX numbered from 3000, replacing
        /// the earlier set of that name in clsVariablen.hashRecordsBD.
        /// </summary>
        public void DownloadBDListenToSol(OrdermanDaten omdaten)
        {
            HermesForms.frmProgress prog = null;
            if (clsVariablen.hashRecordsBD == null) clsVariablen.hashRecordsBD = new Hashtable();
            RecordDefinition recDefinition = _device.Resources.RecordDefinitions["Artikel"];
            int counter = 0;
            try
            {
                prog = new HermesForms.frmProgress(_device, "Aktualisiere die BedienerListen", "Gerät NICHT ausschalten!");
                prog.Show();
                int multiprog = 0;
                if (omdaten.BDList.Count != 0)
                    multiprog = 100 / (omdaten.BDList.Count);

                int counterXlistBDx = 3000;
                counter = 0;
                RecordSet xListBDx = new RecordSet(counterXlistBDx, recDefinition, "XLISTBDX");
                foreach (string aktBd in omdaten.BDList)
                {
                    counterXlistBDx++;
                    counter++;
                    Record entry = new Record(recDefinition);
                    string[] bd = aktBd.Split('|');
                    // From this VersionPOS on, the first field is shown as a parsed integer, so
                    // "007" becomes "7". A non-numeric field throws, and the catch ends the method
                    // before anything is downloaded.
                    if (omdaten.VersionPOS >= 150201)
                        entry.Cells[0].Value = int.Parse(bd[0]).ToString();
                    else
                        entry.Cells[0].Value = bd[0];
                    entry.Cells[1].Value = bd[1];

                    // The Tag keeps the trimmed original field, so "007" stays "007" here.
                    entry.Tag = bd[0].Trim();
                    xListBDx.Add(entry);
                }
                if (clsVariablen.hashRecordsBD != null)
                {
                    if (clsVariablen.hashRecordsBD.Contains(xListBDx.Name))
                    {
                        clsVariablen.hashRecordsBD.Remove(xListBDx.Name);
                    }
                }
                else clsVariablen.hashRecordsBD = new Hashtable();
                clsVariablen.hashRecordsBD.Add(xListBDx.Name, xListBDx);

                _device.Data.Download(xListBDx);
                prog.SetProgressValue(counter * multiprog);
                ((IDevice)_device).Transmit();
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("DownloadListenGa", ex.Message, "DeviceApp"));
            }
            finally
            {
                prog.Destroy();
            }
        }

        /// <summary>
        /// Sends the list of storno reasons as one RecordSet XLISTSGX numbered from 8000. Each
        /// trimmed line is both the shown cell and the Tag.
        /// </summary>
        public void DownloadSGListenToSol(OrdermanDaten omdaten)
        {
            HermesForms.frmProgress prog = null;
            if (clsVariablen.hashRecordsSG == null) clsVariablen.hashRecordsSG = new Hashtable();
            RecordDefinition recDefinition = _device.Resources.RecordDefinitions["Artikel2"];
            int counter = 0;
            try
            {
                prog = new HermesForms.frmProgress(_device, "Aktualisiere die Stornogründe", "Gerät NICHT ausschalten!");
                prog.Show();
                int multiprog = 0;
                if (omdaten.SgList.Count != 0)
                    multiprog = 100 / (omdaten.SgList.Count);

                int counterXlistSGx = 8000;
                counter = 0;
                RecordSet xListSGx = new RecordSet(counterXlistSGx, recDefinition, "XLISTSGX");
                foreach (string aktSg in omdaten.SgList)
                {
                    counterXlistSGx++;
                    counter++;
                    Record entry = new Record(recDefinition);

                    entry.Cells[0].Value = aktSg.Trim();
                    entry.Tag = aktSg.Trim();
                    xListSGx.Add(entry);
                }
                if (clsVariablen.hashRecordsSG != null)
                {
                    if (clsVariablen.hashRecordsSG.Contains(xListSGx.Name))
                    {
                        clsVariablen.hashRecordsSG.Remove(xListSGx.Name);
                    }
                }
                else clsVariablen.hashRecordsSG = new Hashtable();
                clsVariablen.hashRecordsSG.Add(xListSGx.Name, xListSGx);

                _device.Data.Download(xListSGx);
                prog.SetProgressValue(counter * multiprog);
                ((IDevice)_device).Transmit();

            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("DownloadListenSG", ex.Message, "DeviceApp"));
            }
            finally
            {
                prog.Destroy();
            }
        }

        /// <summary>
        /// Joins OMList into one text, keeps what follows the first "&gt;&gt;", and sends it to the
        /// device as a message titled "Nachricht". For ["X&gt;&gt;Hallo", "Welt"] the text is
        /// "Hallo Welt ".
        /// </summary>
        public void ShowMessageOnSol(OrdermanDaten omdaten)
        {
            StringBuilder str1 = new StringBuilder();
            str1.Append("\n");
            foreach (string entry in omdaten.OMList)
            {
                str1.Append(entry + " ");
            }
            // IndexOf finds ">>" or returns -1. With no ">>", Remove(0, 1) drops only the leading
            // "\n", so the whole text is sent.
            string text1 = str1.ToString().Remove(0, str1.ToString().IndexOf(">>") + 2);
            try
            {
                ISol _sol = _device as ISol;
                // Messaging is enabled before each send. On a device that is not ISol, _sol is
                // null, and the exception is logged.
                _sol.Messaging.EnableMessaging();
                _sol.Messaging.SendMessage(new Message("Nachricht", text1));
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("ShowMessageOnSol", ex.Message, "DeviceApp"));
            }
        }
    }
}
