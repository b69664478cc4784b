using System;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;

namespace KassePelrivexOrdermanSol.HermesForms
{
    /// <summary>
    /// Eingabe einer Tischnummer (SHOW-DBOXTINR). DeviceApp legt das Fenster bei jedem Aufruf neu
    /// an, daher wird es nach der Antwort zerstört. Die Antwort ist wie bei einem Tisch aus dem
    /// Tischplan die Tischnummer in 16 Stellen (Hundertstel), z.B. "12" ergibt
    /// "0000000000001200"; sie wird auch in OrdermanDaten.Tischnummer gemerkt. Abbrechen schreibt
    /// "C".
    /// </summary>
    internal class frmTischnummer : Form
    {
        private string _ws;
        private IHermesDevice _device;
        private OrdermanDaten _omdaten;

        private Label lblTischnummer;
        private Textbox txtTischnummer;
        private Keyboard keyboardTi;
        private Button btnOK;
        private Button btnCancel;

        /// <summary>
        /// Verhindert, dass ein doppeltes Tippen zwei Antworten schreibt; eine abgelehnte Eingabe
        /// gibt es wieder frei.
        /// </summary>
        private bool _isInAction = false;

        public frmTischnummer(IHermesDevice device, string ws, OrdermanDaten omdaten)
            : base(device)
        {
            _ws = ws;
            _device = device;
            _omdaten = omdaten;

            this.Shown += new EventHandler(frmTischnummer_Shown);
        }

        protected override void OnLoad()
        {
            try
            {
                this.btnOK.Click += new EventHandler(btnOK_Click);
                this.btnCancel.Click += new EventHandler(btnCancel_Click);
                this.PostbackComplete += new EventHandler(frmTischnummer_PostbackComplete);

                // Eine Tischnummer besteht nur aus Ziffern (und einem Trennzeichen für
                // Untertische), deshalb bleibt nur die Ebene "numeric" eingeschaltet.
                foreach (KeyboardLayer kl in keyboardTi.Layers)
                {
                    if (kl.Name == "numeric")
                        kl.Enabled = true;
                    else
                        kl.Enabled = false;
                }

                // 16 Zeichen, so breit wie die Tischnummer, die an die Kasse geht.
                this.txtTischnummer.MaxLength = 16;
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("OnLoad", ex.Message, "frmTischnummer"));
            }
        }

        private void frmTischnummer_Shown(object sender, EventArgs e)
        {
            _isInAction = false;
            this.txtTischnummer.Text = "0";
            this.txtTischnummer.SetFocus();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Der getippte Text erreicht das Formular mit dem Postback; ausgewertet wird in
            // PostbackComplete.
            this.DoPostback();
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
                WriteLog.WriteLogFile(new LogFileArgs("btnCancel_Click", ex.Message, "frmTischnummer"));
            }
            this.Destroy();
        }

        private void frmTischnummer_PostbackComplete(object sender, EventArgs e)
        {
            if (_isInAction) return;
            _isInAction = true;

            try
            {
                string eingabe = clsHelpFunc.CheckSchweiz(this.txtTischnummer.Text.Trim());

                decimal tisch = 0;

                // Nur eine Zahl größer 0 ohne Minuszeichen ist eine Tischnummer. Alles andere
                // wird mit einer Meldung abgelehnt, das Fenster bleibt offen.
                if (eingabe.Contains("-") || !decimal.TryParse(eingabe, out tisch) || tisch <= 0)
                {
                    MessageBox.Show(_device, "Sie müssen eine korrekte Tischnummer eingeben!");
                    this.txtTischnummer.Text = "0";
                    this.txtTischnummer.SetFocus();
                    _isInAction = false;
                    return;
                }

                string tischnummer = clsHelpFunc.ConvStringToString16Stellen(eingabe);

                // Die Tischnummer wird wie im Tischplan als Zahl in Hundertsteln gemerkt, damit
                // das Bonierfenster sie anzeigen kann.
                _omdaten.Tischnummer = Int64.Parse(tischnummer);

                OrdermanFilePCOM.WriteOrdermanFile(tischnummer, _ws);
                this.Destroy();
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("frmTischnummer_PostbackComplete", ex.Message, "frmTischnummer"));
                OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
                this.Destroy();
            }
        }

        protected override string GetResourceFormName()
        {
            return "frmTischnummer";
        }
    }
}
