using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Interfaces = SymeLor.GeoMarketing.Interfaces;
using Shared = SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
  /// <summary>
  /// Tabelle to be put on a page.
  /// </summary>
  public partial class TableElement : FilledLayoutElement, SymeLor.GeoMarketing.Interfaces.ITableElement, SymeLor.GeoMarketing.Interfaces.ITOCElement
  {
    #region methods

    #region internal instance methods

    #region formats and parts
    /// <summary>
    /// Compares the formats of the cell (i, j) of an area with the formats found so far
    /// and invalidates those which differ.
    /// </summary>
    private void CompareFormats(int areaRow, int i, int j, Shared.TableArea area, ref Shared.CellFormat cellFormat,
      ref int formatNumber, ref Shared.CellFormat.UpdateFlags cellValidFlags, Shared.PenDescription[] pens,
      int[] lineFormatNumbers, bool[] pensValid, bool[] comparePenSet)
    {
      // A zero flag set means every cell property already differs, so no cell format lookup is
      // needed.
      if (cellValidFlags != 0)
      {
        // The first cell visited becomes the reference format for the rest of the area.
        if (cellFormat == null)
        {
          formatNumber = GetCellFormatNumber_Impl(i, j);
          cellFormat = GetCellFormat_Impl(formatNumber);
        }
        else if (formatNumber == -1 || GetCellFormatNumber_Impl(i, j) != formatNumber)
        {
          Shared.CellFormat otherFormat = GetCellFormat_Impl(GetCellFormatNumber_Impl(i, j));

          if ((cellValidFlags & Shared.CellFormat.UpdateFlags.Alignment) == Shared.CellFormat.UpdateFlags.Alignment
            && otherFormat.alignment != cellFormat.alignment)
            cellValidFlags &= ~Shared.CellFormat.UpdateFlags.Alignment;

          if ((cellValidFlags & Shared.CellFormat.UpdateFlags.Font) == Shared.CellFormat.UpdateFlags.Font
            && otherFormat.font != cellFormat.font)
            cellValidFlags &= ~Shared.CellFormat.UpdateFlags.Font;

          if ((cellValidFlags & Shared.CellFormat.UpdateFlags.Brush) == Shared.CellFormat.UpdateFlags.Brush
            && otherFormat.brush != cellFormat.brush)
            cellValidFlags &= ~Shared.CellFormat.UpdateFlags.Brush;
        }
      }

      // inner horizontal lines
      if (pensValid[0] && areaRow != area.RowIndex2)
        ComparePenFormat(0, i + 1, j, true, pens, lineFormatNumbers, pensValid, comparePenSet);

      // inner vertical lines
      if (pensValid[1] && j != area.ColumnIndex2)
        ComparePenFormat(1, i, j + 1, false, pens, lineFormatNumbers, pensValid, comparePenSet);

      // top border
      if (pensValid[2] && areaRow == area.RowIndex1)
        ComparePenFormat(2, i, j, true, pens, lineFormatNumbers, pensValid, comparePenSet);

      // bottom border
      if (pensValid[3] && areaRow == area.RowIndex2)
        ComparePenFormat(3, i + 1, j, true, pens, lineFormatNumbers, pensValid, comparePenSet);

      // left border
      if (pensValid[4] && j == area.ColumnIndex1)
        ComparePenFormat(4, i, j, false, pens, lineFormatNumbers, pensValid, comparePenSet);

      // right border
      if (pensValid[5] && j == area.ColumnIndex2)
        ComparePenFormat(5, i, j + 1, false, pens, lineFormatNumbers, pensValid, comparePenSet);
    }

    /// <summary>
    /// Takes the line format at the given position as reference or invalidates the reference if it differs.
    /// </summary>
    private void ComparePenFormat(int index, int row, int column, bool horizontal, Shared.PenDescription[] pens,
      int[] lineFormatNumbers, bool[] pensValid, bool[] comparePenSet)
    {
      // The first line visited in a slot becomes its reference; later lines only clear the slot's
      // valid flag, never reset it.
      if (!comparePenSet[index])
      {
        lineFormatNumbers[index] = horizontal
          ? GetHorizontalLineFormatNumber_Impl(row, column)
          : GetVerticalLineFormatNumber_Impl(row, column);
        pens[index] = GetLineFormat_Impl(lineFormatNumbers[index]);
        comparePenSet[index] = true;
      }
      else if (lineFormatNumbers[index] == -1
        || (horizontal
          ? GetHorizontalLineFormatNumber_Impl(row, column)
          : GetVerticalLineFormatNumber_Impl(row, column)) != lineFormatNumbers[index])
      {
        pensValid[index] = false;
      }
    }

    /// <summary>
    /// Requests a redraw of the collected rectangles on their pages.
    /// </summary>
    private void FireRedraw(Dictionary<Page, Shared.RECTANGLE> redrawDict)
    {
      foreach (KeyValuePair<Page, Shared.RECTANGLE> entry in redrawDict)
      {
        entry.Key.FireRedrawNeeded(entry.Value, false);
      }
    }

    /// <summary>
    /// Gets the main table and all of its parts on the following pages.
    /// </summary>
    private TableElement[] GetTables(int mainKey)
    {
      // A null part list means the table is not split, so only this element is returned.
      int[] partKeys = _page.Section.GetPartKeys_Impl(mainKey);
      if (partKeys == null)
        return new TableElement[] { this };

      IList<Interfaces.IPage> pages = _page.Section.GetPages();
      TableElement mainTable = (TableElement)_page.Section.FindElement(mainKey);

      // find the page of the main table
      int pageIndex = 0;
      foreach (Interfaces.IPage page in pages)
      {
        if (page.Key == mainTable.Page.Key)
          break;
        pageIndex++;
      }

      // the parts follow on the subsequent pages
      TableElement[] tables = new TableElement[partKeys.Length + 1];
      tables[0] = mainTable;
      pageIndex++;
      for (int i = 0; i < partKeys.Length; i++)
      {
        tables[i + 1] = (TableElement)((Page)pages[pageIndex + i]).FindElement(partKeys[i]);
      }
      return tables;
    }
    #endregion

    #region update
    /// <summary>
    /// Determines whether the table has to be updated with the content of the data layer.
    /// </summary>
    private bool UpdateNecessary()
    {
      if (_disposed)
        throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

      if (_dataSourceMode == Shared.TableDataSourceMode.Heading)
        return false;

      TableElement[] elements = null;

      // The read lock is held for the whole check; the finally block commits even after the catch
      // has rolled back.
      Transaction ta = _owner.StartAndGetTransaction(null);
      try
      {
        _owner.ReadLock(ta);

        // The table of contents is rebuilt from the layout headings, not from a data layer, so it
        // returns before any layer checks.
        if (_dataSourceMode == Shared.TableDataSourceMode.TOC)
        {
          List<EntryInfo> entryInfoList;
          List<string[]> headingsList = GetHeadings(out entryInfoList, true);
          elements = GetTables(_key);
          List<string[]> textMatrixList = new List<string[]>();
          List<EntryInfo> entryInfoViewList = new List<EntryInfo>();
          for (int i = 0; i < elements.Length; i++)
          {
            TableElement te = elements[i];
            for (int j = 0; j < te._tocEntryInfos.Length; j++)
            {
              textMatrixList.Add(te._textMatrix[j]);
              entryInfoViewList.Add(te._tocEntryInfos[j]);
            }
          }

          // Any difference in entry count, key, level or line count means the table of contents
          // must be rebuilt; the texts themselves are not compared.
          if (textMatrixList.Count != headingsList.Count)
            return true;
          if (entryInfoViewList.Count != entryInfoList.Count)
            return true;

          for (int i = 0; i < entryInfoList.Count; i++)
          {
            if (entryInfoList[i].Key != entryInfoViewList[i].Key)
              return true;
            if (entryInfoList[i].Level != entryInfoViewList[i].Level)
              return true;
            if (entryInfoList[i].LineNumber != entryInfoViewList[i].LineNumber)
              return true;
          }

          return false;
        }

        if (_layer == null || _layer.Disposed)
          return true;

        if ((_dataSourceMode == Shared.TableDataSourceMode.ObjectsInMap) && (this.MapLayer == null))
          return true;

        List<int> currentObjectKeys = new List<int>();
        if (elements == null)
          elements = GetTables(_key);
        // In a transposed table each part shows a slice of the layer columns, so the column IDs of
        // all parts are checked while the object keys come from this element alone; the
        // non-transposed branch does the reverse.
        if (_isTransposed)
        {
          foreach (TableElement te in elements)
          {
            for (int j = 0; j < te._layerColumnIDs.Length; j++)
            {
              int layerColumnID = te._layerColumnIDs[j];
              if (_layer.GetColumnByID(layerColumnID) == null)
                return true; // column has been deleted from the layer
            }
          }

          foreach (int key in _objectKeys)
          {
            currentObjectKeys.Add(key);
          }
        }
        else
        {
          for (int j = 0; j < _layerColumnIDs.Length; j++)
          {
            int id = _layerColumnIDs[j];
            if (_layer.GetColumnByID(id) == null)
              return true; // column has been deleted from the layer
          }

          foreach (TableElement te in elements)
          {
            for (int i = 0; i < te._objectKeys.Count; i++)
              currentObjectKeys.Add(te._objectKeys[i]);
          }
        }

        // Rows left out while only statistics are shown still count as the table's objects.
        if (_hiddenObjectKeys != null)
          currentObjectKeys.InsertRange(0, _hiddenObjectKeys);

        int[] actualObjectKeys = new int[0];

        switch (_dataSourceMode)
        {
          case Shared.TableDataSourceMode.Maximum:
            actualObjectKeys = _layer.GetAllObjectKeys();
            break;
          case Shared.TableDataSourceMode.Selection:
          case Shared.TableDataSourceMode.Data:
            List<int> entries = new List<int>();
            for (int i = 0; i < currentObjectKeys.Count; i++)
            {
              if (!IsStatisticKey(currentObjectKeys[i]))
                entries.Add(currentObjectKeys[i]);
            }
            actualObjectKeys = entries.ToArray();
            break;
          case Shared.TableDataSourceMode.Filter:
            Shared.ParseException testResult = _layer.TestFormula(_formulaString, Interfaces.FormulaDataType.Boolean);
            if (testResult != null)
              return true; // formula string is invalid
            actualObjectKeys = _layer.FilterKeys(_formulaString, _layer.GetAllObjectKeys());
            break;
          case Shared.TableDataSourceMode.ObjectsInMap:
            List<int> objectKeys = new List<int>();
            MapLayer mapLayer = this.MapLayer;
            if (mapLayer != null)
            {
              for (int i = 0; i < _layer.ObjectCount; i++)
              {
                int j = _layer.SortedIndexToUnsortedIndex_Impl(i);
                if (j >= 0 && mapLayer.IsObjectVisible_Impl(j))
                  objectKeys.Add(_layer.UnsortedIndexToKey_Impl(j));
              }
            }
            actualObjectKeys = objectKeys.ToArray();
            break;
        }
        actualObjectKeys = OrderObjectKeys_Impl(actualObjectKeys);

        int statisticKeyCount = 0;
        for (int i = 0; i < currentObjectKeys.Count; i++)
        {
          if (IsStatisticKey(currentObjectKeys[i]))
            statisticKeyCount++;
        }
        // This check comes after the keys have already been used, so it only covers a null result
        // from the layer calls.
        if ((currentObjectKeys == null) || (actualObjectKeys == null))
          return true;

        if (_isTransposed)
        {
          // Statistic keys are appended to the stored keys but never part of the actual keys, so
          // they are added back before comparing counts.
          if ((actualObjectKeys.Length + statisticKeyCount) != currentObjectKeys.Count)
            return true;
          for (int i = 0; i < actualObjectKeys.Length; i++)
          {
            // Negative actual keys are not compared against the stored keys.
            if (actualObjectKeys[i] >= 0)
            {
              if (currentObjectKeys[i] != actualObjectKeys[i])
                return true;
            }
          }
        }
        else if (_isTitleRepeating && !_showTitles)
        {
          // With repeated titles but no title rows, every part after the first repeats the first
          // key, so the stored key list is longer by one per extra part.
          if ((actualObjectKeys.Length + elements.Length - 1 + statisticKeyCount) != currentObjectKeys.Count)
            return true;

          int l = 0;
          for (int i = 0; i < actualObjectKeys.Length; i++)
          {
            if (actualObjectKeys[i] >= 0)
            {
              // A repeat of the first key marks the start of a following part; skipping two
              // positions steps over the repeat and the entry it shares with the current actual
              // key.
              if ((l != 0) && (currentObjectKeys[l] == currentObjectKeys[0]))
              {
                l += 2;
                continue;
              }
              if (currentObjectKeys[l] != actualObjectKeys[i])
                return true;
            }
            l++;
          }
        }
        else
        {
          if ((actualObjectKeys.Length + statisticKeyCount) != currentObjectKeys.Count)
            return true;

          for (int i = 0; i < actualObjectKeys.Length; i++)
          {
            if (actualObjectKeys[i] >= 0)
            {
              if (currentObjectKeys[i] != actualObjectKeys[i])
                return true;
            }
          }
        }

        // check if row heights have changed
        foreach (TableElement te in elements)
        {
          int i = 0;
          float[] heights;
          heights = te.ComputeRowHeights_Impl();

          if (te._currentRowHeights.Count != heights.Length)
            return true;

          foreach (float curHeight in te._currentRowHeights)
          {
            if (curHeight != heights[i])
              return true;

            i++;
          }
        }

        return false;
      }
      catch
      {
        this._owner.RollbackTransaction();
        throw;
      }
      finally
      {
        this._owner.CommitTransaction();
      }
    }
    #endregion

    #region miscellaneous utils
    /// <summary>
    /// Gets the main key
    /// </summary>
    private int GetMainKey()
    {
      if (!_isMainElement)
        return _page.Section.GetCompositionKey(_key);

      return _key;
    }

    /// <summary>
    /// Sets the cell padding.
    /// </summary>
    /// <param name="cellPadding">
    /// The new cell padding. (in drawing units (1/100))
    /// </param>
    /// <param name="ta">
    /// The transaction.
    /// </param>
    private void SetCellPadding_Impl(float cellPadding, Transaction ta)
    {
      if (_disposed)
        throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

      ta.SaveObjectMemento(this);

      _cellPadding = cellPadding;
      // The space is kept equal to twice the padding, one share for each side of a cell.
      _space = 2.0f * _cellPadding;
    }

    /// <summary>
    /// Gets the required row height in drawing units (1/100).
    /// </summary>
    /// <param name="descents">
    /// Reference to the descents array within ComputeRowHeight.
    /// </param>
    /// <param name="row">
    /// The row of the table layout to compute the height for.
    /// </param>
    /// <returns>
    /// The row height for the specified row in drawing units (1/100).
    /// </returns>
    private float GetRowHeight_Impl(float[] descents, int row)
    {
      float result = 0.0f;
      int rowIndex = row;
      // With title rows shown, row 0 of the main element and of each repeating part is a title, so
      // data rows are shifted down by one.
      if (!_isTransposed && _showTitles)
      {
        if (_isTitleRepeating || _isMainElement)
          rowIndex--;
      }

      // Each column has padding on both sides, plus one extra pair: the usable width excludes 2 *
      // padding * (columns + 1).
      float usableHSpace = this._rect.Right - this._rect.Left - 2 * this._cellPadding * (_columnWidths.Length + 1);
      float allColumnsWidth = 0.0f;
      for (int i = 0; i < _columnWidths.Length; i++)
      {
        allColumnsWidth += _columnWidths[i];
      }
      float[] columnWidths = new float[_columnWidths.Length];
      for (int i = 0; i < _columnWidths.Length; i++)
      {
        // Widths are normalised to fractions, e.g. 1, 1, 2 gives 0.25, 0.25, 0.5; a total of zero
        // would give NaN fractions.
        columnWidths[i] = _columnWidths[i] / allColumnsWidth;
      }

      float columnWidthsSum = 0.0f;
      for (int j = 0; j < _columnWidths.Length; j++)
      {
        int currentColumnLeft = (int)(this._cellPadding + this._rect.Left + j * 2 * this._cellPadding + columnWidthsSum * usableHSpace);
        int currentColumnRight = (int)(this._cellPadding + this._rect.Left + columnWidthsSum * usableHSpace + usableHSpace * columnWidths[j] + (j + 1) * 2 * this._cellPadding);
        int textLeft = (int)(currentColumnLeft + this._cellPadding);
        int textRight = (int)(currentColumnRight - this._cellPadding);
        int availableArea = textRight - textLeft;

        // handle title row, transposed table
        int columnIndex = j;
        if (_isTransposed && _showTitles)
          columnIndex--;

        int cellFormatNumber = GetCellFormatNumber_Impl(row, j);
        Shared.CellFormat cellFormat = GetCellFormat_Impl(cellFormatNumber);

        // A descent of zero means not yet computed; the array is shared across rows so each format
        // is measured once.
        if (descents[cellFormatNumber] == 0.0f)
        {
          using (System.Drawing.Font font = new System.Drawing.Font(cellFormat.font.FontFamily, cellFormat.font.Size, cellFormat.font.Style))
          {
            using (System.Drawing.FontFamily fontFamily = font.FontFamily)
            {
              // Descent in font units: size * cell descent / em height, e.g. size 10, descent 434,
              // em 2048 gives about 2.12.
              descents[cellFormatNumber] = cellFormat.font.Size * fontFamily.GetCellDescent(cellFormat.font.Style) / fontFamily.GetEmHeight(cellFormat.font.Style);
            }
          }
        }

        // Single-line height is used when multi-line text is off, or for data rows/columns holding
        // no object, a negative key or a statistic key.
        if (
          !_supportsMultiLineText ||
          (
            ((_dataSourceMode != Shared.TableDataSourceMode.Heading && _dataSourceMode != Shared.TableDataSourceMode.TOC)
            && !_isTransposed
            && rowIndex >= 0
            && (_objectKeys == null || _objectKeys[rowIndex] < 0 || IsStatisticKey(_objectKeys[rowIndex])))
            || ((_dataSourceMode != Shared.TableDataSourceMode.Heading && _dataSourceMode != Shared.TableDataSourceMode.TOC)
            && _isTransposed
            && columnIndex >= 0
            && (_objectKeys == null || _objectKeys[columnIndex] < 0 || IsStatisticKey(_objectKeys[columnIndex])))
          )
        )
        {
          result = Math.Max(result, cellFormat.font.Size + descents[cellFormatNumber]);
        }
        else
        {
          string cellText = GetCellText_Impl(row, j);
          if (_autoWrap)
          {
            TextHelperClass.InsertAdditionalLineBreaks(ref cellText, cellFormat.font, availableArea);
          }

          if (cellText.Contains("\n"))
          {
            string[] lines = cellText.Split(new string[] { "\n" }, StringSplitOptions.None);
            int lineCount = lines.Length;
            // Example: 3 lines, size 10, descent 2 and padding 5 give 3*2 + 3*10 + 2*5 = 46 before
            // the outer padding.
            result = Math.Max(result, lineCount * descents[cellFormatNumber] + lineCount * cellFormat.font.Size + (lineCount - 1) * this._cellPadding);
          }
          else
          {
            result = Math.Max(result, cellFormat.font.Size + descents[cellFormatNumber]);
          }
        }

        columnWidthsSum += columnWidths[j];
      }

      // Padding is added above and below the tallest cell of the row.
      return result + 2.0f * this._cellPadding;
    }

    /// <summary>
    /// Transposes the row and column positions of the data structure which contains the active cells.
    /// </summary>
    /// <param name="input">
    /// The data.
    /// </param>
    private SortedDictionary<long, int> TransposeRowAndColumnPositions(SortedDictionary<long, int> input)
    {
      SortedDictionary<long, int> result = new SortedDictionary<long, int>();
      foreach (KeyValuePair<long, int> entry in input)
      {
        // Keys pack the column in the upper 32 bits and the row in the lower 32 bits; the result
        // swaps them, e.g. column 3, row 7 becomes row 3 in the upper half and column 7 in the
        // lower half.
        int column = (int)(entry.Key >> 32);
        int row = (int)entry.Key;
        // Adding column instead of OR-ing relies on column being non-negative; a negative column
        // would borrow from the upper half.
        long newKey = ((long)row << 32) + column;
        result.Add(newKey, entry.Value);
      }

      return result;
    }

    /// <summary>
    /// Updates the reference to the @p Layer if the table changes the layer masked in the parent section.
    /// </summary>
    /// <param name="toLayer">
    /// The new layer
    /// </param>
    private void UpdateRefsOnLayerChange(Layer toLayer)
    {
      // last resort to relink the layer in case there was a silent update
      if (_layer != null && _layer.Disposed)
      {
        _layer = (Layer)_page.Layout.Project.GetLayer(_layer.GetGlobalKey(_page.Layout.Project));
        _lastRefCount = 0;
      }

      if (toLayer == _layer)
        return;

      int count;
      // The new layer is opened once for each open layout instance and the old one is closed as
      // often, so the open counts stay balanced.
      for (count = 0; count < _page.Layout.OpenInstances; count++)
      {
        toLayer.OpenOnce();
        if (_layer != null)
          _layer.CloseOnce();
      }

      _lastRefCount = _page.Layout.OpenInstances;
    }

    /// <summary>
    /// Event handler if there was a commit of all transactions. We check whether the table has been changed
    /// and update the matrix as well as determine whether the page elements have to be rearranged again
    /// or if it's only necessary to request a redraw of the page instance in question.
    /// </summary>
    private void TransactionCommitHandler(Transaction ta, IEventSource source, EventHub.EventType eventType,
      bool postEvent, object[] args)
    {
      if (_disposed)
        return;

      if (!_owner.IsOpen)
        return;

      if (postEvent)
        return;

      // Only the transaction that dirtied this table is handled; after that the handler
      // deregisters itself so it fires once.
      if (this._transaction != ta)
        return;

      this._transaction = null;

      EventHub.Listener stub = new EventHub.Listener(TransactionCommitHandler);
      EventHub.Deregister(stub, EventHub.EventType.TransactionCommit);

      if (!_tableDirty)
        return;

      if (_dataSourceMode == Shared.TableDataSourceMode.TOC)
      {
        this.Update();
        return;
      }

      bool repositioningNeeded = false;
      TableElement[] tables = GetTables(this._key);
      // Any change in row count or height in any part forces a new arrangement on the pages;
      // otherwise a redraw is enough and the dirty flags are cleared.
      for (int i = 0; i < tables.Length; i++)
      {
        float[] heights = tables[i].ComputeRowHeights_Impl();

        if (heights.Length != tables[i]._currentRowHeights.Count)
        {
          repositioningNeeded = true;
          break;
        }

        for (int j = 0; j < heights.Length; j++)
        {
          if (heights[j] != tables[i]._currentRowHeights[j])
          {
            repositioningNeeded = true;
            break;
          }

        }

        if (repositioningNeeded)
          break;
      }

      if (repositioningNeeded)
      {
        // The dirty flags are left set on this path.
        this._page.Section.ArrangeElementsInSectionOnPages();
      }
      else
      {
        foreach (TableElement te in tables)
        {
          te._tableDirty = false;
          te._page.AddRedrawRectangle(te._rect, true);
        }
      }
    }

    /// <summary>
    /// Gets input column widths after correcting array dimension if necessary.
    /// </summary>
    /// <param name="cd">
    /// The change data object containing the input.
    /// </param>
    private float[] CorrectInputColumnWidths(TableChangeData cd)
    {
      int[] keys = new int[0];
      // In selection mode the keys are the selected objects given (none for the layer's current
      // selection, which the column count reads itself) plus the statistic keys; otherwise
      // only the statistic keys, for the column count.
      if (cd.SourceMode == Shared.TableDataSourceMode.Selection)
      {
        List<int> list = new List<int>(cd.ObjectKeys ?? new int[0]);
        if (cd.StatisticKeys != null && cd.StatisticKeys.Length > 0)
        {
          foreach (int key in cd.StatisticKeys)
          {
            list.Add(key);
          }
        }
        keys = list.ToArray();
      }
      else if (cd.StatisticKeys != null && cd.StatisticKeys.Length > 0)
      {
        keys = (int[])cd.StatisticKeys.Clone();
      }

      // At least one column is kept so the width array is never empty.
      int columnCount = Math.Max(1, this.GetFutureColumnInfo(cd.SourceMode, cd.ShowTitles, cd.Layer, cd.MapLayer, cd.ColumnIDs, keys, cd.Formula).Length);
      float[] result = new float[columnCount];

      if (cd.ColumnWidths == null || cd.ColumnWidths.Length == 0)
      {
        // set equal column widths
        for (int j = 0; j < result.Length; j++)
        {
          result[j] = 1.0f;
        }
        return result;
      }

      if (cd.ColumnWidths.Length != columnCount)
      {
        // Missing widths repeat the last given width, e.g. 2, 3 for four columns gives 2, 3, 3, 3;
        // extra widths are dropped.
        if (cd.ColumnWidths.Length < columnCount)
        {
          // add the last width
          float lastWidth = cd.ColumnWidths[cd.ColumnWidths.Length - 1];
          Array.Copy(cd.ColumnWidths, result, cd.ColumnWidths.Length);

          for (int i = cd.ColumnWidths.Length; i < result.Length; i++)
          {
            result[i] = lastWidth;
          }
        }
        else
        {
          // just copy the right ammount
          Array.Copy(cd.ColumnWidths, result, result.Length);
        }
        return result;
      }

      // Widths match -> no correction necessary
      return (float[])cd.ColumnWidths.Clone();
    }
    #endregion

    #region transpose
    /// <summary>
    /// Reverses the orientation of a text matrix
    /// </summary>
    /// <param name="content">
    /// The content of this element.
    /// </param>
    private List<string[]> TransposeTextContent(List<string[]> content)
    {
      List<string[]> resultMatrix = new List<string[]>();
      // The first row sets the column count; every row must be at least that long or indexing
      // fails.
      if (content != null && content.Count > 0 && content[0] != null && content[0].Length > 0)
      {
        // number of new rows = number of columns in old matrix
        for (int j = 0; j < content[0].Length; j++)
        {
          string[] row = new string[content.Count];

          for (int i = 0; i < content.Count; i++)
            row[i] = content[i][j];

          resultMatrix.Add(row);
        }
      }
      return resultMatrix;
    }
    #endregion

    #region table of content
    /// <summary>
    /// Gets the headings of the layout sorted into the ContentLevel.
    /// </summary>
    /// <returns>
    /// The headings sorted into the ContentLevel.
    /// </returns>
    private List<string[]> GetHeadings(out List<EntryInfo> entryInfos, bool substituteAutoTexts)
    {
      Layout layout = (Layout)this._owner;

      // level of the first heading
      int highestUsedContentLevel = 4;

      List<TextElement> headingsList = new List<TextElement>();

      foreach (Interfaces.ILayoutElement le in layout.Elements)
      {
        if (le == null)
          continue;
        if (le.Type == Shared.LayoutElementType.Group)
        {
          foreach (Interfaces.ILayoutElement gle in ((GroupElement)le).Elements)
          {
            GetHeading(gle, ref highestUsedContentLevel, headingsList);
          }
        }
        else
        {
          this.GetHeading(le, ref highestUsedContentLevel, headingsList);
        }
      }

      // Headings are sorted by page, then top to bottom by distance from the section top, then
      // left to right.
      IEnumerable<TextElement> orderedHeadings = headingsList.
                                       OrderBy((heading) => layout.GetPagePosition((Page)heading.Page)).ThenBy((heading) => heading.Page.Section.Size.Height - heading.Rectangle.Top).ThenBy((heading) => heading.Rectangle.Left);

      int[] sectionNumbers = new int[5];
      for (int i = 0; i < sectionNumbers.Length; i++)
      {
        sectionNumbers[i] = 0;
      }

      float usableHSpace = this._rect.Right - this._rect.Left - 2 * this._cellPadding * (_columnWidths.Length + 1);
      float allColumnsWidth = 0.0f;
      for (int i = 0; i < _columnWidths.Length; i++)
      {
        allColumnsWidth += _columnWidths[i];
      }
      float[] columnWidths = new float[_columnWidths.Length];
      for (int i = 0; i < _columnWidths.Length; i++)
      {
        columnWidths[i] = _columnWidths[i] / allColumnsWidth;
      }

      // Only the first column's text width is needed, since the entry text goes in column 0 and
      // the page number in column 1.
      int currentColumnLeft = (int)(this._cellPadding + this._rect.Left);
      int currentColumnRight = (int)(this._cellPadding + this._rect.Left + usableHSpace * columnWidths[0] + 2 * this._cellPadding);
      int textLeft = (int)(currentColumnLeft + this._cellPadding);
      int textRight = (int)(currentColumnRight - this._cellPadding);
      int availableArea = textRight - textLeft;

      List<string[]> result = new List<string[]>();

      entryInfos = new List<EntryInfo>();

      foreach (TextElement heading in orderedHeadings)
      {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        if (_tocFormat.AutoNumerate)
        {
          // compute heading number
          sectionNumbers[heading.HeadingLevel]++;
          for (int j = heading.HeadingLevel + 1; j < 5; j++)
          {
            sectionNumbers[j] = 0;
          }

          for (int j = 0; j < heading.HeadingLevel; j++)
          {
            // section level should be empty level
            if (sectionNumbers[j] == 0)
              sectionNumbers[j] = 1;
          }

          // Numbers start at the highest level used, e.g. if the top heading is level 1, a level-2
          // heading reads "1.2" without a leading level-0 number.
          for (int j = highestUsedContentLevel; j <= heading.HeadingLevel; j++)
          {
            if (j > highestUsedContentLevel)
              sb.Append(".");
            sb.Append(sectionNumbers[j].ToString());
          }
          sb.Append(" ");
        }
        if (substituteAutoTexts)
        {
          sb.Append(TextHelperClass.Substitute(heading.Text, (Layout)this.Layout, (Page)heading.Page, (Page)heading.Page));
        }
        else
        {
          sb.Append(heading.Text);
        }

        // in MultiPage layouts we make the target page relative to the page-pool start
        int pagePosition = layout.GetPagePosition((Page)heading.Page);

        // add textual table heading and heading number string to string matrix

        string entryText = sb.ToString();
        // Page numbers are shown one-based.
        result.Add(new string[] { entryText, (pagePosition + 1).ToString() });

        int numLines = 1;
        if (_supportsMultiLineText)
        {
          string cellText = string.Copy(entryText);
          if (_autoWrap)
          {
            Shared.CellFormat cellFormat = this._tocFormat.ContentLevelFormats[heading.HeadingLevel];
            TextHelperClass.InsertAdditionalLineBreaks(ref cellText, cellFormat.font, availableArea);
          }
          string[] lines = cellText.Split(new string[] { "\n" }, StringSplitOptions.None);
          numLines = lines.Length;
        }
        entryInfos.Add(new EntryInfo(heading.Key, heading.HeadingLevel, numLines));
      }

      // An empty layout still yields one placeholder entry with key -1 at level 4, so the table is
      // never empty.
      if (result.Count == 0)
      {
        string noContentText = Backend.GetString("TOCNoContent");
        int level = 4;
        result.Add(new string[] { noContentText, String.Empty });
        int numLines = 1;
        if (_supportsMultiLineText)
        {
          string cellText = string.Copy(noContentText);
          if (_autoWrap)
          {
            Shared.CellFormat cellFormat = this._tocFormat.ContentLevelFormats[level];
            TextHelperClass.InsertAdditionalLineBreaks(ref cellText, cellFormat.font, availableArea);
          }
          string[] lines = cellText.Split(new string[] { "\n" }, StringSplitOptions.None);
          numLines = lines.Length;
        }
        entryInfos.Add(new EntryInfo(-1, level, numLines));
      }
      return result;
    }

    /// <summary>
    /// Gets the headings.
    /// </summary>
    /// <param name="le">
    /// Layout element.
    /// </param>
    /// <param name="highestUsedLevel">
    /// Reference to highest used level.
    /// </param>
    /// <param name="headingsList">
    /// Reference to headings list.
    /// </param>
    private void GetHeading(Interfaces.ILayoutElement le, ref int highestUsedLevel,
                List<TextElement> headingsList)
    {
      if (le == null)
        return;

      if (le.Type == Shared.LayoutElementType.Group)
      {
        foreach (Interfaces.ILayoutElement gle in ((GroupElement)le).Elements)
        {
          GetHeading(gle, ref highestUsedLevel, headingsList);
        }
      }
      else if (le.Type == Shared.LayoutElementType.Text)
      {
        TextElement heading = (TextElement)le;

        if (heading.HeadingLevel < 0)
        {
          // heading is non-heading
          return;
        }

        if (heading.HeadingLevel < highestUsedLevel)
          highestUsedLevel = heading.HeadingLevel;

        Layout layout = (Layout)_owner;

        int pagePosition = layout.GetPagePosition((Page)heading.Page);

        // in MultiPage layouts we make the target page relative to the page-pool start
        pagePosition = layout.GetPagePosition((Page)heading.Page);

        // create entry
        headingsList.Add(heading);
      }
    }

    #endregion

    #region set dirty/select/reset
    /// <summary>
    /// Sets all involved tables dirty. If transaction is not null the action is
    /// undone if the transaction is rolled back at the owning Layout.
    /// </summary>
    /// <param name="tables">
    /// The array of table elements, which have to be marked dirty.
    /// </param>
    /// <param name="ta">
    /// The transaction, in which correlation this action has been called.
    /// </param>
    private void SetTablesDirty(TableElement[] tables, Transaction ta)
    {
      for (int i = 0; i < tables.Length; i++)
      {
        if (tables[i] != null)
        {
          tables[i].SetTableDirty_Impl(true, ta);
          tables[i]._page.AddRedrawRectangle(tables[i]._rect, true);
        }
      }
    }

    /// <summary>
    /// Clears the selections of the main table and corresponding parts.
    /// </summary>
    /// <param name="redrawDict">
    /// Contains information, which rectangles of which page need to be refreshed
    /// due to clearing the selection.
    /// </param>
    /// <param name="ta">
    /// The transaction, in which correlation this action has been called.
    /// </param>
    private void ClearSelection(Dictionary<Page, Shared.RECTANGLE> redrawDict, Transaction ta)
    {
      if (_disposed)
        throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

      int mainKey = GetMainKey();
      TableElement[] tables = GetTables(mainKey);

      foreach (TableElement te in tables)
      {
        te.ClearSelectedCells_Impl(ta, redrawDict);
      }
    }

    /// <summary>
    /// Clears the selections of the main table and corresponding parts.
    /// </summary>
    /// <param name="redrawPage">
    /// Contains information, on which page the refresh is necessary.
    /// </param>
    /// <param name="redrawRect">
    /// Contains information, which rectangle of the page needs to be refreshed
    /// due to clearing the selection.
    /// </param>
    /// <param name="ta">
    /// The transaction, in which correlation this action has been called.
    /// </param>
    private void ClearActiveCell(out Page redrawPage, out Shared.RECTANGLE redrawRect, Transaction ta)
    {
      if (_disposed)
        throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

      int mainKey = GetMainKey();

      TableElement[] tables = GetTables(mainKey);
      for (int i = 0; i < tables.Length; i++)
      {
        // Only one part can hold the active cell, so the search stops at the first one found.
        if (tables[i]._activeCell > -1)
        {
          tables[i].DeleteLocalActiveCell_Impl(out redrawPage, out redrawRect, ta);
          return;
        }
      }
      redrawPage = null;
      redrawRect = default(Shared.RECTANGLE);
    }

    /// <summary>
    /// Checks if the section conatins any TOC relevant text.
    /// </summary>
    /// <param name="le">
    /// Layout element.
    /// </param>
    /// <param name="relevant">
    /// Bool value indicating whether releavant text was found or not.
    /// </param>
    private void CheckRelevance(LayoutElement le, ref bool relevant)
    {
      if (le == null)
        return;

      if (le.Type == Shared.LayoutElementType.Group)
      {
        foreach (LayoutElement gle in ((GroupElement)le).Elements)
        {
          CheckRelevance(gle, ref relevant);
          // The search stops at the first heading found.
          if (relevant)
            break;
        }
      }
      else if (le.Type == Shared.LayoutElementType.Text)
      {
        TextElement heading = (TextElement)le;

        if (heading.HeadingLevel < 0)
        {
          // heading is non-heading
          return;
        }

        relevant = true;
      }
    }
    #endregion

    /// <summary>
    /// True if this key is a statistic key.
    /// </summary>
    private static bool IsStatisticKey(int key)
    {
      // Only these four negative keys count as statistic keys; other negative keys are treated as
      // placeholders and skipped by the key comparisons in UpdateNecessary.
      return (key == -10005)
    || (key == -10004)
    || (key == -10003)
    || (key == -10002);
    }

    #endregion
    #endregion
  }
}
