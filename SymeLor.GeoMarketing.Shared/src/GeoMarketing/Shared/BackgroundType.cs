/*
 * Background choices: control color, two plain colors, four patterns, or none.
 */
namespace SymeLor.GeoMarketing.Shared
{
	public enum BackgroundType
	{
		ControlColor,
		White,
		LightBlue,
		Rhombus,
		CheckerBoard,
		Circle,
		Weave,
        None
	}
}
