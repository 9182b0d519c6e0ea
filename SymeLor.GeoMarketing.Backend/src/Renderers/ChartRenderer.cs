/*
 * Holds the chart settings of one layer or map layer as a ChartRendererData, which it loads from
 * XML or from a binary stream and writes back in binary form. Every constructor first sets the
 * owner, layer and map-layer fields and then calls a LoadData overload, because the binary loader
 * reads _mapLayer to pick font units. SaveTo writes the type code, the size from GetDataSize, the
 * header, title, subtitle and then each partial chart's columns, brushes and symbols, in the order
 * the binary LoadData reads them back. InitDependencies scans the map layer's renderers, so it
 * finds the individual renderer only if that renderer is already in the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;

using SymeLor.GeoMarketing.Backend;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend.Renderers
{
  
    public partial class ChartRenderer : IBackendRenderer, ILayerRenderer, IUndoSubject, IDisposable, IEventSource
    {
        /// <summary>
        /// The project member that owns this renderer: the layer itself, or the layout of the map
        /// for a map layer. SaveTo needs its Project to write symbols.
        /// </summary>
        private ProjectMember _owner;
        /// <summary>
        /// Null when the renderer belongs directly to a layer; ChangePath, the binary font handling
        /// and InitDependencies all branch on it.
        /// </summary>
        private MapLayer _mapLayer;
        private Layer _layer;
        /// <summary>
        /// Binary load for a plain layer: legend settings are null, so the legend fonts stored in
        /// the header are read but not kept.
        /// </summary>
        public ChartRenderer(Layer owner, BinaryReader br, long offset)
        {
            _owner = owner;
            _layer = owner;
            _mapLayer = null;
            _disposed = false;
            _writeBackInternalOffset = offset;
            LoadData(br, null);
        }
        /// <summary>
        /// Binary load for a map layer: the owner is reached through the map's layout, and the
        /// legend fonts from the header are copied into legendSettings.
        /// </summary>
        public ChartRenderer(MapLayer owner, BinaryReader br, long offset, LegendSettings legendSettings)
        {
            // The casts throw InvalidCastException if the map is not an ILayoutElement or its
            // layout is not a Layout.
            _owner = (Layout)((ILayoutElement)owner.Map).Layout;
            _layer = (Layer)owner.Layer;
            _mapLayer = owner;
            _disposed = false;
            _writeBackInternalOffset = offset;
            LoadData(br, legendSettings);
        }
        public ChartRenderer(Layer owner, System.Xml.XmlElement element)
        {
            _owner = owner;
            _layer = owner;
            _mapLayer = null;
            _disposed = false;
            // The XML path has no stream position and stores 1 as the write-back offset.
            _writeBackInternalOffset = 1;
            LoadData(element);
        }
        public ChartRenderer(MapLayer owner, System.Xml.XmlElement element)
        {
            _owner = (Layout)((ILayoutElement)owner.Map).Layout;
            _layer = (Layer)owner.Layer;
            _mapLayer = owner;
            _disposed = false;
            _writeBackInternalOffset = 1;
            LoadData(element);
        }
        private bool _disposed;
        private long _writeBackInternalOffset;
        private ChartRendererData _data;
        private IndividualRenderer _objectRenderer;
        private Column[][] _columns;
        private decimal[][] _maxima;
        private decimal[][] _minima;
        private decimal[] _maxSpan;
        private decimal[] _maxPosNeg;
        private decimal[] _maxSum;
        #region Undo
        /// <summary>
        /// Undo records follow the map layer's path when there is one, else the data layer's path.
        /// </summary>
        public object[] ChangePath
        {
            get
            {
                if (_mapLayer != null)
                    return _mapLayer.ChangePath;
                else
                    return _layer.ChangePath;
            }
        }
        public bool SaveForReplay(EventHub.EventType type)
        {
            // Returns true for every event type.
            return true;
        }
        #endregion
        #region Helper methods
        /// <summary>
        /// Each "chart" child element becomes one partial chart. Attributes that are absent take
        /// the defaults shown, so a bare chart element gives Bars2D, InColumn, layout fixation,
        /// size 0 and 1 unit per cube.
        /// </summary>
        private void LoadData(System.Xml.XmlElement element)
        {
            _data = new ChartRendererData();
            _data.DrawObjects = XmlTools.ParseBooleanAttribute(element, "drawObjects", true);
            _data.DrawTransparent = XmlTools.ParseBooleanAttribute(element, "drawTransparent", true);
            List<ChartDescription> parts = new List<ChartDescription>();
            foreach (System.Xml.XmlElement item in element.SelectNodes("chart"))
            {
                // getting partial chart params
                ChartDescription partialChart = new ChartDescription();
                partialChart.Type = XmlTools.ParseEnumAttribute<ChartType>(item, "type", ChartType.Bars2D);
                partialChart.CompareType = XmlTools.ParseEnumAttribute<ChartCompareType>(item, "compareType", ChartCompareType.InColumn);
                partialChart.SizeFixation = XmlTools.ParseEnumAttribute<SizeFixationType>(item, "fixation", SizeFixationType.Layout);
                partialChart.MaximumChartSize = XmlTools.ParseFloatAttribute(item, "size", 0);
                partialChart.UnitsPerCube = XmlTools.ParseFloatAttribute(item, "unitsPerCube", 1.0f);
                partialChart.Alignment = XmlTools.ParseEnumAttribute<ContentAlignment>(item, "alignment", ContentAlignment.MiddleCenter);
                partialChart.FaceDirection = XmlTools.ParseEnumAttribute<ChartFaceDirection>(item, "orientation", ChartFaceDirection.Up);
                partialChart.LabelType = XmlTools.ParseEnumAttribute<ChartLabelType>(item, "labelType", ChartLabelType.None);
                partialChart.LabelPosition = XmlTools.ParseEnumAttribute<ChartLabelPosition>(item, "labelPosition", ChartLabelPosition.Top);
                partialChart.XAxisLabelType = XmlTools.ParseEnumAttribute<ChartLabelType>(item, "xAxisLabelType", ChartLabelType.None);
                partialChart.ScaleFontWithChart = false; // not used anymore
                partialChart.DrawBase = XmlTools.ParseBooleanAttribute(item, "drawBase", false);
                partialChart.ExplosionFactor = XmlTools.ParseFloatAttribute(item, "explosionFactor", 0.0f);
                partialChart.DrawYAxis = XmlTools.ParseBooleanAttribute(item, "drawYAxis", false);
                partialChart.LabelFont = XmlTools.ParseFontElement((System.Xml.XmlElement)item.SelectSingleNode("font"));
                // columns
                List<int> columnIDs = new List<int>();
                List<string> columnCaptions = new List<string>();
                List<BrushDescription> brushes = new List<BrushDescription>();
                List<SymbolDescription> symbols = new List<SymbolDescription>();
                // The four lists get one entry per columnRef, so index j in ColumnIDs,
                // ColumnCaptions, Brushes and Symbols always refers to the same column. A missing
                // columnId gives -1, and a missing brush or symbol element hands null to the
                // parser.
                foreach (System.Xml.XmlElement c in item.SelectNodes("columnRef"))
                {
                    columnIDs.Add(XmlTools.ParseIntAttribute(c, "columnId", -1));
                    columnCaptions.Add(XmlTools.GetStringAttribute(c, "description", ""));
                    brushes.Add(XmlTools.ParseBrushElement((System.Xml.XmlElement)c.SelectSingleNode("brush")));
                    symbols.Add(XmlTools.ParseSymbolElement((System.Xml.XmlElement)c.SelectSingleNode("symbol")));
                }
                partialChart.ColumnIDs = columnIDs.ToArray();
                partialChart.ColumnCaptions = columnCaptions.ToArray();
                partialChart.Brushes = brushes.ToArray();
                partialChart.Symbols = symbols.ToArray();
                parts.Add(partialChart);
            }

            _data.PartialCharts = parts.ToArray();

            System.Xml.XmlElement lg = (System.Xml.XmlElement)element.SelectSingleNode("legend");
            // Without a legend element, the legend flag, title and subtitle keep the
            // ChartRendererData defaults, and AdjustAutoTexts is not called here.
            if (lg != null)
            {
                _data.AdjustLegendAutomatically = XmlTools.ParseBooleanAttribute(lg, "autoText", true);
                _data.LegendTitle = XmlTools.GetStringAttribute(lg, "title", "");
                _data.LegendSubtitle = XmlTools.GetStringAttribute(lg, "subtitle", "");
                // Runs after PartialCharts is set, so automatic texts can use the finished chart
                // list.
                if (_data.AdjustLegendAutomatically) 
                    AdjustAutoTexts(_data);
            }
            return;
        }

        /// <summary>
        /// With a stream, reads the header, the title bytes, the subtitle bytes, then each partial
        /// chart with its columns, brushes and symbols. Without one, the data keeps its defaults
        /// and only takes the map layer's fixation settings.
        /// </summary>
        private void LoadData(BinaryReader br, LegendSettings legendSettings)
        {
            _data = new ChartRendererData();
            if (br != null)
            {
                RGX_ChartRenderer hd = RGX_ChartRenderer.ReadFrom(br);
                _data.PartialCharts = new ChartDescription[hd.PartialChartCount];
                _data.AdjustLegendAutomatically = (hd.AdjustLegendAutomatically != 0);
                _data.DrawObjects = (hd.DrawObjectOutlines != 0);
                // The binary header has no transparency field, so this is always true on this
                // path.
                _data.DrawTransparent = true;
                if (legendSettings != null)
                {
                    legendSettings.Heading1Font = hd.LegendTitleFont.ToFontDescription();
                    legendSettings.Heading2Font = hd.LegendSubtitleFont.ToFontDescription();
                    // One converted item font is assigned to both the third heading and the normal
                    // font.
                    legendSettings.Heading3Font = legendSettings.NormalFont = hd.LegendItemFont.ToFontDescription();
                }
                // legend title
                System.Text.UTF8Encoding utf8 = new System.Text.UTF8Encoding();
                // Checked before ReadBytes, which returns fewer bytes at end of stream and throws
                // on a negative count. A corrupt length thus fails with EndOfStreamException.
                EnsureAvailable(br, hd.LegendTitleLength);
                _data.LegendTitle = utf8.GetString(br.ReadBytes(hd.LegendTitleLength));
                EnsureAvailable(br, hd.LegendSubtitleLength);
                _data.LegendSubtitle = utf8.GetString(br.ReadBytes(hd.LegendSubtitleLength));
                // partial charts
                for (int i = 0; i < hd.PartialChartCount; i++)
                {
                    RGX_ChartDescription pch = RGX_ChartDescription.ReadFrom(br);
                    _data.PartialCharts[i].Type = (ChartType)pch.ChartType;
                    // columns
                    EnsureAvailable(br, pch.ColumnCount);
                    _data.PartialCharts[i].ColumnIDs = new int[pch.ColumnCount];
                    _data.PartialCharts[i].ColumnCaptions = new string[pch.ColumnCount];
                    for (int j = 0; j < pch.ColumnCount; j++)
                    {
                        _data.PartialCharts[i].ColumnIDs[j] = br.ReadInt32();
                        int columnCaptionLength = br.ReadInt32();
                        EnsureAvailable(br, columnCaptionLength);
                        _data.PartialCharts[i].ColumnCaptions[j] = utf8.GetString(br.ReadBytes(columnCaptionLength));
                    }
                    // brushes
                    EnsureAvailable(br, pch.BrushCount);
                    _data.PartialCharts[i].Brushes = new BrushDescription[pch.BrushCount];
                    for (int j = 0; j < pch.BrushCount; j++)
                    {
                        RGX_BrushDescription brd = RGX_BrushDescription.ReadFrom(br);
                        _data.PartialCharts[i].Brushes[j] = brd.ToBrushDescription();
                    }
                    // symbols
                    EnsureAvailable(br, pch.SymbolCount);
                    _data.PartialCharts[i].Symbols = new SymbolDescription[pch.SymbolCount];
                    for (int j = 0; j < pch.SymbolCount; j++)
                    {
                        RGX_SymbolDescription sym = RGX_SymbolDescription.ReadFrom(br);
                        _data.PartialCharts[i].Symbols[j] = sym.ToSymbolDescription();
                    }
                    // the rest
                    _data.PartialCharts[i].MaximumChartSize = pch.MaximumChartSize;
                    _data.PartialCharts[i].SizeFixation = (SizeFixationType)pch.SizeFixation;
                    _data.PartialCharts[i].CompareType = (ChartCompareType)pch.CompareType;
                    _data.PartialCharts[i].UnitsPerCube = pch.UnitsPerCube;
                    _data.PartialCharts[i].Alignment = Tools.FromByteCode(pch.Alignment);
                    _data.PartialCharts[i].FaceDirection = (ChartFaceDirection)pch.FaceDirection;
                    _data.PartialCharts[i].LabelType = (ChartLabelType)pch.LabelType;
                    _data.PartialCharts[i].LabelPosition = (ChartLabelPosition)pch.LabelPosition;
                    _data.PartialCharts[i].LabelFont = pch.LabelFont.ToFontDescription();
                    // The stored label font size is replaced by 6 points in layout units, whatever
                    // the file holds.
                    _data.PartialCharts[i].LabelFont.Size = (float)UnitConverter.PointToLayoutUnits(6);
                    _data.PartialCharts[i].LabelFont.Fixation = SizeFixationType.Layout;
                    _data.PartialCharts[i].DrawBase = (pch.DrawBase != 0);
                    _data.PartialCharts[i].ExplosionFactor = pch.ExplosionFactor;
                    // adjust the sizes of characters
                    if (_mapLayer != null && !_mapLayer.FontsAreLayoutFixed)
                    {
                        _data.PartialCharts[i].LabelFont.Size = (float)_mapLayer.Map.LayoutToGeo(_data.PartialCharts[i].LabelFont.Size);
                        _data.PartialCharts[i].LabelFont.Fixation = SizeFixationType.Geo;
                    }
                }
            }
            else
            {
                // Default data still follows the map layer's pen, symbol and font fixation, with
                // null as the last argument.
                if (_mapLayer != null)
                    AdjustFixation(_mapLayer.PensAreLayoutFixed, _mapLayer.SymbolsAreLayoutFixed, _mapLayer.FontsAreLayoutFixed, null);
            }
            // Runs for both stream and no-stream loads.
            if (_data.AdjustLegendAutomatically) AdjustAutoTexts(_data);
        }

        /// <summary>
        /// Negative counts are always rejected; the upper bound is checked only on seekable
        /// streams. Example: Length 100, Position 90, count 20 gives 20 &gt; 10 and throws.
        /// </summary>
        private static void EnsureAvailable(BinaryReader br, long count)
        {
            Stream s = br.BaseStream;
            if (count < 0 || (s.CanSeek && count > s.Length - s.Position))
                throw new EndOfStreamException("Chart renderer data is shorter than its stored counts.");
        }

        /// <summary>
        /// Layout: a UInt16 type code, the int from GetDataSize, the header, the title bytes, the
        /// subtitle bytes, then each partial chart record followed by its columns, brushes and
        /// symbols.
        /// </summary>
        public void SaveTo(BinaryWriter bw, bool saveBlocks, object exportHints)
        {
            bw.Write((UInt16)BuiltinLayerRendererType.ChartRenderer);
            bw.Write(GetDataSize(exportHints));
            RGX_ChartRenderer hd = new RGX_ChartRenderer();
            hd.AdjustLegendAutomatically = (byte)(_data.AdjustLegendAutomatically ? 1 : 0);
            hd.DrawObjectOutlines = (byte)(_data.DrawObjects ? 1 : 0);
            // All three legend fonts are written as defaults, not taken from any legend settings.
            hd.LegendItemFont = new RGX_FontDescription(FontDescription.CreateDefault());
            hd.LegendSubtitleFont = new RGX_FontDescription(FontDescription.CreateDefault());
            // legend subtitle
            byte[] subtitleBytes = System.Text.Encoding.UTF8.GetBytes(_data.LegendSubtitle);
            hd.LegendSubtitleLength = subtitleBytes.Length;
            hd.LegendTitleFont = new RGX_FontDescription(FontDescription.CreateDefault());
            // legend title
            byte[] titleBytes = System.Text.Encoding.UTF8.GetBytes(_data.LegendTitle);
            hd.LegendTitleLength = titleBytes.Length;
            // Stored in a single byte, so the header can record at most 255 partial charts.
            hd.PartialChartCount = (byte)_data.PartialCharts.Length;
            hd.WriteTo(bw);
            // The title comes before the subtitle, matching the read order in LoadData.
            bw.Write(titleBytes);
            bw.Write(subtitleBytes);
            // partial charts
            for (int i = 0; i < _data.PartialCharts.Length; i++)
            {
                RGX_ChartDescription pch = new RGX_ChartDescription();
                pch.ChartType = (Int16)_data.PartialCharts[i].Type;
                // Null arrays are written as zero counts, so they load back as empty arrays, not
                // null.
                pch.ColumnCount = _data.PartialCharts[i].ColumnIDs == null ? 0 : _data.PartialCharts[i].ColumnIDs.Length;
                pch.BrushCount = _data.PartialCharts[i].Brushes == null ? 0 : _data.PartialCharts[i].Brushes.Length;
                pch.SymbolCount = _data.PartialCharts[i].Symbols == null ? 0 : _data.PartialCharts[i].Symbols.Length;
                pch.MaximumChartSize = _data.PartialCharts[i].MaximumChartSize;
                pch.SizeFixation = (byte)_data.PartialCharts[i].SizeFixation;
                pch.CompareType = (byte)_data.PartialCharts[i].CompareType;
                pch.UnitsPerCube = _data.PartialCharts[i].UnitsPerCube;
                pch.Alignment = Tools.ToByteCode(_data.PartialCharts[i].Alignment);
                pch.FaceDirection = (byte)_data.PartialCharts[i].FaceDirection;
                pch.LabelType = (byte)_data.PartialCharts[i].LabelType;
                pch.LabelPosition = (byte)_data.PartialCharts[i].LabelPosition;
                pch.LabelFont = new RGX_FontDescription(_data.PartialCharts[i].LabelFont);
                // Label angle and font scaling are always written as zero.
                pch.LabelAngle = 0.0f;
                pch.ScaleFontWithChart = 0;
                pch.DrawBase = _data.PartialCharts[i].DrawBase ? (byte)1 : (byte)0;
                pch.ExplosionFactor = _data.PartialCharts[i].ExplosionFactor;
                pch.WriteTo(bw);
                // Captions are indexed by the column count, so ColumnCaptions must have at least
                // as many entries as ColumnIDs.
                for (int j = 0; j < pch.ColumnCount; j++)
                {
                    bw.Write(_data.PartialCharts[i].ColumnIDs[j]);
                    byte[] columnCaptionBuffer = System.Text.Encoding.UTF8.GetBytes(_data.PartialCharts[i].ColumnCaptions[j]);
                    bw.Write(columnCaptionBuffer.Length);
                    bw.Write(columnCaptionBuffer);
                }
                for (int j = 0; j < pch.BrushCount; j++)
                {
                    RGX_BrushDescription brd = new RGX_BrushDescription(_data.PartialCharts[i].Brushes[j]);
                    brd.WriteTo(bw);
                }
                for (int j = 0; j < pch.SymbolCount; j++)
                {
                    // Symbol records need the owner's project, which is why _owner is kept for
                    // both kinds of owner.
                    RGX_SymbolDescription sym = new RGX_SymbolDescription(_data.PartialCharts[i].Symbols[j], _owner.Project);
                    sym.WriteTo(bw);
                }
            }
        }


        /// <summary>
        /// Sums the header struct, the UTF-8 title and subtitle, and per chart its struct, columns,
        /// brushes and symbols. It leaves out the type code and the size field that SaveTo writes
        /// in front. Brushes and symbols count as their struct sizes, so this matches SaveTo only
        /// while their WriteTo emits exactly that many bytes.
        /// </summary>
        public unsafe int GetDataSize(object exportHints)
        {
            int dataSize = sizeof(RGX_ChartRenderer);
            // legend title
            dataSize += System.Text.Encoding.UTF8.GetByteCount(_data.LegendTitle);
            // legend subtitle
            dataSize += System.Text.Encoding.UTF8.GetByteCount(_data.LegendSubtitle);
            // partial charts
            for (int i = 0; i < _data.PartialCharts.Length; i++)
            {
                dataSize += sizeof(RGX_ChartDescription);
                if (_data.PartialCharts[i].ColumnIDs != null)
                {
                    // Each column adds a 4-byte ID and a 4-byte caption length. Example: captions
                    // "A" and "BC" add 2*4*2 = 16 plus 3 caption bytes, 19 in all.
                    dataSize += _data.PartialCharts[i].ColumnIDs.Length * sizeof(Int32) * 2; // IDs + string lengths
                    foreach (string str in _data.PartialCharts[i].ColumnCaptions)
                        dataSize += System.Text.Encoding.UTF8.GetByteCount(str);
                }
                if (_data.PartialCharts[i].Brushes != null)
                    dataSize += _data.PartialCharts[i].Brushes.Length * sizeof(RGX_BrushDescription);
                if (_data.PartialCharts[i].Symbols != null)
                    dataSize += _data.PartialCharts[i].Symbols.Length * sizeof(RGX_SymbolDescription);
            }
            return dataSize;
        }

        #endregion
        #region Dependencies
        /// <summary>
        /// Clears the link first, so a renderer removed from the map layer does not stay linked
        /// across calls.
        /// </summary>
        public void InitDependencies()
        {
            _objectRenderer = null;
            // Without a map layer there is no renderer to link and no event to register.
            if (_mapLayer == null) return;
            // Takes the first renderer whose type code is IndividualRenderer. The cast throws if
            // any renderer scanned before it does not implement IBackendRenderer.
            foreach (ILayerRenderer parentRenderer in _mapLayer.Renderers)
            {
                IBackendRenderer bParentRenderer = (IBackendRenderer)parentRenderer;
                if (bParentRenderer.Type == (ushort)BuiltinLayerRendererType.IndividualRenderer)
                {
                    _objectRenderer = (IndividualRenderer)bParentRenderer;
                    break;
                }
            }


            // Events are registered only when a data layer is set.
            if (_layer != null)
                RegisterEvents(); 
        }
        #endregion
    }
}
