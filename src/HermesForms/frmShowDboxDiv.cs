/*
 * Info form that shows Daten2 of the passed OrdermanDaten under the title "Info", spread over up
 * to five labels. OnLoad does the layout: a text of up to 35 characters goes whole into the first
 * label, and a longer one is cut into lines of three words each. SetTextOnMessageBox clears the
 * labels and runs the same layout again for the current Daten2. Errors during layout are only
 * written to the log.
 */
using System;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;

namespace KassePelrivexOrdermanSol.HermesForms
{
    /// <summary>
    /// frmShowDboxDiv is a <see cref="Form"/> that shows an info text over several lines.
    /// </summary>
    class frmShowDboxDiv : Form
    {
        /// <summary>
        /// Used only in the error log text.
        /// </summary>
        private string _ws;
        private bool _isInAction = false;
        private OrdermanDaten _omdaten = null;
        private IHermesDevice _device;
        private const string crlf = "\r\n";
        private bool _isDivBox = false;

        private Label Label64;
        private Label lblMessage;
        private Label lblMessage2;
        private Label lblMessage3;
        private Label lblMessage4;
        private Label lblMessage5;

        /// <summary>
        /// Initializes an instance of the frmShowDboxDiv <see cref="Form"/>.
        /// </summary>
        /// <param name="device">The device associated with this <see cref="Form"/>.</param>
        public frmShowDboxDiv(IHermesDevice device, string ws, OrdermanDaten omdaten)
            : base(device)
        {
            try
            {
                _ws = ws;
                _omdaten = omdaten;
                _device = device;
                _isDivBox = false;
            }
            catch (Exception ex)
            {
            }
        }

        protected override void OnLoad()
        {
            try
            {
                Label64.Text = "Info";

                int anzahlWörter = 1;
                string[] wörter = _omdaten.Daten2.Split(' ');

                string allmsgstring = string.Empty;

                int zeile = 0;

                // Only texts longer than 35 characters are wrapped; a shorter one stays whole on
                // the first label.
                if (_omdaten.Daten2.Length > 35)
                {
                    // Empty entries from repeated spaces are skipped and do not count as words.
                    // With seven words, words 1-3 go to lblMessage and 4-6 to lblMessage2, and
                    // word 7 is written to lblMessage3 after the loop.
                    foreach (string itemword in wörter)
                    {
                        if (string.IsNullOrEmpty(itemword))
                        {
                            continue;
                        }

                        allmsgstring += itemword + " ";

                        if (anzahlWörter == 3)
                        {
                            zeile++;

                            // Setting anzahlWörter to 0 here, followed by the anzahlWörter++
                            // below, makes the next line start counting at 1.
                            anzahlWörter = 0;
                            // Lines past the fifth match no case and are dropped.
                            switch (zeile)
                            {
                                case 1:
                                    lblMessage.Text = allmsgstring;
                                    break;
                                case 2:
                                    lblMessage2.Text = allmsgstring;
                                    break;
                                case 3:
                                    lblMessage3.Text = allmsgstring;
                                    break;
                                case 4:
                                    lblMessage4.Text = allmsgstring;
                                    break;
                                case 5:
                                    lblMessage5.Text = allmsgstring;
                                    break;
                            }
                            allmsgstring = string.Empty;
                        }
                        anzahlWörter++;
                    }
                    // The remaining words go on the next line. When the word count is a multiple
                    // of three, the remainder is empty, so that label is set to an empty string.
                    zeile++;
                    switch (zeile)
                    {
                        case 1:
                            lblMessage.Text = allmsgstring;
                            break;
                        case 2:
                            lblMessage2.Text = allmsgstring;
                            break;
                        case 3:
                            lblMessage3.Text = allmsgstring;
                            break;
                        case 4:
                            lblMessage4.Text = allmsgstring;
                            break;
                        case 5:
                            lblMessage5.Text = allmsgstring;
                            break;
                    }

                }
                else
                {
                    lblMessage.Text = _omdaten.Daten2;
                }
            }
            catch (Exception e)
            {
                WriteLog.WriteLogFile("Error: frmMessageBox" + _ws + " " + e.Message);
            }
        }

        /// <summary>
        /// The labels are cleared first so that lines from a longer earlier text do not stay on
        /// screen when the new text needs fewer lines.
        /// </summary>
        public void SetTextOnMessageBox()
        {
            lblMessage.Text = string.Empty;
            lblMessage2.Text = string.Empty;
            lblMessage3.Text = string.Empty;
            lblMessage4.Text = string.Empty;
            lblMessage5.Text = string.Empty;
            _isDivBox = true;
            OnLoad();
        }


        protected override string GetResourceFormName()
        {
            return "frmShowDboxDiv";
        }

    }
}
