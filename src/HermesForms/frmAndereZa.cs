/*
 * Shows a payment screen on an Orderman handheld where the user picks a payment type or a currency
 * from a list and types an amount on an on-screen keypad. Replies go to the POS through
 * OrdermanFilePCOM.WriteOrdermanFile, always with the workstation id. RefreshDisplay parses the
 * two records in OrdermanDaten.OMList into the remaining amount, the prefilled pay amount and
 * eight tender rows, then opens the payment-type list. Keypad presses edit txtZabetrag through
 * b1_Click. OK and payment-type picks post back, and the PostbackComplete handler encodes the
 * amount and writes an OK or ZART reply; currency picks, Cancel and the old-values button write
 * WAE, C or ALT directly.
 */
using System;
using System.Collections.Generic;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;
using KassePelrivexOrdermanSol;

// Für die Kern-Widgets und mehr ist dieser using erforderlich
namespace KassePelrivexOrdermanSol.HermesForms
{
  class frmAndereZA : Form
  {

    /// <summary>
    /// Workstation id passed along with every reply this form writes.
    /// </summary>
    private string _ws;
    private double vglzabetr = 0;
    /// <summary>
    /// True while the currency list is loaded into listItems; the list click handler then writes a
    /// WAE reply at once instead of posting back.
    /// </summary>
    private bool isWae = false;
    private bool isZart = false;
    private bool isListOpen = false;
    /// <summary>
    /// Set when a reply is sent; it blocks further OK, Cancel and old-values replies until Shown or
    /// RefreshDisplay resets it, so a double tap sends only one reply.
    /// </summary>
    private bool _isInAction = false;
    /// <summary>
    /// Set by a list pick that is not a currency; it makes PostbackComplete send a ZART reply
    /// instead of OK, and it is cleared once that reply is written.
    /// </summary>
    private bool isListClicked = false;
    private OrdermanDaten _omdaten;
    private Label Label348;
    private Button btnZA;
    private Button btnWae;
    private Label lblRebetrag;
    private Panel pnZa;
    private Label lblKurs3;
    private Label lblZart3;
    private Label lblWae3;
    private Label lblZabetr2;
    private Label lblZabetr3;
    private Label lblKurs2;
    private Label lblZart2;
    private Label lblWae2;
    private Label lblKurs1;
    private Label lblZart1;
    private Label lblWae1;
    private Label lblZabetr1;
    private List listItems;
    private Label lblZart4;
    private Label lblWae4;
    private Label lblZabetr4;
    private Label lblZart5;
    private Label lblWae5;
    private Label lblZabetr5;
    private Label lblZart6;
    private Label lblWae6;
    private Label lblZabetr6;
    private Label lblZart7;
    private Label lblWae7;
    private Label lblZabetr7;
    private Label lblZart8;
    private Label lblWae8;
    private Label lblZabetr8;
    private Textbox txtZabetrag;
    private Label lblZaart;
    private Label Label373;
    private Button b1;
    private Button b2;
    private Button b3;
    private Button b0;
    private Button b4;
    private Button b5;
    private Button b6;
    private Button btnMinus;
    private Button b7;
    private Button b8;
    private Button btnC;
    private Button b9;
    private Button btnOK;
    private Button btnCancel;
    private Button btnAlteWerte;
    private Button btnKomma;
    /// <summary>
    /// Tag of the last picked list entry plus a trailing "|", used as the prefix of a ZART reply.
    /// </summary>
    private string _zaart = string.Empty;
    public bool isWindowShown = false;
    /// <summary>
    /// True once the keypad was used since the last refresh; only then does a payment-type pick
    /// carry the typed amount instead of zero.
    /// </summary>
    private bool isManuell = false;
    /// <summary>
    /// While true, the next digit replaces the whole text instead of appending, so the prefilled
    /// amount is overwritten rather than extended.
    /// </summary>
    private bool isFirstInput = true;

    public frmAndereZA(IHermesDevice device, string ws, OrdermanDaten omdaten)
      : base(device)
    {
      _omdaten = omdaten;
      _ws = ws;
      // Hidden only clears isWindowShown; Shown resets the flags and redraws; PostbackComplete
      // sends the reply after a postback from OK or a list pick.
      Hidden += new EventHandler(frmAndereZA_Hidden);
      PostbackComplete += new EventHandler(frmAndereZA_PostbackComplete);
      Shown += new EventHandler(frmAndereZA_Shown);

      // Define the amount of characters, which the user is able to insert 
      
      txtZabetrag.MaxLength = 10;

      // Add events to buttons for recognizing which button has been clicked

      b1.Click += new System.EventHandler(this.b1_Click);
      // Every keypad key shares one handler, which tells the keys apart only by their Text ("C",
      // "-", ",", "." or a digit).
      b2.Click += new System.EventHandler(this.b1_Click);
      b3.Click += new System.EventHandler(this.b1_Click);
      b4.Click += new System.EventHandler(this.b1_Click);
      b5.Click += new System.EventHandler(this.b1_Click);
      b6.Click += new System.EventHandler(this.b1_Click);
      b7.Click += new System.EventHandler(this.b1_Click);
      b8.Click += new System.EventHandler(this.b1_Click);
      b9.Click += new System.EventHandler(this.b1_Click);
      b0.Click += new System.EventHandler(this.b1_Click);
      btnC.Click += new System.EventHandler(this.b1_Click);
      btnKomma.Click += new System.EventHandler(this.b1_Click);
      btnMinus.Click += new System.EventHandler(this.b1_Click);

      // Define if we need the '.' or ',' as sign for the komma.
      if (clsVariablen.schweiz) this.btnKomma.Text = ".";
    }

    private void b1_Click(object sender, EventArgs e)
    {
      // There are some logic behind the manual input of amount.
      // - The user should be able to delete the hole text with 'C' for clear. Then we have to enter a '0';
      // - The first sign should not be a '.' or ',', so we have to convert it in a 0;
      // - The '-' should be allowed as first char, so don't convert it until we have one or more numbers;

      if (((Button)sender).Text == "C")
      {
        // Clear the textbox and enter a 0.
        this.txtZabetrag.Text = "0";
        this.txtZabetrag.SetFocus();
        this.isManuell = true;

        // Should initialize the first input
        this.isFirstInput = true;
      }
      else
      {
        // On the first key after a refresh or a clear, a digit replaces the prefilled amount: text
        // "12,50" plus key 3 gives "3".
        if (this.isFirstInput)
        {
          // A leading decimal separator becomes "0" and first-input mode stays on, so the next
          // digit replaces that "0".
          if (((Button)sender).Text == "," || ((Button)sender).Text == ".")
          {
            // Show only a '0', that the user don't get upset...
            this.txtZabetrag.Text = "0";
            this.txtZabetrag.SetFocus();
            this.isManuell = true;
            this.isFirstInput = true;
            return;
          }
          else
          {
            // A leading minus stands alone and first-input mode ends, so the next digit is
            // appended: "-" then 5 gives "-5".
            if (((Button)sender).Text == "-")
            {
              // First char is a '-': show it alone and wait for the numbers
              this.txtZabetrag.Text = ((Button)sender).Text;
              this.txtZabetrag.SetFocus();
              this.isManuell = true;
              this.isFirstInput = false;
              return;
            }
            else
            {
              // Here is the real input...
              this.txtZabetrag.Text = String.Empty;
              this.isFirstInput = false;
            }
          }
        }

        // A later minus is moved to the front: text "5" becomes "-5", the append below makes
        // "-5-", which fails to parse and is rolled back to "-5". A second minus is ignored.
        if (((Button)sender).Text == "-")
        {
          if ((this.txtZabetrag.Text.Contains("-")))
            return;

          // Allow '-'t only at beginning of the text string
          this.txtZabetrag.Text = this.txtZabetrag.Text.Insert(0, ((Button)sender).Text);
        }

        // Machen wir aus dem String ein Gleitkommawert
        this.isManuell = true;
        // The text from before the append is kept so that any key making the value unparsable,
        // such as a second decimal separator, is undone.
        string _temp_eau_text = this.txtZabetrag.Text;
        double _eau_value = 0;
        this.txtZabetrag.Text = this.txtZabetrag.Text + ((Button)sender).Text.ToString();

        if (!Double.TryParse(this.txtZabetrag.Text, out _eau_value))
        {
          // Ups das ist kein richtiger Wert. Also zurück setzen...
          this.txtZabetrag.Text = _temp_eau_text;
        }
      }
    }

    /// <summary>
    /// Every showing starts with the payment-type list (isWae false) and unlocks replies before the
    /// data is reloaded.
    /// </summary>
    private void frmAndereZA_Shown(object sender, EventArgs e)
    {
      isWae = false;
      isZart = false;
      _isInAction = false;
      isWindowShown = true;

      // After input waited the first char - and additional you don't know,
      // what was inputted before you entered this form...
      this.isFirstInput = true;

      RefreshDisplay(_omdaten);
    }

    /// <summary>
    /// Clears isWindowShown and hides; the Hidden handler clears the flag as well.
    /// </summary>
    public void CloseAndereZa()
    {
      isWindowShown = false;
      this.Hide();
    }

    private void frmAndereZA_PostbackComplete(object sender, EventArgs e)
    {
      bool isZaschluss = false;
      double Wert = 0;
      string zaBetrag = string.Empty;
      string pmSign = "+";

      // Only the first postback after a refresh sends a reply; _isInAction is not reset here, so
      // later postbacks are ignored until Shown or RefreshDisplay.
      if (_isInAction)
        return;

      _isInAction = true;

      try
      {
        // When clsVariablen.schweiz is set, commas become dots before parsing, matching the "."
        // shown on the comma key.
        if (clsVariablen.schweiz)
        {
          // We need the '.' and not the ',' (dot and not comma).
          // This will convert all ',' into '.'...
          if (this.txtZabetrag.Text.Contains(","))
          {
            this.txtZabetrag.Text = this.txtZabetrag.Text.Replace(',', '.');
          }
        }

        // A payment-type pick sends the typed amount only if the keypad was used; otherwise it
        // sends a zero amount. If the text does not parse, zaBetrag stays empty.
        if (isListClicked)
        {
          if (double.TryParse(txtZabetrag.Text, out Wert))
          {

            // If we input the value actually, then pass the signed value.
            // Otherwise it will always return a positive value, despite the original
            // value is negative.
            if (this.isManuell)
            {
              if (Wert < 0)
                pmSign = "-";

              // OMAN has a strange internal format: +|000075706| = 757,06.
              // There must also be the signs.
              // Don't pass format "F2" formatted value, because it will set a ',' char,
              // and this format is uncomprehensible for the POS...

              int _wert = System.Math.Abs((int)System.Math.Round((Wert * 100)));
              // Example: -12.5 gives -1250 cents; its absolute value is padded to nine digits and
              // the sign goes in front, giving "-|000001250|".
              zaBetrag = pmSign + "|" + string.Format("{0:D9}", _wert) + "|";
            }
            else
            {
              // If we didn't input our value, pass '0'...
              zaBetrag = "+|" + string.Format("{0:D9}", 0) + "|";
            }
          }
        }
        else
        {
          
          // The OK path sends whatever the field holds, which RefreshDisplay prefilled with the
          // current pay amount; unparsable text leaves zaBetrag empty.
          if (double.TryParse(txtZabetrag.Text, out Wert))
          {
            if (Wert < 0)
              pmSign = "-";

            // OMAN has a strange internal format: +|000075706| = 757,06.
            // There must also be the signs.
            // Don't pass format "F2" formatted value, because it will set a ',' char,
            // and this format is uncomprehensible for the POS...
            int _wert = System.Math.Abs((int)System.Math.Round((Wert * 100)));
            zaBetrag = pmSign + "|" + string.Format("{0:D9}", _wert) + "|";
          }
        }


        if (isListClicked)
        {
          isListClicked = false;
          // A ZART reply is the entry's tag, "|", then the amount; for example, tag T with no
          // keypad input gives "T|+|000000000|".
          zaBetrag = _zaart + zaBetrag;
          OrdermanFilePCOM.WriteOrdermanFile("ZART", zaBetrag, _ws);
        }
        else
        {
          OrdermanFilePCOM.WriteOrdermanFile("OK", zaBetrag, _ws);
        }
      }
      catch (Exception Exc)
      {
        // Any failure while building or writing the reply sends "C" and hides the form.
        OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
        Hide();
      }
    }

    private void frmAndereZA_Hidden(object sender, EventArgs e)
    {
      isWindowShown = false;
    }

    protected override void OnLoad()
    {
      btnWae.Click += new System.EventHandler(this.btnWae_Click);
      btnZA.Click += new System.EventHandler(this.btnZA_Click);
      btnOK.Click += new System.EventHandler(this.btnOK_Click);
      btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
      btnAlteWerte.Click += new System.EventHandler(this.btnAlteWerte_Click);
      // List picks from either list go to listItems_CellButtonClick, which uses isWae to tell
      // currencies from payment types.
      listItems.CellButtonClick += new EventHandler<ListCellButtonClickEventArgs>(listItems_CellButtonClick);
      isWae = false;
      isZart = false;
      listItems.Visible = true;
    }

    public void RefreshDisplay(OrdermanDaten omdaten)
    {
      // Taking new data unlocks replies and resets keypad state, so the next digit replaces the
      // prefilled amount.
      _omdaten = omdaten;
      _isInAction = false;

      // Set the flag to initial state
      this.isManuell = false;
      this.isFirstInput = true;

      pnZa.Visible = true;

      string[] First_data;
      string[] Second_data;

      // The first record holds the totals and tender rows 1-4, the second holds rows 5-8; with an
      // empty list nothing is redrawn.
      if (omdaten.OMList.Count > 0)
      {
        First_data = clsHelpFunc.SplittData(omdaten.OMList[0]);
        Second_data = clsHelpFunc.SplittData(omdaten.OMList[1]);
      }
      else
        return;

      btnZA.Text = "Zahlungsart";
      btnWae.Text = "Währung";

      try
      {
        string pmSign = First_data[1].Trim();
        // Amounts arrive as unsigned cents with a separate sign field: sign "-" and "075706" give
        // -757.06.
        double RemainingAmt = double.Parse(First_data[2].Trim()) / 100;
        if (pmSign == "-") RemainingAmt = RemainingAmt * -1;

        lblRebetrag.Text = String.Format("{0:F2}", RemainingAmt);

        pmSign = First_data[3].Trim();
        double _CurrPayAmt = double.Parse(First_data[4].Trim()) / 100;
        if (pmSign == "-") _CurrPayAmt = _CurrPayAmt * -1;

        // The current pay amount is also prefilled into the amount field, and the OK path sends it
        // back unchanged if no key is pressed.
        vglzabetr = _CurrPayAmt;
        txtZabetrag.Text = String.Format("{0:F2}", _CurrPayAmt);
        double _euchgrate = double.Parse(First_data[5].Trim()) / 1000000;
        string ST1 = First_data[6].Trim();
        string ST2 = First_data[7].Trim();

        lblZaart.Text = ST1;
        Label373.Text = ST2;

        // Each tender row uses six consecutive fields: currency, type name, amount sign, amount in
        // cents, quantity sign, quantity; rows 1-4 start at fields 8, 14, 20 and 26.
        lblWae1.Text = First_data[8].Trim();
        int TendQty = int.Parse(First_data[13]);
        pmSign = First_data[12];
        if (pmSign == "-") TendQty = TendQty * -1;
        // A non-zero quantity is appended to the name: sign "-" and quantity 2 give the name
        // followed by " -2x".
        if (TendQty != 0)
        {
          lblZart1.Text = First_data[9].Trim() + " " + TendQty.ToString() + "x";
        }
        else
          lblZart1.Text = First_data[9].Trim();
        pmSign = First_data[10].Trim();
        // StrToDbl yields 0 for unparsable text, so such a row shows an empty amount label.
        double TendAmt = StrToDbl(First_data[11].Trim());
        if (pmSign == "-") TendAmt = TendAmt * -1;
        if (TendAmt != 0)
        {
          lblZabetr1.Text = String.Format("{0:F2}", TendAmt);
        }
        else
          lblZabetr1.Text = string.Empty;

        lblWae2.Text = First_data[14].Trim();
        TendQty = int.Parse(First_data[19]);
        pmSign = First_data[18];
        if (pmSign == "-") TendQty = TendQty * -1;
        if (TendQty != 0)
        {
          lblZart2.Text = First_data[15].Trim() + " " + TendQty.ToString() + "x";
        }
        else
          lblZart2.Text = First_data[15].Trim();
        pmSign = First_data[16].Trim();
        TendAmt = StrToDbl(First_data[17].Trim());
        if (pmSign == "-") TendAmt = TendAmt * -1;
        if (TendAmt != 0)
        {
          lblZabetr2.Text = String.Format("{0:F2}", TendAmt);
        }
        else
          lblZabetr2.Text = string.Empty;

        lblWae3.Text = First_data[20].Trim();
        TendQty = int.Parse(First_data[25]);
        pmSign = First_data[24];
        if (pmSign == "-") TendQty = TendQty * -1;
        if (TendQty != 0)
        {
          lblZart3.Text = First_data[21].Trim() + " " + TendQty.ToString() + "x";
        }
        else
          lblZart3.Text = First_data[21].Trim();
        pmSign = First_data[22].Trim();
        TendAmt = StrToDbl(First_data[23].Trim());
        if (pmSign == "-") TendAmt = TendAmt * -1;
        if (TendAmt != 0)
        {
          lblZabetr3.Text = String.Format("{0:F2}", TendAmt);
        }
        else
          lblZabetr3.Text = string.Empty;

        lblWae4.Text = First_data[26].Trim();
        TendQty = int.Parse(First_data[31]);
        pmSign = First_data[30];
        if (pmSign == "-") TendQty = TendQty * -1;
        if (TendQty != 0)
        {
          lblZart4.Text = First_data[27].Trim() + " " + TendQty.ToString() + "x";
        }
        else
          lblZart4.Text = First_data[27].Trim();
        pmSign = First_data[28].Trim();
        TendAmt = StrToDbl(First_data[29].Trim());
        if (pmSign == "-") TendAmt = TendAmt * -1;
        if (TendAmt != 0)
        {
          lblZabetr4.Text = String.Format("{0:F2}", TendAmt);
        }
        else
          lblZabetr4.Text = string.Empty;

        // Rows 5-8 use the same six-field layout in Second_data, starting at fields 0, 6, 12 and
        // 18; an empty second record leaves those labels untouched.
        if (Second_data.Length != 0)
        {
          lblWae5.Text = Second_data[0].Trim();
          TendQty = int.Parse(Second_data[5]);
          pmSign = Second_data[4];
          if (pmSign == "-") TendQty = TendQty * -1;
          if (TendQty != 0)
          {
            lblZart5.Text = Second_data[1].Trim() + " " + TendQty.ToString() + "x";
          }
          else
            lblZart5.Text = Second_data[1].Trim();
          pmSign = Second_data[2].Trim();
          TendAmt = StrToDbl(Second_data[3].Trim());
          if (pmSign == "-") TendAmt = TendAmt * -1;
          if (TendAmt != 0)
          {
            lblZabetr5.Text = String.Format("{0:F2}", TendAmt);
          }
          else
            lblZabetr5.Text = string.Empty;

          lblWae6.Text = Second_data[6].Trim();
          TendQty = int.Parse(Second_data[11]);
          pmSign = Second_data[10];
          if (pmSign == "-") TendQty = TendQty * -1;
          if (TendQty != 0)
          {
            lblZart6.Text = Second_data[7].Trim() + " " + TendQty.ToString() + "x";
          }
          else
          {
            lblZart6.Text = Second_data[7].Trim();
          }
          pmSign = Second_data[8].Trim();
          TendAmt = StrToDbl(Second_data[9].Trim());
          if (pmSign == "-") TendAmt = TendAmt * -1;
          if (TendAmt != 0)
          {
            lblZabetr6.Text = String.Format("{0:F2}", TendAmt);
          }
          else
            lblZabetr6.Text = string.Empty;

          lblWae7.Text = Second_data[12].Trim();
          TendQty = int.Parse(Second_data[17]);
          pmSign = Second_data[16];
          if (pmSign == "-") TendQty = TendQty * -1;
          if (TendQty != 0)
          {
            lblZart7.Text = Second_data[13].Trim() + " " + TendQty.ToString() + "x";
          }
          else
            lblZart7.Text = Second_data[13].Trim();
          pmSign = Second_data[14].Trim();
          TendAmt = StrToDbl(Second_data[15].Trim());
          if (pmSign == "-") TendAmt = TendAmt * -1;
          if (TendAmt != 0)
          {
            lblZabetr7.Text = String.Format("{0:F2}", TendAmt);
          }
          else
            lblZabetr7.Text = string.Empty;

          lblWae8.Text = Second_data[18].Trim();
          TendQty = int.Parse(Second_data[23]);
          pmSign = Second_data[22];
          if (pmSign == "-") TendQty = TendQty * -1;
          if (TendQty != 0)
          {
            lblZart8.Text = Second_data[19].Trim() + " " + TendQty.ToString() + "x";
          }
          else
            lblZart8.Text = Second_data[19].Trim();
          pmSign = Second_data[20].Trim();
          TendAmt = StrToDbl(Second_data[21].Trim());
          if (pmSign == "-") TendAmt = TendAmt * -1;
          if (TendAmt != 0)
          {
            lblZabetr8.Text = String.Format("{0:F2}", TendAmt);
          }
          else
            lblZabetr8.Text = string.Empty;
        }
        // Unless the currency list is active, the payment-type list is reloaded, which also sets
        // isZart.
        if (!isWae)
          btnZA_Click(null, null);
      }
      catch (Exception Exc)
      {
        // A malformed record, such as a missing field or an unparsable number, sends "C" and hides
        // the form.
        OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
        Hide();
      }
      finally
      {
        // Focus returns to the amount field whether or not loading succeeded.
        txtZabetrag.SetFocus();
      }
    }

    /// <summary>
    /// A currency pick writes WAE at once with the tag plus "|". A payment-type pick sets
    /// isListClicked and posts back, so PostbackComplete sends ZART with the amount. Both list
    /// flags are cleared afterwards, so the next refresh shows payment types again.
    /// </summary>
    private void listItems_CellButtonClick(object sender, ListCellButtonClickEventArgs e)
    {
      try
      {
        string cmd = "WAE";
        // Entries without a tag only clear the flags.
        if (e.Item.Tag != null)
        {
          string Value = e.Item.Tag.ToString() + "|";
          _zaart = Value;
          if (isWae)
          {
            cmd = "WAE";
            OrdermanFilePCOM.WriteOrdermanFile(cmd, Value, _ws);
          }
          else
          {
            isListClicked = true;
            if (isZart)
              cmd = "ZART";
            DoPostback();
          }
        }
        isWae = false;
        isZart = false;
        isListOpen = false;
      }
      catch
      {
        throw;
      }
    }

    /// <summary>
    /// Converts cents text to currency units rounded to two places, so "75706" gives 757.06; any
    /// parse failure, including null, returns 0.
    /// </summary>
    public static double StrToDbl(string _value)
    {
      try
      {
        return Math.Round(double.Parse(_value) / 100, 2);
      }
      catch
      {
        return 0;
      }
    }


    /// <summary>
    /// Cancel is sent once per refresh; the guard ignores further taps.
    /// </summary>
    private void btnCancel_Click(object sender, EventArgs e)
    {
      if (_isInAction)
        return;
      _isInAction = true;
      OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
      Hide();
    }

    private void btnOK_Click(object sender, EventArgs e)
    {
      // The reply is built in PostbackComplete; isListClicked is false here, so it is an OK reply.
      DoPostback();
    }

    /// <summary>
    /// Fills the list with payment types from ListZART. Each cell shows the entry trimmed, while
    /// its Tag keeps the untrimmed string that is later sent back.
    /// </summary>
    private void btnZA_Click(object sender, EventArgs e)
    {
      listItems.Group.Clear();
      foreach (string str in _omdaten.ListZART)
      {
        ListItem item = new ListItem(listItems.Group.Definition);
        item.Cells[0].Value = str.Trim();
        item.Tag = str;
        listItems.Group.Add(item);
      }
      isListOpen = true;
      isZart = true;
      isWae = false;
    }

    /// <summary>
    /// Does the same with currencies from ListZWAE; a pick from this list writes WAE instead of
    /// posting back.
    /// </summary>
    private void btnWae_Click(object sender, EventArgs e)
    {
      listItems.Group.Clear();
      foreach (string str in _omdaten.ListZWAE)
      {
        ListItem item = new ListItem(listItems.Group.Definition);
        item.Cells[0].Value = str.Trim();
        item.Tag = str;
        listItems.Group.Add(item);
      }
      isListOpen = true;
      isWae = true;
      isZart = false;
    }

    /// <summary>
    /// Requests the old values with "ALT" without hiding; the guard stays set until the next
    /// RefreshDisplay or Shown.
    /// </summary>
    private void btnAlteWerte_Click(object sender, EventArgs e)
    {
      if (_isInAction)
        return;
      _isInAction = true;
      isZart = false;
      isWae = false;
      OrdermanFilePCOM.WriteOrdermanFile("ALT", _ws);
    }

    protected override string GetResourceFormName()
    {
      return "frmAndereZA";
    }

  }
}
