/*
 * Bundles label settings with SettingValidity markers. The font attributes keep their validities
 * as arrays beside the Fonts array. Pen, visibility, position type, both alignments, angle and the
 * whole position each have one validity, next to a single PenDescription and LabelPosition.
 */
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces
{
    public struct CombinedLabelFormat
    {
        public SettingValidity[] FontFamily_Valid;
        public SettingValidity[] FontSize_Valid;
        public SettingValidity[] FontStyle_Valid;
        public SettingValidity[] FontForeColor_Valid;
        public SettingValidity[] FontBackColor_Valid;
        public SettingValidity[] FontEffect_Valid;
        public SettingValidity[] EntireFont_Valid;
        public FontDescription[] Fonts;
        public SettingValidity Pen_Valid;
        public PenDescription Pen;
        public SettingValidity Visibility_Valid;
        public SettingValidity PositionType_Valid;
        public SettingValidity OuterAlignment_Valid;
        public SettingValidity InnerAlignment_Valid;
        public SettingValidity Angle_Valid;
        public SettingValidity EntirePosition_Valid;
        public LabelPosition Position;
    }
}
