/*
 * Keeps the positions of a table while they are split between two sides: a left quantity in field
 * 2 and a right quantity appended as field 10. The constructor copies each line with a "|0000"
 * suffix into modiList and fills an eight-line page in blList. SplittToRight and SplittToLeft then
 * move units between the two quantities and rewrite the line, while CheckIfBookedList marks lines
 * with anything on the right. GetSumme totals both sides and must run before ListTischPosUmbuchen
 * when that method writes the left total into the shared OrdermanDaten. The split methods and
 * GetSumme load each line they read into instance fields, so GetNewStringTisch and the formatted
 * properties show the last line loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace KassePelrivexOrdermanSol
{
    public class OrdermanTischSplittPosition
    {
        /// <summary>
        /// Left and right totals from the last GetSumme call; only tisumme1 is passed on, into
        /// SuTisch.
        /// </summary>
        double tisumme1 = 0;
        double tisumme2 = 0;
        string tipos;
        string vorz;
        string menge;
        string tiarnr;
        string tiarbez;
        string tipreis;
        string tibondruck;
        string menge2;
        string suvorz;
        string subetrag;
        string raumid;

        int aktposition = 0;
        int origposition = 0;
        /// <summary>
        /// One flag per modiList line at the same index, true while that line has a nonzero right
        /// quantity.
        /// </summary>
        List<bool> CheckIfBookedList;
        List<string> modiList;
        List<string> blList;


        /// <summary>
        /// Shared data object; ListTischPosUmbuchen overwrites its SuTisch in the left-side branch.
        /// </summary>
        public OrdermanDaten _OMDaten;


        /// <summary>
        /// Each input line must have exactly ten fields (0 to 9), so the appended quantity lands at
        /// index 10, where the other methods read it. After the loop, tipos holds field 0 of the
        /// last line.
        /// </summary>
        public OrdermanTischSplittPosition(List<string> list, OrdermanDaten ODaten)
        {
            this.blList = new List<string>();
            this.modiList = new List<string>();
            this.CheckIfBookedList = new List<bool>();
            _OMDaten = ODaten;
            foreach (string set in list)
            {
                string[] data = set.Split('|');
                this.tipos = data[0].Trim();
                CheckIfBookedList.Add(false);
                // Appends the right-side quantity, 0 formatted with D4, which gives "0000".
                string lasttiEntry = set + "|" + string.Format("{0:D4}", int.Parse("0")); ;
                modiList.Add(lasttiEntry);
            }
            // lezte 8 positione
            aktposition = list.Count - 8;
            aktposition = 0;

            origposition = 0;
            if (aktposition != 0)
            {
                origposition = aktposition;
                aktposition = 0;
            }

            // The first page holds up to eight lines, or fewer when the table has fewer positions.
            blList.Clear();
            for (int j = aktposition; j < aktposition + 8; j++)
            {
                if (j < modiList.Count)
                    blList.Add(modiList[j]);
            }
        }

        /// <summary>
        /// Moves quantity from the left to the right side for every line whose field 0 equals pos.
        /// It returns the rebuilt line, or an empty string when no line matches. A positive
        /// splMenge moves that many units, capped at the left quantity: left "0003", right "0000"
        /// and splMenge 5 give "0000" and "0003". Zero or less moves one unit if any is left.
        /// </summary>
        public string SplittToRight(string pos, int splMenge)
        {
            string ret = string.Empty;
            for (int i = 0; i < this.modiList.Count; i++)
            {
                string[] data = modiList[i].Split('|');
                if (data[0].Trim() == pos)
                {
                    tipos = data[0].Trim();
                    vorz = data[1].Trim();
                    menge = data[2].Trim();
                    tiarnr = data[3].Trim();
                    tiarbez = data[4].Trim();
                    tipreis = data[5].Trim();
                    tibondruck = data[6].Trim();

                    // Fields 7 to 9 are loaded from this line because GetNewStringTisch writes
                    // them back into the rebuilt string.
                    suvorz = data[7].Trim();
                    subetrag = data[8].Trim();
                    raumid = data[9].Trim();

                    menge2 = data[10].Trim();
                    int mild = int.Parse(menge);
                    int mild2 = int.Parse(menge2);

                    if (splMenge > 0)
                    {
                        if (splMenge > mild)
                        {
                            splMenge = mild;
                        }
                        mild = mild - splMenge;
                        mild2 = mild2 + splMenge;
                    }
                    else
                    {
                        if (mild != 0)
                        {
                            mild--;
                            mild2++;
                        }
                    }
                    //Checkbox markieren für unebuchung
                    if (mild2 == 0)
                        CheckIfBookedList[i] = false;
                    else
                        CheckIfBookedList[i] = true;

                    // Writes both quantities back as four-digit strings, so 12 becomes "0012".
                    menge = string.Format("{0:D4}", mild);
                    menge2 = string.Format("{0:D4}", mild2);

                    // Only the modiList entry is replaced. The string held in blList keeps the old
                    // quantities until PageUp or PageDown rebuilds the page.
                    modiList[i] = GetNewStringTisch();

                    ret = GetNewStringTisch();
                }
            }
            return ret;
        }

        /// <summary>
        /// Moves one unit from the right back to the left for each line whose field 0 equals pos;
        /// nothing moves when the right side is 0. The booked flag clears once the right side
        /// reaches 0. It returns the rebuilt line, or an empty string when nothing matches.
        /// </summary>
        public string SplittToLeft(string pos)
        {
            string ret = string.Empty;
            for (int i = 0; i < this.modiList.Count; i++)
            {
                string[] data = modiList[i].Split('|');
                if (data[0].Trim() == pos)
                {
                    tipos = data[0].Trim();
                    vorz = data[1].Trim();
                    menge = data[2].Trim();
                    tiarnr = data[3].Trim();
                    tiarbez = data[4].Trim();
                    tipreis = data[5].Trim();
                    tibondruck = data[6].Trim();

                    // Fields 7 to 9 are loaded from this line because GetNewStringTisch writes
                    // them back into the rebuilt string.
                    suvorz = data[7].Trim();
                    subetrag = data[8].Trim();
                    raumid = data[9].Trim();

                    menge2 = data[10].Trim();
                    int mild = int.Parse(menge);
                    int mild2 = int.Parse(menge2);

                    if (mild2 != 0)
                    {
                        mild++;
                        mild2--;
                    }

                    if (mild2 == 0)
                        CheckIfBookedList[i] = false;
                    else
                        CheckIfBookedList[i] = true;

                    menge = string.Format("{0:D4}", mild);
                    menge2 = string.Format("{0:D4}", mild2);

                    modiList[i] = GetNewStringTisch();

                    ret = GetNewStringTisch();
                }
            }

            return ret;
        }

        /// <summary>
        /// Adds price / 100 times quantity for each line, per side, and negates lines whose sign is
        /// "-". For example, tipreis "250" with left "0002" and right "0001" adds 5 and 2.5, which
        /// gives "5.00|2.50" with '.' as separator. The raw totals are kept for
        /// ListTischPosUmbuchen.
        /// </summary>
        public string GetSumme()
        {
            double sum1 = 0;
            double sum2 = 0;
            for (int i = 0; i < this.modiList.Count; i++)
            {
                string[] data = modiList[i].Split('|');
                tipos = data[0].Trim();
                vorz = data[1].Trim();
                menge = data[2].Trim();
                tiarnr = data[3].Trim();
                tiarbez = data[4].Trim();
                tipreis = data[5].Trim();
                tibondruck = data[6].Trim();

                suvorz = data[7].Trim();
                subetrag = data[8].Trim();

                menge2 = data[10].Trim();

                if (vorz == "-")
                {
                    sum1 = sum1 + ((double.Parse(tipreis)) / 100 * (int.Parse(menge))) * -1;
                    sum2 = sum2 + ((double.Parse(tipreis)) / 100 * (int.Parse(menge2))) * -1;
                }
                else
                {
                    sum1 = sum1 + ((double.Parse(tipreis)) / 100 * (int.Parse(menge)));
                    sum2 = sum2 + ((double.Parse(tipreis)) / 100 * (int.Parse(menge2)));

                }

            }
            tisumme1 = sum1;
            tisumme2 = sum2;
            return string.Format("{0:F}", sum1) + "|" + string.Format("{0:F}", sum2);
        }

        /// <summary>
        /// Returns "position|quantity" for each line with a nonzero quantity on the chosen side. If
        /// there are lines and none has anything on the right, the left quantities (field 2) are
        /// taken, and SuTisch is set from the last GetSumme total, or 0 if GetSumme never ran.
        /// Otherwise the right quantities (field 10) are taken and SuTisch is left alone. An empty
        /// table gives an empty list.
        /// </summary>
        public List<string> ListTischPosUmbuchen()
        {
            List<string> listUmbuchen = new List<string>();


            bool checkTisch = false;

            // checkTisch ends true only when at least one flag exists and every flag is false; the
            // first true flag stops the loop.
            foreach (bool bl in this.CheckIfBookedList)
            {
                if (bl == true)
                {
                    checkTisch = false;
                    break;
                }
                else checkTisch = true;
            }
            // in die Umbuchungsliste nur für tischsplit nehmen und summe getrennt erfassen
            if (checkTisch)
            {
                for (int i = 0; i < this.modiList.Count; i++)
                {
                    string[] data = modiList[i].Split('|');
                    tipos = data[0].Trim();

                    menge2 = data[2].Trim();
                    int mild2 = int.Parse(menge2);

                    if (mild2 != 0)
                    {
                        listUmbuchen.Add(tipos + "|" + menge2);
                    }
                }
                _OMDaten.SuTisch = string.Format("{0:F}", tisumme1);

            }
            else
            {
                for (int i = 0; i < this.modiList.Count; i++)
                {
                    string[] data = modiList[i].Split('|');
                    tipos = data[0].Trim();

                    menge2 = data[10].Trim();
                    int mild2 = int.Parse(menge2);

                    if (mild2 != 0)
                    {
                        listUmbuchen.Add(tipos + "|" + menge2);
                    }
                }

            }
            return listUmbuchen;
        }

        /// <summary>
        /// Moves the page back by eight lines and refills all eight, returning false on the first
        /// page. PageDown only left that page when it was full, so the eight indexes exist.
        /// </summary>
        public bool PageUp()
        {
            if (aktposition == 0)
                return false;
            else
            {
                aktposition = aktposition - 8;
                blList.Clear();
                for (int j = aktposition; j < aktposition + 8; j++)
                {
                    blList.Add(modiList[j]);
                }
                return true;
            }
        }

        /// <summary>
        /// Advances by eight only when at least one line lies past the current page, that is when
        /// Count is at least aktposition + 9; the new page may be shorter. With 20 lines the page
        /// start goes 0, 8, 16, and the next call returns false because 20 &lt; 25.
        /// </summary>
        public bool PageDown()
        {
            if (modiList.Count <= 8)
                return false;
            else if (modiList.Count < (aktposition + 8 + 1))
                return false;
            else
            {
                aktposition = aktposition + 8;
                blList.Clear();
                for (int j = aktposition; j < aktposition + 8 && j < modiList.Count; j++)
                {
                    blList.Add(modiList[j]);
                }
                return true;
            }
        }

        /// <summary>
        /// Builds an eleven-field '|' line from the instance fields, in the order the split methods
        /// parse them, so it reflects whichever line was loaded last.
        /// </summary>
        public string GetNewStringTisch()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(tipos);
            sb.Append("|");
            sb.Append(vorz);
            sb.Append("|");
            sb.Append(menge);
            sb.Append("|");
            sb.Append(tiarnr);
            sb.Append("|");
            sb.Append(tiarbez);
            sb.Append("|");
            sb.Append(tipreis);
            sb.Append("|");
            sb.Append(tibondruck);
            sb.Append("|");
            sb.Append(suvorz);
            sb.Append("|");
            sb.Append(subetrag);
            sb.Append("|");
            sb.Append(raumid); // raumid bleibt bei Split in den Tischen gleich
            sb.Append("|");
            sb.Append(menge2);
            return sb.ToString();
        }

        /// <summary>
        /// Returns the page list object itself, which the paging methods clear and refill in place,
        /// so a held reference sees later page changes.
        /// </summary>
        public List<string> BlaetterList
        {
            get
            {
                return blList;
            }
        }

        /// <summary>
        /// Formats the quantity with "F" and cuts it at the culture's decimal separator. A "-"
        /// sign is put in front. Example: "3,00" or "3.00" becomes "3".
        /// </summary>
        public string FMenge
        {
            get
            {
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
        /// Drops leading zeros, so "00042" gives "42".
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
        /// Formats tipreis as stored, with no division by 100, so "1250" gives "1250.00".
        /// </summary>
        public string FPreis
        {
            get
            {
                return string.Format("{0:F}", double.Parse(tipreis));
            }
        }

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
