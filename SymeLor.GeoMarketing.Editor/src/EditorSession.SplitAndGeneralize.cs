/*
 * Splits one line or area object of the editor's work layer at a given point or along a polyline,
 * and simplifies the line and area layers of a project against shared anchor points. SplitObject
 * runs inside a layer transaction and hands the geometry to SplitLineObject or SplitPolygonObject.
 * It then links the new objects into the layer's distance graph. Both split helpers first cut the
 * parts that are touched. They then give each untouched part to its nearest piece in a greedy pass
 * over CalcPartDistance, write the first piece over the original and insert the rest with copied
 * attribute values. Generalize collects anchors from grid layers and from the chosen layers'
 * geometry, marks removable area parts, repeats the anchor search until its change queue is empty,
 * and then applies the result per layer.
 */
using System;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Interfaces.Editor;
using SymeLor.GeoMarketing.Backend;
using SymeLor.GeoMarketing.Shared;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using Math = System.Math;

namespace SymeLor.GeoMarketing.Editor
{
	public partial class EditorSession : IEditorSession, IDisposable
	{
		#region SplitObject

		/// <summary>
		/// Returns the sorted indexes of the objects inserted by the split; the original object
		/// keeps objectIndex and is not in the array. An empty array means nothing was inserted,
		/// including when there is no map layer, no split line or an unsupported layer type. Layers
		/// with a member layer are refused by exception.
		/// </summary>
		public int[] SplitObject(int objectIndex, Point[] geoSplitLine)
		{
			MapLayer mapLayer = _editorMap.WorkLayer as MapLayer;
			if(mapLayer == null)
				return new int[0];
			Layer layer = mapLayer.Layer as Layer;
			if(layer.MemberLayer != null)
				throw new InvalidOperationException("Err_CantEditOwnerLayer");

			if(geoSplitLine == null ||
				geoSplitLine.Length < 1)
				return new int[0];

			// Every exit from the try, including the early returns below, passes the finally block
			// that commits the transaction; an exception is first rolled back and then rethrown.
			Transaction parentTransaction = layer.StartAndGetTransaction("TA_Editor_SplitObject");
			try
			{
				layer.WriteLock(parentTransaction);
				// The distance graph and the centroid lookups address objects by unsorted index,
				// so the sorted index is converted once here.
				int unsortedIndex = layer.SortedIndexToUnsortedIndex_Impl(objectIndex);
				#region Preprocess graph

				DistanceGraph graph = null;
				// graphLengthFactor ends as the mean ratio of edge weight to centroid distance
				// over the object's live neighbours; for edges of weight 3 and 4 at centroid
				// distances 2 and 4 it is (1.5 + 1.0) / 2 = 1.25. With no usable neighbour it
				// stays 0, so the edges added after the split get weight 0.
				double graphLengthFactor = 0.0;
				if(layer.HasDistanceGraph)
				{
					graph = new DistanceGraph(layer, DistanceGraphCreate.Load);
					graph.Cleanup();
					IDictionary<int, float> objectEdges = graph.GetEdges(unsortedIndex);
					Point objectCentroid = layer.GetGeoObjectCentroid_Unsorted_Impl(unsortedIndex);
					int graphLengthFacts = 0;
					foreach(KeyValuePair<int, float> keyValue in objectEdges)
					{
						// Edges that point outside the object range or to deleted or grouped
						// objects do not count towards the factor.
						if(keyValue.Key >= 0 &&
							keyValue.Key < layer.PhysicalObjectCount_Impl &&
							!layer.IsDeletedOrGrouped_Impl(keyValue.Key))
						{
							Point neighborCentroid = layer.GetGeoObjectCentroid_Unsorted_Impl(keyValue.Key);
							graphLengthFactor += keyValue.Value / GeometryTools.GeoDistance(objectCentroid, neighborCentroid);
							graphLengthFacts++;
						}
					}
					if(graphLengthFacts > 0)
						graphLengthFactor /= graphLengthFacts;
				}

				#endregion

				int[] splitIndexes = null;
				switch(layer.Type)
				{
					case LayerType.Area:
					// An area split needs distinct start and end vertices, while a line split only
					// uses the first point.
					if(geoSplitLine.Length < 2)
						return new int[0];
					splitIndexes = SplitPolygonObject(layer, objectIndex, geoSplitLine);
					break;
					case LayerType.Line:
					splitIndexes = SplitLineObject(layer, objectIndex, geoSplitLine[0]);
					break;
					default:
					return new int[0];
				}

				// Without inserted objects the graph is left untouched; this also happens for a
				// polygon split that rebuilt the object into a single ring.
				if(splitIndexes.Length == 0)
					return splitIndexes;

				#region Postprocess graph

				if(graph != null)
				{
					// Each new object inherits every edge of the original object with the same
					// weight.
					IDictionary<int, float> objectEdges = graph.GetEdges(unsortedIndex);

					foreach(int newIndex in splitIndexes)
					{
						int newUnsortedIndex = layer.SortedIndexToUnsortedIndex_Impl(newIndex);
						foreach(KeyValuePair<int, float> keyValue in objectEdges)
						{
							graph.AddEdge(newUnsortedIndex, keyValue.Key, keyValue.Value);
						}
					}

					Point objectCentroid = layer.GetGeoObjectCentroid_Unsorted_Impl(unsortedIndex);
					foreach(int newIndex in splitIndexes)
					{
						int newNullUnsortedIndex = layer.SortedIndexToUnsortedIndex_Impl(newIndex);
						Point newObjectCentroid = layer.GetGeoObjectCentroid_Unsorted_Impl(newNullUnsortedIndex);

						// The original gets an edge to each piece, weighted by centroid distance
						// times the averaged factor, so the new weights keep the neighbourhood's
						// ratio of weight to geographic distance.
						graph.AddEdge(unsortedIndex, newNullUnsortedIndex, (float)(GeometryTools.GeoDistance(objectCentroid, newObjectCentroid) * graphLengthFactor));
						for(int i = 0; i < splitIndexes.Length; i++)
						{
							int otherNewIndex = splitIndexes[i];
							// Comparing the indexes adds each pair of new objects once and never
							// links an object to itself.
							if(newIndex < otherNewIndex)
							{
								int newOtherNewUnsortedIndex = layer.SortedIndexToUnsortedIndex_Impl(otherNewIndex);
								Point otherNewObjectCentroid = layer.GetGeoObjectCentroid_Unsorted_Impl(newOtherNewUnsortedIndex);

								graph.AddEdge(newNullUnsortedIndex, newOtherNewUnsortedIndex, (float)(GeometryTools.GeoDistance(newObjectCentroid, otherNewObjectCentroid) * graphLengthFactor));
							}
						}
					}
					// Graph changes are persisted only when the graph exists and the split
					// inserted objects.
					graph.Commit();
				}

				#endregion

				return splitIndexes;
			}
			catch
			{
				layer.RollbackTransaction();
				throw;
			}
			finally
			{
				layer.CommitTransaction();
			}
		}

		/// <summary>
		/// Cuts each part of the line object at every vertex exactly equal to geoSplitPoint. For a
		/// five-vertex part with a match at index 2, the pieces are vertices 0–2 and 2–4, which
		/// share the split vertex; a match only at index 0 or only at the last index yields the
		/// whole part as one piece. Parts without a match become free parts, which are attached to
		/// the nearest piece later.
		/// </summary>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		private int[] SplitLineObject(Layer layer, int objectIndex, Point geoSplitPoint)
		{
			int unsortedIndex = layer.SortedIndexToUnsortedIndex_Impl(objectIndex);
			if(unsortedIndex < 0)
				return new int[0];

			IGeoObject theObject = layer.GetGeoObject_Unsorted_Impl(unsortedIndex);
			Point[][] theObjectCoords = theObject.GetCoords();

			List<List<Point[]>> createdObjects = new List<List<Point[]>>();
			List<Point[]> freeParts = new List<Point[]>();

			for(int i = 0; i < theObjectCoords.Length; i++)
			{
				// startSplitIndex holds the last matched vertex, or -1 before the first match.
				int startSplitIndex = -1;
				for(int j = 0; j < theObjectCoords[i].Length; j++)
				{
					Point coords = theObjectCoords[i][j];
					if(coords.X == geoSplitPoint.X && coords.Y == geoSplitPoint.Y)
					{
						if(j > 0)
						{
							if(startSplitIndex < 0)
								startSplitIndex = 0;
							Point[] firstPart = new Point[j - startSplitIndex + 1];
							Array.Copy(theObjectCoords[i], startSplitIndex, firstPart, 0, firstPart.Length);
							List<Point[]> firstObject = new List<Point[]>();
							firstObject.Add(firstPart);
							createdObjects.Add(firstObject);
						}
						startSplitIndex = j;
					}
				}
				// A part whose last match is its final vertex adds no tail piece.
				if(startSplitIndex < 0)
					freeParts.Add(theObjectCoords[i]);
				else if(startSplitIndex < theObjectCoords[i].Length - 1)
				{
					Point[] lastPart = new Point[theObjectCoords[i].Length - startSplitIndex];
					Array.Copy(theObjectCoords[i], startSplitIndex, lastPart, 0, lastPart.Length);
					List<Point[]> lastObject = new List<Point[]>();
					lastObject.Add(lastPart);
					createdObjects.Add(lastObject);
				}
			}

			if(createdObjects.Count < 2)
			{ // Keine Aufteilung möglich
				return new int[0];
			}

			#region Nach der Aufteilung die freien Linienabschnitte den aufgeteilten Liniensegmenten zuordnen

			// distances[i, j] starts as the smallest vertex distance between the first polyline of
			// piece i and free part j.
			double[,] distances = new double[createdObjects.Count, freeParts.Count];
			for(int i = 0; i < createdObjects.Count; i++)
			{
				for(int j = 0; j < freeParts.Count; j++)
				{
					distances[i, j] = CalcPartDistance(createdObjects[i][0], freeParts[j], LayerType.Line);
				}
			}

			bool[] usedParts = new bool[freeParts.Count];
			// This is a greedy single-linkage pass. Each round attaches the closest unused free
			// part to its piece. It then lowers that piece's distances to the remaining free parts
			// by their distance to the part just attached, so chains of free parts follow the
			// piece they reach first. Because the comparison is strict, a tie keeps the first pair
			// found.
			for(int n = 0; n < freeParts.Count; n++)
			{
				double best = Double.PositiveInfinity;
				int bestU = -1, bestI = -1;
				for(int u = 0; u < freeParts.Count; u++)
				{
					if(!usedParts[u])
					{
						for(int i = 0; i < createdObjects.Count; i++)
						{
							if(distances[i, u] < best)
							{
								best = distances[i, u];
								bestU = u;
								bestI = i;
							}
						}
					}
				}
				usedParts[bestU] = true;
				for(int j = 0; j < freeParts.Count; j++)
				{
					if(!usedParts[j])
					{
						distances[bestI, j] = Math.Min(distances[bestI, j], CalcPartDistance(freeParts[bestU], freeParts[j], LayerType.Line));
					}
				}
				createdObjects[bestI].Add(freeParts[bestU]);
			}

			#endregion

			// Attribute values are read before the original is overwritten, so the inserted pieces
			// receive the original's values.
			object[] columnValues = new object[layer.ColumnCount];
			for(int i = 0; i < layer.ColumnCount; i++)
				columnValues[i] = layer.GetColumn(i)[unsortedIndex];

			bool first = true;
			List<int> result = new List<int>();
			foreach(List<Point[]> createdObject in createdObjects)
			{
				UnboundGeoObject geo = new UnboundGeoObject(createdObject.ToArray(), Point.Empty);
				geo.CalcCentroid(LayerType.Line);
				if(first)
				{
					// The first piece replaces the original in place and keeps its index and
					// attributes; only the further pieces are inserted and reported.
					layer.SetGeoObject(objectIndex, geo);
					first = false;
				}
				else
				{
					int createdIndex = layer.InsertGeoObject(geo);
					result.Add(createdIndex);
					int createdUnsortedIndex = layer.SortedIndexToUnsortedIndex_Impl(createdIndex);
					for(int i = 0; i < layer.ColumnCount; i++)
					{
						IColumn column = layer.GetColumn(i);
						// Only columns with aggregation mode New and no formula receive the copied
						// value.
						if(column.AggregationMode == ColumnAggregationMode.New && !column.UseFormula)
							column[createdUnsortedIndex] = columnValues[i];
					}
				}
			}
			return result.ToArray();
		}

		/// <summary>
		/// Cuts the area object along geoSplitLine, whose first and last points must be vertices of
		/// the object and must differ. If both lie on one ring, that ring becomes two rings, each
		/// closed by the interior split points. If they lie on two different rings, those rings are
		/// stitched into one ring that runs along the split line and back. Remaining rings are
		/// attached afterwards, with rings nested inside a piece preferred.
		/// </summary>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		private int[] SplitPolygonObject(Layer layer, int objectIndex, Point[] geoSplitLine)
		{
			if(geoSplitLine.Length < 2)
				return new int[0];
			if(geoSplitLine[0].X == geoSplitLine[geoSplitLine.Length - 1].X &&
				geoSplitLine[0].Y == geoSplitLine[geoSplitLine.Length - 1].Y)
				return new int[0];

			int unsortedIndex = layer.SortedIndexToUnsortedIndex_Impl(objectIndex);
			if(unsortedIndex < 0)
				return new int[0];

			IGeoObject anchorObject = layer.GetGeoObject_Unsorted_Impl(unsortedIndex);
			Point[][] anchorObjectCoords = anchorObject.GetCoords();

			List<List<Point[]>> createdObjects = new List<List<Point[]>>();
			List<Point[]> freeParts = new List<Point[]>();

			// restPart remembers the first ring that holds only one endpoint, and restPartEnd the
			// index of that endpoint, until a second such ring turns up.
			Point[] restPart = null;
			int restPartEnd = -1;

			for(int i = 0; i < anchorObjectCoords.Length; i++)
			{
				int startSplitIndex = -1;
				int endSplitIndex = -1;
				for(int j = 0; j < anchorObjectCoords[i].Length; j++)
				{
					// Points are compared with Point equality, so only exact coordinate matches
					// count.
					if(anchorObjectCoords[i][j] == geoSplitLine[0])
						startSplitIndex = j;
					if(anchorObjectCoords[i][j] == geoSplitLine[geoSplitLine.Length - 1])
						endSplitIndex = j;
					// The scan of a ring stops as soon as both endpoints have been seen.
					if(startSplitIndex >= 0 && endSplitIndex >= 0)
					{
						if(startSplitIndex > endSplitIndex)
						{
							// Here the ring runs from end to start, so the interior split points
							// follow in forward order to lead from start back to end. The size is
							// start - end + 1 ring vertices plus geoSplitLine.Length - 2 interior
							// points.
							Point[] first = new Point[(startSplitIndex - endSplitIndex) + geoSplitLine.Length - 1];
							Array.Copy(anchorObjectCoords[i], endSplitIndex, first, 0, (startSplitIndex - endSplitIndex + 1));
							Array.Copy(geoSplitLine, 1, first, (startSplitIndex - endSplitIndex + 1), geoSplitLine.Length - 2);
							List<Point[]> firstPart = new List<Point[]>();
							firstPart.Add(first);
							createdObjects.Add(firstPart);

							// The other piece wraps around the ring from start through the last
							// vertex and from index 0 up to end, then returns to start over the
							// interior points reversed.
							Point[] second = new Point[anchorObjectCoords[i].Length - startSplitIndex + endSplitIndex + geoSplitLine.Length - 1];
							Array.Copy(anchorObjectCoords[i], startSplitIndex, second, 0, anchorObjectCoords[i].Length - startSplitIndex);
							Array.Copy(anchorObjectCoords[i], 0, second, anchorObjectCoords[i].Length - startSplitIndex, endSplitIndex + 1);
							Array.Copy(geoSplitLine, 1, second, second.Length - geoSplitLine.Length + 2, geoSplitLine.Length - 2);
							Array.Reverse(second, second.Length - geoSplitLine.Length + 2, geoSplitLine.Length - 2);
							List<Point[]> secondPart = new List<Point[]>();
							secondPart.Add(second);
							createdObjects.Add(secondPart);
						}
						else
						{
							// Example with a six-vertex ring, start = 1, end = 4 and a four-point
							// split line: first takes ring vertices 1–4 and the two interior
							// points reversed (6 points), and second takes vertices 4, 5, 0, 1 and
							// the interior points in order (6 points).
							Point[] first = new Point[(endSplitIndex - startSplitIndex) + geoSplitLine.Length - 1];
							Array.Copy(anchorObjectCoords[i], startSplitIndex, first, 0, (endSplitIndex - startSplitIndex + 1));
							Array.Copy(geoSplitLine, 1, first, (endSplitIndex - startSplitIndex + 1), geoSplitLine.Length - 2);
							Array.Reverse(first, first.Length - geoSplitLine.Length + 2, geoSplitLine.Length - 2);
							List<Point[]> firstPart = new List<Point[]>();
							firstPart.Add(first);
							createdObjects.Add(firstPart);

							Point[] second = new Point[anchorObjectCoords[i].Length - endSplitIndex + startSplitIndex + geoSplitLine.Length - 1];
							Array.Copy(anchorObjectCoords[i], endSplitIndex, second, 0, anchorObjectCoords[i].Length - endSplitIndex);
							Array.Copy(anchorObjectCoords[i], 0, second, anchorObjectCoords[i].Length - endSplitIndex, startSplitIndex + 1);
							Array.Copy(geoSplitLine, 1, second, second.Length - geoSplitLine.Length + 2, geoSplitLine.Length - 2);
							List<Point[]> secondPart = new List<Point[]>();
							secondPart.Add(second);
							createdObjects.Add(secondPart);
						}

						break;
					}
				}

				// Exactly one endpoint lies on this ring.
				if((startSplitIndex >= 0) ^ (endSplitIndex >= 0))
				{
					if(restPart != null)
					{
						int end = Math.Max(startSplitIndex, endSplitIndex);

						// The rings are joined only when their endpoint vertices differ; otherwise
						// this ring becomes a free part and restPart keeps waiting.
						if(anchorObjectCoords[i][end].X != restPart[restPartEnd].X ||
							anchorObjectCoords[i][end].Y != restPart[restPartEnd].Y)
						{
							// The size adds restPart rotated to start and end at restPartEnd
							// (restPart.Length + 1), the interior points, this ring rotated the
							// same way (Length + 1) and the interior points again, which gives
							// Length + restPart.Length + 2 * geoSplitLine.Length - 2.
							Point[] newPart = new Point[anchorObjectCoords[i].Length + restPart.Length + 2 * geoSplitLine.Length - 2];
							int position = 0;

							Array.Copy(restPart, restPartEnd, newPart, position, restPart.Length - restPartEnd);
							position += restPart.Length - restPartEnd;
							Array.Copy(restPart, 0, newPart, position, restPartEnd + 1);
							position += restPartEnd + 1;
							// Reversing the rotated restPart makes it run backwards while still
							// beginning and ending at its endpoint.
							Array.Reverse(newPart, 0, position);

							Array.Copy(geoSplitLine, 1, newPart, position, geoSplitLine.Length - 2);
							// The interior points run from the start point towards the end point.
							// They are reversed on the way to this ring when this ring holds the
							// start point, and on the way back when it holds the end point.
							if(startSplitIndex >= 0)
								Array.Reverse(newPart, position, geoSplitLine.Length - 2);
							position += geoSplitLine.Length - 2;

							Array.Copy(anchorObjectCoords[i], end, newPart, position, anchorObjectCoords[i].Length - end);
							position += anchorObjectCoords[i].Length - end;
							Array.Copy(anchorObjectCoords[i], 0, newPart, position, end + 1);
							position += end + 1;

							Array.Copy(geoSplitLine, 1, newPart, position, geoSplitLine.Length - 2);
							if(endSplitIndex >= 0)
								Array.Reverse(newPart, position, geoSplitLine.Length - 2);
							position += geoSplitLine.Length - 2;

							List<Point[]> newObject = new List<Point[]>();
							newObject.Add(newPart);
							createdObjects.Add(newObject);
							restPart = null;
						}
						else
						{
							freeParts.Add(anchorObjectCoords[i]);
						}
					}
					else
					{
						restPart = anchorObjectCoords[i];
						restPartEnd = Math.Max(startSplitIndex, endSplitIndex);
					}
				}
				else if(startSplitIndex < 0 && endSplitIndex < 0)
				{
					freeParts.Add(anchorObjectCoords[i]);
				}
			}

			// Nothing is cut when no ring pair or single ring produced a piece, for example when
			// the endpoints are not vertices of the object.
			if(createdObjects.Count == 0)
				return new int[0];

			// A single-endpoint ring that never found a partner is kept as a free part.
			if(restPart != null)
				freeParts.Add(restPart);

			#region Nach der Aufteilung die freien Flächenabschnitte den aufgeteilten Flächensegmenten zuordnen

			double[,] distances = new double[createdObjects.Count, freeParts.Count];
			for(int i = 0; i < createdObjects.Count; i++)
			{
				for(int j = 0; j < freeParts.Count; j++)
				{
					// Area distances are -1 for nested rings, so holes are attached to their
					// enclosing piece before any ring at a positive distance.
					distances[i, j] = CalcPartDistance(createdObjects[i][0], freeParts[j], LayerType.Area);
				}
			}

			bool[] usedParts = new bool[freeParts.Count];
			for(int n = 0; n < freeParts.Count; n++)
			{
				double best = Double.PositiveInfinity;
				int bestU = -1, bestI = -1;
				for(int u = 0; u < freeParts.Count; u++)
				{
					if(!usedParts[u])
					{
						for(int i = 0; i < createdObjects.Count; i++)
						{
							if(distances[i, u] < best)
							{
								best = distances[i, u];
								bestU = u;
								bestI = i;
							}
						}
					}
				}
				usedParts[bestU] = true;
				for(int j = 0; j < freeParts.Count; j++)
				{
					if(!usedParts[j])
					{
						distances[bestI, j] = Math.Min(distances[bestI, j], CalcPartDistance(freeParts[bestU], freeParts[j], LayerType.Area));
					}
				}
				createdObjects[bestI].Add(freeParts[bestU]);
			}

			#endregion

			object[] columnValues = new object[layer.ColumnCount];
			for(int i = 0; i < layer.ColumnCount; i++)
				columnValues[i] = layer.GetColumn(i)[unsortedIndex];

			bool isFirst = true;
			List<int> result = new List<int>();
			// If only one object was built, as when two rings were stitched together, the original
			// is replaced and the returned array is empty.
			foreach(List<Point[]> createdObject in createdObjects)
			{
				UnboundGeoObject geo = new UnboundGeoObject(createdObject.ToArray(), Point.Empty);
				geo.CalcCentroid(LayerType.Area);
				if(isFirst)
				{
					layer.SetGeoObject(objectIndex, geo);
					isFirst = false;
				}
				else
				{
					int createdIndex = layer.InsertGeoObject(geo);
					result.Add(createdIndex);
					int createdUnsortedIndex = layer.SortedIndexToUnsortedIndex_Impl(createdIndex);
					for(int i = 0; i < layer.ColumnCount; i++)
					{
						IColumn column = layer.GetColumn(i);
						if(column.AggregationMode == ColumnAggregationMode.New && !column.UseFormula)
							column[createdUnsortedIndex] = columnValues[i];
					}
				}
			}
			return result.ToArray();
		}

		/// <summary>
		/// Returns the smallest vertex-to-vertex GeoDistance between two parts, or 0 as soon as two
		/// vertices coincide. For areas it returns -1 when one ring's bounding box contains the
		/// other's and the inner ring's first vertex lies inside the outer ring. Points inside
		/// segments are not considered.
		/// </summary>
		private double CalcPartDistance(Point[] p, Point[] q, LayerType layerType)
		{
			// The arguments are swapped so that p is never shorter than q; the containment tests
			// run in both directions, so the result does not depend on the order.
			if(p.Length < q.Length)
				return CalcPartDistance(q, p, layerType);
			BoundingBox qBounds = new BoundingBox(q);
			if(layerType == LayerType.Area)
			{
				BoundingBox pBounds = new BoundingBox(p);
				if(pBounds.Contains(qBounds) && GeometryTools.PointInPolygon(q[0], p))
					return -1;
				if(qBounds.Contains(pBounds) && GeometryTools.PointInPolygon(p[0], q))
					return -1;
			}

			double result = Double.PositiveInfinity;
			for(int i = 0; i < p.Length; i++)
			{
				// Once the known minimum is below this constant, a vertex of p whose buffer box of
				// that radius misses q's bounds cannot improve it and is skipped; before that,
				// every vertex is compared.
				if(result < 6378.13720703125)
				{
					BoundingBox bounds = BoundingBox.CreateBuffer(p[i], (float)result);
					if(!qBounds.Overlaps(bounds))
						continue;
				}
				for(int j = 0; j < q.Length; j++)
				{
					result = Math.Min(result, GeometryTools.GeoDistance(p[i], q[j]));
					if(result == 0.0)
						return 0.0;
				}
			}
			return result;
		}

		#endregion

		/// <summary>
		/// layerKeys chooses the layers. Grid layers only contribute anchor points, while line and
		/// area layers are generalized. The method returns before any progress is reported when no
		/// line or area layer is found. Cancelling throws TransactionCancelledException at the next
		/// check, and each per-layer transaction opened here is rolled back on it.
		/// </summary>
		public void Generalize(double maxError, double maxVertexDistance, string[] layerKeys)
		{
			// The error is given in millimetres and the distance in metres; the segmentation measures in km.
			maxError /= 1000000;
			maxVertexDistance /= 1000;
			using(SegmentationHelper segmentationHelper = new SegmentationHelper(true))
			{
				// anchors maps candidate points to a flag. A part that holds any point flagged
				// true is kept, and a part that holds only anchors flagged false is marked for
				// removal.
				Dictionary<Point, bool> anchors = new Dictionary<Point, bool>();

				#region Collect anchor points from grid layers

				// The dictionary is keyed by layer key, so a key given twice is processed once.
				Dictionary<string, Layer> layers = new Dictionary<string, Layer>();
				Dictionary<Layer, Dictionary<long, bool>> layerRemovals = new Dictionary<Layer, Dictionary<long, bool>>();
				foreach(string layerKey in layerKeys)
				{
					Layer layer = _virtualLayout.Project.GetLayer(layerKey) as Layer;
					if(layer == null || layer.MemberLayer != null)
						continue;

					if(layer.Type == LayerType.Grid)
					{
						for(int i = 0; i < layer.PhysicalObjectCount_Impl; i++)
						{
							if(layer.IsDeletedOrGrouped_Impl(i))
								continue;
							IGeoObject geoObject = layer.GetGeoObject_Unsorted_Impl(i);
							foreach(Point[] part in geoObject.GetCoords())
							{
								foreach(Point point in part)
								{
									// Every vertex of every live grid object becomes a
									// segmentation anchor, added only once.
									if(!segmentationHelper.ContainsAnchor(point))
										segmentationHelper.AddAnchor(point);
								}
							}
						}
					}
					else if(layer.Type == LayerType.Line || layer.Type == LayerType.Area)
					{
						layers[layerKey] = layer;
					}
				}

				if(layers.Count == 0)
					return;
				#endregion

				#region Collect other potential anchor points

				// The total of 5 * N + 1 steps matches the increments below: one per layer in each
				// of five passes, plus one before the apply pass. For two layers that is 11.
				Progress rootProgress = new Progress("Progress_Generalize", 0, 5 * layers.Count + 1, 1, true);
				EventProgressParam eventProgressParam = ((IProgress)_virtualLayout.Project.Backend).CreateProgress(rootProgress);
				eventProgressParam.FireStart();
				try
				{
					foreach(Layer layer in layers.Values)
					{
						eventProgressParam.FireStep();
						if(eventProgressParam.Cancelled)
							throw new TransactionCancelledException();
						rootProgress.Value++;
						// Segment endpoints of every line and area layer are registered before the
						// additional area anchors are computed.
						AddSegmentEndpoints(layer, segmentationHelper, rootProgress);
					}

					foreach(Layer layer in layers.Values)
					{
						eventProgressParam.FireStep();
						if(eventProgressParam.Cancelled)
							throw new TransactionCancelledException();
						rootProgress.Value++;

						if(layer.Type != LayerType.Area)
							continue;

						// The transaction is opened without a name and committed in finally; an
						// exception rolls it back first.
						layer.StartAndGetTransaction(null);
						try
						{
							Progress progress = rootProgress.CreateChild("Progress_GeneralizeAnalyzeLayer", 0, layer.PhysicalObjectCount_Impl, true);
							progress.SetFormatArgs(layer.Name);
							EventProgressParam eventProgressParam2 = ((IProgress)_virtualLayout.Project.Backend).CreateProgress(progress);
							eventProgressParam2.FireStart();
							try
							{
								for(int j = 0; j < layer.PhysicalObjectCount_Impl; j++)
								{
									eventProgressParam2.FireStep(j);
									if(eventProgressParam2.Cancelled)
										throw new TransactionCancelledException();
									if(layer.IsDeletedOrGrouped_Impl(j))
										continue;
									IGeoObject geoObject = layer.GetGeoObject_Unsorted_Impl(j);
									// The tolerance is the smaller of twice maxError and half
									// maxVertexDistance; for 0.5 mm and 100 m that is min(1e-6,
									// 0.05) km, which is 1e-6 km.
									segmentationHelper.AddAdditionalAnchorPoints(geoObject.GetCoords(), anchors, Math.Min(2 * maxError, maxVertexDistance / 2));
								}
							}
							finally
							{
								eventProgressParam2.FireReset();
							}
						}
						catch
						{
							layer.RollbackTransaction();
							throw;
						}
						finally
						{
							layer.CommitTransaction();
						}
					}

					#endregion

					#region Determine which parts are to be removed

					segmentationHelper.ResetAdd();
					foreach(Layer layer in layers.Values)
					{
						eventProgressParam.FireStep();
						if(eventProgressParam.Cancelled)
							throw new TransactionCancelledException();
						rootProgress.Value++;

						// A removal set is created for line layers too, because the later passes
						// look up layerRemovals[layer] for every layer.
						Dictionary<long, bool> removals = new Dictionary<long, bool>();
						layerRemovals[layer] = removals;

						if(layer.Type != LayerType.Area)
							continue;

						layer.StartAndGetTransaction(null);
						try
						{
							Progress progress = rootProgress.CreateChild("Progress_GeneralizeAnalyzeLayer", 0, layer.PhysicalObjectCount_Impl, true);
							progress.SetFormatArgs(layer.Name);
							EventProgressParam eventProgressParam2 = ((IProgress)_virtualLayout.Project.Backend).CreateProgress(progress);
							eventProgressParam2.FireStart();
							try
							{
								for(int objectIndex = 0; objectIndex < layer.PhysicalObjectCount_Impl; objectIndex++)
								{
									eventProgressParam2.FireStep(objectIndex);
									if(eventProgressParam2.Cancelled)
										throw new TransactionCancelledException();
									if(layer.IsDeletedOrGrouped_Impl(objectIndex))
										continue;
									IGeoObject geoObject = layer.GetGeoObject_Unsorted_Impl(objectIndex);
									List<Point[]> partList = new List<Point[]>(geoObject.GetCoords());
									for(int partIndex = partList.Count - 1; partIndex >= 0; partIndex--)
									{
										bool anchorFound = false;
										foreach(Point point in partList[partIndex])
										{
											if(anchors.ContainsKey(point))
											{
												if(anchors[point])
												{
													anchorFound = false;
													break;
												}
												anchorFound = true;
											}
										}
										if(anchorFound)
										{
											// The key packs the unsorted object index into the
											// high 32 bits and the part index into the low bits;
											// object 3, part 2 gives 0x0000000300000002.
											long removalIndex = (((long)objectIndex) << 32) | (partIndex);
											removals[removalIndex] = true;
										}
									}
								}
							}
							finally
							{
								eventProgressParam2.FireReset();
							}
						}
						catch
						{
							layer.RollbackTransaction();
							throw;
						}
						finally
						{
							layer.CommitTransaction();
						}
					}
					#endregion

					#region Analyze again until all parts can be connected

					// The first pass over all layers fills the queue. Further passes with the flag
					// set repeat until no change is queued, stopping partway through a round once
					// the queue is empty. These extra rounds do not advance rootProgress.
					Queue<GeneralizationChange> queue = new Queue<GeneralizationChange>();

					foreach(Layer layer in layers.Values)
					{
						eventProgressParam.FireStep();
						if(eventProgressParam.Cancelled)
							throw new TransactionCancelledException();
						rootProgress.Value++;

						if(layer.Type == LayerType.Line)
						{
							FindGeneralizationAnchors_LineLayer(layer, maxError, maxVertexDistance, segmentationHelper, rootProgress, queue, false, layerRemovals[layer]);
						}
						else
						{ // LayerType.Polygon
							// Only area layers reach this branch, because the collection holds
							// nothing but line and area layers.
							FindGeneralizationAnchors_PolygonLayer(layer, maxError, maxVertexDistance, segmentationHelper, rootProgress, queue, false, layerRemovals[layer]);
						}
					}
					while(queue.Count > 0)
					{
						foreach(Layer layer in layers.Values)
						{
							eventProgressParam.FireStep();
							if(eventProgressParam.Cancelled)
								throw new TransactionCancelledException();

							if(queue.Count == 0)
								break;

							if(layer.Type == LayerType.Line)
							{
								FindGeneralizationAnchors_LineLayer(layer, maxError, maxVertexDistance, segmentationHelper, rootProgress, queue, true, layerRemovals[layer]);
							}
							else
							{ // LayerType.Polygon
								FindGeneralizationAnchors_PolygonLayer(layer, maxError, maxVertexDistance, segmentationHelper, rootProgress, queue, true, layerRemovals[layer]);
							}
						}
					}

					#endregion

					#region Apply the generalization, cutting off parts
					// This step uses up the single extra step reserved in the progress total.
					rootProgress.Value++;
					foreach(Layer layer in layers.Values)
					{
						eventProgressParam.FireStep();
						if(eventProgressParam.Cancelled)
							throw new TransactionCancelledException();
						rootProgress.Value++;

						// Segmented layers and plain layers apply their removals through separate
						// routines.
						if(layer.Segmented)
							ApplyGeneralization_Segmented(layer, segmentationHelper, rootProgress, layerRemovals[layer]);
						else
							ApplyGeneralization_Unsegmented(layer, segmentationHelper, rootProgress, layerRemovals[layer]);
					}
					#endregion
				}
				finally
				{
					eventProgressParam.FireReset();
				}
			}
		}
	}
}
