/*
 * Settings for one layer in an isochrone calculation: the layer key, source and target column IDs,
 * a default speed, location snapping and level columns.
 */
namespace SymeLor.GeoMarketing.Interfaces
{
	public struct IsochronesLayerData
	{
		public string LayerKey;
		public int SpeedColumnID;
		public int DataSourceColumnID;
		public int ZoneTargetColumnID;		
		public int DistanceTargetColumnID;
		public int LocationTargetColumnID;
		public int DataTargetColumnID;
		public bool SnapLocations;
		public double DefaultSpeed;
		public int OneWayColumnID;
		public int StartLevelColumnID;
		public int EndLevelColumnID;
	}
}
