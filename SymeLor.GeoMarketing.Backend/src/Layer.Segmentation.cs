/*
 * Rewrites a layer's geometry in one of two forms: plain coordinates, or object parts that are
 * lists of references into shared segment point data. It also builds concentric circle objects
 * around another layer's centroids. Each rewrite method walks every physical object in order,
 * writes one 8-byte offset per object into the pointer list (-1 for deleted or grouped objects),
 * and writes a header, one part header per part and the part's contents into a temporary cache
 * stream. When tiles are used, the tile descriptions are rewritten in step with the objects, so
 * each tile points at the new data of its first object. Undo data for each region is saved through
 * the transaction before that region is overwritten, and the temporary stream is sized, checked
 * and block-copied behind the geo data block header only after the loop.
 */
namespace SymeLor.GeoMarketing.Backend
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Text;
	using System.Drawing;
	using SymeLor.GeoMarketing.Shared;
	using SymeLor.GeoMarketing.Interfaces;
	using SymeLor.GeoMarketing.LowLevelBackend;
	using System.Reflection;

	public partial class Layer : ProjectMember, ILayer
	{
		/// <summary>
		/// Builds segment-referencing geo data from the current coordinates. The segmentator turns
		/// each part into a list of signed segment indices, and segmentData maps each segment index
		/// to where its points sit in the segment point stream, so a segment used by several parts
		/// is written once. Two temporary streams are filled: tempPoints with segment coordinates
		/// and tempData with object records. The point stream is stored in this layer only when
		/// _memberColumn is null.
		/// </summary>
		private unsafe void Segmentate(Segmentator segmentator, Transaction ta,
			CachedBTree<int, RGX_SegmentReference> segmentData)
		{
			// don't set the new segmented state yet
			// because we need the old state to access the original coordinates!

			// Save lists

			ta.SaveRawUndoData(this, (int)SaveDataDDXType.ListOffsets,
				_allocData.GeoPointerListOffset, sizeof(RGX_BlockHeader),
				(long)PhysicalObjectCount_Impl * 8);

			// These stay at -1 when tiles are not used; since i is never negative, the tile branch
			// inside the loop then never runs.
			int nextSequentialObjectMark = -1;
			int tileCount = -1;
			int currentTileIndex = -1;

			long tileStreamPosition = -1;
			if (UseTiles_Impl)
			{
				tileStreamPosition = sizeof(RGX_BlockHeader);

				// The tile block starts with an int tile count right after the block header,
				// followed by tileCount fixed-size tile descriptions.
				tileCount = _project.ReadInt(
					_allocData.GeoIndexOffset, tileStreamPosition, _key);

				tileStreamPosition += 4;

				ta.SaveRawUndoData(this, (int)SaveDataDDXType.TileDescriptions,
					_allocData.GeoIndexOffset,
					sizeof(RGX_BlockHeader) + 4,
					(long)tileCount * sizeof(RGX_TileDescription));

				// Starting the mark at 0 lets object 0 update the first tile description; each
				// later mark is read from the next description's FirstObjectIndex.
				nextSequentialObjectMark = 0;
				currentTileIndex = 0;
			}

			// start transaction, the save data functions will flush the ta.
			using (TempCacheStream tempCache = new TempCacheStream(Backend.CacheManager))
			{
				using (BinaryWriter tempPoints = new BinaryWriter(tempCache))
				{
					using (TempCacheStream tempCache2 = new TempCacheStream(Backend.CacheManager))
					{
						using (BinaryWriter tempData = new BinaryWriter(tempCache2))
						{
							// save geo data
							CacheBlockStream outGp = new CacheBlockStream(_project,
								_allocData.GeoPointerListOffset, _key, false);

							using (BinaryWriter outGpw = new BinaryWriter(outGp))
							{
								// Byte offset of the next new segment in tempPoints; it grows by 8
								// per point because each point is written as two 4-byte ints.
								long segmentOffset = 0;

								Progress progress = new Progress("Progress_Segmentation",
									0, PhysicalObjectCount_Impl, 0, true);
								EventProgressParam prog = _project.Backend.CreateProgress(progress);
								prog.FireStart();
								try
								{
									for (int i = 0; i < PhysicalObjectCount_Impl; i++)
									{
										prog.FireStep(i);

										// Cancellation throws, so the caller's transaction
										// handling can undo the raw data already saved.
										if (prog.Cancelled)
										{
											throw new TransactionCancelledException();
										}

										// Deleted or grouped objects keep their slot in the
										// pointer list with -1 and get no record in the geo data.
										if (IsDeletedOrGrouped_Impl(i))
										{
											outGpw.Write((long)(-1));
											continue;
										}

										IGeoObject obj = GetGeoObject_Unsorted_Impl(i);

										int[][] outInstructions = new int[obj.PartCount][];
										// build new geo object and bounding boxes

										BoundingBox mainbb = BoundingBox.CreateEmptyBoundingBox();
										BoundingBox[] bbs = new BoundingBox[obj.PartCount];
										// Total number of segment references over all parts,
										// needed before writing so the header's ObjectSize is
										// known.
										int partInstCounts = 0;

										for (int j = 0; j < outInstructions.Length; j++)
										{
											Point[] pts = obj.GetCoords(j);

											outInstructions[j] = segmentator.Segmentate(pts);

											partInstCounts += outInstructions[j].Length;

											bbs[j] = new BoundingBox(pts);
											mainbb.Merge(bbs[j]);
										}

										// The tile whose first object is i gets its Offset set to
										// where i's record is about to start in tempData. The next
										// tile's first object index then becomes the new mark, and
										// after the last tile the mark is -1.
										if (i == nextSequentialObjectMark)
										{
											RGX_TileDescription td = new RGX_TileDescription();
											_project.ReadTo(_allocData.GeoIndexOffset, tileStreamPosition,
												&td, sizeof(RGX_TileDescription), _key);
											td.Offset = tempData.BaseStream.Position;
											_project.WriteFrom(_allocData.GeoIndexOffset, tileStreamPosition,
												&td, sizeof(RGX_TileDescription), _key);
											tileStreamPosition += sizeof(RGX_TileDescription);


											currentTileIndex++;
											if (currentTileIndex < tileCount)
											{
												_project.ReadTo(_allocData.GeoIndexOffset, tileStreamPosition,
													&td, sizeof(RGX_TileDescription), _key);
												nextSequentialObjectMark = td.FirstObjectIndex;
											}
											else
												nextSequentialObjectMark = -1;
										}

										RGX_GeoObjectHeader header = new RGX_GeoObjectHeader();
										header.Centroid = obj.Centroid;
										header.BoundingBox = new RGX_BoundingBox(mainbb);
										header.ChildCount = outInstructions.Length;
										header.ObjectIndex = i;
										// Record size is the header, one part header per part and
										// one segment reference per instruction; for example, two
										// parts with 3 and 5 instructions give header + 2 part
										// headers + 8 references.
										header.ObjectSize = sizeof(RGX_GeoObjectHeader)
											+ outInstructions.Length * sizeof(RGX_ObjectPartHeader)
											+ partInstCounts * sizeof(RGX_SegmentReference);

										if (IsObjectAggregationLocked_Unsorted_Impl(i))
										{
											header.AggregationLocked = 1;
										}
										else
										{
											header.AggregationLocked = 0;
										}

										// The pointer written here is the record's offset within
										// the new geo data, taken before the header is written.
										outGpw.Write(tempData.BaseStream.Position);
										header.WriteTo(tempData);

										for (int j = 0; j < outInstructions.Length; j++)
										{
											RGX_ObjectPartHeader part = new RGX_ObjectPartHeader();
											part.BoundingBox = new RGX_BoundingBox(bbs[j]);
											part.ChildCount = outInstructions[j].Length;
											part.ObjectSize = sizeof(RGX_ObjectPartHeader)
												+ outInstructions[j].Length * sizeof(RGX_SegmentReference);

											part.WriteTo(tempData);

											for (int k = 0; k < outInstructions[j].Length; k++)
											{
												RGX_SegmentReference sr;


												// A negative instruction is the bitwise complement
												// of a segment index and marks the segment as used
												// backwards: -6 gives segment 5 with Forward 0,
												// while 4 gives segment 4 with Forward 1.
												int segIndex = outInstructions[j][k] < 0
													? (~outInstructions[j][k])
													: (outInstructions[j][k]);

												// The first use of a segment appends its points to
												// tempPoints and records the offset and point count
												// in segmentData. Later uses look the reference up
												// instead, so the points are stored once however
												// many parts use them.
												if (segmentData.ContainsKey(segIndex) == false)
												{
													Point[] pts = segmentator.GetSegment(segIndex);

													foreach (Point pt in pts)
													{
														tempPoints.Write(pt.X);
														tempPoints.Write(pt.Y);
													}

													sr = new RGX_SegmentReference();
													sr.Offset = segmentOffset;
													sr.Length = pts.Length;

													segmentData.Insert(segIndex, sr);

													segmentOffset += 8L * pts.Length;
												}
												else
												{
													bool found = false;
													sr = segmentData.Search(segIndex, out found);

												}

												// Forward is set per use, after the lookup, because
												// different parts may walk the same segment in
												// different directions.
												sr.Forward = (byte)(outInstructions[j][k] < 0 ? 0 : 1);

												sr.WriteTo(tempData);
											}
										}
									}
								}
								finally
								{
									prog.FireReset();
								}

								outGp.CloseWithoutSaving();
								tempData.Flush();

								// Size of the object records, used for the allocation hint, the
								// geo data undo image and the copy.
								long sdLength = tempData.BaseStream.Position;

								tempPoints.Flush();

								long tpSize = tempPoints.BaseStream.Position;

								// With a member column no segment point stream is kept for this
								// layer, so only the geo data size is hinted and -1 is passed for
								// the segment data.
								if (_memberColumn != null)
								{
									AllocationHint(-1, -1, sdLength + sizeof(RGX_BlockHeader), -1);
								}
								else
								{
									AllocationHint(-1, -1, sdLength + sizeof(RGX_BlockHeader),
										tpSize + sizeof(RGX_BlockHeader));
								}

								// The old geo data is saved for undo before TestAccess and
								// BlockCopy overwrite the region behind the block header.
								ta.SaveRawUndoData(this, (int)SaveDataDDXType.GeoData,
									_allocData.GeoDataOffset, sizeof(RGX_BlockHeader), sdLength);

								_project.TestAccess(_allocData.GeoDataOffset, sizeof(RGX_BlockHeader),
									tempCache2.Position, _key, true);

								tempCache2.BlockCopy(_project.ID, _allocData.GeoDataOffset
									+ sizeof(RGX_BlockHeader));

								// if no owner column, copy other data as well
								if (_memberColumn == null)
								{
									// commit allocated data
									ta.SaveObjectMemento(this);

									// Each point takes 8 bytes in tempPoints, so the point count
									// is the stream length divided by 8.
									_segmentPointCount = (int)(tempPoints.BaseStream.Position / 8);

									ta.SaveRawUndoData(this, (int)SaveDataDDXType.SegmentData,
										_allocData.SegmentDataOffset, sizeof(RGX_BlockHeader),
										tpSize);

									_project.TestAccess(_allocData.SegmentDataOffset, sizeof(RGX_BlockHeader),
										tempCache.Position, _key, true);
									tempCache.BlockCopy(_project.ID, _allocData.SegmentDataOffset +
										sizeof(RGX_BlockHeader));
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Fill in all _SegmentReference objects and save their rawdata
		/// </summary>
		/// <param name="ta"></param>
		private unsafe void SegmentateOwner(Transaction ta)
		{
			// don't set the new segmented state yet
			// because we need the old state to access the original coordinates!

			// Save lists

			ta.SaveRawUndoData(this, (int)SaveDataDDXType.ListOffsets,
				_allocData.GeoPointerListOffset, sizeof(RGX_BlockHeader),
				(long)PhysicalObjectCount_Impl * 8);

			// Tile tracking works as in Segmentate: -1 disables it, and when tiles exist, object 0
			// starts the walk through the tile descriptions.
			int nextSequentialObjectMark = -1;
			int tileCount = -1;
			int currentTileIndex = -1;

			long tileStreamPosition = -1;
			if (UseTiles_Impl)
			{
				tileStreamPosition = sizeof(RGX_BlockHeader);

				tileCount = _project.ReadInt(
					_allocData.GeoIndexOffset, tileStreamPosition, _key);

				tileStreamPosition += 4;

				ta.SaveRawUndoData(this, (int)SaveDataDDXType.TileDescriptions,
					_allocData.GeoIndexOffset,
					sizeof(RGX_BlockHeader) + 4,
					(long)tileCount * sizeof(RGX_TileDescription));

				nextSequentialObjectMark = 0;
				currentTileIndex = 0;
			}

			// start transaction, the save data functions will flush the ta.
			using (TempCacheStream tempCache = new TempCacheStream(Backend.CacheManager))
			{
				using (BinaryWriter tempData = new BinaryWriter(tempCache))
				{
					// save geo data
					using (CacheBlockStream outGp = new CacheBlockStream(_project,
						_allocData.GeoPointerListOffset, _key, false))
					{
						using (BinaryWriter outGpw = new BinaryWriter(outGp))
						{

							Progress progress = new Progress("Progress_Segmentation",
								0, PhysicalObjectCount_Impl, 0, true);
							EventProgressParam prog = _project.Backend.CreateProgress(progress);
							prog.FireStart();
							try
							{
								for (int i = 0; i < PhysicalObjectCount_Impl; i++)
								{
									prog.FireStep(i);

									if (prog.Cancelled)
									{
										throw new TransactionCancelledException();
									}

									if (IsDeletedOrGrouped_Impl(i))
									{
										outGpw.Write((long)(-1));
										continue;
									}

									// build new geo object and bounding boxes

									AggregationHelper aggregator = new AggregationHelper();

									// The object's sorted key selects its member keys; each member
									// is looked up by ID in the member column's layer, and its
									// segmented parts are read from there.
									int sortIndex = UnsortedIndexToKey_Impl(i);

									// try open segment to be written to

									Layer targetLayer = _memberColumn.Layer;
									// Each member object's segment descriptions are combined into
									// the aggregator with XorWithObject, and GetResult afterwards
									// yields the parts as arrays of segment descriptions.
									foreach (int positionID in GetMemberKeys(sortIndex))
									{
										int positionIndex = targetLayer.GetUnsortedObjectIndex(positionID);
										SGO_SegmentDescription[][] descs = targetLayer.GetSegmentedObjectCoords(positionIndex);

										aggregator.XorWithObject(descs, false);
									}

									// once all objects are accumulated create an output segment mapping

									SGO_SegmentDescription[][] results = aggregator.GetResult();

									BoundingBox mainbb = BoundingBox.CreateEmptyBoundingBox();
									BoundingBox[] bbs = new BoundingBox[results.Length];
									int partInstCounts = 0;

									// No segment points are copied here: they are fetched from
									// BaseLayer only to grow each part's bounding box, and the
									// records below refer to the same offsets and lengths.
									for (int j = 0; j < results.Length; j++)
									{
										partInstCounts += results[j].Length;
										bbs[j] = BoundingBox.CreateEmptyBoundingBox();

										foreach (SGO_SegmentDescription desc in results[j])
										{
											Point[] pts = BaseLayer.GetGeoSegment(
												desc.Offset, desc.Length);

											foreach (Point pt in pts)
											{
												bbs[j].Extend(pt);
											}
										}

										mainbb.Merge(bbs[j]);
									}

									// store geo data positions

									if (i == nextSequentialObjectMark)
									{
										RGX_TileDescription td = new RGX_TileDescription();
										_project.ReadTo(_allocData.GeoIndexOffset, tileStreamPosition,
											&td, sizeof(RGX_TileDescription), _key);
										td.Offset = tempData.BaseStream.Position;
										_project.WriteFrom(_allocData.GeoIndexOffset, tileStreamPosition,
											&td, sizeof(RGX_TileDescription), _key);
										tileStreamPosition += sizeof(RGX_TileDescription);


										currentTileIndex++;
										if (currentTileIndex < tileCount)
										{
											_project.ReadTo(_allocData.GeoIndexOffset, tileStreamPosition,
												&td, sizeof(RGX_TileDescription), _key);
											nextSequentialObjectMark = td.FirstObjectIndex;
										}
										else
											nextSequentialObjectMark = -1;
									}

									RGX_GeoObjectHeader goh = new RGX_GeoObjectHeader();
									// The stored centroid is kept only while it lies inside the
									// new bounding box; otherwise the box center is used.
									goh.Centroid = GetGeoObjectCentroid_Unsorted_Impl(i);
									if (!mainbb.Contains(goh.Centroid))
									{
										goh.Centroid = mainbb.Center;
									}
									goh.BoundingBox = new RGX_BoundingBox(mainbb);
									goh.ChildCount = results.Length;
									goh.ObjectIndex = i;
									// Same size rule as in Segmentate, with one segment reference
									// per result segment description.
									goh.ObjectSize = sizeof(RGX_GeoObjectHeader)
										+ results.Length * sizeof(RGX_ObjectPartHeader)
										+ partInstCounts * sizeof(RGX_SegmentReference);

									if (IsObjectAggregationLocked_Unsorted_Impl(i))
									{
										goh.AggregationLocked = 1;
									}
									else
									{
										goh.AggregationLocked = 0;
									}

									outGpw.Write(tempData.BaseStream.Position);
									goh.WriteTo(tempData);

									// compile sub objects

									for (int j = 0; j < results.Length; j++)
									{
										RGX_ObjectPartHeader topg = new RGX_ObjectPartHeader();
										topg.BoundingBox = new RGX_BoundingBox(bbs[j]);
										topg.ChildCount = results[j].Length;
										topg.ObjectSize = sizeof(RGX_ObjectPartHeader)
											+ results[j].Length * sizeof(RGX_SegmentReference);

										topg.WriteTo(tempData);

										foreach (SGO_SegmentDescription desc in results[j])
										{
											// References are copied straight from the
											// descriptions, so their offsets point into segment
											// data that this method does not write.
											RGX_SegmentReference sr = new RGX_SegmentReference();
											sr.Length = desc.Length;
											sr.Forward = (byte)(desc.Forward ? 1 : 0);
											sr.Offset = desc.Offset;

											sr.WriteTo(tempData);
										}
									}
								}
							}
							finally
							{
								prog.FireReset();
							}

							outGp.CloseWithoutSaving();
							tempData.Flush();
						}
					}

					// Only geo data is produced here, so the allocation hint passes -1 for the
					// segment data size.
					long tdSize = tempData.BaseStream.Position;

					AllocationHint(-1, -1, tdSize + sizeof(RGX_BlockHeader), -1);

					ta.SaveRawUndoData(this, (int)SaveDataDDXType.GeoData,
						_allocData.GeoDataOffset, sizeof(RGX_BlockHeader), tdSize);

					_project.TestAccess(_allocData.GeoDataOffset, sizeof(RGX_BlockHeader),
						tempCache.Position, _key, true);

					tempCache.BlockCopy(_project.ID, _allocData.GeoDataOffset
						+ sizeof(RGX_BlockHeader));
				}
			}
		}

		/// <summary>
		/// Write unsegmented version of our shared multi object to the target layer
		/// </summary>
		/// <param name="ta"></param>
		private unsafe void Unsegmentate(Transaction ta)
		{
			// don't set the new segmented state yet
			// because we need the old state to access the original coordinates!

			// Save lists

			ta.SaveRawUndoData(this, (int)SaveDataDDXType.ListOffsets,
				_allocData.GeoPointerListOffset, sizeof(RGX_BlockHeader),
				(long)PhysicalObjectCount_Impl * 8);

			int nextSequentialObjectMark = -1;
			int tileCount = -1;
			int currentTileIndex = -1;

			long tileStreamPosition = -1;
			if (UseTiles_Impl)
			{
				tileStreamPosition = sizeof(RGX_BlockHeader);

				tileCount = _project.ReadInt(
					_allocData.GeoIndexOffset, tileStreamPosition, _key);

				tileStreamPosition += 4;

				ta.SaveRawUndoData(this, (int)SaveDataDDXType.TileDescriptions,
					_allocData.GeoIndexOffset,
					sizeof(RGX_BlockHeader) + 4,
					(long)tileCount * sizeof(RGX_TileDescription));

				nextSequentialObjectMark = 0;
				currentTileIndex = 0;
			}

			// start transaction, the save data functions will flush the ta.
			using (TempCacheStream tempCache = new TempCacheStream(Backend.CacheManager))
			{
				using (BinaryWriter tempData = new BinaryWriter(tempCache))
				{
					// save geo data
					using (CacheBlockStream outGp = new CacheBlockStream(_project,
						_allocData.GeoPointerListOffset, _key, false))
					{
						using (BinaryWriter outGpw = new BinaryWriter(outGp))
						{
							Progress progress = new Progress("Progress_Unsegmentation",
								0, PhysicalObjectCount_Impl, 0, true);
							EventProgressParam prog = _project.Backend.CreateProgress(progress);
							prog.FireStart();
							try
							{
								for (int i = 0; i < PhysicalObjectCount_Impl; i++)
								{
									prog.FireStep(i);

									if (prog.Cancelled)
									{
										throw new TransactionCancelledException();
									}

									if (IsDeletedOrGrouped_Impl(i))
									{
										outGpw.Write((long)(-1));
										continue;
									}

									IGeoObject obj = GetGeoObject_Unsorted_Impl(i);

									// Every part's points are written inline after its part
									// header, so this form needs no segment data.
									Point[][] geo = obj.GetCoords();

									// build new geo object and bounding boxes

									BoundingBox mainbb = BoundingBox.CreateEmptyBoundingBox();
									BoundingBox[] bbs = new BoundingBox[obj.PartCount];
									// Total point count over all parts; each point adds 8 bytes to
									// ObjectSize.
									int instCounts = 0;

									for (int j = 0; j < geo.Length; j++)
									{
										instCounts += geo[j].Length;

										bbs[j] = new BoundingBox(geo[j]);
										mainbb.Merge(bbs[j]);
									}

									if (i == nextSequentialObjectMark)
									{
										RGX_TileDescription td = new RGX_TileDescription();
										_project.ReadTo(_allocData.GeoIndexOffset, tileStreamPosition,
											&td, sizeof(RGX_TileDescription), _key);
										td.Offset = tempData.BaseStream.Position;
										_project.WriteFrom(_allocData.GeoIndexOffset, tileStreamPosition,
											&td, sizeof(RGX_TileDescription), _key);
										tileStreamPosition += sizeof(RGX_TileDescription);


										currentTileIndex++;
										if (currentTileIndex < tileCount)
										{
											_project.ReadTo(_allocData.GeoIndexOffset, tileStreamPosition,
												&td, sizeof(RGX_TileDescription), _key);
											nextSequentialObjectMark = td.FirstObjectIndex;
										}
										else
											nextSequentialObjectMark = -1;
									}

									RGX_GeoObjectHeader header = new RGX_GeoObjectHeader();
									header.Centroid = obj.Centroid;
									header.BoundingBox = new RGX_BoundingBox(mainbb);
									header.ChildCount = geo.Length;
									header.ObjectIndex = i;
									// For example, one part of 4 points gives header + 1 part
									// header + 32 bytes.
									header.ObjectSize = sizeof(RGX_GeoObjectHeader)
										+ geo.Length * sizeof(RGX_ObjectPartHeader)
										+ instCounts * 8;

									if (IsObjectAggregationLocked_Unsorted_Impl(i))
									{
										header.AggregationLocked = 1;
									}
									else
									{
										header.AggregationLocked = 0;
									}

									// Each pointer-list entry is the 8-byte offset of this record
									// within the new geo data.
									outGpw.Write((long)tempData.BaseStream.Position);
									header.WriteTo(tempData);

									for (int j = 0; j < geo.Length; j++)
									{
										RGX_ObjectPartHeader part = new RGX_ObjectPartHeader();
										part.BoundingBox = new RGX_BoundingBox(bbs[j]);
										part.ChildCount = geo[j].Length;
										part.ObjectSize = sizeof(RGX_ObjectPartHeader) + 8 * geo[j].Length;

										part.WriteTo(tempData);

										for (int k = 0; k < geo[j].Length; k++)
										{
											// X and Y are written as 4-byte ints, giving the 8
											// bytes per point assumed in ObjectSize.
											tempData.Write((int)geo[j][k].X);
											tempData.Write((int)geo[j][k].Y);
										}
									}

								}
							}
							finally
							{
								prog.FireReset();
							}

							outGp.CloseWithoutSaving();
							tempData.Flush();
						}
					}

					// Here tempCache.Position serves as the geo data length for the hint, the undo
					// image and the access test.
					AllocationHint(-1, -1, tempCache.Position
						+ sizeof(RGX_BlockHeader), -1);

					ta.SaveRawUndoData(this, (int)SaveDataDDXType.GeoData,
						_allocData.GeoDataOffset, sizeof(RGX_BlockHeader),
						tempCache.Position);

					_project.TestAccess(_allocData.GeoDataOffset, sizeof(RGX_BlockHeader),
						tempCache.Position, _key, true);

					tempCache.BlockCopy(_project.ID, _allocData.GeoDataOffset
						+ sizeof(RGX_BlockHeader));
				}
			}
		}

		/// <Summary>
		/// Creates circles around the centroids of all objects.
		/// </Summary>
		/// <param name="locationLayer">
		/// Locations to create circles around
		/// </param>
		/// <param name="onlySelected">
		/// True to only create circles for selected objects
		/// </param>
		/// <param name="radii">
		/// Sequence of radii to create. Will be sorted prior to creation.
		/// </param>
		/// <param name="unit">
		/// Unit for radii.
		/// </param>
		/// <param name="sourceColID">
		/// One column in the new layer will be used to store copies of this column's values,
		/// one value for each insert location.
		/// Used for extending the layers with existing attribute data.
		/// Set to default(int) to not save this data.
		/// </param>
		/// <param name="targetColID">
		/// One column in the new layer will be used to store index numbers.
		/// Set to default(int) to not save this data.
		/// </param>
		/// <param name="radiusColID">
		/// One column in the new layer will be used to store radii.
		/// Set to default(int) to not save this data.
		/// </param>
		public void CreateCircles(ILayer locationLayer, bool onlySelected, double[] radii,
			GeoLengthUnit unit, int sourceColID, int targetColID, int radiusColID)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
			}

			// Circles may only be inserted into a layer whose type is still Undefined.
			if (_layerType != LayerType.Undefined)
			{
				// error
				throw new InvalidOperationException("Err_WrongTargetLayerType");
			}

			// An empty radius list returns before any transaction is started.
			if (radii.Length == 0)
			{
				return;
			}

			Transaction ta = StartAndGetTransaction("TA_CreateCircles");
			try
			{
				// The write lock on this layer and the read lock on the location layer are both
				// taken under the same transaction.
				WriteLock(ta);

				if (Segmented)
				{
					// error
					throw new InvalidOperationException("Err_CantInsertIntoSegmentedLayer");
				}

				Layer layer = (Layer)locationLayer;
				layer.ReadLock(ta);

				UserLayerView selview = null;
				// With onlySelected, an empty selection ends the call early; without it, an empty
				// location layer does.
				if (onlySelected)
				{
					selview = (UserLayerView)layer.CurrentUserView;
					if (selview.SelectionCount == 0)
					{
						return;
					}
				}
				else if (layer.LogicalObjectCount_Impl == 0)
				{
					return;
				}

				// Cloning keeps the caller's array unchanged, since the sort below reorders radii.
				radii = (double[])radii.Clone();

				double[] coefficients = (double[])radii.Clone();
				for (int i = 0; i < coefficients.Length; i++)
				{
					coefficients[i] = UnitConverter.Convert(unit,
						GeoLengthUnit.Kilometer, coefficients[i]);
				}

				// Sorting the kilometre values also reorders radii in parallel, so radii[rad]
				// still holds the original value for coefficients[rad], and rings are built from
				// the smallest radius outwards.
				Array.Sort(coefficients, radii);

				Segmented = false;

				// Each circle is a 360-point polygon with one vertex per degree, and the sine and
				// cosine of each degree are computed once for all circles.
				int circleCount = 360;
				Point[] pol = new Point[circleCount];

				double[] sins = new double[pol.Length];
				double[] coss = new double[pol.Length];

				for (int j = 0; j < pol.Length; j++)
				{
					sins[j] = System.Math.Sin(j * System.Math.PI / 180);
					coss[j] = System.Math.Cos(j * System.Math.PI / 180);
				}

				Column sourceID = (Column)layer.GetColumnByID(sourceColID);
				Column targetID = (Column)IDColumn;
				// The ID column is widened so it can hold a source ID, a space and the largest
				// ring number; a source length of 10 with 12 radii needs 10 + 2 + 1 = 13
				// characters.
				if (targetID != null && sourceID != null
					&& targetID.Length < sourceID.Length + radii.Length.ToString().Length + 1)
				{
					targetID.Length = sourceID.Length + radii.Length.ToString().Length + 1;
				}

				// Collects every non-empty source ID among the processed objects, so the generated
				// IDs below can avoid them.
				Dictionary<string, bool> locIDs = new Dictionary<string, bool>();

				if (sourceID != null)
				{
					for (int i = 0; i < layer.PhysicalObjectCount_Impl; i++)
					{
						if (layer.IsDeletedOrGrouped_Impl(i) == false)
						{
							if (!onlySelected || selview.IsSelected_Unsorted(i))
							{
								string cs = sourceID.GetFormattedValue(i);
								if (!string.IsNullOrEmpty(cs))
								{
									locIDs[cs] = true;
								}
							}
						}
					}
				}

				int uniqueCount = 0;

				// Either column may be null, in which case its value is not written for the new
				// objects.
				Column targetCol = (Column)GetColumnByID(targetColID);
				Column radiusCol = (Column)GetColumnByID(radiusColID);

				Progress progress = new Progress("Progress_CreateCircles",
					0, onlySelected ? selview.SelectionCount : layer.LogicalObjectCount_Impl, 0, true);
				EventProgressParam prog = _project.Backend.CreateProgress(progress);
				prog.FireStart();
				try
				{
					int pc = 0;

					for (int i = 0; i < layer.PhysicalObjectCount_Impl; i++)
					{
						if (layer.IsDeletedOrGrouped_Impl(i) == false)
						{
							if (!onlySelected || selview.IsSelected_Unsorted(i))
							{
								prog.FireStep(pc++);

								if (prog.Cancelled)
								{
									throw new TransactionCancelledException();
								}

								Point center = layer.GetGeoObjectCentroid_Unsorted_Impl(i);

								// Coordinates are in units where 1.8e8 equals 180 degrees, so
								// multiplying by PI / 1.8e8 converts them to radians.
								double pointLatSin = System.Math.Sin(center.Y * System.Math.PI / 1.8e8);
								double pointLatCos = System.Math.Cos(center.Y * System.Math.PI / 1.8e8);

								Point[] prev = null;

								Point matchpoint = center;

								// The base ID is the location's source ID when there is one.
								// Otherwise it is a generated code, with the shared uniqueCount
								// advanced until the code is not in locIDs.
								string baseID = null;
								if (targetID != null)
								{
									if (sourceID != null)
									{
										baseID = sourceID.GetFormattedValue(i);
									}
									if (string.IsNullOrEmpty(baseID))
									{
										baseID = Tools.ColumnIndexToCode(uniqueCount++);
										while (locIDs.ContainsKey(baseID))
										{
											baseID = Tools.ColumnIndexToCode(uniqueCount++);
										}
									}
								}

								for (int rad = 0; rad < coefficients.Length; rad++)
								{
									// Dividing the kilometre radius by this constant gives the
									// angle f, in radians, used by the trigonometry below.
									double f = coefficients[rad] / 6378.13720703125;

									// A radius whose angle reaches PI / 2 is skipped. Since the
									// radii are sorted, every larger radius is skipped as well,
									// and prev stays at the last ring built.
									if (f >= System.Math.PI / 2)
									{
										continue;
									}

									double cosf = System.Math.Cos(f);
									double sinf = System.Math.Sin(f);

									for (int j = 0; j < pol.Length; j++)
									{
										// Vertex j is placed at angular distance f from the
										// center, with j as the direction in degrees; asin yields
										// the latitude, which is converted back to coordinate
										// units with 1.8e8 / PI.
										pol[j].Y = (int)System.Math.Round(
											System.Math.Asin(cosf * pointLatSin + sins[j] * sinf * pointLatCos)
												* 1.8e8 / System.Math.PI);

										// Within 100 units of either pole, the latitude cosine is
										// near zero, so the longitude is taken from the direction
										// angle alone, with opposite signs for north and south.
										if (System.Math.Abs(center.Y - 90000000) < 100)
										{
											pol[j].X = (int)System.Math.Round(center.X +
												System.Math.Atan2(coss[j], -sins[j]) * 1.8e8 / System.Math.PI);
										}
										else if (System.Math.Abs(center.Y + 90000000) < 100)
										{
											pol[j].X = (int)System.Math.Round(center.X +
												System.Math.Atan2(coss[j], sins[j]) * 1.8e8 / System.Math.PI);
										}
										else
										{
											pol[j].X = (int)System.Math.Round(center.X +
												System.Math.Atan2(coss[j] * sinf, pointLatCos * cosf
													- sins[j] * pointLatSin * sinf)
													* 1.8e8 / System.Math.PI);
										}
									}

									// Index 89 (a quarter of 360, minus one) is a fixed vertex.
									// For the first ring, matchpoint is the center; afterwards it
									// is vertex 89 of the previous ring. The point halfway between
									// matchpoint and this ring's vertex 89 lies between the two
									// boundaries and is passed as the object's second constructor
									// argument.
									Point orig = new Point((matchpoint.X + pol[pol.Length / 4 - 1].X) / 2, (matchpoint.Y + pol[pol.Length / 4 - 1].Y) / 2);

									// From the second ring built on, the previous ring is passed
									// as a second part, so each later object is given both its own
									// circle and the next smaller one.
									IGeoObject obj = prev == null
										? new UnboundGeoObject(new Point[][]{ pol }, orig)
										: new UnboundGeoObject(new Point[][]{ pol, prev }, orig);

									int nc = InsertGeoObject_Unsorted_Impl(obj, ta);
									if (targetID != null && baseID != null)
									{
										// The new object's ID is the base ID, a space and the
										// 1-based position of the radius in sorted order, for
										// example 2 for the second radius.
										targetID[nc] = baseID + " " + (rad + 1);
									}
									if (sourceID != null && targetCol != null)
									{
										targetCol[nc] = sourceID[i];
									}
									if (radiusCol != null)
									{
										radiusCol[nc] = radii[rad];
									}

									matchpoint = pol[pol.Length / 4 - 1];
									prev = pol;
									// A new array is allocated so the ring just used, now kept in
									// prev, is not overwritten by the next radius.
									pol = new Point[pol.Length];

								}
							}
						}
					}
				}
				finally
				{
					prog.FireReset();
				}
			}
			catch
			{
				// Any exception rolls back the transaction before it is rethrown to the caller.
				RollbackTransaction();
				throw;
			}
			finally
			{
				CommitTransaction();
			}
		}
	}
}
