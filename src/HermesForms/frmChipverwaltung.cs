/*
 * Shows a chip record on the handheld and reports which action the operator picked. When the form
 * is shown it splits _daten.Daten2 into fields, reads the first field as a row of flags that show
 * or hide buttons and label pairs, and fills the labels from the other fields. Each of the four
 * buttons writes its own code ("AUF", "LOE", "OK" or "C") with _ws through
 * OrdermanFilePCOM.WriteOrdermanFile and then hides the form. _isInAction is cleared at each
 * showing, so only the first press per showing writes a result.
 */
using System;
using ORDERMAN.OmanDRV;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;
using ORDERMAN.OmanDRV.HermesManager;
using ORDERMAN.OmanDRV.Hermes.Cryptography;

namespace KassePelrivexOrdermanSol.HermesForms
{
    internal class frmChipverwaltung : ORDERMAN.OmanDRV.Hermes.Forms.Form
    {
        /// <summary>
        /// Passed unchanged as the last argument of every WriteOrdermanFile call in this form.
        /// </summary>
        private string _ws = null;
        /// <summary>
        /// Only the reference is kept, and Daten2 is read at each Shown event, so changes made to
        /// it before a later showing are picked up then.
        /// </summary>
        private OrdermanDaten _daten = null;
        private ORDERMAN.OmanDRV.Hermes.Forms.Label Label394;
        private ORDERMAN.OmanDRV.Hermes.Forms.Label lblUniqueid;
        private ORDERMAN.OmanDRV.Hermes.Forms.Label lblUid;
        private ORDERMAN.OmanDRV.Hermes.Forms.Label Label397;
        private ORDERMAN.OmanDRV.Hermes.Forms.Label Label398;
        private ORDERMAN.OmanDRV.Hermes.Forms.Label Label399;
        private ORDERMAN.OmanDRV.Hermes.Forms.Label Label400;
        private ORDERMAN.OmanDRV.Hermes.Forms.Label lblW;
        private ORDERMAN.OmanDRV.Hermes.Forms.Label lblMw;
        private ORDERMAN.OmanDRV.Hermes.Forms.Label Label403;
        private ORDERMAN.OmanDRV.Hermes.Forms.Label Label404;
        private ORDERMAN.OmanDRV.Hermes.Forms.Label lblpers;
        private ORDERMAN.OmanDRV.Hermes.Forms.Label lblStatus;
        private ORDERMAN.OmanDRV.Hermes.Forms.Button btnCancel;
        private ORDERMAN.OmanDRV.Hermes.Forms.Button btnOk;
        private ORDERMAN.OmanDRV.Hermes.Forms.Button btnAuf;
        private ORDERMAN.OmanDRV.Hermes.Forms.Button btnLoe;
        private ORDERMAN.OmanDRV.Hermes.Forms.Label lblKostenstelle;
        private ORDERMAN.OmanDRV.Hermes.Forms.Label lblBenutzerkat;
        private ORDERMAN.OmanDRV.Hermes.Forms.Label lblPreiskat;
        private ORDERMAN.OmanDRV.Hermes.Forms.Label lblBenutzernr;
        private ORDERMAN.OmanDRV.Hermes.Forms.Label lblWert;
        private ORDERMAN.OmanDRV.Hermes.Forms.Label lblMaxWert;
        private ORDERMAN.OmanDRV.Hermes.Forms.Label lblName;
        private ORDERMAN.OmanDRV.Hermes.Forms.Label lblGruppennr;
        private ORDERMAN.OmanDRV.Hermes.Forms.Label lblPeronalnr;
        /// <summary>
        /// Set by whichever button handler runs first and cleared only in frmChipverwaltung_Shown,
        /// so a double tap produces a single result file per showing.
        /// </summary>
        private bool _isInAction = false;

        public frmChipverwaltung(IHermesDevice device, string ws, OrdermanDaten daten)
            : base(device)
        {
            _ws = ws;
            _daten = daten;
            this.Shown += new EventHandler(frmChipverwaltung_Shown);
        }
        /// <summary>
        /// All four handlers follow the same pattern and differ only in the code string they write
        /// before hiding.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            if (_isInAction)
                return;

            _isInAction = true;
            OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
            Hide();
        }
        private void btnOk_Click(object sender, EventArgs e)
        {
            if (_isInAction)
                return;

            _isInAction = true;
            OrdermanFilePCOM.WriteOrdermanFile("OK", _ws);
            Hide();
        }
        private void btnLoe_Click(object sender, EventArgs e)
        {
            if (_isInAction)
                return;

            _isInAction = true;
            OrdermanFilePCOM.WriteOrdermanFile("LOE", _ws);
            Hide();
        }
        private void btnAuf_Click(object sender, EventArgs e)
        {
            if (_isInAction)
                return;

            _isInAction = true;
            OrdermanFilePCOM.WriteOrdermanFile("AUF", _ws);
            Hide();
        }
        protected override void OnLoad()
        {
            // Each button has its own handler, so the written code depends only on which button
            // raised Click.
            btnAuf.Click += new EventHandler(btnAuf_Click);
            btnLoe.Click += new EventHandler(btnLoe_Click);
            btnOk.Click += new EventHandler(btnOk_Click);
            btnCancel.Click += new EventHandler(btnCancel_Click);
        }
        private void frmChipverwaltung_Shown(object sender, EventArgs e)
        {
            // Cleared first so that an instance hidden by a button press responds to presses again
            // when it is shown again.
            _isInAction = false;
            // spl needs at least 12 entries (indexes 0 to 11) and spl[0] needs at least 7
            // characters; shorter data throws IndexOutOfRangeException in this handler.
            string[] spl = clsHelpFunc.SplittData(_daten.Daten2);

            // Position 0 governs btnAuf, 1 btnLoe, 2 btnOk, 3 the UniqueID pair, 4 the value pair,
            // 5 the maximum value pair and 6 the personnel number pair, and any character other
            // than '1' hides them. Example: "1010000" shows btnAuf and btnOk and hides everything
            // else in the list; btnCancel is never hidden here.
            char[] Verfuegbarkeit = spl[0].ToCharArray();
            if (Verfuegbarkeit[0] == '1')
                { btnAuf.Visible = true; }
            else
                btnAuf.Visible = false;
            if (Verfuegbarkeit[1] == '1')
                { btnLoe.Visible = true; }
            else
                btnLoe.Visible = false;
            if (Verfuegbarkeit[2] == '1')
                { btnOk.Visible = true; }
            else
                btnOk.Visible = false;
            if (Verfuegbarkeit[3] == '1')
                { lblUniqueid.Visible = true; lblUid.Visible = true; }
            else
                { lblUid.Visible = false; lblUniqueid.Visible = false; }
            if (Verfuegbarkeit[4] == '1')
                { lblW.Visible = true; lblWert.Visible = true; }
            else
                { lblW.Visible = false; lblWert.Visible = false; }
            if (Verfuegbarkeit[5] == '1')
                { lblMaxWert.Visible = true; lblMw.Visible = true; }
            else
                { lblMaxWert.Visible = false; lblMw.Visible = false; }
            if (Verfuegbarkeit[6] == '1')
                { lblpers.Visible = true; lblPeronalnr.Visible = true; }
            else
                { lblpers.Visible = false; lblPeronalnr.Visible = false; }
            
            // Texts are assigned whether or not the label is visible, so hidden labels still hold
            // the current values.
            lblUniqueid.Text = spl[1].Trim();          //"UniqueID"
            // Numeric fields are converted for display by clsHelpFunc; UniqueID, name, personnel
            // number and status are shown as trimmed raw text.
            lblKostenstelle.Text  =clsHelpFunc.GetStringFromInt(spl[2].Trim());     //"Kostenstelle"
            lblBenutzerkat.Text  = clsHelpFunc.GetStringFromInt(spl[3].Trim());     //"Benutzerkat"
            lblPreiskat.Text  = clsHelpFunc.GetStringFromInt(spl[4].Trim());     //"Preiskat"
            lblBenutzernr.Text  = clsHelpFunc.GetStringFromLong(spl[5].Trim());     //"Benutzernr"
            lblWert.Text  = clsHelpFunc.GetStringFromBetrag(spl[6].Trim());     //"Wert"
            lblMaxWert.Text  = clsHelpFunc.GetStringFromBetrag(spl[7].Trim());     //"MaxWert"
            lblName.Text  = spl[8].Trim();     //"Name"
            lblGruppennr.Text  = clsHelpFunc.GetStringFromInt(spl[9].Trim());     //"Gruppennr"
            lblPeronalnr.Text  = spl[10].Trim();     //"Personalnr"
            lblStatus.Text  = spl[11].Trim();     //"Status"          
        }

        /// <summary>
        /// Returns the fixed name "frmChipverwaltung", which is the same as the class name.
        /// </summary>
        protected override string GetResourceFormName()
        {
            return "frmChipverwaltung";
        }
    }
}
