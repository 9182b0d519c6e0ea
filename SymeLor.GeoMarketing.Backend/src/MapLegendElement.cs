/*
 * Draws and maintains a legend box on a layout page for one connected map. The legend holds an
 * ordered list of entries, each either a reference to a map item or a piece of free text, plus a
 * font and an alignment for each of four text styles. The constructors build the element from
 * scratch, from XML or from a binary stream, and the Connect overloads then link it to a map and
 * subscribe to change events. Draw, DrawPdf, ConvertToGroup, OptimizeSize and GetTextEditInfo all
 * turn the visible entries into blocks through GenerateBlocks and lay them out with the same
 * sequence of block calls. Public setters run inside owner transactions: they take a write lock,
 * fire a pre-event, save a memento, change the state and fire a post-event. The event handlers use
 * those events to re-subscribe to the affected map items and to queue redraws.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using System.IO;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;
using System.Drawing.Imaging;
using SymeLor.GeoMarketing.Backend.Renderers;
using IGraphics = Infragistics.Documents.Reports.Graphics.IGraphics;
using Infragistics.Documents.Reports.Utils;

namespace SymeLor.GeoMarketing.Backend
{
    /// <summary>
    /// The class uses the element state kept by its base (_rect, _brush, _pen, _shadow, _group,
    /// _hyperlink, _page, _owner, _key, _disposed) and adds the map link, the entry list and the
    /// four text styles. An instance is inert until _map is set: Draw returns early, and most of
    /// the locked members dereference _map.
    /// </summary>
    public class MapLegendElement : FilledLayoutElement, IMapLegendElement
    {
        /// <summary>
        /// Snapshot of every field that the transactional setters change. ta.SaveObjectMemento
        /// stores one before each change, and RestoreState writes it back field by field. Items is
        /// an array separate from the live _items list, so the Clear and AddRange calls in
        /// RestoreState cannot empty the snapshot while it is being copied back.
        /// </summary>
        private class Memento : IMemento
        {
            public BrushDescription Brush;
            public PenDescription Pen;
            public ShadowDescription Shadow;

            public FontDescription Heading1Font;
            public FontDescription Heading2Font;
            public FontDescription Heading3Font;
            public FontDescription NormalFont;

            public StringAlignment NormalAlignment;
            public StringAlignment Heading1Alignment;
            public StringAlignment Heading2Alignment;
            public StringAlignment Heading3Alignment;

            public RECTANGLE Position;
            public GroupElement Group;
            public string Hyperlink;

            public MapLegendItem[] Items;

            /// <summary>
            /// The size grows by sizeof(int) per entry on top of a fixed part. With three entries,
            /// for example, it is 588 + 4 * 3 + 28 = 628.
            /// </summary>
            public int MemorySize
            {
                get
                {
                    return 588 + sizeof(int) * Items.Length + 28;
                }
            }
        }

        /// <summary>
        /// Key of the connected map. It is kept even while _map is null: the XML load constructor
        /// sets only this key, and Connect(newMaps, oldElements) later uses it to find the map
        /// object. It defaults to -1 when the key is unknown.
        /// </summary>
        int _mapKey;
        /// <summary>
        /// Connected map, or null until a Connect overload has run. Draw checks for null, but
        /// GenerateBlocks, LayoutSize and the Items, LegendItems and Set* members dereference it
        /// directly, so they need a connected legend.
        /// </summary>
        Map _map;
        /// <summary>
        /// Legend entries in display order. Each entry is either a MapItem reference (MapItemKey)
        /// or a text entry (Text, TextStyle, IndividualFont, IndividualAlignment), and each carries
        /// a Visible flag. Hidden MapItem entries stay in the list so that an entry keeps its
        /// position when it is shown again. Elements are changed by reading an entry, changing the
        /// copy and writing it back to the same index.
        /// </summary>
        List<MapLegendItem> _items;
        /// <summary>
        /// One font per LegendTextStyle, looked up by GetFont. The normal font also sets the inner
        /// border width: CalcLayoutRectangle and OptimizeSize use its size in layout units as the
        /// margin on every side.
        /// </summary>
        FontDescription _normalFont, _heading1Font, _heading2Font, _heading3Font;
        StringAlignment _normalAlignment, _heading1Alignment, _heading2Alignment, _heading3Alignment;

        /// insert constructor
        public MapLegendElement(Map refMap, Page page, RECTANGLE rect, int key)
            : base((ProjectMember)refMap.Owner, page, null, LayoutElementType.MapLegend, rect, key, -1)
        {
            // The list starts empty here, and only the map side is told about the link through
            // refMap.Connect. The text styles get the default sizes from GetDefaultFont and Near
            // alignment.
            _items = new List<MapLegendItem>();
            refMap.Connect(this);

            _normalFont = GetDefaultFont(LegendTextStyle.Normal);
            _heading1Font = GetDefaultFont(LegendTextStyle.Heading1);
            _heading2Font = GetDefaultFont(LegendTextStyle.Heading2);
            _heading3Font = GetDefaultFont(LegendTextStyle.Heading3);
            _normalAlignment = StringAlignment.Near;
            _heading1Alignment = StringAlignment.Near;
            _heading2Alignment = StringAlignment.Near;
            _heading3Alignment = StringAlignment.Near;

            // The background is white with alpha 128 of 255, which lets the map show through at
            // about half strength.
            _brush.Foreground = Color.FromArgb(128, Color.White);
        }

        // top-level insert constructor
        public MapLegendElement(ProjectMember owner, Page page, int key)
            : this(owner, page, null, new RECTANGLE(), key)
        {
        }

        /// <summary>
        /// Shared by the binary Load path and the top-level insert constructor. Unlike the
        /// map-based constructor, it does not touch any map, and the caller connects the element
        /// afterwards.
        /// </summary>
        private MapLegendElement(ProjectMember owner, Page page, GroupElement group, RECTANGLE rect, int key)
            : base(owner, page, group, LayoutElementType.MapLegend, rect, key, -1)
        {
            _normalFont = GetDefaultFont(LegendTextStyle.Normal);
            _heading1Font = GetDefaultFont(LegendTextStyle.Heading1);
            _heading2Font = GetDefaultFont(LegendTextStyle.Heading2);
            _heading3Font = GetDefaultFont(LegendTextStyle.Heading3);
            _normalAlignment = StringAlignment.Near;
            _heading1Alignment = StringAlignment.Near;
            _heading2Alignment = StringAlignment.Near;
            _heading3Alignment = StringAlignment.Near;

            _brush.Foreground = Color.FromArgb(128, Color.White);
            _items = new List<MapLegendItem>();
        }

        /// Load-Konstruktor
        public MapLegendElement(XmlElement element, ProjectMember owner, Page page, GroupElement group)
            : base(element, owner, page, group, LayoutElementType.MapLegend)
        {
            // No map object is resolved here; only the key is read, with -1 when the attribute is
            // missing. The link is made later, when Connect(newMaps, oldElements) finds a map with
            // this key.
            _mapKey = XmlTools.ParseIntAttribute(element, "mapId", -1);
            _items = new List<MapLegendItem>();
            // Two entry formats are accepted. A mapItems attribute holds a plain key list, and
            // every key becomes a visible MapItem entry: for example, keys 5 and 7 give two
            // visible entries in that order. Otherwise each item child element is one entry.
            // CreateXml writes one or the other depending on UsesV14Features, so both must stay
            // readable.
            if (element.HasAttribute("mapItems"))
            {
                // V13 element
                List<int> mapItems = new List<int>(XmlTools.ParseIntListAttribute(element, "mapItems"));
                foreach (int mapLayerKey in mapItems)
                {
                    _items.Add(new MapLegendItem { Type = MapLegendItemType.MapItem, MapItemKey = mapLayerKey, Visible = true });
                }
            }
            else
            {
                // V14 element
                foreach (XmlElement itemElem in element.SelectNodes("item"))
                {
                    // A missing type attribute makes the entry free text, and a missing visible
                    // attribute makes it visible.
                    MapLegendItem mli = new MapLegendItem { Type = XmlTools.ParseEnumAttribute<MapLegendItemType>(itemElem, "type", MapLegendItemType.FreeText), Visible = XmlTools.ParseBooleanAttribute(itemElem, "visible", true) };
                    // Any type other than MapItem takes the text branch, so it reads text, style,
                    // font and alignment with their defaults.
                    if (mli.Type == MapLegendItemType.MapItem)
                    {
                        mli.MapItemKey = XmlTools.ParseIntAttribute(itemElem, "mapItem", -1);
                    }
                    else
                    {
                        mli.Text = XmlTools.GetStringAttribute(itemElem, "text", "");
                        mli.TextStyle = XmlTools.ParseEnumAttribute<LegendTextStyle>(itemElem, "textStyle", LegendTextStyle.Normal);
                        mli.IndividualFont = XmlTools.ParseFontElement((XmlElement)itemElem.SelectSingleNode("individualFont"));
                        mli.IndividualAlignment = XmlTools.ParseEnumAttribute<StringAlignment>(itemElem, "individualAlignment", StringAlignment.Near);
                    }
                    _items.Add(mli);
                }
            }
            // The four font elements are read whatever the entry format, matching CreateXml, which
            // always appends all four.
            _normalFont = XmlTools.ParseFontElement((XmlElement)element.SelectSingleNode("normalFont"));
            _heading1Font = XmlTools.ParseFontElement((XmlElement)element.SelectSingleNode("heading1Font"));
            _heading2Font = XmlTools.ParseFontElement((XmlElement)element.SelectSingleNode("heading2Font"));
            _heading3Font = XmlTools.ParseFontElement((XmlElement)element.SelectSingleNode("heading3Font"));
            // Missing alignment attributes fall back to Near. CreateXml omits them in the older
            // format, which is only used while all four alignments are Near.
            _normalAlignment = XmlTools.ParseEnumAttribute<StringAlignment>(element, "normalAlignment", StringAlignment.Near);
            _heading1Alignment = XmlTools.ParseEnumAttribute<StringAlignment>(element, "heading1Alignment", StringAlignment.Near);
            _heading2Alignment = XmlTools.ParseEnumAttribute<StringAlignment>(element, "heading2Alignment", StringAlignment.Near);
            _heading3Alignment = XmlTools.ParseEnumAttribute<StringAlignment>(element, "heading3Alignment", StringAlignment.Near);
        }

        /// <summary>
        /// The stream must hold three Int32 values in this order: element key, map key and map
        /// layer key. Position, brush, pen, shadow and fonts are not in the stream; Connect copies
        /// them from the page's legend settings for that map layer.
        /// </summary>
        public static MapLegendElement Load(ProjectMember owner, Page page, GroupElement group, BinaryReader br)
        {
            int key = br.ReadInt32();
            int mapKey = br.ReadInt32();
            int mapLayerKey = br.ReadInt32();
            MapLegendElement me = new MapLegendElement(owner, page, group, new RECTANGLE(0, 0, 0, 0), key);
            me.Connect(mapKey, mapLayerKey);
            // The width stays 0 when the map is found but none of its layers has the stored key,
            // or when the page has no settings for that layer; the element is then dropped and
            // null is returned. When the map itself is missing, Connect widens the rectangle to 1,
            // so that element is kept.
            if (me._rect.AbsWidth == 0)
            {
                // dangling legend => remove
                return null;
            }
            return me;
        }

        /// <summary>
        /// Used only during binary loading. It copies the rectangle, brush, pen, shadow and the
        /// four fonts from the layer's LegendSettings and appends one visible entry for that layer.
        /// Alignments are not part of the settings and stay Near. No events are registered on this
        /// path.
        /// </summary>
        private void Connect(int mapKey, int mapLayerKey)
        {
            _mapKey = mapKey;
            Map m = (Map)_page.FindElement(mapKey);
            if (m != null)
            {
                _map = m;
                _map.Connect(this);
                foreach (MapLayer ml in m.MapLayers)
                {
                    if (ml.Key == mapLayerKey)
                    {
                        LegendSettings settings = _page.GetLegendSettings(ml);
                        if (settings == null)
                        {
                            // very odd
                            return;
                        }
                        // The legend takes over the box that the page stored for this layer's
                        // legend.
                        _rect = settings.Rectangle;
                        _brush = settings.Brush;
                        _pen = settings.Pen;
                        _shadow = settings.Shadow;
                        _normalFont = settings.NormalFont;
                        _heading1Font = settings.Heading1Font;
                        _heading2Font = settings.Heading2Font;
                        _heading3Font = settings.Heading3Font;
                        _items.Add(new MapLegendItem { Type = MapLegendItemType.MapItem, MapItemKey = mapLayerKey, Visible = true });
                    }
                }
            }
            else if (_rect.AbsWidth == 0)
            {
                // dangling legend => make small but visible in layoutmode
                _rect.Right = _rect.Left + 1;
            }
        }

        /// <summary>
        /// Reconnecting to the same key does nothing. Otherwise all event registrations are dropped
        /// and the old map is told in the current transaction before the new map is looked up. The
        /// lookup goes through the whole layout (_page.Layout), not only this page.
        /// </summary>
        private void Connect(int mapKey)
        {
            if (_map != null)
            {
                if (_map.Key == mapKey) { return; }
                DeregisterEvents();
                _map.Disconnect(this, Backend.CurrentTransaction);
            }

            _mapKey = mapKey;
            Map m = (Map)_page.Layout.FindElement(mapKey);
            if (m != null)
            {
                _map = m;
                _map.Connect(this);
                RegisterEvents();
            }
        }

        /// <summary>
        /// Events are deregistered while _map still points to the old map, and registered only
        /// after _map is set. The handlers compare the event sender with _map, so doing these steps
        /// in another order would leave handlers that ignore the new map's events.
        /// </summary>
        public void Connect(Map map)
        {
            if (map == _map) { return; }
            if (_map != null)
            {
                DeregisterEvents();
                _map.Disconnect(this, Backend.CurrentTransaction);
            }
            _map = map;
            _mapKey = map.Key;
            _map.Connect(this);
            RegisterEvents();
        }

        /// <summary>
        /// Finds the map with _mapKey in newMaps first, where the first match wins. If none
        /// matches, it searches the old elements, including one level inside each GroupElement
        /// through FindElement. If neither search finds the key, the legend stays as it was.
        /// </summary>
        public void Connect(List<Map> newMaps, List<LayoutElement> oldElements)
        {
            foreach (Map m in newMaps)
            {
                if (m.Key == _mapKey)
                {
                    Connect(m);
                    return;
                }
            }
            Map oldMap = null;
            foreach (LayoutElement le in oldElements)
            {
                if (le.Key == _mapKey)
                {
                    // The cast assumes that an element carrying the map key is a Map; any other
                    // type with that key throws InvalidCastException.
                    oldMap = (Map)le;
                    break;
                }
                else if (le is GroupElement)
                {
                    GroupElement ge = (GroupElement)le;
                    oldMap = ge.FindElement(_mapKey) as Map;
                    if (oldMap != null)
                    {
                        break;
                    }
                }
            }
            if (oldMap != null)
            {
                Connect(oldMap);
            }
        }

        /// <summary>
        /// Builds a legend for a single map layer from the given settings. It takes the layer's
        /// map, copies the box, paint and four fonts from the settings and appends one visible
        /// entry for the layer. It does not register events.
        /// </summary>
        public void Connect(IMapLayer ml, LegendSettings settings)
        {
            _map = ml.Map as Map;
            _mapKey = _map.Key;
            _rect = settings.Rectangle;
            _brush = settings.Brush;
            _pen = settings.Pen;
            _shadow = settings.Shadow;
            _normalFont = settings.NormalFont;
            _heading1Font = settings.Heading1Font;
            _heading2Font = settings.Heading2Font;
            _heading3Font = settings.Heading3Font;
            _map.Connect(this);

            _items.Add(new MapLegendItem { Type = MapLegendItemType.MapItem, MapItemKey = ml.Key, Visible = true });
        }


        /// Drawing
        protected internal override void Draw(DrawManager drawManager, DrawManagerBuffer dmBuffer,
            RECTANGLE clipBox, LayoutDisplayContext dc, bool directDraw, bool drawInteractiveExtras, Page activePage)
        {
            // An unconnected legend draws nothing, not even its frame.
            if (_map == null)
            {
                // not yet connected to a map
                return;
            }
            // The outer box is processed twice. This first pass sets up brush, pen and shadow and
            // draws the shadow and the box before the content. The pass after the content sets up
            // only the pen, so what it adds is drawn on top of the blocks.
            drawManager.ClearObject(dmBuffer);
            drawManager.LayerType = LayerType.Default;
            drawManager.InitBrushes(1);
            drawManager.SetupBrush(0, Brush);
            drawManager.InitPens(1);
            PenDescription pen = Pen;
            drawManager.SetupPen(0, pen);
            drawManager.InitShadows(1);
            drawManager.SetupShadow(0, Shadow);
            RECTANGLE outerRect = Rectangle;
            drawManager.AddLayoutBox(outerRect, dmBuffer);
            drawManager.EndPart(dmBuffer);
            drawManager.DrawObjectShadow(0, 0, 0, dmBuffer);
            drawManager.DrawObject(-1, -1, 0, dmBuffer);

            // One block is used directly. Several blocks are wrapped in a GroupLegendBlock so that
            // the layout calls below run once on a single root.
            List<MapLegendBlock> blocks = GenerateBlocks();
            if (blocks.Count > 0)
            {
                MapLegendBlock topBlock = null;
                if (blocks.Count > 1)
                {
                    GroupLegendBlock gb = new GroupLegendBlock();
                    foreach (MapLegendBlock b in blocks)
                    {
                        gb.AddChild(b);
                    }
                    topBlock = gb;
                }
                else
                {
                    topBlock = blocks[0];
                }

                // LayoutRectangle is the frame minus a border the size of the normal font on every
                // side, so text does not touch the outline.
                RECTANGLE rect = LayoutRectangle;
                // Content is clipped to the full frame rectangle, not the inner layout rectangle.
                drawManager.SetInternalLayoutClip(Rectangle);
                // The signature width is computed first because CalcSize and DoLayout take it as
                // input, and AlignSignatures then uses the left edge and width that the layout
                // produced. GetTextEditInfo repeats this exact sequence so that its hit tests
                // match what is drawn here.
                topBlock.CalcSignatureWidth(this, rect);
                topBlock.CalcSize(this, rect, topBlock.SignatureWidth);
                topBlock.DoLayout(this, rect, topBlock.SignatureWidth);
                topBlock.AlignSignatures(topBlock.SignatureLeft, topBlock.SignatureWidth);

                // The draw manager gets the map's projection, transformation and central point
                // before the blocks draw.
                drawManager.Projection = _map.Projection;
                drawManager.Transformation = _map.Transformation;
                drawManager.ReferencePoint = _map.CentralPoint;
                topBlock.Draw(this, drawManager, dmBuffer);

                // The clip is cleared before the final outline pass, so later drawing with this
                // manager is not limited to the legend frame.
                drawManager.ClearInternalLayoutClip();
            }

            drawManager.ClearObject(dmBuffer);
            drawManager.LayerType = LayerType.Default;
            drawManager.InitPens(1);
            drawManager.SetupPen(0, pen);
            drawManager.AddLayoutBox(outerRect, dmBuffer);
            drawManager.EndPart(dmBuffer);

            drawManager.DrawObject(0, -1, -1, dmBuffer);
        }

        protected internal override void DrawPdf(IGraphics igraphics, Page activePage, int mapDpi, FileBuffer fileBuffer, EventProgressParam epp)
        {
            // One progress step is reported before any output. A cancelled export returns before
            // the frame or content is written.
            epp.FireStep();
            if (epp.Cancelled) { return; }
            epp.Progress.Value += 1;

            // DrawPdf_Before returns the frame rectangle that it also used as a clip. SaveState
            // and RestoreState wrap the content, and DrawPdf_After is called with the same
            // rectangle once the state has been restored.
            RectangleF rect = DrawPdf_Before(igraphics, fileBuffer, mapDpi);
            igraphics.SaveState();

            List<MapLegendBlock> blocks = GenerateBlocks();
            if (blocks.Count > 0)
            {
                MapLegendBlock topBlock = null;
                if (blocks.Count > 1)
                {
                    GroupLegendBlock gb = new GroupLegendBlock();
                    foreach (MapLegendBlock b in blocks)
                    {
                        gb.AddChild(b);
                    }
                    topBlock = gb;
                }
                else
                {
                    topBlock = blocks[0];
                }

                RECTANGLE rect2 = LayoutRectangle;
                {
                    igraphics.SaveClip(rect.X, rect.Y, rect.Width, rect.Height); // same clip rectangle as in DrawPdf_Before

                    // The PDF path computes the signature width and lays out the blocks, then
                    // hands the map and DPI to the block tree for output.
                    topBlock.CalcSignatureWidth(this, rect2);
                    topBlock.DoLayout(this, rect2, topBlock.SignatureWidth);
                    topBlock.DrawPdf(this, _map, igraphics, mapDpi, fileBuffer);

                    igraphics.RestoreClip();
                }
            }

            igraphics.RestoreState();
            DrawPdf_After(rect, igraphics, activePage, mapDpi, fileBuffer);
        }
        
        /// <summary>
        /// Replaces the legend with a group of plain layout elements: a RectangleElement with the
        /// legend's brush, pen and shadow, followed by whatever each top-level block converts into.
        /// It then deletes the legend and returns the group. It throws InvalidOperationException
        /// when the legend is itself inside a group.
        /// </summary>
        public IGroupElement ConvertToGroup()
        {
            if (_disposed) { throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName); }
            Transaction ta = _owner.StartAndGetTransaction("TA_SeparateLegend");
            try
            {
                _owner.WriteLock(ta);
                if (_group != null) { throw new InvalidOperationException("Err_NoToplevelElement"); }
                List<ILayoutElement> newElements = new List<ILayoutElement>();

                RectangleElement frame = new RectangleElement(_owner, _page, null, -1, _rect, -1);
                frame.Brush = _brush;
                frame.Pen = _pen;
                frame.Shadow = _shadow;
                newElements.Add(frame);

                // Blocks are laid out before conversion so that each block knows its position when
                // ConvertToLayoutElement runs. Only the top-level blocks are converted, not the
                // temporary group wrapper, and blocks that convert to null are skipped.
                List<MapLegendBlock> blocks = GenerateBlocks();
                if (blocks.Count > 0)
                {
                    MapLegendBlock topBlock = null;
                    if (blocks.Count > 1)
                    {
                        GroupLegendBlock gb = new GroupLegendBlock();
                        foreach (MapLegendBlock b in blocks)
                        {
                            gb.AddChild(b);
                        }
                        topBlock = gb;
                    }
                    else
                    {
                        topBlock = blocks[0];
                    }

                    RECTANGLE rect = LayoutRectangle;
                    topBlock.CalcSignatureWidth(this, rect);
                    topBlock.DoLayout(this, rect, topBlock.SignatureWidth);

                    foreach (MapLegendBlock mlb in blocks)
                    {
                        LayoutElement le = mlb.ConvertToLayoutElement(this);
                        if (le != null)
                        {
                            newElements.Add(le);
                        }
                    }
                }

                GroupElement ge = new GroupElement(_owner, _page, null, -1, newElements.ToArray(), -1);
                // On the section's master page, the group goes to the index this legend has in
                // InternalElements. The last match wins, and 0 is used when no element has this
                // key.
                if (_page.Section.MasterPage != null && _page.Section.MasterPage.Key == _page.Key)
                {
                    int semKey = 0;
                    for (int i = 0; i < _page.InternalElements.Count; i++)
                    {
                        if (_page.InternalElements[i].Key == _key)
                        {
                            semKey = i;
                        }
                    }
                    _page.ArrangeToMasterPage(ge, semKey, ta);
                    // The key is assigned only after the group has been arranged on the page. Then
                    // the legend is removed.
                    ge.SetKey();
                    _page.RemoveElement(this, ta);
                }
                else
                {
                    // The z-position is read before the legend is removed, because it is looked up
                    // by the legend's key. The group is then inserted at that same z-position, so
                    // it takes the legend's place in the stacking order.
                    int zpos = ((Layout)_owner).GetElementZPosition(this.Key);
                    _page.RemoveElement(this, ta);
                    _page.ArrangeToPage(ge, ta);
                    ge.SetKey();

                    ((Layout)_owner).InsertZValue_Impl(zpos, ge.Key, ta);
                    _page.ReorderMoveElement(ge, zpos, ta);
                }
                // Delete disconnects the legend from its map and runs the base deletion in a
                // transaction of its own, nested inside this one.
                Delete();
                return ge;
            }
            catch
            {
                _owner.RollbackTransaction();
                throw;
            }
            finally
            {
                _owner.CommitTransaction();
            }
        }

        /// <summary>
        /// Records the kind of the last block that GenerateBlocks added. The next block uses it to
        /// decide whether a spacer goes in front of it.
        /// </summary>
        private enum LegendState { Empty, AfterIndividual, AfterThematic, AfterFreeText };

        /// <summary>
        /// Turns the visible items into a flat list of blocks, in item order. Spacers are placed by
        /// LegendState. An individual block gets a spacer only after a thematic block. A thematic
        /// block gets a spacer after any earlier block. Free text gets a spacer after any map block
        /// but not after other free text. The list is empty when nothing is visible.
        /// </summary>
        /// <summary>
        /// Draws the legend block of one map layer into rect with this legend's fonts. The map is
        /// only set for drawing; the map does not list this legend.
        /// </summary>
        internal void DrawMapLayerBlock(MapLayer mapLayer, DrawManager drawManager, DrawManagerBuffer dmBuffer, RECTANGLE rect)
        {
            // The block comes from the layer's active renderer at the plain map scale, without the
            // background factor that GenerateBlocks applies. A null block draws nothing. No frame,
            // clip or spacer is added here.
            _map = (Map)mapLayer.Map;
            MapLegendBlock block = ((IBackendRenderer)mapLayer.ActiveRenderer).GetLegendBlock(mapLayer, _map.Scale);
            if (block == null) { return; }
            block.CalcSignatureWidth(this, rect);
            block.CalcSize(this, rect, block.SignatureWidth);
            block.DoLayout(this, rect, block.SignatureWidth);
            block.AlignSignatures(block.SignatureLeft, block.SignatureWidth);
            drawManager.Projection = _map.Projection;
            drawManager.Transformation = _map.Transformation;
            drawManager.ReferencePoint = _map.CentralPoint;
            block.Draw(this, drawManager, dmBuffer);
        }

        /// <summary>
        /// Builds the flat block list, one block per visible, currently shown map layer and per
        /// visible text entry. For example, the entries thematic, individual, individual, thematic,
        /// text, text give the blocks T, spacer, I, I, spacer, T, spacer, F, F. An individual entry
        /// after text gets no spacer, and a thematic entry after text does.
        /// </summary>
        private List<MapLegendBlock> GenerateBlocks()
        {
            List<MapLegendBlock> brs = new List<MapLegendBlock>();
            // Collects the legend names of layers that use an individual renderer. Only the first
            // layer with a given name produces a block, so two such layers whose name or
            // LayerLegendName metadata is the same appear once. A null name is never recorded and
            // never suppresses a block.
            Dictionary<string, bool> legendDone = new Dictionary<string, bool>();

            LegendState state = LegendState.Empty;
            
            for (int i = 0; i < _items.Count; i++)
            {
                MapLegendItem mli = _items[i];
                if (!mli.Visible) { continue; }
                switch (mli.Type)
                {
                    case MapLegendItemType.MapItem:
                        // Entries whose key no longer resolves to a map item are skipped without a
                        // block or a spacer.
                        MapItem mi = (MapItem)_map.GetItemByKey(mli.MapItemKey);
                        if (mi != null)
                        {
                            foreach (MapLayer ml in mi.GetLegendMapLayerList(null))
                            {
                                // Layers of another map, such as a background map, are checked at
                                // the scale divided by BackgroundScaleFactor. For example, scale
                                // 50000 with a factor of 2 gives 25000. Their blocks are made
                                // non-editable.
                                float sc = _map.Scale;
                                if (ml.Map != _map)
                                {
                                    sc /= _map.BackgroundScaleFactor;
                                }
                                // A layer that is hidden at this scale adds nothing and leaves the
                                // spacer state unchanged.
                                if (!ml.CurrentlyVisible(sc)) { continue; }
                                IBackendRenderer renderer = (IBackendRenderer)ml.ActiveRenderer;
                                if (renderer is IndividualRenderer)
                                {
                                    string name = GetGenericLayerName(ml.Layer as Layer);
                                    if (name == null || (!legendDone.ContainsKey(name)))
                                    {
                                        if (name != null)
                                        {
                                            // The name is recorded before the block is fetched, so
                                            // a null block still suppresses later layers with the
                                            // same name.
                                            legendDone[name] = true;
                                        }
                                        // The block is requested for the map item of the entry
                                        // (mi), not for the layer being iterated, at the scale
                                        // adjusted above.
                                        MapLegendBlock block = renderer.GetLegendBlock(mi, sc);
                                        if (block != null)
                                        {
                                            if (ml.Map != _map)
                                            {
                                                block.DisableEditing();
                                            }
                                            if (state == LegendState.AfterThematic)
                                            {
                                                brs.Add(new SpacerLegendBlock());
                                            }
                                            brs.Add(block);
                                            state = LegendState.AfterIndividual;
                                        }
                                    }
                                }
                                else
                                {
                                    MapLegendBlock block = renderer.GetLegendBlock(mi, sc);
                                    if (block != null)
                                    {
                                        if (ml.Map != _map)
                                        {
                                            block.DisableEditing();
                                        }
                                        if (state != LegendState.Empty)
                                        {
                                            brs.Add(new SpacerLegendBlock());
                                        }
                                        brs.Add(block);
                                        state = LegendState.AfterThematic;
                                    }
                                }
                            }
                        }
                        break;
                    // Every entry type other than MapItem is drawn as a text block.
                    default:
                        if (state == LegendState.AfterThematic || state == LegendState.AfterIndividual)
                        {
                            brs.Add(new SpacerLegendBlock());
                        }
                        // A copy of i is captured because all iterations of a for loop share a
                        // single i. Capturing i itself would make every callback write to the
                        // index after the last entry.
                        int localIdx = i;
                        // Alignment comes from the entry itself for the Individual style and from
                        // the style's legend-wide alignment otherwise. The entry's own alignment
                        // and font are passed as well.
                        brs.Add(new TextLegendBlock(mli.Text, mli.TextStyle, 
                            mli.TextStyle == LegendTextStyle.Individual ? mli.IndividualAlignment : ToAlignment(mli.TextStyle),
                            delegate (string newText)
                            {
                                // Text edits made in a block run in their own transaction. The
                                // TextChanged pre-event and post-event on this legend reach
                                // HandleMapItemsChanged, which drops the per-item subscriptions
                                // before the edit, then restores them and queues a redraw
                                // afterwards.
                                Transaction ta = _owner.StartAndGetTransaction("TA_SetMapItemLegendStatus");
                                try
                                {
                                    _owner.WriteLock(ta);

                                    EventHub.FireEvent(Backend.CurrentTransaction, this, EventHub.EventType.TextChanged, false);
                                    MapLegendItem tmpMli = _items[localIdx];
                                    tmpMli.Text = newText;
                                    _items[localIdx] = tmpMli;
                                    EventHub.FireEvent(Backend.CurrentTransaction, this, EventHub.EventType.TextChanged, true);
                                }
                                catch
                                {
                                    _owner.RollbackTransaction();
                                    throw;
                                }
                                finally
                                {
                                    _owner.CommitTransaction();
                                }
                            },
                            mli.IndividualAlignment,
                            mli.IndividualFont));
                        state = LegendState.AfterFreeText;
                        break;
                }
            }
            return brs;
        }

        /// <summary>
        /// Individual and any unknown style fall back to the normal alignment. This matches
        /// GetAligment further down.
        /// </summary>
        private StringAlignment ToAlignment(LegendTextStyle headingLevel)
        {
            switch (headingLevel)
            {
                case LegendTextStyle.Heading1: return _heading1Alignment;
                case LegendTextStyle.Heading2: return _heading2Alignment;
                case LegendTextStyle.Heading3: return _heading3Alignment;
                case LegendTextStyle.Normal:
                default: return _normalAlignment;
            }
        }


        /// Memento
        public override IMemento CreateMemento()
        {
            // The pen is stored through Clone, and the other values are assigned directly. Items
            // is taken as a new array from the list.
            Memento mem = new Memento
            {
                Brush = this._brush,
                Pen = this._pen.Clone(),
                Shadow = this._shadow,
                Heading1Font = _heading1Font,
                Heading2Font = _heading2Font,
                Heading3Font = _heading3Font,
                NormalFont = _normalFont,
                NormalAlignment = _normalAlignment,
                Heading1Alignment = _heading1Alignment,
                Heading2Alignment = _heading2Alignment,
                Heading3Alignment = _heading3Alignment,
                Position = this._rect,
                Group = this._group,
                Hyperlink = this._hyperlink,
                Items = this._items.ToArray()
            };
            return mem;
        }

        public override void RestoreState(IMemento memento)
        {
            Memento mem = (Memento)memento;
            _brush = mem.Brush;
            _pen = mem.Pen;
            _shadow = mem.Shadow;
            _heading1Font = mem.Heading1Font;
            _heading2Font = mem.Heading2Font;
            _heading3Font = mem.Heading3Font;
            _normalFont = mem.NormalFont;
            _normalAlignment = mem.NormalAlignment;
            _heading1Alignment = mem.Heading1Alignment;
            _heading2Alignment = mem.Heading2Alignment;
            _heading3Alignment = mem.Heading3Alignment;
            _rect = mem.Position;
            _group = mem.Group;
            _hyperlink = mem.Hyperlink;
            // The list object itself is kept and refilled from the snapshot, so other code holding
            // _items sees the restored entries.
            _items.Clear();
            _items.AddRange(mem.Items);
        }

        /// <summary>
        /// Subscribes to map layer and mixin changes on the map and to TextChanged on the legend
        /// itself, all handled by HandleMapItemsChanged, and then to the per-entry events. Without
        /// a map nothing is registered.
        /// </summary>
        private void RegisterEvents()
        {
            if (_map == null) { return; }

            EventHub.Register(HandleMapItemsChanged, _map, EventHub.EventType.MapLayersChanged);
            EventHub.Register(HandleMapItemsChanged, _map, EventHub.EventType.MapMixinsChanged);
            EventHub.Register(HandleMapItemsChanged, this, EventHub.EventType.TextChanged);
            RegisterMapItems();
        }

        /// <summary>
        /// Only visible MapItem entries whose key still resolves are watched, because only they can
        /// change what GenerateBlocks produces. Map layers are also watched for a switch of the
        /// active renderer, plus events that depend on the type of that renderer.
        /// </summary>
        private void RegisterMapItems()
        {
            foreach (MapLegendItem mli in _items)
            {
                if (mli.Type != MapLegendItemType.MapItem || !mli.Visible) { continue; }
                MapItem mi = _map.GetItemByKey(mli.MapItemKey);
                if (mi != null)
                {
                    EventHub.Register(HandleMyEvents, mi, EventHub.EventType.VisibilityChanged);
                    EventHub.Register(HandleMyEvents, mi, EventHub.EventType.SkinChanged);
                    if (mi is MapLayer)
                    {
                        EventHub.Register(HandleRendererChanged, mi, EventHub.EventType.ActiveRendererChanged);
                        RegisterRenderer((MapLayer)mi);
                    }
                }
            }
        }

        /// <summary>
        /// With an individual renderer, the legend depends on the layer's name and metadata
        /// (through GetGenericLayerName) and on brush, pen and symbol. Other renderers are watched
        /// for data and legend settings. DeregisterRenderer must take the same branch, so it has to
        /// run while the same renderer is still active.
        /// </summary>
        private void RegisterRenderer(MapLayer ml)
        {
            if (ml.ActiveRenderer is IndividualRenderer)
            {
                EventHub.Register(HandleMyEvents, (Layer)ml.Layer, EventHub.EventType.NameChanged);
                EventHub.Register(HandleMyEvents, (Layer)ml.Layer, EventHub.EventType.MetadataChanged);
                EventHub.Register(HandleMyEvents, (IBackendRenderer)ml.ActiveRenderer, EventHub.EventType.BrushChanged);
                EventHub.Register(HandleMyEvents, (IBackendRenderer)ml.ActiveRenderer, EventHub.EventType.PenChanged);
                EventHub.Register(HandleMyEvents, (IBackendRenderer)ml.ActiveRenderer, EventHub.EventType.SymbolChanged);
            }
            else
            {
                EventHub.Register(HandleMyEvents, (IBackendRenderer)ml.ActiveRenderer, EventHub.EventType.RendererDataChanged);
                EventHub.Register(HandleMyEvents, (IBackendRenderer)ml.ActiveRenderer, EventHub.EventType.LegendSettingsChanged);
            }
        }

        /// <summary>
        /// Mirror of RegisterRenderer. HandleRendererChanged calls it on the pre-event, while the
        /// old renderer is still active, so the branch chosen matches the registration made
        /// earlier.
        /// </summary>
        private void DeregisterRenderer(MapLayer ml)
        {
            if (ml.ActiveRenderer is IndividualRenderer)
            {
                EventHub.Deregister(HandleMyEvents, (Layer)ml.Layer, EventHub.EventType.NameChanged);
                EventHub.Deregister(HandleMyEvents, (Layer)ml.Layer, EventHub.EventType.MetadataChanged);
                EventHub.Deregister(HandleMyEvents, (IBackendRenderer)ml.ActiveRenderer, EventHub.EventType.BrushChanged);
                EventHub.Deregister(HandleMyEvents, (IBackendRenderer)ml.ActiveRenderer, EventHub.EventType.PenChanged);
                EventHub.Deregister(HandleMyEvents, (IBackendRenderer)ml.ActiveRenderer, EventHub.EventType.SymbolChanged);
            }
            else
            {
                EventHub.Deregister(HandleMyEvents, (IBackendRenderer)ml.ActiveRenderer, EventHub.EventType.RendererDataChanged);
                EventHub.Deregister(HandleMyEvents, (IBackendRenderer)ml.ActiveRenderer, EventHub.EventType.LegendSettingsChanged);
            }
        }

        /// <summary>
        /// Has to run while _items still holds the entries that were registered. That is why
        /// HandleMapItemsChanged calls it on the pre-event, before any list change.
        /// </summary>
        private void DeregisterMapItems()
        {
            foreach (MapLegendItem mli in _items)
            {
                if (mli.Type != MapLegendItemType.MapItem || !mli.Visible) { continue; }
                MapItem mi = _map.GetItemByKey(mli.MapItemKey);
                if (mi != null)
                {
                    EventHub.Deregister(HandleMyEvents, mi, EventHub.EventType.VisibilityChanged);
                    EventHub.Deregister(HandleMyEvents, mi, EventHub.EventType.SkinChanged);
                    if (mi is MapLayer)
                    {
                        EventHub.Deregister(HandleRendererChanged, mi, EventHub.EventType.ActiveRendererChanged);
                        DeregisterRenderer((MapLayer)mi);
                    }
                }
            }
        }

        /// <summary>
        /// Removes every registration this legend holds, including the per-entry and per-renderer
        /// ones, in a single call.
        /// </summary>
        private void DeregisterEvents()
        {
            EventHub.DeregisterAllForListener(this);
        }

        /// <summary>
        /// Only events from this legend or its current map count. From the map, args is expected to
        /// hold the changed layer keys as boxed ints, and a redraw is needed only if a visible
        /// MapItem entry has one of those keys. For example, args {4, 9} with a visible entry for
        /// key 9 refreshes the legend. TextChanged from the legend itself always refreshes.
        /// </summary>
        private void HandleMapItemsChanged(Transaction ta, object sender, EventHub.EventType type, bool postEvent, object[] args)
        {
            if (sender != this && sender != _map) { return; }
            if (_disposed) { return; }
            if (!_owner.IsOpen) { return; }
            bool refresh = false;
            if (sender == _map)
            {
                if (args == null) { return; }
                foreach (int mapLayerKey in args)
                {
                    foreach (MapLegendItem mli in _items)
                    {
                        if (mli.Type == MapLegendItemType.MapItem && mli.MapItemKey == mapLayerKey && mli.Visible)
                        {
                            refresh = true;
                            break;
                        }
                    }
                    if (refresh) { break; }
                }
            }
            else
            {
                refresh = true;
            }
            if (refresh)
            {
                // The post-event re-subscribes to the entries as they are now and queues a redraw.
                // The pre-event drops the subscriptions while the old entries are still in place.
                if (postEvent)
                {
                    RegisterMapItems();
                    if (Deleted) { return; }
                    _page.AddRedrawRectangle(this.FormattedRectangle, true);
                }
                else
                {
                    DeregisterMapItems();
                }
            }
        }

        /// <summary>
        /// Reacts only to map layers of this legend's map. The pre-event removes the subscriptions
        /// for the outgoing renderer, and the post-event subscribes to the new renderer and queues
        /// a redraw.
        /// </summary>
        private void HandleRendererChanged(Transaction ta, object sender, EventHub.EventType type, bool postEvent, object[] args)
        {
            if (!(sender is MapLayer)) { return; }
            MapLayer ml = (MapLayer)sender;
            if (ml.Map != _map) { return; }
            if (_disposed) { return; }
            if (args == null) { return; }
            if (!_owner.IsOpen) { return; }
            if (postEvent)
            {
                RegisterRenderer(ml);
                if (Deleted) { return; }
                _page.AddRedrawRectangle(this.FormattedRectangle, true);
            }
            else
            {
                DeregisterRenderer(ml);
            }
        }

        /// <summary>
        /// Every other watched change only queues a redraw of the legend's formatted rectangle.
        /// Nothing is re-subscribed here.
        /// </summary>
        protected override void HandleMyEvents(Transaction ta, object sender, EventHub.EventType type, bool postEvent, object[] args)
        {
            if (_disposed) { return; }
            if (!_owner.IsOpen) { return; }
            if (Deleted) { return; }
            _page.AddRedrawRectangle(this.FormattedRectangle, true);
        }

        /// <summary>
        /// Point sizes are converted to layout units: Normal 8, Heading1 12, Heading2 10, Heading3
        /// 9. Any other style, such as Individual, keeps the size from CreateDefault.
        /// </summary>
        private FontDescription GetDefaultFont(LegendTextStyle style)
        {
            FontDescription fd = FontDescription.CreateDefault();
            switch (style)
            {
                case LegendTextStyle.Normal:
                    fd.Size = (float)UnitConverter.PointToLayoutUnits(8);
                    break;
                case LegendTextStyle.Heading1:
                    fd.Size = (float)UnitConverter.PointToLayoutUnits(12);
                    break;
                case LegendTextStyle.Heading2:
                    fd.Size = (float)UnitConverter.PointToLayoutUnits(10);
                    break;
                case LegendTextStyle.Heading3:
                    fd.Size = (float)UnitConverter.PointToLayoutUnits(9);
                    break;
            }
            return fd;
        }

        /// <summary>
        /// Individual and any unknown style fall back to the normal font. Block code calls this
        /// during layout and drawing.
        /// </summary>
        internal FontDescription GetFont(LegendTextStyle style)
        {
            switch (style)
            {
                case LegendTextStyle.Normal:
                    return _normalFont;
                case LegendTextStyle.Heading1:
                    return _heading1Font;
                case LegendTextStyle.Heading2:
                    return _heading2Font;
                case LegendTextStyle.Heading3:
                    return _heading3Font;
                default:
                    return _normalFont;
            }
        }

        /// <summary>
        /// Sizes fixed in layout units are returned unchanged. Any other fixation is converted by
        /// the map, so the result follows the map scale and needs a connected map.
        /// </summary>
        internal float LayoutSize(float size, SizeFixationType fixation)
        {
            if (fixation == SizeFixationType.Layout)
            {
                return size;
            }
            return (float)_map.GeoToLayout(size);
        }

        internal RECTANGLE LayoutRectangle
        {
            get
            {
                return CalcLayoutRectangle(_rect);
            }
        }

        /// <summary>
        /// Shrinks the rectangle by the normal font size on every side. Top is the larger y value,
        /// as OptimizeSize's Top = Bottom + height shows. For example, L 0, R 1000, B 0, T 600 with
        /// a border of 30 becomes L 30, R 970, B 30, T 570.
        /// </summary>
        private RECTANGLE CalcLayoutRectangle(RECTANGLE outerRect)
        {
            RECTANGLE rect = outerRect;
            FontDescription nfd = GetFont(LegendTextStyle.Normal);
            int border = (int)LayoutSize(nfd.Size, nfd.Fixation);
            rect.Left += border;
            rect.Right -= border;
            rect.Bottom += border;
            rect.Top -= border;
            return rect;
        }

        /// <summary>
        /// A LayerLegendName metadata entry overrides the layer name. GenerateBlocks uses the
        /// result as the key that merges individual-renderer layers.
        /// </summary>
        internal static string GetGenericLayerName(Layer l)
        {
            if (l.Metadata.ContainsKey("LayerLegendName"))
            {
                return l.Metadata["LayerLegendName"];
            }
            return l.Name;
        }

        internal override XmlElement CreateXml(XmlDocument xmlDoc, bool saveBlocks, ObjectRenderer objRenderer, LayoutExportCoverage coverage, Dictionary<IBackendRenderer, object> rendererHints)
        {
            // The base element is written first and the legend data is appended to it. mapId is
            // always written.
            XmlElement elem = base.CreateXml(xmlDoc, saveBlocks, objRenderer, coverage, rendererHints);

            elem.SetAttribute("mapId", XmlTools.Format(_mapKey));
            // The item form is used only when an entry is hidden or is not a map item, or when an
            // alignment differs from Near. Otherwise the entries are written as a plain key list,
            // which the load constructor reads back as visible map items with Near alignment.
            if (UsesV14Features())
            {
                foreach (MapLegendItem mli in _items)
                {
                    XmlElement itemElem = xmlDoc.CreateElement("item");
                    // Type and alignment names are written with ToString, so ParseEnumAttribute
                    // can read them back on load.
                    itemElem.SetAttribute("type", mli.Type.ToString());
                    itemElem.SetAttribute("visible", XmlTools.Format(mli.Visible));
                    switch (mli.Type)
                    {
                        case MapLegendItemType.MapItem:
                            itemElem.SetAttribute("mapItem", mli.MapItemKey.ToString());
                            break;
                        // Entry types other than MapItem and FreeText write only type and visible.
                        // On load they take the text branch with default values.
                        case MapLegendItemType.FreeText:
                            if (mli.Text != null)
                            {
                                itemElem.SetAttribute("text", mli.Text);
                            }
                            else
                            {
                                itemElem.SetAttribute("text", "");
                            }
                            itemElem.SetAttribute("textStyle", mli.TextStyle.ToString());
                            itemElem.AppendChild(XmlTools.CreateFontElement(xmlDoc, "individualFont", mli.IndividualFont));
                            itemElem.SetAttribute("individualAlignment", mli.IndividualAlignment.ToString());
                            break;
                    }
                    elem.AppendChild(itemElem);
                }
                elem.SetAttribute("normalAlignment", _normalAlignment.ToString());
                elem.SetAttribute("heading1Alignment", _heading1Alignment.ToString());
                elem.SetAttribute("heading2Alignment", _heading2Alignment.ToString());
                elem.SetAttribute("heading3Alignment", _heading3Alignment.ToString());
            }
            else
            {
                // Template exports leave the key list out, so a legend loaded from a template
                // starts with no entries.
                if (coverage != LayoutExportCoverage.AsTemplate)
                {
                    List<int> mapItems = new List<int>();
                    foreach (MapLegendItem mli in _items)
                    {
                        mapItems.Add(mli.MapItemKey);
                    }
                    elem.SetAttribute("mapItems", XmlTools.Format(mapItems));
                }
            }
            // The four font elements are appended in both formats. The load constructor reads them
            // by name, so their order does not matter.
            elem.AppendChild(XmlTools.CreateFontElement(xmlDoc, "normalFont", _normalFont));
            elem.AppendChild(XmlTools.CreateFontElement(xmlDoc, "heading1Font", _heading1Font));
            elem.AppendChild(XmlTools.CreateFontElement(xmlDoc, "heading2Font", _heading2Font));
            elem.AppendChild(XmlTools.CreateFontElement(xmlDoc, "heading3Font", _heading3Font));

            return elem;
        }

        internal int MapKey
        {
            get
            {
                return _mapKey;
            }
        }

        /// <summary>
        /// Only the key changes. _map and the event registrations stay as they are, and the new key
        /// is used at the next Connect(newMaps, oldElements).
        /// </summary>
        internal void SetMapKey(int mapKey)
        {
            this._mapKey = mapKey;
        }


        /// ----[ internal methods ]----
        internal static void UpdateLegendAutoText(CategoryRange[] categories, string[] texts, Column systemColumn, Layer layer, out string title, out string subtitle)
        {
            subtitle = layer.Name;
            if (systemColumn == null)
            {
                for (int i = 0; i < categories.Length; i++)
                {
                    switch (categories[i].InclusionMode)
                    {
                        case BoundInclusionMode.Less:
                            texts[i] = "< # " + (float)categories[i].UpperBound;
                            break;
                        case BoundInclusionMode.Greater:
                            texts[i] = "> # " + (float)categories[i].LowerBound;
                            break;
                        case BoundInclusionMode.LessEq:
                            texts[i] = "≤ # " + (float)categories[i].UpperBound;
                            break;
                        case BoundInclusionMode.Between:
                            texts[i] = "≥ # " + (float)categories[i].LowerBound + " # - # < # " + (float)categories[i].UpperBound;
                            break;
                        case BoundInclusionMode.BetweenLessEq:
                            texts[i] = "> # " + (float)categories[i].LowerBound + " # - # ≤ # " + (float)categories[i].UpperBound;
                            break;
                        default:
                            texts[i] = "≥ # " + categories[i].LowerBound;
                            break;
                    }
                }
                title = "";
            }
            else
            {
                for (int i = 0; i < categories.Length; i++)
                {
                    switch (categories[i].InclusionMode)
                    {
                        case BoundInclusionMode.Less:
                            texts[i] = "< # " + systemColumn.Prefix + systemColumn.Format(categories[i].UpperBound) + systemColumn.Suffix;
                            break;
                        case BoundInclusionMode.Greater:
                            texts[i] = "> # " + systemColumn.Prefix + systemColumn.Format(categories[i].LowerBound) + systemColumn.Suffix;
                            break;
                        case BoundInclusionMode.LessEq:
                            texts[i] = "≤ # " + systemColumn.Prefix + systemColumn.Format(categories[i].UpperBound) + systemColumn.Suffix;
                            break;
                        case BoundInclusionMode.Between:
                            texts[i] = "≥ # " + systemColumn.Prefix + systemColumn.Format(categories[i].LowerBound) + systemColumn.Suffix + " # - # < # " + systemColumn.Prefix + systemColumn.Format(categories[i].UpperBound) + systemColumn.Suffix;
                            break;
                        case BoundInclusionMode.BetweenLessEq:
                            texts[i] = "> # " + systemColumn.Prefix + systemColumn.Format(categories[i].LowerBound) + systemColumn.Suffix + " # - # ≤ # " + systemColumn.Prefix + systemColumn.Format(categories[i].UpperBound) + systemColumn.Suffix;
                            break;
                        default:
                            texts[i] = "≥ # " + systemColumn.Prefix + systemColumn.Format(categories[i].LowerBound) + systemColumn.Suffix;
                            break;
                    }
                }
                title = systemColumn.Name;
            }
        }

        /// <summary>
        /// Text layers never appear in the legend. Otherwise the check is whether the items hold a
        /// visible MapItem entry for this layer's key.
        /// </summary>
        internal bool Shows(MapLayer ml)
        {
            // Layers of type LayerType.Object return false before the entry list is checked.
            if (ml.Layer.Type == LayerType.Object)
            {
                return false;
            }
            // Map items compare by key alone, so the entry found tells by its Visible flag whether
            // it is shown; a hidden entry for this key does not count.
            MapLegendItem ktmp = new MapLegendItem { Type = MapLegendItemType.MapItem, MapItemKey = ml.Key, Visible = true };
            int idx = _items.IndexOf(ktmp);
            return idx >= 0 && _items[idx].Visible;
        }

        /// <summary>
        /// Returns true for the first entry that is hidden or is not a map item, and otherwise for
        /// any alignment other than Near. For example, only visible map entries with all Near
        /// alignments give false. Both CreateXml and GetMinimumVersion depend on this result.
        /// </summary>
        private bool UsesV14Features()
        {
            foreach (MapLegendItem li in _items)
            {
                if (li.Type != MapLegendItemType.MapItem || !li.Visible) { return true; }
            }
            return NonStandardAlignment;
        }

        private bool NonStandardAlignment
        {
            get { return _normalAlignment != StringAlignment.Near || _heading1Alignment != StringAlignment.Near || _heading2Alignment != StringAlignment.Near || _heading3Alignment != StringAlignment.Near; }
        }

        /// <summary>
        /// The legend requests the higher of the two version values exactly when it needs the item
        /// form of CreateXml.
        /// </summary>
        public override ushort GetMinimumVersion(bool branchIntoLayers, bool branchIntoMapLayers, bool forExport)
        {
            if (UsesV14Features()) { return 0x0E00; }
            return 0x0C00;
        }


        /// public interface
        public void SetRectangle(RECTANGLE r)
        {
            if (_disposed) { throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName); }
            // The locked members of this class share this frame. They start a transaction (with a
            // name when something changes), take a write or read lock, roll back and rethrow on an
            // exception, and call CommitTransaction in the finally block.
            Transaction ta = _owner.StartAndGetTransaction("TA_ChangeElementPosition");
            try
            {
                _owner.WriteLock(ta);
                SetBoundingRectangle(r);
            }
            catch
            {
                _owner.RollbackTransaction();
                throw;
            }
            finally
            {
                _owner.CommitTransaction();
            }
        }

        public bool IsMapItemShown(IMapItem mapItem)
        {
            if (_disposed) { throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName); }
            // The map items are compared by reference with this legend's map, so an item of any
            // other map throws ArgumentException.
            if (mapItem.Map != _map) { throw new ArgumentException(); }
            Transaction ta = _owner.StartAndGetTransaction();
            try
            {
                _owner.ReadLock(ta);
                // Map items compare by key alone, so the entry found tells by its Visible flag
                // whether it is shown.
                MapLegendItem mli = new MapLegendItem { Type = MapLegendItemType.MapItem, MapItemKey = mapItem.Key, Visible = true };
                int idx = _items.IndexOf(mli);
                return idx >= 0 && _items[idx].Visible;
            }
            catch
            {
                _owner.RollbackTransaction();
                throw;
            }
            finally
            {
                _owner.CommitTransaction();
            }
        }

        /// <summary>
        /// Public entry point that adds the transaction, the lock and the map check around the
        /// key-based worker below.
        /// </summary>
        public void SetMapItemShown(IMapItem mapItem, bool newValue, bool removeFromOtherLegends)
        {
            if (_disposed) { throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName); }
            if (mapItem.Map != _map) { throw new ArgumentException(); }
            Transaction ta = _owner.StartAndGetTransaction("TA_SetMapItemLegendStatus");
            try
            {
                _owner.WriteLock(ta);
                SetMapItemShown(mapItem.Key, newValue, removeFromOtherLegends, ta);
            }
            catch
            {
                _owner.RollbackTransaction();
                throw;
            }
            finally
            {
                _owner.CommitTransaction();
            }
        }

        /// <summary>
        /// Works on the first MapItem entry with this key. Showing an entry that is already
        /// visible, or hiding one that is missing or already hidden, returns before any event or
        /// memento. Otherwise the pre-event comes first, so HandleMapItemsChanged can drop the old
        /// subscriptions. The memento is saved next, so undo restores the old list. After the
        /// change, the post-event re-subscribes.
        /// </summary>
        private void SetMapItemShown(int mapItemKey, bool newValue, bool removeFromOtherLegends, Transaction ta)
        {
            int idx = -1;
            for (int i = 0; i < _items.Count; i++)
            {
                if (_items[i].Type == MapLegendItemType.MapItem && _items[i].MapItemKey == mapItemKey)
                {
                    idx = i;
                    break;
                }
            }
            if (newValue)
            {
                if (idx >= 0 && _items[idx].Visible) { return; }
                EventHub.FireEvent(ta, this, EventHub.EventType.TextChanged, false);
                ta.SaveObjectMemento(this);
                // A missing entry is first inserted hidden at a position taken from the map's item
                // order, and is then made visible like an existing entry.
                if (idx < 0)
                {
                    List<int> items = new List<int>();
                    _map.CollectMapItemKeys(items, false);
                    idx = InsertMapItem(_items, mapItemKey, items);
                }
                MapLegendItem mli = _items[idx];
                mli.Visible = true;
                _items[idx] = mli;
                EventHub.FireEvent(ta, this, EventHub.EventType.TextChanged, true);
                // Other legends of the same map hide the key in the same transaction. They are
                // called with removeFromOtherLegends false, so they do not recurse back to this
                // legend.
                if (removeFromOtherLegends)
                {
                    foreach (MapLegendElement e in _map.ConnectedLegends)
                    {
                        if (e != this)
                        {
                            e.SetMapItemShown(mapItemKey, false, false, ta);
                        }
                    }
                }
            }
            else
            {
                // Hiding keeps the entry and only clears Visible, so the entry keeps its place if
                // it is shown again.
                if (idx < 0 || !_items[idx].Visible) { return; }
                EventHub.FireEvent(ta, this, EventHub.EventType.TextChanged, false);
                ta.SaveObjectMemento(this);
                MapLegendItem mli = _items[idx];
                mli.Visible = false;
                _items[idx] = mli;
                EventHub.FireEvent(ta, this, EventHub.EventType.TextChanged, true);
            }
        }

        /// <summary>
        /// Returns the index of the first MapItem entry with the key, whether visible or not, or
        /// -1. Text entries are never matched.
        /// </summary>
        private int MapItemIndex(List<MapLegendItem> list, int mapItemKey)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].Type == MapLegendItemType.MapItem && list[i].MapItemKey == mapItemKey)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Inserts a hidden entry based on the map order in miList. A key that is not in miList is
        /// appended at the end. Otherwise the method looks for the first later map key that already
        /// has an entry and inserts right after that entry; if none has one, it inserts at 0. For
        /// example, with map order [1, 2, 3, 4] and entries [3, 1], key 2 finds key 3 at index 0
        /// and goes to index 1, giving [3, 2, 1]. The return value is the new index.
        /// </summary>
        private int InsertMapItem(List<MapLegendItem> list, int mapItemKey, List<int> miList)
        {
            int pos = miList.IndexOf(mapItemKey);
            if (pos < 0)
            {
                list.Add(new MapLegendItem { Type = MapLegendItemType.MapItem, MapItemKey = mapItemKey, Visible = false });
                return list.Count - 1;
            }
            for (int i = pos + 1; i < miList.Count; i++)
            {
                pos = MapItemIndex(list, miList[i]);
                if (pos >= 0)
                {
                    list.Insert(pos + 1, new MapLegendItem { Type = MapLegendItemType.MapItem, MapItemKey = mapItemKey, Visible = false });
                    return pos + 1;
                }
            }
            list.Insert(0, new MapLegendItem { Type = MapLegendItemType.MapItem, MapItemKey = mapItemKey, Visible = false });
            return 0;
        }

        /// <summary>
        /// Works on a copy, so _items is unchanged. Map items without an entry are added hidden at
        /// their map-order position, and pairs of key and Visible are returned only for keys the
        /// map still has, in list order. For example, map keys [1, 2] and entries [2 visible] give
        /// (2, true) and (1, false).
        /// </summary>
        public KeyValuePair<int, bool>[] Items
        {
            get
            {
                if (_disposed) { throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName); }
                Transaction ta = _owner.StartAndGetTransaction();
                try
                {
                    _owner.ReadLock(ta);

                    List<int> items = new List<int>();
                    _map.CollectMapItemKeys(items, false);
                    List<KeyValuePair<int, bool>> result = new List<KeyValuePair<int, bool>>();
                    List<MapLegendItem> innerList = new List<MapLegendItem>(_items);
                    foreach (int mapItemKey in items)
                    {
                        if (MapItemIndex(innerList, mapItemKey) < 0)
                        {
                            InsertMapItem(innerList, mapItemKey, items);
                        }
                    }
                    foreach (MapLegendItem mli in innerList)
                    {
                        if (mli.Type == MapLegendItemType.MapItem && items.Contains(mli.MapItemKey))
                        {
                            result.Add(new KeyValuePair<int, bool>(mli.MapItemKey, mli.Visible));
                        }
                    }
                    return result.ToArray();
                }
                catch
                {
                    _owner.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _owner.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Replaces the whole list, text entries included, with visible entries for the given keys,
        /// in the given order. Keys the map does not have are dropped. Map items that are not
        /// listed end up with no entry, and the Items property reports them as hidden. The memento
        /// is saved before the list is cleared so that undo restores the old list.
        /// </summary>
        public void SetShownItemList(int[] items, bool removeFromOtherLegends)
        {
            if (_disposed) { throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName); }
            Transaction ta = _owner.StartAndGetTransaction("TA_SetMapItemLegendStatus");
            try
            {
                _owner.WriteLock(ta);

                EventHub.FireEvent(ta, this, EventHub.EventType.TextChanged, false);
                ta.SaveObjectMemento(this);
                List<int> mapItems = new List<int>();
                _map.CollectMapItemKeys(mapItems, false);

                _items.Clear();
                foreach (int mapItemKey in items)
                {
                    if (mapItems.Contains(mapItemKey))
                    {
                        MapLegendItem mli = new MapLegendItem { Type = MapLegendItemType.MapItem, MapItemKey = mapItemKey, Visible = true };
                        _items.Add(mli);
                        if (removeFromOtherLegends)
                        {
                            foreach (MapLegendElement e in _map.ConnectedLegends)
                            {
                                if (e != this)
                                {
                                    e.SetMapItemShown(mapItemKey, false, false, ta);
                                }
                            }
                        }
                    }
                }
                EventHub.FireEvent(ta, this, EventHub.EventType.TextChanged, true);
            }
            catch
            {
                _owner.RollbackTransaction();
                throw;
            }
            finally
            {
                _owner.CommitTransaction();
            }
        }

        /// <summary>
        /// Returns a copy in which entries for keys the map no longer has are removed and missing
        /// map items are added hidden. Each map entry's Text is set to the item's current name.
        /// Text entries are returned unchanged, and _items is not modified.
        /// </summary>
        public MapLegendItem[] LegendItems
        {
            get
            {
                if (_disposed) { throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName); }
                Transaction ta = _owner.StartAndGetTransaction();
                try
                {
                    _owner.ReadLock(ta);

                    List<int> items = new List<int>();
                    _map.CollectMapItemKeys(items, false);
                    List<MapLegendItem> result = new List<MapLegendItem>(_items);
                    for (int i = result.Count - 1; i >= 0; i--)
                    {
                        if (result[i].Type == MapLegendItemType.MapItem && !items.Contains(result[i].MapItemKey))
                        {
                            result.RemoveAt(i);
                        }
                    }
                    foreach (int mapItemKey in items)
                    {
                        if (MapItemIndex(result, mapItemKey) < 0)
                        {
                            InsertMapItem(result, mapItemKey, items);
                        }
                    }
                    for (int i = 0; i < result.Count; i++)
                    {
                        if (result[i].Type == MapLegendItemType.MapItem)
                        {
                            MapItem mi = _map.GetItemByKey(result[i].MapItemKey);
                            if (mi != null)
                            {
                                MapLegendItem tmpMli = result[i];
                                tmpMli.Text = mi.Name;
                                result[i] = tmpMli;
                            }
                        }
                    }
                    return result.ToArray();
                }
                catch
                {
                    _owner.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _owner.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Text entries are kept as given, and map entries are kept only when the map still has the
        /// key. Other legends give up only the keys that are set visible here; hidden entries leave
        /// them alone.
        /// </summary>
        public void SetLegendItems(MapLegendItem[] items, bool removeFromOtherLegends)
        {
            if (_disposed) { throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName); }
            Transaction ta = _owner.StartAndGetTransaction("TA_SetMapItemLegendStatus");
            try
            {
                _owner.WriteLock(ta);

                EventHub.FireEvent(ta, this, EventHub.EventType.TextChanged, false);
                ta.SaveObjectMemento(this);
                List<int> mapItems = new List<int>();
                _map.CollectMapItemKeys(mapItems, false);

                _items.Clear();
                foreach (MapLegendItem mli in items)
                {
                    if (mli.Type != MapLegendItemType.MapItem || mapItems.Contains(mli.MapItemKey))
                    {
                        _items.Add(mli);
                        if (removeFromOtherLegends && mli.Type == MapLegendItemType.MapItem && mli.Visible)
                        {
                            foreach (MapLegendElement e in _map.ConnectedLegends)
                            {
                                if (e != this)
                                {
                                    e.SetMapItemShown(mli.MapItemKey, false, false, ta);
                                }
                            }
                        }
                    }
                }

                EventHub.FireEvent(ta, this, EventHub.EventType.TextChanged, true);
            }
            catch
            {
                _owner.RollbackTransaction();
                throw;
            }
            finally
            {
                _owner.CommitTransaction();
            }
        }

        /// <summary>
        /// Resizes the frame to fit the content while keeping the edges opposite changeCorner
        /// fixed. Middle rows keep the height and Center columns keep the width. The edges that can
        /// move are first pushed to the page limits, so the layout gets as much room as the page
        /// allows in that direction. The content is then measured, and each moving edge is set from
        /// its fixed partner plus the required size.
        /// </summary>
        public RECTANGLE OptimizeSize(System.Drawing.ContentAlignment changeCorner)
        {
            if (_disposed) { throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName); }
            Transaction ta = _owner.StartAndGetTransaction("TA_ChangeElementPosition");
            try
            {
                _owner.WriteLock(ta);

                RECTANGLE newRect = _rect;
                if (changeCorner == ContentAlignment.BottomCenter || changeCorner == ContentAlignment.BottomLeft || changeCorner == ContentAlignment.BottomRight)
                {
                    newRect.Bottom = 0;
                }
                else if (changeCorner == ContentAlignment.TopCenter || changeCorner == ContentAlignment.TopLeft || changeCorner == ContentAlignment.TopRight)
                {
                    Size pageSize = _page.Section.Size;
                    newRect.Top = pageSize.Height;
                }
                if (changeCorner == ContentAlignment.BottomLeft || changeCorner == ContentAlignment.MiddleLeft || changeCorner == ContentAlignment.TopLeft)
                {
                    newRect.Left = 0;
                }
                else if (changeCorner == ContentAlignment.BottomRight || changeCorner == ContentAlignment.MiddleRight || changeCorner == ContentAlignment.TopRight)
                {
                    newRect.Right = _page.Section.Size.Width;
                }

                RECTANGLE rect = CalcLayoutRectangle(newRect);
                List<MapLegendBlock> blocks = GenerateBlocks();
                if (blocks.Count > 0)
                {
                    MapLegendBlock topBlock = null;
                    if (blocks.Count > 1)
                    {
                        GroupLegendBlock gb = new GroupLegendBlock();
                        foreach (MapLegendBlock b in blocks)
                        {
                            gb.AddChild(b);
                        }
                        topBlock = gb;
                    }
                    else
                    {
                        topBlock = blocks[0];
                    }

                    topBlock.CalcSignatureWidth(this, rect);
                    topBlock.DoLayout(this, rect, topBlock.SignatureWidth);
                    topBlock.AlignSignatures(topBlock.SignatureLeft, topBlock.SignatureWidth);
                    // The laid-out root position is the content area. With no blocks, a zero-size
                    // rectangle at the layout's top-left corner is used, so the result is twice
                    // the border in each dimension.
                    rect = topBlock.Position;
                }
                else
                {
                    rect = new RECTANGLE(rect.Left, rect.Top, rect.Left, rect.Top);
                }

                // Required size is the content plus a border on each side. For example, content of
                // 400 x 300 with a border of 30 needs 460 x 360.
                int border = (int)LayoutSize(GetFont( LegendTextStyle.Normal ).Size, GetFont( LegendTextStyle.Normal ).Fixation);
                Size requiredSize = new Size(rect.AbsWidth + 2 * border, rect.AbsHeight + 2 * border);
                {
                    // Worked example for BottomRight: the frame L 100, R 500, T 800, B 600 is
                    // first widened to B 0 and R equal to the page width. Content of 400 x 300
                    // with a border of 30 then gives B = 800 - 360 = 440 and R = 100 + 460 = 560.
                    if (changeCorner == ContentAlignment.BottomCenter || changeCorner == ContentAlignment.BottomLeft || changeCorner == ContentAlignment.BottomRight)
                    {
                        newRect.Bottom = newRect.Top - requiredSize.Height;
                    }
                    else if (changeCorner == ContentAlignment.TopCenter || changeCorner == ContentAlignment.TopLeft || changeCorner == ContentAlignment.TopRight)
                    {
                        newRect.Top = newRect.Bottom + requiredSize.Height;
                    }
                    if (changeCorner == ContentAlignment.BottomLeft || changeCorner == ContentAlignment.MiddleLeft || changeCorner == ContentAlignment.TopLeft)
                    {
                        newRect.Left = newRect.Right - requiredSize.Width;
                    }
                    if (changeCorner == ContentAlignment.BottomRight || changeCorner == ContentAlignment.MiddleRight || changeCorner == ContentAlignment.TopRight)
                    {
                        newRect.Right = newRect.Left + requiredSize.Width;
                    }
                }
                // SetRectangle opens a nested transaction and applies the result through
                // SetBoundingRectangle. The same rectangle is also returned to the caller.
                SetRectangle(newRect);
                return newRect;
            }
            catch
            {
                _owner.RollbackTransaction();
                throw;
            }
            finally
            {
                _owner.CommitTransaction();
            }
        }

        /// <summary>
        /// The getter takes a read lock. The setter fires FontChanged before and after the change
        /// and saves a memento between the pre-event and the assignment, so undo brings back the
        /// previous font. The other font properties below follow the same steps.
        /// </summary>
        public FontDescription Heading1Font
        {
            get
            {
                if (_disposed) { throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName); }
                Transaction ta = _owner.StartAndGetTransaction();
                try
                {
                    _owner.ReadLock(ta);
                    return _heading1Font;
                }
                catch
                {
                    _owner.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _owner.CommitTransaction();
                }
            }
            set
            {
                if (_disposed) { throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName); }
                Transaction ta = _owner.StartAndGetTransaction("TA_ChangeElementFont");
                try
                {
                    _owner.WriteLock(ta);
                    EventHub.FireEvent(ta, this, EventHub.EventType.FontChanged, false);
                    ta.SaveObjectMemento(this);
                    _heading1Font = value;
                    EventHub.FireEvent(ta, this, EventHub.EventType.FontChanged, true);
                }
                catch
                {
                    _owner.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _owner.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// The setter fires AlignmentChanged around the change, with a memento saved first.
        /// Changing an alignment away from Near also switches CreateXml to the item form. The other
        /// alignment properties below follow the same steps.
        /// </summary>
        public StringAlignment Heading1Alignment
        {
            get
            {
                if (_disposed) { throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName); }
                Transaction ta = _owner.StartAndGetTransaction();
                try
                {
                    _owner.ReadLock(ta);
                    return _heading1Alignment;
                }
                catch
                {
                    _owner.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _owner.CommitTransaction();
                }
            }
            set
            {
                if (_disposed) { throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName); }
                Transaction ta = _owner.StartAndGetTransaction("TA_ChangeTextAlignment");
                try
                {
                    _owner.WriteLock(ta);
                    EventHub.FireEvent(ta, this, EventHub.EventType.AlignmentChanged, false);
                    ta.SaveObjectMemento(this);
                    _heading1Alignment = value;
                    EventHub.FireEvent(ta, this, EventHub.EventType.AlignmentChanged, true);
                }
                catch
                {
                    _owner.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _owner.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// The setter follows the same FontChanged and memento sequence as Heading1Font.
        /// </summary>
        public FontDescription Heading2Font
        {
            get
            {
                if (_disposed) { throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName); }
                Transaction ta = _owner.StartAndGetTransaction();
                try
                {
                    _owner.ReadLock(ta);
                    return _heading2Font;
                }
                catch
                {
                    _owner.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _owner.CommitTransaction();
                }
            }
            set
            {
                if (_disposed) { throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName); }
                Transaction ta = _owner.StartAndGetTransaction("TA_ChangeElementFont");
                try
                {
                    _owner.WriteLock(ta);
                    EventHub.FireEvent(ta, this, EventHub.EventType.FontChanged, false);
                    ta.SaveObjectMemento(this);
                    _heading2Font = value;
                    EventHub.FireEvent(ta, this, EventHub.EventType.FontChanged, true);
                }
                catch
                {
                    _owner.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _owner.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// The setter follows the same AlignmentChanged and memento sequence as Heading1Alignment.
        /// </summary>
        public StringAlignment Heading2Alignment
        {
            get
            {
                if (_disposed) { throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName); }
                Transaction ta = _owner.StartAndGetTransaction();
                try
                {
                    _owner.ReadLock(ta);
                    return _heading2Alignment;
                }
                catch
                {
                    _owner.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _owner.CommitTransaction();
                }
            }
            set
            {
                if (_disposed) { throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName); }
                Transaction ta = _owner.StartAndGetTransaction("TA_ChangeTextAlignment");
                try
                {
                    _owner.WriteLock(ta);
                    EventHub.FireEvent(ta, this, EventHub.EventType.AlignmentChanged, false);
                    ta.SaveObjectMemento(this);
                    _heading2Alignment = value;
                    EventHub.FireEvent(ta, this, EventHub.EventType.AlignmentChanged, true);
                }
                catch
                {
                    _owner.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _owner.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// The setter follows the same FontChanged and memento sequence as Heading1Font.
        /// </summary>
        public FontDescription Heading3Font
        {
            get
            {
                if (_disposed) { throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName); }
                Transaction ta = _owner.StartAndGetTransaction();
                try
                {
                    _owner.ReadLock(ta);
                    return _heading3Font;
                }
                catch
                {
                    _owner.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _owner.CommitTransaction();
                }
            }
            set
            {
                if (_disposed) { throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName); }
                Transaction ta = _owner.StartAndGetTransaction("TA_ChangeElementFont");
                try
                {
                    _owner.WriteLock(ta);
                    EventHub.FireEvent(ta, this, EventHub.EventType.FontChanged, false);
                    ta.SaveObjectMemento(this);
                    _heading3Font = value;
                    EventHub.FireEvent(ta, this, EventHub.EventType.FontChanged, true);
                }
                catch
                {
                    _owner.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _owner.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// The setter follows the same AlignmentChanged and memento sequence as Heading1Alignment.
        /// </summary>
        public StringAlignment Heading3Alignment
        {
            get
            {
                if (_disposed) { throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName); }
                Transaction ta = _owner.StartAndGetTransaction();
                try
                {
                    _owner.ReadLock(ta);
                    return _heading3Alignment;
                }
                catch
                {
                    _owner.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _owner.CommitTransaction();
                }
            }
            set
            {
                if (_disposed) { throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName); }
                Transaction ta = _owner.StartAndGetTransaction("TA_ChangeTextAlignment");
                try
                {
                    _owner.WriteLock(ta);
                    EventHub.FireEvent(ta, this, EventHub.EventType.AlignmentChanged, false);
                    ta.SaveObjectMemento(this);
                    _heading3Alignment = value;
                    EventHub.FireEvent(ta, this, EventHub.EventType.AlignmentChanged, true);
                }
                catch
                {
                    _owner.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _owner.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Besides text, this font sets the inner border width used by LayoutRectangle and
        /// OptimizeSize, so changing it also moves the content inside the frame.
        /// </summary>
        public FontDescription NormalFont
        {
            get
            {
                if (_disposed) { throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName); }
                Transaction ta = _owner.StartAndGetTransaction();
                try
                {
                    _owner.ReadLock(ta);
                    return _normalFont;
                }
                catch
                {
                    _owner.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _owner.CommitTransaction();
                }
            }
            set
            {
                if (_disposed) { throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName); }
                Transaction ta = _owner.StartAndGetTransaction("TA_ChangeElementFont");
                try
                {
                    _owner.WriteLock(ta);
                    EventHub.FireEvent(ta, this, EventHub.EventType.FontChanged, false);
                    ta.SaveObjectMemento(this);
                    _normalFont = value;
                    EventHub.FireEvent(ta, this, EventHub.EventType.FontChanged, true);
                }
                catch
                {
                    _owner.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _owner.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Used for Normal entries and as the fallback for Individual or unknown styles in
        /// ToAlignment and GetAligment.
        /// </summary>
        public StringAlignment NormalAlignment
        {
            get
            {
                if (_disposed) { throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName); }
                Transaction ta = _owner.StartAndGetTransaction();
                try
                {
                    _owner.ReadLock(ta);
                    return _normalAlignment;
                }
                catch
                {
                    _owner.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _owner.CommitTransaction();
                }
            }
            set
            {
                if (_disposed) { throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName); }
                Transaction ta = _owner.StartAndGetTransaction("TA_ChangeTextAlignment");
                try
                {
                    _owner.WriteLock(ta);
                    EventHub.FireEvent(ta, this, EventHub.EventType.AlignmentChanged, false);
                    ta.SaveObjectMemento(this);
                    _normalAlignment = value;
                    EventHub.FireEvent(ta, this, EventHub.EventType.AlignmentChanged, true);
                }
                catch
                {
                    _owner.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _owner.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Returns null while the legend is not connected.
        /// </summary>
        public IMap Map
        {
            get
            {
                if (_disposed) { throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName); }
                Transaction ta = _owner.StartAndGetTransaction();
                try
                {
                    _owner.ReadLock(ta);
                    return _map;
                }
                catch
                {
                    _owner.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _owner.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// The map is told to disconnect the legend before the base deletion, and both steps happen
        /// in the same transaction.
        /// </summary>
        public override void Delete()
        {
            if (_disposed) { throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName); }
            Transaction ta = _owner.StartAndGetTransaction("TA_DeleteElement");
            try
            {
                _owner.WriteLock(ta);
                if (_map != null)
                {
                    _map.Disconnect(this, ta);
                }
                base.Delete();
            }
            catch
            {
                _owner.RollbackTransaction();
                throw;
            }
            finally
            {
                _owner.CommitTransaction();
            }
        }
        
        /// <summary>
        /// A legend belongs to a page and is never an object of an object layer.
        /// </summary>
        protected internal override void ObjLayer_Draw(DrawManager drawManager, DrawManagerBuffer dmBuffer, LayoutDisplayContext dc, MapLayer ml)
        {
        }

        /// <summary>
        /// Draws nothing, like ObjLayer_Draw.
        /// </summary>
        protected internal override void ObjLayer_DrawIndex(DrawManager drawManager, DrawManagerBuffer dmBuffer, LayoutDisplayContext dc, MapLayer ml, int id)
        {
        }

        /// <summary>
        /// Never reports a hit, which matches drawing nothing on object layers.
        /// </summary>
        protected internal override bool ObjLayer_IsInsideRegion(DrawManager drawManager, DrawManagerBuffer dmBuffer, LayoutDisplayContext dc, MapLayer ml)
        {
            return false;
        }

        /// <summary>
        /// Only the legends list grows. The maps, scales and north arrows lists are left as they
        /// are.
        /// </summary>
        internal override void RememberMapsAndAccessories(List<Map> maps, List<MapLegendElement> legends, List<MapScaleElement> mapScales, List<NorthArrowElement> northArrows)
        {
            legends.Add(this);
        }

        /// <summary>
        /// Returns null when the point lies outside the frame, when no block is visible or when the
        /// point misses the laid-out content. The layout sequence is the same as in Draw, so hit
        /// tests line up with what is on screen.
        /// </summary>
        public MapLegendTextEditInfo GetTextEditInfo(Point layoutPos)
        {
            if (_disposed) { throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName); }
            Transaction ta = _owner.StartAndGetTransaction();
            try
            {
                _owner.ReadLock(ta);
                if (!_rect.IsPointInsideL(layoutPos))
                {
                    return null;
                }
                List<MapLegendBlock> blocks = GenerateBlocks();
                if (blocks.Count > 0)
                {
                    MapLegendBlock topBlock = null;
                    if (blocks.Count > 1)
                    {
                        GroupLegendBlock gb = new GroupLegendBlock();
                        foreach (MapLegendBlock b in blocks)
                        {
                            gb.AddChild(b);
                        }
                        topBlock = gb;
                    }
                    else
                    {
                        topBlock = blocks[0];
                    }

                    RECTANGLE rect = LayoutRectangle;
                    topBlock.CalcSignatureWidth(this, rect);
                    topBlock.CalcSize(this, rect, topBlock.SignatureWidth);
                    topBlock.DoLayout(this, rect, topBlock.SignatureWidth);
                    topBlock.AlignSignatures(topBlock.SignatureLeft, topBlock.SignatureWidth);
                    if (topBlock.Position.IsPointInsideL(layoutPos))
                    {
                        return topBlock.GetTextEditInfo(layoutPos, this);
                    }
                }
                return null;
            }
            catch
            {
                _owner.RollbackTransaction();
                throw;
            }
            finally
            {
                _owner.CommitTransaction();
            }
        }

        /// <summary>
        /// Shows every map item that has no legend entry. Each item goes through the public setter,
        /// within the transaction of the insert (Page.AddLegend), and other legends are left untouched.
        /// </summary>
        internal void FillWithDefaultContents()
        {
            // Each item goes through the public SetMapItemShown, which opens a nested transaction
            // and does nothing for an item that is already visible.
            List<MapItem> allMapItems = new List<MapItem>();
            ((MapItemGroup)_map.RootGroup).CollectMapItemsWithoutLegendEntry(allMapItems);
            foreach (MapItem mi in allMapItems)
            {
                SetMapItemShown(mi, true, false);
            }
        }

        /// <summary>
        /// Only the four style fonts are copied. Alignments and entries stay as they are. The
        /// original must be a MapLegendElement, otherwise the cast throws InvalidCastException.
        /// </summary>
        internal override void CloneFormat(LayoutElement original, Transaction ta)
        {
            base.CloneFormat(original, ta);
            EventHub.FireEvent(ta, this, EventHub.EventType.FontChanged, false);
            ta.SaveObjectMemento(this);
            _heading1Font = ((MapLegendElement)original)._heading1Font;
            _heading2Font = ((MapLegendElement)original)._heading2Font;
            _heading3Font = ((MapLegendElement)original)._heading3Font;
            _normalFont = ((MapLegendElement)original)._normalFont;
            EventHub.FireEvent(ta, this, EventHub.EventType.FontChanged, true);
        }

        internal override void ReArrange_PageSizeChanged(Size size, Point centerOld, Point centerNew, double dScale)
        {
            base.ReArrange_PageSizeChanged(size, centerOld, centerNew, dScale);

            // Font sizes are scaled with the page and rounded to whole layout units. For example,
            // 35 * 1.414 = 49.49 becomes 49.
            _heading1Font.Size = (float)Math.Round(_heading1Font.Size * dScale);
            _heading2Font.Size = (float)Math.Round(_heading2Font.Size * dScale);
            _heading3Font.Size = (float)Math.Round(_heading3Font.Size * dScale);
            _normalFont.Size = (float)Math.Round(_normalFont.Size * dScale);
            // Text entries with the Individual style carry their own font, so each one is scaled
            // and written back to its index as well.
            for (int i = 0; i < _items.Count; i++)
            {
                MapLegendItem item = _items[i];
                if (item.TextStyle == LegendTextStyle.Individual)
                {
                    item.IndividualFont.Size = (float)Math.Round(item.IndividualFont.Size * dScale);
                    _items[i] = item;
                }
            }
        }

        /// <summary>
        /// Same mapping as ToAlignment: Individual and unknown styles use the normal alignment.
        /// </summary>
        internal StringAlignment GetAligment(LegendTextStyle style)
        {
            switch (style)
            {
                case LegendTextStyle.Heading1:
                    return _heading1Alignment;
                case LegendTextStyle.Heading2:
                    return _heading2Alignment;
                case LegendTextStyle.Heading3:
                    return _heading3Alignment;
                case LegendTextStyle.Normal:
                default:
                    return _normalAlignment;
            }
        }
    }
}
