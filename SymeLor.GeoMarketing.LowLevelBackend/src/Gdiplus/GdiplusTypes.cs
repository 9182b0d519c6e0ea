using System.Runtime.InteropServices;

// The native types that the imports in Module1 and the DrawManager point at: the GDI+ flat API
// handles and enums (values as in GDI+), the thin GDI+ wrapper objects (a handle and the last
// status), and the Win32/COM/CRT types that only appear as pointers.

namespace Gdiplus
{
    /// <summary>
    /// Members count up from Ok = 0, so inserting or reordering a member shifts every later code
    /// that native calls return; Check only compares against Ok.
    /// </summary>
    internal enum Status { Ok = 0, GenericError, InvalidParameter, OutOfMemory, ObjectBusy, InsufficientBuffer, NotImplemented, Win32Error, WrongState, Aborted, FileNotFound, ValueOverflow, AccessDenied, UnknownImageFormat, FontFamilyNotFound, FontStyleNotFound, NotTrueTypeFont, UnsupportedGdiplusVersion, GdiplusNotInitialized, PropertyNotFound, PropertyNotSupported }
    internal enum CombineMode { Replace, Intersect, Union, Xor, Exclude, Complement }
    internal enum FillMode { Alternate, Winding }
    internal enum Unit { World, Display, Pixel, Point, Inch, Document, Millimeter }
    internal enum LineJoin { Miter, Bevel, Round, MiterClipped }
    /// <summary>
    /// The unassigned anchors follow NoAnchor, so SquareAnchor is 0x11 and ArrowAnchor is 0x14.
    /// </summary>
    internal enum LineCap { Flat, Square, Round, Triangle = 3, NoAnchor = 0x10, SquareAnchor, RoundAnchor, DiamondAnchor, ArrowAnchor, Custom = 0xff }
    /// <summary>
    /// Value 1 is skipped on purpose; a member added after Flat without an explicit value would
    /// become 1, not a valid cap.
    /// </summary>
    internal enum DashCap { Flat, Round = 2, Triangle = 3 }
    internal enum DashStyle { Solid, Dash, Dot, DashDot, DashDotDot, Custom }
    internal enum PenAlignment { Center, Inset }
    internal enum WrapMode { Tile, TileFlipX, TileFlipY, TileFlipXY, Clamp }
    internal enum MatrixOrder { Prepend, Append }
    internal enum SmoothingMode { Default, HighSpeed, HighQuality, None, AntiAlias }
    internal enum InterpolationMode { Default, LowQuality, HighQuality, Bilinear, NearestNeighbor, Bicubic, HighQualityBilinear, HighQualityBicubic }
    internal enum CompositingMode { SourceOver, SourceCopy }
    internal enum CompositingQuality { Default, HighSpeed, HighQuality, GammaCorrected, AssumeLinear }
    internal enum TextRenderingHint { SystemDefault, SingleBitPerPixelGridFit, SingleBitPerPixel, AntiAliasGridFit, AntiAlias, ClearTypeGridFit }
    internal enum StringAlignment { Near, Center, Far }
    internal enum BrushType { SolidColor, HatchFill, TextureFill, PathGradient, LinearGradient }
    internal enum ColorAdjustType { Default, Bitmap, Brush, Pen, Text, Count, Any }
    internal enum ColorMatrixFlags { Default, SkipGrays, AltGray }
    internal enum FlushIntention { Flush, Sync }

    /// <summary>
    /// These structs have no fields and only appear as pointer types; taking their size or
    /// dereferencing them reads nothing meaningful.
    /// </summary>
    internal struct GpGraphics { }
    internal struct GpImage { }
    internal struct GpBitmap { }
    internal struct GpCachedBitmap { }
    internal struct GpBrush { }
    internal struct GpSolidFill { }
    internal struct GpTexture { }
    internal struct GpLineGradient { }
    internal struct GpPathGradient { }
    internal struct GpPen { }
    internal struct GpPath { }
    internal struct GpRegion { }
    internal struct GpFont { }
    internal struct GpFontFamily { }
    internal struct GpFontCollection { }
    internal struct GpStringFormat { }
    internal struct GpImageAttributes { }
    internal struct GpCustomLineCap { }
    /// <summary>
    /// Matrix is also an opaque handle and only travels as Matrix* through the matrix and transform
    /// imports.
    /// </summary>
    internal struct Matrix { }

    /// <summary>
    /// DrawHelpers casts System.Drawing.Point* to this Point*, which works only while X and Y stay
    /// as two ints in this order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)] internal struct Point { public int X; public int Y; }
    [StructLayout(LayoutKind.Sequential)] internal struct Rect { public int X; public int Y; public int Width; public int Height; }
    [StructLayout(LayoutKind.Sequential)] internal struct RectF { public float X; public float Y; public float Width; public float Height; }
    [StructLayout(LayoutKind.Sequential)] internal struct CharacterRange { public int First; public int Length; }
    [StructLayout(LayoutKind.Sequential)] internal struct ColorMap { public uint OldColor; public uint NewColor; }
    /// <summary>
    /// The fixed buffer holds 25 floats, a 5 by 5 matrix of 100 bytes stored row by row.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)] internal unsafe struct ColorMatrix { public fixed float M[25]; }
    /// <summary>
    /// Points and Types each point at Count entries, one type byte per point.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)] internal unsafe struct PathData { public int Count; public PointF* Points; public byte* Types; }
    [StructLayout(LayoutKind.Sequential)] internal unsafe struct BitmapData { public uint Width; public uint Height; public int Stride; public int PixelFormat; public void* Scan0; public void* Reserved; }
    /// <summary>
    /// The two int fields stand in for 4-byte BOOL values, which keeps the native field offsets
    /// intact.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)] internal unsafe struct GdiplusStartupInput { public uint GdiplusVersion; public void* DebugEventCallback; public int SuppressBackgroundThread; public int SuppressExternalCodecs; }
    [StructLayout(LayoutKind.Sequential)] internal unsafe struct GdiplusStartupOutput { public void* NotificationHook; public void* NotificationUnhook; }

    // The GDI+ wrapper objects: the native handle, then the status of the last call.
    internal unsafe struct Graphics { public GpGraphics* Pointer; public Status Status; }
    /// <summary>
    /// Wrap&lt;T&gt; stores the handle in the first pointer-sized slot and the Status right after
    /// it. The Pointer-then-Status order must stay the same in every wrapper, and Bitmap keeps a
    /// GpImage* so that it shares Image's layout.
    /// </summary>
    internal unsafe struct Image { public GpImage* Pointer; public Status Status; }
    internal unsafe struct Bitmap { public GpImage* Pointer; public Status Status; }
    internal unsafe struct Brush { public GpBrush* Pointer; public Status Status; }
    internal unsafe struct Pen { public GpPen* Pointer; public Status Status; }
    internal unsafe struct Region { public GpRegion* Pointer; public Status Status; }
    internal unsafe struct GraphicsPath { public GpPath* Pointer; public Status Status; }
    internal unsafe struct Font { public GpFont* Pointer; public Status Status; }
    internal unsafe struct StringFormat { public GpStringFormat* Pointer; public Status Status; }
    internal unsafe struct ImageAttributes { public GpImageAttributes* Pointer; public Status Status; }
}

namespace std
{
    internal struct exception { }
}

namespace e
{
    internal static class Progress
    {
        /// <summary>
        /// The states are numbered 0 to 3 in the order listed.
        /// </summary>
        internal enum State { Uninitialized, Started, NativeInitialized, Completed }
    }
}

// Win32, COM and CRT types that only appear as pointers.
internal struct HDC__ { }
internal struct HRGN__ { }
internal struct HMETAFILE__ { }
internal struct IUnknown { }
internal struct IStream { }
internal struct IStorage { }
internal struct ILockBytes { }
internal struct IOleClientSite { }
internal struct IPersistStorage { }
internal struct IDataObject { }
internal struct IOleObject { }
internal struct AdviseSink { }
internal struct _s__ThrowInfo { }
internal struct _EXCEPTION_POINTERS { }
/// <summary>
/// Data4 is a single ulong covering the same eight bytes as the native byte array, so the struct
/// stays 16 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential)] internal struct _GUID { public uint Data1; public ushort Data2; public ushort Data3; public ulong Data4; }
/// <summary>
/// ptd is an IntPtr so it matches pointer size on both 32-bit and 64-bit processes.
/// </summary>
[StructLayout(LayoutKind.Sequential)] internal struct tagFORMATETC { public ushort cfFormat; public System.IntPtr ptd; public uint dwAspect; public int lindex; public uint tymed; }
/// <summary>
/// Two uints plus seven ulongs make 64 bytes. GlobalMemoryStatusEx expects dwLength to be set to
/// that size before the call.
/// </summary>
[StructLayout(LayoutKind.Sequential)] internal struct _MEMORYSTATUSEX { public uint dwLength; public uint dwMemoryLoad; public ulong ullTotalPhys; public ulong ullAvailPhys; public ulong ullTotalPageFile; public ulong ullAvailPageFile; public ulong ullTotalVirtual; public ulong ullAvailVirtual; public ulong ullAvailExtendedVirtual; }
