namespace SymeLor.GeoMarketing.Shared.Compression
{
    /// <summary>
    /// Deflate level of a zip entry, from None (stored) to BestCompression.
    /// </summary>
    public enum CompressionLevel
    {
        None = 0,
        BestSpeed = 1,
        Default = 6,
        BestCompression = 9
    }
}
