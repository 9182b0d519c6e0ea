 
/*
 * Two palette layout choices; CenterPalette is zero and so the default.
 */
namespace SymeLor.GeoMarketing.Gui.Properties 
{ 
    public enum PaletteDisplayMode 
    { 
        CenterPalette, 
 
        DistributeEntries 
    } 
} 
