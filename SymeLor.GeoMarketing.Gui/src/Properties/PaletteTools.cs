using System;
using System.Collections;
using System.Drawing;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Properties
{
    /// <summary>
    /// struct/class to carry infos needed for displaying a palette
    /// and to consistently toggle the calculation of the display params
    /// between rowwise and columnwise
    /// </summary>
    public struct PaletteDisplayParams
    {
        public int ColumnCount;
        public int RowCount;
        /// <summary>
        /// This is extra spacing: between rows (FitHorizontal) or between columns in
        /// DistributeEntries mode, and a leading offset in the other mode.
        /// </summary>
        public int FillDistance;
        public int MinDistance;
        /// <summary>
        /// Side length in pixels of one square entry.
        /// </summary>
        public int ButtonSize;
        /// <summary>
        /// When true, X gets a MinDistance gap before every entry and Y carries FillDistance; when
        /// false the axes swap.
        /// </summary>
        public bool FitHorizontal;

        /// <summary>
        /// This copies field by field; plain struct assignment gives the same result.
        /// </summary>
        public PaletteDisplayParams(PaletteDisplayParams pdp)
        {
            this.ColumnCount = pdp.ColumnCount;
            this.RowCount = pdp.RowCount;
            this.FillDistance = pdp.FillDistance;
            this.MinDistance = pdp.MinDistance;
            this.ButtonSize = pdp.ButtonSize;
            this.FitHorizontal = pdp.FitHorizontal;
        }
    }

    /// <summary>
    /// class/struct to address columns and rows in a displayed full palette
    /// </summary>
    public struct PaletteEntryPosition
    {
        /// <summary>
        /// Row and Column are -1 when a hit test finds no entry.
        /// </summary>
        public int Row;
        public int Column;

        public PaletteEntryPosition(int row, int column)
        {
            this.Row = row;
            this.Column = column;
        }
    }

    /// <summary>
    /// Summary description for PaletteTools.
    /// </summary>
    public class PaletteTools
    {
        /// <summary>
        /// calculates the position of a palettes single entry relative
        /// to a virtual 'unscaled one displayed in a square arrangement of rows and colums
        /// </summary>
        /// 
        /// <param name="positionInDisplay">
        /// position of the clicked button relative to the display
        /// </param>
        /// <param name="entrySize">
        /// size (in pixel) of a single palette entry
        /// </param>
        /// 
        /// <returns></returns>
        public static PaletteEntryPosition GetEntryPositionUnscaled(Point positionInDisplay, int entrySize)
        {
            PaletteEntryPosition result = new PaletteEntryPosition();
            // This is plain division with no gaps: entrySize 20 and point (45, 70) give row 3,
            // column 2. An entrySize of 0 throws DivideByZeroException.
            result.Row = positionInDisplay.Y / entrySize;
            result.Column = positionInDisplay.X / entrySize;

            return result;
        }

        /// <summary>
        /// This is static and shared by every palette. The layout overload GetColorPosition(row,
        /// column, pdp) and the hit test both read it, so they agree only while it is not changed
        /// between drawing and hit-testing.
        /// </summary>
        public static PaletteDisplayMode DisplayMode = PaletteDisplayMode.DistributeEntries;

        /// <summary>
        /// determines if a mouse position is over a color palette entry and calculates the 
        /// coordinates(row,column) (in the ranges [0,ColumnCount) resp. [0,RowCount))
        /// of the entry relative to the display.
        /// </summary>
        /// 
        /// <param name="positionInDisplay">
        /// position of interest relative to the display
        /// </param>
        /// 
        /// <param name="pdp">
        /// all information concerning the layout of the display
        /// </param>
        /// 
        /// <returns></returns>
        public static PaletteEntryPosition GetColorPosition(Point positionInDisplay, PaletteDisplayParams pdp)
        {
            // -1 marks "no entry"; the loops leave it in place when no column or row matches.
            PaletteEntryPosition pos = new PaletteEntryPosition(-1, -1);

            // distribute the color between the entries;
            // ColumnCount is adjusted to displaySize.Width, RowCount scales in every case
            if (DisplayMode == PaletteDisplayMode.DistributeEntries)
            {
                if (pdp.FitHorizontal)
                {
                    for (int i = 0; i < pdp.ColumnCount; ++i)
                    {
                        // Columns are spaced MinDistance apart starting from the left edge. With
                        // MinDistance 1 and ButtonSize 20, column 0 spans x 1..21 and column 1
                        // spans 22..42. Both bounds are inclusive, so with MinDistance 0 a shared
                        // edge goes to the lower index.
                        int left = (i + 1) * pdp.MinDistance + i * pdp.ButtonSize;
                        int right = left + pdp.ButtonSize;
                        if (positionInDisplay.X >= left && positionInDisplay.X <= right)
                        {
                            pos.Column = i;
                            break;
                        }
                    }
                    if (pos.Column == -1)
                    {
                        return new PaletteEntryPosition(-1, -1);
                    }

                    for (int row = 0; row < pdp.RowCount; ++row)
                    {
                        // Rows are ButtonSize + FillDistance apart after a single MinDistance
                        // margin. These formulas mirror GetColorPosition(row, column, pdp) and
                        // must change together with it.
                        int top = pdp.MinDistance + row * pdp.ButtonSize + row * pdp.FillDistance;
                        int bottom = top + pdp.ButtonSize;
                        if (positionInDisplay.Y >= top && positionInDisplay.Y <= bottom)
                        {
                            pos.Row = row;
                            break;
                        }
                    }
                    if (pos.Row == -1)
                    {
                        return new PaletteEntryPosition(-1, -1);
                    }
                }
                else
                {
                    for (int col = 0; col < pdp.ColumnCount; ++col)
                    {
                        int left = pdp.MinDistance + col * pdp.ButtonSize + col * pdp.FillDistance;
                        int right = left + pdp.ButtonSize;
                        if (positionInDisplay.X >= left && positionInDisplay.X <= right)
                        {
                            pos.Column = col;
                            break;
                        }
                    }
                    if (pos.Column == -1)
                    {
                        return new PaletteEntryPosition(-1, -1);
                    }

                    for (int i = 0; i < pdp.RowCount; ++i)
                    {
                        int top = (i + 1) * pdp.MinDistance + i * pdp.ButtonSize;
                        int bottom = top + pdp.ButtonSize;
                        if (positionInDisplay.Y >= top && positionInDisplay.Y <= bottom)
                        {
                            pos.Row = i;
                            break;
                        }
                    }
                    if (pos.Row == -1)
                    {
                        return new PaletteEntryPosition(-1, -1);
                    }
                }
            }
            else
            {

                if (pdp.FitHorizontal)
                {
                    // The quotient only picks a candidate column; checking it against the laid-out
                    // rectangle rejects points that fall in the gaps.
                    int column = positionInDisplay.X / (pdp.ButtonSize + pdp.MinDistance);
                    Point colorPosition = GetColorPosition(0, column, pdp);
                    if (positionInDisplay.X >= colorPosition.X && positionInDisplay.X <= colorPosition.X + pdp.ButtonSize)
                    {
                        pos.Column = column;
                    }
                    else
                    {
                        return new PaletteEntryPosition(-1, -1);
                    }
                    // FillDistance is subtracted because rows in this mode start FillDistance
                    // below the top.
                    int row = (positionInDisplay.Y - pdp.FillDistance) / (pdp.ButtonSize + pdp.MinDistance);
                    colorPosition = GetColorPosition(row, 0, pdp);
                    if (positionInDisplay.Y >= colorPosition.Y && positionInDisplay.Y <= colorPosition.Y + pdp.ButtonSize)
                    {
                        pos.Row = row;
                    }
                    else
                    {
                        return new PaletteEntryPosition(-1, -1);
                    }
                }
                else
                {
                    // FillDistance is subtracted because columns in this mode start FillDistance
                    // from the left.
                    int column = (positionInDisplay.X - pdp.FillDistance) / (pdp.ButtonSize + pdp.MinDistance);
                    Point colorPosition = GetColorPosition(0, column, pdp);
                    if (positionInDisplay.X >= colorPosition.X && positionInDisplay.X <= colorPosition.X + pdp.ButtonSize)
                    {
                        pos.Column = column;
                    }
                    else
                    {
                        return new PaletteEntryPosition(-1, -1);
                    }
                    int row = positionInDisplay.Y / (pdp.ButtonSize + pdp.MinDistance);
                    colorPosition = GetColorPosition(row, 0, pdp);
                    if (positionInDisplay.Y >= colorPosition.Y && positionInDisplay.Y <= colorPosition.Y + pdp.ButtonSize)
                    {
                        pos.Row = row;
                    }
                    else
                    {
                        return new PaletteEntryPosition(-1, -1);
                    }
                }
            }
            return pos;
        }

        /// <summary>
        /// determines if a mouse position is over a pattern or symbol palette entry and calculates the 
        /// coordinates(row,column) (in the ranges [0,ColumnCount) resp. [0,RowCount))
        /// of the entry relative to the display.
        /// </summary>
        /// 
        /// <param name="positionInDisplay">
        /// position of interest relative to the display
        /// </param>
        /// 
        /// <param name="pdp">
        /// all information concerning the layout of the display
        /// </param>
        /// 
        /// <returns></returns>
        /// 
        public static PaletteEntryPosition GetPaletteEntryPosition(Point positionInDisplay, PaletteDisplayParams pdp)
        {
            PaletteEntryPosition pos;
            pos = new PaletteEntryPosition();

            // The pitch is ButtonSize + MinDistance. With 20 and 1, x = 45 gives column 2, whose
            // left edge is 43, so it is a hit. x = 0 gives column 0, whose left edge is 1, so the
            // leading gap is a miss.
            int column = positionInDisplay.X / (pdp.ButtonSize + pdp.MinDistance);
            Point ptPalEntryPos = GetPaletteEntryPosition(0, column, pdp);
            if (positionInDisplay.X >= ptPalEntryPos.X && positionInDisplay.X <= ptPalEntryPos.X + pdp.ButtonSize)
            {
                pos.Column = column;
            }
            else
            {
                return new PaletteEntryPosition(-1, -1);
            }

            int row = positionInDisplay.Y / (pdp.ButtonSize + pdp.MinDistance);
            ptPalEntryPos = GetPaletteEntryPosition(row, 0, pdp);
            if (row < pdp.RowCount && positionInDisplay.Y >= ptPalEntryPos.Y && positionInDisplay.Y <= ptPalEntryPos.Y + pdp.ButtonSize)
            {
                pos.Row = row;
            }
            else
            {
                return new PaletteEntryPosition(-1, -1);
            }

            return pos;
        }

        /// <summary>
        /// calculates the upper left corner of a palette entry relative to the display
        /// using the actual layout of the display
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <returns></returns>
        public static Point GetColorPosition(int row, int column, PaletteDisplayParams pdp)
        {
            Point pt;
            pt = new Point();

            if (DisplayMode == PaletteDisplayMode.DistributeEntries)
            {
                if (pdp.FitHorizontal)
                {
                    // These formulas define where entries are drawn, and the hit tests in
                    // GetColorPosition(Point, pdp) invert them.
                    pt.X = (column + 1) * pdp.MinDistance + column * pdp.ButtonSize;
                    pt.Y = pdp.MinDistance + row * pdp.ButtonSize + row * pdp.FillDistance;
                }
                else
                {
                    pt.X = pdp.MinDistance + column * pdp.ButtonSize + column * pdp.FillDistance;
                    pt.Y = (row + 1) * pdp.MinDistance + row * pdp.ButtonSize;
                }
            }
            else
            {
                if (pdp.FitHorizontal)
                {
                    pt.X = (column + 1) * pdp.MinDistance + column * pdp.ButtonSize;
                    pt.Y = pdp.FillDistance + row * pdp.ButtonSize + row * pdp.MinDistance;
                }
                else
                {
                    pt.X = pdp.FillDistance + column * pdp.ButtonSize + column * pdp.MinDistance;
                    pt.Y = (row + 1) * pdp.MinDistance + row * pdp.ButtonSize;
                }
            }

            return pt;
        }

        /// <summary>
        /// calculates the upper left corner of a pattern resp. symbol palette entry relative to the display
        /// using the actual layout of the display
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <returns></returns>
        public static Point GetPaletteEntryPosition(int row, int column, PaletteDisplayParams pdp)
        {
            Point pt = new Point();
            // Every entry is preceded by one MinDistance gap, so column 2 with MinDistance 1 and
            // ButtonSize 20 starts at x = 43.
            pt.X = (column + 1) * pdp.MinDistance + column * pdp.ButtonSize;
            pt.Y = (row + 1) * pdp.MinDistance + row * pdp.ButtonSize;
            return pt;
        }


        /// <summary>
        /// creates an appropriate display params struct for a whole color palette
        /// </summary>
        /// <param name="displaySize"></param>
        /// <param name="palette"></param>
        /// <returns></returns>
        public static PaletteDisplayParams CreateColorPaletteDisplayParams(Size displaySize, ArrayList palette)
        {
            PaletteDisplayParams pdp = new PaletteDisplayParams();

            pdp.RowCount = palette.Count;
            // Here the palette is a list of rows, each an ArrayList. The column count comes from
            // the first row, and an empty palette gives zero columns.
            pdp.ColumnCount = (palette.Count > 0) ? ((ArrayList)palette[0]).Count : 0;
            pdp.MinDistance = 0;
            // With MinDistance 0 the width is split evenly: 200 px over 12 columns is 16.67,
            // rounded to 17.
            pdp.ButtonSize = (int)Math.Round((float)(displaySize.Width - (pdp.ColumnCount + 1) * pdp.MinDistance) / (float)pdp.ColumnCount);
            pdp.FitHorizontal = true;
            pdp.FillDistance = 0;

            return pdp;
        }

        /// <summary>
        /// creates an appropriate display params struct for a color palette
        /// </summary>
        public static PaletteDisplayParams CreatePaletteDisplayParams(Size displaySize, ArrayList palette)
        {
            PaletteDisplayParams pdp = new PaletteDisplayParams();

            // The palette has a fixed five columns. The row count uses truncating division, so 12
            // entries give 2 rows and the last two entries are not counted.
            pdp.ColumnCount = 5;
            pdp.RowCount = palette.Count / pdp.ColumnCount;
            pdp.MinDistance = 1;
            // For a 200 px width: (200 - 6) / 5 = 38.8, rounded to 39.
            pdp.ButtonSize = (int)Math.Round((float)(displaySize.Width - (pdp.ColumnCount + 1) * pdp.MinDistance) / (float)pdp.ColumnCount);
            pdp.FitHorizontal = true;
            pdp.FillDistance = 0;

            return pdp;
        }

        /// <summary>
        /// creates an appropriate display params struct for a symbol palette
        /// </summary>
        public static PaletteDisplayParams CreateSymbolPaletteDisplayParams(Size displaySize, ArrayList palette)
        {
            PaletteDisplayParams pdp = new PaletteDisplayParams();

            pdp.ColumnCount = 7;
            // Rounding up counts a partial last row: 15 symbols give (15 + 6) / 7 = 3 rows.
            pdp.RowCount = (palette.Count + pdp.ColumnCount - 1) / pdp.ColumnCount;
            /* Bugfix Symbole ueberlappen: das min. Abstand zwischen 2 Palettaelementen muss 1 sein
             *  und nicht 0 - ausserdem MinDistance bei der Bildschymbolgroessen-Errechnung beruecksichtigen */
            pdp.MinDistance = 1;
            // For a 200 px width: (200 - 8) / 7 = 27.4, rounded to 27.
            pdp.ButtonSize = (int)Math.Round(
                (float)(displaySize.Width - (pdp.ColumnCount + 1) * pdp.MinDistance) / (float)pdp.ColumnCount);
            pdp.FitHorizontal = true;
            pdp.FillDistance = 0;

            return pdp;
        }


        /// <summary>
        /// gets a gradient color to a specific palette entry
        /// </summary>
        /// 
        /// <param name="row">line of the palette entry - must be in the range [0,PaletteDisplayParams.RowCount)</param>
        /// <param name="column">column of the palette entry - must be in the range [0,PaletteDisplayParams.ColumnCount)</param>
        /// <param name="palette">the palette from which to get the entry - should be the same as the param list for the PaletteDisplayParams instance</param>
        /// <param name="pdp">the display parameters of the palette</param>
        /// 
        /// <exception cref="System.ArgumentOutOfRangeException">raised if pdp.ColumnCount * row + column >= palette.Count</exception>
        ///
        /// <returns>a gradient color - appropriate for a color array available for the pdp</returns>
        public static RgBrush GetGradient(int row, int column, ArrayList palette, PaletteDisplayParams pdp)
        {
            // Entries are stored flat in row-major order: with 5 columns, row 2, column 3 is entry
            // 13.
            return (RgBrush)palette[row * pdp.ColumnCount + column];
        }

        public static RgBrush GetPattern(int row, int column, ArrayList palette, PaletteDisplayParams pdp)
        {
            return (RgBrush)palette[row * pdp.ColumnCount + column];
        }

        public static RgSymbol GetSymbol(int row, int column, ArrayList palette, PaletteDisplayParams pdp)
        {
            int index = row * pdp.ColumnCount + column;

            // Cells past the last symbol return null, e.g. cells 15 to 20 of a 15-symbol, 3-row
            // grid.
            return index < palette.Count ? (RgSymbol)palette[index] : null;
        }

        public static void SetSymbol(int row, int column, ArrayList palette, PaletteDisplayParams pdp, RgSymbol symbol)
        {
            // A clone is stored rather than the caller's instance. A cell past the last symbol
            // appends the clone to the end of the list.
            int index = row * pdp.ColumnCount + column;
            if (index < palette.Count)
            {
                palette[index] = symbol.Clone();
            }
            else
            {
                palette.Add(symbol.Clone());
            }
            RefreshDockableSymbolControl();
        }

        public static void RemoveSymbol(int row, int column, ArrayList palette, PaletteDisplayParams pdp)
        {
            int index = row * pdp.ColumnCount + column;

            if (index < palette.Count)
            {
                // RemoveAt shifts every later symbol one cell back in row-major order. The symbol
                // control is refreshed only when something was removed.
                palette.RemoveAt(index);
                RefreshDockableSymbolControl();
            }
        }

        public static void RefreshDockableSymbolControl()
        {
            // The MDI parent must be a frmMain, otherwise the cast throws.
            frmMain mainForm = (frmMain)GuiComponentAccessor.Instance.MdiParent;

            mainForm.SymbolControl.init();
        }



    }
}
