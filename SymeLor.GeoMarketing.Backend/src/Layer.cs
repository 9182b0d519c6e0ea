/*
 * Reads a project layer's metadata from either an XML block or a binary block read through a cache
 * stream, and during import also copies the layer's data blocks from a source stream and stores
 * their new offsets. FinishImport and LoadExtendedData read the same sequence: allocation offsets,
 * a header with counts, flags, projection, bounds and scale bounds, then columns, quickinfo lines,
 * and finally either layout elements or a default and a label renderer. Both set
 * _extendedDataCached, which LoadNow, ActivateFormulas and LoadExtendedData check so cached
 * metadata is not parsed again. LoadExtendedData holds ThreadSync on the layer and uses
 * _extendedLoading to turn away a second load while one is running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using SymeLor.GeoMarketing.Shared;

using SymeLor.GeoMarketing.Interfaces;
using System.IO;
using SymeLor.GeoMarketing.Projections;
using SymeLor.GeoMarketing.Backend.Renderers;
using System.Xml;
using System.Xml.XPath;

namespace SymeLor.GeoMarketing.Backend
{
	#region Layer
	/// <summary>
	/// Stellt eine Datenebene dar.
	/// </summary>
	public partial class Layer : ProjectMember, ILayer
	{
		#region Constructor(s)
        /// <summary>
        /// Creates a layer with no member column and an empty column list; the resource key is
        /// built from key with the same Ebene type that MemberType reports.
        /// </summary>
        public Layer(Project project, int key, string name, ProjectFolder folder, LayerType type, long offset, bool inXml)
            : base(project, SymeLor.GeoMarketing.Shared.Tools.CreateResourceKey(ProjectResourceType.Ebene, key), name, folder, offset, inXml)
        {
            _layerType = type;
            _memberColumn = null;
            _revertedMemberColumn = null;
            _columns = new List<Column>();
            _objectCountHint = 0;
            _isTemporary = false;
        }
        /// <summary>
        /// Takes the project and folder from memberColumn.Layer, so memberColumn must not be null
        /// here, unlike in the constructor it forwards to.
        /// </summary>
        public Layer(int key, string name, Column memberColumn, LayerType type, long offset, bool inXml, bool temporary)
            : this((Project)memberColumn.Layer.Project, key, name, memberColumn, memberColumn.Layer.Folder as ProjectFolder, type, offset, inXml, temporary) { }
        /// <summary>
        /// Links the layer to an optional member column, and only a non-temporary layer also
        /// records that column as its reverted member column.
        /// </summary>
        public Layer(Project project, int key, string name, Column memberColumn, ProjectFolder folder, LayerType type, long offset, bool inXml, bool temporary)
			: base(project, SymeLor.GeoMarketing.Shared.Tools.CreateResourceKey(ProjectResourceType.Ebene, key), name, folder, offset, inXml)
		{
			_layerType = type;
			_memberColumn = memberColumn;
			if (_memberColumn != null)
            {
                // The current transaction is passed on only when it exists and can use write
                // locks; in every other case SetOwnerLayer gets null.
                _memberColumn.SetOwnerLayer(this, Backend.CurrentTransaction != null && Backend.CurrentTransaction.CanUseWriteLocks ? Backend.CurrentTransaction : null);
            }
            // A temporary layer leaves the member column's RevertedOwnerLayer untouched and keeps
            // no reverted column.
            if (temporary)
            {
                _revertedMemberColumn = null;
            }
            else
            {
                _revertedMemberColumn = memberColumn;
                if (memberColumn != null)
                {
                    _revertedMemberColumn.RevertedOwnerLayer = this;
                }
            }
			_columns = new List<Column>();
            _objectCountHint = 0;

            _isTemporary = temporary;

			this._lock = null; // kein extra Lock erforderlich
		}
		#endregion

		#region Properties
		/// <summary>
		/// Liefert den Typ if the layer element.
		/// </summary>
		public override SymeLor.GeoMarketing.Shared.ProjectResourceType MemberType
		{
			get
			{
				return ProjectResourceType.Ebene;
			}
		}
		#endregion

		#region Internal methods
		/// <summary>
		/// Fills the layer's metadata while importing a project and, when source is not null,
		/// copies each present data block from source and replaces its stored offset with the
		/// offset returned by the import. A null source only parses the metadata and keeps the
		/// stored offsets. If progressCallback returns true after a step, the import stops with
		/// TransactionCancelledException. Owner columns found along the way are pushed onto
		/// ownerCols when it is given.
		/// </summary>
		internal unsafe void FinishImport(System.IO.Stream source, Dictionary<int, int> keyRewriteTable, ProgressUpdateCallback progressCallback, Stack<Column> ownerCols)
		{
			if (StoredInXml)
			{
                // Marked as cached before parsing, so a later LoadExtendedData returns at once
                // instead of reading the stored block over the imported state.
                _extendedDataCached = true;
				// XML-Layerdaten
				System.Xml.XmlDocument xml = _project.LoadXmlBlock(_dataOffset, _key);
				XmlElement layerXml = (XmlElement) xml.SelectSingleNode("layer");

				// Missing attributes fall back to defaults: type Symbole, object counts 0,
				// segmented and tiles false.
				_layerType = XmlTools.ParseEnumAttribute<LayerType>(layerXml, "type", LayerType.Symbole);
				_physicalObjectCount = XmlTools.ParseIntAttribute(layerXml, "physicalCount", 0);
				_logicalObjectCount = XmlTools.ParseIntAttribute(layerXml, "logicalCount", 0);
				_defaultProjection = _project.Backend.CreateProjection(XmlTools.ConvertProjectionCode(layerXml.GetAttribute("defaultProjection")));
				_segmented = XmlTools.ParseBooleanAttribute(layerXml, "segmented", false);
				// Every XML-loaded layer starts with GeoFixed; each of the three optional
				// attributes that is true adds its layout flag, so pensFixed="true" alone yields
				// GeoFixed plus PensLayoutFixed.
				_fixFlags = SymeLor.GeoMarketing.Backend.FixFlags.GeoFixed;
                if (XmlTools.ParseBooleanAttribute(layerXml, "pensFixed", false))
                {
                    _fixFlags |= SymeLor.GeoMarketing.Backend.FixFlags.PensLayoutFixed;
                }
                if (XmlTools.ParseBooleanAttribute(layerXml, "symbolsFixed", false))
                {
                    _fixFlags |= SymeLor.GeoMarketing.Backend.FixFlags.SymbolsLayoutFixed;
                }
                if (XmlTools.ParseBooleanAttribute(layerXml, "fontsFixed", false))
                {
                    _fixFlags |= SymeLor.GeoMarketing.Backend.FixFlags.FontsLayoutFixed;
                }
				_useTiles = XmlTools.ParseBooleanAttribute(layerXml, "useTiles", false);
				_segmentPointCount = XmlTools.ParseIntAttribute(layerXml, "segmentPointCount", 0);
				_boundingBox = XmlTools.ParseBBoxElement((XmlElement) layerXml.SelectSingleNode("bbox"));
				_projectedBoundingBox = XmlTools.ParseRectFElement((XmlElement) layerXml.SelectSingleNode("rectangle"));
				_defaultScaleBounds = XmlTools.ParseScaleBoundsElement((XmlElement) layerXml.SelectSingleNode("scaleBounds"));
				
				// Quickinfo-Konfiguration
				List<QuickinfoLine> defaultQuickinfo = new List<QuickinfoLine>();
				foreach (XmlElement el in layerXml.SelectNodes("quickinfo/quickinfoLine"))
				{
					QuickinfoLine qil = new QuickinfoLine();
					// A missing columnId becomes -1 and missing prefix or suffix become empty
					// strings.
					qil.ColumnID = XmlTools.ParseIntAttribute(el, "columnId", -1);
					qil.Prefix = XmlTools.GetStringAttribute(el, "prefix", "");
					qil.Suffix = XmlTools.GetStringAttribute(el, "suffix", "");
                    defaultQuickinfo.Add(qil);
				}
				_defaultQuickinfo = defaultQuickinfo.ToArray();

                // This one queue is handed to every block import, column and renderer below, so
                // they share it in the order these calls are made.
                Queue<XPathNavigator> dataReferences = XmlTools.GetDataOffsetReferences(xml);
                if (source != null)
                {
				// The same source stream is used for each block, so the order of these calls
				// decides which incoming data each offset receives.
				_allocData.GeoDataOffset = _project.ImportXmlDataBlock(layerXml, "geoData", dataReferences, source, _key);
				_allocData.GeoIndexOffset = _project.ImportXmlDataBlock(layerXml, "geoIndex", dataReferences, source, _key);
				_allocData.GeoPointerListOffset = _project.ImportXmlDataBlock(layerXml, "geoPointers", dataReferences, source, _key);
				_allocData.SegmentDataOffset = _project.ImportXmlDataBlock(layerXml, "segmentData", dataReferences, source, _key);
				
				_allocData.ObjectKeyOffset = _project.ImportXmlDataBlock(layerXml, "objectKeys", dataReferences, source, _key);
				_allocData.ObjectKeyIndexOffset = _project.ImportXmlDataBlock(layerXml, "objectKeyIndex", dataReferences, source, _key);
				_allocData.SortIndexOffset = _project.ImportXmlDataBlock(layerXml, "sortIndex", dataReferences, source, _key);
				_allocData.SortOrderOffset = _project.ImportXmlDataBlock(layerXml, "sortOrder", dataReferences, source, _key);
				_allocData.MapAnchorsOffset = _project.ImportXmlDataBlock(layerXml, "mapAnchors", dataReferences, source, _key);
				_allocData.HiddenObjectsOffset = _project.ImportXmlDataBlock(layerXml, "hiddenObjects", dataReferences, source, _key);
				_allocData.DistanceMatrixOffset = _project.ImportXmlDataBlock(layerXml, "distanceMatrix", dataReferences, source, _key);
                // The two aggregation cell offsets are set only on this XML path; otherwise they
                // keep their initial value of -1.
                _aggregationCellOffset = _project.ImportXmlDataBlock(layerXml, "aggregationCells", dataReferences, source, _key);
                _aggregationCellRefOffset = _project.ImportXmlDataBlock(layerXml, "aggregationCellRefs", dataReferences, source, _key);
                }
                // Columns from an earlier load are deregistered from EventHub before the list is
                // cleared, so the replaced Column objects no longer stay registered as listeners.
                foreach (Column col in _columns)
                {
                    EventHub.DeregisterAllForListener(col);
                }
                _columns.Clear();
                Stack<Column> ownerColumns = new Stack<Column>();
				foreach (XmlElement columnXml in layerXml.SelectNodes("column")) {
					Column column = new Column(this, columnXml);
                    // Each column may push owner columns onto the local stack while it finishes
                    // its import.
                    column.FinishImport(columnXml, dataReferences, source, ownerColumns);
					_columns.Add(column);
				}
                if (ownerCols != null)
                {
                    // Popping the local stack into ownerCols keeps first-found on top: if A was
                    // pushed before B, B is popped and pushed first, then A, leaving A on top of
                    // ownerCols. With ownerCols null, the collected columns are dropped.
                    while (ownerColumns.Count > 0)
                    {
                        ownerCols.Push(ownerColumns.Pop());
                    }
                }
				if (_layerType == LayerType.Layout)
				{
					// The list is reused when it exists and filled from the element nodes in
					// document order.
					if (_elements == null)
						_elements = new List<LayoutElement>();
					_elements.Clear();
					foreach (XmlElement elementXml in layerXml.SelectNodes("elements/*"))
					{
						_elements.Add(LayoutElement.FinishImport(elementXml, this, null, null, source, keyRewriteTable, progressCallback, dataReferences));
					}
				}
				else
				{
					XmlElement elementXml = (XmlElement) layerXml.SelectSingleNode("defaultRenderer/*");
					// A layer without a defaultRenderer child gets a null renderer; the label
					// renderer follows the same rule.
					if (elementXml == null)
					{
						_defaultRenderer = null;
					}
					else
					{
						_defaultRenderer = RendererFactory.LoadRenderer(this, elementXml);
						_defaultRenderer.FinishImport(source, keyRewriteTable, elementXml, dataReferences);
					}
					elementXml = (XmlElement) layerXml.SelectSingleNode("defaultLabelRenderer/*");
					if (elementXml == null)
					{
						_labelRenderer = null;
					}
					else
					{
						_labelRenderer = RendererFactory.LoadRenderer(this, elementXml);
						_labelRenderer.FinishImport(source, keyRewriteTable, elementXml, dataReferences);
					}
				}
                if (source != null)
                {
				// Count is read again on each pass, so one import block of source is skipped per
				// entry left in dataReferences.
				for (int i = 0; i < dataReferences.Count; i++)
					_project.SkipImportBlock(source);
				}
			}
			else
			{
				// RGX-Layerdaten
				// Metadaten-Block lesen
				using (BinaryReader extendedDataReader = new BinaryReader(new SymeLor.GeoMarketing.Backend.CacheBlockStream(_project, _dataOffset, _key, true))) {
					// As on the XML path, the layer counts as cached from here on, before the rest
					// of the block is read.
					this._extendedDataCached = true;
					// The allocation data comes first in the block; every read below continues
					// from the same reader, so the read order here must match the block's layout.
					this._allocData = RGX_LayerAllocationData.ReadFrom(extendedDataReader);
                    if (source != null)
                    {
					// A negative offset marks a block the layer does not have; it is neither read
					// from source nor changed.
					if (_allocData.GeoDataOffset >= 0)
					{
						_allocData.GeoDataOffset = _project.ImportBlock(source, GeoMarketing.Shared.Tools.GetIntKey(_key), false);
                        if (progressCallback != null)
                        {
                            if (progressCallback.Invoke())
                            {
                                throw new TransactionCancelledException();
                            }
                        }
					}
					if (_allocData.GeoIndexOffset >= 0)
					{
						_allocData.GeoIndexOffset = _project.ImportBlock(source, GeoMarketing.Shared.Tools.GetIntKey(_key), false);
                        if (progressCallback != null)
                        {
                            if (progressCallback.Invoke())
                            {
                                throw new TransactionCancelledException();
                            }
                        }
					}
					if (_allocData.GeoPointerListOffset >= 0)
					{
						_allocData.GeoPointerListOffset = _project.ImportBlock(source, GeoMarketing.Shared.Tools.GetIntKey(_key), false);
                        if (progressCallback != null)
                        {
                            if (progressCallback.Invoke())
                            {
                                throw new TransactionCancelledException();
                            }
                        }
					}
					if (_allocData.SegmentDataOffset >= 0)
					{
						_allocData.SegmentDataOffset = _project.ImportBlock(source, GeoMarketing.Shared.Tools.GetIntKey(_key), false);
                        if (progressCallback != null)
                        {
                            if (progressCallback.Invoke())
                            {
                                throw new TransactionCancelledException();
                            }
                        }
					}
					if (_allocData.ObjectKeyOffset >= 0)
					{
						_allocData.ObjectKeyOffset = _project.ImportBlock(source, GeoMarketing.Shared.Tools.GetIntKey(_key), false);
                        if (progressCallback != null)
                        {
                            if (progressCallback.Invoke())
                            {
                                throw new TransactionCancelledException();
                            }
                        }
					}
					if (_allocData.ObjectKeyIndexOffset >= 0)
					{
						_allocData.ObjectKeyIndexOffset = _project.ImportBlock(source, GeoMarketing.Shared.Tools.GetIntKey(_key), false);
                        if (progressCallback != null)
                        {
                            if (progressCallback.Invoke())
                            {
                                throw new TransactionCancelledException();
                            }
                        }
					}
					if (_allocData.SortIndexOffset >= 0)
					{
						_allocData.SortIndexOffset = _project.ImportBlock(source, GeoMarketing.Shared.Tools.GetIntKey(_key), false);
                        if (progressCallback != null)
                        {
                            if (progressCallback.Invoke())
                            {
                                throw new TransactionCancelledException();
                            }
                        }
					}
					if (_allocData.SortOrderOffset >= 0)
					{
						_allocData.SortOrderOffset = _project.ImportBlock(source, GeoMarketing.Shared.Tools.GetIntKey(_key), false);
                        if (progressCallback != null)
                        {
                            if (progressCallback.Invoke())
                            {
                                throw new TransactionCancelledException();
                            }
                        }
					}
					if (_allocData.MapAnchorsOffset >= 0)
					{
						_allocData.MapAnchorsOffset = _project.ImportBlock(source, GeoMarketing.Shared.Tools.GetIntKey(_key), false);
                        if (progressCallback != null)
                        {
                            if (progressCallback.Invoke())
                            {
                                throw new TransactionCancelledException();
                            }
                        }
					}
					if (_allocData.HiddenObjectsOffset >= 0)
					{
						_allocData.HiddenObjectsOffset = _project.ImportBlock(source, GeoMarketing.Shared.Tools.GetIntKey(_key), false);
                        if (progressCallback != null)
                        {
                            if (progressCallback.Invoke())
                            {
                                throw new TransactionCancelledException();
                            }
                        }
					}
					if (_allocData.DistanceMatrixOffset >= 0)
					{
						_allocData.DistanceMatrixOffset = _project.ImportBlock(source, GeoMarketing.Shared.Tools.GetIntKey(_key), false);
                        if (progressCallback != null)
                        {
                            if (progressCallback.Invoke())
                            {
                                throw new TransactionCancelledException();
                            }
                        }
					}
                    }
					// Layer-Header lesen
					RGX_LayerVariableDescription layerHeader = RGX_LayerVariableDescription.ReadFrom(extendedDataReader);
					this._physicalObjectCount = layerHeader.PhysicalObjectCount;
					this._logicalObjectCount = layerHeader.LogicalObjectCount;
					// Bit 0 of Flags is segmented and bit 1 tiles; the shift by 2 moves the
					// remaining bits into FixFlags. Example: Flags = 22 (binary 10110) gives
					// segmented false, tiles true and FixFlags value 5.
					this._useTiles = ((layerHeader.Flags & Layer.FLAG_USETILES) != 0);
					this._segmented = ((layerHeader.Flags & Layer.FLAG_SEGMENTED) != 0);
					this._fixFlags = (FixFlags)(layerHeader.Flags >> 2);
					this._segmentPointCount = layerHeader.SegmentPointCount;
					unsafe
					{
						// 19.1.4 Layer-Projektion
						this._defaultProjection = _project.Backend.CreateProjection(&layerHeader._DefaultProjectionStart);
					}
					// 19.1.5 Bounds laden
					this._boundingBox = layerHeader.BoundingBox.ToBoundingBox();
					this._projectedBoundingBox = layerHeader.ProjectedBoundingBox;
					// 19.1.6 Default-Scalebounds laden
					this._defaultScaleBounds = new VisibilityScaleBounds();
					this._defaultScaleBounds.MinimumObjectScale = layerHeader.MinObjectScale;
					this._defaultScaleBounds.MaximumObjectScale = layerHeader.MaxObjectScale;
					this._defaultScaleBounds.MinimumLabelScale = layerHeader.MinLabelScale;
					this._defaultScaleBounds.MaximumLabelScale = layerHeader.MaxLabelScale;
					// The hint never shrinks here: hint 0 with 120 physical objects gives 120,
					// while hint 200 with 120 stays 200.
					this._objectCountHint = Math.Max(this._physicalObjectCount, this._objectCountHint);
					
					// 19.1.9 Columns laden
                    foreach (Column col in _columns)
                    {
                        EventHub.DeregisterAllForListener(col);
                    }
                    this._columns.Clear();
					// Each column reads its own description from the shared reader, starting at
					// the current position plus the block header size.
					for (int i = 0; i < layerHeader.ColumnCount; ++i)
					{
						Column column = new Column(this, extendedDataReader, extendedDataReader.BaseStream.Position + sizeof(RGX_BlockHeader));
                        column.FinishImport(source);
						this._columns.Add(column);
                        if (progressCallback != null)
                        {
                            if (progressCallback.Invoke())
                            {
                                throw new TransactionCancelledException();
                            }
                        }
					}
					// Only this layer's own OwnerColumn is reported on the binary path, unlike the
					// per-column collection of the XML path.
					if (ownerCols != null && OwnerColumn != null)
					{
						ownerCols.Push(OwnerColumn as Column);
					}
					// 19.1.12 Quickinfo-Konfiguration laden
					int qiCount = extendedDataReader.ReadInt32();
					_defaultQuickinfo = new QuickinfoLine[qiCount];
					for (int i = 0; i < qiCount; ++i)
					{
						_defaultQuickinfo[i].ColumnID = extendedDataReader.ReadInt32();
						int len = extendedDataReader.ReadInt32();
						_defaultQuickinfo[i].Prefix = System.Text.Encoding.UTF8.GetString(extendedDataReader.ReadBytes(len));
						len = extendedDataReader.ReadInt32();
						_defaultQuickinfo[i].Suffix = System.Text.Encoding.UTF8.GetString(extendedDataReader.ReadBytes(len));
					}
					// 19.1.14 Variablen-orientierte Blöcke Elemente,Symbole,Rahmen,Schriftarten laden:
					if (_layerType == LayerType.Layout)
					{
						_defaultRenderer = null;
						_labelRenderer = null;
						_elements = new List<LayoutElement>();
						// A layout layer stores one element per logical object, read one after
						// another, and has no renderers.
						for (int i = 0; i < _logicalObjectCount; ++i)
						{
							LayoutElement el = LayoutElement.FinishImport(extendedDataReader, this, null, null, (sizeof(RGX_BlockHeader) + extendedDataReader.BaseStream.Position), source, keyRewriteTable, progressCallback);
							_elements.Add(el);
						}
					}
					else
					{	// Default-Renderer und Label-Renderer laden
						// The default renderer is read before the label renderer; either may come
						// back null, which the checks below allow for.
						_defaultRenderer = RendererFactory.LoadRenderer(this, extendedDataReader, (sizeof(RGX_BlockHeader) + extendedDataReader.BaseStream.Position));
						_labelRenderer = RendererFactory.LoadRenderer(this, extendedDataReader, (sizeof(RGX_BlockHeader) + extendedDataReader.BaseStream.Position));
						if (_defaultRenderer != null)
						{
							_defaultRenderer.FinishImport(source, keyRewriteTable);
							if (progressCallback != null)
							{
                                if (progressCallback.Invoke())
								{
									throw new TransactionCancelledException();
								}
							}
						}
						if (_labelRenderer != null)
						{
							_labelRenderer.FinishImport(source, keyRewriteTable);
							if (progressCallback != null)
							{
                                if (progressCallback.Invoke())
								{
									throw new TransactionCancelledException();
								}
							}
						}
						// Non-layout layers keep no element list.
						_elements = null;
					}
				}
			}
		}
		#endregion
		/// <summary>
		/// Makes sure the metadata is loaded, then calls ActivateFormula on every column in list
		/// order.
		/// </summary>
		public void ActivateFormulas()
		{
			if (!this._extendedDataCached)
			{
				LoadExtendedData();
			}
            for (int i = 0; i < _columns.Count; i++)
            {
                _columns[i].ActivateFormula();
            }
		}

        /// <summary>
        /// Loads without activating formulas, then reattaches each column to its owner layer and
        /// has every link target refresh its link sources. When the data is already cached, no
        /// reread happens and only the reconnect steps run.
        /// </summary>
        public void LoadAfterRevert()
        {
            LoadExtendedData(false);
            foreach (Column column in _columns)
            {
                column.ReconnectToOwnerLayer();
                foreach (Column targetColumn in column.GetLinkTargets())
                {
                    targetColumn.RefreshLinkSources();
                }
            }
        }

		/// <summary>
		/// Checks the flag without the lock; LoadExtendedData checks it again under ThreadSync
		/// before reading.
		/// </summary>
		public override void LoadNow()
		{
			if (!this._extendedDataCached) {
				LoadExtendedData();
			}
		}
		private void LoadExtendedData()
		{
			LoadExtendedData(true);
		}
		internal bool Loaded { get { return _extendedDataCached; } }
		/// <summary>
		/// Reads the stored metadata once and caches it, in the same order and layout as
		/// FinishImport but without importing blocks or calling FinishImport on columns and
		/// renderers. On an exception both flags stay unset, so a later call tries the load again.
		/// </summary>
		internal unsafe void LoadExtendedData(bool activateFormulas)
		{
            // ThreadSync on the layer keeps two threads from filling the same fields at once.
            ThreadSync.Enter(this);
            try {
                if (this._extendedDataCached) {
                    return;
                }
                // A second call that reaches this point while a load is still running returns
                // without waiting for the data.
                if (_extendedLoading)
                {
                    return;
                }
                _extendedLoading = true;
                try
                {
                    if (!this.StoredInXml) {
                        // RGX-Layerdaten
                        // Metadaten-Block lesen
                        using (BinaryReader extendedDataReader = new BinaryReader(new SymeLor.GeoMarketing.Backend.CacheBlockStream(this._project, this._dataOffset, this._key, true))) {
                            this._allocData = RGX_LayerAllocationData.ReadFrom(extendedDataReader);
                            RGX_LayerVariableDescription layerHeader = RGX_LayerVariableDescription.ReadFrom(extendedDataReader);
                            this._physicalObjectCount = layerHeader.PhysicalObjectCount;
                            this._logicalObjectCount = layerHeader.LogicalObjectCount;
                            this._useTiles = ((layerHeader.Flags & Layer.FLAG_USETILES) != 0);
                            this._segmented = ((layerHeader.Flags & Layer.FLAG_SEGMENTED) != 0);
                            this._fixFlags = (FixFlags)(layerHeader.Flags >> 2);
                            this._segmentPointCount = layerHeader.SegmentPointCount;
                            unsafe {
                                // 19.1.4 Layer-Projektion
                                this._defaultProjection = _project.Backend.CreateProjection(&layerHeader._DefaultProjectionStart);
                            }
                            // 19.1.5 Bounds laden
                            this._boundingBox = layerHeader.BoundingBox.ToBoundingBox();
                            this._projectedBoundingBox = layerHeader.ProjectedBoundingBox;
                            // 19.1.6 Default-Scalebounds laden
                            this._defaultScaleBounds.MinimumObjectScale = layerHeader.MinObjectScale;
                            this._defaultScaleBounds.MaximumObjectScale = layerHeader.MaxObjectScale;
                            this._defaultScaleBounds.MinimumLabelScale = layerHeader.MinLabelScale;
                            this._defaultScaleBounds.MaximumLabelScale = layerHeader.MaxLabelScale;
                            this._objectCountHint = Math.Max(this._physicalObjectCount, this._objectCountHint);

                            // 19.1.9 Columns laden
                            this._columns.Clear();
                            for (int i = 0; i < layerHeader.ColumnCount; ++i) {
                                Column column = new Column(this, extendedDataReader, extendedDataReader.BaseStream.Position + sizeof(RGX_BlockHeader));
                                this._columns.Add(column);
                            }
                            // 19.1.12 Quickinfo-Konfiguration laden
                            int qiCount = extendedDataReader.ReadInt32();
                            _defaultQuickinfo = new QuickinfoLine[qiCount];
                            for (int i = 0; i < qiCount; ++i) {
                                _defaultQuickinfo[i].ColumnID = extendedDataReader.ReadInt32();
                                int len = extendedDataReader.ReadInt32();
                                _defaultQuickinfo[i].Prefix = System.Text.Encoding.UTF8.GetString(extendedDataReader.ReadBytes(len));
                                len = extendedDataReader.ReadInt32();
                                _defaultQuickinfo[i].Suffix = System.Text.Encoding.UTF8.GetString(extendedDataReader.ReadBytes(len));
                            }
                            // 19.1.14 Variablen-orientierte Blöcke Elemente,Symbole,Rahmen,Schriftarten laden:
                            if (_layerType == LayerType.Layout) {
                                _defaultRenderer = null;
                                _labelRenderer = null;
                                _elements = new List<LayoutElement>();
                                for (int i = 0; i < _logicalObjectCount; ++i) {
                                    _elements.Add(LayoutElement.LoadFrom(extendedDataReader, this, null, null, (sizeof(RGX_BlockHeader) + extendedDataReader.BaseStream.Position)));
                                }
                            } else {	// Default-Renderer und Label-Renderer laden
                                _defaultRenderer = RendererFactory.LoadRenderer(this, extendedDataReader, (sizeof(RGX_BlockHeader) + extendedDataReader.BaseStream.Position));
                                _labelRenderer = RendererFactory.LoadRenderer(this, extendedDataReader, (sizeof(RGX_BlockHeader) + extendedDataReader.BaseStream.Position));
                                _elements = null;
                            }
                        }
                    } else {
                        // XML-stored layers are parsed by InitFromXml instead of the
                        // field-by-field reading above.
                        System.Xml.XmlDocument xml = _project.LoadXmlBlock(_dataOffset, _key);
                        InitFromXml(xml);
                    }
                    this._extendedDataCached = true;
                    // Metadata is loaded only after the flag is set, and formulas are activated
                    // only after that, so columns see a fully loaded layer.
                    LoadMetadata();
                    if (activateFormulas) {
                        for (int i = 0; i < _columns.Count; i++) {
                            _columns[i].ActivateFormula();
                        }
                    }
                }
                finally {
                    // Resetting the flag in finally keeps one failed load from turning away every
                    // later load.
                    _extendedLoading = false;
                }
                this._extendedDataCached = true;
            } finally {
                ThreadSync.Exit(this);
            }
		}
		/// <summary>
		/// Bit masks for the header Flags byte; bits 0 and 1 are read directly, and the bits from 2
		/// up reach FixFlags through the shift.
		/// </summary>
		private const byte FLAG_SEGMENTED = (1 << 0);
		private const byte FLAG_USETILES = (1 << 1);
		private const byte FLAG_PENS_LAYOUT_FIXED = (1 << 2);
		private const byte FLAG_SYMBOLS_LAYOUT_FIXED = (1 << 3);
		private const byte FLAG_FONTS_LAYOUT_FIXED = (1 << 4);
		// Metadatenblöcke
		public const int BLOCKCODE_GEODATA = 0;
		public const int BLOCKCODE_GEOINDEX = 1;
		public const int BLOCKCODE_SEGMENTDATA = 2;
		public const int BLOCKCODE_SORTORDER = 3;
		public const int BLOCKCODE_SORTINDEX = 4;
		public const int BLOCKCODE_GEOPOINTERS = 5;
		public const int BLOCKCODE_OBJECTKEYS = 6;
		public const int BLOCKCODE_OBJECTKEYINDEX = 7;
		public const int BLOCKCODE_MAPANCHORS = 8;
		public const int BLOCKCODE_DISTANCEMATRIX = 9;
		public const int BLOCKCODE_HIDDENOBJECTS = 10;
        public const int BLOCKCODE_AGGREGATIONCELLS = 11;
        public const int BLOCKCODE_AGGREGATIONCELLREFS = 12;

        /// <summary>
        /// Offsets of the layer's data blocks; FinishImport treats a negative offset as a block
        /// that is not there.
        /// </summary>
        RGX_LayerAllocationData _allocData = new RGX_LayerAllocationData();
        long _aggregationCellOffset = -1;
        long _aggregationCellRefOffset = -1;
		LayerType _layerType;
		Column _memberColumn;
        Column _revertedMemberColumn;
		/// <summary>
		/// Lower bound for the object count, raised to the physical count on load but never lowered
		/// there.
		/// </summary>
		int _objectCountHint;
        bool _aggregationCellsSuspended;
        ArrayList _removedObjects = new ArrayList();
        Dictionary<Layer,bool> _changedLinkTargets = new Dictionary<Layer,bool>();

        /// <summary>
        /// True only while LoadExtendedData is reading; it turns away overlapping loads.
        /// </summary>
        bool _extendedLoading;
        bool _reverting;
        int _levelOpenCount;
		const byte WHITE = 0;
		const byte GREY = 1;
		const byte BLACK = 2;

		private const int LOBJ_MAGIC_BYTES = 1245859660;

		int _physicalObjectCount;
		int _logicalObjectCount;
		bool _useTiles;
		bool _segmented;
		int _segmentPointCount;
		IProjection _defaultProjection;
		SymeLor.GeoMarketing.Interfaces.BoundingBox _boundingBox;
		RectF _projectedBoundingBox;
		VisibilityScaleBounds _defaultScaleBounds;
		FixFlags _fixFlags;
		List<LayoutElement> _elements;
		List<Column> _columns;
		IBackendRenderer _defaultRenderer;
		IBackendRenderer _labelRenderer;
        bool _isTemporary;

        QuickinfoLine[] _defaultQuickinfo;
		
        public const string ISOCHRONES_NO_WAY = "N";
        public const string ISOCHRONES_ONLY_FORWARD = "F";
        public const string ISOCHRONES_ONLY_BACKWARD= "B";
    }
	#endregion Layer

}
