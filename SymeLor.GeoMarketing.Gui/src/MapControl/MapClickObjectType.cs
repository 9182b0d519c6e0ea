/*
 * Holds a yes/no enum and a handler type for clicks on custom map images.
 */
using System.ComponentModel; 
 
namespace SymeLor.GeoMarketing.Gui.MapControl 
{ 
    internal enum YesNoBool 
    { 
        /// <summary>
        /// Yes is zero, so an unset field reads Yes.
        /// </summary>
        [Description("EnumValue_YesNoBool_Yes")]
        Yes, 
        [Description("EnumValue_YesNoBool_No")]
        No 
    } 
 
    /// <summary>
    /// A handler can set e.Cancel, the flag CancelEventArgs provides, to signal that the click
    /// should be cancelled.
    /// </summary>
    public delegate void CustomImageClickedHandler(SymeLor.GeoMarketing.Api.MapLayer mapLayer, System.ComponentModel.CancelEventArgs e);
}
