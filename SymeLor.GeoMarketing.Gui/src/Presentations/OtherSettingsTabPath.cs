/*
 * Enumerates where settings tabs sit: three scopes for other settings, and a flat list of tabs in
 * TabPath.
 */
using System; 
using SymeLor.GeoMarketing.Gui; 
 
namespace SymeLor.GeoMarketing.Gui.Presentations 
{ 
    internal enum OtherSettingsTabPath 
    { 
        Map, 
        MapLayer, 
        Object 
    } 
 
    /// <summary>
    /// Values are implicit and run from Data as 0 up to LayoutTocSettings as 26, so inserting or
    /// moving a member renumbers every member after it.
    /// </summary>
    internal enum TabPath 
    { 
        Data, 
        ChartData, 
        ChartPresentation, 
        LayoutChart, 
        Grid, 
        FormatFillSolid, 
        FormatFillGradient, 
        FormatFillPattern, 
        FormatFillTexture, 
        FormatFillDistribution, 
        FormatPen, 
        FormatSymbol, 
        FormatShadow, 
        FormatFontFont, 
        FormatFontColumns, 
        FormatFontSettings, 
        FormatTableThemes, 
        LayoutTableSettings, 
        LayoutLegendSettings, 
        LayoutMapScaleSettings, 
        LayoutNorthArrowSettings, 
        OtherSettings, 
        /// <summary>
        /// Undefined sits in the middle, at 22, not at zero; ChartType, ChartLabel, Legend and
        /// LayoutTocSettings follow it as 23 to 26.
        /// </summary>
        Undefined, 
        ChartType, 
        ChartLabel, 
        Legend, 
        LayoutTocSettings, 
        // Other versions' names of these values, which callers in this code use:
        First = Data
    } 
 
} 
