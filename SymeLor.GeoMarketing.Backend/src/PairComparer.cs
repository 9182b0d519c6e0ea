using System;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend {
    /// <summary>
    /// Orders pairs by their first value, then by their second value.
    /// </summary>
    internal class PairComparer<T> : IComparer<PairOf<T>> where T : IComparable<T> {
        public int Compare(PairOf<T> a, PairOf<T> b) {
            int c = a[0].CompareTo(b[0]);
            if (c != 0)
                return c;
            return a[1].CompareTo(b[1]);
        }
    }
}
