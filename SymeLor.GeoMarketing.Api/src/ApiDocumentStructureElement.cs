using System.Collections.Generic;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// The kind of an entry in the structure of a layout.
    /// </summary>
    public enum DocumentStructureElementType
    {
        Layout,
        Section,
        /// <summary>
        /// The master page of a section; GetLayoutStructure gives it as MarkedAsMasterPage, and
        /// callers treat both alike.
        /// </summary>
        MarkedAsMasterPage,
        MasterPage,
        Page,
        Map,
        DataLegend,
        Scale,
        NorthArrow,
        Table,
        Chart,
        Text,
        TableOfContents,
        Group,
        Other
    }

    /// <summary>
    /// One entry of the structure of a layout (Layout.GetLayoutStructure): the layout, its
    /// sections, their master pages and pages, and the elements on them. KeyPath is unique within
    /// the layout; Key is the page or element key, PageKey the key of the page it lies on.
    /// </summary>
    public class ApiDocumentStructureElement
    {
        public DocumentStructureElementType Type { get; set; }

        public int Key { get; set; }

        public int PageKey { get; set; }

        public string KeyPath { get; set; }

        /// <summary>
        /// The key of the layout this entry belongs to.
        /// </summary>
        public string LayoutKey { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The entries below this one, null if it has none.
        /// </summary>
        public List<ApiDocumentStructureElement> Children { get; set; }

        internal ApiDocumentStructureElement AddChild(DocumentStructureElementType type, int key, int pageKey, string name)
        {
            ApiDocumentStructureElement child = new ApiDocumentStructureElement();
            child.Type = type;
            child.Key = key;
            child.PageKey = pageKey;
            child.Name = name;
            child.KeyPath = KeyPath + "/" + type + key;
            child.LayoutKey = LayoutKey;
            if (Children == null)
                Children = new List<ApiDocumentStructureElement>();
            Children.Add(child);
            return child;
        }
    }
}
