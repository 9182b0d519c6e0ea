/*
 * Inserts geo objects into a layer's binary storage within a transaction, and also maps indexes to
 * object keys, walks owner and member layer chains, and removes columns.
 * InsertGeoObject_Unsorted_Impl picks a slot, hands the object to a point, segmented or
 * unsegmented writer that serializes it into the geodata block, then writes the slot's geo pointer
 * and map anchor and calls UpdateStructuresOnInsert to fill the key, key-index, sort-order and
 * sort-index tables. Each raw write here is preceded by SaveRawUndoData on the same range so the
 * transaction can restore it. The public members start a transaction, take a read or write lock,
 * call RollbackTransaction when an exception escapes, and call CommitTransaction in finally.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;

namespace SymeLor.GeoMarketing.Backend
{
	partial class Layer
	{
		#region Data Insert

		/// <summary>
		/// Stores obj in the unsorted slot unsortedIndex, or in FirstFreeUnsortedIndex_Impl when it
		/// is negative, and returns that slot. A non-negative internalOffset is the geodata
		/// position to write at. On return internalOffset points just past the stored object, so a
		/// caller can chain inserts back to back.
		/// </summary>
		internal unsafe int InsertGeoObject_Unsorted_Impl(
			IGeoObject obj,
			Transaction ta,
			ref long internalOffset,
			int unsortedIndex = -1)
		{
			// Unbound objects are repaired against this layer's Type before their size and
			// coordinates are read.
			if (obj is UnboundGeoObject)
				((UnboundGeoObject)obj).Repair(Type);

			// The memento is taken before any field of this layer changes below.
			ta.SaveObjectMemento(this);

			// With _useTiles false, UseTiles_Impl reports false from here on.
			_useTiles = false;
			ClearDistanceGraph(ta);

			// if no unsortedIndex is given, choose it automatically
			if (unsortedIndex < 0)
				unsortedIndex = FirstFreeUnsortedIndex_Impl;

			// save the current number of objects for the undo cookie
			int oldObjectCount = _logicalObjectCount;
			// Each branch below replaces this with the offset the object was actually written at.
			long startingOffset = internalOffset;
			// Passed as the geodata block end. Being non-negative, FindFreeGeodataOffset_Impl
			// keeps it instead of reading GeodataBlockEnd, never wraps its search, and appends at
			// the point where its walk stopped when no gap fits.
			long searchStart = long.MaxValue;

			BoundingBox childBox;
			RectF childBoxP;

			if (Type == LayerType.Points)
			{
				startingOffset = InsertPointObject(obj,
						unsortedIndex, ta, out childBox, out childBoxP, internalOffset, -1, ref searchStart);
			}
			else if (_segmented)
			{
				// An object already segmented against this layer's BaseLayer is stored as is, and
				// any other object is segmented first.
				if (!(obj is SegmentedGeoObject)
						|| ((SegmentedGeoObject)obj).SegmentLayer != this.BaseLayer)
				{
					object multiAggState = null;
					// Multi-aggregation is opened only when owner layers exist, and the finally
					// block closes it even if segmentation throws.
					if (HasAnyOwnerLayer())
						multiAggState = StartMultiAggregation();
					try
					{
						obj = SegmentateNewObject(obj, ta, multiAggState, new int[] { });
						internalOffset = -1; // can't use given offset for segmented objects
					}
					finally
					{
						if (multiAggState != null)
							FinishMultiAggregation(multiAggState);
					}
				}
				// The cast throws unless obj is an ISegmentedGeoObject, either as passed in or as
				// returned by SegmentateNewObject.
				startingOffset = InsertSegmentedObject((ISegmentedGeoObject)obj,
						unsortedIndex, ta, out childBox, out childBoxP, internalOffset, -1, ref searchStart);
			}
			else
			{
				startingOffset = InsertUnsegmentedObject(obj,
						unsortedIndex, ta, out childBox, out childBoxP, internalOffset, -1, ref searchStart);
			}

			// merge boundingbox of inserted object to map
			BoundingBox mergedBB = BoundingBox;
			// The merged box is assigned back to _boundingBox explicitly.
			mergedBB.Merge(childBox);
			_boundingBox = mergedBB;
			_projectedBoundingBox = _projectedBoundingBox.CombineL(childBoxP);

			// update global object references
			long toff = sizeof(RGX_BlockHeader) + 8L * unsortedIndex;
			ta.SaveRawUndoData(this, (int)UpdateCookie.W_GeoPointerList, _allocData.GeoPointerListOffset,
					toff, sizeof(long));
			// The stored pointer is relative to the end of the geodata block header; GetGeoDataEnd
			// adds that header size back when it reads the object.
			_project.WriteLong(_allocData.GeoPointerListOffset, toff,
					startingOffset - sizeof(RGX_BlockHeader), _key);

			// empty map anchor array
			ta.SaveRawUndoData(this, (int)UpdateCookie.W_MapAnchors, _allocData.MapAnchorsOffset,
					toff, sizeof(long));
			_project.WriteLong(_allocData.MapAnchorsOffset, toff, 0, _key);

			// update object references
			int key = UpdateStructuresOnInsert(unsortedIndex, oldObjectCount, ta);

			// rebuild aggregation cells for aggregation layers of point layers; this must be done after insert completed
			if (IsPointLayerWithCells_Impl)
				RebuildAggregationCells_Impl(ta);

			// The range carries the slot, the sorted position and the new key.
			EventHub.FireEvent(ta, this, EventHub.EventType.ObjectsChanged, true,
					new EventHub.ObjectRange(unsortedIndex, oldObjectCount, key));

			// Uses the size now recorded for the slot to advance the caller's offset.
			internalOffset = startingOffset + GetGeoObjectSize_Unsorted_Impl(unsortedIndex);

			return unsortedIndex;
		}

		/// <summary>
		/// Gives the new object at unsortedIndex a key, records it at sortedIndex and raises the
		/// object counts. Returns the new key.
		/// </summary>
		unsafe int UpdateStructuresOnInsert(int unsortedIndex, int sortedIndex, Transaction ta)
		{
			// generate a suitable new key; if there are no objects yet, it gets 0
			long oktoff = sizeof(RGX_BlockHeader) + 4 * _physicalObjectCount - 4;
			int newKey;
			if (_physicalObjectCount == 0)
				newKey = 0;
			else
			{
				// The new key is one above the key of the slot in the last key-index row, e.g.
				// last row slot 5 with key 41 gives 42.
				int lastObjIdx = _project.ReadInt(_allocData.ObjectKeyIndexOffset, oktoff, _key); // this time not sorted by key
				int lastObjKey = _project.ReadInt(_allocData.ObjectKeyOffset,
						sizeof(RGX_BlockHeader) + lastObjIdx * sizeof(int), _key); // read key by unsorted index
				newKey = lastObjKey + 1;
			}

			long ootoff = sizeof(RGX_BlockHeader) + 4 * unsortedIndex;

			// update objectKeyIndexOffset
			if (unsortedIndex == PhysicalObjectCount_Impl)
			{
				// object inserted at the back, just increase the count and store index
				ta.SaveRawUndoData(this, (int)UpdateCookie.W_ObjectKeyIndex, _allocData.ObjectKeyIndexOffset, oktoff + 4, sizeof(int));
				_project.WriteInt(_allocData.ObjectKeyIndexOffset, oktoff + 4, unsortedIndex, _key);
			}
			else // this is a deleted object
			{
				// find old key of the object to be replaced
				int oldKey = _project.ReadInt(_allocData.ObjectKeyOffset, ootoff, _key);
				// For a reused slot the row of its old key is removed by moving every later row up
				// by 4 bytes, e.g. with 5 rows and the old row at 2, rows 3 and 4 move to 2 and 3.
				// The slot is then written into the now free last row.
				int oldKeyIndex = KeyIndexRow(oldKey);

				// remove old key-index
				ta.SaveRawUndoData(this, (int)UpdateCookie.W_ObjectKeyIndex, _allocData.ObjectKeyIndexOffset, sizeof(RGX_BlockHeader) + 4 * oldKeyIndex, sizeof(int) * (PhysicalObjectCount_Impl - oldKeyIndex));
				_project.CopyBlockTo(_allocData.ObjectKeyIndexOffset, sizeof(RGX_BlockHeader) + 4 * oldKeyIndex + 4,
						_project, _allocData.ObjectKeyIndexOffset, sizeof(RGX_BlockHeader) + 4 * oldKeyIndex,
						sizeof(int) * (PhysicalObjectCount_Impl - oldKeyIndex) - 4, false, _key, _key);

				// store new object at end of ObjectKeyIndexOffset
				_project.WriteInt(_allocData.ObjectKeyIndexOffset, oktoff, unsortedIndex, _key);
			}

			// insert new key
			ta.SaveRawUndoData(this, (int)UpdateCookie.W_ObjectKey, _allocData.ObjectKeyOffset, ootoff, 4);
			_project.WriteInt(_allocData.ObjectKeyOffset, ootoff, newKey, _key);

			// update sortOrder
			long sootoff = sizeof(RGX_BlockHeader) + 4 * sortedIndex;
			ta.SaveRawUndoData(this, (int)UpdateCookie.W_SortOrder, _allocData.SortOrderOffset, sootoff, 4);
			// Sort order maps a sorted position to a slot, and sort index below maps the slot back
			// to that position.
			_project.WriteInt(_allocData.SortOrderOffset, sootoff, unsortedIndex, _key);

			// update sortIndex
			long soitoff = sizeof(RGX_BlockHeader) + 4 * unsortedIndex;
			ta.SaveRawUndoData(this, (int)UpdateCookie.W_SortIndex, _allocData.SortIndexOffset, soitoff, 4);
			_project.WriteInt(_allocData.SortIndexOffset, soitoff, sortedIndex, _key);

			// fix object count
			if (unsortedIndex == _physicalObjectCount)
				_physicalObjectCount++;
			_logicalObjectCount++;
			// The hint never falls below the physical count.
			_objectCountHint = Math.Max(_objectCountHint, _physicalObjectCount);

			// update all columns as well
			foreach (Column col in _columns)
				col.HandleInsert(unsortedIndex, ta);

			return newKey;
		}

		/// <summary>
		/// Returns the absolute offset in the geodata block just past the stored object that lies
		/// furthest back, or the header size when every slot is deleted or grouped.
		/// </summary>
		unsafe long GetGeoDataEnd()
		{
			long geodataEnd = 0;
			CacheManager cm = Backend.CacheManager;
			int projID = _project.ID;

			for (int i = 0; i < PhysicalObjectCount_Impl; i++)
			{
				// skip deleted objects
				if (IsDeletedOrGrouped_Impl(i))
					continue;

				// The pointer is relative to the block header, as written by
				// InsertGeoObject_Unsorted_Impl.
				long tempGeodataStart = _project.ReadLong(_allocData.GeoPointerListOffset, sizeof(RGX_BlockHeader) + i * sizeof(long), _key);

				// An object starting before the end found so far is skipped without reading its
				// header, so with non-overlapping objects the result is the end of the object
				// stored last.
				if (tempGeodataStart < geodataEnd)
				{
					continue;
				}

				RGX_GeoObjectHeader geoHdr;
				_project.ReadTo(_allocData.GeoDataOffset, sizeof(RGX_BlockHeader) + tempGeodataStart,
						&geoHdr, sizeof(RGX_GeoObjectHeader), _key); // LoD: get-mem
				geodataEnd = tempGeodataStart + geoHdr.ObjectSize;
			}

			return geodataEnd + sizeof(RGX_BlockHeader);
		}

		/// <summary>
		/// First-fit search for objSize bytes in the geodata block. It walks block headers, joins
		/// runs of free blocks (ObjectIndex below 0) and returns a run's start on an exact fit, or
		/// when the run leaves room for a free header after the object. Otherwise it appends at
		/// blockEnd, asks AllocationHint for the space and moves blockEnd past the new object, so a
		/// later call with the same ref appends after it.
		/// </summary>
		unsafe long FindFreeGeodataOffset_Impl(ref int objSize, Transaction ta, long searchStartPosition, ref long blockEnd)
		{
			long offset = sizeof(RGX_BlockHeader);

			// Only a positive start position overrides the first offset after the block header.
			if (searchStartPosition > 0)
				offset = searchStartPosition;

			// Segmentation is misplaced if segmented in OL
			if (blockEnd < 0)
			{
				// A negative block end is replaced by the layer's GeodataBlockEnd.
				blockEnd = GeodataBlockEnd;
			}

			RGX_GeoObjectHeader blockHeader;
			blockHeader = new RGX_GeoObjectHeader();
			bool reachedEnd = false;
			int i;
			int chopSize;
			long chopOffset;
			// The walk is limited to LogicalObjectCount_Impl block headers, joined free runs
			// included.
			for (i = 0; i < LogicalObjectCount_Impl; i++)
			{
				// Reset offset to start
				if (offset >= blockEnd)
				{
					// Reaching the block end restarts the walk at the first block and stops
					// blockEnd being lowered afterwards.
					offset = sizeof(RGX_BlockHeader);
					reachedEnd = true;
				}

				_project.ReadTo(_allocData.GeoDataOffset, offset, &blockHeader, sizeof(RGX_GeoObjectHeader), _key); // LoD: get-mem

				// is it a keyless object, i.e., is the heap here available?
				if (blockHeader.ObjectIndex < 0)
				{
					// if yes, save position of found empty block
					chopOffset = offset;
					chopSize = 0;

					// find next nonempty block
					while (blockHeader.ObjectIndex < 0)
					{
						chopSize += blockHeader.ObjectSize;
						// A free run that reaches blockEnd stops there.
						if (chopOffset + chopSize >= blockEnd)
							break;

						offset += blockHeader.ObjectSize;	// next objects

						_project.ReadTo(_allocData.GeoDataOffset, offset, &blockHeader, sizeof(RGX_GeoObjectHeader), _key); // LoD: get-mem
					}
					// found the right one?
					if (chopSize == objSize)
						return chopOffset; //literally a perfect fit!

					// chop header fits
					if (chopSize >= objSize + sizeof(RGX_GeoObjectHeader))
					{
						blockHeader.ObjectSize = chopSize - objSize;
						blockHeader.ObjectIndex = -1;
						ta.SaveRawUndoData(this, (int)UpdateCookie.W_GeoData, _allocData.GeoDataOffset, chopOffset + objSize, sizeof(RGX_GeoObjectHeader));
						_project.WriteFrom(_allocData.GeoDataOffset, chopOffset + objSize, &blockHeader, sizeof(RGX_GeoObjectHeader), _key); // fix chop
						return chopOffset;
					}
				}

				// Steps over the current block; after a free run that did not fit, this is the
				// used block that ended it.
				offset += blockHeader.ObjectSize;
			}

			if (!reachedEnd)
			{
				// Without a wrap the walk's stop point becomes the append position.
				blockEnd = offset;
			}

			AllocationHint(0, 0, blockEnd + objSize, 0);
			long retValue = blockEnd;
			blockEnd += objSize;
			return retValue;
		}

		/// <summary>
		/// Writes a segmented object at internalOffset or at a free offset and returns that offset.
		/// The layout is the object header, then for each part a part header followed by one
		/// segment reference per segment. The points are read only to build the object and part
		/// bounding boxes and the projected box.
		/// </summary>
		unsafe long InsertSegmentedObject(ISegmentedGeoObject obj, int objectIndex, Transaction ta,
				out BoundingBox bbox, out RectF projectedBox, long internalOffset, long insertSearchPosition, ref long geodataBlockEnd)
		{
			int geoDataLength = sizeof(RGX_GeoObjectHeader) + obj.PartCount * sizeof(RGX_ObjectPartHeader);
			bbox = BoundingBox.CreateEmptyBoundingBox();
			BoundingBox[] partBox = new BoundingBox[obj.PartCount];
			// The projected box keeps these extreme starting values when DefaultProjection is
			// null.
			projectedBox = new RectF(float.MaxValue, float.MinValue, float.MinValue, float.MaxValue);

			IProjection projection = DefaultProjection;

			for (int i = 0; i < obj.PartCount; i++)
			{
				partBox[i] = BoundingBox.CreateEmptyBoundingBox();
				SGO_SegmentDescription[] coords = obj.GetSegmentedCoords(i);
				geoDataLength += sizeof(RGX_SegmentReference) * coords.Length;
				for (int j = 0; j < coords.Length; j++)
				{
					Point[] segment = obj.GetSegment( // LoD: be nice to VM
							coords[j].Offset, coords[j].Length);

					foreach (Point p in segment)
					{
						partBox[i].Extend(p);
						if (projection != null)
							projectedBox = projectedBox.AddL(projection.Project(p));
					}
				}
				bbox.Merge(partBox[i]);
			}

			// Holds the computed size for the header's ObjectSize, apart from the ref argument
			// passed to the allocator.
			int lobSaved = geoDataLength;
			// Find suitable place to store the data
			long offset;
			if (internalOffset >= 0)
			{
				offset = internalOffset;
				// A caller-given offset is used unchecked, and AllocationHint is told where the
				// object will end.
				AllocationHint(0, 0, internalOffset + geoDataLength, -1);
			}
			else
			{
				offset = FindFreeGeodataOffset_Impl(ref geoDataLength, ta, insertSearchPosition, ref geodataBlockEnd);
			}

			// The whole object's range is saved for undo before any of it is written.
			ta.SaveRawUndoData(this, (int)UpdateCookie.W_GeoData, _allocData.GeoDataOffset, offset, geoDataLength);

			long curOffset = offset;

			// write header
			RGX_GeoObjectHeader geoDataHeader = new RGX_GeoObjectHeader();
			geoDataHeader.BoundingBox = new RGX_BoundingBox(bbox);
			// A non-negative ObjectIndex marks the block as used, against the below-zero test for
			// free space in FindFreeGeodataOffset_Impl.
			geoDataHeader.ObjectIndex = objectIndex;
			geoDataHeader.Centroid = obj.Centroid;
			geoDataHeader.ChildCount = obj.PartCount;
			geoDataHeader.ObjectSize = lobSaved;
			geoDataHeader.AggregationLocked = 0;
			_project.WriteFrom(_allocData.GeoDataOffset, curOffset, &geoDataHeader, sizeof(RGX_GeoObjectHeader), _key);
			curOffset += sizeof(RGX_GeoObjectHeader);

			// write parts
			for (int i = 0; i < obj.PartCount; i++)
			{
				SGO_SegmentDescription[] coords = obj.GetSegmentedCoords(i);
				RGX_ObjectPartHeader objectPartHeader = new RGX_ObjectPartHeader();
				objectPartHeader.BoundingBox = new RGX_BoundingBox(partBox[i]);
				objectPartHeader.ObjectSize = sizeof(RGX_ObjectPartHeader) + sizeof(RGX_SegmentReference) * coords.Length;
				objectPartHeader.ChildCount = coords.Length;
				_project.WriteFrom(_allocData.GeoDataOffset, curOffset, &objectPartHeader, sizeof(RGX_ObjectPartHeader), _key);
				curOffset += sizeof(RGX_ObjectPartHeader);

				for (int j = 0; j < coords.Length; j++)
				{
					RGX_SegmentReference coord = new RGX_SegmentReference();
					coord.Offset = coords[j].Offset;
					coord.Length = coords[j].Length;
					// The direction is stored as a byte, 1 for forward and 0 otherwise.
					coord.Forward = (byte)(coords[j].Forward ? 1 : 0);
					_project.WriteFrom(_allocData.GeoDataOffset, curOffset, &coord, sizeof(RGX_SegmentReference), _key);
					curOffset += sizeof(RGX_SegmentReference);
				}
			}

			return offset;
		}

		/// <summary>
		/// Writes an unsegmented object and returns its start. The layout is the object header,
		/// then for each part a part header followed by that part's raw Point array. The part and
		/// object boxes are built in a first pass so the header can be written before the parts.
		/// </summary>
		unsafe long InsertUnsegmentedObject(IGeoObject obj, int objectIndex, Transaction ta, out BoundingBox bbox,
				out RectF projectedBox, long internalOffset, long insertSearchPosition, ref long geodataBlockEnd)
		{
			int geoDataLength = sizeof(RGX_GeoObjectHeader) + obj.PartCount * sizeof(RGX_ObjectPartHeader);
			bbox = BoundingBox.CreateEmptyBoundingBox();
			BoundingBox[] partBox = new BoundingBox[obj.PartCount];
			projectedBox = new RectF(float.MaxValue, float.MinValue, float.MinValue, float.MaxValue);

			IProjection projection = DefaultProjection;

			for (int i = 0; i < obj.PartCount; i++)
			{
				partBox[i] = BoundingBox.CreateEmptyBoundingBox();
				Point[] coords = obj.GetCoords(i);
				geoDataLength += sizeof(Point) * coords.Length;
				foreach (Point p in coords)
				{
					partBox[i].Extend(p);
					if (projection != null)
						projectedBox = projectedBox.AddL(projection.Project(p));
				}
				bbox.Merge(partBox[i]);
			}

			// Holds the computed size for the header's ObjectSize, apart from the ref argument
			// passed to the allocator.
			int lobSaved = geoDataLength;
			// Find suitable place to store the data
			long geodataStart;
			if (internalOffset >= 0)
			{
				geodataStart = internalOffset;
				AllocationHint(0, 0, internalOffset + geoDataLength, -1);
			}
			else
			{
				geodataStart = FindFreeGeodataOffset_Impl(ref geoDataLength, ta, insertSearchPosition, ref geodataBlockEnd);
			}
			ta.SaveRawUndoData(this, (int)UpdateCookie.W_GeoData, _allocData.GeoDataOffset, geodataStart, geoDataLength);

			long curOffset = geodataStart;

			// store the header
			RGX_GeoObjectHeader geoDataHeader = new RGX_GeoObjectHeader();
			geoDataHeader.BoundingBox = new RGX_BoundingBox(bbox);
			geoDataHeader.Centroid = obj.Centroid;
			geoDataHeader.ObjectIndex = objectIndex;
			geoDataHeader.ChildCount = obj.PartCount;
			geoDataHeader.ObjectSize = lobSaved;
			geoDataHeader.AggregationLocked = 0;
			_project.WriteFrom(_allocData.GeoDataOffset, curOffset, &geoDataHeader, sizeof(RGX_GeoObjectHeader), _key);
			curOffset += sizeof(RGX_GeoObjectHeader);

			// store the parts
			for (int i = 0; i < obj.PartCount; i++)
			{
				Point[] coords = obj.GetCoords(i);
				RGX_ObjectPartHeader objectPartHeader = new RGX_ObjectPartHeader();
				objectPartHeader.BoundingBox = new RGX_BoundingBox(partBox[i]);
				objectPartHeader.ObjectSize = sizeof(RGX_ObjectPartHeader) + sizeof(Point) * coords.Length;
				objectPartHeader.ChildCount = coords.Length;
				_project.WriteFrom(_allocData.GeoDataOffset, curOffset, &objectPartHeader, sizeof(RGX_ObjectPartHeader), _key);
				curOffset += sizeof(RGX_ObjectPartHeader);

				// Pinning the coordinate array lets its memory be passed as a pointer for a single
				// block write.
				fixed (Point* ptr = coords)
				{
					_project.WriteFrom(_allocData.GeoDataOffset, curOffset, ptr, sizeof(Point) * coords.Length, _key);
				}
				curOffset += sizeof(Point) * coords.Length;
			}

			return geodataStart;
		}

		/// <summary>
		/// Writes a point-layer object as a header followed by the points of all parts back to
		/// back, with no part headers. E.g. parts with 1 and 2 points give a size of the header
		/// plus 3 points and a ChildCount of 3.
		/// </summary>
		unsafe long InsertPointObject(IGeoObject obj, int objectIndex, Transaction ta, out BoundingBox bbox,
				out RectF projectedBox, long internalOffset, long insertSearchPosition, ref long geodataBlockEnd)
		{
			// note: this assumes that we are inserting one point per object only
			int vertexCount = 0;
			bbox = BoundingBox.CreateEmptyBoundingBox();
			projectedBox = new RectF(float.MaxValue, float.MinValue, float.MinValue, float.MaxValue);

			IProjection projection = DefaultProjection;

			// merge bounding boxes of all parts
			// count all vertices
			for (int i = 0; i < obj.PartCount; i++)
			{
				Point[] coords = obj.GetCoords(i);
				vertexCount += coords.Length;
				foreach (Point p in coords)
				{
					bbox.Add(p);
					if (projection != null)
						projectedBox = projectedBox.AddL(projection.Project(p));
				}
			}

			// point objects contain the box and the GeoObjectHeader too
			int objSize = sizeof(RGX_GeoObjectHeader) + vertexCount * sizeof(Point);

			// Find suitable place to store the data
			long geoDataStart;
			// A caller-given offset is used unchecked, and AllocationHint is told where the object
			// will end.
			if (internalOffset >= 0)
			{
				geoDataStart = internalOffset;
				AllocationHint(0, 0, internalOffset + objSize, -1);
			}
			else
			{
				geoDataStart = FindFreeGeodataOffset_Impl(ref objSize, ta, insertSearchPosition, ref geodataBlockEnd);
			}

			// The object's whole range is saved for undo before the header and points are written.
			ta.SaveRawUndoData(this, (int)UpdateCookie.W_GeoData, _allocData.GeoDataOffset, geoDataStart,
					objSize);
			long curOffset = geoDataStart;

			// store the header
			RGX_GeoObjectHeader geoDataHeader = new RGX_GeoObjectHeader();
			geoDataHeader.BoundingBox = new RGX_BoundingBox(bbox);
			geoDataHeader.Centroid = obj.Centroid;
			geoDataHeader.ObjectIndex = objectIndex;
			geoDataHeader.ChildCount = vertexCount;
			geoDataHeader.ObjectSize = objSize;
			geoDataHeader.AggregationLocked = 0;
			_project.WriteFrom(_allocData.GeoDataOffset, curOffset, &geoDataHeader, sizeof(RGX_GeoObjectHeader), _key);
			curOffset += sizeof(RGX_GeoObjectHeader);

			// store the coordinates
			for (int i = 0; i < obj.PartCount; i++)
			{
				Point[] coords = obj.GetCoords(i);
				fixed (Point* ptr = coords)
				{
					_project.WriteFrom(_allocData.GeoDataOffset, curOffset, ptr, sizeof(Point) * coords.Length, _key);
				}
				curOffset += sizeof(Point) * coords.Length;
			}

			return geoDataStart;
		}

		/// <summary>
		/// index is a sorted position, mapped to its slot and then to that slot's key. Returns -1
		/// when index is outside the logical count or the slot is deleted.
		/// </summary>
		public int GetObjectKey(int index)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			Transaction ta = this.StartAndGetTransaction();
			try
			{
				ReadLock(ta);
				if (index < 0 || index >= LogicalObjectCount_Impl) return -1;
				return UnsortedIndexToKey_Impl(SortedIndexToUnsortedIndex_Impl(index));
			}
			catch
			{
				this.RollbackTransaction();
				throw;
			}
			finally
			{
				CommitTransaction();
			}
		}

		public int[] GetAllObjectKeys()
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			Transaction ta = StartAndGetTransaction();
			try
			{
				ReadLock(ta);
				int[] allObjectKeys = new int[LogicalObjectCount_Impl];
				for (var i = 0; i < LogicalObjectCount_Impl; i++)
				{
					// Each call to GetObjectKey starts its own transaction and read lock inside
					// this one.
					allObjectKeys[i] = GetObjectKey(i);
				}
				return allObjectKeys;
			}
			catch
			{
				RollbackTransaction();
				throw;
			}
			finally
			{
				CommitTransaction();
			}
		}

		/// <summary>
		/// Returns -1 for a slot outside the physical count or one marked deleted; otherwise it
		/// reads the key stored for that slot.
		/// </summary>
		public unsafe int UnsortedIndexToKey_Impl(int unsortedIndex)
		{
			this.ReadLock();
			if (unsortedIndex < 0 || unsortedIndex >= PhysicalObjectCount_Impl || IsDeleted_Impl(unsortedIndex))
				return -1;
			return _project.ReadInt(_allocData.ObjectKeyOffset, sizeof(RGX_BlockHeader) + unsortedIndex * sizeof(int), _key);
		}

		/// <summary>
		/// Null when the layer is disposed or has no member column; otherwise it is the layer of
		/// the member column.
		/// </summary>
		public ILayer MemberLayer
		{
			get
			{
				if (_disposed)
					return null;
				if (_memberColumn == null)
					return null;
				return _memberColumn.Layer;
			}
		}

		/// <summary>
		/// With a null transaction the member column is set without saving a memento.
		/// </summary>
		internal void SetMemberColumn(Column memberColumn, Transaction ta)
		{
			if (ta != null)
			{
				// in-memory layer can be changed in live layout mode.
				// hence wie need to save the memento where also the src layers are saved.
				ta.SaveObjectMemento(this);
			}
			_memberColumn = memberColumn;
			if (_memberColumn != null)
				_memberColumn.SetOwnerLayer(this, ta);
		}

		public bool IsAncestorOf(ILayer descendant)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			// The cast throws InvalidCastException when descendant is not a Layer.
			return IsAncestorOf((Layer)descendant);
		}

		public bool IsAncestorOf(Layer descendant)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			Transaction ta = StartAndGetTransaction();
			try
			{
				ReadLock(ta);
				// search if the descendant layer is a member layer
				for (var refLayer = descendant.MemberLayer; refLayer != null; refLayer = refLayer.MemberLayer)
				{
					if (refLayer == this)
					{
						return true;
					}
				}
				return false;
			}
			catch
			{
				RollbackTransaction();
				throw;
			}
			finally
			{
				CommitTransaction();
			}
		}

		/// <summary>
		/// Follows member layers from ownerLayer down to this layer and returns the path starting
		/// at this layer. E.g. owner A, member B, member C as this layer yields C, B, A. If this
		/// layer is not reached the list is empty.
		/// </summary>
		public IList<ILayer> GetOwnerPath(ILayer ownerLayer)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			Transaction ta = StartAndGetTransaction();
			try
			{
				ReadLock(ta);
				List<ILayer> returnValue = new List<ILayer>();
				for (var refLayer = (Layer)ownerLayer; refLayer != null; refLayer = (Layer)refLayer.MemberLayer)
				{
					returnValue.Add(refLayer);
					if (refLayer == this)
					{
						returnValue.Reverse();
						return returnValue;
					}
				}
				returnValue.Clear();
				return returnValue;
			}
			catch
			{
				RollbackTransaction();
				throw;
			}
			finally
			{
				CommitTransaction();
			}
		}

		public void RemoveColumn(int columnID)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			// Removing a column takes a write lock under a named transaction.
			Transaction ta = StartAndGetTransaction("TA_RemoveColumn");
			try
			{
				WriteLock(ta);
				RemoveColumn_Impl(columnID, true, ta);
			}
			catch
			{
				RollbackTransaction();
				throw;
			}
			finally
			{
				CommitTransaction();
			}
		}

		/// <summary>
		/// Removes the column with columnID, or throws ArgumentException if this layer has none.
		/// Before removal it fires ColumnsChanged with false and afterwards with true. It also
		/// unlinks link targets, switches off formulas that reference the column and repeats the
		/// removal in owner layers and, when removeInMember is set, in the member layer.
		/// </summary>
		internal void RemoveColumn_Impl(int columnID, bool removeInMember, Transaction ta)
		{
			// Extended data is loaded first so that _columns holds the layer's columns.
			if (!_extendedDataCached)
				LoadExtendedData();
			ta.SaveObjectMemento(this);
			for (int i = 0; i < _columns.Count; i++)
			{
				Column thisCol = _columns[i];
				if (thisCol.ColumnID == columnID)
				{
					EventHub.FireEvent(ta, this, EventHub.EventType.ColumnsChanged, false, columnID);
					_columns.RemoveAt(i);
					foreach (Column target in thisCol.GetLinkTargets())
					{
						target.Unlink();
					}

					// The removed column is kept in _removedObjects rather than dropped.
					_removedObjects.Add(thisCol);

					for (int index = 0; index < _columns.Count; index++)
					{
						Column col;
						col = _columns[index];
						// A formula that references the removed column is turned off instead of
						// being left to evaluate.
						if (col.UseFormula && col.ReferencesColumn(columnID))
						{
							col.UseFormula = false;
						}
					}

					ta.UpdateCookie.RemoveColumn(thisCol);
					EventHub.FireEvent(ta, this, EventHub.EventType.ColumnsChanged, true, columnID);

					// Owner layers are called with removeInMember false so they do not pass the
					// removal back down to this layer.
					{
						foreach (Column col in _columns)
						{
							Layer ownerLayerRef = col.OwnerLayer as Layer;
							if (ownerLayerRef != null && ownerLayerRef.GetColumnByID(columnID) != null)
								ownerLayerRef.RemoveColumn_Impl(columnID, false, ta);
						}
					}
					Layer memberLayerRef = null;
					if (_memberColumn != null)
						memberLayerRef = _memberColumn.Layer;
					// The member layer is passed true, so the removal continues down the member
					// chain.
					if (removeInMember && memberLayerRef != null && memberLayerRef.GetColumnByID(columnID) != null)
						memberLayerRef.RemoveColumn_Impl(columnID, true, ta);
					return;
				}
			}
			throw new ArgumentException("Err_InvalidColumnID");
		}

		public void CacheHint(int firstRow, int rowCount)
		{
			// Currently does nothing for a managed layer.
		}

		/// <summary>
		/// True only when a geo index offset exists and tiling has not been switched off, which
		/// each insert does.
		/// </summary>
		public bool UseTiles_Impl
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				return _allocData.GeoIndexOffset >= 0 && _useTiles;
			}
		}
	}
	#endregion
}
