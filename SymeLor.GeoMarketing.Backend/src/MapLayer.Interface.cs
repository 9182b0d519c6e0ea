/*
 * Implements search, cookie-cutting, region copying and cloning for a map layer. FindValue asks
 * the underlying layer for the next match, then zooms the active map to it. The CookieCut
 * overloads make one new layout per region object. CopyRegions appends this layer's map item tree
 * to another map. Both walk the source map's group tree breadth-first with a queue of (source
 * group, target group) pairs: they recreate groups and mixins, clone each layer through CloneTo,
 * and then restrict every clone with HideAllBut to the keys related to the chosen region. Each
 * operation opens a transaction on a layout, takes read or write locks, and ends by calling
 * CommitTransaction on the owner; an escaping exception first calls RollbackTransaction and is
 * rethrown. Progress objects report one step per cloned layer and are polled for cancellation.
 */
using System;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using System.Drawing;
using System.Collections;
using System.Reflection;

namespace SymeLor.GeoMarketing.Backend
{
    partial class MapLayer : MapItem, IMapLayer
    {
        #region IMapLayer Members

        /// <summary>
        /// The search itself is done by _layer.FindValue_Impl, which receives lastMatchIndex and
        /// lastMatchColumn by ref and updates them. A negative lastMatchIndex afterwards means no
        /// match, and null is returned. Otherwise the active map is zoomed to the found object and
        /// the result reads "LayerName: formatted cell value".
        /// </summary>
        public string FindValue(string value, int[] columnIDs, FindFlags findType, ref int lastMatchIndex, ref int lastMatchColumn, IMap activeMap)
        {
            // Each entry point in this file checks _disposed first and reports the declaring
            // type's full name in the exception.
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            // Only a read lock on this map's layout is taken, because the layer data is only read;
            // the zoom changes the view of activeMap.
            Transaction ta = ((Layout)_map.Layout).StartAndGetTransaction();
            try
            {
                ((Layout)_map.Layout).ReadLock(ta);
            
                _layer.FindValue_Impl(value, columnIDs, findType, ref lastMatchIndex, ref lastMatchColumn, this, ta);

                // lastMatchIndex is a sorted index, so it is converted to an unsorted index. Key
                // lookup and GetFormattedValue below both take that unsorted form.
                if (lastMatchIndex >= 0)
                {
                    int index = _layer.SortedIndexToUnsortedIndex_Impl(lastMatchIndex);

                    // Workaround: Sometimes we don't get a well fit tilted map, so we'll zoom several times to be sure it's visible.
                    for (int j = 0; j < (activeMap.TiltAngle == 0 ? 1 : 3); j++)
                    {
                        // Asks for the fit rectangle of exactly one object, the key of the match,
                        // starting from a rectangle filled with infinities.
                        RectF rc = GetFitRectangle(false, this, new RectF(float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity),
                                                   new int[] { _layer.UnsortedIndexToKey_Impl(index) });
                        // The width and height become the margins below. Top is raised and Bottom
                        // lowered, so in this rectangle Top lies above Bottom in value, and the
                        // four changes widen every side.
                        float width = rc.AbsWidth;
                        float height = rc.AbsHeight;
                        // If point, zoom out more. Somehow selected point is at edge of screen without this fix
                        if (_layer.Type == LayerType.Point)
                        {
                            // A point's rectangle is tiny, so each side moves out by 9.5 times its
                            // size. Example: width 2 moves Left by 19 and Right by 19, giving a
                            // final width of 40, twenty times the original.
                            rc.Left -= 9.5F * width;
                            rc.Right += 9.5F * width;
                            rc.Top += 9.5F * height;
                            rc.Bottom -= 9.5F * height;
                        }
                        else
                        {
                            // Regions get a one-sixth margin per side. Example: width 60 moves
                            // each side by 10, giving width 80, which is 4/3 of the original.
                            rc.Left -= width / 6;
                            rc.Right += width / 6;
                            rc.Top += height / 6;
                            rc.Bottom -= height / 6;
                        }

                        ((Map)activeMap).SetZoomRectangleWhileFittingIn(rc);
                    }

                    // The column is looked up by the ID FindValue_Impl reported, and its value is
                    // formatted at the unsorted index computed above.
                    Column c = _layer.GetColumnByID(lastMatchColumn) as Column;
                    return _layer.Name + ": " + c.GetFormattedValue(index);
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                // On failure the transaction is rolled back and the exception rethrown. The
                // finally block still runs, so CommitTransaction is called on every path, matching
                // the StartAndGetTransaction above.
                _map.Owner.RollbackTransaction();
                throw;
            }
            finally
            {
                _map.Owner.CommitTransaction();
            }
        }
        #endregion
        #region IMapLayer Members

        /// <summary>
        /// Cuts the map into one new layout per region object (all objects, or only the selected
        /// ones) through the per-object overload. The layout name comes from nameColumn if it
        /// exists, else from the sorted index. The batch is all-or-nothing: one null result or a
        /// cancellation closes and deletes every layout already made and returns an empty array.
        /// </summary>
        public ILayout[] CookieCut(int layoutNameColumnID, ILayout layoutTemplate, int targetMapKey, int[] targetTextBoxes, int[] sourceColumnIDs, bool onlySelected)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
            // Only region layers can serve as cutting bounds; point or other layer types are
            // rejected before any transaction starts.
            if (_layer.Type != LayerType.Region)
                throw new InvalidOperationException("Err_CookieCuttingBoundsMustBePolygons");
            Transaction ta = ((Layout)_map.Layout).StartAndGetTransaction();
            try
            {
                ((Layout)_map.Layout).ReadLock(ta);
                _layer.ReadLock(ta);
                
                // uv is fetched only when onlySelected is true. It stays null otherwise, and the
                // conditional count and the short-circuit test in the loop never touch it in that
                // case.
                UserLayerView uv = null;
                if (onlySelected)
                {
                    uv = (UserLayerView)_layer.CurrentUserView;
                }

                List<ILayout> layouts = new List<ILayout>();

                Column nameColumn = (Column)_layer.GetColumnByID(layoutNameColumnID);
                // The count sets the progress maximum. The loop still walks every logical object
                // and filters per index, so the maximum is the number of steps actually fired.
                int count = onlySelected ? uv.SelectionCount : _layer.LogicalObjectCount_Impl;

                Progress progress = new Progress("Progress_CookieCutting", 0, count, 1, true);
                EventProgressParam prm = ((IProgress)_map.Owner.Project.Backend).CreateProgress(progress);
                prm.FireStart();
                try
                {
                    // c counts the processed objects for progress steps. It differs from i when
                    // only selected objects are cut. Example: with objects 0 to 4 and only 1 and 3
                    // selected, steps 0 and 1 fire.
                    int c = 0;
                    for (int i = 0; i < _layer.LogicalObjectCount_Impl; i++)
                    {
                        if (!onlySelected || uv.IsSelected(i))
                        {
                            prm.FireStep(c++);

                            ILayout resultLayout = null;
                            // After a cancellation no layout is built, so resultLayout stays null
                            // and the rollback branch below runs.
                            if (!prm.Cancelled)
                            {
                                // The name column is read at the unsorted index. The fallback name
                                // uses the sorted index i itself: object 4 with no name column
                                // yields a layout named "4".
                                int nameUnsortedIndex = _layer.SortedIndexToUnsortedIndex_Impl(i);
                                string layoutName = nameColumn != null ? nameColumn.GetFormattedValue(nameUnsortedIndex) : i.ToString();
                                // The outer Progress is passed on, so each layout's progress is
                                // created as its child rather than as a separate top-level
                                // progress.
                                resultLayout = CookieCut(i, layoutName, layoutTemplate, targetMapKey, targetTextBoxes, sourceColumnIDs, progress);
                            }
                            if (resultLayout == null || prm.Cancelled)
                            {
                                // Rollback
                                foreach (ILayout l in layouts)
                                {
                                    ((IProjectMember)l).CloseOnce();
                                    ((IProjectMember)l).Project.DeleteMember(((IProjectMember)l).Key);
                                }

                                // An empty array, not null, signals a cancelled or failed batch
                                // after the partial layouts are removed.
                                return new ILayout[0];
                            }
                            else
                            {
                                layouts.Add(resultLayout);
                            }
                        }
                    }
                }
                finally
                {
                    // FireReset runs in finally, so the progress display ends on normal
                    // completion, early return and exception alike.
                    prm.FireReset();
                }


                // Layouts come back in the order of the sorted object indices that produced them.
                return layouts.ToArray();
            }
            catch
            {
                _map.Owner.RollbackTransaction();
                throw;
            }
            finally
            {
                _map.Owner.CommitTransaction();
            }
        }

        /// <summary>
        /// Builds one layout for the object at objectIndex. The layout is either a duplicate of
        /// layoutTemplate or a blank layout the size of this map's page section. This map's whole
        /// item tree is copied into the new map, and each copied layer is hidden except for the
        /// objects tied to this region. Returns null, after deleting the new layout, if progress is
        /// cancelled.
        /// </summary>
        public ILayout CookieCut(int objectIndex, string layoutName, ILayout layoutTemplate, int targetMapKey, int[] targetTextBoxes, int[] sourceColumnIDs,
                                 Progress outerProgress)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
            if (_layer.Type != LayerType.Region)
                throw new InvalidOperationException("Err_CookieCuttingBoundsMustBePolygons");
            // This overload starts its transaction on the managed page's layout rather than on
            // _map.Layout.
            Transaction ta = _map.ManagedPage.Layout.StartAndGetTransaction();
            try
            {
                _map.ManagedPage.Layout.ReadLock(ta);
                _layer.ReadLock(ta);

                Layout newLayout;
                Map newMap;
                if (layoutTemplate != null)
                {
                    // The duplicate is placed in the owner's folder under the new name and opened
                    // before any of its elements are looked up or edited.
                    newLayout = (Layout)layoutTemplate.DuplicateTo(_map.Owner.Folder, layoutName);
                    newLayout.OpenOnce();

                    // targetMapKey picks the map element inside the duplicate. If no element has
                    // that key, or it is not a Map, a new map is added with this map's rectangle,
                    // brush, pen and shadow.
                    newMap = newLayout.FindElement(targetMapKey) as Map;
                    if (newMap == null)
                    {
                        newMap = (Map)newLayout.GetFirstPage().AddMap(_map.Rectangle);
                        newMap.Brush = _map.Brush;
                        newMap.Pen = _map.Pen.Clone();
                        newMap.Shadow = _map.Shadow;
                    }
                    if (targetTextBoxes != null && sourceColumnIDs != null)
                    {
                        // Text boxes and source columns are paired by position, and the shorter
                        // array bounds the loop. Example: three text boxes and two column IDs fill
                        // only the first two boxes.
                        for (int i = 0; i < Math.Min(targetTextBoxes.Length, sourceColumnIDs.Length); i++)
                        {
                            TextElement newTextBox = newLayout.FindElement(targetTextBoxes[i]) as TextElement;
                            int col = _layer.GetColumnIndex(sourceColumnIDs[i]);
                            // Pairs are skipped when the element is not a TextElement or the
                            // column ID is unknown to the layer (index below zero).
                            if (newTextBox != null && col >= 0)
                            {
                                newTextBox.Text = _layer.GetFormattedValue(col, objectIndex);
                            }
                        }
                    }
                }
                else
                {
                    // Without a template, the blank layout is created in the owner's folder and
                    // styled as in the template branch when its map is missing.
                    newLayout = (Layout)_map.ManagedPage.Layout.Project.CreateLayout(layoutName, _map.ManagedPage.Section.Size, _map.Owner.Folder, 0, 0);

                    newLayout.OpenOnce();
                    newMap = (Map)newLayout.GetFirstPage().AddMap(_map.Rectangle);
                    newMap.Brush = _map.Brush;
                    newMap.Pen = _map.Pen.Clone();
                    newMap.Shadow = _map.Shadow;
                }
                // These view settings are copied in both branches, so they override whatever the
                // template's map had.
                newMap.Projection = _map.Projection;
                newMap.RotationAngle = _map.RotationAngle;
                newMap.TiltAngle = _map.TiltAngle;
                newMap.TiltAxisAngle = _map.TiltAxisAngle;

                // The maximum is the source map's layer count. Only layers fire steps below;
                // groups and mixins do not.
                Progress progress = outerProgress == null
                    ? new Progress("Progress_CreateLayout", 0, _map.MapLayerCount, 0, true)
                    : outerProgress.CreateChild("Progress_CreateLayout", 0, _map.MapLayerCount, true);
                progress.SetFormatArgs(layoutName);

                EventProgressParam prm = ((IProgress)_map.Owner.Project.Backend).CreateProgress(progress);

                prm.FireStart();
                try
                {
                    int itemIndex = 0;

                    // Do breadth-first search through the map items
                    Queue<PairOf<IMapItemGroup>> unchecked_groups = new Queue<PairOf<IMapItemGroup>>();
                    // The queue starts with the two root groups. Every dequeued pair holds a
                    // source group and the already created target group that mirrors it.
                    unchecked_groups.Enqueue(new PairOf<IMapItemGroup>(_map.RootGroup, newMap.RootGroup));

                    while (unchecked_groups.Count > 0)
                    {
                        PairOf<IMapItemGroup> pair = unchecked_groups.Dequeue();
                        MapItemGroup srcGroup = (MapItemGroup)pair[0];
                        MapItemGroup tgtGroup = (MapItemGroup)pair[1];

                        // The loop runs over a snapshot of the items, so changes to the group's
                        // item collection during the loop do not disturb the enumeration.
                        List<IMapItem> itemsCopy = new List<IMapItem>(srcGroup.Items);

                        foreach (MapItem sourceItem in itemsCopy)
                        {
                            if (sourceItem is MapItemGroup)
                            {
                                // Passing ItemCount as the position appends the new group, which
                                // keeps the source order. Enqueuing it defers its children to a
                                // later pass, making the walk breadth-first.
                                IMapItemGroup targetGroup = tgtGroup.CreateGroup(sourceItem.Name, tgtGroup.ItemCount, 0);
                                unchecked_groups.Enqueue(new PairOf<IMapItemGroup>((IMapItemGroup)sourceItem, targetGroup));
                            }
                            else if (sourceItem is MapMixin)
                            {
                                // Mixins are recreated from their metadata key at the end of the
                                // target group, and only their visibility is carried over.
                                IMapMixin target = tgtGroup.AddMixin(((IMapMixin)sourceItem).MetadataKey, tgtGroup.ItemCount);
                                target.Visible = sourceItem.Visible;
                            }
                            else
                            {
                                // A cancel here closes and deletes the half-built layout and
                                // returns null, which the batch overload treats as a signal to
                                // roll back.
                                prm.FireStep(itemIndex++);
                                if (prm.Cancelled)
                                {
                                    newLayout.CloseOnce();
                                    newLayout.Project.DeleteMember(newLayout.Key);
                                    return null;
                                }
                                MapLayer sourceLayer = (MapLayer)sourceItem;

                                // CloneTo appends the clone to tgtGroup and leaves it visible, so
                                // the source layer's visibility is copied again afterwards.
                                MapLayer targetLayer = (MapLayer)sourceLayer.CloneTo(tgtGroup);
                                targetLayer.Visible = sourceLayer.Visible;

                                int[] sourceKeys;
                                // The cutting layer itself keeps just the cutting object's key.
                                if (targetLayer.Layer == _layer)
                                {
                                    sourceKeys = new int[] { _layer.GetObjectKey(objectIndex) };
                                }
                                else if (((Layer)targetLayer.Layer).IsAncestorOf(_layer))
                                {
                                    // If the clone's layer is an ancestor of the cutting layer,
                                    // GetMemberKeys_Transitive turns the cutting object's key into
                                    // that layer's keys.
                                    sourceKeys = ((Layer)targetLayer.Layer).GetMemberKeys_Transitive(_layer, _layer.GetObjectKey(objectIndex), false);
                                }
                                else if (_layer.IsAncestorOf((Layer)targetLayer.Layer))
                                {
                                    // Find in ancestor layers the single surrounding object.

                                    int index = _layer.SortedIndexToUnsortedIndex_Impl(objectIndex);
                                    // Each layer on the owner path after _layer maps the current
                                    // index to an owner key through its member column, and that
                                    // key becomes the index for the next layer. Example: a path of
                                    // _layer, A, B yields A's key, then B's key, and B's key is
                                    // kept. A negative owner key at any step ends the walk with no
                                    // keys.
                                    int key = -1;
                                    foreach (Layer ownLayer in _layer.GetOwnerPath((Layer)targetLayer.Layer))
                                    {
                                        if (ownLayer != _layer)
                                        {
                                            key = ((Column)(ownLayer.MemberColumn)).GetOwnerKey(index);
                                            if (key < 0)
                                            {
                                                key = -1;
                                                break;
                                            }
                                            index = ownLayer.GetUnsortedObjectIndex(key);
                                        }
                                    }

                                    if (key >= 0)
                                    {
                                        sourceKeys = new int[] { key };
                                    }
                                    else
                                    {
                                        sourceKeys = new int[0];
                                    }
                                }
                                else
                                {
                                    // Unrelated layers are restricted to the keys
                                    // GetObjectKeysInObject reports for the cutting object.
                                    sourceKeys = sourceLayer.GetObjectKeysInObject(_layer, _layer.GetObjectKey(objectIndex), false, sourceLayer);
                                }
                                // HideAllBut runs inside the transaction ta, so the new visibility
                                // is part of that transaction.
                                targetLayer.HideAllBut(sourceKeys, ta);
                            }
                        }
                    }
                }
                finally
                {
                    prm.FireReset();
                }

                // The work layer index and fit are set only after every layer is cloned and
                // restricted, so FitInAll considers the restricted layers.
                newMap.WorkLayerIndex = _map.WorkLayerIndex;
                newMap.FitInAll();
                newMap.UserToDefault();

                return newLayout;
            }
            catch
            {
                _map.Owner.RollbackTransaction();
                throw;
            }
            finally
            {
                _map.Owner.CommitTransaction();
            }
        }
        #endregion
        #region IMapLayer Members

        /// <summary>
        /// Appends this map's whole item tree to targetMap and returns a table from source item
        /// keys to new item keys. Layers and mixins are recorded in the table; groups are not. A
        /// non-negative objectKey restricts the copy to that region. -2 means the selected keys, -3
        /// every object that is neither deleted nor grouped, and -4 the selected objects that are
        /// neither deleted nor grouped. Any other negative value hides all objects in the
        /// non-thematic clones.
        /// </summary>
        public Dictionary<int, int> CopyRegions(int objectKey, IMap targetMap)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
            if (_layer.Type != LayerType.Region)
                throw new InvalidOperationException("Err_CookieCuttingBoundsMustBePolygons");
            Dictionary<int, int> map = new Dictionary<int, int>();

            // The transaction is named and started on the target layout, which is write-locked,
            // while the source layout and layer are only read-locked.
            Transaction ta = ((Layout)targetMap.Layout).StartAndGetTransaction("TA_CopyRegions");
            try
            {
                ((Layout)targetMap.Layout).WriteLock(ta);
                ((Layout)_map.Layout).ReadLock(ta);
                _layer.ReadLock(ta);

                // numItems is read before any copying. A value of zero means the target map was
                // empty, and only then does it take over this map's view settings below.
                int numItems = targetMap.MapLayerCount;

                // sourceOfInterest ends up as the clone of this very layer and is made the
                // target's work layer.
                MapLayer sourceOfInterest = null;

                Progress progress = new Progress("Progress_CopyRegions", 0, _map.MapLayerCount, 0, true);
                EventProgressParam prm = ((IProgress)_map.Owner.Project.Backend).CreateProgress(progress);

                prm.FireStart();
                try
                {
                    int itemIndex = 0;

                    // Do breadth-first search through the map items
                    Queue<PairOf<IMapItemGroup>> unchecked_groups = new Queue<PairOf<IMapItemGroup>>();
                    unchecked_groups.Enqueue(new PairOf<IMapItemGroup>(_map.RootGroup, targetMap.RootGroup));

                    while (unchecked_groups.Count > 0)
                    {
                        PairOf<IMapItemGroup> pair = unchecked_groups.Dequeue();
                        MapItemGroup srcGroup = (MapItemGroup)pair[0];
                        MapItemGroup tgtGroup = (MapItemGroup)pair[1];

                        List<IMapItem> itemsCopy = new List<IMapItem>(srcGroup.Items);

                        foreach (MapItem sourceItem in itemsCopy)
                        {
                            if (sourceItem is MapItemGroup)
                            {
                                IMapItemGroup targetGroup = tgtGroup.CreateGroup(sourceItem.Name, tgtGroup.ItemCount, 0);
                                unchecked_groups.Enqueue(new PairOf<IMapItemGroup>((IMapItemGroup)sourceItem, targetGroup));
                            }
                            else if (sourceItem is MapMixin)
                            {
                                IMapMixin target = tgtGroup.AddMixin(((IMapMixin)sourceItem).MetadataKey, tgtGroup.ItemCount);
                                target.Skin = ((IMapMixin)sourceItem).Skin;
                                // Mixins are entered in the key table, and their skin and
                                // visibility are copied.
                                map[sourceItem.Key] = target.Key;
                                target.Visible = sourceItem.Visible;
                            }
                            else
                            {
                                prm.FireStep(itemIndex++);
                                if (prm.Cancelled)
                                {
                                    // Unlike CookieCut, a cancel throws. The catch below then
                                    // rolls back the whole transaction, including the clones
                                    // already added to the target map.
                                    throw new TransactionCancelledException();
                                }

                                MapLayer sourceLayer = (MapLayer)sourceItem;

                                MapLayer targetLayer = (MapLayer)sourceLayer.CloneTo(tgtGroup);
                                // Every cloned layer is recorded, including thematic ones, which
                                // are cloned but not restricted.
                                map[sourceItem.Key] = targetLayer.Key;
                                targetLayer.Visible = sourceLayer.Visible;

                                if (sourceLayer == this)
                                {
                                    sourceOfInterest = targetLayer;
                                }

                                if (sourceLayer.Layer.Type != LayerType.Thematic)
                                {
                                    int[] sourceKeys = null;
                                    if (objectKey < 0)
                                    {
                                        // The dictionary serves as a set of keys; its values are
                                        // unused. It removes duplicates when several cutting
                                        // objects lead to the same key, and it is also handed to
                                        // GetObjectKeysInObject.
                                        Dictionary<int, bool> sortedKeyTable = new Dictionary<int, bool>();
                                        switch (objectKey)
                                        {
                                            case -3:
                                                // Indices here are unsorted physical indices, so
                                                // deleted or grouped slots are skipped explicitly.
                                                for (int index = 0; index < _layer.PhysicalObjectCount_Impl; index++)
                                                {
                                                    if (!_layer.IsDeletedOrGrouped_Impl(index))
                                                    {
                                                        if (sourceLayer == this)
                                                        {
                                                            sortedKeyTable[_layer.UnsortedIndexToKey_Impl(index)] = false;
                                                        }
                                                        else
                                                        {
                                                            foreach (int k in sourceLayer.GetObjectKeysInObject(_layer, _layer.UnsortedIndexToKey_Impl(index), false, sortedKeyTable, sourceLayer))
                                                                sortedKeyTable[k] = false;
                                                        }
                                                    }
                                                }
                                                break;
                                            case -2:
                                                // For -2 the cutting objects are taken directly as
                                                // keys from the current user view's selection.
                                                foreach (int selectedKey in _layer.CurrentUserView.SelectedKeys)
                                                {
                                                    if (sourceLayer == this)
                                                    {
                                                        sortedKeyTable[selectedKey] = false;
                                                    }
                                                    else
                                                    {
                                                        foreach (int k in sourceLayer.GetObjectKeysInObject(_layer, selectedKey, false, sortedKeyTable, sourceLayer))
                                                            sortedKeyTable[k] = false;
                                                    }
                                                }
                                                break;
                                            case -4:
                                                // For -4 the selection is tested per unsorted
                                                // physical index, with the same deleted-or-grouped
                                                // filter as -3.
                                                UserLayerView uv = (UserLayerView)_layer.CurrentUserView;
                                                for (int index = 0; index < _layer.PhysicalObjectCount_Impl; index++)
                                                {
                                                    if (!_layer.IsDeletedOrGrouped_Impl(index)
                                                        && uv.IsSelected_Unsorted(index))
                                                    {
                                                        if (sourceLayer == this)
                                                        {
                                                            sortedKeyTable[_layer.UnsortedIndexToKey_Impl(index)] = false;
                                                        }
                                                        else
                                                        {
                                                            foreach (int k in sourceLayer.GetObjectKeysInObject(_layer, _layer.UnsortedIndexToKey_Impl(index), false, sortedKeyTable, sourceLayer))
                                                                sortedKeyTable[k] = false;
                                                        }
                                                    }
                                                }
                                                break;
                                        }

                                        // The keys come out in the dictionary's enumeration order;
                                        // no sorting is applied.
                                        sourceKeys = new int[sortedKeyTable.Count];
                                        sortedKeyTable.Keys.CopyTo(sourceKeys, 0);
                                    }
                                    else if (sourceLayer == this
                                        || _layer.Segmented && sourceLayer.Layer == _layer)
                                    {
                                        sourceKeys = new int[] { objectKey };
                                    }
                                    else if (((Layer)sourceLayer.Layer).IsAncestorOf(_layer))
                                    {
                                        sourceKeys = ((Layer)sourceLayer.Layer).GetMemberKeys_Transitive(_layer, objectKey, false);
                                    }
                                    else if (_layer.IsAncestorOf((Layer)sourceLayer.Layer))
                                    {
                                        // Find in ancestor layers the single surrounding object.

                                        int index = _layer.GetUnsortedObjectIndex(objectKey);
                                        int key = -1;
                                        foreach (Layer ownLayer in _layer.GetOwnerPath((Layer)sourceLayer.Layer))
                                        {
                                            if (ownLayer != _layer)
                                            {
                                                key = ((Column)(ownLayer.MemberColumn)).GetOwnerKey(index);
                                                if (key < 0)
                                                {
                                                    key = -1;
                                                    break;
                                                }
                                                index = ownLayer.GetUnsortedObjectIndex(key);
                                            }
                                        }

                                        if (key >= 0)
                                        {
                                            sourceKeys = new int[] { key };
                                        }
                                        else
                                        {
                                            sourceKeys = new int[0];
                                        }
                                    }
                                    else
                                    {
                                        sourceKeys = sourceLayer.GetObjectKeysInObject(_layer, objectKey, false, null, sourceLayer);
                                    }

                                    targetLayer.HideAllBut(sourceKeys, ta);
                                }
                            }
                        }
                    }
                }
                finally
                {
                    prm.FireReset();
                }

                // The first legend connected to the target map is reused if one exists.
                MapLegendElement legend = null;
                foreach (MapLegendElement mle in ((Map)targetMap).ConnectedLegends)
                {
                    legend = mle;
                    break;
                }

                bool newLegend = false;
                // For each shown row of the source map's legends whose item was copied, the
                // matching new item is shown in the target legend. A legend is created only when
                // the first such row is found.
                foreach (MapLegendElement mle in _map.ConnectedLegends)
                {
                    foreach (KeyValuePair<int, bool> row in mle.Items)
                    {
                        if (row.Value && map.ContainsKey(row.Key))
                        {
                            MapItem item = ((Map)targetMap).GetItemByKey(map[row.Key]);
                            if (item != null)
                            {
                                if (legend == null)
                                {
                                    // The legend rectangle is the target map's rectangle inset by
                                    // 500 units per side. Top is lowered and Bottom raised because
                                    // Top is the larger value. Example: Left 0 and Right 10000
                                    // become 500 and 9500.
                                    RECTANGLE rc = targetMap.Rectangle;
                                    rc.Left += 500;
                                    rc.Bottom += 500;
                                    rc.Right -= 500;
                                    rc.Top -= 500;

                                    legend = targetMap.CreateLegend(rc, targetMap.Page) as MapLegendElement;
                                    newLegend = true;
                                }
                                legend.SetMapItemShown(item, true, false);
                            }
                        }
                    }
                }
                // The clone of this layer becomes the target's work layer.
                targetMap.WorkLayer = (IMapLayer)sourceOfInterest;

                // Only an initially empty target adopts the projection and angles and fits to the
                // clone of this layer; a target that already had layers keeps its own view.
                if (numItems == 0)
                {
                    targetMap.Projection = _map.Projection;
                    targetMap.RotationAngle = _map.RotationAngle;
                    targetMap.TiltAngle = _map.TiltAngle;
                    targetMap.TiltAxisAngle = _map.TiltAxisAngle;
                    targetMap.FitIn(new int[] { sourceOfInterest.Key });
                    ((Map)targetMap).UserToDefault();
                }
                if (newLegend)
                {
                    // Only a legend created here is resized, anchored at the top left; a reused
                    // legend keeps its rectangle.
                    legend.SetRectangle(legend.OptimizeSize(ContentAlignment.TopLeft));
                }
                return map;
            }
            catch
            {
                _map.Owner.RollbackTransaction();
                throw;
            }
            finally
            {
                _map.Owner.CommitTransaction();
            }
        }

        #endregion
        /// <summary>
        /// Copies per-object geo anchor points and display flags from source into this layer. The
        /// memento is saved first so the transaction can restore the previous state. Anchors are
        /// copied index for index, skipping deleted or grouped slots, and thematic layers get no
        /// anchor copy. CloneTo calls this on a clone built on the same underlying layer, so both
        /// sides share the same indices.
        /// </summary>
        private void CloneSettingsFrom(MapLayer source, Transaction ta)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
            ta.SaveObjectMemento(this);
            if (_layer != null && _layer.Type != LayerType.Thematic)
            {
                this.TestGeoAnchorRealloc();
                for(int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i)
                    if (!_layer.IsDeletedOrGrouped_Impl(i))
                    this.SetGeoAnchorPoint_Impl(i, source.GetGeoAnchorPoint_Impl(i), ta);
            }
            _fixFlags = source._fixFlags;
            _labelsOnTop = source._labelsOnTop;
            _scaleBounds = source._scaleBounds;
            // _visible is copied here, but CloneTo sets the clone's visibility to true afterwards.
            _visible = source._visible;
            _quickinfo = source._quickinfo;
        }

        #region IMapLayer Members


        /// <summary>
        /// The public form always lets the target group assign a new key.
        /// </summary>
        public IMapLayer CloneTo(IMapItemGroup group)
        {
            return CloneTo(group, false);
        }
        /// <summary>
        /// keepKey passes this layer's key and the transaction to AddLayer so the clone reuses the
        /// key; otherwise the group assigns one. The method is unsafe only because it uses sizeof
        /// on the block header struct.
        /// </summary>
        internal unsafe MapLayer CloneTo(IMapItemGroup group,bool keepKey)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
            // The transaction and write lock belong to the target group's layout, which may differ
            // from this layer's layout.
            Transaction ta = ((Layout)group.Map.Owner).StartAndGetTransaction("TA_CloneMapLayer");
            try
            {
                ((Layout)group.Map.Owner).WriteLock(ta);

                MapLayer result;
                if (keepKey)
                {
                    result = (MapLayer)((MapItemGroup)group).AddLayer(_layer, group.ItemCount, _key,ta);
                }
                else
                {
                    result = (MapLayer)group.AddLayer(_layer, group.ItemCount);
                }
                result.Skin = this.Skin;
                // The memento is saved right after AddLayer and before any renderer or field of
                // the new layer is changed.
                ta.SaveObjectMemento(result);
                // The renderers the new layer started with are moved to _removedRenderers, without
                // duplicates, before the list is cleared. Copies of this layer's renderers, bound
                // to the result, replace them.
                foreach (IBackendRenderer r in result._renderers)
                {
                    if (!result._removedRenderers.Contains(r))
                    {
                        result._removedRenderers.Add(r);
                    }
                }
                result._renderers.Clear();
                result._fixFlags = _fixFlags;
                foreach (IBackendRenderer src in _renderers)
                {
                    result._renderers.Add(src.CreateCopy(result));
                }
                // InitDependencies is called only after every copy is in the list.
                foreach (IBackendRenderer r in result._renderers)
                {
                    r.InitDependencies();
                }

                // The label renderer the clone received is retired the same way, then replaced by
                // a bound copy or by null, matching the source.
                if (result._labelRenderer != null && !result._removedRenderers.Contains(result._labelRenderer))
                {
                    result._removedRenderers.Add(result._labelRenderer);
                }
                if (_labelRenderer == null)
                {
                    result._labelRenderer = null;
                }
                else
                {
                    result._labelRenderer = _labelRenderer.CreateCopy(result);
                    result._labelRenderer.InitDependencies();
                }
                result.CloneSettingsFrom(this, ta);
                // A non-negative _hiddenOffset marks a stored block. A block of the same size is
                // allocated under the target owner's key, and the payload after the header is
                // copied. Example: a block of 1000 bytes copies 1000 minus the header size,
                // starting past the header on both sides.
                if (_hiddenOffset >= 0)
                {
                    long sizeOfSrcBlock = ((Project)_map.Owner.Project).GetBlockSize(_hiddenOffset);
                    long newOffset = ((Project)_map.Owner.Project).AllocateBlock(Tools.GetIntKey(group.Map.Owner.Key), sizeOfSrcBlock);
                    ((Project)_map.Owner.Project).CopyBlockTo(_hiddenOffset, sizeof(RGX_BlockHeader),
                        (Project)_map.Owner.Project, newOffset, sizeof(RGX_BlockHeader),
                        sizeOfSrcBlock - sizeof(RGX_BlockHeader), true, _map.Owner.Key, group.Map.Owner.Key);
                    result._hiddenOffset = newOffset;
                    result._hiddenObjCount = _hiddenObjCount;
                }
                // The clone is always returned visible, whatever the source's visibility;
                // CookieCut and CopyRegions copy the source visibility afterwards.
                result._visible = true;
                return result;
            }
            catch
            {
                group.Map.Owner.RollbackTransaction();
                throw;
            }
            finally
            {
                group.Map.Owner.CommitTransaction();
            }
        }
        #endregion

    }
}
