/*
 * Translates between the public dot density description and the renderer's data record, which is
 * stored under the "DATA" parameter. Initialize looks up the description's column, converts the
 * dot size and writes the record inside a backend transaction. GetDescription reads the record
 * back and converts it into a fresh default description. GetDefaultLegendTexts and
 * EnableIndividualBrushes also go through the renderer's parameters, and IsColumnValid checks the
 * stored column key by calling GetDescription.
 */
using System;

namespace SymeLor.GeoMarketing.Api
{
	/// <summary>
	/// Wraps the "DOT_DENSITY" MapLayer presentation type. 
	/// </summary>
	public class DotDensityPresentation : Presentation
	{
		internal DotDensityPresentation(MapLayer ml, SymeLor.GeoMarketing.Interfaces.ILayerRenderer ilr, SymeLor.GeoMarketing.Api.Presentations presentations) 
			: base(ml, ilr, LayerPresentationType.DotDensity, presentations)
		{
		}

		#region Initialization

		/// <summary>
		/// Initializes the DOT_DENSITY presentation of the MapLayer this presentation belongs to.
		/// </summary>
		/// <param name="description">The dot density presentation description.</param>
		public void Initialize(DotDensityPresentationDescription description)
		{
			// The transaction starts before the column lookup, so a missing column is thrown
			// inside the try and reaches the rollback in the catch blocks.
			MapLayer.Map.Layout.BackendMember.StartTransaction("TA_MapLayer_SetPresentation");
			try
			{
				// Determine the column
				Column xcol = this.MapLayer.Layer.Columns[description.ColumnKey];
				// A key that matches no layer column stops initialization before any renderer data
				// is built.
				if (xcol == null)
				{
					throw new RegioApplicationException(
						ExceptionReason.NoSuchDatabaseColumn, 
						description.ColumnKey); 
				}

				SymeLor.GeoMarketing.Interfaces.DotDensityRendererData data = new SymeLor.GeoMarketing.Interfaces.DotDensityRendererData();

				// Grab parameters from public interface
				data.ColumnID = xcol.BackendColumn.ColumnID;
				data.DotColor = description.DotColor;
				data.UnitsPerDot = description.UnitsPerDot;
				data.DrawObjects = description.DrawObjectOutlines;
                data.DrawTransparent = description.DrawTransparent;

				SymeLor.GeoMarketing.Shared.SizeFixationType sizingMode;
				// The conversion depends on whether the layer has constant symbols; it also
				// reports through sizingMode how the internal size is fixed, and that value is
				// stored next to the size.
				data.DotSize = this.MapLayer.ToInternalSize(description.DotSize, MapLayer.HasConstantSymbols, out sizingMode);			
				data.DotSizeFixation = sizingMode;

				data.LegendTitle = description.LegendTitle;
				data.LegendSubtitle = description.LegendSubtitle;
				data.LegendDescription = description.LegendItemString;
				data.AdjustLegendAutomatically = description.UseDefaultLegendText;
				
				// Transfer the parameters into the object's internal data
				Renderer.SetParameter("DATA", data);
			}
			catch (RegioApplicationException e)
			{
				MapLayer.Map.Layout.BackendMember.RollbackTransaction();
				// Application exceptions, such as the missing column above, are passed back to the
				// caller after the rollback.
				throw e;
			}
			catch (Exception e)
			{
				MapLayer.Map.Layout.BackendMember.RollbackTransaction();
				// Any other exception is rolled back and handed to the central backend handler
				// instead of being passed on directly.
				RegioApplication.HandleBackendException(e);
			}
			finally
			{
				// This runs on every exit from the try, including after either catch block has
				// rolled back.
				MapLayer.Map.Layout.BackendMember.CommitTransaction();
			}
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Retrieve the configuration of this DotDensityPresentation.
		/// </summary>
		/// <returns>Returns the configuration of this presentation as an instance of DotDensityPresentationDescription.</returns>
		public DotDensityPresentationDescription GetDescription()
		{
			try
			{
				DotDensityPresentationDescription ddpd = DotDensityPresentationDescription.CreateDefault();
				SymeLor.GeoMarketing.Interfaces.DotDensityRendererData data = (SymeLor.GeoMarketing.Interfaces.DotDensityRendererData) Renderer.GetParameter("DATA");

				// A negative renderer column ID is not formatted as its own value; every negative
				// ID is reported as this one fixed key string.
				ddpd.ColumnKey = data.ColumnID >= 0 ? data.ColumnID.ToString() : "-2147483648";
				ddpd.DotColor = data.DotColor;
				ddpd.UnitsPerDot = data.UnitsPerDot;
				ddpd.DrawObjectOutlines = data.DrawObjects;
				ddpd.DrawTransparent = data.DrawTransparent;
				ddpd.DotSize = this.MapLayer.ToExternalSize(data.DotSize, MapLayer.HasConstantSymbols);	
				ddpd.LegendTitle = data.LegendTitle;
				ddpd.LegendSubtitle = data.LegendSubtitle;
				ddpd.LegendItemString = data.LegendDescription;
				ddpd.UseDefaultLegendText = data.AdjustLegendAutomatically;
				return ddpd;
			}
			catch (Exception e)
			{
				RegioApplication.HandleBackendException(e);
				// If reading or converting the renderer data fails, the caller gets a new default
				// description rather than a partial one.
				return DotDensityPresentationDescription.CreateDefault();
			}
		}

		/// <summary>
		/// Retrieves default legend texts for legend title,
		/// subtitle and item description, depending on the current 
		/// presentation description.
		/// </summary>
		/// <param name="description">Presentation description with main legend texts left empty.</param>
		/// <returns>Returns the description with its legend texts replaced by
		/// suggested defaults</returns>
		public DotDensityPresentationDescription GetDefaultLegendTexts(DotDensityPresentationDescription description)
		{
			Column xcol = this.MapLayer.Layer.Columns[description.ColumnKey];
			if (xcol == null)
			{
				throw new RegioApplicationException(
					ExceptionReason.NoSuchDatabaseColumn, 
					description.ColumnKey);
			}

			SymeLor.GeoMarketing.Interfaces.DotDensityRendererData data = new SymeLor.GeoMarketing.Interfaces.DotDensityRendererData();
			data.ColumnID = xcol.BackendColumn.ColumnID;
			data.UnitsPerDot = description.UnitsPerDot;

			// Only the column ID and units per dot are filled in as input; the renderer returns a
			// record that carries the suggested legend texts.
			data = (SymeLor.GeoMarketing.Interfaces.DotDensityRendererData) Renderer.GetParameter("LEGEND_DEFAULT_TEXTS", data);

			description.LegendTitle = data.LegendTitle;
			description.LegendSubtitle = data.LegendSubtitle;
			description.LegendItemString = data.LegendDescription;

			// The caller's description object itself is changed and returned; only its three
			// legend text fields are replaced.
			return description; // and we're done
		}
		
		#endregion

		#region info overrides

		public override
			bool IsFormatTypeUsedForColoring(FormatType formatType)
		{
			// Every layer type, and any unlisted type, returns false, so this presentation never
			// reports a format type as used for coloring.
			switch (this.MapLayer.Layer.Type) 
			{
				case LayerType.Unknown:		return false;
				case LayerType.Polygon:		return false;
				case LayerType.Line:		return false;
				case LayerType.Point:		return false;
				case LayerType.Object:		return false;
			}
			return false;
		}

		public override
			bool IsFormatTypeAssignableAsIndividualAttribute(FormatType formatType)
		{
			switch (this.MapLayer.Layer.Type) 
			{
				case LayerType.Unknown:		
					return false;

				// On polygon layers, Fill, Font and Pen can be assigned as individual attributes;
				// every other format type and layer type cannot.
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
					return false;

				case LayerType.Point:		
					return false;

				case LayerType.Object:		
					return false;
			}
			return false;
		}

		public override
			void EnableIndividualBrushes()
		{
			// The whole record is read, only DrawTransparent is cleared, and the record is written
			// back, so all other settings stay as they were.
			SymeLor.GeoMarketing.Interfaces.DotDensityRendererData data = (SymeLor.GeoMarketing.Interfaces.DotDensityRendererData)Renderer.GetParameter("DATA");
			data.DrawTransparent = false;
			Renderer.SetParameter("DATA", data);
		}

		#endregion

		/// <summary>
		/// True if the column of the presentation exists in the layer.
		/// </summary>
		public bool IsColumnValid()
		{
			// The key comes from GetDescription, so a negative stored column ID, or the default
			// returned after an error, is checked through that key.
			return MapLayer.Layer.Columns[GetDescription().ColumnKey] != null;
		}
	}
}
