/*
 * Converts between the register's amount strings, held as whole numbers of hundredths, and display
 * or fixed-width digit strings, and decodes bytes with code pages 850 and 1252. It also crops,
 * scales and thresholds bitmaps to black and white, and reads the ZA list file into clsZaart
 * entries. The one instance method, LadeArtikelToOM, reads the article lines in the device's
 * OMDaten.OMList and writes the group, Beilagen and Bonsortierung tables back into the same
 * OMDaten. SperreFile and CloseSperreFile share the static statFStream: the first holds a marker
 * file open and the second releases it. Most converters catch parse failures and return an empty
 * string, "0" or zeros instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace KassePelrivexOrdermanSol
{
    public class clsHelpFunc
    {
        /// <summary>
        /// Device whose OMDaten LadeArtikelToOM reads from and writes to; only the constructor sets
        /// it.
        /// </summary>
        private OrdermanDevice _OD;

        public clsHelpFunc(OrdermanDevice OD)
        {
            _OD = OD;
        }

        /// <summary>
        /// The input is a whole number of hundredths, and its last two characters decide the
        /// format. "1250" ends in "50", so 12.5 goes through FormatDouble2 as "12.50"; "1200" ends
        /// in "00" and gives "12" from ToString. Input that is shorter than two characters, null or
        /// not a number lands in the catch and yields an empty string. Parsing and formatting
        /// follow the current culture.
        /// </summary>
        public static string GetFormatedRabatt(string s)
        {
            try
            {
                string teiler = s.Substring(s.Length - 2);
                double d = Math.Round(double.Parse(s) / 100.0, 2);
                if (int.Parse(teiler) > 0)
                {
                    return FormatDouble2(d);
                }
                else
                {
                    return d.ToString();
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public static void Checksum()
        {
            try
            {
                MD5 md5 = new MD5CryptoServiceProvider();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Decodes one byte with code page 850 into a one-character string, e.g. 0x41 gives "A";
        /// the int is narrowed to a byte first.
        /// </summary>
        public static string Conv(int iZeichen)
        {
            byte bZeichen = (byte)iZeichen;
            return Encoding.GetEncoding(850).GetString(new byte[] { bZeichen });
        }

        /// <summary>
        /// Decodes the bytes as code page 850, while ConvToString2 below uses Windows-1252; bytes
        /// above 127 give different characters in the two.
        /// </summary>
        public static string ConvToString(params byte[] data)
        {
            return Encoding.GetEncoding(850).GetString(data);
        }
        public static string ConvToString2(params byte[] data)
        {
            return Encoding.GetEncoding(1252).GetString(data);
        }

        /// <summary>
        /// Turns an amount in hundredths into a two-decimal string: "12345" gives 123.45, formatted
        /// as "123.45" in the current culture. Null or unparseable input returns "0" without
        /// decimals.
        /// </summary>
        public static string ConvDoubleToString2(string s)
        {
            try
            {
                double d = Math.Round(double.Parse(s) / 100.0, 2);
                return string.Format("{0:F2}", d);
            }
            catch (Exception)
            {
                return "0";
            }
        }
        /// <summary>
        /// Works like the overload above, but a vorz of exactly "-" negates the value: ("500", "-")
        /// gives "-5.00". Any other vorz keeps the parsed sign.
        /// </summary>
        public static string ConvDoubleToString2(string s, string vorz)
        {
            try
            {
                double d = Math.Round(double.Parse(s) / 100.0, 2);
                if (vorz == "-")
                    d *= -1;
                return string.Format("{0:F2}", d);
            }
            catch (Exception)
            {
                return "0";
            }
        }
        /// <summary>
        /// SChneidet Bild zu, damit es schön mit leerem weißen Blatt in Druckerausgabe passt
        /// </summary>
        public static Bitmap CropBitmap(Bitmap bmp)
        {
            // Four scans find the content box: the first row from the top, the first column from
            // the left, the last column from the right and the last row from the bottom that hold
            // a pixel whose ARGB differs from opaque white. Transparent pixels therefore count as
            // content. An all-white image finds nothing, leaves both corners at (0,0) and, after
            // the margin below, crops at most the top-left 2x2 pixels.
            Point topleft = new Point();
            Point bottomright = new Point();

            bool found_topleft_x = false;
            bool found_topleft_y = false;
            bool found_bottomright_x = false;
            bool found_bottomright_y = false;

            //From top to bottom
            for (int y = 0; y < bmp.Height; ++y)
            {
                for (int x = 0; x < bmp.Width; ++x)
                {
                    //Pixel is black
                    if (bmp.GetPixel(x, y).ToArgb() != Color.White.ToArgb())
                    {
                        topleft.Y = y;
                        found_topleft_y = true;
                        break;
                    }
                }
                if (found_topleft_y) break;
            }

            //From left to right
            for (int x = 0; x < bmp.Width; ++x)
            {
                for (int y = 0; y < bmp.Height; ++y)
                {
                    //Pixel is black
                    if (bmp.GetPixel(x, y).ToArgb() != Color.White.ToArgb())
                    {
                        topleft.X = x;
                        found_topleft_x = true;
                        break;
                    }
                }
                if (found_topleft_x) break;
            }

            //From right to left
            for (int x = bmp.Width - 1; x >= 0; --x)
            {
                for (int y = 0; y < bmp.Height; ++y)
                {
                    if (bmp.GetPixel(x, y).ToArgb() != Color.White.ToArgb())
                    {
                        bottomright.X = x;
                        found_bottomright_x = true;
                        break;
                    }
                }
                if (found_bottomright_x) break;
            }

            //From bottom to top
            for (int y = bmp.Height - 1; y >= 0; --y)
            {
                for (int x = 0; x < bmp.Width; ++x)
                {
                    if (bmp.GetPixel(x, y).ToArgb() != Color.White.ToArgb())
                    {
                        bottomright.Y = y;
                        found_bottomright_y = true;
                        break;
                    }
                }
                if (found_bottomright_y) break;
            }

            // Adds a two-pixel margin on each side, clamped to the bitmap. Because the width is
            // right minus left, content spanning columns 10 to 50 gives a box starting at column 8
            // with width 44, i.e. columns 8 to 51.
            topleft.X -= 2;
            topleft.Y -= 2;

            bottomright.X += 2;
            bottomright.Y += 2;

            if (topleft.X < 0)
                topleft.X = 0;
            if (topleft.Y < 0)
                topleft.Y = 0;
            if (bottomright.X > bmp.Width)
                bottomright.X = bmp.Width;
            if (bottomright.Y > bmp.Height)
                bottomright.Y = bmp.Height;

            double rx = (bottomright.X - topleft.X);
            double ry = (bottomright.Y - topleft.Y);

            if (rx == 0)
                rx += 1.0;

            if (ry == 0)
                ry += 1.0;


            Bitmap b_crop = bmp.Clone
                (new RectangleF(new PointF(topleft.X, topleft.Y),
                new SizeF((float)rx, (float)ry)), PixelFormat.Undefined);

            // onepixel_x is the width divided by 39, so onerow_mm / onepixel_x equals 273 / width
            // and onecol_mm / onepixel_y equals 39 / height; the smaller of the two is taken and
            // capped at 3. A 390x78 crop gives 0.7 and 0.5, so it is drawn at 195x39. A 50x10 crop
            // gives 5.46 and 3.9, is held at 3x and becomes 150x30.
            int bytesperrow = 39;
            double onerow_mm = 7.0;
            double onecol_mm = 1.0;

            double onepixel_x = b_crop.Width / (double)bytesperrow;
            double onepixel_y = b_crop.Height / (double)bytesperrow;

            double scalefactor;
            if ((onerow_mm / onepixel_x) <= (onecol_mm / onepixel_y))
                scalefactor = (onerow_mm / onepixel_x);
            else
                scalefactor = (onecol_mm / onepixel_y);

            if (scalefactor > 3.0)
                scalefactor = 3.0;           

            double targetwidth = (b_crop.Width * scalefactor);
            double targetheight = (b_crop.Height * scalefactor);

            Bitmap target = new Bitmap(((int)targetwidth), (int)targetheight);
            Graphics g = Graphics.FromImage(target);

            // Bicubic resampling produces gray in-between pixels, which the loop below forces to
            // pure black or white.
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.DrawImage(b_crop, 0, 0, (int)targetwidth, (int)targetheight);
            // The Graphics object and the cropped copy are disposed here. The caller's bmp is not
            // disposed, and the caller owns the returned bitmap.
            g.Dispose();
            b_crop.Dispose();

            Bitmap target2 = new Bitmap(target.Width, target.Height);

            for (int i = 0; i < target.Width; ++i)
            {
                for (int j = 0; j < target.Height; ++j)
                {
                    Color PixelWert = target.GetPixel(i, j);
                    // Thresholds on the plain average of R, G and B, ignoring alpha. (180,180,180)
                    // averages 180 and becomes black, while (210,210,210) becomes white; only
                    // averages of 200 and above stay white.
                    int Wert = (PixelWert.R + PixelWert.B + PixelWert.G) / 3;
                    if (Wert < 200)
                        target2.SetPixel(i, j, Color.Black);
                    else
                        target2.SetPixel(i, j, Color.White);

                }
            }
            target.Dispose();

            return target2;
        }

        /// <summary>
        /// Runs the same crop, scale and threshold pipeline as CropBitmap with different scale
        /// limits. Despite the variable names, the first scan walks columns left to right through
        /// GetPixel(y, x) and sets topleft.X. The second scan walks rows top to bottom and sets
        /// topleft.Y, so the box matches CropBitmap's.
        /// </summary>
        public static Bitmap CropBitmapTest(Bitmap bmp)
        {
            Point topleft = new Point();
            Point bottomright = new Point();

            bool found_topleft_x = false;
            bool found_topleft_y = false;
            bool found_bottomright_x = false;
            bool found_bottomright_y = false;

            //From top to bottom
            for (int y = 0; y < bmp.Width; ++y)
            {
                for (int x = 0; x < bmp.Height; ++x)
                {
                    //Pixel is black
                    if (bmp.GetPixel(y, x).ToArgb() != Color.White.ToArgb())
                    {
                        topleft.X = y;
                        found_topleft_y = true;
                        break;
                    }
                }
                if (found_topleft_y) break;
            }

            //From left to right
            for (int x = 0; x < bmp.Height; ++x)
            {
                for (int y = 0; y < bmp.Width; ++y)
                {
                    //Pixel is black
                    if (bmp.GetPixel(y, x).ToArgb() != Color.White.ToArgb())
                    {
                        topleft.Y = x;
                        found_topleft_x = true;
                        break;
                    }
                }
                if (found_topleft_x) break;
            }

            //From right to left
            for (int x = bmp.Width - 1; x >= 0; --x)
            {
                for (int y = 0; y < bmp.Height; ++y)
                {
                    if (bmp.GetPixel(x, y).ToArgb() != Color.White.ToArgb())
                    {
                        bottomright.X = x;
                        found_bottomright_x = true;
                        break;
                    }
                }
                if (found_bottomright_x) break;
            }

            //From bottom to top
            for (int y = bmp.Height - 1; y >= 0; --y)
            {
                for (int x = 0; x < bmp.Width; ++x)
                {
                    if (bmp.GetPixel(x, y).ToArgb() != Color.White.ToArgb())
                    {
                        bottomright.Y = y;
                        found_bottomright_y = true;
                        break;
                    }
                }
                if (found_bottomright_y) break;
            }

            topleft.X -= 2;
            topleft.Y -= 2;

            bottomright.X += 2;
            bottomright.Y += 2;

            if (topleft.X < 0)
                topleft.X = 0;
            if (topleft.Y < 0)
                topleft.Y = 0;
            if (bottomright.X > bmp.Width)
                bottomright.X = bmp.Width;
            if (bottomright.Y > bmp.Height)
                bottomright.Y = bmp.Height;

            double rx = (bottomright.X - topleft.X);
            double ry = (bottomright.Y - topleft.Y);

            if (rx == 0)
                rx += 1.0;

            if (ry == 0)
                ry += 1.0;


            Bitmap b_crop = bmp.Clone
                (new RectangleF(new PointF(topleft.X, topleft.Y),
                new SizeF((float)rx, (float)ry)), PixelFormat.Undefined);

            int bytesperrow = 39;
            // Here the factor is min(312 / width, 117 / height, 1), so the image is only ever
            // shrunk, never enlarged. A 624x117 crop gives 0.5 and 1, so it is drawn at 312x58
            // (58.5 truncated).
            double onerow_mm = 8.0;
            double onecol_mm = 3.0;

            double onepixel_x = b_crop.Width / (double)bytesperrow;
            double onepixel_y = b_crop.Height / (double)bytesperrow;

            double scalefactor;
            if ((onerow_mm / onepixel_x) <= (onecol_mm / onepixel_y))
                scalefactor = (onerow_mm / onepixel_x);
            else
                scalefactor = (onecol_mm / onepixel_y);

            if (scalefactor > 1.0)
                scalefactor = 1.0;

            double targetwidth = (b_crop.Width * scalefactor);
            double targetheight = (b_crop.Height * scalefactor);

            Bitmap target = new Bitmap(((int)targetwidth), (int)targetheight);
            Graphics g = Graphics.FromImage(target);

            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.DrawImage(b_crop, 0, 0, (int)targetwidth, (int)targetheight);
            g.Dispose();
            b_crop.Dispose();

            Bitmap target2 = new Bitmap(target.Width, target.Height);

            for (int i = 0; i < target.Width; ++i)
            {
                for (int j = 0; j < target.Height; ++j)
                {
                    Color PixelWert = target.GetPixel(i, j);
                    int Wert = (PixelWert.R + PixelWert.B + PixelWert.G) / 3;
                    if (Wert < 200)
                        target2.SetPixel(i, j, Color.Black);
                    else
                        target2.SetPixel(i, j, Color.White);

                   }
            }
            target.Dispose();

            return target2;
        }

        /// <summary>
        /// Parses a decimal in the current culture, turns it into hundredths and pads it to 16
        /// digits: "12.34" gives "0000000000001234". Math.Round on a decimal rounds halves to even,
        /// so "0.125" gives 12 and "0.135" gives 14. A negative value keeps its minus sign in front
        /// of the 16 digits. Unparseable input or overflow gives sixteen zeros.
        /// </summary>
        public static string ConvStringToString16Stellen(string s)
        {
            decimal i;
            long zahl = 0;

            try
            {
                if (decimal.TryParse(s, out i))
                {
                    zahl = (long)Math.Round((i * 100));
                }
                else
                {
                    zahl = 0;
                }
                return String.Format("{0:D16}", zahl);
            }
            catch
            {
                return String.Format("{0:D16}", 0);
            }
        }

        /// <summary>
        /// Unlike the 16-digit version, there is no scaling by 100: the int cast truncates the
        /// decimal toward zero, so "123.99" gives "000000000123". Values outside the int range
        /// throw OverflowException in that cast and, like unparseable input, give twelve zeros.
        /// </summary>
        public static string ConvStringToString12Stellen(string s)
        {
            try
            {
                decimal i;
                long zahl = 0;
                if (decimal.TryParse(s, out i))
                {
                    zahl = (int)i;
                }
                else
                {
                    zahl = 0;
                }
                return String.Format("{0:D12}", zahl);
            }
            catch (Exception)
            {
                return String.Format("{0:D12}", 0);
            }

        }

        /// <summary>
        /// Pads hundredths to at least seven digits: "12.5" gives "0001250". Larger values grow
        /// past seven digits rather than being cut, e.g. "123456.78" gives "12345678". Unparseable
        /// input or int overflow gives "0000000".
        /// </summary>
        public static string ConStringToDoubleString(string text)
        {
            try
            {
                decimal d = 0;
                int i;
                if (decimal.TryParse(text, out d))
                {
                    i = (int)Math.Round(d * 100);
                }
                else
                    i = 0;

                return String.Format("{0:D7}", i);
            }
            catch (Exception)
            {
                return String.Format("{0:D7}", 0);
            }
        }

        /// <summary>
        /// 7 Stellen mit Vorzeichen
        /// </summary>
        public static string ConvStringToDoubleStringChipValue7(string text)
        {
            // Returns the sign and the magnitude separated by a pipe: "-3.5" gives "-|0000350",
            // "2" gives "+|0000200", and unparseable text gives "+|0000000". The sign changes only
            // after the cast succeeds, so an overflow also returns "+" with zeros.
            decimal d = 0;
            int i;
            String vorz = "+";
            try
            {
                if (decimal.TryParse(text, out d))
                {
                    i = (int)Math.Round(d * 100);
                    if (i < 0)
                    {
                        vorz = "-";
                        i *= -1;
                    }
                    else
                        vorz = "+";
                }
                else
                    i = 0;
                return vorz + "|" + String.Format("{0:D7}", i);
            }
            catch (Exception)
            {
                return vorz + "|" + String.Format("{0:D7}", 0);
            }
        }

        /// <summary>
        ///  9 Stellen mit Vorzeichen
        /// </summary>
        public static string ConvStringToDoubleStringChipValue9(string text)
        {
            // Same as the seven-digit variant but with nine digits: "-3.5" gives "-|000000350".
            decimal d = 0;
            int i;
            String vorz = "+";
            try
            {
                if (decimal.TryParse(text, out d))
                {
                    i = (int)Math.Round(d * 100);
                    if (i < 0)
                    {
                        vorz = "-";
                        i *= -1;
                    }
                    else
                        vorz = "+";
                }
                else
                    i = 0;
                return vorz + "|" + String.Format("{0:D9}", i);
            }
            catch (Exception)
            {
                return vorz + "|" + String.Format("{0:D9}", 0);
            }
        }

        public static DateTime GetDateFromStringYYMMTT(string data)
        {
            // z.B. 130929
            try
            {
                // Two-digit years are placed in 2000 to 2099. Text that is too short, non-numeric
                // or not a valid date, e.g. "130230", returns DateTime.Now, including the current
                // time of day.
                int year = int.Parse(data.Substring(0, 2)) + 2000;
                int month = int.Parse(data.Substring(2, 2));
                int day = int.Parse(data.Substring(4, 2));
                return new DateTime(year, month, day);
            }
            catch
            {
                return DateTime.Now;
            }
        }

        public static string GetVorz(string text)
        {
            decimal d = 0;
            // Only a parseable value below zero gives "-"; "-0", empty and unparseable text give
            // "+".
            if (decimal.TryParse(text, out d))
            {
                if (d < 0)
                    return "-";
                else
                    return "+";
            }
            else
                return "+";
        }

        public static string[] SplittData(string data)
        {
            return data.Split('|');
        }

        /// <summary>
        /// Splits on semicolons, not commas; SplittData above splits on pipes.
        /// </summary>
        public static string[] SplittDataKomma(string data)
        {
            return data.Split(';');
        }

        public static string GetStringFromBetrag(string data)
        {
            // Turns hundredths into a two-decimal string without a catch: "  150 " gives "1.50",
            // while null or unparseable text throws to the caller.
            double d = Math.Round((double.Parse(data.Trim()) / 100.0), 2);
            return string.Format("{0:F2}", d);
        }

        public static double GetDoubleFromString(string data)
        {
                // Uses the same parsing as GetStringFromBetrag but returns the number: "150" gives
                // 1.5.
                return Math.Round((double.Parse(data.Trim()) / 100.0), 2);
        }

        /// <summary>
        /// Gaestezahl aus Kasse leeren wenn 0
        /// </summary>
        public static string GetStringFromInt(string text)
        {
            // Zero and unparseable text both give an empty string; other values come back
            // normalised, so "007" gives "7".
            int i = 0;
            if (int.TryParse(text, out i))
            {
                if (i == 0)
                    return string.Empty;
                else
                    return i.ToString();
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Tabelle aus der kasse leeren wenn 0
        /// </summary>
        public static string GetStringFromLong(string text)
        {
            // Applies the same rule to values in the long range: "0" gives an empty string and
            // "0042" gives "42".
            long i = 0;
            if (long.TryParse(text, out i))
            {
                if (i == 0)
                    return string.Empty;
                else
                    return i.ToString();
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The last two characters of the untrimmed text decide whether decimals are shown: "1200"
        /// gives "12" and "1205" gives "12.05". Zero, negative values, text shorter than two
        /// characters and unparseable text give an empty string.
        /// </summary>
        public static string GetTischNummerFromString(string data)
        {
            try
            {
                bool komma = false;
                long teiler = long.Parse(data.Substring(data.Length - 2, 2));
                if (teiler > 0)
                    komma = true;
                else
                    komma = false;

                double d = Math.Round((double.Parse(data.Trim()) / 100.0), 2);
                if (d > 0)
                {
                    if (komma)
                    {
                        return string.Format("{0:F2}", d);
                    }
                    return ((long)d).ToString();
                }
                else
                    return string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        public static string GetStringFromZi(string data)
        {
            // Turns tenths into one decimal: "125" gives "12.5". Unparseable text throws to the
            // caller.
            double d = Math.Round((double.Parse(data.Trim()) / 10.0), 1);
            return string.Format("{0:F1}", d);
        }

        /// <summary>
        /// With clsVariablen.schweiz set, every comma becomes a period ("12,50" gives "12.50");
        /// otherwise the text comes back unchanged, null included. With the flag set, null input
        /// throws on Contains.
        /// </summary>
        public static string CheckSchweiz(string eingabe)
        {
            string ergebnis = string.Empty;
            if (clsVariablen.schweiz)
            {
                if (eingabe.Contains(","))
                {
                    ergebnis = eingabe.Replace(',', '.');
                }
                else
                    ergebnis = eingabe;
            }
            else
                ergebnis = eingabe;

            return ergebnis;
        }

        /// <summary>
        /// Splits each OMList line on pipes. Field 0 is the article number, 1 the Warengruppe, 2
        /// the text, 3 the sort value, 4 the Bonsortierung number and 5 the "BEIL" marker; optional
        /// fields are 6 for "U", 7 for the Beilagen card and 8 for "1" as the Beilagen group. All
        /// seven tables are written to OMDaten only after the whole list succeeds. A line with
        /// fewer than six fields throws, is logged, and leaves OMDaten with its previous tables.
        /// </summary>
        public void LadeArtikelToOM()
        {
            bool sortiert_nach_warengruppe = false;
            string warengruppe = string.Empty;
            string temp_warengruppe = string.Empty;
            string artikel_nummer = string.Empty;
            string artikel_text = string.Empty;
            string artikel_sortbo = string.Empty;
            string artikel_nummer_bonsort = string.Empty;
            string artikel_beil_karte = string.Empty;

            List<string> oms = new List<string>();
            List<OrdermanDatenArtikel> List_Warengruppen = new List<OrdermanDatenArtikel>();
            SortedDictionary<int, OrdermanBonsortierungArtikel> sd_BSA = new SortedDictionary<int, OrdermanBonsortierungArtikel>();
            Hashtable artikelGruppe = new Hashtable();
            Hashtable beilagen = new Hashtable();
            Hashtable beilagenProWarengruppe = new Hashtable();
            Hashtable beilagenKarte = new Hashtable();
            Hashtable beilagenGruppe = new Hashtable();

            List<string> lStrSort = _OD.OMDaten.OMList;
            try
            {
                foreach (string s in lStrSort)
                {
                    string[] split = s.Split('|');
                    artikel_nummer = split[0].Trim();
                    warengruppe = split[1].Trim();
                    artikel_text = split[2].Trim();
                    artikel_sortbo = split[3].Trim();
                    artikel_nummer_bonsort = split[4].Trim();
                    
                    

                    // Bonsortierung
                    try
                    {
                        // Only sort values from 9900 to 9999 become Bonsortierung entries, kept in
                        // a SortedDictionary keyed by Bsnummer. A non-numeric sort value, or a
                        // Bsnummer that is already present, throws inside this try and is skipped,
                        // so the first entry for a number wins.
                        if (int.Parse(artikel_sortbo) >= 9900 && int.Parse(artikel_sortbo) <= 9999)
                        {
                            OrdermanBonsortierungArtikel BSA = new OrdermanBonsortierungArtikel(artikel_sortbo, artikel_nummer_bonsort);
                            sd_BSA.Add(BSA.Bsnummer, BSA);
                        }
                    }
                    catch
                    {
                    }


                 
                    if (split[5] == "BEIL")
                    {
                        // beilagen acts as a set of the sort values marked BEIL; the Contains
                        // check keeps Hashtable.Add from throwing on a repeated value.
                        if (!beilagen.Contains(artikel_sortbo))
                            beilagen.Add(artikel_sortbo, true);
                    }

                    //Gruppe für beilagen
                    if (split.Length > 8)
                    {
                        if (split[8] == "1")
                        {
                            if (!beilagenGruppe.Contains(artikel_sortbo))
                                beilagenGruppe.Add(artikel_sortbo, true);
                        }

                    }
                    // bekommt die Beilagenkartennummer des aktuellen Artikels
                    if (split.Length > 7)
                    {
                        artikel_beil_karte = split[7].Trim();
                        if (!string.IsNullOrEmpty(artikel_beil_karte))
                        {
                            // Only the first non-empty card seen for a Warengruppe is kept.
                            // beilagenKarte collects those cards as keys with null values, so a
                            // card that appears only on later lines of a group that already has
                            // one is not added.
                            if (!beilagenProWarengruppe.Contains(warengruppe))
                            {
                                beilagenProWarengruppe.Add(warengruppe, artikel_beil_karte);
                                if (!beilagenKarte.Contains(artikel_beil_karte))
                                {
                                    beilagenKarte.Add(artikel_beil_karte, null);
                                }
                            }
                        }
                    }


                    if (split.Length >= 7)
                    {
                        // The "U" flag applies to this line only: it is appended to the stored
                        // entry and reset at the end of each iteration.
                        if (split[6] == "U")
                            sortiert_nach_warengruppe = true;
                    }

                    // Groups lines by runs. A line whose Warengruppe equals the current run is
                    // appended to that group's list. A new Warengruppe opens a list whose
                    // OrdermanDatenArtikel takes this first line's text and "U" flag. Entries read
                    // "sortvalue|bonsortnumber", with "|U" appended when flagged.
                    if (warengruppe == temp_warengruppe)
                    {
                        oms = (List<string>)artikelGruppe[warengruppe];
                        if (sortiert_nach_warengruppe)
                            oms.Add(artikel_sortbo + "|" + artikel_nummer_bonsort + "|U");
                        else
                            oms.Add(artikel_sortbo + "|" + artikel_nummer_bonsort);
                    }
                    else
                    {
                        
                        // A Warengruppe that already has a list but is not the current run adds
                        // nothing, and temp_warengruppe stays unchanged. For the order A, B, A,
                        // the second A line is therefore not stored.
                        if (artikelGruppe.Contains(warengruppe))
                        {
                            
                        }
                        else
                        {
                            oms = new List<string>();
                            List_Warengruppen.Add(new OrdermanDatenArtikel(warengruppe, artikel_text, sortiert_nach_warengruppe));
                            temp_warengruppe = warengruppe;
                            
                            if (sortiert_nach_warengruppe)
                                oms.Add(artikel_sortbo + "|" + artikel_nummer_bonsort + "|U");
                            else
                                oms.Add(artikel_sortbo + "|" + artikel_nummer_bonsort);

                            artikelGruppe.Add(warengruppe, oms);
                        }
                    }
                        sortiert_nach_warengruppe = false;  
                }
                _OD.OMDaten.HashArtikel = artikelGruppe;
                _OD.OMDaten.omListWG = List_Warengruppen;
                _OD.OMDaten.OmListBS = sd_BSA;
                _OD.OMDaten.HashBeilagen = beilagen;
                _OD.OMDaten.HashBeilproWg = beilagenProWarengruppe;
                _OD.OMDaten.HashKarteBeilage = beilagenKarte;
                _OD.OMDaten.HashBeilGruppe = beilagenGruppe;
            }
            catch (Exception ex)
            {
                clsVariablen._logger.ErrorException("LadeArtikelToOM", ex);
            }
        }
        private static FileStream statFStream = null;
        /// <summary>
        /// File.Open with only a mode opens the file read/write without sharing, and the stream
        /// stays open in statFStream until CloseSperreFile, so other opens of the file fail in the
        /// meantime. An IOException, e.g. when the file is already held, is ignored and leaves
        /// statFStream as it was.
        /// </summary>
        public static void SperreFile()
        {
            try
            {
                string FilenameBew = clsVariablen.GetPathOM + "prStartOrdermanEXE.bew";
                statFStream = File.Open(FilenameBew, FileMode.OpenOrCreate);
            }
            catch (IOException)
            {
            }
            catch (Exception)
            {
                if (statFStream != null)
                    statFStream.Close();
            }

        }

        /// <summary>
        /// Closes the stream held by SperreFile but keeps the reference; a call before any
        /// SperreFile does nothing.
        /// </summary>
        public static void CloseSperreFile()
        {
            try
            {
                if (statFStream != null)
                    statFStream.Close();
            }
            catch (IOException)
            {
            }
            catch (Exception)
            {
                if (statFStream != null)
                    statFStream.Close();
            }

        }

        public static string FormatDouble2(double d)
        {

            // Formats with two decimals in the current culture: 3.456 gives "3.46".
            return string.Format("{0:F2}", d);
        }
        public static string FormatDouble2Gaeste(double d)
        {
            // Zero gives an empty string. Other values get up to two decimals with no trailing
            // zeros and no leading zero: 2.0 gives "2", 2.50 gives "2.5" and 0.5 gives ".5".
            if (d == 0)
                return string.Empty;
            else
            {
                return string.Format("{0:.##}", d);
            }
        }



        /// <summary>
        /// Reads ZA&lt;ws&gt;.txt from the GetPathMfserver folder as Windows-1252. Each non-empty
        /// line is split on pipes into number, text and a percentage in hundredths, so "1500"
        /// becomes "15.00" and an empty third field leaves the percentage empty. A missing file, or
        /// a line with fewer than three fields, logs the error and returns an empty list, dropping
        /// the lines already read.
        /// </summary>
        public static List<clsZaart> ReadZaList(string ws)
        {
            string strZeile;
            List<clsZaart> Zaarten = new List<clsZaart>();
            try
            {
                using (StreamReader ZaSR = new StreamReader(clsVariablen.GetPathMfserver + "ZA"+ws+".txt", Encoding.GetEncoding(1252)))
                {
                    while ((strZeile = ZaSR.ReadLine()) != null)
                    {
                        if (!string.IsNullOrEmpty(strZeile))
                        {
                            string[] split = strZeile.Split('|');
                            string zaart_nr = split[0].Trim();
                            string zaart_text = split[1].Trim();
                            string zaart_prozent = string.Empty;
                            if (!string.IsNullOrEmpty(split[2]))
                            {
                                zaart_prozent = clsHelpFunc.ConvDoubleToString2(split[2]);
                            }
                            Zaarten.Add(new clsZaart(zaart_nr, zaart_text, zaart_prozent));
                            
                        }
                    }
                }

                return Zaarten;
            }
            catch (Exception ex)
            {
                WriteLog.OnLogFileEvent(new object(),
                       new LogFileArgs(ex, "FillLagerListView", ex.Message, "clsLagerdispDaten-Konstruktor"));
                return new List<clsZaart>();
            }
        }
        /// <summary>
        /// Opens OM&lt;WS&gt;.rec from GetPathOM only when it exists, then reads it line by line
        /// and compares each line with OMDaten.FilenameSignWithoutPath. A missing file does
        /// nothing.
        /// </summary>
        public static void PrintBillToOMGuertel(OrdermanDevice OD, bool wiederholt = false)
        {
            StreamReader file = null;
            try
            {
                string FilepathRecMia = clsVariablen.GetPathOM + "OM"+OD.WS+".rec";
                if (System.IO.File.Exists(FilepathRecMia))
                {
                    file = new System.IO.StreamReader(FilepathRecMia, Encoding.GetEncoding(1252));

                    string signatureStream = string.Empty;
                    string line = string.Empty;
                    while ((line = file.ReadLine()) != null)
                    {
                        if (line == OD.OMDaten.FilenameSignWithoutPath)
                        {
                            signatureStream = OD.OMDaten.SignStream;
                        }
                        else
                        {

                        }
                    }

                }
            }
            catch (IOException ioEx)
            {
                // On an IOException the method calls itself once and reads the file again from
                // the start; a second failure is logged. Each call's finally closes its own reader.
                if (!wiederholt)
                    PrintBillToOMGuertel(OD, true);
                else
                    WriteLog.OnLogFileEvent(new object(),
                       new LogFileArgs(ioEx, "PrintBillToGuertel", ioEx.Message, "clsHelpFunc"));
            }
            catch (Exception ex)
            {
                WriteLog.OnLogFileEvent(new object(),
                       new LogFileArgs(ex, "PrintBillToGuertel", ex.Message, "clsHelpFunc"));
            }
            finally
            {
                if (file != null)
                    file.Close();
            }
        }
    }
}
