using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
	/// <summary>
	/// Represents a layer within a map.
	/// A <see cref="MapLayer"/> represents the the connection between a base layer or rating layer
	/// and one or more renderers and/or one or more labels. A <see cref="MapLayer"/> can be
	/// imagined as layer that is already styled.
	/// A <see cref="MapLayer"/> is never written back to the database, but maps
	/// (of the <see cref="NoExportMap"/> type and <see cref="Catalogue"/> type are at least
	/// partially internally stored as <see cref="MapLayer"/>s).
	/// </summary>
	public partial class MapLayer : MapItem, IMapLayer
	{
		#region methods

		// do not document this method, that is why it is not public
		internal int[] GetObjectKeysInObject(ILayer layer, int objectKey, bool testInvisibleObjects, Dictionary<int, bool> alreadySelectedKeys, IMapItem skinItem)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			Transaction t = _map.ManagedPage.Layout.StartAndGetTransaction(null);
			try
			{
				_map.ManagedPage.Layout.ReadLock(t);
				_layer.ReadLock(t);
				if (layer.Type != LayerType.Base)
				{
					// Only base layers can serve as the outer area; other layer types give an
					// empty result, not an error.
					return new int[0];
				}
				if (_layer.Type == LayerType.Label)
				{
					return new int[0];
				}
				// A negative index means the key is not in the layer.
				int objectIndex = ((Layer)layer).GetUnsortedObjectIndex(objectKey);
				if (objectIndex < 0)
				{
					return new int[0];
				}
				if (skinItem == null)
				{
					// With no skin item, this layer's own map supplies the projection.
					skinItem = this;
				}
				IProjection projection = skinItem.Map.Projection;

				Layer baseLayer = (Layer)layer;
				// baseParts stays unprojected for the box and the vertex lookups. projectedParts
				// is built one vertex at a time, so it keeps exactly the same indices as
				// baseParts.
				Point[][] baseParts = baseLayer.GetGeoObject_Unsorted_Impl(objectIndex).GetCoords();
				// The following code determines the projected coordinates of baseParts.
				// Note that this CANNOT be changed into a call to projection.Project(baseObject),
				// because then the ordering of the resulting points might be different and
				// the test in Step 4 fails!
				PointF[][] projectedParts = new PointF[baseParts.Length][];
				BoundingBox baseBox = BoundingBox.CreateEmptyBoundingBox();
				RectF[] baseboxes = new RectF[baseParts.Length];
				Dictionary<Point, bool> basePoints = new Dictionary<Point, bool>();
				for (int i = 0; i < baseParts.Length; ++i)
				{
					// ResetExtend only starts a new edge for every part, so baseBox still covers
					// all parts of the base object.
					baseBox.ResetExtend();
					projectedParts[i] = new PointF[baseParts[i].Length];
					// Empty rectangle: left +inf, top -inf, right -inf, bottom +inf, so the first
					// AddL call sets all four edges to that point. Top is the larger Y here,
					// matching the Top/Bottom tests below.
					baseboxes[i] = new RectF(float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity);
					for (int j = 0; j < baseParts[i].Length; ++j)
					{
						baseBox.Extend(baseParts[i][j]);
						projectedParts[i][j] = projection.Project(baseParts[i][j]);
						baseboxes[i] = baseboxes[i].AddL(projectedParts[i][j]);
						// The base object's own vertices, in unprojected coordinates. Step 3 uses
						// them to treat a shared vertex as contained without a point-in-polygon
						// test.
						basePoints[baseParts[i][j]] = false;
					}
				}

				/*
				 * Step 1: Loop all geoobjects, get a fast overlapping bounding box
				 */

				List<int> result = new List<int>();

				// Tiles may be null. In that case every object goes through the bounding-box test
				// below.
				RGX_TileDescription[] tiles = _layer.GetTiles();
				int currentTile = 0;


				// iterate all unsorted* objects in the container
				// *this saves efforts to the key to index lookup (IndexOfKey)
				for (int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i)
				{
					if (tiles != null && currentTile < tiles.Length && i == tiles[currentTile].FirstObjectIndex)
					{
						if (!tiles[currentTile].BoundingBox.ToBoundingBox().Overlaps(baseBox))
						{
							// Skip the whole tile: jump to its last index so the loop's ++i lands
							// on the first object of the next tile. Tiles are taken as contiguous,
							// ascending runs of unsorted indices.
							i = tiles[currentTile].FirstObjectIndex + tiles[currentTile].ObjectCount - 1;
							++currentTile;
							continue;
						}
						else
						{
							if (tiles[currentTile].ObjectCount == 0)
							{
								// An empty tile starts at the same index as the next one, so i is
								// stepped back to test this index again against the next tile's
								// box instead of skipping an object.
								--i;
								++currentTile;
								continue;
							}
							++currentTile;
						}
					}
					if (_layer.IsDeleted_Impl(i))
						continue;
					if (!testInvisibleObjects)
					{
						if (!IsObjectVisible_Impl(i))
							continue;
					}

					int retrievalKey = _layer.UnsortedIndexToKey_Impl(i);
					// Keys already selected are taken without any geometry test.
					if (alreadySelectedKeys != null && alreadySelectedKeys.ContainsKey(retrievalKey))
					{
						result.Add(retrievalKey);
						continue;
					}

					BoundingBox objectBox = _layer.GetGeoObjectBox_Unsorted_Impl(i);
					if (baseBox.Overlaps(objectBox))
					{
						// Step 2: In case of overlap: check individual part/object intersection, using projected coordinates
						IGeoObject largeObject = _layer.GetGeoObject_Unsorted_Impl(i);
						Point[][] largeParts = largeObject.GetCoords();
						// The object's box is projected once and compared against each projected
						// part box before the finer band test.
						RectF objectRect = projection.Project(objectBox);
						bool intersects = false;
						for (int j = 0; j < projectedParts.Length; ++j)
						{
							if (objectRect.IntersectsL(baseboxes[j]))
							{
								// determine the extent of the part outline within the horizontal and vertical band of the object rectangle
								float minX = float.MaxValue;
								float maxX = float.MinValue;
								float minY = float.MaxValue;
								float maxY = float.MinValue;
								// Start with the closing edge (last to first vertex), so each ring
								// is walked as a closed polygon.
								PointF previous = projectedParts[j][projectedParts[j].Length - 1];
								for (int k = 0; k < projectedParts[j].Length; ++k)
								{
									PointF current = projectedParts[j][k];
									// A product below zero means the edge crosses the top or
									// bottom line of the object rectangle. Both end X values then
									// widen the X extent of the outline within that band.
									if ((previous.Y - objectRect.Top) * (current.Y - objectRect.Top) < 0f || (previous.Y - objectRect.Bottom) * (current.Y - objectRect.Bottom) < 0f)
									{
										minX = System.Math.Min(previous.X, minX);
										minX = System.Math.Min(current.X, minX);
										maxX = System.Math.Max(previous.X, maxX);
										maxX = System.Math.Max(current.X, maxX);
									}
									else if (current.Y >= objectRect.Bottom && current.Y <= objectRect.Top)
									{
										minX = System.Math.Min(current.X, minX);
										maxX = System.Math.Max(current.X, maxX);
									}
									if ((previous.X - objectRect.Left) * (current.X - objectRect.Left) < 0f || (previous.X - objectRect.Right) * (current.X - objectRect.Right) < 0f)
									{
										minY = System.Math.Min(previous.Y, minY);
										minY = System.Math.Min(current.Y, minY);
										maxY = System.Math.Max(previous.Y, maxY);
										maxY = System.Math.Max(current.Y, maxY);
									}
									else if (current.X >= objectRect.Left && current.X <= objectRect.Right)
									{
										minY = System.Math.Min(current.Y, minY);
										maxY = System.Math.Max(current.Y, maxY);
									}
									previous = current;
								}
								// The part's outline is said to touch the object rectangle only if
								// its extent inside both bands overlaps the rectangle on both
								// axes. This is a cheap test on rectangles, not an exact polygon
								// intersection.
								if (minX <= objectRect.Right && maxX >= objectRect.Left && minY <= objectRect.Top && maxY >= objectRect.Bottom)
								{
									intersects = true;
									break;
								}
							}
						}
						if (intersects)
						{
							bool isContained = false;
							bool allPointsContained = true;
							float lineParameter = 0;
							// Step 3: iterate all points of the large object and test if one is contained in the smaller object,
							// using non-projected coordinates
							foreach (Point[] largePart in largeParts)
							{
								foreach (Point p in largePart)
								{
									// Points outside the base box cannot lie in the base object.
									// Control falls through to allPointsContained = false.
									if (baseBox.Contains(p))
									{
										bool tempCont = basePoints.ContainsKey(p);
										// A vertex shared with the base object keeps
										// allPointsContained true, but it does not by itself set
										// isContained.
										allPointsContained &= tempCont;
										if (tempCont)
										{
											continue;
										}
										PointF pp = projection.Project(p);
										for (int j = 0; j < projectedParts.Length; ++j)
										{
											if (baseboxes[j].ContainsL(pp))
											{
												if (GeometryTools.PointInPolygon(pp, projectedParts[j], out lineParameter))
												{
													// The toggle gives even-odd counting across parts,
													// so a point inside an outer ring and also inside a
													// hole ring counts as outside.
													isContained = !isContained;
												}
											}
										}
										// Once a point is found inside, the search stops.
										// Otherwise the next point is tried.
										if (!isContained)
										{
											continue;
										}
										break;
									}
									// Reached only when the point lies outside the base box.
									allPointsContained = false;
								}
								if (isContained)
								{
									break;
								}
							}

							// Step 3b: no point of the large object is contained in the small object, but potentially the small in the large object
							// this would be the case for a large parent and a small child

							// I am reversing this assumption: if all points are in an object, there can be no intersection at all.
							// The assumption that "your outline is completely inside mine, but neither do I contain any of your points
							//    nor vice-versa - but we still intersect" is false together with having all points included.
							// We already know the objects overlap.

							if (allPointsContained)
							{
								// Every vertex of the object lies in the base box and is a base
								// vertex, so the object counts as contained. For example, a child
								// region built from a subset of its parent's vertices.
								isContained = true;
							}

							if (isContained)
							{
								result.Add(retrievalKey);
								continue;
							}
							// Step 4a: sometimes the projected geoCoords do not build a contained invariant point list, because they are reversed
							// so check with basePoints, and eventually revert the point List
							if (_layer.Type == LayerType.Base && objectBox.Contains(baseBox))
							{
								PointF[][] projectedLargeParts = new PointF[largeObject.PartCount][];
								Dictionary<Point, bool> largePoints = new Dictionary<Point, bool>();
								for (int j = 0; j < largeObject.PartCount; ++j)
								{
									// The large object is projected per part here. In Step 3 the
									// projected rings of the base object are used, and those were
									// built vertex by vertex to keep their point order.
									projectedLargeParts[j] = projection.Project(largeParts[j], null);
									for (int k = 0; k < largeParts[j].Length; ++k)
									{
										largePoints[largeParts[j][k]] = true;
									}
								}
								isContained = false;
								for (int j = 0; j < projectedParts.Length; ++j)
								{
									for (int k = 0; k < projectedParts[j].Length; ++k)
									{
										// Base vertices shared with the large object are skipped,
										// since they lie on its border and the point-in-polygon
										// test may go either way.
										if (!largePoints.ContainsKey(baseParts[j][k]))
										{
											PointF pp = projectedParts[j][k];
											// One base vertex outside the large object ends the
											// test with "not contained". If every base vertex is
											// shared, isContained stays false.
											isContained = GeometryTools.PointInPolygon(pp, projectedLargeParts);
											if (!isContained)
											{
												break;
											}
										}
									}
									if (!isContained)
									{
										break;
									}
								}
								if (isContained)
								{
									result.Add(retrievalKey);
									continue;
								}
								// the radius test is not needed
							}
						}
					}
				}
				// never ever need to sort a list returned by the backend, as they can be anything and any backend is free to reorder them!
				result.Sort();
				return result.ToArray();
			}
			catch
			{
				// Any failure rolls back. The finally block then still calls CommitTransaction, so
				// both run on the error path.
				_map.Owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_map.Owner.CommitTransaction();
			}
		}

		/// <summary>
		/// Gets a list of object-keys that all intersect with the same circle with given midpoint in geoPoint and a radius in meters.
		/// </summary>
		/// <param name="geoPoint">Midpoint of circle in geographic coordinates.</param>
		/// <param name="radiusInKm">Radius in kilometres.</param>
		/// <param name="testInvisibleObjects">if set to <b>true</b> test for objects that are not visible in situ</param>
		/// <param name="skinItem">Optional item for getting the projection, transformation and graphics.
		/// For geographic maps within an overview map layout usually the overview map is used. This also can be used to make future on demand maps faster.
		/// </param>
		/// <returns>
		/// List of object keys, the corresponding objects (regions, points, strops, ...) have some parts that are within the radius or containing the geoPoint.
		/// </returns>
		public int[] GetObjectKeysInRadius(Point geoPoint, float radiusInKm, bool testInvisibleObjects, IMapItem skinItem)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			Transaction t = _map.ManagedPage.Layout.StartAndGetTransaction(null);
			try
			{
				_map.ManagedPage.Layout.ReadLock(t);
				_layer.ReadLock(t);
				if (_layer.Type == LayerType.Label)
				{
					return new int[0];
				}
				// Rough geographic box around the circle, used as a cheap filter before the exact
				// distance.
				BoundingBox box = BoundingBox.CreateBuffer(geoPoint, radiusInKm);
				List<int> result = new List<int>();
				for (int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i)
				{
					if (_layer.IsDeleted_Impl(i))
					{
						continue;
					}
					if (!testInvisibleObjects)
					{
						if (!IsObjectVisible_Impl(i))
						{
							continue;
						}
					}
					// ACHTUNG: das ist ein schneller bruch für GK-Systeme, sieht schräg ist aber gerechtfertigt
					Point unsortedCentroid = _layer.GetGeoObjectCentroid_Unsorted_Impl(i);
					// An object whose centroid lies within the radius is taken without looking at
					// its outline.
					if (box.Contains(unsortedCentroid) && GeometryTools.GeoDistance(unsortedCentroid, geoPoint) <= radiusInKm)
					{
						result.Add(_layer.UnsortedIndexToKey_Impl(i));
						continue;
					}
					else
					{
						// Only base layers have outlines worth testing. Other layers are judged by
						// their centroid alone.
						if (_layer.Type == LayerType.Base)
						{
							BoundingBox objectBox = _layer.GetGeoObjectBox_Unsorted_Impl(i);
							// Widening the object box by the radius lets any object within the
							// radius of the midpoint pass this filter.
							objectBox.ExtendBuffer(radiusInKm);
							if (objectBox.Contains(geoPoint))
							{
								IGeoObject obj = _layer.GetGeoObject_Unsorted_Impl(i);
								// ACHTUNG: Dieser Teil hier ist noch nicht wirklich gut, weil man die Flächen differenzieren müßte:
								// z.B. ein großes Quadrat, in dem ein kleineres Quadrat ausgeschnitten ist. Das Mittelpunktsquadrat
								// ist aber innerhalb des kleinen Quadrates, deswegen wird das ganze Ding hier als enthalten angesehen,
								// obwohl die Fläche "hohl" ist.
								Point[][] coords = obj.GetCoords();
								bool isContained = false;
								for (int j = 0; j < coords.Length; ++j)
								{
									if (GeometryTools.PointInPolygon(geoPoint, coords[j]))
									{
										// Even-odd toggle over all parts, as in
										// GetObjectKeysInObject. Here the test is done in
										// unprojected coordinates.
										isContained = !isContained;
									}
								}
								// Only the midpoint lying inside the outline selects the object
								// here. Outline points that are near the midpoint, but with the
								// midpoint outside the outline, are not tested.
								if (isContained)
								{
									result.Add(_layer.UnsortedIndexToKey_Impl(i));
									continue;
								}
							}
						}
					}
				}
				// never ever need to sort a list returned by the backend, as they can be anything and any backend is free to reorder them!
				result.Sort();
				return result.ToArray();
			}
			catch
			{
				_map.Owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_map.Owner.CommitTransaction();
			}
		}

		/// <summary>
		/// Gets all object Keys of objects of a base (!) layer that are objects within a buffer (aka "rubber band")
		/// around specific objects of another layer specified object key list.
		/// </summary>
		/// <param name="layer">Name of base layer the geometric information the object keys are (geo) derived from.</param>
		/// <param name="objectKeys">A list of consecutive object keys inside the layer with layerName.</param>
		/// <param name="radiusInKm">Radius in Km.</param>
		/// <param name="testInvisibleObjects">if set to <b>true</b> test for objects that are not visible in situ</param>
		/// <param name="skinItem">Optional item for getting the projection, transformation and graphics.
		/// For <see cref="LayoutOrientation.Geographic" /> maps within an overview map layout usually the overview map is used.
		/// For <see cref="OnDemandMap" /> the backend can take advantage on its own caching.</param>
		/// <returns>List of object keys of the spatial neighborhood objects.</returns>
		public int[] GetObjectKeysInBuffer(ILayer layer, int[] objectKeys, float radiusInKm, bool testInvisibleObjects, IMapItem skinItem)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			Transaction t = _map.ManagedPage.Layout.StartAndGetTransaction(null);
			try
			{
				_map.ManagedPage.Layout.ReadLock(t);
				_layer.ReadLock(t);
				// Buffers are only built around objects of a point layer; any other source layer
				// gives an empty result.
				if (layer.Type != LayerType.Custom)
				{
					return new int[0];
				}
				if (_layer.Type == LayerType.Label)
				{
					return new int[0];
				}
				if (objectKeys == null || objectKeys.Length == 0)
				{
					return new int[0];
				}
				int[] objectIndices = new int[objectKeys.Length];
				// True if at least one key resolves to an object; keys that cannot be found are
				// skipped below.
				bool result = false;
				for (int i = 0; i < objectKeys.Length; ++i)
				{
					objectIndices[i] = ((Layer)layer).GetUnsortedObjectIndex(objectKeys[i]);
					if (objectIndices[i] >= 0)
						result = true;
				}
				if (result == false)
				{
					return new int[0];
				}
				if (skinItem == null)
				{
					skinItem = this;
				}
				// The skin item's map must be a Map, since its Transformation is needed for pixel
				// conversion.
				Map map = skinItem.Map as Map;
				IProjection projection = map.Projection;
				Transformation trans = map.Transformation;
				Layer baseLayer = (Layer)layer;
				// ATTENTION:
				// At first we define a "natural" rectangle of outline 1000 -->excluding distorted returns good results
				// body changed from RECTANGLE and Size to RARECTANGLE and Size
				//        --> error fixed for images of type .bmp and use of region to determine Containment of points (s. below)
				// --> building region objects given the arguments above leads to what was needed
				// It is determinded that currently no classing paths are given:
				// inquiry clipping = FALSE
				// building paths = TRUE
				// clip line = NULL
				// Thus there will be no problems using the region class
				LayoutDisplayContext layoutContext = new LayoutDisplayContext();
				// A fixed 1000 x 1000 pixel layout at scale 1.0 gives a common pixel space for the
				// buffer path and for GetKeysInRegion. Both must use this same context.
				layoutContext.Init(new RECTANGLE(0, 0, 1000, 1000), new Size(1000, 1000), 1.0f);
				GraphicsPath path = new GraphicsPath();
				try
				{
					// With Every Object which is in the ID List
					int[] baseIndices = objectIndices;
					foreach (int baseIndex in baseIndices)
					{
						if (baseIndex >= 0)
						{
							Point[][] baseParts = baseLayer.GetGeoObject_Unsorted_Impl(baseIndex).GetCoords();
							// Now all points are transfer into the coodinate detecting system
							foreach (Point[] basePart in baseParts)
							{
								// Establishing of new polylines
								path.StartFigure();
								PointF[] converted = new PointF[basePart.Length];
								projection.Project(basePart, converted);
								for (int i = 0; i < basePart.Length; ++i)
								{
									converted[i] = trans.ApplyForward(converted[i]);
									// Projection, then map transformation, then layout pixels.
									// This is the same chain the radius goes through below.
									converted[i] = layoutContext.FromLayoutToClipBoxPixel_Float(converted[i]);
								}
								path.AddLines(converted);
							}
						}
					}

					// now project the (projection independent) buffer radius
					float projectedRadius = 2.0f * radiusInKm;
					// The length in km becomes projection units at the map's central point, so
					// distortion far from the centre is not taken into account.
					projectedRadius = projection.Project(projectedRadius, map.CentralPoint);
					// Only the X scale is used, so the pen assumes the same scale on both axes.
					projectedRadius *= (float)trans.XScaleFactor;
					Pen myPen = new Pen(Color.White, projectedRadius);
					try
					{
						// Round caps and joins make the widened path stay at the same distance
						// around the ends and corners of the outlines.
						myPen.SetLineCap(LineCap.Round, LineCap.Round, DashCap.Flat);
						myPen.LineJoin = LineJoin.Round;
						path.Widen(myPen);
					}
					finally
					{
						if (myPen != null)
							((IDisposable)myPen).Dispose();
					}

					Region bufferRegion = new Region(path);
					try
					{
						// The region and the layout context must belong to the same pixel space.
						// Both are released before the transaction ends.
						return GetKeysInRegion(bufferRegion, layoutContext, testInvisibleObjects, (MapItem)skinItem);
					}
					finally
					{
						if (bufferRegion != null)
							((IDisposable)bufferRegion).Dispose();
					}
				}
				finally
				{
					if (path != null)
						((IDisposable)path).Dispose();
				}
			}
			catch
			{
				_map.Owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_map.Owner.CommitTransaction();
			}
		}

		/// <summary>
		/// Selects all objects within drive distance.
		/// </summary>
		/// <param name="routingIndices">Database routing indices.</param>
		/// <param name="centralPoint">Central point of isochron.</param>
		/// <param name="kmDistance">Kilometer distance.</param>
		/// <param name="direction">Direction of isochron.</param>
		/// <param name="toggle">if set to true, toggles the selection for each feature.</param>
		/// <param name="testInvisibleObjects">if set to <b>true</b> test for objects that are not visible in situ</param>
		public void SelectObjectsInDriveDistance(IRoutingIndex[] routingIndices, Point centralPoint, float kmDistance,
			IsochronDirection direction, bool toggle, bool testInvisibleObjects)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			Transaction t = _map.ManagedPage.Layout.StartAndGetTransaction(null);
			try
			{
				_map.ManagedPage.Layout.ReadLock(t);
				_layer.ReadLock(t);
				// Passing null turns off the visibility filter. Passing this lets the backend
				// filter by this layer's visibility.
				int[] selKeys = _layer.GetDriveDistanceIndices(routingIndices, centralPoint, kmDistance, direction, testInvisibleObjects ? null : this);
				// The as-cast gives null if the user view is not a UserLayerView. The loops then
				// fail on the first key; an empty key list never touches it.
				UserLayerView userView = _layer.CurrentUserView as UserLayerView;
				if (toggle)
				{
					// The returned values are used as unsorted indices for the view, not as object
					// keys.
					foreach (int selKey in selKeys)
					{
						userView.Toggle_Unsorted(selKey);
					}
				}
				else
				{
					foreach (int selKey in selKeys)
					{
						userView.SetSelected_Unsorted(selKey, true);
					}
				}
			}
			catch
			{
				_map.Owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_map.Owner.CommitTransaction();
			}
		}

		/// <summary>
		/// Gets the object keys in drive distance.
		/// </summary>
		/// <param name="routingIndices">Database routing indices.</param>
		/// <param name="centralPoint">Central point of isochron.</param>
		/// <param name="kmDistance">Kilometer distance.</param>
		/// <param name="direction">Direction of isochron.</param>
		/// <param name="testInvisibleObjects">if set to <b>true</b> test for objects that are not visible in situ</param>
		/// <returns>A sorted array of matching object keys.</returns>
		public int[] GetObjectKeysInDriveDistance(IRoutingIndex[] routingIndices, Point centralPoint, float kmDistance,
			IsochronDirection direction, bool testInvisibleObjects)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			Transaction t = _map.ManagedPage.Layout.StartAndGetTransaction(null);
			try
			{
				_map.ManagedPage.Layout.ReadLock(t);
				_layer.ReadLock(t);
				int[] temp = _layer.GetDriveDistanceIndices(routingIndices, centralPoint, kmDistance, direction, testInvisibleObjects ? null : this);
				int[] result = new int[temp.Length];
				for (int i = 0; i < result.Length; ++i)
				{
					// The backend returns unsorted indices; they are turned into keys before
					// sorting.
					result[i] = _layer.UnsortedIndexToKey_Impl(temp[i]);
				}
				// never ever need to sort a list returned by the backend, as they can be anything and any backend is free to reorder them!
				Array.Sort(result);
				return result;
			}
			catch
			{
				_map.Owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_map.Owner.CommitTransaction();
			}
		}

		/// <summary>
		/// Selects all objects within drive time.
		/// </summary>
		/// <param name="routingIndices">Database routing indices.</param>
		/// <param name="centralPoint">Central point of isochron.</param>
		/// <param name="minutes">Drive time in minutes.</param>
		/// <param name="speedProfile">Speed profile for drive time calculation.</param>
		/// <param name="direction">Direction of isochron.</param>
		/// <param name="toggle">if set to true, toggles the selection for each feature.</param>
		/// <param name="testInvisibleObjects">if set to <b>true</b> test for objects that are not visible in situ</param>
		public void SelectObjectsInDriveTime(IRoutingIndex[] routingIndices, Point centralPoint, float minutes, SpeedProfile speedProfile,
			IsochronDirection direction, bool toggle, bool testInvisibleObjects)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			Transaction t = _map.ManagedPage.Layout.StartAndGetTransaction(null);
			try
			{
				_map.ManagedPage.Layout.ReadLock(t);
				_layer.ReadLock(t);
				int[] selKeys = _layer.GetDriveTimeIndices(routingIndices, centralPoint, minutes, speedProfile, direction, testInvisibleObjects ? null : this);
				UserLayerView userView = _layer.CurrentUserView as UserLayerView;
				if (toggle)
				{
					foreach (int selKey in selKeys)
					{
						userView.Toggle_Unsorted(selKey);
					}
				}
				else
				{
					foreach (int selKey in selKeys)
					{
						userView.SetSelected_Unsorted(selKey, true);
					}
				}
			}
			catch
			{
				_map.Owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_map.Owner.CommitTransaction();
			}
		}

		/// <summary>
		/// Gets the object keys in drive time.
		/// </summary>
		/// <param name="routingIndices">Database routing indices.</param>
		/// <param name="centralPoint">Central point of isochron.</param>
		/// <param name="minutes">Drive time in minutes.</param>
		/// <param name="speedProfile">Speed profile for drive time calculation.</param>
		/// <param name="direction">Direction of isochron.</param>
		/// <param name="testInvisibleObjects">if set to <b>true</b> test for objects that are not visible in situ</param>
		/// <returns>A sorted array of matching object keys.</returns>
		public int[] GetObjectKeysInDriveTime(IRoutingIndex[] routingIndices, Point centralPoint, float minutes, SpeedProfile speedProfile,
			IsochronDirection direction, bool testInvisibleObjects)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			Transaction t = _map.ManagedPage.Layout.StartAndGetTransaction(null);
			try
			{
				_map.ManagedPage.Layout.ReadLock(t);
				_layer.ReadLock(t);
				int[] temp = _layer.GetDriveTimeIndices(routingIndices, centralPoint, minutes, speedProfile, direction, testInvisibleObjects ? null : this);
				int[] result = new int[temp.Length];
				for (int i = 0; i < result.Length; ++i)
				{
					result[i] = _layer.UnsortedIndexToKey_Impl(temp[i]);
				}
				// never ever need to sort a list returned by the backend, as they can be anything and any backend is free to reorder them!
				Array.Sort(result);
				return result;
			}
			catch
			{
				_map.Owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_map.Owner.CommitTransaction();
			}
		}

		/// <summary>
		/// Recursively deletes all files used by this element (both hidden and this are assumed to be routines used in MapLayout.cs).
		/// Warning: This does NOT delete the global compilation cache. The global compilation cache must be cleared,
		/// ONLY after the MapLayout is being removed from memory (e.g. is has been replaced with a new version).
		/// Consequently, this can cause the error that certain palettes are never deleted, since the Layout has to be
		/// removed once more for the palette to be flagged for deletion.
		/// </summary>
		internal override void DeleteData()
		{
			// Unlike Dispose, every renderer is destroyed here, whatever its write-back offset.
			foreach (IBackendRenderer renderer in _renderers)
			{
				renderer.Destroy();
				((IDisposable)renderer).Dispose();
			}
			foreach (IBackendRenderer removedRenderer in _removedRenderers)
			{
				removedRenderer.Destroy();
				((IDisposable)removedRenderer).Dispose();
			}
			if (_labelRenderer != null)
			{
				_labelRenderer.Destroy();
				((IDisposable)_labelRenderer).Dispose();
			}
			// After a block is freed, its offset is set to -1 so that Dispose, which DeleteData
			// calls, does not free it a second time.
			if (_hiddenOffset >= 0)
			{
				((Project)_map.Owner.Project).DeallocateBlock(_hiddenOffset);
				_hiddenOffset = -1;
			}
			if (_anchorOffset >= 0)
			{
				((Project)_map.Owner.Project).DeallocateBlock(_anchorOffset);
				_anchorOffset = -1;
			}
			// Dispose returns at once if the layer is already disposed, so running it after the
			// explicit destroys is harmless.
			Dispose();
		}

		/// <summary>
		/// Disposes the specified backend resource under consideration of the backend runtime data.
		/// Specifically this means that
		///  * the allocated space on disk is returned to the system (meaning that it can be reused in the very same thread)
		///  * the opened files are closed
		///  * object references to complex items like schemes that are contained in the runtime data are released
		/// If the layout is transacted and the running transaction is rolled back (or the changes are discarded, which is the same)
		///  * the backend items in the database are reset to the status before the transaction was opened
		/// After a call to Dispose, all methods of this object are invalid and throw an exception.
		/// </summary>
		protected internal override void Dispose()
		{
			// This guard lets DeleteData and others call Dispose more than once.
			if (_disposed) return; // just for safety: may already be called under some conditions
			DeregisterEvents();
			Layout parentLayout = (Layout)_map.Layout;
			// 1883: Avoid referencing in block if the offset is deleted later
			UpdateReferences(0);
			Revert();
			foreach (IBackendRenderer renderer in _renderers)
			{
				// ATTENTION: do not skip destroy here, since destroy goes the original version below the LocalUserData
				if (renderer.WriteBackInternalOffset < 0)
				{
					renderer.Destroy();
				}
				((IDisposable)renderer).Dispose();
			}
			foreach (IBackendRenderer removedRenderer in _removedRenderers)
			{
				// 1370: Dissolving: The user has deleted the renderer, i.e. marked it as accessible again, then dissolved. --> destroy must be called!
				if (removedRenderer.WriteBackInternalOffset < 0)
				{
					removedRenderer.Destroy();
				}
				((IDisposable)removedRenderer).Dispose();
			}
			if (_labelRenderer != null)
			{
				if (_labelRenderer.WriteBackInternalOffset < 0)
				{
					_labelRenderer.Destroy();
				}
				((IDisposable)_labelRenderer).Dispose();
			}
			// The key must match the one used by the Changed accessors and FireChanged, or the
			// per-user event data is left behind.
			MultiUserManager.RemoveUserObject(((Project)parentLayout.Project).ID, parentLayout.Key + "\\" + _map.Key + "\\" + _key);
			_disposed = true;
			GC.SuppressFinalize(this); //remove the object from the finalizing queue since we already cleaned up resources
		}

		/// <summary>
		/// Dissolves the managed code bound to the object and its associated space.
		/// Afterwards all methods are invalid and throw an exception, therefore this should be
		/// used with maximum care. This method should disconnect any native code bound to
		/// the object. It is used when the object has been changed on a level, meaning that native code
		/// is not dispensable anymore. Typical examples are recompilation after map changes
		/// that ensure a propoer compilation without leftovers.
		/// Warning: This method is supposed to ONLY be used in the standard installation, since it
		/// cannot take advantage of backend transaction support.
		/// </summary>
		protected internal override void DisposeWithoutRevert()
		{
			if (_disposed) return; // just for safety: may already be called under some conditions
			DeregisterEvents();
			foreach (IBackendRenderer renderer in _renderers)
			{
				((IDisposable)renderer).Dispose();
			}
			foreach (IBackendRenderer removedRenderer in _removedRenderers)
			{
				((IDisposable)removedRenderer).Dispose();
			}
			if (_labelRenderer != null)
			{
				((IDisposable)_labelRenderer).Dispose();
			}
			Layout parentLayout = (Layout)_map.Layout;
			MultiUserManager.RemoveUserObject(((Project)parentLayout.Project).ID, parentLayout.Key + "\\" + _map.Key + "\\" + _key);
			_disposed = true;
			GC.SuppressFinalize(this); //remove the object from the finalizing queue since we already cleaned up resources
		}
		#endregion

		/// <summary>
		/// Gets the maximal draw offset of the active renderer.
		/// </summary>
		/// <param name="skinItem">Optional item for getting the map with its projection and transformation.</param>
		/// <returns>The maximal draw offset.</returns>
		// this method should not be in mapLayer at all, but it is better to let it be in the renderers, and that parent
		public RECTANGLE DrawBuffer(IMapItem skinItem)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			Transaction t = _map.ManagedPage.Layout.StartAndGetTransaction(null);
			try
			{
				_map.ManagedPage.Layout.ReadLock(t);
				IBackendRenderer renderer = (IBackendRenderer)ActiveRenderer;
				if (skinItem == null)
				{
					skinItem = this;
				}
				IMap map = skinItem.Map;
				return renderer.GetMaxDrawOffset(skinItem, map.Transformation, map.Projection, map.CentralPoint);
			}
			catch
			{
				_map.Owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_map.Owner.CommitTransaction();
			}
		}


		/// <summary>
		/// Fires when the <see cref="MapLayer"/> changes.
		/// </summary>
		public event ChangeEventHandler Changed
		{
			add
			{
				if (_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				Layout l = (Layout)_map.Layout;
				UserEventData eventWrapper = (UserEventData)MultiUserManager.GetUserObject(((Project)l.Project).ID, l.Key + "\\" + _map.Key + "\\" + _key);
				if (eventWrapper == null)
				{
					eventWrapper = new UserEventData();
					MultiUserManager.SetUserObject(((Project)l.Project).ID, l.Key + "\\" + _map.Key + "\\" + _key, eventWrapper);
				}
				// Per-user event data is kept under the layout, map and layer keys, so handlers
				// are not kept on the layer object itself.
				if (eventWrapper.ChangedDelegate == null)
					eventWrapper.ChangedDelegate = value;
				else
					eventWrapper.ChangedDelegate += value;
			}
			remove
			{
				// Removing a handler after disposal does nothing, so unsubscribing during teardown
				// never throws.
				if (_disposed)
					return;
				Layout l = (Layout)_map.Layout;
				UserEventData eventWrapper = (UserEventData)MultiUserManager.GetUserObject(((Project)l.Project).ID, l.Key + "\\" + _map.Key + "\\" + _key);
				if (eventWrapper == null || eventWrapper.ChangedDelegate == null)
					return;
				eventWrapper.ChangedDelegate -= value;
			}
		}

		/// <summary>
		/// internal method for firing on a special map layer changed event
		/// </summary>
		/// <param name="changes">The kind of changes.</param>
		/// <param name="data">Additional data passed to the handlers.</param>
		internal void FireChanged(MapLayerChangeTypes changes, params object[] data)
		{
			Layout l = (Layout)_map.Layout;
			UserEventData eventWrapper = (UserEventData)MultiUserManager.GetUserObject(((Project)l.Project).ID, l.Key + "\\" + _map.Key + "\\" + _key);
			// Every user's handlers fire. The flag tells each handler whether the change came from
			// the current user.
			foreach (UserEventData wrapper in ((Dictionary<string, object>)MultiUserManager.GetObjectForAllUsers(((Project)l.Project).ID, l.Key + "\\" + _map.Key + "\\" + _key)).Values)
			{
				if (wrapper.ChangedDelegate == null)
					continue;
				wrapper.ChangedDelegate(this, (int)changes, (wrapper == eventWrapper), data);
			}
		}

		internal unsafe override int GetStorageSize(Dictionary<IBackendRenderer, object> exportHints)
		{
			// Fixed header bytes, followed by the pen, brush and shadow descriptions. This sum
			// must match what is written on export.
			int result = 68;
			result += sizeof(RGX_PenDescription) + sizeof(RGX_BrushDescription)
				+ sizeof(RGX_ShadowDescription);

			for (int i = 0; i < _renderers.Count; ++i)
			{
				object hint = null;
				IBackendRenderer renderer = _renderers[i];
				if (exportHints != null && exportHints.ContainsKey(renderer))
				{
					hint = exportHints[renderer];
				}
				// Each renderer entry adds 6 bytes on top of its own data size. A missing label
				// renderer still takes those 6 bytes.
				result += 6 + renderer.GetDataSize(hint);
			}

			if (_labelRenderer == null)
				result += 6;
			else
			{
				object hint = null;
				if (exportHints != null && exportHints.ContainsKey(_labelRenderer))
				{
					hint = exportHints[_labelRenderer];
				}
				result += 6 + _labelRenderer.GetDataSize(hint);
			}

			// 5008 Quickinfo Lines!
			QuickinfoLine[] lines = this.Quickinfo;
			result += 4;
			for (int j = 0; j < lines.Length; ++j)
			{
				// Each quickinfo line adds three 4-byte values plus its UTF-8 prefix and suffix;
				// null strings add nothing.
				result += 3 * 4;
				if (lines[j].Prefix != null)
				{
					result += Encoding.UTF8.GetByteCount(lines[j].Prefix);
				}
				if (lines[j].Suffix != null)
				{
					result += Encoding.UTF8.GetByteCount(lines[j].Suffix);
				}
			}

			return result;
		}

		internal override int PrepareExport(Stream stream, ObjectOrderDictionary exportedKeyTable, Dictionary<IBackendRenderer, object> rendererList, LayoutExportCoverage coverage, List<IProjectMember> exportedMembers, ref bool projectDependent)
		{
			// Without layers, the export depends on the project's layer data.
			if (coverage == LayoutExportCoverage.WithoutLayers)
			{
				projectDependent = true;
			}

			if (exportedKeyTable != null)
			{
				if (coverage == LayoutExportCoverage.Complete)
				{
					Layer baseLayer = _layer.BaseLayer;
					// The base layer is exported only once per export, which the key table tracks.
					if (!exportedKeyTable.ContainsKey(baseLayer.Key))
					{
						baseLayer.Internal_ExportTo(stream, exportedKeyTable, null, true, null, exportedMembers);
					}
				}
				else
				{
					if (!exportedKeyTable.ContainsKey(_layer.Key))
					{
						// The object order for this layer is the identity mapping over all
						// physical objects, deleted ones included.
						using (CachedList<ImportObjectDescription> objectList = new CachedList<ImportObjectDescription>(Backend.CacheManager, null))
						{
							for (int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i)
							{
								ImportObjectDescription desc = new ImportObjectDescription();
								desc.ObjectIndex = i;
								objectList.Add(desc);
							}
							exportedKeyTable[_layer.Key] = objectList;
						}
					}
				}
			}

			foreach (IBackendRenderer renderer in _renderers)
			{
				object hint = null;
				renderer.ExportResources(stream, exportedKeyTable, out hint, exportedMembers);
				// The hint from each renderer is stored for GetStorageSize and for ExportBlocks,
				// which look it up by renderer later.
				rendererList[renderer] = hint;
			}

			if (_labelRenderer != null)
			{
				object hint = null;
				_labelRenderer.ExportResources(stream, exportedKeyTable, out hint, exportedMembers);
				rendererList[_labelRenderer] = hint;
			}

			return GetStorageSize(rendererList);
		}

		internal unsafe void ExportBlocks(Stream stream, IList<ImportObjectDescription> objectOrder, Dictionary<IBackendRenderer, object> rendererList)
		{
			if (_hiddenOffset >= 0)
			{
				// 4255 use a bitarray (we need less memory)
				BitArray hidden = new BitArray(objectOrder.Count);
				for (int i = 0; i < objectOrder.Count; ++i)
				{
					ImportObjectDescription desc = objectOrder[i];
					hidden[i] = !IsObjectVisible_Impl(desc.ObjectIndex);
				}
				// One bit per object, rounded up to whole bytes with at least 8 bytes. For
				// example, 20 objects give 3 bytes, which is raised to 8.
				byte[] data = new byte[System.Math.Max((objectOrder.Count + 7) / 8, 8)];
				hidden.CopyTo(data, 0);
				// now write out the data
				long length = data.Length + sizeof(RGX_BlockHeader);

				byte[] bytes = BitConverter.GetBytes(length);
				stream.Write(bytes, 0, 8);
				stream.Write(data, 0, data.Length);
			}

			// we cannot use GetBlock here, because this reads from the external data storage!
			if (_anchorOffset >= 0)
			{
				((Project)_map.Owner.Project).ExportBlock(stream, objectOrder, sizeof(ChartPointStruct), _anchorOffset, true, 255, _map.Owner.Key);
			}

			foreach (IBackendRenderer renderer in _renderers)
			{
				renderer.ExportBlocks(stream, objectOrder, rendererList[renderer]);
			}

			if (_labelRenderer != null)
			{
				_labelRenderer.ExportBlocks(stream, objectOrder, rendererList[_labelRenderer]);
			}
		}
	}
}
