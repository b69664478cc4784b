/*
 * Builds a menu of function buttons from "KEY|label" strings and sends the chosen button's command
 * for workstation _ws through OrdermanFilePCOM.WriteOrdermanFile before destroying itself. The
 * constructor parses the list into a flag and a label for each known key. OnLoad puts each
 * button's command string in its Tag, shows only the buttons whose key appeared, selects the
 * active card and wires the handlers. The card button cycles through the cards in
 * clsVariablen.hashKarteList and updates _omdaten; the next function tap saves the chosen short
 * name to KarteLautEinstellungen and, from the back button, reports a changed card. _isInAction
 * lets only the first tap write.
 */
using System;
using System.Collections.Generic;
using ORDERMAN.OmanDRV.Hermes.Data;
using ORDERMAN.OmanDRV.Hermes.Forms;
using ORDERMAN.OmanDRV.Hermes.Media;
using ORDERMAN.OmanDRV.Hermes;
using System.Collections;


namespace KassePelrivexOrdermanSol.HermesForms
{
    class frmFunktionen : ORDERMAN.OmanDRV.Hermes.Forms.Form
    {
        private string _ws;
        private bool _zeit = false;
        private bool _ar = false;
        private bool _pdruck = false;
        private bool _bonst = false;
        private bool _ende = false;
        private bool _busbon = false;
        private bool _karte = false;
        private bool _kartei = false;
        private bool _tiuebg = false;
        private bool _tiuebn = false;
        private bool _pon = false;
        private bool _poff = false;
        /// <summary>
        /// _parameter keeps the constructor's list; _lstKarten holds the card keys once OnLoad
        /// finds a card name and stays null otherwise.
        /// </summary>
        List<string> _parameter;
        List<string> _lstKarten;
        private string sAr;
        private string szeit;
        private string spdruck;
        private string sbonst;
        private string sende;
        private string sbusbon;
        private string skartei;
        private string stiuebg;
        private string stiuebn;
        private string spon;
        private string spoff;
        private OrdermanDaten _omdaten;
        private bool _isInAction = false;
        private int _oldIndex = -1;
        /// <summary>
        /// Position in _lstKarten of the card shown on btnKarte; btnKarte_Click advances it and
        /// wraps it to 0.
        /// </summary>
        private int _kartenIndex = 0;
        /// <summary>
        /// Short name of the chosen card; it starts as the settings value, follows each card change
        /// and is written back to KarteLautEinstellungen on a function tap.
        /// </summary>
        private string karteKurzBez = string.Empty;
        /// <summary>
        /// Settings value at load; if the short name ends up equal to it, btnFunktion_Click clears
        /// KarteChanged, so cycling back to the starting card counts as no change.
        /// </summary>
        private string vglKarte = string.Empty;

        #region Designer-Felder

        private Button btnArtikel;
        private Button btnZeit;
        private Button btnBons;
        private Button btnBonsteuerung;
        private Button btnBusBons;
        private Button btnEnde;
        private Button btnBack;
        private Button btnKarte;
        private List lstKarte;
        private Button btnKartei;
        private Button btnTiuebg;
        private Button btnTiuebn;
		private Label lblFnkInfo;
		private Button btnPonoff;

        #endregion


        public frmFunktionen(IHermesDevice device, string ws, List<string> list, OrdermanDaten omdaten)
            : base(device)
        {
            _kartenIndex = 0;
            _ws = ws;
            _parameter = list;
            _omdaten = omdaten;
            foreach (string s in list)
            {
                // Example: "ZEIT|Label" sets _zeit and sets szeit to "Label". Only the key is
                // trimmed, unknown keys are ignored and a repeated key keeps its last label. Every
                // key except KARTE reads help[1], which needs a "|" in the entry.
                string[] help = s.Split('|');

                switch (help[0].Trim())
                {
                    case "AR":
                        _ar = true;
                        sAr = help[1];
                        break;
                    case "ZEIT":
                        _zeit = true;
                        szeit = help[1];
                        break;
                    case "PDRUCK":
                        _pdruck = true;
                        spdruck = help[1];
                        break;
                    case "BONST":
                        _bonst = true;
                        sbonst = help[1];
                        break;
                    case "ENDE":
                        _ende = true;
                        sende = help[1];
                        break;
                    case "BUSBON":
                        _busbon = true;
                        sbusbon = help[1];
                        break;
                    case "KARTE":
                        _karte = true;
                        break;
                    case "GADISP":
                        _kartei = true;
                        skartei = help[1];
                        break;
                    case "TIUEBG":
                        _tiuebg = true;
                        stiuebg = help[1];
                        break;
                    case "TIUEBN":
                        _tiuebn = true;
                        stiuebn = help[1];
                        break;
					case "PON":
						_pon = true;
						spon = help[1];
						break;
					case "POFF":
						_poff = true;
						spoff = help[1];
						break;
                    default:
                        break;
                }
            }
        }

        protected override void OnLoad()
        {
            vglKarte = _omdaten.KarteLautEinstellungen;
            karteKurzBez = _omdaten.KarteLautEinstellungen;
		    _kartenIndex = 0;
            lstKarte.Visible = false;
            _oldIndex = -1;
            // Each Tag is the command string that btnFunktion_Click writes; btnBack sends "OK" and
            // btnEnde sends "ENDE", unless a card change turns the back tap into "T-AR".
            btnArtikel.Tag = "T-AR";
            btnZeit.Tag = "T-ZEIT";
            btnBons.Tag = "T-PDRUCK";
            btnBonsteuerung.Tag = "T-BONST";
            btnBusBons.Tag = "T-BUSBON";
            btnBack.Tag = "OK";
            btnEnde.Tag = "ENDE";
            btnKartei.Tag = "T-GADISP";
            btnTiuebg.Tag = "T-TIUEBG";
            btnTiuebn.Tag = "T-TIUEBN";
			// btnPonoff has its own handler, which writes "T-PON" or "T-POFF" and ignores this
			// Tag.
			btnPonoff.Tag = "T-";

            if (_ar)
            {
                btnArtikel.Visible = true;
                btnArtikel.Text = sAr;
            }
            else
                btnArtikel.Visible = false;
            
            if (_zeit)
            {
                btnZeit.Visible = true;
                btnZeit.Text = szeit;
            }
            else
                btnZeit.Visible = false;
            
            if (_pdruck)
            {
                btnBons.Visible = true;
                btnBons.Text = spdruck;
            }
            else
                btnBons.Visible = false;
            
            if (_bonst)
            {
                btnBonsteuerung.Visible = true;
                btnBonsteuerung.Text = sbonst;
            }
            else
                btnBonsteuerung.Visible = false;
            
            if (_ende)
            {
                btnEnde.Visible = true;
                btnEnde.Text = sende;
            }
            else
                btnEnde.Visible = false;
            
            if (_busbon)
            {
                btnBusBons.Visible = true;
                btnBusBons.Text = sbusbon;
            }
            else
                btnBusBons.Visible = false;

            if (_kartei)
            {
                btnKartei.Visible = true;
                btnKartei.Text = skartei;
            }
            else
                btnKartei.Visible = false;

            if (_tiuebg)
            {
                btnTiuebg.Visible = true;
                btnTiuebg.Text = stiuebg;
            }
            else
                btnTiuebg.Visible = false;

            if (_tiuebn)
            {
                btnTiuebn.Visible = true;
                btnTiuebn.Text = stiuebn;
            }
            else
                btnTiuebn.Visible = false;

            // When both POFF and PON are configured, the button shows the POFF label, and
            // btnPonoff_Click then writes both commands, PON first.
            if (_poff)
            {
                btnPonoff.Visible = true;
                btnPonoff.Text = spoff;
            }
            else
            {
                if (_pon)
                {
                    btnPonoff.Visible = true;
                    btnPonoff.Text = spon;
                }
                else
                    btnPonoff.Visible = false;
            }

            if (_karte)
            {
                btnKarte.Visible = true;
            }
            else
            {
                btnKarte.Visible = false;
            }

            if (_karte)
            {
				// The short name from the settings is mapped to a card key, and the
				// hashKarteList key equal to that value becomes the active card.
				if (!string.IsNullOrEmpty(_omdaten.KarteLautEinstellungen))
				{
					if (clsVariablen.hashKarteKurzBez.Contains(_omdaten.KarteLautEinstellungen))
					{
						string hashkarte = clsVariablen.hashKarteKurzBez[_omdaten.KarteLautEinstellungen].ToString();
						// The first key whose text equals the mapped value supplies the card table
						// and Kartennamen; if none matches, Kartennamen keeps whatever _omdaten
						// already held.
						foreach (DictionaryEntry entry in clsVariablen.hashKarteList)
						{
							if (entry.Key.ToString() == hashkarte)
							{
								_omdaten.HashTabKarte = (Hashtable)entry.Value;
								_omdaten.Kartennamen = entry.Key.ToString();
								break;
							}
						}
					}
				}

                if (_omdaten.Kartennamen != null)
                {
                    // Substring(2) drops the first two characters of the card key for display, so
                    // a key "01Name" shows as "Karte: Name".
                    btnKarte.Text = "Karte: " + _omdaten.Kartennamen.Substring(2);
                    btnKarte.Tag = string.Empty;
                    int count = 0;
                    _lstKarten = new List<string>();
                    // _lstKarten records the keys in the Hashtable's enumeration order, which is
                    // unspecified, and _kartenIndex becomes the position of the current card in
                    // that list.
                    foreach (DictionaryEntry entry in clsVariablen.hashKarteList)
                    {
                        _lstKarten.Add(entry.Key.ToString());
                        if (entry.Key.ToString() == _omdaten.Kartennamen)
                            _kartenIndex = count;
                        count++;
                    }
                }
                else
                {
                    // The "EMPTY" tag makes btnKarte_Click return at once, which matters because
                    // _lstKarten is never built on this path.
                    btnKarte.Text = "Keine Karte";
                    btnKarte.Tag = "EMPTY";
                }
            }

            btnArtikel.Click += new EventHandler(btnFunktion_Click);
            btnBack.Click += new EventHandler(btnFunktion_Click);
            btnZeit.Click += new EventHandler(btnFunktion_Click);
            btnBonsteuerung.Click += new EventHandler(btnFunktion_Click);
            btnBons.Click += new EventHandler(btnFunktion_Click);
            btnEnde.Click += new EventHandler(btnFunktion_Click);
            btnBusBons.Click += new EventHandler(btnFunktion_Click);
            btnKarte.Click += new EventHandler(btnKarte_Click);
            btnKartei.Click += new EventHandler(btnFunktion_Click);
            btnTiuebg.Click += new EventHandler(btnFunktion_Click);
            btnTiuebn.Click += new EventHandler(btnFunktion_Click);
			btnPonoff.Click += new EventHandler(btnPonoff_Click);
            lblFnkInfo.Text = _omdaten.Bedienername + " WS: " + _ws;
            _isInAction = false;
        }

		/// <summary>
		/// Uses the same single-tap guard as the other buttons; the button is only visible when PON
		/// or POFF is set, so at least one command is written before Destroy.
		/// </summary>
		private void btnPonoff_Click(object sender, EventArgs e)
		{
			if (_isInAction)
				return;
			_isInAction = true;
			if (_pon)
			{
				OrdermanFilePCOM.WriteOrdermanFile("T-PON", _ws);
			}
			if (_poff)
			{
				OrdermanFilePCOM.WriteOrdermanFile("T-POFF", _ws);
			}
			this.Destroy();
		}

        private void lstKarte_CellButtonClick(object sender, ListCellButtonClickEventArgs e)
        {
          
        }

        private void btnKarte_Click(object sender, EventArgs e)
        {
            if (btnKarte.Tag.ToString() == "EMPTY")
                return;
            // Example with three cards at index 2: the increment gives 3, which equals Count, so
            // the index wraps to 0 and the first card is shown.
            _kartenIndex++;
            if (_kartenIndex == _lstKarten.Count)
                _kartenIndex = 0;

            btnKarte.Text = "Karte: " + _lstKarten[_kartenIndex].Substring(2);
            // The chosen key is matched in hashKarteList to load its table into _omdaten and set
            // KarteChanged; nothing reaches the till until a function button is tapped.
            foreach (DictionaryEntry entry in clsVariablen.hashKarteList)
            {
                if (entry.Key.ToString() == _lstKarten[_kartenIndex])
                {
                    _omdaten.HashTabKarte = (Hashtable)entry.Value;
                    _omdaten.Kartennamen = entry.Key.ToString();
                    _omdaten.KarteChanged = true;

                    // The short name is taken from the hashKarteKurzBez entry whose value is
                    // the chosen card name.
                    foreach (DictionaryEntry bez in clsVariablen.hashKarteKurzBez)
                    {
                        if (bez.Value.ToString() == _omdaten.Kartennamen)
                        {
                            // There is no break here, so if several short names map to the same
                            // card, the last one enumerated wins; if none maps to it, karteKurzBez
                            // keeps its previous value.
                            karteKurzBez = bez.Key.ToString();
                        }
                    }
                    break;
                }
            }
        }

        private void btnFunktion_Click(object sender, EventArgs e)
        {
            try
            {
                if (_isInAction)
                    return;
                _isInAction = true;

                // The chosen short name is saved before any command is sent, whichever button was
                // tapped.
                _omdaten.KarteLautEinstellungen = karteKurzBez;
                if (vglKarte == _omdaten.KarteLautEinstellungen)
                    _omdaten.KarteChanged = false;

                string sname = ((Button)sender).Tag.ToString();

                // Example: the card started with short name "A" and was cycled to "B"; tapping
                // back writes "T-AR" with "B" instead of "OK". Cycling on round to "A" lets the
                // comparison above clear KarteChanged, so back then sends plain "OK".
                if (sname == "OK" && _omdaten.KarteChanged)
                {
                    OrdermanFilePCOM.WriteOrdermanFile("T-AR", karteKurzBez, _ws);
                }
                else
                {
                    // The article button always passes the current short name as an extra
                    // argument, whether or not the card changed.
                    if (sname == "T-AR")
                    {
                        OrdermanFilePCOM.WriteOrdermanFile(sname, _omdaten.KarteLautEinstellungen, _ws);
                    }
                    else
                    {
                        OrdermanFilePCOM.WriteOrdermanFile(sname, _ws);
                    }
                }
                // The form is destroyed after every command, including the back button's "OK"; if
                // an exception is caught it stays open with _isInAction set.
                this.Destroy();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Switches only seven function buttons; btnKarte, btnKartei, btnTiuebg, btnTiuebn and
        /// btnPonoff keep their state.
        /// </summary>
        private void SetEnabled(bool vis)
        {
            btnArtikel.Enabled = vis;
            btnZeit.Enabled = vis;
            btnBons.Enabled = vis;
            btnBonsteuerung.Enabled = vis;
            btnBusBons.Enabled = vis;
            btnBack.Enabled = vis;
            btnEnde.Enabled = vis;
        }

        protected override string GetResourceFormName()
        {
            return "frmFunktionen";
        }
    }
}
