using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;
using ShareDescription = SymeLor.GeoMarketing.Shared.SymbolDescription;
using ShPenDescription = SymeLor.GeoMarketing.Shared.PenDescription;
using ShBrushDescription = SymeLor.GeoMarketing.Shared.BrushDescription;

using IDistanceToNextLocationRenderer = SymeLor.GeoMarketing.Interfaces.LocationDistanceRendererData;

namespace SymeLor.GeoMarketing.Api
{
	/// <summary>
	/// Distance to Next Location presentations are measuring the distance between map objects and the nearest of (a given set of) locations. 
	/// This kind of maps can be used, for example, to find out how far the customers have to travel from/to shops.
	/// 
	/// You generate the ranges shown in the map by calling the <see cref="Initialize"/> method or one of its variants. 
	/// </summary>
	public class DistanceToNextLocationPresentation : Presentation
	{
		internal DistanceToNextLocationPresentation(MapLayer ml, ILayerRenderer ilr, Presentations presentations)
			: base(ml, ilr, LayerPresentationType.DistanceToNextLocation, presentations)
		{ }

        /// <summary>
        /// Generate the ranges described in <paramref name="description"/>.
        /// For a "sizing by attribute" presentation, use the overload taking the <see cref="AttributeSizingInfo"/>.
        /// </summary>
        /// <param name="description"></param>
		public void Initialize(DistanceToNextLocationPresentationDescription description)
		{
			MapLayer.Map.Layout.BackendMember.StartTransaction("TA_MapLayer_SetPresentation");
			try
			{
                // The location layer must exist and be a point layer; distances are measured to
                // its sites.
                if (!this.MapLayer.Map.Project.Layers.Exist(description.LocationLayerKey))
					throw new RegioApplicationException(ExceptionReason.LayerKeyNotFound, description.LocationLayerKey);

                if (this.MapLayer.Map.Project.Layers[description.LocationLayerKey].Type != LayerType.Point)
					throw new RegioApplicationException(ExceptionReason.OperationNotValidOnLayerType);

                // Between 1 and 100 ranges are accepted; null, empty or more than 100 all raise
                // the same error, carrying the limits 1 and 100.
                if (description.Ranges == null || description.Ranges.Length == 0 || description.Ranges.Length > 100)
                    throw new RegioApplicationException(ExceptionReason.LayerOperationFailed, 1, (short)100);
				
				IDistanceToNextLocationRenderer param = new SymeLor.GeoMarketing.Interfaces.LocationDistanceRendererData();
				// Both match column IDs are -1 here and in every other request this class builds,
				// so they are never set by API callers.
				param.LocalMatchColumnID = -1;
				param.LocationMatchColumnID = -1;
                param.LocationLayerKey = description.LocationLayerKey;
                param.BoundInclusionMode = description.RangeBoundsMode.ToInterfaces();
                param.LengthUnit = description.LengthUnits.ToShared();
				// CategoryRange is filled through array elements in place, so Categories gets one
				// entry per range in the same order as description.Ranges.
				param.Categories = new CategoryRange[description.Ranges.Length];				
				for (int i = 0; i < description.Ranges.Length; i++)
				{
                    param.Categories[i].LowerBound = description.Ranges[i].LowValue;
                    param.Categories[i].UpperBound = description.Ranges[i].HighValue;
                    // Each category repeats the presentation-wide bounds mode, so every range
                    // follows the same inclusion rule.
                    param.Categories[i].InclusionMode = description.RangeBoundsMode.ToInterfaces();
				}
				// Only the format array that matches this layer's geometry is filled; the other
				// two stay unset.
				if (MapLayer.Layer.Type == LayerType.Point)
				{
					param.Symbols = new ShareDescription[description.Ranges.Length];
					for (int i = 0; i < description.Ranges.Length; i++)
					{
                        // A null symbol, pen or brush leaves that slot at its default value rather
                        // than failing, so ranges may be passed without a format.
                        if (description.Ranges[i].Symbol != null)
                            param.Symbols[i] = MapLayer.ToInternalSize(description.Ranges[i].Symbol).InternalSymbol;
					}
				}
				if (MapLayer.Layer.Type == LayerType.Line)
				{
					param.Pens = new ShPenDescription[description.Ranges.Length];
					for (int i = 0; i < description.Ranges.Length; i++)
					{
                        if (description.Ranges[i].Pen != null)
                            param.Pens[i] = MapLayer.ToInternalSize(description.Ranges[i].Pen).InternalPen;
					}
				}
				if (MapLayer.Layer.Type == LayerType.Polygon)
				{
					param.Brushes = new ShBrushDescription[description.Ranges.Length];
					for (int i = 0; i < description.Ranges.Length; i++)
					{
                        if (description.Ranges[i].Brush != null)
                            param.Brushes[i] = description.Ranges[i].Brush.InternalBrush;
					}
				}
				param.LegendTitle = description.LegendTitle;
				param.LegendSubtitle = description.LegendSubtitle;
				// When LegendRangeStrings is null, CategoryCaptions is not assigned here; the
				// captions are copied element by element otherwise, and their count is not checked
				// against the number of ranges.
				if (description.LegendRangeStrings != null)
				{
					param.CategoryCaptions = new string[description.LegendRangeStrings.Length];
					for (int i = 0; i < description.LegendRangeStrings.Length; ++i)
					{
						param.CategoryCaptions[i] = description.LegendRangeStrings[i];
					}
				}
				// If this is true, the legend texts set above may be replaced by generated ones.
				param.AdjustLegendAutomatically = description.UseDefaultLegendText;
				param.ShowLegendObjectCounts = description.ShowLegendObjectCounts;
				param.LegendColumns = description.LegendColumns;

				// The whole description goes to the renderer as a single "DATA" parameter;
				// GetDescription reads it back under the same key.
				Renderer.SetParameter("DATA", param);
				MapLayer.Map.Layout.BackendMember.CommitTransaction();
			}
			catch (RegioApplicationException rae)
			{
				// Rolling back before rethrowing undoes any partial change made inside the
				// transaction.
				MapLayer.Map.Layout.BackendMember.RollbackTransaction();
				throw rae;
			}
			catch (Exception e)
			{
				MapLayer.Map.Layout.BackendMember.RollbackTransaction();
				// This handler is not guaranteed to throw; if it returns, the method exits
				// normally after the rollback.
				RegioApplication.HandleBackendException(e);
			}
		}

        /// <summary>
        /// Generate the ranges described in <paramref name="description"/> and set size staggering (sizing by attribute) according to the values in <paramref name="attributeSizeInfo"/>.
        /// </summary>
        /// <param name="description"></param>
        /// <param name="attributeSizeInfo"></param>
        /// <seealso cref="Presentation.SetSizeStaggeringFromLayer"/>
        /// <seealso cref="GetDescription(out AttributeSizingInfo)"/>
		public void Initialize(DistanceToNextLocationPresentationDescription description, AttributeSizingInfo attributeSizeInfo)
		{
			MapLayer.Map.Layout.BackendMember.StartTransaction("TA_MapLayer_SetPresentation");
			try
			{
                if (!this.MapLayer.Map.Project.Layers.Exist(description.LocationLayerKey))
					throw new RegioApplicationException(ExceptionReason.LayerKeyNotFound, description.LocationLayerKey);

                if (this.MapLayer.Map.Project.Layers[description.LocationLayerKey].Type != LayerType.Point)
					throw new RegioApplicationException(ExceptionReason.OperationNotValidOnLayerType);

                if (description.Ranges == null || description.Ranges.Length == 0 || description.Ranges.Length > 100)
                    throw new RegioApplicationException(ExceptionReason.LayerOperationFailed, 1, (short)100);

				IDistanceToNextLocationRenderer param = new SymeLor.GeoMarketing.Interfaces.LocationDistanceRendererData();
				param.LocalMatchColumnID = -1;
				param.LocationMatchColumnID = -1;
				param.LocationLayerKey = description.LocationLayerKey;
                param.BoundInclusionMode = description.RangeBoundsMode.ToInterfaces();
                param.LengthUnit = description.LengthUnits.ToShared();
				param.Categories = new CategoryRange[description.Ranges.Length];				
				for (int i = 0; i < description.Ranges.Length; i++)
				{
                    param.Categories[i].LowerBound = description.Ranges[i].LowValue;
                    param.Categories[i].UpperBound = description.Ranges[i].HighValue;
                    param.Categories[i].InclusionMode = description.RangeBoundsMode.ToInterfaces();
				}
				if (MapLayer.Layer.Type == LayerType.Point)
				{
					param.Symbols = new ShareDescription[description.Ranges.Length];
					for (int i = 0; i < description.Ranges.Length; i++)
					{
                        if (description.Ranges[i].Symbol != null)
                            param.Symbols[i] = MapLayer.ToInternalSize(description.Ranges[i].Symbol).InternalSymbol;
					}
				}
				if (MapLayer.Layer.Type == LayerType.Line)
				{
					param.Pens = new ShPenDescription[description.Ranges.Length];
					for (int i = 0; i < description.Ranges.Length; i++)
					{
                        if (description.Ranges[i].Pen != null)
                            param.Pens[i] = MapLayer.ToInternalSize(description.Ranges[i].Pen).InternalPen;
					}
				}
				if (MapLayer.Layer.Type == LayerType.Polygon)
				{
					param.Brushes = new ShBrushDescription[description.Ranges.Length];
					for (int i = 0; i < description.Ranges.Length; i++)
					{
                        if (description.Ranges[i].Brush != null)
                            param.Brushes[i] = description.Ranges[i].Brush.InternalBrush;
					}
				}

				param.SizeStagger.Type = attributeSizeInfo.Mode.ToInterfaces();
				// Both scale ends are converted to internal sizes with the layer's constant-symbol
				// setting, matching how symbols are converted above.
				param.SizeStagger.FirstSize = MapLayer.ToInternalSize(attributeSizeInfo.FromScale, MapLayer.HasConstantSymbols);
				param.SizeStagger.LastSize = MapLayer.ToInternalSize(attributeSizeInfo.ToScale, MapLayer.HasConstantSymbols);

				param.LegendTitle = description.LegendTitle;
				param.LegendSubtitle = description.LegendSubtitle;
				if (description.LegendRangeStrings != null)
				{
					param.CategoryCaptions = new string[description.LegendRangeStrings.Length];
					for (int i = 0; i < description.LegendRangeStrings.Length; ++i)
					{
						param.CategoryCaptions[i] = description.LegendRangeStrings[i];
					}
				}
				param.AdjustLegendAutomatically = description.UseDefaultLegendText;
				param.ShowLegendObjectCounts = description.ShowLegendObjectCounts;
				param.LegendColumns = description.LegendColumns;

				Renderer.SetParameter("DATA", param);
				MapLayer.Map.Layout.BackendMember.CommitTransaction();
			}
			catch (RegioApplicationException rae)
			{
				MapLayer.Map.Layout.BackendMember.RollbackTransaction();
				throw rae;
			}
			catch (Exception e)
			{
				MapLayer.Map.Layout.BackendMember.RollbackTransaction();
				RegioApplication.HandleBackendException(e);
			}
		}

		#region GetDescription

        /// <summary>
        /// Get a description of the presentation the instance currently represents. <see cref="RgFont"/>s used by the presentation are not set.
        /// </summary>
        /// <returns></returns>
        /// <seealso cref="GetDescription(out AttributeSizingInfo)"/>
		/// <seealso cref="GetPointSymbolRectangle"/>
        public DistanceToNextLocationPresentationDescription GetDescription()
		{
			try
			{
				// Starting from the default description keeps any field that is not read back
				// below at its default value.
				DistanceToNextLocationPresentationDescription desc = DistanceToNextLocationPresentationDescription.CreateDefault();
				IDistanceToNextLocationRenderer param = (IDistanceToNextLocationRenderer)Renderer.GetParameter("DATA");
                desc.LocationLayerKey = param.LocationLayerKey;
                desc.RangeBoundsMode = param.BoundInclusionMode.ToApi();
                desc.LengthUnits = param.LengthUnit.ToApi();
                desc.Ranges = new Range[param.Categories.Length];
				for (int i = 0; i < param.Categories.Length; i++)
				{
                    desc.Ranges[i] = new Range();
                    desc.Ranges[i].LowValue = param.Categories[i].LowerBound;
                    desc.Ranges[i].HighValue = param.Categories[i].UpperBound;
					// Only the format matching the layer geometry is read back, mirroring
					// Initialize; the other two stay null.
					switch (MapLayer.Layer.Type)
					{
                        case LayerType.Polygon: desc.Ranges[i].Brush = new RgBrush(param.Brushes[i]); break;
                        case LayerType.Point: desc.Ranges[i].Symbol = MapLayer.ToExternalSize(new RgSymbol(MapLayer.Map.Project, ref param.Symbols[i])); break;
                        case LayerType.Line: desc.Ranges[i].Pen = MapLayer.ToExternalSize(new RgPen(param.Pens[i])); break;
					}
				}
                desc.LegendTitle = param.LegendTitle;
                desc.LegendSubtitle = param.LegendSubtitle;
				// CategoryCaptions may be absent from the stored data; then LegendRangeStrings keeps
				// its default value.
				if (param.CategoryCaptions != null)
				{
					desc.LegendRangeStrings = new string[param.CategoryCaptions.Length];
					for (int i=0; i<param.CategoryCaptions.Length; ++i)
					{
						desc.LegendRangeStrings[i] = param.CategoryCaptions[i];
					}
				}
				desc.UseDefaultLegendText = param.AdjustLegendAutomatically;
				desc.ShowLegendObjectCounts = param.ShowLegendObjectCounts;
				desc.LegendColumns = param.LegendColumns;
                // Fonts are not stored in the renderer data, so empty fonts are returned here; the
                // other overload leaves them at their default values.
                desc.LegendTitleFont = new RgFont();
                desc.LegendSubtitleFont = new RgFont();
                desc.LegendRangeStringsFont = new RgFont();
				return desc;
			}
			catch (Exception e)
			{
				// Any failure is passed to the handler and a default description is returned, so
				// callers cannot tell it apart from a presentation that was never set.
				RegioApplication.HandleBackendException(e);
				return DistanceToNextLocationPresentationDescription.CreateDefault();
			}
		}

        /// <summary>
        /// Get a description of the presentation the instance currently represents. Fonts used by the presentation are not set.
        /// </summary>
        /// <param name="sizingInfo">Size-by-attribute information of the presentation</param>
        /// <returns></returns>
		public DistanceToNextLocationPresentationDescription GetDescription(out AttributeSizingInfo sizingInfo)
		{
            // An out parameter must be assigned on every path, including the catch path, so it is
            // set before the try.
            sizingInfo = new AttributeSizingInfo();
			try
			{
				DistanceToNextLocationPresentationDescription desc = DistanceToNextLocationPresentationDescription.CreateDefault();
				IDistanceToNextLocationRenderer param = (IDistanceToNextLocationRenderer)Renderer.GetParameter("DATA");
                sizingInfo = new AttributeSizingInfo(param.SizeStagger);
                desc.LocationLayerKey = param.LocationLayerKey;
                desc.RangeBoundsMode = param.BoundInclusionMode.ToApi();
                desc.LengthUnits = param.LengthUnit.ToApi();
                desc.Ranges = new Range[param.Categories.Length];
				for (int i = 0; i < param.Categories.Length; i++)
				{
                    desc.Ranges[i] = new Range();
                    desc.Ranges[i].LowValue = param.Categories[i].LowerBound;
                    desc.Ranges[i].HighValue = param.Categories[i].UpperBound;
					switch (MapLayer.Layer.Type)
					{
                        case LayerType.Polygon: desc.Ranges[i].Brush = new RgBrush(param.Brushes[i]); break;
                        case LayerType.Point: desc.Ranges[i].Symbol = MapLayer.ToExternalSize(new RgSymbol(MapLayer.Map.Project,ref param.Symbols[i])); break;
                        case LayerType.Line: desc.Ranges[i].Pen = MapLayer.ToExternalSize(new RgPen(param.Pens[i])); break;
					}
				}
                desc.LegendTitle = param.LegendTitle;
                desc.LegendSubtitle = param.LegendSubtitle;
				if (param.CategoryCaptions != null)
				{
					desc.LegendRangeStrings = new string[param.CategoryCaptions.Length];
					for (int i = 0; i < param.CategoryCaptions.Length; ++i)
					{
						desc.LegendRangeStrings[i] = param.CategoryCaptions[i];
					}
				}
				desc.UseDefaultLegendText = param.AdjustLegendAutomatically;
				desc.ShowLegendObjectCounts = param.ShowLegendObjectCounts;
				desc.LegendColumns = param.LegendColumns;
				return desc;
			}
			catch (Exception e)
			{
				RegioApplication.HandleBackendException(e);
				return DistanceToNextLocationPresentationDescription.CreateDefault();
			}
		}

		/// <summary>
		/// Asks the backend for default legend texts for the given ranges without changing the
		/// presentation. The caller's description object is updated and returned, and no
		/// transaction is opened.
		/// </summary>
		public DistanceToNextLocationPresentationDescription GetDefaultLegendTexts(DistanceToNextLocationPresentationDescription description)
		{
            if (!this.MapLayer.Map.Project.Layers.Exist(description.LocationLayerKey))
				throw new RegioApplicationException(ExceptionReason.LayerKeyNotFound, description.LocationLayerKey);

            if (this.MapLayer.Map.Project.Layers[description.LocationLayerKey].Type != LayerType.Point)
				throw new RegioApplicationException(ExceptionReason.OperationNotValidOnLayerType);

            if (description.Ranges == null || description.Ranges.Length == 0 || description.Ranges.Length > 100)
                throw new RegioApplicationException(ExceptionReason.LayerOperationFailed, 1, (short)100);

			// Only the location layer, units and ranges are sent; formats and legend settings play
			// no part in the default texts.
			IDistanceToNextLocationRenderer param = new SymeLor.GeoMarketing.Interfaces.LocationDistanceRendererData();
			param.LocalMatchColumnID = -1;
			param.LocationMatchColumnID = -1;
			param.LocationLayerKey = description.LocationLayerKey;
			param.BoundInclusionMode = description.RangeBoundsMode.ToInterfaces();
            param.LengthUnit = description.LengthUnits.ToShared();
			param.Categories = new CategoryRange[description.Ranges.Length];				
			for (int i = 0; i < description.Ranges.Length; i++)
			{
                param.Categories[i].LowerBound = description.Ranges[i].LowValue;
                param.Categories[i].UpperBound = description.Ranges[i].HighValue;
				param.Categories[i].InclusionMode = description.RangeBoundsMode.ToInterfaces();
			}

			// Call backend
			IDistanceToNextLocationRenderer result = (IDistanceToNextLocationRenderer)Renderer.GetParameter("LEGEND_DEFAULT_TEXTS", param);

			description.LegendTitle = result.LegendTitle;
			description.LegendSubtitle = result.LegendSubtitle;
			// This takes the backend's array as it is, so its length can differ from the caller's
			// ranges.
			description.LegendRangeStrings = result.CategoryCaptions;

			return description;
		}

		#endregion GetDescription

        /// <summary>
        /// Use the same algorithms as the backend is using, to calculate the resulting ranges without calling <see cref="Initialize"/>.
        /// </summary>
        /// <param name="LocationLayerKey"></param>
        /// <param name="LengthUnits"></param>
        /// <param name="rcMode"></param>
        /// <param name="rbMode"></param>
        /// <param name="rangeCount"></param>
        /// <returns></returns>
        public CreateRangesResult CreateRanges(string LocationLayerKey, GeoLengthUnit LengthUnits, RangeCalcMode rcMode, RangeBoundsMode rbMode, int rangeCount)
		{
            if (!this.MapLayer.Map.Project.Layers.Exist(LocationLayerKey))
				throw new RegioApplicationException(ExceptionReason.LayerKeyNotFound, LocationLayerKey);

            if (this.MapLayer.Map.Project.Layers[LocationLayerKey].Type != LayerType.Point)
				throw new RegioApplicationException(ExceptionReason.OperationNotValidOnLayerType);

			// Parameters are passed by position: layer key, two match column IDs, unit,
			// calculation mode, bounds mode and range count.
			object[] p = new object[7];
			p[0] = LocationLayerKey;
			p[1] = -1;
			p[2] = -1;
            p[3] = LengthUnits.ToShared();
			p[4] = rcMode.ToPartitionType();
            p[5] = rbMode.ToInterfaces();
			p[6] = rangeCount;

			// Requesting "PARTITION" computes the ranges without storing them in the presentation.
			PartitionReply pr = (PartitionReply)Renderer.GetParameter("PARTITION", p);
			CreateRangesResult result = new CreateRangesResult();

			// test for nulls:
			if (pr == null)
				return result;
 
			// A null reply returns an empty result with no arrays set; otherwise LowValues and
			// HighValues match the category count.
			result.LowValues = new decimal[pr.Categories.Length];
			result.HighValues = new decimal[pr.Categories.Length];
			result.MinValue = pr.Minimum;
			result.MaxValue = pr.Maximum;
			for (int i = 0; i < pr.Categories.Length; ++i)
			{
				result.LowValues[i] = pr.Categories[i].LowerBound;
				result.HighValues[i] = pr.Categories[i].UpperBound;
			}
			// Counts stays unset unless the reply has at least one count.
			if (pr.Counts != null && pr.Counts.Length > 0)
			{
				result.Counts = new int[pr.Counts.Length];
				pr.Counts.CopyTo(result.Counts, 0);
			}
			return result;
		}

		/// <summary>
		/// Use the same algorithms as backend is using, to calculate the number of objects per given range.
		/// </summary>
		/// <param name="LocationLayerKey"></param>
		/// <param name="LengthUnits"></param>
		/// <param name="ranges"></param>
		/// <param name="BoundsMode"></param>
		/// <returns></returns>
        public int[] CountObjectsInRanges(string LocationLayerKey, GeoLengthUnit LengthUnits, Range[] ranges, RangeBoundsMode BoundsMode)
		{
            if (!this.MapLayer.Map.Project.Layers.Exist(LocationLayerKey))
				throw new RegioApplicationException(ExceptionReason.LayerKeyNotFound, LocationLayerKey);

            if (this.MapLayer.Map.Project.Layers[LocationLayerKey].Type != LayerType.Point)
				throw new RegioApplicationException(ExceptionReason.OperationNotValidOnLayerType);

            // ranges must not be null, or Length throws before this check; the same limit of 1 to
            // 100 applies as in Initialize.
            if (ranges.Length == 0 || ranges.Length > 100)
                throw new RegioApplicationException(ExceptionReason.LayerOperationFailed, 1, (short)100);

			CategoryRange[] cr = new CategoryRange[ranges.Length];
			for (int i = 0; i < ranges.Length; ++i)
			{
                cr[i].LowerBound = ranges[i].LowValue;
                cr[i].UpperBound = ranges[i].HighValue;
				cr[i].InclusionMode = BoundsMode.ToInterfaces();
			}

			object[] p = new object[5];
			p[0] = LocationLayerKey;
			p[1] = -1;
			p[2] = -1;
            p[3] = LengthUnits.ToShared();
            p[4] = cr;

			// One count per range is expected, in the same order as ranges.
			int[] counts = (int[])Renderer.GetParameter("PARTITION_COUNT", p);

			return counts;
		}

		/// <summary>
        /// Create a histogram for the given layer and given parameters, to independently check ranges and whether they are suitable with respect to the data.
		/// </summary>
		/// <param name="LocationLayerKey"></param>
		/// <param name="LengthUnit"></param>
        /// <param name="heights">The number of heights you specify here will be the bin count of the histogram.</param>
		/// <param name="minimum"></param>
        /// <param name="maximum"></param>
        public void CreateHistogram(string LocationLayerKey, GeoLengthUnit LengthUnit,
            uint[] heights,out decimal minimum, out decimal maximum)
		{
			// Unlike the other methods, this does not check that the location layer is a point
			// layer.
			Layer layer = MapLayer.Layer.Project.Layers[LocationLayerKey];

			if (layer == null)
				throw new RegioApplicationException(ExceptionReason.LayerKeyNotFound, LocationLayerKey);

			// Call back end
			HistogramReply hr = (HistogramReply) Renderer.GetParameter("HISTOGRAM", LocationLayerKey,
				int.Parse("-2147483648"), int.Parse("-2147483648"), LengthUnit.ToShared(), heights.Length);

			// CopyTo fills the caller's array in place, so the bin count is fixed by
			// heights.Length; if the reply held more entries than that, CopyTo would throw.
			hr.Heights.CopyTo(heights, 0);
			minimum = hr.Minimum;
			maximum = hr.Maximum;
		}

		/// <summary>
		/// Fills heights with the counts of the distances between the given bounds, in equal steps.
		/// </summary>
		/// <param name="LocationLayerKey"></param>
		/// <param name="LengthUnit"></param>
		/// <param name="heights">The number of heights you specify here will be the bin count of the histogram.</param>
		/// <param name="lowerBound"></param>
		/// <param name="upperBound"></param>
		public void CreateHistogramInRange(string LocationLayerKey, GeoLengthUnit LengthUnit,
			uint[] heights, decimal lowerBound, decimal upperBound)
		{
			Layer layer = MapLayer.Layer.Project.Layers[LocationLayerKey];

			if (layer == null)
				throw new RegioApplicationException(ExceptionReason.LayerKeyNotFound, LocationLayerKey);

			int[] counts = (int[])Renderer.GetParameter("PARTITION_COUNT", LocationLayerKey, -1, -1, LengthUnit.ToShared(),
				MapLayer.HistogramCategories(heights.Length, lowerBound, upperBound));
			for (int i = 0; i < counts.Length; i++)
				heights[i] = (uint)counts[i];
		}

		/// <summary>
		/// Returns the rectangle of the point symbol of the given object. For layers other than point layers an empty rectangle is returned.
		/// </summary>
		/// <param name="ObjectKey"></param>
        /// <returns></returns>
        public RECTANGLE GetPointSymbolRectangle(int ObjectKey)
		{
			// Only point objects have a symbol rectangle; other layer types return an all-zero
			// rectangle.
			if (MapLayer.Layer.Type == LayerType.Point)
			{
				RectF r = (RectF)Renderer.GetParameter("RECTANGLE", ObjectKey, MapLayer.InternalMixin);
                return new RECTANGLE(r);
			}
            return new RECTANGLE(0, 0, 0, 0);
		}

        /// <summary>
        /// Returns whether the given FormatType can be used to color objects on this presentation.
        /// </summary>
        /// <param name="formatType"></param>
        /// <returns></returns>
        public override bool IsFormatTypeUsedForColoring(FormatType formatType)
		{
            // Coloring depends only on layer geometry: fill for polygons, pens for lines and
            // symbols for points; every other case returns false.
            switch (this.MapLayer.Layer.Type)
			{
				case LayerType.Unknown:
					return false;
				case LayerType.Polygon:
					if (formatType == FormatType.Fill) return true;
					return false;
				case LayerType.Line:
					if (formatType == FormatType.Pen) return true;
					return false;
				case LayerType.Point:
					if (formatType == FormatType.Symbol) return true;
					return false;
				case LayerType.Object:
					return false;
				default:
					return false;
			}
		}

        /// <summary>
        /// Returns whether the given FormatType can be assigned on this presentation per-object basis (e.g.symbolCols= "attr_foo").
        /// </summary>
        /// <param name="formatType"></param>
        /// <returns></returns>
        public override bool IsFormatTypeAssignableAsIndividualAttribute(FormatType formatType)
        {
            // Only font on points, and font or pen on polygons, may be assigned per object;
            // everything else returns false.
            switch (this.MapLayer.Layer.Type)
            {
                case LayerType.Unknown:
                    return false;
                case LayerType.Polygon:
                    if (formatType == FormatType.Font || 
                        formatType == FormatType.Pen) return true;
                    return false;
                case LayerType.Line:
                    return false;
                case LayerType.Point:
                    if (formatType == FormatType.Font) return true;
                    return false;
                case LayerType.Object:
                    return false;
                default:
                    return false;
            }
        }
    }
}
