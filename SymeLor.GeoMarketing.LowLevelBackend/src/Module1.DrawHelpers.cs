using System;
using System.Runtime.InteropServices;
using Gdiplus;
using SymeLor.GeoMarketing.LowLevelBackend;

/// <summary>
/// The GDI+ wrapper calls the DrawManager makes (what the GDI+ C++ classes do over the flat API),
/// and the edge-map helpers of its buffers.
/// </summary>
internal unsafe partial class Module1
{
    [DllImport("gdiplus", EntryPoint = "GdipSetPenWidth")]
    internal static extern Status GdipSetPenWidth(GpPen* pen, float width);

    internal static void FillPolygon(Gdiplus.Graphics* graphics, Gdiplus.Brush* brush, System.Drawing.PointF* points, int count)
    {
        Check(graphics, GdipFillPolygon(graphics->Pointer, brush->Pointer, (PointF*)points, count, FillMode.Alternate));
    }

    internal static void FillPolygon(Gdiplus.Graphics* graphics, Gdiplus.Brush* brush, System.Drawing.Point* points, int count)
    {
        Check(graphics, GdipFillPolygonI(graphics->Pointer, brush->Pointer, (Point*)points, count, FillMode.Alternate));
    }

    internal static void DrawPolygon(Gdiplus.Graphics* graphics, Gdiplus.Pen* pen, System.Drawing.PointF* points, int count)
    {
        Check(graphics, GdipDrawPolygon(graphics->Pointer, pen->Pointer, (PointF*)points, count));
    }

    internal static void DrawPolygon(Gdiplus.Graphics* graphics, Gdiplus.Pen* pen, System.Drawing.Point* points, int count)
    {
        Check(graphics, GdipDrawPolygonI(graphics->Pointer, pen->Pointer, (Point*)points, count));
    }

    internal static void DrawLines(Gdiplus.Graphics* graphics, Gdiplus.Pen* pen, System.Drawing.PointF* points, int count)
    {
        Check(graphics, GdipDrawLines(graphics->Pointer, pen->Pointer, (PointF*)points, count));
    }

    /// <summary> A graphics object for the device context (under Mono: the graphics behind it). </summary>
    internal static Gdiplus.Graphics* GraphicsFromHdc(HDC__* hdc)
    {
        Gdiplus.Graphics* graphics = (Gdiplus.Graphics*)GdipAlloc((uint)sizeof(Gdiplus.Graphics));
        GpGraphics* native;
        graphics->Status = GdipCreateFromHDC(hdc, &native);
        graphics->Pointer = native;
        return graphics;
    }

    /// <summary> A region object of its own for the region handle. </summary>
    internal static Gdiplus.Region* CloneRegionHandle(HRGN__* hrgn)
    {
        Gdiplus.Region* region = (Gdiplus.Region*)GdipAlloc((uint)sizeof(Gdiplus.Region));
        GpRegion* native;
        region->Status = GdipCreateRegionHrgn(hrgn, &native);
        region->Pointer = native;
        return region;
    }

    /// <summary> Wraps a new native object in a GDI+ wrapper of type T. </summary>
    internal static T* Wrap<T>(void* native, Status status) where T : unmanaged
    {
        void** wrapper = (void**)GdipAlloc((uint)sizeof(T));
        wrapper[0] = native;
        *(Status*)(wrapper + 1) = status;
        return (T*)wrapper;
    }

    internal static void Check(Gdiplus.Graphics* graphics, Status status)
    {
        if (status != Status.Ok)
            graphics->Status = status;
    }

    internal static void ClearNodeTree(NodeTreeHeader* tree)
    {
        if (tree != null)
            EdgeMap.Of(tree).Clear();
    }

    internal static void DestroyTree(NodeTreeHeader* tree)
    {
        if (tree != null)
            EdgeMap.Release(tree);
    }

    internal static void DeleteArray(void* block)
    {
        Marshal.FreeHGlobal((IntPtr)block);
    }
}
