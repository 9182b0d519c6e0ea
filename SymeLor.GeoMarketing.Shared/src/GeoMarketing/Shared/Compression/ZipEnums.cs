/*
 * Options and states for zip archives: encryption kind, what to do when an extracted file exists
 * or an error occurs, Zip64 use, where an entry's data comes from and which timestamp formats are
 * stored.
 */
using System;

namespace SymeLor.GeoMarketing.Shared.Compression
{
    public enum EncryptionAlgorithm
    {
        None = 0,
        PkzipWeak = 1,
        Unsupported = 4
    }

    public enum ExtractExistingFileAction
    {
        Throw = 0,
        OverwriteSilently = 1,
        DoNotOverwrite = 2,
        InvokeExtractProgressEvent = 3
    }

    public enum Zip64Option
    {
        Default = 0,
        /// <summary>
        /// Never and Default share the value zero, so a stored zero reads back as either name.
        /// </summary>
        Never = 0,
        AsNecessary = 1,
        Always = 2
    }

    public enum ZipEntrySource
    {
        None = 0,
        FileSystem = 1,
        Stream = 2,
        ZipFile = 3,
        WriteDelegate = 4,
        JitStream = 5,
        ZipOutputStream = 6
    }

    /// <summary>
    /// Each member is a distinct bit, so several timestamp formats can be combined, for example DOS
    /// | Unix is five.
    /// </summary>
    [Flags]
    public enum ZipEntryTimestamp
    {
        None = 0,
        DOS = 1,
        Windows = 2,
        Unix = 4,
        InfoZip1 = 8
    }

    public enum ZipErrorAction
    {
        Throw = 0,
        Skip = 1,
        Retry = 2,
        InvokeErrorEvent = 3
    }

    public enum ZipOption
    {
        Default = 0,
        /// <summary>
        /// As with Zip64Option, Default and Never are the same value.
        /// </summary>
        Never = 0,
        AsNecessary = 1,
        Always = 2
    }
}
