/*
 * Converts values between the API-facing types and the backend, shared and interface types of the
 * district code. Column keys travel as strings on the API side and as integers on the backend
 * side. The helpers also map the length-unit enum, look up localized unit labels, copy isochrone
 * layer settings while parsing their column IDs, and find a string's position in an array.
 */
using System;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using Interfaces = SymeLor.GeoMarketing.Interfaces;


namespace SymeLor.GeoMarketing.DistrictApi
{
	internal class DistrictTools
	{
		internal static string ToApiColumnKey(int key)
		{
			return key.ToString();
		}

		/// <summary>
		/// A key that Tools.StringToInteger cannot parse comes back as int.MinValue, so callers can
		/// tell a failed parse only by checking for that value.
		/// </summary>
		internal static int ToBackendColumnKey(string key)
		{
			int ret;

			if (!SymeLor.GeoMarketing.Shared.Tools.StringToInteger(key, out ret))
			{
				return int.MinValue;
			}

			return ret;
		}

		/// <summary>
		/// The cast keeps the underlying number, so each API unit maps to the shared member with
		/// the same numeric value.
		/// </summary>
		internal static SymeLor.GeoMarketing.Shared.GeoLengthUnit ToShared(SymeLor.GeoMarketing.Api.GeoLengthUnit nt)
		{
			return (SymeLor.GeoMarketing.Shared.GeoLengthUnit)nt;
		}

		public static string GetDistanceUnitString(SymeLor.GeoMarketing.Api.GeoLengthUnit units)
		{
            switch (units)
            {
                case SymeLor.GeoMarketing.Api.GeoLengthUnit.Kilometer:
                    return DistrictManager.StringTable.Get("str_DistanceUnits_Kilometer");

                case SymeLor.GeoMarketing.Api.GeoLengthUnit.Meter:
                    return DistrictManager.StringTable.Get("str_DistanceUnits_Meter");

                case SymeLor.GeoMarketing.Api.GeoLengthUnit.Mile:
                    return DistrictManager.StringTable.Get("str_DistanceUnits_Miles");

                // Any unit without a string-table entry gives an empty label instead of throwing.
                default:
                    return "";
            }
		}

		/// <summary>
		/// Unlike ToBackendColumnKey, each column ID here goes through Int32.Parse, so a null,
		/// non-numeric or out-of-range ID throws instead of yielding a value.
		/// </summary>
		internal static Interfaces.IsochronesLayerData ToInterfaces(Api.IsochronesLayerData isochronesLayerData)
		{
			Interfaces.IsochronesLayerData ild = new Interfaces.IsochronesLayerData();

			ild.DataSourceColumnID = Int32.Parse(isochronesLayerData.DataSourceColumnID);
			ild.DataTargetColumnID = Int32.Parse(isochronesLayerData.DataTargetColumnID);
			ild.DefaultSpeed = isochronesLayerData.DefaultSpeed;
			ild.DistanceTargetColumnID = Int32.Parse(isochronesLayerData.DistanceTargetColumnID);
			ild.LayerKey = isochronesLayerData.LayerKey;
			ild.LocationTargetColumnID = Int32.Parse(isochronesLayerData.LocationTargetColumnID);
			ild.SnapLocations = isochronesLayerData.SnapLocations;
			ild.SpeedColumnID = Int32.Parse(isochronesLayerData.SpeedColumnID);
			ild.ZoneTargetColumnID = Int32.Parse(isochronesLayerData.ZoneTargetColumnID);

            ild.EndLevelColumnID = Int32.Parse(isochronesLayerData.EndLevelColumnID);
            ild.StartLevelColumnID = Int32.Parse(isochronesLayerData.StartLevelColumnID);

            ild.OneWayColumnID = Int32.Parse(isochronesLayerData.OneWayColumnID);

			return ild;
		}

		/// <summary>
		/// The comparison is ordinal and case-sensitive, and the first matching index wins, so with
		/// duplicates { "a", "b", "a" } searching "a" gives 0, while an absent value gives -1.
		/// </summary>
		internal static int Search(string value, string[] strings)
		{
			for (int i = 0; i < strings.Length; i++)
			{
				if (string.Equals(value, strings[i])) return i;
			}

			return -1;
		}
	}
}
