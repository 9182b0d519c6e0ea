/*
 * Maps a renderer type code or an XML element name to a concrete renderer, either built blank,
 * read from a binary stream, or built from XML. Each operation has a Layer overload and a MapLayer
 * overload, and the MapLayer ones know more renderer kinds and hand legend settings to the
 * thematic renderers. Binary loading reads the six-byte header, moves the offset past it, and
 * passes the reader to the renderer's constructor, which reads the data itself. Records with no
 * case are skipped by their size, so a run of records can be read one after another. Unknown codes
 * and names give null rather than an error.
 */
namespace SymeLor.GeoMarketing.Backend.Renderers
{
    using System.IO;
    using System.Xml;

    using SymeLor.GeoMarketing.Interfaces;

    /// <summary>
    /// Creates the renderer of a layer or map layer by its type code (BuiltinLayerRendererType),
    /// new or loaded. A binary renderer record is the type (ushort), the data size (int) and the
    /// data, as RendererBase.SaveTo writes it; an XML renderer is one element named after its
    /// kind.
    /// </summary>
    internal static class RendererFactory
    {
        /// <summary>
        /// A new renderer: the loading constructors build a blank renderer from a null reader.
        /// Returns null for a type that has no renderer.
        /// </summary>
        public static IBackendRenderer CreateRenderer(ushort type, Layer owner)
        {
            // The ushort is cast to the enum without a range check. Any code with no case falls to
            // default and returns null. That includes NoRenderer and every map-layer-only kind,
            // such as StarRenderer or ClusterRenderer.
            switch ((BuiltinLayerRendererType)type)
            {
                // A null reader with offset -1 makes the loading constructor set up defaults
                // instead of reading data.
                case BuiltinLayerRendererType.IndividualRenderer: return new IndividualRenderer(owner, (BinaryReader)null, -1);
                case BuiltinLayerRendererType.LabelRenderer: return new LabelRenderer(owner, (BinaryReader)null, -1);
                case BuiltinLayerRendererType.CategoryRenderer: return new CategoryRenderer(owner, (BinaryReader)null, -1);
                case BuiltinLayerRendererType.ValueBasedRenderer: return new ValueBasedRenderer(owner, (BinaryReader)null, -1);
                case BuiltinLayerRendererType.DotDensityRenderer: return new DotDensityRenderer(owner, (BinaryReader)null, -1);
                case BuiltinLayerRendererType.GridRenderer: return new GridRenderer(owner, (BinaryReader)null, -1);
                case BuiltinLayerRendererType.PrismRenderer: return new PrismRenderer(owner, (BinaryReader)null, -1);
                case BuiltinLayerRendererType.ChartRenderer: return new ChartRenderer(owner, (BinaryReader)null, -1);
                case BuiltinLayerRendererType.PictogramRenderer: return new PictogramRenderer(owner, (BinaryReader)null, -1);
                case BuiltinLayerRendererType.Symbol3DPortfolioRenderer: return new Symbol3DPortfolioRenderer(owner, (BinaryReader)null, -1);
                // Delaunay and flow renderers have a constructor taking only the owner, so they
                // get no reader or offset.
                case BuiltinLayerRendererType.DelaunayRenderer: return new DelaunayRenderer(owner);
                case BuiltinLayerRendererType.FlowRenderer: return new FlowRenderer(owner);
                case BuiltinLayerRendererType.ObjectRenderer: return new ObjectRenderer(owner, (BinaryReader)null, -1);
                default: return null;
            }
        }

        /// <summary>
        /// This is the same mapping for a map layer, which accepts 22 type codes against 13 for a
        /// layer. Individual, label, cluster and object renderers take no legend argument.
        /// </summary>
        public static IBackendRenderer CreateRenderer(ushort type, MapLayer owner)
        {
            switch ((BuiltinLayerRendererType)type)
            {
                case BuiltinLayerRendererType.IndividualRenderer: return new IndividualRenderer(owner, (BinaryReader)null, -1);
                case BuiltinLayerRendererType.LabelRenderer: return new LabelRenderer(owner, (BinaryReader)null, -1);
                // The trailing null means there are no legend settings to fill when a renderer is
                // made new.
                case BuiltinLayerRendererType.CategoryRenderer: return new CategoryRenderer(owner, (BinaryReader)null, -1, null);
                case BuiltinLayerRendererType.ValueBasedRenderer: return new ValueBasedRenderer(owner, (BinaryReader)null, -1, null);
                case BuiltinLayerRendererType.DotDensityRenderer: return new DotDensityRenderer(owner, (BinaryReader)null, -1, null);
                case BuiltinLayerRendererType.GridRenderer: return new GridRenderer(owner, (BinaryReader)null, -1, null);
                case BuiltinLayerRendererType.PrismRenderer: return new PrismRenderer(owner, (BinaryReader)null, -1, null);
                case BuiltinLayerRendererType.ChartRenderer: return new ChartRenderer(owner, (BinaryReader)null, -1, null);
                case BuiltinLayerRendererType.PortfolioRenderer: return new PortfolioRenderer(owner, (BinaryReader)null, -1, null);
                case BuiltinLayerRendererType.SymbolCategoryRenderer: return new SymbolCategoryRenderer(owner, (BinaryReader)null, -1, null);
                case BuiltinLayerRendererType.SymbolPortfolioRenderer: return new SymbolPortfolioRenderer(owner, (BinaryReader)null, -1, null);
                case BuiltinLayerRendererType.AbcRenderer: return new AbcRenderer(owner, (BinaryReader)null, -1, null);
                case BuiltinLayerRendererType.LocationDistanceRenderer: return new LocationDistanceRenderer(owner, (BinaryReader)null, -1, null);
                case BuiltinLayerRendererType.RadialRenderer: return new RadialRenderer(owner, (BinaryReader)null, -1, null);
                case BuiltinLayerRendererType.StarRenderer: return new StarRenderer(owner, (BinaryReader)null, -1, null);
                case BuiltinLayerRendererType.RubiniRenderer: return new RubiniRenderer(owner, (BinaryReader)null, -1, null);
                case BuiltinLayerRendererType.PictogramRenderer: return new PictogramRenderer(owner, (BinaryReader)null, -1, null);
                case BuiltinLayerRendererType.Symbol3DPortfolioRenderer: return new Symbol3DPortfolioRenderer(owner, (BinaryReader)null, -1, null);
                case BuiltinLayerRendererType.DelaunayRenderer: return new DelaunayRenderer(owner);
                case BuiltinLayerRendererType.FlowRenderer: return new FlowRenderer(owner);
                // ClusterRenderer appears only in the map-layer overloads; for a Layer owner its
                // code returns null.
                case BuiltinLayerRendererType.ClusterRenderer: return new ClusterRenderer(owner, (BinaryReader)null, -1);
                case BuiltinLayerRendererType.ObjectRenderer: return new ObjectRenderer(owner, (BinaryReader)null, -1);
                default: return null;
            }
        }

        /// <summary>
        /// Reads one renderer record at the reader's position. A record of an unknown type is
        /// skipped by its data size and gives null, so the records after it stay readable.
        /// </summary>
        public static IBackendRenderer LoadRenderer(Layer owner, BinaryReader br, long offset)
        {
            // Record layout is a 2-byte type, then a 4-byte size (both little-endian as
            // BinaryReader reads them), then size bytes of renderer data.
            ushort type = br.ReadUInt16();
            int size = br.ReadInt32();
            // The renderer writes its offsets back at its data, past the type and size, as saving sets it.
            offset += 6;
            // For example, a record at offset 100 has its header at 100 to 105, so the renderer is
            // told its data starts at 106.
            switch ((BuiltinLayerRendererType)type)
            {
                // An empty slot is stored as NoRenderer with its data size, so it is skipped in
                // the same way as an unknown type and yields null.
                case BuiltinLayerRendererType.NoRenderer: return Skip(br, size);
                // A known renderer reads its own data from br, and the size is not checked here.
                // Each constructor must leave the reader exactly at the end of its data; otherwise
                // the next record's header is read from the wrong position.
                case BuiltinLayerRendererType.IndividualRenderer: return new IndividualRenderer(owner, br, offset);
                case BuiltinLayerRendererType.LabelRenderer: return new LabelRenderer(owner, br, offset);
                case BuiltinLayerRendererType.CategoryRenderer: return new CategoryRenderer(owner, br, offset);
                case BuiltinLayerRendererType.ValueBasedRenderer: return new ValueBasedRenderer(owner, br, offset);
                case BuiltinLayerRendererType.DotDensityRenderer: return new DotDensityRenderer(owner, br, offset);
                case BuiltinLayerRendererType.GridRenderer: return new GridRenderer(owner, br, offset);
                case BuiltinLayerRendererType.PrismRenderer: return new PrismRenderer(owner, br, offset);
                case BuiltinLayerRendererType.ChartRenderer: return new ChartRenderer(owner, br, offset);
                case BuiltinLayerRendererType.PictogramRenderer: return new PictogramRenderer(owner, br, offset);
                case BuiltinLayerRendererType.Symbol3DPortfolioRenderer: return new Symbol3DPortfolioRenderer(owner, br, offset);
                case BuiltinLayerRendererType.ObjectRenderer: return new ObjectRenderer(owner, br, offset);
                // Delaunay and flow codes have no case in the binary loaders, so their records
                // reach this default and are skipped by size, returning null. The XML loaders
                // below do build them.
                default: return Skip(br, size);
            }
        }

        /// <summary>
        /// Loads a map-layer renderer without legend settings, so the thematic constructors receive
        /// null.
        /// </summary>
        public static IBackendRenderer LoadRenderer(MapLayer owner, BinaryReader br, long offset)
        {
            return LoadRenderer(owner, br, offset, null);
        }

        /// <summary>
        /// As for a layer; the thematic renderers of a map layer also read and fill the legend
        /// settings stored with them.
        /// </summary>
        public static IBackendRenderer LoadRenderer(MapLayer owner, BinaryReader br, long offset, LegendSettings legendSettings)
        {
            // Reads the same six-byte header as the layer overload. The switch differs only in the
            // extra map-layer kinds and in passing legendSettings to the thematic renderers.
            ushort type = br.ReadUInt16();
            int size = br.ReadInt32();
            // The renderer writes its offsets back at its data, past the type and size, as saving sets it.
            offset += 6;
            switch ((BuiltinLayerRendererType)type)
            {
                case BuiltinLayerRendererType.NoRenderer: return Skip(br, size);
                case BuiltinLayerRendererType.IndividualRenderer: return new IndividualRenderer(owner, br, offset);
                case BuiltinLayerRendererType.LabelRenderer: return new LabelRenderer(owner, br, offset);
                case BuiltinLayerRendererType.CategoryRenderer: return new CategoryRenderer(owner, br, offset, legendSettings);
                case BuiltinLayerRendererType.ValueBasedRenderer: return new ValueBasedRenderer(owner, br, offset, legendSettings);
                case BuiltinLayerRendererType.DotDensityRenderer: return new DotDensityRenderer(owner, br, offset, legendSettings);
                case BuiltinLayerRendererType.GridRenderer: return new GridRenderer(owner, br, offset, legendSettings);
                case BuiltinLayerRendererType.PrismRenderer: return new PrismRenderer(owner, br, offset, legendSettings);
                case BuiltinLayerRendererType.ChartRenderer: return new ChartRenderer(owner, br, offset, legendSettings);
                case BuiltinLayerRendererType.PortfolioRenderer: return new PortfolioRenderer(owner, br, offset, legendSettings);
                case BuiltinLayerRendererType.SymbolCategoryRenderer: return new SymbolCategoryRenderer(owner, br, offset, legendSettings);
                case BuiltinLayerRendererType.SymbolPortfolioRenderer: return new SymbolPortfolioRenderer(owner, br, offset, legendSettings);
                case BuiltinLayerRendererType.AbcRenderer: return new AbcRenderer(owner, br, offset, legendSettings);
                case BuiltinLayerRendererType.LocationDistanceRenderer: return new LocationDistanceRenderer(owner, br, offset, legendSettings);
                case BuiltinLayerRendererType.RadialRenderer: return new RadialRenderer(owner, br, offset, legendSettings);
                case BuiltinLayerRendererType.StarRenderer: return new StarRenderer(owner, br, offset, legendSettings);
                case BuiltinLayerRendererType.RubiniRenderer: return new RubiniRenderer(owner, br, offset, legendSettings);
                case BuiltinLayerRendererType.PictogramRenderer: return new PictogramRenderer(owner, br, offset, legendSettings);
                case BuiltinLayerRendererType.Symbol3DPortfolioRenderer: return new Symbol3DPortfolioRenderer(owner, br, offset, legendSettings);
                // Cluster and object renderers read no legend settings, even in this overload.
                case BuiltinLayerRendererType.ClusterRenderer: return new ClusterRenderer(owner, br, offset);
                case BuiltinLayerRendererType.ObjectRenderer: return new ObjectRenderer(owner, br, offset);
                default: return Skip(br, size);
            }
        }

        /// <summary>
        /// Moves past a record the factory cannot build and returns null, so each switch case can
        /// return its result directly. It needs a BaseStream that supports seeking.
        /// </summary>
        private static IBackendRenderer Skip(BinaryReader br, int size)
        {
            // A zero or negative size is treated as having no data: nothing is skipped, and the
            // reader stays right after the header.
            if (size > 0)
            {
                // The seek is relative to the current position. For example, a reader at 106 with
                // size 40 moves to 146, where the next record's type begins.
                br.BaseStream.Seek(size, SeekOrigin.Current);
            }
            return null;
        }

        /// <summary>
        /// The renderer an XML element describes, by the element's name as the renderers'
        /// CreateXml writes it; null for an unknown name.
        /// </summary>
        public static IBackendRenderer LoadRenderer(Layer owner, XmlElement element)
        {
            // element.Name is the qualified name and the comparison is case-sensitive. A prefixed
            // or differently cased element is not recognised and gives null.
            switch (element.Name)
            {
                case "individualRenderer": return new IndividualRenderer(owner, element);
                case "labelRenderer": return new LabelRenderer(owner, element);
                case "categoryRenderer": return new CategoryRenderer(owner, element);
                case "valueBasedRenderer": return new ValueBasedRenderer(owner, element);
                case "dotDensityRenderer": return new DotDensityRenderer(owner, element);
                case "gridRenderer": return new GridRenderer(owner, element);
                case "prismRenderer": return new PrismRenderer(owner, element);
                case "chartRenderer": return new ChartRenderer(owner, element);
                case "pictogramRenderer": return new PictogramRenderer(owner, element);
                // The XML names do not all follow the class names: multidimRenderer builds a
                // Symbol3DPortfolioRenderer and streamRenderer builds a FlowRenderer. These
                // strings must match what the renderers' CreateXml writes, or saved elements stop
                // loading.
                case "multidimRenderer": return new Symbol3DPortfolioRenderer(owner, element);
                // Unlike the binary loader, the XML loader for a layer builds delaunay and flow
                // renderers from their element.
                case "delaunayRenderer": return new DelaunayRenderer(owner, element);
                case "streamRenderer": return new FlowRenderer(owner, element);
                case "objectRenderer": return new ObjectRenderer(owner, element);
                default: return null;
            }
        }

        /// <summary>
        /// This map-layer variant adds the names of the map-layer-only renderers. No legend
        /// settings are passed, since the XML constructors take only the owner and the element.
        /// </summary>
        public static IBackendRenderer LoadRenderer(MapLayer owner, XmlElement element)
        {
            switch (element.Name)
            {
                case "individualRenderer": return new IndividualRenderer(owner, element);
                case "labelRenderer": return new LabelRenderer(owner, element);
                case "categoryRenderer": return new CategoryRenderer(owner, element);
                case "valueBasedRenderer": return new ValueBasedRenderer(owner, element);
                case "dotDensityRenderer": return new DotDensityRenderer(owner, element);
                case "gridRenderer": return new GridRenderer(owner, element);
                case "prismRenderer": return new PrismRenderer(owner, element);
                case "chartRenderer": return new ChartRenderer(owner, element);
                case "portfolioRenderer": return new PortfolioRenderer(owner, element);
                case "symbolCategoryRenderer": return new SymbolCategoryRenderer(owner, element);
                case "symbolPortfolioRenderer": return new SymbolPortfolioRenderer(owner, element);
                case "abcRenderer": return new AbcRenderer(owner, element);
                case "locationDistanceRenderer": return new LocationDistanceRenderer(owner, element);
                case "radialRenderer": return new RadialRenderer(owner, element);
                case "starRenderer": return new StarRenderer(owner, element);
                // rubiniRenderer and starRenderer are the names that RubiniRenderer.CreateXml and
                // StarRenderer.CreateXml write, so loading gives back the class that was saved.
                // RubiniRenderer derives from StarRenderer, which is why the two names must stay
                // distinct.
                case "rubiniRenderer": return new RubiniRenderer(owner, element);
                case "pictogramRenderer": return new PictogramRenderer(owner, element);
                case "multidimRenderer": return new Symbol3DPortfolioRenderer(owner, element);
                case "delaunayRenderer": return new DelaunayRenderer(owner, element);
                case "streamRenderer": return new FlowRenderer(owner, element);
                // clusterRenderer is accepted only here; the same element under a Layer owner
                // returns null.
                case "clusterRenderer": return new ClusterRenderer(owner, element);
                case "objectRenderer": return new ObjectRenderer(owner, element);
                default: return null;
            }
        }
    }
}
