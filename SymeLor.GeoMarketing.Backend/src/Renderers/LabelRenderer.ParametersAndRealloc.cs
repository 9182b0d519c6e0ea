/*
 * Applies label format changes to a label renderer and keeps its per-object format records in step
 * with the layer's objects. SetParameter reads a string key and a loosely typed argument array,
 * then calls the matching setter inside one named transaction while the owner's write lock is
 * held. Keys without the "_I" suffix map a non-negative object index through
 * _layer.GetUnsortedObjectIndex first; "_I" keys pass the index through unchanged. The setters
 * shown save a memento between a "before" and an "after" event so the transaction can undo them.
 * TestRealloc grows the record block to fit the layer's object count, and FixReferences rewrites
 * records whose stored key no longer matches the object at that slot.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend.Renderers {
    /// <summary>
    /// implements interfaces to access a label renderer
    /// </summary>
    public partial class LabelRenderer : IBackendRenderer {

        /// <summary>
        /// sets an internal parameter of the renderer
        /// </summary>
        /// <param name="paramKey"></param>
        /// <param name="parameters"></param>
        public void SetParameter(string paramKey, params object[] parameters) {
            // The disposed check runs before a transaction is started, so a disposed renderer
            // throws without opening or committing one.
            if (_disposed) throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
            string ta_name = "TA_FormatLabel";
            // Every setter below receives this same transaction, so all changes from one
            // SetParameter call belong to one transaction.
            Transaction ta = _owner.StartAndGetTransaction(ta_name);
            // The outer finally runs CommitTransaction on every exit path, both after a normal
            // return and after the catch block has rolled back and rethrown.
            try {
                try {
                    // The write lock is taken on behalf of the transaction before any setter runs,
                    // so the records and fields change under that lock.
                    _owner.WriteLock(ta);

                    // A key that matches no case changes nothing, and the transaction is then
                    // committed with no changes in it.
                    switch (paramKey) {
                        case "FONT": {
                                // parameters[0] must be a boxed int. Any other type throws
                                // InvalidCastException, which reaches the catch block and rolls
                                // the transaction back.
                                int index = (int)parameters[0];
                                // A non-negative index is mapped to its unsorted slot, and a
                                // negative mapped result throws. A negative input index is passed
                                // to SetFont unchanged.
                                if (index >= 0) {
                                    index = _layer.GetUnsortedObjectIndex(index);
                                    if (index < 0) throw new IndexOutOfRangeException();
                                }

                                // A third argument supplies the caller's update flags. Without it,
                                // the else branch uses all flags.
                                if (parameters.Length > 2) {
                                    // The arrays hold one entry per column, with at least one
                                    // entry so a renderer with no columns still gets a font.
                                    // Example: with 3 columns the same font and flags are copied
                                    // into all three slots.
                                    FontDescription[] fonts = new FontDescription[Math.Max(1, _columns.Count)];
                                    FontDescription.UpdateFlags[] updateFlags = new FontDescription.UpdateFlags[Math.Max(1, _columns.Count)];
                                    for (int i = 0; i < Math.Max(1, _columns.Count); i++) {
                                        fonts[i] = (FontDescription)parameters[1];
                                        updateFlags[i] = (FontDescription.UpdateFlags)parameters[2];
                                    }
                                    SetFont(index, fonts, updateFlags, ta);
                                } else {
                                    FontDescription[] fonts = new FontDescription[Math.Max(1, _columns.Count)];
                                    FontDescription.UpdateFlags[] updateFlags = new FontDescription.UpdateFlags[Math.Max(1, _columns.Count)];
                                    for (int i = 0; i < Math.Max(1, _columns.Count); i++) {
                                        fonts[i] = (FontDescription)parameters[1];
                                        // Casting -1 sets every bit of the flags enum, which
                                        // selects all update flags.
                                        updateFlags[i] = (FontDescription.UpdateFlags)(-1); // use everything
                                    }
                                    SetFont(index, fonts, updateFlags, ta);
                                }
                                break;
                            }
                        // Same as "FONT", but parameters[0] is used as an unsorted index as given,
                        // with no mapping and no range check.
                        case "FONT_I": {
                                if (parameters.Length > 2) {
                                    FontDescription[] fonts = new FontDescription[Math.Max(1, _columns.Count)];
                                    FontDescription.UpdateFlags[] updateFlags = new FontDescription.UpdateFlags[Math.Max(1, _columns.Count)];
                                    for (int i = 0; i < Math.Max(1, _columns.Count); i++) {
                                        fonts[i] = (FontDescription)parameters[1];
                                        updateFlags[i] = (FontDescription.UpdateFlags)parameters[2];
                                    }
                                    SetFont((int)parameters[0], fonts, updateFlags, ta);
                                } else {
                                    FontDescription[] fonts = new FontDescription[Math.Max(1, _columns.Count)];
                                    FontDescription.UpdateFlags[] updateFlags = new FontDescription.UpdateFlags[Math.Max(1, _columns.Count)];
                                    for (int i = 0; i < Math.Max(1, _columns.Count); i++) {
                                        fonts[i] = (FontDescription)parameters[1];
                                        updateFlags[i] = (FontDescription.UpdateFlags)(-1); // everything                                    
                                    }
                                    SetFont((int)parameters[0], fonts, updateFlags, ta);
                                }
                                break;
                            }
                        // "FONTS" takes a caller-built FontDescription array, one font per column,
                        // and uses its length as given rather than resizing it to the column
                        // count.
                        case "FONTS": {
                                int index = (int)parameters[0];
                                if (index >= 0) {
                                    index = _layer.GetUnsortedObjectIndex(index);
                                    if (index < 0) throw new IndexOutOfRangeException();
                                }

                                if (parameters.Length > 2) {
                                    SetFont(index, (FontDescription[])parameters[1], (FontDescription.UpdateFlags[])parameters[2], ta);
                                } else {
                                    FontDescription[] fonts = (FontDescription[])parameters[1];
                                    // The flags array is sized to match the font array, and every
                                    // entry gets all flags.
                                    FontDescription.UpdateFlags[] updateFlags = new FontDescription.UpdateFlags[fonts.Length];
                                    for (int i = 0; i < updateFlags.Length; i++) updateFlags[i] = (FontDescription.UpdateFlags)(-1); // everything                                
                                    SetFont(index, fonts, updateFlags, ta);
                                }
                                break;
                            }
                        // Same as "FONTS", but the index is passed through without mapping.
                        case "FONTS_I": {
                                if (parameters.Length > 2) {
                                    SetFont((int)parameters[0], (FontDescription[])parameters[1], (FontDescription.UpdateFlags[])parameters[2], ta);
                                } else {
                                    FontDescription[] fonts = (FontDescription[])parameters[1];
                                    FontDescription.UpdateFlags[] updateFlags = new FontDescription.UpdateFlags[fonts.Length];
                                    for (int i = 0; i < updateFlags.Length; i++) updateFlags[i] = (FontDescription.UpdateFlags)(-1); // everything
                                    SetFont((int)parameters[0], fonts, updateFlags, ta);
                                }
                                break;
                            }
                        case "SCALE": {
                                int index = (int)parameters[0];
                                if (index >= 0) {
                                    index = _layer.GetUnsortedObjectIndex(index);
                                    if (index < 0) throw new IndexOutOfRangeException();
                                }
                                // parameters[1] must be a boxed float: a boxed double or int fails
                                // to unbox. A scale of zero or below is ignored without error.
                                float scale = (float)parameters[1];
                                if (scale > 0) ScaleFont(index, ta, scale);
                                break;
                            }
                        // "PEN" follows the "FONT" pattern with one PenDescription. Its optional
                        // third argument is the pen update flags, and it defaults to all flags.
                        case "PEN": {
                                int index = (int)parameters[0];
                                if (index >= 0) {
                                    index = _layer.GetUnsortedObjectIndex(index);
                                    if (index < 0) throw new IndexOutOfRangeException();
                                }

                                if (parameters.Length > 2) {
                                    SetPen(index, (PenDescription)parameters[1], (PenDescription.UpdateFlags)parameters[2], ta);
                                } else {
                                    SetPen(index, (PenDescription)parameters[1], (PenDescription.UpdateFlags)(-1), ta); // no update flags - everything in			
                                }
                                break;
                            }
                        case "PEN_I": {
                                if (parameters.Length > 2) {
                                    SetPen((int)parameters[0], (PenDescription)parameters[1], (PenDescription.UpdateFlags)parameters[2], ta);
                                } else {
                                    SetPen((int)parameters[0], (PenDescription)parameters[1], (PenDescription.UpdateFlags)(-1), ta); // no update flags - everything in			
                                }
                                break;
                            }
                        // With update flags, only a non-negative index is mapped, and the mapped
                        // value goes straight to SetPosition. Without flags, every index is mapped
                        // and a negative result throws.
                        case "POSITION": {
                                if (parameters.Length > 2) {
                                    int index = (int)parameters[0];
                                    if (index >= 0) {
                                        index = _layer.GetUnsortedObjectIndex(index);
                                    }
                                    SetPosition(index, (LabelPosition)parameters[1], (LabelPosition.UpdateFlags)parameters[2], ta);
                                } else {
                                    int index = _layer.GetUnsortedObjectIndex((int)parameters[0]);
                                    if (index < 0) throw new IndexOutOfRangeException();
                                    SetPosition(index, (LabelPosition)parameters[1], ta);
                                }
                                break;
                            }
                        case "POSITION_I": {
                                // The raw index is used as given. Only the flagless overload
                                // requires it to be non-negative.
                                int index = (int)parameters[0];
                                if (parameters.Length > 2) {
                                    SetPosition(index, (LabelPosition)parameters[1], (LabelPosition.UpdateFlags)parameters[2], ta);
                                } else {
                                    if (index < 0) throw new IndexOutOfRangeException();
                                    SetPosition(index, (LabelPosition)parameters[1], ta);
                                }
                                break;
                            }
                        // The anchor in parameters[1] is in the map's layout coordinates. It is
                        // converted back through the map's projection and transformation before
                        // being stored, and the other position fields are kept.
                        case "POSITION_LAYOUT": {
                                int index = _layer.GetUnsortedObjectIndex((int)parameters[0]);
                                if (index < 0) throw new IndexOutOfRangeException();
                                IProjection projection = _mapLayer.Map.Projection;
                                Transformation trafo = _mapLayer.Map.Transformation;
                                LabelPosition newPosition = (LabelPosition)parameters[1];
                                // The conversion is done by the map layer's active renderer, which
                                // must implement IBackendRenderer or the cast throws.
                                IBackendRenderer backendRenderer = (IBackendRenderer)_mapLayer.ActiveRenderer;
                                newPosition.LabelAnchor = backendRenderer.UnprojectLabelPoint(index, newPosition.LabelAnchor, projection, trafo);
                                SetPosition(index, newPosition, ta);
                                break;
                            }
                        // Visibility follows the usual pattern: a non-negative index is mapped and
                        // range-checked, and a negative one is passed through.
                        case "VISIBILITY": {
                                int index = (int)parameters[0];
                                if (index >= 0) {
                                    index = _layer.GetUnsortedObjectIndex(index);
                                    if (index < 0) throw new IndexOutOfRangeException();
                                }
                                SetVisibility(index, (LabelVisibility)parameters[1], ta);
                                break;
                            }
                        // The raw index and visibility are passed on unchanged.
                        case "VISIBILITY_I": {
                                SetVisibility((int)parameters[0], (LabelVisibility)parameters[1], ta);
                                break;
                            }
                        // Two ContentAlignment values are passed to SetAlignment in argument
                        // order, after the usual index mapping.
                        case "ALIGNMENT": {
                                int index = (int)parameters[0];
                                if (index >= 0) {
                                    index = _layer.GetUnsortedObjectIndex(index);
                                    if (index < 0) throw new IndexOutOfRangeException();
                                }
                                SetAlignment(index, (ContentAlignment)parameters[1], (ContentAlignment)parameters[2], ta);
                                break;
                            }
                        case "ALIGNMENT_I": {
                                SetAlignment((int)parameters[0], (ContentAlignment)parameters[1], (ContentAlignment)parameters[2], ta);
                                break;
                            }
                        // "FREE" takes an alignment and a flag after the index, both passed on to
                        // SetFree unchanged.
                        case "FREE": {
                                int index = (int)parameters[0];
                                if (index >= 0) {
                                    index = _layer.GetUnsortedObjectIndex(index);
                                    if (index < 0) throw new IndexOutOfRangeException();
                                }
                                SetFree(index, (ContentAlignment)parameters[1], (bool)parameters[2], ta);
                                break;
                            }
                        case "FREE_I": {
                                SetFree((int)parameters[0], (ContentAlignment)parameters[1], (bool)parameters[2], ta);
                                break;
                            }
                        // "ONLINE" takes only the index.
                        case "ONLINE": {
                                int index = (int)parameters[0];
                                if (index >= 0) {
                                    index = _layer.GetUnsortedObjectIndex(index);
                                    if (index < 0) throw new IndexOutOfRangeException();
                                }
                                SetOnLine(index, ta);
                                break;
                            }
                        case "ONLINE_I": {
                                SetOnLine((int)parameters[0], ta);
                                break;
                            }
                        // The anchor must be a boxed System.Drawing.Point.
                        case "ANCHOR": {
                                int index = (int)parameters[0];
                                if (index >= 0) {
                                    index = _layer.GetUnsortedObjectIndex(index);
                                    if (index < 0) throw new IndexOutOfRangeException();
                                }
                                SetAnchor(index, (Point)parameters[1], ta);
                                break;
                            }
                        case "ANCHOR_I": {
                                SetAnchor((int)parameters[0], (Point)parameters[1], ta);
                                break;
                            }
                        // The angle must be a boxed float, as in "SCALE".
                        case "ANGLE": {
                                int index = (int)parameters[0];
                                if (index >= 0) {
                                    index = _layer.GetUnsortedObjectIndex(index);
                                    if (index < 0) throw new IndexOutOfRangeException();
                                }
                                SetAngle(index, (float)parameters[1], ta);
                                break;
                            }
                        case "ANGLE_I": {
                                SetAngle((int)parameters[0], (float)parameters[1], ta);
                                break;
                            }
                        // Accepts either a single int[] or a list of boxed ints. Array.Copy
                        // unboxes each element and throws if any is not an int. Example:
                        // SetParameter("COLUMNS", 2, 5) produces the array {2, 5}.
                        case "COLUMNS": {
                                if (parameters[0] is int[]) {
                                    SetColumns((int[])parameters[0], ta);
                                } else {
                                    int[] c = new int[parameters.Length];
                                    Array.Copy(parameters, 0, c, 0, parameters.Length);
                                    SetColumns(c, ta);
                                }
                                break;
                            }
                        // This only sets a field, with no event or memento, so the transaction
                        // does not undo it. FixReferences checks this field and does nothing while
                        // it is false.
                        case "REFERENCE_FIXING_ACTIVE": {
                                bool newVal = (bool)parameters[0];
                                _referenceFixingActive = newVal;
                                break;
                            }
                        case "OVERLAP_CONTROL": {
                                bool newVal = (bool)parameters[0];
                                SetOverlapControl(newVal, ta);
                                break;
                            }
                        // Values of zero or below are clamped to 0. Example: -5 becomes 0 and 12
                        // stays 12.
                        case "MINIMUM_DISTANCE": {
                                int newVal = (int)parameters[0];
                                if (newVal > 0) SetMinimumLabelDistance(newVal, ta);
                                else SetMinimumLabelDistance(0, ta);
                                break;
                            }
                        // A non-negative index is mapped without a range check, and a negative one
                        // is passed through.
                        case "COMBINED_FORMAT": {
                                int index = (int)parameters[0];
                                if (index >= 0) {
                                    index = _layer.GetUnsortedObjectIndex(index);
                                }
                                CombinedLabelFormat format = (CombinedLabelFormat)parameters[1];
                                SetCombinedFormat(index, format, ta);
                                break;
                            }
                    }

                } catch {
                    // After the rollback, the exception is rethrown with its original stack.
                    _owner.RollbackTransaction();
                    throw;
                }
            } finally {
                _owner.CommitTransaction();
            }
        }

        /// <summary>
        /// An unchanged value returns at once, so no events fire and no undo state is saved. The
        /// memento must be taken before the field changes so that undo restores the old distance.
        /// </summary>
        private void SetMinimumLabelDistance(int newValue, Transaction ta) {
            if (newValue == _minimumLabelDistance) return;

            EventHub.FireEvent(ta, this, EventHub.EventType.LabelFormatChanged, false);

            ta.SaveObjectMemento(this);

            _minimumLabelDistance = newValue;

            EventHub.FireEvent(ta, this, EventHub.EventType.LabelFormatChanged, true);
        }

        /// <summary>
        /// Overlap control fires both the format-changed and global-overlap events around the
        /// change, with the "before" pair raised before the memento and the "after" pair after the
        /// new value is set.
        /// </summary>
        private void SetOverlapControl(bool newValue, Transaction ta) {
            if (newValue == _overlapControl) return;

            EventHub.FireEvent(ta, this, EventHub.EventType.LabelFormatChanged, false);
            EventHub.FireEvent(ta, this, EventHub.EventType.GlobalOverlapChanged, false);

            ta.SaveObjectMemento(this);

            _overlapControl = newValue;

            EventHub.FireEvent(ta, this, EventHub.EventType.LabelFormatChanged, true);
            EventHub.FireEvent(ta, this, EventHub.EventType.GlobalOverlapChanged, true);
        }

        /// <summary>
        /// Checks each physical object slot against the key the layer reports for it. Any record
        /// that belongs to a different key is reset to defaults for the correct key and written
        /// back. It does nothing while reference fixing is off or while no real block exists (a
        /// negative offset).
        /// </summary>
        internal unsafe void FixReferences(Transaction ta) {
            if (!_referenceFixingActive) return;

            if (_dataOffset < 0) return;
            // The call to TestRealloc makes sure the block is large enough for the layer's object
            // count hint before the records are read.
            TestRealloc(false);

            RGX_LabelRendererRecord record = new RGX_LabelRendererRecord();
            SymeLor.GeoMarketing.LowLevelBackend.CacheManager cache = Backend.CacheManager;
            int projID = ((Project)_owner.Project).ID;

            for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++) {
                // Records follow the block header back to back. Example: slot 2 starts at
                // sizeof(RGX_BlockHeader) + 2 * sizeof(RGX_LabelRendererRecord).
                long recordOffset = sizeof(RGX_BlockHeader) + sizeof(RGX_LabelRendererRecord) * i;
                ((Project)_owner.Project).ReadTo(_dataOffset, recordOffset, (&record), sizeof(RGX_LabelRendererRecord), _owner.Key);

                // A record is rewritten only when its stored key differs from the layer's key for
                // that slot. Records that already match are left untouched.
                int correctKey = _layer.UnsortedIndexToKey_Impl(i);
                if (correctKey != record.ObjectKey) {
                    UpdateWithDefault(ref record, i, correctKey);

                    // The old bytes are saved to the transaction before they are overwritten, so
                    // undo can restore the previous record.
                    ta.SaveRawUndoData(this, 0, _dataOffset, recordOffset, sizeof(RGX_LabelRendererRecord));
                    ((Project)_owner.Project).WriteFrom(_dataOffset, recordOffset, (&record), sizeof(RGX_LabelRendererRecord), _owner.Key);
                }
            }

        }

        /// <summary>
        /// Builds a fresh record with no owner key, filled from the last-used visibility, font and
        /// pen.
        /// </summary>
        private void SetToDefault(ref RGX_LabelRendererRecord record) {
            record.ObjectKey = -1;
            record.Visibility = (byte)_lastVisibility;
            record.FontIndex = _lastFontUsed;
            record.LinePenIndex = (short)_lastPenUsed;

            record.LabelAnchorPoint = record.SplineAnchor0 = record.SplineAnchor2 = record.SplineAnchor3 = Point.Empty;
            // On graphic layers, the position type comes from the marker offset: -2 gives Free and
            // -3 gives OnLine. Any other offset leaves the position type as it was. Other layer
            // types always get Aligned.
            if (_layer.Type == LayerType.Graphic) {
                if (_dataOffset == -2) record.LabelPositionType = (byte)LabelPositionType.Free;
                else if (_dataOffset == -3) {
                    record.LabelPositionType = (byte)LabelPositionType.OnLine;
                    record.LabelAnchorPoint = Point.Empty;
                }
            } else record.LabelPositionType = (byte)LabelPositionType.Aligned;
            record.Angle = 0;

            // The outer alignment defaults to TopCenter and the inner alignment to MiddleCenter.
            record.OuterAlignment = Tools.ToByteCode(ContentAlignment.TopCenter);
            record.InnerAlignment = Tools.ToByteCode(ContentAlignment.MiddleCenter);
        }

        /// <summary>
        /// A negative key means the key is looked up from the unsorted slot. Visibility, font and
        /// pen are replaced only when the record's key changes. Position type, anchors, angle and
        /// alignments are reset in every case.
        /// </summary>
        private void UpdateWithDefault(ref RGX_LabelRendererRecord record, int unsortedIndex, int key) {
            if (key < 0) key = _layer.UnsortedIndexToKey_Impl(unsortedIndex);
            if (record.ObjectKey != key) {
                record.ObjectKey = key;
                record.Visibility = (byte)_lastVisibility;
                // Giving the new record the Always visibility clears _noAutoOverlap.
                if (_lastVisibility == LabelVisibility.Always) _noAutoOverlap = false;
                record.FontIndex = _lastFontUsed;
                record.LinePenIndex = (short)_lastPenUsed;
            }

            // general default values

            record.LabelPositionType = (byte)LabelPositionType.Aligned;
            record.LabelAnchorPoint = record.SplineAnchor0 = record.SplineAnchor2 = record.SplineAnchor3 = Point.Empty;
            record.Angle = 0;

            record.OuterAlignment = Tools.ToByteCode(ContentAlignment.TopCenter);
            // Here the inner alignment defaults to BottomCenter, unlike the MiddleCenter used in
            // SetToDefault.
            record.InnerAlignment = Tools.ToByteCode(ContentAlignment.BottomCenter);
        }

        /// <summary>
        /// Runs the reallocation under the renderer's ThreadSync lock and collects any changed
        /// block offsets. The offsets are pushed into the project's XML only when the owner is
        /// stored in XML and a write-back offset exists.
        /// </summary>
        private void TestRealloc(bool forceNewAlloc) {
            ThreadSync.Enter(this);

            try {
                Dictionary<string, long> updates = new Dictionary<string, long>();
                TestRealloc(forceNewAlloc, updates);

                if (updates.Count > 0 && _writeBackInternalOffset >= 0 && _owner.StoredInXml)
                    ((Project)_owner.Project).UpdateXmlOffsets(_owner.DataOffset, _owner.Key, updates);
            } finally {
                ThreadSync.Exit(this);
            }
        }

        /// <summary>
        /// performs renderer specific realloc, updates <paramref name="updates"/> then needs to be called 
        /// for every object stored in xml and ignored when the object is stored in binary form.
        /// This is needed since the block can change when an object is included in a group while this change is
        /// stored only outside of the actual backend.
        /// </summary>
        /// <param name="updates"></param>
        public void TestRealloc(Dictionary<string, long> updates) {
            // This overload never forces an allocation, so a renderer without a real block stays
            // without one.
            TestRealloc(false, updates);
        }

        public unsafe void TestRealloc(bool forceNewAlloc, Dictionary<string, long> updates) {
            // A negative offset without a forced allocation is left as is, so the -2 and -3 marker
            // states stay until allocation is forced.
            if (_dataOffset < 0 && !forceNewAlloc) return;

            ThreadSync.Enter(this);
            try {
                byte positionType = 0;
                // Decodes the marker offsets: -2 + 3 = 1 gives Free and -3 + 3 = 0 gives OnLine.
                // Any other offset leaves positionType at 0, so new records are plain empty ones.
                if (_dataOffset <= -2 && _dataOffset >= -3) {
                    switch ((int)(_dataOffset + 3)) {
                        case 1: positionType = (byte)LabelPositionType.Free; break;
                        case 0: positionType = (byte)LabelPositionType.OnLine; break;
                    }
                }

                // cap is the byte size needed for the hinted object count, and newCap is the size
                // allocated, at least 32 records. Example: a hint of 10 gives cap = header + 10
                // records and newCap = header + 32 records.
                long cap = (long)sizeof(RGX_LabelRendererRecord) * (long)_layer.ObjectCountHint + sizeof(RGX_BlockHeader);
                long newObjectCount = Math.Max(_layer.ObjectCountHint, 32);
                long newCap = (long)sizeof(RGX_LabelRendererRecord) * (long)newObjectCount + sizeof(RGX_BlockHeader);

                Project project = (Project)_owner.Project;
                bool updated = false;

                long blockSize;
                // With no block, the size counts as 0. Because cap always includes the header, it
                // is larger than 0, so a forced call always allocates.
                if (_dataOffset < 0) blockSize = 0;
                else blockSize = project.GetBlockSize(_dataOffset);

                // The block only grows when it is smaller than cap. It is never shrunk.
                if (blockSize < cap) {
                    int firstObject;
                    if (_dataOffset < 0) {
                        // A new block gets every slot initialised, starting from record 0.
                        _dataOffset = project.AllocateBlock(Tools.GetIntKey(_owner.Key), newCap);
                        firstObject = 0;
                    } else {
                        _dataOffset = project.ReallocateBlock(_dataOffset, newCap, true);
                        // firstObject is the number of whole records the old block held, so only
                        // the newly added slots are written. Example: an old block of 32 records
                        // with a hint of 50 writes slots 32 to 49.
                        firstObject = (int)((blockSize - sizeof(RGX_BlockHeader)) / sizeof(RGX_LabelRendererRecord));
                    }
                    int lastObject = (int)((newCap - sizeof(RGX_BlockHeader)) / sizeof(RGX_LabelRendererRecord));
                    // The layer is read-locked while its object counts, deleted and grouped states
                    // and keys are read.
                    _layer.ReadLock();
                    RGX_LabelRendererRecord r = new RGX_LabelRendererRecord();
                    // In a marker state, each new record gets the decoded position type and the
                    // last-used font, pen and visibility. It is tied to the live object at its
                    // slot, or gets -1 if the slot is beyond the physical count or holds a deleted
                    // or grouped object.
                    if (positionType != 0) {
                        r.LabelPositionType = positionType;
                        r.FontIndex = _lastFontUsed;
                        r.LinePenIndex = (short)_lastPenUsed;
                        r.Visibility = (byte)_lastVisibility;

                        for (int i = firstObject; i < lastObject; i++) {
                            if (i < _layer.PhysicalObjectCount_Impl && !_layer.IsDeletedOrGrouped_Impl(i)) r.ObjectKey = _layer.UnsortedIndexToKey_Impl(i);
                            else r.ObjectKey = -1;
                            project.WriteFrom(_dataOffset, sizeof(RGX_BlockHeader) + ((long)sizeof(RGX_LabelRendererRecord) * i), &r, sizeof(RGX_LabelRendererRecord), _owner.Key);
                        }
                    } else {
                        // Otherwise every new slot gets an all-default record with key -1.
                        r.ObjectKey = -1;
                        for (int i = firstObject; i < lastObject; i++) {
                            project.WriteFrom(_dataOffset, sizeof(RGX_BlockHeader) + ((long)sizeof(RGX_LabelRendererRecord) * i), &r, sizeof(RGX_LabelRendererRecord), _owner.Key);
                        }
                    }
                    updated = true;
                    // The new offset is recorded under this renderer's "formats" XPath so that XML
                    // storage can be updated by the caller.
                    if (_writeBackInternalOffset >= 0) updates[XmlTools.CreateDataBlockXPath(this, "formats")] = _dataOffset;
                }

                // For binary storage, the owner's stored renderer header is read, its
                // DataBlockOffset is pointed at the new block, and it is written back and saved,
                // so the persisted data refers to the grown block.
                if (updated && _writeBackInternalOffset >= 0 && !_owner.StoredInXml) {
                    long dataOffset = _owner.DataOffset;
                    RGX_LabelRenderer r = new RGX_LabelRenderer();
                    project.ReadTo(dataOffset, _writeBackInternalOffset, &r, sizeof(RGX_LabelRenderer), _owner.Key);
                    r.DataBlockOffset = _dataOffset;
                    project.WriteFrom(dataOffset, _writeBackInternalOffset, &r, sizeof(RGX_LabelRenderer), _owner.Key);
                    project.Save(dataOffset, _writeBackInternalOffset, sizeof(RGX_LabelRenderer), _owner.Key);
                }
            } finally {
                ThreadSync.Exit(this);
            }
        }
    }
}
