/*
 * Wraps the backend MapLegendTextEditInfo that MapLegendElement.GetTextEditor finds at a layout
 * point. It exposes the info's font, with its size converted from layout units to points, along
 * with its text and layout rectangle, and passes new text on to the info's Update.
 */
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api
{
    public class MapLegendTextEditor
    {
        private MapLegendTextEditInfo _EditInfo;

        #region internal constructor
        internal MapLegendTextEditor(MapLegendTextEditInfo editInfo)
        {
            this._EditInfo = editInfo;
        }
        #endregion

        #region "get" methods

        public RgFont GetFont()
        {
            RgFont font = new RgFont(this._EditInfo.Font);
            // The size is read from the backend font and converted to points, overriding the size
            // the RgFont was built with.
            font.Size = (float)(UnitConverter.LayoutUnitsToPoint(this._EditInfo.Font.Size));
            return font;
        }
        public string GetText()
        {
            return this._EditInfo.Text;
        }
        public RECTANGLE GetLayoutRectangle()
        {
            return this._EditInfo.LayoutRectangle;
        }
        #endregion

        #region SetText
        public void SetText(string text)
        {
            // The text goes straight to the backend edit info; applying it to the legend is left
            // to that object.
            this._EditInfo.Update(text);
        }
        #endregion

    }
}
