/*
 * Builds the free labels for line layers, which are placed along line geometry in layout
 * coordinates. CreateRiverLabels scans the layer's objects, optionally tile by tile, and cuts each
 * polyline into the pieces lying inside a clip rectangle. It then writes the label several times
 * along each piece through WriteOnRiverPart, which tries one of two candidate paths and falls back
 * to the other. CreateStreetLabels and CreateAdditionalLabels take prepared segment groups from
 * StreetLabelData and hand one polyline per group to CreateFreeLabel. All of them append to a
 * shared result list and return it as an array, including when cancelled part way.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;

using RGX_ObjectPartHeader = SymeLor.GeoMarketing.Interfaces.RGX_ObjectPartHeader;

namespace SymeLor.GeoMarketing.Backend.Renderers
{

	public partial class LabelRenderer : IBackendRenderer, ILayerRenderer, IUndoSubject, IDisposable, IEventSource
	{
		/// <summary>
		/// Gathers label pieces in two phases and then writes text on them. First it collects every
		/// visible on-line labelled object whose box overlaps geoBox and whose AlwaysVisible flag
		/// equals forced, clipped to the shrunken clip rectangle. Then it writes that object's
		/// label repeatedly along each piece. It returns an empty array for non-line layers or when
		/// the active renderer is not a RendererBase, and returns the labels found so far when
		/// cancelled.
		/// </summary>
		private unsafe SymeLor.GeoMarketing.Backend.MapLayerOverlapData.FreeLabel[] CreateRiverLabels(BoundingBox geoBox, RECTANGLE layoutClipRect, DrawManager drawManager, IMapItem skinItem, int[] sortedIndices, Generic2DIndex<bool> overlapData, StreetLabelData sld, List<Column> usedColumns, bool forced, FutureCancelCallback cancelled)
		{
			// Hack: tell DrawManager backend works on global layer coordinates
			drawManager.LayerType = LayerType.Standard;

			List<MapLayerOverlapData.FreeLabel> result = new List<SymeLor.GeoMarketing.Backend.MapLayerOverlapData.FreeLabel>();
			
			// LayerType on drawManager has already been switched at this point, so the change
			// stays on the caller's DrawManager even on this early return.
			if (_layer.Type != LayerType.Line)
				return result.ToArray();

			
			{
				IProjection projection = drawManager.Projection;
				Transformation transformation = drawManager.Transformation;
				// Geometric mean of the two axis scales, used by AddLineWidth to turn geo-sized
				// pens into layout widths; for example, scales 4 and 1 give 2.
				float scaleFactor = (float)Math.Sqrt(transformation.XScaleFactor * transformation.YScaleFactor);

				// These three lists are kept in step: each collected piece adds one polyline, its
				// object index and one line width, and the drawing loop below reads all three with
				// the same index pl.
				List<Point[]> polylineList = new List<Point[]>();
				List<int> freeLabelIndexList = new List<int>();
				List<float> lineWidth = new List<float>();

				// build geo index for alternative label writing
				Generic2DIndex<PairOf<Point>> layout2DIndex = new Generic2DIndex<PairOf<Point>>();

				// The outer loop stops once count exceeds maxCount, and the clipping loop breaks
				// at the same point, so at most maxCount + 1 pieces are collected.
				int count = 0;
				int maxCount = 1000;

				// create index for line width and build updated layout font size
				bool isHorizontalRender = false;
				// maxFontSize becomes the largest first-font size among the font groups, in layout
				// units, and is then used to inset the clip rectangle.
				double maxFontSize = 0.0;
				float scale = Map.CalcScale(drawManager.Projection, drawManager.Transformation, drawManager.ReferencePoint, skinItem, _mapLayer);
				IList<FontDescription[]> layoutFonts = this.GetFonts((MapItem)skinItem, scale);
				for(int i = 0; i < layoutFonts.Count; i++)
				{
					if (layoutFonts[i].Length >= 1)
					{
						double d = layoutFonts[i][0].Size;
						if (layoutFonts[i][0].Fixation == SizeFixationType.Geo)
							d = _mapLayer.Map.GeoToLayout(d);
						maxFontSize = Math.Max(maxFontSize, d);
					}
				}
				// Adds a margin of 1.2 and rounds up; for example, a largest size of 12.3 gives
				// 13.5 and then 14.
				maxFontSize += 0.6f * 2;
				maxFontSize = Math.Ceiling(maxFontSize);
				// Each edge moves by the rounded font size: Left and Right toward each other and
				// Top and Bottom in the opposite sense. A label drawn beside a line that stays
				// inside this rectangle can therefore extend up to about one font height without
				// leaving the original area.
				layoutClipRect.Top    -= (int)maxFontSize;
				layoutClipRect.Bottom += (int)maxFontSize;
				layoutClipRect.Right  -= (int)maxFontSize;
				layoutClipRect.Left   += (int)maxFontSize;

				RGX_LabelRendererRecord lrr;

				this.TestRealloc(false);

				// Line widths are read from this renderer's pens, so without a RendererBase
				// nothing is produced.
				RendererBase rb = _mapLayer.ActiveRenderer as RendererBase;
				if (rb == null)
					return new MapLayerOverlapData.FreeLabel[0];

				// With tiles, nextObj starts at 0 so the first iteration reads tile 0. Without
				// tiles, nextObj stays -1 and never matches an object index.
				int tileIndex = 0;
				int nextObj = -1;
				if (_layer.UseTiles_Impl)
					nextObj = 0;
				for (int objIdx = 0; objIdx < _layer.PhysicalObjectCount_Impl && count <= maxCount; objIdx++)
				{
					// Tile descriptions sit one after another behind the geo index block header
					// plus four bytes, and tileIndex selects the next one. This assumes each tile
					// covers a consecutive run of object indices, taken in order.
					if (objIdx == nextObj)
					{
						RGX_TileDescription td = new RGX_TileDescription();

						((Project)_layer.Project).ReadTo(_layer.GeoIndexBlockOffset, sizeof(RGX_BlockHeader) + 4 + tileIndex * sizeof(RGX_TileDescription), &td, sizeof(RGX_TileDescription), _layer.Key);
						tileIndex++;

						// nextObj is the first object after this tile, so the description of the
						// following tile is read when the loop reaches that index.
						nextObj = td.FirstObjectIndex + td.ObjectCount;
						BoundingBox tileBox = td.BoundingBox.ToBoundingBox();
						{
							if (!tileBox.Overlaps(geoBox))
							{
								// Setting objIdx to nextObj - 1 lets the loop increment land on
								// the first object of the next tile, skipping the whole
								// non-overlapping tile.
								objIdx = nextObj - 1;
								continue;
							}
						}
					}
					// cancel building NOW if canceled signal was set
					if (cancelled() == true)
						return result.ToArray();

					if (_layer.IsDeletedOrGrouped_Impl(objIdx))
						continue;

					if (!this.IsObjectVisible(objIdx))
						continue;

					// A null sortedIndices admits every object; otherwise the array must be sorted
					// ascending for BinarySearch to find members.
					if (sortedIndices != null)
					{
						if (Array.BinarySearch(sortedIndices, objIdx) < 0)
							continue;
					} 

					BoundingBox objBox = _layer.GetGeoObjectBox_Unsorted_Impl(objIdx);

					if (!geoBox.Overlaps(objBox))
						continue;

					lrr = ReadLRR(objIdx, false);
					// Only objects whose label takes part in overlap control and is placed on the
					// line are considered here.
					if ((lrr.Visibility & (byte)LabelVisibility.OverlapControl) == 0)
						continue;

					if (lrr.LabelPositionType != (byte)LabelPositionType.OnLine)
						continue;

					// The method runs once for forced and once for unforced labels, and an object
					// is taken only in the pass matching its AlwaysVisible flag.
					bool inForcedSet = ((LabelVisibility)lrr.Visibility).HasFlag(LabelVisibility.AlwaysVisible);
					if(inForcedSet != forced)
						continue;

					IGeoObject geoObj = _layer.GetGeoObject_Unsorted_Impl(objIdx);
					// Only the coordinates of part 0 of the object are used for the label path.
					Point[] pList = geoObj.GetCoords(0);
					RectF objBoxMapAlgnedBox = transformation.ApplyForward(projection.Project(objBox), true);
					// When the projected object box lies wholly inside the clip rectangle, the
					// whole polyline is used as one piece with no cutting. isHorizontalRender
					// stays false in this method, so the layout index passed on later remains
					// empty.
					if (layoutClipRect.IsRectInsideL(new RECTANGLE(objBoxMapAlgnedBox)) == true)
					{
						polylineList.Add(pList);
						if (isHorizontalRender)
							AddNewRiverToGeoIndex(pList, layout2DIndex, transformation, projection);
						freeLabelIndexList.Add(objIdx);
						if (rb != null)
							AddLineWidth(scaleFactor, lineWidth, rb, objIdx);

						count++;
						continue;
					}

					// This is tricky but important code: consider a railroad or something else, which crosses the boundary.
					// That boundary was getting a bit of the name, which became repeated after reaching the boundary.
					// Had to take care to cut the polyline into pieces along the intersection points with the boundary and 
					// to write name only on those polyline segments which are located fully inside the boundary.
					List<int> layoutClipRectIndexIn  = new List<int>();
					// The scan records alternating transitions. An In index is a vertex found
					// inside while searching for entry, index 0 included when it starts inside. An
					// Out index is the first vertex found outside after an entry. In[k] pairs with
					// Out[k], and In has one extra entry when the polyline ends inside.
					List<int> layoutClipRectIndexOut = new List<int>();
					bool bIn = true;
					for (int pp = 0; pp < pList.Length; ++pp)
					{
						// I ll reuse polyline from geo for arranging the text along it. And no, PointF will not work for this as 
						// text drawings must be in the integer based layout coordinates.
						if (bIn)
						{
							if (layoutClipRect.IsPointInsideL(PointFToPoint(transformation.ApplyForward(projection.Project(pList[pp])))))
							{
								layoutClipRectIndexIn.Add(pp);
								bIn = false;
							}
						}
						else
						{
							if (!layoutClipRect.IsPointInsideL(PointFToPoint(transformation.ApplyForward(projection.Project(pList[pp])))))
							{
								layoutClipRectIndexOut.Add(pp);
								bIn = true;
							}
						}
					}

					// Only vertices are tested, so a polyline whose vertices all lie outside is
					// skipped even if one of its segments crosses the rectangle.
					if (layoutClipRectIndexIn.Count == 0)
						continue;

					// Builds one inside piece per entry. A cut point is computed on the segment
					// entering the rectangle and on the segment leaving it, converted back to geo
					// coordinates. A cut point left as PointF.Empty means none was found.
					for (int k = 0; k < layoutClipRectIndexIn.Count; k++)
					{
						PointF rectCutPoint = new PointF();
						PointF rectCutPoint2 = new PointF();
						// An entry at vertex 0 has no previous vertex, so the piece then starts at
						// the original first vertex without a cut point.
						if (layoutClipRectIndexIn[k] > 0)
						{
							PointF pC = transformation.ApplyForward(projection.Project(pList[layoutClipRectIndexIn[k] - 1]));
							PointF pI = transformation.ApplyForward(projection.Project(pList[layoutClipRectIndexIn[k]]));
							GetRectangleCutPoint(layoutClipRect, ref rectCutPoint, pC, pI);
							if (rectCutPoint != PointF.Empty)
								rectCutPoint = projection.Unproject(transformation.ApplyBackward(rectCutPoint));
						}
						// If the polyline ends inside, there is no exit, so the last vertex
						// becomes the end index and rectCutPoint2 stays empty.
						if (k == layoutClipRectIndexOut.Count)
							layoutClipRectIndexOut.Add(pList.Length - 1);
						else
						{
							PointF pC = transformation.ApplyForward(projection.Project(pList[layoutClipRectIndexOut[k]]));
							PointF pI = transformation.ApplyForward(projection.Project(pList[layoutClipRectIndexOut[k] - 1]));
							GetRectangleCutPoint(layoutClipRect, ref rectCutPoint2, pC, pI);
							if (rectCutPoint2 != PointF.Empty)
								rectCutPoint2 = projection.Unproject(transformation.ApplyBackward(rectCutPoint2));
						}
						Point[] polyLine;
						// Example: six vertices where 1 to 3 lie inside and 0, 4 and 5 outside
						// give In=[1] and Out=[4]. With both cut points the piece has 4-1+2=5
						// points: cut, p1, p2, p3, cut2.
						if (rectCutPoint == PointF.Empty && rectCutPoint2 == PointF.Empty)
						{
							polyLine = new Point[layoutClipRectIndexOut[k] - layoutClipRectIndexIn[k] + 1];
							Array.Copy(pList, layoutClipRectIndexIn[k], polyLine, 0, polyLine.Length);
						}
						else if (rectCutPoint == PointF.Empty)
						{
							// With only an end cut, vertices In..Out-1 are copied and the exit cut
							// point replaces the outside vertex at Out.
							polyLine = new Point[layoutClipRectIndexOut[k] - layoutClipRectIndexIn[k] + 1];
							Array.Copy(pList, layoutClipRectIndexIn[k], polyLine, 0, polyLine.Length - 1);
							polyLine[polyLine.Length - 1] = PointFToPoint(rectCutPoint2);
						}
						else if (rectCutPoint2 == PointF.Empty)
						{
							// With only a start cut, the entry cut point is prepended and vertices
							// In..Out are copied behind it.
							polyLine = new Point[layoutClipRectIndexOut[k] - layoutClipRectIndexIn[k] + 2];
							Array.Copy(pList, layoutClipRectIndexIn[k], polyLine, 1, polyLine.Length - 1);
							polyLine[0] = PointFToPoint(rectCutPoint);
						}
						else
						{
							// With both cuts, the inside vertices In..Out-1 sit between the entry
							// and exit cut points.
							polyLine = new Point[layoutClipRectIndexOut[k] - layoutClipRectIndexIn[k] + 2];
							Array.Copy(pList, layoutClipRectIndexIn[k], polyLine, 1, polyLine.Length - 2);
							polyLine[0] = PointFToPoint(rectCutPoint);
							polyLine[polyLine.Length - 1] = PointFToPoint(rectCutPoint2);
						}
						polylineList.Add(polyLine);
						if (isHorizontalRender)
							AddNewRiverToGeoIndex(polyLine, layout2DIndex, transformation, projection);
						freeLabelIndexList.Add(objIdx);
						if (rb != null)
							AddLineWidth(scaleFactor, lineWidth, rb, objIdx);

						count++;
						if (count > maxCount) // to prevent hang 
							break;
					}
				}

				// add river name copies in the pauses between rivers
				if (layoutFonts.Count == 0 || layoutFonts[0] == null || layoutFonts[0].Length == 0)
				{
					// If there are no fonts or the first font group is empty, the defaults are
					// installed and the fonts are fetched again so that index 0 is usable below.
					this.SetDefaultFontArray();
					layoutFonts = this.GetFonts((MapItem)skinItem, scale);
				}

				// Builds per-group font arrays in which every geo-fixed size is converted to a
				// layout size and marked Layout, so that the width measurements and sizes below
				// are all in layout units.
				FontDescription[][] layoutFonts1 = new FontDescription[layoutFonts.Count][];
				for (int index = 0; index < layoutFonts.Count; index++)
				{
					layoutFonts1[index] = new FontDescription[layoutFonts[index].Length];
					for (int fIdx = 0; fIdx < layoutFonts[index].Length; fIdx++)
						layoutFonts1[index][fIdx] = layoutFonts[index][fIdx];
					for (int fIdx = 0; fIdx < layoutFonts[index].Length; fIdx++)
						if (layoutFonts1[index][fIdx].Fixation == SizeFixationType.Geo)
						{
							layoutFonts1[index][fIdx].Size = (float)Map.GeoToLayout(transformation, layoutFonts1[index][fIdx].Size);
							layoutFonts1[index][fIdx].Fixation = SizeFixationType.Layout;
						}
				}

				// Each piece is projected to layout PointF coordinates, then gets its object's
				// font group, the font sizes and the line width stored when it was collected.
				for (int pl = 0; pl < polylineList.Count; pl++)
				{
					PointF[] polyline = new PointF[polylineList[pl].Length];
					for (int ee = 0; ee < polylineList[pl].Length; ee++)
						polyline[ee] = transformation.ApplyForward(projection.Project(polylineList[pl][ee]));

					float lineW = lineWidth[pl];
					int fontIdx = this.GetFontIndex(freeLabelIndexList[pl]);
					FontDescription[] fonts = new FontDescription[layoutFonts1[fontIdx].Length];
					for(int index = 0; index < fonts.Length; index++)
						fonts[index] = layoutFonts1[fontIdx][index];
					float[] fontSize = new float[fonts.Length];
					for (int index = 0; index < fonts.Length; index++)
						fontSize[index] = fonts[index].Size;

					bool isSkipped;
					int cid;
					// A skipped label produces no text for this piece; both column id outputs go
					// into the same variable cid.
					string[] labelList = GetLabelText(usedColumns, freeLabelIndexList[pl], out cid, out cid, out isSkipped);
					if (!isSkipped)
					{
						// remove end of line characters
						for (int index = 0; index < labelList.Length; ++index)
						{
							if (labelList[index] == null)
								labelList[index] = "";
							labelList[index] = labelList[index].Replace("\r\n", " ").ToString();
							labelList[index] = labelList[index].Replace("\n", " ").ToString();
						}

						// calculate string width

						float[] columnTextWidths = new float[labelList.Length];
						float totalTextWidth = 0;
						for (int index = 0; index < labelList.Length; index++)
						{
							// Each label column is measured with the font of the same index in the
							// group, so the group needs at least as many fonts as there are label
							// columns.
							columnTextWidths[index] = drawManager.StringWidth(labelList[index], layoutFonts1[fontIdx][index]);
							totalTextWidth += columnTextWidths[index];
						}

						// A total width of zero means every column is empty, and nothing is
						// written.
						if (totalTextWidth > 0)
						{
							// split river
							PointF[] polylinesHalf = null;
							int ppl = 0;
							float subPolylineLength = 0;
							float lineLength = LinearSplineLength(polyline, 0, polyline.Length - 1);
							List<PointF> tmpPolylines = null;
							// Cuts the piece into chunks and writes the label on each. A chunk is
							// only cut while the remaining length exceeds five text widths plus
							// the minimum distance, and each chunk runs vertex by vertex until it
							// is at least two text widths plus that distance long. Example: with
							// width 20 and distance 10, chunks are cut while more than 110
							// remains, and each chunk is at least 50 long.
							while (lineLength - subPolylineLength > 5 * totalTextWidth + (float)this._minimumLabelDistance)
							{
								tmpPolylines = new List<PointF>();
								tmpPolylines.Add(polyline[ppl]);
								float tmpPolylineLength = 0;
								// Two text length distance between labels WITH THS PARAMETERIZABLE REFINEMENT
								while (tmpPolylineLength < 2 * totalTextWidth + (float)this._minimumLabelDistance)
								{
									// Chunks end on whole vertices, so a chunk usually overshoots
									// its target length. The next chunk starts at the same vertex
									// ppl where this one ended.
									tmpPolylineLength += Distance2D(polyline[ppl], polyline[ppl + 1]);
									ppl++;
									tmpPolylines.Add(polyline[ppl]);
								}
								subPolylineLength += tmpPolylineLength;
								polylinesHalf = tmpPolylines.ToArray();
								WriteOnRiverPart(polylinesHalf, fontSize, fontIdx, layoutFonts1, labelList, layout2DIndex, overlapData, result, sld, lineW, columnTextWidths, totalTextWidth, drawManager, forced);
							}
							// Whatever remains after the last full chunk is written as a final,
							// shorter chunk. If ppl already reached the last vertex, an empty
							// array is passed.
							tmpPolylines = new List<PointF>();
							// The remainder runs from the current vertex ppl through to the last
							// vertex of the piece.
							if (ppl != polyline.Length - 1) // plus one for the last remaining short part of the polyline
							{
								tmpPolylines.Add(polyline[ppl]);
								while (ppl != polyline.Length - 1)
								{
									ppl++;
									tmpPolylines.Add(polyline[ppl]);
								}
							}
							polylinesHalf = tmpPolylines.ToArray();
							WriteOnRiverPart(polylinesHalf, fontSize, fontIdx, layoutFonts1, labelList, layout2DIndex, overlapData, result, sld, lineW, columnTextWidths, totalTextWidth, drawManager, forced);
						}
					}
				}
			}

			return result.ToArray();
		}

		/// <summary>
		/// Drains the queue of optional street segment groups from labelData, so a second call
		/// finds it empty. Each group is placed through CreateFreeLabel as unforced, with its own
		/// font index, labels and polyline.
		/// </summary>
		private SymeLor.GeoMarketing.Backend.MapLayerOverlapData.FreeLabel[] CreateAdditionalLabels(DrawManager drawManager, IMapItem skinItem, StreetLabelData labelData, Dictionary<Point, bool> crossings, Generic2DIndex<bool> overlapData, List<Column> usedColumns, FutureCancelCallback cancelled)
		{
			List<MapLayerOverlapData.FreeLabel> result = new List<SymeLor.GeoMarketing.Backend.MapLayerOverlapData.FreeLabel>();
			
			if (_layer.Type != LayerType.Line)
				return result.ToArray();

			// This early return comes before the DrawManager LayerType switch, unlike the other
			// exits of these methods.
			if (labelData == null || labelData.OptionalStreetSegmentGroups.Count == 0)
				return result.ToArray();

			// Hack: tell DrawManager backend works on global layer coordinates
			drawManager.LayerType = LayerType.Standard;

			Transformation transformation = drawManager.Transformation;

			float scale = Map.CalcScale(drawManager.Projection, drawManager.Transformation, drawManager.ReferencePoint, skinItem, _mapLayer);
			IList<FontDescription[]> layoutFonts = this.GetFonts((MapItem)skinItem, scale);

			if (layoutFonts.Count == 0 || layoutFonts[0] == null || layoutFonts[0].Length == 0)
			{
				this.SetDefaultFontArray();
				layoutFonts = this.GetFonts((MapItem)skinItem, scale);
			}

			FontDescription[][] layoutFonts1 = new FontDescription[layoutFonts.Count][];
			for (int index = 0; index < layoutFonts.Count; index++)
			{
				layoutFonts1[index] = new FontDescription[layoutFonts[index].Length];
				for (int fIdx = 0; fIdx < layoutFonts[index].Length; fIdx++)
					layoutFonts1[index][fIdx] = layoutFonts[index][fIdx];
				for (int fIdx = 0; fIdx < layoutFonts[index].Length; fIdx++)
					if (layoutFonts1[index][fIdx].Fixation == SizeFixationType.Geo)
					{
						layoutFonts1[index][fIdx].Size = (float)Map.GeoToLayout(transformation, layoutFonts1[index][fIdx].Size);
						layoutFonts1[index][fIdx].Fixation = SizeFixationType.Layout;
					}
			}

			// Groups are taken in the order Dequeue returns them, and each one contributes
			// whatever labels CreateFreeLabel adds to result.
			while(labelData.OptionalStreetSegmentGroups.Count > 0)
			{
				StreetLabelData.OptionalStreetSegmentGroup optionalStreetSegment = labelData.OptionalStreetSegmentGroups.Dequeue().Value;
				CreateFreeLabel(drawManager, labelData, crossings, overlapData, false, result, layoutFonts1, optionalStreetSegment.FontIndex, optionalStreetSegment.Labels, optionalStreetSegment.Polyline);
			}
			return result.ToArray();
		}

		/// <summary>
		/// Chooses the forced or the unforced segment groups of labelData and builds one street
		/// label per group. Cancellation is checked before each group, and the labels made so far
		/// are returned when it fires.
		/// </summary>
		private SymeLor.GeoMarketing.Backend.MapLayerOverlapData.FreeLabel[] CreateStreetLabels(BoundingBox geoBox, DrawManager drawManager, IMapItem skinItem, StreetLabelData labelData, Dictionary<Point, bool> crossings, Generic2DIndex<bool> overlapData, List<Column> usedColumns, bool forced, FutureCancelCallback cancelled)
		{
			List<MapLayerOverlapData.FreeLabel> result = new List<SymeLor.GeoMarketing.Backend.MapLayerOverlapData.FreeLabel>();
			
			if (_layer.Type != LayerType.Line)
				return result.ToArray();

			// Hack: tell DrawManager backend works on global layer coordinates
			drawManager.LayerType = LayerType.Standard;

			Project project = (Project)_layer.Project;
			long layerGeoOffset = _layer.GeodataBlockOffset;
			IProjection projection = drawManager.Projection;
			Transformation transformation = drawManager.Transformation;
			this.TestRealloc(false);

			float scale = Map.CalcScale(drawManager.Projection, drawManager.Transformation, drawManager.ReferencePoint, skinItem, _mapLayer);
			IList<FontDescription[]> layoutFonts = this.GetFonts((MapItem)skinItem, scale);

			if (layoutFonts.Count == 0 || layoutFonts[0] == null || layoutFonts[0].Length == 0)
			{
				this.SetDefaultFontArray();
				layoutFonts = this.GetFonts((MapItem)skinItem, scale);
			}

			FontDescription[][] layoutFonts1 = new FontDescription[layoutFonts.Count][];
			for (int index = 0; index < layoutFonts.Count; index++)
			{
				layoutFonts1[index] = new FontDescription[layoutFonts[index].Length];
				for (int fIdx = 0; fIdx < layoutFonts[index].Length; fIdx++)
					layoutFonts1[index][fIdx] = layoutFonts[index][fIdx];
				for (int fIdx = 0; fIdx < layoutFonts[index].Length; fIdx++)
					if (layoutFonts1[index][fIdx].Fixation == SizeFixationType.Geo)
					{
						layoutFonts1[index][fIdx].Size = (float)Map.GeoToLayout(transformation, layoutFonts1[index][fIdx].Size);
						layoutFonts1[index][fIdx].Fixation = SizeFixationType.Layout;
					}
			}

			List<StreetLabelData.LineString> streetSegmentGroups;
			// The forced flag selects the group list here and is also passed down to
			// CreateStreetLabel, where it reaches CreateFreeLabel.
			if (forced)
				streetSegmentGroups = labelData.ForcedStreetSegmentGroups;
			else
				streetSegmentGroups = labelData.UnforcedStreetSegmentGroups;

			foreach(StreetLabelData.LineString streetSegmentGroup in streetSegmentGroups)
			{
				if (cancelled() == true)
					return result.ToArray();

				CreateStreetLabel(drawManager, labelData, crossings, overlapData, usedColumns, forced, result, project, layerGeoOffset, projection, transformation, layoutFonts1, streetSegmentGroup);
			}
			return result.ToArray();
		}

		/// <summary>
		/// Joins the objects of one segment group into a single layout polyline and labels it. Each
		/// object's header, first part header and vertices are read from the layer's geodata block.
		/// The label text and font come from the first object whose label is not skipped. If every
		/// object is skipped, nothing is created.
		/// </summary>
		private unsafe void CreateStreetLabel(DrawManager drawManager, StreetLabelData labelData, Dictionary<Point, bool> crossings, Generic2DIndex<bool> overlapData, List<Column> usedColumns, bool forced, List<MapLayerOverlapData.FreeLabel> result, Project project, long layerGeoOffset, IProjection projection, Transformation transformation, FontDescription[][] layoutFonts, StreetLabelData.LineString streetSegmentGroup)
		{
			RGX_GeoObjectHeader geoObjHdr = new RGX_GeoObjectHeader();
			RGX_ObjectPartHeader objPartHdr = new RGX_ObjectPartHeader();

			List<Point> pList = new List<Point>();

			bool fontflag = false;
			int fontIndex = -1;
			string[] labelList = new string[0]; // to shut-up the compiler
			for (int groupIdx = 0; groupIdx < streetSegmentGroup.ObjectList.Length; groupIdx++)
			{
				int globalObjIdx = streetSegmentGroup.ObjectList[groupIdx];
				// A negative entry holds the bitwise complement of the object index and means the
				// object is walked backwards; for example, ~7 is -8 and stands for object 7
				// reversed.
				int objIdx = (globalObjIdx >= 0) ? globalObjIdx : ~globalObjIdx;

				// Once a usable label is found, the text lookups for the later objects in the
				// group are skipped.
				if (!fontflag)
				{
					int cid;
					bool func;
					labelList = GetLabelText(usedColumns, objIdx, out cid, out cid, out func);
					if (!func)
					{
						fontIndex = this.GetFontIndex(objIdx);
						fontflag = true;
					}
				}

				long offset = _layer.GetGeoObjectOffset_Unsorted_Impl(objIdx);

				project.ReadTo(layerGeoOffset, offset, &geoObjHdr, sizeof(RGX_GeoObjectHeader), _layer.Key);

				// Objects without any part add no vertices but do not stop the group.
				if (geoObjHdr.ChildCount == 0)
					continue;

				offset += sizeof(RGX_GeoObjectHeader);
				project.ReadTo(layerGeoOffset, offset, &objPartHdr, sizeof(RGX_ObjectPartHeader), _layer.Key);
				offset += sizeof(RGX_ObjectPartHeader);

				Point p = new Point();
				bool dummy;
				// get index for vertex
				if (globalObjIdx >= 0)
				{
					// Forward objects run from the first to the last vertex, except that the first
					// object starts at StartVertexIndex and the last object ends at
					// EndVertexIndex. A one-object group uses both limits.
					int startIdx = 0;
					if (groupIdx == 0)
					{
						startIdx = streetSegmentGroup.StartVertexIndex;
					}
					int endIdx = objPartHdr.ChildCount - 1;
					if (groupIdx == streetSegmentGroup.ObjectList.Length - 1)
					{
						endIdx = streetSegmentGroup.EndVertexIndex;
					}
					for (int ppIdx = startIdx; ppIdx <= endIdx; ppIdx++)
					{
						project.ReadTo(layerGeoOffset, offset + ppIdx * sizeof(Point), &p, sizeof(Point), _layer.Key);
						Point ppp = Map.GeoToLayout(projection, transformation, p, out dummy);
						// Consecutive vertices that map to the same integer layout point are
						// dropped, including at the joints between objects.
						if (pList.Count == 0 || !ppp.Equals(pList[pList.Count - 1]))
							pList.Add(ppp);
					}
				}
				else
				{
					// Reversed objects run from the last vertex down to the first, with
					// StartVertexIndex and EndVertexIndex counting in that object's own vertex
					// numbering.
					int startIdx = objPartHdr.ChildCount - 1;
					if (groupIdx == 0)
					{
						startIdx = streetSegmentGroup.StartVertexIndex;
					}
					int endIdx = 0;
					if (groupIdx == streetSegmentGroup.ObjectList.Length - 1)
					{
						endIdx = streetSegmentGroup.EndVertexIndex;
					}
					for(int ppIdx = startIdx; ppIdx >= endIdx; ppIdx--)
					{
						project.ReadTo(layerGeoOffset, offset + ppIdx * sizeof(Point), &p, sizeof(Point), _layer.Key);
						Point ppp = Map.GeoToLayout(projection, transformation, p, out dummy);
						// spit could create identical points
						if (pList.Count == 0 || !ppp.Equals(pList[pList.Count - 1]))
							pList.Add(ppp);
					}
				}
			}
			// No object in the group had a usable label, so no label is created.
			if (!fontflag)
				return;

			Point[] polyline = pList.ToArray();

			for (int index = 0; index < labelList.Length; index++)
				if (labelList[index] == null)
					labelList[index] = "";

			CreateFreeLabel(drawManager, labelData, crossings, overlapData, forced, result, layoutFonts, fontIndex, labelList, polyline);
		}

		/// <summary>
		/// Intersects the line through outside and inside with the rectangle and keeps the first of
		/// the two intersection points that falls within the segment's bounding box. If there is
		/// none, cutPoint keeps the value the caller passed in, which is PointF.Empty in
		/// CreateRiverLabels.
		/// </summary>
		private static void GetRectangleCutPoint(RECTANGLE layoutClipRect, ref PointF cutPoint, PointF outside, PointF inside)
		{
			PointF pA = PointF.Empty;
			PointF pB = PointF.Empty;
			bool cut = Tools.IntersectL(new RectF(layoutClipRect), outside, inside, out pA, out pB);
			if (cut)
			{
				// The segment extent is built as left = min X, top = max Y, right = max X, bottom
				// = min Y, so Top holds the larger Y.
				RectF lineExtent = new RectF(Math.Min(outside.X, inside.X), Math.Max(outside.Y, inside.Y),
					Math.Max(outside.X, inside.X), Math.Min(outside.Y, inside.Y));
				if (lineExtent.ContainsL(pA) == true)
				{
					cutPoint = pA;
					return;
				}
				else if (lineExtent.ContainsL(pB) == true)
				{
					cutPoint = pB;
					return;
				}
			}
		}

		/// <summary>
		/// Appends exactly one width for the object's pen, keeping the width list parallel to the
		/// polyline list.
		/// </summary>
		private static void AddLineWidth(float geoToLayoutFactor, List<float> lineWidths, RendererBase objRenderer, int objIdx)
		{
			int peni = objRenderer.GetPenIndex(objIdx);
			PenDescription pen = objRenderer.GetPenDescription(peni);

			float sz = pen.Size;
			// Geo-fixed pens are scaled to layout; for example, size 2 with factor 3 gives 6.
			// Other pens keep their size unchanged.
			if (pen.Fixation == SizeFixationType.Geo)
			{
				lineWidths.Add(sz * geoToLayoutFactor);
				return;
			}
			lineWidths.Add(sz);
		}

		/// <summary>
		/// Adds one index entry per segment, keyed by the layout rectangle spanned by its two
		/// integer endpoints and holding the endpoint pair. A polyline of n vertices gives n - 1
		/// entries, and one vertex gives none.
		/// </summary>
		private void AddNewRiverToGeoIndex(Point[] river, Generic2DIndex<PairOf<Point>> layout2DIndex, Transformation transformation, IProjection projection)
		{
			for (int i = 0; i < river.Length - 1; i++)
			{
				Point[] layoutTile = new Point[2];
				layoutTile[0] = PointFToPoint(transformation.ApplyForward(projection.Project(river[i])));
				layoutTile[1] = PointFToPoint(transformation.ApplyForward(projection.Project(river[i + 1])));
				// The rectangle starts as the single first point and is grown to include the
				// second point.
				RECTANGLE layoutTileRect = new RECTANGLE(layoutTile[0].X, layoutTile[0].Y, layoutTile[0].X, layoutTile[0].Y);
				layoutTileRect = layoutTileRect.AddL(layoutTile[1]);
				layout2DIndex.Add(layoutTileRect, new PairOf<Point>(layoutTile[0], layoutTile[1]));
			}
		}

		/// <summary>
		/// Normalizes array of float value pertaining character positions so that positions began from zero and that preserves original maximum relative to start.
		/// </summary>
		private float NormalizeCenters(float[] centerPositions, char[] charList, float paddingFactor)
		{
			// Sorting carries each character along with its position, so charList ends up in
			// position order.
			Array.Sort(centerPositions, charList);
			// The loop runs from the end so that element 0 is subtracted from every other entry
			// before it is zeroed itself. Example: [5,3,9] with factor 2 sorts to [3,5,9], becomes
			// [0,4,12] and returns 12. An empty array throws when indexed.
			for (int i = centerPositions.Length - 1; i >= 0; --i)
				centerPositions[i] = (centerPositions[i] - centerPositions[0]) * paddingFactor;
			return centerPositions[centerPositions.Length - 1];
		}

		/// <summary>
		/// Tries the preferred of the two candidate paths built from the river chunk and, if the
		/// name was not printed there, tries the other one. The retry always passes forced as
		/// false, whatever flag the caller gave.
		/// </summary>
		private void WriteOnRiverPart(PointF[] river, float[] fontSize, int fontIndex, FontDescription[][] layoutFonts, string[] labelList, Generic2DIndex<PairOf<Point>> layout2DIndex, Generic2DIndex<bool> overlapData, List<MapLayerOverlapData.FreeLabel> drawnLabels, StreetLabelData sld, float lineWidth, float[] columnTextWidths, float totalTextWidth, DrawManager drawManager, bool forced)
		{
			// centric positions of the polyline left and right of the half-point center
			List<PointF> dC = new List<PointF>();
			List<PointF> dD = new List<PointF>();

			// clipping points and last corespoding points of the C and D polylines
			List<PairOf<int>> riverCIndex = new List<PairOf<int>>();
			List<PairOf<int>> riverDIndex = new List<PairOf<int>>();

			// When DetermineOuterPaths reports failure, nothing is written for this chunk.
			if (!DetermineOuterPaths(river, dC, dD, riverCIndex, riverDIndex))
				return;

			bool isLeftEnd = false;
			bool isRightEnd = false;
			// A true result selects the C path together with isLeftEnd and the C index pairs;
			// false selects the D path with isRightEnd and the D index pairs.
			bool preferredAsRun = ChoosePreferredRun(ref isLeftEnd, ref isRightEnd, ref dC, ref dD);

			PointF[] polyLine = null;
			bool riverTestIsEnd = false;
			List<PairOf<int>> riverIndex = null;

			switch (preferredAsRun)
			{
				case true:
					polyLine = new PointF[dC.Count];
					for (int i = 0; i < dC.Count; i++)
						polyLine[i] = dC[i];
					riverTestIsEnd = isLeftEnd;
					riverIndex = riverCIndex;
					break;
				case false:
					polyLine = new PointF[dD.Count];
					for (int i = 0; i < dD.Count; i++)
						polyLine[i] = dD[i];
					riverTestIsEnd = isRightEnd;
					riverIndex = riverDIndex;
					break;
			}

			bool textIsPrinted = WriteRiverName(polyLine, river, 
				riverTestIsEnd, fontSize, fontIndex, layoutFonts, labelList, 
				layout2DIndex, riverIndex, preferredAsRun, drawManager, 
				overlapData, drawnLabels, sld, lineWidth, columnTextWidths, totalTextWidth, forced);

			if (!textIsPrinted)
			{
				// second run, write text with reversed attempts to outputting
				switch (!preferredAsRun)
				{
					case true:
						polyLine = new PointF[dC.Count];
						for (int i = 0; i < dC.Count; i++)
							polyLine[i] = dC[i];
						riverTestIsEnd = isLeftEnd;
						riverIndex = riverCIndex;
						break;
					case false:
						polyLine = new PointF[dD.Count];
						for (int i = 0; i < dD.Count; i++)
							polyLine[i] = dD[i];
						riverTestIsEnd = isRightEnd;
						riverIndex = riverDIndex;
						break;
				}

				// The second attempt reverses the run flag so that WriteRiverName is told which of
				// the two paths it now receives.
				WriteRiverName(polyLine, river, riverTestIsEnd, fontSize, fontIndex, layoutFonts, labelList, layout2DIndex, 
					riverIndex, !preferredAsRun, drawManager, overlapData, drawnLabels, sld, lineWidth, columnTextWidths, totalTextWidth, forced: false);
			}
		}
	}
}
