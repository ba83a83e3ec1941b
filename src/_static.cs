/*
 * Static helpers: a swappable resource manager, a grid hit test, a short hex hash, and num2text,
 * which spells a whole number in words. num2text rebuilds three shared word tables through
 * bangun_tabel on every call. It then walks the number in three-digit groups from the largest
 * power of ten down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DevExpress.XtraGrid.Views.Grid;

namespace PluginInterface
{
    public class _static
    {
        /// <summary>
        /// rm is set to the built-in resources; Resources starts as the same manager and is the one
        /// _Culture replaces.
        /// </summary>
        public static System.Resources.ResourceManager rm = global::PluginInterface.Properties.Resources.ResourceManager;

        public static System.Resources.ResourceManager Resources = rm;

        public _static()
        {

        }

        /// <summary>
        /// True only when the point hits a cell in a row with a non-negative handle; rows with
        /// negative handles give false.
        /// </summary>
        public static bool _MouseCheck(MouseEventArgs e, GridView _gridView)
        {
            bool retval = false;
            DevExpress.XtraGrid.Views.Grid.ViewInfo.GridHitInfo hi = _gridView.CalcHitInfo(e.Location);

            if (hi.InRowCell && hi.RowHandle >= 0)
            {
                retval = true;
            }
            return retval;
        }

        /// <summary>
        /// Replaces Resources with a manager for the given base name and assembly; rm is left as it
        /// was.
        /// </summary>
        public static void _Culture(string basename, System.Reflection.Assembly value)
        {
            Resources = new global::System.Resources.ResourceManager(basename, value);
        }

        /// <summary>
        /// Eight uppercase hex digits of string.GetHashCode; a negative hash shows its
        /// two's-complement bits, so -1 gives FFFFFFFF.
        /// </summary>
        public static string GetShortHash(string value)
        {
            return string.Format("{0:X8}", value.GetHashCode());
        }

        /// <summary>
        /// The word tables are keyed by double, so int arguments such as j convert to double on
        /// lookup. numeral covers 0 to 20, the tens and the hundreds.
        /// </summary>
        static Dictionary<double, string> numeral = new Dictionary<double, string>();

        /// <summary>
        /// numeral_power holds the group words for powers of ten from 3 to 15; numeral_desc maps
        /// some words to the word used in their place.
        /// </summary>
        static Dictionary<double, string> numeral_power = new Dictionary<double, string>();
        static Dictionary<string, string> numeral_desc = new Dictionary<string, string>();

        /// <summary>
        /// Clears each table before adding to it, so the rebuild on every num2text call does not
        /// hit duplicate keys.
        /// </summary>
        static void bangun_tabel()
        {
            numeral.Clear();

            numeral.Add(0, string.Empty);
            numeral.Add(1, "Satu");
            numeral.Add(2, "Dua");
            numeral.Add(3, "Tiga");
            numeral.Add(4, "Empat");
            numeral.Add(5, "Lima");
            numeral.Add(6, "Enam");
            numeral.Add(7, "Tujuh");
            numeral.Add(8, "Delapan");
            numeral.Add(9, "Sembilan");
            numeral.Add(10, "Sepuluh");
            numeral.Add(11, "Sebelas");
            numeral.Add(12, "Dua Belas");
            numeral.Add(13, "Tiga Belas");
            numeral.Add(14, "Empat Belas");
            numeral.Add(15, "Lima Belas");
            numeral.Add(16, "Enam Belas");
            numeral.Add(17, "Tujuh Belas");
            numeral.Add(18, "Delapan Belas");
            numeral.Add(19, "Sembilan Belas");
            numeral.Add(20, "Dua Puluh");
            numeral.Add(30, "Tiga Puluh");
            numeral.Add(40, "Empat Puluh");
            numeral.Add(50, "Lima Puluh");
            numeral.Add(60, "Enam Puluh");
            numeral.Add(70, "Tujuh Puluh");
            numeral.Add(80, "Delapan Puluh");
            numeral.Add(90, "Sembilan Puluh");
            numeral.Add(100, "Seratus");
            numeral.Add(200, "Dua Ratus");
            numeral.Add(300, "Tiga Ratus");
            numeral.Add(400, "Empat Ratus");
            numeral.Add(500, "Lima Ratus");
            numeral.Add(600, "Enam Ratus");
            numeral.Add(700, "Tujuh Ratus");
            numeral.Add(800, "Delapan Ratus");
            numeral.Add(900, "Sembilan Ratus");


            //power 3 berulang
            numeral_power.Clear();
            numeral_power.Add(3, "Ribu");
            numeral_power.Add(6, "Juta");
            numeral_power.Add(9, "Milyar");
            numeral_power.Add(12, "Trilyun");
            numeral_power.Add(15, "Katrilyun");

            numeral_desc.Clear();
            numeral_desc.Add(numeral[3], "Tiga");
            numeral_desc.Add(numeral[4], "Empat");
            numeral_desc.Add(numeral[5], "Lima");
            numeral_desc.Add(numeral[6], "Enam");
            numeral_desc.Add(numeral[7], "Tujuh");
            numeral_desc.Add(numeral[8], "Delapan");
            numeral_desc.Add(numeral[9], "Sembilan");
            numeral_desc.Add(numeral[10], "Sepu");


            numeral_desc.Add(numeral[20], "Puluh");
            numeral_desc.Add(numeral[30], "Puluh");
            numeral_desc.Add(numeral[40], "Puluh");
            numeral_desc.Add(numeral[50], "Puluh");
            numeral_desc.Add(numeral[60], "Puluh");
            numeral_desc.Add(numeral[70], "Puluh");
            numeral_desc.Add(numeral[80], "Puluh");
            numeral_desc.Add(numeral[90], "Puluh");

            // Keys here are words joined with no space, such as "Dua" + "Ribu".
            numeral_desc.Add(numeral[2] + numeral_power[3], "Dua" + numeral_power[3]);
            // Word used when the thousands group is the last non-zero group; see num2text.
            numeral_desc.Add(numeral_power[3], numeral_power[3] + global::PluginInterface.Properties.Resources.Satu);


        }

        /// <summary>
        /// Each word is followed by a space, so the result keeps a trailing space. For 2005: at i =
        /// 3, j = 2 adds "Dua" and "Ribu" and n becomes 5; at i = 0, j = 5 adds "Lima", giving "Dua
        /// Ribu Lima ".
        /// </summary>
        public static string num2text(long n)
        {
            bangun_tabel();
            if (n == 0) return global::PluginInterface.Properties.Resources.Nol;

            int i;
            int j;

            List<string> perkata = new List<string>();

            // i is the power of ten below the current group, stepping 15, 12 and so on down to 0;
            // the loop stops early once n reaches 0.
            for (i = 15; i >= 0 && n > 0;)
            {
                if (n.ToString().Length <= i)
                {
                    i -= 3;
                    continue;
                }
                // j takes the digits above 10^i and n keeps the last i digits; leading zeros such
                // as "005" parse to 5.
                j = Convert.ToInt32(n.ToString().Substring(0, n.ToString().Length - i));
                if (i > 0)
                {
                    n = Convert.ToInt64(Convert.ToDecimal(n.ToString().Substring(n.ToString().Length - i, i)));
                }
                else
                {
                    n = 0;
                }

                // The hundreds word comes from numeral, so 500 gives Lima Ratus, followed by the
                // SRatus resource.
                if (j >= 100)
                {
                    perkata.Add(numeral[j - (j % 100)] + global::PluginInterface.Properties.Resources.SRatus);
                    j %= 100;
                }
                if (j >= 10)
                {
                    // 10 to 19 have words of their own, such as Lima Belas for 15.
                    perkata.Add(numeral[j < 20 ? j : j - (j % 10)]);
                    j = j < 20 ? 0 : j % 10;
                }
                // j is now 1 to 9; numeral_desc gives the same word for 3 to 9, and 1 and 2 keep
                // their numeral word.
                if (j > 0)
                {
                    if (numeral_desc.ContainsKey(numeral[j]))
                    {
                        perkata.Add(numeral_desc[numeral[j]]);
                    }
                    else
                    {
                        perkata.Add(numeral[j]);
                    }
                }
                // When n is 0 after the thousands group, as for 3000, the numeral_desc entry for
                // Ribu is used; other groups take the plain power word.
                if (i > 0)
                {
                    if (i == 3 && n == 0)
                    {
                        perkata.Add(numeral_desc[numeral_power[i]]);
                    }
                    else
                    {
                        perkata.Add(numeral_power[i]);
                    }
                }
                i -= 3;
            }


            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (i = 0; i < perkata.Count; i++)
            {
                sb.Append(perkata[i] + " ");
            }
            return sb.ToString();
        }



    }
}
