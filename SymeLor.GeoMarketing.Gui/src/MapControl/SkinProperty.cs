/*
 * Wraps a background map so the property grid shows it as its Skin text through ToString, while
 * BackgroundMap keeps the map available to code that edits it.
 */
namespace SymeLor.GeoMarketing.Gui.MapControl
{
    using SymeLor.GeoMarketing.Api;

    internal class SkinProperty
    {
        private BackgroundMap _BackgroundMap;

        public SkinProperty(BackgroundMap backgroundMap)
        {
            this._BackgroundMap = backgroundMap;
        }

        public override string ToString()
        {
            return this._BackgroundMap.Skin;
        }

        internal BackgroundMap BackgroundMap
        {
            get
            {
                return this._BackgroundMap;
            }
        }
    }
}
