/*
 * Applies per-object label settings (angle, visibility, font and position) to the label records
 * stored in the project's data block for this layer, with one record per physical object. Angle,
 * visibility, font scaling and font setting each accept either a single unsorted object index, -3
 * for every object, or -2 for the current user view's selection, and they share one pattern. Each
 * builds an EventHub.ObjectRange over the affected objects, fires a "before" event, then for each
 * target record reads it, hands the transaction the byte range about to change, and writes the
 * record back. It finishes by firing the matching "after" event with the same range. Font changes
 * also maintain the renderer's _fonts table, whose entries the records refer to by FontIndex.
 */
using System;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend.Renderers {
    /// <summary>
    /// This class manages labeling information about a layer.
    /// </summary>
    public partial class LabelRenderer : IBackendRenderer, ILayerRenderer, IUndoSubject, IDisposable, IEventSource {
        /// <summary>
        /// Sets the label angle for one object (unsortedIndex), all objects (-3) or the selected
        /// objects (-2), inside transaction ta. Any other value is used directly as a record index
        /// and must lie in 0..PhysicalObjectCount_Impl-1; it is not checked here.
        /// </summary>
        private unsafe void SetAngle(int unsortedIndex, float angle, Transaction ta) {
            // Called before any record offset is computed, as in every setter in this file.
            TestRealloc(true);

            // The three min/max pairs (unsorted, sorted, key) are seeded inverted, with each
            // minimum at Int32.MaxValue and each maximum at -1, so that the selection loop below
            // can widen them through Extend.
            EventHub.ObjectRange ror = new EventHub.ObjectRange(Int32.MaxValue, -1, Int32.MaxValue, -1, Int32.MaxValue, -1);
            switch (unsortedIndex) {
                case -3: // all objects
                    // Covers every physical index, every sorted index and keys from 0 up to the
                    // layer's maximum key.
                    ror = new EventHub.ObjectRange(0, _layer.PhysicalObjectCount_Impl - 1,
                            0, _layer.LogicalObjectCount_Impl - 1, 0, _layer.GetMaximumKey_Impl()); break;
                case -2: // selected objects
                    UserLayerView ulv = (UserLayerView)_layer.CurrentUserView;
                    // When everything is selected, the full range is used and the per-object scan
                    // is skipped.
                    if (ulv.AreAllSelected()) {
                        ror = new EventHub.ObjectRange(0, _layer.PhysicalObjectCount_Impl - 1,
                            0, _layer.LogicalObjectCount_Impl - 1, 0, _layer.GetMaximumKey_Impl());
                    } else {
                        // Deleted or grouped objects are skipped, so the range spans only live,
                        // selected objects.
                        for (int k = 0; k < _layer.PhysicalObjectCount_Impl; k++) {
                            if (!_layer.IsDeletedOrGrouped_Impl(k) && ulv.IsSelected_Unsorted(k)) {
                                ror = ror.Extend(k, _layer.UnsortedIndexToSortedIndex_Impl(k), _layer.UnsortedIndexToKey_Impl(k));
                            }
                        }
                    }
                    break;
                // A single object's range is built from its unsorted index, its sorted index and
                // its key.
                default: ror = new EventHub.ObjectRange(unsortedIndex, _layer.UnsortedIndexToSortedIndex_Impl(unsortedIndex), _layer.UnsortedIndexToKey_Impl(unsortedIndex)); break;
            };
            // The "before" event (false) and the "after" event at the end (true) bracket the
            // change with the same range.
            EventHub.FireEvent(ta, this, EventHub.EventType.AlignmentChanged, false, ror);
            RGX_LabelRendererRecord lrr = new RGX_LabelRendererRecord();
            // All
            if (unsortedIndex == -3) {
                // iterate over physical objects
                long offset = sizeof(RGX_BlockHeader);
                // One undo call covers the whole record array, starting just after the block
                // header, because the loop below may rewrite any record.
                ta.SaveRawUndoData(this, 0, _dataOffset, sizeof(RGX_BlockHeader), sizeof(RGX_LabelRendererRecord) * _layer.PhysicalObjectCount_Impl);
                FixReferences(ta);
                // Records are laid out by unsorted index: record i starts at
                // sizeof(RGX_BlockHeader) + i * sizeof(RGX_LabelRendererRecord). With a header of
                // H bytes and records of R bytes, record 3 starts at H + 3R.
                for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++) {
                    if (!_layer.IsDeletedOrGrouped_Impl(i)) {
                        _owner.Project.ReadTo(_dataOffset, offset, &lrr, sizeof(RGX_LabelRendererRecord), _owner.Key);
                        lrr.Angle = angle;
                        _owner.Project.WriteFrom(_dataOffset, offset, &lrr, sizeof(RGX_LabelRendererRecord), _owner.Key);
                    }
                    // The offset advances even for deleted or grouped objects, which keeps it
                    // aligned with i.
                    offset += sizeof(RGX_LabelRendererRecord);
                }
            } else if (unsortedIndex == -2) {
                UserLayerView ulv = (UserLayerView)_layer.CurrentUserView;
                // With an empty selection, no record is read or written.
                if (!ulv.IsAnySelected()) return;
                FixReferences(ta);
                for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++) {
                    if (!_layer.IsDeletedOrGrouped_Impl(i) && ulv.IsSelected_Unsorted(i)) {
                        // Here the offset is computed per object, and undo data is saved only for
                        // the records that actually get rewritten.
                        _owner.Project.ReadTo(_dataOffset, sizeof(RGX_BlockHeader) + i * sizeof(RGX_LabelRendererRecord), &lrr, sizeof(RGX_LabelRendererRecord), _owner.Key);
                        ta.SaveRawUndoData(this, 0, _dataOffset, sizeof(RGX_BlockHeader) + i * sizeof(RGX_LabelRendererRecord), sizeof(RGX_LabelRendererRecord));
                        lrr.Angle = angle;
                        _owner.Project.WriteFrom(_dataOffset, sizeof(RGX_BlockHeader) + i * sizeof(RGX_LabelRendererRecord), &lrr, sizeof(RGX_LabelRendererRecord), _owner.Key);
                    }
                }
            } else {
                // Unlike the -3 and -2 paths, the single-object path compares the record's
                // ObjectKey with the layer's key for that index.
                _owner.Project.ReadTo(_dataOffset, sizeof(RGX_BlockHeader) + sizeof(RGX_LabelRendererRecord) * unsortedIndex, &lrr, sizeof(RGX_LabelRendererRecord), _owner.Key);
                ta.SaveRawUndoData(this, 0, _dataOffset, sizeof(RGX_BlockHeader) + sizeof(RGX_LabelRendererRecord) * unsortedIndex, sizeof(RGX_LabelRendererRecord));
                int key = _layer.UnsortedIndexToKey_Impl(unsortedIndex);
                // A record whose ObjectKey differs from the object's current key is passed to
                // UpdateWithDefault before the new angle is applied, so the written record carries
                // the current key.
                if (key != lrr.ObjectKey) UpdateWithDefault(ref lrr, unsortedIndex, key);
                lrr.Angle = angle;
                _owner.Project.WriteFrom(_dataOffset, sizeof(RGX_BlockHeader) + sizeof(RGX_LabelRendererRecord) * unsortedIndex, &lrr, sizeof(RGX_LabelRendererRecord), _owner.Key);
            }
            // Fires the "after" event with the same range used for the "before" event.
            EventHub.FireEvent(ta, this, EventHub.EventType.AlignmentChanged, true, ror);
        }

        /// <summary>
        /// Sets label visibility using the same index convention as SetAngle. Choosing
        /// AlwaysVisible also clears _noAutoOverlap, but only on paths where records are actually
        /// touched.
        /// </summary>
        private unsafe void SetVisibility(int unsortedIndex, LabelVisibility visibility, Transaction ta) {
            TestRealloc(true);

            EventHub.ObjectRange ror = new EventHub.ObjectRange(Int32.MaxValue, -1, Int32.MaxValue, -1, Int32.MaxValue, -1);
            switch (unsortedIndex) {
                case -3: // all objects
                    ror = new EventHub.ObjectRange(0, _layer.PhysicalObjectCount_Impl - 1,
                            0, _layer.LogicalObjectCount_Impl - 1, 0, _layer.GetMaximumKey_Impl()); break;
                case -2: // selected objects
                    UserLayerView ulv = (UserLayerView)_layer.CurrentUserView;
                    if (ulv.AreAllSelected()) {
                        ror = new EventHub.ObjectRange(0, _layer.PhysicalObjectCount_Impl - 1,
                            0, _layer.LogicalObjectCount_Impl - 1, 0, _layer.GetMaximumKey_Impl());
                    } else {
                        for (int k = 0; k < _layer.PhysicalObjectCount_Impl; k++) {
                            if (!_layer.IsDeletedOrGrouped_Impl(k) && ulv.IsSelected_Unsorted(k)) {
                                ror = ror.Extend(k, _layer.UnsortedIndexToSortedIndex_Impl(k), _layer.UnsortedIndexToKey_Impl(k));
                            }
                        }
                    }
                    break;
                default: ror = new EventHub.ObjectRange(unsortedIndex, _layer.UnsortedIndexToSortedIndex_Impl(unsortedIndex), _layer.UnsortedIndexToKey_Impl(unsortedIndex)); break;
            };
            EventHub.FireEvent(ta, this, EventHub.EventType.LabelVisibilityChanged, false, ror);
            // Runs before the branch, so it also runs when the -2 path returns early because
            // nothing is selected.
            UpdateLastVisibility(visibility, ta);

            RGX_LabelRendererRecord lrr = new RGX_LabelRendererRecord();
            // All
            if (unsortedIndex == -3) {
                // No auto overlap when making objects visible again
                if (visibility == LabelVisibility.AlwaysVisible) _noAutoOverlap = false;

                // iterate over physical objects
                long offset = sizeof(RGX_BlockHeader);
                // Saves the whole record array once, exactly as SetAngle does for -3. On this path
                // every live record is rewritten, even if its visibility already matches.
                ta.SaveRawUndoData(this, 0, _dataOffset, sizeof(RGX_BlockHeader), sizeof(RGX_LabelRendererRecord) * _layer.PhysicalObjectCount_Impl);
                FixReferences(ta);
                for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++) {
                    if (!_layer.IsDeletedOrGrouped_Impl(i)) {
                        _owner.Project.ReadTo(_dataOffset, offset, &lrr, sizeof(RGX_LabelRendererRecord), _owner.Key);
                        // Visibility is stored in the record as a byte holding the enum's value.
                        lrr.Visibility = (byte)visibility;
                        _owner.Project.WriteFrom(_dataOffset, offset, &lrr, sizeof(RGX_LabelRendererRecord), _owner.Key);
                    }
                    offset += sizeof(RGX_LabelRendererRecord);
                }
            } else if (unsortedIndex == -2) {
                UserLayerView ulv = (UserLayerView)_layer.CurrentUserView;
                if (!ulv.IsAnySelected()) return;

                // No auto overlap when making objects visible again
                if (visibility == LabelVisibility.AlwaysVisible) _noAutoOverlap = false;

                FixReferences(ta);
                for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++) {
                    if (!_layer.IsDeletedOrGrouped_Impl(i) && ulv.IsSelected_Unsorted(i)) {
                        _owner.Project.ReadTo(_dataOffset, sizeof(RGX_BlockHeader) + i * sizeof(RGX_LabelRendererRecord), &lrr, sizeof(RGX_LabelRendererRecord), _owner.Key);
                        // Only records whose stored visibility differs are saved for undo and
                        // rewritten. Selected objects that already have the value cost no undo
                        // data.
                        if (lrr.Visibility != (int)visibility) {
                            ta.SaveRawUndoData(this, 0, _dataOffset, sizeof(RGX_BlockHeader) + i * sizeof(RGX_LabelRendererRecord), sizeof(RGX_LabelRendererRecord));
                            lrr.Visibility = (byte)visibility;
                            _owner.Project.WriteFrom(_dataOffset, sizeof(RGX_BlockHeader) + i * sizeof(RGX_LabelRendererRecord), &lrr, sizeof(RGX_LabelRendererRecord), _owner.Key);
                        }
                    }
                }
            } else {
                _owner.Project.ReadTo(_dataOffset, sizeof(RGX_BlockHeader) + sizeof(RGX_LabelRendererRecord) * unsortedIndex, &lrr, sizeof(RGX_LabelRendererRecord), _owner.Key);
                int key = _layer.UnsortedIndexToKey_Impl(unsortedIndex);
                // Brings a stale record up to date via UpdateWithDefault before its visibility is
                // compared.
                if (key != lrr.ObjectKey) UpdateWithDefault(ref lrr, unsortedIndex, key);
                // _noAutoOverlap is cleared only when this object's visibility really changes to
                // AlwaysVisible.
                if (lrr.Visibility != (int)visibility) {
                    // No auto overlap when making an object visible again
                    if (visibility == LabelVisibility.AlwaysVisible) _noAutoOverlap = false;

                    ta.SaveRawUndoData(this, 0, _dataOffset, sizeof(RGX_BlockHeader) + sizeof(RGX_LabelRendererRecord) * unsortedIndex, sizeof(RGX_LabelRendererRecord));
                    lrr.Visibility = (byte)visibility;
                    _owner.Project.WriteFrom(_dataOffset, sizeof(RGX_BlockHeader) + sizeof(RGX_LabelRendererRecord) * unsortedIndex, &lrr, sizeof(RGX_LabelRendererRecord), _owner.Key);
                }
            }
            EventHub.FireEvent(ta, this, EventHub.EventType.LabelVisibilityChanged, true, ror);
        }

        /// <summary>
        /// Multiplies label font sizes by factor. For -3 it edits the _fonts table itself. For -2
        /// or a single index it gives the affected records a font entry with scaled sizes and
        /// leaves other objects' fonts alone.
        /// </summary>
        private unsafe void ScaleFont(int unsortedIndex, Transaction ta, float factor) {
            TestRealloc(true);

            EventHub.ObjectRange ror = new EventHub.ObjectRange(Int32.MaxValue, -1, Int32.MaxValue, -1, Int32.MaxValue, -1);
            switch (unsortedIndex) {
                case -3: // all objects
                    ror = new EventHub.ObjectRange(0, _layer.PhysicalObjectCount_Impl - 1,
                            0, _layer.LogicalObjectCount_Impl - 1, 0, _layer.GetMaximumKey_Impl()); break;
                case -2: // selected objects
                    UserLayerView ulv = (UserLayerView)_layer.CurrentUserView;
                    if (ulv.AreAllSelected()) {
                        ror = new EventHub.ObjectRange(0, _layer.PhysicalObjectCount_Impl - 1,
                            0, _layer.LogicalObjectCount_Impl - 1, 0, _layer.GetMaximumKey_Impl());
                    } else {
                        for (int k = 0; k < _layer.PhysicalObjectCount_Impl; k++) {
                            if (!_layer.IsDeletedOrGrouped_Impl(k) && ulv.IsSelected_Unsorted(k)) {
                                ror = ror.Extend(k, _layer.UnsortedIndexToSortedIndex_Impl(k), _layer.UnsortedIndexToKey_Impl(k));
                            }
                        }
                    }
                    break;
                default: ror = new EventHub.ObjectRange(unsortedIndex, _layer.UnsortedIndexToSortedIndex_Impl(unsortedIndex), _layer.UnsortedIndexToKey_Impl(unsortedIndex)); break;
            };
            EventHub.FireEvent(ta, this, EventHub.EventType.FontChanged, false, ror);

            RGX_LabelRendererRecord lrr = new RGX_LabelRendererRecord();
            // All
            if (unsortedIndex == -3) {
                // On the -3 path the transaction saves the renderer object rather than raw record
                // bytes, because only _fonts changes here. Every record keeps its FontIndex, which
                // now refers to the scaled entry.
                ta.SaveObjectMemento(this);
                for (int i = 0; i < _fonts.Count; i++) {
                    for (int j = 0; j < _fonts[i].Length; j++) {
                        FontDescription fd = _fonts[i][j];
                        // Size, MinSize and MaxSize scale together. For example, factor 1.5 turns
                        // 10/8/12 into 15/12/18. Each entry is written back into the table after
                        // scaling.
                        fd.Size *= factor;
                        fd.MinSize *= factor;
                        fd.MaxSize *= factor;
                        _fonts[i][j] = fd;
                    }
                }
            } else if (unsortedIndex == -2) {
                UserLayerView ulv = (UserLayerView)_layer.CurrentUserView;
                if (!ulv.IsAnySelected()) return;
                FixReferences(ta);
                // prepare processing of objects: alter in cache, search for existing fonts
                int[] fontMap = new int[_fonts.Count];
                // fontMap maps an old font index to its replacement index, with -1 meaning not yet
                // computed. It is sized from _fonts.Count before any lookup, so each distinct font
                // used by the selection is scaled and resolved only once.
                for (int j = 0; j < fontMap.Length; j++) fontMap[j] = -1;
                for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++) {
                    if (!_layer.IsDeletedOrGrouped_Impl(i) && ulv.IsSelected_Unsorted(i)) {
                        _owner.Project.ReadTo(_dataOffset, sizeof(RGX_BlockHeader) + i * sizeof(RGX_LabelRendererRecord), &lrr, sizeof(RGX_LabelRendererRecord), _owner.Key);
                        int index = lrr.FontIndex;
                        // Example: if three selected records use font 2, the first one scales font
                        // 2, resolves it through GetInternalIndex to, say, 5, and stores
                        // fontMap[2] = 5. The other two records reuse 5 without scaling again.
                        if (fontMap[index] < 0) {
                            FontDescription[] fd = GetFontDescription(index);
                            for (int j = 0; j < fd.Length; j++) {
                                fd[j].Size *= factor;
                                fd[j].MinSize *= factor;
                                fd[j].MaxSize *= factor;
                            }
                            // GetInternalIndex turns the scaled description into the index that
                            // the record will store. UpdateLastFont is told about that index once
                            // per distinct source font.
                            fontMap[index] = GetInternalIndex(fd);
                            UpdateLastFont(fontMap[index], ta);
                        }
                        // A record is saved for undo and rewritten only when its font index
                        // actually changes. This happens, for example, unless the scaled font
                        // resolves back to the same index.
                        if (fontMap[index] != index) {
                            ta.SaveRawUndoData(this, 0, _dataOffset, sizeof(RGX_BlockHeader) + i * sizeof(RGX_LabelRendererRecord), sizeof(RGX_LabelRendererRecord));
                            lrr.FontIndex = fontMap[index];
                            _owner.Project.WriteFrom(_dataOffset, sizeof(RGX_BlockHeader) + i * sizeof(RGX_LabelRendererRecord), &lrr, sizeof(RGX_LabelRendererRecord), _owner.Key);
                        }
                    }
                }
            } else {
                // For a single object, a stale record goes through UpdateWithDefault first, so the
                // font that gets scaled is the one taken from the refreshed FontIndex.
                _owner.Project.ReadTo(_dataOffset, sizeof(RGX_BlockHeader) + sizeof(RGX_LabelRendererRecord) * unsortedIndex, &lrr, sizeof(RGX_LabelRendererRecord), _owner.Key);
                int key = _layer.UnsortedIndexToKey_Impl(unsortedIndex);
                if (key != lrr.ObjectKey) UpdateWithDefault(ref lrr, unsortedIndex, key);
                int index = lrr.FontIndex;
                FontDescription[] fd = GetFontDescription(index);
                for (int j = 0; j < fd.Length; j++) {
                    fd[j].Size *= factor;
                    fd[j].MinSize *= factor;
                    fd[j].MaxSize *= factor;
                }
                index = GetInternalIndex(fd);
                // When the scaled font resolves to the index already stored, nothing is written
                // and UpdateLastFont is not called.
                if (lrr.FontIndex != index) {
                    ta.SaveRawUndoData(this, 0, _dataOffset, sizeof(RGX_BlockHeader) + sizeof(RGX_LabelRendererRecord) * unsortedIndex, sizeof(RGX_LabelRendererRecord));
                    lrr.FontIndex = index;
                    _owner.Project.WriteFrom(_dataOffset, sizeof(RGX_BlockHeader) + sizeof(RGX_LabelRendererRecord) * unsortedIndex, &lrr, sizeof(RGX_LabelRendererRecord), _owner.Key);
                    UpdateLastFont(index, ta);
                }
            }
            EventHub.FireEvent(ta, this, EventHub.EventType.FontChanged, true, ror);
        }

        /// <summary>
        /// Applies the font entries in font to labels, using flags so that each entry changes only
        /// the fields its flag selects. Entry j of font and flags is applied to entry j of each
        /// affected font set, so both arrays must be at least as long as those sets.
        /// </summary>
        private unsafe void SetFont(int unsortedIndex, FontDescription[] font, FontDescription.UpdateFlags[] flags, Transaction ta) {
            TestRealloc(true);

            EventHub.ObjectRange ror = new EventHub.ObjectRange(Int32.MaxValue, -1, Int32.MaxValue, -1, Int32.MaxValue, -1);
            switch (unsortedIndex) {
                case -3: // all objects
                    ror = new EventHub.ObjectRange(0, _layer.PhysicalObjectCount_Impl - 1,
                            0, _layer.LogicalObjectCount_Impl - 1, 0, _layer.GetMaximumKey_Impl()); break;
                case -2: // selected objects
                    UserLayerView ulv = (UserLayerView)_layer.CurrentUserView;
                    if (ulv.AreAllSelected()) {
                        ror = new EventHub.ObjectRange(0, _layer.PhysicalObjectCount_Impl - 1,
                            0, _layer.LogicalObjectCount_Impl - 1, 0, _layer.GetMaximumKey_Impl());
                    } else {
                        for (int k = 0; k < _layer.PhysicalObjectCount_Impl; k++) {
                            if (!_layer.IsDeletedOrGrouped_Impl(k) && ulv.IsSelected_Unsorted(k)) {
                                ror = ror.Extend(k, _layer.UnsortedIndexToSortedIndex_Impl(k), _layer.UnsortedIndexToKey_Impl(k));
                            }
                        }
                    }
                    break;
                default: ror = new EventHub.ObjectRange(unsortedIndex, _layer.UnsortedIndexToSortedIndex_Impl(unsortedIndex), _layer.UnsortedIndexToKey_Impl(unsortedIndex)); break;
            };
            EventHub.FireEvent(ta, this, EventHub.EventType.FontChanged, false, ror);

            RGX_LabelRendererRecord lrr = new RGX_LabelRendererRecord();
            // All
            if (unsortedIndex == -3) {
                // if all flags are set, refer to one font being used for all objects,
                // otherwise to a font assignment where no objects are allocated
                bool unused = true;
                // unused stays true only if every flag is UpdateFlags.All. An empty flags array
                // also leaves it true.
                for (int j = 0; j < flags.Length; j++) {
                    if (flags[j] != FontDescription.UpdateFlags.All) unused = false;
                }
                // With every field being replaced, the table shrinks to the single given font set,
                // and every live record is pointed at index 0.
                if (unused) {
                    ta.SaveObjectMemento(this);
                    // The renderer object is saved before _fonts is cleared, and the raw record
                    // bytes are saved before the records are rewritten. Both are needed because
                    // this path changes the table and the records.
                    _fonts.Clear();
                    _fonts.Add(font);

                    // iterate over physical objects
                    long offset = sizeof(RGX_BlockHeader);
                    ta.SaveRawUndoData(this, 0, _dataOffset, sizeof(RGX_BlockHeader), sizeof(RGX_LabelRendererRecord) * _layer.PhysicalObjectCount_Impl);
                    FixReferences(ta);
                    for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++) {
                        if (!_layer.IsDeletedOrGrouped_Impl(i)) {
                            _owner.Project.ReadTo(_dataOffset, offset, &lrr, sizeof(RGX_LabelRendererRecord), _owner.Key);
                            // Deleted or grouped slots are skipped, while the offset still
                            // advances by one record per physical object.
                            lrr.FontIndex = 0;
                            _owner.Project.WriteFrom(_dataOffset, offset, &lrr, sizeof(RGX_LabelRendererRecord), _owner.Key);
                        }
                        offset += sizeof(RGX_LabelRendererRecord);
                    }
                    // Index 0 becomes the last font, since it is now the only entry.
                    UpdateLastFont(0, ta);
                } else {
                    // With partial flags, each font set in the table is updated in place by index,
                    // so records keep their FontIndex values.
                    ta.SaveObjectMemento(this);
                    for (int i = 0; i < _fonts.Count; i++) {
                        // A fresh array is built and assigned to _fonts[i], so the array object
                        // previously stored there is not modified.
                        FontDescription[] fd = new FontDescription[_fonts[i].Length];
                        for (int j = 0; j < fd.Length; j++) fd[j] = _fonts[i][j];
                        for (int j = 0; j < fd.Length; j++) {
                            // Update returns a new description that combines the existing entry
                            // with font[j], as selected by flags[j].
                            fd[j] = fd[j].Update(font[j], flags[j]);
                        }
                        _fonts[i] = fd;
                    }
                }
            } else if (unsortedIndex == -2) {
                UserLayerView ulv = (UserLayerView)_layer.CurrentUserView;
                if (!ulv.IsAnySelected()) return;
                FixReferences(ta);
                // Ensures a default font set exists before fontMap is sized and records' font
                // indices are used to look up font sets.
                if (_fonts.Count == 0 || _fonts[0] == null || _fonts[0].Length == 0) SetDefaultFontArray();
                // prepare processing of objects: alter in cache, search for existing fonts
                int[] fontMap = new int[_fonts.Count];
                for (int j = 0; j < fontMap.Length; j++) fontMap[j] = -1;
                for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++) {
                    if (!_layer.IsDeletedOrGrouped_Impl(i) && ulv.IsSelected_Unsorted(i)) {
                        _owner.Project.ReadTo(_dataOffset, sizeof(RGX_BlockHeader) + i * sizeof(RGX_LabelRendererRecord), &lrr, sizeof(RGX_LabelRendererRecord), _owner.Key);
                        int index = lrr.FontIndex;
                        // Uses the same once-per-source-font mapping as ScaleFont. The first
                        // record using a font computes the updated set and its index, and later
                        // records reuse that result.
                        if (fontMap[index] < 0) {
                            FontDescription[] fd = GetFontDescription(index);
                            // Fields not selected by flags[j] keep the values of the record's
                            // current font.
                            for (int j = 0; j < fd.Length; j++) fd[j] = fd[j].Update(font[j], flags[j]);
                            fontMap[index] = GetInternalIndex(fd);
                            UpdateLastFont(fontMap[index], ta);
                        }
                        if (fontMap[index] != index) {
                            ta.SaveRawUndoData(this, 0, _dataOffset, sizeof(RGX_BlockHeader) + i * sizeof(RGX_LabelRendererRecord), sizeof(RGX_LabelRendererRecord));
                            lrr.FontIndex = fontMap[index];
                            _owner.Project.WriteFrom(_dataOffset, sizeof(RGX_BlockHeader) + i * sizeof(RGX_LabelRendererRecord), &lrr, sizeof(RGX_LabelRendererRecord), _owner.Key);
                        }
                    }
                }
            } else {
                _owner.Project.ReadTo(_dataOffset, sizeof(RGX_BlockHeader) + sizeof(RGX_LabelRendererRecord) * unsortedIndex, &lrr, sizeof(RGX_LabelRendererRecord), _owner.Key);
                int key = _layer.UnsortedIndexToKey_Impl(unsortedIndex);
                if (key != lrr.ObjectKey) UpdateWithDefault(ref lrr, unsortedIndex, key);
                int index = lrr.FontIndex;
                FontDescription[] fd = GetFontDescription(index);
                // A single object's current font set is merged with font and flags, then resolved
                // to an index. The record is rewritten only when that index differs from the
                // stored one.
                for (int j = 0; j < fd.Length; j++) fd[j] = fd[j].Update(font[j], flags[j]);
                index = GetInternalIndex(fd);
                if (lrr.FontIndex != index) {
                    ta.SaveRawUndoData(this, 0, _dataOffset, sizeof(RGX_BlockHeader) + sizeof(RGX_LabelRendererRecord) * unsortedIndex, sizeof(RGX_LabelRendererRecord));
                    lrr.FontIndex = index;
                    _owner.Project.WriteFrom(_dataOffset, sizeof(RGX_BlockHeader) + sizeof(RGX_LabelRendererRecord) * unsortedIndex, &lrr, sizeof(RGX_LabelRendererRecord), _owner.Key);
                    UpdateLastFont(index, ta);
                }
            }
            EventHub.FireEvent(ta, this, EventHub.EventType.FontChanged, true, ror);
        }

        /// <summary>
        /// Sets every placement field of one object's label in a single write. It accepts only a
        /// real unsorted index; the -3 and -2 conventions are not handled here.
        /// </summary>
        private unsafe void SetPosition(int unsortedIndex, LabelPosition position, Transaction ta) {
            TestRealloc(true);

            // The range always names exactly this one object.
            EventHub.ObjectRange ror = new EventHub.ObjectRange(unsortedIndex, _layer.UnsortedIndexToSortedIndex_Impl(unsortedIndex), _layer.UnsortedIndexToKey_Impl(unsortedIndex));
            EventHub.FireEvent(ta, this, EventHub.EventType.AlignmentChanged, false, ror);

            RGX_LabelRendererRecord lrr = new RGX_LabelRendererRecord();
            _owner.Project.ReadTo(_dataOffset, sizeof(RGX_BlockHeader) + sizeof(RGX_LabelRendererRecord) * unsortedIndex, &lrr, sizeof(RGX_LabelRendererRecord), _owner.Key);
            int key = _layer.UnsortedIndexToKey_Impl(unsortedIndex);
            // A stale record is refreshed via UpdateWithDefault first, so any fields this method
            // does not set come from that refreshed record.
            if (lrr.ObjectKey != key) UpdateWithDefault(ref lrr, unsortedIndex, key);
            // No auto overlap when making an object visible again
            if (position.Visibility == LabelVisibility.AlwaysVisible ||
                position.PositionType == LabelPositionType.Free)
                _noAutoOverlap = false;

            // The object's centroid is passed, along with the requested anchor, to SubtractPoint.
            Point pt = _layer.GetGeoObjectCentroid_Unsorted_Impl(unsortedIndex);

            lrr.Visibility = (byte)position.Visibility;
            UpdateLastVisibility(position.Visibility, ta);
            lrr.LabelPositionType = (byte)position.PositionType;
            // The anchor stored in the record is the SubtractPoint result, not
            // position.LabelAnchor itself, and that stored value is then passed to
            // ExtendMaxLabelOffset.
            lrr.LabelAnchorPoint = SubtractPoint(position.LabelAnchor, pt);
            ExtendMaxLabelOffset(lrr.LabelAnchorPoint);
            lrr.Angle = position.Angle;
            // Both alignments are stored in byte form through Tools.ToByteCode.
            lrr.OuterAlignment = Tools.ToByteCode(position.OuterAlignment);
            lrr.InnerAlignment = Tools.ToByteCode(position.InnerAlignment);

            // The undo data is saved after the record is edited in memory but before it is
            // written. It still covers the record's stored bytes, because the write comes next.
            ta.SaveRawUndoData(this, 0, _dataOffset, sizeof(RGX_BlockHeader) + sizeof(RGX_LabelRendererRecord) * unsortedIndex, sizeof(RGX_LabelRendererRecord));
            _owner.Project.WriteFrom(_dataOffset, sizeof(RGX_BlockHeader) + sizeof(RGX_LabelRendererRecord) * unsortedIndex, &lrr, sizeof(RGX_LabelRendererRecord), _owner.Key);
            EventHub.FireEvent(ta, this, EventHub.EventType.AlignmentChanged, true, ror);
        }
    }
}
