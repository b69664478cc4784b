using System;
using System.Collections.Generic;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;

namespace KassePelrivexOrdermanSol.HermesForms
{
    /// <summary>
    /// Produktinformation (SHOW-DBOXPRODUKTINFO) als Popup. Wie frmShowInfo wird Daten an '|'
    /// in Zeilen geteilt; eine Zeile über 35 Zeichen wird an Wortgrenzen umbrochen, höchstens
    /// acht Zeilen werden gezeigt. Die einzige Antwort ist "OK". Das Fenster wird
    /// zwischengespeichert und liest Daten bei jeder Anzeige neu.
    /// </summary>
    internal class frmDboxProduktInfo2 : PopupForm
    {
        private const int MAXZEICHEN = 35;

        private string _ws;
        private OrdermanDaten _omdaten;
        private bool _isInAction = false;

        private Panel pnlInfo;
        private Label lblTitel;
        private Label lblInfo1;
        private Label lblInfo2;
        private Label lblInfo3;
        private Label lblInfo4;
        private Label lblInfo5;
        private Label lblInfo6;
        private Label lblInfo7;
        private Label lblInfo8;
        private Button btnOK;

        public frmDboxProduktInfo2(IHermesDevice device, string ws, OrdermanDaten omdaten)
            : base(device)
        {
            _ws = ws;
            _omdaten = omdaten;

            try
            {
                this.btnOK.Click += new EventHandler(btnOK_Click);
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("Konstruktor", ex.Message, "frmDboxProduktInfo2"));
            }
        }

        protected override void OnShown()
        {
            _isInAction = false;

            try
            {
                Label[] labels = new Label[] { lblInfo1, lblInfo2, lblInfo3, lblInfo4, lblInfo5, lblInfo6, lblInfo7, lblInfo8 };

                // Die Zeilen werden geleert, damit keine Zeile der vorigen Anzeige stehen bleibt.
                foreach (Label l in labels)
                    l.Text = string.Empty;

                List<string> zeilen = new List<string>();
                foreach (string feld in clsHelpFunc.SplittData(_omdaten.Daten ?? string.Empty))
                {
                    zeilen.AddRange(Umbrechen(feld.Trim()));
                }

                // Leere Zeilen am Ende (z.B. nach einem abschließenden '|') zählen nicht.
                while (zeilen.Count > 0 && zeilen[zeilen.Count - 1].Length == 0)
                    zeilen.RemoveAt(zeilen.Count - 1);

                for (int i = 0; i < zeilen.Count && i < labels.Length; i++)
                {
                    labels[i].Text = zeilen[i];
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("OnShown", ex.Message, "frmDboxProduktInfo2"));
            }

            base.OnShown();
        }

        /// <summary>
        /// Teilt einen Text an Leerzeichen in Zeilen zu höchstens MAXZEICHEN Zeichen; ein längeres
        /// Wort steht allein in seiner Zeile.
        /// </summary>
        private List<string> Umbrechen(string text)
        {
            List<string> zeilen = new List<string>();
            string zeile = string.Empty;

            foreach (string wort in text.Split(' '))
            {
                if (string.IsNullOrEmpty(wort))
                    continue;

                if (zeile.Length > 0 && zeile.Length + 1 + wort.Length > MAXZEICHEN)
                {
                    zeilen.Add(zeile);
                    zeile = string.Empty;
                }
                zeile = zeile.Length > 0 ? zeile + " " + wort : wort;
            }
            zeilen.Add(zeile);

            return zeilen;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (_isInAction) return;
            _isInAction = true;

            try
            {
                OrdermanFilePCOM.WriteOrdermanFile("OK", _ws);
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("btnOK_Click", ex.Message, "frmDboxProduktInfo2"));
            }
            this.Hide();
        }

        protected override string GetResourceFormName()
        {
            return "frmDboxProduktInfo2";
        }
    }
}
