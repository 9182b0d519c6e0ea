using System;
using System.Collections.Generic;
using System.Drawing;
using SymeLor.GeoMarketing.Backend;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Interfaces.Editor;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Editor
{
    /// <summary>
    /// The passes of Generalize: collect the segment end points, find the anchors each object
    /// keeps, and write the objects reduced to their anchors.
    /// </summary>
    public partial class EditorSession : IEditorSession, IDisposable
    {
        /// <summary>
        /// Objects of a layer changed new anchors within Box. The change is dropped when its
        /// source layer is analysed again, after every other layer has seen it.
        /// </summary>
        private class GeneralizationChange
        {
            public Layer Source;
            public BoundingBox Box;

            public GeneralizationChange(Layer source, BoundingBox box)
            {
                Source = source;
                Box = box;
            }
        }

        /// <summary>
        /// Feeds every object of the layer to the segmentation, which anchors the points where
        /// borders meet.
        /// </summary>
        private void AddSegmentEndpoints(Layer layer, SegmentationHelper segmentationHelper, Progress rootProgress)
        {
            ForEachGeneralizationObject(layer, rootProgress, null, delegate(int objectIndex, IGeoObject geoObject)
            {
                segmentationHelper.AddObjectForSegmentation(layer.Type, geoObject.GetCoords());
            });
        }

        private void FindGeneralizationAnchors_LineLayer(Layer layer, double maxError, double maxVertexDistance, SegmentationHelper segmentationHelper, Progress rootProgress, Queue<GeneralizationChange> queue, bool onlyChanged, Dictionary<long, bool> removals)
        {
            FindGeneralizationAnchors(layer, LayerType.Line, maxError, maxVertexDistance, segmentationHelper, rootProgress, queue, onlyChanged, removals);
        }

        private void FindGeneralizationAnchors_PolygonLayer(Layer layer, double maxError, double maxVertexDistance, SegmentationHelper segmentationHelper, Progress rootProgress, Queue<GeneralizationChange> queue, bool onlyChanged, Dictionary<long, bool> removals)
        {
            FindGeneralizationAnchors(layer, LayerType.Polygon, maxError, maxVertexDistance, segmentationHelper, rootProgress, queue, onlyChanged, removals);
        }

        /// <summary>
        /// Generalizes the objects (with onlyChanged, only those within a queued change) so that
        /// the points they keep become anchors. Each object that added anchors queues a change.
        /// </summary>
        private void FindGeneralizationAnchors(Layer layer, LayerType layerType, double maxError, double maxVertexDistance, SegmentationHelper segmentationHelper, Progress rootProgress, Queue<GeneralizationChange> queue, bool onlyChanged, Dictionary<long, bool> removals)
        {
            Dictionary<int, bool> selection = null;
            if (onlyChanged)
            {
                selection = new Dictionary<int, bool>();
                int count = queue.Count;
                // The layer is read under its own transaction, as each pass does.
                layer.StartAndGetTransaction(null);
                try
                {
                    for (int i = 0; i < count; i++)
                    {
                        GeneralizationChange change = queue.Dequeue();
                        if (change.Source != layer)
                            queue.Enqueue(change);
                        foreach (int key in layer.GetOverlappingKeys_Impl(change.Box))
                            selection[layer.GetUnsortedObjectIndex(key)] = true;
                    }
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
            ForEachGeneralizationObject(layer, rootProgress, selection, delegate(int objectIndex, IGeoObject geoObject)
            {
                bool addMe;
                BoundingBox changeBox;
                segmentationHelper.GeneralizeObject(layerType, maxError, maxVertexDistance, geoObject.GetCoords(), out addMe, out changeBox, objectIndex, removals);
                if (addMe)
                    queue.Enqueue(new GeneralizationChange(layer, changeBox));
            });
        }

        private void ApplyGeneralization_Segmented(Layer layer, SegmentationHelper segmentationHelper, Progress rootProgress, Dictionary<long, bool> removals)
        {
            ApplyGeneralization(layer, segmentationHelper, rootProgress, removals);
        }

        private void ApplyGeneralization_Unsegmented(Layer layer, SegmentationHelper segmentationHelper, Progress rootProgress, Dictionary<long, bool> removals)
        {
            ApplyGeneralization(layer, segmentationHelper, rootProgress, removals);
        }

        /// <summary>
        /// Keeps of each object only the anchor points and drops the parts marked for removal.
        /// Objects that would lose all their parts, or parts too short to stand, keep their
        /// original geometry.
        /// </summary>
        private void ApplyGeneralization(Layer layer, SegmentationHelper segmentationHelper, Progress rootProgress, Dictionary<long, bool> removals)
        {
            int minPoints = layer.Type == LayerType.Polygon ? 4 : 2;
            Transaction ta = layer.StartAndGetTransaction("TA_Editor_Generalize");
            try
            {
                layer.WriteLock(ta);
                ForEachGeneralizationObject(layer, rootProgress, null, delegate(int objectIndex, IGeoObject geoObject)
                {
                    Point[][] coords = geoObject.GetCoords();
                    List<Point[]> parts = new List<Point[]>();
                    bool changed = false;
                    for (int partIndex = 0; partIndex < coords.Length; partIndex++)
                    {
                        if (removals.ContainsKey((((long)objectIndex) << 32) | (uint)partIndex))
                        {
                            changed = true;
                            continue;
                        }
                        List<Point> kept = new List<Point>();
                        foreach (Point p in coords[partIndex])
                            if (segmentationHelper.ContainsAnchor(p))
                                kept.Add(p);
                        if (kept.Count < minPoints)
                        {
                            parts.Add(coords[partIndex]);
                            continue;
                        }
                        changed |= kept.Count != coords[partIndex].Length;
                        parts.Add(kept.ToArray());
                    }
                    if (!changed || parts.Count == 0)
                        return;
                    UnboundGeoObject geo = new UnboundGeoObject(parts.ToArray(), geoObject.Centroid);
                    geo.Repair(layer.Type);
                    layer.SetGeoObject(layer.UnsortedIndexToSortedIndex_Impl(objectIndex), geo);
                });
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

        private delegate void GeneralizationObjectHandler(int objectIndex, IGeoObject geoObject);

        /// <summary>
        /// Calls the handler for every live object of the layer (or only for the unsorted indices
        /// in selection), under a read transaction and a child progress of rootProgress.
        /// </summary>
        private void ForEachGeneralizationObject(Layer layer, Progress rootProgress, Dictionary<int, bool> selection, GeneralizationObjectHandler handler)
        {
            layer.StartAndGetTransaction(null);
            try
            {
                Progress progress = rootProgress.CreateChild("Progress_GeneralizeAnalyzeLayer", 0, layer.PhysicalObjectCount_Impl, true);
                progress.SetFormatArgs(layer.Name);
                EventProgressParam eventProgressParam = ((IProgress)_virtualLayout.Project.Backend).CreateProgress(progress);
                eventProgressParam.FireStart();
                try
                {
                    for (int i = 0; i < layer.PhysicalObjectCount_Impl; i++)
                    {
                        eventProgressParam.FireStep(i);
                        if (eventProgressParam.Cancelled)
                            throw new TransactionCancelledException();
                        if (layer.IsDeletedOrGrouped_Impl(i) || (selection != null && !selection.ContainsKey(i)))
                            continue;
                        handler(i, layer.GetGeoObject_Unsorted_Impl(i));
                    }
                }
                finally
                {
                    eventProgressParam.FireReset();
                }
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
    }
}
