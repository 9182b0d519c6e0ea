using System.IO;

namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// Reads a gzip section from the current position of a stream. Disposing it leaves the
    /// stream open, so the caller can go on to a later section; the position of the stream is
    /// then past the section (the reader buffers ahead).
    /// </summary>
    public class GZipReadStream : System.IO.Compression.GZipStream
    {
        public GZipReadStream(Stream stream)
            : base(stream, System.IO.Compression.CompressionMode.Decompress, true)
        {
        }
    }

    /// <summary>
    /// Writes a gzip section at the current position of a stream. Disposing it ends the section
    /// and leaves the stream open for what follows.
    /// </summary>
    public class GZipWriteStream : System.IO.Compression.GZipStream
    {
        public GZipWriteStream(Stream stream)
            : base(stream, System.IO.Compression.CompressionMode.Compress, true)
        {
        }

        private long _written;

        /// <summary>The number of uncompressed bytes written so far.</summary>
        public override long Position
        {
            get { return _written; }
            set { throw new System.NotSupportedException(); }
        }

        public override void Write(byte[] array, int offset, int count)
        {
            base.Write(array, offset, count);
            _written += count;
        }
    }
}
