using System;
using System.Collections.Generic;
using System.IO;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
	/// <summary>
	/// The file-persistent cache of the key pairs a relation has already computed for one
	/// direction: a multimap from an object key to the keys of its partners (-1 marks a key with
	/// no partners). It lives in a block owned by the relation: an Int32 pair count followed by
	/// the (key, partner) pairs as Int32s. When the block has to move to grow, Reallocated is
	/// fired so the relation can store the new offset.
	/// </summary>
	internal class RelationCacheTree
	{
		public delegate void ReallocatedEvent(RelationCacheTree tree);

		/// <summary>
		/// Fired after the block moved; DataOffset is the new offset.
		/// </summary>
		public event ReallocatedEvent Reallocated;

		private const int PairSize = 8;

		private readonly Relation _owner;
		private long _dataOffset;
		private Dictionary<int, List<int>> _pairs;
		private int _count;

		/// <summary>
		/// Creates the cache over the block at blockOffset. With state 1 the block holds stored
		/// pairs that are read on first use; with state 0 the cache starts empty and gets its
		/// block through AllocateBlock.
		/// </summary>
		public RelationCacheTree(Relation owner, long blockOffset, int state)
		{
			_owner = owner;
			_dataOffset = blockOffset;
			if (state == 0 || blockOffset < 0)
			{
				_pairs = new Dictionary<int, List<int>>();
				_count = 0;
			}
		}

		public long DataOffset
		{
			get { return _dataOffset; }
		}

		private Project Project
		{
			get { return (Project)_owner.Project; }
		}

		/// <summary>
		/// Allocates an empty block with room for the given number of pairs.
		/// </summary>
		public void AllocateBlock(int capacity)
		{
			long size = (long)System.Runtime.InteropServices.Marshal.SizeOf(typeof(RGX_BlockHeader)) + 4 + (long)Math.Max(capacity, 1) * PairSize;
			_dataOffset = Project.AllocateBlock(Tools.GetIntKey(_owner.Key), size);
			_pairs = new Dictionary<int, List<int>>();
			_count = 0;
			WriteCount();
		}

		/// <summary>
		/// The partners stored for the key (empty when the key was never computed).
		/// </summary>
		public IEnumerable<int> GetAll(int key)
		{
			Load();
			List<int> values;
			if (!_pairs.TryGetValue(key, out values))
				return new int[0];
			return values.ToArray();
		}

		/// <summary>
		/// Adds a pair and appends it to the block.
		/// </summary>
		public void Add(int key, int value)
		{
			Load();
			List<int> values;
			if (!_pairs.TryGetValue(key, out values))
				_pairs[key] = values = new List<int>();
			values.Add(value);
			if (_dataOffset < 0)
				return;
			using (CacheBlockStream stream = new CacheBlockStream(Project, _dataOffset, _owner.Key, false, Realloc))
			using (BinaryWriter bw = new BinaryWriter(stream))
			{
				stream.Position = 4 + (long)_count * PairSize;
				bw.Write(key);
				bw.Write(value);
				_count++;
				stream.Position = 0;
				bw.Write(_count);
			}
		}

		/// <summary>
		/// Drops all pairs; they are computed again on demand.
		/// </summary>
		public void Invalidate()
		{
			_pairs = new Dictionary<int, List<int>>();
			_count = 0;
			if (_dataOffset >= 0)
				WriteCount();
		}

		/// <summary>
		/// Stores the block with no pairs, so a later load does not trust the pairs computed while
		/// a layer of the relation was unsaved; the pairs in memory stay.
		/// </summary>
		public void SaveInvalid()
		{
			if (_dataOffset < 0)
				return;
			using (CacheBlockStream stream = new CacheBlockStream(Project, _dataOffset, _owner.Key, false, Realloc))
			using (BinaryWriter bw = new BinaryWriter(stream))
				bw.Write(0);
		}

		/// <summary>
		/// Frees the block.
		/// </summary>
		public void Destroy()
		{
			if (_dataOffset >= 0)
				Project.DeallocateBlock(_dataOffset);
			_dataOffset = -1;
			_pairs = new Dictionary<int, List<int>>();
			_count = 0;
		}

		private void Load()
		{
			if (_pairs != null)
				return;
			Dictionary<int, List<int>> pairs = new Dictionary<int, List<int>>();
			int count = 0;
			using (CacheBlockStream stream = new CacheBlockStream(Project, _dataOffset, _owner.Key, true))
			using (BinaryReader br = new BinaryReader(stream))
			{
				count = br.ReadInt32();
				// A count that does not fit the block means the cache is damaged; it is rebuilt.
				if (count < 0 || 4 + (long)count * PairSize > stream.Length)
					count = 0;
				for (int i = 0; i < count; i++)
				{
					int key = br.ReadInt32();
					int value = br.ReadInt32();
					List<int> values;
					if (!pairs.TryGetValue(key, out values))
						pairs[key] = values = new List<int>();
					values.Add(value);
				}
			}
			_pairs = pairs;
			_count = count;
		}

		private void WriteCount()
		{
			using (CacheBlockStream stream = new CacheBlockStream(Project, _dataOffset, _owner.Key, false, Realloc))
			using (BinaryWriter bw = new BinaryWriter(stream))
				bw.Write(_count);
		}

		private long Realloc(long oldOffset, long newLength)
		{
			_dataOffset = Project.ReallocateBlock(oldOffset, newLength, true);
			if (Reallocated != null)
				Reallocated(this);
			return _dataOffset;
		}
	}
}
