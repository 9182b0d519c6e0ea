using System;

namespace SymeLor.GeoMarketing.Backend
{
	public partial class Project
	{
		/// <summary>
		/// The type byte of an entry of the table of contents; the values are those of
		/// ProjectResourceType, so a member collection is found by either.
		/// </summary>
		internal enum MemberType : byte
		{
			Layout = 0,
			Layer = 1,
			Resource = 2,
			SlideShow = 3,
			Folder = 4,
			Metadata = 5,
			Geocoder = 6,
			RoutingIndex = 7,
			GoToIndex = 8
		}
	}
}
