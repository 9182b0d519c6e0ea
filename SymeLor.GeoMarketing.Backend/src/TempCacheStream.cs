/*
 * Exposes a temporary cache store as a seekable Stream: bytes move through the cache manager at
 * the current position, while length and position are kept in fields rather than asked of the
 * store. Writes first grow the store to cover their end, and a gap left by seeking past the end
 * goes through SetLength. Once the manager reference is cleared, CheckOpen makes data calls throw
 * ObjectDisposedException and the Can* properties report false.
 */
using System;
using System.IO;
using SymeLor.GeoMarketing.LowLevelBackend;

namespace SymeLor.GeoMarketing.Backend
{
	/// <summary>
	/// A temporary read/write stream kept in the block cache (a temporary store of the cache
	/// manager without a file) instead of in one large managed array. Disposing it frees the store.
	/// </summary>
	public unsafe class TempCacheStream : Stream
	{
		private CacheManager _cacheManager;
		private int _storeID;
		private long _length;
		/// <summary>
		/// May lie beyond _length; reads there return 0 and a write there first extends the stream.
		/// </summary>
		private long _position;

		public TempCacheStream(CacheManager cacheManager)
		{
			if (cacheManager == null)
				throw new ArgumentNullException("cacheManager");
			_cacheManager = cacheManager;
			_storeID = cacheManager.CreateTempProject();
		}

		public override bool CanRead { get { return _cacheManager != null; } }
		public override bool CanSeek { get { return _cacheManager != null; } }
		public override bool CanWrite { get { return _cacheManager != null; } }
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
			// Going through the setter rejects negative targets, so on length 10 Seek(5, End)
			// gives 15 but Seek(-5, Begin) throws.
			Position = pos;
			return _position;
		}

		public override void SetLength(long value)
		{
			CheckOpen();
			if (value < 0)
				throw new ArgumentOutOfRangeException("value");
			if (value > _length)
			{
				_cacheManager.EnsureProjectFileSize(_storeID, value);
				_cacheManager.FillBlock(_storeID, _length, value - _length, 0);
			}
			_length = value;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			CheckOpen();
			if (buffer == null)
				throw new ArgumentNullException("buffer");
			if (offset < 0 || count < 0 || offset + count > buffer.Length)
				throw new ArgumentOutOfRangeException("count");
			long available = _length - _position;
			if (available <= 0 || count == 0)
				return 0;
			// The result fits in int because count does; with count 100, length 30 and position 20
			// it reads 10 bytes.
			int n = (int)Math.Min(count, available);
			// Pinning lets the cache manager copy straight into the managed array at offset.
			fixed (byte* p = buffer)
				_cacheManager.ReadTo(_storeID, _position, p + offset, n);
			_position += n;
			return n;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			CheckOpen();
			if (buffer == null)
				throw new ArgumentNullException("buffer");
			if (offset < 0 || count < 0 || offset + count > buffer.Length)
				throw new ArgumentOutOfRangeException("count");
			if (count == 0)
				return;
			// The gap between the old length and the position is filled first, so it holds defined
			// bytes.
			if (_position > _length)
				SetLength(_position);
			long end = _position + count;
			_cacheManager.EnsureProjectFileSize(_storeID, end);
			fixed (byte* p = buffer)
				_cacheManager.WriteFrom(_storeID, _position, p + offset, count);
			_position = end;
			if (end > _length)
				_length = end;
		}

		/// <summary>
		/// Nothing is buffered here; every Write goes to the store directly.
		/// </summary>
		public override void Flush()
		{
		}

		/// <summary>
		/// Copies the whole content of the stream into a block store (for example a project) at
		/// the given offset.
		/// </summary>
		public void BlockCopy(int targetProjectID, long targetOffset)
		{
			CheckOpen();
			// Copies from offset 0 through _length, whatever the current position is.
			_cacheManager.BlockCopy(_storeID, 0, targetProjectID, targetOffset, _length, true);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && _cacheManager != null)
			{
				// Clearing the reference afterwards keeps a second Dispose from closing the store
				// again.
				_cacheManager.CloseProject(_storeID);
				_cacheManager = null;
			}
			base.Dispose(disposing);
		}

		private void CheckOpen()
		{
			if (_cacheManager == null)
				throw new ObjectDisposedException(GetType().Name);
		}
	}
}
