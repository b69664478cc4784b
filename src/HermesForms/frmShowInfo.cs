using System;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;

namespace KassePelrivexOrdermanSol.HermesForms
{
    /// <summary>
    /// frmShowInfo is a <see cref="Form"/> that shows two lines of info.
    /// </summary>
    class frmShowInfo : Form
    {
        private string _ws;
        private Button btnOK;
        private Label lblInfo1;
        private Label lblInfo2;
        private OrdermanDaten _omdaten=null;

        /// <summary>
        /// Initializes an instance of the frmShowInfo <see cref="Form"/>.
        /// </summary>
        /// <param name="device">The device associated with this <see cref="Form"/>.</param>
        public frmShowInfo(IHermesDevice device,string workstation,OrdermanDaten omdaten)
            : base(device)
        {
            _ws = workstation;
            _omdaten=omdaten;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
        }

        /// <summary>
        /// The form is kept and shown again for the next info, so the lines are set on every show.
        /// </summary>
        protected override void OnShown()
        {
            // The labels are cleared so that neither keeps old text when Daten has fewer than two
            // fields.
            this.lblInfo1.Text = "";
            this.lblInfo2.Text ="";

            // SplittData field 0 fills the first line and field 1 the second. Any further fields
            // are ignored.
            string[] work = clsHelpFunc.SplittData(_omdaten.Daten);
            
            if (work.Length>0) 
            this.lblInfo1.Text = work[0];
            if (work.Length > 1) 
            this.lblInfo2.Text = work[1];
        }

        private void btnOK_Click(object sender, System.EventArgs e)
        {
            // The only reply this form gives is "OK", written before the form hides.
            OrdermanFilePCOM.WriteOrdermanFile("OK", this._ws);
            this.Hide();
        }

        protected override string GetResourceFormName()
        {
            return "frmShowInfo";
        }

    }
}
