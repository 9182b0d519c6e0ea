/*
 * Applies imported formatting to newly inserted layer objects and inserts imported layout
 * elements, rebuilding groups from their children. Imported elements are inserted first, and the
 * unsorted indices collected in that step line up with the per-object format data passed to
 * FormatAfterObjectImport. Export_GetChildIndices walks a group tree depth-first to gather the
 * unsorted indices of all descendants.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using SymeLor.GeoMarketing.Compatibility;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Projections;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
  public partial class Layer : ProjectMember, ILayer
  {
    #region Element import and export

    /// <summary>
    /// objectFormats[i] describes the object at indices[i], so both must have the same order and
    /// length. Each format kind selects objects by index into its own description list.
    /// </summary>
    private void FormatAfterObjectImport(
      List<BrushDescription> brushes, List<PenDescription> pens, List<SymbolDescription> symbols, List<FontDescription> fonts, List<PenDescription> labelPens,
      CachedList<ImportFormatData> objectFormats,
      int[] indices, ILayerRenderer indivRenderer, ILayerRenderer labelRenderer)
    {
      var uv = (UserLayerView)CurrentUserView;
      // For each brush, the view selection is rebuilt to exactly the objects that use it before
      // SetParameter is called with -2 instead of an object index. Omitting DeselectAll would
      // carry objects over from the previous brush.
      for (int j = 0; j < brushes.Count; j++)
      {
        uv.DeselectAll();
        for (int i = 0; i < indices.Length; i++)
          if (objectFormats[i].BrushIndex == j)
            uv.SetSelected_Unsorted(indices[i], true);

        indivRenderer.SetParameter("BRUSH", -2, brushes[j]);
      }

      for (int j = 0; j < pens.Count; j++)
      {
        uv.DeselectAll();
        for (int i = 0; i < indices.Length; i++)
          if (objectFormats[i].PenIndex == j)
            uv.SetSelected_Unsorted(indices[i], true);

        indivRenderer.SetParameter("PEN", -2, pens[j]);
      }

      for (int j = 0; j < symbols.Count; j++)
      {
        uv.DeselectAll();
        for (int i = 0; i < indices.Length; i++)
          if (objectFormats[i].SymbolIndex == j)
            uv.SetSelected_Unsorted(indices[i], true);

        indivRenderer.SetParameter("SYMBOL", -2, symbols[j]);
      }

      for (int j = 0; j < fonts.Count; j++)
      {
        uv.DeselectAll();
        for (int i = 0; i < indices.Length; i++)
          if (objectFormats[i].FontIndex == j)
            uv.SetSelected_Unsorted(indices[i], true);

        // Fonts and label pens go to the label renderer. Brushes, pens and symbols go to the
        // individual renderer.
        labelRenderer.SetParameter("FONT", -2, fonts[j]);
      }
      for (int j = 0; j < labelPens.Count; j++)
      {
        uv.DeselectAll();
        for (int i = 0; i < indices.Length; i++)
          if (objectFormats[i].LabelPenIndex == j)
            uv.SetSelected_Unsorted(indices[i], true);

        labelRenderer.SetParameter("PEN", -2, labelPens[j]);
      }
      // Label positions are set per object through its own index, so the selection is cleared
      // first and left empty afterwards.
      uv.DeselectAll();
      for (int i = 0; i < indices.Length; i++)
        labelRenderer.SetParameter("POSITION_I", indices[i], objectFormats[i].LabelPosition);

    }

    private int InsertElement(LayoutElement le, List<int> importedIndices, Transaction ta)
    {
      if (le is GroupElement)
      {
        var g = (GroupElement)le;

        // This slot is reserved before recursing so that the group's own index lands ahead of all
        // its descendants' indices in importedIndices.
        int index = importedIndices.Count;

        // extract child list
        var ce = new LayoutElement[g.ElementCount];
        g.Elements.CopyTo(ce, 0);

        // Children are detached before disposal so that they can still be inserted afterwards. The
        // group is rebuilt by Group from the keys of its inserted children.
        g.ClearChildren();
        g.Dispose();

        var children = new int[ce.Length];
        for (int i = 0; i < ce.Length; i++)
        {
          int logicalObjIndex = InsertElement(ce[i], importedIndices, ta);
          children[i] = GetObjectKey(logicalObjIndex);
        }

        int nLogical = Group(children);
        int nUnsorted = SortedIndexToUnsortedIndex_Impl(nLogical);

        importedIndices.Insert(index, nUnsorted);
        return nLogical;
      }
      else
      {
        // The memento is saved before the layer structures change so that the transaction can
        // restore them.
        ta.SaveObjectMemento(this);

        // insert the new element
        int nUnsorted = FirstFreeUnsortedIndex_Impl;
        // The element takes the first free unsorted slot and is appended at the logical end, which
        // is the logical index returned.
        int nLogical = LogicalObjectCount_Impl;
        int key = UpdateStructuresOnInsert(nUnsorted, nLogical, ta);
        le.SetKey(key, nUnsorted);
        le.MarkAsRemoved();
        _elements.Add(le);

        var bbox = le.GetMapRectangle(DefaultProjection);
        ObjLayer_ExtendBoundingBox(bbox);

        importedIndices.Add(nUnsorted);
        EventHub.FireEvent(ta, this, EventHub.EventType.ObjectsChanged, true, new EventHub.ObjectRange(nUnsorted, nLogical, key));
        return nLogical;
      }
    }

    #endregion

    /// <summary>
    /// Depth-first: each child's index comes before the indices of its own descendants.
    /// </summary>
    private List<int> Export_GetChildIndices(GroupElement group)
    {
      var r = new List<int>();
      foreach (LayoutElement child in group.Elements)
      {
        r.Add(child.UnsortedIndex);
        if (child is GroupElement)
          r.AddRange(Export_GetChildIndices((GroupElement)child));
      }
      return r;
    }
  }
}
