using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
    public partial class Map : FilledLayoutElement, IMap
    {
        #region Attribute
        internal MapItemGroup _rootGroup;                                   // Wurzel der Kartenebenen und Gruppen
        private List<MapLayer> _removedLayers = new List<MapLayer>();      // entfernte Kartenebenen (für Undo und Referenzzählung)
        private List<MapLegendElement> _connectedLegends = new List<MapLegendElement>();
        // a new map has its grid off, with the default pen and font to draw it when it is turned on
        private MapGridDescription _grid = new MapGridDescription { Pen = PenDescription.CreateDefault(), Font = FontDescription.CreateDefault(), ApproximateSpacing = 100 };
        private IProjection _projection = Backend.CreateDefaultProjection_Static();
        private Point _centralPoint;                                        // Mittelpunkt der Karte (geo)
        private float _scale = 100000f;                                     // Maßstab 1:_scale
        private float _rotationAngle;                                       // Winkel in Grad
        private float _tiltAngle;
        private float _tiltAxisAngle;
        private float _backgroundScaleFactor = 1f;
        private bool _autoAdjustProjection;
        private MapLayer _workLayer;
        // die mit UserToDefault gemerkte Standardansicht
        private Point _defaultCentralPoint;
        private float _defaultScale = 100000f;
        private float _defaultRotationAngle;
        private float _defaultTiltAngle;
        private float _defaultTiltAxisAngle;
        private Stack<KeyValuePair<Point, float>> _zoomStack = new Stack<KeyValuePair<Point, float>>(); // frühere Ansichten (Mittelpunkt, Maßstab)
        #endregion

        /// <summary>
        /// Zusätzliche (kosmetische) Zeichnung nach den Kartenebenen.
        /// </summary>
        public event CosmeticDrawCallback AdditionalDraw;

        internal bool HasAdditionalDraw
        {
            get { return AdditionalDraw != null; }
        }

        internal void FireAdditionalDraw( BoundingBox geoBox, DrawManager dm, DrawManagerBuffer dmBuffer, int safeGeoDistance )
        {
            CosmeticDrawCallback handler = AdditionalDraw;
            if( handler != null )
                handler( this, geoBox, dm, dmBuffer, safeGeoDistance );
        }

        /// <summary>
        /// Das Layout, zu dem die Karte gehört (null, falls sie auf der Zwischenablage liegt).
        /// </summary>
        public new Layout Layout
        {
            get { return _owner as Layout; }
        }

        #region Gruppen und Kartenebenen
        public IMapItemGroup RootGroup
        {
            get { return _rootGroup; }
        }

        internal List<MapLayer> RemovedLayers
        {
            get { return _removedLayers; }
        }

        internal void AddRemovedLayer( MapLayer ml )
        {
            if( !_removedLayers.Contains( ml ) )
                _removedLayers.Add( ml );
        }

        internal List<MapLegendElement> ConnectedLegends
        {
            get { return _connectedLegends; }
        }

        /// <summary>
        /// Die Elemente der obersten Ebene der Karte.
        /// </summary>
        public IList<IMapItem> MapItems
        {
            get
            {
                if( _disposed )
                    throw new ObjectDisposedException( MethodBase.GetCurrentMethod().DeclaringType.FullName );
                return _rootGroup == null ? new List<IMapItem>() : _rootGroup.Items;
            }
        }

        /// <summary>
        /// Alle Kartenebenen dieser Karte in Z-Reihenfolge (ohne die der Mixins).
        /// </summary>
        public IList MapLayers
        {
            get
            {
                if( _disposed )
                    throw new ObjectDisposedException( MethodBase.GetCurrentMethod().DeclaringType.FullName );
                List<IMapLayer> result = new List<IMapLayer>();
                if( _rootGroup != null )
                    _rootGroup.CollectMapLayers( result, false );
                return result;
            }
        }

        public int MapLayerCount
        {
            get { return MapLayers.Count; }
        }

        /// <summary>
        /// Alle Kartenebenen einschließlich der aus Mixins, jeweils mit dem Mixin (oder null).
        /// </summary>
        internal List<KeyValuePair<MapLayer, MapMixin>> AllMapLayers
        {
            get
            {
                List<KeyValuePair<MapLayer, MapMixin>> result = new List<KeyValuePair<MapLayer, MapMixin>>();
                if( _rootGroup != null )
                    _rootGroup.CollectMapLayers( result, null );
                return result;
            }
        }

        internal bool HasLayers()
        {
            return _rootGroup != null && _rootGroup.HasLayers();
        }

        internal bool HasMixins()
        {
            return _rootGroup != null && _rootGroup.HasMixins();
        }

        internal void CollectMapItemKeys( List<int> miList, bool includeGroups )
        {
            if( _rootGroup != null )
                _rootGroup.CollectMapItemKeys( miList, includeGroups );
        }

        internal MapItem GetItemByKey( int mapItemKey )
        {
            return _rootGroup == null ? null : _rootGroup.GetItemByKey( mapItemKey );
        }

        public IMapLayer WorkLayer
        {
            get
            {
                if( _workLayer != null && !MapLayers.Contains( _workLayer ) )
                    _workLayer = null;
                return _workLayer;
            }
            set { _workLayer = (MapLayer)value; }
        }

        [Obsolete( "Set WorkLayer instead" )]
        public int WorkLayerIndex
        {
            get
            {
                IMapLayer wl = WorkLayer;
                return wl == null ? -1 : MapLayers.IndexOf( wl );
            }
            set
            {
                IList layers = MapLayers;
                _workLayer = ( value >= 0 && value < layers.Count ) ? (MapLayer)layers[ value ] : null;
            }
        }
        #endregion

        #region Legenden, Maßstäbe und Nordpfeile
        public void Connect( IMapLegendElement legend )
        {
            Connect( (MapLegendElement)legend );
        }

        internal void Connect( MapLegendElement legend )
        {
            if( _connectedLegends.Contains( legend ) )
                return;
            _connectedLegends.Add( legend );
            legend.Connect( this );
        }

        internal void Connect( MapAccessoryElement element )
        {
            element.Connect( this );
        }

        internal void Disconnect( MapLegendElement legend, Transaction ta )
        {
            if( ta != null )
                ta.SaveObjectMemento( this );
            _connectedLegends.Remove( legend );
        }
        #endregion

        #region Ansicht
        public IProjection Projection
        {
            get { return _projection; }
            set
            {
                if( _disposed )
                    throw new ObjectDisposedException( MethodBase.GetCurrentMethod().DeclaringType.FullName );
                Transaction trans = _owner.StartAndGetTransaction( "TA_SetProjection" );
                try
                {
                    _owner.WriteLock( trans );
                    EventHub.FireEvent( trans, this, EventHub.EventType.ProjectionChanged, false );
                    trans.SaveObjectMemento( this );
                    _projection = value;
                    EventHub.FireEvent( trans, this, EventHub.EventType.ProjectionChanged, true );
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

        public bool AutoAdjustProjection
        {
            get { return _autoAdjustProjection; }
            set { _autoAdjustProjection = value; }
        }

        public Point CentralPoint
        {
            get { return _centralPoint; }
            set { _centralPoint = value; }
        }

        /// <summary>
        /// Der Maßstab als Nenner (1:Scale) am Mittelpunkt der Karte.
        /// </summary>
        public float Scale
        {
            get { return _scale; }
            set
            {
                if( !( value > 0f ) || float.IsInfinity( value ) )
                    throw new ArgumentOutOfRangeException( "value" );
                _scale = value;
            }
        }

        /// <summary>
        /// Layouteinheiten je logischer (projizierter) Einheit; ein größerer Wert zeigt die Karte größer.
        /// </summary>
        public float ZoomFactor
        {
            get { return (float)Transformation.XScaleFactor; }
            set
            {
                float current = ZoomFactor;
                if( value > 0f && current > 0f )
                    Scale = _scale * current / value;
            }
        }

        public float RotationAngle
        {
            get { return _rotationAngle; }
            set { _rotationAngle = value; }
        }

        public float TiltAngle
        {
            get { return _tiltAngle; }
            set { _tiltAngle = value; }
        }

        public float TiltAxisAngle
        {
            get { return _tiltAxisAngle; }
            set { _tiltAxisAngle = value; }
        }

        public float BackgroundScaleFactor
        {
            get { return _backgroundScaleFactor; }
            set
            {
                if( _backgroundScaleFactor == value )
                    return;
                Transaction trans = _owner.StartAndGetTransaction( "TA_ChangeBackgroundScaleFactor" );
                try
                {
                    // Die Schreibsperre bricht die noch beim alten Faktor gezeichneten Kacheln ab.
                    _owner.WriteLock( trans );
                    EventHub.FireEvent( trans, this, EventHub.EventType.ScaleFactorChanged, false );
                    trans.SaveObjectMemento( this );
                    _backgroundScaleFactor = value;
                    EventHub.FireEvent( trans, this, EventHub.EventType.ScaleFactorChanged, true );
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
        /// Das Rechteck (Layout), in das die Karte gezeichnet wird: im Nur-Karte-Modus des Layouts
        /// dessen erweitertes Kartenrechteck, sobald das Layout-Fenster es gesetzt hat (es beginnt
        /// leer), sonst das eigene.
        /// </summary>
        internal RECTANGLE EffectiveRectangle
        {
            get
            {
                Layout layout = _owner as Layout;
                if( layout == null || layout.MapOnlyMap != this )
                    return _rect;
                RECTANGLE extended = layout.ExtendedMapRectangle;
                return extended.AbsWidth > 0 && extended.AbsHeight > 0 ? extended : _rect;
            }
        }

        /// <summary>
        /// A change of the map (its grid, projection, perspective) redraws all it is drawn into:
        /// in map-only mode the extended map rectangle, larger than its own.
        /// </summary>
        protected override void HandleMyEvents( Transaction ta, object sender, EventHub.EventType type, bool postEvent, params object[] args )
        {
            base.HandleMyEvents( ta, sender, type, postEvent, args );
            // Nach einem anderen Hintergrundfaktor (auch durch Rückgängig) gelten die Hintergrundebenen bei einem anderen Maßstab.
            if( sender == this && postEvent && ( type == EventHub.EventType.MapLayersChanged || type == EventHub.EventType.ScaleFactorChanged ) )
                Backend.DrawCache.Invalidate( this );
            if( sender == this && !_disposed && _owner is Layout && _owner.IsOpen && !Deleted )
                _page.AddRedrawRectangle( EffectiveRectangle, true );
        }

        /// <summary>
        /// Geo nach Ansicht: Mittelpunkt auf die Mitte des Kartenrechtecks, Maßstab nach Scale,
        /// gedreht und gekippt (Winkel in Grad).
        /// </summary>
        public Transformation Transformation
        {
            get
            {
                RECTANGLE rect = EffectiveRectangle;
                IProjection projection = Projection;
                PointF center = projection == null ? new PointF( _centralPoint.X, _centralPoint.Y ) : projection.Project( _centralPoint );
                double factor = LayoutUnitsPerLogicalUnit( projection, _centralPoint, _scale );
                PointF postShift = new PointF( 0.5f * ( rect.Left + rect.Right ), 0.5f * ( rect.Top + rect.Bottom ) );
                double distance = 2.0 * Math.Max( Math.Max( rect.AbsWidth, rect.AbsHeight ), 1 );
                return new Transformation( new PointF( -center.X, -center.Y ), factor, factor,
                    _rotationAngle * Math.PI / 180.0, _tiltAngle * Math.PI / 180.0, _tiltAxisAngle * Math.PI / 180.0,
                    postShift, distance );
            }
        }

        // Messstrecke (Geo-Einheiten) zur Bestimmung des Maßstabs nahe einem Punkt
        private const int ScaleProbe = 10000;

        /// <summary>
        /// Layouteinheiten je logischer Einheit, damit am Punkt refPoint der Maßstab 1:scale gilt.
        /// </summary>
        private static double LayoutUnitsPerLogicalUnit( IProjection projection, Point refPoint, double scale )
        {
            double logical, real;
            MeasureProbe( projection, refPoint, out logical, out real );
            if( logical <= 0 || real <= 0 || scale <= 0 )
                return 1.0;
            return real / scale / logical;
        }

        // Länge einer kurzen Nord-Süd-Strecke am Punkt: logisch (projiziert) und in der Natur (Layouteinheiten)
        private static void MeasureProbe( IProjection projection, Point refPoint, out double logical, out double real )
        {
            int dy = refPoint.Y > 0 ? -ScaleProbe : ScaleProbe;
            Point p2 = new Point( refPoint.X, refPoint.Y + dy );
            real = UnitConverter.MmToLayoutUnits( GeometryTools.GeoDistance( refPoint, p2 ) * 1000000.0 );
            if( projection == null )
            {
                logical = ScaleProbe;
                return;
            }
            PointF a = projection.Project( refPoint );
            PointF b = projection.Project( p2 );
            logical = Math.Sqrt( (double)( b.X - a.X ) * ( b.X - a.X ) + (double)( b.Y - a.Y ) * ( b.Y - a.Y ) );
        }

        /// <summary>
        /// Der Maßstab (Nenner) am Punkt refPoint für die gegebene Projektion und Transformation.
        /// </summary>
        internal static float CalcScale( IProjection projection, Transformation transformation, Point refPoint, IMapItem skinItem, MapLayer mapLayer )
        {
            double logical, real;
            MeasureProbe( projection, refPoint, out logical, out real );
            double layout = logical * transformation.XScaleFactor;
            if( layout <= 0 )
                return float.MaxValue;
            return (float)( real / layout );
        }

        public void SetZoomRectangle( RECTANGLE layoutRect )
        {
            if( _disposed )
                throw new ObjectDisposedException( MethodBase.GetCurrentMethod().DeclaringType.FullName );
            if( layoutRect.AbsWidth == 0 || layoutRect.AbsHeight == 0 )
                return;
            _zoomStack.Push( new KeyValuePair<Point, float>( _centralPoint, _scale ) );
            ZoomToRectangle( layoutRect );
        }

        private void ZoomToRectangle( RECTANGLE layoutRect )
        {
            if( layoutRect.AbsWidth == 0 || layoutRect.AbsHeight == 0 )
                return;
            RECTANGLE rect = EffectiveRectangle;
            bool valid;
            Point center = LayoutToGeo( new Point( ( layoutRect.Left + layoutRect.Right ) / 2, ( layoutRect.Top + layoutRect.Bottom ) / 2 ), out valid );
            if( !valid )
                return;
            double ratio = Math.Min( (double)rect.AbsWidth / layoutRect.AbsWidth, (double)rect.AbsHeight / layoutRect.AbsHeight );
            _centralPoint = center;
            Scale = (float)( _scale / ratio );
        }

        /// <summary>
        /// Passt Mittelpunkt und Maßstab an, so dass alle sichtbaren Kartenebenen ins Rechteck passen.
        /// </summary>
        public void FitInAll()
        {
            if( _disposed )
                throw new ObjectDisposedException( MethodBase.GetCurrentMethod().DeclaringType.FullName );
            // The map's extent counts polygon layers only; the map's own visible layers of any type join it,
            // and their symbols and pens (the renderers' draw offsets) and the labels beyond their objects
            // (as the label renderer measures them, in Layout) are given room inside the map's frame, and
            // beyond that the width of the active map's hatched frame (019 LayoutControl: 6 pixels, 159
            // Layout units at 96 dpi), so that they stay clear of it.
            RectF extent = GetMaxMapExtent();
            RECTANGLE room = new RECTANGLE();
            // the label renderer reads in a transaction of the map's owner, as in FitInLayers
            Transaction trans = _owner.StartAndGetTransaction( null );
            try
            {
                _owner.ReadLock( trans );
                foreach( MapLayer ml in MapLayers )
                    if( ml.Visible )
                    {
                        RectF box = ml.GetLayerMapBox( Projection );
                        extent = extent.CombineL( box );
                        room = room.CombineL( ml.DrawBuffer( null ) );
                        if( ml.LabelRenderer == null )
                            continue;
                        RectF labels = ( (IBackendRenderer)ml.LabelRenderer ).GetFitRectangle( false, ml, null, null );
                        box = Transformation.ApplyForward( box, true );
                        if( labels.Right >= labels.Left )
                            room = room.CombineL( new RECTANGLE( (int)Math.Floor( labels.Left - box.Left ), (int)Math.Ceiling( labels.Top - box.Top ),
                                (int)Math.Ceiling( labels.Right - box.Right ), (int)Math.Floor( labels.Bottom - box.Bottom ) ) );
                    }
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
            FitToLogicalRectangle( extent, new RECTANGLE( room.Left - 159, room.Top + 159, room.Right + 159, room.Bottom - 159 ) );
        }

        // Mittelpunkt und Maßstab so, dass das logische Rechteck (Top oben) ins Kartenrechteck passt;
        // room (Layout, wie GetMaxDrawOffset) bleibt an jeder Seite frei, mit dem größeren Überstand beider Seiten
        private void FitToLogicalRectangle( RectF extent, RECTANGLE room = default( RECTANGLE ) )
        {
            IProjection projection = Projection;
            // An extent without width or height (a point, a north-south street) is centred; the
            // side it has decides the scale, and a point keeps the scale.
            if( projection == null || !( extent.Right >= extent.Left ) || !( extent.Top >= extent.Bottom ) )
                return;
            PointF mid = new PointF( 0.5f * ( extent.Left + extent.Right ), 0.5f * ( extent.Top + extent.Bottom ) );
            if( !projection.CanUnproject( mid ) )
                return;
            _centralPoint = projection.Unproject( mid );
            RECTANGLE rect = EffectiveRectangle;
            double wanted = Math.Min( ( rect.AbsWidth - 2 * Math.Max( room.Right, -room.Left ) ) / (double)extent.AbsWidth,
                ( rect.AbsHeight - 2 * Math.Max( room.Top, -room.Bottom ) ) / (double)extent.AbsHeight );
            double current = LayoutUnitsPerLogicalUnit( projection, _centralPoint, _scale );
            if( wanted > 0 && !double.IsInfinity( wanted ) && current > 0 )
                Scale = (float)( _scale * current / wanted );
        }

        /// <summary>
        /// Merkt die aktuelle Ansicht als Standardansicht der Karte.
        /// </summary>
        internal void UserToDefault()
        {
            _defaultCentralPoint = _centralPoint;
            _defaultScale = _scale;
            _defaultRotationAngle = _rotationAngle;
            _defaultTiltAngle = _tiltAngle;
            _defaultTiltAxisAngle = _tiltAxisAngle;
        }
        #endregion

        #region Koordinaten
        public Point GeoToLayout( Point geoPoint, out bool coordValid )
        {
            return GeoToLayout( Projection, Transformation, geoPoint, out coordValid );
        }

        internal static Point GeoToLayout( IProjection projection, Transformation transformation, Point geoPoint, out bool coordValid )
        {
            coordValid = projection.CanProject( geoPoint );
            if( !coordValid )
                return new Point( 0, 0 );
            PointF p = transformation.ApplyForward( projection.Project( geoPoint ) );
            coordValid = !float.IsNaN( p.X ) && !float.IsNaN( p.Y ) && !float.IsInfinity( p.X ) && !float.IsInfinity( p.Y );
            return coordValid ? new Point( (int)Math.Round( p.X ), (int)Math.Round( p.Y ) ) : new Point( 0, 0 );
        }

        public Point[] GeoToLayout( Point[] geoPoints )
        {
            IProjection projection = Projection;
            Transformation transformation = Transformation;
            Point[] result = new Point[ geoPoints.Length ];
            bool valid;
            for( int i = 0; i < geoPoints.Length; i++ )
                result[ i ] = GeoToLayout( projection, transformation, geoPoints[ i ], out valid );
            return result;
        }

        public RECTANGLE GeoToLayout( BoundingBox box )
        {
            RectF logical = Projection.Project( box );
            return new RECTANGLE( Transformation.ApplyForward( logical, true ) );
        }

        /// <summary>
        /// Eine Länge in logischen (projizierten) Einheiten in Layouteinheiten.
        /// </summary>
        public double GeoToLayout( double geoUnits )
        {
            return GeoToLayout( Transformation, geoUnits );
        }

        internal static double GeoToLayout( Transformation transformation, double geoUnits )
        {
            return geoUnits * transformation.XScaleFactor;
        }

        public Point LayoutToGeo( Point layoutPoint, out bool coordValid )
        {
            return LayoutToGeo( Projection, Transformation, layoutPoint, out coordValid );
        }

        internal static Point LayoutToGeo( IProjection projection, Transformation transformation, Point layoutPoint, out bool coordValid )
        {
            PointF p = transformation.ApplyBackward( new PointF( layoutPoint.X, layoutPoint.Y ) );
            coordValid = !float.IsNaN( p.X ) && !float.IsNaN( p.Y ) && projection.CanUnproject( p );
            return coordValid ? projection.Unproject( p ) : new Point( 0, 0 );
        }

        public Point[] LayoutToGeo( Point[] layoutPoints )
        {
            IProjection projection = Projection;
            Transformation transformation = Transformation;
            Point[] result = new Point[ layoutPoints.Length ];
            bool valid;
            for( int i = 0; i < layoutPoints.Length; i++ )
                result[ i ] = LayoutToGeo( projection, transformation, layoutPoints[ i ], out valid );
            return result;
        }

        public double LayoutToGeo( double layoutUnits )
        {
            return LayoutToGeo( Transformation, layoutUnits );
        }

        internal static double LayoutToGeo( Transformation transformation, double layoutUnits )
        {
            return layoutUnits / transformation.XScaleFactor;
        }
        #endregion

        #region Zeichnen
        /// <summary>
        /// Eine Karte gehört zu einer Seite und ist nie Objekt einer Objektebene.
        /// </summary>
        protected internal override void ObjLayer_Draw( DrawManager drawManager, DrawManagerBuffer dmBuffer, LayoutDisplayContext dc, MapLayer ml )
        {
        }

        protected internal override void ObjLayer_DrawIndex( DrawManager drawManager, DrawManagerBuffer dmBuffer, LayoutDisplayContext dc, MapLayer ml, int id )
        {
        }

        protected internal override bool ObjLayer_IsInsideRegion( DrawManager drawManager, DrawManagerBuffer dmBuffer, LayoutDisplayContext dc, MapLayer ml )
        {
            return false;
        }

        /// <summary>
        /// Ob der Zeichenpuffer der Karte noch im Hintergrund zeichnet.
        /// </summary>
        public bool DrawingInBackground
        {
            get { return Backend.DrawCache.DrawingInBackground( this ); }
        }

        /// <summary>
        /// Die Geo-Strecke am Kartenmittelpunkt, die höchstens ein Pixel der Anzeige ausmacht.
        /// </summary>
        internal int SafeGeoDistance( LayoutDisplayContext ldc )
        {
            PointF a = ldc.ToLayout( new PointF( 0f, 0f ) );
            PointF b = ldc.ToLayout( new PointF( 1f, 0f ) );
            double layoutPerPixel = Math.Sqrt( (double)( b.X - a.X ) * ( b.X - a.X ) + (double)( b.Y - a.Y ) * ( b.Y - a.Y ) );
            double logical = LayoutToGeo( layoutPerPixel );
            double geo = Projection.Unproject( (float)logical, _centralPoint );
            if( double.IsNaN( geo ) || geo < 1.0 )
                return 1;
            return geo > int.MaxValue ? int.MaxValue : (int)Math.Floor( geo );
        }
        #endregion

        #region Kartenebenen verwalten
        /// <summary>
        /// Ein neuer Schlüssel für ein Kartenelement, größer als alle vergebenen (auch der entfernten Ebenen).
        /// </summary>
        internal int CreateMapLayerKey()
        {
            List<int> keys = new List<int>();
            CollectMapItemKeys( keys, true );
            int max = _rootGroup == null ? 0 : _rootGroup.Key;
            foreach( int key in keys )
                max = Math.Max( max, key );
            foreach( MapLayer ml in _removedLayers )
                max = Math.Max( max, ml.Key );
            return max + 1;
        }

        [Obsolete( "Use IMapLayerGroup.AddLayer()" )]
        public IMapLayer AddLayer( int position, ILayer layer )
        {
            if( _disposed )
                throw new ObjectDisposedException( MethodBase.GetCurrentMethod().DeclaringType.FullName );
            if( position < 0 )
                position = _rootGroup.ItemCount;
            return _rootGroup.AddLayer( layer, position );
        }

        /// <summary>
        /// Entfernte Ebenen werden gemerkt, wieder eingefügte aus der Liste genommen.
        /// </summary>
        internal void UpdateRemovedLayers( List<IMapLayer> oldLayers, List<IMapLayer> newLayers )
        {
            foreach( IMapLayer ml in oldLayers )
            {
                if( !newLayers.Contains( ml ) )
                    AddRemovedLayer( (MapLayer)ml );
            }
            foreach( IMapLayer ml in newLayers )
                _removedLayers.Remove( (MapLayer)ml );
        }

        /// <summary>
        /// Die Kartenebenen, die die Legende zeigt (activeItems null: alle).
        /// </summary>
        internal IEnumerable<MapLayer> GetLegendMapLayerList( List<int> activeItems )
        {
            if( _rootGroup == null )
                return new List<MapLayer>();
            return _rootGroup.GetLegendMapLayerList( activeItems );
        }

        /// <summary>
        /// Fügt die Ebenen, die die Karte zeigt, der Liste hinzu (jede nur einmal).
        /// </summary>
        internal void AddReferencedLayers( List<ILayer> list )
        {
            foreach( MapLayer ml in MapLayers )
            {
                if( !list.Contains( ml.Layer ) )
                    list.Add( ml.Layer );
            }
        }

        internal void ReadLockLayers( Transaction ta, MapLayer[] mapLayerList, FutureCancelCallback cancelled )
        {
            if( _rootGroup != null )
                _rootGroup.ReadLockLayers( ta, mapLayerList, cancelled );
        }

        /// <summary>
        /// Die erste Ebene einer leeren Karte: die Karte zeigt danach alles.
        /// </summary>
        internal void FitInAfterFirstLayer( MapLayer mapLayer, Transaction ta )
        {
            if( ta != null )
                ta.SaveObjectMemento( this );
            FitInAll();
            // the new view is told as a zoom (the Api's ZoomRectChanged, as after Fit All) once the layer is in
            if( ta != null )
                ta.QueueAction( delegate { FireChanged( LayoutElementChangeTypes.ZoomRect, false ); } );
        }

        internal void FitInAfterFirstMixin( MapMixin mapMixin, Transaction ta )
        {
            FitInAfterFirstLayer( null, ta );
        }

        /// <summary>
        /// Verwirft den Zeichenpuffer, wenn ein Mixin der Karte die Ebene mit diesem Schlüssel zeigt.
        /// </summary>
        internal void InvalidateMixins( string layerKey )
        {
            foreach( KeyValuePair<MapLayer, MapMixin> kvp in AllMapLayers )
            {
                if( kvp.Value != null && kvp.Value.MetadataKey == layerKey )
                {
                    Backend.DrawCache.Invalidate( this );
                    return;
                }
            }
        }

        /// <summary>
        /// Setzt Mittelpunkt und Maßstab der Ansicht.
        /// </summary>
        internal void UpdateView( Point centralPoint, float scale )
        {
            _centralPoint = centralPoint;
            Scale = scale;
        }

        internal void ClearCurrentZoomStack()
        {
            _zoomStack.Clear();
        }

        /// <summary>
        /// Zeigt das Layout-Rechteck (etwa aus GetFitRectangle) im Kartenrechteck, ohne den Zoomstapel zu ändern.
        /// </summary>
        internal void SetZoomRectangleWhileFittingIn( RectF layoutRect )
        {
            FitToLogicalRectangle( Transformation.ApplyBackward( layoutRect, true ) );
        }
        #endregion

        #region IMap
        [Obsolete( "Use IMapItemGroup.Items" )]
        public IMapLayer this[ int index ]
        {
            get { return (IMapLayer)MapLayers[ index ]; }
        }

        [Obsolete( "Use IMapItem.Remove()" )]
        public void RemoveLayer( int index )
        {
            ( (IMapItem)MapLayers[ index ] ).Remove();
        }

        public IMapLegendElement[] GetLegends()
        {
            return _connectedLegends.ToArray();
        }

        /// <summary>
        /// Stellt die Ansicht vor dem letzten Zoom wieder her.
        /// </summary>
        public void PopZoomStack()
        {
            if( _zoomStack.Count == 0 )
                return;
            KeyValuePair<Point, float> view = _zoomStack.Pop();
            _centralPoint = view.Key;
            Scale = view.Value;
        }

        public void ZoomIn( Point zoomCenter )
        {
            _zoomStack.Push( new KeyValuePair<Point, float>( _centralPoint, _scale ) );
            _centralPoint = zoomCenter;
            Scale = _scale / 2f;
        }

        public void ZoomIn()
        {
            ZoomIn( _centralPoint );
        }

        public void ZoomOut( Point zoomCenter )
        {
            _zoomStack.Push( new KeyValuePair<Point, float>( _centralPoint, _scale ) );
            _centralPoint = zoomCenter;
            Scale = _scale * 2f;
        }

        public void ZoomOut()
        {
            ZoomOut( _centralPoint );
        }

        /// <summary>
        /// Whether the map still holds a map scale or north arrow of the old file format that has
        /// to become an element of its own. The loaders of this version skip the old map record's
        /// version number and read no such parts into the map, so no map needs the upgrade.
        /// </summary>
        internal bool UpgradeNecessary
        {
            get { return false; }
        }

        /// <summary>
        /// Turns the map's old-format map scale and north arrow into elements of their own; a map
        /// of this version holds none (see UpgradeNecessary), so there is nothing to convert.
        /// </summary>
        internal void ConvertMapScaleAndNorthArrow()
        {
        }
        #endregion
    }
}
