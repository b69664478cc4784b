/*
 * Lets the user pick how many of each side item in a group to add, within a minimum and maximum
 * total, and writes the result back through OrdermanFilePCOM. OnShown reads each line of
 * _omdaten.OMList as split fields (tag, name, price, minimum, maximum and two fields that form the
 * cache key). It either reuses a RecordSet cached in _omdaten.RecBeilGr under that key, or builds
 * one, caches it and downloads it to the device. Taps on cell 2 of a row add one, taps on cell 1
 * remove one, and _gesamtAnzahl keeps the running total across rows. OK writes every row's count
 * and tag; Cancel writes C.
 */
using System;
using System.Collections.Generic;

using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;
using ORDERMAN.OmanDRV.Hermes.Data;
using ORDERMAN.OmanDRV.Hermes.DataItems;
using ORDERMAN.OmanDRV.Hermes.Input;
using ORDERMAN.OmanDRV.Hermes.Messages.FidoMessages;

using NLog;

namespace KassePelrivexOrdermanSol.HermesForms
{
    class frmBeilagenGruppe : PopupForm
    {
        private List lstBeil;
        private Button btnOK;
        private Button btnCancel;
        private Label Label487;
        /// <summary>
        /// Set by the first OK or Cancel so that later presses do nothing; OnShown clears it.
        /// </summary>
        private bool _isInAction = false;
        private string _ws = string.Empty;
        private OrdermanDaten _omdaten = null;
        private IHermesDevice _device = null;
        private int _maxAnzahl = 0;
        private int _minAnzahl = 0;
        /// <summary>
        /// Sum of the counts in cell 2 of all rows, kept in step by the tap handler and reset on
        /// show.
        /// </summary>
        private int _gesamtAnzahl = 0;

        public frmBeilagenGruppe(
            IHermesDevice device, string ws, OrdermanDaten omdaten)
            : base(device)
        {
            _omdaten = omdaten;
            _ws = ws;
            _device = device;
        }

        protected override void OnLoad()
        {
            btnCancel.Click += new EventHandler(btnCancel_Click);
            btnOK.Click +=new EventHandler(btnOK_Click);
            lstBeil.CellButtonClick +=new EventHandler<ListCellButtonClickEventArgs>(lstBeil_CellButtonClick);
            btnCancel.Click += new EventHandler(btnCancel_Click);
            btnOK.Click += new EventHandler(btnOK_Click);
            if (_omdaten.RecBeilGr == null)
                _omdaten.RecBeilGr = new Dictionary<string, RecordSet>();
        }

        void lstBeil_CellButtonClick(object sender, ListCellButtonClickEventArgs e)
        {
            int anzahl = 0;
	        // Cell 2 is the count: a tap adds one, and an empty cell counts as zero.
	        if (e.CellIndex == 2)
	        {
                anzahl = 0;
		        if (string.IsNullOrEmpty(e.Item.Cells[e.CellIndex].Value.ToString()))
		        {
			        anzahl++;
			        _gesamtAnzahl++;
                    // With max 3 and a total already at 3, the tap raises the total to 4, which is
                    // undone, and the cell and OK button stay as they were.
                    if (_gesamtAnzahl > _maxAnzahl)
                    {
                        _gesamtAnzahl--;
                        return;
                    }
		        }
		        else
		        {
			        anzahl = int.Parse(e.Item.Cells[e.CellIndex].Value.ToString());
                    anzahl++;
                    _gesamtAnzahl++;
			        if (_gesamtAnzahl > _maxAnzahl)
                    {
                        _gesamtAnzahl--;
				        return;
                    }
		        }

                // OK appears once the total reaches the minimum; with min 2 it shows after the
                // second tap, in any rows.
                if (_gesamtAnzahl >= _minAnzahl)
			        btnOK.Visible = true;
		        else
			        btnOK.Visible = false;

		        if (anzahl > 0)
		        {
			        e.Item.Cells[e.CellIndex].Value = anzahl.ToString();
		        }
	        }
	        // Cell 1 acts as the minus button for the row's count in cell 2; an empty count cannot
	        // go lower.
	        if (e.CellIndex == 1)
	        {
		        int anzahl2 = 0;
		        if (string.IsNullOrEmpty(e.Item.Cells[2].Value.ToString()))
		        {
			        return;
		        }
		        anzahl2 = int.Parse(e.Item.Cells[2].Value.ToString());
		        anzahl2--;
                _gesamtAnzahl--;
		        if (_gesamtAnzahl >= _minAnzahl)
		        {
                    // A total of zero hides OK even when the minimum is 0, so nothing can be
                    // confirmed without a choice.
                    if (_gesamtAnzahl == 0)
                        btnOK.Visible = false;
                    else
                        btnOK.Visible = true;
		        }
		        else
			        btnOK.Visible = false;
		        // A count back at zero is shown as an empty cell, the same as a row that was never
		        // tapped.
		        if (anzahl2 == 0)
		        {
			        e.Item.Cells[2].Value = string.Empty;
		        }
		        else
			        e.Item.Cells[2].Value = anzahl2.ToString();
	        }
        }

        protected override void OnShown()
        {
            _isInAction = false;
            _gesamtAnzahl = 0;
            // Stays true while the popup is open; OK and Cancel set it back to false.
            _omdaten.BeilGruppeNoBon = true;
	        // Used as the key only when OMList is empty; otherwise the last line decides, e.g.
	        // field 8 "12" and field 7 "3" give "A123".
	        string guid = "AR00000";
	        foreach (string beilstr in _omdaten.OMList)
	        {
                String[] elembeil = clsHelpFunc.SplittData(beilstr);
                string so = elembeil[7].Trim();
                string gr = elembeil[8].Trim();
                guid = "A" + gr + so;
	        }

	        try
	        {
		        lstBeil.Group.Clear();
                if (_omdaten.RecBeilGr.ContainsKey(guid))
                {
                    RecordSet r = _omdaten.RecBeilGr[guid];
                    if (r.Count > 0)
                    {
                        lstBeil.Group.Append(r);
                    }
                    foreach (string beilstr in _omdaten.OMList)
                    {
                        string[] elembeil = clsHelpFunc.SplittData(beilstr);
                        // On a reused list the minimum and maximum come from the first line only,
                        // then the loop stops.
                        _minAnzahl = int.Parse(elembeil[5]);
                        _maxAnzahl = int.Parse(elembeil[6]);
                        break;
                    }
                }
                else
                {
                    RecordSet wsrec;
                    // The shared counter is raised before use, so each new RecordSet gets a number
                    // one higher than the last.
                    wsrec = new RecordSet(++_omdaten.RecCounterBeil, lstBeil.Group.Definition, guid);
                    foreach (string beilstr in _omdaten.OMList)
                    {
                        String[] elembeil = clsHelpFunc.SplittData(beilstr);
                        string beilname = elembeil[1].Trim();
                        double bpreis = clsHelpFunc.GetDoubleFromString(elembeil[2]);
                        // Each line overwrites these, so the last line's minimum and maximum stay
                        // in effect for a newly built list.
                        _minAnzahl = int.Parse(elembeil[5]);
                        _maxAnzahl = int.Parse(elembeil[6]);

                        Record item = new Record(lstBeil.Group.Definition);
                        item.Cells[0].Value = beilname;
                        if (bpreis > 0)
                        {
                            // Prices above zero show with two decimal places; zero or less leaves
                            // the cell empty.
                            item.Cells[1].Value = string.Format("{0:F2}", bpreis);
                        }
                        else
                            item.Cells[1].Value = string.Empty;
                        item.Cells[2].Value = string.Empty;
                        item.Tag = elembeil[0].Trim();
                        wsrec.Add(item);
                    }
                    // The new set is cached in RecBeilGr, then downloaded to the device and
                    // transmitted.
                    _omdaten.RecBeilGr.Add(wsrec.Name, wsrec);
                    _device.Data.Download(wsrec);
                    _device.Transmit();
                    if (wsrec.Count > 0)
                    {
                        lstBeil.Group.Append(wsrec);
                    }
                }
		        btnOK.Visible = false;
		        // Cancel is offered only when the minimum is 0; with a minimum, the user must
		        // reach it and press OK.
		        if (_minAnzahl == 0)
			        btnCancel.Visible = true;
		        else
			        btnCancel.Visible = false;
	        }
	        catch (Exception ex)
	        {
		        clsVariablen._logger.ErrorException("FillBeilagenListe", ex);
		        // A list that cannot be built is cancelled at once, so the till gets a C.
		        btnCancel_Click(this, EventArgs.Empty);
	        }
	        base.OnShown();
        }

        void btnOK_Click(object sender, EventArgs e)
        {
            if (_isInAction)
                return;
            _isInAction = true;
	        List<string> actions = new List<string>();
	        foreach (ListItem item in lstBeil.Group)
	        {
		        int anzahl = 0;
		        if (!string.IsNullOrEmpty(item.Cells[2].Value.ToString()))
		        {
			        anzahl = int.Parse(item.Cells[2].Value.ToString());
		        }
		        // Every row is written, untouched ones as 00000; a count of 2 with tag X gives
		        // "00002|X|".
		        string strAktion = string.Format("{0:D5}", anzahl) + "|" + item.Tag.ToString() + "|";
		        actions.Add(strAktion);
	        }
            OrdermanFilePCOM.WriteOrdermanFile("OK", actions, _ws);
            _omdaten.BeilGruppeNoBon = false;
            this.Hide();
        }

        void btnCancel_Click(object sender, EventArgs e)
        {
            if (_isInAction)
                return;
            _isInAction = true;
            OrdermanFilePCOM.WriteOrdermanFile("C", _ws);
            _omdaten.BeilGruppeNoBon = false;
            this.Hide();
        }

        protected override string GetResourceFormName()
        {
            return "frmBeilagenGruppe";
        }
    }
}
