/*
 * Holds a table layout element. The table's contents are a matrix of cell strings, column widths,
 * and a set of format tables: cell formats and line pens are stored once in lists, and rows,
 * columns, single cells and the whole table refer to them by integer index. The first constructor
 * builds a static table from given content. The table-of-contents constructor chains into it and
 * then switches mode. The XML constructor rebuilds all state from child elements, and the
 * data-bound constructors forward to a shared overload with a fixed TableDataSourceMode. The three
 * paging methods report the pages, page keys and rectangles that the element spans when its
 * section records it as split into parts. Each paging method does this under a read lock inside an
 * owner transaction.
 */
namespace SymeLor.GeoMarketing.Backend
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Xml;

	using SymeLor.GeoMarketing.Interfaces;
	using SymeLor.GeoMarketing.Shared;

	public partial class TableElement : FilledLayoutElement, ITableElement, ITOCElement
	{
		/// <summary>
		/// Shared list of cell formats. The row, column, single-cell and table-wide format fields
		/// store indexes into this list, so the order of entries matters.
		/// </summary>
		private List<CellFormat> _cellFormatTypes = new List<CellFormat>();

		/// <summary>
		/// Per-cell format overrides, mapping a cell key to an index in _cellFormatTypes. The key
		/// is (row &lt;&lt; 32) + column, so row 2, column 3 gives 8589934592 + 3 = 8589934595.
		/// </summary>
		private SortedDictionary<long, int> _singleCellFormats = new SortedDictionary<long, int>();

		/// <summary>
		/// One format index per row. The first constructor fills it with -1, meaning no row format
		/// is set.
		/// </summary>
		private int[] _rowCellFormats;

		/// <summary>
		/// One format index per column, with the same -1 convention as the row formats.
		/// </summary>
		private int[] _columnCellFormats;

		private int _tableCellFormat;

		/// <summary>
		/// Shared list of line pens, which the line format numbers refer to.
		/// </summary>
		private List<PenDescription> _lineFormatTypes = new List<PenDescription>();

		/// <summary>
		/// Overrides for single horizontal line segments, using the same (row &lt;&lt; 32) + column
		/// key. The row may equal the row count, because a table has one more horizontal line than
		/// it has rows.
		/// </summary>
		private SortedDictionary<long, int> _singleHorizontalLineFormats = new SortedDictionary<long, int>();

		/// <summary>
		/// Overrides for single vertical line segments. The column may equal the column count,
		/// because a table has one more vertical line than it has columns.
		/// </summary>
		private SortedDictionary<long, int> _singleVerticalLineFormats = new SortedDictionary<long, int>();

		/// <summary>
		/// One entry per vertical line, sized columns + 1 by the first constructor.
		/// </summary>
		private int[] _verticalLineFormats;

		/// <summary>
		/// One entry per horizontal line, sized rows + 1 by the first constructor.
		/// </summary>
		private int[] _horizontalLineFormats;

		private int _horizontalTableLineFormat;

		private int _verticalTableLineFormat;

		private SortedDictionary<long, bool> _selectedCells = new SortedDictionary<long, bool>();

		/// <summary>
		/// The constructors shown set this to long.MinValue. No key built as (row &lt;&lt; 32) +
		/// column from non-negative indexes can reach that value.
		/// </summary>
		private long _activeCell;

		private bool _isMainElement = false;

		/// <summary>
		/// Start value for the cell padding. The XML constructor also uses it as the fallback for a
		/// missing cellPadding attribute.
		/// </summary>
		private const float PADDING_STARTVALUE = 100.0f;

		private float _cellPadding = PADDING_STARTVALUE;

		private float _space = 200.0f;

		/// <summary>
		/// Relative column widths. Their length fixes the column count that every content row must
		/// match.
		/// </summary>
		private float[] _columnWidths;

		/// <summary>
		/// One string array per row. The first constructor replaces null cells with empty strings.
		/// </summary>
		private List<string[]> _textMatrix;

		private List<int> _objectKeys;

		private List<float> _currentRowHeights;

		private int[] _layerColumnIDs;

		/// <summary>
		/// Static after the first constructor, TableOfContents after the TOC constructor, and read
		/// from the sourceMode attribute when loaded from XML.
		/// </summary>
		private TableDataSourceMode _dataSourceMode;

		private string _formulaString;

		private bool _showTitles;

		private bool _isTitleRepeating = true;

		private Layer _layer;

		private int _mapKey;

		private int _mapLayerKey;

		private MapLayer _mapLayer;

		private bool _tableDirty;

		private bool _isTransposed = false;

		internal bool _updateSelection;

		private bool _supportsMultiLineText = false;

		private bool _autoWrap = false;

		private Transaction _transaction;

		private string _statisticSumString;

		private string _statisticAverageString;

		private string _statisticMaximumString;

		private string _statisticMinimumString;

		private int _lastRefCount;

		/// <summary>
		/// Set only for table-of-contents tables; otherwise it stays null.
		/// </summary>
		private TOCFormat _tocFormat= null;
		/// <summary>
		/// Starts as an empty array rather than null, so it can be enumerated without a null check.
		/// </summary>
		private EntryInfo[] _tocEntryInfos = null;

		/// <summary>
		/// Creates a new instance of the class.
		/// </summary>
		/// <param name="owner"></param>
		/// <param name="page"></param>
		/// <param name="rect"></param>
		/// <param name="key"></param>
		/// <param name="isMainElement"></param>
		/// <param name="unsortedIndex"></param>
		public TableElement(ProjectMember owner, Page page, RECTANGLE rect, int key, string[][] content, float[] colwidths, string[] statisticStrings, CellFormat cellFormat,
			PenDescription horizontalLinePen, PenDescription verticalLinePen, int unsortedIndex, bool isMainElement, bool repeatTitle, bool supportMultiLineText, bool autoWrap, bool isTransposed)
			: base(owner, page, null, LayoutElementType.Table, rect, key, unsortedIndex) 
		{
			// check lengths of input arrays:
			if(content == null || content.Length == 0)
			{
				// The content must hold at least one row. No parameter name is passed with this
				// exception.
				throw new ArgumentOutOfRangeException();
			}
			// Every row must have exactly as many cells as there are column widths. A null row or
			// a null colwidths array fails here with a NullReferenceException instead.
			for(int i = 0; i < content.Length; i++)
			{
				if(content[i].Length != colwidths.Length)
				{
					throw new ArgumentOutOfRangeException();
				}
			}
			// Exactly four statistic strings are required, in the order average, sum, maximum,
			// minimum. This differs from the order in which the fields are declared.
			if(statisticStrings == null || statisticStrings.Length != 4)
			{
				throw new ArgumentOutOfRangeException();
			}
			// A null entry becomes an empty string, so later code never sees null statistic texts.
			if(statisticStrings[0] != null)
			{
				_statisticAverageString = statisticStrings[0];
			}
			else
			{
				_statisticAverageString = String.Empty;
			}
			if(statisticStrings[1] != null)
			{
				_statisticSumString = statisticStrings[1];
			}
			else
			{
				_statisticSumString = String.Empty;
			}
			if(statisticStrings[2] != null)
			{
				_statisticMaximumString = statisticStrings[2];
			}
			else
			{
				_statisticMaximumString = String.Empty;
			}
			if(statisticStrings[3] != null)
			{
				_statisticMinimumString = statisticStrings[3];
			}
			else
			{
				_statisticMinimumString = String.Empty;
			}

			_activeCell = long.MinValue;

			// On a jagged array GetLength(0) equals Length, so this allocates one entry per
			// content row.
			this._rowCellFormats = new int[content.GetLength(0)];
			for(int i = 0; i < this._rowCellFormats.Length; i++)
			{
				this._rowCellFormats[i] = -1;
			}
			this._columnCellFormats = new int[colwidths.Length];
			for(int i = 0; i < this._columnCellFormats.Length; i++)
			{
				this._columnCellFormats[i] = -1;
			}
			// Index 0 refers to cellFormat, which is the first entry added to the list the field
			// initializer created empty.
			this._tableCellFormat = 0;
			this._cellFormatTypes.Add(cellFormat);

			// Tables have one more horizontal line than rows: three rows need four lines (top, two
			// between, bottom).
			this._horizontalLineFormats = new int[content.GetLength(0) + 1];
			ClearHorizontalLineFormats_Impl();
			this._verticalLineFormats = new int[colwidths.Length + 1];
			ClearVerticalLineFormats_Impl();
			this._horizontalTableLineFormat = this.GetLineFormatNumber_Impl(horizontalLinePen);
			this._verticalTableLineFormat = this.GetLineFormatNumber_Impl(verticalLinePen);

			// Arrays are cloned so that later changes to the caller's arrays do not alter the
			// table. The clone is shallow, which is enough for floats and strings.
			this._columnWidths = (float[])colwidths.Clone();
			this._textMatrix = new List<string[]>();
			for(int i = 0; i < content.Length; i++)
			{
				// Each row is cloned separately before nulls are replaced, so the caller's row
				// arrays stay untouched.
				string[] temp = (string[])content[i].Clone();
				for(int j = 0; j < temp.Length; j++)
				{
					if(temp[j] == null) temp[j] = String.Empty;
				}
				this._textMatrix.Add(temp);
			}
			// The TOC constructor overrides this default after chaining here.
			this._dataSourceMode = TableDataSourceMode.Static;
			this._showTitles = true;
			this._isTitleRepeating = repeatTitle;
			this._isTransposed = isTransposed;
			this._supportsMultiLineText = supportMultiLineText;
			this._autoWrap = autoWrap;
			// -1 for both map keys; the XML constructor uses the same -1 default.
			this._mapKey = -1;
			this._mapLayerKey = -1;
			this._isMainElement = isMainElement;

			this._tocFormat = null;
			this._tocEntryInfos = new EntryInfo[0];

		}

		/// <summary>
		/// Creates a new instance of the class. The table contains no content.
		/// </summary>
		/// <param name="owner"></param>
		/// <param name="page"></param>
		/// <param name="rect"></param>
		/// <param name="key"></param>
		/// <param name="unsortedIndex"></param>
		public TableElement(ProjectMember owner, Page page, 
			RECTANGLE rect, int key, string[] statisticStrings, CellFormat cellFormat, TOCFormat tocFormat, int unsortedIndex, bool supportMultiLineText)
			: this(owner, page, rect, key, new string[][]{new string[] { String.Empty, String.Empty }}, 
			tocFormat.ColumnWidths, statisticStrings, cellFormat,
			tocFormat.LineFormats[0], tocFormat.LineFormats[1], unsortedIndex, true, false, supportMultiLineText, true, false)
		{
			// The chained call has already built one row of two empty cells, with widths from
			// tocFormat.ColumnWidths and with LineFormats[0] as the horizontal pen and
			// LineFormats[1] as the vertical pen. ColumnWidths must therefore have two entries, or
			// the chained constructor throws ArgumentOutOfRangeException. A null tocFormat fails
			// before this body runs.
			this._dataSourceMode = TableDataSourceMode.TableOfContents;
			this._type = LayoutElementType.TOC;
			this._tocFormat = tocFormat;
			this._tocEntryInfos = new EntryInfo[0];
			// Of the constructors shown, only this one registers events.
			RegisterEvents();
		}

		#region constructor TableElement(XmlElement element, ProjectMember owner, Page page, Dictionary<int, int> keyRewriteTable)
		/// <summary>
		/// Creates a new instance of the class. Takes attribute sets from an XML element.
		/// </summary>
		/// <param name="owner"></param>
		/// <param name="page"></param>
		/// <param name="element"></param>
		public TableElement(XmlElement element, ProjectMember owner, Page page, Dictionary<int, int> keyRewriteTable)
			: base(element, owner, page, null, LayoutElementType.Table)
		{
			// The collections are created empty again so that only the XML children fill them.
			this._singleCellFormats = new SortedDictionary<long, int>();
			this._cellFormatTypes = new List<CellFormat>();
			this._lineFormatTypes = new List<PenDescription>();
			this._singleHorizontalLineFormats = new SortedDictionary<long, int>();
			this._singleVerticalLineFormats = new SortedDictionary<long, int>();
			this._selectedCells = new SortedDictionary<long, bool>();
			this._activeCell = long.MinValue;

			// XmlElement.GetAttribute returns an empty string for a missing attribute, so these
			// fields are never null.
			this._statisticAverageString = element.GetAttribute("statAve");
			this._statisticSumString = element.GetAttribute("statSum");
			this._statisticMaximumString = element.GetAttribute("statMax");
			this._statisticMinimumString = element.GetAttribute("statMin");

			// A missing or unparsable sourceMode falls back to Static. TableOfContents also
			// switches the element type to TOC.
			this._dataSourceMode = XmlTools.ParseEnumAttribute<TableDataSourceMode>(element, "sourceMode", TableDataSourceMode.Static);
			if(this._dataSourceMode == TableDataSourceMode.TableOfContents)
			{
				this._type = LayoutElementType.TOC;
			}
			// Without the attribute, titles are off here, whereas the first constructor turns them
			// on.
			this._showTitles = XmlTools.ParseBooleanAttribute(element, "showTitles", false);
			this._showObjects = XmlTools.ParseBooleanAttribute(element, "showObjects", true);
			string layerKey = element.GetAttribute("layerKey");
			// The layer key is read as a number. If keyRewriteTable maps that number, a new layer
			// resource key is built from the mapped value before the project's layers are looked
			// up. For example, a stored 5 with a mapping 5→12 looks up the layer under 12.
			if(!String.IsNullOrEmpty(layerKey))
			{
				int layerKeyInt = Tools.GetIntKey(layerKey);
				if(keyRewriteTable != null && keyRewriteTable.ContainsKey(layerKeyInt))
				{
					layerKey = Tools.CreateResourceKey(ProjectResourceType.Layer, keyRewriteTable[layerKeyInt]);
				}
				this._layer = (Layer)this._owner.Project.Layers[layerKey];
			}
			this._formulaString = element.GetAttribute("formula");
			this._mapKey = XmlTools.ParseIntAttribute(element, "map", -1);
			this._mapLayerKey = XmlTools.ParseIntAttribute(element, "mapLayer", -1);
			this._supportsMultiLineText = XmlTools.ParseBooleanAttribute(element, "supportMultiLineText", false);
			this._autoWrap = XmlTools.ParseBooleanAttribute(element, "autoWrap", false);

			this._isMainElement = XmlTools.ParseBooleanAttribute(element, "isMainElement", false);

			this._isTitleRepeating = XmlTools.ParseBooleanAttribute(element, "isRepeating", true);

			this._isTransposed = XmlTools.ParseBooleanAttribute(element, "isTransposed", false);

			this._horizontalTableLineFormat = XmlTools.ParseIntAttribute(element, "horizontalTableLineFormat", 0);
			this._verticalTableLineFormat = XmlTools.ParseIntAttribute(element, "verticalTableLineFormat", 0);
			this._tableCellFormat = XmlTools.ParseIntAttribute(element, "tableCellFormat", 0);
			this._cellPadding = XmlTools.ParseFloatAttribute(element, "cellPadding", TableElement.PADDING_STARTVALUE);

			// These counts bound the single-cell and single-line entries and determine how the
			// cellText list is cut into rows.
			int numberOfRows = XmlTools.ParseIntAttribute(element, "numberOfRows", 0);
			int numberOfColumns = XmlTools.ParseIntAttribute(element, "numberOfColumns", 0);

			bool numerateToc = XmlTools.ParseBooleanAttribute(element, "numerateToc", false);

			// helper variables
			List<int> rowCellFormats = new List<int>();
			List<int> columnCellFormats = new List<int>();
			List<int> horizontalLineFormats = new List<int>();
			List<int> verticalLineFormats = new List<int>();
			List<float> colWidth = new List<float>();
			List<string> temp = new List<string>();
			List<int> layerColumnIDs = new List<int>();
			List<int> objectKeys = new List<int>();
			List<float> currentRowHeights = new List<float>();
			List<SortColumn> sortColumns = new List<SortColumn>();

			List<CellFormat> tableCellFormats = new List<CellFormat>();
			List<CellFormat> tableHeaderFormats = new List<CellFormat>();
			List<PenDescription> tableLineFormats = new List<PenDescription>();

			List<EntryInfo> entryInfos = new List<EntryInfo>();
			List<float> tempFloats = new List<float>();
			BrushDescription bgbrush = BrushDescription.CreateDefault();


			// Child elements are handled in document order. Every list-building case therefore
			// produces arrays whose indexes follow element order, and cellFormatType and
			// lineFormatType entries get their format numbers from that order.
			foreach(XmlElement childNode in element.ChildNodes)
			{
				switch(childNode.Name)
				{
					case "rowCellFormat":
						rowCellFormats.Add(XmlTools.ParseIntAttribute(childNode, "formatNumber",-1));
						break;
					case "columnCellFormat":
						columnCellFormats.Add(XmlTools.ParseIntAttribute(childNode, "formatNumber",-1));
						break;
					case "singleCellFormat":
						int row = XmlTools.ParseIntAttribute(childNode, "row",-1);
						int col = XmlTools.ParseIntAttribute(childNode, "column",-1);
						int format = XmlTools.ParseIntAttribute(childNode, "formatNumber",-1);
						if(format > -1 && row > -1 && col > -1
							&& row < numberOfRows && col < numberOfColumns)
						{
							// Entries outside the row and column counts, or with any value of -1,
							// are dropped silently. A second entry for the same cell makes
							// SortedDictionary.Add throw ArgumentException.
							long key = ((long)row << 32) + col;
							this._singleCellFormats.Add(key, format);
						}
						break;
					case "cellFormatType":
						ContentAlignment al = XmlTools.ParseEnumAttribute<ContentAlignment>(childNode, "alignment", ContentAlignment.MiddleCenter);
						FontDescription font = FontDescription.CreateDefault();
						BrushDescription brush = BrushDescription.CreateDefault();
						foreach(XmlElement xmlelement in childNode.ChildNodes)
						{
							switch(xmlelement.Name)
							{
								case "font":
									font = XmlTools.ParseFontElement(xmlelement);
									break;
								case "brush":
									brush = XmlTools.ParseBrushElement(xmlelement);
									break;
							}
						}
						// Without font or brush children, the defaults created above are used.
						this._cellFormatTypes.Add(new CellFormat(font, brush, al));
						break;
					case "lineFormatType":
						this._lineFormatTypes.Add(XmlTools.ParsePenElement(childNode));
						break;
					// TOC level formats go into local lists and are used only when the mode is
					// TableOfContents.
					case "tocContentLevelFormat":
						ContentAlignment tocca = XmlTools.ParseEnumAttribute<ContentAlignment>(childNode, "alignment", ContentAlignment.MiddleCenter);
						FontDescription tocfd = FontDescription.CreateDefault();
						BrushDescription tocbd = BrushDescription.CreateDefault();
						foreach(XmlElement xmlelement in childNode.ChildNodes)
						{
							switch(xmlelement.Name)
							{
								case "font":
									tocfd = XmlTools.ParseFontElement(xmlelement);
									break;
								case "brush":
									tocbd = XmlTools.ParseBrushElement(xmlelement);
									break;
							}
						}
						tableCellFormats.Add(new CellFormat(tocfd, tocbd, tocca));
						break;
					case "tocPageLevelFormat":
						ContentAlignment toccaph = XmlTools.ParseEnumAttribute<ContentAlignment>(childNode, "alignment", ContentAlignment.MiddleCenter);
						FontDescription tocph = FontDescription.CreateDefault();
						BrushDescription tocbph = BrushDescription.CreateDefault();
						foreach(XmlElement xmlelement in childNode.ChildNodes)
						{
							switch(xmlelement.Name)
							{
								case "font":
									tocph = XmlTools.ParseFontElement(xmlelement);
									break;
								case "brush":
									tocbph = XmlTools.ParseBrushElement(xmlelement);
									break;
							}
						}
						tableHeaderFormats.Add(new CellFormat(tocph, tocbph, toccaph));
						break;
					case "tocLineFormat":
						tableLineFormats.Add(XmlTools.ParsePenElement(childNode));
						break;
					case "tocEntry":
						// A missing lineNumber defaults to 1, while the key and level default to
						// -1.
						entryInfos.Add(new EntryInfo(XmlTools.ParseIntAttribute(childNode, "entryKey", -1), XmlTools.ParseIntAttribute(childNode, "entryLevel", -1), XmlTools.ParseIntAttribute(childNode, "lineNumber", 1)));
						break;
					case "tocBackground":
						bgbrush = XmlTools.ParseBrushElement(childNode);
						break;
					case "tocColumnWidth":
						tempFloats.Add(XmlTools.ParseFloatAttribute(childNode, "width", 1.0f));
						break;
					case "singleHorizontalLineFormat":
						int srow = XmlTools.ParseIntAttribute(childNode, "row",-1);
						int scol = XmlTools.ParseIntAttribute(childNode, "column",-1);
						int hlf = XmlTools.ParseIntAttribute(childNode, "formatNumber",-1);
						// srow may equal numberOfRows, because it addresses the line below the
						// last row.
						if(hlf > -1 && srow > -1 && scol > -1
							&& srow <= numberOfRows && scol < numberOfColumns)
						{
							long hkey = ((long)srow << 32) + scol;
							this._singleHorizontalLineFormats.Add(hkey, hlf);
						}
						break;
					case "singleVerticalLineFormat":
						int rrow = XmlTools.ParseIntAttribute(childNode, "row",-1);
						int rcol = XmlTools.ParseIntAttribute(childNode, "column",-1);
						int vlf = XmlTools.ParseIntAttribute(childNode, "formatNumber",-1);
						// rcol may equal numberOfColumns, because it addresses the line right of
						// the last column.
						if(vlf > -1 && rrow > -1 && rcol > -1
							&& rrow < numberOfRows && rcol <= numberOfColumns)
						{
							long vkey = ((long)rrow << 32) + rcol;
							this._singleVerticalLineFormats.Add(vkey, vlf);
						}
						break;
					case "horizontalLineFormat":
						// Line formats default to 0, while row and column cell formats above
						// default to -1.
						horizontalLineFormats.Add(XmlTools.ParseIntAttribute(childNode, "formatNumber", 0));
						break;
					case "verticalLineFormat":
						verticalLineFormats.Add(XmlTools.ParseIntAttribute(childNode, "formatNumber", 0));
						break;
					case "columnWidth":
						colWidth.Add(XmlTools.ParseFloatAttribute(childNode, "relativeWidth", 1.0f));
						break;
					case "cellText":
						temp.Add(childNode.GetAttribute("text"));
						break;
					case "column":
						layerColumnIDs.Add(XmlTools.ParseIntAttribute(childNode, "columnID", -1));
						break;
					case "object":
						objectKeys.Add(XmlTools.ParseIntAttribute(childNode, "key", -1));
						break;
					case "rowHeight":
						currentRowHeights.Add(XmlTools.ParseFloatAttribute(childNode, "height", 0.0f));
						break;
					case "hiddenObject":
						if(this._hiddenObjectKeys == null) this._hiddenObjectKeys = new List<int>();
						this._hiddenObjectKeys.Add(XmlTools.ParseIntAttribute(childNode, "key", -1));
						break;
					case "sortColumn":
						sortColumns.Add(new SortColumn(XmlTools.ParseIntAttribute(childNode, "columnID", -1),
							XmlTools.ParseEnumAttribute<ColumnSortOrder>(childNode, "sortOrder", ColumnSortOrder.Ascending)));
						break;
				}
			}
			// With no sortColumn elements, _sortColumns is null rather than an empty array.
			this._sortColumns = sortColumns.Count > 0 ? sortColumns.ToArray() : null;
			this._rowCellFormats = rowCellFormats.ToArray();
			this._columnCellFormats = columnCellFormats.ToArray();
			this._horizontalLineFormats = horizontalLineFormats.ToArray();
			this._verticalLineFormats = verticalLineFormats.ToArray();
			// The column widths come from the columnWidth elements and are not checked against
			// numberOfColumns.
			this._columnWidths = colWidth.ToArray();
			this._textMatrix = new List<string[]>();
			this._layerColumnIDs = layerColumnIDs.ToArray();
			this._objectKeys = objectKeys;
			this._currentRowHeights = currentRowHeights;
			this._tocEntryInfos = entryInfos.ToArray();

			if(this._dataSourceMode == TableDataSourceMode.TableOfContents)
			{
				// For other modes _tocFormat keeps its null initial value.
				this._tocFormat = new TOCFormat(tableCellFormats.ToArray(), tableHeaderFormats.ToArray(), tableLineFormats.ToArray(), numerateToc, bgbrush, tempFloats.ToArray());
			}
			// Offset walks through the cellText strings row by row.
			int offset = 0;
			if(this._dataSourceMode == TableDataSourceMode.Static || this._dataSourceMode == TableDataSourceMode.TableOfContents)
			{
				if(this._textMatrix != null)
				{
					// Cell texts are consumed in row-major order. With 2 rows and 3 columns,
					// temp[0..2] fill row 0 and temp[3..5] fill row 1. Fewer cellText elements
					// than rows × columns makes the List indexer throw
					// ArgumentOutOfRangeException. Other modes leave the matrix empty.
					for(int row = 0; row < numberOfRows; row++)
					{
						string[] rowText = new string[numberOfColumns];
						for(int col = 0; col < numberOfColumns; col++)
						{
							rowText[col] = temp[offset];
							offset++;
						}
						this._textMatrix.Add(rowText);
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// Forwards to the shared overload with the given mode and layer, no map layer or formula,
		/// and -1 in the same position for every data-bound constructor.
		/// </summary>
		public TableElement(ProjectMember owner, Page page, int key, RECTANGLE rect, float[] colwidths, bool showTitles,
			CellFormat cellFormat, PenDescription horizontalLinePen, PenDescription verticalLinePen, Interfaces.ILayer layer, TableDataSourceMode dataSourceMode, 
			int[] columnIDs, int[] statisticKeys, string[] statisticStrings, bool repeatTitle, bool supportMultiLineText, bool autoWrap)
			: this(owner, page, key, rect, dataSourceMode, layer, null, statisticKeys, columnIDs, colwidths, null, cellFormat,
			horizontalLinePen, verticalLinePen, -1, statisticStrings, showTitles, repeatTitle, supportMultiLineText, true, false, null, autoWrap)
		{
		}

		/// <summary>
		/// Uses Map mode and passes mapLayer.Layer as the layer, so mapLayer must not be null.
		/// </summary>
		public TableElement(ProjectMember owner, Page page, int key, RECTANGLE rect, int[] columnIDs, float[] colwidths,
			CellFormat cellFormat, PenDescription horizontalLinePen, PenDescription verticalLinePen, Interfaces.IMapLayer mapLayer, 
			int[] statisticKeys, string[] statisticStrings, bool showTitles, bool repeatTitle, bool supportMultiLineText, bool autoWrap)
			: this(owner, page, key, rect, TableDataSourceMode.Map, mapLayer.Layer, mapLayer, statisticKeys, columnIDs, colwidths,
			null, cellFormat, horizontalLinePen, verticalLinePen, -1, statisticStrings, showTitles, repeatTitle, supportMultiLineText, true, false, null, autoWrap)
		{
		}

		/// <summary>
		/// Uses Formula mode and passes the formula string through.
		/// </summary>
		public TableElement(ProjectMember owner, Page page, int key, RECTANGLE rect, 
			Interfaces.ILayer layer, int[] columnIDs, float[] colwidths, string formula,
			CellFormat cellFormat, PenDescription horizontalLinePen, PenDescription verticalLinePen,
			int[] statisticKeys, string[] statisticStrings, bool showTitles, bool repeatTitle, bool supportMultiLineText, bool autoWrap)
			: this(owner, page, key, rect, TableDataSourceMode.Formula, layer, null, statisticKeys, columnIDs, colwidths,
			formula, cellFormat, horizontalLinePen, verticalLinePen, -1, statisticStrings, showTitles, repeatTitle, supportMultiLineText, true, false, null, autoWrap)
		{
		}

		/// <summary>
		/// Uses DataItem mode. The object keys go in the position where the other data-bound
		/// constructors pass statistic keys.
		/// </summary>
		public TableElement(ProjectMember owner, Page page, int key, RECTANGLE rect, 
			Interfaces.ILayer layer, int[] objectKeys, int[] columnIDs, float[] colwidths,
			CellFormat cellFormat, PenDescription horizontalLinePen, PenDescription verticalLinePen,
			string[] statisticStrings, bool showTitles, bool repeatTitle, bool supportMultiLineText, bool autoWrap)
			: this(owner, page, key, rect, TableDataSourceMode.DataItem, layer, null, objectKeys, columnIDs, colwidths,
			null, cellFormat, horizontalLinePen, verticalLinePen, -1, statisticStrings, showTitles, repeatTitle, supportMultiLineText, true, false, null, autoWrap)
		{
		}
		#region IPagedSectionElement members
		/// <summary>
		/// If the section records this element as a main key, the result is this page followed by
		/// one page per part key. The parts are taken from the pages directly after this one in
		/// section order. For example, with two part keys and this page at index 4, pages 4, 5 and
		/// 6 are returned. An element that is not split returns only its own page.
		/// </summary>
		public IPage[] GetPages()
		{
			if(_disposed)
			{
				throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);
			}
			// The lookup runs inside an owner transaction with a read lock. A failure rolls back
			// and rethrows.
			Transaction trans = _owner.StartAndGetTransaction();
			try
			{
				this._owner.ReadLock(trans);
				if(this._page.Section.ContainsMainKey(_key))
				{
					int numberOfPages = this._page.Section.GetPartKeys_Impl(_key).Length;
					IList<IPage> pages = this._page.Section.GetPages();
					int index = 0;
					foreach(IPage p in pages)
					{
						// Finds this page's position in the section. If the page is absent, the
						// index ends at Count and the indexing below throws.
						if(p.Key == this._page.Key)
							break;
						else
							index++;
					}
					// One slot for the page holding this element plus one for each part.
					IPage[] result = new IPage[numberOfPages + 1];
					for(int i = 0;i <=numberOfPages; i++)
					{
						result[i] = pages[index+i];
					}
					return result;
				}
				else
				{
					return new IPage[] {this._page};
				}
			}
			catch
			{
				this._owner.RollbackTransaction();
				throw;
			}
			finally
			{
				this._owner.CommitTransaction();
			}
		}

		/// <summary>
		/// Uses the same consecutive-page walk as GetPages, but collects page keys instead of
		/// pages.
		/// </summary>
		public int[] GetPageKeys()
		{
			if(_disposed)
			{
				throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);
			}
			Transaction trans = _owner.StartAndGetTransaction();
			try
			{
				this._owner.ReadLock(trans);
				if(this._page.Section.ContainsMainKey(_key))
				{
					int numberOfPages = this._page.Section.GetPartKeys_Impl(_key).Length;
					IList<IPage> pages = this._page.Section.GetPages();
					int index = 0;
					foreach(IPage p in pages)
					{
						if(p.Key == this._page.Key)
							break;
						else
							index++;
					}
					int[] result = new int[numberOfPages + 1];
					for(int i = 0;i <=numberOfPages; i++)
					{
						// pages[index] is this element's page, and each following entry covers one
						// part.
						result[i] = pages[index+i].Key;
					}
					return result;
				}
				else
				{
					return new int[] {this._page.Key};
				}
			}
			catch
			{
				this._owner.RollbackTransaction();
				throw;
			}
			finally
			{
				this._owner.CommitTransaction();
			}
		}

		/// <summary>
		/// The first rectangle is a copy of this element's own rectangle. Each part's rectangle is
		/// read from the element with the matching part key on the following pages. The part
		/// element must be a TableElement, or the cast throws.
		/// </summary>
		public RECTANGLE[] GetRectangles()
		{
			if(_disposed)
			{
				throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);
			}
			Transaction trans = _owner.StartAndGetTransaction();
			try
			{
				this._owner.ReadLock(trans);
				if(this._page.Section.ContainsMainKey(_key))
				{
					int numberOfPages = this._page.Section.GetPartKeys_Impl(_key).Length;
					IList<IPage> pages = this._page.Section.GetPages();
					int index = 0;
					foreach(IPage p in pages)
					{
						if(p.Key == this._page.Key)
							break;
						else
							index++;
					}
					RECTANGLE[] result = new RECTANGLE[numberOfPages + 1];
					result[0] = new RECTANGLE(_rect);
					// Moves past this element's own page, so that part i is looked up on the i-th
					// following page.
					index++;
					int[] keys = this._page.Section.GetPartKeys_Impl(_key);
					for(int i = 0; i < keys.Length; i++)
					{
						TableElement te = (TableElement)((Page)pages[index+i]).FindElement(keys[i]);
						result[i + 1] = new RECTANGLE(te._rect);
					}
					return result;
				}
				else
				{
					// A non-split element returns only its own rectangle, read through the
					// Rectangle property.
					RECTANGLE rect = this.Rectangle;
					return new RECTANGLE[]{rect};
				}
			}
			catch
			{
				this._owner.RollbackTransaction();
				throw;
			}
			finally
			{
				this._owner.CommitTransaction();
			}
		}
		#endregion
	}
}
