/*
 * Shows the articles from OrdermanDaten.OmListBS in a popup list, lets the user tap one, and on
 * confirm writes one BONIERUNG record for that article to the till through OrdermanFilePCOM. The
 * constructor stores the context and sets whether btnGangvorher is visible. OnLoad wires the
 * handlers and fills the list. A tap stores the article number in arnr and moves the highlight.
 * The two confirm buttons differ only in the last field they write, "1" or "0". Cancel restarts
 * the minute timer of the bonieren form and closes without writing, and closing clears
 * IsBonsortierungFormLoaded.
 */
using System;
using System.Collections.Generic;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;

namespace KassePelrivexOrdermanSol.HermesForms
{
    internal class frmGang2 : PopupForm
    {
        private string _ws = String.Empty;
        private OrdermanDaten _omdaten;
        /// <summary>
        /// Index in lstGang.Group of the highlighted row, or -1 when no row is highlighted. The
        /// next tap uses it to reset that row's template.
        /// </summary>
        private int _oldIndex = -1;
        private frmBonieren _dboxbonieren;
        /// <summary>
        /// Set by the first confirm tap, so a repeated tap cannot write a second record before
        /// Destroy takes effect.
        /// </summary>
        private bool _isInAction = false;
        /// <summary>
        /// Article number of the last tapped row. Both confirm buttons do nothing while it is
        /// empty.
        /// </summary>
        private string arnr = String.Empty;
        private string _tiposhauptartikel = "00000";
        private string _tipos1 = "00000";

        private Panel Panel576;
        private List lstGang;
        private Button btnGangOk;
        private Button btnCancel;
        private Button btnGangvorher;
        private Label lblGa;
        
        public frmGang2(IHermesDevice device, string ws, OrdermanDaten omdaten, bool gangvorher, 
                        string tiposHauptartikel, frmBonieren dboxbonieren, string tipos1) : base(device) 
        {
            WriteLog.WriteLogOrderman("PC->OM:  SHOW-DBOXGANG", ws);

            _omdaten = omdaten;
            _ws = ws;
            _dboxbonieren = dboxbonieren;
            _tipos1 = tipos1;

            if (gangvorher) btnGangvorher.Visible = true;
            else btnGangvorher.Visible = false;

            _tiposhauptartikel = tiposHauptartikel;
        }

        protected override void OnLoad()
        {
            _isInAction = false;

            btnCancel.Click += btnCancel_Click;
            btnGangOk.Click += btnGangOk_Click;
            btnGangvorher.Click += btnGangvorher_Click;
            lstGang.CellButtonClick += lstGang_CellButtonClick;

            RefreshListBonsort();
        }

        private void lstGang_CellButtonClick(object sender, ListCellButtonClickEventArgs e)
        {
            if (e.Item != null)
            {
                // The Tag holds the OrdermanBonsortierungArtikel set in RefreshListBonsort. With
                // any other Tag, arnr keeps its earlier value, but the row is still highlighted.
                if (e.Item.Tag is OrdermanBonsortierungArtikel)
                {
                    arnr = (e.Item.Tag as OrdermanBonsortierungArtikel).Bsarnr;
                }

                try
                {
                    // Only one row stays highlighted: the earlier row goes back to the Default
                    // template before the tapped row gets ArtikelA2.
                    if (_oldIndex != -1)
                    {
                        lstGang.Group[_oldIndex].TemplateName = "Default";
                    }

                    e.Item.TemplateName = "ArtikelA2";
                    _oldIndex = lstGang.Group.IndexOf(e.Item);
                }
                catch (Exception exception)
                {
                    WriteLog.WriteLogFile("lstGang_CellButtonClick" + exception.Message);
                    // A failure while moving the highlight closes the popup without writing a
                    // record.
                    Destroy();
                }
            }
        }

        protected override void OnDestroying()
        {
            _omdaten.IsBonsortierungFormLoaded = false;
        }

        private void btnGangvorher_Click(object sender, EventArgs e)
        {
            // Without a tapped article the tap is ignored and the popup stays open.
            if (arnr != String.Empty)
            {
                if (_isInAction) return;
                _isInAction = true;
                // Example: tipos1 "A", arnr "123" and tiposHauptartikel "B" give the record
                // "A|+|0001|123|B|    |1".
                WriteBonierungToFile(_tipos1, "+", 1, arnr, _tiposhauptartikel, "    ", "1");
                Destroy();
            }
        }

        private void btnGangOk_Click(object sender, EventArgs e)
        {
            if (arnr != String.Empty)
            {
                if (_isInAction) return;
                _isInAction = true;
                // Writes the same record as btnGangvorher_Click, except that the last field is
                // "0".
                WriteBonierungToFile(_tipos1, "+", 1, arnr, _tiposhauptartikel, "    ", "0");
                Destroy();
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // The caller's form may be null. When it is given, its minute timer is restarted,
            // because no record was written.
            if (_dboxbonieren != null)
            {
                _dboxbonieren.StartMinutenTimer();
            }

            Destroy();
        }

        private void WriteBonierungToFile(string tipos1, string vorzeichen, int menge, string arnr, string tiposhaupt, string sparte, string einfg)
        {
            // Fields are joined with "|". The quantity is padded to four digits, so 1 becomes
            // "0001", and a value above 9999 keeps all of its digits.
            var data = tipos1 + "|" + vorzeichen + "|" + String.Format("{0:d4}", menge) + "|" + arnr + "|" + tiposhaupt + "|"
                         + sparte + "|" + einfg;

            OrdermanFilePCOM.WriteOrdermanFile("BONIERUNG", data, _ws);
        }

        private void RefreshListBonsort()
        {
            try
            {
                // Clearing first keeps a reload from duplicating rows. Only the Value of each
                // OmListBS entry is used.
                lstGang.Group.Clear();
                foreach (var listBsArtforBons in _omdaten.OmListBS)
                {
                    var item = new ListItem(this.lstGang.Group.Definition);

                    item.Tag = listBsArtforBons.Value;
                    item.Cells[0].Value = listBsArtforBons.Value.Bsarbez;

                    this.lstGang.Group.Add(item);

                    WriteLog.WriteLogOrderman("PC->OM:  " + listBsArtforBons.Value.Bsarbez, _ws);
                }

            }
            catch (Exception e)
            {
                WriteLog.WriteLogFile("RefreshListBonsort: " + e.Message);
                // A failure while filling closes the popup; some rows may already have been added.
                Destroy();
            }
        }

        protected override string GetResourceFormName()
        {
            return "frmGang2";
        }

    }
}
