namespace SymeLor.GeoMarketing.Shared.Compression
{
    /// <summary>
    /// Asks whether the input file should be read again.
    /// </summary>
    /// <param name="uncompressedSize">Size of the input file in bytes.</param>
    /// <param name="compressedSize">Size of the output file in bytes.</param>
    /// <param name="fileName">Name of the input file.</param>
    /// <returns>True to read the file again, false to skip it.</returns>
    public delegate bool ReReadApprovalCallback(long uncompressedSize, long compressedSize, string fileName);
} 
