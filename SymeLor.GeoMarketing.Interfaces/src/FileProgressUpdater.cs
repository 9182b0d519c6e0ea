using System;
using System.IO;

namespace SymeLor.GeoMarketing.Interfaces
{
    /// <summary>
    /// Reports a stream's read position as progress and tells the reader whether the user
    /// cancelled.
    /// </summary>
    public class FileProgressUpdater : IDisposable
    {
        private Stream _stream;
        private EventProgressParam _progress;

        public FileProgressUpdater(Stream s, EventProgressParam epp)
        {
            _stream = s;
            _progress = epp;
        }

        /// <summary>
        /// The position is cast to int, so offsets past 2 GB wrap around. Returns true when the
        /// caller should stop.
        /// </summary>
        public bool Update()
        {
            _progress.FireStep((int)_stream.Position);
            return _progress.Cancelled;
        }

        /// <summary>
        /// The reader uses the updater inside a using block; it owns neither the stream nor the
        /// progress, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
