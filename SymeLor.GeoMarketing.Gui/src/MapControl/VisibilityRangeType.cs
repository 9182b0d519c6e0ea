 
/*
 * Chooses whether a visibility range applies to objects or to labels.
 */
namespace SymeLor.GeoMarketing.Gui.MapControl 
{ 
	internal enum VisibilityRangeType 
	{ 
		Objects, 
		Labels 
	} 
} 
