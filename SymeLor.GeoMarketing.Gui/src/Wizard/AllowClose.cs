 
/*
 * Same two values as AllowClose in DynamicWizard, but a separate type.
 */
namespace SymeLor.GeoMarketing.Gui.Wizard 
{ 
    internal enum AllowClose 
    { 
        Ask, 
        AlwaysAllow 
    } 
} 
