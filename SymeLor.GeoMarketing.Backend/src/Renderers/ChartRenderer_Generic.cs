/*
 * Draws a chart layer over a geo box. It first lets the object renderer draw the underlying map
 * objects, opaque or transparent. It then works out a pixel size and a value buffer for each
 * partial chart, and collects the visible objects whose anchor lies in the projected box. After
 * sorting those objects, it hands each one's column values to a ChartDrawHelper. The value buffers
 * are allocated once and overwritten for every object, so the helper only ever sees the current
 * object's values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;

namespace SymeLor.GeoMarketing.Backend.Renderers
{
	/// <summary>
	/// This class realises the drawing of charts.
	/// </summary>
	public partial class ChartRenderer : IBackendRenderer
	{

		#region Methods

		/// <summary>
		/// Draws the object for which this object is responsible.
		/// </summary>
		/// <param name="geoBox">The box which has to be covered.</param>
		/// <param name="drawManager">The draw manager to be utilized.</param>
		/// <param name="dmBuffer">A buffer instance to be used.</param>
		/// <param name="safeGeoDistance">The number of geo units which are safety margin for disabling draw operations.</param>
		/// <param name="sortedIndices">
		/// A sorted array of geo object indices. Used e.g. by Select display to display 
		/// only selected objects (pass the selection list here). 
		/// None-geo objects are always drawn.
		/// </param>
		public void Draw(BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, int[] sortedIndices)
		{
			// The disposal check runs before any use of the layer, data or renderer fields.
			if (_disposed)
				throw new System.ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

			// draw map
			if ((_data.DrawObjects) && (_objectRenderer!=null))
			{
				// Only regular layers without the transparency flag use the opaque draw path;
				// every other combination draws transparently.
				if ((_layer.Type == LayerType.regular) && (!_data.DrawTransparent))
					_objectRenderer.Draw(geoBox, drawManager, dmBuffer, safeGeoDistance, sortedIndices);
				else
					_objectRenderer.DrawTransparent(geoBox, drawManager, dmBuffer, safeGeoDistance, sortedIndices);
			}
			

			// Runs before the object loop, because the extrema fields (_minima, _maxima, _maxSum,
			// _maxSpan, _maxPosNeg) are passed to DrawChart further down.
			CacheExtrema();

			// set up value arrays
			decimal[][,] values = new decimal[_data.PartialCharts.Length][,];
			// Holds one pixel size per partial chart, indexed like _data.PartialCharts, and is
			// read by CalcChartSize.
			SizeF[] sizes = new SizeF[_data.PartialCharts.Length];
			for (int p = 0; p < _data.PartialCharts.Length; p++)
			{
				// calc size in layout or device units
				float maxSize = _data.PartialCharts[p].MaximumChartSize;
				// With geo fixation the maximum size is given in geo units, so it is first
				// converted to layout units through the current transformation; otherwise it is
				// already a layout value.
				if (_data.PartialCharts[p].SizeFixation == SizeFixationType.Geo)
				{
					maxSize = (float)Map.GeoToLayout(drawManager.Transformation, _data.PartialCharts[p].MaximumChartSize);
				}
				// The square size is turned into clip-box pixels. For example, a maximum of 10
				// gives a 10 by 10 layout size before conversion.
				SizeF sizeF = drawManager.LDC.FromLayoutToClipBoxPixel(new SizeF(maxSize, maxSize));
				sizes[p] = sizeF;

				// Shapes the reusable value buffer for each chart type. Multi-value types get one
				// row per column, the two 3D bar types get exactly three rows, and line and stack
				// types get a single row. Any type not listed leaves values[p] as null.
				switch (_data.PartialCharts[p].Type)
				{
					case ChartType.barDiagram:
					case ChartType.barCylinder:
					case ChartType.barCylinder3D:
					case ChartType.barHeart:
					case ChartType.barPyramid:
					case ChartType.barRectangle3D:
					case ChartType.barVase:
					case ChartType.piDiagram:
					case ChartType.piPyramid:
					case ChartType.piCone:
					case ChartType.barGlass:
					case ChartType.bubbleColor:
					case ChartType.bubbleColorSize:
					case ChartType.symbolColorSize:
					case ChartType.symbolColor:
					case ChartType.cubeGroup:
					case ChartType.cubeGroup3D:
					case ChartType.Pie2D:
					case ChartType.PieStanding:
					case ChartType.PieLying:
					case ChartType.HalfPie2D:
					case ChartType.HalfPieStanding:
					case ChartType.HalfPieLying:
					case ChartType.Ring2D:
					case ChartType.RingStanding:
					case ChartType.RingLying:
					case ChartType.HalfRing2D:
					case ChartType.HalfRingStanding:
					case ChartType.HalfRingLying:
					case ChartType.Segments2D:
					case ChartType.SegmentsStanding:
					case ChartType.SegmentsLying:
					case ChartType.HalfSegments2D:
					case ChartType.HalfSegmentsStanding:
					case ChartType.HalfSegmentsLying:
					case ChartType.MultiCount:
					case ChartType.MultiCount25D:
					case ChartType.Star:
					case ChartType.StarBars:
					case ChartType.StarTies:
					case ChartType.StarAreas:
					case ChartType.AreaStripedTriangle:
					case ChartType.AreaPartitionedTriangle:
					case ChartType.AreaPartitionedSquare:
					case ChartType.AreaConcentricCircles:
						values[p] = new decimal[_columns[p].Length, 1];
						break;

					case ChartType.barDiagram3D:
					case ChartType.barCylinderSize3D:
						values[p] = new decimal[3, 1];
						break;

					case ChartType.pLine:
					case ChartType.pLine2D:
					case ChartType.pLine3D:
					case ChartType.cubeStack:
					case ChartType.cubeStack2D:
					case ChartType.cubeStack3D:
						values[p] = new decimal[1, 1];
						break;

					default:
						break;
				}
			}

			// tilt information
			float zXFactor = (float)-Math.Sin(drawManager.Transformation.TiltAxisAngle);
			float zYFactor = (float)-Math.Cos(drawManager.Transformation.TiltAxisAngle);
			double tiltAngle = drawManager.Transformation.TiltAngle;

			// gather and sort objects to be drawn (all in clipped rectangle / visible ones)
			List<ChartObjectData> chartObjects = new List<ChartObjectData>(_layer.LogicalObjectCount_Impl);
			// The box is widened by the largest draw offsets, so that charts whose anchor lies
			// just outside it but whose graphics reach inside are still kept.
			RectF projRect = drawManager.Transformation.ApplyForward(drawManager.Projection.Project(geoBox), true);
			RECTANGLE drawOffsets = GetMaxDrawOffset(drawManager.SkinItem, drawManager.Transformation, drawManager.Projection, drawManager.ReferencePoint);
			projRect.Left += drawOffsets.Left;
			projRect.Right += drawOffsets.Right;
			projRect.Top += drawOffsets.Top;
			projRect.Bottom += drawOffsets.Bottom;

			for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++)
			{
				// Deleted or grouped objects, invisible objects, and objects missing from
				// sortedIndices are skipped. The binary search assumes sortedIndices is sorted
				// ascending.
				if (_layer.IsDeletedOrGrouped_Impl(i)) continue;
				if (!_mapLayer.IsObjectVisible_Impl(i)) continue;
				if ((sortedIndices != null) && (Array.BinarySearch<int>(sortedIndices, i) < 0)) continue;
				Point geoPoint = _mapLayer.GetGeoAnchorPoint_Impl(i);
				PointF layoutPoint = drawManager.Transformation.ApplyForward(drawManager.Projection.Project(geoPoint));
				// Only objects whose projected anchor falls inside the widened box are collected.
				if (!projRect.ContainsL(layoutPoint)) continue;
				ChartObjectData chartObj = new ChartObjectData();
				chartObj.Index = i;
				chartObj.LayoutPoint = layoutPoint;
				// Size is only needed for the untilted size sort; tilted views sort by Pos3D, so 0
				// is stored there instead.
				if (tiltAngle == 0.0)
				{					
					chartObj.Size = CalcChartSize(i, values, sizes);
				}
				else
				{
					chartObj.Size = 0;
				}
				// cache the computed z-coordinate to avoid re-computing the coordinate at every comparison
				chartObj.Pos3D = chartObj.LayoutPoint.X * zXFactor + chartObj.LayoutPoint.Y * zYFactor;
				chartObjects.Add(chartObj);
			}
			
			// The sort order is the drawing order, so objects drawn later are painted over earlier
			// ones.
			if (tiltAngle == 0.0)
			{				
				// sort by size
				chartObjects.Sort(new ChartSizeComparer());
			}
			else
			{
				// sort by position
				chartObjects.Sort(new ChartPositionComparer());
			}

			// loop over all objects and draw them hierarchically
			int[] arrayDirection = new int[_data.PartialCharts.Length];
			// Every partial chart is given direction 1 before the helper is built.
			for (int i = 0; i < arrayDirection.Length; i++)
			{
				arrayDirection[i] = 1;
			}
			ChartDrawHelper helper = new ChartDrawHelper(drawManager, _owner.Project as Project, _data.PartialCharts, arrayDirection);

			foreach (ChartObjectData cod in chartObjects)
			{
				// Cancellation is checked once per object and again once per partial chart.
				if (drawManager.Cancelled) break;
				// get values of this object from all columns and build an array
				bool hasValues = false;
				for (int p = 0; p < _data.PartialCharts.Length; p++)
				{
					if (drawManager.Cancelled) break;
					// A partial chart without column IDs ends the whole method, so no further
					// objects are drawn in this call.
					if (_data.PartialCharts[p].ColumnIDs == null || _data.PartialCharts[p].ColumnIDs.Length == 0)
					{
						return;
					}
					switch (_data.PartialCharts[p].Type)
					{
						case ChartType.barDiagram:
						case ChartType.barCylinder:
						case ChartType.barCylinder3D:
						case ChartType.barHeart:
						case ChartType.barPyramid:
						case ChartType.barRectangle3D:
						case ChartType.barVase:
						case ChartType.piDiagram:
						case ChartType.piPyramid:
						case ChartType.piCone:
						case ChartType.barGlass:
						case ChartType.bubbleColor:
						case ChartType.bubbleColorSize:
						case ChartType.symbolColorSize:
						case ChartType.symbolColor:
						case ChartType.cubeGroup:
						case ChartType.cubeGroup3D:
						case ChartType.Pie2D:
						case ChartType.PieStanding:
						case ChartType.PieLying:
						case ChartType.HalfPie2D:
						case ChartType.HalfPieStanding:
						case ChartType.HalfPieLying:
						case ChartType.Ring2D:
						case ChartType.RingStanding:
						case ChartType.RingLying:
						case ChartType.HalfRing2D:
						case ChartType.HalfRingStanding:
						case ChartType.HalfRingLying:
						case ChartType.Segments2D:
						case ChartType.SegmentsStanding:
						case ChartType.SegmentsLying:
						case ChartType.HalfSegments2D:
						case ChartType.HalfSegmentsStanding:
						case ChartType.HalfSegmentsLying:
						case ChartType.MultiCount:
						case ChartType.MultiCount25D:
						case ChartType.Star:
						case ChartType.StarBars:
						case ChartType.StarTies:
						case ChartType.StarAreas:
						case ChartType.AreaStripedTriangle:
						case ChartType.AreaPartitionedTriangle:
						case ChartType.AreaPartitionedSquare:
						case ChartType.AreaConcentricCircles:

							// The value of every column is read into its own row. hasValues
							// accumulates across all partial charts, so an object is drawn if any
							// one of its values is nonzero.
							for (int i = 0; i < _columns[p].Length; i++)
							{
								values[p][i, 0] = GetColumnValue(_columns[p][i], cod.Index);
								hasValues |= values[p][i, 0] != 0;
							}
							break;

						case ChartType.barDiagram3D:
						case ChartType.barCylinderSize3D:

							// Reads at most three columns, matching the three rows allocated for
							// these types.
							for (int i = 0; i < Math.Min(3, _columns[p].Length); i++)
							{
								values[p][i, 0] = GetColumnValue(_columns[p][i], cod.Index);
								hasValues |= values[p][i, 0] != 0;
							}
							break;

						case ChartType.pLine2D:
						case ChartType.pLine3D:
						case ChartType.pLine:
						case ChartType.cubeStack:
						case ChartType.cubeStack2D:
						case ChartType.cubeStack3D:
							
							// Only the first column is read for line and stack types.
							values[p][0, 0] = GetColumnValue(_columns[p][0], cod.Index);
							hasValues |= values[p][0, 0] != 0;
							break;
					}
					
				}
				if (hasValues)
				{
					// The last argument is a new array with one null entry per partial chart.
					helper.DrawChart(cod.LayoutPoint, values, _minima, _maxima, _maxSum, _maxSpan, _maxPosNeg, _columns, new string[values.Length][]);
				}
			}
		}
		#endregion
	}
}
