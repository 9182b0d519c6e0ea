using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace SymeLor.GeoMarketing.LowLevelBackend
{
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
