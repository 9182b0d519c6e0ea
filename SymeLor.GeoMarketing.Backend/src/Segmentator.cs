using System;
using System.Runtime.ExceptionServices;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Interfaces;
using System.Drawing;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
    public class Segmentator : IDisposable
    {
        // Codierung der Stützpunkte für die einzelnen Teile eines Polygons
        CachedList<Point> _segmentPointList;
        // die Teile eine Polygons bestehen aus mehreren Stückpunkten, diese Mehrzahl wird mit einem Offset
        // auf diese Stückpunkte gespeichert
        CachedList<int> _segmentOffsetList;
        /// <summary>
        /// schnelles Nachschlagen eines Segments über den Anfangspunkt: Im Wert ist der Offset als Nummer
        /// des Segments coded:
        /// - Falls einer SegID zwei Punkte zugeordnet sind, so handelt es sich um dasselbe Segment, aber
        ///   in entgegengesetzter Richtung betrachtet.
        /// -  SegIndex = ~SegIndex ist äquivalent!
        /// </summary>
        CachedBTree<PairOfPoints, int> _segmentTable_tree;

        /// <summary>
        /// Helferklasse für die Segmentierung
        /// </summary>
        SegmentationHelper _segHelper;

        public Segmentator(Layer layer)
        {
            // Segmentation works on closed polygon outlines only.
            if (layer.Type != LayerType.Polygon)
            {
                throw new InvalidOperationException();
            }

            // lege die Datenstrukturen parallel zu den Geometrieinformationen an
            // -> alle Segmente (alle bestehen aus 2..n Stützpunkten) werden immer wieder hintereinander aufgebaut
            _segmentTable_tree = new CachedBTree<PairOfPoints, int>(Backend.CacheManager, false);
            _segmentPointList = new CachedList<Point>(Backend.CacheManager, (IComparer<Point>)null);
            _segmentOffsetList = new CachedList<int>(Backend.CacheManager, (IComparer<int>)null);
            _segHelper = new SegmentationHelper(false);

            FindSplitPoints(layer);
        }

        void FindSplitPoints(Layer layer)
        {
            // Progressbalken  ################
            Progress progressData = new Progress
                ("Progress_InitSegmentation", 0, layer.PhysicalObjectCount_Impl, 0, true);
            EventProgressParam progress = ((IProgress)layer.Project.Backend).CreateProgress(progressData);
            progress.FireStart();

            try
            {
                for (int i = 0; i < layer.PhysicalObjectCount_Impl; i++)
                {
                    // Progressbalken
                    progress.FireStep(i);
                    if (progress.Cancelled)
                    {
                        throw new TransactionCancelledException();
                    }

                    // Deleted or grouped objects add no split points.
                    if (layer.IsDeletedOrGrouped_Impl(i) == false)
                    {
                        IGeoObject go = layer.GetGeoObject_Unsorted_Impl(i);
                        UnboundGeoObject ugo = new UnboundGeoObject(go.GetCoords(), go.Centroid);
                        ugo.Repair(LayerType.Polygon);      // Polygone bereinigen
                        _segHelper.AddObjectForSegmentation(LayerType.Polygon, ugo.GetCoords());
                    }
                }
            }
            finally
            {
                // In the finally block, so the progress display is reset even on cancel or error.
                progress.FireReset();
            }
            // This is reached only after a full scan; a cancellation leaves through the exception
            // first.
            _segHelper.ResetAdd();      // schließe die Suche ab!
        }

        /// <summary>
        /// zerlegt das Polygon entlang der Liste der Knickpunkte in die Segmente und gibt die 
        /// SegmentIndices in Reihenfolge als Resultat zurück
        /// </summary>
        /// <param name="coords">Koordinaten an denen das Polygon zu zerlegen ist.</param>
        /// <returns>liefert ein int-Array, welches die Segmente für das Polygon beschreibt.</returns>
        public int[] Segmentate(Point[] coords)
        {
            int startIndex = -1;                // Index des ersten gefundenen Knickpunktes
            int oldFoundSegmentIndex = -1;      // Index des letzten gefundenen Knickpunktes
            bool isNotTheFirstCall = true;		// Es gibt Datensätze, bei denen ist der zuletzt gefundene Knickpunkt 
            // = dem zuerst Gefundenen! => doppelte Segmente Ende -> Start -> (Ende -> Anfang)

            List<int> listOfIndices = new List<int>();

            // die Koordinaten leicht begradigen
            Point[][] pa = new Point[][] { coords };
            // This is repaired like the scanned objects, so the points can match the anchors
            // gathered in FindSplitPoints.
            UnboundGeoObject ugo = new UnboundGeoObject(pa, default(Point));
            ugo.Repair(LayerType.Polygon);
            coords = ugo.GetCoords(0);

            for (int i = 0; i < coords.Length; i++)
            {
                if (_segHelper.ContainsAnchor(coords[i]))
                {
                    if (startIndex < 0)
                    {
                        startIndex = i;
                    }
                    // A new segment needs a previous end point. Before the first anchor there is
                    // none, and that stretch is handled by the closing step.
                    if (oldFoundSegmentIndex >= 0)
                    {
                        // Das nächste Segment ist wirklich neu !
                        AddNewSegment(coords, oldFoundSegmentIndex, i, listOfIndices);
                    }
                    // wenn es Segmente aus dem vorherigen Polygon bereits gibt, baue sie so weiter zusammen:
                    int nextSearchStartPos = AddKnownSegments(coords, i, listOfIndices);
                    if (nextSearchStartPos >= coords.Length)
                    {
                        isNotTheFirstCall = false;
                        break;
                    }
                    else
                    {
                        // The position where known segments stop is the start of the next new
                        // segment. The loop's i++ then searches on from the point after it.
                        i = oldFoundSegmentIndex = nextSearchStartPos;
                    }
                }
            }

            // This is cleared only when known segments reached or passed the end of the ring. In
            // that case the closing stretch is already covered and must not be added twice.
            if (isNotTheFirstCall)
            {
                // Schließe das letzte Element (Ringschluss) oder ein Polygon, welches keine Knickpunkte hat ab!
                if (startIndex < 0)
                {
                    // No anchor at all: the whole ring becomes one segment, closed back on point
                    // 0.
                    AddNewSegment(coords, 0, 0, listOfIndices);
                }
                else
                {
                    // This closes from the last split point over the ring end to the first anchor.
                    // It also covers the points before the first anchor, which the loop skipped.
                    AddNewSegment(coords, oldFoundSegmentIndex, startIndex, listOfIndices);
                }
            }

            return listOfIndices.ToArray();
        }

        private class NeighbourPoints
        {
            public Point P;
            public Point Q;

            public NeighbourPoints(Point p, Point q)
            {
                P = p;
                Q = q;
            }
        }

        private void AddNewSegment(Point[] coords, int startIndex, int endIndex, List<int> result)
        {
            Point[] points;

            if (startIndex < endIndex)
            {
                points = new Point[endIndex - startIndex + 1];
                Array.Copy(coords, startIndex, points, 0, points.Length);
            }
            else
            {
                // Wraps around the ring end. With 10 coords, start 7 and end 2 this gives 10 - 7 +
                // 2 + 1 = 6 points: 7, 8, 9, 0, 1, 2. With start = end = 0 it gives Length + 1
                // points, repeating point 0 to close the ring.
                points = new Point[coords.Length - startIndex + endIndex + 1];
                Array.Copy(coords, startIndex, points, 0, coords.Length - startIndex);
                Array.Copy(coords, 0, points, coords.Length - startIndex, endIndex + 1);
            }

            // füge das Segment in die Datenstrukturen ein!
            int index = _segmentOffsetList.Count;
            _segmentOffsetList.Add(_segmentPointList.Count);
            foreach (Point p in points)
            {
                _segmentPointList.Add(p);
            }
            // The key is the first two points, not just the start. Several segments can start at
            // the same anchor, and the second point picks the direction.
            _segmentTable_tree.Insert(new PairOfPoints(points[0], points[1]), index);
            if (_segHelper.ContainsAnchor(points[0]) == false)
            {
                // New segment ends become anchors, so later polygons split at the same points.
                _segHelper.AddAnchor(points[0]);
            }
            // The end is keyed by its last two points with ~index, so a later polygon running the
            // other way finds the same segment. A negative value means reversed.
            _segmentTable_tree.Insert(new PairOfPoints(points[points.Length - 1], points[points.Length - 2]), ~index);
            if (_segHelper.ContainsAnchor(points[points.Length - 1]) == false)
            {
                _segHelper.AddAnchor(points[points.Length - 1]);
            }
            result.Add(index);
        }

        private int AddKnownSegments(Point[] coords, int startIndex, List<int> result)
        {
            while (startIndex < coords.Length)
            {
                if (_segHelper.ContainsAnchor(coords[startIndex]) == false)
                {
                    break;
                }

                // The modulo pairs the last point with point 0, so a segment starting at the ring
                // end can still be found.
                Point nextPoint = coords[(startIndex + 1) % coords.Length];
                if (_segmentTable_tree.ContainsKey(new PairOfPoints(coords[startIndex], nextPoint)) == false)
                {
                    break;
                }
                bool isReverse;
                // The sign is kept in the result so that it records the direction; it is removed
                // only to read the length.
                int index = _segmentTable_tree.Search(new PairOfPoints(coords[startIndex], nextPoint), out isReverse);
                result.Add(index);
                if (index < 0)
                {
                    index = ~index;
                }
                // Neighbouring segments share their end and start point, so this steps length - 1.
                // From index 4 with a 5-point segment, the next lookup is at 8. It may pass Length
                // when the segment wraps over point 0.
                startIndex += GetSegmentLength(index) - 1;
            }
            return startIndex;
        }

        #region Zugriffsmethoden auf die Datenstruktur
        public int GetSegmentLength(int segIndex)
        {
            // handelt es sich um den letzten Eintrag im Offsetspeicher so handelt es sich um 
            // eine andere Berechnung
            if (segIndex == _segmentOffsetList.Count - 1)
            {
                // The last segment has no following offset, so its end is the total point count.
                // Offsets 0, 5, 9 with 12 points give lengths 5, 4, 3.
                return _segmentPointList.Count - _segmentOffsetList[segIndex];
            }
            else
            {
                return _segmentOffsetList[segIndex + 1] - _segmentOffsetList[segIndex];
            }
        }

        public Point[] GetSegment(int segIndex)
        {
            // Berechne die Länge des Segments und ermittle dann die Offsetadressen, die zum Lesen der Daten
            // aus dem Array notwendig sind.
            Point[] result = new Point[GetSegmentLength(segIndex)];
            for (int i = 0, ptOffset = _segmentOffsetList[segIndex]; i < result.Length; i++)
            {
                result[i] = _segmentPointList[ptOffset + i];
            }
            return result;
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {

            if (_segmentPointList != null)
            {
                _segmentPointList.Dispose();
                _segmentPointList = null;
            }
            if (_segmentOffsetList != null)
            {
                _segmentOffsetList.Dispose();
                _segmentOffsetList = null;
            }
            if (_segmentTable_tree != null)
            {
                _segmentTable_tree.Dispose();
                _segmentTable_tree = null;
            }
            if (_segHelper != null)
            {
                _segHelper.Dispose();
                _segHelper = null;
            }
            GC.SuppressFinalize(this);
        }

        ~Segmentator()
        {
            Dispose();
        }
        #endregion
    }
}
