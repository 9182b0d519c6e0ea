/*
 * Configures and reads back a map-layer presentation that sorts the layer's objects into value
 * ranges. The values are measured in a length unit relative to a point layer whose objects are
 * matched through a pair of columns. Initialize checks a description, converts it into
 * LocationDistanceRendererData and stores it in the renderer under the DATA parameter inside a
 * backend transaction; GetDescription reads the same DATA parameter and converts it back.
 * CreateRanges, CountObjectsInRanges, the two histogram methods and GetDefaultLegendTexts send the
 * layer key, column IDs and length unit to the renderer as other named parameter queries, without
 * storing anything. The state all methods share is the renderer's DATA parameter and the owning
 * MapLayer's layer type, which decides whether symbols, pens or brushes are used.
 */
using System;
using System.Collections.Generic;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// The class holds the functionality of the "distance to matched location" presentation.
    /// </summary>
    public class DistanceToMatchedLocationPresentation : Presentation
    {
        /// <summary>
        /// Most ranges a description may have, as for the other range presentations.
        /// </summary>
        private const int MAXRANGES = 100;

        /// <summary>
        /// Fixes the presentation type passed to the base class to DistanceToMatchedLocation; being
        /// internal, instances are created only from within this assembly.
        /// </summary>
        internal DistanceToMatchedLocationPresentation(MapLayer ml, SymeLor.GeoMarketing.Interfaces.ILayerRenderer ilr, Presentations presentations)
            : base(ml, ilr, LayerPresentationType.DistanceToMatchedLocation, presentations)
        {
        }

        /// <summary>
        /// Configure this presentation with the description.
        /// </summary>
        /// <param name="description"></param>
        public void Initialize(DistanceToMatchedLocationPresentationDescription description)
        {
            // The transaction is opened before the try, so every check below runs inside it and a
            // failed check rolls back through the catch blocks; the commit is reached only after
            // the renderer has accepted the data.
            this.MapLayer.Map.Layout.BackendMember.StartTransaction(@"TA_MapLayer_SetPresentation");
            try
            {
                //Check
                if (!this.MapLayer.Map.Project.Layers.Exist(description.LocationLayerKey))
                    throw new RegioApplicationException(ExceptionReason.LayerNotInProject, description.LocationLayerKey);
                // The location layer must be a point layer; the line above has confirmed that the
                // key exists, so the indexer here is expected to find it.
                if (this.MapLayer.Map.Project.Layers[description.LocationLayerKey].Type != LayerType.Point)
                    throw new RegioApplicationException(ExceptionReason.OperationNotValidOnLayerType);

                // The match column is looked up in this presentation's own layer, while the
                // location match column below comes from the location layer; a null from either
                // lookup means the key is unknown in that layer.
                Column localMatchColumn = this.MapLayer.Layer.Columns[description.MatchColumnKey];
                if (localMatchColumn == null)
                    throw new RegioApplicationException(ExceptionReason.ColumnNotInLayer, description.MatchColumnKey);
                Column locationMatchColumn = this.MapLayer.Map.Project.Layers[description.LocationLayerKey].Columns[description.LocationMatchColumnKey];
                if (locationMatchColumn == null)
                    throw new RegioApplicationException(ExceptionReason.ColumnNotInLayer, description.LocationMatchColumnKey);
                // Between 1 and MAXRANGES ranges are accepted: a null array, 0 ranges or 101
                // ranges all raise ParameterValueOutsideRange, with the bounds 1 and 100 as its
                // arguments.
                if (description.Ranges == null || description.Ranges.Length == 0 || description.Ranges.Length > MAXRANGES)
                    throw new RegioApplicationException(ExceptionReason.ParameterValueOutsideRange, new object[] { 1, MAXRANGES} );

                //get data 
                SymeLor.GeoMarketing.Interfaces.LocationDistanceRendererData rd = new GeoMarketing.Interfaces.LocationDistanceRendererData();
                // The renderer identifies columns by their backend column IDs rather than by the
                // API keys; GetDescription turns these IDs back into key strings.
                rd.LocalMatchColumnID = localMatchColumn.BackendColumn.ColumnID;
                rd.LocationMatchColumnID = locationMatchColumn.BackendColumn.ColumnID;
                rd.LocationLayerKey = description.LocationLayerKey;
                // The single bounds mode of the description is stored once for the whole data here
                // and again for each category in the loop below.
                rd.BoundInclusionMode = ApiTools.ToInterfaces(description.RangeBoundsMode);
                rd.LengthUnit = ApiTools.ToShared(description.LengthUnits);

                //Categories
                rd.Categories= new SymeLor.GeoMarketing.Interfaces.CategoryRange[description.Ranges.Length];
                // Each range becomes the category at the same index, so category i, symbol, pen or
                // brush i, and the range's own bounds all describe the same range.
                for (int i = 0; i < description.Ranges.Length; i++)
                {
                    rd.Categories[i].LowerBound = description.Ranges[i].LowValue;
                    rd.Categories[i].UpperBound = description.Ranges[i].HighValue;
                    rd.Categories[i].InclusionMode = ApiTools.ToInterfaces(description.RangeBoundsMode);
                }

                //Symbols
                if (this.MapLayer.Layer.Type == LayerType.Point)
                {
                    // Only the array that matches the layer type is filled; for a point layer,
                    // pens and brushes stay as the new data object has them. A null symbol leaves
                    // its slot at the array's default, and each given symbol is converted to
                    // internal size units by the map layer before it is stored.
                    rd.Symbols = new GeoMarketing.Shared.SymbolDescription[description.Ranges.Length];
                    for (int i = 0; i < description.Ranges.Length; i++)
                        if (description.Ranges[i].Symbol != null)
                            rd.Symbols[i] = this.MapLayer.ToInternalSize(description.Ranges[i].Symbol).InternalSymbol;
                }

                //Pens
                if (this.MapLayer.Layer.Type == LayerType.Line)
                {
                    rd.Pens = new GeoMarketing.Shared.PenDescription[description.Ranges.Length];
                    for (int i = 0; i < description.Ranges.Length; i++)
                        if (description.Ranges[i].Pen != null)
                            rd.Pens[i] = this.MapLayer.ToInternalSize(description.Ranges[i].Pen).InternalPen;
                }

                //Brushes
                if (this.MapLayer.Layer.Type == LayerType.Polygon)
                {
                    // Brushes are copied without any size conversion, unlike symbols and pens.
                    rd.Brushes = new GeoMarketing.Shared.BrushDescription[description.Ranges.Length];
                    for (int i = 0; i < description.Ranges.Length; i++)
                        if (description.Ranges[i].Brush!= null)
                            rd.Brushes[i] = description.Ranges[i].Brush.InternalBrush;
                }

                //Legend
                rd.LegendTitle = description.LegendTitle;
                rd.LegendSubtitle = description.LegendSubtitle;
                // When no range strings are given, CategoryCaptions keeps whatever the new data
                // object starts with; the number of captions is taken from the strings themselves
                // and is not compared with the number of ranges.
                if (description.LegendRangeStrings != null)
                {
                    rd.CategoryCaptions = new string[description.LegendRangeStrings.Length];
                    for (int i = 0; i < description.LegendRangeStrings.Length; i++)
                    {
                        rd.CategoryCaptions[i] = description.LegendRangeStrings[i];
                    }
                }
                // UseDefaultLegendText is stored as AdjustLegendAutomatically, and GetDescription
                // maps it back the same way.
                rd.AdjustLegendAutomatically = description.UseDefaultLegendText;
                rd.ShowLegendObjectCounts = description.ShowLegendObjectCounts;
                rd.LegendColumns = description.LegendColumns;

                // All assembled data is handed over at once under the DATA key, which both
                // GetDescription overloads read back; the commit follows only if this call returns
                // normally.
                Renderer.SetParameter(@"DATA", rd);
                this.MapLayer.Map.Layout.BackendMember.CommitTransaction();
            }
            catch (RegioApplicationException e)
            {
                // Application exceptions, including the failed checks above, undo the transaction
                // and propagate to the caller.
                this.MapLayer.Map.Layout.BackendMember.RollbackTransaction();
                throw(e);
            }
            catch (Exception e)
            {
                // Any other exception also undoes the transaction and is passed to the
                // application's backend exception handler instead of being rethrown here.
                this.MapLayer.Map.Layout.BackendMember.RollbackTransaction();
                RegioApplication.HandleBackendException(e);
            }
        }

        /// <summary>
        /// Configure this presentation with the description and a sizing information
        /// </summary>
        /// <param name="description">Classification style definition.</param>
        /// <param name="attributeSizeInfo">Sizing information the specifies how to size symbols/lines/texts over the
        /// complete index range of the attribute values linearly/expontentially. Use this method if several different
        /// layers should be sized synchronously.</param>
        public void Initialize(DistanceToMatchedLocationPresentationDescription description, AttributeSizingInfo attributeSizeInfo)
        {
            // Runs the same checks and conversions as the single-argument overload, inside the
            // same kind of transaction, and additionally fills the size stagger from
            // attributeSizeInfo.
            this.MapLayer.Map.Layout.BackendMember.StartTransaction(@"TA_MapLayer_SetPresentation");
            try
            {
                //Check
                if (!this.MapLayer.Map.Project.Layers.Exist(description.LocationLayerKey))
                    throw new RegioApplicationException(ExceptionReason.LayerNotInProject, description.LocationLayerKey);
                if (this.MapLayer.Map.Project.Layers[description.LocationLayerKey].Type != LayerType.Point)
                    throw new RegioApplicationException(ExceptionReason.OperationNotValidOnLayerType);

                Column localMatchColumn = this.MapLayer.Layer.Columns[description.MatchColumnKey];
                if (localMatchColumn == null)
                    throw new RegioApplicationException(ExceptionReason.ColumnNotInLayer, description.MatchColumnKey);
                Column locationMatchColumn = this.MapLayer.Map.Project.Layers[description.LocationLayerKey].Columns[description.LocationMatchColumnKey];
                if (locationMatchColumn == null)
                    throw new RegioApplicationException(ExceptionReason.ColumnNotInLayer, description.LocationMatchColumnKey);
                if (description.Ranges == null || description.Ranges.Length == 0 || description.Ranges.Length > MAXRANGES)
                    throw new RegioApplicationException(ExceptionReason.ParameterValueOutsideRange, new object[] { 1, MAXRANGES });

                //get data 
                SymeLor.GeoMarketing.Interfaces.LocationDistanceRendererData rd = new GeoMarketing.Interfaces.LocationDistanceRendererData();
                rd.LocalMatchColumnID = localMatchColumn.BackendColumn.ColumnID;
                rd.LocationMatchColumnID = locationMatchColumn.BackendColumn.ColumnID;
                rd.LocationLayerKey = description.LocationLayerKey;
                rd.BoundInclusionMode = ApiTools.ToInterfaces(description.RangeBoundsMode);
                rd.LengthUnit = ApiTools.ToShared(description.LengthUnits);

                //Categories
                rd.Categories = new SymeLor.GeoMarketing.Interfaces.CategoryRange[description.Ranges.Length];
                for (int i = 0; i < description.Ranges.Length; i++)
                {
                    rd.Categories[i].LowerBound = description.Ranges[i].LowValue;
                    rd.Categories[i].UpperBound = description.Ranges[i].HighValue;
                    rd.Categories[i].InclusionMode = ApiTools.ToInterfaces(description.RangeBoundsMode);
                }

                //Symbols
                if (this.MapLayer.Layer.Type == LayerType.Point)
                {
                    rd.Symbols = new GeoMarketing.Shared.SymbolDescription[description.Ranges.Length];
                    for (int i = 0; i < description.Ranges.Length; i++)
                        if (description.Ranges[i].Symbol != null)
                            rd.Symbols[i] = this.MapLayer.ToInternalSize(description.Ranges[i].Symbol).InternalSymbol;
                }

                //Pens
                if (this.MapLayer.Layer.Type == LayerType.Line)
                {
                    rd.Pens = new GeoMarketing.Shared.PenDescription[description.Ranges.Length];
                    for (int i = 0; i < description.Ranges.Length; i++)
                        if (description.Ranges[i].Pen != null)
                            rd.Pens[i] = this.MapLayer.ToInternalSize(description.Ranges[i].Pen).InternalPen;
                }

                //Brushes
                if (this.MapLayer.Layer.Type == LayerType.Polygon)
                {
                    rd.Brushes = new GeoMarketing.Shared.BrushDescription[description.Ranges.Length];
                    for (int i = 0; i < description.Ranges.Length; i++)
                        if (description.Ranges[i].Brush != null)
                            rd.Brushes[i] = description.Ranges[i].Brush.InternalBrush;
                }

                // The sizing mode is converted to the renderer's type, and both the from and to
                // scales are converted to internal sizes with the same HasConstantSymbols flag of
                // the map layer.
                rd.SizeStagger.Type = ApiTools.ToInterfaces(attributeSizeInfo.Mode);
                rd.SizeStagger.FirstSize = this.MapLayer.ToInternalSize(attributeSizeInfo.FromScale, this.MapLayer.HasConstantSymbols);
                rd.SizeStagger.LastSize = this.MapLayer.ToInternalSize(attributeSizeInfo.ToScale, this.MapLayer.HasConstantSymbols);

                //Legend
                rd.LegendTitle = description.LegendTitle;
                rd.LegendSubtitle = description.LegendSubtitle;
                if (description.LegendRangeStrings != null)
                {
                    rd.CategoryCaptions = new string[description.LegendRangeStrings.Length];
                    for (int i = 0; i < description.LegendRangeStrings.Length; i++)
                    {
                        rd.CategoryCaptions[i] = description.LegendRangeStrings[i];
                    }
                }
                rd.AdjustLegendAutomatically = description.UseDefaultLegendText;
                rd.ShowLegendObjectCounts = description.ShowLegendObjectCounts;
                rd.LegendColumns = description.LegendColumns;

                // Stores the data together with the size stagger under DATA; GetDescription(out
                // AttributeSizingInfo) reads the stagger back.
                Renderer.SetParameter(@"DATA", rd);
                this.MapLayer.Map.Layout.BackendMember.CommitTransaction();
            }
            catch (RegioApplicationException e)
            {
                this.MapLayer.Map.Layout.BackendMember.RollbackTransaction();
                throw (e);
            }
            catch (Exception e)
            {
                this.MapLayer.Map.Layout.BackendMember.RollbackTransaction();
                RegioApplication.HandleBackendException(e);
            }
        }

        /// <summary>
        /// Gets the parameters a description of this presentation.
        /// </summary>
        /// <returns></returns>
        public DistanceToMatchedLocationPresentationDescription GetDescription()
        {
            //in case of an error we have to return some default, even if user can't see the presentation
            try
            {
                // Starting from the default description means that any member not read back from
                // the renderer keeps its default value.
                DistanceToMatchedLocationPresentationDescription rs = DistanceToMatchedLocationPresentationDescription.CreateDefault();
                //now move backend data to public members
                SymeLor.GeoMarketing.Interfaces.LocationDistanceRendererData drd = (SymeLor.GeoMarketing.Interfaces.LocationDistanceRendererData)Renderer.GetParameter(@"DATA");
                // Column keys are rebuilt as the decimal text of the backend column IDs: an ID of
                // 12 yields "12", while a negative ID such as -1 yields "-2147483648", the text of
                // Int32.MinValue.
                rs.MatchColumnKey = drd.LocalMatchColumnID >= 0 ? drd.LocalMatchColumnID.ToString() : System.Int32.MinValue.ToString();
                rs.LocationMatchColumnKey = drd.LocationMatchColumnID >= 0 ? drd.LocationMatchColumnID.ToString() : Int32.MinValue.ToString();
                rs.LocationLayerKey = drd.LocationLayerKey;
                rs.RangeBoundsMode = ApiTools.ToApi(drd.BoundInclusionMode);
                rs.LengthUnits = ApiTools.ToApi(drd.LengthUnit);

                // One Range is created per stored category; the layer type then decides whether
                // the brush, symbol or pen at index i is read, matching the array Initialize
                // filled for that type.
                rs.Ranges = new Range[drd.Categories.Length];
                for (int i = 0; i < drd.Categories.Length; i++)
                {
                    rs.Ranges[i] = new Range();
                    rs.Ranges[i].LowValue = drd.Categories[i].LowerBound;
                    rs.Ranges[i].HighValue = drd.Categories[i].UpperBound;
                    // Layer types other than polygon, point and line leave the range with only its
                    // bounds.
                    switch (this.MapLayer.Layer.Type)
                    {
                        case LayerType.Polygon:
                            rs.Ranges[i].Brush = new RgBrush(drd.Brushes[i]);
                            break;
                        case LayerType.Point:
                            // Symbols and pens are converted from internal back to external size,
                            // reversing the ToInternalSize calls in Initialize; the symbol is
                            // built with the project and its stored entry is passed by reference.
                            rs.Ranges[i].Symbol = this.MapLayer.ToExternalSize(new RgSymbol(this.MapLayer.Map.Project, ref drd.Symbols[i]));
                            break;
                        case LayerType.Line:
                            rs.Ranges[i].Pen = this.MapLayer.ToExternalSize(new RgPen(drd.Pens[i]));
                            break;
                    }
                }

                //Legend
                rs.LegendTitle = drd.LegendTitle;
                rs.LegendSubtitle = drd.LegendSubtitle;
                // Captions are copied into a new array with the same length as the one stored in
                // the renderer.
                rs.LegendRangeStrings = new string[drd.CategoryCaptions.Length];
                for (int i = 0; i < drd.CategoryCaptions.Length; i++)
                {
                    rs.LegendRangeStrings[i] = drd.CategoryCaptions[i];
                }
                rs.UseDefaultLegendText = drd.AdjustLegendAutomatically;
                rs.ShowLegendObjectCounts = drd.ShowLegendObjectCounts;
                rs.LegendColumns = drd.LegendColumns;

                // Fonts are not part of the renderer data, so this overload sets each legend font
                // to a new RgFont.
                rs.LegendTitleFont = new RgFont();
                rs.LegendSubtitleFont = new RgFont();
                rs.LegendRangeStringsFont = new RgFont();
                return rs;
            }
            catch (Exception ex)
            {
                // On any exception the backend handler is called and, if it returns, a default
                // description is returned instead of a partly filled one.
                RegioApplication.HandleBackendException(ex);
                return DistanceToMatchedLocationPresentationDescription.CreateDefault();
            }
        }

        /// <summary>
        /// Gets the parameters a description of this presentation and a sizing information.
        /// </summary> 
        /// <returns></returns>
        public DistanceToMatchedLocationPresentationDescription GetDescription(out AttributeSizingInfo sizingInfo)
        {
            //in case of an error we have to return some default, even if user can't see the presentation
            sizingInfo = new AttributeSizingInfo();
            // sizingInfo is given an empty value before the try so that the out parameter is also
            // assigned on the error path, where the catch returns a default description.
            try
            {
                DistanceToMatchedLocationPresentationDescription rs = DistanceToMatchedLocationPresentationDescription.CreateDefault();
                //now move backend data to public members
                SymeLor.GeoMarketing.Interfaces.LocationDistanceRendererData drd = (SymeLor.GeoMarketing.Interfaces.LocationDistanceRendererData)Renderer.GetParameter(@"DATA");
                // The size stagger stored by the sizing Initialize overload is wrapped into the
                // returned sizing information.
                sizingInfo = new AttributeSizingInfo(drd.SizeStagger);

                rs.MatchColumnKey = drd.LocalMatchColumnID >= 0 ? drd.LocalMatchColumnID.ToString() : System.Int32.MinValue.ToString();
                rs.LocationMatchColumnKey = drd.LocationMatchColumnID >= 0 ? drd.LocationMatchColumnID.ToString() : Int32.MinValue.ToString();
                rs.LocationLayerKey = drd.LocationLayerKey;
                rs.RangeBoundsMode = ApiTools.ToApi(drd.BoundInclusionMode);
                rs.LengthUnits = ApiTools.ToApi(drd.LengthUnit);

                rs.Ranges = new Range[drd.Categories.Length];
                for (int i = 0; i < drd.Categories.Length; i++)
                {
                    rs.Ranges[i] = new Range();
                    rs.Ranges[i].LowValue = drd.Categories[i].LowerBound;
                    rs.Ranges[i].HighValue = drd.Categories[i].UpperBound;
                    switch (this.MapLayer.Layer.Type)
                    {
                        case LayerType.Polygon:
                            rs.Ranges[i].Brush = new RgBrush(drd.Brushes[i]);
                            break;
                        case LayerType.Point:
                            rs.Ranges[i].Symbol = this.MapLayer.ToExternalSize(new RgSymbol(this.MapLayer.Map.Project, ref drd.Symbols[i]));
                            break;
                        case LayerType.Line:
                            rs.Ranges[i].Pen = this.MapLayer.ToExternalSize(new RgPen(drd.Pens[i]));
                            break;
                    }
                }

                //Legend
                rs.LegendTitle = drd.LegendTitle;
                rs.LegendSubtitle = drd.LegendSubtitle;
                rs.LegendRangeStrings = new string[drd.CategoryCaptions.Length];
                for (int i = 0; i < drd.CategoryCaptions.Length; i++)
                {
                    rs.LegendRangeStrings[i] = drd.CategoryCaptions[i];
                }
                rs.UseDefaultLegendText = drd.AdjustLegendAutomatically;
                rs.ShowLegendObjectCounts = drd.ShowLegendObjectCounts;
                rs.LegendColumns = drd.LegendColumns;

                // Unlike the overload without sizing information, this one leaves the legend fonts
                // as CreateDefault set them.
                return rs;
            }
            catch (Exception ex)
            {
                RegioApplication.HandleBackendException(ex);
                return DistanceToMatchedLocationPresentationDescription.CreateDefault();
            }
        }

        /// <summary>
        /// Fills the legend title, subtitle and range strings of the description with the default legend texts.
        /// </summary>
        /// <param name="description"></param>
        /// <returns></returns>
        public DistanceToMatchedLocationPresentationDescription GetDefaultLegendTexts(DistanceToMatchedLocationPresentationDescription description)
        {
            // checks
            if (!this.MapLayer.Map.Project.Layers.Exist(description.LocationLayerKey))
                throw new RegioApplicationException(ExceptionReason.LayerNotInProject, description.LocationLayerKey);
            // Performs the same checks as Initialize but opens no transaction, because nothing is
            // stored in the renderer.
            if (this.MapLayer.Map.Project.Layers[description.LocationLayerKey].Type != LayerType.Point)
                throw new RegioApplicationException(ExceptionReason.OperationNotValidOnLayerType);

            Column localMatchColumn = this.MapLayer.Layer.Columns[description.MatchColumnKey];
            if (localMatchColumn == null)
                throw new RegioApplicationException(ExceptionReason.ColumnNotInLayer, description.MatchColumnKey);
            Column locationMatchColumn = this.MapLayer.Map.Project.Layers[description.LocationLayerKey].Columns[description.LocationMatchColumnKey];
            if (locationMatchColumn == null)
                throw new RegioApplicationException(ExceptionReason.ColumnNotInLayer, description.LocationMatchColumnKey);
            if (description.Ranges == null || description.Ranges.Length == 0 || description.Ranges.Length > MAXRANGES)
                throw new RegioApplicationException(ExceptionReason.ParameterValueOutsideRange, new object[] { 1, MAXRANGES });

            //get data 
            SymeLor.GeoMarketing.Interfaces.LocationDistanceRendererData rd = new GeoMarketing.Interfaces.LocationDistanceRendererData();
            rd.LocalMatchColumnID = localMatchColumn.BackendColumn.ColumnID;
            rd.LocationMatchColumnID = locationMatchColumn.BackendColumn.ColumnID;
            rd.LocationLayerKey = description.LocationLayerKey;
            rd.BoundInclusionMode = ApiTools.ToInterfaces(description.RangeBoundsMode);
            rd.LengthUnit = ApiTools.ToShared(description.LengthUnits);
            //Categories
            rd.Categories = new SymeLor.GeoMarketing.Interfaces.CategoryRange[description.Ranges.Length];
            for (int i = 0; i < description.Ranges.Length; i++)
            {
                rd.Categories[i].LowerBound = description.Ranges[i].LowValue;
                rd.Categories[i].UpperBound = description.Ranges[i].HighValue;
                rd.Categories[i].InclusionMode = ApiTools.ToInterfaces(description.RangeBoundsMode);
            }
            // Only the layer key, column IDs, unit, bounds mode and categories are sent; the
            // renderer answers the LEGEND_DEFAULT_TEXTS query with a data object whose legend
            // title, subtitle and captions are read below.
            rd = (SymeLor.GeoMarketing.Interfaces.LocationDistanceRendererData)Renderer.GetParameter("LEGEND_DEFAULT_TEXTS", rd);
            // The passed description is changed in place and the same object is returned; its
            // ranges and other members stay as they were.
            description.LegendTitle = rd.LegendTitle;
            description.LegendSubtitle = rd.LegendSubtitle;
            // The captions array from the renderer is assigned by reference rather than copied
            // element by element.
            description.LegendRangeStrings = rd.CategoryCaptions;
            return description;
        }

        /// <summary>
        /// Asks the renderer to propose range bounds for the given location layer, columns, unit,
        /// calculation mode, bounds mode and number of ranges; rangeCount is passed on without the
        /// 1 to MAXRANGES check used by Initialize.
        /// </summary>
        public CreateRangesResult CreateRanges(string LocationLayerKey, string MatchColumnKey, string LocationMatchColumnKey, GeoLengthUnit LengthUnits,  RangeCalcMode rcMode, RangeBoundsMode rbMode, int rangeCount)
        {
            // checks
            if (!this.MapLayer.Map.Project.Layers.Exist(LocationLayerKey))
                throw new RegioApplicationException(ExceptionReason.LayerNotInProject, LocationLayerKey);
            if (this.MapLayer.Map.Project.Layers[LocationLayerKey].Type != LayerType.Point)
                throw new RegioApplicationException(ExceptionReason.OperationNotValidOnLayerType);

            Column localMatchColumn = this.MapLayer.Layer.Columns[MatchColumnKey];
            if (localMatchColumn == null)
                throw new RegioApplicationException(ExceptionReason.ColumnNotInLayer, MatchColumnKey);
            Column locationMatchColumn = this.MapLayer.Map.Project.Layers[LocationLayerKey].Columns[LocationMatchColumnKey];
            if (locationMatchColumn == null)
                throw new RegioApplicationException(ExceptionReason.ColumnNotInLayer, LocationMatchColumnKey);

            // The PARTITION query receives its arguments by position: layer key, local column ID,
            // location column ID, length unit, partition type, bounds mode and range count, so the
            // order of this array has to be kept.
            object[] par = new object[] {LocationLayerKey, localMatchColumn.BackendColumn.ColumnID, locationMatchColumn.BackendColumn.ColumnID,
                ApiTools.ToShared(LengthUnits), ApiTools.ToPartitionType(rcMode), ApiTools.ToInterfaces(rbMode), rangeCount };

            SymeLor.GeoMarketing.Interfaces.PartitionReply rpl = 
                (SymeLor.GeoMarketing.Interfaces.PartitionReply)Renderer.GetParameter(@"PARTITION", par);

            //create the repy object and fill it
            CreateRangesResult rs = new CreateRangesResult();
            // A null reply gives an empty result whose arrays stay as the CreateRangesResult
            // constructor leaves them.
            if (rpl == null)
                return rs;

            // The low and high values of each category are split into two parallel arrays of equal
            // length, and the overall minimum and maximum of the reply are kept as well.
            rs.LowValues = new decimal[rpl.Categories.Length];
            rs.HighValues = new decimal[rpl.Categories.Length];
            rs.MinValue = rpl.Minimum;
            rs.MaxValue = rpl.Maximum;
            for (int i = 0; i < rpl.Categories.Length; i++)
            {
                rs.LowValues[i] = rpl.Categories[i].LowerBound;
                rs.HighValues[i] = rpl.Categories[i].UpperBound;
            }
            // Counts are copied only when the reply holds at least one; otherwise Counts keeps its
            // initial value.
            if (rpl.Counts != null && rpl.Counts.Length > 0)
            {
                rs.Counts = new int[rpl.Counts.Length];
                rpl.Counts.CopyTo(rs.Counts, 0);
            }
            return rs;
        }

        /// <summary>
        /// Returns an object count for each range that was passed in.
        /// </summary>
        public int[] CountObjectsInRanges(string LocationLayerKey, string MatchColumnKey, string LocationMatchColumnKey, GeoLengthUnit LengthUnits, Range[] ranges,  RangeBoundsMode BoundsMode)
        {
            // checks
            if (!this.MapLayer.Map.Project.Layers.Exist(LocationLayerKey))
                throw new RegioApplicationException(ExceptionReason.LayerNotInProject, LocationLayerKey);
            if (this.MapLayer.Map.Project.Layers[LocationLayerKey].Type != LayerType.Point)
                throw new RegioApplicationException(ExceptionReason.OperationNotValidOnLayerType);

            Column localMatchColumn = this.MapLayer.Layer.Columns[MatchColumnKey];
            if (localMatchColumn == null)
                throw new RegioApplicationException(ExceptionReason.ColumnNotInLayer, MatchColumnKey);
            Column locationMatchColumn = this.MapLayer.Map.Project.Layers[LocationLayerKey].Columns[LocationMatchColumnKey];
            if (locationMatchColumn == null)
                throw new RegioApplicationException(ExceptionReason.ColumnNotInLayer, LocationMatchColumnKey);

            // A range array of length 0 or longer than MAXRANGES raises
            // ParameterValueOutsideRange, the same limit Initialize applies.
            if (ranges.Length == 0 || ranges.Length > MAXRANGES)
                throw new RegioApplicationException(ExceptionReason.ParameterValueOutsideRange, new object[] { 1, MAXRANGES });

            //get data 
            SymeLor.GeoMarketing.Interfaces.CategoryRange[] cats = new SymeLor.GeoMarketing.Interfaces.CategoryRange[ranges.Length];
            // The API ranges are converted to categories, and the one bounds mode is applied to
            // each, as in Initialize.
            for (int i = 0; i < ranges.Length; i++)
            {
                cats[i].LowerBound = ranges[i].LowValue;
                cats[i].UpperBound = ranges[i].HighValue;
                cats[i].InclusionMode = ApiTools.ToInterfaces(BoundsMode);
            }
            // PARTITION_COUNT takes the layer key, both column IDs, the length unit and the
            // categories by position; the counts array returned is passed to the caller as the
            // renderer gives it.
            object[] par = new object[] {LocationLayerKey, localMatchColumn.BackendColumn.ColumnID, locationMatchColumn.BackendColumn.ColumnID,
                ApiTools.ToShared(LengthUnits), cats};

            // backend parameter query call returning list of counts
            int[] rs = (int[])Renderer.GetParameter(@"PARTITION_COUNT", par);

            return rs;
        }



        /// <summary>
        /// Fills the caller's heights array with a histogram and returns the reported minimum and
        /// maximum; the length of heights sets the number of buckets requested, so an array of 20
        /// elements asks for 20 buckets.
        /// </summary>
        public void CreateHistogram(string LocationLayerKey, string MatchColumnKey, string LocationColumnKey, GeoLengthUnit LengthUnit, uint[] heights, out decimal minimum, out decimal maximum)
        {
            // The location layer's existence is tested by a null from the layer indexer.
            Layer l = this.MapLayer.Layer.Project.Layers[LocationLayerKey];
            if (l == null)
                throw new RegioApplicationException(ExceptionReason.LayerNotInProject, LocationLayerKey);

            Column col = this.MapLayer.Layer.Columns[MatchColumnKey];
            if (col == null)
                throw new RegioApplicationException(ExceptionReason.ColumnNotInLayer, MatchColumnKey);

            // col is reused: its value from the line above serves only the existence check of the
            // match column in this presentation's layer.
            col = l.Columns[LocationColumnKey];
            if (col == null)
                throw new RegioApplicationException(ExceptionReason.ColumnNotInLayer, LocationColumnKey);

            // Here the column keys themselves are parsed as integers and passed, rather than the
            // backend column IDs, so both keys must be integer text or int.Parse throws a
            // FormatException.
            SymeLor.GeoMarketing.Interfaces.HistogramReply rpl =
                (SymeLor.GeoMarketing.Interfaces.HistogramReply)Renderer.GetParameter(@"HISTOGRAM", LocationLayerKey, int.Parse(MatchColumnKey), int.Parse(LocationColumnKey), ApiTools.ToShared(LengthUnit), heights.Length);
 
            // The reply's heights are copied into the caller's array starting at index 0.
            rpl.Heights.CopyTo(heights, 0);
            minimum = rpl.Minimum;
            maximum = rpl.Maximum;
        }

        /// <summary>
        /// Fills heights with the counts of the distances between the given bounds, in equal steps.
        /// </summary>
        public void CreateHistogramInRange(string LocationLayerKey, string MatchColumnKey, string LocationColumnKey, GeoLengthUnit LengthUnit, uint[] heights, decimal lowerBound, decimal upperBound)
        {
            Layer l = this.MapLayer.Layer.Project.Layers[LocationLayerKey];
            if (l == null)
                throw new RegioApplicationException(ExceptionReason.LayerNotInProject, LocationLayerKey);

            Column localMatchColumn = this.MapLayer.Layer.Columns[MatchColumnKey];
            if (localMatchColumn == null)
                throw new RegioApplicationException(ExceptionReason.ColumnNotInLayer, MatchColumnKey);

            Column locationMatchColumn = l.Columns[LocationColumnKey];
            if (locationMatchColumn == null)
                throw new RegioApplicationException(ExceptionReason.ColumnNotInLayer, LocationColumnKey);

            // MapLayer.HistogramCategories builds heights.Length categories between lowerBound and
            // upperBound, which are then counted with the same PARTITION_COUNT query that
            // CountObjectsInRanges uses.
            object[] par = new object[] {LocationLayerKey, localMatchColumn.BackendColumn.ColumnID, locationMatchColumn.BackendColumn.ColumnID,
                ApiTools.ToShared(LengthUnit), MapLayer.HistogramCategories(heights.Length, lowerBound, upperBound)};
            int[] rs = (int[])Renderer.GetParameter(@"PARTITION_COUNT", par);
            // Each count is cast to uint and written at the same index of the caller's array.
            for (int i = 0; i < rs.Length; i++)
                heights[i] = (uint)rs[i];
        }

        /// <summary>
        /// Just that. Query the rectangle the rendering of the symbol takes.
        /// </summary>
        public SymeLor.GeoMarketing.Shared.RECTANGLE GetPointSymbolRectangle(int ObjectKey)
        {
            // Only point layers draw symbols; any other layer type gets a rectangle of all zeros.
            if (this.MapLayer.Layer.Type == LayerType.Point)
            {
                // The renderer's RECTANGLE query takes the object key and the map layer's
                // InternalMixin and returns a floating-point rectangle, which is converted to the
                // RECTANGLE type returned to the caller.
                SymeLor.GeoMarketing.Shared.RectF rect = (SymeLor.GeoMarketing.Shared.RectF)Renderer.GetParameter(@"RECTANGLE", ObjectKey, this.MapLayer.InternalMixin);
                return new SymeLor.GeoMarketing.Shared.RECTANGLE(rect); //roundtrip
            }

            return new SymeLor.GeoMarketing.Shared.RECTANGLE(0, 0, 0, 0);
        }

        /// <summary>
        /// The per-range fill of polygons, the per-range pen of lines and the per-range symbol of
        /// points carry the classification colors.
        /// </summary>
        public override bool IsFormatTypeUsedForColoring(FormatType formatType)
        {
            // Polygon, line and point layers each report one coloring format, the same one
            // Initialize fills per range: fill for polygons, pen for lines, symbol for points; the
            // other types report none.
            switch (this.MapLayer.Layer.Type)
            {
                case LayerType.Unknown: return false;
                case LayerType.Polygon: return (formatType == FormatType.Fill);
                case LayerType.Line: return (formatType == FormatType.Pen);
                case LayerType.Point: return (formatType == FormatType.Symbol);
                case LayerType.Object: return false;
                default: return false;
            }
        }

        /// <summary>
        /// Reports which formats may be set per object: font and pen for polygons, font for points,
        /// none for lines or other types; in each case the format that carries the range colors is
        /// excluded.
        /// </summary>
        public override bool IsFormatTypeAssignableAsIndividualAttribute(FormatType formatType)
        {
            switch (this.MapLayer.Layer.Type)
            {
                case LayerType.Unknown: return false;
                case LayerType.Polygon: return (formatType == FormatType.Font || formatType == FormatType.Pen);
                case LayerType.Line: return false;
                case LayerType.Point: return (formatType == FormatType.Font);
                case LayerType.Object: return false;
                default: return false;
            }
        }

        /// <summary>
        /// True if the match column of the presentation exists in the layer.
        /// </summary>
        public bool IsColumnValid()
        {
            // GetDescription returns a default description after a backend failure, so the lookup
            // then uses the default key; a negative stored column ID is looked up as
            // "-2147483648".
            return this.MapLayer.Layer.Columns[GetDescription().MatchColumnKey] != null;
        }

        /// <summary>
        /// True if the location layer of the presentation exists and holds its location match column.
        /// </summary>
        public bool IsLocationMatchColumnValid()
        {
            DistanceToMatchedLocationPresentationDescription description = GetDescription();
            // The layer indexer may return null for an unknown key, which is checked before the
            // column lookup; both keys come from the same GetDescription call.
            Layer locationLayer = this.MapLayer.Map.Project.Layers[description.LocationLayerKey];
            return locationLayer != null && locationLayer.Columns[description.LocationMatchColumnKey] != null;
        }
    }
}
