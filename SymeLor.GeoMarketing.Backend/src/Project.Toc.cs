using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
	public partial class Project
	{
		/// <summary>
		/// Writes the table of contents as the XML document LoadXmlTOC reads ("toc" with the
		/// folders, the members and the project metadata), stores it in its block and marks the
		/// header (flag 1: XML table of contents). Members never saved are left out. The caller
		/// holds the writer lock.
		/// </summary>
		private unsafe void SaveTOC_Impl()
		{
			XmlDocument doc = new XmlDocument();
			XmlElement toc = doc.CreateElement("toc");
			doc.AppendChild(toc);

			foreach (ProjectFolder root in _rootFolders)
			{
				if (root != null)
					AddFolderToXmlToc(doc, toc, root);
			}

			// A layer is written before the layers that hang under it, which refer to it.
			foreach (Layer layer in Layers)
			{
				if (layer.MemberLayer == null)
					AddLayerToXmlToc(doc, toc, layer, null);
			}
			foreach (Layout layout in Layouts)
			{
				if (!layout.IsTemporary)
					toc.AppendChild(CreateMemberElement(doc, "worksheet", layout));
			}
			foreach (EmbeddedResource resource in Resources)
			{
				if (resource.DataOffset < 0)
					continue;
				XmlElement element = CreateMemberElement(doc, "resource", resource);
				StringBuilder hash = new StringBuilder();
				foreach (byte b in resource.Hash)
					hash.Append(b.ToString("x2"));
				element.SetAttribute("hash", hash.ToString());
				element.SetAttribute("dataLength", XmlTools.Format(resource.Size));
				element.SetAttribute("ownership", resource.Exclusive ? "exclusive" : "shared");
				toc.AppendChild(element);
			}
			AddMembersToXmlToc(doc, toc, "slideShow", SlideShows);
			AddMembersToXmlToc(doc, toc, "geocoder", Geocoders);
			AddMembersToXmlToc(doc, toc, "ipGeocoder", IPGeocoders);
			AddMembersToXmlToc(doc, toc, "routingIndex", RoutingIndices);
			AddMembersToXmlToc(doc, toc, "routeCouplingIndex", RouteCouplingIndices);
			AddMembersToXmlToc(doc, toc, "goToIndex", GoToIndices);
			AddMembersToXmlToc(doc, toc, "relation", Relations);

			long metadataOffset;
			if (_metadataBlockOffsets.TryGetValue("XX0", out metadataOffset))
			{
				XmlElement metadata = doc.CreateElement("metadata");
				metadata.SetAttribute("offset", XmlTools.OffsetToHex(metadataOffset));
				toc.AppendChild(metadata);
			}

			long tocOffset = (_header.Flags & 1) != 0 ? _header.TocOffset : -1;
			tocOffset = SaveXmlBlock(doc, tocOffset, "XX0");
			if (tocOffset != _header.TocOffset || (_header.Flags & 1) == 0)
			{
				_header.TocOffset = tocOffset;
				_header.Flags |= 1;
				CacheManager cache = Backend.CacheManager;
				fixed (RGX_ProjectHeader* headerPtr = &_header)
					cache.WriteFrom(_projectID, 0, headerPtr, sizeof(RGX_ProjectHeader));
				cache.Save(_projectID, 0, sizeof(RGX_ProjectHeader));
			}
		}

		/// <summary>
		/// The layer and, after it, the layer that owns it through its owner column (the
		/// aggregation chain), which names it as its "memberLayer".
		/// </summary>
		private void AddLayerToXmlToc(XmlDocument doc, XmlElement toc, Layer layer, Layer memberLayer)
		{
			Layer columnLayer = layer.OwnerColumn == null ? null : (Layer)layer.OwnerColumn.OwnerLayer;
			if (layer.IsTemporary || layer.Deleting)
			{
				if (columnLayer != null)
					AddLayerToXmlToc(doc, toc, columnLayer, memberLayer);
				return;
			}
			XmlElement element = CreateMemberElement(doc, "layer", layer);
			element.SetAttribute("type", layer.Type.ToString());
			if (memberLayer != null)
			{
				element.RemoveAttribute("folder");
				element.SetAttribute("memberLayer", memberLayer.Key);
			}
			toc.AppendChild(element);
			if (columnLayer != null)
				AddLayerToXmlToc(doc, toc, columnLayer, layer);
		}

		private void AddMembersToXmlToc(XmlDocument doc, XmlElement toc, string elementName, IProjectMemberCollection members)
		{
			foreach (IProjectMember member in members)
			{
				ProjectMember pm = member as ProjectMember;
				if (pm != null && pm.DataOffset >= 0)
					toc.AppendChild(CreateMemberElement(doc, elementName, pm));
			}
		}
	}
}
