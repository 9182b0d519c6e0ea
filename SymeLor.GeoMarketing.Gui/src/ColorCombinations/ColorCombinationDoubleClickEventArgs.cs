/*
 * Carries the color combination and list index of a double-clicked entry to whoever handles the
 * event. Both values are fixed when the object is constructed and can only be read afterwards.
 */
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.ColorCombinations
{
    internal class ColorCombinationDoubleClickEventArgs
    {
        #region Fields
        /// <summary>
        /// The color combination that was double clicked
        /// </summary>
        private RgColorCombination _colorCombi;

        /// <summary>
        /// The index of the double clicked entry
        /// </summary>
        private int _index = -1;
        #endregion

        #region Constructor
        /// <summary>
        /// The index is stored as given, with no range check, so -1 or any other value passes
        /// through.
        /// </summary>
        public ColorCombinationDoubleClickEventArgs(RgColorCombination colorCombi, int index)
        {
            _colorCombi = colorCombi;
            _index = index;
        }
        #endregion

        #region Properties
        public RgColorCombination ColorCombi
        {
            get
            {
                return _colorCombi;
            }
        }

        public int Index
        {
            get
            {
                return _index;
            }
        }
        #endregion
    }
}
