/*
 * Implements the IMap members of the partial Map class: saved views (bookmarks), placing layers,
 * mixins and groups in the item tree, fitting the view to layers, per-layer object queries, text
 * and go-to searches in background projects, and lookup of layout elements tied to this map.
 * Document changes run in a transaction from _owner with a write lock, and are rolled back and
 * rethrown on failure. Reads run under a read lock. Most view changes first push the current
 * centre and scale onto _zoomStack so the previous view can be restored. Object queries return one
 * entry per map layer, indexed like MapLayers, and an optional testLayer mask selects which layers
 * are tested.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using SymeLor.GeoMarketing.Backend.Renderers;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
    /// <summary>
    /// The IMap members for bookmarks, groups, fitting in, object queries and the map's
    /// accessories.
    /// </summary>
    public partial class Map
    {
        /// <summary>
        /// Ordered list of saved views; the index positions used by RemoveBookmark and
        /// RestoreBookmark refer to this list, and it is changed only inside ChangeBookmarks.
        /// </summary>
        private List<MapBookmark> _bookmarks = new List<MapBookmark>();

        // Sekunden, die eine Zielsuche auf die Geocoder wartet
        private const int GoToSearchLatency = 5;

        // Reihenfolge, in der ArrangeLabels verschobene Beschriftungen um das Objekt probiert
        private static readonly ContentAlignment[] ALIGNMENT_ORDER = new ContentAlignment[] {
            ContentAlignment.TopRight, ContentAlignment.TopLeft, ContentAlignment.BottomRight, ContentAlignment.BottomLeft,
            ContentAlignment.MiddleRight, ContentAlignment.MiddleLeft, ContentAlignment.TopCenter, ContentAlignment.BottomCenter };

        #region Lesezeichen
        /// <summary>
        /// Returns a read-only wrapper over the live list, so callers see later changes but cannot
        /// edit it; edits must go through AddBookmark or RemoveBookmark so they are journaled.
        /// </summary>
        public IList Bookmarks
        {
            get { return _bookmarks.AsReadOnly(); }
        }

        /// <summary>
        /// Appends at the end of the list; names are not checked, so a repeated name adds a second
        /// bookmark.
        /// </summary>
        public void AddBookmark( string name, Point centralPoint, float scale )
        {
            if( _disposed )
                throw new ObjectDisposedException( MethodBase.GetCurrentMethod().DeclaringType.FullName );
            // Running the change through ChangeBookmarks saves a memento before the list is
            // touched and fires the before and after events.
            ChangeBookmarks( "TA_AddBookmark", delegate { _bookmarks.Add( new MapBookmark( name, centralPoint, scale ) ); } );
        }

        public void AddBookmark( string name )
        {
            // Captures the view as it is now: the current centre and scale.
            AddBookmark( name, CentralPoint, Scale );
        }

        public void RemoveBookmark( int index )
        {
            if( _disposed )
                throw new ObjectDisposedException( MethodBase.GetCurrentMethod().DeclaringType.FullName );
            // An invalid index makes RemoveAt throw inside ChangeBookmarks, which rolls the
            // transaction back and rethrows.
            ChangeBookmarks( "TA_RemoveBookmark", delegate { _bookmarks.RemoveAt( index ); } );
        }

        public void RestoreBookmark( int index )
        {
            if( _disposed )
                throw new ObjectDisposedException( MethodBase.GetCurrentMethod().DeclaringType.FullName );
            // An invalid index throws here, before the zoom stack or the view is touched.
            MapBookmark bookmark = _bookmarks[ index ];
            // The current view is pushed first so a zoom-back returns to where the user was before
            // jumping to the bookmark.
            _zoomStack.Push( new KeyValuePair<Point, float>( _centralPoint, _scale ) );
            UpdateView( bookmark.CentralPoint, bookmark.Scale );
        }

        /// <summary>
        /// Shared wrapper for every bookmark edit. The order is: write lock, the BookmarksChanged
        /// event with false, a memento of this map, the change itself, and then the event with
        /// true. The memento must be saved before change() runs so that undoing the transaction
        /// restores the earlier list.
        /// </summary>
        private void ChangeBookmarks( string description, Action change )
        {
            // The description names the transaction; each bookmark edit gets a transaction of its
            // own.
            Transaction trans = _owner.StartAndGetTransaction( description );
            try
            {
                _owner.WriteLock( trans );
                EventHub.FireEvent( trans, this, EventHub.EventType.BookmarksChanged, false );
                trans.SaveObjectMemento( this );
                change();
                EventHub.FireEvent( trans, this, EventHub.EventType.BookmarksChanged, true );
            }
            catch
            {
                // Any exception from the lock, the events or the change rolls the transaction
                // back, then propagates unchanged.
                _owner.RollbackTransaction();
                throw;
            }
            finally
            {
                // CommitTransaction runs on every exit path, closing the transaction opened above.
                _owner.CommitTransaction();
            }
        }
        #endregion

        #region Gruppen und Kartenebenen
        /// <summary>
        /// The argument must be a Layer instance; otherwise the cast below throws
        /// InvalidCastException.
        /// </summary>
        public IMapLayer InsertLayerAtOptimalPosition( ILayer layer )
        {
            if( _disposed )
                throw new ObjectDisposedException( MethodBase.GetCurrentMethod().DeclaringType.FullName );
            // Vergleicht sich die Ebene mit keiner vorhandenen als höher, kommt sie nach unten.
            IMapLayer result = _rootGroup.InsertLayerAtOptimalPosition( (Layer)layer );
            // A null result from the root group means no position was chosen, so the layer is
            // added at index 0 of the root group.
            return result ?? _rootGroup.AddLayer( layer, 0 );
        }

        public IMapMixin InsertMixinAtOptimalPosition( string key )
        {
            return InsertMixinAtOptimalPosition( key, false );
        }

        /// <summary>
        /// suppressFitIn is passed through to AddMixin unchanged.
        /// </summary>
        public IMapMixin InsertMixinAtOptimalPosition( string key, bool suppressFitIn )
        {
            if( _disposed )
                throw new ObjectDisposedException( MethodBase.GetCurrentMethod().DeclaringType.FullName );
            Transaction trans = _owner.StartAndGetTransaction( "TA_InsertMixin" );
            try
            {
                _owner.WriteLock( trans );
                // Der Mixin wird oben eingefügt; erst dann ist seine mittlere Ebene bekannt, nach der er einsortiert wird.
                MapMixin mixin = (MapMixin)_rootGroup.AddMixin( key, _rootGroup.ItemCount, suppressFitIn );
                // A mixin without a median layer has nothing to sort by, so it stays at the top
                // where it was added.
                MapLayer medianLayer = mixin.MedianLayer;
                if( medianLayer == null )
                    return mixin;
                IMapItemGroup group = mixin.Group;
                // The mixin sinks downward past each item directly below it whose median layer
                // sorts higher. Example: with [A, B, C, mixin], if C and B compare greater but A
                // does not, position goes from 3 to 2 to 1 and stops at A. An item without a
                // median layer also stops the walk.
                int position = group.Items.IndexOf( mixin );
                for( int k = position - 1; k >= 0; k-- )
                {
                    MapLayer itemMedian = ( (MapItem)group.Items[ k ] ).MedianLayer;
                    if( itemMedian != null && MapLayer.AutosortCompare( itemMedian, medianLayer ) > 0 )
                        position = k;
                    else
                        break;
                }
                // The mixin is moved only when the walk changed its index, which avoids a no-op
                // move.
                if( position != group.Items.IndexOf( mixin ) )
                    mixin.MoveTo( group, position );
                // This early return still passes through the finally block and commits.
                return mixin;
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
        /// Both positions are indices into the flat MapLayers list. The item is moved into the
        /// target's group at the target's index, so it can change groups.
        /// </summary>
        [Obsolete( "Use IMapItem.MoveTo()" )]
        public void SetLayerPosition( int position, int newPosition )
        {
            if( _disposed )
                throw new ObjectDisposedException( MethodBase.GetCurrentMethod().DeclaringType.FullName );
            IList layers = MapLayers;
            MapItem item = (MapItem)layers[ position ];
            MapItem target = (MapItem)layers[ newPosition ];
            IMapItemGroup group = target.Group;
            item.MoveTo( group, group.Items.IndexOf( target ) );
        }

        [Obsolete( "Use IMapItemGroup.CreateGroup()" )]
        public IMapLayerGroup CreateGroup( string name, int startIndex, int layerCount )
        {
            // The new group gets a fresh key from CreateMapLayerKey.
            return CreateGroup( CreateMapLayerKey(), name, startIndex, layerCount );
        }

        [Obsolete( "Use IMapItemGroup.CreateGroup()" )]
        public IMapLayerGroup CreateGroup( int key, string name, int startIndex, int layerCount )
        {
            if( _disposed )
                throw new ObjectDisposedException( MethodBase.GetCurrentMethod().DeclaringType.FullName );
            Transaction trans = _owner.StartAndGetTransaction( "TA_CreateGroup" );
            try
            {
                _owner.WriteLock( trans );
                MapItemGroup group = _rootGroup.CreateLayerGroup( key, name, startIndex, layerCount, trans );
                // CreateLayerGroup may return null, and so may this method; otherwise the group is
                // wrapped in a MapLayerGroup adapter.
                return group == null ? null : new MapLayerGroup( this, group );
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
        /// Die Elemente kommen in der Reihenfolge ihrer Schlüssel in die neue Gruppe, die an der Stelle
        /// des untersten von ihnen in dessen Gruppe steht.
        /// </summary>
        public IMapItemGroup CreateGroup( string name, int[] mapItemKeys )
        {
            if( _disposed )
                throw new ObjectDisposedException( MethodBase.GetCurrentMethod().DeclaringType.FullName );
            Transaction trans = _owner.StartAndGetTransaction( "TA_CreateGroup" );
            try
            {
                _owner.WriteLock( trans );
                List<MapItem> items = new List<MapItem>();
                foreach( int key in mapItemKeys )
                {
                    // An unknown key aborts the whole operation with ArgumentException, and the
                    // transaction is rolled back.
                    MapItem item = GetItemByKey( key );
                    if( item == null )
                        throw new ArgumentException( "Err_InvalidMapItemKey" );
                    items.Add( item );
                }
                // The first listed item decides the parent group. An empty key list yields an
                // empty new group at the end of the root group.
                MapItemGroup parent = items.Count == 0 ? _rootGroup : (MapItemGroup)items[ 0 ].Group;
                // the items keep their order in the map, whatever the order they were picked in
                items = items.OrderBy( item => item.Group == parent ? parent.Items.IndexOf( item ) : int.MaxValue ).ToList();
                // Starts at ItemCount, so if no chosen item sits in the parent, the new group is
                // appended at the end.
                int position = parent.ItemCount;
                foreach( MapItem item in items )
                {
                    if( item.Group == parent )
                        position = Math.Min( position, parent.Items.IndexOf( item ) );
                }
                IMapItemGroup group = parent.CreateGroup( name, position, 0 );
                // Moving each item to index i fills the new group as 0..n-1 in the sorted order.
                // Items from other groups come last, in the order they were given, because OrderBy
                // is stable.
                for( int i = 0; i < items.Count; i++ )
                    items[ i ].MoveTo( group, i );
                return group;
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

        [Obsolete( "IMapLayerGroup is obsolete; use IMapItemGroup instead" )]
        public IList LayerGroups
        {
            get
            {
                // A new list is built on every call; it is empty while _rootGroup is null.
                List<IMapLayerGroup> result = new List<IMapLayerGroup>();
                if( _rootGroup != null )
                    CollectLayerGroups( _rootGroup, result );
                return result;
            }
        }

        /// <summary>
        /// Depth-first pre-order: a group is added before the groups nested in it, and non-group
        /// items are skipped.
        /// </summary>
        private void CollectLayerGroups( MapItemGroup group, List<IMapLayerGroup> result )
        {
            foreach( IMapItem item in group.Items )
            {
                if( item is MapItemGroup )
                {
                    result.Add( new MapLayerGroup( this, (MapItemGroup)item ) );
                    CollectLayerGroups( (MapItemGroup)item, result );
                }
            }
        }

        /// <summary>
        /// Hängt den Inhalt dieser Karte an die Zielkarte an; jedes Element wird seiner Kopie zugeordnet.
        /// </summary>
        public Dictionary<IMapItem, IMapItem> CopyContentsTo( IMap targetMap )
        {
            if( _disposed )
                throw new ObjectDisposedException( MethodBase.GetCurrentMethod().DeclaringType.FullName );
            IMapItemGroup targetRoot = targetMap.RootGroup;
            // The item count before cloning marks where the appended copies begin in the target
            // root.
            int firstNew = targetRoot.Items.Count;
            _rootGroup.CloneContentsTo( targetRoot );
            Dictionary<IMapItem, IMapItem> result = new Dictionary<IMapItem, IMapItem>();
            // Maps each source item, including nested ones, to its copy.
            PairCopies( _rootGroup.Items, targetRoot.Items, firstNew, result );
            return result;
        }

        /// <summary>
        /// Pairs items by position, assuming the copies follow the source order. It stops at the
        /// end of the shorter list and descends into a group only when both sides are groups,
        /// starting at 0 inside them. Example: a target root that already had 2 items pairs sources
        /// 0, 1, 2 with copies 2, 3, 4.
        /// </summary>
        private static void PairCopies( IList<IMapItem> sources, IList<IMapItem> copies, int firstCopy, Dictionary<IMapItem, IMapItem> result )
        {
            for( int i = 0; i < sources.Count && firstCopy + i < copies.Count; i++ )
            {
                IMapItem source = sources[ i ];
                IMapItem copy = copies[ firstCopy + i ];
                result[ source ] = copy;
                if( source is IMapItemGroup && copy is IMapItemGroup )
                    PairCopies( ( (IMapItemGroup)source ).Items, ( (IMapItemGroup)copy ).Items, 0, result );
            }
        }

        /// <summary>
        /// Die Projektion, die die Karte für ihren Inhalt wählen würde: die der untersten Kartenebene.
        /// </summary>
        public IProjection OptimalProjection
        {
            get
            {
                // The first map layer in AllMapLayers order whose Layer has a DefaultProjection
                // decides the result.
                foreach( KeyValuePair<MapLayer, MapMixin> kvp in AllMapLayers )
                {
                    IProjection projection = ( (Layer)kvp.Key.Layer ).DefaultProjection;
                    if( projection != null )
                        return projection;
                }
                // If no layer offers a default projection, the map's current projection is
                // returned.
                return Projection;
            }
        }
        #endregion

        #region Einpassen
        /// <summary>
        /// Each key that resolves to a map layer adds that layer. A key that resolves to a group
        /// adds every map layer it collects. Keys of other items and unknown keys are ignored, and
        /// if none contribute, the view does not change.
        /// </summary>
        public void FitIn( int[] mapItemKeys )
        {
            if( _disposed )
                throw new ObjectDisposedException( MethodBase.GetCurrentMethod().DeclaringType.FullName );
            List<KeyValuePair<MapLayer, int[]>> parts = new List<KeyValuePair<MapLayer, int[]>>();
            foreach( int key in mapItemKeys )
            {
                MapItem item = GetItemByKey( key );
                if( item is MapLayer )
                    parts.Add( new KeyValuePair<MapLayer, int[]>( (MapLayer)item, null ) );
                else if( item is MapItemGroup )
                {
                    List<IMapLayer> layers = new List<IMapLayer>();
                    ( (MapItemGroup)item ).CollectMapLayers( layers, false );
                    foreach( IMapLayer ml in layers )
                        parts.Add( new KeyValuePair<MapLayer, int[]>( (MapLayer)ml, null ) );
                }
            }
            FitInLayers( parts, false );
        }

        public void FitInByKey( IMapLayer layer, int[] keyList )
        {
            // Wraps the single layer and key list as one-element arrays for the array overload.
            FitInByKey( new IMapLayer[] { layer }, new int[][] { keyList } );
        }

        [Obsolete( "Use the IMapLayer instances" )]
        public void FitInByKey( IMapLayer[] layers, int[][] keyList )
        {
            if( _disposed )
                throw new ObjectDisposedException( MethodBase.GetCurrentMethod().DeclaringType.FullName );
            List<KeyValuePair<MapLayer, int[]>> parts = new List<KeyValuePair<MapLayer, int[]>>();
            for( int i = 0; i < layers.Length; i++ )
                parts.Add( new KeyValuePair<MapLayer, int[]>( (MapLayer)layers[ i ], (int[])keyList[ i ].Clone() ) );
            FitInLayers( parts, false );
        }

        [Obsolete( "Use the IMapLayer instances" )]
        public void FitInByKey( ILayer layer, int[] keyList )
        {
            // Uses the first map layer that shows this Layer; if none does, the call does nothing.
            foreach( MapLayer ml in MapLayers )
            {
                if( ml.Layer == layer )
                {
                    FitInByKey( ml, keyList );
                    return;
                }
            }
        }

        /// <summary>
        /// The selection of the given layer is fitted, through the onlySelected flag passed to
        /// FitInLayers.
        /// </summary>
        public void FitInSelected( IMapLayer layer )
        {
            if( _disposed )
                throw new ObjectDisposedException( MethodBase.GetCurrentMethod().DeclaringType.FullName );
            List<KeyValuePair<MapLayer, int[]>> parts = new List<KeyValuePair<MapLayer, int[]>>();
            parts.Add( new KeyValuePair<MapLayer, int[]>( (MapLayer)layer, null ) );
            FitInLayers( parts, true );
        }

        [Obsolete( "Do not use, this is of little use" )]
        public float GetScaleByKey( IMapLayer layer, int[] keyList, out Point centralPoint )
        {
            // The real view is saved so the fit below can be undone after its result is read.
            Point oldCenter = _centralPoint;
            float oldScale = _scale;
            int oldZoomCount = _zoomStack.Count;
            FitInByKey( layer, keyList );
            centralPoint = _centralPoint;
            float scale = _scale;
            _centralPoint = oldCenter;
            _scale = oldScale;
            // Pops only the zoom entries the fit pushed, leaving earlier history intact. If
            // nothing fitted, no entry was pushed and the current centre and scale are returned.
            while( _zoomStack.Count > oldZoomCount )
                _zoomStack.Pop();
            return scale;
        }

        // Vereinigt die Einpass-Rechtecke (Layout) der Ebenen und zeigt sie; der Zoomstapel merkt die alte Ansicht.
        private void FitInLayers( List<KeyValuePair<MapLayer, int[]>> parts, bool onlySelected )
        {
            // Only a read lock is taken; the fit changes the view fields, not the document.
            Transaction trans = _owner.StartAndGetTransaction( null );
            try
            {
                _owner.ReadLock( trans );
                // Seeded with infinite bounds as an empty rectangle that each part's fit rectangle
                // widens.
                RectF rect = new RectF( float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity );
                foreach( KeyValuePair<MapLayer, int[]> part in parts )
                    rect = rect.CombineL( part.Key.GetFitRectangle( onlySelected, part.Key, rect, part.Value ) );
                // If no part contributed an extent, Right stays below Left (or a NaN bound fails
                // the comparison), and the method returns without touching the view or the zoom
                // stack.
                if( !( rect.Right >= rect.Left ) )
                    return;
                // Pushed only when a view change will follow, so zooming back returns to the view
                // from before the fit.
                _zoomStack.Push( new KeyValuePair<Point, float>( _centralPoint, _scale ) );
                SetZoomRectangleWhileFittingIn( rect );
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
        /// Mittelpunkt und Maßstab, mit denen die Karte das Geo-Rechteck zeigen würde; die Ansicht bleibt.
        /// </summary>
        public void ConvertToMapSettings( BoundingBox bbox, out Point centralPoint, out float scale )
        {
            Point oldCenter = _centralPoint;
            float oldScale = _scale;
            // Fits the view to the projected box and reads back the resulting centre and scale.
            FitToLogicalRectangle( Projection.Project( bbox ) );
            centralPoint = _centralPoint;
            scale = _scale;
            // Only centre and scale are restored afterwards; the view shown to the user is meant
            // to stay the same.
            _centralPoint = oldCenter;
            _scale = oldScale;
        }

        /// <summary>
        /// Verschiebt den gezeigten Ausschnitt um den Vektor (Layouteinheiten).
        /// </summary>
        public void ShiftZoomRectangle( Vector v )
        {
            if( _disposed )
                throw new ObjectDisposedException( MethodBase.GetCurrentMethod().DeclaringType.FullName );
            RECTANGLE rect = EffectiveRectangle;
            bool valid;
            // The centre of the displayed rectangle is shifted by the vector in layout units, then
            // converted back to geo coordinates.
            Point center = LayoutToGeo( new Point( ( rect.Left + rect.Right ) / 2 + v.x, ( rect.Top + rect.Bottom ) / 2 + v.y ), out valid );
            // If the shifted point has no valid geo position, neither the view nor the zoom stack
            // changes.
            if( !valid )
                return;
            _zoomStack.Push( new KeyValuePair<Point, float>( _centralPoint, _scale ) );
            // Only the centre moves; the scale stays as it is.
            _centralPoint = center;
        }

        public void RedrawFromEditor( BoundingBox box )
        {
            FireRedraw( box );
        }
        #endregion

        #region Objektabfragen
        /// <summary>
        /// The second argument is the item passed on as the skin to the layer queries; QueryLayers
        /// passes the map layer itself.
        /// </summary>
        private delegate int[] LayerQuery( MapLayer mapLayer, IMapItem skinItem );

        // Ergebnis je Kartenebene (Index wie MapLayers); nicht geprüfte Ebenen liefern ein leeres Feld.
        private int[][] QueryLayers( bool[] testLayer, LayerQuery query )
        {
            if( _disposed )
                throw new ObjectDisposedException( MethodBase.GetCurrentMethod().DeclaringType.FullName );
            IList layers = MapLayers;
            int[][] result = new int[ layers.Count ][];
            for( int i = 0; i < layers.Count; i++ )
            {
                MapLayer ml = (MapLayer)layers[ i ];
                if( ( testLayer != null && ( i >= testLayer.Length || !testLayer[ i ] ) ) )
                    result[ i ] = new int[ 0 ];
                else
                    result[ i ] = query( ml, ml ) ?? new int[ 0 ];
            }
            return result;
        }

        /// <summary>
        /// Je Kartenebene der Schlüssel des Objekts am Punkt (-1: keines), von oben nach unten geprüft.
        /// </summary>
        public int[] GetObjectKeysAt( Point pixelPoint, LayoutDisplayContext ldc, bool testInvisibleObjects, bool[] testLayer )
        {
            if( _disposed )
                throw new ObjectDisposedException( MethodBase.GetCurrentMethod().DeclaringType.FullName );
            IList layers = MapLayers;
            int[] result = new int[ layers.Count ];
            // Walks from the top layer down, but does not stop at the first hit: each tested layer
            // reports its own key. Untested layers keep -1.
            for( int i = layers.Count - 1; i >= 0; i-- )
            {
                MapLayer ml = (MapLayer)layers[ i ];
                result[ i ] = -1;
                if( testLayer == null || ( i < testLayer.Length && testLayer[ i ] ) )
                    result[ i ] = ml.GetObjectKeyAt( pixelPoint, ldc, testInvisibleObjects, ml );
            }
            return result;
        }

        public int[][] GetObjectKeysInsideRectangle( RECTANGLE pixelRect, LayoutDisplayContext ldc, bool testInvisibleObjects, bool[] testLayer )
        {
            return QueryLayers( testLayer, delegate( MapLayer ml, IMapItem skin ) { return ml.GetObjectKeysInsideRectangle( pixelRect, ldc, testInvisibleObjects, skin ); } );
        }

        public int[][] GetObjectKeysInsideEllipse( RECTANGLE pixelEllipseBounds, LayoutDisplayContext ldc, bool testInvisibleObjects, bool[] testLayer )
        {
            return QueryLayers( testLayer, delegate( MapLayer ml, IMapItem skin ) { return ml.GetObjectKeysInsideEllipse( pixelEllipseBounds, ldc, testInvisibleObjects, skin ); } );
        }

        public int[][] GetObjectKeysInsidePolygon( Point[] pixelPolygon, LayoutDisplayContext ldc, bool testInvisibleObjects, bool[] testLayer )
        {
            return QueryLayers( testLayer, delegate( MapLayer ml, IMapItem skin ) { return ml.GetObjectKeysInsidePolygon( pixelPolygon, ldc, testInvisibleObjects, skin ); } );
        }

        /// <summary>
        /// Unlike the pixel-based queries above, this one takes a geo point and a radius in
        /// kilometres, with no display context.
        /// </summary>
        public int[][] GetObjectKeysInRadius( Point geoPoint, float radiusInKm, bool testInvisibleObjects, bool[] testLayer )
        {
            return QueryLayers( testLayer, delegate( MapLayer ml, IMapItem skin ) { return ml.GetObjectKeysInRadius( geoPoint, radiusInKm, testInvisibleObjects, skin ); } );
        }

        public int[][] GetObjectKeysInObject( ILayer matchLayer, int matchObjectKey, bool testInvisibleObjects, bool[] testLayer )
        {
            return QueryLayers( testLayer, delegate( MapLayer ml, IMapItem skin ) { return ml.GetObjectKeysInObject( matchLayer, matchObjectKey, testInvisibleObjects, skin ); } );
        }

        public int[][] GetObjectKeysInBuffer( ILayer matchLayer, int[] matchObjectKeys, float radiusInKm, bool testInvisibleObjects, bool[] testLayer )
        {
            return QueryLayers( testLayer, delegate( MapLayer ml, IMapItem skin ) { return ml.GetObjectKeysInBuffer( matchLayer, matchObjectKeys, radiusInKm, testInvisibleObjects, skin ); } );
        }

        public int[][] GetObjectKeysInDriveDistance( IRoutingIndex[] routingIndices, Point centralPoint, float kmDistance, IsochronDirection direction, bool testInvisibleObjects, bool[] testLayer )
        {
            // The drive-distance and drive-time queries do not pass the skin item to the map
            // layer.
            return QueryLayers( testLayer, delegate( MapLayer ml, IMapItem skin ) { return ml.GetObjectKeysInDriveDistance( routingIndices, centralPoint, kmDistance, direction, testInvisibleObjects ); } );
        }

        public int[][] GetObjectKeysInDriveTime( IRoutingIndex[] routingIndices, Point centralPoint, float minutes, SpeedProfile speedProfile, IsochronDirection direction, bool testInvisibleObjects, bool[] testLayer )
        {
            return QueryLayers( testLayer, delegate( MapLayer ml, IMapItem skin ) { return ml.GetObjectKeysInDriveTime( routingIndices, centralPoint, minutes, speedProfile, direction, testInvisibleObjects ); } );
        }
        #endregion

        #region Suche
        /// <summary>
        /// Sucht in den durchsuchbaren Ebenen der Hintergrundprojekte der sichtbaren Mixins, ab der
        /// Ebene des letzten Treffers, und zentriert die Karte auf den Treffer.
        /// </summary>
        public string FindInBackgroundProject( string value, FindFlags findType, ref string lastMatchLayer, ref int lastMatchIndex, ref int lastMatchColumn )
        {
            if( _disposed )
                throw new ObjectDisposedException( MethodBase.GetCurrentMethod().DeclaringType.FullName );
            // Collects the distinct metadata keys of visible mixins. Layers outside any mixin have
            // a null Value and are skipped.
            List<string> visibleMixins = new List<string>();
            foreach( KeyValuePair<MapLayer, MapMixin> kvp in AllMapLayers )
            {
                if( kvp.Value != null && kvp.Value.Visible && !visibleMixins.Contains( kvp.Value.MetadataKey ) )
                    visibleMixins.Add( kvp.Value.MetadataKey );
            }
            Layer[] layers = ( (Backend)_owner.Project.Backend ).SearchableBackgroundLayers( visibleMixins.ToArray() );
            int start = 0;
            // Resumes at the last layer whose name equals lastMatchLayer, or at the first layer if
            // none matches.
            for( int i = 0; i < layers.Length; i++ )
            {
                if( layers[ i ].Name == lastMatchLayer )
                    start = i;
            }
            for( int i = start; i < layers.Length; i++ )
            {
                Layer layer = layers[ i ];
                // On a layer other than the last match, the index and column are reset to -1 so
                // that layer is searched from its start. In the same layer the search continues
                // after the previous hit.
                if( layer.Name != lastMatchLayer )
                    lastMatchIndex = lastMatchColumn = -1;
                Transaction ta = layer.StartAndGetTransaction( null );
                try
                {
                    // FindValue_Impl updates the index and column by reference; a negative index
                    // means no match in this layer.
                    layer.FindValue_Impl( value, null, findType, ref lastMatchIndex, ref lastMatchColumn, null, ta );
                    if( lastMatchIndex < 0 )
                        continue;
                    lastMatchLayer = layer.Name;
                    // The match index is in sorted order; it is converted to the unsorted index
                    // used for the centroid and the formatted value.
                    int index = layer.SortedIndexToUnsortedIndex_Impl( lastMatchIndex );
                    _zoomStack.Push( new KeyValuePair<Point, float>( _centralPoint, _scale ) );
                    _centralPoint = layer.GetGeoObjectCentroid_Unsorted_Impl( index );
                    Column c = layer.GetColumnByID( lastMatchColumn ) as Column;
                    // The returned text is the layer name and the formatted cell value of the
                    // matched column.
                    return layer.Name + ": " + c.GetFormattedValue( index );
                }
                catch
                {
                    layer.RollbackTransaction();
                    throw;
                }
                finally
                {
                    layer.CommitTransaction();
                }
            }
            // With no further match anywhere, the state is reset so the next call starts over at
            // the first layer, and null is returned.
            lastMatchLayer = null;
            lastMatchIndex = lastMatchColumn = -1;
            return null;
        }

        /// <summary>
        /// Zielsuche in den Zielsuchindizes und Geocodern der Hintergrundprojekte, nahe dem Kartenmittelpunkt.
        /// </summary>
        public GoToResult[] GoToSearch( string query )
        {
            if( _disposed )
                throw new ObjectDisposedException( MethodBase.GetCurrentMethod().DeclaringType.FullName );
            // The backend's geocoders and go-to indices are cast to the concrete Geocoder types;
            // any other implementation throws InvalidCastException.
            Backend backend = (Backend)_owner.Project.Backend;
            List<Geocoder.Geocoder> geocoders = new List<Geocoder.Geocoder>();
            foreach( IGeocoder gc in backend.BackgroundGeocoders )
                geocoders.Add( (Geocoder.Geocoder)gc );
            List<Geocoder.GoToIndex> indices = new List<Geocoder.GoToIndex>();
            foreach( IGoToIndex gt in backend.BackgroundGoToIndices )
                indices.Add( (Geocoder.GoToIndex)gt );
            // The current map centre is passed as the reference point, and GoToSearchLatency caps
            // how long the geocoders are waited for, in seconds.
            return Geocoder.GotoSearch.Search( query, _centralPoint, geocoders.ToArray(), indices.ToArray(), GoToSearchLatency );
        }
        #endregion

        #region Zubehör
        public IMapSelectionPane CreateMapSelectionPane()
        {
            return new MapSelectionPane( this );
        }

        public IMapLegendElement CreateLegend( RECTANGLE rect, IPage page )
        {
            // The page creates the legend element and ties it to this map.
            return page.AddLegend( rect, this );
        }

        public IMapScaleElement[] GetMapScales()
        {
            List<IMapScaleElement> result = new List<IMapScaleElement>();
            foreach( LayoutElement member in GetFlatLayoutElements() )
            {
                MapScaleElement scale = member as MapScaleElement;
                // Elements are matched by the key of their map, not by reference, so a scale bar
                // counts only when its Map has this map's key.
                if( scale != null && scale.Map != null && ( (ILayoutElement)scale.Map ).Key == _key )
                    result.Add( scale );
            }
            return result.ToArray();
        }

        public INorthArrowElement[] GetNorthArrows()
        {
            List<INorthArrowElement> result = new List<INorthArrowElement>();
            foreach( LayoutElement member in GetFlatLayoutElements() )
            {
                NorthArrowElement north = member as NorthArrowElement;
                // Same key test as for scale bars: only north arrows whose Map has this map's key
                // are returned.
                if( north != null && north.Map != null && ( (ILayoutElement)north.Map ).Key == _key )
                    result.Add( north );
            }
            return result.ToArray();
        }

        /// <summary>
        /// Flattens all layout elements, expanding group elements, under a read lock; the returned
        /// collection is a fresh list built on each call.
        /// </summary>
        private Collection<LayoutElement> GetFlatLayoutElements()
        {
            if( _disposed )
                throw new ObjectDisposedException( MethodBase.GetCurrentMethod().DeclaringType.FullName );
            Transaction trans = _owner.StartAndGetTransaction( null );
            try
            {
                _owner.ReadLock( trans );
                Collection<LayoutElement> allElements = new Collection<LayoutElement>();
                foreach( LayoutElement member in ( (Layout)_owner ).AllElements )
                    GroupElement.AddFlatLayoutElements( member, allElements );
                return allElements;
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
        /// Schlüssel der Layoutelemente, die von außerhalb der Karte auf die Kartenebenen verweisen.
        /// </summary>
        public int[] GetExternalReferencingKeys( int[] mapLayerKeys )
        {
            if( _disposed )
                throw new ObjectDisposedException( MethodBase.GetCurrentMethod().DeclaringType.FullName );
            Transaction trans = _owner.StartAndGetTransaction( null );
            try
            {
                _owner.ReadLock( trans );
                // The keys are sorted in a copy, so the caller's array is left in its original
                // order.
                int[] keys = (int[])mapLayerKeys.Clone();
                Array.Sort( keys );
                List<int> referencing = new List<int>();
                ( (Layout)_owner ).CollectReferencingElements( _key, keys, referencing );
                List<int> result = new List<int>();
                // CollectReferencingElements may report a key more than once; duplicates are
                // removed and the result is sorted ascending.
                foreach( int key in referencing )
                {
                    if( !result.Contains( key ) )
                        result.Add( key );
                }
                result.Sort();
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

        /// <summary>
        /// Zeichnet nur die Umrisse: Hintergrund, Flächen und Linien/Punkte je in einer Farbe.
        /// </summary>
        public void DrawSilhouette( LayoutDisplayContext ldc, Graphics g, RECTANGLE clipBox, Color background, Color areas, Color linesPoints )
        {
            if( _disposed )
                throw new ObjectDisposedException( MethodBase.GetCurrentMethod().DeclaringType.FullName );
            // The background is filled across the whole clip box before the transaction, so the
            // layers below draw on top of it.
            using( SolidBrush brush = new SolidBrush( background ) )
                g.FillRectangle( brush, clipBox.Left, clipBox.Top, clipBox.AbsWidth, clipBox.AbsHeight );
            Transaction trans = _owner.StartAndGetTransaction( null );
            try
            {
                _owner.ReadLock( trans );
                using( DrawManager dm = new DrawManager( g, ldc, Backend.CacheManager ) )
                using( DrawManagerBuffer buffer = dm.CreateBuffer() )
                {
                    // The draw manager uses the map's own projection, transformation and centre,
                    // so outlines line up with the normal rendering.
                    dm.Projection = Projection;
                    dm.Transformation = Transformation;
                    dm.ReferencePoint = CentralPoint;
                    int safeGeoDistance = SafeGeoDistance( ldc );
                    foreach( KeyValuePair<MapLayer, MapMixin> kvp in AllMapLayers )
                    {
                        MapLayer ml = kvp.Key;
                        IndividualRenderer renderer = ml.GetIndividualRenderer() as IndividualRenderer;
                        // Hidden layers and layers whose renderer is not an IndividualRenderer are
                        // skipped entirely.
                        if( !ml.Visible || renderer == null )
                            continue;
                        // Point layers use the line/point colour as their main colour; all other
                        // layer types use the area colour, and linesPoints is passed on as well.
                        Color color = ml.Layer.Type == LayerType.Point ? linesPoints : areas;
                        renderer.DrawSilhouette( dm, buffer, safeGeoDistance, color, linesPoints );
                    }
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
        }
        #endregion
    }
}
