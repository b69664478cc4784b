/*
 * Lets the user pick one row from a list filled with the record set stored under XLISTBDX in
 * clsVariablen.hashRecordsBD, and reports the result for the workstation. On each showing,
 * frmDboxBdDisp_Shown resets the selection and RefreshList rebuilds the rows; tapping a cell
 * button highlights that row and remembers its tag. A postback writes OK with the remembered tag,
 * or C when nothing was picked, while the cancel button always writes C; each then hides the form.
 * _isInAction lets only the first of these writes happen per showing.
 */
using System;
using System.Collections.Generic;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Data;
using ORDERMAN.OmanDRV.Hermes.Forms;


namespace KassePelrivexOrdermanSol.HermesForms
{
    class frmDboxBdDisp : ORDERMAN.OmanDRV.Hermes.Forms.Form
    {
        #region Fields

        private string _ws = null;
        private List<string> _list = null;
        private OrdermanDaten _omdaten = null;
        private ORDERMAN.OmanDRV.Hermes.Forms.Label lblGa;
        private ORDERMAN.OmanDRV.Hermes.Forms.List lstBD;
        private ORDERMAN.OmanDRV.Hermes.Forms.Button btnBDCancel;
        private ORDERMAN.OmanDRV.Hermes.Forms.Button btnBDOk;
        private bool _isInAction = false;
        /// <summary>
        /// Group index of the highlighted row, -1 when none; used to restore that row's template
        /// when another is tapped.
        /// </summary>
        private int _oldIndex=-1;
        /// <summary>
        /// Tag of the chosen row followed by a bar; empty means nothing chosen yet.
        /// </summary>
        private string _uebergabe = string.Empty;
        /// <summary>
        /// Key of the record set looked up in clsVariablen.hashRecordsBD.
        /// </summary>
        private string listname = "XLISTBDX";
        #endregion
        public frmDboxBdDisp(IHermesDevice device, string ws,OrdermanDaten omdaten)
            : base(device)
        {
            _ws = ws;
            _omdaten = omdaten;
            // Attached once per instance here, so showing the form again adds no duplicate
            // handlers.
            btnBDCancel.Click += new System.EventHandler(btnBDCancel_Click);
            PostbackComplete += new System.EventHandler(frmDboxBdDisp_PostbackComplete);
            this.lstBD.CellButtonClick += new System.EventHandler<ORDERMAN.OmanDRV.Hermes.Forms.ListCellButtonClickEventArgs>(lstBD_CellButtonClick);
            Shown += new System.EventHandler(frmDboxBdDisp_Shown);

        }

        void frmDboxBdDisp_Shown(object sender, EventArgs e)
        {
            _isInAction = false;
            _uebergabe = string.Empty;
            _oldIndex = -1;
            // _list takes BDList, but the rows shown come from the record set in RefreshList.
            _list = _omdaten.BDList;
            RefreshList();
        }

        void lstBD_CellButtonClick(object sender, ListCellButtonClickEventArgs e)
        {
            try
            {
                if (e.Item != null)
                {
                    // Only one row stays highlighted: the previous one returns to Default before
                    // the tapped one gets ArtikelA.
                    if (_oldIndex != -1)
                    {
                        lstBD.Group[_oldIndex].TemplateName = "Default";
                    }
                    e.Item.TemplateName = "ArtikelA";
                    // If Tag is null the exception is only logged, and _uebergabe keeps the
                    // earlier choice.
                    _uebergabe = e.Item.Tag.ToString() + "|";
                    _oldIndex = lstBD.Group.IndexOf(e.Item);
                }
            }
            catch (Exception ex)
            {
                clsVariablen._logger.ErrorException("CellButtonClick-BdDisp",ex);
            }

        }

        void frmDboxBdDisp_PostbackComplete(object sender, EventArgs e)
        {
            if (_isInAction) return;
            _isInAction = true;            

            // Nothing chosen counts as cancel and writes C, like the cancel button.
            if (string.IsNullOrEmpty(_uebergabe))
            {
                OrdermanFilePCOM.WriteOrdermanFile("C",_ws);
            }
            else OrdermanFilePCOM.WriteOrdermanFile("OK",_uebergabe,_ws);
            Hide();
        }

        void btnBDCancel_Click(object sender, EventArgs e)
        {
            if (_isInAction) return;
            _isInAction = true;

            OrdermanFilePCOM.WriteOrdermanFile("C",_ws);
            Hide();
        }
        protected override void OnLoad()
        {
            
        }

        #region OwnMethods

        private void RefreshList()
        {
            try
            {
                // Cleared first so no old rows remain when the stored set is missing or empty.
                lstBD.Group.Clear();
                if (clsVariablen.hashRecordsBD.Contains(listname))
                {
                    var rs = ((RecordSet)clsVariablen.hashRecordsBD[listname]);
                    // An empty record set leaves the list empty and the form open.
                    if (rs.Count > 0)
                    {
                        lstBD.Group.Append(rs);
                    }
                }
                else
                {
                    // Without a stored record set the dialog cancels at once.
                    OrdermanFilePCOM.WriteOrdermanFile("C" ,_ws);
                    Hide();
                }
            }
            catch (Exception ex)
            {
                clsVariablen._logger.ErrorException("RefreshList-BdDisp", ex);
                WriteLog.WriteLogFile("RefreshList-Bddisp: " + ex.Message);
                // Any failure cancels too, after logging to both logs.
                OrdermanFilePCOM.WriteOrdermanFile("C",_ws);
                Hide();
            }
        }
       

        #endregion
        
        protected override string GetResourceFormName()
        {
            return "frmDboxBdDisp";
        }
    }
}
