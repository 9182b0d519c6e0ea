/*
 * Holds one proposed move of a member object, by key and unsorted index, to a target owner,
 * together with a value factor and its position in a SuggestionList. Selection changes are
 * reported to the list: the public setter and UpdateSelected both call AddSelectedMember or
 * CheckSelectedMember and differ only in the flag passed. A negative list index marks the
 * suggestion as outdated, clears its selection and makes the public setter ignore further changes.
 * FromOwner and Illegal are worked out from the layer's current state on every read.
 */
using SymeLor.GeoMarketing.Backend;
using SymeLor.GeoMarketing.Interfaces.District;

namespace SymeLor.GeoMarketing.District
{
    class Suggestion : IDistrictSuggestion
    {
        #region member variables
        private int _memberKey;
        private int _unsortedMemberIndex;
        /// <summary>
        /// Key, not index, of the owner the member would move to; Illegal converts it to an index.
        /// </summary>
        private int _toOwner;
        private double _valueFactor;

        private SuggestionList _list;
        /// <summary>
        /// Position in the list; a negative value marks the suggestion as outdated.
        /// </summary>
        private int _listIndex;
        private bool _selected;
        #endregion

        #region constructor
        internal Suggestion( int memberKey, int unsortedMemberIndex, int toOwner, double valueFactor,
            SuggestionList list, int listIndex )
        {
            _memberKey = memberKey;
            _unsortedMemberIndex = unsortedMemberIndex;
            _toOwner = toOwner;
            _valueFactor = valueFactor;
            _selected = false;

            _list = list;
            _listIndex = listIndex;
        }
        #endregion

        /// <summary>
        /// A negative index clears the selection without telling the list.
        /// </summary>
        internal void SetListIndex( int listIndex )
        {
            _listIndex = listIndex;
            if (_listIndex < 0)
                _selected = false;
        }

        #region implementation of IDistrictSuggestion
        public int MemberKey
        {
            get
            {
                return _memberKey;
            }
        }

        /// <summary>
        /// This index is needed to access the record member tables.
        /// </summary>
        internal int UnsortedMemberIndex
        {
            get
            {
                return _unsortedMemberIndex;
            }
        }

        public int FromOwner
        {
            get
            {
                // Read from the base column on each call, so it follows the member's current
                // assignment rather than the one when the suggestion was made.
                return ((Column)_list.DistrictLayer.BaseColumn).GetOwnerKey( _unsortedMemberIndex );
            }
        }

        public int ToOwner
        {
            get
            {
                return _toOwner;
            }
        }

        public double ValueFactor
        {
            get
            {
                return _valueFactor;
            }
        }

        /// <summary>
        /// True when the member, the target owner or the current owner is directly
        /// aggregation-locked; locks of owners further up are not checked here.
        /// </summary>
        public bool Illegal
        {
            get
            {
                Layer baseLayer = (Layer)_list.DistrictLayer.BaseLayer;

                // direct locking of the member object
                if (baseLayer.IsObjectAggregationLocked_Unsorted_Impl( _unsortedMemberIndex ))
                    return true;

                Layer ownerLayer = (Layer)_list.DistrictLayer.BaseColumn.OwnerLayer;
                // Owner keys are turned into unsorted indices before the lock lookup.
                if (ownerLayer.IsObjectAggregationLocked_Unsorted_Impl( ownerLayer.GetUnsortedObjectIndex( _toOwner ) ))
                    return true;
                if (ownerLayer.IsObjectAggregationLocked_Unsorted_Impl( ownerLayer.GetUnsortedObjectIndex( FromOwner ) ))
                    return true;
                return false;
            }
        }

        public bool Selected
        {
            get
            {
                return _selected;
            }
            set
            {
                // check inhibitors against selecting:
                if (_listIndex < 0)
                    // suggestion list has advanced, this suggestion is obsolete
                    return;

                // Setting the same value again does not call the list.
                if (value == _selected)
                    return;

                _selected = value;
                if (_selected)
                {
                    _list.AddSelectedMember( _unsortedMemberIndex, true );
                }
                else
                {
                    // Deselecting asks the list to check the member rather than remove it straight
                    // away.
                    _list.CheckSelectedMember( _unsortedMemberIndex, true );
                }
            }
        }

        public double GetColumnValue( int objectiveColumn )
        {
            Layer baseLayer = (Layer)_list.DistrictLayer.BaseLayer;
            // The value is read under a read lock inside a transaction; the commit in finally runs
            // after the return value has been computed.
            Transaction transAction = baseLayer.StartAndGetTransaction( null );
            try
            {
                baseLayer.ReadLock( transAction );
                return _list.DistrictLayer.GetValue( _unsortedMemberIndex, objectiveColumn );
            }
            catch
            {
                baseLayer.RollbackTransaction();
                throw;
            }
            finally
            {
                baseLayer.CommitTransaction();
            }
        }

        public void ShowOnMap( bool overrideScaleChange )
        {
            // The list finds the suggestion by its position, not by its member key.
            _list.ShowOnMap( _listIndex, overrideScaleChange );
        }
        #endregion

        /// <summary>
        /// Like the public setter, but without the outdated check and with false passed to the
        /// list.
        /// </summary>
        internal void UpdateSelected( bool value )
        {
            // update the local variable
            if (_selected == value)
                return;
            _selected = value;

            // force an update of the tables
            if (_selected)
            {
                _list.AddSelectedMember( _unsortedMemberIndex, false );
            }
            else
            {
                _list.CheckSelectedMember( _unsortedMemberIndex, false );
            }
        }

        internal void UpdateValueFactor( double valueFactor )
        {
            // Only the stored factor changes; the list is not told.
            _valueFactor = valueFactor;
        }
    }
}
