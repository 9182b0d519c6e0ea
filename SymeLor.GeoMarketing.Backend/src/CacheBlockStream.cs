using System;
using System.IO;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend
{
	/// <summary>
	/// A stream over the payload of one block of a project file (the bytes after its
	/// RGX_BlockHeader), read and written through the project and so through the block cache.
	/// Position 0 is the first payload byte. A writable stream with a ReallocDelegate moves the
	/// block to a larger one when a write or SetLength goes past its end; without one the block
	/// cannot grow. Closing a writable stream saves the block; CloseWithoutSaving leaves the
	/// written bytes dirty in the cache.
	/// </summary>
	public unsafe class CacheBlockStream : Stream
	{
		private Project _project;
		private long _blockOffset;
		private readonly string _ownerKey;
		private readonly bool _readOnly;
		private ReallocDelegate _realloc;
		private long _capacity;
		private long _length;
		private long _position;
		private bool _written;
		private bool _closed;

		public CacheBlockStream(Project project, long blockOffset, string ownerKey)
			: this(project, blockOffset, ownerKey, false, null)
		{
		}

		public CacheBlockStream(Project project, long blockOffset, string ownerKey, bool readOnly)
			: this(project, blockOffset, ownerKey, readOnly, null)
		{
		}

		public CacheBlockStream(Project project, long blockOffset, string ownerKey, bool readOnly, ReallocDelegate realloc)
		{
			if (project == null)
				throw new ArgumentNullException("project");
			_project = project;
			_blockOffset = blockOffset;
			_ownerKey = ownerKey;
			_readOnly = readOnly;
			_realloc = realloc;
			_capacity = project.GetBlockSize(blockOffset) - sizeof(RGX_BlockHeader);
			if (_capacity < 0)
				throw new ArgumentException("No block at offset " + blockOffset, "blockOffset");
			_length = _capacity;
		}

		/// <summary>
		/// The offset of the block in the project file (it changes when the block is moved).
		/// </summary>
		public long Offset
		{
			get { return _blockOffset; }
		}

		public void SetReallocDelegate(ReallocDelegate realloc)
		{
			_realloc = realloc;
		}

		public override bool CanRead { get { return !_closed; } }
		public override bool CanSeek { get { return !_closed; } }
		public override bool CanWrite { get { return !_closed && !_readOnly; } }
		public override long Length { get { return _length; } }

		public override long Position
		{
			get { return _position; }
			set
			{
				if (value < 0)
					throw new ArgumentOutOfRangeException("value");
				_position = value;
			}
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			long pos;
			switch (origin)
			{
				case SeekOrigin.Begin: pos = offset; break;
				case SeekOrigin.Current: pos = _position + offset; break;
				default: pos = _length + offset; break;
			}
			Position = pos;
			return _position;
		}

		public override void SetLength(long value)
		{
			if (value < 0)
				throw new ArgumentOutOfRangeException("value");
			if (value > _capacity)
			{
				CheckWritable();
				Grow(value);
			}
			_length = value;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			if (buffer == null)
				throw new ArgumentNullException("buffer");
			if (offset < 0 || count < 0 || offset + count > buffer.Length)
				throw new ArgumentOutOfRangeException("count");
			fixed (byte* p = buffer)
				return Read(p + offset, count);
		}

		/// <summary>
		/// Reads up to count bytes at the position into the buffer; returns the number read.
		/// </summary>
		public int Read(byte* buffer, int count)
		{
			CheckOpen();
			long available = _length - _position;
			if (available <= 0 || count <= 0)
				return 0;
			int n = (int)Math.Min(count, available);
			_project.ReadTo(_blockOffset, sizeof(RGX_BlockHeader) + _position, buffer, n, _ownerKey);
			_position += n;
			return n;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			if (buffer == null)
				throw new ArgumentNullException("buffer");
			if (offset < 0 || count < 0 || offset + count > buffer.Length)
				throw new ArgumentOutOfRangeException("count");
			if (count == 0)
				return;
			fixed (byte* p = buffer)
				Write(p + offset, count);
		}

		/// <summary>
		/// Writes count bytes from the buffer at the position, growing the block if needed.
		/// </summary>
		public void Write(byte* buffer, int count)
		{
			CheckOpen();
			CheckWritable();
			if (count <= 0)
				return;
			long end = _position + count;
			if (end > _capacity)
				Grow(end);
			_project.WriteFrom(_blockOffset, sizeof(RGX_BlockHeader) + _position, buffer, count, _ownerKey);
			_position = end;
			if (end > _length)
				_length = end;
			_written = true;
		}

		public override void Flush()
		{
		}

		/// <summary>
		/// Closes the stream and leaves what was written unsaved in the cache.
		/// </summary>
		public void CloseWithoutSaving()
		{
			_written = false;
			Close();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && !_closed)
			{
				_closed = true;
				if (_written && !_readOnly)
					_project.Save(_blockOffset, _ownerKey);
			}
			base.Dispose(disposing);
		}

		private void Grow(long payloadLength)
		{
			if (_realloc == null)
				throw new IOException("The block at offset " + _blockOffset + " cannot grow to " + payloadLength + " bytes.");
			// Grow by at least half the current size so a run of small writes moves the block rarely.
			long wanted = Math.Max(payloadLength, _capacity + _capacity / 2);
			_blockOffset = _realloc(_blockOffset, wanted + sizeof(RGX_BlockHeader));
			_capacity = _project.GetBlockSize(_blockOffset) - sizeof(RGX_BlockHeader);
		}

		private void CheckOpen()
		{
			if (_closed)
				throw new ObjectDisposedException(GetType().Name);
		}

		private void CheckWritable()
		{
			if (_readOnly)
				throw new NotSupportedException("The block stream is read-only.");
		}
	}
}
