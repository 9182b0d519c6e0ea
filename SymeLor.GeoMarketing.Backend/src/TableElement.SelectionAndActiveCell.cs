/*
 * Exposes the public cell-format, line-format, title, transposition and selection members of a
 * table that may be split into a main part and continuation parts on later pages. Most public
 * members follow one pattern: reject use after disposal, start a transaction on the owner, take a
 * read or write lock, do the work, roll back and rethrow on error, and commit in the finally
 * block. Row-based calls turn a logical row of the whole table into a part and a local row by
 * subtracting the row counts of earlier parts. A part with a repeated title row contributes one
 * row fewer. Line-format changes are applied to every part that GetTables returns for the main
 * key. Title and transposition changes go through the section's rearrangement of elements on
 * pages.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;


#endregion Using Directives

namespace SymeLor.GeoMarketing.Backend
{
	public partial class TableElement : FilledLayoutElement, ITableElement, ITOCElement, ILayoutElement
	{
		/// <summary>
		/// Returns the format of one logical cell, its four border pens and its outer and padded
		/// text rectangles. Rows below the main part's row count come from the main part, and
		/// higher rows are mapped onto continuation parts found through the section's part keys. A
		/// row past every part throws, and so does any row outside the main part when the table has
		/// no part keys.
		/// </summary>
		public CellFormat GetSingleCellFormat(Int32 rowNumber,
			  Int32 columnNumber,
			  out PenDescription[] pens,
			  out RECTANGLE cellRect,
			  out RECTANGLE textRect)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}
			// Reads start an unnamed transaction; the catch block rolls back and rethrows, and the
			// finally block calls CommitTransaction in either case.
			Transaction transaction = _owner
				.StartAndGetTransaction(null);
			try
			{
				_owner.ReadLock(transaction);
				// The column is checked against both ends here, but the row is only checked for
				// being negative; its upper bound is found by walking the parts below.
				if (columnNumber < 0 || columnNumber >= _columnWidths.Length)
				{
					throw new ArgumentOutOfRangeException("Err_InvalidColumnIndex");
				}

				// Row mapping always starts from the main part looked up by key in the section,
				// even when this instance is a continuation part.
				var mainKey = GetMainKey();
				var mainTable = (TableElement)(_page.Section.FindElement(mainKey));

				if (rowNumber < 0)
				{
					throw new ArgumentOutOfRangeException("Err_InvalidRowIndex");
				}

				CellFormat format;
                
				if (mainTable.RowNumber_Impl > rowNumber)
				{
					// Pen order is top line (row), bottom line (row + 1), left line (column),
					// right line (column + 1), since a row lies between the horizontal lines at
					// its index and the next.
					pens = new PenDescription[4];
					pens[0] = mainTable.GetLineFormat_Impl(mainTable.GetHorizontalLineFormatNumber_Impl(rowNumber, columnNumber));
					pens[1] = mainTable.GetLineFormat_Impl(mainTable.GetHorizontalLineFormatNumber_Impl(rowNumber + 1, columnNumber));
					pens[2] = mainTable.GetLineFormat_Impl(mainTable.GetVerticalLineFormatNumber_Impl(rowNumber, columnNumber));
					pens[3] = mainTable.GetLineFormat_Impl(mainTable.GetVerticalLineFormatNumber_Impl(rowNumber, columnNumber + 1));
					cellRect = mainTable.GetCellRectangle_Impl(rowNumber, columnNumber, out format);
					// Left and Right move inward by _cellPadding while Top loses it and Bottom
					// gains it, which shrinks the rectangle only when Top is numerically greater
					// than Bottom.
					textRect = new RECTANGLE(
						(Int32)(cellRect.Left + _cellPadding),
						(Int32)(cellRect.Top - _cellPadding),
						(Int32)(cellRect.Right - _cellPadding),
						(Int32)(cellRect.Bottom + _cellPadding));
					// The result of Clone is returned rather than the format produced by
					// GetCellRectangle_Impl itself.
					return format.Clone();
				}
				// From here rowNumber counts rows after the main part; with a 10-row main part,
				// logical row 12 becomes 2.
				rowNumber -= mainTable.RowNumber_Impl;

				IList<IPage> pages;
				Int32 pageIndex;
				Int32[] childKeys;
				Int32 x;
				TableElement child;
				CellFormat childsCellFormat;
				CellFormat childsTitleFormat;
				if (_page.Section.GetPartKeys_Impl(mainKey) != null)
				{
					pages = _page.Section.GetPages();
					pageIndex = 0;
					foreach (IPage page in pages)
					{
						if (page.Key == mainTable.Page.Key)
						{
							break;
						}
						pageIndex++;
					}
					// Continuation parts sit on the pages after the one holding the main part, so
					// part x is looked up on page pageIndex + 1 + x. This assumes each part has
					// its own page in that order.
					pageIndex++;
					childKeys = _page.Section.GetPartKeys_Impl(mainKey);
					for (x = 0; x < childKeys.Length; x++)
					{
						child = (TableElement)(((Page)(pages[pageIndex + x])).FindElement(childKeys[x]));
						// With a repeated title each part's row 0 is the title copy, so only
						// RowNumber_Impl - 1 data rows are available and the local row is shifted
						// by one. Example: rowNumber 2 and a 5-row repeating part gives 4 > 2 and
						// local row 3; without repetition 5 > 2 gives local row 2. The flag tested
						// is this instance's _isTitleRepeating, not the part's.
						if ((_isTitleRepeating && child.RowNumber_Impl - 1 > rowNumber) ||
								(!_isTitleRepeating && child.RowNumber_Impl > rowNumber))
						{
							if (_isTitleRepeating)
							{
								pens = new PenDescription[4];
								pens[0] = child.GetLineFormat_Impl(child.GetHorizontalLineFormatNumber_Impl(rowNumber + 1, columnNumber));
								pens[1] = child.GetLineFormat_Impl(child.GetHorizontalLineFormatNumber_Impl(rowNumber + 2, columnNumber));
								pens[2] = child.GetLineFormat_Impl(child.GetVerticalLineFormatNumber_Impl(rowNumber + 1, columnNumber));
								pens[3] = child.GetLineFormat_Impl(child.GetVerticalLineFormatNumber_Impl(rowNumber + 1, columnNumber + 1));
								cellRect = child.GetCellRectangle_Impl(rowNumber + 1, columnNumber, out childsCellFormat);
								textRect = new RECTANGLE(
									 (Int32)(cellRect.Left + _cellPadding),
									 (Int32)(cellRect.Top - _cellPadding),
									 (Int32)(cellRect.Right - _cellPadding),
									 (Int32)(cellRect.Bottom + _cellPadding));
								return childsCellFormat.Clone();
							}
							else
							{
								pens = new PenDescription[4];
								pens[0] = child.GetLineFormat_Impl(child.GetHorizontalLineFormatNumber_Impl(rowNumber, columnNumber));
								pens[1] = child.GetLineFormat_Impl(child.GetHorizontalLineFormatNumber_Impl(rowNumber + 1, columnNumber));
								pens[2] = child.GetLineFormat_Impl(child.GetVerticalLineFormatNumber_Impl(rowNumber, columnNumber));
								pens[3] = child.GetLineFormat_Impl(child.GetVerticalLineFormatNumber_Impl(rowNumber, columnNumber + 1));
								cellRect = child.GetCellRectangle_Impl(rowNumber, columnNumber, out childsCellFormat);
								textRect = new RECTANGLE(
									(Int32)(cellRect.Left + _cellPadding),
									(Int32)(cellRect.Top - _cellPadding),
									(Int32)(cellRect.Right - _cellPadding),
									(Int32)(cellRect.Bottom + _cellPadding));
								return childsCellFormat.Clone();
							}
						}

						// The row lies past this part, so its data rows are subtracted before the
						// next part is tried; rowNumber 6 with a 5-row repeating part leaves 6 - 4
						// = 2.
						if (_isTitleRepeating)
						{
							rowNumber = rowNumber - child.RowNumber_Impl + 1;
						}
						else
						{
							rowNumber -= child.RowNumber_Impl;
						}
					}
				}
				// Reached when there are no part keys and the row is past the main part, or when
				// the row is past every continuation part.
				throw new ArgumentOutOfRangeException("Err_InvalidRowIndex");
			}
			catch
			{
				_owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_owner.CommitTransaction();
			}
		}

		/// <summary>
		/// Returns the pen of one vertical line. A table with n columns has n + 1 vertical lines,
		/// so columnNumber may equal _columnWidths.Length; for 3 columns the valid indices are 0 to
		/// 3.
		/// </summary>
		public PenDescription GetVerticalLineFormat(Int32 columnNumber)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}
			Transaction transaction = _owner
				.StartAndGetTransaction(null);
			try
			{
				_owner.ReadLock(transaction);
				if (columnNumber < 0 || columnNumber > _columnWidths.Length)
				{
					throw new ArgumentOutOfRangeException("Err_InvalidColumnIndex");
				}
				// A per-line override is resolved through GetLineFormat_Impl and cloned; otherwise
				// the table-wide vertical format is returned.
				if (ContainsVerticalLineFormat_Impl(columnNumber))
				{
					return this.GetLineFormat_Impl(_verticalLineFormats[columnNumber]).Clone();
				}
				return GetVerticalTableLineFormat();
			}
			catch
			{
				_owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_owner.CommitTransaction();
			}
		}

		/// <summary>
		/// Applies one pen to the table lines of every part, so a split table shows the same lines
		/// on all pages; updateFlags is passed to each part unchanged.
		/// </summary>
		public void SetTableLineFormat(
			PenDescription pen,
			PenDescription.UpdateFlags updateFlags
			)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}
			Transaction transaction = _owner
				.StartAndGetTransaction("TA_ChangeCellLineFormat");
			try
			{
				// Writes start a named transaction and take a write lock before any event is
				// raised.
				_owner.WriteLock(transaction);

				// TableFormatChanged is fired with false before the parts change and with true
				// after them, so listeners see the change bracketed by the pair.
				EventHub.FireEvent(transaction, this,
					EventHub.EventType.TableFormatChanged,
					false);

				Int32 mainKey = GetMainKey();
				foreach (TableElement element in GetTables(mainKey))
				{
					element.SetLocalTableLineFormat_Impl(
						pen, updateFlags, transaction);
				}

				EventHub.FireEvent(transaction, this,
					EventHub.EventType.TableFormatChanged,
					true);
			}
			catch
			{
				_owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_owner.CommitTransaction();
			}
		}

		/// <summary>
		/// Same flow as SetTableLineFormat, but each part applies the pen to its horizontal lines
		/// only.
		/// </summary>
		public void SetHorizontalTableLineFormat(
			PenDescription pen,
			PenDescription.UpdateFlags updateFlags
			)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}
			Transaction transaction = _owner
				.StartAndGetTransaction("TA_ChangeHorizontalCellLineFormat");
			try
			{
				_owner.WriteLock(transaction);

				EventHub.FireEvent(transaction, this,
					EventHub.EventType.TableFormatChanged,
					false);

				Int32 mainKey = GetMainKey();
				foreach (TableElement element in GetTables(mainKey))
				{
					element.SetLocalHorizontalTableLineFormat_Impl(
						pen, updateFlags, transaction);
				}

				EventHub.FireEvent(transaction, this,
					EventHub.EventType.TableFormatChanged,
					true);
			}
			catch
			{
				_owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_owner.CommitTransaction();
			}
		}


		/// <summary>
		/// Same flow as SetTableLineFormat, but each part applies the pen to its vertical lines
		/// only.
		/// </summary>
		public void SetVerticalTableLineFormat(
			PenDescription pen,
			PenDescription.UpdateFlags updateFlags
			)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}
			Transaction transaction = _owner
				.StartAndGetTransaction("TA_ChangeVerticalCellLineFormat");
			try
			{
				_owner.WriteLock(transaction);

				EventHub.FireEvent(transaction, this,
					EventHub.EventType.TableFormatChanged,
					false);

				Int32 mainKey = GetMainKey();
				foreach (TableElement element in GetTables(mainKey))
				{
					element.SetLocalVerticalTableLineFormat_Impl(
						pen, updateFlags, transaction);
				}

				EventHub.FireEvent(transaction, this,
					EventHub.EventType.TableFormatChanged,
					true);
			}
			catch
			{
				_owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_owner.CommitTransaction();
			}
		}

		/// <summary>
		/// Changes title repetition and transposition in one transaction. When both requested
		/// values already match, nothing happens and no event fires. Otherwise TableFormatChanged
		/// and ContentChanged are bracketed around a section-wide rearrangement that receives the
		/// main key and which properties differ. The fields themselves are not assigned in this
		/// method.
		/// </summary>
		public void ChangeTableProperties(bool repeatTitle, bool transposed)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}
			Transaction transaction = _owner
				.StartAndGetTransaction("TA_ChangeTableProperties");
			try
			{
				_owner.WriteLock(transaction);
				var mainKey = GetMainKey();
				if (_isTransposed != transposed || _isTitleRepeating != repeatTitle)
				{
					EventHub.FireEvent(transaction, this, EventHub.EventType.TableFormatChanged, false);
					EventHub.FireEvent(transaction, this, EventHub.EventType.ContentChanged, false);
					// Each flag records whether that property differs from the request;
					// repeatTitle differing and transposed matching gives changeTitlePosition true
					// and changeTransposed false.
					var changeTransposed = _isTransposed != transposed;
					var changeTitlePosition = _isTitleRepeating != repeatTitle;
					_page.Section.ArrangeElementsInSectionOnPages(new TableChangeProperties(mainKey,changeTitlePosition,changeTransposed), -1, null, true);
					EventHub.FireEvent(transaction, this, EventHub.EventType.TableFormatChanged, true);
					EventHub.FireEvent(transaction, this, EventHub.EventType.ContentChanged, true);
		
				}
			}
			catch
			{
				_owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_owner.CommitTransaction();
			}
		}

		/// <summary>
		/// The getter returns _isTitleRepeating under a read lock. The setter does nothing for an
		/// unchanged value. Otherwise it rearranges the section with a change description that
		/// marks only the title (true, false), bracketed by both events, and value is not stored
		/// here.
		/// </summary>
		public bool RepeatsTitle
		{
			get
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				}
				Transaction transaction = _owner
					.StartAndGetTransaction(null);
				try
				{
					_owner.ReadLock(transaction);
					return _isTitleRepeating;
				}
				catch
				{
					_owner.RollbackTransaction();
					throw;
				}
				finally
				{
					_owner.CommitTransaction();
				}
			}
			set
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				}
				Transaction transaction = _owner
					.StartAndGetTransaction("TA_ChangeTableTitleRepeating");
				try
				{
					_owner.WriteLock(transaction);
					var mainKey = GetMainKey();
					if (_isTitleRepeating != value)
					{
						EventHub.FireEvent(transaction, this, EventHub.EventType.TableFormatChanged, false);
						EventHub.FireEvent(transaction, this, EventHub.EventType.ContentChanged, false);						
						_page.Section.ArrangeElementsInSectionOnPages(new TableChangeProperties(mainKey, true, false), -1, null, true);						
						EventHub.FireEvent(transaction, this, EventHub.EventType.TableFormatChanged, true);
						EventHub.FireEvent(transaction, this, EventHub.EventType.ContentChanged, true);
					}
				}
				catch
				{
					_owner.RollbackTransaction();
					throw;
				}
				finally
				{
					_owner.CommitTransaction();
				}
			}
		}

		/// <summary>
		/// Works like RepeatsTitle, but the setter's change description marks only transposition
		/// (false, true).
		/// </summary>
		public bool Transposed
		{
			get
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				}
				Transaction transaction = _owner
					.StartAndGetTransaction(null);
				try
				{
					_owner.ReadLock(transaction);
					return _isTransposed;
				}
				catch
				{
					_owner.RollbackTransaction();
					throw;
				}
				finally
				{
					_owner.CommitTransaction();
				}
			}
			set
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				}
				Transaction transaction = _owner
					.StartAndGetTransaction("TA_ChangeTableTransposed");
				try
				{
					_owner.WriteLock(transaction);
                    // A HoldsData table cannot be transposed. Turning transposition off is still
                    // allowed.
                    if (_dataSourceMode == TableDataSourceMode.BuildYourOwnTable)
					{
						if (value)
						{
							throw new NotSupportedException();
						}
					}
					var mainKey = GetMainKey();
					if (_isTransposed != value)
					{
						EventHub.FireEvent(transaction, this, EventHub.EventType.TableFormatChanged, false);
						EventHub.FireEvent(transaction, this, EventHub.EventType.ContentChanged, false);						
						_page.Section.ArrangeElementsInSectionOnPages(new TableChangeProperties(mainKey, false, true), -1, null, true);						
						EventHub.FireEvent(transaction, this, EventHub.EventType.TableFormatChanged, true);
						EventHub.FireEvent(transaction, this, EventHub.EventType.ContentChanged, true);
					}
				}
				catch
				{
					_owner.RollbackTransaction();
					throw;
				}
				finally
				{
					_owner.CommitTransaction();
				}
			}
		}

		/// <summary>
		/// Read-only here; returns _showTitles under a read lock.
		/// </summary>
		public bool ShowTitles
		{
			get
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				}
				Transaction transaction = _owner
					.StartAndGetTransaction(null);
				try
				{
					_owner.ReadLock(transaction);
					return _showTitles;
				}
				catch
				{
					_owner.RollbackTransaction();
					throw;
				}
				finally
				{
					_owner.CommitTransaction();
				}
			}
		}


		/// <summary>
		/// No disposal check or lock is taken and none of the three parameters is read. The higher
		/// value is returned when the table is transposed, when _autoWrap is set, or when the data
		/// source mode is BuildYourOwnTable; otherwise the result is 3328.
		/// </summary>
		public override UInt16 GetMinimumVersion(Boolean branchIntoLayers, Boolean branchIntoMapLayers, Boolean forExport)
		{
			// 3584 = 0x0e00
			if (_isTransposed || _autoWrap || _dataSourceMode == TableDataSourceMode.BuildYourOwnTable)
				return 3584;
			return 3328;
		}

		#region Selection

		/// <summary>
		/// Clearing collects the affected page areas in a dictionary keyed by page, and one
		/// FireRedraw call then requests their redraw, all under a read lock.
		/// </summary>
		public void ClearSelection()
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}
			Transaction transaction = _owner
				.StartAndGetTransaction(null);
			try
			{
				_owner.ReadLock(transaction);
				Dictionary<Page, RECTANGLE> dict = new Dictionary<Page, RECTANGLE>();
				ClearSelection(dict, transaction);
				FireRedraw(dict);
			}
			catch
			{
				_owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_owner.CommitTransaction();
			}
		}

		/// <summary>
		/// The first part whose Page.Key equals the page's key handles the point and its result is
		/// returned; false if no part lies on that page.
		/// </summary>
		public Boolean SetActiveCell(IPage page, Point p)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}
			Transaction transaction = _owner
				.StartAndGetTransaction(null);
			try
			{
				_owner.ReadLock(transaction);
				Int32 mainKey = GetMainKey();
				TableElement[] elements = GetTables(mainKey);
				for (int i = 0; i < elements.Length; i++)
				{
					if (elements[i].Page.Key.Equals(page.Key))
					{
						return elements[i].SetActiveCell_Impl(p, transaction);
					}
				}
				return false;
			}
			catch
			{
				_owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_owner.CommitTransaction();
			}
		}

		public Boolean SetActiveCell(IPage page, Int32 row, Int32 column)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}
			Transaction transaction = _owner
				.StartAndGetTransaction(null);
			try
			{
				_owner.ReadLock(transaction);
				// Validation order is row sign, column against ColumnCount, then null page, which
				// raises ArgumentOutOfRangeException rather than ArgumentNullException. For an
				// unsplit table there is no upper row check, and SetActiveCell_Impl receives the
				// row as given.
				if (row < 0)
				{
					throw new ArgumentOutOfRangeException("Err_InvalidRowIndex");
				}
				if (column < 0 || column >= this.ColumnCount)
				{
					throw new ArgumentOutOfRangeException("Err_InvalidColumnIndex");
				}
				if (page == null)
				{
					throw new ArgumentOutOfRangeException("Err_WrongPage");
				}

				var mainKey = GetMainKey();
				if (_page.Section.GetPartKeys_Impl(mainKey) != null)
				{
					var mainTable = (TableElement)(_page.Section.FindElement(mainKey));
					// Logical row 0 is the title, and with repeated titles each part has a copy,
					// so the title cell is activated on the part lying on the given page;
					// Err_WrongPage is thrown if no part lies there.
					if (row == 0 && _isTitleRepeating)
					{
						var tables = GetTables(mainKey);
						foreach (var item in tables)
						{
							if (page.Key == item.PageKey)
							{
								return item.SetActiveCell_Impl(0, column, transaction);
							}
						}
						throw new ArgumentOutOfRangeException("Err_WrongPage");
					}

					// The rest mirrors GetSingleCellFormat's mapping, but it tests each part's own
					// RepeatsTitle and returns false instead of throwing past the last part.
					// Example: main part of 10 rows, row 12, next part of 5 rows repeating: 2
					// remains and 5 > 3, so local row 3 is activated.
					if (mainTable.RowNumber_Impl > row)
					{
						return mainTable.SetActiveCell_Impl(row, column, transaction);
					}
					row -= mainTable.RowNumber_Impl;

					IList<IPage> pages = _page.Section.GetPages();
					Int32 pageIndex = 0;
					foreach (IPage pageIter in pages)
					{
						if (pageIter.Key == mainTable.Page.Key)
						{
							break;
						}
						pageIndex++;
					}
					pageIndex++;
					var childKeys = _page.Section.GetPartKeys_Impl(mainKey);
					for (Int32 x = 0; x < childKeys.Length; x++)
					{
						TableElement child = (TableElement)(((Page)(pages[pageIndex + x])).FindElement(childKeys[x]));
						if (child.RepeatsTitle)
						{
							if (child.RowNumber_Impl > row + 1)
							{
								return child.SetActiveCell_Impl(row + 1, column, transaction);
							}
							row = row - child.RowNumber_Impl + 1;
						}
						else
						{
							if (child.RowNumber_Impl > row)
							{
								return child.SetActiveCell_Impl(row, column, transaction);
							}
							row -= child.RowNumber_Impl;
						}
					}
					return false;
				}
				// Without part keys the page is only null-checked, and the cell is activated on
				// this instance.
				return SetActiveCell_Impl(row, column, transaction);
			}
			catch
			{
				_owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_owner.CommitTransaction();
			}
		}

		/// <summary>
		/// Clears the active cell and, when a page is reported, redraws only the reported rectangle
		/// on that page.
		/// </summary>
		public void ClearActiveCell()
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}
			Transaction transaction = _owner
				.StartAndGetTransaction(null);
			try
			{
				_owner.ReadLock(transaction);
				Page page;
				RECTANGLE rect;
				ClearActiveCell(out page, out rect, transaction);
				if (page != null) page.FireRedrawNeeded(rect, false);
			}
			catch
			{
				_owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_owner.CommitTransaction();
			}
		}

		/// <summary>
		/// Finds the part on the page by comparing ManagedPage.Key, unlike the Page.Key used
		/// elsewhere, and lets that part classify the point. With no match the outputs are an empty
		/// point array, index -1, an empty rectangle and TableSelectionMode.None.
		/// </summary>
		public TableSelectionMode GetTableSelectionMode(IPage page, Point p, out Point[] borderPoints, out Int32 index, out RECTANGLE rect)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}
			Transaction transaction = _owner
				.StartAndGetTransaction(null);
			try
			{
				_owner.ReadLock(transaction);
				Int32 mainKey = GetMainKey();
				TableElement[] elements = GetTables(mainKey);
				for (int i = 0; i < elements.Length; i++)
				{
					if (elements[i].ManagedPage.Key.Equals(page.Key))
					{
						return elements[i].GetTableSelectionMode_Impl(p, out borderPoints, out index, out rect);
					}
				}
				borderPoints = new Point[0];
				index = -1;
				rect = new RECTANGLE();
				return TableSelectionMode.None;
			}
			catch
			{
				_owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_owner.CommitTransaction();
			}

		}

		/// <summary>
		/// Reports the first part, in GetTables order, whose _activeCell is not -1 and turns its
		/// local row into a logical row. Rows of earlier parts are summed: all rows of the first
		/// element, and RowNumber_Impl - 1 for later parts that repeat the title.
		/// </summary>
		public Boolean GetActiveCell(out IPage page, out RECTANGLE textRect, out CellFormat cellFormat, out PenDescription[] pens, out Int32 row, out Int32 column)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}
			Transaction transaction = _owner
				.StartAndGetTransaction(null);
			try
			{
				_owner.ReadLock(transaction);
				Int32 mainKey = GetMainKey();
				row = 0;
				TableElement[] elements = GetTables(mainKey);
				for (int i = 0; i < elements.Length; i++)
				{
					if (i == 0)
					{
						if (elements[0]._activeCell > -1)
						{
							Int32 rowIndex = -1;
							Boolean isActive = elements[0].GetActiveCellProperties_Impl(elements[0]._activeCell,
								out textRect, out cellFormat, out pens, out page, out rowIndex, out column);
							if (isActive)
							{
								row += rowIndex;
							}
							else
							{
								// When the part reports no active cell, row becomes -1 while the
								// other outputs keep what GetActiveCellProperties_Impl set.
								row = -1;
							}
							return isActive;
						}
						row += elements[0].RowNumber_Impl;
					}
					else
					{
						if (elements[i]._activeCell > -1)
						{
							Int32 rowIndex = -1;
							Boolean isActive = elements[i].GetActiveCellProperties_Impl(elements[i]._activeCell,
								out textRect, out cellFormat, out pens, out page, out rowIndex, out column);
							if (isActive)
							{
								// In a later repeating part, local row 0 is the title and maps to
								// logical row 0, and other rows drop one for the title. A 10-row
								// first part and active local row 3 give 10 + 3 - 1 = 12, the
								// inverse of SetActiveCell's mapping.
								if (elements[i].RepeatsTitle)
								{
									if (rowIndex == 0)
									{
										row = 0;
									}
									else
									{
										row += rowIndex - 1;
									}
								}
								else
								{
									row += rowIndex;
								}
							}
							else
							{
								row = -1;
							}
							return isActive;
						}
						if (elements[i].RepeatsTitle)
						{
							row += elements[i].RowNumber_Impl - 1;
						}
						else
						{
							row += elements[i].RowNumber_Impl;
						}
					}
				}
				// No part has an active cell, so every output gets a default: a centred cell
				// format with default font and brush, null pens, and -1 for row and column.
				page = null;
				textRect = new RECTANGLE();
				cellFormat = new CellFormat(FontDescription.CreateDefault(),
												  BrushDescription.CreateDefault(),
												  ContentAlignment.MiddleCenter);
				pens = null;
				row = -1;
				column = -1;
				return false;
			}
			catch
			{
				_owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_owner.CommitTransaction();
			}
		}

		/// <summary>
		/// Converts a point on a page to a logical row and column; it returns true only when the
		/// point is classified as Cell.
		/// </summary>
		public Boolean GetCell(IPage page, Point p, out Int32 row, out Int32 column)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}
			Transaction transaction = _owner
				.StartAndGetTransaction(null);
			try
			{
				_owner.ReadLock(transaction);
				Point[] borderPoints;
				Int32 index;
				RECTANGLE rect;
				// The mode comes first, from the public GetTableSelectionMode, which starts and
				// commits its own transaction.
				TableSelectionMode mode = GetTableSelectionMode(page, p, out borderPoints, out index, out rect);
				Int32 mainKey = GetMainKey();
				row = 0;
				TableElement element = null;
				TableElement[] elements = GetTables(mainKey);
				// Row offsets of the parts before the one on the page are summed as in
				// GetActiveCell; the loop stops at the first part whose Page.Key matches.
				for (int i = 0; i < elements.Length; i++)
				{
					if (i == 0)
					{
						if (elements[i].Page.Key == page.Key)
						{
							element = elements[0];
							break;
						}
						row += elements[0].RowNumber_Impl;
					}
					else
					{
						if (elements[i].Page.Key == page.Key)
						{
							element = elements[i];
							break;
						}
						if (elements[i].RepeatsTitle)
						{
							row += elements[i].RowNumber_Impl - 1;
						}
						else
						{
							row += elements[i].RowNumber_Impl;
						}
					}
				}
				// When no part lies on the page, -1, -1 and false are returned without looking at
				// the mode.
				if (element == null)
				{
					row = -1;
					column = -1;
					return false;
				}

				switch (mode)
				{
					case TableSelectionMode.None:
					case TableSelectionMode.Table:
						row = -1;
						column = -1;
						return false;
					case TableSelectionMode.Cell:
						// get cell selection
						Int32 r;
						element.GetCellAtPosition_Impl(p, out r, out column);
						// add cell selection to row
						if (element.RepeatsTitle && !(element._isMainElement))
						{
							if (r == 0)
							{
								row = 0;
							}
							else
							{
								row += r - 1;
							}

						}
						else
						{
							row += r;
						}
						return true;
					case TableSelectionMode.Column:
					case TableSelectionMode.Row:
					default:
						row = -1;
						column = -1;
						return false;
				}
			}
			catch
			{
				_owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_owner.CommitTransaction();
			}
		}

		/// <summary>
		/// Selects a table or a part of it.
		/// </summary>
		public void Select(IPage page, Point p, Boolean extendSelection)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}
			Transaction transaction = _owner
				.StartAndGetTransaction(null);
			try
			{
				_owner.ReadLock(transaction);

				Point[] borderPoints;
				Int32 index;
				RECTANGLE rect;
				// The point is classified before the part is looked up; if no part lies on the
				// page, the method returns without selecting anything.
				TableSelectionMode mode = GetTableSelectionMode(page, p, out borderPoints, out index, out rect);
				Int32 mainKey = GetMainKey();
				TableElement element = null;
				TableElement[] elements = GetTables(mainKey);

				Int32 i;
				for (i = 0; i < elements.Length; i++)
				{
					if (elements[i].Page.Key == page.Key)
					{
						element = elements[i];
						break;
					}
				}
				if (element == null)
					return;
				switch (mode)
				{
					case TableSelectionMode.None:
						break;
					// Whole-table selection ignores extendSelection; column, row and cell
					// selection pass it on and use the point's X, its Y, or both to find the
					// index.
					case TableSelectionMode.Table:
						element.SelectTable_Impl(transaction);
						break;
					case TableSelectionMode.Column:
						Int32 c = element.GetColumnIndexAt_Impl(p.X);
						element.SelectColumn_Impl(c, extendSelection, transaction);
						break;
					case TableSelectionMode.Row:
						Int32 r = element.GetRowIndexAt_Impl(p.Y);
						element.SelectRow_Impl(r, extendSelection, transaction);
						break;
					case TableSelectionMode.Cell:
						Int32 row, column;
						element.GetCellAtPosition_Impl(p, out row, out column);
						element.SelectCell_Impl(row, column, extendSelection, transaction);
						break;
				}
			}
			catch
			{
				_owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_owner.CommitTransaction();
			}
		}

		/// <summary>
		/// Selects the cells of the part on the given page that the rectangle covers. Unless
		/// extending, the current selection is cleared first and its areas join the same
		/// dictionary, so one FireRedraw covers both the cleared and the new areas.
		/// </summary>
		public void Select(IPage page, RECTANGLE rect, Boolean extendSelection)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}
			Transaction transaction = _owner
				.StartAndGetTransaction(null);
			try
			{
				_owner.ReadLock(transaction);
				Dictionary<Page, RECTANGLE> dict = new Dictionary<Page, RECTANGLE>();
				if (!extendSelection)
				{
					ClearSelection(dict, transaction);
				}
				Int32 mainKey = GetMainKey();

				TableElement[] elements = GetTables(mainKey);
				for (int i = 0; i < elements.Length; i++)
				{
					if (elements[i].Page.Key == page.Key)
					{
						elements[i].SelectLocalCells_Impl(rect, dict, transaction);
						FireRedraw(dict);
						break;
					}
				}
			}
			catch
			{
				_owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_owner.CommitTransaction();
			}
		}

		#endregion Selection
	}
}
