using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Collections.Generic;

namespace SymeLor.GeoMarketing.Shared
{
    // A tool tip that shows an image
    [ProvideProperty("ToolTipImage", typeof(Control))]
    public class ImageToolTip : ToolTip
    {
        private Dictionary<Control, Image> _images;

        public ImageToolTip()
        {
            // Set some stuff - chances are so slim that this tool-tip is ever
            // used in a normal tool-tip context that we don't bother to allow
            // for a switch back
            OwnerDraw = true;

            // Events
            this.Popup += HandlePopup;
            this.Draw += HandleDraw;

            // Images
            _images = new Dictionary<Control, Image>();
        }

        public ImageToolTip(System.ComponentModel.IContainer container)
            : base(container)
        {
            // Set some stuff - chances are so slim that this tool-tip is ever
            // used in a normal tool-tip context that we don't bother to allow
            // for a switch back
            OwnerDraw = true;

            // Events
            this.Popup += HandlePopup;
            this.Draw += HandleDraw;

            // Images
            _images = new Dictionary<Control, Image>();
        }

        private void HandlePopup(object sender, PopupEventArgs e)
        {
            if (!_images.ContainsKey(e.AssociatedControl))
                return;

            // Need room
            Image i = _images[e.AssociatedControl];
            // Adds 2 pixels to each side so the 1-pixel border fits; for example, a 32x32 image
            // gives a 34x34 tip.
            e.ToolTipSize = new Size(i.Width + 2, i.Height + 2);
        }

        private void HandleDraw(object sender, DrawToolTipEventArgs e)
        {
            if (!_images.ContainsKey(e.AssociatedControl))
                return;

            // Draw a border
            e.DrawBorder();

            // Get image
            Image i = _images[e.AssociatedControl];
            e.Graphics.DrawImage(i, e.Bounds.Left + 1, e.Bounds.Top + 1);
        }

        [DefaultValue(null)]
        public Image GetToolTipImage(Control control)
        {
            if (_images.ContainsKey(control))
                return _images[control];
            return null;
        }

        public void SetToolTipImage(Control control, Image image)
        {
            if (image == null)
            {
                _images.Remove(control);
                SetToolTip(control, "");
            }
            else
            {
                _images[control] = image;
                // A non-empty text is needed so the tooltip shows at all; the text itself is never
                // drawn because OwnerDraw is on.
                SetToolTip(control, " ");
            }
        }

        // Cleanup
        protected override void Dispose(bool disposing)
        {
            Popup -= HandlePopup;
            Draw -= HandleDraw;
            base.Dispose(disposing);
        }
    }
}
