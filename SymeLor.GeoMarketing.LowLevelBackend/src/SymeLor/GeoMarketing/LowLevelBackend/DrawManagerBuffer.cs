/*
 * Holds the native state for building one drawn object: a GDI+ path, an edge tree, the last point,
 * and a native point buffer whose unflushed entries are counted by _nextBufferIndex, plus managed
 * first-point and quadrant fields. The fields are internal and are filled by other code in the
 * assembly. Here the class only reports the point count and frees the native parts.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace SymeLor.GeoMarketing.LowLevelBackend
{
    public sealed class DrawManagerBuffer : IDisposable
    {
        internal bool _disposed;
        internal unsafe Gdiplus.GraphicsPath* _graphicsPath;
        internal unsafe EdgeMap* _edgeMap;
        internal unsafe Gdiplus.PointF* _lastPoint;
        internal PointF _firstPoint;
        internal int _exitQuadrant;
        internal int _lastQuadrant;
        internal int _quadrantClockwiseCount;
        internal unsafe Gdiplus.Point* _pointBuffer;
        internal int _nextBufferIndex;
        internal bool _currentFigureFlushed;
        internal Point[] _copyCache;

        /// <summary> The points collected for the current object: those in its path and those not yet flushed to it. </summary>
        public unsafe int CurrentObjectPointCount
        {
            get
            {
                // With no path, 0 is returned even if buffered points exist.
                if (this._graphicsPath == null)
                    return 0;
                int count = 0;
                Module1.GdipGetPointCount(this._graphicsPath->Pointer, &count);
                // Points already in the path plus those still buffered; for example, 10 in the
                // path and 4 buffered give 14.
                return count + this._nextBufferIndex;
            }
        }

        private unsafe void ReleaseNativeResources()
        {
            // Each pointer is freed once and set to null, and _disposed turns later calls into
            // no-ops.
            if (!this._disposed)
            {
                if (this._graphicsPath != null)
                {
                    Gdiplus.GraphicsPath* path = this._graphicsPath;

                    // The GDI+ path is deleted through its handle before the wrapper holding that
                    // handle is freed.
                    Module1.GdipDeletePath(path->Pointer);
                    Module1.GdipFree((void*) path);
                    this._graphicsPath = null;
                }
                if (this._edgeMap != null)
                {
                    EdgeMap* edgeMap = this._edgeMap;

                    // The tree's nodes are destroyed through its header view before the EdgeMap
                    // itself is deleted.
                    Module1.DestroyTree((NodeTreeHeader*) edgeMap);
                    Module1.delete((void*) edgeMap);
                    this._edgeMap = null;
                }
                if (this._lastPoint != null)
                {
                    Module1.delete((void*) this._lastPoint);
                    this._lastPoint = null;
                }
                if (this._pointBuffer != null)
                {
                    // The point buffer is an array, so it is released with the array form of
                    // delete.
                    Module1.DeleteArray((void*) this._pointBuffer);
                    this._pointBuffer = null;
                }
                this._disposed = true;
            }
        }

        protected void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.ReleaseNativeResources();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
