/*
 * Callback signatures that a zip archive calls by entry name to open, write or close an entry's
 * stream, and to pick the compression level for a file being added.
 */
using System.IO;

namespace SymeLor.GeoMarketing.Shared.Compression
{
    public delegate void CloseDelegate(string entryName, Stream stream);

    public delegate Stream OpenDelegate(string entryName);

    public delegate CompressionLevel SetCompressionCallback(string localFileName, string fileNameInArchive);

    public delegate void WriteDelegate(string entryName, Stream stream);
}
