namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// TempLayout 100 and ColumnLinkReminder 101 lie above MaxValue, which is 10, so a range check
    /// up to MaxValue leaves them out.
    /// </summary>
    public enum ProjectResourceType
    {
        Unknown = -1,
        Layout = 0,
        TempLayout = 100,
        Layer = 1,
        ColumnLinkReminder = 101,
        Resource = 2,
        SlideShow=3,
        Folder = 4,
        Metadata = 5,
        Geocoder = 6,
        RoutingIndex = 7,
        GoToIndex = 8,
        RouteCouplingIndex = 9,
        Relation = 10,
        /// <summary>
        /// Alias of the highest low value; move it when adding past Relation.
        /// </summary>
        MaxValue = Relation,
        /// <summary>
        /// IP geocoders have their own member collection, the last of the project's twelve.
        /// </summary>
        IPGeocoder = 11,
        /// <summary>
        /// The referenced type of the project's own metadata entry in the table of contents
        /// (key XX0); None is the same entry.
        /// </summary>
        Project = 12,
        None = Project,
        /// <summary>
        /// Head byte that ends a list of metadata records in a stream.
        /// </summary>
        Terminator = 0xff,
        /// <summary>
        /// Symbols and other embedded resources are resources.
        /// </summary>
        EmbeddedResource = Resource,
        EMBEDDEDRESOURCE = Resource,
        Symbol = Resource,
        /// <summary>
        /// The layers of a layer (recorded in autosave files) are layers.
        /// </summary>
        MapSetSurface = Layer
    }
}
