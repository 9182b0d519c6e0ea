/*
 * Reacts to change notifications from the bound layer, its columns, the map and map layer, text
 * elements and pages, and decides whether the tables returned by GetTables for this element's key
 * must be recomputed (SetTablesDirty or SetTableDirty_Impl) or only redrawn (AddRedrawRectangle).
 * Each handler returns early when the element is disposed, its layout is closed or it is no longer
 * found on its page. Cell selection helpers and the removal of a single column or row work on
 * dictionaries whose long keys hold the row in the upper 32 bits and the column in the lower 32
 * bits, so a removal must shift every such key past the removed index.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using SymeLor.GeoMarketing.Backend.Formulas;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;


namespace SymeLor.GeoMarketing.Backend
{
	/// <summary>
	/// Summary description for TableElement.
	/// </summary>
	public partial class TableElement : FilledLayoutElement, ITableElement, ITOCElement
	{

		#region ------------ Event Handling -------------
		
		/// <summary>
		/// Object, sort and member changes are acted on only in the post-event call, once the layer
		/// holds the new data; column changes are acted on only in the pre-event call;
		/// ColumnOrderChanged and SegmentationChanged do nothing.
		/// </summary>
		private void Handle_LayerChanged(
			Transaction ta, object sender, EventHub.EventType type, bool postEvent, object[] args)
		{
			if (_disposed) return;
			if (!_owner.IsOpen) return;
			if (_layer == null || _layer.Disposed) return;
			if (sender != _layer) return;
			if (_page.FindElement(_key) == null) return;

			TableElement[] owners = null;
			bool update = false;
			switch (type)
			{
				case EventHub.EventType.ObjectsChanged:
				case EventHub.EventType.SortOrderChanged:
				case EventHub.EventType.MemberObjectsChanged:
					if (!postEvent) return;

					owners = GetTables(_key);
					SetTablesDirty(owners, ta);
					break;
				case EventHub.EventType.ColumnsChanged:
					if (postEvent) return;

					update = false;

					// args holds the ids of the changed columns; the scan stops at the first id
					// that affects this table.
					if(_layer != null && !_layer.Disposed)
						foreach(int i in args)
						{
							// Check the layerId
							if(_isTransposed)
							{
								// In a transposed table every table sharing the key can show layer
								// columns, so the column id lists of all of them are searched.
								owners = GetTables(_key);
								foreach(TableElement t in owners)
									for(int j = 0; j < t._layerColumnIDs.Length; ++j)
										if(i == t._layerColumnIDs[j])
										{
											update = true;
											break;
										}
							}
							else
							{
								// Not transposed: only this element's own column ids are compared.
								for(int t = 0; t < _layerColumnIDs.Length; ++t)
									if(i == _layerColumnIDs[t])
									{
										update = true;
										break;
									}
							}

							// Check the formula if the column id is not part of a TableColumn
							if(_dataSourceMode == TableDataSourceMode.Formula && _formulaString != null)
							{
								// A formula can reference columns that are not table columns, so
								// it is parsed against the layer and the keys of ReferencedColumns
								// are compared; a parse error counts as relevant, so an unparsable
								// formula always forces an update.
								Scanner s = new Scanner(_formulaString);
								Parser p = new Parser(s);
								p.Layer = _layer;
								try
								{
									p.Parse();
									foreach(KeyValuePair<int, int> kvp in p.ReferencedColumns)
									{
										if(kvp.Key == i)
										{
											update = true;
											break;
										}

									}

								}
								catch
								{
									update = true;
								}
							}
							if(update == true)
								break;
						}

					// Just redraw if there is no need to update tables
					if(!update) return;

					// do not disturb server up here
					if(owners == null)
						owners = GetTables(_key);
					SetTablesDirty(owners, ta);
					break;
				// These event types are ignored here.
				case EventHub.EventType.ColumnOrderChanged:
				case EventHub.EventType.SegmentationChanged:
					break;
			}
		}

		/// <summary>
		/// Works only in the post-event call and only for columns of the bound layer; relevance is
		/// settled first (column id shown by a table, or referenced by the formula, with a parse
		/// error counting as relevant), then the event type chooses between recomputation and a
		/// plain redraw.
		/// </summary>
		private void Handle_ColumnChanged(
			Transaction ta, object sender, EventHub.EventType type, bool postEvent, object[] args)
		{
			if (_disposed) return;
			if (!postEvent) return;
			if (!Owner.IsOpen) return;

			Column column = (Column)sender;
			if (_layer == null || _layer.Disposed || column.Layer != _layer) return;
			if (_page.FindElement(_key) == null) return;

			// Check if column belongs
			TableElement[] owners = null;
			bool update = false;
			if (_isTransposed)
			{
				owners = GetTables(_key);
				foreach(TableElement t in owners)
					for(int j = 0; j < t._layerColumnIDs.Length; ++j)
						if(t._layerColumnIDs[j] == column.ColumnID)
						{
							update = true;
							break;
						}
			}
			else
			{
				for (int i = 0; i < _layerColumnIDs.Length; ++i)
					if (_layerColumnIDs[i] == column.ColumnID)
					{
						update = true;
						break;
					}
			}

			// Test the formula too
			if (_dataSourceMode == TableDataSourceMode.Formula && _formulaString != null && _layer != null && !_layer.Disposed)
			{
				Scanner s = new Scanner(_formulaString);
				Parser p = new Parser(s);
				p.Layer = _layer;
				try
				{
					p.Parse();
					foreach (KeyValuePair<int, int> kvp in p.ReferencedColumns)
					{
						if (kvp.Key == column.ColumnID)
						{
							update = true;
							break;
						}

					}

				}
				catch
				{
					update = true;
				}
			}

			if (!update)
				return;

			switch(type)
			{
				case EventHub.EventType.NameChanged:
					// A new column name matters only when titles are shown, and not for
					// NodeChildren or Widget tables, whose cells are held in a text matrix.
					if(_showTitles && _dataSourceMode != TableDataSourceMode.NodeChildren && _dataSourceMode != TableDataSourceMode.Widget)
					{
						owners = GetTables(_key);
						SetTablesDirty(owners, ta);
					}
					break;
				case EventHub.EventType.TypeChanged:
				case EventHub.EventType.FormulaChanged:
				case EventHub.EventType.ColumnLinkChanged:
				case EventHub.EventType.LengthChanged:
				case EventHub.EventType.MultilineChanged:
					// Changes that alter how a column's values are produced mark each table dirty
					// and redraw its whole rectangle.
					owners = GetTables(_key);
					foreach(TableElement t in owners)
					{
						t.SetTableDirty_Impl(true, ta);
						t._page.AddRedrawRectangle(t._rect, true);
					}
					break;
				case EventHub.EventType.DataChanged:
					// args[0] gives the inclusive key range FromKey to ToKey of the changed
					// objects; redrawTables collects each affected table once, so each rectangle
					// is queued for redraw once.
					EventHub.ObjectRange range = (EventHub.ObjectRange) args[0];
					if (owners == null)
						owners = GetTables(_key);

					Dictionary<TableElement, bool> redrawTables = new Dictionary<TableElement, bool>();

					// Deal with the formula
					if (!_tableDirty && _dataSourceMode == TableDataSourceMode.Formula && _formulaString != null && _layer != null && !_layer.Disposed)
					{
						bool formulaTruth = false;
						Scanner s = new Scanner(_formulaString);
						Parser p = new Parser(s);
						p.Layer = _layer;
						try
						{
							p.Parse();
							foreach (KeyValuePair<int, int> kvp in p.ReferencedColumns)
							{
								if (kvp.Key == column.ColumnID)
								{
									if (!UpdateNecessary())
										break;
									formulaTruth = true;
									break;
								}
							}
						}
						catch
						{
							formulaTruth = true;
						}

						if (formulaTruth)
						{
							foreach (TableElement t in owners)
							{
								t.SetTableDirty_Impl(true, ta);
								if (!redrawTables.ContainsKey(t))
									redrawTables.Add(t, true);
							}
						}
					}
					// Transposed: row j shows layer column _layerColumnIDs[j]; only a FloatNumber
					// column can change a row's height, and a height differing from
					// _currentRowHeights[j] marks all tables dirty unless this table already is.
					if (_isTransposed)
					{
						for (int i = 0; i < owners.Length; ++i)
						{
							TableElement t = owners[i];
							// formats is a scratch array sized to the cell format type count and
							// handed to GetRowHeight_Impl.
							float[] formats = new float[t._cellFormatTypes.Count];
							for (int j = 0; j < t._layerColumnIDs.Length; ++j)
							{
								if (column.ColumnID == t._layerColumnIDs[j])
								{
									if (column.Type == ColumnType.FloatNumber)
									{
										float height = owners[i].GetRowHeight_Impl(formats, j);
										if (t._currentRowHeights[j] != height)
											if (!_tableDirty)
												SetTablesDirty(owners, ta);
									}
									if (!redrawTables.ContainsKey(t))
										redrawTables.Add(t, true);
								}
							}
						}
					}
					else
					{
						// Not transposed: rows show the objects in _objectKeys, and only objects
						// whose key lies inside the changed range are checked.
						for (int i = 0; i < owners.Length; ++i)
						{
							float[] formats = new float[owners[i]._cellFormatTypes.Count];
							for (int j = 0; j < owners[i]._objectKeys.Count; ++j)
							{
								if (owners[i]._objectKeys[j] >= range.FromKey && owners[i]._objectKeys[j] <= range.ToKey)
								{
									if (column.Type == ColumnType.FloatNumber)
									{
										int row;
										// A title row shifts objects down by one when it appears
										// in this table; for example, the object at index 0 is
										// then measured as row 1.
										if (owners[i].ShowTitles && (owners[i]._isMainElement || owners[i].RepeatsTitle))
											row = j + 1;
										else
											row = j;

										float height = owners[i].GetRowHeight_Impl(formats, row);
										if (owners[i]._currentRowHeights[row] != height)
											if (!_tableDirty)
												SetTablesDirty(owners, ta);
									}
									if (!redrawTables.ContainsKey(owners[i]))
										redrawTables.Add(owners[i], true);
								}
								else if (owners[i]._objectKeys[j] < 0 && IsStatisticKey(owners[i]._objectKeys[j]))
								{
									if (!redrawTables.ContainsKey(owners[i]))
										redrawTables.Add(owners[i], true);
								}
							}
						}
					}
					foreach (TableElement t in redrawTables.Keys)
						t._page.AddRedrawRectangle(t._rect, true);
					break;
				// Formatting-only changes redraw every table without recomputing.
				case EventHub.EventType.DecimalsChanged:
				case EventHub.EventType.SeparatorChanged:
				case EventHub.EventType.DisplayModeChanged:
					owners = GetTables(_key);
					foreach (TableElement t in owners)
					{
						t._page.AddRedrawRectangle(t._rect, true);
					}
					break;
			}
			return;
		}

		/// <summary>
		/// Acts in the post-event call for visibility changes of the one map layer identified by
		/// _mapKey and _mapLayerKey; these change which objects are shown, so every table is marked
		/// dirty.
		/// </summary>
		private void Handle_MapLayerChanged(
			Transaction ta, object sender, EventHub.EventType type, bool postEvent, object[] args)
		{
			if (_disposed) return;
			if (!postEvent) return;
			if (!Owner.IsOpen) return;

			MapLayer sourceMapLayer = (MapLayer)sender;
			// && binds tighter than ||, so the layer comparison applies only while the layer is
			// live, whereas the map key and map layer key comparisons always apply.
			if (_layer != null && !_layer.Disposed && sourceMapLayer.Layer != _layer || sourceMapLayer.Map.Key != _mapKey || sourceMapLayer.Key != _mapLayerKey) return;
			if (_page.FindElement(_key) == null) return;

			TableElement[] owners;
			switch (type)
			{
				case EventHub.EventType.VisibilityChanged:
				case EventHub.EventType.ObjectVisibilityChanged:
				case EventHub.EventType.VisibilityBoundsChanged:
					owners = GetTables(_key);
					SetTablesDirty(owners, ta);
					break;
			}
			return;
		}

		/// <summary>
		/// Handles reactions on the Map's EventHub! (not MapLayer)
		/// </summary>
		private void Handle_MapChanged(
			Transaction ta, object sender, EventHub.EventType type, bool postEvent, object[] args)
		{
			if (_disposed) return;
			if (!postEvent) return;
			if (!Owner.IsOpen) return;

			Map sourceMap = (Map)sender;
			// A null sender passes this check.
			if (sourceMap != null && sourceMap.Key != _mapKey) return;
			if (_page.FindElement(_key) == null) return;

			if (type == EventHub.EventType.MapLayersChanged)
			{
				foreach (int mapLayerKey in args)
				{
					// _mapLayerKey -1 means no map layer is bound; the cached _mapLayer is cleared
					// only when the bound key is among the changed ones and GetMapLayer returns
					// null.
					if (_mapLayerKey != -1 && _mapLayerKey == mapLayerKey && GetMapLayer() == null)
					{
						// Delete the Cached MapLayer Object & recalc
						_mapLayer = null;
						TableElement[] tables = GetTables(_key);
						SetTablesDirty(tables, ta);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Handles text, heading level and size or position changes sent by a TextElement, and
		/// children changes sent by a Page, in both cases only from this element's layout; args of
		/// a children change hold child keys, and null entries are skipped.
		/// </summary>
		private void Handle_TextElementInsertedRemovedChanged(
			Transaction ta, object sender, EventHub.EventType type, bool postEvent, object[] args)
		{
			if (_disposed) return;
			if (!Owner.IsOpen) return;
			if (_page.FindElement(_key) == null) return;

			List<int> changedKeys = new List<int>();

			if (type == EventHub.EventType.TextChanged
				|| type == EventHub.EventType.HeadingLevelChanged
				|| type == EventHub.EventType.SizeOrPositionChanged)
			{
				if (sender is TextElement)
				{
					TextElement source = (TextElement)sender;
					if (((Section)source.Page.Section).Layout != _owner) return;
					changedKeys.Add(source.Key);
				}
				else
					return;
			}
			else if (type == EventHub.EventType.ChildrenChanged && sender is Page)
			{
				if (((Page)sender).Section.Layout != _owner) return;
				foreach (object childKey in args)
				{
					if (childKey != null)
						changedKeys.Add((int) childKey);
				}
			}
			else
				return;

			// Check relevance
			bool relevant = false;
			// Keys no longer found in the layout are skipped; a group is checked through its
			// direct children, and the scan stops at the first relevant element.
			foreach (int key in changedKeys)
			{
				LayoutElement element = ((Layout)_owner).FindElement(key);
				if (element != null)
				{
					if (element.Type == LayoutElementType.Group)
					{
						foreach (LayoutElement groupChild in ((GroupElement)element).Elements)
						{
							CheckRelevance(groupChild, ref relevant);
						}
					}
					else
						CheckRelevance(element, ref relevant);
					if (relevant)
						break;
				}
			}

			if (!relevant)
				return;

			switch (type)
			{
				// Size or position changes recompute only when UpdateNecessary returns true.
				case EventHub.EventType.SizeOrPositionChanged:
					if (UpdateNecessary())
						SetTablesDirty(GetTables(_key), ta);
					break;

				// Text changes rebuild the event subscriptions and redraw every table even when no
				// recomputation is needed.
				case EventHub.EventType.TextChanged:
					TableElement[] owners = GetTables(_key);
					if (UpdateNecessary())
						if (!_tableDirty)
							SetTablesDirty(owners, ta);

					DeregisterEvents();
					RegisterEvents();

					foreach (TableElement t in owners)
					{
						t._page.AddRedrawRectangle(t._rect, true);
					}

					break;

				// Children and heading level changes always mark every table dirty.
				default:
					SetTablesDirty(GetTables(_key), ta);
					break;
			}
			return;
		}

		/// <summary>
		/// In the post-event call of a children change, args hold removed child keys; when this
		/// table's map (_mapKey not -1) is among them, the cached map layer is cleared and every
		/// table is recomputed.
		/// </summary>
		private void Handle_MapRemoved(
			Transaction ta, object sender, EventHub.EventType type, bool postEvent, object[] args)
		{
			if (_disposed) return;
			if (!postEvent) return;
			if (!Owner.IsOpen) return;

			if (_page.FindElement(_key) == null) return;

			if (type == EventHub.EventType.ChildrenChanged)
			{
				foreach (object mapKey in args)
				{
					if (mapKey != null && _mapKey != -1 && _mapKey == (int)mapKey)
					{
						// Delete the Cached MapLayer Object & recalc
						_mapLayer = null;
						TableElement[] tables = GetTables(_key);
						SetTablesDirty(tables, ta);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Public handler that queues a redraw of each table's FormattedRectangle, only when the
		/// owner is a Layout and only in the post-event call; any event type other than
		/// MetadataChanged always redraws.
		/// </summary>
		public void ScheduleRedraw(
			Transaction ta, object sender, EventHub.EventType type, bool postEvent, object[] args)
		{
			#region Check for postEvent Flag

			if (!postEvent) return;

			#endregion

			#region Check if Event contains relevant changes
			if (type == EventHub.EventType.MetadataChanged)
			{
				// A metadata change with no keys is ignored.
				if (args == null || args.Length == 0)
					return;

				bool hasRelevantChanges = false;
				// Each arg is cast to string; only the four listed metadata keys cause a redraw.
				foreach (string key in args)
				{
					if (key.Equals("ProjectAuthor") || key.Equals("ProjectCompany") || key.Equals("ProjectThema") || key.Equals("LayoutSaved"))
					{
						hasRelevantChanges = true;
						break;
					}
				}
				if (!hasRelevantChanges)
					return;
			}
			#endregion

			if(_owner is Layout)
			{
				TableElement[] tables = GetTables(_key);
				foreach(TableElement e in tables)
					e._page.AddRedrawRectangle(e.FormattedRectangle, true);
			}
		}
		/// <summary>
		/// Only the main element deregisters its events and calls UpdateReferences(0); a second
		/// call returns at once.
		/// </summary>
		protected internal override void Dispose()
		{
			if (_disposed) return;
			if (_isMainElement)
			{
				DeregisterEvents();
				UpdateReferences(0);
			}
			base.Dispose();
		}

		#endregion

		#region ---------- layout operations --------------

		#region ---------- properties only used at runtime -----------

		/// <summary>
		/// Cell keys are (row &lt;&lt; 32) + column, as built in RemoveColumn_Impl and
		/// RemoveRow_Impl.
		/// </summary>
		internal bool ContainsSelectedCell_Impl(long cellKey)
		{
			return _selectedCells.ContainsKey(cellKey);
		}

		/// <summary>
		/// The selection changes only when a transaction is given; with a null transaction the call
		/// does nothing.
		/// </summary>
		internal void SelectCell_Impl(long cellKey, Transaction ta)
		{
			if (ta != null)
			{
				_selectedCells[cellKey] = true;
			}
		}

		internal void DeselectCell_Impl(long cellKey, Transaction ta)
		{
			if (ta != null)
			{
				_selectedCells.Remove(cellKey);
			}
		}

		internal void RemoveSelectedCell_Impl(long cellKey, Transaction ta)
		{
			if (ta != null)
			{
				_selectedCells.Remove(cellKey);
			}
		}

		/// <summary>
		/// Gives an empty array when no selection dictionary exists.
		/// </summary>
		internal ICollection<long> SelectedCellKeys_Impl => _selectedCells == null ? (ICollection<long>)new long[0] : _selectedCells.Keys;

		#endregion

		/// <summary>
		/// UpdateNecessary is evaluated once and the same flag goes to every table of the main key,
		/// without a transaction.
		/// </summary>
		internal void SetDirtyIfNecessary()
		{
			if (_disposed)
				throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

			bool update = UpdateNecessary();

			TableElement[] tables = GetTables(GetMainKey());
			foreach (TableElement t in tables)
				t.SetTableDirty_Impl(update, null);
		}

		/// <summary>
		/// The index must lie below the column count and at least two columns must exist, so a
		/// table never loses its last column; with a null transaction only the checks run.
		/// </summary>
		internal void RemoveColumn_Impl(int columnNumber, Transaction ta)
		{
			if (_disposed)
				throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

			if (_columnWidths.Length <= columnNumber || _columnWidths.Length <= 1)
				throw new ArgumentOutOfRangeException("Err_InvalidColumnIndices");

			// In a transposed table bound to a layer, the columns are data objects and cannot be
			// removed one by one. Only text-matrix tables (HoldsData or TableOfContents) allow it.
			if (_isTransposed && _dataSourceMode != TableDataSourceMode.NodeChildren && _dataSourceMode != TableDataSourceMode.Widget)
				throw new InvalidOperationException("Err_TableBoundToLayer");

			if (ta != null)
			{
				// The memento is saved before any change so the transaction can restore the
				// previous state.
				ta.SaveObjectMemento(this);

				// selected cells
				for (int i = 0; i < RowNumber_Impl; ++i)
				{
					for (int j = columnNumber; j < _columnWidths.Length; ++j)
					{
						long key = ((long)i << 32) + j;
						if (_selectedCells.ContainsKey(key))
						{
							_selectedCells.Remove(key);
							if (j > columnNumber)
								_selectedCells[key - 1] = true;
						}
					}
				}
				// active cell
				if (_activeCell > -1)
				{
					int col = (int)_activeCell;
					if (col == columnNumber)
						_activeCell = Int64.MinValue;
					else if (col > columnNumber)
						_activeCell -= 1;
				}

				// Text-matrix tables rebuild each row's string array without the removed column.
				if (_dataSourceMode == TableDataSourceMode.NodeChildren || _dataSourceMode == TableDataSourceMode.Widget)
				{
					for (int i = 0; i < _rowCellFormats.Length; ++i)
					{
						String[] line = new String[_columnWidths.Length - 1];
						Array.Copy(_textMatrix[i], 0, line, 0, columnNumber);
						Array.Copy(_textMatrix[i], columnNumber + 1, line, columnNumber, _columnWidths.Length - columnNumber - 1);
						_textMatrix[i] = line;
					}
				}
				else // Table bound to layer
				{
					// A layer-bound table drops the layer column id at the removed position.
					List<int> newLayerColumnIDs = new List<int>();
					for (int i = 0; i < _layerColumnIDs.Length; ++i)
						if (i != columnNumber)
							newLayerColumnIDs.Add(_layerColumnIDs[i]);
					_layerColumnIDs = newLayerColumnIDs.ToArray();
				}

				// single cell formats
				for (int i = 0; i < RowNumber_Impl; ++i)
				{
					for (int j = columnNumber; j < _columnWidths.Length; ++j)
					{
						long key = ((long)i << 32) + j;
						if (_singleCellFormats.ContainsKey(key))
						{
							if (j > columnNumber)
								_singleCellFormats[key - 1] = _singleCellFormats[key];
							_singleCellFormats.Remove(key);
						}
					}
				}

				// column cell formats
				int[] newColumnCellFormats = new int[_columnCellFormats.Length - 1];
				Array.Copy(_columnCellFormats, 0, newColumnCellFormats, 0, columnNumber);
				if (columnNumber < _columnCellFormats.Length - 1)
					Array.Copy(_columnCellFormats, columnNumber + 1, newColumnCellFormats, columnNumber, _columnCellFormats.Length - columnNumber - 1);
				_columnCellFormats = newColumnCellFormats;

				// single horizontal line formats
				for (int i = 0; i <= RowNumber_Impl; ++i)
				{
					for (int j = columnNumber; j < _columnWidths.Length; ++j)
					{
						long key = ((long)i << 32) + j;
						if (_singleHorizontalLineFormats.ContainsKey(key))
						{
							if (j > columnNumber)
								_singleHorizontalLineFormats[key - 1] = _singleHorizontalLineFormats[key];
							_singleHorizontalLineFormats.Remove(key);
						}
					}
				}

				// single vertical line formats
				for (int i = 0; i < RowNumber_Impl; ++i)
				{
					// The column loop runs to the column count inclusive, covering one more
					// vertical line index than there are columns.
					for (int j = columnNumber; j <= _columnWidths.Length; ++j)
					{
						long key = ((long)i << 32) + j;
						if (_singleVerticalLineFormats.ContainsKey(key))
						{
							if (j > columnNumber)
								_singleVerticalLineFormats[key - 1] = _singleVerticalLineFormats[key];
							_singleVerticalLineFormats.Remove(key);
						}
					}
				}

				// vertical line formats
				int[] newVerticalLineFormats = new int[_verticalLineFormats.Length - 1];
				Array.Copy(_verticalLineFormats, 0, newVerticalLineFormats, 0, columnNumber);
				if(columnNumber < _verticalLineFormats.Length - 1)
					Array.Copy(_verticalLineFormats, columnNumber + 1, newVerticalLineFormats, columnNumber, _verticalLineFormats.Length - columnNumber - 1);
				_verticalLineFormats = newVerticalLineFormats;

				// column widths
				List<float> newColumnWidths = new List<float>();
				for (int i = 0; i < _columnWidths.Length; ++i)
					if(i != columnNumber)
						newColumnWidths.Add(_columnWidths[i]);
				_columnWidths = newColumnWidths.ToArray();

				// Widths are rescaled to sum to 1; for example 0.5, 0.3, 0.2 without the middle
				// column become 0.5/0.7 ≈ 0.714 and 0.2/0.7 ≈ 0.286.
				float theWidth = 0f;
				for(int i=0; i < _columnWidths.Length; ++i)
					theWidth += _columnWidths[i];
				for(int i=0; i < _columnWidths.Length; ++i)
					_columnWidths[i] = _columnWidths[i] / theWidth;
			}
		}

		/// <summary>
		/// Rows can be removed only from transposed tables, where each row is a layer column, and
		/// from text-matrix tables; the row index must lie below RowNumber_Impl.
		/// </summary>
		internal void RemoveRow_Impl(int rowNumber, Transaction ta)
		{
			if (_disposed)
				throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

			if (!_isTransposed && _dataSourceMode != TableDataSourceMode.NodeChildren && _dataSourceMode != TableDataSourceMode.Widget)
				throw new InvalidOperationException("Err_TableBoundToLayer");

			if (RowNumber_Impl <= rowNumber)
				throw new ArgumentOutOfRangeException("Err_InvalidRowIndices");

			if (ta != null)
			{
				ta.SaveObjectMemento(this);

				// selected cells				
				for (int i = rowNumber; i < RowNumber_Impl; ++i)
				{
					for (int j = 0; j < _columnWidths.Length; ++j)
					{
						long key = ((long)i << 32) + j;
						if (_selectedCells.ContainsKey(key))
						{
							_selectedCells.Remove(key);
							if (i > rowNumber)
								_selectedCells[key - (1L << 32)] = true;
						}
					}
				}
				// active cell
				if (_activeCell > -1)
				{
					// The row sits in the upper 32 bits of the active cell key.
					int row = (int)(_activeCell >> 32);
					if (row == rowNumber)
						_activeCell = Int64.MinValue;
					else if (row > rowNumber)
						_activeCell -= 1L << 32;
				}

				if (_dataSourceMode == TableDataSourceMode.NodeChildren || _dataSourceMode == TableDataSourceMode.Widget)
				{
					// Text-matrix tables drop the whole row, while a transposed layer-bound table
					// drops the layer column id at that row index.
					_textMatrix.RemoveAt(rowNumber);
				}
				else // Table bound to layer
				{
					List<int> newLayerColumnIDs = new List<int>();
					for (int i = 0; i < _layerColumnIDs.Length; ++i)
						if (i != rowNumber)
							newLayerColumnIDs.Add(_layerColumnIDs[i]);
					_layerColumnIDs = newLayerColumnIDs.ToArray();
				}

				// single cell formats
				for (int i = rowNumber; i < RowNumber_Impl; ++i)
				{
					for (int j = 0; j < _columnWidths.Length; ++j)
					{
						long key = ((long)i << 32) + j;
						if (_singleCellFormats.ContainsKey(key))
						{
							if (i > rowNumber)
								_singleCellFormats[key - (1L << 32)] = _singleCellFormats[key];
							_singleCellFormats.Remove(key);
						}
					}
				}

				// single horizontal line formats
				for (int i = rowNumber; i <= RowNumber_Impl; ++i)
				{
					for (int j = 0; j < _columnWidths.Length; ++j)
					{
						long key = ((long)i << 32) + j;
						if (_singleHorizontalLineFormats.ContainsKey(key))
						{
							if (i > rowNumber)
								_singleHorizontalLineFormats[key - (1L << 32)] = _singleHorizontalLineFormats[key];
							_singleHorizontalLineFormats.Remove(key);
						}
					}
				}

				// single vertical line formats
				for (int i = rowNumber; i < RowNumber_Impl; ++i)
				{
					for (int j = 0; j <= _columnWidths.Length; ++j)
					{
						long key = ((long)i << 32) + j;
						if (_singleVerticalLineFormats.ContainsKey(key))
						{
							if (i > rowNumber)
								_singleVerticalLineFormats[key - (1L << 32)] = _singleVerticalLineFormats[key];
							_singleVerticalLineFormats.Remove(key);
						}
					}
				}

				// horizontal line formats
				int[] newHorizontalLineFormats = new int[_horizontalLineFormats.Length - 1];
				Array.Copy(_horizontalLineFormats, 0, newHorizontalLineFormats, 0, rowNumber);
				Array.Copy(_horizontalLineFormats, rowNumber + 1, newHorizontalLineFormats, rowNumber, _horizontalLineFormats.Length - rowNumber - 1);
				_horizontalLineFormats = newHorizontalLineFormats;

				// row cell formats
				int[] newRowCellFormats = new int[_rowCellFormats.Length - 1];
				Array.Copy(_rowCellFormats, 0, newRowCellFormats, 0, rowNumber);
				if (rowNumber < _rowCellFormats.Length - 1)
					Array.Copy(_rowCellFormats, rowNumber + 1, newRowCellFormats, rowNumber, _rowCellFormats.Length - rowNumber - 1);
				_rowCellFormats = newRowCellFormats;
			}
		}

		#endregion

	}

}
