/*
 * Imports a serialized batch of objects into this layer from a stream and returns how many geo
 * elements the stream declared. First it reads a small header without compression and checks it.
 * Then it reads a gzip body containing a projection, embedded symbol resources, geometry,
 * attribute columns and, for non-logical layers, per-object map anchors and formats. Logical
 * layers rebuild layout elements through LayoutElement.FinishImport and InsertElement. Other
 * layers insert raw geometry unsorted, collect each object's formats into deduplicated lists, and
 * apply them through FormatAfterObjectImport on this layer's renderers and, by queued actions, on
 * the renderers of linked map layers. Each branch does all of its writes inside one write-locked
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using System.IO;
using System.Reflection;

using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Backend.Renderers;

namespace SymeLor.GeoMarketing.Backend
{
    /// <summary>
    /// Layer project members that store database data and GeoObjects
    /// </summary>
	public partial class Layer : ProjectMember, ILayer
	{
        /// <summary>
        /// Imports geo objects, symbols and attributes from a stream
        /// </summary>
        /// <param name="stream">the stream to read from</param>
        /// <returns>the number of objects imported</returns>
        public unsafe int InsertObjectsFromStream(Stream stream)
        {
            // This guard runs before anything is read, so a disposed layer leaves the stream
            // position untouched. The exception names the declaring type, which it gets by
            // reflection on the current method.
            if (_disposed) { throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName); }

            // A layer with a member column refuses the import before any byte is consumed and
            // before a transaction is opened.
            if (_memberColumn != null)
            {
                throw new InvalidOperationException("Err_CantInsertIntoAggregatedLayer");
            }

            // Declared outside both branches because the final return reports it. Each branch
            // overwrites it with the element count read from the body, so it is the count the
            // stream declared, not the number of keys created.
            int GEO_DATA_ElemCount = 0;

            // read magic bytes and expected layer type
            using (BinaryReader readerWithoutGzip = new BinaryReader(new StreamCloseBlocker(stream)))
            {
                // The header is 5 raw bytes: an int32 magic value followed by one layer-type byte.
                // Both must match, or an ArgumentException is thrown while nothing has been
                // changed. The stream has to stay usable after this reader is disposed, because
                // the gzip reader below continues from the same position.
                int magic = readerWithoutGzip.ReadInt32();
                if (magic != LOBJ_MAGIC_BYTES) { throw new ArgumentException("Err_NoSerializedObjects"); }
                // The byte is cast straight to LayerType and compared for exact equality with this
                // layer's own type, so a layer can only import objects of its own kind.
                LayerType t = (LayerType)readerWithoutGzip.ReadByte();
                if (t != _layerType) { throw new ArgumentException("Err_WrongLayerType"); }
            }// reader closed. The reason is that reader might read too far into the actual data, read in uncompressed

            {

                // Filled in both branches. It maps the resource view index written in the stream
                // to the integer key that the project assigned to the resource when it was added
                // here.
                Dictionary<int, int> importedKeyMapping;

                // Logical layers import whole layout elements through LayoutElement.FinishImport.
                // Every other layer type takes the raw-geometry path in the else branch.
                if (_layerType == LayerType.RGXLT_Logical)
                {
                    // The write lock is taken before the memento is saved, so the snapshot of this
                    // layer is recorded while no other writer can change it.
                    Transaction ta = StartAndGetTransaction("TA_InsertObjects");
                    try
                    {
                        WriteLock(ta               );
                        ta.SaveObjectMemento(this);
                        // Decompression starts right after the 5 header bytes, so everything read
                        // from here on comes from the gzip body.
                        using (GZipReadStream compressedStream = new GZipReadStream(stream))
                        using (BinaryReader reader = new BinaryReader(compressedStream))
                        {
                            // read header
                            byte[] projData = reader.ReadBytes(64); // SetProjection will check if this is a valid projection or abort

                            // The 64 projection bytes are always consumed so the stream stays
                            // aligned. They only become the default projection when the layer
                            // holds no logical objects yet; a non-empty layer keeps its current
                            // projection.
                            if (LogicalObjectCount_Impl == 0)
                            {
                                DefaultProjection = _project.Backend.CreateProjection(projData);
                            }

                            importedKeyMapping = new Dictionary<int, int>(); // view index -> key of imported resource in _project
                            // Resource blocks are each introduced by one type byte. The loop
                            // continues while that byte is PRT_EMBEDDED_SYMBOL. The first byte
                            // with any other value ends the list and is consumed without further
                            // use. For example, the sequence symbol-block, symbol-block,
                            // other-byte adds two resources.
                            ProjectResourceType nextBlockType = (ProjectResourceType)reader.ReadByte();
                            while (nextBlockType == ProjectResourceType.PRT_EMBEDDED_SYMBOL)
                            {
                                // Each block has this layout: a type byte, an int32 view index, an
                                // int32 byte length, and then that many payload bytes. Type 0 adds
                                // a shared resource; any other value adds an exclusive one.
                                byte resType = reader.ReadByte();
                                int resViewIndex = reader.ReadInt32();
                                int resSize = reader.ReadInt32();
                                byte[] rsrc = reader.ReadBytes(resSize);
                                IEmbeddedResource er;
                                // Only the exact value 0 selects a shared resource; every other
                                // type byte falls through to AddExclusiveResource.
                                if (resType == 0)
                                {
                                    er = _project.AddSharedResource(rsrc);
                                }
                                else
                                {
                                    er = _project.AddExclusiveResource(rsrc);
                                }
                                // If the stream repeats a view index, the later resource
                                // overwrites the earlier mapping, so references resolve to the
                                // last one added.
                                importedKeyMapping[resViewIndex] = Tools.GetIntKey(er.Key); // for records to be imported, find the real resource key
                                nextBlockType = (ProjectResourceType)reader.ReadByte();
                            }


                            // InsertElement appends the key of every record it creates to this
                            // list. Later, exactly one attribute row is read per entry, in list
                            // order, so the length of this list decides how many attribute rows
                            // are consumed from the stream.
                            List<int> keysRecursivelyInserted = new List<int>();

                            // the geo objects backend-chunk
                            GEO_DATA_ElemCount = reader.ReadInt32();
                            // The progress range is twice the element count. Steps 0 to n-1 cover
                            // the elements and steps from n onward cover the attribute rows. For
                            // example, with n = 50 the elements use steps 0 to 49 and the
                            // attributes continue at 50.
                            Progress progress = new Progress("Progress_PasteGeoObjects", 0, 2 * GEO_DATA_ElemCount);
                            EventProgressParam progressEvent = _project.Backend.CreateProgress(progress);
                            // FireStart is paired with FireReset in the finally block below, so
                            // the progress display is reset on success, on cancellation and on
                            // errors.
                            progressEvent.FireStart();
                            try
                            {
                                // Capacity for the current physical count plus the incoming
                                // elements is requested before the first insert, and the map
                                // layers are reallocated to match. The remaining three hint
                                // arguments are passed as -1.
                                AllocationHint(PhysicalObjectCount_Impl + GEO_DATA_ElemCount, -1, -1, -1);
                                ReallocMapLayers();
                                // Cancellation is checked before each element is read. It throws
                                // TransactionCancelledException, which reaches the outer catch,
                                // and that catch rolls the transaction back.
                                for (int GEO_DATA_Elem = 0; GEO_DATA_Elem < GEO_DATA_ElemCount; GEO_DATA_Elem++)
                                {
                                    progressEvent.FireStep(GEO_DATA_Elem);
                                    if (progressEvent.Cancelled)
                                    {
                                        throw new TransactionCancelledException();
                                    }
                                    // FinishImport reads one complete element from the reader and
                                    // receives importedKeyMapping so the resource references
                                    // stored in the stream can be translated to this project's
                                    // keys.
                                    LayoutElement importedElement = LayoutElement.FinishImport(reader, (ProjectMember)this, null, null, -1, null, importedKeyMapping, null);

                                    // The same transaction is passed down, so every record created
                                    // for this element is covered by the same rollback. The new
                                    // keys are appended to keysRecursivelyInserted.
                                    InsertElement(importedElement, keysRecursivelyInserted, ta);
                                }
                                // the attributes backend-chunk
                                int MetaData_ColumnCount = reader.ReadInt32();
                                // These are parallel arrays indexed by the column's position in
                                // the stream. The row loop later relies on that same order when it
                                // reads values.
                                ColumnType[] MetaData_Types = new ColumnType[MetaData_ColumnCount];
                                Column[] MetaData_Columns = new Column[MetaData_ColumnCount];
                                string[] MetaData_Names = new string[MetaData_ColumnCount];
                                int[] MetaData_SuggestedLengths = new int[MetaData_ColumnCount];
                                bool[] MetaData_Nullable = new bool[MetaData_ColumnCount];
                                Dictionary<string, string>[] MetaData_Metadata = new Dictionary<string, string>[MetaData_ColumnCount];

                                // The index stays -1 when no column is flagged as member. If
                                // several columns are flagged, the last one wins. MemberFound
                                // becomes true only when a name-matched existing column is an ID
                                // column.
                                int MetaData_MemberKeyIndex = -1;
                                bool MetaData_MemberFound = false;
                                for (int MetaData_ColumnIndex = 0; MetaData_ColumnIndex < MetaData_ColumnCount; MetaData_ColumnIndex++)
                                {
                                    // Each column descriptor is laid out as: a member flag, a name
                                    // string, a type byte, an int32 suggested length, a nullable
                                    // flag, an int32 metadata count, and then that many key/value
                                    // string pairs.
                                    bool isMember = reader.ReadBoolean();
                                    if (isMember)
                                    {
                                        MetaData_MemberKeyIndex = MetaData_ColumnIndex;
                                    }
                                    MetaData_Names[MetaData_ColumnIndex] = reader.ReadString();
                                    MetaData_Types[MetaData_ColumnIndex] = (ColumnType)reader.ReadByte();
                                    MetaData_SuggestedLengths[MetaData_ColumnIndex] = reader.ReadInt32();
                                    MetaData_Nullable[MetaData_ColumnIndex] = reader.ReadBoolean();
                                    int MetaData_MetadataCount = reader.ReadInt32();
                                    MetaData_Metadata[MetaData_ColumnIndex] = new Dictionary<string, string>();
                                    for (int MetadataElem = 0; MetadataElem < MetaData_MetadataCount; MetadataElem++)
                                    {
                                        string Metadata_Key = reader.ReadString();
                                        string Metadata_Value = reader.ReadString();
                                        // A repeated metadata key overwrites the earlier value for
                                        // that key.
                                        MetaData_Metadata[MetaData_ColumnIndex][Metadata_Key] = Metadata_Value;
                                    }
                                    // Names are compared with ordinal, case-sensitive Equals, and
                                    // the first acceptable column wins. A string target accepts
                                    // any incoming type, and a non-string target accepts any
                                    // non-string type. For example, an incoming CT_STRING "Pop" is
                                    // not matched to an existing CT_INT "Pop", so the search
                                    // continues and the column may be created below.
                                    MetaData_Columns[MetaData_ColumnIndex] = null;
                                    foreach (Column targetColumn in _columns)
                                    {
                                        if (targetColumn.Name.Equals(MetaData_Names[MetaData_ColumnIndex]))
                                        {
                                            if (targetColumn.Type == ColumnType.CT_STRING || MetaData_Types[MetaData_ColumnIndex] != ColumnType.CT_STRING)
                                            {
                                                MetaData_Columns[MetaData_ColumnIndex] = targetColumn;
                                                if (targetColumn.IsIDColumn)
                                                {
                                                    // A flagged member column that matched by name
                                                    // counts here only if the matched target is an ID
                                                    // column. An ID column matched under any other name
                                                    // also sets this flag.
                                                    MetaData_MemberFound = true;
                                                }
                                                break;
                                            }
                                        }
                                    }
                                }
                                // use member column if same exists
                                if (!MetaData_MemberFound && MetaData_MemberKeyIndex >= 0
                                     && MetaData_Columns[MetaData_MemberKeyIndex] == null)
                                {
                                    // Fallback for the flagged member column when no name matched
                                    // it and no matched column was an ID column: the layer's first
                                    // ID column receives its values, regardless of its name or
                                    // type.
                                    foreach (Column targetColumn in _columns)
                                    {
                                        if (targetColumn.IsIDColumn)
                                        {
                                            MetaData_Columns[MetaData_MemberKeyIndex] = targetColumn;
                                            break;
                                        }
                                    }
                                }
                                // lacking columns?
                                // create if necessary
                                for (int MetaData_ColumnIndex = 0; MetaData_ColumnIndex < MetaData_ColumnCount; MetaData_ColumnIndex++)
                                {
                                    // Any incoming column still unmatched is appended at position
                                    // ColumnCount, using the incoming name, type and suggested
                                    // length. Its nullable flag and metadata pairs are then copied
                                    // from the descriptor.
                                    if (MetaData_Columns[MetaData_ColumnIndex] == null)
                                    {
                                        MetaData_Columns[MetaData_ColumnIndex]
                                            = (Column)AddColumn(
                                                ColumnCount,
                                                MetaData_Names[MetaData_ColumnIndex],
                                                MetaData_Types[MetaData_ColumnIndex],
                                                MetaData_SuggestedLengths[MetaData_ColumnIndex]);
                                        MetaData_Columns[MetaData_ColumnIndex].Nullable = MetaData_Nullable[MetaData_ColumnIndex];
                                        foreach (KeyValuePair<string, string> kvp in MetaData_Metadata[MetaData_ColumnIndex])
                                        {
                                            MetaData_Columns[MetaData_ColumnIndex].Metadata[kvp.Key] = kvp.Value;
                                        }
                                    }
                                }
                                // The counter starts at the element count, so attribute progress
                                // continues from where the geometry progress stopped.
                                int MetaData_RecordCounter = GEO_DATA_ElemCount;
                                // Each row holds the values for every stream column in descriptor
                                // order. A nullable column is preceded by a boolean null flag; a
                                // non-nullable column has no flag and its value follows directly.
                                foreach (int key in keysRecursivelyInserted)
                                {
                                    progressEvent.FireStep(MetaData_RecordCounter++);
                                    if (progressEvent.Cancelled)
                                    {
                                        throw new TransactionCancelledException();
                                    }
                                    for (int MetaData_ColumnIndex = 0; MetaData_ColumnIndex < MetaData_ColumnCount; MetaData_ColumnIndex++)
                                    {
                                        object MetaData_Value = null;
                                        bool isNull = false;

                                        // Only columns declared nullable in the stream carry the
                                        // flag. For all other columns isNull stays false and a
                                        // value is always read.
                                        if (MetaData_Nullable[MetaData_ColumnIndex])
                                        {
                                            isNull = reader.ReadBoolean();
                                        }

                                        // When the flag is set, no bytes are read for that value
                                        // and MetaData_Value stays null; that null is what gets
                                        // written below.
                                        if (!isNull)
                                        {
                                            // Sizes on the wire: strings are length-prefixed, int
                                            // is 4 bytes, int64 and double are 8, decimal is 16,
                                            // and a DateTime is stored as an int64 tick count. An
                                            // unknown type reads no bytes and stores an empty
                                            // string.
                                            switch (MetaData_Types[MetaData_ColumnIndex])
                                            {
                                                case ColumnType.CT_STRING:
                                                    MetaData_Value = reader.ReadString();
                                                    break;
                                                case ColumnType.CT_INT:
                                                    MetaData_Value = reader.ReadInt32();
                                                    break;
                                                case ColumnType.CT_INT64:
                                                    MetaData_Value = reader.ReadInt64();
                                                    break;
                                                case ColumnType.CT_DOUBLE:
                                                    MetaData_Value = reader.ReadDouble();
                                                    break;
                                                case ColumnType.CT_DECIMAL:
                                                    MetaData_Value = reader.ReadDecimal();
                                                    break;
                                                case ColumnType.CT_DATETIME:
                                                    MetaData_Value = new DateTime(reader.ReadInt64());
                                                    break;
                                                default:
                                                    MetaData_Value = "";
                                                    break;
                                            }
                                        }
                                        // ignore data for nonexisting columns. This happens, if the backend reading code does not recognize
                                        // a new column type, for example
                                        // the row will be short a value, but we cannot help it
                                        if (MetaData_Columns[MetaData_ColumnIndex] != null)
                                        {
                                            // The value is written through the column's key
                                            // indexer. It may land in a freshly created column or
                                            // in the ID-column fallback chosen above.
                                            MetaData_Columns[MetaData_ColumnIndex][key] = MetaData_Value;
                                        }
                                    }
                                }
                            }
                            finally
                            {
                                // reset progress display
                                progressEvent.FireReset();
                            }
                        }
                    }
                    catch
                    {
                        // Any exception, including a cancellation, rolls back this layer's
                        // transaction and is rethrown to the caller.
                        RollbackTransaction();
                        throw;
                    }
                    finally
                    {
                        // CommitTransaction sits in the finally block, so it runs after both the
                        // success path and the catch.
                        CommitTransaction();
                    }
                }
                else
                {

                    // These five lists act as deduplication tables. Each format read is looked up
                    // with IndexOf, and its position is recorded in that object's
                    // ImportFormatData. Positions stay valid because the lists only ever grow by
                    // Add.
                    List<BrushDescription> brushes = new List<BrushDescription>();
                    List<PenDescription> pens = new List<PenDescription>();
                    List<SymbolDescription> symbols = new List<SymbolDescription>();
                    List<FontDescription> fonts = new List<FontDescription>();
                    List<PenDescription> labelPens = new List<PenDescription>();


                    // objectFormats holds the index of pen, symbol, brush  for each imported element. However, sorting by uid
                    // must be done first. Therefore, we store them in a
                    // cached list, something like a file for newly generated objects
                    using (CachedList<ImportFormatData> objectFormats = new CachedList<ImportFormatData>(Backend.CacheManager, null))
                    {

                        // Holds the new object keys in stream order. The attribute rows and format
                        // records later in the stream are matched to objects by this same
                        // position.
                        int[] range = null;
                        // the real work
                        Transaction ta = StartAndGetTransaction("TA_InsertObjects");
                        try
                        {
                            // As in the logical branch, the lock is taken before the memento of
                            // this layer is saved.
                            WriteLock(ta               );
                            ta.SaveObjectMemento(this);
                            using (GZipReadStream compressedStream = new GZipReadStream(stream))
                            using (BinaryReader reader = new BinaryReader(compressedStream))
                            {

                                // read header
                                byte[] projData = reader.ReadBytes(64); // SetProjection will check if this is a valid projection or abort

                                // The 64 projection bytes are always read to keep the stream
                                // aligned. They become the default projection only when the layer
                                // is empty.
                                if (LogicalObjectCount_Impl == 0)
                                {
                                    DefaultProjection = _project.Backend.CreateProjection(projData);
                                }

                                // This is the same resource-block format as in the logical branch.
                                // Here the resulting mapping is used later to re-key the symbols
                                // in the format chunk.
                                ProjectResourceType nextBlockType = (ProjectResourceType)reader.ReadByte();
                                importedKeyMapping = new Dictionary<int, int>(); // view index -> key of imported resource in _project
                                while (nextBlockType == ProjectResourceType.PRT_EMBEDDED_SYMBOL)
                                {
                                    byte resType = reader.ReadByte();
                                    int resViewIndex = reader.ReadInt32();
                                    int resSize = reader.ReadInt32();
                                    byte[] rsrc = reader.ReadBytes(resSize);
                                    IEmbeddedResource er;
                                    if (resType == 0)
                                    {
                                        er = _project.AddSharedResource(rsrc);
                                    }
                                    else
                                    {
                                        er = _project.AddExclusiveResource(rsrc);
                                    }
                                    importedKeyMapping[resViewIndex] = Tools.GetIntKey(er.Key); // for records to be imported, find the real resource key
                                    nextBlockType = (ProjectResourceType)reader.ReadByte();
                                }

                                // the geo objects backend-chunk
                                GEO_DATA_ElemCount = reader.ReadInt32();
                                // Records whether segmentation was switched off, so it can be
                                // switched back on once the body has been read. The test uses
                                // integer division: for an empty layer the right side is 0, so any
                                // non-empty import on a segmented layer turns segmentation off.
                                bool SegmentedConnected = false;
                                // segmented and too many elements => join. Otherwise, we'll have tons of
                                // segments with 3-10 elements each.
                                if (Segmented && GEO_DATA_ElemCount > LogicalObjectCount_Impl / BLOCKCODE_HIDDENOBJECTS)
                                {
                                    Segmented = false;
                                    SegmentedConnected = true;
                                }
                                // The size of the new geodata is stored as int32 and widened to
                                // long. It feeds the allocation hint and also the length of the
                                // geodata undo range.
                                long GEO_DATA_NewDataSize = reader.ReadInt32(); // in the file, this is int32...which is a pity.
                                // The first hint reserves object slots beyond ObjectCountHint and
                                // extends the geodata block by the incoming size. The second hint,
                                // inside the try, reserves slots based on the physical count.
                                AllocationHint(ObjectCountHint + GEO_DATA_ElemCount, 0, GeodataBlockSize + GEO_DATA_NewDataSize, 0);

                                // Progress covers three passes of n steps each: geometry from 0 to
                                // n-1, attributes from n to 2n-1, and formats from 2n to 3n-1. For
                                // example, n = 100 gives a range of 300.
                                Progress progress = new Progress("Progress_PasteGeoObjects", 0, 3 * GEO_DATA_ElemCount);
                                EventProgressParam progressEvent = _project.Backend.CreateProgress(progress);
                                progressEvent.FireStart();
                                try
                                {
                                    AllocationHint(PhysicalObjectCount_Impl + GEO_DATA_ElemCount, -1, -1, -1);
                                    ReallocMapLayers();
                                    // There is one slot per declared element; each slot is filled
                                    // with the key that InsertGeoObject_Unsorted_Impl returns.
                                    range = new int[GEO_DATA_ElemCount];
                                    // The current end of the geodata is passed by reference to
                                    // every insert, which moves it forward. It is also the start
                                    // of the geodata undo range saved below.
                                    long oldEnd = GetGeoDataEnd();
                                    if (GEO_DATA_ElemCount > 1000)
                                    { // no calls to this layer including locks, so the next few changes can be done unprotected.
                                        // Each call saves one byte range of a layer block, given
                                        // as block id, block offset, start within the block, and
                                        // length. Here the range is the geodata from oldEnd, for
                                        // the announced size of the new data.
                                        ta.SaveRawUndoData(this, 0, GeodataBlockOffset, oldEnd, GEO_DATA_NewDataSize);
                                        // For the sort order, the range starts after the header
                                        // plus one int per existing logical object and covers one
                                        // int per incoming element.
                                        ta.SaveRawUndoData(this, 3, _allocData.SortOrderOffset, sizeof(RGX_BlockHeader) + sizeof(int) * LogicalObjectCount_Impl, sizeof(int) * GEO_DATA_ElemCount);
                                        // When the physical and logical counts are equal, only the
                                        // tail beyond the existing entries is saved. For example,
                                        // with 500 objects and 2000 incoming, the int blocks are
                                        // saved from header plus 2000 bytes, for 8000 bytes.
                                        if (PhysicalObjectCount_Impl == LogicalObjectCount_Impl)
                                        {
                                            ta.SaveRawUndoData(this, 5, _allocData.GeoPointerListOffset, sizeof(RGX_BlockHeader) + sizeof(long) * PhysicalObjectCount_Impl, sizeof(long) * GEO_DATA_ElemCount);
                                            ta.SaveRawUndoData(this, 8, _allocData.MapAnchorsOffset, sizeof(RGX_BlockHeader) + sizeof(long) * PhysicalObjectCount_Impl, sizeof(long) * GEO_DATA_ElemCount);
                                            ta.SaveRawUndoData(this, 4, _allocData.SortIndexOffset, sizeof(RGX_BlockHeader) + sizeof(int) * PhysicalObjectCount_Impl, sizeof(int) * GEO_DATA_ElemCount);
                                            ta.SaveRawUndoData(this, 6, _allocData.ObjectKeyOffset, sizeof(RGX_BlockHeader) + sizeof(int) * PhysicalObjectCount_Impl, sizeof(int) * GEO_DATA_ElemCount);
                                            ta.SaveRawUndoData(this, 7, _allocData.ObjectKeyIndexOffset, sizeof(RGX_BlockHeader) + sizeof(int) * PhysicalObjectCount_Impl, sizeof(int) * GEO_DATA_ElemCount);

                                        }
                                        else
                                        {

                                            // When the counts differ, each list is saved from just
                                            // after its header and covers all existing plus
                                            // incoming entries. For example, 500 + 2000 longs
                                            // gives 20000 bytes.
                                            ta.SaveRawUndoData(this, 5, _allocData.GeoPointerListOffset, sizeof(RGX_BlockHeader), sizeof(long) * (PhysicalObjectCount_Impl + GEO_DATA_ElemCount));
                                            ta.SaveRawUndoData(this, 8, _allocData.MapAnchorsOffset, sizeof(RGX_BlockHeader), sizeof(long) * (PhysicalObjectCount_Impl + GEO_DATA_ElemCount));
                                            ta.SaveRawUndoData(this, 4, _allocData.SortIndexOffset, sizeof(RGX_BlockHeader), sizeof(int) * (PhysicalObjectCount_Impl + GEO_DATA_ElemCount));
                                            ta.SaveRawUndoData(this, 6, _allocData.ObjectKeyOffset, sizeof(RGX_BlockHeader), sizeof(int) * (PhysicalObjectCount_Impl + GEO_DATA_ElemCount));
                                            ta.SaveRawUndoData(this, 7, _allocData.ObjectKeyIndexOffset, sizeof(RGX_BlockHeader), sizeof(int) * (PhysicalObjectCount_Impl + GEO_DATA_ElemCount));

                                        }
                                    }
                                    // Each element is laid out as: the anchor's X and Y as int32,
                                    // a polygon count, and then for each polygon a point count
                                    // followed by X/Y int32 pairs. For example, one triangle takes
                                    // 2 + 1 + 1 + 6 ints.
                                    for (int GEO_DATA_Elem = 0; GEO_DATA_Elem < GEO_DATA_ElemCount; GEO_DATA_Elem++)
                                    {
                                        progressEvent.FireStep(GEO_DATA_Elem);
                                        if (progressEvent.Cancelled)
                                        {
                                            throw new TransactionCancelledException();
                                        }
                                        Point Anchor = new Point(reader.ReadInt32(), reader.ReadInt32());
                                        int polycount = reader.ReadInt32();
                                        Point[][] points = new Point[polycount][];
                                        for (int i = 0; i < polycount; i++)
                                        {
                                            int len = reader.ReadInt32();
                                            points[i] = new Point[len];
                                            for (int j = 0; j < len; j++)
                                            {
                                                points[i][j].X = reader.ReadInt32();
                                                points[i][j].Y = reader.ReadInt32();
                                            }
                                        }

                                        // The object is inserted unsorted. The returned key is
                                        // stored at the element's own position in range, so the
                                        // attribute and format passes can address it by index.
                                        UnboundGeoObject ugo = new UnboundGeoObject(points, Anchor);
                                        range[GEO_DATA_Elem] = InsertGeoObject_Unsorted_Impl(ugo, ta, ref oldEnd, -1);
                                    }

                                    // the attributes backend-chunk
                                    int MetaData_ColumnCount = reader.ReadInt32();
                                    ColumnType[] MetaData_Types = new ColumnType[MetaData_ColumnCount];
                                    Column[] MetaData_Columns = new Column[MetaData_ColumnCount];
                                    string[] MetaData_Names = new string[MetaData_ColumnCount];
                                    int[] MetaData_SuggestedLengths = new int[MetaData_ColumnCount];
                                    bool[] MetaData_Nullable = new bool[MetaData_ColumnCount];
                                    Dictionary<string, string>[] MetaData_Metadata = new Dictionary<string, string>[MetaData_ColumnCount];

                                    int MetaData_MemberKeyIndex = -1;
                                    bool MetaData_MemberFound = false;
                                    for (int MetaData_ColumnIndex = 0; MetaData_ColumnIndex < MetaData_ColumnCount; MetaData_ColumnIndex++)
                                    {
                                        bool isMember = reader.ReadBoolean();
                                        if (isMember)
                                        {
                                            MetaData_MemberKeyIndex = MetaData_ColumnIndex;
                                        }
                                        MetaData_Names[MetaData_ColumnIndex] = reader.ReadString();
                                        MetaData_Types[MetaData_ColumnIndex] = (ColumnType)reader.ReadByte();
                                        MetaData_SuggestedLengths[MetaData_ColumnIndex] = reader.ReadInt32();
                                        MetaData_Nullable[MetaData_ColumnIndex] = reader.ReadBoolean();
                                        int MetaData_MetadataCount = reader.ReadInt32();
                                        MetaData_Metadata[MetaData_ColumnIndex] = new Dictionary<string, string>();
                                        for (int MetadataElem = 0; MetadataElem < MetaData_MetadataCount; MetadataElem++)
                                        {
                                            string Metadata_Key = reader.ReadString();
                                            string Metadata_Value = reader.ReadString();
                                            MetaData_Metadata[MetaData_ColumnIndex][Metadata_Key] = Metadata_Value;
                                        }
                                        // This matching works as in the logical branch. Every
                                        // column chosen here is also stored for undo before any
                                        // value is written into it.
                                        MetaData_Columns[MetaData_ColumnIndex] = null;
                                        foreach (Column targetColumn in _columns)
                                        {
                                            if (targetColumn.Name.Equals(MetaData_Names[MetaData_ColumnIndex]))
                                            {
                                                if (targetColumn.Type == ColumnType.CT_STRING || MetaData_Types[MetaData_ColumnIndex] != ColumnType.CT_STRING)
                                                {
                                                    MetaData_Columns[MetaData_ColumnIndex] = targetColumn;
                                                    // The whole column is stored in the transaction, so
                                                    // rolling back restores its values as they were
                                                    // before the import.
                                                    targetColumn.StoreAllForUndo(ta);
                                                    if (targetColumn.IsIDColumn)
                                                    {
                                                        MetaData_MemberFound = true;
                                                    }
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    // use member column if same exists
                                    if (!MetaData_MemberFound && MetaData_MemberKeyIndex >= 0
                                        && MetaData_Columns[MetaData_MemberKeyIndex] == null)
                                    {
                                        // This is the same ID-column fallback as in the logical
                                        // branch, except that the chosen column is also stored for
                                        // undo.
                                        foreach (Column targetColumn in _columns)
                                        {
                                            if (targetColumn.IsIDColumn)
                                            {
                                                MetaData_Columns[MetaData_MemberKeyIndex] = targetColumn;
                                                targetColumn.StoreAllForUndo(ta);
                                                break;
                                            }
                                        }
                                    }
                                    // lacking columns?
                                    // create if necessary
                                    for (int MetaData_ColumnIndex = 0; MetaData_ColumnIndex < MetaData_ColumnCount; MetaData_ColumnIndex++)
                                    {
                                        // Unmatched columns are appended at the end and stored for
                                        // undo right after they are created. Their metadata pairs
                                        // are then copied from the descriptor.
                                        if (MetaData_Columns[MetaData_ColumnIndex] == null)
                                        {
                                            MetaData_Columns[MetaData_ColumnIndex]
                                                = (Column)AddColumn(
                                                    ColumnCount,
                                                    MetaData_Names[MetaData_ColumnIndex],
                                                    MetaData_Types[MetaData_ColumnIndex],
                                                    MetaData_SuggestedLengths[MetaData_ColumnIndex]);
                                            MetaData_Columns[MetaData_ColumnIndex].StoreAllForUndo(ta);
                                            foreach (KeyValuePair<string, string> kvp in MetaData_Metadata[MetaData_ColumnIndex])
                                            {
                                                MetaData_Columns[MetaData_ColumnIndex].Metadata[kvp.Key] = kvp.Value;
                                            }
                                        }
                                    }
                                    // Attribute progress continues from n. Exactly n rows are
                                    // read, one for each key in range.
                                    int MetaData_RecordCounter = GEO_DATA_ElemCount;
                                    foreach (int key in range)
                                    {
                                        progressEvent.FireStep(MetaData_RecordCounter++);
                                        if (progressEvent.Cancelled)
                                        {
                                            throw new TransactionCancelledException();
                                        }
                                        for (int MetaData_ColumnIndex = 0; MetaData_ColumnIndex < MetaData_ColumnCount; MetaData_ColumnIndex++)
                                        {
                                            object MetaData_Value = null;
                                            bool isNull = false;

                                            if (MetaData_Nullable[MetaData_ColumnIndex])
                                            {
                                                isNull = reader.ReadBoolean();
                                            }

                                            // In this branch, a flagged null is written as
                                            // DBNull.Value rather than as a null reference.
                                            if (isNull)
                                            {
                                                MetaData_Value = DBNull.Value;
                                            }
                                            else
                                            {
                                                switch (MetaData_Types[MetaData_ColumnIndex])
                                                {
                                                    case ColumnType.CT_STRING:
                                                        MetaData_Value = reader.ReadString();
                                                        break;
                                                    case ColumnType.CT_INT:
                                                        MetaData_Value = reader.ReadInt32();
                                                        break;
                                                    case ColumnType.CT_INT64:
                                                        MetaData_Value = reader.ReadInt64();
                                                        break;
                                                    case ColumnType.CT_DOUBLE:
                                                        MetaData_Value = reader.ReadDouble();
                                                        break;
                                                    case ColumnType.CT_DECIMAL:
                                                        MetaData_Value = reader.ReadDecimal();
                                                        break;
                                                    case ColumnType.CT_DATETIME:
                                                        MetaData_Value = new DateTime(reader.ReadInt64());
                                                        break;
                                                    default:
                                                        MetaData_Value = "";
                                                        break;
                                                }
                                            }
                                            // ignore data for nonexisting columns. This happens, if the backend reading code does not recognize
                                            // a new column type, for example
                                            // the row will be short a value, but we cannot help it
                                            if (MetaData_Columns[MetaData_ColumnIndex] != null)
                                            {
                                                // SetValue receives the transaction, so each value
                                                // written is tied to the same rollback as the
                                                // geometry.
                                                MetaData_Columns[MetaData_ColumnIndex].SetValue(key, MetaData_Value, ta);
                                            }
                                        }
                                    }

                                    // the Map anchors backend-chunk
                                    // AND some formats
                                    for (int i = 0; i < range.Length; i++)
                                    {
                                        progressEvent.FireStep(MetaData_RecordCounter++);
                                        if (progressEvent.Cancelled)
                                        {
                                            throw new TransactionCancelledException();
                                        }

                                        // Each object gets its own record, which holds indexes
                                        // into the deduplication lists rather than the
                                        // descriptions themselves.
                                        ImportFormatData importFormatData = new ImportFormatData();

                                        // The map anchor is set for the key at the same position
                                        // in range, again without sorting.
                                        SetMapAnchor_Unsorted_Impl(range[i], new Point(reader.ReadInt32(), reader.ReadInt32()), ta);

                                        RGX_PenDescription rgxpen;
                                        switch (_layerType)
                                        {
                                            case LayerType.RGXLT_Symbol:
                                                RGX_SymbolDescription rgxsym = RGX_SymbolDescription.ReadFrom(reader);
                                                SymbolDescription sym = rgxsym.ToSymbolDescription();
                                                // The symbol's key in the stream is a view index. It
                                                // is looked up in importedKeyMapping and rebuilt as
                                                // a PRT_EMBEDDED_SYMBOL key for the project's
                                                // resource. A missing index throws
                                                // KeyNotFoundException, and the catch then rolls the
                                                // import back.
                                                int key = Tools.GetIntKey(sym.SymbolKey);
                                                int resourceIndexInFile = importedKeyMapping[key];
                                                sym.SymbolKey = Tools.CreateResourceKey(ProjectResourceType.PRT_EMBEDDED_SYMBOL, resourceIndexInFile);
                                                // Deduplication happens after the re-keying, so
                                                // symbols that become equal share one index. For
                                                // example, the formats A, B, A produce indexes 0, 1,
                                                // 0 and the list [A, B]. IndexOf scans the list
                                                // linearly.
                                                int symbolIndex = symbols.IndexOf(sym);
                                                if (symbolIndex >= 0) { importFormatData.SymbolIndex = symbolIndex; }
                                                else { importFormatData.SymbolIndex = symbols.Count; symbols.Add(sym); }

                                                break;
                                            case LayerType.RGXLT_Line:
                                                rgxpen = RGX_PenDescription.ReadFrom(reader);
                                                PenDescription pen = rgxpen.ToPenDescription();
                                                // Line pens use the same lookup-or-append pattern.
                                                // Equality of PenDescription decides whether two
                                                // objects share an index.
                                                int penIndex = pens.IndexOf(pen);
                                                if (penIndex >= 0) { importFormatData.PenIndex = penIndex; }
                                                else { importFormatData.PenIndex = pens.Count; pens.Add(pen); }
                                                break;
                                            case LayerType.RGXLT_Region:
                                                // A region reads its brush and then its outline pen.
                                                // Outline pens share the pens list, and the brush
                                                // has a separate index space.
                                                RGX_BrushDescription rgxbrush = RGX_BrushDescription.ReadFrom(reader);
                                                BrushDescription brush = rgxbrush.ToBrushDescription();
                                                int brushIndex = brushes.IndexOf(brush);
                                                if (brushIndex >= 0) { importFormatData.BrushIndex = brushIndex; }
                                                else { importFormatData.BrushIndex = brushes.Count; brushes.Add(brush); }
                                                rgxpen = RGX_PenDescription.ReadFrom(reader);
                                                PenDescription aroundPen = rgxpen.ToPenDescription();
                                                int aroundPenIndex = pens.IndexOf(aroundPen);
                                                if (aroundPenIndex >= 0) { importFormatData.PenIndex = aroundPenIndex; }
                                                else { importFormatData.PenIndex = pens.Count; pens.Add(aroundPen); }
                                                break;
                                        }

                                        // Every layer type reads a font and a label pen after its
                                        // type-specific part, so these fields are always present
                                        // in the stream.
                                        RGX_FontDescription rgxfont = RGX_FontDescription.ReadFrom(reader);
                                        FontDescription font = rgxfont.ToFontDescription();
                                        int fontIndex = fonts.IndexOf(font);
                                        if (fontIndex >= 0) { importFormatData.FontIndex = fontIndex; }
                                        else { importFormatData.FontIndex = fonts.Count; fonts.Add(font); }

                                        rgxpen = RGX_PenDescription.ReadFrom(reader);
                                        PenDescription labelPen = rgxpen.ToPenDescription();
                                        // Label pens are kept in their own list, so their indexes
                                        // do not interfere with outline or line pen indexes even
                                        // when the descriptions are equal.
                                        int labelPenIndex = labelPens.IndexOf(labelPen);
                                        if (labelPenIndex >= 0) { importFormatData.LabelPenIndex = labelPenIndex; }
                                        else { importFormatData.LabelPenIndex = labelPens.Count; labelPens.Add(labelPen); }

                                        // The label position is read in its export form and
                                        // converted to the runtime form before it is stored.
                                        Export_LabelPosition exp_labelPos = Export_LabelPosition.ReadFrom(reader);
                                        importFormatData.LabelPosition = exp_labelPos.ToLabelPosition();

                                        // Entries are appended in the same order as range, and
                                        // FormatAfterObjectImport pairs them by position.
                                        objectFormats.Add(importFormatData);
                                    }

                                    // A missing default or label renderer is created from the
                                    // built-in renderer types first, so there is always a target
                                    // for formatting.
                                    if (_defaultRenderer == null)
                                    {
                                        _defaultRenderer = (IBackendRenderer)_project.CreateLayerRenderer((ushort)BuiltinLayerRendererType.IndividualRenderer, this);
                                    }
                                    if (_labelRenderer == null)
                                    {
                                        _labelRenderer = (IBackendRenderer)_project.CreateLayerRenderer((ushort)BuiltinLayerRendererType.LabelRenderer, this);
                                    }
                                    // Per renderer, the memento is saved, references are fixed,
                                    // REFERENCE_FIXING_ACTIVE is set to false and the full state
                                    // is stored for undo. The parameter stays false while
                                    // FormatAfterObjectImport runs and is set back to true
                                    // afterwards.
                                    ta.SaveObjectMemento(_defaultRenderer);
                                    ((SymeLor.GeoMarketing.Backend.Renderers.IndividualRenderer)_defaultRenderer).FixReferences(ta);
                                    _defaultRenderer.SetParameter("REFERENCE_FIXING_ACTIVE", false);
                                    ta.SaveObjectMemento(_labelRenderer);
                                    ((SymeLor.GeoMarketing.Backend.Renderers.LabelRenderer)_labelRenderer).FixReferences(ta);
                                    _labelRenderer.SetParameter("REFERENCE_FIXING_ACTIVE", false);
                                    ((SymeLor.GeoMarketing.Backend.Renderers.IndividualRenderer)_defaultRenderer).StoreAllForUndo(ta);
                                    ((SymeLor.GeoMarketing.Backend.Renderers.LabelRenderer)_labelRenderer).StoreAllForUndo(ta);
                                    // FormatAfterObjectImport receives the five deduplicated
                                    // lists, the per-object index records and the new keys, and
                                    // applies them through the two renderers.
                                    FormatAfterObjectImport(brushes, pens, symbols, fonts, labelPens, objectFormats,
                                        range, _defaultRenderer, _labelRenderer);
                                    // Reference fixing is switched back on only after all imported
                                    // objects have been formatted.
                                    _defaultRenderer.SetParameter("REFERENCE_FIXING_ACTIVE", true);
                                    _labelRenderer.SetParameter("REFERENCE_FIXING_ACTIVE", true);
                                }
                                finally
                                {
                                    // reset progress display
                                    progressEvent.FireReset();
                                }
                                // This runs after the reader's using block ends. It switches
                                // segmentation back on only if the size test above turned it off.
                                if (SegmentedConnected) { Segmented = true; }
                            }

                            // layers that reference this layer might have to add formatting records,
                            // but only if they are linked (if they are part of some map).
                            List<MapLayer> referencingLinkedLayers = new List<MapLayer>();
                            // Collects the map layers that reference this layer. Each one gets its
                            // own queued formatting action below.
                            _project.GetReferencingMapLayers(this, referencingLinkedLayers);

                            foreach (MapLayer referencingMapLayer in referencingLinkedLayers)
                            {
                                // Copied into a local so that each queued action works on its own
                                // map layer.
                                MapLayer ml = referencingMapLayer;
                                // The action is queued on the transaction rather than run now. It
                                // captures the deduplication lists, objectFormats and range so it
                                // can format the same objects in the referencing layer.
                                ta.QueueAction( (dummy)
                                =>
                                {
                                    // Each referencing layer's owning Layout gets its own
                                    // transaction and write lock, separate from this layer's
                                    // transaction.
                                    Transaction ta1 = ((Layout)ml.Map.Owner).StartAndGetTransaction("TA_FormatObject");
                                    try
                                    {  ((Layout)ml.Map.Owner).WriteLock(ta1);
                                        IBackendRenderer def = null;
                                        // Only the first IndividualRenderer in the list is
                                        // prepared. If there is none, def stays null and that null
                                        // is what FormatAfterObjectImport receives.
                                        foreach (ILayerRenderer r in ml.Renderers)
                                        {
                                            IBackendRenderer ibr = (IBackendRenderer)r;
                                            if (ibr is SymeLor.GeoMarketing.Backend.Renderers.IndividualRenderer)
                                            {
                                                def = ibr;
                                                ta1.SaveObjectMemento(def);
                                                ((SymeLor.GeoMarketing.Backend.Renderers.IndividualRenderer)def).FixReferences(ta1);
                                                def.SetParameter("REFERENCE_FIXING_ACTIVE", false);
                                                ((SymeLor.GeoMarketing.Backend.Renderers.IndividualRenderer)def).StoreAllForUndo(ta1);
                                                break;
                                            }
                                        }
                                        // The label renderer may be null. Then it is neither
                                        // prepared nor re-enabled, and null is passed on.
                                        IBackendRenderer lbl = (IBackendRenderer)ml.LabelRenderer;
                                        if (lbl != null)
                                        {
                                            ta1.SaveObjectMemento(lbl);
                                            ((SymeLor.GeoMarketing.Backend.Renderers.LabelRenderer)lbl).FixReferences(ta1);
                                            lbl.SetParameter("REFERENCE_FIXING_ACTIVE", false);
                                            ((SymeLor.GeoMarketing.Backend.Renderers.LabelRenderer)lbl).StoreAllForUndo(ta1);
                                        }

                                        // The progress range here is one step per imported object,
                                        // and the label is formatted with the owning layout's
                                        // name.
                                        Progress progress = new Progress("Progress_PasteAdjustMapLayer", 0, range.Length);
                                        progress.SetFormatArgs(((Layout)ml.Map.Owner).Name);
                                        EventProgressParam progressEvent = _project.Backend.CreateProgress(progress);
                                        progressEvent.FireStart();
                                        try
                                        {
                                            FormatAfterObjectImport(brushes, pens, symbols, fonts, labelPens, objectFormats,
                                                range, def, lbl);
                                        }
                                        finally
                                        {
                                            // reset progress display
                                            progressEvent.FireReset();
                                        }
                                        // Reference fixing is switched back on only for renderers
                                        // that were actually prepared above.
                                        if (def != null) { def.SetParameter("REFERENCE_FIXING_ACTIVE", true); };
                                        if (lbl != null) { lbl.SetParameter("REFERENCE_FIXING_ACTIVE", true); }
                                    }
                                    catch
                                    {
                                        ((Layout)ml.Map.Owner).RollbackTransaction();
                                        // A failure inside the action rolls back the Layout's
                                        // transaction and is rethrown from the queued action.
                                        throw;
                                    }
                                    finally
                                    {
                                        ((Layout)ml.Map.Owner).CommitTransaction();
                                    }
                                }
                                );
                            }

                        }
                        catch
                        {
                            // Any failure in the raw-geometry branch, including a cancellation or
                            // an unknown symbol key, rolls back this layer's transaction and is
                            // rethrown.
                            RollbackTransaction();
                            throw;
                        }
                        finally
                        {
                            // As in the logical branch, CommitTransaction runs in the finally
                            // block after both the success path and the catch.
                            CommitTransaction();
                        }

                    }

                }
                // Returns the element count the stream declared. For logical layers this can
                // differ from the number of keys InsertElement created.
                return GEO_DATA_ElemCount;

            }
        }

    }
}
