using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Api
{   
    /// <summary>
    /// A wrapper for MapLayout's TableElement class
    /// </summary>
    public class TableElement : LayoutElement, IMapConnectedElement
	{
		#region Constructors

		internal TableElement(ITableElement ite, ProjectResource resource) : base(ite, resource)
		{
			InitType(RgLayoutElementType.Table);
			InitContent();

		}

		#endregion

		#region Internal properties, attributes, etc.
        /// <summary>
        /// This is the statistic set used by the bool overloads of the Set...Mode methods: sum,
        /// average, minimum and maximum.
        /// </summary>
        private int[] _StatisticKeys = new int[] { (int)StatisticKey.Sum, (int)StatisticKey.Average, (int)StatisticKey.Minimum, (int)StatisticKey.Maximum };

        protected override void BackendElementChanged(
            System.Object sender, int changes, bool causedByYou, object[] data)
        {
            // The changes value is a bit mask, so several change kinds can arrive in one call and
            // each is tested on its own.
            LayoutElementChangeTypes changeTypes = (LayoutElementChangeTypes)changes;
            base.BackendElementChanged(sender, changes, causedByYou, data);
            if ((changeTypes & LayoutElementChangeTypes.Properties_Layer) != 0)
            {
                // Object-layer elements report their layer as the resource and other elements
                // report their layout. UpdateLayerRefs runs after the event so the cached layer
                // follows the backend's new source layer.
                Application.Raise_LayoutElementLayerSettingsChanged(_IsObjectLayerElement ? (ProjectResource)this.Layer : (ProjectResource)this.Layout, Key);
                UpdateLayerRefs();
            }

            if ((changeTypes & LayoutElementChangeTypes.Properties_Content) != 0)
            {
                Application.Raise_LayoutElementContentSettingsChanged(_IsObjectLayerElement ? (ProjectResource)this.Layer : (ProjectResource)this.Layout, Key);
            }
        }

        /// <summary>
        /// The Map that holds the reference used for building the table.
        /// </summary>
        /// <value><see cref="Map"/> object, or <b>null</b> if element is no more part in a <see cref="Layout"/> object.</value>
        public Map Map
        {
            get
            {
                // The map is found through the source map layer. It is null whenever
                // GetSourceMapLayer finds none.
                MapLayer sourceMapLayer = this.GetSourceMapLayer();
                return (sourceMapLayer != null) ? sourceMapLayer.Map : null;
            }
        }

        private Layer _tableLayer = null;

        private void UpdateLayerRefs()
        {
            // References are adjusted only when the backend's source layer differs from the cached
            // one. This covers gaining a layer, losing one, or switching to a different one, so
            // repeated calls with an unchanged layer are no-ops.
            if (((_tableLayer == null) && (((ITableElement)BackendElement).SourceLayer != null)) || ((_tableLayer != null) && (_tableLayer.InternalLayer != ((ITableElement)BackendElement).SourceLayer)))
            {
                Layer oldLayer = _tableLayer;

                if (((ITableElement)BackendElement).SourceLayer != null)
                {
                    _tableLayer = this.Project.Layers[((ITableElement)BackendElement).SourceLayer.Key];
                    // One local reference is held per open instance of the layout, so the count
                    // added here must match the count removed from the old layer below.
                    for (int i = 0; i < Layout.LocalOpenInstances; i++)
                        _tableLayer.AddLocalRef();
                }
                else
                    _tableLayer = null;

                // The new layer is referenced before the old one is released. The old layer's
                // references are removed even when there is no new layer.
                if (oldLayer != null)
                    for (int i = 0; i < Layout.LocalOpenInstances; i++)
                        oldLayer.RemoveLocalRef();
            }
        }

        /// <summary>
        /// When the size of the layout has changed, we want the size of the text box to stay
        /// relative to the previous setting. This is for this purpose.
        /// </summary>
        /// <param name="oldSize"></param>
        internal void ReArrange_LayoutSizeChanged(Size oldSize)
        {

            Size newSize = this.Page.Section.Size; // new layout size of page
            int headerMargin = this.Page.Section.HeaderMargin;
            int footerMargin = this.Page.Section.FooterMargin;

            // oldSize must be non-zero in both dimensions. Each edge is scaled independently. For
            // example, a width going from 2000 to 3000 gives scaleX = 1.5, so left = 400 becomes
            // 600 and right = 1000 becomes 1500. The results are truncated to int.
            double scaleX = (double)(newSize.Width / (double)oldSize.Width);
            double scaleY = (double)(newSize.Height / (double)oldSize.Height);

            int top = (int)((double)(this.Rectangle.Top * scaleY));
            int bottom = (int)((double)(this.Rectangle.Bottom * scaleY));

            int right = (int)((double)(this.Rectangle.Right * scaleX));
            int left = (int)((double)(this.Rectangle.Left * scaleX));

            RECTANGLE r = new RECTANGLE(left, top, right, bottom);
            
            // If the scaled top falls at or below the footer margin, the rectangle is moved by the
            // margin plus a tenth of the page height. For example, a height of 2970 and a footer
            // margin of 100 give a shift of 100 + 297 = 397.
            if (r.Top <= footerMargin) r.Shift(0, footerMargin + (int)(newSize.Height * 0.1));
            
            // If the top falls past the header margin, the rectangle is moved back so its top sits
            // exactly at height - headerMargin. The bottom is then kept no lower than the footer
            // margin.
            if (r.Top > newSize.Height - headerMargin)
            {
                r.Shift(0, newSize.Height - headerMargin - r.Top);
                if (r.Bottom < footerMargin)
                {
                    r.Bottom = footerMargin;
                }
            }
            
            ((ITableElement)this.InternalLayoutElement).SetRectangle(r);
        }

        internal void AddLayerRefs()
        {
            if (_tableLayer != null) _tableLayer.AddLocalRef();
        }

        internal void RemoveLayerRefs()
        {
            if (_tableLayer != null) _tableLayer.RemoveLocalRef();
        }
  
		internal void InitContent() 
		{
            // The cached layer is reset and re-looked-up without touching reference counts.
            // Counting is done by AddLayerRefs, RemoveLayerRefs and UpdateLayerRefs.
            _tableLayer = null;

            ITableElement ite = (ITableElement)InternalLayoutElement;

            if (ite.SourceLayer != null)
            {
                Layer sl = Project.Layers[ite.SourceLayer.Key];
                // If the project has no layer under that key, the cache stays null rather than
                // failing.
                if (sl != null)
                {
                    _tableLayer = sl;
                }
            }
		}

		#endregion

        #region Element Properties

        /// <summary>
        /// If <b>true</b>, this element uses linked layer data as row data.
        /// </summary>
        public bool Transposed
        {
            get { return ((ITableElement)this.InternalLayoutElement).Transposed; }
            set { ((ITableElement)this.InternalLayoutElement).Transposed = value; }
        }

        /// <summary>
        /// The border pen.
        /// </summary>
        /// <remarks>The border pen does not determine the color of the element. Use <see cref="FieldsAndColors">Fields and colors</see> 
        /// when setting a new color for the TableElement object.</remarks>
        public override RgPen Pen
        {
            get { return base.Pen; }
            set { base.Pen = value; }
        }

        /// <summary>
        /// The background brush.
        /// </summary>
        public override RgBrush Brush
        {
            get { return base.Brush; }
            set { base.Brush = value; }
        }

        /// <summary>
        /// The default font attributes to be used when adding a header cell.
        /// </summary>
        /// <remarks>If a table is empty (contains no headers and no data), setting the font will have no effect.</remarks>
        public override RgFont Font
        {
            get { return base.Font; }
            set { base.Font = value; }
        }

        /// <summary>
        /// The default alignment when creating a table cell.
        /// </summary>
        public ContentAlignment Alignment
        {
            get { return ((ITableElement)this.InternalLayoutElement).Alignment; }
            set { ((ITableElement)this.InternalLayoutElement).Alignment = value; }
        }

        /// <summary>
        /// Clearance to border.
        /// </summary>
        public float CellPadding
        {
            get { return ((ITableElement)this.InternalLayoutElement).CellPadding; }
            set
            {
                // Padding below 5 is raised to 5, so the stored value is never smaller than 5.
                if (value < 5) value = 5;
                ((ITableElement)this.InternalLayoutElement).CellPadding = value;
            }
        }

        #endregion

        #region Polygon

        /// <summary>
        /// Creates the outline polygon, corresponding to the given rectangle.
        /// </summary>
        /// <param name="rect">The given rectangle.</param>
        /// <returns><see cref="Point"/> array holding the points of the polygon.</returns>
        public Point[] Points(RECTANGLE rect)
        {
            // Object-layer elements have no outline, so they get an empty point array.
            if (!this.IsObjectLayerElement)
            {
                Point[] pts = new Point[5];
                Tools.RectangleToPolygon(rect, pts);
                return pts;
            }
            else
                return new Point[0];
        }

        #endregion

        #region Table Areas
        /// <summary>
        /// Retrieves the currently selected cell areas
        /// </summary>
        /// <remarks>There may be more than one table area selected. Each area is returned as <see cref="SymeLor.GeoMarketing.Shared.TableArea"/>at the same index in the array</remarks>
        /// <returns>SymeLor.GeoMarketing.Shared.TableArea []</returns>
        public TableArea[] GetSelectedTableAreas()
        {
            return ((ITableElement)BackendElement).GetSelectedTableAreas();
        }

        /// <summary>
        /// Retrieves the indices of the columns touched by the selected cell areas, each once, in
        /// the order the areas were selected.
        /// </summary>
        public int[] GetSelectedColumns()
        {
            List<int> columns = new List<int>();
            foreach (TableArea area in GetSelectedTableAreas())
            {
                for (int column = Math.Min(area.ColumnIndex1, area.ColumnIndex2); column <= Math.Max(area.ColumnIndex1, area.ColumnIndex2); column++)
                    if (!columns.Contains(column))
                        columns.Add(column);
            }
            return columns.ToArray();
        }

        /// <summary>
        /// Gets the next table cell from the passed coordinates.
        /// </summary>
        /// <remarks>The passed page, row and column indices are modified to reflect the found values.
        /// The passed coodinates are set to the rectangle of the found cell.</remarks>
        /// <param name="page">The page.</param>
        /// <param name="row">The row.</param>
        /// <param name="column">The column.</param>
        /// <param name="textRect">The Rectangle of the content.</param>
        /// <returns>
        /// <list type="bullet">
        ///		<item><term><b>false</b></term> <description>No cell found in the given range.</description></item>
        ///		<item><term><b>true</b></term> <description>Cell found.</description></item>
        ///	</list>
        /// </returns>
        public bool GetNextCell(ref Page page, ref int row, ref int column, out RECTANGLE textRect)
        {
            bool result = true;
            IPage p = page.InternalPage;
            ((ITableElement)BackendElement).GetNextCell(ref p, ref row, ref column, out textRect);
            page = this.Layout.SearchPage(p.Key);
            return result;
        }

        /// <summary>
        /// Gets the the previous table cell from the passed coordinates.
        /// </summary>
        /// <remarks>The passed page, row and column indices are modified to reflect the found values.
        /// The passed coordinates are set to the rectangle of the found cell.</remarks>
        /// <param name="page">The page.</param>
        /// <param name="row">The row.</param>
        /// <param name="column">The column.</param>
        /// <param name="textRect">The Rectangle of the content.</param>
        /// <returns>
        /// <list type="bullet">
        ///		<item><term><b>false</b></term> <description>No cell found in the given range.</description></item>
        ///		<item><term><b>true</b></term> <description>Cell found.</description></item>
        ///	</list>
        /// </returns>
        public bool GetPreviousCell(ref Page page, ref int row, ref int column, out RECTANGLE textRect)
        {
            bool result = true;
            IPage p = page.InternalPage;
            ((ITableElement)BackendElement).GetPreviousCell(ref p, ref row, ref column, out textRect);
            page = this.Layout.SearchPage(p.Key);
            return result;
        }

        /// <summary>
        /// Gets the maximum size of a contiguous border area in the selection.
        /// </summary>
        /// <remarks>
        /// In <see cref="BorderSelectionMode"/>, there may be multiple contiguous areas, this method returns the maximum size of any of these areas.        
        /// </remarks>
        /// <returns>A <see cref="Size"/> structure of width and height holding the maximum width and height of child cells.</returns>
        public System.Drawing.Size GetMaxSelectedCellCount()
        {
            TableArea[] areas = GetSelectedTableAreas();
            System.Drawing.Size maxResult = new System.Drawing.Size(0, 0);

            foreach (TableArea area in areas)
            {
                // The span is counted inclusively, so ColumnIndex1 = 2 and ColumnIndex2 = 4 give a
                // width of 3. The largest width and the largest height are tracked separately, so
                // they may come from different areas.
                maxResult.Width = Math.Max(maxResult.Width, Math.Abs(area.ColumnIndex2 - area.ColumnIndex1) + 1);
                maxResult.Height = Math.Max(maxResult.Height, Math.Abs(area.RowIndex2 - area.RowIndex1) + 1);
            }

            // With no selected areas, both maxima stay 0, and a 1 x 1 size is returned instead.
            if ((maxResult.Width == 0) && (maxResult.Height == 0))
            {
                return new System.Drawing.Size(1, 1);
            }
            else
                return maxResult;
        }
   
        /// <summary>
        /// Gets the format of all cells that are included in the passed TableArea.
        /// </summary>
        /// <param name="tableArea"><see cref="TableArea"/> to get format from.</param>
        /// <returns>A RgCellFormat, containing the format of the upper left cell</returns>
        public RgCellFormat GetFormatFromTableArea(TableArea tableArea)
        {
            PenDescription[] borders = null;
            bool[] pensSet;
            CellFormat.UpdateFlags flags;

            CellFormat cl = ((ITableElement)BackendElement).GetTableAreaFormat(tableArea, out borders, out pensSet, out flags);

            RgCellFormat f = new RgCellFormat(cl, borders, pensSet, flags);

            return f;
        }

        /// <summary>
        /// Gets the format of the table cell at the specified row and column. The active cell is the last cell selected.
        /// </summary>
        /// <param name="column">The zero-based column index.</param>
        /// <param name="row">The zero-based row index.</param>
        /// <returns>A <see cref="RgCellFormat"/> object containing the format of the given cell.</returns>
        /// <remarks>This method retrieves the format of a specific table cell. Please note, that if no cell is currently active,
        /// this method will return default values.</remarks>
        public RgCellFormat GetSingeCellFormat(int column, int row)
        {
            PenDescription[] borders = null; RECTANGLE handle, textRect;

            CellFormat cl = ((ITableElement)BackendElement).GetSingleCellFormat(row, column, out borders, out handle, out textRect);

            // The backend returns four borders for a single cell, which go to slots 2 to 5. The
            // first two slots hold the inner row and column pens, which mean nothing for one cell,
            // so they get default pens. All six PensSet flags are true, so applying this format
            // writes every slot.
            PenDescription[] newBorders = new PenDescription[6];
            newBorders[0] = PenDescription.CreateDefault();
            newBorders[1] = PenDescription.CreateDefault();
            // Array.Copy needs borders to hold at least four pens. Fewer would throw here.
            Array.Copy(borders, 0, newBorders, 2, 4);

            RgCellFormat f = new RgCellFormat(cl, newBorders, new bool[] { true, true, true, true, true, true }, CellFormat.UpdateFlags.Font | CellFormat.UpdateFlags.Brush | CellFormat.UpdateFlags.Alignment);

            return f;
        }

        /// <summary>
        /// If <b>true</b>, this TableElement shows statistic columns 
        /// </summary>
        public bool ShowStatistics
        {
            get { return (((ITableElement)InternalLayoutElement).StatisticKeys != null) && (((ITableElement)InternalLayoutElement).StatisticKeys.Length > 0); }
        }

        /// <summary>
        /// A list of keys of statistic columns.
        /// </summary>
        /// <remarks>If empty, this TableElement shows no statistic columns</remarks>
        public int[] StatisticKeys
        {
            get { return ((ITableElement)InternalLayoutElement).StatisticKeys; }
        }

        /// <summary>
        /// Gets the current cell format for the entire table.
        /// </summary>
        /// <returns>A structure containing the fonts and cell formats of the current table.</returns>
        public RgTableFormat GetTableFormat()
        {
            RgTableFormat tf = RgTableFormat.CreateDefault();

            // TableArea takes (column1, column2, row1, row2), so this covers all columns of row 0,
            // the header row.
            RgCellFormat headerFormat = GetFormatFromTableArea(new TableArea(0, ColumnCount - 1, 0, 0));
        
            RgCellFormat cellFormat = RgCellFormat.CreateDefault();

            // The data area is rows 1 to rowCount - 1. A table with only the header row keeps the
            // default data format.
            if (GetRowCount() > 1)            
                cellFormat = GetFormatFromTableArea(new TableArea(0, ColumnCount - 1, 1, GetRowCount() - 1));
            
            
            tf.ColumnHeaderFormat = headerFormat;
            tf.DataCellFormat = cellFormat;
            // The header is reported as visible only when its format differs from the data format.
            // Identical formats read as no header.
            tf.ColumnHeaderVisible = !headerFormat.Equals(cellFormat);
        
            return tf;
        }

        /// <summary>
        /// If <b>true</b>, the header cell will be repeated on new pages.
        /// </summary>
        public bool RepeatsTitle
        {
            get
            {
                return ((ITableElement)BackendElement).RepeatsTitle;
            }
            set
            {
                ((ITableElement)BackendElement).RepeatsTitle = value;
            }
        }

        /// <summary>
        /// If <b>true</b>, the cell content will wrap
        /// </summary>
        public bool AutoWrap
        {
            get
            {
                return ((ITableElement)BackendElement).AutoWrap;
            }
            set
            {
                ((ITableElement)BackendElement).AutoWrap = value;
            }
        }

        /// <summary>
        /// Gets the total row count including the header row.
        /// </summary>
        public int GetRowCount()
        {
            return ((ITableElement)BackendElement).GetRowCount(); 
        }

        /// <summary>
        /// Gets the total number of columns in the table.
        /// </summary>
        public int ColumnCount
        {
            get { return ((ITableElement)BackendElement).ColumnCount; }
        }

        /// <summary>
        /// Gets the relative column widh factors.
        /// </summary>
        /// <remarks>The widths are percentages of the available table width stored in a single or double array, depending on <see cref="RepeatsTitle"/>. </remarks>
        public float[] RelativeColumnWidths
        {
            get
            {
                return ((ITableElement)BackendElement).RelativeColumnWidths;
            }
        }


        /// <summary>
        /// Gets a value indicating if the header row is supposed to be shown.
        /// </summary>
        public bool ShowTitles
        {
            get { return ((ITableElement)BackendElement).ShowTitles; }
        }

        /// <summary>
        /// Gets a value indicating if the object rows are shown; <b>false</b> shows only the statistic rows.
        /// </summary>
        public bool ShowObjects
        {
            get { return ((ITableElement)BackendElement).ShowObjects; }
        }

        /// <summary>
        /// Gets or sets the columns the rows are ordered by, first column first.
        /// </summary>
        /// <remarks><b>null</b> keeps the order of the source layer.</remarks>
        public SortColumn[] SortColumns
        {
            get { return ((ITableElement)BackendElement).SortColumns; }
            set { ((ITableElement)BackendElement).SortColumns = value; }
        }

        /// <summary>
        /// Gets a value indicating whether the table element referenced from the table needs data refresh.
        /// </summary>
        /// <remarks>This property can only return a value for tables that are in objects mode.</remarks>
        public bool IsDirty 
        {
            get { return ((ITableElement)BackendElement).TableDirty; }
        }

        /// <summary>
        /// Forces a redraw of the table.
        /// </summary>
        public void Update()
        {
            ((ITableElement)BackendElement).Update();        
        }

        /// <summary>
        /// Gets the minimal table height to display non-repeating titles and one row of data.
        /// </summary>
        /// <returns>The minimal height in LayoutUnits</returns>
        public int GetMinimalTableHeight()
        {
            return ((ITableElement)BackendElement).GetMinimalTableHeight();
        }
        
        /// <summary>
        /// Determines the selection mode for a point that lies on a border line.
        /// </summary>
        /// <param name="page">The page to test.</param>
        /// <param name="p">The given point.</param>
        /// <param name="borderPoints">The polygon to be highlighted for visual feedback.</param>
        /// <returns><see cref="TableSelectionMode"/> of the matching border.</returns>
        public TableSelectionMode GetSelectionMode(Page page, Point p, out Point[] borderPoints)
        {
            int col;
            RECTANGLE rect;
            ITableElement te = (ITableElement)InternalLayoutElement;
            col = -1;
            // This overload discards the column index and the valid area that the backend reports.
            return te.GetTableSelectionMode(page.InternalPage, p, out borderPoints, out col, out rect);
        }

        /// <summary>
        /// Determines the selection mode for a point that lies on a border line.
        /// </summary>
        /// <remarks>This version extends the basic functionality by also determining the boundaries of the column without 
        /// border in <see cref="BorderSelectionMode"/> if there exist multiple contiguous areas.</remarks>
        /// <param name="page">The page to test.</param>
        /// <param name="p">The given point.</param>
        /// <param name="borderPoints">The polygon to be highlighted for visual feedback.</param>
        /// <param name="colIndex">The 0-based column index that left of the border in BorderSelectionMode</param>
        /// <param name="validSpace">The valid area depending on any contiguous areas in <see cref="BorderSelectionMode"/>.</param> 
        /// <returns><see cref="TableSelectionMode"/> of the matching border.</returns>
        public TableSelectionMode GetSelectionMode(Page page, Point p, out Point[] borderPoints, out int colIndex, out RECTANGLE validSpace)
        {
            ITableElement te = (ITableElement)InternalLayoutElement;
            return te.GetTableSelectionMode(page.InternalPage, p, out borderPoints, out colIndex, out validSpace);
        }

        #endregion
        #region Table Attributes

        /// <summary>
        /// Formats the entire table, including the header.
        /// </summary>
        /// <param name="tf">The new cell format to apply.</param>
        public void ApplyTableFormat(RgTableFormat tf)
        {
            // Every formatting call below opens its own transaction as well, so they run nested
            // inside this one.
            Layout.StartTransaction("TA_FormatTable");
            try
            {
                ApplyTableCellFormat(tf.DataCellFormat);
                // The header is formatted as row 0, except in transposed tables whose data does
                // not come from CurrentHoldsData. There the header runs down column 0.
                if (tf.ColumnHeaderVisible)
                    if (this.DataSourceMode == TableDataSourceMode.CurrentHoldsData || !this.Transposed)
                        ApplyRowCellFormat(tf.ColumnHeaderFormat, 0, 0);
                    else
                        ApplyColumnCellFormat(tf.ColumnHeaderFormat, 0, 0);
            }
            catch
            {
                Layout.RollbackTransaction();
                throw;
            }
            finally
            {
                Layout.CommitTransaction();
            }
        }

        /// <summary>
        /// Formats the cells in the specified TableArea.
        /// </summary>
        /// <param name="cellFormat">The new format to apply.</param>
        /// <param name="area">The TableArea holding the indices of cells to apply new format.</param>
        public void ApplyCellFormat(RgCellFormat cellFormat, TableArea area)
        {
            Layout.StartTransaction("TA_FormatTable");
            try
            {
                ITableElement te = (ITableElement)InternalLayoutElement;
                FontDescription fd = cellFormat.Font.InternalFont;

                // Font sizes come in points on the API side and are stored in layout units by the
                // backend. The conversion is applied to the description taken from
                // cellFormat.Font.
                fd.Size = (float)UnitConverter.PointToLayoutUnits(fd.Size);

                PenDescription[] borders = new PenDescription[6];

                // The array is indexed by BorderLines values, and the PensSet flags below are read
                // by position 0 to 5. The two must keep the same slot order.
                borders[(int)BorderLines.Row] = ChangeToInternalSize(cellFormat.RowBorder.InternalPen);
                borders[(int)BorderLines.Column] = ChangeToInternalSize(cellFormat.ColumnBorder.InternalPen);
                borders[(int)BorderLines.Top] = ChangeToInternalSize(cellFormat.TopBorder.InternalPen);
                borders[(int)BorderLines.Bottom] = ChangeToInternalSize(cellFormat.BottomBorder.InternalPen);
                borders[(int)BorderLines.Left] = ChangeToInternalSize(cellFormat.LeftBorder.InternalPen);
                borders[(int)BorderLines.Right] = ChangeToInternalSize(cellFormat.RightBorder.InternalPen);

                te.FormatArea(
                    area,
                    new CellFormat(fd, cellFormat.Background.InternalBrush, cellFormat.Alignment),
                    cellFormat.FormatValid,
                    FontDescription.UpdateFlags.All,
                    BrushDescription.UpdateFlags.All,
                    borders,
                    new PenDescription.UpdateFlags[] { 
                        cellFormat.PensSet[0] ? PenDescription.UpdateFlags.All : PenDescription.UpdateFlags.None,
                        cellFormat.PensSet[1] ? PenDescription.UpdateFlags.All : PenDescription.UpdateFlags.None,
                        cellFormat.PensSet[2] ? PenDescription.UpdateFlags.All : PenDescription.UpdateFlags.None,
                        cellFormat.PensSet[3] ? PenDescription.UpdateFlags.All : PenDescription.UpdateFlags.None,
                        cellFormat.PensSet[4] ? PenDescription.UpdateFlags.All : PenDescription.UpdateFlags.None,
                        cellFormat.PensSet[5] ? PenDescription.UpdateFlags.All : PenDescription.UpdateFlags.None
                    });
            }
            catch
            {
                Layout.RollbackTransaction();
                throw;
            }
            finally
            {
                Layout.CommitTransaction();
            }
          
        }

        /// <summary>
        /// Changes the format of the entire table, including the header cell.
        /// </summary>
        /// <param name="cellFormat">The new format to apply.</param>
        public void ApplyTableCellFormat(RgCellFormat cellFormat)
        {
            Layout.StartTransaction("TA_FormatTable");
            try
            {
                ITableElement te = (ITableElement)InternalLayoutElement;
                FontDescription fd = cellFormat.Font.InternalFont;

                fd.Size = (float)UnitConverter.PointToLayoutUnits(fd.Size);

                te.SetTableCellFormat(

                    new CellFormat(fd, cellFormat.Background.InternalBrush, cellFormat.Alignment),
                    cellFormat.FormatValid,
                    FontDescription.UpdateFlags.All,
                    BrushDescription.UpdateFlags.All
                );
                int rc = GetRowCount();
                // When all three horizontal pens are set, the whole grid is set in one call and
                // the top and bottom edges are overridden only where they differ from the row pen.
                // Otherwise each line is set on its own, so unset pens can pass UPDATE_NONE and
                // leave those lines as they were.
                if (cellFormat.PensSet[(int)BorderLines.Row] &&
                    cellFormat.PensSet[(int)BorderLines.Top] &&
                    cellFormat.PensSet[(int)BorderLines.Bottom]
                    )
                {
                    te.SetHorizontalTableLineFormat(ChangeToInternalSize(cellFormat.RowBorder.InternalPen), PenDescription.UpdateFlags.All);
                    if (!cellFormat.TopBorder.Equals(cellFormat.RowBorder))
                        te.SetHorizontalLineFormat(0, ChangeToInternalSize(cellFormat.TopBorder.InternalPen), PenDescription.UpdateFlags.All);
                    if (!cellFormat.BottomBorder.Equals(cellFormat.RowBorder))
                        te.SetHorizontalLineFormat(rc, ChangeToInternalSize(cellFormat.BottomBorder.InternalPen), PenDescription.UpdateFlags.All);
                }
                else
                {
                    // Lines 1 to rc get the row pen first. The bottom pen is applied to line rc
                    // afterwards, so it must stay after this loop or the row pen would win on the
                    // bottom edge.
                    for (int i = 1; i <= rc; i++)
                        te.SetHorizontalLineFormat(i, ChangeToInternalSize(cellFormat.RowBorder.InternalPen), cellFormat.PensSet[(int)BorderLines.Row] ? PenDescription.UpdateFlags.All : PenDescription.UpdateFlags.None);
                    te.SetHorizontalLineFormat(0, ChangeToInternalSize(cellFormat.TopBorder.InternalPen), cellFormat.PensSet[(int)BorderLines.Top] ? PenDescription.UpdateFlags.All : PenDescription.UpdateFlags.None);
                    te.SetHorizontalLineFormat(rc, ChangeToInternalSize(cellFormat.BottomBorder.InternalPen), cellFormat.PensSet[(int)BorderLines.Bottom] ? PenDescription.UpdateFlags.All : PenDescription.UpdateFlags.None);
                }
                // This is the same scheme as the horizontal lines, with vertical lines indexed 0
                // to ColumnCount.
                if (cellFormat.PensSet[(int)BorderLines.Column] && cellFormat.PensSet[(int)BorderLines.Left] && cellFormat.PensSet[(int)BorderLines.Right])
                {
                    te.SetVerticalTableLineFormat(ChangeToInternalSize(cellFormat.ColumnBorder.InternalPen), PenDescription.UpdateFlags.All);
                    if (!cellFormat.LeftBorder.Equals(cellFormat.ColumnBorder))
                        te.SetVerticalLineFormat(0, ChangeToInternalSize(cellFormat.LeftBorder.InternalPen), PenDescription.UpdateFlags.All);
                    if (!cellFormat.RightBorder.Equals(cellFormat.ColumnBorder))
                        te.SetVerticalLineFormat(this.ColumnCount, ChangeToInternalSize(cellFormat.RightBorder.InternalPen), PenDescription.UpdateFlags.All);
                }
                else
                {
                    // The right pen is written to line ColumnCount after this loop, so it
                    // overrides the column pen on the right edge.
                    for (int i = 1; i <= this.ColumnCount; i++)
                        te.SetVerticalLineFormat(i, ChangeToInternalSize(cellFormat.ColumnBorder.InternalPen), cellFormat.PensSet[(int)BorderLines.Column] ? PenDescription.UpdateFlags.All : PenDescription.UpdateFlags.None);
                    te.SetVerticalLineFormat(0, ChangeToInternalSize(cellFormat.LeftBorder.InternalPen), cellFormat.PensSet[(int)BorderLines.Left] ? PenDescription.UpdateFlags.All : PenDescription.UpdateFlags.None);
                    te.SetVerticalLineFormat(this.ColumnCount, ChangeToInternalSize(cellFormat.RightBorder.InternalPen), cellFormat.PensSet[(int)BorderLines.Right] ? PenDescription.UpdateFlags.All : PenDescription.UpdateFlags.None);
                }
            }
            catch
            {
                Layout.RollbackTransaction();
                throw;
            }
            finally
            {
                Layout.CommitTransaction();
            }
        }

        /// <summary>
        /// Formats the specified rows of the table.\n 
        /// Use GetRowCount() to get the row count.
        /// </summary>
        /// <param name="cellFormat">The new format to apply.</param>
        /// <param name="row1">The starting row index (use 0 for header. Use GetRowCount() to get the row count. The internal displayed row is the first row of data.)</param>
        /// <param name="row2">The ending row index.</param>
        public void ApplyRowCellFormat(RgCellFormat cellFormat, int row1, int row2)
        {
            // The range is checked before any transaction is opened, so an invalid range throws
            // without touching the layout.
            if (row2 < row1) throw new ArgumentException("row2 smaller than row1");
            Layout.StartTransaction("TA_FormatTable");
            try
            {
                ITableElement te = (ITableElement)InternalLayoutElement;
                FontDescription fd = cellFormat.Font.InternalFont;

                fd.Size = (float)UnitConverter.PointToLayoutUnits(fd.Size);

                // The loop runs one step past row2 because a block of n rows has n + 1 horizontal
                // lines. Horizontal line i lies above row i, so line row2 + 1 is the bottom edge
                // of the last row. For example, row1 = 2 and row2 = 4 formats the cells of rows 2,
                // 3 and 4, draws line 2 with the top pen, lines 3 and 4 with the row pen, and line
                // 5 with the bottom pen.
                for (int i = row1; i <= row2 + 1; i++)
                {
                    // Cell formats exist only for real rows, so the extra step (i == row2 + 1)
                    // sets the closing line and nothing else.
                    if (i <= row2)
                    {
                        te.SetRowCellFormat(i, new CellFormat(fd, cellFormat.Background.InternalBrush, cellFormat.Alignment), cellFormat.FormatValid, FontDescription.UpdateFlags.All, BrushDescription.UpdateFlags.All);
                    }
                    // The first line of the block takes the top pen, the one past the end takes
                    // the bottom pen, and every line in between takes the inner row pen. When row1
                    // == row2, the single row gets a top and a bottom line and no inner line.
                    if (i == row1)
                        te.SetHorizontalLineFormat(i, ChangeToInternalSize(cellFormat.TopBorder.InternalPen), cellFormat.PensSet[(int)BorderLines.Top] ? PenDescription.UpdateFlags.All : PenDescription.UpdateFlags.None);
                    else if (i == row2 + 1)
                        te.SetHorizontalLineFormat(i, ChangeToInternalSize(cellFormat.BottomBorder.InternalPen), cellFormat.PensSet[(int)BorderLines.Bottom] ? PenDescription.UpdateFlags.All : PenDescription.UpdateFlags.None);
                    else
                        te.SetHorizontalLineFormat(i, ChangeToInternalSize(cellFormat.RowBorder.InternalPen), cellFormat.PensSet[(int)BorderLines.Row] ? PenDescription.UpdateFlags.All : PenDescription.UpdateFlags.None);
                    if (i <= row2)
                    {
                        // A row of n cells has n + 1 vertical segments, indexed 0 to ColumnCount.
                        // With 3 columns, segment 0 takes the left pen, segments 1 and 2 take the
                        // column pen, and segment 3 takes the right pen.
                        for (int j = 0; j <= this.ColumnCount; j++)
                        {
                            if (j == 0)
                                te.SetSingleVerticalLineFormat(i, j, ChangeToInternalSize(cellFormat.LeftBorder.InternalPen), cellFormat.PensSet[(int)BorderLines.Left] ? PenDescription.UpdateFlags.All : PenDescription.UpdateFlags.None);
                            else
                                if (j == this.ColumnCount)
                                    te.SetSingleVerticalLineFormat(i, j, ChangeToInternalSize(cellFormat.RightBorder.InternalPen), cellFormat.PensSet[(int)BorderLines.Right] ? PenDescription.UpdateFlags.All : PenDescription.UpdateFlags.None);
                                else
                                    te.SetSingleVerticalLineFormat(i, j, ChangeToInternalSize(cellFormat.ColumnBorder.InternalPen), cellFormat.PensSet[(int)BorderLines.Column] ? PenDescription.UpdateFlags.All : PenDescription.UpdateFlags.None);
                        }
                    }
                }
            }
            catch
            {
                Layout.RollbackTransaction();
                throw;
            }
            finally
            {
                Layout.CommitTransaction();
            }
        }


        /// <summary>
        /// Formats the specified columns of the table.\n 
        /// </summary>
        /// <param name="cellFormat">The new format to apply.</param>
        /// <param name="column1">The starting column index (use 0 for row titles, 1 for the first data column, etc.).</param>
        /// <param name="column2">The ending column index.</param>
        public void ApplyColumnCellFormat(RgCellFormat cellFormat, int column1, int column2)
        {
            // The range is checked before the transaction opens, as in ApplyRowCellFormat.
            if (column2 < column1) throw new ArgumentException("column2 smaller than column1");
            Layout.StartTransaction("TA_FormatTable");
            try
            {
                ITableElement te = (ITableElement)InternalLayoutElement;
                FontDescription fd = cellFormat.Font.InternalFont;

                fd.Size = (float)UnitConverter.PointToLayoutUnits(fd.Size);

                int rc = GetRowCount();

                // This mirrors ApplyRowCellFormat on the other axis. Vertical line i lies left of
                // column i, and line column2 + 1 is the right edge of the last column. For
                // example, column1 = 0 and column2 = 1 sets lines 0 (left pen), 1 (column pen) and
                // 2 (right pen).
                for (int i = column1; i <= column2 + 1; i++)
                {
                    // Only real columns get a cell format. The extra step sets just the closing
                    // right line.
                    if (i <= column2)
                    {
                        te.SetColumnCellFormat(i, new CellFormat(fd, cellFormat.Background.InternalBrush, cellFormat.Alignment), cellFormat.FormatValid, FontDescription.UpdateFlags.All, BrushDescription.UpdateFlags.All);
                    }

                    if (i == column1)
                        te.SetVerticalLineFormat(i, ChangeToInternalSize(cellFormat.LeftBorder.InternalPen), cellFormat.PensSet[(int)BorderLines.Left] ? PenDescription.UpdateFlags.All : PenDescription.UpdateFlags.None);
                    else if (i == column2 + 1)
                        te.SetVerticalLineFormat(i, ChangeToInternalSize(cellFormat.RightBorder.InternalPen), cellFormat.PensSet[(int)BorderLines.Right] ? PenDescription.UpdateFlags.All : PenDescription.UpdateFlags.None);
                    else
                        te.SetVerticalLineFormat(i, ChangeToInternalSize(cellFormat.ColumnBorder.InternalPen), cellFormat.PensSet[(int)BorderLines.Column] ? PenDescription.UpdateFlags.All : PenDescription.UpdateFlags.None);

                    if (i <= column2)
                    {
                        // Each formatted column gets rc + 1 horizontal segments, from the top line
                        // 0 to the bottom line rc, where rc includes the header row. With 4 rows,
                        // segment 0 is top, 1 to 3 are inner and 4 is bottom.
                        for (int j = 0; j <= rc; j++)
                        {
                            if (j == 0)
                                te.SetSingleHorizontalLineFormat(j, i, ChangeToInternalSize(cellFormat.TopBorder.InternalPen), cellFormat.PensSet[(int)BorderLines.Top] ? PenDescription.UpdateFlags.All : PenDescription.UpdateFlags.None);
                            else
                                if (j == rc)
                                    te.SetSingleHorizontalLineFormat(j, i, ChangeToInternalSize(cellFormat.BottomBorder.InternalPen), cellFormat.PensSet[(int)BorderLines.Bottom] ? PenDescription.UpdateFlags.All : PenDescription.UpdateFlags.None);
                                else
                                    te.SetSingleHorizontalLineFormat(j, i, ChangeToInternalSize(cellFormat.RowBorder.InternalPen), cellFormat.PensSet[(int)BorderLines.Row] ? PenDescription.UpdateFlags.All : PenDescription.UpdateFlags.None);
                        }
                    }                    
                }
            }
            catch
            {
                Layout.RollbackTransaction();
                throw;
            }
            finally
            {
                Layout.CommitTransaction();
            }
        }
        #endregion
        #region Table Selection

        /// <summary>
        /// Selects the cells within the specified rectangle.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <param name="layoutRectangle">The rectangle in layout coordinates.</param>
        /// <param name="extend">If <c>true</c>, extend.</param>
        public void SetSelection(Page page, RECTANGLE layoutRectangle, bool extend)
        {
            ITableElement te = (ITableElement)InternalLayoutElement;
            te.Select(page.InternalPage, layoutRectangle, extend);
        }

        /// <summary>
        /// Changes the width of a column specified by its zero-based index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="layoutPosition">The new width for the specified column.</param>
        public void ChangeColumnWidth(int index, int layoutPosition)
        {
            ITableElement te = (ITableElement)InternalLayoutElement;
            te.ChangeColumnWidth(index, layoutPosition);
        }
  
        /// <summary>
        /// Queries if at least one cell is selected
        /// </summary>
        /// <returns>
        /// <list type="bullet">
        ///		<item><term><b>false</b></term> <description>There are no selected cells.</description></item>
        ///		<item><term><b>true</b></term> <description>At least one celln is selected.</description></item>
        ///	</list>
        /// </returns>
        public bool IsAnySelected()
        {
            // If the backend throws, this reports a selection rather than none.
            try
            {
                ITableElement te = (ITableElement)InternalLayoutElement;
                return te.IsAnySelected();
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Sets the selection.
        /// </summary>
        /// <param name="page">Page.</param>
        /// <param name="p">P.</param>
        /// <param name="extend">If <c>true</c>, extend.</param>
        public void SetSelection(Page page, Point p, bool extend)
        {
            ITableElement te = (ITableElement)InternalLayoutElement;
            te.Select(page.InternalPage, p, extend);
        }

        /// <summary>
        /// Sets the selection.
        /// </summary>
        /// <param name="ta">Ta.</param>
        /// <param name="extend">If <c>true</c>, extend.</param>
        public void SetSelection(TableArea ta, bool extend)
        {
            ITableElement te = (ITableElement)InternalLayoutElement;
            te.Select(ta, extend);
        }


        /// <summary>
        /// Clears the selection.
        /// </summary>
        public void ClearSelection()
        {
            ITableElement te = (ITableElement)InternalLayoutElement;
            te.ClearSelection();

        }

        #endregion        
        
        #region Active Cell
        /// <summary>
        /// Sets the active cell (The last selected cell).
        /// </summary>
        /// <param name="page">Page</param>
        /// <param name="p">The point (in layout coordinates) that belongs to the cell to be set active.</param>
        /// <returns>
        /// <list type="bullet">
        ///		<item><term><b>false</b></term> <description>The point did not belong to any cell.</description></item>
        ///		<item><term><b>true</b></term> <description>The point is in a cell that has been set active.</description></item>
        ///	</list>
        /// </returns>
        /// <remarks>If the point p is outside of the somehow valid area (like the data area on the page), the active cell will 
        /// become invalid.</remarks>
        public bool SetActiveCell(Page page, Point p)
        {
            ITableElement te = (ITableElement)InternalLayoutElement;
            return te.SetActiveCell(page.InternalPage, p);
        }

        /// <summary>
        /// Sets the active cell (the last selected cell).
        /// </summary>
        /// <param name="page">The page.</param>
        /// <param name="row">The zero-based row index. (Use GetPageKeys() and GetRectangles() to determine inside which page the element resides).</param>
        /// <param name="column">The zero-based column index, where index 0 is the column of row titles.</param>
        /// <returns>
        /// <list type="bullet">
        ///		<item><term><b>false</b></term> <description>The cell seems to be out of the data range.</description></item>
        ///		<item><term><b>true</b></term> <description>The cell is a valid data cell and has been set active.</description></item>
        ///	</list>
        /// </returns>
        public bool SetActiveCell(Page page, int row, int column)
        {
            ITableElement te = (ITableElement)InternalLayoutElement;
            return te.SetActiveCell(page.InternalPage, row, column);
        }

        /// <summary>
        /// Gets information on the active table cell.
        /// </summary>
        /// <param name="row">The zero-based row index of the active cell..</param>
        /// <param name="column">The zero-based  column index of the active cell.</param>
        /// <returns>
        /// <list type="bullet">
        ///		<item><term><b>false</b></term> <description>No cell active.</description></item>
        ///		<item><term><b>true</b></term> <description>An information on current cell available.</description></item>
        ///	</list>
        /// </returns>
        public bool GetActiveCell(out int row, out int column)
        {
            ITableElement te = (ITableElement)InternalLayoutElement;
            IPage kp; RECTANGLE layoutRect; CellFormat cellFormat; PenDescription[] borders;
            return te.GetActiveCell(out kp, out layoutRect, out cellFormat, out borders, out row, out column);
        }
        
        /// <summary>
        /// Gets information on the active table cell.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <param name="layoutRect">The active cell's rectangle in Layout coordinates.</param>
        /// <param name="cellFormat">the active cell's format.</param>
        /// <param name="row">The zero-based row index of the active cell..</param>
        /// <param name="column">The zero-based  column index of the active cell.</param>
        /// <returns>
        /// <list type="bullet">
        ///		<item><term><b>false</b></term> <description>No cell active.</description></item>
        ///		<item><term><b>true</b></term> <description>An information on current cell available.</description></item>
        ///	</list>
        /// </returns>
        public bool GetActiveCell(out Page page, out RECTANGLE layoutRect, out RgCellFormat cellFormat, out int row, out int column)
        {
            ITableElement te = (ITableElement)InternalLayoutElement;
            IPage kp;
            CellFormat cf;
            PenDescription[] borders;
            bool result = te.GetActiveCell(out kp, out layoutRect, out cf, out borders, out row, out column);
            if (result)
            {
                page = this.Layout.SearchPage(kp.Key);
                PenDescription[] cb = new PenDescription[6];
                // This uses the same slot layout as GetSingeCellFormat, except that the two inner
                // slots get invisible pens rather than default ones. Callers comparing both
                // results will see different inner pens.
                Array.Copy(borders, 0, cb, 2, 4);
                cb[0] = PenDescription.CreateInvisible();
                cb[1] = PenDescription.CreateInvisible();
                cellFormat = new RgCellFormat(cf, cb, new bool[] { true, true, true, true, true, true }, CellFormat.UpdateFlags.Font | CellFormat.UpdateFlags.Brush | CellFormat.UpdateFlags.Alignment);
                return true;
            }
            else
            {
                page = null;
                // On failure, every out value is set to a neutral value: null page and format, an
                // empty rectangle, and -1 for the row and column.
                layoutRect = new RECTANGLE(0, 0, 0, 0);
                cellFormat = null;
                row = -1; column = -1;
                return false;
            }
        }

        /// <summary>
        /// Clears any references to an active cell.
        /// </summary>
        public void ClearActiveCell() 
        {
            ITableElement te = (ITableElement)InternalLayoutElement;
            te.ClearActiveCell();
        }
        #endregion

        #region Use Text

        /// <summary>
        /// Gets the table cell that the Point p lies in.
        /// </summary>
        /// <param name="page">The page to test.</param>
        /// <param name="p">The point in layout coordinates.</param>
        /// <param name="row">The zero-based row index of the active cell..</param>
        /// <param name="column">The zero-based  column index of the active cell.</param>
        /// <returns>
        /// <list type="bullet">
        ///		<item><term><b>false</b></term> <description>No cell at the given poistion.</description></item>
        ///		<item><term><b>true</b></term> <description>An information on the cell available.</description></item>
        ///	</list>
        /// </returns>
        public bool GetCell(Page page, Point p, out int row, out int column)
        {
            ITableElement te = (ITableElement)InternalLayoutElement;
            return te.GetCell(page.InternalPage, p, out row, out column);
        }
        
        #endregion

        #region Editing text

        /// <summary>
        /// Gets the text of a cell.
        /// </summary>
        /// <param name="row">The zero-based row index of the active cell..</param>
        /// <param name="column">The zero-based  column index of the active cell.</param>
        /// <returns>String containing the text of the cell.</returns>
        public string GetText(int row, int column)
        {
            ITableElement te = (ITableElement)InternalLayoutElement;
            return te.GetText(row, column);
        }

        /// <summary>
        /// Replaces the text of a cell.
        /// </summary>
        /// <param name="row">The zero-based row index of the active cell..</param>
        /// <param name="column">The zero-based  column index of the active cell.</param>
        /// <param name="text">The new text.</param>
        public void SetText(int row, int column, string text)
        {
            ITableElement te = (ITableElement)InternalLayoutElement;
            te.ReplaceText(row, column, text);
        }

        #endregion

        #region Page Connection

        /// <summary>
        /// Gets the rectangles of this element on its pages.
        /// </summary>
        /// <returns>RECTANGLE containing the dimension of this element on the page.</returns>
        /// <remarks>The rectangle for page 0 is empty. </remarks>
        public RECTANGLE[] GetRectangles()
        {
            // Object-layer elements have no page placement, so this returns a single empty
            // rectangle rather than asking the backend.
            if (this.IsObjectLayerElement)
            {
                RECTANGLE[] r = new RECTANGLE[1];
                r[0] = new RECTANGLE(0, 0, 0, 0);
                return r;
            }
            return ((ITableElement)InternalLayoutElement).GetRectangles();
        }

        /// <summary>
        /// Gets the rectangle of this element corresponding to the specified <see cref="Page" />.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <returns>Rectangle containing the size and position of this element on the page.</returns>
        /// <remarks>The rectangle is in layout coordinates. If no rectangle exists for the given <see cref="Page" />,
        /// it will return an empty rectangle.</remarks>
        public RECTANGLE GetRectangle(Page page)
        {
            if (IsObjectLayerElement) return new RECTANGLE(0, 0, 0, 0);
            int[] pageKeys = GetPageKeys();
            // The page keys and the rectangles are parallel arrays, so the key's index selects its
            // rectangle. A page that does not carry this table gets an empty rectangle.
            int i = Array.IndexOf(pageKeys, page.Key);

            if (i < 0)
            {
                return new RECTANGLE(0, 0, 0, 0);
            }
            else
                return GetRectangles()[i];
        }

        /// <summary>
        /// The index of the first displayed data row.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <remarks>The index of the first displayed data row is the same as the ObjectKey or HoldsData tuple index.</remarks>
        /// <returns></returns>
        public int GetFirstRowNumber(Page page)
        {
            return ((ITableElement)InternalLayoutElement).GetFirstRowNumber(page.InternalPage);
        }

        /// <summary>
        /// The index of the last displayed data row.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <remarks>The index of the last displayed data row is the same ObjectKey or HoldsData tuple index.</remarks>
        /// <returns></returns>
        public int GetLastRowNumber(Page page)
        {
            return ((ITableElement)InternalLayoutElement).GetLastRowNumber(page.InternalPage);
        }

        /// <summary>
        /// Gets the Pagekeys.
        /// </summary>
        /// <returns>Array of page keys.</returns>
        public int[] GetPageKeys()
        {
            // Object-layer elements return null here, not an empty array. GetPages checks for this
            // itself, but PageCount reads the backend directly.
            if (IsObjectLayerElement) return null;
            else
                return ((ITableElement)InternalLayoutElement).GetPageKeys();
        }

        /// <summary>
        /// Gets the connected pages (if any).
        /// </summary>
        /// <returns>The page array.</returns>
        public Page[] GetPages()
        {
            if (IsObjectLayerElement) return null;
            List<Page> pages = new List<Page>();
            foreach (int pagekey in GetPageKeys())
            {
                // Keys with no matching page in the layout are dropped, so the result can be
                // shorter than GetPageKeys.
                Page p = this.Layout.SearchPage(pagekey);
                if (p != null) pages.Add(p);
            }
            return pages.ToArray();
        }

        /// <summary>
        /// The number of pages, this TableElement is stretched over
        /// </summary>
        public int PageCount
        {
            get { return ((ITableElement)InternalLayoutElement).GetPageKeys().Length; }
        }

        /// <summary>
        /// Gets the key of the SourceLayer.
        /// </summary>
        /// <returns>Empty string if the table is in formula mode.</returns>
        /// <remarks>The SourceLayer is the sour ce of the data, not the reference. Precisely spoken, it is the MapLayerTable that
        /// contains the  data used for building the table and the object keys or holds data tuples that accompany the data.</remarks>
        public string SourceLayerKey
        {
            get
            {
                ITableElement te = (ITableElement)this.InternalLayoutElement;
                return (te.SourceLayer != null) ? te.SourceLayer.Key : "";
            }
        }

        /// <summary>
        /// Gets the SourceMaplayer key.
        /// </summary>
        /// <param name="layoutKey">The OUT parameter containing the layout key under which the map is addressed in the LayoutBody.</param>
        /// <param name="mapKey">The OUT parameter containing the key of the Map that contains the MapLayer acting as a reference to the SourceLayer.</param>
        /// <returns>String containing the key of the SourceMapLayer (if any).</returns>
        public string GetSourceMapLayerKey(out string layoutKey, out int mapKey)
        {
            ITableElement te = (ITableElement)this.InternalLayoutElement;

            // Without a source map layer, the outputs are "" and -1 and an empty key is returned.
            layoutKey = (te.SourceMapLayer != null) ? te.SourceMapLayer.Map.Layout.Key : "";
            mapKey = (te.SourceMapLayer != null) ? te.SourceMapLayer.Map.Key : -1;
            return (te.SourceMapLayer != null) ? ApiTools.ToApiMapLayerKey(te.SourceMapLayer.Key) : "";
        }

        /// <summary>
        /// Gets the source MapLayer object, or Null, if no Map has been assigned yet.
        /// </summary>
        public MapLayer GetSourceMapLayer()
        {
            string lkey = "";
            int mkey = -1;
            string mlk = GetSourceMapLayerKey(out lkey, out mkey);
            // A map layer in another layout is not reachable from here, so only a map in this same
            // layout counts.
            if (lkey != this.Layout.Key)
                return null; // not in same layout
            LayoutElement le = Layout.SearchElementOnPages(mkey);
            // The key must name an element that is a Map and that holds the map layer. Otherwise
            // the result is null.
            if ((le == null) || !(le is Map))
                return null; // Found no map
            if (!((Map)le).MapLayers.Exists(mlk))
                return null; // Found no maplayer
            return ((Map)le).MapLayers[mlk];
        }

        /// <summary>
        /// Gets the formula defining which objects to include into the current table.
        /// </summary>
        public string Filter
        {
            get
            {
                ITableElement te = (ITableElement)this.InternalLayoutElement;
                return te.Formula;
            }
        }

        /// <summary>
        /// Gets an array containing all the data object keys that will be evaluated when creating the table.
        /// </summary>
        public int[] ObjectKeys
        {
            get
            {
                ITableElement te = (ITableElement)this.InternalLayoutElement;
                return te.ObjectKeys;
            }
        }

        /// <summary>
        /// How the data presented within this TableElement is determined.
        /// </summary>
        public TableDataSourceMode DataSourceMode
        {
            get
            {
                ITableElement te = (ITableElement)this.InternalLayoutElement;
                return te.Mode;
            }
        }

        /// <summary>
        /// The keys of columns currently displayed.
        /// </summary>
        public string[] ColumnKeys
        {
            get
            {
                ITableElement te = (ITableElement)this.InternalLayoutElement;
                int[] internalColumnKeys = te.ColumnIDs;
                // A null backend list is passed through as null rather than becoming an empty
                // array.
                if (internalColumnKeys == null) return null;
                string[] result = new string[internalColumnKeys.Length];
                for (int i = 0; i < internalColumnKeys.Length; i++)
                    result[i] = ApiTools.ToApiColumnKey(internalColumnKeys[i]);
                return result;
            }
        }
        
        /// <summary>
        /// Changes this element's data content mode from any mode to the given SourceLayer mode. 
        /// </summary>
        /// <param name="layer">The new data source that provides object keys.</param>
        /// <param name="columnKeys">Array of columns to display.</param>
        /// <param name="columnWidths">Relative column widths in range from 0 to 1.</param>
        /// <param name="objectKeys">Array of object keys: Row-Data is determined by the Layer data and these keys.</param>
        /// <param name="statisticKeys">array of statistic keys to display (e.g. StatisticKey.Average, StatisticKey.Median). If null, no statistic rows are shown.</param>
        /// <param name="showTitles">Display column headers or not.</param>
        /// <returns>If the set of columns to link to already exist in LayoutBody, the existing one is used and no new content is created.</returns>
        public void SetObjectsMode(Layer layer, string[] columnKeys, float[] columnWidths, int[] objectKeys, bool statisticKeys, bool showTitles)
        {
            // The bool chooses between the fixed statistic set in _StatisticKeys and no statistic
            // rows (null).
            SetObjectsMode(layer, columnKeys, columnWidths, objectKeys, statisticKeys ? _StatisticKeys : null, showTitles);
        }

        /// <summary>
        /// Changes this element's data content mode from any mode to the given SourceLayer mode. 
        /// </summary>
        /// <param name="layer">The new data source that provides object keys.</param>
        /// <param name="columnKeys">Array of columns to display.</param>
        /// <param name="columnWidths">Relative column widths in range from 0 to 1.</param>
        /// <param name="objectKeys">Array of object keys: Row-Data is determined by the Layer data and these keys.</param>
        /// <param name="statisticKeys">array of statistic keys to display (e.g. StatisticKey.Average, StatisticKey.Median). If null, no statistic rows are shown.</param>
        /// <param name="showTitles">Display column headers or not.</param>
        /// <returns>If the set of columns to link to already exist in LayoutBody, the existing one is used and no new content is created.</returns>
        public void SetObjectsMode(Layer layer, string[] columnKeys, float[] columnWidths, int[] objectKeys, int[] statisticKeys, bool showTitles)
        {
            ITableElement te = (ITableElement)InternalLayoutElement;
            // columnKeys must not be null. Each key is converted to its backend form in order, so
            // positions still line up with columnWidths.
            int[] newColumnKeys = new int[columnKeys.Length];
            for (int i = 0; i < columnKeys.Length; i++)
                newColumnKeys[i] = ApiTools.ToBackendColumnKey(columnKeys[i]);
            te.ChangeToObjectsMode(layer.InternalLayer, newColumnKeys, columnWidths, objectKeys, statisticKeys, showTitles);
            // The mode change can give the backend a new source layer or none, so the layer
            // references are re-synced afterwards.
            UpdateLayerRefs();
        }

        /// <summary>
        /// Changes this element's data content mode like the six-argument overload.
        /// </summary>
        /// <param name="showObjects">Show the object rows; <b>false</b> shows only the statistic rows.</param>
        public void SetObjectsMode(Layer layer, string[] columnKeys, float[] columnWidths, int[] objectKeys, int[] statisticKeys, bool showObjects, bool showTitles)
        {
            SetObjectsMode(layer, columnKeys, columnWidths, objectKeys, statisticKeys, showTitles);
            ((ITableElement)InternalLayoutElement).ShowObjects = showObjects;
        }

        /// <summary>
        /// Changes this element's data content mode from any mode to the given SourceLayer mode. 
        /// </summary>
        /// <param name="layer">The new data source to connect to.</param>
        /// <param name="columnKeys">Array of column keys to display.</param>
        /// <param name="columnWidths">Relative column widths in range from 0 to 1.</param>
        /// <param name="statisticKeys">array of statistic keys to display (e.g. StatisticKey.Average, StatisticKey.Median). If null, no statistic rows are shown.</param>
        /// <param name="filter">Formula to use to determine which objects are included in the table.</param>
        /// <param name="showTitles">Display column headers or not.</param>
        /// <returns>If the set of columns to link to already exist in LayoutBody, the existing one is used and no new content is created.</returns>
        public void SetFormulaMode(Layer layer, string[] columnKeys, float[] columnWidths, bool statisticKeys, string filter, bool showTitles)
        {
            SetFormulaMode(layer, columnKeys, columnWidths, statisticKeys ? _StatisticKeys : null, filter, showTitles);
        }
        
        /// <summary>
        /// Changes this element's data content mode from any mode to the given SourceLayer mode. 
        /// </summary>
        /// <param name="layer">The new data source to connect to.</param>
        /// <param name="columnKeys">Array of column keys to display.</param>
        /// <param name="columnWidths">Relative column widths in range from 0 to 1.</param>
        /// <param name="statisticKeys">array of statistic keys to display (e.g. StatisticKey.Average, StatisticKey.Median). If null, no statistic rows are shown.</param>
        /// <param name="filter">Formula to use to determine which objects are included in the table.</param>
        /// <param name="showTitles">Display column headers or not.</param>
        /// <returns>If the set of columns to link to already exist in LayoutBody, the existing one is used and no new content is created.</returns>
        public void SetFormulaMode(Layer layer, string[] columnKeys, float[] columnWidths, int[] statisticKeys, string filter, bool showTitles)
        {
            ITableElement te = (ITableElement)InternalLayoutElement;
            int[] newColumnKeys = new int[columnKeys.Length];
            for (int i = 0; i < columnKeys.Length; i++)
                newColumnKeys[i] = ApiTools.ToBackendColumnKey(columnKeys[i]);
            te.ChangeToFormulaMode(layer.InternalLayer, newColumnKeys, columnWidths, statisticKeys, filter, showTitles);
            // As in SetObjectsMode, the references follow the backend's source layer after the
            // switch.
            UpdateLayerRefs();
        }

        /// <summary>
        /// Changes this element's data content mode like the six-argument overload.
        /// </summary>
        /// <param name="showObjects">Show the object rows; <b>false</b> shows only the statistic rows.</param>
        public void SetFormulaMode(Layer layer, string[] columnKeys, float[] columnWidths, int[] statisticKeys, string filter, bool showTitles, bool showObjects)
        {
            SetFormulaMode(layer, columnKeys, columnWidths, statisticKeys, filter, showTitles);
            ((ITableElement)InternalLayoutElement).ShowObjects = showObjects;
        }

        /// <summary>
        /// Changes this element's data content mode from any mode to the given SourceLayer mode. 
        /// </summary>
        /// <remarks>
        /// Data existing in a source layer will not be modified.
        /// </remarks>
        public void SetStaticMode()
        {            
            ITableElement te = (ITableElement)InternalLayoutElement;
            te.ChangeToHoldsDataMode();
            // Holds-data mode may leave no source layer. In that case UpdateLayerRefs releases the
            // references held on the old one.
            UpdateLayerRefs();
        }
        /// <summary>
        /// Changes this element's data content mode from any mode to the given SourceLayer mode. 
        /// </summary>
        /// <param name="maplayer">The new data source that provides object keys.</param>
        /// <param name="columnKeys">Array of columns to display.</param>
        /// <param name="columnWidths">Relative column widths in range from 0 to 1.</param>
        /// <param name="statisticKeys">array of statistic keys to display (e.g. StatisticKey.Average, StatisticKey.Median). If null, no statistic rows are shown.</param>
        /// <param name="showTitles">Display column headers or not.</param>
        /// <returns>If the set of columns to link to already exist in LayoutBody, the existing one is used and no new content is created.</returns>
        public void SetVisibilityMode(MapLayer maplayer, string[] columnKeys, float[] columnWidths, bool statisticKeys, bool showTitles)
        {
            // The bool overloads always pass shiftFollowingElements = true.
            SetVisibilityMode(maplayer, columnKeys, columnWidths, statisticKeys ? _StatisticKeys : null, showTitles,true);
        }
        
        /// <summary>
        /// Changes this element's data content mode from any mode to the given SourceLayer mode. 
        /// </summary>
        /// <param name="maplayer">The new data source that provides object keys.</param>
        /// <param name="columnKeys">Array of columns to display.</param>
        /// <param name="columnWidths">Relative column widths in range from 0 to 1.</param>
        /// <param name="statisticKeys">array of statistic keys to display (e.g. StatisticKey.Average, StatisticKey.Median). If null, no statistic rows are shown.</param>
        /// <param name="showTitles">Display column headers or not.</param>
        /// <returns>If the set of columns to link to already exist in LayoutBody, the existing one is used and no new content is created.</returns>
        public void SetVisibilityMode(MapLayer maplayer, string[] columnKeys, float[] columnWidths, int[] statisticKeys, bool showTitles)
        {
            SetVisibilityMode(maplayer, columnKeys, columnWidths, statisticKeys, showTitles, true);
        }

        /// <summary>
        /// Changes this element's data content mode from any mode to the given SourceLayer mode. 
        /// </summary>
        /// <param name="maplayer">The new data source that provides object keys.</param>
        /// <param name="columnKeys">Array of columns to display.</param>
        /// <param name="columnWidths">Relative column widths in range from 0 to 1.</param>
        /// <param name="statisticKeys">array of statistic keys to display (e.g. StatisticKey.Average, StatisticKey.Median). If null, no statistic rows are shown.</param>
        /// <param name="showTitles">Display column headers or not.</param>
        /// <param name="shiftFollowingElements">Used for update only: When the underlying data changes and a new number of rows is necessary, 
        /// following <b>VISIBLE</b> table elements on the same page will be scooted by MapLayout if set <b>true</b>. Because scooting has some drawbacks, you may set this 
        /// parameter <b>false</b> so the height of the TableElement will stay stable and rows will eventually be hidden or appended onto next pages.</param>
        /// <returns>If the set of columns to link to already exist in LayoutBody, the existing one is used and no new content is created.</returns>
        public void SetVisibilityMode(MapLayer maplayer, string[] columnKeys, float[] columnWidths, int[] statisticKeys, bool showTitles, bool shiftFollowingElements)
        {
            ITableElement te = (ITableElement)InternalLayoutElement;
            int[] newColumnKeys = new int[columnKeys.Length];
            for (int i = 0; i < columnKeys.Length; i++)
                newColumnKeys[i] = ApiTools.ToBackendColumnKey(columnKeys[i]);
            te.ChangeToVisibilityMode(maplayer.InternalMapLayer, newColumnKeys, columnWidths, statisticKeys, showTitles, shiftFollowingElements);
            // The references follow the new source layer after the switch.
            UpdateLayerRefs();
        }

        /// <summary>
        /// Changes this element's data content mode like the six-argument overload.
        /// </summary>
        /// <param name="showObjects">Show the object rows; <b>false</b> shows only the statistic rows.</param>
        public void SetVisibilityMode(MapLayer maplayer, string[] columnKeys, float[] columnWidths, int[] statisticKeys, bool showTitles, bool showObjects, bool shiftFollowingElements)
        {
            SetVisibilityMode(maplayer, columnKeys, columnWidths, statisticKeys, showTitles, shiftFollowingElements);
            ((ITableElement)InternalLayoutElement).ShowObjects = showObjects;
        }
        #endregion

        #region Modify current table content

        /// <summary>
        /// Deletes the specified table row.
        /// </summary>
        /// <param name="row">The zero-based row index. Note: The first data row is the row after row titles. If a table has one header row, the first data row will be row index 1. Use GetRowCount() to Get the row count.</param>
        public void DeleteRow(int row)
        {
            int rowCount = GetRowCount();
            // A table always keeps at least one row, so the only remaining row cannot be deleted.
            if ((row < 0) || (row >= rowCount) || (rowCount == 1)) throw new ArgumentException("Cannot delete nonexistent row or last row"); 
			ITableElement te = (ITableElement)InternalLayoutElement;
			te.RemoveRows(new int[] { row });
			return;
        }

        /// <summary>
        /// Deletes the specified column, if the column has been added to the table.
        /// </summary>
        /// <param name="column">The zero based column index as in <see cref="ColumnKeys"/></param>
        public void DeleteColumn(int column)
        {
            // A table always keeps at least one column.
            if ((column < 0) || (column >= this.ColumnCount) || (this.ColumnCount == 1)) throw new ArgumentException("Cannot delete nonexistent column or last column");
			ITableElement te = (ITableElement)InternalLayoutElement;
			te.RemoveColumns(new int[] { column });
        }

        /// <summary>
        /// Deletes a number of rows.
        /// </summary>
        /// <param name="rows">Array of rows to delete.</param>
        public void DeleteRows(int[] rows)
        {
            int rowCount = GetRowCount();
            foreach (int row in rows)
                if ((row < 0) || (row >= rowCount)) throw new ArgumentException("Cannot delete nonexistent row or last row");

            // The last-row guard compares counts. Deleting as many indices as there are rows is
            // refused.
            if (rows.Length == rowCount) throw new ArgumentException("Cannot delete nonexistent row or last row");

            ITableElement te = (ITableElement)InternalLayoutElement;
            te.RemoveRows(rows);
        }

        /// <summary>
        /// Delete a number of columns.
        /// </summary>
        /// <param name="columns">Array of columns sto delete.</param>
        public void DeleteColumns(int[] columns)
        {
            foreach (int column in columns)
                if ((column < 0) || (column >= this.ColumnCount)) 
                    throw new ArgumentException("Cannot delete nonexistent column or last column");

            // Columns use >= where DeleteRows uses ==, so any array at least as long as the column
            // count is refused.
            if (columns.Length >= this.ColumnCount)
                throw new ArgumentException("Cannot delete nonexistent column or last column");

            ITableElement te = (ITableElement)InternalLayoutElement;
            te.RemoveColumns(columns);
        }
            
        /// <summary>
        /// Inserts one empty row.
        /// </summary>
        /// <param name="row">The zero-based row index where to insert a new row before. Note: The first data row is the row after row titles. If a table has one header row, the first data row will be row index 1.Use GetRowCount() to Get the row count.</param>
        public void InsertEmptyRow(int row)
        {
            ITableElement te = (ITableElement)InternalLayoutElement;
            // The new row is as wide as the current column count and filled with empty strings,
            // not nulls.
            string[] newRow = new string[this.ColumnCount];
            for (int i = 0; i < newRow.Length; i++)
                newRow[i] = "";
			te.InsertRows(row, new List<string[]>(new string[][] { newRow }));
        }

        /// <summary>
        /// Inserts one empty column.
        /// </summary>
        /// <param name="column">The zero-based column index where the new column will be inserted.</param>
        public void InsertEmptyColumn(int column)
        {
            ITableElement te = (ITableElement)InternalLayoutElement;
            // The new column is as tall as GetRowCount(), so it includes a cell for the header
            // row.
            string[] newColumn = new string[GetRowCount()];
            for (int i = 0; i < newColumn.Length; i++)
                newColumn[i] = "";
			te.InsertColumns(column, new List<string[]>(new string[][] { newColumn }));
        }

        /// <summary>
        /// Inserts new rows only filled with text values.
        /// </summary>
        /// <remarks>
        /// Tables allow only insertion of string values. Any other values will be parsed as strings. 
        /// </remarks>
        public void InsertRows(int row, List<string[]> values)
        {
            ITableElement te = (ITableElement)InternalLayoutElement;
            te.InsertRows(row, values);
        }

        /// <summary>
        /// Inserts new rows only filled with text values.
        /// </summary>
        /// <remarks>
        /// Tables allow only inserting of text values. Any other values will be parsed as strings. 
        /// </remarks>
        public void InsertColumns(int column, List<string[]> values)
        {
            ITableElement te = (ITableElement)InternalLayoutElement;
            te.InsertColumns(column, values);
        }

        /// <summary>
        /// Attempts to calculate the rectangle of the element and all of the table's content, adds this neccessary text boxes and optimizes the <see cref="CellPadding"/>,
        /// in order to get the table fit exactly one page. The method should be used after an object content settings has been changed that may have turned the 
        /// table into more than one page.
        /// </summary>
        public void FitOnOnePage()
        {
            ITableElement te = (ITableElement)InternalLayoutElement;
            te.OptimizeSize(ContentAlignment.BottomRight);
        }

        /// <summary>
        /// Gets the string of the specified TableArea.
        /// </summary>
        /// <remarks>
        /// This method is recommended for retrieving the clipboard content.
        /// </remarks>
        /// <param name="tableArea">A tableArea describing the indices of cells to get content from.</param>
        /// <returns>The string containing text and tab/crlf characters.</returns>
        public string GetTableAreaString(TableArea tableArea)
        {
            return ((ITableElement)InternalLayoutElement).GetTableAreaString(tableArea);
        }

        /// <summary>
        /// Is used internally by backend. Do not use.
        /// </summary>
        public void UpdateTableWithContainedLayers(Hashtable ht)
        {
            // Each table whose source layer key is not empty adds one to that key's count in ht. A
            // key seen for the first time starts at 1.
            string layerKey = this.SourceLayerKey;
            if (!string.IsNullOrEmpty(layerKey))
            {
                if (ht.ContainsKey(layerKey))
                {
                    int cnt = (int)ht[layerKey];
                    ht[layerKey] = cnt + 1;
                }
                else
                {
                    ht.Add(layerKey, 1);
                }
            }
        }
        #endregion

        #region Font

        /// <summary>
        /// Changes the font family name of the selected cells.
        /// </summary>
        /// <param name="familyName">The name of the font family. \nInstalled fonts on your system can be adressed by name (e.g. \"Arial\"). Further more, there
        /// are four standard font families with aliases.\n 
        /// <b>Script</b> uses font family cursive.\n
        /// <b>Serif</b> uses a font family with letters that have extra strokes. Some people believe that serif fonts are easier to read. Example: Times New Roman.\n
        /// <b>SansSerif</b> Uses a font family with letters that have no extra strokes. Some people believe that sans serif fonts are easier to read on the screen. Example: Arial.\n 
        /// <b>MonoSpace</b> Uses a font family MonoSpace that means that all of the characters have the same width. Example: Courier New.
        /// </param>
        public override void SetFontFamily(string familyName)
        {
            Layout.StartTransaction("TA_FormatTable");
            try
            {
                // With no selection, every cell of the table is changed, including the header.
                // Each cell's own format is read and written back, so only the family changes and
                // other attributes of that cell are kept.
                TableArea[] tas = GetSelectedTableAreas();
                if ((tas == null) || (tas.Length == 0)) // format whole table, including header and stubs.
                {
                    int rc = GetRowCount();
                    int cc = ColumnCount;
                    for (int rix = 0; rix < rc; rix++)
                    {
                        for (int cix = 0; cix < cc; cix++)
                        {
                            RgCellFormat cf = GetSingeCellFormat(cix, rix);
                            RgFont f = cf.Font;
                            ApiTools.SetFamilyAndCheckStyle(f, familyName);
                            cf.Font = f;
                            // Each cell is applied as its own 1 x 1 area. ApplyCellFormat opens a
                            // nested transaction per cell inside the one opened here.
                            this.ApplyCellFormat(cf, new TableArea(cix, cix, rix, rix));
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < tas.Length; i++)
                    {
                        // The loops assume RowIndex1 <= RowIndex2 and ColumnIndex1 <=
                        // ColumnIndex2. A reversed area makes the inner loop run zero times.
                        for (int rix = tas[i].RowIndex1; rix <= tas[i].RowIndex2; rix++)
                        {
                            for (int cix = tas[i].ColumnIndex1; cix <= tas[i].ColumnIndex2; cix++)
                            {
                                RgCellFormat cf = GetSingeCellFormat(cix, rix);
                                RgFont f = cf.Font;
                                ApiTools.SetFamilyAndCheckStyle(f, familyName);
                                cf.Font = f;
                                this.ApplyCellFormat(cf, new TableArea(cix, cix, rix, rix));
                            }
                        }
                    }
                }
            }
            catch
            {
                Layout.RollbackTransaction();
                throw;
            }
            finally
            {
                Layout.CommitTransaction();
            }
        }

        /// <summary>
        /// Changes the SIZE of the text in selected cells.
        /// </summary>
        /// <param name="size">The new text size.</param>
        public override void SetFontSize(float size)
        {
            Layout.StartTransaction("TA_FormatTable");
            try
            {
                TableArea[] tas = GetSelectedTableAreas();
                // This follows the same pattern as SetFontFamily: the whole table when nothing is
                // selected, otherwise every cell of every selected area, one cell at a time.
                if ((tas == null) || (tas.Length == 0)) // format whole table, including header and stubs.
                {
                    int rc = GetRowCount();
                    int cc = ColumnCount;
                    for (int rix = 0; rix < rc; rix++)
                    {
                        for (int cix = 0; cix < cc; cix++)
                        {
                            RgCellFormat cf = GetSingeCellFormat(cix, rix);
                            RgFont f = cf.Font;
                            // size is taken as given, in points, and ApplyCellFormat converts it
                            // to layout units.
                            f.Size = size;
                            cf.Font = f;
                            this.ApplyCellFormat(cf, new TableArea(cix, cix, rix, rix));
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < tas.Length; i++)
                    {
                        for (int rix = tas[i].RowIndex1; rix <= tas[i].RowIndex2; rix++)
                        {
                            for (int cix = tas[i].ColumnIndex1; cix <= tas[i].ColumnIndex2; cix++)
                            {
                                RgCellFormat cf = GetSingeCellFormat(cix, rix);
                                RgFont f = cf.Font;
                                f.Size = size;
                                cf.Font = f;
                                this.ApplyCellFormat(cf, new TableArea(cix, cix, rix, rix));
                            }
                        }
                    }

                }
            }
            catch
            {
                Layout.RollbackTransaction();
                throw;
            }
            finally
            {
                Layout.CommitTransaction();
            }
        }
        
        /// <summary>
        /// Changes the COLOR of the text in selected cells.
        /// </summary>
        /// <param name="color">The new text color.</param>
        /// <remarks>For a background color, use <see cref="Brush"/>.</remarks>
        public override void SetFontColor(Color color)
        {
            Layout.StartTransaction("TA_FormatTable");
            try
            {
                TableArea[] tas = GetSelectedTableAreas();
                // This follows the same per-cell pattern as SetFontFamily, changing only the text
                // colour.
                if ((tas == null) || (tas.Length == 0)) // format whole table, including header and stubs.
                {
                    int rc = GetRowCount();
                    int cc = ColumnCount;
                    for (int rix = 0; rix < rc; rix++)
                    {
                        for (int cix = 0; cix < cc; cix++)
                        {
                            RgCellFormat cf = GetSingeCellFormat(cix, rix);
                            RgFont f = cf.Font;
                            f.ForeColor = color;
                            cf.Font = f;
                            this.ApplyCellFormat(cf, new TableArea(cix, cix, rix, rix));
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < tas.Length; i++)
                    {
                        for (int rix = tas[i].RowIndex1; rix <= tas[i].RowIndex2; rix++)
                        {
                            for (int cix = tas[i].ColumnIndex1; cix <= tas[i].ColumnIndex2; cix++)
                            {
                                RgCellFormat cf = GetSingeCellFormat(cix, rix);
                                RgFont f = cf.Font;
                                f.ForeColor = color;
                                cf.Font = f;
                                this.ApplyCellFormat(cf, new TableArea(cix, cix, rix, rix));
                            }
                        }
                    }
                }
            }
            catch
            {
                Layout.RollbackTransaction();
                throw;
            }
            finally
            {
                Layout.CommitTransaction();
            }
        }
        
        #endregion
        
        #region Pen

        /// <summary>
        /// Changes the SIZE of the border in MM.
        /// </summary>
        /// <param name="size">New size.</param>
        public override void SetPenSize(float size)
        {
            Layout.StartTransaction("TA_FormatTable");
            try
            {
                TableArea[] tas = GetSelectedTableAreas();
                // With no selection, every cell is changed, one cell at a time.
                if ((tas == null) || (tas.Length == 0)) // format whole table, including header and stubs.
                {
                    int rc = GetRowCount();
                    int cc = ColumnCount;
                    for (int rix = 0; rix < rc; rix++)
                    {
                        for (int cix = 0; cix < cc; cix++)
                        {
                            RgCellFormat cf = GetSingeCellFormat(cix, rix);
                            // Only the four outer borders of the cell are resized. The inner row
                            // and column slots keep what GetSingeCellFormat put there. size is in
                            // millimetres and is converted in ApplyCellFormat.
                            RgPen p = cf.LeftBorder; p.Size = size; cf.LeftBorder = p;
                            p = cf.RightBorder; p.Size = size; cf.RightBorder = p;
                            p = cf.TopBorder; p.Size = size; cf.TopBorder = p;
                            p = cf.BottomBorder; p.Size = size; cf.BottomBorder = p;
                            this.ApplyCellFormat(cf, new TableArea(cix, cix, rix, rix));
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < tas.Length; i++)
                    {
                        for (int rix = tas[i].RowIndex1; rix <= tas[i].RowIndex2; rix++)
                        {
                            for (int cix = tas[i].ColumnIndex1; cix <= tas[i].ColumnIndex2; cix++)
                            {
                                RgCellFormat cf = GetSingeCellFormat(cix, rix);
                                RgPen p = cf.LeftBorder; p.Size = size; cf.LeftBorder = p;
                                p = cf.RightBorder; p.Size = size; cf.RightBorder = p;
                                p = cf.TopBorder; p.Size = size; cf.TopBorder = p;
                                p = cf.BottomBorder; p.Size = size; cf.BottomBorder = p;
                                this.ApplyCellFormat(cf, new TableArea(cix, cix, rix, rix));
                            }
                        }
                    }
                }
            }
            catch
            {
                Layout.RollbackTransaction();
                throw;
            }
            finally
            {
                Layout.CommitTransaction();
            }
        }

        /// <summary>
        /// Changes the STYLE of the border.
        /// </summary>
        /// <param name="penWithStyles">A pen containgin the new style.</param>
        public override void SetPenStyle(RgPen penWithStyles)
        {
            Layout.StartTransaction("TA_FormatTable");
            try
            {
                TableArea[] tas = GetSelectedTableAreas();
                // This is the per-cell pattern again. CopyStyle takes the style from penWithStyles
                // and keeps each border's own size and colour.
                if ((tas == null) || (tas.Length == 0)) // format whole table, including header and stubs.
                {
                    int rc = GetRowCount();
                    int cc = ColumnCount;
                    for (int rix = 0; rix < rc; rix++)
                    {
                        for (int cix = 0; cix < cc; cix++)
                        {
                            RgCellFormat cf = GetSingeCellFormat(cix, rix);
                            cf.LeftBorder = cf.LeftBorder.CopyStyle(penWithStyles);
                            cf.RightBorder = cf.RightBorder.CopyStyle(penWithStyles);
                            cf.TopBorder = cf.TopBorder.CopyStyle(penWithStyles);
                            cf.BottomBorder = cf.BottomBorder.CopyStyle(penWithStyles);
                            this.ApplyCellFormat(cf, new TableArea(cix, cix, rix, rix));
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < tas.Length; i++)
                    {
                        for (int rix = tas[i].RowIndex1; rix <= tas[i].RowIndex2; rix++)
                        {
                            for (int cix = tas[i].ColumnIndex1; cix <= tas[i].ColumnIndex2; cix++)
                            {
                                RgCellFormat cf = GetSingeCellFormat(cix, rix);
                                cf.LeftBorder = cf.LeftBorder.CopyStyle(penWithStyles);
                                cf.RightBorder = cf.RightBorder.CopyStyle(penWithStyles);
                                cf.TopBorder = cf.TopBorder.CopyStyle(penWithStyles);
                                cf.BottomBorder = cf.BottomBorder.CopyStyle(penWithStyles);
                                this.ApplyCellFormat(cf, new TableArea(cix, cix, rix, rix));
                            }
                        }
                    }
                }
            }
            catch
            {
                Layout.RollbackTransaction();
                throw;
            }
            finally
            {
                Layout.CommitTransaction();
            }
        }

        /// <summary>
        /// Changes the COLOR of the border.
        /// </summary>
        /// <param name="color">The new pen color.</param>
        public override void SetPenColor(Color color)
        {
            Layout.StartTransaction("TA_FormatTable");
            try
            {
                TableArea[] tas = GetSelectedTableAreas();
                // The per-cell pattern again, recolouring only the four outer borders of each
                // cell.
                if ((tas == null) || (tas.Length == 0)) // format whole table, including header and stubs.
                {
                    int rc = GetRowCount();
                    int cc = ColumnCount;
                    for (int rix = 0; rix < rc; rix++)
                    {
                        for (int cix = 0; cix < cc; cix++)
                        {
                            RgCellFormat cf = GetSingeCellFormat(cix, rix);
                            RgPen p = cf.LeftBorder; p.Color = color; cf.LeftBorder = p;
                            p = cf.RightBorder; p.Color = color; cf.RightBorder = p;
                            p = cf.TopBorder; p.Color = color; cf.TopBorder = p;
                            p = cf.BottomBorder; p.Color = color; cf.BottomBorder= p;
                            this.ApplyCellFormat(cf, new TableArea(cix, cix, rix, rix));
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < tas.Length; i++)
                    {
                        for (int rix = tas[i].RowIndex1; rix <= tas[i].RowIndex2; rix++)
                        {
                            for (int cix = tas[i].ColumnIndex1; cix <= tas[i].ColumnIndex2; cix++)
                            {
                                RgCellFormat cf = GetSingeCellFormat(cix, rix);
                                RgPen p = cf.LeftBorder; p.Color = color; cf.LeftBorder = p;
                                p = cf.RightBorder; p.Color = color; cf.RightBorder = p;
                                p = cf.TopBorder; p.Color = color; cf.TopBorder = p;
                                p = cf.BottomBorder; p.Color = color; cf.BottomBorder= p;
                                this.ApplyCellFormat(cf, new TableArea(cix, cix, rix, rix));
                            }
                        }
                    }
                }
            }
            catch
            {
                Layout.RollbackTransaction();
                throw;
            }
            finally
            {
                Layout.CommitTransaction();
            }
        }
        #endregion
        #region Current attributes query

        /// <summary>
        /// Gets the attributes of the first selected cell if a selection exists.
        /// </summary>
        /// <remarks>If a selection exists, the <see cref="Brush"/> the <see cref="Pen"/> is the format of the first table area fetched from rows and columns indices.</remarks>
        /// <param name="brush">The brush of the first table cell.</param>
        /// <param name="pen">The border of the first table cell.</param>
        /// <param name="font">The font for the first table cell.</param>
        /// <param name="shadow">The shadow.</param>
        public override void GetAttributes(out RgBrush brush, out RgPen pen, out RgFont font, out RgShadow shadow)
        {
            // Every out value starts as null, so each branch below has to assign all four.
            brush = null; pen = null; font = null; shadow = null;
            TableArea[] selected = this.GetSelectedTableAreas();
            if ((selected != null) && (selected.Length > 0))
            {
                // Only the first selected area is queried. Any further areas do not affect the
                // result.
                RgCellFormat f = GetFormatFromTableArea(selected[0]);

                brush = f.Background;

                // A single border pen is reported only when all four outer edges are equal and
                // each inner line is either transparent or equal to them. Otherwise the element's
                // own pen is returned.
                if(f.BottomBorder.Equals(f.LeftBorder) && f.BottomBorder.Equals(f.RightBorder) && f.BottomBorder.Equals(f.TopBorder)
                    && (f.RowBorder.Equals(new RgPen(Color.Transparent)) || f.BottomBorder.Equals(f.RowBorder))
                    && (f.ColumnBorder.Equals(new RgPen(Color.Transparent)) || f.BottomBorder.Equals(f.ColumnBorder)))
                {                    
                    pen = f.BottomBorder;
                }
                else
                    pen = this.Pen;

                font = f.Font;
            }
            else
            {
                brush = this.Brush;
                pen = this.Pen;
                font = this.Font;
            }

            shadow = this.Shadow;
        }
#endregion
        #region Private functions

        /// <summary>
        /// API pen sizes are in millimetres, and the backend expects layout units. Every border
        /// passed to the backend goes through here first.
        /// </summary>
        private PenDescription ChangeToInternalSize(PenDescription pen)
        {
            pen.Size = (float)UnitConverter.MmToLayoutUnits(pen.Size);
            return pen;
        }

        private PenDescription ChangeToExternalSize(PenDescription pen)
        {
            pen.Size = (float)UnitConverter.LayoutUnitsToMm(pen.Size);
            return pen;
        }
        #endregion
    }
}
