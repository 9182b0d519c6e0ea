/*
 * Gives callers access to one layer group of a map by wrapping a MapItemGroup, with every member
 * except Key run inside a transaction on the map's layout. Each of those members follows the same
 * steps: start a transaction, take a read or write lock, work on the group, roll back and rethrow
 * on any exception, and call CommitTransaction in the finally block. Getters open transactions
 * with a null name, while each write passes its own name. The count and start index setters fire
 * ChildrenChanged before and after they change the group, inside the same transaction.
 */
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend
{
    /// <summary>
    /// Represents a group of map layers on a map.
    /// </summary>
    public class MapLayerGroup : IMapLayerGroup
    {
        /// <summary>
        /// The map is used only to reach its Layout, which is cast to Layout on each use to get
        /// transactions and locks.
        /// </summary>
        private Map _map;
        /// <summary>
        /// The wrapped group holds all the state; this wrapper keeps no copy of any value it
        /// returns.
        /// </summary>
        private MapItemGroup _group;

        /// <summary>
        /// Both references are stored without checks, so a null argument fails only when a member
        /// that uses it is first called.
        /// </summary>
        public MapLayerGroup(Map map, MapItemGroup group)
        {
            _map = map;
            _group = group;
        }

        #region IMapLayerGroup Members

        /// <summary>
        /// Gets the key of this map layer group.
        /// </summary>
        public int Key
        {
            // Key is read directly, with no transaction or lock, unlike every other getter here.
            get { return _group.Key; }
        }

        /// <summary>
        /// Gets or sets the number of layers to group.
        /// </summary>
        public int MapLayerCount
        {
            get
            {
                // Read-only access starts a transaction with a null name; only the write paths
                // below pass a name.
                Transaction transaction = ((Layout)_map.Layout).StartAndGetTransaction(null);
                try
                {
                    ((Layout)_map.Layout).ReadLock(transaction);

                    // The return value is taken inside the read lock, and the finally block
                    // commits before the caller receives it.
                    return _group.LayerCount;
                }
                catch
                {
                    ((Layout)_map.Layout).RollbackTransaction();
                    // A bare throw rethrows the original exception with its stack trace after the
                    // rollback.
                    throw;
                }
                finally
                {
                    ((Layout)_map.Layout).CommitTransaction();
                }
            }
            set
            {
                Transaction transaction = ((Layout)_map.Layout).StartAndGetTransaction("TA_ChangeMapLayerGrouping");
                try
                {
                    ((Layout)_map.Layout).WriteLock(transaction);

                    // When the count is unchanged the setter returns early, so no events fire and
                    // Resize is not called, though the finally block still commits.
                    if (value == _group.LayerCount)
                        return;

                    // The false and true calls bracket the Resize, so listeners get a matching
                    // pair around the change within one transaction.
                    EventHub.FireEvent(transaction, _group, EventHub.EventType.ChildrenChanged, false);
                    _group.Resize(value);
                    EventHub.FireEvent(transaction, _group, EventHub.EventType.ChildrenChanged, true);
                }
                catch
                {
                    ((Layout)_map.Layout).RollbackTransaction();
                    throw;
                }
                finally
                {
                    ((Layout)_map.Layout).CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Hides all map layers of this group.
        /// </summary>
        public void HideAll()
        {
            Transaction transaction = ((Layout)_map.Layout).StartAndGetTransaction("TA_HideMapLayer");
            try
            {
                ((Layout)_map.Layout).WriteLock(transaction);

                // HideAll sets one Visible flag on the group rather than visiting each layer.
                _group.Visible = false;
            }
            catch
            {
                ((Layout)_map.Layout).RollbackTransaction();
                throw;
            }
            finally
            {
                ((Layout)_map.Layout).CommitTransaction();
            }
        }

        /// <summary>
        /// Gets or sets the start index of the group.
        /// </summary>
        public int StartIndex
        {
            get
            {
                Transaction transaction = ((Layout)_map.Layout).StartAndGetTransaction(null);
                try
                {
                    ((Layout)_map.Layout).ReadLock(transaction);

                    return _group.LayerStartIndex;
                }
                catch
                {
                    ((Layout)_map.Layout).RollbackTransaction();
                    throw;
                }
                finally
                {
                    ((Layout)_map.Layout).CommitTransaction();
                }
            }
            set
            {
                Transaction transaction = ((Layout)_map.Layout).StartAndGetTransaction("TA_ChangeMapLayerGrouping");
                try
                {
                    ((Layout)_map.Layout).WriteLock(transaction);

                    // The old index is read before anything changes because Shift needs both
                    // values; moving a group from 3 to 5 calls Shift(3, 5).
                    int oldStartIndex = _group.LayerStartIndex;

                    // Setting the current start index returns early without events or a Shift.
                    if (value == oldStartIndex)
                        return;

                    EventHub.FireEvent(transaction, _group, EventHub.EventType.ChildrenChanged, false);
                    _group.Shift(oldStartIndex, value);
                    EventHub.FireEvent(transaction, _group, EventHub.EventType.ChildrenChanged, true);
                }
                catch
                {
                    ((Layout)_map.Layout).RollbackTransaction();
                    throw;
                }
                finally
                {
                    ((Layout)_map.Layout).CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of this map layer group.
        /// </summary>
        public string Name
        {
            get
            {
                Transaction transaction = ((Layout)_map.Layout).StartAndGetTransaction(null);
                try
                {
                    ((Layout)_map.Layout).ReadLock(transaction);

                    return _group.Name;
                }
                catch
                {
                    ((Layout)_map.Layout).RollbackTransaction();
                    throw;
                }
                finally
                {
                    ((Layout)_map.Layout).CommitTransaction();
                }
            }
            set
            {
                Transaction transaction = ((Layout)_map.Layout).StartAndGetTransaction("TA_ChangeGroupName");
                try
                {
                    ((Layout)_map.Layout).WriteLock(transaction);

                    // Unlike the count and start index setters, the name setter does not compare
                    // with the old value and fires no events.
                    _group.SetName(value);
                }
                catch
                {
                    ((Layout)_map.Layout).RollbackTransaction();
                    throw;
                }
                finally
                {
                    ((Layout)_map.Layout).CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Shows all map layers of this group.
        /// </summary>
        public void ShowAll()
        {
            Transaction transaction = ((Layout)_map.Layout).StartAndGetTransaction("TA_ShowMapLayer");
            try
            {
                ((Layout)_map.Layout).WriteLock(transaction);

                // ShowAll mirrors HideAll and only changes the transaction name and the flag
                // value.
                _group.Visible = true;
            }
            catch
            {
                ((Layout)_map.Layout).RollbackTransaction();
                throw;
            }
            finally
            {
                ((Layout)_map.Layout).CommitTransaction();
            }

        }

        /// <summary>
        /// Gets whether or not all layers are hidden in the group.
        /// </summary>
        public bool AllHidden
        {
            get
            {
                Transaction transaction = ((Layout)_map.Layout).StartAndGetTransaction(null);
                try
                {
                    ((Layout)_map.Layout).ReadLock(transaction);

                    // AllHidden is the negation of the group's Visible flag, so it is true exactly
                    // when that flag is false.
                    return ! _group.Visible;
                }
                catch
                {
                    ((Layout)_map.Layout).RollbackTransaction();
                    throw;
                }
                finally
                {
                    ((Layout)_map.Layout).CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Removes the group.
        /// </summary>
        public void RemoveGroup()
        {
            Transaction transaction = ((Layout)_map.Layout).StartAndGetTransaction("TA_Map_RemoveLayerGroup");
            try
            {
                ((Layout)_map.Layout).WriteLock(transaction);

                // Ungroup runs under the write lock; this wrapper keeps its references afterwards,
                // so any later call still goes to the same group object.
                _group.Ungroup();
            }
            catch
            {
                ((Layout)_map.Layout).RollbackTransaction();
                throw;
            }
            finally
            {
                ((Layout)_map.Layout).CommitTransaction();
            }
        }
        #endregion

    }
}
