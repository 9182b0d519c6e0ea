using System;
using System.Collections;
using System.Reflection;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Backend.Formulas;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
    /// <summary>
    /// Holds the selection state of one user for a layer.
    /// </summary>
    public class UserLayerView : IUserLayerView
    {
 #region Fields

        private Layer _layer;
        private int _projectID;
        /// <summary>
        /// One bit per physical object, indexed by unsorted index. Bits can exist for deleted or
        /// grouped objects; the queries below filter those out.
        /// </summary>
        private BitArray _selection;
        /// <summary>
        /// A set bit means the object's selection has flipped an odd number of times since the last
        /// reset. Two toggles of the same object therefore cancel out and leave the bit false.
        /// </summary>
        private BitArray _selectionChanges;
        private bool _disposed;

 #endregion

 #region Constructor and destructor

        /// <summary>
        /// Creates a view with an empty selection for the given layer.
        /// </summary>
        /// <param name="layer">The layer the view belongs to.</param>
        public UserLayerView(Layer layer)
        {
            _layer = layer;
            // Both bit arrays start at the layer's physical object count and are indexed by
            // unsorted index. Every resize below grows them together, so a bit in one always has a
            // partner at the same position in the other.
            _projectID = ((Project)_layer.Project).ID;
            _selection = new BitArray(layer.PhysicalObjectCount_Impl, false);
            _selectionChanges = new BitArray(layer.PhysicalObjectCount_Impl, false);
         	_disposed=false;
        }

        public int ColumnCount    
        {   
            get
            {
                return _layer.ColumnCount;
            }
        }        

        /// <summary>
        /// Checks if the specified object is selected.
        /// </summary>
        /// <param name="objIndex">The index of the object to check.</param>
        /// <returns>A boolean indicating if the object is selected.</returns>
        public bool IsSelected(int objIndex)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            Transaction tr = _layer.StartAndGetTransaction(null);
            try
            {
                _layer.ReadLock(tr);

                // Selection array uses key indexing!
                int unsortedIndex = _layer.SortedIndexToUnsortedIndex_Impl(objIndex);

                // Är indexeringsbasen fortfarande samma som när man mottog selectionen?
                if (unsortedIndex < 0 || unsortedIndex >= _selection.Length)
                    return false;

                return _selection[unsortedIndex];
            }
            catch
            {
                _layer.RollbackTransaction();
                throw;
            }
            finally
            {
                // The transaction is committed in the finally block on every path, including after
                // a rollback in the catch block.
                _layer.CommitTransaction();
            }
        }


        /// <summary>
        /// Checks if the specified object is selected.
        /// </summary>
        /// <param name="unsortedIndex">The unsorted index of the object to check.</param>
        /// <returns>A boolean indicating if the object is selected.</returns>
        public bool IsSelected_Unsorted(int unsortedIndex)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            // Är indexeringsbasen fortfarande samma som när man mottog selectionen?
            if (unsortedIndex < 0 || unsortedIndex >= _selection.Length)
                return false;

            return _selection[unsortedIndex];

        }


        /// <summary>
        /// Checks if the selection state for an object has changed.
        /// </summary>
        /// <param name="unsortedIndex">The unsorted index of the object to check.</param>
        /// <returns>A boolean indicating if the object has changed since last commit.</returns>
        public bool SelectionChanged_Unsorted(int unsortedIndex)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            if (unsortedIndex < 0 || unsortedIndex >= _selectionChanges.Length)
                return false;

            return _selectionChanges[unsortedIndex];
        }

        /// <summary>
        /// Toggles the selected flag for the specified object.
        /// </summary>
        /// <param name="unsortedIndex">The unsorted index of the object to toggle.</param>
        /// <returns>The new selection state of the object.</returns>
        public bool Toggle_Unsorted(int unsortedIndex)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            if (unsortedIndex < 0)
                return false;

            // Om förändringar har gjorts
            if (unsortedIndex >= _selection.Length)
            {
                _layer.ReadLock();
                _selection.Length = _layer.PhysicalObjectCount_Impl;
                _selectionChanges.Length = _layer.PhysicalObjectCount_Impl;
            }

            // The new state is computed from the old bit, and the change bit flips in step with it
            // to keep the odd-flip rule.
            bool newState = !_selection[unsortedIndex];
            _selection[unsortedIndex] = newState;
            _selectionChanges[unsortedIndex] = !_selectionChanges[unsortedIndex];
            return newState;
        }

        /// <summary>
        /// Sets the selected state for the specified object.
        /// </summary>
        /// <param name="unsortedIndex">The unsorted index of the object to set.</param>
        /// <param name="value">The new state.</param>
        public void SetSelected_Unsorted(int unsortedIndex, bool value)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            if (unsortedIndex < 0)
                return;

            // Om förändringar har gjorts
            if (unsortedIndex >= _selection.Length)
            {
                // Deselecting an object that has no bit yet is a no-op, because missing bits
                // already read as unselected. Only a selection needs the arrays to grow.
                if (value == true)
                {
                    _layer.ReadLock();
                    _selection.Length = _layer.PhysicalObjectCount_Impl;
                    _selectionChanges.Length = _layer.PhysicalObjectCount_Impl;
                }
                else
                    return;
            }

            // Kolla om värdet är sig likt
            if (_selection[unsortedIndex] == value)
                return;

            _selection[unsortedIndex] = value;
            _selectionChanges[unsortedIndex] = !_selectionChanges[unsortedIndex];
        }


        /// <summary>
        /// Moves the selected objects to the top of the layer.
        /// </summary>
        public void MoveSelectedToTop()
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            Transaction tr = _layer.StartAndGetTransaction("TA_SortLayer");
            try
            {
                _layer.WriteLock();

                // The selected indices are computed under the write lock. An empty selection
                // returns before MoveRowsToTop, and the finally block still commits.
                int[] selectedIndices=SelectedUnsortedIndices;
                if(selectedIndices.Length==0)
                    return;

                _layer.MoveRowsToTop(selectedIndices, tr);
            }
            catch
            {
                _layer.RollbackTransaction();
                throw;                
            }
            finally
            {
                _layer.CommitTransaction();
            }
        }

        /// <summary>
        /// Checks if all objects in the layer are selected.
        /// </summary>
        /// <returns>A boolean indicating if all objects are selected.</returns>
        public bool AreAllSelected()
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            Transaction tr = _layer.StartAndGetTransaction(null);
            try
            {
                _layer.ReadLock(tr);

                // If the arrays are shorter than the layer, some objects have never been selected,
                // so the answer is false without scanning.
                if (_selection.Length < _layer.PhysicalObjectCount_Impl)
                    return false;

                for (int i = 0; i < Math.Min(_selection.Length, _layer.PhysicalObjectCount_Impl); i++)
                    if ((!_selection[i]) && (!_layer.IsDeletedOrGrouped_Impl(i)))
                        return false;

                return true;
            }
            catch
            {
                _layer.RollbackTransaction();
                throw;
            }
            finally
            {
                _layer.CommitTransaction();
            }
        }

        /// <summary>
        /// Toggles the selected flag for the specified object.
        /// </summary>
        /// <param name="objIndex">The index of the object to toggle.</param>
        /// <returns>The new selection state of the object.</returns>
        public bool ToggleSelected(int objIndex)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            Transaction tr = _layer.StartAndGetTransaction(null);
            try
            {
                _layer.ReadLock(tr);

                // Selection array uses key indexing!
                int unsortedIndex = _layer.SortedIndexToUnsortedIndex_Impl(objIndex);
                if (unsortedIndex < 0)
                    return false;

                // Om förändringar har gjorts
                if (unsortedIndex >= _selection.Length)
                {
                    _selection.Length = _layer.PhysicalObjectCount_Impl;
                    _selectionChanges.Length = _layer.PhysicalObjectCount_Impl;
                }

                bool newState = !_selection[unsortedIndex];
                _selection[unsortedIndex] = newState;
                _selectionChanges[unsortedIndex] = !_selectionChanges[unsortedIndex];
                return newState;
            }
            catch
            {
                _layer.RollbackTransaction();
                throw;
            }
            finally
            {
                _layer.CommitTransaction();
            }
        }

        /// <summary>
        /// Sets the selected flag for the specified object.
        /// </summary>
        /// <param name="objIndex">The index of the object to set.</param>
        /// <param name="value">The new selection state to set.</param>
        public void SetSelected(int objIndex, bool value)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            Transaction tr = _layer.StartAndGetTransaction(null);
            try
            {
                _layer.ReadLock(tr);

                // Selection array uses key indexing!
                int unsortedIndex = _layer.SortedIndexToUnsortedIndex_Impl(objIndex);
                if (unsortedIndex < 0)
                    return;

                // Om förändringar har gjorts
                if (unsortedIndex >= _selection.Length)
                {
                    _selection.Length = _layer.PhysicalObjectCount_Impl;
                    _selectionChanges.Length = _layer.PhysicalObjectCount_Impl;
                }

                // Kolla om värdet är sig likt
                if (_selection[unsortedIndex] == value)
                    return;

                _selection[unsortedIndex] = value;
                _selectionChanges[unsortedIndex] = !_selectionChanges[unsortedIndex];
            }
            catch
            {
                _layer.RollbackTransaction();
                throw;
            }
            finally
            {
                _layer.CommitTransaction();
            }
        }

        /// <summary>
        /// Checks if any object in the layer is selected.
        /// </summary>
        /// <returns>A boolean indicating if any objects are selected.</returns>
        public bool IsAnySelected()
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            Transaction tr = _layer.StartAndGetTransaction(null);
            try
            {
                _layer.ReadLock(tr);
                // The loop is bounded by the smaller of the array length and the physical count,
                // so stale bits beyond the layer and objects beyond the array are both ignored.
                for (int i = 0; i < Math.Min(_selection.Length, _layer.PhysicalObjectCount_Impl); i++)
                    if (_selection[i] && (!_layer.IsDeletedOrGrouped_Impl(i)))
                        return true;

                return false;
            }
            catch
            {
                _layer.RollbackTransaction();
                throw;
            }
            finally
            {
                _layer.CommitTransaction();
            }
        }

        /// <summary>
        /// Clears all selections. ( ClearSecections are stored)
        /// </summary>
        public void DeselectAll()
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            // Ändra i changes om objektet ändrats
            _selectionChanges = _selectionChanges.Xor(_selection);
            _selection.SetAll(false);
        }

        /// <summary>
        /// Checks if the object with the specified key is selected.
        /// </summary>
        /// <param name="objectKey">The key of the object to check.</param>
        /// <returns>A boolean indicating if the object is selected.</returns>
        public bool IsSelectedByKey(int objectKey)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            Transaction tr = _layer.StartAndGetTransaction(null);
            try
            {
                _layer.ReadLock(tr);

                // A negative index means the key is not found in the layer, and the result is
                // false.
                int index = _layer.GetUnsortedObjectIndex(objectKey);

                if (index < 0)
                    return false;

                // Är indexeringsbasen fortfarande samma som när man mottog selectionen?
                if (index >= _selection.Length)
                    return false;

                return _selection[index];

            }
            catch
            {
                _layer.RollbackTransaction();
                throw;
            }
            finally
            {
                _layer.CommitTransaction();
            }
        }

        public ILayer Layer      
        {
            get
            {
                return _layer;
            }
        }


        /// <summary>
        /// Selects all objects. ( Changes are stored)
        /// </summary>
        public void SelectAll()
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            Transaction tr = _layer.StartAndGetTransaction(null);
            try
            {
                _layer.ReadLock(tr);

                if (_selection.Length < _layer.PhysicalObjectCount_Impl)
                {
                    _selection.Length = _layer.PhysicalObjectCount_Impl;
                    _selectionChanges.Length = _layer.PhysicalObjectCount_Impl;
                }

                // The changes flag inverted states now from the current selections state
                // The selection are set to all true
                _selectionChanges = _selectionChanges.Xor(_selection).Not();
                // This also sets bits for deleted or grouped objects. Counts and listings ignore
                // those bits because they check IsDeletedOrGrouped_Impl.
                _selection.SetAll(true);
            }
            catch
            {
                _layer.RollbackTransaction();
                throw;
            }
            finally
            {
                _layer.CommitTransaction();
            }
        }

        /// <summary>
        /// Flips the selection status of all objects in the layer.
        /// </summary>
        public void ToggleAll()
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            Transaction tr = _layer.StartAndGetTransaction(null);
            try
            {
                _layer.ReadLock(tr);

                // Growing a BitArray pads the new bits with false, so new objects start as
                // unselected and unchanged.
                if (_selection.Length < _layer.PhysicalObjectCount_Impl)
                {
                    _selection.Length = _layer.PhysicalObjectCount_Impl;
                    _selectionChanges.Length = _layer.PhysicalObjectCount_Impl;
                }

                // Not inverts in place, and every object flips, so every change flag flips as
                // well. The arrays are grown first so that objects added since the last resize are
                // included as selected.
                _selection = _selection.Not();
                _selectionChanges = _selectionChanges.Not();
            }
            catch
            {
                _layer.RollbackTransaction();
                throw;
            }
            finally
            {
                _layer.CommitTransaction();
            }
        }

        /// <summary>
        /// Toggles the selected flag for the object with the specified key.
        /// </summary>
        /// <param name="objectKey">The key of the object to toggle.</param>
        /// <returns>The new selection state of the object.</returns>
        public bool ToggleSelectedByKey(int objectKey)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);


            Transaction tr = _layer.StartAndGetTransaction(null);
            try
            {
                _layer.ReadLock(tr);

                int unsortedIndex = _layer.GetUnsortedObjectIndex(objectKey);
                if (unsortedIndex < 0)
                    return false;

                // Om förändringar har gjorts
                if (unsortedIndex >= _selection.Length)
                {
                    _selection.Length = _layer.PhysicalObjectCount_Impl;
                    _selectionChanges.Length = _layer.PhysicalObjectCount_Impl;
                }

                bool newState = !_selection[unsortedIndex];
                _selection[unsortedIndex] = newState;
                _selectionChanges[unsortedIndex] = !_selectionChanges[unsortedIndex];
                return newState;
            }
            catch
            {
                _layer.RollbackTransaction();
                throw;
            }
            finally
            {
                _layer.CommitTransaction();
            }
        }

        /// <summary>
        /// Toggles the selected flag for all objects that match the given formula.
        /// </summary>
        /// <param name="formula">A formula string that returns a boolean.</param>
        /// <returns>An indication of if any objects were selected by the formula change.</returns>
        public bool ToggleSelectedByFormula(string formula)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            Transaction tr = _layer.StartAndGetTransaction(null);
            try
            {
                _layer.ReadLock(tr);

                // The formula is parsed against this layer before anything is evaluated. A
                // non-boolean expression throws before any selection bit changes.
                Scanner scanner = new Scanner(formula);
                Parser parser = new Parser(scanner);
                parser.Layer = _layer;
                parser.Parse();

				// The brick is disposed when the block exits, including when an evaluation throws.
				using (FormulaBrick applyBrick = parser.Result.CollapseConstants())
				{
					if (applyBrick.Type() != FormulaDataType.Boolean)
						throw new ParseException("Err_ExpressionMustBeBoolean", applyBrick.Position);

					bool selectionChanged = false;
					// The progress range is the physical object count, and each step reports the
					// unsorted index i.
					Progress progress = new Progress("Progress_EvaluateFormula", 0, _layer.PhysicalObjectCount_Impl, 0, false);
					EventProgressParam progressParam = ((IProgress)_layer.Project.Backend).CreateProgress(progress);
					progressParam.FireStart();
					try
					{
						for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++)
						{
							// Deleted or grouped objects are neither evaluated nor reported as a
							// progress step.
							if (_layer.IsDeletedOrGrouped_Impl(i))
								continue;

							progressParam.FireStep(i);

							// Ajust arrays
							if (i >= _selection.Length)
							{
								_selection.Length = _layer.PhysicalObjectCount_Impl;
								_selectionChanges.Length = _layer.PhysicalObjectCount_Impl;
							}

							object result = applyBrick.Evaluate(i);
							// A DBNull result counts as false: the object keeps its state.
							if(!System.Convert.IsDBNull(result))
								if ((bool)result == true)
								{
									// This is true as soon as any object matches the formula.
									// Every matching object flips, including objects that become
									// unselected.
									selectionChanged = true;
									bool newState = !_selection[i];
									_selection[i] = newState;
									_selectionChanges[i] = !_selectionChanges[i];
								}
						}
					}
					finally
					{
						// The progress display is reset even if an evaluation throws.
						progressParam.FireReset();
					}

					return selectionChanged;
				}
            }
            catch
            {
                _layer.RollbackTransaction();
                throw;
            }
            finally
            {
                _layer.CommitTransaction();
            }
        }

        /// <summary>
        /// Sets the selected flag for the object with the specified key.
        /// </summary>
        /// <param name="objectKey">The key of the object to set.</param>
        /// <param name="value">The new selection state to set.</param>
        public void SetSelectedByKey(int objectKey, bool value)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);


            Transaction tr = _layer.StartAndGetTransaction(null);
            try
            {
                _layer.ReadLock(tr);

                int unsortedIndex = _layer.GetUnsortedObjectIndex(objectKey);
                if (unsortedIndex < 0)
                    return;

                // Om förändringar har gjorts
                if (unsortedIndex >= _selection.Length)
                {
                    _selection.Length = _layer.PhysicalObjectCount_Impl;
                    _selectionChanges.Length = _layer.PhysicalObjectCount_Impl;
                }

                // Kolla om värdet är sig likt
                if (_selection[unsortedIndex] == value)
                    return;

                _selection[unsortedIndex] = value;
                _selectionChanges[unsortedIndex] = !_selectionChanges[unsortedIndex];
            }
            catch
            {
                _layer.RollbackTransaction();
                throw;
            }
            finally
            {
                _layer.CommitTransaction();
            }
        }

        /// <summary>
        /// Sets the selected flag for all objects that match the given formula.
        /// </summary>
        /// <param name="formula">A formula string that returns a boolean.</param>
        /// <param name="value">The new selection state to set.</param>
        /// <returns>An indication of if any objects were selected by the formula change.</returns>
        public bool SetSelectedByFormula(string formula, bool value)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            Transaction tr = _layer.StartAndGetTransaction(null);
            try
            {
                _layer.ReadLock(tr);

                // Parse formula
                Scanner scanner = new Scanner(formula);
                Parser parser = new Parser(scanner);
                parser.Layer = _layer;
                parser.Parse();

				using (FormulaBrick applyBrick = parser.Result.CollapseConstants())
				{
					if (applyBrick.Type() != FormulaDataType.Boolean)
						throw new ParseException("Err_ExpressionMustBeBoolean", applyBrick.Position);

					bool selectionChanged = false;

					for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++)
					{
						// Check if deleted
						if (_layer.IsDeletedOrGrouped_Impl(i))
							continue;

						// Ajust arrays
						if (i >= _selection.Length)
						{
							_selection.Length = _layer.PhysicalObjectCount_Impl;
							_selectionChanges.Length = _layer.PhysicalObjectCount_Impl;
						}

						// Check if already same state
						if (_selection[i] == value)
							continue;

						object result = applyBrick.Evaluate(i);
						if(!System.Convert.IsDBNull(result))
							if ((bool)result == true)
							{
								selectionChanged = true;
								_selection[i] = value;
								_selectionChanges[i] = !_selectionChanges[i];
							}
					}

					return selectionChanged;
				}
			}
			catch
			{
				_layer.RollbackTransaction();
				throw;
			}
			finally
			{
				_layer.CommitTransaction();
			}
		}

 #endregion

 #region Destructor and Dispose

        public bool Closed
        {
            get
            {
                return _disposed;
            }
        }

        /// <summary>
        /// Called when a temporary UserLayerView object is being closed.
        /// This function closes the UserLayerView without trying to remove it from the
        /// lists of active multi-user objects.
        /// </summary>
        public void CloseTemp()
        {
            // A temporary view is only marked disposed. It is not removed from MultiUserManager.
            if (_disposed)
                return;
            _disposed = true;
            _selection = null;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Frees any resources being used by this UserLayerView.
        /// </summary>
        public void Close()
        {
            if (_disposed)
                return;
 
            _disposed = true;
            // The view is marked disposed before it is removed from MultiUserManager, so a
            // repeated Close returns early.
            MultiUserManager.RemoveUserObject(_projectID, _layer.Key);
            _selection = null;
            GC.SuppressFinalize(this);
        }


        ~UserLayerView()
        {
            // The finalizer only closes the view if Close or CloseTemp has not run. Both of those
            // suppress finalization.
            if (_disposed==false)
            {
                Close();
            }            
        }

        /// <summary>
        /// Closes this view.
        /// </summary>
        public void Dispose()
        {
            Close();
        }

 #endregion

 #region Exports

        /// <summary>
        /// Get all selected objects as an array of unsorted object indices.
        /// </summary>
        /// <value>Object indices to objects that are selected.</value>
        /// <returns>A integer array of the selected objects.</returns>
        public int[] SelectedUnsortedIndices
        {
            get
            {
	            // The array is sized by SelectionCount, which uses the same bound and filter as
	            // this loop. This keeps j within the array.
	            int[] indices=new int[SelectionCount];

                int j=0;
                for (int i = 0; i < Math.Min(_selection.Length, _layer.PhysicalObjectCount_Impl); i++)
                    if (_selection[i] && (!_layer.IsDeletedOrGrouped_Impl(i)))
	                    indices[j++]=i;
           
                return indices;
            }
        }

        /// <summary>
        /// Gets the key of the first selected object.
        /// </summary>
        /// <returns>The key of a selected object, or -1 if none is selected.</returns>
        public int GetAnySelectedKey()
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            Transaction tr = _layer.StartAndGetTransaction(null);
            try
            {
                _layer.ReadLock(tr);

                for (int i = 0; i < Math.Min(_selection.Length, _layer.PhysicalObjectCount_Impl); i++)
                    if (_selection[i] && (!_layer.IsDeletedOrGrouped_Impl(i)))
                        return _layer.UnsortedIndexToKey_Impl(i);

                // Returns -1 when no live object is selected.
                return -1;
            }
            catch
            {
                _layer.RollbackTransaction();
                throw;
            }
            finally
            {
                _layer.CommitTransaction();
            }
        }

        /// <summary>
        /// Get all unselected objects as an array of unsorted object indices.
        /// </summary>
        /// <value>Object indices to objects that are unselected.</value>
        /// <returns>A integer array of the unselected objects.</returns>
        public int[] UnselectedUnsortedIndices
        {
            get
            {
                // The size assumes that the logical count equals the number of physical objects
                // that are not deleted or grouped.
                int unselectedCount = _layer.LogicalObjectCount_Impl - SelectionCount;

	            int[] indices=new int[unselectedCount];

                int j=0;
                for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++)
                    if ((i >= _selection.Length || !_selection[i]) && (!_layer.IsDeletedOrGrouped_Impl(i)))
	                    indices[j++]=i;
           
                return indices;
            }
        }


        /// <summary>
        /// Get all selected objects as an array of object keys.
        /// </summary>
        /// <value>Object keys to objects that are selected.</value>
        /// <returns>A integer array of the selected objects.</returns>
        public int[] SelectedKeys
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

                Transaction tr = _layer.StartAndGetTransaction(null);
                try
                {
                    _layer.ReadLock(tr);

                    int[] indices = SelectedUnsortedIndices;
                    for (int i = 0; i < indices.Length; i++)
                    {
                        indices[i] = _layer.UnsortedIndexToKey_Impl(indices[i]);
                    }
                    return indices;
                }
                catch
                {
                    _layer.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _layer.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Get all unselected objects as an array of object keys.
        /// </summary>
        /// <value>Object keys to objects that are unselected.</value>
        /// <returns>A integer array of the unselected objects.</returns>
        internal int[] UnselectedKeys
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

                Transaction tr = _layer.StartAndGetTransaction(null);
                try
                {
                    _layer.ReadLock(tr);

                    int[] indices = UnselectedUnsortedIndices;
                    for (int i = 0; i < indices.Length; i++)
                    {
                        indices[i] = _layer.UnsortedIndexToKey_Impl(indices[i]);
                    }
                    return indices;
                }
                catch
                {
                    _layer.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _layer.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Get all selected objects as an array of indices.
        /// </summary>
        /// <value>Indices to objects that are selected.</value>
        /// <returns>A integer array of the selected objects.</returns>
        public int[] SelectedIndices
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

                Transaction tr = _layer.StartAndGetTransaction(null);
                try
                {
                    _layer.ReadLock(tr);

                    int[] indices = SelectedUnsortedIndices;

                    // Create an array of sorted indices
                    for (int i = 0; i < indices.Length; i++)
                    {
                        indices[i] = _layer.UnsortedIndexToSortedIndex_Impl(indices[i]);
                    }

                    // Sort the array so it is returned in correct sorted order
                    Array.Sort(indices);

                    // Return the result
                    return indices;
                }
                catch
                {
                    _layer.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _layer.CommitTransaction();
                }
            }
        }


        /// <summary>
        /// This function iterates over all selected objects, passing their object keys to the delegate.
        /// The iteration is terminated if the delegate sets its break argument to true.
        /// </summary>
        /// <param name="deleg">The delegate called for each selected object key.</param>
        public void ForEachSelected(ForEachSelectedDelegate deleg)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            Transaction tr = _layer.StartAndGetTransaction(null);
            try
            {
                _layer.ReadLock(tr);

                // The delegate can set this flag through its ref argument to stop the iteration
                // after the current key.
                bool breakk = false;
                for (int i = 0; i < Math.Min(_selection.Length, _layer.PhysicalObjectCount_Impl); i++)
                    if (_selection[i] && (!_layer.IsDeletedOrGrouped_Impl(i)))
                    {
                        // Keys are passed in ascending unsorted-index order.
                        deleg(_layer.UnsortedIndexToKey_Impl(i), ref breakk);
                        if (breakk)
                            break;
                    }
            }
            catch
            {
                _layer.RollbackTransaction();
                throw;
            }
            finally
            {
                _layer.CommitTransaction();
            }
        }

        /// <summary>
        /// Get the total number of selected objects.
        /// </summary>
        /// <value>The count.</value>
        /// <returns>An integer containing the count.</returns>
        public int SelectionCount
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

                Transaction tr = _layer.StartAndGetTransaction(null);
                try
                {
                    _layer.ReadLock(tr);

                    int cnt = 0;
                    for (int i = 0; i < Math.Min(_selection.Length, _layer.PhysicalObjectCount_Impl); i++)
                        if (_selection[i] && (!_layer.IsDeletedOrGrouped_Impl(i)))
                            ++cnt;

                    return cnt;
                }
                catch
                {
                    _layer.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _layer.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Get the total number of changes in the selection.
        /// </summary>
        /// <returns>An integer containing the count.</returns>
        public int SelectionChangeCount
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

                Transaction tr = _layer.StartAndGetTransaction(null);
                try
                {
                    _layer.ReadLock(tr);

                    // Antalet förändringar som har utförts.
                    int cnt = 0;
                    // This loop covers the whole change array without limiting it to the physical
                    // count. IsDeletedOrGrouped_Impl is called for every bit.
                    for (int i = 0; i < _selectionChanges.Length; i++)
                        if ((_selectionChanges[i]) && (!_layer.IsDeletedOrGrouped_Impl(i)))
                            ++cnt;

                    return cnt;
                }
                catch
                {
                    _layer.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _layer.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Get all changed objects as an array of unsorted object indices.
        /// </summary>
        /// <returns>A integer array of the changed objects.</returns>
        private int[] ChangedUnsortedIndices
        {
            get
            {
	            // The array is sized by SelectionChangeCount, which uses the same filter as this
	            // loop.
	            int[] indices=new int[SelectionChangeCount];

                int j=0;
                for (int i = 0; i < _selectionChanges.Length; i++)
                    if (_selectionChanges.Get(i) && (!_layer.IsDeletedOrGrouped_Impl(i)))
	                    indices[j++]=i;
           
                return indices;
            }
        }

        /// <summary>
        /// Get all changed objects as an array of object keys.
        /// </summary>
        /// <returns>A integer array of the changed objects.</returns>
        public int[] SelectionChangedKeys
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

                Transaction tr = _layer.StartAndGetTransaction(null);
                try
                {
                    _layer.ReadLock(tr);

                    int[] indices = ChangedUnsortedIndices;
                    for (int i = 0; i < indices.Length; i++)
                    {
                        indices[i] = _layer.UnsortedIndexToKey_Impl(indices[i]);
                    }
                    return indices;
                }
                catch
                {
                    _layer.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _layer.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Get all changed objects as an array of indices.
        /// </summary>
        /// <returns>A integer array of the changed objects.</returns>
        public int[] SelectionChangedIndices
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

                Transaction tr = _layer.StartAndGetTransaction(null);
                try
                {
                    _layer.ReadLock(tr);

                    int[] indices = ChangedUnsortedIndices;
                    // These positions stay in unsorted-index order. Unlike SelectedIndices, they
                    // are not sorted afterwards.
                    for (int i = 0; i < indices.Length; i++)
                    {
                        indices[i] = _layer.UnsortedIndexToSortedIndex_Impl(indices[i]);
                    }
                    return indices;
                }
                catch
                {
                    _layer.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _layer.CommitTransaction();
                }
            }
        }
        
        /// <summary>
        /// Clears the recorded changes in the selection.
        /// </summary>
        public void ResetSelectionChanges()
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            // Only the change record is cleared. The current selection becomes the baseline for
            // later change tracking.
            for (int i = 0; i < _selectionChanges.Length; i++)
                _selectionChanges[i] = false;
        }

 #endregion

 #region Events

        public event ChangeEventHandler LayerChanged;

        internal void FireChanged(LayerChangeTypes changes, bool causedByThisUser, object[] data)
        {
            if (LayerChanged != null)
                LayerChanged(this, (int)changes, causedByThisUser, data);
        }


        public event UndoEventHandler UndoStackChanged;

        internal void FireUndoStackChanged()
        {
            if (UndoStackChanged != null)
                UndoStackChanged(_layer);
        }


        public event BeforeAndAfterFiringHandler ColumnsFiring;

        internal void FireColumnsFiring(bool complete)
        {
            if (ColumnsFiring != null)
                ColumnsFiring(complete);
        }
 #endregion

 #region Modeller

        /// <summary>
        /// Aggregates all selected objects together.
        /// </summary>
        public int AggregateSelected(string id)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            Transaction tr = _layer.StartAndGetTransaction("TA_AggregateObjects");
            try
            {
                _layer.WriteLock(tr);
                // SelectedKeys is read under the write lock held here, so the aggregated keys
                // match the selection at this moment.
                return _layer.OwnerColumn.AggregateObjects(SelectedKeys, id);
            }
            catch
            {
                _layer.RollbackTransaction();
                throw;
            }
            finally
            {
                _layer.CommitTransaction();
            }
        }


        /// <summary>
        /// Creates aggregate from the selected objects with estimated coordinates and inserts it into the ownercolumn.
        /// </summary>
        /// <param name="ownerColumn">The column where the aggregate will be inserted.</param>
        public int AggregateSelected(IColumn ownerColumn, string id)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            Transaction tr = _layer.StartAndGetTransaction("TA_AggregateObjects");
            try
            {
                _layer.WriteLock(tr);
                // The aggregate is created in the given column rather than the layer's own owner
                // column.
                return ownerColumn.AggregateObjects(SelectedKeys, id);
            }
            catch
            {
                _layer.RollbackTransaction();
                throw;
            }
            finally
            {
                _layer.CommitTransaction();
            }
        }

        /// <summary>
        /// Reverts changes made to this user layer view only.
        /// NOTE! Be very careful that total consistency is maintained after a call to this function.
        /// </summary>
        public void Revert()
        {
            // Both arrays shrink to zero together, so every index reads as unselected and
            // unchanged until a selection grows them again.
            _selection.Length=0;
            _selectionChanges.Length=0;
        }

        /// <summary>
        /// Deselects the object at the given index, or all objects when the select-all marker is given.
        /// </summary>
        /// <param name="objIndex">The object index, or -3 for all objects.</param>
        public void ClearSelection(int objIndex)
        {
            // Clear all
            if (objIndex == -3)
            {
                // Xor works in place on _selectionChanges, so the change bits are updated even
                // though the return value is not stored. It must run before SetAll(false) for the
                // same reason as in DeselectAll.
                _selectionChanges.Xor(_selection);
                _selection.SetAll(false);
            }
            else
            {
                if (_selection[objIndex])
                {
                    _selectionChanges[objIndex] = !_selectionChanges[objIndex];
                    _selection[objIndex] = false;
                }
            }
        }

        internal void RemoveDeletedSelections()
        {
            for (int i = 0; i < _selection.Length; i++)
            {
                if (_selection[i])
                {
                    // A selected bit is cleared when its object lies past the layer or is deleted
                    // or grouped. Its change flag is cleared too, so it stops being reported as
                    // changed.
                    if (i >= _layer.PhysicalObjectCount_Impl || _layer.IsDeletedOrGrouped_Impl(i))
                    {
                        _selection[i] = false;
                        _selectionChanges[i] = false;
                    }
                }
            }
        }
 #endregion
    }
}
