/*
 * Shows a list of receipts for redisplay and sends the user's choices back as command messages
 * through OrdermanFilePCOM.WriteOrdermanFile, each tagged with the workstation string _ws. The
 * caller fills the list through RefreshRedisp, which highlights the last row and stores its
 * two-digit position in _uebergabe; tapping a row replaces that selection. The function keys send
 * a DRUCK message with the selection plus a key code, OK sends AENDERN and hides the form, Back
 * sends C, and the paging keys send BILDAB or BILDAUF. _isInAction blocks further key presses
 * after a command until OnLoad or RefreshRedisp clears it.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text.RegularExpressions;

using ORDERMAN.OmanDRV.Hermes.Forms;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Data;
using ORDERMAN.OmanDRV.Hermes.DeviceService;
using ORDERMAN.OmanDRV.Hermes.Ordercard;
using ORDERMAN.OmanDRV.Hermes.Pos;
using ORDERMAN.OmanDRV.Hermes.TransponderReader;
using ORDERMAN.OmanDRV.Hermes.TransponderReader.Status;

namespace KassePelrivexOrdermanSol.HermesForms
{
    class frmReDisp : Form
    {
        private string _ws;
        private List<string> _list;
        /// <summary>
        /// Rows in the order they were added; a tapped or preselected row is turned into its
        /// 1-based position by searching this list.
        /// </summary>
        private List<ListItem> _redispList;
        private bool _isInAction = false;
        /// <summary>
        /// Two-digit 1-based position of the selected row, e.g. "03"; empty when no row is
        /// selected, which blocks the OK and function keys.
        /// </summary>
        private string _uebergabe;
        private IHermesDevice _device;
        private OrdermanDaten _omdaten;
        /// <summary>
        /// Group index of the highlighted row so its template can be reset when another row is
        /// tapped; -1 until RefreshRedisp adds a row.
        /// </summary>
        private int _oldIndex = -1;
        /// <summary>
        /// Set true in OnShown and false when OK or Back hides the form.
        /// </summary>
        public bool isShown = false;

        private List lstRedisp;
        private Button btnBack;
        private Label lblRedisp;
        private Button btnOK;
        private Button btnF1;
        private Label Label388;
        private Button btnF2;
        private Button btnF3;
        private Button btnF4;
        private Button btnDown;
        private Button btnUp;

        
        /// <summary>
        /// Konstruktor für frmReDisp
        /// </summary>
        /// <param name="device"></param>
        /// <param name="ws"></param>
        /// <param name="list"></param>
        /// <param name="omdaten"></param>
        public frmReDisp(IHermesDevice device, string ws, List<string>list, OrdermanDaten omdaten)
            : base(device)
        {
            _ws = ws;
            _list = list;
            _device = device;
            _omdaten = omdaten;
        }
        protected override void OnShown()
        {
            // The second character of the first field of _omdaten.Daten decides whether OK is
            // offered, so that field needs at least two characters.
            string[] t = clsHelpFunc.SplittData(_omdaten.Daten);
            char[] p = t[0].ToCharArray();
            if (p[1] == '1')
                btnOK.Visible = true;
            else
                btnOK.Visible = false;
            
            isShown = true;
        }
        /// <summary>
        ///  Hier werden die Events der Widgets für frmReDisp verknüpft
        /// </summary>
        protected override void OnLoad()
        {
            _isInAction = false;
            btnBack.Click += new EventHandler(btnBack_Click);
            btnOK.Click += new EventHandler(btnOK_Click);
            btnUp.Click += new EventHandler(btnUp_Click);
            btnDown.Click += new EventHandler(btnDown_Click);
            btnF1.Click += new EventHandler(btnF1_Click);
            // F2 to F4 share the F1 handler, which tells the keys apart by the Tag set below.
            btnF2.Click += new EventHandler(btnF1_Click);
            btnF3.Click += new EventHandler(btnF1_Click);
            btnF4.Click += new EventHandler(btnF1_Click);
            btnF1.Tag = "F1";
            btnF2.Tag = "F2";
            btnF3.Tag = "F3";
            btnF4.Tag = "F4";
            btnF1.Visible = true;
            btnF2.Visible = true;
            btnF2.Visible = true;
            btnF3.Visible = true;
            // Tapping a cell button changes the selected receipt.
            lstRedisp.CellButtonClick+=new EventHandler<ListCellButtonClickEventArgs>(lstRedisp_CellButtonClick);
        }
        private void btnDown_Click(object sender, EventArgs e)
        {
            if (_isInAction) return; //doppeltes Klicken verhindern
            _isInAction = true;
            // The flag stays set, so later presses are ignored until RefreshRedisp or OnLoad
            // clears it.
            OrdermanFilePCOM.WriteOrdermanFile("BILDAB", _ws);
        }
        private void btnUp_Click(object sender, EventArgs e)
        {
            if (_isInAction) return; //doppeltes Klicken verhindern
            _isInAction = true;
            OrdermanFilePCOM.WriteOrdermanFile("BILDAUF", _ws);
        }
        /// <summary>
        /// Aktualisieren der Redispdaten im Window
        /// </summary>
        /// <param name="list"></param>
        public void RefreshRedisp(List<string> list)
        {
            // Clearing the flag makes the keys usable again once new list data arrives.
            _isInAction = false;
            _list = list;
            lstRedisp.Group.Clear();
            _redispList = new List<ListItem>();
            // With an empty list no receipt is selected.
            _uebergabe = string.Empty;
            // Each entry is split by SplittData: field 0 is the receipt number, field 1 an amount,
            // fields 2 and 3 a prefix and a second amount shown together.
            foreach (string t in _list)
            {
                ListItem l = new ListItem(lstRedisp.Group.Definition);
                String[] p = clsHelpFunc.SplittData(t);
                // int.Parse drops leading zeros, e.g. "007" shows as "7"; a non-numeric number
                // field throws.
                l.Cells[0].Value = int.Parse(p[0]).ToString();
                l.Cells[1].Value = clsHelpFunc.GetStringFromBetrag(p[1]);
                l.Cells[2].Value = p[2] + clsHelpFunc.GetStringFromBetrag(p[3]);
                lstRedisp.Group.Add(l);
                _redispList.Add(l);
            }
            if (lstRedisp.Group.Count > 0)
            {
                                
                ListItem l = lstRedisp.Group[lstRedisp.Group.Count - 1];
                _oldIndex = lstRedisp.Group.IndexOf(lstRedisp.Group[lstRedisp.Group.Count - 1]);
                // The last row is highlighted with the Def2 template as the default selection.
                lstRedisp.Group[lstRedisp.Group.Count - 1].TemplateName = "Def2";
                int i=1;
                foreach (ListItem li in _redispList)
                {
                   if (li.Cells[0].Value.ToString() == l.Cells[0].Value.ToString())
                   {
                       break;
                   }
                   i++;
                }
                // i is the 1-based position of the first row whose number matches the last row,
                // e.g. three rows numbered 5, 6, 7 give i = 3 and "03"; with duplicate numbers the
                // first match wins.
                _uebergabe = string.Format("{0:D2}", i);
            }
        }
        /// <summary>
        /// Redispfunktionen
        /// + Redisp mit Uebergabe des Bons
        /// + Redisp mit Ausdruck des Bons
        /// + Redisp mit Uebergabe und Ausdruck des Bons
        /// + Redisp mit Umbuchung auf anderen RT
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnF1_Click(object sender, EventArgs e)
        {
            if (_isInAction) return; //doppeltes Klicken verhindern
            if (sender is Button)
            {
                Button current = sender as Button;
                string code = string.Empty;
                switch (current.Tag.ToString())
                {
                    case "F1":
                        // The code follows the selection in the message only, e.g. "03" is sent
                        // as "03|1|"; the selection itself stays "03" for OK and the next key.
                        code = "|1|";
                        break;
                    case "F2":
                        code = "|2|";
                        break;
                    case "F3":
                        code = "|3|";
                        break;
                    case "F4":
                        code = "|4|";
                        break;

                }
                // With no receipt selected nothing is printed and the buttons stay usable.
                if (!String.IsNullOrEmpty(_uebergabe))
                {
                    _isInAction = true;
                    // The flag blocks further keys until the list is refreshed.
                    OrdermanFilePCOM.WriteOrdermanFile("DRUCK", _uebergabe + code, _ws);
                }
            }
        }
        /// <summary>
        /// Redispfunktion OK
        /// Gibt die Bons wieder frei
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOK_Click(object sender, EventArgs e)
        {
            // OK does not check _isInAction, so it still works after a function key was pressed.
            if (!String.IsNullOrEmpty(_uebergabe))
            {
                OrdermanFilePCOM.WriteOrdermanFile("AENDERN", _uebergabe, _ws);
                isShown = false;
                Hide();
            }
        }
        /// <summary>
        /// Ermitteln des angeklickten Bons
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lstRedisp_CellButtonClick(object sender, ListCellButtonClickEventArgs e)
        {
            try
            {
                if (e.Item != null)
                {
                    int i = 1;
                    foreach (ListItem li in _redispList)
                    {
                        // Same position lookup as in RefreshRedisp: the first row with the tapped
                        // row's number gives the 1-based position.
                        if (li.Cells[0].Value.ToString() == e.Item.Cells[0].Value.ToString())
                        {
                            break;
                        }
                        i++;
                    }

                    _uebergabe = string.Format("{0:D2}", i);
                }
                if (_oldIndex != -1)
                {
                    // The earlier highlight is reset to Default so only one row shows Def2.
                    lstRedisp.Group[_oldIndex].TemplateName = "Default";
                }
                e.Item.TemplateName = "Def2";
                _oldIndex = lstRedisp.Group.IndexOf(e.Item);
            }
            catch (Exception ex)
            {
                clsVariablen._logger.ErrorException ("lstRedisp_CellButtonClick", ex);
            }
        }
        private void btnBack_Click(object sender, EventArgs e)
        {
            if (_isInAction) return; //doppeltes Klicken verhindern
            _isInAction = true;
            // C leaves the redisplay; the form hides without waiting for a reply.
            OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
            isShown = false;
            Hide();
        }
        protected override string GetResourceFormName()
        {
            return "frmReDisp";
        }

    }
}
