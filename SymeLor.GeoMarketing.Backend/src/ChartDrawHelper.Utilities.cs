/*
 * Draws the text labels that sit beside a chart or along its axis, and converts a chart's centre
 * point to an aligned anchor. Both drawing methods first bring the label font size from geo or
 * layout units down to pixels, then derive one pixel position per label and pass each string to
 * the draw manager. The offsets in ChartHelper select the font, brushes and pens for those draw
 * calls. DrawChartLabel stacks rows next to an anchor and can add a marker column.
 * DrawChartAxisLabel spreads labels along one edge of the chart rectangle, with a slot layout
 * chosen by chart type.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

using SymeLor.GeoMarketing.Backend.Renderers;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
	internal partial class ChartDrawHelper {
		#region Chart Utilities
		
		private static readonly ChartType[] OBJECT_REPLACES_COLUMN_TYPES = {
			ChartType.RectangleRegular_Hard, ChartType.RectangleRegular_Soft, ChartType.RectangleRegular_Hard_Edge, ChartType.RectangleRegular_Glass,
			ChartType.BarsPyramid, ChartType.BarsCone, ChartType.BarsPyramidFrustum, ChartType.BarsConeFrustum,
			ChartType.Stack2D, ChartType.StackBox, ChartType.StackCylinder, ChartType.StackPyramid,
			ChartType.StackCone, ChartType.StackPyramidFrustum, ChartType.StackConeFrustum
		};
		
		/// <summary>
		/// sin(π/3) ≈ 0.866, the ratio of an equilateral triangle's height to its side.
		/// </summary>
		private static readonly float SIN_PI_3 = (float)Math.Sin(Math.PI / 3);
		
		/// <summary>
		/// Per-chart offsets passed as the font, brush and pen arguments of the draw manager calls;
		/// label i's swatch uses brush BrushOffset + i.
		/// </summary>
		private class ChartHelper {
			public int BrushOffset;
			public int PenOffset;
			public int FontOffset;
			public object AdditionalCache;
		}
		
		private class StarChartHelper {
			public float[] ScaledValueCache;
			public PointF[] PointBuffer;
			public Matrix Matrix;
		}
		
		/// <summary>
		/// None reserves no marker column; Brushes and Symbols draw one square per label row; XYZ
		/// draws a fixed set of up to three lines in the first rows.
		/// </summary>
		private enum ChartLabelPrefix {
			None,
			Brushes,
			Symbols,
			XYZ
		}
		
		/// <summary>
		/// Draws one row per label in a vertical stack beside the anchor, at the side named by
		/// cd.LabelPosition, then draws the prefix markers in a column between the chart and the
		/// text.
		/// </summary>
		private void DrawChartLabel(ChartHelper chartHelper, decimal[,] values, Column[] columns, PairOf<int> valueCounts, ref ChartDescription cd, PointF anchor, SizeF chartSize, ChartLabelPrefix prefix, string[] objectNames) {
			FontDescription labelFont = cd.LabelFont;
			// The two steps cascade, so a Geo size goes to layout and then to pixels; the
			// converted size only sets row spacing, since the text itself is drawn with
			// chartHelper.FontOffset.
			if (labelFont.Fixation == SizeFixationType.Geo) {
				labelFont.Size = (float) Map.GeoToLayout(_drawManager.Transformation, labelFont.Size);
				labelFont.Fixation = SizeFixationType.Layout;
			}
			if (labelFont.Fixation == SizeFixationType.Layout) {
				labelFont.Size = _drawManager.LDC.FromLayoutToClipBoxPixel(new SizeF(labelFont.Size, labelFont.Size)).Height;
				labelFont.Fixation = SizeFixationType.Pixel;
			}
			// Each row is 1/0.9 of the font size, so a 9 px font gives 10 px rows and the text
			// fills 90% of a row.
			float labelHeight = labelFont.Size / 0.9f;
			// The marker column is a square one row high.
			float labelWidth = labelHeight;   // for prefixes
			
			int valueCount;
			// Values labels every cell, Objects one per object, anything else one per column; with
			// 3 columns and 4 objects that is 12, 4 or 3 rows.
			switch (cd.LabelType) {
				case ChartLabelType.Values:
					valueCount = valueCounts[0] * valueCounts[1];
					break;
				case ChartLabelType.Objects:
					valueCount = valueCounts[1];
					break;
				default:
					valueCount = valueCounts[0];
					break;
			}
			
			// After this switch anchor.Y is the top of the stack, and row i is centred at anchor.Y
			// + (i + 0.5) * labelHeight.
			switch (cd.LabelPosition) {
				case ChartLabelPosition.Top: {
					// Top and Bottom shift the stack by 10% of the chart height. Top also moves
					// by the whole stack height so the stack ends above the anchor (pixel Y grows
					// downward).
					anchor.Y -= 0.1f * chartSize.Height;
					anchor.Y -= valueCount * labelHeight;
					break;
				}
				case ChartLabelPosition.Bottom: {
					anchor.Y += 0.1f * chartSize.Height;
					break;
				}
				// Left and Right centre the stack on the anchor: 4 rows of 10 px move it up by 20
				// px.
				case ChartLabelPosition.Left: {
					anchor.X -= 0.1f * chartSize.Width;
					if (prefix != ChartLabelPrefix.None) {
						// On the left, the marker column goes between the chart and the text, so
						// the text starts one marker width further out.
						anchor.X -= labelWidth;
					}
					anchor.Y -= 0.5f * valueCount * labelHeight;
					break;
				}
				case ChartLabelPosition.Right: {
					anchor.X += 0.1f * chartSize.Width;
					anchor.Y -= 0.5f * valueCount * labelHeight;
					break;
				}
			}
			
			// This places the marker 0.1 marker width from the text: on the left the text moves
			// 0.1 further out, and elsewhere it starts 1.1 widths past the marker column's left
			// edge.
			if (prefix != ChartLabelPrefix.None) {
				if (cd.LabelPosition == ChartLabelPosition.Left) {
					anchor.X -= 0.1f * labelWidth;
				}
				else {
					anchor.X += 1.1f * labelWidth;
				}
			}
			
			for (int i = 0; i < valueCount; i++) {
				string label;
				switch (cd.LabelType) {
					case ChartLabelType.Values: {
						// Cells are visited column by column: with 4 objects, i = 6 gives column
						// 1, object 2.
						int ca = i / valueCounts[1];
						int ce = i % valueCounts[1];
						// Without a Column for this index, the raw decimal is printed with no
						// prefix, format or suffix.
						if (columns != null && columns.Length > ca && columns[ca] != null) {
							label = columns[ca].Prefix + columns[ca].Format(values[ca, ce]) + columns[ca].Suffix;
						}
						else {
							label = values[ca, ce].ToString();
						}
						break;
					}
					case ChartLabelType.Objects:
						// A non-null objectNames must hold at least valueCount entries; missing
						// names fall back to 1-based numbers.
						label = (objectNames == null || objectNames[i] == null) ? (i + 1).ToString() : objectNames[i];
						break;
					default: {
						// Caption priority is an explicit caption, then the column name, then a
						// 1-based number.
						if (cd.ColumnCaptions != null && cd.ColumnCaptions.Length > i && cd.ColumnCaptions[i] != null) {
							label = cd.ColumnCaptions[i];
						}
						else if (columns != null && columns.Length > i && columns[i] != null) {
							label = columns[i].Name;
						}
						else {
							label = (i + 1).ToString();
						}
						break;	
					}
				}
				
				// Rounded to whole pixels at the vertical centre of row i.
				Point anchorPixel = new Point((int) Math.Round(anchor.X), (int) Math.Round(anchor.Y + (i + 0.5f) * labelHeight));
				if (cd.LabelPosition == ChartLabelPosition.Left) {
					_drawManager.DrawTextAtPixelPoint(anchorPixel, anchorPixel, 0, label, ContentAlignment.MiddleLeft, ContentAlignment.MiddleRight, chartHelper.FontOffset, -1);
				}
				else {
					_drawManager.DrawTextAtPixelPoint(anchorPixel, anchorPixel, 0, label, ContentAlignment.MiddleRight, ContentAlignment.MiddleLeft, chartHelper.FontOffset, -1);
				}
			}
			
			// Undoes the text shift so anchor.X is again the left edge of the marker column.
			if (prefix != ChartLabelPrefix.None) {
				if (cd.LabelPosition == ChartLabelPosition.Left) {
					anchor.X += 0.1f * labelWidth;
				}
				else {
					anchor.X -= 1.1f * labelWidth;
				}
			}
			switch (prefix) {
				case ChartLabelPrefix.Brushes: {
					for (int i = 0; i < valueCount; i++) {
						// Each swatch is inset by 5% of the cell on each side and filled with the
						// label's own brush, outlined with PenOffset.
						_drawManager.DrawPixelRectangle(new PointF(anchor.X + 0.05f * labelWidth, anchor.Y + (i + 0.05f) * labelHeight), 0.9f * labelWidth, 0.9f * labelHeight, chartHelper.BrushOffset + i, chartHelper.PenOffset);
					}
					break;
				}
				case ChartLabelPrefix.Symbols: {
					for (int i = 0; i < valueCount; i++) {
						_drawManager.DrawPixelSymbolRectangle(new PointF(anchor.X + 0.05f * labelWidth, anchor.Y + (i + 0.05f) * labelHeight), 3, 0.9f * labelWidth, 0.9f * labelHeight, -1, -1);
					}
					break;
				}
				// These lines are tied to rows 0, 1 and 2 rather than to a loop; the third line
				// appears only when there are exactly three rows.
				case ChartLabelPrefix.XYZ: {
					_drawManager.DrawPixelLine(new PointF(anchor.X + 0.1f * labelWidth, anchor.Y + 0.5f * labelHeight), new PointF(anchor.X + 0.9f * labelWidth, anchor.Y + 0.5f * labelHeight), chartHelper.PenOffset + 1);
					_drawManager.DrawPixelLine(new PointF(anchor.X + 0.5f * labelWidth, anchor.Y + 1.9f * labelHeight), new PointF(anchor.X + 0.5f * labelWidth, anchor.Y + 1.1f * labelHeight), chartHelper.PenOffset + 1);
					if (valueCount == 3) {
						_drawManager.DrawPixelLine(new PointF(anchor.X + 0.2f * labelWidth, anchor.Y + 2.8f * labelHeight), new PointF(anchor.X + 0.8f * labelWidth, anchor.Y + 2.2f * labelHeight), chartHelper.PenOffset + 1);
					}
					break;
				}
			}
		}
		
		/// <summary>
		/// Computes each label's position along one chart edge, spacing them by chart type and slot
		/// counts, and draws them; labels under or over the chart are rotated 315°.
		/// </summary>
		private void DrawChartAxisLabel(ChartHelper chartHelper, SizeF maxSize, decimal[,] values, Column[] columns, PairOf<int> valueCounts, int stepCount, int groupSize, ref ChartDescription cd, RectF chartRect, string[] objectNames) {
			ChartFaceDirection effDir = cd.FaceDirection;
			// Regular cylinders always take their labels along the bottom, whatever the face
			// direction.
			if (cd.Type == ChartType.CylinderRegular || cd.Type == ChartType.CylinderRegular_Edge) {
				effDir = ChartFaceDirection.Up;
			}
			// chartRect is passed by ref, so any adjustment here affects all positions derived
			// below.
			AdjustRectangleForBase_Pixel(ref chartRect, effDir, cd, stepCount);
			FontDescription labelFont = cd.LabelFont;
			if (labelFont.Fixation == SizeFixationType.Geo) {
				labelFont.Size = (float) Map.GeoToLayout(_drawManager.Transformation, labelFont.Size);
				labelFont.Fixation = SizeFixationType.Layout;
			}
			if (labelFont.Fixation == SizeFixationType.Layout) {
				labelFont.Size = _drawManager.LDC.FromLayoutToClipBoxPixel(new SizeF(labelFont.Size, labelFont.Size)).Height;
				labelFont.Fixation = SizeFixationType.Pixel;
			}
			float labelWidth = labelFont.Size / 0.9f;
			
			PointF startLabel = new PointF();
			
			// startX..endX spans the labelled edge, horizontal for Up/Down and vertical for
			// Left/Right; startLabel gives the cross-axis coordinate, 5% of maxSize outside the
			// rectangle.
			float startX = 0f, endX = 0f;
			switch (effDir) {
				case ChartFaceDirection.Up: {
					startX = chartRect.Left;
					endX = chartRect.Right;
					startLabel.X = chartRect.Left + 0.5f * labelWidth;
					startLabel.Y = chartRect.Bottom + 0.05f * maxSize.Height;
					break;
				}
				case ChartFaceDirection.Down: {
					startX = chartRect.Left;
					endX = chartRect.Right;
					startLabel.X = chartRect.Left - 0.5f * labelWidth;
					startLabel.Y = chartRect.Top - 0.05f * maxSize.Height;
					break;
				}
				case ChartFaceDirection.Right: {
					startX = chartRect.Top;
					endX = chartRect.Bottom;
					startLabel.X = chartRect.Right + 0.05f * maxSize.Width;
					startLabel.Y = chartRect.Top;
					break;
				}
				case ChartFaceDirection.Left: {
					startX = chartRect.Top;
					endX = chartRect.Bottom;
					startLabel.X = chartRect.Left - 0.05f * maxSize.Width;
					startLabel.Y = chartRect.Top;
					break;
				}
			}
			
			List<float> absolutePositions = new List<float>();
			List<string> labels = new List<string>();
			// Each branch adds one position per label, so labels[i] and absolutePositions[i] stay
			// paired.
			switch (cd.Type) {
				case ChartType.CylinderRegular:
				case ChartType.CylinderRegular_Edge: {
					// One label per column, centred in equal slices: a 100 px edge with 4 columns
					// gives 12.5, 37.5, 62.5 and 87.5.
					for (int i = 0; i < valueCounts[0]; i++) {
						switch (cd.XAxisLabelType) {
							case ChartLabelType.Captions: {
								if (cd.ColumnCaptions != null && cd.ColumnCaptions.Length > i && cd.ColumnCaptions[i] != null) {
									labels.Add(cd.ColumnCaptions[i]);
								}
								else if (columns != null && columns.Length > i && columns[i] != null) {
									labels.Add( columns[i].Name );
								}
								else {
									// An empty label still keeps its slot, so positions stay
									// aligned with labels.
									labels.Add( ""  );
								}
								break;
							}
							case ChartLabelType.Values: {
								if (columns != null && columns.Length > i && columns[i] != null) {
									labels.Add(columns[i].Prefix + columns[i].Format(values[i, 0]) + columns[i].Suffix);
								}
								else {
									labels.Add(values[i, 0].ToString());
								}
								break;
							}
							case ChartLabelType.Objects: {
								labels.Add("");
								break;
							}
						}
						absolutePositions.Add(startX + (endX - startX) * (i + 0.5f) / valueCounts[0]);
					}
					break;
				}
				case ChartType.RectangleStacked100:
				case ChartType.RectangleStacked100_Edge:
				case ChartType.RectangleStacked:
				case ChartType.RectangleStacked_Edge:
				case ChartType.CylinderStacked100:
				case ChartType.CylinderStacked100_Edge:
				case ChartType.CylinderStacked:
				case ChartType.CylinderStacked_Edge: {
					// Each object's group takes groupSize slots plus one gap slot out of
					// stepCount: with groupSize 3 and stepCount 8, object 1, column 0 sits at
					// 4.5/8 of the edge.
					for (int i = 0; i < valueCounts[1]; i++) {
						for (int j = 0; j < valueCounts[0]; j++) {
							switch (cd.XAxisLabelType) {
								case ChartLabelType.Captions: {
									if (cd.ColumnCaptions != null && cd.ColumnCaptions.Length > j && cd.ColumnCaptions[j] != null) {
										labels.Add(cd.ColumnCaptions[j]);
									}
									else if (columns != null && columns.Length > j && columns[j] != null) {
										labels.Add( columns[j].Name );
									}
									else {
										labels.Add( "" );
									}
									absolutePositions.Add(startX + (endX - startX) * (i * (groupSize + 1) + j + 0.5f) / stepCount);
									break;
								}
								case ChartLabelType.Values: {
									if (columns != null && columns.Length > j && columns[j] != null) {
										labels.Add(columns[j].Prefix + columns[j].Format(values[j, i]) + columns[j].Suffix);
									}
									else {
										labels.Add(values[j, i].ToString());
									}
									absolutePositions.Add(startX + (endX - startX) * (i * (groupSize + 1) + j + 0.5f) / stepCount);
									break;
								}
								case ChartLabelType.Objects: {
									// Only one label per group, centred over its groupSize slots.
									if (j == 0) {
										if (objectNames != null && objectNames[i] != null) {
											labels.Add(objectNames[i]);
										}
										else {
											labels.Add("");
										}
										absolutePositions.Add(startX + (endX - startX) * (i * (groupSize + 1) + 0.5f * groupSize) / stepCount);
									}
									break;
								}
							}
						}
					}
					break;
				}
				case ChartType.CylinderScaled_Soft:
				case ChartType.CylinderScaled_Hard:
				case ChartType.CylinderScaled_Hard_Edge:
				case ChartType.CubeScaled_Soft:
				case ChartType.CubeScaled_Hard:
				case ChartType.CubeScaledTilted_Soft:
				case ChartType.CubeScaledTilted_Hard: {
					// Each object takes one slot with a gap after it, so object i sits at slot 2i
					// + 0.5; Values shows the object's total over all columns.
					for (int i = 0; i < valueCounts[1]; i++) {
						switch (cd.XAxisLabelType) {
							case ChartLabelType.Captions: {
								labels.Add("");
								break;
							}
							case ChartLabelType.Values: {
								decimal sum = 0;
								for (int j = 0; j < valueCounts[0]; j++) {
									sum += values[j, i];
								}
								labels.Add(sum.ToString());
								break;
							}
							case ChartLabelType.Objects: {
								if (objectNames != null && objectNames[i] != null) {
									labels.Add(objectNames[i]);
								}
								else {
									labels.Add("");
								}
								break;
							}
						}
						absolutePositions.Add(startX + (endX - startX) * (2 * i + 0.5f) / stepCount);
					}
					break;
				}
			}

			for (int i = 0; i < labels.Count; i++) {
				PointF anchorOffset = startLabel;
				// Only the along-edge coordinate changes; the distance from the chart comes from
				// startLabel.
				switch (effDir) {
					case ChartFaceDirection.Up:
					case ChartFaceDirection.Down: {
						anchorOffset.X = absolutePositions[i];
						break;
					}
					case ChartFaceDirection.Right: 
					case ChartFaceDirection.Left: {
						anchorOffset.Y = absolutePositions[i];
						break;
					}
				}
				Point anchorOffsetPixel = new Point((int) Math.Round(anchorOffset.X), (int) Math.Round(anchorOffset.Y));

				// Converted only to layout units, because the bounding box below is measured in
				// layout space.
				FontDescription fd = cd.LabelFont;
				if (fd.Fixation == SizeFixationType.Geo) {
					fd.Size = (float) Map.GeoToLayout(_drawManager.Transformation, fd.Size);
					fd.Fixation = SizeFixationType.Layout;
				}
				switch (effDir) {
					case ChartFaceDirection.Up: {
						// The rotated text is measured around the origin, then shifted so the
						// box's right-top corner, rather than its centre, lands on the axis point;
						// the shift is applied in layout space and converted back to pixels.
						RectF layoutTextBoundingRect = DrawManager.GetLayoutTextBoundingRect(new PointF(0f, 0f), 315, labels[i], ContentAlignment.MiddleCenter, fd);
						PointF offset = new PointF(layoutTextBoundingRect.Right, layoutTextBoundingRect.Top);
						Point pos = _drawManager.LDC.FromClipBoxPixelToLayout(anchorOffsetPixel);
						pos.X -= (int) Math.Round(offset.X);
						pos.Y -= (int) Math.Round(offset.Y);
						anchorOffsetPixel = _drawManager.LDC.FromLayoutToClipBoxPixel(pos);
						_drawManager.DrawTextAtPixelPoint(anchorOffsetPixel, anchorOffsetPixel, 315f, labels[i], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, chartHelper.FontOffset, -1);
						break;
					}
					case ChartFaceDirection.Down: {
						RectF layoutTextBoundingRect = DrawManager.GetLayoutTextBoundingRect(new PointF(0f, 0f), 315, labels[i], ContentAlignment.MiddleCenter, fd);
						// For Down the left-bottom corner of the rotated box is the one placed on
						// the axis point.
						PointF offset = new PointF(layoutTextBoundingRect.Left, layoutTextBoundingRect.Bottom);
						Point pos = _drawManager.LDC.FromClipBoxPixelToLayout(anchorOffsetPixel);
						pos.X -= (int) Math.Round(offset.X);
						pos.Y -= (int) Math.Round(offset.Y);
						anchorOffsetPixel = _drawManager.LDC.FromLayoutToClipBoxPixel(pos);
						_drawManager.DrawTextAtPixelPoint(anchorOffsetPixel, anchorOffsetPixel, 315f, labels[i], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, chartHelper.FontOffset, -1);
						break;
					}
					case ChartFaceDirection.Left: {
						_drawManager.DrawTextAtPixelPoint(anchorOffsetPixel, anchorOffsetPixel, 0f, labels[i], ContentAlignment.MiddleLeft, ContentAlignment.MiddleRight, chartHelper.FontOffset, -1);
						break;
					}
					case ChartFaceDirection.Right: {
						_drawManager.DrawTextAtPixelPoint(anchorOffsetPixel, anchorOffsetPixel, 0f, labels[i], ContentAlignment.MiddleRight, ContentAlignment.MiddleLeft, chartHelper.FontOffset, -1);
						break;
					}
				}
			}
		}
		
		/// <summary>
		/// Moves a centre point to the given alignment point of a box of chartSize, with Y growing
		/// downward: centre (100,100), size 40×20, TopLeft gives (80,90). MiddleCenter and any
		/// undefined value return the centre unchanged.
		/// </summary>
		internal static PointF AlignAnchor(PointF centeredAnchor, ContentAlignment alignment, SizeF chartSize) {
			switch (alignment) {
				case ContentAlignment.TopLeft: {
					return new PointF(centeredAnchor.X - chartSize.Width / 2, centeredAnchor.Y - chartSize.Height / 2);
				}
				case ContentAlignment.TopCenter: {
					return new PointF(centeredAnchor.X, centeredAnchor.Y - chartSize.Height / 2);
				}
				case ContentAlignment.TopRight: {
					return new PointF(centeredAnchor.X + chartSize.Width / 2, centeredAnchor.Y - chartSize.Height / 2);
				}
				case ContentAlignment.MiddleLeft: {
					return new PointF(centeredAnchor.X - chartSize.Width / 2, centeredAnchor.Y);
				}
				default: return centeredAnchor;
				case ContentAlignment.MiddleRight: {
					return new PointF(centeredAnchor.X + chartSize.Width / 2, centeredAnchor.Y);
				}
				case ContentAlignment.BottomLeft: {
					return new PointF(centeredAnchor.X - chartSize.Width / 2, centeredAnchor.Y + chartSize.Height / 2);
				}
				case ContentAlignment.BottomCenter: {
					return new PointF(centeredAnchor.X, centeredAnchor.Y + chartSize.Height / 2);
				}
				case ContentAlignment.BottomRight: {
					return new PointF(centeredAnchor.X + chartSize.Width / 2, centeredAnchor.Y + chartSize.Height / 2);
				}
			}
		}

		/// <summary>
		/// Same as AlignAnchor but with Y growing upward, so top points add half the height: centre
		/// (100,100), size 40×20, TopLeft gives (110 in Y), that is (80,110).
		/// </summary>
		internal static PointF AlignLayoutAnchor(PointF centeredAnchor, ContentAlignment alignment, SizeF chartSize) {
			switch (alignment) {
				case ContentAlignment.TopLeft: {
					return new PointF(centeredAnchor.X - chartSize.Width / 2, centeredAnchor.Y + chartSize.Height / 2);
				}
				case ContentAlignment.TopCenter: {
					return new PointF(centeredAnchor.X, centeredAnchor.Y + chartSize.Height / 2);
				}
				case ContentAlignment.TopRight: {
					return new PointF(centeredAnchor.X + chartSize.Width / 2, centeredAnchor.Y + chartSize.Height / 2);
				}
				case ContentAlignment.MiddleLeft: {
					return new PointF(centeredAnchor.X - chartSize.Width / 2, centeredAnchor.Y);
				}
				default: return centeredAnchor;
				case ContentAlignment.MiddleRight: {
					return new PointF(centeredAnchor.X + chartSize.Width / 2, centeredAnchor.Y);
				}
				case ContentAlignment.BottomLeft: {
					return new PointF(centeredAnchor.X - chartSize.Width / 2, centeredAnchor.Y - chartSize.Height / 2);
				}
				case ContentAlignment.BottomCenter: {
					return new PointF(centeredAnchor.X, centeredAnchor.Y - chartSize.Height / 2);
				}
				case ContentAlignment.BottomRight: {
					return new PointF(centeredAnchor.X + chartSize.Width / 2, centeredAnchor.Y - chartSize.Height / 2);
				}
			}
		}
		#endregion
	}
}
