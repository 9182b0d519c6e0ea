/*
 * Sets up and reads back a matched radial presentation for a map layer. The layer's rows are
 * linked through a match column to a point location layer, and the values of a data column are
 * sorted into 1 to 100 ranges, each with a symbol, pen or brush chosen by the layer's geometry.
 * Both Initialize overloads check the keys, build a RadialRendererData and pass it to the renderer
 * as its "DATA" parameter inside a backend transaction; the transaction is committed on success
 * and rolled back when either catch block runs. Both GetDescription overloads read that "DATA"
 * parameter back and turn it into an API description, so Initialize has to run before them. The
 * other methods check the same keys and query the renderer through named parameters such as
 * "PARTITION", "PARTITION_COUNT", "HISTOGRAM" and "LEGEND_DEFAULT_TEXTS".
 */
using System;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api
{
	/// <summary>
	/// The class declares no fields of its own. All settings are held by the renderer as parameters
	/// and are reached through Renderer.SetParameter and Renderer.GetParameter.
	/// </summary>
	public class MatchedRadialPresentation : Presentation
	{
		/// <summary>
		/// Internal, so only code in this assembly can create instances. The presentation type is
		/// fixed to MatchedRadial for the base class.
		/// </summary>
		internal MatchedRadialPresentation(MapLayer ml, ILayerRenderer ilr, Presentations presentations)
			: base(ml, ilr, LayerPresentationType.MatchedRadial, presentations)
		{
		}

		/// <summary>
		/// Applies the description without size staggering, so SizeStagger keeps whatever value the
		/// new RadialRendererData gives it. Each failed check throws RegioApplicationException, and
		/// the transaction is rolled back before the exception leaves the method.
		/// </summary>
		public void Initialize(MatchedRadialPresentationDescription description)
		{
			// The transaction opens before any check, so every throw below passes through the
			// catch blocks and is rolled back.
			this.MapLayer.Map.Layout.BackendMember.StartTransaction("TA_MapLayer_SetPresentation");
			try
			{
				// The location layer must exist in the project and must be a point layer; any
				// other geometry fails with OperationNotValidOnLayerType.
				if (!(this.MapLayer.Map.Project.Layers.Exist(description.LocationLayerKey)))
					throw new RegioApplicationException(ExceptionReason.NotFoundInCollection, description.LocationLayerKey);
				if (this.MapLayer.Map.Project.Layers[description.LocationLayerKey].Type != LayerType.Point)
					throw new RegioApplicationException(ExceptionReason.OperationNotValidOnLayerType);

				// The match column and the data column are looked up on this layer, and the
				// location match column on the location layer. A null lookup result is reported as
				// an unknown key.
				Column matchColumn = (Column)this.MapLayer.Layer.Columns[description.MatchColumnKey];
				if(matchColumn == null)
					throw new RegioApplicationException(ExceptionReason.NotFoundInCollection, description.MatchColumnKey);

				Column locMatchColumn = (Column)this.MapLayer.Map.Project.Layers[description.LocationLayerKey].Columns[description.LocationMatchColumnKey];
				if(locMatchColumn == null)
					throw new RegioApplicationException(ExceptionReason.NotFoundInCollection, description.LocationMatchColumnKey);
				
				Column dataColumn = (Column)this.MapLayer.Layer.Columns[description.ColumnKey];
				if(dataColumn == null)
					throw new RegioApplicationException(ExceptionReason.NotFoundInCollection, description.ColumnKey);
				
				// Accepts 1 to 100 ranges, and the exception carries those limits. For example, a
				// null array, an empty array or 101 ranges all fail here.
				if (description.Ranges == null || description.Ranges.Length == 0 || description.Ranges.Length > 100)
					throw new RegioApplicationException(ExceptionReason.Out_of_range, 1, (short)100);

				// create the appropriate backend data structure and setup rendering
				RadialRendererData data = new RadialRendererData();

				// Columns are stored by their backend IDs, not by their API keys. GetDescription
				// later turns these IDs back into key strings.
				data.LocalMatchColumnID = matchColumn.BackendColumn.ColumnID;
				data.LocationMatchColumnID = locMatchColumn.BackendColumn.ColumnID;
				data.LocationLayerKey = description.LocationLayerKey;
				data.DataColumnID = dataColumn.BackendColumn.ColumnID;
				data.UseAbsoluteValues = description.UseAbsoluteValues;
				// The bounds mode is stored once for the whole data and again on every category
				// below.
				data.BoundInclusionMode = ApiTools.ToInterfaces(description.RangeBoundsMode);

				// Categories keep the order of description.Ranges, so index i in Categories,
				// Symbols, Pens and Brushes refers to the same range.
				data.Categories = new CategoryRange[description.Ranges.Length];
				for (int i = 0; i < description.Ranges.Length; i++)
				{
					data.Categories[i].LowerBound = description.Ranges[i].LowValue;
					data.Categories[i].UpperBound = description.Ranges[i].HighValue;
					data.Categories[i].InclusionMode = ApiTools.ToInterfaces(description.RangeBoundsMode);
				}

				// Only the style array that matches this layer's geometry is created; the other
				// two are not set. A range whose Symbol is null leaves its slot at the array's
				// default value.
				if (this.MapLayer.Layer.Type == LayerType.Point)
				{
					data.Symbols = new SymbolDescription[description.Ranges.Length];
					for (int i = 0; i < description.Ranges.Length; i++)
					{
						// Each symbol goes through ToInternalSize to convert its size for the
						// backend before its internal form is stored.
						if (description.Ranges[i].Symbol != null)
							data.Symbols[i] = this.MapLayer.ToInternalSize(description.Ranges[i].Symbol).InternalSymbol;
					}
				}

				if (this.MapLayer.Layer.Type == LayerType.Line)
				{
					data.Pens = new PenDescription[description.Ranges.Length];
					for (int i = 0; i < description.Ranges.Length; i++)
					{
						// Pens are size-converted the same way as symbols.
						if (description.Ranges[i].Pen != null)
							data.Pens[i] = this.MapLayer.ToInternalSize(description.Ranges[i].Pen).InternalPen;
					}
				}

				if (this.MapLayer.Layer.Type == LayerType.Polygon)
				{
					data.Brushes = new BrushDescription[description.Ranges.Length];
					for (int i = 0; i < description.Ranges.Length; i++)
					{
						// Brushes are stored as their internal form with no size conversion,
						// unlike symbols and pens.
						if (description.Ranges[i].Brush != null)
							data.Brushes[i] = description.Ranges[i].Brush.InternalBrush;
					}
				}

				data.LegendTitle = description.LegendTitle;
				data.LegendSubtitle = description.LegendSubtitle;
				// Captions are copied only when given; if LegendRangeStrings is null,
				// CategoryCaptions keeps the new data's value. The number of captions is not tied
				// to the number of ranges.
				if (description.LegendRangeStrings != null)
				{
					data.CategoryCaptions = new string[description.LegendRangeStrings.Length];
					for (int i = 0; i < description.LegendRangeStrings.Length; i++)
					{
						data.CategoryCaptions[i] = description.LegendRangeStrings[i];
					}
				}
				// UseDefaultLegendText is stored as AdjustLegendAutomatically, and GetDescription
				// maps it back the same way.
				data.AdjustLegendAutomatically = description.UseDefaultLegendText;
				data.ShowLegendObjectCounts = description.ShowLegendObjectCounts;
				data.LegendColumns = description.LegendColumns;

				// pass the rendering parameters to the renderer
				Renderer.SetParameter("DATA", data);
				// The commit comes only after SetParameter has returned, so a failing SetParameter
				// is rolled back as well.
				this.MapLayer.Map.Layout.BackendMember.CommitTransaction();
			}
			catch (RegioApplicationException e)
			{
				// Check failures are thrown on to the caller after the rollback.
				this.MapLayer.Map.Layout.BackendMember.RollbackTransaction();
				throw e;
			}
			catch (Exception e)
			{
				// Any other exception is rolled back and passed to HandleBackendException. Whether
				// the caller then sees an exception depends on that handler.
				this.MapLayer.Map.Layout.BackendMember.RollbackTransaction();
				RegioApplication.HandleBackendException(e);
			}

		}

		/// <summary>
		/// Takes the same steps as the first overload and also stores a size stagger built from
		/// attributeSizeInfo. attributeSizeInfo is used without a null check.
		/// </summary>
		public void Initialize(MatchedRadialPresentationDescription description, AttributeSizingInfo attributeSizeInfo)
		{
			// The transaction covers the checks and the size conversion, so a failure in either is
			// rolled back.
			this.MapLayer.Map.Layout.BackendMember.StartTransaction("TA_MapLayer_SetPresentation");
			try
			{
				if (!(this.MapLayer.Map.Project.Layers.Exist(description.LocationLayerKey)))
					throw new RegioApplicationException(ExceptionReason.NotFoundInCollection, description.LocationLayerKey);
				if (this.MapLayer.Map.Project.Layers[description.LocationLayerKey].Type != LayerType.Point)
					throw new RegioApplicationException(ExceptionReason.OperationNotValidOnLayerType);

				Column matchColumn = (Column)this.MapLayer.Layer.Columns[description.MatchColumnKey];
				if(matchColumn == null)
					throw new RegioApplicationException(ExceptionReason.NotFoundInCollection, description.MatchColumnKey);

				Column locMatchColumn = (Column)this.MapLayer.Map.Project.Layers[description.LocationLayerKey].Columns[description.LocationMatchColumnKey];
				if(locMatchColumn == null)
					throw new RegioApplicationException(ExceptionReason.NotFoundInCollection, description.LocationMatchColumnKey);
				
				Column dataColumn = (Column)this.MapLayer.Layer.Columns[description.ColumnKey];
				if(dataColumn == null)
					throw new RegioApplicationException(ExceptionReason.NotFoundInCollection, description.ColumnKey);
				
				// Uses the same limit of 1 to 100 ranges as the first overload.
				if (description.Ranges == null || description.Ranges.Length == 0 || description.Ranges.Length > 100)
					throw new RegioApplicationException(ExceptionReason.Out_of_range, 1, (short)100);

				// create the appropriate backend data structure and setup rendering
				RadialRendererData data = new RadialRendererData();

				data.LocalMatchColumnID = matchColumn.BackendColumn.ColumnID;
				data.LocationMatchColumnID = locMatchColumn.BackendColumn.ColumnID;
				data.LocationLayerKey = description.LocationLayerKey;
				data.DataColumnID = dataColumn.BackendColumn.ColumnID;
				data.UseAbsoluteValues = description.UseAbsoluteValues;
				data.BoundInclusionMode = ApiTools.ToInterfaces(description.RangeBoundsMode);

				data.Categories = new CategoryRange[description.Ranges.Length];
				for (int i = 0; i < description.Ranges.Length; i++)
				{
					data.Categories[i].LowerBound = description.Ranges[i].LowValue;
					data.Categories[i].UpperBound = description.Ranges[i].HighValue;
					data.Categories[i].InclusionMode = ApiTools.ToInterfaces(description.RangeBoundsMode);
				}

				if (this.MapLayer.Layer.Type == LayerType.Point)
				{
					data.Symbols = new SymbolDescription[description.Ranges.Length];
					for (int i = 0; i < description.Ranges.Length; i++)
					{
						if (description.Ranges[i].Symbol != null)
							data.Symbols[i] = this.MapLayer.ToInternalSize(description.Ranges[i].Symbol).InternalSymbol;
					}
				}

				if (this.MapLayer.Layer.Type == LayerType.Line)
				{
					data.Pens = new PenDescription[description.Ranges.Length];
					for (int i = 0; i < description.Ranges.Length; i++)
					{
						if (description.Ranges[i].Pen != null)
							data.Pens[i] = this.MapLayer.ToInternalSize(description.Ranges[i].Pen).InternalPen;
					}
				}

				if (this.MapLayer.Layer.Type == LayerType.Polygon)
				{
					data.Brushes = new BrushDescription[description.Ranges.Length];
					for (int i = 0; i < description.Ranges.Length; i++)
					{
						if (description.Ranges[i].Brush != null)
							data.Brushes[i] = description.Ranges[i].Brush.InternalBrush;
					}
				}

				// The mode is mapped with ApiTools.ToInterfaces. FromScale and ToScale become the
				// first and last sizes through ToInternalSize, which is also given the layer's
				// HasConstantSymbols.
				data.SizeStagger.Type = ApiTools.ToInterfaces(attributeSizeInfo.Mode);
				data.SizeStagger.FirstSize = this.MapLayer.ToInternalSize(attributeSizeInfo.FromScale, this.MapLayer.HasConstantSymbols);
				data.SizeStagger.LastSize = this.MapLayer.ToInternalSize(attributeSizeInfo.ToScale, this.MapLayer.HasConstantSymbols);

				// The legend settings are stored exactly as in the first overload.
				data.LegendTitle = description.LegendTitle;
				data.LegendSubtitle = description.LegendSubtitle;
				if (description.LegendRangeStrings != null)
				{
					data.CategoryCaptions = new string[description.LegendRangeStrings.Length];
					for (int i = 0; i < description.LegendRangeStrings.Length; i++)
					{
						data.CategoryCaptions[i] = description.LegendRangeStrings[i];
					}
				}
				data.AdjustLegendAutomatically = description.UseDefaultLegendText;
				data.ShowLegendObjectCounts = description.ShowLegendObjectCounts;
				data.LegendColumns = description.LegendColumns;

				// pass the rendering parameters to the renderer
				Renderer.SetParameter("DATA", data);
				this.MapLayer.Map.Layout.BackendMember.CommitTransaction();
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

		}

		/// <summary>
		/// Returns the current range presentation description
		/// </summary>
		public MatchedRadialPresentationDescription GetDescription()
		{
			// Starts from CreateDefault, so members that are not read back keep their defaults. If
			// any step throws, the exception goes to HandleBackendException, and if that handler
			// returns, a fresh default description is returned.
			try
			{
				MatchedRadialPresentationDescription description = MatchedRadialPresentationDescription.CreateDefault();

				RadialRendererData backendData = (RadialRendererData)Renderer.GetParameter("DATA");
				// A negative backend ID becomes the string of int.MinValue, "-2147483648", rather
				// than "-1"; an ID of 7 becomes "7".
				description.MatchColumnKey = (backendData.LocalMatchColumnID >= 0 ? backendData.LocalMatchColumnID.ToString() : int.MinValue.ToString());
				description.LocationMatchColumnKey = (backendData.LocationMatchColumnID >= 0 ? backendData.LocationMatchColumnID.ToString() : int.MinValue.ToString());
				description.LocationLayerKey = backendData.LocationLayerKey;
				description.ColumnKey = (backendData.DataColumnID >= 0 ? backendData.DataColumnID.ToString() : int.MinValue.ToString());
				description.UseAbsoluteValues = backendData.UseAbsoluteValues;
				description.RangeBoundsMode = ApiTools.ToApi(backendData.BoundInclusionMode);

				// Builds one Range per stored category. The style is read from the array that
				// matches the layer type, which is the array Initialize filled for that geometry.
				description.Ranges = new Range[backendData.Categories.Length];
				
				for (int i = 0; i < backendData.Categories.Length; i++)
				{
					description.Ranges[i] = new Range();

					description.Ranges[i].LowValue = backendData.Categories[i].LowerBound;
					description.Ranges[i].HighValue = backendData.Categories[i].UpperBound;
					switch (this.MapLayer.Layer.Type)
					{
						case LayerType.Polygon:
						{
							description.Ranges[i].Brush = new RgBrush(backendData.Brushes[i]); break;
						}
						case LayerType.Point:
						{
							// The symbol is passed by ref together with the project. Symbols and
							// pens are converted back with ToExternalSize, while brushes are
							// wrapped as they are.
							description.Ranges[i].Symbol = this.MapLayer.ToExternalSize(new RgSymbol(this.MapLayer.Map.Project, ref backendData.Symbols[i]));
							break;
						}
						case LayerType.Line:
						{
							description.Ranges[i].Pen = this.MapLayer.ToExternalSize(new RgPen(backendData.Pens[i])); break;
						}
					}
				}
				description.LegendTitle = backendData.LegendTitle;
				description.LegendSubtitle = backendData.LegendSubtitle;
				// The captions are copied one by one into a new array, so the description does not
				// share the backend array.
				description.LegendRangeStrings = new string[backendData.CategoryCaptions.Length];
				for (int i = 0; i < backendData.CategoryCaptions.Length; i++)
				{
					description.LegendRangeStrings[i] = backendData.CategoryCaptions[i];
				}
				description.UseDefaultLegendText = backendData.AdjustLegendAutomatically;
				description.ShowLegendObjectCounts = backendData.ShowLegendObjectCounts;
				description.LegendColumns = backendData.LegendColumns;
				// The three legend fonts are set to new RgFont objects rather than read from the
				// backend data.
				description.LegendTitleFont = new RgFont();
				description.LegendSubtitleFont = new RgFont();
				description.LegendRangeStringsFont = new RgFont();

				return description;
			}
			catch (Exception e)
			{
				RegioApplication.HandleBackendException(e);
				return MatchedRadialPresentationDescription.CreateDefault();
			}
		}

		/// <summary>
		/// Does the same as GetDescription and also returns the stored size stagger through
		/// sizingInfo. Unlike the other overload, it leaves the legend fonts as CreateDefault sets
		/// them.
		/// </summary>
		public MatchedRadialPresentationDescription GetDescription(out AttributeSizingInfo sizingInfo)
		{
			// sizingInfo is set before the try, so the out parameter has a value even when the
			// backend call fails.
			sizingInfo = new AttributeSizingInfo();
			try
			{
				MatchedRadialPresentationDescription description = MatchedRadialPresentationDescription.CreateDefault();

				RadialRendererData backendData = (RadialRendererData)Renderer.GetParameter("DATA");
				// sizingInfo is replaced early, so an exception further down still leaves this
				// value for the caller.
				sizingInfo = new AttributeSizingInfo(backendData.SizeStagger);
				// Negative IDs map to the int.MinValue string here too, e.g. -1 becomes
				// "-2147483648".
				description.MatchColumnKey = (backendData.LocalMatchColumnID >= 0 ? backendData.LocalMatchColumnID.ToString() : int.MinValue.ToString());
				description.LocationMatchColumnKey = (backendData.LocationMatchColumnID >= 0 ? backendData.LocationMatchColumnID.ToString() : int.MinValue.ToString());
				description.LocationLayerKey = backendData.LocationLayerKey;
				description.ColumnKey = (backendData.DataColumnID >= 0 ? backendData.DataColumnID.ToString() : int.MinValue.ToString());
				description.UseAbsoluteValues = backendData.UseAbsoluteValues;
				description.RangeBoundsMode = ApiTools.ToApi(backendData.BoundInclusionMode);

				description.Ranges = new Range[backendData.Categories.Length];

				for (int i = 0; i < backendData.Categories.Length; i++)
				{
					description.Ranges[i] = new Range();

					description.Ranges[i].LowValue = backendData.Categories[i].LowerBound;
					description.Ranges[i].HighValue = backendData.Categories[i].UpperBound;
					switch (this.MapLayer.Layer.Type)
					{
						case LayerType.Polygon:
							{
								description.Ranges[i].Brush = new RgBrush(backendData.Brushes[i]); break;
							}
						case LayerType.Point:
							{
								description.Ranges[i].Symbol = this.MapLayer.ToExternalSize(new RgSymbol(this.MapLayer.Map.Project, ref backendData.Symbols[i]));
								break;
							}
						case LayerType.Line:
							{
								description.Ranges[i].Pen = this.MapLayer.ToExternalSize(new RgPen(backendData.Pens[i])); break;
							}
					}
				}
				description.LegendTitle = backendData.LegendTitle;
				description.LegendSubtitle = backendData.LegendSubtitle;
				description.LegendRangeStrings = new string[backendData.CategoryCaptions.Length];
				for (int i = 0; i < backendData.CategoryCaptions.Length; i++)
				{
					description.LegendRangeStrings[i] = backendData.CategoryCaptions[i];
				}
				description.UseDefaultLegendText = backendData.AdjustLegendAutomatically;
				description.ShowLegendObjectCounts = backendData.ShowLegendObjectCounts;
				description.LegendColumns = backendData.LegendColumns;
				return description;
			}
			catch (Exception e)
			{
				RegioApplication.HandleBackendException(e);
				return MatchedRadialPresentationDescription.CreateDefault();
			}
		}

		/// <summary>
		/// Asks the renderer for the default legend title, subtitle and captions for the given
		/// ranges. It writes them into the passed description and returns that same object. The
		/// checks match Initialize, but there is no transaction or catch, so every exception
		/// reaches the caller directly.
		/// </summary>
		public MatchedRadialPresentationDescription GetDefaultLegendTexts(MatchedRadialPresentationDescription description)
		{
			if (!(this.MapLayer.Map.Project.Layers.Exist(description.LocationLayerKey)))
				throw new RegioApplicationException(ExceptionReason.NotFoundInCollection, description.LocationLayerKey);
			if (this.MapLayer.Map.Project.Layers[description.LocationLayerKey].Type != LayerType.Point)
				throw new RegioApplicationException(ExceptionReason.OperationNotValidOnLayerType);

			Column matchColumn = (Column)this.MapLayer.Layer.Columns[description.MatchColumnKey];
			if (matchColumn == null)
				throw new RegioApplicationException(ExceptionReason.NotFoundInCollection, description.MatchColumnKey);

			Column locMatchColumn = (Column)this.MapLayer.Map.Project.Layers[description.LocationLayerKey].Columns[description.LocationMatchColumnKey];
			if (locMatchColumn == null)
				throw new RegioApplicationException(ExceptionReason.NotFoundInCollection, description.LocationMatchColumnKey);

			Column dataColumn = (Column)this.MapLayer.Layer.Columns[description.ColumnKey];
			if (dataColumn == null)
				throw new RegioApplicationException(ExceptionReason.NotFoundInCollection, description.ColumnKey);

			if (description.Ranges == null || description.Ranges.Length == 0 || description.Ranges.Length > 100)
				throw new RegioApplicationException(ExceptionReason.Out_of_range, 1, (short)100);

			// create the appropriate backend data structure and setup rendering
			RadialRendererData data = new RadialRendererData();

			// Only the columns, bounds mode, absolute-values flag and categories are sent; styles
			// and legend settings are not part of this query.
			data.LocalMatchColumnID = matchColumn.BackendColumn.ColumnID;
			data.LocationMatchColumnID = locMatchColumn.BackendColumn.ColumnID;
			data.LocationLayerKey = description.LocationLayerKey;
			data.DataColumnID = dataColumn.BackendColumn.ColumnID;
			data.BoundInclusionMode = ApiTools.ToInterfaces(description.RangeBoundsMode);
			data.UseAbsoluteValues = description.UseAbsoluteValues;
			data.Categories = new CategoryRange[description.Ranges.Length];

			for (int i = 0; i < description.Ranges.Length; i++)
			{
				data.Categories[i].LowerBound = description.Ranges[i].LowValue;
                data.Categories[i].UpperBound = description.Ranges[i].HighValue;
				data.Categories[i].InclusionMode = ApiTools.ToInterfaces(description.RangeBoundsMode);
			}

			// The data built here is passed with the query and is not stored as the presentation's
			// "DATA".
			RadialRendererData backendData = (RadialRendererData)Renderer.GetParameter("LEGEND_DEFAULT_TEXTS", data);
			description.LegendTitle = backendData.LegendTitle;
			description.LegendSubtitle = backendData.LegendSubtitle;
			// The caption array is assigned directly, so the description holds the array the
			// renderer returned.
			description.LegendRangeStrings = backendData.CategoryCaptions;

			return description;
		}

		/// <summary>
		/// Asks the renderer to split the data column into rangeCount ranges using the given
		/// calculation mode and bounds mode. rangeCount is passed on without the 1 to 100 check
		/// that Initialize applies.
		/// </summary>
		public CreateRangesResult CreateRanges(
			string LocationLayerKey,
			string MatchColumnKey, string LocationMatchColumnKey,
			string ColumnKey, bool UseAbsoluteValues,
			RangeCalcMode rcMode, RangeBoundsMode rbMode, int rangeCount)
		{
			if (!(this.MapLayer.Map.Project.Layers.Exist(LocationLayerKey)))
				throw new RegioApplicationException(ExceptionReason.NotFoundInCollection, LocationLayerKey);
			if (this.MapLayer.Map.Project.Layers[LocationLayerKey].Type != LayerType.Point)
				throw new RegioApplicationException(ExceptionReason.OperationNotValidOnLayerType);

			Column matchColumn = (Column)this.MapLayer.Layer.Columns[MatchColumnKey];
			if (matchColumn == null)
				throw new RegioApplicationException(ExceptionReason.NotFoundInCollection, MatchColumnKey);

			Column locMatchColumn = (Column)this.MapLayer.Map.Project.Layers[LocationLayerKey].Columns[LocationMatchColumnKey];
			if (locMatchColumn == null)
				throw new RegioApplicationException(ExceptionReason.NotFoundInCollection, LocationMatchColumnKey);

			Column dataColumn = (Column)this.MapLayer.Layer.Columns[ColumnKey];
			if (dataColumn == null)
				throw new RegioApplicationException(ExceptionReason.NotFoundInCollection, ColumnKey);

			// The eight parameters go in a fixed order: location layer key, match column ID,
			// location match column ID, data column ID, absolute flag, partition type, inclusion
			// mode and count. "PARTITION" reads them by this position.
			object[] parameters = new object[8];
			parameters[0] = LocationLayerKey;
			parameters[1] = matchColumn.BackendColumn.ColumnID;
			parameters[2] = locMatchColumn.BackendColumn.ColumnID;
			parameters[3] = dataColumn.BackendColumn.ColumnID;
			parameters[4] = UseAbsoluteValues;
			parameters[5] = ApiTools.ToPartitionType(rcMode);
			parameters[6] = ApiTools.ToInterfaces(rbMode);
			parameters[7] = rangeCount;
			PartitionReply result = (PartitionReply)Renderer.GetParameter("PARTITION", parameters);

			CreateRangesResult toReturn = new CreateRangesResult();

			// A null reply returns an empty CreateRangesResult whose arrays are left unset.
			if (result == null)
				return toReturn;
			// Low and high values are split into two parallel arrays of equal length, one entry
			// per category; for example, 5 categories give 5 low and 5 high values.
			toReturn.LowValues = new decimal[result.Categories.Length];
			toReturn.HighValues = new decimal[result.Categories.Length];
			toReturn.MinValue = result.Minimum;
			toReturn.MaxValue = result.Maximum;
			for (int i = 0; i < result.Categories.Length; i++)
			{
				toReturn.LowValues[i] = result.Categories[i].LowerBound;
				toReturn.HighValues[i] = result.Categories[i].UpperBound;
			}

			// Counts are copied only when present and non-empty; otherwise toReturn.Counts keeps
			// its default.
			if (result.Counts != null && result.Counts.Length > 0)
			{
				toReturn.Counts = new int[result.Counts.Length];
				result.Counts.CopyTo(toReturn.Counts, 0);
			}

			return toReturn;
		}

		/// <summary>
		/// Returns how many objects fall into each given range, as counted by "PARTITION_COUNT".
		/// The location layer checks run before the try, and the catch only rethrows, so every
		/// exception reaches the caller.
		/// </summary>
		public int[] CountObjectsInRadialRanges(
					string LocationLayerKey, 
					string MatchColumnKey, string LocationMatchColumnKey,
					string ColumnKey, Range[] ranges, RangeBoundsMode BoundsMode, bool UseAbsoluteValues)
		{
			if (!(this.MapLayer.Map.Project.Layers.Exist(LocationLayerKey)))
				throw new RegioApplicationException(ExceptionReason.NotFoundInCollection, LocationLayerKey);
			if (this.MapLayer.Map.Project.Layers[LocationLayerKey].Type != LayerType.Point)
				throw new RegioApplicationException(ExceptionReason.OperationNotValidOnLayerType);

			try
			{
				Column matchColumn = (Column)this.MapLayer.Layer.Columns[MatchColumnKey];
				if (matchColumn == null)
					throw new RegioApplicationException(ExceptionReason.NotFoundInCollection, MatchColumnKey);

				Column locMatchColumn = (Column)this.MapLayer.Map.Project.Layers[LocationLayerKey].Columns[LocationMatchColumnKey];
				if (locMatchColumn == null)
					throw new RegioApplicationException(ExceptionReason.NotFoundInCollection, LocationMatchColumnKey);

				Column dataColumn = (Column)this.MapLayer.Layer.Columns[ColumnKey];
				if (dataColumn == null)
					throw new RegioApplicationException(ExceptionReason.NotFoundInCollection, ColumnKey);

				// Uses the same limit of 1 to 100 ranges as Initialize; an empty array fails here.
				if (ranges == null || ranges.Length <= 0 || ranges.Length > 100)
					throw new RegioApplicationException(ExceptionReason.Out_of_range, 1, (short)100);

				CategoryRange[] beRanges = new CategoryRange[ranges.Length];
				for (int i = 0; i < ranges.Length; i++)
				{
					beRanges[i].LowerBound = ranges[i].LowValue;
                    beRanges[i].UpperBound = ranges[i].HighValue;
					// Every range gets the same inclusion mode, converted from BoundsMode.
					beRanges[i].InclusionMode = ApiTools.ToBoundsInclusionMode(BoundsMode);
				}

				// The six parameters go in a fixed order: location layer key, the three column
				// IDs, the ranges and the absolute-values flag.
				object[] parameters = new object[6];
				parameters[0] = LocationLayerKey;
				parameters[1] = matchColumn.BackendColumn.ColumnID;
				parameters[2] = locMatchColumn.BackendColumn.ColumnID;
				parameters[3] = dataColumn.BackendColumn.ColumnID;
                parameters[4] = beRanges;
				parameters[5] = UseAbsoluteValues;
				int[] toReturn = (int[])Renderer.GetParameter("PARTITION_COUNT", parameters);

				return toReturn;
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Fills heights with histogram bar heights over the data column and returns the value span
		/// through minimum and maximum. The number of bars is heights.Length, so a 20-element array
		/// asks for 20 bars.
		/// </summary>
		public void CreateHistogram(
			string LocationLayerKey,
			string MatchColumnKey, 
			string LocationColumnKey,
			string ColumnKey, 
			bool UseAbsoluteValues,
			uint[] heights, out decimal minimum, out decimal maximum)
		{
			// The location layer is found through the indexer, and a null result is reported as an
			// unknown key.
			Layer ml = this.MapLayer.Layer.Project.Layers[LocationLayerKey];
			if (ml == null)
				throw new RegioApplicationException(ExceptionReason.NotFoundInCollection, LocationLayerKey);

			// The three lookups reuse one variable and only check that each column exists. The
			// query below is sent the keys parsed with int.Parse, which throws FormatException for
			// a non-numeric key.
			Column dataColumn = (Column)this.MapLayer.Layer.Columns[MatchColumnKey];
			if (dataColumn == null)
				throw new RegioApplicationException(ExceptionReason.NotFoundInCollection, MatchColumnKey);
			dataColumn = (Column)ml.Columns[LocationColumnKey];
			if (dataColumn == null)
				throw new RegioApplicationException(ExceptionReason.NotFoundInCollection, LocationColumnKey);
			dataColumn = (Column)this.MapLayer.Layer.Columns[ColumnKey];
			if (dataColumn == null)
				throw new RegioApplicationException(ExceptionReason.NotFoundInCollection, ColumnKey);

			HistogramReply reply = (HistogramReply)Renderer.GetParameter("HISTOGRAM", 
				LocationLayerKey, int.Parse(MatchColumnKey), 
				int.Parse(LocationColumnKey), int.Parse(ColumnKey),
				heights.Length, UseAbsoluteValues);
			// Array.CopyTo writes from index 0 and throws if heights is shorter than
			// reply.Heights.
			reply.Heights.CopyTo(heights, 0);
			minimum = reply.Minimum;
			maximum = reply.Maximum;
		}

		/// <summary>
		/// Fills the caller's heights array with the counts of the values between the given bounds,
		/// in as many equal steps as the array is long.
		/// </summary>
		public void CreateHistogramInRange(
			string LocationLayerKey,
			string MatchColumnKey, 
			string LocationColumnKey,
			string ColumnKey, 
			bool UseAbsoluteValues,
			uint[] heights, decimal lowerBound, decimal upperBound)
		{
			Layer ml = this.MapLayer.Layer.Project.Layers[LocationLayerKey];
			if (ml == null)
				throw new RegioApplicationException(ExceptionReason.NotFoundInCollection, LocationLayerKey);

			// These lookups keep their columns because their backend IDs are sent with the query
			// below.
			Column matchColumn = (Column)this.MapLayer.Layer.Columns[MatchColumnKey];
			if (matchColumn == null)
				throw new RegioApplicationException(ExceptionReason.NotFoundInCollection, MatchColumnKey);
			Column locMatchColumn = (Column)ml.Columns[LocationColumnKey];
			if (locMatchColumn == null)
				throw new RegioApplicationException(ExceptionReason.NotFoundInCollection, LocationColumnKey);
			Column dataColumn = (Column)this.MapLayer.Layer.Columns[ColumnKey];
			if (dataColumn == null)
				throw new RegioApplicationException(ExceptionReason.NotFoundInCollection, ColumnKey);

			// MapLayer.HistogramCategories builds heights.Length categories between lowerBound and
			// upperBound. The count per category becomes the bar height, with the arguments passed
			// one by one rather than in an object array.
			int[] counts = (int[])Renderer.GetParameter("PARTITION_COUNT", 
				LocationLayerKey, matchColumn.BackendColumn.ColumnID, 
				locMatchColumn.BackendColumn.ColumnID, dataColumn.BackendColumn.ColumnID,
				MapLayer.HistogramCategories(heights.Length, lowerBound, upperBound), UseAbsoluteValues);
			// Each int count is cast to uint. The loop runs over counts.Length, so heights must be
			// at least that long.
			for (int i = 0; i < counts.Length; i++)
				heights[i] = (uint)counts[i];
		}

		/// <summary>
		/// Asks the renderer for the rectangle of the symbol drawn for ObjectKey, also passing the
		/// layer's InternalMixin. For any layer that is not a point layer, it returns a 0,0,0,0
		/// rectangle without a query.
		/// </summary>
		public SymeLor.GeoMarketing.Shared.RECTANGLE GetPointSymbolRectangle(int ObjectKey)
		{
			if (this.MapLayer.Layer.Type == LayerType.Point)
			{
				RectF result = (RectF)Renderer.GetParameter("RECTANGLE", ObjectKey, this.MapLayer.InternalMixin);
				return new SymeLor.GeoMarketing.Shared.RECTANGLE(result);
			}
			else
				return new RECTANGLE(0,0,0,0);
		}

		/// <summary>
		/// Polygon layers are colored through their fill, point layers through their symbol and
		/// line layers through their pen.
		/// </summary>
		public override bool IsFormatTypeUsedForColoring(FormatType formatType)
		{
			switch (this.MapLayer.Layer.Type)
			{
				case LayerType.Polygon:
					return formatType == FormatType.Fill;
				case LayerType.Point:
					return formatType == FormatType.Symbol;
				case LayerType.Line:
					return formatType == FormatType.Pen;
				// Any other layer type returns false.
				default:
					return false;
			}
		}

		/// <summary>
		/// Polygon layers accept fonts and pens as individual attributes, and point layers accept
		/// only fonts. Line layers and every other type return false.
		/// </summary>
		public override bool IsFormatTypeAssignableAsIndividualAttribute(FormatType formatType)
		{
			switch (this.MapLayer.Layer.Type)
			{
				case LayerType.Polygon:
					return formatType == FormatType.Font || formatType == FormatType.Pen;
				case LayerType.Point:
					return formatType == FormatType.Font;
				default:
					return false;
			}
		}

		/// <summary>
		/// True if the match column and the data column of the presentation exist in the layer.
		/// </summary>
		public bool ColumnsValid()
		{
			// Reads the stored description, so "DATA" must have been set. The keys checked are the
			// ID strings GetDescription builds, such as "-2147483648" for a negative ID.
			MatchedRadialPresentationDescription description = GetDescription();
			return this.MapLayer.Layer.Columns[description.MatchColumnKey] != null && this.MapLayer.Layer.Columns[description.ColumnKey] != null;
		}

		/// <summary>
		/// True if the location layer of the presentation exists and holds its location match column.
		/// </summary>
		public bool IsLocationMatchColumnValid()
		{
			// The location match column is checked on the location layer, and a null layer lookup
			// gives false.
			MatchedRadialPresentationDescription description = GetDescription();
			Layer locationLayer = this.MapLayer.Map.Project.Layers[description.LocationLayerKey];
			return locationLayer != null && locationLayer.Columns[description.LocationMatchColumnKey] != null;
		}
	}
}
