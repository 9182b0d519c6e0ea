using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Presentations.Charts.Version_15
{
  class NodeTagData
  {
    private TreeNodeType _nodeType;
    /// <summary>
    /// Nodes created without a column key all carry this same fixed string, so comparisons against
    /// it single them out.
    /// </summary>
    private string _columnKey = "-2147483648";

    public NodeTagData(TreeNodeType type)
    {
      _nodeType = type;
      _columnKey = "-2147483648";
    }

    public NodeTagData(TreeNodeType type, string columnKey)
    {
      _nodeType = type;
      _columnKey = columnKey;
    }

    public TreeNodeType NodeType
    {
      get { return _nodeType; }
    }

    public string ColumnKey
    {
      get { return _columnKey; }
    }
  }
  /// <summary>
  /// Combines both global chart type and chart type to
  /// an API chart identifier. Optionally checks, whether data series parameters
  /// should not be asked for this combination of chart type and chart type.
  /// </summary>
  struct ApiChartIdentifier
  {
    /// <summary>
    /// Mutable struct: it is copied on assignment, so changing a copy does not affect the original.
    /// default(ApiChartIdentifier) has Valid false.
    /// </summary>
    public GlobalChartType GlobalType;
    public ChartType ChartType;
    public bool Valid;

    /// <summary>
    /// Initializing constructor. Sets the globalType and chartType member. Valid is set to true.
    /// </summary>
    public ApiChartIdentifier(GlobalChartType globalType, ChartType chartType)
    {
      GlobalType = globalType;
      ChartType = chartType;
      Valid = true;
    }

    /// <summary>
    /// Initializing constructor.
    /// </summary>
    public ApiChartIdentifier(GlobalChartType globalType, ChartType chartType, bool valid)
    {
      GlobalType = globalType;
      ChartType = chartType;
      Valid = valid;
    }

    /// <summary>
    /// Returns an API chart identifier whose Valid member is set to false.
    /// </summary>
    /// <returns>Invalid API chart identifier.</returns>
    public static ApiChartIdentifier CreateInvalid()
    {
      // GlobalType and ChartType hold placeholder values here. Test Valid before using them.
      return new ApiChartIdentifier(default(GlobalChartType),
        default(ChartType), false);
    }
  }

  /// <summary>
  /// Details how to get access to the data series with a TSMapChart object.
  /// Can be marked as invalid by setting the Valid member to false.
  /// </summary>
  struct GuiChartIdentifier
  {
    /// <summary>
    /// default(GuiChartIdentifier) yields indices 0 with Valid false, so only Valid tells it apart
    /// from a real group 0, chart 0.
    /// </summary>
    public int GroupIndex;
    public int ChartIndex;
    public bool Valid;

    /// <summary>
    /// Initializing constructor. Valid is set to true.
    /// </summary>
    public GuiChartIdentifier(int groupIndex, int chartIndex)
    {
      GroupIndex = groupIndex;
      ChartIndex = chartIndex;
      Valid = true;
    }

    /// <summary>
    /// Initializing constructor.
    /// </summary>
    /// <param name="groupIndex">0-based group index.</param>
    /// <param name="chartIndex">0-based chart index.</param>
    /// <param name="valid">Validity state.</param>
    public GuiChartIdentifier(int groupIndex, int chartIndex, bool valid)
    {
      GroupIndex = groupIndex;
      ChartIndex = chartIndex;
      Valid = valid;
    }
  }

  /// <summary>
  /// Bundles the data series dialog outcome. ChartType and LineAreaColor are set by whoever builds
  /// it, and LineAreaColor may be null.
  /// </summary>
  struct DsParamsResult
  {
    public DialogResult DialogResult;
    public ChartType ChartType;
    public RgBrush LineAreaColor;

    public DsParamsResult(DialogResult dr, ChartType ct, RgBrush lineAreaColor)
    {
      DialogResult = dr;
      ChartType = ct;
      LineAreaColor = lineAreaColor;
    }
  }
}
