namespace SymeLor.GeoMarketing.Shared.Compression
{
    /// <summary>
    /// Lets the caller decide whether a file is compressed.
    /// </summary>
    /// <param name="localFileName">The local name of the file.</param>
    /// <param name="fileNameInArchive">The name of the file inside the archive.</param>
    /// <returns>Return true if you want this file compressed, and false to skip it.</returns>
    public delegate bool WantCompressionCallback(string localFileName, string fileNameInArchive);
}
