/*
 * Declares the signature of show-step event handlers, which receive the sender and a
 * ShowStepEventArgs.
 */
using System; 
 
namespace SymeLor.GeoMarketing.Gui.DynamicWizard 
{ 
    /// <summary>
    /// The Wizard namespace has a delegate with the same shape and name, but the two are separate
    /// types.
    /// </summary>
    internal delegate void ShowStepEventHandler(Object sender, ShowStepEventArgs e); 
} 
