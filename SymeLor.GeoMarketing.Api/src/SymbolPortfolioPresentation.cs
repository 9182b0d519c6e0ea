using System;

namespace SymeLor.GeoMarketing.Api
{
	/// <summary>
	/// Wraps the "SYMBOL_PORTFOLIO" MapLayer presentation type. 
	/// </summary>
	public class SymbolPortfolioPresentation : Presentation
	{
		internal SymbolPortfolioPresentation(MapLayer ml, SymeLor.GeoMarketing.Interfaces.ILayerRenderer ilr, SymeLor.GeoMarketing.Api.Presentations presentations) 
			: base(ml, ilr, LayerPresentationType.SymbolPortfolio, presentations)
		{
		}

		#region Initialization

		/// <summary>
		/// Initializes the SYMBOL_PORTFOLIO presentation of the MapLayer this presentation belongs to.
		/// </summary>
		/// <param name="description">The description of the portfolio symbol presentation.</param>
		/// <remarks>Creates a presentation without symbol size allocation.</remarks>
		public void Initialize(PortfolioPresentationDescription description)
		{
			// The transaction opens before validation, so even invalid input runs through the
			// catch blocks, which roll it back.
			MapLayer.Map.Layout.BackendMember.StartTransaction("TA_MapLayer_SetPresentation");
			try
			{
				// Determine the X column
				Column xcol = this.MapLayer.Layer.Columns[description.xColumnKey];
				// Column lookup is by key. An unknown X key stops initialization before any
				// renderer data is built.
				if (xcol == null)
				{
					throw new RegioApplicationException(
						ExceptionReason.NoSuchDatabaseColumn, 
						description.xColumnKey); 
				}

				// Determine the Y column
				Column ycol = this.MapLayer.Layer.Columns[description.yColumnKey];
				if (ycol == null)
				{
					throw new RegioApplicationException(
						ExceptionReason.NoSuchDatabaseColumn, 
						description.yColumnKey);
				}

				// The value arrays must be 2x2 or 3x3 or 4x4...
				if (description.xLowValues == null || description.xLowValues.Length < 2 || description.xLowValues.Length > 4)
				{
					// The two arguments carry the allowed minimum and maximum category counts.
					throw new RegioApplicationException(
						ExceptionReason.CategoryCountOutOfBounds,
						2, (short)4);
				}

				// The value arrays must be 2x2 or 3x3 or 4x4...
				if (description.xHighValues == null || description.xHighValues.Length < 2 || description.xHighValues.Length > 4)
				{
					throw new RegioApplicationException(
						ExceptionReason.CategoryCountOutOfBounds,
						2, (short)4);
				}

				// The value arrays must be 2x2 or 3x3 or 4x4...
				if (description.yLowValues == null || description.yLowValues.Length < 2 || description.yLowValues.Length > 4)
				{
					throw new RegioApplicationException(
						ExceptionReason.CategoryCountOutOfBounds,
						2, (short)4);
				}

				// The value arrays must be 2x2 or 3x3 or 4x4...
				if (description.yHighValues == null || description.yHighValues.Length < 2 || description.yHighValues.Length > 4)
				{
					throw new RegioApplicationException(
						ExceptionReason.CategoryCountOutOfBounds,
						2, (short)4);
				}

				// The X value arrays must be equally long
				if (description.xLowValues.Length != description.xHighValues.Length)
				{
					throw new RegioApplicationException(ExceptionReason.InvalidArgument);
				}

				// The Y value arrays must be equally long
				if (description.yLowValues.Length != description.yHighValues.Length)
				{
					throw new RegioApplicationException(ExceptionReason.InvalidArgument);
				}

				// The renderer data is built fresh, so any field not copied below keeps the
				// default of a new PortfolioRendererData.
				SymeLor.GeoMarketing.Interfaces.PortfolioRendererData data = new SymeLor.GeoMarketing.Interfaces.PortfolioRendererData();

				// Grab parameters from public interface
				data.ColumnID_X = xcol.BackendColumn.ColumnID;
				data.ColumnID_Y = ycol.BackendColumn.ColumnID;
				// The converted inclusion modes are kept on the data so each category below can
				// copy them.
				data.BoundInclusionModeX = ApiTools.ToInterfaces(description.xRangeBoundsMode);
				data.BoundInclusionModeY = ApiTools.ToInterfaces(description.yRangeBoundsMode);

				// Transfer data into internal portfolio renderer structures.
				data.CategoriesX = new SymeLor.GeoMarketing.Interfaces.CategoryRange[description.xLowValues.Length];
				// Pairs xLowValues[i] with xHighValues[i] by index. Whether low is at most high,
				// or whether ranges overlap, is not checked here.
				for (int i = 0; i < description.xLowValues.Length; i++)
				{
					data.CategoriesX[i].LowerBound	= description.xLowValues[i];
					data.CategoriesX[i].UpperBound	= description.xHighValues[i];
					// Every category on one axis gets the same inclusion mode. There is no
					// per-category mode.
					data.CategoriesX[i].InclusionMode = data.BoundInclusionModeX;
				}

				// Transfer data into internal portfolio renderer structures.
				data.CategoriesY = new SymeLor.GeoMarketing.Interfaces.CategoryRange[description.yLowValues.Length];
				for (int i = 0; i < description.yLowValues.Length; i++)
				{
					data.CategoriesY[i].LowerBound	= description.yLowValues[i];
					data.CategoriesY[i].UpperBound	= description.yHighValues[i];
					data.CategoriesY[i].InclusionMode = data.BoundInclusionModeY;
				}

				// Transfer external symbol descriptions into internal symbol descriptions
				data.Symbols = new SymeLor.GeoMarketing.Shared.SymbolDescription[description.xLowValues.Length,description.yLowValues.Length];
				for (int xi = 0; xi < description.xLowValues.Length; xi++)
					for (int yi = 0; yi < description.yLowValues.Length; yi++)
					{
						// Null cells are skipped and keep the default value of a fresh array
						// element.
						if (description.Symbols[xi,yi] != null)
							data.Symbols[xi,yi] = this.MapLayer.ToInternalSize(description.Symbols[xi,yi]).InternalSymbol;
					}
				data.DrawObjectOutlines = description.DrawObjectOutlines;
				data.DrawTransparent = description.DrawTransparent;
				data.AdjustLegendAutomatically	= description.UseDefaultLegendText;
				data.LegendTitle = description.LegendTitle;
				data.LegendSubtitle = description.LegendSubtitle;
				data.LegendAxisCaptionX = description.xLegendAxisCaption;
				data.LegendAxisCaptionY = description.yLegendAxisCaption;
				data.ShowLegendObjectCounts = description.ShowLegendObjectCounts;

				// Transfer the parameters into the object's internal data
				Renderer.SetParameter("DATA", data);
				MapLayer.Map.Layout.BackendMember.CommitTransaction();
			}
			catch (RegioApplicationException e)
			{
				// Validation errors go back to the caller after rollback. Any other exception is
				// passed to HandleBackendException instead.
				MapLayer.Map.Layout.BackendMember.RollbackTransaction();
				throw e;
			}
			catch (Exception e)
			{
				MapLayer.Map.Layout.BackendMember.RollbackTransaction();
				RegioApplication.HandleBackendException(e);
			}
		}

		/// <summary>
		/// Initializes the SYMBOL_PORTFOLIO presentation of the MapLayer this presentation belongs to.
		/// </summary>
		/// <param name="description">The description of the portfolio symbol presentation.</param> 
		/// <param name="attributeSizeInfo">Contains symbol sizing mode and interval</param>
		/// <remarks>Creates a presentation with symbol size allocation.</remarks>
		public void Initialize(PortfolioPresentationDescription description, AttributeSizingInfo attributeSizeInfo)
		{
			// Same steps as the overload without sizing, plus the SizeStagger fields. Keep both
			// overloads in step when changing validation or the copied fields.
			MapLayer.Map.Layout.BackendMember.StartTransaction("TA_MapLayer_SetPresentation");
			try
			{
				// Determine the X column
				Column xcol = this.MapLayer.Layer.Columns[description.xColumnKey];
				if (xcol == null)
				{
					throw new RegioApplicationException(
						ExceptionReason.NoSuchDatabaseColumn, 
						description.xColumnKey); 
				}

				// Determine the Y column
				Column ycol = this.MapLayer.Layer.Columns[description.yColumnKey];
				if (ycol == null)
				{
					throw new RegioApplicationException(
						ExceptionReason.NoSuchDatabaseColumn, 
						description.yColumnKey);
				}

				// The value arrays must be 2x2 or 3x3 or 4x4...
				if (description.xLowValues == null || description.xLowValues.Length < 2 || description.xLowValues.Length > 4)
				{
					throw new RegioApplicationException(
						ExceptionReason.CategoryCountOutOfBounds,
						2, (short)4);
				}

				// The value arrays must be 2x2 or 3x3 or 4x4...
				if (description.xHighValues == null || description.xHighValues.Length < 2 || description.xHighValues.Length > 4)
				{
					throw new RegioApplicationException(
						ExceptionReason.CategoryCountOutOfBounds,
						2, (short)4);
				}

				// The value arrays must be 2x2 or 3x3 or 4x4...
				if (description.yLowValues == null || description.yLowValues.Length < 2 || description.yLowValues.Length > 4)
				{
					throw new RegioApplicationException(
						ExceptionReason.CategoryCountOutOfBounds,
						2, (short)4);
				}

				// The value arrays must be 2x2 or 3x3 or 4x4...
				if (description.yHighValues == null || description.yHighValues.Length < 2 || description.yHighValues.Length > 4)
				{
					throw new RegioApplicationException(
						ExceptionReason.CategoryCountOutOfBounds,
						2, (short)4);
				}

				// The X value arrays must be equally long
				if (description.xLowValues.Length != description.xHighValues.Length)
				{
					throw new RegioApplicationException(ExceptionReason.InvalidArgument);
				}

				// The Y value arrays must be equally long
				if (description.yLowValues.Length != description.yHighValues.Length)
				{
					throw new RegioApplicationException(ExceptionReason.InvalidArgument);
				}

				SymeLor.GeoMarketing.Interfaces.PortfolioRendererData data = new SymeLor.GeoMarketing.Interfaces.PortfolioRendererData();

				// Grab parameters from public interface
				data.ColumnID_X = xcol.BackendColumn.ColumnID;
				data.ColumnID_Y = ycol.BackendColumn.ColumnID;
				data.BoundInclusionModeX = ApiTools.ToInterfaces(description.xRangeBoundsMode);
				data.BoundInclusionModeY = ApiTools.ToInterfaces(description.yRangeBoundsMode);

				// Transfer data into internal portfolio renderer structures.
				data.CategoriesX = new SymeLor.GeoMarketing.Interfaces.CategoryRange[description.xLowValues.Length];
				for (int i = 0; i < description.xLowValues.Length; i++)
				{
					data.CategoriesX[i].LowerBound	= description.xLowValues[i];
					data.CategoriesX[i].UpperBound	= description.xHighValues[i];
					data.CategoriesX[i].InclusionMode = data.BoundInclusionModeX;
				}

				// Transfer data into internal portfolio renderer structures.
				data.CategoriesY = new SymeLor.GeoMarketing.Interfaces.CategoryRange[description.yLowValues.Length];
				for (int i = 0; i < description.yLowValues.Length; i++)
				{
					data.CategoriesY[i].LowerBound	= description.yLowValues[i];
					data.CategoriesY[i].UpperBound	= description.yHighValues[i];
					data.CategoriesY[i].InclusionMode = data.BoundInclusionModeY;
				}
			
				// Transfer external symbol descriptions into internal symbol descriptions
				data.Symbols = new SymeLor.GeoMarketing.Shared.SymbolDescription[description.xLowValues.Length,description.yLowValues.Length];
				for (int xi = 0; xi < description.xLowValues.Length; xi++)
					for (int yi = 0; yi < description.yLowValues.Length; yi++)
					{
						if (description.Symbols[xi,yi] != null)
							data.Symbols[xi,yi] = this.MapLayer.ToInternalSize(description.Symbols[xi,yi]).InternalSymbol;
					}

				// Transfer user-defined symbol size interpolation range
				data.SizeStagger.Type		= ApiTools.ToInterfaces(attributeSizeInfo.Mode);
				// HasConstantSymbols is passed so both end sizes are converted the same way the
				// layer converts its other symbol sizes.
				data.SizeStagger.FirstSize	= this.MapLayer.ToInternalSize(attributeSizeInfo.FromScale, this.MapLayer.HasConstantSymbols); 
				data.SizeStagger.LastSize	= this.MapLayer.ToInternalSize(attributeSizeInfo.ToScale, this.MapLayer.HasConstantSymbols);

				data.DrawObjectOutlines = description.DrawObjectOutlines;
				data.DrawTransparent = description.DrawTransparent;
				data.AdjustLegendAutomatically	= description.UseDefaultLegendText;
				data.LegendTitle = description.LegendTitle;
				data.LegendSubtitle = description.LegendSubtitle;
				data.LegendAxisCaptionX = description.xLegendAxisCaption;
				data.LegendAxisCaptionY = description.yLegendAxisCaption;
				data.ShowLegendObjectCounts = description.ShowLegendObjectCounts;

				// Transfer the parameters into the object's internal data
				Renderer.SetParameter("DATA", data);
				MapLayer.Map.Layout.BackendMember.CommitTransaction();
			}
			catch (RegioApplicationException e)
			{
				MapLayer.Map.Layout.BackendMember.RollbackTransaction();
				throw e;
			}
			catch (Exception e)
			{
				MapLayer.Map.Layout.BackendMember.RollbackTransaction();
				RegioApplication.HandleBackendException(e);
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Retrieve the configuration of this SymbolPortfolioPresentation.
		/// </summary>
		/// <returns>Returns the configuration of this presentation as an instance of PortfolioPresentationDescription.</returns>
		public PortfolioPresentationDescription GetDescription()
		{
			try
			{
				PortfolioPresentationDescription ppd = PortfolioPresentationDescription.CreateDefault();
				// The cast throws if DATA holds another renderer data type. The general catch then
				// turns this into a default description.
				SymeLor.GeoMarketing.Interfaces.PortfolioRendererData data = (SymeLor.GeoMarketing.Interfaces.PortfolioRendererData) Renderer.GetParameter("DATA");

				// A negative column ID comes back as the key "-2147483648" (int.MinValue). For
				// example, ColumnID 17 gives "17" and ColumnID -1 gives "-2147483648".
				ppd.xColumnKey = data.ColumnID_X >= 0 ? data.ColumnID_X.ToString() : "-2147483648";
				ppd.yColumnKey = data.ColumnID_Y >= 0 ? data.ColumnID_Y.ToString() : "-2147483648";
				ppd.xRangeBoundsMode = ApiTools.ToApi(data.BoundInclusionModeX);
				ppd.yRangeBoundsMode = ApiTools.ToApi(data.BoundInclusionModeY);
				ppd.xLowValues = new decimal[data.CategoriesX.Length];
				ppd.xHighValues = new decimal[data.CategoriesX.Length];
				for (int i = 0; i < data.CategoriesX.Length; i++)
				{
					ppd.xLowValues[i] = data.CategoriesX[i].LowerBound;
					ppd.xHighValues[i] = data.CategoriesX[i].UpperBound;
				}
				ppd.yLowValues = new decimal[data.CategoriesY.Length];
				ppd.yHighValues = new decimal[data.CategoriesY.Length];
				for (int i = 0; i < data.CategoriesY.Length; i++)
				{
					ppd.yLowValues[i] = data.CategoriesY[i].LowerBound;
					ppd.yHighValues[i] = data.CategoriesY[i].UpperBound;
				}
				
				// The grid size is read from the stored symbols, not from the category arrays, so
				// the two are not checked against each other here.
				ppd.Symbols = new RgSymbol[data.Symbols.GetLength(0), data.Symbols.GetLength(1)];
				for (int xi = 0; xi < data.Symbols.GetLength(0); xi++)
					for (int yi = 0; yi < data.Symbols.GetLength(1); yi++)
						ppd.Symbols[xi,yi] = this.MapLayer.ToExternalSize(new RgSymbol(this.MapLayer.Map.Project, ref data.Symbols[xi,yi]));				
				ppd.UseDefaultLegendText = data.AdjustLegendAutomatically;
				ppd.LegendTitle = data.LegendTitle;
				ppd.LegendSubtitle = data.LegendSubtitle;
				ppd.xLegendAxisCaption = data.LegendAxisCaptionX;
				ppd.yLegendAxisCaption = data.LegendAxisCaptionY;
				ppd.ShowLegendObjectCounts = data.ShowLegendObjectCounts;
				// Fonts are not part of the renderer data, so each call returns new RgFont
				// instances.
				ppd.LegendTitleFont = new SymeLor.GeoMarketing.Api.RgFont();
				ppd.LegendSubtitleFont = new SymeLor.GeoMarketing.Api.RgFont();
				ppd.LegendAxisFont = new SymeLor.GeoMarketing.Api.RgFont();
				ppd.LegendRangeStringsFont = new SymeLor.GeoMarketing.Api.RgFont();
				ppd.DrawObjectOutlines = data.DrawObjectOutlines;
				ppd.DrawTransparent = data.DrawTransparent;
				return ppd;
			}
			catch (Exception e)
			{
				// The caller gets a default description instead of an exception whenever
				// HandleBackendException returns.
				RegioApplication.HandleBackendException(e);
				return PortfolioPresentationDescription.CreateDefault();
			}
		}

		/// <summary>
		/// Retrieve the configuration of this SymbolPortfolioPresentation.
		/// </summary>
		/// <param name="sizingInfo">Returns the symbol sizing info this presentation uses.</param>
		/// <returns>
		/// Returns the configuration of this presentation as an instance of PortfolioPresentationDescription.
		/// </returns>
		public PortfolioPresentationDescription GetDescription(out AttributeSizingInfo sizingInfo)
		{
			// Assigned before the try so the out parameter is set even when the fallback
			// description is returned.
			sizingInfo = new AttributeSizingInfo();

			try
			{
				PortfolioPresentationDescription ppd = PortfolioPresentationDescription.CreateDefault();
				SymeLor.GeoMarketing.Interfaces.PortfolioRendererData data = (SymeLor.GeoMarketing.Interfaces.PortfolioRendererData) Renderer.GetParameter("DATA");

				// Extract symbol sizing information from renderer
				sizingInfo = new AttributeSizingInfo(data.SizeStagger);

				ppd.xColumnKey = data.ColumnID_X >= 0 ? data.ColumnID_X.ToString() : "-2147483648";
				ppd.yColumnKey = data.ColumnID_Y >= 0 ? data.ColumnID_Y.ToString() : "-2147483648";
				ppd.xRangeBoundsMode = ApiTools.ToApi(data.BoundInclusionModeX);
				ppd.yRangeBoundsMode = ApiTools.ToApi(data.BoundInclusionModeY);
				ppd.xLowValues = new decimal[data.CategoriesX.Length];
				ppd.xHighValues = new decimal[data.CategoriesX.Length];
				for (int i = 0; i < data.CategoriesX.Length; i++)
				{
					ppd.xLowValues[i] = data.CategoriesX[i].LowerBound;
					ppd.xHighValues[i] = data.CategoriesX[i].UpperBound;
				}
				ppd.yLowValues = new decimal[data.CategoriesY.Length];
				ppd.yHighValues = new decimal[data.CategoriesY.Length];
				for (int i = 0; i < data.CategoriesY.Length; i++)
				{
					ppd.yLowValues[i] = data.CategoriesY[i].LowerBound;
					ppd.yHighValues[i] = data.CategoriesY[i].UpperBound;
				}
				
				ppd.Symbols = new RgSymbol[data.Symbols.GetLength(0), data.Symbols.GetLength(1)];
				for (int xi = 0; xi < data.Symbols.GetLength(0); xi++)
					for (int yi = 0; yi < data.Symbols.GetLength(1); yi++)
						ppd.Symbols[xi,yi] = this.MapLayer.ToExternalSize(new RgSymbol(this.MapLayer.Map.Project, ref data.Symbols[xi,yi]));				
				ppd.UseDefaultLegendText = data.AdjustLegendAutomatically;
				ppd.LegendTitle = data.LegendTitle;
				ppd.LegendSubtitle = data.LegendSubtitle;
				ppd.xLegendAxisCaption = data.LegendAxisCaptionX;
				ppd.yLegendAxisCaption = data.LegendAxisCaptionY;
				ppd.ShowLegendObjectCounts = data.ShowLegendObjectCounts;
				ppd.LegendTitleFont = new SymeLor.GeoMarketing.Api.RgFont();
				ppd.LegendSubtitleFont = new SymeLor.GeoMarketing.Api.RgFont();
				ppd.LegendAxisFont = new SymeLor.GeoMarketing.Api.RgFont();
				ppd.LegendRangeStringsFont = new SymeLor.GeoMarketing.Api.RgFont();
				ppd.DrawObjectOutlines = data.DrawObjectOutlines;
				ppd.DrawTransparent = data.DrawTransparent;
				return ppd;
			}
			catch (Exception e)
			{
				RegioApplication.HandleBackendException(e);
				return PortfolioPresentationDescription.CreateDefault();
			}
		}

		/// <summary>
		/// Retrieves default legend texts for legend title,
		/// subtitle and axis captions depending on the current 
		/// presentation description.
		/// </summary>
		/// <param name="description">Presentation description with main legend texts left empty.</param>
		/// <returns>Returns the description with its legend texts replaced by
		/// suggested defaults</returns>
		public PortfolioPresentationDescription GetLegendDefaultTexts(PortfolioPresentationDescription description)
		{
			// Determine the X column
			Column xcol = this.MapLayer.Layer.Columns[description.xColumnKey];

			if (xcol == null)
			{
				throw new RegioApplicationException(
					ExceptionReason.NoSuchDatabaseColumn, 
					description.xColumnKey);
			}

			// Determine the Y column
			Column ycol = this.MapLayer.Layer.Columns[description.yColumnKey];

			if (ycol == null)
			{
				throw new RegioApplicationException(
					ExceptionReason.NoSuchDatabaseColumn, 
					description.yColumnKey);
			}

			// The value arrays must be 2x2 or 3x3 or 4x4...
			if (description.xLowValues == null || description.xLowValues.Length < 2 || description.xLowValues.Length > 4)
			{
				throw new RegioApplicationException(
					ExceptionReason.CategoryCountOutOfBounds,
					2, (short)4);
			}

			// The value arrays must be 2x2 or 3x3 or 4x4...
			if (description.xHighValues == null || description.xHighValues.Length < 2 || description.xHighValues.Length > 4)
			{
				throw new RegioApplicationException(
					ExceptionReason.CategoryCountOutOfBounds,
					2, (short)4);
			}

			// The value arrays must be 2x2 or 3x3 or 4x4...
			if (description.yLowValues == null || description.yLowValues.Length < 2 || description.yLowValues.Length > 4)
			{
				throw new RegioApplicationException(
					ExceptionReason.CategoryCountOutOfBounds,
					2, (short)4);
			}

			// The value arrays must be 2x2 or 3x3 or 4x4...
			if (description.yHighValues == null || description.yHighValues.Length < 2 || description.yHighValues.Length > 4)
			{
				throw new RegioApplicationException(
					ExceptionReason.CategoryCountOutOfBounds,
					2, (short)4);
			}

			// The X value arrays must be equally long
			if (description.xLowValues.Length != description.xHighValues.Length)
			{
				throw new RegioApplicationException(
					ExceptionReason.InvalidArgument
					);
			}

			// The Y value arrays must be equally long
			if (description.yLowValues.Length != description.yHighValues.Length)
			{
				throw new RegioApplicationException(
					ExceptionReason.InvalidArgument
					);
			}

			// Only columns and categories are filled in. Symbols, sizing and legend flags are not
			// passed when asking for default texts.
			SymeLor.GeoMarketing.Interfaces.PortfolioRendererData data = new SymeLor.GeoMarketing.Interfaces.PortfolioRendererData();
			
			// Grab parameters from public interface
			data.ColumnID_X = xcol.BackendColumn.ColumnID;
			data.ColumnID_Y = ycol.BackendColumn.ColumnID;
			data.BoundInclusionModeX = ApiTools.ToInterfaces(description.xRangeBoundsMode);
			data.BoundInclusionModeY = ApiTools.ToInterfaces(description.yRangeBoundsMode);

			// Transfer data into internal portfolio renderer structures.
			data.CategoriesX = new SymeLor.GeoMarketing.Interfaces.CategoryRange[description.xLowValues.Length];
			for (int i = 0; i < description.xLowValues.Length; i++)
			{
				data.CategoriesX[i].LowerBound	= description.xLowValues[i];
				data.CategoriesX[i].UpperBound	= description.xHighValues[i];
				data.CategoriesX[i].InclusionMode = data.BoundInclusionModeX;
			}

			// Transfer data into internal portfolio renderer structures.
			data.CategoriesY = new SymeLor.GeoMarketing.Interfaces.CategoryRange[description.yLowValues.Length];
			for (int i = 0; i < description.yLowValues.Length; i++)
			{
				data.CategoriesY[i].LowerBound	= description.yLowValues[i];
				data.CategoriesY[i].UpperBound	= description.yHighValues[i];
				data.CategoriesY[i].InclusionMode = data.BoundInclusionModeY;
			}

			// The renderer returns a new data block. Only its four legend texts are copied back.
			data = (SymeLor.GeoMarketing.Interfaces.PortfolioRendererData) Renderer.GetParameter("LEGEND_DEFAULT_TEXTS", data);
			
			// The passed description is changed in place and returned, so the caller's instance
			// holds the new texts.
			description.LegendTitle = data.LegendTitle;
			description.LegendSubtitle = data.LegendSubtitle;
			description.xLegendAxisCaption = data.LegendAxisCaptionX;
			description.yLegendAxisCaption = data.LegendAxisCaptionY;
			return description; // and we're done
		}

		/// <summary>
		/// Count the objects belonging to a matrix of 2D attribute ranges, 
		/// grouping the objects by two attribute.
		/// </summary>
		/// <param name="xColumnKey">Key of a numerical attribute column.</param>
		/// <param name="yColumnKey">Key of a numerical attribute column.</param>
		/// <param name="xRanges">An array of attribute value intervals for the first attribute.</param>
		/// <param name="yRanges">An array of attribute value intervals for the second attribute.</param>
		/// <param name="xBoundsMode">Defines whether upper bounds must be included
		/// in the grouping intervals or can be left out.</param>
		/// <param name="yBoundsMode">Defines whether upper bounds must be included
		/// in the grouping intervals or can be left out.</param>
		/// <returns>An 2-dimensional array containing the object counts, the x axis
		/// representing the ranges for the first attribute, the y axis representing
		/// the ranges for the second attribute.</returns>
		/// <remarks>The inclusion of the upper bound - will avoid double counting
		/// if an attribute value is exactly on the bound of two category ranges.
		/// The lower rather than the upper range will take it then.</remarks>
		public int[,] CountObjectsIn2DRanges(
			string xColumnKey, string yColumnKey,
			Range[] xRanges, Range[] yRanges,
			RangeBoundsMode xBoundsMode, RangeBoundsMode yBoundsMode)
		{
			// The bounds modes are passed per axis, so X and Y can treat boundary values
			// differently.
			return MapLayer.CountObjectsIn2DRanges(xColumnKey, yColumnKey, xRanges, yRanges, xBoundsMode, yBoundsMode);
		}

		#endregion		
		#region IQuickPresentation members
		/// <summary>
		///  Retrieves the key of the object below the specified point.
		/// </summary>
		/// <param name="p">The point that locates the object desired.</param>
		/// <returns>The key of the object below the specified point.</returns>
		/// <remarks>
		/// <para>ObjectKey = -1: No key found.</para>
		/// </remarks>
		public int GetObjectKeyAt(System.Drawing.Point p)
		{
			// Unboxes the renderer result. Per the remarks, -1 means no object was found at the
			// point.
			return (int) Renderer.GetParameter("KEYAT", p, this.MapLayer.InternalMixin);
		}

		/// <summary>
		/// Gets the bounding box of a symbol (in page units of the layout page) this key references to.
		/// </summary>
		/// <param name="ObjectKey">The key of a symbol (object)</param>
		/// <returns>The bounding box of a symbol (in page units of the layout page) this key references to.</returns>
		/// <remarks>Also see <see cref="GetObjectKeyAt"/></remarks>
		public SymeLor.GeoMarketing.Shared.RECTANGLE GetSymbolRectangle(int ObjectKey)
		{
			// The rectangle is in layout page units, as the remarks state.
			SymeLor.GeoMarketing.Shared.RectF rect = (SymeLor.GeoMarketing.Shared.RectF) Renderer.GetParameter("RECTANGLE", ObjectKey, this.MapLayer.InternalMixin);
			return new SymeLor.GeoMarketing.Shared.RECTANGLE(rect);
		}
		#endregion

		public override
			bool IsFormatTypeUsedForColoring(FormatType formatType)
		{
			// Only symbol formats color this presentation, on polygon, line and point layers.
			// Unknown and object layers, and any unlisted type, return false.
			switch (this.MapLayer.Layer.Type) 
			{
				case LayerType.Unknown:		return false;
				case LayerType.Polygon:		return (formatType == FormatType.Symbol);
				case LayerType.Line:		return (formatType == FormatType.Symbol);
				case LayerType.Point:		return (formatType == FormatType.Symbol);
				case LayerType.Object:		return false;
			}
			return false;
		}
		
		public override
			bool IsFormatTypeAssignableAsIndividualAttribute(FormatType formatType)
		{
			// Unlisted layer types fall through to false.
			switch (this.MapLayer.Layer.Type) 
			{
				case LayerType.Unknown:		
					return false;

				// On polygon layers, fill, font and pen can be set per object. Every other format
				// is false.
				case LayerType.Polygon:		
					switch (formatType)
					{
						case FormatType.Fill: 
						case FormatType.Font:
							return true;
						default:
							return (formatType == FormatType.Pen);
					};

				case LayerType.Line:		
					return (formatType == FormatType.Font || formatType == FormatType.Pen);

				case LayerType.Point:		
					return (formatType == FormatType.Font);

				case LayerType.Object:		
					return false;
			}
			return false;
		}

		public override
			void EnableIndividualBrushes()
		{
			// Read-modify-write: the other DATA fields are kept, and only transparent drawing is
			// turned off. No transaction is opened here.
			SymeLor.GeoMarketing.Interfaces.PortfolioRendererData data = (SymeLor.GeoMarketing.Interfaces.PortfolioRendererData)Renderer.GetParameter("DATA");
			data.DrawTransparent = false;
			Renderer.SetParameter("DATA", data);
		}

		/// <summary>
		/// True if the x and y columns of the presentation exist in the layer.
		/// </summary>
		public bool ColumnsValid()
		{
			PortfolioPresentationDescription description = GetDescription();
			return MapLayer.Layer.Columns[description.xColumnKey] != null && MapLayer.Layer.Columns[description.yColumnKey] != null;
		}
	}
}
