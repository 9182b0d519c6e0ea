/*
 * Translates between the public pictogram description and the PictogramRendererData that the
 * renderer keeps under its "DATA" parameter. Initialize checks the column keys, turns them into
 * backend column ids and the symbols into internal sizes, copies the flags and legend texts, and
 * sets DATA inside a backend transaction that is committed on success and rolled back when an
 * exception is thrown. GetDescription reads DATA back and reverses each conversion. The remaining
 * methods send other named queries to the renderer or change DATA in place, and the two overrides
 * decide by layer type which format types this presentation uses.
 */
using System;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api
{
	public class PictogramPresentation : Presentation
	{

		/// <summary>
		/// Only code in this assembly can create it; the base receives the Pictogram presentation
		/// type along with the layer and renderer.
		/// </summary>
		internal PictogramPresentation(MapLayer ml, ILayerRenderer ilr, Presentations presentations)
			: base(ml, ilr, LayerPresentationType.Pictogram, presentations)
		{ }


		public void Initialize(PictogramPresentationDescription description)
		{
			// The transaction opens before validation, so a failed check also reaches a catch
			// block below and is rolled back.
			MapLayer.Map.Layout.BackendMember.StartTransaction("TA_MapLayer_SetPresentation");
			try
			{
				// A null or empty key list is rejected, because without columns there is nothing
				// to draw.
				if (description.ColumnKeys == null || description.ColumnKeys.Length == 0)
					throw new RegioApplicationException(ExceptionReason.InvalidArgument);

				// make sure all columns exist
				for (int c = 0; c < description.ColumnKeys.Length; ++c)
				{
					// Stops at the first missing key and names that key in the exception.
					if (!MapLayer.Layer.Columns.Exist(description.ColumnKeys[c]))
						throw new RegioApplicationException(ExceptionReason.ColumnNotFound, description.ColumnKeys[c]);
				}

				PictogramRendererData data = new PictogramRendererData();

				// column backend ids
				data.ColumnIDs = new int[description.ColumnKeys.Length];
				for (int i = 0; i < description.ColumnKeys.Length; i++)
				{
					data.ColumnIDs[i] = ApiTools.ToBackendColumnKey(description.ColumnKeys[i]);
				}

				// symbols
				data.Pictograms = new SymbolDescription[data.ColumnIDs.Length];
				// There is one pictogram per column, never one per symbol: with 3 columns and 2
				// symbols the third column gets SymbolDescription.CreateDefault(), and with 3
				// columns and 5 symbols the last two symbols are ignored.
				for (int i = 0; i < data.Pictograms.Length; i++)
				{
					if (description.Symbols != null && i < description.Symbols.Length)
                        data.Pictograms[i] = MapLayer.ToInternalSize(description.Symbols[i]).InternalSymbol;
					else
						data.Pictograms[i] = SymbolDescription.CreateDefault();
				}

				data.DrawObjects			= description.DrawObjectOutlines;
				data.DrawTransparent		= description.DrawTransparent;
				data.AlignPictograms		= description.AlignPictograms;
				data.PictogramAlignment		= description.Alignment;
				data.LegendTitle			= description.LegendTitle;
				data.LegendSubtitle			= description.LegendSubtitle;
				
				// The captions are copied element by element, so later changes to the caller's
				// array do not reach the renderer data; when they are null, PictogramCaptions
				// keeps whatever a new PictogramRendererData holds.
				if (description.LegendPictogramCaptions != null)
				{
					data.PictogramCaptions	= new string[description.LegendPictogramCaptions.Length];
					for (int i = 0; i < description.LegendPictogramCaptions.Length; i++)
					{
						data.PictogramCaptions[i] = description.LegendPictogramCaptions[i];
					}
				}
				
				data.AdjustLegendAutomatically = description.UseDefaultLegendText;
				data.ShowLegendObjectCounts		= description.ShowLegendObjectCounts;
				data.LegendColumns				= description.LegendColumns;

				// DATA is set before the commit, so a failure in SetParameter is still rolled back
				// by a catch block.
				Renderer.SetParameter("DATA", data);
				MapLayer.Map.Layout.BackendMember.CommitTransaction();
			}
			catch (RegioApplicationException ex)
			{
				// Application exceptions are rethrown to the caller after the rollback.
				MapLayer.Map.Layout.BackendMember.RollbackTransaction();
				throw ex;
			}
			catch (Exception ex2)
			{
				// Any other exception is rolled back and then passed to the application's backend
				// exception handler instead of being rethrown here.
				MapLayer.Map.Layout.BackendMember.RollbackTransaction();
				RegioApplication.HandleBackendException(ex2);
			}
		}

        /// <summary>
        /// Does the same as the one-argument Initialize and also stores a size stagger built from
        /// attributeSizeInfo.
        /// </summary>
        public void Initialize(PictogramPresentationDescription description, AttributeSizingInfo attributeSizeInfo)
        {
            MapLayer.Map.Layout.BackendMember.StartTransaction("TA_MapLayer_SetPresentation");
            try
            {
                if (description.ColumnKeys == null || description.ColumnKeys.Length == 0)
                    throw new RegioApplicationException(ExceptionReason.InvalidArgument);

                // make sure all columns exist
                for (int c = 0; c < description.ColumnKeys.Length; ++c)
                {
                    if (!MapLayer.Layer.Columns.Exist(description.ColumnKeys[c]))
                        throw new RegioApplicationException(ExceptionReason.ColumnNotFound, description.ColumnKeys[c]);
                }

                PictogramRendererData data = new PictogramRendererData();

                // column backend ids
                data.ColumnIDs = new int[description.ColumnKeys.Length];
                for (int i = 0; i < description.ColumnKeys.Length; i++)
                {
                    data.ColumnIDs[i] = ApiTools.ToBackendColumnKey(description.ColumnKeys[i]);
                }

                // symbols
                data.Pictograms = new SymbolDescription[data.ColumnIDs.Length];
                for (int i = 0; i < data.Pictograms.Length; i++)
                {
                    if (description.Symbols != null && i < description.Symbols.Length)
                        data.Pictograms[i] = MapLayer.ToInternalSize(description.Symbols[i]).InternalSymbol;
                    else
                        data.Pictograms[i] = SymbolDescription.CreateDefault();
                }

                data.SizeStagger.Type = ApiTools.ToInterfaces(attributeSizeInfo.Mode);
                // FromScale and ToScale are converted to internal sizes under the layer's
                // HasConstantSymbols setting and become the first and last sizes of the stagger.
                data.SizeStagger.FirstSize = MapLayer.ToInternalSize(attributeSizeInfo.FromScale, MapLayer.HasConstantSymbols);
                data.SizeStagger.LastSize = MapLayer.ToInternalSize(attributeSizeInfo.ToScale, MapLayer.HasConstantSymbols);

                data.DrawObjects = description.DrawObjectOutlines;
                data.DrawTransparent = description.DrawTransparent;
                data.AlignPictograms = description.AlignPictograms;
                data.PictogramAlignment = description.Alignment;
                data.LegendTitle = description.LegendTitle;
                data.LegendSubtitle = description.LegendSubtitle;

                if (description.LegendPictogramCaptions != null)
                {
                    data.PictogramCaptions = new string[description.LegendPictogramCaptions.Length];
                    for (int i = 0; i < description.LegendPictogramCaptions.Length; i++)
                    {
                        data.PictogramCaptions[i] = description.LegendPictogramCaptions[i];
                    }
                }

                data.AdjustLegendAutomatically = description.UseDefaultLegendText;
                data.ShowLegendObjectCounts = description.ShowLegendObjectCounts;
                data.LegendColumns = description.LegendColumns;

                Renderer.SetParameter("DATA", data);
                MapLayer.Map.Layout.BackendMember.CommitTransaction();
            }
            catch (RegioApplicationException ex)
            {
                MapLayer.Map.Layout.BackendMember.RollbackTransaction();
                throw ex;
            }
            catch (Exception ex2)
            {
                MapLayer.Map.Layout.BackendMember.RollbackTransaction();
                RegioApplication.HandleBackendException(ex2);
            }
        }

	    /// <summary>
	    /// Builds the public description from DATA, doing each conversion of Initialize in reverse.
	    /// </summary>
	    public PictogramPresentationDescription GetDescription()
		{
			try
			{
				// Starts from the default description, so any field that DATA does not supply, or
				// whose array in DATA is null, keeps its default value.
				PictogramPresentationDescription ret = PictogramPresentationDescription.CreateDefault();
				
				// The cast requires DATA to hold a PictogramRendererData; any other value throws
				// InvalidCastException, which the catch block below handles.
				PictogramRendererData data = (PictogramRendererData)Renderer.GetParameter("DATA");

				// convert columns
				if (data.ColumnIDs != null)
				{
					ret.ColumnKeys = new string[data.ColumnIDs.Length];
					for (int i = 0; i < data.ColumnIDs.Length; i++)
                        ret.ColumnKeys[i] = ApiTools.ToApiColumnKey(data.ColumnIDs[i]);
				}

				// convert symbols
				if (data.Pictograms != null)
				{
					ret.Symbols = new RgSymbol[data.Pictograms.Length];
					for (int i = 0; i < data.Pictograms.Length; i++)
						ret.Symbols[i] = MapLayer.ToExternalSize(new RgSymbol(MapLayer.Map.Project, ref data.Pictograms[i]));
				}

				ret.DrawObjectOutlines			= data.DrawObjects;
				ret.DrawTransparent				= data.DrawTransparent;
				ret.AlignPictograms				= data.AlignPictograms;
				ret.Alignment					= data.PictogramAlignment;
				ret.LegendTitle					= data.LegendTitle;
				ret.LegendSubtitle				= data.LegendSubtitle;

				if (data.PictogramCaptions != null)
				{
					ret.LegendPictogramCaptions	= new string[data.PictogramCaptions.Length];
					for (int i = 0; i < data.PictogramCaptions.Length; i++)
					{
						ret.LegendPictogramCaptions[i] = data.PictogramCaptions[i];
					}
				}

				ret.UseDefaultLegendText = data.AdjustLegendAutomatically;
				ret.ShowLegendObjectCounts		= data.ShowLegendObjectCounts;
				ret.LegendColumns				= data.LegendColumns;
				
				// The legend fonts are set to new RgFont instances and are never read from DATA.
				ret.LegendTitleFont				= new RgFont();
				ret.LegendSubtitleFont			= new RgFont();
				ret.LegendPictogramCaptionsFont = new RgFont();
				
				return ret;
			}
			catch (Exception ex)
			{
				// If the handler returns, the caller gets a default description instead of an
				// exception.
				RegioApplication.HandleBackendException(ex);
				return PictogramPresentationDescription.CreateDefault();
			}
		}

        /// <summary>
        /// Same as GetDescription() but also returns the size stagger; this overload does not
        /// replace the legend fonts.
        /// </summary>
        public PictogramPresentationDescription GetDescription(out AttributeSizingInfo sizingInfo)
        {
            // The out parameter is assigned before the try block, so it has a value even when
            // reading DATA fails.
            sizingInfo = new AttributeSizingInfo();
            try
            {
                PictogramPresentationDescription ret = PictogramPresentationDescription.CreateDefault();

                PictogramRendererData data = (PictogramRendererData)Renderer.GetParameter("DATA");

                sizingInfo = new AttributeSizingInfo(data.SizeStagger);

                // convert columns
                if (data.ColumnIDs != null)
                {
                    ret.ColumnKeys = new string[data.ColumnIDs.Length];
                    for (int i = 0; i < data.ColumnIDs.Length; i++)
                        ret.ColumnKeys[i] = ApiTools.ToApiColumnKey(data.ColumnIDs[i]);
                }

                // convert symbols
                if (data.Pictograms != null)
                {
                    ret.Symbols = new RgSymbol[data.Pictograms.Length];
                    for (int i = 0; i < data.Pictograms.Length; i++)
                        ret.Symbols[i] = MapLayer.ToExternalSize(new RgSymbol(MapLayer.Map.Project, ref data.Pictograms[i]));
                }

                ret.DrawObjectOutlines = data.DrawObjects;
                ret.DrawTransparent = data.DrawTransparent;
                ret.AlignPictograms = data.AlignPictograms;
                ret.Alignment = data.PictogramAlignment;
                ret.LegendTitle = data.LegendTitle;
                ret.LegendSubtitle = data.LegendSubtitle;

                if (data.PictogramCaptions != null)
                {
                    ret.LegendPictogramCaptions = new string[data.PictogramCaptions.Length];
                    for (int i = 0; i < data.PictogramCaptions.Length; i++)
                    {
                        ret.LegendPictogramCaptions[i] = data.PictogramCaptions[i];
                    }
                }

                ret.UseDefaultLegendText = data.AdjustLegendAutomatically;
                ret.ShowLegendObjectCounts = data.ShowLegendObjectCounts;
                ret.LegendColumns = data.LegendColumns;

                return ret;
            }
            catch (Exception ex)
            {
                RegioApplication.HandleBackendException(ex);
                return PictogramPresentationDescription.CreateDefault();
            }
        }

		/// <summary>
		/// Hit test: the renderer takes the point together with the layer's internal mixin and
		/// returns an object key, which is cast to int.
		/// </summary>
		public int GetObjectKeyAt(Point p)
		{
			return (int)Renderer.GetParameter("KEYAT", p, MapLayer.InternalMixin);
		}

		public RECTANGLE GetSymbolRectangle(int ObjectKey)
		{
			// The renderer's RectF for the object is wrapped in the public RECTANGLE type.
			RectF rect = (RectF)Renderer.GetParameter("RECTANGLE", ObjectKey, MapLayer.InternalMixin);
			return new RECTANGLE(rect);
		}

		/// <summary>
		/// Asks the renderer for default legend texts for the given columns, writes title, subtitle
		/// and captions into the passed description, and returns that same instance; no transaction
		/// is opened and DATA is left unchanged.
		/// </summary>
		public PictogramPresentationDescription GetDefaultLegendTexts(PictogramPresentationDescription description)
        {
            for (int c = 0; c < description.ColumnKeys.Length; ++c)
            {
                Column col = MapLayer.Layer.Columns[description.ColumnKeys[c]];
                // Here a missing column is detected by the indexer returning null, not by
                // Columns.Exist.
                if (col == null)
                    throw new RegioApplicationException(ExceptionReason.ColumnNotFound, description.ColumnKeys[c]);
            }

            // A temporary data object carrying only the column ids is the argument of the query.
            PictogramRendererData data = new PictogramRendererData();

            // column backend ids
            int[] columns = new int[description.ColumnKeys.Length];
            for (int i = 0; i < description.ColumnKeys.Length; i++)
            {
                columns[i] = ApiTools.ToBackendColumnKey(description.ColumnKeys[i]);
            }

            data.ColumnIDs = columns;

            PictogramRendererData legends = (PictogramRendererData)Renderer.GetParameter( "LEGEND_DEFAULT_TEXTS", data);

            description.LegendTitle             = legends.LegendTitle;
            description.LegendSubtitle          = legends.LegendSubtitle;
            // The caption array from the renderer is assigned directly, not copied.
            description.LegendPictogramCaptions = legends.PictogramCaptions;

            return description;
        }

		/// <summary>
		/// Converts the API column keys to backend ids and returns the renderer's "COUNT" result as
		/// an int array.
		/// </summary>
		public int[] GetObjectCounts(string[] columnKeys)
		{
			int[] columns = new int[columnKeys.Length];
			for (int i = 0; i < columnKeys.Length; i++)
			{
				columns[i] = ApiTools.ToBackendColumnKey(columnKeys[i]);
			}
			return (int[])Renderer.GetParameter("COUNT", columns);
		}

		/// <summary>
		/// Only the Symbol format colors polygon, line and point layers; Unknown and Object layers,
		/// and any type not listed, return false.
		/// </summary>
		public override bool IsFormatTypeUsedForColoring(FormatType formatType)
		{
			switch (MapLayer.Layer.Type)
			{
				case LayerType.Unknown:
					return false;
				case LayerType.Polygon:
					return formatType == FormatType.Symbol;
				case LayerType.Line:
					return formatType == FormatType.Symbol;
				case LayerType.Point:
					return formatType == FormatType.Symbol;
				case LayerType.Object:
					return false;
			}
			return false;
		}

		/// <summary>
		/// Allowed individual formats depend on the layer type: polygons accept fill, pen and font,
		/// lines accept font and pen, points accept only font, and every other type accepts none.
		/// </summary>
		public override bool IsFormatTypeAssignableAsIndividualAttribute(FormatType formatType)
		{
			switch (MapLayer.Layer.Type)
			{
				case LayerType.Unknown:
					return false;
				case LayerType.Polygon:
					return formatType == FormatType.Fill 
					    || formatType == FormatType.Pen 
					    || formatType == FormatType.Font;
				case LayerType.Line:
					return formatType == FormatType.Font
					    || formatType == FormatType.Pen;
				case LayerType.Point: // Pictogram
					return formatType == FormatType.Font;
				case LayerType.Object:
					return false;
			}
			return false;
		}

		/// <summary>
		/// Reads DATA, clears DrawTransparent and writes DATA back, so all other settings stay as
		/// they were.
		/// </summary>
		public override void EnableIndividualBrushes()
		{
			PictogramRendererData data = (PictogramRendererData) (Renderer.GetParameter("DATA"));
			data.DrawTransparent = false;
			Renderer.SetParameter("DATA", data);
		}

		/// <summary>
		/// True if every column the pictograms show exists in the layer.
		/// </summary>
		public bool ColumnsValid()
		{
			// Relies on GetDescription, so a failed read gives the default description and the
			// result then depends on that description's column keys.
			PictogramPresentationDescription description = GetDescription();
			// An empty or null key list counts as invalid.
			if (description.ColumnKeys == null || description.ColumnKeys.Length == 0)
				return false;
			foreach (string key in description.ColumnKeys)
			{
				if (MapLayer.Layer.Columns[key] == null)
					return false;
			}
			return true;
		}
	}
}
