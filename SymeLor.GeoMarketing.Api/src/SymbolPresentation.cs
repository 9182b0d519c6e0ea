using System;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using System.Drawing;

namespace SymeLor.GeoMarketing.Api
{
	/// <summary>
	/// This object encapsulates the instance of a SymeLor.GeoMarketing backend <see cref="ILayerRenderer"/>
	/// which is currently active for a certain <see cref="MapLayer"/> object.
	/// Switching between different <see cref="LayerPresentationType"/>s (Symbol or Characteristics) and rendering techniques
	/// works by activating/deactivating different implementations of <see cref="ILayerRenderer"/>
	/// behind this object.
	/// </summary>
	public class SymbolPresentation : Presentation
	{
		/// <summary>
		/// ctor
		/// </summary>
		/// <param name="ml">the containing map layer, where this object belongs to </param>
		/// <param name="ilr">the backend Renderer that this object will encapsulate</param>
		/// <param name="presentations">owning presentations container</param>
		internal SymbolPresentation(MapLayer ml, ILayerRenderer ilr, Presentations presentations)
			: base(ml, ilr, LayerPresentationType.Symbol, presentations)
		{ }

		/// <summary>
		/// (Re-)Initializes a presentation using the SymeLor.GeoMarketing backend's
		///  InternalCategoryBasedPresentation implementation. This implementation will be pushed down
		/// behind the API object via its <see cref="ILayerRenderer"/> interface.
		/// </summary>
		/// <param name="description"> Requires a well-defined SimplePresentationDescription parameter object
		/// to build the presentation. The members of this parameter represent the options of this type
		/// of presentation, that can thus be steered by the application.</param>
		/// <exception cref="RegioApplicationException">
		/// Throws a RegioApplicationException with ExceptionReason = ArgumentInvalid, if a columnkey string is given, 
		/// which cannot be converted to an integer first, and if the Range array of the simple description parameter
		/// does not fulfill valid specifications. Throws a RegioApplicationException with ExceptionReason = UnknownColumn,
		/// if there is no column with the given key to be found on the parent map layer.
		/// </exception>
		public void Initialize(SimplePresentationDescription description)
		{
			MapLayer.Map.Layout.BackendMember.StartTransaction("TA_MapLayer_SetPresentation");
			try
			{
				Column col;
				col = MapLayer.Layer.Columns[description.ColumnKey];
				if (col == null)
					throw new RegioApplicationException(ExceptionReason.UnknownColumn, description.ColumnKey);

				// Between 1 and 100 ranges are allowed. A null list, an empty list or more than
				// 100 ranges are all rejected with the same ListIndexOutOfBounds error carrying
				// the limits 1 and 100.
				if (description.Ranges == null || description.Ranges.Length == 0 || description.Ranges.Length > 100)
				{
					// 100 in ist eine entsprechende Definition als Konstante in einem Backend-Header und derzeit nur mit namen und zahl ausgedrueckt
					throw new RegioApplicationException(ExceptionReason.ListIndexOutOfBounds, 1, (short)100);
				}

				CategoryRendererData crd = new CategoryRendererData();
				crd.ColumnID = col.BackendColumn.ColumnID;
				crd.BoundInclusionMode = description.RangeBoundsMode.ToInterfaces();
				// Each range takes the description-wide bound mode. Per-range inclusion modes are
				// not read from the description.
				crd.Categories = new CategoryRange[description.Ranges.Length];
				// The category entries are written in place, with no constructor call per element,
				// so CategoryRange has to be a value type for these writes to stick.
				for (int i = 0; i < description.Ranges.Length; i++)
				{
					crd.Categories[i].LowerBound = description.Ranges[i].LowValue;
					crd.Categories[i].UpperBound = description.Ranges[i].HighValue;
					crd.Categories[i].InclusionMode = description.RangeBoundsMode.ToInterfaces();
				}
				// The symbols array always has one slot per range, so it lines up with Categories.
				// A range without a symbol leaves its slot null.
				crd.Symbols = new SymbolDescription[description.Ranges.Length];
				for (int i = 0; i < description.Ranges.Length; i++)
				{
					if (description.Ranges[i].Symbol != null)
						// rescaling on missing graphic set members occurs at get-property, not here
						crd.Symbols[i] = MapLayer.ToInternalSize(description.Ranges[i].Symbol).InternalSymbol;
				}
				crd.DrawObjects = description.DrawObjectOutlines;
				crd.DrawTransparent = description.DrawTransparent;
				crd.LegendTitle = description.LegendTitle;
				crd.LegendSubtitle = description.LegendSubtitle;
				// Captions are copied only when given. Their count is not checked against the
				// range count.
				if (description.LegendRangeStrings != null)
				{
					crd.CategoryCaptions = new string[description.LegendRangeStrings.Length];
					for (int i = 0; i < description.LegendRangeStrings.Length; i++)
					{
						crd.CategoryCaptions[i] = description.LegendRangeStrings[i];
					}
				}
				crd.AdjustLegendAutomatically = description.UseDefaultLegendText;
				crd.ShowLegendObjectCounts = description.ShowLegendObjectCounts;
				crd.LegendColumns = description.LegendColumns;

				// legend fonts - will be filled if already specified, or remain default values if not
				if (description.LegendTitleFont == null)
				{
					description.LegendTitleFont = new RgFont();
				}
				// legend fonts - will be filled if already specified, or remain default values if not
				if (description.LegendSubtitleFont == null)
				{
					description.LegendSubtitleFont = new RgFont();
				}
				// legend fonts - will be filled if already specified, or remain default values if not
				if (description.LegendRangeStringsFont == null)
				{
					description.LegendRangeStringsFont = new RgFont();
				}
				// Nothing reaches the renderer before this call, so a failed validation or
				// conversion leaves the previous presentation in place.
				Renderer.SetParameter("DATA", crd);
			}
			catch (RegioApplicationException ex)
			{
				MapLayer.Map.Layout.BackendMember.RollbackTransaction();
				// As in the other Initialize methods, the rollback runs before the rethrow. The
				// finally block then calls CommitTransaction as well.
				throw ex;
			}
			catch (Exception ex)
			{
				MapLayer.Map.Layout.BackendMember.RollbackTransaction();
				RegioApplication.HandleBackendException(ex);
			}
			finally
			{
				MapLayer.Map.Layout.BackendMember.CommitTransaction();
			}
		}

		/// <summary>
		/// (Re-)Initializes a presentation using the SymeLor.GeoMarketing backend's
		///  InternalCategoryBasedPresentation implementation. This implementation will be pushed down
		/// behind the API object via its <see cref="ILayerRenderer"/> interface.
		/// </summary>
		/// <param name="description"> Requires a well-defined SimplePresentationDescription parameter object
		/// to build the presentation. The members of this parameter represent the options of this type
		/// of presentation, that can thus be steered by the application.</param>
		/// <param name="attributeSizeInfo">Data on how to size formats. When this parameter is 
		/// declared, the implementation will measure the attribute value range of the
		/// flowBroker.DATA column and stretches the given format sizes to the fromSize and toSize
		/// of this parameter object.</param>
		/// <exception cref="RegioApplicationException">
		/// Throws a RegioApplicationException with ExceptionReason = ArgumentInvalid, if a columnkey string is given, 
		/// which cannot be converted to an integer first, and if the Range array of the simple description parameter
		/// does not fulfill valid specifications. Throws a RegioApplicationException with ExceptionReason = UnknownColumn,
		/// if there is no column with the given key to be found on the parent map layer.
		/// </exception>
		public void Initialize(SimplePresentationDescription description, AttributeSizingInfo attributeSizeInfo)
		{
			// Same as the single-argument Initialize plus size staggering. attributeSizeInfo is
			// dereferenced without a null check, and the description's legend fonts are left as
			// they are.
			MapLayer.Map.Layout.BackendMember.StartTransaction("TA_MapLayer_SetPresentation");
			try
			{
				Column col;
				col = MapLayer.Layer.Columns[description.ColumnKey];
				if (col == null)
					throw new RegioApplicationException(ExceptionReason.UnknownColumn, description.ColumnKey);

				if (description.Ranges == null || description.Ranges.Length == 0 || description.Ranges.Length > 100)
				{
					// 100 in ist eine entsprechende Definition als Konstante in einem Backend-Header und derzeit nur mit namen und zahl ausgedrueckt
					throw new RegioApplicationException(ExceptionReason.ListIndexOutOfBounds, 1, (short)100);
				}

				CategoryRendererData crd = new CategoryRendererData();
				crd.ColumnID = col.BackendColumn.ColumnID;
				crd.BoundInclusionMode = description.RangeBoundsMode.ToInterfaces();
				crd.Categories = new CategoryRange[description.Ranges.Length];
				for (int i = 0; i < description.Ranges.Length; i++)
				{
					crd.Categories[i].LowerBound = description.Ranges[i].LowValue;
					crd.Categories[i].UpperBound = description.Ranges[i].HighValue;
					crd.Categories[i].InclusionMode = description.RangeBoundsMode.ToInterfaces();
				}
				crd.Symbols = new SymbolDescription[description.Ranges.Length];
				for (int i = 0; i < description.Ranges.Length; i++)
				{
					if (description.Ranges[i].Symbol != null)
						// rescaling on missing graphic set members occurs at get-property, not here
						crd.Symbols[i] = MapLayer.ToInternalSize(description.Ranges[i].Symbol).InternalSymbol;
				}
				// The sizing mode and the converted first and last sizes define the size range
				// that the symbols are stretched across.
				crd.SizeStagger.Type = attributeSizeInfo.Mode.ToInterfaces();

				// rescaling on missing graphic set members occurs at get-property, not here
				crd.SizeStagger.FirstSize = MapLayer.ToInternalSize(attributeSizeInfo.FromScale, MapLayer.HasConstantSymbols);
				crd.SizeStagger.LastSize = MapLayer.ToInternalSize(attributeSizeInfo.ToScale, MapLayer.HasConstantSymbols);
				crd.DrawObjects = description.DrawObjectOutlines;
				crd.DrawTransparent = description.DrawTransparent;
				crd.LegendTitle = description.LegendTitle;
				crd.LegendSubtitle = description.LegendSubtitle;
				if (description.LegendRangeStrings != null)
				{
					crd.CategoryCaptions = new string[description.LegendRangeStrings.Length];
					for (int i = 0; i < description.LegendRangeStrings.Length; i++)
					{
						crd.CategoryCaptions[i] = description.LegendRangeStrings[i];
					}
				}
				crd.AdjustLegendAutomatically = description.UseDefaultLegendText;
				crd.ShowLegendObjectCounts = description.ShowLegendObjectCounts;
				crd.LegendColumns = description.LegendColumns;
				Renderer.SetParameter("DATA", crd);
			}
			catch (RegioApplicationException ex)
			{
				MapLayer.Map.Layout.BackendMember.RollbackTransaction();
				throw ex;
			}
			catch (Exception ex)
			{
				MapLayer.Map.Layout.BackendMember.RollbackTransaction();
				RegioApplication.HandleBackendException(ex);
			}
			finally
			{
				MapLayer.Map.Layout.BackendMember.CommitTransaction();
			}
		}

		/// <summary>
		/// Gets a bundled description of the headline parameters of the current
		/// Presentation of the parent map layer.
		/// </summary>
		public SimplePresentationDescription GetDescription()
		{
			try
			{
				SimplePresentationDescription description = SimplePresentationDescription.CreateDefault();
				// no ctor call here, because the deserialized object contains the right type information
				// just fill in the data
				CategoryRendererData crd = (CategoryRendererData)Renderer.GetParameter("DATA");
				// A negative backend ColumnID is reported as the string form of int.MinValue.
				description.ColumnKey = (crd.ColumnID >= 0) ? crd.ColumnID.ToString()
					: "-2147483648";
				description.RangeBoundsMode = crd.BoundInclusionMode.ToApi();
				// Categories, Symbols and CategoryCaptions are read without null checks. The
				// symbol list is indexed by category position, so it must be at least as long as
				// the category list.
				description.Ranges = new Range[crd.Categories.Length];
				for (int i = 0; i < crd.Categories.Length; i++)
				{
					description.Ranges[i] = new Range();
					description.Ranges[i].LowValue = crd.Categories[i].LowerBound;
					description.Ranges[i].HighValue = crd.Categories[i].UpperBound;
					description.Ranges[i].Symbol = MapLayer.ToExternalSize(new RgSymbol(MapLayer.Map.Project, ref crd.Symbols[i]));
				}
				description.DrawObjectOutlines = crd.DrawObjects;
				description.DrawTransparent = crd.DrawTransparent;
				description.LegendTitle = crd.LegendTitle;
				description.LegendSubtitle = crd.LegendSubtitle;
				description.LegendRangeStrings = new string[crd.CategoryCaptions.Length];
				for (int i = 0; i < crd.CategoryCaptions.Length; i++)
				{
					description.LegendRangeStrings[i] = crd.CategoryCaptions[i];
				}
				description.UseDefaultLegendText = crd.AdjustLegendAutomatically;
				description.ShowLegendObjectCounts = crd.ShowLegendObjectCounts;
				description.LegendColumns = crd.LegendColumns;
				description.LegendTitleFont = new RgFont();
				description.LegendSubtitleFont = new RgFont();
				description.LegendRangeStringsFont = new RgFont();
				// The default font sizes are converted from layout units to points for the API, so
				// callers receive point sizes.
				description.LegendTitleFont.Size = (float)UnitConverter.LayoutUnitsToPoint(description.LegendTitleFont.Size);
				description.LegendSubtitleFont.Size = (float)UnitConverter.LayoutUnitsToPoint(description.LegendSubtitleFont.Size);
				description.LegendRangeStringsFont.Size = (float)UnitConverter.LayoutUnitsToPoint(description.LegendRangeStringsFont.Size);
				return description;
			}
			catch (Exception ex)
			{
				// Any failure yields a default description after the handler has run.
				RegioApplication.HandleBackendException(ex);
				return SimplePresentationDescription.CreateDefault();
			}
		}
		/// <summary>
		/// Gets a bundled description of the headline parameters of the current
		/// Presentation of the parent map layer, and the attribute-sizing info.
		/// </summary>
		/// <param name="sizingInfo"> returns attribute-sizing info in the specified out parameter
		/// </param>
		public SimplePresentationDescription GetDescription(out AttributeSizingInfo sizingInfo)
		{
			sizingInfo = new AttributeSizingInfo();
			try
			{
				// no ctor call here, because the deserialized object contains the right type information
				// just fill in the data
				CategoryRendererData crd = (CategoryRendererData)Renderer.GetParameter("DATA");
				SimplePresentationDescription description = SimplePresentationDescription.CreateDefault();
				// Sizing is taken from the stored stagger, so it mirrors what the sizing
				// Initialize overload wrote.
				sizingInfo = new AttributeSizingInfo(crd.SizeStagger);
				description.ColumnKey = (crd.ColumnID >= 0) ? crd.ColumnID.ToString()
					: "-2147483648";
				description.RangeBoundsMode = crd.BoundInclusionMode.ToApi();
				description.Ranges = new Range[crd.Categories.Length];
				for (int i = 0; i < crd.Categories.Length; i++)
				{
					description.Ranges[i] = new Range();
					description.Ranges[i].LowValue = crd.Categories[i].LowerBound;
					description.Ranges[i].HighValue = crd.Categories[i].UpperBound;
					description.Ranges[i].Symbol = MapLayer.ToExternalSize(new RgSymbol(MapLayer.Map.Project, ref crd.Symbols[i]));
				}
				description.DrawObjectOutlines = crd.DrawObjects;
				description.DrawTransparent = crd.DrawTransparent;
				description.LegendTitle = crd.LegendTitle;
				description.LegendSubtitle = crd.LegendSubtitle;
				description.LegendRangeStrings = new string[crd.CategoryCaptions.Length];
				for (int i = 0; i < crd.CategoryCaptions.Length; i++)
				{
					description.LegendRangeStrings[i] = crd.CategoryCaptions[i];
				}
				description.UseDefaultLegendText = crd.AdjustLegendAutomatically;
				description.ShowLegendObjectCounts = crd.ShowLegendObjectCounts;
				description.LegendColumns = crd.LegendColumns;
				return description;
			}
			catch (Exception ex)
			{
				RegioApplication.HandleBackendException(ex);
				return SimplePresentationDescription.CreateDefault();
			}
		}

		/// <summary>
		/// Variant of the GetDescription method, which takes a description object as parameter and substitutes 
		///	default texts for the three standard GUI text fields, if the UseDefaultLegendText field is set to true.
		/// Hence, you may take such a settings object from your form description unit and overwrite its generic text fields with
		///	fresh texts.
		/// </summary>
		/// <param name="description">A <see cref="SimplePresentationDescription"/> with at least
		///	ColumnKey, RangeBoundsMode and Ranges fields set, where evintual generic values in the Legend text fields will be overwritten.</param>
		/// <returns>The modified description object.</returns>
		/// <exception cref="RegioApplicationException">
		/// Throws a RegioApplicationException with ExceptionReason = UnknownColumn, if there is
		///	no column with the given key to be found on the parent map layer. Throws a RegioApplicationException with ExceptionReason = ListIndexOutOfBounds,
		///	if the range list of the given description parameter is empty or exceeds the 100 entries limitation.
		/// </exception>
		public SimplePresentationDescription GetDefaultLegendTexts(SimplePresentationDescription description)
		{
			// Runs the same column and range checks as Initialize, but with no transaction and no
			// wrapping of backend errors.
			Column col;
			col = MapLayer.Layer.Columns[description.ColumnKey];
			if (col == null)
				throw new RegioApplicationException(ExceptionReason.UnknownColumn, description.ColumnKey);

			if (description.Ranges == null || description.Ranges.Length == 0 || description.Ranges.Length > 100)
			{
				// 100 in ist eine entsprechende Definition als Konstante in einem Backend-Header und derzeit nur mit namen und zahl ausgedrueckt
				throw new RegioApplicationException(ExceptionReason.ListIndexOutOfBounds, 1, (short)100);
			}

			// Only column, bound mode and ranges are sent; symbols and legend settings do not take
			// part in the default-text query.
			CategoryRendererData crd1 = new CategoryRendererData();
			crd1.ColumnID = col.BackendColumn.ColumnID;
			crd1.BoundInclusionMode = description.RangeBoundsMode.ToInterfaces();
			crd1.Categories = new CategoryRange[description.Ranges.Length];
			for (int i = 0; i < description.Ranges.Length; i++)
			{
				crd1.Categories[i].LowerBound = description.Ranges[i].LowValue;
				crd1.Categories[i].UpperBound = description.Ranges[i].HighValue;
				crd1.Categories[i].InclusionMode = description.RangeBoundsMode.ToInterfaces();
			}
			CategoryRendererData crd2 =
				(CategoryRendererData)Renderer.GetParameter("LEGEND_DEFAULT_TEXTS", crd1);

			description.LegendTitle = crd2.LegendTitle;
			description.LegendSubtitle = crd2.LegendSubtitle;
			// The backend caption array is assigned directly rather than copied, unlike the
			// copying loop in Initialize.
			description.LegendRangeStrings = crd2.CategoryCaptions;
			return description;
		}


		/// <summary>
		///	Provides the object key of the point object in the backend connected to this presentation that 
		///	occupies a certain point on the current map.
		/// </summary>
		/// <param name="p">A point on the map page, specified in page layout units.</param>
		/// <returns>The object key, otherwise -1 when there is no point symbol at the given point.</returns>
		public int GetObjectKeyAt(Point p)
		{
			// Per the doc comment, -1 means there is no point symbol at p. The cast assumes the
			// backend returns a boxed int.
			return (int)Renderer.GetParameter("KEYAT", p, MapLayer.InternalMixin);
		}

		/// <summary>
		///	Provides the rectangle of the point under a certain object upon which it is 
		/// symbolized, and which typically is used to place the element legend illustration
		/// onto it. 
		/// </summary>
		/// <param name="ObjectKey">The key of the map object under the lookup</param>
		/// <returns>The symbol rectangle</returns>
		public RECTANGLE GetSymbolRectangle(int ObjectKey)
		{
			// Unlike the characteristics variant, this queries the backend for every layer type,
			// with no point-layer guard.
			RectF backendRect = (RectF)Renderer.GetParameter("RECTANGLE", ObjectKey, MapLayer.InternalMixin);
			return new RECTANGLE(backendRect);
		}

		/// <summary>
		/// Analyses if a format type is used for coloring a given map area layer object.
		/// The return value depends on the layer type, on wether a characteristics or symbol
		/// presentation is active and on the current values of the object settings. The format type
		/// must occur regularly from the range of the layer objects to be counted as actually
		/// coloring the objects.<br/> 
		/// For Symbol presentations:<br/>
		/// Point-Layers:	symbol<br/>
		/// Line-Layers:	symbol<br/>
		/// Area-Layers:	symbol<br/>
		/// </summary>
		/// <param name="formatType">the FT to inspect (see the <see cref="Range.Symbol"/>)</param>
		/// <returns>true, if the format type is actually (re-)used. </returns>
		public override bool IsFormatTypeUsedForColoring(FormatType formatType)
		{
			// A symbol presentation colors through symbols on every known geometry type; Unknown
			// and Object layers return false.
			switch (MapLayer.Layer.Type)
			{
				case LayerType.Polygon: return (formatType == FormatType.Symbol);
				case LayerType.Line: return (formatType == FormatType.Symbol);
				case LayerType.Point: return (formatType == FormatType.Symbol);
				default:
					return false;
			}
		}

		/// <summary>
		/// Analyses if the given format type can be used to specify the presentation of an individual
		/// object in a presentation layer via its <see cref="MapLayerObject.RgGraphicFormat">RgGraphicFormat</see> property.
		/// <br/> For Symbol presentations:<br/>
		/// Point-Layers:	Font <br/>
		/// Line-Layers:	Pen, Font<br/>
		/// Area-Layers:	Pen, Fill, Font<br/>
		/// </summary>
		/// <param name="formatType">the format type to query</param>
		public override bool IsFormatTypeAssignableAsIndividualAttribute(FormatType formatType)
		{
			// Each geometry type adds assignable formats: point layers take Font, line layers add
			// Pen, polygon layers add Fill.
			switch (MapLayer.Layer.Type)
			{
				case LayerType.Unknown:
				case LayerType.Object:
					return false;
				case LayerType.Polygon:
					return (formatType == FormatType.Font) || (formatType == FormatType.Pen) ||
						(formatType == FormatType.Fill);
				case LayerType.Line:
					return (formatType == FormatType.Font) || (formatType == FormatType.Pen);
				case LayerType.Point:
					return (formatType == FormatType.Font);
				default:
					return false;
			}
		}

		/// <summary>
		/// Method that can be used to enable a normal symbol presentation brush mode.
		/// This queries the backend parameters "DATA" / "DrawTransparent"
		///	and sets it to false.
		///	Although this method explicitely interferes with object settings in an augster and
		///	that is bad design, we found a way to do without the DrawTransparent parameter,
		///	so it will never have a true value in future presentation definitions. Therefore
		/// this setting is quite harmless here.
		/// </summary>
		public override void EnableIndividualBrushes()
		{
			// This is a read-modify-write of the whole DATA object. Only DrawTransparent changes,
			// and it happens outside any transaction.
			CategoryRendererData crd = (CategoryRendererData)Renderer.GetParameter("DATA");
			crd.DrawTransparent = false;
			Renderer.SetParameter("DATA", crd);
		}

		/// <summary>
		/// True if the column of the presentation exists in the layer.
		/// </summary>
		public bool IsColumnValid()
		{
			return MapLayer.Layer.Columns[GetDescription().ColumnKey] != null;
		}
	}
}
