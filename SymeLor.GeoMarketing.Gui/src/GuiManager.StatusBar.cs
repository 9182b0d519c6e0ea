using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using GeoLengthUnit = SymeLor.GeoMarketing.Api.GeoLengthUnit;

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// The texts of the status bar panels for the map scale, the map extent and a tracked
	/// rectangle or circle. Extents and radii come in kilometres (Map.GetExtent) and are shown in
	/// the distance units of the settings.
	/// </summary>
	internal partial class GuiManager
	{
		internal void ShowMapScaleInStatusBar(Map map)
		{
			_StatusBar.ShowMapScale(map == null ? "" : "1:" + Tools.NumberToString(map.Scale, 0));
		}

		internal void ShowMapExtentInStatusBar(Map map)
		{
			if (map == null)
			{
				_StatusBar.ShowExtent("", true);
				return;
			}
			float horizontalExtent, verticalExtent;
			map.GetExtent(out horizontalExtent, out verticalExtent);
			_StatusBar.ShowExtent(CreateGeoTrackRectString(horizontalExtent, verticalExtent), true);
		}

		private string CreateGeoTrackRectString(float horizontalExtent, float verticalExtent)
		{
			GeoLengthUnit units = RegioApplication.Settings.DistanceDisplayUnits;
			return FormatDistance(horizontalExtent, units) + " x " + FormatDistance(verticalExtent, units) + " " + GuiTools.GetDistanceUnitString(units);
		}

		private string CreateGeoTrackCircleString(float radius)
		{
			GeoLengthUnit units = RegioApplication.Settings.DistanceDisplayUnits;
			return "r = " + FormatDistance(radius, units) + " " + GuiTools.GetDistanceUnitString(units);
		}

		private static string FormatDistance(float kilometers, GeoLengthUnit units)
		{
			return Tools.NumberToString((float)ApiTools.ConvertDistanceUnits(kilometers, GeoLengthUnit.Kilometer, units), 2);
		}
	}
}
