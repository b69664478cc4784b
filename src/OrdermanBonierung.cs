/*
 * Carries one booking entry with a quantity (Multiplier), an article number and flags such as
 * Beilage and IsFixBeil. All of these are set at construction and read through read-only
 * properties. Five constructors cover the ways an entry is built: from a quantity and an article
 * number, from a '|'-separated line in a booking list, or from a position index with a Sparte. A
 * field that the chosen constructor does not set keeps its default. So Index is 0, Sparte is empty
 * and PosHauptArtikel is null unless the matching constructor is used.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace KassePelrivexOrdermanSol
{
    public class OrdermanBonierung
    {
        int multiplier;
        int index;
        string arnr;
        string sparte = string.Empty;
        string tipos;
        string posHauptAr;
        bool beilage;
        bool fixBeil = false;

        string m_sparteFromListe = string.Empty;

        /// <summary>
        /// Only this constructor sets PosHauptArtikel and IsFixBeil; Sparte stays empty here.
        /// </summary>
        public OrdermanBonierung(int menge, string arnr, bool beilage, string posHaupt, bool bFixBeil, string beilSparte)
        {
            this.multiplier = menge;
            this.arnr = arnr;
            this.beilage = beilage;
            this.posHauptAr = posHaupt;

            this.fixBeil = bFixBeil;

            if (beilSparte == "DBBE")
            {
                this.m_sparteFromListe = "BEIL";
            }
        }

        public OrdermanBonierung(int menge, string arnr, bool beilage)
        {
            this.multiplier = menge;
            this.arnr = arnr;
            this.beilage = beilage;
            this.m_sparteFromListe = string.Empty;
        }
        /// <summary>
        /// Splits the entry at index of bonierliste on '|', so that entry needs at least seven
        /// fields. Field 3 becomes the article number. Field 0 becomes tipos, unless field 6 is
        /// "J", which leaves tipos empty. Beilage stays false.
        /// </summary>
        public OrdermanBonierung(int index, int multiplier, List<string> bonierliste)
        {
            this.multiplier = multiplier;
            this.index = index;
            string[] felder = bonierliste[index].Split('|');
            if (felder[6] == "J")
                tipos = string.Empty;
            else
                tipos = felder[0].Trim();
            arnr = felder[3].Trim();
            this.m_sparteFromListe = string.Empty;
        }
        /// <summary>
        /// No article number is given here, so Arnr returns "00000" for entries built this way.
        /// </summary>
        public OrdermanBonierung(int index, int multiplier, string sparte)
        {
            this.sparte = sparte;
            this.multiplier = multiplier;
            this.index = index;
            this.arnr = string.Empty;
            this.m_sparteFromListe = sparte;
        }
        /// <summary>
        /// Marks the entry with Sparte "MENU"; Index stays 0 and Beilage false.
        /// </summary>
        public OrdermanBonierung(int menge, string arnr)
        {
            this.multiplier = menge;
            this.arnr = arnr;
            sparte = "MENU";
            this.m_sparteFromListe = string.Empty;
        }
        public int Index
        {
            get
            {
                return index;
            }
        }
        public int Multiplier
        {
            get
            {
                return multiplier;
            }
        }
        public string Sparte
        {
            get
            {
                return sparte;
            }
        }
        public bool Beilage
        {
            get
            {
                return beilage;
            }
        }
        /// <summary>
        /// Pads the stored number on the left with '0' to five characters, so "42" becomes "00042";
        /// longer values come back unchanged.
        /// </summary>
        public string Arnr
        {
            get
            {
                return arnr.PadLeft(5, '0');
            }
        }
        public string PosHauptArtikel
        {
            get
            {
                return this.posHauptAr;
            }
        }

        public bool IsFixBeil
        {
            get
            {
                return this.fixBeil;
            }
        }

        public void WriteBonierungBeilage(OrdermanDevice OD)
        {
            try
            {
            }
            catch (Exception OMerror)
            {
                WriteLog.WriteLogFile(OMerror.Message);
            }
        }

        public void WriteBonierungMenuCardToFile(OrdermanDevice OD)
        {
            try
            {
            }
            catch (Exception OMerror)
            {
                WriteLog.WriteLogFile(OMerror.Message);
            }
        }

        public void WriteBonierungToFileFromDisplay(OrdermanDevice OD)
        {
            try
            {
            }
            catch (Exception OMerror)
            {
                WriteLog.WriteLogFile(OMerror.Message);
            }
        }

        public void WriteBonierungToFile(OrdermanDevice OD)
        {
            try
            {
            }
            catch (Exception OMerror)
            {
                WriteLog.WriteLogFile(OMerror.Message);
            }
        }
    }

}
