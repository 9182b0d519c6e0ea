/*
 * Writes one layer as a MIF/MID pair: the .mif file gets the header, column definitions and one
 * geometry entry with its style for each exported object, and the .mid file gets one tab-separated
 * attribute row for each of those objects, in the same order. All four public Export overloads
 * that take a file name lead to the implementation Export, which checks the feature flag and then
 * runs ExportLicensed inside a layer transaction. The text encoding for both files is picked by
 * letting CodePageFinder rank a fixed list of code pages against the layer's table. Symbol, pen
 * and brush descriptions come from the renderer and are turned into MIF numbers by the private
 * helpers at the end. Both stream overloads throw.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Globalization;

using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;
using System.Text.RegularExpressions;

namespace SymeLor.GeoMarketing.Filters
{
	/// <summary>
	/// Export filter for the MIF/MID format; it keeps no state between calls apart from the two
	/// scale fields.
	/// </summary>
	public class MidMifExportFilter : IExportFilter
	{
        #region IExportFilter Members

        /// <summary>
        /// Only the .mif name is chosen by the user; the matching .mid file is derived from it in
        /// ExportLicensed.
        /// </summary>
        public string FileFilter
        {
            get { return "*.mif"; }
        }

        public string Name
        {
            get { return StringManager.GetString("Filter_MidMif"); }
        }

        /// <summary>
        /// The renderer check matters because the export reads Q_SYMBOL, Q_PEN and Q_BRUSH for each
        /// object through the renderer's GetParameter.
        /// </summary>
        public bool CanExport(SymeLor.GeoMarketing.Interfaces.IMapLayer mapLayer)
        {
            if (!FeatureManager.SupportsFeature("MidMifExport"))
                return false;
            if (mapLayer.Layer.Type == LayerType.Object)
                return false;

            ILayerRenderer R = mapLayer.ActiveRenderer;

            return R.SupportsAttributeQuery;
        }

        /// <summary>
        /// Unlike the map-layer overload, this one does not check a renderer, because the export
        /// then uses the layer's DefaultRenderer.
        /// </summary>
        public bool CanExport(SymeLor.GeoMarketing.Interfaces.ILayer layer)
        {
            if (!FeatureManager.SupportsFeature("MidMifExport"))
                return false;
            if (layer.Type == LayerType.Object)
                return false;
            return true;
        }

        public bool SupportsHierarchies
        {
            get { return false; }
        }

        public bool IsDefault
        {
            get { return false; }
        }

        /// <summary>
        /// Stream export is declared unsupported here, and both stream overloads throw
        /// NotSupportedException to match.
        /// </summary>
        public bool SupportsStreams
        {
            get { return false; }
        }

        /// <summary>
        /// logicalName is passed to every Export overload but is not used by this filter.
        /// </summary>
        public bool SupportsLogicalNames
        {
            get { return false; }
        }

        /// <summary>
        /// The map layer is passed on as well, so only visible objects are written and geo-fixed
        /// sizes are converted through its map.
        /// </summary>
        public void Export(SymeLor.GeoMarketing.Interfaces.IMapLayer mapLayer, string filename, SymeLor.GeoMarketing.Interfaces.IBackend backend, SymeLor.GeoMarketing.Interfaces.IProject project, SymeLor.GeoMarketing.Shared.Progress outerProgress, string logicalName)
        {
            this.Export(mapLayer.Layer, mapLayer, mapLayer.ActiveRenderer, filename, backend, project, outerProgress);
        }

        public void Export(SymeLor.GeoMarketing.Interfaces.IMapLayer mapLayer, System.IO.Stream targetStream, SymeLor.GeoMarketing.Interfaces.IBackend backend, SymeLor.GeoMarketing.Interfaces.IProject project, SymeLor.GeoMarketing.Shared.Progress outerProgress, string logicalName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// mapLayer is passed as null, so every object of the layer is written and geo-fixed sizes
        /// fall back to the default scale fields.
        /// </summary>
        public void Export(SymeLor.GeoMarketing.Interfaces.ILayer layer, string filename, SymeLor.GeoMarketing.Interfaces.IBackend backend, SymeLor.GeoMarketing.Interfaces.IProject project, SymeLor.GeoMarketing.Shared.Progress outerProgress, bool withOwners, string logicalName)
        {
            this.Export(layer, null, layer.DefaultRenderer, filename, backend, project, outerProgress);
        }

        public void Export(SymeLor.GeoMarketing.Interfaces.ILayer layer, System.IO.Stream targetStream, SymeLor.GeoMarketing.Interfaces.IBackend backend, SymeLor.GeoMarketing.Interfaces.IProject project, SymeLor.GeoMarketing.Shared.Progress outerProgress, bool withOwners, string logicalName)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Implementation
        /// <summary>
        /// Used only when no map is available; a geo-fixed size s becomes s * 100000000 / 210000,
        /// so s = 0.5 gives about 238.1 layout units.
        /// </summary>
        float EXPORT_DEFAULT_SCALE_SYMBOLS = 210000;
        float EXPORT_DEFAULT_SCALE_PENS = 210000;
        
        /// <summary>
        /// Public and reachable without CanExport, so the feature flag is checked again here before
        /// anything is written.
        /// </summary>
        public void Export(SymeLor.GeoMarketing.Interfaces.ILayer layer, IMapLayer mapLayer, SymeLor.GeoMarketing.Interfaces.ILayerRenderer renderer, string filename, SymeLor.GeoMarketing.Interfaces.IBackend backend, SymeLor.GeoMarketing.Interfaces.IProject project, Progress outerProgress)
        {
            if (!FeatureManager.SupportsFeature("MidMifExport"))
                throw new NotSupportedException();
            ExportLicensed(layer, mapLayer, renderer, filename, backend, project, outerProgress);
        }

        /// <summary>
        /// Writes both files and commits the layer transaction only after both writers have been
        /// closed by the using blocks.
        /// </summary>
        private void ExportLicensed(SymeLor.GeoMarketing.Interfaces.ILayer layer, IMapLayer mapLayer, SymeLor.GeoMarketing.Interfaces.ILayerRenderer renderer, string filename, SymeLor.GeoMarketing.Interfaces.IBackend backend, SymeLor.GeoMarketing.Interfaces.IProject project, Progress outerProgress)
        {

            layer.StartTransaction(null);
            try
            {
                // Swaps the final character for "d", so "roads.mif" gives "roads.mid"; the name is
                // assumed to end in the .mif extension.
                string mid_filename = filename.Substring(0, filename.Length - 1) + "d";

                // Stays null for plain layer exports, which selects the default-scale branch for
                // geo-fixed sizes below.
                IMap map = (mapLayer == null ? null : mapLayer.Map);

                // The finder is given the layer's table so that it can rank the code pages below
                // by how well they fit its text.
                CodePageFinder cpf = new CodePageFinder();
                cpf.AddLayerTable(layer);

                Encoding[] CPs = {
                        Encoding.GetEncoding("windows-1252"),
                        Encoding.GetEncoding("windows-1250"),
                        Encoding.GetEncoding("windows-1251"),
                        Encoding.GetEncoding("windows-1257"),
                        Encoding.GetEncoding("windows-1253"),
                        Encoding.GetEncoding("windows-1254"),
                        Encoding.GetEncoding("gb2312"),   //simplified Chinese
                        Encoding.GetEncoding("big5"),    //traditional Chinese
                        Encoding.GetEncoding("shift_jis"),  //Japanese
                        Encoding.GetEncoding("ks_c_5601-1987"),  //Korean
                        Encoding.GetEncoding("windows-874"),  //Thai
                        Encoding.GetEncoding("windows-1258"),  //Vietnamese
                        Encoding.GetEncoding("windows-1255"),  //Hebrew
                        Encoding.GetEncoding("windows-1256")   //Arabic
                    };
                int[] Scores;
                // OrderEncodings reorders CPs in place, which is why the first entry is taken as
                // the chosen encoding on the next line.
                cpf.OrderEncodings(CPs, out Scores);

                Encoding encoding = CPs[0];

                // Both files use the same encoding, and the CHARSET line written below is what
                // tells a reader how to decode the .mid text too.
                using (StreamWriter sw = new StreamWriter(filename, false, encoding))
                using (StreamWriter sw2 = new StreamWriter(mid_filename, false, encoding))
                {
                    sw.WriteLine("VERSION 450");
                    // Each code page in CPs has its own case, so the CHARSET name always matches
                    // the encoding actually used by both writers.
                    switch (encoding.WebName.ToLower())
                    {
                        case "windows-1252": sw.WriteLine("CHARSET \"WindowsLatin1\""); break;
                        case "windows-1250": sw.WriteLine("CHARSET \"WindowsLatin2\""); break;
                        case "windows-1251": sw.WriteLine("CHARSET \"WindowsCyrillic\""); break;
                        case "windows-1257": sw.WriteLine("CHARSET \"WindowsBalticRim\""); break;
                        case "windows-1253": sw.WriteLine("CHARSET \"WindowsGreek\""); break;
                        case "windows-1254": sw.WriteLine("CHARSET \"WindowsTurkish\""); break;
                        case "gb2312": sw.WriteLine("CHARSET \"WindowsSimpChinese\""); break;
                        case "big5": sw.WriteLine("CHARSET \"WindowsTradChinese\""); break;
                        case "shift_jis": sw.WriteLine("CHARSET \"WindowsJapanese\""); break;
                        case "ks_c_5601-1987": sw.WriteLine("CHARSET \"WindowsKorean\""); break;
                        case "windows-874": sw.WriteLine("CHARSET \"WindowsThai\""); break;
                        case "windows-1258": sw.WriteLine("CHARSET \"WindowsVietnamese\""); break;
                        case "windows-1255": sw.WriteLine("CHARSET \"WindowsHebrew\""); break;
                        case "windows-1256": sw.WriteLine("CHARSET \"WindowsArabic\""); break;
                        default: sw.WriteLine("CHARSET \"Neutral\""); break;

                    }
                    // Every coordinate written below by ToMifCoords is meant for this coordinate
                    // system.
                    sw.WriteLine("COORDSYS EARTH PROJECTION 1, 104");
                    sw.WriteLine();

                    // The COLUMNS count must equal the number of definitions written by the loop
                    // below; when owners are absent, owner columns are skipped there, and one is
                    // subtracted here.
                    bool bNoOwners = (layer.OwnerLayer == null || layer.OwnerLayer.ObjectCount == 0);
                    if (bNoOwners)
                        sw.WriteLine("COLUMNS " + (layer.ColumnCount - 1));
                    else
                        sw.WriteLine("COLUMNS " + layer.ColumnCount);

                    // Collapses each run of non-word characters into one underscore, so "Net Sales
                    // (k)" becomes "Net_Sales_k_".
                    Regex notname = new Regex(@"\W+");

                    for (int i = 0; i < layer.ColumnCount; i++)
                    {
                        IColumn col = layer.GetColumn(i);
                        // The same skip rule is applied in the data loop, so column definitions
                        // and .mid fields stay in the same order and count.
                        if (col.IsOwnerColumn && bNoOwners)
                            continue;
                        string name = col.Name;
                        name = notname.Replace(name, "_");
                        sw.Write(name + " ");
                        switch (col.Type)
                        {
                            case ColumnType.Text:
                                sw.WriteLine("char (" + CodePageFinder.GetColLength(col.Length, encoding) + ")");
                                break;
                            case ColumnType.Integer:
                            case ColumnType.LongInteger:
                                sw.WriteLine("integer");
                                break;
                            case ColumnType.Double:
                            case ColumnType.Decimal:
                                // Double and Decimal values are declared with a precision of 40
                                // and the column's own number of decimal places.
                                sw.WriteLine("decimal (40," + col.DecimalPlaces + ")");
                                break;
                            default:
                                // DateTime and any other type fall here; DateTime values are then
                                // written as quoted text in the .mid file.
                                sw.WriteLine("char (100)");
                                break;
                        }
                    }
                    sw.WriteLine();
                    sw.WriteLine("DATA");
                    // The objects are read with the loop index i, so the .mif entries and .mid
                    // rows follow the layer's own order.
                    for (int i = 0; i < layer.ObjectCount; i++)
                    {
                        // Skipping an object skips both its .mif entry and its .mid row, which
                        // keeps the two files paired line for line.
                        if (mapLayer != null)
                        {
                            if (!mapLayer.IsObjectVisible(i))
                                continue;
                        }
                        sw.WriteLine();
                        IGeoObject go = layer.GetGeoObject( i );                        
                        switch (layer.Type)
                        {
                            case LayerType.Symbols:
                                {
                                    // Writes only one coordinate pair, taken with GetCoords(0, 0),
                                    // for a point object.
                                    sw.WriteLine("POINT " + ToMifCoords(go.GetCoords(0, 0)));

                                    // Renderer parameters are looked up by the index mapped
                                    // through SortedIndexToUnsortedIndex_Impl, while the geometry
                                    // and attributes use i directly.
                                    SymbolDescription sym = (SymbolDescription)renderer.GetParameter("Q_SYMBOL", layer.SortedIndexToUnsortedIndex_Impl(i));
                                    float size = sym.Size;
                                    // Geo-fixed sizes are in geo units and are turned into layout
                                    // units, through the map when there is one, otherwise with the
                                    // default scale.
                                    if (sym.Fixation == SizeFixationType.Geo)
                                    {
                                        if (map != null)
                                            size = (float)map.GeoToLayout(size);
                                        else
                                            size = size * 100000000f / EXPORT_DEFAULT_SCALE_SYMBOLS;
                                    }
                                    // A bound symbol uses the hash of its project resource, an
                                    // unbound one the hash of its raw image; either way the symbol
                                    // number is looked up from that hash.
                                    byte[] hashcode = null;
                                    if (sym.IsBound)
                                        hashcode = layer.Project.GetResource(sym.SymbolKey).Hash;
                                    else
                                        hashcode = Tools.CalcHashcode(sym.RawImage);
                                    int mif_symbol = MidMifImportFilter.GetInternalSymbol(hashcode);
                                    // Any number below 31 returned by the lookup is written as
                                    // symbol 32; larger numbers are written as returned.
                                    if (mif_symbol < 31)
                                        sw.WriteLine("SYMBOL (32, " + ToMifColor(sym.Color) + ", " + ToMifSymbolSize(size) + ")");
                                    else
                                        sw.WriteLine("SYMBOL (" + mif_symbol + ", " + ToMifColor(sym.Color) + ", " + ToMifSymbolSize(size) + ")");
                                }
                                break;
                            case LayerType.Lines:
                                {
                                    // An object without parts still needs an entry so that the
                                    // .mif objects and the .mid rows keep the same count.
                                    if (go.PartCount == 0)
                                    {
                                        sw.WriteLine("NONE");
                                    }
                                    else
                                    {
                                        // Each part is written as its point count followed by one
                                        // coordinate line per point.
                                        sw.WriteLine("PLINE MULTIPLE " + go.PartCount);
                                        foreach (System.Drawing.Point[] pts in go.GetCoords())
                                        {
                                            sw.WriteLine(pts.Length);
                                            foreach (System.Drawing.Point pt in pts)
                                            {
                                                sw.WriteLine(ToMifCoords(pt));
                                            }
                                        }
                                        {
                                            PenDescription pen = (PenDescription)renderer.GetParameter("Q_PEN", layer.SortedIndexToUnsortedIndex_Impl(i));
                                            float size = pen.Size;
                                            if (pen.Fixation == SizeFixationType.Geo)
                                            {
                                                if (map != null)
                                                    size = (float)map.GeoToLayout(size);
                                                else
                                                    size = size * 100000000f / EXPORT_DEFAULT_SCALE_PENS;
                                            }
                                            Color color;
                                            // A negative style means the pen has no visible part,
                                            // and then a fixed PEN line is written instead of the
                                            // computed size and color.
                                            int pen_style = AnalyzePenStyle(pen, out color);
                                            if (pen_style < 0)
                                                sw.WriteLine("PEN (0, 1, 0)");
                                            else
                                                sw.WriteLine("PEN (" + ToMifPenSize(size) + ", " + pen_style + ", " + ToMifColor(color) + ")");
                                        }
                                    }
                                }
                                break;
                            case LayerType.Areas:
                                {
                                    if (go.PartCount == 0)
                                    {
                                        sw.WriteLine("NONE");
                                    }
                                    else
                                    {
                                        // Each ring is written as its point count followed by its
                                        // points, in the order GetCoords returns them.
                                        sw.WriteLine("REGION " + go.PartCount);
                                        bool bInsideHole = false;
                                        foreach (System.Drawing.Point[] pts in go.GetCoords())
                                        {
                                            sw.WriteLine(pts.Length);
                                            foreach (System.Drawing.Point pt in pts)
                                            {
                                                sw.WriteLine(ToMifCoords(pt));
                                            }
                                            // Each ring that contains the centroid flips the flag.
                                            // An odd count means the centroid lies inside the
                                            // region, so an explicit CENTER is written only in that
                                            // case; the import reads it back as the centroid. A
                                            // centroid in a hole or outside is left out, and the
                                            // import computes one.
                                            if (GeometryTools.PointInPolygon(go.Centroid, pts))
                                                bInsideHole = !bInsideHole;
                                        }
                                        {
                                            PenDescription pen = (PenDescription)renderer.GetParameter("Q_PEN", layer.SortedIndexToUnsortedIndex_Impl(i));
                                            float size = pen.Size;
                                            if (pen.Fixation == SizeFixationType.Geo)
                                            {
                                                if (map != null)
                                                    size = (float)map.GeoToLayout(size);
                                                else
                                                    size = size * 100000000f / EXPORT_DEFAULT_SCALE_PENS;
                                            }
                                            Color color;
                                            int pen_style = AnalyzePenStyle(pen, out color);
                                            if (pen_style < 0)
                                                sw.WriteLine("PEN (0, 1, 0)");
                                            else
                                                sw.WriteLine("PEN (" + ToMifPenSize(size) + ", " + pen_style + ", " + ToMifColor(color) + ")");
                                        }
                                        {
                                            // A brush whose foreground is fully transparent is
                                            // written as BRUSH (1, 0) with no color; pattern
                                            // brushes get 18 and all others 2, both with the
                                            // foreground color.
                                            BrushDescription brush = (BrushDescription)renderer.GetParameter("Q_BRUSH", layer.SortedIndexToUnsortedIndex_Impl(i));
                                            if (brush.Foreground.A == 0)
                                                sw.WriteLine("BRUSH (1, 0)");
                                            else if (brush.Type == BrushType.Pattern)
                                                sw.WriteLine("BRUSH (18, " + ToMifColor(brush.Foreground) + ")");
                                            else
                                                sw.WriteLine("BRUSH (2, " + ToMifColor(brush.Foreground) + ")");
                                            if (bInsideHole)
                                            {
                                                sw.WriteLine("CENTER " + ToMifCoords(go.Centroid));
                                            }
                                        }
                                    }
                                }
                                break;
                        }
                        // Counts the fields already written in this row, which drives the tab
                        // placement below.
                        int written = 0;
                        for (int j = 0; j < layer.ColumnCount; j++)
                        {
                            IColumn col = layer.GetColumn(j);
                            if (col.IsOwnerColumn && bNoOwners)
                                continue;
                            // Tabs are placed by the count of columns written, not by column
                            // index, so when column 0 is skipped the row still begins without a
                            // leading tab.
                            if (written++ > 0)
                                sw2.Write("\t");
                            object value = layer[j, i];
                            // Null and DBNull values are written as an empty quoted field; the
                            // continue still leaves the tab already written, so the field count
                            // holds.
                            if (value == null || Convert.IsDBNull(value))
                            {
                                sw2.Write("\"\"");
                                continue;
                            }
                            switch (col.Type)
                            {
                                case ColumnType.Text:
                                    // Newlines become spaces and quotes are doubled, so say "hi"
                                    // is written as "say ""hi""", which keeps each row on one
                                    // line.
                                    sw2.Write("\"" + ((string)value).Replace("\n", " ").Replace("\"", "\"\"") + "\"");
                                    break;
                                case ColumnType.LongInteger:
                                    // Each unboxing cast needs the stored value to be boxed as
                                    // exactly that type, or an InvalidCastException ends the
                                    // export through the catch below.
                                    sw2.Write(((long)value).ToString(CultureInfo.InvariantCulture));
                                    break;
                                case ColumnType.Double:
                                    sw2.Write(((double)value).ToString(CultureInfo.InvariantCulture));
                                    break;
                                case ColumnType.Decimal:
                                    sw2.Write(((decimal)value).ToString(CultureInfo.InvariantCulture));
                                    break;
                                case ColumnType.Integer:
                                    sw2.Write(((int)value).ToString(CultureInfo.InvariantCulture));
                                    break;
                                case ColumnType.DateTime:
                                    // A type that has no case here writes nothing, which leaves an
                                    // empty field between two tabs.
                                    sw2.Write("\"" + ((DateTime)value).ToString(CultureInfo.InvariantCulture) + "\"");
                                    break;
                            }
                        }
                        // Ends the row even when no field was written, so every exported object
                        // has exactly one .mid line.
                        sw2.WriteLine();
                    }
                }
                // Reached only after the using blocks have closed and flushed both files.
                layer.CommitTransaction();
            }
            catch
            {
                // On failure the transaction is rolled back and the exception rethrown.
                layer.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Maps a pen with up to three stacked parts to one MIF style number and one color; it
        /// returns -1 with black when no part is visible.
        /// </summary>
        private int AnalyzePenStyle(PenDescription pd, out Color color)
        {
            // Counts the leading visible parts and stops at the first one with no width or a fully
            // transparent foreground; Parts must have an entry for each index read, up to three.
            int iParts = 0;
            for (int i = 0; i < 3; i++)
            {
                if (pd.Parts[i].PercentWidth <= 0 || pd.Parts[i].Foreground.A <= 0)
                    break;
                iParts++;
            }
            // A solid base part with a narrower, non-solid part on top gives style 73; for example
            // a solid blue base under a dashed white top part with a transparent background
            // returns 73 with blue.
            if (iParts == 2 && pd.Parts[1].DashStyle != RegioDashStyle.Solid && pd.Parts[1].PercentWidth < pd.Parts[0].PercentWidth && pd.Parts[0].DashStyle == RegioDashStyle.Solid)
            {
                // The top part's foreground is used unless it is white; then the base foreground
                // is used if the top background is transparent, otherwise the top background.
                if (pd.Parts[1].Foreground.ToArgb() != Color.White.ToArgb())
                    color = pd.Parts[1].Foreground;
                else if (pd.Parts[1].Background.A == 0)
                    color = pd.Parts[0].Foreground;
                else
                    color = pd.Parts[1].Background;
                return 73;
            }
            if (iParts == 0)
            {
                color = Color.Black;
                return -1;
            }
            // Otherwise the last visible part decides both the color and the dash style.
            color = pd.Parts[iParts - 1].Foreground;
            switch (pd.Parts[iParts - 1].DashStyle)
            {
                case RegioDashStyle.DashDot: return 4;
                case RegioDashStyle.Dash: return 14;
                case RegioDashStyle.Dot: return 24;
                case RegioDashStyle.DashDotDot: return 22;
                case RegioDashStyle.Dash4_1: return 3;
                case RegioDashStyle.Dash6_1: return 13;
                case RegioDashStyle.DashLargeGap: return 21;
                case RegioDashStyle.Dash12_1: return 20;
                case RegioDashStyle.DashDotDotSmall: return 8;
                case RegioDashStyle.DashDotSmall: return 11;
                case RegioDashStyle.Dash12_2: return 12;
                case RegioDashStyle.DashDotDotMedium: return 10;
            }
            // Solid and every dash style not listed above map to style 2.
            return 2;
        }

        /// <summary>
        /// Rounds the size in points and clamps it to 2 through 48, so 1.4 points gives 2 and 60
        /// points gives 48.
        /// </summary>
        private string ToMifSymbolSize(float sizeInLayoutUnits)
        {
            int iPoints = (int)Math.Round(UnitConverter.LayoutUnitsToPoint(sizeInLayoutUnits));
            if (iPoints < 2)
                iPoints = 2;
            else if (iPoints > 48)
                iPoints = 48;
            return iPoints.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes the point size times ten plus ten, clamped to 11 through 2047, so 1.5 points
        /// gives 25 and 0 points gives 10, which is raised to 11.
        /// </summary>
        private string ToMifPenSize(float sizeInLayoutUnits)
        {
            int iTenthsOfMicroInch = (int)Math.Round(UnitConverter.LayoutUnitsToPoint(sizeInLayoutUnits) * 10 + 10);
            if (iTenthsOfMicroInch < 11)
                iTenthsOfMicroInch = 11;
            else if (iTenthsOfMicroInch > 2047)
                iTenthsOfMicroInch = 2047;
            return iTenthsOfMicroInch.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Packs the color as R * 65536 + G * 256 + B and drops alpha, so pure red (255, 0, 0)
        /// gives 16711680.
        /// </summary>
        private string ToMifColor(Color color)
        {
            int iColor = color.R;
            iColor <<= 8;
            iColor |= color.G;
            iColor <<= 8;
            iColor |= color.B;
            return iColor.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Treats the integer coordinates as millionths, so X = 8123456 gives 8.123456; decimal
        /// arithmetic keeps the digits exact, and the invariant culture writes a dot as separator.
        /// </summary>
        static string ToMifCoords(System.Drawing.Point p)
        {
            return (p.X * 0.000001M).ToString(CultureInfo.InvariantCulture) + " " + (p.Y * 0.000001M).ToString(CultureInfo.InvariantCulture);
        }
        #endregion
    }
}
