/*
 * Shows a Hermes device form that asks for a price, an article text, or both, depending on the
 * PreisText mode read from the OrdermanDaten. OnLoad attaches the event handlers and sets which
 * textboxes and labels are visible for that mode, and OnShown then enables the matching keyboard
 * layers. When a postback completes, the entered value is written with
 * OrdermanFilePCOM.WriteOrdermanFile under the ws value and the form is destroyed. Cancel writes
 * "C" instead. The shared _isInAction flag lets only the first of these two paths run.
 */
#region using

using System;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;
using ORDERMAN.OmanDRV.Hermes.Forms.EventArguments;

#endregion

namespace KassePelrivexOrdermanSol.HermesForms
{
	//
	// Summary:
	//     Class for a Form.
	internal class frmPreisText : Form
	{
	    public string _ws;
		public PreisText _prtxt;
		string _text;

		private Keyboard Keyboard;
		private Label lblBezeichnung;
		private Textbox txtPreis;
		private Button btnOK;
		private Textbox txtText;
		private Button btnCancel;
		private Label lblPreis;
		private Label lblBez;

		/// <summary>
		/// Cleared in OnShown and set by the cancel and postback handlers, so an event arriving
		/// after the first one returns at once.
		/// </summary>
		bool _isInAction = false;

		#region Konstruktor

		public frmPreisText(IHermesDevice device, string ws, OrdermanDaten omdaten)
			: base(device)
		{
			this._ws = ws;
			this._prtxt = omdaten.PreisText;
			this._text = omdaten.Daten2;
		}

		#endregion

		#region Form

		protected override void OnShown()
		{
			base.OnShown();
			this._isInAction = false;

			// In preistext mode every layer is enabled and "numeric" is selected. In preis mode
			// only "numeric" is enabled. Any other mode enables every layer and selects the one
			// named "alphalow", in any letter case.
			switch (this._prtxt)
			{
				case PreisText.preistext:
					foreach (KeyboardLayer layer in this.Keyboard.Layers)
					{
						layer.Enabled = true;
						if(layer.Name == "numeric")
							layer.Select();
					}
					break;

				case PreisText.preis:
					foreach (KeyboardLayer layer in this.Keyboard.Layers)
					{
						if(layer.Name == "numeric")
							layer.Enabled = true;
						else
							layer.Enabled = false;
					}
					break;

				default:
					foreach (KeyboardLayer layer in this.Keyboard.Layers)
					{
						if (layer.Name.ToLower() == "alphalow")
							layer.Select();
						layer.Enabled = true;
					}
					break;
			}
		}

		protected override void OnLoaded()
		{
			base.OnLoaded();
		}

		protected override void OnLoad()
		{
			this.btnOK.Click += new EventHandler(this.btnOK_Click);
			this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
			this.PostbackComplete += new System.EventHandler(this.frmPreisText_PostbackComplete);
			switch (this._prtxt)
			{
				case PreisText.preis:
					this.lblBez.Visible = false;
					this.txtPreis.Visible = true;
					this.txtText.Visible = false;
					this.txtPreis.Text = "0";
					this.txtPreis.SetFocus();
					this.txtPreis.MaxLength = 8;
					this.lblBezeichnung.Text = "Preisänderung";
					break;

				case PreisText.text:
					this.lblPreis.Visible = false;
					this.txtText.MaxLength = 20;
					this.lblBezeichnung.Text = "Artikelbezeichnung";
					this.txtPreis.Visible = false;
					this.txtText.Visible = true;
					this.txtText.Text = string.Empty;
					this.txtText.SetFocus();
					break;

				case PreisText.preistext:
					this.txtPreis.Visible = true;
					this.txtText.Visible = false;
					this.txtPreis.Text = "0";
					this.txtPreis.SetFocus();
					this.txtPreis.MaxLength = 8;
					this.txtText.MaxLength = 20;
					this.lblBezeichnung.Text = "Artikelbezeichnung";
					this.txtText.Visible = true;
					// Unlike text mode, which starts empty, this mode fills the text field with
					// Daten2 from the constructor.
					this.txtText.Text = _text;
					this.lblPreis.Visible = true;
					this.lblBez.Visible = true;
					this.lblBezeichnung.Text = "Preis und Bezeichnung";
					break;
			}
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			if (this._isInAction)
				return;
			this._isInAction = true;
			OrdermanFilePCOM.WriteOrdermanFile("C", this._ws);
			this.Destroy();
		}

		private void frmPreisText_PostbackComplete(object sender, EventArgs e)
		{
			if (this._isInAction)
				return;
			// Setting the flag before the try means a second postback is ignored even if writing
			// fails, and finally still destroys the form.
			this._isInAction = true;
			try
			{
				switch (this._prtxt)
				{
					case PreisText.preis:
						// The price text passes through CheckSchweiz and then
						// ConStringToDoubleString before it is written.
						string preis = clsHelpFunc.CheckSchweiz(this.txtPreis.Text);
						OrdermanFilePCOM.WriteOrdermanFile(clsHelpFunc.ConStringToDoubleString(preis), this._ws);
						break;

					case PreisText.text:
						OrdermanFilePCOM.WriteOrdermanFile(this.txtText.Text.Trim(), this._ws);
						break;

					case PreisText.preistext:
						string preis1 = clsHelpFunc.CheckSchweiz(this.txtPreis.Text);
						// The line is the converted price, then "|", then the trimmed text padded
						// with spaces to 20 characters, then a closing "|".
						string zeile = clsHelpFunc.ConStringToDoubleString(preis1) +  "|" + this.txtText.Text.Trim().PadRight(20) + "|";
						OrdermanFilePCOM.WriteOrdermanFile(zeile, this._ws);
						break;
				}
			}
			catch (Exception ex)
			{
				// The exception is logged and not rethrown, so the form closes without writing
				// anything.
				clsVariablen._logger.ErrorException("PostBackComplete-frmPreisText", ex);
			}
			finally
			{
				this.Destroy();
			}
		}

		/// <summary>
		/// The entered values are written in frmPreisText_PostbackComplete.
		/// </summary>
		private void btnOK_Click(object sender, EventArgs e)
		{
		}

		protected override string GetResourceFormName()
		{
			return "frmPreisText";
		}

		#endregion
	}
}
