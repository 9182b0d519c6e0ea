/*
 * Numbers the built-in layer renderer kinds as ushort values, and some aliases share a value.
 */
namespace SymeLor.GeoMarketing.Backend.Renderers
{
    internal enum BuiltinLayerRendererType : ushort
    {
        NoRenderer = 0,
        // Other versions' names of these values, which callers in this code use:
        Centroid = IndividualRenderer,
        IndividualRenderer = 1,
        LabelRenderer = 2,
        /// <summary>
        /// This is an alias of LabelRenderer: both equal 2, so a stored 2 cannot tell them apart.
        /// </summary>
        ObjectDescription = LabelRenderer,
        CategoryRenderer = 3,
        PortfolioRenderer = 4,
        ValueBasedRenderer = 5,
        SymbolCategoryRenderer = 6,
        SymbolPortfolioRenderer = 7,
        DotDensityRenderer = 8,
        GridRenderer = 9,
        PrismRenderer = 10,
        ChartRenderer = 11,
        AbcRenderer = 12,
        LocationDistanceRenderer = 13,
        RadialRenderer = 14,
        StarRenderer = 15,

        RubiniRenderer = 16,
        PictogramRenderer = 17,
        Symbol3DPortfolioRenderer = 18,
        DelaunayRenderer = 19,
        FlowRenderer = 20,
        ClusterRenderer = 21,

        ObjectRenderer = 255, // should not be persisted!
        /// <summary>
        /// This alias shares 255 with ObjectRenderer, and values 22 to 254 have no name.
        /// </summary>
        Bitmap = ObjectRenderer
    }
}
