/*
 * Handles cell selection, the active cell, cell geometry and cell text for a table that may be
 * split into several linked tables sharing one main key. A cell is addressed by a long key with
 * the row in the upper 32 bits and the column in the lower 32 bits; _selectedCells, _activeCell
 * and the single-format dictionaries all use this key. The selection methods follow one pattern:
 * they optionally clear the current selection, then select or toggle cells, collect the touched
 * areas per page and fire a single redraw at the end. The active-cell methods get their geometry
 * from GetCellRectangle_Impl, which runs inside its own read-locked owner transaction. FetchText
 * builds the text of each cell, including statistic rows aggregated across the linked tables, and
 * AdaptLayerColumnNumber resizes the format arrays when the layer's column count changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
	/// <summary>
	/// Represents a table.
	/// </summary>
	public partial class TableElement : FilledLayoutElement, ITableElement
	{
		/// <summary>
		/// Selects the specified cell.
		/// </summary>
		/// <param name="rowNumber">The row number of the cell.</param>
		/// <param name="columnNumber">The column number of the cell.</param>
		/// <param name="extendSelection">Determines whether the cell shall be added to the currently selected cells.</param>
		/// <param name="ta">A transaction object.</param>
		private void SelectCell_Impl(int rowNumber, int columnNumber, bool extendSelection, Transaction ta)
		{
			// A null transaction or a negative row or column makes the call do nothing at all; no
			// selection changes and no redraw is fired.
			if (ta != null && rowNumber > -1 && columnNumber > -1)
			{
				// The main key links this table with the tables returned by GetTables, which
				// together display one table split across several pieces.
				int mainKey = this.GetMainKey();
				var redrawDictionary = new Dictionary<Page, RECTANGLE>();

				// Without extendSelection the old selection is cleared first, using the same
				// redraw dictionary that later gets the new cell's area, so one FireRedraw covers
				// both.
				if (extendSelection == false)
				{
					this.ClearSelection(redrawDictionary, ta);
				}

				CellFormat tmpFormat;
				// With a repeating title, row 0 is the title shown in every linked table, so the
				// cell is selected in each of them; its key is just the column, e.g. column 3
				// gives key 3.
				if (_isTitleRepeating && rowNumber == 0)
				{
					var tables = this.GetTables(mainKey);
					for (int i = 0; i < tables.Length; i++)
					{
						long point = (long)columnNumber;
						tables[i].SelectCell_Impl(point, ta);

						ExtendRedrawDictionary(redrawDictionary, (Page)tables[i].Page, tables[i].GetCellRectangle_Impl(0, columnNumber, out tmpFormat));
					}
				}
				else
				{
					// Row in the upper 32 bits, column in the lower: row 2, column 3 gives 2 *
					// 2^32 + 3 = 8589934595.
					long point = (((long)rowNumber) << 32) + columnNumber;
					this.SelectCell_Impl(point, ta);
					ExtendRedrawDictionary(redrawDictionary, this._page, this.GetCellRectangle_Impl(rowNumber, columnNumber, out tmpFormat));
				}

				// Each page collected in the dictionary is repainted once, with the area recorded
				// for it.
				this.FireRedraw(redrawDictionary);
			}
		}

		/// <summary>
		/// Selects the specified row.
		/// </summary>
		/// <param name="rowNumber">The row number.</param>
		/// <param name="extendSelection">Determines whether the row shall be added to the currently selected rows.</param>
		/// <param name="ta">A transaction object.</param>
		private void SelectRow_Impl(int rowNumber, bool extendSelection, Transaction ta)
		{
			// Rows toggle: a row whose cells are all selected is deselected, otherwise every cell
			// of it is selected.
			if (ta != null && rowNumber > -1)
			{
				int mainKey = this.GetMainKey();
				var redrawDictionary = new Dictionary<Page, RECTANGLE>();
				if (extendSelection == false)
				{
					this.ClearSelection(redrawDictionary, ta);
				}

				if (_isTitleRepeating && rowNumber == 0)
				{
					// For the repeated title row, completeness is judged only from this table's
					// _selectedCells; the result is then applied to all linked tables alike.
					bool totallySelected = true;
					for (int i = 0; i < this.ColumnCount; i++)
					{
						long point = (long)i;
						if (_selectedCells.ContainsKey(point) == false)
						{
							totallySelected = false;
							break;
						}
					}

					if (totallySelected)
					{

						var tables = this.GetTables(mainKey);
						for (int i = 0; i < tables.Length; i++)
						{
							for (int j = 0; j < this.ColumnCount; j++)
							{
								long point = (long)j;
								tables[i].DeselectCell_Impl(point, ta);
							}

							// Each linked table is repainted as a whole, not cell by cell.
							ExtendRedrawDictionary(redrawDictionary, (Page)tables[i].Page, tables[i]._rect);
						}
					}
					else
					{
						var tables = this.GetTables(mainKey);
						for (int i = 0; i < tables.Length; i++)
						{
							for (int j = 0; j < this.ColumnCount; j++)
							{
								long point = (long)j;
								tables[i].SelectCell_Impl(point, ta);
							}

							ExtendRedrawDictionary(redrawDictionary, (Page)tables[i].Page, tables[i]._rect);
						}
					}
				}
				else
				{
					// A normal row exists only in this table, so only this table's keys are
					// checked and changed.
					bool totallySelected = true;
					for (int i = 0; i < this.ColumnCount; i++)
					{
						long point = (((long)rowNumber) << 32) + i;
						if (_selectedCells.ContainsKey(point) == false)
						{
							totallySelected = false;
							break;
						}
					}

					if (totallySelected)
					{
						for (int i = 0; i < this.ColumnCount; i++)
						{
							long point = (((long)rowNumber) << 32) + i;
							this.DeselectCell_Impl(point, ta);
						}
					}
					else
					{
						for (int i = 0; i < this.ColumnCount; i++)
						{
							long point = (((long)rowNumber) << 32) + i;
							this.SelectCell_Impl(point, ta);
						}
					}

					// The whole table rectangle is redrawn, whichever cells changed.
					ExtendRedrawDictionary(redrawDictionary, this._page, this._rect);
				}

				this.FireRedraw(redrawDictionary);
			}
		}

		/// <summary>
		/// Selects the specified column.
		/// </summary>
		/// <param name="columnNumber">The column number.</param>
		/// <param name="extendSelection">Determines whether the column shall be added to the currently selected columns.</param>
		/// <param name="ta">A transaction object.</param>
		private void SelectColumn_Impl(int columnNumber, bool extendSelection, Transaction ta)
		{
			// A column spans every linked table, so completeness is checked across all of them and
			// the toggle is applied to all of them.
			if (ta != null)
			{
				int mainKey = this.GetMainKey();
				var redrawDictionary = new Dictionary<Page, RECTANGLE>();
				if (extendSelection == false)
				{
					this.ClearSelection(redrawDictionary, ta);
				}

				// Determine, whether the column was completely selected or not
				bool totallySelected = true;
				var tables = this.GetTables(mainKey);

				// Any unselected cell in any linked table ends both loops and marks the column as
				// not fully selected; with no rows at all the flag stays true and the deselect
				// pass below touches nothing.
				for (int k = 0; k < tables.Length; k++)
				{
					for (int i = 0; i < tables[k].RowNumber_Impl; i++)
					{
						// Each table's own RowNumber_Impl bounds its rows, so pieces of different
						// length are handled individually.
						long point = (((long)i) << 32) + columnNumber;
						if (tables[k]._selectedCells.ContainsKey(point) == false)
						{
							totallySelected = false;
							break;
						}
					}

					if (totallySelected == false)
					{
						break;
					}
				}

				// One decision for all tables: either every cell of the column is deselected or
				// every cell is selected.
				for (int k = 0; k < tables.Length; k++)
				{
					for (int i = 0; i < tables[k].RowNumber_Impl; i++)
					{
						long point = (((long)i) << 32) + columnNumber;
						if (totallySelected)
						{
							tables[k].DeselectCell_Impl(point, ta);
						}
						else
						{
							tables[k].SelectCell_Impl(point, ta);
						}
					}

					ExtendRedrawDictionary(redrawDictionary, (Page)tables[k].Page, tables[k]._rect);
				}

				this.FireRedraw(redrawDictionary);
			}
		}

		/// <summary>
		/// Selects the whole table.
		/// </summary>
		/// <param name="ta">A transaction object.</param>
		private void SelectTable_Impl(Transaction ta)
		{
			// Toggles the whole table: if every cell of every linked table is selected, the
			// selection is cleared, otherwise every cell is selected.
			if (ta != null)
			{
				int mainKey = this.GetMainKey();
				var tables = this.GetTables(mainKey);
				bool tableSelected = true;
				// The three nested loops stop at the first unselected cell; each level checks the
				// flag to break out of its own loop.
				for (int k = 0; k < tables.Length; k++)
				{
					for (int i = 0; i < tables[k].RowNumber_Impl; i++)
					{
						for (int j = 0; j < ColumnCount; j++)
						{
							long point = (((long)i) << 32) + j;
							if (tables[k]._selectedCells.ContainsKey(point) == false)
							{
								tableSelected = false;
								break;
							}
						}
						if (tableSelected == false)
						{
							break;
						}
					}

					if (tableSelected == false)
					{
						break;
					}
				}

				if (tableSelected)
				{
					// The parameterless ClearSelection is used here, so neither the transaction
					// nor a redraw dictionary is passed along.
					this.ClearSelection();
				}
				else
				{
					// Every cell of every linked table is selected, and each table asks its own
					// page to redraw its rectangle directly, without the redraw dictionary.
					for (int k = 0; k < tables.Length; k++)
					{
						for (int i = 0; i < tables[k].RowNumber_Impl; i++)
						{
							for (int j = 0; j < ColumnCount; j++)
							{
								long point = (((long)i) << 32) + j;
								tables[k].SelectCell_Impl(point, ta);
							}
						}

						((Page)tables[k].Page).FireRedrawNeeded(tables[k]._rect, false);
					}
				}
			}
		}
		

		/// <summary>
		/// Gets the rectangle of the specified cell.
		/// </summary>
		/// <param name="row">The row.</param>
		/// <param name="column">The column.</param>
		/// <param name="cellFormat">The cell format.</param>
		/// <returns>The rectangle.</returns>
		private RECTANGLE GetCellRectangle_Impl(int row, int column, out CellFormat cellFormat)
		{
			// A disposed table throws instead of computing a rectangle from released state.
			if (_disposed)
			{
				throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}

			// Inconsistency; since GetActiveCellProperties() acquires a lock on the 
			// ObjectGroup (e.g. within GetTextRectangle()), this function shall be 
			// lock protected as well, rsp. the call to GetActiveCellProperties()
			// would just do nothing (in that case any change of the result would
			// be inconsistent as the ObjectGroup's modification date was not
			// increased)
			Transaction ta = _owner.StartAndGetTransaction(null);
			try
			{
				// Row heights, column widths and the table rectangle are read under the owner's
				// read lock, so they are consistent with each other during the calculation.
				_owner.ReadLock(ta);

				// Row heights are copied into an array; row must be smaller than its length,
				// otherwise the indexing below throws.
				float[] rowHeight = this._currentRowHeights.ToArray();

				// Width left for cell contents: each column carries 2 * padding, and one more
				// padding sits at each outer side, which together is 2 * padding * (columns + 1).
				float tableWidth = this._rect.AbsWidth - 2 * _cellPadding * (_columnWidths.Length + 1);
				float columnSum = 0;
				for (int i = 0; i < _columnWidths.Length; i++)
				{
					columnSum += _columnWidths[i];
				}

				// Y grows upward here: top starts one padding below the table's top and each
				// earlier row moves it further down, so bottom ends up smaller than top.
				int top = _rect.Top - (int)_cellPadding;
				for (int i = 0; i < row; i++)
				{
					top -= (int)rowHeight[i];
				}

				int bottom = top - (int)rowHeight[row];

				int left = _rect.Left + (int)_cellPadding;
				for (int i = 0; i < column; i++)
				{
					// Each column takes its weight's share of tableWidth plus 2 * padding,
					// truncated per step; e.g. Left 0, AbsWidth 300, padding 5, widths {1, 2}:
					// tableWidth 270, column 0 spans 5..105, column 1 spans 105..295.
					left += (int)(2 * _cellPadding + _columnWidths[i] / columnSum * tableWidth);
				}

				int right = left + (int)(2 * _cellPadding + _columnWidths[column] / columnSum * tableWidth);
				// The cell's format is returned through the out parameter together with the
				// rectangle.
				cellFormat = GetCellFormat_Impl(this.GetCellFormatNumber_Impl(row, column));
				return new RECTANGLE(left, top, right, bottom);
			}
			catch
			{
				_owner.RollbackTransaction();
				throw;
			}
			finally
			{
				// CommitTransaction runs on every exit, so the owner's transaction is closed
				// whether the calculation returns or throws.
				_owner.CommitTransaction();
			}
		}

		/// <summary>
		/// Sets the active cell.
		/// </summary>
		/// <param name="p">The cell's top left point.</param>
		/// <param name="ta">A transaction object.</param>
		/// <returns>True, if the operation succeeded.</returns>
		private bool SetActiveCell_Impl(Point p, Transaction ta)
		{
			// Returns false with nothing changed when ta is null or the point hits no cell, in
			// which case GetCellAtPosition_Impl yields a negative row or column.
			if (ta != null)
			{
				int row;
				int column;
				this.GetCellAtPosition_Impl(p, out row, out column);
				if (row < 0 || column < 0)
				{
					return false;
				}

				Page redrawPage;
				RECTANGLE redrawRect;
				// The previous active cell is cleared first; its page and area come back so it can
				// be repainted without the highlight.
				this.ClearActiveCell(out redrawPage, out redrawRect, ta);
				// The same row/column key layout as the selection keys.
				_activeCell = (((long)row) << 32) + column;
				CellFormat tmpFmt;
				RECTANGLE rect = this.GetCellRectangle_Impl(row, column, out tmpFmt);

				// When old and new cells lie on this table's page, one combined rectangle is
				// redrawn; otherwise each page gets its own redraw, the old page only if there was
				// a previous active cell.
				if (_page == redrawPage)
				{
					redrawRect = redrawRect.CombineL(rect);
					redrawPage.FireRedrawNeeded(redrawRect, false);
				}
				else
				{
					_page.FireRedrawNeeded(rect, false);
					if (redrawPage != null)
					{
						redrawPage.FireRedrawNeeded(redrawRect, false);
					}
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Sets the active cell.
		/// </summary>
		/// <param name="row">The row.</param>
		/// <param name="column">The column.</param>
		/// <param name="ta">A transaction object.</param>
		/// <returns>True, if the operation succeeded.</returns>
		private bool SetActiveCell_Impl(int row, int column, Transaction ta)
		{
			// Same flow as the point overload, but an index past the end throws instead of
			// returning false; false is returned only for a null transaction.
			if (ta != null)
			{
				// These checks reject row >= RowNumber_Impl and column >= ColumnCount before
				// GetCellRectangle_Impl is reached.
				if (row >= this.RowNumber_Impl)
				{
					throw new ArgumentOutOfRangeException("Err_InvalidRowIndex");
				}

				if (column >= this.ColumnCount)
				{
					throw new ArgumentOutOfRangeException("Err_InvaildColumnIndex");
				}

				Page redrawPage;
				RECTANGLE redrawRect;
				this.ClearActiveCell(out redrawPage, out redrawRect, ta);
				_activeCell = (((long)row) << 32) + column;
				CellFormat tmpFmt;
				RECTANGLE rect = this.GetCellRectangle_Impl(row, column, out tmpFmt);

				if (_page == redrawPage)
				{
					redrawRect = redrawRect.CombineL(rect);
					redrawPage.FireRedrawNeeded(redrawRect, false);
				}
				else
				{
					_page.FireRedrawNeeded(rect, false);
					if (redrawPage != null)
					{
						redrawPage.FireRedrawNeeded(redrawRect, false);
					}
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Deletes the local active cell.
		/// Doesn't set any locks.
		/// </summary>
		/// <param name="redrawPage">The redraw page.</param>
		/// <param name="redrawRect">The redraw rectangle.</param>
		/// <param name="ta">A transaction object.</param>
		private void DeleteLocalActiveCell_Impl(out Page redrawPage, out RECTANGLE redrawRect, Transaction ta)
		{
			// A negative _activeCell means no active cell; long.MinValue is the value written to
			// mark that state.
			if (_activeCell > -1)
			{
				int rowNumber = (int)(_activeCell >> 32);
				int columnNumber = (int)_activeCell;
				CellFormat tmpFmt;
				// The rectangle has to be computed before the key is reset, because the key
				// supplies its row and column.
				RECTANGLE cellRect = this.GetCellRectangle_Impl(rowNumber, columnNumber, out tmpFmt);
				_activeCell = long.MinValue;

				// Widens the area by one padding on each side in y-up coordinates (top up, bottom
				// down, left and right outward), so the redraw also covers the padding band around
				// the cell.
				cellRect.Top += (int)_cellPadding;
				cellRect.Bottom -= (int)_cellPadding;
				cellRect.Left -= (int)_cellPadding;
				cellRect.Right += (int)_cellPadding;

				redrawPage = _page;
				redrawRect = cellRect;
			}
			else
			{
				// With no active cell the caller gets a null page and an empty rectangle;
				// SetActiveCell_Impl checks the page for null before redrawing an old area.
				redrawPage = null;
				redrawRect = new RECTANGLE();
			}
		}

		/// <summary>
		/// Gets the properties of the active cell.
		/// </summary>
		/// <param name="p">Unused.</param>
		/// <param name="textRect">The text rectangle.</param>
		/// <param name="cellFormat">The cell format.</param>
		/// <param name="pens">The pens.</param>
		/// <param name="page">The page.</param>
		/// <param name="row">The row number.</param>
		/// <param name="column">The column number.</param>
		/// <returns>True, if the cell is the active cell, otherwise false.</returns>
		private bool GetActiveCellProperties_Impl(long p, out RECTANGLE textRect, out CellFormat cellFormat, out PenDescription[] pens, out IPage page, out int row, out int column)
		{
			// With no active cell, every out value gets a default: row and column -1, a default
			// font and brush centred format, and a null page and pens.
			if (_activeCell < 0)
			{
				page = null;
				textRect = new RECTANGLE();
				cellFormat = new CellFormat(FontDescription.CreateDefault(), BrushDescription.CreateDefault(), ContentAlignment.MiddleCenter);
				pens = null;
				row = -1;
				column = -1;
				return false;
			}

			// (int)_activeCell keeps only the low 32 bits, i.e. the column; e.g. key 8589934595
			// gives row 2, column 3.
			row = (int)(_activeCell >> 32);
			column = (int)_activeCell;

			// The text area is the cell rectangle shrunk by the padding.
			textRect = GetTextRectangle(GetCellRectangle_Impl(row, column, out cellFormat));
			page = _page;
			cellFormat = GetCellFormat_Impl(this.GetCellFormatNumber_Impl(row, column));
			// Pens in order: horizontal lines row and row + 1, then vertical lines column and
			// column + 1, since n rows have n + 1 horizontal lines and n columns n + 1 vertical
			// ones.
			pens = new PenDescription[4];
			pens[0] = this.GetLineFormat_Impl(this.GetHorizontalLineFormatNumber_Impl(row, column));
			pens[1] = this.GetLineFormat_Impl(this.GetHorizontalLineFormatNumber_Impl(row + 1, column));
			pens[2] = this.GetLineFormat_Impl(this.GetVerticalLineFormatNumber_Impl(row, column));
			pens[3] = this.GetLineFormat_Impl(this.GetVerticalLineFormatNumber_Impl(row, column + 1));

			return true;
		}

		/// <summary>
		/// Gets the rectangle of a text contained in a cell.
		/// </summary>
		/// <param name="cellRect">The cell's rectangle.</param>
		/// <returns>The text's rectangle.</returns>
		private RECTANGLE GetTextRectangle(RECTANGLE cellRect)
		{
			// Shrinks the cell by the padding on every side in y-up coordinates; e.g. cell (5,
			// 995, 105, 975) with padding 5 gives (10, 990, 100, 980).
			return new RECTANGLE(
				(int)(cellRect.Left + _cellPadding),
				(int)(cellRect.Top - _cellPadding),
				(int)(cellRect.Right - _cellPadding),
				(int)(cellRect.Bottom + _cellPadding));
		}

		/// <summary>
		/// Fetches a text.
		/// </summary>
		/// <param name="objIndex">The object index.</param>
		/// <param name="layColIndex">The layer column index.</param>
		/// <param name="isFirstStringColumn">Determines whether the column is the first column of type <see cref="ColumnType.String"/>.</param>
		/// <returns>The text.</returns>
		private string FetchText(int objIndex, int layColIndex, bool isFirstStringColumn)
		{
			// The column is null when the layer has no column with that ID; every branch below
			// checks for that before using it.
			Column column = (Column)_layer.GetColumnByID(_layerColumnIDs[layColIndex]);

			// Negative special keys in _objectKeys mark the statistic rows; any other key is a
			// layer object whose value is shown.
			switch (_objectKeys[objIndex])
			{
				case -10002: // SUM_OFFSET
					{
						// Statistic rows stay blank in date columns and in all string columns
						// except the first, which shows the row's label.
						if (column == null || column.Type == ColumnType.DateTime || (column.Type == ColumnType.String && isFirstStringColumn == false))
						{
							return string.Empty;
						}

						// A statistic row shows its label in the first string column and blanks in
						// the other string and date columns.
						if (column.Type == ColumnType.String)
						{
							return _statisticSumString;
						}

						decimal sum = 0;
						bool empty = true;
						// When transposed, only this table's statistic keys are aggregated;
						// otherwise the keys of all linked tables sharing the main key, so split
						// pieces show statistics over the whole data.
						if (_isTransposed)
						{
							for (int i = 0; i < ObjectKeysForStatistics.Count; i++)
							{
								int unsortedIndex = _layer.GetUnsortedObjectIndex(ObjectKeysForStatistics[i]);
								// Objects that are not found (negative index), deleted or grouped,
								// or null in this column are left out of the statistic.
								if (unsortedIndex >= 0 && _layer.IsDeletedOrGrouped_Impl(unsortedIndex) == false && column.IsNull(unsortedIndex) == false)
								{
									// Absolute-number columns add their raw decimal value; other
									// columns add the displayed value and skip it when that is
									// null.
									if (column.DisplayMode == ColumnDisplayMode.FormattedString)
									{
										sum += column.GetValueAsDecimal(unsortedIndex);
									}
									else if (column.GetDisplayedValue(unsortedIndex).IsNull == false)
									{
										sum += column.GetDisplayedValue(unsortedIndex).Value;
									}

									empty = false;
								}
							}
						}
						else
						{
							int mainKey = this.GetMainKey();
							TableElement[] tables = this.GetTables(mainKey);
							for (int k = 0; k < tables.Length; k++)
							{
								for (int i = 0; i < tables[k].ObjectKeysForStatistics.Count; i++)
								{
									int unsortedIndex = _layer.GetUnsortedObjectIndex(tables[k].ObjectKeysForStatistics[i]);
									if (unsortedIndex >= 0 && _layer.IsDeletedOrGrouped_Impl(unsortedIndex) == false && column.IsNull(unsortedIndex) == false)
									{
										if (column.DisplayMode == ColumnDisplayMode.FormattedString)
										{
											sum += column.GetValueAsDecimal(unsortedIndex);
										}
										else if (column.GetDisplayedValue(unsortedIndex).IsNull == false)
										{
											sum += column.GetDisplayedValue(unsortedIndex).Value;
										}

										empty = false;
									}
								}
							}
						}

						// If nothing qualified, the cell stays blank instead of showing a zero
						// sum.
						if (empty)
						{
							return string.Empty;
						}

						// n adds group separators and f does not; both use DecimalPlaces, e.g.
						// 1234.5 with 2 places becomes 1,234.50 or 1234.50 in an English culture.
						if (column.ShowThousandSeparator)
						{
							return string.Format("{0:n" + column.DecimalPlaces + "}", sum);
						}
						else
						{
							return string.Format("{0:f" + column.DecimalPlaces + "}", sum);
						}
					}
				case -10005: // AVERAGE_OFFSET
					{
						if (column == null || column.Type == ColumnType.DateTime || (column.Type == ColumnType.String && isFirstStringColumn == false))
						{
							return string.Empty;
						}

						if (column.Type == ColumnType.String)
						{
							return _statisticAverageString;
						}

						// count rises only when a value is actually added, so the average divides
						// by exactly the summed values; e.g. 2, 4 and 9 give 15 / 3 = 5.
						decimal sum = 0;
						int count = 0;
						if (_isTransposed)
						{
							for (int i = 0; i < ObjectKeysForStatistics.Count; i++)
							{
								int unsortedIndex = _layer.GetUnsortedObjectIndex(ObjectKeysForStatistics[i]);
								if (unsortedIndex >= 0 && _layer.IsDeletedOrGrouped_Impl(unsortedIndex) == false && column.IsNull(unsortedIndex) == false)
								{
									if (column.DisplayMode == ColumnDisplayMode.FormattedString)
									{
										sum += column.GetValueAsDecimal(unsortedIndex);
										count++;
									}
									else if (column.GetDisplayedValue(unsortedIndex).IsNull == false)
									{
										sum += column.GetDisplayedValue(unsortedIndex).Value;
										count++;
									}
								}
							}
						}
						else
						{
							int mainKey = this.GetMainKey();
							TableElement[] tables = this.GetTables(mainKey);
							for (int k = 0; k < tables.Length; k++)
							{
								for (int i = 0; i < tables[k].ObjectKeysForStatistics.Count; i++)
								{
									int unsortedIndex = _layer.GetUnsortedObjectIndex(tables[k].ObjectKeysForStatistics[i]);
									if (unsortedIndex >= 0 && _layer.IsDeletedOrGrouped_Impl(unsortedIndex) == false && column.IsNull(unsortedIndex) == false)
									{
										if (column.DisplayMode == ColumnDisplayMode.FormattedString)
										{
											sum += column.GetValueAsDecimal(unsortedIndex);
											count++;
										}
										else if (column.GetDisplayedValue(unsortedIndex).IsNull == false)
										{
											sum += column.GetDisplayedValue(unsortedIndex).Value;
											count++;
										}
									}
								}
							}
						}

						// No qualifying value gives a blank cell and avoids dividing by zero.
						if (count == 0)
						{
							return string.Empty;
						}

						decimal avg = sum / count;

						if (column.ShowThousandSeparator)
						{
							return string.Format("{0:n" + column.DecimalPlaces + "}", avg);
						}
						else
						{
							return string.Format("{0:f" + column.DecimalPlaces + "}", avg);
						}
					}
				case -10004: // MAXIMUM_OFFSET
					{
						if (column == null || column.Type == ColumnType.DateTime || (column.Type == ColumnType.String && isFirstStringColumn == false))
						{
							return string.Empty;
						}

						if (column.Type == ColumnType.String)
						{
							return _statisticMaximumString;
						}

						// Seeded with decimal.MinValue; empty records whether any value replaced
						// the seed, so the seed itself is never displayed.
						decimal max = decimal.MinValue;
						bool empty = true;
						if (_isTransposed)
						{
							for (int i = 0; i < ObjectKeysForStatistics.Count; i++)
							{
								int unsortedIndex = _layer.GetUnsortedObjectIndex(ObjectKeysForStatistics[i]);
								if (unsortedIndex >= 0 && _layer.IsDeletedOrGrouped_Impl(unsortedIndex) == false && column.IsNull(unsortedIndex) == false)
								{
									if (column.DisplayMode == ColumnDisplayMode.FormattedString)
									{
										max = Math.Max(max, column.GetValueAsDecimal(unsortedIndex));
										empty = false;
									}
									else if (column.GetDisplayedValue(unsortedIndex).IsNull == false)
									{
										max = Math.Max(max, column.GetDisplayedValue(unsortedIndex).Value);
										empty = false;
									}
								}
							}
						}
						else
						{
							int mainKey = this.GetMainKey();
							TableElement[] tables = this.GetTables(mainKey);
							for (int k = 0; k < tables.Length; k++)
							{
								for (int i = 0; i < tables[k].ObjectKeysForStatistics.Count; i++)
								{
									int unsortedIndex = _layer.GetUnsortedObjectIndex(tables[k].ObjectKeysForStatistics[i]);
									if (unsortedIndex >= 0 && _layer.IsDeletedOrGrouped_Impl(unsortedIndex) == false && column.IsNull(unsortedIndex) == false)
									{
										if (column.DisplayMode == ColumnDisplayMode.FormattedString)
										{
											max = Math.Max(max, column.GetValueAsDecimal(unsortedIndex));
											empty = false;
										}
										else if (column.GetDisplayedValue(unsortedIndex).IsNull == false)
										{
											max = Math.Max(max, column.GetDisplayedValue(unsortedIndex).Value);
											empty = false;
										}
									}
								}
							}
						}

						if (empty)
						{
							return string.Empty;
						}

						if (column.ShowThousandSeparator)
						{
							return string.Format("{0:n" + column.DecimalPlaces + "}", max);
						}
						else
						{
							return string.Format("{0:f" + column.DecimalPlaces + "}", max);
						}
					}
				case -10003: // MINIMUM_OFFSET
					{
						if (column == null || column.Type == ColumnType.DateTime || (column.Type == ColumnType.String && isFirstStringColumn == false))
						{
							return string.Empty;
						}

						if (column.Type == ColumnType.String)
						{
							return _statisticMinimumString;
						}

						// Seeded with decimal.MaxValue; as with the maximum, empty keeps the seed
						// from being displayed.
						decimal min = decimal.MaxValue;
						bool empty = true;
						if (_isTransposed)
						{
							for (int i = 0; i < ObjectKeysForStatistics.Count; i++)
							{
								int unsortedIndex = _layer.GetUnsortedObjectIndex(ObjectKeysForStatistics[i]);
								if (unsortedIndex >= 0 && _layer.IsDeletedOrGrouped_Impl(unsortedIndex) == false && column.IsNull(unsortedIndex) == false)
								{
									if (column.DisplayMode == ColumnDisplayMode.FormattedString)
									{
										min = Math.Min(min, column.GetValueAsDecimal(unsortedIndex));
										empty = false;
									}
									else if (column.GetDisplayedValue(unsortedIndex).IsNull == false)
									{
										min = Math.Min(min, column.GetDisplayedValue(unsortedIndex).Value);
										empty = false;
									}
								}
							}
						}
						else
						{
							int mainKey = this.GetMainKey();
							TableElement[] tables = this.GetTables(mainKey);
							for (int k = 0; k < tables.Length; k++)
							{
								for (int i = 0; i < tables[k].ObjectKeysForStatistics.Count; i++)
								{
									int unsortedIndex = _layer.GetUnsortedObjectIndex(tables[k].ObjectKeysForStatistics[i]);
									if (unsortedIndex >= 0 && _layer.IsDeletedOrGrouped_Impl(unsortedIndex) == false && column.IsNull(unsortedIndex) == false)
									{
										if (column.DisplayMode == ColumnDisplayMode.FormattedString)
										{
											min = Math.Min(min, column.GetValueAsDecimal(unsortedIndex));
											empty = false;
										}
										else if (column.GetDisplayedValue(unsortedIndex).IsNull == false)
										{
											min = Math.Min(min, column.GetDisplayedValue(unsortedIndex).Value);
											empty = false;
										}
									}
								}
							}
						}

						if (empty)
						{
							return string.Empty;
						}

						if (column.ShowThousandSeparator)
						{
							return string.Format("{0:n" + column.DecimalPlaces + "}", min);
						}
						else
						{
							return string.Format("{0:f" + column.DecimalPlaces + "}", min);
						}
					}
				default:
					{
						// A key that is not found in the layer gives a negative index, which the
						// checks below turn into a blank cell.
						int index = _layer.GetUnsortedObjectIndex(_objectKeys[objIndex]);
						// In the visible-in-map mode, objects not visible in the linked map layer,
						// or when no such layer is found, show blank cells.
						if (_dataSourceMode == TableDataSourceMode.Visibility)
						{
							if (this.MapLayer == null || index < 0 || this.MapLayer.IsObjectVisible_Impl(index) == false)
							{
								return string.Empty;
							}
						}

                        // Check formula validity because the global layer filter now allows to change this in the mean time
                        if (_dataSourceMode == TableDataSourceMode.Formula && (!IsFormulaValid(objIndex)))
                        {
                            return string.Empty;
                        }

                        // Missing column, missing object, missing layer, or a deleted or grouped
                        // object all give a blank cell.
                        if (column == null || index < 0 || _layer == null || _layer.IsDeletedOrGrouped_Impl(index))
						{
							return string.Empty;
						}

						// String and absolute-number columns supply their own text; other columns
						// format the displayed value.
						if (column.Type == ColumnType.String || column.DisplayMode == ColumnDisplayMode.FormattedString)
						{
							return column.GetFormattedValue(index);
						}
                        
						// Other columns show their displayed value, formatted by the column; a
						// null displayed value leaves the cell blank.
						DisplayedValueAndBounds value = column.GetDisplayedValue(index);
                        
                        if (value.IsNull)
						{
							return string.Empty;
						}

						return column.Format(value.Value);
					}
			}
		}

        /// <summary>
        /// True only when the layer exists, TestFormula returns null for the formula as a Boolean
        /// formula, and FilterKeys keeps this row's object key; any exception counts as invalid.
        /// </summary>
        bool IsFormulaValid(int objIndex)
        {
            if (_layer == null)
                return false;

            try
            {
                if (_layer.TestFormula(_formulaString, FormulaDataType.Boolean) != null)
                    return false;
                // Filtering a one-element key array tells whether this single object satisfies the
                // formula.
                if (_layer.FilterKeys(_formulaString, new int[] { _objectKeys[objIndex] }).Length == 0)
                    return false;
            }
            catch
            {
                return false;
            }

            return true;
        }

		/// <summary>
		/// Gets the map layer.
		/// </summary>
		/// <returns>A map layer.</returns>
		private MapLayer GetMapLayer()
		{
			// Group elements are flattened first, so a map nested inside a group is found as well.
			Collection<LayoutElement> flatList = new Collection<LayoutElement>();
			foreach (ILayoutElement tmpEntry in ((Layout)_owner).AllElements)
			{
				LayoutElement ltmpEntry = (LayoutElement)tmpEntry;
				GroupElement.AddFlatLayoutElements(ltmpEntry, flatList);
			}

			foreach (LayoutElement layoutElement in flatList)
			{
				// The first map with key _mapKey that contains a layer with _mapLayerKey wins;
				// null is returned when none matches.
				if (layoutElement.Key == _mapKey && layoutElement is Map)
				{
					Map map = (Map)layoutElement;
					foreach (MapItem mapItem in map.MapItems)
					{
						MapLayer mapLayer = GetMapLayer(mapItem, _mapLayerKey);
						if (mapLayer != null)
						{
							return mapLayer;
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Gets the map layer, recursivly.
		/// </summary>
		/// <param name="mapItem">The map item.</param>
		/// <param name="mapLayerKey">The map layer key.</param>
		/// <returns>A map layer.</returns>
		private MapLayer GetMapLayer(MapItem mapItem, int mapLayerKey)
		{
			// Searches groups depth-first, returning the first matching layer found in the item
			// order.
			if (mapItem is MapItemGroup)
			{
				MapItemGroup mapItemGroup = (MapItemGroup)mapItem;
				var items = mapItemGroup.Items;
				foreach (IMapItem item in items)
				{
					MapLayer mapLayer = GetMapLayer((MapItem)item, mapLayerKey);
					if (mapLayer != null)
					{
						return mapLayer;
					}
				}

				return null;
			}
			else if (mapItem is MapLayer)
			{
				// Only a layer whose key equals mapLayerKey matches; any other map item type
				// yields null.
				if (mapItem.Key != mapLayerKey)
				{
					return null;
				}

				return (MapLayer)mapItem;
			}

			return null;
		}

		/// <summary>
		/// Gets the map layer.
		/// </summary>
		/// <value>The map layer.</value>
		private MapLayer MapLayer
		{
			get
			{
				// The first layer found is cached; a null result is not cached, so the layout
				// search runs again on each access until a layer is found.
				if (_mapLayer == null)
				{
					_mapLayer = this.GetMapLayer();
				}

				return _mapLayer;
			}
		}

		/// <summary>
		/// Adapts the layer's column number.
		/// </summary>
		/// <param name="oldNumber">The old column number.</param>
		/// <param name="newNumber">The new column number.</param>
		private void AdaptLayerColumnNumber(int oldNumber, int newNumber)
		{
			// Layer columns map to table rows when transposed and to table columns otherwise, so
			// only the structures indexed by that dimension are resized; equal numbers change
			// nothing.
			if (newNumber < oldNumber)
			{
				// new < old
				if (_isTransposed)
				{
					// Drops the single cell formats of the removed rows newNumber..oldNumber-1 in
					// every column.
					for (int i = 0; i < this.ColumnCount; i++)
					{
						for (int j = newNumber; j < oldNumber; j++)
						{
							long point = (((long)j) << 32) + i;
							if (_singleCellFormats.ContainsKey(point))
							{
								_singleCellFormats.Remove(point);
							}
						}
					}

					// Row formats are truncated to the new row count.
					int[] tmpArray = new int[newNumber];
					Array.Copy(_rowCellFormats, tmpArray, newNumber);
					_rowCellFormats = tmpArray;

					for (int i = 0; i < this.ColumnCount; i++)
					{
						// Horizontal lines are numbered 0..rows; line newNumber stays as the new
						// bottom border, while lines newNumber+1..oldNumber are removed.
						for (int j = newNumber + 1; j <= oldNumber; j++)
						{
							long point = (((long)j) << 32) + i;
							if (_singleHorizontalLineFormats.ContainsKey(point))
							{
								_singleHorizontalLineFormats.Remove(point);
							}
						}
					}

					// Removes the vertical-line overrides of the removed rows on all ColumnCount +
					// 1 vertical lines.
					for (int i = 0; i <= this.ColumnCount; i++)
					{
						for (int j = newNumber; j < oldNumber; j++)
						{
							long point = (((long)j) << 32) + i;
							if (_singleVerticalLineFormats.ContainsKey(point))
							{
								_singleVerticalLineFormats.Remove(point);
							}
						}
					}

					// Keeps horizontal line formats 0..newNumber, one more entry than the row
					// count.
					tmpArray = new int[newNumber + 1];
					Array.Copy(_horizontalLineFormats, tmpArray, tmpArray.Length);
					_horizontalLineFormats = tmpArray;
				}
				else
				{
					// Mirror of the transposed case, with the column in the low 32 bits of each
					// key.
					for (int i = 0; i < this.RowNumber_Impl; i++)
					{
						for (int j = newNumber; j < oldNumber; j++)
						{
							long point = (((long)i) << 32) + j;
							if (_singleCellFormats.ContainsKey(point))
							{
								_singleCellFormats.Remove(point);
							}
						}
					}

					int[] tmpArray = new int[newNumber];
					Array.Copy(_columnCellFormats, tmpArray, newNumber);
					_columnCellFormats = tmpArray;

					for (int i = 0; i <= this.RowNumber_Impl; i++)
					{
						for (int j = newNumber; j < oldNumber; j++)
						{
							long point = (((long)i) << 32) + j;
							if (_singleHorizontalLineFormats.ContainsKey(point))
							{
								_singleHorizontalLineFormats.Remove(point);
							}
						}
					}

					for (int i = 0; i < this.RowNumber_Impl; i++)
					{
						for (int j = newNumber + 1; j <= oldNumber; j++)
						{
							long point = (((long)i) << 32) + j;
							if (_singleVerticalLineFormats.ContainsKey(point))
							{
								_singleVerticalLineFormats.Remove(point);
							}
						}
					}

					tmpArray = new int[newNumber + 1];
					Array.Copy(_verticalLineFormats, tmpArray, tmpArray.Length);
					_verticalLineFormats = tmpArray;
				}
			}
			else if (newNumber > oldNumber)
			{
				// new > old
				if (_isTransposed)
				{
					// New rows inherit the last existing row's format, e.g. {3, 7} grown to 4
					// gives {3, 7, 7, 7}; this needs oldNumber of at least 1 and arrays sized for
					// oldNumber, otherwise tmpArray[i - 1] or the copy goes out of range.
					int[] tmpArray = new int[newNumber];
					Array.Copy(_rowCellFormats, tmpArray, _rowCellFormats.Length);
					for (int i = oldNumber; i < newNumber; i++)
					{
						tmpArray[i] = tmpArray[i - 1];
					}

					_rowCellFormats = tmpArray;

					for (int i = 0; i <= this.ColumnCount; i++)
					{
						for (int j = oldNumber; j < newNumber; j++)
						{
							long point = (((long)j) << 32) + i;
							// Subtracting 2^32 steps the key back one row; because j ascends, each
							// new row copies the row just filled, so the last old row's overrides
							// carry down.
							if (_singleVerticalLineFormats.ContainsKey(point - 1 * (long)Math.Pow(2, 32)))
							{
								_singleVerticalLineFormats[point] = _singleVerticalLineFormats[point - 1 * (long)Math.Pow(2, 32)];
							}
						}
					}

					for (int i = 0; i < this.ColumnCount; i++)
					{
						for (int j = oldNumber + 1; j <= newNumber; j++)
						{
							long point = (((long)j) << 32) + i;
							if (_singleHorizontalLineFormats.ContainsKey(point - 1 * (long)Math.Pow(2, 32)))
							{
								_singleHorizontalLineFormats[point] = _singleHorizontalLineFormats[point - 1 * (long)Math.Pow(2, 32)];
							}
						}
					}

					// Extends horizontal line formats from oldNumber + 1 to newNumber + 1 entries,
					// each new line copying the one above it.
					tmpArray = new int[newNumber + 1];
					Array.Copy(_horizontalLineFormats, tmpArray, _horizontalLineFormats.Length);
					for (int i = oldNumber + 1; i < tmpArray.Length; i++)
					{
						tmpArray[i] = tmpArray[i - 1];
					}

					_horizontalLineFormats = tmpArray;
				}
				else
				{
					// Mirror of the transposed growth for columns: new columns copy the format of
					// the last existing column.
					int[] tmpArray = new int[newNumber];
					Array.Copy(_columnCellFormats, tmpArray, _columnCellFormats.Length);
					for (int i = oldNumber; i < newNumber; i++)
					{
						tmpArray[i] = tmpArray[i - 1];
					}

					_columnCellFormats = tmpArray;

					for (int i = 0; i < this.RowNumber_Impl; i++)
					{
						for (int j = oldNumber + 1; j <= newNumber; j++)
						{
							long point = (((long)i) << 32) + j;
							// point - 1 is the same row's previous column, so vertical lines
							// oldNumber+1..newNumber copy their left neighbour, carried forward in
							// ascending order.
							if (_singleVerticalLineFormats.ContainsKey(point - 1))
							{
								_singleVerticalLineFormats[point] = _singleVerticalLineFormats[point - 1];
							}
						}
					}

					for (int i = 0; i <= this.RowNumber_Impl; i++)
					{
						for (int j = oldNumber; j < newNumber; j++)
						{
							long point = (((long)i) << 32) + j;
							if (_singleHorizontalLineFormats.ContainsKey(point - 1))
							{
								_singleHorizontalLineFormats[point] = _singleHorizontalLineFormats[point - 1];
							}
						}
					}

					tmpArray = new int[newNumber + 1];
					Array.Copy(_verticalLineFormats, tmpArray, _verticalLineFormats.Length);
					for (int i = oldNumber + 1; i < tmpArray.Length; i++)
					{
						tmpArray[i] = tmpArray[i - 1];
					}

					_verticalLineFormats = tmpArray;
				}
			}
		}

		/// <summary>
		/// Gets the number of lines.
		/// </summary>
		/// <param name="text">The text.</param>
		/// <returns>The number of lines.</returns>
		private int GetLineNumber(string text)
		{
			// Counts newline characters plus one, e.g. "a\nb\n" gives 3, since a trailing newline
			// starts an empty line; without multi-line support every text counts as one line.
			if (_supportsMultiLineText)
			{
				int lineNumber = 1;
				for (int i = 0; i < text.Length; i++)
				{
					if (text[i] == '\n')
					{
						lineNumber++;
					}
				}

				return lineNumber;
			}
			else
			{
				return 1;
			}
		}
	}
}
