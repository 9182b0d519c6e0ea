/*
 * Implements the shared part of renderers that draw connections as straight lines or, with a 3D
 * offset, as splines, using a second location layer and a group column on each layer. Settings
 * live in _data, which comes from a binary record or an XML element and goes back out through
 * GetDataSize, SaveTo and CreateXml in matching order. _pens is the working pen list derived from
 * _data.Pens. The objects themselves are drawn, hit-tested and labelled by the map layer's
 * individual renderer that InitDependencies finds, while subclasses supply CacheValues, Uncache
 * and the connection Draw. EventHub handlers drop the cache and request redraws, and the legend
 * properties change _data inside owner transactions with undo mementos.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using SymeLor.GeoMarketing.Backend;
using SymeLor.GeoMarketing.Compatibility;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;
using ColumnType = SymeLor.GeoMarketing.Shared.ColumnType;
using FontDescription = SymeLor.GeoMarketing.Shared.FontDescription;
using PenDescription = SymeLor.GeoMarketing.Shared.PenDescription;
using PenPartDescription = SymeLor.GeoMarketing.Shared.PenPartDescription;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;
using System.Xml.XPath;
using System.Globalization;

namespace SymeLor.GeoMarketing.Backend {
    namespace Renderers {
        /// <summary>
        /// Base class for connection renderers.
        /// </summary>
        public abstract partial class ConnectionRendererBase : IBackendRenderer, ILayerRenderer, IUndoSubject, IDisposable, IEventSource {
            /// <summary>
            /// Comparer for GetValueIndex's binary search over _data.Values. The search only finds
            /// entries reliably when Values is ordered by this comparer.
            /// </summary>
            protected NaturalStringComparer _stringComparer = new NaturalStringComparer();

            /// <summary>
            /// Undo snapshot that holds a deep clone of the renderer data. CreateMemento creates it
            /// and RestoreState puts it back.
            /// </summary>
            private class Memento : IMemento {
                public StarRubiniRendererData Data;

                #region IMemento Members

                /// <summary>
                /// Returns an estimate, not a measured size: a fixed base, the real struct size per
                /// category range, flat amounts per caption, value and pen, and a flat allowance
                /// for the legend title and subtitle. Null arrays add nothing. Example: 2 ranges, 2
                /// captions, no values and 2 pens give 344 + 2 × sizeof(CategoryRange) + 128 + 192
                /// + 256.
                /// </summary>
                public int MemorySize {
                    get {
                        unsafe {
                            int size = 344;
                            if (Data.Categories != null)
                                size += Data.Categories.Length * sizeof(CategoryRange);
                            if (Data.CategoryCaptions != null)
                                size += Data.CategoryCaptions.Length * 64; // average caption
                            if (Data.Values != null)
                                size += Data.Values.Length * 64; // average caption
                            if (Data.Pens != null)
                                size += Data.Pens.Length * 96;
                            // assume acceptable titles
                            size += 256;
                            return size;
                        }
                    }
                }

                #endregion
            }


            /// <summary>
            /// Project member that owns this renderer. It is either the Layer itself or another
            /// member, in which case the layer comes from the map layer. Its Project resolves the
            /// location layer, and its transactions guard every public property.
            /// </summary>
            [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields",
                Justification = "Protected member is performance critical and should never change anyway.")]
            protected ProjectMember _owner;

            /// <summary>
            /// Map layer this renderer belongs to. It gives access to the map, the map's other
            /// layers and this layer's renderers, and it receives the redraw requests.
            /// </summary>
            [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields",
                Justification = "Protected member is performance critical and should never change anyway.")]
            protected MapLayer _mapLayer;

            /// <summary>
            /// Layer whose objects and local group column the renderer works on. It comes from
            /// _owner when that is a Layer, and from _mapLayer.Layer otherwise.
            /// </summary>
            [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields",
                Justification = "Protected member is performance critical and should never change anyway.")]
            protected Layer _layer;

            /// <summary>
            /// Set by Dispose. Once it is true, the public legend properties and the legend edit
            /// callbacks throw ObjectDisposedException, and the finalizer skips Dispose.
            /// </summary>
            [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields",
                Justification = "Protected member is performance critical and should never change anyway.")]
            protected bool _disposed;
            /// <summary>
            /// Every persisted setting of the renderer. LoadData and RestoreState replace it as a
            /// whole, and Dispose sets it to null.
            /// </summary>
            [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields",
                Justification = "Protected member is performance critical and should never change anyway.")]
            protected StarRubiniRendererData _data;
            /// <summary>
            /// Project ID cached at construction from _owner.Project.
            /// </summary>
            [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields",
                Justification = "Protected member is performance critical and should never change anyway.")]
            protected int _projectID;
            /// <summary>
            /// Value returned by WriteBackInternalOffset. Binary loads take it from the constructor
            /// argument; XML loads, and CreateXml with saveBlocks, set it to 1.
            /// </summary>
            [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields",
                Justification = "Protected member is performance critical and should never change anyway.")]
            protected long _writeBackInternalOffset;

            /// <summary>
            /// Working pens, index-parallel to Values in value mode or to Categories in range mode.
            /// InitPens, InitShadowPens and GetLegendBlock read it. UpdateParentAttributes rebuilds
            /// it from _data.Pens with the size stagger applied, while the binary loader fills it
            /// directly.
            /// </summary>
            [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields",
                Justification = "Protected member is performance critical and should never change anyway.")]
            protected List<PenDescription> _pens;

            /// <summary>
            /// Layer resolved from _data.LocationLayerKey by InitDependencies and RestoreState. It
            /// is null when the key names no layer.
            /// </summary>
            [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields",
                Justification = "Protected member is performance critical and should never change anyway.")]
            protected Layer _locationLayer;
            /// <summary>
            /// Map layer on the same map that shows _locationLayer, or null when no map layer does.
            /// </summary>
            [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields",
                Justification = "Protected member is performance critical and should never change anyway.")]
            protected MapLayer _locationMapLayer;
            /// <summary>
            /// First individual renderer of _mapLayer, found by InitDependencies. Object drawing,
            /// selection, fit rectangles, draw offsets and label anchors are all forwarded to it.
            /// </summary>
            [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields",
                Justification = "Protected member is performance critical and should never change anyway.")]
            protected IndividualRenderer _objectRenderer;

            /// <summary>
            /// Constructor for decoding an ONLINE renderer from the .rgx format
            /// </summary>
            /// <param name="owner">the MapLayer that owns this renderer</param>
            /// <param name="br">a BinaryReader from which to read the data</param>
            /// <param name="writeBackOffset">the writeback offset in the file</param>
            public ConnectionRendererBase(ProjectMember owner, MapLayer mapLayer, BinaryReader br,
                long writeBackOffset, LegendSettings legendSettings) {
                _owner = owner;
                _mapLayer = mapLayer;
                // Layer owners are used directly. Otherwise the cast treats the map layer's layer
                // as a Layer, and any other type throws InvalidCastException.
                if (_owner is Layer)
                    _layer = (Layer)owner;
                else
                    _layer = (Layer)_mapLayer.Layer;
                _writeBackInternalOffset = writeBackOffset;
                _projectID = _owner.Project.ID;
                // Must exist before LoadData, because the binary loader clears and fills it and
                // UpdateParentAttributes rebuilds it.
                _pens = new List<PenDescription>();
                // With a null reader LoadData creates default data and leaves the pen list empty.
                // With a null layer it returns before creating any data at all.
                LoadData(br, legendSettings);
                _disposed = false;
            }

            /// <summary>
            /// Constructor for decoding an ONLINE renderer from an XAP
            /// </summary>
            /// <param name="owner">the MapLayer that owns this renderer</param>
            /// <param name="element"> the renderer XML element</param>
            public ConnectionRendererBase(ProjectMember owner, MapLayer mapLayer, XmlElement element) {
                _owner = owner;
                _mapLayer = mapLayer;
                if (_owner is Layer)
                    _layer = (Layer)owner;
                else
                    _layer = (Layer)_mapLayer.Layer;
                // XML-loaded renderers get offset 1, the same value CreateXml sets when saving
                // blocks.
                _writeBackInternalOffset = 1;
                _projectID = _owner.Project.ID;
                _pens = new List<PenDescription>();
                LoadData(element);
                _disposed = false;
            }

            #region IReplayable Members.

            public object[] ChangePath {
                // Undo and replay use the map layer's path when there is a map layer, and the
                // layer's path otherwise.
                get { return (_mapLayer != null ? _mapLayer.ChangePath : _layer.ChangePath); }
            }

            public bool SaveForReplay(EventHub.EventType type) {
                // Every event type is saved for replay.
                return true;
            }
            #endregion

            /// <summary>
            /// Loads data from XML element.
            /// </summary>
            /// <param name="element">the renderer XML element</param>
            private void LoadData(XmlElement element) {
                // Without a layer nothing is read and _data keeps its previous value.
                if (_layer == null) return;
                _data = new StarRubiniRendererData();

                // Every attribute has a default, so a bare element gives a renderer with no
                // location layer, column IDs of -1, objects drawn, meters as the unit and a height
                // of 0.
                _data.LocationLayerKey = XmlTools.GetStringAttribute(element, "locationLayer", "");
                _data.LocalGroupColumnID = XmlTools.ParseIntAttribute(element, "localColumnId", -1);
                _data.LocationGroupColumnID = XmlTools.ParseIntAttribute(element, "locationColumnId", -1);
                _data.BoundInclusionMode = XmlTools.ParseEnumAttribute<BoundInclusionMode>(element, "boundType", BoundInclusionMode.DEFAULT_03);
                _data.FormatByValue = XmlTools.ParseBooleanAttribute(element, "formatByValue", false);
                _data.DrawObjects = XmlTools.ParseBooleanAttribute(element, "drawObjects", true);
                _data.LengthUnit = XmlTools.ParseEnumAttribute<GeoLengthUnit>(element, "lengthUnit", GeoLengthUnit.Meter);
                _data.Height3D = XmlTools.ParseFloatAttribute(element, "height", 0);

                // Pens are collected in the order of the value or category elements, one per
                // element, so Pens stays index-parallel with Values or Categories.
                List<PenDescription> pens = new List<PenDescription>();

                if (_data.FormatByValue) {
                    List<object> values = new List<object>();

                    // The parser for all values is chosen once from colType. Integer values become
                    // int and Double values become double, while every other type, including a
                    // missing attribute, is read as a string.
                    ColumnType ct = XmlTools.ParseEnumAttribute<ColumnType>(element, "colType", ColumnType.Text);

                    // Parse XML to get value, caption, pen for each category
                    foreach (XmlElement valueElement in element.SelectNodes("value")) {
                        switch (ct) {
                            case ColumnType.Integer:
                                values.Add(XmlTools.ParseIntAttribute(valueElement, "value", 0));
                                break;
                            case ColumnType.Double:
                                values.Add(XmlTools.ParseDoubleAttribute(valueElement, "value", 0.0));
                                break;
                            case ColumnType.Text:
                            default:
                                values.Add(XmlTools.GetStringAttribute(valueElement, "value", ""));
                                break;
                        }


                        // A value without a pen child gets a default pen rather than being
                        // skipped, which keeps the index pairing with Values.
                        XmlElement penElement = (XmlElement)valueElement.SelectSingleNode("pen");
                        if (penElement != null) {
                            pens.Add(XmlTools.ParsePenElement(penElement));
                        } else {
                            pens.Add(PenDescription.CreateDefault());
                        }
                    }

                    _data.Values = values.ToArray();
                } else {
                    // Range mode: each category element gives one range with lower and upper
                    // bounds, both 0 when absent, plus a caption that is empty when absent.
                    List<CategoryRange> ranges = new List<CategoryRange>();
                    List<string> captions = new List<string>();

                    // Parse XML to get bounds, caption, pen for each category
                    foreach (XmlElement categoryElement in element.SelectNodes("category")) {
                        CategoryRange range = new CategoryRange();
                        // Every range takes the renderer-wide inclusion mode read above, so
                        // boundType has to be parsed before the categories.
                        range.InclusionMode = _data.BoundInclusionMode;
                        range.LowerBound = XmlTools.ParseDecimalAttribute(categoryElement, "lower", (decimal)0.0);
                        range.UpperBound = XmlTools.ParseDecimalAttribute(categoryElement, "upper", (decimal)0.0);
                        ranges.Add(range);
                        captions.Add(XmlTools.GetStringAttribute(categoryElement, "description", ""));

                        // As in value mode, a category without a pen gets a default pen, so Pens
                        // keeps one entry per range.
                        XmlElement penElement = (XmlElement)categoryElement.SelectSingleNode("pen");
                        if (penElement != null) {
                            pens.Add(XmlTools.ParsePenElement(penElement));
                        } else {
                            pens.Add(PenDescription.CreateDefault());
                        }
                    }

                    _data.Categories = ranges.ToArray();
                    _data.CategoryCaptions = captions.ToArray();
                }

                _data.Pens = pens.ToArray();

                // Builds _pens from the Pens just read, applying _data.SizeStagger. It needs Pens
                // and the array of the current mode to be set first.
                UpdateParentAttributes();

                // The legend element is optional. Without it the legend fields keep the defaults
                // of a new StarRubiniRendererData.
                XmlElement legendElement = (XmlElement)element.SelectSingleNode("legend");
                if (legendElement != null) {
                    _data.AdjustLegendAutomatically = XmlTools.ParseBooleanAttribute(legendElement, "autoText", true);
                    _data.ShowLegendObjectCounts = XmlTools.ParseBooleanAttribute(legendElement, "objectCount", false);
                    _data.LegendColumns = XmlTools.ParseIntAttribute(legendElement, "columns", 1);
                    _data.LegendTitle = XmlTools.GetStringAttribute(legendElement, "title", "");
                    _data.LegendSubtitle = XmlTools.GetStringAttribute(legendElement, "subtitle", "");
                }
            }

            /// <summary>
            /// Loads data from existing file. Not valid for exported renderers!
            /// </summary>
            /// <param name="br">a BinaryReader from which to read the data</param>
            /// <param name="legendSettings">the legend settings.</param>
            private void LoadData(BinaryReader br, LegendSettings legendSettings) {
                if (_layer == null) return;

                if (br != null) {
                    // The fixed record comes first in the stream. The title bytes, the subtitle
                    // bytes and the per-entry data follow it in exactly this order, mirroring
                    // SaveTo.
                    RGX_StarRubiniRenderer rec;
                    rec = RGX_StarRubiniRenderer.ReadFrom(br);

                    _data = new StarRubiniRendererData();

                    _data.AdjustLegendAutomatically = rec.AdjustLegendAutomatically != 0;
                    _data.BoundInclusionMode = (BoundInclusionMode)rec.BoundInclusionMode;
                    // Only a placeholder sized to the entry count. It is replaced by the pens
                    // collected below.
                    _data.Pens = new PenDescription[rec.CategoryOrValueCount];
                    _data.DrawObjects = (rec.DrawObjects != 0);
                    _data.Height3D = rec.Height3D;
                    _data.LegendColumns = rec.LegendColumns;

                    // The fonts are only copied out to the caller's legend settings and are not
                    // kept in the renderer data. Heading 3 and normal text both receive the item
                    // font.
                    if (legendSettings != null) {
                        legendSettings.Heading1Font = rec.LegendTitleFont.ToFontDescription();
                        legendSettings.Heading2Font = rec.LegendSubtitleFont.ToFontDescription();
                        legendSettings.Heading3Font = legendSettings.NormalFont =
                            rec.LegendItemFont.ToFontDescription();
                    }

                    _data.LengthUnit = (GeoLengthUnit)rec.LengthUnit;
                    _data.LocalGroupColumnID = rec.LocalGroupColumn;
                    _data.LocationGroupColumnID = rec.LocationGroupColumn;
                    // A negative stored key means no location layer and becomes an empty string.
                    // SaveTo writes -1 for an empty key, so the two map onto each other.
                    _data.LocationLayerKey = rec.LocationLayerKey < 0 ? "" : Tools.CreateResourceKey(ProjectResourceType.Layer, rec.LocationLayerKey);
                    _data.ShowLegendObjectCounts = (rec.ShowLegendObjectCounts != 0);

                    // The byte counts come from the record, and a count of zero gives an empty
                    // string.
                    _data.LegendTitle = Encoding.UTF8.GetString(br.ReadBytes(rec.TitleLength));
                    _data.LegendSubtitle = Encoding.UTF8.GetString(br.ReadBytes(rec.SubtitleLength));

                    _data.FormatByValue = (rec.FormatByValue != 0);

                    // Pens read below are appended here, so any earlier content is discarded
                    // first.
                    _pens.Clear();

                    // Value mode: Captions and Categories become empty arrays, and each entry is a
                    // value encoded by the record's column type, followed by its pen.
                    if (_data.FormatByValue) {
                        _data.CategoryCaptions = new string[0];
                        _data.Values = new object[rec.CategoryOrValueCount];
                        _data.Categories = new CategoryRange[0];

                        for (int catIdx = 0; catIdx < rec.CategoryOrValueCount; catIdx++) {
                            // A column type outside these cases reads no value bytes and leaves
                            // that slot null, but its pen is still read, so the stream stays
                            // aligned with what SaveTo writes for such a type.
                            switch ((ColumnType)rec.ColumnType) {
                                case ColumnType.Text:
                                    {
                                        int len = br.ReadInt32();
                                        _data.Values[catIdx] = System.Text.Encoding.UTF8.GetString(br.ReadBytes(len));
                                    }
                                    break;
                                case ColumnType.Integer:
                                    _data.Values[catIdx] = br.ReadInt32();
                                    break;
                                // LongInteger values are stored as 64-bit integers. Text values
                                // are stored as a 32-bit length prefix followed by UTF-8 bytes.
                                case ColumnType.SmallIntRank:
                                    _data.Values[catIdx] = br.ReadInt64();
                                    break;
                                case ColumnType.Double:
                                    _data.Values[catIdx] = br.ReadDouble();
                                    break;
                                case ColumnType.Decimal:
                                    _data.Values[catIdx] = br.ReadDecimal();
                                    break;
                                case ColumnType.DateTime:
                                    // DateTime values are stored as their tick count.
                                    _data.Values[catIdx] = new DateTime(br.ReadInt64());
                                    break;
                            }
                            _pens.Add(RGX_PenDescription.ReadFrom(br).ToPenDescription());
                        }
                    } else {
                        // Range mode: each entry is a range record, then a 32-bit caption length
                        // with that many UTF-8 bytes, then a pen. Values becomes empty.
                        _data.CategoryCaptions = new string[rec.CategoryOrValueCount];
                        _data.Values = new object[0];
                        _data.Categories = new CategoryRange[rec.CategoryOrValueCount];

                        for (int catIdx = 0; catIdx < rec.CategoryOrValueCount; catIdx++) {
                            RGX_CategoryRange crec = RGX_CategoryRange.ReadFrom(br);
                            _data.Categories[catIdx].LowerBound = crec.LowerBound;
                            _data.Categories[catIdx].UpperBound = crec.UpperBound;
                            // The inclusion mode is not stored per range. Every range takes the
                            // renderer-wide mode from the record.
                            _data.Categories[catIdx].InclusionMode = _data.BoundInclusionMode;
                            int captionLen = br.ReadInt32();
                            _data.CategoryCaptions[catIdx] = Encoding.UTF8.GetString(br.ReadBytes(captionLen));
                            _pens.Add(RGX_PenDescription.ReadFrom(br).ToPenDescription());
                        }
                    }

                    // After a binary load _data.Pens and _pens list the same pens, and no size
                    // stagger is applied on this path.
                    _data.Pens = _pens.ToArray();
                } else {
                    // A null reader gives default data with no pens.
                    _data = new StarRubiniRendererData();
                    _pens.Clear();
                }
            }

            /// <summary>
            /// Deal with a change in the "location layer" assigned to the renderer
            /// </summary>
            protected void UpdateLocationMapLayer(object sender, int changes, bool causedByMe, object[] parameters) {
                // Looks up which map layer on the map now shows _locationLayer and drops the cache
                // only when that map layer differs from the previous one. It does not re-read
                // _locationLayer from the key.
                MapLayer oldLocMapLayer = null;
                if (_locationMapLayer != null) {
                    oldLocMapLayer = _locationMapLayer;
                    _locationMapLayer = null;
                }
                // The first match wins. If nothing matches, the field stays null.
                foreach (MapLayer ml in _mapLayer.Map.MapLayers) {
                    if (ml.Layer == _locationLayer) {
                        _locationMapLayer = ml;
                        break;
                    }
                }

                if (_locationMapLayer != oldLocMapLayer) Uncache();
            }

            public void RedrawOnEvent(object[] args) {
                // The argument order matches the bounding boxes built in AddLine (min X, max Y,
                // max X, min Y), so these infinite values mark the whole map layer for redraw
                // whatever args holds.
                _mapLayer.AddRedrawRectangle(new RectF(float.NegativeInfinity, float.PositiveInfinity, float.PositiveInfinity, float.NegativeInfinity), false);
            }

            public virtual void Destroy() {
                // Destroy and Revert both only dispose the renderer.
                Dispose();
            }

            public bool SupportsRectangle {
                // Forwarded without a null check, so it needs InitDependencies to have found an
                // individual renderer.
                get { return _objectRenderer.SupportsRectangle; }
            }

            public RectF GetLayoutRectangle(int objectIndex, IMapItem skinItem) {
                return _objectRenderer.GetLayoutRectangle(objectIndex, skinItem);
            }


            #region IBackendRenderer Members

            #region abstract

            /// <summary>
            /// Forces recalculating of cached values.
            /// </summary>
            protected abstract void CacheValues();

            /// <summary>
            /// Frees the value cache.
            /// </summary>
            protected abstract void Uncache();

            /// <summary>
            /// Makes a copy of the renderer.
            /// </summary>
            /// <param name="forMapLayer"> the mapLayer the resulting copy belongs to</param>
            /// <returns>the newly created IRenderer</returns>
            public abstract IBackendRenderer CreateCopy(IMapLayer forMapLayer);

            /// <summary>
            /// Gets Property Value
            /// </summary>
            /// <param name="paramKey"> the param key for the value,</param>
            /// <param name="keys"> additional keys. Named by name, value pairs.</param>
            /// <returns>
            /// the value
            /// </returns>
            public abstract object GetParameter(string paramKey, params object[] keys);

            /// <summary>
            /// Gets the type of the renderer.
            /// </summary>
            /// <value> the type. <see cref="SymeLor.GeoMarketing.Interfaces.IMapLayer.Type"/>.</value>
            public abstract ushort Type { get; }

            /// <summary>
            /// Sets Property Value 
            /// </summary>
            /// <param name="paramKey"> the param key for the value, </param>
            /// <param name="parameters"> the parameter.</param>
            public abstract void SetParameter(string paramKey, params object[] parameters);

            /// <summary>
            /// Draws the object index in the specified drawingContext.
            /// </summary>
            /// <param name="dm">Draw manager.</param>
            /// <param name="dmBuffer">Draw manager buffer.</param>
            protected abstract void Draw(DrawManager dm, DrawManagerBuffer dmBuffer, int[] sortedIndices);

            /// <summary>
            /// Called by LegendUpdate, and by the AdjustLegendAutomatically setter when it turns
            /// automatic text on, in both cases between the pre and post LegendSettingsChanged
            /// events.
            /// </summary>
            protected abstract void UpdateLegendAutoText();        // Draw text describing data

            protected abstract void CalcCategoryCounts(int[] counts);

            /// <summary>
            /// GetLegendBlock splits each item on '#' into table columns and pairs item i with
            /// _pens[i], so this must return no more items than _pens holds.
            /// </summary>
            protected abstract string[] CreateLegendItems();        // one '#'-separated text per pen

            /// <summary>
            /// Creates an XML element containing the information needed to store this renderer.
            /// Typically this elements gets attached to the XML element created by the /IMapLayer so clients
            /// will typically not have to fiddle around with thie method.
            /// </summary>
            public abstract XmlElement CreateXml(XmlDocument xmlDoc, bool saveBlocks, object exportHints);

            #endregion


            #region non-abstract

            /// <summary>
            /// Initializes the pens member of a <see cref="DrawManager"/>.
            /// </summary>
            /// <param name="dm">The DrawManager</param>
            protected void InitPens(DrawManager dm) {
                // Pen slot i of the draw manager gets _pens[i], so the pen index used while
                // drawing is the value or category index.
                dm.InitPens(_pens.Count);
                for (int i = 0; i < _pens.Count; i++)
                    dm.SetupPen(i, _pens[i]);
            }

            /// <summary>
            /// Initializes the pens member of a <see cref="DrawManager"/> for a shadow drawing.
            /// </summary>
            /// <param name="dm">The DrawManager</param>
            protected void InitShadowPens(DrawManager dm) {
                // Uses the same slots as InitPens, but each pen keeps only its first part, in
                // black at alpha 63 of 255 over a transparent background, and parts 1 and 2 become
                // invisible. The changes are made on what Clone returns, not on the entries of
                // _pens. Every pen needs at least three parts.
                dm.InitPens(_pens.Count);
                for (int i = 0; i < _pens.Count; i++) {
                    PenDescription p = _pens[i].Clone();
                    p.Parts[1] = PenPartDescription.CreateInvisible();
                    p.Parts[2] = PenPartDescription.CreateInvisible();
                    p.Parts[0].Foreground = Color.FromArgb(63, Color.Black);
                    p.Parts[0].Background = Color.Transparent;
                    dm.SetupPen(i, p);
                }
            }

            /// <summary>
            /// Resolves the members that depend on the rest of the project. It must run after the
            /// map layer's renderers and the map's layers exist, and before drawing or event
            /// handling, because RegisterEvents is called at its end.
            /// </summary>
            public void InitDependencies() {
                // Find the relevant individual renderer (which may be null)
                _objectRenderer = null;
                // Takes the first renderer whose Type is the individual renderer type. If there is
                // none, _objectRenderer stays null.
                foreach (IBackendRenderer renderer in _mapLayer.Renderers) {
                    if ((renderer).Type == (ushort)BuiltinLayerRendererType.IndividualRenderer) {
                        _objectRenderer = (IndividualRenderer)renderer;
                        break;
                    }
                }
                // _locationLayer comes straight from GetLayer, while _locationMapLayer comes from
                // FindLocationMapLayer, which does the same lookup inside a read transaction.
                _locationLayer = (Layer)_owner.Project.GetLayer(_data.LocationLayerKey);
                _locationMapLayer = FindLocationMapLayer(_data.LocationLayerKey);
                RegisterEvents();
            }

            public void Draw(BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, int[] sortedIndices) {
                // The order sets the stacking. For non-symbol layers the objects are drawn first
                // and the connections over them; for symbol layers the connections go first so the
                // symbols cover them. Objects are drawn only when DrawObjects is set and an
                // individual renderer was found.
                if (_data.DrawObjects && (_layer.Type != LayerType.Symbol) && _objectRenderer != null)
                    _objectRenderer.Draw(geoBox, drawManager, dmBuffer, safeGeoDistance, sortedIndices);

                // Connections are lines whatever the layer's own type, so the draw manager is
                // switched before the subclass draws. CacheValues runs first so the subclass Draw
                // can rely on cached values.
                drawManager.LayerType = LayerType.Line;
                CacheValues();
                Draw(drawManager, dmBuffer, sortedIndices);

                if (_data.DrawObjects && (_layer.Type == LayerType.Symbol) && _objectRenderer != null)
                    _objectRenderer.Draw(geoBox, drawManager, dmBuffer, safeGeoDistance, sortedIndices);
            }

            protected int GetValueIndex(object value) {
                // Returns the index of the value in _data.Values, or -1. A negative binary-search
                // result falls back to a linear IndexOf with default equality, so a value can
                // still match when the comparer reports no hit. Example: in Values {"a","b","c"}
                // the search finds "b" at 1, while "z" is absent from both lookups and gives -1.
                int idx = Array.BinarySearch(_data.Values, value, _stringComparer);
                if (idx < 0)
                    idx = Array.IndexOf(_data.Values, value);
                return idx;
            }

            /// <summary>
            /// Adds one connection from origin to target, both in geo coordinates, to the draw
            /// buffer after projecting and transforming both ends into layout space. With no 3D
            /// offset the connection is a straight two-point part; otherwise it is a spline bent
            /// through an offset control point. In both cases the part is added only when its
            /// bounding box intersects mapRect.
            /// </summary>
            protected unsafe void AddLine(DrawManager dm, DrawManagerBuffer dmBuffer, Point origin, Point target, Transformation transf,
                IProjection proj, Point refPoint, PointF offset3D, RectF mapRect) {
                // Only exact zero on both axes gives the straight line. Any nonzero component
                // takes the spline path.
                if (offset3D.X == 0 && offset3D.Y == 0) {
                    // We need this for the optimalization
                    PointF oLay = transf.ApplyForward(proj.Project(origin));
                    PointF tLay = transf.ApplyForward(proj.Project(target));
                    // RectF here takes min X, max Y, max X, min Y of the two end points.
                    RectF bb = new RectF(Math.Min(oLay.X, tLay.X),
                        Math.Max(oLay.Y, tLay.Y),
                        Math.Max(oLay.X, tLay.X),
                        Math.Min(oLay.Y, tLay.Y));
                    if (bb.IntersectsL(mapRect)) {
                        // Each end point is passed by address, one at a time. EndPart closes the
                        // two-point part, so the next connection starts a new one.
                        dm.AddLayoutPoints(&oLay, 1, dmBuffer);
                        dm.AddLayoutPoints(&tLay, 1, dmBuffer);
                        dm.EndPart(dmBuffer);
                    }
                } else {
                    // 3D effect
                    PointF tLay = transf.ApplyForward(proj.Project(target));
                    PointF oLay = transf.ApplyForward(proj.Project(origin));

                    // Center point of connection
                    PointF center = new PointF((tLay.X + oLay.X) / 2, (tLay.Y + oLay.Y) / 2);

                    // Bounding box of connection
                    RectF bb = new RectF(Math.Min(oLay.X, tLay.X),
                                         Math.Max(oLay.Y, tLay.Y),
                                         Math.Max(oLay.X, tLay.X),
                                         Math.Min(oLay.Y, tLay.Y));



                    // Follow optimalization
                    float connLen = (float)Map.GeoToLayout(dm.Transformation,
                                             proj.Project(
                                             GeometryTools.GeoDistance(origin, target), refPoint));
                    // The control point moves away from the midpoint by offset3D times the
                    // connection length in layout units, so longer connections bend further.
                    // Example: with ends at (0,0) and (100,0), a length of 100 and an offset of
                    // (0, 0.2), the control point is (50, 20).
                    center.X += offset3D.X * connLen;
                    center.Y += offset3D.Y * connLen;

                    bb = bb.AddL(center); // As 3D offset grows constantly with the scale


                    // The test uses the box grown by the control point, so a curve whose bulge
                    // alone reaches the view is still drawn.
                    if (bb.IntersectsL(mapRect)) {
                        // Draw
                        // Origin, offset point, target, drawmanager
                        dm.AddLayoutSpline(Point.Round(oLay), Point.Round(center), Point.Round(tLay), dmBuffer);
                        dm.EndPart(dmBuffer);
                    }
                }
            }

            public void DrawSelection(BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer,
                int safeGeoDistance, bool toggle) {
                // Uses the layer's current user view, cast to UserLayerView.
                DrawSelection((UserLayerView)_layer.CurrentUserView, geoBox, drawManager, dmBuffer, safeGeoDistance, toggle);
            }

            public void DrawSelection(UserLayerView ulv, BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer,
                int safeGeoDistance, bool toggle) {
                // Unlike Draw, this forwards without checking _objectRenderer or DrawObjects.
                _objectRenderer.DrawSelection(ulv, geoBox, drawManager, dmBuffer, safeGeoDistance, toggle);
            }

            public void DrawIndices(BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer,
                int safeGeoDistance, List<int> mapping, bool visible) {
                // When visible objects are to be drawn but DrawObjects is off, there is nothing to
                // draw. Passes for hidden objects (visible false) still go to the individual
                // renderer if there is one.
                if (visible && !_data.DrawObjects)
                    return;
                if (_objectRenderer != null)
                    _objectRenderer.DrawIndices(geoBox, drawManager, dmBuffer, safeGeoDistance, mapping, visible);
            }

            public void ForEachObjectInsideRegion(BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer,
               int safeGeoDistance, GraphicObjectAction action, bool testInvisibleObjects) {
                // Objects that are not drawn are skipped in region tests unless the caller also
                // asks for invisible objects to be tested.
                if (!testInvisibleObjects && !_data.DrawObjects)
                    return;

                if (_objectRenderer != null) {
                    _objectRenderer.ForEachObjectInsideRegion(geoBox, drawManager, dmBuffer,
                        safeGeoDistance, action, testInvisibleObjects);
                }
            }

            #region IBackendRenderer Members

            public RectF GetFitRectangle(bool onlySelected, IMapItem skinItem, UserLayerView ulv, int[] keyList) {
                // The fit rectangle comes from the objects alone, so the connection lines do not
                // widen it.
                return _objectRenderer.GetFitRectangle(onlySelected, skinItem, ulv, keyList);
            }

            public RECTANGLE GetMaxDrawOffset(IMapItem skinItem, Transformation transf, IProjection proj, Point refPoint) {
                // The maximum draw offset is likewise the individual renderer's, without allowing
                // for 3D spline bulges.
                return _objectRenderer.GetMaxDrawOffset(skinItem, transf, proj, refPoint);
            }
            #endregion
            #endregion

            #endregion


            #region IProjectMember Members

            public IProjectMember Owner { get { return _owner; } }

            #endregion

            #region ILayerRenderer Members

            public IMapLayer MapLayer { get { return _mapLayer; } }

            public ILayer ReferencedLayer {
                get {
                    // Resolves the location layer from the key under a read lock on every call,
                    // rather than returning the cached _locationLayer.
                    if (_disposed) throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

                    // The finally block pairs StartAndGetTransaction with CommitTransaction on
                    // every path, including after the catch has rolled back and rethrown. The
                    // guarded members below follow the same pattern.
                    Transaction ta = _owner.StartAndGetTransaction(null);
                    try {
                        _owner.ReadLock(ta);
                        return _owner.Project.GetLayer(_data.LocationLayerKey);
                    } catch {
                        _owner.RollbackTransaction();
                        throw;
                    } finally {
                        _owner.CommitTransaction();
                    }
                }
            }
            #endregion

            #region IRenderer Members
            public unsafe int GetDataSize(object exportHints) {
                // Counts the bytes SaveTo writes after the type and the size itself: the fixed
                // record, the title and subtitle bytes, then the data for each entry. In value
                // mode the count depends on the local column's type and is zero when that column
                // is missing, matching SaveTo writing no values then.
                int size =
                        sizeof(RGX_StarRubiniRenderer) +
                        System.Text.Encoding.UTF8.GetByteCount(_data.LegendTitle) +
                        System.Text.Encoding.UTF8.GetByteCount(_data.LegendSubtitle);

                if (_data.FormatByValue) {
                    int valMemSize;
                    IColumn col = _layer.GetColumnByID(_data.LocalGroupColumnID);
                    if (col != null) {
                        switch (col.Type) {
                            case ColumnType.Text:
                            case ColumnType.Integer:
                                // Text counts 4 for its length prefix and adds the UTF-8 bytes
                                // further down. Integer counts its own 4 bytes.
                                valMemSize = 4;
                                break;
                            // SmallIntRank values are written as 64-bit integers, DateTime values
                            // as 64-bit ticks, and Double values as 8 bytes.
                            case ColumnType.SmallIntRank:
                            case ColumnType.Double:
                            case ColumnType.DateTime:
                                valMemSize = 8;
                                break;
                            case ColumnType.Decimal: // Decimal is a 16-byte struct anyway
                                valMemSize = 16;
                                break;
                            default:
                                valMemSize = 4;
                                break;
                        }
                        // Each value also carries one pen record. Example: three Text values "a",
                        // "bc" and "" give 3 × (4 + sizeof(RGX_PenDescription)) plus 1 + 2 + 0
                        // bytes.
                        size += _data.Values.Length * (valMemSize + sizeof(RGX_PenDescription));
                        if (col.Type == ColumnType.Text) {
                            for (int i = 0; i < _data.Values.Length; i++) {
                                // Every value of a Text column is treated as a string, and a value
                                // of another type throws InvalidCastException.
                                size += Encoding.UTF8.GetByteCount((string)_data.Values[i]);
                            }
                        }
                    }
                } else {
                    // Each category entry is a range record plus a pen record, with its 4-byte
                    // caption length and caption bytes added in the loop.
                    size += _data.Categories.Length * (sizeof(RGX_CategoryRange) + sizeof(RGX_PenDescription));
                    for (int i = 0; i < _data.Categories.Length; i++) {
                        size += 4; // captionlength
                        size += Encoding.UTF8.GetByteCount(_data.CategoryCaptions[i]);
                    }
                }
                return size;
            }

            /// <summary>
            /// Writes the renderer type, the data size, the fixed record, the title and subtitle,
            /// then one entry per value or category. LoadData(BinaryReader) reads everything after
            /// the type and size in the same order, so the two methods must change together.
            /// </summary>
            public unsafe void SaveTo(BinaryWriter bw, bool saveBlocks, object exportHints) {
                // Type is a ushort, and GetDataSize returns an int, so six bytes come before the
                // record.
                bw.Write(Type);
                bw.Write(GetDataSize(exportHints));

                RGX_StarRubiniRenderer rec;
                rec = new RGX_StarRubiniRenderer();
                rec.AdjustLegendAutomatically = (byte)(_data.AdjustLegendAutomatically ? 1 : 0);
                rec.BoundInclusionMode = (byte)_data.BoundInclusionMode;
                // The count follows the current mode: the number of values or the number of
                // ranges.
                rec.CategoryOrValueCount = _data.FormatByValue ? _data.Values.Length : _data.Categories.Length;
                // A missing local column writes zero values, as values are encoded by its type,
                // and GetDataSize counts none then. Categories need no column and are written.
                IColumn col = _layer.GetColumnByID(_data.LocalGroupColumnID);
                if (col == null) {
                    if (_data.FormatByValue) rec.CategoryOrValueCount = 0;
                    rec.ColumnType = (byte)ColumnType.Text; // this only matters for values
                } else {
                    // The stored column type is the live column's, so LoadData decodes the values
                    // by the type the column has at save time.
                    rec.ColumnType = (byte)col.Type;
                }
                rec.DrawObjects = (byte)(_data.DrawObjects ? 1 : 0);
                rec.FormatByValue = (byte)(_data.FormatByValue ? 1 : 0);
                rec.Height3D = _data.Height3D;
                // Cast to a byte, which keeps only the low 8 bits, so a value of 256 is stored as
                // 0.
                rec.LegendColumns = (byte)_data.LegendColumns;
                // The legend fonts are always written as default font descriptions. The shadow
                // colour is black at alpha 63, the same colour InitShadowPens uses.
                rec.LegendItemFont = new RGX_FontDescription(FontDescription.CreateDefault());
                rec.LegendSubtitleFont = new RGX_FontDescription(FontDescription.CreateDefault());
                rec.LegendTitleFont = new RGX_FontDescription(FontDescription.CreateDefault());
                rec.LengthUnit = (byte)_data.LengthUnit;
                rec.LocalGroupColumn = _data.LocalGroupColumnID;
                rec.LocationGroupColumn = _data.LocationGroupColumnID;
                // An empty key is stored as -1, which LoadData turns back into an empty key.
                rec.LocationLayerKey = _data.LocationLayerKey.Equals("") ? -1 : Tools.GetIntKey(_data.LocationLayerKey);
                rec.ShadowColor = Color.FromArgb(63, Color.Black).ToArgb();
                rec.ShowLegendObjectCounts = (byte)(_data.ShowLegendObjectCounts ? 1 : 0);


                // The byte lengths go into the record before it is written, because the title and
                // subtitle bytes follow it directly.
                byte[] titleBytes = Encoding.UTF8.GetBytes(_data.LegendTitle);
                byte[] subtitleBytes = Encoding.UTF8.GetBytes(_data.LegendSubtitle);
                rec.SubtitleLength = subtitleBytes.Length;
                rec.TitleLength = titleBytes.Length;

                rec.WriteTo(bw);
                bw.Write(titleBytes);
                bw.Write(subtitleBytes);

                if (_data.FormatByValue) {
                    for (int i = 0; i < rec.CategoryOrValueCount; i++) {
                        // Each unboxing cast must match the value's runtime type: Integer needs an
                        // int, SmallIntRank a long, Double a double and so on, or
                        // InvalidCastException is thrown. A type outside these cases writes no
                        // value bytes but still writes the pen.
                        switch ((ColumnType)rec.ColumnType) {
                            case ColumnType.Text:
                                byte[] valBytes = System.Text.Encoding.UTF8.GetBytes((string)_data.Values[i]);
                                bw.Write(valBytes.Length);
                                bw.Write(valBytes);
                                break;
                            case ColumnType.Integer:
                                bw.Write((int)_data.Values[i]);
                                break;
                            case ColumnType.SmallIntRank:
                                bw.Write((long)_data.Values[i]);
                                break;
                            case ColumnType.Double:
                                bw.Write((double)_data.Values[i]);
                                break;
                            case ColumnType.Decimal:
                                bw.Write((decimal)_data.Values[i]);
                                break;
                            case ColumnType.DateTime:
                                bw.Write(((DateTime)_data.Values[i]).Ticks);
                                break;
                        }
                        // The pens written are those in _data.Pens, not the working list _pens.
                        new RGX_PenDescription(_data.Pens[i]).WriteTo(bw);
                    }
                } else {
                    for (int i = 0; i < rec.CategoryOrValueCount; i++) {
                        // A range is written as its two bounds only, because the inclusion mode is
                        // stored once in the record.
                        RGX_CategoryRange crec = new RGX_CategoryRange();
                        crec.LowerBound = _data.Categories[i].LowerBound;
                        crec.UpperBound = _data.Categories[i].UpperBound;
                        crec.WriteTo(bw);
                        byte[] descBytes = Encoding.UTF8.GetBytes(_data.CategoryCaptions[i]);
                        bw.Write(descBytes.Length);
                        bw.Write(descBytes);
                        new RGX_PenDescription(_data.Pens[i]).WriteTo(bw);
                    }
                }
            }
            #endregion


            #region IUndoSubject Members

            public IMemento CreateMemento() {
                Memento mem = new Memento();
                // The deep clone keeps later edits to _data out of the snapshot.
                mem.Data = _data.DeepClone();
                return mem;
            }

            /// <summary>
            /// No referenced resources are counted, so the method leaves changes untouched.
            /// </summary>
            public void GetUndoReferenceCountChanges(IMemento memento, Dictionary<string, int> changes) { }

            // The renderer keeps no blocks of raw undo data.
            public virtual long GetBaseOffset(int blockCode) {
                throw new NotSupportedException();
            }

            public void RestoreState(IMemento memento) {
                // Takes the memento's data as the new _data. The location layer and map layer are
                // resolved again only when the location key changed, and the cache is dropped when
                // the key or either group column ID changed.
                StarRubiniRendererData oldData = _data;
                _data = ((Memento)memento).Data;
                if (!_data.LocationLayerKey.Equals(oldData.LocationLayerKey)) {
                    _locationLayer = (Layer)_owner.Project.GetLayer(_data.LocationLayerKey);
                    if (_locationMapLayer != null) _locationMapLayer = null;
                    foreach (MapLayer ml in _mapLayer.Map.MapLayers) {
                        if (ml.Layer == _locationLayer) {
                            _locationMapLayer = ml;
                            break;
                        }
                    }
                }


                if ((!_data.LocationLayerKey.Equals(oldData.LocationLayerKey)) ||
                    (_data.LocalGroupColumnID != oldData.LocalGroupColumnID) ||
                    (_data.LocationGroupColumnID != oldData.LocationGroupColumnID)) Uncache();
                // _pens is first copied from the restored Pens, then UpdateParentAttributes clears
                // it and rebuilds it with the size stagger applied.
                _pens = new List<PenDescription>(_data.Pens);

                UpdateParentAttributes();
            }
            #endregion


            #region IEventSource Members

            /// <summary>
            /// Subscribes the handlers in three groups. Changes to the local layer, the map layer
            /// and the local column go to HandleLocalEvents, and changes to the location layer, its
            /// map layer and its group column go to HandleLocationEvents. Renderer data and
            /// column-list changes go to HandleDataChanged, which moves the column-dependent
            /// subscriptions. Columns are looked up by their current IDs, so a missing column gives
            /// a null source.
            /// </summary>
            protected void RegisterEvents() {
                // Register events for local layer
                EventHub.Register(HandleLocalEvents, _layer, EventHub.EventType.GeometryChanged);
                EventHub.Register(HandleLocalEvents, _layer, EventHub.EventType.CentroidChanged);
                EventHub.Register(HandleLocalEvents, _layer, EventHub.EventType.ObjectsChanged);
                // Register events for local map layer
                EventHub.Register(HandleLocalEvents, _mapLayer, EventHub.EventType.ObjectVisibilityChanged);
                EventHub.Register(HandleLocalEvents, _layer.GetColumnByID(_data.LocalGroupColumnID) as Column, EventHub.EventType.DataChanged);
                // Register events for location layer (if it exists)

                MapLayer locationMapLayer = FindLocationMapLayer(_data.LocationLayerKey);
                if (locationMapLayer != null) {
                    EventHub.Register(HandleLocationEvents, locationMapLayer.Layer as Layer, EventHub.EventType.GeometryChanged);
                    EventHub.Register(HandleLocationEvents, locationMapLayer.Layer as Layer, EventHub.EventType.CentroidChanged);
                    EventHub.Register(HandleLocationEvents, locationMapLayer.Layer as Layer, EventHub.EventType.ObjectsChanged);
                    EventHub.Register(HandleLocationEvents, locationMapLayer, EventHub.EventType.ObjectVisibilityChanged);
                    EventHub.Register(HandleLocationEvents, locationMapLayer.Layer.GetColumnByID(_data.LocationGroupColumnID) as Column, EventHub.EventType.DataChanged);
                }
                // Changes to this renderer's own data arrive through HandleDataChanged, which
                // moves the column subscriptions to the new IDs and location key.
                EventHub.Register(HandleDataChanged, this, EventHub.EventType.RendererDataChanged);
                // The somewhat ugly ColumnsChanged events are needed because inserting or deleting
                // columns changes columnIDs without any corresponding data changes
                EventHub.Register(HandleDataChanged, _layer, EventHub.EventType.ColumnsChanged);
                EventHub.Register(HandleDataChanged, _locationLayer, EventHub.EventType.ColumnsChanged);
                // The pen, brush and symbol subscriptions are bound to the current individual
                // renderer. HandleRenderersChanged moves them when the renderers of the map layer
                // change.
                EventHub.Register(HandleLocalEvents, _mapLayer.GetIndividualRenderer(), EventHub.EventType.PenChanged);
                EventHub.Register(HandleLocalEvents, _mapLayer.GetIndividualRenderer(), EventHub.EventType.BrushChanged);
                EventHub.Register(HandleLocalEvents, _mapLayer.GetIndividualRenderer(), EventHub.EventType.SymbolChanged);
                EventHub.Register(HandleRenderersChanged, _mapLayer, EventHub.EventType.RenderersChanged);
                // HandleMapLayersChanged moves the location-side subscriptions when map layers are
                // added or removed.
                EventHub.Register(HandleMapLayersChanged, _mapLayer.Map as Map, EventHub.EventType.MapLayersChanged);

                // Register for legend update
                EventHub.Register(HandlePotentialLegendUpdate, _layer, EventHub.EventType.NameChanged);
                // The legend is refreshed when the layer or the local group column is renamed.
                EventHub.Register(HandlePotentialLegendUpdate, _layer.GetColumnByID(_data.LocalGroupColumnID) as Column, EventHub.EventType.NameChanged);
            }

            void DeregisterEvents() {
                // One call drops every registration whose listener is this renderer, including
                // those the handlers added later.
                EventHub.DeregisterAllForListener(this);
            }

            MapLayer FindLocationMapLayer(string layerKey) {
                // Returns the map layer on this renderer's map that shows the layer named by the
                // key, or null when the key names no layer or no map layer shows it. Both the
                // owner and the location layer are read-locked within the same transaction.
                Transaction ta = _owner.StartAndGetTransaction(null);
                try {
                    _owner.ReadLock(ta);

                    Layer locationLayer = _owner.Project.GetLayer(layerKey) as Layer;
                    if (locationLayer == null) return null;

                    locationLayer.ReadLock(ta);
                    foreach (MapLayer ml in _mapLayer.Map.MapLayers) {
                        if (ml.Layer == locationLayer)
                            return ml;
                    }
                    return null;
                } catch {
                    _owner.RollbackTransaction();
                    throw;
                } finally {
                    _owner.CommitTransaction();
                }
            }

            #region Event Handlers

            void HandleRenderersChanged(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args) {
                // In the pre-event the pen, brush and symbol subscriptions come off the current
                // individual renderer. In the post-event they go onto whichever renderer
                // GetIndividualRenderer returns then, so they follow a replaced renderer.
                if (!postEvent) {
                    EventHub.Deregister(HandleLocalEvents, _mapLayer.GetIndividualRenderer(), EventHub.EventType.PenChanged);
                    EventHub.Deregister(HandleLocalEvents, _mapLayer.GetIndividualRenderer(), EventHub.EventType.BrushChanged);
                    EventHub.Deregister(HandleLocalEvents, _mapLayer.GetIndividualRenderer(), EventHub.EventType.SymbolChanged);
                } else {
                    EventHub.Register(HandleLocalEvents, _mapLayer.GetIndividualRenderer(), EventHub.EventType.PenChanged);
                    EventHub.Register(HandleLocalEvents, _mapLayer.GetIndividualRenderer(), EventHub.EventType.BrushChanged);
                    EventHub.Register(HandleLocalEvents, _mapLayer.GetIndividualRenderer(), EventHub.EventType.SymbolChanged);
                }
                // Both phases are then handled like any other local event.
                HandleLocalEvents(ta, sender, type, postEvent, args);
            }

            void HandleMapLayersChanged(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args) {
                // In the pre-event the location subscriptions come off the location map layer as
                // it is now. In the post-event they are added for the map layer found after the
                // change, so they follow a location layer that was added to or removed from the
                // map.
                if (!postEvent) {
                    MapLayer locationMapLayer = FindLocationMapLayer(_data.LocationLayerKey);
                    if (locationMapLayer != null) {
                        EventHub.Deregister(HandleLocationEvents, locationMapLayer.Layer as Layer, EventHub.EventType.GeometryChanged);
                        EventHub.Deregister(HandleLocationEvents, locationMapLayer.Layer as Layer, EventHub.EventType.CentroidChanged);
                        EventHub.Deregister(HandleLocationEvents, locationMapLayer.Layer as Layer, EventHub.EventType.ObjectsChanged);
                        EventHub.Deregister(HandleLocationEvents, locationMapLayer, EventHub.EventType.ObjectVisibilityChanged);
                        EventHub.Deregister(HandleLocationEvents, locationMapLayer.Layer.GetColumnByID(_data.LocationGroupColumnID) as Column, EventHub.EventType.DataChanged);
                    }
                } else {
                    MapLayer locationMapLayer = FindLocationMapLayer(_data.LocationLayerKey);
                    if (locationMapLayer != null) {
                        EventHub.Register(HandleLocationEvents, locationMapLayer.Layer as Layer, EventHub.EventType.GeometryChanged);
                        EventHub.Register(HandleLocationEvents, locationMapLayer.Layer as Layer, EventHub.EventType.CentroidChanged);
                        EventHub.Register(HandleLocationEvents, locationMapLayer.Layer as Layer, EventHub.EventType.ObjectsChanged);
                        EventHub.Register(HandleLocationEvents, locationMapLayer, EventHub.EventType.ObjectVisibilityChanged);
                        EventHub.Register(HandleLocationEvents, locationMapLayer.Layer.GetColumnByID(_data.LocationGroupColumnID) as Column, EventHub.EventType.DataChanged);
                    }
                }
                // The change arguments are dropped, and the location handler redraws the whole map
                // layer.
                HandleLocationEvents(ta, sender, type, postEvent, null);
            }

            void HandleDataChanged(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args) {
                // For ColumnsChanged, processing goes on only when the changed-column list holds
                // the relevant group column ID. Example: args {3, 5} from the local layer proceed
                // when LocalGroupColumnID is 5 and return when it is 7. Other senders and other
                // event types are not filtered.
                if (type == EventHub.EventType.ColumnsChanged) {
                    if (sender == _layer) {
                        if (args == null || Array.IndexOf(args, _data.LocalGroupColumnID) < 0) return;
                    } else if (sender == _locationLayer) {
                        if (args == null || Array.IndexOf(args, _data.LocationGroupColumnID) < 0) return;
                    }
                }

                // The pre-event drops the subscriptions bound to the current column IDs and
                // location key, and the post-event adds them for the values as they are after the
                // change. In this way each subscription is removed from its old target and added
                // to its new one.
                if (!postEvent) {
                    EventHub.Deregister(HandleLocalEvents, _layer.GetColumnByID(_data.LocalGroupColumnID) as Column, EventHub.EventType.DataChanged);
                    EventHub.Deregister(HandleDataChanged, _locationLayer, EventHub.EventType.ColumnsChanged);
                    EventHub.Deregister(HandlePotentialLegendUpdate, _layer.GetColumnByID(_data.LocalGroupColumnID) as Column, EventHub.EventType.NameChanged);
                    MapLayer locationMapLayer = FindLocationMapLayer(_data.LocationLayerKey);
                    if (locationMapLayer != null) {
                        EventHub.Deregister(HandleLocationEvents, locationMapLayer.Layer as Layer, EventHub.EventType.GeometryChanged);
                        EventHub.Deregister(HandleLocationEvents, locationMapLayer.Layer as Layer, EventHub.EventType.CentroidChanged);
                        EventHub.Deregister(HandleLocationEvents, locationMapLayer.Layer as Layer, EventHub.EventType.ObjectsChanged);
                        EventHub.Deregister(HandleLocationEvents, locationMapLayer, EventHub.EventType.ObjectVisibilityChanged);
                        EventHub.Deregister(HandleLocationEvents, locationMapLayer.Layer.GetColumnByID(_data.LocationGroupColumnID) as Column, EventHub.EventType.DataChanged);
                    }
                } else {
                    EventHub.Register(HandleLocalEvents, _layer.GetColumnByID(_data.LocalGroupColumnID) as Column, EventHub.EventType.DataChanged);
                    EventHub.Register(HandlePotentialLegendUpdate, _layer.GetColumnByID(_data.LocalGroupColumnID) as Column, EventHub.EventType.NameChanged);
                    MapLayer locationMapLayer = FindLocationMapLayer(_data.LocationLayerKey);
                    if (locationMapLayer != null) {
                        EventHub.Register(HandleLocationEvents, locationMapLayer.Layer as Layer, EventHub.EventType.GeometryChanged);
                        EventHub.Register(HandleLocationEvents, locationMapLayer.Layer as Layer, EventHub.EventType.CentroidChanged);
                        EventHub.Register(HandleLocationEvents, locationMapLayer.Layer as Layer, EventHub.EventType.ObjectsChanged);
                        EventHub.Register(HandleLocationEvents, locationMapLayer, EventHub.EventType.ObjectVisibilityChanged);
                        EventHub.Register(HandleLocationEvents, locationMapLayer.Layer.GetColumnByID(_data.LocationGroupColumnID) as Column, EventHub.EventType.DataChanged);
                    }
                    EventHub.Register(HandleDataChanged, _locationLayer, EventHub.EventType.ColumnsChanged);
                }
                // Both phases are then passed on as a local event without arguments, which drops
                // the cache for RendererDataChanged and redraws.
                HandleLocalEvents(ta, sender, type, postEvent, null);
            }

            void HandleLocalEvents(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args) {
                // Ignored while the map layer is missing, deleted, hidden at the map's current
                // scale or showing another active renderer, so only the visible, active renderer
                // reacts.
                if (_mapLayer == null || _mapLayer.Deleted || !_mapLayer.CurrentlyVisible(_mapLayer.Map.Scale) || (_mapLayer.ActiveRenderer != this))
                    return;

                // Symbol redraw notifications are ignored.
                if (type == EventHub.EventType.SymbolRedrawn)
                    return;

                // Individual renderer changes matter only when this renderer draws objects with
                // that renderer's pens, brushes or symbols. The redraw is then left to the
                // individual renderer.
                if (sender is IndividualRenderer) {
                    if (!UsesIndividualPens && !UsesIndividualBrushes && !UsesIndividualSymbols) return;
                    ((IndividualRenderer)_mapLayer.GetIndividualRenderer()).RedrawOnEvent(ta, postEvent, args);
                } else {
                    // These event types can change which connections exist or where they run, so
                    // the cache is dropped. Other types, such as RenderersChanged or
                    // ColumnsChanged, only lead to a redraw.
                    if (type == EventHub.EventType.RendererDataChanged ||
                        type == EventHub.EventType.DataChanged ||
                        type == EventHub.EventType.MapLayersChanged ||
                        type == EventHub.EventType.CentroidChanged ||
                        type == EventHub.EventType.ObjectsChanged ||
                        type == EventHub.EventType.ObjectVisibilityChanged) {
                        Uncache();
                    }
                    // Marks the whole map layer for redraw.
                    RedrawOnEvent(args);
                }
            }

            void HandleLocationEvents(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args) {
                // The same guard as HandleLocalEvents: only the visible, active renderer of an
                // existing map layer reacts.
                if (_mapLayer == null || _mapLayer.Deleted || !_mapLayer.CurrentlyVisible(_mapLayer.Map.Scale) || (_mapLayer.ActiveRenderer != this))
                    return;

                // Any change to the location side's data, objects, centroids, visibility or map
                // layers drops the cache. The whole map layer is then redrawn in every case.
                if (type == EventHub.EventType.DataChanged
                    || type == EventHub.EventType.MapLayersChanged
                    || type == EventHub.EventType.CentroidChanged
                    || type == EventHub.EventType.ObjectsChanged
                    || type == EventHub.EventType.ObjectVisibilityChanged) {
                    Uncache();
                }
                RedrawOnEvent(null);
            }
            #endregion

            #endregion

            #region IBackendRenderer Members


            /// <summary>
            /// When importing a file from another project with renderer resources such as skins or
            /// external images referenced, the imported renderer will be passed such resources after
            /// the data itself has been loaded. This interface serves to permit the renderer to load
            /// the necessary resources.
            /// </summary>
            public void FinishImport(Stream source, Dictionary<int, int> keyRewriteTable) {
                // Maps the integer part of the location layer key through the import table and
                // builds a new key for the new layer number. Keys not in the table are kept.
                // Example: a table entry 12 → 40 turns the key for layer 12 into the key for layer
                // 40.
                if (keyRewriteTable.ContainsKey(Tools.GetIntKey(_data.LocationLayerKey)))
                    _data.LocationLayerKey = Tools.CreateResourceKey(ProjectResourceType.Layer, keyRewriteTable[Tools.GetIntKey(_data.LocationLayerKey)]);
            }


            /// <summary>
            /// When the renderer is saved (and thus exported), the save method will ask the renderer
            /// for a list of external resources to be saved as well. These will then be saved along the
            /// MapLayer containing the renderer. When the project is imported, the resources referenced
            /// will be indexed (in the same order) in the keyRewriteTable.
            /// When exporting is complete, a notification of the MapLayer and renderer being exported are
            /// also given, so that the renderer can store additional data it needs between the save operations.
            /// </summary>
            /// <param name="exportedKeyTable">this table contains the new ID for the keys about to be exported</param>
            /// <param name="exportHints">an optional object which allows a renderer export to leave place-holding
            /// information for future save operations. You can assume that only one instance of your renderer type
            /// will be saved at a time.</param>
            public void ExportResources(Stream destination, ObjectOrderDictionary exportedKeyTable, out object exportHints, List<IProjectMember> exportedMembers) {
                // No external resources are exported, and the hints are always null.
                exportHints = null; // we don't need any exportHints
            }

            /// <summary>
            /// Exports the blocks containing the actual renderer data, which may or may not be identical to what's
            /// written in the XML representation of the renderer.
            /// </summary>
            /// <param name="destination"> the data stream targeted</param>
            /// <param name="objectOrder"> the order in which objects will be saved</param>
            /// <param name="exportHints"> the hints saved by the exportedResourceKeys function</param>
            public void ExportBlocks(Stream destination, IList<ImportObjectDescription> objectOrder, object exportHints) {
                //nothing extra to save
            }

            /// <summary>
            /// Duplicates blocks
            /// </summary>
            /// <param name="copiedRenderer">The original renderer.</param>
            public void DuplicateBlocks(IBackendRenderer copiedRenderer, IList<ImportObjectDescription> objectOrder, object exportHints) {
                // do nothing
            }

            /// <summary>
            /// Gets the internal write back offset for this renderer. This is useful when you
            /// keep some array data in the file being saved somewhere, and wish to keep a reference
            /// inside the renderer with writeback to the precise location for the data.
            /// </summary>
            public long WriteBackInternalOffset {
                get { return _writeBackInternalOffset; }
                set { _writeBackInternalOffset = value; }
            }

            public virtual void Revert() {
                // Reverting the renderer only disposes it.
                Dispose();
            }


            #endregion

            #region Work with location


            public virtual bool AllowLabel(int unsortedObjectIndex) {
                // Labels are allowed for every object.
                return true;
            }


            /// <summary>
            /// Gets the best label point for the object of this index in layout coordinates.
            /// </summary>
            /// <param name="unsortedObjectIndex">Unsorted index of object.</param>
            /// <param name="lpt">The user specified label position.</param>
            /// <param name="alignment">Out alignment. When the label position has been auto assigned by
            /// the renderer, this value is assigned to tell the best way to display the label.</param>
            /// <param name="skinItem">The MapItem skin used for rendering.</param>
            /// <param name="proj">The mathematical projection in use.</param>
            /// <param name="tf">Transformation object.</param>
            /// <param name="centralPoint">Map layoutcoordinates of the map view's central point.</param>
            /// <returns>
            /// A point where text should be written.
            /// </returns>
            public Point GetAnchorPoint(int unsortedObjectIndex, LabelPositionType lpt, Point labelPoint, ref ContentAlignment alignment,
                IMapItem skinItem, IProjection proj, Transformation tf,
                Point centralPoint) {
                // Label anchors come from the individual renderer, forwarded without a null check.
                return _objectRenderer.GetAnchorPoint(unsortedObjectIndex, lpt, labelPoint, ref alignment, skinItem,
                    proj, tf, centralPoint);
            }
            #endregion

            #region IBackendGeoRenderer Members

            public void AdjustFixation(bool pensAreLayout, bool symbolsAreLayout, bool fontsAreLayout, Transaction ta) {
                // Converts every pen in _data.Pens to the requested fixation and leaves pens that
                // already have it unchanged. An undo memento is saved in the transaction before
                // each pen that changes.
                if (_data.Pens != null) {
                    for (int i = 0; i < _data.Pens.Length; i++) {
                        if (pensAreLayout) {
                            if (_data.Pens[i].Fixation != SizeFixationType.Layout) {
                                ta.SaveObjectMemento(this);
                                // For layout fixation the size is read as a geo size and converted
                                // to layout units.
                                _data.Pens[i].Size = (float)_mapLayer.Map.GeoToLayout(_data.Pens[i].Size);
                                _data.Pens[i].Fixation = SizeFixationType.Layout;
                            }
                        } else {
                            if (_data.Pens[i].Fixation != SizeFixationType.Geo) {
                                ta.SaveObjectMemento(this);
                                // Before the size becomes a geo size, the min and max limits are
                                // widened to include the current layout size. Example: MinSize 2,
                                // MaxSize 5 and Size 8 keep MinSize at 2 and set MaxSize to 8.
                                _data.Pens[i].MinSize = Math.Min(_data.Pens[i].MinSize,
                                    _data.Pens[i].Size);
                                _data.Pens[i].MaxSize = Math.Max(_data.Pens[i].MaxSize,
                                    _data.Pens[i].Size);
                                _data.Pens[i].Size = (float)_mapLayer.Map.LayoutToGeo(_data.Pens[i].Size);
                                _data.Pens[i].Fixation = SizeFixationType.Geo;
                            }
                        }
                    }
                }

            }
            #endregion

            #region IDisposable Members

            public virtual void Dispose() {
                // Releases references and every EventHub registration. Afterwards _data and _pens
                // are null, and the guarded properties throw ObjectDisposedException.
                _locationLayer = null;
                _locationMapLayer = null;
                DeregisterEvents();
                _data = null;
                _disposed = true;
                _pens = null;
                // The finalizer has nothing left to do once Dispose has run.
                GC.SuppressFinalize(this);
            }

            ~ConnectionRendererBase() {
                // Disposes only when Dispose has not run already.
                if (!_disposed)
                    Dispose();
            }

            #endregion

            #region ILayerRenderer Members

            void HandlePotentialLegendUpdate(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args) {
                // Only the post-phase counts, when the new name is already in place.
                if (postEvent)
                    LegendUpdate();
            }

            public bool LegendUpdate() {
                // Regenerates the automatic legend text between the pre and post
                // LegendSettingsChanged events, in the backend's current transaction. Returns
                // false and does nothing when automatic text is off.
                if (_data.AdjustLegendAutomatically) {
                    EventHub.FireEvent(Backend.CurrentTransaction, this, EventHub.EventType.LegendSettingsChanged, false);
                    UpdateLegendAutoText();
                    EventHub.FireEvent(Backend.CurrentTransaction, this, EventHub.EventType.LegendSettingsChanged, true);
                    return true;
                }
                return false;
            }


            public bool AdjustLegendAutomatically {
                get {
                    if (_disposed) throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

                    Transaction ta = _owner.StartAndGetTransaction(null);
                    try {
                        _owner.ReadLock(ta);
                        return _data.AdjustLegendAutomatically;
                    } catch {
                        _owner.RollbackTransaction();
                        throw;
                    } finally {
                        _owner.CommitTransaction();
                    }
                }
                set {
                    if (_disposed) throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

                    // An unchanged value returns early, without a memento or events. Turning it on
                    // regenerates the text at once, while turning it off keeps the current text.
                    Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendAdjustAutomatically");
                    try {
                        _owner.WriteLock(ta);

                        if (value == _data.AdjustLegendAutomatically) return;

                        ta.SaveObjectMemento(this);
                        EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
                        _data.AdjustLegendAutomatically = value;
                        if (value)
                            UpdateLegendAutoText();
                        EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
                    } catch {
                        _owner.RollbackTransaction();
                        throw;
                    } finally {
                        _owner.CommitTransaction();
                    }
                }
            }

            public bool ShowLegendObjectCount {
                get {
                    if (_disposed) throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

                    Transaction ta = _owner.StartAndGetTransaction(null);
                    try {
                        _owner.ReadLock(ta);
                        return _data.ShowLegendObjectCounts;
                    } catch {
                        _owner.RollbackTransaction();
                        throw;
                    } finally {
                        _owner.CommitTransaction();
                    }
                }
                set {
                    if (_disposed) throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

                    Transaction ta = _owner.StartAndGetTransaction("TA_SetShowLegendObjectCount");
                    try {
                        _owner.WriteLock(ta);

                        // An unchanged value returns early, without a memento or events.
                        if (value == _data.ShowLegendObjectCounts) return;

                        EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
                        ta.SaveObjectMemento(this);
                        _data.ShowLegendObjectCounts = value;
                        EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
                    } catch {
                        _owner.RollbackTransaction();
                        throw;
                    } finally {
                        _owner.CommitTransaction();
                    }
                }
            }


            public string LegendTitle {
                get {
                    if (_disposed) throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

                    Transaction ta = _owner.StartAndGetTransaction(null);
                    try {
                        _owner.ReadLock(ta);
                        return _data.LegendTitle;
                    } catch {
                        _owner.RollbackTransaction();
                        throw;
                    } finally {
                        _owner.CommitTransaction();
                    }
                }
                set {
                    if (_disposed) throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

                    Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendTitle");
                    try {
                        _owner.WriteLock(ta);

                        // Null is stored as an empty string, which GetLegendBlock treats as no
                        // title.
                        if (value == null) value = "";

                        if (value.Equals(_data.LegendTitle)) return;

                        EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
                        ta.SaveObjectMemento(this);
                        // A manual title switches automatic text off, so LegendUpdate no longer
                        // regenerates it.
                        _data.AdjustLegendAutomatically = false;
                        _data.LegendTitle = value;
                        EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
                    } catch {
                        _owner.RollbackTransaction();
                        throw;
                    } finally {
                        _owner.CommitTransaction();
                    }
                }
            }


            public string LegendSubtitle {
                get {
                    if (_disposed) throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

                    Transaction ta = _owner.StartAndGetTransaction(null);
                    try {
                        _owner.ReadLock(ta);
                        return _data.LegendSubtitle;
                    } catch {
                        _owner.RollbackTransaction();
                        throw;
                    } finally {
                        _owner.CommitTransaction();
                    }
                }
                set {
                    if (_disposed) throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

                    Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendSubtitle");
                    try {
                        _owner.WriteLock(ta);

                        // Null becomes an empty string, which GetLegendBlock treats as no
                        // subtitle.
                        if (value == null) value = "";

                        if (value.Equals(_data.LegendSubtitle)) return;

                        EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
                        ta.SaveObjectMemento(this);
                        // A manual subtitle also switches automatic text off.
                        _data.AdjustLegendAutomatically = false;
                        _data.LegendSubtitle = value;
                        EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
                    } catch {
                        _owner.RollbackTransaction();
                        throw;
                    } finally {
                        _owner.CommitTransaction();
                    }
                }
            }

            public int LegendColumns {
                get {
                    if (_disposed) throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

                    Transaction ta = _owner.StartAndGetTransaction(null);
                    try {
                        _owner.ReadLock(ta);
                        return _data.LegendColumns;
                    } catch {
                        _owner.RollbackTransaction();
                        throw;
                    } finally {
                        _owner.CommitTransaction();
                    }
                }
                set {
                    if (_disposed) throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

                    Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendColumns");
                    try {
                        _owner.WriteLock(ta);

                        // Values below 1 become 1, so 0 or -3 both store 1. The equality check
                        // runs after this clamping.
                        if (value < 1) value = 1;
                        if (value == _data.LegendColumns) return;

                        EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
                        ta.SaveObjectMemento(this);

                        _data.LegendColumns = value;
                        EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
                    } catch {
                        _owner.RollbackTransaction();
                        throw;
                    } finally {
                        _owner.CommitTransaction();
                    }
                }
            }

            /// <summary>
            /// Returns the edit callback for one legend text: field -2 is the title, -1 the
            /// subtitle, and 0 or more a category caption split on '#', with part choosing the
            /// piece. Null means the text is not editable, for a field at or past the caption count
            /// or below -2, a value-mode item, or a part outside the pieces.
            /// </summary>
            public MapLegendTextEditInfo.UpdateTextDelegate CreateLegendTextCallback(int field, int part) {
                // This check runs first, yet -2 and -1 pass it, because an array length is never
                // negative.
                if (field >= _data.CategoryCaptions.Length) return null;
                if (field < -2) return null;
                if (field == -2) {
                    // The title and subtitle callbacks store the text as given, without the
                    // properties' null-to-empty step or equality check, and switch automatic text
                    // off.
                    return delegate(string newText) {
                        if (_disposed) throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

                        Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendItem");
                        try {
                            _owner.WriteLock(ta);

                            EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
                            ta.SaveObjectMemento(this);
                            _data.AdjustLegendAutomatically = false;
                            _data.LegendTitle = newText;
                            EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
                        } catch {
                            _owner.RollbackTransaction();
                            throw;
                        } finally {
                            _owner.CommitTransaction();
                        }
                    };
                }
                if (field == -1) {
                    return delegate(string newText) {
                        if (_disposed) throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

                        Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendItem");
                        try {
                            _owner.WriteLock(ta);

                            EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
                            ta.SaveObjectMemento(this);
                            _data.AdjustLegendAutomatically = false;
                            _data.LegendSubtitle = newText;
                            EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
                        } catch {
                            _owner.RollbackTransaction();
                            throw;
                        } finally {
                            _owner.CommitTransaction();
                        }
                    };
                }

                if (_data.FormatByValue) return null;    // item text not editable with cat/val renderer fmt-by-valu mode
                // The range of part is checked against the caption as it is when the callback is
                // created.
                string[] texts = _data.CategoryCaptions[field].Split('#');
                if (part < 0 || part >= texts.Length) return null;
                return delegate(string newText) {
                    if (_disposed) throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

                    Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendItem");
                    try {
                        _owner.WriteLock(ta);

                        EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
                        ta.SaveObjectMemento(this);
                        _data.AdjustLegendAutomatically = false;
                        // The caption is split again at edit time, so edits made to other pieces
                        // in the meantime are kept. Example: caption "10#20#Low" with part 2 and
                        // new text "High" becomes "10#20#High".
                        string[] _texts = _data.CategoryCaptions[field].Split('#');
                        _texts[part] = newText;
                        _data.CategoryCaptions[field] = string.Join("#", _texts);
                        EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
                    } catch {
                        _owner.RollbackTransaction();
                        throw;
                    } finally {
                        _owner.CommitTransaction();
                    }
                    return;
                };
            }

            /// <summary>
            /// Creates a legend block describing this skin.
            /// </summary>
            /// <param name="skinItem">The skin selected for this item.</param>
            /// <param name="effectiveScale">The scale, jitter and rotate settings of the parent map.</param>
            /// <returns>
            /// A <see cref="MapLegendBlock"/> describing the legend entries for this skin.
            /// </returns>
            public MapLegendBlock GetLegendBlock(MapItem skinItem, float effectiveScale) {
                // Builds a group holding an optional title and subtitle, followed by a table with
                // one row per value or category. Column 0 of each row is a pen sample, and the
                // next columns hold the '#'-separated pieces of that row's legend item. Each text
                // gets the edit callback for its position from CreateLegendTextCallback.
                GroupLegendBlock legendBlock = new GroupLegendBlock();

                // A null or empty title gives no title line, and the same holds for the subtitle.
                if (_data.LegendTitle != null && !_data.LegendTitle.Equals(String.Empty))
                    legendBlock.AddChild(new TextLegendBlock(_data.LegendTitle,
                        LegendTextStyle.Title,
                        StringAlignment.Near, CreateLegendTextCallback(-2, 0)));
                if (_data.LegendSubtitle != null && !_data.LegendSubtitle.Equals(String.Empty))
                    legendBlock.AddChild(new TextLegendBlock(_data.LegendSubtitle,
                        LegendTextStyle.Subtitle,
                        StringAlignment.Near, CreateLegendTextCallback(-1, 0)));

                // Collect items
                List<string[]> items = new List<string[]>();
                // The table width is the longest item's piece count plus the pen column. Example:
                // items "a#b" and "c" give three columns, and the second row leaves its last cell
                // empty.
                int maxLen = 0;

                foreach (string item in CreateLegendItems()) {
                    string[] parts = item.Split('#');
                    maxLen = Math.Max(parts.Length, maxLen);
                    items.Add(parts);
                }

                // Numbers are aligned to the far side. Text values, or a missing local column, are
                // aligned near.
                StringAlignment textAlign = StringAlignment.Far;
                if (_data.FormatByValue) {
                    Column col = (Column)_layer.GetColumnByID(_data.LocalGroupColumnID);
                    if (col == null || col.Type == ColumnType.Text) {             // labels won't get aligned nicely for text categories
                        textAlign = StringAlignment.Near;
                    }
                }

                TableLegendBlock tableBlock;
                // The row count comes from the array of the current mode, while the loop below
                // fills rows up to items.Count.
                if (_data.FormatByValue)
                    tableBlock = new TableLegendBlock(_data.Values.Length, maxLen + 1, _data.LegendColumns);
                else
                    tableBlock = new TableLegendBlock(_data.Categories.Length, maxLen + 1, _data.LegendColumns);
                legendBlock.AddChild(tableBlock);

                for (int i = 0; i < items.Count; i++) {
                    // Row i shows _pens[i], so the legend items and _pens have to agree by index.
                    tableBlock.SetChild(i, 0, new PenLegendBlock(_pens[i]));
                    for (int j = 0; j < items[i].Length; j++) {
                        // The callback's field is the row index and its part the piece index. In
                        // value mode these callbacks come back null, so the items are not editable
                        // there.
                        tableBlock.SetChild(i, j + 1, new TextLegendBlock(items[i][j], LegendTextStyle.Normal, textAlign, CreateLegendTextCallback(i, j)));
                    }
                }

                return legendBlock;
            }

            public virtual void GetUsedResources(Dictionary<string, bool> usedResources) {
            }


            /// <summary>
            /// The individual renderer's pens are used when objects are drawn on any layer that is
            /// not a symbol layer, its brushes only for point layers and its symbols only for
            /// symbol layers. HandleLocalEvents ignores individual renderer events when all three
            /// are false.
            /// </summary>
            public bool UsesIndividualPens {
                get {
                    if (_data.DrawObjects && (_layer.Type != LayerType.Symbol)) {
                        return true;
                    } else
                        return false;
                }
            }
            public bool UsesIndividualBrushes {
                get {
                    if (_data.DrawObjects && (_layer.Type == LayerType.Point)) {
                        return true;
                    } else
                        return false;
                }
            }
            public bool UsesIndividualSymbols {
                get {
                    if (_data.DrawObjects && (_layer.Type == LayerType.Symbol)) {
                        return true;
                    } else
                        return false;
                }
            }
            #endregion

            public Point UnprojectLabelPoint(int unsortedIndex, Point labelPoint, IProjection projection, Transformation transformation) {
                bool dummy;
                // The object index is not used. The layout point is converted straight back to geo
                // coordinates, and the out flag is discarded.
                return Map.LayoutToGeo(projection, transformation, labelPoint, out dummy);
            }

            public void AddRedrawIndex(Column column, int objIndex, bool onlyActiveUser) {

            }

            public bool SupportsAttributeQuery {
                // Attribute queries are never supported by this renderer.
                get { return false; }
            }

            public virtual void UpdateReferences() {
                // Dropping the cache makes the next Draw recompute it through CacheValues.
                Uncache();
            }

            public virtual ushort GetMinimumVersion(bool keepLow) {
                return 0x100;
            }

            protected XmlElement CreateXml(string tagName, XmlDocument xmlDoc, bool saveBlocks, object exportHints) {
                // Writes the attributes and child elements that LoadData(XmlElement) reads, under
                // the given tag name. With saveBlocks the write-back offset becomes 1, as for an
                // XML-loaded renderer.
                if (saveBlocks)
                    _writeBackInternalOffset = 1;

                XmlElement renderer = xmlDoc.CreateElement(tagName);
                // A null key leaves the attribute out, and LoadData then uses an empty key.
                if (_data.LocationLayerKey != null) {
                    renderer.SetAttribute("locationLayer", _data.LocationLayerKey);
                }
                renderer.SetAttribute("localColumnId", XmlTools.Format(_data.LocalGroupColumnID));
                renderer.SetAttribute("locationColumnId", XmlTools.Format(_data.LocationGroupColumnID));
                renderer.SetAttribute("boundType", _data.BoundInclusionMode.ToString());
                renderer.SetAttribute("formatByValue", XmlTools.Format(_data.FormatByValue));
                renderer.SetAttribute("drawObjects", XmlTools.Format(_data.DrawObjects));
                renderer.SetAttribute("lengthUnit", _data.LengthUnit.ToString());
                renderer.SetAttribute("height", XmlTools.Format(_data.Height3D));

                if (_data.FormatByValue) {
                    // colType comes from the first value only: int gives Integer, double gives
                    // Double, and anything else or no values at all gives Text. Values of other
                    // types, such as long or DateTime, are written as invariant text and come back
                    // from LoadData as strings.
                    ColumnType ct = ColumnType.Text;
                    if (_data.Values.Length > 0) {
                        if (_data.Values[0] is int)
                            ct = ColumnType.Integer;
                        else if (_data.Values[0] is double)
                            ct = ColumnType.Double;
                    }
                    renderer.SetAttribute("colType", ct.ToString());

                    // Write XML for each category
                    for (int category = 0; category < _data.Values.Length; category++) {
                        XmlElement catElement = xmlDoc.CreateElement("value");
                        renderer.AppendChild(catElement);
                        // A null value is written as an empty string and read back as one.
                        if (_data.Values[category] == null)
                            catElement.SetAttribute("value", "");
                        else if (_data.Values[category] is string)
                            catElement.SetAttribute("value", (string)_data.Values[category]);
                        else if (_data.Values[category] is int)
                            catElement.SetAttribute("value", XmlTools.Format((int)_data.Values[category]));
                        else if (_data.Values[category] is double)
                            catElement.SetAttribute("value", XmlTools.Format((double)_data.Values[category]));
                        else
                            catElement.SetAttribute("value", String.Format(CultureInfo.InvariantCulture, "{0}", _data.Values[category]));

                        // Every value gets a pen child, so LoadData needs no default pens for this
                        // output.
                        catElement.AppendChild(XmlTools.CreatePenElement(xmlDoc, "pen", _data.Pens[category]));
                    }
                } else {
                    // Write XML for each category
                    for (int category = 0; category < _data.Categories.Length; category++) {
                        XmlElement catElement = xmlDoc.CreateElement("category");
                        renderer.AppendChild(catElement);
                        catElement.SetAttribute("lower", XmlTools.Format(_data.Categories[category].LowerBound));
                        catElement.SetAttribute("upper", XmlTools.Format(_data.Categories[category].UpperBound));
                        // A null caption leaves the attribute out, and LoadData reads it back as
                        // an empty caption.
                        if (_data.CategoryCaptions[category] != null)
                            catElement.SetAttribute("description", _data.CategoryCaptions[category]);

                        catElement.AppendChild(XmlTools.CreatePenElement(xmlDoc, "pen", _data.Pens[category]));
                    }
                }

                // Write legend XML
                XmlElement legend = xmlDoc.CreateElement("legend");
                // The legend element is always written, so a reload restores all legend fields.
                renderer.AppendChild(legend);
                legend.SetAttribute("autoText", XmlTools.Format(_data.AdjustLegendAutomatically));
                legend.SetAttribute("objectCount", XmlTools.Format(_data.ShowLegendObjectCounts));
                legend.SetAttribute("columns", XmlTools.Format(_data.LegendColumns));
                if (_data.LegendTitle != null) legend.SetAttribute("title", _data.LegendTitle);
                if (_data.LegendSubtitle != null) legend.SetAttribute("subtitle", _data.LegendSubtitle);

                return renderer;
            }

            public void FinishImport(Stream source, Dictionary<int, int> keyRewriteTable, XmlElement rendererElement, Queue<XPathNavigator> pathQueue) {
                // The XML element and path queue are not used, and only the location key is
                // rewritten.
                FinishImport(source, keyRewriteTable);
            }

            #region IBackendRenderer Members


            /// <summary>
            /// Tests whether certain resources would have to move to other positions if the file
            /// were saved immediately
            /// </summary>
            /// <param name="updates">A table containing the old file offset as a key, and 
            /// the changes in the required block size as value.
            /// </param>
            public void TestRealloc(Dictionary<String, long> updates) {
            }

            public virtual void DestroyUnnecessaryBlocks(Dictionary<string, long> updates) {
            }

            #endregion

            #region StarsRubini specific stuff
            /// <summary>
            /// Rebuilds _pens from _data.Pens, with one pen per value in value mode or per range in
            /// range mode, and sizes set by _data.SizeStagger. Constant gives every pen FirstSize,
            /// while UseIndividual and None keep each stored size. _data.Pens must hold at least as
            /// many pens as there are values or ranges.
            /// </summary>
            protected void UpdateParentAttributes() {
                _pens.Clear();
                int valuesCount = _data.FormatByValue ? _data.Values.Length : _data.Categories.Length;
                for (int i = 0; i < valuesCount; i++) {
                    // In category mode no stagger is applied under Staggered; the stored pen is used
                    // unchanged.
                    PenDescription pen = _data.Pens[i];
                    switch (_data.SizeStagger.Type) {
                        case SizeStaggerType.Constant:
                            pen.Size = _data.SizeStagger.FirstSize;
                            break;
                        // Staggered interpolates linearly from FirstSize to LastSize, and only in
                        // value mode. Example: with 5 values, FirstSize 1 and LastSize 9, the
                        // sizes are 1, 3, 5, 7, 9. A single value gets FirstSize, which also avoids
                        // dividing by zero.
                        case SizeStaggerType.Staggered:
                            if (_data.FormatByValue)
                                pen.Size = valuesCount == 1 ? _data.SizeStagger.FirstSize : _data.SizeStagger.FirstSize +
                                    (float)i / (valuesCount - 1) * (_data.SizeStagger.LastSize - _data.SizeStagger.FirstSize);
                            break;
                        case SizeStaggerType.UseIndividual:
                        case SizeStaggerType.None:
                            break;
                    }

                    _pens.Add(pen);
                }
            }

            #endregion
        }
    }
}
