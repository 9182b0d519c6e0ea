/*
 * Draws a grouped bar chart from a two-dimensional value table at an anchor point, facing one of
 * four directions. The first stage normalises the values into scaledValueCache and builds
 * value-axis markers, using one of three compare modes. The method then sizes and aligns the chart
 * rectangle and draws, in a fixed painter's order, the value axis, the bars on one side of the
 * zero line, the base, and the bars on the other side. chartBounds grows as each part is drawn,
 * and at the end it places the axis labels and the chart label. values is indexed [row, group];
 * minima and maxima hold one entry per row.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Projections;
using System.Xml.Serialization;
using SymeLor.GeoMarketing.Compatibility;
using System.Xml.XPath;

namespace SymeLor.GeoMarketing.Backend
{
	internal partial class ChartDrawHelper
	{


		/// <summary>
		/// scaledValueCache is supplied by the caller and every cell within values' dimensions is
		/// overwritten here, so it must be at least as large as values. pixelSize is the chart area
		/// before scaleFactor is applied; description is passed by reference to every helper that
		/// takes it.
		/// </summary>
		private void DrawBarChart(ref ChartDescription description,
			PointF anchor,
			ChartHelper chartHelper,
			decimal[,] values,
			decimal[,] scaledValueCache,
			decimal[] minima,
			decimal[] maxima,
			decimal maxSpan,
			Column[] columns,
			SizeF pixelSize,
			float scaleFactor,
			string[] objectNames)
		{

			// pixelSize may be enlarged by scaleFactor further down, but the axis-label and
			// chart-label helpers at the end receive this unenlarged size.
			SizeF originalPixelSize = pixelSize;

			// Until the face-direction switch multiplies them by a pixel extent, these are
			// fractions of the chart extent: yBase is the share of the value axis the chart
			// occupies, and xBase is the share taken by the largest bar magnitude.
			float xBase = 0f,
				yBase = 1f;
			float xFactor = 1f;

			// Despite its name this holds the zero line's position as a fraction of the value
			// axis, measured from the bottom, until it is multiplied by the pixel extent inside
			// the switch.
			float yOffsetPixels = 0f;
			// Each entry pairs the number shown as a marker label (Key) with the marker's
			// fractional position along the value axis (Value).
			List<KeyValuePair<float, float>> yPositionMarkers = new List<KeyValuePair<float, float>>();


			// Global mode divides by the caller's maxSpan rather than by this chart's own range,
			// so bar lengths match any other chart drawn with the same maxSpan.
			if (description.CompareType == ChartCompareType.Global)
			{
				if (maxSpan == 0) { maxSpan = 1M; } // Don't divide by zero...

				// overallMin and overallMax come from the per-row minima and maxima and only drive
				// the markers, while overallMinimum and overallMaximum come from the values
				// themselves and set the height. All four start at 0, so zero always lies inside
				// the range.
				decimal overallMinimum = 0, overallMaximum = 0, overallMin = 0, overallMax = 0;
				for (int i = 0; i < values.GetLength(0); i++)
				{
					overallMin = Math.Min(minima[i], overallMin);
					overallMax = Math.Max(maxima[i], overallMax);
					// xBase becomes the largest magnitude, positive or negative, of any row,
					// before the division by maxSpan below.
					xBase = Math.Max(xBase, (float)Math.Max(-minima[i], maxima[i]));

					for (int j = 0; j < values.GetLength(1); j++)
					{
						overallMinimum = Math.Min(values[i, j], overallMinimum);
						overallMaximum = Math.Max(values[i, j], overallMaximum);
					}
				}

				xBase /= (float)maxSpan;

				// For example, with maxSpan 200 and values from -50 to 100, yBase is 150/200 =
				// 0.75 and the zero line sits at 50/200 = 0.25, so a value of 100 reaches 0.25 +
				// 0.5 = 0.75.
				yBase = (float)((overallMaximum - overallMinimum) / maxSpan);
				yOffsetPixels = (float)(-overallMinimum / maxSpan);

				// A marker's position is the zero line plus its value in maxSpan units, matching
				// how the bars are scaled below.
				foreach (float yMarker in GetYMarkers(overallMin, overallMax))
				{
					float value = (float)yMarker;
					float position = yOffsetPixels + value / (float)maxSpan;
					yPositionMarkers.Add(new KeyValuePair<float, float>(
						value,
						position));
				}

				for (int i = 0; i < values.GetLength(0); i++)
				{
					for (int j = 0; j < values.GetLength(1); j++)
					{
						// Scaled values are signed fractions of maxSpan; they are measured from
						// the zero line, not from the bottom.
						scaledValueCache[i, j] = values[i, j] / maxSpan;
					}
				}

			}
			else if (description.CompareType == ChartCompareType.InColumn)
			{
				// InColumn mode always fills the full height, because it scales by this chart's own
				// range.
				yBase = 1f;

				// Both bounds start at 0, so the range always includes zero and can only be empty
				// when every value is zero.
				decimal maximum = 0, minimum = 0;
				for (int i = 0; i < values.GetLength(0); i++)
				{
					for (int j = 0; j < values.GetLength(1); j++)
					{
						maximum = Math.Max(values[i, j], maximum);
						minimum = Math.Min(values[i, j], minimum);
					}
				}

				// Since minimum <= 0 <= maximum, equality means every value is zero; setting
				// maximum to 1 gives a range of 1 and avoids dividing by zero below.
				if (minimum == maximum)
				{
					maximum = 1;
				}

				// For example, values from -20 to 80 give a range of 100, xBase = 80/100 = 0.8,
				// and a zero line at 0.2, so the bar for 80 ends at 0.2 + 0.8 = 1.0, the full
				// height.
				xBase = (float)(Math.Max(maximum, -minimum) / (maximum - minimum));
				yOffsetPixels = (float)(-minimum / (maximum - minimum));

				foreach (float yMarker in GetYMarkers(minimum, maximum))
				{
					float value = (float)yMarker;
					float position = yOffsetPixels + value / (float)(maximum - minimum);
					yPositionMarkers.Add(new KeyValuePair<float, float>(
						value,
						position));
				}

				for (int i = 0; i < values.GetLength(0); i++)
				{
					for (int j = 0; j < values.GetLength(1); j++)
					{
						scaledValueCache[i, j] = values[i, j] / (maximum - minimum);
					}
				}

			}
			else
			{
				// In the remaining mode each row is scaled by its own largest magnitude.
				// positiveBase and negativeBase record how far, relative to that magnitude, the
				// rows reach above and below zero.
				decimal positiveBase = 0, negativeBase = 0;
				for (int i = 0; i < values.GetLength(0); i++)
				{
					// Rows whose minimum equals maximum are skipped here. A row whose positive
					// reach is larger sets positiveBase to 1 and raises negativeBase to its
					// negative-to-positive ratio; the opposite case works the same way with the
					// signs swapped.
					if (maxima[i] != minima[i])
					{
						if (maxima[i] > -minima[i])
						{
							positiveBase = 1M;
							negativeBase = Math.Max(-minima[i] / maxima[i], negativeBase);
						}
						else
						{
							negativeBase = 1M;
							positiveBase = Math.Max(-maxima[i] / minima[i], positiveBase);

							for (int j = 0; j < values.GetLength(1); j++)
							{
								scaledValueCache[i, j] = -values[i, j] / minima[i];
							}
						}
					}
				}

				// When no row has any spread, the chart defaults to a purely positive axis, so the
				// sum used as a divisor below is never zero.
				if (positiveBase == 0 && negativeBase == 0)
				{
					positiveBase = 1M;
				}

				// For example, one row spanning 0..40 and another spanning -10..20 give
				// positiveBase 1 and negativeBase 0.5, so xBase = 1/1.5 ≈ 0.667.
				xBase = (float)(Math.Max(positiveBase, negativeBase) / (positiveBase + negativeBase));

				decimal minimum = 0, maximum = 0;
				for (int i = 0; i < values.GetLength(0); i++)
				{
					decimal magnitude = Math.Max(maxima[i], -minima[i]);
					for (int j = 0; j < values.GetLength(1); j++)
					{
						// In that example, 40 in the first row becomes 40/(1.5*40) ≈ 0.667, and
						// -10 in the second becomes -10/(1.5*20) ≈ -0.333. The whole axis spans 1,
						// and a row with zero magnitude is drawn flat.
						scaledValueCache[i, j] = magnitude == 0 ? 0M : values[i, j] / ((positiveBase + negativeBase) * magnitude);
						maximum = Math.Max(maximum, scaledValueCache[i, j]);
						minimum = Math.Min(minimum, scaledValueCache[i, j]);
					}
				}

				// The scaled minimum and maximum also start at 0, so yBase covers the zero line,
				// and yOffsetPixels is the height of the negative part below it.
				yBase = (float)(maximum - minimum);
				yOffsetPixels = (float)(-minimum);

				// Markers are fractions of each series' own maximum. Dividing by (positiveBase +
				// negativeBase) turns them into fractions of the height, as the bars are scaled.
				// The Key is multiplied by 100, so the label shows a percentage, for example 0.5
				// becomes 50.
				foreach (float yMarker in GetYMarkers(-negativeBase, positiveBase))
				{
					float yPositionMarker = (float)yMarker;
					float yOffsetShift = yOffsetPixels + yPositionMarker / (float)(positiveBase + negativeBase);
					yPositionMarkers.Add(new KeyValuePair<float, float>(
						yPositionMarker * 100,
						yOffsetShift));
				}
			}

			// Each group holds one slot per row, and adjacent groups are separated by one empty
			// slot. For example, 3 rows by 4 groups give 12 + 3 = 15 slots.
			int objectCount = values.GetLength(0) * values.GetLength(1) + values.GetLength(1) - 1;

			// When bars run horizontally the value axis becomes the width, so the occupied
			// fraction moves to xFactor and the full height is used for the slots.
			if (description.FaceDirection == ChartFaceDirection.Right || description.FaceDirection == ChartFaceDirection.Left)
			{
				xFactor = yBase;
				yBase = 1f;
			}

			if (description.FaceDirection == ChartFaceDirection.Right || description.FaceDirection == ChartFaceDirection.Left)
			{
				// scaleFactor only lengthens the slot axis, never shortens it. For example, with a
				// width of 100 and a scaleFactor of 2, the width becomes 200 when bars run
				// vertically; a scaleFactor below 1 leaves the width at 100.
				pixelSize.Height = Math.Max(pixelSize.Height, pixelSize.Height / scaleFactor);
			}
			else
			{
				pixelSize.Width = Math.Max(pixelSize.Width, pixelSize.Width * scaleFactor);
			}

			// This moves the anchor from the chart centre to the bottom-left corner of the drawn
			// extent, using the same xFactor and yBase fractions that the bounds use.
			anchor.X -= pixelSize.Width / 2 * xFactor;
			anchor.Y += pixelSize.Height / 2 * yBase;

			// AlignAnchor receives the drawn size so that the anchor can be shifted for
			// description.Alignment before anything is drawn.
			anchor = AlignAnchor(anchor,
				description.Alignment,
				new SizeF(xFactor * pixelSize.Width, yBase * pixelSize.Height));

			// The initial bounds extend upward from the bottom-left anchor; the axis and base
			// steps below may replace or widen them.
			RectangleF chartBounds = new RectangleF(
				anchor.X,
				anchor.Y - yBase * pixelSize.Height,
				pixelSize.Width * xFactor,
				pixelSize.Height * yBase);

			// Expand chartBounds by 0.25 bar widths
			switch (description.Type)
			{
				// These three types are widened on all sides.
				case ChartType._3DBar_Mountain:
				case ChartType._3DBar_Area:
				case ChartType._3DBar_Block:
					if (description.FaceDirection == ChartFaceDirection.Right || description.FaceDirection == ChartFaceDirection.Left)
					{
						chartBounds.X -= 0.25f * pixelSize.Height / objectCount;
						chartBounds.Y -= 0.25f * pixelSize.Height / objectCount;
						chartBounds.Width += 0.5f * pixelSize.Height / objectCount;
						chartBounds.Height += 0.5f * pixelSize.Height / objectCount;
					}
					else
					{
						chartBounds.X -= 0.25f * pixelSize.Width / objectCount;
						chartBounds.Y -= 0.25f * pixelSize.Width / objectCount;
						chartBounds.Width += 0.5f * pixelSize.Width / objectCount;
						chartBounds.Height += 0.5f * pixelSize.Width / objectCount;
					}
					break;
				// These three types are widened only along the slot axis.
				case ChartType._3DBar:
				case ChartType._3DBar_Cylinder:
				case ChartType._3DBar_Pyramid:
					if (description.FaceDirection == ChartFaceDirection.Right || description.FaceDirection == ChartFaceDirection.Left)
					{
						chartBounds.X -= 0.25f * pixelSize.Height / objectCount;
						chartBounds.Width += 0.5f * pixelSize.Height / objectCount;
					}
					else
					{
						chartBounds.Y -= 0.25f * pixelSize.Width / objectCount;
						chartBounds.Height += 0.5f * pixelSize.Width / objectCount;
					}
					break;
				default:
					break;
			}

			// This holds the longest marker label drawn, so that GetYAxisLabelRect can later
			// reserve room for it when the chart label is placed.
			string maximumYLabel = "";
			switch (description.FaceDirection)
			{
				case ChartFaceDirection.Up:


					// For example, with ExplosionFactor 0.25, each bar is drawn at 1/1.25 = 80% of
					// its slot, which leaves a gap between neighbouring bars.
					float barWidth = pixelSize.Width / objectCount;
					float explodedWidth = barWidth / (1f + description.ExplosionFactor);

					// From here on, yOffsetPixels and xBase are pixel lengths along the height
					// instead of fractions.
					yOffsetPixels *= pixelSize.Height;
					xBase *= pixelSize.Height;




					if (description.DrawYAxis)
					{
						// Line and stair types get a thin axis and grid lines, drawn half a slot
						// to the left; the other types get box-shaped walls, drawn one full slot
						// to the left.
						if (description.Type == ChartType._3DBar_Line || description.Type == ChartType._3DBar_Stair)
						{
							_drawManager.DrawPixelLine(
								new PointF(anchor.X - 0.5f * barWidth, anchor.Y),
								new PointF(anchor.X - 0.5f * barWidth, anchor.Y - pixelSize.Height),
								chartHelper.PenOffset + 1);

							foreach (KeyValuePair<float, float> yMarker in yPositionMarkers)
							{
								_drawManager.DrawPixelLine(
									new PointF(anchor.X - 0.5f * barWidth, anchor.Y - yMarker.Value * pixelSize.Height),
									new PointF(anchor.X + pixelSize.Width + 0.5f * barWidth, anchor.Y - yMarker.Value * pixelSize.Height),
									chartHelper.PenOffset);

								// The label is placed left of the axis by 5% of the width, at the
								// marker's height.
								Point location = new Point(
									(int)(anchor.X - 0.5f * barWidth - 0.05f * pixelSize.Width),
									(int)(anchor.Y - yMarker.Value * pixelSize.Height));
								string currentYMarker = FormatYMarker(yMarker.Key, columns, description.CompareType);
								if (currentYMarker.Length > maximumYLabel.Length)
								{
									maximumYLabel = currentYMarker;
								}

								_drawManager.DrawTextAtPixelPoint(location, location, 0f,
									currentYMarker,
									ContentAlignment.MiddleLeft, ContentAlignment.MiddleCenter, 0, -1);
							}

							chartBounds.X = anchor.X - 0.5f * barWidth;
							chartBounds.Width = pixelSize.Width + barWidth;
						}
						else
						{
							// Both wall boxes use the brush index just after the last row's brush
							// (rows use BrushOffset + i), so their colour differs from every bar.
							_drawManager.DrawPixelBox(new PointF(anchor.X - barWidth, anchor.Y + 0.5f * barWidth),
								0f, pixelSize.Height, 2 * barWidth,
								chartHelper.BrushOffset + values.GetLength(0));

							_drawManager.DrawPixelBox(new PointF(anchor.X, anchor.Y - 0.5f * barWidth),
								pixelSize.Width + barWidth, pixelSize.Height,
								0f, chartHelper.BrushOffset + values.GetLength(0));

							// Each marker becomes a flat box drawn with DrawPixelBox_Back at the
							// marker's height, level with the walls drawn above; its label sits 5%
							// of the width left of the wall.
							foreach (KeyValuePair<float, float> yMarker in yPositionMarkers)
							{
								_drawManager.DrawPixelBox_Back(new PointF(anchor.X - barWidth,
									anchor.Y - yMarker.Value * pixelSize.Height + 0.5f * barWidth),
									pixelSize.Width + barWidth, 0f, 2 * barWidth, -1);

								Point location = new Point((int)(anchor.X - barWidth - 0.05f * pixelSize.Width),
									(int)(anchor.Y - yMarker.Value * pixelSize.Height + 0.5f * barWidth));
								string currentYMarker = FormatYMarker(yMarker.Key, columns, description.CompareType);
								if (currentYMarker.Length > maximumYLabel.Length)
								{
									maximumYLabel = currentYMarker;
								}

								_drawManager.DrawTextAtPixelPoint(location, location, 0f,
									currentYMarker,
									ContentAlignment.MiddleLeft, ContentAlignment.MiddleCenter, 0, -1);
							}

							// The bounds are replaced so that they cover the walls, which extend
							// one full slot to the left and half a slot above and below.
							chartBounds.X = anchor.X - barWidth;
							chartBounds.Width = pixelSize.Width + 2 * barWidth;

							chartBounds.Y = anchor.Y - 0.5f * barWidth - pixelSize.Height;
							chartBounds.Height = pixelSize.Height + barWidth;
						}
					}

					// Bars below zero are drawn before the base, and bars at or above zero are
					// drawn after it, so the base paints over the first set and under the second.
					for (int j = 0; j < values.GetLength(1); j++)
					{
						for (int i = 0; i < values.GetLength(0); i++)
						{
							if (values[i, j] < 0)
							{
								// For example, with 3 rows, row 0 of group 1 goes to slot 4,
								// because slot 3 is the gap after group 0.
								float xIndex = j * (values.GetLength(0) + 1) + i;
								
								PointF barPosition = new PointF(
									anchor.X + (xIndex + 0.5f) * barWidth,
									anchor.Y - yOffsetPixels);

								// Every bar starts at the zero line. A negative scaled value gives
								// a negative length, and xBase is passed with the sign of the
								// bar's side.
								DrawVerticalBar(_drawManager,
									ref description,
									barPosition,
									explodedWidth,
									(float)scaledValueCache[i, j] * pixelSize.Height,
									-xBase,
									chartHelper.BrushOffset + i,
									description.Type == ChartType._3DBar_Block || description.Type == ChartType._3DBar_Pyramid);
							}
						}
					}

					// The base runs along the zero line across the whole slot axis.
					if (description.DrawBase)
					{
						if (description.Type == ChartType._3DBar_Line || description.Type == ChartType._3DBar_Stair)
						{
							_drawManager.DrawPixelLine(
								new PointF(anchor.X - 0.5f * barWidth, anchor.Y - yOffsetPixels),
								new PointF(anchor.X + pixelSize.Width + 0.5f * barWidth, anchor.Y - yOffsetPixels),
								chartHelper.PenOffset);

							chartBounds.X = anchor.X - 0.5f * barWidth;
							chartBounds.Width = pixelSize.Width + barWidth;
						}
						else
						{
							_drawManager.DrawPixelBox(new PointF(anchor.X - barWidth, anchor.Y - yOffsetPixels + 0.5f * barWidth),
								pixelSize.Width + barWidth, 0f, 2 * barWidth,
								chartHelper.BrushOffset + values.GetLength(0));

							chartBounds.X = anchor.X - barWidth;
							chartBounds.Width = pixelSize.Width + 2 * barWidth;

							// The base may lie outside the current bounds, so the bounds are
							// enlarged to its half-slot thickness above and below the zero line
							// without being shrunk.
							float temp = Math.Max(chartBounds.Bottom, anchor.Y - yOffsetPixels + 0.5f * barWidth);
							chartBounds.Y = Math.Min(chartBounds.Y, anchor.Y - yOffsetPixels - 0.5f * barWidth);
							chartBounds.Height = temp - chartBounds.Y;
						}
					}

					for (int j = 0; j < values.GetLength(1); j++)
					{
						for (int i = 0; i < values.GetLength(0); i++)
						{
							if (values[i, j] >= 0)
							{
								float xIndex = j * (values.GetLength(0) + 1) + i;
								PointF barPosition = new PointF(
									anchor.X + (xIndex + 0.5f) * barWidth,
									anchor.Y - yOffsetPixels);

								DrawVerticalBar(_drawManager,
									ref description,
									barPosition,
									explodedWidth,
									(float)scaledValueCache[i, j] * pixelSize.Height,
									xBase,
									chartHelper.BrushOffset + i,
									description.Type == ChartType._3DBar_Block || description.Type == ChartType._3DBar_Pyramid);
							}
						}
					}
					break;
				// Down mirrors Up: marker positions are measured from the top edge, bar lengths
				// are negated, and the order flips, so bars at or above zero are drawn before the
				// base and negative bars after it.
				case ChartFaceDirection.Down:
					barWidth = pixelSize.Width / objectCount;
					explodedWidth = barWidth / (1f + description.ExplosionFactor);
					yOffsetPixels *= pixelSize.Height;
					xBase *= pixelSize.Height;

					if (description.DrawYAxis)
					{

						if (description.Type == ChartType._3DBar_Line || description.Type == ChartType._3DBar_Stair)
						{
							_drawManager.DrawPixelLine(
								new PointF(anchor.X - 0.5f * barWidth, anchor.Y),
								new PointF(anchor.X - 0.5f * barWidth, anchor.Y - pixelSize.Height),
								chartHelper.PenOffset + 1);

							foreach (KeyValuePair<float, float> yMarker in yPositionMarkers)
							{
								// Grid lines hang from the top edge, so a marker at fraction 0.25
								// is drawn a quarter of the height below it.
								_drawManager.DrawPixelLine(
									new PointF(anchor.X - 0.5f * barWidth, anchor.Y - pixelSize.Height + yMarker.Value * pixelSize.Height),
									new PointF(anchor.X + pixelSize.Width + 0.5f * barWidth, anchor.Y - pixelSize.Height + yMarker.Value * pixelSize.Height),
									chartHelper.PenOffset);

								Point location = new Point(
									(int)(anchor.X - 0.5f * barWidth - 0.05f * pixelSize.Width),
									(int)(anchor.Y - pixelSize.Height + yMarker.Value * pixelSize.Height));
								string currentYMarker = FormatYMarker(yMarker.Key, columns, description.CompareType);
								if (currentYMarker.Length > maximumYLabel.Length)
								{
									maximumYLabel = currentYMarker;
								}

								_drawManager.DrawTextAtPixelPoint(location, location, 0f,
									currentYMarker,
									ContentAlignment.MiddleLeft, ContentAlignment.MiddleCenter, 0, -1);
							}
							chartBounds.X = anchor.X - 0.5f * barWidth;
							chartBounds.Width = pixelSize.Width + barWidth;
						}
						else
						{
							_drawManager.DrawPixelBox(new PointF(anchor.X - barWidth, anchor.Y + 0.5f * barWidth),
								0f, pixelSize.Height, 2 * barWidth,
								chartHelper.BrushOffset + values.GetLength(0));

							_drawManager.DrawPixelBox(new PointF(anchor.X, anchor.Y - 0.5f * barWidth),
								pixelSize.Width + barWidth, pixelSize.Height,
								0f, chartHelper.BrushOffset + values.GetLength(0));

							foreach (KeyValuePair<float, float> yMarker in yPositionMarkers)
							{
								_drawManager.DrawPixelBox_Back(new PointF(anchor.X - barWidth,
									anchor.Y - pixelSize.Height + yMarker.Value * pixelSize.Height + 0.5f * barWidth),
									pixelSize.Width + barWidth, 0f, 2 * barWidth, -1);

								Point location = new Point((int)(anchor.X - barWidth - 0.05f * pixelSize.Width),
									(int)(anchor.Y - pixelSize.Height + yMarker.Value * pixelSize.Height + 0.5f * barWidth));
								string currentYMarker = FormatYMarker(yMarker.Key, columns, description.CompareType);
								if (currentYMarker.Length > maximumYLabel.Length)
								{
									maximumYLabel = currentYMarker;
								}
								_drawManager.DrawTextAtPixelPoint(location, location, 0f,
									currentYMarker,
									ContentAlignment.MiddleLeft, ContentAlignment.MiddleCenter, 0, -1);
							}

							chartBounds.X = anchor.X - barWidth;
							chartBounds.Width = pixelSize.Width + 2 * barWidth;

							chartBounds.Y = anchor.Y - 0.5f * barWidth - pixelSize.Height;
							chartBounds.Height = pixelSize.Height + barWidth;
						}
					}

					for (int j = 0; j < values.GetLength(1); j++)
					{
						for (int i = 0; i < values.GetLength(0); i++)
						{
							if (values[i, j] >= 0)
							{
								float xIndex = j * (values.GetLength(0) + 1) + i;
								// The zero line lies yOffsetPixels below the top of the occupied
								// part (height * yBase above the anchor).
								PointF barPosition = new PointF(
									anchor.X + (xIndex + 0.5f) * barWidth,
									anchor.Y - pixelSize.Height * yBase + yOffsetPixels);

								// Negating the length makes a positive value extend downward.
								DrawVerticalBar(_drawManager,
									ref description,
									barPosition,
									explodedWidth,
									-(float)scaledValueCache[i, j] * pixelSize.Height,
									-xBase,
									chartHelper.BrushOffset + i,
									description.Type == ChartType._3DBar_Block || description.Type == ChartType._3DBar_Pyramid);
							}
						}
					}

					if (description.DrawBase)
					{
						if (description.Type == ChartType._3DBar_Line || description.Type == ChartType._3DBar_Stair)
						{
							_drawManager.DrawPixelLine(
								new PointF(anchor.X - 0.5f * barWidth, anchor.Y - pixelSize.Height * yBase + yOffsetPixels),
								new PointF(anchor.X + pixelSize.Width + 0.5f * barWidth, anchor.Y - pixelSize.Height * yBase + yOffsetPixels),
								chartHelper.PenOffset);

							chartBounds.X = anchor.X - 0.5f * barWidth;
							chartBounds.Width = pixelSize.Width + barWidth;
						}
						else
						{
							_drawManager.DrawPixelBox(new PointF(anchor.X - barWidth,
								anchor.Y - pixelSize.Height * yBase + yOffsetPixels + 0.5f * barWidth),
								pixelSize.Width + barWidth, 0f, 2 * barWidth,
								chartHelper.BrushOffset + values.GetLength(0));

							chartBounds.X = anchor.X - barWidth;
							chartBounds.Width = pixelSize.Width + 2 * barWidth;

							float temp = Math.Max(chartBounds.Bottom, anchor.Y - pixelSize.Height * yBase + yOffsetPixels + 0.5f * barWidth);
							chartBounds.Y = Math.Min(chartBounds.Y, anchor.Y - pixelSize.Height * yBase + yOffsetPixels - 0.5f * barWidth);
							chartBounds.Height = temp - chartBounds.Y;
						}
					}

					for (int j = 0; j < values.GetLength(1); j++)
					{
						for (int i = 0; i < values.GetLength(0); i++)
						{
							if (values[i, j] < 0)
							{
								float xIndex = j * (values.GetLength(0) + 1) + i;
								PointF barPosition = new PointF(
									anchor.X + (xIndex + 0.5f) * barWidth,
									anchor.Y - pixelSize.Height * yBase + yOffsetPixels);

								DrawVerticalBar(_drawManager,
									ref description,
									barPosition,
									explodedWidth,
									-(float)scaledValueCache[i, j] * pixelSize.Height,
									xBase,
									chartHelper.BrushOffset + i,
									description.Type == ChartType._3DBar_Block || description.Type == ChartType._3DBar_Pyramid);
							}
						}
					}
					break;
				// Right turns the chart so that the slot axis runs vertically and the values run
				// rightward from the anchor; the slot width is now taken from the height.
				case ChartFaceDirection.Right:
					barWidth = pixelSize.Height / objectCount;
					 explodedWidth = barWidth / (1f + description.ExplosionFactor);
					yOffsetPixels *= pixelSize.Width;
					xBase *= pixelSize.Width;

					if (description.DrawYAxis)
					{
						if (description.Type == ChartType._3DBar_Line || description.Type == ChartType._3DBar_Stair)
						{
							_drawManager.DrawPixelLine(
								new PointF(anchor.X, anchor.Y + 0.5f * barWidth),
								new PointF(anchor.X + pixelSize.Width, anchor.Y + 0.5f * barWidth),
								chartHelper.PenOffset + 1);

							foreach (KeyValuePair<float, float> yMarker in yPositionMarkers)
							{
								// Each marker is a vertical grid line at its fraction of the
								// width, spanning all the slots.
								_drawManager.DrawPixelLine(
									new PointF(anchor.X + yMarker.Value * pixelSize.Width, anchor.Y + 0.5f * barWidth),
									new PointF(anchor.X + yMarker.Value * pixelSize.Width, anchor.Y - pixelSize.Height - barWidth),
									chartHelper.PenOffset);

								Point location = new Point(
									(int)(anchor.X + yMarker.Value * pixelSize.Width),
									(int)(anchor.Y + 0.5f * barWidth + 0.05f * pixelSize.Height));
								string currentYMarker = FormatYMarker(yMarker.Key, columns, description.CompareType);
								if (currentYMarker.Length > maximumYLabel.Length)
								{
									maximumYLabel = currentYMarker;
								}

								// Marker labels are rotated -45 degrees and placed 5% of the
								// height below the axis.
								_drawManager.DrawTextAtPixelPoint(location, location, -45,
									currentYMarker,
									ContentAlignment.BottomLeft, ContentAlignment.MiddleCenter, 0, -1);
							}

							// The bounds are replaced so that they cover the half-slot overhang of
							// the axis line above and below the slots.
							chartBounds.Y = anchor.Y - pixelSize.Height - 0.5f * barWidth;
							chartBounds.Height = pixelSize.Height + barWidth;
						}
						else
						{
							_drawManager.DrawPixelBox(new PointF(anchor.X - 0.5f * barWidth, anchor.Y + barWidth),
								pixelSize.Width, 0f, 2 * barWidth,
								chartHelper.BrushOffset + values.GetLength(0));

							_drawManager.DrawPixelBox(new PointF(anchor.X + 0.5f * barWidth, anchor.Y),
								pixelSize.Width, pixelSize.Height + barWidth,
								0f, chartHelper.BrushOffset + values.GetLength(0));

							foreach (KeyValuePair<float, float> yMarker in yPositionMarkers)
							{
								_drawManager.DrawPixelBox_Back(new PointF(anchor.X + yMarker.Value * pixelSize.Width - 0.5f * barWidth,
									anchor.Y + barWidth),
									0f, pixelSize.Height + barWidth, 2 * barWidth, -1);

								Point location = new Point((int)(anchor.X + yMarker.Value * pixelSize.Width - 0.5f * barWidth),
									(int)(anchor.Y + barWidth + 0.05f * pixelSize.Height));
								string currentYMarker = FormatYMarker(yMarker.Key, columns, description.CompareType);
								if (currentYMarker.Length > maximumYLabel.Length)
								{
									maximumYLabel = currentYMarker;
								}

								_drawManager.DrawTextAtPixelPoint(location, location, -45,
									currentYMarker,
									ContentAlignment.BottomLeft, ContentAlignment.MiddleCenter, 0, -1);
							}

							chartBounds.Y = anchor.Y - pixelSize.Height - barWidth;
							chartBounds.Height = pixelSize.Height + 2 * barWidth;

							chartBounds.X = anchor.X - 0.5f * barWidth;
							chartBounds.Width = pixelSize.Width + barWidth;
						}
					}

					// The loops run from the last slot, lowest on screen, to the first, so bars
					// higher up are painted over the ones below them.
					for (int j = values.GetLength(1) - 1; j >= 0; j--)
					{
						for (int i = values.GetLength(0) - 1; i >= 0; i--)
						{
							if (values[i, j] < 0)
							{
								float xIndex = j * (values.GetLength(0) + 1) + i;
								// The bar starts at the zero line's x position, and its slot index
								// sets its y position.
								PointF barPosition = new PointF(
									anchor.X + yOffsetPixels,
									anchor.Y - pixelSize.Height + (xIndex + 0.5f) * barWidth);

								DrawHorizontalBar(_drawManager,
									ref description,
									barPosition,
									explodedWidth,
									(float)scaledValueCache[i, j] * pixelSize.Width,
									-xBase,
									chartHelper.BrushOffset + i,
									description.Type == ChartType._3DBar_Block || description.Type == ChartType._3DBar_Pyramid);
							}
						}
					}

					if (description.DrawBase)
					{
						if (description.Type == ChartType._3DBar_Line || description.Type == ChartType._3DBar_Stair)
						{
							_drawManager.DrawPixelLine(
								new PointF(anchor.X + yOffsetPixels, anchor.Y - pixelSize.Height - 0.5f * barWidth),
								new PointF(anchor.X + yOffsetPixels, anchor.Y + 0.5f * barWidth),
								chartHelper.PenOffset);

							chartBounds.Y = anchor.Y - pixelSize.Height - 0.5f * barWidth;
							chartBounds.Height = pixelSize.Height + barWidth;
						}
						else
						{
							_drawManager.DrawPixelBox(new PointF(anchor.X + yOffsetPixels - 0.5f * barWidth, anchor.Y + barWidth),
								0f, pixelSize.Height + barWidth, 2 * barWidth,
								chartHelper.BrushOffset + values.GetLength(0));

							chartBounds.Y = anchor.Y - pixelSize.Height - barWidth;
							chartBounds.Height = pixelSize.Height + 2 * barWidth;

							// As in the vertical case, the base's half-slot thickness can lie
							// outside the bounds, so the bounds are only enlarged.
							float temp = Math.Max(chartBounds.Right, anchor.X + yOffsetPixels + 0.5f * barWidth);
							chartBounds.X = Math.Min(chartBounds.X, anchor.X + yOffsetPixels - 0.5f * barWidth);
							chartBounds.Width = temp - chartBounds.X;
						}
					}

					for (int j = values.GetLength(1) - 1; j >= 0; j--)
					{
						for (int i = values.GetLength(0) - 1; i >= 0; i--)
						{
							if (values[i, j] >= 0)
							{
								float xIndex = j * (values.GetLength(0) + 1) + i;
								PointF barPosition = new PointF(
									anchor.X + yOffsetPixels,
									anchor.Y - pixelSize.Height + (xIndex + 0.5f) * barWidth);

								DrawHorizontalBar(_drawManager,
									ref description,
									barPosition,
									explodedWidth,
									(float)scaledValueCache[i, j] * pixelSize.Width,
									xBase,
									chartHelper.BrushOffset + i,
									description.Type == ChartType._3DBar_Block || description.Type == ChartType._3DBar_Pyramid);
							}
						}
					}
					break;
				// Left mirrors Right: positions are measured from the right edge of the occupied
				// width, lengths are negated, and bars at or above zero are drawn before the base.
				case ChartFaceDirection.Left:
					barWidth = pixelSize.Height / objectCount;
					explodedWidth = barWidth / (1f + description.ExplosionFactor);
					yOffsetPixels *= pixelSize.Width;
					xBase *= pixelSize.Width;

					if (description.DrawYAxis)
					{
						if (description.Type == ChartType._3DBar_Line || description.Type == ChartType._3DBar_Stair)
						{
							_drawManager.DrawPixelLine(
								new PointF(anchor.X, anchor.Y + 0.5f * barWidth),
								new PointF(anchor.X + pixelSize.Width, anchor.Y + 0.5f * barWidth),
								chartHelper.PenOffset + 1);

							foreach (KeyValuePair<float, float> yMarker in yPositionMarkers)
							{
								// Marker lines are measured leftward from the right edge of the
								// full width.
								_drawManager.DrawPixelLine(
									new PointF(anchor.X + pixelSize.Width - yMarker.Value * pixelSize.Width, anchor.Y + 0.5f * barWidth),
									new PointF(anchor.X + pixelSize.Width - yMarker.Value * pixelSize.Width, anchor.Y - pixelSize.Height - barWidth),
									chartHelper.PenOffset);

								Point location = new Point((int)(anchor.X + pixelSize.Width - yMarker.Value * pixelSize.Width),
									(int)(anchor.Y + 0.5f * barWidth + 0.05f * pixelSize.Height));
								string currentYMarker = FormatYMarker(yMarker.Key, columns, description.CompareType);
								if (currentYMarker.Length > maximumYLabel.Length)
								{
									maximumYLabel = currentYMarker;
								}

								_drawManager.DrawTextAtPixelPoint(location, location, -45,
									currentYMarker,
									ContentAlignment.BottomLeft, ContentAlignment.MiddleCenter, 0, -1);
							}

							chartBounds.Y = anchor.Y - pixelSize.Height - 0.5f * barWidth;
							chartBounds.Height = pixelSize.Height + barWidth;
						}
						else
						{
							_drawManager.DrawPixelBox(new PointF(anchor.X - 0.5f * barWidth, anchor.Y + barWidth),
								pixelSize.Width, 0f, 2 * barWidth,
								chartHelper.BrushOffset + values.GetLength(0));

							_drawManager.DrawPixelBox(new PointF(anchor.X + 0.5f * barWidth, anchor.Y),
								pixelSize.Width, pixelSize.Height + barWidth,
								0f, chartHelper.BrushOffset + values.GetLength(0));

							foreach (KeyValuePair<float, float> yMarker in yPositionMarkers)
							{
								_drawManager.DrawPixelBox_Back(new PointF(anchor.X + pixelSize.Width - yMarker.Value * pixelSize.Width - 0.5f * barWidth,
									anchor.Y + barWidth),
									0f, pixelSize.Height + barWidth, 2 * barWidth, -1);

								Point location = new Point((int)(anchor.X + pixelSize.Width - yMarker.Value * pixelSize.Width - 0.5f * barWidth),
									(int)(anchor.Y + barWidth + 0.05f * pixelSize.Height));
								string currentYMarker = FormatYMarker(yMarker.Key, columns, description.CompareType);
								if (currentYMarker.Length > maximumYLabel.Length)
								{
									maximumYLabel = currentYMarker;
								}

								_drawManager.DrawTextAtPixelPoint(location, location, -45,
									currentYMarker,
									ContentAlignment.BottomLeft, ContentAlignment.MiddleCenter, 0, -1);
							}

							chartBounds.Y = anchor.Y - pixelSize.Height - barWidth;
							chartBounds.Height = pixelSize.Height + 2 * barWidth;

							chartBounds.X = anchor.X - 0.5f * barWidth;
							chartBounds.Width = pixelSize.Width + barWidth;
						}
					}

					for (int j = values.GetLength(1) - 1; j >= 0; j--)
					{
						for (int i = values.GetLength(0) - 1; i >= 0; i--)
						{
							if (values[i, j] >= 0)
							{
								float xIndex = j * (values.GetLength(0) + 1) + i;
								// The zero line sits yOffsetPixels to the left of the occupied
								// width's right edge.
								PointF barPosition = new PointF(
									anchor.X + pixelSize.Width * xFactor - yOffsetPixels,
									anchor.Y - pixelSize.Height + (xIndex + 0.5f) * barWidth);

								DrawHorizontalBar(_drawManager,
									ref description,
									barPosition,
									explodedWidth,
									-(float)scaledValueCache[i, j] * pixelSize.Width,
									-xBase,
									chartHelper.BrushOffset + i,
									description.Type == ChartType._3DBar_Block || description.Type == ChartType._3DBar_Pyramid);
							}
						}
					}

					if (description.DrawBase)
					{
						if (description.Type == ChartType._3DBar_Line || description.Type == ChartType._3DBar_Stair)
						{
							// The base line is drawn at the zero line's x position, half a slot
							// past the slots at each end.
							_drawManager.DrawPixelLine(
								new PointF(anchor.X + pixelSize.Width * xFactor - yOffsetPixels, anchor.Y - pixelSize.Height - 0.5f * barWidth),
								new PointF(anchor.X + pixelSize.Width * xFactor - yOffsetPixels, anchor.Y + 0.5f * barWidth),
								chartHelper.PenOffset);

							chartBounds.Y = anchor.Y - pixelSize.Height - 0.5f * barWidth;
							chartBounds.Height = pixelSize.Height + barWidth;
						}
						else
						{
							_drawManager.DrawPixelBox(new PointF(anchor.X + pixelSize.Width * xFactor - yOffsetPixels - 0.5f * barWidth,
								anchor.Y + barWidth),
								0f, pixelSize.Height + barWidth, 2 * barWidth,
								chartHelper.BrushOffset + values.GetLength(0));

							chartBounds.Y = anchor.Y - pixelSize.Height - barWidth;
							chartBounds.Height = pixelSize.Height + 2 * barWidth;

							float temp = Math.Max(chartBounds.Right, anchor.X + pixelSize.Width * xFactor - yOffsetPixels + 0.5f * barWidth);
							chartBounds.X = Math.Min(chartBounds.X, anchor.X + pixelSize.Width * xFactor - yOffsetPixels - 0.5f * barWidth);
							chartBounds.Width = temp - chartBounds.X;
						}
					}

					for (int j = values.GetLength(1) - 1; j >= 0; j--)
					{
						for (int i = values.GetLength(0) - 1; i >= 0; i--)
						{
							if (values[i, j] < 0)
							{
								float xIndex = j * (values.GetLength(0) + 1) + i;
								PointF barPosition = new PointF(
									anchor.X + pixelSize.Width * xFactor - yOffsetPixels,
									anchor.Y - pixelSize.Height + (xIndex + 0.5f) * barWidth);

								DrawHorizontalBar(_drawManager,
									ref description,
									barPosition,
									explodedWidth,
									-(float)scaledValueCache[i, j] * pixelSize.Width,
									xBase,
									chartHelper.BrushOffset + i,
									description.Type == ChartType._3DBar_Block || description.Type == ChartType._3DBar_Pyramid);
							}
						}
					}
					break;
				default:
					break;
			}


			// Axis labels use the unenlarged size and the final bounds, passed to RectF as left,
			// top, right and bottom edges.
			if (description.XAxisLabelType != ChartLabelType.None)
			{
				PairOf<int> chartPairSize = new PairOf<int>(values.GetLength(0), values.GetLength(1));
				DrawChartAxisLabel(chartHelper,
					originalPixelSize,
					values,
					columns,
					chartPairSize,
					objectCount,
					chartPairSize[0],
					ref description,
					new RectF(chartBounds.Left, chartBounds.Top, chartBounds.Right, chartBounds.Bottom),
					objectNames);
			}

			if (description.LabelType != ChartLabelType.None)
			{
				// Bars2D gets a symbol prefix; every other type gets a brush prefix.
				ChartLabelPrefix prefix = description.Type == ChartType.Bars2D ? ChartLabelPrefix.Symbols : ChartLabelPrefix.Brushes;
				PairOf<int> chartPairSize = new PairOf<int>(values.GetLength(0), values.GetLength(1));

				switch (description.LabelPosition)
				{
					// In the Down orientation, the top of the axis-label rectangle is merged into
					// the bounds, so a label anchored at the bounds' top-left lies above the axis
					// labels.
					case ChartLabelPosition.Top:
						if (description.XAxisLabelType != ChartLabelType.None && description.FaceDirection == ChartFaceDirection.Down)
						{
							float top = GetChartAxisLabelRect(new RectF(chartBounds.Left, chartBounds.Top, chartBounds.Right, chartBounds.Bottom), values, columns,
								ref description, description.FaceDirection, originalPixelSize, objectNames).Top;
							top = Math.Min(top, chartBounds.Top);
							chartBounds.Height = chartBounds.Bottom - top;
							chartBounds.Y = top;
						}
						DrawChartLabel(chartHelper, values, columns, chartPairSize, ref description,
							new PointF(chartBounds.Left, chartBounds.Top),
							originalPixelSize, prefix, objectNames);
						break;
					case ChartLabelPosition.Bottom:
						// In the Up orientation, the bounds are extended down to the bottom of the
						// axis-label rectangle before the chart label is placed at the
						// bottom-left.
						if (description.XAxisLabelType != ChartLabelType.None && description.FaceDirection == ChartFaceDirection.Up)
						{
							float bottom = GetChartAxisLabelRect(new RectF(chartBounds.Left, chartBounds.Top, chartBounds.Right, chartBounds.Bottom), values, columns,
								ref description, description.FaceDirection, originalPixelSize, objectNames).Bottom;
							bottom = Math.Max(bottom, chartBounds.Bottom);
							chartBounds.Height = bottom - chartBounds.Top;
						}
						if (description.DrawYAxis)
						{
							// For horizontal bars the rotated marker labels sit below the chart,
							// so room for the longest one is added to the bottom.
							if (description.FaceDirection == ChartFaceDirection.Right || description.FaceDirection == ChartFaceDirection.Left)
							{
								float bottom = GetYAxisLabelRect(new RectF(chartBounds.Left, chartBounds.Top, chartBounds.Right, chartBounds.Bottom),
									originalPixelSize, maximumYLabel, description).Bottom;
								bottom = Math.Max(bottom, chartBounds.Bottom);
								chartBounds.Height = bottom - chartBounds.Top;
							}
						}

						DrawChartLabel(chartHelper, values, columns, chartPairSize, ref description,
							new PointF(chartBounds.Left, chartBounds.Bottom),
							originalPixelSize, prefix, objectNames);
						break;
					case ChartLabelPosition.Left:
						// In the Right orientation, the axis-label rectangle's left edge is merged
						// in; the label is then placed at the left edge, halfway down.
						if (description.XAxisLabelType != ChartLabelType.None && description.FaceDirection == ChartFaceDirection.Right)
						{
							float left = GetChartAxisLabelRect(new RectF(chartBounds.Left, chartBounds.Top, chartBounds.Right, chartBounds.Bottom), values, columns,
								ref description, description.FaceDirection, originalPixelSize, objectNames).Left;
							left = Math.Min(left, chartBounds.Left);
							chartBounds.Width = chartBounds.Right - left;
							chartBounds.X = left;
						}
						if (description.DrawYAxis)
						{
							// For vertical bars the marker labels sit left of the axis, so room
							// for the longest one is added on the left.
							if (description.FaceDirection == ChartFaceDirection.Up || description.FaceDirection == ChartFaceDirection.Down)
							{
								float left = GetYAxisLabelRect(
									new RectF(chartBounds.Left, chartBounds.Top, chartBounds.Right, chartBounds.Bottom),
									originalPixelSize, maximumYLabel, description).Left;
								left = Math.Min(left, chartBounds.Left);
								chartBounds.Width = chartBounds.Right - left;
								chartBounds.X = left;
							}
						}
						DrawChartLabel(chartHelper, values, columns, chartPairSize, ref description,
							new PointF(chartBounds.Left, chartBounds.Top + 0.5f * chartBounds.Height),
							originalPixelSize, prefix, objectNames);
						break;
					case ChartLabelPosition.Right:
						// In the Left orientation, the axis-label rectangle's right edge is merged
						// in; the label is then placed at the right edge, halfway down.
						if (description.XAxisLabelType != ChartLabelType.None && description.FaceDirection == ChartFaceDirection.Left)
						{
							float right = GetChartAxisLabelRect(new RectF(chartBounds.Left, chartBounds.Top, chartBounds.Right, chartBounds.Bottom), values, columns,
								ref description, description.FaceDirection, originalPixelSize, objectNames).Right;
							right = Math.Max(right, chartBounds.Right);
							chartBounds.Width = right - chartBounds.Left;
						}
						DrawChartLabel(chartHelper, values, columns, chartPairSize, ref description,
							new PointF(chartBounds.Right, chartBounds.Top + 0.5f * chartBounds.Height),
							originalPixelSize, prefix, objectNames);
						break;
				}
			}
		}
	}
}
