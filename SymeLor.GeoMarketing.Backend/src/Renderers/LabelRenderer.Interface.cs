using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.XPath;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend.Renderers
{
    /// <summary>
    /// The fixed part of a stored label renderer: counts of the column, font and pen lists that
    /// follow it, the offset of the block of label records (one RGX_LabelRendererRecord per
    /// object after a block header), the last used font and pen and the flags
    /// (LabelRendererFlags) that tell which optional values follow.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    internal struct RGX_LabelRenderer
    {
        [FieldOffset(0)]
        public int ColumnCount;
        [FieldOffset(4)]
        public int FontCount;
        [FieldOffset(8)]
        public int PenCount;
        [FieldOffset(12)]
        public long DataBlockOffset;
        [FieldOffset(20)]
        public int LastFontUsed;
        [FieldOffset(24)]
        public int LastPenUsed;
        [FieldOffset(28)]
        public byte Flags;

        /// <summary>
        /// Writes the raw bytes of the record, sizeof(RGX_LabelRenderer) in total.
        /// </summary>
        public unsafe void WriteTo(BinaryWriter bw)
        {
            fixed (RGX_LabelRenderer* p = &this)
            {
                byte* b = (byte*)p;
                for (int i = 0; i < sizeof(RGX_LabelRenderer); i++)
                    bw.Write(b[i]);
            }
        }

        public static unsafe RGX_LabelRenderer ReadFrom(BinaryReader br)
        {
            RGX_LabelRenderer r = new RGX_LabelRenderer();
            byte* b = (byte*)&r;
            for (int i = 0; i < sizeof(RGX_LabelRenderer); i++)
                b[i] = br.ReadByte();
            return r;
        }
    }

    /// <summary>
    /// The objects a label setting applies to, given in place of an object key: the selected
    /// objects, all objects or the objects not selected.
    /// </summary>
    internal static class PropertyEditor
    {
        internal enum LabelObject
        {
            UNSELECTED = -4,
            ALL = -3,
            SELECTED = -2
        }
    }

    /// <summary>
    /// One straight piece of a line a label is laid along: its direction (dx, dy) and its length.
    /// </summary>
    internal struct PathSegmentDescription
    {
        public double dx;
        public double dy;
        public double Length;
    }

    /// <summary>
    /// The members of the label renderer that belong to the renderer interfaces: undo state,
    /// export and import of the label record block, XML, fixation and the parts of the renderer
    /// contract a label renderer has no use for (it shows no legend and no objects of its own).
    /// </summary>
    public partial class LabelRenderer
    {
        /// <summary>
        /// The fonts and pens an export writes. Label records keep their font and pen indices, so
        /// all fonts and pens are written.
        /// </summary>
        private class ExportHints
        {
            public Dictionary<int, bool> usedFonts = new Dictionary<int, bool>();
            public Dictionary<int, bool> usedPens = new Dictionary<int, bool>();
        }

        /// <summary>
        /// Changes the position of one object's label, of all labels (-3) or of the selected ones
        /// (-2); only the parts named in flags are taken from the given position.
        /// </summary>
        private void SetPosition(int unsortedIndex, LabelPosition position, LabelPosition.UpdateFlags flags, Transaction ta)
        {
            List<int> indices = new List<int>();
            if (unsortedIndex == -3 || unsortedIndex == -2)
            {
                UserLayerView ulv = (UserLayerView)_layer.CurrentUserView;
                for (int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i)
                {
                    if (_layer.IsDeletedOrGrouped_Impl(i))
                        continue;
                    if (unsortedIndex == -2 && !ulv.IsSelected_Unsorted(i))
                        continue;
                    indices.Add(i);
                }
            }
            else
            {
                indices.Add(unsortedIndex);
            }
            foreach (int i in indices)
            {
                LabelPosition current = GetPosition(i);
                if ((flags & LabelPosition.UpdateFlags.Visibility) != 0) current.Visibility = position.Visibility;
                if ((flags & LabelPosition.UpdateFlags.PositionType) != 0)
                {
                    current.PositionType = position.PositionType;
                    current.LabelAnchor = position.LabelAnchor;
                }
                if ((flags & LabelPosition.UpdateFlags.OuterAlignment) != 0) current.OuterAlignment = position.OuterAlignment;
                if ((flags & LabelPosition.UpdateFlags.Angle) != 0) current.Angle = position.Angle;
                if ((flags & LabelPosition.UpdateFlags.InnerAlignment) != 0) current.InnerAlignment = position.InnerAlignment;
                SetPosition(i, current, ta);
            }
        }

        public void Dispose()
        {
            if (_disposed)
                return;
            DeregisterEvents();
            _disposed = true;
        }

        internal bool IsDisposed
        {
            get { return _disposed; }
        }

        #region Undo

        private class Memento : IMemento
        {
            public int[] Columns;
            public FontDescription[][] Fonts;
            public PenDescription[] Pens;
            public long DataOffset;
            public int LastFontUsed;
            public int LastPenUsed;
            public LabelVisibility LastVisibility;
            public bool OverlapControl;
            public int MinimumLabelDistance;
            public bool NoAutoOverlap;
            public RECTANGLE MaximumLabelOffset;

            public int MemorySize
            {
                get { return 128 + 4 * Columns.Length + 96 * Pens.Length + 96 * Fonts.Length; }
            }
        }

        public IMemento CreateMemento()
        {
            Memento m = new Memento();
            m.Columns = _columns.ToArray();
            m.Fonts = new FontDescription[_fonts.Count][];
            for (int i = 0; i < _fonts.Count; i++)
                m.Fonts[i] = (FontDescription[])_fonts[i].Clone();
            m.Pens = _pens.ToArray();
            m.DataOffset = _dataOffset;
            m.LastFontUsed = _lastFontUsed;
            m.LastPenUsed = _lastPenUsed;
            m.LastVisibility = _lastVisibility;
            m.OverlapControl = _overlapControl;
            m.MinimumLabelDistance = _minimumLabelDistance;
            m.NoAutoOverlap = _noAutoOverlap;
            m.MaximumLabelOffset = _maximumLabelOffset;
            return m;
        }

        /// <summary>
        /// The column events are registered anew, since the restored columns may differ; a layer's own
        /// renderer (no map layer) listens to nothing, as InitDependencies registers only map layers' renderers.
        /// </summary>
        public void RestoreState(IMemento memento)
        {
            Memento m = (Memento)memento;
            DeregisterEvents();
            _columns = new List<int>(m.Columns);
            _fonts = new List<FontDescription[]>(m.Fonts);
            _pens = new List<PenDescription>(m.Pens);
            _dataOffset = m.DataOffset;
            _lastFontUsed = m.LastFontUsed;
            _lastPenUsed = m.LastPenUsed;
            _lastVisibility = m.LastVisibility;
            _overlapControl = m.OverlapControl;
            _minimumLabelDistance = m.MinimumLabelDistance;
            _noAutoOverlap = m.NoAutoOverlap;
            _maximumLabelOffset = m.MaximumLabelOffset;
            if (_mapLayer != null)
                RegisterEvents();
        }

        /// <summary>
        /// The label record block is the only block saved raw for undo (block code 0).
        /// </summary>
        public long GetBaseOffset(int blockCode)
        {
            if (blockCode == BLOCKCODE_DATA)
                return _dataOffset;
            throw new ArgumentException();
        }

        public void GetUndoReferenceCountChanges(IMemento memento, Dictionary<string, int> changes)
        {
        }

        #endregion

        #region Renderer contract without use for labels

        public bool AdjustLegendAutomatically
        {
            get { return false; }
            set { }
        }

        public bool ShowLegendObjectCount
        {
            get { return false; }
            set { }
        }

        public string LegendTitle
        {
            get { return string.Empty; }
            set { }
        }

        public string LegendSubtitle
        {
            get { return string.Empty; }
            set { }
        }

        public int LegendColumns
        {
            get { return 1; }
            set { }
        }

        /// <summary>
        /// Labels have no legend entry.
        /// </summary>
        public MapLegendBlock GetLegendBlock(MapItem skinItem, float effectiveScale)
        {
            return null;
        }

        public bool LegendUpdate()
        {
            return false;
        }

        public ILayer ReferencedLayer
        {
            get { return _layer; }
        }

        public bool SupportsAttributeQuery
        {
            get { return false; }
        }

        public bool UsesIndividualBrushes
        {
            get { return false; }
        }

        public bool UsesIndividualPens
        {
            get { return false; }
        }

        public bool UsesIndividualSymbols
        {
            get { return false; }
        }

        /// <summary>
        /// The label renderer does not suppress labels itself.
        /// </summary>
        public bool AllowLabel(int unsortedIndex)
        {
            return true;
        }

        /// <summary>
        /// A label renderer draws no objects, so the anchor is the given label point.
        /// </summary>
        public Point GetAnchorPoint(int unsortedObjectIndex, LabelPositionType lpt, Point labelPoint, ref ContentAlignment alignment,
                                    IMapItem skinItem, IProjection projection, Transformation transformation, Point mapCentralPoint)
        {
            return labelPoint;
        }

        /// <summary>
        /// The labels of the chosen objects (all, the selected ones or those with the given keys)
        /// in layout coordinates.
        /// </summary>
        public RectF GetFitRectangle(bool onlySelected, IMapItem skinItem, UserLayerView ulv, int[] keyList)
        {
            RectF result = new RectF(float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity);
            Map map = skinItem.Map as Map;
            if (map == null)
                return result;
            List<Column> usedColumns = new List<Column>();
            foreach (int id in _columns)
                usedColumns.Add(_layer.GetColumnByID(id) as Column);
            int[] sorted = null;
            if (keyList != null)
            {
                sorted = (int[])keyList.Clone();
                Array.Sort(sorted);
            }
            for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++)
            {
                if (_layer.IsDeletedOrGrouped_Impl(i))
                    continue;
                if (onlySelected && !ulv.IsSelected_Unsorted(i))
                    continue;
                if (sorted != null && Array.BinarySearch(sorted, _layer.UnsortedIndexToKey_Impl(i)) < 0)
                    continue;
                RectF box = GetLayoutBoundingBox(i, skinItem, map.Projection, map.Transformation, map.CentralPoint, usedColumns);
                if (box.Left <= box.Right)
                    result = result.CombineL(box);
            }
            return result;
        }

        public bool SupportsRectangle
        {
            get { return false; }
        }

        public RectF GetLayoutRectangle(int objectIndex, IMapItem skinItem)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Converts a label point from layout back to geo coordinates.
        /// </summary>
        public Point UnprojectLabelPoint(int unsortedIndex, Point labelPoint, IProjection projection, Transformation transformation)
        {
            bool fatalError;
            return Map.LayoutToGeo(projection, transformation, labelPoint, out fatalError);
        }

        public void UpdateReferences()
        {
        }

        public ushort GetMinimumVersion(bool keepLow)
        {
            return 256;
        }

        /// <summary>
        /// Fonts hold no resources.
        /// </summary>
        public void GetUsedResources(Dictionary<string, bool> usedResourceKeys)
        {
        }

        #endregion

        #region Fixation

        /// <summary>
        /// Changes the fixation of the line pens and the fonts between layout and map sizes; the
        /// size is converted so that the labels keep their present size on the map.
        /// </summary>
        public void AdjustFixation(bool pensAreLayout, bool symbolsAreLayout, bool fontsAreLayout, Transaction ta)
        {
            if (_mapLayer == null)
                return;
            Map map = (Map)_mapLayer.Map;
            for (int i = 0; i < _pens.Count; i++)
            {
                PenDescription pen = _pens[i];
                SizeFixationType target = pensAreLayout ? SizeFixationType.Layout : SizeFixationType.Geo;
                if (pen.Fixation == target)
                    continue;
                ta.SaveObjectMemento(this);
                if (pensAreLayout)
                {
                    pen.Size = (float)map.GeoToLayout(pen.Size);
                }
                else
                {
                    pen.MinSize = Math.Min(pen.MinSize, pen.Size);
                    pen.MaxSize = Math.Max(pen.MaxSize, pen.Size);
                    pen.Size = (float)map.LayoutToGeo(pen.Size);
                }
                pen.Fixation = target;
                _pens[i] = pen;
            }
            for (int i = 0; i < _fonts.Count; i++)
            {
                for (int j = 0; j < _fonts[i].Length; j++)
                {
                    FontDescription font = _fonts[i][j];
                    SizeFixationType target = fontsAreLayout ? SizeFixationType.Layout : SizeFixationType.Geo;
                    if (font.Fixation == target)
                        continue;
                    ta.SaveObjectMemento(this);
                    if (fontsAreLayout)
                    {
                        font.Size = (float)map.GeoToLayout(font.Size);
                    }
                    else
                    {
                        font.MinSize = Math.Min(font.MinSize, font.Size);
                        font.MaxSize = Math.Max(font.MaxSize, font.Size);
                        font.Size = (float)map.LayoutToGeo(font.Size);
                    }
                    font.Fixation = target;
                    _fonts[i][j] = font;
                }
            }
        }

        #endregion

        #region Export & import

        public void ExportResources(Stream destination, ObjectOrderDictionary exportedKeyTable, out object exportHints, List<IProjectMember> exportedMembers)
        {
            ExportHints hints = new ExportHints();
            for (int i = 0; i < _fonts.Count; i++)
                hints.usedFonts[i] = true;
            for (int i = 0; i < _pens.Count; i++)
                hints.usedPens[i] = true;
            exportHints = hints;
        }

        /// <summary>
        /// Writes the label records in the order of the exported objects; objects without a
        /// record get a blank one (object key -1), which reads as the default label.
        /// </summary>
        public unsafe void ExportBlocks(Stream destination, IList<ImportObjectDescription> objectOrder, object exportHints)
        {
            TestRealloc(false);
            if (_dataOffset >= 0)
                _owner.Project.ExportBlock(destination, objectOrder, sizeof(RGX_LabelRendererRecord), _dataOffset, true, 0xFF, Owner.Key);
        }

        /// <summary>
        /// Gives the copy a block of its own with the records in the order of the copied objects.
        /// </summary>
        public unsafe void DuplicateBlocks(IBackendRenderer copiedRenderer, IList<ImportObjectDescription> objectOrder, object exportHints)
        {
            TestRealloc(false);
            LabelRenderer copy = (LabelRenderer)copiedRenderer;
            if (_dataOffset < 0)
                return;
            long size = (long)sizeof(RGX_LabelRendererRecord) * objectOrder.Count + sizeof(RGX_BlockHeader);
            while (size < sizeof(RGX_BlockHeader) + 8) // ExportBlock pads to whole records of at least 8 bytes
                size += sizeof(RGX_LabelRendererRecord);
            copy._dataOffset = copy._owner.Project.AllocateBlock(Tools.GetIntKey(copy._owner.Key), size);
            using (Stream block = new CacheBlockStream((Project)copy._owner.Project, copy._dataOffset, copy.Owner.Key))
            {
                _owner.Project.ExportBlock(block, objectOrder, sizeof(RGX_LabelRendererRecord), _dataOffset, false, 0xFF, Owner.Key);
            }
        }

        /// <summary>
        /// Reads the record block written by ExportBlocks and gives the records the new keys of
        /// their objects.
        /// </summary>
        public void FinishImport(Stream source, Dictionary<int, int> keyRewriteTable)
        {
            if (source == null)
                return;
            if (_dataOffset >= 0)
            {
                _dataOffset = _owner.Project.ImportBlock(source, Tools.GetIntKey(Owner.Key), false);
                RewriteKeys(keyRewriteTable);
            }
        }

        public void FinishImport(Stream source, Dictionary<int, int> keyRewriteTable, XmlElement rendererElement, Queue<XPathNavigator> pathQueue)
        {
            if (source == null)
                return;
            if (_dataOffset >= 0)
            {
                _dataOffset = _owner.Project.ImportXmlDataBlock(rendererElement, "formats", pathQueue, source, Owner.Key);
                RewriteKeys(keyRewriteTable);
            }
        }

        private unsafe void RewriteKeys(Dictionary<int, int> keyRewriteTable)
        {
            if (keyRewriteTable == null || _dataOffset < 0)
                return;
            RGX_LabelRendererRecord r = new RGX_LabelRendererRecord();
            for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++)
            {
                long offset = sizeof(RGX_BlockHeader) + (long)sizeof(RGX_LabelRendererRecord) * i;
                _owner.Project.ReadTo(_dataOffset, offset, &r, sizeof(RGX_LabelRendererRecord), _owner.Key);
                int newKey;
                if (keyRewriteTable.TryGetValue(r.ObjectKey, out newKey))
                {
                    r.ObjectKey = newKey;
                    _owner.Project.WriteFrom(_dataOffset, offset, &r, sizeof(RGX_LabelRendererRecord), _owner.Key);
                }
            }
        }

        /// <summary>
        /// After a reverted import the imported block is freed when the renderer kept none.
        /// </summary>
        public void DestroyUnnecessaryBlocks(Dictionary<string, long> updates)
        {
        }

        #endregion

        #region XML

        /// <summary>
        /// The XML form LoadData(XmlElement) reads: the record block, the settings, the maximum
        /// label offset, the label columns, the fonts of every column ("arrayFont", one font set
        /// after the other) and the pens.
        /// </summary>
        public XmlElement CreateXml(XmlDocument xmlDoc, bool saveBlocks, object exportHints)
        {
            if (saveBlocks)
                WriteBackInternalOffset = 1;
            XmlElement element = xmlDoc.CreateElement("labelRenderer");
            element.SetAttribute("lastFont", XmlTools.Format(_lastFontUsed));
            element.SetAttribute("lastPen", XmlTools.Format(_lastPenUsed));
            element.SetAttribute("lastVisibility", _lastVisibility.ToString());
            element.SetAttribute("globalOverlap", XmlTools.Format(_overlapControl));
            element.SetAttribute("minDistance", XmlTools.Format(_minimumLabelDistance));
            element.SetAttribute("noAutoOverlap", XmlTools.Format(_noAutoOverlap));
            if (_dataOffset >= 0)
            {
                if (saveBlocks)
                    ((Project)_owner.Project).Save(_dataOffset, _owner.Key);
                element.AppendChild(XmlTools.CreateDataBlockElement(xmlDoc, "formats", _dataOffset));
            }
            element.AppendChild(XmlTools.CreateRectangleElement(xmlDoc, "maxOffset", _maximumLabelOffset));
            foreach (int columnId in _columns)
            {
                XmlElement columnRef = xmlDoc.CreateElement("columnRef");
                columnRef.SetAttribute("columnId", XmlTools.Format(columnId));
                element.AppendChild(columnRef);
            }
            foreach (FontDescription[] fontSet in _fonts)
            {
                foreach (FontDescription font in fontSet)
                    element.AppendChild(XmlTools.CreateFontElement(xmlDoc, "arrayFont", font));
            }
            foreach (PenDescription pen in _pens)
                element.AppendChild(XmlTools.CreatePenElement(xmlDoc, "pen", pen));
            return element;
        }

        #endregion
    }
}
