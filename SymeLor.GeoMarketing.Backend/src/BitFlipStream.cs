using System;
using System.IO;

namespace SymeLor.GeoMarketing.Backend
{
	/// <summary>
	/// Wraps a stream and inverts every bit of the bytes that pass through it, so XML blocks are
	/// not stored as plain text in the project file. Reading and writing use the same inversion;
	/// a space written through the stream is stored as FLIPPED_SPACE. Closing this stream closes
	/// the wrapped one.
	/// </summary>
	internal class BitFlipStream : Stream
	{
		/// <summary>
		/// A space (0x20) as stored; blocks are padded with it so the padding reads back as spaces.
		/// </summary>
		public const byte FLIPPED_SPACE = unchecked((byte)~0x20);

		private Stream _inner;

		public BitFlipStream(Stream inner)
		{
			if (inner == null)
				throw new ArgumentNullException("inner");
			_inner = inner;
		}

		public override bool CanRead { get { return _inner.CanRead; } }
		public override bool CanSeek { get { return _inner.CanSeek; } }
		public override bool CanWrite { get { return _inner.CanWrite; } }
		public override long Length { get { return _inner.Length; } }

		public override long Position
		{
			get { return _inner.Position; }
			set { _inner.Position = value; }
		}

		public override void Flush()
		{
			_inner.Flush();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			int read = _inner.Read(buffer, offset, count);
			for (int i = offset; i < offset + read; i++)
				buffer[i] = (byte)~buffer[i];
			return read;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			byte[] flipped = new byte[count];
			for (int i = 0; i < count; i++)
				flipped[i] = (byte)~buffer[offset + i];
			_inner.Write(flipped, 0, count);
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			return _inner.Seek(offset, origin);
		}

		public override void SetLength(long value)
		{
			_inner.SetLength(value);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && _inner != null)
			{
				_inner.Dispose();
				_inner = null;
			}
			base.Dispose(disposing);
		}
	}
}
