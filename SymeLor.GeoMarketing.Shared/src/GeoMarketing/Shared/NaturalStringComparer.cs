/*
 * Orders strings so that digit runs compare by numeric value, so "file9" sorts before "file10".
 * Each call looks only at the first digit run in each string. If both runs start at the same
 * offset and the text before them is equal under the culture, the runs are compared, and equal
 * runs lead to a recursive comparison of what follows. Otherwise the whole strings are compared
 * case-sensitively under the culture.
 */
namespace SymeLor.GeoMarketing.Shared
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text.RegularExpressions;
    
    public class NaturalStringComparer : IComparer<string>, IComparer
    {
        private static readonly Regex NUMBER = new Regex("[0-9]+", RegexOptions.Compiled);
        private static readonly Regex LEADING_ZEROS = new Regex("^0+", RegexOptions.Compiled);
        private CultureInfo _culture;

        public NaturalStringComparer()
           : this(CultureInfo.CurrentCulture)
        {
        }

        public NaturalStringComparer(CultureInfo culture)
        {
            this._culture = culture;
        }

        #region IComparer<string> Members

        public int Compare(string a, string b)
        {            
            // If the input strings has no numbers in them, then the result is simple
            Match m = NUMBER.Match(a);
            if (!m.Success)
            {
                return String.Compare(a, b, false, this._culture);
            }

            // If other input strings has no corresponding number
            Match n = NUMBER.Match(b);
            if (!n.Success)
            {
                return String.Compare(a, b, false, this._culture);
            }
            
            // The prefixes don't match
            if (m.Index != n.Index)
            {
                return String.Compare(a, b, false, this._culture);
            }

            // The two prefixes have the same length here, so they are compared over m.Index
            // characters.
            int prefix = String.Compare(a, 0, b, 0, m.Index, false, this._culture);
            if (prefix != 0)
            {
                return prefix;
            }

            // Compare the numbers.  First look for leading zeros.
            string mstr = LEADING_ZEROS.Replace(m.ToString(), "");
            string nstr = LEADING_ZEROS.Replace(n.ToString(), "");

            // Once leading zeros are removed, the longer run is the larger number; for example,
            // "12" has 2 digits against 1 for "9", so it sorts after.
            if (mstr.Length != nstr.Length)
            {
                return mstr.Length.CompareTo(nstr.Length);
            }

            int result = mstr.CompareTo(nstr);
            if (result != 0)
            {
                return result;
            }

            // Runs with equal value but different leading zeros are ordered by their raw text, so
            // "007" sorts before "7".
            result = m.ToString().CompareTo(n.ToString());
            if (result != 0)
            {
                return result;
            }
            else
            {
                // Recurse to the rest of the string
                a = a.Substring(m.Index + m.Length);
                b = b.Substring(n.Index + n.Length);

                // Recursion ends once either remainder has no digits, at which point the culture
                // comparison decides.
                return this.Compare(a, b);
            }        
        }

        #endregion
        
        #region IComparer Members

        public int Compare(object a, object b)
        {
            return this.Compare(a.ToString(), b.ToString());
        }

        #endregion
    }
}
