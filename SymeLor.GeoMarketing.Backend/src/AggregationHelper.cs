using System;
using System.Collections.Generic;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
    /// <summary>
    /// Combines segmented objects (rings of shared segments) by XOR: a segment that two rings
    /// share lies inside the combined area and drops out, the others form its outline. The
    /// outline is traced along the rings: where a ring goes on with a dropped segment, the trace
    /// goes on in the ring that shares it, after that segment, so only the segment references are
    /// needed, no coordinates. As an owner's helper in an AggregationHelperSet it keeps the
    /// owner's members.
    /// </summary>
    public class AggregationHelper
    {
        private struct SegmentKey : IEquatable<SegmentKey>
        {
            public long Offset;
            public int Length;

            public SegmentKey(SGO_SegmentDescription d)
            {
                Offset = d.Offset;
                Length = d.Length;
            }

            public bool Equals(SegmentKey other)
            {
                return Offset == other.Offset && Length == other.Length;
            }

            public override int GetHashCode()
            {
                return Offset.GetHashCode() * 31 + Length;
            }
        }

        private List<SGO_SegmentDescription[]> _rings = new List<SGO_SegmentDescription[]>();

        // owner bookkeeping, set when the helper belongs to an AggregationHelperSet
        internal AggregationHelperSet Set;
        internal Layer OwnerLayer;
        internal int OwnerKey;
        internal List<int> Members;

        public AggregationHelper()
        {
        }

        /// <summary>
        /// Adds the parts of an object; with invert the object's own rings are taken out again
        /// (or, when it was never added, its rings are added reversed).
        /// </summary>
        public void XorWithObject(SGO_SegmentDescription[][] parts, bool invert)
        {
            foreach (SGO_SegmentDescription[] ring in parts)
            {
                if (ring == null || ring.Length == 0)
                    continue;
                if (invert)
                {
                    int found = _rings.FindIndex(r => SameRing(r, ring));
                    if (found >= 0)
                    {
                        _rings.RemoveAt(found);
                        continue;
                    }
                    SGO_SegmentDescription[] reversed = new SGO_SegmentDescription[ring.Length];
                    for (int i = 0; i < ring.Length; i++)
                    {
                        reversed[ring.Length - 1 - i] = ring[i];
                        reversed[ring.Length - 1 - i].Forward = !ring[i].Forward;
                    }
                    _rings.Add(reversed);
                }
                else
                    _rings.Add((SGO_SegmentDescription[])ring.Clone());
            }
        }

        /// <summary>
        /// Adds one ring.
        /// </summary>
        public void AddSegments(SGO_SegmentDescription[] ring)
        {
            XorWithObject(new SGO_SegmentDescription[][] { ring }, false);
        }

        private static bool SameRing(SGO_SegmentDescription[] a, SGO_SegmentDescription[] b)
        {
            if (a.Length != b.Length)
                return false;
            for (int i = 0; i < a.Length; i++)
                if (!a[i].Equals(b[i]))
                    return false;
            return true;
        }

        /// <summary>
        /// The outline rings of the combined area.
        /// </summary>
        public SGO_SegmentDescription[][] GetResult()
        {
            Dictionary<SegmentKey, List<KeyValuePair<int, int>>> occurrences = new Dictionary<SegmentKey, List<KeyValuePair<int, int>>>();
            for (int r = 0; r < _rings.Count; r++)
            {
                for (int i = 0; i < _rings[r].Length; i++)
                {
                    SegmentKey key = new SegmentKey(_rings[r][i]);
                    List<KeyValuePair<int, int>> list;
                    if (!occurrences.TryGetValue(key, out list))
                        occurrences[key] = list = new List<KeyValuePair<int, int>>();
                    list.Add(new KeyValuePair<int, int>(r, i));
                }
            }
            Func<int, int, bool> dropped = (r, i) => occurrences[new SegmentKey(_rings[r][i])].Count % 2 == 0;

            List<SGO_SegmentDescription[]> result = new List<SGO_SegmentDescription[]>();
            HashSet<long> visited = new HashSet<long>();
            int total = 0;
            foreach (SGO_SegmentDescription[] ring in _rings)
                total += ring.Length;

            for (int r0 = 0; r0 < _rings.Count; r0++)
            {
                for (int i0 = 0; i0 < _rings[r0].Length; i0++)
                {
                    if (dropped(r0, i0) || visited.Contains(((long)r0 << 32) | (uint)i0))
                        continue;
                    List<SGO_SegmentDescription> outline = new List<SGO_SegmentDescription>();
                    int r = r0, i = i0;
                    for (int guard = 0; guard <= total; guard++)
                    {
                        long id = ((long)r << 32) | (uint)i;
                        if (!visited.Add(id))
                            break;
                        outline.Add(_rings[r][i]);
                        // the segment that follows in the ring; a dropped one hands over to the
                        // ring that shares it, right after it there
                        int nr = r, ni = (i + 1) % _rings[r].Length;
                        for (int hops = 0; hops <= total && dropped(nr, ni); hops++)
                        {
                            List<KeyValuePair<int, int>> list = occurrences[new SegmentKey(_rings[nr][ni])];
                            int self = list.FindIndex(p => p.Key == nr && p.Value == ni);
                            KeyValuePair<int, int> partner = list[(self + 1) % list.Count];
                            nr = partner.Key;
                            ni = (partner.Value + 1) % _rings[nr].Length;
                        }
                        r = nr;
                        i = ni;
                    }
                    result.Add(outline.ToArray());
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Makes the member (unsorted index in the member layer) part of the owner.
        /// </summary>
        public void AddMember(int memberUnsortedIndex)
        {
            if (!Members.Contains(memberUnsortedIndex))
                Members.Add(memberUnsortedIndex);
            Set.Touch(this);
        }

        /// <summary>
        /// Takes the member out of the owner; removeGeometry asks for the owner's geometry to be
        /// rebuilt at once rather than when the set is finished.
        /// </summary>
        public void RemoveMember(int memberUnsortedIndex, bool removeGeometry)
        {
            Members.Remove(memberUnsortedIndex);
            Set.Touch(this);
            if (removeGeometry && Set.UpdateDuringAggregation)
                Set.Update(this);
        }

        /// <summary>
        /// Collects points of objects of a layer (projected with its default projection) and
        /// gives their convex hull.
        /// </summary>
        public class ConvexHullIterator
        {
            private Layer _layer;
            private List<PointF> _points = new List<PointF>();

            public ConvexHullIterator(Layer layer)
            {
                _layer = layer;
            }

            /// <summary>
            /// Adds the points of the object with the unsorted index.
            /// </summary>
            public void Delegate(int unsortedIndex)
            {
                IGeoObject geo = _layer.GetGeoObject_Unsorted_Impl(unsortedIndex);
                IProjection projection = _layer.DefaultProjection;
                for (int part = 0; part < geo.PartCount; part++)
                    foreach (Point p in geo.GetCoords(part))
                        _points.Add(projection.Project(p));
            }

            /// <summary>
            /// The hull, counter-clockwise, without repeating its first point.
            /// </summary>
            public List<PointF> Hull
            {
                get
                {
                    List<PointF> pts = new List<PointF>(_points);
                    pts.Sort((a, b) => a.X != b.X ? a.X.CompareTo(b.X) : a.Y.CompareTo(b.Y));
                    if (pts.Count < 3)
                        return pts;
                    PointF[] hull = new PointF[2 * pts.Count];
                    int k = 0;
                    for (int i = 0; i < pts.Count; i++)
                    {
                        while (k >= 2 && Cross(hull[k - 2], hull[k - 1], pts[i]) <= 0) k--;
                        hull[k++] = pts[i];
                    }
                    for (int i = pts.Count - 2, t = k + 1; i >= 0; i--)
                    {
                        while (k >= t && Cross(hull[k - 2], hull[k - 1], pts[i]) <= 0) k--;
                        hull[k++] = pts[i];
                    }
                    List<PointF> result = new List<PointF>();
                    for (int i = 0; i < k - 1; i++)
                        result.Add(hull[i]);
                    return result;
                }
            }

            private static double Cross(PointF o, PointF a, PointF b)
            {
                return ((double)a.X - o.X) * ((double)b.Y - o.Y) - ((double)a.Y - o.Y) * ((double)b.X - o.X);
            }
        }
    }

    /// <summary>
    /// The owners changed while objects are (re)assigned to owners: each owner's helper keeps its
    /// members; Finish gives every changed owner the XOR of its members' geometry and recomputes
    /// its aggregated columns. Multi marks a set used across many AggregateObject calls.
    /// </summary>
    public class AggregationHelperSet
    {
        private Layer _baseLayer;
        private bool _multi;
        private Dictionary<KeyValuePair<Layer, int>, AggregationHelper> _helpers = new Dictionary<KeyValuePair<Layer, int>, AggregationHelper>();
        private List<AggregationHelper> _touched = new List<AggregationHelper>();
        private bool _objectsRemoved;

        public AggregationHelperSet(Layer baseLayer, bool multi)
        {
            _baseLayer = baseLayer;
            _multi = multi;
            UpdateDuringAggregation = true;
        }

        /// <summary>
        /// False while aggregation cells are suspended: geometry is then built only by Finish.
        /// </summary>
        public bool UpdateDuringAggregation { get; set; }

        /// <summary>
        /// The helper of the owner (owner layer and key), holding the owner's current members.
        /// </summary>
        public AggregationHelper GetHelper(Layer ownerLayer, int ownerKey)
        {
            KeyValuePair<Layer, int> id = new KeyValuePair<Layer, int>(ownerLayer, ownerKey);
            AggregationHelper helper;
            if (_helpers.TryGetValue(id, out helper))
                return helper;
            helper = new AggregationHelper();
            helper.Set = this;
            helper.OwnerLayer = ownerLayer;
            helper.OwnerKey = ownerKey;
            helper.Members = new List<int>();
            Layer memberLayer = MemberLayer(ownerLayer);
            Column ownerColumn = (Column)memberLayer.OwnerColumn;
            for (int i = 0; i < memberLayer.PhysicalObjectCount_Impl; i++)
                if (!memberLayer.IsDeleted_Impl(i) && ownerColumn.GetOwnerKey(i) == ownerKey)
                    helper.Members.Add(i);
            _helpers[id] = helper;
            return helper;
        }

        private static Layer MemberLayer(Layer ownerLayer)
        {
            return ((Column)ownerLayer.MemberColumn).Layer;
        }

        internal void Touch(AggregationHelper helper)
        {
            if (!_touched.Contains(helper))
                _touched.Add(helper);
        }

        /// <summary>
        /// Notes that objects left their owners, so owners may have become empty.
        /// </summary>
        public void ObjectsRemoved()
        {
            _objectsRemoved = true;
        }

        /// <summary>
        /// Deletes the owners that were changed and have no members left.
        /// </summary>
        public void RemoveEmptyOwners()
        {
            if (!_objectsRemoved)
                return;
            Transaction ta = Backend.CurrentTransaction;
            Dictionary<Layer, List<int>> empty = new Dictionary<Layer, List<int>>();
            foreach (AggregationHelper helper in _touched)
            {
                if (helper.Members.Count > 0)
                    continue;
                int unsorted = helper.OwnerLayer.GetUnsortedObjectIndex(helper.OwnerKey);
                if (unsorted < 0 || helper.OwnerLayer.IsDeleted_Impl(unsorted))
                    continue;
                List<int> list;
                if (!empty.TryGetValue(helper.OwnerLayer, out list))
                    empty[helper.OwnerLayer] = list = new List<int>();
                list.Add(unsorted);
            }
            foreach (KeyValuePair<Layer, List<int>> kvp in empty)
                kvp.Key.DeleteGeoObjects_Unsorted_Impl(kvp.Value.ToArray(), ta, false);
            _touched.RemoveAll(h => h.Members.Count == 0);
            _objectsRemoved = false;
        }

        /// <summary>
        /// Rebuilds the geometry and aggregated columns of every changed owner, and tells the
        /// owner layer's listeners which owners' members changed (MemberObjectsChanged).
        /// </summary>
        public void Finish()
        {
            Dictionary<Layer, EventHub.ObjectRange> owners = new Dictionary<Layer, EventHub.ObjectRange>();
            // every owner that lost or gained members, also one emptied and removed
            foreach (AggregationHelper helper in _helpers.Values)
            {
                int unsorted = helper.OwnerLayer.GetUnsortedObjectIndex(helper.OwnerKey);
                EventHub.ObjectRange range;
                if (!owners.TryGetValue(helper.OwnerLayer, out range))
                    range = new EventHub.ObjectRange(int.MaxValue, int.MinValue, int.MaxValue, int.MinValue, int.MaxValue, int.MinValue);
                owners[helper.OwnerLayer] = unsorted < 0 ? range : range.Extend(unsorted, helper.OwnerLayer.UnsortedIndexToSortedIndex_Impl(unsorted), helper.OwnerKey);
            }
            foreach (KeyValuePair<Layer, EventHub.ObjectRange> kvp in owners)
                EventHub.FireEvent(Backend.CurrentTransaction, kvp.Key, EventHub.EventType.MemberObjectsChanged, false, kvp.Value);
            foreach (AggregationHelper helper in _touched)
                Update(helper);
            _touched.Clear();
            foreach (KeyValuePair<Layer, EventHub.ObjectRange> kvp in owners)
                EventHub.FireEvent(Backend.CurrentTransaction, kvp.Key, EventHub.EventType.MemberObjectsChanged, true, kvp.Value);
        }

        internal void Update(AggregationHelper helper)
        {
            if (helper.Members.Count == 0)
                return;
            Transaction ta = Backend.CurrentTransaction;
            Layer ownerLayer = helper.OwnerLayer;
            Layer memberLayer = MemberLayer(ownerLayer);
            int ownerUnsorted = ownerLayer.GetUnsortedObjectIndex(helper.OwnerKey);
            if (ownerUnsorted < 0)
                return;

            foreach (Column column in ownerLayer.Columns)
                if (column.IsAggregatedFromBelow)
                    column.UpdateAggregation((Column)memberLayer.OwnerColumn, new int[] { ownerUnsorted }, ta);
            // Segmented layers and point layers (their cells) join segments; the members of a
            // plain area layer are joined by their polygons, with the same exclusive-or rule.
            bool plain = _baseLayer.Type != LayerType.Point && !_baseLayer.Segmented;
            PolygonClipper polygons = new PolygonClipper();

            AggregationHelper geometry = new AggregationHelper();
            long x = 0, y = 0;
            foreach (int member in helper.Members)
            {
                if (plain)
                    polygons.Xor(memberLayer.GetGeoObject_Unsorted_Impl(member).GetCoords());
                else
                    geometry.XorWithObject(memberLayer.GetSegmentedObjectCoords(member), false);
                Point c = memberLayer.GetGeoObjectCentroid_Unsorted_Impl(member);
                x += c.X;
                y += c.Y;
            }
            Point centroid = new Point((int)(x / helper.Members.Count), (int)(y / helper.Members.Count));
            IGeoObject sgo = plain
                ? (IGeoObject)new UnboundGeoObject(polygons.GetResult(), centroid)
                : new SegmentedGeoObject(_baseLayer, geometry.GetResult(), centroid);
            long sizeHint = long.MaxValue;
            ownerLayer.SetGeoObject_Impl(helper.OwnerKey, sgo, ta,
                ownerLayer.IsObjectAggregationLocked_Unsorted_Impl(ownerUnsorted), null, -1, ref sizeHint);
        }
    }
}
