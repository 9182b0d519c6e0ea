/*
 * Holds one zoom choice, pairing its display text with an integer value and a LayoutZoomType.
 */
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Controls
{
    internal struct ZoomStep
    {
        public string Text;
        public int Value;
        public LayoutZoomType Type;

        /// <summary>
        /// Returns only Text, so anything that shows this step through ToString displays just its
        /// label.
        /// </summary>
        public override string ToString()
        {
            return Text;
        }

        public ZoomStep(string text, int value, LayoutZoomType type)
        {
            Text = text;
            Value = value;
            Type = type;
        }
    }
}
