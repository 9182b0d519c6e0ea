using System.IO;

namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// Passes everything on to the stream it wraps except closing: a reader or writer built on
    /// it can be disposed and the wrapped stream stays open (it is only flushed).
    /// </summary>
    public class StreamCloseBlocker : Stream
    {
        private readonly Stream _stream;

        public StreamCloseBlocker(Stream stream)
        {
            _stream = stream;
        }

        public override bool CanRead { get { return _stream.CanRead; } }
        public override bool CanSeek { get { return _stream.CanSeek; } }
        public override bool CanWrite { get { return _stream.CanWrite; } }
        public override long Length { get { return _stream.Length; } }

        public override long Position
        {
            get { return _stream.Position; }
            set { _stream.Position = value; }
        }

        public override void Flush()
        {
            _stream.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return _stream.Read(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return _stream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            _stream.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _stream.Write(buffer, offset, count);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _stream.CanWrite) _stream.Flush();
            base.Dispose(disposing);
        }
    }
}
