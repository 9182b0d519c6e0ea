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
