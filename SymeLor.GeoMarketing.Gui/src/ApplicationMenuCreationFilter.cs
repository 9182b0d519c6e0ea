using System;
using System.Drawing;

using Infragistics.Win;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Records the ribbon backstage content area's size and left edge when its UI element is built,
    /// and raises ContentAreaChanged each time.
    /// </summary>
    class ApplicationMenuCreationFilter : IUIElementCreationFilter
    {
        #region IUIElementCreationFilter Members
        private Size _Size = new Size(0, 0);
        public Size ContentAreaSize
        {
            get { return _Size; }
        }
        private int _Left = 0;
        public int Left
        {
            get { return _Left; }
        }
        public event EventHandler ContentAreaChanged;
        private void FireContentAreaChanged()
        {
            if (ContentAreaChanged != null)
                ContentAreaChanged(this, EventArgs.Empty);
        }
        public void AfterCreateChildElements(UIElement parent)
        {
            Infragistics.Win.UltraWinToolbars.BackStageContentAreaUIElement area = parent as Infragistics.Win.UltraWinToolbars.BackStageContentAreaUIElement;

            // In this case we are interested as soon as the application menu area appears
            // we will know this by checking whether the parent is the BackStageContentAreaUIElement
            if (area != null)
            {
                // The rectangle is in the element's own coordinates as given by the element tree.
                _Size = area.Rect.Size;
                _Left = area.Rect.Left;
                FireContentAreaChanged();
            }
        }
        /// <summary>
        /// Returning false keeps the default child creation, so AfterCreateChildElements always
        /// runs.
        /// </summary>
        public bool BeforeCreateChildElements(UIElement parent)
        {
            return false;
        }
        #endregion
    }
}
