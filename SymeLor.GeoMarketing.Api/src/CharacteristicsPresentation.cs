using System;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using System.Drawing;

namespace SymeLor.GeoMarketing.Api
{
	/// <summary>
	/// This object encapsulates the instance of a SymeLor.GeoMarketing backend <see cref="ILayerRenderer"/>
	/// which is currently active for a certain <see cref="MapLayer"/> object.
	/// Switching between different <see cref="LayerPresentationType"/>s (Symbol or Characteristics)
	/// works by activating/deactivating different implementations of <see cref="ILayerRenderer"/>
	/// behind this object.
	/// </summary>
	public class CharacteristicsPresentation : Presentation
	{
		/// <summary>
		/// ctor
		/// </summary>
		/// <param name="ml">the containing map layer, where this object belongs to </param>
		/// <param name="ilr">the backend Renderer that this object will encapsulate</param>
		/// <param name="presentations">owning presentations container</param>
		internal CharacteristicsPresentation(MapLayer ml, ILayerRenderer ilr, Presentations presentations)
			: base(ml, ilr, LayerPresentationType.Characteristics, presentations)
		{ }

		/// <summary>
		/// (Re-)Initializes a presentation using the SymeLor.GeoMarketing backend's
		///  InternalValueBasedPresentation implementation. This implementation will be pushed down
		/// behind the API object via its <see cref="ILayerRenderer"/> interface.
		/// </summary>
		/// <param name="description"> Requires a well-defined CharacteristicsPresentationDescription parameter object
		/// to build the presentation. The members of this parameter represent the options of this type
		/// of presentation, that can thus be steered by the application.</param>
		/// <exception cref="RegioApplicationException">
		/// Throws a RegioApplicationException with ExceptionReason = ArgumentInvalid, if a columnkey string is given, 
		/// which cannot be converted to an integer first. Throws a RegioApplicationException with ExceptionReason = UnknownColumn,
		/// if there is no column with the given key to be found on the parent map layer.
		/// </exception>
		public void Initialize(CharacteristicsPresentationDescription description)
		{
			// Everything up to SetParameter runs inside one backend transaction. The finally block
			// commits it on every path, including after a rollback, so the commit is never
			// skipped.
			MapLayer.Map.Layout.BackendMember.StartTransaction("TA_MapLayer_SetPresentation");
			try
			{
				Column col;
				// The column lookup comes first, so an unknown key fails before any renderer data
				// is built. The null check depends on the indexer returning null for a missing
				// column.
				col = MapLayer.Layer.Columns[description.ColumnKey];
				if (col == null)
					throw new RegioApplicationException(ExceptionReason.UnknownColumn, description.ColumnKey);

				ValueBasedRendererData bd = new ValueBasedRendererData();
				bd.ColumnID = col.BackendColumn.ColumnID;
				// A null Values array stays null on the backend data rather than becoming an empty
				// array. An empty array is kept as a zero-length array.
				if (description.Values != null)
				{
					bd.Values = new object[description.Values.Length];
					if (description.Values.Length > 0)
					{
						Array.Copy(description.Values, bd.Values, description.Values.Length);
					}
				}

				// Only the format list that matches the layer type is passed on; the lists for the
				// other two types are ignored. For example, Pens given for a point layer are
				// dropped.
				if (MapLayer.Layer.Type == LayerType.Point && description.Symbols != null)
				{
					bd.Symbols = new SymbolDescription[description.Symbols.Length];
					// Null entries stay null at the same index, so each format still lines up with
					// its value by position.
					for (int i = 0; i < description.Symbols.Length; i++)
						if (description.Symbols[i] != null)
							// rescaling on missing graphic set members occurs at get-property, not here
							bd.Symbols[i] = MapLayer.ToInternalSize(description.Symbols[i]).InternalSymbol;
				}
				if (MapLayer.Layer.Type == LayerType.Line && description.Pens != null)
				{
					bd.Pens = new PenDescription[description.Pens.Length];
					for (int i = 0; i < description.Pens.Length; i++)
						if (description.Pens[i] != null)
							// rescaling on missing graphic set members occurs at get-property, not here
							bd.Pens[i] = MapLayer.ToInternalSize(description.Pens[i]).InternalPen;
				}
				// Brushes go through without ToInternalSize, unlike symbols and pens, so no size
				// conversion is applied to fills.
				if (MapLayer.Layer.Type == LayerType.Polygon && description.Brushes != null)
				{
					bd.Brushes = new BrushDescription[description.Brushes.Length];
					for (int i = 0; i < description.Brushes.Length; i++)
						if (description.Brushes[i] != null)
							bd.Brushes[i] = description.Brushes[i].InternalBrush;
				}
				bd.AdjustLegendAutomatically = description.UseDefaultLegendText;

				bd.LegendTitle = description.LegendTitle;
				bd.LegendSubtitle = description.LegendSubtitle;
				bd.LegendColumns = description.LegendColumns;
				bd.ShowLegendObjectCounts = description.ShowLegendObjectCounts;
				// The backend takes the assembled data only at this point. A failure before this
				// line leaves the renderer unchanged and the transaction rolled back.
				Renderer.SetParameter("DATA", bd);

			}
			catch (RegioApplicationException ex)
			{
				MapLayer.Map.Layout.BackendMember.RollbackTransaction();
				// Rethrowing with "throw ex" resets the stack trace to this method. The rollback
				// runs before the rethrow.
				throw ex;
			}
			catch (Exception ex)
			{
				MapLayer.Map.Layout.BackendMember.RollbackTransaction();
				// Any other exception is passed to HandleBackendException and is not rethrown
				// here. Whether the caller sees it depends on that handler.
				RegioApplication.HandleBackendException(ex);
			}
			finally
			{
				MapLayer.Map.Layout.BackendMember.CommitTransaction();
			}
		}

		/// <summary>
		/// (Re-)Initializes a presentation using the SymeLor.GeoMarketing backend's
		///  InternalValueBasedPresentation implementation. This implementation will be pushed down
		/// behind the API object via its <see cref="ILayerRenderer"/> interface.
		/// </summary>
		/// <param name="description"> Requires a well-defined CharacteristicsPresentationDescription parameter object
		/// to build the presentation. The members of this parameter represent the options of this type
		/// of presentation, that can thus be steered by the application.</param>
		/// <param name="attributeSizeInfo">Data on how to size formats. When this parameter is 
		/// declared, the implementation will measure the attribute value range of the
		/// flowBroker.DATA column and stretches the given format sizes between those limits.
		/// The DATA column thus must contain a quantity like format for this information to make
		/// sense.</param>
		/// <exception cref="RegioApplicationException">
		/// Throws a RegioApplicationException with ExceptionReason = ArgumentInvalid, if a columnkey string is given, 
		/// which cannot be converted to an integer first. Throws a RegioApplicationException with ExceptionReason = UnknownColumn,
		/// if there is no column with the given key to be found on the parent map layer.
		/// </exception>
		public void Initialize(CharacteristicsPresentationDescription description,
			AttributeSizingInfo attributeSizeInfo)
		{
			// Same flow as the single-argument Initialize, with size staggering added.
			// attributeSizeInfo must not be null, because its members are read without a check.
			MapLayer.Map.Layout.BackendMember.StartTransaction("TA_MapLayer_SetPresentation");
			try
			{
				Column col;
				col = MapLayer.Layer.Columns[description.ColumnKey];
				if (col == null)
					throw new RegioApplicationException(ExceptionReason.UnknownColumn, description.ColumnKey);

				ValueBasedRendererData bd = new ValueBasedRendererData();
				bd.ColumnID = col.BackendColumn.ColumnID;
				if (description.Values != null)
				{
					bd.Values = new object[description.Values.Length];
					if (description.Values.Length > 0)
					{
						Array.Copy(description.Values, bd.Values, description.Values.Length);
					}
				}

				if (MapLayer.Layer.Type == LayerType.Point && description.Symbols != null)
				{
					bd.Symbols = new SymbolDescription[description.Symbols.Length];
					for (int i = 0; i < description.Symbols.Length; i++)
						if (description.Symbols[i] != null)
							// rescaling on missing graphic set members occurs at get-property, not here
							bd.Symbols[i] = MapLayer.ToInternalSize(description.Symbols[i]).InternalSymbol;
				}
				if (MapLayer.Layer.Type == LayerType.Line && description.Pens != null)
				{
					bd.Pens = new PenDescription[description.Pens.Length];
					for (int i = 0; i < description.Pens.Length; i++)
						if (description.Pens[i] != null)
							// rescaling on missing graphic set members occurs at get-property, not here
							bd.Pens[i] = MapLayer.ToInternalSize(description.Pens[i]).InternalPen;
				}
				if (MapLayer.Layer.Type == LayerType.Polygon && description.Brushes != null)
				{
					bd.Brushes = new BrushDescription[description.Brushes.Length];
					for (int i = 0; i < description.Brushes.Length; i++)
						if (description.Brushes[i] != null)
							bd.Brushes[i] = description.Brushes[i].InternalBrush;
				}
				// The sizing mode is converted to the backend enum, and the from/to sizes are
				// converted to internal units. The HasConstantSymbols flag is part of each
				// conversion.
				bd.SizeStagger.Type = attributeSizeInfo.Mode.ToInterfaces();

				bd.SizeStagger.FirstSize = MapLayer.ToInternalSize(attributeSizeInfo.FromScale, MapLayer.HasConstantSymbols);
				bd.SizeStagger.LastSize = MapLayer.ToInternalSize(attributeSizeInfo.ToScale, MapLayer.HasConstantSymbols);

				bd.AdjustLegendAutomatically = description.UseDefaultLegendText;
				bd.LegendTitle = description.LegendTitle;
				bd.LegendSubtitle = description.LegendSubtitle;
				bd.LegendColumns = description.LegendColumns;
				bd.ShowLegendObjectCounts = description.ShowLegendObjectCounts;
				Renderer.SetParameter("DATA", bd);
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
		public CharacteristicsPresentationDescription GetDescription()
		{
			try
			{
				// The result starts from the defaults, so any field the backend data does not
				// cover keeps its default value.
				CharacteristicsPresentationDescription description = CharacteristicsPresentationDescription.CreateDefault();
				// no ctor call here, because the deserialized object contains the right type information
				// just fill in the data
				ValueBasedRendererData bd = (ValueBasedRendererData)Renderer.GetParameter("DATA");
				// A negative backend ColumnID is reported as the string form of int.MinValue, not
				// as the negative id itself.
				description.ColumnKey = bd.ColumnID >= 0 ? bd.ColumnID.ToString()
					: "-2147483648";
				if (bd.Values != null)
				{
					description.Values = new object[bd.Values.Length];
					if (bd.Values.Length > 0)
					{
						Array.Copy(bd.Values, description.Values, bd.Values.Length);
					}
				}

				// No null check on the elements: every backend symbol slot is wrapped, including
				// one that was null when set. Such a slot has to be handled by the RgSymbol
				// constructor.
				if (MapLayer.Layer.Type == LayerType.Point && bd.Symbols != null)
				{
					description.Symbols = new RgSymbol[bd.Symbols.Length];
					for (int i = 0; i < bd.Symbols.Length; i++)
						description.Symbols[i] = MapLayer.ToExternalSize(new RgSymbol(MapLayer.Map.Project, ref bd.Symbols[i]));
				}
				if (MapLayer.Layer.Type == LayerType.Line && bd.Pens != null)
				{
					description.Pens = new RgPen[bd.Pens.Length];
					for (int i = 0; i < bd.Pens.Length; i++)
						description.Pens[i] = MapLayer.ToExternalSize(new RgPen((PenDescription)(bd.Pens[i])));
				}
				if (MapLayer.Layer.Type == LayerType.Polygon && bd.Brushes != null)
				{
					description.Brushes = new RgBrush[bd.Brushes.Length];
					for (int i = 0; i < bd.Brushes.Length; i++)
						description.Brushes[i] = new RgBrush((BrushDescription)(bd.Brushes[i]));
				}
				description.UseDefaultLegendText = bd.AdjustLegendAutomatically;
				description.LegendTitle = bd.LegendTitle;
				description.LegendSubtitle = bd.LegendSubtitle;
				description.LegendColumns = bd.LegendColumns;
				// Legend fonts are always fresh defaults here; the stored data is not read for
				// fonts.
				description.LegendTitleFont = new RgFont();
				description.LegendSubtitleFont = new RgFont();
				description.LegendValueStringsFont = new RgFont();
				description.ShowLegendObjectCounts = bd.ShowLegendObjectCounts;
				return description;
			}
			catch (Exception ex)
			{
				// On failure a default description is returned, so callers cannot tell that a
				// fallback happened from the result alone.
				RegioApplication.HandleBackendException(ex);
				return CharacteristicsPresentationDescription.CreateDefault();
			}
		}


		/// <summary>
		/// Gets a bundled description of the headline parameters of the current
		/// Presentation of the parent map layer, and the attribute-sizing info.
		/// </summary>
		/// <param name="sizingInfo"> returns attribute-sizing info in the specified out parameter
		/// </param>
		public CharacteristicsPresentationDescription GetDescription(out AttributeSizingInfo sizingInfo)
		{
			// sizingInfo is assigned before the try so the out parameter is set even when the
			// backend read fails.
			sizingInfo = new AttributeSizingInfo();
			try
			{
				CharacteristicsPresentationDescription description =
					CharacteristicsPresentationDescription.CreateDefault();
				// no ctor call here, because the deserialized object contains the right type information
				// just fill in the data
				ValueBasedRendererData bd = (ValueBasedRendererData)Renderer.GetParameter("DATA");
				// The sizing info is read from the stored data. Unlike the overload without
				// sizing, this overload leaves the legend fonts at their CreateDefault values.
				sizingInfo = new AttributeSizingInfo(bd.SizeStagger);
				description.ColumnKey = bd.ColumnID >= 0 ? bd.ColumnID.ToString()
					: "-2147483648";
				if (bd.Values != null)
				{
					description.Values = new object[bd.Values.Length];
					if (bd.Values.Length > 0)
					{
						Array.Copy(bd.Values, description.Values, bd.Values.Length);
					}
				}

				if (MapLayer.Layer.Type == LayerType.Point && bd.Symbols != null)
				{
					description.Symbols = new RgSymbol[bd.Symbols.Length];
					for (int i = 0; i < bd.Symbols.Length; i++)
						description.Symbols[i] = MapLayer.ToExternalSize(new RgSymbol(MapLayer.Map.Project, ref bd.Symbols[i]));
				}
				if (MapLayer.Layer.Type == LayerType.Line && bd.Pens != null)
				{
					description.Pens = new RgPen[bd.Pens.Length];
					for (int i = 0; i < bd.Pens.Length; i++)
						description.Pens[i] = MapLayer.ToExternalSize(new RgPen((PenDescription)(bd.Pens[i])));
				}
				if (MapLayer.Layer.Type == LayerType.Polygon && bd.Brushes != null)
				{
					description.Brushes = new RgBrush[bd.Brushes.Length];
					for (int i = 0; i < bd.Brushes.Length; i++)
						description.Brushes[i] = new RgBrush((BrushDescription)(bd.Brushes[i]));
				}
				description.UseDefaultLegendText = bd.AdjustLegendAutomatically;
				description.LegendTitle = bd.LegendTitle;
				description.LegendSubtitle = bd.LegendSubtitle;
				description.LegendColumns = bd.LegendColumns;
				description.ShowLegendObjectCounts = bd.ShowLegendObjectCounts;
				description.SizingInfo = sizingInfo;
				return description;
			}
			catch (Exception ex)
			{
				RegioApplication.HandleBackendException(ex);
				return CharacteristicsPresentationDescription.CreateDefault();
			}
		}

		/// <summary>
		/// Variant of the GetDescription method, which takes a description object as parameter and substitutes 
		///	default texts for the two standard GUI Subtitle fields, if the UseDefaultLegendText field is set to true.
		/// Hence, you may take such a settings object from your form description unit and overwrite its generic text fields with
		///	fresh texts.
		/// </summary>
		/// <param name="description">A <see cref="CharacteristicsPresentationDescription"/> with at least
		///	ColumnKey and Values fields set, where evintual values in the Legend text fields will be overwritten.</param>
		/// <returns>The modified description object.</returns>
		public CharacteristicsPresentationDescription GetDefaultLegendTexts(CharacteristicsPresentationDescription description)
		{
			Column col;
			col = MapLayer.Layer.Columns[description.ColumnKey];
			if (col == null)
				throw new RegioApplicationException(ExceptionReason.UnknownColumn, description.ColumnKey);

			ValueBasedRendererData bd = new ValueBasedRendererData();
			bd.ColumnID = col.BackendColumn.ColumnID;
			if (description.Values != null)
			{
				bd.Values = new object[description.Values.Length];
				if (description.Values.Length > 0)
				{
					Array.Copy(description.Values, bd.Values, description.Values.Length);
				}
			}
			// A temporary data object is sent with the LEGEND_DEFAULT_TEXTS query; the renderer's
			// own DATA is not touched. The caller's description is changed in place and returned.
			ValueBasedRendererData bdResult =
				(ValueBasedRendererData)Renderer.GetParameter("LEGEND_DEFAULT_TEXTS", bd);
			description.LegendTitle = bdResult.LegendTitle;
			description.LegendSubtitle = bdResult.LegendSubtitle;
			return description;
		}

		/// <summary>
		///	Provides the rectangle of the point under a certain object upon which it is 
		/// symbolized, and which typically is used to place the element legend illustration
		/// onto it. 
		/// </summary>
		/// <param name="ObjectKey">The key of the map object under the lookup</param>
		/// <returns>The symbol rectangle</returns>
		public RECTANGLE GetPointSymbolRectangle(int ObjectKey)
		{
			// Non-point layers get an empty rectangle rather than a backend query.
			if (MapLayer.Layer.Type != LayerType.Point)
				return new RECTANGLE(0, 0, 0, 0);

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
		/// For Element presentations:<br/>
		/// Point-Layers:	Symbol<br/>
		/// Line-Layers:	Pen<br/>
		/// Area-Layers:	Fill<br/>
		/// </summary>
		/// <param name="formatType">the FT to inspect (see the <see cref="Range.Symbol"/>)</param>
		/// <returns>true, if the format type is actually (re-)used. </returns>
		public override bool IsFormatTypeUsedForColoring(FormatType formatType)
		{
			// In this presentation, only the format type that matches the layer type counts as
			// coloring; all other layer types return false.
			switch (MapLayer.Layer.Type)
			{
				case LayerType.Polygon: return formatType == FormatType.Fill;
				case LayerType.Line: return formatType == FormatType.Pen;
				case LayerType.Point: return formatType == FormatType.Symbol;
				default:
					return false;
			}
		}

		/// <summary>
		/// Analyses if the given format type can be used to specify the presentation of an individual
		/// object in a presentation layer via its <see cref="MapLayerObject.RgGraphicFormat">RgGraphicFormat</see>
		/// property.<br/> For Symbol presentations:<br/>
		/// Point-Layers:	Font <br/>
		/// Line-Layers:	Pen, Fill<br/>
		/// Area-Layers:	Pen, Fill, Font<br/>
		/// For Element presentations:<br/>
		/// Point-Layers:	Font, (Pen)<br/>
		/// Line-Layers:	Font, (Pen)<br/>
		/// Area-Layers:	Font, Pen, Fill <br/>
		/// </summary>
		/// <param name="formatType">the format type to query</param>
		public override bool IsFormatTypeAssignableAsIndividualAttribute(FormatType formatType)
		{
			// Only the listed combinations return true. For example, on a polygon layer only Font
			// and Pen are assignable, so Fill is not.
			switch (MapLayer.Layer.Type)
			{
				case LayerType.Unknown:
				case LayerType.Object:
					return false;
				case LayerType.Polygon:
					return (formatType == FormatType.Font) || (formatType == FormatType.Pen);
				case LayerType.Line:
					return (formatType == FormatType.Font);
				case LayerType.Point:
					return (formatType == FormatType.Font);
				default:
					return false;
			}
		}

		/// <summary>
		/// True if the column of the presentation exists in the layer.
		/// </summary>
		public bool IsColumnValid()
		{
			return MapLayer.Layer.Columns[GetDescription().ColumnKey] != null;
		}

		/// <summary>
		/// The legend preview of a description: one line per value with the number of shown objects
		/// holding it, ordered by the description's SortMode (by value, or by frequency with the most
		/// frequent value first; equal ones keep the description's order).
		/// </summary>
		public ValueBasedRendererDataPreviewLine[] GetPreviewData(CharacteristicsPresentationDescription description)
		{
			object[] values = description.Values != null ? description.Values : new object[0];
			int[] counts = MapLayer.CountObjectsWithValues(description.ColumnKey, values);
			ValueBasedRendererDataPreviewLine[] lines = new ValueBasedRendererDataPreviewLine[values.Length];
			for (int i = 0; i < values.Length; i++)
			{
				lines[i] = new ValueBasedRendererDataPreviewLine();
				lines[i].Value = values[i];
				lines[i].ValueIndex = i;
				lines[i].ObjectCount = counts[i];
			}
			if (description.SortMode == CategorySortMode.Values)
				Array.Sort(lines, delegate(ValueBasedRendererDataPreviewLine a, ValueBasedRendererDataPreviewLine b)
				{
					int c = System.Collections.Comparer.Default.Compare(a.Value, b.Value);
					return c != 0 ? c : a.ValueIndex.CompareTo(b.ValueIndex);
				});
			else if (description.SortMode == CategorySortMode.Frequency)
				Array.Sort(lines, delegate(ValueBasedRendererDataPreviewLine a, ValueBasedRendererDataPreviewLine b)
				{
					int c = b.ObjectCount.CompareTo(a.ObjectCount);
					return c != 0 ? c : a.ValueIndex.CompareTo(b.ValueIndex);
				});
			return lines;
		}
	}
}
