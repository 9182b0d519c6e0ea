/*
 * Enumerations for a deflate compressor and its stream wrapper: how hard deflate works (store,
 * fast or slow), how far compressing a block has got, which flush to apply, and whether the stream
 * is zlib, raw deflate or gzip. Each enum is independent and only shares the namespace.
 */
namespace SymeLor.GeoMarketing.Shared.Compression
{
    internal enum AddOrUpdateAction
    {
        AddOnly = 0,
        AddOrUpdate = 1
    }

    /// <summary>
    /// Progress after one compression step: more input is needed, a block was completed, or
    /// finishing has begun or ended.
    /// </summary>
    internal enum BlockState
    {
        NeedMore = 0,
        BlockDone = 1,
        FinishStarted = 2,
        FinishDone = 3
    }

    public enum CompressionMethod
    {
        None = 0,
        Deflate = 8
    }

    public enum CompressionMode
    {
        Compress = 0,
        Decompress = 1
    }

    public enum CompressionStrategy
    {
        Default = 0,
        Filtered = 1,
        HuffmanOnly = 2
    }

    internal enum CryptoMode
    {
        Encrypt = 0,
        Decrypt = 1
    }

    internal enum DeflateFlavor
    {
        Store = 0,
        Fast = 1,
        Slow = 2
    }

    /// <summary>
    /// Members are numbered from None as zero to Finish as four, in declared order.
    /// </summary>
    public enum FlushType
    {
        None = 0,
        Partial = 1,
        Sync = 2,
        Full = 3,
        Finish = 4
    }

    internal enum ZlibStreamFlavor
    {
        ZLIB = 1950,
        DEFLATE = 1951,
        GZIP = 1952
    }
}
