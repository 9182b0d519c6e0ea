/*
 * Works out the pixel rectangle that a chart anchored at a given point may cover. The single
 * method reads the chart's pixel size, scale factor and description from fields indexed by the
 * chart index. It then adjusts two copies of that size in several passes: one copy becomes the
 * core rectangle placed by the alignment, and the other only sets how wide the margins are.
 * Margins are gathered per edge in a rectangle that starts at zero and are added onto the aligned
 * core at the end. Every pass only adds to them and never overwrites them, so for positive sizes
 * each pass pushes the edges outward.
 */
using System;
using System.Drawing;

using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend
{
	internal partial class ChartDrawHelper
	{
		/// <summary>
		/// Returns the aligned core rectangle grown by type-specific margins. chartIndex selects
		/// the entry in _pixelSizes, _scaleFactors, _descriptions and maxima. singleObjectCount
		/// multiplies the slot and cube counts, and a value of 1 or more keeps columnCount and
		/// base3Count positive. For the cube types, maxima[chartIndex] must hold one value per
		/// ColumnIDs entry, or at least one for SingleObjects charts.
		/// </summary>
		RectF GetChartMaxRect(PointF pixelPoint, int chartIndex, decimal[][] maxima, int singleObjectCount)
		{
			// calculate the largest coordinate difference to pixelPoint that a chart
			// at this object would have
			SizeF size = _pixelSizes[chartIndex];
			// size itself stays the unscaled pixel size, and several margins below read it
			// directly, so stretching or halving does not affect them. SizeF is a struct, so
			// chartsize and chartbase are independent copies: chartsize may be stretched and only
			// feeds margin widths, while chartbase is never stretched and becomes the core
			// rectangle.
			SizeF chartsize = size;
			SizeF chartbase = chartsize;
			RectF rect = new RectF(0, 0, 0, 0);
			// One slot per column per object plus singleObjectCount-1 extra slots, e.g. 3 columns
			// and 2 objects give 3*2+1 = 7. Simple and stacked charts divide their margins by this
			// count.
			int columnCount = _descriptions[chartIndex].ColumnIDs.Length * singleObjectCount + (singleObjectCount - 1);
			// For example, 2 objects give 3 and 3 objects give 5. Grouped, parallel and sequential
			// charts divide their margins by this instead of by columnCount.
			int base3Count = (singleObjectCount - 1) * 2 + 1; // dimension 1, 3, 5
			// First pass: stretch chartsize along the axis the data runs on. Using max(w, w*scale)
			// means a factor below 1 never shrinks it, e.g. width 40 with factor 1.5 gives 60,
			// while factor 0.8 keeps 40.
			switch (_descriptions[chartIndex].Type)
			{
				case ChartType.Line:
				case ChartType.LineWithArea:
					// Line charts always stretch the width, whatever their face direction.
					chartsize.Width = Math.Max(chartsize.Width, size.Width * _scaleFactors[chartIndex]);
					break;
				case ChartType.Simple2DBarChart:
				case ChartType.Simple2DColumnChart:
				case ChartType.Stacked2DBarChart:
				case ChartType.Stacked2DColumnChart:
				case ChartType.StackedParallelBarChart:
				case ChartType.StackedParallelColumnChart:
				case ChartType.StackedSequentialBarChart:
				case ChartType.StackedSequentialColumnChart:
					switch (_descriptions[chartIndex].FaceDirection)
					{
						case ChartFaceDirection.Down:
						case ChartFaceDirection.Up:
							chartsize.Width = Math.Max(chartsize.Width, size.Width * _scaleFactors[chartIndex]);
							break;
						case ChartFaceDirection.Left:
						case ChartFaceDirection.Right:
							// Sideways charts divide the height by the factor instead, so here a
							// factor below 1 grows it: height 40 with factor 0.5 gives 80, while
							// factor 2 keeps 40.
							chartsize.Height = Math.Max(chartsize.Height, size.Height / _scaleFactors[chartIndex]);
							break;
					}
					break;
				default:
					break;
			}

			// additional things that may overstretch the limits
			switch (_descriptions[chartIndex].Type)
			{
				// Second pass: the pie, half-pie and listed location-analysis types halve both
				// copies along the face axis. Halving chartbase as well halves the core itself,
				// e.g. 80x60 facing up becomes 80x30.
				case ChartType.MarketP4Sales:
				case ChartType.HalfPieStanding:
				case ChartType.HalfPieLying:
				case ChartType.LocAnaPieChartOneDimensional:
				case ChartType.LocAnaPieChartTwoDimensional:
				case ChartType.LocAnaPieChartThreeDimensional:
				case ChartType.LocAnaBarChartOneDimensional:
				case ChartType.LocAnaBarChartTwoDimensional:
				case ChartType.LocAnaBarChartThreeDimensional:
					switch (_descriptions[chartIndex].FaceDirection)
					{
						case ChartFaceDirection.Down:
						case ChartFaceDirection.Up:
							chartsize.Height *= 0.5f;
							chartbase.Height *= 0.5f;
							break;
						case ChartFaceDirection.Left:
						case ChartFaceDirection.Right:
							chartsize.Width *= 0.5f;
							chartbase.Width *= 0.5f;
							break;
					}
					break;
				case ChartType.GroupedSimple2DBarChart:
				case ChartType.Grouped2DBarChart:
				case ChartType.Grouped2DColumnChart:
				case ChartType.ParallelBarChart:
				case ChartType.ParallelColumnChart:
				case ChartType.SequentialBarChart:
				case ChartType.SequentialColumnChart:
					switch (_descriptions[chartIndex].FaceDirection)
					{
						case ChartFaceDirection.Down:
						case ChartFaceDirection.Up:
							// Grouped types halve both copies only for a single object. With more
							// objects they stretch chartsize like the first pass and leave
							// chartbase alone.
							if (singleObjectCount == 1)
							{
								chartsize.Width *= 0.5f;
								chartbase.Width *= 0.5f;
							}
							else
								chartsize.Width = Math.Max(chartsize.Width, size.Width * _scaleFactors[chartIndex]);
							break;
						case ChartFaceDirection.Left:
						case ChartFaceDirection.Right:
							if (singleObjectCount == 1)
							{
								chartsize.Height *= 0.5f;
								chartbase.Height *= 0.5f;
							}
							else
								chartsize.Height = Math.Max(chartsize.Height, size.Height / _scaleFactors[chartIndex]);
							break;
					}
					break;
				default:
					break;
			}

			// allow a certain amount of overstretching the limits
			switch (_descriptions[chartIndex].Type)
			{
				// Third pass: symmetric margins sized as a share of one slot or one cube. They
				// come from chartsize, except for the ring, cube and symbol types, which use the
				// unscaled size. This case gives all four sides a quarter of the larger chartsize
				// dimension per slot, e.g. 70x40 with 7 slots gives 0.25*70/7 = 2.5 on every side.
				case ChartType.Stacked2DBarChart:
				case ChartType.StackedParallelBarChart:
				case ChartType.StackedSequentialBarChart:
					rect.Top -= 0.25f * Math.Max(chartsize.Width, chartsize.Height) / columnCount;
					rect.Bottom += 0.25f * Math.Max(chartsize.Width, chartsize.Height) / columnCount;
					rect.Left -= 0.25f * Math.Max(chartsize.Width, chartsize.Height) / columnCount;
					rect.Right += 0.25f * Math.Max(chartsize.Width, chartsize.Height) / columnCount;
					break;
				case ChartType.Stacked2DColumnChart:
				case ChartType.StackedParallelColumnChart:
				case ChartType.StackedSequentialColumnChart:
					switch (_descriptions[chartIndex].FaceDirection)
					{
						case ChartFaceDirection.Down:
						case ChartFaceDirection.Up:
							// Column variants pad only across the face axis: Top and Bottom when
							// facing up or down, Left and Right when facing sideways.
							rect.Top -= 0.25f * chartsize.Width / columnCount;
							rect.Bottom += 0.25f * chartsize.Width / columnCount;
							break;
						case ChartFaceDirection.Left:
						case ChartFaceDirection.Right:
							rect.Left -= 0.25f * chartsize.Height / columnCount;
							rect.Right += 0.25f * chartsize.Height / columnCount;
							break;
						default:
							break;
					}
					break;
				case ChartType.Grouped2DBarChart:
				case ChartType.ParallelBarChart:
				case ChartType.SequentialBarChart:
					switch (_descriptions[chartIndex].FaceDirection)
					{
						case ChartFaceDirection.Down:
						case ChartFaceDirection.Up:
							// Grouped bars divide by base3Count, e.g. width 60 with 2 objects
							// (base3Count 3) gives 0.25*60/3 = 5 on every side.
							rect.Top -= 0.25f * chartsize.Width / base3Count;
							rect.Bottom += 0.25f * chartsize.Width / base3Count;
							rect.Left -= 0.25f * chartsize.Width / base3Count;
							rect.Right += 0.25f * chartsize.Width / base3Count;
							break;
						case ChartFaceDirection.Left:
						case ChartFaceDirection.Right:
							rect.Top -= 0.25f * chartsize.Height / base3Count;
							rect.Bottom += 0.25f * chartsize.Height / base3Count;
							rect.Left -= 0.25f * chartsize.Height / base3Count;
							rect.Right += 0.25f * chartsize.Height / base3Count;
							break;
					}
					break;
				case ChartType.Grouped2DColumnChart:
				case ChartType.ParallelColumnChart:
				case ChartType.SequentialColumnChart:
					switch (_descriptions[chartIndex].FaceDirection)
					{
						case ChartFaceDirection.Down:
						case ChartFaceDirection.Up:
							rect.Top -= 0.25f * chartsize.Width / base3Count;
							rect.Bottom += 0.25f * chartsize.Width / base3Count;
							break;
						case ChartFaceDirection.Left:
						case ChartFaceDirection.Right:
							rect.Left -= 0.25f * chartsize.Height / base3Count;
							rect.Right += 0.25f * chartsize.Height / base3Count;
							break;
					}
					break;
				case ChartType.MarketP4DistributionSingle:
				case ChartType.HalfRingStanding:
				case ChartType.LocAnaPieChartTwoDimensionalSingle:
					// A fixed 5% of the unscaled size on each side, e.g. a 100x80 chart gets 5
					// left and right and 4 above and below.
					rect.Top -= 0.05f * size.Height;
					rect.Bottom += 0.05f * size.Height;
					rect.Left -= 0.05f * size.Width;
					rect.Right += 0.05f * size.Width;
					break;
				case ChartType.MarketP4SalesAndDistributionSingle:
				case ChartType.HalfRingLying:
				case ChartType.LocAnaPieChartThreeDimensionalSingle:
					// These types halve both heights only here, which also halves the core. They
					// then add 10% of the full unscaled height above and below, e.g. height 80
					// gives a core 40 high with 8 extra on each side.
					chartbase.Height *= 0.5f;
					chartsize.Height *= 0.5f;
					rect.Top -= 0.1f * size.Height;
					rect.Bottom += 0.1f * size.Height;
					break;
				case ChartType.BarMarketPotentialPercentage:
				case ChartType.BarMarketPotentialPercentageSingle:
					// A UnitsPerCube of 0 is treated as 1 so the divisions below stay finite.
					float cubePerObject = _descriptions[chartIndex].UnitsPerCube;
					if (cubePerObject == 0)
						cubePerObject = 1;
					// For SingleObjects charts the cube count is the first maximum times
					// singleObjectCount. Otherwise it is the sum over every column of that
					// column's maximum, with each divided by units per cube and rounded.
					// Math.Round rounds halves to even, so 2.5 gives 2 and 3.5 gives 4. For
					// example, 3 objects, maximum 12.4 and 2 units per cube give round(18.6) = 19
					// cubes, so 5 per side.
					int cubeCount = 0;
                    if (_descriptions[chartIndex].SingleObjects)
                        cubeCount = (int)Math.Round(singleObjectCount * (float)maxima[chartIndex][0] / cubePerObject);
                    else
                        for (int column = 0; column < _descriptions[chartIndex].ColumnIDs.Length; ++column)
                            cubeCount += (int)Math.Round((float)maxima[chartIndex][column] / cubePerObject);
					// Cubes are laid out in a square, so the side is the rounded-up root, e.g. 10
					// cubes give 4 per side. With cubeCount 0 the side is held at 1 so the
					// margin divisions stay finite.
					int cubesPerSide = Math.Max(1, (int)Math.Ceiling(Math.Sqrt(cubeCount)));
					// Each side gets a quarter of one cube edge, e.g. height 100 with 5 cubes per
					// side adds 5 above and 5 below.
					rect.Top -= 0.25f * size.Height / cubesPerSide;
					rect.Bottom += 0.25f * size.Height / cubesPerSide;
					rect.Left -= 0.25f * size.Width / cubesPerSide;
					rect.Right += 0.25f * size.Width / cubesPerSide;
					break;
				case ChartType.SymbolChart:
					// Symbol charts get a quarter of the full unscaled size on every side, e.g. a
					// 40x40 symbol adds 10 each way.
					rect.Top -= 0.25f * size.Height;
					rect.Bottom += 0.25f * size.Height;
					rect.Left -= 0.25f * size.Width;
					rect.Right += 0.25f * size.Width;
					break;
				default:
					break;
			}

			// include base (and y axis, if existing)
			bool yaxis = false;
			// Fourth pass: a drawn y axis adds margins for the bar and column types and sets
			// yaxis, which makes the base pass skip, so such a chart never gets both. Types not
			// listed here leave yaxis false and reach the base pass even when DrawYAxis is set.
			if (_descriptions[chartIndex].DrawYAxis)
				switch (_descriptions[chartIndex].Type)
				{
					case ChartType.Simple2DBarChart:
					case ChartType.Simple2DColumnChart:
						switch (_descriptions[chartIndex].FaceDirection)
						{
							case ChartFaceDirection.Down:
							case ChartFaceDirection.Up:
								// Simple charts pad half a slot on the two sides across the face
								// axis, e.g. width 70 over 7 slots adds 5 on the left and 5 on the
								// right.
								rect.Left -= 0.5f * chartsize.Width / columnCount;
								rect.Right += 0.5f * chartsize.Width / columnCount;
								break;
							case ChartFaceDirection.Left:
							case ChartFaceDirection.Right:
								rect.Top -= 0.5f * chartsize.Height / columnCount;
								rect.Bottom += 0.5f * chartsize.Height / columnCount;
								break;
						}
						yaxis = true;
						break;
					case ChartType.Stacked2DBarChart:
					case ChartType.StackedParallelBarChart:
					case ChartType.StackedSequentialBarChart:
						switch (_descriptions[chartIndex].FaceDirection)
						{
							case ChartFaceDirection.Down:
							case ChartFaceDirection.Up:
								// These margins add to the third-pass ones. A stacked bar facing
								// up whose width is the larger dimension ends with half a slot
								// above and below and a whole slot (0.25 + 0.75) on the left and
								// right.
								rect.Top -= 0.25f * chartsize.Width / columnCount;
								rect.Bottom += 0.25f * chartsize.Width / columnCount;
								rect.Left -= 0.75f * chartsize.Width / columnCount;
								rect.Right += 0.75f * chartsize.Width / columnCount;
								break;
							case ChartFaceDirection.Left:
							case ChartFaceDirection.Right:
								rect.Left -= 0.25f * chartsize.Height / columnCount;
								rect.Right += 0.25f * chartsize.Height / columnCount;
								rect.Top -= 0.75f * chartsize.Height / columnCount;
								rect.Bottom += 0.75f * chartsize.Height / columnCount;
								break;
						}
						yaxis = true;
						break;
					case ChartType.Stacked2DColumnChart:
					case ChartType.StackedParallelColumnChart:
					case ChartType.StackedSequentialColumnChart:
						switch (_descriptions[chartIndex].FaceDirection)
						{
							case ChartFaceDirection.Down:
							case ChartFaceDirection.Up:
								rect.Top -= 0.25f * chartsize.Width / columnCount;
								rect.Bottom += 0.25f * chartsize.Width / columnCount;
								// Column types use a full slot on the long sides instead of three
								// quarters.
								rect.Left -= chartsize.Width / columnCount;
								rect.Right += chartsize.Width / columnCount;
								break;
							case ChartFaceDirection.Left:
							case ChartFaceDirection.Right:
								rect.Left -= 0.25f * chartsize.Height / columnCount;
								rect.Right += 0.25f * chartsize.Height / columnCount;
								rect.Top -= chartsize.Height / columnCount;
								rect.Bottom += chartsize.Height / columnCount;
								break;
						}
						yaxis = true;
						break;
					case ChartType.GroupedSimple2DBarChart:
						switch (_descriptions[chartIndex].FaceDirection)
						{
							case ChartFaceDirection.Down:
							case ChartFaceDirection.Up:
								rect.Left -= 0.5f * chartsize.Width / base3Count;
								rect.Right += 0.5f * chartsize.Width / base3Count;
								break;
							case ChartFaceDirection.Left:
							case ChartFaceDirection.Right:
								rect.Top -= 0.5f * chartsize.Height / base3Count;
								rect.Bottom += 0.5f * chartsize.Height / base3Count;
								break;
						}
						yaxis = true;
						break;
					case ChartType.Grouped2DBarChart:
					case ChartType.ParallelBarChart:
					case ChartType.SequentialBarChart:
						switch (_descriptions[chartIndex].FaceDirection)
						{
							case ChartFaceDirection.Down:
							case ChartFaceDirection.Up:
								rect.Top -= 0.25f * chartsize.Width / base3Count;
								rect.Bottom += 0.25f * chartsize.Width / base3Count;
								rect.Left -= 0.75f * chartsize.Width / base3Count;
								rect.Right += 0.75f * chartsize.Width / base3Count;
								break;
							case ChartFaceDirection.Left:
							case ChartFaceDirection.Right:
								rect.Left -= 0.25f * chartsize.Height / base3Count;
								rect.Right += 0.25f * chartsize.Height / base3Count;
								rect.Top -= 0.75f * chartsize.Height / base3Count;
								rect.Bottom += 0.75f * chartsize.Height / base3Count;
								break;
						}
						yaxis = true;
						break;
					case ChartType.Grouped2DColumnChart:
					case ChartType.ParallelColumnChart:
					case ChartType.SequentialColumnChart:
						switch (_descriptions[chartIndex].FaceDirection)
						{
							case ChartFaceDirection.Down:
							case ChartFaceDirection.Up:
								rect.Top -= 0.25f * chartsize.Width / base3Count;
								rect.Bottom += 0.25f * chartsize.Width / base3Count;
								rect.Left -= chartsize.Width / base3Count;
								rect.Right += chartsize.Width / base3Count;
								break;
							case ChartFaceDirection.Left:
							case ChartFaceDirection.Right:
								rect.Left -= 0.25f * chartsize.Height / base3Count;
								rect.Right += 0.25f * chartsize.Height / base3Count;
								rect.Top -= chartsize.Height / base3Count;
								rect.Bottom += chartsize.Height / base3Count;
								break;
						}
						yaxis = true;
						break;
					default:
						break;
				}
			// Fifth pass, only when no y axis was added: the base margin goes on one side only,
			// chosen by face direction. Down pads Bottom, Up pads Top, Left pads Right and Right
			// pads Left. The cross sides get the same three quarters or full slot as with an axis.
			if (_descriptions[chartIndex].DrawBase && ! yaxis)
				switch (_descriptions[chartIndex].Type)
				{
					case ChartType.Simple2DBarChart:
					case ChartType.Simple2DColumnChart:
						switch (_descriptions[chartIndex].FaceDirection)
						{
							case ChartFaceDirection.Down:
							case ChartFaceDirection.Up:
								rect.Left -= 0.5f * chartsize.Width / columnCount;
								rect.Right += 0.5f * chartsize.Width / columnCount;
								break;
							case ChartFaceDirection.Left:
							case ChartFaceDirection.Right:
								rect.Top -= 0.5f * chartsize.Height / columnCount;
								rect.Bottom += 0.5f * chartsize.Height / columnCount;
								break;
						}
						break;
					case ChartType.Stacked2DBarChart:
					case ChartType.StackedParallelBarChart:
					case ChartType.StackedSequentialBarChart:
						switch (_descriptions[chartIndex].FaceDirection)
						{
							case ChartFaceDirection.Down:
								rect.Bottom += 0.25f * chartsize.Width / columnCount;
								rect.Left -= 0.75f * chartsize.Width / columnCount;
								rect.Right += 0.75f * chartsize.Width / columnCount;
								break;
							case ChartFaceDirection.Up:
								rect.Top -= 0.25f * chartsize.Width / columnCount;
								rect.Left -= 0.75f * chartsize.Width / columnCount;
								rect.Right += 0.75f * chartsize.Width / columnCount;
								break;
							case ChartFaceDirection.Left:
								rect.Right += 0.25f * chartsize.Height / columnCount;
								rect.Top -= 0.75f * chartsize.Height / columnCount;
								rect.Bottom += 0.75f * chartsize.Height / columnCount;
								break;
							case ChartFaceDirection.Right:
								rect.Left -= 0.25f * chartsize.Height / columnCount;
								rect.Top -= 0.75f * chartsize.Height / columnCount;
								rect.Bottom += 0.75f * chartsize.Height / columnCount;
								break;
						}
						break;
					case ChartType.Stacked2DColumnChart:
					case ChartType.StackedParallelColumnChart:
					case ChartType.StackedSequentialColumnChart:
						switch (_descriptions[chartIndex].FaceDirection)
						{
							case ChartFaceDirection.Down:
								rect.Bottom += 0.25f * chartsize.Width / columnCount;
								rect.Left -= chartsize.Width / columnCount;
								rect.Right += chartsize.Width / columnCount;
								break;
							case ChartFaceDirection.Up:
								rect.Top -= 0.25f * chartsize.Width / columnCount;
								rect.Left -= chartsize.Width / columnCount;
								rect.Right += chartsize.Width / columnCount;
								break;
							case ChartFaceDirection.Left:
								rect.Right += 0.25f * chartsize.Height / columnCount;
								rect.Top -= chartsize.Height / columnCount;
								rect.Bottom += chartsize.Height / columnCount;
								break;
							case ChartFaceDirection.Right:
								rect.Left -= 0.25f * chartsize.Height / columnCount;
								rect.Top -= chartsize.Height / columnCount;
								rect.Bottom += chartsize.Height / columnCount;
								break;
						}
						break;
					case ChartType.GroupedSimple2DBarChart:
						switch (_descriptions[chartIndex].FaceDirection)
						{
							case ChartFaceDirection.Down:
							case ChartFaceDirection.Up:
								rect.Left -= 0.5f * chartsize.Width / base3Count;
								rect.Right += 0.5f * chartsize.Width / base3Count;
								break;
							case ChartFaceDirection.Left:
							case ChartFaceDirection.Right:
								rect.Top -= 0.5f * chartsize.Height / base3Count;
								rect.Bottom += 0.5f * chartsize.Height / base3Count;
								break;
						}
						break;
					case ChartType.Grouped2DBarChart:
					case ChartType.ParallelBarChart:
					case ChartType.SequentialBarChart:
						switch (_descriptions[chartIndex].FaceDirection)
						{
							case ChartFaceDirection.Down:
								rect.Bottom += 0.25f * chartsize.Width / base3Count;
								rect.Left -= 0.75f * chartsize.Width / base3Count;
								rect.Right += 0.75f * chartsize.Width / base3Count;
								break;
							case ChartFaceDirection.Up:
								rect.Top -= 0.25f * chartsize.Width / base3Count;
								rect.Left -= 0.75f * chartsize.Width / base3Count;
								rect.Right += 0.75f * chartsize.Width / base3Count;
								break;
							case ChartFaceDirection.Left:
								rect.Right += 0.25f * chartsize.Height / base3Count;
								rect.Top -= 0.75f * chartsize.Height / base3Count;
								rect.Bottom += 0.75f * chartsize.Height / base3Count;
								break;
							case ChartFaceDirection.Right:
								rect.Left -= 0.25f * chartsize.Height / base3Count;
								rect.Top -= 0.75f * chartsize.Height / base3Count;
								rect.Bottom += 0.75f * chartsize.Height / base3Count;
								break;
						}
						break;
					case ChartType.Grouped2DColumnChart:
					case ChartType.ParallelColumnChart:
					case ChartType.SequentialColumnChart:
						switch (_descriptions[chartIndex].FaceDirection)
						{
							case ChartFaceDirection.Down:
								rect.Bottom += 0.25f * chartsize.Width / base3Count;
								rect.Left -= chartsize.Width / base3Count;
								rect.Right += chartsize.Width / base3Count;
								break;
							case ChartFaceDirection.Up:
								rect.Top -= 0.25f * chartsize.Width / base3Count;
								rect.Left -= chartsize.Width / base3Count;
								rect.Right += chartsize.Width / base3Count;
								break;
							case ChartFaceDirection.Left:
								rect.Right += 0.25f * chartsize.Height / base3Count;
								rect.Top -= chartsize.Height / base3Count;
								rect.Bottom += chartsize.Height / base3Count;
								break;
							case ChartFaceDirection.Right:
								rect.Left -= 0.25f * chartsize.Height / base3Count;
								rect.Top -= chartsize.Height / base3Count;
								rect.Bottom += chartsize.Height / base3Count;
								break;
						}
						break;
					case ChartType.MarketP4Sales:
					case ChartType.LocAnaPieChartOneDimensional:
					case ChartType.LocAnaBarChartOneDimensional:
						// One-dimensional types pad 10% of the unscaled size on both sides across
						// the face axis.
						switch (_descriptions[chartIndex].FaceDirection)
						{
							case ChartFaceDirection.Down:
							case ChartFaceDirection.Up:
								rect.Left -= 0.1f * size.Width;
								rect.Right += 0.1f * size.Width;
								break;
							case ChartFaceDirection.Left:
							case ChartFaceDirection.Right:
								rect.Top -= 0.1f * size.Height;
								rect.Bottom += 0.1f * size.Height;
								break;
						}
						break;
					case ChartType.HalfPieStanding:
					case ChartType.LocAnaPieChartTwoDimensional:
					case ChartType.LocAnaBarChartTwoDimensional:
						// Two-dimensional half-pie types pad 5% on the face side and 15% on both
						// cross sides, e.g. a 100x80 chart facing down gets 4 below and 15 left
						// and right.
						switch (_descriptions[chartIndex].FaceDirection)
						{
							case ChartFaceDirection.Down:
								rect.Bottom += 0.05f * size.Height;
								rect.Left -= 0.15f * size.Width;
								rect.Right += 0.15f * size.Width;
								break;
							case ChartFaceDirection.Up:
								rect.Top -= 0.05f * size.Height;
								rect.Left -= 0.15f * size.Width;
								rect.Right += 0.15f * size.Width;
								break;
							case ChartFaceDirection.Left:
								rect.Right += 0.05f * size.Width;
								rect.Top -= 0.15f * size.Height;
								rect.Bottom += 0.15f * size.Height;
								break;
							case ChartFaceDirection.Right:
								rect.Left -= 0.05f * size.Width;
								rect.Top -= 0.15f * size.Height;
								rect.Bottom += 0.15f * size.Height;
								break;
						}
						break;
					case ChartType.BarMarketPotentialAbsolute:
					case ChartType.BarMarketPotentialAbsoluteSingle:
						// cubePerObject, cubeCount and cubesPerSide are declared in this switch
						// section. C# scopes them to the whole switch block, so the later cube
						// cases reuse them with plain assignments.
						float cubePerObject = _descriptions[chartIndex].UnitsPerCube;
						if (cubePerObject == 0)
							cubePerObject = 1;
						int cubeCount = 0;
						if (_descriptions[chartIndex].SingleObjects)
							cubeCount = (int)Math.Round(singleObjectCount * (float)maxima[chartIndex][0] / cubePerObject);
						else
							for (int column = 0; column < _descriptions[chartIndex].ColumnIDs.Length; ++column)
								cubeCount += (int)Math.Round((float)maxima[chartIndex][column] / cubePerObject);
						int cubesPerSide = Math.Max(1, (int)Math.Ceiling(Math.Sqrt(cubeCount)));
						// Absolute cube charts pad half a cube edge on the left and right only,
						// e.g. width 100 with 4 cubes per side adds 12.5 each way.
						rect.Left -= 0.5f * size.Width / cubesPerSide;
						rect.Right += 0.5f * size.Width / cubesPerSide;
						break;
					case ChartType.BarMarketPotentialPercentage:
					case ChartType.BarMarketPotentialPercentageSingle:
						cubePerObject = _descriptions[chartIndex].UnitsPerCube;
						if (cubePerObject == 0)
							cubePerObject = 1;
						cubeCount = 0;
						if (_descriptions[chartIndex].SingleObjects)
							cubeCount = (int)Math.Round(singleObjectCount * (float)maxima[chartIndex][0] / cubePerObject);
						else
							for (int column = 0; column < _descriptions[chartIndex].ColumnIDs.Length; ++column)
								cubeCount += (int)Math.Round((float)maxima[chartIndex][column] / cubePerObject);
						cubesPerSide = Math.Max(1, (int)Math.Ceiling(Math.Sqrt(cubeCount)));
						// Percentage cube charts pad the Bottom edge whatever the face direction,
						// plus three quarters of a cube left and right. Together with the
						// third-pass quarter margins this gives half a cube below, a quarter above
						// and a whole cube on each side.
						rect.Bottom += 0.25f * size.Height / cubesPerSide;
						rect.Left -= 0.75f * size.Width / cubesPerSide;
						rect.Right += 0.75f * size.Width / cubesPerSide;
						break;
					case ChartType.BarMarketPotentialPercentage200:
						cubePerObject = _descriptions[chartIndex].UnitsPerCube;
						if (cubePerObject == 0)
							cubePerObject = 1;
						cubeCount = 0;
						// This type always sums every column maximum and has no SingleObjects
						// branch.
						for (int column = 0; column < _descriptions[chartIndex].ColumnIDs.Length; ++column)
							cubeCount += (int)Math.Round((float)maxima[chartIndex][column] / cubePerObject);
						// The per-corner count is the rounded-up cube root, e.g. 30 cubes give 4,
						// and 0 cubes is held at 1. Margins are further divided by 1.5, so width
						// 120 with 4 per corner adds 0.75*120/4/1.5 = 15 on the left and right.
						int cubesPerCorner = Math.Max(1, (int)Math.Ceiling(Math.Pow(cubeCount, 1.0/3)));
						rect.Bottom += 0.25f * size.Height / cubesPerCorner / 1.5f;
						rect.Left -= 0.75f * size.Width / cubesPerCorner / 1.5f;
						rect.Right += 0.75f * size.Width / cubesPerCorner / 1.5f;
						break;
					default:
						break;
				}

			// calculate enclosing rectangle
			RectF result = new RectF(pixelPoint.X, pixelPoint.Y, pixelPoint.X, pixelPoint.Y);
			// The result starts as a point-sized rectangle at the anchor, with RectF taking left,
			// top, right and bottom edges as these cases use them. Only a value outside the nine
			// listed ContentAlignment members keeps it. Otherwise chartbase is placed around the
			// point: Bottom variants run toward larger Y, Top variants toward smaller Y and Middle
			// variants are centred. Left variants end at the point's X and Right variants start
			// there. For example, MiddleCenter at (100,50) with chartbase 40x20 gives left 80, top
			// 40, right 120 and bottom 60.
			switch (_descriptions[chartIndex].Alignment)
			{
				case ContentAlignment.BottomCenter:
					result = new RectF(pixelPoint.X - chartbase.Width / 2, pixelPoint.Y,
						pixelPoint.X + chartbase.Width / 2, pixelPoint.Y + chartbase.Height);
					break;
				case ContentAlignment.BottomLeft:
					result = new RectF(pixelPoint.X - chartbase.Width, pixelPoint.Y,
						pixelPoint.X, pixelPoint.Y + chartbase.Height);
					break;
				case ContentAlignment.BottomRight:
					result = new RectF(pixelPoint.X, pixelPoint.Y,
						pixelPoint.X + chartbase.Width, pixelPoint.Y + chartbase.Height);
					break;
				case ContentAlignment.MiddleCenter:
					result = new RectF(pixelPoint.X - chartbase.Width / 2, pixelPoint.Y - chartbase.Height / 2,
						pixelPoint.X + chartbase.Width / 2, pixelPoint.Y + chartbase.Height / 2);
					break;
				case ContentAlignment.MiddleLeft:
					result = new RectF(pixelPoint.X - chartbase.Width, pixelPoint.Y - chartbase.Height / 2,
						pixelPoint.X, pixelPoint.Y + chartbase.Height / 2);
					break;
				case ContentAlignment.MiddleRight:
					result = new RectF(pixelPoint.X, pixelPoint.Y - chartbase.Height / 2,
						pixelPoint.X + chartbase.Width, pixelPoint.Y + chartbase.Height / 2);
					break;
				case ContentAlignment.TopCenter:
					result = new RectF(pixelPoint.X - chartbase.Width / 2, pixelPoint.Y - chartbase.Height,
						pixelPoint.X + chartbase.Width / 2, pixelPoint.Y);
					break;
				case ContentAlignment.TopLeft:
					result = new RectF(pixelPoint.X - chartbase.Width, pixelPoint.Y - chartbase.Height,
						pixelPoint.X, pixelPoint.Y);
					break;
				case ContentAlignment.TopRight:
					result = new RectF(pixelPoint.X, pixelPoint.Y - chartbase.Height,
						pixelPoint.X + chartbase.Width, pixelPoint.Y);
					break;
			}
			// Margins were gathered as negative Left/Top and positive Right/Bottom offsets, so
			// adding them widens the core. In the example, a Left margin of -2.5 moves the left
			// edge from 80 to 77.5.
			result.Left += rect.Left;
			result.Right += rect.Right;
			result.Top += rect.Top;
			result.Bottom += rect.Bottom;
			return result;
		}
	}
}
