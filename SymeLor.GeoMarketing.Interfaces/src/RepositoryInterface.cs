namespace SymeLor.GeoMarketing.Interfaces
{

	#region Renderer Delegation

	/// <summary>
	/// The data to be used by a <see cref="PortfolioRenderer"/>
	/// </summary>
	[System.Serializable()]
	public class PortfolioRendererData
	{
		/// <summary>
		/// The data column to use for the X-axis. Set to -1 if dimension unused.
		/// </summary>
		public int ColumnID_X;

		/// <summary>
		/// The method of inclusion for bounds on the X-axis.
		/// </summary>
		public BoundInclusionMode BoundInclusionModeX;

		/// <summary>
		/// The cutting limits for categorization along the X-axis.
		/// </summary>
		/// <remarks>
		/// Number of elements must be one less than bounds length in both dimensions.
		/// </remarks>
		public CategoryRange[] CategoriesX;

		/// <summary>
		/// A caption for the X-axis in the legend.
		/// </summary>
		public string LegendAxisCaptionX;

		/// <summary>
		/// The data column to use for the Y-axis. Set to -1 if dimension unused.
		/// </summary>
		public int ColumnID_Y;

		/// <summary>
		/// The method of inclusion for bounds on the Y-axis.
		/// </summary>
		public BoundInclusionMode BoundInclusionModeY;

		/// <summary>
		/// The cutting limits for categorization along the Y-axis.
		/// </summary>
		/// <remarks>
		/// Number of elements must be one less than bounds length in both dimensions.
		/// </remarks>
		public CategoryRange[] CategoriesY;

		/// <summary>
		/// A caption for the Y-axis in the legend.
		/// </summary>
		public string LegendAxisCaptionY;

		/// <summary>
		/// A matrix containing the brushes for all categories (first dimension = X, second dimension = Y).
		/// </summary>
		/// <remarks>
		/// Dimension of this matrix must correspond to range length in the respective dimension.
		/// </remarks>
		public SymeLor.GeoMarketing.Shared.BrushDescription[,] Brushes;

		/// <summary>
		/// A matrix containing the pens for all categories (first dimension = X, second dimension = Y).
		/// </summary>
		/// <remarks>
		/// Dimension of this matrix must correspond to range length in the respective dimension.
		/// </remarks>
		public SymeLor.GeoMarketing.Shared.PenDescription[,] Pens;

		/// <summary>
		/// A matrix containing the symbols for all categories (first dimension = X, second dimension = Y).
		/// </summary>
		/// <remarks>
		/// Dimension of this matrix must correspond to range length in the respective dimension.
		/// </remarks>
		public SymeLor.GeoMarketing.Shared.SymbolDescription[,] Symbols;

		/// <summary>
		/// The title of the renderer, to be used in the legendstack.
		/// </summary>
		public string LegendTitle;

		/// <summary>
		/// A subtitle of the renderer, to be used in the legendstack.
		/// </summary>
		public string LegendSubtitle;

		/// <summary>
		/// Indicates whether the legend should be adjusted automatically or
		/// has been adjusted manually.
		/// </summary>
		public bool AdjustLegendAutomatically;

		/// <summary>
		/// Show object counts in the renderer legend?
		/// </summary>
		public bool ShowLegendObjectCounts;

		/// <summary>
		/// Draw a thin outline around each object?
		/// </summary>
		public bool DrawObjectOutlines;

		/// <summary>
		/// Draw objects using transparency if possible?
		/// </summary>
		public bool DrawTransparent;

		/// <summary>
		/// Each marker has its own line width for the value described in column 'LineWidthColumnId'
		/// </summary>
		public bool UseIndividualLineWidths;

		/// <summary>
		/// Size stagger to the value described in column 'SizeStagger.ColumnId
		/// </summary>
		public SizeStagger SizeStagger;

		/// <summary/>
		public PortfolioRendererData()
		{
			// best case defaults
			BoundInclusionModeX = BoundInclusionMode.LessEqThan;
			// Both axes start unused (ColumnID -1) with empty category and style matrices, so a
			// fresh instance describes no categorisation until its ranges and matrices are filled
			// in together.
			BoundInclusionModeY = BoundInclusionMode.LessEqThan;
			Brushes = new SymeLor.GeoMarketing.Shared.BrushDescription[0, 0];
			CategoriesX = new CategoryRange[0];
			CategoriesY = new CategoryRange[0];
			LegendAxisCaptionX = "";
			LegendAxisCaptionY = "";
			// -1 marks an axis as unused. With only the X column set, the matrices have a second
			// dimension of length 1 for the single Y category.
			ColumnID_X = -1;
			ColumnID_Y = -1;
			LegendSubtitle = "";
			LegendTitle = "";
			Pens = new SymeLor.GeoMarketing.Shared.PenDescription[0, 0];
			ShowLegendObjectCounts = false;
			Symbols = new SymeLor.GeoMarketing.Shared.SymbolDescription[0, 0];
			DrawObjectOutlines = true;
			DrawTransparent = false;
			UseIndividualLineWidths = false;
			AdjustLegendAutomatically = true;
			this.SizeStagger = new SizeStagger();
		}

		/// <summary>
		/// Creates a deep copy of this object.
		/// </summary>
		public PortfolioRendererData DeepClone()
		{
			// Every field set by the constructor is overwritten below, so a field added to this
			// class must also be copied here, or the copy silently gets the constructor default.
			PortfolioRendererData dolly = new PortfolioRendererData();
			dolly.BoundInclusionModeX = BoundInclusionModeX;
			dolly.BoundInclusionModeY = BoundInclusionModeY;
			if (Brushes == null)
			{
				dolly.Brushes = new SymeLor.GeoMarketing.Shared.BrushDescription[0, 0];
			}
			else
			{
				// no reference types, so regular cloning is sufficient
				dolly.Brushes = (SymeLor.GeoMarketing.Shared.BrushDescription[,])(this.Brushes.Clone());
			}
			if (CategoriesX == null)
			{
				dolly.CategoriesX = new CategoryRange[0];
			}
			else
			{
				dolly.CategoriesX = (CategoryRange[])(this.CategoriesX.Clone());
			}
			if (CategoriesY == null)
			{
				dolly.CategoriesY = new CategoryRange[0];
			}
			else
			{
				dolly.CategoriesY = (CategoryRange[])(this.CategoriesY.Clone());
			}
			// Strings are immutable, so sharing the reference is enough. Only null is replaced,
			// with "".
			dolly.LegendAxisCaptionX = (LegendAxisCaptionX == null) ? "" : LegendAxisCaptionX;
			dolly.LegendAxisCaptionY = (LegendAxisCaptionY == null) ? "" : LegendAxisCaptionY;
			dolly.ColumnID_X = ColumnID_X;
			dolly.ColumnID_Y = ColumnID_Y;
			dolly.LegendSubtitle = (LegendSubtitle == null) ? "" : LegendSubtitle;
			dolly.LegendTitle = (LegendTitle == null) ? "" : LegendTitle;
			if (Pens == null)
			{
				dolly.Pens = new SymeLor.GeoMarketing.Shared.PenDescription[0, 0];
			}
			else
			{
				// Pens are copied element by element through Clone rather than with Array.Clone,
				// so the copy gets new pen entries instead of sharing the ones held here.
				dolly.Pens = new SymeLor.GeoMarketing.Shared.PenDescription[Pens.GetLength(0), Pens.GetLength(1)];
				for (int x = 0; x < Pens.GetLength(0); ++x)
				{
					for (int y = 0; y < Pens.GetLength(1); ++y)
					{
						dolly.Pens[x, y] = this.Pens[x, y].Clone();
					}
				}
			}
			dolly.ShowLegendObjectCounts = ShowLegendObjectCounts;
			if (Symbols == null)
			{
				dolly.Symbols = new SymeLor.GeoMarketing.Shared.SymbolDescription[0, 0];
			}
			else
			{
				// no reference types, so regular cloning is sufficient
				dolly.Symbols = (SymeLor.GeoMarketing.Shared.SymbolDescription[,])(this.Symbols.Clone());
			}
			dolly.DrawObjectOutlines = DrawObjectOutlines;
			dolly.DrawTransparent = DrawTransparent;
			dolly.UseIndividualLineWidths = UseIndividualLineWidths;
			dolly.AdjustLegendAutomatically = AdjustLegendAutomatically;
			// SizeStagger is assigned, not cloned. Whether the copy then shares state depends on
			// what kind of type SizeStagger is.
			dolly.SizeStagger = this.SizeStagger;
			return dolly;
		}

	}

	/// <summary>
	/// The data to be used by a <see cref="PrismRenderer"/>
	/// </summary>
	[System.Serializable()]
	public class PrismRendererData
	{
		/// <summary>
		/// The data column to use for calculation of bar heights and categorization. Set to -1 if unused.
		/// </summary>
		public int ColumnID;

		/// <summary>
		/// The method of inclusion for bounds.
		/// </summary>
		public BoundInclusionMode BoundInclusionMode;

		/// <summary>
		/// The cutting limits for categorization.
		/// </summary>
		/// <remarks>
		/// Number of elements must be one less than bounds length.
		/// </remarks>
		public CategoryRange[] Categories;

		/// <summary>
		/// An array containing the brushes for all categories.
		/// </summary>
		public SymeLor.GeoMarketing.Shared.BrushDescription[] Brushes;

		/// <summary>
		/// An array containing the heights for all categories.
		/// </summary>
		public float[] Heights;

		/// <summary>
		/// The title of the renderer, to be used in the legendstack.
		/// </summary>
		public string LegendTitle;

		/// <summary>
		/// A subtitle of the renderer, to be used in the legendstack.
		/// </summary>
		public string LegendSubtitle;

		/// <summary>
		/// Indicates whether the legend should be adjusted automatically or
		/// has been adjusted manually.
		/// </summary>
		public bool AdjustLegendAutomatically;

		/// <summary>
		/// Show object counts in the renderer legend?
		/// </summary>
		public bool ShowLegendObjectCounts;

		/// <summary>
		/// The number of columns in the legend.
		/// </summary>
		public int LegendColumns;

		/// <summary>
		/// If non-empty, replaces default captions for all legend items.
		/// Replaces also generated captions in interactive partition mode.
		/// </summary>
		public string[] CategoryCaptions;

		/// <summary/>
		public PrismRendererData()
		{
			AdjustLegendAutomatically = true;
			BoundInclusionMode = BoundInclusionMode.LessEqThan;
			Brushes = new SymeLor.GeoMarketing.Shared.BrushDescription[0];
			Categories = new CategoryRange[0];
			CategoryCaptions = new string[0];
			ColumnID = -1;
			Heights = new float[0];
			LegendSubtitle = "";
			LegendTitle = "";
			ShowLegendObjectCounts = false;
			// One legend column is the minimum sensible layout. Callers that divide items by this
			// count rely on it staying at least 1.
			LegendColumns = 1;
		}

		/// <summary>
		/// Creates a deep copy of this object.
		/// </summary>
		public PrismRendererData DeepClone()
		{
			// Every field is overwritten below, so a field added to this class must also be copied
			// here or the copy keeps the constructor default.
			PrismRendererData dolly = new PrismRendererData();
			dolly.AdjustLegendAutomatically = AdjustLegendAutomatically;
			dolly.BoundInclusionMode = BoundInclusionMode;
			if (Brushes == null)
			{
				dolly.Brushes = new SymeLor.GeoMarketing.Shared.BrushDescription[0];
			}
			else
			{
				// no reference types, so regular cloning is sufficient
				dolly.Brushes = (SymeLor.GeoMarketing.Shared.BrushDescription[])Brushes.Clone();
			}
			if (Categories == null)
			{
				dolly.Categories = new CategoryRange[0];
			}
			else
			{
				dolly.Categories = (CategoryRange[])Categories.Clone();
			}
			if (CategoryCaptions == null)
			{
				dolly.CategoryCaptions = new string[0];
			}
			else
			{
				// A shallow clone of a string array is a full copy, because the strings themselves
				// cannot change.
				dolly.CategoryCaptions = (string[])CategoryCaptions.Clone();
			}
			dolly.ColumnID = ColumnID;
			if (Heights == null)
			{
				dolly.Heights = new float[0];
			}
			else
			{
				// float is a value type, so Array.Clone gives an independent array of heights.
				dolly.Heights = (float[])Heights.Clone();
			}
			dolly.LegendSubtitle = (LegendSubtitle == null) ? "" : LegendSubtitle;
			dolly.LegendTitle = (LegendTitle == null) ? "" : LegendTitle;
			dolly.ShowLegendObjectCounts = ShowLegendObjectCounts;
			dolly.LegendColumns = LegendColumns;
			return dolly;
		}

	}

	/// <summary>
	/// The data to be used by a <see cref="ChartRenderer"/>
	/// </summary>
	[System.Serializable()]
	public class ChartRendererData
	{
		/// <summary>
		/// The descriptions of the individual overlaid charts.
		/// </summary>
		public ChartDescription[] PartialCharts;

		/// <summary>
		/// Draw a small marker for every evaluated point?
		/// </summary>
		public bool DrawObjects;

		/// <summary>
		/// Draw chart objects using transparency if possible?
		/// </summary>
		public bool DrawTransparent;

		/// <summary>
		/// The title of the renderer, to be used in the legendstack.
		/// </summary>
		public string LegendTitle;

		/// <summary>
		/// A subtitle of the renderer, to be used in the legendstack.
		/// </summary>
		public string LegendSubtitle;

		/// <summary>
		/// Indicates whether the legend should be adjusted automatically or
		/// has been adjusted manually.
		/// </summary>
		public bool AdjustLegendAutomatically;

		/// <summary/>
		public ChartRendererData()
		{
			// Entries are written in place straight after the array is created, without
			// constructing an object. That only works because ChartDescription is a value type:
			// the new array already holds one default entry, and this block fills it in.
			PartialCharts = new ChartDescription[1];
			PartialCharts[0].Type = ChartType.Pie2D;
			PartialCharts[0].ColumnIDs = new int[0];
			PartialCharts[0].Brushes = new SymeLor.GeoMarketing.Shared.BrushDescription[0];
			PartialCharts[0].Symbols = new SymeLor.GeoMarketing.Shared.SymbolDescription[0];
			// Charts default to a pie of at most 500 in fixed screen size, where one unit per cube
			// maps each data unit to one cube.
			PartialCharts[0].MaximumChartSize = 500f;
			PartialCharts[0].SizeFixation = Shared.SizeFixationType.Pixel;
			PartialCharts[0].CompareType = ChartCompareType.InRow;
			PartialCharts[0].UnitsPerCube = 1f;
			PartialCharts[0].Alignment = System.Drawing.ContentAlignment.MiddleCenter;
			PartialCharts[0].FaceDirection = ChartFaceDirection.Up;
			PartialCharts[0].LabelType = ChartLabelType.None;
			PartialCharts[0].LabelPosition = ChartLabelPosition.Right;
			PartialCharts[0].XAxisLabelType = ChartLabelType.None;
			PartialCharts[0].LabelFont = SymeLor.GeoMarketing.Shared.FontDescription.CreateDefault();
			// The label font starts from the shared default and is shrunk to 6 points, converted
			// into layout units so it matches the other layout measures.
			PartialCharts[0].LabelFont.Size = (float)Shared.UnitConverter.PointToLayoutUnits(6.0);
			PartialCharts[0].DrawBase = false;
			PartialCharts[0].DrawYAxis = false;
			PartialCharts[0].ExplosionFactor = 0f;
			PartialCharts[0].SingleObjects = false;
			// -1 means no column supplies object names for labels.
			PartialCharts[0].ObjectNameColumnID = -1;
			PartialCharts[0].ColumnCaptions = new string[0];
			DrawObjects = true;
			DrawTransparent = false;
			AdjustLegendAutomatically = true;
			LegendSubtitle = "";
			LegendTitle = "";
		}

		/// <summary>
		/// Creates a deep copy of this object.
		/// </summary>
		public ChartRendererData DeepClone()
		{
			// Every field is overwritten below, so a field added to this class must also be copied
			// here.
			ChartRendererData dolly = new ChartRendererData();
			if (PartialCharts == null)
			{
				dolly.PartialCharts = new ChartDescription[0];
			}
			else
			{
				// Array.Clone copies each ChartDescription by value, but the arrays inside each
				// entry would still be shared. The loop below replaces them on the copy's entries.
				dolly.PartialCharts = (ChartDescription[])PartialCharts.Clone();
				for (int c = 0; c < dolly.PartialCharts.Length; ++c)
				{
					// The array fields are read from the copy's entry, which at this point still
					// points at the original's arrays. Cloning them here detaches the copy, and a
					// null array becomes empty.
					if (dolly.PartialCharts[c].Brushes == null)
					{
						dolly.PartialCharts[c].Brushes = new SymeLor.GeoMarketing.Shared.BrushDescription[0];
					}
					else
					{
						dolly.PartialCharts[c].Brushes = (SymeLor.GeoMarketing.Shared.BrushDescription[])dolly.PartialCharts[c].Brushes.Clone();
					}
					if (dolly.PartialCharts[c].ColumnCaptions == null)
					{
						dolly.PartialCharts[c].ColumnCaptions = new string[0];
					}
					else
					{
						dolly.PartialCharts[c].ColumnCaptions = (string[])dolly.PartialCharts[c].ColumnCaptions.Clone();
					}
					if (dolly.PartialCharts[c].ColumnIDs == null)
					{
						dolly.PartialCharts[c].ColumnIDs = new int[0];
					}
					else
					{
						dolly.PartialCharts[c].ColumnIDs = (int[])dolly.PartialCharts[c].ColumnIDs.Clone();
					}
					if (dolly.PartialCharts[c].Symbols == null)
					{
						dolly.PartialCharts[c].Symbols = new SymeLor.GeoMarketing.Shared.SymbolDescription[0];
					}
					else
					{
						dolly.PartialCharts[c].Symbols = (SymeLor.GeoMarketing.Shared.SymbolDescription[])dolly.PartialCharts[c].Symbols.Clone();
					}
				}
			}
			dolly.DrawObjects = DrawObjects;
			dolly.DrawTransparent = DrawTransparent;
			dolly.AdjustLegendAutomatically = AdjustLegendAutomatically;
			dolly.LegendSubtitle = (LegendSubtitle == null) ? "" : LegendSubtitle;
			dolly.LegendTitle = (LegendTitle == null) ? "" : LegendTitle;
			return dolly;
		}

	}

	/// <summary>
	/// Contains the reply data for a partition request.
	/// </summary>
	[System.Serializable()]
	public class PartitionReply
	{
		/// <summary/>
		public CategoryRange[] Categories;

		/// <summary/>
		public decimal Minimum;

		/// <summary/>
		public decimal Maximum;

		/// <summary/>
		public int[] Counts;

		/// <summary/>
		public PartitionReply()
		{
		}
	}

	/// <summary>
	/// Contains the reply data for an equal distance histogram partition request.
	/// To be used in interactive partition mode.
	/// </summary>
	[System.Serializable()]
	public class HistogramReply
	{
		/// <summary/>
		public uint[] Heights;

		/// <summary/>
		public decimal Minimum;

		/// <summary/>
		public decimal Maximum;

		/// <summary/>
		public HistogramReply(uint[] heights, decimal min, decimal max)
		{
			// The caller's array is stored as given, not copied, so later changes by the caller
			// show through here.
			Heights = heights;
			Minimum = min;
			Maximum = max;
		}
	}

	/// <summary>
	/// The data to be used by a <see cref="GridRenderer"/>
	/// </summary>
	[System.Serializable()]
	public class GridRendererData
	{
		/// <summary>
		/// The data column to use for either axis. Set to -1 if unused.
		/// </summary>
		/// <remarks>
		/// If <see cref="GridProjectionMode"/> is set to <see cref="GridProjectionMode.BarHeight"/>,
		/// values from this column are mapped to heights and categorised. If set to any other
		/// projection mode, the color scale is adjusted accordingly.
		/// </remarks>
		public int ColumnID;

		/// <summary>
		/// The method of inclusion for bounds.
		/// </summary>
		public BoundInclusionMode BoundInclusionMode;

		/// <summary>
		/// The cutting limits for categorization.
		/// </summary>
		/// <remarks>
		/// Number of elements must be one less than bounds length.
		/// If <see cref="GridProjectionMode"/> is set to <see cref="GridProjectionMode.BarHeight"/>, these
		/// are used for color scale construction and bar height computation. Otherwise, only the dimension
		/// of the bounds (i.e. number of categories) is taken into account. If the <see cref="GridProjectionMode"/>
		/// is set to <see cref="GridProjectionMode.ValueInSmallSquare"/>, the dimension of this array
		/// must be one less in both dimensions (each category has an upper height limit bound).
		/// </remarks>
		public CategoryRange[] Categories;

		/// <summary>
		/// An array containing the brushes for all categories.
		/// </summary>
		public SymeLor.GeoMarketing.Shared.BrushDescription[] Brushes;

		/// <summary>
		/// Number of grid cells in either dimension.
		/// </summary>
		public System.Drawing.Size GridSize;

		/// <summary>
		/// This defines whether the grid cells are devided into 2x2 subcells in which each
		/// shows a range of the values in the cell. Or if the height is used for a 3D representation.
		/// </summary>
		public GridProjectionMode GridProjectionMode;

		/// <summary>
		/// Draw a thin outline around each grid cell?
		/// </summary>
		public bool DrawOutlines;

		/// <summary>
		/// Draw an outline for grid cells with no data?
		/// </summary>
		public bool DrawEmptyCells;

		/// <summary>
		/// Maximum height of the colored prism fields in world coordinates.
		/// May be 0.0 in order to have all columns at maximum possible height.
		/// </summary>
		public float Height;

		/// <summary>
		/// Smooth the grid by accumulation over weighted, linear decreasing area with given radius in every cell.
		/// </summary>
		public float SmoothRadius;

		/// <summary>
		/// The title of the renderer, to be used in the legendstack.
		/// </summary>
		public string LegendTitle;

		/// <summary>
		/// A subtitle of the renderer, to be used in the legendstack.
		/// </summary>
		public string LegendSubtitle;

		/// <summary>
		/// Indicates whether the legend should be adjusted automatically or
		/// has been adjusted manually.
		/// </summary>
		public bool AdjustLegendAutomatically;

		/// <summary>
		/// The number of columns in the legend.
		/// </summary>
		public int LegendColumns;

		/// <summary>
		/// If non-empty, replaces default captions for all legend items.
		/// </summary>
		public string[] CategoryCaptions;

		/// <summary/>
		public GridRendererData()
		{
			AdjustLegendAutomatically = true;
			BoundInclusionMode = BoundInclusionMode.LessEqThan;
			Brushes = new SymeLor.GeoMarketing.Shared.BrushDescription[0];
			Categories = new CategoryRange[0];
			CategoryCaptions = new string[0];
			ColumnID = -1;
			DrawEmptyCells = true;
			DrawOutlines = true;
			GridProjectionMode = GridProjectionMode.ValueAtCenter;
			// The default grid has 100 x 100 cells, which makes 10,000 cells to evaluate.
			GridSize = new System.Drawing.Size(100, 100);
			// A height of 0 means every column is drawn at the maximum possible height.
			Height = 0f;
			LegendSubtitle = "";
			LegendTitle = "";
			LegendColumns = 1;
			// A radius of 0 turns smoothing off: each cell holds only its own accumulated value.
			SmoothRadius = 0f;
		}

		/// <summary>
		/// Creates a deep copy of this object.
		/// </summary>
		public GridRendererData DeepClone()
		{
			// Every field is overwritten below, so a field added to this class must also be copied
			// here or the copy keeps the constructor default.
			GridRendererData dolly = new GridRendererData();
			dolly.AdjustLegendAutomatically = AdjustLegendAutomatically;
			dolly.BoundInclusionMode = BoundInclusionMode;
			if (Brushes == null)
			{
				dolly.Brushes = new SymeLor.GeoMarketing.Shared.BrushDescription[0];
			}
			else
			{
				// no reference types, so regular cloning is sufficient
				dolly.Brushes = (SymeLor.GeoMarketing.Shared.BrushDescription[])Brushes.Clone();
			}
			if (Categories == null)
			{
				dolly.Categories = new CategoryRange[0];
			}
			else
			{
				dolly.Categories = (CategoryRange[])Categories.Clone();
			}
			if (CategoryCaptions == null)
			{
				dolly.CategoryCaptions = new string[0];
			}
			else
			{
				dolly.CategoryCaptions = (string[])CategoryCaptions.Clone();
			}
			dolly.ColumnID = ColumnID;
			dolly.DrawEmptyCells = DrawEmptyCells;
			dolly.DrawOutlines = DrawOutlines;
			dolly.GridProjectionMode = GridProjectionMode;
			// Size is a value type, so this assignment already copies it.
			dolly.GridSize = GridSize;
			dolly.Height = Height;
			dolly.LegendSubtitle = (LegendSubtitle == null) ? "" : LegendSubtitle;
			dolly.LegendTitle = (LegendTitle == null) ? "" : LegendTitle;
			dolly.LegendColumns = LegendColumns;
			dolly.SmoothRadius = SmoothRadius;
			return dolly;
		}

	}

	/// <summary>
	/// The data to be used by a <see cref="DotDensityRenderer"/>
	/// </summary>
	[System.Serializable()]
	public class DotDensityRendererData
	{
		/// <summary>
		/// The data column to use for either axis. Set to -1 if unused.
		/// </summary>
		public int ColumnID;

		/// <summary>
		/// The color to draw the dots in.
		/// </summary>
		public System.Drawing.Color DotColor;

		/// <summary>
		/// The size of a dot in points; may be 0 for density-based dot sizes.
		/// </summary>
		public float DotSize;

		/// <summary>
		/// Method of fixation for size of dots.
		/// </summary>
		public SymeLor.GeoMarketing.Shared.SizeFixationType DotSizeFixation;

		/// <summary>
		/// The data value multiplier for a dot.
		/// </summary>
		public float UnitsPerDot;

		/// <summary>
		/// Draw a small marker for every evaluated point?
		/// </summary>
		public bool DrawObjects;

		/// <summary>
		/// Draw dots using transparency if possible?
		/// </summary>
		public bool DrawTransparent;

		/// <summary>
		/// The title of the renderer, to be used in the legendstack.
		/// </summary>
		public string LegendTitle;

		/// <summary>
		/// A subtitle of the renderer, to be used in the legendstack.
		/// </summary>
		public string LegendSubtitle;

		/// <summary>
		/// Indicates whether the legend should be adjusted automatically or
		/// has been adjusted manually.
		/// </summary>
		public bool AdjustLegendAutomatically;

		/// <summary>
		/// The contents for the legend description line.
		/// </summary>
		public string LegendDescription;

		/// <summary/>
		public DotDensityRendererData()
		{
			ColumnID = -1;
			DotColor = System.Drawing.Color.Red;
			// A dot size of 0 selects sizes based on density rather than one fixed size.
			DotSize = 0.0f;
			DotSizeFixation = GeoMarketing.Shared.SizeFixationType.Pixel;
			// One data unit per dot. For example, a value of 250 yields 250 dots, and a value of
			// 10 would yield 25 dots.
			UnitsPerDot = 1f;
			DrawObjects = true;
			DrawTransparent = false;
			AdjustLegendAutomatically = true;
			LegendDescription = "";
			LegendSubtitle = "";
			LegendTitle = "";
		}

		/// <summary>
		/// Creates a deep copy of this object.
		/// </summary>
		public DotDensityRendererData DeepClone()
		{
			// All fields here are values or strings, so plain assignment makes a full copy. Null
			// strings become "".
			DotDensityRendererData dolly = new DotDensityRendererData();
			dolly.ColumnID = ColumnID;
			dolly.DotColor = DotColor;
			dolly.DotSize = DotSize;
			dolly.DotSizeFixation = DotSizeFixation;
			dolly.AdjustLegendAutomatically = AdjustLegendAutomatically;
			dolly.UnitsPerDot = UnitsPerDot;
			dolly.DrawObjects = DrawObjects;
			dolly.DrawTransparent = DrawTransparent;
			dolly.LegendDescription = (LegendDescription == null) ? "" : LegendDescription;
			dolly.LegendTitle = (LegendTitle == null) ? "" : LegendTitle;
			dolly.LegendSubtitle = (LegendSubtitle == null) ? "" : LegendSubtitle;
			return dolly;
		}
	}

	/// <summary>
	/// The data to be used by an <see cref="AbcRenderer"/>
	/// </summary>
	[System.Serializable()]
	public class AbcRendererData
	{
		/// <summary>
		/// The data column to use for categorization. Set to -1 if none needed.
		/// </summary>
		public int ColumnID;

		/// <summary>
		/// The ID for a numeric column to group categories by.
		/// Set to -1 for no grouping.
		/// </summary>
		public int GroupByColumnID;

		/// <summary>
		/// The method of inclusion for bounds.
		/// </summary>
		public BoundInclusionMode BoundInclusionMode;

		/// <summary>
		/// The cutting limits for categorization.
		/// </summary>
		/// <remarks>
		/// Number of elements must be one less than bounds length.
		/// </remarks>
		public CategoryRange[] Categories;

		/// <summary>
		/// An array containing the brushes for all categories in the defined columns.
		/// </summary>
		/// <remarks>
		/// Number of elements must be one more than range length.
		/// </remarks>
		public SymeLor.GeoMarketing.Shared.BrushDescription[] Brushes;

		/// <summary>
		/// An array containing the pens for all categories in the defined columns.
		/// </summary>
		/// <remarks>
		/// Number of elements must be one more than range length.
		/// </remarks>
		public SymeLor.GeoMarketing.Shared.PenDescription[] Pens;

		/// <summary>
		/// An array containing the symbols for all categories in the defined columns.
		/// </summary>
		/// <remarks>
		/// Number of elements must be one more than range length.
		/// </remarks>
		public SymeLor.GeoMarketing.Shared.SymbolDescription[] Symbols;

		/// <summary>
		/// The title of the renderer, to be used in the legendstack.
		/// </summary>
		public string LegendTitle;

		/// <summary>
		/// A subtitle of the renderer, to be used in the legendstack.
		/// </summary>
		public string LegendSubtitle;

		/// <summary>
		/// Indicates whether the legend should be adjusted automatically or
		/// has been adjusted manually.
		/// </summary>
		public bool AdjustLegendAutomatically;

		/// <summary>
		/// Show object counts in the renderer legend?
		/// </summary>
		public bool ShowLegendObjectCounts;

		/// <summary>
		/// The number of columns in the legend.
		/// </summary>
		public int LegendColumns;

		/// <summary>
		/// If non-empty, replaces default captions for all legend items.
		/// Replaces also generated captions in interactive partition mode.
		/// </summary>
		/// <remarks>
		/// Length must match the number of resulting categories (Range Length + 1 if no grouping,
		/// 2 * Range Length + 1 if grouping by another column).
		/// </remarks>
		public string[] CategoryCaptions;

		/// <summary>
		/// Each marker has its own line width described in the column given in 'LineWidthColumnId'
		/// </summary>
		public bool UseIndividualLineWidths;

		/// <summary>
		/// Size stagger for the column described in SizeStagger.ColumnId
		/// </summary>
		public SizeStagger SizeStagger;

		/// <summary/>
		public AbcRendererData()
		{
			AdjustLegendAutomatically = true;
			BoundInclusionMode = BoundInclusionMode.LessEqThan;
			Brushes = new SymeLor.GeoMarketing.Shared.BrushDescription[0];
			Categories = new CategoryRange[0];
			CategoryCaptions = new string[0];
			ColumnID = -1;
			// -1 disables grouping. With 3 cutting limits, the captions must then number 4 without
			// grouping, or 2 * 3 + 1 = 7 with grouping.
			GroupByColumnID = -1;
			LegendSubtitle = "";
			LegendTitle = "";
			Pens = new SymeLor.GeoMarketing.Shared.PenDescription[0];
			ShowLegendObjectCounts = false;
			Symbols = new SymeLor.GeoMarketing.Shared.SymbolDescription[0];
			LegendColumns = 1;
			UseIndividualLineWidths = false;
			this.SizeStagger = new SizeStagger();
		}

		/// <summary>
		/// Creates a deep copy of this object.
		/// </summary>
		public AbcRendererData DeepClone()
		{
			// Every field is overwritten below, so a field added to this class must also be copied
			// here.
			AbcRendererData dolly = new AbcRendererData();
			dolly.AdjustLegendAutomatically = AdjustLegendAutomatically;
			dolly.BoundInclusionMode = BoundInclusionMode;
			if (Brushes == null)
			{
				dolly.Brushes = new SymeLor.GeoMarketing.Shared.BrushDescription[0];
			}
			else
			{
				// no reference types, so regular cloning is sufficient
				dolly.Brushes = (SymeLor.GeoMarketing.Shared.BrushDescription[])Brushes.Clone();
			}
			if (Categories == null)
			{
				dolly.Categories = new CategoryRange[0];
			}
			else
			{
				dolly.Categories = (CategoryRange[])Categories.Clone();
			}
			if (CategoryCaptions == null)
			{
				dolly.CategoryCaptions = new string[0];
			}
			else
			{
				dolly.CategoryCaptions = (string[])CategoryCaptions.Clone();
			}
			dolly.ColumnID = ColumnID;
			dolly.GroupByColumnID = GroupByColumnID;
			dolly.LegendSubtitle = (LegendSubtitle == null) ? "" : LegendSubtitle;
			dolly.LegendTitle = (LegendTitle == null) ? "" : LegendTitle;
			if (Pens == null)
			{
				dolly.Pens = new SymeLor.GeoMarketing.Shared.PenDescription[0];
			}
			else
			{
				// Pens are cloned one by one so the copy does not share pen entries with this
				// instance. The length is kept, so the one-more-than-ranges count still holds.
				dolly.Pens = new SymeLor.GeoMarketing.Shared.PenDescription[Pens.Length];
				for (int c = 0; c < Pens.Length; ++c)
				{
					dolly.Pens[c] = this.Pens[c].Clone();
				}
			}
			dolly.ShowLegendObjectCounts = ShowLegendObjectCounts;
			if (Symbols == null)
			{
				dolly.Symbols = new SymeLor.GeoMarketing.Shared.SymbolDescription[0];
			}
			else
			{
				// no reference types, so regular cloning is sufficient
				dolly.Symbols = (SymeLor.GeoMarketing.Shared.SymbolDescription[])Symbols.Clone();
			}
			dolly.LegendColumns = LegendColumns;
			dolly.UseIndividualLineWidths = UseIndividualLineWidths;
			// SizeStagger is assigned, not cloned.
			dolly.SizeStagger = this.SizeStagger;
			return dolly;
		}
	}

	/// <summary>
	/// The data to be used by a <see cref="LocationDistanceRenderer"/>
	/// </summary>
	[System.Serializable()]
	public class LocationDistanceRendererData
	{
		/// <summary>
		/// The key of an <see cref="LocationLayer"/> instance.
		/// </summary>
		public string LocationLayerKey;

		/// <summary>
		/// The column ID in the domain of objects which contain the data for rendering to match against the 2nd ID.
		/// </summary>
		public int LocalMatchColumnID;

		/// <summary>
		/// The column ID containing the locations which are to be used as distance comparison.
		/// </summary>
		public int LocationMatchColumnID;

		/// <summary>
		/// The method of inclusion for bounds.
		/// </summary>
		public BoundInclusionMode BoundInclusionMode;

		/// <summary>
		/// The type of unit to use for lengths.
		/// </summary>
		public SymeLor.GeoMarketing.Shared.GeoLengthUnit LengthUnit;

		/// <summary>
		/// The cutting limits for categorization.
		/// </summary>
		/// <remarks>
		/// Number of elements must be one less than bounds length.
		/// </remarks>
		public CategoryRange[] Categories;

		/// <summary>
		/// An array containing the brushes for all categories in the defined columns.
		/// </summary>
		/// <remarks>
		/// Number of elements must be one more than range length.
		/// </remarks>
		public SymeLor.GeoMarketing.Shared.BrushDescription[] Brushes;

		/// <summary>
		/// An array containing the pens for all categories in the defined columns.
		/// </summary>
		/// <remarks>
		/// Number of elements must be one more than range length.
		/// </remarks>
		public SymeLor.GeoMarketing.Shared.PenDescription[] Pens;

		/// <summary>
		/// An array containing the symbols for all categories in the defined columns.
		/// </summary>
		/// <remarks>
		/// Number of elements must be one more than range length.
		/// </remarks>
		public SymeLor.GeoMarketing.Shared.SymbolDescription[] Symbols;

		/// <summary>
		/// The title of the renderer, to be used in the legendstack.
		/// </summary>
		public string LegendTitle;

		/// <summary>
		/// A subtitle of the renderer, to be used in the legendstack.
		/// </summary>
		public string LegendSubtitle;

		/// <summary>
		/// Indicates whether the legend should be adjusted automatically or
		/// has been adjusted manually.
		/// </summary>
		public bool AdjustLegendAutomatically;

		/// <summary>
		/// Show object counts in the renderer legend?
		/// </summary>
		public bool ShowLegendObjectCounts;

		/// <summary>
		/// The number of columns in the legend.
		/// </summary>
		public int LegendColumns;

		/// <summary>
		/// If non-empty, replaces default captions for all legend items.
		/// Replaces also generated captions in interactive partition mode.
		/// </summary>
		public string[] CategoryCaptions;

		/// <summary>
		/// Size stagger and offset
		/// </summary>
		public SizeStagger SizeStagger;

		/// <summary/>
		public LocationDistanceRendererData()
		{
			AdjustLegendAutomatically = true;
			BoundInclusionMode = BoundInclusionMode.LessEqThan;
			Brushes = new SymeLor.GeoMarketing.Shared.BrushDescription[0];
			Categories = new CategoryRange[0];
			CategoryCaptions = new string[0];
			LocationLayerKey = "";
			LocalMatchColumnID = -1;
			LocationMatchColumnID = -1;
			LegendSubtitle = "";
			LegendTitle = "";
			// Distances default to meters, so the category limits are read in meters unless
			// LengthUnit is changed together with them.
			LengthUnit = Shared.GeoLengthUnit.Meter;
			Pens = new SymeLor.GeoMarketing.Shared.PenDescription[0];
			ShowLegendObjectCounts = false;
			Symbols = new SymeLor.GeoMarketing.Shared.SymbolDescription[0];
			LegendColumns = 1;
			this.SizeStagger = new SizeStagger();
		}

		/// <summary>
		/// Creates a deep copy of this object.
		/// </summary>
		public LocationDistanceRendererData DeepClone()
		{
			// Every field is overwritten below, so a field added to this class must also be copied
			// here.
			LocationDistanceRendererData dolly = new LocationDistanceRendererData();
			dolly.AdjustLegendAutomatically = AdjustLegendAutomatically;
			dolly.BoundInclusionMode = BoundInclusionMode;
			if (Brushes == null)
			{
				dolly.Brushes = new SymeLor.GeoMarketing.Shared.BrushDescription[0];
			}
			else
			{
				// no reference types, so regular cloning is sufficient
				dolly.Brushes = (SymeLor.GeoMarketing.Shared.BrushDescription[])Brushes.Clone();
			}
			if (Categories == null)
			{
				dolly.Categories = new CategoryRange[0];
			}
			else
			{
				dolly.Categories = (CategoryRange[])Categories.Clone();
			}
			if (CategoryCaptions == null)
			{
				dolly.CategoryCaptions = new string[0];
			}
			else
			{
				dolly.CategoryCaptions = (string[])CategoryCaptions.Clone();
			}
			// An empty key stands for no location layer. A null key is turned into "" so the copy
			// always holds a string.
			dolly.LocationLayerKey = (LocationLayerKey == null) ? "" : LocationLayerKey;
			dolly.LocalMatchColumnID = LocalMatchColumnID;
			dolly.LocationMatchColumnID = LocationMatchColumnID;
			dolly.LengthUnit = LengthUnit;
			dolly.LegendSubtitle = (LegendSubtitle == null) ? "" : LegendSubtitle;
			dolly.LegendTitle = (LegendTitle == null) ? "" : LegendTitle;
			if (Pens == null)
			{
				dolly.Pens = new SymeLor.GeoMarketing.Shared.PenDescription[0];
			}
			else
			{
				// Pens are cloned one by one. The length is kept, so it still matches the category
				// count.
				dolly.Pens = new SymeLor.GeoMarketing.Shared.PenDescription[Pens.Length];
				for (int c = 0; c < Pens.Length; ++c)
				{
					dolly.Pens[c] = this.Pens[c].Clone();
				}
			}
			dolly.ShowLegendObjectCounts = ShowLegendObjectCounts;
			if (Symbols == null)
			{
				dolly.Symbols = new SymeLor.GeoMarketing.Shared.SymbolDescription[0];
			}
			else
			{
				// no reference types, so regular cloning is sufficient
				dolly.Symbols = (SymeLor.GeoMarketing.Shared.SymbolDescription[])Symbols.Clone();
			}
			dolly.LegendColumns = LegendColumns;
			dolly.SizeStagger = this.SizeStagger;
			return dolly;
		}
	}

	/// <summary>
	/// The data to be used by a <see cref="RadialRenderer"/>
	/// </summary>
	[System.Serializable()]
	public class RadialRendererData
	{
		/// <summary>
		/// The key of an <see cref="LocationLayer"/> instance.
		/// </summary>
		public string LocationLayerKey;

		/// <summary>
		/// The column ID within the domain of the objects which contain the data for rendering to match against the 2nd ID.
		/// </summary>
		public int LocalMatchColumnID;

		/// <summary>
		/// The column ID of the locations which are to use this <see cref="RadialRenderer"/>.
		/// </summary>
		public int LocationMatchColumnID;

		/// <summary>
		/// The ID for a numeric data column which contains the values to be categorised.
		/// </summary>
		public int DataColumnID;

		/// <summary>
		/// Use absolute instead of relative values for determining symbol radii and inner radii?
		/// </summary>
		public bool UseAbsoluteValues;

		/// <summary>
		/// The method of inclusion for bounds.
		/// </summary>
		public BoundInclusionMode BoundInclusionMode;

		/// <summary>
		/// The cutting limits for categorization.
		/// </summary>
		/// <remarks>
		/// Number of elements must be one less than bounds length.
		/// </remarks>
		public CategoryRange[] Categories;

		/// <summary>
		/// An array containing the brushes for all categories in the defined columns.
		/// </summary>
		/// <remarks>
		/// Number of elements must be one more than range length.
		/// </remarks>
		public SymeLor.GeoMarketing.Shared.BrushDescription[] Brushes;

		/// <summary>
		/// An array containing the pens for all categories in the defined columns.
		/// </summary>
		/// <remarks>
		/// Number of elements must be one more than range length.
		/// </remarks>
		public SymeLor.GeoMarketing.Shared.PenDescription[] Pens;

		/// <summary>
		/// An array containing the symbols for all categories in the defined columns.
		/// </summary>
		/// <remarks>
		/// Number of elements must be one more than range length.
		/// </remarks>
		public SymeLor.GeoMarketing.Shared.SymbolDescription[] Symbols;

		/// <summary>
		/// The title of the renderer, to be used in the legendstack.
		/// </summary>
		public string LegendTitle;

		/// <summary>
		/// A subtitle of the renderer, to be used in the legendstack.
		/// </summary>
		public string LegendSubtitle;

		/// <summary>
		/// Indicates whether the legend should be adjusted automatically or
		/// has been adjusted manually.
		/// </summary>
		public bool AdjustLegendAutomatically;

		/// <summary>
		/// Show object counts in the renderer legend?
		/// </summary>
		public bool ShowLegendObjectCounts;

		/// <summary>
		/// The number of columns in the legend.
		/// </summary>
		public int LegendColumns;

		/// <summary>
		/// If non-empty, replaces default captions for all legend items.
		/// Replaces also generated captions in interactive partition mode.
		/// </summary>
		public string[] CategoryCaptions;

		/// <summary>
		/// Size stagger and offset
		/// </summary>
		public SizeStagger SizeStagger;

		/// <summary/>
		public RadialRendererData()
		{
			AdjustLegendAutomatically = true;
			BoundInclusionMode = BoundInclusionMode.LessEqThan;
			Brushes = new SymeLor.GeoMarketing.Shared.BrushDescription[0];
			Categories = new CategoryRange[0];
			CategoryCaptions = new string[0];
			LocationLayerKey = "";
			LocalMatchColumnID = -1;
			LocationMatchColumnID = -1;
			// -1 in all three column IDs means nothing is matched or categorised until they are
			// set.
			DataColumnID = -1;
			LegendSubtitle = "";
			LegendTitle = "";
			Pens = new SymeLor.GeoMarketing.Shared.PenDescription[0];
			ShowLegendObjectCounts = false;
			Symbols = new SymeLor.GeoMarketing.Shared.SymbolDescription[0];
			LegendColumns = 1;
			UseAbsoluteValues = false;
			this.SizeStagger = new SizeStagger();
		}

		/// <summary>
		/// Creates a deep copy of this object.
		/// </summary>
		public RadialRendererData DeepClone()
		{
			// Every field is overwritten below, so a field added to this class must also be copied
			// here.
			RadialRendererData dolly = new RadialRendererData();
			dolly.AdjustLegendAutomatically = AdjustLegendAutomatically;
			dolly.BoundInclusionMode = BoundInclusionMode;
			if (Brushes == null)
			{
				dolly.Brushes = new SymeLor.GeoMarketing.Shared.BrushDescription[0];
			}
			else
			{
				// no reference types, so regular cloning is sufficient
				dolly.Brushes = (SymeLor.GeoMarketing.Shared.BrushDescription[])Brushes.Clone();
			}
			if (Categories == null)
			{
				dolly.Categories = new CategoryRange[0];
			}
			else
			{
				dolly.Categories = (CategoryRange[])Categories.Clone();
			}
			if (CategoryCaptions == null)
			{
				dolly.CategoryCaptions = new string[0];
			}
			else
			{
				dolly.CategoryCaptions = (string[])CategoryCaptions.Clone();
			}
			dolly.LocationLayerKey = (LocationLayerKey == null) ? "" : LocationLayerKey;
			dolly.LocalMatchColumnID = LocalMatchColumnID;
			dolly.LocationMatchColumnID = LocationMatchColumnID;
			dolly.DataColumnID = DataColumnID;
			dolly.LegendSubtitle = (LegendSubtitle == null) ? "" : LegendSubtitle;
			dolly.LegendTitle = (LegendTitle == null) ? "" : LegendTitle;
			if (Pens == null)
			{
				dolly.Pens = new SymeLor.GeoMarketing.Shared.PenDescription[0];
			}
			else
			{
				// Pens are cloned one by one. The length is kept, so it still matches the category
				// count.
				dolly.Pens = new SymeLor.GeoMarketing.Shared.PenDescription[Pens.Length];
				for (int c = 0; c < Pens.Length; ++c)
				{
					dolly.Pens[c] = this.Pens[c].Clone();
				}
			}
			dolly.ShowLegendObjectCounts = ShowLegendObjectCounts;
			if (Symbols == null)
			{
				dolly.Symbols = new SymeLor.GeoMarketing.Shared.SymbolDescription[0];
			}
			else
			{
				// no reference types, so regular cloning is sufficient
				dolly.Symbols = (SymeLor.GeoMarketing.Shared.SymbolDescription[])Symbols.Clone();
			}
			dolly.LegendColumns = LegendColumns;
			dolly.UseAbsoluteValues = UseAbsoluteValues;
			dolly.SizeStagger = this.SizeStagger;
			return dolly;
		}
	}

	/// <summary>
	/// The data to be used by a <see cref="StarRubiniRenderer"/>
	/// </summary>
	[System.Serializable()]
	public class StarRubiniRendererData
	{
		/// <summary>
		/// The key of an <see cref="LocationLayer"/> instance.
		/// </summary>
		public string LocationLayerKey;

		/// <summary>
		/// The column ID in the domain of objects which contain the data for rendering to match against the 2nd ID.
		/// Set to -1 in order to get a uniform symbol size.
		/// </summary>
		public int LocalGroupColumnID;

		/// <summary>
		/// The column ID containing the locations which are to be used as distance comparison.
		/// </summary>
		public int LocationGroupColumnID;

		/// <summary>
		/// The method of inclusion for bounds.
		/// </summary>
		public BoundInclusionMode BoundInclusionMode;

		/// <summary>
		/// True in order to format marker values with value formatter. False for simple ToString.
		/// </summary>
		public bool FormatByValue;

		/// <summary>
		/// The type of unit to use for lengths.
		/// </summary>
		public SymeLor.GeoMarketing.Shared.GeoLengthUnit LengthUnit;

		/// <summary>
		/// The cutting limits for categorization.
		/// </summary>
		/// <remarks>
		/// Number of elements must be one less than bounds length.
		/// </remarks>
		public CategoryRange[] Categories;

		/// <summary>
		/// An array containing the values of the pies.
		/// </summary>
		public object[] Values;

		/// <summary>
		/// An array containing the pens for all categories in the defined columns.
		/// </summary>
		/// <remarks>
		/// Number of elements must be one more than range length.
		/// </remarks>
		public SymeLor.GeoMarketing.Shared.PenDescription[] Pens;

		/// <summary>
		/// True in order to draw objects as prisms, false in order to draw in flat manner.
		/// </summary>
		public bool DrawObjects;

		/// <summary>
		/// The maximum height of the 3D prism. Uses a default height if <=0.
		/// </summary>
		public float Height3D;

		/// <summary>
		/// The title of the renderer, to be used in legendstack.
		/// </summary>
		public string LegendTitle;

		/// <summary>
		/// A subtitle of the renderer, to be used in the legendstack.
		/// </summary>
		public string LegendSubtitle;

		/// <summary>
		/// Indicates whether the legend should be adjusted automatically or
		/// has been adjusted manually.
		/// </summary>
		public bool AdjustLegendAutomatically;

		/// <summary>
		/// Show object counts in the renderer legend?
		/// </summary>
		public bool ShowLegendObjectCounts;

		/// <summary>
		/// The number of columns in the legend.
		/// </summary>
		public int LegendColumns;

		/// <summary>
		/// If non-empty, replaces default captions for all legend items.
		/// Replaces also generated captions in interactive partition mode.
		/// </summary>
		public string[] CategoryCaptions;

		/// <summary>
		/// Size stagger and offset
		/// </summary>
		public SizeStagger SizeStagger;

		/// <summary/>
		public StarRubiniRendererData()
		{
			AdjustLegendAutomatically = true;
			BoundInclusionMode = BoundInclusionMode.LessEqThan;
			Categories = new CategoryRange[0];
			CategoryCaptions = new string[0];
			LocationLayerKey = "";
			// -1 gives every symbol the same size.
			LocalGroupColumnID = -1;
			LocationGroupColumnID = -1;
			LengthUnit = Shared.GeoLengthUnit.Meter;
			FormatByValue = false;
			Values = new object[0];
			// A height of 0 or less makes the renderer fall back to its default prism height.
			Height3D = 0.0f;
			DrawObjects = true;
			LegendSubtitle = "";
			LegendTitle = "";
			Pens = new SymeLor.GeoMarketing.Shared.PenDescription[0];
			ShowLegendObjectCounts = false;
			LegendColumns = 1;
			this.SizeStagger = new SizeStagger();
		}

		/// <summary>
		/// Creates a deep copy of this object.
		/// </summary>
		public StarRubiniRendererData DeepClone()
		{
			// Every field is overwritten below, so a field added to this class must also be copied
			// here.
			StarRubiniRendererData dolly = new StarRubiniRendererData();
			dolly.AdjustLegendAutomatically = AdjustLegendAutomatically;
			dolly.BoundInclusionMode = BoundInclusionMode;
			if (Categories == null)
			{
				dolly.Categories = new CategoryRange[0];
			}
			else
			{
				dolly.Categories = (CategoryRange[])Categories.Clone();
			}
			if (CategoryCaptions == null)
			{
				dolly.CategoryCaptions = new string[0];
			}
			else
			{
				dolly.CategoryCaptions = (string[])CategoryCaptions.Clone();
			}
			dolly.LocationLayerKey = (LocationLayerKey == null) ? "" : LocationLayerKey;
			dolly.LocalGroupColumnID = LocalGroupColumnID;
			dolly.LocationGroupColumnID = LocationGroupColumnID;
			dolly.LengthUnit = LengthUnit;
			dolly.FormatByValue = FormatByValue;
			if (Values == null)
			{
				dolly.Values = new object[0];
			}
			else
			{
				// Only the array is new. The value objects it holds are the same instances as in
				// this object.
				dolly.Values = (object[])Values.Clone();
			}
			dolly.Height3D = Height3D;
			dolly.DrawObjects = DrawObjects;
			dolly.LegendSubtitle = (LegendSubtitle == null) ? "" : LegendSubtitle;
			dolly.LegendTitle = (LegendTitle == null) ? "" : LegendTitle;
			if (Pens == null)
			{
				dolly.Pens = new SymeLor.GeoMarketing.Shared.PenDescription[0];
			}
			else
			{
				// Pens are cloned one by one. The length is kept, so it still matches the category
				// count.
				dolly.Pens = new SymeLor.GeoMarketing.Shared.PenDescription[Pens.Length];
				for (int c = 0; c < Pens.Length; ++c)
				{
					dolly.Pens[c] = this.Pens[c].Clone();
				}
			}
			dolly.ShowLegendObjectCounts = ShowLegendObjectCounts;
			dolly.LegendColumns = LegendColumns;
			dolly.SizeStagger = this.SizeStagger;
			return dolly;
		}
	}
	#endregion

}
