/*
 * Builds row heights, serializes a table layout element to XML, and manages its event
 * subscriptions. ComputeRowHeights_Impl asks GetRowHeight_Impl for each row's height, and
 * GetCurrentRowHeights_Impl hands out the stored heights. CreateXml writes the formats, layout
 * arrays and per-mode data source details, and it uses the stored row heights in most modes.
 * RegisterEvents subscribes only main elements to the hub: to text changes for a table of
 * contents, to metadata behind placeholders in headings, and to the bound layer, map and columns.
 * DeregisterEvents removes everything registered for this listener, so the two are meant to be
 * called as a pair.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using SymeLor.GeoMarketing.Backend.Formulas;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;

#endregion

namespace SymeLor.GeoMarketing.Backend
{
    public partial class TableElement : FilledLayoutElement, GeoMarketing.Interfaces.ITableElement, GeoMarketing.Interfaces.ITOCElement
    {
        #region internal methods

        /// <summary>
        /// Returns one height per row, counted by _rowCellFormats.Length. The rowHeights scratch
        /// array has one slot per cell format type and is shared by every row's call to
        /// GetRowHeight_Impl, so anything stored in it for one row is still there when later rows
        /// are measured.
        /// </summary>
        internal float[] ComputeRowHeights_Impl()
        {
            // Sized by the number of cell format types, not by the number of rows.
            float[] rowHeights = new float[_cellFormatTypes.Count];
            float[] currentRowHeights = new float[_rowCellFormats.Length];
            for (int i = 0; i < currentRowHeights.Length; i++)
            {
                // Each row index is passed with the same scratch array, so the rows must be
                // visited in order if GetRowHeight_Impl depends on what earlier rows left in it.
                currentRowHeights[i] = GetRowHeight_Impl(rowHeights, i);
            }
            return currentRowHeights;
        }

        internal float[] GetCurrentRowHeights_Impl()
        {
            // we return a copy to prevent the caller from modifying the internal array
            if (_currentRowHeights == null)
            {
                // Null is passed through rather than turned into an empty array, so callers can
                // tell heights that were never stored from a table with zero rows.
                return null;
            }
            else
            {
                return _currentRowHeights.ToArray();
            }
        }

        /// <summary>
        /// Table elements do not take part in object-layer drawing, so every caller that reaches
        /// this override gets an exception and must avoid routing tables through that path.
        /// </summary>
        protected internal override void ObjLayer_Draw(
            DrawManager drawManager,
            DrawManagerBuffer dmBuffer,
            LayoutDisplayContext dc,
            MapLayer ml)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Indexed drawing is likewise unsupported for tables, and the id argument is never
        /// examined.
        /// </summary>
        protected internal override void ObjLayer_DrawIndex(
            DrawManager drawManager,
            DrawManagerBuffer dmBuffer,
            LayoutDisplayContext dc,
            MapLayer ml,
            int id)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Region hit-testing through the object layer throws instead of returning false, so
        /// callers cannot treat a table as simply being outside the region.
        /// </summary>
        protected internal override bool ObjLayer_IsInsideRegion(
            DrawManager drawManager,
            DrawManagerBuffer dmBuffer,
            LayoutDisplayContext dc,
            MapLayer ml)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Extends the base element's XML. The common attributes come first, then the child
        /// elements for the format and layout arrays, then the data that depends on the data source
        /// mode, then the shared display and statistic settings. Most repeated children carry no
        /// index attribute, so their position in document order is their row, column or format
        /// number.
        /// </summary>
        internal override System.Xml.XmlElement CreateXml(XmlDocument xmlDoc, bool saveBlocks, GeoMarketing.Backend.Renderers.ObjectRenderer objRenderer, LayoutExportCoverage coverage, Dictionary<IBackendRenderer, object> rendererHints)
        {
            // Starts from the base class output, so base attributes and children come before
            // anything this class adds.
            XmlElement elot = base.CreateXml(xmlDoc, saveBlocks, objRenderer, coverage, rendererHints);
            // One scratch variable is reused for each child element and is appended right after it
            // is filled.
            XmlElement elot1;
            elot.SetAttribute("isRepeating", XmlTools.Format(_isTitleRepeating));
            elot.SetAttribute("isTransposed", XmlTools.Format(_isTransposed));
            elot.SetAttribute("horizontalTableLineFormat", XmlTools.Format(_horizontalTableLineFormat));
            elot.SetAttribute("verticalTableLineFormat", XmlTools.Format(_verticalTableLineFormat));
            elot.SetAttribute("tableCellFormat", XmlTools.Format(_tableCellFormat));
            elot.SetAttribute("supportMultiLineText", XmlTools.Format(_supportsMultiLineText));
            elot.SetAttribute("autoWrap", XmlTools.Format(_autoWrap));


            // Each row's format number is written in row order, and the count of these elements
            // matches numberOfRows below.
            int num = 0;
            while (num < _rowCellFormats.Length)
            {
                elot1 = xmlDoc.CreateElement("rowCellFormat");
                elot1.SetAttribute("formatNumber", XmlTools.Format(_rowCellFormats[num]));
                elot.AppendChild(elot1);
                num++;
            }
            num = 0;
            while (num < _columnCellFormats.Length)
            {
                elot1 = xmlDoc.CreateElement("columnCellFormat");
                elot1.SetAttribute("formatNumber", XmlTools.Format(_columnCellFormats[num]));
                elot.AppendChild(elot1);
                num++;
            }
            // The dictionary key packs the row into the upper 32 bits and the column into the
            // lower 32. For example, key 0x0000000300000005 shifted right by 32 gives row 3, and
            // the cast to int keeps the low half, which is column 5.
            foreach (KeyValuePair<long, int> _singleCellFormat in _singleCellFormats)
            {
                elot1 = xmlDoc.CreateElement("singleCellFormat");
                elot1.SetAttribute("row", XmlTools.Format((int)(_singleCellFormat.Key >> 32)));
                elot1.SetAttribute("column", XmlTools.Format((int)_singleCellFormat.Key));
                elot1.SetAttribute("formatNumber", XmlTools.Format(_singleCellFormat.Value));
                elot.AppendChild(elot1);
            }
            num = 0;
            // Cell format types are written in list order, so the formatNumber values written
            // above refer to them by their position here.
            while (num < _cellFormatTypes.Count)
            {
                XmlElement elot2 = xmlDoc.CreateElement("cellFormatType");
                elot2.AppendChild(XmlTools.CreateFontElement(xmlDoc, "font", _cellFormatTypes[num].font));
                elot2.AppendChild(XmlTools.CreateBrushElement(xmlDoc, "brush", _cellFormatTypes[num].brush));
                // Alignment is stored as its ToString text, so a reader must parse that same text
                // form.
                elot2.SetAttribute("alignment", _cellFormatTypes[num].alignment.ToString());
                elot.AppendChild(elot2);
                num++;
            }
            num = 0;
            while (num < _lineFormatTypes.Count)
            {
                // Line format types are pens, written in list order so that line formatNumber
                // values can refer to them by position.
                elot.AppendChild(XmlTools.CreatePenElement(xmlDoc, "lineFormatType", _lineFormatTypes[num]));
                num++;
            }

            // Single horizontal line overrides use the same row and column key packing as the
            // single cell formats.
            foreach (KeyValuePair<long, int> _singleHorizontalLineFormat in _singleHorizontalLineFormats)
            {
                elot1 = xmlDoc.CreateElement("singleHorizontalLineFormat");
                elot1.SetAttribute("row", XmlTools.Format((int)(_singleHorizontalLineFormat.Key >> 32)));
                elot1.SetAttribute("column", XmlTools.Format((int)_singleHorizontalLineFormat.Key));
                elot1.SetAttribute("formatNumber", XmlTools.Format(_singleHorizontalLineFormat.Value));
                elot.AppendChild(elot1);
            }

            // Single vertical line overrides are unpacked the same way, with the row in the high
            // 32 bits and the column in the low 32.
            foreach (KeyValuePair<long, int> _singleVerticalLineFormat in _singleVerticalLineFormats)
            {
                elot1 = xmlDoc.CreateElement("singleVerticalLineFormat");
                elot1.SetAttribute("row", XmlTools.Format((int)(_singleVerticalLineFormat.Key >> 32)));
                elot1.SetAttribute("column", XmlTools.Format((int)_singleVerticalLineFormat.Key));
                elot1.SetAttribute("formatNumber", XmlTools.Format(_singleVerticalLineFormat.Value));
                elot.AppendChild(elot1);
            }


            num = 0;
            while (num < _horizontalLineFormats.Length)
            {
                elot1 = xmlDoc.CreateElement("horizontalLineFormat");
                elot1.SetAttribute("formatNumber", XmlTools.Format(_horizontalLineFormats[num]));
                elot.AppendChild(elot1);
                num++;
            }
            num = 0;
            while (num < _verticalLineFormats.Length)
            {
                elot1 = xmlDoc.CreateElement("verticalLineFormat");
                elot1.SetAttribute("formatNumber", XmlTools.Format(_verticalLineFormats[num]));
                elot.AppendChild(elot1);
                num++;
            }
            num = 0;
            // Column widths are written as relative values, and their count is the numberOfColumns
            // attribute below.
            while (num < _columnWidths.Length)
            {
                elot1 = xmlDoc.CreateElement("columnWidth");
                elot1.SetAttribute("relativeWidth", XmlTools.Format(_columnWidths[num]));
                elot.AppendChild(elot1);
                num++;
            }
            // The mode is stored as its integer value, so the reader depends on the enum's numeric
            // values staying the same.
            elot.SetAttribute("sourceMode", XmlTools.Format((int)_dataSourceMode));
            // The row count comes from the row format array and the column count from the width
            // array, so both arrays must agree with the content written below.
            elot.SetAttribute("numberOfRows", XmlTools.Format(_rowCellFormats.Length));
            elot.SetAttribute("numberOfColumns", XmlTools.Format(_columnWidths.Length));

            // Modes that are not listed below write no mode-specific data, only the shared
            // settings after the switch.
            switch (_dataSourceMode)
            {
                case TableDataSourceMode.FromString:
                case TableDataSourceMode.TOCFrameContent:
                    {
                        // Cell texts are flattened row by row with no row or column attribute.
                        // Each row can hold a different number of entries, so a reader has to
                        // rebuild the jagged rows using its own knowledge of each row's length.
                        for (int i = 0; i < _rowCellFormats.Length; i++)
                        {
                            for (int j = 0; j < _textMatrix[i].Length; j++)
                            {
                                elot1 = xmlDoc.CreateElement("cellText");
                                elot1.SetAttribute("text", _textMatrix[i][j]);
                                elot.AppendChild(elot1);
                            }
                        }
                        for (int i = 0; i < _currentRowHeights.Count; i++)
                        {
                            elot1 = xmlDoc.CreateElement("rowHeight");
                            elot1.SetAttribute("height", XmlTools.Format(_currentRowHeights[i]));
                            elot.AppendChild(elot1);
                        }

                        // The table of contents block is written only when the mode, the format
                        // and the entry list all allow it. A TOCFrameContent table that lacks its
                        // format or its entries saves only its texts and row heights.
                        if (_dataSourceMode == TableDataSourceMode.TOCFrameContent && _tocFormat != null && _tocEntryInfos != null)
                        {
                            if (_tocFormat.ContentLevelFormats != null)
                            {
                                for (int i = 0; i < _tocFormat.ContentLevelFormats.Length; i++)
                                {
                                    // Content level formats are written with the same font, brush
                                    // and alignment layout used for cellFormatType.
                                    CellFormat cf = _tocFormat.ContentLevelFormats[i];
                                    elot1 = xmlDoc.CreateElement("tocContentLevelFormat");
                                    elot1.AppendChild(XmlTools.CreateFontElement(xmlDoc, "font", cf.font));
                                    elot1.AppendChild(XmlTools.CreateBrushElement(xmlDoc, "brush", cf.brush));
                                    elot1.SetAttribute("alignment", cf.alignment.ToString());
                                    elot.AppendChild(elot1);
                                }
                            }

                            if (_tocFormat.PageLevelFormats != null)
                            {
                                for (int i = 0; i < _tocFormat.PageLevelFormats.Length; i++)
                                {
                                    CellFormat cf = _tocFormat.PageLevelFormats[i];
                                    elot1 = xmlDoc.CreateElement("tocPageLevelFormat");
                                    elot1.AppendChild(XmlTools.CreateFontElement(xmlDoc, "font", cf.font));
                                    elot1.AppendChild(XmlTools.CreateBrushElement(xmlDoc, "brush", cf.brush));
                                    elot1.SetAttribute("alignment", cf.alignment.ToString());
                                    elot.AppendChild(elot1);
                                }
                            }

                            if (_tocFormat.LineFormats != null)
                            {
                                for (int i = 0; i < _tocFormat.LineFormats.Length; i++)
                                {
                                    elot.AppendChild(XmlTools.CreatePenElement(xmlDoc, "tocLineFormat", _tocFormat.LineFormats[i]));
                                }
                            }

                            // The auto-numbering flag sits on the root element, while the level
                            // formats, line formats and entries are child elements.
                            elot.SetAttribute("numerateToc", XmlTools.Format(_tocFormat.AutoNumerate));

                            for (int i = 0; i < _tocEntryInfos.Length; i++)
                            {
                                elot1 = xmlDoc.CreateElement("tocEntry");
                                // Each entry records its key, its heading level and its line
                                // number. Together they link a table line back to the text element
                                // it came from.
                                elot1.SetAttribute("entryKey", XmlTools.Format(_tocEntryInfos[i].Key));
                                elot1.SetAttribute("entryLevel", XmlTools.Format(_tocEntryInfos[i].Level));
                                elot1.SetAttribute("lineNumber", XmlTools.Format(_tocEntryInfos[i].LineNumber));
                                elot.AppendChild(elot1);
                            }

                            elot.AppendChild(XmlTools.CreateBrushElement(xmlDoc, "tocBackground", _tocFormat.Background));
                            for (int i = 0; i < _tocFormat.ColumnWidths.Length; i++)
                            {
                                elot1 = xmlDoc.CreateElement("tocColumnWidth");
                                elot1.SetAttribute("width", XmlTools.Format(_tocFormat.ColumnWidths[i]));
                                elot.AppendChild(elot1);
                            }
                        }
                        break;
                    }
                // The layer-bound modes all save the same data: the optional layer key, the object
                // keys, the row heights and the column IDs, in that order.
                case TableDataSourceMode.TOCLinesContent:
                case TableDataSourceMode.FromLayerValues:
                case TableDataSourceMode.FromLayerValuesWithSetNumber:
                    {
                        // A layer that is missing or disposed writes no layerKey, but the object
                        // keys and column IDs are still written.
                        if (_layer != null && !_layer.Disposed)
                        {
                            elot.SetAttribute("layerKey", _layer.Key);
                        }
                        for (int j = 0; j < _objectKeys.Count; j++)
                        {
                            elot1 = xmlDoc.CreateElement("object");
                            elot1.SetAttribute("key", XmlTools.Format(_objectKeys[j]));
                            elot.AppendChild(elot1);
                        }
                        for (int j = 0; j < _currentRowHeights.Count; j++)
                        {
                            elot1 = xmlDoc.CreateElement("rowHeight");
                            elot1.SetAttribute("height", XmlTools.Format(_currentRowHeights[j]));
                            elot.AppendChild(elot1);
                        }
                        for (int j = 0; j < _layerColumnIDs.Length; j++)
                        {
                            elot1 = xmlDoc.CreateElement("column");
                            elot1.SetAttribute("columnID", XmlTools.Format(_layerColumnIDs[j]));
                            elot.AppendChild(elot1);
                        }

                        break;
                    }
                // Formula mode saves the same data as the layer-bound modes, plus the formula text
                // on the root element.
                case TableDataSourceMode.FromFormula:
                    {
                        elot.SetAttribute("formula", _formulaString);
                        if (_layer != null && !_layer.Disposed)
                        {
                            elot.SetAttribute("layerKey", _layer.Key);
                        }
                        for (int j = 0; j < _objectKeys.Count; j++)
                        {
                            elot1 = xmlDoc.CreateElement("object");
                            elot1.SetAttribute("key", XmlTools.Format(_objectKeys[j]));
                            elot.AppendChild(elot1);
                        }
                        for (int j = 0; j < _currentRowHeights.Count; j++)
                        {
                            elot1 = xmlDoc.CreateElement("rowHeight");
                            elot1.SetAttribute("height", XmlTools.Format(_currentRowHeights[j]));
                            elot.AppendChild(elot1);
                        }
                        for (int j = 0; j < _layerColumnIDs.Length; j++)
                        {
                            elot1 = xmlDoc.CreateElement("column");
                            elot1.SetAttribute("columnID", XmlTools.Format(_layerColumnIDs[j]));
                            elot.AppendChild(elot1);
                        }

                        break;
                    }
                // Map mode also saves the map key and the map layer key before the layer-bound
                // data.
                case TableDataSourceMode.FromMapValues:
                    {
                        elot.SetAttribute("map", XmlTools.Format(_mapKey));
                        elot.SetAttribute("mapLayer", XmlTools.Format(_mapLayerKey));
                        if (_layer != null && !_layer.Disposed)
                        {
                            elot.SetAttribute("layerKey", _layer.Key);
                        }
                        for (int j = 0; j < _objectKeys.Count; j++)
                        {
                            elot1 = xmlDoc.CreateElement("object");
                            elot1.SetAttribute("key", XmlTools.Format(_objectKeys[j]));
                            elot.AppendChild(elot1);
                        }
                        for (int j = 0; j < _currentRowHeights.Count; j++)
                        {
                            elot1 = xmlDoc.CreateElement("rowHeight");
                            elot1.SetAttribute("height", XmlTools.Format(_currentRowHeights[j]));
                            elot.AppendChild(elot1);
                        }
                        for (int j = 0; j < _layerColumnIDs.Length; j++)
                        {
                            elot1 = xmlDoc.CreateElement("column");
                            elot1.SetAttribute("columnID", XmlTools.Format(_layerColumnIDs[j]));
                            elot.AppendChild(elot1);
                        }

                        break;
                    }
            }
            elot.SetAttribute("showTitles", XmlTools.Format(_showTitles));
            elot.SetAttribute("showObjects", XmlTools.Format(_showObjects));
            // A null hidden-object collection simply writes no hiddenObject children.
            if (_hiddenObjectKeys != null)
            {
                foreach (int hiddenKey in _hiddenObjectKeys)
                {
                    XmlElement hiddenElement = xmlDoc.CreateElement("hiddenObject");
                    hiddenElement.SetAttribute("key", XmlTools.Format(hiddenKey));
                    elot.AppendChild(hiddenElement);
                }
            }
            if (_sortColumns != null)
            {
                // Sort columns are written in collection order, which keeps the sort priority. The
                // sort order is stored as its ToString text.
                foreach (SortColumn sortColumn in _sortColumns)
                {
                    XmlElement sortElement = xmlDoc.CreateElement("sortColumn");
                    sortElement.SetAttribute("columnID", XmlTools.Format(sortColumn.ColumnID));
                    sortElement.SetAttribute("sortOrder", sortColumn.SortOrder.ToString());
                    elot.AppendChild(sortElement);
                }
            }
            elot.SetAttribute("cellPadding", XmlTools.Format(_cellPadding));
            elot.SetAttribute("isMainElement", XmlTools.Format(_isMainElement));
            // The four statistic strings are written as they are held, without any formatting.
            elot.SetAttribute("statAve", _statisticAverageString);
            elot.SetAttribute("statSum", _statisticSumString);
            elot.SetAttribute("statMax", _statisticMaximumString);
            elot.SetAttribute("statMin", _statisticMinimumString);
            return elot;
        }
        /// <summary>
        /// Subscribes this element to the EventHub so it can refresh when the things it shows
        /// change. It throws if the element is disposed and does nothing for elements that are not
        /// the main element.
        /// </summary>
        internal void RegisterEvents()
        {
            if (_disposed)
                throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

            //We only need events for the main Element
            if (!_isMainElement)
                return;
            // A table of contents listens for text element changes from any source, since a
            // heading anywhere can alter the entries. All four event types go to one handler.
            if (_dataSourceMode == TableDataSourceMode.TOCFrameContent)
            {
                EventHub.Register(Handle_TextElementInsertedRemovedChanged, EventHub.EventType.ChildrenChanged);
                EventHub.Register(Handle_TextElementInsertedRemovedChanged, EventHub.EventType.TextChanged);
                EventHub.Register(Handle_TextElementInsertedRemovedChanged, EventHub.EventType.HeadingLevelChanged);
                EventHub.Register(Handle_TextElementInsertedRemovedChanged, EventHub.EventType.SizeOrPositionChanged);

                List<EntryInfo> entryInfos = null;
                // The headings are scanned only once, here, to decide which metadata sources to
                // watch. A placeholder added to a heading later is not watched until
                // RegisterEvents runs again.
                List<string[]> headings = GetHeadings(out entryInfos, false);
                foreach (string[] cells in headings)
                {
                    // Null rows are skipped. Each cell is lowercased with the invariant culture,
                    // so the placeholders match whatever their case in the text.
                    if (cells != null)
                    {
                        for (int j = 0; j < cells.Length; j++)
                        {
                            string cell = cells[j].ToLower(CultureInfo.InvariantCulture);
                            if (cell.Contains("[author]") || cell.Contains("[company]") || cell.Contains("[topic]"))
                            {
                                // Author, company and topic come from the project, so the redraw
                                // is tied to the project's metadata changes.
                                EventHub.Register(ScheduleRedraw, _owner.Project as Project, EventHub.EventType.MetadataChanged);
                            }
                            if (cell.Contains("[layoutsaveddate]") || cell.Contains("[layoutsavedtime]"))
                            {
                                // Placeholders for the layout's saved date and time watch the
                                // owner's metadata, and the layout name watches its name changes.
                                EventHub.Register(ScheduleRedraw, _owner, EventHub.EventType.MetadataChanged);
                            }
                            if (cell.Contains("[layoutname]"))
                            {
                                EventHub.Register(ScheduleRedraw, _owner, EventHub.EventType.NameChanged);
                            }
                            if (cell.Contains("[path]") || cell.Contains("[projectname]"))
                            {
                                // Path and project name placeholders redraw when the project is
                                // renamed.
                                EventHub.Register(ScheduleRedraw, _owner.Project as Project, EventHub.EventType.NameChanged);
                            }
                            if (cell.Contains("[pagepositioninsection]") || cell.Contains("[pagecountinsection]"))
                            {
                                // Page numbering placeholders within a section watch only this
                                // element's section. The layout-wide numbering placeholders watch
                                // the whole layout.
                                EventHub.Register(ScheduleRedraw, _page.Section, EventHub.EventType.PagesChanged);
                            }
                            if (cell.Contains("[pagepositioninlayout]") || cell.Contains("[pagecountinlayout]"))
                            {
                                EventHub.Register(ScheduleRedraw, _owner as Layout, EventHub.EventType.PagesChanged);
                            }
                            if (cell.Contains("[sectionposition]") || cell.Contains("[sectioncount]"))
                            {
                                // Register is called once for each matching cell, and nothing here
                                // prevents the same subscription being made more than once.
                                EventHub.Register(ScheduleRedraw, _owner as Layout, EventHub.EventType.SectionsChanged);
                            }
                        }
                    }
                }
            }
            if (_layer != null && !_layer.Disposed)
            {
                // Removal of the layer is watched on its project, while changes to the layer
                // itself are watched on the layer.
                EventHub.Register(Handle_LayerRemoved, (Project)_layer.Project);
                EventHub.Register(Handle_LayerChanged, _layer);
                MapLayer mapLayer = MapLayer;
                if (mapLayer != null)
                {
                    EventHub.Register(Handle_MapLayerChanged, mapLayer);
                    Map map = (Map)mapLayer.Map;
                    if (map != null)
                    {
                        EventHub.Register(Handle_MapChanged, map);
                        // Map removal is registered for ChildrenChanged without a source, so the
                        // handler receives every such event and has to filter them.
                        EventHub.Register(Handle_MapRemoved, EventHub.EventType.ChildrenChanged);
                    }
                }

                // Used as a set of the column IDs already subscribed, so that a column listed in
                // _layerColumnIDs is not registered again when the formula also uses it.
                Dictionary<int, bool> hasNotedColumnRegistration = new Dictionary<int, bool>();
                for (int i = 0; i < _layerColumnIDs.Length; i++)
                {
                    // Column IDs that no longer resolve to a column on the layer are skipped
                    // without any error.
                    Column col = (Column)_layer.GetColumnByID(_layerColumnIDs[i]);
                    if (col != null)
                    {
                        hasNotedColumnRegistration[col.ColumnID] = true;
                        EventHub.Register(Handle_ColumnChanged, col);
                    }
                }
                if (!String.IsNullOrEmpty(_formulaString))
                {
                    // The formula is parsed against the layer only to learn which columns it
                    // reads, so the table also refreshes when those columns change.
                    Scanner sr = new Scanner(_formulaString);
                    Parser ps = new Parser(sr);
                    ps.Layer = _layer;
                    try
                    {
                        ps.Parse();
                        foreach (KeyValuePair<int, int> pair in ps.ReferencedColumns)
                        {
                            Column col = (Column)_layer.GetColumnByID(pair.Key);
                            if (col != null && !hasNotedColumnRegistration.ContainsKey(col.ColumnID))
                            {
                                hasNotedColumnRegistration[col.ColumnID] = true;
                                EventHub.Register(Handle_ColumnChanged, col);
                            }
                        }
                    }
                    catch { }
                }
            }
            // Every main element gets this registration, including elements with no layer and
            // those that are not a table of contents.
            EventHub.Register(HandleMyEvents, this);
        }

        internal void DeregisterEvents()
        {
            // Removes every registration made with this element as the listener, which includes
            // the placeholder and column subscriptions made in RegisterEvents.
            EventHub.DeregisterAllForListener(this);
        }
        /// <summary>
        /// Builds a table of contents element from heading content that has already been computed.
        /// tocFormat must not be null and must have at least two line formats, or the chained
        /// constructor call throws before this body runs. The column widths and the first two line
        /// formats are taken from it. The body then forces the TOC mode and type and marks the
        /// element as not the main element, so RegisterEvents returns early and these elements
        /// never subscribe to events themselves.
        /// </summary>
        internal TableElement(ProjectMember owner, Page page, RECTANGLE rect, int key, string[] statisticStrings, string[][] content, EntryInfo[] tocEntryInfos, CellFormat cellFormat, TOCFormat tocFormat, int unsortedIndex, bool supportMultiLineText, bool autoWrap)
            : this(owner, page, rect, key, content, tocFormat.ColumnWidths, statisticStrings, cellFormat, tocFormat.LineFormats[0], tocFormat.LineFormats[1], unsortedIndex, true, false, supportMultiLineText, autoWrap, false)
        {
            _dataSourceMode = TableDataSourceMode.TOCFrameContent;
            _type = LayoutElementType.TOC;
            _tocFormat = tocFormat;
            _tocEntryInfos = tocEntryInfos;
            // This overrides whatever the chained constructor set, and it is what stops this
            // element from subscribing to events.
            _isMainElement = false;
        }
        #endregion
    }



}
