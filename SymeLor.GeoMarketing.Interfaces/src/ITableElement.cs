/*
 * Two layout elements whose rows run over one or more pages: a table of contents, and a data table
 * whose rows come from a layer's objects, a formula, a map layer or data it holds itself. Both
 * return per-page rectangles, pages and page keys, classify a page point through
 * GetTableSelectionMode, move a column width to a layout position and recompute content with
 * Update. The data table also keeps formats at table, row, column and single-cell level, line
 * formats at the same levels, a selection of table areas and one active cell. The ChangeTo methods
 * switch the row source reported by Mode.
 */
using System.Collections.Generic;

namespace SymeLor.GeoMarketing.Interfaces
{
	using SymeLor.GeoMarketing.Shared;
	using System.Collections.Generic;
	using System.Drawing;

	public interface ITOCElement : ILayoutElement
	{
		RECTANGLE[] GetRectangles();
		IPage[] GetPages();
		int[] GetPageKeys();

		/// <summary>
		/// Classifies what a page point hits and returns, through the out parameters, border
		/// points, an index and a rectangle for that hit.
		/// </summary>
		TableSelectionMode GetTableSelectionMode(IPage page, Point p, out Point[] borderPoints, out int index, out RECTANGLE rect);

		float CellPadding { get; set; }
		TOCFormat TOCFormat { get; set; }
		void ChangeColumnWidth(int index, int layoutPosition);

		void Update();
		bool TableDirty { get; }
		void SetRectangle(RECTANGLE r);
		int GetMinimalTableHeight();

		RECTANGLE OptimizeSize(ContentAlignment changeCorner);
	}

	public interface ITableElement : ILayoutElement
	{
		int ColumnCount { get; }
		int GetRowCount();
		bool Transposed { get; set; }
		/// <summary>
		/// Maps a point on one page to a row and column; the bool result reports whether a cell was
		/// found.
		/// </summary>
		bool GetCell(IPage page, Point p, out int row, out int column);
		RECTANGLE[] GetRectangles();
		IPage[] GetPages();
		int[] GetPageKeys();

		ILayer SourceLayer { get; }
		IMapLayer SourceMapLayer { get; }

		/// <summary>
		/// Source kind of the rows, switched by the ChangeTo methods below.
		/// </summary>
		TableDataSourceMode Mode { get; }

		int[] ObjectKeys { get; }
		int[] StatisticKeys { get; }
		string Formula { get; }

		int[] ColumnIDs { get; }

		int GetFirstRowNumber(IPage page);
		int GetLastRowNumber(IPage page);
		/// <summary>
		/// Page, row and column are ref, so they are read as the start and overwritten with the
		/// next cell; the bool result reports whether such a cell exists.
		/// </summary>
		bool GetNextCell(ref IPage page, ref int row, ref int column, out RECTANGLE textRect);
		bool GetPreviousCell(ref IPage page, ref int row, ref int column, out RECTANGLE textRect);

		/// <summary>
		/// Takes one UpdateFlags value for each description type passed, and an UpdateFlags array
		/// beside the pens array.
		/// </summary>
		void FormatArea(TableArea area, CellFormat cellFormat, CellFormat.UpdateFlags cellUpdateFlags, FontDescription.UpdateFlags cellFontFlags, BrushDescription.UpdateFlags cellBrushFlags, PenDescription[] pens, PenDescription.UpdateFlags[] penUpdateFlags);
		void FormatSelected(CellFormat cellFormat, CellFormat.UpdateFlags cellUpdateFlags, FontDescription.UpdateFlags fontFlags, BrushDescription.UpdateFlags brushFlags, PenDescription horizontalLineFormat, PenDescription.UpdateFlags horizontalPenFlags, PenDescription verticalLineFormat, PenDescription.UpdateFlags verticalPenFlags);

		/// <summary>
		/// The setters for table, column and row format take the same flag set as FormatArea.
		/// </summary>
		void SetTableCellFormat(CellFormat format, CellFormat.UpdateFlags cellUpdateFlags, FontDescription.UpdateFlags fontFlags, BrushDescription.UpdateFlags brushFlags);
		CellFormat GetTableCellFormat();

		CellFormat GetColumnCellFormat(int columnNumber);
		CellFormat GetRowCellFormat(int rowNumber);
		void SetColumnCellFormat(int columnNumber, CellFormat cellFormat, CellFormat.UpdateFlags cellUpdateFlags, FontDescription.UpdateFlags fontFlags, BrushDescription.UpdateFlags brushFlags);
		void SetRowCellFormat(int rowNumber, CellFormat cellFormat, CellFormat.UpdateFlags cellUpdateFlags, FontDescription.UpdateFlags fontFlags, BrushDescription.UpdateFlags brushFlags);

		/// <summary>
		/// Returns one cell's format and hands out its pens, cell rectangle and text rectangle.
		/// </summary>
		CellFormat GetSingleCellFormat(int rowNumber, int columnNumber, out PenDescription[] pens, out RECTANGLE cellRect, out RECTANGLE textRect);

		FontDescription Font { get; set; }
		ContentAlignment Alignment { get; set; }
		float CellPadding { get; set; }

		/// <summary>
		/// Sets lines for the whole table; the methods below narrow the scope to horizontal or
		/// vertical lines, then one row or column, then one cell.
		/// </summary>
		void SetTableLineFormat(PenDescription pen, PenDescription.UpdateFlags updateFlags);
		
		void SetHorizontalTableLineFormat(PenDescription pen, PenDescription.UpdateFlags updateFlags);
		PenDescription GetHorizontalTableLineFormat();
		void SetVerticalTableLineFormat(PenDescription pen, PenDescription.UpdateFlags updateFlags);
		PenDescription GetVerticalTableLineFormat();

		void SetHorizontalLineFormat(int rowNumber, PenDescription pen, PenDescription.UpdateFlags updateFlags);
		PenDescription GetHorizontalLineFormat(int rowNumber);
		void SetVerticalLineFormat(int columnNumber, PenDescription pen, PenDescription.UpdateFlags updateFlags);
		PenDescription GetVerticalLineFormat(int columnNumber);

		PenDescription GetSingleHorizontalLineFormat(int rowNumber, int columnNumber);
		void SetSingleHorizontalLineFormat(int rowNumber, int columnNumber, PenDescription pen, PenDescription.UpdateFlags updateFlags);
		PenDescription GetSingleVerticalLineFormat(int rowNumber, int columnNumber);
		void SetSingleVerticalLineFormat(int rowNumber, int columnNumber, PenDescription pen, PenDescription.UpdateFlags updateFlags);

		/// <summary>
		/// Reads the format of an area; pensValid goes with pens, and cellValidFlags marks which
		/// cell format fields are valid for the area.
		/// </summary>
		CellFormat GetTableAreaFormat(TableArea area, out PenDescription[] pens, out bool[] pensValid, out CellFormat.UpdateFlags cellValidFlags);

		string GetTableAreaString(TableArea area);

		TableSelectionMode GetTableSelectionMode(IPage page, Point p, out Point[] borderPoints, out int index, out RECTANGLE rect);

		/// <summary>
		/// Selects by page point, by page rectangle or by table area; extendSelection chooses
		/// whether the existing selection is extended.
		/// </summary>
		void Select(IPage page, Point p, bool extendSelection);
		void Select(IPage page, RECTANGLE rect, bool extendSelection);
		void Select(TableArea area, bool extendSelection);
		void ClearSelection();
		bool IsAnySelected();
		TableArea[] GetSelectedTableAreas();

		/// <summary>
		/// The active cell can be set from a page point or from a row and column, each reporting
		/// success as a bool.
		/// </summary>
		bool SetActiveCell(IPage page, Point p);
		bool SetActiveCell(IPage page, int row, int column);
		/// <summary>
		/// Hands out the active cell's page, rectangle, format, pens and position in one call; the
		/// bool result reports whether one is set.
		/// </summary>
		bool GetActiveCell(out IPage page, out RECTANGLE textRect, out CellFormat cellFormat, out PenDescription[] pens, out int row, out int column);
		void ClearActiveCell();

		/// <summary>
		/// Text is addressed by row and column index; the array variants replace a whole row or
		/// column.
		/// </summary>
		void ReplaceText(int row, int column, string text);
		void ReplaceRowText(int row, string[] texts);
		void ReplaceColumnText(int column, string[] texts);
		string GetText(int row, int column);

		bool SupportMultiLineText { get; set; }
		bool AutoWrap { get; set; }

		float[] RelativeColumnWidths { get; }

		void SetColumnWidths(float[] widths);
		void ChangeColumnWidth(int index, int layoutPosition);
		bool RepeatsTitle { get; set; }
		bool ShowTitles { get; }
		/// <summary>
		/// The layer columns the rows are ordered by, first column first; null keeps the layer order.
		/// </summary>
		SortColumn[] SortColumns { get; set; }
		/// <summary>
		/// False shows only the statistic rows, without the object rows.
		/// </summary>
		bool ShowObjects { get; set; }
		/// <summary>
		/// Removal takes arrays of indices; insertion takes a start index and a list holding one
		/// string array per inserted row or column.
		/// </summary>
		void RemoveRows(int[] rowIndices);
		void RemoveColumns(int[] columnIndices);

		void InsertRows(int rowIndex, List<string[]> rowContent);
		void InsertColumns(int columnIndex, List<string[]> columnContent);

		/// <summary>
		/// The short overloads change only the row source; the long ones also set the layer, column
		/// IDs with their widths, statistic rows and title display.
		/// </summary>
		void ChangeToFormulaMode(string formula);
		void ChangeToFormulaMode(ILayer layer, int[] columnIDs, float[] columnWidths, int[] statisticKeys, string formula, bool showTitles);

		void ChangeToObjectsMode(int[] objectKeys);
		void ChangeToObjectsMode(ILayer layer, int[] columnIDs, float[] columnWidths, int[] objectKeys, int[] statisticKeys, bool showTitles);

		void ChangeToVisibilityMode(IMapLayer mapLayer);
		void ChangeToVisibilityMode(IMapLayer mapLayer, int[] columnIDs, float[] columnWidths, int[] statisticKeys, bool showTitles, bool shiftFollowingElements);

		void ChangeToHoldsDataMode();
		void ChangeTableProperties(bool repeatTitle, bool transposed);

		void UpdateSelection();
		void Update();
		bool TableDirty { get; }
		void SetRectangle(RECTANGLE r);
		int GetMinimalTableHeight();
		RECTANGLE OptimizeSize(ContentAlignment changeCorner);
	}
}
