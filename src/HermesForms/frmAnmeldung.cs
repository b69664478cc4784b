/*
 * Shows a login keypad whose entry is masked as a password. OK sends the entered code, trimmed,
 * through OrdermanFilePCOM.WriteOrdermanFile for the workstation and hides the form. Every showing
 * clears the code and re-arms OK, so each showing sends at most one reply.
 */
using System;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;

namespace KassePelrivexOrdermanSol.HermesForms
{
  class frmAnmeldung : Form
  {
    private string _ws;
    private Button b7;
    private Textbox TextBox5;
    private Button b8;
    private Button b9;
    private Button b6;
    private Button b5;
    private Button b4;
    private Button b3;
    private Button b2;
    private Button b1;
    private Button bnOK;
    private Label Label15;
    private Button b0;
    private Button btnC;
    private Button Button505;

    /// <summary>
    /// Set by the first OK; further taps are ignored until Shown clears it.
    /// </summary>
    private bool _isInAction = false;
    private IHermesDevice _device = null;

    public frmAnmeldung(IHermesDevice device, string workstation)
      : base(device)
    {
      _ws = workstation;
      _device = device;
      Shown += new EventHandler(frmAnmeldung_Shown);
    }

    private void frmAnmeldung_Shown(object sender, EventArgs e)
    {
      TextBox5.Text = string.Empty;
      _isInAction = false;
    }

    protected override void OnLoad()
    {
      b1.Click += new System.EventHandler(this.Button_Click);
      b2.Click += new System.EventHandler(this.Button_Click);
      b3.Click += new System.EventHandler(this.Button_Click);
      b4.Click += new System.EventHandler(this.Button_Click);
      b5.Click += new System.EventHandler(this.Button_Click);
      b6.Click += new System.EventHandler(this.Button_Click);
      b7.Click += new System.EventHandler(this.Button_Click);
      b8.Click += new System.EventHandler(this.Button_Click);
      b9.Click += new System.EventHandler(this.Button_Click);
      b0.Click += new System.EventHandler(this.Button_Click);
      bnOK.Click += new System.EventHandler(this.bnOK_Click);
      btnC.Click += new System.EventHandler(this.Button_Click);
      TextBox5.Mode = TextboxMode.Password;
      // The button icon is taken from the device's image resources according to
      // clsVariablen.AnmeldungIcon; any other code leaves the icon unchanged.
      if (clsVariablen.AnmeldungIcon == "O")            Button505.Icon = _device.Resources.Images[40];
            if (clsVariablen.AnmeldungIcon == "C")      Button505.Icon = _device.Resources.Images[41];
            if (clsVariablen.AnmeldungIcon == "CH") Button505.Icon = _device.Resources.Images[42];
            if (clsVariablen.AnmeldungIcon == "S") Button505.Icon = _device.Resources.Images[45];
    }


    private void bnOK_Click(object sender, EventArgs e)
    {
      if (_isInAction)
        return;
      _isInAction = true;
      // The reply is the code itself, with no command prefix.
      OrdermanFilePCOM.WriteOrdermanFile(TextBox5.Text.Trim(), _ws);
      Hide();
    }

    /// <summary>
    /// Digits are appended as typed and "C" empties the field; no length limit is applied here.
    /// </summary>
    private void Button_Click(object sender, EventArgs e)
    {
      Button _BTN = (Button)sender;
      if (_BTN.Text == "C")
        TextBox5.Text = string.Empty;
      else
        TextBox5.Text = TextBox5.Text + _BTN.Text.ToString();
    }

    protected override string GetResourceFormName()
    {
      return "frmAnmeldung";
    }

  }
}
