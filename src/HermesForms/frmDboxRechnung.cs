using System;
using System.Collections.Generic;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;

namespace KassePelrivexOrdermanSol.HermesForms
{
    /// <summary>
    /// Liste der Rechnungen zum Nachdrucken (SHOW-DBOXREDRUCK, die Zeilen nach der Anweisung).
    /// Wie frmReDisp: "BILDAUF"/"BILDAB" blättern (die Kasse schickt die Seite neu, DeviceApp
    /// ruft dann RefreshReList), eine Rechnung antippen wählt sie, "DRUCK" mit der Auswahl druckt
    /// sie nach, "C" bricht ab. Das Fenster wird zwischengespeichert.
    /// </summary>
    internal class frmDboxRechnung : Form
    {
        private string _ws;
        private IHermesDevice _device;
        private OrdermanDaten _omdaten;
        private List<string> _list;
        private List<ListItem> _rechnungList;

        /// <summary>
        /// Gesetzt von jeder Antwort; Shown und RefreshReList geben es wieder frei, so dass nach
        /// dem Blättern erst die neue Seite der Kasse wieder eine Eingabe annimmt.
        /// </summary>
        private bool _isInAction = false;

        /// <summary>
        /// Die gewählte Rechnung: Position auf der Seite (1-basiert, zweistellig) und
        /// Rechnungsnummer, z.B. "03|4711|".
        /// </summary>
        private string _uebergabe = string.Empty;
        private int _oldIndex = -1;

        private Label lblRedruck;
        private List lstRechnungen;
        private Button btnUp;
        private Button btnDown;
        private Button btnDruck;
        private Button btnBack;

        /// <summary>
        /// Konstruktor für frmDboxRechnung; die Liste ist die erste Seite der Kasse.
        /// </summary>
        public frmDboxRechnung(IHermesDevice device, List<string> list, string ws, OrdermanDaten omdaten)
            : base(device)
        {
            _ws = ws;
            _device = device;
            _omdaten = omdaten;

            try
            {
                this.btnUp.Click += new EventHandler(btnUp_Click);
                this.btnDown.Click += new EventHandler(btnDown_Click);
                this.btnDruck.Click += new EventHandler(btnDruck_Click);
                this.btnBack.Click += new EventHandler(btnBack_Click);
                this.lstRechnungen.CellButtonClick += new EventHandler<ListCellButtonClickEventArgs>(lstRechnungen_CellButtonClick);
                this.Shown += new EventHandler(frmDboxRechnung_Shown);

                RefreshReList(list);
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("Konstruktor", ex.Message, "frmDboxRechnung"));
            }
        }

        private void frmDboxRechnung_Shown(object sender, EventArgs e)
        {
            _isInAction = false;
        }

        /// <summary>
        /// Zeigt die Rechnungsliste der Kasse an. Eine Zeile ist "Nummer|Betrag in Cent|..."; die
        /// Felder nach dem Betrag werden als Text dahinter gezeigt. Die letzte Rechnung ist
        /// vorausgewählt.
        /// </summary>
        public void RefreshReList(List<string> list)
        {
            // Eine neue Seite der Kasse gibt die Sperre nach dem Blättern wieder frei.
            _isInAction = false;
            _uebergabe = string.Empty;
            _oldIndex = -1;

            try
            {
                _list = list ?? new List<string>();
                lstRechnungen.Group.Clear();
                _rechnungList = new List<ListItem>();

                foreach (string zeile in _list)
                {
                    if (string.IsNullOrEmpty(zeile) || zeile.Trim().Length == 0)
                        continue;

                    string[] p = clsHelpFunc.SplittData(zeile);

                    ListItem l = new ListItem(lstRechnungen.Group.Definition);

                    // Die Rechnungsnummer ohne führende Nullen, wenn sie eine Zahl ist.
                    string nummer = p[0].Trim();
                    long nr;
                    if (long.TryParse(nummer, out nr))
                        nummer = nr.ToString();
                    l.Cells[0].Value = nummer;

                    string betrag = string.Empty;
                    if (p.Length > 1)
                    {
                        try
                        {
                            betrag = clsHelpFunc.GetStringFromBetrag(p[1]);
                        }
                        catch (Exception)
                        {
                            betrag = p[1].Trim();
                        }
                    }
                    l.Cells[1].Value = betrag;

                    string text = string.Empty;
                    for (int i = 2; i < p.Length; i++)
                    {
                        if (p[i].Trim().Length > 0)
                            text = (text + " " + p[i].Trim()).Trim();
                    }
                    l.Cells[2].Value = text;

                    l.Tag = nummer;
                    lstRechnungen.Group.Add(l);
                    _rechnungList.Add(l);
                }

                if (lstRechnungen.Group.Count > 0)
                {
                    Auswaehlen(lstRechnungen.Group[lstRechnungen.Group.Count - 1]);
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("RefreshReList", ex.Message, "frmDboxRechnung"));
            }
        }

        /// <summary>
        /// Markiert die Zeile mit "Def2" und merkt Position und Nummer als Übergabe.
        /// </summary>
        private void Auswaehlen(ListItem item)
        {
            if (_oldIndex != -1 && _oldIndex < lstRechnungen.Group.Count)
            {
                lstRechnungen.Group[_oldIndex].TemplateName = "Default";
            }
            item.TemplateName = "Def2";
            _oldIndex = lstRechnungen.Group.IndexOf(item);

            _uebergabe = string.Format("{0:D2}", _rechnungList.IndexOf(item) + 1) + "|" + item.Tag.ToString() + "|";
        }

        private void lstRechnungen_CellButtonClick(object sender, ListCellButtonClickEventArgs e)
        {
            try
            {
                if (e.Item != null)
                {
                    Auswaehlen(e.Item);
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("lstRechnungen_CellButtonClick", ex.Message, "frmDboxRechnung"));
            }
        }

        private void btnUp_Click(object sender, EventArgs e)
        {
            if (_isInAction) return; //doppeltes Klicken verhindern
            _isInAction = true;
            try
            {
                OrdermanFilePCOM.WriteOrdermanFile("BILDAUF", _ws);
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("btnUp_Click", ex.Message, "frmDboxRechnung"));
            }
        }

        private void btnDown_Click(object sender, EventArgs e)
        {
            if (_isInAction) return; //doppeltes Klicken verhindern
            _isInAction = true;
            try
            {
                OrdermanFilePCOM.WriteOrdermanFile("BILDAB", _ws);
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("btnDown_Click", ex.Message, "frmDboxRechnung"));
            }
        }

        /// <summary>
        /// Druckt die gewählte Rechnung nach. Ohne Rechnung in der Liste gibt es nur eine Meldung.
        /// </summary>
        private void btnDruck_Click(object sender, EventArgs e)
        {
            if (_isInAction) return; //doppeltes Klicken verhindern

            if (string.IsNullOrEmpty(_uebergabe))
            {
                MessageBox.Show(_device, "Keine Rechnung ausgewählt!");
                return;
            }

            _isInAction = true;
            try
            {
                OrdermanFilePCOM.WriteOrdermanFile("DRUCK", _uebergabe, _ws);
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("btnDruck_Click", ex.Message, "frmDboxRechnung"));
            }
            this.Hide();
        }

        private void btnBack_Click(object sender, EventArgs e)
        {
            if (_isInAction) return; //doppeltes Klicken verhindern
            _isInAction = true;
            try
            {
                OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(new LogFileArgs("btnBack_Click", ex.Message, "frmDboxRechnung"));
            }
            this.Hide();
        }

        protected override string GetResourceFormName()
        {
            return "frmDboxRechnung";
        }
    }
}
