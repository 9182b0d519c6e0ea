/*
 * Merges the label formats of one object, the selected objects or all objects into a single
 * CombinedLabelFormat, writes such a combined format back through masked update flags, reports
 * whether any label in a selection is visible, reorders the label columns and their per-column
 * fonts, and computes the on-screen text box of one label. GetCombinedFormat feeds each eligible
 * object's label record through UpdateCombinedFormat, which keeps a validity flag for every
 * setting. SetCombinedFormat turns those flags back into masks, so only settings with the required
 * validity are written through the transaction. Both GetBoundingPolygon overloads build the label
 * text from the layer columns, pick fonts through GetFonts (which may swap in skin fonts) and let
 * a DrawManager measure the rotated text box.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using System.Drawing.Design;
using SymeLor.GeoMarketing.Shared;
using Transaction = SymeLor.GeoMarketing.Backend.Transaction;
using ILayerRenderer = SymeLor.GeoMarketing.Interfaces.ILayerRenderer;

using ProjectMember = SymeLor.GeoMarketing.Backend.ProjectMember;
using MapLayer = SymeLor.GeoMarketing.Backend.MapLayer;
using Layer = SymeLor.GeoMarketing.Backend.Layer;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Compatibility;
using System.Linq;

namespace SymeLor.GeoMarketing.Backend.Renderers
{
    public partial class LabelRenderer : IBackendRenderer, SymeLor.GeoMarketing.Interfaces.ILayerRenderer, IUndoSubject, System.IDisposable, IEventSource
    {
        private SymeLor.GeoMarketing.Interfaces.CombinedLabelFormat GetCombinedFormat(int objectSelection)
        {
            // Runs before any of _columns, _fonts, _pens or the label records is read.
            TestRealloc(false);
            SymeLor.GeoMarketing.Interfaces.CombinedLabelFormat result = new SymeLor.GeoMarketing.Interfaces.CombinedLabelFormat();
            // A validity of 0 marks a setting that no object has contributed yet;
            // UpdateCombinedFormat adopts the first contributor's value whenever it sees 0.
            result.Visibility_Valid = result.Angle_Valid = result.EntirePosition_Valid = result.Pen_Valid
                               = result.PositionType_Valid = 0;
            // Font validity is tracked per label column, so every array has one slot per entry in
            // _columns.
            result.EntireFont_Valid = new SettingValidity[this._columns.Count];
            result.FontBackColor_Valid = new SettingValidity[this._columns.Count];
            result.FontEffect_Valid = new SettingValidity[this._columns.Count];
            result.FontFamily_Valid = new SettingValidity[this._columns.Count];
            result.FontForeColor_Valid = new SettingValidity[this._columns.Count];
            result.FontSize_Valid = new SettingValidity[this._columns.Count];
            result.FontStyle_Valid = new SettingValidity[this._columns.Count];
            result.Fonts = new FontDescription[this._columns.Count];

            for (int iCol = 0; iCol < this._columns.Count; iCol++)
            {
                result.EntireFont_Valid[iCol] = 0;
                result.FontBackColor_Valid[iCol] = 0;
                result.FontEffect_Valid[iCol] = 0;
                result.FontFamily_Valid[iCol] = 0;
                result.FontForeColor_Valid[iCol] = 0;
                result.FontSize_Valid[iCol] = 0;
                result.FontStyle_Valid[iCol] = 0;
                // Each column starts with a default font, which is what is reported for a column
                // if no object contributes a font.
                result.Fonts[iCol] = FontDescription.CreateDefault();
            }

            // These defaults are what the caller gets, with every validity still 0, when the
            // selection contributes nothing.
            result.Pen = PenDescription.CreateInvisible();
            result.Position.Angle = 0;
            result.Position.InnerAlignment = System.Drawing.ContentAlignment.MiddleCenter;
            result.Position.OuterAlignment = System.Drawing.ContentAlignment.MiddleCenter;
            result.Position.PositionType = LabelPositionType.Aligned;

            // One bit per font-table and pen-table entry, so an entry shared by many objects is
            // compared only once. If 100 objects all use font entry 3, GetFontDescription is
            // called for it once, and validity therefore reflects the distinct entries in use
            // rather than the object count.
            System.Collections.BitArray seenFonts = new System.Collections.BitArray(this._fonts.Count);
            System.Collections.BitArray seenPens = new System.Collections.BitArray(this._pens.Count);

            // main logic:
            if (objectSelection >= 0)
            {
                // A non-negative selection is a single object; it is mapped with
                // GetUnsortedObjectIndex before its record is read and is merged without the
                // deleted, grouped or visibility checks that the other branches apply.
                int unsortedIndex = this._layer.GetUnsortedObjectIndex(objectSelection);
                this.UpdateCombinedFormat(ref result, unsortedIndex, seenFonts, seenPens);
            }
            else if (objectSelection == (int)PropertyEditor.LabelObject.SELECTED)
            {
                // Deleted, grouped and hidden objects are skipped, so they never change the
                // combined result. The cast throws InvalidCastException if the current view is not
                // a UserLayerView.
                foreach (int unsortedIndex in ((UserLayerView)this._layer.CurrentUserView).SelectedUnsortedIndices)
                {
                    if (!this._layer.IsDeletedOrGrouped_Impl(unsortedIndex) && this.IsObjectVisible(unsortedIndex))
                        this.UpdateCombinedFormat(ref result, unsortedIndex, seenFonts, seenPens);
                }
            }
            else if (objectSelection == (int)PropertyEditor.LabelObject.ALL)
            {
                // Walks every physical slot, which is why each index must pass the deleted,
                // grouped and visibility filter.
                for (int unsortedIndex = 0; unsortedIndex < this._layer.PhysicalObjectCount_Impl; ++unsortedIndex)
                {
                    if (!this._layer.IsDeletedOrGrouped_Impl(unsortedIndex) && this.IsObjectVisible(unsortedIndex))
                        this.UpdateCombinedFormat(ref result, unsortedIndex, seenFonts, seenPens);
                }
            }

            // Any other negative code, UNSELECTED included, falls through to the untouched
            // defaults.
            return result;
        }

        /// <summary>
        /// Folds one object's label record into result: the first value seen for a setting is
        /// copied and marked Valid, and a later differing value marks it Invalid. For example,
        /// merging Visibility 1 and then Visibility 0 leaves Visibility_Valid Invalid with the
        /// reported visibility still 1.
        /// </summary>
        private void UpdateCombinedFormat(ref SymeLor.GeoMarketing.Interfaces.CombinedLabelFormat result, int unsortedIndex,
                                      System.Collections.BitArray seenFonts, System.Collections.BitArray seenPens)
        {
            // read the label rendering record
            RGX_LabelRendererRecord record = ReadLRR(unsortedIndex, false);

            // check the font:
            if (record.FontIndex >= 0 && record.FontIndex < seenFonts.Length && !seenFonts[record.FontIndex])
            {
                // Out-of-range font indices are ignored entirely, and an already-seen entry is
                // skipped because comparing it again could not change any flag.
                seenFonts[record.FontIndex] = true;
                // The returned array holds one font per label column and is indexed in step with
                // result.Fonts.
                FontDescription[] elementFont = this.GetFontDescription(record.FontIndex);
                for (int iCol = 0; iCol < result.Fonts.Length; ++iCol)
                {
                    // The first font reaching this column is adopted whole, and every attribute
                    // flag is set to Valid at once.
                    if (result.EntireFont_Valid[iCol] == 0)
                    {
                        result.Fonts[iCol] = elementFont[iCol];
                        result.EntireFont_Valid[iCol] =
                            result.FontBackColor_Valid[iCol] = result.FontForeColor_Valid[iCol] =
                                result.FontFamily_Valid[iCol] = result.FontSize_Valid[iCol] = result.FontStyle_Valid[iCol] =
                                    result.FontEffect_Valid[iCol] = SettingValidity.Valid;
                    }
                    else
                    {
                        // Each attribute is checked separately, and any mismatch also clears
                        // EntireFont_Valid. For fonts Arial 10 and Arial 12, family stays Valid
                        // while size and EntireFont become Invalid. An attribute that is already
                        // Invalid is not compared again.
                        if (result.FontFamily_Valid[iCol] == SettingValidity.Valid &&
                            !result.Fonts[iCol].FontFamily.Equals(elementFont[iCol].FontFamily))
                        {
                            result.FontFamily_Valid[iCol] = SettingValidity.Invalid;
                            result.EntireFont_Valid[iCol] = SettingValidity.Invalid;
                        }
                        if (result.FontSize_Valid[iCol] == SettingValidity.Valid && result.Fonts[iCol].Size != elementFont[iCol].Size)
                        {
                            result.FontSize_Valid[iCol] = SettingValidity.Invalid;
                            result.EntireFont_Valid[iCol] = SettingValidity.Invalid;
                        }
                        if (result.FontStyle_Valid[iCol] == SettingValidity.Valid && result.Fonts[iCol].Style != elementFont[iCol].Style)
                        {
                            result.FontStyle_Valid[iCol] = SettingValidity.Invalid;
                            result.EntireFont_Valid[iCol] = SettingValidity.Invalid;
                        }
                        if (result.FontEffect_Valid[iCol] == SettingValidity.Valid && result.Fonts[iCol].Effect != elementFont[iCol].Effect)
                        {
                            result.FontEffect_Valid[iCol] = SettingValidity.Invalid;
                            result.EntireFont_Valid[iCol] = SettingValidity.Invalid;
                        }
                        if (result.FontForeColor_Valid[iCol] == SettingValidity.Valid && result.Fonts[iCol].Foreground != elementFont[iCol].Foreground)
                        {
                            result.FontForeColor_Valid[iCol] = SettingValidity.Invalid;
                            result.EntireFont_Valid[iCol] = SettingValidity.Invalid;
                        }
                        if (result.FontBackColor_Valid[iCol] == SettingValidity.Valid && result.Fonts[iCol].Background != elementFont[iCol].Background)
                        {
                            result.FontBackColor_Valid[iCol] = SettingValidity.Invalid;
                            result.EntireFont_Valid[iCol] = SettingValidity.Invalid;
                        }
                    }
                }
            }

            if (record.LabelPositionType == (int)LabelPositionType.FreeWithAnchor &&
                record.LinePenIndex >= 0 && record.LinePenIndex < seenPens.Length && !seenPens[record.LinePenIndex])
            {
                // Pens are merged only for FreeWithAnchor labels, since only those records use
                // LinePenIndex here; labels of other position types leave Pen_Valid untouched.
                seenPens[record.LinePenIndex] = true;
                if (result.Pen_Valid == 0)
                {
                    // A clone is stored, not the table entry itself, because later edits to
                    // result.Pen must not reach the pen table.
                    result.Pen = this.GetPenDescription(record.LinePenIndex).Clone();
                    result.Pen_Valid = SettingValidity.Valid;
                }
                else
                {
                    PenDescription elementPen = this.GetPenDescription(record.LinePenIndex);
                    if (result.Pen != elementPen) result.Pen_Valid = SettingValidity.Invalid;
                }
            }

            // visibility
            if (result.Visibility_Valid == 0)
            {
                // The record stores visibility as an int, so it is cast to LabelVisibility for the
                // result and compared as an int.
                result.Position.Visibility = (LabelVisibility)record.Visibility;
                result.Visibility_Valid = SettingValidity.Valid;
            }
            else if ((int)result.Position.Visibility != record.Visibility)
            {
                result.Visibility_Valid = SettingValidity.Invalid;
            }

            // label position type
            if (result.PositionType_Valid == 0)
            {
                // Position type is merged for every object, including OnLine ones, before the
                // alignment check below.
                result.Position.PositionType = (LabelPositionType)record.LabelPositionType;
                result.PositionType_Valid = SettingValidity.Valid;
            }
            else if ((int)result.Position.PositionType != record.LabelPositionType)
            {
                result.PositionType_Valid = SettingValidity.Invalid;
            }
            // Alignments and angle are merged only from labels that are not OnLine. With a mix of
            // OnLine and aligned labels, these three flags describe the aligned labels alone.
            if (record.LabelPositionType != (int)LabelPositionType.OnLine)
            {
                // outer alignment
                if (result.OuterAlignment_Valid == 0)
                {
                    // Alignments are stored as byte codes; Tools.FromByteCode converts them so
                    // that both adoption and comparison use ContentAlignment values.
                    result.Position.OuterAlignment = Tools.FromByteCode(record.OuterAlignment);
                    result.OuterAlignment_Valid = SettingValidity.Valid;
                }
                else if (result.Position.OuterAlignment != Tools.FromByteCode(record.OuterAlignment))
                {
                    result.OuterAlignment_Valid = SettingValidity.Invalid;
                }
                // inner alignment
                if (result.InnerAlignment_Valid == 0)
                {
                    result.Position.InnerAlignment = Tools.FromByteCode(record.InnerAlignment);
                    result.InnerAlignment_Valid = SettingValidity.Valid;
                }
                else if (result.Position.InnerAlignment != Tools.FromByteCode(record.InnerAlignment))
                {
                    result.InnerAlignment_Valid = SettingValidity.Invalid;
                }

                // angle
                if (result.Angle_Valid == 0)
                {
                    result.Position.Angle = record.Angle;
                    result.Angle_Valid = SettingValidity.Valid;
                }
                else if (result.Position.Angle != record.Angle)
                {
                    result.Angle_Valid = SettingValidity.Invalid;
                }
            }
        }
  
        /// <summary>
        /// Writes a combined format to objectIndex through the transaction. Each setting group
        /// starts from an All mask, and the bits of settings that lack the required validity are
        /// removed, so those attributes keep their current values on the target objects.
        /// </summary>
        private void SetCombinedFormat(int objectIndex, SymeLor.GeoMarketing.Interfaces.CombinedLabelFormat format, Transaction ta)
        {
            TestRealloc(false);
            FontDescription.UpdateFlags[] fontFlags = new FontDescription.UpdateFlags[format.Fonts.Length];
            for (int iFont = 0; iFont < fontFlags.Length; ++iFont)
            {
                // When EntireFont_Valid is Valid the full mask is kept, so every font attribute of
                // that column is written.
                fontFlags[iFont] = FontDescription.UpdateFlags.All;
                if (format.EntireFont_Valid[iFont] != SettingValidity.Valid)
                {
                    // The validity required differs per attribute: family and style need Valid,
                    // while size, back colour, fore colour and effect need ValidForAll.
                    if (format.FontFamily_Valid[iFont] != SettingValidity.Valid) fontFlags[iFont] &= ~FontDescription.UpdateFlags.FontFamily;
                    if (format.FontSize_Valid[iFont] != SettingValidity.ValidForAll) fontFlags[iFont] &= ~FontDescription.UpdateFlags.Size;
                    if (format.FontStyle_Valid[iFont] != SettingValidity.Valid) fontFlags[iFont] &= ~FontDescription.UpdateFlags.FontStyle;
                    if (format.FontBackColor_Valid[iFont] != SettingValidity.ValidForAll) fontFlags[iFont] &= ~FontDescription.UpdateFlags.BackColor;
                    if (format.FontForeColor_Valid[iFont] != SettingValidity.ValidForAll) fontFlags[iFont] &= ~FontDescription.UpdateFlags.ForeColor;
                    if (format.FontEffect_Valid[iFont] != SettingValidity.ValidForAll) fontFlags[iFont] &= ~FontDescription.UpdateFlags.Effect;
                }
            }
            // Fonts are written with their masks before position and pen, all within the same
            // transaction.
            SetFont(objectIndex, format.Fonts, fontFlags, ta);

            LabelPosition.UpdateFlags positionFlags = LabelPosition.UpdateFlags.All;
            // A Valid EntirePosition_Valid writes every position field; otherwise each field needs
            // its own flag to be Valid.
            if (format.EntirePosition_Valid != SettingValidity.Valid)
            {
                if (format.PositionType_Valid != SettingValidity.Valid) positionFlags &= ~LabelPosition.UpdateFlags.PositionType;
                if (format.Angle_Valid != SettingValidity.Valid) positionFlags &= ~LabelPosition.UpdateFlags.Angle;
                if (format.InnerAlignment_Valid != SettingValidity.Valid) positionFlags &= ~LabelPosition.UpdateFlags.InnerAlignment;
                if (format.OuterAlignment_Valid != SettingValidity.Valid) positionFlags &= ~LabelPosition.UpdateFlags.OuterAlignment;
                if (format.Visibility_Valid != SettingValidity.Valid) positionFlags &= ~LabelPosition.UpdateFlags.Visibility;
            }
            SetPosition(objectIndex, format.Position, positionFlags, ta);

            // The pen is written only when Pen_Valid equals ValidForAll, and then with every pen
            // attribute.
            if (format.Pen_Valid == SettingValidity.ValidForAll) SetPen(objectIndex, format.Pen, PenDescription.UpdateFlags.All, ta);
        }
    
        /// <summary>
        /// Returns true as soon as one eligible object has a record with non-zero Visibility, and
        /// false for an empty selection or an unrecognised code. Unlike GetCombinedFormat, it also
        /// accepts UNSELECTED.
        /// </summary>
        private bool IsAnyVisible_Impl(int objectSelection)
        {
            TestRealloc(false);
            RGX_LabelRendererRecord lrr = new RGX_LabelRendererRecord();
            if (objectSelection >= 0)
            {
                // For a single object, a hidden object returns false before its record is read,
                // and the index is passed to ReadLRR without remapping.
                if (!this.IsObjectVisible(objectSelection)) return false;
                lrr = ReadLRR(objectSelection, false);
                if (lrr.Visibility != 0) return true;
            }
            else if (objectSelection == (int)PropertyEditor.LabelObject.SELECTED)
            {
                foreach (int i in ((UserLayerView)this._layer.CurrentUserView).SelectedUnsortedIndices)
                {
                    // The same deleted, grouped and visibility filter as GetCombinedFormat
                    // applies, so only objects that can actually carry a label count.
                    if (!this._layer.IsDeletedOrGrouped_Impl(i) && this.IsObjectVisible(i))
                    {
                        lrr = ReadLRR(i, false);
                        if (lrr.Visibility != 0) return true;
                    }
                }
            }
            else if (objectSelection == (int)PropertyEditor.LabelObject.UNSELECTED)
            {
                foreach (int i in ((UserLayerView)this._layer.CurrentUserView).UnselectedUnsortedIndices)
                {
                    if (!this._layer.IsDeletedOrGrouped_Impl(i) && this.IsObjectVisible(i))
                    {
                        lrr = ReadLRR(i, false);
                        if (lrr.Visibility != 0) return true;
                    }
                }
            }
            else if (objectSelection == (int)PropertyEditor.LabelObject.ALL)
            {
                for (int i = 0; i < this._layer.PhysicalObjectCount_Impl; ++i)
                {
                    if (!this._layer.IsDeletedOrGrouped_Impl(i) && this.IsObjectVisible(i))
                    {
                        lrr = ReadLRR(i, false);
                        if (lrr.Visibility != 0) return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the font table per label line, with the skin's fonts applied when the map item
        /// has a skin. Without a skin, the live _fonts list itself is returned.
        /// </summary>
        private IList<FontDescription[]> GetFonts(MapItem skinItem, float effectiveScale)
        {
            if (skinItem.Skin == null)
            {
                return _fonts;
            }

            // clone array
            FontDescription[][] result = new FontDescription[this._fonts.Count][];
            // Only the outer array is copied; every row still refers to the same FontDescription
            // arrays as _fonts.
            this._fonts.CopyTo(result);

            // determine if skin override necessary
            if (_layer.Metadata.ContainsKey("LayerKey"))
            {
                // get fonts from skin
                FontDescription[] skinFonts = skinItem.GetSkin().GetFonts(_layer.Metadata["LayerKey"], effectiveScale);
                // Skin fonts replace row 0 only, and only when the layer metadata has a LayerKey
                // and the skin returns at least one font.
                if (skinFonts != null && skinFonts.Length > 0)
                {
                    // if necessary, create new font
                    result[0] = new FontDescription[result[0].Length];

                    // apply font or last skin font
                    for (int i = 0; i < result[0].Length; i++)
                    {
                        // Row 0 gets a fresh array, so _fonts[0] is not modified. Columns beyond
                        // the skin's count reuse the last skin font: with 3 columns and 2 skin
                        // fonts, the row becomes s0, s1, s1.
                        result[0][i] = skinFonts[System.Math.Min(i, skinFonts.Length - 1)];
                    }
                }
            }
            return result;
        }


        private int[] GetColumns()
        {
            // ToArray hands out a copy, so the caller cannot alter _columns through the result.
            return this._columns.ToArray();
        }

        /// <summary>
        /// Replaces the label columns and remaps every font row to the new column order. A memento
        /// is saved first for undo, and LabelColumnsChanged is fired with false before the change
        /// and with true after it.
        /// </summary>
        private void SetColumns(int[] cols, Transaction ta)
        {
            EventHub.FireEvent(ta, this, EventHub.EventType.LabelColumnsChanged, false);

            ta.SaveObjectMemento(this);

            // make sure, we have at least one font specified
            if (this._fonts.Count == 0 || this._fonts[0] == null || this._fonts[0].Length == 0) this.SetDefaultFontArray();

            // indirection[i] gives, for new column i, the old column position whose font it
            // inherits; a column not present before inherits the font at position 0.
            System.Collections.Generic.List<int> newColumns = new System.Collections.Generic.List<int>();
            System.Collections.Generic.List<int> indirection = new System.Collections.Generic.List<int>();
            System.Collections.Generic.Dictionary<int, int> currentCols = new System.Collections.Generic.Dictionary<int, int>();

            for (int i = 0; i < this._columns.Count; ++i)
            {
                // Maps each current column ID to its position. Dictionary.Add throws if _columns
                // holds the same ID twice.
                currentCols.Add(this._columns[i], i);
            }

            for (int i = 0; i < cols.Length; ++i)
            {
                newColumns.Add(cols[i]);
                // Example: old columns 7, 9 and new columns 9, 4, 7 give indirection 1, 0, 0, so a
                // font row f7, f9 becomes f9, f7, f7.
                if (currentCols.ContainsKey(cols[i]))
                    indirection.Add(currentCols[cols[i]]);
                else
                    indirection.Add(0);
            }

            // For an empty cols array, one slot is kept so that each font row still holds one font
            // although _columns becomes empty.
            if (indirection.Count == 0 && this._fonts[0].Length > 0) indirection.Add(0);

            this._columns = new System.Collections.Generic.List<int>(newColumns);

            // Every font row is rebuilt, not only row 0, so all rows keep one font per column.
            for (int iLine = 0; iLine < this._fonts.Count; ++iLine)
            {
                FontDescription[] old = this._fonts[iLine];
                FontDescription[] _new = new FontDescription[indirection.Count];
                for (int i = 0; i < indirection.Count; ++i)
                {
                    _new[i] = old[indirection[i]];
                }
                this._fonts[iLine] = _new;
            }
        
            // The after-change event is fired only once the columns and fonts are consistent
            // again.
            EventHub.FireEvent(ta, this, EventHub.EventType.LabelColumnsChanged, true);
        }

        /// <summary>
        /// Computes the four pixel corners of the rotated text box of object objIdx's label. It
        /// returns null when there is no map layer, no column resolves, the object is deleted or
        /// grouped, or the active renderer disallows its label.
        /// </summary>
        private System.Drawing.Point[] GetBoundingPolygon(int objIdx, IMapItem skinItem, LayoutDisplayContext ldc)
        {
            // this operation requires a full functional map layer
            if (this._mapLayer == null) return null;

            // A 5 by 5 bitmap supplies the Graphics that the DrawManager measures with; the
            // manager, graphics and bitmap are disposed in the finally block.
            System.Drawing.Bitmap b = new System.Drawing.Bitmap(5, 5, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(b);

            SymeLor.GeoMarketing.LowLevelBackend.CacheManager c = Backend.CacheManager;
            SymeLor.GeoMarketing.LowLevelBackend.DrawManager dmgr = new SymeLor.GeoMarketing.LowLevelBackend.DrawManager(g, ldc, c);
            IMap gm = skinItem.Map;
            // The DrawManager takes the map's transformation, projection and central point, so its
            // measurements match the map's coordinate setup.
            dmgr.Transformation = gm.Transformation;
            dmgr.Projection = gm.Projection;
            dmgr.ReferencePoint = gm.CentralPoint;
            dmgr.SkinItem = skinItem;

            try
            {
                // Read locks on the owner and the layer are taken before columns, records and
                // centroids are read.
                this._owner.ReadLock();
                this._layer.ReadLock();

                TestRealloc(false);

                // Unresolved column IDs are kept as null placeholders so positions stay aligned
                // with _columns, while columnCount counts only the resolved ones.
                List<Column> columns = new List<Column>();
                int columnCount = 0;
                foreach (int columnID in this._columns)
                {
                    Column col = (Column)this._layer.GetColumnByID(columnID);

                    if (col != null)
                    {
                        columns.Add(col);
                        ++columnCount;
                    }
                    else
                    {
                        columns.Add(null);
                    }
                }

                if (columnCount == 0) return null;

                RGX_LabelRendererRecord lrr = new RGX_LabelRendererRecord();

                if (this._layer.IsDeletedOrGrouped_Impl(objIdx)) return null;
                // Unlike the other overload, this passes true as ReadLRR's second argument.
                lrr = ReadLRR(objIdx, true);
                IBackendRenderer renderer = (IBackendRenderer)this._mapLayer.ActiveRenderer;
                // The active renderer can veto the label for this object, in which case there is
                // no box to measure.
                if (!renderer.AllowLabel(objIdx)) return null;

                System.Drawing.Point centroid = _layer.GetGeoObjectCentroid_Unsorted_Impl(objIdx);
                System.Drawing.Point anchor;
                ContentAlignment outerAlignment;

                // Aligned labels use their stored outer alignment around the centroid.
                // GetAnchorPoint may change outerAlignment through ref, and the changed value is
                // later used for measuring.
                if (lrr.LabelPositionType == (int)LabelPositionType.Aligned)
                {
                    outerAlignment = Tools.FromByteCode(lrr.OuterAlignment);
                    anchor = renderer.GetAnchorPoint(objIdx, LabelPositionType.Aligned, centroid,
                                                      ref outerAlignment, skinItem,
                                                      gm.Projection, gm.Transformation, gm.CentralPoint);
                    // The anchor is converted from layout coordinates to clip-box pixels, so the
                    // polygon is returned in pixels.
                    anchor = ldc.FromLayoutToClipBoxPixel(anchor);
                }
                else
                {
                    // Other position types take the stored LabelAnchorPoint added to the centroid
                    // as the anchor, with MiddleCenter alignment, and still ask the renderer for
                    // an Aligned anchor.
                    outerAlignment = System.Drawing.ContentAlignment.MiddleCenter;
                    anchor = renderer.GetAnchorPoint(objIdx, SymeLor.GeoMarketing.Shared.LabelPositionType.Aligned,
                                                      AddPoint(lrr.LabelAnchorPoint, centroid), ref outerAlignment, skinItem,
                                                      gm.Projection, gm.Transformation, gm.CentralPoint);
                    anchor = ldc.FromLayoutToClipBoxPixel(anchor);
                }

                // One text line per resolved column; a null value in a nullable column adds no
                // line, so the label can have fewer lines than columns.
                List<string> strs = new List<string>();
                for (int i = 0; i < columns.Count; i++)
                {
                    Column col = columns[i];
                    if (col != null)
                    {
                        if (col.IsNullable_Impl && col.IsNull_Impl(objIdx))
                        {
                            //not added to strs on purpose
                        }
                        else
                        {
                            switch (col.DisplayMode)
                            {
                                // For these three display modes the text is Prefix, then Format of
                                // the displayed value, then a percent sign, then Suffix; other
                                // modes use GetFormattedValue.
                                case ColumnDisplayMode.Plain:
                                case ColumnDisplayMode.Percent:
                                case ColumnDisplayMode.PercentMinusUnity:
                                    strs.Add(col.Prefix + col.Format(col.GetDisplayedValue(objIdx).Value) + "%" + col.Suffix);
                                    break;
                                default:
                                    strs.Add(col.Prefix + col.GetFormattedValue(objIdx) + col.Suffix);
                                    break;
                            }
                        }
                        // The last line gets a trailing space when it is empty or ends in a
                        // newline, so "" becomes " " and "\n" becomes "\n ". The check looks at
                        // the last line collected so far, even when the current column added none.
                        if (strs.Count > 0 && (string.IsNullOrEmpty(strs[strs.Count - 1]) || strs[strs.Count - 1].EndsWith("\n")))
                        {
                            strs[strs.Count - 1] = strs[strs.Count - 1] + " ";
                        }
                    }
                }

                System.Drawing.Point[] polygon = new System.Drawing.Point[4];
                // get fonts and setup
                float effectiveScale = skinItem.Map.Scale;
                // For a MapMixin, the scale is divided by the background scale factor: a map scale
                // of 10000 with factor 2 gives 5000.
                if (skinItem is MapMixin)
                {
                    effectiveScale /= skinItem.Map.BackgroundScaleFactor;
                }

                // The font row is chosen by the record's FontIndex, and each of its per-column
                // fonts is registered with the DrawManager by position.
                IList<FontDescription[]> fonts = GetFonts((MapItem)skinItem, effectiveScale);
                dmgr.InitFonts(fonts[lrr.FontIndex].Length);
                for (int i = 0; i < fonts[lrr.FontIndex].Length; ++i)
                {
                    dmgr.SetupFont(i, fonts[lrr.FontIndex][i]);
                }
                // Fills polygon with the corners of the text box, rotated by the record's angle
                // around the anchor and placed by outerAlignment.
                dmgr.GetFormattedTextBoundingPolygon(
                    anchor, lrr.Angle, strs.ToArray(), strs.Count,
                    outerAlignment, 0,
                    polygon);

                return polygon;
            }
            finally
            {
                // The finally block runs on every return, including the early null returns inside
                // the try.
                dmgr.Dispose();
                g.Dispose();
                b.Dispose();
            }
        }

        /// <summary>
        /// Like the overload above, but the caller supplies the outer alignment and the anchor is
        /// always computed as Aligned from the centroid, whatever position type the record stores.
        /// The renderer's AllowLabel is not consulted here; the record's font index and angle are
        /// still used.
        /// </summary>
        private System.Drawing.Point[] GetBoundingPolygon(int objIdx, IMapItem skinItem, LayoutDisplayContext ldc, ContentAlignment outerAlignment)
        {
            // this operation requires a full functional map layer
            if (this._mapLayer == null) return null;

            System.Drawing.Bitmap b = new System.Drawing.Bitmap(5, 5, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(b);

            SymeLor.GeoMarketing.LowLevelBackend.CacheManager c = Backend.CacheManager;
            SymeLor.GeoMarketing.LowLevelBackend.DrawManager dmgr = new SymeLor.GeoMarketing.LowLevelBackend.DrawManager(g, ldc, c);
            IMap gm = skinItem.Map;
            dmgr.Transformation = gm.Transformation;
            dmgr.Projection = gm.Projection;
            dmgr.ReferencePoint = gm.CentralPoint;

            try
            {
                this._owner.ReadLock();
                this._layer.ReadLock();

                TestRealloc(false);

                List<Column> columns = new List<Column>();
                int columnCount = 0;
                foreach (int columnID in this._columns)
                {
                    Column col = (Column)this._layer.GetColumnByID(columnID);

                    if (col != null)
                    {
                        columns.Add(col);
                        ++columnCount;
                    }
                    else
                    {
                        columns.Add(null);
                    }
                }

                if (columnCount == 0) return null;

                RGX_LabelRendererRecord lrr = new RGX_LabelRendererRecord();

                if (this._layer.IsDeletedOrGrouped_Impl(objIdx)) return null;
                // Here ReadLRR receives false as its second argument.
                lrr = ReadLRR(objIdx, false);
                IBackendRenderer renderer = (IBackendRenderer)this._mapLayer.ActiveRenderer;

                System.Drawing.Point centroid = _layer.GetGeoObjectCentroid_Unsorted_Impl(objIdx);
                System.Drawing.Point anchor;
                // The alignment is copied into a local because GetAnchorPoint may adjust it
                // through ref, and the adjusted value is what the text is measured with.
                ContentAlignment outerAlignmentLocal = outerAlignment;
                anchor = renderer.GetAnchorPoint(objIdx, LabelPositionType.Aligned, centroid,
                                                    ref outerAlignmentLocal, skinItem,
                                                    gm.Projection, gm.Transformation, gm.CentralPoint);
                anchor = ldc.FromLayoutToClipBoxPixel(anchor);

                // Label lines are built exactly as in the overload above: null values are skipped,
                // and an empty or newline-ending last line gets a trailing space.
                List<string> strs = new List<string>();
                for (int i = 0; i < columns.Count; i++)
                {
                    Column col = columns[i];
                    if (col != null)
                    {
                        if (col.IsNullable_Impl && col.IsNull_Impl(objIdx))
                        {
                            //not added to strs on purpose
                        }
                        else
                        {
                            switch (col.DisplayMode)
                            {
                                case ColumnDisplayMode.Plain:
                                case ColumnDisplayMode.Percent:
                                case ColumnDisplayMode.PercentMinusUnity:
                                    strs.Add(col.Prefix + col.Format(col.GetDisplayedValue(objIdx).Value) + "%" + col.Suffix);
                                    break;
                                default:
                                    strs.Add(col.Prefix + col.GetFormattedValue(objIdx) + col.Suffix);
                                    break;
                            }
                        }
                        if (strs.Count > 0 && (string.IsNullOrEmpty(strs[strs.Count - 1]) || strs[strs.Count - 1].EndsWith("\n")))
                        {
                            strs[strs.Count - 1] = strs[strs.Count - 1] + " ";
                        }
                    }
                }

                System.Drawing.Point[] polygon = new System.Drawing.Point[4];
                // get fonts and setup
                float effectiveScale = skinItem.Map.Scale;
                // The same MapMixin scale adjustment as above, so skin fonts are chosen for the
                // effective scale.
                if (skinItem is MapMixin)
                {
                    effectiveScale /= skinItem.Map.BackgroundScaleFactor;
                }

                IList<FontDescription[]> fonts = GetFonts((MapItem)skinItem, effectiveScale);
                // The DrawManager gets one font slot per column from the row selected by the
                // record's FontIndex.
                dmgr.InitFonts(fonts[lrr.FontIndex].Length);
                for (int i = 0; i < fonts[lrr.FontIndex].Length; ++i)
                {
                    dmgr.SetupFont(i, fonts[lrr.FontIndex][i]);
                }

                // The box is measured with the adjusted local alignment rather than the alignment
                // parameter itself.
                dmgr.GetFormattedTextBoundingPolygon(
                    anchor, lrr.Angle, strs.ToArray(), strs.Count,
                    outerAlignmentLocal, 0,
                    polygon);

                return polygon;
            }
            finally
            {
                // Disposal mirrors the other overload and also covers its early null returns.
                dmgr.Dispose();
                g.Dispose();
                b.Dispose();
            }
        }
    }
}
