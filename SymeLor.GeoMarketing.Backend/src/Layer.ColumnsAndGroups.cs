/*
 * Loads a layer's metadata from XML, writes the initial binary metadata block for a new layer, and
 * manages its columns, object counts and the grouping of layout elements. Most public members
 * follow one pattern: refuse use after disposal, start a transaction, take a read or write lock,
 * load the extended data on first use so that _columns and related state are filled, then roll
 * back and rethrow on any exception and commit in the finally block. Object indices from callers
 * are usually sorted positions and are mapped to unsorted storage indices before column values or
 * geo data are read. The sort-order and sort-index blocks hold that mapping in both directions.
 * Changes save an object memento or raw undo data before writing, and fire paired before and after
 * events through EventHub.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Reflection;
using System.Runtime.ConstrainedExecution;
using System.Xml;

using SymeLor.GeoMarketing;
using SymeLor.GeoMarketing.Interfaces;
using TransactionFailedException = SymeLor.GeoMarketing.Shared.TransactionFailedException;
using ColumnType = SymeLor.GeoMarketing.Shared.ColumnType;
using LayerType = SymeLor.GeoMarketing.Shared.LayerType;
using Tools = SymeLor.GeoMarketing.Shared.Tools;
using ProjectResourceType = SymeLor.GeoMarketing.Shared.ProjectResourceType;
using RGX_BlockHeader = SymeLor.GeoMarketing.Interfaces.RGX_BlockHeader;
using RGX_ColumnDescription = SymeLor.GeoMarketing.Interfaces.RGX_ColumnDescription;
using RGX_LayerVariableDescription = SymeLor.GeoMarketing.Interfaces.RGX_LayerVariableDescription;
using RGX_LayerAllocationData = SymeLor.GeoMarketing.Interfaces.RGX_LayerAllocationData;
using RGX_BoundingBox = SymeLor.GeoMarketing.Interfaces.RGX_BoundingBox;
using RGX_FontDescription = SymeLor.GeoMarketing.Interfaces.RGX_FontDescription;
using RGX_GeoObjectHeader = SymeLor.GeoMarketing.Interfaces.RGX_GeoObjectHeader;
using ColumnAggregationMode = SymeLor.GeoMarketing.Shared.ColumnAggregationMode;

using SymeLor.GeoMarketing.Backend.Renderers;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;


namespace SymeLor.GeoMarketing.Backend
{
   public unsafe partial class Layer : ProjectMember, SymeLor.GeoMarketing.Interfaces.ILayer
   {
       /// <summary>
       /// Initializes the layer's handles to the file entries to read its
       /// heavy meta data from
       /// </summary>
       /// <param name="xmlDoc">XML document equivalent of the meta data</param>
       private void InitFromXml(XmlDocument xmlDoc)
       {
           // Read the XML structure from the memento
           XmlElement rootNode, node;

           // Parse the attributes
           rootNode = (XmlElement)xmlDoc.SelectSingleNode("layer");
           // Each attribute falls back to a default when it is absent, so a sparse element yields
           // an Undefined, unsegmented layer with zero objects rather than failing.
           _layerType = XmlTools.ParseEnumAttribute<LayerType>(rootNode, "type", LayerType.Undefined);
           _physicalObjectCount = XmlTools.ParseIntAttribute(rootNode, "physicalCount", 0);
           _logicalObjectCount = XmlTools.ParseIntAttribute(rootNode, "logicalCount", 0);
           // The hint only grows here, so a hint that is already larger than the stored physical
           // count survives a reload.
           _objectCountHint = Math.Max(_objectCountHint, _physicalObjectCount);
           // The projection attribute is converted from its XML text form into a projection code
           // before the backend builds the projection object.
           _defaultProjection = _project.Backend.CreateProjection(
               XmlTools.ConvertProjectionCode(rootNode.GetAttribute("defaultProjection")));
           _segmented = XmlTools.ParseBooleanAttribute(rootNode, "segmented", false);
           // GeoFixed is always set, and the three layout-fixed bits are added only when their
           // attributes are true, so any earlier flags are replaced rather than merged.
           _fixFlags = FixFlags.GeoFixed;
           if (XmlTools.ParseBooleanAttribute(rootNode, "pensFixed", false))
               _fixFlags |= FixFlags.PensLayoutFixed;
           if (XmlTools.ParseBooleanAttribute(rootNode, "symbolsFixed", false))
               _fixFlags |= FixFlags.SymbolsLayoutFixed;
           if (XmlTools.ParseBooleanAttribute(rootNode, "fontsFixed", false))
               _fixFlags |= FixFlags.FontsLayoutFixed;
           _useTiles = XmlTools.ParseBooleanAttribute(rootNode, "useTiles", false);

           // These are offsets of separately allocated data blocks within the project file; the
           // geo pointer list, sort order and sort index read here are used later by the centroid
           // lookup and the grouping code.
           _allocData.GeoDataOffset = XmlTools.GetDataBlockOffset(rootNode, "geoData");
           _allocData.GeoIndexOffset = XmlTools.GetDataBlockOffset(rootNode, "geoIndex");
           _allocData.GeoPointerListOffset = XmlTools.GetDataBlockOffset(rootNode, "geoPointers");
           _segmentPointCount = XmlTools.ParseIntAttribute(rootNode, "segmentPointCount", 0);
           _allocData.SegmentDataOffset = XmlTools.GetDataBlockOffset(rootNode, "segmentData");
           _allocData.SortOrderOffset = XmlTools.GetDataBlockOffset(rootNode, "sortOrder");
           _allocData.SortIndexOffset = XmlTools.GetDataBlockOffset(rootNode, "sortIndex");
           _allocData.ObjectKeyOffset = XmlTools.GetDataBlockOffset(rootNode, "objectKeys");
           _allocData.ObjectKeyIndexOffset = XmlTools.GetDataBlockOffset(rootNode, "objectKeyIndex");
           _allocData.DistanceMatrixOffset = XmlTools.GetDataBlockOffset(rootNode, "distanceMatrix");
           _allocData.MapAnchorsOffset = XmlTools.GetDataBlockOffset(rootNode, "mapAnchors");
           _allocData.HiddenObjectsOffset = XmlTools.GetDataBlockOffset(rootNode, "hiddenObjects");
           // The aggregation cell offsets are kept in their own fields instead of in _allocData.
           _aggregationCellOffset = XmlTools.GetDataBlockOffset(rootNode, "aggregationCells");
           _aggregationCellRefOffset = XmlTools.GetDataBlockOffset(rootNode, "aggregationCellRefs");

           _boundingBox = XmlTools.ParseBBoxElement((XmlElement)rootNode.SelectSingleNode("bbox"));
           _projectedBoundingBox = XmlTools.ParseRectFElement(
               (XmlElement)rootNode.SelectSingleNode("rectangle"));
           _defaultScaleBounds = XmlTools.ParseScaleBoundsElement(
               (XmlElement)rootNode.SelectSingleNode("scaleBounds"));

           // Clearing first means a repeated call rebuilds the column list in document order
           // instead of appending duplicates.
           _columns.Clear();
           {
               XmlNodeList colList = rootNode.SelectNodes("column");
               foreach (XmlElement el in colList)
                   _columns.Add(new Column(this, el));
           }

           {
               List<QuickinfoLine> lines = new List<QuickinfoLine>();
               foreach (XmlElement el in rootNode.SelectNodes("quickinfo/quickinfoLine"))
               {
                   QuickinfoLine ql = new QuickinfoLine();
                   // A quickinfo line without a columnId gets -1, and missing prefix or suffix
                   // become empty strings.
                   ql.ColumnID = XmlTools.ParseIntAttribute(el, "columnId", -1);
                   ql.Prefix = XmlTools.GetStringAttribute(el, "prefix", "");
                   ql.Suffix = XmlTools.GetStringAttribute(el, "suffix", "");
                   lines.Add(ql);
               }
               _defaultQuickinfo = lines.ToArray();
           }


           // Parse the member tables or the element list
           if (_layerType == LayerType.Layout)
           {
               // Layout layers keep their objects as an in-memory element list built from every
               // child of the elements node, while other layer types load only their renderers.
               _elements = new List<LayoutElement>();
               foreach (XmlElement el in rootNode.SelectNodes("elements/*"))
                   _elements.Add(LayoutElement.LoadFrom(el, this, null, null));
           }
           else
           {
               // A renderer is replaced only when its node exists; without the node the field
               // keeps whatever value it already had.
               node = (XmlElement)rootNode.SelectSingleNode("defaultRenderer/*");
               if (node != null)
                   _defaultRenderer = RendererFactory.LoadRenderer(this, node);

               node = (XmlElement)rootNode.SelectSingleNode("defaultLabelRenderer/*");
               if (node != null)
                   _labelRenderer = RendererFactory.LoadRenderer(this, node);
           }
       }


       /// <summary>
       /// Reserves a metadata block for a new layer under layerKey and writes its initial binary
       /// content in a fixed order: allocation data, variable description, optional default columns
       /// each followed by an empty subtitle, then trailing counters. The layer object is
       /// constructed over that block afterwards. The block size covers the header structures, room
       /// for twenty column descriptions and a fixed number of extra bytes. With default columns, a
       /// Layout layer gets only the ID column, while other types also get the owner column, so
       /// ColumnCount is 1 or 2 to match what is written.
       /// </summary>
       internal static Layer CreateLayer(Project project, LayerType type, string name,
           ProjectFolder folder, bool withDefaultColumns, int layerKey,
           bool segmented, int idColWidth)
       {
           // Create the meta data
           int extDataSize = sizeof(RGX_BlockHeader) +
               sizeof(RGX_LayerAllocationData) +
               sizeof(RGX_LayerVariableDescription) +
               20 * sizeof(RGX_ColumnDescription) +
               80 + 1024;
           long offset = project.AllocateBlock(layerKey, extDataSize);

           // All data block offsets start at -1, and none of those blocks is allocated here.
           RGX_LayerAllocationData alloc = new RGX_LayerAllocationData();
           alloc.GeoDataOffset = -1;
           alloc.GeoIndexOffset = -1;
           alloc.SegmentDataOffset = -1;
           alloc.SortOrderOffset = -1;
           alloc.SortIndexOffset = -1;
           alloc.GeoPointerListOffset = -1;
           alloc.ObjectKeyOffset = -1;
           alloc.ObjectKeyIndexOffset = -1;
           alloc.MapAnchorsOffset = -1;
           alloc.DistanceMatrixOffset = -1;
           alloc.HiddenObjectsOffset = -1;

           RGX_LayerVariableDescription variables = new RGX_LayerVariableDescription();
           variables.PhysicalObjectCount = 0;
           variables.LogicalObjectCount = 0;
           variables.BoundingBox = new RGX_BoundingBox(BoundingBox.CreateEmptyBoundingBox());
           // Exactly 64 bytes of the default projection code are copied into the fixed buffer that
           // starts at _DefaultProjectionStart, so the code array must hold at least 64 bytes or
           // the loop throws IndexOutOfRangeException.
           byte[] projectionBytes = project.Backend.CreateDefaultProjection().ProjectionCode;
           for (int i = 0; i < 64; i++)
               (&variables._DefaultProjectionStart)[i] = projectionBytes[i];
           // Inverted bounds mark the rectangle as empty: any min/max comparison with a real
           // coordinate replaces them.
           variables.ProjectedBoundingBox.Left = variables.ProjectedBoundingBox.Bottom = float.MaxValue;
           variables.ProjectedBoundingBox.Right = variables.ProjectedBoundingBox.Top = float.MinValue;
           if (withDefaultColumns)
           {
               if (type == LayerType.Layout)
                   variables.ColumnCount = 1;
               else
                   variables.ColumnCount = 2;
           }
           else
               variables.ColumnCount = 0;
           // Bit value 1 records segmentation.
           variables.Flags = (byte)(segmented ? 1 : 0);
           variables.Flags |= 4 + 8 + 16; //all layout fixed

           CacheManager cache = Backend.CacheManager;
           // The writer streams into the block allocated above, addressed by its offset and by the
           // layer resource key built from layerKey.
           BinaryWriter writer = new BinaryWriter(
               new CacheBlockStream(project, offset,
               Tools.CreateResourceKey(ProjectResourceType.Layer, layerKey),
               false));
           // The write order here defines the block layout, so reordering these writes changes the
           // on-disk format.
           alloc.WriteTo(writer);
           variables.WriteTo(writer);
           RGX_ColumnDescription col;

           // Create first 2 columns
           if (withDefaultColumns)
           {
               // The ID column uses idColWidth as its length when positive, and key 1 always
               // identifies it.
               col = CreateDefaultColumn(ColumnAggregationMode.OwnerDefinedID, idColWidth);
               col.WriteTo(writer);
               writer.Write((int)0);  // No subtitle
               if (type != LayerType.Layout)
               {
                   col = CreateDefaultColumn(ColumnAggregationMode.Member, 0);
                   col.WriteTo(writer);
                   writer.Write((int)0);  // No subtitle
               }
           }
           // The anchor reference count is written for every layer type, while the four cell
           // fields that follow are written only for non-Layout layers.
           writer.Write(0); // No references from anchors
           if (type != LayerType.Layout)
           {
               writer.Write((ushort)0); // cell Count X
               writer.Write((int)0);    // cell Count Y
               writer.Write((ushort)0); // column for the reference indices
               writer.Write((int)0);    // lookup offset
           }
           writer.Close();

           // The last argument passed here is false.
           return new Layer(project, layerKey, name, folder, type, offset, false);
       }


       #region ILayer implementation

       /// <summary>
       /// Computed recursively through the layer that owns the member column. A layer without a
       /// member column is level 0; if the member column's layer is itself level 0, this layer is
       /// level 1, and so on up the chain.
       /// </summary>
       public int AggregationLevel
       {
           get
           {
               if (_disposed)
                   throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
               if (_memberColumn == null)
                   return 0;
               return _memberColumn.Layer.AggregationLevel + 1;
           }
       }

       /// <summary>
       /// Returns the centroid of the object at a sorted position. For layout elements it is the
       /// midpoint of the element rectangle, using integer division, so Left 10 and Right 21 give x
       /// = 15. For geo layers it is read from the stored object header.
       /// </summary>
       public Point GetObjectCentroid(int objectIndex)
       {
           if (_disposed)
               throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
           // A null name is passed for read-only operations, while modifying operations pass a
           // name such as TA_AddColumn.
           Transaction ta = StartAndGetTransaction(null);
           try
           {
               ReadLock(ta);

               if (_layerType == LayerType.Layout)
               {
                   RECTANGLE rect = _elements[objectIndex].Rectangle;
                   return new Point((rect.Left + rect.Right) / 2, (rect.Top + rect.Bottom) / 2);
               }

               // Geo data is stored by unsorted index, so the sorted position from the caller is
               // translated first.
               int unsortedIndex = SortedIndexToUnsortedIndex_Impl(objectIndex);
               return GetGeoObjectCentroid_Unsorted_Impl(unsortedIndex);
           }
           catch
           {
               RollbackTransaction();
               throw;
           }
           finally
           {
               CommitTransaction();
           }
       }

       /// <summary>
       /// Reads a centroid directly from the geo data without taking a lock or a transaction, so
       /// callers must already hold a read lock, as GetObjectCentroid does. The pointer list holds
       /// one 8-byte offset per object after the block header, so index 3 is read at header size +
       /// 24. That offset then locates the object header inside the geo data block.
       /// </summary>
       public Point GetGeoObjectCentroid_Unsorted_Impl(int unsortedIndex)
       {
           long goOffset = _project.ReadLong(_allocData.GeoPointerListOffset,
               sizeof(RGX_BlockHeader) + 8L * unsortedIndex, _key);

           RGX_GeoObjectHeader hdr = new RGX_GeoObjectHeader();
           _project.ReadTo(_allocData.GeoDataOffset, sizeof(RGX_BlockHeader) + goOffset,
               &hdr, sizeof(RGX_GeoObjectHeader), _key);
           return hdr.Centroid;
       }

       /// <summary>
       /// Copies length points from the segment data block, starting offset bytes past its header.
       /// </summary>
       public Point[] GetGeoSegment(long offset, int length)
       {
           // Segment data exists only for point layers (cells) or segmented layers.
           if (_layerType != LayerType.Boundaries && !_segmented)
               throw new InvalidOperationException();
           // Each System.Drawing.Point holds two 32-bit integers, which is why 8 bytes per point
           // are read straight into the pinned array.
           Point[] points = new Point[length];
           fixed (Point* p = points)
               _project.ReadTo(_allocData.SegmentDataOffset,
                   sizeof(RGX_BlockHeader) + offset, p, 8 * length, _key);
           return points;
       }


       /// <summary>
       /// Draws random integers until one differs from the ID of every column currently in
       /// _columns. Columns held in _removedObjects are not checked.
       /// </summary>
       int CreateColumnKey()
       {
           bool isOK;
           int key;
           do
           {
               isOK = true;
               key = Tools.NextRandomInt();
               foreach (Column col in _columns)
                   if (col.ColumnID == key)
                   {
                       isOK = false;
                       break;
                   }
           } while (!isOK);
           return key;
       }

       /// <summary>
       /// Adds a column with a freshly generated key by delegating to the overload that takes an
       /// explicit key.
       /// </summary>
       public IColumn AddColumn(int beforeIndex, string name, ColumnType type, int length)
       {
           if (_disposed)
               throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
           Transaction ta = StartAndGetTransaction("TA_AddColumn");
           try
           {
               WriteLock(ta);
               // Extended data is loaded before a key is generated so that CreateColumnKey checks
               // against the full column list.
               if (!_extendedDataCached)
                   LoadExtendedData();

               int key = CreateColumnKey();
               return AddColumn(beforeIndex, name, type, length, key);
           }
           catch
           {
               RollbackTransaction();
               throw;
           }
           finally
           {
               CommitTransaction();
           }
       }

       /// <summary>
       /// Inserts a new column at beforeIndex and then adds matching aggregated columns to every
       /// layer that owns one of this layer's columns. beforeIndex may equal the column count to
       /// append; beyond that, List.Insert throws and the transaction is rolled back.
       /// </summary>
       public IColumn AddColumn(int beforeIndex, string name, ColumnType type,
           int length, int columnKey)
       {
           if (_disposed)
               throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
           Transaction ta = StartAndGetTransaction("TA_AddColumn");
           try
           {
               WriteLock(ta);
               if (!_extendedDataCached)
                   LoadExtendedData();
               // The before event is fired and the memento saved before anything changes, so
               // listeners and rollback both see the old column list.
               EventHub.FireEvent(ta, this, EventHub.EventType.ColumnsChanged, false, columnKey);
               ta.SaveObjectMemento(this);

               // Determine allocation hint and create base column
               Column newCol = new Column(this, name, type, length, columnKey);
               // Storage is sized for the larger of the hint and the current physical object
               // count, so the column can hold every existing object without growing right away.
               newCol.AllocationHint(Math.Max(_objectCountHint, this.PhysicalObjectCount_Impl), null);

               _columns.Insert(beforeIndex, newCol);
               EventHub.FireEvent(ta, this, EventHub.EventType.ColumnsChanged, true, columnKey);

               // Add columns to the layer above
               foreach (Column col in _columns)
               {
                   // Only owner layers of type Layer receive an aggregated counterpart of the new
                   // column.
                   Layer ownerLayer = col.OwnerLayer as Layer;
                   if (ownerLayer != null)
                   {
                       // -1 is passed on when no earlier column has a counterpart in the owner
                       // layer.
                       int prevColumnKey = -1;
                       // Find the index above which the new column is to be placed in the
                       // aggregated layer
                       for (int i = beforeIndex - 1; i >= 0; --i)
                       {
                           // Walks backwards from the column just before the new one to the first
                           // column with a counterpart in the owner layer. An owner column maps to
                           // the owner layer's owner column, an ID column maps to its ID column,
                           // and any other column counts only if ThisColumnAboveInLayer returns
                           // non-null. For example, with ID at 0, owner at 1 and an unmapped
                           // column at 2, inserting at 3 checks index 2, then stops at 1 and uses
                           // the owner layer's owner column ID.
                           Column prevCol = _columns[i];
                           if (prevCol.IsOwnerColumn)
                           {
                               prevColumnKey = ownerLayer.OwnerColumn.ColumnID;
                               break;
                           }
                           if (prevCol.IsIDColumn)
                           {
                               prevColumnKey = ownerLayer.IDColumn.ColumnID;
                               break;
                           }
                           if (prevCol.ThisColumnAboveInLayer(ownerLayer) != null)
                           {
                               prevColumnKey = prevCol.ColumnID;
                               break;
                           }
                       }
                       // The key found above tells the owner layer where to place its aggregated
                       // column relative to its existing ones.
                       ownerLayer.AddAggregatedColumn(newCol, ta, prevColumnKey);
                   }
               }
               return newCol;
           }
           catch (Exception)
           {
               this.RollbackTransaction();
               throw;
           }
           finally
           {
               this.CommitTransaction();
           }
       }


       /// <summary>
       /// Builds the description of one of the two default string columns: key 1 named from
       /// ColumnName_ID, or key 2 named from ColumnName_Owner. Both get the same left alignment,
       /// locked appearance, 10-point default font on a white background, and lime or red bar
       /// colours.
       /// </summary>
       private static RGX_ColumnDescription CreateDefaultColumn(ColumnAggregationMode columnMode, int width)
       {
           RGX_ColumnDescription col = new RGX_ColumnDescription();
           col.DataOffset = -1;
           string colName;
           if (columnMode == ColumnAggregationMode.OwnerDefinedID)
           {
               col.Key = 1;
               colName = Backend.GetString("ColumnName_ID");
           }
           else
           {
               col.Key = 2;
               colName = Backend.GetString("ColumnName_Owner");
           }
           col.Type = (byte)ColumnType.String;
           // The name is written into a fixed 65-character buffer padded with '\0'; a longer name
           // is cut at 65 characters and then has no terminating '\0'.
           char* colNamePtr = &col._NameStart;
           for (int i = 0; i < 65; ++i)
               colNamePtr[i] = colName.Length > i ? colName[i] : '\0';
           // Only the ID column honours a caller-supplied width; any other mode, or a width of
           // zero or less, gets length 32.
           if (columnMode == ColumnAggregationMode.OwnerDefinedID)
           {
               if (width > 0)
                   col.Length = (short)width;
               else
                   col.Length = 32;
           }
           else
               col.Length = 32;
           col.Alignment = 0x10; // aligned left, centered
           col.Flags = 2; // lock appearance = true
           col.AggregationMode = (byte)columnMode;
           col.DisplayWidth = 3000; // 3 mm wide
           col.Font = new RGX_FontDescription(FontDescription.CreateDefault());
           // Size, minimum and maximum size are all set to the same value, so the font does not
           // scale.
           col.Font.Size = col.Font.MaxSize = col.Font.MinSize =
               (float)UnitConverter.PointToLayoutUnits(10);
           col.Font.Background = Color.White.ToArgb();
           col.DisplayMode = 0; // Normal
           col.PositiveBarColor = Color.Lime.ToArgb();
           col.NegativeBarColor = Color.Red.ToArgb();
           // The maximum starts at the smallest and the minimum at the largest decimal, so the
           // first real value replaces both.
           col.ColumnSum = 0;
           col.ColumnMaximum = decimal.MinValue;
           col.ColumnMinimum = decimal.MaxValue;
           return col;
       }


       /// <summary>
       /// Counts columns only after the extended data is loaded, because _columns may be incomplete
       /// before that.
       /// </summary>
       public int ColumnCount
       {
           get
           { 
               if (_disposed)
                  throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
               Transaction ta = StartAndGetTransaction(null);
               try
               {
                  ReadLock(ta);
                  if (!_extendedDataCached)
                     LoadExtendedData();
          
                  return _columns.Count;
               }
               catch
               { 
                  RollbackTransaction(); 
                  throw; 
               }
               finally 
               { 
                  CommitTransaction(); 
               }
           }
       }

       /// <summary>
       /// Reads or writes one cell. column indexes _columns directly, while objectIndex is a sorted
       /// position that is mapped to the unsorted index under which column values are stored. The
       /// setter runs under a write lock in a TA_SetValue transaction.
       /// </summary>
       public object this[int column, int objectIndex]
       {
           get
           {
               if (_disposed)
                   throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
               Transaction ta = StartAndGetTransaction(null);
               try
               {
                   ReadLock(ta);
                   if (!_extendedDataCached)
                       LoadExtendedData();

                   int unsortedIndex = SortedIndexToUnsortedIndex_Impl(objectIndex);
                   return _columns[column][unsortedIndex];
               }
               catch
               {
                   RollbackTransaction();
                   throw;
               }
               finally
               {
                   CommitTransaction();
               }
           }
           set
           {
               if (_disposed)
                   throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
               Transaction ta = StartAndGetTransaction("TA_SetValue");
               try
               {
                   WriteLock(ta);
                   if (!_extendedDataCached)
                       LoadExtendedData();

                   int unsortedIndex = SortedIndexToUnsortedIndex_Impl(objectIndex);
                   _columns[column][unsortedIndex] = value;
               }
               catch
               {
                   RollbackTransaction();
                   throw;
               }
               finally
               {
                   CommitTransaction();
               }
           }
       }

       /// <summary>
       /// The getter returns the logical count. The setter sets both physical and logical counts to
       /// the same value and raises the hint if needed; it uses WriteLock without a transaction and
       /// saves no memento.
       /// </summary>
       public int ObjectCount
       {
           get
           {
               if (_disposed)
                   throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
               Transaction ta = StartAndGetTransaction(null);
               try
               {
                   ReadLock(ta);
                   if (!_extendedDataCached)
                       LoadExtendedData();

                   return _logicalObjectCount;
               }
               catch
               {
                   RollbackTransaction();
                   throw;
               }
               finally
               {
                   CommitTransaction();
               }
           }
           set
           {
               if (_disposed)
                   throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
               WriteLock();
               if (!_extendedDataCached)
                   LoadExtendedData();

               _physicalObjectCount = value;
               _logicalObjectCount = value;
               _objectCountHint = Math.Max(value, _objectCountHint);
           }
       }

       /// <summary>
       /// Returns the stored logical count without a lock, transaction or extended-data load, for
       /// callers that already hold a lock.
       /// </summary>
       public int LogicalObjectCount_Impl
       {
           get
           {
               if (_disposed)
                   throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
               return _logicalObjectCount;
           }
       }

       /// <summary>
       /// Returns the stored physical count on the same terms as LogicalObjectCount_Impl.
       /// </summary>
       public int PhysicalObjectCount_Impl
       {
           get
           {
               if (_disposed)
                   throw new ObjectDisposedException( 
                                       MethodBase.GetCurrentMethod().DeclaringType.FullName);
               return _physicalObjectCount;
           }
       }

       /// <summary>
       /// Records new object counts inside an existing transaction. The memento is saved first so
       /// that rollback restores the old counts. Column storage grows only when the physical count
       /// exceeds the hint, so the hint never shrinks: with a hint of 100, a count of 150 triggers
       /// AllocationHint and sets the hint to 150, while a later count of 80 leaves the hint at
       /// 150.
       /// </summary>
       internal void UpdateObjectCount(int physical, int logical, Transaction ta)
       {
           ta.SaveObjectMemento(this);
           if (physical > _objectCountHint)
           {
               AllocationHint(physical, _columns.Count, -1, -1);
               _objectCountHint = physical;
           }
           _physicalObjectCount = physical;
           _logicalObjectCount = logical;
       }

       internal int ObjectCountHint
       {
           get
           {
               if (_disposed)
                   throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
               Transaction ta = StartAndGetTransaction(null);
               try
               {
                   ReadLock(ta);
                   if (!_extendedDataCached)
                       LoadExtendedData();

                   // The larger of the two is reported, so the value is never below the current
                   // physical count.
                   return Math.Max(_objectCountHint, _physicalObjectCount);
               }
               catch
               {
                   RollbackTransaction();
                   throw;
               }
               finally
               {
                   CommitTransaction();
               }
           }
       }

       /// <summary>
       /// Returns the column at a position in the column list. A negative index is rejected before
       /// any transaction is started, but the upper bound can only be checked after the extended
       /// data is loaded. Both cases throw IndexOutOfRangeException.
       /// </summary>
       public IColumn GetColumn(int index)
       {
           if (_disposed)
               throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
           if (index < 0)
               throw new IndexOutOfRangeException();
           Transaction ta = StartAndGetTransaction(null);
           try
           {
               ReadLock(ta);
               if (!_extendedDataCached)
                   LoadExtendedData();

               if (index >= _columns.Count)
                   throw new IndexOutOfRangeException();
               return _columns[index];
           }
           catch
           {
               RollbackTransaction();
               throw;
           }
           finally
           {
               CommitTransaction();
           }
       }

       /// <summary>
       /// Returns an array copy of the column list taken under the read lock, so later inserts or
       /// removals do not affect a caller that is still enumerating. Here the commit happens inside
       /// the try block, and there is no finally.
       /// </summary>
       public IEnumerable<IColumn> Columns
       {
           get
           {
               if (_disposed)
                   throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
               Transaction ta = StartAndGetTransaction(null);
               IColumn[] columns;
               try
               {
                   ReadLock(ta);
                   if (!_extendedDataCached)
                       LoadExtendedData();

                   columns = this._columns.ToArray();
                   CommitTransaction();
               }
               catch
               {
                   RollbackTransaction();
                   throw;
               }
               return columns;
           }
       }
       /// <summary>
       /// Linear search by column ID that returns null when no live column matches; removed columns
       /// are not searched.
       /// </summary>
       public IColumn GetColumnByID(int columnID)
       {
           if (_disposed)
               throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
           Transaction ta = StartAndGetTransaction(null);
           try
           {
               ReadLock(ta);
               if (!_extendedDataCached)
                   LoadExtendedData();

               foreach (Column col in _columns)
               {
                   if (col.ColumnID == columnID)
                       return col;
               }
               return null;
           }
           catch
           {
               RollbackTransaction();
               throw;
           }
           finally
           {
               CommitTransaction();
           }
       }

       /// <summary>
       /// Searches _removedObjects, which also holds layout elements and groups removed by Group
       /// and Ungroup, so only entries that are Column instances are compared. This lookup does not
       /// load the extended data.
       /// </summary>
       public Column GetDeletedColumn(int columnID)
       {
           if (_disposed)
               throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
           Transaction ta = StartAndGetTransaction(null);
           try
           {
               ReadLock(ta);
               foreach (object o in _removedObjects)
               {
                   if (o is Column)
                   {
                       Column col = (Column)o;
                       if (col.ColumnID == columnID)
                           return col;
                   }
               }
               return null;
           }
           catch
           {
               RollbackTransaction();
               throw;
           }
           finally
           {
               CommitTransaction();
           }
       }

       /// <summary>
       /// Creates a LayoutElementGroup
       /// </summary>
       /// <param name="objectKeys">Sorted object indices</param>
       public int Group(int[] objectKeys)
       {
           // Replaces the elements with the given keys by one new group element and returns the
           // group's sorted position. Only Layout layers can group.
           if (_disposed)
               throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
           if (_layerType != LayerType.Layout)
               throw new InvalidOperationException("Err_CantInsertElementIntoGeoLayer");
           Transaction ta = StartAndGetTransaction("TA_GroupElements");
           try
           {
               WriteLock(ta);
               if (!_extendedDataCached)
                   LoadExtendedData();

               // The range starts empty, with int.MaxValue as lower and -1 as upper bounds. Keys
               // that do not resolve to an unsorted index are left out of the before-range, but
               // the loop further down throws for them.
               EventHub.ObjectRange range = new EventHub.ObjectRange(int.MaxValue, -1, int.MaxValue, -1, int.MaxValue, -1);
               foreach (int key in objectKeys)
               {
                   int unsortedIndex = GetUnsortedObjectIndex(key);
                   if (unsortedIndex >= 0)
                       range = range.Extend(unsortedIndex, UnsortedIndexToSortedIndex_Impl(unsortedIndex),
                           UnsortedIndexToKey_Impl(unsortedIndex));
               }
               EventHub.FireEvent(ta, this, EventHub.EventType.ObjectsChanged, false, range);
               // The memento is taken after the before event and before any structure changes.
               ta.SaveObjectMemento(this);



               // The group is stored at the first free unsorted index and at the sorted position
               // just past the current last element. UpdateStructuresOnInsert supplies the key
               // used for the new group.
               int firstFreeUnsortedIndex = this.FirstFreeUnsortedIndex_Impl;
               int firstFreeSortedIndex = this.LogicalObjectCount_Impl;

               // Get the sorted keys of the child elements and delete their unsorted
               // index in the sortIndex array
               int key2 = UpdateStructuresOnInsert(firstFreeUnsortedIndex,
                   firstFreeSortedIndex, ta);


               // For each child, the sorted position is resolved, the element is taken from
               // _elements, and its sort-index entry is overwritten with -2 after its four bytes
               // are saved for undo.
               int[] sortedIndices = new int[objectKeys.Length];
               ILayoutElement[] children = new ILayoutElement[objectKeys.Length];
               for (int i = 0; i < objectKeys.Length; ++i)
               {
                   int unsortedIndex = GetUnsortedObjectIndex(objectKeys[i]);
                   sortedIndices[i] = UnsortedIndexToSortedIndex_Impl(unsortedIndex);
                   // This check runs after UpdateStructuresOnInsert has already changed data, so
                   // the exception relies on the rollback in the catch block.
                   if (sortedIndices[i] < 0)
                       throw new ArgumentException("Err_ElementDoesNotBelongToLayout");
                   children[i] = _elements[sortedIndices[i]];
                   // Remove the index from the sort index cross reference
                   ta.SaveRawUndoData(this, 4, _allocData.SortIndexOffset,
                       sizeof(RGX_BlockHeader) +
                       4L * unsortedIndex, 4);
                   _project.WriteInt(_allocData.SortIndexOffset, sizeof(RGX_BlockHeader) +
                       4L * unsortedIndex, -2, _key);
               }

               // Create the group and delete the children from the sort order
               GroupElement group = new GroupElement(this, null, null, key2,
                   children, firstFreeUnsortedIndex);
               // Children go to _removedObjects and the group is appended at the end of _elements
               // before the children are removed.
               _removedObjects.AddRange(children);
               _elements.Add(group);
               // Removing in descending order keeps the remaining indices valid: positions 5, 2
               // and 7 are sorted to 2, 5, 7 and removed as 7, 5, 2.
               Array.Sort(sortedIndices);
               for (int i = sortedIndices.Length - 1; i >= 0; --i)
                   _elements.RemoveAt(sortedIndices[i]);
               // Example: grouping 3 of 10 elements gives 10 + 1 - 3 = 8 elements, and the group
               // is the last one.
               _logicalObjectCount = _elements.Count;

               // The after-range adds the group's own position once the sort order has been
               // updated.
               UpdateSortOrderAfterDelete(false, ta);
               range = range.Extend(firstFreeUnsortedIndex,
                   UnsortedIndexToSortedIndex_Impl(firstFreeUnsortedIndex),
                   UnsortedIndexToKey_Impl(firstFreeUnsortedIndex));
               EventHub.FireEvent(ta, this, EventHub.EventType.ObjectsChanged, true, range);
               // Returns the last sorted position, where the group was appended in _elements: 7 in
               // the example above.
               return LogicalObjectCount_Impl - 1;
           }
           catch
           {
               RollbackTransaction();
               throw;
           }
           finally
           {
               CommitTransaction();
           }
       }

       /// <summary>
       /// Dissolves a group within an existing transaction. The children are detached from the
       /// group and appended to the end of _elements, the group moves to _removedObjects, and the
       /// sort structures are rebuilt from the resulting element list. Throws ArgumentException
       /// when the group is not in _elements.
       /// </summary>
       internal void Ungroup(GroupElement delGroup, Transaction ta)
       {
           if (_disposed)
               throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
           ta.SaveObjectMemento(this);
           int groupIndex = _elements.IndexOf(delGroup);
           if (groupIndex < 0)
               throw new ArgumentException();

           // Save the range of objects affected before
           EventHub.ObjectRange range = new EventHub.ObjectRange(delGroup.UnsortedIndex,
               groupIndex, UnsortedIndexToKey_Impl(delGroup.UnsortedIndex));
           EventHub.FireEvent(ta, this, EventHub.EventType.ObjectsChanged, false, range);
           // Each child's sort-index entry is saved for undo and set to a position past the
           // current end. SyncSortOrderToElementList later rewrites the whole sort index, so these
           // values are interim.
           IList children = delGroup.Elements;
           for (int i = 0; i < children.Count; ++i)
           {
               LayoutElement child = (LayoutElement)children[i];
               child.SetGroup(null, ta);
               // Update the sort lookup
               ta.SaveRawUndoData(this, 4, _allocData.SortIndexOffset,
                   sizeof(RGX_BlockHeader) + 4L * child.UnsortedIndex, 4);
               _project.WriteInt(_allocData.SortIndexOffset,
                   sizeof(RGX_BlockHeader) + 4L * child.UnsortedIndex,
                   LogicalObjectCount_Impl + i, _key);
           }

           // Restore child/parent relationship after reinsert
           foreach (LayoutElement el in delGroup.Elements)
               _elements.Add(el);

           // The group is removed after its children are appended, so groupIndex still points at
           // the group.
           _removedObjects.Add(delGroup);
           _elements.RemoveAt(groupIndex);

           ta.SaveRawUndoData(this, 4, _allocData.SortIndexOffset,
               sizeof(RGX_BlockHeader) + 4L * delGroup.UnsortedIndex, 4);
           // The group's own sort-index entry is set to -1 after its four bytes are saved for
           // undo.
           _project.WriteInt(_allocData.SortIndexOffset,
               sizeof(RGX_BlockHeader) + 4L * delGroup.UnsortedIndex, -1, _key);


           _logicalObjectCount = _elements.Count;

           // The after-range is built only once the sort order is rebuilt, so it holds the
           // children's new sorted positions.
           SyncSortOrderToElementList(ta);
           // Save the range of objects affected before and after
           foreach (LayoutElement el in children)
               range = range.Extend(el.UnsortedIndex,
                   UnsortedIndexToSortedIndex_Impl(el.UnsortedIndex),
                   UnsortedIndexToKey_Impl(el.UnsortedIndex));
           EventHub.FireEvent(ta, this, EventHub.EventType.ObjectsChanged, true, range);
       }

       /// <summary>
       /// Rebuilds both sort blocks from _elements. Both blocks are saved for undo in full, the
       /// sort index is filled with 0xFF bytes so every 4-byte entry reads as -1, and then each
       /// element's sorted position and unsorted index are cross-written. Nested group members are
       /// marked -2. For example, elements A (unsorted 4) and a group G (unsorted 7, children 1 and
       /// 2) give sort order [4, 7] and sort index 4 to 0, 7 to 1, 1 and 2 to -2, all others -1.
       /// </summary>
       private void SyncSortOrderToElementList(Transaction ta)
       {
           ta.SaveRawUndoData(this, 4, _allocData.SortIndexOffset,
               sizeof(RGX_BlockHeader), 4L * this.PhysicalObjectCount_Impl);
           ta.SaveRawUndoData(this, 3, _allocData.SortOrderOffset,
               sizeof(RGX_BlockHeader), 4L * this.LogicalObjectCount_Impl);
           // Filling covers the full physical count, so entries of objects no longer in _elements
           // end up as -1.
           _project.FillBlock(_allocData.SortIndexOffset, sizeof(RGX_BlockHeader),
               4L * this.PhysicalObjectCount_Impl, 0xFF, _key);
           for (int i = 0; i < _elements.Count; ++i)
           {
               LayoutElement el = _elements[i];
               _project.WriteInt(_allocData.SortOrderOffset,
                   sizeof(RGX_BlockHeader) + 4L * i, el.UnsortedIndex, _key);
               _project.WriteInt(_allocData.SortIndexOffset,
                   sizeof(RGX_BlockHeader) + 4L * el.UnsortedIndex, i, _key);
               // Members of groups are not listed in the sort order, only marked in the sort
               // index.
               if (el is GroupElement)
                   MarkChildrenGrouped((GroupElement)el);
           }
       }

       /// <summary>
       /// Recursively writes -2 into the sort-index entry of every element inside a group,
       /// including members of nested groups. It saves no undo data of its own and depends on the
       /// full-block save made in SyncSortOrderToElementList before it is called.
       /// </summary>
       private void MarkChildrenGrouped(GroupElement group)
       {
           foreach (LayoutElement el in group.Elements)
           {
               _project.WriteInt(_allocData.SortIndexOffset,
                   sizeof(RGX_BlockHeader) + 4L * el.UnsortedIndex, -2,
                   _key);
               if (el is GroupElement)
                   MarkChildrenGrouped((GroupElement)el);
           }
       }

       /// <summary>
       /// Deletes the object at a sorted position, as a layout element or as a geo object depending
       /// on the layer type, and then removes the deleted object from every user's selection. The
       /// write lock is taken without passing the transaction.
       /// </summary>
       public void DeleteObject(int index)
       {
           if (_disposed)
               throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
           Transaction ta = StartAndGetTransaction("TA_DeleteObject");

           try
           {
               WriteLock();
               if (_layerType == LayerType.Layout)
                   DeleteElement(index, ta);
               else
                   DeleteGeoObject(index, ta);
               //Removing the selections in MMState locally for the current user 
               RemoveDeletedSelections();
           }
           catch
           {
               RollbackTransaction();
               throw;
           }
           finally
           {
               CommitTransaction();
           }
       }

       /// <summary>
       /// Gets the per-user objects stored for this project ID and layer key, and asks each of
       /// them, as a UserLayerView, to remove its deleted selections. A value of any other type
       /// makes the cast throw InvalidCastException.
       /// </summary>
       private void RemoveDeletedSelections()
       {
           Dictionary<string, object> userViews = (Dictionary<string, object>)
               SymeLor.GeoMarketing.LowLevelBackend.MultiUserManager.GetObjectForAllUsers(_project.ID, _key);
           foreach (UserLayerView mmState in userViews.Values)
               mmState.RemoveDeletedSelections();
       }
       #endregion
   }
}
