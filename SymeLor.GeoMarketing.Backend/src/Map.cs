/*
 * Part of the map layout element: it computes the map's extent from its visible polygon layers,
 * holds the coordinate grid, and finds the north arrow and map scale in the owning layout that
 * point at this map. It also has static helpers that turn scale values into round numbers, plus
 * the hooks used when the layout is copied, exported or reference-counted. Each public member
 * first throws if the map is disposed, then opens a transaction on the owner and takes a read lock
 * (a write lock for the grid setter). On error it rolls back and rethrows, and the finally block
 * commits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Projections;

namespace SymeLor.GeoMarketing.Backend
{
    public partial class Map : FilledLayoutElement, IMap
    {
        /// <summary>
        /// The returned RectF only includes visible map layers.
        /// A rect describing the (empty, in case of an empty map) box containing the map
        /// is returned (in mm).
        /// </summary>
        public RectF GetMaxMapExtent()
        {
            if( _disposed )
                throw new ObjectDisposedException( MethodBase.GetCurrentMethod().DeclaringType.FullName );

            // Read-only members pass a null transaction name; only the grid setter names its
            // transaction.
            Transaction trans = _owner.StartAndGetTransaction( null );

            try
            {
                _owner.ReadLock( trans );

                // The box starts inverted, with left and bottom at +infinity and right and top at
                // -infinity. With no contributing layer the clamps below leave these infinities as
                // they are, and this inverted box is the empty result.
                RectF rt = new RectF( float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity );

                List<KeyValuePair<MapLayer, MapMixin>> v = AllMapLayers;

                List<MapLayer> candidateVisibleLayers = new List<MapLayer>();
                List<MapLayer> candidateOtherLayers = new List<MapLayer>();
                // Only visible layers are sorted. A Secondary-domain layer that belongs to another
                // map is kept only if it is a segmented polygon layer. Every other visible layer
                // goes to candidateOtherLayers.
                foreach( KeyValuePair<MapLayer, MapMixin> kvp in v )
                {
                    MapLayer ml = kvp.Key;

                    if( ml.Visible )
                    {
                        // The metadata value is compared with the text of the enum value, so the
                        // stored string must match LayerDomain.Secondary.ToString() exactly.
                        if( ml.Map != this
                            && ( (IProjectMember)ml.Layer ).Metadata.ContainsKey( "LayerDomain" )
                            && ( (IProjectMember)ml.Layer ).Metadata[ "LayerDomain" ].Equals( LayerDomain.Secondary.ToString() ) )
                        {
                            if ( ( ml.Layer.Type == LayerType.Polygon ) && ml.Layer.Segmented )
                            {
                                candidateVisibleLayers.Add( ml );
                            }
                        }
                        else
                        {
                            candidateOtherLayers.Add( ml );
                        }
                    }
                }

                List<MapLayer> visibleLayers;
                // Secondary-domain layers count only when there are no other visible layers at
                // all; any other visible layer hides them completely.
                if( candidateOtherLayers.Count > 0 )
                    visibleLayers = candidateOtherLayers;
                else
                    visibleLayers = candidateVisibleLayers;

                // gotPolygons stays true only when no chosen layer is a segmented polygon layer.
                // When visibleLayers came from candidateVisibleLayers, it is always false, because
                // that list holds only segmented polygons.
                bool gotPolygons = true;
                foreach( MapLayer ml in visibleLayers )
                {
                    if( ml.Layer.Type == LayerType.Polygon && ml.Layer.Segmented )
                    {
                        gotPolygons = false;
                        break;
                    }
                }

                IProjection projection = Projection;

                foreach( MapLayer ml in visibleLayers )
                {
                    if( ml.Visible && ml.Layer.Type == LayerType.Polygon )
                    {
                        // If any segmented polygon layer is present, only segmented polygon layers
                        // widen the box; otherwise every polygon layer does. Non-polygon layers
                        // never contribute.
                        if( ml.Layer.Segmented || gotPolygons )
                            rt = rt.CombineL( ml.GetLayerMapBox( projection ) );
                    }
                }

                // Each side is clamped to ±10,000,000. For example, a left edge of -30,000,000
                // becomes -10,000,000, while a right edge of 500 is unchanged.
                if ( rt.Left < -10000000f )
                {
                    rt.Left = -10000000f;
                }
                if ( rt.Right > 10000000f )
                {
                    rt.Right = 10000000f;
                }
                if ( rt.Top > 10000000f )
                {
                    rt.Top = 10000000f;
                }
                if ( rt.Bottom < -10000000f )
                {
                    rt.Bottom = -10000000f;
                }
                return rt;
            }
            catch
            {
                // The catch rolls back before rethrowing; the finally block still runs
                // CommitTransaction on every exit, including the normal return.
                _owner.RollbackTransaction();
                throw;
            }
            finally
            {
                _owner.CommitTransaction();
            }
        }

        /// <summary>
        /// Maps a rectangle given in percent of EffectiveRectangle to absolute units, measured from
        /// its left and bottom edges. Example: left 0, bottom 0, width 200, height 100 and
        /// percentages (10, 20, 50, 80) give (20, 20, 100, 80).
        /// </summary>
        private RECTANGLE GetPartialRectangle( RectF percentRect )
        {
            RECTANGLE rect = EffectiveRectangle;

            return new RECTANGLE( new RectF( rect.Left + 0.01f * percentRect.Left * rect.AbsWidth, rect.Bottom + 0.01f * percentRect.Top * rect.AbsHeight, rect.Left + 0.01f * percentRect.Right * rect.AbsWidth, rect.Bottom + 0.01f * percentRect.Bottom * rect.AbsHeight ) );
        }

        public MapGridDescription Grid
        {
            get
            {
                if( _disposed )
                    throw new ObjectDisposedException( MethodBase.GetCurrentMethod().DeclaringType.FullName );

                Transaction trans = _owner.StartAndGetTransaction( null );

                try
                {
                    _owner.ReadLock( trans );
                    return _grid;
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
                if( _disposed )
                    throw new ObjectDisposedException( MethodBase.GetCurrentMethod().DeclaringType.FullName );

                Transaction trans = _owner.StartAndGetTransaction( "TA_SetGrid" );

                try
                {
                    _owner.WriteLock( trans );

                    // GridChanged fires twice, with false before the change and true after it, so
                    // listeners see both sides of it within the same transaction.
                    EventHub.FireEvent( trans, this, EventHub.EventType.GridChanged, false );

                    // The memento is saved before _grid is replaced, so the transaction records
                    // the previous grid.
                    trans.SaveObjectMemento( this );
                    _grid = value;
                    // Example: a requested spacing of 40 is stored as 100; 250 stays 250.
                    _grid.ApproximateSpacing = Math.Max( _grid.ApproximateSpacing, 100 ); // no grid lines with less spacing than 100

                    EventHub.FireEvent( trans, this, EventHub.EventType.GridChanged, true );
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

        public INorthArrowElement GetFirstNorthArrow()
        {
            if( _disposed )
                throw new ObjectDisposedException( MethodBase.GetCurrentMethod().DeclaringType.FullName );

            Transaction trans = _owner.StartAndGetTransaction( null );

            try
            {
                _owner.ReadLock( trans );

                // The owning layout's elements, including those inside groups, are collected into
                // one flat list so that nested accessories are found too.
                Collection<LayoutElement> allElements = new Collection<LayoutElement>();
                foreach( LayoutElement member in ( (Layout)_owner ).AllElements )
                {
                    GroupElement.AddFlatLayoutElements( member, allElements );
                }

                foreach( LayoutElement member in allElements )
                {
                    if( member is NorthArrowElement )
                    {
                        NorthArrowElement north = (NorthArrowElement)member;

                        // Matching is by layout element key, not by reference, and the first match
                        // in flattened order wins. If there is none, the method returns null.
                        if( north.Map != null && ( (ILayoutElement)north.Map ).Key == _key )
                            return north;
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

        public IMapScaleElement GetFirstMapScale()
        {
            if( _disposed )
                throw new ObjectDisposedException( MethodBase.GetCurrentMethod().DeclaringType.FullName );

            Transaction trans = _owner.StartAndGetTransaction( null );

            try
            {
                _owner.ReadLock( trans );

                // Same flattening and key match as GetFirstNorthArrow, here for map scale
                // elements.
                Collection<LayoutElement> allElements = new Collection<LayoutElement>();
                foreach( LayoutElement member in ( (Layout)_owner ).AllElements )
                {
                    GroupElement.AddFlatLayoutElements( member, allElements );
                }

                foreach( LayoutElement member in allElements )
                {
                    if( member is MapScaleElement )
                    {
                        MapScaleElement scale = (MapScaleElement)member;

                        if( scale.Map != null && ( (ILayoutElement)scale.Map ).Key == _key )
                            return scale;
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

        public bool NeedsCompleteRedraw
        {
            get
            {
                if( _disposed )
                    throw new ObjectDisposedException( MethodBase.GetCurrentMethod().DeclaringType.FullName );

                Transaction trans = _owner.StartAndGetTransaction( null );

                try
                {
                    _owner.ReadLock( trans );

                    // A non-zero tilt angle or an active grid each force a full redraw.
                    if( _tiltAngle != 0.0 )
                        return true;

                    if( _grid.Active )
                        return true;

                    // only redraw content without update if there's no tilt angle and grid is not active... 
                    return false;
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
        /// Moves the float by one step in its bit pattern, changing it by the smallest amount the
        /// representation allows. It works on a copy of the argument, not on the caller's value.
        /// </summary>
        private unsafe float EpsilonChange( float f )
        {
            float d = f;
            int* b = (int*)&d;

            // Check for 0
            if( f == 0 )
            {
                *b = 1;
                return d;
            }

            // If the low four bits of the pattern are all zero, the pattern is incremented;
            // otherwise it is decremented. A value of zero instead becomes the pattern 1, the
            // smallest positive float.
            if( ( *b & 0xF ) == 0 )
                *b += 1;
            else
                *b -= 1;

            return d;
        }

        /// <summary>
        /// Tries to find a "nice" value smaller than the given approximated value and changes
        /// the size accordingly. Uses separate nice values for the first digit to create a smooth
        /// animation when scrolling. Returns the power of ten that is missing in the changed value.
        /// </summary>
        internal static int ScaleDownNice( ref double value, ref float size )
        {
            // Zero returns 0 and leaves both value and size unchanged; it also avoids dividing by
            // value below.
            if( value == 0 )
                return 0;

            double val = value;
            int power = 0;
            int sPower = 0;
            int c;

            // These two loops bring val into [1, 10). c counts the divisions by ten, and sPower
            // (mirrored in power) counts the multiplications.
            for( c = 0; val >= 10; c++ )
            {
                val /= 10;
            }

            for( ; val < 1; sPower++ )
            {
                val *= 10;
                power++;
            }

            // Below 3, the value is floored to a half step, e.g. 2.7 → 5.4 → 5 → 2.5; from 3
            // upward it is floored to a whole digit, e.g. 7.8 → 7.
            if( val < 3 )
            {
                val *= 2;

                val = Math.Floor( val );

                val /= 2;

                // With no division (value below 10), a half step needs one more decimal. For
                // example, 0.27 becomes 0.25 and returns 2, while 2700 becomes 2500 and returns 0.
                if( c == 0 )
                    power++;
            }
            else
            {
                val = Math.Floor( val );
            }

            // The loops undo the normalization, e.g. 7 with sPower 2 gives 0.07 for an input of
            // 0.078.
            for( int i = 0; i < c; i++ )
            {
                val *= 10;
            }
            for( int i = 0; i < sPower; i++ )
            {
                val /= 10;
            }

            // size shrinks in the same ratio as value. Example: value 2700 and size 10 give value
            // 2500 and size about 9.26.
            size *= (float)( val / value );
            value = val;

            return power;
        }

        /// <summary>
        /// Rounds the given value to one digit + the amount of power of ten that could not be kept.
        /// Returns the power of ten that has not been used for rounding.
        /// </summary>
        internal static int RoundNice( ref double value )
        {
            // Values of at least 9.95 are just rounded to an integer and need no decimals.
            if( value >= 9.95f )
            {
                value = Math.Round( value );
                return 0;
            }

            int power = 0;
            // The value is scaled up until it reaches 9.95, so it is rounded as an integer between
            // 10 and 100. Example: 0.347 → 34.7 with power 2 → 35 → 0.35, and the method returns
            // 2.
            while( value < 9.95f )
            {
                value *= 10;
                power++;
            }

            // Example: 9.9 scales to 99, rounds to 99 and comes back as 9.9 with power 1.
            value = Math.Round( value );

            for( int i = 0; i < power; i++ )
            {
                value /= 10;
            }

            return power;
        }

        internal override void RememberMapsAndAccessories( List<Map> maps, List<MapLegendElement> legends, List<MapScaleElement> mapScales, List<NorthArrowElement> northArrows )
        {
            // A map adds only itself to the list; the legend, scale and north arrow lists are left
            // untouched.
            maps.Add( this );
        }

        internal void GetReferencingMapLayers( Layer layer, List<MapLayer> list )
        {
            foreach( MapLayer mapLayer in MapLayers )
            {
                // Casting to object forces reference comparison, so only the same Layer instance
                // matches. Matches are appended to the caller's list without clearing it.
                if( (object)mapLayer.Layer == (object)layer )
                    list.Add( mapLayer );
            }
        }

        internal override void GetUsedResources( Dictionary<string, bool> usedResourceKeys )
        {
            foreach( MapLayer mapLayer in MapLayers )
            {
                foreach( ILayerRenderer lr in mapLayer.Renderers )
                {
                    // Every renderer of a map layer is expected to implement IBackendRenderer;
                    // otherwise the cast throws.
                    IBackendRenderer renderer = (IBackendRenderer)lr;
                    renderer.GetUsedResources( usedResourceKeys );
                }
            }
        }

        internal override void DuplicateBlocks( LayoutElement copiedLayoutElement, Dictionary<IBackendRenderer, object> rendererList, ObjectOrderDictionary layerObjectOrders )
        {
            Map newMap = (Map)copiedLayoutElement;

            IList myMapLayers = MapLayers;
            IList newMapLayers = newMap.MapLayers;

            // Map layers are paired by index, so the copy must have at least as many layers, in
            // the same order. Each pair gets the object order stored under the key of its layer.
            for( int i = 0; i < myMapLayers.Count; i++ )
            {
                MapLayer myMapLayer = (MapLayer)myMapLayers[ i ];
                IList<ImportObjectDescription> objectOrderList = layerObjectOrders[ ( (IProjectMember)myMapLayer.Layer ).Key ];
                myMapLayer.DuplicateBlocks( (MapLayer)newMapLayers[ i ], objectOrderList, rendererList );
            }
        }

        /// <summary>
        /// Operands are evaluated left to right, so the base element prepares its output before the
        /// map's root group does. The returned count is the sum of the three parts.
        /// </summary>
        internal override int PrepareExport( System.IO.Stream stream, ObjectOrderDictionary exportedKeyTable, LayoutExportCoverage coverage,
            Dictionary<IBackendRenderer, object> rendererList, Renderers.ObjectRenderer objRenderer, List<IProjectMember> exportedMembers, ref bool projectDependent )
        {
            // The map layers write their layers (as the coverage asks) and their renderers'
            // resources ahead of the layout record; 4 counts the map's version number.
            return base.PrepareExport( stream, exportedKeyTable, coverage, rendererList, objRenderer, exportedMembers, ref projectDependent ) + 4
                + _rootGroup.PrepareExport( stream, exportedKeyTable, rendererList, coverage, exportedMembers, ref projectDependent );
        }

        internal override void ExportBlocks( System.IO.Stream stream, ObjectOrderDictionary exportedMembers, Dictionary<IBackendRenderer, object> rendererList, LayoutExportCoverage coverage )
        {
            // In the order of the map layers in the XML, each in the object order PrepareExport
            // entered for its layer.
            foreach( MapLayer mapLayer in MapLayers )
                mapLayer.ExportBlocks( stream, exportedMembers[ ( (IProjectMember)mapLayer.Layer ).Key ], rendererList );
        }

        /// <summary>
        /// A count of zero or less removes this map from the draw cache. The count is then passed
        /// to each current map layer.
        /// </summary>
        internal override void UpdateReferences( int count )
        {
            if( count <= 0 )
                Backend.DrawCache.Delete( this );

            foreach( MapLayer mapLayer in MapLayers )
            {
                mapLayer.UpdateReferences( count );
            }

            // Removed layers always get a count of 0. The loop runs over a copy, so changes to
            // _removedLayers during these calls cannot break the enumeration.
            List<MapLayer> removedLayers = new List<MapLayer>( _removedLayers );
            foreach( MapLayer mapLayer in removedLayers )
            {
                mapLayer.UpdateReferences( 0 );
            }
        }
    }
}
