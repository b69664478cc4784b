/*
 * Parses one '|'-separated table position line and offers its fields formatted for display. The
 * first constructor reads fields 0 to 8, including a sum sign and amount for TischsummeRaw. The
 * second reads fields 0 to 6 plus a second quantity at field 10 for FMenge2. Quantity, article
 * number and price are kept as raw strings and only parsed, with the current culture, when a
 * formatted property is read. So a non-numeric field throws in that property, not in the
 * constructor.
 */
using System;
using System.Windows.Forms;

namespace KassePelrivexOrdermanSol
{
    // Tischübersiocht
    public class OrdermanTischPosition
    {
        string tipos;
        string vorz;
        string menge;
        string tiarnr;
        string tiarbez;
        string tipreis;
        string tibondruck;
        string menge2;
        string suVorz;
        string suBetrag;


        /// <summary>
        /// Needs at least nine fields or the indexing throws. menge2 is left empty, so reading
        /// FMenge2 on a position built here throws a FormatException.
        /// </summary>
        public OrdermanTischPosition(string data)
        {
            string[] splitdata = data.Split('|');
            tipos = splitdata[0].Trim();
            vorz = splitdata[1].Trim();
            menge = splitdata[2].Trim();
            tiarnr = splitdata[3].Trim();
            tiarbez = splitdata[4].Trim();
            tipreis = splitdata[5].Trim();
            tibondruck = splitdata[6].Trim();
            menge2 = string.Empty;

            suVorz = splitdata[7].Trim();
            suBetrag = splitdata[8].Trim();
        }

        /// <summary>
        /// Needs at least eleven fields. Fields 7 to 9 are skipped, which leaves suVorz and
        /// suBetrag null, so TischsummeRaw gives just "|".
        /// </summary>
        public OrdermanTischPosition(string data, bool yesno)
        {
            string[] splitdata = data.Split('|');
            tipos = splitdata[0].Trim();
            vorz = splitdata[1].Trim();
            menge = splitdata[2].Trim();
            tiarnr = splitdata[3].Trim();
            tiarbez = splitdata[4].Trim();
            tipreis = splitdata[5].Trim();
            tibondruck = splitdata[6].Trim();

            menge2 = splitdata[10].Trim();
        }

        /// <summary>
        /// Joins the sum's sign and amount with '|', so "-" and "1250" give "-|1250".
        /// </summary>
        public string TischsummeRaw
        {
            get
            {
                return suVorz + "|" + suBetrag;
            }
        }
        /// <summary>
        /// The formatted quantity is cut at the culture's decimal separator, "3.00" or "3,00"
        /// giving "3".
        /// </summary>
        public string FMenge
        {
            get
            {
                // With vorz "-" and menge "0003", the format gives "3.00" (or "3,00"), the cut
                // leaves "3" and the result is "-3".
                string menge_ = string.Format("{0:F}", double.Parse(menge));
                // The cut is at the decimal separator that this format used.
                string trenner = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                if (clsVariablen.schweiz)
                {
                    if (vorz == "-")
                        menge_ = vorz + menge_.Substring(0, menge_.LastIndexOf(trenner));
                    else
                        menge_ = menge_.Substring(0, menge_.LastIndexOf(trenner));
                }
                else
                {
                    if (vorz == "-")
                        menge_ = vorz + menge_.Substring(0, menge_.LastIndexOf(trenner));
                    else
                        menge_ = menge_.Substring(0, menge_.LastIndexOf(trenner));
                }
                return menge_;
            }
        }

        /// <summary>
        /// Same cut as FMenge but on the second quantity. "0002" formats to "2.00" or "2,00" and
        /// returns "2", or "-2" when vorz is "-". It works only for positions built with the second
        /// constructor.
        /// </summary>
        public string FMenge2
        {
            get
            {
                string menge_ = string.Format("{0:F}", double.Parse(menge2));
                // The cut is at the decimal separator that this format used.
                string trenner = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                if (clsVariablen.schweiz)
                {
                    if (vorz == "-")
                        menge_ = vorz + menge_.Substring(0, menge_.LastIndexOf(trenner));
                    else
                        menge_ = menge_.Substring(0, menge_.LastIndexOf(trenner));
                }
                else
                {
                    if (vorz == "-")
                        menge_ = vorz + menge_.Substring(0, menge_.LastIndexOf(trenner));
                    else
                        menge_ = menge_.Substring(0, menge_.LastIndexOf(trenner));
                }
                return menge_;
            }
        }


        /// <summary>
        /// Drops leading zeros by formatting the parsed number with no decimals, so "00042" becomes
        /// "42".
        /// </summary>
        public string FArnr
        {
            get
            {
                return string.Format("{0:F0}", double.Parse(tiarnr));
            }
        }

        public string FArbez
        {
            get
            {
                return tiarbez;
            }
        }

        /// <summary>
        /// tipreis holds cents. "1250" is divided by 100 and formatted with two decimals as "12.50"
        /// or "12,50", depending on the culture.
        /// </summary>
        public string FPreis
        {
            get
            {
                double preis_ = (double.Parse(tipreis)) / 100;


                return string.Format("{0:F}", preis_);
            }
        }

        /// <summary>
        /// Returns field 6 as read, untrimmed of nothing beyond the constructor's Trim.
        /// </summary>
        public string FBonDruck
        {
            get
            {
                return tibondruck;
            }
        }

        public string TiPos
        {
            get
            {
                return tipos;
            }
        }
    }
}
