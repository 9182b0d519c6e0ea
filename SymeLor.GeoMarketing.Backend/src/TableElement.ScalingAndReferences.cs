/*
 * Builds and maintains a table layout element whose cells come from a layer, a formula filter, the
 * current selection, a map layer, an explicit object list, or a fixed text matrix. The constructor
 * checks the arguments for the chosen mode and sizes the per-row, per-column and per-line format
 * arrays from the key and column counts. ChangeTableSourceMode later switches modes inside a
 * caller's transaction, and it keeps the layer reference counts that UpdateReferences manages
 * consistent. ScaleTableHeight adds up the row heights of every part of a split table and then
 * rescales fonts, and sometimes padding, in each part so the table fits above the footer margin.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Backend.Renderers;
using System.Resources;

namespace SymeLor.GeoMarketing.Backend
{
    public partial class TableElement : FilledLayoutElement, ITableElement, ITOCElement
    {
	   /// <summary>
	   /// Rows and columns are derived from the arguments. A transposed table has one row per
	   /// column ID; otherwise there is one row per object key, plus a title row when titles are
	   /// shown and the element repeats its title or is the main element. For example, 5 keys with
	   /// titles on a main element give 6 row formats. Per-row and per-column format entries start
	   /// at -1, while the table-wide format is stored as index 0 and cellFormat is appended to
	   /// _cellFormatTypes.
	   /// </summary>
	   internal TableElement(ProjectMember owner, Page page, int key, RECTANGLE rect,
		  TableDataSourceMode mode, ILayer layer, IMapLayer mapLayer, int[] objectKeys, int[] columnIDs, float[] colwidths,
		  String formula, CellFormat cellFormat, PenDescription horizontalLinePen, PenDescription verticalLinePen,
		  int unsortedIndex, String[] statisticStrings, bool showTitles, bool repeatTitle, bool supportMultiLineText,
		  bool isMainElement, bool isTransposed, TOCFormat tocFormat, bool autoWrap)
		  : base(owner, page, null, LayoutElementType.Table, rect, key, unsortedIndex)
	   {
		  // The HoldsData and TableOfContents modes cannot be created here and must be reached later through
		  // ChangeTableSourceMode.
		  if (mode == TableDataSourceMode.CustomerText || mode == TableDataSourceMode.CustomerImage)
		  {
			 //These source modes require arguments which are not yet supported by AddTable.
			 throw new ArgumentOutOfRangeException();
		  }
		  // The width-per-column check applies only to non-transposed tables, so a transposed
		  // table may pass a different number of widths than column IDs.
		  if (!isTransposed && colwidths.Length != columnIDs.Length)
		  {
			 throw new ArgumentOutOfRangeException("Err_WrongColumnNumber");
		  }
		  if (mode == TableDataSourceMode.Formula)
		  {
			 if (formula == null || formula == String.Empty)
			 {
				throw new ArgumentException("Err_FormulaRequired");
			 }
		  }
		  if (mode == TableDataSourceMode.MapLayer)
		  {
			 if (mapLayer == null)
			 {
				throw new ArgumentException("Err_MapLayerRequired");
			 }
		  }
		  // A layer is required in every mode, including Visibility mode.
		  if (layer == null)
		  {
			 throw new ArgumentException("Err_LayerRequired");
		  }
		  if (mode == TableDataSourceMode.ObjectList)
		  {
			 if (objectKeys == null || objectKeys.Length == 0)
			 {
				throw new ArgumentNullException("Err_ObjectKeysRequired");
			 }
		  }
		  // Outside ObjectList mode a null key array is replaced by an empty one, so the row
		  // counts and the copy loop below can read Length without a null check.
		  if (objectKeys == null)
		  {
			 objectKeys = new int[0];
		  }
		  // The array must have exactly four entries in the order average, sum, maximum, minimum;
		  // a null entry is stored as an empty string, so the getter never returns null items.
		  if (statisticStrings == null || statisticStrings.Length != 4)
		  {
			 throw new ArgumentOutOfRangeException("Err_MissingStatisticStrings");
		  }
		  if (statisticStrings[0] != null)
		  {
			 _statisticAverageString = statisticStrings[0];
		  }
		  else
		  {
			 _statisticAverageString = String.Empty;
		  }
		  if (statisticStrings[1] != null)
		  {
			 _statisticSumString = statisticStrings[1];
		  }
		  else
		  {
			 _statisticSumString = String.Empty;
		  }
		  if (statisticStrings[2] != null)
		  {
			 _statisticMaximumString = statisticStrings[2];
		  }
		  else
		  {
			 _statisticMaximumString = String.Empty;
		  }
		  if (statisticStrings[3] != null)
		  {
			 _statisticMinimumString = statisticStrings[3];
		  }
		  else
		  {
			 _statisticMinimumString = String.Empty;
		  }
		  //compute the number of columns and rows
		  _activeCell = long.MinValue;
		  if (isTransposed)
		  {
			 _rowCellFormats = new int[columnIDs.Length];
		  }
		  else
		  {
			 if (showTitles && (repeatTitle || isMainElement))
			 {
				_rowCellFormats = new int[objectKeys.Length + 1];
			 }
			 else
			 {
				_rowCellFormats = new int[objectKeys.Length];
			 }
		  }
		  for (int i = 0; i < _rowCellFormats.Length; i++)
		  {
			 _rowCellFormats[i] = -1;
		  }
		  _columnCellFormats = new int[colwidths.Length];
		  for (int i = 0; i < _columnCellFormats.Length; i++)
		  {
			 _columnCellFormats[i] = -1;
		  }
		  _tableCellFormat = 0;
		  _cellFormatTypes.Add(cellFormat);

		  // The number of horizontal line slots is one more than the number of row boundaries
		  // needed. Unlike _rowCellFormats, the title row here depends on showTitles alone: 5 keys
		  // with titles give 7 slots, and 5 keys without titles give 6.
		  if (isTransposed)
		  {
			 _horizontalLineFormats = new int[columnIDs.Length + 1];
		  }
		  else if (showTitles)
		  {
			 _horizontalLineFormats = new int[objectKeys.Length + 2];
		  }
		  else
		  {
			 _horizontalLineFormats = new int[objectKeys.Length + 1];
		  }
		  ClearHorizontalLineFormats_Impl();
		  _verticalLineFormats = new int[colwidths.Length + 1];
		  ClearVerticalLineFormats_Impl();
		  // The two table-wide pens are turned into line-format numbers, so they share the same
		  // numbering as the per-line formats that were just cleared.
		  _horizontalTableLineFormat = GetLineFormatNumber_Impl(horizontalLinePen);
		  _verticalTableLineFormat = GetLineFormatNumber_Impl(verticalLinePen);
		  // Widths are cloned, but _layerColumnIDs below keeps the caller's array reference;
		  // ChangeTableSourceMode, by contrast, stores clones of the new column IDs.
		  _columnWidths = (float[])colwidths.Clone();
		  // The cast throws InvalidCastException if the ILayer passed in is not a Layer.
		  _layer = (Layer)layer;
		  _objectKeys = new List<int>();
		  _currentRowHeights = new List<float>();
		  for (int i = 0; i < objectKeys.Length; i++)
		  {
			 _objectKeys.Add(objectKeys[i]);
		  }
		  // Each row starts with a height of 1 as a placeholder until SetCurrentRowHeights stores
		  // measured values.
		  for (int i = 0; i < _rowCellFormats.Length; i++)
		  {
			 _currentRowHeights.Add(1f);
		  }
		  _layerColumnIDs = columnIDs;
		  _dataSourceMode = mode;
		  _isTitleRepeating = repeatTitle;
		  _isTransposed = isTransposed;
		  _showTitles = showTitles;

		  // A value of -1 means no map binding; CollectReferencingElements tests _mapKey >= 0
		  // before matching.
		  _mapLayerKey = -1;
		  _mapKey = -1;

		  // In Formula mode the formula must parse as a Boolean expression on the layer, and a
		  // ParseException is thrown unchanged. The stored text is the layer's normalized form,
		  // not the raw input.
		  if (_dataSourceMode == TableDataSourceMode.Formula)
		  {
			 if (_layer != null)
			 {
				ParseException pe = _layer.TestFormula(formula, FormulaDataType.Boolean);
				if (pe != null) throw pe;
				_formulaString = _layer.NormalizeFormula(formula);
			 }
		  }
		  else if (_dataSourceMode == TableDataSourceMode.MapLayer)
		  {
			 // Only the keys of the map layer and its map are kept, not the map layer object
			 // itself.
			 _mapLayerKey = mapLayer.Key;
			 _mapKey = ((IMapItem)mapLayer).Map.Key;
		  }
		  else if (_dataSourceMode == TableDataSourceMode.Select)
		  {
			 _updateSelection = true;
		  }

		  _supportsMultiLineText = supportMultiLineText;
		  _autoWrap = autoWrap;
		  _tocFormat = tocFormat;
		  _tocEntryInfos = new EntryInfo[0];
		  _isMainElement = isMainElement;
		  // Event registration happens only for the main element; the same flag makes
		  // UpdateReferences and CollectReferencingElements do nothing for other parts.
		  if (isMainElement)
		  {
			 RegisterEvents();
		  }
	   }

	   #region internal methods i.e. for command layer
	   /// <summary>
	   /// Returns a fresh four-element array in constructor order, read under a read lock within
	   /// its own transaction, so changing the returned array does not affect the element.
	   /// </summary>
	   internal String[] StatisticStrings
	   {
		  get
		  {
			 if (_disposed)
			 {
				throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
			 }

			 Transaction ta = _owner.StartAndGetTransaction(null);
			 try
			 {
				_owner.ReadLock(ta);
				return new string[] { _statisticAverageString, _statisticSumString, _statisticMaximumString, _statisticMinimumString };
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
	   /// Nothing happens when ta is null. The memento is saved before any field changes so the
	   /// transaction can restore the old state. Each case validates cd, derives the widths,
	   /// deregisters events, adapts the column count against the old layout, rebinds the layer,
	   /// resets the fields of other modes, and registers events again. Listeners get
	   /// ContentDataChanged and ContentChanged once with false and the old source, then with true
	   /// and the new source. A SourceMode without a case, such as CustomerImage, only fires these
	   /// events.
	   /// </summary>
	   internal void ChangeTableSourceMode(TableChangeData cd, Transaction ta)
	   {
		  if (_disposed)
		  {
			 throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
		  }

		  if (ta != null)
		  {
			 ta.SaveObjectMemento(this);

			 // make sure that no cell focus is kept...
			 _activeCell = long.MinValue;
			 // Cell positions may no longer mean the same cells after the switch, so focus and
			 // selection are dropped. long.MinValue is the same "no active cell" value the
			 // constructor uses.
			 _selectedCells.Clear();

			 // check the statistic keys
			 if (cd.StatisticKeys != null)
			 {
				for (int i = 0; i < cd.StatisticKeys.Length; i++)
				{
				    if (!IsStatisticKey(cd.StatisticKeys[i]))
					 {
						throw new ArgumentOutOfRangeException();
					 }
				}
			 }

			 // table data content will change...
			 ElementSource src = new ElementSource();
			 src.LayerKey = _layer == null ? null : _layer.Key;
			 src.MapLayerKey = _mapLayerKey;
			 src.MapKey = _mapKey;
			 EventHub.FireEvent(ta, this, EventHub.EventType.ContentDataChanged, false, new object[] { src });
			 EventHub.FireEvent(ta, this, EventHub.EventType.ContentChanged, false);

			 float[] widths;
			 switch (cd.SourceMode)
			 {
			    case TableDataSourceMode.Layer:
				   if (cd.Layer == null || cd.ColumnIDs == null || cd.ColumnIDs.Length == 0)
				   {
					  throw new ArgumentException();
				   }
				   widths = CorrectInputColumnWidths(cd);
				   DeregisterEvents();
				   if (_isTransposed)
				   {
					  // The HoldsData and TableOfContents modes have no _layerColumnIDs, since they are set to null
					  // when switching to text. In those modes the row count stands in for the old
					  // column count of a transposed table.
					  if (_dataSourceMode == TableDataSourceMode.CustomerText || _dataSourceMode == TableDataSourceMode.CustomerImage)
					  {
						 AdaptLayerColumnNumber(_rowCellFormats.Length, cd.ColumnIDs.Length);
					  }
					  else
					  {
						 AdaptLayerColumnNumber(_layerColumnIDs.Length, cd.ColumnIDs.Length);
					  }
				   }
				   else
				   {
					  // A non-transposed table compares old and new width counts, because its
					  // columns map directly to layer columns.
					  AdaptLayerColumnNumber(_columnWidths.Length, widths.Length);
				   }
				   _dataSourceMode = TableDataSourceMode.Layer;
				   // set updated management information...
				   if (_layer != cd.Layer)
				   {
					  UpdateRefsOnLayerChange(cd.Layer);
					  _layer = cd.Layer;
				   }
				   _mapLayerKey = -1;
				   _mapKey = -1;
				   _mapLayer = null;
				   _formulaString = null;
				   _textMatrix = null;
				   // The column IDs are cloned so that later changes to cd do not alter the table.
				   _layerColumnIDs = (int[])cd.ColumnIDs.Clone();
				   _columnWidths = widths;
				   _showTitles = cd.ShowTitles;
				   _tocFormat = null;
				   _tocEntryInfos = new EntryInfo[0];
				   ChangeStatisticKeys(cd.StatisticKeys);
				   RegisterEvents();
				   break;
			    case TableDataSourceMode.Formula:
				   if (cd.Layer == null || cd.Formula == null || cd.ColumnIDs == null || cd.ColumnIDs.Length == 0)
				   {
					  throw new ArgumentException();
				   }
				   widths = CorrectInputColumnWidths(cd);
				   DeregisterEvents();
				   // The formula is tested against cd.Layer, the layer that will hold it, which
				   // may differ from the current _layer.
				   ParseException pe = cd.Layer.TestFormula(cd.Formula, FormulaDataType.Boolean);
				   if (pe != null) throw pe;
				   if (_isTransposed)
				   {
					  if (_dataSourceMode == TableDataSourceMode.CustomerText || _dataSourceMode == TableDataSourceMode.CustomerImage)
					  {
						 AdaptLayerColumnNumber(_rowCellFormats.Length, cd.ColumnIDs.Length);
					  }
					  else
					  {
						 AdaptLayerColumnNumber(_layerColumnIDs.Length, cd.ColumnIDs.Length);
					  }
				   }
				   else
				   {
					  AdaptLayerColumnNumber(_columnWidths.Length, widths.Length);
				   }
				   _dataSourceMode = TableDataSourceMode.Formula;
				   // set updated management information...
				   if (_layer != cd.Layer)
				   {
					  UpdateRefsOnLayerChange(cd.Layer);
					  _layer = cd.Layer;
				   }
				   // Normalization uses the layer that was just assigned, so the stored text
				   // matches the new binding.
				   _formulaString = _layer.NormalizeFormula(cd.Formula);
				   _mapLayerKey = -1;
				   _mapKey = -1;
				   _mapLayer = null;
				   _textMatrix = null;
				   _layerColumnIDs = (int[])cd.ColumnIDs.Clone();
				   _columnWidths = widths;
				   _showTitles = cd.ShowTitles;
				   _tocFormat = null;
				   _tocEntryInfos = new EntryInfo[0];
				   ChangeStatisticKeys(cd.StatisticKeys);
				   RegisterEvents();
				   break;
			    case TableDataSourceMode.Select:
				   if (cd.Layer == null || cd.ColumnIDs == null || cd.ColumnIDs.Length == 0)
				   {
					  throw new ArgumentException();
				   }
				   widths = CorrectInputColumnWidths(cd);
				   DeregisterEvents();
				   if (_isTransposed)
				   {
					  if (_dataSourceMode == TableDataSourceMode.CustomerText || _dataSourceMode == TableDataSourceMode.CustomerImage)
					  {
						 AdaptLayerColumnNumber(_rowCellFormats.Length, cd.ColumnIDs.Length);
					  }
					  else
					  {
						 AdaptLayerColumnNumber(_layerColumnIDs.Length, cd.ColumnIDs.Length);
					  }
				   }
				   else
				   {
					  AdaptLayerColumnNumber(_columnWidths.Length, widths.Length);
				   }
				   _dataSourceMode = TableDataSourceMode.Select;
				   // The selection flag makes the Select rows be refreshed, as it does in the
				   // constructor.
				   _updateSelection = true;
				   // set updated management information...
				   if (_layer != cd.Layer)
				   {
					  UpdateRefsOnLayerChange(cd.Layer);
					  _layer = cd.Layer;
				   }
				   _formulaString = null;
				   _mapLayerKey = -1;
				   _mapKey = -1;
				   _mapLayer = null;
				   _textMatrix = null;
				   _layerColumnIDs = (int[])cd.ColumnIDs.Clone();
				   _columnWidths = widths;
				   _showTitles = cd.ShowTitles;
				   _tocFormat = null;
				   _tocEntryInfos = new EntryInfo[0];
				   ChangeStatisticKeys(cd.StatisticKeys);
				   RegisterEvents();
				   break;
			    case TableDataSourceMode.MapLayer:
				   if (cd.MapLayer == null || cd.ColumnIDs == null || cd.ColumnIDs.Length == 0)
				   {
					  throw new ArgumentException();
				   }
				   widths = CorrectInputColumnWidths(cd);
				   DeregisterEvents();
				   if (_isTransposed)
				   {
					  if (_dataSourceMode == TableDataSourceMode.CustomerText || _dataSourceMode == TableDataSourceMode.CustomerImage)
					  {
						 AdaptLayerColumnNumber(_rowCellFormats.Length, cd.ColumnIDs.Length);
					  }
					  else
					  {
						 AdaptLayerColumnNumber(_layerColumnIDs.Length, cd.ColumnIDs.Length);
					  }
				   }
				   else
				   {
					  AdaptLayerColumnNumber(_columnWidths.Length, widths.Length);
				   }
				   _dataSourceMode = TableDataSourceMode.MapLayer;
				   // set updated management information...
				   if (_layer != cd.MapLayer.Layer)
				   {
					  // In Visibility mode, the data layer is taken from the map layer itself and
					  // not from cd.Layer.
					  UpdateRefsOnLayerChange((Layer)cd.MapLayer.Layer);
					  _layer = (Layer)cd.MapLayer.Layer;
				   }
				   _mapLayerKey = cd.MapLayer.Key;
				   _mapKey = cd.MapLayer.Map.Key;
				   _mapLayer = null;
				   _formulaString = null;
				   _textMatrix = null;
				   _layerColumnIDs = (int[])cd.ColumnIDs.Clone();
				   _columnWidths = widths;
				   _showTitles = cd.ShowTitles;
				   _tocFormat = null;
				   _tocEntryInfos = new EntryInfo[0];
				   ChangeStatisticKeys(cd.StatisticKeys);
				   RegisterEvents();
				   break;
			    case TableDataSourceMode.ObjectList:
				   if (cd.Layer == null || cd.ObjectKeys == null || cd.ObjectKeys.Length == 0 || cd.ColumnIDs == null || cd.ColumnIDs.Length == 0)
				   {
					  throw new ArgumentException();
				   }
				   // Here the layer is rebound and the mode is set before the widths are computed,
				   // whereas the other cases compute the widths first.
				   DeregisterEvents();
				   if (_layer != cd.Layer)
				   {
					  UpdateRefsOnLayerChange(cd.Layer);
					  _layer = cd.Layer;
				   }
				   // The previous mode is saved because _dataSourceMode is overwritten before the
				   // columns are adapted, and the HoldsData/TableOfContents check must still see the old mode.
				   TableDataSourceMode oldMode = _dataSourceMode;
				   // The object-key lists [-3] and [-2] do not set up an object list. Instead,
				   // [-3] switches the table to All mode and [-2] switches it to Selection mode,
				   // and in both cases the old _objectKeys are kept.
				   if (cd.ObjectKeys.Length == 1 && cd.ObjectKeys[0] == -3)
				   {
					  _dataSourceMode = TableDataSourceMode.Layer;
				   }
				   else if (cd.ObjectKeys.Length == 1 && cd.ObjectKeys[0] == -2)
				   {
					  _dataSourceMode = TableDataSourceMode.Select;
					  _updateSelection = true;
				   }
				   else
				   {
					  _dataSourceMode = TableDataSourceMode.ObjectList;
					  // Only a real object list replaces the keys (copied from cd) and resets
					  // _hiddenObjectKeys. For example, ObjectKeys {-3} switches to Layer mode and
					  // leaves the previous _objectKeys as they were.
					  _objectKeys = new List<int>(cd.ObjectKeys);
					  _hiddenObjectKeys = null;
				   }
				   // Widths and statistic keys are applied after the new mode is set, and the
				   // column count is then adapted using oldMode.
				   widths = CorrectInputColumnWidths(cd);
				   ChangeStatisticKeys(cd.StatisticKeys);
				   if (_isTransposed)
				   {
					  if (oldMode == TableDataSourceMode.CustomerText || oldMode == TableDataSourceMode.CustomerImage)
					  {
						 AdaptLayerColumnNumber(_rowCellFormats.Length, cd.ColumnIDs.Length);
					  }
					  else
					  {
						 AdaptLayerColumnNumber(_layerColumnIDs.Length, cd.ColumnIDs.Length);
					  }
				   }
				   else
				   {
					  AdaptLayerColumnNumber(_columnWidths.Length, widths.Length);
				   }
				   _mapLayerKey = -1;
				   _mapKey = -1;
				   _mapLayer = null;
				   _formulaString = null;
				   _textMatrix = null;
				   _layerColumnIDs = (int[])cd.ColumnIDs.Clone();
				   _columnWidths = widths;
				   _showTitles = cd.ShowTitles;
				   _tocFormat = null;
				   _tocEntryInfos = new EntryInfo[0];
				   RegisterEvents();
				   break;
			    case TableDataSourceMode.CustomerText:
				   // Switching to HoldsData when the table is already in that mode does nothing
				   // at all, and cd.ShowTitles is then ignored.
				   if (_dataSourceMode != TableDataSourceMode.CustomerText)
				   {
					  DeregisterEvents();
					  // Switching from CustomerImage only changes the mode, and the existing
					  // _textMatrix is kept; from any other mode the matrix is built from what the
					  // table currently shows.
					  if (_dataSourceMode == TableDataSourceMode.CustomerImage)
					  {
						 _dataSourceMode = TableDataSourceMode.CustomerText;
					  }
					  else
					  {
						 _dataSourceMode = TableDataSourceMode.CustomerText;
						 // compute an array of strings from the old column content...
						 int idKeyColumnIndex = -1;
						 if (_layer != null && !_layer.Disposed)
						 {
							for (int j = 0; j < _layerColumnIDs.Length; j++)
							{
							    IColumn co = _layer.GetColumnByID(_layerColumnIDs[j]);
							    if (co != null && co.Type == ColumnType.FeatureId && !co.IsOwnerColumn && !co.IsAlternativeOwnerColumn)
								 {
								    idKeyColumnIndex = j;
								    break;
								 }
							 }
						 }
						 // The matrix gets one string array per row format entry, each with one
						 // cell per column width, so it has the same shape as the grid currently
						 // shown.
						 _textMatrix = new List<string[]>();
						 for (int i = 0; i < _rowCellFormats.Length; i++)
						 {
						    string[] cellValues = new string[_columnWidths.Length];
						    for (int j = 0; j < _columnWidths.Length; j++)
						    {
							    // If there is no layer or it has been disposed, every cell becomes
							    // empty text.
							    if (_layer == null || _layer.Disposed)
							    {
								   cellValues[j] = string.Empty;
							    }
							    else
							    {
								   // Non-transposed with a title row: row 0 holds column names and
								   // later rows read data row i-1. For example, i=3, j=2 gives
								   // FetchText(2, 2, ...).
								   if (_showTitles && !_isTransposed &&	(_isTitleRepeating || _isMainElement))
								   {
									  if (i == 0)
									  {
										 IColumn col = _layer.GetColumnByID(_layerColumnIDs[j]);
										 if (col == null)
										 {
											cellValues[j] = string.Empty;
										 }
										 else
										 {
											cellValues[j] = col.Name;
										 }
									  }
									  else
									  {
										 cellValues[j] = FetchText(i - 1, j, j == idKeyColumnIndex);
									  }
								   }
								   else if (_showTitles && _isTransposed)
								   {
									  // Transposed with titles: each row is a layer column, cell 0
									  // holds its name, and cell j shows object j-1. Because of
									  // this, i indexes _layerColumnIDs and j is passed as the
									  // object row.
									  if (j == 0)
									  {
										 IColumn col = _layer.GetColumnByID(_layerColumnIDs[i]);
										 if (col == null)
										 {
											cellValues[j] = string.Empty;
										 }
										 else
										 {
											cellValues[j] = col.Name;
										 }
									  }
									  else
									  {
										 cellValues[j] = FetchText(j - 1, i, i == idKeyColumnIndex);
									  }
								   }
								   else if (_isTransposed)
								   {
									  // Transposed without titles: cell (i, j) shows object j of
									  // layer column i.
									  cellValues[j] = FetchText(j, i, i == idKeyColumnIndex);
								   }
								   else
								   {
									  // Plain layout: cell (i, j) maps directly to object row i
									  // and column j.
									  cellValues[j] = FetchText(i, j, j == idKeyColumnIndex);
								   }
							    }
						    }
						    _textMatrix.Add(cellValues);
						 }
					  }
					  // This must run while _layer is still set. UpdateReferences(0) calls
					  // CloseOnce once for each open count it holds, whereas after _layer is
					  // nulled it would only reset _lastRefCount.
					  UpdateReferences(0);
					  // set updated management information...
					  _layer = null;
					  _mapKey = -1;
					  _mapLayer = null;
					  _mapLayerKey = -1;
					  _formulaString = null;
					  // These lists become null in text mode, so code that reads them must first
					  // check the mode, as RemoveRemovedColumns does.
					  _objectKeys = null;
					  _currentRowHeights = null;
					  _layerColumnIDs = null;
					  _showTitles = cd.ShowTitles;
					  _tocFormat = null;
					  _tocEntryInfos = new EntryInfo[0];
					  RegisterEvents();
				   }
				   break;
			 }
			 // table data content will change...
			 ElementSource src2 = new ElementSource();
			 src2.LayerKey = _layer == null ? null : _layer.Key;
			 src2.MapLayerKey = _mapLayerKey;
			 src2.MapKey = _mapKey;
			 EventHub.FireEvent(ta, this, EventHub.EventType.ContentDataChanged, true, new object[] { src2 });
			 EventHub.FireEvent(ta, this, EventHub.EventType.ContentChanged, true);
		  }
	   }

	   /// <summary>
	   /// long.MinValue stands for "no active cell". The setter neither saves a memento nor fires
	   /// events.
	   /// </summary>
	   internal long ActiveCell
	   {
		  get
		  {
			 if (_disposed)
			 {
				throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
			 }
			 return _activeCell;
		  }
		  set
		  {
			 if (_disposed)
			 {
				throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
			 }
			 _activeCell = value;
		  }
	   }

	   /// <summary>
	   /// The heights are stored only inside a transaction, and the list is copied so the caller's
	   /// list can change without affecting the element.
	   /// </summary>
	   internal void SetCurrentRowHeights(List<float> tableRowHeights, Transaction ta)
	   {
		  if (ta != null)
		  {
			 ta.SaveObjectMemento(this);
			 _currentRowHeights = new List<float>(tableRowHeights);
		  }
	   }

	   /// <summary>
	   /// Text modes have no _layerColumnIDs, so the call is rejected there. In other modes, the
	   /// indices of column IDs the layer no longer resolves are collected in ascending order and
	   /// removed in one call. For example, IDs {4, 7, 9} with 7 deleted give {1}. A null or
	   /// disposed layer removes nothing.
	   /// </summary>
	   internal void RemoveRemovedColumns(Transaction ta)
	   {
		  if (_dataSourceMode == TableDataSourceMode.CustomerText || _dataSourceMode == TableDataSourceMode.CustomerImage)
		  {
			 throw new InvalidOperationException("Err_TableBoundToLayer");
		  }
		  if (_layer != null && !_layer.Disposed)
		  {
			 List<int> removedIndices = new List<int>();
			 for (int i = 0; i < _layerColumnIDs.Length; i++)
			 {
				if (_layer.GetColumnByID(_layerColumnIDs[i]) == null)
				{
				    removedIndices.Add(i);
				}
			 }
			 RemoveColumns(removedIndices.ToArray());
		  }
	   }
	   #endregion

	   #region internal methods i.e. for command layer
	   /// <summary>
	   /// With no update flags the method returns before saving a memento; otherwise only the
	   /// flagged parts of the shadow are taken over.
	   /// </summary>
	   internal void SetLocalShadow_Impl(ShadowDescription shadow, ShadowDescription.UpdateFlags flags, Transaction ta)
	   {
		  if (flags == ShadowDescription.UpdateFlags.None)
		  {
			 return;
		  }
		  if (ta != null)
		  {
			 ta.SaveObjectMemento(this);
			 _shadow = _shadow.Update(shadow, flags);
		  }
	   }

	   /// <summary>
	   /// _lastRefCount counts how often this element has opened its layer, and the loops step it
	   /// toward count one call at a time. For example, 3 down to 1 makes two CloseOnce calls. A
	   /// disposed layer is looked up again in the project by its global key, and its count
	   /// restarts at 0 without closing the disposed instance. If that lookup yields null, the
	   /// count simply stays 0.
	   /// </summary>
	   internal override void UpdateReferences(int count)
	   {
		  if (!_isMainElement)
		  {
			 return;
		  }
		  if (_layer != null && _layer.Disposed)
		  {
			 _layer = (Layer)_page.Layout.Project.GetLayer(((ILayer)_layer).GetGlobalKey(_page.Layout.Project));
			 _lastRefCount = 0;
		  }
		  if (_layer == null)
		  {
			 _lastRefCount = 0;
			 return;
		  }
		  while (_lastRefCount > count)
		  {
			 _layer.CloseOnce();
			 _lastRefCount--;
		  }
		  while (_lastRefCount < count)
		  {
			 _layer.OpenOnce();
			 _lastRefCount++;
		  }
	   }

	   /// <summary>
	   /// Only an element whose key the section lists as a main key is remapped. The memento is
	   /// saved even when _mapKey is not in the dictionary. For example, {5 -&gt; 12} turns _mapKey
	   /// 5 into 12.
	   /// </summary>
	   internal override void UpdateMapKey(Dictionary<int, int> mapKeyDict, Transaction ta)
	   {
		  if (_disposed)
		  {
			 throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
		  }
		  if (_page.Section.ContainsMainKey(_key))
		  {
			 if (ta != null)
			 {
				ta.SaveObjectMemento(this);
			 }
			 if (_mapKey > -1 && mapKeyDict.ContainsKey(_mapKey))
			 {
				_mapKey = mapKeyDict[_mapKey];
			 }
		  }
	   }

	   /// <summary>
	   /// A complete export writes the base layer at most once, using exportedKeyTable to skip
	   /// layers already written. An export without layers only marks the layout as depending on
	   /// the project. The result is 0 in every case.
	   /// </summary>
	   internal override int PrepareExport(System.IO.Stream stream, ObjectOrderDictionary exportedKeyTable, LayoutExportCoverage coverage,
		  Dictionary<IBackendRenderer, object> rendererList, ObjectRenderer objRenderer, List<IProjectMember> exportedMembers, ref bool projectDependent)
	   {
		  if (coverage == LayoutExportCoverage.WithoutLayers)
		  {
			 projectDependent = true;
		  }
		  if (exportedKeyTable != null && coverage == LayoutExportCoverage.Complete && _layer != null && !_layer.Disposed)
		  {
			 Layer dportLayer = _layer.BaseLayer;
			 if (!exportedKeyTable.ContainsKey(dportLayer.Key))
			 {
				dportLayer.Internal_ExportTo(stream, exportedKeyTable, null, true, null, exportedMembers);
			 }
		  }
		  return 0;
	   }

	   /// <summary>
	   /// Array.BinarySearch expects refKeys sorted ascending. On a match the outermost group is
	   /// reported, not the table itself: a table inside group A, which is inside group B, adds B's
	   /// key.
	   /// </summary>
	   internal override void CollectReferencingElements(int[] refKeys, List<int> result)
	   {
		  if (!_isMainElement)
		  {
			 // don't evaluate, if an element in a group
			 return;
		  }
		  if (_mapKey >= 0 && Array.BinarySearch(refKeys, _mapKey) >= 0)
		  {
			 // the requested element is this table or in a group together with the table
			 LayoutElement groupOrSelf = this;
			 while (groupOrSelf.Group != null)
			 {
				groupOrSelf = groupOrSelf.Group as LayoutElement;
			 }
			 result.Add(groupOrSelf.Key);
			 return; // don't check other references - this element is already found
		  }
	   }

	   /// <summary>
	   /// Both the map key and the map layer key must match, with mapLayerKeys sorted ascending for
	   /// the binary search. Unlike the overload above, this one reports the table's own key.
	   /// </summary>
	   internal override void CollectReferencingElements(int mapKey, int[] mapLayerKeys, List<int> result)
	   {
		  if (!_isMainElement)
		  {
			 // don't evaluate, if an element in a group
			 return;
		  }
		  if (_mapKey >= 0 && mapKey == _mapKey && Array.BinarySearch(mapLayerKeys, _mapLayerKey) >= 0)
		  {
			 result.Add(this.Key);
		  }
	   }

	   internal bool IsMainElement_Impl
	   {
		  get
		  {
			 if (_disposed)
			 {
				throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
			 }
			 return _isMainElement;
		  }
	   }

	   /// <summary>
	   /// Every cell format font and the padding are multiplied by the same factor, with no lower
	   /// limit. For example, 0.5 turns a size of 10 into 5.
	   /// </summary>
	   internal void ScaleLocalTable_Impl(float factor, Transaction ta)
	   {
		  if (ta != null)
		  {
			 ta.SaveObjectMemento(this);
			 for (int i = 0; i < _cellFormatTypes.Count; i++)
			 {
				CellFormat oldTf = _cellFormatTypes[i];
				FontDescription fd = FontDescription.CreateDefault();
				fd = fd.Update(oldTf.font, FontDescription.UpdateFlags.All);
				fd.Size = fd.Size * factor;
			     CellFormat newTf = new CellFormat(fd, oldTf.brush, oldTf.alignment);
				_cellFormatTypes[i] = newTf;
			 }
			 _cellPadding *= factor;
		  }
	   }

	   /// <summary>
	   /// Row heights of all parts are summed: the main part counts every row, and later parts skip
	   /// row 0 when the title repeats. Each part adds top and bottom padding to tableHeight, while
	   /// paddingHeight collects per-row padding. The available height runs from the first part's
	   /// top down to the footer margin. For example, allowed 900, tableHeight 1000 and
	   /// paddingHeight 100 give 0.9 when forced, or 800/900 ≈ 0.889 otherwise. In the second case
	   /// padding is left out of the ratio because the unforced scaling keeps the padding as it is.
	   /// </summary>
	   internal void ScaleTableHeight(bool force)
	   {
		  if (_disposed)
		  {
			 throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
		  }

		  Transaction ta = _owner.StartAndGetTransaction("TA_ScaleTableHeight");
		  try
		  {
			 _owner.WriteLock(ta);
			 int key = GetMainKey();
			 float tableHeight = 0;
			 float paddingHeight = 0;
			 TableElement[] tableParts = GetTables(key);
			 for (int i = 0; i < tableParts.Length; i++)
			 {
				float[] rowHeights = tableParts[i].ComputeRowHeights_Impl();
				if (i == 0)
				{
				    // that's the main part - always draw all cells and the table title
				    for (int j = 0; j < rowHeights.Length; j++)
					 {
					    tableHeight += rowHeights[j];
					    paddingHeight += 2 * _cellPadding;
					 }
					 // add paddings at table top and bottom
					 tableHeight += 2 * _cellPadding;
					 paddingHeight += 2 * _cellPadding;
				}
				else
				{
				    // this is a following part
				    if (_isTitleRepeating)
					 {
					    // if the title is repeated, then only the main part contains the title cell
					    for (int j = 1; j < rowHeights.Length; j++)
						 {
						    tableHeight += rowHeights[j];
						    paddingHeight += 2 * _cellPadding;
						 }
					 }
					 else
					 {
					    for (int j = 0; j < rowHeights.Length; j++)
						 {
						    tableHeight += rowHeights[j];
						    paddingHeight += 2 * _cellPadding;
						 }
					 }
					 // add paddings at table top and bottom
					 tableHeight += 2 * _cellPadding;
				}
			 }
			 // determine the allowed table height
			 int allowedHeight = tableParts[0].Rectangle.Top - _page.Section.FooterMargin;
			 float factor = 0;
			 if (force)
			 {
				factor = allowedHeight / tableHeight;
			 }
			 else
			 {
				factor = ((allowedHeight - paddingHeight) / (tableHeight - paddingHeight));
			 }

			 for (int i = 0; i < tableParts.Length; i++)
			 {
				tableParts[i].ScaleLocalTable_Impl(factor, force, ta);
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
	   /// When force is false, each font shrinks no smaller than 2 points in layout units and the
	   /// padding is not changed; forced scaling applies the factor to both without a limit.
	   /// TableFormatChanged fires before and after the change.
	   /// </summary>
	   internal void ScaleLocalTable_Impl(float factor, bool force, Transaction ta)
	   {
		  if (ta != null)
		  {
			 ta.SaveObjectMemento(this);
			 EventHub.FireEvent(ta, this, EventHub.EventType.TableFormatChanged, false);
			 for (int i = 0; i < _cellFormatTypes.Count; i++)
			 {
				CellFormat oldTf = _cellFormatTypes[i];
				FontDescription fd = FontDescription.CreateDefault();
				fd = fd.Update(oldTf.font, FontDescription.UpdateFlags.All);
				if (force)
				{
				    fd.Size = fd.Size * factor;
				}
				else
				{
				    fd.Size = (float)Math.Max(UnitConverter.PointToLayoutUnits(2), fd.Size * factor);
				}
				CellFormat newTf = new CellFormat(fd, oldTf.brush, oldTf.alignment);
				_cellFormatTypes[i] = newTf;
			 }
			 if (force)
			 {
				_cellPadding *= factor;
			 }
			 EventHub.FireEvent(ta, this, EventHub.EventType.TableFormatChanged, true);
		  }
	   }
	   #endregion

    }
}
