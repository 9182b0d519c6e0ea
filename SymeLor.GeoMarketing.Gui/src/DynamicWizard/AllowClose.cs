 
/*
 * Close policy with two values; Ask is zero, so it is what an unset field holds.
 */
namespace SymeLor.GeoMarketing.Gui.DynamicWizard 
{ 
    internal enum AllowClose 
    { 
        Ask, 
        AlwaysAllow 
    } 
} 
