/*
 * Wraps a caller-supplied stream as an OLE object with no OLE host behind it. LoadEmbeddedObject
 * stores the stream and an icon flag, and each create path throws NotSupportedException from
 * NoOleHost. Save flushes that stream, and Activate does nothing. Callback_Redraw and
 * raise_RedrawNeeded both fire RedrawNeeded. Dispose(true) reaches ReleaseNativeResources, which
 * only marks the object disposed.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Shared.WinTypes;

namespace SymeLor.GeoMarketing.LowLevelBackend
{
    /// <summary>
    /// Signature of the parameterless handlers that RedrawNeeded invokes.
    /// </summary>
    public delegate void OleRedrawDelegate();

    public partial class OleObject : IDisposable
    {
        private Stream _embeddedStream;
        private bool _displayAsIcon;
        private unsafe IOleObject* _oleObject;
        private uint _aspect;
        private unsafe IStorage* _memStorage;
        private unsafe ILockBytes* _lockBytes;
        private unsafe AdviseSink* _adviseSink;
        private uint _adviseConnection;
        private Size _prevDrawSize;
        private bool _disposed;

        public event OleRedrawDelegate RedrawNeeded;

        protected void raise_RedrawNeeded()
        {
            // Copying the handler first means a subscriber removed between the null check and the
            // call cannot cause a null invocation.
            OleRedrawDelegate handler = this.RedrawNeeded;

            if (handler != null)
            {
                handler();
            }
        }

        public bool AsIcon
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this._displayAsIcon;
            }
        }

        // OLE embedding has no host here (no ole32): an object keeps its stored data in the
        // embedded stream, draws nothing and cannot be activated; new ones cannot be created.
        private OleObject(Stream embeddedStream, bool displayAsIcon)
        {
            _embeddedStream = embeddedStream;
            _displayAsIcon = displayAsIcon;
        }

        /// <summary>
        /// The stream is neither read nor copied here. The object keeps the caller's stream, and
        /// Dispose leaves it open, so closing it stays with the caller.
        /// </summary>
        public static OleObject LoadEmbeddedObject(Stream embeddedStream, [MarshalAs(UnmanagedType.U1)] bool displayAsIcon)
        {
            return new OleObject(embeddedStream, displayAsIcon);
        }

        /// <summary>
        /// Each create overload throws before using its arguments, so the passed stream is never
        /// touched.
        /// </summary>
        public static OleObject CreateEmbeddedObject(Stream embeddedStream, string filename) { throw NoOleHost(); }
        public static OleObject CreateEmbeddedObject(Stream embeddedStream, System.Runtime.InteropServices.ComTypes.IDataObject data) { throw NoOleHost(); }
        public static OleObject CreateLinkedObject(Stream embeddedStream, string filename) { throw NoOleHost(); }
        public static OleObject CreateFromDialog(Stream embeddedStream, OLEUIINSERTOBJECT dialogData, byte[] filenameBuffer, Size pageSize, out bool activateImmediately) { throw NoOleHost(); }

        /// <summary>
        /// Returned instead of thrown, so that each create method can write throw NoOleHost() and
        /// the compiler sees it end in a throw.
        /// </summary>
        private static NotSupportedException NoOleHost()
        {
            return new NotSupportedException("OLE embedding is not available on this system.");
        }

        public Size PreferredSize
        {
            // Returns the stored draw size; until one is stored, this is the default 0 by 0 size.
            get { return _prevDrawSize; }
        }

        public void Activate(IntPtr hwnd, RECTANGLE pixelRectangle, string containerApplication, string containerObject)
        {
        }

        public void Save()
        {
            // The object writes nothing itself; Save only pushes the stream's buffered data to its
            // backing store.
            _embeddedStream.Flush();
        }

        private void ReleaseNativeResources()
        {
            // Only the flag is set, and the embedded stream stays open.
            _disposed = true;
        }

        /// <summary>
        /// Forwards an OLE save request to Save.
        /// </summary>
        private void Callback_Save()
        {
            this.Save();
        }

        private void Callback_Redraw()
        {
            OleRedrawDelegate handler = this.RedrawNeeded;

            if (handler != null)
            {
                handler();
            }
        }

        /// <summary>
        /// Native OLE resources are released only on the disposing path.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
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
