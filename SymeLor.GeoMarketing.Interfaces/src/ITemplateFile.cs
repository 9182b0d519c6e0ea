/*
 * A stored template file exposing name, path, size, UTC upload and access times, a public flag and
 * the last error, with Clone on a stream and Delete.
 */
using System;
using System.IO;

namespace SymeLor.GeoMarketing.Interfaces
{
    public interface ITemplateFile
    {
        void Clone(Stream stream);
        string Name { get; }
        string FilePath { get; }
        long Size { get; }
        DateTime UploadTimeUTC { get; }
        DateTime AccessTimeUTC { get; }
        bool IsPublic { get; }
        string LastError { get; }
        void Delete();
    }
}
