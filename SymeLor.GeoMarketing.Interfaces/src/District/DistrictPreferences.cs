/*
 * Holds the display settings for district locks and suggestion overlays, and CreateDefault fills
 * every field. A plain new DistrictPreferences() leaves colors as Color.Empty, flags false and
 * numbers zero, so callers wanting usable values should start from CreateDefault.
 */
using System.Drawing;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces.District
{
	public struct DistrictPreferences
	{
		public bool LockDisplayActive;
		public Color LockColor;

		public byte SuggestionFadeGrade;
		public Color SuggestionMarkColor;

		public Color SuggestionOverviewColorVeryHigh;
		public Color SuggestionOverviewColorHigh;
		public Color SuggestionOverviewColorOkay;
		public Color SuggestionOverviewColorLow;
		public Color SuggestionOverviewColorVeryLow;

		public float SuggestionOverviewInnerTolerance;
		public float SuggestionOverviewOuterTolerance;
		public bool SuggestionKeepScaleOnFit;
		public bool ShowNeutralSuggestions;

		public static DistrictPreferences CreateDefault()
		{
			DistrictPreferences result = new DistrictPreferences();

			result.LockDisplayActive = true;
			result.LockColor = Color.Red;
			result.SuggestionFadeGrade = 127;
			result.SuggestionMarkColor = Color.Yellow;
			// All five overview colors share alpha 195 of 255 and run from deep blue for very
			// high, through light blue, green and light red, to deep red for very low.
			result.SuggestionOverviewColorVeryHigh = Color.FromArgb(195, 63, 63, 255);
			result.SuggestionOverviewColorHigh = Color.FromArgb(195, 127, 127, 255);
			result.SuggestionOverviewColorOkay = Color.FromArgb(195, Color.Green);
			result.SuggestionOverviewColorLow = Color.FromArgb(195, 255, 127, 127);
			result.SuggestionOverviewColorVeryLow = Color.FromArgb(195, 255, 63, 63);
			result.SuggestionOverviewInnerTolerance = 10.0f;
			result.SuggestionOverviewOuterTolerance = 25.0f;
			result.SuggestionKeepScaleOnFit = true;
			result.ShowNeutralSuggestions = true;

			return result;
		}
	}
}
