/*
 * Configures a distance-class renderer for one map layer and reads its settings back. Initialize
 * checks the location layer, the group columns and the range count, packs everything into a
 * StarRubiniRendererData and hands it to Renderer under the name DATA inside a backend
 * transaction. GetDescription and its sizing overload read that DATA object back and turn column
 * IDs, categories and pens into API values again, and the validity checks at the end build on
 * GetDescription. The remaining queries only call GetParameter and leave DATA untouched; most of
 * them repeat the same parameter checks and ask the renderer for default legend texts, computed
 * ranges, counts per range or histogram bins through named parameters. The getters therefore
 * reflect the last DATA written, whether by Initialize or by EnableIndividualBrushes.
 */
using System;
using System.Collections.Generic;

using System.Drawing;
using System.IO.Compression;


using FormatType = SymeLor.GeoMarketing.Api.FormatType;


namespace SymeLor.GeoMarketing.Api
{
	/// <summary>
	/// Einige Methoden die die API um die Funktionalität von RubiniDistancesPresentation erweitert.
	/// </summary>
	public class RubiniDistancesPresentation : Presentation
	{
		/// <summary>
		/// RubiniDistancesPresentation Konstruktor
		/// </summary>
		/// <param name="ml"></param>
		internal RubiniDistancesPresentation(MapLayer ml, SymeLor.GeoMarketing.Interfaces.ILayerRenderer ilr, Presentations presentations)
			: base(ml, ilr, LayerPresentationType.RubiniDistances, presentations)
		{
		}

		/// <summary>
		/// Initilaisiert bzw. modifiziert den VBWorld-Klassenentfernungs-Rendererr für diesen Layerinhaber.
		/// </summary>
		/// <param name="description">
		/// Die Informationen über die Klassengrenzen und -werte sowie die Wohnortspezifikation, aufgrund derer die Brushes zugeordnet werden.
		/// </param>
		/// <exception cref="SymeLor.GeoMarketing.Api.RegioApplication.RegioApplicationException">
		/// Die Aktion war wegen unzulässiger Parameter oder E/A-Fehlern nicht möglich.
		/// </exception>
		/// <exception cref="RegioException">im Fehlerfalle</exception>
		public void Initialize(RubiniDistancesPresentationDescription description)
		{
			// All changes run inside a backend transaction named TA_MapLayer_SetPresentation, and
			// the validation errors thrown below are caught by the handlers at the end of this
			// method, which roll it back.
			MapLayer.Map.Layout.BackendMember.StartTransaction("TA_MapLayer_SetPresentation");
			try
			{
				// Prüfung der Parameter
				bool specialLocLayer = ((description.LocationLayerKey != "") && (description.LocationLayerKey != null));
				// A location layer is used only when its key is neither null nor empty. Otherwise
				// the location layer and its group column are not checked, and the renderer gets
				// column ID -1.
				if (specialLocLayer)
				{
					if (!MapLayer.Map.Project.Layers.Exist(description.LocationLayerKey))
					{
						throw new RegioApplicationException((ExceptionReason.LayerKeyUndefined), new object[] { description.LocationLayerKey });
					}

					// The location layer must be a point layer, so an existing layer of any other
					// type is rejected with OperationNotValidOnLayerType.
					if (MapLayer.Map.Project.Layers[description.LocationLayerKey].Type != LayerType.Point)
					{
						throw new RegioApplicationException(ExceptionReason.OperationNotValidOnLayerType);
					}
				}

				// check group column of this layer
				Column groupColumn = MapLayer.Layer.Columns[description.GroupColumnKey];
				// The group column is looked up on this presentation's own layer. A null result
				// for an unknown key becomes ColumnKeyUndefined, carrying that key.
				if (groupColumn == null)
				{
					throw new RegioApplicationException((ExceptionReason.ColumnKeyUndefined), new object[] { description.GroupColumnKey });
				}

				// check localtion group column if nec.
				Column locLayerGroupColumn = null;
				if (specialLocLayer)
				{
					// This column is looked up on the location layer, not on this layer, so
					// LocationGroupColumnKey must name a column of the location layer.
					locLayerGroupColumn = MapLayer.Map.Project.Layers[description.LocationLayerKey].Columns[description.LocationGroupColumnKey];
					if (locLayerGroupColumn == null)
					{
						throw new RegioApplicationException((ExceptionReason.ColumnKeyUndefined), new object[] { description.LocationGroupColumnKey });
					}
				}

				// Between 1 and 100 ranges are accepted, with both limits inclusive. For example,
				// 1 or 100 entries pass, while null, an empty array or 101 entries throw
				// ValueMustBeInRange with 1 and 100 as arguments.
				if ((description.Ranges == null) || (description.Ranges.Length == 0) || (description.Ranges.Length > 100))
				{
					throw new RegioApplicationException((ExceptionReason.ValueMustBeInRange),
						new object[] { 1, 100 });
				}

				// Renderer holen
				SymeLor.GeoMarketing.Interfaces.StarRubiniRendererData rubDat = new SymeLor.GeoMarketing.Interfaces.StarRubiniRendererData();

				// define rangebased mode!
				rubDat.FormatByValue = false;
				// FormatByValue set to false selects range-based classes, so the value list is
				// handed over empty and the classes come from Categories.
				rubDat.Values = new object[0];

				// Renderer konfigurieren
				rubDat.LocationLayerKey = description.LocationLayerKey;
				rubDat.LocalGroupColumnID = groupColumn.BackendColumn.ColumnID;
				// -1 stands for no location group column when no location layer is used.
				// GetDescription turns any negative ID back into int.MinValue as text.
				rubDat.LocationGroupColumnID = specialLocLayer ? locLayerGroupColumn.BackendColumn.ColumnID : -1;
				rubDat.BoundInclusionMode = description.RangeBoundsMode.ToInterfaces();
				rubDat.LengthUnit = description.LengthUnits.ToShared();
				rubDat.DrawObjects = description.DrawObjectOutlines;
				rubDat.Height3D = description.Height3D;
				// There is one category per range, in the same order, and each gets the same
				// inclusion mode as BoundInclusionMode. The elements are filled in place without
				// creating a new instance per slot.
				rubDat.Categories = new SymeLor.GeoMarketing.Interfaces.CategoryRange[description.Ranges.Length];
				for (int i = 0; i < description.Ranges.Length; i++)
				{
					rubDat.Categories[i].LowerBound = description.Ranges[i].LowValue;
					rubDat.Categories[i].UpperBound = description.Ranges[i].HighValue;
					rubDat.Categories[i].InclusionMode = description.RangeBoundsMode.ToInterfaces();
				}

				// Wenn nec. Pens zuweisen
				rubDat.Pens = new SymeLor.GeoMarketing.Shared.PenDescription[description.Ranges.Length];
				// Pens are indexed like the ranges. A range without a pen leaves its slot at the
				// default value, and each given pen is first converted through
				// MapLayer.ToInternalSize.
				for (int iRange = 0; iRange < description.Ranges.Length; iRange++)
				{
					if (description.Ranges[iRange].Pen != null)
					{
						rubDat.Pens[iRange] = MapLayer.ToInternalSize(description.Ranges[iRange].Pen).InternalPen;
					}
				}

				rubDat.LegendTitle = description.LegendTitle;
				rubDat.LegendSubtitle = description.LegendSubtitle;
				// Captions are copied element by element only when given. With null
				// LegendRangeStrings, CategoryCaptions keeps the default of the new data object,
				// and the caption count is not checked against the range count.
				if (description.LegendRangeStrings != null)
				{
					rubDat.CategoryCaptions = new string[description.LegendRangeStrings.Length];
					for (int i = 0; i < description.LegendRangeStrings.Length; i++)
					{
						rubDat.CategoryCaptions[i] = description.LegendRangeStrings[i];
					}
				}
				rubDat.AdjustLegendAutomatically = description.UseDefaultLegendText;
				rubDat.ShowLegendObjectCounts = description.ShowLegendObjectCounts;
				rubDat.LegendColumns = description.LegendColumns;

				// The renderer receives the whole data object in one call, so nothing reaches it
				// if any check above throws.
				Renderer.SetParameter("DATA", rubDat);
			}
			catch (RegioApplicationException rae)
			{
				// Validation errors roll back the transaction and are thrown on to the caller as
				// the same exception object.
				MapLayer.Map.Layout.BackendMember.RollbackTransaction();
				throw rae;
			}
			catch (Exception ex)
			{
				// Any other failure, such as a backend error or a null reference, rolls back and
				// is handed to RegioApplication.HandleBackendException instead of propagating
				// directly.
				MapLayer.Map.Layout.BackendMember.RollbackTransaction();
				RegioApplication.HandleBackendException(ex);
			}
			finally
			{
				MapLayer.Map.Layout.BackendMember.CommitTransaction();
			}
		}

		/// <summary>
		/// Initilaisiert bzw. modifiziert den VBWorld-Klassenentfernungs-Rendererr für diesen Layerinhaber.
		/// </summary>
		/// <param name="description">
		/// Die Informationen über die Klassengrenzen und -werte sowie die Wohnortspezifikation, aufgrund derer die Brushes zugeordnet werden.
		/// </param>
		/// <exception cref="RegioApplicationException">im Fehlerfalle</exception>
		public void Initialize(RubiniDistancesPresentationDescription description, AttributeSizingInfo attributeSizeInfo)
		{
			// This overload applies the same checks and builds the same data as the one-argument
			// overload, and in addition takes the symbol size stagger from attributeSizeInfo.
			MapLayer.Map.Layout.BackendMember.StartTransaction("TA_MapLayer_SetPresentation");
			try
			{
				// Prüfung der Parameter
				bool specialLocLayer = ((description.LocationLayerKey != "") && (description.LocationLayerKey != null));
				if (specialLocLayer)
				{
					if (!MapLayer.Map.Project.Layers.Exist(description.LocationLayerKey))
					{
						throw new RegioApplicationException((ExceptionReason.LayerKeyUndefined), new object[] { description.LocationLayerKey });
					}

					if (MapLayer.Map.Project.Layers[description.LocationLayerKey].Type != LayerType.Point)
					{
						throw new RegioApplicationException(ExceptionReason.OperationNotValidOnLayerType);
					}
				}

				// check group column of this layer
				Column groupColumn = MapLayer.Layer.Columns[description.GroupColumnKey];
				if (groupColumn == null)
				{
					throw new RegioApplicationException((ExceptionReason.ColumnKeyUndefined), new object[] { description.GroupColumnKey });
				}

				// check localtion group column if nec.
				Column locLayerGroupColumn = null;
				if (specialLocLayer)
				{
					locLayerGroupColumn = MapLayer.Map.Project.Layers[description.LocationLayerKey].Columns[description.LocationGroupColumnKey];
					if (locLayerGroupColumn == null)
					{
						throw new RegioApplicationException((ExceptionReason.ColumnKeyUndefined), new object[] { description.LocationGroupColumnKey });
					}
				}

				if ((description.Ranges == null) || (description.Ranges.Length == 0) || (description.Ranges.Length > 100))
				{
					throw new RegioApplicationException((ExceptionReason.ValueMustBeInRange),
						new object[] { 1, 100 });
				}

				// Renderer holen
				SymeLor.GeoMarketing.Interfaces.StarRubiniRendererData rubDat = new SymeLor.GeoMarketing.Interfaces.StarRubiniRendererData();

				// define rangebased mode!
				rubDat.FormatByValue = false;
				rubDat.Values = new object[0];

				// Renderer konfigurieren
				rubDat.LocationLayerKey = description.LocationLayerKey;
				rubDat.LocalGroupColumnID = groupColumn.BackendColumn.ColumnID;
				rubDat.LocationGroupColumnID = specialLocLayer ? locLayerGroupColumn.BackendColumn.ColumnID : -1;
				rubDat.BoundInclusionMode = description.RangeBoundsMode.ToInterfaces();
				rubDat.LengthUnit = description.LengthUnits.ToShared();
				rubDat.DrawObjects = description.DrawObjectOutlines;
				rubDat.Height3D = description.Height3D;
				rubDat.Categories = new SymeLor.GeoMarketing.Interfaces.CategoryRange[description.Ranges.Length];
				for (int i = 0; i < description.Ranges.Length; i++)
				{
					rubDat.Categories[i].LowerBound = description.Ranges[i].LowValue;
					rubDat.Categories[i].UpperBound = description.Ranges[i].HighValue;
					rubDat.Categories[i].InclusionMode = description.RangeBoundsMode.ToInterfaces();
				}

				// Wenn nec. Pens zuweisen
				rubDat.Pens = new SymeLor.GeoMarketing.Shared.PenDescription[description.Ranges.Length];
				for (int iRange = 0; iRange < description.Ranges.Length; iRange++)
				{
					if (description.Ranges[iRange].Pen != null)
					{
						rubDat.Pens[iRange] = MapLayer.ToInternalSize(description.Ranges[iRange].Pen).InternalPen;
					}
				}

				// A null attributeSizeInfo fails here with a NullReferenceException, which the
				// general catch below rolls back and hands on like a backend error. Both end sizes
				// are converted with MapLayer.HasConstantSymbols passed along.
				rubDat.SizeStagger.Type = attributeSizeInfo.Mode.ToInterfaces();
				rubDat.SizeStagger.FirstSize = MapLayer.ToInternalSize(attributeSizeInfo.FromScale, MapLayer.HasConstantSymbols);
				rubDat.SizeStagger.LastSize = MapLayer.ToInternalSize(attributeSizeInfo.ToScale, MapLayer.HasConstantSymbols);

				rubDat.LegendTitle = description.LegendTitle;
				rubDat.LegendSubtitle = description.LegendSubtitle;
				if (description.LegendRangeStrings != null)
				{
					rubDat.CategoryCaptions = new string[description.LegendRangeStrings.Length];
					for (int i = 0; i < description.LegendRangeStrings.Length; i++)
					{
						rubDat.CategoryCaptions[i] = description.LegendRangeStrings[i];
					}
				}
				rubDat.AdjustLegendAutomatically = description.UseDefaultLegendText;
				rubDat.ShowLegendObjectCounts = description.ShowLegendObjectCounts;
				rubDat.LegendColumns = description.LegendColumns;

				Renderer.SetParameter("DATA", rubDat);
			}
			catch (RegioApplicationException rae)
			{
				MapLayer.Map.Layout.BackendMember.RollbackTransaction();
				throw rae;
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
		/// Liefert die Beschreibung der aktuell verwendeten Einfärbung. <BR></BR>
		/// </summary>
		/// <returns>
		/// Klassengrenzeninformationen.
		/// </returns>
		/// <exception cref="RegioApplication.RegioApplicationException">
		/// Die Eigenschaft kann nicht gesetzt werden, da die Klassengrenzen ungültig bzw. der Typbestimmungslayer nicht in der Kartendatei vorhanden ist,
		/// bzw nicht die Eigentümerschaft an der Karte besteht.
		/// </exception>
		/// <exception cref="Exception">im Fehlerfalle</exception>
		public RubiniDistancesPresentationDescription GetDescription()
		{
			// The whole read runs in a try, so a failure yields a default description after
			// HandleBackendException instead of a partly filled one.
			try
			{
				RubiniDistancesPresentationDescription description = RubiniDistancesPresentationDescription.CreateDefault();
				// The cast expects DATA to hold a StarRubiniRendererData. Anything else throws
				// InvalidCastException, which is handled by the catch below.
				SymeLor.GeoMarketing.Interfaces.StarRubiniRendererData rubDat =
					(SymeLor.GeoMarketing.Interfaces.StarRubiniRendererData)Renderer.GetParameter("DATA");

				description.LocationLayerKey = rubDat.LocationLayerKey;
				// The keys are rebuilt from backend column IDs as decimal text, not from the keys
				// passed to Initialize. A negative ID, such as the -1 written for a missing
				// location group column, becomes int.MinValue, giving the text -2147483648.
				description.GroupColumnKey = rubDat.LocalGroupColumnID >= 0 ? rubDat.LocalGroupColumnID.ToString() : int.MinValue.ToString();
				description.LocationGroupColumnKey = rubDat.LocationGroupColumnID >= 0 ? rubDat.LocationGroupColumnID.ToString() : int.MinValue.ToString();
				description.RangeBoundsMode = rubDat.BoundInclusionMode.ToApi();
				description.LengthUnits = rubDat.LengthUnit.ToApi();
				description.DrawObjectOutlines = rubDat.DrawObjects;
				description.Height3D = rubDat.Height3D;

				// One range is rebuilt per category, and the pen array is read at the same index.
				// Pens must therefore be at least as long as Categories, which holds for data
				// written by Initialize because both arrays are sized from the range count.
				description.Ranges = new Range[rubDat.Categories.Length];
				for (int i = 0; i < rubDat.Categories.Length; i++)
				{
					description.Ranges[i] = new Range();
					description.Ranges[i].LowValue = rubDat.Categories[i].LowerBound;
					description.Ranges[i].HighValue = rubDat.Categories[i].UpperBound;
					// Each stored pen is wrapped in RgPen and converted through
					// MapLayer.ToExternalSize, the counterpart of the ToInternalSize call in
					// Initialize.
					description.Ranges[i].Pen = MapLayer.ToExternalSize(new RgPen(rubDat.Pens[i]));
				}

				description.LegendTitle = rubDat.LegendTitle;
				description.LegendSubtitle = rubDat.LegendSubtitle;
				// Captions are copied into a new array, so changing the returned array does not
				// touch the renderer's data.
				description.LegendRangeStrings = new string[rubDat.CategoryCaptions.Length];
				for (int i = 0; i < rubDat.CategoryCaptions.Length; i++)
				{
					description.LegendRangeStrings[i] = rubDat.CategoryCaptions[i];
				}
				description.UseDefaultLegendText = rubDat.AdjustLegendAutomatically;
				description.ShowLegendObjectCounts = rubDat.ShowLegendObjectCounts;
				description.LegendColumns = rubDat.LegendColumns;
				// The legend fonts are not read from the renderer data, so new RgFont objects are
				// returned in their place.
				description.LegendTitleFont = new RgFont();
				description.LegendSubtitleFont = new RgFont();
				description.LegendRangeStringsFont = new RgFont();

				return description;
			}
			catch (Exception ex)
			{
				RegioApplication.HandleBackendException(ex);
				// This line is reached only if HandleBackendException returns instead of throwing,
				// and the caller then gets the values from CreateDefault.
				return RubiniDistancesPresentationDescription.CreateDefault();
			}
		}

		/// <summary>
		/// Liefert die Beschreibung der aktuell verwendeten Einfärbung. <BR></BR>
		/// </summary>
		/// <returns>
		/// Klassengrenzeninformationen.
		/// </returns>
		/// <exception cref="RegioApplication.RegioApplicationException">
		/// Die Eigenschaft kann nicht gesetzt werden, da die Klassengrenzen ungültig bzw. der Typbestimmungslayer nicht in der Kartendatei vorhanden ist,
		/// bzw nicht die Eigentümerschaft an der Karte besteht.
		/// </exception>
		/// <exception cref="Exception">im Fehlerfalle</exception>
		public RubiniDistancesPresentationDescription GetDescription(out AttributeSizingInfo sizingInfo)
		{
			// The out parameter is assigned before the try because C# requires it to be set on
			// every return path, including the default return in the catch.
			sizingInfo = new AttributeSizingInfo();
			try
			{
				RubiniDistancesPresentationDescription description = RubiniDistancesPresentationDescription.CreateDefault();
				SymeLor.GeoMarketing.Interfaces.StarRubiniRendererData rubDat = (SymeLor.GeoMarketing.Interfaces.StarRubiniRendererData)Renderer.GetParameter("DATA");

				// The sizing info is built from the stored SizeStagger, the counterpart of what
				// the two-argument Initialize writes. Unlike the parameterless overload, this one
				// leaves the legend fonts as CreateDefault sets them.
				sizingInfo = new AttributeSizingInfo(rubDat.SizeStagger);

				description.LocationLayerKey = rubDat.LocationLayerKey;
				description.GroupColumnKey = rubDat.LocalGroupColumnID >= 0 ? rubDat.LocalGroupColumnID.ToString() : int.MinValue.ToString();
				description.LocationGroupColumnKey = rubDat.LocationGroupColumnID >= 0 ? rubDat.LocationGroupColumnID.ToString() : int.MinValue.ToString();
				description.RangeBoundsMode = rubDat.BoundInclusionMode.ToApi();
				description.LengthUnits = rubDat.LengthUnit.ToApi();
				description.DrawObjectOutlines = rubDat.DrawObjects;
				description.Height3D = rubDat.Height3D;

				description.Ranges = new Range[rubDat.Categories.Length];
				for (int i = 0; i < rubDat.Categories.Length; i++)
				{
					description.Ranges[i] = new Range();
					description.Ranges[i].LowValue = rubDat.Categories[i].LowerBound;
					description.Ranges[i].HighValue = rubDat.Categories[i].UpperBound;
					description.Ranges[i].Pen = MapLayer.ToExternalSize(new RgPen(rubDat.Pens[i]));
				}

				description.LegendTitle = rubDat.LegendTitle;
				description.LegendSubtitle = rubDat.LegendSubtitle;
				description.LegendRangeStrings = new string[rubDat.CategoryCaptions.Length];
				for (int i = 0; i < rubDat.CategoryCaptions.Length; i++)
				{
					description.LegendRangeStrings[i] = rubDat.CategoryCaptions[i];
				}
				description.UseDefaultLegendText = rubDat.AdjustLegendAutomatically;
				description.ShowLegendObjectCounts = rubDat.ShowLegendObjectCounts;
				description.LegendColumns = rubDat.LegendColumns;

				return description;
			}
			catch (Exception ex)
			{
				RegioApplication.HandleBackendException(ex);
				return RubiniDistancesPresentationDescription.CreateDefault();
			}
		}

		/// <summary>
		/// Initialisiert die Standard-Legendereinträge
		/// </summary>
		/// <param name="description"></param>
		public RubiniDistancesPresentationDescription GetDefaultLegendTexts(RubiniDistancesPresentationDescription description)
		{
			// Prüfung der Parameter
			bool specialLocLayer = ((description.LocationLayerKey != "") && (description.LocationLayerKey != null));
			// The same key, column and range checks as in Initialize apply here, but no
			// transaction is opened and nothing is written to the renderer.
			if (specialLocLayer)
			{
				if (!MapLayer.Map.Project.Layers.Exist(description.LocationLayerKey))
				{
					throw new RegioApplicationException((ExceptionReason.LayerKeyUndefined), new object[] { description.LocationLayerKey });
				}

				if (MapLayer.Map.Project.Layers[description.LocationLayerKey].Type != LayerType.Point)
				{
					throw new RegioApplicationException(ExceptionReason.OperationNotValidOnLayerType);
				}
			}

			// check group column of this layer
			Column groupColumn = MapLayer.Layer.Columns[description.GroupColumnKey];
			if (groupColumn == null)
			{
				throw new RegioApplicationException((ExceptionReason.ColumnKeyUndefined), new object[] { description.GroupColumnKey });
			}

			// check localtion group column if nec.
			Column locLayerGroupColumn = null;
			if (specialLocLayer)
			{
				locLayerGroupColumn = MapLayer.Map.Project.Layers[description.LocationLayerKey].Columns[description.LocationGroupColumnKey];
				if (locLayerGroupColumn == null)
				{
					throw new RegioApplicationException((ExceptionReason.ColumnKeyUndefined), new object[] { description.LocationGroupColumnKey });
				}
			}

			if ((description.Ranges == null) || (description.Ranges.Length == 0) || (description.Ranges.Length > 100))
			{
				throw new RegioApplicationException((ExceptionReason.ValueMustBeInRange),
					new object[] { 1, 100 });
			}

			// Renderer holen
			SymeLor.GeoMarketing.Interfaces.StarRubiniRendererData input = new SymeLor.GeoMarketing.Interfaces.StarRubiniRendererData();

			// define rangebased mode!
			input.FormatByValue = false;
			input.Values = new object[0];

			// Renderer konfigurieren
			input.LocationLayerKey = description.LocationLayerKey;
			input.LocalGroupColumnID = groupColumn.BackendColumn.ColumnID;
			input.LocationGroupColumnID = specialLocLayer ? locLayerGroupColumn.BackendColumn.ColumnID : -1;
			input.BoundInclusionMode = description.RangeBoundsMode.ToInterfaces();
			input.LengthUnit = description.LengthUnits.ToShared();
			input.DrawObjects = description.DrawObjectOutlines;
			input.Height3D = description.Height3D;
			input.Categories = new SymeLor.GeoMarketing.Interfaces.CategoryRange[description.Ranges.Length];
			for (int i = 0; i < description.Ranges.Length; i++)
			{
				input.Categories[i].LowerBound = description.Ranges[i].LowValue;
				input.Categories[i].UpperBound = description.Ranges[i].HighValue;
				input.Categories[i].InclusionMode = description.RangeBoundsMode.ToInterfaces();
			}

			// Only classification settings are sent, without pens or legend fields, and the
			// renderer answers the LEGEND_DEFAULT_TEXTS query with a data object holding the
			// default texts for these categories.
			SymeLor.GeoMarketing.Interfaces.StarRubiniRendererData defaultTexts =
				(SymeLor.GeoMarketing.Interfaces.StarRubiniRendererData)Renderer.GetParameter("LEGEND_DEFAULT_TEXTS", input);

			// The passed description is changed in place and returned, so the caller's object gets
			// the new texts. LegendRangeStrings shares the reply's caption array instead of
			// copying it.
			description.LegendTitle = defaultTexts.LegendTitle;
			description.LegendSubtitle = defaultTexts.LegendSubtitle;
			description.LegendRangeStrings = defaultTexts.CategoryCaptions;

			return description;
		}

		#region distance CC related methods

		/// <summary>
		/// Creates equal sized ranges.
		/// </summary>
		/// <param name="LocationLayerKey"></param>
		/// <param name="GroupColumnKey"></param>
		/// <param name="LocationGroupColumnKey"></param>
		/// <param name="LengthUnits"></param>
		/// <param name="rcMode"></param>
		/// <param name="rbMode"></param>
		/// <param name="rangeCount"></param>
		/// <exception cref="SymeLor.GeoMarketing.Api.RegioApplication.RegioApplicationException">
		/// Die Eigenschaft kann nicht gesetzt werden, da die Klassengrenzen ungültig bzw. der Typbestimmungslayer nicht in der Kartendatei vorhanden ist,
		/// bzw nicht die Eigentümerschaft an der Karte besteht.
		/// </exception>
		public CreateRangesResult CreateRanges(string LocationLayerKey, string GroupColumnKey, string LocationGroupColumnKey,
			GeoLengthUnit LengthUnits, RangeCalcMode rcMode, RangeBoundsMode rbMode,
			int rangeCount)
		{
			// Prüfung der Parameter
			bool specialLocLayer = ((LocationLayerKey != "") && (LocationLayerKey != null));
			// The location layer and group columns are checked as in Initialize, but there is no
			// range array to check here, and rangeCount is passed on unchecked.
			if (specialLocLayer)
			{
				if (!MapLayer.Map.Project.Layers.Exist(LocationLayerKey))
				{
					throw new RegioApplicationException((ExceptionReason.LayerKeyUndefined), new object[] { LocationLayerKey });
				}

				if (MapLayer.Map.Project.Layers[LocationLayerKey].Type != LayerType.Point)
				{
					throw new RegioApplicationException(ExceptionReason.OperationNotValidOnLayerType);
				}
			}

			// check group column of this layer
			Column groupColumn = MapLayer.Layer.Columns[GroupColumnKey];
			if (groupColumn == null)
			{
				throw new RegioApplicationException((ExceptionReason.ColumnKeyUndefined), new object[] { GroupColumnKey });
			}

			// check localtion group column if nec.
			Column locLayerGroupColumn = null;
			if (specialLocLayer)
			{
				locLayerGroupColumn = MapLayer.Map.Project.Layers[LocationLayerKey].Columns[LocationGroupColumnKey];
				if (locLayerGroupColumn == null)
				{
					throw new RegioApplicationException((ExceptionReason.ColumnKeyUndefined), new object[] { LocationGroupColumnKey });
				}
			}

			// map api to interop values
			int locationGroupColumnId = specialLocLayer ? locLayerGroupColumn.BackendColumn.ColumnID : -1;
			// The PARTITION query gets its arguments in this order: location layer key, group
			// column ID, location group column ID or -1, length unit, partition type, inclusion
			// mode and requested range count.
			object[] partitionResultParam = new object[]
				{ LocationLayerKey, groupColumn.BackendColumn.ColumnID, locationGroupColumnId,
					LengthUnits.ToShared(), rcMode.ToPartitionType(), rbMode.ToInterfaces(), rangeCount };

			// call backend
			SymeLor.GeoMarketing.Interfaces.PartitionReply par =
				(SymeLor.GeoMarketing.Interfaces.PartitionReply)
				Renderer.GetParameter("PARTITION", partitionResultParam);

			CreateRangesResult result = new CreateRangesResult();
			// A null reply returns a CreateRangesResult with every field at its default instead of
			// throwing.
			if (par == null)
			{
				return result;
			}
			// Lower and upper bounds go into parallel arrays of equal length, where index i
			// describes range i. Minimum and Maximum are copied as reported.
			result.LowValues = new decimal[par.Categories.Length];
			result.HighValues = new decimal[par.Categories.Length];
			result.MinValue = par.Minimum;
			result.MaxValue = par.Maximum;
			for (int i = 0; i < par.Categories.Length; i++)
			{
				result.LowValues[i] = par.Categories[i].LowerBound;
				result.HighValues[i] = par.Categories[i].UpperBound;
			}
			// Counts are copied only when the reply has some. For a null or empty Counts array,
			// the result keeps its default Counts value.
			if (par.Counts != null && par.Counts.Length > 0)
			{
				result.Counts = new int[par.Counts.Length];
				par.Counts.CopyTo(result.Counts, 0);
			}

			return result;
		}

		/// <summary>
		/// Counts objects per given range. It runs the same checks as Initialize, including the 1
		/// to 100 range limit, and converts the ranges to categories with one shared inclusion
		/// mode. It returns the PARTITION_COUNT array unchanged, which is null if the backend
		/// answers null.
		/// </summary>
		public int[] CountObjectsInRanges(string LocationLayerKey, string GroupColumnKey, string LocationGroupColumnKey,
			GeoLengthUnit LengthUnits, Range[] ranges, RangeBoundsMode BoundsMode)
		{
			// Prüfung der Parameter
			bool specialLocLayer = ((LocationLayerKey != "") && (LocationLayerKey != null));
			if (specialLocLayer)
			{
				if (!MapLayer.Map.Project.Layers.Exist(LocationLayerKey))
				{
					throw new RegioApplicationException((ExceptionReason.LayerKeyUndefined), new object[] { LocationLayerKey });
				}

				if (MapLayer.Map.Project.Layers[LocationLayerKey].Type != LayerType.Point)
				{
					throw new RegioApplicationException(ExceptionReason.OperationNotValidOnLayerType);
				}
			}

			// check group column of this layer
			Column groupColumn = MapLayer.Layer.Columns[GroupColumnKey];
			if (groupColumn == null)
			{
				throw new RegioApplicationException((ExceptionReason.ColumnKeyUndefined), new object[] { GroupColumnKey });
			}

			// check localtion group column if nec.
			Column locLayerGroupColumn = null;
			if (specialLocLayer)
			{
				locLayerGroupColumn = MapLayer.Map.Project.Layers[LocationLayerKey].Columns[LocationGroupColumnKey];
				if (locLayerGroupColumn == null)
				{
					throw new RegioApplicationException((ExceptionReason.ColumnKeyUndefined), new object[] { LocationGroupColumnKey });
				}
			}

			if ((ranges == null) || (ranges.Length == 0) || (ranges.Length > 100))
			{
				throw new RegioApplicationException((ExceptionReason.ValueMustBeInRange),
					new object[] { 1, 100 });
			}

			// map api to interop values
			int locationGroupColumnId = specialLocLayer ? locLayerGroupColumn.BackendColumn.ColumnID : -1;

			SymeLor.GeoMarketing.Interfaces.CategoryRange[] categories = new SymeLor.GeoMarketing.Interfaces.CategoryRange[ranges.Length];
			for (int i = 0; i < ranges.Length; i++)
			{
				categories[i].LowerBound = ranges[i].LowValue;
				categories[i].UpperBound = ranges[i].HighValue;
				categories[i].InclusionMode = BoundsMode.ToInterfaces();
			}

			// Unlike PARTITION, this query takes the categories themselves instead of a
			// calculation mode and a range count.
			object[] distCountsParam = new object[] { LocationLayerKey, groupColumn.BackendColumn.ColumnID, locationGroupColumnId,
					LengthUnits.ToShared(), categories };

			// call backend
			int[] counts =
				(int[])Renderer.GetParameter("PARTITION_COUNT", distCountsParam);

			return counts;
		}

		/// <summary>
		/// Creates histogram heights.
		/// </summary>
		/// <param name="LocationLayerKey"></param>
		/// <param name="MatchColumnKey"></param>
		/// <param name="LocationColumnKey"></param>
		/// <param name="LengthUnit"></param>
		/// <param name="heights"></param>
		/// <param name="minimum"></param>
		/// <param name="maximum"></param>
		public void CreateHistogram(string LocationLayerKey, string MatchColumnKey,
			string LocationColumnKey, GeoLengthUnit LengthUnit, uint[] heights,
			out decimal minimum, out decimal maximum)
		{
			// A null location layer skips the location column check below.
			Layer locationLayer = MapLayer.Layer.Project.Layers[LocationLayerKey];
			Column analysisColumn = MapLayer.Layer.Columns[MatchColumnKey];

			if (analysisColumn == null)
			{
				throw new RegioApplicationException(ExceptionReason.ColumnKeyUndefined, new object[] { MatchColumnKey });
			}

			// When a location layer is found, analysisColumn is replaced by that layer's location
			// column, so after the match column only the location column is checked.
			if (locationLayer != null)
			{
				analysisColumn = locationLayer.Columns[LocationColumnKey];
				if (analysisColumn == null)
				{
					throw new RegioApplicationException(ExceptionReason.ColumnKeyUndefined, new object[] { LocationColumnKey });
				}
			}

			// Both column keys are parsed as integers and sent as column IDs, so non-numeric keys
			// throw FormatException here. The number of bins requested is the length of heights.
			SymeLor.GeoMarketing.Interfaces.HistogramReply histReply =
				(SymeLor.GeoMarketing.Interfaces.HistogramReply)Renderer.GetParameter("HISTOGRAM",
					LocationLayerKey,
					int.Parse(MatchColumnKey),
					int.Parse(LocationColumnKey),
					LengthUnit, heights.Length);

			// heights is filled in place from index 0 and must be allocated by the caller, while
			// minimum and maximum receive the values reported by the backend.
			histReply.Heights.CopyTo(heights, 0);
			minimum = histReply.Minimum;
			maximum = histReply.Maximum;
		}

		/// <summary>
		/// Creates histogram heights for the distances between the given bounds. Without a location
		/// layer the location column is not used, as in CountObjectsInRanges.
		/// </summary>
		public void CreateHistogramInRange(string LocationLayerKey, string MatchColumnKey,
			string LocationColumnKey, GeoLengthUnit LengthUnit, uint[] heights,
			decimal lowerBound, decimal upperBound)
		{
			Layer locationLayer = MapLayer.Layer.Project.Layers[LocationLayerKey];
			Column groupColumn = MapLayer.Layer.Columns[MatchColumnKey];

			if (groupColumn == null)
			{
				throw new RegioApplicationException(ExceptionReason.ColumnKeyUndefined, new object[] { MatchColumnKey });
			}

			// -1 marks that no location group column is used, as in Initialize and CreateRanges.
			int locationGroupColumnId = -1;
			if (locationLayer != null)
			{
				Column locLayerGroupColumn = locationLayer.Columns[LocationColumnKey];
				if (locLayerGroupColumn == null)
				{
					throw new RegioApplicationException(ExceptionReason.ColumnKeyUndefined, new object[] { LocationColumnKey });
				}
				locationGroupColumnId = locLayerGroupColumn.BackendColumn.ColumnID;
			}

			// Instead of a HISTOGRAM query, the bins are expressed as categories from
			// MapLayer.HistogramCategories between lowerBound and upperBound, and are counted with
			// PARTITION_COUNT.
			int[] counts = (int[])Renderer.GetParameter("PARTITION_COUNT", LocationLayerKey, groupColumn.BackendColumn.ColumnID,
				locationGroupColumnId, LengthUnit.ToShared(), MapLayer.HistogramCategories(heights.Length, lowerBound, upperBound));
			// Each count is cast to uint and written at the same index, so heights must be at
			// least as long as the returned array.
			for (int i = 0; i < counts.Length; i++)
				heights[i] = (uint)counts[i];
		}

		#endregion

		/// <summary>
		/// Indicates whether a formatType is used for the appearance of a layer.
		/// </summary>
		/// <param name="formatType"></param>
		public override bool IsFormatTypeUsedForColoring(FormatType formatType)
		{
			// Every branch returns false, so no format type counts as used for coloring with this
			// presentation on any layer type.
			switch (MapLayer.Layer.Type)
			{
				case LayerType.Unknown:
					{
						return false;
					}
				case LayerType.Polygon:
					{
						return false;
					}
				case LayerType.Line:
					{
						return false;
					}
				case LayerType.Point:
					{
						return false;
					}
				case LayerType.Object:
					{
						return false;
					}
				default:
					{
						return false;
					}
			}
		}

		/// <summary>
		/// Indicates whether a formatType is use for individial graphical analysis.
		/// </summary>
		/// <param name="formatType"></param>
		/// <returns></returns>
		public override bool IsFormatTypeAssignableAsIndividualAttribute(FormatType formatType)
		{
			// Only two combinations return true: polygon layers with Fill, Font or Pen, and point
			// layers with Font or Symbol. All other layer types and formats give false.
			switch (MapLayer.Layer.Type)
			{
				case LayerType.Unknown:
					{
						return false;
					}
				case LayerType.Polygon:
					{
						switch (formatType)
						{
							case FormatType.Fill:
							case FormatType.Font:
							case FormatType.Pen:
								{
									return true;
								}
							default:
								{
									return false;
								}
						}
					}
				case LayerType.Line:
					{
						return false;
					}
				case LayerType.Point:
					{
						switch (formatType)
						{
							case FormatType.Font:
							case FormatType.Symbol:

								return true;
							default:
								return false;
						}
					}
				case LayerType.Object:
					{
						return false;
					}
				default:
					{
						return false;
					}
			}
		}

		/// <summary>
		/// See RubiniSizesPresentation.
		/// </summary>
		public override void EnableIndividualBrushes()
		{
			// The current DATA object is read and set back unchanged, so the renderer receives its
			// present configuration again.
			SymeLor.GeoMarketing.Interfaces.StarRubiniRendererData rubDat =
				(SymeLor.GeoMarketing.Interfaces.StarRubiniRendererData)Renderer.GetParameter("DATA");

			Renderer.SetParameter("DATA", rubDat);
		}

		/// <summary>
		/// True if the group column of the presentation exists in the layer.
		/// </summary>
		public bool IsColumnValid()
		{
			// GroupColumnKey from GetDescription holds the backend column ID as text, so this
			// lookup depends on Columns resolving that form. If GetDescription falls back to
			// defaults, the default key is the one checked.
			return MapLayer.Layer.Columns[GetDescription().GroupColumnKey] != null;
		}

		/// <summary>
		/// True if the location layer of the presentation holds its location group column; without a
		/// location layer no such column is used, so it counts as valid.
		/// </summary>
		public bool IsLocationMatchColumnValid()
		{
			RubiniDistancesPresentationDescription description = GetDescription();
			if (description.LocationLayerKey == null || description.LocationLayerKey == "")
				return true;
			// The location column is looked up on the location layer named in the stored data, and
			// an unknown layer gives false.
			Layer locationLayer = MapLayer.Map.Project.Layers[description.LocationLayerKey];
			return locationLayer != null && locationLayer.Columns[description.LocationGroupColumnKey] != null;
		}
	}
}
