/*
 * Collects the payment method for a down payment on a Hermes device and reports the choice back
 * through OrdermanFilePCOM. When shown, the form splits _daten.Daten2: field 0 equal to "1" shows
 * the back button, field 1 fills the payment-method text box, and fields 3 and 2 are formatted
 * into the amount label. The overview button only writes a ZADISP request. ShowZaDisp, called from
 * outside, then fills the list from ReadZaList and switches OK to send the picked list entry
 * instead of the typed text. Back and any error write C and hide the form.
 */
using System;
using System.Collections.Generic;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Data;
using ORDERMAN.OmanDRV.Hermes.Forms;
using NLog;

namespace KassePelrivexOrdermanSol.HermesForms
{
    class frmAnzahlung : Form
    {
        private string _ws;
        private OrdermanDaten _daten;
        private Label Label422;
        private Textbox txtZaart;
        private Label lblRebetr;
        private Label Label425;
        private Button btnUebersicht;
        private Button btnBack;
        private Button btnOK;
        private Label Label429;
        private List lstZa;
        /// <summary>
        /// True while the list is showing, so OK sends the picked entry rather than the text box.
        /// </summary>
        private bool _isZaList = false;
        private string _zahlungsartFromList = string.Empty;
        private int _oldIndex = -1;
        /// <summary>
        /// Blocks further button handling after the first press until Shown or ShowZaDisp resets
        /// it, so one press writes one reply.
        /// </summary>
        private bool _isInAction = false;

        public frmAnzahlung(
           IHermesDevice device, string ws, OrdermanDaten omdaten)
           : base(device)
        {
            _ws = ws;
            _daten = omdaten;
            this.Shown += new EventHandler(frmAnzahlung_Shown);
            lstZa.Visible = false;
            btnOK.Click += new EventHandler(btnOK_Click);
            btnBack.Click += new EventHandler(btnBack_Click);
            btnUebersicht.Click += new EventHandler(btnUebersicht_Click);
            lstZa.CellButtonClick +=new EventHandler<ListCellButtonClickEventArgs>(lstZa_CellButtonClick);
            _isInAction = false;
        }

        void lstZa_CellButtonClick(object sender, ListCellButtonClickEventArgs e)
        {
            // Only one row is highlighted: the previous pick goes back to the Default template
            // before the tapped row gets ArtikelA2.
            if (_oldIndex != -1)
            {
                lstZa.Group[_oldIndex].TemplateName = "Default";
            }
            e.Item.TemplateName = "ArtikelA2";
            _oldIndex = lstZa.Group.IndexOf(e.Item);
            // The row's Tag holds the Zaart code set in ShowZaDisp, and that code is what OK
            // sends.
            _zahlungsartFromList = e.Item.Tag.ToString();
        }

        public void ShowZaDisp()
        {
            try
            {
                lstZa.Visible = true;
                _isInAction = false;
                btnUebersicht.Visible = false;
                _isZaList = true;
                this.lstZa.Group.Clear();
                // The list was just cleared, so an old highlight index would point at a row that
                // no longer exists, and an old pick is not offered by this list.
                _oldIndex = -1;
                _zahlungsartFromList = string.Empty;
                List<clsZaart> zalist = clsHelpFunc.ReadZaList(_ws);
                foreach (clsZaart zaart in zalist)
                {
                    ListItem item = new ListItem(this.lstZa.Group.Definition);
                    item.Cells[0].Value = zaart.Zabez;
                    item.Tag = zaart.Zaart;
                    this.lstZa.Group.Add(item);
                }
                // Clears the request flag on the shared data once the list has been built.
                _daten.ShowZaDisp = false;
            }
            catch (Exception)
            {
                // On failure the list is hidden and C is written, the same reply as Back.
                OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
                this.lstZa.Visible = false;
                this.Hide();
            }
        }

        void btnUebersicht_Click(object sender, EventArgs e)
        {
            if (_isInAction)
                return;
            _isInAction = true;
            // The form stays open here, and _isInAction stays true until ShowZaDisp resets it.
            OrdermanFilePCOM.WriteOrdermanFile("ZADISP", _ws);
        }

        void btnBack_Click(object sender, EventArgs e)
        {
            if (_isInAction)
                return;
            _isInAction = true;
            OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
            this.Hide();
        }

        void btnOK_Click(object sender, EventArgs e)
        {
            if (_isInAction)
                return;
            _isInAction = true;
            if (_isZaList)
            {
                // If no row was picked, _zahlungsartFromList is empty and the reply value is just
                // "|".
                OrdermanFilePCOM.WriteOrdermanFile("OK", _zahlungsartFromList + "|", _ws);
            }
            else
            {
                OrdermanFilePCOM.WriteOrdermanFile("OK", txtZaart.Text + "|", _ws);
            }
            this.Hide();
        }
         
        protected void frmAnzahlung_Shown(object sender, EventArgs e)
        {
            try
            {
                _isInAction = false;
                this.lstZa.Visible = false;
                _isZaList = false;
                btnUebersicht.Visible = true;
                // Expects at least four fields; fewer make the index access throw, and the catch
                // turns that into a C reply.
                String[] elem = clsHelpFunc.SplittData(_daten.Daten2);

                if (elem[0].Trim() == "1")
                    btnBack.Visible = true;
                else
                    btnBack.Visible = false;
             
                txtZaart.Text = elem[1].Trim();
                lblRebetr.Text = clsHelpFunc.ConvDoubleToString2(elem[3], elem[2]);
            }
            catch (System.Exception )
            {
                OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
                this.Hide();
            }
        }

        /// <summary>
        /// Empty: the handlers are attached in the constructor instead.
        /// </summary>
        protected override void OnLoad()
        {
        }

        protected override string GetResourceFormName()
        {
            return "frmAnzahlung";
        }
    }
}
