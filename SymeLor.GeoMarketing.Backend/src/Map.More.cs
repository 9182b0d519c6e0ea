using System;
using System.Collections.Generic;
using System.Drawing;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Backend.Renderers;

namespace SymeLor.GeoMarketing.Backend
{
    public partial class Map
    {
        /// <summary>
        /// The item whose skin a map layer is drawn with: its mixin when it comes from one,
        /// else the map layer itself.
        /// </summary>
        internal static IMapItem SelectSkinItem( MapMixin mixin, MapLayer mapLayer )
        {
            if( mixin != null )
                return mixin;
            return mapLayer;
        }

        /// <summary>
        /// All map layers in drawing order, each once for its objects (false) and once for its
        /// labels (true); a map layer of a mixin stands there as its mixin, the item the draw cache
        /// asks the level of for the mixin's renderers. Labels with LabelsOnTop follow after all
        /// map layers, as in AllDrawnRenderers.
        /// </summary>
        internal List<KeyValuePair<MapItem, bool>> GetMapItemList()
        {
            List<KeyValuePair<MapItem, bool>> result = new List<KeyValuePair<MapItem, bool>>();
            List<KeyValuePair<MapItem, bool>> topLabels = new List<KeyValuePair<MapItem, bool>>();
            foreach( KeyValuePair<MapLayer, MapMixin> kvp in AllMapLayers )
            {
                MapLayer ml = kvp.Key;
                MapItem item = kvp.Value != null ? (MapItem)kvp.Value : ml;
                result.Add( new KeyValuePair<MapItem, bool>( item, false ) );
                if( ml.LabelRenderer == null )
                    continue;
                if( ml.LabelsOnTop )
                    topLabels.Add( new KeyValuePair<MapItem, bool>( item, true ) );
                else
                    result.Add( new KeyValuePair<MapItem, bool>( item, true ) );
            }
            result.AddRange( topLabels );
            return result;
        }

        /// <summary>
        /// Label overlap data of every label renderer drawn at scale, for the layout rectangle
        /// and its geo box. With layersToCompute only those map layers are computed.
        /// A cancelled run returns what was computed so far.
        /// </summary>
        internal Dictionary<IBackendRenderer, MapLayerOverlapData> CalculateOverlapData( DrawManager dm, DrawManagerBuffer dmBuffer, float scale,
            BoundingBox geoBox, RECTANGLE rectangle, MapLayer[] layersToCompute, FutureCancelCallback cancelled )
        {
            Dictionary<IBackendRenderer, MapLayerOverlapData> result = new Dictionary<IBackendRenderer, MapLayerOverlapData>();
            foreach( KeyValuePair<IBackendRenderer, MapMixin> kvp in AllDrawnRenderers( scale, false ) )
            {
                if( cancelled() )
                    break;
                LabelRenderer label = kvp.Key as LabelRenderer;
                if( label == null )
                    continue;
                MapLayer ml = label.MapLayer as MapLayer;
                if( layersToCompute != null && Array.IndexOf( layersToCompute, ml ) < 0 )
                    continue;
                dm.SkinItem = SelectSkinItem( kvp.Value, ml );
                result[label] = label.GetLocalOverlapData( dm, (MapItem)dm.SkinItem, geoBox, rectangle, null );
            }
            return result;
        }

        /// <summary>
        /// Label overlap data of the map layer's labels in the overlap tile worldTileRect, computed
        /// for the whole map so labels of other layers are taken into account. The empty
        /// rectangle 0,0,0,0 stands for no tile: then there is none (null).
        /// </summary>
        internal MapLayerOverlapData CalculateOverlapData( MapLayer mapLayer, MapItem skinItem, DrawManager dm, float scale,
            BoundingBox geoBox, RECTANGLE worldTileRect, FutureCancelCallback cancelled )
        {
            IBackendRenderer label = (IBackendRenderer)mapLayer.LabelRenderer;
            if( label == null || worldTileRect.Equals( new RECTANGLE( 0, 0, 0, 0 ) ) || cancelled() )
                return null;
            using( OverlapFutureManager overlapManager = new OverlapFutureManager( this, dm.LDC ) )
            {
                MapLayerOverlapData data;
                overlapManager.GetMapOverlapData( worldTileRect ).TryGetValue( label, out data );
                return data;
            }
        }

        /// <summary>
        /// Draws the meridians and parallels of the grid over the map content. The grid's spacing
        /// is a distance on the page (layout units of 1/100 mm); at the map's scale it gives the
        /// step in degrees, rounded to a readable one.
        /// </summary>
        private unsafe void DrawGrid( DrawManager drawManager, DrawManagerBuffer dmBuffer, BoundingBox geoBox )
        {
            // spacing * scale / 100000 metres on the ground, about 111.32 km to a degree
            double step = _grid.ApproximateSpacing * (double)_scale / 100000.0 / 111320.0;
            RoundSpacing( ref step, _grid.LabelStyle );
            int west = Math.Max( geoBox.West, -180000000 ), east = Math.Min( geoBox.East, 180000000 );
            int south = Math.Max( geoBox.South, -90000000 ), north = Math.Min( geoBox.North, 90000000 );
            if( west >= east || south >= north )
                return;
            List<int> meridians = GridLines( west, east, step ), parallels = GridLines( south, north, step );

            drawManager.ClearObject( dmBuffer );
            drawManager.LayerType = LayerType.Line;
            drawManager.InitPens( 1 );
            drawManager.SetupPen( 0, _grid.Pen );
            // each line is drawn through 65 points, so that it follows the projection's curves
            const int Steps = 64;
            Point[] line = new Point[Steps + 1];
            fixed( Point* p = line )
            {
                foreach( int x in meridians )
                {
                    for( int i = 0; i <= Steps; i++ )
                        line[i] = new Point( x, (int)( south + (long)( north - south ) * i / Steps ) );
                    drawManager.AddGeoPoints( p, line.Length, dmBuffer );
                    drawManager.EndPart( dmBuffer );
                }
                foreach( int y in parallels )
                {
                    for( int i = 0; i <= Steps; i++ )
                        line[i] = new Point( (int)( west + (long)( east - west ) * i / Steps ), y );
                    drawManager.AddGeoPoints( p, line.Length, dmBuffer );
                    drawManager.EndPart( dmBuffer );
                }
            }
            drawManager.DrawObject( 0, -1, -1, dmBuffer );
            if( _grid.LabelActive )
                DrawGridLabels( drawManager, meridians, parallels, west, south );
        }

        /// <summary>
        /// The grid lines between from and to (microdegrees), each a whole multiple of the step in
        /// degrees, rounded to the microdegree on its own: a step of 2' (33333.3 microdegrees)
        /// keeps its lines on whole minutes.
        /// </summary>
        private static List<int> GridLines( int from, int to, double step )
        {
            List<int> result = new List<int>();
            double microStep = Math.Max( 1.0, step * 1000000.0 );
            for( long k = (long)Math.Ceiling( from / microStep ); k * microStep <= to; k++ )
                result.Add( (int)Math.Round( k * microStep ) );
            return result;
        }

        /// <summary>
        /// Labels each meridian at the map's bottom edge and each parallel at its left edge with
        /// its degree in the grid's label style and font, just beside the line inside the map;
        /// a label the map's edge would cut off is left out.
        /// </summary>
        private void DrawGridLabels( DrawManager drawManager, List<int> meridians, List<int> parallels, int west, int south )
        {
            const int Gap = 50; // half a millimetre on the page between line, edge and text
            RECTANGLE r = EffectiveRectangle;
            drawManager.InitFonts( 1 );
            drawManager.SetupFont( 0, _grid.Font );
            foreach( int x in meridians )
            {
                PointF layout = Transformation.ApplyForward( Projection.Project( new Point( x, south ) ) );
                string text = FormatGridDegree( x, _grid.LabelStyle );
                if( layout.X + Gap + drawManager.StringWidth( text, _grid.Font ) <= r.Right )
                    drawManager.DrawTextAtLayoutPoint( new Point( (int)layout.X + Gap, r.Bottom + Gap ), 0f, text, ContentAlignment.BottomLeft, 0 );
            }
            foreach( int y in parallels )
            {
                PointF layout = Transformation.ApplyForward( Projection.Project( new Point( west, y ) ) );
                // none in the row of the meridians' labels, where the two would overlap, nor cut
                // off by the top edge (a font's height from the edge, as the font measures its text)
                if( layout.Y < r.Bottom + _grid.Font.Size || layout.Y + Gap + _grid.Font.Size > r.Top )
                    continue;
                drawManager.DrawTextAtLayoutPoint( new Point( r.Left + Gap, (int)layout.Y + Gap ), 0f, FormatGridDegree( y, _grid.LabelStyle ), ContentAlignment.BottomLeft, 0 );
            }
        }

        /// <summary>
        /// A grid line's degree (in microdegrees) as its label shows it: decimal degrees, or
        /// degrees, minutes and seconds as the status bar writes them.
        /// </summary>
        private static string FormatGridDegree( int microDegrees, GridLabelStyle style )
        {
            string sign = microDegrees < 0 ? "-" : "";
            if( style != GridLabelStyle.DegreeMinuteSecond )
                return sign + ( Math.Abs( microDegrees ) / 1000000.0 ).ToString( "0.######" ) + "\u00b0";
            long seconds = (long)Math.Round( Math.Abs( microDegrees ) * 3600L / 1000000.0 );
            return sign + seconds / 3600 + "\u00b0 " + ( seconds / 60 % 60 ).ToString( "00" ) + "' " + ( seconds % 60 ).ToString( "00" ) + "\"";
        }

        /// <summary>
        /// Rounds a grid spacing to a readable step. Degree-minute-second grids step in
        /// 1, 2, 5, 10, 15, 30 seconds or minutes below one degree; all others in 1, 2 or 5
        /// times a power of ten.
        /// </summary>
        internal static void RoundSpacing( ref double spacing, GridLabelStyle style )
        {
            if( spacing <= 0 )
                return;
            if( style == GridLabelStyle.DegreeMinuteSecond && spacing < 1.0 )
            {
                double[] steps = { 1, 2, 5, 10, 15, 30, 60, 120, 300, 600, 900, 1800, 3600 };
                foreach( double step in steps )
                {
                    if( step / 3600.0 >= spacing )
                    {
                        spacing = step / 3600.0;
                        return;
                    }
                }
            }
            double power = Math.Pow( 10, Math.Floor( Math.Log10( spacing ) ) );
            double mantissa = spacing / power;
            if( mantissa < 1.5 )
                mantissa = 1;
            else if( mantissa < 3.5 )
                mantissa = 2;
            else if( mantissa < 7.5 )
                mantissa = 5;
            else
                mantissa = 10;
            spacing = mantissa * power;
        }
    }
}
