/*
 * Keeps a map layout element and its view state (projection, central point, scale, rotation, tilt,
 * background factor, grid, bookmarks) and loads, saves, draws and snapshots it. Each constructor
 * ends with a root item group holding the map's layers, and the loading ones then call
 * FinishLoadedLayers so the layers' renderers connect as if the layers had just been inserted.
 * CreateXml writes the attributes and child elements that the XML constructor reads back. Drawing
 * paints the frame, switches the draw manager into map coordinates through BeginMapContent, draws
 * the renderers chosen by AllDrawnRenderers, and paints the outline again. CreateMemento and
 * RestoreState copy the same set of fields for undo.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml;

using Infragistics.Documents.Reports.Utils;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Projections;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
    public partial class Map : FilledLayoutElement, IMap
    {
        /// <summary>
        /// Snapshot of the element's frame and view fields for undo. CreateMemento clones only the
        /// pen and copies the bookmark list into an array. The other fields store the current
        /// values or references as they are assigned.
        /// </summary>
        private class Memento : IMemento
        {
            public BrushDescription Brush;
            public PenDescription Pen;
            public ShadowDescription Shadow;

            public RECTANGLE Position;
            public GroupElement Group;
            public string Hyperlink;

            public IProjection Projection;
            public Point CentralPoint;
            public float Scale;
            public float RotationAngle;
            public float TiltAngle;
            public float TiltAxisAngle;
            public float BackgroundScaleFactor;
            public bool AutoAdjustProjection;
            public MapGridDescription Grid;
            public MapLayer WorkLayer;
            public MapBookmark[] Bookmarks;

            /// <summary>
            /// Works out to 588 + 8 * 4 + 28 = 648 whatever the number of stored bookmarks.
            /// </summary>
            public int MemorySize
            {
                // Schätzung für die Undo-Verwaltung: feste Größe der Felder.
                get { return 588 + 8 * sizeof(float) + 28; }
            }
        }

        #region Konstruktoren
        /// <summary>
        /// Neue, leere Karte auf einer Seite.
        /// </summary>
        public Map( ProjectMember owner, Page page, GroupElement group, int key, RECTANGLE rect )
            : base( owner, page, group, LayoutElementType.Map, rect, key, -1 )
        {
            // Every constructor leaves _rootGroup set. Dispose, DisposeWithoutRevert and CreateXml
            // call into it without a null check.
            _rootGroup = new MapItemGroup( -1, null, this, null );
        }

        /// <summary>
        /// Lädt die Karte aus dem Binärformat; offset zeigt (über die Versionsnummer) auf die Kartendaten.
        /// </summary>
        public Map( ProjectMember owner, Page page, GroupElement group, BinaryReader br, long offset )
            : base( owner, page, group, br, LayoutElementType.Map, offset )
        {
            // The version is read only to move the reader past it. The root group is then read
            // from offset plus the reader's current stream position.
            br.ReadInt32();     // Versionsnummer der Karte
            _rootGroup = new MapItemGroup( this, null, br, offset + br.BaseStream.Position );
            // Must follow the creation of the root group, because FinishLoadedLayers walks the
            // layers that the group has just loaded.
            FinishLoadedLayers();
        }

        /// <summary>
        /// Same binary loading as the constructor above. It also passes the additional block
        /// stream, the key rewrite table and the progress callback on to the root group.
        /// </summary>
        public Map( ProjectMember owner, Page page, GroupElement group, BinaryReader br, long offset,
            Stream additionalBlockStream, Dictionary<int, int> keyRewriteTable, ProgressUpdateCallback progressCallback )
            : base( owner, page, group, br, LayoutElementType.Map, offset )
        {
            br.ReadInt32();     // Versionsnummer der Karte
            _rootGroup = new MapItemGroup( this, null, br, offset + br.BaseStream.Position, additionalBlockStream, keyRewriteTable, progressCallback );
            FinishLoadedLayers();
        }

        /// <summary>
        /// Delegates to the full XML constructor with null for the block stream, the key rewrite
        /// table, the progress callback and the path queue.
        /// </summary>
        public Map( XmlElement element, ProjectMember owner, Page page, GroupElement group )
            : this( element, owner, page, group, null, null, null, null )
        {
        }

        public Map( XmlElement element, ProjectMember owner, Page page, GroupElement group,
            Stream additionalBlockStream, Dictionary<int, int> keyRewriteTable, ProgressUpdateCallback progressCallback,
            Queue<System.Xml.XPath.XPathNavigator> pathQueue )
            : base( element, owner, page, group, LayoutElementType.Map )
        {
            // Kartenzustand, wie CreateXml ihn schreibt; fehlende Attribute lassen die Vorgaben stehen.
            string projection = XmlTools.GetStringAttribute( element, "projection", "" );
            // A missing or empty projection attribute leaves _projection at the value it already
            // holds.
            if( projection != "" )
                _projection = Backend.CreateProjection_Static( XmlTools.ConvertProjectionCode( projection ) );
            if( element.HasAttribute( "centralPoint" ) )
                _centralPoint = XmlTools.ConvertPoint( element.GetAttribute( "centralPoint" ) );
            _scale = XmlTools.ParseFloatAttribute( element, "scale", _scale );
            _rotationAngle = XmlTools.ParseFloatAttribute( element, "rotationAngle", _rotationAngle );
            _tiltAngle = XmlTools.ParseFloatAttribute( element, "tiltAngle", _tiltAngle );
            _tiltAxisAngle = XmlTools.ParseFloatAttribute( element, "tiltAxisAngle", _tiltAxisAngle );
            _backgroundScaleFactor = XmlTools.ParseFloatAttribute( element, "backgroundScaleFactor", _backgroundScaleFactor );
            _autoAdjustProjection = XmlTools.ParseBooleanAttribute( element, "autoAdjustProjection", _autoAdjustProjection );
            // Only child elements named mapItemGroup and grid are read, and everything else is
            // ignored. If several mapItemGroup elements are present, the last one replaces the
            // earlier groups.
            foreach( XmlNode node in element.ChildNodes )
            {
                XmlElement el = node as XmlElement;
                if( el != null && el.Name == "mapItemGroup" )
                    _rootGroup = new MapItemGroup( el, this, null, additionalBlockStream, keyRewriteTable, progressCallback, pathQueue );
                else if( el != null && el.Name == "grid" )
                {
                    // The two grid flags fall back to false when their attribute is missing.
                    // Spacing and label style instead keep their current values.
                    _grid.Active = XmlTools.ParseBooleanAttribute( el, "active", false );
                    _grid.ApproximateSpacing = XmlTools.ParseIntAttribute( el, "approximateSpacing", _grid.ApproximateSpacing );
                    _grid.LabelActive = XmlTools.ParseBooleanAttribute( el, "labelActive", false );
                    _grid.LabelStyle = XmlTools.ParseEnumAttribute( el, "labelStyle", _grid.LabelStyle );
                    foreach( XmlNode child in el.ChildNodes )
                    {
                        // Only pen and font children are read, and each replaces the grid's
                        // current pen or font. The cast assumes a node with one of these names is
                        // an element.
                        if( child.Name == "pen" )
                            _grid.Pen = XmlTools.ParsePenElement( (XmlElement)child );
                        else if( child.Name == "font" )
                            _grid.Font = XmlTools.ParseFontElement( (XmlElement)child );
                    }
                }
            }
            // A document without a mapItemGroup element yields an empty map, built the same way as
            // in the new-map constructor.
            if( _rootGroup == null )
                _rootGroup = new MapItemGroup( -1, null, this, null );
            FinishLoadedLayers();
        }

        /// <summary>
        /// Die Renderer der geladenen Kartenebenen übernehmen ihre Abhängigkeiten (Ereignisse, die
        /// das Neuzeichnen nach einer Formatänderung anstoßen), wie beim Einfügen einer Ebene.
        /// </summary>
        private void FinishLoadedLayers()
        {
            // FinishInit is called with null for each layer that MapLayers yields, in that order.
            foreach( MapLayer ml in MapLayers )
                ml.FinishInit( null );
        }
        #endregion

        // A map reports its own key: pasted or duplicated elements map it to the copy's key, which the copied scale bars and north arrows take.
        internal override void CollectMapKeys(List<int> result) { result.Add(Key); }

        #region Freigabe
        /// <summary>
        /// Gibt mit der Karte ihre Kartenebenen und Hintergrundkarten frei; sie melden sich dabei beim EventHub ab.
        /// </summary>
        protected internal override void Dispose()
        {
            // Only the first call disposes the root group. The base Dispose runs on every call.
            if( !_disposed )
                _rootGroup.Dispose();
            base.Dispose();
        }

        protected internal override void DisposeWithoutRevert()
        {
            // Same guard as Dispose, but the root group is released through DisposeWithoutRevert.
            if( !_disposed )
                _rootGroup.DisposeWithoutRevert();
            base.DisposeWithoutRevert();
        }
        #endregion

        #region Speichern
        /// <summary>
        /// Schreibt den Kartenzustand und die Kartenebenen, wie der Xml-Konstruktor sie liest.
        /// </summary>
        internal override XmlElement CreateXml( XmlDocument xmlDoc, bool saveBlocks, Renderers.ObjectRenderer objRenderer, LayoutExportCoverage coverage, Dictionary<IBackendRenderer, object> rendererHints )
        {
            // The base class writes the common element attributes, and the map adds its own. The
            // names must match those the XML constructor reads, or saved values fall back to
            // defaults on loading.
            XmlElement res = base.CreateXml( xmlDoc, saveBlocks, objRenderer, coverage, rendererHints );
            // Requires a projection to be set, because its code is read without a null check.
            res.SetAttribute( "projection", XmlTools.ConvertProjectionCode( _projection.ProjectionCode ) );
            res.SetAttribute( "centralPoint", XmlTools.ConvertPoint( _centralPoint ) );
            res.SetAttribute( "scale", XmlTools.Format( _scale ) );
            res.SetAttribute( "rotationAngle", XmlTools.Format( _rotationAngle ) );
            res.SetAttribute( "tiltAngle", XmlTools.Format( _tiltAngle ) );
            res.SetAttribute( "tiltAxisAngle", XmlTools.Format( _tiltAxisAngle ) );
            res.SetAttribute( "backgroundScaleFactor", XmlTools.Format( _backgroundScaleFactor ) );
            res.SetAttribute( "autoAdjustProjection", XmlTools.Format( _autoAdjustProjection ) );
            // The grid element is written even when the grid is inactive, so pen, font, spacing
            // and style survive a round trip.
            XmlElement grid = xmlDoc.CreateElement( "grid" );
            grid.SetAttribute( "active", XmlTools.Format( _grid.Active ) );
            grid.SetAttribute( "approximateSpacing", XmlTools.Format( _grid.ApproximateSpacing ) );
            grid.SetAttribute( "labelActive", XmlTools.Format( _grid.LabelActive ) );
            grid.SetAttribute( "labelStyle", _grid.LabelStyle.ToString() );
            grid.AppendChild( XmlTools.CreatePenElement( xmlDoc, "pen", _grid.Pen ) );
            grid.AppendChild( XmlTools.CreateFontElement( xmlDoc, "font", _grid.Font ) );
            res.AppendChild( grid );
            res.AppendChild( _rootGroup.CreateXml( xmlDoc, saveBlocks, rendererHints ) );
            return res;
        }
        #endregion

        #region Zeichnen
        /// <summary>
        /// Alle Renderer, die beim Maßstab scale gezeichnet werden, in Zeichenreihenfolge, jeweils
        /// mit dem Mixin der Kartenebene (oder null). Beschriftungen mit LabelsOnTop folgen nach
        /// allen Kartenebenen. Mit includeHidden zählen auch unsichtbare Kartenebenen.
        /// </summary>
        internal List<KeyValuePair<IBackendRenderer, MapMixin>> AllDrawnRenderers( float scale, bool includeHidden )
        {
            // Ordinary labels go into result right after their layer's active renderer. Labels
            // with LabelsOnTop wait in topLabels and are appended after every layer, so they end
            // up last in the drawing order.
            List<KeyValuePair<IBackendRenderer, MapMixin>> result = new List<KeyValuePair<IBackendRenderer, MapMixin>>();
            List<KeyValuePair<IBackendRenderer, MapMixin>> topLabels = new List<KeyValuePair<IBackendRenderer, MapMixin>>();
            foreach( KeyValuePair<MapLayer, MapMixin> kvp in AllMapLayers )
            {
                MapLayer ml = kvp.Key;
                // Die Kartenebenen der Hintergrundkarte (mit Mixin) gelten beim durch BackgroundScaleFactor geteilten Maßstab.
                float layerScale = kvp.Value != null ? scale / _backgroundScaleFactor : scale;
                // A layer that fails its visibility test contributes neither its active renderer
                // nor its label renderer.
                if( !includeHidden && !ml.CurrentlyVisible( layerScale ) )
                    continue;
                // A layer without an active renderer can still contribute its label renderer
                // below.
                IBackendRenderer active = (IBackendRenderer)ml.ActiveRenderer;
                if( active != null )
                    result.Add( new KeyValuePair<IBackendRenderer, MapMixin>( active, kvp.Value ) );

                IBackendRenderer label = (IBackendRenderer)ml.LabelRenderer;
                if( label == null )
                    continue;
                // Eine Grenze 0 gilt nicht; Minimum einschließlich, Maximum ausschließlich.
                VisibilityScaleBounds bounds = ml.VisibilityScaleBounds;
                // Example: with MinimumLabelScale 10000 and MaximumLabelScale 100000, labels show
                // at 50000 but are skipped at 5000 and at exactly 100000. With includeHidden these
                // bounds are not checked.
                if( !includeHidden
                    && ( ( bounds.MinimumLabelScale > 0f && bounds.MinimumLabelScale > layerScale )
                      || ( bounds.MaximumLabelScale > 0f && bounds.MaximumLabelScale <= layerScale ) ) )
                    continue;
                if( ml.LabelsOnTop )
                    topLabels.Add( new KeyValuePair<IBackendRenderer, MapMixin>( label, kvp.Value ) );
                else
                    result.Add( new KeyValuePair<IBackendRenderer, MapMixin>( label, kvp.Value ) );
            }
            // Labels on top end up behind every active renderer and every ordinary label in the
            // list, so they are drawn last.
            result.AddRange( topLabels );
            return result;
        }

        protected internal override void Draw( DrawManager drawManager, DrawManagerBuffer dmBuffer, RECTANGLE clipBox,
            LayoutDisplayContext dc, bool directDraw, bool drawInteractiveExtras, Page activePage )
        {
            // Rahmen mit Schatten, dann der Karteninhalt im Kartenrechteck, zuletzt nochmals der
            // Umriss, damit der Inhalt den Rand nicht überdeckt.
            drawManager.ClearObject( dmBuffer );
            // First pass: one brush, one pen and one shadow slot, all for the element's frame box.
            drawManager.LayerType = LayerType.Polygon;
            drawManager.InitBrushes( 1 );
            drawManager.SetupBrush( 0, _brush );
            drawManager.InitPens( 1 );
            drawManager.SetupPen( 0, _pen );
            drawManager.InitShadows( 1 );
            drawManager.SetupShadow( 0, _shadow );
            drawManager.AddLayoutBox( EffectiveRectangle, dmBuffer );
            drawManager.EndPart( dmBuffer );
            drawManager.DrawObjectShadow( 0, 0, 0, dmBuffer );
            drawManager.DrawObject( -1, -1, 0, dmBuffer );

            // From here until ClearInternalLayoutClip, drawing is clipped to the map rectangle and
            // uses the map's projection and transformation.
            BoundingBox geoBox = BeginMapContent( drawManager );
            int safeGeoDistance = SafeGeoDistance( dc );

            // Only renderers visible at the current _scale are passed; hidden layers are excluded.
            // The last two arguments are directDraw and its negation.
            Backend.DrawCache.Process( drawManager, dmBuffer, this, AllDrawnRenderers( _scale, false ).ToArray(),
                geoBox, safeGeoDistance, directDraw, !directDraw );
            ( (Backend)_owner.Project.Backend ).FireCosmeticDraw( this, geoBox, drawManager, dmBuffer, safeGeoDistance );
            FireAdditionalDraw( geoBox, drawManager, dmBuffer, safeGeoDistance );
            if( _grid.Active )
                DrawGrid( drawManager, dmBuffer, geoBox );
            // The clip is cleared before the second pass, which sets up only a pen and draws the
            // outline over the content.
            drawManager.ClearInternalLayoutClip();

            drawManager.ClearObject( dmBuffer );
            drawManager.LayerType = LayerType.Polygon;
            drawManager.InitPens( 1 );
            drawManager.SetupPen( 0, _pen );
            drawManager.AddLayoutBox( EffectiveRectangle, dmBuffer );
            drawManager.EndPart( dmBuffer );
            drawManager.DrawObject( 0, -1, -1, dmBuffer );
        }

        /// <summary>
        /// Clips the draw manager to the map and gives it the map's projection and transformation;
        /// returns the geographic box the map shows.
        /// </summary>
        private BoundingBox BeginMapContent( DrawManager drawManager )
        {
            // The effective rectangle serves as both the clip and the map rectangle, and the
            // central point becomes the reference point for drawing.
            drawManager.SetInternalLayoutClip( EffectiveRectangle );
            drawManager.EffectiveMapRectangle = EffectiveRectangle;
            drawManager.Projection = Projection;
            drawManager.Transformation = Transformation;
            drawManager.ReferencePoint = CentralPoint;

            RECTANGLE r = EffectiveRectangle;
            // The layout rectangle is taken backward through the transformation and then
            // unprojected. The result is the geographic extent visible in the map, which renderers
            // use to limit what they draw.
            RectF layoutBox = Transformation.ApplyBackward( new RectF( r.Left, r.Top, r.Right, r.Bottom ), true );
            return Projection.Unproject( layoutBox );
        }

        /// <summary>
        /// The selected objects of those given work layers that belong to this map, drawn by their
        /// active renderers in the map's clip, projection and transformation (Page's selection overlay).
        /// </summary>
        protected internal override void DrawSelection( DrawManager drawManager, DrawManagerBuffer dmBuffer, RECTANGLE clipBox,
            LayoutDisplayContext dc, IMapLayer[] workLayers, bool toggle )
        {
            BoundingBox geoBox = BeginMapContent( drawManager );
            int safeGeoDistance = SafeGeoDistance( dc );
            // Layers that belong to another map are skipped. A cancelled draw manager stops the
            // loop, but the clip is still cleared after it.
            foreach( IMapLayer ml in workLayers )
            {
                if( drawManager.Cancelled )
                    break;
                if( ml.Map != this )
                    continue;
                // SkinItem is set to the layer before its renderer draws the selection.
                drawManager.SkinItem = ml;
                ( (IBackendRenderer)ml.ActiveRenderer ).DrawSelection( geoBox, drawManager, dmBuffer, safeGeoDistance, toggle );
            }
            drawManager.ClearInternalLayoutClip();
        }

        /// <summary>
        /// Im PDF steht dasselbe Bild wie am Bildschirm, in der Auflösung des PDF gerendert.
        /// </summary>
        protected internal override void DrawPdf( Infragistics.Documents.Reports.Graphics.IGraphics igraphics, Page activePage, int mapDpi, FileBuffer fileBuffer, EventProgressParam epp )
        {
            // Fires one progress step per map. If that cancels the export, the bitmap is not
            // rendered and the progress value is not advanced.
            epp.FireStep();
            if( epp.Cancelled ) { return; }
            epp.Progress.Value += 1;
            DrawPdfBitmap( igraphics, activePage, mapDpi, fileBuffer, epp );
        }
        #endregion

        #region Memento
        public override IMemento CreateMemento()
        {
            // Cloning the pen and turning the bookmarks into an array means that later edits to
            // the live pen object or to the bookmark list do not alter this snapshot.
            Memento mem = new Memento
            {
                Brush = this._brush,
                Pen = this._pen.Clone(),
                Shadow = this._shadow,
                Position = this._rect,
                Group = this._group,
                Hyperlink = this._hyperlink,
                Projection = _projection,
                CentralPoint = _centralPoint,
                Scale = _scale,
                RotationAngle = _rotationAngle,
                TiltAngle = _tiltAngle,
                TiltAxisAngle = _tiltAxisAngle,
                BackgroundScaleFactor = _backgroundScaleFactor,
                AutoAdjustProjection = _autoAdjustProjection,
                Grid = _grid,
                WorkLayer = _workLayer,
                Bookmarks = _bookmarks.ToArray()
            };
            return mem;
        }

        public override void RestoreState( IMemento memento )
        {
            // The memento must come from a Map's CreateMemento, otherwise the cast throws.
            Memento mem = (Memento)memento;
            _brush = mem.Brush;
            _pen = mem.Pen;
            _shadow = mem.Shadow;
            _rect = mem.Position;
            _group = mem.Group;
            _hyperlink = mem.Hyperlink;
            _projection = mem.Projection;
            // an undone or redone view (the first layer's fit) is told as a zoom once the undo is through, as the fit was
            if( ( _centralPoint != mem.CentralPoint || _scale != mem.Scale ) && Backend.CurrentTransaction != null )
                Backend.CurrentTransaction.QueueAction( delegate { FireChanged( LayoutElementChangeTypes.ZoomRect, false ); } );
            // The view is overwritten only after the comparison above, which needs the old central
            // point and scale to decide whether to queue the zoom notification.
            _centralPoint = mem.CentralPoint;
            _scale = mem.Scale;
            _rotationAngle = mem.RotationAngle;
            _tiltAngle = mem.TiltAngle;
            _tiltAxisAngle = mem.TiltAxisAngle;
            _backgroundScaleFactor = mem.BackgroundScaleFactor;
            _autoAdjustProjection = mem.AutoAdjustProjection;
            _grid = mem.Grid;
            _workLayer = mem.WorkLayer;
            // A fresh list is built from the array, so later bookmark edits leave the memento
            // intact and it can be restored more than once.
            _bookmarks = new List<MapBookmark>( mem.Bookmarks );
        }
        #endregion
    }
}
