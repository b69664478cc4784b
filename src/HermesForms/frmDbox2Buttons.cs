/*
 * Offers two choices on the handheld and reports which one was pressed. OnLoad tags the buttons
 * "BUTTON1" and "BUTTON2", labels them from _list, and sends both clicks to btn1_Click. That
 * handler writes the sender's Tag with _ws through OrdermanFilePCOM.WriteOrdermanFile and destroys
 * the form.
 */
using System;
using System.Collections.Generic;
using ORDERMAN.OmanDRV;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;
using ORDERMAN.OmanDRV.HermesManager;

namespace KassePelrivexOrdermanSol.HermesForms
{
    internal class frmDbox2Buttons : ORDERMAN.OmanDRV.Hermes.Forms.Form
    {
        private string _ws = null;
        private List<string> _list = null;
        private ORDERMAN.OmanDRV.Hermes.Forms.Button btn1;
        private ORDERMAN.OmanDRV.Hermes.Forms.Button btn2;
        private bool _isInAction = false;

        public frmDbox2Buttons(IHermesDevice device, string ws, List<string> list)
            : base(device)
        {
            _ws = ws;
            _list = list;
        }
        protected override void OnLoad()
        {
            btn1.Tag = "BUTTON1";
            btn2.Tag = "BUTTON2";

            btn1.Click += new EventHandler(btn1_Click);
            // Both buttons share one handler, so the Tag set above is the only thing that tells
            // the two presses apart.
            btn2.Click += new EventHandler(btn1_Click);

            // Any other count leaves the button texts unchanged.
            if (_list.Count == 2)
            {
                btn1.Text = _list[0].Trim();
                btn2.Text = _list[1].Trim();
            }
            _isInAction = false;
        }
        private void btn1_Click(object sender, EventArgs e)
        {
            if (_isInAction)
                return;

            _isInAction = true;
            // _isInAction lets only the first tap write; the form is then destroyed rather than
            // hidden.
            OrdermanFilePCOM.WriteOrdermanFile((((ORDERMAN.OmanDRV.Hermes.Forms.Button)sender).Tag).ToString(), _ws);
            this.Destroy();
        }
        protected override string GetResourceFormName()
        {
            return "frmDbox2Buttons";
        }
    }
}
