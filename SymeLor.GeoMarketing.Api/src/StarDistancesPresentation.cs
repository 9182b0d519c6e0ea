/*
 * Configures and reads back a star-distances presentation of a map layer by translating between an
 * API description object and a StarRubiniRendererData block stored on the renderer under the
 * parameter key "DATA". Initialize checks the location layer (it must exist and be a point layer),
 * the group column on this layer, the location group column on the location layer and the range
 * count, then fills the block and stores it inside a backend transaction. GetDescription maps the
 * stored block back to a description. Helper methods run similar checks and pass positional
 * parameter arrays to the renderer under keys such as "PARTITION", "PARTITION_COUNT" and
 * "HISTOGRAM" to compute ranges, counts and histograms.
 */
using System;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api
{
	/// <summary>
	/// Presentation bound to LayerPresentationType.StarDistances; all of its state lives in the
	/// renderer's "DATA" parameter, not in fields of this class.
	/// </summary>
	public class StarDistancesPresentation : Presentation
	{
		/// <summary>
		/// Internal, so instances are created from inside this assembly; the base class receives
		/// the StarDistances type tag.
		/// </summary>
		internal StarDistancesPresentation(MapLayer ml, ILayerRenderer ilr, Presentations presentations)
		: base(ml, ilr, LayerPresentationType.StarDistances, presentations)
		{
		}

		/// <summary>
		/// Validates the description and replaces the renderer's "DATA" block with one built from
		/// it; no size staggering is set here, unlike the overload that takes AttributeSizingInfo.
		/// </summary>
		public void Initialize(StarDistancesPresentationDescription description)
		{
			// The named transaction spans validation and SetParameter, so a failed check is rolled
			// back in the catch blocks below.
			this.MapLayer.Map.Layout.BackendMember.StartTransaction("TA_MapLayer_SetPresentation");
			try
			{
				Column colLocalGroup, colLocationGroup;

				// Exist is checked before indexing Layers, so an unknown key throws NoLayerWithKey
				// instead of failing inside the indexer.
				if (!this.MapLayer.Map.Project.Layers.Exist(description.LocationLayerKey))
					throw new RegioApplicationException(ExceptionReason.NoLayerWithKey, description.LocationLayerKey);

				if (this.MapLayer.Map.Project.Layers[description.LocationLayerKey].Type != LayerType.Point)
					throw new RegioApplicationException(ExceptionReason.OperationNotValidOnLayerType);

				// The group column belongs to this presentation's own layer, while the location
				// group column below is looked up on the location layer.
				colLocalGroup = this.MapLayer.Layer.Columns[description.GroupColumnKey];
				if (colLocalGroup == null)
					throw new RegioApplicationException(ExceptionReason.NoColumnWithKey, description.GroupColumnKey);

				colLocationGroup = this.MapLayer.Map.Project.Layers[description.LocationLayerKey].Columns[description.LocationGroupColumnKey];
				if (colLocationGroup == null)
					throw new RegioApplicationException(ExceptionReason.NoColumnWithKey, description.LocationGroupColumnKey);

				// Between 1 and 100 ranges are accepted: for example 0 or 101 ranges throw
				// RangeOutsideLimits carrying the limits 1 and 100, while 100 ranges pass.
				if (description.Ranges == null || description.Ranges.Length == 0 || description.Ranges.Length > 100)
					throw new RegioApplicationException(ExceptionReason.RangeOutsideLimits, 1, (short)100);

				StarRubiniRendererData prm = new StarRubiniRendererData();
				// Value-based formatting is switched off and the value list is left empty;
				// colouring comes from the distance categories built below.
				prm.FormatByValue = false;
				prm.Values = new object[0];
				prm.LocationLayerKey = description.LocationLayerKey;
				// Backend column IDs are stored rather than the API keys; GetDescription turns
				// these IDs back into key strings.
				prm.LocalGroupColumnID = colLocalGroup.BackendColumn.ColumnID;
				prm.LocationGroupColumnID = colLocationGroup.BackendColumn.ColumnID;
				prm.BoundInclusionMode = ApiTools.ToInterfaces(description.RangeBoundsMode);
				prm.LengthUnit = ApiTools.ToShared(description.LengthUnits);
				prm.DrawObjects = description.DrawObjectOutlines;
				prm.Height3D = description.Height3D;
				// Categories are filled element by element in place, and every category receives
				// the same inclusion mode that is stored once for the whole block.
				prm.Categories = new SymeLor.GeoMarketing.Interfaces.CategoryRange[description.Ranges.Length];
				for (int i = 0; i < description.Ranges.Length; i++)
				{
					prm.Categories[i].LowerBound = description.Ranges[i].LowValue;
					prm.Categories[i].UpperBound = description.Ranges[i].HighValue;
					prm.Categories[i].InclusionMode = ApiTools.ToInterfaces(description.RangeBoundsMode);
				}
				// Pens has one slot per range; a range without a pen leaves its slot at the
				// default value, and the other pens are converted to internal size units by the
				// map layer.
				prm.Pens = new SymeLor.GeoMarketing.Shared.PenDescription[description.Ranges.Length];
				for (int i = 0; i < description.Ranges.Length; i++)
					if (description.Ranges[i].Pen != null)
						prm.Pens[i] = this.MapLayer.ToInternalSize(description.Ranges[i].Pen).InternalPen;

				prm.LegendTitle = description.LegendTitle;
				prm.LegendSubtitle = description.LegendSubtitle;
				// Captions are copied only when legend strings are given; otherwise
				// CategoryCaptions keeps whatever the new block starts with.
				if (description.LegendRangeStrings != null)
				{
					prm.CategoryCaptions = new string[description.LegendRangeStrings.Length];
					for (int i = 0; i < description.LegendRangeStrings.Length; i++)
						prm.CategoryCaptions[i] = description.LegendRangeStrings[i];
				}
				prm.AdjustLegendAutomatically = description.UseDefaultLegendText;
				prm.ShowLegendObjectCounts = description.ShowLegendObjectCounts;
				prm.LegendColumns = description.LegendColumns;
				// The finished block replaces the renderer's "DATA" parameter in one call, after
				// every check has passed.
				Renderer.SetParameter("DATA", prm);
			}
			catch (RegioApplicationException e)
			{
				// Validation errors roll the transaction back and are thrown again to the caller.
				this.MapLayer.Map.Layout.BackendMember.RollbackTransaction();
				throw e;
			}
			catch (Exception e)
			{
				// Any other exception also rolls back and is passed to
				// RegioApplication.HandleBackendException.
				this.MapLayer.Map.Layout.BackendMember.RollbackTransaction();
				RegioApplication.HandleBackendException(e);
			}
			finally
			{
				// CommitTransaction is in the finally block, so it runs on every exit path, also
				// after a rollback in one of the catch blocks.
				this.MapLayer.Map.Layout.BackendMember.CommitTransaction();
			}
		}

		/// <summary>
		/// Same steps as the single-argument Initialize, plus size staggering taken from
		/// attributeSizeInfo.
		/// </summary>
		public void Initialize(StarDistancesPresentationDescription description, AttributeSizingInfo attributeSizeInfo)
		{
			this.MapLayer.Map.Layout.BackendMember.StartTransaction("TA_MapLayer_SetPresentation");
			try
			{
				Column colLocalGroup, colLocationGroup;

				if (!this.MapLayer.Map.Project.Layers.Exist(description.LocationLayerKey))
					throw new RegioApplicationException(ExceptionReason.NoLayerWithKey, description.LocationLayerKey);

				if (this.MapLayer.Map.Project.Layers[description.LocationLayerKey].Type != LayerType.Point)
					throw new RegioApplicationException(ExceptionReason.OperationNotValidOnLayerType);

				colLocalGroup = this.MapLayer.Layer.Columns[description.GroupColumnKey];
				if (colLocalGroup == null)
					throw new RegioApplicationException(ExceptionReason.NoColumnWithKey, description.GroupColumnKey);

				colLocationGroup = this.MapLayer.Map.Project.Layers[description.LocationLayerKey].Columns[description.LocationGroupColumnKey];
				if (colLocationGroup == null)
					throw new RegioApplicationException(ExceptionReason.NoColumnWithKey, description.LocationGroupColumnKey);

				if (description.Ranges == null || description.Ranges.Length == 0 || description.Ranges.Length > 100)
					throw new RegioApplicationException(ExceptionReason.RangeOutsideLimits, 1, (short)100);

				StarRubiniRendererData prm = new StarRubiniRendererData();
				prm.FormatByValue = false;
				prm.Values = new object[0];
				prm.LocationLayerKey = description.LocationLayerKey;
				prm.LocalGroupColumnID = colLocalGroup.BackendColumn.ColumnID;
				prm.LocationGroupColumnID = colLocationGroup.BackendColumn.ColumnID;
				prm.BoundInclusionMode = ApiTools.ToInterfaces(description.RangeBoundsMode);
				prm.LengthUnit = ApiTools.ToShared(description.LengthUnits);
				prm.DrawObjects = description.DrawObjectOutlines;
				prm.Height3D = description.Height3D;
				prm.Categories = new SymeLor.GeoMarketing.Interfaces.CategoryRange[description.Ranges.Length];
				for (int i = 0; i < description.Ranges.Length; i++)
				{
					prm.Categories[i].LowerBound = description.Ranges[i].LowValue;
					prm.Categories[i].UpperBound = description.Ranges[i].HighValue;
					prm.Categories[i].InclusionMode = ApiTools.ToInterfaces(description.RangeBoundsMode);
				}
				prm.Pens = new SymeLor.GeoMarketing.Shared.PenDescription[description.Ranges.Length];
				for (int i = 0; i < description.Ranges.Length; i++)
					if (description.Ranges[i].Pen != null)
						prm.Pens[i] = this.MapLayer.ToInternalSize(description.Ranges[i].Pen).InternalPen;

				// The stagger mode is mapped to the interfaces enum, and both end sizes are
				// converted to internal units, taking into account whether the map layer has
				// constant symbols.
				prm.SizeStagger.Type = ApiTools.ToInterfaces(attributeSizeInfo.Mode);
				prm.SizeStagger.FirstSize = this.MapLayer.ToInternalSize(attributeSizeInfo.FromScale, this.MapLayer.HasConstantSymbols);
				prm.SizeStagger.LastSize = this.MapLayer.ToInternalSize(attributeSizeInfo.ToScale, this.MapLayer.HasConstantSymbols);

				prm.LegendTitle = description.LegendTitle;
				prm.LegendSubtitle = description.LegendSubtitle;
				if (description.LegendRangeStrings != null)
				{
					prm.CategoryCaptions = new string[description.LegendRangeStrings.Length];
					for (int i = 0; i < description.LegendRangeStrings.Length; i++)
						prm.CategoryCaptions[i] = description.LegendRangeStrings[i];
				}
				prm.AdjustLegendAutomatically = description.UseDefaultLegendText;
				prm.ShowLegendObjectCounts = description.ShowLegendObjectCounts;
				prm.LegendColumns = description.LegendColumns;
				Renderer.SetParameter("DATA", prm);
			}
			catch (RegioApplicationException e)
			{
				this.MapLayer.Map.Layout.BackendMember.RollbackTransaction();
				throw e;
			}
			catch (Exception e)
			{
				this.MapLayer.Map.Layout.BackendMember.RollbackTransaction();
				RegioApplication.HandleBackendException(e);
			}
			finally
			{
				this.MapLayer.Map.Layout.BackendMember.CommitTransaction();
			}
		}


		/// <summary>
		/// Rebuilds a description from the renderer's "DATA" block, starting from CreateDefault so
		/// that fields the block does not hold keep their default values.
		/// </summary>
		public StarDistancesPresentationDescription GetDescription()
		{
			try
			{
				StarDistancesPresentationDescription rv = StarDistancesPresentationDescription.CreateDefault();
				// Any failure here, including a cast failure when "DATA" holds another type, is
				// caught below and yields a default description.
				StarRubiniRendererData prm = (StarRubiniRendererData)Renderer.GetParameter("DATA");

				rv.LocationLayerKey = prm.LocationLayerKey;
				// A negative column ID maps to a fixed key string; otherwise the key is the ID's
				// decimal text, so ID 7 becomes "7".
				rv.GroupColumnKey = (prm.LocalGroupColumnID < 0) ? "-2147483648" : prm.LocalGroupColumnID.ToString();
				rv.LocationGroupColumnKey = (prm.LocationGroupColumnID < 0) ? "-2147483648" : prm.LocationGroupColumnID.ToString();
				rv.RangeBoundsMode = ApiTools.ToApi(prm.BoundInclusionMode);
				rv.LengthUnits = ApiTools.ToApi(prm.LengthUnit);
				rv.DrawObjectOutlines = prm.DrawObjects;
				rv.Height3D = prm.Height3D;

				// One Range per stored category; only the bounds are read back, and the bounds
				// mode comes from the block-level BoundInclusionMode.
				rv.Ranges = new Range[prm.Categories.Length];
				for (int i = 0; i < prm.Categories.Length; i++)
				{
					rv.Ranges[i] = new Range();
					rv.Ranges[i].LowValue = prm.Categories[i].LowerBound;
					rv.Ranges[i].HighValue = prm.Categories[i].UpperBound;

					// Every slot is wrapped in an RgPen and converted to external size, including
					// slots that Initialize left at the default.
					rv.Ranges[i].Pen = this.MapLayer.ToExternalSize(new RgPen(prm.Pens[i]));
				}

				rv.LegendTitle = prm.LegendTitle;
				rv.LegendSubtitle = prm.LegendSubtitle;
				// Reads CategoryCaptions.Length, so a block without captions ends in the catch
				// path and returns the default description.
				rv.LegendRangeStrings = new string[prm.CategoryCaptions.Length];
				for (int i = 0; i < prm.CategoryCaptions.Length; i++)
					rv.LegendRangeStrings[i] = prm.CategoryCaptions[i];

				rv.UseDefaultLegendText = prm.AdjustLegendAutomatically;
				rv.ShowLegendObjectCounts = prm.ShowLegendObjectCounts;

				rv.LegendColumns = prm.LegendColumns;

				// Fonts are fresh RgFont instances; the block does not supply them.
				rv.LegendTitleFont = new RgFont();
				rv.LegendSubtitleFont = new RgFont();
				rv.LegendRangeStringsFont = new RgFont();

				return rv;
			}
			catch (Exception e)
			{
				// After the backend handler runs, the caller receives a default description
				// instead of an exception.
				RegioApplication.HandleBackendException(e);
				return StarDistancesPresentationDescription.CreateDefault();
			}
		}

		/// <summary>
		/// Same mapping as GetDescription, and it also returns the stored size staggering.
		/// </summary>
		public StarDistancesPresentationDescription GetDescription(out AttributeSizingInfo sizingInfo)
		{
			// The out value is assigned before the try, so it is already set when the catch path
			// returns a default description.
			sizingInfo = default(AttributeSizingInfo);
			try
			{
				StarDistancesPresentationDescription rv = StarDistancesPresentationDescription.CreateDefault();
				StarRubiniRendererData prm = (StarRubiniRendererData)Renderer.GetParameter("DATA");

				// Built from the block's SizeStagger before any other field is read.
				sizingInfo = new AttributeSizingInfo(prm.SizeStagger);

				rv.LocationLayerKey = prm.LocationLayerKey;
				rv.GroupColumnKey = (prm.LocalGroupColumnID < 0) ? "-2147483648" : prm.LocalGroupColumnID.ToString();
				rv.LocationGroupColumnKey = (prm.LocationGroupColumnID < 0) ? "-2147483648" : prm.LocationGroupColumnID.ToString();
				rv.RangeBoundsMode = ApiTools.ToApi(prm.BoundInclusionMode);
				rv.LengthUnits = ApiTools.ToApi(prm.LengthUnit);
				rv.DrawObjectOutlines = prm.DrawObjects;
				rv.Height3D = prm.Height3D;

				rv.Ranges = new Range[prm.Categories.Length];
				for (int i = 0; i < prm.Categories.Length; i++)
				{
					rv.Ranges[i] = new Range();
					rv.Ranges[i].LowValue = prm.Categories[i].LowerBound;
					rv.Ranges[i].HighValue = prm.Categories[i].UpperBound;

					rv.Ranges[i].Pen = this.MapLayer.ToExternalSize(new RgPen(prm.Pens[i]));
				}

				rv.LegendTitle = prm.LegendTitle;
				rv.LegendSubtitle = prm.LegendSubtitle;
				rv.LegendRangeStrings = new string[prm.CategoryCaptions.Length];
				for (int i = 0; i < prm.CategoryCaptions.Length; i++)
					rv.LegendRangeStrings[i] = prm.CategoryCaptions[i];

				rv.UseDefaultLegendText = prm.AdjustLegendAutomatically;
				rv.ShowLegendObjectCounts = prm.ShowLegendObjectCounts;

				rv.LegendColumns = prm.LegendColumns;

				rv.LegendTitleFont = new RgFont();
				rv.LegendSubtitleFont = new RgFont();
				rv.LegendRangeStringsFont = new RgFont();

				return rv;
			}
			catch (Exception e)
			{
				RegioApplication.HandleBackendException(e);
				return StarDistancesPresentationDescription.CreateDefault();
			}
		}

		/// <summary>
		/// Asks the renderer for its default legend texts for the given settings and writes them
		/// into the passed description, which is changed in place and also returned; no transaction
		/// is opened.
		/// </summary>
		public StarDistancesPresentationDescription GetDefaultLegendTexts(StarDistancesPresentationDescription description)
		{
			Column colLocalGroup, colLocationGroup;

			if (!this.MapLayer.Map.Project.Layers.Exist(description.LocationLayerKey))
				throw new RegioApplicationException(ExceptionReason.NoLayerWithKey, description.LocationLayerKey);

			if (this.MapLayer.Map.Project.Layers[description.LocationLayerKey].Type != LayerType.Point)
				throw new RegioApplicationException(ExceptionReason.OperationNotValidOnLayerType);

			colLocalGroup = this.MapLayer.Layer.Columns[description.GroupColumnKey];
			if (colLocalGroup == null)
				throw new RegioApplicationException(ExceptionReason.NoColumnWithKey, description.GroupColumnKey);

			colLocationGroup = this.MapLayer.Map.Project.Layers[description.LocationLayerKey].Columns[description.LocationGroupColumnKey];
			if (colLocationGroup == null)
				throw new RegioApplicationException(ExceptionReason.NoColumnWithKey, description.LocationGroupColumnKey);

			if (description.Ranges == null || description.Ranges.Length == 0 || description.Ranges.Length > 100)
				throw new RegioApplicationException(ExceptionReason.RangeOutsideLimits, 1, (short)100);

			// Only the fields that affect the categories are set; pens, size staggering and legend
			// settings are not sent to the renderer.
			StarRubiniRendererData prm = new StarRubiniRendererData();
			prm.FormatByValue = false;
			prm.Values = new object[0];
			prm.LocationLayerKey = description.LocationLayerKey;
			prm.LocalGroupColumnID = colLocalGroup.BackendColumn.ColumnID;
			prm.LocationGroupColumnID = colLocationGroup.BackendColumn.ColumnID;
			prm.BoundInclusionMode = ApiTools.ToInterfaces(description.RangeBoundsMode);
			prm.LengthUnit = ApiTools.ToShared(description.LengthUnits);
			prm.DrawObjects = description.DrawObjectOutlines;
			prm.Height3D = description.Height3D;
			prm.Categories = new SymeLor.GeoMarketing.Interfaces.CategoryRange[description.Ranges.Length];
			for (int i = 0; i < description.Ranges.Length; i++)
			{
				prm.Categories[i].LowerBound = description.Ranges[i].LowValue;
				prm.Categories[i].UpperBound = description.Ranges[i].HighValue;
				prm.Categories[i].InclusionMode = ApiTools.ToInterfaces(description.RangeBoundsMode);
			}
			// The partial block goes to the renderer as the argument of the "LEGEND_DEFAULT_TEXTS"
			// request, and the reply is read as a block of the same type.
			StarRubiniRendererData result = (StarRubiniRendererData)Renderer.GetParameter("LEGEND_DEFAULT_TEXTS", prm);
			// Copy default legend texts to description
			description.LegendTitle = result.LegendTitle;
			description.LegendSubtitle = result.LegendSubtitle;
			// The array returned by the renderer is assigned directly instead of being copied
			// element by element.
			description.LegendRangeStrings = result.CategoryCaptions;

			return description;
		}

		/// <summary>
		/// Asks the renderer to split the distances into rangeCount ranges using the chosen
		/// calculation and bounds modes; rangeCount is passed through without the 1 to 100 check
		/// used elsewhere.
		/// </summary>
		public CreateRangesResult CreateRanges(string LocationLayerKey, string GroupColumnKey, string LocationGroupColumnKey, GeoLengthUnit LengthUnits, RangeCalcMode rcMode, RangeBoundsMode rbMode, int rangeCount)
		{
			Column colLocalGroup, colLocationGroup;
			if (!this.MapLayer.Map.Project.Layers.Exist(LocationLayerKey))
				throw new RegioApplicationException(ExceptionReason.NoLayerWithKey, LocationLayerKey);

			if (this.MapLayer.Map.Project.Layers[LocationLayerKey].Type != LayerType.Point)
				throw new RegioApplicationException(ExceptionReason.OperationNotValidOnLayerType);
			colLocalGroup = this.MapLayer.Layer.Columns[GroupColumnKey];
			if (colLocalGroup == null)
				throw new RegioApplicationException(ExceptionReason.NoColumnWithKey, GroupColumnKey);

			colLocationGroup = this.MapLayer.Map.Project.Layers[LocationLayerKey].Columns[LocationGroupColumnKey];
			if (colLocationGroup == null)
				throw new RegioApplicationException(ExceptionReason.NoColumnWithKey, LocationGroupColumnKey);

			// The renderer reads these parameters by position: layer key, local column ID,
			// location column ID, length unit, partition type, inclusion mode, range count.
			object[] parameters = new object[] { LocationLayerKey, colLocalGroup.BackendColumn.ColumnID, colLocationGroup.BackendColumn.ColumnID, ApiTools.ToShared(LengthUnits), ApiTools.ToPartitionType(rcMode), ApiTools.ToInterfaces(rbMode), rangeCount };

			PartitionReply reply = (PartitionReply)Renderer.GetParameter("PARTITION", parameters);

			CreateRangesResult rv = new CreateRangesResult();

			// A null reply returns an empty result whose arrays stay unset.
			if (reply == null)
				return rv;

			// LowValues and HighValues are parallel arrays, one entry per category in the reply.
			rv.LowValues = new decimal[reply.Categories.Length];
			rv.HighValues = new decimal[reply.Categories.Length];

			rv.MinValue = reply.Minimum;
			rv.MaxValue = reply.Maximum;

			for (int i = 0; i < reply.Categories.Length; i++)
			{
				rv.LowValues[i] = reply.Categories[i].LowerBound;
				rv.HighValues[i] = reply.Categories[i].UpperBound;
			}
			// Counts is copied only when the reply has at least one count; otherwise the result's
			// Counts stays unset.
			if (reply.Counts != null && reply.Counts.Length > 0)
			{
				rv.Counts = new int[reply.Counts.Length];
				reply.Counts.CopyTo(rv.Counts, 0);
			}

			return rv;
		}

		/// <summary>
		/// Returns the renderer's object counts for the given ranges, after the same layer, column
		/// and 1 to 100 range checks that Initialize uses.
		/// </summary>
		public int[] CountObjectsInRanges(string LocationLayerKey, string GroupColumnKey, string LocationGroupColumnKey, GeoLengthUnit LengthUnits, Range[] ranges, RangeBoundsMode BoundsMode)
		{
			Column colLocalGroup, colLocationGroup;
			if (!this.MapLayer.Map.Project.Layers.Exist(LocationLayerKey))
				throw new RegioApplicationException(ExceptionReason.NoLayerWithKey, LocationLayerKey);

			if (this.MapLayer.Map.Project.Layers[LocationLayerKey].Type != LayerType.Point)
				throw new RegioApplicationException(ExceptionReason.OperationNotValidOnLayerType);
			colLocalGroup = this.MapLayer.Layer.Columns[GroupColumnKey];
			if (colLocalGroup == null)
				throw new RegioApplicationException(ExceptionReason.NoColumnWithKey, GroupColumnKey);

			colLocationGroup = this.MapLayer.Map.Project.Layers[LocationLayerKey].Columns[LocationGroupColumnKey];
			if (colLocationGroup == null)
				throw new RegioApplicationException(ExceptionReason.NoColumnWithKey, LocationGroupColumnKey);

			if (ranges == null || ranges.Length == 0 || ranges.Length > 100)
				throw new RegioApplicationException(ExceptionReason.RangeOutsideLimits, 1, (short)100);

			// All categories share the single BoundsMode passed in, just as in Initialize.
			SymeLor.GeoMarketing.Interfaces.CategoryRange[] categories = new SymeLor.GeoMarketing.Interfaces.CategoryRange[ranges.Length];
			for (int i = 0; i < ranges.Length; i++)
			{
				categories[i].LowerBound = ranges[i].LowValue;
				categories[i].UpperBound = ranges[i].HighValue;
				categories[i].InclusionMode = ApiTools.ToInterfaces(BoundsMode);
			}

			// Positional parameters: layer key, local column ID, location column ID, length unit,
			// category array.
			object[] parameters = new object[] { LocationLayerKey, colLocalGroup.BackendColumn.ColumnID, colLocationGroup.BackendColumn.ColumnID, ApiTools.ToShared(LengthUnits), categories };

			int[] rv = (int[])Renderer.GetParameter("PARTITION_COUNT", parameters);


			return rv;
		}

		/// <summary>
		/// Fills heights with a histogram of distances and returns the value span; the length of
		/// heights sets the number of buckets requested.
		/// </summary>
		public void CreateHistogram(string LocationLayerKey, string MatchColumnKey, string LocationColumnKey, GeoLengthUnit LengthUnit, uint[] heights, out decimal minimum, out decimal maximum)
		{
			
			// The layer is found through the indexer and checked for null, and no point-layer
			// check is made here.
			Layer locLayer = this.MapLayer.Layer.Project.Layers[LocationLayerKey];
			if (locLayer == null)
				throw new RegioApplicationException(ExceptionReason.NoLayerWithKey, LocationLayerKey);

			Column matchCol = this.MapLayer.Layer.Columns[MatchColumnKey];
			if (matchCol == null)
				throw new RegioApplicationException(ExceptionReason.NoColumnWithKey, MatchColumnKey);

			// The same variable is reused for the location column; both checks must pass before
			// the request is made.
			matchCol = locLayer.Columns[LocationColumnKey];
			if (matchCol == null)
				throw new RegioApplicationException(ExceptionReason.NoColumnWithKey, LocationColumnKey);

			// The column keys are parsed as integers for the request, so keys that are not numeric
			// text throw a FormatException here.
			HistogramReply result = (HistogramReply)Renderer.GetParameter("HISTOGRAM", LocationLayerKey, int.Parse(MatchColumnKey), int.Parse(LocationColumnKey), LengthUnit, heights.Length);

			// CopyTo needs heights to be at least as long as the returned Heights array.
			result.Heights.CopyTo(heights, 0);
			minimum = result.Minimum;
			maximum = result.Maximum;
		}

		/// <summary>
		/// Fills heights with the counts of the distances between the given bounds, in equal steps.
		/// </summary>
		public void CreateHistogramInRange(string LocationLayerKey, string MatchColumnKey, string LocationColumnKey, GeoLengthUnit LengthUnit, uint[] heights, decimal lowerBound, decimal upperBound)
		{
			// Layer and column checks match CreateHistogram; the request itself goes through
			// "PARTITION_COUNT" with generated categories.
			Layer locLayer = this.MapLayer.Layer.Project.Layers[LocationLayerKey];
			if (locLayer == null)
				throw new RegioApplicationException(ExceptionReason.NoLayerWithKey, LocationLayerKey);

			Column colLocalGroup = this.MapLayer.Layer.Columns[MatchColumnKey];
			if (colLocalGroup == null)
				throw new RegioApplicationException(ExceptionReason.NoColumnWithKey, MatchColumnKey);

			Column colLocationGroup = locLayer.Columns[LocationColumnKey];
			if (colLocationGroup == null)
				throw new RegioApplicationException(ExceptionReason.NoColumnWithKey, LocationColumnKey);

			// MapLayer.HistogramCategories builds the bucket categories from the bucket count and
			// the two bounds.
			object[] parameters = new object[] { LocationLayerKey, colLocalGroup.BackendColumn.ColumnID, colLocationGroup.BackendColumn.ColumnID, ApiTools.ToShared(LengthUnit), MapLayer.HistogramCategories(heights.Length, lowerBound, upperBound) };
			int[] rv = (int[])Renderer.GetParameter("PARTITION_COUNT", parameters);
			// One count is written per returned entry, so the reply must not be longer than
			// heights; each int count is cast to uint.
			for (int i = 0; i < rv.Length; i++)
				heights[i] = (uint)rv[i];
		}

		/// <summary>
		/// Every branch, default included, returns false, so no format type is reported as used for
		/// colouring on any layer type.
		/// </summary>
		public override bool IsFormatTypeUsedForColoring(FormatType formatType)
		{
			switch (this.MapLayer.Layer.Type)
			{
				case LayerType.Polygon:
				case LayerType.Line:
				case LayerType.Point:
				case LayerType.Object:
				case LayerType.Unknown:
				default:
					return false;
			}
		}

		/// <summary>
		/// Polygon layers accept fill, pen and font formats, point layers accept font and symbol
		/// formats, and all other layer types accept none.
		/// </summary>
		public override bool IsFormatTypeAssignableAsIndividualAttribute(FormatType formatType)
		{
			switch (this.MapLayer.Layer.Type)
			{
				case LayerType.Polygon:
					switch (formatType)
					{
						case FormatType.Fill:
						case FormatType.Pen:
						case FormatType.Font:
							return true;
					}
					return false;

				case LayerType.Point:
					return (formatType == FormatType.Font || formatType == FormatType.Symbol);

				case LayerType.Line:
				case LayerType.Object:
				case LayerType.Unknown:
				default:
					return false;
			}
		}

		public override void EnableIndividualBrushes()
		{
			// The current "DATA" block is read and written back unchanged in one round trip.
			StarRubiniRendererData prm = (StarRubiniRendererData)Renderer.GetParameter("DATA");
			Renderer.SetParameter("DATA", prm);
		}

		/// <summary>
		/// True if the group column of the presentation exists in the layer.
		/// </summary>
		public bool IsColumnValid()
		{
			// GetDescription yields the stored column ID as key text, and that text is used to
			// look up the column; if GetDescription fails, its default description supplies the
			// key.
			return this.MapLayer.Layer.Columns[GetDescription().GroupColumnKey] != null;
		}

		/// <summary>
		/// True if the location layer of the presentation exists and holds its location group column.
		/// </summary>
		public bool IsLocationMatchColumnValid()
		{
			// The location layer comes from the stored description; the indexer result is checked
			// for null before its columns are looked up.
			StarDistancesPresentationDescription description = GetDescription();
			Layer locationLayer = this.MapLayer.Map.Project.Layers[description.LocationLayerKey];
			return locationLayer != null && locationLayer.Columns[description.LocationGroupColumnKey] != null;
		}
	}
}
