using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using SymeLor.GeoMarketing.Backend;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Interfaces.Editor;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Editor
{
    /// <summary>
    /// Session members the other pieces of EditorSession call: the facade, the virtual layout,
    /// error trackers, clipping, the editor pane drawing and disposal.
    /// </summary>
    public partial class EditorSession : IEditorSession, IDisposable
    {
        private bool _disposed;

        /// <summary>
        /// The facade this session was created by.
        /// </summary>
        internal Facade Facade
        {
            get { return _facade; }
        }

        /// <see cref="IEditorSession.VirtualLayout"/>
        public ILayout VirtualLayout
        {
            get { return _virtualLayout; }
        }

        #region error trackers

        public bool HasErrorTracker(ILayer layer)
        {
            return _errorTrackers.ContainsKey(layer.Key);
        }

        /// <summary>
        /// A layer gets its tracker on first request; the same tracker is returned afterwards.
        /// </summary>
        public IErrorTracker GetErrorTracker(ILayer layer)
        {
            ErrorTracker tracker;
            if (!_errorTrackers.TryGetValue(layer.Key, out tracker))
            {
                tracker = new ErrorTracker(this, (Layer)layer);
                _errorTrackers[layer.Key] = tracker;
            }
            return tracker;
        }

        public void DestroyErrorTrackers()
        {
            foreach (ErrorTracker tracker in _errorTrackers.Values)
                tracker.Dispose();
            _errorTrackers.Clear();
        }

        /// <summary>
        /// Lists the involved objects as "layer name: object ID", separated by commas. Each pair
        /// holds the layer's integer key and the object's unsorted index.
        /// </summary>
        internal string CreateErrorDescription(PairOf<int>[] involvedObjects)
        {
            StringBuilder sb = new StringBuilder();
            foreach (PairOf<int> involvedObject in involvedObjects)
            {
                Layer l = _virtualLayout.Project.GetLayer(Tools.CreateResourceKey(ProjectResourceType.Layer, involvedObject[0])) as Layer;
                if (l == null)
                    continue;
                if (sb.Length > 0)
                    sb.Append(", ");
                sb.Append(l.Name).Append(": ").Append(l.IDColumn[involvedObject[1]]);
            }
            return sb.ToString();
        }

        #endregion

        /// <summary>
        /// Replaces each subject object by the result of the operation between it and the union of
        /// the clip objects. An object whose result is empty is left unchanged.
        /// </summary>
        public void Clip(ILayer subjectLayer, int[] subjectKeys, ILayer clipLayer, int[] clipKeys, Interfaces.Editor.PolygonClipOperation clipOperation)
        {
            Layer subject = (Layer)subjectLayer;
            Layer clip = (Layer)clipLayer;
            Transaction ta = subject.StartAndGetTransaction("TA_Editor_Clip");
            try
            {
                subject.WriteLock(ta);
                if (clip != subject)
                    clip.ReadLock(ta);

                PolygonClipper clipUnion = new PolygonClipper();
                foreach (int key in clipKeys)
                    clipUnion.Union(clip.GetGeoObject_Unsorted_Impl(clip.GetUnsortedObjectIndex(key)).GetCoords());
                Point[][] clipCoords = clipUnion.GetResult();

                foreach (int key in subjectKeys)
                {
                    int unsorted = subject.GetUnsortedObjectIndex(key);
                    IGeoObject go = subject.GetGeoObject_Unsorted_Impl(unsorted);
                    PolygonClipper pc = new PolygonClipper();
                    pc.Union(go.GetCoords());
                    switch (clipOperation)
                    {
                        case Interfaces.Editor.PolygonClipOperation.Intersect: pc.Intersect(clipCoords); break;
                        case Interfaces.Editor.PolygonClipOperation.Union: pc.Union(clipCoords); break;
                        case Interfaces.Editor.PolygonClipOperation.Xor: pc.Xor(clipCoords); break;
                        case Interfaces.Editor.PolygonClipOperation.Difference: pc.Difference(clipCoords); break;
                    }
                    Point[][] result = pc.GetResult();
                    if (result == null || result.Length == 0)
                        continue;
                    UnboundGeoObject geo = new UnboundGeoObject(result, go.Centroid);
                    geo.Centroid = UnboundGeoObject.CalcCentroid(subject.Type, geo);
                    subject.SetGeoObject(subject.UnsortedIndexToSortedIndex_Impl(unsorted), geo);
                }
            }
            catch
            {
                subject.RollbackTransaction();
                throw;
            }
            finally
            {
                subject.CommitTransaction();
            }
        }

        #region drawing

        /// <summary>
        /// Draws the enabled errors of all trackers, the vertices of the vertex display layers,
        /// the selected vertices of the work layer, the snap vertices and the rubbersheeting
        /// anchors over the editor map.
        /// </summary>
        private void DrawEditorPane(Map map, BoundingBox geoBox, DrawManager dm, DrawManagerBuffer dmBuffer, int safeGeoDistance)
        {
            dm.ReferencePoint = map.CentralPoint;
            dm.EffectiveMapRectangle = map.EffectiveRectangle;
            dm.Transformation = map.Transformation;
            dm.Projection = map.Projection;

            foreach (ErrorTracker tracker in _errorTrackers.Values)
                foreach (IEditorError error in tracker)
                    if (error.Enabled)
                        ((EditorError)error).Draw(geoBox, dm, dmBuffer, safeGeoDistance);

            // Brush 0: displayed vertices, 1: selected vertices, 2: snap vertices.
            dm.InitBrushes(3);
            Color[] colors = new Color[] { Color.Blue, Color.Red, Color.Green };
            for (int i = 0; i < colors.Length; i++)
            {
                BrushDescription bd = BrushDescription.CreateDefault();
                bd.Foreground = colors[i];
                dm.SetupBrush(i, bd);
            }

            foreach (MapLayer ml in map.MapLayers)
            {
                Layer l = ml.Layer as Layer;
                if (l == null || !_vertexDisplayLayers.ContainsKey(ml.Key))
                    continue;
                foreach (int key in l.GetOverlappingKeys_Impl(geoBox))
                    foreach (Point[] part in l.GetGeoObject_Unsorted_Impl(l.GetUnsortedObjectIndex(key)).GetCoords())
                        foreach (Point p in part)
                            if (geoBox.Contains(p))
                                DrawEditorHandle(dm, p, 0, 5);
            }

            Layer wl = WorkLayer;
            if (wl != null && _selectedVertices.ContainsKey(wl.Key))
                foreach (Point p in _selectedVertices[wl.Key].Keys)
                    DrawEditorHandle(dm, p, 1, 7);

            foreach (Point p in _snapPoints)
                DrawEditorHandle(dm, p, 2, 7);

            // The anchored images are elements of the editor map's object (image) layers.
            foreach (MapLayer ml in map.MapLayers)
            {
                Layer l = ml.Layer as Layer;
                if (l != null && l.Type == LayerType.Object)
                    for (int i = 0; i < l.ObjectCount; i++)
                        DrawAnchors((LayoutElement)l.GetElement(i), dm);
            }
        }

        #endregion

        /// <summary>
        /// Disposes the error trackers, detaches the editor map handlers and removes the virtual
        /// layout from the project (Revert drops a virtual layout).
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            DestroyErrorTrackers();
            _editorMap.AdditionalDraw -= DrawEditorPane;
            _editorMap.Changed -= EditorMapChanged;
            _virtualLayout.Revert();
        }

        /// <summary>
        /// Segments chained end to end while polygons are merged. A segment index stands for the
        /// segment walked forwards; its bitwise complement for the segment walked backwards.
        /// </summary>
        private class Sequence
        {
            public Point Start;
            public Point End;
            public LinkedList<int> Segments = new LinkedList<int>();

            public Sequence(Point start, Point end, int segmentIndex)
            {
                Start = start;
                End = end;
                Segments.AddLast(segmentIndex);
            }

            /// <summary>
            /// Walks the sequence the other way round.
            /// </summary>
            public void Reverse()
            {
                LinkedList<int> reversed = new LinkedList<int>();
                foreach (int seg in Segments)
                    reversed.AddFirst(~seg);
                Segments = reversed;
                Point p = Start;
                Start = End;
                End = p;
            }

            /// <summary>
            /// Puts the other sequence, which touches this start, in front of this one.
            /// </summary>
            public void AddFirstSequence(Sequence other)
            {
                if (other.End != Start)
                    other.Reverse();
                for (LinkedListNode<int> seg = other.Segments.Last; seg != null; seg = seg.Previous)
                    Segments.AddFirst(seg.Value);
                Start = other.Start;
            }

            /// <summary>
            /// Puts the other sequence, which touches this end, behind this one.
            /// </summary>
            public void AddLastSequence(Sequence other)
            {
                if (other.Start != End)
                    other.Reverse();
                foreach (int seg in other.Segments)
                    Segments.AddLast(seg);
                End = other.End;
            }
        }
    }
}
