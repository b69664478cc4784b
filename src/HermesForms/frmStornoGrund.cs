/*
 * Shows records from a shared cache in a list, lets the user highlight one row, and on OK writes
 * that row's first-cell value to an Orderman file for the workstation `_ws`, then hides. OnLoad
 * wires the OK and cell-button handlers. OnShown runs each time the popup appears: it resets the
 * selection state and reloads the list from `clsVariablen.hashRecordsSG` under the key in
 * `listname`. If that key is absent, it writes a fixed answer and hides without waiting for input.
 */
#region Using Directives
using System;
using System.Collections.Generic;

using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Data;
using ORDERMAN.OmanDRV.Hermes.Forms;


#endregion

namespace KassePelrivexOrdermanSol.HermesForms
{
    class frmStornoGrund : PopupForm
    {
        #region Local Variables

        private string _ws;
        private List<String>  _list;
        private bool _kidisp;

        private bool _isInAction = false;
        /// <summary>
        /// Index of the currently highlighted row, or -1 when none is highlighted; OnShown resets
        /// it to -1.
        /// </summary>
        private int _oldIndex = -1;

        private List<ListItem> _redispList;
        private String listname = "XLISTSGX";
        /// <summary>
        /// Selection result: the chosen row's first cell plus "|". It is null until a row is
        /// tapped, and OK refuses to finish while it is null or empty.
        /// </summary>
        private String _uebergabe;

        private IHermesDevice _device;

        private OrdermanDaten _omdaten;

        #endregion

        #region Controls

        private List lstRedisp;
        private Label Label635;
        private Button btnOK;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new frmStornoGrund object.
        /// </summary>
        /// <param name="device">Hermes device object.</param>
        public frmStornoGrund(IHermesDevice device, string ws, List<String> list,OrdermanDaten omdaten)
            : base(device)
        {
            _ws = ws;
            _list = list;
            _device = device;
            _omdaten = omdaten;
            
        }

        #endregion


        #region Event Handlers

        /// <summary>
        /// The event handler for the OnLoad event.
        /// </summary>
        protected override void OnLoad()
        {
            _isInAction = false;
            btnOK.Click += new EventHandler(btnOK_Click);
            // The event handler for the CellButtonClick event.
            lstRedisp.CellButtonClick += new EventHandler<ListCellButtonClickEventArgs>(lstRedisp_CellButtonClick);
        }


        private void btnOK_Click(object sender, EventArgs e)
        {
            // Without a selection, OK shows a message and keeps the popup open.
            if (!string.IsNullOrEmpty(this._uebergabe))
            {
                OrdermanFilePCOM.WriteOrdermanFile("OK", _uebergabe, _ws);
                this.Hide();
            }
            else
            {
                MessageBox.Show(this._device, "Bitte ein Internes Konto auswählen oder abbrechen!");
            }
        }

        /// <summary>
        /// The event handler for the CellButtonClick event.
        /// </summary>
        private void lstRedisp_CellButtonClick(object sender, ListCellButtonClickEventArgs e)
        {
            try
            {
                if (e.Item != null)
                {
                    // For example, a first cell of "12" yields "12|".
                    this._uebergabe = e.Item.Cells[0].Value.ToString()
                        + "|";
                }
                // Restores the previously highlighted row to the "Default" template before the new
                // row gets "ArtikelA2", so only one row at a time looks selected.
                if (_oldIndex != -1)
                {
                    lstRedisp.Group[_oldIndex].TemplateName = "Default";
                }
                e.Item.TemplateName = "ArtikelA2";
                _oldIndex = lstRedisp.Group.IndexOf(e.Item);

            }

            catch (System.Exception exception)
            {
                clsVariablen._logger.ErrorException("lstRedisp_CellButtonClick", exception);
            }

        }


        /// <summary>
        /// The event handler for the OnShown event.
        /// </summary>
        protected override void OnShown()
        {
            _isInAction = false;
            _uebergabe = null;
            _oldIndex = -1;
            lstRedisp.Group.Clear();
            this._redispList = new List<ListItem>();
            lstRedisp.Group.Clear();
            // The cache key decides the path: present loads the rows, absent answers immediately.
            if (clsVariablen.hashRecordsSG.Contains(listname))
            {
                RecordSet set1 = (RecordSet)clsVariablen.hashRecordsSG[listname];
                // An empty record set leaves the list empty but keeps the popup open.
                if (set1.Count > 0)
                {
                    this.lstRedisp.Group.Append(set1);
                }
            }
            else
            {
                // Hides straight away, so the user gets no chance to choose.
                OrdermanFilePCOM.WriteOrdermanFile("OK", "Kein Stornogrund vorhanden", _ws);
                this.Hide();
            }
        }

        #endregion

        #region Override Methods

        protected override string GetResourceFormName()
        {
            return "frmStornoGrund";
        }

        #endregion

    }
}
