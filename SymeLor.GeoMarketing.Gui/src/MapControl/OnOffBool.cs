/*
 * On/off enum with Description strings; On is zero, so unset values read On.
 */
using System.ComponentModel; 
 
namespace SymeLor.GeoMarketing.Gui.MapControl 
{ 
	internal enum OnOffBool 
	{ 
         [Description("EnumValue_OnOffBool_On")]
        On, 
        [Description("EnumValue_OnOffBool_Off")]
        Off 
	} 
} 
