/*
 * Turns a "grid" element of a report template into a table in an Infragistics report, and writes
 * the same settings back to XML. The XML constructor reads sizing, margin, padding, flag, content
 * and tag attributes, plus optional border, header and cell-format children, and SaveToElement
 * writes them out again in the same form. When a Materialize overload runs for a section or group,
 * it adds an IGrid and applies size, margins, paddings and border in MaterializeParameters.
 * MaterializeContent then fills the grid according to ContentType, reading layer, column and
 * object data from the shared PdfReport. Header and footer targets are refused with an exception.
 */
using System;
using System.Xml;
using Infragistics.Documents.Report.Document;
using Infragistics.Documents.Report.Section;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Api;
using Infragistics.Documents.Report.Grid;
using Infragistics.Documents.Report;

namespace SymeLor.GeoMarketing.Gui
{
  /// <summary>
  /// This class defines a Grid, that might be placed on a page.
  /// It can contain all layer information, column statistic or 
  /// object statistic.
  /// </summary>
	public class PdfGrid : ReportMember, IReportElement, IPdfContent
	{
    /// <summary>
    /// Name used to identify the content object in the templatefile
    /// </summary>
    public static string ContentTypeLayer = "layer";
    /// <summary>
    /// Name used to identify the content object in the templatefile
    /// </summary>
    public static string ContentTypeColumnStats = "columnstats";
    /// <summary>
    /// Name used to identify the content object in the templatefile
    /// </summary>
    public static string ContentTypeObjectStats = "objectstats";
    /// <summary>
    /// Name used to identify the content object in the templatefile
    /// </summary>
    public static string ContentTypeMemberStats = "memberstats";
    /// <summary>
    /// Name used to identify the content object in the templatefile
    /// </summary>
    public static string ContentTypeAllColumnStats = "allColumnStats";

    #region Fields
    /// <summary>
    /// Flag indicating that the content should not be broken
    /// </summary>
    bool _KeepSolid = false;
    /// <summary>
    /// Flag indicating that the content should be resized to fill the area
    /// </summary>
    bool _Stretch = false;
    /// <summary>
    /// Defines the top margin
    /// </summary>
    float _TopMargin;
    /// <summary>
    /// Defines the bottom margin
    /// </summary>
    float _BottomMargin;
    /// <summary>
    /// Defines the left margin
    /// </summary>
    float _LeftMargin;
    /// <summary>
    /// Defines the right margin
    /// </summary>
    float _RightMargin;
    /// <summary>
    /// Defines the border
    /// </summary>
    PdfBorder _Border = null;
    /// <summary>
    /// Defines the header
    /// </summary>
    PdfGridHeader _Header = null;
    /// <summary>
    /// Defines the cell
    /// </summary>
    PdfGridCell _CellFormat = null;

    /// <summary>
    /// Flag indicating wether the grid should be sized to fit all contents
    /// </summary>
    bool _AutoHeight = true;
    /// <summary>
    /// Flag indicating that the height should be fixed
    /// </summary>
    bool _AbsoluteHeight = true;
    /// <summary>
    /// Defines the height
    /// </summary>
    float _Height = 50;
    /// <summary>
    /// Flag indicating wether the grid should be sized to fit all contents
    /// </summary>
    bool _AutoWidth = true;
    /// <summary>
    /// Flag indicating that the width should be fixed
    /// </summary>
    bool _AbsoluteWidth = true;
    /// <summary>
    /// Defines the width
    /// </summary>
    float _Width = (float)UnitConverter.PointToMm(50);
    /// <summary>
    /// Defines the padding on top of the frame
    /// </summary>
    float _TopPadding = 3;
    /// <summary>
    /// Defines the padding below the frame
    /// </summary>
    float _BottomPadding = 3;
    /// <summary>
    /// Defines the padding left of the frame
    /// </summary>
    float _LeftPadding = 3;
    /// <summary>
    /// Defines the padding right of the frame
    /// </summary>
    float _RightPadding = 3;

    /// <summary>
    /// The contenttype to display
    /// </summary>
    string _ContentType = ContentTypeLayer;
    /// <summary>
    /// The contenttype to diasply
    /// </summary>
    public string ContentType
    {
      // MaterializeContent compares this value with the ContentType* strings. Any other value
      // still produces a sized, bordered grid, but it gets no columns or rows.
      get
      {
        return _ContentType;
      }
      set
      {
        _ContentType = value;
      }
    }
    #endregion // Fields

    #region Properties
    /// <summary>
    /// Flag: Should the height of the Grid be computed by the size of its content?
    /// </summary>
    public bool AutomaticHeight
    {
      // When true, this wins over AbsoluteHeight and Height in MaterializeParameters, and the grid
      // height becomes automatic.
      get { return _AutoHeight; }
      set { _AutoHeight = value; }
    }
    /// <summary>
    /// Flag: Should the height of the Grid be a fixed value?
    /// </summary>
    public bool AbsoluteHeight
    {
      // Read only when AutomaticHeight is false. True makes Height a fixed size in millimetres;
      // false passes Height unchanged to a relative height.
      get { return _AbsoluteHeight; }
      set { _AbsoluteHeight = value; }
    }
    /// <summary>
    /// The height of the Grid
    /// </summary>
    public float Height
    {
      // Defaults to 50, used as millimetres when absolute. When relative, the same number goes
      // straight to RelativeHeight.
      get { return _Height; }
      set { _Height = value; }
    }

    /// <summary>
    /// Flag: Should the width of the Grid be computed by the size of its content?
    /// </summary>
    public bool AutomaticWidth
    {
      // When true, this wins over AbsoluteWidth and Width in MaterializeParameters, and the grid
      // width becomes automatic.
      get { return _AutoWidth; }
      set { _AutoWidth = value; }
    }
    /// <summary>
    /// Flag: Should the width of the Grid be a fixed value?
    /// </summary>
    public bool AbsoluteWidth
    {
      // Read only when AutomaticWidth is false. True makes Width a fixed size in millimetres;
      // false makes it a relative width.
      get { return _AbsoluteWidth; }
      set { _AbsoluteWidth = value; }
    }
    /// <summary>
    /// The width of the Grid
    /// </summary>
    public float Width
    {
      // The default is 50 passed through UnitConverter.PointToMm, unlike the height default, which
      // is a plain 50. It is converted back to points only in the absolute case.
      get { return _Width; }
      set { _Width = value; }
    }

    /// <summary>
    /// Gets / Sets the flag indicating that the content should not be broken
    /// </summary>
    public bool KeepSolid
    {
      // Copied to the Infragistics grid's KeepSolid flag in MaterializeParameters.
      get { return _KeepSolid; }
      set { _KeepSolid = value; }
    }
    /// <summary>
    /// Gets / Sets the flag indicating that the content should be resized to fill the available area
    /// </summary>
    public bool Stretch
    {
      // Copied to the Infragistics grid's Stretch flag in MaterializeParameters.
      get { return _Stretch; }
      set { _Stretch = value; }
    }
    /// <summary>
    /// Gets / Sets the top margin
    /// </summary>
    public float TopMargin
    {
      // Margins are held in millimetres and start at 0, because their fields have no initializer.
      // They are converted to points only when the grid is materialized.
      get { return _TopMargin; }
      set { _TopMargin = value; }
    }
    /// <summary>
    /// Gets / Sets the bottom margin
    /// </summary>
    public float BottomMargin
    {
      get { return _BottomMargin; }
      set { _BottomMargin = value; }
    }
    /// <summary>
    /// Gets / Sets the left margin
    /// </summary>
    public float LeftMargin
    {
      get { return _LeftMargin; }
      set { _LeftMargin = value; }
    }
    /// <summary>
    /// Gets / Sets the right margin
    /// </summary>
    public float RightMargin
    {
      get { return _RightMargin; }
      set { _RightMargin = value; }
    }

    /// <summary>
    /// Gets/Sets the padding on top of the grid
    /// </summary>
    public float TopPadding
    {
      // Paddings are held in millimetres, default to 3, and are converted to points in
      // MaterializeParameters.
      get
      {
        return _TopPadding;
      }
      set
      {
        _TopPadding = value;
      }
    }
    /// <summary>
    /// Gets/Sets the padding below the grid
    /// </summary>
    public float BottomPadding
    {
      get
      {
        return _BottomPadding;
      }
      set
      {
        _BottomPadding = value;
      }
    }
    /// <summary>
    /// Gets/Sets the padding left of the grid
    /// </summary>
    public float LeftPadding
    {
      get
      {
        return _LeftPadding;
      }
      set
      {
        _LeftPadding = value;
      }
    }
    /// <summary>
    /// Gets/Sets the padding right of the grid
    /// </summary>
    public float RightPadding
    {
      get
      {
        return _RightPadding;
      }
      set
      {
        _RightPadding = value;
      }
    }

    /// <summary>
    /// Gets / Sets the border
    /// </summary>
    public PdfBorder GridBorder
    {
      // Null means no border child is saved and no border is applied to the grid.
      get { return _Border; }
      set { _Border = value; }
    }
    /// <summary>
    /// Gets / Sets the Header
    /// </summary>
    public PdfGridHeader Header
    {
      // Null means no header is materialized. Each content method then skips its header cells.
      get { return _Header; }
      set { _Header = value; }
    }
    /// <summary>
    /// Gets / Sets the Cell
    /// </summary>
    public PdfGridCell CellFormat
    {
      // The content methods call FillCell on this without a null check. A grid built from XML with
      // no cell child therefore needs one assigned before it is materialized with content.
      get { return _CellFormat; }
      set { _CellFormat = value; }
    }

    #endregion // Properties

		/// <summary>
		/// Creates a PdfGrid from its XmlNode
		/// </summary>
		/// <param name="gridNode"></param>
		public PdfGrid(XmlNode gridNode, PdfReport report)
		{
			// The report is checked before the node, so a call with both null reports the report.
			// The name check then makes sure only a "grid" element is accepted.
			if (report == null)
			{
				throw new NullReferenceException("Report must not be null!");
			}

			if (gridNode == null)
			{
				throw new NullReferenceException("Grid node must not be null!");
			}

			if (gridNode.Name != XmlName)
			{
				throw new ArgumentException("Wrong node type. Type is " + gridNode.Name + " but should be " + XmlName);
			}

			// Report is set before the children are built because each child constructor receives
			// it. Attributes are parsed first, so child elements never depend on them.
			Report = report;
			FillGridParameters(gridNode);

			// Children may come in any order, and unknown elements are ignored. A repeated border,
			// header or cell element replaces the one read earlier. A missing one leaves its field
			// null.
			foreach (XmlNode current in gridNode.ChildNodes)
			{
				if (current.Name == PdfBorder.XmlNameString)
				{
					_Border = new PdfBorder(current, Report);
				}
				if (current.Name == PdfGridHeader.XmlNameString)
				{
					_Header = new PdfGridHeader(current, Report);
				}
				if (current.Name == PdfGridCell.XmlNameString)
				{
					_CellFormat = new PdfGridCell(current, Report);
				}
			} // foreach node
		}

    /// <summary>
    /// Creates a PdfGrid with initial values
    /// </summary>
    public PdfGrid(PdfReport report)
    {
      // Unlike the XML constructor, this one always creates a cell format with its own text format
      // at font size 8. Header and border stay null, so a grid built this way has no header row
      // and no border.
      if (report == null)
      {
        throw new NullReferenceException("Report must not be null!");
      }

      Report = report;
      _CellFormat = new PdfGridCell(report);
      _CellFormat.TextFormat = new PdfText(report);
      _CellFormat.TextFormat.FontSize = 8f;
    }


		private void FillGridParameters(XmlNode gridNode)
		{
      if (gridNode == null)
      {
        throw new NullReferenceException("Grid node must not be null!");
      }
			// Attribute names are matched case-sensitively against lowercase literals, and unknown
			// names are skipped. If a name appears twice, the last value wins.
			foreach (XmlAttribute current in gridNode.Attributes)
			{
        try
        {
          // Each conversion sits inside the try. A bad value, such as autoheight="yes" making
          // bool.Parse throw, leaves that field at its previous value, and the remaining
          // attributes are still read.
          switch (current.Name)
          {
            case "absoluteheight":
              _AbsoluteHeight = bool.Parse(current.Value);
              break;

            case "absolutewidth":
              _AbsoluteWidth = bool.Parse(current.Value);
              break;

            case "autoheight":
              _AutoHeight = bool.Parse(current.Value);
              break;

            case "autowidth":
              _AutoWidth = bool.Parse(current.Value);
              break;

            case "bottommargin":
              // ToString uses the current culture when saving, so ParseFloat accepts a decimal
              // comma as well as a point.
              _BottomMargin = PdfText.ParseFloat(current.Value);
              break;

            case "height":
              _Height = PdfText.ParseFloat(current.Value);
              break;

            case "keepsolid":
              _KeepSolid = bool.Parse(current.Value);
              break;

            case "stretch":
              _Stretch = bool.Parse(current.Value);
              break;

            case "leftmargin":
              _LeftMargin = PdfText.ParseFloat(current.Value);
              break;

            case "rightmargin":
              _RightMargin = PdfText.ParseFloat(current.Value);
              break;

            case "topmargin":
              _TopMargin = PdfText.ParseFloat(current.Value);
              break;

            case "width":
              _Width = PdfText.ParseFloat(current.Value);
              break;

            case "bottompadding":
              _BottomPadding = PdfText.ParseFloat(current.Value);
              break;
            case "leftpadding":
              _LeftPadding = PdfText.ParseFloat(current.Value);
              break;
            case "rightpadding":
              _RightPadding = PdfText.ParseFloat(current.Value);
              break;
            case "toppadding":
              _TopPadding = PdfText.ParseFloat(current.Value);
              break;
            // The content type is stored verbatim without checking it against the known
            // ContentType* values, so an unknown value only shows up as an empty grid at render
            // time.
            case "content":
              _ContentType = current.Value;
              break;
            case "tag":
              // Tag is later passed to Report.Skip to decide whether this grid is rendered at all.
              Tag = current.Value;
              break;

          }
        }
        catch
        {
          // Parsing error -> ignore the parameter
        }
			}
		}

		#region IReportElement Members

		/// <summary>
		/// Name used to identify the xml container
		/// </summary>
		public static string XmlNameString = "grid";

		/// <summary>
		/// This returns the static XmlNameString, which the XML constructor uses to check the
		/// element name.
		/// </summary>
		public string XmlName
		{
			get
			{
				return XmlNameString;
			}
		}

		/// <summary>
		/// Writes every attribute that FillGridParameters reads, so a saved grid reloads with the
		/// same settings. bool.ToString gives "True" or "False", and bool.Parse accepts both
		/// regardless of case.
		/// </summary>
		public void SaveToElement(XmlNode parentNode)
		{
			if (parentNode == null)
			{
				throw new NullReferenceException("Parent node must not be null!");
			}
      // The new element and every attribute come from the parent's owner document, so they can be
      // appended to that document.
      XmlNode newNode = parentNode.OwnerDocument.CreateNode(XmlNodeType.Element, XmlName, ""); ;
      XmlAttribute gridAttribute = newNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("autoheight"));
			gridAttribute.Value = _AutoHeight.ToString();
			newNode.Attributes.Append(gridAttribute);
      gridAttribute = newNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("absoluteheight"));
			gridAttribute.Value = _AbsoluteHeight.ToString();
			newNode.Attributes.Append(gridAttribute);
      gridAttribute = newNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("height"));
			gridAttribute.Value = _Height.ToString();
			newNode.Attributes.Append(gridAttribute);
      gridAttribute = newNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("autowidth"));
			gridAttribute.Value = _AutoWidth.ToString();
			newNode.Attributes.Append(gridAttribute);
      gridAttribute = newNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("absolutewidth"));
			gridAttribute.Value = _AbsoluteWidth.ToString();
			newNode.Attributes.Append(gridAttribute);
      gridAttribute = newNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("width"));
			gridAttribute.Value = _Width.ToString();
			newNode.Attributes.Append(gridAttribute);
      gridAttribute = newNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("keepsolid"));
			gridAttribute.Value = _KeepSolid.ToString();
			newNode.Attributes.Append(gridAttribute);
      gridAttribute = newNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("stretch"));
			gridAttribute.Value = _Stretch.ToString();
			newNode.Attributes.Append(gridAttribute);
      gridAttribute = newNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("topmargin"));
			gridAttribute.Value = _TopMargin.ToString();
			newNode.Attributes.Append(gridAttribute);
      gridAttribute = newNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("bottommargin"));
			gridAttribute.Value = _BottomMargin.ToString();
			newNode.Attributes.Append(gridAttribute);
      gridAttribute = newNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("leftmargin"));
			gridAttribute.Value = _LeftMargin.ToString();
			newNode.Attributes.Append(gridAttribute);
      gridAttribute = newNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("rightmargin"));
			gridAttribute.Value = _RightMargin.ToString();
			newNode.Attributes.Append(gridAttribute);
      gridAttribute = newNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("toppadding"));
      gridAttribute.Value = _TopPadding.ToString();
			newNode.Attributes.Append(gridAttribute);
      gridAttribute = newNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("bottompadding"));
      gridAttribute.Value = _BottomPadding.ToString();
      newNode.Attributes.Append(gridAttribute);
      gridAttribute = newNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("leftpadding"));
      gridAttribute.Value = _LeftPadding.ToString();
      newNode.Attributes.Append(gridAttribute);
      gridAttribute = newNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("rightpadding"));
      gridAttribute.Value = _RightPadding.ToString();
      newNode.Attributes.Append(gridAttribute);
      // The content type is written unchanged, which keeps any custom value across a save and
      // reload.
      gridAttribute = newNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("content"));
      gridAttribute.Value = _ContentType.ToString();
      newNode.Attributes.Append(gridAttribute);
      gridAttribute = newNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("tag"));
      gridAttribute.Value = Tag.ToString();
      newNode.Attributes.Append(gridAttribute);

			// Children are written only when present, in header, border, cell order. The
			// constructor accepts any order, so this order is a convention, not a requirement.
			if (_Header != null)
			{
				_Header.SaveToElement(newNode);
			}

			if (_Border != null)
			{
				_Border.SaveToElement(newNode);
			}

			if (_CellFormat != null)
			{
				_CellFormat.SaveToElement(newNode);
			}

			// The node is attached to the parent only after all attributes and children are in
			// place.
			parentNode.AppendChild(newNode);
		}

    /// <summary>
    /// Adds the content to a page or another container
    /// </summary>
    /// <param name="section"></param>
    public void Materialize(ISection section)
    {
      // A null section is rejected before the skip check, so the exception is raised even for a
      // grid that would be skipped.
      if (section == null)
      {
        throw new NullReferenceException("Section must not be null");
      }

      // Check if the element should be skipped
      if(Report.Skip(Tag))
      {
        // A skipped tag adds nothing to the section, not even an empty grid.
        return;
      }

      // Parameters are applied before content. MaterializeParameters only sets size, margins,
      // paddings and border, while the content methods add columns, a header and rows.
      IGrid grid = section.AddGrid();
      MaterializeParameters(grid);
      MaterializeContent(grid);
		}

    /// <summary>
    /// Adds the contents of the grid
    /// </summary>
    private void MaterializeContent(Infragistics.Documents.Report.Grid.IGrid grid)
    {
      // Dispatches on _ContentType with separate ifs. String == is an ordinal, case-sensitive
      // comparison, and the five constants differ, so at most one branch runs.
      if (grid == null)
      {
        throw new NullReferenceException("Grid must not be null!");
      }

      if (_ContentType == ContentTypeLayer)
      {
        // The layer table gets a trailing statistics block only when the report's property tags
        // contain PdfReportManager.ReportStatistics.
        MaterializeLayerObjects(grid, Report.PropertyTags.Contains(PdfReportManager.ReportStatistics));
      }
      if (_ContentType == ContentTypeColumnStats)
      {
        MaterializeColumnStatistics(grid);
      }
      if (_ContentType == ContentTypeObjectStats)
      {
        MaterializeObjectStatistics(grid);
      }
      if (_ContentType == ContentTypeMemberStats)
      {
        MaterializeMemberStats(grid);
      }
      if (_ContentType == ContentTypeAllColumnStats)
      {
        MaterializeAllColumnStatistics(grid);
      }
    }
    /// <summary>
    /// Builds a label column plus one column per selected column, and four rows for maximum,
    /// minimum, average and sum. Values come from each Column's own Maximum, Minimum, Average and
    /// Sum properties, not from CalcStatistics over the report's object keys.
    /// </summary>
    private void MaterializeAllColumnStatistics(Infragistics.Documents.Report.Grid.IGrid grid)
    {
      Layer layer = Report.Layer;
      if (layer == null)
      {
        return;
      }

      // The +1 is the label column. For example, three selected column indices give four grid
      // columns.
      for (int i = 0; i < Report.ColumnIndices.Length + 1; i++)
      {
        IGridColumn column = grid.AddColumn();
        column.Width = AutoWidth.Instance;
      }

      if (_Header != null)
      {
        _Header.Materialize(grid);
        IGridHeader header = grid.Header;
        IGridCell cell = header.AddCell();
        // This blank header cell sits above the label column so the column names line up with
        // their data columns.
        _Header.CellFormat.FillCell(cell, " ", false);
        for (int j = 0; j < Report.ColumnIndices.Length; j++)
        {
          bool useAlignment = true;
          // Text columns are filled with alignment turned off, and every other type with it on.
          // The same rule is used for data cells.
          if (layer.Columns[Report.ColumnIndices[j]].Type == LayerColumnType.Text)
          {
            useAlignment = false;
          }
          cell = header.AddCell();
          _Header.CellFormat.FillCell(cell, layer.Columns[Report.ColumnIndices[j]].Name, useAlignment);
        }
      }

      // Each statistics row starts with a label cell, then walks the report's columns.
      // ResetActiveColumn comes before every while loop so each row starts again from the first
      // column; GetLayerColumnIndex gives the layer index of the column NextColumn moved to.
      IGridRow row = grid.AddRow();
      IGridCell cell1 = row.AddCell();
      _CellFormat.FillCell(cell1, GuiManager.StringTable.Get("frmStatisticsMaximum"), false);
      Report.ResetActiveColumn();
      while (Report.NextColumn())
      {
        cell1 = row.AddCell();
        int index = Report.GetLayerColumnIndex();
        // An unresolved column still gets a blank cell, which keeps later values under the right
        // header.
        if (index == -1)
        {
          _CellFormat.FillCell(cell1, " ", false);
          continue;
        }
        Column col = layer.Columns[index];
        if (col == null)
        {
          _CellFormat.FillCell(cell1, " ", false);
          continue;
        }
        string s = "";
        // The keep flags are set only once a column resolves. Together they hold the four
        // statistics rows together on one page.
        row.KeepWithNext = true;
        row.KeepSolid = true;
        // Decimal columns use "N" plus their decimal places. For example, 2 places turns 1234.5
        // into 1,234.50 under an English culture. Integer columns use N0, and any other type
        // leaves s empty, which gives a blank cell.
        if (col.Type == LayerColumnType.Decimal)
        {
          s = col.Maximum.ToString("N" + col.DecimalPlaces);
        }
        else if (col.Type == LayerColumnType.Integer)
        {
          s = col.Maximum.ToString("N0");
        }
        _CellFormat.FillCell(cell1, s, true);
      }

      // Same column walk as the maximum row, using Column.Minimum.
      row = grid.AddRow();
      cell1 = row.AddCell();
      _CellFormat.FillCell(cell1, GuiManager.StringTable.Get("frmStatisticsMinimum"), false);
      Report.ResetActiveColumn();
      while (Report.NextColumn())
      {
        cell1 = row.AddCell();
        int index = Report.GetLayerColumnIndex();
        if (index == -1)
        {
          _CellFormat.FillCell(cell1, " ", false);
          continue;
        }
        Column col = layer.Columns[index];
        if (col == null)
        {
          _CellFormat.FillCell(cell1, " ", false);
          continue;
        }
        string s = "";
        row.KeepWithNext = true;
        row.KeepSolid = true;
        if (col.Type == LayerColumnType.Decimal)
        {
          s = col.Minimum.ToString("N" + col.DecimalPlaces);
        }
        else if (col.Type == LayerColumnType.Integer)
        {
          s = col.Minimum.ToString("N0");
        }
        _CellFormat.FillCell(cell1, s, true);
      }

      // Same column walk, using the column's own Average property.
      row = grid.AddRow();
      cell1 = row.AddCell();
      _CellFormat.FillCell(cell1, GuiManager.StringTable.Get("frmStatisticsAverage"), false);
      Report.ResetActiveColumn();
      while (Report.NextColumn())
      {
        cell1 = row.AddCell();
        int index = Report.GetLayerColumnIndex();
        if (index == -1)
        {
          _CellFormat.FillCell(cell1, " ", false);
          continue;
        }
        Column col = layer.Columns[index];
        if (col == null)
        {
          _CellFormat.FillCell(cell1, " ", false);
          continue;
        }
        string s = "";
        row.KeepWithNext = true;
        row.KeepSolid = true;
        if (col.Type == LayerColumnType.Decimal)
        {
          s = col.Average.ToString("N" + col.DecimalPlaces);
        }
        else if (col.Type == LayerColumnType.Integer)
        {
          s = col.Average.ToString("N0");
        }
        _CellFormat.FillCell(cell1, s, true);
      }

      // Same column walk, using Column.Sum.
      row = grid.AddRow();
      cell1 = row.AddCell();
      _CellFormat.FillCell(cell1, GuiManager.StringTable.Get("frmStatisticsSum"), false);
      Report.ResetActiveColumn();
      while (Report.NextColumn())
      {
        cell1 = row.AddCell();
        int index = Report.GetLayerColumnIndex();
        if (index == -1)
        {
          _CellFormat.FillCell(cell1, " ", false);
          continue;
        }
        Column col = layer.Columns[index];
        if (col == null)
        {
          _CellFormat.FillCell(cell1, " ", false);
          continue;
        }
        string s = "";
        row.KeepWithNext = true;
        row.KeepSolid = true;
        if (col.Type == LayerColumnType.Decimal)
        {
          s = col.Sum.ToString("N" + col.DecimalPlaces);
        }
        else if (col.Type == LayerColumnType.Integer)
        {
          s = col.Sum.ToString("N0");
        }
        _CellFormat.FillCell(cell1, s, true);
      }
    }

    /// <summary>
    /// Lists the member objects of the report's current object from the member layer, one row per
    /// member. Without a member layer it returns before adding any column.
    /// </summary>
    private void MaterializeMemberStats(Infragistics.Documents.Report.Grid.IGrid grid)
    {
      Layer layer = Report.Layer.MemberLayer;
      if (layer == null)
      {
        return;
      }

      //subSelected Columns by Report.ColumnIndices
      String[] columnNames = new String[Report.ColumnIndices.Length + 1];
      // The first column is the member layer's id column. The rest are keys of the report layer's
      // selected columns, which are then looked up by key in the member layer, so those keys must
      // exist there. For example, ColumnIndices {4, 7} give [idKey, key4, key7].
      columnNames[0] = layer.IdColumn.Key;
      for (int i = 1; i < Report.ColumnIndices.Length + 1; i++)
      {
        columnNames[i] = Report.Layer.Columns[Report.ColumnIndices[i - 1]].Key;
      }

      //subSelected Objects by ObjectKeys
      int[] memberKeys = Report.Layer.GetMemberKeys(Report.GetLayerObjectKey());
      if (columnNames == null)
      {
        return;
      }

      // With no member keys, the method returns before any grid column is added.
      if ((memberKeys == null) || (memberKeys.Length == 0))
      {
        return;
      }

      if (layer != null)
      {
        for (int i = 0; i < columnNames.Length; i++)
        {
          IGridColumn column = grid.AddColumn();
          column.Width = AutoWidth.Instance;
        }
      }

      if (_Header != null)
      {
        _Header.Materialize(grid);
        IGridHeader header = grid.Header;

        for (int j = 0; j < columnNames.Length; j++)
        {
          bool useAlignment = true;
          // Header captions use the member layer column's Name. Text columns are left without
          // alignment.
          if (layer.Columns[columnNames[j]].Type == LayerColumnType.Text)
          {
            useAlignment = false;
          }
          IGridCell cell = header.AddCell();
          _Header.CellFormat.FillCell(cell, layer.Columns[columnNames[j]].Name, useAlignment);
        }
      }

      if (memberKeys == null)
      {
        return;
      }

      int membersCount = memberKeys.Length;
      // This targets about one progress report per hundredth of the rows. For example, 250 members
      // give a step of 2, so FireProgressStep fires at odd k.
      int progressStepCount = Math.Max(membersCount / 100, 1);

      // CommitTransaction is in the finally block, so it runs even if adding a row or cell throws.
      layer.StartTransaction();
      try
      {
        for (int k = 0; k < membersCount; k++) // Iterate all rows
        {
          if (k % progressStepCount == 1)
          {
            Report.FireProgressStep(k, membersCount, "Exportiere Tabelle");
          }
          IGridRow row = grid.AddRow();
          row.KeepWithNext = false;
          // Rows are kept whole but not tied to the next row, so page breaks may fall between
          // member rows.
          row.KeepSolid = true;

          {
            // Look for the row number
            int l;
            if (memberKeys != null)
            {
              // The member key is turned into the member layer's row index, which
              // GetFormattedValue needs.
              l = layer.GetObjectIndex(memberKeys[k]);
            }
            else
            {
              l = k;
            }

            for (int column = 0; column < columnNames.Length; column++) // Iterate cells in the row
            {
              IGridCell cell = row.AddCell();

              Column layerColumn = layer.Columns[columnNames[column]];
              // Every cell shows the layer's formatted value for that row and column index, so the
              // format comes from the layer, not from this grid.
              string content = layer.GetFormattedValue(l, layerColumn.Index);
              bool useAlignment = true;
              if (layerColumn.Type == LayerColumnType.Text)
              {
                useAlignment = false;
              }
              _CellFormat.FillCell(cell, content, useAlignment);
            } // Cell loop
          }
        } // Row / Object loop
      }
      finally
      {
        layer.CommitTransaction();
      }
    }
    #region ObjectStats
    /// <summary>
    /// Shows the four statistics for the single column the report currently points at, as
    /// label/value pairs in two equal columns. _Header is not used here, so this grid has no header
    /// row.
    /// </summary>
    private void MaterializeColumnStatistics(Infragistics.Documents.Report.Grid.IGrid grid)
    {
      Layer layer = Report.Layer;
      if (layer == null)
      {
        return;
      }
      // -1 means no current column. In that case no grid columns or rows are added.
      int index = Report.GetLayerColumnIndex();
      if (index != -1)
      {
        Column col = layer.Columns[index];
        if (col == null)
        {
          return;
        }

        for (int i = 0; i < 2; i++)
        {
          IGridColumn column = grid.AddColumn();
          // Two columns of RelativeWidth(50) split the grid width in half between label and value.
          column.Width = new RelativeWidth(50);
        }
        // s is reused by all four rows. For a column that is neither decimal nor integer it is
        // never assigned, so every value cell is blank.
        string s = "";
        IGridRow row = grid.AddRow();
        row.KeepWithNext = false;
        row.KeepSolid = true;
        IGridCell cell = row.AddCell();
        _CellFormat.FillCell(cell, GuiManager.StringTable.Get("frmStatisticsMaximum"), false);
        cell = row.AddCell();
        if (col.Type == LayerColumnType.Decimal)
        {
          s = col.Maximum.ToString("N" + col.DecimalPlaces);
        }
        else if (col.Type == LayerColumnType.Integer)
        {
          s = col.Maximum.ToString("N0");
        }
        _CellFormat.FillCell(cell, s, true);


        // Minimum row, with the same layout and number format as the maximum row.
        row = grid.AddRow();
        row.KeepWithNext = false;
        row.KeepSolid = true;
        cell = row.AddCell();
        _CellFormat.FillCell(cell, GuiManager.StringTable.Get("frmStatisticsMinimum"), false);
        cell = row.AddCell();
        if (col.Type == LayerColumnType.Decimal)
        {
          s = col.Minimum.ToString("N" + col.DecimalPlaces);
        }
        else if (col.Type == LayerColumnType.Integer)
        {
          s = col.Minimum.ToString("N0");
        }
        _CellFormat.FillCell(cell, s, true);

        // Average row, using Column.Average.
        row = grid.AddRow();
        row.KeepWithNext = false;
        row.KeepSolid = true;
        cell = row.AddCell();
        _CellFormat.FillCell(cell, GuiManager.StringTable.Get("frmStatisticsAverage"), false);
        cell = row.AddCell();
        if (col.Type == LayerColumnType.Decimal)
        {
          s = col.Average.ToString("N" + col.DecimalPlaces);
        }
        else if (col.Type == LayerColumnType.Integer)
        {
          s = col.Average.ToString("N0");
        }
        _CellFormat.FillCell(cell, s, true);

        // Sum row, using Column.Sum.
        row = grid.AddRow();
        row.KeepWithNext = false;
        row.KeepSolid = true;
        cell = row.AddCell();
        _CellFormat.FillCell(cell, GuiManager.StringTable.Get("frmStatisticsSum"), false);
        cell = row.AddCell();
        if (col.Type == LayerColumnType.Decimal)
        {
          s = col.Sum.ToString("N" + col.DecimalPlaces);
        }
        else if (col.Type == LayerColumnType.Integer)
        {
          s = col.Sum.ToString("N0");
        }
        _CellFormat.FillCell(cell, s, true);
      }
    }

    /// <summary>
    /// Builds one row per object and one column per selected column. With showStatistics, it adds a
    /// leading label column and a trailing block of maximum, minimum, average and sum computed by
    /// CalcStatistics over the same object keys.
    /// </summary>
    private void MaterializeLayerObjects(Infragistics.Documents.Report.Grid.IGrid grid, bool showStatistics)
    {
      // The shared cell format's font is saved here because the cell loop changes it for each
      // column. It is put back after each row and again in the finally block.
      string defaultFontFamily = _CellFormat.TextFormat.FontFamily;

      Layer layer = Report.Layer;
      int[] columnIndices = Report.ColumnIndices;
      // A null ObjectKeys means every layer object is listed, using row indices 0 to ObjectCount -
      // 1.
      int[] objectKeys = Report.ObjectKeys;

      if (layer == null)
      {
        return;
      }
      if (columnIndices == null)
      {
        return;
      }

      if (layer != null)
      {
        // The extra first column holds the statistic labels in the footer rows. Data rows fill it
        // with an empty cell.
        if (showStatistics)
        {
          IGridColumn column = grid.AddColumn();
          column.Width = AutoWidth.Instance;
        }
        for (int i = 0; i < columnIndices.Length; i++)
        {
          IGridColumn column = grid.AddColumn();
          column.Width = AutoWidth.Instance;
        }
      }

      if (_Header != null)
      {
        _Header.Materialize(grid);
        IGridHeader header = grid.Header;
        // This blank header cell keeps the captions above their data columns when the label column
        // is present.
        if (showStatistics)
        {
          IGridCell cell = header.AddCell();
          _Header.CellFormat.FillCell(cell, " ", false);
        }

        for (int i = 0; i < columnIndices.Length; i++)
        {
          bool useAlignment = true;
          if (layer.Columns[columnIndices[i]].Type == LayerColumnType.Text)
          {
            useAlignment = false;
          }
          IGridCell cell = header.AddCell();
          _Header.CellFormat.FillCell(cell, layer.Columns[columnIndices[i]].Name, useAlignment);
        }
      }

      int objectsCount;
      if (objectKeys != null)
      {
        objectsCount = objectKeys.Length;
      }
      else
      {
        // For example, no object keys and an ObjectCount of 40 gives 40 rows in layer order.
        objectsCount = layer.ObjectCount;
      }

      // Same progress pacing as the member table: a report about every hundredth row, with a step
      // of at least 1.
      int progressStepCount = Math.Max(objectsCount / 100, 1);

      layer.StartTransaction();
      try
      {
        for (int k = 0; k < objectsCount; k++) // Iterate all rows
        {
          if (k % progressStepCount == 1)
          {
            Report.FireProgressStep(k, objectsCount, "Exportiere Tabelle");
          }
          IGridRow row = grid.AddRow();
          row.KeepWithNext = false;
          row.KeepSolid = true;

          {
            // An empty placeholder cell keeps each data value under its header when the statistics
            // column is present.
            if (showStatistics)
            {
              IGridCell cell = row.AddCell();
              _CellFormat.FillCell(cell, "", false);
            }

            // Look for the row number
            int n;
            if (objectKeys != null)
            {
              // With a key subset, each key is mapped to its layer row index, so rows follow the
              // order of ObjectKeys.
              n = layer.GetObjectIndex(objectKeys[k]);
            }
            else
            {
              n = k;
            }

            for (int column = 0; column < columnIndices.Length; column++) // Iterate cells in the row
            {
              IGridCell cell = row.AddCell();

              Column layerColumn = layer.Columns[columnIndices[column]];
              string content = layer.GetFormattedValue(n, layerColumn.Index);
              bool useAlignment = true;
              if (layerColumn.Type == LayerColumnType.Text)
              {
                useAlignment = false;
              }
              // The shared cell format is changed per column so each cell uses that column's table
              // font; defaultFontFamily is read first and put back after each row.
              _CellFormat.TextFormat.FontFamily = layerColumn.TableFont.FontFamily.Name;
              _CellFormat.FillCell(cell, content, useAlignment);
            } // Cell loop
            // The default font is put back after each row, so later rows and the statistics block
            // start from it.
            _CellFormat.TextFormat.FontFamily = defaultFontFamily;
          }
        } // Row / Object loop

        // The statistics block starts with a spacer row whose single cell spans the label column
        // plus every data column. The maximum, minimum, average and sum rows follow.
        if (showStatistics)
        {
          IGridRow row = grid.AddRow();
          IGridCell cell = row.AddCell();
          cell.ColSpan = columnIndices.Length + 1;
          _CellFormat.FillCell(cell, " ", false);

          row = grid.AddRow();
          cell = row.AddCell();
          _CellFormat.FillCell(cell, GuiManager.StringTable.Get("frmStatisticsMaximum"), false);
          Report.ResetActiveColumn();
          while (Report.NextColumn())
          {
            cell = row.AddCell();
            int n = Report.GetLayerColumnIndex();
            if (n == -1)
            {
              _CellFormat.FillCell(cell, " ", false);
              continue;
            }
            Column col = layer.Columns[n];
            if (col == null)
            {
              _CellFormat.FillCell(cell, " ", false);
              continue;
            }
            string s = "";
            row.KeepWithNext = true;
            row.KeepSolid = true;

            decimal minimum;
            decimal maximum;
            decimal sum;
            // CalcStatistics runs over objectKeys, so the figures match the listed rows. It is
            // called again for each column in each of the four rows.
            col.Layer.CalcStatistics(col.Index, objectKeys, out sum, out minimum, out maximum);

            if (col.Type == LayerColumnType.Decimal)
            {
              s = maximum.ToString("N" + col.DecimalPlaces);
            }
            else if (col.Type == LayerColumnType.Integer)
            {
              s = maximum.ToString("N0");
            }
            _CellFormat.FillCell(cell, s, true);
          }

          row = grid.AddRow();
          cell = row.AddCell();
          _CellFormat.FillCell(cell, GuiManager.StringTable.Get("frmStatisticsMinimum"), false);
          Report.ResetActiveColumn();
          while (Report.NextColumn())
          {
            cell = row.AddCell();
            int n = Report.GetLayerColumnIndex();
            if (n == -1)
            {
              _CellFormat.FillCell(cell, " ", false);
              continue;
            }
            Column col = layer.Columns[n];
            if (col == null)
            {
              _CellFormat.FillCell(cell, " ", false);
              continue;
            }
            string s = "";
            row.KeepWithNext = true;
            row.KeepSolid = true;

            decimal minimum;
            decimal maximum;
            decimal sum;
            col.Layer.CalcStatistics(col.Index, objectKeys, out sum, out minimum, out maximum);

            if (col.Type == LayerColumnType.Decimal)
            {
              s = minimum.ToString("N" + col.DecimalPlaces);
            }
            else if (col.Type == LayerColumnType.Integer)
            {
              s = minimum.ToString("N0");
            }
            _CellFormat.FillCell(cell, s, true);
          }

          row = grid.AddRow();
          cell = row.AddCell();
          _CellFormat.FillCell(cell, GuiManager.StringTable.Get("frmStatisticsAverage"), false);
          Report.ResetActiveColumn();
          while (Report.NextColumn())
          {
            cell = row.AddCell();
            int n = Report.GetLayerColumnIndex();
            if (n == -1)
            {
              _CellFormat.FillCell(cell, " ", false);
              continue;
            }
            Column col = layer.Columns[n];
            if (col == null)
            {
              _CellFormat.FillCell(cell, " ", false);
              continue;
            }
            string s = "";
            row.KeepWithNext = true;
            row.KeepSolid = true;

            decimal minimum;
            decimal maximum;
            decimal sum;
            col.Layer.CalcStatistics(col.Index, objectKeys, out sum, out minimum, out maximum);

            if (col.Type == LayerColumnType.Decimal)
            {
              // The average is computed here from the sum divided by the row count, with Math.Max
              // guarding against zero rows. For example, a sum of 10 over 4 objects with 2 decimal
              // places gives 2.50, and zero objects give 0.
              s = (sum / Math.Max(objectsCount, 1)).ToString("N" + col.DecimalPlaces);
            }
            else if (col.Type == LayerColumnType.Integer)
            {
              s = (sum / Math.Max(objectsCount, 1)).ToString("N0");
            }
            _CellFormat.FillCell(cell, s, true);
          }

          row = grid.AddRow();
          cell = row.AddCell();
          _CellFormat.FillCell(cell, GuiManager.StringTable.Get("frmStatisticsSum"), false);
          Report.ResetActiveColumn();
          while (Report.NextColumn())
          {
            cell = row.AddCell();
            int n = Report.GetLayerColumnIndex();
            if (n == -1)
            {
              _CellFormat.FillCell(cell, " ", false);
              continue;
            }
            Column col = layer.Columns[n];
            if (col == null)
            {
              _CellFormat.FillCell(cell, " ", false);
              continue;
            }
            string s = "";
            row.KeepWithNext = true;
            row.KeepSolid = true;

            decimal minimum;
            decimal maximum;
            decimal sum;
            col.Layer.CalcStatistics(col.Index, objectKeys, out sum, out minimum, out maximum);

            if (col.Type == LayerColumnType.Decimal)
            {
              s = sum.ToString("N" + col.DecimalPlaces);
            }
            else if (col.Type == LayerColumnType.Integer)
            {
              s = sum.ToString("N0");
            }
            _CellFormat.FillCell(cell, s, true);
          }
        }
      }
      finally
      {
        // This runs even if building a row throws, so the shared cell format leaves with its
        // original font. The layer transaction is committed afterwards.
        _CellFormat.TextFormat.FontFamily = defaultFontFamily;
        layer.CommitTransaction();
      }
    }

    /// <summary>
    /// Adds the statistics of the object in the table format
    /// </summary>
    /// <param name="grid"></param>
    private void MaterializeObjectStatistics(Infragistics.Documents.Report.Grid.IGrid grid)
    {
      // Builds a four-column table at 25% each for the report's current object: column name, then
      // three cells holding literal placeholder strings instead of numbers. There is one row per
      // numeric column.
      Layer layer = Report.Layer;
      if (layer == null)
      {
        return;
      }
      int objectKey = Report.GetLayerObjectKey();
      // -1 means no current object. In that case nothing is added to the grid.
      if (objectKey != -1)
      {
        for (int i = 0; i < 4; i++)
        {
          IGridColumn column = grid.AddColumn();
          column.Width = new RelativeWidth(25);
        }

        if (_Header != null)
        {
          _Header.Materialize(grid);
          IGridHeader header = grid.Header;
          IGridCell cell = header.AddCell();
          // The header captions come from GuiManager.StringTable, so they follow the interface
          // language.
          _Header.CellFormat.FillCell(cell, GuiManager.StringTable.Get("ReportCaptionColumnName"), false);
          cell = header.AddCell();
          _Header.CellFormat.FillCell(cell, GuiManager.StringTable.Get("ReportCaptionTargetValue"), false);
          cell = header.AddCell();
          _Header.CellFormat.FillCell(cell, GuiManager.StringTable.Get("ReportCaptionOwnerValue"), false);
          cell = header.AddCell();
          _Header.CellFormat.FillCell(cell, GuiManager.StringTable.Get("ReportCaptionOwnerDev"), false);
        }

        Report.ResetActiveColumn();
        // NextNumericColumn visits only numeric columns, after ResetActiveColumn rewinds the
        // report's column position.
        while (Report.NextNumericColumn())
        {
          Column col = Report.Layer.Columns[Report.GetLayerColumnIndex()];

          IGridRow row = grid.AddRow();
          // Each row is tied to the next, so the whole list tends to stay together on one page.
          row.KeepWithNext = true;
          row.KeepSolid = true;
          IGridCell cell = row.AddCell();
          _CellFormat.FillCell(cell, col.Name, false);
          cell = row.AddCell();
          // These percent-delimited strings are written into the cells as they are. Nothing in
          // this method replaces them with values.
          _CellFormat.FillCell(cell, "%OwnerTargetValue%", true);
          cell = row.AddCell();
          _CellFormat.FillCell(cell, "%OwnerCurrentValue%", true);
          cell = row.AddCell();
          _CellFormat.FillCell(cell, "%OwnerVariation%", true);
        }
      }
    }
    #endregion

    /// <summary>
    /// Sets the attributes of the grid according to the grids attributes
    /// </summary>
    /// <param name="grid"></param>
    private void MaterializeParameters(Infragistics.Documents.Report.Grid.IGrid grid)
    {
      // Height and width each follow the same order: automatic first, then an absolute millimetre
      // size converted to points, then a relative value. For example, _AutoHeight false,
      // _AbsoluteHeight false and _Height 30 give RelativeHeight(30), unconverted.
      if (grid == null)
      {
        throw new NullReferenceException("Grid must not be null");
      }

      // Set height
      if (_AutoHeight)
      {
        grid.Height = AutoHeight.Instance;
      }
      else if (_AbsoluteHeight)
      {
        grid.Height = new FixedHeight((float)UnitConverter.MmToPoint(_Height));
      }
      else
      {
        grid.Height = new RelativeHeight(_Height);
      }

      // Set width
      if (_AutoWidth)
      {
        grid.Width = AutoWidth.Instance;
      }
      else if (_AbsoluteWidth)
      {
        grid.Width = new FixedWidth((float)UnitConverter.MmToPoint(_Width));
      }
      else
      {
        grid.Width = new RelativeWidth(_Width);
      }

      // Set position flags
      grid.KeepSolid = _KeepSolid;
      // The grid's KeepSolid and Stretch flags are copied directly from this object.
      grid.Stretch = _Stretch;

      // Set margins
      grid.Margins = new Margins(
        (float)UnitConverter.MmToPoint(_LeftMargin), (float)UnitConverter.MmToPoint(_RightMargin), 
        (float)UnitConverter.MmToPoint(_TopMargin), (float)UnitConverter.MmToPoint(_BottomMargin));
      // Set paddings
      grid.Paddings = new Paddings(
        (float)UnitConverter.MmToPoint(_LeftPadding), (float)UnitConverter.MmToPoint(_RightPadding),
        (float)UnitConverter.MmToPoint(_TopPadding), (float)UnitConverter.MmToPoint(_BottomPadding));
      // Set border
      if (_Border != null)
      {
        // The border is applied last, after size, margins and paddings are set.
        _Border.Materialize(grid);
      }
    }

    #endregion // IReportElement Members

    #region IContent Members

		/// <summary>
		/// Adds the content to the page header
		/// This will throw an exception because a grid is not allowed
		/// on a header / footer
		/// </summary>
		public void Materialize(ISectionHeader header)
		{
			// Grids are refused in page headers, and this always throws, whatever the header
			// passed in.
			throw new Exception("No Grid in Header!");
		}

		/// <summary>
		/// Adds the content to the page footer
		/// This will throw an exception because a grid is not allowed
		/// on a header / footer
		/// </summary>
		public void Materialize(ISectionFooter footer)
		{
			// Grids are refused in page footers in the same way as in headers.
			throw new Exception("No Grid in Footer!");
		}
		#endregion IContent Members

		#region IGroupContent Members

			/// <summary>
			/// Adds the content to a group
			/// </summary>
			/// <param name="group"></param>
			public void Materialize(IGroup group)
			{
				// Same order as the section overload: null check, skip check, then add the grid,
				// apply parameters and fill the content.
				if (group == null)
				{
					throw new NullReferenceException("Group must not be null!");
				}

        // Check if the element should be skipped
        if (Report.Skip(Tag))
        {
          // A skipped tag adds nothing to the group.
          return;
        }

				// Grid creation, parameters and content follow the same sequence as the section
				// overload, so both targets render identically.
				IGrid grid = group.AddGrid();
				MaterializeParameters(grid);
				MaterializeContent(grid);
			}
		#endregion
	}
}
