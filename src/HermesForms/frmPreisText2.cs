/*
 * Popup that asks for a price, a text or both, depending on the PreisText mode taken from
 * OrdermanDaten. It writes the entry with "OK" through OrdermanFilePCOM.WriteOrdermanFile, or
 * writes "C" on cancel. OnLoad wires the handlers and shows the fields for the mode, OnShown
 * enables matching keyboard layers, and the PostbackComplete handler formats and writes the
 * result. Both exits destroy the form, and OnDestroying then clears IsPreisTextFensterLoaded on
 * the shared OrdermanDaten. _isInAction keeps a second postback or cancel from writing again.
 */
using System;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;

namespace KassePelrivexOrdermanSol.HermesForms
{
    internal class frmPreisText2 : PopupForm
    {

        public string _ws = string.Empty;
        public PreisText _prtxt = PreisText.preis;


        /// <summary>
        /// Holds omdaten.Daten2, which in preistext mode carries an edit flag and a starting
        /// description split by SplittData.
        /// </summary>
        private string _text = string.Empty;
        private OrdermanDaten _omdaten;
        private Label lblBezeichnung;
        private Button btnOK;
        private Button btnCancel;
        private Keyboard Keyboard613;
        private Panel Panel614;
        private Label lblPreis;
        private Textbox txtPreis;
        private Label lblBez;
        private Textbox txtText;

		public frmPreisText2(IHermesDevice device, string ws, OrdermanDaten omdaten)
            : base(device)
        {
            _ws = ws;
            _prtxt = omdaten.PreisText;
            _text = omdaten.Daten2;
			_omdaten = omdaten;
        }

		/// <summary>
		/// Clears the loaded flag on the shared OrdermanDaten whenever the popup is torn down,
		/// whether by cancel, by postback or otherwise.
		/// </summary>
		protected override void OnDestroying()
		{
			_omdaten.IsPreisTextFensterLoaded = false;
			base.OnDestroying();
		}

   
        private bool _isInAction = false;

        protected override void OnShown()
        {
            base.OnShown();

            _isInAction = false;
           
            // Enables every layer and selects the numeric one first, because the price field has
            // focus in this mode.
            if (_prtxt == PreisText.preistext)
            {
                foreach (KeyboardLayer element in Keyboard613.Layers)
                {
                    element.Enabled = true;
                    if (element.Name == "numeric")
                    {
                        element.Select();
                    }

                }
            }
            else if (_prtxt == PreisText.preis)
            {
                // Only the numeric layer stays usable for a price-only entry.
                foreach (KeyboardLayer element in Keyboard613.Layers)
                {
                    if (element.Name == "numeric")
                    {
                        element.Enabled = true;
                    }
                    else
                        element.Enabled = false;
                }
            }
            else
            {
                // Any other mode, text included, enables all layers and selects the one named
                // alphalow, matched case-insensitively.
                foreach (KeyboardLayer element in Keyboard613.Layers)
                {
                    if (element.Name.ToLower() == "alphalow")
                    {
                        element.Select();
                    }
                    element.Enabled = true;
                }
            }
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
        }

        protected override void OnLoad()
        {

            this.btnOK.Click += new EventHandler(btnOK_Click);
            this.btnCancel.Click += new EventHandler(btnCancel_Click);
            this.PostbackComplete += new EventHandler(frmPreisText_PostbackComplete);

            switch (_prtxt)
            {
                case PreisText.preis:
                    lblBez.Visible = false;
                    txtPreis.Visible = true;
                    txtText.Visible = false;
                    // The price starts at "0" and is limited to 8 characters.
                    txtPreis.Text = "0";
                    txtPreis.SetFocus();
                    txtPreis.MaxLength = 8;
                    lblBezeichnung.Text = "Preisänderung";
                    break;
                case PreisText.text:
                    lblPreis.Visible = false;
                    // The description is limited to 20 characters, the same width the preistext
                    // result pads to.
                    txtText.MaxLength = 20;
                    lblBezeichnung.Text = "Artikelbezeichnung";
                    txtPreis.Visible = false;
                    txtText.Visible = true;
                    txtText.Text = string.Empty;
                    txtText.SetFocus();
                    break;
                case PreisText.preistext:
                    txtPreis.Visible = true;
                    txtText.Visible = false;
                    txtPreis.Text = "0";
                    txtPreis.SetFocus();
                    txtPreis.MaxLength = 8;
                    txtText.MaxLength = 20;
                    txtText.Visible = true;

                    // With two or more fields, field 0 equal to "1" makes the description editable
                    // and field 1 fills it; with one field the text is shown and Enabled is left
                    // as it was.
                    string[] data = clsHelpFunc.SplittData(_text.Trim());
                    if (data.Length > 1)
                    {
                        if (data[0].Trim() == "1")
                            txtText.Enabled = true;
                        else
                            txtText.Enabled = false;
                        txtText.Text = data[1];
                    }
                    else
                        txtText.Text = data[0];

                    lblPreis.Visible = true;
                    lblBez.Visible = true;
                    lblBezeichnung.Text = "Preis und Bezeichnung";
                    break;
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            if (_isInAction) return;
            _isInAction = true;

            OrdermanFilePCOM.WriteOrdermanFile("C", this._ws);
            this.Destroy();
        }

        /// <summary>
        /// The write happens here and not in btnOK_Click. The form is destroyed in finally in every
        /// mode, so after a logged exception the caller gets neither an "OK" nor a "C" write.
        /// </summary>
        private void frmPreisText_PostbackComplete(object sender, EventArgs e)
        {
            if (_isInAction) return;
            _isInAction = true;

            try
            {
                switch (_prtxt)
                {
                    case PreisText.preis:
                        string po = clsHelpFunc.CheckSchweiz(txtPreis.Text);
                        // The price text goes through CheckSchweiz and ConStringToDoubleString and
                        // is written followed by a "|" terminator.
                        OrdermanFilePCOM.WriteOrdermanFile("OK", clsHelpFunc.ConStringToDoubleString(po) + "|", this._ws);
                        break;
                    case PreisText.text:
                        OrdermanFilePCOM.WriteOrdermanFile("OK", txtText.Text.Trim() + "|", this._ws);
                        break;
                    case PreisText.preistext:
                        string preis = clsHelpFunc.CheckSchweiz(txtPreis.Text);
                        // Each field ends in "|", and the trimmed description is padded to 20
                        // characters so the second field has a fixed width.
                        string p = clsHelpFunc.ConStringToDoubleString(preis) + "|" + txtText.Text.Trim().PadRight(20) + "|";
                        OrdermanFilePCOM.WriteOrdermanFile("OK", p, this._ws);
                        break;
                }
            }
            catch (Exception ex)
            {
                clsVariablen._logger.ErrorException("PostBackComplete-frmPreisText", ex);
            }
            finally
            {
                this.Destroy();
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
        }

        protected override string GetResourceFormName()
        {
            return "frmPreisText2";
        }
    }
}
