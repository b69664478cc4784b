/*
 * Lists internal accounts on a full-screen form and sends the chosen account number to the till.
 * Each entry of the list is split by clsHelpFunc.SplittData into a number and a name. OnShown
 * rebuilds the rows on every showing, so a cached instance picks up new entries set through Liste.
 * A row tap stores its first cell in _uebergabe and highlights the row. OK writes that value, Back
 * writes "C", and both hide the form.
 */
using System;
using System.Collections.Generic;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;

namespace KassePelrivexOrdermanSol.HermesForms
{
    internal class frmKiDisp : Form
    {
        private string _ws;
        private List<string> _list;
        private bool _kidisp = false;
        private List<ListItem> _redispList;
        private string _uebergabe;
        private IHermesDevice _device;
        private OrdermanDaten _omdaten;
        private bool _isInAction = false;
        /// <summary>
        /// Index of the highlighted row, or -1 when no row is highlighted. Liste resets it because
        /// the rows are rebuilt.
        /// </summary>
        private int _oldIndex = -1;

        private List lstRedisp;
        private Button btnBack;
        private Label lblRedisp;
        private Button btnOK;

        public frmKiDisp(IHermesDevice device, string ws, List<string> list, OrdermanDaten omdaten)
            : base(device)
        {
            _ws = ws;
            _list = list;
            _device = device;
            _omdaten = omdaten;

            this.lblRedisp.Text = "Interne Konten";
        }

        /// <summary>
        /// The accounts of a later SHOW-KIDISP for the cached form; OnShown draws them.
        /// </summary>
        public List<string> Liste
        {
            set
            {
                _list = value;
                _oldIndex = -1;
            }
        }

        protected override void OnLoad()
        {
            this._isInAction = false;

            btnBack.Click += btnBack_Click;
            btnOK.Click += btnOK_Click;

            lstRedisp.CellButtonClick += lstRedisp_CellButtonClick;
        }

        protected override void OnShown()
        {
            _isInAction = false;
            // No account is selected on a new showing, also when the list is empty.
            _uebergabe = String.Empty;

            this.lstRedisp.Group.Clear();
            _redispList = new List<ListItem>();
            foreach (var s in _list)
            {
                var item = new ListItem(this.lstRedisp.Group.Definition);
                // Each entry needs at least two fields, or Daten[1] throws. Nothing in OnShown
                // catches that.
                string[] Daten = clsHelpFunc.SplittData(s);
                item.Cells[0].Value = Daten[0].Trim();
                item.Cells[1].Value = Daten[1].Trim();
                // The third cell is always left empty.
                item.Cells[2].Value = string.Empty;
                this.lstRedisp.Group.Add(item);

                _redispList.Add(item);
            }

            if (lstRedisp.Group.Count > 0)
            {
                // The selection is cleared each showing, so OK needs a fresh tap.
                _uebergabe = String.Empty;
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Without a selected account OK only shows a hint and writes nothing. The guard stops
            // a second write by a repeated tap before the form hides.
            if (_isInAction) return;
            if (!String.IsNullOrEmpty(_uebergabe))
            {
                _isInAction = true;
                // The account number alone is the whole record, with no "OK" prefix and no
                // trailing "|".
                OrdermanFilePCOM.WriteOrdermanFile(_uebergabe, _ws);
                Hide();
            }
            else
            {
                MessageBox.Show(_device, "Bitte ein Internes Konto auswählen oder abbrechen!");
            }
        }

        private void lstRedisp_CellButtonClick(object sender, ListCellButtonClickEventArgs e)
        {
            try
            {
                if (e.Item != null)
                {
                    _uebergabe = e.Item.Cells[0].Value.ToString();
                }

                // The earlier row goes back to Default and the tapped row gets DefKI. A failure
                // here is only logged, so the form stays open.
                if (_oldIndex != -1)
                {
                    lstRedisp.Group[_oldIndex].TemplateName = "Default";
                }

                e.Item.TemplateName = "DefKI";
                _oldIndex = lstRedisp.Group.IndexOf(e.Item);

            }
            catch (Exception exception)
            {
                clsVariablen._logger.ErrorException("lstRedisp_CellButtonClick", exception);
            }
        }

        private void btnBack_Click(object sender, EventArgs e)
        {
            if (_isInAction) return;
            // Back shares _isInAction with OK, so only one of the two writes in each showing.
            _isInAction = true;

            OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
            Hide();
        }

        protected override string GetResourceFormName()
        {
            return "frmKiDisp";
        }

    }
}
