/*
 * Stores the directed road segments of a routing network in a B-tree ordered by start Hilbert
 * code, start point, start level and extended object index, so all entries leaving one vertex lie
 * next to each other. BuildFromLayers turns each layer object into one loop entry or two mirrored
 * entries, sorts them in a CachedBTree and streams them through ObjectFeeder into BuildNew.
 * Lookups seek the smallest key of a point or vertex and walk forward with Next until the start
 * changes. The two hierarchy builders route between tiles made from shifted Hilbert codes, write
 * levels 1 to 32 back into the entries and resume from snapshot files.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using SymeLor.GeoMarketing.Shared;
using System.Collections.Generic;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using System.Threading;
using SymeLor.GeoMarketing.LowLevelBackend;
using System.Linq;
using System.Globalization;


namespace SymeLor.GeoMarketing.Backend
{
    // Sub-Datenblock eines RoutingIndex. Enthält die Straßenabschnitte des Routingnetzes.
    // Die Einträge des BTree sind nach Hilbert-Code, Startpunkt, Startebene und ExtObjectIndex
    // sortiert. Endpunkt, Fahrtrichtung, Geschwindigkeit, Länge und Hierarchiestufe der
    // einzelnen Straßenabschnitte finden sich in der Value des BTree-Eintrags.
    internal class RoutingTree: ProjectBTree
    {
        /// <summary>
        /// Kept beside the base class state so BuildFromLayers can start, lock, roll back and
        /// commit its transaction on the index and reach the project's backend for progress
        /// reporting.
        /// </summary>
        private RoutingIndex _index;

        /// <summary>
        /// The key and value sizes handed to the base are the packed struct sizes, so every stored
        /// record matches the explicit field offsets declared below byte for byte.
        /// </summary>
        public unsafe RoutingTree( RoutingIndex index, long offset, int blockCode )
            :
            base( index, index, offset, sizeof( RoutingTreeKey ), sizeof( RoutingTreeValue ), blockCode )
        {
            _index = index;
        }

        /// <summary>
        /// The base tree compares raw key buffers through this method, so the stored order is
        /// exactly RoutingTreeKey.CompareTo; every seek key built elsewhere with level -128 or
        /// ExtObjectIndex long.MinValue depends on this order to land before all entries of a point
        /// or vertex.
        /// </summary>
        protected unsafe override int CompareKeys( void* aVoid, void* bVoid )
        {
            {
                RoutingTreeKey* a = (RoutingTreeKey*)aVoid, b = (RoutingTreeKey*)bVoid;
                return a->CompareTo(*b);
            }
        }

        /// <summary>
        /// Returns the offset BuildNew reports for the freshly written data and widens bbox by
        /// every start and end point it stores. All work runs inside one transaction with the index
        /// write lock held; any exception, including the cancellation raised from the progress
        /// dialog, reaches the catch block, which rolls the transaction back and rethrows.
        /// </summary>
        public unsafe long BuildFromLayers( Layer[] layers, byte expressSpeed, out BoundingBox bbox )
        {
            Transaction t = _index.StartAndGetTransaction( "TA_BuildRoutingTree" );
            try
            {
                // The lock is taken before any layer is read, so the tree is not observed half
                // built by other users of the index.
                _index.WriteLock( t );


                // The box starts empty and only grows through Extend, so layers without usable
                // geometry leave it empty.
                bbox = BoundingBox.CreateEmptyBoundingBox();


                // This sum only sets the upper bound of the progress bar; the loop below steps
                // once per physical slot that is neither deleted nor grouped, which can differ
                // from ObjectCount.
                int objectCount = 0;
                foreach( Layer layer in layers )
                {
                    objectCount += layer.ObjectCount;
                }


                // Entries are produced in layer order, not key order, so they are first inserted
                // into this sorted staging tree; ObjectFeeder can then hand them to BuildNew in
                // ascending key order. It is disposed in the inner finally, also when building
                // fails.
                CachedBTree<RoutingTreeKey,RoutingTreeValue> origData =
                    new CachedBTree<RoutingTreeKey,RoutingTreeValue>( Backend.CacheManager, false );
                try
                {


                Progress prog = new Progress( "Progress_BuildRoutingTree", 0, objectCount, 0, true );
                EventProgressParam ep = ((IProgress)_index.Project.Backend).CreateProgress( prog );
                ep.FireStart();


                // objectIndex counts inserted entries and becomes the element count given to
                // BuildNew, while i counts processed objects for the progress steps; a normal
                // segment adds two to objectIndex, a loop only one.
                int objectIndex = 0, i = 0;
                try
                {
                    foreach( Layer layer in layers )
                    {
                        // The layer's integer key goes into the upper 32 bits and the slot index
                        // lci is ORed into the lower 32 bits, making the index unique across
                        // layers. Example: layer key 5 and slot 7 give 5 shifted by 32 plus 7,
                        // that is 21474836487. Because lci is never negative the OR cannot disturb
                        // the upper half.
                        long extIndexStart = Tools.GetIntKey( layer.Key );
                        extIndexStart <<= 32;


                        // Columns are recognised by lower-cased name only; each role stays null
                        // when no column matches, and if two columns match the same role the later
                        // one in layer.Columns wins.
                        Column onewayColumn = null, startLevelColumn = null, endLevelColumn = null,
                               speedColumn = null, frcColumn = null;
                        foreach( Column column in layer.Columns )
                        {
                            switch( column.Name.ToLower( System.Globalization.CultureInfo.InvariantCulture ) )
                            {
                            case "oneway":

                                onewayColumn = column;

                                break;


                            case "startlevel":
                            case "f_elev":

                                startLevelColumn = column;

                                break;


                            case "endlevel":
                            case "t_elev":

                                endLevelColumn = column;

                                break;


                            case "km/h":
                            case "kph":

                                speedColumn = column;

                                break;


                            case "frc":

                                frcColumn = column;

                                break;
                            }
                        }


                        // lci is the physical slot index, so it is the same index used for the
                        // column reads and for ExtObjectIndex below.
                        for( int lci = 0; lci < layer.PhysicalObjectCount_Impl; ++lci )
                        {
                            if( layer.IsDeletedOrGrouped_Impl( lci ) == true )
                            {
                                continue;
                            }


                            // Progress and cancellation are checked once per object; the thrown
                            // exception travels to the outer catch and rolls the whole build back,
                            // and the inner finally resets the progress display first.
                            ep.FireStep( i++ );
                            if( ep.Cancelled == true )
                            {
                                throw new TransactionCancelledException();
                            }


                            // express becomes true for functional road class 0 or when the speed
                            // reaches expressSpeed, and is forced back to false for a oneway value
                            // of N.
                            bool express = false;


                            // A value is read only when the column cannot hold nulls or the
                            // current cell is not null; Convert.ToInt32 throws on a value it
                            // cannot convert, which aborts and rolls back the build.
                            if( frcColumn != null )
                            {
                                if( frcColumn.IsNullable_Impl == false || frcColumn.IsNull_Impl(lci) == false )
                                {
                                    int frc = Convert.ToInt32( frcColumn[lci] );
                                    express = ( frc == 0 );
                                }
                            }


                            // The empty default falls through to the default branches below, so a
                            // missing or null oneway value stores the segment as passable in both
                            // directions.
                            string oneway = "";
                            if( onewayColumn != null )
                            {
                                if( onewayColumn.IsNullable_Impl == false || onewayColumn.IsNull_Impl(lci) == false )
                                {
                                    oneway = onewayColumn[lci].ToString().ToUpperInvariant();
                                }
                            }


                            // Only the first part's coordinates are used; objects without parts
                            // are counted for progress but produce no entries.
                            IGeoObject geo = layer.GetGeoObject_Unsorted_Impl( lci );

                            if( geo.PartCount != 0 )
                            {
                                // The first coordinate becomes the start point and the last the
                                // end point, so a part holding a single point yields start equal
                                // to end and is stored as a loop.
                                Point[] coords = geo.GetCoords( 0 );


                                RoutingTreeKey rtk;
                                rtk.StartPoint = coords[0];

                                bbox.Extend( rtk.StartPoint );


                                // The Hilbert code is the first key component, so spatially near
                                // start points sort near each other; it is always computed from
                                // the same point stored in the key, which keeps all entries of one
                                // point contiguous.
                                rtk.StartHilbertCode = GeometryTools.CalcHilbertCode( rtk.StartPoint );


                                // The level defaults to 0 when the column is absent or the cell is
                                // null; Convert.ToSByte throws for values outside -128 to 127,
                                // aborting the build.
                                if( startLevelColumn != null )
                                {
                                    if(startLevelColumn.IsNullable_Impl == false ||startLevelColumn.IsNull_Impl( lci ) == false)
                                    {
                                        rtk.StartLevel = Convert.ToSByte( startLevelColumn[lci] );
                                    }
                                    else
                                    {
                                        rtk.StartLevel = 0;
                                    }
                                }
                                else
                                {
                                    rtk.StartLevel = 0;
                                }
                                    

                                // Both directed entries of a segment carry this same index, which
                                // is how later code recognises them as one road object and gives
                                // both the same hierarchy level.
                                rtk.ExtObjectIndex = extIndexStart | lci;


                                RoutingTreeValue rtv;
                                    
                                rtv.EndPoint = coords[coords.Length - 1];


                                bbox.Extend( rtv.EndPoint );


                                if( endLevelColumn != null )
                                {
                                    if(endLevelColumn.IsNullable_Impl == false  || endLevelColumn.IsNull_Impl( lci ) == false)
                                    {                                            
                                        rtv.EndLevel = Convert.ToSByte( endLevelColumn[lci] );
                                    }
                                    else
                                    {
                                        rtv.EndLevel = 0;
                                    }
                                }
                                else
                                {
                                    rtv.EndLevel = 0;
                                }
                                    
                                // The stored length is a float in the units
                                // GeometryTools.TotalLength returns; hierarchy code multiplies it
                                // by a per-speed factor to obtain minutes.
                                rtv.Kilometers = GeometryTools.TotalLength( coords, false );


                                // Speed defaults to 50 when the column is missing or the cell is
                                // null; Convert.ToByte throws above 255 or below 0. Only a speed
                                // read from the column can set express, the default 50 never does.
                                if( speedColumn != null )
                                {
                                    if(speedColumn.IsNullable_Impl == false || speedColumn.IsNull_Impl( lci ) == false )
                                    {
                                        byte speed = Convert.ToByte( speedColumn[lci] );
                                        rtv.Speed = speed;

                                        if( speed >= expressSpeed )
                                        {
                                            express = true;
                                        }
                                    }
                                    else
                                    {
                                        rtv.Speed = 50;
                                    }
                                }
                                else
                                {
                                    rtv.Speed = 50;
                                }
                                    

                                // A value of N stores speed 0 and clears both express and the
                                // oneway text, so the segment falls into the bidirectional default
                                // case below. oneway was already upper-cased, so the ignore-case
                                // comparison adds no further cases.
                                if( oneway.Equals( "N", StringComparison.InvariantCultureIgnoreCase ) == true )
                                {
                                    rtv.Speed = 0;
                                    express = false;
                                    oneway = "";
                                }


                                // -1 marks an entry whose hierarchy level has not been computed;
                                // both hierarchy builders overwrite it before reading levels.
                                rtv.HierarchyLevel = -1;


                                // A loop segment, same point and same level at both ends, gets a
                                // single entry with direction code 3 and no reverse twin; it is
                                // skipped by all routing code, which ignores codes 2 and 3 or
                                // entries whose start equals their end.
                                if( rtk.StartPoint.Equals( rtv.EndPoint ) == true && rtk.StartLevel == rtv.EndLevel )
                                {
                                    rtv.Direction_Express = 3;
                                    if( express )
                                    {
                                        rtv.Direction_Express |= ExpressMask;
                                    }


                                    ++objectIndex;

                                    origData.Insert( rtk, rtv );

                                    continue;
                                }

                                                                
                                // F or FT gives code 1 on this forward entry and 2 on its twin; B
                                // or TF gives the opposite; anything else gives 0 on both. The
                                // hierarchy code treats codes 0 and 1 as passable from an entry's
                                // start to its end.
                                switch( oneway )
                                {
                                case "F":
                                case "FT":

                                    rtv.Direction_Express = 1;

                                    break;


                                case "B":
                                case "TF":

                                    rtv.Direction_Express = 2;

                                    break;

                                        
                                default:

                                    rtv.Direction_Express = 0;

                                    break;
                                }


                                // The express flag sits in bit 0x10 so the low four bits stay free
                                // for the direction code, which readers extract with the mask
                                // 0x0F.
                                if( express == true )
                                {
                                    rtv.Direction_Express |= ExpressMask;
                                }


                                ++objectIndex;

                                origData.Insert( rtk, rtv );
                                

                                // The reverse twin starts at the segment's end point and level, so
                                // a lookup by either end finds the segment; length and speed are
                                // copied, only the direction code is mirrored.
                                RoutingTreeKey rtk2;
                                rtk2.StartPoint = rtv.EndPoint;
                                rtk2.StartHilbertCode = GeometryTools.CalcHilbertCode( rtk2.StartPoint );
                                rtk2.StartLevel = rtv.EndLevel;
                                rtk2.ExtObjectIndex = extIndexStart | lci;


                                RoutingTreeValue rtv2;
                                rtv2.EndPoint = rtk.StartPoint;
                                rtv2.EndLevel = rtk.StartLevel;
                                rtv2.Kilometers = rtv.Kilometers;
                                rtv2.Speed = rtv.Speed;


                                switch( oneway )
                                {
                                case "F":
                                case "FT":

                                    rtv2.Direction_Express = 2;

                                    break;


                                case "B":
                                case "TF":

                                    rtv2.Direction_Express = 1;

                                    break;

                                        
                                default:

                                    rtv2.Direction_Express = 0;

                                    break;
                                }

                                if( express == true )
                                {
                                    rtv2.Direction_Express |= ExpressMask;
                                }
                                

                                rtv2.HierarchyLevel = -1;


                                ++objectIndex;

                                origData.Insert( rtk2, rtv2 );
                            }
                        }
                    }
                }
                finally
                {
                    ep.FireReset();
                }


                // The feeder walks origData from its first entry, which is already in key order,
                // and hands one key and value per call to BuildNew until it reports the end.
                ObjectFeeder of = new ObjectFeeder( origData );

                long offset = BuildNew( objectIndex, 1.0f, new NextElementDelegate( of.NextElement ), t );


                return offset;
                }
                finally
                {
                    // Runs after BuildNew returns or throws, so the staging tree is released on
                    // every path before the transaction is finished.
                    origData.Dispose();
                }
            }
            catch
            {
                _index.RollbackTransaction();

                throw;
            }
            finally
            {
                _index.CommitTransaction();
            }
        }

        /// <summary>
        /// Orders key and value pairs by their key only, using the same ordering as the stored
        /// tree.
        /// </summary>
        private int KvpCompare( KeyValuePair<RoutingTreeKey,RoutingTreeValue> a, KeyValuePair<RoutingTreeKey,RoutingTreeValue> b )
        {
            return a.Key.CompareTo( b.Key );
        }

        /// <summary>
        /// Returns the level to use at a point. The first seek finds the first entry at or after
        /// level 0 of that point; if it starts at geoPos, its level is the lowest non-negative
        /// level there. Otherwise the search steps back one entry, or reseeks from level -128 when
        /// the first seek ran past the end. Example: levels -1 and 2 at the point give 2; only
        /// level -1 gives -1.
        /// </summary>
        public RoutingVertex GetVertex( Point geoPos )
        {
            RoutingVertex vertex = new RoutingVertex();
            vertex.GeoPosition = geoPos;


            RoutingTreeKey rtk = new RoutingTreeKey();
            rtk.StartHilbertCode = GeometryTools.CalcHilbertCode( geoPos );
            rtk.StartPoint = geoPos;
            rtk.StartLevel = 0;
            // long.MinValue puts the seek key before every entry of the same point and level,
            // whatever their object indices.
            rtk.ExtObjectIndex = long.MinValue;

            TreeEntryID tei = GetPosition( rtk );

            RoutingTreeValue rtv = new RoutingTreeValue();

            GetValue( tei, out rtk, out rtv );


            if( rtk.StartPoint.Equals( geoPos ) == true )
            {
                vertex.Level = rtk.StartLevel;

                return vertex;
            }


            // When the seek landed on a valid entry of a later point, the entry just before it is
            // the last entry that sorts below level 0 of geoPos, which is a negative-level entry
            // of geoPos if one exists.
            if( IsValid( tei ) == true )
            {
                tei = Previous( tei );
            }
            else
            {
                rtk.StartHilbertCode = GeometryTools.CalcHilbertCode( geoPos );
                rtk.StartPoint = geoPos;
                rtk.StartLevel = -128;
                rtk.ExtObjectIndex = long.MinValue;

                tei = GetPosition( rtk );
            }


            GetValue( tei, out rtk, out rtv );

            vertex.Level = rtk.StartLevel;

            return vertex;
        }

        /// <summary>
        /// Yields every directed entry leaving the vertex, in ascending ExtObjectIndex, together
        /// with its direction code from the low four bits. The seek key with long.MinValue
        /// guarantees no entry of the vertex is skipped, and the scan stops at the first entry with
        /// another point or level. The iterator is lazy, so the tree is only read while the caller
        /// enumerates.
        /// </summary>
        public IEnumerable<KeyValuePair<byte, RoutingEdge>> GetValues( RoutingVertex key )
        {
            RoutingTreeKey rtk = new RoutingTreeKey();
            rtk.StartHilbertCode = GeometryTools.CalcHilbertCode( key.GeoPosition );
            rtk.StartPoint = key.GeoPosition;
            rtk.StartLevel = key.Level;
            rtk.ExtObjectIndex = long.MinValue;

            TreeEntryID tei = GetPosition( rtk );

            RoutingTreeValue rtv = new RoutingTreeValue();

            while( IsValid( tei ) == true )
            {
                GetValue( tei, out rtk, out rtv );

                if( rtk.StartLevel != key.Level || rtk.StartPoint.Equals( key.GeoPosition ) == false )
                {
                    break;
                }


                RoutingEdge edge = new RoutingEdge();
                edge.HierarchyLevel = rtv.HierarchyLevel;
                edge.EndPoint.GeoPosition = rtv.EndPoint;
                edge.EndPoint.Level = rtv.EndLevel;
                edge.ExtendedObjectIndex = rtk.ExtObjectIndex;
                edge.IsExpress = ( rtv.Direction_Express & ExpressMask ) != 0;
                edge.Kilometers = rtv.Kilometers;
                edge.Speed = rtv.Speed;
                edge.StartPoint.GeoPosition = rtk.StartPoint;
                edge.StartPoint.Level = rtk.StartLevel;

                // The express bit is masked off the returned direction code and reported
                // separately through IsExpress.
                yield return new KeyValuePair<byte, RoutingEdge>( (byte)(rtv.Direction_Express & 0x0F), edge );


                tei = Next( tei );
            }
        }

        /// <summary>
        /// Same walk as the vertex overload, but seeded at level -128 and stopped only when the
        /// point changes, so entries of every level at that point are returned, lower levels first.
        /// </summary>
        public IEnumerable<KeyValuePair<byte, RoutingEdge>> GetValues( Point key )
        {
            RoutingTreeKey rtk = new RoutingTreeKey();
            rtk.StartHilbertCode = GeometryTools.CalcHilbertCode( key );
            rtk.StartPoint = key;
            rtk.StartLevel = -128;
            rtk.ExtObjectIndex = long.MinValue;

            TreeEntryID tei = GetPosition( rtk );

            RoutingTreeValue rtv = new RoutingTreeValue();

            while( IsValid( tei ) == true )
            {
                GetValue( tei, out rtk, out rtv );

                if( rtk.StartPoint.Equals( key ) == false )
                {
                    break;
                }


                RoutingEdge edge = new RoutingEdge();
                edge.HierarchyLevel = rtv.HierarchyLevel;
                edge.EndPoint.GeoPosition = rtv.EndPoint;
                edge.EndPoint.Level = rtv.EndLevel;
                edge.ExtendedObjectIndex = rtk.ExtObjectIndex;
                edge.IsExpress = ( rtv.Direction_Express & ExpressMask ) != 0;
                edge.Kilometers = rtv.Kilometers;
                edge.Speed = rtv.Speed;
                edge.StartPoint.GeoPosition = rtk.StartPoint;
                edge.StartPoint.Level = rtk.StartLevel;

                yield return new KeyValuePair<byte, RoutingEdge>( (byte)(rtv.Direction_Express & 0x0F), edge );


                tei = Next( tei );
            }
        }

        /// <summary>
        /// Starts from the smallest key that can exist, Hilbert code 0, minimum coordinates, level
        /// -128 and long.MinValue, so the walk covers the whole tree in key order, yielding both
        /// directed twins of each segment and loop entries once.
        /// </summary>
        public IEnumerable<RoutingEdge> GetAllEdges()
        {
            RoutingTreeKey rtk = new RoutingTreeKey();
            rtk.StartHilbertCode = 0;
            rtk.StartPoint = new Point( int.MinValue, int.MinValue );
            rtk.StartLevel = -128;
            rtk.ExtObjectIndex = long.MinValue;

            TreeEntryID tei = GetPosition( rtk );

            RoutingTreeValue rtv = new RoutingTreeValue();

            while( IsValid( tei ) == true )
            {
                GetValue( tei, out rtk, out rtv );


                RoutingEdge edge = new RoutingEdge();
                edge.HierarchyLevel = rtv.HierarchyLevel;
                edge.EndPoint.GeoPosition = rtv.EndPoint;
                edge.EndPoint.Level = rtv.EndLevel;
                edge.ExtendedObjectIndex = rtk.ExtObjectIndex;
                edge.IsExpress = ( rtv.Direction_Express & ExpressMask ) != 0;
                edge.Kilometers = rtv.Kilometers;
                edge.Speed = rtv.Speed;
                edge.StartPoint.GeoPosition = rtk.StartPoint;
                edge.StartPoint.Level = rtk.StartLevel;

                yield return edge;


                tei = Next( tei );
            }
        }

        /// <summary>
        /// Yields each distinct start point once with its full Hilbert code; this works because
        /// entries sharing a point are adjacent in key order even when their levels differ.
        /// </summary>
        internal IEnumerable<KeyValuePair<uint, Point>> GetStartPoints()
        {
            RoutingTreeKey rtk = new RoutingTreeKey();
            rtk.StartHilbertCode = 0;
            rtk.StartPoint.X = int.MinValue;
            rtk.StartPoint.Y = int.MinValue;
            rtk.StartLevel = -128;
            rtk.ExtObjectIndex = long.MinValue;

            TreeEntryID tei = GetPosition( rtk );

            RoutingTreeValue rtv = new RoutingTreeValue();

            Point prevPoint = new Point( int.MinValue, int.MinValue );
            while( IsValid( tei ) == true )
            {
                GetValue( tei, out rtk, out rtv );

                if( rtk.StartPoint.Equals( prevPoint ) == false )
                {
                    yield return new KeyValuePair<uint, Point>( rtk.StartHilbertCode, rtk.StartPoint );

                    prevPoint = rtk.StartPoint;
                }


                tei = Next( tei );
            }
        }

        /// <summary>
        /// Wraps the pointer-based base search and drops the found flag; callers use the result as
        /// the starting position of a forward scan and check IsValid or the returned key
        /// themselves.
        /// </summary>
        private unsafe TreeEntryID GetPosition( RoutingTreeKey rtk )
        {
            bool found;

            return GetPosition( &rtk, out found );
        }

        /// <summary>
        /// The base class reads into raw buffers, so the entry is read into stack locals whose
        /// addresses can be taken and then copied to the out parameters.
        /// </summary>
        private unsafe void GetValue( TreeEntryID tei, out RoutingTreeKey rtk, out RoutingTreeValue rtv )
        {
            RoutingTreeKey key = new RoutingTreeKey();
            RoutingTreeValue value = new RoutingTreeValue();

            GetValue( tei, &key, &value );

            rtk = key;
            rtv = value;
        }

        /// <summary>
        /// A negative DataOffset means this tree has no data block yet, so the copy for the new
        /// owner is created empty with offset -1; otherwise the block is copied and the new tree
        /// points at the copy with the same block code.
        /// </summary>
        public RoutingTree DuplicateTo( RoutingIndex newOwner )
        {
            if( DataOffset < 0 )
            {
                return new RoutingTree( newOwner, -1, _blockCode );
            }


            long offset = DuplicateBlock( newOwner );

            return new RoutingTree( newOwner, offset, _blockCode );
        }

        /// <summary>
        /// Adapts a CachedBTree to the pull callback BuildNew expects, handing out one staged entry
        /// per call in the staging tree's order.
        /// </summary>
        private class ObjectFeeder
        {
            // we feed our binary tree with object read from this tree
            private CachedBTree<RoutingTreeKey,RoutingTreeValue> _origData;

            /// <summary>
            /// Position of the next entry to hand out; a negative first component means the staging
            /// tree has been exhausted.
            /// </summary>
            private PairOf<int> _position;


            public ObjectFeeder( CachedBTree<RoutingTreeKey,RoutingTreeValue> origData )
            {
                _origData = origData;


                _position = _origData.First();
            }


            /// <summary>
            /// Writes the current entry into the buffers, advances, and returns true; returns false
            /// without touching the buffers once the end is reached. The buffers must be at least
            /// as large as the key and value structs.
            /// </summary>
            public unsafe bool NextElement( void* keyBuffer, void* valueBuffer )
            {
                if( _position[0] < 0 )
                {
                    return false;
                }


                KeyValuePair<RoutingTreeKey,RoutingTreeValue> kvp = _origData.Get( _position );


                *( (RoutingTreeKey*)keyBuffer ) = kvp.Key; 
                *( (RoutingTreeValue*)valueBuffer ) = kvp.Value;
                

                _position = _origData.Next( _position );

                
                return true;
            }
        }

        /// <summary>
        /// Explicit packed layout of a stored value: direction and express byte at 0, end point at
        /// 1 to 8, end level at 9, speed at 10, length at 11 to 14 and hierarchy level at 15 to 18.
        /// Changing an offset changes the stored record format and the size given to the base tree.
        /// </summary>
        [StructLayout( LayoutKind.Explicit, Pack = 1 )]
        private struct RoutingTreeValue
        {
            /// <summary>
            /// Low four bits hold the direction code 0 to 3, bit 0x10 marks an express segment.
            /// </summary>
            [FieldOffset( 0 )]
            public byte Direction_Express;

            [FieldOffset( 1 )]
            public Point EndPoint;


            [FieldOffset( 9 )]
            public sbyte EndLevel;
            [FieldOffset( 10 )]
            public byte Speed;
            [FieldOffset( 11 )]
            public float Kilometers;


            /// <summary>
            /// -1 after BuildFromLayers; the hierarchy builders reset it to 0 and raise it to the
            /// highest level at which the segment lies on a computed route.
            /// </summary>
            [FieldOffset( 15 )]
            public int HierarchyLevel;
        }

        /// <summary>
        /// Explicit packed layout of a stored key: Hilbert code at 0 to 3, start point at 4 to 11,
        /// start level at 12 and extended object index at 13 to 20.
        /// </summary>
        [StructLayout( LayoutKind.Explicit, Pack = 1 )]
        private struct RoutingTreeKey : IComparable<RoutingTreeKey>, IEquatable<RoutingTreeKey>
        {
            [FieldOffset( 0 )]
            public uint StartHilbertCode;

            [FieldOffset( 4 )]
            public Point StartPoint;
            [FieldOffset( 12 )]
            public sbyte StartLevel;


            [FieldOffset( 13 )]
            public long ExtObjectIndex;


            /// <summary>
            /// Compares Hilbert code, then X, then Y, then level, then object index. Since every
            /// key built here takes its Hilbert code from its own point, equal points always share
            /// a code, so all entries of one point, and within it one level, form one contiguous
            /// run; a key with level -128 and long.MinValue sorts before that whole run.
            /// </summary>
            public int CompareTo( RoutingTreeKey other )
            {
                if( this.StartHilbertCode != other.StartHilbertCode )
                {
                    return this.StartHilbertCode.CompareTo( other.StartHilbertCode );
                }

                if( this.StartPoint.X != other.StartPoint.X )
                {
                    return this.StartPoint.X.CompareTo( other.StartPoint.X );
                }

                if( this.StartPoint.Y != other.StartPoint.Y )
                {
                    return this.StartPoint.Y.CompareTo( other.StartPoint.Y );
                }

                if( this.StartLevel != other.StartLevel )
                {
                    return this.StartLevel.CompareTo( other.StartLevel );
                }


                return this.ExtObjectIndex.CompareTo( other.ExtObjectIndex );
            }

            /// <summary>
            /// Two keys are equal only when all five components match, consistent with CompareTo
            /// returning 0.
            /// </summary>
            public bool Equals( RoutingTreeKey other )
            {
                return this.CompareTo( other ) == 0;
            }
        }

        /// <summary>
        /// Identifies one outgoing entry of a vertex independently of its position in a tree: end
        /// vertex, speed, object index and length together form the dictionary key used to match
        /// entries between two trees. The object index is the extended index cast to int, which
        /// keeps only its lower 32 bits, the slot index.
        /// </summary>
        private struct RoutingHierarchySourceEdge
        {
            public RoutingVertex EndVertex;

            public byte Speed;

            public int ObjectIndex;

            public float Kilometers;

            public RoutingHierarchySourceEdge( RoutingVertex endVertex, byte speed, int objIdx, float km )
            {
                EndVertex = endVertex;

                Speed = speed;

                ObjectIndex = objIdx;

                Kilometers = km;
            }
        }

        // copies the routing hierarchy levels of an equally structured tree
        public unsafe bool ImportRoutingHierarchy( RoutingTree source )
        {
            // Copies hierarchy levels from source into this tree, walking both trees vertex by
            // vertex in key order. For each source vertex its outgoing entries are collected into
            // a dictionary; then this tree's entries of the same vertex are matched one by one and
            // take over the stored level. Here destKey and destVal hold the source's entries and
            // origKey and origVal hold this tree's. Returns false on the first mismatch, leaving
            // levels written so far in place.
            TreeEntryID dest = First();

            // An empty destination has nothing to update and counts as success, while a non-empty
            // destination with an empty source fails below.
            if( IsValid( dest ) == false )
            {
                return true;
            }


            TreeEntryID origData = source.First();

            if( source.IsValid( origData ) == false )
            {
                return false;
            }


            RoutingTreeKey origKey, destKey;
            RoutingTreeValue origVal, destVal;


            // Reused for each vertex; the value is the source entry's hierarchy level. Two source
            // entries of one vertex with identical key fields collapse into one item, the later
            // level winning.
            Dictionary<RoutingHierarchySourceEdge, int> vertexEdges = new Dictionary<RoutingHierarchySourceEdge,int>();

            
            while( source.IsValid( origData ) == true && IsValid( dest ) == true )
            {
                source.GetValue( origData, out destKey, out destVal );

                RoutingVertex sourceVertex = new RoutingVertex( destKey.StartPoint, destKey.StartLevel );

                vertexEdges.Clear();
                vertexEdges[new RoutingHierarchySourceEdge( new RoutingVertex( destVal.EndPoint, destVal.EndLevel ), destVal.Speed, (int)destKey.ExtObjectIndex, destVal.Kilometers )] = destVal.HierarchyLevel;

                origData = source.Next( origData );

                
                // Collects the remaining source entries of the same point and level; after this
                // loop origData already points at the first entry of the next source vertex.
                while( source.IsValid( origData ) == true )
                {
                    source.GetValue( origData, out destKey, out destVal );

                    if( destKey.StartPoint != sourceVertex.GeoPosition || destKey.StartLevel != sourceVertex.Level )
                    {
                        break;
                    }

                    vertexEdges[new RoutingHierarchySourceEdge( new RoutingVertex( destVal.EndPoint, destVal.EndLevel ), destVal.Speed, (int)destKey.ExtObjectIndex, destVal.Kilometers )] = destVal.HierarchyLevel;

                    origData = source.Next( origData );
                }


                // Consumes as many destination entries as the dictionary holds items, so each
                // vertex must have the same set of entries in both trees; a destination vertex
                // with extra entries fails on the next round when its vertex no longer matches the
                // source.
                do
                {
                    if( IsValid( dest ) == false )
                    {
                        return false;
                    }

                    GetValue( dest, out origKey, out origVal );

                    RoutingVertex origVertex = new RoutingVertex( origKey.StartPoint, origKey.StartLevel );

                    if( sourceVertex.Equals( origVertex ) == false )
                    {
                        return false;
                    }

                    RoutingHierarchySourceEdge key = new RoutingHierarchySourceEdge( new RoutingVertex( origVal.EndPoint, origVal.EndLevel ), origVal.Speed, (int)origKey.ExtObjectIndex, origVal.Kilometers );

                    if( vertexEdges.ContainsKey( key ) == false )
                    {
                        return false;
                    }

                    origVal.HierarchyLevel = vertexEdges[key];

                    vertexEdges.Remove( key );


                    // The level is written in place at the current position; only HierarchyLevel
                    // changes, every other field keeps this tree's value.
                    SetValue( dest, &origVal );


                    dest = Next( dest );
                }
                while( vertexEdges.Count > 0 );
            }


            // Both walks must end together; leftover entries in either tree mean the trees are not
            // equally structured.
            if( source.IsValid( origData ) == true || IsValid( dest ) == true )
            {
                return false;
            }


            return true;
        }




        /// <summary>
        /// Bit flag for express segments; it lies outside the 0x0F mask used for direction codes,
        /// so the two never overlap.
        /// </summary>
        private const int ExpressMask = 0x10;


        // Side effect: the routing hierarchy level of the road segments gets written back
        public unsafe void BuildRoutingHierarchy_New( IRoutingIndex[] neighbors, SpeedProfile[] profiles )
        {
            // Assigns hierarchy levels level by level on the thread pool. Tiles at a level are
            // Hilbert codes shifted right by level minus one. Segments crossing tiles form the
            // routing graph, segments inside tiles feed a filter that adds in-tile shortcuts per
            // tile, then routes from each query vertex to its target tiles mark every segment they
            // use with that level. Edges on found routes become the next level's filter input.
            RoutingTreeKey rtk;
            RoutingTreeValue rtv;


            // Border vertices are start vertices that a neighbouring routing index also contains;
            // the value is the vertex's full Hilbert code, used to place it into tiles at every
            // level.
            Dictionary<RoutingVertex, uint> borderVertices = new Dictionary<RoutingVertex, uint>();

            // The search runs from 32 down, so the highest existing snapshot is loaded and work
            // resumes at the level after it; without any snapshot done stays 1 and all levels are
            // computed from scratch.
            int done = 1;
            for( int level = 32; level > 0; --level )
            {
                if( File.Exists( SnapshotName( level ) ) == true )
                {
                    Console.WriteLine( "Verwende Snapshot für Level " + level + "." );

                    using( FileStream fs = new FileStream( SnapshotName(level), FileMode.Open, FileAccess.Read ) )
                    {
                        // The snapshot replaces the tree's whole data block, restoring every
                        // hierarchy level written up to that snapshot's level.
                        Backend.CacheManager.BlockImport( fs, _project.ID, _offset, _project.GetBlockSize( _offset ) );
                    }

                    done = level + 1;


                    break;
                }
            }


            // til remembers the last page index seen, so progress output and the total page count
            // change only when the walk enters a new page; total later serves as the denominator
            // of the percentage display.
            int til = -1;

            RoutingVertex prevVertex = new RoutingVertex( new Point(int.MinValue, int.MinValue), -128 );
            Console.WriteLine( "Initialisiere Grenzknoten..." );
            int total = 0;
            // The end of the walk is detected through a negative page index rather than IsValid.
            for( TreeEntryID tei = First(); tei.PageIndex >= 0; tei = Next( tei ) )
            {
                if( tei.PageIndex != til )
                {
                    ++total;

                    Console.Write( "\r" + tei.PageIndex + "         " );

                    til = tei.PageIndex;
                }


                GetValue( tei, out rtk, out rtv );

                // Only a fresh run resets levels to 0; after loading a snapshot the imported
                // levels must stay, because later filtering reads them.
                if( done == 1 )
                {
                    rtv.HierarchyLevel = 0;

                    SetValue( tei, &rtv );
                }


                // Loop entries never become border vertices through this check; since entries of
                // one vertex are adjacent, comparing with prevVertex lets each vertex ask the
                // neighbours only once.
                if( rtk.StartPoint.X != rtv.EndPoint.X || rtk.StartPoint.Y != rtv.EndPoint.Y || rtk.StartLevel != rtv.EndLevel )
                {
                    RoutingVertex start = new RoutingVertex( rtk.StartPoint, rtk.StartLevel );
                    uint startHilbertCode = GeometryTools.CalcHilbertCode( rtk.StartPoint );

                    if( !start.Equals( prevVertex ) )
                    {
                        foreach( IRoutingIndex neighbor in neighbors )
                        {
                            RoutingIndex rn = (RoutingIndex)neighbor;

                            if( rn.ContainsVertex_Impl( start, startHilbertCode ) )
                            {
                                borderVertices[start] = startHilbertCode;
                            }
                        }


                        prevVertex = start;
                    }
                }
            }
            Console.WriteLine( "\r" + borderVertices.Count + " Grenzknoten gefunden.            " );


            // One graph per speed profile, mapping start vertex to end vertex to the fastest known
            // edge set. It lives across levels: filled from in-tile segments at the first level,
            // then replaced after each filter phase and refilled by the routing phase.
            Dictionary<RoutingVertex,Dictionary<RoutingVertex,EdgeSet>>[] filterInputEdges = new Dictionary<RoutingVertex, Dictionary<RoutingVertex, EdgeSet>>[profiles.Length];
            for( int s = 0; s < profiles.Length; ++s )
            {
                filterInputEdges[s] = new Dictionary<RoutingVertex, Dictionary<RoutingVertex, EdgeSet>>();
            }
            
            for( int level = done; level <= 32; ++level )
            {
                // Shared by all routing work items of this level, guarded by ThreadSync on the
                // dictionary itself; it collects the object indices of every segment on a found
                // route.
                Dictionary<long,bool> levelKeys = new Dictionary<long, bool>();

                // tileStartVertices maps a tile to the vertices routed among each other during
                // filtering; tileEndVertices maps a tile to vertices usable as route targets for
                // that tile; queryVertices maps a start vertex to the tiles its routes must reach.
                Dictionary<uint, Dictionary<RoutingVertex, bool>> tileStartVertices = new Dictionary<uint, Dictionary<RoutingVertex, bool>>();
                Dictionary<uint, Dictionary<RoutingVertex, bool>> tileEndVertices = new Dictionary<uint, Dictionary<RoutingVertex, bool>>();

                Dictionary<RoutingVertex,Dictionary<uint, bool>> queryVertices = new Dictionary<RoutingVertex, Dictionary<uint, bool>>();
                

                Console.WriteLine( "[" + DateTime.Now.ToString() + "] Initialisiere Kacheln für Level " + level + "..." );
                foreach( KeyValuePair<RoutingVertex,uint> kvp in borderVertices )
                {
                    // Each border vertex is placed in its own tile in all three maps, so it is
                    // filtered, routed from and reachable as a target at every level. Example: at
                    // level 3 the shift is 2, so codes 8 to 11 share tile 2 and code 12 falls into
                    // tile 3.
                    AddVertex( tileStartVertices, kvp.Key, kvp.Value >> (level - 1) );
                    AddVertex( tileEndVertices, kvp.Key, kvp.Value >> (level - 1) );

                    AddVertex( queryVertices, kvp.Key, kvp.Value >> (level - 1) );
                }


                // Rebuilt for each level: the graph of segments crossing tile borders plus the
                // in-tile shortcuts the filter phase adds.
                Dictionary<RoutingVertex, Dictionary<RoutingVertex, EdgeSet>>[] routeInputEdges = new Dictionary<RoutingVertex, Dictionary<RoutingVertex, EdgeSet>>[profiles.Length];
                for( int s = 0; s < profiles.Length; ++s )
                {
                    routeInputEdges[s] = new Dictionary<RoutingVertex, Dictionary<RoutingVertex, EdgeSet>>();
                }


                int done2 = 0;
                for( TreeEntryID tei = First(); tei.PageIndex >= 0; tei = Next( tei ) )
                {
                    if( tei.PageIndex != til )
                    {
                        int perc = (int)(100.0 * done2 / total);
                        Console.Write( "\r" + done2 + " / " + total + " (" + perc + "%)" );

                        til = tei.PageIndex;
                        ++done2;
                    }


                    GetValue( tei, out rtk, out rtv );


                    // Loop entries and entries with direction codes 2 or 3 are left out; only
                    // entries passable from start to end build the graph, and the reverse twin
                    // supplies the other direction when it is allowed.
                    if( rtk.StartPoint.X != rtv.EndPoint.X || rtk.StartPoint.Y != rtv.EndPoint.Y || rtk.StartLevel != rtv.EndLevel )
                    {
                        byte se = (byte)(rtv.Direction_Express & 0x0F);

                        if( se == 0 || se == 1 )
                        {
                            RoutingVertex start = new RoutingVertex( rtk.StartPoint, rtk.StartLevel );
                            RoutingVertex end = new RoutingVertex( rtv.EndPoint, rtv.EndLevel );


                            // At a fresh start done is 1 and every entry has just been reset to 0,
                            // so all qualify; after resuming from a snapshot only entries that
                            // reached the snapshot's level take part.
                            if( rtv.HierarchyLevel >= (done-1) )
                            {
                                uint startHilbertCode, endHilbertCode;


                                startHilbertCode = GeometryTools.CalcHilbertCode( rtk.StartPoint ) >> (level - 1);

                                endHilbertCode = GeometryTools.CalcHilbertCode( rtv.EndPoint ) >> (level - 1);

                                // A crossing segment makes both ends filter vertices of their own
                                // tiles, makes its end a target for the start's tile, makes its
                                // start a query vertex wanting the end's tile, and becomes an edge
                                // of the routing graph for each profile.
                                if( startHilbertCode != endHilbertCode )
                                {
                                    AddVertex( tileStartVertices, start, startHilbertCode );
                                    AddVertex( tileStartVertices, end, endHilbertCode );

                                    AddVertex( tileEndVertices, end, startHilbertCode );

                                    AddVertex( queryVertices, start, endHilbertCode );

                                    for( byte s = 0; s < profiles.Length; ++s )
                                    {
                                        AddEdge( routeInputEdges[s], start, end, new EdgeSet( rtk.ExtObjectIndex, rtv.Kilometers, rtv.Speed, profiles[s] ) );
                                    }
                                }
                                else if( level == done)
                                {
                                    // In-tile segments are read from the tree only at the first
                                    // level computed in this run; later levels filter over the
                                    // route edges the previous level produced.
                                    for( byte s = 0; s < profiles.Length; ++s )
                                    {
                                        AddEdge( filterInputEdges[s], start, end, new EdgeSet( rtk.ExtObjectIndex, rtv.Kilometers, rtv.Speed, profiles[s] ) );
                                    }
                                }
                            }
                        }
                    }
                }
                Console.WriteLine( "\rFertig.               " );

                
                Console.WriteLine( "[" + DateTime.Now.ToString() + "] Filtere Level " + level );

                // Starts signalled; each finished work item increments count before setting the
                // event, and the main loop re-checks count after every wake-up, so several
                // completions between two waits still end the loop once all tiles are counted.
                AutoResetEvent are = new AutoResetEvent( true );
                int count = 0;
                
                foreach( KeyValuePair<uint,Dictionary<RoutingVertex,bool>> kvp in tileStartVertices )
                {
                    // A fresh local for each iteration, so every queued closure routes its own
                    // tile instead of a shared loop variable.
                    KeyValuePair<uint, Dictionary<RoutingVertex, bool>> localKvp = kvp;

                    PrioritizableThreadPool.QueueUserWorkItem( (dummy) =>
                    {
                        try
                        {
                            PrepareRoutingHierarchy( level, localKvp.Key, localKvp.Value, filterInputEdges, routeInputEdges );


                            Interlocked.Increment( ref count );
                            
                            ThreadSync.Set( are );
                        }
                        finally
                        {
                            // Clears Backend.CurrentTransaction on the pool thread after each work
                            // item, whether it finished or threw.
                            Backend.CurrentTransaction = null;
                        }
                    }, null );
                }
                
                while( count < tileStartVertices.Count )
                {
                    ThreadSync.WaitOne( are );

                    int cnt = count;
                    int perc = (int)(100.0 * cnt / tileStartVertices.Count);
                    Console.Write( "\r" + cnt + " / " + tileStartVertices.Count + " (" + perc + "%)" );
                }
                
                Console.WriteLine( "\rFertig: " + count + " Kacheln.                               " );


                // When every remaining query vertex is a border vertex, the remaining levels are
                // skipped: level is set to 32, so this level's routes are written as level 32 and
                // the for loop ends after the write-back.
                bool allBorderVertices = true;

                foreach( RoutingVertex v in queryVertices.Keys )
                {
                    if( !borderVertices.ContainsKey( v ) )
                    {
                        allBorderVertices = false;

                        break;
                    }
                }

                if( allBorderVertices )
                {
                    Console.WriteLine( "Nur Grenzknoten übrig - Sprung auf Level 32." );

                    level = 32;
                }


                // The filter input is replaced before routing because the routing phase writes its
                // path edges into these dictionaries, which become the filter input of the next
                // level.
                for( int s = 0; s < profiles.Length; ++s )
                {
                    filterInputEdges[s] = new Dictionary<RoutingVertex, Dictionary<RoutingVertex, EdgeSet>>();
                }

                GC.Collect();


                Console.WriteLine( "[" + DateTime.Now.ToString() + "] Route Level " + level );

                count = 0;
                
                // The filtering phase's last completion may have left the event signalled or
                // consumed; setting it again lets the first wait of this phase return at once and
                // print progress.
                ThreadSync.Set( are );
                
                foreach( KeyValuePair<RoutingVertex, Dictionary<uint, bool>> kvp in queryVertices )
                {
                    KeyValuePair<RoutingVertex, Dictionary<uint, bool>> localKvp = kvp;

                    PrioritizableThreadPool.QueueUserWorkItem( (dummy) =>
                    {
                        try
                        {
                            // Reads the captured level variable when the item runs; the main
                            // thread changes it only after all items of the phase have finished.
                            int l = level;

                            RouteHierarchyLevel( l, localKvp.Key, localKvp.Value, tileEndVertices, routeInputEdges, filterInputEdges, profiles, levelKeys, borderVertices );


                            Interlocked.Increment( ref count );

                            ThreadSync.Set( are );
                        }
                        finally
                        {
                            Backend.CurrentTransaction = null;
                        }
                    }, null );
                }

                while( count < queryVertices.Count )
                {
                    ThreadSync.WaitOne( are );

                    int cnt = count;
                    int perc = (int)(100.0 * cnt / queryVertices.Count);
                    Console.Write( "\r" + cnt + " / " + queryVertices.Count + " (" + perc + "%)" );
                }

                Console.WriteLine( "\rFertig: " + count + " Startpunkte.                           " );


                // The routing graph of this level is no longer needed once all routes are done;
                // the next level rebuilds it from the tree.
                routeInputEdges = null;
                GC.Collect();


                Console.WriteLine( "Schreibe Ergebnis zurück..." );


                int done3 = 0;
                for( TreeEntryID tei = First(); tei.PageIndex >= 0; tei = Next( tei ) )
                {
                    if( tei.PageIndex != til )
                    {
                        int perc = (int)(100.0 * done3 / total);
                        Console.Write( "\r" + done3 + " / " + total + " (" + perc + "%)" );

                        til = tei.PageIndex;
                        ++done3;
                    }


                    GetValue( tei, out rtk, out rtv );


                    // Both directed twins of a segment share the object index, so both receive the
                    // level; levels only grow because each later pass uses a higher level.
                    if( levelKeys.ContainsKey( rtk.ExtObjectIndex ) )
                    {
                        rtv.HierarchyLevel = level;

                        SetValue( tei, &rtv );
                    }
                }


                Console.WriteLine( "\rSpeichere Snapshot...                     " );
                // A snapshot is written after every level and all lower ones are deleted, so at
                // most the latest completed level remains on disk for a restart.
                using( FileStream fs = new FileStream( SnapshotName( level ), FileMode.Create, FileAccess.ReadWrite ) )
                {
                    Backend.CacheManager.BlockExport( _project.ID, _offset, fs, _project.GetBlockSize( _offset ) );
                }

                for( int l = 1; l < level; ++l )
                {
                    if( File.Exists( SnapshotName( l ) ) )
                    {
                        File.Delete( SnapshotName( l ) );
                    }
                }
            }

            Console.WriteLine( "\rFertig.          " );


            Console.Write( "Speichere Datenblock..." );


            // Persists the tree's data block under the owner's key once all levels are done.
            _project.Save( _offset, _owner.Key );


            Console.WriteLine( " fertig." );

            Console.WriteLine( "Routinghierarchie-Berechnung abgeschlossen." );
        }


        /// <summary>
        /// Keeps only the fastest edge set per start and end pair: an existing set is replaced when
        /// the new one takes the same or fewer minutes. Example: stored 3.0 and new 2.5 replace it;
        /// new 3.5 leaves 3.0 in place.
        /// </summary>
        private void AddEdge( Dictionary<RoutingVertex, Dictionary<RoutingVertex, EdgeSet>> dict, RoutingVertex startVertex, RoutingVertex endVertex, EdgeSet edgeSet )
        {
            if( !dict.ContainsKey( startVertex ) )
            {
                dict[startVertex] = new Dictionary<RoutingVertex, EdgeSet>();
            }

            if( dict[startVertex].ContainsKey( endVertex ) )
            {
                if( dict[startVertex][endVertex].Minutes < edgeSet.Minutes )
                {
                    return;
                }
            }

            dict[startVertex][endVertex] = edgeSet;
        }


        // a single start vertex of one level of the BuildRoutingHierarchy_New method
        // side effect: the level info is written to levelKeys
        private void RouteHierarchyLevel(
            int level,
            RoutingVertex startVertex,
            Dictionary<uint, bool> targetTiles,
            Dictionary<uint, Dictionary<RoutingVertex, bool>> endVertexDict,
            Dictionary<RoutingVertex, Dictionary<RoutingVertex, EdgeSet>>[] inEdges,
            Dictionary<RoutingVertex, Dictionary<RoutingVertex, EdgeSet>>[] outEdges,
            SpeedProfile[] profiles,
            Dictionary<long, bool> levelKeys,
            Dictionary<RoutingVertex, uint> borderVertices )
        {
            // Gathers every target vertex of every requested tile into one set, then runs the
            // per-profile search with its own copy, because that search removes vertices from the
            // set as it reaches them.
            Dictionary<RoutingVertex, bool> endVertices = new Dictionary<RoutingVertex,bool>();

            foreach( uint tile in targetTiles.Keys )
            {
                if( endVertexDict.ContainsKey( tile ) )
                {
                    foreach( RoutingVertex vertex in endVertexDict[tile].Keys )
                    {
                        endVertices[vertex] = true;
                    }
                }
            }


            for( byte s = 0; s < profiles.Length; ++s )
            {
                RouteHierarchyLevel( level, startVertex, new Dictionary<RoutingVertex,bool>( endVertices ), targetTiles, inEdges[s], outEdges[s], profiles[s], levelKeys, borderVertices );
            }
        }

        /// <summary>
        /// Priority of an A star search entry: ordered by the estimated total first and by the
        /// minutes already travelled when estimates tie.
        /// </summary>
        private struct AStarDistance : IComparable<AStarDistance>
        {
            public float Completed;
            public float TotalEstimate;


            public AStarDistance( float totalEstimate, float completed )
            {
                TotalEstimate = totalEstimate;
                Completed = completed;
            }

            public int CompareTo( AStarDistance other )
            {
                if( this.TotalEstimate != other.TotalEstimate )
                {
                    return this.TotalEstimate.CompareTo( other.TotalEstimate );
                }

                return this.Completed.CompareTo( other.Completed );
            }
        }

        /// <summary>
        /// Estimate equals minutes so far plus the straight-line distance to the nearest remaining
        /// target times speedFactor. Example: factor 0.5, distance 10 and 4 minutes travelled give
        /// an estimate of 14 with completed 4. The index must not be empty when this is called.
        /// </summary>
        private AStarDistance CalcAStar( float completed, float speedFactor, RoutingVertex currentVertex, NearestNeighborIndex nni )
        {
            KeyValuePair<Point,double> nn = nni.NearestNeighbor( currentVertex.GeoPosition );


            // speedFactor is 60 divided by the profile's maximum speed, which turns a distance in
            // the same unit as that speed into minutes at the fastest possible pace.
            return new AStarDistance( completed + speedFactor * (float)nn.Value, completed );
        }

        /// <summary>
        /// Predecessor record of a search: the vertex the current one was reached from and the edge
        /// set used. The start's record has an edge set whose ObjectIds is null, which ends every
        /// walk back along a path.
        /// </summary>
        private struct RouteHelperStruct
        {
            public RoutingVertex StartVertex;
            public EdgeSet EdgeSet;


            public RouteHelperStruct( RoutingVertex vertex )
            {
                StartVertex = vertex;
                EdgeSet = new EdgeSet();
            }

            public RouteHelperStruct( RoutingVertex vertex, EdgeSet edgeSet )
            {
                StartVertex = vertex;
                EdgeSet = edgeSet;
            }
        }

        /// <summary>
        /// A single segment or a chain of segments treated as one edge: travel minutes and the
        /// object indices of every segment it contains.
        /// </summary>
        private struct EdgeSet
        {
            public float Minutes;

            public long[] ObjectIds;

            public EdgeSet( long objectId, float km, byte speed, SpeedProfile profile )
            {
                Minutes = RoutingTree.Minutes( profile, km, speed );

                ObjectIds = new long[1] { objectId };
            }

            /// <summary>
            /// Builds a shortcut from consecutive edge sets: minutes are summed and object indices
            /// are concatenated in the order of parts.
            /// </summary>
            public EdgeSet( ICollection<EdgeSet> parts )
            {
                Minutes = 0.0f;


                List<long> ids = new List<long>();
                foreach( EdgeSet es in parts )
                {
                    Minutes += es.Minutes;


                    ids.AddRange( es.ObjectIds );
                }

                ObjectIds = ids.ToArray();
            }
        }

        /// <summary>
        /// Groups an end vertex with the length and speed of the segment leading to it.
        /// </summary>
        private struct RouteEdgeHelperStruct
        {
            public RoutingVertex EndVertex;

            public float Kilometers;
            public byte Speed;


            public RouteEdgeHelperStruct( RoutingVertex endVertex, float km, byte speed )
            {
                EndVertex = endVertex;

                Kilometers = km;
                Speed = speed;
            }
        }

        /// <summary>
        /// A star search from startVertex over inEdges for one profile. When an end vertex is
        /// reached through at least one edge, it is a border vertex, or it lies in another tile
        /// than its predecessor while the predecessor's tile is a target tile; then the whole path
        /// is walked back, every edge added to outEdges and every object index recorded in
        /// levelKeys. The search stops when all end vertices are reached or no promising vertex
        /// remains.
        /// </summary>
        private void RouteHierarchyLevel(
            int level,
            RoutingVertex startVertex,
            Dictionary<RoutingVertex, bool> endVertices,
            Dictionary<uint, bool> targetTiles,
            Dictionary<RoutingVertex, Dictionary<RoutingVertex, EdgeSet>> inEdges,
            Dictionary<RoutingVertex, Dictionary<RoutingVertex, EdgeSet>> outEdges,
            SpeedProfile profile,
            Dictionary<long, bool> levelKeys,
            Dictionary<RoutingVertex, uint> borderVertices )
        {
            // Without targets there is nothing to route, and the nearest-neighbour heuristic would
            // have no points.
            if( endVertices.Count == 0 )
            {
                return;
            }


            NearestNeighborIndex euclid = new NearestNeighborIndex();
            foreach( RoutingVertex end in endVertices.Keys )
            {
                euclid.Add( end.GeoPosition );
            }


            PriorityQueue<AStarDistance, KeyValuePair<RoutingVertex, RouteHelperStruct>> pq = new PriorityQueue<AStarDistance, KeyValuePair<RoutingVertex, RouteHelperStruct>>( true );


            // Minutes per distance unit at the profile's maximum speed; for example 120 gives 0.5.
            float speed = 60.0f / profile.MaximumSpeed;
            pq.Enqueue( CalcAStar( 0.0f, speed, startVertex, euclid ), new KeyValuePair<RoutingVertex, RouteHelperStruct>( startVertex, new RouteHelperStruct( startVertex ) ) );

            // Tracks vertices still worth expanding: the start, reached end vertices and vertices
            // inside a target tile. It is checked before the current vertex is removed, so the
            // search ends on the first pop after the set runs empty.
            Dictionary<RoutingVertex, bool> remainingEndVertices = new Dictionary<RoutingVertex, bool>();
            remainingEndVertices[startVertex] = true;


            Dictionary<RoutingVertex, RouteHelperStruct> visitedVertices = new Dictionary<RoutingVertex, RouteHelperStruct>();
            while( pq.Count > 0 )
            {
                KeyValuePair<AStarDistance, KeyValuePair<RoutingVertex, RouteHelperStruct>> dequeued = pq.Dequeue();

                RoutingVertex nextVertex = dequeued.Value.Key;
                

                // A vertex can sit in the queue several times with different estimates; only its
                // first pop counts and fixes its predecessor.
                if( visitedVertices.ContainsKey( nextVertex ) )
                {
                    continue;
                }


                RouteHelperStruct nextStruct = dequeued.Value.Value;
                visitedVertices[nextVertex] = nextStruct;


                if( endVertices.ContainsKey( nextVertex ) )
                {
                    uint startHilbertCode, endHilbertCode;
                    
                    // A null ObjectIds means the vertex was reached without an edge, which is the
                    // start itself; no route is recorded then.
                    if( nextStruct.EdgeSet.ObjectIds != null )
                    {
                        startHilbertCode = GeometryTools.CalcHilbertCode( nextVertex.GeoPosition ) >> (level - 1);

                        endHilbertCode = GeometryTools.CalcHilbertCode( nextStruct.StartVertex.GeoPosition ) >> (level - 1);


                        if( borderVertices.ContainsKey( nextVertex ) || (startHilbertCode != endHilbertCode && targetTiles.ContainsKey(endHilbertCode)) )
                        {
                            // The lock on levelKeys also guards writes into outEdges, which all
                            // work items of this phase share.
                            ThreadSync.Enter( levelKeys );
                            try
                            {
                                RoutingVertex tmp = nextVertex;

                                // Walks from the reached vertex back to the start through the
                                // stored predecessors, recording each edge from its predecessor
                                // vertex to tmp.
                                while( nextStruct.EdgeSet.ObjectIds != null )
                                {
                                    AddEdge( outEdges, nextStruct.StartVertex, tmp, nextStruct.EdgeSet );


                                    foreach( long objectId in nextStruct.EdgeSet.ObjectIds )
                                    {
                                        levelKeys[objectId] = true;
                                    }


                                    tmp = nextStruct.StartVertex;

                                    nextStruct = visitedVertices[tmp];
                                }
                            }
                            finally
                            {
                                ThreadSync.Exit( levelKeys );
                            }
                        }
                    }


                    // Removing the reached target from the heuristic's index makes later estimates
                    // aim at the nearest target still open; estimates already queued keep their
                    // old values.
                    endVertices.Remove( nextVertex );
                    euclid.Remove( nextVertex.GeoPosition );
                    if( endVertices.Count == 0 )
                    {
                        return;
                    }
                }

                
                if( remainingEndVertices.Count == 0 )
                {
                    return;
                }

                remainingEndVertices.Remove( nextVertex );


                RoutingVertex currentVertex = nextVertex;


                // Edges lead from currentVertex to each key of the inner dictionary; already
                // settled vertices are not queued again.
                if( inEdges.ContainsKey( currentVertex ) )
                {
                    foreach( KeyValuePair<RoutingVertex,EdgeSet> kvp in inEdges[currentVertex] )
                    {
                        if( !visitedVertices.ContainsKey( kvp.Key ) )
                        {
                            pq.Enqueue( CalcAStar( dequeued.Key.Completed + kvp.Value.Minutes, speed, kvp.Key, euclid ), new KeyValuePair<RoutingVertex, RouteHelperStruct>( kvp.Key, new RouteHelperStruct( currentVertex, kvp.Value ) ) );

                            // A neighbour stays interesting when it is a target itself or when its
                            // own tile at this level is one of the target tiles.
                            if( endVertices.ContainsKey( kvp.Key ) )
                            {
                                remainingEndVertices[kvp.Key] = true;
                            }
                            else
                            {
                                uint endHilbertCode = GeometryTools.CalcHilbertCode( kvp.Key.GeoPosition );

                                if( targetTiles.ContainsKey( endHilbertCode >> (level - 1) ) )
                                {
                                    remainingEndVertices[kvp.Key] = true;
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// For each profile, runs one in-tile search from every vertex of the tile, each with a
        /// fresh copy of the tile's vertices as targets.
        /// </summary>
        private void PrepareRoutingHierarchy( int level, uint tile, Dictionary<RoutingVertex,bool> tileVertices, Dictionary<RoutingVertex, Dictionary<RoutingVertex, EdgeSet>>[] inEdges, Dictionary<RoutingVertex, Dictionary<RoutingVertex, EdgeSet>>[] outEdges )
        {
            for( int s = 0; s < inEdges.Length; ++s )
            {
                foreach( RoutingVertex startVertex in tileVertices.Keys )
                {
                    RouteInTile( level, tile, startVertex, new Dictionary<RoutingVertex, bool>( tileVertices ), inEdges[s], outEdges[s] );
                }
            }
        }


        /// <summary>
        /// Dijkstra search from startVertex that may only step onto vertices whose tile at this
        /// level equals tile. For every other tile vertex it reaches, the edges of the found path
        /// are joined into one shortcut edge set and added to outEdges, keeping the faster of
        /// duplicates. It stops when all targets are reached or the queue is empty.
        /// </summary>
        private void RouteInTile( int level, uint tile, RoutingVertex startVertex, Dictionary<RoutingVertex, bool> endVertices, Dictionary<RoutingVertex, Dictionary<RoutingVertex, EdgeSet>> inEdges, Dictionary<RoutingVertex, Dictionary<RoutingVertex, EdgeSet>> outEdges )
        {
            Dictionary<RoutingVertex, RouteHelperStruct> visitedVertices = new Dictionary<RoutingVertex, RouteHelperStruct>();


            PriorityQueue<float, KeyValuePair<RoutingVertex, RouteHelperStruct>> pq = new PriorityQueue<float, KeyValuePair<RoutingVertex, RouteHelperStruct>>( true );
            pq.Enqueue( 0.0f, new KeyValuePair<RoutingVertex, RouteHelperStruct>( startVertex, new RouteHelperStruct( startVertex ) ) );


            while( pq.Count > 0 )
            {

                KeyValuePair<float, KeyValuePair<RoutingVertex, RouteHelperStruct>> dequeued = pq.Dequeue();

                RoutingVertex nextVertex = dequeued.Value.Key;


                if( visitedVertices.ContainsKey( nextVertex ) )
                {
                    continue;
                }


                RouteHelperStruct nextStruct = dequeued.Value.Value;
                visitedVertices[nextVertex] = nextStruct;


                // The start is itself one of the targets, but its predecessor record carries no
                // edge, so the walk back finds nothing and only removes it from the targets.
                if( endVertices.ContainsKey( nextVertex ) )
                {
                    RoutingVertex tmp = nextVertex;

                    List<EdgeSet> edgeSets = new List<EdgeSet>();
                    while( nextStruct.EdgeSet.ObjectIds != null )
                    {
                        edgeSets.Add( nextStruct.EdgeSet );


                        tmp = nextStruct.StartVertex;

                        nextStruct = visitedVertices[tmp];
                    }


                    if( edgeSets.Count > 0 )
                    {
                        // The walk back collects edges from the target toward the start; reversing
                        // restores travel order before they are joined.
                        edgeSets.Reverse();


                        // outEdges is the routing graph shared by all tile work items, so
                        // inserting the shortcut is serialised through a lock on it.
                        ThreadSync.Enter( outEdges );
                        try
                        {
                            AddEdge( outEdges, startVertex, nextVertex, new EdgeSet( edgeSets ) );
                        }
                        finally
                        {
                            ThreadSync.Exit( outEdges );
                        }
                    }


                    endVertices.Remove( nextVertex );
                    if( endVertices.Count == 0 )
                    {                        
                        return;
                    }
                }



                float current = dequeued.Key;


                if( inEdges.ContainsKey( nextVertex ) )
                {
                    foreach( KeyValuePair<RoutingVertex, EdgeSet> kvp in inEdges[nextVertex] )
                    {
                        if( !visitedVertices.ContainsKey( kvp.Key ) )
                        {
                            uint vertexHilbertCode = GeometryTools.CalcHilbertCode( kvp.Key.GeoPosition );


                            // Neighbours outside the tile are not queued, so shortcuts only use
                            // paths that stay inside the tile.
                            if( vertexHilbertCode >> (level - 1) == tile )
                            {
                                pq.Enqueue( current + kvp.Value.Minutes, new KeyValuePair<RoutingVertex, RouteHelperStruct>( kvp.Key, new RouteHelperStruct( nextVertex, kvp.Value ) ) );
                            }
                        }
                    }
                }
            }
        }

        
        /// <summary>
        /// Adds vertex to the set stored under a tile code, creating the set on first use; adding
        /// it again has no effect.
        /// </summary>
        private void AddVertex( Dictionary<uint, Dictionary<RoutingVertex, bool>> dict, RoutingVertex vertex, uint hilbert )
        {
            if( !dict.ContainsKey( hilbert ) )
            {
                dict[hilbert] = new Dictionary<RoutingVertex, bool>();
            }

            dict[hilbert][vertex] = true;
        }

        /// <summary>
        /// Adds a tile code to the set stored under a vertex, creating the set on first use.
        /// </summary>
        private void AddVertex( Dictionary<RoutingVertex, Dictionary<uint, bool>> dict, RoutingVertex vertex, uint hilbert )
        {
            if( !dict.ContainsKey( vertex ) )
            {
                dict[vertex] = new Dictionary<uint, bool>();
            }

            dict[vertex][hilbert] = true;
        }

        // returns the number of road segments per hierarchy level
        // Side effect: the routing hierarchy level of the road segments gets written back
        public unsafe int[] BuildRoutingHierarchy( IRoutingIndex[] neighbors, SpeedProfile[] profiles, BuildRoutingHierarchyCallback callback )
        {
            // Builds the hierarchy with a chain of 32 HierarchyLevelBuilder objects, each running
            // on its own thread. A first walk resets every level to 0 and registers border
            // vertices and tile-crossing targets through level 32, which passes them down. Levels
            // are then started one at a time from the first level not covered by a snapshot,
            // polled every 500 milliseconds for the callback, and their results are collected in
            // edgeLevels and written back at the end.
            RoutingTreeKey rtk = new RoutingTreeKey();
            RoutingTreeValue rtv = new RoutingTreeValue();


            // Maps an extended object index to the highest level found for it; shared by all
            // builders, which update it while holding a ThreadSync lock on this tree.
            using( CachedBTree<long,byte> edgeLevels = new CachedBTree<long,byte>( Backend.CacheManager, false ) )
            {
                // first entry remains unused
                HierarchyLevelBuilder[] levelBuilders = new HierarchyLevelBuilder[33];
                // Level 1 gets a null level below; each constructor links itself as the level
                // above of the builder passed in, forming the chain from 1 to 32.
                for( int level = 1; level <= 32; ++level )
                {
                    levelBuilders[level] = new HierarchyLevelBuilder( this, level, profiles, levelBuilders[level-1], edgeLevels );
                }


                int til = -1;

                // startVertex, its Hilbert code and hasExit describe the vertex whose entries are
                // being read; it is handed to the border check only when the next vertex begins,
                // and once more after the loop for the last one.
                uint startHilbertCode = 0;
                RoutingVertex startVertex = new RoutingVertex( new Point(int.MinValue, int.MinValue), -128 );
                bool hasExit = false;

                // Counts vertex changes during the walk; the result is the start point total that
                // level 1 uses for its progress.
                int vertices = 1;
                for( TreeEntryID itr = First(); itr.PageIndex >= 0; itr = Next( itr ) )
                {
                    if( itr.PageIndex != til )
                    {
                        if( callback != null )
                        {
                            // The callback is asked once per page; returning true disposes level
                            // 32, which cancels and disposes the whole chain, and aborts with
                            // TransactionCancelledException.
                            if( callback(0, 0, false, 0.0, DateTime.Now) == true )
                            {
                                levelBuilders[32].Dispose();

                                throw new TransactionCancelledException();
                            }
                        }

                        til = itr.PageIndex;
                    }


                    GetValue( itr, out rtk, out rtv );


                    // Every entry is reset to 0 here, also when a snapshot is loaded afterwards,
                    // because the snapshot import overwrites the whole block.
                    rtv.HierarchyLevel = 0;

                    SetValue( itr, &rtv );


                    RoutingVertex start = new RoutingVertex( rtk.StartPoint, rtk.StartLevel );
                    if( start.Equals( startVertex ) == false )
                    {
                        foreach( IRoutingIndex neighbor in neighbors )
                        {
                            RoutingIndex rn = (RoutingIndex)neighbor;

                            // The first neighbour that contains the vertex makes it a border
                            // vertex; hasExit is passed as canBeTarget, so only vertices with an
                            // entry of code 0 or 2 become route targets in their tile.
                            if( rn.ContainsVertex_Impl( startVertex, startHilbertCode ) == true )
                            {
                                levelBuilders[32].AddBorderVertex( startVertex, startHilbertCode, hasExit );

                                break;
                            }
                        }


                        ++vertices;


                        startVertex = start;
                        hasExit = false;
                        startHilbertCode = rtk.StartHilbertCode;
                    }


                    byte se = (byte)(rtv.Direction_Express & 0x0F);


                    if( se == 0 || se == 2 )
                    {
                        hasExit = true;
                    }


                    // A passable entry whose end has another full Hilbert code is offered to level
                    // 32, which forwards it down to level 1 first and registers it upward only as
                    // long as the segment still crosses tiles.
                    if( se == 0 || se == 1 )
                    {
                        uint endHilbertCode = GeometryTools.CalcHilbertCode( rtv.EndPoint );
                        if( endHilbertCode != rtk.StartHilbertCode )
                        {
                            levelBuilders[32].AddTargetPoint( rtk.StartHilbertCode, endHilbertCode, new RoutingVertex(rtv.EndPoint, rtv.EndLevel) );
                        }
                    }
                }

                foreach( IRoutingIndex neighbor in neighbors )
                {
                    RoutingIndex rn = (RoutingIndex)neighbor;

                    if( rn.ContainsVertex_Impl( startVertex, startHilbertCode ) == true )
                    {
                        levelBuilders[32].AddBorderVertex( startVertex, startHilbertCode, hasExit );

                        break;
                    }
                }


                // Only level 1 learns the total; higher levels estimate their progress from their
                // own work and the queue of the level below.
                levelBuilders[1].TotalStartPointCount = vertices;


                // now check for existing checkpoints
                int first = 1;
                // The highest snapshot from level 31 down is loaded and work restarts above it.
                // Each level up to the snapshot then rebuilds its done queue without routing,
                // lowest first, because each higher level reads the queue of the one below and
                // FilterStartPoints marks the level as done.
                for( int level = 31; level >= 1; --level )
                {
                    if( File.Exists( SnapshotName( level ) ) == true )
                    {
                        using( FileStream fs = new FileStream( SnapshotName(level), FileMode.Open, FileAccess.Read ) )
                        {
                            Backend.CacheManager.BlockImport( fs, _project.ID, _offset, _project.GetBlockSize( _offset ) );
                        }

                        first = level + 1;


                        for( int l = 1; l <= level; ++l )
                        {
                            levelBuilders[l].FilterStartPoints();
                        }


                        break;
                    }
                }


                // hand the task over to the background HierarchyLevelBuilder instances
                DateTime snapshotTime = DateTime.Now;
                // Levels run one after another from this thread's view: a level is started and
                // polled until it reports 100 percent. Its thread consumes the done queue of the
                // level below and may call into lower levels for vertices they have not handled
                // yet.
                for( int level = first; level <= 32; ++level )
                {
                    DateTime mark = DateTime.Now;

                    levelBuilders[level].StartBackground();


                    // PercentComplete reaches 100 only when the level has set its done flag, so
                    // this loop waits for the level thread to finish.
                    while( levelBuilders[level].PercentComplete < 100.0 )
                    {
                        double perc = levelBuilders[level].PercentComplete;
                        if( perc > 0.0 )
                        {
                            DateTime markEnd = perc == 100.0 ? levelBuilders[level].EndTime : DateTime.Now;

                            // Projects the finish time from the elapsed share. Example: 10 minutes
                            // elapsed at 25 percent gives a duration of 40 minutes, so the
                            // reported end is 40 minutes after the level started.
                            TimeSpan duration = TimeSpan.FromMilliseconds( (markEnd - mark).TotalMilliseconds / perc * 100.0 );

                            DateTime end = mark + duration;

                            if( callback != null )
                            {
                                if( callback( level, levelBuilders[level].WorkLevel, levelBuilders[level].Active, perc, end ) == true )
                                {
                                    levelBuilders[32].Dispose();

                                    throw new TransactionCancelledException();
                                }
                            }
                        }
                        else
                        {
                            if( callback != null )
                            {
                                if( callback( level, levelBuilders[level].WorkLevel, levelBuilders[level].Active, 0.0, DateTime.Now ) == true )
                                {
                                    levelBuilders[32].Dispose();

                                    throw new TransactionCancelledException();
                                }
                            }
                        }


                        Thread.Sleep( 500 );
                    }


                    if( callback != null )
                    {
                        if( callback( level, levelBuilders[level].WorkLevel, levelBuilders[level].Active, 100.0, DateTime.Now ) == true )
                        {
                            levelBuilders[32].Dispose();

                            throw new TransactionCancelledException();
                        }
                    }
                    

                    // At most every 30 minutes, after any level below 32, the levels gathered so
                    // far are written into the tree and exported as a snapshot for this level;
                    // lower snapshots are then deleted.
                    if( level < 32 && (DateTime.Now - snapshotTime) > TimeSpan.FromMinutes(30.0) )
                    {
                        for( TreeEntryID itr = First(); IsValid( itr ) == true; itr = Next( itr ) )
                        {
                            if( itr.PageIndex != til )
                            {
                                if( callback != null )
                                {
                                    if( callback(0, 0, false, 0.0, DateTime.Now) == true )
                                    {
                                        throw new TransactionCancelledException();
                                    }
                                }

                                til = itr.PageIndex;
                            }


                            GetValue( itr, out rtk, out rtv );

                            bool val;
                            // Only entries with a recorded level are changed; all others keep the
                            // 0 set during the first walk.
                            byte level2 = edgeLevels.Search( rtk.ExtObjectIndex, out val );
                            if( val == true )
                            {
                                rtv.HierarchyLevel = level2;

                                SetValue( itr, &rtv );
                            }
                        }


                        using( FileStream fs = new FileStream( SnapshotName(level), FileMode.Create, FileAccess.ReadWrite ) )
                        {
                            Backend.CacheManager.BlockExport( _project.ID, _offset, fs, _project.GetBlockSize( _offset ) );
                        }


                        for( int l = 1; l < level; ++l )
                        {
                            if( File.Exists( SnapshotName( l ) ) == true )
                            {
                                File.Delete( SnapshotName( l ) );
                            }
                        }


                        snapshotTime = DateTime.Now;
                    }
                }


                // Disposing level 32 cancels the chain, joins all threads still alive and releases
                // every builder's cached trees; edgeLevels itself stays open until the using block
                // ends.
                levelBuilders[32].Dispose();


                // Final write-back of every level collected in edgeLevels into the stored entries.
                for( TreeEntryID itr = First(); IsValid( itr ) == true; itr = Next( itr ) )
                {
                    if( itr.PageIndex != til )
                    {
                        if( callback != null )
                        {
                            if( callback(0, 0, false, 0.0, DateTime.Now) == true )
                            {
                                throw new TransactionCancelledException();
                            }
                        }

                        til = itr.PageIndex;
                    }


                    GetValue( itr, out rtk, out rtv );

                    bool val;
                    byte level = edgeLevels.Search( rtk.ExtObjectIndex, out val );
                    if( val == true )
                    {
                        rtv.HierarchyLevel = level;

                        SetValue( itr, &rtv );
                    }
                }
            }

            // After a complete run the snapshots are no longer needed for a restart and are all
            // removed.
            for( int level = 1; level <= 32; ++level )
            {
                if( File.Exists( SnapshotName( level ) ) )
                {
                    File.Delete( SnapshotName( level ) );
                }
            }
            

            // Histogram of entries per hierarchy level, indexed directly by the stored level in a
            // 33-slot array for levels 0 to 32.
            int[] dist = new int[33];
            for( TreeEntryID itr = First(); IsValid( itr ) == true; itr = Next( itr ) )
            {
                GetValue( itr, out rtk, out rtv );

                ++dist[rtv.HierarchyLevel];
            }

            return dist;
        }

        /// <summary>
        /// The snapshot file sits next to the project file and is named after it. Example: a
        /// project file map.xyz gives map_5.snap for level 5 in the same directory.
        /// </summary>
        private string SnapshotName( int level )
        {
            return Path.Combine( Path.GetDirectoryName( _project.Name ), Path.GetFileNameWithoutExtension( _project.Name ) + "_" + level + ".snap" );
        }

        /// <summary>
        /// Travel minutes equal length times the profile's factor for the speed, capped at 20 per
        /// unit of length. Example: factor 1.2 and length 3 give 3.6 minutes; factor 50 is capped,
        /// so length 2 gives 40.
        /// </summary>
        private static float Minutes( SpeedProfile sp, float kilometers, byte speed )
        {
            return kilometers * Math.Min( sp.MinuteFactor( speed ), 20.0f );
        }

        /// <summary>
        /// Computes one hierarchy level on a background thread. Vertices it has routed go into
        /// _doneVertices, which the builder above consumes. Builders above also call CalcRoutes of
        /// the builder below for vertices they expand, so _activeStarts and _handledStarts, guarded
        /// by _syncObject, keep each vertex from being routed twice at one level. Results go into
        /// the shared _edgeLevels and the tree's entries.
        /// </summary>
        private class HierarchyLevelBuilder: IDisposable
        {
            private RoutingTree _routingTree;

            private int _level;

            /// <summary>
            /// Border vertices known to this level, registered through AddBorderVertex from level
            /// 32 down.
            /// </summary>
            private Dictionary<RoutingVertex, bool> _borderVertices;
            /// <summary>
            /// Vertices that had tile-crossing work at this level, in the order they finished; the
            /// level above dequeues them as its own start vertices.
            /// </summary>
            private Queue<RoutingVertex> _doneVertices;
            
            /// <summary>
            /// Maps a tile code of this level to the vertices that routes from other tiles may end
            /// at; a tile can hold many vertices, which SearchAll returns.
            /// </summary>
            private CachedBTree<uint,RoutingVertex> _tileTargets;
            /// <summary>
            /// Vertices this level has finished or marked as needing no work; checked before any
            /// routing starts.
            /// </summary>
            private CachedBTree<RoutingVertex,bool> _handledStarts;
            /// <summary>
            /// Vertices a thread is routing right now at this level; others asking for the same
            /// vertex wait on _syncObject until it is removed.
            /// </summary>
            private Dictionary<RoutingVertex,bool> _activeStarts;
            private SpeedProfile[] _speedProfiles;

            private HierarchyLevelBuilder _levelBelow, _levelAbove;

            private object _syncObject = new object();

            /// <summary>
            /// Start and end pairs whose route already received a level above this one; the level
            /// above reads it to skip those pairs.
            /// </summary>
            private Dictionary<KeyValuePair<RoutingVertex, RoutingVertex>, int> _levelAboveCalculated;


            private CachedBTree<long,byte> _edgeLevels;


            private DateTime _endTime;
            private Thread _backgroundThread;
            private bool _cancelled;
            private bool _done;

            /// <summary>
            /// Level of the work this builder's thread is doing at the moment, reported through
            /// WorkLevel; it drops while a call into the level below runs.
            /// </summary>
            private int _currentLevel;


            /// <summary>
            /// Progress counters: the total is only set for level 1, the work count is increased by
            /// every finished CalcRoutes.
            /// </summary>
            private int _totalStartPointCount;
            private int _workDone;


            private bool _disposed;


            /// <summary>
            /// Only creates the thread; nothing runs until StartBackground. Level 1 scans the tree
            /// itself, every other level reads the queue of the level below.
            /// </summary>
            public HierarchyLevelBuilder( RoutingTree tree, int level, SpeedProfile[] speedProfiles, HierarchyLevelBuilder levelBelow, CachedBTree<long,byte> edgeLevels )
            {
                _routingTree = tree;
                _level = level;

                _borderVertices = new Dictionary<RoutingVertex, bool>();

                _speedProfiles = speedProfiles;
                

                _levelBelow = levelBelow;
                _levelAbove = null;
                if( _levelBelow != null )
                {
                    _levelBelow._levelAbove = this;
                }


                _edgeLevels = edgeLevels;

                
                _doneVertices = new Queue<RoutingVertex>();


                _tileTargets = new CachedBTree<uint,RoutingVertex>( Backend.CacheManager, true );
                _handledStarts = new CachedBTree<RoutingVertex,bool>( Backend.CacheManager, false );
                _activeStarts = new Dictionary<RoutingVertex, bool>();


                _levelAboveCalculated = new Dictionary<KeyValuePair<RoutingVertex, RoutingVertex>, int>();


                _endTime = DateTime.Now;
                _currentLevel = level;
                _done = false;
                _cancelled = false;


                if( _level == 1 )
                {
                    _backgroundThread = new Thread( RunInBackground_Level1 );
                }
                else
                {
                    _backgroundThread = new Thread( RunInBackground );
                }
                _backgroundThread.Name = "Level " + _level;
            }

            public int TotalStartPointCount
            {
                set
                {   
                    _totalStartPointCount = value;
                }
            }


            /// <summary>
            /// Registers the vertex at this level and every level below, so calling it on level 32
            /// reaches all 32 levels; as a target it goes into its own tile, whose code shrinks by
            /// one bit per level.
            /// </summary>
            public void AddBorderVertex( RoutingVertex vertex, uint hilbertCode, bool canBeTarget )
            {
                _borderVertices[vertex] = true;
                

                if( canBeTarget == true )
                {
                    _tileTargets.Insert( hilbertCode >> (_level-1), vertex );
                }


                if( _levelBelow != null )
                {
                    _levelBelow.AddBorderVertex( vertex, hilbertCode, canBeTarget );
                }
            }

            /// <summary>
            /// Registers endVertex as a target of the start's tile, bottom level first, and reports
            /// whether this level added it; a level above adds it only when all levels below did.
            /// Example: codes 8 and 11 differ at level 1, give 4 and 5 at level 2, but 2 and 2 at
            /// level 3, so levels 1 and 2 register it.
            /// </summary>
            public bool AddTargetPoint( uint startHilbert, uint endHilbert, RoutingVertex endVertex )
            {
                if( _levelBelow != null )
                {
                    if( _levelBelow.AddTargetPoint( startHilbert, endHilbert, endVertex ) == false )
                    {
                        return false;
                    }
                }


                uint startTile = startHilbert >> (_level-1);
                uint endTile = endHilbert >> (_level-1);
                if( startTile == endTile )
                {
                    return false;
                }

                
                // A vertex already registered for this tile makes the call return false, which
                // also stops registration at all higher levels.
                foreach( RoutingVertex v in _tileTargets.SearchAll( startTile ) )
                {
                    if( v.Equals( endVertex ) )
                    {
                        return false;
                    }
                }

                
                _tileTargets.Insert( startTile, endVertex );

                return true;
            }

            public void StartBackground()
            {
                _backgroundThread.Start();
            }

            /// <summary>
            /// Rebuilds the done queue after a snapshot instead of routing. Level 1 enqueues every
            /// vertex that is a border vertex or has an entry whose end has another Hilbert code;
            /// higher levels drain the queue below, keep border vertices and vertices with a
            /// passable entry leaving their tile, and each level marks itself as done.
            /// </summary>
            public void FilterStartPoints()
            {
                if( _level == 1 )
                {
                    RoutingVertex prevVertex = new RoutingVertex( new Point(int.MinValue, int.MinValue), -128 );
                    Dictionary<uint, bool> endTiles = new Dictionary<uint,bool>();

                    RoutingTreeKey rtk = new RoutingTreeKey();
                    RoutingTreeValue rtv = new RoutingTreeValue();

                    for( TreeEntryID tei = _routingTree.First(); _routingTree.IsValid( tei ) == true; tei = _routingTree.Next( tei ) )
                    {
                        if( _cancelled == true )
                        {
                            break;
                        }


                        _routingTree.GetValue( tei, out rtk, out rtv );


                        RoutingVertex start = new RoutingVertex( rtk.StartPoint, rtk.StartLevel );
                        // Entries of one vertex are adjacent, so the previous vertex is complete
                        // when the start changes and is enqueued if it found any end tile.
                        if( start.Equals( prevVertex ) == false )
                        {
                            if( endTiles.Count > 0 )
                            {
                                _doneVertices.Enqueue( prevVertex );
                            }


                            prevVertex = start;
                            endTiles.Clear();


                            if( _borderVertices.ContainsKey( start ) )
                            {
                                endTiles[rtk.StartHilbertCode >> (_level-1)] = true;
                            }
                        }


                        uint startHilbertCode = GeometryTools.CalcHilbertCode( rtv.EndPoint );
                        if( startHilbertCode != rtk.StartHilbertCode >> (_level-1) )
                        {
                            endTiles[startHilbertCode] = true;
                        }
                    }
                    

                    // The last vertex has no successor to trigger the check in the loop, so it is
                    // handled here.
                    if( endTiles.Count > 0 )
                    {
                        _doneVertices.Enqueue( prevVertex );
                    }


                    _done = true;
                }
                else
                {
                    while( _levelBelow._doneVertices.Count > 0 )
                    {
                        RoutingVertex vertex = _levelBelow._doneVertices.Dequeue();

                        // Border vertices are always passed upward, since they must be routed at
                        // every level.
                        if( _borderVertices.ContainsKey( vertex ) )
                        {
                            _doneVertices.Enqueue( vertex );


                            continue;
                        }
                        

                        uint startTile = GeometryTools.CalcHilbertCode( vertex.GeoPosition ) >> (_level-1);


                        RoutingTreeKey rtk = new RoutingTreeKey();

                        rtk.StartPoint = vertex.GeoPosition;
                        rtk.StartLevel = vertex.Level;
                        rtk.ExtObjectIndex = long.MinValue;

                        rtk.StartHilbertCode = GeometryTools.CalcHilbertCode( rtk.StartPoint );


                        // Scans the vertex's entries from its smallest possible key; one passable
                        // entry leaving the tile at this level is enough to enqueue the vertex.
                        for( TreeEntryID tei = _routingTree.GetPosition( rtk ); _routingTree.IsValid( tei ) == true; tei = _routingTree.Next( tei ) )
                        {
                            RoutingTreeKey rtk2;
                            RoutingTreeValue rtv2;
                            _routingTree.GetValue( tei, out rtk2, out rtv2 );

                            if( rtk2.StartPoint != vertex.GeoPosition || rtk2.StartLevel != vertex.Level )
                            {
                                break;
                            }


                            byte se = (byte)(rtv2.Direction_Express & 0x0F);
                            if( se == 2 || se == 3 )
                            {
                                continue;
                            }


                            if( GeometryTools.CalcHilbertCode( rtv2.EndPoint ) >> (_level-1) != startTile )
                            {
                                _doneVertices.Enqueue( vertex );

                                break;
                            }
                        }
                    }


                    _done = true;
                }
            }



            // Routes one start vertex of level 1 to its end tiles, unless a higher level is
            // already routing it or has routed it.
            private void RouteStart( RoutingVertex vertex, Dictionary<uint,bool> endTiles )
            {
                // busy is true only when this call claimed the vertex; a vertex already active or
                // handled at this level is skipped without routing or enqueueing.
                bool busy;

                ThreadSync.Enter( _syncObject );
                try
                {
                    if( _activeStarts.ContainsKey( vertex ) || _handledStarts.ContainsKey( vertex ) )
                    {
                        busy = false;
                    }
                    else
                    {
                        _activeStarts[vertex] = true;

                        busy = true;
                    }
                }
                finally
                {
                    ThreadSync.Exit( _syncObject );
                }


                // A vertex without end tiles is still marked handled so no later request routes
                // it, but it is not passed to the level above.
                if( busy == true && endTiles.Count > 0 )
                {
                    foreach( SpeedProfile sp in _speedProfiles )
                    {
                        CalcRoutes( vertex, endTiles, sp, ref _currentLevel );
                    }
                }


                if( busy == true )
                {
                    ThreadSync.Enter( _syncObject );
                    try
                    {
                        _activeStarts.Remove( vertex );

                        _handledStarts.Insert( vertex, true );

                        if( endTiles.Count > 0 )
                        {
                            _doneVertices.Enqueue( vertex );
                        }


                        // Wakes threads waiting for this vertex to leave _activeStarts and the
                        // level above waiting for its queue.
                        ThreadSync.PulseAll( _syncObject );
                    }
                    finally
                    {
                        ThreadSync.Exit( _syncObject );
                    }
                }
            }



            // only valid for level 1
            private void RunInBackground_Level1()
            {
                // Walks every entry in key order, collecting for each vertex the full Hilbert
                // codes of ends outside its own code, plus its own code for border vertices, and
                // routes it when the next vertex starts. The first call receives the sentinel
                // vertex with no tiles, which is only marked handled. Crossing entries get level 1
                // in edgeLevels; finally the thread waits for active starts, writes levels and
                // reports done.
                try
                {
                    RoutingVertex prevVertex = new RoutingVertex( new Point(int.MinValue, int.MinValue), -128 );
                    Dictionary<uint, bool> endTiles = new Dictionary<uint,bool>();


                    RoutingTreeKey rtk = new RoutingTreeKey();
                    RoutingTreeValue rtv = new RoutingTreeValue();


                    // Object indices of every entry whose end lies in another Hilbert code than
                    // its start; these get level 1 once the walk is over.
                    Dictionary<long, bool> isKeyStart = new Dictionary<long,bool>();
                    for( TreeEntryID tei = _routingTree.First(); _routingTree.IsValid( tei ) == true; tei = _routingTree.Next( tei ) )
                    {
                        if( _cancelled == true )
                        {
                            break;
                        }


                        _routingTree.GetValue( tei, out rtk, out rtv );


                        RoutingVertex start = new RoutingVertex( rtk.StartPoint, rtk.StartLevel );
                        if( start.Equals( prevVertex ) == false )
                        {
                            RouteStart( prevVertex, endTiles );
                            

                            prevVertex = start;
                            endTiles.Clear();


                            if( _borderVertices.ContainsKey( start ) )
                            {
                                endTiles[rtk.StartHilbertCode >> (_level-1)] = true;
                            }
                        }


                        uint startHilbertCode = GeometryTools.CalcHilbertCode( rtv.EndPoint );
                        if( startHilbertCode != rtk.StartHilbertCode >> (_level-1) )
                        {
                            endTiles[startHilbertCode] = true;

                            isKeyStart[rtk.ExtObjectIndex] = true;
                        }
                    }


                    // The loop routes a start only when the next one begins, so the last one is routed here.
                    if( _cancelled == false )
                    {
                        RouteStart( prevVertex, endTiles );
                    }


                    // Waits until no vertex of this level is being routed by another thread before
                    // recording levels and declaring the level done.
                    ThreadSync.Enter( _syncObject );
                    try
                    {
                        while( _activeStarts.Count > 0 )
                        {
                            if( _cancelled == true )
                            {
                                break;
                            }


                            ThreadSync.Wait( _syncObject );
                        }
                    }
                    finally
                    {
                        ThreadSync.Exit( _syncObject );
                    }


                    // edgeLevels is shared by all builders, which update it only while holding the
                    // lock on the tree; a level is stored only when it is higher than the recorded
                    // one.
                    ThreadSync.Enter( _routingTree );
                    try
                    {
                        foreach( long extObjectIndex in isKeyStart.Keys )
                        {
                            bool val;
                            byte level = _edgeLevels.Search( extObjectIndex, out val );
                            if( val == false || level < _level)
                            {
                                _edgeLevels.Insert( extObjectIndex, (byte)_level );
                            }
                        }

                        isKeyStart.Clear();
                    }
                    finally
                    {
                        ThreadSync.Exit( _routingTree );
                    }
                    


                    // _endTime and _done are set together under the lock, and PulseAll wakes the
                    // level above, which may be waiting for the last queue entries or for the done
                    // flag.
                    ThreadSync.Enter( _syncObject );
                    try
                    {
                        _endTime = DateTime.Now;
                        _done = true;

                        ThreadSync.PulseAll( _syncObject );
                    }
                    finally
                    {
                        ThreadSync.Exit( _syncObject );
                    }
                }
                catch( Exception exc )
                {
                    // The exception is written to the log file and rethrown, so it stays unhandled
                    // on this background thread.
                    Log( exc );

                    throw;
                }
            }

            /// <summary>
            /// Routes startVertex to the target vertices of the given tiles for one profile. It
            /// first lets the level below handle the start, then picks targets from _tileTargets,
            /// uses levels cached by the level below where they exceed this one, and asks MarkLevel
            /// for the rest. An A star search over entries of level at least one below this one
            /// then raises the level of every segment on each accepted route.
            /// </summary>
            private unsafe void CalcRoutes( RoutingVertex startVertex, Dictionary<uint,bool> targetVals, SpeedProfile speedProfile, ref int workLevel )
            {
                Dictionary<RoutingVertex, int> endVertices = new Dictionary<RoutingVertex, int>();
                Dictionary<KeyValuePair<RoutingVertex, RoutingVertex>, int> markLevelCache = new Dictionary<KeyValuePair<RoutingVertex, RoutingVertex>, int>();


                if( _levelBelow != null )
                {
                    // workLevel is set to the lower level while the call below runs and restored
                    // afterwards, so WorkLevel shows which level is busy.
                    workLevel = _levelBelow._level;

                    // update the level below first
                    _levelBelow.CalcRoutes( startVertex, ref workLevel );


                    workLevel = _level;


                    // The lower level's lock is held while reading its cache, because that level's
                    // thread may write the cache concurrently.
                    ThreadSync.Enter( _levelBelow._syncObject );
                }
                try
                {
                    // Tile of the start at this level; MarkLevel compares it with each target
                    // tile.
                    uint val = GeometryTools.CalcHilbertCode( startVertex.GeoPosition ) >> (_level - 1);


                    foreach( uint tgtVal in targetVals.Keys )
                    {
                        foreach( RoutingVertex end in _tileTargets.SearchAll( tgtVal ) )
                        {
                            // The start is never its own target, so every vertex that reaches the
                            // end check below has a valid predecessor entry.
                            if( end.Equals( startVertex ) == true )
                            {
                                continue;
                            }


                            if( _levelBelow != null )
                            {
                                KeyValuePair<RoutingVertex, RoutingVertex> p = new KeyValuePair<RoutingVertex,RoutingVertex>( startVertex, end );
                                if( _levelBelow._levelAboveCalculated.ContainsKey( p ) )
                                {
                                    int lvl = _levelBelow._levelAboveCalculated[p];

                                    // A pair the level below already placed at this level or lower
                                    // is skipped; a pair placed higher is skipped too, but its
                                    // level is passed on into this level's cache for the level
                                    // above.
                                    if( lvl <= _level )
                                    {
                                        continue;
                                    }


                                    markLevelCache[p] = lvl;

                                    continue;
                                }
                            }


                            // The value is the highest level at which the start and this target
                            // still lie in different tiles and the target stays registered, or -1
                            // when this level does not apply.
                            endVertices[end] = MarkLevel( startVertex, val, end, tgtVal );
                        }
                    }
                }
                finally
                {
                    if( _levelBelow != null )
                    {
                        ThreadSync.Exit( _levelBelow._syncObject );
                    }
                }


                // The copied pairs go into this level's own cache under its own lock, after the
                // lower level's lock has been released.
                if( markLevelCache.Count > 0 )
                {
                    ThreadSync.Enter( _syncObject );
                    try
                    {
                        foreach( KeyValuePair<KeyValuePair<RoutingVertex, RoutingVertex>, int> kvp2 in markLevelCache )
                        {
                            _levelAboveCalculated[kvp2.Key] = kvp2.Value;
                        }
                    }
                    finally
                    {
                        ThreadSync.Exit( _syncObject );
                    }
                }

                if( endVertices.Count == 0 )
                {
                    return;
                }



                NearestNeighborIndex euclid = new NearestNeighborIndex();
                foreach( RoutingVertex end in endVertices.Keys )
                {
                    euclid.Add( end.GeoPosition );
                }


                PriorityQueue<AStarDistance, KeyValuePair<RoutingVertex, TreeEntryID>> vertexQueue = new PriorityQueue<AStarDistance, KeyValuePair<RoutingVertex, TreeEntryID>>( true );


                // Minutes per distance unit at the profile's maximum speed, used by the heuristic.
                float speed = 60.0f / speedProfile.MaximumSpeed;
                vertexQueue.Enqueue( CalcAStar( 0.0f, speed, startVertex, euclid ), new KeyValuePair<RoutingVertex, TreeEntryID>( startVertex, new TreeEntryID(-1, -1) ) );

                // Same pruning as in the other A star search: the search ends on the first pop
                // after no start, target or target-tile vertex remains open.
                Dictionary<RoutingVertex, bool> remainingEndVertices = new Dictionary<RoutingVertex, bool>();
                remainingEndVertices[startVertex] = true;


                // Stores for each settled vertex the tree entry it was reached through; the start
                // holds an invalid position, which ends every walk back.
                Dictionary<RoutingVertex, TreeEntryID> visitedVertices = new Dictionary<RoutingVertex, TreeEntryID>();

                RoutingTreeKey rtk2 = new RoutingTreeKey();
                RoutingTreeValue rtv2 = new RoutingTreeValue();

                while( vertexQueue.Count > 0 )
                {
                    if( _cancelled == true )
                    {
                        return;
                    }

                    // While the lower level's thread is alive, this thread yields its time slice
                    // once per step.
                    if( _levelBelow != null && _levelBelow._backgroundThread.IsAlive == true )
                    {
                        Thread.Sleep( 0 );
                    }


                    KeyValuePair<AStarDistance, KeyValuePair<RoutingVertex, TreeEntryID>> dequeued = vertexQueue.Dequeue();

                    RoutingVertex currentVertex = dequeued.Value.Key;


                    if( visitedVertices.ContainsKey( currentVertex ) )
                    {
                        continue;
                    }


                    TreeEntryID nextStruct = dequeued.Value.Value;
                    visitedVertices[currentVertex] = nextStruct;


                    if( endVertices.ContainsKey( currentVertex ) )
                    {
                        // The entry that reached the target starts at its predecessor, so its
                        // Hilbert code shifted to this level is the predecessor's tile.
                        _routingTree.GetValue( nextStruct, out rtk2, out rtv2 );
                        uint startHilbertCode = rtk2.StartHilbertCode >> (_level-1);

                        // The route counts when the target is a border vertex or the predecessor
                        // lies in one of the requested tiles.
                        if( _borderVertices.ContainsKey( currentVertex ) || targetVals.ContainsKey( startHilbertCode ) )
                        {
                            int vertexLevel = endVertices[currentVertex];

                            ThreadSync.Enter( _routingTree );
                            try
                            {
                                TreeEntryID tmp = nextStruct;

                                // Walks back through the stored entries to the start, raising each
                                // entry's level in the tree and in edgeLevels, both under the tree
                                // lock; levels are only raised, never lowered.
                                while( _routingTree.IsValid( tmp ) == true )
                                {
                                    _routingTree.GetValue( tmp, out rtk2, out rtv2 );


                                    RoutingVertex rv = new RoutingVertex( rtk2.StartPoint, rtk2.StartLevel );


                                    if( rtv2.HierarchyLevel < vertexLevel )
                                    {
                                        rtv2.HierarchyLevel = vertexLevel;

                                        _routingTree.SetValue( tmp, &rtv2 );
                                    }


                                    bool val;
                                    byte level = _edgeLevels.Search( rtk2.ExtObjectIndex, out val );
                                    if( val == false || level < vertexLevel )
                                    {
                                        _edgeLevels.Insert( rtk2.ExtObjectIndex, (byte)vertexLevel );
                                    }


                                    // The predecessor vertex of this entry is its start vertex,
                                    // whose stored entry is the next step back.
                                    tmp = visitedVertices[rv];
                                }
                            }
                            finally
                            {
                                ThreadSync.Exit( _routingTree );
                            }


                            // Routes that earned a level above this one are cached, so the level
                            // above can skip the same start and target pair.
                            if( vertexLevel > _level )
                            {
                                ThreadSync.Enter( _syncObject );
                                try
                                {
                                    _levelAboveCalculated[new KeyValuePair<RoutingVertex,RoutingVertex>( startVertex, currentVertex )] = vertexLevel;
                                }
                                finally
                                {
                                    ThreadSync.Exit( _syncObject );
                                }
                            }
                        }

                        endVertices.Remove( currentVertex );
                        euclid.Remove( currentVertex.GeoPosition );
                        if( endVertices.Count == 0 )
                        {
                            return;
                        }
                    }


                    if( remainingEndVertices.Count == 0 )
                    {
                        return;
                    }


                    remainingEndVertices.Remove( currentVertex );


                    // Before expanding a vertex, the level below handles it as a start, so levels
                    // needed by the filter below are in place before this level reads them.
                    if( _levelBelow != null )
                    {
                        workLevel = _levelBelow._level;

                        _levelBelow.CalcRoutes( currentVertex, ref workLevel );


                        workLevel = _level;
                    }



                    uint thc = GeometryTools.CalcHilbertCode( currentVertex.GeoPosition );


                    rtk2.StartHilbertCode = thc;
                    rtk2.StartLevel = currentVertex.Level;
                    rtk2.StartPoint = currentVertex.GeoPosition;
                    rtk2.ExtObjectIndex = long.MinValue;

                    // Scans the entries leaving currentVertex from its smallest key; rtk2 is
                    // overwritten by each read, which the next vertex resets before its seek.
                    for( TreeEntryID tei = _routingTree.GetPosition( rtk2 ); _routingTree.IsValid( tei ) == true; tei = _routingTree.Next( tei ) )
                    {
                        _routingTree.GetValue( tei, out rtk2, out rtv2 );

                        if( rtk2.StartPoint.X != currentVertex.GeoPosition.X || rtk2.StartPoint.Y != currentVertex.GeoPosition.Y || rtk2.StartLevel != currentVertex.Level)
                        {
                            break;
                        }


                        // Only entries that reached at least the previous level are usable.
                        // Example: at level 3 entries of level 2 or higher are followed.
                        if( rtv2.HierarchyLevel < (_level - 1) )
                        {
                            continue;
                        }


                        byte se = (byte)(rtv2.Direction_Express & 0x0F);


                        // Direction codes 2 and 3 are not passable from start to end, so those
                        // entries are not followed.
                        if( se > 1 )
                        {
                            continue;
                        }


                        RoutingVertex v = new RoutingVertex( rtv2.EndPoint, rtv2.EndLevel );

                        if( visitedVertices.ContainsKey( v ))
                        {
                            continue;
                        }



                        // The cost of the entry is its travel minutes under the current profile,
                        // added to the minutes already travelled.
                        vertexQueue.Enqueue( CalcAStar( dequeued.Key.Completed + RoutingTree.Minutes( speedProfile, rtv2.Kilometers, rtv2.Speed ), speed, v, euclid ), new KeyValuePair<RoutingVertex, TreeEntryID>( v, tei ) );


                        if( endVertices.ContainsKey( v ) )
                        {
                            remainingEndVertices[v] = true;
                        }
                        else
                        {
                            uint endHilbertCode = GeometryTools.CalcHilbertCode( rtv2.EndPoint );

                            if( targetVals.ContainsKey( endHilbertCode >> (_level - 1) ) )
                            {
                                remainingEndVertices[v] = true;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Returns the highest level at which the start and target tiles differ, or the start
            /// is a border vertex, and the target stays registered in its tile; -1 when this level
            /// already fails. Each level up shifts both codes one more bit. Example: tiles 4 and 5
            /// at level 2 become 2 and 2 at level 3; without a border start level 3 returns -1 and
            /// level 2 is returned.
            /// </summary>
            private int MarkLevel( RoutingVertex startVertex, uint startVal, RoutingVertex endVertex, uint endVal )
            {
                if( startVal == endVal )
                {
                    if( _borderVertices.ContainsKey( startVertex ) == false )
                    {
                        return -1;
                    }
                }
                

                bool found = false;

                foreach( RoutingVertex vertex in _tileTargets.SearchAll( endVal ) )
                {
                    if( vertex.Equals( endVertex ) )
                    {
                        found = true;

                        break;
                    }
                }

                if( found == false )
                {
                    return -1;
                }


                if( _levelAbove != null )
                {
                    int higher = _levelAbove.MarkLevel( startVertex, startVal >> 1, endVertex, endVal >> 1 );
                    if( higher > 0 )
                    {
                        return higher;
                    }
                }


                return _level;
            }


            /// <summary>
            /// Takes start vertices from the lower level's done queue, waiting on the lower lock
            /// while the queue is empty and that level is still running, and routes each one. It
            /// stops once the lower level is done and its queue empty, waits for its own active
            /// starts, disposes the lower level and reports done.
            /// </summary>
            private void RunInBackground()
            {
                try
                {
                    while( true )
                    {
                        if( _cancelled == true )
                        {
                            return;
                        }


                        RoutingVertex vertex;

                        ThreadSync.Enter( _levelBelow._syncObject );
                        try
                        {
                            while( _levelBelow._doneVertices.Count == 0 )
                            {
                                if( _cancelled == true )
                                {
                                    return;
                                }

                                if( _levelBelow._done == true )
                                {
                                    break;
                                }


                                ThreadSync.Wait( _levelBelow._syncObject );
                            }


                            // A finished lower level with an empty queue means no more start
                            // vertices will arrive.
                            if( _levelBelow._done == true && _levelBelow._doneVertices.Count == 0 )
                            {
                                break;
                            }


                            vertex = _levelBelow._doneVertices.Dequeue();
                        }
                        finally
                        {
                            ThreadSync.Exit( _levelBelow._syncObject );
                        }
                        

                        CalcRoutes( vertex, ref _currentLevel );
                    }

                    ThreadSync.Enter( _syncObject );
                    try
                    {
                        while( _activeStarts.Count > 0 )
                        {
                            if( _cancelled == true )
                            {
                                break;
                            }


                            ThreadSync.Wait( _syncObject );
                        }
                    }
                    finally
                    {
                        ThreadSync.Exit( _syncObject );
                    }
                    
                    
                    // The lower level's thread has finished at this point, so its cached trees are
                    // released; Dispose on it also cascades further down the chain.
                    _levelBelow.Dispose();


                    ThreadSync.Enter( _syncObject );
                    try
                    {
                        _endTime = DateTime.Now;
                        _done = true;

                        ThreadSync.PulseAll( _syncObject );
                    }
                    finally
                    {
                        ThreadSync.Exit( _syncObject );
                    }
                }
                catch( Exception exc )
                {
                    Log( exc );

                    throw;
                }
            }


            /// <summary>
            /// Appends the type, message and stack trace of the exception and of every inner
            /// exception to a text file, followed by a separator line.
            /// </summary>
            private void Log( Exception exc )
            {
                using( StreamWriter s = new StreamWriter( "C:\\error.log", true ) )
                {
                    for( ; exc != null; exc = exc.InnerException )
                    {
                        s.WriteLine( exc.GetType().Name );
                        s.WriteLine( exc.Message );
                        s.WriteLine( exc.StackTrace );
                    }

                    s.WriteLine( "-------------------------------------------" );
                }
            }


            /// <summary>
            /// Routes one start vertex at this level on behalf of the caller, or returns when the
            /// level is finished or the vertex is already handled. Its target tiles are its own
            /// tile if it is a border vertex plus the tiles of passable entries leaving its tile;
            /// those entries get this level in edgeLevels. A vertex without targets is marked as
            /// needing no work at all higher levels.
            /// </summary>
            private void CalcRoutes( RoutingVertex startVertex, ref int workLevel )
            {
                if( _done == true )
                {
                    return;
                }


                // Waits while another thread routes the same vertex, so each vertex is routed at
                // most once per level; a cancelled run returns without claiming it.
                ThreadSync.Enter( _syncObject );
                try
                {
                    while( _activeStarts.ContainsKey( startVertex ) )
                    {
                        if( _cancelled == true )
                        {
                            return;
                        }


                        ThreadSync.Wait( _syncObject );
                    }


                    if( _handledStarts.ContainsKey( startVertex ) )
                    {
                        return;
                    }


                    _activeStarts[startVertex] = true;
                }
                finally
                {
                    ThreadSync.Exit( _syncObject );
                }



                Dictionary<long, bool> levelKeys = new Dictionary<long,bool>();


                Dictionary<uint, bool> queryVals = new Dictionary<uint,bool>();

                uint startVal = GeometryTools.CalcHilbertCode( startVertex.GeoPosition ) >> (_level-1);
                
                if( _borderVertices.ContainsKey( startVertex ) )
                {
                    queryVals[startVal] = true;
                }


                RoutingTreeKey rtk = new RoutingTreeKey();

                rtk.StartPoint = startVertex.GeoPosition;
                rtk.StartLevel = startVertex.Level;
                rtk.ExtObjectIndex = long.MinValue;

                rtk.StartHilbertCode = GeometryTools.CalcHilbertCode( rtk.StartPoint );


                for( TreeEntryID tei = _routingTree.GetPosition( rtk ); _routingTree.IsValid( tei ) == true; tei = _routingTree.Next( tei ) )
                {
                    RoutingTreeKey rtk2;
                    RoutingTreeValue rtv2;
                    _routingTree.GetValue( tei, out rtk2, out rtv2 );

                    if( rtk2.StartPoint != startVertex.GeoPosition || rtk2.StartLevel != startVertex.Level )
                    {
                        break;
                    }
                

                    byte se = (byte)(rtv2.Direction_Express & 0x0F);
                    if( se == 2 || se == 3 )
                    {
                        continue;
                    }


                    // Tile of the entry's end at this level; an end in another tile makes that
                    // tile a target and marks the entry for this level.
                    uint endVal = GeometryTools.CalcHilbertCode( rtv2.EndPoint ) >> (_level - 1);
                    if( endVal != startVal )
                    {
                        queryVals[endVal] = true;
                        levelKeys[rtk2.ExtObjectIndex] = true;
                    }
                }
                

                bool done = false;
                if( queryVals.Count > 0 )
                {
                    foreach( SpeedProfile sp in _speedProfiles )
                    {
                        CalcRoutes( startVertex, queryVals, sp, ref workLevel );
                    }


                    done = true;
                }


                // Tiles of higher levels are unions of this level's tiles, so a vertex with no
                // tile-crossing entry here has none above either; NothingToDo marks it handled
                // upward.
                if( done == false && _levelAbove != null )
                {
                    _levelAbove.NothingToDo( startVertex );
                }
                

                // Levels are only raised in edgeLevels, under the lock shared by all builders.
                ThreadSync.Enter( _routingTree );
                try
                {
                    foreach( long extObjectIndex in levelKeys.Keys )
                    {
                        bool val;
                        byte level = _edgeLevels.Search( extObjectIndex, out val );
                        if( val == false || level < _level)
                        {
                            _edgeLevels.Insert( extObjectIndex, (byte)_level );
                        }
                    }

                    levelKeys.Clear();
                }
                finally
                {
                    ThreadSync.Exit( _routingTree );
                }



                ThreadSync.Enter( _syncObject );
                try
                {
                    _activeStarts.Remove( startVertex );

                    _handledStarts.Insert( startVertex, true );

                    if( done == true )
                    {
                        _doneVertices.Enqueue( startVertex );
                    }


                    // Counted for the progress estimate of levels above 1 and pulsed, so waiters
                    // for this vertex and the level above wake up.
                    ++_workDone;

                    
                    ThreadSync.PulseAll( _syncObject );
                }
                finally
                {
                    ThreadSync.Exit( _syncObject );
                }
            }


            /// <summary>
            /// Marks the vertex handled here and at all higher levels, unless this level is routing
            /// it right now, which also stops the upward propagation.
            /// </summary>
            private void NothingToDo(RoutingVertex startVertex )
            {
                ThreadSync.Enter( _syncObject );
                try
                {
                    if( _activeStarts.ContainsKey( startVertex ) )
                    {
                        return;
                    }


                    _handledStarts.Insert( startVertex, true );
                }
                finally
                {
                    ThreadSync.Exit( _syncObject );
                }

                
                if( _levelAbove != null )
                {
                    _levelAbove.NothingToDo( startVertex );
                }
            }


            /// <summary>
            /// True only while the thread is in the Running state; a thread blocked in Wait, Sleep
            /// or Join reports WaitSleepJoin and counts as inactive.
            /// </summary>
            public bool Active
            {
                get
                {
                    return _backgroundThread.ThreadState == ThreadState.Running;
                }
            }

            public int WorkLevel
            {
                get
                {
                    return _currentLevel;
                }
            }

            /// <summary>
            /// Reports 100 only once the level is done and caps at 99.999 before. Level 1 divides
            /// handled starts by the total; higher levels divide finished work by finished plus
            /// active plus queued below. The share is then scaled by the lower level's percentage.
            /// Example: level 1 with 250 of 1000 gives 25; 30 done, 2 active and 8 queued give 75,
            /// times 25 percent below gives 18.75.
            /// </summary>
            public double PercentComplete
            {
                get
                {
                    if( _done == true )
                    {
                        return 100.0;
                    }


                    double basePerc;
                    if( _totalStartPointCount > 0 )
                    {
                        int vertices = _handledStarts.Count;

                        if( vertices == 0 )
                        {
                            return 0.0;
                        }


                        basePerc = 100.0 * vertices / _totalStartPointCount;
                    }
                    else
                    {
                        if( _workDone == 0 )
                        {
                            return 0.0;
                        }


                        int total = _activeStarts.Count + _levelBelow._doneVertices.Count;
                        basePerc = 100.0 * _workDone / (total + _workDone);
                    }

                    basePerc = Math.Min( basePerc, 99.999 );


                    if( _levelBelow != null )
                    {
                        return _levelBelow.PercentComplete * basePerc * 0.01;
                    }

                    return basePerc;
                }
            }

            public DateTime EndTime
            {
                get
                {
                    return _endTime;
                }
            }


            /// <summary>
            /// Same estimate as the outer class: minutes travelled plus the distance to the nearest
            /// open target times the minutes-per-distance factor.
            /// </summary>
            private AStarDistance CalcAStar( float completed, float speedFactor, RoutingVertex currentVertex, NearestNeighborIndex nni )
            {
                KeyValuePair<Point,double> nn = nni.NearestNeighbor( currentVertex.GeoPosition );


                return new AStarDistance( completed + speedFactor * (float)nn.Value, completed );
            }


            /// <summary>
            /// Sets the flag on this level and every level below; the loops of each thread check it
            /// and return.
            /// </summary>
            private void Cancel()
            {
                _cancelled = true;
                
                if( _levelBelow != null )
                {
                    _levelBelow.Cancel();
                }
            }

            /// <summary>
            /// Cancels the chain, wakes every waiter on this level's lock, joins the thread if it
            /// still runs, releases both cached trees and then disposes the levels below. The
            /// disposed flag makes later calls, from the finalizer or from the level above, return
            /// at once.
            /// </summary>
            public void Dispose()
            {
                if( _disposed == true )
                {
                    return;
                }


                Cancel();


                ThreadSync.Enter( _syncObject );
                try
                {
                    ThreadSync.PulseAll( _syncObject );
                }
                finally
                {
                    ThreadSync.Exit( _syncObject );
                }


                if( _backgroundThread.IsAlive == true )
                {
                    _backgroundThread.Join();
                }


                _handledStarts.Dispose();
                _tileTargets.Dispose();

                if( _levelBelow != null )
                {
                    _levelBelow.Dispose();

                    _levelBelow = null;
                }


                _levelAboveCalculated = null;


                _disposed = true;


                GC.SuppressFinalize( this );
            }

            /// <summary>
            /// Runs Dispose when the object is collected without an explicit call.
            /// </summary>
            ~HierarchyLevelBuilder()
            {
                this.Dispose();
            }


            /// <summary>
            /// Priority of an A star entry inside the builder: estimated total first, minutes
            /// travelled on ties.
            /// </summary>
            private struct AStarDistance : IComparable<AStarDistance>
            {
                public float Completed;
                public float TotalEstimate;


                public AStarDistance( float totalEstimate, float completed )
                {
                    TotalEstimate = totalEstimate;
                    Completed = completed;
                }

                public int CompareTo( AStarDistance other )
                {
                    if( this.TotalEstimate != other.TotalEstimate )
                    {
                        return this.TotalEstimate.CompareTo( other.TotalEstimate );
                    }

                    return this.Completed.CompareTo( other.Completed );
                }
            }
        }
        


        /// <summary>
        /// Seeks the smallest key of the vertex using the given Hilbert code and checks whether the
        /// entry found starts at that point and level. The code must match the point's own Hilbert
        /// code, or the seek lands in another part of the tree.
        /// </summary>
        internal bool ContainsVertex( RoutingVertex rv, uint hilbertCode )
        {
            RoutingTreeKey rtk = new RoutingTreeKey();
            rtk.StartHilbertCode = hilbertCode;
            rtk.StartLevel = rv.Level;
            rtk.StartPoint = rv.GeoPosition;
            rtk.ExtObjectIndex = long.MinValue;

            TreeEntryID tei = GetPosition( rtk );

            RoutingTreeValue rtv = new RoutingTreeValue();

            GetValue( tei, out rtk, out rtv );


            return rtk.StartPoint.X == rv.GeoPosition.X && rtk.StartPoint.Y == rv.GeoPosition.Y && rtk.StartLevel == rv.Level;
        }

        /// <summary>
        /// Returns the stored level of the entry with the given object index that starts at the
        /// position, or -1 if none does. The seek starts at level -128 with that index, and the
        /// walk checks every later entry of the same point, at any level, until the point changes.
        /// </summary>
        internal int GetHierarchyLevel( long extObjId, Point position )
        {
            RoutingTreeKey rtk = new RoutingTreeKey();

            RoutingTreeValue rtv = new RoutingTreeValue();


            rtk.StartPoint = position;

            rtk.StartHilbertCode = GeometryTools.CalcHilbertCode( position );
            rtk.StartLevel = -128;
            rtk.ExtObjectIndex = extObjId;


            for( TreeEntryID tei = GetPosition( rtk ); IsValid( tei ) == true; tei = Next( tei ) )
            {
                GetValue( tei, out rtk, out rtv );


                if( rtk.StartPoint.X != position.X || rtk.StartPoint.Y != position.Y )
                {
                    break;
                }


                if( rtk.ExtObjectIndex == extObjId )
                {
                    return rtv.HierarchyLevel;
                }
            }


            return -1;
        }
    }
}
