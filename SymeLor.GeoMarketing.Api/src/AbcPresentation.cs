/*
 * Translates ABC presentation descriptions for a map layer into renderer data and back. It also
 * forwards range-count, histogram and symbol-rectangle queries to the layer's renderer. Both
 * Initialize overloads check the column and a range count of 1 to 100. They build an
 * AbcRendererData with one category per range plus the style array that matches the layer type,
 * and store it under the renderer parameter "DATA" inside a backend transaction. The
 * GetDescription overloads read that same "DATA" parameter back, so they reflect whatever an
 * Initialize call last stored. The legend-text, count, histogram and rectangle methods each call
 * Renderer.GetParameter under their own parameter name, without a transaction.
 */
using System;
using System.Collections.Generic;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Abc presentation on a MapLayer. This class provides a lot of methods to create 
    /// and read out abc presentation descriptions.
    /// </summary>
    public class AbcPresentation : Presentation
    {
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="ml">MapLayer</param>
        /// <param name="ilr">backend renderer</param>
        /// <param name="presentations">presentation accessor</param>
        internal AbcPresentation(MapLayer ml, SymeLor.GeoMarketing.Interfaces.ILayerRenderer ilr, Presentations presentations) :
            base(ml, ilr, LayerPresentationType.Abc, presentations)
        {
        }

        /// <summary>
        /// Sets up the the presentation. This method must be called exactly once before continuing to use the object.
        /// </summary>
        /// <param name="description">description of the presentation</param>
        public void Initialize( AbcPresentationDescription description )
        {
            // The transaction opens before the try block. Every path below therefore ends either
            // in CommitTransaction after the renderer update or in RollbackTransaction in one of
            // the catch blocks.
            MapLayer.Map.Layout.BackendMember.StartTransaction("TA_MapLayer_SetPresentation");
            try
            {
                // The key is resolved against the layer's own columns. The renderer data stores
                // the backend column id found here, not the key text.
                Column column = MapLayer.Layer.Columns[description.ColumnKey];
                
                if (column == null)
                {
                    throw new RegioApplicationException(ExceptionReason.NoSuchColumn1, description.ColumnKey);
                }
                
                // Between 1 and 100 ranges are accepted, and a null array fails the same way as an
                // empty one. The exception arguments 1 and 100 carry the allowed bounds.
                if( description.Ranges == null || description.Ranges.Length == 0 || description.Ranges.Length > 100 )
                {
                    throw new RegioApplicationException(ExceptionReason.NumberOfParameterOutOfRange2, 1, (short)100);
                }
                
                SymeLor.GeoMarketing.Interfaces.AbcRendererData backendDescription = new SymeLor.GeoMarketing.Interfaces.AbcRendererData();

                backendDescription.ColumnID = column.BackendColumn.ColumnID;
                // GroupByColumnID is fixed at -1. The same -1 is sent as the second argument of
                // the PARTITION_COUNT queries further down.
                backendDescription.GroupByColumnID = -1;
                backendDescription.BoundInclusionMode = ApiTools.ToInterfaces(description.RangeBoundsMode);
                // Categories are indexed like description.Ranges, and the style arrays below use
                // the same indices. GetDescription relies on this when it reads style i for
                // category i.
                backendDescription.Categories = new SymeLor.GeoMarketing.Interfaces.CategoryRange[description.Ranges.Length];
                for (int i = 0; i < description.Ranges.Length; i++)
                {    
                    // The one bounds mode is written both globally and into each category, so
                    // every range uses the same inclusion rule. For example, ranges 0–10 and 10–20
                    // become two categories sharing that mode.
                    backendDescription.Categories[i].LowerBound = description.Ranges[i].LowValue;
                    backendDescription.Categories[i].UpperBound = description.Ranges[i].HighValue;
                    backendDescription.Categories[i].InclusionMode = ApiTools.ToInterfaces(description.RangeBoundsMode);
                }
                
                // Only the style array matching the layer type is allocated: symbols for point
                // layers, pens for line layers, brushes for polygon layers. Object and Unknown
                // layers get none. A range whose style is null leaves its slot at the array's
                // default value.
                if (MapLayer.Layer.Type == LayerType.Point)
                {
                    backendDescription.Symbols = new SymeLor.GeoMarketing.Shared.SymbolDescription[description.Ranges.Length];
                    for (int i = 0; i < description.Ranges.Length; i++)
                    {    
                        if (description.Ranges[i].Symbol != null)
                        {
                            // Symbols and pens pass through MapLayer.ToInternalSize before their
                            // internal form is taken, and GetDescription applies ToExternalSize on
                            // the way back.
                            backendDescription.Symbols[i] = MapLayer.ToInternalSize(description.Ranges[i].Symbol).InternalSymbol;
                        }
                    }
                }

                if (MapLayer.Layer.Type == LayerType.Line)
                {
                    backendDescription.Pens = new SymeLor.GeoMarketing.Shared.PenDescription[description.Ranges.Length];
                    for (int i = 0; i < description.Ranges.Length; i++)
                    {    
                        if (description.Ranges[i].Pen != null)
                        {
                            backendDescription.Pens[i] = MapLayer.ToInternalSize(description.Ranges[i].Pen).InternalPen;
                        }
                    }
                }

                if (MapLayer.Layer.Type == LayerType.Polygon)
                {
                    backendDescription.Brushes = new SymeLor.GeoMarketing.Shared.BrushDescription[description.Ranges.Length];
                    for (int i = 0; i < description.Ranges.Length; i++)
                    {    
                        if (description.Ranges[i].Brush != null)
                        {
                            // Brushes are stored as given, with no size conversion.
                            backendDescription.Brushes[i] = description.Ranges[i].Brush.InternalBrush;
                        }
                    }
                }

                backendDescription.LegendTitle = description.LegendTitle;
                backendDescription.LegendSubtitle = description.LegendSubtitle;
                // Captions are copied into a new array, so later changes to the caller's
                // LegendRangeStrings do not reach the renderer data. When the caller passes null,
                // CategoryCaptions is not set. The caption count is not checked against the number
                // of ranges.
                if (description.LegendRangeStrings != null)
                {
                    backendDescription.CategoryCaptions = new string[description.LegendRangeStrings.Length];
                    for (int i = 0; i < description.LegendRangeStrings.Length; i++)
                    {
                        backendDescription.CategoryCaptions[i] = description.LegendRangeStrings[i];
                    }
                }
                // UseDefaultLegendText is stored as AdjustLegendAutomatically, and GetDescription
                // maps it back the same way.
                backendDescription.AdjustLegendAutomatically = description.UseDefaultLegendText;
                backendDescription.ShowLegendObjectCounts = description.ShowLegendObjectCounts;
                backendDescription.LegendColumns = description.LegendColumns;
                // This is the only write to the renderer. It happens after all validation and
                // conversion have succeeded, and the commit follows directly.
                Renderer.SetParameter("DATA", new object[] { backendDescription });
                MapLayer.Map.Layout.BackendMember.CommitTransaction();
            }
            catch (RegioApplicationException ex)
            {
                // The validation exceptions thrown above also land here. They roll back the
                // transaction opened before the try and are then rethrown to the caller.
                MapLayer.Map.Layout.BackendMember.RollbackTransaction();
                throw ex;
            }
            catch (Exception ex)
            {
                // Any other failure, such as one from the renderer or a conversion, is rolled back
                // and passed to RegioApplication.HandleBackendException. If that call returns,
                // Initialize returns normally.
                MapLayer.Map.Layout.BackendMember.RollbackTransaction();
                RegioApplication.HandleBackendException(ex);
            }
        }

        /// <summary>
        /// Sets up the the presentation. This method must be called exactly once before continuing to use the object.
        /// </summary>
        /// <param name="description">Description of the presentation</param>
        /// <param name="attributeSizeInfo">Information on how to size symbols or pens</param>
        public void Initialize(AbcPresentationDescription description, AttributeSizingInfo attributeSizeInfo)
        {
            // The steps match the single-argument Initialize, with the size stagger added before
            // the legend fields. The one transaction covers the whole build.
            MapLayer.Map.Layout.BackendMember.StartTransaction("TA_MapLayer_SetPresentation");
            try
            {
                Column column = MapLayer.Layer.Columns[description.ColumnKey];

                if (column == null)
                {
                    throw new RegioApplicationException(ExceptionReason.NoSuchColumn1, description.ColumnKey);
                }

                if (description.Ranges == null || description.Ranges.Length == 0 || description.Ranges.Length > 100)
                {
                    throw new RegioApplicationException(ExceptionReason.NumberOfParameterOutOfRange2, 1, (short)100);
                }

                SymeLor.GeoMarketing.Interfaces.AbcRendererData backendDescription = new SymeLor.GeoMarketing.Interfaces.AbcRendererData();

                backendDescription.ColumnID = column.BackendColumn.ColumnID;
                backendDescription.GroupByColumnID = -1;
                backendDescription.BoundInclusionMode = ApiTools.ToInterfaces(description.RangeBoundsMode);
                backendDescription.Categories = new SymeLor.GeoMarketing.Interfaces.CategoryRange[description.Ranges.Length];
                for (int i = 0; i < description.Ranges.Length; i++)
                {
                    backendDescription.Categories[i].LowerBound = description.Ranges[i].LowValue;
                    backendDescription.Categories[i].UpperBound = description.Ranges[i].HighValue;
                    backendDescription.Categories[i].InclusionMode = ApiTools.ToInterfaces(description.RangeBoundsMode);
                }

                if (MapLayer.Layer.Type == LayerType.Point)
                {
                    backendDescription.Symbols = new SymeLor.GeoMarketing.Shared.SymbolDescription[description.Ranges.Length];
                    for (int i = 0; i < description.Ranges.Length; i++)
                    {
                        if (description.Ranges[i].Symbol != null)
                        {
                            backendDescription.Symbols[i] = MapLayer.ToInternalSize(description.Ranges[i].Symbol).InternalSymbol;
                        }
                    }
                }

                if (MapLayer.Layer.Type == LayerType.Line)
                {
                    backendDescription.Pens = new SymeLor.GeoMarketing.Shared.PenDescription[description.Ranges.Length];
                    for (int i = 0; i < description.Ranges.Length; i++)
                    {
                        if (description.Ranges[i].Pen != null)
                        {
                            backendDescription.Pens[i] = MapLayer.ToInternalSize(description.Ranges[i].Pen).InternalPen;
                        }
                    }
                }

                if (MapLayer.Layer.Type == LayerType.Polygon)
                {
                    backendDescription.Brushes = new SymeLor.GeoMarketing.Shared.BrushDescription[description.Ranges.Length];
                    for (int i = 0; i < description.Ranges.Length; i++)
                    {
                        if (description.Ranges[i].Brush != null)
                        {
                            backendDescription.Brushes[i] = description.Ranges[i].Brush.InternalBrush;
                        }
                    }
                }

                // The stagger's mode and its first and last sizes come from attributeSizeInfo.
                // Both scales go through ToInternalSize together with MapLayer.HasConstantSymbols.
                // A null attributeSizeInfo makes this line throw NullReferenceException, which the
                // general catch rolls back.
                backendDescription.SizeStagger.Type = ApiTools.ToInterfaces(attributeSizeInfo.Mode);
                backendDescription.SizeStagger.FirstSize = MapLayer.ToInternalSize(attributeSizeInfo.FromScale, MapLayer.HasConstantSymbols);
                backendDescription.SizeStagger.LastSize = MapLayer.ToInternalSize(attributeSizeInfo.ToScale, MapLayer.HasConstantSymbols);

                backendDescription.LegendTitle = description.LegendTitle;
                backendDescription.LegendSubtitle = description.LegendSubtitle;
                if (description.LegendRangeStrings != null)
                {
                    backendDescription.CategoryCaptions = new string[description.LegendRangeStrings.Length];
                    for (int i = 0; i < description.LegendRangeStrings.Length; i++)
                    {
                        backendDescription.CategoryCaptions[i] = description.LegendRangeStrings[i];
                    }
                }
                backendDescription.AdjustLegendAutomatically = description.UseDefaultLegendText;
                backendDescription.ShowLegendObjectCounts = description.ShowLegendObjectCounts;
                backendDescription.LegendColumns = description.LegendColumns;
                // The stored DATA now also carries SizeStagger, which the out overload of
                // GetDescription turns back into an AttributeSizingInfo.
                Renderer.SetParameter("DATA", new object[] { backendDescription });
                MapLayer.Map.Layout.BackendMember.CommitTransaction();
            }
            catch (RegioApplicationException ex)
            {
                // Errors are rolled back and rethrown here, as in the other overload, and other
                // exceptions go to HandleBackendException after the rollback.
                MapLayer.Map.Layout.BackendMember.RollbackTransaction();
                throw ex;
            }
            catch (Exception ex)
            {
                MapLayer.Map.Layout.BackendMember.RollbackTransaction();
                RegioApplication.HandleBackendException(ex);
            }
        }

        /// <summary>
        /// Returns everything that was set with the initialize methods as a description.
        /// </summary>
        /// <returns>Description of the presentation</returns>
        public AbcPresentationDescription GetDescription()
        {
            try
            {
                // The result starts from CreateDefault, so any field not filled from the renderer
                // data keeps its default value.
                AbcPresentationDescription description = AbcPresentationDescription.CreateDefault();
                // Reads the DATA parameter that Initialize wrote. The cast expects an
                // AbcRendererData, and any failure here goes to the catch below.
                SymeLor.GeoMarketing.Interfaces.AbcRendererData backendDescription = (SymeLor.GeoMarketing.Interfaces.AbcRendererData)Renderer.GetParameter("DATA", new object[0]);

                // A non-negative backend column id becomes the key as its decimal text, so id 12
                // gives "12". Any negative id yields the fixed string "-2147483648", which is the
                // text of int.MinValue.
                description.ColumnKey = backendDescription.ColumnID >= 0 ? backendDescription.ColumnID.ToString() : "-2147483648";
                description.RangeBoundsMode = ApiTools.ToApi(backendDescription.BoundInclusionMode);
                
                description.Ranges = new Range[backendDescription.Categories.Length];

                for (int i = 0; i < backendDescription.Categories.Length; i++)
                {
                    description.Ranges[i] = new Range();
                    description.Ranges[i].LowValue = backendDescription.Categories[i].LowerBound;
                    description.Ranges[i].HighValue = backendDescription.Categories[i].UpperBound;
                    // Style i is read from the array for the current layer type, at the same index
                    // as category i, so that array needs at least as many entries as Categories.
                    // Object and Unknown layers get no style.
                    switch( MapLayer.Layer.Type )
                    {
                        case LayerType.Polygon:
                            description.Ranges[i].Brush = new RgBrush(backendDescription.Brushes[i]);
                            break;
                        
                        case LayerType.Point:
                            // The stored symbol is passed by ref to the RgSymbol constructor
                            // together with the project. It is then converted back with
                            // ToExternalSize, the reverse of ToInternalSize in Initialize.
                            description.Ranges[i].Symbol = MapLayer.ToExternalSize( new RgSymbol(MapLayer.Map.Project, ref backendDescription.Symbols[i]) );
                            break;

                        case LayerType.Line:
                            description.Ranges[i].Pen = MapLayer.ToExternalSize( new RgPen(backendDescription.Pens[i]) );
                            break;
                    }
                }

                description.LegendTitle = backendDescription.LegendTitle ;
                description.LegendSubtitle = backendDescription.LegendSubtitle;
                // The captions are copied into a new array of the same length.
                description.LegendRangeStrings = new string[backendDescription.CategoryCaptions.Length];
                for (int i = 0; i < backendDescription.CategoryCaptions.Length; i++)
                {
                    description.LegendRangeStrings[i] = backendDescription.CategoryCaptions[i]; 
                }
                description.UseDefaultLegendText = backendDescription.AdjustLegendAutomatically;
                description.ShowLegendObjectCounts = backendDescription.ShowLegendObjectCounts;
                description.LegendColumns = backendDescription.LegendColumns;
                // Initialize writes no fonts into the renderer data. The three legend fonts are
                // therefore new RgFont objects rather than the ones the caller passed in.
                description.LegendTitleFont = new RgFont();
                description.LegendSubtitleFont = new RgFont();
                description.LegendRangeStringsFont = new RgFont();

                return description;
            }
            catch (Exception ex)
            {
                // On any failure the backend handler is called, and if it returns, a default
                // description is returned instead of partly filled data.
                RegioApplication.HandleBackendException(ex);
                return AbcPresentationDescription.CreateDefault();
            }
        }

        /// <summary>
        /// Returns everything that was set with the initialize methods as a description.
        /// </summary>
        /// <param name="sizingInfo">Parameters that control how to size symbols or pens.</param>
        /// <returns>Description of the presentation</returns>
        public AbcPresentationDescription GetDescription(out AttributeSizingInfo sizingInfo)
        {
            // sizingInfo is assigned before the try, so the out parameter holds a new
            // AttributeSizingInfo even when reading fails and the default description is returned.
            sizingInfo = new AttributeSizingInfo();

            try
            {
                AbcPresentationDescription description = AbcPresentationDescription.CreateDefault();
                SymeLor.GeoMarketing.Interfaces.AbcRendererData backendDescription = (SymeLor.GeoMarketing.Interfaces.AbcRendererData)Renderer.GetParameter("DATA", new object[0]);
                // The stored SizeStagger is wrapped in a new AttributeSizingInfo; within this
                // class only the two-argument Initialize sets it.
                sizingInfo = new AttributeSizingInfo(backendDescription.SizeStagger);

                description.ColumnKey = backendDescription.ColumnID >= 0 ? backendDescription.ColumnID.ToString() : "-2147483648";
                description.RangeBoundsMode = ApiTools.ToApi(backendDescription.BoundInclusionMode);

                description.Ranges = new Range[backendDescription.Categories.Length];

                for (int i = 0; i < backendDescription.Categories.Length; i++)
                {
                    description.Ranges[i] = new Range();
                    description.Ranges[i].LowValue = backendDescription.Categories[i].LowerBound;
                    description.Ranges[i].HighValue = backendDescription.Categories[i].UpperBound;
                    switch (MapLayer.Layer.Type)
                    {
                        case LayerType.Polygon:
                            description.Ranges[i].Brush = new RgBrush(backendDescription.Brushes[i]);
                            break;

                        case LayerType.Point:
                            description.Ranges[i].Symbol = MapLayer.ToExternalSize(new RgSymbol(MapLayer.Map.Project, ref backendDescription.Symbols[i]));
                            break;

                        case LayerType.Line:
                            description.Ranges[i].Pen = MapLayer.ToExternalSize(new RgPen(backendDescription.Pens[i]));
                            break;
                    }
                }

                description.LegendTitle = backendDescription.LegendTitle;
                description.LegendSubtitle = backendDescription.LegendSubtitle;
                description.LegendRangeStrings = new string[backendDescription.CategoryCaptions.Length];
                for (int i = 0; i < backendDescription.CategoryCaptions.Length; i++)
                {
                    description.LegendRangeStrings[i] = backendDescription.CategoryCaptions[i];
                }
                description.UseDefaultLegendText = backendDescription.AdjustLegendAutomatically;
                description.ShowLegendObjectCounts = backendDescription.ShowLegendObjectCounts;
                description.LegendColumns = backendDescription.LegendColumns;

                // Unlike the overload without sizing info, this one leaves the legend fonts as
                // CreateDefault supplies them.
                return description;
            }
            catch (Exception ex)
            {
                RegioApplication.HandleBackendException(ex);
                return AbcPresentationDescription.CreateDefault();
            }
        }

        /// <summary>
        /// Complements the description given with the default legend text.
        /// </summary>
        /// <param name="description">The presentation description.</param>
        /// <returns>The <see cref="AbcPresentationDescription" /> complemented with default legend texts.</returns>
        public AbcPresentationDescription GetDefaultLegendTexts(AbcPresentationDescription description)
        {
            // Validation matches Initialize, but no transaction is opened and no exceptions are
            // caught, so they reach the caller directly.
            Column column = MapLayer.Layer.Columns[description.ColumnKey];

            if (column == null)
            {
                throw new RegioApplicationException(ExceptionReason.NoSuchColumn1, description.ColumnKey);
            }

            if (description.Ranges == null || description.Ranges.Length == 0 || description.Ranges.Length > 100)
            {
                throw new RegioApplicationException(ExceptionReason.NumberOfParameterOutOfRange2, 1, (short)100);
            }

            // Only the column, bounds mode and categories are filled in. No styles or legend
            // fields are sent, and only the texts of the reply are used.
            SymeLor.GeoMarketing.Interfaces.AbcRendererData backendDescription = new SymeLor.GeoMarketing.Interfaces.AbcRendererData();

            backendDescription.ColumnID = column.BackendColumn.ColumnID;
            backendDescription.GroupByColumnID = -1;
            backendDescription.BoundInclusionMode = ApiTools.ToInterfaces(description.RangeBoundsMode);
            backendDescription.Categories = new SymeLor.GeoMarketing.Interfaces.CategoryRange[description.Ranges.Length];
            for (int i = 0; i < description.Ranges.Length; i++)
            {
                backendDescription.Categories[i].LowerBound = description.Ranges[i].LowValue;
                backendDescription.Categories[i].UpperBound = description.Ranges[i].HighValue;
                backendDescription.Categories[i].InclusionMode = ApiTools.ToInterfaces(description.RangeBoundsMode);
            }

            // LEGEND_DEFAULT_TEXTS takes the partly filled renderer data as its argument. It
            // returns another AbcRendererData whose title, subtitle and captions are copied back.
            SymeLor.GeoMarketing.Interfaces.AbcRendererData backendReply = (SymeLor.GeoMarketing.Interfaces.AbcRendererData)Renderer.GetParameter("LEGEND_DEFAULT_TEXTS", new object[] { backendDescription });

            description.LegendTitle = backendReply.LegendTitle;
            description.LegendSubtitle = backendReply.LegendSubtitle;
            // The caller's own description object is updated and returned. The captions array is
            // taken from the reply by reference, not copied, and ranges and styles are left as
            // they were.
            description.LegendRangeStrings = backendReply.CategoryCaptions;

            return description;
        }

        /// <summary>
        /// Returns for each range given how many MapObjects fall into that range.
        /// </summary>
        /// <param name="ColumnKey">key of the column to be used, e.g Column.ColumnKey_Buyingpower</param>
        /// <param name="ranges">The ranges to be checked.</param>
        /// <param name="BoundsMode">Where to treat bounds as inclusive or exclusive.</param>
        /// <returns>Integer array containing the individual counts</returns>
        public int[] CountObjectsInAbcRanges(string ColumnKey, Range[] ranges, RangeBoundsMode BoundsMode)
        {
            Column column = MapLayer.Layer.Columns[ColumnKey];

            if (column == null)
            {
                throw new RegioApplicationException(ExceptionReason.NoSuchColumn1, ColumnKey);
            }

            // Like Initialize, this accepts 1 to 100 ranges. ranges must not be null, since its
            // Length is read directly.
            if (ranges.Length <= 0 || ranges.Length > 100)
            {
                throw new RegioApplicationException(ExceptionReason.NumberOfParameterOutOfRange2, 1, (short)100);
            }

            SymeLor.GeoMarketing.Interfaces.CategoryRange[] categories = new SymeLor.GeoMarketing.Interfaces.CategoryRange[ranges.Length];
            for (int i = 0; i < ranges.Length; i++)
            {
                categories[i].LowerBound = ranges[i].LowValue;
                categories[i].UpperBound = ranges[i].HighValue;
                // This uses ApiTools.ToBoundsInclusionMode, while the description-based methods
                // convert their RangeBoundsMode with ApiTools.ToInterfaces.
                categories[i].InclusionMode = ApiTools.ToBoundsInclusionMode(BoundsMode);
            }

            // PARTITION_COUNT receives the backend column id, -1 and the categories, and its int
            // array is returned unchanged. For example, three ranges are sent as three categories.
            int[] result = (int[])Renderer.GetParameter("PARTITION_COUNT", new object[] { column.BackendColumn.ColumnID, -1, categories });

            return result;
        }

        /// <summary>
        /// Creates histogram data for the values of the given column.
        /// </summary>
        /// <param name="ColumnKey">Key of the column that sourced the histogram</param>
        /// <param name="heights">A uint array, its size determines the number of bars the histogram data will contain</param>
        /// <param name="minimum">minimum value of the histogram data</param>
        /// <param name="maximum">maximum value of the histogram data</param>
        public void CreateHistogram(string ColumnKey, uint[] heights, out decimal minimum, out decimal maximum)
        {
            // The column lookup only checks that the key exists. The id sent to the renderer below
            // is parsed from the key text itself.
            Column column = MapLayer.Layer.Columns[ColumnKey];

            if (column == null)
            {
                throw new RegioApplicationException(ExceptionReason.NoSuchColumn1, ColumnKey);
            }

            // int.Parse(ColumnKey) needs decimal text and throws FormatException otherwise. The
            // second argument parses to int.MinValue. heights.Length sets the number of bars, so a
            // 20-element array requests 20.
            SymeLor.GeoMarketing.Interfaces.HistogramReply hist = (SymeLor.GeoMarketing.Interfaces.HistogramReply)Renderer.GetParameter("HISTOGRAM", new object[] { int.Parse(ColumnKey), int.Parse("-2147483648"), heights.Length });

            // Heights are copied into the caller's array from index 0, and Array.CopyTo throws if
            // the reply holds more values than heights can take. Minimum and maximum come straight
            // from the reply.
            hist.Heights.CopyTo(heights, 0);
            minimum = hist.Minimum;
            maximum = hist.Maximum;
        }

        /// <summary>
        /// Creates histogram data for the shares of the given column between the given bounds.
        /// </summary>
        /// <param name="ColumnKey">Key of the column that sourced the histogram</param>
        /// <param name="heights">A uint array, its size determines the number of bars the histogram data will contain</param>
        /// <param name="lowerBound">lower bound of the first bar</param>
        /// <param name="upperBound">upper bound of the last bar</param>
        public void CreateHistogramInRange(string ColumnKey, uint[] heights, decimal lowerBound, decimal upperBound)
        {
            Column column = MapLayer.Layer.Columns[ColumnKey];

            if (column == null)
            {
                throw new RegioApplicationException(ExceptionReason.NoSuchColumn1, ColumnKey);
            }

            // MapLayer.HistogramCategories receives heights.Length and both bounds to produce the
            // categories. PARTITION_COUNT then counts against those categories, as in
            // CountObjectsInAbcRanges.
            int[] counts = (int[])Renderer.GetParameter("PARTITION_COUNT", new object[] { column.BackendColumn.ColumnID, -1, MapLayer.HistogramCategories(heights.Length, lowerBound, upperBound) });
            // Each count is cast to uint and written into the caller's array. The loop follows
            // counts.Length, so heights must be at least that long. Unlike CreateHistogram, this
            // reports no minimum or maximum.
            for (int i = 0; i < counts.Length; i++)
                heights[i] = (uint)counts[i];
        }
        
        /// <summary>
        /// Returns the bounding box of a particular point symbol
        /// </summary>
        /// <param name="ObjectKey">Key of the object requested</param>
        /// <returns>Rectangle of the symbol</returns>
        public SymeLor.GeoMarketing.Shared.RECTANGLE GetPointSymbolRectangle(int ObjectKey)
        {
            // Only point layers query the renderer. Every other layer type gets an all-zero
            // rectangle.
            if (MapLayer.Layer.Type == LayerType.Point)
            {
                // The RECTANGLE query takes the object key and MapLayer.InternalMixin and returns
                // a RectF, which is wrapped in the shared RECTANGLE type.
                SymeLor.GeoMarketing.Shared.RectF rect = (SymeLor.GeoMarketing.Shared.RectF)Renderer.GetParameter("RECTANGLE", new Object[] { ObjectKey, MapLayer.InternalMixin });
                return new SymeLor.GeoMarketing.Shared.RECTANGLE(rect);
            }
            else
            {
                return new SymeLor.GeoMarketing.Shared.RECTANGLE(0, 0, 0, 0);
            }
        }

        /// <summary>
        /// Checks if the given formatType is used is coloring a specific layer object
        /// </summary>
        /// <param name="formatType">Format type to use</param>
        /// <returns>True if the format type is used for this presentation type,
        ///          False elsewhere</returns>
        public override bool IsFormatTypeUsedForColoring(FormatType formatType)
        {
            // Each of the polygon, line and point layer types maps to exactly one coloring format,
            // matching the style array Initialize fills: Fill for polygon brushes, Pen for line
            // pens and Symbol for point symbols. Object, Unknown and any other type use none.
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
        /// Checks if the given formatType could alternatively assigned as an 
        /// individual in the formatting of one specific single layer object
        /// </summary>
        /// <param name="formatType">Format type to use</param>
        /// <returns>True if the format type is assignable for this presentation type,
        ///          False elsewhere</returns>
        public override bool IsFormatTypeAssignableAsIndividualAttribute(FormatType formatType)
        {
            // Font is assignable on polygon, line and point layers. Polygons also accept Pen,
            // which is not their coloring format. On line layers Pen is the coloring format and is
            // not offered here.
            switch (MapLayer.Layer.Type)
            {
                case LayerType.Unknown:
                    return false;
                case LayerType.Polygon:
                    return formatType == FormatType.Font || formatType == FormatType.Pen;
                case LayerType.Line:
                    return formatType == FormatType.Font;
                case LayerType.Point:
                    return formatType == FormatType.Font;
                case LayerType.Object:
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// True if the column of the presentation exists in the layer.
        /// </summary>
        public bool IsColumnValid()
        {
            // This runs the full GetDescription, rebuilding every range and style, only to get the
            // column key. If reading fails, the key of the default description is looked up
            // instead.
            return MapLayer.Layer.Columns[GetDescription().ColumnKey] != null;
        }
    }
}
