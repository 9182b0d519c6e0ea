/*
 * Sets up and reads back a two-axis "portfolio" classification of a map layer, in which each
 * object falls into one cell of a grid of ranges over an x column and a y column. Initialize
 * checks a PortfolioPresentationDescription, turns it into a PortfolioRendererData and hands it to
 * the renderer as its "DATA" parameter inside a backend transaction. GetDescription reads that
 * same parameter and maps it back the other way. The style grid kept per cell depends on the layer
 * type: symbols for point layers, pens for line layers and brushes for polygon layers.
 * GetLegendDefaultTexts builds the same renderer data without a transaction and asks the renderer
 * for legend texts, and ColumnsValid checks the stored columns through GetDescription.
 */
using System;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Class that encapsulates Portfolio layer presentation functionality.
    /// </summary>
	public class PortfolioPresentation: Presentation
	{
        /// <summary>
        /// The constructor is internal, so instances are created only inside this assembly. It
        /// passes the layer, its renderer and the owning Presentations collection to the base
        /// constructor together with the Portfolio presentation type.
        /// </summary>
        internal PortfolioPresentation(MapLayer ml, ILayerRenderer ilr, Presentations presentations)
            : base(ml, ilr, LayerPresentationType.Portfolio, presentations)
        {
        }

        /// <summary>
        /// Initializes the presentation according to the property values of the passed description object.
        /// </summary>
        /// <param name="description">Contains initialization values.</param>
        public void Initialize(PortfolioPresentationDescription description)
        {
            // The transaction opens before the try, so every exit below, whether normal or by
            // exception, passes through the catch and finally blocks that roll it back or commit
            // it.
            MapLayer.Map.Layout.BackendMember.StartTransaction("TA_MapLayer_SetPresentation");
            try
            {
                // Column keys are looked up in the layer's column collection. A key that resolves
                // to null is reported as ObjectNotFound with the key as its argument, before any
                // range array is examined.
                Column xColumn = MapLayer.Layer.Columns[description.xColumnKey];
                if (xColumn == null)
                    throw new RegioApplicationException(ExceptionReason.ObjectNotFound, new object[] { description.xColumnKey });

                Column yColumn = MapLayer.Layer.Columns[description.yColumnKey];
                if (yColumn == null)
                    throw new RegioApplicationException(ExceptionReason.ObjectNotFound, new object[] { description.yColumnKey });

                // Each of the four bound arrays must be non-null and hold two to four entries. The
                // null test short-circuits, so Length is never read on null. For example, three x
                // lower bounds pass, while five raise BeyondLimits carrying the limits 2 and 4.
                if (description.xLowValues == null || description.xLowValues.Length < 2 || description.xLowValues.Length > 4)
                    throw new RegioApplicationException(ExceptionReason.BeyondLimits, new object[] { 2, (short)4 });

                if (description.xHighValues == null || description.xHighValues.Length < 2 || description.xHighValues.Length > 4)
                    throw new RegioApplicationException(ExceptionReason.BeyondLimits, new object[] { 2, (short)4 });

                if (description.yLowValues == null || description.yLowValues.Length < 2 || description.yLowValues.Length > 4)
                    throw new RegioApplicationException(ExceptionReason.BeyondLimits, new object[] { 2, (short)4 });

                if (description.yHighValues == null || description.yHighValues.Length < 2 || description.yHighValues.Length > 4)
                    throw new RegioApplicationException(ExceptionReason.BeyondLimits, new object[] { 2, (short)4 });

                // The lower and upper arrays of one axis must pair up one to one, because the
                // loops below index both with the same counter. Three lows with two highs raise
                // InvalidArgument. The two axes may differ in size, such as three x ranges by two
                // y ranges.
                if (description.xLowValues.Length != description.xHighValues.Length)
                    throw new RegioApplicationException(ExceptionReason.InvalidArgument);

                if (description.yLowValues.Length != description.yHighValues.Length)
                    throw new RegioApplicationException(ExceptionReason.InvalidArgument);

                // Fresh renderer data is built on every call, so nothing from an earlier
                // presentation is carried over; only the fields assigned below are sent.
                PortfolioRendererData prd = new PortfolioRendererData();

                // The renderer receives backend column IDs rather than the API-level keys that
                // were used to find the columns.
                prd.ColumnID_X = xColumn.BackendColumn.ColumnID;
                prd.ColumnID_Y = yColumn.BackendColumn.ColumnID;
                // Each axis has a single inclusion mode, converted to the interface enum, which is
                // then copied into every category of that axis.
                prd.BoundInclusionModeX = description.xRangeBoundsMode.ToInterfaces();
                prd.BoundInclusionModeY = description.yRangeBoundsMode.ToInterfaces();

                // Category i of the x axis spans xLowValues[i] to xHighValues[i]. No ordering is
                // checked here, neither between a lower and an upper bound nor between
                // neighbouring ranges.
                prd.CategoriesX = new CategoryRange[description.xLowValues.Length];
                for (int i = 0; i < description.xLowValues.Length; i++)
                {
                    prd.CategoriesX[i].LowerBound = description.xLowValues[i];
                    prd.CategoriesX[i].UpperBound = description.xHighValues[i];
                    prd.CategoriesX[i].InclusionMode = prd.BoundInclusionModeX;
                }

                // The y categories are built the same way from the y arrays and the y inclusion
                // mode.
                prd.CategoriesY = new CategoryRange[description.yLowValues.Length];
                for (int i = 0; i < description.yLowValues.Length; i++)
                {
                    prd.CategoriesY[i].LowerBound = description.yLowValues[i];
                    prd.CategoriesY[i].UpperBound = description.yHighValues[i];
                    prd.CategoriesY[i].InclusionMode = prd.BoundInclusionModeY;
                }

                // Only the style grid that matches the layer type is filled; the other two stay as
                // the new renderer data had them. The grid has one cell per pair of x and y
                // categories, so 3 x ranges by 2 y ranges give a 3×2 grid of 6 cells. A null cell
                // in the description leaves the matching renderer cell at its default value. Each
                // non-null symbol is passed through MapLayer.ToInternalSize before its internal
                // form is stored.
                if (MapLayer.Layer.Type == LayerType.Point)
                {
                    prd.Symbols = new SymbolDescription[description.xLowValues.Length, description.yLowValues.Length];
                    for (int i1 = 0; i1 < description.xLowValues.Length; i1++)
                        for (int j1 = 0; j1 < description.yLowValues.Length; j1++)
                            if (description.Symbols[i1, j1] != null)
                                prd.Symbols[i1, j1] = MapLayer.ToInternalSize(description.Symbols[i1, j1]).InternalSymbol;
                }

                // Line layers get pens, which go through ToInternalSize in the same way as
                // symbols.
                if (MapLayer.Layer.Type == LayerType.Line)
                {
                    prd.Pens = new PenDescription[description.xLowValues.Length, description.yLowValues.Length];
                    for (int i2 = 0; i2 < description.xLowValues.Length; i2++)
                        for (int j2 = 0; j2 < description.yLowValues.Length; j2++)
                            if (description.Pens[i2, j2] != null)
                                prd.Pens[i2, j2] = MapLayer.ToInternalSize(description.Pens[i2, j2]).InternalPen;
                }

                // Polygon layers get brushes, whose internal form is taken directly without a
                // ToInternalSize step.
                if (MapLayer.Layer.Type == LayerType.Polygon)
                {
                    prd.Brushes = new BrushDescription[description.xLowValues.Length, description.yLowValues.Length];
                    for (int i3 = 0; i3 < description.xLowValues.Length; i3++)
                        for (int j3 = 0; j3 < description.yLowValues.Length; j3++)
                            if (description.Brushes[i3, j3] != null)
                                prd.Brushes[i3, j3] = description.Brushes[i3, j3].InternalBrush;
                }

                // The legend texts are stored as given, even when UseDefaultLegendText is set.
                prd.AdjustLegendAutomatically = description.UseDefaultLegendText;

                prd.LegendTitle = description.LegendTitle;
                prd.LegendSubtitle = description.LegendSubtitle;
                prd.LegendAxisCaptionX = description.xLegendAxisCaption;
                prd.LegendAxisCaptionY = description.yLegendAxisCaption;
                prd.ShowLegendObjectCounts = description.ShowLegendObjectCounts;

                // Passing the built data under the "DATA" key is what applies the presentation;
                // GetDescription reads back from the same key.
                Renderer.SetParameter("DATA", prd);
            }
            catch (RegioApplicationException ex)
            {
                // A RegioApplicationException, such as one of the validation errors above, rolls
                // back the transaction and is thrown again to the caller.
                MapLayer.Map.Layout.BackendMember.RollbackTransaction();
                throw ex;
            }
            catch (Exception ex)
            {
                // Any other exception rolls back the transaction and is passed to
                // RegioApplication.HandleBackendException. Whether the caller then sees an
                // exception depends on that handler.
                MapLayer.Map.Layout.BackendMember.RollbackTransaction();
                RegioApplication.HandleBackendException(ex);
            }
            finally
            {
                // This call runs on every exit from the try: on success and after either catch
                // block.
                MapLayer.Map.Layout.BackendMember.CommitTransaction();
            }
        }

        /// <summary>
        /// Initializes the presentation according to the property values of the passed description and sizing info objects.
        /// </summary>
        /// <param name="description">Contains initialization values.</param>
        /// <param name="attributeSizeInfo">Atrribute sizing info description.</param>
        public void Initialize(PortfolioPresentationDescription description, AttributeSizingInfo attributeSizeInfo)
        {
            // Transaction handling, validation and grid building match the single-argument
            // overload. The only addition is the size stagger, set from attributeSizeInfo before
            // the legend fields.
            MapLayer.Map.Layout.BackendMember.StartTransaction("TA_MapLayer_SetPresentation");
            try
            {
                Column xColumn = MapLayer.Layer.Columns[description.xColumnKey];
                if (xColumn == null)
                    throw new RegioApplicationException(ExceptionReason.ObjectNotFound, new object[] { description.xColumnKey });

                Column yColumn = MapLayer.Layer.Columns[description.yColumnKey];
                if (yColumn == null)
                    throw new RegioApplicationException(ExceptionReason.ObjectNotFound, new object[] { description.yColumnKey });

                // These limits are repeated in the other Initialize overload and in
                // GetLegendDefaultTexts, so any change to the allowed range count of 2 to 4 must
                // be made in all three places.
                if (description.xLowValues == null || description.xLowValues.Length < 2 || description.xLowValues.Length > 4)
                    throw new RegioApplicationException(ExceptionReason.BeyondLimits, new object[] { 2, (short)4 });

                if (description.xHighValues == null || description.xHighValues.Length < 2 || description.xHighValues.Length > 4)
                    throw new RegioApplicationException(ExceptionReason.BeyondLimits, new object[] { 2, (short)4 });

                if (description.yLowValues == null || description.yLowValues.Length < 2 || description.yLowValues.Length > 4)
                    throw new RegioApplicationException(ExceptionReason.BeyondLimits, new object[] { 2, (short)4 });

                if (description.yHighValues == null || description.yHighValues.Length < 2 || description.yHighValues.Length > 4)
                    throw new RegioApplicationException(ExceptionReason.BeyondLimits, new object[] { 2, (short)4 });

                if (description.xLowValues.Length != description.xHighValues.Length)
                    throw new RegioApplicationException(ExceptionReason.InvalidArgument);

                if (description.yLowValues.Length != description.yHighValues.Length)
                    throw new RegioApplicationException(ExceptionReason.InvalidArgument);

                PortfolioRendererData prd = new PortfolioRendererData();

                prd.ColumnID_X = xColumn.BackendColumn.ColumnID;
                prd.ColumnID_Y = yColumn.BackendColumn.ColumnID;
                prd.BoundInclusionModeX = description.xRangeBoundsMode.ToInterfaces();
                prd.BoundInclusionModeY = description.yRangeBoundsMode.ToInterfaces();

                prd.CategoriesX = new CategoryRange[description.xLowValues.Length];
                for (int i = 0; i < description.xLowValues.Length; i++)
                {
                    prd.CategoriesX[i].LowerBound = description.xLowValues[i];
                    prd.CategoriesX[i].UpperBound = description.xHighValues[i];
                    prd.CategoriesX[i].InclusionMode = prd.BoundInclusionModeX;
                }

                prd.CategoriesY = new CategoryRange[description.yLowValues.Length];
                for (int i = 0; i < description.yLowValues.Length; i++)
                {
                    prd.CategoriesY[i].LowerBound = description.yLowValues[i];
                    prd.CategoriesY[i].UpperBound = description.yHighValues[i];
                    prd.CategoriesY[i].InclusionMode = prd.BoundInclusionModeY;
                }

                // As in the other overload, the layer type decides which of the three grids is
                // sized xLowValues.Length by yLowValues.Length and filled from the description.
                if (MapLayer.Layer.Type == LayerType.Point)
                {
                    prd.Symbols = new SymbolDescription[description.xLowValues.Length, description.yLowValues.Length];
                    for (int i1 = 0; i1 < description.xLowValues.Length; i1++)
                        for (int j1 = 0; j1 < description.yLowValues.Length; j1++)
                            if (description.Symbols[i1, j1] != null)
                                prd.Symbols[i1, j1] = MapLayer.ToInternalSize(description.Symbols[i1, j1]).InternalSymbol;
                }

                if (MapLayer.Layer.Type == LayerType.Line)
                {
                    prd.Pens = new PenDescription[description.xLowValues.Length, description.yLowValues.Length];
                    for (int i2 = 0; i2 < description.xLowValues.Length; i2++)
                        for (int j2 = 0; j2 < description.yLowValues.Length; j2++)
                            if (description.Pens[i2, j2] != null)
                                prd.Pens[i2, j2] = MapLayer.ToInternalSize(description.Pens[i2, j2]).InternalPen;
                }

                if (MapLayer.Layer.Type == LayerType.Polygon)
                {
                    prd.Brushes = new BrushDescription[description.xLowValues.Length, description.yLowValues.Length];
                    for (int i3 = 0; i3 < description.xLowValues.Length; i3++)
                        for (int j3 = 0; j3 < description.yLowValues.Length; j3++)
                            if (description.Brushes[i3, j3] != null)
                                prd.Brushes[i3, j3] = description.Brushes[i3, j3].InternalBrush;
                }

                // The stagger is set for every layer type, not only point layers. The mode is
                // converted to the interface enum, and both end sizes pass through
                // MapLayer.ToInternalSize, which is also given the layer's HasConstantSymbols
                // flag.
                prd.SizeStagger.Type = attributeSizeInfo.Mode.ToInterfaces();
                prd.SizeStagger.FirstSize = MapLayer.ToInternalSize(attributeSizeInfo.FromScale, MapLayer.HasConstantSymbols);
                prd.SizeStagger.LastSize = MapLayer.ToInternalSize(attributeSizeInfo.ToScale, MapLayer.HasConstantSymbols);

                prd.AdjustLegendAutomatically = description.UseDefaultLegendText;

                prd.LegendTitle = description.LegendTitle;
                prd.LegendSubtitle = description.LegendSubtitle;
                prd.LegendAxisCaptionX = description.xLegendAxisCaption;
                prd.LegendAxisCaptionY = description.yLegendAxisCaption;
                prd.ShowLegendObjectCounts = description.ShowLegendObjectCounts;

                // This uses the same "DATA" key, so it replaces whatever either overload stored
                // before.
                Renderer.SetParameter("DATA", prd);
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
                // As in the other overload, this commit is reached on every path.
                MapLayer.Map.Layout.BackendMember.CommitTransaction();
            }
        }

        /// <summary>
        /// Gets the parameters of the current presentation.
        /// </summary>
        /// <returns>A PortfolioPresentationDescription which can be used to initialize a new presentation.</returns>
        public PortfolioPresentationDescription GetDescription()
        {
            // No transaction is opened, because the renderer data is only read here.
            try
            {
                // The method starts from the defaults, so any field not set below keeps its
                // default value.
                PortfolioPresentationDescription description = PortfolioPresentationDescription.CreateDefault();

                // The stored "DATA" parameter is cast directly to PortfolioRendererData. Any other
                // value makes the cast throw into the catch below.
                PortfolioRendererData prd = (PortfolioRendererData)Renderer.GetParameter("DATA");

                // A non-negative column ID becomes its decimal text, so ID 17 gives "17". A
                // negative ID gives the fixed text shown instead of its own number.
                description.xColumnKey = (prd.ColumnID_X >= 0) ? prd.ColumnID_X.ToString() : "-2147483648";
                description.yColumnKey = (prd.ColumnID_Y >= 0) ? prd.ColumnID_Y.ToString() : "-2147483648";

                // Only the axis-level inclusion modes are read back. Initialize copies the same
                // mode into every category, so for data it wrote the per-category modes add
                // nothing.
                description.xRangeBoundsMode = prd.BoundInclusionModeX.ToApi();
                description.yRangeBoundsMode = prd.BoundInclusionModeY.ToApi();

                // Array lengths come from the stored categories, so stored data with three x and
                // two y categories yields three x pairs and two y pairs, and the 2 to 4 limit is
                // not checked again.
                description.xLowValues = new decimal[prd.CategoriesX.Length];
                description.xHighValues = new decimal[prd.CategoriesX.Length];
                for (int i = 0; i < prd.CategoriesX.Length; i++)
                {
                    description.xLowValues[i] = prd.CategoriesX[i].LowerBound;
                    description.xHighValues[i] = prd.CategoriesX[i].UpperBound;
                }

                description.yLowValues = new decimal[prd.CategoriesY.Length];
                description.yHighValues = new decimal[prd.CategoriesY.Length];
                for (int i = 0; i < prd.CategoriesY.Length; i++)
                {
                    description.yLowValues[i] = prd.CategoriesY[i].LowerBound;
                    description.yHighValues[i] = prd.CategoriesY[i].UpperBound;
                }

                // Every brush cell is wrapped as stored, matching Initialize, which stored brushes
                // without a size conversion. This includes cells left at their default because the
                // description held null there.
                if (MapLayer.Layer.Type == LayerType.Polygon)
                {
                    description.Brushes = new RgBrush[prd.Brushes.GetLength(0), prd.Brushes.GetLength(1)];
                    for (int i = 0; i < prd.Brushes.GetLength(0); i++)
                        for (int j = 0; j < prd.Brushes.GetLength(1); j++)
                            description.Brushes[i, j] = new RgBrush(prd.Brushes[i, j]);
                }

                if (MapLayer.Layer.Type == LayerType.Point)
                {
                    // Each symbol is rebuilt from the map's project and the stored cell, passed by
                    // reference. It is then converted back by ToExternalSize, the counterpart of
                    // the ToInternalSize used on the way in.
                    description.Symbols = new RgSymbol[prd.Symbols.GetLength(0), prd.Symbols.GetLength(1)];
                    for (int i = 0; i < prd.Symbols.GetLength(0); i++)
                        for (int j = 0; j < prd.Symbols.GetLength(1); j++)
                            description.Symbols[i, j] = MapLayer.ToExternalSize(new RgSymbol(MapLayer.Map.Project, ref prd.Symbols[i, j]));
                }

                if (MapLayer.Layer.Type == LayerType.Line)
                {
                    // Pens are likewise wrapped and converted back through ToExternalSize.
                    description.Pens = new RgPen[prd.Pens.GetLength(0), prd.Pens.GetLength(1)];
                    for (int i = 0; i < prd.Pens.GetLength(0); i++)
                        for (int j = 0; j < prd.Pens.GetLength(1); j++)
                            description.Pens[i, j] = MapLayer.ToExternalSize(new RgPen(prd.Pens[i, j]));
                }

                description.UseDefaultLegendText = prd.AdjustLegendAutomatically;

                description.LegendTitle = prd.LegendTitle;
                description.LegendSubtitle = prd.LegendSubtitle;
                description.xLegendAxisCaption = prd.LegendAxisCaptionX;
                description.yLegendAxisCaption = prd.LegendAxisCaptionY;
                description.ShowLegendObjectCounts = prd.ShowLegendObjectCounts;

                // This overload also sets the four legend fonts to newly created RgFont objects.
                // The sizing overload leaves them at their CreateDefault values.
                description.LegendTitleFont = new RgFont();
                description.LegendSubtitleFont = new RgFont();
                description.LegendAxisFont = new RgFont();
                description.LegendRangeStringsFont = new RgFont();

                return description;
            }
            catch (Exception ex)
            {
                // Any failure, including a missing or differently typed "DATA" parameter, goes to
                // HandleBackendException. If that handler returns, the caller gets a fresh default
                // description rather than a partly filled one.
                RegioApplication.HandleBackendException(ex);
                return PortfolioPresentationDescription.CreateDefault();
            }
        }

        /// <summary>
        /// Gets the parameters of the current presentation.
        /// </summary>
        /// <param name="sizingInfo">The current sizing info of the presentation.</param>
        /// <returns>A PortfolioPresentationDescription which can be used to initialize a new presentation.</returns>
        public PortfolioPresentationDescription GetDescription(out AttributeSizingInfo sizingInfo)
        {
            // The out parameter gets an empty instance first, so it is assigned even if reading
            // the renderer data fails before the real value is built.
            sizingInfo = new AttributeSizingInfo();
            try
            {
                PortfolioPresentationDescription description = PortfolioPresentationDescription.CreateDefault();

                PortfolioRendererData prd = (PortfolioRendererData)Renderer.GetParameter("DATA");

                // The sizing info is built from the stored size stagger, the counterpart of what
                // the two-argument Initialize writes. After the single-argument Initialize it
                // reflects whatever stagger the stored data holds.
                sizingInfo = new AttributeSizingInfo(prd.SizeStagger);

                // The rest of the mapping matches the parameterless overload, except that the
                // legend fonts are not replaced here.
                description.xColumnKey = (prd.ColumnID_X >= 0) ? prd.ColumnID_X.ToString() : "-2147483648";
                description.yColumnKey = (prd.ColumnID_Y >= 0) ? prd.ColumnID_Y.ToString() : "-2147483648";

                description.xRangeBoundsMode = prd.BoundInclusionModeX.ToApi();
                description.yRangeBoundsMode = prd.BoundInclusionModeY.ToApi();

                description.xLowValues = new decimal[prd.CategoriesX.Length];
                description.xHighValues = new decimal[prd.CategoriesX.Length];
                for (int i = 0; i < prd.CategoriesX.Length; i++)
                {
                    description.xLowValues[i] = prd.CategoriesX[i].LowerBound;
                    description.xHighValues[i] = prd.CategoriesX[i].UpperBound;
                }

                description.yLowValues = new decimal[prd.CategoriesY.Length];
                description.yHighValues = new decimal[prd.CategoriesY.Length];
                for (int i = 0; i < prd.CategoriesY.Length; i++)
                {
                    description.yLowValues[i] = prd.CategoriesY[i].LowerBound;
                    description.yHighValues[i] = prd.CategoriesY[i].UpperBound;
                }

                if (MapLayer.Layer.Type == LayerType.Polygon)
                {
                    description.Brushes = new RgBrush[prd.Brushes.GetLength(0), prd.Brushes.GetLength(1)];
                    for (int i = 0; i < prd.Brushes.GetLength(0); i++)
                        for (int j = 0; j < prd.Brushes.GetLength(1); j++)
                            description.Brushes[i, j] = new RgBrush(prd.Brushes[i, j]);
                }

                if (MapLayer.Layer.Type == LayerType.Point)
                {
                    description.Symbols = new RgSymbol[prd.Symbols.GetLength(0), prd.Symbols.GetLength(1)];
                    for (int i = 0; i < prd.Symbols.GetLength(0); i++)
                        for (int j = 0; j < prd.Symbols.GetLength(1); j++)
                            description.Symbols[i, j] = MapLayer.ToExternalSize(new RgSymbol(MapLayer.Map.Project, ref prd.Symbols[i, j]));
                }

                if (MapLayer.Layer.Type == LayerType.Line)
                {
                    description.Pens = new RgPen[prd.Pens.GetLength(0), prd.Pens.GetLength(1)];
                    for (int i = 0; i < prd.Pens.GetLength(0); i++)
                        for (int j = 0; j < prd.Pens.GetLength(1); j++)
                            description.Pens[i, j] = MapLayer.ToExternalSize(new RgPen(prd.Pens[i, j]));
                }

                description.UseDefaultLegendText = prd.AdjustLegendAutomatically;

                description.LegendTitle = prd.LegendTitle;
                description.LegendSubtitle = prd.LegendSubtitle;
                description.xLegendAxisCaption = prd.LegendAxisCaptionX;
                description.yLegendAxisCaption = prd.LegendAxisCaptionY;
                description.ShowLegendObjectCounts = prd.ShowLegendObjectCounts;

                return description;
            }
            catch (Exception ex)
            {
                RegioApplication.HandleBackendException(ex);
                // On failure the out parameter is either the empty instance or the one built from
                // the stored stagger, depending on whether the exception happened before or after
                // that assignment.
                return PortfolioPresentationDescription.CreateDefault();
            }
        }

        /// <summary>
        /// Gets the default texts for the legend for the given description.
        /// </summary>
        /// <returns>Returns a PortfolioPresentationDescription which can be used to initialize a new presentation.</returns>
        public PortfolioPresentationDescription GetLegendDefaultTexts(PortfolioPresentationDescription description)
        {
            // Unlike Initialize, this method runs without a transaction or catch blocks, so
            // validation errors and backend exceptions reach the caller directly.
            Column xColumn = MapLayer.Layer.Columns[description.xColumnKey];
            if (xColumn == null)
                throw new RegioApplicationException(ExceptionReason.ObjectNotFound, new object[] { description.xColumnKey });

            Column yColumn = MapLayer.Layer.Columns[description.yColumnKey];
            if (yColumn == null)
                throw new RegioApplicationException(ExceptionReason.ObjectNotFound, new object[] { description.yColumnKey });

            // The same rules apply as in Initialize: two to four entries per array, and equal
            // lower and upper counts on each axis.
            if (description.xLowValues == null || description.xLowValues.Length < 2 || description.xLowValues.Length > 4)
                throw new RegioApplicationException(ExceptionReason.BeyondLimits, new object[] { 2, (short)4 });

            if (description.xHighValues == null || description.xHighValues.Length < 2 || description.xHighValues.Length > 4)
                throw new RegioApplicationException(ExceptionReason.BeyondLimits, new object[] { 2, (short)4 });

            if (description.yLowValues == null || description.yLowValues.Length < 2 || description.yLowValues.Length > 4)
                throw new RegioApplicationException(ExceptionReason.BeyondLimits, new object[] { 2, (short)4 });

            if (description.yHighValues == null || description.yHighValues.Length < 2 || description.yHighValues.Length > 4)
                throw new RegioApplicationException(ExceptionReason.BeyondLimits, new object[] { 2, (short)4 });

            if (description.xLowValues.Length != description.xHighValues.Length)
                throw new RegioApplicationException(ExceptionReason.InvalidArgument);

            if (description.yLowValues.Length != description.yHighValues.Length)
                throw new RegioApplicationException(ExceptionReason.InvalidArgument);

            // Only columns, inclusion modes and categories are filled for the query; styles, sizes
            // and legend fields stay unset.
            PortfolioRendererData prd = new PortfolioRendererData();

            prd.ColumnID_X = xColumn.BackendColumn.ColumnID;
            prd.ColumnID_Y = yColumn.BackendColumn.ColumnID;
            prd.BoundInclusionModeX = description.xRangeBoundsMode.ToInterfaces();
            prd.BoundInclusionModeY = description.yRangeBoundsMode.ToInterfaces();

            prd.CategoriesX = new CategoryRange[description.xLowValues.Length];
            for (int i = 0; i < description.xLowValues.Length; i++)
            {
                prd.CategoriesX[i].LowerBound = description.xLowValues[i];
                prd.CategoriesX[i].UpperBound = description.xHighValues[i];
                prd.CategoriesX[i].InclusionMode = prd.BoundInclusionModeX;
            }

            prd.CategoriesY = new CategoryRange[description.yLowValues.Length];
            for (int i = 0; i < description.yLowValues.Length; i++)
            {
                prd.CategoriesY[i].LowerBound = description.yLowValues[i];
                prd.CategoriesY[i].UpperBound = description.yHighValues[i];
                prd.CategoriesY[i].InclusionMode = prd.BoundInclusionModeY;
            }

            // The request goes through GetParameter with the "LEGEND_DEFAULT_TEXTS" key and the
            // built data as its argument. This method makes no SetParameter call, so it does not
            // itself replace the stored "DATA".
            PortfolioRendererData prdDefaultTexts = (PortfolioRendererData)Renderer.GetParameter("LEGEND_DEFAULT_TEXTS", prd);

            // Only the four legend texts are written into the passed description, which is then
            // returned; its other fields keep the values the caller set.
            description.LegendTitle = prdDefaultTexts.LegendTitle;
            description.LegendSubtitle = prdDefaultTexts.LegendSubtitle;
            description.xLegendAxisCaption = prdDefaultTexts.LegendAxisCaptionX;
            description.yLegendAxisCaption = prdDefaultTexts.LegendAxisCaptionY;

            return description;
        }

        /// <summary>
        /// Counts objects in a 2d grid for the given columns of this layer defined by the given ranges.
        /// </summary>
        /// <param name="xColumnKey">Unique key of the x column.</param>
        /// <param name="yColumnKey">Unique key of the y column.</param>
        /// <param name="xRanges">The value range definition for x.</param>
        /// <param name="yRanges">The value range definition for y.</param>
        /// <param name="xBoundsMode">Specifies how exact values at the range bounds are handled for x.</param>
        /// <param name="yBoundsMode">Specifies how exact values at the range bounds are handled for y.</param>
        /// <returns>The object count for each category 2d.</returns>
        public int[,] CountObjectsIn2DRanges(string xColumnKey, string yColumnKey, Range[] xRanges, Range[] yRanges, RangeBoundsMode xBoundsMode, RangeBoundsMode yBoundsMode)
        {
            // This is plain delegation to the map layer's own count with the same arguments. It
            // neither reads nor changes this presentation's renderer data.
            return this.MapLayer.CountObjectsIn2DRanges(xColumnKey, yColumnKey, xRanges, yRanges, xBoundsMode, yBoundsMode);
        }

        /// <summary>
        /// Reports which format type colors the categories for this layer: Fill for polygon layers
        /// and Pen for line layers. Every other layer type, including Point, returns false for any
        /// format type.
        /// </summary>
        public override Boolean IsFormatTypeUsedForColoring(FormatType formatType)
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
                    return false;
                case LayerType.Object:
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Polygon layers allow Font and Pen as per-object attributes, and line layers allow only
        /// Font; all other layer types allow none. In each case the format that
        /// IsFormatTypeUsedForColoring reports for the same layer type is excluded.
        /// </summary>
        public override Boolean IsFormatTypeAssignableAsIndividualAttribute(FormatType formatType)
        {
            switch (MapLayer.Layer.Type)
            {
                case LayerType.Unknown:
                    return false;
                case LayerType.Polygon:
                    return formatType == FormatType.Font || formatType == FormatType.Pen;
                case LayerType.Line:
                    return formatType == FormatType.Font;
                case LayerType.Point:
                    return false;
                case LayerType.Object:
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// True if the x and y columns of the presentation exist in the layer.
        /// </summary>
        public bool ColumnsValid()
        {
            // The stored columns are read through GetDescription, so a failure there yields the
            // default description's keys, as far as HandleBackendException lets the call return.
            // The result is true only when both keys resolve to columns of the layer.
            PortfolioPresentationDescription description = GetDescription();
            return MapLayer.Layer.Columns[description.xColumnKey] != null && MapLayer.Layer.Columns[description.yColumnKey] != null;
        }
	}
}
