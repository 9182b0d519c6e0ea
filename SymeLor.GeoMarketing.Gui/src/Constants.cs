using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// Heading level markers the font control keeps beside the real TextElementCategory values:
	/// INVALID for a level not known (yet), FORBIDDEN for a font that may take no level.
	/// </summary>
	internal static class Constants
	{
		public const int INVALIDTEXTELEMENTCATEGORY = (int)TextElementCategory.Unknown;
		public const int FORBIDDENTEXTELEMENTCATEGORY = -3;
	}
}
