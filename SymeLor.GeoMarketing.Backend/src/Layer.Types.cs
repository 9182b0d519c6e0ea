using System;

namespace SymeLor.GeoMarketing.Backend
{
	public partial class Layer
	{
		/// <summary>
		/// The blocks of a layer, as block codes of raw undo data; GetBaseOffset gives the
		/// current offset of each.
		/// </summary>
		internal enum Change
		{
			GeoData = 0,
			GeoIndex = 1,
			SegmentData = 2,
			SortOrder = 3,
			SortIndex = 4,
			GeoPointerList = 5,
			ObjectKey = 6,
			ObjectKeyIndex = 7,
			MapAnchor = 8
		}

		/// <summary>
		/// The blocks written when an object is added or removed, as block codes of raw undo data
		/// (the codes of Change).
		/// </summary>
		internal enum UpdateCookie
		{
			W_GeoData = 0,
			W_SortOrder = 3,
			W_SortIndex = 4,
			W_GeoPointerList = 5,
			W_ObjectKey = 6,
			W_ObjectKeyIndex = 7,
			W_MapAnchors = 8
		}

		/// <summary>
		/// The blocks that segmentation rewrites, as block codes of raw undo data (the same codes
		/// as Change: the list offsets are the geo pointer list, the tile descriptions the geo index).
		/// </summary>
		internal enum SaveDataDDXType
		{
			GeoData = 0,
			TileDescriptions = 1,
			SegmentData = 2,
			ListOffsets = 5
		}
	}
}
