using System;
using SymeLor.GeoMarketing.Shared.WinTypes;

namespace SymeLor.GeoMarketing.RegioControls
{
    /// <summary>
    /// The OLE insert object dialog. OLE embedding is not available on this platform, so the
    /// dialog never returns an object and no OLE element is inserted.
    /// </summary>
    internal static class OleTool
    {
        /// <summary>
        /// Returns true when the user chose an object to insert; data then holds its storage and
        /// diag the dialog result. Without OLE there is nothing to choose, and false is returned.
        /// </summary>
        public static bool ShowOleInsertDialog(IntPtr owner, out byte[] data, out OLEUIINSERTOBJECT diag)
        {
            data = new byte[0];
            diag = new OLEUIINSERTOBJECT();
            return false;
        }
    }
}
