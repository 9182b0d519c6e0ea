using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;
using Vector3D = SymeLor.GeoMarketing.Shared.GeometryTools.Vector3D;

namespace SymeLor.GeoMarketing.Backend {
	public partial class Layer : ProjectMember, ILayer {
		/// <summary>
		/// Each centroid of this layer that lies inside a bounding polygon becomes a site of that
		/// polygon, and each site yields one output object. A bounding object with no site is
		/// copied unchanged. A null proj falls back to the bounding layer's default projection. The
		/// new layer is saved and returned, or deleted if any step fails after it is created.
		/// </summary>
		public ILayer CreateVoronoiLayer(ILayer boundingILayer, string newLayerName, IProjection proj, bool extendedVoronoi) {
			if(_disposed)
				throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

			// The check runs before the transaction starts, so a rejected call has nothing to roll
			// back.
			if(boundingILayer.Type != LayerType.Polygons)
				throw new ArgumentException("Err_BoundingLayerMustBePolygon");

			// The same transaction t is passed to the read lock, to the new layer's write lock and
			// to every SetValue and ClearAt call below.
			Transaction t = _project.StartAndGetTransaction("TA_CreateVoronoiLayer");

			try {
				ReadLock(t);

				if(!_extendedDataCached)
					LoadExtendedData();

				Layer boundingLayer = (Layer)boundingILayer;

				if(proj == null)
					proj = boundingLayer.DefaultProjection;

				using(TempCacheStream tempStream = new TempCacheStream(Backend.CacheManager)) {
					List<ImportObjectDescription> objDesc = new List<ImportObjectDescription>();
					// Holds the vertex insertions produced by clipping earlier cells, keyed by
					// bounding box, so later polygons and the correction pass can add the same
					// vertices.
					GenericGeoIndex<VoronoiClipper.GeoPointInsertion> index = new GenericGeoIndex<VoronoiClipper.GeoPointInsertion>();
					// Advanced by VoronoiClipper.Convert for every batch of insertions; its final
					// value also enlarges the allocation hint for the new layer.
					int insertionNumber = 0;
					List<VoronoiClipper.GeoPointInsertion> insertionsAtRect = new List<VoronoiClipper.GeoPointInsertion>();

					// Both extents are updated by reference in every WriteGeoObject call of both
					// passes and are finally handed to SetBoundingBox.
					BoundingBox bb = BoundingBox.CreateEmptyBoundingBox();
					RectF boundingRectDest = new RectF(float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity);

					// StreamCloseBlocker keeps tempStream open when this writer is disposed, so
					// the reader created after this block can reread it; the outer using disposes
					// the stream.
					using(BinaryWriter tempWrite = new BinaryWriter(new StreamCloseBlocker(tempStream))) {
						// Centroids are stored by sorted logical index, so the site loop converts
						// back to the unsorted index before recording the source object.
						Point[] centroids = new Point[LogicalObjectCount_Impl];

						for(int logIndex = 0; logIndex < LogicalObjectCount_Impl; logIndex++) {
							int unsortedIndex = SortedIndexToUnsortedIndex_Impl(logIndex);
							centroids[logIndex] = GetGeoObjectCentroid_Unsorted_Impl(unsortedIndex);
						}

						int current = 0;
						// The total is the logical object count of both layers; steps fire once
						// per unsited bounding object, once per clipper and once per written cell.
						Progress progress = new Progress("Progress_CreateVoronoiLayer", 0, LogicalObjectCount_Impl + boundingLayer.LogicalObjectCount_Impl, 0);
						EventProgressParam eventProgress = _project.Backend.CreateProgress(progress);

						eventProgress.FireStart();

						try {
							// Physical slots are scanned, so i is the bounding layer's unsorted
							// index; it is kept in RgpOffset until the second pass reads it as
							// srcIndex.
							for(int i = 0; i < boundingLayer.PhysicalObjectCount_Impl; i++) {
								if(!boundingLayer.IsDeletedOrGrouped_Impl(i)) {
									BoundingBox objectBox = boundingLayer.GetGeoObjectBox_Unsorted_Impl(i);
									IGeoObject iObject = boundingLayer.GetGeoObject_Unsorted_Impl(i);
									Point[][] objectCoords = iObject.GetCoords();

									List<Vector3D> points = new List<Vector3D>();
									List<Point> sourcePoints = new List<Point>();
									List<int> sourceIndexes = new List<int>();
									// pointMap merges centroids with identical coordinates: the
									// key puts X in the upper 32 bits and adds Y, so X = 1 and Y =
									// 2 give 4294967298.
									Dictionary<long, int> pointMap = new Dictionary<long, int>();
									// Maps each site occurrence (its position in sourceIndexes) to
									// its distinct point, so two objects with the same centroid
									// share one cell but each gets its own output object.
									Dictionary<int, int> sourcePointToPointMap = new Dictionary<int, int>();

									insertionsAtRect.Clear();

									// Insertions from neighbours clipped earlier that overlap this
									// polygon's box are applied to its rings before the site test
									// and the clipping.
									index.GetOverlapping(objectBox, insertionsAtRect);
									insertionsAtRect.Sort();

									for(int poly = 0; poly < objectCoords.Length; poly++) {
										VoronoiClipper.ApplyInsertions(insertionsAtRect, ref objectCoords[poly]);
									}

									for(int point = 0; point < centroids.Length; point++) {
										// The box test is a cheap filter; the ring loop below then
										// applies the even-odd rule, so a centroid inside an outer
										// ring and also inside one of its holes toggles twice and
										// ends up outside.
										if(objectBox.Contains(centroids[point])) {
											bool inside = false;

											for(int poly = 0; poly < objectCoords.Length; poly++) {
												if(GeometryTools.PointInPolygon(centroids[point], objectCoords[poly]))
													inside = !inside;
											}

											if(inside) {
												Point geoPoint = centroids[point];
												long key = ((long)geoPoint.X << 32) + geoPoint.Y;

												if(pointMap.ContainsKey(key)) {
													sourcePointToPointMap.Add(sourceIndexes.Count, pointMap[key]);
												} else {
													pointMap.Add(key, sourcePoints.Count);
													sourcePointToPointMap.Add(sourceIndexes.Count, sourcePoints.Count);
													sourcePoints.Add(geoPoint);
													points.Add(geoPoint.ToPoint3D());
												}

												// Records the unsorted index of the source object in
												// this layer; it becomes the ObjectIndex of the
												// output cell.
												sourceIndexes.Add(SortedIndexToUnsortedIndex_Impl(point));
											}
										}
									}

									// ObjectIndex -1 marks an unsited copy, so the second pass
									// gives it the bounding object's ID and clears the other
									// columns.
									if(points.Count == 0) {
										ImportObjectDescription iodesc = new ImportObjectDescription();

										iodesc.TemplateOffset = tempStream.Position;

										WriteGeoObject(objectCoords, iObject.Centroid, 0, tempWrite, ref bb, ref boundingRectDest, proj, false);

										iodesc.BoundingBox = objectBox;
										iodesc.HilbertCode = GeometryTools.CalcHilbertCode(objectBox.Center);
										iodesc.ObjectIndex = -1;
										iodesc.RgpOffset = i;
										objDesc.Add(iodesc);

										eventProgress.FireStep(++current);

										if(eventProgress.Cancelled)
											throw new TransactionCancelledException();
									} else {
										Vector3D[][] coords = To3D(objectCoords);
										// The clipper works on 3D vectors of the polygon's rings
										// and on the distinct sites only, never on the duplicates.
										VoronoiClipper clipper = new VoronoiClipper(coords, points);

										eventProgress.FireStep(++current);

										if(eventProgress.Cancelled)
											throw new TransactionCancelledException();

										if(extendedVoronoi) {
											clipper.InitializeData();

											// The extended path clips all sites at once and yields
											// one cell per distinct site, indexed through
											// sourcePointToPointMap, as the plain path below.
											List<Point[][]> objClipped = clipper.VoronoiClip2();

											for(int n = 0; n < sourceIndexes.Count; n++) {
												int sourcePointToPointMapIndex = sourcePointToPointMap[n];
												UnboundGeoObject o = new UnboundGeoObject(objClipped[sourcePointToPointMapIndex], sourcePoints[sourcePointToPointMapIndex]);

												// Each clipped cell is repaired as a polygon before
												// it is written.
												o.Repair(LayerType.Polygons);

												ImportObjectDescription iodesc = new ImportObjectDescription();

												// TemplateOffset is taken before the write, so it is
												// where ReadGeoObject later starts reading this
												// cell; WriteGeoObject returns the box used for the
												// description and the Hilbert code.
												iodesc.TemplateOffset = tempStream.Position;

												BoundingBox b = WriteGeoObject(o.GetCoords(), sourcePoints[sourcePointToPointMapIndex], current, tempWrite, ref bb, ref boundingRectDest, proj, false);

												iodesc.BoundingBox = b;
												iodesc.HilbertCode = GeometryTools.CalcHilbertCode(b.Center);
												iodesc.ObjectIndex = sourceIndexes[n];
												iodesc.RgpOffset = i;
												objDesc.Add(iodesc);

												eventProgress.FireStep(++current);

												if(eventProgress.Cancelled)
													throw new TransactionCancelledException();

												// After each cell the clipper's insertions are
												// numbered, added to the index and then cleared, so
												// every batch is indexed once only.
												foreach(VoronoiClipper.GeoPointInsertion gpi in VoronoiClipper.Convert(clipper.Insertions, ref insertionNumber))
													index.Add(gpi.BoundingBox, gpi);

												clipper.ClearInsertions();
											}
										} else {
											// The plain path clips one distinct site at a time and
											// converts the 3D result back to geo coordinates.
											for(int n = 0; n < sourceIndexes.Count; n++) {
												int sourcePointToPointMapIndex = sourcePointToPointMap[n];
												Vector3D[][] clippedObjectCoords = clipper.VoronoiClip(sourcePointToPointMapIndex);
												Point[][] gcoords = ToGeo(clippedObjectCoords);
												UnboundGeoObject o = new UnboundGeoObject(gcoords, sourcePoints[sourcePointToPointMapIndex]);

												o.Repair(LayerType.Polygons);

												ImportObjectDescription iodesc = new ImportObjectDescription();

												iodesc.TemplateOffset = tempStream.Position;

												BoundingBox b = WriteGeoObject(o.GetCoords(), sourcePoints[sourcePointToPointMapIndex], current, tempWrite, ref bb, ref boundingRectDest, proj, false);

												iodesc.BoundingBox = b;
												iodesc.HilbertCode = GeometryTools.CalcHilbertCode(b.Center);
												iodesc.ObjectIndex = sourceIndexes[n];
												iodesc.RgpOffset = i;
												objDesc.Add(iodesc);

												eventProgress.FireStep(++current);

												if(eventProgress.Cancelled)
													throw new TransactionCancelledException();

												foreach(VoronoiClipper.GeoPointInsertion gpi in VoronoiClipper.Convert(clipper.Insertions, ref insertionNumber))
													index.Add(gpi.BoundingBox, gpi);

												clipper.ClearInsertions();
											}
										}
									}
								}
							}

							// The sorted order of the descriptions is the order of objects in the
							// new layer, so lc below indexes both.
							objDesc.Sort();
						} finally {
							eventProgress.FireReset();
						}
					}

					// now retrieve the data and build a real region layer
					BinaryReader tempRead = new BinaryReader(new StreamCloseBlocker(tempStream));

					try {
						// The new layer is created in this layer's parent folder; the catch below
						// deletes it if anything fails before Save.
						Layer newLayer = (Layer)_project.CreateEmptyLayer(newLayerName, LayerType.Polygons, _parentFolder, false);

						try {
							newLayer.WriteLock(t);

							for(int i = 0; i < _columns.Count; i++) {
								Column c = _columns[i];
								// The ID column is widened by the bounding ID length plus 3 for
								// the " / " separator; a 10-character source ID and an 8-character
								// bounding ID give 21.
								Column newColumn = c.IsIDColumn ? (Column)newLayer.AddColumn(i, c.Name, c.Type, c.Length + boundingLayer.IDColumn.Length + 3, c.ColumnID) : (Column)newLayer.AddColumn(i, c.Name, c.Type, c.Length, c.ColumnID);

								newColumn.CloneSettingsFrom(c);
							}

							newLayer.ActivateFormulas();

							ILayerRenderer dRenderer = _project.CreateLayerRenderer(1, newLayer);

							newLayer.DefaultRenderer = dRenderer;

							ILayerRenderer labelRenderer = _project.CreateLayerRenderer(2, newLayer);

							newLayer.DefaultLabelRenderer = labelRenderer;
							newLayer.DefaultQuickinfo = DefaultQuickinfo;

							// The geo data hint adds 16 bytes per recorded insertion and 1024
							// bytes to the size of the temporary data.
							newLayer.AllocationHint(objDesc.Count, 0, tempStream.Position + 16 * insertionNumber + 1024, 0L);
							newLayer._useTiles = false;

							LayerStreamBundle bundle = newLayer.GetStreamBundle(false, false);

							((CacheBlockStream)bundle.GeoDataStream).SetReallocDelegate(newLayer.ReallocBlock);
							BinaryWriter geoWriter = new BinaryWriter(bundle.GeoDataStream);
							((CacheBlockStream)bundle.GeoPointerStream).SetReallocDelegate(newLayer.ReallocBlock);
							BinaryWriter geoPointerWriter = new BinaryWriter(bundle.GeoPointerStream);
							((CacheBlockStream)bundle.KeyIndexStream).SetReallocDelegate(newLayer.ReallocBlock);
							BinaryWriter keyIndexWriter = new BinaryWriter(bundle.KeyIndexStream);
							((CacheBlockStream)bundle.MapAnchorsStream).SetReallocDelegate(newLayer.ReallocBlock);
							BinaryWriter mapAnchorsWriter = new BinaryWriter(bundle.MapAnchorsStream);
							((CacheBlockStream)bundle.ObjectKeyStream).SetReallocDelegate(newLayer.ReallocBlock);
							BinaryWriter objectKeyStreamWriter = new BinaryWriter(bundle.ObjectKeyStream);
							((CacheBlockStream)bundle.SortIndexStream).SetReallocDelegate(newLayer.ReallocBlock);
							BinaryWriter sortIndexWriter = new BinaryWriter(bundle.SortIndexStream);
							((CacheBlockStream)bundle.SortOrderStream).SetReallocDelegate(newLayer.ReallocBlock);
							BinaryWriter sortOrderWriter = new BinaryWriter(bundle.SortOrderStream);
							// The aggregation state is used by AggregateObject for owner columns
							// and is closed in the finally block below.
							object multiAggregationState = newLayer.StartMultiAggregation();

							// clear the owner column
							((Column)newLayer.OwnerColumn).Clear();

							Progress progress1 = new Progress("Progress_CorrectVoronoiLayer", 0, objDesc.Count, 0);
							EventProgressParam eventProgress1 = _project.Backend.CreateProgress(progress1);

							eventProgress1.FireStart();

							try {
								newLayer.DefaultProjection = proj;

								// mapEntries pairs each new object with the sorted indexes of its
								// bounding object and its source object; indices is sorted along
								// with it to give the sort order.
								int[] indices = new int[objDesc.Count];
								PairOf<int>[] mapEntries = new PairOf<int>[objDesc.Count];
								Column sourceIDColumn = (Column)boundingLayer.IDColumn;

								// Identity order is written first and the streams are rewound;
								// both are rewritten after sorting.
								for(int i = 0; i < objDesc.Count; i++) {
									sortOrderWriter.Write(i);
									sortIndexWriter.Write(i);
								}

								sortOrderWriter.BaseStream.Position = 0;
								sortIndexWriter.BaseStream.Position = 0;

								for(int lc = 0; lc < objDesc.Count; lc++) {
									eventProgress1.FireStep(lc);

									if(eventProgress1.Cancelled)
										throw new TransactionCancelledException();

									ImportObjectDescription iodesc = objDesc[lc];
									int srcIndex = (int)iodesc.RgpOffset;

									indices[lc] = lc;
									mapEntries[lc] = new PairOf<int>(boundingLayer.UnsortedIndexToSortedIndex_Impl(srcIndex), UnsortedIndexToSortedIndex_Impl((int)iodesc.ObjectIndex));
									tempStream.Position = iodesc.TemplateOffset;

									UnboundGeoObject gob = ReadGeoObject(tempRead);
									Point[][] gobCoords = gob.GetCoords();
									bool corrected = false;

									// This pass also applies insertions added by cells clipped
									// after this one, so every cell gets the vertices its later
									// neighbours introduced; the cell is rebuilt and repaired only
									// if something changed.
									for(int i = 0; i < gobCoords.Length; i++) {
										insertionsAtRect.Clear();

										index.GetOverlapping(new BoundingBox(gobCoords[i]), insertionsAtRect);
										insertionsAtRect.Sort();

										if(VoronoiClipper.ApplyInsertions(insertionsAtRect, ref gobCoords[i]))
											corrected = true;
									}

									if(corrected) {
										gob = new UnboundGeoObject(gobCoords, gob.Centroid);
										gob.Repair(LayerType.Polygons);
									}

									// RgpOffset has already been read into srcIndex; it is now
									// replaced by the cell's offset in the new geo stream, which
									// also goes to the pointer stream.
									iodesc.RgpOffset = geoWriter.BaseStream.Position;
									objDesc[lc] = iodesc;
									geoPointerWriter.Write(iodesc.RgpOffset);
									objectKeyStreamWriter.Write(lc);
									keyIndexWriter.Write(lc);
									mapAnchorsWriter.Write(0L);
									WriteGeoObject(gob.GetCoords(), gob.Centroid, lc, geoWriter, ref bb, ref boundingRectDest, proj, false);
									newLayer.ObjectCount = lc + 1;

									// Columns are matched by position, which holds because they
									// were added in the same order; formula columns are skipped.
									for(int i = 0; i < _columns.Count; i++) {
										if(!newLayer._columns[i].UseFormula) {
											if(iodesc.ObjectIndex >= 0) {
												if(newLayer._columns[i].IsIDColumn) {
													// The ID joins both formatted IDs, so bounding ID
													// "A" and source ID "17" give "A / 17".
													newLayer._columns[i].SetValue(lc, sourceIDColumn.GetFormattedValue(srcIndex) + " / " + _columns[i].GetFormattedValue((int)iodesc.ObjectIndex), t);
												} else {
													if(newLayer._columns[i].IsOwnerColumn || newLayer._columns[i].IsAlternativeOwnerColumn) {
														// Owner columns are aggregated rather than set: with
														// the source's formatted value for a cell, with an
														// empty string for an unsited copy.
														newLayer._columns[i].AggregateObject(newLayer.UnsortedIndexToSortedIndex_Impl(lc), _columns[i].GetFormattedValue((int)iodesc.ObjectIndex), multiAggregationState);
													} else {
														newLayer._columns[i].SetValue(lc, _columns[i][(int)iodesc.ObjectIndex], t);
													}
												}
											} else {
												if(newLayer._columns[i].IsIDColumn) {
													// all objects that not obtained IDs from underlying layer will get the same ID
													newLayer._columns[i].SetValue(lc, sourceIDColumn[srcIndex], t);
												} else {
													if(newLayer._columns[i].IsOwnerColumn || newLayer._columns[i].IsAlternativeOwnerColumn) {
														newLayer._columns[i].AggregateObject(newLayer.UnsortedIndexToSortedIndex_Impl(lc), "", multiAggregationState);
													} else {
														newLayer._columns[i].ClearAt(lc, false, t);
													}
												}
											}
										}
									}
								}

								// mapEntries are the sort keys and indices moves with them, so
								// afterwards indices[i] is the object at sort position i.
								Array.Sort(mapEntries, indices, new PairComparer<int>());

								for(int i = 0; i < objDesc.Count; i++) {
									sortOrderWriter.Write(indices[i]);
									// The sort index stream holds one 4-byte int per object; with
									// indices = [2, 0, 1] the sort order becomes 2, 0, 1 and the
									// entries at positions 2, 0, 1 become 0, 1, 2.
									sortIndexWriter.BaseStream.Position = 4 * indices[i];
									sortIndexWriter.Write(i);
								}

								newLayer.SetBoundingBox(bb, boundingRectDest);
								// The geo index is built from the final descriptions, whose
								// RgpOffset values now point into the new geo stream.
								newLayer.CreateGeoIndex(objDesc, geoWriter.BaseStream.Position, objDesc.Count);
							} finally {
								eventProgress1.FireReset();

								// Writers and aggregation are closed even when the step is
								// cancelled or throws.
								geoWriter.Close();
								geoPointerWriter.Close();
								keyIndexWriter.Close();
								mapAnchorsWriter.Close();
								objectKeyStreamWriter.Close();
								sortIndexWriter.Close();
								sortOrderWriter.Close();

								if(bundle.GeoIndexStream != null)
									bundle.GeoIndexStream.Close();

								if(bundle.SegmentDataStream != null)
									bundle.SegmentDataStream.Close();

								newLayer.FinishMultiAggregation(multiAggregationState);
							}

							// The new renderer takes the bounding layer's last used brush and pen,
							// or defaults when that layer has no renderer.
							ILayerRenderer template = boundingLayer.DefaultRenderer;
							BrushDescription brush = BrushDescription.CreateDefault();
							PenDescription pen = PenDescription.CreateDefault();

							if(template != null) {
								brush = (BrushDescription)template.GetParameter("LAST_BRUSH_USED");
								pen = (PenDescription)template.GetParameter("LAST_PEN_USED");
							}

							dRenderer.SetParameter("BRUSH", -3, brush);
							dRenderer.SetParameter("PEN", -3, pen);
							dRenderer.SetParameter("TRANSPARENT", true);

							ILayerRenderer labelTemplate = boundingLayer.DefaultLabelRenderer;

							labelRenderer.SetParameter("COLUMNS", newLayer.IDColumn.ColumnID);

							if(labelTemplate != null) {
								FontDescription[] fonts = (FontDescription[])labelTemplate.GetParameter("LAST_FONT_USED");

								labelRenderer.SetParameter("FONTS", -3, fonts);
							} else {
								FontDescription font = FontDescription.CreateDefault();

								labelRenderer.SetParameter("FONT", -3, font);
							}

							// The index and insertion list are dropped before uncaching clean
							// blocks and forcing a collection, so their memory can be reclaimed.
							insertionsAtRect = null;
							index = null;

							Backend.CacheManager.UncacheCleanBlocks(_project.ID);
							GC.Collect();

							if(boundingLayer.Segmented)
								newLayer.Segmented = true;
						} catch {
							_project.DeleteMember(newLayer.Key);

							throw;
						}

						newLayer.Save();

						return newLayer;
					} finally {
						// Disposing the reader leaves tempStream open because of the close
						// blocker; the using block disposes it.
						if(tempRead != null)
							tempRead.Dispose();
					}
				}
			} catch {
				// On failure the rollback runs here and the finally block then commits.
				RollbackTransaction();

				throw;
			} finally {
				CommitTransaction();
			}
		}

		/// <summary>
		/// The To3D and ToGeo overloads convert element by element and keep the ring structure, so
		/// ring i of the input is ring i of the output.
		/// </summary>
		static Vector3D[][] To3D(Point[][] geoCoords) {
			Vector3D[][] retval = new Vector3D[geoCoords.Length][];

			for(int i = 0; i < retval.Length; i++)
				retval[i] = To3D(geoCoords[i]);

			return retval;
		}

		static Vector3D[] To3D(Point[] geoCoords) {
			Vector3D[] retval = new Vector3D[geoCoords.Length];

			for(int i = 0; i < retval.Length; i++)
				retval[i] = geoCoords[i].ToPoint3D();

			return retval;
		}

		static Point[][] ToGeo(Vector3D[][] coords3d) {
			Point[][] retval = new Point[coords3d.Length][];

			for(int i = 0; i < retval.Length; i++)
				retval[i] = ToGeo(coords3d[i]);

			return retval;
		}

		static Point[] ToGeo(Vector3D[] coords3d) {
			Point[] retval = new Point[coords3d.Length];

			for(int i = 0; i < retval.Length; i++)
				retval[i] = coords3d[i].ToGeoPoint();

			return retval;
		}

		/// <summary>
		/// Collects resource keys used by layout elements or by the individual renderer of a
		/// point layer (its symbols); other layer types add nothing.
		/// </summary>
		internal void GetUsedResources(Dictionary<string, bool> usedResourceKeys) {
			if(_disposed)
				return;

			Transaction t = base.StartAndGetTransaction(null);

			try {
				ReadLock(t);

				if(!_extendedDataCached)
					LoadExtendedData();

				if(Type == LayerType.Layout) {
					foreach(LayoutElement e in _elements)
						e.GetUsedResources(usedResourceKeys);
				} else if(Type == LayerType.Point) {
					SymeLor.GeoMarketing.Backend.Renderers.IndividualRenderer renderer = (SymeLor.GeoMarketing.Backend.Renderers.IndividualRenderer)DefaultRenderer;

					// A point layer without a default renderer contributes nothing; returning here
					// still commits in the finally block.
					if(renderer == null)
						return;

					renderer.GetUsedResources(usedResourceKeys);
				}
			} catch {
				RollbackTransaction();

				throw;
			} finally {
				CommitTransaction();
			}
		}

		/// <summary>
		/// Copies the whole hierarchy as a top-level layer in the target project, with its own
		/// progress.
		/// </summary>
		public ILayer DuplicateToProject(IProject targetProject) {
			return Duplicate(targetProject, false, null);
		}

		/// <summary>
		/// Returns the copy of this layer if it was copied, otherwise the first copied layer. With
		/// insideHierarchy set it returns right after the first copy, skipping folder placement and
		/// change events.
		/// </summary>
		internal Layer Duplicate(IProject tp, bool insideHierarchy, Progress outerProgress) {
			if(_disposed)
				throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

			Transaction t = base.StartAndGetTransaction(null);

			try {
				ReadLock(t);

				if(!_extendedDataCached)
					LoadExtendedData();

				#region Prepare
				Project targetProject = (Project)tp;
				Layer returnValue = null;
				Layer localReturnValue = null;
				ObjectOrderDictionary objOrderDict = new ObjectOrderDictionary(Backend.CacheManager);

				Dictionary<string, bool> usedResourceKeys = new Dictionary<string, bool>();
				List<Layer> layers = new List<Layer>();

				foreach(Layer l in BaseLayer.AllLayersInHierarchy) {
					l.GetUsedResources(usedResourceKeys);
					layers.Add(l);
				}

				// One step per layer and one per resource key; the layout branch fires one extra
				// step.
				int loopCount = layers.Count;

				loopCount += usedResourceKeys.Count;

				Progress duplicateProgress;

				if(outerProgress == null)
					duplicateProgress = new Progress("Progress_ReorgLayer0", 0, loopCount, 1);
				else
					duplicateProgress = outerProgress.CreateChild("Progress_ReorgLayer0", 0, loopCount);

				duplicateProgress.SetFormatArgs(BaseLayer.Name);

				EventProgressParam resourceDuplicationProgress = _project.Backend.CreateProgress(duplicateProgress);
				#endregion

				resourceDuplicationProgress.FireStart();

				try {
					// duplicate resources
					#region Duplicate resources
					int count = 0;
					Dictionary<int, int> resourceReplacementMap = new Dictionary<int, int>();

					// Only keys that resolve to an EmbeddedResource are copied: exclusive ones
					// through AddExclusiveResource, the others through AddSharedResource. The map
					// takes the old integer key to the new key and is applied by FinishImport.
					foreach(string resStrKey in usedResourceKeys.Keys) {
						resourceDuplicationProgress.FireStep(count++);

						EmbeddedResource eres = _project.GetResource(resStrKey) as EmbeddedResource;
						if(eres != null) {
							IEmbeddedResource nres;
							if(eres.Exclusive) 
								nres = targetProject.AddExclusiveResource(eres.Data);
							else {
								// only add mapping if the target project is the same project (like during a simulation or sampling layer duplication)
								if(ReferenceEquals(targetProject, _project))
									resourceReplacementMap[Tools.GetIntKey(resStrKey)] = Tools.GetIntKey(resStrKey);

								nres = targetProject.AddSharedResource(eres.Data);
							}

							nres.Name = eres.Name;
							nres.Save();
							resourceReplacementMap[Tools.GetIntKey(resStrKey)] = Tools.GetIntKey(nres.Key);
						}
					}
					#endregion

					// A layout layer is copied as an object layer, given this layer's metadata and
					// placed in the target's root layer folder.
					if(Type == LayerType.Layout) {
						resourceDuplicationProgress.FireStep(count++);

						localReturnValue = DuplicateObjectLayer_Impl(targetProject, duplicateProgress, objOrderDict, true);
						localReturnValue.FinishImport(null, resourceReplacementMap, null, null);
						localReturnValue.ActivateFormulas();
						KeyValuePair<string, string>[] snap = _metadata.GetSnapshot();
						localReturnValue._metadata.RestoreState(snap);
						localReturnValue.Folder = targetProject.GetProjectFolderTree(ProjectResourceType.Layer).Folder;
						localReturnValue.Save();
					} else {
						Dictionary<Layer, Layer> copyMap = 
							new Dictionary<Layer, Layer>();
						Layer newChild = null;

						#region Copy layers
						// inside the same project only this layer is copied, not the whole hierarchy
						if(targetProject == _project && insideHierarchy) {
							layers.Clear();
							layers.Add(this);
						}

						// One B-tree of segment descriptions is shared by every geo layer copy and
						// disposed in the finally block.
						CachedBTree<SGO_SegmentDescription, long> indexSegmentStream = 
							new CachedBTree<SGO_SegmentDescription, long>(
							Backend.CacheManager, false);

						try {
							foreach(Layer l in layers) {
								resourceDuplicationProgress.FireStep(count++);

								Column mColumn = null;

								// Inside the same hierarchy this layer's member column is reused;
								// otherwise the column is looked up by ID in the copy of l's
								// member layer, which exists only if that layer was copied earlier
								// in the loop.
								if(targetProject == _project && insideHierarchy) {
									mColumn = MemberColumn as Column;
								}
								else if(l.MemberLayer != null && copyMap.ContainsKey(l.MemberLayer as Layer))
									mColumn = copyMap[l.MemberLayer as Layer].GetColumnByID(
										l.MemberColumn.ColumnID) as Column;

								newChild = l.DuplicateGeoLayer_Impl(targetProject,
									duplicateProgress, objOrderDict, 
									mColumn, indexSegmentStream,
									true, insideHierarchy);

								copyMap[l] = newChild;

								// A top-level copy is saved fully; a copy inside a hierarchy only
								// writes back its offsets.
								if(!insideHierarchy)
									newChild.DoSave();
								else
									newChild.WriteBackOffsets();

								newChild.FinishImport(null, resourceReplacementMap, null, null);
								newChild.ActivateFormulas();
								KeyValuePair<string, string>[] snap = l._metadata.GetSnapshot();
								newChild._metadata.RestoreState(snap);

								if(localReturnValue == null)
									localReturnValue = newChild;

								if(l == this)
									returnValue = newChild;

								if(insideHierarchy)
									return newChild;
							}
						}
						finally {
							if(indexSegmentStream != null)
								indexSegmentStream.Dispose();
						}

						// The first copied layer goes into the target's root layer folder and the
						// last copied layer is saved.
						localReturnValue.Folder = targetProject.GetProjectFolderTree(
							ProjectResourceType.Layer).Folder;

						if(!insideHierarchy)
							newChild.Save();
						#endregion
					}
				}
				finally {
					resourceDuplicationProgress.FireReset();
				}

				// Both notifications carry the key of the first copied layer.
				EventHub.FireEvent(null, targetProject, EventHub.EventType.MembersChanged,
					true, localReturnValue.Key);

				targetProject.FireChanged(ProjectChangeTypes.MemberAddedOrRemoved, false,
					localReturnValue.Key);

				if(returnValue == null)
					return localReturnValue;

				return returnValue;
			}
			catch {
				RollbackTransaction();

				throw;
			}
			finally {
				CommitTransaction();
			}
		}
	}
}
