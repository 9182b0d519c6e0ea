/*
 * Layout elements that belong to one map and show part of it: a scale bar or ratio text, and a
 * north arrow. An element built from a live map connects to it at once. An element read from XML
 * holds only the map key until one of the Connect overloads finds the map. Connect moves four
 * event registrations from the old map to the new one, so later view, projection, size and scale
 * changes of the map make the element queue a redraw of its own area. Draw paints the frame, lets
 * the subclass paint its content in DrawContent inside the frame's clip, and then paints the
 * outline. The Map and Description setters, and RestoreState, all run through Connect or a
 * memento, so undo restores both the state and the event registrations.
 */
namespace SymeLor.GeoMarketing.Backend
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Reflection;
    using System.Xml;

    using SymeLor.GeoMarketing.Backend.Renderers;
    using SymeLor.GeoMarketing.Interfaces;
    using SymeLor.GeoMarketing.LowLevelBackend;
    using SymeLor.GeoMarketing.Shared;

    using IGraphics = Infragistics.Documents.Reports.Graphics.IGraphics;

    /// <summary>
    /// Base of the layout elements that belong to one map and show something of it: the scale
    /// bar and the north arrow. The element keeps the key of its map ("mapId" in XML) and is
    /// connected to the map object after loading; it is redrawn when the map's view changes. It
    /// draws a framed box with its brush and pen, and its content inside.
    /// </summary>
    public abstract class MapAccessoryElement : FilledLayoutElement
    {
        /// <summary>
        /// Null while the element is unconnected, for example after loading from XML and before a
        /// Connect call finds the map.
        /// </summary>
        protected Map _map;
        /// <summary>
        /// The saved link to the map; -1 means no map. Connect keeps it equal to _map.Key while a
        /// map is held, and UpdateMapKey may change it without touching _map.
        /// </summary>
        protected int _mapKey = -1;

        /// <summary>
        /// The owner is read from map.Owner, so map must not be null here. The pen starts invisible
        /// and the shadow starts at its default.
        /// </summary>
        protected MapAccessoryElement(Map map, Page page, GroupElement group, LayoutElementType type, RECTANGLE rect, int key, int unsortedIndex, BrushDescription backBrush)
            : base((ProjectMember)map.Owner, page, group, type, rect, key, unsortedIndex)
        {
            _brush = backBrush;
            _pen = PenDescription.CreateInvisible();
            _shadow = ShadowDescription.CreateDefault();
            // _map is still null at this point, so Connect does not return early: it stores the
            // map and registers the four event handlers.
            Connect(map);
        }

        /// <summary>
        /// Reads only the map key, defaulting to -1. _map stays null, so no events are registered
        /// until a Connect overload is called.
        /// </summary>
        protected MapAccessoryElement(XmlElement element, ProjectMember owner, Page page, GroupElement group, LayoutElementType type)
            : base(element, owner, page, group, type)
        {
            _mapKey = XmlTools.ParseIntAttribute(element, "mapId", -1);
        }

        /// <summary>
        /// The key of the map this element belongs to, also while it is not connected yet.
        /// </summary>
        internal int MapKey
        {
            get { return _mapKey; }
        }

        /// <summary>
        /// Connects the element to its map and follows the map's view from then on. Connecting to
        /// the map already held does nothing.
        /// </summary>
        public void Connect(Map map)
        {
            // Returning early avoids deregistering the handlers and then registering the same
            // handlers a second time on the same map.
            if (map == _map) { return; }
            // This must run before _map is replaced, because DeregisterEvents removes the handlers
            // from whatever _map currently holds.
            DeregisterEvents();
            _map = map;
            // Disconnecting with null also clears the key to -1, so the saved XML then has no map
            // link.
            _mapKey = map == null ? -1 : map.Key;
            RegisterEvents();
        }

        /// <summary>
        /// After elements were copied: takes the map with the element's map key among the new
        /// maps, else among the old elements (also one group level down). When neither holds it,
        /// the element stays unconnected.
        /// </summary>
        public void Connect(List<Map> newMaps, List<LayoutElement> oldElements)
        {
            // The new maps are searched first, so a copied element links to the copied map when a
            // new and an old map share the same key.
            foreach (Map m in newMaps)
            {
                if (m.Key == _mapKey)
                {
                    Connect(m);
                    return;
                }
            }
            foreach (LayoutElement le in oldElements)
            {
                Map found = null;
                // A matching key on an element that is not a Map yields null here, and the search
                // continues with the next element.
                if (le.Key == _mapKey)
                {
                    found = le as Map;
                }
                else if (le is GroupElement)
                {
                    // For a group, the search is handed to the group's FindElement with the same
                    // key.
                    found = ((GroupElement)le).FindElement(_mapKey) as Map;
                }
                if (found != null)
                {
                    Connect(found);
                    return;
                }
            }
        }

        /// <summary>
        /// Keeps the element's place and size in its map while the rectangle the map is drawn in
        /// changes from one to the other (the map shown alone, in a resized window).
        /// </summary>
        internal void FollowMapFrame(RECTANGLE from, RECTANGLE to)
        {
            // Each edge keeps its proportional offset from the frame's left and bottom edges. Both
            // Top and Bottom are measured up from Bottom, because layout Y grows upward. Example:
            // from = left 0, width 100; to = left 50, width 200. An element left of 10 becomes 50
            // + 10·200/100 = 70. The from rectangle must have a nonzero width and height.
            _rect = new RECTANGLE(
                to.Left + (int)Math.Round((double)(_rect.Left - from.Left) * to.AbsWidth / from.AbsWidth),
                to.Bottom + (int)Math.Round((double)(_rect.Top - from.Bottom) * to.AbsHeight / from.AbsHeight),
                to.Left + (int)Math.Round((double)(_rect.Right - from.Left) * to.AbsWidth / from.AbsWidth),
                to.Bottom + (int)Math.Round((double)(_rect.Bottom - from.Bottom) * to.AbsHeight / from.AbsHeight));
        }

        public IMap Map
        {
            get
            {
                if (_disposed) { throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName); }
                // No lock or transaction is taken; the value is null while the element is
                // unconnected.
                return _map;
            }
            set
            {
                if (_disposed) { throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName); }
                // Runs as a write transaction that fires paired pre and post change events around
                // the change.
                Transaction ta = _owner.StartAndGetTransaction("TA_ChangeElementMap");
                try
                {
                    _owner.WriteLock(ta);
                    EventHub.FireEvent(ta, this, ChangeEventType, false);
                    // The memento is saved before Connect runs. A rollback then calls
                    // RestoreState, which reconnects to the old map along with its handlers.
                    ta.SaveObjectMemento(this);
                    // An IMap that is not a backend Map becomes null here, which disconnects the
                    // element.
                    Connect(value as Map);
                    EventHub.FireEvent(ta, this, ChangeEventType, true);
                }
                catch
                {
                    // Rolls the transaction back and rethrows; the finally block still calls
                    // CommitTransaction afterwards.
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
        /// The event fired when the element's description or map changes.
        /// </summary>
        protected abstract EventHub.EventType ChangeEventType { get; }

        /// <summary>
        /// The same handler is registered for all four events. This list must match
        /// DeregisterEvents exactly, or a handler would stay registered on a map the element has
        /// left.
        /// </summary>
        private void RegisterEvents()
        {
            if (_map == null) { return; }
            EventHub.Register(HandleMapChanged, _map, EventHub.EventType.MapViewChanged);
            EventHub.Register(HandleMapChanged, _map, EventHub.EventType.ProjectionChanged);
            EventHub.Register(HandleMapChanged, _map, EventHub.EventType.SizeOrPositionChanged);
            EventHub.Register(HandleMapChanged, _map, EventHub.EventType.ScaleFactorChanged);
        }

        /// <summary>
        /// Mirrors RegisterEvents for the map currently held in _map.
        /// </summary>
        private void DeregisterEvents()
        {
            if (_map == null) { return; }
            EventHub.Deregister(HandleMapChanged, _map, EventHub.EventType.MapViewChanged);
            EventHub.Deregister(HandleMapChanged, _map, EventHub.EventType.ProjectionChanged);
            EventHub.Deregister(HandleMapChanged, _map, EventHub.EventType.SizeOrPositionChanged);
            EventHub.Deregister(HandleMapChanged, _map, EventHub.EventType.ScaleFactorChanged);
        }

        /// <summary>
        /// A change of the map's view changes what the element shows, so its area is redrawn.
        /// </summary>
        private void HandleMapChanged(Transaction ta, object sender, EventHub.EventType type, bool postEvent, object[] args)
        {
            // Only the post event, after the map has changed, leads to a redraw. Pre events are
            // ignored, as are events for disposed or deleted elements and events while the owner
            // is not open.
            if (_disposed || !postEvent || Deleted) { return; }
            if (!_owner.IsOpen) { return; }
            _page.AddRedrawRectangle(this.FormattedRectangle, true);
        }

        public override void Delete()
        {
            if (_disposed) { throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName); }
            // The handlers are removed before the base delete, so map changes no longer reach the
            // deleted element. _map itself is kept.
            DeregisterEvents();
            base.Delete();
        }

        protected internal override void Dispose()
        {
            // The handlers are removed on dispose as well, since Dispose can be reached without
            // Delete.
            DeregisterEvents();
            base.Dispose();
        }

        internal override XmlElement CreateXml(XmlDocument xmlDoc, bool saveBlocks, ObjectRenderer objRenderer, LayoutExportCoverage coverage, Dictionary<IBackendRenderer, object> rendererHints)
        {
            XmlElement elem = base.CreateXml(xmlDoc, saveBlocks, objRenderer, coverage, rendererHints);
            // The key is written, not _map.Key, so an element that is not yet connected still
            // saves its link; -1 means no map.
            elem.SetAttribute("mapId", XmlTools.Format(_mapKey));
            return elem;
        }

        internal override void UpdateMapKey(Dictionary<int, int> mapKeyDict, Transaction ta)
        {
            int newKey;
            // Keys missing from the dictionary are left unchanged. Only the key is remapped; the
            // connection held in _map is not touched.
            if (mapKeyDict.TryGetValue(_mapKey, out newKey))
            {
                _mapKey = newKey;
            }
        }

        /// <summary>
        /// The frame: shadow and background first, then the content, then the outline on top.
        /// </summary>
        protected internal override void Draw(DrawManager drawManager, DrawManagerBuffer dmBuffer, RECTANGLE clipBox,
                                              LayoutDisplayContext dc, bool directDraw, bool drawInteractiveExtras, Page activePage)
        {
            // First pass: one polygon object, the element's box, set up with its brush, pen and
            // shadow.
            drawManager.ClearObject(dmBuffer);
            drawManager.LayerType = Shared.LayerType.Polygon;
            drawManager.InitBrushes(1);
            drawManager.SetupBrush(0, _brush);
            drawManager.InitPens(1);
            drawManager.SetupPen(0, _pen);
            drawManager.InitShadows(1);
            drawManager.SetupShadow(0, _shadow);
            drawManager.AddLayoutBox(_rect, dmBuffer);
            drawManager.EndPart(dmBuffer);
            // The shadow is drawn before the fill, so the box covers the shadow's inner part.
            drawManager.DrawObjectShadow(0, 0, 0, dmBuffer);
            drawManager.DrawObject(-1, -1, 0, dmBuffer);

            // Content is drawn only for a connected map, because the DrawContent implementations
            // read _map directly.
            if (_map != null)
            {
                // The clip keeps content such as labels or rose points from spilling outside the
                // box; it is cleared right after.
                drawManager.SetInternalLayoutClip(_rect);
                DrawContent(drawManager, dmBuffer);
                drawManager.ClearInternalLayoutClip();
            }

            // The object and pen are set up again, because DrawContent, through DrawPolygons and
            // DrawText, replaces the layer type, pens, brushes and object parts of the same draw
            // manager and buffer.
            drawManager.ClearObject(dmBuffer);
            drawManager.LayerType = Shared.LayerType.Polygon;
            drawManager.InitPens(1);
            drawManager.SetupPen(0, _pen);
            drawManager.AddLayoutBox(_rect, dmBuffer);
            drawManager.EndPart(dmBuffer);
            // Second pass: only the outline of the box, drawn last so it lies over the content.
            drawManager.DrawObject(0, -1, -1, dmBuffer);
        }

        /// <summary>
        /// Draws what the element shows of its map inside its rectangle.
        /// </summary>
        protected abstract void DrawContent(DrawManager drawManager, DrawManagerBuffer dmBuffer);

        /// <summary>
        /// The PDF shows the same picture as the screen, rendered at the PDF's resolution.
        /// </summary>
        protected internal override void DrawPdf(IGraphics igraphics, Page activePage, int mapDpi, Infragistics.Documents.Reports.Utils.FileBuffer fileBuffer, EventProgressParam epp)
        {
            // A cancelled export leaves this element out of the PDF. Otherwise progress advances
            // by one step and the bitmap path is used.
            epp.FireStep();
            if (epp.Cancelled) { return; }
            epp.Progress.Value += 1;
            DrawPdfBitmap(igraphics, activePage, mapDpi, fileBuffer, epp);
        }

        /// <summary>
        /// A map accessory is no object of a map layer.
        /// </summary>
        protected internal override void ObjLayer_Draw(DrawManager drawManager, DrawManagerBuffer dmBuffer, LayoutDisplayContext dc, MapLayer ml)
        {
        }

        protected internal override void ObjLayer_DrawIndex(DrawManager drawManager, DrawManagerBuffer dmBuffer, LayoutDisplayContext dc, MapLayer ml, int id)
        {
        }

        protected internal override bool ObjLayer_IsInsideRegion(DrawManager drawManager, DrawManagerBuffer dmBuffer, LayoutDisplayContext dc, MapLayer ml)
        {
            // The element never counts as inside a selection region of a map layer.
            return false;
        }

        /// <summary>
        /// Fills and outlines the given layout polygons with the given colours.
        /// </summary>
        protected static unsafe void DrawPolygons(DrawManager drawManager, DrawManagerBuffer dmBuffer, Color fill, Color outline, params Point[][] polygons)
        {
            // All polygons share one fill and one outline colour, built from the default brush and
            // pen.
            BrushDescription brush = BrushDescription.CreateDefault();
            brush.Foreground = fill;
            PenDescription pen = PenDescription.CreateDefault();
            pen.Parts[0].Foreground = outline;
            drawManager.LayerType = Shared.LayerType.Polygon;
            drawManager.InitBrushes(1);
            drawManager.SetupBrush(0, brush);
            drawManager.InitPens(1);
            drawManager.SetupPen(0, pen);
            // Each array becomes one part of a single object, and the object is drawn once at the
            // end.
            drawManager.ClearObject(dmBuffer);
            foreach (Point[] polygon in polygons)
            {
                // The array is pinned so that the pointer stays valid while AddLayoutPoints reads
                // polygon.Length points.
                fixed (Point* p = polygon)
                {
                    drawManager.AddLayoutPoints(p, polygon.Length, dmBuffer);
                }
                drawManager.EndPart(dmBuffer);
            }
            drawManager.DrawObject(0, -1, 0, dmBuffer);
        }

        /// <summary>
        /// Draws a text with its anchor at the given layout point.
        /// </summary>
        protected static void DrawText(DrawManager drawManager, FontDescription font, string text, Point anchor, ContentAlignment alignment)
        {
            // Font slot 0 is set up again on each call, and the text is drawn without rotation.
            drawManager.InitFonts(1);
            drawManager.SetupFont(0, font);
            drawManager.DrawTextAtLayoutPoint(anchor, 0.0f, text, alignment, 0);
        }
    }

    /// <summary>
    /// The scale of a map on the page: as a ratio text ("1 : 25.000") or as a bar of a round
    /// length in the map unit, labelled at both ends.
    /// </summary>
    public class MapScaleElement : MapAccessoryElement, IMapScaleElement
    {
        /// <summary>
        /// Holds the scale type, the map and layout units, the colours and the font that the
        /// drawing and the XML use.
        /// </summary>
        private MapScaleDescription _description;

        public MapScaleElement(Map map, Page page, GroupElement group, int key, RECTANGLE rect, int unsortedIndex, MapScaleDescription description, BrushDescription backBrush)
            : base(map, page, group, LayoutElementType.MapScale, rect, key, unsortedIndex, backBrush)
        {
            _description = description;
        }

        public MapScaleElement(XmlElement element, ProjectMember owner, Page page, GroupElement group)
            : base(element, owner, page, group, LayoutElementType.MapScale)
        {
            // Defaults for missing attributes are a black-and-white distance bar, kilometres and
            // millimetres. The description rectangle starts empty.
            _description = new MapScaleDescription(
                XmlTools.ParseEnumAttribute<MapScaleType>(element, "type", MapScaleType.DistanceBlackWhite),
                XmlTools.ParseEnumAttribute<GeoLengthUnit>(element, "mapUnit", GeoLengthUnit.Kilometer),
                XmlTools.ParseEnumAttribute<LayoutLengthUnit>(element, "layoutUnit", LayoutLengthUnit.Millimeter),
                new RectF(), true);
            _description.Color = XmlTools.ConvertColor(XmlTools.GetStringAttribute(element, "color", XmlTools.ConvertColor(Color.Black)));
            _description.SecondColor = XmlTools.ConvertColor(XmlTools.GetStringAttribute(element, "secondColor", XmlTools.ConvertColor(Color.White)));
            XmlElement fontElement = (XmlElement)element.SelectSingleNode("font");
            // Without a font child, the font stays whatever the MapScaleDescription constructor
            // gave it.
            if (fontElement != null)
            {
                _description.Font = XmlTools.ParseFontElement(fontElement);
            }
        }

        protected override EventHub.EventType ChangeEventType
        {
            // Used by the base class's Map setter, so a map change and a description change fire
            // the same event.
            get { return EventHub.EventType.ScaleBarChanged; }
        }

        public MapScaleDescription Description
        {
            get
            {
                if (_disposed) { throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName); }
                return _description;
            }
            set
            {
                if (_disposed) { throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName); }
                // Same transaction pattern as the Map setter: pre event, memento, assignment, post
                // event.
                Transaction ta = _owner.StartAndGetTransaction("TA_ChangeMapScale");
                try
                {
                    _owner.WriteLock(ta);
                    EventHub.FireEvent(ta, this, EventHub.EventType.ScaleBarChanged, false);
                    ta.SaveObjectMemento(this);
                    _description = value;
                    EventHub.FireEvent(ta, this, EventHub.EventType.ScaleBarChanged, true);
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
        /// The largest round length (1, 2 or 5 times a power of ten) not above the given length.
        /// For 7.3 it is 5, for 180 it is 100, for 0.04 it is 0.02.
        /// </summary>
        internal static double RoundLength(double length)
        {
            // Zero and negative lengths return 0, which also keeps Log10 away from values where it
            // is undefined. Example: 350 gives power 100 and mantissa 3.5, so the result is 200.
            if (length <= 0) { return 0; }
            double power = Math.Pow(10, Math.Floor(Math.Log10(length)));
            double mantissa = length / power;
            if (mantissa >= 5) { return 5 * power; }
            if (mantissa >= 2) { return 2 * power; }
            return power;
        }

        /// <summary>
        /// The font in layout units; a size fixed to the map follows the map's scale.
        /// </summary>
        private FontDescription LayoutFont()
        {
            FontDescription fd = _description.Font;
            // A geo-fixed size is turned into layout units through the map, so the text grows and
            // shrinks with the map's scale. A layout-fixed size is kept as it is.
            if (fd.Fixation == SizeFixationType.Geo)
            {
                fd.Size = (float)_map.GeoToLayout(fd.Size);
            }
            // Marked as layout-fixed so that the draw manager does not convert the size a second
            // time. The description's colour replaces the font's own foreground.
            fd.Fixation = SizeFixationType.Layout;
            fd.Foreground = _description.Color;
            return fd;
        }

        protected override void DrawContent(DrawManager drawManager, DrawManagerBuffer dmBuffer)
        {
            FontDescription font = LayoutFont();
            // The margin is a fifth of the font size, truncated. The inner box shrinks by it on
            // every side; Top is reduced and Bottom raised because Y grows upward.
            int margin = (int)(font.Size / 5);
            RECTANGLE inner = new RECTANGLE(_rect.Left + margin, _rect.Top - margin, _rect.Right - margin, _rect.Bottom + margin);
            Point center = new Point((inner.Left + inner.Right) / 2, (inner.Top + inner.Bottom) / 2);

            switch (_description.Type)
            {
                case MapScaleType.TextColon:
                case MapScaleType.TextTilde:
                    {
                        // One layout unit on the page stands for this many on the ground.
                        double denominator = Math.Round(_map.Scale);
                        // Text types draw only this line and return before any bar code. "N0"
                        // groups the thousands with the current culture's separator.
                        string text = (_description.Type == MapScaleType.TextColon ? "1 : " : "1 ~ ") + denominator.ToString("N0");
                        DrawText(drawManager, font, text, center, ContentAlignment.MiddleCenter);
                        return;
                    }
            }

            // The bar takes at most four fifths of the width, so the end labels fit beside it.
            double available = inner.AbsWidth * 0.8;
            // Converts the available width into a ground length in the map unit. Example: an inner
            // width of 100 gives available 80. If that is 3.7 in the map unit, RoundLength gives
            // 2, and barWidth = 80·2/3.7 = 43 after truncation.
            double availableInUnit = UnitConverter.Convert(InternalLengthUnit.LayoutUnit, _description.MapUnit, available * _map.Scale);
            double length = RoundLength(availableInUnit);
            // A zero length means nothing fits, so neither a bar nor labels are drawn.
            if (length <= 0) { return; }
            int barWidth = (int)(available * length / availableInUnit);
            int left = center.X - barWidth / 2;
            int right = left + barWidth;
            // The bar spans from margin above the inner bottom up to 0.8 of the font size above
            // it. The labels are anchored on barTop, so they sit above the bar.
            int barTop = inner.Bottom + (int)(font.Size * 0.8);
            int barBottom = inner.Bottom + margin;

            Color first = _description.Color;
            Color second = _description.SecondColor;
            switch (_description.Type)
            {
                case MapScaleType.Distance:
                case MapScaleType.DistanceDivided:
                    {
                        // A plain distance bar has one tick at each end. The divided bar has five
                        // ticks, one at each quarter.
                        int tickCount = _description.Type == MapScaleType.Distance ? 1 : 4;
                        List<Point[]> parts = new List<Point[]>();
                        // A thin base line, half a margin tall, runs along the whole bar. Each
                        // tick is margin/2 wide, centred on its x position; with integer division
                        // a margin below 4 gives zero-width ticks.
                        parts.Add(Box(left, barBottom + margin / 2, right, barBottom));
                        for (int i = 0; i <= tickCount; i++)
                        {
                            int x = left + barWidth * i / tickCount;
                            parts.Add(Box(x - margin / 4, barTop, x + margin / 4, barBottom));
                        }
                        DrawPolygons(drawManager, dmBuffer, first, first, parts.ToArray());
                        break;
                    }
                case MapScaleType.DistanceBlackWhite:
                    // Four equal boxes that alternate between the first and second colour, all
                    // outlined in the first colour.
                    for (int i = 0; i < 4; i++)
                    {
                        DrawPolygons(drawManager, dmBuffer, i % 2 == 0 ? first : second, first,
                            Box(left + barWidth * i / 4, barTop, left + barWidth * (i + 1) / 4, barBottom));
                    }
                    break;
                case MapScaleType.DistanceSnake:
                    {
                        // Two rows of alternating boxes, shifted by one box against each other.
                        int middle = (barTop + barBottom) / 2;
                        // The top row starts with the first colour and the bottom row with the
                        // second, which gives a checkerboard.
                        for (int i = 0; i < 4; i++)
                        {
                            int x0 = left + barWidth * i / 4;
                            int x1 = left + barWidth * (i + 1) / 4;
                            DrawPolygons(drawManager, dmBuffer, i % 2 == 0 ? first : second, first, Box(x0, barTop, x1, middle));
                            DrawPolygons(drawManager, dmBuffer, i % 2 == 0 ? second : first, first, Box(x0, middle, x1, barBottom));
                        }
                        break;
                    }
            }

            // "0" marks the left end, and the rounded length with the unit name marks the right
            // end.
            string unit = UnitConverter.UnitToString(_description.MapUnit);
            DrawText(drawManager, font, "0", new Point(left, barTop), ContentAlignment.BottomCenter);
            DrawText(drawManager, font, length.ToString("G") + " " + unit, new Point(right, barTop), ContentAlignment.BottomCenter);
        }

        private static Point[] Box(int left, int top, int right, int bottom)
        {
            // The four corners in order: top edge from left to right, then bottom edge from right
            // to left.
            return new Point[] { new Point(left, top), new Point(right, top), new Point(right, bottom), new Point(left, bottom) };
        }

        internal override XmlElement CreateXml(XmlDocument xmlDoc, bool saveBlocks, ObjectRenderer objRenderer, LayoutExportCoverage coverage, Dictionary<IBackendRenderer, object> rendererHints)
        {
            XmlElement elem = base.CreateXml(xmlDoc, saveBlocks, objRenderer, coverage, rendererHints);
            // Enums are written by name, the form that ParseEnumAttribute reads back in the XML
            // constructor. The description rectangle is not saved.
            elem.SetAttribute("type", _description.Type.ToString());
            elem.SetAttribute("mapUnit", _description.MapUnit.ToString());
            elem.SetAttribute("layoutUnit", _description.LayoutUnit.ToString());
            elem.SetAttribute("color", XmlTools.ConvertColor(_description.Color));
            elem.SetAttribute("secondColor", XmlTools.ConvertColor(_description.SecondColor));
            elem.AppendChild(XmlTools.CreateFontElement(xmlDoc, "font", _description.Font));
            return elem;
        }

        internal override void RememberMapsAndAccessories(List<Map> maps, List<MapLegendElement> legends, List<MapScaleElement> mapScales, List<NorthArrowElement> northArrows)
        {
            // Registers only in the scale list; the base adds nothing else.
            mapScales.Add(this);
        }

        /// <summary>
        /// A snapshot of everything that the Description and Map setters and the base element may
        /// change, restored on rollback.
        /// </summary>
        private class Memento : IMemento
        {
            public BrushDescription Brush;
            public PenDescription Pen;
            public ShadowDescription Shadow;
            public RECTANGLE Position;
            public GroupElement Group;
            public string Hyperlink;
            public MapScaleDescription Description;
            public Map Map;

            public int MemorySize
            {
                // Reports a fixed size rather than one measured from the fields.
                get { return 320; }
            }
        }

        public override IMemento CreateMemento()
        {
            return new Memento
            {
                Brush = _brush,
                Pen = _pen.Clone(),
                Shadow = _shadow,
                Position = _rect,
                Group = _group,
                Hyperlink = _hyperlink,
                Description = _description,
                Map = _map
            };
        }

        public override void RestoreState(IMemento memento)
        {
            Memento m = (Memento)memento;
            _brush = m.Brush;
            _pen = m.Pen;
            _shadow = m.Shadow;
            _rect = m.Position;
            _group = m.Group;
            _hyperlink = m.Hyperlink;
            _description = m.Description;
            // Connect is used instead of a plain assignment, so the event handlers move to the
            // restored map. Restoring null disconnects the element and sets the key to -1.
            Connect(m.Map);
        }
    }

    /// <summary>
    /// A north arrow on the page, turned so that it points to the north of its map at the map's
    /// centre.
    /// </summary>
    public class NorthArrowElement : MapAccessoryElement, INorthArrowElement
    {
        /// <summary>
        /// Holds the arrow type and its two colours. Its rectangle is filled in only when the
        /// Description getter is read.
        /// </summary>
        private NorthArrowDescription _description;

        public NorthArrowElement(Map map, Page page, GroupElement group, int key, RECTANGLE rect, int unsortedIndex, NorthArrowDescription description, BrushDescription backBrush)
            : base(map, page, group, LayoutElementType.NorthArrow, rect, key, unsortedIndex, backBrush)
        {
            _description = description;
        }

        public NorthArrowElement(XmlElement element, ProjectMember owner, Page page, GroupElement group)
            : base(element, owner, page, group, LayoutElementType.NorthArrow)
        {
            // Only the type, defaulting to Triangle, and the two colours are read from XML. The
            // rectangle starts empty.
            _description = new NorthArrowDescription(XmlTools.ParseEnumAttribute<NorthArrowType>(element, "type", NorthArrowType.Triangle), new RectF(), true);
            _description.Color = XmlTools.ConvertColor(XmlTools.GetStringAttribute(element, "color", XmlTools.ConvertColor(Color.Black)));
            _description.SecondColor = XmlTools.ConvertColor(XmlTools.GetStringAttribute(element, "secondColor", XmlTools.ConvertColor(Color.White)));
        }

        protected override EventHub.EventType ChangeEventType
        {
            get { return EventHub.EventType.NorthArrowChanged; }
        }

        public NorthArrowDescription Description
        {
            get
            {
                if (_disposed) { throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName); }
                // The Api (Map.GetNorthArrow) reads the description's rectangle as the arrow's place in layout units.
                NorthArrowDescription description = _description;
                // The rectangle is taken from the element's current position each time the
                // description is read.
                description.Rectangle = new RectF(Rectangle.Left, Rectangle.Top, Rectangle.Right, Rectangle.Bottom);
                return description;
            }
            set
            {
                if (_disposed) { throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName); }
                // Same transaction pattern as the scale element's Description setter, with
                // NorthArrowChanged as the paired event.
                Transaction ta = _owner.StartAndGetTransaction("TA_ChangeNorthArrow");
                try
                {
                    _owner.WriteLock(ta);
                    EventHub.FireEvent(ta, this, EventHub.EventType.NorthArrowChanged, false);
                    ta.SaveObjectMemento(this);
                    _description = value;
                    EventHub.FireEvent(ta, this, EventHub.EventType.NorthArrowChanged, true);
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
        /// The direction of north on the page in radians, counter-clockwise from straight up: the
        /// direction from the map's centre to a point a tenth of a degree further north.
        /// </summary>
        private double NorthAngle()
        {
            Point geo = _map.CentralPoint;
            bool valid0, valid1;
            Point p0 = _map.GeoToLayout(geo, out valid0);
            // A second geo point, shifted north from the map's centre by a fixed offset in Y, is
            // projected to see which way north runs on the page.
            Point p1 = _map.GeoToLayout(new Point(geo.X, geo.Y + 100000), out valid1);
            // A failed projection, or two points landing on the same layout point, gives angle 0,
            // so the arrow points straight up.
            if (!valid0 || !valid1 || p0 == p1)
            {
                return 0.0;
            }
            // Layout Y grows upward, so straight up is (0, +1).
            return Math.Atan2(-(p1.X - p0.X), p1.Y - p0.Y);
        }

        protected override void DrawContent(DrawManager drawManager, DrawManagerBuffer dmBuffer)
        {
            double angle = NorthAngle();
            Point center = new Point((_rect.Left + _rect.Right) / 2, (_rect.Top + _rect.Bottom) / 2);
            // 45 percent of the smaller side leaves a margin inside the box. A 200 × 100 element
            // gives radius 45.
            double radius = Math.Min(_rect.AbsWidth, _rect.AbsHeight) * 0.45;
            Color first = _description.Color;
            Color second = _description.SecondColor;

            // Points of the figure in units of the radius, north up; turned and placed below.
            switch (_description.Type)
            {
                case NorthArrowType.Triangle:
                    DrawPolygons(drawManager, dmBuffer, first, first,
                        Figure(center, radius, angle, 0, 1, 0.5, -1, -0.5, -1));
                    break;
                case NorthArrowType.NArrow:
                    // An arrowhead reaching down to y = 0.3, with a shaft 0.24 radius wide that
                    // runs down to -1.
                    DrawPolygons(drawManager, dmBuffer, first, first,
                        Figure(center, radius, angle, 0, 1, 0.4, 0.3, 0.12, 0.3, 0.12, -1, -0.12, -1, -0.12, 0.3, -0.4, 0.3));
                    break;
                case NorthArrowType.CompassRoseBlackCircle:
                case NorthArrowType.CompassRoseBlackWhite:
                    if (_description.Type == NorthArrowType.CompassRoseBlackCircle)
                    {
                        // A 36-corner polygon at 0.6 of the radius, filled with the second colour
                        // and outlined in the first. It is not rotated.
                        Point[] circle = new Point[36];
                        for (int i = 0; i < circle.Length; i++)
                        {
                            double a = 2 * Math.PI * i / circle.Length;
                            circle[i] = new Point(center.X + (int)(radius * 0.6 * Math.Cos(a)), center.Y + (int)(radius * 0.6 * Math.Sin(a)));
                        }
                        DrawPolygons(drawManager, dmBuffer, second, first, circle);
                    }
                    // Four points of the rose, each a dark and a light half.
                    for (int i = 0; i < 4; i++)
                    {
                        // Each point is turned by a quarter turn more than the last, starting from
                        // north. Its left half is filled with the first colour and its right half
                        // with the second.
                        double a = angle + i * Math.PI / 2;
                        DrawPolygons(drawManager, dmBuffer, first, first, Figure(center, radius, a, 0, 0, 0, 1, -0.2, 0.2));
                        DrawPolygons(drawManager, dmBuffer, second, first, Figure(center, radius, a, 0, 0, 0.2, 0.2, 0, 1));
                    }
                    break;
            }

            // The "N" just below the tip, inside the element's box.
            FontDescription font = FontDescription.CreateDefault();
            // The letter is 0.4 of the radius tall and layout-fixed. For radius 45 the font size
            // is 18, and the anchor is 47 units from the centre toward north.
            font.Size = (float)(radius * 0.4);
            font.Fixation = SizeFixationType.Layout;
            font.Foreground = first;
            Point tip = Figure(center, radius * 1.05, angle, 0, 1)[0];
            DrawText(drawManager, font, "N", tip, ContentAlignment.TopCenter);
        }

        /// <summary>
        /// Figure points given as x, y pairs in units of the radius with north up, turned by the
        /// angle (counter-clockwise) around the centre.
        /// </summary>
        private static Point[] Figure(Point center, double radius, double angle, params double[] xy)
        {
            // A counter-clockwise rotation by angle. Example: angle π/2 turns (0, 1) into
            // (-radius, 0), left of the centre. A trailing odd value in xy is ignored by the
            // integer division.
            double cos = Math.Cos(angle);
            double sin = Math.Sin(angle);
            Point[] result = new Point[xy.Length / 2];
            for (int i = 0; i < result.Length; i++)
            {
                double x = xy[2 * i] * radius;
                double y = xy[2 * i + 1] * radius;
                result[i] = new Point(center.X + (int)Math.Round(x * cos - y * sin), center.Y + (int)Math.Round(x * sin + y * cos));
            }
            return result;
        }

        internal override XmlElement CreateXml(XmlDocument xmlDoc, bool saveBlocks, ObjectRenderer objRenderer, LayoutExportCoverage coverage, Dictionary<IBackendRenderer, object> rendererHints)
        {
            XmlElement elem = base.CreateXml(xmlDoc, saveBlocks, objRenderer, coverage, rendererHints);
            // Writes the three attributes that the XML constructor reads back; the map key comes
            // from the base class.
            elem.SetAttribute("type", _description.Type.ToString());
            elem.SetAttribute("color", XmlTools.ConvertColor(_description.Color));
            elem.SetAttribute("secondColor", XmlTools.ConvertColor(_description.SecondColor));
            return elem;
        }

        internal override void RememberMapsAndAccessories(List<Map> maps, List<MapLegendElement> legends, List<MapScaleElement> mapScales, List<NorthArrowElement> northArrows)
        {
            // Registers only in the north-arrow list.
            northArrows.Add(this);
        }

        /// <summary>
        /// A snapshot for rollback with the same members as the scale element's memento, holding a
        /// north-arrow description.
        /// </summary>
        private class Memento : IMemento
        {
            public BrushDescription Brush;
            public PenDescription Pen;
            public ShadowDescription Shadow;
            public RECTANGLE Position;
            public GroupElement Group;
            public string Hyperlink;
            public NorthArrowDescription Description;
            public Map Map;

            public int MemorySize
            {
                // Reports a fixed size rather than one measured from the fields.
                get { return 288; }
            }
        }

        public override IMemento CreateMemento()
        {
            return new Memento
            {
                Brush = _brush,
                Pen = _pen.Clone(),
                Shadow = _shadow,
                Position = _rect,
                Group = _group,
                Hyperlink = _hyperlink,
                Description = _description,
                Map = _map
            };
        }

        public override void RestoreState(IMemento memento)
        {
            Memento m = (Memento)memento;
            _brush = m.Brush;
            _pen = m.Pen;
            _shadow = m.Shadow;
            _rect = m.Position;
            _group = m.Group;
            _hyperlink = m.Hyperlink;
            _description = m.Description;
            // Reconnecting through Connect moves the event handlers to the restored map, or
            // removes them when the restored map is null.
            Connect(m.Map);
        }
    }
}
