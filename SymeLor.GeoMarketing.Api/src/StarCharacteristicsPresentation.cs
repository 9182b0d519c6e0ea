/*
 * Sets up and reads back a star-style presentation that links each object of this map layer to
 * locations in a separate point layer, by matching a group column on each side. The Initialize
 * overloads check the description against the project's layers, copy it into a
 * StarRubiniRendererData object and hand that to the renderer under the "DATA" key inside a
 * backend transaction. The GetDescription overloads read the same "DATA" object back and convert
 * it into a description. GetDefaultLegendTexts sends a partly filled data object to the renderer
 * to get legend texts. The validity checks rebuild the description and look its keys up again.
 */
namespace SymeLor.GeoMarketing.Api
{
    public class StarCharacteristicsPresentation : Presentation
    {
        /// <summary>
        /// The presentation type is fixed to StarCharacteristics here, so the base class always
        /// sees this kind whatever layer it sits on.
        /// </summary>
        internal StarCharacteristicsPresentation(MapLayer ml, SymeLor.GeoMarketing.Interfaces.ILayerRenderer ilr, Presentations presentations)
            : base(ml, ilr, LayerPresentationType.StarCharacteristics, presentations)
        {
        }

        /// <summary>
        /// Checks run in a set order: the location layer must exist, then be a point layer, then
        /// the group column must be on this layer and the matching column on the location layer.
        /// Only then is renderer data built, so a failed check leaves "DATA" unchanged. This
        /// overload does not touch SizeStagger.
        /// </summary>
        public void Initialize(StarCharacteristicsPresentationDescription description)
        {
            // Every exit goes through the catch and finally blocks below, which end this
            // transaction.
            this.MapLayer.Map.Layout.BackendMember.StartTransaction("TA_MapLayer_SetPresentation");
            try
            {
                // make sure the column id within the point layer exists!
                if (!this.MapLayer.Map.Project.Layers.Exist(description.LocationLayerKey))
                {
                    // An unknown location layer key is reported with the key itself, so the caller
                    // can see which value failed.
                    throw new RegioApplicationException(ExceptionReason.KeyDoesNotExist, description.LocationLayerKey);
                }

                // Only point layers can serve as locations; a polygon, line or object layer given
                // as the location layer is rejected here.
                if (this.MapLayer.Map.Project.Layers[description.LocationLayerKey].Type != LayerType.Point)
                    throw new RegioApplicationException(ExceptionReason.OperationNotValidOnLayerType);

                // make sure the column id within the polygon/object/line layer exists!!!
                Column col = this.MapLayer.Layer.Columns[description.GroupColumnKey];

                // The group column is looked up on this presentation's own layer, not on the
                // location layer, so the two keys refer to different layers.
                if (col == null)
                {
                    throw new RegioApplicationException(ExceptionReason.KeyDoesNotExist, description.GroupColumnKey);
                }

                // The layer is fetched again by key; the Exist check above means the indexer is
                // only reached for a key that is present.
                Column locationCol = this.MapLayer.Map.Project.Layers[description.LocationLayerKey].Columns[description.LocationGroupColumnKey];
                if (locationCol == null)
                {
                    throw new RegioApplicationException(ExceptionReason.KeyDoesNotExist, description.LocationGroupColumnKey);
                }

                // create the description
                SymeLor.GeoMarketing.Interfaces.StarRubiniRendererData data = new SymeLor.GeoMarketing.Interfaces.StarRubiniRendererData();
                // FormatByValue is always set to true, whatever the description holds.
                data.FormatByValue = true;

                // When the description has no Values array, data.Values is not assigned and keeps
                // whatever the new data object starts with. An empty array gives an empty copy.
                if (description.Values != null)
                {
                    data.Values = new object[description.Values.Length];
                    if (description.Values.Length > 0)
                    {
                        // CopyTo copies the array slots into a new array, so later changes to
                        // description.Values do not reach the renderer data; the objects inside
                        // are shared.
                        description.Values.CopyTo((object[])data.Values, 0);
                    }
                }

                data.LocationLayerKey = description.LocationLayerKey;
                // The renderer gets the backend numeric column IDs rather than the API keys.
                // GetDescription turns these IDs back into key strings.
                data.LocalGroupColumnID = col.BackendColumn.ColumnID;
                data.LocationGroupColumnID = locationCol.BackendColumn.ColumnID;
                data.DrawObjects = description.DrawObjectOutlines;
                data.Height3D = description.Height3D;

                // Pens is not null-checked. If the description has no pen array, reading Length
                // throws, and the general catch below rolls back and passes that exception on.
                data.Pens = new SymeLor.GeoMarketing.Shared.PenDescription[description.Pens.Length];
                for (int i = 0; i < description.Pens.Length; i++)
                {
                    // A null pen entry stays null in data.Pens, so slot positions still match the
                    // description. Each other pen is converted to internal size units through the
                    // map layer.
                    if (description.Pens[i] != null)
                        data.Pens[i] = this.MapLayer.ToInternalSize(description.Pens[i]).InternalPen;
                }
                data.LegendTitle = description.LegendTitle;
                data.LegendSubtitle = description.LegendSubtitle;
                // With no LegendRangeStrings, CategoryCaptions keeps its initial value.
                // GetDescription later reads CategoryCaptions.Length without a check.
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
                // The new data object replaces the whole "DATA" parameter, so nothing from an
                // earlier setup is kept.
                Renderer.SetParameter("DATA", data);
            }
            catch (RegioApplicationException ex)
            {
                // Validation failures are rolled back and rethrown to the caller as they are.
                this.MapLayer.Map.Layout.BackendMember.RollbackTransaction();
                throw ex;
            }
            catch (System.Exception ex)
            {
                // Any other exception is rolled back and then handed to
                // RegioApplication.HandleBackendException; what the caller then sees depends on
                // that handler.
                this.MapLayer.Map.Layout.BackendMember.RollbackTransaction();
                RegioApplication.HandleBackendException(ex);
            }
            finally
            {
                // The finally block runs on every path, so CommitTransaction is called after a
                // normal run and also after either catch has rolled back.
                this.MapLayer.Map.Layout.BackendMember.CommitTransaction();
            }
        }

        /// <summary>
        /// Does the same checks and copying as the other overload, and also fills SizeStagger from
        /// attributeSizeInfo. Use it when symbol sizes should follow an attribute.
        /// </summary>
        public void Initialize(StarCharacteristicsPresentationDescription description, AttributeSizingInfo attributeSizeInfo)
        {
            this.MapLayer.Map.Layout.BackendMember.StartTransaction("TA_MapLayer_SetPresentation");
            try
            {
                // make sure the column id within the point layer exists!
                if (!this.MapLayer.Map.Project.Layers.Exist(description.LocationLayerKey))
                {
                    throw new RegioApplicationException(ExceptionReason.KeyDoesNotExist, description.LocationLayerKey);
                }

                if (this.MapLayer.Map.Project.Layers[description.LocationLayerKey].Type != LayerType.Point)
                    throw new RegioApplicationException(ExceptionReason.OperationNotValidOnLayerType);

                // make sure the column id within the polygon/object/line layer exists!!!
                Column col = this.MapLayer.Layer.Columns[description.GroupColumnKey];

                if (col == null)
                {
                    throw new RegioApplicationException(ExceptionReason.KeyDoesNotExist, description.GroupColumnKey);
                }

                Column locationCol = this.MapLayer.Map.Project.Layers[description.LocationLayerKey].Columns[description.LocationGroupColumnKey];
                if (locationCol == null)
                {
                    throw new RegioApplicationException(ExceptionReason.KeyDoesNotExist, description.LocationGroupColumnKey);
                }

                // create the description
                SymeLor.GeoMarketing.Interfaces.StarRubiniRendererData data = new SymeLor.GeoMarketing.Interfaces.StarRubiniRendererData();
                data.FormatByValue = true;

                if (description.Values != null)
                {
                    data.Values = new object[description.Values.Length];
                    if (description.Values.Length > 0)
                    {
                        description.Values.CopyTo((object[])data.Values, 0);
                    }
                }

                data.LocationLayerKey = description.LocationLayerKey;
                data.LocalGroupColumnID = col.BackendColumn.ColumnID;
                data.LocationGroupColumnID = locationCol.BackendColumn.ColumnID;
                data.DrawObjects = description.DrawObjectOutlines;
                data.Height3D = description.Height3D;

                data.Pens = new SymeLor.GeoMarketing.Shared.PenDescription[description.Pens.Length];
                for (int i = 0; i < description.Pens.Length; i++)
                {
                    if (description.Pens[i] != null)
                        data.Pens[i] = this.MapLayer.ToInternalSize(description.Pens[i]).InternalPen;
                }

                // The sizing mode is mapped into the renderer's enumeration with ToInterfaces
                // before it is stored.
                data.SizeStagger.Type = attributeSizeInfo.Mode.ToInterfaces();
                // Both ends of the size range go through ToInternalSize with the layer's
                // HasConstantSymbols flag, so FirstSize and LastSize use the same units as the
                // converted pens.
                data.SizeStagger.FirstSize = this.MapLayer.ToInternalSize(attributeSizeInfo.FromScale, this.MapLayer.HasConstantSymbols);
                data.SizeStagger.LastSize = this.MapLayer.ToInternalSize(attributeSizeInfo.ToScale, this.MapLayer.HasConstantSymbols);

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

                Renderer.SetParameter("DATA", data);
            }
            catch (RegioApplicationException ex)
            {
                this.MapLayer.Map.Layout.BackendMember.RollbackTransaction();
                throw ex;
            }
            catch (System.Exception ex)
            {
                this.MapLayer.Map.Layout.BackendMember.RollbackTransaction();
                RegioApplication.HandleBackendException(ex);
            }
            finally
            {
                this.MapLayer.Map.Layout.BackendMember.CommitTransaction();
            }
        }
        /// <summary>
        /// Reads the current "DATA" object and builds a description from it, starting from
        /// CreateDefault so that fields not read from the data keep their default values. It works
        /// only after Initialize has stored a StarRubiniRendererData; any other object fails the
        /// cast and goes to the catch.
        /// </summary>
        public StarCharacteristicsPresentationDescription GetDescription()
        {
            try
            {
                // get the presentation data
                StarCharacteristicsPresentationDescription ret = StarCharacteristicsPresentationDescription.CreateDefault();

                // create the description
                SymeLor.GeoMarketing.Interfaces.StarRubiniRendererData data = (SymeLor.GeoMarketing.Interfaces.StarRubiniRendererData)Renderer.GetParameter("DATA");
                ret.LocationLayerKey = data.LocationLayerKey;
                // Column IDs become keys as their decimal text, for example ID 7 becomes "7". Any
                // negative ID becomes "-2147483648", the text of int.MinValue, so all missing IDs
                // give one key.
                ret.GroupColumnKey = data.LocalGroupColumnID >= 0 ? data.LocalGroupColumnID.ToString() : "-2147483648";
                ret.LocationGroupColumnKey = data.LocationGroupColumnID >= 0 ? data.LocationGroupColumnID.ToString() : "-2147483648";

                if (data.Values != null)
                {
                    ret.Values = new object[data.Values.Length];
                    if (data.Values.Length > 0)
                    {
                        data.Values.CopyTo((object[])ret.Values, 0);
                    }
                }

                ret.DrawObjectOutlines = data.DrawObjects;
                ret.Height3D = data.Height3D;
                // Each stored pen is wrapped in an RgPen and converted back to external size, the
                // reverse of the step in Initialize. Slots are not null-checked here.
                ret.Pens = new RgPen[data.Pens.Length];
                for (int i = 0; i < data.Pens.Length; i++)
                {
                    ret.Pens[i] = this.MapLayer.ToExternalSize(new RgPen(data.Pens[i]));
                }
                ret.LegendTitle = data.LegendTitle;
                ret.LegendSubtitle = data.LegendSubtitle;
                // CategoryCaptions is read without a null check, unlike Values above.
                ret.LegendRangeStrings = new string[data.CategoryCaptions.Length];
                for (int i = 0; i < data.CategoryCaptions.Length; i++)
                {
                    ret.LegendRangeStrings[i] = data.CategoryCaptions[i];
                }
                ret.UseDefaultLegendText = data.AdjustLegendAutomatically;
                ret.ShowLegendObjectCounts = data.ShowLegendObjectCounts;
                ret.LegendColumns = data.LegendColumns;
                // Only this overload sets new RgFont objects for the three legend fonts, because
                // the renderer data holds no fonts to read.
                ret.LegendTitleFont = new RgFont();
                ret.LegendSubtitleFont = new RgFont();
                ret.LegendRangeStringsFont = new RgFont();

                // return the presentation
                return ret;
            }
            catch (System.Exception ex)
            {
                // Any failure while reading, including a failed cast or a null array, is passed to
                // the backend handler, and a default description is returned after it.
                RegioApplication.HandleBackendException(ex);
                // should be unreachable, silence warnings
                return StarCharacteristicsPresentationDescription.CreateDefault();
            }
        }

        /// <summary>
        /// Works like the first GetDescription overload and also returns the size range through
        /// sizingInfo. The legend fonts are not set here, so they keep the values from
        /// CreateDefault.
        /// </summary>
        public StarCharacteristicsPresentationDescription GetDescription(out AttributeSizingInfo sizingInfo)
        {
            // The out parameter is assigned before the try so that it has a value on every return,
            // including the one in the catch block.
            sizingInfo = new AttributeSizingInfo();

            try
            {
                // get the presentation data
                StarCharacteristicsPresentationDescription ret = StarCharacteristicsPresentationDescription.CreateDefault();

                // create the description
                SymeLor.GeoMarketing.Interfaces.StarRubiniRendererData data = (SymeLor.GeoMarketing.Interfaces.StarRubiniRendererData)Renderer.GetParameter("DATA");

                // The sizing info is built straight from the stored SizeStagger.
                sizingInfo = new AttributeSizingInfo(data.SizeStagger);

                ret.LocationLayerKey = data.LocationLayerKey;
                ret.GroupColumnKey = data.LocalGroupColumnID >= 0 ? data.LocalGroupColumnID.ToString() : "-2147483648";
                ret.LocationGroupColumnKey = data.LocationGroupColumnID >= 0 ? data.LocationGroupColumnID.ToString() : "-2147483648";

                if (data.Values != null)
                {
                    ret.Values = new object[data.Values.Length];
                    if (data.Values.Length > 0)
                    {
                        data.Values.CopyTo((object[])ret.Values, 0);
                    }
                }

                ret.DrawObjectOutlines = data.DrawObjects;
                ret.Height3D = data.Height3D;
                ret.Pens = new RgPen[data.Pens.Length];
                for (int i = 0; i < data.Pens.Length; i++)
                {
                    ret.Pens[i] = this.MapLayer.ToExternalSize(new RgPen(data.Pens[i]));
                }

                ret.LegendTitle = data.LegendTitle;
                ret.LegendSubtitle = data.LegendSubtitle;
                ret.LegendRangeStrings = new string[data.CategoryCaptions.Length];
                for (int i = 0; i < data.CategoryCaptions.Length; i++)
                {
                    ret.LegendRangeStrings[i] = data.CategoryCaptions[i];
                }
                ret.UseDefaultLegendText = data.AdjustLegendAutomatically;
                ret.ShowLegendObjectCounts = data.ShowLegendObjectCounts;
                ret.LegendColumns = data.LegendColumns;

                // return the presentation
                return ret;
            }
            catch (System.Exception ex)
            {
                RegioApplication.HandleBackendException(ex);
                // should be unreachable, silence warnings
                return StarCharacteristicsPresentationDescription.CreateDefault();
            }
        }
        
        /// <summary>
        /// Uses the same checks as Initialize, but without a transaction, so a failed check throws
        /// straight to the caller. It sends the renderer a data object that holds only values,
        /// keys, column IDs, outline and height settings, with no pens or legend fields, and asks
        /// for default legend texts. The stored "DATA" parameter is not replaced.
        /// </summary>
        public StarCharacteristicsPresentationDescription GetDefaultLegendTexts(StarCharacteristicsPresentationDescription description)
        {
            // make sure the column id within the point layer exists!
            if (!this.MapLayer.Map.Project.Layers.Exist(description.LocationLayerKey))
            {
                throw new RegioApplicationException(ExceptionReason.KeyDoesNotExist, description.LocationLayerKey);
            }

            if (this.MapLayer.Map.Project.Layers[description.LocationLayerKey].Type != LayerType.Point)
                throw new RegioApplicationException(ExceptionReason.OperationNotValidOnLayerType);

            // make sure the column id within the polygon/object/line layer exists!!!
            Column col = this.MapLayer.Layer.Columns[description.GroupColumnKey];

            if (col == null)
            {
                throw new RegioApplicationException(ExceptionReason.KeyDoesNotExist, description.GroupColumnKey);
            }

            Column locationCol = this.MapLayer.Map.Project.Layers[description.LocationLayerKey].Columns[description.LocationGroupColumnKey];
            if (locationCol == null)
            {
                throw new RegioApplicationException(ExceptionReason.KeyDoesNotExist, description.LocationGroupColumnKey);
            }

            // create the description
            SymeLor.GeoMarketing.Interfaces.StarRubiniRendererData data = new SymeLor.GeoMarketing.Interfaces.StarRubiniRendererData();
            data.FormatByValue = true;

            if (description.Values != null)
            {
                data.Values = new object[description.Values.Length];
                if (description.Values.Length > 0)
                {
                    description.Values.CopyTo((object[])data.Values, 0);
                }
            }

            data.LocationLayerKey = description.LocationLayerKey;
            data.LocalGroupColumnID = col.BackendColumn.ColumnID;
            data.LocationGroupColumnID = locationCol.BackendColumn.ColumnID;
            data.DrawObjects = description.DrawObjectOutlines;
            data.Height3D = description.Height3D;
            // The renderer is queried with the "LEGEND_DEFAULT_TEXTS" key and this temporary data
            // object. The result is cast to StarRubiniRendererData, so a different return type
            // throws InvalidCastException.
            SymeLor.GeoMarketing.Interfaces.StarRubiniRendererData result = (SymeLor.GeoMarketing.Interfaces.StarRubiniRendererData)Renderer.GetParameter("LEGEND_DEFAULT_TEXTS", data);

            // The default texts are written into the caller's own description object. No copy is
            // made, so the caller's description is changed.
            description.LegendTitle = result.LegendTitle;
            description.LegendSubtitle = result.LegendSubtitle;
            // The caption array is assigned directly rather than copied element by element as in
            // Initialize.
            description.LegendRangeStrings = result.CategoryCaptions;

            // The same instance that was passed in is returned.
            return description;
        }

        /// <summary>
        /// Every branch returns false, so for this presentation no format type counts as used for
        /// coloring on any layer type.
        /// </summary>
        public override bool IsFormatTypeUsedForColoring(FormatType formatType)
        {
            switch (this.MapLayer.Layer.Type)
            {
                // The default label shares the Unknown branch, so any layer type not listed here
                // also returns false.
                default:
                case LayerType.Unknown:
                    return false;

                case LayerType.Polygon:
                    // star presentation on polygon layers doesn't use polygon color
                    return false;

                case LayerType.Line:
                    // star presentation on line layers doesn't use line color
                    return false;

                case LayerType.Point:
                    // star presentation on point layers doesn't use symbol colors
                    return false;

                case LayerType.Object:
                    // star presentation on object layers doesn't use object color
                    return false;
            }
        }

        /// <summary>
        /// Only polygon and point layers allow any per-object formatting here. Polygons accept
        /// Font, Fill, Pen and Height; points accept Font and Symbol.
        /// </summary>
        public override bool IsFormatTypeAssignableAsIndividualAttribute(FormatType formatType)
        {
            switch (this.MapLayer.Layer.Type)
            {
                default:
                case LayerType.Unknown:
                    return false;

                // For example, on a polygon layer FormatType.Fill returns true, while Symbol
                // returns false.
                case LayerType.Polygon:
                    return formatType == FormatType.Font ||
                           formatType == FormatType.Fill ||
                           formatType == FormatType.Pen ||
                           formatType == FormatType.Height;

                case LayerType.Line:
                    // star presentation on line layers doesn't support individual
                    // attribute formatting
                    return false;

                // On point layers Fill and Pen return false, unlike on polygon layers.
                case LayerType.Point:
                    return formatType == FormatType.Font ||
                           formatType == FormatType.Symbol;

                case LayerType.Object:
                    // star presentation on object layers doesn't support individual
                    // attribute formatting
                    return false;
            }
        }

        public override void EnableIndividualBrushes()
        {
            SymeLor.GeoMarketing.Interfaces.StarRubiniRendererData data = (SymeLor.GeoMarketing.Interfaces.StarRubiniRendererData)Renderer.GetParameter("DATA");
            Renderer.SetParameter("DATA", data);
        }

        /// <summary>
        /// True if the group column of the presentation exists in the layer.
        /// </summary>
        public bool IsColumnValid()
        {
            // GetDescription reads the key back from the renderer data, so a negative stored
            // column ID is looked up as "-2147483648".
            return this.MapLayer.Layer.Columns[GetDescription().GroupColumnKey] != null;
        }

        /// <summary>
        /// True if the location layer of the presentation exists and holds its location group column.
        /// </summary>
        public bool IsLocationMatchColumnValid()
        {
            // Both keys come from the stored renderer data through GetDescription. Unlike
            // Initialize, no Exist check is made: a null result from the layer indexer counts as
            // invalid.
            StarCharacteristicsPresentationDescription description = GetDescription();
            Layer locationLayer = this.MapLayer.Map.Project.Layers[description.LocationLayerKey];
            return locationLayer != null && locationLayer.Columns[description.LocationGroupColumnKey] != null;
        }
    }
}
