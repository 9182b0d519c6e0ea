/*
 * Binds C runtime, kernel32, GDI, GDI+ and OLE functions as static methods of one class so managed
 * code can call them with raw pointers, and keeps static fields pinned at fixed addresses. Five
 * kernel32-named memory functions are not imported but run over Marshal's HGlobal heap:
 * VirtualAlloc allocates p1 bytes and ignores its other arguments, VirtualFree and GlobalFree
 * release with FreeHGlobal, GlobalLock returns its argument, and GlobalUnlock returns 0. Blocks
 * from those helpers must go back through them, while malloc or @new blocks go back through free
 * or delete. GDI+ calls return a Status and need GdiplusStartup before them and GdiplusShutdown
 * after.
 */
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Runtime;
using System.Runtime.InteropServices;
using SymeLor.GeoMarketing.Interfaces;
using Gdiplus;

// ------------------------------------------------------------
#region - Module1
/// <summary> Module1. </summary>
internal unsafe partial class Module1
{
    // ------------------------------------------------------------
    [FixedAddressValueType]
    internal static int mk;
    /// <summary>
    /// FixedAddressValueType keeps this static at one address for its whole lifetime, so a pointer
    /// taken to it with the address-of operator stays valid and native code can hold it. The
    /// field's type comes from the e namespace and is used as it stands.
    /// </summary>
    [FixedAddressValueType]
    internal static e.Progress.State mn;
    /// <summary>
    /// A bool static held at a fixed address like its neighbours. Its default is false until
    /// something assigns it, because statics start zeroed.
    /// </summary>
    [FixedAddressValueType]
    internal static bool mp;
    /// <summary>
    /// A second static of the same e.Progress.State type, kept at its own fixed address. Writing
    /// through a pointer to one of these fields leaves the others unchanged, because each has
    /// separate storage.
    /// </summary>
    [FixedAddressValueType]
    internal static e.Progress.State ms;
    /// <summary>
    /// An int static pinned at a fixed address. It starts at 0 until code assigns it.
    /// </summary>
    [FixedAddressValueType]
    internal static int mu;
    /// <summary>
    /// Another e.Progress.State static at a fixed address, separate from mn, ms and na. Its address
    /// can be handed to native code without pinning it first, because the attribute already keeps
    /// it in place.
    /// </summary>
    [FixedAddressValueType]
    internal static e.Progress.State mx;
    /// <summary>
    /// The last e.Progress.State static in this group, also kept at a fixed address by the
    /// attribute.
    /// </summary>
    [FixedAddressValueType]
    internal static e.Progress.State na;
    /// <summary> size of application domain's exit list.</summary>
    [FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;
    /// <summary> 
    ///     user-supplied "onexit" function to be called before destructor
    ///     calls, for the global app domain.
    /// </summary>
    [FixedAddressValueType]
    internal static delegate*<void>* __onexitbegin_app_domain;
    /// <summary> 
    ///     user-supplied "onexit" function to be called after destructor
    ///     calls, for the global app domain.
    /// </summary>
    [FixedAddressValueType]
    internal static delegate*<void>* __onexitend_app_domain;
    /// <summary>
    /// An untyped pointer static kept at a fixed address. The garbage collector does not track what
    /// it points to, so the memory behind it is neither kept alive nor freed for it; whoever stores
    /// a pointer here must release it with the call that matches its allocator (free for malloc,
    /// VirtualFree or GlobalFree for the HGlobal helpers below).
    /// </summary>
    [FixedAddressValueType]
    internal static void* np;
    /// <summary>
    /// An int static pinned like the others. It starts at 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int nq;
    // ------------------------------------------------------------
    /// <summary>
    /// Decode a previously encoded pointer.
    /// </summary>
    /// <param name="Ptr">The encoded pointer.</param>
    /// <returns> The decoded pointer. </returns>
    [DllImport("KERNEL32.dll", EntryPoint = "DecodePointer", CallingConvention = CallingConvention.StdCall)]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SuppressUnmanagedCodeSecurity]
    [SecurityCritical]
    public static extern void* DecodePointer(void* Ptr);


    /// <summary> Encoded null. </summary>
    [DllImport("MSVCR100.dll", EntryPoint = "_encoded_null", CallingConvention = CallingConvention.Cdecl)]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SuppressUnmanagedCodeSecurity]
    [SecurityCritical]
    public static extern void* _encoded_null();


    /// <summary>
    /// Encode and obscure a pointer.
    /// </summary>
    /// <param name="Ptr">The pointer to be encoded.</param>
    /// <returns> The encoded pointer.</returns>
    [DllImport("KERNEL32.dll", EntryPoint = "EncodePointer", CallingConvention = CallingConvention.StdCall)]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SuppressUnmanagedCodeSecurity]
    [SecurityCritical]
    public static extern void* EncodePointer(void* Ptr);


    /// <summary>
    /// The name needs the @ prefix because new is a C# keyword; it binds the C runtime's malloc
    /// export, the same one the malloc method below binds. p0 is a 32-bit byte count, so one
    /// request cannot ask for more than uint.MaxValue bytes. Standard malloc returns null when it
    /// cannot allocate, so check the result before use. A block from here must be released with
    /// delete or free, which bind the runtime's free, and never with VirtualFree or GlobalFree,
    /// which hand the pointer to Marshal.FreeHGlobal on a different heap.
    /// </summary>
    [DllImport("msvcrt", EntryPoint = "malloc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void* @new(uint p0);


    /// <summary> Memory copies.</summary>
    [DllImport("msvcrt", EntryPoint = "memcpy_s", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int memcpy_s(void* p0, uint p1, void* p2, uint p3);


    /// <summary> Deletes. </summary>
    [DllImport("msvcrt", EntryPoint = "free", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void delete(void* p0);


    /// <summary> Closes the given p 0.</summary>
    [DllImport("msvcrt", EntryPoint = "_close", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int _close(int p0);


    /// <summary> Cxx query exception size. </summary>
    [DllImport("msvcrt", EntryPoint = "__CxxQueryExceptionSize", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxQueryExceptionSize();


    /// <summary> Cxx detect rethrow. </summary>
    [DllImport("msvcrt", EntryPoint = "__CxxDetectRethrow", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxDetectRethrow(void* p0);


    /// <summary> Writes. </summary>
    [DllImport("msvcrt", EntryPoint = "_write", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int _write(int p0, void* p1, uint p2);


    /// <summary> Reallocs. </summary>
    [DllImport("msvcrt", EntryPoint = "realloc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void* realloc(void* p0, uint p1);


    /// <summary> Global memory status ex.</summary>
    [DllImport("kernel32", EntryPoint = "GlobalMemoryStatusEx", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int GlobalMemoryStatusEx(_MEMORYSTATUSEX* p0);


    /// <summary> Tells.</summary>
    [DllImport("msvcrt", EntryPoint = "_telli64", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern long _telli64(int p0);


    /// <summary> Cxx unregister exception object. </summary>
    [DllImport("msvcrt", EntryPoint = "__CxxUnregisterExceptionObject", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void __CxxUnregisterExceptionObject(void* p0, int p1);


    /// <summary> Virtual alloc.</summary>
    // kernel32 memory is Marshal's native heap here
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static void* VirtualAlloc(void* p0, uint p1, uint p2, uint p3) { return Marshal.AllocHGlobal((int)p1).ToPointer(); }


    /// <summary> Cxx exception filter. </summary>
    [DllImport("msvcrt", EntryPoint = "__CxxExceptionFilter", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);


    /// <summary> Reads. </summary>
    [DllImport("msvcrt", EntryPoint = "_read", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int _read(int p0, void* p1, uint p2);


    /// <summary> Wtempnams. </summary>
    [DllImport("msvcrt", EntryPoint = "_wtempnam", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern char* _wtempnam(char* p0, char* p1);


    /// <summary> Sizes.</summary>
    [DllImport("msvcrt", EntryPoint = "_chsize_s", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int _chsize_s(int p0, long p1);


    /// <summary> Virtual free.</summary>
    // kernel32 memory is Marshal's native heap here
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static int VirtualFree(void* p0, uint p1, uint p2) { Marshal.FreeHGlobal((System.IntPtr)p0); return 1; }


    /// <summary> Cxx register exception object. </summary>
    [DllImport("msvcrt", EntryPoint = "__CxxRegisterExceptionObject", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxRegisterExceptionObject(void* p0, void* p1);


    /// <summary> Mallocs. </summary>
    [DllImport("msvcrt", EntryPoint = "malloc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void* malloc(uint p0);


    /// <summary> Frees.</summary>
    [DllImport("msvcrt", EntryPoint = "free", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void free(void* p0);


    /// <summary> Memmoves. </summary>
    [DllImport("msvcrt", EntryPoint = "memmove", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void* memmove(void* p0, void* p1, uint p2);


    /// <summary> Wsopen.</summary>
    [DllImport("msvcrt", EntryPoint = "_wsopen_s", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int _wsopen_s(int* p0, char* p1, int p2, int p3, int p4);


    /// <summary> Lseeki64.</summary>
    [DllImport("msvcrt", EntryPoint = "_lseeki64", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern long _lseeki64(int p0, long p1, int p2);


    /// <summary> Cxx throw exception. </summary>
    [DllImport("msvcrt", EntryPoint = "_CxxThrowException", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _CxxThrowException(void* p0, _s__ThrowInfo* p1);


    /// <summary> Sets the meta rgn.</summary>
    [DllImport("gdi32", EntryPoint = "SetMetaRgn", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int SetMetaRgn(HDC__* p0);


    /// <summary> Deletes the object.</summary>
    [DllImport("gdiplus", EntryPoint = "GdipDeleteRegion", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int DeleteObject(void* p0);


    /// <summary>
    /// Binds the msvcrt export named aen exactly as written, with the cdecl convention, one untyped
    /// pointer argument and no result. The pointer passes to native code as an address, so the
    /// memory it points at must stay in place for the whole call. DllImport resolves the export on
    /// first call, so a missing export throws EntryPointNotFoundException then rather than at load
    /// time. Because SetLastError is true, Marshal.GetLastWin32Error reads the error code this call
    /// left.
    /// </summary>
    [DllImport("msvcrt", EntryPoint = "aen", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void aen(void* p0);


    /// <summary> Selects the clip rgn.</summary>
    [DllImport("gdi32", EntryPoint = "SelectClipRgn", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int SelectClipRgn(HDC__* p0, HRGN__* p1);


    /// <summary> Saves the dc.</summary>
    [DllImport("gdi32", EntryPoint = "SaveDC", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int SaveDC(HDC__* p0);


    /// <summary>
    /// Binds the msvcrt export aeo with cdecl, passing one 32-bit unsigned argument and getting
    /// back an untyped pointer. The returned pointer is not tracked by the garbage collector, so
    /// nothing frees it automatically. As with the other imports, a missing export surfaces as
    /// EntryPointNotFoundException on the first call, not when the class loads.
    /// </summary>
    [DllImport("msvcrt", EntryPoint = "aeo", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void* aeo(uint p0);


    /// <summary> Gdip add path pie. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipAddPathPie", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipAddPathPie(GpPath* p0, float p1, float p2, float p3, float p4, float p5, float p6);


    /// <summary> Gdip get clip bounds. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipGetClipBounds", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipGetClipBounds(GpGraphics* p0, RectF* p1);


    /// <summary> Gdip set clip hrgn. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipSetClipHrgn", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipSetClipHrgn(GpGraphics* p0, HRGN__* p1, CombineMode p2);


    /// <summary> Gdip set pen line join. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipSetPenLineJoin", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipSetPenLineJoin(GpPen* p0, LineJoin p1);


    /// <summary> Gdip delete string format. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipDeleteStringFormat", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipDeleteStringFormat(GpStringFormat* p0);


    /// <summary> Gdip draw polygon i. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipDrawPolygonI", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipDrawPolygonI(GpGraphics* p0, GpPen* p1, Point* p2, int p3);


    /// <summary> Gdip create pen 1. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipCreatePen1", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipCreatePen1(uint p0, float p1, Unit p2, GpPen** p3);


    /// <summary> Gdip release dc. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipReleaseDC", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipReleaseDC(GpGraphics* p0, HDC__* p1);


    /// <summary> Gdip get image width. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipGetImageWidth", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipGetImageWidth(GpImage* p0, uint* p1);


    /// <summary> Gdip create path. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipCreatePath", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipCreatePath(FillMode p0, GpPath** p1);


    /// <summary> Gdip set pen dash style. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipSetPenDashStyle", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipSetPenDashStyle(GpPen* p0, DashStyle p1);


    /// <summary> Gdip fill ellipse. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipFillEllipse", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipFillEllipse(GpGraphics* p0, GpBrush* p1, float p2, float p3, float p4, float p5);


    /// <summary> Gdip get path data. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipGetPathData", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipGetPathData(GpPath* p0, PathData* p1);


    /// <summary> Gdip flatten path. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipFlattenPath", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipFlattenPath(GpPath* p0, Matrix* p1, float p2);


    /// <summary> Gdip set clip path. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipSetClipPath", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipSetClipPath(GpGraphics* p0, GpPath* p1, CombineMode p2);


    /// <summary> Gdip clone image. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipCloneImage", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipCloneImage(GpImage* p0, GpImage** p1);


    /// <summary> Gdip add path curve. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipAddPathCurve", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipAddPathCurve(GpPath* p0, PointF* p1, int p2);


    /// <summary> Gdip fill rectangle i. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipFillRectangleI", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipFillRectangleI(GpGraphics* p0, GpBrush* p1, int p2, int p3, int p4, int p5);


    /// <summary> Gdip get solid fill color. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipGetSolidFillColor", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipGetSolidFillColor(GpSolidFill* p0, uint* p1);


    /// <summary> Gdip bitmap lock bits. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipBitmapLockBits", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipBitmapLockBits(GpBitmap* p0, Rect* p1, uint p2, int p3, BitmapData* p4);


    /// <summary> Gdip string format get generic typographic. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipStringFormatGetGenericTypographic", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipStringFormatGetGenericTypographic(GpStringFormat** p0);


    /// <summary> Gdip set pen start cap. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipSetPenStartCap", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipSetPenStartCap(GpPen* p0, LineCap p1);


    /// <summary> Gdip draw cached bitmap. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipDrawCachedBitmap", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipDrawCachedBitmap(GpGraphics* p0, GpCachedBitmap* p1, int p2, int p3);


    /// <summary> Gdip set interpolation mode. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipSetInterpolationMode", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipSetInterpolationMode(GpGraphics* p0, InterpolationMode p1);


    /// <summary> Gdip create cached bitmap. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipCreateCachedBitmap", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipCreateCachedBitmap(GpBitmap* p0, GpGraphics* p1, GpCachedBitmap** p2);


    /// <summary> Gdip delete matrix. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipDeleteMatrix", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipDeleteMatrix(Matrix* p0);


    /// <summary> Gdip get path last point. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipGetPathLastPoint", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipGetPathLastPoint(GpPath* p0, PointF* p1);


    /// <summary> Gdip fill path. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipFillPath", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipFillPath(GpGraphics* p0, GpBrush* p1, GpPath* p2);


    /// <summary> Gdip get image bounds. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipGetImageBounds", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipGetImageBounds(GpImage* p0, RectF* p1, Unit* p2);


    /// <summary> Gdip get pen width. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipGetPenWidth", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipGetPenWidth(GpPen* p0, float* p1);


    /// <summary> Gdip draw arc. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipDrawArc", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipDrawArc(GpGraphics* p0, GpPen* p1, float p2, float p3, float p4, float p5, float p6, float p7);


    /// <summary> Gdip draw line. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipDrawLine", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipDrawLine(GpGraphics* p0, GpPen* p1, float p2, float p3, float p4, float p5);


    /// <summary> Gdip draw image rect. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipDrawImageRect", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipDrawImageRect(GpGraphics* p0, GpImage* p1, float p2, float p3, float p4, float p5);


    /// <summary> Gdip set compositing quality. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipSetCompositingQuality", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipSetCompositingQuality(GpGraphics* p0, CompositingQuality p1);


    /// <summary> Gdip create from hdc. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipCreateFromHDC", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipCreateFromHDC(HDC__* p0, GpGraphics** p1);


    /// <summary> Gdip get string format line align. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipGetStringFormatLineAlign", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipGetStringFormatLineAlign(GpStringFormat* p0, StringAlignment* p1);


    /// <summary> Gdip get font height. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipGetFontHeight", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipGetFontHeight(GpFont* p0, GpGraphics* p1, float* p2);


    /// <summary> Gdip create font family from name. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipCreateFontFamilyFromName", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipCreateFontFamilyFromName(char* p0, GpFontCollection* p1, GpFontFamily** p2);


    /// <summary> Gdip create region. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipCreateRegion", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipCreateRegion(GpRegion** p0);


    /// <summary> Gdip transform matrix points. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipTransformMatrixPoints", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipTransformMatrixPoints(Matrix* p0, PointF* p1, int p2);


    /// <summary> Gdip get path types. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipGetPathTypes", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipGetPathTypes(GpPath* p0, byte* p1, int p2);


    /// <summary> Gdip fill rectangle. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipFillRectangle", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipFillRectangle(GpGraphics* p0, GpBrush* p1, float p2, float p3, float p4, float p5);


    /// <summary> Gdip translate world transform. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipTranslateWorldTransform", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipTranslateWorldTransform(GpGraphics* p0, float p1, float p2, MatrixOrder p3);


    /// <summary> Gdip set compositing mode. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipSetCompositingMode", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipSetCompositingMode(GpGraphics* p0, CompositingMode p1);


    /// <summary> Gdip get world transform. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipGetWorldTransform", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipGetWorldTransform(GpGraphics* p0, Matrix* p1);


    /// <summary> Gdip get dc. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipGetDC", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipGetDC(GpGraphics* p0, HDC__** p1);


    /// <summary> Gdip set pen custom end cap. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipSetPenCustomEndCap", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipSetPenCustomEndCap(GpPen* p0, GpCustomLineCap* p1);


    /// <summary> Gdip clone string format. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipCloneStringFormat", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipCloneStringFormat(GpStringFormat* p0, GpStringFormat** p1);


    /// <summary> Gdip draw string. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipDrawString", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipDrawString(GpGraphics* p0, char* p1, int p2, GpFont* p3, RectF* p4, GpStringFormat* p5, GpBrush* p6);


    /// <summary> Gdip measure character ranges. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipMeasureCharacterRanges", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipMeasureCharacterRanges(GpGraphics* p0, char* p1, int p2, GpFont* p3, RectF* p4,
        GpStringFormat* p5, int p6, GpRegion** p7);


    /// <summary> Gdip translate clip. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipTranslateClip", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipTranslateClip(GpGraphics* p0, float p1, float p2);


    /// <summary> Gdip draw rectangle. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipDrawRectangle", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipDrawRectangle(GpGraphics* p0, GpPen* p1, float p2, float p3, float p4, float p5);


    /// <summary> Gdip create image attributes. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipCreateImageAttributes", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipCreateImageAttributes(GpImageAttributes** p0);


    /// <summary> Gdip get path points i. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipGetPathPointsI", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipGetPathPointsI(GpPath* p0, Point* p1, int p2);


    /// <summary> Gdip draw image points. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipDrawImagePoints", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipDrawImagePoints(GpGraphics* p0, GpImage* p1, PointF* p2, int p3);


    /// <summary> Gdip rotate matrix. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipRotateMatrix", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipRotateMatrix(Matrix* p0, float p1, MatrixOrder p2);


    /// <summary> Gdip get generic font family sans serif. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipGetGenericFontFamilySansSerif", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipGetGenericFontFamilySansSerif(GpFontFamily** p0);


    /// <summary> Gdip delete region. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipDeleteRegion", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipDeleteRegion(GpRegion* p0);


    /// <summary> Gdip transform path. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipTransformPath", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipTransformPath(GpPath* p0, Matrix* p1);


    /// <summary> Gdip delete path. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipDeletePath", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipDeletePath(GpPath* p0);


    /// <summary> Gdip set page unit. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipSetPageUnit", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipSetPageUnit(GpGraphics* p0, Unit p1);


    /// <summary> Gdip set pen dash cap 197819. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipSetPenDashCap197819", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipSetPenDashCap197819(GpPen* p0, DashCap p1);


    /// <summary> Gdip rotate world transform. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipRotateWorldTransform", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipRotateWorldTransform(GpGraphics* p0, float p1, MatrixOrder p2);


    /// <summary> Gdip add path polygon. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipAddPathPolygon", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipAddPathPolygon(GpPath* p0, PointF* p1, int p2);


    /// <summary> Gdip get font size. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipGetFontSize", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipGetFontSize(GpFont* p0, float* p1);


    /// <summary> Gdip set texture wrap mode. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipSetTextureWrapMode", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipSetTextureWrapMode(GpTexture* p0, WrapMode p1);


    /// <summary> Gdip set pen end cap. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipSetPenEndCap", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipSetPenEndCap(GpPen* p0, LineCap p1);


    /// <summary> Gdip add path string. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipAddPathString", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipAddPathString(GpPath* p0, char* p1, int p2, GpFontFamily* p3, int p4, float p5,
        RectF* p6, GpStringFormat* p7);


    /// <summary> Gdip create region path. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipCreateRegionPath", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipCreateRegionPath(GpPath* p0, GpRegion** p1);


    /// <summary> Gdip add path string i. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipAddPathStringI", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipAddPathStringI(GpPath* p0, char* p1, int p2, GpFontFamily* p3, int p4, float p5,
        Rect* p6, GpStringFormat* p7);


    /// <summary> Gdip create font. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipCreateFont", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipCreateFont(GpFontFamily* p0, float p1, int p2, Unit p3, GpFont** p4);


    /// <summary> Gdip add path line. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipAddPathLine", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipAddPathLine(GpPath* p0, float p1, float p2, float p3, float p4);


    /// <summary> Gdip add path ellipse. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipAddPathEllipse", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipAddPathEllipse(GpPath* p0, float p1, float p2, float p3, float p4);


    /// <summary> Gdip dispose image. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipDisposeImage", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipDisposeImage(GpImage* p0);


    /// <summary> Gdip create matrix 2. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipCreateMatrix2", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipCreateMatrix2(float p0, float p1, float p2, float p3, float p4, float p5,
        Matrix** p6);


    /// <summary> Gdip set string format measurable character ranges. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipSetStringFormatMeasurableCharacterRanges", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipSetStringFormatMeasurableCharacterRanges(GpStringFormat* p0, int p1,
        CharacterRange* p2);


    /// <summary> Gdip set matrix elements. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipSetMatrixElements", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipSetMatrixElements(Matrix* p0, float p1, float p2, float p3, float p4, float p5, float p6);


    /// <summary> Gdip set image attributes color keys. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipSetImageAttributesColorKeys", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipSetImageAttributesColorKeys(GpImageAttributes* p0, ColorAdjustType p1, int p2, uint p3, uint p4);


    /// <summary> Gdip combine region rect. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipCombineRegionRect", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipCombineRegionRect(GpRegion* p0, RectF* p1, CombineMode p2);


    /// <summary> Gdip fill pie. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipFillPie", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipFillPie(GpGraphics* p0, GpBrush* p1, float p2, float p3, float p4, float p5, float p6, float p7);


    /// <summary> Gdip alloc. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipAlloc", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void* GdipAlloc(uint p0);


    /// <summary> Gdip set pen color. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipSetPenColor", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipSetPenColor(GpPen* p0, uint p1);


    /// <summary> Gdip dispose image attributes. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipDisposeImageAttributes", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipDisposeImageAttributes(GpImageAttributes* p0);


    /// <summary> Gdip translate matrix. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipTranslateMatrix", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipTranslateMatrix(Matrix* p0, float p1, float p2, MatrixOrder p3);


    /// <summary> Gdip is visible region point i. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipIsVisibleRegionPointI", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipIsVisibleRegionPointI(GpRegion* p0, int p1, int p2, GpGraphics* p3, int* p4);


    /// <summary> Gdip draw image i. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipDrawImageI", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipDrawImageI(GpGraphics* p0, GpImage* p1, int p2, int p3);


    /// <summary> Gdip load image from stream icm. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipLoadImageFromStreamICM", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipLoadImageFromStreamICM(IStream* p0, GpImage** p1);


    /// <summary> Gdip create solid fill. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipCreateSolidFill", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipCreateSolidFill(uint p0, GpSolidFill** p1);


    /// <summary> Gdip bitmap unlock bits. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipBitmapUnlockBits", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipBitmapUnlockBits(GpBitmap* p0, BitmapData* p1);


    /// <summary> Gdip get brush type. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipGetBrushType", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipGetBrushType(GpBrush* p0, BrushType* p1);


    /// <summary> Gdip draw lines. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipDrawLines", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipDrawLines(GpGraphics* p0, GpPen* p1, PointF* p2, int p3);


    /// <summary> Gdip delete font family. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipDeleteFontFamily", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipDeleteFontFamily(GpFontFamily* p0);


    /// <summary> Gdip create pen 2. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipCreatePen2", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipCreatePen2(GpBrush* p0, float p1, Unit p2, GpPen** p3);


    /// <summary> Gdip draw polygon. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipDrawPolygon", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipDrawPolygon(GpGraphics* p0, GpPen* p1, PointF* p2, int p3);


    /// <summary> Gdip widen path. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipWidenPath", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipWidenPath(GpPath* p0, GpPen* p1, Matrix* p2, float p3);


    /// <summary> Gdip get texture image. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipGetTextureImage", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipGetTextureImage(GpTexture* p0, GpImage** p1);


    /// <summary> Gdip create region hrgn. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipCreateRegionHrgn", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipCreateRegionHrgn(HRGN__* p0, GpRegion** p1);


    /// <summary> Gdip get family. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipGetFamily", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipGetFamily(GpFont* p0, GpFontFamily** p1);


    /// <summary> Gdip set line preset blend. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipSetLinePresetBlend", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipSetLinePresetBlend(GpLineGradient* p0, uint* p1, float* p2, int p3);


    /// <summary> Gdip scale texture transform. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipScaleTextureTransform", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipScaleTextureTransform(GpTexture* p0, float p1, float p2, MatrixOrder p3);


    /// <summary> Gdip create texture. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipCreateTexture", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipCreateTexture(GpImage* p0, WrapMode p1, GpTexture** p2);


    /// <summary> Gdip get dpi x. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipGetDpiX", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipGetDpiX(GpGraphics* p0, float* p1);


    /// <summary> Gdip flush. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipFlush", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipFlush(GpGraphics* p0, FlushIntention p1);


    /// <summary> Gdip close path figure. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipClosePathFigure", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipClosePathFigure(GpPath* p0);


    /// <summary> Gdip set smoothing mode. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipSetSmoothingMode", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipSetSmoothingMode(GpGraphics* p0, SmoothingMode p1);


    /// <summary> Gdip set pen line cap 197819. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipSetPenLineCap197819", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipSetPenLineCap197819(GpPen* p0, LineCap p1, LineCap p2, DashCap p3);


    /// <summary> Gdip get region bounds. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipGetRegionBounds", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipGetRegionBounds(GpRegion* p0, GpGraphics* p1, RectF* p2);


    /// <summary> Gdip create region rect i. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipCreateRegionRectI", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipCreateRegionRectI(Rect* p0, GpRegion** p1);


    /// <summary> Gdip set image attributes remap table. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipSetImageAttributesRemapTable", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipSetImageAttributesRemapTable(GpImageAttributes* p0, ColorAdjustType p1, int p2,
        uint p3, ColorMap* p4);


    /// <summary> Gdip set pen custom start cap. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipSetPenCustomStartCap", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipSetPenCustomStartCap(GpPen* p0, GpCustomLineCap* p1);


    /// <summary> Gdip draw image. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipDrawImage", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipDrawImage(GpGraphics* p0, GpImage* p1, float p2, float p3);


    /// <summary> Gdip graphics clear. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipGraphicsClear", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipGraphicsClear(GpGraphics* p0, uint p1);


    /// <summary> Gdip set world transform. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipSetWorldTransform", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipSetWorldTransform(GpGraphics* p0, Matrix* p1);


    /// <summary> Gdip set string format align. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipSetStringFormatAlign", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipSetStringFormatAlign(GpStringFormat* p0, StringAlignment p1);


    /// <summary> Gdip multiply world transform. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipMultiplyWorldTransform", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipMultiplyWorldTransform(GpGraphics* p0, Matrix* p1, MatrixOrder p2);


    /// <summary> Gdip draw image rect i. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipDrawImageRectI", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipDrawImageRectI(GpGraphics* p0, GpImage* p1, int p2, int p3, int p4, int p5);


    /// <summary> Gdip get image graphics context. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipGetImageGraphicsContext", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipGetImageGraphicsContext(GpImage* p0, GpGraphics** p1);


    /// <summary> Gdip create path gradient from path. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipCreatePathGradientFromPath", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipCreatePathGradientFromPath(GpPath* p0, GpPathGradient** p1);


    /// <summary> Gdip get font style. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipGetFontStyle", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipGetFontStyle(GpFont* p0, int* p1);


    /// <summary> Gdip add path line 2. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipAddPathLine2", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipAddPathLine2(GpPath* p0, PointF* p1, int p2);


    /// <summary> Gdip set clip rect i. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipSetClipRectI", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipSetClipRectI(GpGraphics* p0, int p1, int p2, int p3, int p4, CombineMode p5);


    /// <summary> Gdip add path ellipse i. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipAddPathEllipseI", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipAddPathEllipseI(GpPath* p0, int p1, int p2, int p3, int p4);


    /// <summary> Gdip set pen dash array. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipSetPenDashArray", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipSetPenDashArray(GpPen* p0, float* p1, int p2);


    /// <summary> Gdip add path rectangle. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipAddPathRectangle", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipAddPathRectangle(GpPath* p0, float p1, float p2, float p3, float p4);


    /// <summary> Gdip get dpi y. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipGetDpiY", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipGetDpiY(GpGraphics* p0, float* p1);


    /// <summary> Gdip delete graphics. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipDeleteGraphics", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipDeleteGraphics(GpGraphics* p0);


    /// <summary> Gdip create bitmap from scan 0. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipCreateBitmapFromScan0", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipCreateBitmapFromScan0(int p0, int p1, int p2, int p3, byte* p4, GpBitmap** p5);


    /// <summary> Gdip set texture transform. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipSetTextureTransform", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipSetTextureTransform(GpTexture* p0, Matrix* p1);


    /// <summary> Gdip get path world bounds. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipGetPathWorldBounds", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipGetPathWorldBounds(GpPath* p0, RectF* p1, Matrix* p2, GpPen* p3);


    /// <summary> Gdip delete font. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipDeleteFont", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipDeleteFont(GpFont* p0);


    /// <summary> Gdip get clip. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipGetClip", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipGetClip(GpGraphics* p0, GpRegion* p1);


    /// <summary> Gdip draw path. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipDrawPath", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipDrawPath(GpGraphics* p0, GpPen* p1, GpPath* p2);


    /// <summary> Gdip set pen mode. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipSetPenMode", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipSetPenMode(GpPen* p0, PenAlignment p1);


    /// <summary> Gdip create matrix. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipCreateMatrix", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipCreateMatrix(Matrix** p0);


    /// <summary> Gdip get image pixel format. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipGetImagePixelFormat", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipGetImagePixelFormat(GpImage* p0, int* p1);


    /// <summary> Gdip set page scale. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipSetPageScale", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipSetPageScale(GpGraphics* p0, float p1);


    /// <summary> Gdip set text rendering hint. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipSetTextRenderingHint", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipSetTextRenderingHint(GpGraphics* p0, TextRenderingHint p1);


    /// <summary> Gdip get string format align. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipGetStringFormatAlign", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipGetStringFormatAlign(GpStringFormat* p0, StringAlignment* p1);


    /// <summary> Gdip create bitmap from graphics. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipCreateBitmapFromGraphics", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipCreateBitmapFromGraphics(int p0, int p1, GpGraphics* p2, GpBitmap** p3);


    /// <summary> Gdip add path line 2 i. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipAddPathLine2I", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipAddPathLine2I(GpPath* p0, Point* p1, int p2);


    /// <summary> Gdip bitmap set resolution. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipBitmapSetResolution", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipBitmapSetResolution(GpBitmap* p0, float p1, float p2);


    /// <summary> Gdip create texture iai. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipCreateTextureIAI", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipCreateTextureIAI(GpImage* p0, GpImageAttributes* p1, int p2, int p3, int p4, int p5,
        GpTexture** p6);


    /// <summary> Gdip bitmap set pixel. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipBitmapSetPixel", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipBitmapSetPixel(GpBitmap* p0, int p1, int p2, uint p3);


    /// <summary> Gdip create bitmap from stream. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipCreateBitmapFromStream", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipCreateBitmapFromStream(IStream* p0, GpBitmap** p1);


    /// <summary> Gdip set clip rect. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipSetClipRect", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipSetClipRect(GpGraphics* p0, float p1, float p2, float p3, float p4, CombineMode p5);


    /// <summary> Gdip start path figure. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipStartPathFigure", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipStartPathFigure(GpPath* p0);


    /// <summary> Gdip get path points. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipGetPathPoints", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipGetPathPoints(GpPath* p0, PointF* p1, int p2);


    /// <summary> Gdip set string format line align. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipSetStringFormatLineAlign", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipSetStringFormatLineAlign(GpStringFormat* p0, StringAlignment p1);


    /// <summary> Gdip clone pen. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipClonePen", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipClonePen(GpPen* p0, GpPen** p1);


    /// <summary> Gdip measure string. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipMeasureString", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipMeasureString(GpGraphics* p0, char* p1, int p2, GpFont* p3, RectF* p4,
        GpStringFormat* p5, RectF* p6, int* p7, int* p8);


    /// <summary> Gdip translate texture transform. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipTranslateTextureTransform", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipTranslateTextureTransform(GpTexture* p0, float p1, float p2, MatrixOrder p3);


    /// <summary> Gdip add path arc. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipAddPathArc", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipAddPathArc(GpPath* p0, float p1, float p2, float p3, float p4, float p5, float p6);


    /// <summary> Gdip fill polygon i. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipFillPolygonI", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipFillPolygonI(GpGraphics* p0, GpBrush* p1, Point* p2, int p3, FillMode p4);


    /// <summary> Gdip draw ellipse. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipDrawEllipse", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipDrawEllipse(GpGraphics* p0, GpPen* p1, float p2, float p3, float p4, float p5);


    /// <summary> Gdip fill polygon. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipFillPolygon", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipFillPolygon(GpGraphics* p0, GpBrush* p1, PointF* p2, int p3, FillMode p4);


    /// <summary> Gdip set path gradient preset blend. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipSetPathGradientPresetBlend", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipSetPathGradientPresetBlend(GpPathGradient* p0, uint* p1, float* p2, int p3);


    /// <summary> Gdip add path path. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipAddPathPath", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipAddPathPath(GpPath* p0, GpPath* p1, int p2);


    /// <summary> Gdip get image height. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipGetImageHeight", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipGetImageHeight(GpImage* p0, uint* p1);


    /// <summary> Gdip set image attributes color matrix. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipSetImageAttributesColorMatrix", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipSetImageAttributesColorMatrix(GpImageAttributes* p0, ColorAdjustType p1, int p2,
        ColorMatrix* p3, ColorMatrix* p4, ColorMatrixFlags p5);


    /// <summary> Gdip get string format flags. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipGetStringFormatFlags", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipGetStringFormatFlags(GpStringFormat* p0, int* p1);


    /// <summary> Gdip create path 2. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipCreatePath2", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipCreatePath2(PointF* p0, byte* p1, int p2, FillMode p3, GpPath** p4);


    /// <summary> Gdip delete custom line cap. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipDeleteCustomLineCap", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipDeleteCustomLineCap(GpCustomLineCap* p0);


    /// <summary> Gdip create custom line cap. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipCreateCustomLineCap", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipCreateCustomLineCap(GpPath* p0, GpPath* p1, LineCap p2, float p3,
        GpCustomLineCap** p4);


    /// <summary> Gdip get region hrgn. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipGetRegionHRgn", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipGetRegionHRgn(GpRegion* p0, GpGraphics* p1, HRGN__** p2);


    /// <summary> Gdip clone bitmap area i. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipCloneBitmapAreaI", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipCloneBitmapAreaI(int p0, int p1, int p2, int p3, int p4, GpBitmap* p5,
        GpBitmap** p6);


    /// <summary> Gdip clone brush. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipCloneBrush", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipCloneBrush(GpBrush* p0, GpBrush** p1);


    /// <summary> Gdip reset path. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipResetPath", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipResetPath(GpPath* p0);


    /// <summary> Gdip get smoothing mode. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipGetSmoothingMode", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipGetSmoothingMode(GpGraphics* p0, SmoothingMode* p1);


    /// <summary> Gdip create line brush from rect with angle. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipCreateLineBrushFromRectWithAngle", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipCreateLineBrushFromRectWithAngle(RectF* p0, uint p1, uint p2, float p3, int p4,
        WrapMode p5, GpLineGradient** p6);


    /// <summary> Gdip get interpolation mode. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipGetInterpolationMode", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipGetInterpolationMode(GpGraphics* p0, InterpolationMode* p1);


    /// <summary> Gdip delete pen. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipDeletePen", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipDeletePen(GpPen* p0);


    /// <summary> Gdip set clip region. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipSetClipRegion", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipSetClipRegion(GpGraphics* p0, GpRegion* p1, CombineMode p2);


    /// <summary> Gdip get point count. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipGetPointCount", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipGetPointCount(GpPath* p0, int* p1);


    /// <summary> Gdip free. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipFree", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void GdipFree(void* p0);


    /// <summary> Gdip delete brush. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipDeleteBrush", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipDeleteBrush(GpBrush* p0);


    /// <summary> Gdip load image from stream. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipLoadImageFromStream", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipLoadImageFromStream(IStream* p0, GpImage** p1);


    /// <summary> Gdip delete cached bitmap. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipDeleteCachedBitmap", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipDeleteCachedBitmap(GpCachedBitmap* p0);


    /// <summary> Gdip set string format flags. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipSetStringFormatFlags", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipSetStringFormatFlags(GpStringFormat* p0, int p1);


    /// <summary> Gdip draw pie. </summary>
    [DllImport("gdiplus", EntryPoint = "GdipDrawPie", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdipDrawPie(GpGraphics* p0, GpPen* p1, float p2, float p3, float p4, float p5, float p6, float p7);


    /// <summary>
    /// Binds the msvcrt export aep with cdecl and one sbyte pointer, the C# form of a pointer to
    /// 8-bit signed chars. The address passes through unchanged with no string marshalling, so a
    /// managed buffer must be pinned, for example with fixed, for the length of the call.
    /// </summary>
    [DllImport("msvcrt", EntryPoint = "aep", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void aep(sbyte* p0);


    /// <summary>
    /// Binds the msvcrt export aeq with the same shape as aep: cdecl, one sbyte pointer, no result.
    /// The argument reaches native code as a bare address, so its buffer must not move while the
    /// call runs.
    /// </summary>
    [DllImport("msvcrt", EntryPoint = "aeq", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void aeq(sbyte* p0);


    /// <summary>
    /// Binds the msvcrt export aer with ThisCall, so on x86 p0 travels in ECX as the this pointer
    /// and p1 goes on the stack. On x64 there is one native convention and the ThisCall setting has
    /// no separate effect. This overload passes a second std.exception pointer and returns a
    /// std.exception pointer; both are raw addresses the garbage collector does not track.
    /// </summary>
    [DllImport("msvcrt", EntryPoint = "aer", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern std.exception* aer(std.exception* p0, std.exception* p1);


    /// <summary>
    /// A second overload bound to the same aer export. C# picks it when the second argument is an
    /// sbyte double pointer, but native code receives a plain pointer in that slot either way, so
    /// both overloads reach the one native function with p0 as the this pointer.
    /// </summary>
    [DllImport("msvcrt", EntryPoint = "aer", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern std.exception* aer(std.exception* p0, sbyte** p1);


    /// <summary>
    /// Binds the msvcrt export aes with ThisCall and only the object pointer, so on x86 p0 arrives
    /// in ECX and nothing else is passed. It returns nothing; any error shows only through
    /// Marshal.GetLastWin32Error, since SetLastError is true.
    /// </summary>
    [DllImport("msvcrt", EntryPoint = "aes", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void aes(std.exception* p0);


    /// <summary> Restores the dc.</summary>
    [DllImport("gdi32", EntryPoint = "RestoreDC", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int RestoreDC(HDC__* p0, int p1);


    /// <summary> Stg create docfile on i lock bytes. </summary>
    [DllImport("ole32", EntryPoint = "StgCreateDocfileOnILockBytes", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int StgCreateDocfileOnILockBytes(ILockBytes* p0, uint p1, uint p2, IStorage** p3);


    /// <summary> Ole run. </summary>
    [DllImport("ole32", EntryPoint = "OleRun", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int OleRun(IUnknown* p0);


    /// <summary> Ole save. </summary>
    [DllImport("ole32", EntryPoint = "OleSave", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int OleSave(IPersistStorage* p0, IStorage* p1, int p2);


    /// <summary> Stg open storage on i lock bytes. </summary>
    [DllImport("ole32", EntryPoint = "StgOpenStorageOnILockBytes", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int StgOpenStorageOnILockBytes(ILockBytes* p0, IStorage* p1, uint p2, char** p3, uint p4,
        IStorage** p5);


    /// <summary> Global free.</summary>
    // kernel32 memory is Marshal's native heap here
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static void* GlobalFree(void* p0) { Marshal.FreeHGlobal((System.IntPtr)p0); return null; }


    /// <summary> Ole load. </summary>
    [DllImport("ole32", EntryPoint = "OleLoad", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int OleLoad(IStorage* p0, _GUID* p1, IOleClientSite* p2, void** p3);


    /// <summary> Global unlock. </summary>
    // kernel32 memory is Marshal's native heap here
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static int GlobalUnlock(void* p0) { return 0; }


    /// <summary> Ole create from data. </summary>
    [DllImport("ole32", EntryPoint = "OleCreateFromData", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int OleCreateFromData(IDataObject* p0, _GUID* p1, uint p2, tagFORMATETC* p3,
        IOleClientSite* p4, IStorage* p5, void** p6);


    /// <summary> Ole create.</summary>
    [DllImport("ole32", EntryPoint = "OleCreate", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int OleCreate(_GUID* p0, _GUID* p1, uint p2, tagFORMATETC* p3, IOleClientSite* p4, IStorage* p5,
        void** p6);


    /// <summary> Ole create from file. </summary>
    [DllImport("ole32", EntryPoint = "OleCreateFromFile", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int OleCreateFromFile(_GUID* p0, char* p1, _GUID* p2, uint p3, tagFORMATETC* p4,
        IOleClientSite* p5, IStorage* p6, void** p7);


    /// <summary> Write class stg. </summary>
    [DllImport("ole32", EntryPoint = "WriteClassStg", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int WriteClassStg(IStorage* p0, _GUID* p1);


    /// <summary> Deletes the meta file.</summary>
    [DllImport("gdi32", EntryPoint = "DeleteMetaFile", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int DeleteMetaFile(HMETAFILE__* p0);


    /// <summary> Create i lock bytes on h global. </summary>
    [DllImport("ole32", EntryPoint = "CreateILockBytesOnHGlobal", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int CreateILockBytesOnHGlobal(void* p0, int p1, ILockBytes** p2);


    /// <summary> Ole set contained object. </summary>
    [DllImport("ole32", EntryPoint = "OleSetContainedObject", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int OleSetContainedObject(IUnknown* p0, int p1);


    /// <summary> Global lock.</summary>
    // kernel32 memory is Marshal's native heap here
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static void* GlobalLock(void* p0) { return p0; }


    /// <summary> Ole create link to file. </summary>
    [DllImport("ole32", EntryPoint = "OleCreateLinkToFile", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int OleCreateLinkToFile(char* p0, _GUID* p1, uint p2, tagFORMATETC* p3, IOleClientSite* p4,
        IStorage* p5, void** p6);


    /// <summary> Ole uninitialize. </summary>
    [DllImport("ole32", EntryPoint = "OleUninitialize", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void OleUninitialize();


    /// <summary> Ole initialize. </summary>
    [DllImport("ole32", EntryPoint = "OleInitialize", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int OleInitialize(void* p0);


    /// <summary> Gdiplus startup. </summary>
    [DllImport("gdiplus", EntryPoint = "GdiplusStartup", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Status GdiplusStartup(uint* p0, GdiplusStartupInput* p1, GdiplusStartupOutput* p2);


    /// <summary> Gdiplus shutdown. </summary>
    [DllImport("gdiplus", EntryPoint = "GdiplusShutdown", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void GdiplusShutdown(uint p0);


    /// <summary> get fiber pointer id.</summary>
    [DllImport("msvcrt"), MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void* _getFiberPtrId();


    /// <summary> Amsg exit. </summary>
    [DllImport("msvcrt", EntryPoint = "_amsg_exit", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _amsg_exit(int p0);


    /// <summary> security initialize cookie.</summary>
    [DllImport("msvcrt"), MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void __security_init_cookie();


    /// <summary> Sleep. </summary>
    [DllImport("kernel32", EntryPoint = "Sleep", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void Sleep(uint p0);


    /// <summary> Cexit.</summary>
    [DllImport("msvcrt", EntryPoint = "_cexit", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _cexit();


    /// <summary> frame unwind filter.</summary>
    [DllImport("msvcrt", EntryPoint = "__FrameUnwindFilter", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);


    /// <summary> Terminates this instance.</summary>
    [DllImport("msvcrt", EntryPoint = "terminate", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void terminate();

    // ------------------------------------------------------------
}
#endregion
// ------------------------------------------------------------
