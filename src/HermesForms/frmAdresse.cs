using System;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;

namespace KassePelrivexOrdermanSol.HermesForms
{
    /// <summary>
    /// Adresse für eine nachgedruckte Rechnung (SHOW-DBOXADRESSEREDRUCK, -GADISP, -GADISPSA).
    /// Die Felder werden aus der Datenzeile (Daten2, Felder mit '|' getrennt) vorbelegt;
    /// SETFOCUS-DBOXADRESSEREDRUCK (Daten "REFRESH") belegt sie über OnlyRefresh neu, ohne das
    /// Fenster anzuzeigen. OK schreibt "OK" und die Felder, jedes mit '|' abgeschlossen;
    /// Abbrechen schreibt "C". Das Fenster wird zwischengespeichert.
    /// </summary>
    internal class frmAdresse : Form
    {
        private string _ws;
        private IHermesDevice _device;
        private OrdermanDaten _omdaten;

        private bool _isInAction = false;

        /// <summary>
        /// Gesetzt von btnOK vor dem Postback. Ein Postback ohne OK bringt nur getippten Text ins
        /// Formular (mehrere Felder) und schreibt noch keine Antwort.
        /// </summary>
        private bool _isOK = false;

        private Label lblAdresse;
        private Textbox txtAdresse1;
        private Textbox txtAdresse2;
        private Textbox txtAdresse3;
        private Textbox txtAdresse4;
        private Textbox txtAdresse5;
        private Keyboard keyboardAdr;
        private Button btnOK;
        private Button btnCancel;

        public frmAdresse(IHermesDevice device, string ws, OrdermanDaten omdaten)
            : base(device)
        {
            _ws = ws;
            _device = device;
            _omdaten = omdaten;

            try
            {
                this.btnOK.Click += new EventHandler(btnOK_Click);
                this.btnCancel.Click += new EventHandler(btnCancel_Click);
                this.PostbackComplete += new EventHandler(frmAdresse_PostbackComplete);
                this.Shown += new EventHandler(frmAdresse_Shown);
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("Konstruktor", ex.Message, "frmAdresse"));
            }
        }

        private Textbox[] Adressfelder
        {
            get { return new Textbox[] { txtAdresse1, txtAdresse2, txtAdresse3, txtAdresse4, txtAdresse5 }; }
        }

        private void frmAdresse_Shown(object sender, EventArgs e)
        {
            _isInAction = false;
            _isOK = false;
            SetAdresse(_omdaten.Daten2);
        }

        /// <summary>
        /// Aktualisiert die Felder aus der neuen Datenzeile, ohne das Fenster anzuzeigen.
        /// </summary>
        public void OnlyRefresh(OrdermanDaten omdaten)
        {
            _omdaten = omdaten;
            _isInAction = false;
            _isOK = false;
            SetAdresse(_omdaten.Daten2);
        }

        /// <summary>
        /// Feld n der Datenzeile kommt in Zeile n; fehlende Felder bleiben leer, Felder über die
        /// fünfte Zeile hinaus werden nicht gezeigt.
        /// </summary>
        private void SetAdresse(string daten)
        {
            try
            {
                string[] felder = clsHelpFunc.SplittData(daten ?? string.Empty);
                Textbox[] boxen = Adressfelder;

                for (int i = 0; i < boxen.Length; i++)
                {
                    if (i < felder.Length)
                        boxen[i].Text = felder[i].Trim();
                    else
                        boxen[i].Text = string.Empty;
                }

                txtAdresse1.SetFocus();
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("SetAdresse", ex.Message, "frmAdresse"));
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Die getippten Texte erreichen das Formular mit dem Postback; ausgewertet wird in
            // PostbackComplete.
            _isOK = true;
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
                WriteLog.WriteLogFile(new LogFileArgs("btnCancel_Click", ex.Message, "frmAdresse"));
            }
            this.Hide();
        }

        private void frmAdresse_PostbackComplete(object sender, EventArgs e)
        {
            if (!_isOK) return;
            _isOK = false;

            if (_isInAction) return;
            _isInAction = true;

            try
            {
                string adresse = string.Empty;
                bool isLeer = true;

                foreach (Textbox box in Adressfelder)
                {
                    string feld = (box.Text ?? string.Empty).Trim();

                    // '|' trennt die Felder in der Antwort und darf deshalb nicht im Text stehen.
                    if (feld.Contains("|"))
                    {
                        MessageBox.Show(_device, "Das Zeichen | ist in der Adresse nicht erlaubt!");
                        box.SetFocus();
                        _isInAction = false;
                        return;
                    }

                    if (feld.Length > 0) isLeer = false;
                    adresse += feld + "|";
                }

                // Eine Rechnungsadresse ohne jeden Text ist ein Versehen.
                if (isLeer)
                {
                    MessageBox.Show(_device, "Bitte eine Adresse eingeben!");
                    txtAdresse1.SetFocus();
                    _isInAction = false;
                    return;
                }

                OrdermanFilePCOM.WriteOrdermanFile("OK", adresse, _ws);
                this.Hide();
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("frmAdresse_PostbackComplete", ex.Message, "frmAdresse"));
                OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
                this.Hide();
            }
        }

        protected override string GetResourceFormName()
        {
            return "frmAdresse";
        }
    }
}
