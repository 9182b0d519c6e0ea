/*
 * Renders a table layout element into a PDF page through the report graphics API. It works out the
 * table's height from the stored row heights and its inner width from the element rectangle. It
 * then draws, in order, an optional shadow, the table background, each cell's fill and text, the
 * vertical grid lines and finally the horizontal grid lines, so the lines end up on top. The
 * vertical-line pass records the format used at each row and column boundary, and the horizontal
 * pass reads that record to stretch its lines over the joints. The text for each cell comes from a
 * fixed text matrix, from TOC headings or from the assigned data layer, depending on the data
 * source mode.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;
using Infragistics.Documents.Reports.Graphics;
using Infragistics.Documents.Reports.Utils;
using Brush = Infragistics.Documents.Reports.Graphics.Brush;
using Font = Infragistics.Documents.Reports.Graphics.Font;
using Pen = Infragistics.Documents.Reports.Graphics.Pen;
using Point = System.Drawing.Point;
using Color = System.Drawing.Color;

namespace SymeLor.GeoMarketing.Backend
{
	/// <summary>
	/// Layout element to display a list of names (of districts or whatever). The element
	/// is filled from a data layer using a column name. The list control displays the
	/// content of the column. The list may have multiple columns.
	/// </summary>
	public partial class TableElement : FilledLayoutElement, ITableElement
	{
		/// <summary>
		/// Draws the table only when its data source is available: either the mode needs no layer,
		/// or the layer exists and is not disposed, and in MapColumns mode a live map layer is also
		/// needed. Any graphics state changed here is undone by the matching RestoreState at the
		/// end.
		/// </summary>
		protected internal override void DrawPdf(IGraphics igraphics, Page activePage,
						      int mapDpi, FileBuffer fileBuffer, EventProgressParam epp)
		{
			// The progress step is fired and cancellation is checked before any graphics state is
			// saved, so a cancelled export returns without leaving an unbalanced SaveState.
			epp.FireStep();
			if (epp.Cancelled)
				return;
			epp.Progress.Value += 1;

			igraphics.SaveState ();

			// In Visibility mode a missing or disposed map layer is fetched again before the
			// checks below. If it still cannot be had, nothing is drawn.
			if (_dataSourceMode == TableDataSourceMode.MapColumns)
			{
				if (_mapLayer == null || _mapLayer.Disposed)
				{
					_mapLayer = GetMapLayer();
				}
			}

			if (_dataSourceMode == TableDataSourceMode.UneditableText ||
			    _dataSourceMode == TableDataSourceMode.AutomaticLayerKey ||
			    (_layer != null && !_layer.Disposed))
			{
				// Outside MapColumns mode this test always passes; in MapColumns mode drawing goes
				// on only if the map layer could be obtained above.
				if (_dataSourceMode != TableDataSourceMode.MapColumns ||
				    (_mapLayer != null && !_mapLayer.Disposed))
				{
					List<string[]> headings = null;

					List<int> tocCategoryKeys = new List<int>();
					// In AutomaticLayerKey mode each heading row belongs to one TOC entry, and
					// tocCategoryKeys keeps the entry keys in the same order. The key's index in
					// this list is the index of its heading row in the cell loop.
					if (_dataSourceMode == TableDataSourceMode.AutomaticLayerKey)
					{
						List<EntryInfo> dummy = null;
						headings = GetHeadings(out dummy, true);
						foreach (EntryInfo ei in dummy)
							tocCategoryKeys.Add(ei.Key);
					}

					// initialize cell brushes and cell fonts
					Brush[] cellColors = new Brush[_cellFormatTypes.Count];
					Font[] cellFonts = new Font[_cellFormatTypes.Count];
					Brush[] cellFontColors = new Brush[_cellFormatTypes.Count];
					// One brush, font and text brush is built per cell format, so cells index
					// these arrays by their format number instead of converting again for every
					// cell.
					for (int j = 0; j < _cellFormatTypes.Count; ++j)
					{
						cellColors[j] = PdfHelper.ToPdfBrush(_cellFormatTypes[j].brush, fileBuffer);
						cellFonts[j] = PdfHelper.ToPdfFont(_cellFormatTypes[j].font);
						cellFontColors[j] = PdfHelper.ToPdfBrush(_cellFormatTypes[j].font);
					}

					// sum up the current row heights to get the table height
					float[] rowHeights = _currentRowHeights.ToArray ();
					float tableHeight = 0.0f;
					for (int j = 0; j < rowHeights.Length; ++j)
					{
						tableHeight += rowHeights[j];
					}
					// One padding is added at the top and one at the bottom. Example: rows of 20
					// and 15 with padding 3 give 35 + 6 = 41.
					tableHeight += 2.0f * _cellPadding;

					// Layout Y grows upward, so the bottom edge is the top minus the table height.
					RECTANGLE rct = new RECTANGLE(_rect.Left,
								      _rect.Top,
								      _rect.Right,
								      _rect.Top - (int)tableHeight);

					// Each of the n columns takes 2 * padding of horizontal space, and one more 2
					// * padding is taken in all, leaving the width shared out by column weight.
					// Example: width 200, 3 columns, padding 3 gives 200 - 6 * 4 = 176. If the
					// padding alone exceeds the width, the result is negative and nothing is
					// drawn.
					float actualTableWidth = (float)(rct.AbsWidth - 2 * _cellPadding * (_columnWidths.Length + 1));

					if (actualTableWidth >= 0.0f)
					{
						// drawing shadow of matrix area
						if (_shadow.ShadowColor.A != 0)
						{
							// A shadow is drawn only when its colour is not fully transparent and
							// it is actually offset; otherwise it would be hidden under the table.
							if (_shadow.Offset.X != 0 || _shadow.Offset.Y != 0)
							{
								igraphics.SaveState();
								igraphics.Brush = PdfHelper.ToPdfBrush(_cellFormatTypes[_tableCellFormat].brush, _shadow);
								igraphics.Pen = PdfHelper.ToPdfPen(PenDescription.CreateInvisible(), _shadow);

								System.Drawing.RectangleF shadowRect = 
								PdfHelper.ToPdfCoords(rct, _shadow, _page);
								igraphics.DrawRectangle (shadowRect.X, shadowRect.Y, shadowRect.Width, shadowRect.Height,
									PaintMode.FillStroke);
								igraphics.RestoreState();
							}
						}
						igraphics.SaveState();

						// drawing matrix area
						System.Drawing.RectangleF cellRect = PdfHelper.ToPdfCoords(rct, _page);
						igraphics.Brush = cellColors[_tableCellFormat];
						igraphics.DrawRectangle (cellRect.X, cellRect.Y, cellRect.Width, cellRect.Height, PaintMode.Fill);
						igraphics.RestoreState();

						// Newline is the only delimiter, used to cut text down to its first line
						// when multi-line text is not supported.
						string[] delimiters = new string[] { "\n" };
						string currentText = string.Empty;
						float widthSum = 0.0f;
						for (int j = 0; j < _columnWidths.Length; ++j)
						{
							widthSum += _columnWidths[j];
						}
						// Column widths are treated as relative weights that add up to 1. Example:
						// widths 1, 2, 1 give 0.25, 0.5, 0.25.
						float[] normedWeights = new float[_columnWidths.Length];
						for (int j = 0; j < _columnWidths.Length; ++j)
						{
							normedWeights[j] = _columnWidths[j] / widthSum;
						}

						// keep track of cell format number, because cell format of Title row and column may
						// effect cell height (in case of different font sizes)
						float[] fontDescents = new float[_cellFormatTypes.Count];
						// Index of the first configured column that is a string column and neither
						// an owner nor an alternative owner column, or -1 if none. FetchText is
						// told whether the cell lies in this column.
						int 	layerIdColumn = -1;

						if (_dataSourceMode != TableDataSourceMode.UneditableText &&
						    _dataSourceMode != TableDataSourceMode.AutomaticLayerKey)
						{
							if (_layer != null && !_layer.Disposed)
							{
								for (int j = 0; j < _layerColumnIDs.Length; ++j)
								{
									IColumn col = _layer.GetColumnByID(_layerColumnIDs[j]);
									if (col != null)
									{
										if (col.Type == ColumnType.String &&
										    !col.IsOwnerColumn &&
										    !col.IsAlternativeOwnerColumn)
										{
											layerIdColumn = j;
											break;
										}
									}
								}
							}
						}

						float cy = 0.0f;
						// Row-major pass over all cells; cx and cy hold the summed column weights
						// and row heights already passed.
						for (int k = 0; k < _rowCellFormats.Length; ++k)
						{
							float cx = 0.0f;

							for (int l = 0; l < _columnWidths.Length; ++l)
							{
								int cellFormatNumber = GetCellFormatNumber_Impl(k, l);
								CellFormat cellFormat = GetCellFormat_Impl (cellFormatNumber);
								// A descent of zero marks a format whose value is not computed
								// yet. It is the font's cell descent divided by its em height,
								// scaled by the point size. Example: descent 400, em height 2000,
								// size 10 give 2.
								if (fontDescents[cellFormatNumber] == 0)
								{
									// prevent error when initializing again and again
									// this should happen only once during the redraw process.
									System.Drawing.Font fnt = new System.Drawing.Font (cellFormat.font.FontFamily, cellFormat.font.Size, cellFormat.font.Style);
									try
									{
										System.Drawing.FontFamily ff = fnt.FontFamily;
										try
										{
											fontDescents[cellFormatNumber] = cellFormat.font.Size * ff.GetCellDescent(cellFormat.font.Style) / ff.GetEmHeight(cellFormat.font.Style);
										}
										finally
										{
											if (ff != null)
												((IDisposable)ff).Dispose();
										}
									}
									finally
									{
										if (fnt != null)
											((IDisposable)fnt).Dispose();
									}
								}

								// Cell outline including padding. Example with the numbers above
								// (width 176, padding 3, weights 0.25/0.5/0.25): column 1 runs
								// from Left + 3 + 6 + 44 = Left + 53 to Left + 3 + 44 + 88 + 12 =
								// Left + 147.
								RECTANGLE cl = new RECTANGLE((int)(_cellPadding + rct.Left + l * 2 * _cellPadding + cx * actualTableWidth), 
											     (int)((-_cellPadding) + rct.Top - cy),
											     (int)(_cellPadding + rct.Left + cx * actualTableWidth + actualTableWidth * normedWeights[l] + (l + 1) * 2 * _cellPadding),
											     (int)((-_cellPadding) + rct.Top - cy - rowHeights[k]));

								// The text area is the outline inset by the padding on every side;
								// wrapping and alignment use this rectangle.
								RECTANGLE effectiveCellRect = new RECTANGLE((int)(cl.Left + _cellPadding),
													    (int)(cl.Top - _cellPadding),
													    (int)(cl.Right - _cellPadding),
													    (int)(cl.Bottom + _cellPadding));

								// setting cell colors
								igraphics.SaveState();
								igraphics.Brush = cellColors[cellFormatNumber];
								System.Drawing.RectangleF cellOutline = PdfHelper.ToPdfCoords(cl, _page);
								igraphics.DrawRectangle (cellOutline.X, cellOutline.Y, cellOutline.Width, cellOutline.Height,
									PaintMode.Fill);
								igraphics.RestoreState ();

								Point textPosition = new Point (0, 0);

								if (_dataSourceMode == TableDataSourceMode.UneditableText)
								{
									currentText = _textMatrix[k][l];
								}
								else if (_dataSourceMode == TableDataSourceMode.AutomaticLayerKey)
								{
									int tocEntryIndex = tocCategoryKeys.IndexOf (_tocEntryInfos[k].Key);
									// A single entry with key -1 is a special case that always
									// takes the first heading row. An entry whose key has no
									// heading row shows an empty cell.
									if (k == 0 && _tocEntryInfos.Length == 1 && _tocEntryInfos[0].Key == -1)
									{
										currentText = headings[0][l];
									} 
									else if (tocEntryIndex < 0)
									{
										currentText = string.Empty;
									}
									else
									{
										currentText = headings[tocEntryIndex][l];
									}
								}
								else
								{
									if (_dataSourceMode == TableDataSourceMode.MapColumns && _mapLayer == null)
									{
										// PDF export needs a MapLayer object for extraction of format info
										_mapLayer = GetMapLayer();
									}
									if (_layer == null || _layer.Disposed ||
									    (_dataSourceMode == TableDataSourceMode.MapColumns &&
									     (_mapLayer == null || _mapLayer.Disposed)))
									{
										currentText = string.Empty;
									}
									else
									{
										_layer.ReadLock();
										// Without transposition, a title row is shown only if
										// titles are on and the element is either the main element
										// or repeats titles. Row 0 then holds the column names,
										// and data rows are read one row earlier.
										if (_showTitles && !_isTransposed && (_isTitleRepeating || _isMainElement))
										{
											if (k == 0)
											{
												// doing title row
												IColumn ic = _layer.GetColumnByID(_layerColumnIDs[l]);
												if (ic == null)
												{
													currentText = string.Empty;
												}
												else
												{
													currentText = ic.Name;
												}
											}
											else
											{
												currentText = FetchText(k - 1, l, (l == layerIdColumn));
											}
										}
										else if (_showTitles && _isTransposed)
										{
											// With transposition, layer columns run down the rows:
											// column 0 holds the column names and data shifts one
											// column left.
											if (l == 0)
											{
												IColumn ic = _layer.GetColumnByID(_layerColumnIDs[k]);
												if (ic == null)
												{
													currentText = string.Empty;
												}
												else
												{
													currentText = ic.Name;
												}
											}
											else
											{
												currentText = FetchText(l - 1, k, (k == layerIdColumn));
											}
										}
										else if (_isTransposed)
										{
											currentText = FetchText(l, k, ((k == layerIdColumn)));
										}
										else
										{
											currentText = FetchText(k, l, (l == layerIdColumn));
										}
									}
								}

								// format string (e. g. break lines if single line guard is not active)
								if (_supportsMultiLineText)
								{
									if (_autoWrap)
										TextHelperClass.InsertAdditionalLineBreaks(ref currentText, cellFormat.font, effectiveCellRect.AbsWidth);
								}
								else if (currentText.Contains(delimiters[0]))
								{
									currentText = currentText.Split(delimiters, StringSplitOptions.None)[0];
								}

								// For top and bottom alignments the baseline sits below the top
								// edge (or above the bottom edge) by half the descent plus the
								// height of all lines and the padding between them. Example: size
								// 10, descent 2, two lines, padding 3 give Top - (1 + 20 + 3) =
								// Top - 24. The alignment then handed to DrawText is the vertical
								// mirror of the stored one, which pairs with the PDF coordinate
								// conversion.
								switch (cellFormat.alignment)
								{
									case ContentAlignment.BottomLeft:
										textPosition.X = effectiveCellRect.Left;
										{
											int lineNumber = GetLineNumber (currentText);
											textPosition.Y = effectiveCellRect.Bottom + 
													 (int)(0.5 * fontDescents[cellFormatNumber] +
													       lineNumber * cellFormat.font.Size + (lineNumber - 1) * _cellPadding);
										}
										cellFormat.alignment = ContentAlignment.TopLeft;
										break;
									case ContentAlignment.TopLeft:
										textPosition.X = effectiveCellRect.Left;
										{
											int lineNumber = GetLineNumber (currentText);
											textPosition.Y = effectiveCellRect.Top - 
													 (int)(0.5 * fontDescents[cellFormatNumber] +
													       lineNumber * cellFormat.font.Size + (lineNumber - 1) * _cellPadding);
										}
										cellFormat.alignment = ContentAlignment.BottomLeft;
										break;
									// Middle alignments use the vertical centre of the text area
									// and keep the stored alignment unchanged.
									case ContentAlignment.MiddleLeft:
										textPosition.X = effectiveCellRect.Left;
										textPosition.Y = (effectiveCellRect.Top + effectiveCellRect.Bottom) / 2;
										break;
									case ContentAlignment.BottomRight:
										textPosition.X = effectiveCellRect.Right;
										{
											int lineNumber = GetLineNumber (currentText);
											textPosition.Y = effectiveCellRect.Bottom + 
													 (int)(0.5 * fontDescents[cellFormatNumber] +
													       lineNumber * cellFormat.font.Size + (lineNumber - 1) * _cellPadding);
										}
										cellFormat.alignment = ContentAlignment.TopRight;
										break;
									case ContentAlignment.TopRight:
										textPosition.X = effectiveCellRect.Right;
										{
											int lineNumber = GetLineNumber (currentText);
											textPosition.Y = effectiveCellRect.Top - 
													 (int)(0.5 * fontDescents[cellFormatNumber] +
													       lineNumber * cellFormat.font.Size + (lineNumber - 1) * _cellPadding);
										}
										cellFormat.alignment = ContentAlignment.BottomRight;
										break;
									case ContentAlignment.MiddleRight:
										textPosition.X = effectiveCellRect.Right;
										textPosition.Y = (effectiveCellRect.Top + effectiveCellRect.Bottom) / 2;
										break;
									case ContentAlignment.BottomCenter:
										textPosition.X = (effectiveCellRect.Left + effectiveCellRect.Right) / 2;
										{
											int lineNumber = GetLineNumber (currentText);
											textPosition.Y = effectiveCellRect.Bottom + 
													 (int)(0.5 * fontDescents[cellFormatNumber] +
													       lineNumber * cellFormat.font.Size + (lineNumber - 1) * _cellPadding);
										}
										cellFormat.alignment = ContentAlignment.TopCenter;
										break;
									case ContentAlignment.TopCenter:
										textPosition.X = (effectiveCellRect.Left + effectiveCellRect.Right) / 2;
										{
											int lineNumber = GetLineNumber (currentText);
											textPosition.Y = effectiveCellRect.Top - 
													 (int)(0.5 * fontDescents[cellFormatNumber] + lineNumber *
													       cellFormat.font.Size + (lineNumber - 1) * _cellPadding);
										}
										cellFormat.alignment = ContentAlignment.BottomCenter;
										break;
									case ContentAlignment.MiddleCenter:
										textPosition.X = (effectiveCellRect.Left + effectiveCellRect.Right) / 2;
										textPosition.Y = (effectiveCellRect.Top + effectiveCellRect.Bottom) / 2;
										break;
								}

								igraphics.SaveState ();
								// Text is clipped to the cell outline, so long or unwrapped text
								// cannot spill into neighbouring cells.
								igraphics.SaveClip (cellOutline.X, cellOutline.Y, cellOutline.Width, cellOutline.Height);
								igraphics.Brush = cellFontColors[cellFormatNumber];
								igraphics.Font = cellFonts[cellFormatNumber];
								Infragistics.Documents.Reports.Graphics.Point txtBox = PdfHelper.ToPdfCoords (new Point[] { textPosition }, _page)[0];
								PdfHelper.DrawText (igraphics, cellFonts[cellFormatNumber], currentText, txtBox,
									cellFormat.alignment);
								igraphics.RestoreClip ();
								igraphics.RestoreState();

								// update horizontal starting position for next cell
								cx += normedWeights[l];
							}
							cy += rowHeights[k];
						}

						igraphics.SaveState ();
						// Each line format is cloned and limited to _space in width, and its arrow
						// heads are removed so the grid segments join flush. One format can give
						// several pens, all stroked over each other on the same segment.
						float[] lineWidths = new float[_lineFormatTypes.Count];
						bool[] invisibleLines = new bool[_lineFormatTypes.Count];
						Pen[][] linePens = new Pen[_lineFormatTypes.Count][];
						for (int f = 0; f < _lineFormatTypes.Count; ++f)
						{
							PenDescription bd = _lineFormatTypes[f];
							PenDescription newBd = bd.Clone ();
							invisibleLines[f] = newBd.IsInvisible;
							if (newBd.Size > _space)
							{
								newBd.Size = _space;
							}
							lineWidths[f] = newBd.Size;
							newBd.StartArrow.Length = 0f;
							newBd.StartArrow.Width = 0;
							newBd.StartArrow.Style = ArrowStyle.None;
							newBd.EndArrow.Length = 0f;
							newBd.EndArrow.Width = 0;
							newBd.EndArrow.Style = ArrowStyle.None;
							linePens[f] = PdfHelper.ToPdfPens (newBd);
						}

						// compute matrix of numbers that specify line formats of vertical table lines
						int[][] vLineFormats = new int[_rowCellFormats.Length][];
						// each table row consists of row height line and horizontal line at lower end
						for (int k = 0; k < _rowCellFormats.Length; ++k)
						{
							vLineFormats[k] = new int[_columnCellFormats.Length + 1];
						}

						cy = 0.0f;
						for (int k = 0; k < _rowCellFormats.Length; ++k)
						{
							float cx = 0.0f;

							// n columns have n + 1 vertical boundaries; cx is advanced only
							// between them, so the last boundary lies at the right edge.
							for (int l = 0; l < _columnWidths.Length + 1;
							     ++l)
							{
								Infragistics.Documents.Reports.Graphics.Point[] p = PdfHelper.ToPdfCoords (new Point[] { new Point (
									(int)(_cellPadding + rct.Left +
									      l * 2 * _cellPadding + 
									      cx * actualTableWidth), 
									(int)((-_cellPadding) + rct.Top - cy)), new Point (
									(int)(_cellPadding + rct.Left +
									      l * 2 * _cellPadding + 
									      cx * actualTableWidth),
									(int)((-_cellPadding) + rct.Top - cy - rowHeights[k]))}, _page);

								int formatNumber = GetVerticalLineFormatNumber_Impl (k, l);
								foreach (Pen pen in linePens[formatNumber])
								{
									igraphics.Pen = pen;
									igraphics.DrawLine (p[0].X, p[0].Y, p[1].X, p[1].Y);
								}
								vLineFormats[k][l] = formatNumber;

								if (l < _columnWidths.Length)
								{
									cx += normedWeights[l];
								}
							}
							if (k < rowHeights.Length)
							{
								cy += rowHeights[k];
							}
						}

						cy = 0.0f;
						// n rows have n + 1 horizontal lines; the guard on cy keeps the last line
						// at the bottom edge without reading past the row heights.
						for (int k = 0; k < _rowCellFormats.Length + 1; ++k)
						{
							float cx = 0.0f;

							for (int l = 0; l < _columnWidths.Length; ++l)
							{
								float halfOfAdjLeftVLineWidth = 0.0f;
								float halfOfAdjRightVLineWidth = 0.0f;

								// When there is no visible horizontal segment to the left, the
								// line's left end is pushed out by half the width of the thicker
								// vertical line meeting it, from the row above or below, so the
								// corner is closed.
								if (l - 1 < 0 ||
								    invisibleLines[GetHorizontalLineFormatNumber_Impl(k, l - 1)])
								{
									if (k - 1 >= 0 &&
									    vLineFormats[k - 1][l] >= 0)
									{
										halfOfAdjLeftVLineWidth = lineWidths[vLineFormats[k - 1][l]] / 2;
									}
									if (k < _rowCellFormats.Length &&
									    vLineFormats[k][l] >= 0)
									{
										halfOfAdjLeftVLineWidth =
											Math.Max(
												halfOfAdjLeftVLineWidth,
												lineWidths[vLineFormats[k][l]] / 2);
									}
								}

								// The same extension is applied at the right end, using the
								// vertical line at boundary l + 1.
								if (l + 1 >= _columnCellFormats.Length ||
								    invisibleLines[GetHorizontalLineFormatNumber_Impl(k, l + 1)])
								{
									if (k - 1 >= 0 &&
									    vLineFormats[k - 1][l + 1] >= 0)
									{
										halfOfAdjRightVLineWidth = lineWidths[vLineFormats[k - 1][l + 1]] / 2;
									}
									if (k < _rowCellFormats.Length &&
									    vLineFormats[k][l + 1] >= 0)
									{
										halfOfAdjRightVLineWidth =
											Math.Max(
												halfOfAdjRightVLineWidth,
												lineWidths[vLineFormats[k][l + 1]] / 2);
									}
								}

								// Both endpoints sit at the same Y; the X values are the cell
								// edges from the cell loop, widened by the half line widths worked
								// out above.
								Infragistics.Documents.Reports.Graphics.Point[] p = PdfHelper.ToPdfCoords (new Point[] { new Point (
									(int)((-halfOfAdjLeftVLineWidth) +
									      _cellPadding + rct.Left + l * 2 * _cellPadding + cx * actualTableWidth), 
									(int)((-_cellPadding) + rct.Top - cy)), new Point (
									(int)(halfOfAdjRightVLineWidth + _cellPadding +
									      rct.Left + actualTableWidth * normedWeights[l] + (l + 1) * 2 * _cellPadding + cx * actualTableWidth),
									(int)((-_cellPadding) + rct.Top - cy))}, _page);

								int formatNumber = GetHorizontalLineFormatNumber_Impl (k, l);
								foreach (Pen pen in linePens[formatNumber])
								{
									igraphics.Pen = pen;
									igraphics.DrawLine (p[0].X, p[0].Y, p[1].X, p[1].Y);
								}

								cx += normedWeights[l];
							}
							if (k < rowHeights.Length)
							{
								cy += rowHeights[k];
							}
						}

						igraphics.RestoreState ();
					}
				}
			}

			igraphics.RestoreState ();
		}

		/// <summary>
		/// Draws, inside the element's clip, an icon marking a table element whose layer is not
		/// usable. The icon is shown only while interactive extras are wanted and the drawing is
		/// not direct.
		/// </summary>
		private void DrawErrorSymbol(DrawManager drawManager,
					     LayoutDisplayContext dc,
					     bool directDraw,
					     bool drawInteractiveExtras)
		{
			// here the Layout Element is not visible
			drawManager.SetInternalLayoutClip(_rect);

			if (drawInteractiveExtras && !directDraw)
			{
				// here is the central point of the logic: if the layer is not correctly assigned draw a symbol
				// that indicates that the configuration of the element is broken.
				RECTANGLE elementBBox = dc.FromLayoutToClipBoxPixel(_rect);
				Point pt = new Point((elementBBox.Left + elementBBox.Right) / 2, (elementBBox.Top + elementBBox.Bottom) / 2);
				// The image is placed 24 pixels left of and above the element's centre in clip-box
				// pixel coordinates.
				pt.X -= 24;
				pt.Y -= 24;

				// The icon bytes are wrapped in a read-only stream that is disposed once the image
				// is drawn.
				using (MemoryStream ms = new MemoryStream(Tools.GetMissingTableIcon(), false))
				{
					drawManager.DrawPixelImage(ms, pt, 255, Color.Transparent, Color.Red, Color.Red);
				}
			}
		}
	}

}
