using System;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    ///Ole element.
    /// </summary>
    public class OleElement:LayoutElement
    {
        /// <summary>
        /// Open the element for editing.
        /// </summary>
        /// <param name="hwnd">Window handle of exposing window.</param>
        /// <param name="ldc">Display context of the layout.</param>
        public  void Activate(IntPtr hwnd, LayoutDisplayContext ldc)
        {
            ((IOleElement)InternalLayoutElement).ActivateObject(hwnd, ldc.InternalDisplayContext);
        }

    #region internal
        #region cTor
        internal OleElement(IOleElement ile,ProjectResource resource)
            : base(ile,resource)
        {
            // Sets the element type so base class code handles this element as an OLE element.
            InitType(RgLayoutElementType.Ole);
        }
        #endregion // internal cTor
    #endregion // internal
    }
}
