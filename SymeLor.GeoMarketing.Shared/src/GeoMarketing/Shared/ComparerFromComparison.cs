/*
 * Wraps a Comparison<K> delegate so it can be used as either a generic or a non-generic comparer;
 * both Compare overloads call that same delegate.
 */
namespace SymeLor.GeoMarketing.Shared
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    public class ComparerFromComparison<K> : IComparer<K>, IComparer
    {
        private Comparison<K> _comparison;

        public ComparerFromComparison(Comparison<K> comparison)
        {
            this._comparison = comparison;
        }

        #region IComparer<K> Members

        public int Compare(K x, K y)
        {
            return this._comparison(x, y);
        }

        #endregion

        #region IComparer Members

        public int Compare(object x, object y)
        {
            // The casts throw when an argument is not a K, so this overload only suits collections
            // holding K values.
            return this._comparison((K)x, (K)y);
        }

        #endregion
    }
}
