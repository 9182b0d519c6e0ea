 
/*
 * Page layout kinds; None is last, so the default zero is InteriorPage.
 */
namespace SymeLor.GeoMarketing.Gui.Wizard 
{ 
    internal enum PageLayout 
    { 
        InteriorPage, 
        ExteriorPage, 
        None 
    } 
} 
