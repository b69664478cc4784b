using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;

namespace KassePelrivexOrdermanSol.HermesForms
{
    /// <summary>
    /// Unterschrift des Gastes (SHOW-DBOXSIGN). Bei OK wird die Unterschrift zugeschnitten und
    /// schwarzweiß (clsHelpFunc.CropBitmap, für den Gürteldrucker) als Bitmap im Ordner
    /// clsVariablen.GetPathOfSign() gespeichert. FilenameSign (mit Pfad), FilenameSignWithoutPath
    /// (der Dateiname, den die Kasse als Zeile in die Rechnung schreibt) und SignStream (die
    /// Bilddatei als Base64-Text, der beim Druck an die Stelle dieser Zeile tritt) werden in
    /// OrdermanDaten gesetzt; die Antwort ist "OK" mit dem Dateinamen. Abbrechen schreibt "C".
    /// Eine leere Unterschrift wird nicht angenommen. DeviceApp legt das Fenster jedes Mal neu an,
    /// daher wird es nach der Antwort zerstört.
    /// </summary>
    internal class frmDboxSign : Form
    {
        private string _ws;
        private IHermesDevice _device;
        private OrdermanDaten _omdaten;

        private bool _isInAction = false;

        private Label lblUnterschrift;
        private SignatureBox sigUnterschrift;
        private Button btnOK;
        private Button btnLoeschen;
        private Button btnCancel;

        public frmDboxSign(IHermesDevice device, string ws, OrdermanDaten omdaten)
            : base(device)
        {
            _ws = ws;
            _device = device;
            _omdaten = omdaten;

            try
            {
                this.btnOK.Click += new EventHandler(btnOK_Click);
                this.btnLoeschen.Click += new EventHandler(btnLoeschen_Click);
                this.btnCancel.Click += new EventHandler(btnCancel_Click);
                this.PostbackComplete += new EventHandler(frmDboxSign_PostbackComplete);
                this.Shown += new EventHandler(frmDboxSign_Shown);
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("Konstruktor", ex.Message, "frmDboxSign"));
            }
        }

        private void frmDboxSign_Shown(object sender, EventArgs e)
        {
            _isInAction = false;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Die Unterschrift erreicht das Formular mit dem Postback.
            this.DoPostback();
        }

        private void btnLoeschen_Click(object sender, EventArgs e)
        {
            if (_isInAction) return;
            this.sigUnterschrift.Clear();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            if (_isInAction) return;
            _isInAction = true;

            try
            {
                OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("btnCancel_Click", ex.Message, "frmDboxSign"));
            }
            this.Destroy();
        }

        private void frmDboxSign_PostbackComplete(object sender, EventArgs e)
        {
            if (_isInAction) return;
            _isInAction = true;

            try
            {
                // Ohne Unterschrift gibt es nur eine Meldung; das Fenster bleibt offen.
                if (this.sigUnterschrift.IsEmpty)
                {
                    MessageBox.Show(_device, "Bitte unterschreiben!");
                    _isInAction = false;
                    return;
                }

                string pfad = clsVariablen.GetPathOfSign();
                if (!Directory.Exists(pfad))
                {
                    Directory.CreateDirectory(pfad);
                }

                string dateiname = "SIGN" + _ws.Trim() + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".bmp";

                byte[] bild;
                Bitmap unterschrift = this.sigUnterschrift.GetImage();
                using (Bitmap druckbild = clsHelpFunc.CropBitmap(unterschrift))
                using (MemoryStream ms = new MemoryStream())
                {
                    druckbild.Save(ms, ImageFormat.Bmp);
                    bild = ms.ToArray();
                }
                File.WriteAllBytes(pfad + dateiname, bild);

                _omdaten.FilenameSign = pfad + dateiname;
                _omdaten.FilenameSignWithoutPath = dateiname;
                _omdaten.SignStream = Convert.ToBase64String(bild);

                OrdermanFilePCOM.WriteOrdermanFile("OK", dateiname, _ws);
                this.Destroy();
            }
            catch (Exception ex)
            {
                // Kann die Unterschrift nicht gespeichert werden, wartet die Kasse nicht weiter.
                WriteLog.WriteLogFile(new LogFileArgs("frmDboxSign_PostbackComplete", ex.Message, "frmDboxSign"));
                OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
                this.Destroy();
            }
        }

        protected override string GetResourceFormName()
        {
            return "frmDboxSign";
        }
    }
}
