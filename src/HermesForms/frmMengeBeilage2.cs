/*
 * Checks an entered side-item quantity the same way as frmMengeBeilage but writes nothing to the
 * till on success. A showing parses OrdermanDaten.Daten into sign, quantity, article text and
 * amount and keeps the signed quantity as the bound. The caller supplies context through the
 * constructor or SetOmDaten, which also creates the BeilageItems list. The caller reads state
 * through the public properties, and AddListItem and RemoveListItem edit that list. Cancel only
 * hides; "C" is written only when the showing fails to parse or the postback throws.
 */
using System;
using System.Collections.Generic;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;

namespace KassePelrivexOrdermanSol.HermesForms
{
    internal class frmMengeBeilage2 : PopupForm
    {
        private bool _isInAction = false;
        public string _uebergabe;
        private string _ws;
        private IHermesDevice _device;
        public OrdermanDaten _omdaten = null;
        /// <summary>
        /// Created by SetOmDaten or supplied through BeilageItems. AddListItem and RemoveListItem
        /// need one of them to have run first.
        /// </summary>
        private List<ListItem> _beilageItems;
        private int vglMenge = 0;
        private ListItem _listItem = null;
        private int _mengeBeilage = 0;
        /// <summary>
        /// Cleared here after an accepted entry. Setting it to true is left to the IsShown
        /// property.
        /// </summary>
        private bool _isShown = false;

        private Button btnCancel;
        private Button btnOK;
        private Keyboard Keyboard653;
        private Textbox txtMenge;
        private Label lblText2;
        private Label lblText;
        private Label lblVorhMenge;
        private Label lblArtikel;
        private Label lblPreis;

        public ListItem ListItem { get { return _listItem; }  set{ _listItem = value; } }
        public int MengeBeilage { get { return _mengeBeilage; } set { _mengeBeilage = value; } }
        public bool IsShown { get { return _isShown; } set { _isShown = value; } }
        public List<ListItem> BeilageItems { get { return _beilageItems; } set { _beilageItems = value; } }

        public frmMengeBeilage2(IHermesDevice device, string ws, OrdermanDaten omdaten, ListItem listitem)
            : base(device)
        {
            this._device = device;
            this._ws = ws;
            this._omdaten = omdaten;
            this._listItem = listitem;
        }

        protected override void OnLoad()
        {
            PostbackComplete += FrmMengeBeilage2_PostbackComplete;
            Shown += FrmMengeBeilage2_Shown;
            btnCancel.Click += BtnCancel_Click;
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            if (_isInAction) return;
            _isInAction = true;

            // Cancel writes nothing to the till; it only hides the form.
            Hide();
        }

        private void FrmMengeBeilage2_Shown(object sender, EventArgs e)
        {
            try
            {
                _isInAction = false;
                string[] Daten = clsHelpFunc.SplittData(_omdaten.Daten);
                string Vorzeichen = Daten[0];
                // A malformed quantity field throws into the catch, which cancels at the till.
                int menge = Int32.Parse(Daten[1]);

                if (Vorzeichen == "-") menge *= -1;
                vglMenge = menge;

                this.lblVorhMenge.Text = menge.ToString();
                this.lblArtikel.Text = Daten[2].ToString();
                this.lblPreis.Text = clsHelpFunc.GetStringFromBetrag(Daten[3]);
                this.txtMenge.Text = "0";

                txtMenge.SetFocus();

            }
            catch (Exception)
            {
                OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
                Hide();
            }
        }

        private void SetFocus()
        {
            _isInAction = false;
            this.txtMenge.Text = "0";
            txtMenge.SetFocus();
        }

        public void AddListItem(ListItem item)
        {
            _beilageItems.Add(item);
        }

        public void RemoveListItem(ListItem item)
        {
            _beilageItems.Remove(item);
        }

        public void SetOmDaten(OrdermanDaten daten, ListItem item)
        {
            // An existing list is kept, so items added earlier survive a change of data.
            if (_beilageItems == null) _beilageItems = new List<ListItem>();
            _omdaten = daten;
            _listItem = item;
        }

        private void FrmMengeBeilage2_PostbackComplete(object sender, EventArgs e)
        {
            try
            {
                if (_isInAction) return;
                _isInAction = true;

                int menge = 0;
                if (Int32.TryParse(txtMenge.Text, out menge))
                {

                    // The same 9999 ceiling as in frmMengeBeilage. The bound check has no
                    // Math.Abs: with vglMenge 4, "5" is refused, but "-5" passes and is refused by
                    // the minus test below.
                    if (vglMenge > 9999)
                    {
                        SetFocus();
                        return;
                    }

                    else if (menge > vglMenge)
                    {
                        SetFocus();
                        return;
                    }

                    // Any entry containing a minus sign is refused and the field is reset.
                    if (txtMenge.Text.Contains("-"))
                    {
                        SetFocus();
                    }

                    else
                    {
                        if (menge == 0)
                        {
                            SetFocus();
                        }
                        else
                        {
                            // Nothing is sent; on success the popup only hides and marks itself
                            // as not shown.
                            Hide();
                            _isShown = false;
                        }
                    }
                }
                else
                    SetFocus();

            }
            catch (Exception)
            {
                // An exception during the check ends as a cancel to the till.
                OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
                Hide();
            }
        }

        protected override string GetResourceFormName()
        {
            return "frmMengeBeilage2";
        }

    }
}
