/*
 * Bridges several native layers inside one partial class, using 32-bit pointer arithmetic on fixed
 * field offsets. The GDI+ wrappers call the flat API with the native handle held at offset 4 of a
 * wrapper object, and they record failures at offset 8. The Release helpers delete a native object
 * and free its memory only when bit 0 of flags is set, and the Reset helpers write default field
 * values. A managed Stream, reached through GCHandles, is exposed through IStream-style read,
 * write and commit methods that move data through a byte array in chunks of at most 1024 bytes.
 * The rest supports zlib and a match finder: Adler-32, size bounds, deflate and inflate resets,
 * longest-match search, Huffman tree bookkeeping and window sliding.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Security;
using System.Runtime.InteropServices;
using Gdiplus;
using std;
using SymeLor.GeoMarketing.LowLevelBackend;

internal unsafe partial class Module1
{
    /// <summary>
    /// Passes lockedBitmapData to GdipBitmapUnlockBits for the native handle at offset 4. A failing
    /// status is also written into the wrapper's status slot at offset 8. Ok leaves that slot
    /// untouched, so an earlier recorded error survives a later success.
    /// </summary>
    internal static Status UnlockBits(Bitmap* bitmap, BitmapData* lockedBitmapData)
    {
        Status result;
        Status status = GdipBitmapUnlockBits(*(int*)((int)bitmap + 4), lockedBitmapData);
        if (status != Status.Ok)
        {
            *(int*)((int)bitmap + 8) = (int)status;
            result = status;
        }
        else
        {
            result = Status.Ok;
        }
        return result;
    }
    /// <summary>
    /// The Color is read as its first 32-bit word and passed as the packed colour value. Errors are
    /// recorded as in UnlockBits: a failure goes to offset 8 and is returned, while Ok leaves the
    /// slot alone.
    /// </summary>
    internal static Status SetBitmapPixel(Bitmap* bitmap, int x, int y, Color* color)
    {
        Status result;
        uint colorValue = (uint)(*(int*)color);
        Status status = GdipBitmapSetPixel(*(int*)((int)bitmap + 4), x, y, colorValue);
        if (status != Status.Ok)
        {
            *(int*)((int)bitmap + 8) = (int)status;
            result = status;
        }
        else
        {
            result = Status.Ok;
        }
        return result;
    }
    /// <summary>
    /// xdpi and ydpi go to GdipBitmapSetResolution unchanged with no range check here, so any
    /// rejection only shows up as the returned and recorded GDI+ status.
    /// </summary>
    internal static Status SetBitmapResolution(Bitmap* bitmap, float xdpi, float ydpi)
    {
        Status result;
        Status status = GdipBitmapSetResolution(*(int*)((int)bitmap + 4), xdpi, ydpi);
        if (status != Status.Ok)
        {
            *(int*)((int)bitmap + 8) = (int)status;
            result = status;
        }
        else
        {
            result = Status.Ok;
        }
        return result;
    }
    internal static void delete(void* pointer, void* place)
    {
        return;
    }
    /// <summary>
    /// Zeroes the three 32-bit words of the record and returns the same pointer, so it can be used
    /// inside an initialising expression.
    /// </summary>
    internal static InternalFont* ResetFont(InternalFont* font)
    {
        *(int*)font = 0;
        *(int*)((int)font + 4) = 0;
        *(int*)((int)font + 8) = 0;
        return font;
    }
    /// <summary>
    /// Clears the leading byte and the pen pointer at offset 4. DisposePen relies on that zero to
    /// skip deletion for a record that never received a pen.
    /// </summary>
    internal static InternalPen* ResetPen(InternalPen* internalPen)
    {
        *(sbyte*)internalPen = 0;
        *(int*)((int)internalPen + 4) = 0;
        return internalPen;
    }
    /// <summary>
    /// Deletes the native pen through the handle in the Pen's first word, then frees the Pen
    /// memory. The slot at offset 4 keeps its value afterwards, so the record must be reset with
    /// ResetPen before it is reused.
    /// </summary>
    internal static void DisposePen(InternalPen* internalPen)
    {
        uint penAddress = (uint)(*(int*)((int)internalPen + 4));
        if (penAddress != 0u)
        {
            Pen* pen = (Pen*)penAddress;
            GdipDeletePen(*(int*)pen);
            GdipFree((void*)pen);
        }
    }
    /// <summary>
    /// Always deletes the native pen, but frees the Pen memory only when bit 0 of flags is set;
    /// with flags 0 the memory stays with the caller. Returns pen either way.
    /// </summary>
    internal static void* ReleasePen(Pen* pen, uint flags)
    {
        GdipDeletePen(*(int*)pen);
        if ((flags & 1u) != 0u)
        {
            GdipFree((void*)pen);
        }
        return (void*)pen;
    }
    /// <summary>
    /// Zeroes the first word and the byte at offset 4, and sets the words at 16, 20 and 24 to
    /// -16777216 (0xFF000000). Bytes 5 to 15 are not written.
    /// </summary>
    internal static InternalBrush* ResetBrush(InternalBrush* brush)
    {
        *(int*)brush = 0;
        *(sbyte*)((int)brush + 4) = 0;
        *(int*)((int)brush + 16) = -16777216;
        *(int*)((int)brush + 20) = -16777216;
        *(int*)((int)brush + 24) = -16777216;
        return brush;
    }
    /// <summary>
    /// Zeroes the three leading words, the four floats at offsets 12–24, the word at 32 and the
    /// four floats at 36–48, so every field from 0 to 51 starts at zero.
    /// </summary>
    internal static InternalSymbol* ResetSymbol(InternalSymbol* symbol)
    {
        *(int*)symbol = 0;
        *(int*)((int)symbol + 4) = 0;
        *(int*)((int)symbol + 8) = 0;
        *(float*)((int)symbol + 12 + 12) = 0;
        *(float*)((int)symbol + 12 + 8) = 0;
        *(float*)((int)symbol + 12 + 4) = 0;
        *(float*)((int)symbol + 12) = 0;
        *(int*)((int)symbol + 32) = 0;
        *(float*)((int)symbol + 36 + 12) = 0;
        *(float*)((int)symbol + 36 + 8) = 0;
        *(float*)((int)symbol + 36 + 4) = 0;
        *(float*)((int)symbol + 36) = 0;
        return symbol;
    }
    /// <summary>
    /// Runs yj on the stream object first and only then, when bit 0 of flags is set, passes its
    /// memory to delete. Returns the same pointer.
    /// </summary>
    internal static void* ReleaseStream(UnmanagedStream* stream, uint flags)
    {
        yj(stream);
        if ((flags & 1u) != 0u)
        {
            delete((void*)stream);
        }
        return (void*)stream;
    }
    /// <summary>
    /// Disposes the native attributes whose handle is the object's first word, then frees the
    /// object only when bit 0 of flags is set.
    /// </summary>
    internal static void* ReleaseImageAttributes(ImageAttributes* attributes, uint flags)
    {
        GdipDisposeImageAttributes(*(int*)attributes);
        if ((flags & 1u) != 0u)
        {
            GdipFree((void*)attributes);
        }
        return (void*)attributes;
    }
    /// <summary>
    /// Zeroes the first word and sets the word at offset 4 to -16777216, the same default that
    /// ResetBrush and ResetColorMap use.
    /// </summary>
    internal static InternalShadow* ResetShadow(InternalShadow* shadow)
    {
        *(int*)shadow = 0;
        *(int*)((int)shadow + 4) = -16777216;
        return shadow;
    }
    /// <summary>
    /// The native context is deleted before the memory holding its handle can be freed. That memory
    /// is freed only when bit 0 of flags is set.
    /// </summary>
    internal static void* ReleaseGraphics(Graphics* graphics, uint flags)
    {
        GdipDeleteGraphics(*(int*)graphics);
        if ((flags & 1u) != 0u)
        {
            GdipFree((void*)graphics);
        }
        return (void*)graphics;
    }
    /// <summary>
    /// Both words start at -16777216, so the two entries of the mapping begin equal.
    /// </summary>
    internal static ColorMap* ResetColorMap(ColorMap* colorMap)
    {
        *(int*)colorMap = -16777216;
        *(int*)((int)colorMap + 4) = -16777216;
        return colorMap;
    }
    /// <summary>
    /// Steps a code one place along the cycle 0→1→2→6→10→9→8→4→0, and MapQuadrantReverse steps the
    /// other way. Reverse(Forward(q)) == q for each of these eight codes. Any other input, such as
    /// 3, 5, 7 or 11, returns -1, which callers must treat as no mapping. Example: Forward(6) is 10
    /// and Reverse(10) is 6.
    /// </summary>
    internal static int MapQuadrantForward(int quadrant)
    {
        switch (quadrant)
        {
            case 0:
                return 1;
            case 1:
                return 2;
            case 2:
                return 6;
            case 4:
                return 0;
            case 6:
                return 10;
            case 8:
                return 4;
            case 9:
                return 8;
            case 10:
                return 9;
        }
        return -1;
    }
    /// <summary>
    /// Inverse of MapQuadrantForward over the same eight codes. For example, Reverse(0) is 4
    /// because Forward(4) is 0; any other input gives -1.
    /// </summary>
    internal static int MapQuadrantReverse(int quadrant)
    {
        switch (quadrant)
        {
            case 0:
                return 4;
            case 1:
                return 0;
            case 2:
                return 1;
            case 4:
                return 8;
            case 6:
                return 2;
            case 8:
                return 9;
            case 9:
                return 10;
            case 10:
                return 6;
        }
        return -1;
    }
    /// <summary>
    /// Deletes the native path, then frees the wrapper memory only when bit 0 of flags is set.
    /// </summary>
    internal static void* ReleaseGraphicsPath(GraphicsPath* path, uint flags)
    {
        GdipDeletePath(*(int*)path);
        if ((flags & 1u) != 0u)
        {
            GdipFree((void*)path);
        }
        return (void*)path;
    }
    /// <summary>
    /// The constant is π/6, so fx receives sin 30° = 0.5 as a float.
    /// </summary>
    internal static void InitSin30()
    {
        fx = (float)Math.Sin(0.5235987755982988);
    }
    /// <summary>
    /// Stores cos(π/6) ≈ 0.8660254 in fw.
    /// </summary>
    internal static void InitCos30()
    {
        fw = (float)Math.Cos(0.5235987755982988);
    }
    /// <summary>
    /// The constant is π/3, so fo receives sin 60° ≈ 0.8660254.
    /// </summary>
    internal static void InitSin60()
    {
        fo = (float)Math.Sin(1.0471975511965976);
    }
    /// <summary>
    /// Stores cos(π/3), which is 0.5 at float precision, in fz.
    /// </summary>
    internal static void InitCos60()
    {
        fz = (float)Math.Cos(1.0471975511965976);
    }
    /// <summary>
    /// The square root is taken in double and cast to float before halving, giving √2/2 ≈
    /// 0.70710677, the sine and cosine of 45°.
    /// </summary>
    internal static void InitHalfSqrt2()
    {
        fy = (float)Math.Sqrt(2.0) * 0.5f;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsSameValue(ValueHandle* left, ValueHandle* _Right)
    {
        return *(int*)left != *(int*)_Right;
    }
    /// <summary>
    /// Frees a subtree one node at a time. A node whose byte at offset 49 is non-zero ends the walk
    /// and is never freed. For each real node, the method first recurses into the child at offset
    /// 8, then reads the child at offset 0 before freeing the current node, so no link is read from
    /// freed memory. Recursion only grows along offset-8 links, while offset-0 links are followed
    /// by the loop.
    /// </summary>
    internal static void DestroyTree(NodeTreeHeader* tree, TreeNodes._Node* _Rootnode)
    {
        TreeNodes._Node* node = _Rootnode;
        if (*(sbyte*)((int)_Rootnode + 49) == 0)
        {
            do
            {
                DestroyTree(tree, *(TreeNodes._Node**)((int)node + 8));
                node = *(TreeNodes._Node**)node;
                delete((void*)_Rootnode);
                _Rootnode = node;
            }
            while (*(sbyte*)((int)node + 49) == 0);
        }
    }
    /// <summary>
    /// Reads the node pointer stored at offset 4 of the header and returns the address of that
    /// node's second link. Callers can read or replace that link in place through it.
    /// </summary>
    internal static TreeNodes._Node** GetHeadPointer(NodeTreeHeader* tree)
    {
        return (TreeNodes._Node**)(*(int*)((int)tree + 4) + 4);
    }
    /// <summary>
    /// Passes the pointer held at offset 4 to delete; the holder's field keeps the old value.
    /// </summary>
    internal static void FreeBuffer(BufferHolder* holder)
    {
        delete((void*)(*(int*)((int)holder + 4)));
    }
    /// <summary>
    /// Node layout used by these accessors and DestroyTree: words 0, 4 and 8 are the three links,
    /// byte 48 is the colour flag, and byte 49 is the flag that marks a node DestroyTree must not
    /// free.
    /// </summary>
    internal static sbyte* GetColorPointer(TreeNodes._Node* _Pnode)
    {
        return (sbyte*)((int)_Pnode + 48);
    }
    internal static sbyte* GetIsNilPointer(TreeNodes._Node* _Pnode)
    {
        return (sbyte*)((int)_Pnode + 49);
    }
    internal static TreeNodes._Node** GetFirstLinkPointer(TreeNodes._Node* _Pnode)
    {
        return (TreeNodes._Node**)_Pnode;
    }
    internal static TreeNodes._Node** GetSecondLinkPointer(TreeNodes._Node* _Pnode)
    {
        return (TreeNodes._Node**)((int)_Pnode + 4);
    }
    internal static TreeNodes._Node** GetThirdLinkPointer(TreeNodes._Node* _Pnode)
    {
        return (TreeNodes._Node**)((int)_Pnode + 8);
    }
    /// <summary>
    /// Frees exactly one node, and count is ignored, so this only suits single-node allocations.
    /// </summary>
    internal static void FreeNode(NodeAllocator* allocator, TreeNodes._Node* _Ptr, uint count)
    {
        delete((void*)_Ptr);
    }
    internal static void SwapBytes(sbyte* _Left, sbyte* _Right)
    {
        sbyte temp = *_Left;
        *_Left = *_Right;
        *_Right = temp;
    }
    /// <summary>
    /// Forwards the allocator, destination and source unchanged to yf.
    /// </summary>
    internal static void ConstructElement(ElementAllocator* _Alval, ElementDestination* _Pdest, SourceElement* _Src)
    {
        yf(_Alval, _Pdest, _Src);
    }
    /// <summary>
    /// Shuts GDI+ down with the token in ir and only then uninitialises OLE. Every GDI+ object must
    /// already be deleted, because GDI+ handles are invalid after shutdown.
    /// </summary>
    internal static void ShutdownGdiplus()
    {
        GdiplusShutdown(ir);
        OleUninitialize();
    }
    /// <summary>
    /// IStream-style Read over the managed Stream held by the GCHandle at offset 4, staged through
    /// the byte array held by the handle at offset 8. Each chunk is at most 1024 bytes, so that
    /// array must hold at least 1024 bytes. Each chunk is copied to pv before pv advances. Example:
    /// cb = 2500 asks for 1024, 1024 and 452 bytes. If the Stream ends after 1800 bytes, the next
    /// Read returns 0 and the method finishes with *pcbRead = 1800. The result is 0 even for a
    /// short read.
    /// </summary>
    internal static int ReadStream(UnmanagedStream* stream, void* pv, uint cb, uint* pcbRead)
    {
        // The count is cleared first, so the caller sees 0 even when cb is 0 or the first Read
        // returns nothing.
        if (pcbRead != null)
        {
            *(int*)pcbRead = 0;
        }
        if (cb != 0u)
        {
            StreamHandle* handle = (StreamHandle*)((int)stream + 4);
            do
            {
                uint chunkSize;
                if (cb < 1024u)
                {
                    chunkSize = cb;
                }
                else
                {
                    chunkSize = 1024u;
                }
                // Stream.Read may deliver fewer bytes than requested, so only bytesRead bytes are
                // copied, counted and subtracted from cb.
                int bytesRead = GetStreamTarget(handle).Read(GetByteArray((ByteArrayHandle*)((int)stream + 8)), 0, (int)chunkSize);
                // Zero means end of stream; without this break, a request larger than the
                // remaining data would loop forever.
                if (bytesRead == 0)
                {
                    break;
                }
                IntPtr destination = (IntPtr)pv;
                Marshal.Copy(GetByteArray((ByteArrayHandle*)((int)stream + 8)), 0, destination, bytesRead);
                if (pcbRead != null)
                {
                    *(int*)pcbRead += bytesRead;
                }
                // Advances pv past the bytes just copied; the int cast ties this to 32-bit
                // addresses.
                pv = (void*)(bytesRead + (int)pv);
                cb -= (uint)bytesRead;
            }
            while (cb != 0u);
        }
        return 0;
    }
    /// <summary>
    /// IStream-style Write: each chunk of up to 1024 bytes is copied from pv + written into the
    /// staging array and then written to the Stream. Stream.Write either writes the full count or
    /// throws, so on return *pcbWritten equals cb. Example: cb = 1500 writes 1024 and then 476
    /// bytes.
    /// </summary>
    internal static int WriteStream(UnmanagedStream* stream, void* pv, uint cb, uint* pcbWritten)
    {
        uint written = 0u;
        if (cb != 0u)
        {
            StreamHandle* handle = (StreamHandle*)((int)stream + 4);
            do
            {
                uint remaining = cb - written;
                uint chunkSize;
                if (remaining < 1024u)
                {
                    chunkSize = remaining;
                }
                else
                {
                    chunkSize = 1024u;
                }
                Marshal.Copy((IntPtr)((void*)((int)written + (int)pv)), GetByteArray((ByteArrayHandle*)((int)stream + 8)), 0, (int)chunkSize);
                GetStreamTarget(handle).Write(GetByteArray((ByteArrayHandle*)((int)stream + 8)), 0, (int)chunkSize);
                written += chunkSize;
            }
            while (written < cb);
        }
        if (pcbWritten != null)
        {
            *pcbWritten = written;
        }
        return 0;
    }
    /// <summary>
    /// Flushes the managed Stream; grfCommitFlags is ignored and the result is 0.
    /// </summary>
    internal static int CommitStream(UnmanagedStream* stream, uint grfCommitFlags)
    {
        GetStreamTarget((StreamHandle*)((int)stream + 4)).Flush();
        return 0;
    }
    /// <summary>
    /// Revert, region locking and cloning are unsupported. Each returns the same fixed negative
    /// HRESULT, which callers must treat as failure.
    /// </summary>
    internal static int RevertStream(UnmanagedStream* stream)
    {
        return -2147287039;
    }
    internal static int LockRegion(UnmanagedStream* stream, _ULARGE_INTEGER libOffset, _ULARGE_INTEGER cb, uint dwLockType)
    {
        return -2147287039;
    }
    internal static int UnlockRegion(UnmanagedStream* stream, _ULARGE_INTEGER libOffset, _ULARGE_INTEGER cb, uint dwLockType)
    {
        return -2147287039;
    }
    /// <summary>
    /// *ppstm is not written, so the caller's pointer keeps whatever it held before.
    /// </summary>
    internal static int CloneStream(UnmanagedStream* stream, IStream** ppstm)
    {
        return -2147287039;
    }
    /// <summary>
    /// Returns 0 without looking at the stream; QueryStreamState below does the same.
    /// </summary>
    internal static uint QueryStreamFlags(UnmanagedStream* stream)
    {
        return 0u;
    }
    internal static uint QueryStreamState(UnmanagedStream* stream)
    {
        return 0u;
    }
    /// <summary>
    /// Returns a fixed negative HRESULT for every iid and leaves *ppvObject unwritten, so no
    /// interface is handed out through this path.
    /// </summary>
    internal static int GetInterface(UnmanagedStream* stream, _GUID* iid, void** ppvObject)
    {
        return -2147467262;
    }
    /// <summary>
    /// Frees the GCHandle whose value sits in the slot and zeroes the slot. A later GetStreamTarget
    /// on the zeroed slot then throws from the GCHandle conversion instead of reaching a freed
    /// handle. The slot must hold a live handle when this is called.
    /// </summary>
    [DebuggerStepThrough, SecurityCritical]
    internal static void FreeStreamHandle(StreamHandle* handle)
    {
        IntPtr pointer = new IntPtr(*(int*)handle);
        GCHandle gcHandle = (GCHandle)pointer;
        gcHandle.Free();
        *(int*)handle = 0;
    }
    /// <summary>
    /// Rebuilds the GCHandle from the stored value and casts its target to Stream; a target of
    /// another type throws InvalidCastException.
    /// </summary>
    [SecuritySafeCritical]
    internal static Stream GetStreamTarget(StreamHandle* handle)
    {
        IntPtr pointer = new IntPtr(*(int*)handle);
        GCHandle gcHandle = (GCHandle)pointer;
        return (Stream)gcHandle.Target;
    }
    /// <summary>
    /// Allocates a normal GCHandle with a null target and stores its value in the slot, so
    /// GetByteArray returns null while the target stays null. Returns the slot pointer for
    /// chaining.
    /// </summary>
    [SecuritySafeCritical, DebuggerStepThrough]
    internal static ByteArrayHandle* AllocByteHandle(ByteArrayHandle* handle)
    {
        IntPtr pointer = (IntPtr)GCHandle.Alloc(null);
        *(int*)handle = (int)pointer.ToPointer();
        return handle;
    }
    /// <summary>
    /// Follows the same release rule as FreeStreamHandle, applied to the byte-array slot.
    /// </summary>
    [DebuggerStepThrough, SecurityCritical]
    internal static void FreeByteHandle(ByteArrayHandle* handle)
    {
        IntPtr pointer = new IntPtr(*(int*)handle);
        GCHandle gcHandle = (GCHandle)pointer;
        gcHandle.Free();
        *(int*)handle = 0;
    }
    /// <summary>
    /// ReadStream and WriteStream call this on every use instead of keeping the array, so they
    /// always see the handle's current target.
    /// </summary>
    [SecuritySafeCritical]
    internal static byte[] GetByteArray(ByteArrayHandle* handle)
    {
        IntPtr pointer = new IntPtr(*(int*)handle);
        GCHandle gcHandle = (GCHandle)pointer;
        return (byte[])gcHandle.Target;
    }
    /// <summary>
    /// Adler-32 update as in zlib: the low 16 bits hold the byte sum a and the high 16 bits hold
    /// the running sum b of a, both modulo 65521, the largest prime below 65536. When len is not 1
    /// and buf is null, the result is 1, the starting value. Example: adler 1 with the single byte
    /// 97 gives a = 98 and b = 98, so the result is 0x00620062.
    /// </summary>
    internal static uint adler32(uint adler, byte* buf, uint len)
    {
        uint sum2 = adler >> 16;
        adler &= 65535u;
        uint result;
        // For a valid input value, a single byte leaves each sum below 2 × 65521, so one
        // conditional subtraction per sum is enough.
        if (len == 1u)
        {
            adler += (uint)(*buf);
            if (adler >= 65521u)
            {
                adler -= 65521u;
            }
            sum2 += adler;
            if (sum2 >= 65521u)
            {
                sum2 -= 65521u;
            }
            result = (sum2 << 16 | adler);
            return result;
        }
        if (buf == null)
        {
            result = 1u;
            return result;
        }
        // Fewer than 16 bytes cannot overflow the sums, so reduction waits until the end.
        if (len < 16u)
        {
            if (len != 0u)
            {
                do
                {
                    len -= 1u;
                    adler += (uint)(*buf);
                    buf = (byte*)((int)buf + 1);
                    sum2 += adler;
                }
                while (len != 0u);
            }
            if (adler >= 65521u)
            {
                adler -= 65521u;
            }
            // (sum2 / 65521 × 15 + sum2) × 65536 equals (sum2 % 65521) << 16 modulo 2^32. This
            // holds because 65521 × 65536 = 2^32 − 15 × 65536, so adding quotient × 15 replaces
            // subtracting quotient × 65521.
            result = ((sum2 / 65521u * 15u + sum2) * 65536u | adler);
            return result;
        }
        // 5552 is the longest run for which b cannot pass 2^32 − 1 when both sums start below
        // 65521. Each block is 347 rounds of 16 bytes (347 × 16 = 5552) and is reduced right
        // after.
        if (len >= 5552u)
        {
            uint blocks = len / 5552u;
            do
            {
                len -= 5552u;
                uint count = 347u;
                do
                {
                    adler += (uint)(*buf);
                    sum2 += adler;
                    adler += (uint)((int)(*(byte*)((int)buf + 1)));
                    sum2 += adler;
                    adler += (uint)((int)(*(byte*)((int)buf + 2)));
                    sum2 += adler;
                    adler += (uint)((int)(*(byte*)((int)buf + 3)));
                    sum2 += adler;
                    adler += (uint)((int)(*(byte*)((int)buf + 4)));
                    sum2 += adler;
                    adler += (uint)((int)(*(byte*)((int)buf + 5)));
                    sum2 += adler;
                    adler += (uint)((int)(*(byte*)((int)buf + 6)));
                    sum2 += adler;
                    adler += (uint)((int)(*(byte*)((int)buf + 7)));
                    sum2 += adler;
                    adler += (uint)((int)(*(byte*)((int)buf + 8)));
                    sum2 += adler;
                    adler += (uint)((int)(*(byte*)((int)buf + 9)));
                    sum2 += adler;
                    adler += (uint)((int)(*(byte*)((int)buf + 10)));
                    sum2 += adler;
                    adler += (uint)((int)(*(byte*)((int)buf + 11)));
                    sum2 += adler;
                    adler += (uint)((int)(*(byte*)((int)buf + 12)));
                    sum2 += adler;
                    adler += (uint)((int)(*(byte*)((int)buf + 13)));
                    sum2 += adler;
                    adler += (uint)((int)(*(byte*)((int)buf + 14)));
                    sum2 += adler;
                    adler += (uint)((int)(*(byte*)((int)buf + 15)));
                    sum2 += adler;
                    buf = (byte*)((int)buf + 16);
                    count -= 1u;
                }
                while (count != 0u);
                // x / 65521 × 4294901775 + x is x % 65521, because 4294901775 = 2^32 − 65521 and
                // unsigned wraparound turns the product into −q × 65521.
                adler = adler / 65521u * 4294901775u + adler;
                sum2 = sum2 / 65521u * 4294901775u + sum2;
                blocks -= 1u;
            }
            while (blocks > 0u);
        }
        // Handles the fewer than 5552 bytes that are left: whole 16-byte groups first, then single
        // bytes, then one final reduction.
        if (len != 0u)
        {
            if (len >= 16u)
            {
                uint count = len >> 4;
                do
                {
                    len -= 16u;
                    adler += (uint)(*buf);
                    sum2 += adler;
                    adler += (uint)((int)(*(byte*)((int)buf + 1)));
                    sum2 += adler;
                    adler += (uint)((int)(*(byte*)((int)buf + 2)));
                    sum2 += adler;
                    adler += (uint)((int)(*(byte*)((int)buf + 3)));
                    sum2 += adler;
                    adler += (uint)((int)(*(byte*)((int)buf + 4)));
                    sum2 += adler;
                    adler += (uint)((int)(*(byte*)((int)buf + 5)));
                    sum2 += adler;
                    adler += (uint)((int)(*(byte*)((int)buf + 6)));
                    sum2 += adler;
                    adler += (uint)((int)(*(byte*)((int)buf + 7)));
                    sum2 += adler;
                    adler += (uint)((int)(*(byte*)((int)buf + 8)));
                    sum2 += adler;
                    adler += (uint)((int)(*(byte*)((int)buf + 9)));
                    sum2 += adler;
                    adler += (uint)((int)(*(byte*)((int)buf + 10)));
                    sum2 += adler;
                    adler += (uint)((int)(*(byte*)((int)buf + 11)));
                    sum2 += adler;
                    adler += (uint)((int)(*(byte*)((int)buf + 12)));
                    sum2 += adler;
                    adler += (uint)((int)(*(byte*)((int)buf + 13)));
                    sum2 += adler;
                    adler += (uint)((int)(*(byte*)((int)buf + 14)));
                    sum2 += adler;
                    adler += (uint)((int)(*(byte*)((int)buf + 15)));
                    sum2 += adler;
                    buf = (byte*)((int)buf + 16);
                    count -= 1u;
                }
                while (count > 0u);
            }
            if (len != 0u)
            {
                do
                {
                    len -= 1u;
                    adler += (uint)(*buf);
                    buf = (byte*)((int)buf + 1);
                    sum2 += adler;
                }
                while (len != 0u);
            }
            adler = adler / 65521u * 4294901775u + adler;
            sum2 = sum2 / 65521u * 4294901775u + sum2;
        }
        result = (sum2 << 16 | adler);
        return result;
    }
    /// <summary>
    /// Upper bound on the deflated size: sourceLen plus about 1/4096, 1/16384 and 1/2^25 of it,
    /// plus 13. Example: 65536 gives 65536 + 16 + 4 + 0 + 13 = 65569. Inputs near 2^32 wrap around
    /// in uint.
    /// </summary>
    internal static uint compressBound(uint sourceLen)
    {
        return (sourceLen >> 14) + sourceLen + (sourceLen >> 25) + (sourceLen >> 12) + 13u;
    }
    /// <summary>
    /// A null buf returns 0, the CRC-32 starting value that deflateReset uses as the seed; all
    /// other input goes to zd.
    /// </summary>
    internal static uint ComputeCrc32(uint crc, byte* buf, uint len)
    {
        if (buf == null)
        {
            return 0u;
        }
        return zd(crc, buf, len);
    }
    /// <summary>
    /// Calls deflateInit2_ with method 8, window bits 15, memory level 8 and strategy 0, the zlib
    /// defaults; only level comes from the caller.
    /// </summary>
    internal static int deflateInit_(z_stream_s* strm, int level, sbyte* version, int stream_size)
    {
        return deflateInit2_(strm, level, 8, 15, 8, 0, version, stream_size);
    }
    /// <summary>
    /// Returns -2 unless strm, the state pointer at offset 28 and both allocation callbacks at
    /// offsets 32 and 36 are set. Otherwise it clears the byte counters and message, sets data_type
    /// at 44 to 2, points the pending output back at the buffer start with a pending count of 0,
    /// seeds the check value and restarts the tree state.
    /// </summary>
    internal static int deflateReset(z_stream_s* strm)
    {
        int result;
        if (strm != null)
        {
            uint stateAddress = (uint)(*(int*)((int)strm + 28));
            if (stateAddress != 0u && *(int*)((int)strm + 32) != 0 && *(int*)((int)strm + 36) != 0)
            {
                *(int*)((int)strm + 20) = 0;
                *(int*)((int)strm + 8) = 0;
                *(int*)((int)strm + 24) = 0;
                *(int*)((int)strm + 44) = 2;
                internal_state* state = (internal_state*)stateAddress;
                *(int*)((int)state + 20) = 0;
                *(int*)((int)state + 16) = *(int*)((int)state + 8);
                int wrap = *(int*)((int)state + 24);
                // A negative wrap is restored to its magnitude, so the status and checksum choices
                // below see the positive mode.
                if (wrap < 0)
                {
                    *(int*)((int)state + 24) = -wrap;
                }
                int currentWrap = *(int*)((int)state + 24);
                int status;
                // Wrap 0 means raw deflate with no header, so status starts at 113 (busy). Any
                // other wrap starts at 42 (init), so a header is produced first.
                if (currentWrap == 0)
                {
                    status = 113;
                }
                else
                {
                    status = 42;
                }
                *(int*)((int)state + 4) = status;
                uint check;
                // Wrap 2 is gzip, checked with CRC-32 seeded to 0; other modes use Adler-32 seeded
                // to 1.
                if (currentWrap == 2)
                {
                    check = ComputeCrc32(0u, null, 0u);
                }
                else
                {
                    check = adler32(0u, null, 0u);
                }
                *(int*)((int)strm + 48) = (int)check;
                *(int*)((int)state + 40) = 0;
                _tr_init(state);
                zh(state);
                result = 0;
                return result;
            }
        }
        result = -2;
        return result;
    }
    /// <summary>
    /// zlib's longest_match. It walks the hash chain from cur_match through prev[], compares each
    /// earlier window position with the bytes at strstart, and records the start of each better
    /// match at offset 112. The search stops after chainLength candidates, at a candidate at or
    /// below limit, or once a match reaches niceMatch. The result is capped at lookahead, so it
    /// never reaches past valid input.
    /// </summary>
    internal static uint FindLongestMatch(internal_state* s, uint cur_match)
    {
        uint chainLength = (uint)(*(int*)((int)s + 124));
        int strstart = *(int*)((int)s + 108);
        byte* window = (byte*)(*(int*)((int)s + 56));
        byte* scan = window + strstart;
        int prevLength = *(int*)((int)s + 120);
        int bestLength = prevLength;
        int niceMatch = *(int*)((int)s + 144);
        uint windowSize = (uint)(*(int*)((int)s + 44));
        uint limit;
        // Candidates must lie less than windowSize − 262 bytes behind strstart, where 262 is the
        // maximum match 258 plus the minimum 3 plus 1. Example: with windowSize 32768 and strstart
        // 40000, limit is 7494, and reaching a position ≤ 7494 ends the search.
        if ((uint)strstart > windowSize - 262u)
        {
            limit = (uint)strstart - windowSize + 262u;
        }
        else
        {
            limit = 0u;
        }
        ushort* prev = (ushort*)(*(int*)((int)s + 64));
        uint windowMask = (uint)(*(int*)((int)s + 52));
        byte* strend = window + strstart + 258;
        // The last two bytes of the current best are checked first on each candidate, a cheap test
        // that rejects most candidates that cannot be longer.
        byte scanEnd1 = scan[bestLength - 1];
        byte scanEnd = scan[bestLength];
        // When the previous match already reached the threshold at offset 140, the chain budget is
        // quartered; a good match exists, so a long search gains less.
        if ((uint)prevLength >= (uint)(*(int*)((int)s + 140)))
        {
            chainLength >>= 2;
        }
        uint lookahead = (uint)(*(int*)((int)s + 116));
        // Clipping niceMatch to lookahead lets the early exit fire when fewer bytes remain than
        // niceMatch.
        if ((uint)niceMatch > lookahead)
        {
            niceMatch = (int)lookahead;
        }
        do
        {
            byte* match = window + cur_match;
            if (match[bestLength] == scanEnd && match[bestLength - 1] == scanEnd1 && *match == *scan)
            {
                match++;
                // Bytes 0 and 1 match. Byte 2 is skipped, as zlib does on the ground that equal
                // hash keys plus equal first two bytes imply an equal third byte. Comparison
                // resumes at byte 3, eight bytes per round.
                if (*match == scan[1])
                {
                    scan += 2;
                    match++;
                    do
                    {
                        scan++;
                        match++;
                        if (*scan != *match)
                        {
                            break;
                        }
                        scan++;
                        match++;
                        if (*scan != *match)
                        {
                            break;
                        }
                        scan++;
                        match++;
                        if (*scan != *match)
                        {
                            break;
                        }
                        scan++;
                        match++;
                        if (*scan != *match)
                        {
                            break;
                        }
                        scan++;
                        match++;
                        if (*scan != *match)
                        {
                            break;
                        }
                        scan++;
                        match++;
                        if (*scan != *match)
                        {
                            break;
                        }
                        scan++;
                        match++;
                        if (*scan != *match)
                        {
                            break;
                        }
                        scan++;
                        match++;
                    }
                    while (*scan == *match && scan < strend);
                    // length is how far scan travelled from strstart, capped by strend at 258. For
                    // example, scan stopping 10 bytes before strend gives 248.
                    int length = (int)(scan - strend) + 258;
                    // Rewinds scan to strstart, so the next candidate is compared from the start
                    // again.
                    scan = strend - 258;
                    if (length > bestLength)
                    {
                        *(int*)((int)s + 112) = (int)cur_match;
                        bestLength = length;
                        if (length >= niceMatch)
                        {
                            break;
                        }
                        scanEnd1 = scan[length - 1];
                        scanEnd = scan[length];
                    }
                }
            }
            // Follows the chain; prev is indexed by the position masked with windowMask, that is,
            // modulo the window size.
            cur_match = prev[windowMask & cur_match];
            if (cur_match <= limit)
            {
                break;
            }
            chainLength -= 1u;
        }
        while (chainLength != 0u);
        if ((uint)bestLength <= lookahead)
        {
            return (uint)bestLength;
        }
        return lookahead;
    }
    /// <summary>
    /// Returns -2 if strm or its state is null. Otherwise it zeroes the counters and message in
    /// strm, sets the check value at offset 48 to 1 (the Adler-32 start) and clears the state's
    /// mode and bookkeeping words. Offset 20 is set to 32768, and the three code-table pointers are
    /// aimed at the state's own table area at offset 1328.
    /// </summary>
    internal static int inflateReset(z_stream_s* strm)
    {
        int result;
        if (strm != null)
        {
            uint stateAddress = (uint)(*(int*)((int)strm + 28));
            if (stateAddress != 0u)
            {
                inflate_state* state = (inflate_state*)stateAddress;
                *(int*)((int)state + 28) = 0;
                *(int*)((int)strm + 20) = 0;
                *(int*)((int)strm + 8) = 0;
                *(int*)((int)strm + 24) = 0;
                *(int*)((int)strm + 48) = 1;
                *(int*)state = 0;
                *(int*)((int)state + 4) = 0;
                *(int*)((int)state + 12) = 0;
                *(int*)((int)state + 20) = 32768;
                *(int*)((int)state + 32) = 0;
                *(int*)((int)state + 40) = 0;
                *(int*)((int)state + 44) = 0;
                *(int*)((int)state + 48) = 0;
                *(int*)((int)state + 56) = 0;
                *(int*)((int)state + 60) = 0;
                inflate_state* codes = (inflate_state*)((int)state + 1328);
                *(int*)((int)state + 108) = (int)codes;
                *(int*)((int)state + 80) = (int)codes;
                *(int*)((int)state + 76) = (int)codes;
                *(int*)((int)state + 7104) = 1;
                *(int*)((int)state + 7108) = -1;
                result = 0;
                return result;
            }
        }
        result = -2;
        return result;
    }
    /// <summary>
    /// Calls inflateInit2_ with window bits 15, the zlib default 32 KB window.
    /// </summary>
    internal static int inflateInit_(z_stream_s* strm, sbyte* version, int stream_size)
    {
        return inflateInit2_(strm, 15, version, stream_size);
    }
    /// <summary>
    /// Prepares a new block. It zeroes the frequencies of the 286 literal/length codes, 30 distance
    /// codes and 19 bit-length codes; each entry is 4 bytes with the frequency in its first 16
    /// bits, hence the stride of 4. Entry 256 (offset 148 + 256 × 4 = 1172) then gets frequency 1,
    /// because every block ends with that code. Four per-block counters are also zeroed.
    /// </summary>
    internal static void ClearTreeFrequencies(internal_state* s)
    {
        internal_state* literalFreq = (internal_state*)((int)s + 148);
        uint literalCount = 286u;
        do
        {
            *(short*)literalFreq = 0;
            literalFreq = (internal_state*)((int)literalFreq + 4);
            literalCount -= 1u;
        }
        while (literalCount > 0u);
        internal_state* distanceFreq = (internal_state*)((int)s + 2440);
        uint distanceCount = 30u;
        do
        {
            *(short*)distanceFreq = 0;
            distanceFreq = (internal_state*)((int)distanceFreq + 4);
            distanceCount -= 1u;
        }
        while (distanceCount > 0u);
        internal_state* bitLengthFreq = (internal_state*)((int)s + 2684);
        uint bitLengthCount = 19u;
        do
        {
            *(short*)bitLengthFreq = 0;
            bitLengthFreq = (internal_state*)((int)bitLengthFreq + 4);
            bitLengthCount -= 1u;
        }
        while (bitLengthCount > 0u);
        *(short*)((int)s + 1172) = 1;
        *(int*)((int)s + 5804) = 0;
        *(int*)((int)s + 5800) = 0;
        *(int*)((int)s + 5808) = 0;
        *(int*)((int)s + 5792) = 0;
    }
    /// <summary>
    /// zlib's pqdownheap: sifts the entry at heap position k downward. The 1-based heap of symbol
    /// indices starts at offset 2908 with children 2k and 2k + 1; its length is at 5200, and
    /// per-symbol depth bytes are at 5208. A node counts as smaller when its frequency is lower, or
    /// equal with a depth no greater, so ties favour shallower subtrees. value is held aside and
    /// written once into the hole where the descent stops.
    /// </summary>
    internal static void PushHeap(internal_state* s, ct_data_s* tree, int k)
    {
        int value = *(int*)(k * 4 + (int)s + 2908);
        int child = k << 1;
        int heapLength = *(int*)((int)s + 5200);
        if (child <= heapLength)
        {
            ct_data_s* valueNode = (ct_data_s*)(value * 4 + (int)tree);
            do
            {
                // When a right child exists, the smaller of the two children is chosen.
                if (child < heapLength)
                {
                    int right = *(int*)(child * 4 + (int)s + 2912);
                    int left = *(int*)(child * 4 + (int)s + 2908);
                    ushort rightFreq = *(ushort*)(right * 4 + (int)tree);
                    ushort leftFreq = *(ushort*)(left * 4 + (int)tree);
                    if ((uint)rightFreq < (uint)leftFreq || (rightFreq == leftFreq && *(byte*)((int)s + right + 5208) <= *(byte*)((int)s + left + 5208)))
                    {
                        child = child + 1;
                    }
                }
                int smallest = *(int*)(child * 4 + (int)s + 2908);
                ushort valueFreq = *(ushort*)valueNode;
                ushort smallestFreq = *(ushort*)(smallest * 4 + (int)tree);
                if ((uint)valueFreq < (uint)smallestFreq || (valueFreq == smallestFreq && *(byte*)((int)s + value + 5208) <= *(byte*)((int)s + smallest + 5208)))
                {
                    break;
                }
                *(int*)(k * 4 + (int)s + 2908) = smallest;
                k = child;
                child = child * 2;
                heapLength = *(int*)((int)s + 5200);
            }
            while (child <= heapLength);
        }
        *(int*)(k * 4 + (int)s + 2908) = value;
    }
    /// <summary>
    /// zlib's scan_tree: walks code lengths 0..max_code and adds to the bit-length frequencies at
    /// offset 2684. A run shorter than minCount is counted per symbol. Otherwise a non-zero run
    /// counts as code 16 (offset 2748), and a zero run as code 17 for 3–10 zeros (2752) or code 18
    /// for 11–138 zeros (2756). Example: 12 zero lengths add one to code 18, while 2 zero lengths
    /// add 2 to length 0.
    /// </summary>
    internal static void ScanTree(internal_state* s, ct_data_s* tree, int max_code)
    {
        int previousLength = -1;
        int nextLength = (int)(*(ushort*)((int)tree + 2));
        int count = 0;
        int maxCount = 7;
        int minCount = 4;
        // A first length of 0 allows the long zero runs. The write after this marks the Len field
        // of entry max_code + 1 (offset max_code × 4 + 6) with 0xFFFF as a guard that ends the
        // last run, so the tree needs room for that extra entry.
        if (nextLength == 0)
        {
            maxCount = 138;
            minCount = 3;
        }
        *(short*)(max_code * 4 + (int)tree + 6) = unchecked((short)65535);
        if (0 <= max_code)
        {
            ct_data_s* node = (ct_data_s*)((int)tree + 6);
            for (int remaining = max_code + 1; remaining > 0; remaining--)
            {
                int currentLength = nextLength;
                nextLength = (int)(*(ushort*)node);
                count = count + 1;
                // A run closes when it reaches maxCount or the length changes.
                if (count >= maxCount || currentLength != nextLength)
                {
                    if (count < minCount)
                    {
                        *(short*)(currentLength * 4 + (int)s + 2684) += (short)count;
                    }
                    else if (currentLength != 0)
                    {
                        // A non-zero length differing from the previous run is first counted once
                        // as itself, and the rest of the run is counted as code 16.
                        if (currentLength != previousLength)
                        {
                            *(short*)(currentLength * 4 + (int)s + 2684) += 1;
                        }
                        *(short*)((int)s + 2748) += 1;
                    }
                    else if (count <= 10)
                    {
                        *(short*)((int)s + 2752) += 1;
                    }
                    else
                    {
                        *(short*)((int)s + 2756) += 1;
                    }
                    count = 0;
                    previousLength = currentLength;
                    // Sets the limits for the next run: zeros allow up to 138, a repeat of the
                    // same length up to 6, and any other length 7 with minimum 4.
                    if (nextLength == 0)
                    {
                        maxCount = 138;
                        minCount = 3;
                    }
                    else if (currentLength == nextLength)
                    {
                        maxCount = 6;
                        minCount = 3;
                    }
                    else
                    {
                        maxCount = 7;
                        minCount = 4;
                    }
                }
                node = (ct_data_s*)((int)node + 4);
            }
        }
    }
    /// <summary>
    /// zlib's detect_data_type. It returns 0 if any byte value 0–31 whose bit is set in blockMask
    /// occurs. It returns 1 if byte 9, 10 or 13 occurs (frequencies at 184, 188, 200, i.e. 148 + 4
    /// × value) or any byte 32–255 occurs, and 0 otherwise. It reads literal frequencies only, so
    /// it must run before ClearTreeFrequencies zeroes them.
    /// </summary>
    internal static int CheckTreeHasData(internal_state* s)
    {
        uint blockMask = 4093624447u;
        int index = 0;
        internal_state* freq = (internal_state*)((int)s + 148);
        do
        {
            // blockMask shifts right each step, so its bit 0 always belongs to the current byte
            // value.
            if ((blockMask & 1u) != 0u && *(ushort*)freq != 0)
            {
                return 0;
            }
            index = index + 1;
            freq = (internal_state*)((int)freq + 4);
            blockMask >>= 1;
        }
        while (index <= 31);
        if (*(ushort*)((int)s + 184) != 0 || *(ushort*)((int)s + 188) != 0 || *(ushort*)((int)s + 200) != 0)
        {
            return 1;
        }
        index = 32;
        internal_state* textFreq = (internal_state*)((int)s + 276);
        do
        {
            if (*(ushort*)textFreq != 0)
            {
                return 1;
            }
            index = index + 1;
            textFreq = (internal_state*)((int)textFreq + 4);
        }
        while (index < 256);
        return 0;
    }
    /// <summary>
    /// zlib allocation callback: opaque is ignored and items × size goes straight to malloc, so the
    /// memory is not zeroed.
    /// </summary>
    internal static void* zcalloc(void* opaque, uint items, uint size)
    {
        return malloc(items * size);
    }
    internal static void FreeItems(void* opaque, void* ptr)
    {
        free(ptr);
    }
    /// <summary>
    /// A zero size returns null without calling malloc.
    /// </summary>
    internal static void* MyAlloc(uint size)
    {
        void* result;
        if (size == 0u)
        {
            result = null;
            return result;
        }
        result = malloc(size);
        return result;
    }
    internal static void MyFree(void* address)
    {
        free(address);
    }
    internal static byte* MatchFinder_GetPointerToCurrentPos(_CMatchFinder* p)
    {
        return (byte*)(*(int*)p);
    }
    /// <summary>
    /// Bytes read from the stream but not yet consumed: the stream position at offset 12 minus the
    /// current position at offset 4. Example: 5000 read and 4200 processed gives 800.
    /// </summary>
    internal static uint MatchFinder_GetNumAvailableBytes(_CMatchFinder* p)
    {
        return (uint)(*(int*)((int)p + 12) - *(int*)((int)p + 4));
    }
    /// <summary>
    /// While the stream end flag at offset 76 is zero, this makes room in the block at offset 48 by
    /// moving the unconsumed bytes, plus keepSizeBefore history bytes, to the block start. Then it
    /// calls aag either way.
    /// </summary>
    internal static void SlideWindow(_CMatchFinder* p)
    {
        if (*(int*)((int)p + 76) == 0)
        {
            uint bufferBase = (uint)(*(int*)((int)p + 48));
            uint buffer = (uint)(*(int*)p);
            // The room left after the current position is blockSize (offset 60) minus (buffer −
            // bufferBase). Example: base 1000, block 4096, buffer 4800 leaves 296; with a reserve
            // of 300 at offset 68, the data is moved. memmove is needed because source and
            // destination can overlap.
            if ((uint)(*(int*)((int)p + 60) - (int)buffer + (int)bufferBase) <= (uint)(*(int*)((int)p + 68)))
            {
                uint keepSizeBefore = (uint)(*(int*)((int)p + 64));
                memmove((void*)bufferBase, (void*)(buffer - keepSizeBefore), (uint)(*(int*)((int)p + 12) - *(int*)((int)p + 4)) + keepSizeBefore);
                *(int*)p = *(int*)((int)p + 64) + *(int*)((int)p + 48);
            }
        }
        aag(p);
    }
}
