using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api
{
	/// <summary>
	/// Wrapper that represents a radial presentation of a map layer.
	/// </summary>
	public class RadialPresentation : Presentation
	{
		/// <summary>
		/// Constructor that wraps the passed <see cref="MapLayer"/> object (and its renderer)
		/// in the <see cref="RadialPresentation"/> object.
		/// </summary>
		/// <param name="ml">MapLayer to boundingbox in the RadialPresentation object.</param>
		/// <param name="ilr">ILayerRenderer to boundingbox in the RadialPresentation object.</param>
		/// <param name="presentations">A <see cref="Presentations"/> object that contains the <see cref="Presentation"/> object that created the RadialPresentation.</param>        
		internal RadialPresentation(MapLayer ml, ILayerRenderer ilr, Presentations presentations)
			: base(ml, ilr, LayerPresentationType.Radial, presentations)
		{
		}

		#region Initialize
		/// <summary>
		/// Initializes the RadialPresentation object. Method should be 
		/// called after member <see cref="Presentation.LayerPresentationType"/> 
		/// has been set.
		/// </summary>
		/// <param name="description">RadialPresentationDescription object that 
		/// holds all values needed to build a Radial presentation.</param>
		/// <exception cref="RegioApplicationException">TA_MapLayer_SetPresentation, Rollback</exception>
		public void Initialize(RadialPresentationDescription description)
		{
			#region Local Variables
			Column DataColumn;
			RadialRendererData RadialData;
			#endregion

			// Every validation and the SetParameter call run inside this transaction, so a
			// rejected description leaves the renderer parameters as they were before the call.
			MapLayer.Map.Layout.BackendMember.StartTransaction("TA_MapLayer_SetPresentation");
			try
			{
				#region Input checks
				// ensure location layer is a point layer
				if (!MapLayer.Map.Project.Layers.Exist(description.LocationLayerKey))
					throw new RegioApplicationException(ExceptionReason.ParameterObjectNotFound, description.LocationLayerKey);
				// The location layer must be a point layer, but the data column is looked up on
				// this presentation's own layer, not on the location layer.
				if (MapLayer.Map.Project.Layers[description.LocationLayerKey].Type != LayerType.Point)
					throw new RegioApplicationException(ExceptionReason.OperationNotValidOnLayerType);

				// check column key
				DataColumn = MapLayer.Layer.Columns[description.ColumnKey];
				if (DataColumn == null)
					throw new RegioApplicationException(ExceptionReason.ParameterObjectNotFound, description.ColumnKey);

				// check range definitions
				if (description.Ranges == null || description.Ranges.Length == 0 || description.Ranges.Length > 100)
					throw new RegioApplicationException(ExceptionReason.CategoriesOutOfRange, 1, (short)100);
				#endregion
				

				#region Build native Radial renderer data
				RadialData = new RadialRendererData();
				// The two match column IDs are always set to -1 here; the same -1 values are
				// passed positionally in CreateRanges and CountObjectsInRadialRanges.
				RadialData.LocalMatchColumnID = -1;
				RadialData.LocationMatchColumnID = -1;
				RadialData.LocationLayerKey = description.LocationLayerKey;
				RadialData.DataColumnID = DataColumn.BackendColumn.ColumnID;
				RadialData.UseAbsoluteValues = description.UseAbsoluteValues;
				// The mode is stored both globally and on every category below, so both places
				// carry the same value.
				RadialData.BoundInclusionMode = description.RangeBoundsMode.ToInterfaces();

						#region generate categories from the fixed described ranges
				RadialData.Categories = new CategoryRange[description.Ranges.Length];
				for (int i = 0; i < description.Ranges.Length; i++)
				{
					RadialData.Categories[i].LowerBound = description.Ranges[i].LowValue;
					RadialData.Categories[i].UpperBound = description.Ranges[i].HighValue;
					RadialData.Categories[i].InclusionMode = description.RangeBoundsMode.ToInterfaces();
				}
						#endregion

						#region set symbol / line / area list
				// Only the array for the layer's own geometry type is filled; the other two stay
				// unset, and GetDescription reads only the array for the same type.
				if (MapLayer.Layer.Type == LayerType.Point)
				{
					// The symbol, pen and brush arrays are sized to the range count so index i
					// always matches category i. A range without a symbol leaves a default element
					// at its index instead of shifting later entries.
					RadialData.Symbols = new SymbolDescription[description.Ranges.Length];
					for (int i = 0; i < description.Ranges.Length; i++)
						if (description.Ranges[i].Symbol != null)
							RadialData.Symbols[i] = MapLayer.ToInternalSize(description.Ranges[i].Symbol).InternalSymbol;
				}
				if (MapLayer.Layer.Type == LayerType.Line) // same index as categories
				{
					RadialData.Pens = new PenDescription[description.Ranges.Length];
					for (int i = 0; i < description.Ranges.Length; i++)
						if (description.Ranges[i].Pen != null)
							RadialData.Pens[i] = MapLayer.ToInternalSize(description.Ranges[i].Pen).InternalPen;
				}

				if (MapLayer.Layer.Type == LayerType.Polygon) // same index as categories
				{
					RadialData.Brushes = new BrushDescription[description.Ranges.Length];
					for (int i = 0; i < description.Ranges.Length; i++)
						if (description.Ranges[i].Brush != null)
							RadialData.Brushes[i] = description.Ranges[i].Brush.InternalBrush;
				}
						#endregion

						#region Set legend stuff
				RadialData.LegendTitle = description.LegendTitle;
				RadialData.LegendSubtitle = description.LegendSubtitle;

				// Captions are copied element by element so later changes to the caller's array do
				// not reach the renderer data. When no strings are given, CategoryCaptions keeps
				// whatever RadialRendererData starts with.
				if (description.LegendRangeStrings != null)
				{
					RadialData.CategoryCaptions = new string[description.LegendRangeStrings.Length];
					for (int i = 0; i < description.LegendRangeStrings.Length; i++)
						RadialData.CategoryCaptions[i] = description.LegendRangeStrings[i];
				}

				RadialData.AdjustLegendAutomatically = description.UseDefaultLegendText;
				RadialData.ShowLegendObjectCounts = description.ShowLegendObjectCounts;
				RadialData.LegendColumns = description.LegendColumns;
						#endregion	
		
				#endregion

				// setup renderer
				Renderer.SetParameter("DATA", RadialData);
				MapLayer.Map.Layout.BackendMember.CommitTransaction();

			}
			catch (RegioApplicationException e)
			{
				MapLayer.Map.Layout.BackendMember.RollbackTransaction();
				// Rethrowing with "throw e" resets the stack trace to this line, so callers see
				// this method as the origin of the validation error.
				throw e;
			}
			catch (System.Exception e)
			{
				MapLayer.Map.Layout.BackendMember.RollbackTransaction();
				// Any other failure from the backend is routed to the central handler instead of
				// being rethrown, so whether the caller sees an exception depends on that handler.
				RegioApplication.HandleBackendException(e);
			}
		}

		/// <summary>
		/// Initializes the RadialPresentation object. Method should be called after member 
		/// <see cref="Presentation.LayerPresentationType"/> has been set.
		/// </summary>
		/// <param name="description">An instance of RadialPresentationDescription.</param>
		/// <param name="attributeSizeInfo">An instance of <see cref="AttributeSizingInfo"/> which contains
		/// information about resizing (if used at all).
		/// Used in conjunction with the <see cref="AttributeEstimatedValues.FromValue"/>
		/// and <see cref="AttributeEstimatedValues.ToValue"/> properties one
		/// can achieve a value-dependent resizing (staggered and/or linear).</param> 
		/// <exception cref="RegioApplicationException">TA_MapLayer_SetPresentation, Rollback</exception>
		public void Initialize(RadialPresentationDescription description, AttributeSizingInfo attributeSizeInfo)
		{
			#region Local Variables
			Column DataColumn;
			RadialRendererData RadialData;
			#endregion

			MapLayer.Map.Layout.BackendMember.StartTransaction("TA_MapLayer_SetPresentation");
			try
			{
				#region Input checks
				// ensure location layer is a point layer
				if (!MapLayer.Map.Project.Layers.Exist(description.LocationLayerKey))
					throw new RegioApplicationException(ExceptionReason.ParameterObjectNotFound, description.LocationLayerKey);
				if (MapLayer.Map.Project.Layers[description.LocationLayerKey].Type != LayerType.Point)
					throw new RegioApplicationException(ExceptionReason.OperationNotValidOnLayerType);

				// check column key
				DataColumn = MapLayer.Layer.Columns[description.ColumnKey];
				if (DataColumn == null)
					throw new RegioApplicationException(ExceptionReason.ParameterObjectNotFound, description.ColumnKey);

				// check range definitions
				if (description.Ranges == null || description.Ranges.Length == 0 || description.Ranges.Length > 100)
					throw new RegioApplicationException(ExceptionReason.CategoriesOutOfRange, 1, (short)100);
				#endregion

				#region Build native Radial renderer data
				RadialData = new RadialRendererData();
				RadialData.LocalMatchColumnID = -1;
				RadialData.LocationMatchColumnID = -1;
				RadialData.LocationLayerKey = description.LocationLayerKey;
				RadialData.DataColumnID = DataColumn.BackendColumn.ColumnID;
				RadialData.UseAbsoluteValues = description.UseAbsoluteValues;
				RadialData.BoundInclusionMode = description.RangeBoundsMode.ToInterfaces();

						#region generate categories from the fixed described ranges
				RadialData.Categories = new CategoryRange[description.Ranges.Length];
				for (int i = 0; i < description.Ranges.Length; i++)
				{
					RadialData.Categories[i].LowerBound = description.Ranges[i].LowValue;
					RadialData.Categories[i].UpperBound = description.Ranges[i].HighValue;
					RadialData.Categories[i].InclusionMode = description.RangeBoundsMode.ToInterfaces();
				}
						#endregion

						#region set symbol / line / area list
				if (MapLayer.Layer.Type == LayerType.Point)
				{
					RadialData.Symbols = new SymbolDescription[description.Ranges.Length];
					for (int i = 0; i < description.Ranges.Length; i++)
						if (description.Ranges[i].Symbol != null)
							RadialData.Symbols[i] = MapLayer.ToInternalSize(description.Ranges[i].Symbol).InternalSymbol;
				}
				if (MapLayer.Layer.Type == LayerType.Line) // same index as categories
				{
					RadialData.Pens = new PenDescription[description.Ranges.Length];
					for (int i = 0; i < description.Ranges.Length; i++)
						if (description.Ranges[i].Pen != null)
							RadialData.Pens[i] = MapLayer.ToInternalSize(description.Ranges[i].Pen).InternalPen;
				}

				if (MapLayer.Layer.Type == LayerType.Polygon) // same index as categories
				{
					RadialData.Brushes = new BrushDescription[description.Ranges.Length];
					for (int i = 0; i < description.Ranges.Length; i++)
						if (description.Ranges[i].Brush != null)
							RadialData.Brushes[i] = description.Ranges[i].Brush.InternalBrush;
				}
						#endregion

				// This overload differs from the one above only in these three lines, which set
				// the size stagger mode and the first and last symbol sizes. The sizes are
				// converted to internal units, taking into account whether the layer has constant
				// symbols.
				RadialData.SizeStagger.Type = attributeSizeInfo.Mode.ToInterfaces();
				RadialData.SizeStagger.FirstSize = MapLayer.ToInternalSize(attributeSizeInfo.FromScale, MapLayer.HasConstantSymbols);
				RadialData.SizeStagger.LastSize = MapLayer.ToInternalSize(attributeSizeInfo.ToScale, MapLayer.HasConstantSymbols);

						#region Set legend stuff
				RadialData.LegendTitle = description.LegendTitle;
				RadialData.LegendSubtitle = description.LegendSubtitle;

				if (description.LegendRangeStrings != null)
				{
					RadialData.CategoryCaptions = new string[description.LegendRangeStrings.Length];
					for (int i = 0; i < description.LegendRangeStrings.Length; i++)
						RadialData.CategoryCaptions[i] = description.LegendRangeStrings[i];
				}

				RadialData.AdjustLegendAutomatically = description.UseDefaultLegendText;
				RadialData.ShowLegendObjectCounts = description.ShowLegendObjectCounts;
				RadialData.LegendColumns = description.LegendColumns;
						#endregion
	
				#endregion

				// setup renderer
				Renderer.SetParameter("DATA", RadialData);
				MapLayer.Map.Layout.BackendMember.CommitTransaction();

			}
			catch (RegioApplicationException e)
			{
				MapLayer.Map.Layout.BackendMember.RollbackTransaction();
				throw e;
			}
			catch (System.Exception e)
			{
				MapLayer.Map.Layout.BackendMember.RollbackTransaction();
				RegioApplication.HandleBackendException(e);
			}
		}
		#endregion

		#region GetDescription
		/// <summary>
		/// Gets the current Radial presentation description.
		/// </summary>
		/// <remarks>
		/// Method not suitable for inexperienced users (creates undeterministic behaviour
		/// since it changes some data types).
		/// </remarks>
		/// <returns>Radial presentation description on success, a default description object on failure.</returns>
		public RadialPresentationDescription GetDescription()
		{
			try
			{
				RadialPresentationDescription RetValue = RadialPresentationDescription.CreateDefault();
				RadialRendererData RadialData = (RadialRendererData)Renderer.GetParameter("DATA");
				
				RetValue.LocationLayerKey = RadialData.LocationLayerKey;
				// A negative column ID is reported as the text of int.MinValue instead of the ID,
				// so callers can tell that no valid data column is set.
				RetValue.ColumnKey = RadialData.DataColumnID >= 0 ? RadialData.DataColumnID.ToString() : "-2147483648";
				RetValue.UseAbsoluteValues = RadialData.UseAbsoluteValues;
				RetValue.RangeBoundsMode = RadialData.BoundInclusionMode.ToApi();

				#region Get range infos
				RetValue.Ranges = new Range[RadialData.Categories.Length];
				for (int i = 0; i < RadialData.Categories.Length; i++)
				{
					RetValue.Ranges[i] = new Range();
					RetValue.Ranges[i].LowValue = RadialData.Categories[i].LowerBound;
					RetValue.Ranges[i].HighValue = RadialData.Categories[i].UpperBound;
					
					// Only the format array matching the current layer type is read. If the layer
					// type differs from the type used when the data was written, the array for the
					// current type may be unset.
					switch (MapLayer.Layer.Type)
					{
						case LayerType.Polygon:
							RetValue.Ranges[i].Brush = new RgBrush(RadialData.Brushes[i]);
							break;
						case LayerType.Point:                        
							// The symbol element is passed by ref, so RgSymbol works on the
							// element inside the renderer data array rather than on a copy.
							RetValue.Ranges[i].Symbol = MapLayer.ToExternalSize(new RgSymbol(MapLayer.Map.Project, ref RadialData.Symbols[i]));
							break;
						case LayerType.Line:
							RetValue.Ranges[i].Pen = MapLayer.ToExternalSize(new RgPen(RadialData.Pens[i]));
							break;
					}
				}
				#endregion

				RetValue.LegendTitle = RadialData.LegendTitle;
				RetValue.LegendSubtitle = RadialData.LegendSubtitle;

				#region Get legend infos
				// This throws if CategoryCaptions is null; the exception then reaches the catch
				// below, which returns a default description.
				RetValue.LegendRangeStrings = new string[RadialData.CategoryCaptions.Length];
				for (int i = 0; i < RadialData.CategoryCaptions.Length; i++)
					RetValue.LegendRangeStrings[i] = RadialData.CategoryCaptions[i];
				#endregion

				RetValue.UseDefaultLegendText = RadialData.AdjustLegendAutomatically;
				RetValue.ShowLegendObjectCounts = RadialData.ShowLegendObjectCounts;
				RetValue.LegendColumns = RadialData.LegendColumns;

				// The fonts are not held in the renderer data, so new default font objects are
				// returned. Reading a description and passing it back therefore does not keep any
				// earlier font settings.
				RetValue.LegendTitleFont = new RgFont();
				RetValue.LegendSubtitleFont = new RgFont();
				RetValue.LegendRangeStringsFont = new RgFont();

				return (RetValue);
			}
			catch (System.Exception e)
			{
				RegioApplication.HandleBackendException(e);
				// On any failure the caller gets a default description rather than an exception,
				// unless the central handler throws.
				return RadialPresentationDescription.CreateDefault();
			}
		}

		/// <summary>
		/// Gets the current Radial presentation description and info on how the
		/// symbols are resized. 
		/// </summary>
		/// <param name="sizingInfo">Receives information about resizing.</param>
		/// <returns>Radial presentation description on success, a default description object on failure.</returns>
		/// <remarks>
		/// Method not suitable for inexperienced users (creates undeterministic behaviour
		/// since it changes some data types).
		/// </remarks>
		public RadialPresentationDescription GetDescription(out AttributeSizingInfo sizingInfo)
		{
			// The out parameter is assigned before the try block, so it is valid even when reading
			// the renderer data fails.
			sizingInfo = new AttributeSizingInfo();

			try
			{
				RadialPresentationDescription RetValue = RadialPresentationDescription.CreateDefault();
				RadialRendererData desc = (RadialRendererData)Renderer.GetParameter("DATA");

				// The sizing info is built from the stored stagger settings, which only the
				// two-argument Initialize sets.
				sizingInfo = new AttributeSizingInfo(desc.SizeStagger);

				RetValue.LocationLayerKey = desc.LocationLayerKey;
				RetValue.ColumnKey = desc.DataColumnID >= 0 ? desc.DataColumnID.ToString() : "-2147483648";
				RetValue.UseAbsoluteValues = desc.UseAbsoluteValues;
				RetValue.RangeBoundsMode = desc.BoundInclusionMode.ToApi();

				#region Get range infos
				RetValue.Ranges = new Range[desc.Categories.Length];
				for (int i = 0; i < desc.Categories.Length; i++)
				{
					RetValue.Ranges[i] = new Range();
					RetValue.Ranges[i].LowValue = desc.Categories[i].LowerBound;
					RetValue.Ranges[i].HighValue = desc.Categories[i].UpperBound;

					switch (MapLayer.Layer.Type)
					{
						case LayerType.Polygon:
							RetValue.Ranges[i].Brush = new RgBrush(desc.Brushes[i]);
							break;
						case LayerType.Point:                        
							RetValue.Ranges[i].Symbol = MapLayer.ToExternalSize(new RgSymbol(MapLayer.Map.Project, ref desc.Symbols[i]));
							break;
						case LayerType.Line:
							RetValue.Ranges[i].Pen = MapLayer.ToExternalSize(new RgPen(desc.Pens[i]));
							break;
					}
				}
				#endregion

				RetValue.LegendTitle = desc.LegendTitle;
				RetValue.LegendSubtitle = desc.LegendSubtitle;

				#region Get legend infos
				RetValue.LegendRangeStrings = new string[desc.CategoryCaptions.Length];
				for (int i = 0; i < desc.CategoryCaptions.Length; i++)
					RetValue.LegendRangeStrings[i] = desc.CategoryCaptions[i];
				#endregion

				RetValue.UseDefaultLegendText = desc.AdjustLegendAutomatically;
				RetValue.ShowLegendObjectCounts = desc.ShowLegendObjectCounts;
				RetValue.LegendColumns = desc.LegendColumns;

				return (RetValue);
			}
			catch (System.Exception e)
			{
				RegioApplication.HandleBackendException(e);
				return RadialPresentationDescription.CreateDefault();
			}
		}
		#endregion

		#region GetDefaultLegendTexts
		/// <summary>
		/// Gets the default legend text of the presentation.
		/// </summary>
		/// <param name="description">Presentation description, but only part of information is used.</param>
		/// <returns>The filled description.</returns>
		public RadialPresentationDescription GetDefaultLegendTexts(RadialPresentationDescription description)
		{
			#region Local Variables
			Column DataColumn;
			RadialRendererData RadialData;
			#endregion

			#region Input checks
			// ensure location layer is a point layer
			if (!MapLayer.Map.Project.Layers.Exist(description.LocationLayerKey))
				throw new RegioApplicationException(ExceptionReason.ParameterObjectNotFound, description.LocationLayerKey);
			if (MapLayer.Map.Project.Layers[description.LocationLayerKey].Type != LayerType.Point)
				throw new RegioApplicationException(ExceptionReason.OperationNotValidOnLayerType);

			// check column key
			DataColumn = MapLayer.Layer.Columns[description.ColumnKey];
			if (DataColumn == null)
				throw new RegioApplicationException(ExceptionReason.ParameterObjectNotFound, description.ColumnKey);

			// check range definitions
			if (description.Ranges == null || description.Ranges.Length == 0 || description.Ranges.Length > 100)
				throw new RegioApplicationException(ExceptionReason.CategoriesOutOfRange, 1, (short)100);
			#endregion

			#region Build native Radial renderer data
			RadialData = new RadialRendererData();
			RadialData.LocalMatchColumnID = -1;
			RadialData.LocationMatchColumnID = -1;
			RadialData.LocationLayerKey = description.LocationLayerKey;
			RadialData.DataColumnID = DataColumn.BackendColumn.ColumnID;
			RadialData.BoundInclusionMode = description.RangeBoundsMode.ToInterfaces();
					#region generate categories from the fixed described ranges
			RadialData.Categories = new CategoryRange[description.Ranges.Length];
			RadialData.UseAbsoluteValues = description.UseAbsoluteValues;
			for (int i = 0; i < description.Ranges.Length; i++)
			{
				RadialData.Categories[i].LowerBound = description.Ranges[i].LowValue;
				RadialData.Categories[i].UpperBound = description.Ranges[i].HighValue;
				RadialData.Categories[i].InclusionMode = description.RangeBoundsMode.ToInterfaces();
			}
					#endregion
			#endregion

			// The renderer receives the temporary data built above and returns the default legend
			// texts for those ranges.
			RadialRendererData res = (RadialRendererData)Renderer.GetParameter("LEGEND_DEFAULT_TEXTS", RadialData);

			description.LegendTitle = res.LegendTitle;
			description.LegendSubtitle = res.LegendSubtitle;
			// The caption array is assigned directly, so the description and the returned renderer
			// data share the same array.
			description.LegendRangeStrings = res.CategoryCaptions;

			return description;
		}
		#endregion

		#region CreateRanges
		/// <summary>
		/// Gets one range per value range of the specified column, taking
		/// the minimum, maximum, and value count constraints into account.
		/// </summary>
		/// <param name="LocationLayerKey">The layer containing the location (so the one owning the column referenced by <paramref name="ColumnKey"/>).</param>
		/// <param name="ColumnKey">The column to work on.</param>
		/// <param name="UseAbsoluteValues">Use absolute (unsigned) values in calculations or signed values? Usually true for non-analysis layers.</param>
		/// <param name="rcMode">Mode to determine how ranges are created.</param>
		/// <param name="rbMode">Bounds behaviour of resulting ranges.</param>
		/// <param name="rangeCount">The number of ranges to create (must be in range between 1 an 100).</param>
		/// <returns>
		/// Object containing arrays of the low and high values. Any member of type Array will be null on error.
		/// Fourth parameter will return the minimal value found in all columns, fifth the maximum.
		/// TA_MapLayer_InvalidRangeCandidates and TA_MapLayer_CategoriesOutOfRange may
		/// be thrown if this operation cannot complete because the <paramref name="rangeCount"/> is out of range
		/// and/or no or not enough valid range candidates are found.
		/// </returns>
		public CreateRangesResult CreateRanges(string LocationLayerKey, string ColumnKey, bool UseAbsoluteValues, RangeCalcMode rcMode, RangeBoundsMode rbMode, int rangeCount)
		{
			// all columns have to belong to point layers

			// Do input validation

			// ensure layer is point layer
			if (!MapLayer.Map.Project.Layers.Exist(LocationLayerKey))
				throw new RegioApplicationException(ExceptionReason.ParameterObjectNotFound, LocationLayerKey);
			if (MapLayer.Map.Project.Layers[LocationLayerKey].Type != LayerType.Point)
				throw new RegioApplicationException(ExceptionReason.OperationNotValidOnLayerType);

			Column DataColumn;

			// check column key
			DataColumn = MapLayer.Layer.Columns[ColumnKey];
			if (DataColumn == null)
				throw new RegioApplicationException(ExceptionReason.ParameterObjectNotFound, ColumnKey);

			// Build array of column descriptions to create the renderer parameter

			object[] oParams = { LocationLayerKey, -1, -1,
									DataColumn.BackendColumn.ColumnID,
									UseAbsoluteValues, rcMode.ToPartitionType(), rbMode.ToInterfaces(), rangeCount };

			GeoMarketing.Interfaces.PartitionReply res =
				(GeoMarketing.Interfaces.PartitionReply)Renderer.GetParameter("PARTITION", oParams);

			// get the result
			CreateRangesResult result = new CreateRangesResult();

			// A null reply returns a result whose arrays are still null, which is the "null on
			// error" case in the documentation.
			if (res == null)
				return result;

			// retrieve data
			result.LowValues = new decimal[res.Categories.Length];
			result.HighValues = new decimal[res.Categories.Length];
			result.MinValue = res.Minimum;
			result.MaxValue = res.Maximum;

			#region retrieve ranges
			for (int i = 0; i < res.Categories.Length; i++)
			{
				result.LowValues[i] = res.Categories[i].LowerBound;
				result.HighValues[i] = res.Categories[i].UpperBound;
			}
			#endregion

			#region retrieve counts (if provided)
			// Counts stays null when the reply has no counts or an empty count array, so callers
			// must check it before use.
			if (res.Counts != null && res.Counts.Length > 0)
			{
				result.Counts = new int[res.Counts.Length];
				// The counts are copied into a new array so the result does not share storage with
				// the reply.
				res.Counts.CopyTo(result.Counts, 0);
			}
			#endregion
			
			return result;
		}
		#endregion

		#region CountObjectsInRadialRanges
		/// <summary>
		/// Counts objects in specified radial ranges.
		/// </summary>
		/// <param name="LocationLayerKey">The layer containing the location (so the one owning the column referenced by <paramref name="ColumnKey"/>).</param>
		/// <param name="ColumnKey">The column to work on.</param>
		/// <param name="ranges">The ranges.</param>
		/// <param name="BoundsMode">The mode how ranges bounds are to be interpretated.</param>
		/// <param name="UseAbsoluteValues">The absolute values.</param>
		/// <returns>The object counts in each range.</returns>
		public int[] CountObjectsInRadialRanges(string LocationLayerKey, string ColumnKey, Range[] ranges, RangeBoundsMode BoundsMode, bool UseAbsoluteValues)
		{
			#region Input checks
			// ensure location layer is a point layer
			if (!MapLayer.Map.Project.Layers.Exist(LocationLayerKey))
				throw new RegioApplicationException(ExceptionReason.ParameterObjectNotFound, LocationLayerKey);
			if (MapLayer.Map.Project.Layers[LocationLayerKey].Type != LayerType.Point)
				throw new RegioApplicationException(ExceptionReason.OperationNotValidOnLayerType);

			// check column key
			Column DataColumn = MapLayer.Layer.Columns[ColumnKey];
			if (DataColumn == null)
				throw new RegioApplicationException(ExceptionReason.ParameterObjectNotFound, ColumnKey);

			// check range definitions
			if (ranges == null || ranges.Length == 0 || ranges.Length > 100)
				throw new RegioApplicationException(ExceptionReason.CategoriesOutOfRange, 1, (short)100);
			#endregion
			
			#region convert ranges (to interface-based) 
			// CategoryRange is filled in place by index, so it must be a value type. The bounds
			// mode is converted with ToBoundsInclusionMode here, while Initialize uses
			// ToInterfaces.
			CategoryRange[] categories = new CategoryRange[ranges.Length];
			for (int i = 0; i < ranges.Length; i++)
			{
				categories[i].LowerBound = ranges[i].LowValue;
				categories[i].UpperBound = ranges[i].HighValue;
				categories[i].InclusionMode = BoundsMode.ToBoundsInclusionMode();
			}
			#endregion

			// Build array of column descriptions to create the renderer parameter
			object[] oParams = { LocationLayerKey, -1, -1,
									DataColumn.BackendColumn.ColumnID,
									categories, UseAbsoluteValues };

			// The returned array has one count per entry in ranges, in the same order.
			return (int[])Renderer.GetParameter("PARTITION_COUNT", oParams);
		}
		#endregion

		#region CreateHistogram
		/// <summary>
		/// Gets a histogram for the specified column.
		/// </summary>
		/// <param name="LocationLayerKey">The layer containing the location (so the one owning the column referenced by <paramref name="ColumnKey"/>).</param>
		/// <param name="ColumnKey">The column to work on.</param>
		/// <param name="UseAbsoluteValues">Use absolute (unsigned) values in calculations or signed values? Usually true for non-analysis layers.</param>
		/// <param name="heights">Height array specified by client with size = desired bar height count.
		/// Receives the bar heights of the histogram.</param>
		/// <param name="minimum">Gets min value in histogram.</param>
		/// <param name="maximum">Gets max value in histogram.</param>
		public void CreateHistogram(string LocationLayerKey, string ColumnKey, bool UseAbsoluteValues, uint[] heights, out decimal minimum, out decimal maximum)
		{
			// This method checks only that the location layer exists; it does not require it to be
			// a point layer, unlike the other methods.
			Layer loc = MapLayer.Layer.Project.Layers[LocationLayerKey];
			if (loc == null)
				throw new RegioApplicationException(ExceptionReason.ParameterObjectNotFound, LocationLayerKey);

			Column DataColumn;
			DataColumn = MapLayer.Layer.Columns[ColumnKey];
			if (DataColumn == null)
				throw new RegioApplicationException(ExceptionReason.ParameterObjectNotFound, ColumnKey);

			// The column ID is taken by parsing ColumnKey, so ColumnKey must be numeric text or
			// int.Parse throws. The bar count sent to the renderer is the length of the caller's
			// array.
			SymeLor.GeoMarketing.Interfaces.HistogramReply res = (SymeLor.GeoMarketing.Interfaces.HistogramReply)Renderer.GetParameter(
				"HISTOGRAM",
				LocationLayerKey,
				int.Parse("-2147483648"),
				int.Parse("-2147483648"),
				int.Parse(ColumnKey),
				heights.Length,
				UseAbsoluteValues);

			
			// The bar heights are copied into the caller's array, so the reply must have no more
			// heights than the caller requested. Heights beyond the reply's length keep their old
			// values.
			res.Heights.CopyTo(heights, 0);
			minimum = res.Minimum;
			maximum = res.Maximum;
		}

		/// <summary>
		/// Gets a histogram for the specified column between the given bounds.
		/// </summary>
		/// <param name="LocationLayerKey">The layer containing the location (so the one owning the column referenced by <paramref name="ColumnKey"/>).</param>
		/// <param name="ColumnKey">The column to work on.</param>
		/// <param name="UseAbsoluteValues">Use absolute (unsigned) values in calculations or signed values?</param>
		/// <param name="heights">Height array specified by client with size = desired bar height count.
		/// Receives the bar heights of the histogram.</param>
		/// <param name="lowerBound">Lower bound of the first bar.</param>
		/// <param name="upperBound">Upper bound of the last bar, which holds it.</param>
		public void CreateHistogramInRange(string LocationLayerKey, string ColumnKey, bool UseAbsoluteValues, uint[] heights, decimal lowerBound, decimal upperBound)
		{
			Layer loc = MapLayer.Layer.Project.Layers[LocationLayerKey];
			if (loc == null)
				throw new RegioApplicationException(ExceptionReason.ParameterObjectNotFound, LocationLayerKey);

			Column DataColumn = MapLayer.Layer.Columns[ColumnKey];
			if (DataColumn == null)
				throw new RegioApplicationException(ExceptionReason.ParameterObjectNotFound, ColumnKey);

			int[] counts = (int[])Renderer.GetParameter("PARTITION_COUNT", LocationLayerKey, -1, -1,
				DataColumn.BackendColumn.ColumnID, MapLayer.HistogramCategories(heights.Length, lowerBound, upperBound), UseAbsoluteValues);
			for (int i = 0; i < counts.Length; i++)
				heights[i] = (uint)counts[i];
		}

		#endregion

		#region GetPointSymbolRectangle
		/// <summary>
		/// Gets the rectangle of the point symbol of the specified object.
		/// </summary>
		/// <param name="ObjectKey">Key of the object whose symbol rectangle is requested.</param>
		/// <returns>The symbol rectangle, or an empty rectangle if the layer is not a point layer.</returns>
		public RECTANGLE GetPointSymbolRectangle(int ObjectKey)
		{
			// Symbol rectangles exist only for point layers; every other layer type gets an
			// all-zero rectangle.
			if (MapLayer.Layer.Type == LayerType.Point)
			{
				SymeLor.GeoMarketing.Shared.RectF rect = (SymeLor.GeoMarketing.Shared.RectF)Renderer.GetParameter("RECTANGLE", ObjectKey, MapLayer.InternalMixin);

				return new RECTANGLE(rect);
			}
			else
				return new RECTANGLE(0,0,0,0);
		}
		#endregion
		#region Inherited Methods
		/// <summary>
		/// Only the format that carries the per-range styling counts as used for coloring: Fill for
		/// polygon layers, Pen for line layers and Symbol for point layers.
		/// </summary>
		public override bool IsFormatTypeUsedForColoring(FormatType formatType)
		{
			switch (MapLayer.Layer.Type)
			{
				case LayerType.Unknown:
					return false;
				case LayerType.Polygon:
					return formatType == FormatType.Fill;
				case LayerType.Line:
					return formatType == FormatType.Pen;
				case LayerType.Point:
					return formatType == FormatType.Symbol;
				case LayerType.Object:
					return false;
				default:
					return false;
			}
		}

		/// <summary>
		/// These formats are not set per range, so they can still be set per object: Font and Pen
		/// on polygon layers, Font on point layers.
		/// </summary>
		public override bool IsFormatTypeAssignableAsIndividualAttribute(FormatType formatType)
		{
			switch (MapLayer.Layer.Type)
			{
				case LayerType.Unknown:
					return false;
				case LayerType.Polygon:
					return formatType == FormatType.Font || formatType == FormatType.Pen;
				case LayerType.Line:
					return false;
				case LayerType.Point:
					return formatType == FormatType.Font;
				case LayerType.Object:
					return false;
				default:
					return false;
			}
		}
		#endregion

		/// <summary>
		/// True if the data column of the presentation exists in the layer.
		/// </summary>
		public bool IsColumnValid()
		{
			return MapLayer.Layer.Columns[GetDescription().ColumnKey] != null;
		}
	}
}
