 
/*
 * Three outcomes of a scaler init; Scaled is zero, the default.
 */
namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls 
{ 
    internal enum SizeScalerInitResult 
    { 
        Scaled, 
        NotScaled, 
        Equal 
    } 
} 
