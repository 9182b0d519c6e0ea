/*
 * Configures and reads back the settings of a StarRubiniRendererData object that the layer's
 * renderer keeps under the "DATA" parameter. The Initialize overloads check the location layer and
 * group columns named in a description, copy its fields into a new data object and store it inside
 * a backend transaction. The GetDescription overloads read "DATA" and map it back into a
 * description. GetDefaultLegendTexts builds a similar data object and asks the renderer for legend
 * texts under "LEGEND_DEFAULT_TEXTS", and the validity checks rely on GetDescription.
 */
using System;
using System.Collections.Generic;

using SymeLor.GeoMarketing.Api.Properties;

using Anys = SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Presentation of the LayerPresentationType.RubiniCharacteristics kind; all of its state lives
    /// in the renderer's "DATA" parameter, not in fields of this class.
    /// </summary>
    public class RubiniCharacteristicsPresentation : Presentation
    {
        /// <summary>
        /// Internal, so instances come only from inside this assembly; the presentation type passed
        /// to the base is fixed.
        /// </summary>
        internal RubiniCharacteristicsPresentation(MapLayer ml, Anys.ILayerRenderer ilr, Presentations presentations)
            : base(ml, ilr , LayerPresentationType.RubiniCharacteristics, presentations)
        {
        }

        /// <summary>
        /// Initializes this RubiniCharacteristicsPresentation based on the given description.
        /// </summary>
        public void Initialize(RubiniCharacteristicsPresentationDescription description)
        {
            // The transaction is opened before the try block, so every exit after this point
            // either commits (on success) or rolls back (in one of the two catch blocks).
            MapLayer.Map.Layout.BackendMember.StartTransaction("TA_MapLayer_SetPresentation");

            try
            {
                // A null or empty key means no location layer is used; the location column is then
                // not looked up and its ID is stored as -1.
                bool haveLocationLayer = (description.LocationLayerKey != "" && description.LocationLayerKey != null);

                if (haveLocationLayer)
                {
                    // The location layer must exist in the project and be a point layer; either
                    // failure throws a RegioApplicationException before anything is written.
                    if (!MapLayer.Map.Project.Layers.Exist(description.LocationLayerKey))
                        throw new RegioApplicationException(ExceptionReason.LayerKeyDoesNotExist, description.LocationLayerKey);

                    if (MapLayer.Map.Project.Layers[description.LocationLayerKey].Type != LayerType.Point)
                        throw new RegioApplicationException(ExceptionReason.OperationNotValidOnLayerType);
                }

                // column for display object lookup
                Column group1ColumnLocal = MapLayer.Layer.Columns[description.GroupColumnKey];
                // The group column must exist in this presentation's own layer; a missing key
                // throws with that key as the detail.
                if (group1ColumnLocal == null)
                    throw new RegioApplicationException(ExceptionReason.ColumnKeyDoesNotExist, description.GroupColumnKey);

                // column in map object layer specifying the display object for a distribution map object
                Column group1ColumnLocation = null;
                if (haveLocationLayer)
                {
                    // Looked up only when a location layer is used; the earlier Exist check
                    // ensures the layer indexer finds it.
                    group1ColumnLocation = MapLayer.Map.Project.Layers[description.LocationLayerKey].Columns[description.LocationGroupColumnKey];
                    if (group1ColumnLocation == null)
                        throw new RegioApplicationException(ExceptionReason.ColumnKeyDoesNotExist, description.LocationGroupColumnKey);
                }

                // create data object for setting the layer renderer parameter                
                Anys.StarRubiniRendererData newData = new Anys.StarRubiniRendererData();

                // Always true for data objects built here.
                newData.FormatByValue = true;

                // A null Values array leaves the data object's Values as constructed; otherwise a
                // new array of the same length is filled, so the renderer data does not share the
                // caller's array, though the elements themselves are copied by reference.
                if (description.Values != null)
                {
                    newData.Values = new object[description.Values.Length];
                    if (description.Values.Length > 0)
                        description.Values.CopyTo(newData.Values,0);
                }
                newData.LocationLayerKey = description.LocationLayerKey;
                // The description names columns by key, while the renderer data stores the
                // backend's numeric column IDs.
                newData.LocalGroupColumnID = group1ColumnLocal.BackendColumn.ColumnID;
                // -1 marks the absence of a location group column.
                newData.LocationGroupColumnID = (haveLocationLayer ? group1ColumnLocation.BackendColumn.ColumnID : -1);
                newData.DrawObjects = description.DrawObjectOutlines;
                newData.Height3D = description.Height3D;
                // description.Pens must not be null, since its Length is read here; null entries
                // are allowed and leave the matching slot empty, others are converted to internal
                // size before their InternalPen is stored.
                newData.Pens = new Shared.PenDescription[description.Pens.Length];
                for (int i = 0; i < description.Pens.Length; i++)
                    if (description.Pens[i] != null)
                        newData.Pens[i] = MapLayer.ToInternalSize(description.Pens[i]).InternalPen;

                newData.LegendTitle = description.LegendTitle;
                newData.LegendSubtitle = description.LegendSubtitle;
                // When LegendRangeStrings is null, CategoryCaptions is left as the data object was
                // constructed.
                if (description.LegendRangeStrings != null)
                {
                    newData.CategoryCaptions = new string[description.LegendRangeStrings.Length];
                    for (int i = 0; i < description.LegendRangeStrings.Length; i++)
                        newData.CategoryCaptions[i] = description.LegendRangeStrings[i];
                }
                newData.AdjustLegendAutomatically = description.UseDefaultLegendText;
                newData.ShowLegendObjectCounts = description.ShowLegendObjectCounts;
                newData.LegendColumns = description.LegendColumns;

                // set layer renderer parameter
                Renderer.SetParameter("DATA", newData);

                // Committed only after SetParameter returned, so a failure while storing the data
                // still reaches a rollback.
                MapLayer.Map.Layout.BackendMember.CommitTransaction();
            }
            catch (RegioApplicationException)
            {
                // Validation failures and other application exceptions are rolled back and
                // rethrown unchanged, so callers see the original reason.
                MapLayer.Map.Layout.BackendMember.RollbackTransaction();
                throw;
            }
            catch (Exception x)
            {
                // Any other exception is rolled back first and then passed to
                // HandleBackendException.
                MapLayer.Map.Layout.BackendMember.RollbackTransaction();
                RegioApplication.HandleBackendException(x);
            }
        }

        /// <summary>
        /// Initializes this RubiniCharacteristicsPresentation based on the given description.
        /// </summary>
        public void Initialize(RubiniCharacteristicsPresentationDescription description, AttributeSizingInfo attributeSizeInfo)
        {
            // Does the same steps as the single-argument overload and additionally fills the size
            // staggering from attributeSizeInfo.
            MapLayer.Map.Layout.BackendMember.StartTransaction("TA_MapLayer_SetPresentation");

            try
            {
                bool haveLocationLayer = (description.LocationLayerKey != "" && description.LocationLayerKey != null);

                if (haveLocationLayer)
                {
                    if (!MapLayer.Map.Project.Layers.Exist(description.LocationLayerKey))
                        throw new RegioApplicationException(ExceptionReason.LayerKeyDoesNotExist, description.LocationLayerKey);

                    if (MapLayer.Map.Project.Layers[description.LocationLayerKey].Type != LayerType.Point)
                        throw new RegioApplicationException(ExceptionReason.OperationNotValidOnLayerType);
                }

                // column for display object lookup
                Column group1ColumnLocal = MapLayer.Layer.Columns[description.GroupColumnKey];
                if (group1ColumnLocal == null)
                    throw new RegioApplicationException(ExceptionReason.ColumnKeyDoesNotExist, description.GroupColumnKey);

                // column in map object layer specifying the display object for a distribution map object
                Column group1ColumnLocation = null;
                if (haveLocationLayer)
                {
                    group1ColumnLocation = MapLayer.Map.Project.Layers[description.LocationLayerKey].Columns[description.LocationGroupColumnKey];
                    if (group1ColumnLocation == null)
                        throw new RegioApplicationException(ExceptionReason.ColumnKeyDoesNotExist, description.LocationGroupColumnKey);
                }
                
                
                // create data object for setting the layer renderer parameter                
                Anys.StarRubiniRendererData newData = new Anys.StarRubiniRendererData();

                newData.FormatByValue = true;

                if (description.Values != null)
                {
                    newData.Values = new object[description.Values.Length];
                    if (description.Values.Length > 0)
                        description.Values.CopyTo(newData.Values, 0);
                }
                newData.LocationLayerKey = description.LocationLayerKey;
                newData.LocalGroupColumnID = group1ColumnLocal.BackendColumn.ColumnID;
                newData.LocationGroupColumnID = (haveLocationLayer ? group1ColumnLocation.BackendColumn.ColumnID : -1);
                newData.DrawObjects = description.DrawObjectOutlines;
                newData.Height3D = description.Height3D;
                newData.Pens = new Shared.PenDescription[description.Pens.Length];
                for (int i = 0; i < description.Pens.Length; i++)
                    if (description.Pens[i] != null)
                        newData.Pens[i] = MapLayer.ToInternalSize(description.Pens[i]).InternalPen;

                // The only step not in the other overload: the sizing mode is converted with
                // ApiTools.ToInterfaces, and both end sizes go through ToInternalSize with the
                // layer's HasConstantSymbols flag.
                newData.SizeStagger.Type = ApiTools.ToInterfaces(attributeSizeInfo.Mode);
                newData.SizeStagger.FirstSize = MapLayer.ToInternalSize(attributeSizeInfo.FromScale, MapLayer.HasConstantSymbols);
                newData.SizeStagger.LastSize = MapLayer.ToInternalSize(attributeSizeInfo.ToScale, MapLayer.HasConstantSymbols);

                newData.LegendTitle = description.LegendTitle;
                newData.LegendSubtitle = description.LegendSubtitle;
                if (description.LegendRangeStrings != null)
                {
                    newData.CategoryCaptions = new string[description.LegendRangeStrings.Length];
                    for (int i = 0; i < description.LegendRangeStrings.Length; i++)
                        newData.CategoryCaptions[i] = description.LegendRangeStrings[i];
                }
                newData.AdjustLegendAutomatically = description.UseDefaultLegendText;
                newData.ShowLegendObjectCounts = description.ShowLegendObjectCounts;
                newData.LegendColumns = description.LegendColumns;

                // set layer renderer parameter
                Renderer.SetParameter("DATA", newData);

                // As in the other overload, commit happens only after the data was stored.
                MapLayer.Map.Layout.BackendMember.CommitTransaction();
            }
            catch (RegioApplicationException)
            {
                // Application exceptions are rolled back and rethrown as they are.
                MapLayer.Map.Layout.BackendMember.RollbackTransaction();
                throw;
            }
            catch (Exception x)
            {
                // Other exceptions are rolled back and passed to HandleBackendException.
                MapLayer.Map.Layout.BackendMember.RollbackTransaction();
                RegioApplication.HandleBackendException(x);
            }
        }

        /// <summary>
        /// Retrieves certain properties of this RubiniCharacteristicsPresentation.
        /// </summary>
        /// <returns>A RubiniCharacteristicsPresentationDescription object containing said properties.</returns>
        /// <remarks>Known properties are:
        /// <list type="bullet">
        /// <item>Key of the layer defining the subobjects.</item>
        /// <item>Key of the column used for looking up display objects for subobjects.</item>
        /// <item>Key of the column in the layer of the map objects that defines the display object
        /// for each map object.</item>
        /// <item>The values to display for each subobject.</item>
        /// <item>Whether to draw map object outlines.</item>
        /// <item>The maximum height of the rubinis in 3D maps.</item>
        /// <item>Pens for the outlines of the rubinis.</item>
        /// </list>
        /// If an exception occurs, this function returns the default instance of
        /// RubiniCharacteristicsPresentationDescription.
        /// </remarks>
        public RubiniCharacteristicsPresentationDescription GetDescription()
        {
            try
            {
                // Starts from the default description, so members not copied below keep their
                // default values.
                RubiniCharacteristicsPresentationDescription result = RubiniCharacteristicsPresentationDescription.CreateDefault();

                // If "DATA" does not hold a StarRubiniRendererData, the cast throws and the catch
                // block returns a default description.
                Anys.StarRubiniRendererData data = (Anys.StarRubiniRendererData)Renderer.GetParameter("DATA");

                result.LocationLayerKey = data.LocationLayerKey;
                // The key is built from the numeric column ID, not from the column key given to
                // Initialize; a negative ID becomes Int32.MinValue as text, so a stored -1 yields
                // "-2147483648".
                result.GroupColumnKey = (data.LocalGroupColumnID >= 0 ? data.LocalGroupColumnID.ToString() : Int32.MinValue.ToString());
                // With no location layer Initialize stores -1 here, so this key comes back as
                // "-2147483648".
                result.LocationGroupColumnKey = (data.LocationGroupColumnID >= 0 ? data.LocationGroupColumnID.ToString() : Int32.MinValue.ToString());


                // A null Values array keeps the default description's Values; otherwise a fresh
                // array is filled with the same element references.
                if (data.Values != null)
                {
                    result.Values = new object[data.Values.Length];
                    if (data.Values.Length > 0)
                        data.Values.CopyTo(result.Values,0);
                }
                result.DrawObjectOutlines = data.DrawObjects;
                result.Height3D = data.Height3D;
                // Each stored pen is wrapped in an RgPen and converted back to external size,
                // reversing the conversion done in Initialize.
                result.Pens = new RgPen[data.Pens.Length];

                for (int i = 0; i < data.Pens.Length; i++)
                    result.Pens[i] = MapLayer.ToExternalSize(new RgPen(data.Pens[i]));

                result.LegendTitle = data.LegendTitle;
                result.LegendSubtitle = data.LegendSubtitle;
                // CategoryCaptions is read without a null check; if it is null the exception is
                // handled by the catch block, which returns a default description.
                result.LegendRangeStrings = new string[data.CategoryCaptions.Length];
                for (int i = 0; i < data.CategoryCaptions.Length; i++)
                    result.LegendRangeStrings[i] = data.CategoryCaptions[i];
                result.UseDefaultLegendText = data.AdjustLegendAutomatically;
                result.ShowLegendObjectCounts = data.ShowLegendObjectCounts;
                result.LegendColumns = data.LegendColumns;

                // The three fonts are fresh RgFont objects; they are not read from the renderer
                // data.
                result.LegendTitleFont = new RgFont();
                result.LegendSubtitleFont = new RgFont();
                result.LegendRangeStringsFont = new RgFont();

                return result;
            }
            catch (Exception x)
            {
                // Any failure is passed to HandleBackendException, and a default description is
                // returned if it comes back.
                RegioApplication.HandleBackendException(x);
                return RubiniCharacteristicsPresentationDescription.CreateDefault();
            }
        }

        /// <summary>
        /// Same mapping as GetDescription, also returning the size staggering stored in the
        /// renderer data.
        /// </summary>
        public RubiniCharacteristicsPresentationDescription GetDescription(out AttributeSizingInfo sizingInfo)
        {
            // Assigned before the try block so the out parameter holds a value even when reading
            // the data fails.
            sizingInfo = new AttributeSizingInfo();

            try
            {
                RubiniCharacteristicsPresentationDescription result = RubiniCharacteristicsPresentationDescription.CreateDefault();

                Anys.StarRubiniRendererData data = (Anys.StarRubiniRendererData)Renderer.GetParameter("DATA");

                // Replaces the placeholder with sizing information built from the stored
                // SizeStagger.
                sizingInfo = new AttributeSizingInfo(data.SizeStagger);

                result.LocationLayerKey = data.LocationLayerKey;
                // Column IDs become key strings, with Int32.MinValue as text for any negative ID.
                result.GroupColumnKey = (data.LocalGroupColumnID >= 0 ? data.LocalGroupColumnID.ToString() : Int32.MinValue.ToString());
                result.LocationGroupColumnKey = (data.LocationGroupColumnID >= 0 ? data.LocationGroupColumnID.ToString() : Int32.MinValue.ToString());


                if (data.Values != null)
                {
                    result.Values = new object[data.Values.Length];
                    if (data.Values.Length > 0)
                        data.Values.CopyTo(result.Values, 0);
                }
                result.DrawObjectOutlines = data.DrawObjects;
                result.Height3D = data.Height3D;
                result.Pens = new RgPen[data.Pens.Length];

                // Pens are converted back to external size one by one.
                for (int i = 0; i < data.Pens.Length; i++)
                    result.Pens[i] = MapLayer.ToExternalSize(new RgPen(data.Pens[i]));

                result.LegendTitle = data.LegendTitle;
                result.LegendSubtitle = data.LegendSubtitle;
                result.LegendRangeStrings = new string[data.CategoryCaptions.Length];
                for (int i = 0; i < data.CategoryCaptions.Length; i++)
                    result.LegendRangeStrings[i] = data.CategoryCaptions[i];
                result.UseDefaultLegendText = data.AdjustLegendAutomatically;
                result.ShowLegendObjectCounts = data.ShowLegendObjectCounts;
                result.LegendColumns = data.LegendColumns;

                // Fonts are not stored in the renderer data, so new RgFont objects are returned.
                result.LegendTitleFont = new RgFont();
                result.LegendSubtitleFont = new RgFont();
                result.LegendRangeStringsFont = new RgFont();

                return result;
            }
            catch (Exception x)
            {
                // On failure sizingInfo keeps whatever value was last assigned, and a default
                // description is returned.
                RegioApplication.HandleBackendException(x);
                return RubiniCharacteristicsPresentationDescription.CreateDefault();
            }
        }

        /// <summary>
        /// Validates like Initialize but opens no transaction and catches nothing, so validation
        /// errors and backend failures reach the caller directly.
        /// </summary>
        public RubiniCharacteristicsPresentationDescription GetDefaultLegendTexts(RubiniCharacteristicsPresentationDescription description)
        {
            // Null or empty key means no location layer; its column ID is then sent as -1.
            bool haveLocationLayer = (description.LocationLayerKey != "" && description.LocationLayerKey != null);

            if (haveLocationLayer)
            {
                if (!MapLayer.Map.Project.Layers.Exist(description.LocationLayerKey))
                    throw new RegioApplicationException(ExceptionReason.LayerKeyDoesNotExist, description.LocationLayerKey);

                if (MapLayer.Map.Project.Layers[description.LocationLayerKey].Type != LayerType.Point)
                    throw new RegioApplicationException(ExceptionReason.OperationNotValidOnLayerType);
            }

            // column for display object lookup
            Column group1ColumnLocal = MapLayer.Layer.Columns[description.GroupColumnKey];
            if (group1ColumnLocal == null)
                throw new RegioApplicationException(ExceptionReason.ColumnKeyDoesNotExist, description.GroupColumnKey);

            // column in map object layer specifying the display object for a distribution map object
            Column group1ColumnLocation = null;
            // Looked up only when a location layer is given.
            if (haveLocationLayer)
            {
                group1ColumnLocation = MapLayer.Map.Project.Layers[description.LocationLayerKey].Columns[description.LocationGroupColumnKey];
                if (group1ColumnLocation == null)
                    throw new RegioApplicationException(ExceptionReason.ColumnKeyDoesNotExist, description.LocationGroupColumnKey);
            }


            // create data object for setting the layer renderer parameter                
            Anys.StarRubiniRendererData newData = new Anys.StarRubiniRendererData();

            // Only the fields up to Height3D are filled; pens, sizes and legend settings are not
            // sent with this query.
            newData.FormatByValue = true;

            if (description.Values != null)
            {
                newData.Values = new object[description.Values.Length];
                if (description.Values.Length > 0)
                    description.Values.CopyTo(newData.Values, 0);
            }
            newData.LocationLayerKey = description.LocationLayerKey;
            newData.LocalGroupColumnID = group1ColumnLocal.BackendColumn.ColumnID;
            newData.LocationGroupColumnID = (haveLocationLayer ? group1ColumnLocation.BackendColumn.ColumnID : -1);
            newData.DrawObjects = description.DrawObjectOutlines;
            newData.Height3D = description.Height3D;

            // The data object is handed to GetParameter, not stored with SetParameter, so this
            // method does not set the "DATA" parameter.
            Anys.StarRubiniRendererData result = (Anys.StarRubiniRendererData)Renderer.GetParameter("LEGEND_DEFAULT_TEXTS", newData);

            // The passed description is changed in place and also returned; CategoryCaptions is
            // assigned by reference, not copied.
            description.LegendTitle = result.LegendTitle;
            description.LegendSubtitle = result.LegendSubtitle;
            description.LegendRangeStrings = result.CategoryCaptions;
            return description;
        }

        /// <summary>
        /// Returns false for every layer type and every format type.
        /// </summary>
        public override bool IsFormatTypeUsedForColoring(FormatType formatType)
        {
            switch (MapLayer.Layer.Type)
            {
                case LayerType.Unknown:
                    return false;
                case LayerType.Polygon:
                    return false;
                case LayerType.Line:
                    return false;
                case LayerType.Point:
                    return false;
                case LayerType.Object:
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Polygon layers accept fill, font and pen; point layers accept font and symbol; every
        /// other layer type accepts none.
        /// </summary>
        public override bool IsFormatTypeAssignableAsIndividualAttribute(FormatType formatType)
        {
            switch (MapLayer.Layer.Type)
            {
                case LayerType.Unknown:
                    return false;
                case LayerType.Polygon:
                    switch (formatType)
                    {
                        case FormatType.Fill:
                        case FormatType.Font:
                        case FormatType.Pen:
                            return true;
                        default:
                            return false;
                    }
                case LayerType.Line:
                    return false;
                case LayerType.Point:
                    return (formatType == FormatType.Font || formatType == FormatType.Symbol);
                case LayerType.Object:
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Reads the current renderer data and writes the same object back without changing any of
        /// its fields.
        /// </summary>
        public override void EnableIndividualBrushes()
        {
            Anys.StarRubiniRendererData data = (Anys.StarRubiniRendererData)Renderer.GetParameter("DATA");
            Renderer.SetParameter("DATA", data);
        }

        /// <summary>
        /// True if the group column of the presentation exists in the layer.
        /// </summary>
        public bool IsColumnValid()
        {
            // The key comes from GetDescription, which returns the column ID as text, or
            // Int32.MinValue as text for a negative ID.
            return MapLayer.Layer.Columns[GetDescription().GroupColumnKey] != null;
        }

        /// <summary>
        /// True if the location layer of the presentation holds its location group column; without a
        /// location layer no such column is used, so it counts as valid.
        /// </summary>
        public bool IsLocationMatchColumnValid()
        {
            // A failure inside GetDescription yields a default description, and the result then
            // depends on that description's LocationLayerKey.
            RubiniCharacteristicsPresentationDescription description = GetDescription();
            if (description.LocationLayerKey == null || description.LocationLayerKey == "")
                return true;
            // The result of the Layers indexer is checked for null here instead of calling Exist
            // first.
            Layer locationLayer = MapLayer.Map.Project.Layers[description.LocationLayerKey];
            return locationLayer != null && locationLayer.Columns[description.LocationGroupColumnKey] != null;
        }
    }
}
