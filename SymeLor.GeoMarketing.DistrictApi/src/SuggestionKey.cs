/*
 * Holds a key made of a source owner, a target owner and a column key, and sorts keys by FromOwner
 * and then by ToOwner.
 */
using System;

namespace SymeLor.GeoMarketing.DistrictApi
{
    internal struct SuggestionKey : IComparable<SuggestionKey>
    {
        internal SuggestionKey(int from, int to, string colkey) {
            FromOwner = from;
            ToOwner = to;
            ColumnKey = colkey;
        }
        #region IComparable<Suggestion> Member

        /// <summary>
        /// ColumnKey takes no part in ordering, so keys that differ only in it compare as 0.
        /// </summary>
        public int CompareTo(SuggestionKey other) {
            if (FromOwner == other.FromOwner) {
                return ToOwner - other.ToOwner;
            } else {
                return FromOwner - other.FromOwner;
            }
        }

        #endregion
        internal int FromOwner;
        internal int ToOwner;
        internal string ColumnKey;
    }
}
