using System;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
	public partial class Project
	{
		/// <summary>
		/// Reads a binary table of contents: the entry count is an Int32 after the block header,
		/// the entries follow, 150 bytes each, with the member type in their first byte. Entries
		/// are read in order, so a folder or layer comes before the entries that refer to it.
		/// Unknown entry types are skipped.
		/// </summary>
		private unsafe void LoadBinaryTOC()
		{
			long blockAddress = _header.TocOffset;
			int entries = ReadInt(blockAddress, sizeof(RGX_BlockHeader), "XX0");
			for (int i = 0; i < entries; i++)
			{
				long offset = sizeof(RGX_BlockHeader) + 4 + 150L * i;
				switch ((MemberType)ReadByte(blockAddress, offset, "XX0"))
				{
					case MemberType.Folder:
						LoadFolder(blockAddress, offset);
						break;
					case MemberType.Layer:
						LoadLayer(blockAddress, offset);
						break;
					case MemberType.Layout:
						LoadLayout(blockAddress, offset);
						break;
					case MemberType.Resource:
						LoadResource(blockAddress, offset);
						break;
					case MemberType.SlideShow:
						LoadSlideShow(blockAddress, offset);
						break;
					case MemberType.Metadata:
						LoadMetadata(blockAddress, offset);
						break;
					case MemberType.Geocoder:
						LoadGeocoder(blockAddress, offset);
						break;
					case MemberType.RoutingIndex:
						LoadRoutingIndex(blockAddress, offset);
						break;
					case MemberType.GoToIndex:
						LoadGoToIndex(blockAddress, offset);
						break;
				}
			}
		}
	}
}
