/*
 * Takes a card payment on a handheld. A stripe read uses a master key that is agreed with the
 * device and kept both in device.Tag and in a key file named after the device serial. On a
 * Bluetooth link the constructor starts a key renewal, and a successful renewal stores the key
 * through MasterKey. btnReadCC starts ReadMSR; msr_ReadMSRFinished raises DisplayResult, and on
 * "OK" frmCreditCard_DisplayResult passes the payment data (set with SetOmDaten) and the stripe
 * data to the ElPAY interface. CheckOutFileElpay then polls for up to three minutes and writes the
 * outcome through OrdermanFilePCOM before the form hides.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using ORDERMAN.OmanDRV;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;
using ORDERMAN.OmanDRV.HermesManager;
using ORDERMAN.OmanDRV.Hermes.Cryptography;

namespace KassePelrivexOrdermanSol.HermesForms
{
    internal class frmCreditCard : ORDERMAN.OmanDRV.Hermes.Forms.Form
    {
        private ORDERMAN.OmanDRV.Hermes.Forms.Button btnReadCC;
        private ORDERMAN.OmanDRV.Hermes.Forms.Button btnExKey;
        private ORDERMAN.OmanDRV.Hermes.Forms.Label lblResult;
        private ORDERMAN.OmanDRV.Hermes.Forms.Label lblResult2;
        private ORDERMAN.OmanDRV.Hermes.Forms.Label lblResult3;
        private ORDERMAN.OmanDRV.Hermes.Forms.Label lblMasterKey;
        private ORDERMAN.OmanDRV.Hermes.Forms.Button btnCancel;

        private ISol device = null;
        private IMSR msr = null;
        private ICryptography crypto = null;
        private ConnectionType connectionType = ConnectionType.Bluetooth;

        private OrdermanDaten _omdaten = null;
        /// <summary>
        /// Holds the stripe text from the most recent successful read; a failed read does not reset
        /// it, so the previous value is passed on with DisplayResult.
        /// </summary>
        private string spurdaten = string.Empty;
        private string _type = null;
        private string _vorz = null;
        private string _betrag = null;
        private string _waehrung = null;
        private string _refnr = null;
        /// <summary>
        /// Passed as the last argument of every WriteOrdermanFile call in this form.
        /// </summary>
        private string _ws = string.Empty;

        /// <summary>
        /// True while a master secret renewal is running, so that KeyExch and the key button cannot
        /// start a second one. The renewal handler clears it.
        /// </summary>
        public bool refreshingSecKey = false;

        /// <summary>
        /// OnLoad subscribes frmCreditCard_DisplayResult, which starts a payment only when e.Result
        /// is "OK"; the handler runs synchronously inside whatever method raises the event.
        /// </summary>
        public event DisplayResultEventHandler DisplayResult = null;

        public frmCreditCard(IHermesDevice device, ConnectionType connectionType, string ws)
            : base(device)
        {
            // The cast throws InvalidCastException if the device passed in is not an ISol, so the
            // form works only with such devices.
            this.device = (ISol)device;
            this.connectionType = connectionType;
            _ws = ws;

            crypto = this.device.Cryptography;
            // Both device handlers are attached before KeyExch runs below, so a renewal started in
            // the constructor reports to crypto_MasterSecretRenewalFinished.
            crypto.MasterSecretRenewalFinished += new MasterSecretRenewalFinishedEventHandler(crypto_MasterSecretRenewalFinished);

            msr = this.device.Cryptography.MSR;
            msr.ReadMSRFinished += new ReadMSRFinishedEventHandler(msr_ReadMSRFinished);

            this.Shown += new EventHandler(frmCreditCard_Shown);
            // btnReadCC and btnCancel are wired here, while btnExKey is wired in OnLoad.
            this.btnReadCC.Click += new EventHandler(btnReadCC_Click);
            this.btnCancel.Click += new EventHandler(btnCancel_Click);

            lblResult.Text = "";
            lblResult2.Text = "";
            lblResult3.Text = "";

            lblMasterKey.Text = "";
            // Only a Bluetooth link renews the key on creation; a Com link depends on a key
            // already stored, and frmCreditCard_Shown hides the key button in that case.
            if (connectionType == ConnectionType.Bluetooth)
                KeyExch();

        }
        private void frmCreditCard_Shown(object sender, EventArgs e)
        {
            // Reading MasterKey may load and cache the key file on this first access.
            if (this.MasterKey != null)
            {
                lblMasterKey.Text = "SecurityKey ist vorhanden";
                lblResult.Text = "Gerät bereit";
            }
            else
            {
                lblMasterKey.Text = "Security fehlt";
                lblResult.Text = "Gerät in die Servicestation stellen";
            }
            // A renewal still running keeps the key and read buttons off until it has finished.
            btnExKey.Enabled = !refreshingSecKey;
            btnExKey.Visible = true;
            btnReadCC.Enabled = !refreshingSecKey;
            btnCancel.Enabled = true;
            // A Com link never offers key renewal, whatever the renewal state.
            if (this.connectionType == ConnectionType.Com)
            {
                btnExKey.Enabled = false;
                btnExKey.Visible = false;
            }

        }
        private void btnReadCC_Click(object sender, EventArgs e)
        {
            // Without a key no read is started, and the DisplayResult event carries only a message
            // asking for key renewal.
            if (this.MasterKey == null)
            {
                if (DisplayResult != null)
                    DisplayResult(this, new DisplayResultEventArgs("Verschlüsselungskey erneuern", "", ""));
                lblMasterKey.Text = "Masterkey nicht eingestellt!";
            }
            else
            {
                // The Enabled check blocks a second ReadMSR while one is running; the three
                // buttons stay disabled until msr_ReadMSRFinished enables them again.
                if (btnReadCC.Enabled)
                {
                    btnReadCC.Enabled = false;
                    btnExKey.Enabled = false;
                    btnExKey.Visible = false;
                    btnCancel.Enabled = false;
                    lblResult.Text = "Karte in den Magnetleser stecken!";
                    msr.ReadMSR(180, MasterKey);
                }
            }
        }
        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Writes "F" with code 99 and a text, then hides; an ElPAY transaction already started
            // is not cancelled here.
            OrdermanFilePCOM.WriteOrdermanFile("F", "99|Transaktion wurde manuell abgebrochen", _ws);
            Hide();
        }
        /// <summary>
        /// Must be called before a successful read is displayed, because
        /// frmCreditCard_DisplayResult reads _omdaten.Daten and throws if _omdaten is still null.
        /// </summary>
        public void SetOmDaten(OrdermanDaten daten)
        {
            _omdaten = daten;
        }
        /// <summary>
        /// Blocks the calling thread, which is the one raising DisplayResult, and polls
        /// CheckOutFile with no pause until it returns true or three minutes have passed. Example:
        /// the file appears after 10 s, the method waits 0.5 s, reads the file, and if iFehlercode
        /// is 0 it writes "OK" with GetPositiveAntwort.
        /// </summary>
        private void CheckOutFileElpay()
        {
            try
            {
                lblResult.Text = "Daten werden verarbeitet";
                DateTime Zeit = DateTime.Now;
                bool filenotexsist = true;
                // Each pass checks for the answer file once; the loop ends only when the file is
                // found or the deadline has passed.
                while (filenotexsist)
                {
                    if (_omdaten.ElPAYInterface.CheckOutFile())
                    {
                        filenotexsist = false;
                        System.Threading.Thread.Sleep(500);

                        // The deadline is checked again after the pause, so a file found at the
                        // very end of the three minutes still ends with a plain "F" and no text.
                        if ((System.DateTime.Now - Zeit).TotalMinutes > 3)
                        {
                            OrdermanFilePCOM.WriteOrdermanFile("F", _ws);
                        }
                        else
                        {

                            if (_omdaten.ElPAYInterface.ReadOutFileAfterTransaktion())
                            {
                                // An iFehlercode above zero counts as an error; BelegeVorhanden
                                // chooses "FB" over "F", and both carry GetFehlerAntwort.
                                if (_omdaten.ElPAYInterface.iFehlercode > 0)
                                {
                                    lblResult.Text = "Ein Fehler ist aufgetreten!";
                                    if (_omdaten.ElPAYInterface.BelegeVorhanden)
                                    { OrdermanFilePCOM.WriteOrdermanFile("FB", _omdaten.ElPAYInterface.GetFehlerAntwort(), _ws); }
                                    else
                                    { OrdermanFilePCOM.WriteOrdermanFile("F", _omdaten.ElPAYInterface.GetFehlerAntwort(), _ws); }
                                }
                                else
                                {
                                    lblResult.Text = "Erfolgreich!";
                                    OrdermanFilePCOM.WriteOrdermanFile("OK", _omdaten.ElPAYInterface.GetPositiveAntwort(), _ws);
                                }
                            }
                            else
                            {
                                // A false return from reading the answer file is reported as
                                // general error 99.
                                lblResult.Text = "Ein Fehler ist aufgetreten!";
                                OrdermanFilePCOM.WriteOrdermanFile("F", "99|Allgemeiner Fehler beim Ausführen der Transaktion", _ws);
                            }
                        }
                    }
                    else if ((System.DateTime.Now - Zeit).TotalMinutes > 3)
                    {
                        filenotexsist = false;
                        OrdermanFilePCOM.WriteOrdermanFile("F", _ws);
                    }
                }
            }
            catch(Exception ex)
            {
                OrdermanFilePCOM.WriteOrdermanFile("F", "99|Allgemeiner Fehler beim Ausführen der Transaktion", _ws);
                Hide();
            }
            finally
            {
                // The form hides after every outcome, including an exception.
                Hide();
            }

        }
        protected override void OnLoad()
        {
            base.OnLoad();
            DisplayResult += new DisplayResultEventHandler(frmCreditCard_DisplayResult);
            // The key button is served by btnKeyExch_Click.
            btnExKey.Click += new EventHandler(btnKeyExch_Click);
        }
        private void btnExKey_Click(object sender, EventArgs e)
        {
        }
        private void frmCreditCard_DisplayResult(object sender, DisplayResultEventArgs e)
        {
            // Only Result "OK" starts a payment; any other result only shows e.Text.
            if (e.Result == "OK")
            {
                // Empty Daten starts nothing and writes no result file, so the form stays open.
                if (!string.IsNullOrEmpty(_omdaten.Daten))
                {
                    // Needs at least seven fields in this order: type, vorz, betrag, waehrung,
                    // refnr, karte, mdt; fewer throw IndexOutOfRangeException.
                    string[] spl = clsHelpFunc.SplittData(_omdaten.Daten);
                    string type = spl[0];
                    string vorz = spl[1];
                    string betrag = spl[2];
                    string waehrung = spl[3];
                    string refnr = spl[4];
                    string karte = spl[5];
                    // Leading zeros are removed: "0042" becomes "42", and "000" becomes an empty
                    // string.
                    string mdt = spl[6].TrimStart(new char[] { '0' });

                    _type = type;
                    _vorz = vorz;
                    _betrag = betrag;
                    _waehrung = waehrung;
                    _refnr = refnr;
                    // Type 10 and every unmatched type give AbbuchungAuto, 20 gives
                    // AbbuchungAutoManuell and 60 gives Storno; for example "25" stays
                    // AbbuchungAuto. A non-numeric type throws FormatException from int.Parse.
                    KasseElPayInterface.ElPayFunktionen ZType = KasseElPayInterface.ElPayFunktionen.AbbuchungAuto;
                    if (int.Parse(type) == 10) ZType = KasseElPayInterface.ElPayFunktionen.AbbuchungAuto;
                    if (int.Parse(type) == 20) ZType = KasseElPayInterface.ElPayFunktionen.AbbuchungAutoManuell;
                    if (int.Parse(type) == 60) ZType = KasseElPayInterface.ElPayFunktionen.Storno;
                    lblResult.Text = "Daten wurden übernommen und verarbeitet...";

                    // The stripe text comes from e.Spurdaten. A false return writes "F" and hides;
                    // true moves on to the blocking poll, and the form hides when that poll ends.
                    if (!_omdaten.ElPAYInterface.ElPayAbbuchungRegular(ZType, betrag, refnr, waehrung, string.Empty, e.Spurdaten, string.Empty, mdt))
                    { OrdermanFilePCOM.WriteOrdermanFile("F", "99|Fehler beim Ausführen der Transaktion", _ws); Hide(); }
                     else
                    { lblResult.Text = "Daten werden verarbeitet..."; CheckOutFileElpay(); }

                }
            }
            else
            {
                lblResult.Text = e.Text;
            }
        }
        /// <summary>
        /// The key is cached in device.Tag. On first access it is loaded from
        /// "MAK&lt;serial&gt;.crp" in the working directory; serial 1234 gives "MAK1234.crp". A
        /// missing file yields null. The file holds the key protected for the current user; a file
        /// written before that holds the key bytes as they are.
        /// </summary>
        public SecureByteArray MasterKey
        {
            get
            {
                // Any Tag that is not a SecureByteArray, null included, leads to a file load;
                // otherwise the cached key is returned.
                if (((device.Tag is SecureByteArray) == false) || ((device.Tag as SecureByteArray) == null))
                {
                    string Filename = "MAK" + device.SerialNumber.ToString() + ".crp";
                    if (!File.Exists(Filename))
                        return null;
                    // Opened with FileMode.Open, so a file removed between the Exists check and
                    // this line makes the getter throw.
                    using (FileStream sr = new FileStream(Filename, FileMode.Open))
                    {
                        byte[] BA_MasterSessionKey = null;
                        BinaryReader br = new BinaryReader(sr);
                        long numBytes = new FileInfo(Filename).Length;
                        // The whole file is taken as the protected key bytes.
                        BA_MasterSessionKey = br.ReadBytes((int)numBytes);
                        try
                        {
                            BA_MasterSessionKey = ProtectedData.Unprotect(BA_MasterSessionKey, null, DataProtectionScope.CurrentUser);
                        }
                        catch (CryptographicException)
                        {
                        }
                        // The value is cached even when unprotecting failed, so later reads use
                        // Tag and do not open the file again.
                        device.Tag = new SecureByteArray(BA_MasterSessionKey);
                    }
                    return device.Tag as SecureByteArray;
                }
                else
                {
                    if (((device.Tag is SecureByteArray) == true) && ((device.Tag as SecureByteArray) != null))
                        return device.Tag as SecureByteArray;
                    else return null;
                }
            }
            // Overwrites the key file (FileMode.Create) with the key protected for the current
            // user, so the file does not show it to others; then caches the value in device.Tag
            // even if writing the file threw.
            set
            {
                try
                {
                    // A null value throws when Length is read, so no file is written, and the
                    // exception is caught below; Tag then becomes null.
                    SecureByteArray sba_masterSessionKey = value;
                    string Filename = "MAK" + device.SerialNumber.ToString() + ".crp";
                    using (FileStream mdDatei = new FileStream(Filename, FileMode.Create))
                    {
                        // Copied byte by byte through the indexer into a plain array, which is
                        // what ProtectedData.Protect takes.
                        byte[] mdByte = new byte[sba_masterSessionKey.Length];
                        for (int i = 0; i < sba_masterSessionKey.Length; i++)
                        {
                            mdByte[i] = sba_masterSessionKey[i];
                        }
                        mdByte = ProtectedData.Protect(mdByte, null, DataProtectionScope.CurrentUser);

                        mdDatei.Write(mdByte, 0, mdByte.Length);
                        mdDatei.Close();
                    }
                }
                catch (Exception)
                {
                }

                // Runs after the try block, so the cache is updated even when writing the file
                // failed.
                device.Tag = value;
            }

        }
        /// <summary>
        /// Creates a new random 48-byte secret and starts the device renewal; the outcome is
        /// reported through crypto_MasterSecretRenewalFinished, which stores the key and clears
        /// refreshingSecKey.
        /// </summary>
        public void KeyExch()
        {
             if (!refreshingSecKey)
            {

                byte[] masterSessionKey = new byte[48];
                RandomNumberGenerator random = RandomNumberGenerator.Create();
                random.GetBytes(masterSessionKey);

                // Set before the call so the flag is already true when the renewal handler runs
                // and clears it.
                this.refreshingSecKey = true;
                crypto.InitiateMasterSecretRenewal(new SecureByteArray(masterSessionKey, true));

                lblMasterKey.Text = "SecurityKey ist vorhanden!";
                lblResult.Text = "";
            }
        }
        /// <summary>
        /// Runs the same renewal as KeyExch, but first disables the key and read buttons until
        /// crypto_MasterSecretRenewalFinished enables them again.
        /// </summary>
        void btnKeyExch_Click(object sender, EventArgs e)
        {
            if (btnExKey.Enabled == true && !refreshingSecKey)
            {
                btnExKey.Enabled = false;
                btnExKey.Visible = false;
                btnReadCC.Enabled = false;

                refreshingSecKey = true;
                
                lblResult.Text = "";
                // Raised with empty texts, so frmCreditCard_DisplayResult does not treat it as a
                // payment.
                if (DisplayResult != null)
                    DisplayResult(this, new DisplayResultEventArgs("", "", ""));

                byte[] masterSessionKey = new byte[48];
                RandomNumberGenerator random = RandomNumberGenerator.Create();
                random.GetBytes(masterSessionKey);
                crypto.InitiateMasterSecretRenewal(new SecureByteArray(masterSessionKey, true));
            }
        }
        /// <summary>
        /// Every result clears refreshingSecKey and enables reading again, but only Successful
        /// stores e.Data as MasterKey, which writes the key file and caches it. The key button
        /// returns only on a Bluetooth link.
        /// </summary>
        void crypto_MasterSecretRenewalFinished(object sender, MasterSecretRenewalFinishedEventArgs e)
        {
            StringBuilder sb = new StringBuilder();
            switch (e.Result)
            {
                case MasterSecretRenewalResult.Canceled:
                    break;
                case MasterSecretRenewalResult.IoError:
                    break;
                case MasterSecretRenewalResult.Successful:
                    int LineCount = 0;
                    MasterKey = e.Data;
                    for (int i = 0; i < e.Data.Length; i++)
                    {
                        sb.Append(e.Data.GetByte(i).ToString("x2") + " ");
                        LineCount++;
                        if (LineCount > 16)
                        {
                            sb.Append("\n");
                            LineCount = 0;
                        }
                    }
                    refreshingSecKey = false;
                    break;
            }
            this.refreshingSecKey = false;
            btnReadCC.Enabled = true;
            btnExKey.Enabled = this.connectionType == ConnectionType.Bluetooth;
            btnExKey.Visible = this.connectionType == ConnectionType.Bluetooth;
        }
        /// <summary>
        /// Every unsuccessful result sets a message and resultLog "C", and the default case leaves
        /// resultLog empty. Successful builds a hex dump and the raw character text, and saves the
        /// text in spurdaten. DisplayResult then gets both along with resultLog, where "OK" starts
        /// the payment.
        /// </summary>
        void msr_ReadMSRFinished(object sender, ReadMSRFinishedEventArgs e)
        {
            StringBuilder sb = new StringBuilder();
            StringBuilder sbStr = new StringBuilder();
            string resultLog = string.Empty;
            switch (e.Result)
            {
                case ReadMSRResult.Canceled:
                    lblResult.Text = "Read canceled on client!";
                    resultLog = "C";
                    break;
                case ReadMSRResult.AuthenticationFailed:
                    lblResult.Text = "Authentication failed on device!";
                    resultLog = "C";
                    break;
                case ReadMSRResult.IoError:
                    resultLog = "C";
                    lblResult.Text = "MSR IoError!";
                    break;
                case ReadMSRResult.MSRTestScreen:
                    resultLog = "C";
                    lblResult.Text = "MSR testscreen active!";
                    break;
                case ReadMSRResult.Timeout:
                    resultLog = "C";
                    lblResult.Text = "Timed out!";
                    break;
                case ReadMSRResult.Successful:
                    lblResult.Text = "Finished successfully.";
                    resultLog = "OK";
                    int LineCount = 0;
                    for (int i = 0; i < e.Data.Length; i++)
                    {
                        // LineCount reaches 17 before the break, so each line of the dump holds 17
                        // bytes; for example 20 bytes give 17 pairs, a newline, then 3 pairs.
                        sb.Append(e.Data[i].ToString("x2") + " ");
                        LineCount++;
                        if (LineCount > 16)
                        {
                            sb.Append("\n");
                            LineCount = 0;
                        }
                        // Each byte becomes one char (0 to 255 map to U+0000 to U+00FF), so the
                        // text matches the stripe bytes one for one.
                        sbStr.Append((char)e.Data[i]);
                    }
                    spurdaten = sbStr.ToString();
                    break;
                default: lblResult.Text = "Unknown error!\n(Check if the MSR-data-file\nyou entered, exists.)";
                    break;
            }
            if (DisplayResult != null)
                DisplayResult(this, new DisplayResultEventArgs(lblResult.Text, sb.ToString() + "\n{" + sbStr.ToString() + "}", spurdaten,resultLog));

            // Runs after DisplayResult returns, which on "OK" is after the blocking poll has ended
            // and the form has been hidden.
            btnReadCC.Enabled = true;
            btnCancel.Enabled = true;
            btnExKey.Enabled = this.connectionType == ConnectionType.Bluetooth;
            btnExKey.Visible = this.connectionType == ConnectionType.Bluetooth;
        }
        protected override string GetResourceFormName()
        {
            return "frmCreditCard";
        }


    }
}
