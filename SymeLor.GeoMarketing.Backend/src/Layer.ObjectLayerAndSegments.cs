/*
 * Part of the layer class with routines that copy a layer into another project, fill a column with
 * unique IDs, rankings or ABC labels, clear a distance matrix, delete all objects, and add,
 * replace or split polyline segments shared by objects. Most routines that change data take a
 * write lock on a transaction and record undo data before writing to project blocks. Duplication
 * first writes the new layer's description block and registers the layer. It then fills the key,
 * key-index, sort-index, sort-order and map-anchor blocks and lets each column copy its own
 * blocks. Splitting a segment appends the shorter half through AddSegment and rewrites each nearby
 * object that references the old segment.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;
using System.Reflection;
using SymeLor.GeoMarketing.Backend.Renderers;

namespace SymeLor.GeoMarketing.Backend
{
  /// <summary>
  /// Marketing layer (Marktlayer) that contains table and point data.
  /// </summary>
  public partial class Layer : ProjectMember, ILayer
{
    #region Backend methods (unmanaged in original backend)

    // The following methods are only used by the import transaction.


    unsafe Layer DuplicateObjectLayer_Impl(Project newProject, Progress outerProgress, ObjectOrderDictionary objectOrders, bool createNewKey)
    {
       // The copy keeps the source key unless a new one is requested; the new key is derived from
       // a fresh member key of the target project.
       string key = _key;
      if (createNewKey)
        key = Tools.CreateResourceKey(ProjectResourceType.Layer, newProject.CreateMemberKey());
      // step 1: Determine minimum acceptable version
      ushort version = GetMinimumVersion(false);
      // The target project is raised to at least the version this layer needs, so the stored
      // format can describe everything written below.
      newProject.ForceMinimumVersion(version);
      // Versions above 2816 (11 * 256) store the layer description as an XML block; lower versions
      // use the binary layout built in the else branch.
      bool isMn = version > 11 * 256;
      Layer result = null;
      // The step total matches the steps fired on the binary path: seven fixed steps plus one per
      // column. A layer with 3 columns therefore reports 10 steps. The XML path skips one fixed
      // step.
      Progress prog = outerProgress.CreateChild("Progress_ReorgLayer", 0, 7 + _columns.Count);
      prog.IsLast = false;
      prog.SetFormatArgs(_name);
      // The progress wrapper is reset in the finally block whether the copy succeeds, fails or is
      // cancelled.
      var newLayerProgressParam = _project.Backend.CreateProgress(prog);
      newLayerProgressParam.FireStart();
      int step = 0;
      try
      {
        newLayerProgressParam.FireStep(step++);
        if (newLayerProgressParam.Cancelled) throw new TransactionCancelledException();
        long entireBlockOffset = -1;
        int elementSizes = 0;
        bool dummy = false;
        foreach (LayoutElement el in _elements)
          elementSizes += el.PrepareExport(null, null, LayoutExportCoverage.AsTemplate, null, null, null, ref dummy);
        CacheManager man = Backend.CacheManager;
        int projectID = _project.ID;
        if (isMn)
        {
          var xml = CreateXml(false, null, null, null, _allocData, 0, false, false);
          entireBlockOffset = newProject.SaveXmlBlock(xml, -1, key);
        }
        else
        {
          // The block size is computed in advance because AllocateBlock needs the exact size, and
          // the writes below must fill the same sequence: allocation data, layer description,
          // columns, quickinfo lines, layout elements.
          long size = // data block header
            sizeof(RGX_LayerAllocationData) // and inner data block (render structures)
            + sizeof(RGX_LayerVariableDescription);
          foreach (Column col in _columns) size += col.SpaceNeeded(); // inner data blocks (column structures)

          size += 8 + 4; // number of quickinfo rules
          size += elementSizes; // layout blocks

          QuickinfoLine[] defaultQuickinfo = _defaultQuickinfo;
          size += 4;
          for (int i = 0; i < defaultQuickinfo.Length; ++i)
          {
            // Twelve fixed bytes per line match the column ID and the two length fields written in
            // the loop below; the string bytes are added separately.
            size += 12;
            if (defaultQuickinfo[i].Prefix != null)
              size += Encoding.UTF8.GetByteCount(defaultQuickinfo[i].Prefix);
            if (defaultQuickinfo[i].Suffix != null)
              size += Encoding.UTF8.GetByteCount(defaultQuickinfo[i].Suffix);
          }

          // do the steps
          newLayerProgressParam.FireStep(step++);
          if (newLayerProgressParam.Cancelled) throw new TransactionCancelledException();
          // The block header lives in front of the payload, so its size is added to the computed
          // payload size.
          entireBlockOffset = newProject.AllocateBlock(Tools.GetIntKey(key), size + sizeof(RGX_BlockHeader));
          using (CacheBlockStream blocks = new CacheBlockStream(newProject, entireBlockOffset, key, false))
          using (BinaryWriter stream = new BinaryWriter(blocks))
          {
            long startOffset = stream.BaseStream.Position;
            // duplicate allocdata
            RGX_LayerAllocationData allocData = _allocData;
            RGX_LayerVariableDescription layerDesc = CreateLayerDescription();
            // Clears bit 1 (mask 0xFD) of the description flags in the copy and keeps all other
            // bits.
            layerDesc.Flags = (byte)(layerDesc.Flags & 0xFD);
             // The geo index and segment data are not copied into this block, so their offsets are
             // set to -1 in the duplicate.
             allocData.GeoIndexOffset = -1;
             allocData.SegmentDataOffset = -1;
             allocData.WriteTo(stream);
             layerDesc.WriteTo(stream);
             foreach (Column col in _columns)
               col.SaveTo(stream, false);

            stream.Write(defaultQuickinfo.Length);
            for (int i = 0; i < defaultQuickinfo.Length; ++i)
            {
              stream.Write(defaultQuickinfo[i].ColumnID);
              // A null prefix or suffix is stored as length 0 with no bytes; otherwise a length
              // prefix is followed by the UTF-8 bytes, as counted in the size pass above.
              if (defaultQuickinfo[i].Prefix == null)
                stream.Write(0);
              else
              {
                byte[] prefixBytes = Encoding.UTF8.GetBytes(defaultQuickinfo[i].Prefix);
                stream.Write(prefixBytes.Length);
                stream.Write(prefixBytes);
              }
              if (defaultQuickinfo[i].Suffix == null)
                stream.Write(0);
              else
              {
                byte[] suffixBytes = Encoding.UTF8.GetBytes(defaultQuickinfo[i].Suffix);
                stream.Write(suffixBytes.Length);
                stream.Write(suffixBytes);
              }
            }

            foreach (LayoutElement el in _elements)
              el.Export(stream, null);
          }
        }
        // The layer is created from the block just written, so its columns are loaded in the same
        // order as this layer's columns; the column loop at the end pairs them by index.
        result = new Layer(newProject, Tools.GetIntKey(key), _name, newProject.GetFolder(_parentFolder.Key),
                   _layerType, entireBlockOffset, isMn);
        newProject.AddMember(result);
        result.LoadExtendedData();
        // now reserve space for blocks and copy them
        var objectOrder = new List<ImportObjectDescription>(PhysicalObjectCount_Impl);
        for (int i = 0; i < PhysicalObjectCount_Impl; ++i)
        { // outside ObjectID list while importing
          var oid = new ImportObjectDescription();
          oid.ObjectIndex = i;
          objectOrder.Add(oid);
        }
        objectOrders[Key] = objectOrder;

        // Reorganize all blocks and recreate sorting structures
        newLayerProgressParam.FireStep(step++);
        if (newLayerProgressParam.Cancelled) throw new TransactionCancelledException();
        // The key block holds one 4-byte key per object with a minimum of 8 bytes, so an empty or
        // one-object layer still gets an 8-byte payload.
        result._allocData.ObjectKeyOffset = newProject.AllocateBlock(Tools.GetIntKey(key),
          Math.Max(8, 4 * objectOrder.Count) + sizeof(RGX_BlockHeader));
        int[] sorterOut = new int[objectOrder.Count];
        int[] sorter = new int[objectOrder.Count];
        using (CacheBlockStream blocks = new CacheBlockStream(newProject, result._allocData.ObjectKeyOffset, key, false))
        using (BinaryWriter stream = new BinaryWriter(blocks))
        {
          long startOffset = stream.BaseStream.Position;
          for (int i = 0; i < objectOrder.Count; ++i)
          {
            var oid = objectOrder[i];
            sorterOut[i] = i;
            // Keys are written in unsorted object order; sorter keeps them for the key-ordered
            // index built next.
            sorter[i] = (int)UnsortedIndexToKey_Impl(oid.ObjectIndex);
            stream.Write(sorter[i]);
          }
          while (stream.BaseStream.Position < startOffset + 4 * objectOrder.Count)
            stream.Write(unchecked((byte)-1));
        }

        newLayerProgressParam.FireStep(step++);
        if (newLayerProgressParam.Cancelled) throw new TransactionCancelledException();
        // Sorting the keys carries the positions along, so sorterOut lists unsorted indices in
        // ascending key order. Keys [30, 10, 20] give sorterOut [1, 2, 0].
        Array.Sort(sorter, sorterOut);
        result._allocData.ObjectKeyIndexOffset = newProject.AllocateBlock(Tools.GetIntKey(key), Math.Max(8, 4 * objectOrder.Count) + sizeof(RGX_BlockHeader));
        using (CacheBlockStream blocks = new CacheBlockStream(newProject, result._allocData.ObjectKeyIndexOffset, key, false))
        using (BinaryWriter stream = new BinaryWriter(blocks))
        {
          long startOffset = stream.BaseStream.Position;
          for (int i = 0; i < objectOrder.Count; ++i)
            stream.Write(sorterOut[i]);
          // Unused space up to the 8-byte minimum is filled with 0xFF bytes.
          while (stream.BaseStream.Position < startOffset + Math.Max(8, 4 * objectOrder.Count))
            stream.Write(unchecked((byte)-1));
        }

        newLayerProgressParam.FireStep(step++);
        if (newLayerProgressParam.Cancelled) throw new TransactionCancelledException();
        // The sort-index block maps each unsorted object index to its sorted index, taken from the
        // source layer.
        result._allocData.SortIndexOffset = newProject.AllocateBlock(Tools.GetIntKey(key), Math.Max(8, 4 * objectOrder.Count) + sizeof(RGX_BlockHeader));
        using (CacheBlockStream blocks = new CacheBlockStream(newProject, result._allocData.SortIndexOffset, key, false))
        using (BinaryWriter stream = new BinaryWriter(blocks))
        {
          long startOffset = stream.BaseStream.Position;
          for (int i = 0; i < objectOrder.Count; ++i)
          {
            var oid = objectOrder[i];
            sorterOut[i] = i;
            sorter[i] = UnsortedIndexToSortedIndex_Impl(oid.ObjectIndex);
            stream.Write(sorter[i]);
          }
          while (stream.BaseStream.Position < startOffset + Math.Max(8, 4 * objectOrder.Count))
            stream.Write(unchecked((byte)-1));
        }

        newLayerProgressParam.FireStep(step++);
        if (newLayerProgressParam.Cancelled) throw new TransactionCancelledException();
        Array.Sort(sorter, sorterOut);
        // The sort-order block is sized by the layout element count and holds each element's
        // UnsortedIndex in element list order.
        result._allocData.SortOrderOffset = newProject.AllocateBlock(Tools.GetIntKey(key),
          Math.Max(8, 4 * _elements.Count) + sizeof(RGX_BlockHeader));
        using (CacheBlockStream blocks = new CacheBlockStream(newProject, result._allocData.SortOrderOffset, key, false))
        using (BinaryWriter stream = new BinaryWriter(blocks))
        {
          long startOffset = stream.BaseStream.Position;
          for (int i = 0; i < _elements.Count; ++i)
          {
            var el = _elements[i];
            stream.Write(el.UnsortedIndex);
          }
          while (stream.BaseStream.Position < startOffset + Math.Max(8, 4 * _elements.Count))
            stream.Write(unchecked((byte)-1));
        }

        newLayerProgressParam.FireStep(step++);
        if (newLayerProgressParam.Cancelled) throw new TransactionCancelledException();
        // Map anchors take 8 bytes per object, X then Y as two 4-byte integers, and the padding
        // here is zero rather than 0xFF.
        result._allocData.MapAnchorsOffset = newProject.AllocateBlock(Tools.GetIntKey(key),
            Math.Max(8, 8 * objectOrder.Count) + sizeof(RGX_BlockHeader));
        using (CacheBlockStream blocks = new CacheBlockStream(newProject, result._allocData.MapAnchorsOffset, key, false))
        using (BinaryWriter stream = new BinaryWriter(blocks))
        {
          long startOffset = stream.BaseStream.Position;
          for (int i = 0; i < objectOrder.Count; ++i)
          {
            var desc = objectOrder[i];
            Point p = GetRelativeMapAnchor_Unsorted_Impl(desc.ObjectIndex);
            stream.Write(p.X);
            stream.Write(p.Y);
          }
          while (stream.BaseStream.Position < startOffset + Math.Max(8, 8 * objectOrder.Count))
            stream.Write((byte)0);
        }

        // One header cache is shared by all column copies and released in the finally block even
        // when a column copy throws or the copy is cancelled.
        CachedList<int> blockHeaders = null;
        try
        {
          for (int i = 0; i < _columns.Count; ++i)
          {
            newLayerProgressParam.FireStep(step++);
            if (newLayerProgressParam.Cancelled) throw new TransactionCancelledException();
            // Each source column writes its data blocks into the matching column of the new layer
            // in the object order built above.
            _columns[i].DuplicateBlocks(objectOrder, ref blockHeaders, result._columns[i]);
          }
        }
        finally
        {
          if (blockHeaders != null)
          {
            blockHeaders.Dispose();
            blockHeaders = null;
          }
        }
        // The offsets assigned to result._allocData above are only persisted by this save.
        result.Save();
        return result;
      }
      catch
      {
        // On any failure or cancel, the partly built layer is removed from the target project and
        // the table of contents is saved without it; the exception is then rethrown.
        if (result != null)
        {
          newProject.RemoveMember(result);
          newProject.SaveTOC();
        }
        newLayerProgressParam.Progress.IsLast = true;
        throw;
      }
      finally
      {
        newLayerProgressParam.FireReset();
      }
    }

    /// <summary>
    /// Returns a unique ID for a new object. The pattern to create the ID is defined by the input parameter 'pattern', where a '#'-character marks the position of the numeric part.
    /// If the ID column of the layer is not present or inactive, an exception is thrown.
    /// </summary>
    /// <param name="pattern"></param>
    /// <returns></returns>
    public string CreateUniqueID(string pattern)
    {
      // Numbers are tried from 1 upward until the ID column lacks the value. "Store-#" yields
      // "Store-1", then "Store-2" and so on; a pattern without '#' gets one appended, so "A"
      // yields "A1".
      if (_disposed)
        throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
      Transaction ta = StartAndGetTransaction(null);
      try
      {
        // Only a read lock is taken because the method searches the ID column and writes nothing.
        ReadLock(ta);
        if (!pattern.Contains("#"))
          pattern += "#";
        var idCol = (Column)IDColumn;
        uint nr = 1;
        string result;
        while (true)
        {
          result = pattern.Replace("#", nr.ToString());
          // Once the candidate exceeds the ID column's length, no larger number can fit, so the
          // search stops with an exception.
          if (result.Length > idCol.Length)
            throw new ArgumentException("Err_PatternTooLong");
          if (idCol.FindValue(result) < 0)
            break;
          ++nr;
        }
        return result;
      }
      catch
      {
        RollbackTransaction();
        throw;
      }
      finally { CommitTransaction(); }
    }

    /// <summary>
    /// Creates a ranking of the non-null objects ignoring deleted or grouped objects.
    /// </summary>
    /// <param name="valueColumnID">The value column's ID.</param>
    /// <param name="rankColumnID">The target column's ID.</param>
    /// <param name="ascending">
    /// True to sort ascending (most negative first), false to sort descending (most positive first).
    /// </param>
    public void CreateRanking(int valueColumnID, int rankColumnID, bool ascending)
    {
      // Ranks follow competition order: equal values share a rank and the next distinct value
      // skips ahead. Descending values [9, 7, 7, 5] receive ranks 1, 2, 2, 4.
      if (_disposed)
        throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
      Transaction ta = StartAndGetTransaction("TA_CreateRanking");
      try
      {
        WriteLock(ta);
        var col = (Column)GetColumnByID(valueColumnID);
        if (col == null) throw new ArgumentException("Err_ValueColumnInvalid");
        var labelCol = (Column)GetColumnByID(rankColumnID);
        if (labelCol == null) throw new ArgumentException("Err_LabelColumnInvalid");
        // The whole rank column is saved for undo because any object's cell may be overwritten.
        labelCol.StoreAllForUndo(ta);
        // Both arrays are sized by the column's non-null count, which the loop below relies on to
        // hold every non-deleted, non-grouped, non-null object.
        int[] unsortedIndices = new int[col.NonNullObjectCount_Impl];
        decimal[] valueList = new decimal[col.NonNullObjectCount_Impl];
        int nonNullIndex = 0;
        for (int sortedIndex = 0; sortedIndex < _physicalObjectCount; ++sortedIndex)
          if (!IsDeletedOrGrouped_Impl(sortedIndex))
            if (col.IsNullable_Impl && col.IsNull_Impl(sortedIndex))
              labelCol.SetValue(sortedIndex, DBNull.Value, ta);
            else
            {
              unsortedIndices[nonNullIndex] = sortedIndex;
              valueList[nonNullIndex] = col.GetValueAsDecimal(sortedIndex);
              ++nonNullIndex;
            }
        // Sorting the values carries each object index along, so the two arrays stay paired.
        Array.Sort(valueList, unsortedIndices);
        if (!ascending)
        {
          // Reversing the ascending order gives descending order; equal values keep a shared rank
          // either way.
          Array.Reverse(valueList);
          Array.Reverse(unsortedIndices);
        }
        int rank = 0;
        for (int i = 0; i < unsortedIndices.Length; ++i)
        {
          // The rank changes only where the value differs from the previous one, and it becomes
          // the position i, which skips the positions taken by ties.
          if (i == 0 || valueList[i] != valueList[i - 1]) rank = i;
          labelCol.SetValue(unsortedIndices[i], (object)(rank + 1), ta);
        }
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
    /// Creates an ABC classification of the specified layer, value and label columns. Classifies up to
    /// 100 percent, discards the rest which will have the default (deleted) label.
    /// </summary>
    /// <param name="valueColumnID">The id of the value column.</param>
    /// <param name="labelColumnID">The id of the label column.</param>
    /// <param name="percentages">A list of numbers where the percentages ends. Only 100 or lower are valid. The list must be sorted ascending.</param>
    /// <param name="labels">The labels that correspond with percentages.</param>
    public void ClassifyABC(int valueColumnID, int labelColumnID, float[] percentages, object[] labels)
    {
      if (_disposed)
        throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
      // No thresholds means no classes, so the method returns before starting a transaction.
      if (percentages == null || percentages.Length == 0)
        return;
      Transaction ta = StartAndGetTransaction("TA_ClassifyABC");
      try
      {
        WriteLock(ta);
        var col = (Column)GetColumnByID(valueColumnID);
        if (col == null) throw new ArgumentException("Err_ValueColumnInvalid");
        var labelCol = (Column)GetColumnByID(labelColumnID);
        if (labelCol == null) throw new ArgumentException("Err_LabelColumnInvalid");
        labelCol.StoreAllForUndo(ta);
        // A copy is sorted and modified below, so the caller's array is left unchanged.
        percentages = (float[])percentages.Clone();
        // Missing labels default to empty strings; extra labels beyond the percentage count are
        // ignored.
        var nonNullLabels = new object[percentages.Length];
        if (labels == null)
          for (int i = 0; i < nonNullLabels.Length; ++i)
            nonNullLabels[i] = "";
        else
        {
          Array.Copy(labels, nonNullLabels, Math.Min(labels.Length, nonNullLabels.Length));
          for (int i = labels.Length; i < nonNullLabels.Length; ++i)
            nonNullLabels[i] = "";
        }
        // step 1: sort
        int[] unsortedIndices = new int[col.NonNullObjectCount_Impl];
        decimal[] valueList = new decimal[col.NonNullObjectCount_Impl];
        int nonNullIndex = 0;
        decimal sum = 0;
        for (int sortedIndex = 0; sortedIndex < _physicalObjectCount; ++sortedIndex)
          if (!IsDeletedOrGrouped_Impl(sortedIndex) && !(col.IsNullable_Impl && col.IsNull_Impl(sortedIndex)))
          {
            unsortedIndices[nonNullIndex] = sortedIndex;
            valueList[nonNullIndex] = col.GetValueAsDecimal(sortedIndex);
            // Only positive values add to the total, so negative values do not shift the
            // cumulative shares.
            if (valueList[nonNullIndex] > 0) sum += valueList[nonNullIndex];
            ++nonNullIndex;
          }
        Array.Sort(valueList, unsortedIndices);
        decimal acc = 0;
        // step 2: classify
        Array.Sort(percentages, nonNullLabels);
        if (percentages.Length > 0 && percentages[percentages.Length - 1] >= 100)
          percentages[percentages.Length - 1] = float.PositiveInfinity; // fix incorrect decimal rounding
        int index = 0;
        // The label column is cleared before labelling, so objects the loop never reaches, such as
        // those with negative or null values, keep the cleared state.
        labelCol.Clear();
        // sales are usually sorted descending (biggest stores first)
        // so make this look like a percentile calculation
        for (int i = valueList.Length - 1; i >= 0; --i)
        {
          // The array is sorted ascending and read from the top, so the first negative value means
          // all remaining values are negative.
          if (valueList[i] < 0)
            break;
          while (index < percentages.Length &&
              (sum == 0 ? 0f : (float)(acc * 100 / sum)) >= percentages[index])
            ++index;
          object label =
            nonNullLabels.Length <= index ?
            "" : nonNullLabels[index];
          labelCol.SetValue(unsortedIndices[i], label, ta);
          acc += valueList[i];
        }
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

    // The following methods are only used by the geocoding transaction, which
    // might get triggered by the import transaction

    /// <summary>
    /// Clears any precalculated distance matrices in the layer
    /// </summary>
    public unsafe void ClearDistanceGraph(Transaction ta)
    {
      // A negative matrix offset means the layer has no matrix block.
      long matrixOffset = MatrixOffset;
      if (matrixOffset < 0) return;
      // Only the 4-byte integer after the block header is saved for undo and set to 0; the rest of
      // the matrix block is left as it is.
      ta.SaveRawUndoData(this, 9, matrixOffset, sizeof(RGX_BlockHeader), sizeof(int));
      _project.WriteInt(matrixOffset, sizeof(RGX_BlockHeader), 0, _key);
    }

    #endregion
    #region Transaction methods

    /// <summary>
    /// Deletes all objects from the layer.
    /// May only be executed from within a transaction.
    /// </summary>
    internal unsafe void DeleteAllObjects(Transaction ta)
    {
      // Each column's OwnerLayer that is a Layer is emptied first in the same transaction.
      WriteLock(ta);
      if (!_extendedDataCached)
        LoadExtendedData();
      foreach (var column in _columns)
      {
        var layer = column.OwnerLayer as Layer;
        if (layer != null)
          layer.DeleteAllObjects(ta);
      }
      // The range covers all physical and logical objects and keys up to the current maximum; it
      // is sent before the change (false) and again after it (true).
      var range = new EventHub.ObjectRange(0, PhysicalObjectCount_Impl - 1, 0, LogicalObjectCount_Impl - 1, 0, GetMaximumKey_Impl());
      EventHub.FireEvent(ta, this, EventHub.EventType.ObjectsChanged, false, range);
      // The memento and data blocks are saved before any header is written, so undo can bring back
      // the objects and the counts reset below.
      ta.SaveObjectMemento(this);
      SaveAllDataBlocksForUndo(ta);
      for (int i = 0; i < _physicalObjectCount; ++i)
        if (!IsDeletedOrGrouped_Impl(i))
        {
          // The geo pointer list holds one 8-byte offset per object after its block header; the
          // offset read there, plus another header size, locates the object's header in the geo
          // data block.
          long doffset = sizeof(RGX_BlockHeader) + 8L * i;
          long bOffset = _project.ReadLong(_allocData.GeoPointerListOffset,
            doffset, _key) + sizeof(RGX_BlockHeader);
          RGX_GeoObjectHeader goh = new RGX_GeoObjectHeader();
          _project.ReadTo(_allocData.GeoDataOffset, bOffset, &goh, sizeof(RGX_GeoObjectHeader), _key);
          // An object index of -1 marks the stored geo object as unused; only its header is
          // rewritten.
          goh.ObjectIndex = -1;
          _project.WriteFrom(_allocData.GeoDataOffset, bOffset, &goh, sizeof(RGX_GeoObjectHeader), _key);
        }
      _physicalObjectCount = 0;
      _logicalObjectCount = 0;
      EventHub.FireEvent(ta, this, EventHub.EventType.ObjectsChanged, true, range);
    }

    /// <summary>
    /// Adds a segment to the SegmentedGeoObject data block.
    ///
    /// Segments themselves are not sorted and may contain duplicates.
    /// May only be called inside a transaction.
    ///
    /// Will fail with an exception if there is not enough space for that
    /// segment in physical object data blocks.
    /// </summary>
    /// This function saves the old blocks for Undo and adjusts the rest of the
    /// data structures like Segment Block Offset accordingly.
    /// <param name="segment">The object data to be added</param>
    private unsafe SGO_SegmentDescription AddSegment(Point[] segment, Transaction ta)
    {
      WriteLock(ta);
      // Points are 8 bytes (two 4-byte integers), so offsets into the segment block are 8 times
      // the point position.
      int newPointCount = SegmentPointCount + segment.Length;
      if (SegmentBlockSize <
          newPointCount * sizeof(Point) + sizeof(RGX_BlockHeader))
      {
        // The segment block is grown with 20 percent extra room. 100 stored points plus 10 new
        // ones need 110; the hint asks for 132 points (1056 bytes) plus the block header.
        AllocationHint(-1, -1, -1, newPointCount * 6 / 5 * sizeof(Point) + sizeof(RGX_BlockHeader));
      }
      SGO_SegmentDescription segmentdesc = new SGO_SegmentDescription();
      // The new segment is appended after all stored points, so existing segment offsets stay
      // valid.
      segmentdesc.Offset = 8L * SegmentPointCount;
      segmentdesc.Length = segment.Length;
      segmentdesc.Forward = true;
      fixed (Point* segDataP = segment)
      {
        // Undo tag 2 records the byte range about to be written in the segment block. The block
        // offset is read after the allocation hint above.
        ta.SaveRawUndoData(this, 2, SegmentBlockOffset,
                           sizeof(RGX_BlockHeader) + segmentdesc.Offset,
                           8L * (segment.Length));
        _project.WriteFrom(SegmentBlockOffset, sizeof(RGX_BlockHeader) + segmentdesc.Offset,
                           segDataP, 8 * (segment.Length), _key);
      }
      // The memento is taken before the point count grows, so undo restores the old count along
      // with the raw bytes.
      ta.SaveObjectMemento(this);
      _segmentPointCount = newPointCount;
      return segmentdesc;
    }

    public unsafe void ReplaceSegment(long offset, Point[] segment, Transaction ta)
    {
      WriteLock(ta);
      // Points are overwritten in place; the point count and segment offsets do not change, so the
      // caller must keep the new points within the space of the segment at that byte offset.
      fixed (Point* segDataP = segment)
      {
        ta.SaveRawUndoData(this, 2, SegmentBlockOffset,
                           sizeof(RGX_BlockHeader) + offset,
                           8L * (segment.Length));
        _project.WriteFrom(SegmentBlockOffset, sizeof(RGX_BlockHeader) + offset,
                           segDataP, 8 * (segment.Length), _key);
      }
    }

    /// <summary>
    /// Splits a segment at the given split point.
    /// </summary>
    /// <param name="oldSegment"></param>
    /// <param name="splitPoint">The point common to both new segments.</param>
    /// <param name="ta">The transaction to record the change into</param>
    /// <returns>A pair which contains both new segments</returns>
    private PairOf<SGO_SegmentDescription> SplitSegment(SGO_SegmentDescription oldSegment,
      Point splitPoint, Transaction ta, object aggregationCookie)
    {
      // A layer with a member column passes the split to its base layer, which holds the segment
      // data.
      if (_memberColumn != null)
        return BaseLayer.SplitSegment(oldSegment, splitPoint, ta, aggregationCookie);
      Point[] oldPoints = GetGeoSegment(oldSegment.Offset, oldSegment.Length);
      // The first occurrence of the point decides the split, and it must be an interior point;
      // splitting at either end would leave a one-point segment.
      int splitPos = Array.IndexOf(oldPoints, splitPoint);
      if (splitPos <= 0 || splitPos == oldPoints.Length - 1)
        throw new ArgumentException();
      PairOf<SGO_SegmentDescription> newSegments = new PairOf<SGO_SegmentDescription>();
      // The longer half stays in place and only the shorter half is copied and appended. For 10
      // points split at 6, points 0 to 6 stay and 6 to 9 are appended; split at 3, points 3 to 9
      // stay at offset plus 24 bytes and 0 to 3 are appended. Both halves share the split point.
      if (splitPos >= oldPoints.Length / 2)
      {
        newSegments[0] = new SGO_SegmentDescription
        {
          Offset = oldSegment.Offset,
          Length = splitPos + 1,
          Forward = true
        };
        Point[] newPoints = new Point[oldPoints.Length - splitPos];
        Array.Copy(oldPoints, splitPos, newPoints, 0, newPoints.Length);
        newSegments[1] = AddSegment(newPoints, ta);
      }
      else
      {
        newSegments[1] = new SGO_SegmentDescription
        {
          Offset = oldSegment.Offset + 8L * splitPos,
          Length = oldPoints.Length - splitPos,
          Forward = true
        };
        Point[] newPoints = new Point[splitPos + 1];
        Array.Copy(oldPoints, newPoints, newPoints.Length);
        newSegments[0] = AddSegment(newPoints, ta);
      }

      // find objects that reference the old segment and change their segment list
      var overlapIndices = GetOverlappingKeys_Impl(new BoundingBox(splitPoint));

      foreach (int key in overlapIndices)
      {
        // The key lookup returns an unsorted index despite the variable name; it is converted to a
        // sorted index below for aggregation.
        int sortedIndex = GetUnsortedObjectIndex(key);
        SegmentedGeoObject sgo = GetGeoObject_Unsorted_Impl(sortedIndex) as SegmentedGeoObject;
        bool found = false;
        SGO_SegmentDescription[][] parts = sgo.GetSegmentedCoords();
        for (int partIndex = 0; partIndex < sgo.PartCount; ++partIndex)
        {
          for (int segmentIndex = 0; segmentIndex < parts[partIndex].Length; ++segmentIndex)
            if (parts[partIndex][segmentIndex].Offset == oldSegment.Offset
              && parts[partIndex][segmentIndex].Length == oldSegment.Length)
            {
              List<SGO_SegmentDescription> newParts = new List<SGO_SegmentDescription>();
              for (int i = 0; i < segmentIndex; ++i)
                newParts.Add(parts[partIndex][i]);
              // A segment used backwards is replaced by the second half then the first, both
              // marked backwards, so the part still runs in the same direction.
              if (parts[partIndex][segmentIndex].Forward)
              {
                newParts.Add(newSegments[0]);
                newParts.Add(newSegments[1]);
              }
              else
              {
                SGO_SegmentDescription d = newSegments[1];
                d.Forward = false;
                newParts.Add(d);
                d = newSegments[0];
                d.Forward = false;
                newParts.Add(d);
              }
              for (int i = segmentIndex + 1; i < parts[partIndex].Length; ++i)
                newParts.Add(parts[partIndex][i]);
              parts[partIndex] = newParts.ToArray();
              // another segment of the same object could still contain
              // the same segment
              found = true;
              break;
            }
        }
        if (found)
        {
          var newSGO = new SegmentedGeoObject(sgo.SegmentLayer,
            parts, sgo.Centroid);
          int oldSortedIndex = UnsortedIndexToSortedIndex_Impl(sortedIndex);
          var cols = new Dictionary<int, string>();
          if (aggregationCookie != null)
          {
            foreach (Column col in _columns)
            {
              if (col.IsOwnerColumn || col.IsAlternativeOwnerColumn)
              {
                cols[col.ColumnID] = col[sortedIndex] as string;
                if (cols[col.ColumnID] == null) cols[col.ColumnID] = "";
                col.AggregateObject(oldSortedIndex, "", aggregationCookie);
              }
            }
          }

          // The size hint starts at long.MaxValue and is passed by reference, so SetGeoObject_Impl
          // can update it.
          long sizeHint = long.MaxValue;
          SetGeoObject_Impl(key, newSGO, ta,
            IsObjectAggregationLocked_Unsorted_Impl(sortedIndex), aggregationCookie, -1, ref sizeHint);
          // After the geometry is replaced, the object is aggregated back under the owner values
          // stored above, with nulls stored as empty strings.
          if (aggregationCookie != null)
          {
            foreach (Column col in _columns)
            {
              if (col.IsOwnerColumn || col.IsAlternativeOwnerColumn)
              {
                col.AggregateObject(oldSortedIndex, cols[col.ColumnID], aggregationCookie);
              }
            }
          }
        }
      }
      return newSegments;
    }
    #endregion
  }
}
