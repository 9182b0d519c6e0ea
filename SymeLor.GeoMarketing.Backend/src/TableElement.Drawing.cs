/*
 * Renders a layout table into a draw-manager buffer in four passes: the table's shadow and
 * background, then each cell's fill and text, then the vertical grid lines, then the horizontal
 * grid lines. Cell text comes from the manual text matrix, from table-of-contents headings, or
 * from columns of a bound layer, depending on the data source mode. Brush, font and pen slots are
 * registered on the draw manager before any shape refers to them by index. The vertical pass
 * records which pen each vertical segment used, and the horizontal pass reads that record to
 * stretch its segments so they meet the vertical lines at the corners.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using ILayer = SymeLor.GeoMarketing.Interfaces.ILayer;


namespace SymeLor.GeoMarketing.Backend
{
	public partial class TableElement : FilledLayoutElement, ITableElement, ITOCElement, ILayoutElement
	{
	    #region protected & internal member methods

        /// <summary>
        /// Each shape goes the same way: clear the buffer, add geometry, end the part, then call
        /// DrawObject with pen, second and brush slot indices, where -1 means none is used. If a
        /// bound layer or map layer is missing or disposed, or the columns do not fit the width,
        /// only the error symbol is drawn. In every case the clip and buffer are reset at the end.
        /// </summary>
        protected internal override unsafe void Draw(DrawManager drawManager, DrawManagerBuffer dmBuffer,
            RECTANGLE clipBox, LayoutDisplayContext dc, bool directDraw, bool drawInteractiveExtras, Page activePage)
        {
            // Starts from an empty buffer so no geometry left over from an earlier call ends up in
            // the table outline.
            drawManager.ClearObject(dmBuffer);
            drawManager.LayerType = LayerType.General;

            if (_dataSourceMode == TableDataSourceMode.BasedOnMapGrid)
            {
                // A map-grid table needs a live map layer, so a missing or disposed one is fetched
                // again before the error check below.
                if (_mapLayer == null || _mapLayer.Disposed)
                    _mapLayer = GetMapLayer();
            }

            // Drawing fails over to the error symbol when a layer-based mode has no live data
            // layer, or when map-grid mode still has no live map layer after the refetch above.
            // Manual and TOC modes never need a layer.
            if ((_dataSourceMode != TableDataSourceMode.Manual &&
                 _dataSourceMode != TableDataSourceMode.TOC &&
                 (_layer == null || _layer.Disposed))
                || (_dataSourceMode == TableDataSourceMode.BasedOnMapGrid &&
                    (_mapLayer == null || _mapLayer.Disposed)))
            {
                DrawErrorSymbol(drawManager, dc, directDraw, drawInteractiveExtras);
            }
            else
            {
                List<string[]> textMatrix = null;

                // Holds the key of each heading row in the same order as textMatrix, so a TOC
                // entry key can be turned into a matrix row with IndexOf.
                List<int> entryInfoKeys = new List<int>();
                List<EntryInfo> dummyEntryInfos;
                if (_dataSourceMode == TableDataSourceMode.TOC)
                {
                    dummyEntryInfos = null;
                    // In TOC mode the heading texts are built once per draw; the entry infos come
                    // back in matrix order.
                    textMatrix = GetHeadings(out dummyEntryInfos, true);
                    foreach (EntryInfo info in dummyEntryInfos)
                        entryInfoKeys.Add(info.Key);
                }

                // Cell-Background-Settings:
                drawManager.InitBrushes(_cellFormatTypes.Count + 2);
                // Brush slots 0 to Count-1 mirror the cell formats, so a cell format number can be
                // passed straight on as a brush index.
                for (int i = 0; i < _cellFormatTypes.Count; i++)
                {
                    drawManager.SetupBrush(i, _cellFormatTypes[i].brush);
                }
                {
                    BrushDescription brushDescription = BrushDescription.CreateDefault();
                    brushDescription.Foreground = Color.Gray;
                    // Slot Count is the gray brush used to fill selected cells.
                    drawManager.SetupBrush(_cellFormatTypes.Count, brushDescription);
                }
                {
                    BrushDescription brushDescription = BrushDescription.CreateDefault();
                    brushDescription.Foreground = Color.OrangeRed;
                    // Slot Count+1 is the orange-red brush used to fill the whole table while it
                    // is marked dirty.
                    drawManager.SetupBrush(_cellFormatTypes.Count + 1, brushDescription);
                }
                {
                    // Schriften im Table-Object:
                    int selectedBrushIndex = _cellFormatTypes.Count;
                    // The two extra brush slots sit past the format slots, so these indices never
                    // collide with a cell format number.
                    int specialBrushIndex = _cellFormatTypes.Count + 1;
                    drawManager.InitFonts(_cellFormatTypes.Count);
                    for (int i = 0; i < _cellFormatTypes.Count; i++)
                    {
                        // Font slots use the same numbering as the format brushes, which lets one
                        // format number choose both fill and font for a cell.
                        drawManager.SetupFont(i, _cellFormatTypes[i].font);
                    }

                    // get the row heights:
                    float[] rowHeights = _currentRowHeights.ToArray();

                    // Berechne die Höhe (waagrechte Linienpositionierung)
                    float tableHeight = 0;
                    // The table height is the sum of the current row heights plus one cell padding
                    // above and one below.
                    for (int j = 0; j < rowHeights.Length; j++)
                    {
                        tableHeight += rowHeights[j];
                    }
                    // Example: rows of 20 and 30 with padding 2 give 20+30+4 = 54.
                    tableHeight += 2f * _cellPadding;

                    // Y grows upward here: the bottom is computed as Top minus the height, and
                    // later every row is placed at Top minus the rows above it.
                    RECTANGLE myRect = new RECTANGLE(_rect.Left, _rect.Top,
                        _rect.Right, _rect.Top - (int)tableHeight);
                    RECTANGLE viewRect = myRect;


                    // Each of the columns+1 gaps, the two outer edges included, takes 2*padding.
                    // Example: 2 columns, padding 2 and width 112 leave 112 - 2*2*3 = 100 for the
                    // cells themselves.
                    float pureTableWidth = viewRect.AbsWidth - 2f * _cellPadding * (_columnWidths.Length + 1);

                    if (pureTableWidth < 0)
                    {
                        // A negative width means the padding alone does not fit, so the error
                        // symbol is drawn in place of the table.
                        DrawErrorSymbol(drawManager, dc, directDraw, drawInteractiveExtras);
                    }
                    else
                    {
                        // The whole table rectangle becomes one part, and the shadow and
                        // background below are drawn from it.
                        drawManager.AddLayoutBox(viewRect, dmBuffer);

                        drawManager.EndPart(dmBuffer);

                        drawManager.InitShadows(1);
                        drawManager.SetupShadow(0, _shadow);
                        // Only on interactive, non-direct drawing does a dirty table get the
                        // orange-red special brush; otherwise it uses its normal table cell format
                        // brush.
                        if (drawInteractiveExtras && !drawManager.IsDirectDraw && _tableDirty)
                        {
                            drawManager.DrawObjectShadow(0, _horizontalTableLineFormat, _tableCellFormat, dmBuffer);
                            drawManager.DrawObject(-1, -1, specialBrushIndex, dmBuffer);
                        }
                        else
                        {
                            drawManager.DrawObjectShadow(0, _horizontalTableLineFormat, _tableCellFormat, dmBuffer);
                            drawManager.DrawObject(-1, -1, _tableCellFormat, dmBuffer);
                        }

                        // Used to cut text down to its first line when multi-line text is not
                        // supported.
                        string[] delimiters = new string[] { "\n" };
                        string textLine = string.Empty;

                        // Column widths are relative weights; they are scaled so they add up to 1.
                        // Example: weights 1 and 3 become 0.25 and 0.75.
                        float relWidthSum = 0;
                        for (int j = 0; j < _columnWidths.Length; j++)
                            relWidthSum += _columnWidths[j];

                        float[] relCellWidth = new float[_columnWidths.Length];
                        for (int j = 0; j < _columnWidths.Length; j++)
                            relCellWidth[j] = (_columnWidths[j] / relWidthSum);

                        // Caches the font descent for each cell format so the GDI font is built at
                        // most once per format per draw; a value of 0 means not yet computed.
                        float[] afterEmDescents = new float[_cellFormatTypes.Count];
                        // Find the column that holds the row titles:
                        int titleStringColIndex = -1;
                        // Only layer-based modes have real columns to search for a title column.
                        // If none matches, the index stays -1 and no cell gets the title flag.
                        if (_dataSourceMode != TableDataSourceMode.Manual &&
                            _dataSourceMode != TableDataSourceMode.TOC &&
                            _layer != null && !_layer.Disposed)
                            for (int colIdx = 0; colIdx < _layerColumnIDs.Length; colIdx++)
                            {
                                IColumn col = _layer.GetColumnByID(_layerColumnIDs[colIdx]);
                                if (col != null && col.Type == ColumnType.String && !col.IsOwnerColumn &&
                                    !col.IsAlternativeOwnerColumn)
                                {
                                    titleStringColIndex = colIdx;
                                    break; // We take the first one that is a normal column, i.e. not an id column.
                                }
                            }

                        // rowY adds up the absolute heights of the rows already drawn, while colX
                        // adds up the relative widths of the columns already drawn.
                        float rowY = 0;
                        for (int i = 0; i < _rowCellFormats.Length; i++) // fuer alle Zeilen..
                        {
                            float colX = 0;
                            for (int j = 0; j < _columnWidths.Length; j++) // fuer alle Spalten..
                            {
                                // Each cell is its own shape, so the buffer is cleared before its
                                // rectangle is added.
                                drawManager.ClearObject(dmBuffer);

                                // Cell-Formatierung:
                                int cfNubmer = GetCellFormatNumber_Impl(i, j);
                                // The format number picks a brush, a font and a descent-cache
                                // slot, since all three use the same numbering.
                                CellFormat cf = GetCellFormat_Impl(cfNubmer);

                                // A format whose computed descent is exactly 0 is measured again
                                // each time it is met.
                                if (afterEmDescents[cfNubmer] == 0)
                                {
                                    // feststellen wie groß der Abstand der unteren Textzeile von der unteren Rechteckskante ist
                                    using (Font gdiFont = new Font(cf.font.FontFamily, cf.font.Size, cf.font.Style))
                                    using (FontFamily gdiFontFamily = gdiFont.FontFamily)
                                    {
                                        // Converts the family's cell descent from design units to
                                        // font-size units. Example: size 10, descent 400, em
                                        // height 2000 give 10*400/2000 = 2.
                                        afterEmDescents[cfNubmer] = cf.font.Size * gdiFontFamily.GetCellDescent(cf.font.Style) / gdiFontFamily.GetEmHeight(cf.font.Style);
                                    }
                                }

                                // neuen Cell-View-Bereich erstellen:
                                RECTANGLE cellRect = new RECTANGLE((int)(_cellPadding + viewRect.Left + j * 2 * _cellPadding + colX * pureTableWidth),
                                                                   (int)(-_cellPadding + viewRect.Top - rowY),
                                                                   (int)(_cellPadding + viewRect.Left + colX * pureTableWidth + pureTableWidth * relCellWidth[j] + (j + 1) * 2 * _cellPadding),
                                                                   (int)(-_cellPadding + viewRect.Top - rowY - rowHeights[i]));
                                // Cell left = padding + view left + 2*padding per earlier gap +
                                // earlier fraction * width. Example with padding 2, width 100 and
                                // fractions 0.25/0.75: column 0 spans 2..31 and column 1 spans
                                // 31..110, and the outer padding of 2 brings the edge to 112.
                                RECTANGLE textRect = new RECTANGLE(
                                    (int)(cellRect.Left + _cellPadding), (int)(cellRect.Top - _cellPadding),
                                    (int)(cellRect.Right - _cellPadding), (int)(cellRect.Bottom + _cellPadding));

                                // The text rectangle is the cell rectangle shrunk by the padding
                                // on all four sides; only the cell rectangle becomes geometry to
                                // fill.
                                drawManager.AddLayoutBox(cellRect, dmBuffer);
                                drawManager.EndPart(dmBuffer);

                                // (Gitter identifikation im 2D-Array: i,j)
                                long locator = ((long)i << 32) + j;
                                // A cell is keyed by row in the high 32 bits and column in the low
                                // bits, e.g. row 3, column 5 is 3*2^32+5. Selected cells are
                                // filled gray only in interactive, non-direct drawing.
                                if (drawInteractiveExtras && !drawManager.IsDirectDraw && _selectedCells.ContainsKey(locator))
                                    drawManager.DrawObject(-1, -1, selectedBrushIndex, dmBuffer);
                                else
                                    drawManager.DrawObject(-1, -1, cfNubmer, dmBuffer);

                                // Stays (0,0) only if the alignment matches none of the cases in
                                // the switch below.
                                Point textViewablePoint = new Point(0, 0);
                                if (_dataSourceMode == TableDataSourceMode.Manual)
                                {
                                    // Manual mode reads the stored matrix directly, with rows and
                                    // columns indexed as in the grid.
                                    textLine = _textMatrix[i][j];
                                }
                                else if (_dataSourceMode == TableDataSourceMode.TOC)
                                {
                                    // Maps this table row's TOC entry to its heading row through
                                    // the key list. A key that is not found gives an empty cell.
                                    int textMatrixRow = entryInfoKeys.IndexOf(_tocEntryInfos[i].Key);
                                    // A single entry with key -1 is read from the first heading
                                    // row without a key lookup.
                                    if (i == 0 && _tocEntryInfos.Length == 1 && _tocEntryInfos[0].Key == -1)
                                        textLine = textMatrix[0][j];
                                    else if (textMatrixRow < 0)
                                        textLine = string.Empty;
                                    else
                                        textLine = textMatrix[textMatrixRow][j];
                                }
                                else
                                {
                                    // Fetched again here in case the map layer went missing since
                                    // the check at the top.
                                    if (_dataSourceMode == TableDataSourceMode.BasedOnMapGrid && _mapLayer == null)
                                        _mapLayer = GetMapLayer();

                                    // Layer-based cells are left empty when the layer or the
                                    // needed map layer is gone, so the rest of the grid still
                                    // draws.
                                    if (_layer == null || _layer.Disposed || (_dataSourceMode == TableDataSourceMode.BasedOnMapGrid &&
                                        (_mapLayer == null || _mapLayer.Disposed)))
                                        textLine = string.Empty;
                                    else
                                    {
                                        // Takes the layer's read lock before any column names or
                                        // values are read for this cell.
                                        _layer.ReadLock();

                                        // When titles are shown on a non-transposed table that
                                        // repeats titles or is the main element, row 0 carries the
                                        // column names and data row n is drawn in grid row n+1.
                                        if (_showTitles && !_isTransposed && (_isTitleRepeating || _isMainElement))
                                        {
                                            if (i == 0)
                                            {
                                                // The column ID comes from the grid column, and a
                                                // column that no longer resolves leaves the heading
                                                // empty.
                                                IColumn column = _layer.GetColumnByID(this._layerColumnIDs[j]);
                                                if (column == null)
                                                    textLine = string.Empty;
                                                else
                                                    textLine = column.Name;
                                            }
                                            else
                                            {
                                                // The third argument tells FetchText that this
                                                // column is the title string column found earlier.
                                                textLine = FetchText(i - 1, j, j == titleStringColIndex);
                                            }
                                        }
                                        else if (_showTitles && _isTransposed)
                                        {
                                            // Transposed: grid rows stand for layer columns and
                                            // grid columns for records, so column 0 carries the
                                            // names and record n sits in grid column n+1.
                                            if (j == 0)
                                            {
                                                IColumn column = _layer.GetColumnByID(this._layerColumnIDs[i]);
                                                if (column == null) textLine = string.Empty; // precaution; might happen in case someone has deleted the referenced column
                                                else textLine = column.Name;
                                            }
                                            else
                                                textLine = FetchText(j - 1, i, i == titleStringColIndex);
                                        }
                                        else
                                        {
                                            // Without a heading row or column the grid maps
                                            // straight to records and columns, with the indices
                                            // swapped when the table is transposed.
                                            if (_isTransposed)
                                                textLine = FetchText(j, i, i == titleStringColIndex);
                                            else
                                                textLine = FetchText(i, j, j == titleStringColIndex);
                                        }
                                    }
                                }

                                // With multi-line support the text is wrapped to the text
                                // rectangle's width only when auto-wrap is on; without it,
                                // everything after the first line break is dropped.
                                if (_supportsMultiLineText)
                                {
                                    if (_autoWrap)
                                        TextHelperClass.InsertAdditionalLineBreaks(ref textLine, cf.font, textRect.AbsWidth);
                                }
                                else if (textLine.Contains(delimiters[0])) // single line support needed
                                    textLine = textLine.Split(delimiters, StringSplitOptions.None)[0];

                                // For top and bottom alignments the point is moved by the text
                                // block's height and the anchor passed to DrawTextAtLayoutPoint is
                                // switched to the opposite vertical side. Block height = half the
                                // descent + lines * font size + (lines-1) * padding. Example: 2
                                // lines, size 10, padding 2 and descent 2 give 1+20+2 = 23.
                                switch (cf.alignment)
                                {
                                    case ContentAlignment.BottomLeft:
                                        textViewablePoint.X = textRect.Left;
                                        int lineCount = GetLineNumber(textLine);
                                        // Bottom alignment: the point is raised above the bottom
                                        // edge by the block height and then used as a top-left
                                        // anchor.
                                        textViewablePoint.Y = textRect.Bottom + (int)(0.5*afterEmDescents[cfNubmer] + lineCount * cf.font.Size + ((lineCount - 1)*_cellPadding));
                                        cf.alignment = ContentAlignment.TopLeft;
                                        break;
                                    case ContentAlignment.TopLeft:
                                        textViewablePoint.X = textRect.Left;
                                        lineCount = GetLineNumber(textLine);
                                        // Top alignment: the point is lowered below the top edge
                                        // by the block height and then used as a bottom-left
                                        // anchor.
                                        textViewablePoint.Y = textRect.Top - (int)(0.5*afterEmDescents[cfNubmer] + lineCount * cf.font.Size + ((lineCount - 1) * _cellPadding));
                                        cf.alignment = ContentAlignment.BottomLeft;
                                        break;
                                    case ContentAlignment.MiddleLeft:
                                        textViewablePoint.X = textRect.Left;
                                        // Middle alignments use the vertical midpoint and keep
                                        // their alignment unchanged.
                                        textViewablePoint.Y = (textRect.Top + textRect.Bottom) / 2;
                                        break;
                                    case ContentAlignment.BottomRight:
                                        textViewablePoint.X = textRect.Right;
                                        lineCount = GetLineNumber(textLine);
                                        // Same as bottom-left, measured from the right edge of the
                                        // text rectangle.
                                        textViewablePoint.Y = textRect.Bottom + (int)(0.5 * afterEmDescents[cfNubmer] + lineCount * cf.font.Size + ((lineCount - 1) * _cellPadding));
                                        cf.alignment = ContentAlignment.TopRight;
                                        break;
                                    case ContentAlignment.TopRight:
                                        textViewablePoint.X = textRect.Right;
                                        lineCount = GetLineNumber(textLine);
                                        // Same as top-left, measured from the right edge of the
                                        // text rectangle.
                                        textViewablePoint.Y = textRect.Top - (int)(0.5 * afterEmDescents[cfNubmer] + lineCount * cf.font.Size + ((lineCount - 1) * _cellPadding));
                                        cf.alignment = ContentAlignment.BottomRight;
                                        break;
                                    case ContentAlignment.MiddleRight:
                                        textViewablePoint.X = textRect.Right;
                                        textViewablePoint.Y = (textRect.Top + textRect.Bottom) / 2;
                                        break;
                                    case ContentAlignment.BottomCenter:
                                        // Centered alignments use the horizontal midpoint of the
                                        // text rectangle.
                                        textViewablePoint.X = (textRect.Left + textRect.Right) / 2;
                                        lineCount = GetLineNumber(textLine);
                                        textViewablePoint.Y = textRect.Bottom + (int)(0.5 * afterEmDescents[cfNubmer] + lineCount * cf.font.Size + ((lineCount - 1) * _cellPadding));
                                        cf.alignment = ContentAlignment.TopCenter;
                                        break;
                                    case ContentAlignment.TopCenter:
                                        textViewablePoint.X = (textRect.Left + textRect.Right) / 2;
                                        lineCount = GetLineNumber(textLine);
                                        textViewablePoint.Y = textRect.Top - (int)(0.5 * afterEmDescents[cfNubmer] + lineCount * cf.font.Size + ((lineCount - 1) * _cellPadding));
                                        cf.alignment = ContentAlignment.BottomCenter;
                                        break;
                                    case ContentAlignment.MiddleCenter:
                                        textViewablePoint.X = (textRect.Left + textRect.Right) / 2;
                                        textViewablePoint.Y = (textRect.Top + textRect.Bottom) / 2;
                                        break;
                                }
                                // Text is clipped to its own cell while it is drawn, and the clip
                                // is then widened back to the whole table for the next shape.
                                drawManager.SetInternalLayoutClip(cellRect);

                                drawManager.DrawTextAtLayoutPoint(textViewablePoint, 0, textLine, cf.alignment, cfNubmer);

                                drawManager.SetInternalLayoutClip(viewRect);

                                // Only advances after the cell is drawn, because the cell
                                // rectangle uses the fraction of the columns before it.
                                colX += relCellWidth[j];
                            }
                            rowY += rowHeights[i];
                        }

                        // and now the lines!:
                        drawManager.LayerType = Shared.LayerType.MapOverlay;

                        // lineWidths and lineIsDont are indexed by line format number and are read
                        // by the horizontal pass when it stretches segments.
                        float[] lineWidths = new float[_lineFormatTypes.Count];
                        bool[] lineIsDont = new bool[_lineFormatTypes.Count];
                        // Pen slots 0 to Count-1 mirror the line formats, and one extra slot holds
                        // the padding pen.
                        drawManager.InitPens(_lineFormatTypes.Count + 1);
                        for (int i = 0; i < _lineFormatTypes.Count; i++)
                        {
                            // The clone is changed, not the stored line format: its width is
                            // capped at the cell spacing and its arrowheads are removed, because
                            // each grid segment is a short separate line.
                            PenDescription penDescription = _lineFormatTypes[i].Clone();
                            lineIsDont[i] = penDescription.IsInvisible;
                            if (penDescription.Size > _space)
                                penDescription.Size = _space;
                            lineWidths[i] = penDescription.Size; // THIS IS THE WIDTH OF THE SPACE BETWEEN CELLS!!
                            penDescription.StartArrow.Length = 0;
                            penDescription.StartArrow.Width = 0;
                            penDescription.StartArrow.Style = ArrowStyle.None;
                            penDescription.EndArrow.Length = 0;
                            penDescription.EndArrow.Width = 0;
                            penDescription.EndArrow.Style = ArrowStyle.None;
                            drawManager.SetupPen(i, penDescription);
                        }
                        // special line specification for the cell padding
                        PenDescription cellPaddingPenDescription = PenDescription.CreateDefault();
                        cellPaddingPenDescription.Parts[0].Foreground = Color.Black;
                        cellPaddingPenDescription.Parts[0].DashStyle = RegioDashStyle.DashDot;
                        cellPaddingPenDescription.Size = _cellPadding / 2;
                        drawManager.SetupPen(_lineFormatTypes.Count, cellPaddingPenDescription);
                        int cellPaddingPenIndex = _lineFormatTypes.Count;

                        // memorize the indices of the drawn lines
                        int[][] linesPenIndices = new int[_rowCellFormats.Length][];
                        for (int row = 0; row < _rowCellFormats.Length; row ++)
                            linesPenIndices[row] = new int[_columnCellFormats.Length + 1];


                        rowY = 0;
                        for (int i = 0; i < _rowCellFormats.Length; i++)
                        {
                            float colX = 0;
                            // One more vertical segment than columns, so both outer edges of the
                            // table are drawn.
                            for (int j = 0; j < _columnWidths.Length + 1; j++)
                            {
                                drawManager.ClearObject(dmBuffer);

                                // Each vertical segment runs from the top to the bottom of row i
                                // at the left edge of column j, or at the right table edge when j
                                // equals the column count.
                                Point[] points = new Point[]
                                {
                                    new Point((int)(_cellPadding + viewRect.Left + j * 2 * _cellPadding + colX * pureTableWidth), (int)(-_cellPadding + viewRect.Top - rowY)),
                                    new Point((int)(_cellPadding + viewRect.Left + j * 2 * _cellPadding + colX * pureTableWidth), (int)(-_cellPadding + viewRect.Top - rowY - rowHeights[i]))
                                };
                                fixed (Point* pointsPtr = points)
                                {
                                    drawManager.AddLayoutPoints(pointsPtr, 2, dmBuffer);
                                }

                                drawManager.EndPart(dmBuffer);

                                // id is the cell to the left of the segment and locator the cell
                                // to its right, so both borders of the active cell get the padding
                                // pen; for j = 0, id uses column -1.
                                long id = ((long)i << 32) + (j - 1);
                                long locator = ((long)i << 32) + j;

                                // vorläufige Löschung der selected-lines:
                                if (!directDraw && (_activeCell == id || _activeCell == locator))
                                {
                                    // Storing -1 tells the horizontal pass not to use this
                                    // segment's width when stretching.
                                    drawManager.DrawObject(cellPaddingPenIndex, -1, -1, dmBuffer);
                                    linesPenIndices[i][j] = -1;
                                }
                                else
                                {
                                    // Wegen der horizontalen Gitterlinien ist die Numerierung immer 'hinter' dem Bezugselement;
                                    // Daher i-1 und j-1 für Zell- statt Zwischenraum-Nummer

                                    // this is the layout line format number only (without any modification by the grid there around! e.g. leerblank!)
                                    int verticalLineNumber = GetVerticalLineFormatNumber_Impl(i, j);
                                    // The format number comes from the layout only, so
                                    // neighbouring cells do not change it.
                                    drawManager.DrawObject(verticalLineNumber, -1, -1, dmBuffer);

                                    // store the line index
                                    linesPenIndices[i][j] = verticalLineNumber;
                                }

                                // The last segment is the right edge, and no column lies past it
                                // whose width could be added.
                                if (j < _columnWidths.Length)
                                    colX += relCellWidth[j];
                            }
                            // Keeps the row offset inside the row-height array.
                            if (i < rowHeights.Length)
                                rowY += rowHeights[i];
                        }

                        rowY = 0;
                        // One more horizontal pass than rows, so both the top and bottom edges are
                        // drawn.
                        for (int i = 0; i < _rowCellFormats.Length + 1; i++)
                        {
                            float colX = 0;
                            // colX is advanced in the loop header, so the continue used for the
                            // active cell still moves to the next column.
                            for (int j = 0; j < _columnWidths.Length; colX += relCellWidth[j], j++)
                            {
                                drawManager.ClearObject(dmBuffer);

                                var textCellSpaceLeftEndTillThisRow = 0f;
                                // A segment with no visible horizontal line to its left is
                                // stretched left by half the width of the vertical line at that
                                // corner, taking the wider of the segments above and below, so the
                                // corner is closed.
                                if (j - 1 < 0 || lineIsDont[GetHorizontalLineFormatNumber_Impl(i, j - 1)])
                                {
                                    // due to possibly different line styles i have to take the lines that set a space for the text cell padding 
                                    // which is in this case (lefthand side) the line from right side
                                    if ((i - 1 >= 0) && (linesPenIndices[i - 1][j] >= 0))
                                        textCellSpaceLeftEndTillThisRow = lineWidths[linesPenIndices[i - 1][j]] / 2f;

                                    // The bottom edge (i equals the row count) has no row below,
                                    // so only the segment above counts there.
                                    if (i < _rowCellFormats.Length)
                                        if ((linesPenIndices[i][j] >= 0))
                                            textCellSpaceLeftEndTillThisRow = Math.Max(
                                                    textCellSpaceLeftEndTillThisRow,
                                                    lineWidths[linesPenIndices[i][j]] / 2f);
                                }

                                var textCellSpaceRightEndTillThisRow = 0f;
                                // The same stretching on the right, using the vertical line at
                                // column j+1 above and below this corner.
                                if (j + 1 >= _columnCellFormats.Length || lineIsDont[GetHorizontalLineFormatNumber_Impl(i, j + 1)])
                                {
                                    // due to possibly different line styles i have to take the lines that set a space for the text cell padding 
                                    // which is in this case (righthand side) the line from left side
                                    if ((i - 1 >= 0) && (linesPenIndices[i - 1][j + 1] >= 0))
                                        textCellSpaceRightEndTillThisRow = lineWidths[linesPenIndices[i - 1][j + 1]] / 2f;

                                    if (i < _rowCellFormats.Length)
                                        if ((linesPenIndices[i][j + 1] >= 0))
                                            textCellSpaceRightEndTillThisRow = Math.Max(
                                                textCellSpaceRightEndTillThisRow,
                                                lineWidths[linesPenIndices[i][j + 1]]/2f);
                                }

                                // The segment runs along the top of row i, from the cell's left
                                // edge to its right edge, moved outward by the stretch values.
                                Point[] points = new Point[]
                                {
                                    new Point((int)(-textCellSpaceLeftEndTillThisRow + _cellPadding + viewRect.Left + j * 2 * _cellPadding + colX * pureTableWidth), (int)(-_cellPadding + viewRect.Top - rowY)),
                                    new Point((int)(textCellSpaceRightEndTillThisRow + _cellPadding + viewRect.Left + pureTableWidth * relCellWidth[j] + (j + 1) * 2 * _cellPadding + colX * pureTableWidth), (int)(-_cellPadding + viewRect.Top - rowY))
                                };
                                fixed (Point* pointsPtr = points)
                                {
                                    drawManager.AddLayoutPoints(pointsPtr, 2, dmBuffer);
                                }

                                drawManager.EndPart(dmBuffer);


                                // id is the cell above the segment and locator the cell below, so
                                // the top and bottom borders of the active cell get the padding
                                // pen.
                                long id = ((long)(i - 1) << 32) + j;
                                long locator = ((long)i << 32) + j;

                                // vorläufige Löschung der selected-lines:
                                if (!directDraw && (_activeCell == id || _activeCell == locator))
                                {
                                    // The active cell's border is drawn with the padding pen, and
                                    // the normal format line is not drawn over it.
                                    drawManager.DrawObject(cellPaddingPenIndex, -1, -1, dmBuffer);
                                    continue;
                                }

                                // Wegen der horizontalen Gitterlinien ist die Numerierung immer 'hinter' dem Bezugselement;
                                // Daher i-1 und j-1 für Zell- statt Zwischenraum-Nummer

                                drawManager.DrawObject(GetHorizontalLineFormatNumber_Impl(i, j), -1, -1, dmBuffer);
                            }
                            if (i < rowHeights.Length)
                                rowY += rowHeights[i];
                        }
                    }
                }
            }

            // Runs after both the error path and the normal path, so no clip or geometry from this
            // table is left on the draw manager.
            drawManager.ClearInternalLayoutClip();
            drawManager.ClearObject(dmBuffer);
        }

	    #endregion
	}
}
