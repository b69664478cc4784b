/*
 * Asks for an entry in txtKurz, shows a name taken from _omdaten.Daten, and reports the action for
 * the workstation: OK with the entry padded to four digits, C on cancel, or K-KEDISP for the
 * overview button, after which the form hides. When the second field of Daten gives a positive
 * number of minutes, a timer started in frmDboxChef_Shown writes C on its own once that time has
 * passed since showing, and frmDboxChef_Hidden stops it. Every exit first claims _isInAction under
 * _actionLock, so only one result is written per showing.
 */
using System;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;
using System.Timers;


namespace KassePelrivexOrdermanSol.HermesForms
{
    class frmDboxChef : ORDERMAN.OmanDRV.Hermes.Forms.Form   
    {
        #region Fields

        private string _ws = null;
        /// <summary>
        /// Time of the last showing; the idle limit is measured from here.
        /// </summary>
        private DateTime vglDateTime;
        private ORDERMAN.OmanDRV.Hermes.Forms.Button btnCancel;
        private ORDERMAN.OmanDRV.Hermes.Forms.Button btnOK;
        private ORDERMAN.OmanDRV.Hermes.Forms.Keyboard Keyboard620;
        private ORDERMAN.OmanDRV.Hermes.Forms.Textbox txtKurz;
        private ORDERMAN.OmanDRV.Hermes.Forms.Button btnUebersicht;
        private ORDERMAN.OmanDRV.Hermes.Forms.Label Label623;
        private ORDERMAN.OmanDRV.Hermes.Forms.Label Label624;
        private ORDERMAN.OmanDRV.Hermes.Forms.Label lblName;
        bool _isInAction = false;
        /// <summary>
        /// Guards _isInAction, which the timer thread and the device's thread both check and set.
        /// </summary>
        private readonly object _actionLock = new object();
        ORDERMAN.OmanDRV.Hermes.IHermesDevice _device=null;
        private OrdermanDaten _omdaten = null;
        /// <summary>
        /// Created on the first showing with a positive limit and reused afterwards.
        /// </summary>
        private System.Timers.Timer tischTimer = null;

        #endregion



        public frmDboxChef(IHermesDevice device, string workstation, OrdermanDaten omdaten)
            : base(device)
        {
            _ws = workstation;
            _device = device;
            _omdaten = omdaten;
            Shown += new System.EventHandler(frmDboxChef_Shown);
            Hidden += new System.EventHandler(frmDboxChef_Hidden);
            PostbackComplete += new System.EventHandler(frmDboxChef_PostbackComplete);
            this.btnOK.Click += new System.EventHandler(btnOK_Click);
            this.btnCancel.Click += new System.EventHandler(btnCancel_Click);
            this.btnUebersicht.Click += new System.EventHandler(btnUebersicht_Click);
        }

        void frmDboxChef_Hidden(object sender, EventArgs e)
        {
            // Stops the timer only while the current limit is positive; its Elapsed handler stays
            // attached for the next showing.
            if (_omdaten.Nachxminutenabmelden > 0)
            {
                if (tischTimer != null)
                {
                    tischTimer.Stop();
                    tischTimer.Enabled = false;
                }
            }
        }

        private void tischTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Checked once a second; with a limit of 2, the first tick at least two minutes after
            // showing cancels.
            if ((DateTime.Now - vglDateTime).TotalMinutes >= _omdaten.Nachxminutenabmelden)
            {
                lock (_actionLock)
                {
                    // If a button or postback has already written a result, the timer writes
                    // nothing.
                    if (_isInAction) return;
                    _isInAction = true;
                }

                OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
                Hide();
            }
        }

        void frmDboxChef_PostbackComplete(object sender, EventArgs e)
        {
            lock (_actionLock)
            {
                if (_isInAction) return;
                _isInAction = true;
            }

            // The entry is padded and closed with a bar, e.g. 7 is written as 0007|.
            OrdermanFilePCOM.WriteOrdermanFile("OK", GetBedienerFormated4Digits(txtKurz.Text) + "|", _ws);
            Hide();
        }

        void btnUebersicht_Click(object sender, EventArgs e)
        {
            lock (_actionLock)
            {
                if (_isInAction) return;
                _isInAction = true;
            }

            OrdermanFilePCOM.WriteOrdermanFile("K-KEDISP", _ws);
            Hide();
        }

        void btnCancel_Click(object sender, EventArgs e)
        {
            lock (_actionLock)
            {
                if (_isInAction) return;
                _isInAction = true;
            }

            OrdermanFilePCOM.WriteOrdermanFile("C",_ws);
            Hide();
        }

        /// <summary>
        /// Only requests a postback; the OK value itself is written in
        /// frmDboxChef_PostbackComplete.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            DoPostback();

        }
        protected override void OnLoad()
        {
            // The second field must hold an integer: int.Parse throws otherwise, and a missing
            // field fails on sp[1].
            string[] sp = clsHelpFunc.SplittData(_omdaten.Daten);

            lblName.Text = sp[0].Trim();
            _omdaten.Nachxminutenabmelden = int.Parse(sp[1]);

        }
        void frmDboxChef_Shown(object sender, EventArgs e)
        {
            vglDateTime = DateTime.Now;
            // Reset for the new showing so the first action afterwards is accepted.
            _isInAction = false;
            txtKurz.Text = string.Empty;
            txtKurz.SetFocus();

            // Daten is read again on each showing, so a changed name or limit takes effect without
            // reloading.
            string[] sp = clsHelpFunc.SplittData(_omdaten.Daten);

            lblName.Text=sp[0].Trim();
            _omdaten.Nachxminutenabmelden=int.Parse(sp[1]);

            if (_omdaten.Nachxminutenabmelden > 0)
            {
                if (tischTimer == null)
                {
                    tischTimer=new System.Timers.Timer();
                    // 1000 ms, so elapsed time is compared once per second.
                    tischTimer.Interval = 1000;
                    tischTimer.Elapsed+=new ElapsedEventHandler(tischTimer_Elapsed);
                    tischTimer.Enabled = false;
                    tischTimer.Stop();
                }
            }
            if (_omdaten.Nachxminutenabmelden > 0)
            {
                tischTimer.Enabled = true;
                tischTimer.Start();
            }

        }
        /// <summary>
        /// Diese Funktion baut den Bediener 
        /// auffüllend mit Nullen auf 4 Stellen auf
        /// </summary>
        public string GetBedienerFormated4Digits(string text)
        {
         
            if (String.IsNullOrEmpty(text))
            {
                return "0000";
            }
            else
            {
                int x = 0;

                // Examples: 7 gives 0007, -5 gives -0005, 12345 stays 12345 because D4 only sets a
                // minimum width, and text such as ab gives 0000.
                if (int.TryParse(text, out x))
                {
                    return String.Format("{0:D4}", x);
                }
                else return String.Format("{0:D4}", 0);
            }
        }
        
        protected override string GetResourceFormName()
        {
            return "frmDboxChef";
        }
    }
}
