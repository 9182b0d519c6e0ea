using System;
using System.IO;
using OpenMcdf;

namespace SymeLor.GeoMarketing.Storage
{
    /// <summary>
    /// Liest eine OLE-Structured-Storage-Datei (Compound File), etwa ein Regio_5-Dokument.
    /// </summary>
    public class SS_Storage : IDisposable
    {
        RootStorage _root;

        /// <summary>
        /// Öffnet die Datei zum Lesen
        /// </summary>
        /// <param name="filename">Dateiname des Compound Files</param>
        public SS_Storage(string filename)
        {
            _root = RootStorage.OpenRead(filename);
        }

        /// <summary>
        /// Öffnet einen Stream unterhalb des Wurzel-Storages
        /// </summary>
        /// <param name="name">Name des Streams</param>
        public Stream OpenStream(string name)
        {
            return _root.OpenStream(name);
        }

        /// <summary>
        /// Schließt die Datei
        /// </summary>
        public void Dispose()
        {
            if (_root != null)
            {
                _root.Dispose();
                _root = null;
            }
        }
    }
}
