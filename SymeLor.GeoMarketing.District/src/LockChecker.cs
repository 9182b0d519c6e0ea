/*
 * Tells whether a member object's owner, found through a member column, is aggregation-locked,
 * either directly or through owners further up. The constructor builds a tree: for each column of
 * the owner layer that itself links to an owner layer, it adds a checker for the next level.
 * IsOwnerLocked turns a member index into an owner key, and IsOwnerKeyLocked checks that owner and
 * then hands the owner's index to each higher checker.
 */
using System.Collections.Generic;
using SymeLor.GeoMarketing.Backend;

namespace SymeLor.GeoMarketing.District
{
    /// <summary>
    /// This class finds out whether a data object is directly or indirectly locked (depending on the supplied column).
    /// </summary>
    class LockChecker
    {
        #region membervariables
        private Column _memberColumn;
        private Layer _memberLayer;
        private Layer _ownerLayer;
        /// <summary>
        /// One checker for each column of the owner layer that links further up; empty when there
        /// is no owner layer.
        /// </summary>
        private List<LockChecker> _checkersAbove = new List<LockChecker>();
        #endregion

        #region constructor
        public LockChecker( Column memberColumn )
        {
            _memberColumn = memberColumn;
            _memberLayer = _memberColumn.Layer;
            // Null when the column has no owner layer or its owner is not a backend Layer; the
            // checker then reports no owner locks.
            _ownerLayer = _memberColumn.OwnerLayer as Layer;
            if (_ownerLayer == null)
                return;

            // there are links to higher levels
            foreach (Column higherMemberColumn in _ownerLayer.Columns)
            {
                // Only columns that link to an owner layer lead to a higher level.
                if (higherMemberColumn.OwnerLayer != null)
                {
                    _checkersAbove.Add( new LockChecker( higherMemberColumn ) );
                }
            }
        }
        #endregion

        #region public methods
        public bool IsMemberLocked( int unsortedIndex )
        {
            // A negative index counts as not locked.
            if (unsortedIndex < 0)
                return false;
            return _memberLayer.IsObjectAggregationLocked_Unsorted_Impl( unsortedIndex );
        }

        public bool IsOwnerKeyLocked( int ownerKey )
        {
            // A negative key counts as not locked.
            if (ownerKey < 0)
                return false;

            // Needs an owner layer; IsOwnerLocked checks for one, and direct callers must ensure
            // it.
            int unsortedIndex = _ownerLayer.GetUnsortedObjectIndex( ownerKey );
            // A lock on the owner itself is found first. Otherwise each higher checker gets this
            // owner's unsorted index as its member index, since its member layer is this owner
            // layer, so a lock anywhere further up returns true.
            if (_ownerLayer.IsObjectAggregationLocked_Unsorted_Impl( unsortedIndex ))
                return true;

            // check indirect locking
            foreach (LockChecker checkerAbove in _checkersAbove)
            {
                // delegate to the level above
                if (checkerAbove.IsOwnerLocked( unsortedIndex ))
                    return true;
            }

            return false;
        }

        public bool IsOwnerLocked( int memberIndex )
        {
            if (_ownerLayer == null)
                return false;

            if (memberIndex < 0)
                return false;

            // Maps the member to its owner's key through the member column.
            int ownerKey = _memberColumn.GetOwnerKey( memberIndex );
            return IsOwnerKeyLocked( ownerKey );
        }
        #endregion
    }
}
