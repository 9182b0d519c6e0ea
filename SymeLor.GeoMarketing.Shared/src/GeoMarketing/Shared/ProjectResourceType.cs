namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// TempLayout 100 and ColumnLinkReminder 101 lie above MaxValue, which is 10, so a range check
    /// up to MaxValue leaves them out.
    /// </summary>
    public enum ProjectResourceType
    {
        Unknown = -1,
        // Other versions' names of these values, which callers in this code use:
        Layouts = Layout,
        Layout = 0,
        Worksheet = Layout,
        Overlays = EmbeddedResource,
        TempLayout = 100,
        Layer = 1,
        Map = Layer,
        ColumnLinkReminder = 101,
        Resource = 2,
        RoutingIndexNew = RoutingIndex,
        SlideShow=3,
        Folder = 4,
        Ole = EmbeddedResource,
        Metadata = 5,
        Ebene = Layer,
        Geocoder = 6,
        GOTOINDEX = GoToIndex,
        RoutingIndex = 7,
        Bitmap = EmbeddedResource,
        GoToIndex = 8,
        RouteCouplingIndex = 9,
        RouteCoupling = RouteCouplingIndex,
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
        PRT_EMBEDDED_SYMBOL = EmbeddedResource,
        EMBEDDEDRESOURCE = Resource,
        KeyValuePairBlock = Metadata,
        Symbol = Resource,
        MapServers = Layer,
        /// <summary>
        /// The layers of a layer (recorded in autosave files) are layers.
        /// </summary>
        MapSetSurface = Layer,
        XmlBlock = ColumnLinkReminder
    }
}
