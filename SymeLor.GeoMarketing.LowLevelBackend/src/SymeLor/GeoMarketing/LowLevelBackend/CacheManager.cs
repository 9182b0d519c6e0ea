/*
 * Keeps an in-memory cache of 4096-byte blocks for each open project, keyed by an integer id, and
 * routes every read and write through it. A byte range is split into per-block pieces, and GetPage
 * loads a missing block from the backing file, decompressing it for zlib or LZMA files, and may
 * prefetch the blocks after it. Writes widen a single dirty extent per block; Save pushes those
 * bytes to a writable file, compressed or read-only projects keep them as shadow blocks instead,
 * and Revert reloads them from storage. Temporary projects start without a file and spill to a
 * temp file when saved or uncached, and MaterializeTempProject turns one into a real file. One
 * lock on the project table guards all shared state, including the global block count TrimCache
 * checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using SharpCompress.Compressors.LZMA;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.LowLevelBackend
{
    /// <summary>
    /// How the blocks of a project file are stored: raw, or each block compressed on its own.
    /// Zlib and Lzma are the names the project loader uses for the same modes.
    /// </summary>
    public enum ProjectCompressionMode
    {
        None = 0,
        Deflate = 1,
        LZMA = 2,
        /// <summary>
        /// The aliases share numeric values, so Zlib compares equal to Deflate and Lzma to LZMA
        /// everywhere below.
        /// </summary>
        Zlib = Deflate,
        Lzma = LZMA
    }

    /// <summary>
    /// Block cache over the project files. Every open project (a project file, or a temporary
    /// store without a file) has an id; reads and writes go to cached blocks of BlockSize bytes.
    /// Written bytes stay dirty in the cache until Save writes them to the file or Revert drops
    /// them. A compressed or read-only project keeps saved blocks in memory as shadow blocks.
    /// </summary>
    public sealed partial class CacheManager : IDisposable
    {
        /// <summary>
        /// Block size for every project; it is also the unit of the compressed block table and of
        /// the dirty-block recovery format.
        /// </summary>
        private const int PageSize = 4096;
        /// <summary>
        /// Limit on blocks cached across all projects (65536 × 4096 bytes = 256 MiB of block data)
        /// before TrimCache drops clean blocks.
        /// </summary>
        private const int MaxCachedPages = 65536;
        /// <summary>
        /// How many blocks after a freshly loaded one GetPage reads ahead, and only for
        /// uncompressed file-backed projects.
        /// </summary>
        private const int PrefetchPages = 8;

        /// <summary>
        /// One cached block. Dirty is a half-open byte range [Start, End) inside Data, and one
        /// extent covers all changes, so one-byte writes at 10 and at 100 mark [10, 101). Shadow
        /// marks a saved block that has no place on disk and must stay cached.
        /// </summary>
        private sealed class Page
        {
            public byte[] Data = new byte[PageSize];
            public DirtyExtent Dirty;
            public bool Shadow;

            /// <summary>
            /// An extent whose End is not past its Start counts as clean, which is how ClearDirty
            /// and MaterializeTempProject reset a block.
            /// </summary>
            public bool IsDirty { get { return Dirty.End > Dirty.Start; } }
        }

        /// <summary>
        /// Size is the logical length, which writes and EnsureProjectFileSize can grow past
        /// StoredSize, the number of bytes readable from the backing file; blocks at or beyond
        /// StoredSize load as zeros. BlockOffsets and BlockLengths are filled only for compressed
        /// files.
        /// </summary>
        private sealed class CachedProject
        {
            public string FileName;
            public string LogName;
            public FileStream File;
            public ProjectFileLock Lock;
            public bool ReadOnly;
            public bool Temp;
            public ProjectCompressionMode Compression;
            public long[] BlockOffsets;
            public int[] BlockLengths;
            public long StoredSize;
            public long Size;
            public Dictionary<long, Page> Pages = new Dictionary<long, Page>();
        }

        /// <summary>
        /// The project table is also the object every public method locks, so the helpers that take
        /// a CachedProject assume the caller already holds it.
        /// </summary>
        private readonly Dictionary<int, CachedProject> _projects = new Dictionary<int, CachedProject>();
        /// <summary>
        /// Ids only increase and are not reused, so a closed id stays invalid and Get throws for
        /// it.
        /// </summary>
        private int _nextProjectID;
        /// <summary>
        /// Total cached blocks over all projects, kept in step by GetPage, Uncache, CloseProject
        /// and Dispose.
        /// </summary>
        private int _cachedPages;
        private bool _prefetchEnabled = true;

        public int BlockSize
        {
            get { return PageSize; }
        }

        public bool PrefetchEnabled
        {
            get { return _prefetchEnabled; }
            set { _prefetchEnabled = value; }
        }

        #region projects
        /// <summary>
        /// FileMode.Create creates or truncates the file, after the project file lock is taken; the
        /// new project starts empty with Size and StoredSize zero.
        /// </summary>
        public int CreateProject(string filename)
        {
            ProjectFileLock projectLock = new ProjectFileLock(filename, false);
            FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
            return AddProject(new CachedProject { FileName = filename, File = fs, Lock = projectLock });
        }

        /// <summary>
        /// Only an uncompressed, writable project takes the file lock and opens the file for
        /// writing; a compressed file is opened for reading because its blocks cannot be rewritten
        /// in place, so its saved changes become shadow blocks.
        /// </summary>
        public int OpenProject(string filename, bool readOnly, ProjectCompressionMode compressionMode)
        {
            ProjectFileLock projectLock = !readOnly && compressionMode == ProjectCompressionMode.None ? new ProjectFileLock(filename, false) : null;
            FileStream fs = new FileStream(filename, FileMode.Open,
                readOnly || compressionMode != ProjectCompressionMode.None ? FileAccess.Read : FileAccess.ReadWrite, FileShare.ReadWrite);
            CachedProject p = new CachedProject { FileName = filename, File = fs, ReadOnly = readOnly, Compression = compressionMode, Lock = projectLock };
            if (compressionMode == ProjectCompressionMode.None)
            {
                p.StoredSize = p.Size = fs.Length;
            }
            else
            {
                // magic, raw size, then one (offset, length) entry per block
                BinaryReader reader = new BinaryReader(fs);
                // Skips the 4-byte magic value.
                reader.ReadUInt32();
                p.StoredSize = p.Size = reader.ReadInt64();
                // Block count rounds up: a raw size of 10000 gives (10000 + 4095) / 4096 = 3 table
                // entries of 12 bytes each, an Int64 offset and an Int32 length.
                int blocks = (int)((p.Size + PageSize - 1) / PageSize);
                p.BlockOffsets = new long[blocks];
                p.BlockLengths = new int[blocks];
                for (int i = 0; i < blocks; i++)
                {
                    p.BlockOffsets[i] = reader.ReadInt64();
                    p.BlockLengths[i] = reader.ReadInt32();
                }
            }
            return AddProject(p);
        }

        public int CreateTempProject()
        {
            return AddProject(new CachedProject { Temp = true });
        }

        /// <summary>
        /// Writes every block up to Size into a new file: cached blocks from memory, the others
        /// from the current temp file if there is one, or zeros. Cached blocks become clean because
        /// the file now holds them.
        /// </summary>
        public void MaterializeTempProject(int projectID, string filename)
        {
            lock (_projects)
            {
                CachedProject p = Get(projectID);
                p.Lock = new ProjectFileLock(filename, false);
                FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
                byte[] buffer = new byte[PageSize];
                long blocks = (p.Size + PageSize - 1) / PageSize;
                for (long i = 0; i < blocks; i++)
                {
                    Page page;
                    if (!p.Pages.TryGetValue(i, out page))
                    {
                        Array.Clear(buffer, 0, PageSize);
                        ReadStored(p, i, buffer);
                    }
                    fs.Position = i * PageSize;
                    // The last block is cut to Size: with Size 5000, block 1 writes 5000 - 4096 =
                    // 904 bytes.
                    fs.Write(page != null ? page.Data : buffer, 0, (int)Math.Min(PageSize, p.Size - i * PageSize));
                    if (page != null)
                        page.Dirty = new DirtyExtent();
                }
                // Runs while Temp is still true, so CloseBacking deletes the old temp file; with
                // Temp already false it would keep that file.
                CloseBacking(p);
                p.File = fs;
                p.FileName = filename;
                p.Temp = false;
                p.StoredSize = p.Size;
            }
        }

        /// <summary>
        /// Removes the project's blocks from the global count, closes its file (deleting a temp
        /// file), releases the lock and forgets the id; unsaved dirty bytes are discarded.
        /// </summary>
        public void CloseProject(int projectID)
        {
            lock (_projects)
            {
                CachedProject p = Get(projectID);
                _cachedPages -= p.Pages.Count;
                CloseBacking(p);
                if (p.Lock != null)
                    p.Lock.Dispose();
                _projects.Remove(projectID);
            }
        }

        /// <summary>
        /// U1 marshals the bool as a single byte for native callers.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsReadOnly(int projectID)
        {
            lock (_projects)
                return Get(projectID).ReadOnly;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsCompressed(int projectID)
        {
            lock (_projects)
                return Get(projectID).Compression != ProjectCompressionMode.None;
        }

        public void SetLogName(int projectID, string name)
        {
            lock (_projects)
                Get(projectID).LogName = name;
        }

        public long GetProjectFileSize(int projectID)
        {
            lock (_projects)
                return Get(projectID).Size;
        }

        /// <summary>
        /// Only grows the logical size, and a smaller value is ignored; the new bytes read as zeros
        /// until written.
        /// </summary>
        public void EnsureProjectFileSize(int projectID, long size)
        {
            lock (_projects)
            {
                CachedProject p = Get(projectID);
                if (size > p.Size)
                    p.Size = size;
            }
        }
        #endregion

        #region reading and writing
        /// <summary>
        /// Copies block by block: offset 4090, length 10 takes bytes 4090..4095 of block 0 (count
        /// 6), then bytes 0..3 of block 1 (count 4). Bytes never written past StoredSize read as
        /// zeros, since their blocks load empty.
        /// </summary>
        public unsafe void ReadTo(int projectID, long offset, void* buffer, long length)
        {
            lock (_projects)
            {
                CachedProject p = Get(projectID);
                byte* target = (byte*)buffer;
                while (length > 0)
                {
                    long index = offset / PageSize;
                    int start = (int)(offset % PageSize);
                    int count = (int)Math.Min(length, PageSize - start);
                    Page page = GetPage(p, index);
                    Marshal.Copy(page.Data, start, (IntPtr)target, count);
                    target += count;
                    offset += count;
                    length -= count;
                }
            }
        }

        public unsafe void WriteFrom(int projectID, long offset, void* buffer, long length)
        {
            lock (_projects)
            {
                CachedProject p = Get(projectID);
                byte* source = (byte*)buffer;
                // Size grows before the loop so it always covers the written range.
                if (offset + length > p.Size)
                    p.Size = offset + length;
                while (length > 0)
                {
                    long index = offset / PageSize;
                    int start = (int)(offset % PageSize);
                    int count = (int)Math.Min(length, PageSize - start);
                    Page page = GetPage(p, index);
                    Marshal.Copy((IntPtr)source, page.Data, start, count);
                    // Widens the block's single dirty extent to include the written piece.
                    SetDirty(page, start, start + count);
                    source += count;
                    offset += count;
                    length -= count;
                }
                // Eviction runs after the copy, so the blocks just written are already dirty and
                // are kept.
                TrimCache();
            }
        }

        public unsafe void ReadTo(int projectID, ulong offset, void* buffer, ulong length) { ReadTo(projectID, (long)offset, buffer, (long)length); }
        public unsafe void WriteFrom(int projectID, ulong offset, void* buffer, ulong length) { WriteFrom(projectID, (long)offset, buffer, (long)length); }

        /// <summary>
        /// The typed accessors copy the value's bytes in host byte order, so the stored layout
        /// follows the machine's endianness.
        /// </summary>
        public unsafe int ReadInt(int projectID, long offset) { int v; ReadTo(projectID, offset, &v, 4); return v; }
        public unsafe void WriteInt(int projectID, long offset, int value) { WriteFrom(projectID, offset, &value, 4); }
        public unsafe long ReadLong(int projectID, long offset) { long v; ReadTo(projectID, offset, &v, 8); return v; }
        public unsafe void WriteLong(int projectID, long offset, long value) { WriteFrom(projectID, offset, &value, 8); }
        public unsafe short ReadShort(int projectID, long offset) { short v; ReadTo(projectID, offset, &v, 2); return v; }
        public unsafe ushort ReadUShort(int projectID, long offset) { ushort v; ReadTo(projectID, offset, &v, 2); return v; }
        public unsafe void WriteUShort(int projectID, long offset, ushort value) { WriteFrom(projectID, offset, &value, 2); }
        public unsafe byte ReadByte(int projectID, long offset) { byte v; ReadTo(projectID, offset, &v, 1); return v; }
        public unsafe void WriteByte(int projectID, long offset, byte value) { WriteFrom(projectID, offset, &value, 1); }
        public unsafe double ReadDouble(int projectID, long offset) { double v; ReadTo(projectID, offset, &v, 8); return v; }
        public unsafe void WriteDouble(int projectID, long offset, double value) { WriteFrom(projectID, offset, &value, 8); }
        public unsafe decimal ReadDecimal(int projectID, long offset) { decimal v; ReadTo(projectID, offset, &v, 16); return v; }
        public unsafe void WriteDecimal(int projectID, long offset, decimal value) { WriteFrom(projectID, offset, &value, 16); }

        /// <summary>
        /// The fill pattern is at most one block long; a new array is already zero, so value 0
        /// skips the loop. Each chunk goes through WriteFrom, so the range becomes dirty and Size
        /// may grow.
        /// </summary>
        public unsafe void FillBlock(int projectID, long offset, long length, byte value)
        {
            byte[] fill = new byte[Math.Min(length, PageSize)];
            if (value != 0)
                for (int i = 0; i < fill.Length; i++)
                    fill[i] = value;
            fixed (byte* f = fill)
            {
                while (length > 0)
                {
                    int count = (int)Math.Min(length, fill.Length);
                    WriteFrom(projectID, offset, f, count);
                    offset += count;
                    length -= count;
                }
            }
        }

        /// <summary>
        /// Copies length bytes between projects or inside one; overlapping ranges are copied as
        /// if through a buffer.
        /// </summary>
        public unsafe void BlockCopy(int sourceProjectID, long sourceOffset, int targetProjectID, long targetOffset, long length, [MarshalAs(UnmanagedType.U1)] bool markDirty)
        {
            // Staging buffer of at most 16 blocks (64 KiB).
            byte[] buffer = new byte[Math.Min(length, 16 * PageSize)];
            // Backward copying is needed only when the target starts inside the source range of
            // the same project; copying front to back would overwrite source bytes before they are
            // read.
            bool backwards = sourceProjectID == targetProjectID && targetOffset > sourceOffset && targetOffset < sourceOffset + length;
            fixed (byte* b = buffer)
            {
                long done = 0;
                while (done < length)
                {
                    int count = (int)Math.Min(length - done, buffer.Length);
                    // Backwards, chunks come from the end: with length 100000 and a 65536-byte
                    // buffer, the first chunk starts at 34464 with count 65536, the second at 0
                    // with count 34464.
                    long at = backwards ? length - done - count : done;
                    ReadTo(sourceProjectID, sourceOffset + at, b, count);
                    WriteFrom(targetProjectID, targetOffset + at, b, count);
                    done += count;
                }
            }
        }

        public unsafe void BlockImport(Stream source, int projectID, long offset, long length)
        {
            byte[] buffer = new byte[Math.Min(length, 16 * PageSize)];
            fixed (byte* b = buffer)
            {
                while (length > 0)
                {
                    // A short read is accepted; only a read of zero bytes before length is reached
                    // ends in EndOfStreamException.
                    int count = source.Read(buffer, 0, (int)Math.Min(length, buffer.Length));
                    if (count <= 0)
                        throw new EndOfStreamException();
                    WriteFrom(projectID, offset, b, count);
                    offset += count;
                    length -= count;
                }
            }
        }

        /// <summary>
        /// Reads through the cache, so unsaved dirty bytes are exported too.
        /// </summary>
        public unsafe void BlockExport(int projectID, long offset, Stream target, long length)
        {
            byte[] buffer = new byte[Math.Min(length, 16 * PageSize)];
            fixed (byte* b = buffer)
            {
                while (length > 0)
                {
                    int count = (int)Math.Min(length, buffer.Length);
                    ReadTo(projectID, offset, b, count);
                    target.Write(buffer, 0, count);
                    offset += count;
                    length -= count;
                }
            }
        }

        /// <summary>
        /// Writes length bytes zlib-compressed at offset and returns the compressed length.
        /// </summary>
        public unsafe int WriteFrom_Compressed(int projectID, long offset, void* buffer, int length)
        {
            // Copies the unmanaged input into a managed array so Compress can work on it.
            byte[] data = new byte[length];
            Marshal.Copy((IntPtr)buffer, data, 0, length);
            byte[] packed = Compress(data, length, ProjectCompressionMode.Deflate);
            fixed (byte* p = packed)
                WriteFrom(projectID, offset, p, packed.Length);
            // The caller must keep this length and the original length, since ReadTo_Compressed
            // needs both to read the data back.
            return packed.Length;
        }

        /// <summary>
        /// compressedLength must match what WriteFrom_Compressed returned and uncompressedLength
        /// the original length; the bytes are read through the cache and inflated in managed memory
        /// before being copied out.
        /// </summary>
        public unsafe void ReadTo_Compressed(int projectID, long offset, void* buffer, int compressedLength, int uncompressedLength)
        {
            byte[] packed = new byte[compressedLength];
            fixed (byte* p = packed)
                ReadTo(projectID, offset, p, compressedLength);
            byte[] data = new byte[uncompressedLength];
            Decompress(packed, 0, compressedLength, data, uncompressedLength, ProjectCompressionMode.Deflate);
            Marshal.Copy(data, 0, (IntPtr)buffer, uncompressedLength);
        }

        /// <summary>
        /// Compresses block blockIndex of the project into buffer and returns the compressed
        /// length; the format CompressTo files and OpenProject read.
        /// </summary>
        public unsafe int GetCompressedBlock(int projectID, int blockIndex, byte* buffer, int bufferLength, ProjectCompressionMode mode)
        {
            byte[] packed;
            lock (_projects)
            {
                CachedProject p = Get(projectID);
                Page page = GetPage(p, blockIndex);
                // Only the bytes inside Size are compressed: with Size 5000, block 1 compresses
                // 904 bytes. The block is loaded through the cache, so unsaved changes are
                // included.
                packed = Compress(page.Data, (int)Math.Min(PageSize, p.Size - (long)blockIndex * PageSize), mode);
            }
            // Checked after the lock is released; nothing is copied into the buffer when it is too
            // small.
            if (packed.Length > bufferLength)
                throw new ArgumentException("buffer too small", "bufferLength");
            Marshal.Copy(packed, 0, (IntPtr)buffer, packed.Length);
            return packed.Length;
        }

        /// <summary>
        /// Allocates with AllocHGlobal; each pointer must be released through
        /// DeallocateUnmanagedBuffer.
        /// </summary>
        public static unsafe void* AllocateUnmanagedBuffer(long size)
        {
            return Marshal.AllocHGlobal((IntPtr)size).ToPointer();
        }

        public static unsafe void DeallocateUnmanagedBuffer(void* buffer)
        {
            Marshal.FreeHGlobal((IntPtr)buffer);
        }
        #endregion

        #region dirty handling
        /// <summary>
        /// Writes the dirty bytes inside the range to the project file. A project without a
        /// writable file keeps them as shadow blocks instead.
        /// </summary>
        public void Save(int projectID, long offset, long length)
        {
            lock (_projects)
            {
                CachedProject p = Get(projectID);
                // A temporary store saves into its temp file, so a later Revert reads the saved bytes.
                if (p.Temp)
                    OpenTempFile(p);
                // Only an uncompressed, non-read-only file is written; a temp project counts as
                // writable here because it has just been given its temp file.
                bool writable = !p.ReadOnly && p.Compression == ProjectCompressionMode.None;
                ForPages(p, offset, length, (index, page, start, end) =>
                {
                    if (!page.IsDirty)
                        return;
                    // Writes only the overlap of the requested range and the dirty extent: dirty
                    // [100, 300) with range [0, 200) writes bytes 100..199.
                    int from = Math.Max(start, page.Dirty.Start), to = Math.Min(end, page.Dirty.End);
                    if (writable && to > from)
                    {
                        p.File.Position = index * PageSize + from;
                        p.File.Write(page.Data, from, to - from);
                    }
                    else if (!writable && !p.Temp)
                        page.Shadow = true;
                    // The saved part is cleared even when it was not written, so shadow blocks
                    // count as clean yet stay cached.
                    ClearDirty(page, start, end);
                });
                if (writable)
                {
                    // Extends the file to Size so bytes never written still exist on disk as
                    // zeros.
                    if (p.File.Length < p.Size)
                        p.File.SetLength(p.Size);
                    p.File.Flush();
                    // Records how far the file now holds valid data, never beyond Size; ReadStored
                    // reads only up to StoredSize.
                    p.StoredSize = Math.Max(p.StoredSize, Math.Min(p.Size, offset + length));
                }
            }
        }

        /// <summary>
        /// Drops the changes inside the range: the bytes are read again from the file.
        /// </summary>
        public void Revert(int projectID, long offset, long length)
        {
            lock (_projects)
            {
                CachedProject p = Get(projectID);
                byte[] stored = new byte[PageSize];
                ForPages(p, offset, length, (index, page, start, end) =>
                {
                    if (!page.IsDirty)
                        return;
                    // Cleared first so bytes beyond StoredSize come back as zeros.
                    Array.Clear(stored, 0, PageSize);
                    ReadStored(p, index, stored);
                    Buffer.BlockCopy(stored, start, page.Data, start, end - start);
                    ClearDirty(page, start, end);
                });
                // A revert of the whole project also shrinks Size back to the stored size, undoing
                // growth from writes.
                if (offset == 0 && length >= p.Size)
                    p.Size = p.StoredSize;
            }
        }

        public void MarkDirty(int projectID, long offset, long length)
        {
            lock (_projects)
            {
                CachedProject p = Get(projectID);
                // Steps to the next block boundary each time: offset 4000, length 200 marks [4000,
                // 4096) in block 0, then [0, 104) in block 1; blocks not yet cached are loaded
                // first.
                for (long at = offset; at < offset + length; at = (at / PageSize + 1) * PageSize)
                {
                    Page page = GetPage(p, at / PageSize);
                    int start = (int)(at % PageSize);
                    SetDirty(page, start, (int)Math.Min(PageSize, start + offset + length - at));
                }
            }
        }

        /// <summary>
        /// Drops the dirty marks without writing or reloading, so the cached bytes stay as they
        /// are.
        /// </summary>
        public void ClearDirty(int projectID, long offset, long length)
        {
            lock (_projects)
                ForPages(Get(projectID), offset, length, (index, page, start, end) => ClearDirty(page, start, end));
        }

        /// <summary>
        /// Indices of the blocks kept in memory for a project that cannot write its file.
        /// </summary>
        public List<int> GetShadowBlocks(int projectID)
        {
            // Includes dirty blocks as well as shadow ones, sorted ascending, with the indices
            // cast to int.
            List<int> result = new List<int>();
            lock (_projects)
                foreach (KeyValuePair<long, Page> kvp in Get(projectID).Pages)
                    if (kvp.Value.Shadow || kvp.Value.IsDirty)
                        result.Add((int)kvp.Key);
            result.Sort();
            return result;
        }

        /// <summary>
        /// Writes the size and every dirty range of the project, for RecoverBlocks.
        /// </summary>
        public void WriteDirtyBlocks(int projectID, BinaryWriter writer)
        {
            lock (_projects)
            {
                CachedProject p = Get(projectID);
                // Layout: Int64 size, then for each dirty block its Int64 index, the extent's
                // start and end and the extent's bytes; an index of -1 ends the list. Clean blocks
                // are skipped, so only unsaved changes are written.
                writer.Write(p.Size);
                foreach (KeyValuePair<long, Page> kvp in p.Pages)
                {
                    if (!kvp.Value.IsDirty)
                        continue;
                    writer.Write(kvp.Key);
                    writer.Write(kvp.Value.Dirty.Start);
                    writer.Write(kvp.Value.Dirty.End);
                    writer.Write(kvp.Value.Data, kvp.Value.Dirty.Start, kvp.Value.Dirty.End - kvp.Value.Dirty.Start);
                }
                writer.Write(-1L);
            }
        }

        public void RecoverBlocks(int projectID, BinaryReader reader)
        {
            lock (_projects)
            {
                CachedProject p = Get(projectID);
                // Size only grows, so a recovered size smaller than the current one is ignored.
                p.Size = Math.Max(p.Size, reader.ReadInt64());
                long index;
                while ((index = reader.ReadInt64()) >= 0)
                {
                    int start = reader.ReadInt32(), end = reader.ReadInt32();
                    // The block is loaded from storage first, so bytes outside the recovered
                    // extent keep their stored values.
                    Page page = GetPage(p, index);
                    reader.Read(page.Data, start, end - start);
                    // Recovered bytes are marked dirty again, so a later Save writes them.
                    SetDirty(page, start, end);
                }
            }
        }

        /// <summary>
        /// Drops the clean, non-shadow blocks of one project; a temp project instead spills all its
        /// blocks to its temp file.
        /// </summary>
        public void UncacheCleanBlocks(int projectID)
        {
            lock (_projects)
                Uncache(Get(projectID), false);
        }

        public void UncacheCleanBlocks()
        {
            lock (_projects)
                foreach (CachedProject p in _projects.Values)
                    Uncache(p, false);
        }

        /// <summary>
        /// File-backed projects still keep their dirty and shadow blocks; only temp projects act
        /// differently, opening a temp file even when they hold no blocks.
        /// </summary>
        public void UncacheAllBlocks()
        {
            lock (_projects)
                foreach (CachedProject p in _projects.Values)
                    Uncache(p, true);
        }

        #endregion

        #region helpers
        private int AddProject(CachedProject p)
        {
            lock (_projects)
            {
                int id = _nextProjectID++;
                _projects.Add(id, p);
                return id;
            }
        }

        /// <summary>
        /// Does not lock, so callers hold the table lock. An unknown or closed id throws
        /// ObjectDisposedException.
        /// </summary>
        private CachedProject Get(int projectID)
        {
            CachedProject p;
            if (!_projects.TryGetValue(projectID, out p))
                throw new ObjectDisposedException("CacheManager project " + projectID);
            return p;
        }

        /// <summary>
        /// A temp project's file is deleted here along with closing it.
        /// </summary>
        private static void CloseBacking(CachedProject p)
        {
            if (p.File != null)
            {
                p.File.Dispose();
                if (p.Temp)
                    File.Delete(p.FileName);
                p.File = null;
            }
        }

        /// <summary>
        /// On a miss, loads the block from storage and, for an uncompressed file-backed project
        /// with prefetch on, up to 8 following blocks, stopping at the first one already cached or
        /// at StoredSize. Blocks loaded here count toward the limit but do not call TrimCache.
        /// </summary>
        private Page GetPage(CachedProject p, long index)
        {
            Page page;
            if (p.Pages.TryGetValue(index, out page))
                return page;
            page = new Page();
            ReadStored(p, index, page.Data);
            p.Pages.Add(index, page);
            _cachedPages++;
            if (_prefetchEnabled && p.Compression == ProjectCompressionMode.None && p.File != null)
            {
                for (long next = index + 1; next <= index + PrefetchPages && next * PageSize < p.StoredSize && !p.Pages.ContainsKey(next); next++)
                {
                    Page ahead = new Page();
                    ReadStored(p, next, ahead.Data);
                    p.Pages.Add(next, ahead);
                    _cachedPages++;
                }
            }
            return page;
        }

        /// <summary>
        /// Reads block index as it is in the file (or temp file); bytes beyond it stay zero.
        /// </summary>
        private static void ReadStored(CachedProject p, long index, byte[] target)
        {
            // With no file, or a block past the stored data, the target is left as it is, so
            // callers pass a zeroed buffer.
            if (p.File == null || index * PageSize >= p.StoredSize)
                return;
            if (p.Compression != ProjectCompressionMode.None)
            {
                byte[] packed = new byte[p.BlockLengths[index]];
                p.File.Position = p.BlockOffsets[index];
                ReadFully(p.File, packed, packed.Length);
                // Compressed files locate a block through the header table; the last block
                // inflates to fewer than 4096 bytes.
                Decompress(packed, 0, packed.Length, target, (int)Math.Min(PageSize, p.StoredSize - index * PageSize), p.Compression);
                return;
            }
            p.File.Position = index * PageSize;
            ReadFully(p.File, target, (int)Math.Min(PageSize, p.StoredSize - index * PageSize));
        }

        /// <summary>
        /// Loops because Stream.Read may return fewer bytes than asked; it stops early at end of
        /// stream and leaves the rest of the buffer untouched.
        /// </summary>
        private static void ReadFully(Stream s, byte[] buffer, int count)
        {
            int done = 0, n;
            while (done < count && (n = s.Read(buffer, done, count - done)) > 0)
                done += n;
        }

        /// <summary>
        /// Visits only cached blocks that overlap [offset, offset + length), since an uncached
        /// block holds no changes. start and end are relative to the block: offset 5000, length 100
        /// gives block 1 with start 904 and end 1004.
        /// </summary>
        private static void ForPages(CachedProject p, long offset, long length, Action<long, Page, int, int> action)
        {
            long end = offset + length;
            List<long> indices = new List<long>();
            foreach (long index in p.Pages.Keys)
                if ((index + 1) * PageSize > offset && index * PageSize < end)
                    indices.Add(index);
            foreach (long index in indices)
            {
                long pageStart = index * PageSize;
                action(index, p.Pages[index], (int)Math.Max(0, offset - pageStart), (int)Math.Min(PageSize, end - pageStart));
            }
        }

        /// <summary>
        /// Merges into one extent that covers both ranges and any gap between them: [10, 20) plus
        /// [100, 110) gives [10, 110).
        /// </summary>
        private static void SetDirty(Page page, int start, int end)
        {
            if (!page.IsDirty)
                page.Dirty = new DirtyExtent(start, end);
            else
                page.Dirty = new DirtyExtent(Math.Min(start, page.Dirty.Start), Math.Max(end, page.Dirty.End));
        }

        /// <summary>
        /// Clears only a range that covers the extent or one end of it: with dirty [100, 300),
        /// clearing [0, 200) leaves [200, 300) and [250, 400) leaves [100, 250); a range strictly
        /// inside, such as [150, 250), leaves the extent unchanged because one extent cannot hold
        /// two pieces.
        /// </summary>
        private static void ClearDirty(Page page, int start, int end)
        {
            if (!page.IsDirty)
                return;
            if (start <= page.Dirty.Start && end >= page.Dirty.End)
                page.Dirty = new DirtyExtent();
            else if (start <= page.Dirty.Start && end > page.Dirty.Start)
                page.Dirty.Start = end;
            else if (end >= page.Dirty.End && start < page.Dirty.End)
                page.Dirty.End = start;
        }

        /// <summary>
        /// Drops cached blocks. Temp projects write theirs to a temp file first; other projects
        /// keep dirty and shadow blocks, and with all also write nothing.
        /// </summary>
        private void Uncache(CachedProject p, bool all)
        {
            // A temp project has no other storage, so every cached block, clean or dirty, goes to
            // the temp file before all are dropped.
            if (p.Temp)
            {
                // Skips creating a temp file when there is nothing to spill.
                if (!all && p.Pages.Count == 0)
                    return;
                OpenTempFile(p);
                foreach (KeyValuePair<long, Page> kvp in p.Pages)
                {
                    p.File.Position = kvp.Key * PageSize;
                    // Whole blocks are written, so the temp file can end past Size at a block
                    // boundary.
                    p.File.Write(kvp.Value.Data, 0, PageSize);
                }
                // StoredSize follows the file length so ReadStored reloads every spilled block.
                p.StoredSize = Math.Max(p.StoredSize, p.File.Length);
                _cachedPages -= p.Pages.Count;
                p.Pages.Clear();
                return;
            }
            // File-backed projects keep dirty blocks, which are unsaved, and shadow blocks, which
            // are saved but not on disk; the all flag makes no difference for them.
            List<long> drop = new List<long>();
            foreach (KeyValuePair<long, Page> kvp in p.Pages)
                if (!kvp.Value.IsDirty && !kvp.Value.Shadow)
                    drop.Add(kvp.Key);
            foreach (long index in drop)
                p.Pages.Remove(index);
            _cachedPages -= drop.Count;
        }

        /// <summary>
        /// Gives a temp project its temp file, once.
        /// </summary>
        private static void OpenTempFile(CachedProject p)
        {
            // Created on first need with a name from Path.GetTempFileName; CloseBacking deletes
            // it.
            if (p.File == null)
            {
                p.FileName = Path.GetTempFileName();
                p.File = new FileStream(p.FileName, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
            }
        }

        /// <summary>
        /// Called after writes; once the total passes 65536 it drops clean blocks from every
        /// project. Dirty and shadow blocks stay, so the total can remain above the limit.
        /// </summary>
        private void TrimCache()
        {
            if (_cachedPages <= MaxCachedPages)
                return;
            foreach (CachedProject p in _projects.Values)
                Uncache(p, false);
        }

        private static byte[] Compress(byte[] data, int length, ProjectCompressionMode mode)
        {
            if (mode == ProjectCompressionMode.LZMA)
            {
                // the 5 property bytes, then the LZMA stream
                MemoryStream packed = new MemoryStream();
                // Disposing the LzmaStream finishes the stream, so ToArray runs only after the
                // using block.
                using (LzmaStream lzma = new LzmaStream(new LzmaEncoderProperties(), false, packed))
                {
                    packed.Write(lzma.Properties, 0, lzma.Properties.Length);
                    lzma.Write(data, 0, length);
                }
                return packed.ToArray();
            }
            // zlib stream: header, raw deflate data, Adler-32 of the data (big-endian)
            MemoryStream ms = new MemoryStream();
            // 0x78 0x9C is the zlib header for default compression; Decompress skips it as 2
            // bytes.
            ms.WriteByte(0x78);
            ms.WriteByte(0x9C);
            // leaveOpen is true so ms can still take the checksum after DeflateStream flushes on
            // dispose.
            using (DeflateStream ds = new DeflateStream(ms, CompressionMode.Compress, true))
                ds.Write(data, 0, length);
            // Adler-32 with modulus 65521: for the single byte 5, a = 6 and b = 6, giving
            // 0x00060006.
            uint a = 1, b = 0;
            for (int i = 0; i < length; i++)
            {
                a = (a + data[i]) % 65521;
                b = (b + a) % 65521;
            }
            uint adler = (b << 16) | a;
            // Stored most significant byte first, as zlib requires.
            ms.WriteByte((byte)(adler >> 24));
            ms.WriteByte((byte)(adler >> 16));
            ms.WriteByte((byte)(adler >> 8));
            ms.WriteByte((byte)adler);
            return ms.ToArray();
        }

        /// <summary>
        /// count is the number of uncompressed bytes expected; ReadFully stops early if the stream
        /// ends and leaves the rest of target untouched.
        /// </summary>
        private static void Decompress(byte[] packed, int offset, int length, byte[] target, int count, ProjectCompressionMode mode)
        {
            if (mode == ProjectCompressionMode.LZMA)
            {
                byte[] properties = new byte[5];
                Buffer.BlockCopy(packed, offset, properties, 0, 5);
                using (LzmaStream lzma = new LzmaStream(properties, new MemoryStream(packed, offset + 5, length - 5), length - 5, count))
                    ReadFully(lzma, target, count);
                return;
            }
            // Skips the 2-byte zlib header; DeflateStream reads the raw deflate data and stops at
            // its end marker, so the Adler-32 trailer is not read.
            using (DeflateStream ds = new DeflateStream(new MemoryStream(packed, offset + 2, length - 2), CompressionMode.Decompress))
                ReadFully(ds, target, count);
        }
        #endregion

        /// <summary>
        /// Closes every backing file (deleting temp files) and releases the file locks; unsaved
        /// dirty bytes are dropped and every id becomes invalid.
        /// </summary>
        public void Dispose()
        {
            lock (_projects)
            {
                foreach (CachedProject p in _projects.Values)
                {
                    CloseBacking(p);
                    if (p.Lock != null)
                        p.Lock.Dispose();
                }
                _projects.Clear();
                _cachedPages = 0;
            }
        }
    }
}
