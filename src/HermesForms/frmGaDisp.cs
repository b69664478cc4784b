/*
 * Lists either rows of a prepared RecordSet or the Bonsortierung entries, depending on the
 * constructor used, and reports the choice for workstation _ws through
 * OrdermanFilePCOM.WriteOrdermanFile. In the default mode, OnShown picks a RecordSet from
 * clsVariablen.hashRecordsGa by the code in Daten2. A tap there highlights one item and stores its
 * Tag, and OK writes that key, joined with the clsVariablen.hashGasteTischDetail value when there
 * is one. Cancel and the errors caught in this mode write "CANCELGA" and destroy the form. In
 * Bonsortierung mode the constructor fills the list from OmListBS, and a tap writes "UPDATETI"
 * with the item's formatted text.
 */
using System;
using System.Collections.Generic;
using ORDERMAN.OmanDRV.Hermes.Data;
using ORDERMAN.OmanDRV.Hermes.Forms;
using ORDERMAN.OmanDRV.Hermes.Media;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Audio;

namespace KassePelrivexOrdermanSol.HermesForms
{
    class frmGaDisp : Form
    {
        private OrdermanDaten _omdaten;

        #region DesignerFelder

        private Label lblGa;
        private List lstGa;
        private Button btnOK;
        private Button btnCancel;

        #endregion

        private string gakurz = string.Empty;
        /// <summary>
        /// listname is the RecordSet key that RefreshList looks up; OnShown sets it from one of the
        /// four fixed names below, and listnamea equals its initial value.
        /// </summary>
        private string listname = "XLISTGAX";
        private string listnames = "XLISTGAS";
        private string listnamea = "XLISTGAX";
        private string listnameK = "XLISTGA_K";
        private string listnameS = "XLISTGA_S";

        private string _ws = string.Empty;
        private int _oldIndex = -1;
        private bool _isInAction = false;
        private string _flag = string.Empty;
        bool isBonsortierung = false;
        /// <summary>
        /// Public, so a caller can preset it; each tap in Bonsortierung mode appends the tapped
        /// item's formatted text and sends the whole string.
        /// </summary>
        public string _uebergabebonsort = string.Empty;

        public frmGaDisp(IHermesDevice device, string ws, OrdermanDaten omdaten)
            : base(device)
        {
            _ws = ws;
            _omdaten = omdaten;
            _flag = omdaten.Daten2;
            isBonsortierung = false;
        }

        public frmGaDisp(IHermesDevice device, string ws, OrdermanDaten omdaten,bool bonsort)
            : base(device)
        {
            _ws = ws;
            _omdaten = omdaten;
            _flag = omdaten.Daten2;
            isBonsortierung = bonsort;
            // Controls are set up in this constructor; OnShown skips the list refresh in this
            // mode, so the list built here stays.
            btnOK.Visible = false;
            btnCancel.Visible = true;
            lblGa.Text = "Bonsortierung";
            RefreshListBonsort();
        }

        protected override void OnLoad()
        {
            try
            {
                this.lstGa.CellButtonClick += new EventHandler<ListCellButtonClickEventArgs>(lstGa_CellButtonClick);
                btnCancel.Click += new EventHandler(btnCancel_Click);
                btnOK.Click += new EventHandler(btnOK_Click);
                _isInAction = false;
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile("OnLoad: " + ex.Message);
                OrdermanFilePCOM.WriteOrdermanFile("CANCELGA", _ws);
                this.Destroy();
            }
        }

        private void lstGa_CellButtonClick(object sender, ListCellButtonClickEventArgs e)
        {
            if (isBonsortierung)
            {
                if (_isInAction)
                    return;
                // The item's Tag is the OrdermanBonsortierungArtikel stored by RefreshListBonsort.
                OrdermanBonsortierungArtikel bonart = e.Item.Tag as OrdermanBonsortierungArtikel;
                _uebergabebonsort += bonart.Bonsortierungformated();
                OrdermanFilePCOM.WriteOrdermanFile("UPDATETI", _uebergabebonsort, _ws);
                this.Destroy();
            }
            else
            {
                
                try
                {
                    if (e.Item != null)
                    {
                        gakurz = e.Item.Tag.ToString();
                        // Only one item is highlighted at a time: the previously tapped item goes
                        // back to "Default", the new one gets "Kartei2", and its index is kept for
                        // the next tap.
                        if (_oldIndex != -1)
                        {
                            this.lstGa.Group[_oldIndex].TemplateName = "Default";
                        }
                        e.Item.TemplateName = "Kartei2";
                        _oldIndex = this.lstGa.Group.IndexOf(e.Item);
                    }
                }
                catch (Exception ex)
                {
                    WriteLog.WriteLogFile("lstGA_CellButtonClick" + ex.Message);
                    clsVariablen._logger.ErrorException("lstGA_CellButtonClick", ex);
                    OrdermanFilePCOM.WriteOrdermanFile("CANCELGA", _ws);
                    this.Destroy();
                    return;
                }
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Without a tapped guest OK does nothing.
            if (_isInAction || String.IsNullOrEmpty(gakurz))
                return;
            _isInAction = true;
            try
            {
                if (clsVariablen.hashGasteTischDetail.Contains(gakurz))
                {
                    // Example: key "M12" with detail "15" writes "M12     |15" (the key padded to
                    // eight) and sets Tischnummer to 15; a detail that is not a whole number sets
                    // it to 0.
                    string value1 = gakurz.PadRight(8) + "|" + clsVariablen.hashGasteTischDetail[gakurz].ToString();
                    string value2 = clsVariablen.hashGasteTischDetail[gakurz].ToString();
                    Int64 val = 0;
                    if (Int64.TryParse(value2, out val))
                    {
                        _omdaten.Tischnummer = val;
                    }
                    else
                        _omdaten.Tischnummer = 0;
                    
                    OrdermanFilePCOM.WriteOrdermanFile(value1, _ws);
                }
                else
                {
                    // A key with no detail entry is written on its own, padded to eight
                    // characters.
                    OrdermanFilePCOM.WriteOrdermanFile(gakurz.PadRight(8), _ws);
                }
                this.Destroy();
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile("btnOK_Click" + ex.Message);
                clsVariablen._logger.ErrorException("btnOK_Click", ex);
                OrdermanFilePCOM.WriteOrdermanFile("CANCELGA", _ws);
                this.Destroy();
                return;
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // In Bonsortierung mode Cancel only closes the form and writes nothing.
            if (!isBonsortierung)
            {
                if (_isInAction)
                    return;
                _isInAction = true;
                OrdermanFilePCOM.WriteOrdermanFile("CANCELGA", _ws);
            }
            this.Destroy();
        }

        protected override void OnShown()
        {
            if (isBonsortierung)
            {
            }
            else
            {
                try
                {
                    _isInAction = false;
                    _oldIndex = -1;
                    _flag = _omdaten.Daten2.Trim();
                    // Example: Daten2 " K " trims to "K" and selects XLISTGA_K; any code other
                    // than "1", "K" or "S" falls back to XLISTGAX.
                    switch (_omdaten.Daten2.Trim())
                    {
                        case "1":
                            listname = listnames;
                            break;
                        case "K":
                            listname = listnameK;
                            break;
                        case "S":
                            listname = listnameS;
                            break;
                        default:
                            listname = listnamea;
                            break;
                    }
                    RefreshList();
                }
                catch (Exception ex)
                {
                    WriteLog.WriteLogFile("OnShow: " + ex.Message);
                    OrdermanFilePCOM.WriteOrdermanFile("CANCELGA", _ws);
                    this.Destroy();
                    return;
                }
            }
            base.OnShown();
        }

        protected override void OnDestroying()
        {
            // Runs whenever the form is being destroyed, in either mode.
            _omdaten.IsBonsortierungFormLoaded = false;
        }

        private void RefreshList()
        {
            try
            {
                this.lstGa.Group.Clear();
                // If hashRecordsGa has no RecordSet under listname, the dialog ends with
                // "CANCELGA"; an empty RecordSet leaves the list empty and the form open.
                if (clsVariablen.hashRecordsGa.Contains(listname))
                {
                    RecordSet gaRecordset = ((RecordSet)clsVariablen.hashRecordsGa[listname]);
                    if (gaRecordset.Count > 0)
                    {
                        lstGa.Group.Append(gaRecordset);
                    }
                }
                else
                {
                    OrdermanFilePCOM.WriteOrdermanFile("CANCELGA", _ws);
                    this.Destroy();
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile("RefreshList: " + ex.Message);
                clsVariablen._logger.ErrorException("frmZimmer_PostbackComplete", ex);
                OrdermanFilePCOM.WriteOrdermanFile("CANCELGA", _ws);
                this.Destroy();
            }
        }

        private void RefreshListBonsort()
        {
            try
            {
                this.lstGa.Group.Clear();
                // Each entry becomes one list item in OmListBS enumeration order, with the article
                // object in Tag for the tap handler and its ToString text in the first cell.
                foreach (KeyValuePair<int,OrdermanBonsortierungArtikel> bonsort in _omdaten.OmListBS)
                {
                    ORDERMAN.OmanDRV.Hermes.Forms.ListItem li = new ORDERMAN.OmanDRV.Hermes.Forms.ListItem(this.lstGa.Group.Definition);
                    li.Tag = bonsort.Value;
                    li.Cells[0].Value = bonsort.Value.ToString();
                    this.lstGa.Group.Add(li);
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile("RefreshListBonsort: " + ex.Message);
                // Unlike the errors in the default mode, a failure here logs and closes the form
                // without writing "CANCELGA".
                this.Destroy();
            }
        }

        protected override string GetResourceFormName()
        {
            return "frmGaDisp";
        }
    }
}
