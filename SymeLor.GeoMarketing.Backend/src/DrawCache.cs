/*
 * Keeps rendered map tiles and label-overlap results in one compressed, append-only store held by
 * the cache manager, indexed by increasing cache numbers and repacked when the write position
 * passes the size limit. DrawCache owns that store and one MapCache per map; MapCache answers draw
 * requests by picking the best cached tile from a quadtree, drawing a hint icon where nothing
 * fits, and queueing the missing tiles for a background task that renders them, either in one pass
 * or, once layers are split into levels, by composing per-level tiles. Edits invalidate tiles and
 * overlaps by area and level, and write locks cancel background tasks holding the affected locks.
 * The DrawCache lock guards the store and quadtrees; the _calculatingViews lock guards running
 * views and the level splits.
 */
using System;
using System.Collections.Generic;
using System.Drawing; // for Size, Bitmap, and Rectangle
using System.Drawing.Imaging; // for BitmapData and PixelFormat
using System.IO; // for MemoryStream and BinaryWriter
using System.Threading; // for WaitCallback
using System.Xml; // for XmlElement and XmlText

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
	public partial class DrawCache
	{
		/// <summary>
		/// Backing store: every cached block lives in one temporary project of this manager,
		/// addressed by byte position.
		/// </summary>
		private CacheManager _cacheManager;
		/// <summary>
		/// Bytes of removed entries still lying between live blocks; they are reclaimed only when
		/// CompressCache repacks the store.
		/// </summary>
		private long _staleSize;
		/// <summary>
		/// Soft limit on the write position; passing it after a write triggers CompressCache, which
		/// evicts until live bytes are at or below three quarters of it.
		/// </summary>
		private long _cacheSize;
		private int _projectID;
		/// <summary>
		/// Next free byte offset in the store; writes only append here, so positions grow with
		/// cache index until a compaction repacks them in the same order.
		/// </summary>
		private long _writePosition;
		/// <summary>
		/// Starts at 1 and only increments, so an index is not handed out twice.
		/// </summary>
		private ulong _nextCacheIndex;
		/// <summary>
		/// Sorted by cache index, which CompressCache relies on to move blocks in ascending
		/// position order.
		/// </summary>
		private SortedDictionary<ulong, CacheItem> _cacheItems;
		private Dictionary<Map, MapCache> _mapCaches;
		/// <summary>
		/// Logical clock stamped into LastAccess on each write and read; RemoveLRU orders eviction
		/// by these stamps.
		/// </summary>
		private ulong _nextAccessTimestamp;
		/// <summary>
		/// Image drawn over tiles that have no usable cached view while they are being computed.
		/// </summary>
		private byte[] _paintingIcon = Tools.GetPaintingIcon();
		private DrawCacheStrategy _strategy = DrawCacheStrategy.Default;

		public DrawCache(long cacheSize)
		{
			_cacheManager = Backend.CacheManager;
			// The temporary project gives this cache its own address space in the cache manager;
			// the log name only labels it.
			_projectID = _cacheManager.CreateTempProject();
			_cacheManager.SetLogName(_projectID, "Draw cache");
			_cacheSize = cacheSize;
			_writePosition = 0;
			_nextCacheIndex = 1;
			_cacheItems = new SortedDictionary<ulong, CacheItem>();
			_mapCaches = new Dictionary<Map, MapCache>();
			_staleSize = 0;
			_nextAccessTimestamp = 0;
		}

		/// <summary>
		/// Upper bound in pixels for a drawing tile's edge; GetTiles picks a tile level whose edge
		/// lies in (250, 500].
		/// </summary>
		private const int MAX_TILE_SIZE = 500;
		/// <summary>
		/// Upper bound in layout units for an overlap tile's edge; overlap tiles are sized in
		/// (25000, 50000] independently of pixel resolution.
		/// </summary>
		private const int MAX_OVERLAP_TILE_SIZE = 50000;
		/// <summary>
		/// MergeStaleLevels merges the oldest split while more than this many splits exist.
		/// </summary>
		private const int MAX_ACTIVE_LEVEL_COUNT = 4;

		/// <summary>
		/// Identifies a square tile of edge 2^Level map units at grid position (X, Y); higher
		/// levels are larger tiles, and a tile at level L+1 covers the four level-L tiles whose
		/// indices, shifted right by one, equal its own.
		/// </summary>
		private struct TileId
			: IEquatable<TileId>
		{
			public TileId(int level, int x, int y)
			{
				Level = level;
				X = x;
				Y = y;
			}

			public int Level, X, Y;

			public bool Equals(TileId tileId)
			{
				return Level == tileId.Level && X == tileId.X && Y == tileId.Y;
			}

			/// <summary>
			/// Grid tiles never partly overlap, so two tiles overlap exactly when the larger
			/// contains the smaller: the smaller's indices, shifted right by the level difference,
			/// must equal the larger's. Example: level 2 (1, 0) against level 0 (5, 2) gives
			/// 5&gt;&gt;2 = 1 and 2&gt;&gt;2 = 0, so they overlap. Arithmetic shift floors negative
			/// indices too, as in -3&gt;&gt;1 = -2.
			/// </summary>
			public bool Overlaps(TileId tileId)
			{
				// Swaps roles so that this is the larger or equal tile before shifting.
				if (Level < tileId.Level)
					return tileId.Overlaps(this);
				int subTileX = tileId.X >> (Level - tileId.Level);
				int subTileY = tileId.Y >> (Level - tileId.Level);

				return subTileX == X && subTileY == Y;
			}
		}

		/// <summary>
		/// Entry point for drawing a map: finds or creates the map's MapCache under the cache lock
		/// and lets it draw at map level 0 outside the lock, so long rendering does not block other
		/// maps. A fresh overlap manager is made per call; MapCache disposes it on the direct path
		/// or passes it to the background task.
		/// </summary>
		public void Process(DrawManager drawManager, DrawManagerBuffer dmBuffer, Map map, KeyValuePair<IBackendRenderer, MapMixin>[] renderers,
			BoundingBox geoBox, int safeGeoDistance, bool directDraw, bool redrawInBackground)
		{
			var overlapManager = new OverlapFutureManager(map, drawManager.LDC);
			MapCache mc = null;
			ThreadSync.Enter(this);
			try
			{
				if (_mapCaches.ContainsKey(map))
					mc = _mapCaches[map];
				else
				{
					mc = new MapCache(this, map);
					_mapCaches[map] = mc;
				}
			}
			finally { ThreadSync.Exit(this); }
			mc.Process(drawManager, dmBuffer, 0, renderers, geoBox, safeGeoDistance, overlapManager, directDraw, redrawInBackground);
		}

		/// <summary>
		/// Copies the map caches under the lock and cancels outside it, because a join can wait on
		/// tasks that themselves take the DrawCache lock when storing tiles.
		/// </summary>
		public void CancelAll(ProjectMember member, bool join)
		{
			MapCache[] copy = null;
			ThreadSync.Enter(this);
			try
			{
				copy = new MapCache[_mapCaches.Count];
				_mapCaches.Values.CopyTo(copy, 0);
			}
			finally { ThreadSync.Exit(this); }
			foreach (MapCache mc in copy)
				mc.CancelAll(member, join);
		}

		/// <summary>
		/// Label changes first drop or mark the map's cached overlaps in the area, then the map
		/// cache invalidates its tiles. Maps without a MapCache have no tiles, so only the overlap
		/// part applies to them.
		/// </summary>
		public void Invalidate(MapItem mi, RectF layoutRect, bool changed, bool label)
		{
			Map map = (Map)mi.Map as Map;
			MapCache mc = null;
			ThreadSync.Enter(this);
			try
			{
				if (label)
				{
					// Items other than layers, and layers whose labels take part in overlap
					// control, can move other labels, so their overlaps are discarded; other
					// layers only mark the overlaps stale, so that just their own label data is
					// dropped on read.
					if (!(mi is MapLayer) || OverlapControl(mi))
						RemoveOverlaps(map, layoutRect);
					else
						MarkOverlapsStale(map, (MapLayer)mi, layoutRect);
				}
				if (!_mapCaches.ContainsKey(map))
					return;
				mc = _mapCaches[map];
			}
			finally { ThreadSync.Exit(this); }
			mc.Invalidate(mi, layoutRect, changed, label);
		}

		/// <summary>
		/// Same split between discarding and marking stale as the label case of Invalidate, but
		/// over the whole map.
		/// </summary>
		public void ItemMoved(MapItem mi, bool labelOnly)
		{
			Map map = (Map)mi.Map as Map;
			MapCache mc = null;
			ThreadSync.Enter(this);
			try
			{
				if (!(mi is MapLayer) || OverlapControl(mi))
					RemoveOverlaps(map);
				else
					MarkOverlapsStale(map, (MapLayer)mi);
				if (!_mapCaches.ContainsKey(map))
					return;
				mc = _mapCaches[map];
			}
			finally { ThreadSync.Exit(this); }
			mc.ItemMoved(mi, labelOnly);
		}

		/// <summary>
		/// Drops all overlaps of the map and then every level of its tiles.
		/// </summary>
		public void Invalidate(Map map)
		{
			MapCache mc = null;
			ThreadSync.Enter(this);
			try
			{
				RemoveOverlaps(map);
				if (!_mapCaches.ContainsKey(map))
					return;
				mc = _mapCaches[map];
			}
			finally { ThreadSync.Exit(this); }
			mc.Invalidate();
		}

		/// <summary>
		/// Keys are copied first because entries are removed while iterating; RemoveFromCache frees
		/// the store block as well.
		/// </summary>
		private void RemoveOverlaps(Map map)
		{
			OverlapId[] copy = new OverlapId[_cachedOverlaps.Count];
			_cachedOverlaps.Keys.CopyTo(copy, 0);
			foreach (var id in copy)
			{
				if (id.Map == map)
				{
					RemoveFromCache(_cachedOverlaps[id].CacheIndex);
					_cachedOverlaps.Remove(id);
				}
			}
		}

		/// <summary>
		/// Records the layer as stale on each overlap of the map, so GetCachedOverlap reports it
		/// and withholds its label renderer's data.
		/// </summary>
		private void MarkOverlapsStale(Map map, MapLayer ml)
		{
			OverlapId[] copy = new OverlapId[_cachedOverlaps.Count];
			_cachedOverlaps.Keys.CopyTo(copy, 0);
			foreach (var id in copy)
			{
				if (id.Map == map)
				{
					var description = _cachedOverlaps[id];
					description.AddStaleLayer(ml);
					_cachedOverlaps[id] = description;
				}
			}
		}

		/// <summary>
		/// Like the whole-map variant, limited to overlap tiles whose layout rectangle meets
		/// layoutRect.
		/// </summary>
		private void MarkOverlapsStale(Map map, MapLayer ml, RectF layoutRect)
		{
			OverlapId[] copy = new OverlapId[_cachedOverlaps.Count];
			_cachedOverlaps.Keys.CopyTo(copy, 0);
			var mapOrigin = new PointD(0, 0);
			var layoutOrigin = map.Transformation.ApplyForward(mapOrigin);
			double ldcScale = map.Transformation.XScaleFactor;
			foreach (var id in copy)
			{
				if (id.Map == map)
				{
					// Overlap tile edge in layout units is the map scale times 2^level: level 2
					// multiplies by 4, level -1 by 0.5, matching how GetOverlapTileId chose the
					// level.
					double curLDCScale = ldcScale;
					int level = id.OverlapTileID.Level;
					for (; level > 0; level--)
						curLDCScale *= 2;
					for (; level < 0; level++)
						curLDCScale *= .5;
					var tileRect = GetLayoutTile(layoutOrigin, curLDCScale, id.OverlapTileID.X, id.OverlapTileID.Y);
					if (tileRect.IntersectsL(layoutRect))
					{
						var description = _cachedOverlaps[id];
						description.AddStaleLayer(ml);
						_cachedOverlaps[id] = description;
					}
				}
			}
		}

		/// <summary>
		/// Discards overlaps of the map whose tile rectangle meets layoutRect, computing each
		/// rectangle as MarkOverlapsStale does.
		/// </summary>
		private void RemoveOverlaps(Map map, RectF layoutRect)
		{
			OverlapId[] copy = new OverlapId[_cachedOverlaps.Count];
			_cachedOverlaps.Keys.CopyTo(copy, 0);
			var mapOrigin = new PointD(0, 0);
			var layoutOrigin = map.Transformation.ApplyForward(mapOrigin);
			double ldcScale = map.Transformation.XScaleFactor;
			foreach (var id in copy)
			{
				if (id.Map == map)
				{
					double curLDCScale = ldcScale;
					int level = id.OverlapTileID.Level;
					for (; level > 0; level--)
						curLDCScale *= 2;
					for (; level < 0; level++)
						curLDCScale *= .5;
					var tileRect = GetLayoutTile(layoutOrigin, curLDCScale, id.OverlapTileID.X, id.OverlapTileID.Y);
					if (tileRect.IntersectsL(layoutRect))
					{
						RemoveFromCache(_cachedOverlaps[id].CacheIndex);
						_cachedOverlaps.Remove(id);
					}
				}
			}
		}

		/// <summary>
		/// Disposing the MapCache cancels and joins its tasks, so it runs outside the lock; the
		/// dictionary entry is removed only after disposal has finished.
		/// </summary>
		internal void Delete(Map map)
		{
			MapCache mc = null;
			ThreadSync.Enter(this);
			try
			{
				RemoveOverlaps(map);
				if (!_mapCaches.ContainsKey(map))
					return;
				mc = _mapCaches[map];
			}
			finally { ThreadSync.Exit(this); }
			mc.Dispose();
			ThreadSync.Enter(this);
			try
			{
				_mapCaches.Remove(map);
			}
			finally { ThreadSync.Exit(this); }
		}

		/// <summary>
		/// Stores a rendered tile: under the cache lock it first drops entries of the same map that
		/// the new tile deprecates, from the store and the map's quadtree, then compresses the
		/// pixels into the store and registers a CacheItem under a new index. The bitmap is locked
		/// as 32bpp premultiplied ARGB, the format ReadFromCache rebuilds. The overlap id gets
		/// level int.MinValue so the entry matches no overlap key.
		/// </summary>
		private unsafe ulong WriteToCache(Bitmap bmp, Map map, TileId tileId, CachedTile ct)
		{
			BitmapData bmpData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppPArgb);
			try
			{
				ThreadSync.Enter(this);
				try
				{
					// remove old versions of the same tile
					List<ulong> del = new List<ulong>();
					// Removals are collected first, since _cacheItems cannot change while it is
					// enumerated.
					foreach (var kvp in _cacheItems)
					{
						if (kvp.Value.Map == map && kvp.Value.CachedTile.DeprecatedBy(ct, kvp.Value.TileId, tileId))
						{
							del.Add(kvp.Key);
							InformMapOfRemove(map, kvp.Value.TileId, kvp.Value.CachedTile, kvp.Key);
						}
					}
					foreach (ulong cacheIndex in del)
						RemoveFromCache(cacheIndex);
					// write to cache
					int uncompressedLength = bmpData.Height * Math.Abs(bmpData.Stride);
					byte* buffer = (byte*)bmpData.Scan0.ToPointer();
					// Bytes stored are rows times |stride|. With a bottom-up bitmap Scan0 points
					// at the first row, the highest address; stepping back Height-1 strides
					// reaches the lowest address, so the rows form one contiguous block.
					if (bmpData.Stride < 0)
						buffer += bmpData.Stride * (bmpData.Height - 1);
					// The position must be read before the write advances _writePosition.
					long writePos = _writePosition;
					int length = WriteToCache(buffer, uncompressedLength);
					CacheItem ci = new CacheItem() { Position = writePos, Length = length, Map = map, LastAccess = _nextAccessTimestamp++, ImageSize = bmp.Size, Stride = bmpData.Stride, UncompressedLength = uncompressedLength, TileId = tileId, CachedTile = ct, OverlapId = new OverlapId() { OverlapTileID =  new TileId(int.MinValue, 0, 0) } };
					ulong myCacheIndex = _nextCacheIndex++;
					_cacheItems.Add(myCacheIndex, ci);
					// Compaction runs after the entry is registered, so the new block is moved
					// along with the others.
					if (_writePosition > _cacheSize)
						CompressCache();
					return myCacheIndex;
				}
				finally { ThreadSync.Exit(this); }
			}
			finally { bmp.UnlockBits(bmpData); }
		}

		/// <summary>
		/// Appends an already compressed block, as imported from XML, without recompressing; Length
		/// from the caller's CacheItem is the byte count, and the item gets a fresh position,
		/// timestamp and index.
		/// </summary>
		private unsafe ulong WriteToCache(byte[] compressedDataBlock, CacheItem ci)
		{
			ThreadSync.Enter(this);
			try
			{
				// write to cache
				long writePos = _writePosition;
				fixed (byte* b = compressedDataBlock)
				{
					_cacheManager.WriteFrom(_projectID, _writePosition, b, ci.Length);
					_writePosition += ci.Length;
				}
				ci.LastAccess = _nextAccessTimestamp++;
				ci.Position = writePos;
				ulong myCacheIndex = _nextCacheIndex++;
				_cacheItems.Add(myCacheIndex, ci);
				if (_writePosition > _cacheSize)
					CompressCache();
				return myCacheIndex;
			}
			finally { ThreadSync.Exit(this); }
		}

		/// <summary>
		/// Compresses length bytes into the store at the write position and advances it by the
		/// compressed size; both callers hold the cache lock.
		/// </summary>
		private unsafe int WriteToCache(byte* uncompressedBuffer, int length)
		{
			int compressedLength = _cacheManager.WriteFrom_Compressed(_projectID, _writePosition, uncompressedBuffer, length);
			_writePosition += compressedLength;
			return compressedLength;
		}

		/// <summary>
		/// Returns the stored compressed bytes for export, or null for an unknown index; the read
		/// counts as an access for eviction.
		/// </summary>
		private unsafe byte[] ReadRaw(ulong cacheIndex)
		{
			ThreadSync.Enter(this);
			try
			{
				if (!_cacheItems.ContainsKey(cacheIndex))
					return null;
				CacheItem item = _cacheItems[cacheIndex];
				item.LastAccess = _nextAccessTimestamp++;
				byte[] buffer = new byte[item.Length];
				fixed (byte* bPtr = buffer)
				{
					_cacheManager.ReadTo(_projectID, item.Position, bPtr, item.Length);
				}
				return buffer;
			}
			finally { ThreadSync.Exit(this); }
		}

		/// <summary>
		/// Decompresses the block into a buffer of UncompressedLength bytes; null for an unknown
		/// index.
		/// </summary>
		private unsafe byte[] ReadAndUncompress(ulong cacheIndex)
		{
			ThreadSync.Enter(this);
			try
			{
				if (!_cacheItems.ContainsKey(cacheIndex))
					return null;
				CacheItem item = _cacheItems[cacheIndex];
				item.LastAccess = _nextAccessTimestamp++;
				byte[] buffer = new byte[item.UncompressedLength];
				fixed (byte* bPtr = buffer)
				{
					_cacheManager.ReadTo_Compressed(_projectID, item.Position, bPtr, item.Length, item.UncompressedLength);
				}
				return buffer;
			}
			finally { ThreadSync.Exit(this); }
		}

		/// <summary>
		/// Rebuilds the bitmap WriteToCache stored under the index, or returns null when the entry
		/// was evicted meanwhile.
		/// </summary>
		private unsafe Bitmap ReadFromCache(ulong cacheIndex)
		{
			Size size;
			int stride;
			byte[] data;
			ThreadSync.Enter(this);
			try
			{
				if (!_cacheItems.ContainsKey(cacheIndex))
					return null;
				size = _cacheItems[cacheIndex].ImageSize;
				stride = _cacheItems[cacheIndex].Stride;
				// Size, stride and data are taken under one lock so that an eviction in between
				// cannot mix them.
				data = ReadAndUncompress(cacheIndex);
			}
			finally { ThreadSync.Exit(this); }
			if (data == null)
				return null;
			Bitmap bmp = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppPArgb);
			BitmapData bmpData = bmp.LockBits(new Rectangle(0, 0, size.Width, size.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppPArgb);
			try
			{
				// Copying min(|stored stride|, |new stride|) bytes per row stays inside both rows
				// when the two strides differ in size.
				int rowLength = Math.Min(Math.Abs(stride), Math.Abs(bmpData.Stride));
				fixed (byte* src = data)
				{
					for (int row = 0; row < size.Height; row++)
					{
						// The block starts at the lowest address, so with a negative stride the
						// last image row comes first.
						int srcRow = stride < 0 ? size.Height - 1 - row : row;
						// Destination rows follow the new bitmap's own stride sign.
						byte* dst = (byte*)bmpData.Scan0.ToPointer() + (long)row * bmpData.Stride;
						Buffer.MemoryCopy(src + (long)srcRow * Math.Abs(stride), dst, rowLength, rowLength);
					}
				}
			}
			finally { bmp.UnlockBits(bmpData); }
			return bmp;
		}

		/// <summary>
		/// Forgets the entry and counts its length as stale; the bytes stay in the store until
		/// CompressCache repacks it. An overlap entry is also dropped from _cachedOverlaps, while
		/// quadtree removal is left to the caller. Unknown indexes are ignored.
		/// </summary>
		private void RemoveFromCache(ulong cacheIndex)
		{
			ThreadSync.Enter(this);
			try
			{
				if (_cacheItems.ContainsKey(cacheIndex))
				{
					OverlapId id = _cacheItems[cacheIndex].OverlapId;
					_staleSize += _cacheItems[cacheIndex].Length;
					_cacheItems.Remove(cacheIndex);
					if (_cachedOverlaps.ContainsKey(id))
						_cachedOverlaps.Remove(id);
				}
			}
			finally { ThreadSync.Exit(this); }
		}

		/// <summary>
		/// A split whose level was last invalidated this long ago is merged back by
		/// MergeStaleLevels.
		/// </summary>
		private static readonly TimeSpan ACTIVE_LEVEL_STALE_AFTER = TimeSpan.FromMinutes(5);

		// do not merge two map levels into one if one of them is younger than this
		// timespan (for usecases where level is changed multiple times and split
		// hinting is necessary)
		private static readonly TimeSpan MINIMUM_ACTIVE_LEVEL_AGE = TimeSpan.FromMinutes(1);

		/// <summary>
		/// First evicts if live bytes (write position minus stale) exceed three quarters of the
		/// limit, then repacks all live blocks from offset 0. Example: limit 1000, write position
		/// 1100, stale 200 gives 900 live bytes, above 750, so RemoveLRU runs; with 700 live bytes
		/// only repacking happens. Blocks are appended in index order and repacking keeps that
		/// order, so visiting entries by index moves each block to an offset at or below its
		/// current one and no unread block is overwritten.
		/// </summary>
		private void CompressCache()
		{
			if (_writePosition - _staleSize > _cacheSize * 3 / 4)
				// we need to free memory from somewhere yet
				RemoveLRU();
			_writePosition = 0;
			// defragment
			foreach (var kvp in _cacheItems)
			{
				_cacheManager.BlockCopy(_projectID, kvp.Value.Position, _projectID, _writePosition, kvp.Value.Length, false);
				kvp.Value.Position = _writePosition;
				_writePosition += kvp.Value.Length;
			}
			// No gaps remain after repacking.
			_staleSize = 0;
		}

		/// <summary>
		/// Queues every entry by its access stamp and removes entries in the queue's order until
		/// live bytes fall to three quarters of the limit. Tile entries are taken out of their
		/// map's quadtree; overlap entries, which have no Map, out of _cachedOverlaps.
		/// </summary>
		private void RemoveLRU()
		{
			var sortedItems = new PriorityQueue<ulong, ulong>(true);
			foreach (var kvp in _cacheItems)
				sortedItems.Enqueue(kvp.Value.LastAccess, kvp.Key);
			while (_writePosition - _staleSize > _cacheSize * 3 / 4)
			{
				ulong itemId = sortedItems.Dequeue().Value;
				CacheItem ci = _cacheItems[itemId];
				if (ci.Map != null)
					InformMapOfRemove(ci.Map, ci.TileId, ci.CachedTile, itemId);
				if (ci.OverlapId.Map != null)
					_cachedOverlaps.Remove(ci.OverlapId);
				RemoveFromCache(itemId);
			}
		}

		/// <summary>
		/// Only updates the map's quadtree; the store entry is removed by the caller. Does nothing
		/// for maps without a MapCache.
		/// </summary>
		private void InformMapOfRemove(Map map, TileId tileId, CachedTile cachedTile, ulong cacheIndex)
		{
			if (!_mapCaches.ContainsKey(map))
				return;
			_mapCaches[map].Remove(tileId, cacheIndex);
		}

		/// <summary>
		/// Bookkeeping for one store block; a class, so LastAccess, Position and level changes made
		/// through the dictionary stick. Tile entries fill Map, TileId and CachedTile; overlap
		/// entries leave Map null and fill OverlapId.
		/// </summary>
		private class CacheItem
		{
			public long Position;
			public int Length;
			public Map Map;
			public ulong LastAccess;
			public Size ImageSize;
			public int Stride;
			public int UncompressedLength;
			public TileId TileId;
			public CachedTile CachedTile;
			public OverlapId OverlapId;
		}

		/// <summary>
		/// Dictionary key for a cached overlap; struct equality compares map, zoom factor and
		/// overlap tile, so the same area at another zoom factor is cached separately.
		/// </summary>
		private struct OverlapId
		{
			public Map Map;
			public float ZoomFactor;
			public TileId OverlapTileID;

			public OverlapId(Map map, float zoomFactor, TileId tileId)
			{
				this.Map = map;
				this.ZoomFactor = zoomFactor;
				this.OverlapTileID = tileId;
			}
		}

		/// <summary>
		/// Renderers keeps the order in which SerializeOverlap wrote the per-renderer records;
		/// StaleMapLayers stays null until a layer is marked, and null means the overlap is
		/// current.
		/// </summary>
		private class OverlapDescription
		{
			public ulong CacheIndex;
			public IBackendRenderer[] Renderers;
			public List<MapLayer> StaleMapLayers;

			public OverlapDescription(ulong cacheIndex, IBackendRenderer[] renderers)
			{
				this.CacheIndex = cacheIndex;
				this.Renderers = renderers;
				this.StaleMapLayers = null;
			}

			public void AddStaleLayer(MapLayer item)
			{
				if (StaleMapLayers == null)
					StaleMapLayers = new List<MapLayer>();
				if (!StaleMapLayers.Contains(item))
					StaleMapLayers.Add(item);
			}
		}

		/// <summary>
		/// Writes the overlap rectangle, then one record per renderer in the returned rendererList
		/// order, with int.MinValue for a renderer without data, and -1 at the end.
		/// DeserializeOverlap must receive the same list to pair the records with renderers.
		/// </summary>
		private static byte[] SerializeOverlap(Dictionary<IBackendRenderer, MapLayerOverlapData> overlapData, RECTANGLE overlapRect, out IBackendRenderer[] rendererList)
		{
			// set up a stable dictionary order via a rendererList
			rendererList = new IBackendRenderer[overlapData.Count];
			overlapData.Keys.CopyTo(rendererList, 0);
			using (MemoryStream memStream = new MemoryStream())
			{
				using (BinaryWriter writer = new BinaryWriter(memStream))
				{
					writer.Write(overlapRect.Left);
					writer.Write(overlapRect.Right);
					writer.Write(overlapRect.Top);
					writer.Write(overlapRect.Bottom);
					foreach (var renderer in rendererList)
					{
						if (overlapData[renderer] != null)
							overlapData[renderer].Serialize(writer);
						else
							writer.Write(int.MinValue);
					}
					writer.Write(-1);
				}
				return memStream.ToArray();
			}
		}

		/// <summary>
		/// Reads the rectangle and then one record per renderer, pairing records with rendererList
		/// by position.
		/// </summary>
		private static Dictionary<IBackendRenderer, MapLayerOverlapData> DeserializeOverlap(byte[] data, Map map, out RECTANGLE overlapRect, IBackendRenderer[] rendererList)
		{
			Dictionary<IBackendRenderer, MapLayerOverlapData> result = new Dictionary<IBackendRenderer, MapLayerOverlapData>();
			overlapRect = new RECTANGLE();
			using (MemoryStream memStream = new MemoryStream(data))
			{
				using (BinaryReader reader = new BinaryReader(memStream))
				{
					overlapRect.Left = reader.ReadInt32();
					overlapRect.Right = reader.ReadInt32();
					overlapRect.Top = reader.ReadInt32();
					overlapRect.Bottom = reader.ReadInt32();
					for (int i = 0; i < rendererList.Length; i++)
					{
						var overlap = MapLayerOverlapData.Deserialize(reader);
						result[rendererList[i]] = overlap;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Overlap entries of all maps; each CacheIndex points to a _cacheItems entry whose
		/// OverlapId is the key, and RemoveFromCache removes both together.
		/// </summary>
		private Dictionary<OverlapId, OverlapDescription> _cachedOverlaps = new Dictionary<OverlapId, OverlapDescription>();

		/// <summary>
		/// Stores label overlap results for one overlap tile. Rectangles that match no overlap tile
		/// within 2 units are not cached. An existing current entry is kept and the new data
		/// dropped; a stale one is replaced. The data is serialized, compressed into the store and
		/// recorded with no map, so eviction skips the quadtree step.
		/// </summary>
		public unsafe void CacheOverlap(Map map, IProjection projection, Transformation transform, float zoomFactor, RECTANGLE overlapTile, Dictionary<IBackendRenderer, MapLayerOverlapData> overlapData)
		{
			ThreadSync.Enter(this);
			try
			{
				var tileId = GetOverlapTileId(map.Projection, map.Transformation, overlapTile);
				if (tileId.Level == int.MinValue)
					return;
				OverlapId overlapId = new OverlapId(map, zoomFactor, tileId);
				if (_cachedOverlaps.ContainsKey(overlapId))
				{
					var desc = _cachedOverlaps[overlapId];
					if (desc.StaleMapLayers == null)
						// we already have an overlap computation for the same area outside a writelock
						return;
					RemoveFromCache(desc.CacheIndex);
					_cachedOverlaps.Remove(overlapId);
				}
				// The index is taken before writing; all of this runs under the cache lock, so no
				// other write can interleave.
				ulong myCacheIndex = _nextCacheIndex++;
				IBackendRenderer[] rendererList;
				var data = SerializeOverlap(overlapData, overlapTile, out rendererList);
				long writePos = _writePosition;
				int length;
				fixed (byte* b = data)
				{
					length = WriteToCache(b, data.Length);
				}
				CacheItem ci = new CacheItem() { LastAccess = _nextAccessTimestamp++, Length = length, Position = writePos, UncompressedLength = data.Length, OverlapId = overlapId };
				_cacheItems[myCacheIndex] = ci;
				_cachedOverlaps[overlapId] = new OverlapDescription(myCacheIndex, rendererList);
			}
			finally { ThreadSync.Exit(this); }
		}

		/// <summary>
		/// Returns cached overlap data for the overlap tile matching rectangle at the map's current
		/// zoom factor, or null. Label anchors are moved by the offset between requested and stored
		/// rectangle, which can differ slightly given the 2-unit tolerance of GetOverlapTileId. For
		/// a stale entry the stale layers are returned and their label renderers' data removed, so
		/// those labels are recomputed while the others are reused.
		/// </summary>
		public Dictionary<IBackendRenderer, MapLayerOverlapData> GetCachedOverlap(Map map, RECTANGLE rectangle, out MapLayer[] staleLayers)
		{
			staleLayers = null;
			// The tile lookup runs before taking the lock; it only reads the map's projection and
			// transformation.
			TileId tileId = GetOverlapTileId(map.Projection, map.Transformation, rectangle);
			if (tileId.Level == int.MinValue)
				return null;
			ThreadSync.Enter(this);
			try
			{
				OverlapId overlapId = new OverlapId(map, map.ZoomFactor, tileId);
				if (_cachedOverlaps.ContainsKey(overlapId))
				{
					var data = ReadAndUncompress(_cachedOverlaps[overlapId].CacheIndex);
					RECTANGLE overlapRect;
					var desData = DeserializeOverlap(data, map, out overlapRect, _cachedOverlaps[overlapId].Renderers);
					int dx = rectangle.Left - overlapRect.Left, dy = rectangle.Top - overlapRect.Top;
					foreach (var dataKvp in desData)
					{
						if (dataKvp.Value != null
							&& dataKvp.Value.FreeLabels != null)
							for (int i = 0; i < dataKvp.Value.FreeLabels.Length; i++)
								if (dataKvp.Value.FreeLabels[i].LayoutAnchors != null)
									for (int j = 0; j < dataKvp.Value.FreeLabels[i].LayoutAnchors.Length; j++)
									{
										dataKvp.Value.FreeLabels[i].LayoutAnchors[j].X += dx;
										dataKvp.Value.FreeLabels[i].LayoutAnchors[j].Y += dy;
									}
					}
					if (_cachedOverlaps[overlapId].StaleMapLayers != null)
					{
						staleLayers = _cachedOverlaps[overlapId].StaleMapLayers.ToArray();
						foreach (var staleLayer in _cachedOverlaps[overlapId].StaleMapLayers)
						{
							var labelRenderer = staleLayer.LabelRenderer as Renderers.LabelRenderer;
							if (labelRenderer != null)
								desData.Remove(labelRenderer);
						}
					}
					return desData;
				}
			}
			finally { ThreadSync.Exit(this); }
			return null;
		}

		/// <summary>
		/// True while the map's cache has background tile computations registered.
		/// </summary>
		public bool DrawingInBackground(Map map)
		{
			MapCache mc = null;
			ThreadSync.Enter(this);
			try
			{
				if (!_mapCaches.ContainsKey(map))
					return false;
				mc = _mapCaches[map];
			}
			finally { ThreadSync.Exit(this); }
			return mc.DrawingInBackground;
		}

		/// <summary>
		/// Describes the view a cached tile was rendered for: projection, rotation, transformation
		/// scale, pixels per layout unit and map level. Valid is false when the tile was drawn
		/// without complete labels or was imported from XML.
		/// </summary>
		private struct CachedTile
			: IEquatable<CachedTile>
		{
			public IProjection Projection;
			public double RotationAngle;
			public int MapLevel;
			public double TransformationScale;
			public double LdcXScale;
			public bool Valid;
			
			public CachedTile(IProjection proj, Transformation transf, LayoutDisplayContext ldc, int mapLevel)
			{
				Projection = proj;
				RotationAngle = transf.RotationAngle;
				TransformationScale = transf.XScaleFactor;
				LdcXScale = ldc.XLengthToPixel(1);
				MapLevel = mapLevel;
				Valid = true;
			}

			public bool Equals(CachedTile ct)
			{
				return Projection.Equals(ct.Projection) && RotationAngle.Equals(ct.RotationAngle)
					&& TransformationScale.Equals(ct.TransformationScale) && LdcXScale == ct.LdcXScale
					&& MapLevel == ct.MapLevel
					&& Valid == ct.Valid;
			}

			/// <summary>
			/// A new tile replaces an older invalid one of the same map level: any such tile when
			/// the projection object or rotation changed, otherwise only the same tile id. Example:
			/// an invalid level-0 tile at (3, 1) is replaced by a new (3, 1) in the same view, but
			/// kept when (4, 1) arrives.
			/// </summary>
			public bool DeprecatedBy(CachedTile ct, TileId myTileId, TileId otherTileId)
			{
				// do not replace things because they may contain more labels
				if (Valid)
					return false;
				if (MapLevel != ct.MapLevel)
					return false;	
				if ((object)Projection != (object)ct.Projection)
					return true;
				if (RotationAngle != ct.RotationAngle)
					return true;
				return myTileId.Equals(otherTileId);
			}
		}

		/// <summary>
		/// Per-map tile cache: a quadtree of cache indexes per sign quadrant, the views being
		/// computed by background tasks, and the level split state. Level 0 holds complete tiles;
		/// with n split layers, odd levels 1 to 2n+1 hold the items between splits and even level
		/// 2i+2 holds split layer i, so one edited layer can be redrawn alone and composed.
		/// </summary>
		private class MapCache
			: IDisposable
		{
			private DrawCache _drawCache;
			private Map _map;
			/// <summary>
			/// Background views with their task id; its lock also guards splitting and merging of
			/// levels.
			/// </summary>
			private List<CalculatingViewData> _calculatingViews;
			/// <summary>
			/// Cancelled task ids waiting to be joined later; used as a set, with every value true.
			/// </summary>
			private Dictionary<ulong, bool> _joinLaterIds;
			/// <summary>
			/// Split layers with their label flag, in split order; entry i owns map level 2i+2.
			/// </summary>
			private List<KeyValuePair<MapLayer, bool>> _mapLevelSplits;  // estimated split positions
			/// <summary>
			/// Time each split's level was last invalidated, parallel to _mapLevelSplits.
			/// </summary>
			private List<DateTime> _lastInvalidated;
			private bool _disposed = false;
			/// <summary>
			/// Cached level per (item, label flag), filled lazily by GetCurrentMapLevel and rebuilt
			/// when splits change.
			/// </summary>
			private Dictionary<KeyValuePair<MapItem, bool>, int> _mlLevels;
			private Dictionary<MapLayer, MapMixin> _mlMixins;

			public MapCache(DrawCache drawCache, Map map)
			{
				_drawCache = drawCache;
				_map = map;
				// do not clean this one
				_calculatingViews = new List<CalculatingViewData>();
				// we need access to this one while holding _calculatingViews lock
				_joinLaterIds = new Dictionary<ulong,bool>();
				_mapLevelSplits = new List<KeyValuePair<MapLayer,bool>>();
				_lastInvalidated = new List<DateTime>();
				_mlLevels = new Dictionary<KeyValuePair<MapItem,bool>, int>();
				_mlMixins = new Dictionary<MapLayer, MapMixin>();
				// Listens for write locks so background work holding a lock on the layout or a
				// layer can be cancelled first.
				EventHub.Register(CancelOnWriteLock, EventHub.EventType.WriteLock);
				_disposed = false;
			}

			/// <summary>
			/// Cancels and joins all background tasks, removes all tiles from the store and
			/// deregisters from the event hub; a second call does nothing.
			/// </summary>
			public void Dispose()
			{
				if (_disposed)
					return;
				DeleteAll();
				EventHub.DeregisterAllForListener(this);
				_disposed = true;
				GC.SuppressFinalize(this);
			}

			/// <summary>
			/// The finalizer runs the same cleanup when Dispose was not called.
			/// </summary>
			~MapCache()
			{
				if (!_disposed)
					Dispose();
			}

			/// <summary>
			/// Acts before a write lock is granted (post events are ignored), only for this map's
			/// layout or a layer. A layout lock cancels every task (null sender); a layer lock only
			/// tasks whose transaction holds that layer. Cancelled tasks are joined, and if any
			/// matched inside a transaction, the map area is queued for redraw so the tiles get
			/// recomputed.
			/// </summary>
			private void CancelOnWriteLock(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, params object[] args)
			{
				if (postEvent)
					return;
				if (sender != _map.Layout && !(sender is Layer))
					return;
				if (sender == _map.Layout)
					sender = null;
				bool b = CancelAll(sender, true);
				if (b && ta != null)
					((Page)_map.Page).AddRedrawRectangle(_map.EffectiveRectangle, true);
			}

			// called by the owning map to operate on behalf of the draw cache
			public bool CancelAll(IEventSource sender, bool join)
			{
				// Returns whether any task matched the sender. With join, waits for the cancelled
				// tasks and then for the earlier deferred ones in _joinLaterIds, removing each
				// after its join; without join, the cancelled ids are deferred to _joinLaterIds.
				bool ret = false;
				Dictionary<ulong, bool> childTasks = new Dictionary<ulong, bool>();
				ThreadSync.Enter(_calculatingViews);
				try
				{
					// A snapshot is iterated since the list can change while tasks are cancelled.
					foreach (var cvd in _calculatingViews.ToArray())
						ret |= TryCancel(sender, cvd.TaskID, childTasks);
				}
				finally { ThreadSync.Exit(_calculatingViews); }

				if (join)
				{
					foreach (ulong childId in childTasks.Keys)
						PrioritizableThreadPool.Join(childId);

					// Tasks may have added child tasks during the Join; we need
					// to reread the joinLaterIds.
					ThreadSync.Enter(_joinLaterIds);
					List<ulong> curIds;
					try
					{
						curIds = new List<ulong>(_joinLaterIds.Keys);
					}
					finally { ThreadSync.Exit(_joinLaterIds); }
					foreach (ulong childId in curIds)
					{
						PrioritizableThreadPool.Join(childId);
						ThreadSync.Enter(_joinLaterIds);
						try
						{
							_joinLaterIds.Remove(childId);
						}
						finally { ThreadSync.Exit(_joinLaterIds); }
					}
				}
				else
				{
					ThreadSync.Enter(_joinLaterIds);
					try
					{
						foreach (ulong childId in childTasks.Keys)
							_joinLaterIds[childId] = true;
					}
					finally { ThreadSync.Exit(_joinLaterIds); }
				}

				return ret;
			}

			/// <summary>
			/// Cancels one task tree regardless of lock owner. With join it waits for the cancelled
			/// ids and then empties _joinLaterIds, joining each deferred id outside that lock.
			/// </summary>
			private bool CancelItemAndChildren(ulong cancelledId, bool join)
			{
				Dictionary<ulong, bool> childIds = new Dictionary<ulong, bool>();
				bool ret = TryCancel(null, cancelledId, childIds);
				if (join)
				{
					foreach (var childId in childIds.Keys)
						PrioritizableThreadPool.Join(childId);
					ulong[] copy = null;
					ThreadSync.Enter(_joinLaterIds);
					try
					{
						// Tasks may have added child tasks during the Join; we need
						// to reread the joinLaterIds.
						copy = new ulong[_joinLaterIds.Count];
						_joinLaterIds.Keys.CopyTo(copy, 0);
						_joinLaterIds.Clear();
					}
					finally { ThreadSync.Exit(_joinLaterIds); }
					foreach (ulong childId in copy)
						PrioritizableThreadPool.Join(childId);
				}
				else
				{
					ThreadSync.Enter(_joinLaterIds);
					try
					{
						foreach (ulong childId in childIds.Keys)
							_joinLaterIds[childId] = true;
					}
					finally { ThreadSync.Exit(_joinLaterIds); }
				}
				return ret;
			}

			/// <summary>
			/// Removes a task and its whole child tree from the deferred joins; callers hold the
			/// _joinLaterIds lock.
			/// </summary>
			private void RemoveJoinLater(ulong taskId)
			{
				_joinLaterIds.Remove(taskId);
				foreach (ulong cId in PrioritizableThreadPool.GetChildTasks(taskId))
					RemoveJoinLater(cId);
			}

			/// <summary>
			/// Walks children before the task itself. A task matches when sender is null or its
			/// transaction holds a lock on sender; a match counts for the result even if the pool
			/// refuses to cancel, but only actually cancelled ids go into childTasks for joining.
			/// </summary>
			private bool TryCancel(IEventSource sender, ulong taskId, Dictionary<ulong, bool> childTasks)
			{
				bool ret = false;
				foreach (ulong cId in PrioritizableThreadPool.GetChildTasks(taskId))
					ret |= TryCancel(sender, cId, childTasks);
				Transaction ta = (Transaction)PrioritizableThreadPool.GetTag(taskId);
				if (sender == null || (ta != null && ta.HoldsLock((ProjectMember)sender)))
				{
					ret = true;
					// even if the corresponding write lock is held by us, we need to check here (remotely) that 
					// we are not deadlocking with other threads who may be caching tiles
					if (PrioritizableThreadPool.CancelUserWorkItem(taskId))
						childTasks[taskId] = true;
				}
				return ret;
			}

			/// <summary>
			/// One tile being computed by a background task for a given view; MapLevel is rewritten
			/// when levels shift, and -1 marks a view whose level was merged away.
			/// </summary>
			private struct CalculatingViewData
			{
				public CachedTile View;
				public ulong TaskID;
				public TileId TileId;
			}

			public bool DrawingInBackground
			{
				get
				{
					ThreadSync.Enter(_calculatingViews);
					try
					{
						return _calculatingViews.Count > 0;
					}
					finally { ThreadSync.Exit(_calculatingViews); }
				}
			}

			/// <summary>
			/// Tiles go to one of four roots by the sign of X and Y, as right shifts keep negative
			/// and non-negative indices apart at every level. The root grows upward until it
			/// contains the tile. Example: a root at level 0 (3, 1) receiving level 0 (4, 1)
			/// becomes level 1 (1, 0), level 2 (0, 0), then level 3 (0, 0), where 4&gt;&gt;3 and
			/// 1&gt;&gt;3 are both 0.
			/// </summary>
			private void AddToTree(TileId tileId, ulong cacheItem)
			{
				ThreadSync.Enter(_drawCache);
				try
				{
					int x = tileId.X < 0 ? 0 : 1;
					int y = tileId.Y < 0 ? 0 : 1;
					if (_tileQuadTree[x, y] == null)
						_tileQuadTree[x, y] = new TileQuad(tileId);
					while (!_tileQuadTree[x, y].Contains(tileId))
						_tileQuadTree[x, y] = _tileQuadTree[x, y].CreateParent();
					_tileQuadTree[x, y].Add(tileId, cacheItem);
				}
				finally { ThreadSync.Exit(_drawCache); }
			}

			/// <summary>
			/// A root left empty is dropped, so the next AddToTree starts a new, small one.
			/// </summary>
			private void RemoveFromTree(TileId tileId, ulong cacheItem)
			{
				ThreadSync.Enter(_drawCache);
				try
				{
					int x = tileId.X < 0 ? 0 : 1;
					int y = tileId.Y < 0 ? 0 : 1;
					if (_tileQuadTree[x, y] == null)
						return;
					if (!_tileQuadTree[x, y].Contains(tileId))
						return;
					_tileQuadTree[x, y].Remove(tileId, cacheItem);
					if (_tileQuadTree[x, y].Empty)
						_tileQuadTree[x, y] = null;
				}
				finally { ThreadSync.Exit(_drawCache); }
			}

			/// <summary>
			/// Yields cached tiles overlapping tileId down to minTileLevel whose entry still exists
			/// and matches map level, rotation and projection, larger tiles before smaller ones.
			/// The cache lock stays held between yields until the enumeration ends or is disposed.
			/// </summary>
			private IEnumerable<KeyValuePair<TileId, ulong>> GetCachedTiles(TileId tileId, int minTileLevel, int mapLevel, IProjection projection, double rotationAngle)
			{
				int x = tileId.X < 0 ? 0 : 1;
				int y = tileId.Y < 0 ? 0 : 1;
				if (_tileQuadTree[x, y] == null
					|| !_tileQuadTree[x, y].Contains(tileId))
					yield break;
				ThreadSync.Enter(_drawCache);
				try
				{
					foreach (var kvp in _tileQuadTree[x, y].GetOverlappingTiles(tileId, minTileLevel))
					{
						CachedTile? cachedTile = _drawCache.GetCachedTile(kvp.Value);
						if (cachedTile.HasValue && cachedTile.Value.MapLevel == mapLevel
							&& cachedTile.Value.RotationAngle == rotationAngle
							&& cachedTile.Value.Projection.Equals(projection))
							yield return kvp;
					}
				}
				finally { ThreadSync.Exit(_drawCache); }
			}

			/// <summary>
			/// Yields every cached tile under all four roots.
			/// </summary>
			private IEnumerable<KeyValuePair<TileId, ulong>> GetCachedTiles()
			{
				for (int x = 0; x <= 1; x++)
					for (int y = 0; y <= 1; y++)
						if (_tileQuadTree[x, y] != null)
						{
							ThreadSync.Enter(_drawCache);
							try
							{
								foreach (var kvp in _tileQuadTree[x, y].GetOverlappingTiles(_tileQuadTree[x, y].TileId, int.MinValue))
									yield return kvp;
							}
							finally { ThreadSync.Exit(_drawCache); }
						}
			}

			/// <summary>
			/// Draws the visible part of the map. Direct drawing, requested or chosen for level 0
			/// by the strategy, and tilted views skip the tile cache and render straight into the
			/// target with overlaps computed synchronously. Otherwise each tile is drawn from the
			/// best cached view and tiles without a usable view go to one background task. Returns
			/// false when some tile was not drawn from an adequate cached view.
			/// </summary>
			public bool Process(DrawManager drawManager, DrawManagerBuffer dmBuffer, int mapLevel, KeyValuePair<IBackendRenderer, MapMixin>[] renderers,
				BoundingBox geoBox, int safeGeoDistance, OverlapFutureManager overlapManager, bool directDraw, bool redrawInBackground)
			{
				RECTANGLE fullMapRect = drawManager.EffectiveMapRectangle;
				if (fullMapRect.AbsWidth == 0 || drawManager.EffectiveMapRectangle.AbsHeight == 0)
					return true; // no pixel
				if (renderers.Length == 0)
					return true;
				var transf = drawManager.Transformation;
				directDraw |= ShouldDirectDraw(mapLevel, renderers);

				if (directDraw || transf.TiltAngle != 0)
				{
					// tilt is non-multiple of 90 degrees; do not cache this request
					RectF layoutRectF = new RectF(drawManager.EffectiveMapRectangle.IntersectL(drawManager.GetInternalLayoutClip()));
					// Overlap computations are started for all overlap tiles first so that label
					// drawing can find them.
					foreach (RECTANGLE rect in GetOverlapTiles(_map.Projection, _map.Transformation, layoutRectF))
						overlapManager.KickMapOverlapData(rect, true);
					var specificRenderers = ReduceToNecessaryRenderers(renderers, geoBox);
					bool success = DoDraw(drawManager, dmBuffer, specificRenderers, geoBox, safeGeoDistance, overlapManager, layoutRectF, directDraw, out _);
					// This path owns the overlap manager, so it is finished and disposed here.
					overlapManager.FinishAllFutures();
					overlapManager.Dispose();
					return success;
				}
				IProjection proj = drawManager.Projection;
				LayoutDisplayContext ldc = drawManager.LDC;
				bool validTiles = true;
				List<TileDescription> missingTiles = new List<TileDescription>();
				foreach (TileDescription tile in GetTiles(proj, transf, ldc, drawManager.EffectiveMapRectangle.IntersectL(drawManager.GetInternalLayoutClip())))
					validTiles &= ProcessTile(tile, drawManager, dmBuffer, mapLevel, renderers, geoBox, safeGeoDistance, overlapManager, 
						redrawInBackground, missingTiles);
				// Missing tiles are batched into a single task so they are rendered together.
				if (missingTiles.Count > 0)
					CacheTilesInBackground(missingTiles, mapLevel, renderers, safeGeoDistance, overlapManager);
				else if (redrawInBackground)
				{
					// With nothing missing, pending overlap work is completed and the page may
					// report its preview as ready.
					overlapManager.FinishAllFutures();
					((Page)_map.Page).CheckFirePreviewReady();
				}
				return validTiles;
			}

			/// <summary>
			/// Takes read locks on the renderers' layers and referenced layers, then queues one
			/// pool task that renders the tiles and registers each tile as a calculating view of
			/// that task. Registration happens inside the _calculatingViews lock that the task's
			/// cleanup also needs, so the task cannot remove its views before they are added.
			/// </summary>
			private void CacheTilesInBackground(List<TileDescription> tiles, int mapLevel, KeyValuePair<IBackendRenderer, MapMixin>[] renderers, int safeGeoDistance, 
				OverlapFutureManager overlapManager)
			{
				foreach (var renderer in renderers)
				{
					var backendRenderer = renderer.Key;
					if (backendRenderer != null)
					{
						backendRenderer.MapLayer.Layer.ReadLock();
						var refLayer = backendRenderer.ReferencedLayer;
						if (refLayer != null)
							refLayer.ReadLock();
					}
				}
				ThreadSync.Enter(_calculatingViews);
				try
				{
					var cte = new WaitCallback((dummy) =>
						{
							var myId = PrioritizableThreadPool.MyID;
							// The first pass runs with forceValid false: overlaps may be skipped
							// and tiles stored without labels, giving an early picture. While the
							// result is WithoutLabels the loop repeats with forceValid true, which
							// waits for overlaps so labels come out complete.
							var levelState = LevelCacheState.WithoutLabels;
							bool forceValid = false;
							foreach (var tile in tiles)
							{
								foreach (RECTANGLE rect in GetOverlapTiles(tile.Projection, tile.Transformation, tile.LayoutRectangle))
									overlapManager.KickMapOverlapData(rect, false);
							}
							while (levelState == LevelCacheState.WithoutLabels)
							{
								try
								{
									overlapManager.Skippable = !forceValid;
									levelState = CacheTiles(tiles, mapLevel, renderers, safeGeoDistance, overlapManager, forceValid);
									// A cancelled task stops with state None, which triggers the
									// cleanup below.
									if (PrioritizableThreadPool.IsCancelled)
									{
										levelState = LevelCacheState.None;
										break;
									}
									forceValid = true;
								}
								// a failed pass (e.g. a lock timeout) ends the task with the cleanup
								catch { levelState = LevelCacheState.None; throw; }
								finally
								{
									// Cleanup runs only once the task is done (Complete or None):
									// finish overlap futures, cancel and join child tasks, and
									// drop this task's views and deferred joins.
									if (levelState != LevelCacheState.WithoutLabels)
									{
										// got complete tile or no tile at all
										overlapManager.FinishAllFutures();
										Dictionary<ulong, bool> completelyChild = new Dictionary<ulong, bool>();
										foreach (ulong childId in PrioritizableThreadPool.GetChildTasks(myId))
											TryCancel(null, childId, completelyChild);
										foreach (ulong childId in completelyChild.Keys)
											PrioritizableThreadPool.Join(childId);
										ThreadSync.Enter(_calculatingViews);
										try
										{
											_calculatingViews.RemoveAll((cvd) => cvd.TaskID == myId);
										}
										finally { ThreadSync.Exit(_calculatingViews); }
										ThreadSync.Enter(_joinLaterIds);
										try
										{
											RemoveJoinLater(myId);
										}
										finally { ThreadSync.Exit(_joinLaterIds); }
									}
								}
								// fire preview even if labels are not yet valid
								_map.ManagedPage.CheckFirePreviewReady();
							}
						});
					// Priority depends on the map level; see GetPriority.
					ulong taskId = PrioritizableThreadPool.QueueUserWorkItem(cte, GetPriority(mapLevel), null);
					PrioritizableThreadPool.RegisterAbortDelegate(taskId, () => overlapManager.FinishAllFutures());
					// The removal callback removes the task's views and finishes overlap futures,
					// as the task's own cleanup does.
					PrioritizableThreadPool.RegisterRemovalCallback(taskId, () =>
					{
						ThreadSync.Enter(_calculatingViews);
						try
						{
							_calculatingViews.RemoveAll((cvd) => cvd.TaskID == taskId);
						}
						finally { ThreadSync.Exit(_calculatingViews); }
						overlapManager.FinishAllFutures();
					});
					foreach (TileDescription tile in tiles)
					{
						var cvd = new CalculatingViewData();
						cvd.TileId = tile.TileId;
						// Each view records the requested view so IsCalculatingExactView can match
						// later requests against it.
						cvd.View = new CachedTile(tile.Projection, tile.Transformation, tile.LDC, mapLevel);
						cvd.TaskID = taskId;
						_calculatingViews.Add(cvd);
					}
				}
				finally { ThreadSync.Exit(_calculatingViews); }
			}

			/// <summary>
			/// Draws the best cached view; on failure draws the painting icon and decides whether
			/// the tile must be computed. In background-redraw mode a tile already being computed
			/// for exactly this view is not queued again, and conflicting computations are
			/// cancelled before it is queued; otherwise the tile is always queued.
			/// </summary>
			private bool ProcessTile(TileDescription tile, DrawManager drawManager, DrawManagerBuffer dmBuffer, int mapLevel, 
				KeyValuePair<IBackendRenderer, MapMixin>[] renderers, BoundingBox geoBox, 
				int safeGeoDistance, OverlapFutureManager overlapManager, bool redrawInBackground, List<TileDescription> backgroundDrawList)
			{
				bool success;
				// Without background redraw, any cached view counts as success and the search may
				// descend without a level limit.
				success = DrawBestTileView(tile, drawManager, mapLevel, !redrawInBackground, !redrawInBackground);
				if (success)
					return true;
				DrawDrawingHint(drawManager, tile);
				if (redrawInBackground)
				{
					if (!IsCalculatingExactView(tile, mapLevel))
					{
						CancelCalculatingViews(tile, mapLevel);
						backgroundDrawList.Add(tile);
					}
				}
				else
					backgroundDrawList.Add(tile);
				return false;
			}

			/// <summary>
			/// Matches a running view by map level, tile id, rotation, pixels per layout unit and
			/// transformation scale.
			/// </summary>
			private bool IsCalculatingExactView(TileDescription tile, int mapLevel)
			{
				ThreadSync.Enter(_calculatingViews);
				try
				{
					foreach (var cv in _calculatingViews)
					{
						var view = cv;
						if (view.View.MapLevel == mapLevel)
						{
							var tileId = view.TileId;
							if (tileId.Equals(tile.TileId) && view.View.RotationAngle == tile.Transformation.RotationAngle
								&& view.View.LdcXScale == tile.LDC.XLengthToPixel(1) && view.View.TransformationScale == tile.Transformation.XScaleFactor)
								return true;
						}
					}
					return false;
				}
				finally { ThreadSync.Exit(_calculatingViews); }
			}

			/// <summary>
			/// Cancels, without joining, running views of the same map level that use another
			/// rotation or projection, overlap the tile, or lie outside the map's current extent in
			/// map coordinates.
			/// </summary>
			private void CancelCalculatingViews(TileDescription tile, int mapLevel)
			{
				RectF mapRect = _map.Transformation.ApplyBackward(new RectF(_map.EffectiveRectangle), true);
				List<ulong> toBeDeleted = new List<ulong>();
				ThreadSync.Enter(_calculatingViews);
				try
				{
					foreach (var cv in _calculatingViews.ToArray())
					{
						var view = cv;
						if (view.View.MapLevel == mapLevel)
						{
							bool overlaps = false;
							// is it the same rotationAngle?
							if (view.View.RotationAngle != tile.Transformation.RotationAngle)
								overlaps = true;
							// is it the same projection?
							if (view.View.Projection == null || !view.View.Projection.Equals(tile.Projection))
								overlaps = true;
							// is it not conflicting with our tile?
							if (tile.TileId.Overlaps(view.TileId))
								overlaps = true;
							// does it cover the same geographical area?
							if (!Overlaps(mapRect, view.TileId, view.View.RotationAngle))
								overlaps = true;

							if (overlaps)
								toBeDeleted.Add(view.TaskID);
						}
					}
				}
				finally { ThreadSync.Exit(_calculatingViews); }
				foreach (ulong cviewTaskId in toBeDeleted)
					CancelItemAndChildren(cviewTaskId, false);
			}

			/// <summary>
			/// With allowDeepRecursion the search may use smaller tiles of any level; otherwise
			/// only tiles at most one level below the requested one.
			/// </summary>
			private bool DrawBestTileView(TileDescription tile, DrawManager drawManager, int mapLevel, bool anythingIsPerfect, bool allowDeepRecursion)
			{
				if (allowDeepRecursion)
					return DrawBestTileView(tile, int.MinValue, drawManager, mapLevel, anythingIsPerfect);
				else
					return DrawBestTileView(tile, tile.TileId.Level - 1, drawManager, mapLevel, anythingIsPerfect);
			}

			/// <summary>
			/// Picks the best-scoring cached tile among larger, equal and smaller tiles, stopping
			/// early on a perfect score or a smaller tile. A smaller tile makes it draw the four
			/// subtiles recursively; an equal tile is drawn as is; a larger tile has its portion
			/// cut out and scaled up. With nothing cached at level 0 it paints whatever the split
			/// levels hold, yet reports failure.
			/// </summary>
			private bool DrawBestTileView(TileDescription tile, int minTileLevel, DrawManager drawManager, int mapLevel, bool anythingIsPerfect)
			{
				bool anythingWasThere = false;
				ulong bestKey = 0;
				TileId bestTileId = new TileId();
				ViewScore bestViewScore = new ViewScore();
				bool bestViewValid = true;
				foreach (var kvp in GetCachedTiles(tile.TileId, minTileLevel, mapLevel, tile.Projection, tile.Transformation.RotationAngle))
				{
					CachedTile? cachedTile = _drawCache.GetCachedTile(kvp.Value);
					if (!cachedTile.HasValue)
						continue;
					ViewScore thisViewScore = GetViewScore(cachedTile.Value, tile.Transformation, tile.LDC);
					// Only strictly better scores replace the current best, so among equal scores
					// the first enumerated, the larger tile, wins.
					if (anythingWasThere && thisViewScore.CompareTo(bestViewScore) <= 0)
						continue;
					bestKey = kvp.Value;
					bestTileId = kvp.Key;
					bestViewScore = thisViewScore;
					anythingWasThere = true;
					if (bestViewScore.Perfect || bestTileId.Level < tile.TileId.Level)
						break;
				}
				if (anythingWasThere)
				{
					if (bestTileId.Level < tile.TileId.Level)
					{
						// draw the four subtiles instead
						for (int y = 1; y >= 0; y--)
							for (int x = 0; x <= 1; x++)
							{
								// Rows run top (y = 1) first; subtile indices are (2X|x, 2Y|y) at
								// one level down with half the layout size. Example: level 0 (3,
								// 1) splits into level -1 tiles (6, 3), (7, 3), (6, 2) and (7, 2).
								var newTile = CreateTileDescription(tile.TileId.Level - 1, (tile.TileId.X << 1) | x, (tile.TileId.Y << 1) | y,
									tile.Projection, tile.Transformation, tile.LDC,
									tile.LayoutOrigin, tile.LayoutSize / 2);
								bestViewValid &= DrawBestTileView(newTile, minTileLevel, drawManager, mapLevel, anythingIsPerfect);
							}
					}
					else
					{
						using (Bitmap bmp = _drawCache.ReadFromCache(bestKey))
						{
							if (bmp != null)
							{
								if (bestTileId.Equals(tile.TileId))
								{
									// not a decaying level, perfect view is available
									drawManager.DrawPixelImage(bmp, tile.PixelRectangle);
								}
								else if (tile.PixelRectangle.AbsWidth > 0 && tile.PixelRectangle.AbsHeight > 0)
								{
									using (Bitmap semiPerfectBitmap = CutTile(bmp, bestTileId, tile.TileId, new Size(tile.PixelRectangle.AbsWidth, tile.PixelRectangle.AbsHeight)))
										drawManager.DrawPixelImage(semiPerfectBitmap, tile.PixelRectangle);
								}
							}
							else
							{
								// exact cache match was removed
								bestViewValid = false;
							}
						}
					}
				}
				else
				{
					// Split levels are painted over each other in level order, but the result
					// stays false.
					if (mapLevel == 0)
					{
						// We may use information from one of the decay levels as well
						bestViewValid = false;
						for (int ml = 1; ml <= MapLevelCount; ml++)
							DrawBestTileView(tile, minTileLevel, drawManager, ml, anythingIsPerfect);
					}
				}
				// anythingIsPerfect accepts any found view if every read succeeded; otherwise a
				// perfect score is required.
				if (anythingIsPerfect)
					return anythingWasThere ? bestViewValid : false;
				else
					return anythingWasThere && bestViewScore.Perfect;
			}

			/// <summary>
			/// Number of split levels: with n splits, levels 1 to 2n+1. Example: one split gives
			/// level 1 for items before the split layer, 2 for the layer itself and 3 for items
			/// after it.
			/// </summary>
			private int MapLevelCount
			{
				get
				{
					if (_mapLevelSplits.Count == 0)
						return 0;
					return _mapLevelSplits.Count * 2 + 1;
				}
			}

			/// <summary>
			/// None: nothing usable was produced; WithoutLabels: tiles stored but labels
			/// incomplete; Complete: tiles stored with labels.
			/// </summary>
			private enum LevelCacheState
			{
				None,
				WithoutLabels,
				Complete
			};

			/// <summary>
			/// Level 0 is composed from the split levels when splits exist; other levels, and level
			/// 0 without splits, are rendered directly.
			/// </summary>
			private LevelCacheState CacheTiles(List<TileDescription> tiles, int mapLevel, KeyValuePair<IBackendRenderer, MapMixin>[] renderers, int safeGeoDistance,
				 OverlapFutureManager overlapManager, bool forceValid)
			{
				if (mapLevel == 0 && MapLevelCount > 0)
					return CombineLevelTiles(tiles, renderers, safeGeoDistance, overlapManager, forceValid);
				else
					return CacheTilesByDrawing(tiles, mapLevel, renderers, safeGeoDistance, overlapManager, forceValid);
			}

			/// <summary>
			/// Returns a new bitmap for an equal or larger cached tile with exact scale; with
			/// forceValid false a tile drawn without labels is accepted and reported as
			/// WithoutLabels. The caller disposes the bitmap. Returns null with state None when
			/// none fits.
			/// </summary>
			private Bitmap GetPerfectTile(TileDescription tile, int mapLevel, bool forceValid, out LevelCacheState state)
			{
				foreach (var kvp in GetCachedTiles(tile.TileId, tile.TileId.Level, mapLevel, tile.Projection, tile.Transformation.RotationAngle))
				{
					if (kvp.Key.Level < tile.TileId.Level)
						break;
					CachedTile? cachedTile = _drawCache.GetCachedTile(kvp.Value);
					if (!cachedTile.HasValue)
						continue;
					ViewScore vs = GetViewScore(cachedTile.Value, tile.Transformation, tile.LDC);
					if (vs.Perfect)
					{
						state = LevelCacheState.Complete;
						return _drawCache.ReadFromCache(kvp.Value);
					}
					if (vs.PerfectButInvalid && !forceValid)
					{
						state = LevelCacheState.WithoutLabels;
						return _drawCache.ReadFromCache(kvp.Value);
					}
				}
				state = LevelCacheState.None;
				return null;
			}

			/// <summary>
			/// Builds level-0 tiles by stacking the tiles of each split level. Stale splits are
			/// merged first; if none remain, it renders directly. Missing tiles of each level are
			/// started as futures, then each layout tile is composed from level 1 upward, waiting
			/// for or re-rendering a level's tile until it exists. The composite is stored valid
			/// only when every level tile was Complete.
			/// </summary>
			private LevelCacheState CombineLevelTiles(List<TileDescription> tiles, KeyValuePair<IBackendRenderer, MapMixin>[] renderers, int safeGeoDistance, 
				OverlapFutureManager overlapManager, bool forceValid)
			{
				MergeStaleLevels();
				if (_mapLevelSplits.Count == 0)
					return CacheTilesByDrawing(tiles, 0, renderers, safeGeoDistance, overlapManager, forceValid);
				var start = DateTime.UtcNow;
				bool validTiles = true;
				LevelCacheState state = LevelCacheState.None;
				// render all layout tiles, put rendered displayrectangles to layeringcache
				var ta = ((Layout)_map.Layout).StartAndGetTransaction(null);
				// One transaction holds the read locks for the whole composition and is committed
				// at the end.
				try
				{
					foreach (var renderer in renderers)
					{
						var backendRenderer = renderer.Key;
						if (backendRenderer != null)
							((Layer)backendRenderer.MapLayer.Layer).ReadLock(ta);
					}
					var levelFullRenderers = new KeyValuePair<IBackendRenderer, MapMixin>[MapLevelCount][];
					var asyncLevelCaches = new Future<LevelCacheState>[MapLevelCount];
					for (int i = 0; i < MapLevelCount; i++)
					{
						levelFullRenderers[i] = CreateRendererList(i + 1, renderers);
						if (levelFullRenderers.Length > 0)
						{
							var cacheableTiles = new List<TileDescription>();
							foreach (var tile in tiles)
								using (var perfectTile = GetPerfectTile(tile, i + 1, forceValid, out state))
									if (perfectTile == null)
										cacheableTiles.Add(tile);
							if (cacheableTiles.Count > 0)
							{
								// The loop index is copied so each future captures its own level.
								var lolanriRa = i;
								// cache tiles for mapLevel asynchronous, otherwise these tiles would remain uncached
								//  during the rendering process
								// waiting for these tiles during rendering for every single tile would be ridiculously slow
								asyncLevelCaches[i] = new Future<LevelCacheState>((cancelled) =>
								{
									((Layout)_map.Owner).ReadLock(Backend.CurrentTransaction, cancelled);
									// The future takes the layout read lock itself and returns
									// None if it was cancelled meanwhile.
									if (cancelled())
										return LevelCacheState.None;
									return CacheTiles(cacheableTiles, lolanriRa + 1, 
										levelFullRenderers[lolanriRa], safeGeoDistance, overlapManager, forceValid);
								});
							}
						}
					}
					foreach (var tile in tiles)
					{
						// Composite bitmap for one layout tile; level tiles are drawn over it at
						// the origin in level order, so later levels cover earlier ones.
						Bitmap rTile = new Bitmap(tile.PixelRectangle.AbsWidth, tile.PixelRectangle.AbsHeight);
						try
						{
							Bitmap[] tooDetailedTiles = new Bitmap[MapLevelCount];
							try
							{
								using (var g = Graphics.FromImage(rTile))
								{
									g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;
									g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.GammaCorrected;

									for (int k = 0; k < MapLevelCount; k++)
									{
										if (levelFullRenderers[k].Length > 0)
										{
											tooDetailedTiles[k] = GetPerfectTile(tile, k + 1, forceValid, out state);
											if (tooDetailedTiles[k] == null)
											{
												// A level whose future returned None is not retried
												// here; its tile then counts as missing.
												if (asyncLevelCaches[k] == null || asyncLevelCaches[k].Value != LevelCacheState.None)
												{
													// wait for caching if necessary
													tooDetailedTiles[k] = GetPerfectTile(tile, k + 1, forceValid, out state);
													// Until the tile exists, all tiles still missing at
													// this level are rendered synchronously; a None
													// result, or cancellation, ends the composition with
													// None.
													while (tooDetailedTiles[k] == null)
													{
														List<TileDescription> stillToBeCached = new List<TileDescription>();
														foreach (var tile2 in tiles)
														{
															using (var bmp = GetPerfectTile(tile2, k + 1, forceValid, out _))
															{
																if (bmp == null)
																	stillToBeCached.Add(tile2);
															}
														}
														var stateNext = CacheTiles(stillToBeCached, k + 1, levelFullRenderers[k], safeGeoDistance, overlapManager, forceValid);
														if (PrioritizableThreadPool.IsCancelled)
															stateNext = LevelCacheState.None;
														if (stateNext == LevelCacheState.None)
															return LevelCacheState.None; // as usual since tran is committed in finally block
														tooDetailedTiles[k] = GetPerfectTile(tile, k + 1, forceValid, out state);
													}
												}
											}
											if (tooDetailedTiles[k] != null)
											{
												g.DrawImageUnscaled(tooDetailedTiles[k], new Point(0, 0));
												validTiles &= state == LevelCacheState.Complete;
											}
											else
												validTiles = false;
										}
									}
								}
								// write displayrectangle to layeringcache
								CachedTile ct = new CachedTile(tile.Projection, tile.Transformation, tile.LDC, 0);
								ct.Valid = validTiles;
								// The composite goes into the store at level 0 and into the
								// quadtree.
								ulong ci = _drawCache.WriteToCache(rTile, _map, tile.TileId, ct);
								AddToTree(tile.TileId, ci);
								// A redraw of the tile's layout area is requested only when the
								// tile was made for the map's current rotation, scale and
								// projection without tilt.
								if (tile.Transformation.RotationAngle.Equals(_map.Transformation.RotationAngle)
									&& _map.Transformation.TiltAxisAngle == 0.0
									&& tile.Transformation.XScaleFactor == _map.Transformation.XScaleFactor
									&& tile.Projection.Equals(_map.Projection))
								{
									var layoutRectF = GetLayoutTile(_map.Transformation.ApplyForward(new PointD(0, 0)), tile.LayoutSize, tile.TileId.X, tile.TileId.Y);
									_map.ManagedPage.FireRedrawNeeded(new RECTANGLE(layoutRectF), false);
								}
							}
							finally
							{
								foreach (Bitmap tooDetailedTile in tooDetailedTiles)
									if (tooDetailedTile != null)
										tooDetailedTile.Dispose();
							}
						}
						finally { rTile.Dispose(); }
					}
					DateTime end = DateTime.UtcNow;
					System.Diagnostics.Trace.WriteLine("gesamt: " + (end - start));
				}
				catch { ((Layout)_map.Layout).RollbackTransaction(); throw; }
				finally { ((Layout)_map.Layout).CommitTransaction(); }
				if (!validTiles)
					return LevelCacheState.WithoutLabels;
				return LevelCacheState.Complete;
			}

			/// <summary>
			/// Renders all given tiles in one DrawManager pass over their combined rectangle, then
			/// cuts out each tile's pixel rectangle and stores it. Returns None when cancelled or
			/// when overlap data could not be obtained.
			/// </summary>
			private LevelCacheState CacheTilesByDrawing(List<TileDescription> tiles, int mapLevel, KeyValuePair<IBackendRenderer, MapMixin>[] renderers, int safeGeoDistance,
				OverlapFutureManager overlapManager, bool forceValid)
			{
				if (tiles.Count == 0)
					return LevelCacheState.Complete;
				// The current transaction is saved here and restored in finally, as a new one is
				// started for the read locks.
				Transaction oldTransaction = Backend.CurrentTransaction;
				Transaction ta = ((Layout)_map.Owner).StartAndGetTransaction(null);
				try
				{
					foreach (var renderer in renderers)
					{
						var backendRenderer = renderer.Key;
						if (backendRenderer != null)
							((Layer)backendRenderer.MapLayer.Layer).ReadLock(ta);
					}
					((Layout)_map.Owner).ReadLock(ta);
					// Layout and pixel bounding boxes of all tiles; the new display context maps
					// one onto the other.
					RectF layoutBoundingBox = tiles[0].LayoutRectangle;
					RECTANGLE pixelBoundingBox = tiles[0].PixelRectangle;
					for (int i = 1; i < tiles.Count; i++)
					{
						layoutBoundingBox = layoutBoundingBox.CombineL(tiles[i].LayoutRectangle);
						pixelBoundingBox = pixelBoundingBox.CombineP(tiles[i].PixelRectangle);
					}
					LayoutDisplayContext ldc = new LayoutDisplayContext();
					ldc.Init(layoutBoundingBox, pixelBoundingBox, tiles[0].LDC.AspectRatio);

					using (DrawManager dm = new DrawManager(ldc, pixelBoundingBox.AbsWidth, pixelBoundingBox.AbsHeight, 96.0f, Backend.CacheManager, true))
					{
						// DrawManager.Cancelled has to be adjusted in this case
						if (PrioritizableThreadPool.OnPool)
						{
							// While drawing, aborting the task cancels the draw manager as well as
							// the overlap futures.
							var myId = PrioritizableThreadPool.MyID;
							PrioritizableThreadPool.RegisterAbortDelegate(myId, () =>
							{
								dm.Cancelled = true;
								overlapManager.FinishAllFutures();
							});
						}
						dm.Transformation = tiles[0].Transformation;
						dm.Projection = tiles[0].Projection;
						dm.ReferencePoint = _map.CentralPoint;
						dm.EffectiveMapRectangle = new RECTANGLE(layoutBoundingBox);
						// as Map.Draw clips to the map: the label renderers draw only the labels inside this clip
						dm.SetInternalLayoutClip(dm.EffectiveMapRectangle);
						dm.SetMainPixelClip(new RECTANGLE(0, 0, pixelBoundingBox.AbsWidth, pixelBoundingBox.AbsHeight));
						// Geographic box of the rendered area, used to leave out layers far away.
						var geoBox = tiles[0].Projection.Unproject(tiles[0].Transformation.ApplyBackward(layoutBoundingBox, true));
						var specificRenderers = ReduceToNecessaryRenderers(renderers, geoBox);
						bool labelsValid = true;
						var buffer = dm.CreateBuffer();
						try
						{
							if (!DoDraw(dm, buffer, specificRenderers, geoBox, safeGeoDistance, overlapManager, layoutBoundingBox, false, out labelsValid))
							{
								// cancelled
								return LevelCacheState.None;
							}
						}
						finally { if (buffer != null) buffer.Dispose(); }

						if (!dm.Cancelled)
						{
							using (Bitmap bmp = dm.Result)
							{
								ThreadSync.Enter(_calculatingViews);
								try
								{
									// Re-reads this task's view level, since splitting or merging
									// may have shifted it while drawing; -1 means the level was
									// merged away and nothing is stored.
									if (PrioritizableThreadPool.OnPool)
									{
										ulong id = PrioritizableThreadPool.MyID;
										foreach (var cvd in _calculatingViews)
											if (cvd.TaskID == id)
												mapLevel = cvd.View.MapLevel;
									}
								}
								finally { ThreadSync.Exit(_calculatingViews); }
								if (mapLevel >= 0)
								{
									foreach (var tile in tiles)
									{
										// adjust and draw blocked-off drawing
										CachedTile ct = new CachedTile(tile.Projection, tile.Transformation, tile.LDC, mapLevel);
										ct.Valid = labelsValid;
										// Offset of the tile inside the combined bitmap.
										Rectangle drawRect = new Rectangle(tile.PixelRectangle.Left - pixelBoundingBox.Left, tile.PixelRectangle.Top - pixelBoundingBox.Top,
											tile.PixelRectangle.AbsWidth, tile.PixelRectangle.AbsHeight);
										using (Bitmap bmp2 = bmp.Clone(drawRect, bmp.PixelFormat))
										{
											ulong cacheItem = _drawCache.WriteToCache(bmp2, _map, tile.TileId, ct);
											AddToTree(tile.TileId, cacheItem);
										}
									}
								}
							}
							// Freshly drawn level-0 tiles for the current view trigger a redraw of
							// the whole map.
							if (mapLevel == 0)
							{
								if (tiles[0].Transformation.RotationAngle.Equals(_map.Transformation.RotationAngle)
									&& _map.Transformation.TiltAxisAngle == 0.0
									&& tiles[0].Transformation.XScaleFactor == _map.Transformation.XScaleFactor
									&& tiles[0].Projection.Equals(_map.Projection))
								{
									_map.ManagedPage.FireRedrawNeeded(_map.EffectiveRectangle, false);
								}
							}
							return labelsValid ? LevelCacheState.Complete : LevelCacheState.WithoutLabels;
						}
					}
				}
				finally
				{
					// Once drawing is over, a delegate that only finishes overlap futures is
					// registered for aborts.
					if (PrioritizableThreadPool.OnPool)
					{
						var taskId = PrioritizableThreadPool.MyID;
						PrioritizableThreadPool.RegisterAbortDelegate(taskId, () => overlapManager.FinishAllFutures());
					}
					// A failed commit is rolled back; errors from the rollback are ignored.
					try { ((Layout)_map.Owner).CommitTransaction(); }
					catch
					{
						try { ((Layout)_map.Owner).RollbackTransaction(); }
						catch (Exception) { }
					}
					Backend.CurrentTransaction = oldTransaction;
				}
				// Reached when the draw manager was cancelled.
				return LevelCacheState.None;
			}

			/// <summary>
			/// Keeps renderers whose layer's bounding box, grown by 20% of the geographic distance
			/// across its diagonal, overlaps geoBox; renderers without a layer are dropped.
			/// </summary>
			private static KeyValuePair<IBackendRenderer, MapMixin>[] ReduceToNecessaryRenderers(KeyValuePair<IBackendRenderer, MapMixin>[] renderers, BoundingBox geoBox)
			{
				var ret = new List<KeyValuePair<IBackendRenderer, MapMixin>>();
				foreach (KeyValuePair<IBackendRenderer, MapMixin> renderer in renderers)
				{
					if (renderer.Key == null || renderer.Key.MapLayer == null || renderer.Key.MapLayer.Layer == null)
						continue;
					var bbBigger = renderer.Key.MapLayer.Layer.BoundingBox;
					var p1 = new System.Drawing.Point(bbBigger.West, bbBigger.South);
					var p2 = new System.Drawing.Point(bbBigger.East, bbBigger.North);
					float dist = GeometryTools.GeoDistance(p1, p2);
					bbBigger.ExtendBuffer(dist * .2f);
					if (geoBox.Overlaps(bbBigger))
						ret.Add(renderer);
				}
				return ret.ToArray();
			}

			/// <summary>
			/// Scales the portion of a larger tile's bitmap that covers a smaller tile up to
			/// targetSize. Starting from the target rectangle, each level up doubles it away from
			/// the portion's position, giving where the whole source image lands. Example: portion
			/// level 0 (1, 0) of a level 1 tile: X is odd so the rectangle grows left, Y is even so
			/// it grows up, and the source is drawn at twice size with the portion as the visible
			/// lower right quarter.
			/// </summary>
			private Bitmap CutTile(Bitmap bmp, TileId completeId, TileId portionId, Size targetSize)
			{
				var target = new Bitmap(targetSize.Width, targetSize.Height, bmp.PixelFormat);
				// Beyond 10 levels, a factor of 1024, a blank bitmap is returned.
				if (completeId.Level - portionId.Level > 10)
					return target;
				RectF rect = new RectF(0, 0, targetSize.Width, targetSize.Height);
				// source size = complete size
				for (int curLevel = portionId.Level + 1; curLevel <= completeId.Level; curLevel++)
				{
					int subTileBit = curLevel - portionId.Level - 1;
					int subTileX = portionId.X >> subTileBit;
					int subTileY = portionId.Y >> subTileBit;
					if (subTileX % 2 == 0)
						rect.Right += rect.AbsWidth;
					else
						rect.Left -= rect.AbsWidth;
					if (subTileY % 2 == 0)
						rect.Top -= rect.AbsHeight;
					else
						rect.Bottom += rect.AbsHeight;
				}
				using (Graphics g = Graphics.FromImage(target))
				{
					// Nearest neighbour keeps scaled pixels sharp instead of blurring them.
					g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
					g.DrawImage(bmp, rect.RectangleP);
				}
				return target;
			}

			/// <summary>
			/// Draws the painting icon 24 pixels up and left of the tile's centre and returns the
			/// tile unchanged.
			/// </summary>
			private TileDescription DrawDrawingHint(DrawManager drawManager, TileDescription tile)
			{
				Point pixelOffset = new Point((tile.PixelRectangle.Left + tile.PixelRectangle.Right) / 2, (tile.PixelRectangle.Top + tile.PixelRectangle.Bottom) / 2);
				pixelOffset.X -= 24;
				pixelOffset.Y -= 24;
				using (var icon = new MemoryStream(_drawCache._paintingIcon, false))
				{
					drawManager.DrawPixelImage(icon, pixelOffset, 255, Color.Transparent, Color.Red, Color.Red);
				}
				return tile;
			}

			/// <summary>
			/// Even levels, including 0, get priority 70; odd levels get 50.
			/// </summary>
			private static int GetPriority(int mapLevel)
			{
				if (mapLevel % 2 == 0)
					// full-resolution caching has things drawn behind
					return 50 + 20;
				else
					// split level tiles have much priority since they occur behind the movedItems as well
					return 30 + 20;
			}

			/// <summary>
			/// Selects the renderers whose current map level equals mapLevel, using the mixin's
			/// level for mixin-drawn renderers and the map layer's level otherwise; label renderers
			/// are looked up with the label flag.
			/// </summary>
			private KeyValuePair<IBackendRenderer, MapMixin>[] CreateRendererList(int mapLevel, KeyValuePair<IBackendRenderer, MapMixin>[] renderers)
			{
				var ret = new List<KeyValuePair<IBackendRenderer, MapMixin>>();
				foreach (var kvp in renderers)
				{
					if (kvp.Key == null)
						continue;
					int level;
					if (kvp.Value != null)
						// draw via mixin
						level = GetCurrentMapLevel(kvp.Value, kvp.Key is Renderers.LabelRenderer);
					else
						// draw free layer
						level = GetCurrentMapLevel(kvp.Key.MapLayer as MapLayer, kvp.Key is Renderers.LabelRenderer);
					if (level == mapLevel)
						ret.Add(kvp);
				}
				return ret.ToArray();
			}

			/// <summary>
			/// Draws the renderers in order into drawManager. The first label renderer fetches
			/// overlap data for every overlap tile of overlapRectangle; when overlaps may be
			/// skipped and one is not ready, labelsValid becomes false and all label renderers are
			/// left out. Returns false when an overlap could not be computed.
			/// </summary>
			private bool DoDraw(DrawManager drawManager, DrawManagerBuffer dmBuffer, KeyValuePair<IBackendRenderer, MapMixin>[] renderers, BoundingBox geoBox, int safeGeoDistance,
				OverlapFutureManager overlapManager, RectF overlapRectangle, bool directDraw, out bool labelsValid)
			{
				labelsValid = true;
				List<Dictionary<IBackendRenderer, MapLayerOverlapData>> overlaps = null;
				foreach (var kvp in renderers)
				{
					var renderer = kvp.Key;
					if (renderer == null)
						continue;
					var mapLayer = renderer.MapLayer as MapLayer;
					if (drawManager.Cancelled)
						break;
					Layer layer = (Layer)mapLayer.Layer;
					// Layers tagged with the backdrop domain are drawn with feedback off.
					if (layer.Metadata.ContainsKey("LayerDomain") && layer.Metadata["LayerDomain"].Equals("Backdrop")) 
					{
						drawManager.FeedbackEnabled = false;
					}
					else
					{
						drawManager.FeedbackEnabled = true;
					}
					drawManager.SkinItem = Map.SelectSkinItem(kvp.Value, mapLayer);

					if (renderer is Renderers.LabelRenderer)
					{
						// draw labels once when they are available
						if (labelsValid)
						{

							layer.ReadLock();
							if (overlaps == null)
							{
								overlaps = new List<Dictionary<IBackendRenderer, MapLayerOverlapData>>();
								foreach (var rect in GetOverlapTiles(drawManager.Projection, drawManager.Transformation, overlapRectangle))
								{
									Dictionary<IBackendRenderer, MapLayerOverlapData> overlap = null;
									if (!overlapManager.Skippable || overlapManager.IsAvailable(rect))
										overlap = overlapManager.GetMapOverlapData(rect);
                                    else
                                    {
                                        labelsValid = false;
                                        break;
                                    }
									if (overlap == null)
									{
										drawManager.FeedbackEnabled = true;
										return false; // drawing not possible (inifinite loop etc.)
									}
									overlaps.Add(overlap);
								}
                                if (!labelsValid)
                                    // overlaps for mixins not properly computed
                                    continue;
							}
							MapLayerOverlapData data = null;
							if (overlaps != null)
							{
								// A renderer's data from several overlap tiles is merged into the
								// first one found.
								foreach (var overlap in overlaps)
								{
									if (overlap.ContainsKey(renderer) && overlap[renderer] != null)
									{
										if (data == null)
											data = overlap[renderer];
										else
											data.Merge(overlap[renderer]);
									}
								}
							}

							((Renderers.LabelRenderer)renderer).Draw(geoBox, drawManager, dmBuffer, safeGeoDistance, data);
						}
					}
					else
					{
						layer.ReadLock();
						drawManager.LayerType = layer.Type;
						renderer.Draw(geoBox, drawManager, dmBuffer, safeGeoDistance, null);
					}
				}
				// Feedback is switched back on for later drawing on the same manager.
				drawManager.FeedbackEnabled = true;
				return true;
			}

			/// <summary>
			/// Removes tiles in the item's area: at the item's level, possibly after splitting it
			/// out, at lower levels when the item takes part in overlap control, and at level 0,
			/// which includes every level. A tilted map invalidates everything.
			/// </summary>
			internal void Invalidate(MapItem mi, RectF rect, bool changed, bool label)
			{
				if (_map.TiltAngle != 0)
				{
					Invalidate();
					return;
				}
				RectF mapRect = _map.Transformation.ApplyBackward(rect, true);
				bool globalOverlap;
				int mapLevel = GetMapLevel(mi, label, changed, out globalOverlap);
				Invalidate(mapLevel, mapRect, _map.Projection, _map.Transformation.RotationAngle);
				if (globalOverlap)
				{
					// For odd levels every lower level is cleared; for a split layer's level only
					// when its split flag is set and that layer uses overlap control.
					for (int backgroundLevel = mapLevel - 1; backgroundLevel > 0; backgroundLevel--)
					{
						if (mapLevel % 2 == 1)
							Invalidate(backgroundLevel, mapRect, _map.Projection, _map.Transformation.RotationAngle);
						else
						{
							var split = _mapLevelSplits[mapLevel / 2 - 1];
							bool decaying = split.Value;
							if (decaying && OverlapControl(_mapLevelSplits[mapLevel / 2 - 1].Key))
								Invalidate(backgroundLevel, mapRect, _map.Projection, _map.Transformation.RotationAngle);
						}
					}
				}
				if (mapLevel != 0)
					Invalidate(0, mapRect, _map.Projection, _map.Transformation.RotationAngle);
			}

			/// <summary>
			/// A moved item invalidates its label level and, unless only its label moved, its
			/// drawing level too.
			/// </summary>
			internal void ItemMoved(MapItem mi, bool labelOnly)
			{
				if (labelOnly)
					InvalidateMoved(mi, true);
				else
				{
					InvalidateMoved(mi, false);
					InvalidateMoved(mi, true);
				}
			}

			/// <summary>
			/// Forgets the item's cached level and mixin mappings, clears level 0 entirely if the
			/// item was there, and for a split layer merges its split away before invalidating the
			/// whole plane through Invalidate.
			/// </summary>
			private void InvalidateMoved(MapItem mi, bool label)
			{
				var key = new KeyValuePair<MapItem, bool>(mi, label);
				_mlLevels.Remove(key);
				if (mi is MapMixin)
				{
					var toBeRemoved = new List<MapLayer>();
					foreach (var kvp in _mlMixins)
					{
						if (kvp.Value == mi)
							toBeRemoved.Add(kvp.Key);
					}
					foreach (var ml in toBeRemoved)
						_mlMixins.Remove(ml);
				}

				int mapLevel = GetCurrentMapLevel(mi, label);
				if (mapLevel == 0)
					Invalidate(0, new RectF(float.NegativeInfinity, float.PositiveInfinity, float.PositiveInfinity, float.NegativeInfinity), _map.Projection, _map.Transformation.RotationAngle);
				if (mapLevel <= 0)
					return;
				if (mapLevel % 2 == 0)
				{
					// named movable level, remove tile split
					var kvp = _mapLevelSplits[mapLevel / 2 - 1];
					var key2 = new KeyValuePair<MapItem, bool>(kvp.Key, kvp.Value);
					_mlLevels.Remove(key2);
					MergeMapLevel(mapLevel);
					mapLevel--;
				}
				Invalidate(mi, new RectF(float.NegativeInfinity, float.PositiveInfinity, float.PositiveInfinity, float.NegativeInfinity), false, label);
			}

			/// <summary>
			/// Merges even level mapLevel and its two neighbours into mapLevel-1 and moves higher
			/// levels down by 2, in cached levels, running views and stored tiles; stored tiles of
			/// the merged levels are deleted, and their tasks cancelled after the lock is released.
			/// Example: mapLevel 2 folds levels 1, 2 and 3 into 1, and level 5 becomes 3.
			/// </summary>
			private void MergeMapLevel(int mapLevel)
			{
				ulong[] copy;
				ThreadSync.Enter(_calculatingViews);
				try
				{
					int splitIndex = mapLevel / 2 - 1;
					if (splitIndex < 0 || splitIndex >= _mapLevelSplits.Count)
						return;
					var newMLLevels = new Dictionary<KeyValuePair<MapItem, bool>, int>();
					foreach (var kvp in _mlLevels)
					{
						if (kvp.Value < mapLevel - 1)
							newMLLevels[kvp.Key] = kvp.Value;
						else if (kvp.Value > mapLevel + 1)
							newMLLevels[kvp.Key] = kvp.Value - 2;
						else
							newMLLevels[kvp.Key] = mapLevel - 1;
					}
					_mlLevels = newMLLevels;
					copy = CollapseCalculatingMapLevels(mapLevel - 1, mapLevel + 1);
					_drawCache.CollapseMapLevels(_map, mapLevel - 1, mapLevel + 1);
					_mapLevelSplits.RemoveAt(splitIndex);
					_lastInvalidated.RemoveAt(splitIndex);
				}
				finally { ThreadSync.Exit(_calculatingViews); }
				foreach (ulong cviewId in copy)
					CancelItemAndChildren(cviewId, false);
			}

			/// <summary>
			/// Views in [from, to] get level -1 and are returned for cancelling; views above to
			/// shift down by to - from. With from &gt; to nothing matches and views above to shift
			/// up by from - to, which ActivateAndGetMapLevel uses.
			/// </summary>
			private ulong[] CollapseCalculatingMapLevels(int from, int to)
			{
				List<ulong> taskIds = new List<ulong>();
				List<CalculatingViewData> cvds = new List<CalculatingViewData>();
				ThreadSync.Enter(_calculatingViews);
				try
				{
					foreach (var cvd_ in _calculatingViews)
					{
						var cvd = cvd_;		/* cannot modify readonly properties via a reference */
						if (cvd.View.MapLevel >= from && cvd.View.MapLevel <= to)
						{
							taskIds.Add(cvd.TaskID);
							var newCVD = cvd;
							newCVD.View.MapLevel = -1;
							cvds.Add(newCVD);
						}
						else if (cvd.View.MapLevel > to)
						{
							var newCVD = cvd;
							newCVD.View.MapLevel -= (to - from);
							cvds.Add(newCVD);
						}
						else
							cvds.Add(cvd);
					}
					_calculatingViews.Clear();
					_calculatingViews.AddRange(cvds);
				}
				finally { ThreadSync.Exit(_calculatingViews); }
				return taskIds.ToArray();
			}

			/// <summary>
			/// globalOverlap tells whether the item takes part in overlap control. A changed layer
			/// is given its own split level; without splits everything is at level 0; otherwise the
			/// item's current level is returned.
			/// </summary>
			private int GetMapLevel(MapItem mapItem, bool label, bool changed, out bool globalOverlap)
			{
				globalOverlap = OverlapControl(mapItem);
				if (mapItem is MapLayer && changed)
					// an earlier edit may have removed its decaying level already - probably because
					// we just clicked it into existence.
					return ActivateAndGetMapLevel((MapLayer)mapItem, label);
				if (_mapLevelSplits.Count == 0)
					// no splits, nothing decays yet
					return 0;
				// either places or decaying level requested - just return level
				return GetCurrentMapLevel(mapItem, label);
			}

			/// <summary>
			/// Returns -1 for null or unknown items. A split layer with the matching label flag
			/// gets 2i+2; other items get a level from their position in the map's item list, each
			/// split passed adding 2. Example: with splits at positions 2 and 5, items 0 and 1 get
			/// level 1, items 3 and 4 level 3, later ones level 5. Levels found on the way are
			/// cached in _mlLevels.
			/// </summary>
			private int GetCurrentMapLevel(MapItem mapItem, bool label)
			{
				if (mapItem == null)
					return -1;
				var key = new KeyValuePair<MapItem, bool>(mapItem, label);
				if (_mlLevels.ContainsKey(key))
					return _mlLevels[key];
				// for MapLayers, search for mapLayerSplit first
				if (mapItem is MapLayer)
					for (int i = 0; i < _mapLevelSplits.Count; i++)
					{
						var m1 = _mapLevelSplits[i];
						if (m1.Key == mapItem)
						{
							var m2 = _mapLevelSplits[i];
							if (m2.Value == label)
							{
								// poor mans cache update
								_mlLevels[key] = 2 * i + 2;
								return _mapLevelSplits[i].Key == mapItem ? 2 * i + 2 : 2 * i + 1;
							}
						}
					}

				// idea: iterate over list of current layers
				var mlList = _map.GetMapItemList();
				int[] splits = new int[_mapLevelSplits.Count];
				for (int i = 0; i < splits.Length; i++)
				{
					var m1 = _mapLevelSplits[i];
					var pair = new KeyValuePair<MapItem, bool>(m1.Key, _mapLevelSplits[i].Value);
					splits[i] = mlList.IndexOf(pair);
				}
				int curmapLevel = 1;
				int curSplitIndex = 0;
				for (int i = 0; i < mlList.Count; i++)
				{
					if (curSplitIndex < splits.Length && i == splits[curSplitIndex])
					{
						curmapLevel += 2;
						curSplitIndex++;
					}
					else
					{
						_mlLevels[mlList[i]] = curmapLevel;
						var toCheck = mlList[i];
						if ((object)toCheck.Key == mapItem && mlList[i].Value == label)
							return curmapLevel;
					}
				}
				return -1;
			}

			/// <summary>
			/// Gives a layer its own split level unless it has one. Its odd level 2k+1 is split:
			/// levels above move up by 2 in cached levels, running views and stored tiles, the old
			/// level is cleared, and the split is inserted at index k with level 2k+2. Example:
			/// with no splits, a layer at level 1 becomes level 2, and items after it later resolve
			/// to level 3.
			/// </summary>
			private int ActivateAndGetMapLevel(MapLayer ml, bool label)
			{
				ThreadSync.Enter(_calculatingViews);
				try
				{
					for (int i = 0; i < _mapLevelSplits.Count; i++)
					{
						var m = _mapLevelSplits[i];
						if (m.Key == ml && _mapLevelSplits[i].Value == label)
							return 2 * i + 2;
					}
					var pair = new KeyValuePair<MapLayer, bool>(ml, label);
					int splitPoint = GetCurrentMapLevel(ml, label);
					int splitIndex = splitPoint / 2;
					var newMLLevels = new Dictionary<KeyValuePair<MapItem, bool>, int>();
					foreach (var kvp in _mlLevels)
					{
						// Entries at the split level are dropped and recomputed lazily, as they
						// may end up on either side.
						if (kvp.Value < splitPoint)
							newMLLevels[kvp.Key] = kvp.Value;
						else if (kvp.Value > splitPoint)
							newMLLevels[kvp.Key] = kvp.Value + 2;
					}
					_mlLevels = newMLLevels;
					Invalidate(2 * splitIndex + 1, new RectF(float.NegativeInfinity, float.PositiveInfinity, float.PositiveInfinity, float.NegativeInfinity), _map.Projection, _map.Transformation.RotationAngle);
					CollapseCalculatingMapLevels(2 * splitIndex + 3, 2 * splitIndex + 1);
					// Stored tiles move from the top level downward so that a moved tile is not
					// moved again.
					for (int curLevel = MapLevelCount; curLevel >= 2 * splitIndex + 2; curLevel--)
						_drawCache.AdjustMapLevel(_map, (curLevel), (curLevel + 2));
					_mapLevelSplits.Insert(splitIndex, pair);
					_lastInvalidated.Insert(splitIndex, DateTime.UtcNow);
					return 2 * splitIndex + (2);
				}
				finally { ThreadSync.Exit(_calculatingViews); }
			}

			/// <summary>
			/// Cancels running views of the level that conflict with the area (other projection or
			/// rotation, or overlapping it), then deletes stored tiles of the level overlapping it
			/// from store and quadtree. For a split level it refreshes the split's invalidation
			/// time, which keeps MergeStaleLevels from merging it.
			/// </summary>
			private void Invalidate(int mapLevel, RectF mapRect, IProjection projection, double rotationAngle)
			{
				List<ulong> removeIds = new List<ulong>();
				ThreadSync.Enter(_calculatingViews);
				try
				{
					foreach (var cvd_ in _calculatingViews.ToArray())
					{
						var cvd = cvd_;
						if (cvd.View.MapLevel == mapLevel)
						{
							if (!cvd.View.Projection.Equals(projection) || cvd.View.RotationAngle != rotationAngle || Overlaps(mapRect, cvd.TileId, rotationAngle))
								removeIds.Add(cvd.TaskID);
						}
					}
				}
				finally { ThreadSync.Exit(_calculatingViews); }

				foreach (ulong id in removeIds)
					CancelItemAndChildren(id, false);
				foreach (var kvp in GetCachedTiles())
				{
					CachedTile? cachedTile = _drawCache.GetCachedTile(kvp.Value);
					if (cachedTile.HasValue)
					{
						int tileMapLevel = cachedTile.Value.MapLevel;
						if (mapLevel == tileMapLevel && Overlaps(mapRect, kvp.Key, rotationAngle))
						{
							_drawCache.RemoveFromCache(kvp.Value);
							Remove(kvp.Key, kvp.Value);
						}
					}
				}
				// map level >= 2
				if (mapLevel != 0 && mapLevel % 2 == 0)
				{
					int splitNumber = mapLevel / 2 - 1;
					_lastInvalidated[splitNumber] = DateTime.UtcNow;
				}
			}

			/// <summary>
			/// Does nothing while the oldest split was invalidated less than a minute ago;
			/// otherwise merges the oldest split while more than four splits exist or the oldest is
			/// at least five minutes old. Example: splits invalidated 3 and 6 minutes ago: the
			/// 6-minute one is merged, then the loop stops since the other is younger than five
			/// minutes.
			/// </summary>
			private void MergeStaleLevels()
			{
				if (_mapLevelSplits.Count == 0)
					return;
				DateTime now = DateTime.UtcNow;
				DateTime oldest = now;
				int oldestIndex = 0;
				GetOldestSplit(out oldestIndex, out oldest);
				if (oldest + MINIMUM_ACTIVE_LEVEL_AGE > now)
					return;
				// do not keep more than X levels, and merge levels that are at least 5 minutes old
				while (_mapLevelSplits.Count > MAX_ACTIVE_LEVEL_COUNT || oldest + ACTIVE_LEVEL_STALE_AFTER <= now)
				{
					int mapLevel = oldestIndex * 2 + 2;
					MergeMapLevel(mapLevel);
					GetOldestSplit(out oldestIndex, out oldest);
				}
			}

			/// <summary>
			/// Gives index 0 and the current time when there are no splits.
			/// </summary>
			private void GetOldestSplit(out int oldestIndex, out DateTime oldestAge)
			{
				oldestIndex = 0;
				oldestAge = DateTime.UtcNow;
				for (int i = 0; i < _lastInvalidated.Count; i++)
				{
					var cur = _lastInvalidated[i];
					if (cur < oldestAge)
					{
						oldestAge = cur;
						oldestIndex = i;
					}
				}
			}

			/// <summary>
			/// Tests a tile against a rectangle in unrotated map coordinates: the tile is a square
			/// of edge 2^Level, and each shape is turned into the other's frame, with both tests
			/// required to intersect.
			/// </summary>
			private static bool Overlaps(RectF mapRect, TileId tileId, double rotationAngle)
			{
				// determine orignal-rotation rect of this tile
				double size = Math.Pow(2, tileId.Level);
				RectF originalRect = new RectF(tileId.X * size, (tileId.Y + 1) * size, (tileId.X + 1) * size, tileId.Y * size);
				// the whole plane (infinite bounds) overlaps every tile; turned, its bounds would be NaN
				if (float.IsInfinity(mapRect.Left) && float.IsInfinity(mapRect.Right))
					return true;
				Transformation t = new Transformation(new PointF(0, 0), 1, 1, rotationAngle, 0, 0, new PointF(0, 0), 1);
				// avoid rotations of empty sets (there seem to be severe numeric problems here
				// for some reason when contradictory rotations are applied after each other)
				if (originalRect.IntersectsL(t.ApplyForward(mapRect, true)))
					return t.ApplyBackward(originalRect, true).IntersectsL(mapRect);
				else
					return false;
			}

			// Temporarilly deactivate tiles and cached items
			internal void Invalidate()
			{
				// Clears all cached levels and invalidates every level over the whole plane.
				_mlLevels.Clear();
				RectF completeMap = new RectF(float.NegativeInfinity, float.PositiveInfinity, float.PositiveInfinity, float.NegativeInfinity);
				for (int i = 0; i <= MapLevelCount; i++)
					Invalidate(i, completeMap, _map.Projection, _map.Transformation.RotationAngle);
			}

			/// <summary>
			/// Cancels and joins all tasks, removes all tiles from the store and resets the four
			/// quadtree roots.
			/// </summary>
			internal void DeleteAll()
			{
				CancelAll(null, true);
				foreach (var kvp in GetCachedTiles())
					_drawCache.RemoveFromCache(kvp.Value);
				_tileQuadTree[1, 1] = (_tileQuadTree[1, 0] = (_tileQuadTree[0, 1] = _tileQuadTree[0, 0] = null));
			}

			internal void Remove(TileId tileId, ulong cacheIndex)
			{
				RemoveFromTree(tileId, cacheIndex);
			}

			/// <summary>
			/// True if a level-0 tile exists for the map's current projection object and rotation,
			/// the tiles GetXmlCache writes.
			/// </summary>
			internal bool HasXmlCache()
			{
				foreach (var kvp in GetCachedTiles())
				{
					CacheItem item = _drawCache.GetCacheItem(kvp.Value);
					if (item != null)
					{
						CachedTile ct = item.CachedTile;
						if (ct.MapLevel == 0 && (object)ct.Projection == (object)_map.Projection && ct.RotationAngle == _map.RotationAngle)
							return true;
					}
				}
				return false;
			}

			/// <summary>
			/// Writes one item per such tile with its tile id, view parameters, image layout and
			/// the compressed bytes in base64, in the form AddXmlCache reads.
			/// </summary>
			internal void GetXmlCache(XmlElement drawCacheElement)
			{
				foreach (var kvp in GetCachedTiles())
				{
					CacheItem item = _drawCache.GetCacheItem(kvp.Value);
					if (item == null)
						continue;
					CachedTile ct = item.CachedTile;
					if (ct.MapLevel == 0 && (object)ct.Projection == (object)_map.Projection && ct.RotationAngle == _map.RotationAngle)
					{
						XmlElement itemElement = drawCacheElement.OwnerDocument.CreateElement("item");
						itemElement.SetAttribute("tileLevel", XmlTools.Format(kvp.Key.Level));
						itemElement.SetAttribute("tileX", XmlTools.Format(kvp.Key.X));
						itemElement.SetAttribute("tileY", XmlTools.Format(kvp.Key.Y));
						itemElement.SetAttribute("projection", XmlTools.ConvertProjectionCode(ct.Projection.ProjectionCode));
						itemElement.SetAttribute("rotationAngle", XmlTools.Format(ct.RotationAngle));
						itemElement.SetAttribute("scale", XmlTools.Format(ct.TransformationScale));
						itemElement.SetAttribute("ldcScale", XmlTools.Format(ct.LdcXScale));
						itemElement.SetAttribute("width", XmlTools.Format(item.ImageSize.Width));
						itemElement.SetAttribute("height", XmlTools.Format(item.ImageSize.Height));
						itemElement.SetAttribute("compressedLength", XmlTools.Format(item.Length));
						itemElement.SetAttribute("uncompressedLength", XmlTools.Format(item.UncompressedLength));
						itemElement.SetAttribute("stride", XmlTools.Format(item.Stride));
						byte[] data = _drawCache.ReadRaw(kvp.Value);
						XmlText text = drawCacheElement.OwnerDocument.CreateTextNode(Convert.ToBase64String(data));
						itemElement.AppendChild(text);
						drawCacheElement.AppendChild(itemElement);
					}
				}
			}

			/// <summary>
			/// Restores exported tiles as level-0 entries marked not valid, so they serve as views
			/// without labels until redrawn. Items with inconsistent sizes are skipped, as are
			/// items that fail to parse.
			/// </summary>
			internal void AddXmlCache(XmlElement drawCacheElement)
			{
				foreach (XmlElement itemElement in drawCacheElement.SelectNodes("item"))
				{
					TileId tileId = new TileId(XmlTools.ParseIntAttribute(itemElement, "tileLevel", 0), XmlTools.ParseIntAttribute(itemElement, "tileX", 0), XmlTools.ParseIntAttribute(itemElement, "tileY", 0));
					CacheItem ci = new CacheItem();
					ci.TileId = tileId;
					ci.Map = _map;
					// Level int.MinValue marks this as a tile entry matching no overlap key.
					ci.OverlapId.OverlapTileID.Level = int.MinValue;
					ci.CachedTile.Projection = Backend.CreateProjection_Static(XmlTools.ConvertProjectionCode(XmlTools.GetStringAttribute(itemElement, "projection", "")));
					ci.CachedTile.RotationAngle = XmlTools.ParseDoubleAttribute(itemElement, "rotationAngle", 0);
					ci.CachedTile.TransformationScale = XmlTools.ParseDoubleAttribute(itemElement, "scale", 0);
					ci.CachedTile.LdcXScale = XmlTools.ParseDoubleAttribute(itemElement, "ldcScale", 0);
					ci.CachedTile.MapLevel = 0;
					ci.CachedTile.Valid = false;
					ci.ImageSize.Width = XmlTools.ParseIntAttribute(itemElement, "width", 0);
					ci.ImageSize.Height = XmlTools.ParseIntAttribute(itemElement, "height", 0);
					ci.Length = XmlTools.ParseIntAttribute(itemElement, "compressedLength", 0);
					ci.UncompressedLength = XmlTools.ParseIntAttribute(itemElement, "uncompressedLength", 0);
					ci.Stride = XmlTools.ParseIntAttribute(itemElement, "stride", 0);
					try
					{
						byte[] data = Convert.FromBase64String(((XmlText)itemElement.FirstChild).Value);
						if (!HasConsistentLayout(ci, data.Length))
							continue;
						ulong cacheIndex = _drawCache.WriteToCache(data, ci);
						AddToTree(tileId, cacheIndex);
					}
					catch { }
				}
			}

			// stored sizes must match the data block and a 32bpp image of the stored dimensions
			private static bool HasConsistentLayout(CacheItem ci, int dataLength)
			{
				// Example: width 100, height 50, stride -400 passes only with Length equal to the
				// data size and UncompressedLength 20000; a stride of 300 fails since 100 pixels
				// need 400 bytes.
				if (ci.Length != dataLength)
					return false;
				long width = ci.ImageSize.Width, height = ci.ImageSize.Height, stride = Math.Abs((long)ci.Stride);
				if (width < 0 || height < 0 || stride < width * 4)
					return false;
				return ci.UncompressedLength == height * stride;
			}

			/// <summary>
			/// Only level 0 asks the strategy; other levels return false.
			/// </summary>
			private bool ShouldDirectDraw(int mapLevel, KeyValuePair<IBackendRenderer, MapMixin>[] renderers)
			{
				if (mapLevel != 0)
					return false;
				return _drawCache.ShouldDirectDraw(_map, renderers);
			}

			/// <summary>
			/// Roots by sign: index 0 for negative X or Y, 1 otherwise.
			/// </summary>
			private TileQuad[,] _tileQuadTree = new TileQuad[2, 2];  // TL, TR, BL, BR
		}

		/// <summary>
		/// Quadtree node for one tile id: cache indexes of tiles with exactly this id, plus up to
		/// four children one level down.
		/// </summary>
		private class TileQuad
		{
			public TileId TileId;
			public List<ulong> CachedItems;
			public TileQuad TopLeftChild;
			public TileQuad TopRightChild;
			public TileQuad BottomLeftChild;
			public TileQuad BottomRightChild;

			public TileQuad(TileId tileId)
			{
				TileId = tileId;
				CachedItems = new List<ulong>();
				TopLeftChild = null;
				TopRightChild = null;
				BottomLeftChild = null;
				BottomRightChild = null;
			}

			public bool Empty
			{
				get { return CachedItems.Count == 0 && TopLeftChild == null && TopRightChild == null && BottomLeftChild == null && BottomRightChild == null; }
			}

			/// <summary>
			/// Throws if the tile is larger than this node; otherwise walks down, creating
			/// children, to the node of that id.
			/// </summary>
			public void Add(TileId tileId, ulong cacheIndex)
			{
				if (tileId.Level > TileId.Level)
					throw new InvalidOperationException();
				if (tileId.Level == TileId.Level)
				{
					CachedItems.Add(cacheIndex);
					return;
				}
				TileQuad subTile = GetChild(tileId, true);
				subTile.Add(tileId, cacheIndex);
			}

			/// <summary>
			/// Removes the index at the tile's node, pruning children left empty on the way back;
			/// absent paths are ignored.
			/// </summary>
			public void Remove(TileId tileId, ulong cacheIndex)
			{
				if (tileId.Level > TileId.Level)
					throw new InvalidOperationException();
				if (tileId.Level == TileId.Level)
				{
					CachedItems.Remove(cacheIndex);
					return;
				}
				TileQuad subTile = GetChild(tileId, false);
				if (subTile == null)
					return;
				subTile.Remove(tileId, cacheIndex);
				DeleteEmptyChildren();
			}

			private void DeleteEmptyChildren()
			{
				if (TopLeftChild != null && TopLeftChild.Empty)
					TopLeftChild = null;
				if (TopRightChild != null && TopRightChild.Empty)
					TopRightChild = null;
				if (BottomLeftChild != null && BottomLeftChild.Empty)
					BottomLeftChild = null;
				if (BottomRightChild != null && BottomRightChild.Empty)
					BottomRightChild = null;
			}

			/// <summary>
			/// The child index is the tile's index shifted to one level below this node; its
			/// parities pick the slot, tested with % 2 == 0 as in CreateParent, so odd negative
			/// indices (remainder -1) land in the same slot in both. Example: node level 2, tile
			/// level 0 (5, 2): shifting by 1 gives (2, 1), X even and Y odd.
			/// </summary>
			private TileQuad GetChild(TileId tileId, bool createIfNull)
			{
				int subTileBit = TileId.Level - tileId.Level - 1;
				int subTileX = tileId.X >> subTileBit;
				int subTileY = tileId.Y >> subTileBit;
				if (subTileY % 2 == 0)
					if (subTileX % 2 == 0)
					{
						if (createIfNull && TopLeftChild == null)
							TopLeftChild = new TileQuad(new TileId(TileId.Level - 1, subTileX, subTileY));
						return TopLeftChild;
					}
					else
					{
						if (createIfNull && TopRightChild == null)
							TopRightChild = new TileQuad(new TileId(TileId.Level - 1, subTileX, subTileY));
						return TopRightChild;
					}
				else
					if (subTileX % 2 == 0)
					{
						if (createIfNull && BottomLeftChild == null)
							BottomLeftChild = new TileQuad(new TileId(TileId.Level - 1, subTileX, subTileY));
						return BottomLeftChild;
					}
					else
					{
						if (createIfNull && BottomRightChild == null)
							BottomRightChild = new TileQuad(new TileId(TileId.Level - 1, subTileX, subTileY));
						return BottomRightChild;
					}
			}

			/// <summary>
			/// Yields this node's entries first, then descends: toward the query tile while it is
			/// smaller than this node, or into all children when it is this size or larger. Nodes
			/// below minTileLevel yield nothing, and children are not visited at minTileLevel.
			/// </summary>
			public IEnumerable<KeyValuePair<TileId, ulong>> GetOverlappingTiles(TileId id, int minTileLevel)
			{
				if (TileId.Level < minTileLevel)
					yield break;
				ulong[] copy = CachedItems.ToArray();
				foreach (ulong c in copy)
				{
					KeyValuePair<TileId, ulong> kvp = new KeyValuePair<TileId, ulong>(TileId, c);
					yield return kvp;
				}
				if (TileId.Level > minTileLevel)
				{
					if (id.Level < TileId.Level)
					{
						TileQuad qChild = GetChild(id, false);
						if (qChild != null)
							foreach (var c in qChild.GetOverlappingTiles(id, minTileLevel))
								yield return c;
					}
					else
					{
						if (TopLeftChild != null)
							foreach (var c in TopLeftChild.GetOverlappingTiles(id, minTileLevel))
								yield return c;
						if (TopRightChild != null)
							foreach (var c in TopRightChild.GetOverlappingTiles(id, minTileLevel))
								yield return c;
						if (BottomLeftChild != null)
							foreach (var c in BottomLeftChild.GetOverlappingTiles(id, minTileLevel))
								yield return c;
						if (BottomRightChild != null)
							foreach (var c in BottomRightChild.GetOverlappingTiles(id, minTileLevel))
								yield return c;
					}
				}
			}

			/// <summary>
			/// A node contains tiles of its own or a smaller level inside its square.
			/// </summary>
			public bool Contains(TileId tileId)
			{
				if (tileId.Level > TileId.Level)
					return false;
				return TileId.Overlaps(tileId);
			}

			/// <summary>
			/// Builds the node one level up and hangs this node into the slot its parities select.
			/// </summary>
			public TileQuad CreateParent()
			{
				int parentX = TileId.X >> 1;
				int parentY = TileId.Y >> 1;
				TileQuad parent = new TileQuad(new TileId(TileId.Level + 1, parentX, parentY));
				if (TileId.Y % 2 == 0)
				{
					if (TileId.X % 2 == 0)
						parent.TopLeftChild = this;
					else
						parent.TopRightChild = this;
				}
				else
				{
					if (TileId.X % 2 == 0)
						parent.BottomLeftChild = this;
					else
						parent.BottomRightChild = this;
				}
				return parent;
			}
		}

		/// <summary>
		/// A drawing tile in one view: layout and pixel rectangles, view objects, id, and the grid
		/// origin and edge in layout units needed to derive subtiles.
		/// </summary>
		private struct TileDescription
		{
			public RectF LayoutRectangle;
			public RECTANGLE PixelRectangle;
			public IProjection Projection;
			public Transformation Transformation;
			public LayoutDisplayContext LDC;
			public TileId TileId;
			public PointD LayoutOrigin;
			public double LayoutSize;
		}

		/// <summary>
		/// Ratios of a cached view's scales to the requested ones; 1 means exact.
		/// </summary>
		private struct ViewScore
			: IComparable<ViewScore>
		{
			public ViewScore(float transfScaleRatio, float totalScaleRatio, bool viewValid)
			{
				TransformationScaleRatio = transfScaleRatio;
				TotalScaleRatio = totalScaleRatio;
				ViewValid = viewValid;
			}

			public float TransformationScaleRatio;
			public float TotalScaleRatio;
			public bool ViewValid;

			/// <summary>
			/// Folds each ratio above 1 into its reciprocal, so the one closer to 1 compares
			/// larger; transformation scale decides first, then total scale, then validity.
			/// Example: ratios 0.5 and 2 compare equal, and 0.8 beats both.
			/// </summary>
			public int CompareTo(ViewScore other)
			{
				float s1 = TransformationScaleRatio <= 1.0f ? TransformationScaleRatio : 1 / TransformationScaleRatio;
				float s2 = other.TransformationScaleRatio <= 1.0f ? other.TransformationScaleRatio : 1 / other.TransformationScaleRatio;
				int c = s1.CompareTo(s2);
				if (c != 0)
					return c;
				s1 = TotalScaleRatio <= 1.0 ? TotalScaleRatio : 1 / TotalScaleRatio;
				s2 = other.TotalScaleRatio <= 1.0 ? other.TotalScaleRatio : 1 / other.TotalScaleRatio;
				c = s1.CompareTo(s2);
				if (c != 0)
					return c;
				return ViewValid.CompareTo(other.ViewValid);
			}

			public bool Perfect
			{
				get
				{
					return TransformationScaleRatio == 1.0f && TotalScaleRatio == 1.0f && ViewValid;
				}
			}

			public bool PerfectButInvalid
			{
				get
				{
					return TransformationScaleRatio == 1.0f && TotalScaleRatio == 1.0f && !ViewValid;
				}
			}
		}

		/// <summary>
		/// transfScaleRatio compares transformation scales; totalScaleFactor compares pixels per
		/// map unit, the scale times pixels per layout unit. Example: cached scale 2 at 3 pixels
		/// per unit gives 6; if the requested scale 2 maps to 12 pixels, the ratios are 1 and 0.5,
		/// so the tile is not perfect.
		/// </summary>
		private static ViewScore GetViewScore(CachedTile view, Transformation transf, LayoutDisplayContext ldc)
		{
			var scale1 = view.TransformationScale;
			var scale2 = transf.XScaleFactor;
			float transfScaleRatio = (float)(scale1 / scale2);
			scale1 *= view.LdcXScale;
			scale2 = ldc.XLengthToPixel(scale2);
			float totalScaleFactor = (float)(scale1 / scale2);
			return new ViewScore(transfScaleRatio, totalScaleFactor, view.Valid)
;
		}

		/// <summary>
		/// Picks the tile level whose pixel edge lies in (250, 500], then yields every tile meeting
		/// layoutRect, top row first, left to right. Example: one map unit 1800 pixels wide halves
		/// to 900 and 450, giving level -2 and tiles a quarter map unit wide.
		/// </summary>
		private static IEnumerable<TileDescription> GetTiles(IProjection projection, Transformation transf, LayoutDisplayContext ldc, RECTANGLE layoutRect)
		{
			double mapSize = 1;
			double layoutSize = transf.XScaleFactor * mapSize;
			double pixelSize = ldc.XLengthToPixel(layoutSize);
			int tileLevel = 0;
			while (pixelSize > MAX_TILE_SIZE)
			{
				pixelSize /= 2;
				layoutSize /= 2;
				tileLevel--;
			}
			while (pixelSize <= 250)
			{
				pixelSize *= 2;
				layoutSize *= 2;
				tileLevel++;
			}
			PointD mapOrigin = new PointD(0, 0);
			PointD layoutOrigin = transf.ApplyForward(mapOrigin);
			// get tile indices
			RECTANGLE tiles = GetTileIndices(layoutOrigin, layoutSize, layoutRect);
			for (int y = tiles.Top; y >= tiles.Bottom; y--)
				for (int x = tiles.Left; x <= tiles.Right; x++)
				{
					yield return CreateTileDescription(tileLevel, x, y, projection, transf, ldc, layoutOrigin, layoutSize);
				}
		}

		/// <summary>
		/// Pixel bounds run edge to edge, as the tile's bitmap is AbsWidth by AbsHeight: Right and
		/// Bottom are floor(edge), the next tile's Left and Top. Example: an edge at 512.0 ends one
		/// tile and begins the next at pixel 512, so no column is left out between them.
		/// </summary>
		private static TileDescription CreateTileDescription(int tileLevel, int x, int y, IProjection projection, Transformation transf, LayoutDisplayContext ldc, PointD layoutOrigin, double layoutSize)
		{
			TileDescription ret = new TileDescription();
			ret.LDC = (LayoutDisplayContext)ldc.Clone();
			ret.Projection = projection;
			ret.Transformation = transf;
			ret.LayoutRectangle = GetLayoutTile(layoutOrigin, layoutSize, x, y);
			ret.PixelRectangle = new RECTANGLE();
			RectF rf = ldc.FromLayoutToClipBoxPixel(ret.LayoutRectangle);
			ret.PixelRectangle.Left = (int)(Math.Floor(rf.Left));
			ret.PixelRectangle.Right = (int)(Math.Floor(rf.Right));
			ret.PixelRectangle.Top = (int)(Math.Floor(rf.Top));
			ret.PixelRectangle.Bottom = (int)(Math.Floor(rf.Bottom));
			ret.TileId = new TileId(tileLevel, x, y);
			ret.LayoutOrigin = layoutOrigin;
			ret.LayoutSize = layoutSize;
			// mapRect intentionally omitted
			return ret;
		}

		// Precision critical + speed critical; no pixeling effects allowed
		public static IEnumerable<RECTANGLE> GetOverlapTiles(IProjection projection, Transformation transf, RectF layoutRect)
		{
			// Like GetTiles but in layout units, with tile edges in (25000, 50000] regardless of
			// pixels, returning integer rectangles. Right and Bottom have 1 subtracted before
			// flooring, in both the query and the results.
			RECTANGLE queryRect = new RECTANGLE();
			queryRect.Left = (int)(Math.Floor(layoutRect.Left));
			queryRect.Right = (int)(Math.Floor(layoutRect.Right - 1));
			queryRect.Top = (int)(Math.Floor(layoutRect.Top));
			queryRect.Bottom = (int)(Math.Floor(layoutRect.Bottom - 1));
			double mapSize = 1;
			double layoutSize = transf.XScaleFactor * mapSize;
			int tileLevel = 0;
			while (layoutSize > MAX_OVERLAP_TILE_SIZE)
			{
				layoutSize /= 2;
				tileLevel--;
			}
			while (layoutSize <= MAX_OVERLAP_TILE_SIZE / 2)
			{
				layoutSize *= 2;
				tileLevel++;
			}
			PointD mapOrigin = new PointD(0, 0);
			PointD layoutOrigin = transf.ApplyForward(mapOrigin);
			// get tile indices
			RECTANGLE tiles = GetTileIndices(layoutOrigin, layoutSize, queryRect);
			for (int y = tiles.Top; y >= tiles.Bottom; y--)
				for (int x = tiles.Left; x <= tiles.Right; x++)
				{
					RectF myRect = GetLayoutTile(layoutOrigin, layoutSize, x, y);
					RECTANGLE ret = new RECTANGLE();
					ret.Left = (int)(Math.Floor(myRect.Left));
					ret.Right = (int)(Math.Floor(myRect.Right - 1));
					ret.Top = (int)(Math.Floor(myRect.Top));
					ret.Bottom = (int)(Math.Floor(myRect.Bottom - 1));
					yield return ret;
				}
		}

		/// <summary>
		/// Finds the overlap tile whose layout edges are each within 2 units of queryRect, which
		/// absorbs the flooring and subtraction in GetOverlapTiles; returns level int.MinValue when
		/// none fits.
		/// </summary>
		private static TileId GetOverlapTileId(IProjection projection, Transformation transf, RECTANGLE queryRect)
		{
			double mapSize = 1;
			double layoutSize = transf.XScaleFactor * mapSize;
			int tileLevel = 0;
			while (layoutSize > MAX_OVERLAP_TILE_SIZE)
			{
				layoutSize /= 2;
				tileLevel--;
			}
			while (layoutSize <= MAX_OVERLAP_TILE_SIZE / 2)
			{
				layoutSize *= 2;
				tileLevel++;
			}
			PointD mapOrigin = new PointD(0, 0);
			PointD layoutOrigin = transf.ApplyForward(mapOrigin);
			// get tile indices
			RECTANGLE tiles = GetTileIndices(layoutOrigin, layoutSize, queryRect);
			for (int y = tiles.Top; y >= tiles.Bottom; y--)
				for (int x = tiles.Left; x <= tiles.Right; x++)
				{
					RectF myRect = GetLayoutTile(layoutOrigin, layoutSize, x, y);
					if (Math.Abs(myRect.Left - queryRect.Left) <= 2 && Math.Abs(myRect.Right - queryRect.Right) <= 2
						&& Math.Abs(myRect.Top - queryRect.Top) <= 2 && Math.Abs(myRect.Bottom - queryRect.Bottom) <= 2)
						return new TileId(tileLevel, x, y);
				}
			return new TileId(int.MinValue, 0, 0);
		}

		/// <summary>
		/// True when drawing at this scale would use the tile cache.
		/// </summary>
		public bool WouldCache(Map map, float scale)
		{
			var renderers = map.AllDrawnRenderers(scale, false).ToArray();
			return !ShouldDirectDraw(map, renderers);
		}

		/// <summary>
		/// UseAlways always caches, and DirectDraw always draws directly. Otherwise drawing is
		/// direct only when every mixin-drawn layer is an object (raster) layer.
		/// </summary>
		private bool ShouldDirectDraw(Map map, KeyValuePair<IBackendRenderer, MapMixin>[] renderers)
		{
			if (Strategy == DrawCacheStrategy.NeverDraw)
				return false;
			if (Strategy == DrawCacheStrategy.AlwaysDraw)
				return true;
			// Only renderers drawn through a mixin are checked; one non-raster layer among them is
			// enough to use the cache.
			foreach (var kvp in renderers)
			{
				if (kvp.Key != null && kvp.Value != null)
				{
					var layer = kvp.Key.MapLayer.Layer as Layer;
					if (layer.Type != LayerType.Raster)
						return false;
				}
			}
			return true;
		}

		// Coordinates in layout space:
		// +2.0f, +1.0f, -2.0f, -1.0f for complete tile
		private static RectF GetLayoutTile(PointD layoutOrigin, double layoutTileSize, int xIndex, int yIndex)
		{
			// Example: origin (10, 20), edge 5, index (1, -1) gives Left 15, Right 20, Bottom 15,
			// Top 20; Y indices grow upward.
			RectF ret = new RectF();
			ret.Left = (float)(layoutOrigin.X + xIndex * layoutTileSize);
			ret.Right = (float)(layoutOrigin.X + (xIndex + 1) * layoutTileSize);
			ret.Bottom = (float)(layoutOrigin.Y + yIndex * layoutTileSize);
			ret.Top = (float)(layoutOrigin.Y + (yIndex + 1) * layoutTileSize);
			return ret;
		}

		/// <summary>
		/// Floor division of each edge by the tile edge, so an edge on a tile boundary falls into
		/// the tile starting there. Example: origin 0, edge 5, Left 12 and Right 20 give indices 2
		/// and 4.
		/// </summary>
		private static RECTANGLE GetTileIndices(PointD layoutOrigin, double layoutTileSize, RECTANGLE containedLayoutRect)
		{
			RECTANGLE ret = new RECTANGLE();
			ret.Left = (int)(Math.Floor((containedLayoutRect.Left - layoutOrigin.X) / layoutTileSize));
			ret.Right = (int)(Math.Floor((containedLayoutRect.Right - layoutOrigin.X) / layoutTileSize));
			ret.Bottom = (int)(Math.Floor((containedLayoutRect.Bottom - layoutOrigin.Y) / layoutTileSize));
			ret.Top = (int)(Math.Floor((containedLayoutRect.Top - layoutOrigin.Y) / layoutTileSize));
			return ret;
		}

		/// <summary>
		/// Asked under the DrawCache lock, like the export and import below.
		/// </summary>
		public bool HasXmlCache(Map map)
		{
			MapCache mc = null;
			ThreadSync.Enter(this);
			try
			{
				if (!_mapCaches.ContainsKey(map))
					return false;
				mc = _mapCaches[map];
				return mc.HasXmlCache();
			}
			finally { ThreadSync.Exit(this); }
		}

		public void GetXmlCache(Map map, XmlElement drawCacheElement)
		{
			MapCache mc = null;
			ThreadSync.Enter(this);
			try
			{
				if (!_mapCaches.ContainsKey(map))
					return;
				mc = _mapCaches[map];
				mc.GetXmlCache(drawCacheElement);
			}
			finally { ThreadSync.Exit(this); }
		}

		/// <summary>
		/// Creates the map cache on demand, so tiles can be imported before the map is first drawn.
		/// </summary>
		public void AddXmlCache(Map map, XmlElement drawCacheElement)
		{
			MapCache mc = null;
			ThreadSync.Enter(this);
			try
			{
				if (!_mapCaches.ContainsKey(map))
					_mapCaches[map] = new MapCache(this, map);
				mc = _mapCaches[map];

				mc.AddXmlCache(drawCacheElement);
			}
			finally { ThreadSync.Exit(this); }
		}

		/// <summary>
		/// Layers use their label renderer's OVERLAP_CONTROL parameter, false without a renderer;
		/// groups are true if any non-group member is; mixins are true if any layer of their
		/// background map is, and true when there is no background map.
		/// </summary>
		internal static bool OverlapControl(MapItem mi)
		{
			if (mi is MapLayer)
			{
				MapLayer ml = (MapLayer)mi;
				ILayerRenderer lr = (ILayerRenderer)ml.LabelRenderer;
				if (lr == null)
					return false;
				return (bool)lr.GetParameter("OVERLAP_CONTROL");
			}
			if (mi is MapItemGroup)
			{
				List<MapItem> mil = new List<MapItem>();
				((MapItemGroup)mi).CollectMapItems(mil);
				foreach (MapItem mi2 in mil)
				{
					if (!(mi2 is MapItemGroup) && OverlapControl(mi2))
						return true;
				}
				return false;
			}
			MapMixin mm = (MapMixin)mi;
			Map bgMap = mm.GetBackgroundMap();
			if (bgMap == null)
				return true;
			foreach (KeyValuePair<MapLayer, MapMixin> kvp in bgMap.AllMapLayers)
			{
				MapLayer mle = kvp.Key;
				if (OverlapControl(mle))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Relabels this map's stored tiles from one level to another; ActivateAndGetMapLevel
		/// orders the calls so levels do not collide.
		/// </summary>
		private void AdjustMapLevel(Map map, int from, int to)
		{
			ThreadSync.Enter(this);
			try
			{
				foreach (var kvp in _cacheItems)
				{
					if (kvp.Value.Map == map && kvp.Value.CachedTile.MapLevel == from)
						kvp.Value.CachedTile.MapLevel = to;
				}
			}
			finally { ThreadSync.Exit(this); }
		}

		/// <summary>
		/// Deletes this map's stored tiles with levels in [from, to] and shifts higher ones down by
		/// to - from; deletions wait until the enumeration ends.
		/// </summary>
		private void CollapseMapLevels(Map map, int from, int to)
		{
			ThreadSync.Enter(this);
			try
			{
				List<ulong> remItems = new List<ulong>();
				foreach (var kvp in _cacheItems)
				{
					if (kvp.Value.Map == map)
					{
						if (kvp.Value.CachedTile.MapLevel >= from && kvp.Value.CachedTile.MapLevel <= to)
						{
							InformMapOfRemove(map, kvp.Value.TileId, kvp.Value.CachedTile, kvp.Key);
							remItems.Add(kvp.Key);
						}
						else if (kvp.Value.CachedTile.MapLevel > to)
							kvp.Value.CachedTile.MapLevel -= (to - from);
					}
				}
				foreach (ulong cacheIndex in remItems)
					RemoveFromCache(cacheIndex);
			}
			finally { ThreadSync.Exit(this); }
		}

		/// <summary>
		/// Null once the entry was evicted; the struct comes back as a copy.
		/// </summary>
		private CachedTile? GetCachedTile(ulong cacheIndex)
		{
			ThreadSync.Enter(this);
			try
			{
				return _cacheItems.ContainsKey(cacheIndex) ? (CachedTile?)_cacheItems[cacheIndex].CachedTile : null;
			}
			finally { ThreadSync.Exit(this); }
		}

		private CacheItem GetCacheItem(ulong cacheIndex)
		{
			ThreadSync.Enter(this);
			try
			{
				if (_cacheItems.ContainsKey(cacheIndex))
					return _cacheItems[cacheIndex];
				return null;
			}
			finally { ThreadSync.Exit(this); }
		}

		public DrawCacheStrategy Strategy
		{
			get
			{
				return _strategy;
			}
			set
			{
				_strategy = value;
			}
		}
	}
}
