/*
 * Show-step handler signature for the Wizard namespace, distinct from the DynamicWizard delegate
 * of the same name.
 */
using System; 
 
namespace SymeLor.GeoMarketing.Gui.Wizard 
{ 
    internal delegate void ShowStepEventHandler(Object sender, ShowStepEventArgs e); 
} 
