/*
 * Converts between the public description of a 3D symbol portfolio layer presentation and the
 * renderer's internal Symbol3DPortfolioRendererData, which is stored under the renderer parameter
 * "DATA". The Initialize overloads validate three independent dimensions (symbol shape, color and
 * size) and build a fresh data record inside a backend transaction. Each dimension is either
 * unused, mapped by discrete values, or mapped by numeric ranges. The record is handed to the
 * renderer with a single SetParameter call at the end; the second overload also writes size
 * staggering. The GetDescription overloads read that record back and undo the column key and size
 * conversions. The remaining members query the renderer for hit testing, symbol bounds and default
 * legend texts, answer format-type questions by layer type, or patch the stored record in place.
 */
using System;
using System.Linq;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api
{
	/// <summary>
	/// A class that represents a map layer presentation using 3d symbol presentation.
	/// </summary>
	/// <remarks>
	/// <para>This is the object on which methods should be called to manipulate the presentation of a map layer.</para>
	/// <para>Parameters for the presentation are described in the converted type <see cref="Symbol3DPortfolioPresentationDescription"/>.</para>
	/// <para>Symbols can be used to separate point layers (<see cref="Symbol3DPortfolioPresentationDescription.ColumnKey_Symbol"/> property), color (<see cref="Symbol3DPortfolioPresentationDescription.ColumnKey_Color"/> property) and size (<see cref="Symbol3DPortfolioPresentationDescription.ColumnKey_Size"/> property).</para>
	/// </remarks>
	/// <seealso cref="MapLayer.SetPresentation(Symbol3DPortfolioPresentationDescription)"/>
	public class Symbol3DPortfolioPresentation : Presentation
	{
		//*******************************************************************
		/// <summary>
		/// Creates a new instance of this class.
		/// </summary>
		//*******************************************************************
		internal Symbol3DPortfolioPresentation(MapLayer ml, ILayerRenderer ilr, Presentations presentations)
			:
			base(ml, ilr, LayerPresentationType.Symbol3DPortfolio, presentations)
		{
		}

		/// <summary>
		/// Set the presentation of a map layer that uses the 3d symbol presentation.
		/// </summary>
		/// <param name="description">The presentation description specifies columns, properties, parameters for the presentation. This argument cannot be null.</param>
		/// <exception>RegioApplicationException</exception>
		/// <seealso cref="Symbol3DPortfolioPresentationDescription.CreateDefault"/>
		public void Initialize(Symbol3DPortfolioPresentationDescription description)
		{
			// The transaction starts before any validation, so every failure path below can roll
			// it back. The renderer is written only by the final SetParameter, so a description
			// rejected during validation leaves the previously stored "DATA" untouched.
			this.MapLayer.Map.Layout.BackendMember.StartTransaction("TA_MapLayer_SetPresentation");
			// A null description fails on its first member access inside this try. It therefore
			// reaches the general Exception handler and HandleBackendException, not the
			// RegioApplicationException handler.
			try
			{
				// Prepare the parameter
				Symbol3DPortfolioRendererData data = new Symbol3DPortfolioRendererData();

				//
				// Shape part ...
				//
				data.ColumnID_Shape = ApiTools.ToBackendColumnKey(description.ColumnKey_Symbol);
				// The shape dimension takes one of three paths: a real column with value mapping,
				// a real column with range mapping, or the unused-column key. In the last case the
				// else branch falls back to DefaultSymbol. ColumnID_Shape is converted above on
				// every path, including the unused key.
				if (description.ColumnKey_Symbol != "-2147483648")
				{
					// Existence is checked with the API column key from the description, not with
					// the backend id already stored in data.ColumnID_Shape.
					if (!MapLayer.Layer.Columns.Exist(description.ColumnKey_Symbol))
						throw new RegioApplicationException(ExceptionReason.ColumnInUnexistent, description.ColumnKey_Symbol);

					// The mapping flag and legend header are stored before branching, so both
					// value mode and range mode carry them into the renderer data.
					data.UsesValues_Shape = description.UseCharacteristics_Symbol;
					data.LegendHeader_Shape = description.LegendCaption_Symbol;
					if (description.UseCharacteristics_Symbol)
					{
						// Value mode demands at least one value, so a null or empty Values_Symbol
						// is rejected. Range mode below accepts an empty range array.
						if (description.Values_Symbol != null && description.Values_Symbol.Length > 0)
						{
							data.Values_Shape = new object[description.Values_Symbol.Length];
							// The values are copied into a new object array, so later changes to
							// the caller's array do not alter the data record. Individual elements
							// are copied by reference.
							description.Values_Symbol.CopyTo(data.Values_Shape, 0);

							// One symbol per value is required, index for index. For example,
							// three values need exactly three symbols. A count mismatch is
							// reported with the same ParameterNullOrEmpty reason as a null Symbols
							// array.
							if (description.Symbols != null && description.Symbols.Length == description.Values_Symbol.Length)
							{
								data.Shapes = new SymbolDescription[description.Symbols.Length];
								// Each symbol passes through MapLayer.ToInternalSize before its
								// InternalSymbol is taken, so stored shapes carry internal sizes.
								// GetDescription reverses this with ToExternalSize.
								for (int i = 0; i < description.Symbols.Length; i++)
									data.Shapes[i] = MapLayer.ToInternalSize(description.Symbols[i]).InternalSymbol;
							}
							else
								throw new RegioApplicationException(ExceptionReason.ParameterNullOrEmpty, "Symbols");
						}
						else
							throw new RegioApplicationException(ExceptionReason.ParameterNullOrEmpty, "Values_Symbol");
					}
					else
					{
						// Range mode keeps one inclusion mode for the whole dimension. The same
						// converted RangeBoundsMode_Symbol is also written into every category in
						// the loop below.
						data.BoundInclusionMode_Shape = ApiTools.ToInterfaces(description.RangeBoundsMode_Symbol);

						// Only null is rejected here. An empty array yields zero categories, and
						// the count check below then requires an empty Symbols array as well.
						if (description.Ranges_Symbol == null)
							throw new RegioApplicationException(ExceptionReason.ParameterNullOrEmpty, "Ranges_Symbol");

						// Each slot is filled field by field from the matching Range. For example,
						// ranges [0,10] and [10,20] become two categories with bounds 0–10 and
						// 10–20 and identical inclusion modes.
						data.Categories_Shape = new CategoryRange[description.Ranges_Symbol.Length];
						for (int i = 0; i < description.Ranges_Symbol.Length; i++)
						{
							data.Categories_Shape[i].LowerBound = description.Ranges_Symbol[i].LowValue;
							data.Categories_Shape[i].UpperBound = description.Ranges_Symbol[i].HighValue;
							data.Categories_Shape[i].InclusionMode = ApiTools.ToInterfaces(description.RangeBoundsMode_Symbol);
						}

						// Same pairing rule as value mode, but counted against the ranges: each
						// range needs exactly one symbol.
						if (description.Symbols != null && description.Symbols.Length == description.Ranges_Symbol.Length)
						{
							data.Shapes = new SymbolDescription[description.Symbols.Length];
							for (int i = 0; i < description.Symbols.Length; i++)
								data.Shapes[i] = MapLayer.ToInternalSize(description.Symbols[i]).InternalSymbol;
						}
						else
							throw new RegioApplicationException(ExceptionReason.ParameterNullOrEmpty, "Symbols");
					}
				}
				else
				{
					// DefaultSymbol is mandatory whenever this dimension is unused. The color and
					// size parts repeat the check because each dimension can be unused
					// independently of the others.
					if (description.DefaultSymbol == null)
						throw new RegioApplicationException(ExceptionReason.ParameterNullOrEmpty, "DefaultSymbol");

					// An unused dimension stores a one-element array. This shape is taken directly
					// from DefaultSymbol.InternalSymbol, without the ToInternalSize call applied
					// to mapped symbols.
					data.Shapes = new SymbolDescription[1];
					data.Shapes[0] = description.DefaultSymbol.InternalSymbol;
				}

				//
				// Color part ...
				//
				data.ColumnID_Color = ApiTools.ToBackendColumnKey(description.ColumnKey_Color);
				// The color part follows the same three-way structure as the shape part. Colors
				// are plain values, so they are copied without any unit conversion.
				if (description.ColumnKey_Color != "-2147483648")
				{
					// The color column is validated separately from the shape column, so either
					// can be unused while the other is set.
					if (!MapLayer.Layer.Columns.Exist(description.ColumnKey_Color))
						throw new RegioApplicationException(ExceptionReason.ColumnInUnexistent, description.ColumnKey_Color);

					// As with shapes, the flag and header are stored before the mode branch so
					// both modes keep them.
					data.UsesValues_Color = description.UseCharacteristics_Color;
					data.LegendHeader_Color = description.LegendCaption_Color;
					if (description.UseCharacteristics_Color)
					{
						// Value mode needs a non-empty Values_Color, just as shapes need a
						// non-empty Values_Symbol.
						if (description.Values_Color != null && description.Values_Color.Length > 0)
						{
							data.Values_Color = new object[description.Values_Color.Length];
							description.Values_Color.CopyTo(data.Values_Color, 0);

							// Colors must match Values_Color one to one. For example, four
							// distinct values need exactly four colors.
							if (description.Colors != null && description.Colors.Length == description.Values_Color.Length)
							{
								data.Colors = new Color[description.Colors.Length];
								description.Colors.CopyTo(data.Colors, 0);
							}
							else
								throw new RegioApplicationException(ExceptionReason.ParameterNullOrEmpty, "Colors");
						}
						else
							throw new RegioApplicationException(ExceptionReason.ParameterNullOrEmpty, "Values_Color");
					}
					else
					{
						// The bound mode is stored before the null check on Ranges_Color. A
						// rejected range array therefore leaves only a partly filled data object,
						// which is never handed to the renderer.
						data.BoundInclusionMode_Color = ApiTools.ToInterfaces(description.RangeBoundsMode_Color);
						if (description.Ranges_Color == null)
							throw new RegioApplicationException(ExceptionReason.ParameterNullOrEmpty, "Ranges_Color");

						// The loop fills each color category from its Range with the same
						// inclusion mode as the dimension.
						data.Categories_Color = new CategoryRange[description.Ranges_Color.Length];
						for (int i = 0; i < description.Ranges_Color.Length; i++)
						{
							data.Categories_Color[i].LowerBound = description.Ranges_Color[i].LowValue;
							data.Categories_Color[i].UpperBound = description.Ranges_Color[i].HighValue;
							data.Categories_Color[i].InclusionMode = ApiTools.ToInterfaces(description.RangeBoundsMode_Color);
						}

						// Colors must match Ranges_Color one to one, including the case where both
						// arrays are empty.
						if (description.Colors != null && description.Colors.Length == description.Ranges_Color.Length)
						{
							data.Colors = new Color[description.Colors.Length];
							description.Colors.CopyTo(data.Colors, 0);
						}
						else
							throw new RegioApplicationException(ExceptionReason.ParameterNullOrEmpty, "Colors");
					}
				}
				else
				{
					// The color fallback also depends on DefaultSymbol, so a description with
					// every dimension unused still needs exactly one default symbol.
					if (description.DefaultSymbol == null)
						throw new RegioApplicationException(ExceptionReason.ParameterNullOrEmpty, "DefaultSymbol");

					// The single fallback color is read from DefaultSymbol.Color.
					data.Colors = new Color[1];
					data.Colors[0] = description.DefaultSymbol.Color;
				}

				//
				// Size part ...
				//
				data.ColumnID_Size = ApiTools.ToBackendColumnKey(description.ColumnKey_Size);
				// Fixation is chosen from MapLayer.HasConstantSymbols before the size branch, so
				// it is set even when no size column is used. The same flag is passed to every
				// float size conversion below, which keeps fixation and converted values
				// consistent.
				data.Fixation = MapLayer.HasConstantSymbols ? SizeFixationType.Layout : SizeFixationType.Geo;
				// The size part follows the shape and color structure. In addition, every size
				// value is converted to internal units.
				if (description.ColumnKey_Size != "-2147483648")
				{
					if (!MapLayer.Layer.Columns.Exist(description.ColumnKey_Size))
						throw new RegioApplicationException(ExceptionReason.ColumnInUnexistent, description.ColumnKey_Size);

					data.UsesValues_Size = description.UseCharacteristics_Size;
					data.LegendHeader_Size = description.LegendCaption_Size;
					// Value mode and range mode for sizes differ only in how categories are
					// described. Both convert the Sizes array the same way.
					if (description.UseCharacteristics_Size)
					{
						// An empty or null Values_Size is rejected, matching the other value-mode
						// checks.
						if (description.Values_Size != null && description.Values_Size.Length > 0)
						{
							data.Values_Size = new object[description.Values_Size.Length];
							description.Values_Size.CopyTo(data.Values_Size, 0);

							// Sizes must match Values_Size one to one before any conversion
							// happens.
							if (description.Sizes != null && description.Sizes.Length == description.Values_Size.Length)
							{
								data.Sizes = new float[description.Sizes.Length];
								description.Sizes.CopyTo(data.Sizes, 0);

								// Sizes are copied first and converted in place, so the caller's
								// array keeps its external values. For example, {4, 8} is stored
								// as {ToInternalSize(4, flag), ToInternalSize(8, flag)}, where
								// flag is HasConstantSymbols.
								for (int i = 0; i < data.Sizes.Length; i++)
									data.Sizes[i] = MapLayer.ToInternalSize(data.Sizes[i], MapLayer.HasConstantSymbols);
							}
							else
								throw new RegioApplicationException(ExceptionReason.ParameterNullOrEmpty, "Sizes");
						}
						else
							throw new RegioApplicationException(ExceptionReason.ParameterNullOrEmpty, "Values_Size");
					}
					else
					{
						// As for the other dimensions, one inclusion mode covers every size range.
						data.BoundInclusionMode_Size = ApiTools.ToInterfaces(description.RangeBoundsMode_Size);

						if (description.Ranges_Size == null)
							throw new RegioApplicationException(ExceptionReason.ParameterNullOrEmpty, "Ranges_Size");

						// Range bounds are copied unconverted. Only the Sizes values pass through
						// ToInternalSize.
						data.Categories_Size = new CategoryRange[description.Ranges_Size.Length];
						for (int i = 0; i < description.Ranges_Size.Length; i++)
						{
							data.Categories_Size[i].LowerBound = description.Ranges_Size[i].LowValue;
							data.Categories_Size[i].UpperBound = description.Ranges_Size[i].HighValue;
							data.Categories_Size[i].InclusionMode = ApiTools.ToInterfaces(description.RangeBoundsMode_Size);
						}

						// Sizes must match Ranges_Size one to one.
						if (description.Sizes != null && description.Sizes.Length == description.Ranges_Size.Length)
						{
							data.Sizes = new float[description.Sizes.Length];
							description.Sizes.CopyTo(data.Sizes, 0);

							// In-place conversion as in value mode, with the same
							// HasConstantSymbols flag that selected Fixation above.
							for (int i = 0; i < data.Sizes.Length; i++)
								data.Sizes[i] = MapLayer.ToInternalSize(data.Sizes[i], MapLayer.HasConstantSymbols);
						}
						else
							throw new RegioApplicationException(ExceptionReason.ParameterNullOrEmpty, "Sizes");
					}
				}
				else
				{
					// The size fallback is the third DefaultSymbol check.
					if (description.DefaultSymbol == null)
						throw new RegioApplicationException(ExceptionReason.ParameterNullOrEmpty, "DefaultSymbol");

					data.Sizes = new float[1];
					// The fallback size comes from the symbol overload of ToInternalSize, reading
					// its Size, not from the float overload used for mapped sizes.
					data.Sizes[0] = MapLayer.ToInternalSize(description.DefaultSymbol).Size;
				}

				// The drawing flags are copied unchanged. EnableIndividualBrushes later rewrites
				// DrawTransparent directly in the stored data.
				data.DrawObjects = description.DrawObjectOutlines;
				data.DrawTransparent = description.DrawTransparent;

				// Legend texts are stored as given. GetDefaultLegendTexts can be used beforehand
				// to obtain recommended values.
				data.LegendTitle = description.LegendTitle;
				data.LegendSubtitle = description.LegendSubtitle;
				// UseDefaultLegendText is stored under the renderer's name
				// AdjustLegendAutomatically, and GetDescription maps it back.
				data.AdjustLegendAutomatically = description.UseDefaultLegendText;
				data.ShowLegendObjectCounts = description.ShowLegendObjectCounts;

				//
				// Set the parameter,
				//
				Renderer.SetParameter("DATA", data);
			}
			catch (RegioApplicationException ex)
			{
				// Validation errors are rolled back and then rethrown, so callers see the
				// RegioApplicationException raised above.
				MapLayer.Map.Layout.BackendMember.RollbackTransaction();
				throw ex;
			}
			catch (Exception ex)
			{
				// Any other failure, including one from the renderer's SetParameter, is rolled
				// back and passed to HandleBackendException. Whether the caller sees an exception
				// depends on that handler.
				MapLayer.Map.Layout.BackendMember.RollbackTransaction();
				RegioApplication.HandleBackendException(ex);
			}
			finally
			{
				// CommitTransaction sits in finally, so it runs on every exit path, including
				// after a rollback in either catch block.
				MapLayer.Map.Layout.BackendMember.CommitTransaction();
			}
		}

		/// <summary>
		/// Sets the presentation of a map layer for portfolio presentation using symbols.
		/// </summary>
		/// <param name="description">The presentation description specifies columns,
		/// properties, parameters for the presentation. It is recommended to create
		/// it with the static method <c>CreateDefault</c> and change the properties
		/// as needed. This argument cannot be null.</param>
		/// <param name="attributeSizeInfo">The attributeSizeInfo instance to set the
		/// size scaling attributes.</param>
		/// <exception cref="RegioApplicationException"/>
		/// <example><para>Visualize a layer with symbols if a layer has columns <c>"shape_column"</c>, <c>"color_column"</c> and <c>"size_column"</c>:</para>
		/// <code>Layer layer = project.Layout.ActiveMap.GetLayerByLayerName("layer_name");
		/// MapLayer mapLayer = project.Layout.ActiveMap.Layers.Add(layer);
		/// Symbol3DPortfolioPresentationDescription presentationDesc = new Symbol3DPortfolioPresentationDescription().CreateDefault();
		/// 
		/// presentationDesc.ColumnKey_Symbol = "shape_column";
		/// presentationDesc.ColumnKey_Color = "color_column";
		/// presentationDesc.ColumnKey_Size = "size_column";
		/// presentationDesc.UseCharacteristics_Symbol = true; //puts all values corresponding each shape, color, size to the legend
		/// presentationDesc.LegendTitle = "Example symbol presentation legend";
		/// presentationDesc.UseDefaultLegendText = false; //can modify the legend captions
		/// presentationDesc.LegendCaption_Color = "Coloring Header";
		/// presentationDesc.LegendCaption_Size = "Sizing Header";
		/// presentationDesc.LegendCaption_Symbol = "Symbol Header";
		/// 
		/// //size scaling info
		/// AttributeSizingInfo sizeInfo = new AttributeSizingInfo();
		/// sizeInfo.Mode = AttributeSizingMode.Even;
		/// sizeInfo.FromScale = 2; //from scale is a multiplicator used to calculate the symbol size (x1)
		/// sizeInfo.ToScale = 4;
		/// 
		/// try
		/// {
		///		presentationDesc.Values_Color = AttributeCalculator.GetDistinctTextValues<string>(project, layer, "color_column");
		///		//array of Color classes
		///		presentationDesc.Colors = ((TextPalette)project.Palettes.GetByName("Colors.sPal")).CreateColors();
		///		//array of size values
		///		presentationDesc.Values_Size = AttributeCalculator.GetDistinctTextValues<int>(project, layer, "size_column", CalcMode.None);
		///		//array of RgSymbol classes
		///		presentationDesc.Symbols = ((SymbolPalette)project.Palettes.GetByName("Symbols.sym")).CreateSymbols(new RgUnit(UnitType.Pixel));
		///		
		///		mapLayer.SetPresentation(presentationDesc, sizeInfo);
		/// }
		/// catch(RegioApplicationException ex)
		/// {
		///		project.ShowMessage(ex.Message);
		/// }</code>
		/// </example>
		/// <permission cref="MapPermission.ColorChange">This permission is required to make changes on the coloring of a map layer.</permission>
		/// <seealso cref="Symbol3DPortfolioPresentationDescription.CreateDefault"/>
		public void Initialize(Symbol3DPortfolioPresentationDescription description, AttributeSizingInfo attributeSizeInfo)
		{
			// This overload repeats the first Initialize step for step and then adds the size
			// stagger from attributeSizeInfo. The same transaction rules apply.
			MapLayer.Map.Layout.BackendMember.StartTransaction("TA_MapLayer_SetPresentation");
			// A null attributeSizeInfo only fails at the stagger step, after all three dimensions
			// are built. The resulting NullReferenceException goes through the general catch.
			try
			{
				// Prepare the parameter
				Symbol3DPortfolioRendererData data = new Symbol3DPortfolioRendererData();

				//
				// Shape part ...
				//
				data.ColumnID_Shape = ApiTools.ToBackendColumnKey(description.ColumnKey_Symbol);
				// Shape handling is identical to the first overload: the unused-column key selects
				// DefaultSymbol, otherwise value or range mapping is used.
				if (description.ColumnKey_Symbol != "-2147483648")
				{
					if (!MapLayer.Layer.Columns.Exist(description.ColumnKey_Symbol))
						throw new RegioApplicationException(ExceptionReason.ColumnInUnexistent, description.ColumnKey_Symbol);

					data.UsesValues_Shape = description.UseCharacteristics_Symbol;
					data.LegendHeader_Shape = description.LegendCaption_Symbol;
					if (description.UseCharacteristics_Symbol)
					{
						// Value mode again requires a non-empty Values_Symbol, with Symbols
						// matching it in count.
						if (description.Values_Symbol != null && description.Values_Symbol.Length > 0)
						{
							data.Values_Shape = new object[description.Values_Symbol.Length];
							description.Values_Symbol.CopyTo(data.Values_Shape, 0);

							if (description.Symbols != null && description.Symbols.Length == description.Values_Symbol.Length)
							{
								data.Shapes = new SymbolDescription[description.Symbols.Length];
								for (int i = 0; i < description.Symbols.Length; i++)
									data.Shapes[i] = MapLayer.ToInternalSize(description.Symbols[i]).InternalSymbol;
							}
							else
								throw new RegioApplicationException(ExceptionReason.ParameterNullOrEmpty, "Symbols");
						}
						else
							throw new RegioApplicationException(ExceptionReason.ParameterNullOrEmpty, "Values_Symbol");
					}
					else
					{
						data.BoundInclusionMode_Shape = ApiTools.ToInterfaces(description.RangeBoundsMode_Symbol);

						// Only a null Ranges_Symbol is rejected. Zero ranges are accepted if
						// Symbols is also empty.
						if (description.Ranges_Symbol == null)
							throw new RegioApplicationException(ExceptionReason.ParameterNullOrEmpty, "Ranges_Symbol");

						data.Categories_Shape = new CategoryRange[description.Ranges_Symbol.Length];
						for (int i = 0; i < description.Ranges_Symbol.Length; i++)
						{
							data.Categories_Shape[i].LowerBound = description.Ranges_Symbol[i].LowValue;
							data.Categories_Shape[i].UpperBound = description.Ranges_Symbol[i].HighValue;
							data.Categories_Shape[i].InclusionMode = ApiTools.ToInterfaces(description.RangeBoundsMode_Symbol);
						}

						if (description.Symbols != null && description.Symbols.Length == description.Ranges_Symbol.Length)
						{
							data.Shapes = new SymbolDescription[description.Symbols.Length];
							// Range-mode symbols are converted with ToInternalSize exactly as in
							// value mode.
							for (int i = 0; i < description.Symbols.Length; i++)
								data.Shapes[i] = MapLayer.ToInternalSize(description.Symbols[i]).InternalSymbol;
						}
						else
							throw new RegioApplicationException(ExceptionReason.ParameterNullOrEmpty, "Symbols");
					}
				}
				else
				{
					// DefaultSymbol is needed here whenever the shape column is unused.
					if (description.DefaultSymbol == null)
						throw new RegioApplicationException(ExceptionReason.ParameterNullOrEmpty, "DefaultSymbol");

					data.Shapes = new SymbolDescription[1];
					data.Shapes[0] = description.DefaultSymbol.InternalSymbol;
				}

				//
				// Color part ...
				//
				data.ColumnID_Color = ApiTools.ToBackendColumnKey(description.ColumnKey_Color);
				// The color part is unchanged from the first overload, with no conversion of color
				// values.
				if (description.ColumnKey_Color != "-2147483648")
				{
					if (!MapLayer.Layer.Columns.Exist(description.ColumnKey_Color))
						throw new RegioApplicationException(ExceptionReason.ColumnInUnexistent, description.ColumnKey_Color);

					data.UsesValues_Color = description.UseCharacteristics_Color;
					data.LegendHeader_Color = description.LegendCaption_Color;
					if (description.UseCharacteristics_Color)
					{
						if (description.Values_Color != null && description.Values_Color.Length > 0)
						{
							data.Values_Color = new object[description.Values_Color.Length];
							description.Values_Color.CopyTo(data.Values_Color, 0);

							// Colors must pair one to one with Values_Color.
							if (description.Colors != null && description.Colors.Length == description.Values_Color.Length)
							{
								data.Colors = new Color[description.Colors.Length];
								description.Colors.CopyTo(data.Colors, 0);
							}
							else
								throw new RegioApplicationException(ExceptionReason.ParameterNullOrEmpty, "Colors");
						}
						else
							throw new RegioApplicationException(ExceptionReason.ParameterNullOrEmpty, "Values_Color");
					}
					else
					{
						data.BoundInclusionMode_Color = ApiTools.ToInterfaces(description.RangeBoundsMode_Color);
						if (description.Ranges_Color == null)
							throw new RegioApplicationException(ExceptionReason.ParameterNullOrEmpty, "Ranges_Color");

						data.Categories_Color = new CategoryRange[description.Ranges_Color.Length];
						for (int i = 0; i < description.Ranges_Color.Length; i++)
						{
							data.Categories_Color[i].LowerBound = description.Ranges_Color[i].LowValue;
							data.Categories_Color[i].UpperBound = description.Ranges_Color[i].HighValue;
							data.Categories_Color[i].InclusionMode = ApiTools.ToInterfaces(description.RangeBoundsMode_Color);
						}

						// Colors must pair one to one with Ranges_Color.
						if (description.Colors != null && description.Colors.Length == description.Ranges_Color.Length)
						{
							data.Colors = new Color[description.Colors.Length];
							description.Colors.CopyTo(data.Colors, 0);
						}
						else
							throw new RegioApplicationException(ExceptionReason.ParameterNullOrEmpty, "Colors");
					}
				}
				else
				{
					if (description.DefaultSymbol == null)
						throw new RegioApplicationException(ExceptionReason.ParameterNullOrEmpty, "DefaultSymbol");

					data.Colors = new Color[1];
					data.Colors[0] = description.DefaultSymbol.Color;
				}

				//
				// Size part ...
				//
				data.ColumnID_Size = ApiTools.ToBackendColumnKey(description.ColumnKey_Size);
				// The same HasConstantSymbols flag drives Fixation, the mapped sizes and the
				// stagger sizes below, so all of them are expressed in one unit system.
				data.Fixation = MapLayer.HasConstantSymbols ? SizeFixationType.Layout : SizeFixationType.Geo;
				if (description.ColumnKey_Size != "-2147483648")
				{
					if (!MapLayer.Layer.Columns.Exist(description.ColumnKey_Size))
						throw new RegioApplicationException(ExceptionReason.ColumnInUnexistent, description.ColumnKey_Size);

					data.UsesValues_Size = description.UseCharacteristics_Size;
					data.LegendHeader_Size = description.LegendCaption_Size;
					if (description.UseCharacteristics_Size)
					{
						if (description.Values_Size != null && description.Values_Size.Length > 0)
						{
							data.Values_Size = new object[description.Values_Size.Length];
							description.Values_Size.CopyTo(data.Values_Size, 0);

							// Sizes must pair one to one with Values_Size before conversion.
							if (description.Sizes != null && description.Sizes.Length == description.Values_Size.Length)
							{
								data.Sizes = new float[description.Sizes.Length];
								description.Sizes.CopyTo(data.Sizes, 0);

								// Sizes are converted in place on the copy, leaving
								// description.Sizes in external units.
								for (int i = 0; i < data.Sizes.Length; i++)
									data.Sizes[i] = MapLayer.ToInternalSize(data.Sizes[i], MapLayer.HasConstantSymbols);
							}
							else
								throw new RegioApplicationException(ExceptionReason.ParameterNullOrEmpty, "Sizes");
						}
						else
							throw new RegioApplicationException(ExceptionReason.ParameterNullOrEmpty, "Values_Size");
					}
					else
					{
						data.BoundInclusionMode_Size = ApiTools.ToInterfaces(description.RangeBoundsMode_Size);

						if (description.Ranges_Size == null)
							throw new RegioApplicationException(ExceptionReason.ParameterNullOrEmpty, "Ranges_Size");

						data.Categories_Size = new CategoryRange[description.Ranges_Size.Length];
						for (int i = 0; i < description.Ranges_Size.Length; i++)
						{
							data.Categories_Size[i].LowerBound = description.Ranges_Size[i].LowValue;
							data.Categories_Size[i].UpperBound = description.Ranges_Size[i].HighValue;
							data.Categories_Size[i].InclusionMode = ApiTools.ToInterfaces(description.RangeBoundsMode_Size);
						}

						if (description.Sizes != null && description.Sizes.Length == description.Ranges_Size.Length)
						{
							data.Sizes = new float[description.Sizes.Length];
							description.Sizes.CopyTo(data.Sizes, 0);

							// Range-mode sizes are converted the same way as value-mode sizes.
							for (int i = 0; i < data.Sizes.Length; i++)
								data.Sizes[i] = MapLayer.ToInternalSize(data.Sizes[i], MapLayer.HasConstantSymbols);
						}
						else
							throw new RegioApplicationException(ExceptionReason.ParameterNullOrEmpty, "Sizes");
					}
				}
				else
				{
					if (description.DefaultSymbol == null)
						throw new RegioApplicationException(ExceptionReason.ParameterNullOrEmpty, "DefaultSymbol");

					data.Sizes = new float[1];
					// The fallback size again comes from the symbol overload of ToInternalSize.
					data.Sizes[0] = MapLayer.ToInternalSize(description.DefaultSymbol).Size;
				}

				//
				// Stagger part ...
				//
				data.SizeStagger.Type = ApiTools.ToInterfaces(attributeSizeInfo.Mode);
				// The stagger endpoints are converted like every other size. With FromScale 2 and
				// ToScale 4, FirstSize becomes ToInternalSize(2, flag) and LastSize becomes
				// ToInternalSize(4, flag). Only this overload writes SizeStagger.
				data.SizeStagger.FirstSize = MapLayer.ToInternalSize(attributeSizeInfo.FromScale, MapLayer.HasConstantSymbols);
				// LastSize is stored as given relative to FirstSize; no ordering between the two
				// is enforced here.
				data.SizeStagger.LastSize = MapLayer.ToInternalSize(attributeSizeInfo.ToScale, MapLayer.HasConstantSymbols);

				data.DrawObjects = description.DrawObjectOutlines;
				data.DrawTransparent = description.DrawTransparent;

				data.LegendTitle = description.LegendTitle;
				data.LegendSubtitle = description.LegendSubtitle;
				data.AdjustLegendAutomatically = description.UseDefaultLegendText;
				data.ShowLegendObjectCounts = description.ShowLegendObjectCounts;

				//
				// Set the parameter,
				//
				Renderer.SetParameter("DATA", data);
			}
			catch (RegioApplicationException rEx)
			{
				// As in the first overload, a validation error is rolled back and rethrown to the
				// caller.
				MapLayer.Map.Layout.BackendMember.RollbackTransaction();
				throw rEx;
			}
			catch (Exception ex)
			{
				// Renderer or null-reference failures are rolled back and handed to
				// HandleBackendException.
				MapLayer.Map.Layout.BackendMember.RollbackTransaction();
				RegioApplication.HandleBackendException(ex);
			}
			finally
			{
				// The commit call in finally also runs after a rollback, exactly as in the first
				// overload.
				MapLayer.Map.Layout.BackendMember.CommitTransaction();
			}
		}

		//*******************************************************************
		/// <summary>
		/// Gets the presentation description of this map layer presentation.
		/// </summary>
		/// <returns>The presentation description of the map layer.</returns>
		//*******************************************************************
		public Symbol3DPortfolioPresentationDescription GetDescription()
		{
			// The whole read is guarded. A failure in the cast or while converting yields a
			// default description instead of a partially filled one.
			try
			{
				// The method starts from CreateDefault, so any field not written below, such as
				// ranges of a value-mapped dimension, keeps its default value.
				Symbol3DPortfolioPresentationDescription description = Symbol3DPortfolioPresentationDescription.CreateDefault();

				// Get the parameter
				Symbol3DPortfolioRendererData data = (Symbol3DPortfolioRendererData)Renderer.GetParameter("DATA");

				//
				// Shape part ...
				//
				description.ColumnKey_Symbol = ApiTools.ToApiColumnKey(data.ColumnID_Shape);
				// The stored backend column id is turned back into an API key. When the result is
				// the unused-column key, the method falls back to reading DefaultSymbol from the
				// first shape.
				if (description.ColumnKey_Symbol != "-2147483648")
				{
					// The mapping flag and header are restored only for a used column. An unused
					// dimension keeps the defaults from CreateDefault.
					description.UseCharacteristics_Symbol = data.UsesValues_Shape;
					description.LegendCaption_Symbol = data.LegendHeader_Shape;

					if (description.UseCharacteristics_Symbol)
					{
						// Symbols are read only when stored values exist. With an empty
						// Values_Shape, the Symbols field stays at its default even if Shapes is
						// filled.
						if (data.Values_Shape != null && data.Values_Shape.Length > 0)
						{
							description.Values_Symbol = new object[data.Values_Shape.Length];
							data.Values_Shape.CopyTo(description.Values_Symbol, 0);

							// No count check is made on the read side. The lengths of Symbols and
							// Values_Symbol simply follow the stored arrays.
							if (data.Shapes != null)
							{
								description.Symbols = new RgSymbol[data.Shapes.Length];
								// Each stored shape is wrapped in a new RgSymbol for the map's
								// project and passed through ToExternalSize. This reverses the
								// ToInternalSize step done by Initialize.
								for (int i = 0; i < data.Shapes.Length; i++)
									description.Symbols[i] = MapLayer.ToExternalSize(new RgSymbol(MapLayer.Map.Project, ref data.Shapes[i]));
							}
						}
					}
					else
					{
						// In range mode, Categories_Shape is read without a null test, and its
						// length sets the length of Ranges_Symbol.
						description.RangeBoundsMode_Symbol = ApiTools.ToApi(data.BoundInclusionMode_Shape);
						description.Ranges_Symbol = new Range[data.Categories_Shape.Length];
						for (int i = 0; i < data.Categories_Shape.Length; i++)
						{
							// Unlike the in-place category fill in Initialize, each Range is
							// constructed before its bounds are set. Per-category inclusion modes
							// are not read back; only the dimension-wide mode is.
							description.Ranges_Symbol[i] = new Range();
							description.Ranges_Symbol[i].LowValue = data.Categories_Shape[i].LowerBound;
							description.Ranges_Symbol[i].HighValue = data.Categories_Shape[i].UpperBound;
						}

						if (data.Shapes != null)
						{
							description.Symbols = new RgSymbol[data.Shapes.Length];
							for (int i = 0; i < data.Shapes.Length; i++)
								description.Symbols[i] = MapLayer.ToExternalSize(new RgSymbol(MapLayer.Map.Project, ref data.Shapes[i]));
						}
					}
				}
				else if (data.Shapes != null && data.Shapes.Length > 0)
					description.DefaultSymbol = new RgSymbol(MapLayer.Map.Project, ref data.Shapes[0]);

				//
				// Color part ...
				//
				description.ColumnKey_Color = ApiTools.ToApiColumnKey(data.ColumnID_Color);
				// Color read-back mirrors the shape read-back, with plain array copies and no
				// conversion.
				if (description.ColumnKey_Color != "-2147483648")
				{
					description.UseCharacteristics_Color = data.UsesValues_Color;
					description.LegendCaption_Color = data.LegendHeader_Color;

					if (description.UseCharacteristics_Color)
					{
						if (data.Values_Color != null && data.Values_Color.Length > 0)
						{
							description.Values_Color = new object[data.Values_Color.Length];
							data.Values_Color.CopyTo(description.Values_Color, 0);

							// Colors are copied only when stored; otherwise the default from
							// CreateDefault remains.
							if (data.Colors != null)
							{
								description.Colors = new Color[data.Colors.Length];
								data.Colors.CopyTo(description.Colors, 0);
							}
						}
					}
					else
					{
						// The dimension-wide color bound mode is converted back with
						// ApiTools.ToApi.
						description.RangeBoundsMode_Color = ApiTools.ToApi(data.BoundInclusionMode_Color);
						description.Ranges_Color = new Range[data.Categories_Color.Length];
						for (int i = 0; i < data.Categories_Color.Length; i++)
						{
							description.Ranges_Color[i] = new Range();
							description.Ranges_Color[i].LowValue = data.Categories_Color[i].LowerBound;
							description.Ranges_Color[i].HighValue = data.Categories_Color[i].UpperBound;
						}

						if (data.Colors != null)
						{
							description.Colors = new Color[data.Colors.Length];
							data.Colors.CopyTo(description.Colors, 0);
						}
					}
				}
				else if (data.Colors != null && data.Colors.Length > 0)
					description.DefaultSymbol.Color = data.Colors[0];

				//
				// Size part ...
				//
				description.ColumnKey_Size = ApiTools.ToApiColumnKey(data.ColumnID_Size);
				// The size read-back also undoes unit conversion, using the layer's current
				// HasConstantSymbols flag.
				if (description.ColumnKey_Size != "-2147483648")
				{
					description.UseCharacteristics_Size = data.UsesValues_Size;
					description.LegendCaption_Size = data.LegendHeader_Size;

					if (description.UseCharacteristics_Size)
					{
						if (data.Values_Size != null && data.Values_Size.Length > 0)
						{
							description.Values_Size = new object[data.Values_Size.Length];
							data.Values_Size.CopyTo(description.Values_Size, 0);

							if (data.Sizes != null)
							{
								// Sizes are copied, then converted in place. A stored internal
								// value s becomes ToExternalSize(s, flag), which is the inverse
								// direction of Initialize.
								description.Sizes = new float[data.Sizes.Length];
								data.Sizes.CopyTo(description.Sizes, 0);
								for (int i = 0; i < description.Sizes.Length; i++)
									description.Sizes[i] = MapLayer.ToExternalSize(description.Sizes[i], MapLayer.HasConstantSymbols);
							}
						}
					}
					else
					{
						// Range bounds come back unconverted, matching how Initialize stored them.
						description.RangeBoundsMode_Size = ApiTools.ToApi(data.BoundInclusionMode_Size);
						description.Ranges_Size = new Range[data.Categories_Size.Length];
						for (int i = 0; i < data.Categories_Size.Length; i++)
						{
							description.Ranges_Size[i] = new Range();
							description.Ranges_Size[i].LowValue = data.Categories_Size[i].LowerBound;
							description.Ranges_Size[i].HighValue = data.Categories_Size[i].UpperBound;
						}

						if (data.Sizes != null)
						{
							description.Sizes = new float[data.Sizes.Length];
							data.Sizes.CopyTo(description.Sizes, 0);
							// The conversion uses the same flag and overload as the value-mode
							// read above.
							for (int i = 0; i < description.Sizes.Length; i++)
								description.Sizes[i] = MapLayer.ToExternalSize(description.Sizes[i], MapLayer.HasConstantSymbols);
						}
					}
				}
				else if (data.Sizes != null && data.Sizes.Length > 0)
					description.DefaultSymbol.Size = MapLayer.ToExternalSize(data.Sizes[0], MapLayer.HasConstantSymbols);

				// The drawing flags come straight from the stored data, so a previous
				// EnableIndividualBrushes call shows up here as DrawTransparent false.
				description.DrawObjectOutlines = data.DrawObjects;
				description.DrawTransparent = data.DrawTransparent;

				// Legend texts are returned as stored, and AdjustLegendAutomatically maps back to
				// UseDefaultLegendText.
				description.LegendTitle = data.LegendTitle;
				description.LegendSubtitle = data.LegendSubtitle;
				description.UseDefaultLegendText = data.AdjustLegendAutomatically;
				description.ShowLegendObjectCounts = data.ShowLegendObjectCounts;

				// The four legend fonts are replaced with new RgFont instances rather than read
				// from the renderer data.
				description.LegendTitleFont = new RgFont();
				description.LegendSubtitleFont = new RgFont();
				description.LegendCaptionsFont = new RgFont();
				description.LegendItemFont = new RgFont();

				// The returned description is a new object each call, so changing it does not
				// affect the renderer until Initialize is called with it.
				return description;
			}
			catch (Exception ex)
			{
				// On failure, HandleBackendException processes the error. If it returns, a fresh
				// default description is returned instead of partial results.
				RegioApplication.HandleBackendException(ex);
				return Symbol3DPortfolioPresentationDescription.CreateDefault();
			}
		}

		//*******************************************************************
		/// <summary>
		/// Gets the presentation description of this map layer presentation.
		/// </summary>
		/// <param name="sizingInfo">Returns the size scaling attributes.</param>
		/// <returns>The presentation description of the map layer.</returns>
		//*******************************************************************
		public Symbol3DPortfolioPresentationDescription GetDescription(out AttributeSizingInfo sizingInfo)
		{
			// The out parameter is assigned before the try, so it holds a fresh
			// AttributeSizingInfo even when reading the renderer data fails.
			sizingInfo = new AttributeSizingInfo();

			try
			{
				// Apart from the sizing info, this overload builds its description exactly like
				// the parameterless GetDescription.
				Symbol3DPortfolioPresentationDescription description = Symbol3DPortfolioPresentationDescription.CreateDefault();

				// Get the parameter
				Symbol3DPortfolioRendererData data = (Symbol3DPortfolioRendererData)Renderer.GetParameter("DATA");
				
				// sizing info,
				sizingInfo = new AttributeSizingInfo(data.SizeStagger);

				//
				// Shape part ...
				//
				description.ColumnKey_Symbol = ApiTools.ToApiColumnKey(data.ColumnID_Shape);
				// The unused-column key selects the DefaultSymbol fallback from the first stored
				// shape, as in the other overload.
				if (description.ColumnKey_Symbol != "-2147483648")
				{
					description.UseCharacteristics_Symbol = data.UsesValues_Shape;
					description.LegendCaption_Symbol = data.LegendHeader_Shape;

					// In value mode, symbols are restored only when stored values are present.
					if (description.UseCharacteristics_Symbol)
					{
						if (data.Values_Shape != null && data.Values_Shape.Length > 0)
						{
							description.Values_Symbol = new object[data.Values_Shape.Length];
							data.Values_Shape.CopyTo(description.Values_Symbol, 0);

							if (data.Shapes != null)
							{
								description.Symbols = new RgSymbol[data.Shapes.Length];
								// Stored shapes are converted back to external sizes through new
								// RgSymbol instances.
								for (int i = 0; i < data.Shapes.Length; i++)
									description.Symbols[i] = MapLayer.ToExternalSize(new RgSymbol(MapLayer.Map.Project, ref data.Shapes[i]));
							}
						}
					}
					else
					{
						description.RangeBoundsMode_Symbol = ApiTools.ToApi(data.BoundInclusionMode_Shape);
						// Range read-back sizes the array from the stored categories.
						description.Ranges_Symbol = new Range[data.Categories_Shape.Length];
						for (int i = 0; i < data.Categories_Shape.Length; i++)
						{
							description.Ranges_Symbol[i] = new Range();
							description.Ranges_Symbol[i].LowValue = data.Categories_Shape[i].LowerBound;
							description.Ranges_Symbol[i].HighValue = data.Categories_Shape[i].UpperBound;
						}

						if (data.Shapes != null)
						{
							description.Symbols = new RgSymbol[data.Shapes.Length];
							for (int i = 0; i < data.Shapes.Length; i++)
								description.Symbols[i] = MapLayer.ToExternalSize(new RgSymbol(MapLayer.Map.Project, ref data.Shapes[i]));
						}
					}
				}
				else if (data.Shapes != null && data.Shapes.Length > 0)
					description.DefaultSymbol = new RgSymbol(MapLayer.Map.Project, ref data.Shapes[0]);

				//
				// Color part ...
				//
				description.ColumnKey_Color = ApiTools.ToApiColumnKey(data.ColumnID_Color);
				// Color read-back is a straight copy, with no size or unit conversion.
				if (description.ColumnKey_Color != "-2147483648")
				{
					description.UseCharacteristics_Color = data.UsesValues_Color;
					description.LegendCaption_Color = data.LegendHeader_Color;

					if (description.UseCharacteristics_Color)
					{
						if (data.Values_Color != null && data.Values_Color.Length > 0)
						{
							description.Values_Color = new object[data.Values_Color.Length];
							data.Values_Color.CopyTo(description.Values_Color, 0);

							if (data.Colors != null)
							{
								description.Colors = new Color[data.Colors.Length];
								data.Colors.CopyTo(description.Colors, 0);
							}
						}
					}
					else
					{
						description.RangeBoundsMode_Color = ApiTools.ToApi(data.BoundInclusionMode_Color);
						description.Ranges_Color = new Range[data.Categories_Color.Length];
						for (int i = 0; i < data.Categories_Color.Length; i++)
						{
							description.Ranges_Color[i] = new Range();
							description.Ranges_Color[i].LowValue = data.Categories_Color[i].LowerBound;
							description.Ranges_Color[i].HighValue = data.Categories_Color[i].UpperBound;
						}

						if (data.Colors != null)
						{
							description.Colors = new Color[data.Colors.Length];
							data.Colors.CopyTo(description.Colors, 0);
						}
					}
				}
				else if (data.Colors != null && data.Colors.Length > 0)
					description.DefaultSymbol.Color = data.Colors[0];

				//
				// Size part ...
				//
				description.ColumnKey_Size = ApiTools.ToApiColumnKey(data.ColumnID_Size);
				// Size read-back converts each value with ToExternalSize and the current
				// HasConstantSymbols flag.
				if (description.ColumnKey_Size != "-2147483648")
				{
					description.UseCharacteristics_Size = data.UsesValues_Size;
					description.LegendCaption_Size = data.LegendHeader_Size;

					if (description.UseCharacteristics_Size)
					{
						if (data.Values_Size != null && data.Values_Size.Length > 0)
						{
							description.Values_Size = new object[data.Values_Size.Length];
							data.Values_Size.CopyTo(description.Values_Size, 0);

							if (data.Sizes != null)
							{
								description.Sizes = new float[data.Sizes.Length];
								data.Sizes.CopyTo(description.Sizes, 0);
								// Values are converted in place on the copied array, as in the
								// other overload.
								for (int i = 0; i < description.Sizes.Length; i++)
									description.Sizes[i] = MapLayer.ToExternalSize(description.Sizes[i], MapLayer.HasConstantSymbols);
							}
						}
					}
					else
					{
						description.RangeBoundsMode_Size = ApiTools.ToApi(data.BoundInclusionMode_Size);
						description.Ranges_Size = new Range[data.Categories_Size.Length];
						for (int i = 0; i < data.Categories_Size.Length; i++)
						{
							description.Ranges_Size[i] = new Range();
							description.Ranges_Size[i].LowValue = data.Categories_Size[i].LowerBound;
							description.Ranges_Size[i].HighValue = data.Categories_Size[i].UpperBound;
						}

						if (data.Sizes != null)
						{
							description.Sizes = new float[data.Sizes.Length];
							data.Sizes.CopyTo(description.Sizes, 0);
							for (int i = 0; i < description.Sizes.Length; i++)
								description.Sizes[i] = MapLayer.ToExternalSize(description.Sizes[i], MapLayer.HasConstantSymbols);
						}
					}
				}
				else if (data.Sizes != null && data.Sizes.Length > 0)
					description.DefaultSymbol.Size = MapLayer.ToExternalSize(data.Sizes[0], MapLayer.HasConstantSymbols);

				// The flags, legend texts and fonts are filled exactly as in the parameterless
				// GetDescription.
				description.DrawObjectOutlines = data.DrawObjects;
				description.DrawTransparent = data.DrawTransparent;

				description.LegendTitle = data.LegendTitle;
				description.LegendSubtitle = data.LegendSubtitle;
				description.UseDefaultLegendText = data.AdjustLegendAutomatically;
				description.ShowLegendObjectCounts = data.ShowLegendObjectCounts;

				description.LegendTitleFont = new RgFont();
				description.LegendSubtitleFont = new RgFont();
				description.LegendCaptionsFont = new RgFont();
				description.LegendItemFont = new RgFont();

				// The description is returned together with the sizingInfo already assigned above.
				return description;
			}
			catch (Exception ex)
			{
				// On failure, sizingInfo keeps whatever value was last assigned. That is the fresh
				// instance when the failure occurred before SizeStagger was read.
				RegioApplication.HandleBackendException(ex);
				return Symbol3DPortfolioPresentationDescription.CreateDefault();
			}
		} 

		/// <summary>
		/// Returns the ObjectKeys of the objects, containing the specified point.
		/// </summary>
		/// <param name="p">The point.</param>
		/// <returns>ObjectKey of the object containing the specified point.</returns>
		public int GetObjectKeyAt(Point p)
		{
			// The point and the layer's InternalMixin go to the renderer's "KEYAT" query. The
			// result is cast directly to int, so a non-int result throws InvalidCastException.
			return (int)Renderer.GetParameter("KEYAT", p, MapLayer.InternalMixin);
		}

		/// <summary>
		/// Gets the bounding rectangle for the specified object.
		/// </summary>
		/// <param name="ObjectKey">Key of the object, whose bounding rectangle should be determined.</param>
		/// <returns>Boundig rectangle.</returns>
		public SymeLor.GeoMarketing.Shared.RECTANGLE GetSymbolRectangle(int ObjectKey)
		{
			// The renderer returns an internal RectF for the object key, which is wrapped in the
			// shared RECTANGLE type for callers.
			RectF internalRect = (RectF)Renderer.GetParameter("RECTANGLE", ObjectKey, MapLayer.InternalMixin);
			return new RECTANGLE(internalRect);
		}

		/// <summary>
		/// Gets the recommended texts to be used in the legend of this map layer.
		/// </summary>
		/// <remarks>Generates texts for the parameters provided in the input description.
		/// So, it can be used to get these texts after a previous invocation of Visualize with such parameters.
		/// At the same time, it can provide recommendations in appoximation of what would be used, by providing
		/// a local description that has parameters similar to the cosidered target presentation.</remarks>
		/// <param name="description">Target presentation parameters for which the recommended texts are to be determined.</param>
		/// <returns>The targetpresentation parameters, expanded with the recommended texts.</returns>
		public Symbol3DPortfolioPresentationDescription GetDefaultLegendTexts(Symbol3DPortfolioPresentationDescription description)
		{
			// Only the three column ids are filled in this temporary record. The renderer derives
			// its recommended texts from those columns alone.
			Symbol3DPortfolioRendererData intermediateDescription = new Symbol3DPortfolioRendererData();

			// Column keys are converted with the same ApiTools.ToBackendColumnKey call that
			// Initialize uses.
			intermediateDescription.ColumnID_Shape = ApiTools.ToBackendColumnKey(description.ColumnKey_Symbol);
			intermediateDescription.ColumnID_Color = ApiTools.ToBackendColumnKey(description.ColumnKey_Color);
			intermediateDescription.ColumnID_Size = ApiTools.ToBackendColumnKey(description.ColumnKey_Size);

			// The query runs outside any transaction and try block, so renderer failures or a null
			// description propagate directly to the caller.
			Symbol3DPortfolioRendererData recommendedDescription = (Symbol3DPortfolioRendererData)Renderer.GetParameter("LEGEND_DEFAULT_TEXTS", intermediateDescription);

			// Only the title, subtitle and three captions are overwritten. Every other field of
			// the caller's description is left as passed in.
			description.LegendTitle = recommendedDescription.LegendTitle;
			description.LegendSubtitle = recommendedDescription.LegendSubtitle;

			description.LegendCaption_Symbol = recommendedDescription.LegendHeader_Shape;
			description.LegendCaption_Color = recommendedDescription.LegendHeader_Color;
			description.LegendCaption_Size = recommendedDescription.LegendHeader_Size;

			// The same instance that was passed in is returned, now modified.
			return description;
		}
		
		/// <summary>
		/// Tests if the specified formatType is to be used for the coloring of the layer, i.e. if it is to be used (among others) for changes through the "GetSetCoLo..." methods in MapLayer class and Theme class.
		/// </summary>
		/// <param name="formatType">FormatType to be tested.</param>
		/// <returns>Wether the specified FormatType is used for coloring this presentation type or not.</returns>
		public override bool IsFormatTypeUsedForColoring(FormatType formatType)
		{
			// The answer depends only on the layer's geometry type. Any type other than polygon,
			// line or point returns false.
			switch (MapLayer.Layer.Type)
			{
				case LayerType.Polygon:
					// For each of the three handled layer types, only the Symbol format counts as
					// a coloring format.
					return formatType == FormatType.Symbol;

				case LayerType.Line:
					return formatType == FormatType.Symbol;

				case LayerType.Point:
					return formatType == FormatType.Symbol;
			}

			return false;
		}

		/// <summary>
		/// Tests if the specified formatType should be visualized by a column in the dataset (rather then the renderer internally choosing the same format for every object)
		/// </summary>
		/// <param name="formatType">FormatType to be tested.</param>
		/// <returns>Wether the specified FormatType supports individual visualization or not.</returns>
		public override bool IsFormatTypeAssignableAsIndividualAttribute(FormatType formatType)
		{
			// The set of individually assignable formats narrows by layer type: Fill, Pen and Font
			// for polygons, Font and Pen for lines, Font only for points.
			switch (MapLayer.Layer.Type)
			{
				case LayerType.Polygon:
					return formatType == FormatType.Fill || formatType == FormatType.Pen || formatType == FormatType.Font;

				case LayerType.Line:
					return formatType == FormatType.Font || formatType == FormatType.Pen;

				case LayerType.Point:
					return formatType == FormatType.Font;
			}

			// Any other layer type assigns no format individually.
			return false;
		}
		
		/// <summary>
		/// Sets format groups to be used rather than individually set Formats for drawing. Call this method prior to calling e.g. SetSelectionBrush.
		/// </summary>
		public override void EnableIndividualBrushes()
		{
			// This is a read-modify-write of the stored "DATA" record, so all other presentation
			// settings are preserved.
			Symbol3DPortfolioRendererData data = (Symbol3DPortfolioRendererData)Renderer.GetParameter("DATA");
			// Turning DrawTransparent off is the only change this method makes.
			data.DrawTransparent = false;
			// The write happens without a backend transaction, unlike Initialize.
			Renderer.SetParameter("DATA", data);
		}

		/// <summary>
		/// True if the symbol, colour and size columns the presentation uses exist in the layer; an
		/// unused column (key "-2147483648") counts as valid.
		/// </summary>
		public bool ColumnsValid()
		{
			// The keys come from a full GetDescription round trip, which converts the stored
			// backend column ids back to API keys.
			Symbol3DPortfolioPresentationDescription description = GetDescription();
			// All three keys are checked in order: symbol, color, then size.
			foreach (string key in new string[] { description.ColumnKey_Symbol, description.ColumnKey_Color, description.ColumnKey_Size })
			{
				// The first key that is neither the unused-column key nor an existing column ends
				// the check with false.
				if (key != "-2147483648" && !MapLayer.Layer.Columns.Exist(key))
					return false;
			}
			// True is reached only when each of the three keys is either unused or found in the
			// layer's columns.
			return true;
		}
	}
}
