/*
 * Works out which shading presentations a wizard may offer for a map layer, and applies the one
 * the user picks. The wizard first sets TargetLayer (which also fills Map), EndPoint,
 * SelectedColumns and, for location-based shadings, LocationLayer and the two column keys. The
 * Has* properties, GetFittingColumns and GetFittingShadings read that shared state to filter the
 * choices, and FeatureManager also gates each shading. SetShading opens a layout transaction,
 * rolling back one it still holds, and dispatches to a private Set* method. That method reuses or
 * builds a presentation description, initializes and activates it, and redraws the map for
 * previews. Commit or Rollback must follow to close the transaction.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Wizards.ShadingWizard
{
    using LayerType = SymeLor.GeoMarketing.Api.LayerType;
    /// <summary>
    /// Implements the logic for shadings.
    /// </summary>
    internal class ShadingHandler
    {
        #region fields
        /// <summary>
        /// Target map layer of the wizard. Nearly every member dereferences it, so TargetLayer must
        /// be assigned before columns, shading lists or SetShading are used.
        /// </summary>
        private MapLayer _MapLayer;
        /// <summary>
        /// Map that owns the target layer. Its Layout carries the transactions and receives the
        /// refreshes, and most Set* methods change its TiltAngle.
        /// </summary>
        private Map _Map;
        /// <summary>
        /// Optional partner layer of locations. Null means none was chosen; GetFittingShadings uses
        /// that to narrow the LocationLine choices, and the Rubini methods turn it into an empty
        /// layer key.
        /// </summary>
        private MapLayer _LocationLayer;

        /// <summary>
        /// Wizard branch the user ended on. It selects the switch case in GetFittingColumns and
        /// GetFittingShadings, and SetGrid and SetRubiniValues also read it.
        /// </summary>
        private ShadingWizardEndPoints _EndPoint;

        /// <summary>
        /// Columns picked in the wizard. Most Set* methods read only the first entry, the two
        /// portfolio methods read the first two, and the multi-column shadings read all of them, so
        /// the selection must hold at least as many entries as the chosen shading reads.
        /// </summary>
        private Column[] _SelectedColumns;
        private bool _ShowDialog;
        private bool _layoutCreatedInternally;

        /// <summary>
        /// Starts as the Int32.MinValue text, which here means no location column was chosen.
        /// GetFittingShadings compares against this exact literal, so the initial value and those
        /// comparisons must stay identical.
        /// </summary>
        private string _LocationColumnKey = "-2147483648";
        /// <summary>
        /// Same marker as the location key; it stays at the marker until the wizard assigns a
        /// target column. The LocationDefault case needs both keys changed from it before it offers
        /// RegRadial.
        /// </summary>
        private string _TargetColumnKey = "-2147483648";
        /// <summary>
        /// True while a transaction started by SetShading has not been closed by Commit, Rollback
        /// or a later SetShading. Each of those checks it first, so a transaction is never ended
        /// twice.
        /// </summary>
        private bool _IsTransactionRunning;

        #endregion

        #region properties
        /// <summary>
        /// Gets or Sets a flag showing if the wizard has to be shown.
        /// </summary>
        public bool ShowDialog
        {
            get => _ShowDialog;
            set => _ShowDialog = value;
        }

        /// <summary>
        /// Gets or Sets all selected columns of the target layer.
        /// </summary>
        public Column[] SelectedColumns
        {
            get => _SelectedColumns;
            set => _SelectedColumns = value;
        }
        /// <summary>
        /// Gets or Sets a value indicating the endpoint of the wizard process.
        /// </summary>
        public ShadingWizardEndPoints EndPoint
        {
            get => _EndPoint;
            set => _EndPoint = value;
        }

        /// <summary>
        /// Gets or Sets the maplayer which the wizard targets.
        /// </summary>
        public MapLayer TargetLayer
        {
            get => _MapLayer;
            set
            {
                _MapLayer = value;
                // The map is taken from the assigned layer, so a Map set earlier is overwritten.
                // The value must not be null, because its Map is read at once.
                _Map = _MapLayer.Map;
            }
        }

        /// <summary>
        /// Gets or Sets a value indicating whether the created layout
        /// was attached inside the wizard or it was already attached.
        /// </summary>
        public bool LayoutCreatedInternally
        {
            get => _layoutCreatedInternally;
            set => _layoutCreatedInternally = value;
        }

        /// <summary>
        /// Gets or Sets the location layer, if any are choosen.
        /// </summary>
        public MapLayer LocationLayer
        {
            get => _LocationLayer;
            set => _LocationLayer = value;
        }

        /// <summary>
        /// Gets or Sets the map which the layer is a child of.
        /// </summary>
        public Map Map
        {
            get => _Map;
            // Points the handler at a map directly. The next TargetLayer assignment replaces it
            // with the layer's own map, so set Map after TargetLayer if the two must differ.
            set => _Map = value;
        }

        /// <summary>
        /// Gets or Sets the key of the locatioin column.
        /// </summary>
        public string LocationColumnKey
        {
            get => _LocationColumnKey;
            // Any value other than the marker text counts as a chosen column in the
            // LocationDefault case of GetFittingShadings.
            set => _LocationColumnKey = value;
        }

        /// <summary>
        /// Gets or Sets the key of the target column.
        /// </summary>
        public string TargetColumnKey
        {
            get => _TargetColumnKey;
            set => _TargetColumnKey = value;
        }

        /// <summary>
        /// Gets a boolean value indicating whether the layer has at least one absolute or model column.
        /// </summary>
        public bool HasAbsolute
        {
            get
            {
                // With no target layer there are no columns to inspect, so the property reports
                // false instead of dereferencing null.
                if (_MapLayer == null)
                {
                    return false;
                }

                // Stops at the first column whose type is anything but Relative. For example,
                // columns typed Relative, Relative and then another type give true on the third
                // pass; a layer with no columns gives false.
                for (int i = 0; i < _MapLayer.Layer.Columns.Count; i++)
                {
                    if (_MapLayer.Layer.Columns[i].Type != LayerColumnType.Relative)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Gets a boolean value indicating whether the layer has at least one relative column.
        /// </summary>
        public bool HasRelative
        {
            get
            {
                // Same guard as HasAbsolute. A handler with no target layer reports false.
                if (_MapLayer == null)
                {
                    return false;
                }

                // Scans the columns in layer order and returns as soon as one matches the type
                // test below.
                for (int i = 0; i < _MapLayer.Layer.Columns.Count; i++)
                {
                    if (_MapLayer.Layer.Columns[i].Type != LayerColumnType.Relative)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Gets a boolean value indicating whether the layer contains more then one column.
        /// </summary>
        public bool HasMultiple
        {
            get
            {
                if (_MapLayer == null)
                {
                    return false;
                }

                // One column gives false and two or more give true. An empty layer also gives
                // false.
                return _MapLayer.Layer.Columns.Count > 1;
            }
        }
        /// <summary>
        /// Gets a boolean value indicating whether the layer has at least one column that has less then 30 different values.
        /// </summary>
        public bool HasCategory
        {
            get
            {
                // No target layer means no columns to test, so false is returned before any value
                // lookup.
                if (_MapLayer == null)
                {
                    return false;
                }

                //go through all columns
                for (int i = 0; i < _MapLayer.Layer.Columns.Count; i++)
                {
                    //get all infos
                    string columnKey = _MapLayer.Layer.Columns[i].Key;
                    // Receives the out flag of GetCharacteristicValues. A column only counts when
                    // the flag stays false.
                    bool valuesChanged = false;
                    // Requests at most LimitOfCategories distinct values of the column, with true
                    // as the third argument. The Values case of GetFittingColumns makes the same
                    // call with the same arguments, so both agree on which columns qualify.
                    object[] columnValues = _MapLayer.GetCharacteristicValues(columnKey, GuiManager.RegioApplication.Settings.LimitOfCategories, true, out valuesChanged);
                    // A column needs at least two distinct values and an unset flag. A column in
                    // which every object holds the same value returns one value and does not
                    // count.
                    if (!valuesChanged && columnValues.Length > 1)
                    {
                        return true;
                    }
                }
                // Reached when no column passed the test, which includes a layer without columns.
                return false;
            }
        }
        /// <summary>
        /// Gets a boolean value indicating whether the target map contains any available location layer.
        /// </summary>
        public bool HasLocationLayer => GetLocationMapLayers().Count > 0;
        #endregion

        #region methods
        /// <summary>
        /// Gets a list of all mapalayer containing a layer of type <see cref="LayerType.Location"/>.
        /// </summary>
        /// <returns>null if there is no map attached, otherwise a list with all maplayer containing a layer with a <see cref="LayerType.Location"/>.</returns>
        public List<MapLayer> GetLocationMapLayers()
        {
            // Without a map the result is null, not an empty list, so callers have to handle both
            // cases.
            if (_Map == null)
            {
                return null;
            }

            List<MapLayer> maplayers = new List<MapLayer>();

            // Walks the map layers from last to first, so the result is in reverse map order. For
            // example, qualifying layers [A, B, C] come back as [C, B, A].
            for (int i = _Map.MapLayers.Count - 1; i >= 0; i--)
            {
                // Keeps layers of type Location but drops the target layer itself by comparing
                // resource keys, so a layer is never offered as its own location partner. Because
                // it reads _MapLayer, TargetLayer must be set before a map with layers is
                // searched.
                if (_Map.MapLayers[i].Layer.Type == LayerType.Location && ((ProjectResource)_Map.MapLayers[i].Layer).Key != ((ProjectResource)_MapLayer.Layer).Key)
                {
                    maplayers.Add(_Map.MapLayers[i]);
                }
            }

            return maplayers;
        }
        /// <summary>
        /// Gets a list of all mapalayers of the map, except GraphicLayers.
        /// </summary>
        /// <returns>null if there is no map attached, otherwise a list with all maplayer containing a layer which is
        /// no <see cref="LayerType.Graphic"/> and no unavailable Layer.</returns>
        public List<MapLayer> GetMapLayers()
        {
            if (_Map == null)
            {
                // No map gives null, the same contract as GetLocationMapLayers.
                return null;
            }

            List<MapLayer> maplayers = new List<MapLayer>();

            // Reverse order as in GetLocationMapLayers; the last map layer comes first in the
            // list.
            for (int i = _Map.MapLayers.Count - 1; i >= 0; i--)
            {
                // Skips graphic layers and layers whose type value is -1; every other layer type
                // is kept.
                if (_Map.MapLayers[i].Layer.Type != LayerType.Graphic && (int)_Map.MapLayers[i].Layer.Type != -1)
                {
                    maplayers.Add(_Map.MapLayers[i]);
                }
            }

            return maplayers;
        }

        /// <summary>
        /// Gets a list of columns which are suitable for a certain endpoint of the wizard.
        /// </summary>
        /// <returns>Returns a list of columns which has the correct type for a <see cref="ShadingWizardEndPoints"/>.</returns>
        public List<Column> GetFittingColumns()
        {
            // Requires TargetLayer. Each column of the layer is tested once against the current
            // EndPoint, and the result keeps the layer's column order.
            List<Column> applicableColumns = new List<Column>();

            //go through all columns
            for (int i = 0; i < _MapLayer.Layer.Columns.Count; i++)
            {
                Column column = _MapLayer.Layer.Columns[i];

                // EndPoint does not change during the loop, so every column goes through the same
                // case. Only the Values case calls into the layer for each column.
                switch (_EndPoint)
                {
                    // Absolute and Relative endpoints share one rule: any column not typed
                    // Relative is offered.
                    case ShadingWizardEndPoints.Absolute:
                    case ShadingWizardEndPoints.Relative:
                        {
                            //check the type of the column
                            if (column.Type == LayerColumnType.Relative)
                            {
                                // Inside a switch that sits in a for loop, continue moves on to
                                // the next column. It does not just leave the switch, so the
                                // column is not added.
                                continue;
                            }
                            applicableColumns.Add(column);
                        }

                        break;
                    // Every column is offered here. GetFittingShadings later narrows the shading
                    // list by how many columns were picked and whether any is typed Relative.
                    case ShadingWizardEndPoints.Multiple:
                        applicableColumns.Add(column);
                        break;
                    case ShadingWizardEndPoints.Values:
                        {
                            //first check if the column really contains values
                            //get all infos
                            bool valuesChanged = false;
                            object[] columnValues = _MapLayer.GetCharacteristicValues(column.Key, GuiManager.RegioApplication.Settings.LimitOfCategories, true, out valuesChanged);
                            // Drops columns whose request raises the out flag or returns zero or
                            // one distinct value. This is the mirror of the test in HasCategory.
                            if (valuesChanged || columnValues.Length <= 1)
                            {
                                continue;
                            }
                            applicableColumns.Add(column);
                        }

                        break;
                    case ShadingWizardEndPoints.LocationLine:
                        //add everything as its either not possible to check for valuecolumns or too complicated
                        applicableColumns.Add(column);
                        break;
                    // Same type rule as the Absolute and Relative endpoints: Relative columns are
                    // left out.
                    case ShadingWizardEndPoints.LocationDefault:
                        {
                            if (column.Type == LayerColumnType.Relative)
                            {
                                continue;
                            }
                            applicableColumns.Add(column);
                        }
                        break;
                    default:
                        // An endpoint without its own case adds nothing for any column, so the
                        // result is an empty list rather than null.
                        continue;
                }
            }
            // A new list is built on every call, so adding or removing entries does not touch the
            // layer's column collection.
            return applicableColumns;
        }
        /// <summary>
        /// Gets a list of all columns.
        /// </summary>
        /// <returns>Returns a list of all columns.</returns>
        public List<Column> GetAllColumns()
        {
            // Unlike GetFittingColumns this ignores EndPoint and returns every column of the
            // target layer in order. TargetLayer must be set.
            List<Column> applicableColumns = new List<Column>();

            //go through all columns
            for (int i = 0; i < _MapLayer.Layer.Columns.Count; i++)
            {
                Column column = _MapLayer.Layer.Columns[i];
                applicableColumns.Add(column);
            }
            return applicableColumns;
        }
        /// <summary>
        /// Gets all fitting shadings for the maplayer and endpoint.
        /// </summary>
        public Shadings[] GetFittingShadings()
        {
            // Counts the selected columns whose type is Relative. The Multiple case only asks
            // whether this stays 0; for example, two selected columns of any other type leave it
            // at 0.
            int absolutes = 0;

            // A null selection leaves the count at 0. The Multiple and LocationDefault cases still
            // read the selection's Length, so those endpoints need a non-null selection.
            if (_SelectedColumns != null)
            {
                for (int i = 0; i < _SelectedColumns.Length; i++)
                {
                    if (_SelectedColumns[i].Type == LayerColumnType.Relative)
                    {
                        absolutes++;
                    }
                }
            }

            // Each case adds entries in a fixed order, which is the order the wizard shows. A
            // shading is added only when FeatureManager reports its renderer feature.
            List<Shadings> availableShadings = new List<Shadings>();

            switch (_EndPoint)
            {
                case ShadingWizardEndPoints.Absolute:
                    // Location and Geographical layers share this list for the Absolute endpoint.
                    // Delaunay is added only for Location layers, so Geographical layers get
                    // neither Delaunay nor DotDensity.
                    if (_MapLayer.Layer.Type == LayerType.Location || _MapLayer.Layer.Type == LayerType.Geographical)
                    {
                        // Abc and RegAbc are both gated on the AbcRenderer feature, so they appear
                        // or disappear together.
                        if (FeatureManager.SupportsFeature("AbcRenderer"))
                        {
                            availableShadings.Add(Shadings.Abc);
                        }

                        if (FeatureManager.SupportsFeature("AbcRenderer"))
                        {
                            availableShadings.Add(Shadings.RegAbc);
                        }

                        if (FeatureManager.SupportsFeature("SymbolCategoryRenderer"))
                        {
                            availableShadings.Add(Shadings.SymbolAbsolute);
                        }

                        if (FeatureManager.SupportsFeature("ChartRenderer"))
                        {
                            availableShadings.Add(Shadings.DiagramAbsolute);
                        }

                        if (FeatureManager.SupportsFeature("GridRenderer"))
                        {
                            availableShadings.Add(Shadings.Grid);
                        }

                        if (_MapLayer.Layer.Type == LayerType.Location && FeatureManager.SupportsFeature("DelaunayRenderer"))
                        {
                            availableShadings.Add(Shadings.Delaunay);
                        }

                        return availableShadings.ToArray();
                    }

                    // Layer types other than Location and Geographical reach this point. They get
                    // the same first five shadings plus DotDensity, but never Delaunay.
                    if (FeatureManager.SupportsFeature("AbcRenderer"))
                    {
                        availableShadings.Add(Shadings.Abc);
                    }

                    if (FeatureManager.SupportsFeature("AbcRenderer"))
                    {
                        availableShadings.Add(Shadings.RegAbc);
                    }

                    if (FeatureManager.SupportsFeature("SymbolCategoryRenderer"))
                    {
                        availableShadings.Add(Shadings.SymbolAbsolute);
                    }

                    if (FeatureManager.SupportsFeature("ChartRenderer"))
                    {
                        availableShadings.Add(Shadings.DiagramAbsolute);
                    }

                    if (FeatureManager.SupportsFeature("GridRenderer"))
                    {
                        availableShadings.Add(Shadings.Grid);
                    }

                    if (FeatureManager.SupportsFeature("DotDensityRenderer"))
                    {
                        availableShadings.Add(Shadings.DotDensity);
                    }

                    return availableShadings.ToArray();
                case ShadingWizardEndPoints.Relative:
                    // Relative endpoint on a Location layer: symbol, diagram, grid and Delaunay.
                    // Simple, DotDensity and Prism are not offered here.
                    if (_MapLayer.Layer.Type == LayerType.Location)
                    {
                        if (FeatureManager.SupportsFeature("SymbolCategoryRenderer"))
                        {
                            availableShadings.Add(Shadings.SymbolRelative);
                        }

                        if (FeatureManager.SupportsFeature("ChartRenderer"))
                        {
                            availableShadings.Add(Shadings.DiagramRelative);
                        }

                        if (FeatureManager.SupportsFeature("GridRenderer"))
                        {
                            availableShadings.Add(Shadings.Grid);
                        }

                        if (FeatureManager.SupportsFeature("DelaunayRenderer"))
                        {
                            availableShadings.Add(Shadings.Delaunay);
                        }

                        return availableShadings.ToArray();
                    }

                    // Geographical layers add Simple at the front and DotDensity at the end.
                    if (_MapLayer.Layer.Type == LayerType.Geographical)
                    {
                        if (FeatureManager.SupportsFeature("CategoryRenderer"))
                        {
                            availableShadings.Add(Shadings.Simple);
                        }

                        if (FeatureManager.SupportsFeature("SymbolCategoryRenderer"))
                        {
                            availableShadings.Add(Shadings.SymbolRelative);
                        }

                        if (FeatureManager.SupportsFeature("ChartRenderer"))
                        {
                            availableShadings.Add(Shadings.DiagramRelative);
                        }

                        if (FeatureManager.SupportsFeature("GridRenderer"))
                        {
                            availableShadings.Add(Shadings.Grid);
                        }

                        if (FeatureManager.SupportsFeature("DotDensityRenderer"))
                        {
                            availableShadings.Add(Shadings.DotDensity);
                        }

                        return availableShadings.ToArray();
                    }

                    // Other layer types get Simple and, instead of DotDensity, Prism at the end.
                    if (FeatureManager.SupportsFeature("CategoryRenderer"))
                    {
                        availableShadings.Add(Shadings.Simple);
                    }

                    if (FeatureManager.SupportsFeature("SymbolCategoryRenderer"))
                    {
                        availableShadings.Add(Shadings.SymbolRelative);
                    }

                    if (FeatureManager.SupportsFeature("ChartRenderer"))
                    {
                        availableShadings.Add(Shadings.DiagramRelative);
                    }

                    if (FeatureManager.SupportsFeature("GridRenderer"))
                    {
                        availableShadings.Add(Shadings.Grid);
                    }

                    if (FeatureManager.SupportsFeature("PrismRenderer"))
                    {
                        availableShadings.Add(Shadings.Prism);
                    }

                    return availableShadings.ToArray();
                case ShadingWizardEndPoints.Multiple:
                    // The Multiple lists depend on three things: layer type, whether any selected
                    // column is Relative, and how many columns were picked. For example, a
                    // Location layer with two non-Relative columns offers SymbolPortfolio,
                    // DiagramMultiple, Pictograms and Symbol3D.
                    if (_MapLayer.Layer.Type == LayerType.Location)
                    {
                        // Zero means no selected column has the Relative type.
                        if (absolutes == 0)
                        {
                            // Exactly two columns unlock the two-axis SymbolPortfolio. Location
                            // layers never get the plain Portfolio shading.
                            if (_SelectedColumns.Length == 2)
                            {
                                if (FeatureManager.SupportsFeature("SymbolPortfolioRenderer"))
                                {
                                    availableShadings.Add(Shadings.SymbolPortfolio);
                                }

                                if (FeatureManager.SupportsFeature("ChartRenderer"))
                                {
                                    availableShadings.Add(Shadings.DiagramMultiple);
                                }

                                if (FeatureManager.SupportsFeature("PictogramRenderer"))
                                {
                                    availableShadings.Add(Shadings.Pictograms);
                                }

                                if (FeatureManager.SupportsFeature("Symbol3DPortfolioRenderer"))
                                {
                                    availableShadings.Add(Shadings.Symbol3D);
                                }

                                return availableShadings.ToArray();
                            }

                            // Other counts below four (0, 1 or 3) keep Diagram, Pictograms and
                            // Symbol3D. Four or more columns drop Symbol3D.
                            if (_SelectedColumns.Length < 4)
                            {
                                if (FeatureManager.SupportsFeature("ChartRenderer"))
                                {
                                    availableShadings.Add(Shadings.DiagramMultiple);
                                }

                                if (FeatureManager.SupportsFeature("PictogramRenderer"))
                                {
                                    availableShadings.Add(Shadings.Pictograms);
                                }

                                if (FeatureManager.SupportsFeature("Symbol3DPortfolioRenderer"))
                                {
                                    availableShadings.Add(Shadings.Symbol3D);
                                }

                                return availableShadings.ToArray();
                            }

                            if (FeatureManager.SupportsFeature("ChartRenderer"))
                            {
                                availableShadings.Add(Shadings.DiagramMultiple);
                            }

                            if (FeatureManager.SupportsFeature("PictogramRenderer"))
                            {
                                availableShadings.Add(Shadings.Pictograms);
                            }

                            return availableShadings.ToArray();
                        }

                        // With a Relative column selected, the portfolio shadings are gone. Fewer
                        // than four columns give Pictograms and Symbol3D; four or more give
                        // DiagramMultiple and Pictograms.
                        if (_SelectedColumns.Length < 4)
                        {
                            if (FeatureManager.SupportsFeature("PictogramRenderer"))
                            {
                                availableShadings.Add(Shadings.Pictograms);
                            }

                            if (FeatureManager.SupportsFeature("Symbol3DPortfolioRenderer"))
                            {
                                availableShadings.Add(Shadings.Symbol3D);
                            }

                            return availableShadings.ToArray();
                        }

                        if (FeatureManager.SupportsFeature("ChartRenderer"))
                        {
                            availableShadings.Add(Shadings.DiagramMultiple);
                        }

                        if (FeatureManager.SupportsFeature("PictogramRenderer"))
                        {
                            availableShadings.Add(Shadings.Pictograms);
                        }

                        return availableShadings.ToArray();
                    }

                    // Geographical layers follow the Location pattern but also offer Portfolio for
                    // two columns. For example, three non-Relative columns yield DiagramMultiple,
                    // Pictograms and Symbol3D.
                    if (_MapLayer.Layer.Type == LayerType.Geographical)
                    {
                        if (absolutes == 0)
                        {
                            if (_SelectedColumns.Length == 2)
                            {
                                if (FeatureManager.SupportsFeature("SymbolPortfolioRenderer"))
                                {
                                    availableShadings.Add(Shadings.SymbolPortfolio);
                                }

                                if (FeatureManager.SupportsFeature("PortfolioRenderer"))
                                {
                                    availableShadings.Add(Shadings.Portfolio);
                                }

                                if (FeatureManager.SupportsFeature("ChartRenderer"))
                                {
                                    availableShadings.Add(Shadings.DiagramMultiple);
                                }

                                if (FeatureManager.SupportsFeature("PictogramRenderer"))
                                {
                                    availableShadings.Add(Shadings.Pictograms);
                                }

                                if (FeatureManager.SupportsFeature("Symbol3DPortfolioRenderer"))
                                {
                                    availableShadings.Add(Shadings.Symbol3D);
                                }

                                return availableShadings.ToArray();
                            }

                            if (_SelectedColumns.Length < 4)
                            {
                                if (FeatureManager.SupportsFeature("ChartRenderer"))
                                {
                                    availableShadings.Add(Shadings.DiagramMultiple);
                                }

                                if (FeatureManager.SupportsFeature("PictogramRenderer"))
                                {
                                    availableShadings.Add(Shadings.Pictograms);
                                }

                                if (FeatureManager.SupportsFeature("Symbol3DPortfolioRenderer"))
                                {
                                    availableShadings.Add(Shadings.Symbol3D);
                                }

                                return availableShadings.ToArray();
                            }

                            if (FeatureManager.SupportsFeature("ChartRenderer"))
                            {
                                availableShadings.Add(Shadings.DiagramMultiple);
                            }

                            if (FeatureManager.SupportsFeature("PictogramRenderer"))
                            {
                                availableShadings.Add(Shadings.Pictograms);
                            }

                            return availableShadings.ToArray();
                        }

                        if (_SelectedColumns.Length < 4)
                        {
                            if (FeatureManager.SupportsFeature("PictogramRenderer"))
                            {
                                availableShadings.Add(Shadings.Pictograms);
                            }

                            if (FeatureManager.SupportsFeature("Symbol3DPortfolioRenderer"))
                            {
                                availableShadings.Add(Shadings.Symbol3D);
                            }

                            return availableShadings.ToArray();
                        }

                        // Four or more columns including a Relative one leave only Pictograms
                        // here. A Location layer in the same situation also keeps DiagramMultiple.
                        if (FeatureManager.SupportsFeature("PictogramRenderer"))
                        {
                            availableShadings.Add(Shadings.Pictograms);
                        }

                        return availableShadings.ToArray();
                    }

                    // Layer types other than Location and Geographical get the same lists as
                    // Geographical layers.
                    if (absolutes == 0)
                    {
                        if (_SelectedColumns.Length == 2)
                        {
                            if (FeatureManager.SupportsFeature("SymbolPortfolioRenderer"))
                            {
                                availableShadings.Add(Shadings.SymbolPortfolio);
                            }

                            if (FeatureManager.SupportsFeature("PortfolioRenderer"))
                            {
                                availableShadings.Add(Shadings.Portfolio);
                            }

                            if (FeatureManager.SupportsFeature("ChartRenderer"))
                            {
                                availableShadings.Add(Shadings.DiagramMultiple);
                            }

                            if (FeatureManager.SupportsFeature("PictogramRenderer"))
                            {
                                availableShadings.Add(Shadings.Pictograms);
                            }

                            if (FeatureManager.SupportsFeature("Symbol3DPortfolioRenderer"))
                            {
                                availableShadings.Add(Shadings.Symbol3D);
                            }

                            return availableShadings.ToArray();
                        }

                        if (_SelectedColumns.Length < 4)
                        {
                            if (FeatureManager.SupportsFeature("ChartRenderer"))
                            {
                                availableShadings.Add(Shadings.DiagramMultiple);
                            }

                            if (FeatureManager.SupportsFeature("PictogramRenderer"))
                            {
                                availableShadings.Add(Shadings.Pictograms);
                            }

                            if (FeatureManager.SupportsFeature("Symbol3DPortfolioRenderer"))
                            {
                                availableShadings.Add(Shadings.Symbol3D);
                            }

                            return availableShadings.ToArray();
                        }

                        if (FeatureManager.SupportsFeature("ChartRenderer"))
                        {
                            availableShadings.Add(Shadings.DiagramMultiple);
                        }

                        if (FeatureManager.SupportsFeature("PictogramRenderer"))
                        {
                            availableShadings.Add(Shadings.Pictograms);
                        }

                        return availableShadings.ToArray();
                    }

                    if (_SelectedColumns.Length < 4)
                    {
                        if (FeatureManager.SupportsFeature("PictogramRenderer"))
                        {
                            availableShadings.Add(Shadings.Pictograms);
                        }

                        if (FeatureManager.SupportsFeature("Symbol3DPortfolioRenderer"))
                        {
                            availableShadings.Add(Shadings.Symbol3D);
                        }

                        return availableShadings.ToArray();
                    }

                    if (FeatureManager.SupportsFeature("PictogramRenderer"))
                    {
                        availableShadings.Add(Shadings.Pictograms);
                    }

                    return availableShadings.ToArray();
                case ShadingWizardEndPoints.Values:
                    // Values endpoint: Location layers get CharacteristicValues and RubiniValues.
                    // Geographical layers get only CharacteristicValues, and other types get both.
                    if (_MapLayer.Layer.Type == LayerType.Location)
                    {
                        if (FeatureManager.SupportsFeature("ValueBasedRenderer"))
                        {
                            availableShadings.Add(Shadings.CharacteristicValues);
                        }

                        if (FeatureManager.SupportsFeature("RubiniRenderer"))
                        {
                            availableShadings.Add(Shadings.RubiniValues);
                        }

                        return availableShadings.ToArray();
                    }
                    if (_MapLayer.Layer.Type == LayerType.Geographical)
                    {
                        if (FeatureManager.SupportsFeature("ValueBasedRenderer"))
                        {
                            availableShadings.Add(Shadings.CharacteristicValues);
                        }

                        return availableShadings.ToArray();
                    }

                    if (FeatureManager.SupportsFeature("ValueBasedRenderer"))
                    {
                        availableShadings.Add(Shadings.CharacteristicValues);
                    }

                    if (FeatureManager.SupportsFeature("RubiniRenderer"))
                    {
                        availableShadings.Add(Shadings.RubiniValues);
                    }

                    return availableShadings.ToArray();
                case ShadingWizardEndPoints.LocationLine:
                    // Out flag of the target-column check below. It is declared at switch level
                    // because the case has no braces of its own.
                    bool valuesChanged = false;
                    // Tests the target column with the same limit and flag rule as HasCategory. A
                    // target column that returns a single value, or raises the flag, leaves only
                    // the distance shadings below.
                    object[] valuesTargetColumn = _MapLayer.GetCharacteristicValues(_TargetColumnKey, GuiManager.RegioApplication.Settings.LimitOfCategories, true, out valuesChanged);
                    //if the valuecolumn has no values we cannot use value based visualisations
                    if (!valuesChanged && valuesTargetColumn.Length > 1)
                    {
                        // Without a location layer only the two Rubini shadings are offered. Star
                        // and Flow need a location layer.
                        if (_LocationLayer == null)
                        {
                            if (FeatureManager.SupportsFeature("RubiniRenderer"))
                            {
                                availableShadings.Add(Shadings.RubiniValues);
                            }

                            if (FeatureManager.SupportsFeature("RubiniRenderer"))
                            {
                                availableShadings.Add(Shadings.RubiniDistances);
                            }
                        }
                        else
                        {
                            if (FeatureManager.SupportsFeature("RubiniRenderer"))
                            {
                                availableShadings.Add(Shadings.RubiniValues);
                            }

                            if (FeatureManager.SupportsFeature("RubiniRenderer"))
                            {
                                availableShadings.Add(Shadings.RubiniDistances);
                            }

                            if (FeatureManager.SupportsFeature("StarRenderer"))
                            {
                                availableShadings.Add(Shadings.StarValues);
                            }

                            if (FeatureManager.SupportsFeature("StarRenderer"))
                            {
                                availableShadings.Add(Shadings.StarDistances);
                            }


                            if (FeatureManager.SupportsFeature("FlowRenderer"))
                            {
                                availableShadings.Add(Shadings.Flow);
                            }
                        }

                        return availableShadings.ToArray();
                    }

                    // Target column without usable values: only distance-based shadings remain,
                    // RubiniDistances alone when there is no location layer.
                    if (_LocationLayer == null)
                    {
                        if (FeatureManager.SupportsFeature("RubiniRenderer"))
                        {
                            availableShadings.Add(Shadings.RubiniDistances);
                        }

                        return availableShadings.ToArray();
                    }
                    // A location layer adds StarDistances to RubiniDistances; value-based Star and
                    // Flow stay excluded.
                    if (FeatureManager.SupportsFeature("RubiniRenderer"))
                    {
                        availableShadings.Add(Shadings.RubiniDistances);
                    }

                    if (FeatureManager.SupportsFeature("StarRenderer"))
                    {
                        availableShadings.Add(Shadings.StarDistances);
                    }

                    return availableShadings.ToArray();
                case ShadingWizardEndPoints.LocationDefault:
                    // A non-empty selection leads to the radial shadings and an empty one to the
                    // distance shadings. Both branches read Length, so the selection must not be
                    // null.
                    if (_SelectedColumns.Length != 0)
                    {
                        // Both keys changed from the marker text selects the matched RegRadial. If
                        // either key is still the marker, plain Radial is offered.
                        if (_LocationColumnKey != "-2147483648" && _TargetColumnKey != "-2147483648")
                        {
                            if (FeatureManager.SupportsFeature("RadialRenderer"))
                            {
                                availableShadings.Add(Shadings.RegRadial);
                            }

                            return availableShadings.ToArray();
                        }

                        if (FeatureManager.SupportsFeature("RadialRenderer"))
                        {
                            availableShadings.Add(Shadings.Radial);
                        }

                        return availableShadings.ToArray();
                    }

                    // Empty selection and no location column chosen gives DistanceToNextLocation.
                    // A chosen location column gives DistanceToAssignedLocation instead.
                    if (_LocationColumnKey == "-2147483648")
                    {
                        if (FeatureManager.SupportsFeature("LocationDistanceRenderer"))
                        {
                            availableShadings.Add(Shadings.DistanceToNextLocation);
                        }

                        return availableShadings.ToArray();
                    }
                    // The location key differs from the marker here, so objects are measured to
                    // their assigned location.
                    if (FeatureManager.SupportsFeature("LocationDistanceRenderer"))
                    {
                        availableShadings.Add(Shadings.DistanceToAssignedLocation);
                    }

                    return availableShadings.ToArray();
                default:
                    // Endpoints without a case give null, not an empty array, so callers must
                    // handle both.
                    return null;
            }
        }



        /// <summary>
        /// Adds the presentation with given parameters as undo/redo-able transaction.
        /// </summary>
        public void SetShading(Shadings shadingType, bool preview)
        {
            // A transaction still open from an earlier preview is rolled back first, so each call
            // replaces the previous shading instead of stacking on it. For example, previewing Abc
            // and then Grid leaves only Grid applied.
            if (_IsTransactionRunning)
            {
                ((ProjectResource)_Map.Layout).RollbackTransaction();
                _IsTransactionRunning = false;
            }

            ((ProjectResource)_Map.Layout).StartTransaction("TA_MapLayer_SetPresentation");
            // Marked before the dispatch. So even when a Set* method returns early, as SetFlow
            // can, or the shading value has no case, Commit or Rollback still closes this
            // transaction.
            _IsTransactionRunning = true;

            // SymbolAbsolute and SymbolRelative both go to SetSymbol. Each other listed value maps
            // to its own Set* method, and preview is passed through unchanged.
            switch (shadingType)
            {
                case Shadings.Abc:
                    SetABC(preview);
                    break;
                case Shadings.RegAbc:
                    SetRegAbc(preview);
                    break;
                case Shadings.Radial:
                    SetRadial(preview);
                    break;
                case Shadings.RegRadial:
                    SetRegRadial(preview);
                    break;
                case Shadings.SymbolAbsolute:
                case Shadings.SymbolRelative:
                    SetSymbol(preview);
                    break;
                case Shadings.DiagramAbsolute:
                    SetDiagramAbsolute(preview);
                    break;
                case Shadings.DiagramRelative:
                    SetDiagramRelative(preview);
                    break;
                case Shadings.DiagramMultiple:
                    SetDiagramMultiple(preview);
                    break;
                case Shadings.Grid:
                    SetGrid(preview);
                    break;
                case Shadings.Portfolio:
                    SetPortfolio(preview);
                    break;
                case Shadings.SymbolPortfolio:
                    SetSymbolPortfolio(preview);
                    break;
                case Shadings.CharacteristicValues:
                    SetCharacteristicValues(preview);
                    break;
                case Shadings.RubiniValues:
                    SetRubiniValues(preview);
                    break;
                case Shadings.RubiniDistances:
                    SetRubiniDistances(preview);
                    break;
                case Shadings.StarValues:
                    SetStarValues(preview);
                    break;
                case Shadings.StarDistances:
                    SetStarDistances(preview);
                    break;
                case Shadings.DistanceToNextLocation:
                    SetDistToNextLoc(preview);
                    break;
                case Shadings.DistanceToAssignedLocation:
                    SetDistToAssignedLoc(preview);
                    break;
                case Shadings.Simple:
                    SetSimple(preview);
                    break;
                case Shadings.DotDensity:
                    SetDotDensity(preview);
                    break;
                case Shadings.Prism:
                    SetPrism(preview);
                    break;
                case Shadings.Pictograms:
                    SetPictograms(preview);
                    break;
                case Shadings.Symbol3D:
                    SetSymbol3D(preview);
                    break;
                case Shadings.Flow:
                    SetFlow(preview);
                    break;
                case Shadings.Delaunay:
                    SetDelaunay(preview);
                    break;
            }
        }

        /// <summary>
        /// Applies the Delaunay presentation to the first selected column. It reuses the returned
        /// description when that already names a column, and otherwise builds 20 colored classes;
        /// TiltAngle is left as it is.
        /// </summary>
        private void SetDelaunay(bool preview)
        {
            // Asks DialogManager for a Delaunay description for this layer and column. When its
            // ColumnKey is still the Int32.MinValue text, the defaults below are filled in.
            DelaunayPresentationDescription desc =
                DialogManager.Instance.GetDelaunayPresentationDescription(_MapLayer.Layer.Key, _SelectedColumns[0].Key);

            // Only set category ranges if they're not contained in the returned description
            if (desc.ColumnKey == Int32.MinValue.ToString())
            {
                #region descdefaults

                desc.ColumnKey = _SelectedColumns[0].Key;
                // Default distance setting, computed in the next statement from the layer's
                // bounding box and object count.
                desc.DrawObjects = true;
                // Base value on area and number of locations
                desc.MaxDistanceInKm = (float)Math.Max(
                    .5,
                    Math.Round(Math.Sqrt(
                            _MapLayer.Layer.InternalLayer.BoundingBox.Width / 10000d
                            * (_MapLayer.Layer.InternalLayer.BoundingBox.Height / 10000d)
                            / _MapLayer.Layer.ObjectCount)));

                // The distance just set is the square root of (width / 10000 × height / 10000 /
                // object count), rounded, with a floor of 0.5. For example, a 1,000,000 by 400,000
                // box with 40 objects gives sqrt(100 × 40 / 40) = 10. Math.Round rounds halves to
                // even, so 2.5 becomes 2, and results below 0.5 are raised to 0.5.
                desc.RangeBoundsMode = RangeBoundsMode.UniqueValues;
                desc.UseDefaultLegendText = true;

                // Twenty classes are fixed here regardless of object count, unlike the
                // GuiTools-based count used by most other range shadings.
                int classCount = 20;
                desc.Ranges = new Range[classCount];
                // One RGB-ramp color per class. The loop runs over the colors returned, so each
                // range slot is filled only for a returned color.
                Color[] classColors = ColorCombinationPalette.GetDefaultColorRampColors(classCount, ColorRampType.CalcRgb);


                for (int i = 0; i < classColors.Length; i++)
                {
                    RgBrush brush = new RgBrush();
                    brush.Type = RegioBrushType.Solid;
                    brush.ForeColor = classColors[i];

                    RgSymbol symbol = new RgSymbol();
                    symbol.UsesOriginalColor = false;
                    symbol.Color = classColors[i];
                    symbol.Size = 3;

                    RgPen pen = new RgPen();
                    pen.Size = 0.6f;
                    pen.Color = classColors[i];

                    desc.Ranges[i] = new Range();
                    desc.Ranges[i].Brush = brush;
                    desc.Ranges[i].Pen = pen;
                    desc.Ranges[i].Symbol = symbol;
                }

                // Passes the prepared ranges to the Delaunay presentation's CreateRanges with
                // fixed classes over the chosen column and the bounds mode set above.
                _MapLayer.Presentations.Delaunay.CreateRanges(desc.ColumnKey, RangeCalcMode.FixedClasses, desc.RangeBoundsMode, desc.Ranges);
                #endregion

            }

            // Initialize followed by Activate is the order every Set* method uses, and it runs
            // inside the transaction SetShading opened, whether the description was reused or
            // built here.
            _MapLayer.Presentations.Delaunay.Initialize(desc);
            _MapLayer.Presentations.Delaunay.Activate();

            // Only a preview redraws at once, and only the map's rectangle on its layout.
            // Non-preview calls leave the redraw to the caller.
            if (preview)
            {
                GuiComponentAccessor.Instance.RefreshLayout(_Map.Layout, new RECTANGLE[] { _Map.Rectangle });
            }
        }
        /// <summary>
        /// Applies a flow presentation between the target layer and the location layer, and needs a
        /// stream column. It returns without applying anything when the layer has no suitable
        /// column.
        /// </summary>
        private void SetFlow(bool preview)
        {
            // LocationLayer must be set here, because its layer key is read while the request is
            // built.
            FlowPresentationDescription desc =
                DialogManager.Instance.GetStreamPresentationDescription(
                    _MapLayer.Layer.Key,
                    _LocationLayer.Layer.Key,
                    _LocationColumnKey,
                    _TargetColumnKey);

            // Only set category ranges if they're not contained in the returned description
            if (desc.SourceLayerKey == "")
            {
                #region descdefaults
                bool limitExceeded = false;
                // Requests at most LimitOfCategories values of the target column with false as the
                // third argument, unlike the true used by the availability checks. One HLS-ramp
                // brush is then made per returned value.
                desc.Values = _MapLayer.GetCharacteristicValues(_TargetColumnKey, GuiManager.RegioApplication.Settings.LimitOfCategories, false, out limitExceeded);

                RgBrush[] brushes = new RgBrush[desc.Values.Length];

                Color[] brushColors = ColorCombinationPalette.GetDefaultColorRampColors(desc.Values.Length, ColorRampType.CalcHls);

                for (int i = 0; i < brushColors.Length; i++)
                {
                    brushes[i] = new RgBrush(brushColors[i]);
                }

                desc.ArrowsIncoming = false;
                desc.Brushes = brushes;
                desc.DrawObjects = true;
                desc.LocationColumnKey = _TargetColumnKey;
                desc.SourceColumnKey = _LocationColumnKey;
                desc.SourceLayerKey = _LocationLayer.Layer.Key;
                #endregion
            }

            // A stream column is required even for a reused description. If the key is the marker
            // text or names no column of the layer, the loop below picks one.
            if (desc.StreamColumnKey == Int32.MinValue.ToString() || _MapLayer.Layer.Columns[desc.StreamColumnKey] == null)
            {
                bool found = false;
                // Takes the first column in layer order whose type is not Relative.
                for (int i = 0; i < _MapLayer.Layer.Columns.Count; i++)
                {
                    if (_MapLayer.Layer.Columns[i].Type != LayerColumnType.Relative)
                    {
                        found = true;
                        desc.StreamColumnKey = _MapLayer.Layer.Columns[i].Key;
                        break;
                    }
                }
                // With no such column a hint is shown and the method returns before Initialize. No
                // flow presentation is applied, and the transaction opened by SetShading stays
                // open for Commit or Rollback.
                if (!found)
                {
                    GuiMessages.ShowHint(GuiManager.StringTable.Get("ShadingWizard_LayerHasNoStreamColumn"));
                    return;
                }
            }
            // Set for reused descriptions too, so the legend text is the default one in both
            // paths.
            desc.UseDefaultLegendText = true;
            _MapLayer.Presentations.Stream.Initialize(desc);
            _MapLayer.Presentations.Stream.Activate();

            if (preview)
            {
                GuiComponentAccessor.Instance.RefreshLayout(_Map.Layout, new RECTANGLE[] { _Map.Rectangle });
            }
        }
        /// <summary>
        /// Applies a prism presentation on the first selected column, with equal-height classes
        /// when no stored description exists, and always tilts the map to 30.
        /// </summary>
        private void SetPrism(bool preview)
        {
            // A returned ColumnKey other than the Int32.MinValue text means the description is
            // used unchanged.
            PrismPresentationDescription desc =
                DialogManager.Instance.GetPrismPresentationDescription(_MapLayer.Layer.Key, _SelectedColumns[0].Key);

            // Only set category ranges if they're not contained in the returned description
            if (desc.ColumnKey == Int32.MinValue.ToString())
            {
                //this is a value based visu, therefore we have to calc the class count differently
                int classCount = GuiTools.GetPresentationClassCount(_MapLayer.Layer.ObjectCount);

                // Class count from GuiTools based on the layer's object count; each class gets its
                // own RGB-ramp brush, pen and symbol.
                Range[] ranges = new Range[classCount];
                Color[] classColors = ColorCombinationPalette.GetDefaultColorRampColors(classCount, ColorRampType.CalcRgb);

                for (int i = 0; i < classColors.Length; i++)
                {
                    RgBrush brush = new RgBrush();
                    brush.Type = RegioBrushType.Solid;
                    brush.ForeColor = classColors[i];

                    RgSymbol symbol = new RgSymbol();
                    symbol.UsesOriginalColor = false;
                    symbol.Color = classColors[i];
                    symbol.Size = 3;

                    RgPen pen = new RgPen();
                    pen.Size = 0.6f;
                    pen.Color = classColors[i];

                    ranges[i] = new Range();
                    ranges[i].Brush = brush;
                    ranges[i].Pen = pen;
                    ranges[i].Symbol = symbol;
                }

                // Bounds come from the layer's CreateRanges over the first selected column, with
                // fixed classes. The Delaunay and Grid methods call CreateRanges on their
                // presentation instead.
                _MapLayer.Layer.CreateRanges(_SelectedColumns[0].Key, RangeCalcMode.FixedClasses, RangeBoundsMode.UniqueValues, ranges);

                float[] heights = new float[classColors.Length];
                // Every class gets the same height: 100 divided by the class count in integer
                // arithmetic, then stored as float. For example, 7 classes give 14 each, 98 in
                // total.
                float height = (100 / ranges.Length);
                for (int i = 0; i < classColors.Length; i++)
                {
                    heights[i] = height;
                }

                desc.ColumnKey = _SelectedColumns[0].Key;
                desc.RangeBoundsMode = RangeBoundsMode.UniqueValues;
                desc.Ranges = ranges;
                desc.Heights = heights;
            }

            _MapLayer.Presentations.Prism.Initialize(desc);
            _MapLayer.Presentations.Prism.Activate();

            // The tilt is applied whether the description was reused or built.
            _Map.TiltAngle = 30;

            if (preview)
            {
                GuiComponentAccessor.Instance.RefreshLayout(_Map.Layout, new RECTANGLE[] { _Map.Rectangle });
            }
        }
        /// <summary>
        /// Builds a 3D symbol portfolio with up to three roles, symbol, color and size, each on a
        /// different selected column. Columns are ranked by category count, and a role uses value
        /// mode when it has categories; otherwise it uses range mode. For example, counts A=5, B
        /// flagged and C=3 give symbol C, color A and size B. Roles without a column fall back to a
        /// default symbol.
        /// </summary>
        private void SetSymbol3D(bool preview)
        {
            // setting the symbol3D portfolio from scratch is quite complex in comparison to the other visus
            // first we assign the columnkeys to the variables based on their NUMBER OF  CATEGORIES from lowest to highest

            // special attention has to be paid to the fact that a RelativeColumn has only one category
            // and must not be used for the symbol else we are loosing the relative information
            // therefore we have to check if we already assigned all 3 variables,
            // and if not assign RelativeColumns to the remaining variable

            bool[] useCategoryFlags = new bool[_SelectedColumns.Length];
            // Parallel arrays indexed like the selection; the sort below keeps keys and counts
            // paired.
            string[] columnKeys = new string[_SelectedColumns.Length];
            int[] categoryQuants = new int[_SelectedColumns.Length];
            // Class count used by every range-mode role below.
            int classCount = GuiTools.GetPresentationClassCount(_MapLayer.Layer.ObjectCount);


            for (int i = 0; i < _SelectedColumns.Length; i++)
            {
                columnKeys[i] = _SelectedColumns[i].Key;
                bool valuesChanged = false;
                // Counts distinct values of each column under the 3D-symbol limit. A raised flag
                // or zero values store -1, so the column sorts first and counts as having no
                // categories.
                categoryQuants[i] = _MapLayer.GetCharacteristicValues(columnKeys[i], GuiManager.RegioApplication.Settings.LimitOfCategories_3DSymbols, false, out valuesChanged).Length;
                if (valuesChanged || categoryQuants[i] == 0)
                {
                    categoryQuants[i] = -1;
                }
            }

            // Array.Sort reorders columnKeys along with categoryQuants, ascending. Counts [5, -1,
            // 3] for keys [A, B, C] become [-1, 3, 5] with [B, C, A]. The sort is not stable, so
            // columns with equal counts may come out in either order.
            Array.Sort(categoryQuants, columnKeys);

            //find relevant values
            int order_Symbol = -1;
            // Indexes into the sorted arrays for each role; -1 means the role has no column.
            // useCategoryFlags is indexed the same way and picks value mode (true) or range mode
            // (false).
            int order_Color = -1;
            int order_Size = -1;

            #region order_Symbol
            //find the first (= the one with the lowest categorycount) with categoryQuants>0
            for (int i = 0; i < columnKeys.Length; i++)
            {
                // In the example the first positive count is at index 1, so C, with 3 categories,
                // becomes the symbol column.
                if (categoryQuants[i] > 0)
                {
                    order_Symbol = i;
                    break;
                }
            }

            //default case, if there is none which fullfills our requested condition >0
            //we take the first, which is a RelativeColumn
            if (order_Symbol == -1)
            {
                // No column has a positive count, so index 0 is used anyway. Its flag is true only
                // for a Relative column, which selects value mode; any other type gets range mode.
                order_Symbol = 0;
                //if its really a columntype we change our defaultselection
                if (_MapLayer.Layer.Columns[columnKeys[order_Symbol]].Type == LayerColumnType.Relative)
                {
                    useCategoryFlags[0] = true;
                }
                else
                {
                    useCategoryFlags[0] = false;
                }
            }
            else
            {
                // A column with categories always uses value mode.
                useCategoryFlags[order_Symbol] = true;
            }
            #endregion
            #region order_Color
            for (int i = 0; i < columnKeys.Length; i++)
            {
                //find the first (ignoring the  directly above) with categoryQuants>0
                if (i != order_Symbol && categoryQuants[i] > 0)
                {
                    // In the example index 2, A with 5 categories, becomes the color column,
                    // because index 1 is taken by the symbol.
                    order_Color = i;
                    break;
                }
            }
            //default case, if there is none use the first, which is a RelativeColumn
            if (order_Color == -1)
            {
                // No other column has categories, so the first index not used by the symbol is
                // taken. Its mode follows its type, as for the symbol fallback.
                for (int i = 0; i < columnKeys.Length; i++)
                {
                    if (order_Symbol != i)
                    {
                        order_Color = i;

                        //if its really a columntype we change our defaultselection
                        if (_MapLayer.Layer.Columns[columnKeys[order_Color]].Type == LayerColumnType.Relative)
                        {
                            useCategoryFlags[order_Color] = true;
                            break;
                        }
                        else
                        {
                            useCategoryFlags[order_Color] = false;
                        }
                        break;
                    }
                }
            }
            else
            {
                useCategoryFlags[order_Color] = true;
            }
            #endregion
            #region order_Size
            for (int i = 0; i < columnKeys.Length; i++)
            {
                //find the first (ignoring the  directly above) with categoryQuants>0
                if (i != order_Symbol && i != order_Color && categoryQuants[i] > 0)
                {
                    // The size role takes the next column with categories not already used by
                    // symbol or color.
                    order_Size = i;
                    break;
                }
            }
            //default case, if there is none use the first, which is a RelativeColumn
            if (order_Size == -1)
            {
                // In the example no positive count is left, so B at index 0 takes the size role.
                // With only two selected columns no index remains, order_Size stays -1, and size
                // falls back to a default; with one column the same happens to color.
                for (int i = 0; i < columnKeys.Length; i++)
                {
                    if (order_Symbol != i && order_Color != i)
                    {
                        order_Size = i;
                        //if its really a columntype we change our defaultselection
                        if (_MapLayer.Layer.Columns[columnKeys[order_Size]].Type == LayerColumnType.Relative)
                        {
                            useCategoryFlags[order_Size] = true;
                            break;
                        }
                        else
                        {
                            useCategoryFlags[order_Size] = false;
                        }
                        break;
                    }
                }
            }
            else
            {
                useCategoryFlags[order_Size] = true;
            }
            #endregion

            #region description

            // Starts from a fresh default description. Unlike most Set* methods, no stored
            // description is requested from DialogManager.
            Symbol3DPortfolioPresentationDescription desc = Symbol3DPortfolioPresentationDescription.CreateDefault();
            desc.UseDefaultLegendText = true;
            //if we are - for whatever reason  - unable to determine any categories, take default values
            if (order_Symbol == -1)
            {
                // The marker text tells the presentation that this role has no column.
                desc.ColumnKey_Symbol = Int32.MinValue.ToString();
            }
            else
            {
                desc.ColumnKey_Symbol = columnKeys[order_Symbol];
            }

            if (order_Color == -1)
            {
                desc.ColumnKey_Color = Int32.MinValue.ToString();
            }
            else
            {
                desc.ColumnKey_Color = columnKeys[order_Color];
            }

            if (order_Size == -1)
            {
                desc.ColumnKey_Size = Int32.MinValue.ToString();
            }
            else
            {
                desc.ColumnKey_Size = columnKeys[order_Size];
            }

            // A role without a column is switched to range mode, since there is no flag to read.
            if (order_Symbol >= 0)
            {
                desc.UseCharacteristics_Symbol = useCategoryFlags[order_Symbol];
            }
            else
            {
                desc.UseCharacteristics_Symbol = false;
            }
            if (order_Color >= 0)
            {
                desc.UseCharacteristics_Color = useCategoryFlags[order_Color];
            }
            else
            {
                desc.UseCharacteristics_Color = false;
            }
            if (order_Size >= 0)
            {
                desc.UseCharacteristics_Size = useCategoryFlags[order_Size];
            }
            else
            {
                desc.UseCharacteristics_Size = false;
            }

            // Value-mode roles whose column now returns no values are cleared to the marker, so
            // the default-symbol paths below take over. Range-mode roles are not rechecked.
            bool values_Changed = false;
            if (desc.ColumnKey_Symbol != Int32.MinValue.ToString()
                && useCategoryFlags[order_Symbol]
                && _MapLayer.GetCharacteristicValues(columnKeys[order_Symbol], GuiManager.RegioApplication.Settings.LimitOfCategories_3DSymbols, false, out values_Changed).Length == 0)
            {
                desc.ColumnKey_Symbol = Int32.MinValue.ToString();
            }

            if (desc.ColumnKey_Color != Int32.MinValue.ToString()
                && useCategoryFlags[order_Color]
                && _MapLayer.GetCharacteristicValues(columnKeys[order_Color], GuiManager.RegioApplication.Settings.LimitOfCategories_3DSymbols, false, out values_Changed).Length == 0)
            {
                desc.ColumnKey_Color = Int32.MinValue.ToString();
            }

            if (desc.ColumnKey_Size != Int32.MinValue.ToString()
                && useCategoryFlags[order_Size]
                && _MapLayer.GetCharacteristicValues(columnKeys[order_Size], GuiManager.RegioApplication.Settings.LimitOfCategories_3DSymbols, false, out values_Changed).Length == 0)
            {
                desc.ColumnKey_Size = Int32.MinValue.ToString();
            }

            #region intersymbol
            //SYMBOL
            //fill the symbolarrays if there is a columnkey can be found an is used by symbol

            if (desc.ColumnKey_Symbol != Int32.MinValue.ToString())
            {
                if (useCategoryFlags[order_Symbol])
                {
                    bool category_Changed = false;
                    desc.Values_Symbol = _MapLayer.GetCharacteristicValues(columnKeys[order_Symbol], GuiManager.RegioApplication.Settings.LimitOfCategories_3DSymbols, false, out category_Changed);
                    RgSymbol[] symbols_Symbol = new RgSymbol[desc.Values_Symbol.Length];

                    // Palette size for cycling. Symbols are taken at i % max, so 12 values over a
                    // palette of 10 use entries 0 to 9 and then 0 and 1.
                    int max = PaletteManager.GetManager().GetSymbolPalette().Count;

                    for (int i = 0; i < desc.Values_Symbol.Length; i++)
                    {
                        // Each value gets a clone of a palette symbol, set below to variable gray
                        // color at size 3.
                        symbols_Symbol[i] = (RgSymbol)PaletteManager.GetManager().GetRgSymbol(i % max).Clone();
                        symbols_Symbol[i].UsesVariableColor = true;
                        symbols_Symbol[i].UsesOriginalColor = false;
                        symbols_Symbol[i].Color = Color.Gray;
                        symbols_Symbol[i].Size = 3;
                    }

                    desc.Symbols = symbols_Symbol;

                }
                else
                {
                    //Ranges:
                    //immitate the calculation of ranges which is done internally by geomap during creation
                    //and save the values

                    //create a solid but "empty" object

                    Range[] range_Symbol = new Range[classCount];
                    // The empty ranges only give CreateRanges a count of slots; their bounds are
                    // filled by the call below.
                    for (int i = 0; i < range_Symbol.Length; i++)
                    {
                        range_Symbol[i] = new Range();
                    }
                    // Computes classCount fixed classes over the symbol column into the prepared
                    // ranges. One cycled palette symbol is then made per range.
                    _MapLayer.CreateRanges(columnKeys[order_Symbol],
                        RangeCalcMode.FixedClasses,
                        RangeBoundsMode.UniqueValues,
                        range_Symbol);

                    desc.Ranges_Symbol = range_Symbol;

                    //SETTING COLORARRAYS
                    RgSymbol[] symbols_Symbol = new RgSymbol[desc.Ranges_Symbol.Length];

                    int max = PaletteManager.GetManager().GetSymbolPalette().Count;

                    for (int i = 0; i < desc.Ranges_Symbol.Length; i++)
                    {
                        symbols_Symbol[i] = (RgSymbol)PaletteManager.GetManager().GetRgSymbol(i % max).Clone();

                        symbols_Symbol[i].UsesVariableColor = true;
                        symbols_Symbol[i].UsesOriginalColor = false;
                        symbols_Symbol[i].Color = Color.Gray;
                        symbols_Symbol[i].Size = 3;
                    }

                    desc.Symbols = symbols_Symbol;
                }
            }
            else
            {
                // No symbol column: palette symbol 0 becomes the shared default symbol, with
                // variable color at size 3.
                desc.DefaultSymbol = (RgSymbol)PaletteManager.GetManager().GetRgSymbol(0).Clone();
                desc.DefaultSymbol.UsesVariableColor = true;
                desc.DefaultSymbol.UsesOriginalColor = false;
                desc.DefaultSymbol.Size = 3;
            }
            #endregion
            #region intercolor
            //COLOR
            //fill the colorarrays if there is a columnkey can be found an is used by color
            if (desc.ColumnKey_Color != Int32.MinValue.ToString())
            {
                if (useCategoryFlags[order_Color])
                {
                    bool category_Changed = false;
                    desc.Values_Color = _MapLayer.GetCharacteristicValues(columnKeys[order_Color], GuiManager.RegioApplication.Settings.LimitOfCategories_3DSymbols, false, out category_Changed);
                    // Value-mode color gives one HLS-ramp color per distinct value; range mode
                    // below gives one RGB-ramp color per class.
                    desc.Colors = ColorCombinationPalette.GetDefaultColorRampColors(desc.Values_Color.Length, ColorRampType.CalcHls);
                }
                else
                {
                    //Ranges:

                    //immitate the calculation of ranges which is done internally by geomap during creation
                    //and save the values


                    //create a solid but "empty" object
                    Range[] range_Color = new Range[classCount];

                    for (int i = 0; i < range_Color.Length; i++)
                    {
                        range_Color[i] = new Range();
                    }

                    _MapLayer.CreateRanges(columnKeys[order_Color],
                        RangeCalcMode.FixedClasses,
                        RangeBoundsMode.UniqueValues,
                        range_Color);

                    // Range-mode color: the ranges computed for the color column are stored, and
                    // one ramp color per range follows.
                    desc.Ranges_Color = range_Color;

                    //SETTING COLORARRAYS
                    desc.Colors = ColorCombinationPalette.GetDefaultColorRampColors(desc.Ranges_Color.Length, ColorRampType.CalcRgb);
                }
            }
            else
            {

                // DefaultSymbol already exists if the symbol role had no column; otherwise a
                // default symbol is created here. Either way, with no color column the default
                // symbol is drawn red.
                if (desc.DefaultSymbol == null)
                {
                    desc.DefaultSymbol = SymeLor.GeoMarketing.Api.RgSymbol.CreateDefault();
                    desc.DefaultSymbol.UsesVariableColor = true;
                    desc.DefaultSymbol.UsesOriginalColor = false;
                    desc.DefaultSymbol.Size = 3;
                }
                desc.DefaultSymbol.Color = Color.Red;
            }
            #endregion
            #region intersize
            //SIZE
            //fill the sizearrays if there is a columnkey can be found an is used by size
            if (desc.ColumnKey_Size != Int32.MinValue.ToString())
            {
                if (useCategoryFlags[order_Size])
                {
                    bool category_Changed = false;
                    desc.Values_Size = _MapLayer.GetCharacteristicValues(columnKeys[order_Size], GuiManager.RegioApplication.Settings.LimitOfCategories_3DSymbols, false, out category_Changed);

                    //Size is an int ==> therefroe we need to calculate from a range of 3-5 our values
                    float[] sizes = new float[desc.Values_Size.Length];
                    for (int i = 0; i < sizes.Length; i++)
                    {
                        // Sizes spread evenly from 3 to 5. Five values give 3, 3.5, 4, 4.5 and 5,
                        // and a single value gives 3, which avoids dividing by zero.
                        sizes[i] = sizes.Length > 1 ? 3 + 2f / (sizes.Length - 1) * i : 3;
                    }

                    desc.Sizes = sizes;

                }
                else
                {
                    //Ranges:

                    //immitate the calculation of ranges which is done internally by geomap during creation
                    //and save the values


                    //create a solid but "empty" object
                    Range[] range_Size = new Range[classCount];
                    // Empty range slots for the size column, filled by CreateRanges like the
                    // symbol and color ranges.
                    for (int i = 0; i < range_Size.Length; i++)
                    {
                        range_Size[i] = new Range();
                    }

                    _MapLayer.CreateRanges(columnKeys[order_Size],
                        RangeCalcMode.FixedClasses,
                        RangeBoundsMode.UniqueValues,
                        range_Size);

                    desc.Ranges_Size = range_Size;

                    //SETTING COLORARRAYS
                    float[] sizes = new float[desc.Ranges_Size.Length];

                    for (int i = 0; i < desc.Ranges_Size.Length; i++)
                    {
                        // Same 3-to-5 spread per range class: for example, 4 classes give 3, 3.67,
                        // 4.33 and 5.
                        sizes[i] = sizes.Length > 1 ? 3 + 2f / (sizes.Length - 1) * i : 3;
                    }

                    desc.Sizes = sizes;
                }
            }
            else
            {
                if (desc.DefaultSymbol == null)
                {
                    desc.DefaultSymbol = SymeLor.GeoMarketing.Api.RgSymbol.CreateDefault();
                    desc.DefaultSymbol.UsesVariableColor = true;
                    desc.DefaultSymbol.UsesOriginalColor = false;
                }
                // No size column: the shared default symbol gets size 3, whether it came from the
                // symbol or the color path or was created just above.
                desc.DefaultSymbol.Size = 3;
            }
            #endregion
            #endregion

            // Applied without checking for a stored description, so each call replaces the 3D
            // portfolio with the freshly computed one. TiltAngle is left as it is.
            _MapLayer.Presentations.Symbol3DPortfolio.Initialize(desc);
            _MapLayer.Presentations.Symbol3DPortfolio.Activate();

            if (preview)
            {
                GuiComponentAccessor.Instance.RefreshLayout(_Map.Layout, new RECTANGLE[] { _Map.Rectangle });
            }
        }

        /// <summary>
        /// Applies pictograms. It reuses the stored entries whose columns still exist in the layer,
        /// or builds one pictogram per selected column when none survive.
        /// </summary>
        private void SetPictograms(bool preview)
        {
            // Requested by layer key only; the stored description can list columns from an earlier
            // setup.
            PictogramPresentationDescription desc =
                DialogManager.Instance.GetPictogramPresentationDescription(_MapLayer.Layer.Key);

            List<string> columnKeys = new List<string>();
            List<RgSymbol> symbols = new List<RgSymbol>();
            List<string> captions = new List<string>();

            //we have to check if the columns of the created layout definitely fit the ones of the maplayer
            //we do that by simple removing the ones which cant be found
            for (int i = 0; i < desc.ColumnKeys.Length; i++)
            {
                // Keeps only entries whose column still exists and copies the symbol and caption
                // at the same index, so the three arrays stay aligned. Symbols and
                // LegendPictogramCaptions must be at least as long as ColumnKeys.
                if (_MapLayer.Layer.Columns.Exist(desc.ColumnKeys[i]))
                {
                    columnKeys.Add(desc.ColumnKeys[i]);
                    symbols.Add(desc.Symbols[i]);
                    captions.Add(desc.LegendPictogramCaptions[i]);
                }
            }
            desc.ColumnKeys = columnKeys.ToArray();
            desc.Symbols = symbols.ToArray();
            desc.LegendPictogramCaptions = captions.ToArray();

            // Nothing survived: pictograms are rebuilt from the selection, one cloned default
            // symbol per column. Each gets its own HLS color, and the caption is the column name.
            if (desc.ColumnKeys.Length == 0)
            {
                int colArrayLength = _SelectedColumns.Length;
                desc.ColumnKeys = new string[colArrayLength];
                desc.Symbols = new RgSymbol[colArrayLength];
                desc.LegendPictogramCaptions = new string[colArrayLength];

                // Template symbol at size 3; each column gets a clone, so the colors set below
                // stay separate per entry.
                RgSymbol pictogramSymbol = RgSymbol.CreateDefault();
                pictogramSymbol.Size = 3;
                Color[] pictogramColors = ColorCombinationPalette.GetDefaultColorRampColors(colArrayLength, ColorRampType.CalcHls);
                for (int i = 0; i < colArrayLength; i++)
                {
                    desc.ColumnKeys[i] = _SelectedColumns[i].Key;
                    desc.Symbols[i] = (RgSymbol)pictogramSymbol.Clone();
                    desc.Symbols[i].UsesOriginalColor = false;
                    desc.Symbols[i].UsesVariableColor = true;
                    desc.Symbols[i].Color = pictogramColors[i];
                    desc.LegendPictogramCaptions[i] = _SelectedColumns[i].Name;
                }
            }

            _MapLayer.Presentations.Pictogram.Initialize(desc);
            _MapLayer.Presentations.Pictogram.Activate();

            if (preview)
            {
                GuiComponentAccessor.Instance.RefreshLayout(_Map.Layout, new RECTANGLE[] { _Map.Rectangle });
            }
        }

        /// <summary>
        /// Applies a red dot-density presentation on the first selected column, with object
        /// outlines and flat tilt.
        /// </summary>
        private void SetDotDensity(bool preview)
        {
            DotDensityPresentationDescription desc =
                DialogManager.Instance.GetDotDensityPresentationDescription(_MapLayer.Layer.Key, _SelectedColumns[0].Key);

            //Only set category ranges if they're not contained in the returned description
            if (desc.ColumnKey == Int32.MinValue.ToString())
            {
                desc.ColumnKey = _SelectedColumns[0].Key;
                desc.DotColor = Color.Red;
                desc.DotSize = 0.5f;
                desc.DrawObjectOutlines = true;
                // One dot stands for a hundredth of the column's maximum. For example, a maximum
                // of 5000 gives 50 units per dot; the value passes through decimal before it
                // becomes float.
                desc.UnitsPerDot = (float)(decimal)(_SelectedColumns[0].Maximum / 100);
                desc.UseDefaultLegendText = true;
            }

            _MapLayer.Presentations.DotDensity.Initialize(desc);
            _MapLayer.Presentations.DotDensity.Activate();

            // Resets tilt to 0, whether the description was reused or built.
            _Map.TiltAngle = 0;

            if (preview)
            {
                GuiComponentAccessor.Instance.RefreshLayout(_Map.Layout, new RECTANGLE[] { _Map.Rectangle });
            }
        }
        /// <summary>
        /// Applies a simple class shading on the first selected column, with flat tilt.
        /// </summary>
        private void SetSimple(bool preview)
        {
            SimplePresentationDescription desc =
                DialogManager.Instance.GetSimplePresentationDescription(_MapLayer.Layer.Key, _SelectedColumns[0].Key);

            //Only set category ranges if they're not contained in the returned description
            if (desc.ColumnKey == Int32.MinValue.ToString())
            {
                //this is a value based visu, therefore we have to calc the class count differently
                int classCount = GuiTools.GetPresentationClassCount(_MapLayer.Layer.ObjectCount);
                // Class count from GuiTools based on the layer's object count, the same helper
                // most range shadings here use.
                Range[] ranges = new Range[classCount];
                Color[] classColors = ColorCombinationPalette.GetDefaultColorRampColors(classCount, ColorRampType.CalcRgb);

                for (int i = 0; i < classColors.Length; i++)
                {
                    RgBrush brush = new RgBrush();
                    brush.Type = RegioBrushType.Solid;
                    brush.ForeColor = classColors[i];

                    RgSymbol symbol = new RgSymbol();
                    symbol.UsesOriginalColor = false;
                    symbol.Color = classColors[i];
                    symbol.Size = 3;

                    RgPen pen = new RgPen();
                    pen.Size = 0.6f;
                    pen.Color = classColors[i];

                    ranges[i] = new Range();
                    ranges[i].Brush = brush;
                    ranges[i].Pen = pen;
                    ranges[i].Symbol = symbol;
                }

                // Bounds are computed over the first selected column into the styled ranges, which
                // then go into the description.
                _MapLayer.Layer.CreateRanges(_SelectedColumns[0].Key, RangeCalcMode.FixedClasses, RangeBoundsMode.UniqueValues, ranges);

                desc.ColumnKey = _SelectedColumns[0].Key;
                desc.RangeBoundsMode = RangeBoundsMode.UniqueValues;
                desc.Ranges = ranges;
            }

            _MapLayer.Presentations.Simple.Initialize(desc);
            _MapLayer.Presentations.Simple.Activate();

            _Map.TiltAngle = 0;

            if (preview)
            {
                GuiComponentAccessor.Instance.RefreshLayout(_Map.Layout, new RECTANGLE[] { _Map.Rectangle });
            }
        }
        /// <summary>
        /// Applies the distance-to-assigned-location shading. Objects are matched to locations
        /// through the target and location columns, and the classes hold distances, not column
        /// values. LocationLayer must be set.
        /// </summary>
        private void SetDistToAssignedLoc(bool preview)
        {
            // The keys are passed in target-then-location order here; the default branch writes
            // them back into MatchColumnKey and LocationMatchColumnKey.
            DistanceToMatchedLocationPresentationDescription desc =
                DialogManager.Instance.GetDistanceToMatchedLocationPresentationDescription(_MapLayer.Layer.Key, _LocationLayer.Layer.Key, _LocationColumnKey, _TargetColumnKey);

            //Only set category ranges if they're not contained in the returned description
            if (desc.LocationLayerKey == "")
            {
                //first: no ranges -> create new range template
                //this is a value based visu, therefore we have to calc the class count differently
                int classCount = GuiTools.GetPresentationClassCount(_MapLayer.Layer.ObjectCount);
                // An empty LocationLayerKey on the returned description is treated as no stored
                // setup, so the defaults are built.
                Range[] ranges = new Range[classCount];
                Color[] classColors = ColorCombinationPalette.GetDefaultColorRampColors(classCount, ColorRampType.CalcRgb);

                for (int i = 0; i < classColors.Length; i++)
                {
                    RgBrush brush = new RgBrush();
                    brush.Type = RegioBrushType.Solid;
                    brush.ForeColor = classColors[i];

                    RgSymbol symbol = new RgSymbol();
                    symbol.UsesOriginalColor = false;
                    symbol.Color = classColors[i];
                    symbol.Size = 3;

                    RgPen pen = new RgPen();
                    pen.Size = 0.6f;
                    pen.Color = classColors[i];

                    ranges[i] = new Range();
                    ranges[i].Brush = brush;
                    ranges[i].Pen = pen;
                    ranges[i].Symbol = symbol;
                }

                //we need different values from the ranges in the case of distancevisus
                //because we calc distances instead of columnvalues

                CreateRangesResult intervalls =
                    _MapLayer.Presentations.DistanceToMatchedLocation.CreateRanges(
                    _LocationLayer.Layer.Key, _TargetColumnKey, _LocationColumnKey, _MapLayer.Application.Settings.DistanceDisplayUnits,
                    RangeCalcMode.FixedClasses, RangeBoundsMode.UniqueValues, ranges.Length);
                // Copies the computed distance bounds into the styled ranges by index. The result
                // was requested with ranges.Length classes and is read at the same indexes.
                for (int i = 0; i < ranges.Length; i++)
                {
                    ranges[i].LowValue = intervalls.LowValues[i];
                    ranges[i].HighValue = intervalls.HighValues[i];
                }

                desc.RangeBoundsMode = RangeBoundsMode.UniqueValues;
                // Distances use the application's display units, both in the range calculation and
                // in the description.
                desc.LengthUnits = _MapLayer.Application.Settings.DistanceDisplayUnits;
                desc.LocationLayerKey = _LocationLayer.Layer.Key;
                desc.LocationMatchColumnKey = _LocationColumnKey;
                desc.MatchColumnKey = _TargetColumnKey;
                desc.Ranges = ranges;
            }

            _MapLayer.Presentations.DistanceToMatchedLocation.Initialize(desc);
            _MapLayer.Presentations.DistanceToMatchedLocation.Activate();
            _Map.TiltAngle = 0;

            if (preview)
            {
                GuiComponentAccessor.Instance.RefreshLayout(_Map.Layout, new RECTANGLE[] { _Map.Rectangle });
            }
        }
        /// <summary>
        /// Applies the distance-to-nearest-location shading. No match columns are needed, only the
        /// location layer, which must be set.
        /// </summary>
        private void SetDistToNextLoc(bool preview)
        {
            // Only the two layer keys are passed; the default branch sets just the location layer
            // key, units and ranges.
            DistanceToNextLocationPresentationDescription desc =
                DialogManager.Instance.GetDistanceToNextLocationPresentationDescription(_MapLayer.Layer.Key, _LocationLayer.Layer.Key);

            //Only set category ranges if they're not contained in the returned description
            if (desc.LocationLayerKey == "")
            {
                //this is a value based visu, therefore we have to calc the class count differently
                int classCount = GuiTools.GetPresentationClassCount(_MapLayer.Layer.ObjectCount);
                Range[] ranges = new Range[classCount];
                Color[] classColors = ColorCombinationPalette.GetDefaultColorRampColors(classCount, ColorRampType.CalcRgb);

                for (int i = 0; i < classColors.Length; i++)
                {
                    RgBrush brush = new RgBrush();
                    brush.Type = RegioBrushType.Solid;
                    brush.ForeColor = classColors[i];

                    RgSymbol symbol = new RgSymbol();
                    symbol.UsesOriginalColor = false;
                    symbol.Color = classColors[i];
                    symbol.Size = 3;

                    RgPen pen = new RgPen();
                    pen.Size = 0.6f;
                    pen.Color = classColors[i];

                    ranges[i] = new Range();
                    ranges[i].Brush = brush;
                    ranges[i].Pen = pen;
                    ranges[i].Symbol = symbol;
                }

                //we need different values from the ranges in the case of distancevisus
                //because we calc distances instead of columnvalues

                CreateRangesResult intervalls =
                    _MapLayer.Presentations.DistanceToNextLocation.CreateRanges(
                    _LocationLayer.Layer.Key, _MapLayer.Application.Settings.DistanceDisplayUnits, RangeCalcMode.FixedClasses, RangeBoundsMode.UniqueValues, ranges.Length);
                // Copies the computed distance bounds into the styled ranges by index, as in the
                // other distance shadings.
                for (int i = 0; i < ranges.Length; i++)
                {
                    ranges[i].LowValue = intervalls.LowValues[i];
                    ranges[i].HighValue = intervalls.HighValues[i];
                }

                desc.RangeBoundsMode = RangeBoundsMode.UniqueValues;
                desc.LengthUnits = _MapLayer.Application.Settings.DistanceDisplayUnits;
                // Written last among the defaults; a stored description with a non-empty key skips
                // this whole block.
                desc.LocationLayerKey = _LocationLayer.Layer.Key;
                desc.Ranges = ranges;
            }

            _MapLayer.Presentations.DistanceToNextLocation.Initialize(desc);
            _MapLayer.Presentations.DistanceToNextLocation.Activate();
            _Map.TiltAngle = 0;

            if (preview)
            {
                GuiComponentAccessor.Instance.RefreshLayout(_Map.Layout, new RECTANGLE[] { _Map.Rectangle });
            }
        }

        /// <summary>
        /// Applies star lines colored by distance between matched objects and locations, and tilts
        /// the map to 30. LocationLayer must be set.
        /// </summary>
        private void SetStarDistances(bool preview)
        {


            // Same request shape as Flow and DistanceToAssignedLocation: both layer keys, then
            // location and target column keys.
            StarDistancesPresentationDescription desc =
                DialogManager.Instance.GetStarDistancesPresentationDescription(
                    _MapLayer.Layer.Key,
                    _LocationLayer.Layer.Key,
                    _LocationColumnKey,
                    _TargetColumnKey);

            //Only set category ranges if they're not contained in the returned description
            if (desc.LocationLayerKey == "")
            {
                //this is a value based visu, therefore we have to calc the class count differently
                int classCount = GuiTools.GetPresentationClassCount(_MapLayer.Layer.ObjectCount);
                Range[] ranges = new Range[classCount];
                Color[] classColors = ColorCombinationPalette.GetDefaultColorRampColors(classCount, ColorRampType.CalcRgb);

                for (int i = 0; i < classColors.Length; i++)
                {
                    RgBrush brush = new RgBrush();
                    brush.Type = RegioBrushType.Solid;
                    brush.ForeColor = classColors[i];

                    RgSymbol symbol = new RgSymbol();
                    symbol.UsesOriginalColor = false;
                    symbol.Color = classColors[i];
                    symbol.Size = 3;

                    RgPen pen = new RgPen();
                    pen.Size = 0.6f;
                    pen.Color = classColors[i];

                    ranges[i] = new Range();
                    ranges[i].Brush = brush;
                    ranges[i].Pen = pen;
                    ranges[i].Symbol = symbol;
                }

                //we need different values from the ranges in the case of distancevisus
                //because we calc distances instead of columnvalues

                CreateRangesResult intervalls =
                    _MapLayer.Presentations.StarDistances.CreateRanges(
                    _LocationLayer.Layer.Key, _TargetColumnKey, _LocationColumnKey, _MapLayer.Application.Settings.DistanceDisplayUnits,
                    RangeCalcMode.FixedClasses, RangeBoundsMode.UniqueValues, ranges.Length);
                // Copies the computed distance bounds by index into the styled ranges.
                for (int i = 0; i < ranges.Length; i++)
                {
                    ranges[i].LowValue = intervalls.LowValues[i];
                    ranges[i].HighValue = intervalls.HighValues[i];
                }

                desc.RangeBoundsMode = RangeBoundsMode.UniqueValues;
                desc.LengthUnits = _MapLayer.Application.Settings.DistanceDisplayUnits;
                desc.LocationLayerKey = _LocationLayer.Layer.Key;
                desc.GroupColumnKey = _TargetColumnKey;
                desc.LocationGroupColumnKey = _LocationColumnKey;
                // Default 3D height of 30 for distance stars; the value-based stars use 50.
                desc.Height3D = 30;
                desc.Ranges = ranges;
            }

            _MapLayer.Presentations.StarDistances.Initialize(desc);
            _MapLayer.Presentations.StarDistances.Activate();
            _Map.TiltAngle = 30;

            if (preview)
            {
                GuiComponentAccessor.Instance.RefreshLayout(_Map.Layout, new RECTANGLE[] { _Map.Rectangle });
            }
        }
        /// <summary>
        /// Applies star lines colored by target-column value, one pen per value, and tilts the map
        /// to 30. LocationLayer must be set.
        /// </summary>
        private void SetStarValues(bool preview)
        {
            StarCharacteristicsPresentationDescription desc =
                DialogManager.Instance.GetStarCharacteristicsPresentationDescription(
                    _MapLayer.Layer.Key,
                    _LocationLayer.Layer.Key,
                    _LocationColumnKey,
                    _TargetColumnKey);

            //Only set category ranges if they're not contained in the returned description
            if (desc.LocationLayerKey == "")
            {
                bool columnHasChanged = false;
                // Requests at most LimitOfCategories values of the target column. Each value gets
                // one HLS-ramp pen of width 0.6.
                desc.Values = _MapLayer.GetCharacteristicValues(_TargetColumnKey, GuiManager.RegioApplication.Settings.LimitOfCategories, false, out columnHasChanged);
                RgPen[] pens = new RgPen[desc.Values.Length];
                Color[] classColors = ColorCombinationPalette.GetDefaultColorRampColors(desc.Values.Length, ColorRampType.CalcHls);

                for (int i = 0; i < classColors.Length; i++)
                {
                    RgPen pen = new RgPen();
                    pen.Size = 0.6f;
                    pen.Color = classColors[i];
                    pens[i] = pen;
                }
                desc.GroupColumnKey = _TargetColumnKey;
                // Value stars default to a 3D height of 50, against 30 for distance stars.
                desc.Height3D = 50;
                desc.LocationGroupColumnKey = _LocationColumnKey;
                desc.LocationLayerKey = _LocationLayer.Layer.Key;
                desc.Pens = pens;
            }

            // Set for reused descriptions too, so the legend text is the default one in both
            // paths.
            desc.UseDefaultLegendText = true;
            _MapLayer.Presentations.StarCharacteristics.Initialize(desc);
            _MapLayer.Presentations.StarCharacteristics.Activate();
            _Map.TiltAngle = 30;

            if (preview)
            {
                GuiComponentAccessor.Instance.RefreshLayout(_Map.Layout, new RECTANGLE[] { _Map.Rectangle });
            }
        }
        /// <summary>
        /// Applies Rubini distance lines. Unlike the other location shadings it accepts a missing
        /// location layer and passes an empty key in its place.
        /// </summary>
        private void SetRubiniDistances(bool preview)
        {
            string locationLayerKey = "";
            // An absent location layer becomes an empty key, used in both the DialogManager
            // request and the range calculation.
            if (_LocationLayer != null)
            {
                locationLayerKey = _LocationLayer.Layer.Key;
            }


            RubiniDistancesPresentationDescription desc =
                DialogManager.Instance.GetRubiniDistancesPresentationDescription(
                    _MapLayer.Layer.Key,
                    locationLayerKey,
                    _LocationColumnKey,
                    _TargetColumnKey);

            //Only set category ranges if they're not contained in the returned description
            if (desc.LocationLayerKey == "")
            {
                //first: no ranges -> create new range template
                //this is a value based visu, therefore we have to calc the class count differently
                int classCount = GuiTools.GetPresentationClassCount(_MapLayer.Layer.ObjectCount);
                Range[] ranges = new Range[classCount];
                Color[] classColors = ColorCombinationPalette.GetDefaultColorRampColors(classCount, ColorRampType.CalcRgb);


                for (int i = 0; i < classColors.Length; i++)
                {
                    RgBrush brush = new RgBrush();
                    brush.Type = RegioBrushType.Solid;
                    brush.ForeColor = classColors[i];

                    RgSymbol symbol = new RgSymbol();
                    symbol.UsesOriginalColor = false;
                    symbol.Color = classColors[i];
                    symbol.Size = 3;

                    RgPen pen = new RgPen();
                    pen.Size = 0.6f;
                    pen.Color = classColors[i];

                    ranges[i] = new Range();
                    ranges[i].Brush = brush;
                    ranges[i].Pen = pen;
                    ranges[i].Symbol = symbol;
                }

                //we need different values from the ranges in the case of distancevisus
                //because we calc distances instead of columnvalues

                CreateRangesResult intervalls =
                    _MapLayer.Presentations.RubiniDistances.CreateRanges(
                    locationLayerKey, _TargetColumnKey, _LocationColumnKey, _MapLayer.Application.Settings.DistanceDisplayUnits,
                    RangeCalcMode.FixedClasses, RangeBoundsMode.UniqueValues, ranges.Length);
                for (int i = 0; i < ranges.Length; i++)
                {
                    ranges[i].LowValue = intervalls.LowValues[i];
                    ranges[i].HighValue = intervalls.HighValues[i];
                }

                desc.RangeBoundsMode = RangeBoundsMode.UniqueValues;
                desc.LengthUnits = _MapLayer.Application.Settings.DistanceDisplayUnits;
                // Mirrors the key chosen at the start: empty without a location layer, otherwise
                // the layer's key.
                if (_LocationLayer == null)
                {
                    desc.LocationLayerKey = "";
                }
                else
                {
                    desc.LocationLayerKey = _LocationLayer.Layer.Key;
                }

                desc.GroupColumnKey = _TargetColumnKey;
                desc.LocationGroupColumnKey = _LocationColumnKey;
                desc.Ranges = ranges;
            }

            _MapLayer.Presentations.RubiniDistances.Initialize(desc);
            _MapLayer.Presentations.RubiniDistances.Activate();
            _Map.TiltAngle = 0;

            if (preview)
            {
                GuiComponentAccessor.Instance.RefreshLayout(_Map.Layout, new RECTANGLE[] { _Map.Rectangle });
            }
        }

        /// <summary>
        /// Applies Rubini lines colored by value. On the Values endpoint it groups the first
        /// selected column with no location layer; otherwise it groups the target column, with the
        /// location layer if one is set.
        /// </summary>
        private void SetRubiniValues(bool preview)
        {
            RubiniCharacteristicsPresentationDescription desc;
            // The grouped column; it starts as the marker text and is replaced in both branches
            // below.
            string columnKey = Int32.MinValue.ToString();
            //special case entire layer
            if (_EndPoint == ShadingWizardEndPoints.Values)
            {
                // Values endpoint: an empty layer key and the marker text for the location column
                // are passed, and the first selected column is grouped.
                desc =
                    DialogManager.Instance.GetRubiniCharacteristicsPresentationDescription(
                        _MapLayer.Layer.Key,
                        "",
                        Int32.MinValue.ToString(),
                        _SelectedColumns[0].Key);
                columnKey = _SelectedColumns[0].Key;
            }
            else
            {
                string locationLayerKey = "";
                if (_LocationLayer != null)
                {
                    locationLayerKey = _LocationLayer.Layer.Key;
                }


                // Location endpoints: the target column is grouped, and the location layer key may
                // still be empty when none was chosen.
                desc =
                    DialogManager.Instance.GetRubiniCharacteristicsPresentationDescription(
                        _MapLayer.Layer.Key,
                        locationLayerKey,
                        _LocationColumnKey,
                        _TargetColumnKey);
                columnKey = _TargetColumnKey;

            }

            //Only set category ranges if they're not contained in the returned description
            if (desc.LocationLayerKey == "")
            {
                bool changed = false;
                // Requests at most LimitOfCategories values of the grouped column. One HLS-ramp
                // pen is then made per value.
                desc.Values = _MapLayer.GetCharacteristicValues(columnKey, GuiManager.RegioApplication.Settings.LimitOfCategories, false, out changed);

                RgPen[] pens = new RgPen[desc.Values.Length];
                Color[] classColors = ColorCombinationPalette.GetDefaultColorRampColors(desc.Values.Length, ColorRampType.CalcHls);

                for (int i = 0; i < classColors.Length; i++)
                {
                    RgPen pen = new RgPen();
                    pen.Size = 0.6f;
                    pen.Color = classColors[i];
                    pens[i] = pen;
                }
                desc.GroupColumnKey = columnKey;
                desc.LocationGroupColumnKey = _LocationColumnKey;
                //here we do not have any location-layer at all and need to reset the value
                if (_EndPoint == ShadingWizardEndPoints.Values)
                {
                    // The Values endpoint has no location layer, so the key is reset to empty even
                    // if one is set on the handler.
                    desc.LocationLayerKey = "";
                }
                else
                {
                    if (_LocationLayer == null)
                    {
                        desc.LocationLayerKey = "";
                    }
                    else
                    {
                        desc.LocationLayerKey = _LocationLayer.Layer.Key;
                    }
                }
                desc.Pens = pens;
            }

            // Set for reused descriptions too.
            desc.UseDefaultLegendText = true;

            _MapLayer.Presentations.RubiniCharacteristics.Initialize(desc);
            _MapLayer.Presentations.RubiniCharacteristics.Activate();

            _Map.TiltAngle = 0;

            if (preview)
            {
                GuiComponentAccessor.Instance.RefreshLayout(_Map.Layout, new RECTANGLE[] { _Map.Rectangle });
            }
        }
        /// <summary>
        /// Applies a shading with one class per distinct value of the first selected column, each
        /// value getting its own HLS color for fill, outline and symbol.
        /// </summary>
        private void SetCharacteristicValues(bool preview)
        {
            // Looks the first selected column up in the layer again and passes null to
            // DialogManager when it no longer exists there.
            Column column = _MapLayer.Layer.Columns.Exist(_SelectedColumns[0].Key) ?
                            _MapLayer.Layer.Columns[_SelectedColumns[0].Key] :
                            null;

            CharacteristicsPresentationDescription desc =
                DialogManager.Instance.GetCharacteristicsPresentationDescription(column);

            //Only set category ranges if they're not contained in the returned description
            if (desc.ColumnKey == Int32.MinValue.ToString())
            {
                bool valuesChanged = false;
                // At most LimitOfCategories values are requested, with false as the third
                // argument; the out flag is not read afterwards.
                desc.Values = (
                    _MapLayer.GetCharacteristicValues(_SelectedColumns[0].Key, GuiManager.RegioApplication.Settings.LimitOfCategories, false, out valuesChanged));

                RgBrush[] brushes = new RgBrush[desc.Values.Length];
                RgSymbol[] symbols = new RgSymbol[desc.Values.Length];
                RgPen[] pens = new RgPen[desc.Values.Length];

                // One color per value. For example, 4 values give 4 HLS colors and 4 matching
                // brush, pen and symbol sets, stored in parallel arrays.
                Color[] brushColors = ColorCombinationPalette.GetDefaultColorRampColors(desc.Values.Length, ColorRampType.CalcHls);

                for (int i = 0; i < brushColors.Length; i++)
                {
                    RgBrush brush = new RgBrush();
                    brush.Type = RegioBrushType.Solid;
                    brush.ForeColor = brushColors[i];

                    RgSymbol symbol = new RgSymbol();
                    symbol.UsesOriginalColor = false;
                    symbol.Color = brushColors[i];
                    symbol.Size = 3;

                    RgPen pen = new RgPen();
                    pen.Size = 0.6F;
                    pen.Color = brushColors[i];

                    brushes[i] = brush;
                    pens[i] = pen;
                    symbols[i] = symbol;
                }

                desc.ColumnKey = _SelectedColumns[0].Key;
                desc.Brushes = brushes;
                desc.Pens = pens;
                desc.Symbols = symbols;
                desc.UseDefaultLegendText = true;

            }

            _MapLayer.Presentations.Characteristics.Initialize(desc);
            _MapLayer.Presentations.Characteristics.Activate();

            _Map.TiltAngle = 0;

            if (preview)
            {
                GuiComponentAccessor.Instance.RefreshLayout(_Map.Layout, new RECTANGLE[] { _Map.Rectangle });
            }
        }
        /// <summary>
        /// Applies a symbol portfolio that crosses two selected columns in a 2×2 grid of fixed
        /// colors. The selection needs at least two columns.
        /// </summary>
        private void SetSymbolPortfolio(bool preview)
        {
            // A returned xColumnKey other than the marker text means the stored two-column setup
            // is used unchanged.
            PortfolioPresentationDescription desc =
                DialogManager.Instance.GetSymbolPortfolioPresentationDescription(_MapLayer.Layer.Key, _SelectedColumns[0].Key, _SelectedColumns[1].Key);

            //Only set category ranges if they're not contained in the returned description
            if (desc.xColumnKey == Int32.MinValue.ToString())
            {
                // Two ranges per axis split each column into two fixed classes, which gives the
                // four cells of the grid.
                Range[] xRanges = new Range[2];
                xRanges[0] = new Range(0, 0);
                xRanges[1] = new Range(0, 0);
                Range[] yRanges = new Range[2];
                yRanges[0] = new Range(0, 0);
                yRanges[1] = new Range(0, 0);

                decimal[] xLowValues = new decimal[2];
                decimal[] yLowValues = new decimal[2];
                decimal[] xHighValues = new decimal[2];
                decimal[] yHighValues = new decimal[2];

                // Each column's bounds come from the layer's CreateRanges; only their low and high
                // values are copied into the description.
                _MapLayer.Layer.CreateRanges(_SelectedColumns[0].Key, RangeCalcMode.FixedClasses, RangeBoundsMode.UniqueValues, xRanges);
                _MapLayer.Layer.CreateRanges(_SelectedColumns[1].Key, RangeCalcMode.FixedClasses, RangeBoundsMode.UniqueValues, yRanges);
                xLowValues[0] = xRanges[0].LowValue;
                xLowValues[1] = xRanges[1].LowValue;
                yLowValues[0] = yRanges[0].LowValue;
                yLowValues[1] = yRanges[1].LowValue;
                xHighValues[0] = xRanges[0].HighValue;
                xHighValues[1] = xRanges[1].HighValue;
                yHighValues[0] = yRanges[0].HighValue;
                yHighValues[1] = yRanges[1].HighValue;

                RgBrush[,] brushes = new RgBrush[2, 2];
                RgSymbol[,] symbols = new RgSymbol[2, 2];
                RgPen[,] pens = new RgPen[2, 2];

                // The four cell colors are fixed and indexed [i, j], the same way as the brush,
                // symbol and pen arrays filled below.
                Color[,] portfolioColors =
                    new Color[,]
                {
                    {Color.FromArgb(255, 255, 0), Color.FromArgb(255, 0, 0)},
                    {Color.FromArgb(0, 50, 255), Color.FromArgb(20, 125, 10)}
                };
                for (int i = 0; i < 2; i++)
                {
                    for (int j = 0; j < 2; j++)
                    {
                        brushes[i, j] = new RgBrush();
                        brushes[i, j].Type = RegioBrushType.Solid;
                        brushes[i, j].ForeColor = portfolioColors[i, j];

                        symbols[i, j] = new RgSymbol();
                        symbols[i, j].UsesOriginalColor = false;
                        symbols[i, j].Color = portfolioColors[i, j];
                        symbols[i, j].Size = 3;

                        pens[i, j] = new RgPen();
                        pens[i, j].Size = 0.6f;
                        pens[i, j].Color = portfolioColors[i, j];
                    }
                }
                desc.xColumnKey = _SelectedColumns[0].Key;
                desc.yColumnKey = _SelectedColumns[1].Key;
                desc.xLowValues = xLowValues;
                desc.yLowValues = yLowValues;
                desc.xHighValues = xHighValues;
                desc.yHighValues = yHighValues;
                desc.Brushes = brushes;
                desc.Pens = pens;
                desc.Symbols = symbols;
                desc.UseIndividualLineWidths = true;
                // Object outlines are switched on here. SetPortfolio builds the same grid without
                // setting this.
                desc.DrawObjectOutlines = true;
            }

            _MapLayer.Presentations.SymbolPortfolio.Initialize(desc);
            _MapLayer.Presentations.SymbolPortfolio.Activate();

            _Map.TiltAngle = 0;

            if (preview)
            {
                GuiComponentAccessor.Instance.RefreshLayout(_Map.Layout, new RECTANGLE[] { _Map.Rectangle });
            }
        }
        /// <summary>
        /// Applies the area portfolio with the same 2×2 class grid and colors as
        /// SetSymbolPortfolio. The selection needs at least two columns.
        /// </summary>
        private void SetPortfolio(bool preview)
        {
            PortfolioPresentationDescription desc =
                DialogManager.Instance.GetPortfolioPresentationDescription(_MapLayer.Layer.Key, _SelectedColumns[0].Key, _SelectedColumns[1].Key);

            //Only set category ranges if they're not contained in the returned description
            if (desc.xColumnKey == Int32.MinValue.ToString())
            {
                Range[] xRanges = new Range[2];
                xRanges[0] = new Range(0, 0);
                xRanges[1] = new Range(0, 0);
                Range[] yRanges = new Range[2];
                yRanges[0] = new Range(0, 0);
                yRanges[1] = new Range(0, 0);

                decimal[] xLowValues = new decimal[2];
                decimal[] yLowValues = new decimal[2];
                decimal[] xHighValues = new decimal[2];
                decimal[] yHighValues = new decimal[2];

                _MapLayer.Layer.CreateRanges(_SelectedColumns[0].Key, RangeCalcMode.FixedClasses, RangeBoundsMode.UniqueValues, xRanges);
                _MapLayer.Layer.CreateRanges(_SelectedColumns[1].Key, RangeCalcMode.FixedClasses, RangeBoundsMode.UniqueValues, yRanges);
                xLowValues[0] = xRanges[0].LowValue;
                xLowValues[1] = xRanges[1].LowValue;
                yLowValues[0] = yRanges[0].LowValue;
                yLowValues[1] = yRanges[1].LowValue;
                xHighValues[0] = xRanges[0].HighValue;
                xHighValues[1] = xRanges[1].HighValue;
                yHighValues[0] = yRanges[0].HighValue;
                yHighValues[1] = yRanges[1].HighValue;

                RgBrush[,] brushes = new RgBrush[2, 2];
                RgSymbol[,] symbols = new RgSymbol[2, 2];
                RgPen[,] pens = new RgPen[2, 2];

                Color[,] portfolioColors =
                    new Color[,]
                {
                    {Color.FromArgb(255, 255, 0), Color.FromArgb(255, 0, 0)},
                    {Color.FromArgb(0, 50, 255), Color.FromArgb(20, 125, 10)}
                };
                for (int i = 0; i < 2; i++)
                {
                    for (int j = 0; j < 2; j++)
                    {
                        brushes[i, j] = new RgBrush();
                        brushes[i, j].Type = RegioBrushType.Solid;
                        brushes[i, j].ForeColor = portfolioColors[i, j];

                        symbols[i, j] = new RgSymbol();
                        symbols[i, j].UsesOriginalColor = false;
                        symbols[i, j].Color = portfolioColors[i, j];
                        symbols[i, j].Size = 3;

                        pens[i, j] = new RgPen();
                        pens[i, j].Size = 0.6f;
                        pens[i, j].Color = portfolioColors[i, j];
                    }
                }
                desc.xColumnKey = _SelectedColumns[0].Key;
                desc.yColumnKey = _SelectedColumns[1].Key;
                desc.xLowValues = xLowValues;
                desc.yLowValues = yLowValues;
                desc.xHighValues = xHighValues;
                desc.yHighValues = yHighValues;
                desc.Brushes = brushes;
                desc.Pens = pens;
                desc.Symbols = symbols;
                // The rest of the setup is the same as in SetSymbolPortfolio, except that
                // DrawObjectOutlines is not set.
                desc.UseIndividualLineWidths = true;
            }

            _MapLayer.Presentations.Portfolio.Initialize(desc);
            _MapLayer.Presentations.Portfolio.Activate();

            _Map.TiltAngle = 0;

            if (preview)
            {
                GuiComponentAccessor.Instance.RefreshLayout(_Map.Layout, new RECTANGLE[] { _Map.Rectangle });
            }
        }
        /// <summary>
        /// Applies a raster grid shading on the first selected column, with classes computed over
        /// the grid cells rather than the raw column, and tilts the map to 30.
        /// </summary>
        private void SetGrid(bool preview)
        {
            GridPresentationDescription desc =
                DialogManager.Instance.GetGridPresentationDescription(_MapLayer.Layer.Key, _SelectedColumns[0].Key);

            //Only set category ranges if they're not contained in the returned description
            if (desc.ColumnKey == Int32.MinValue.ToString())
            {
                // The Absolute endpoint always sums cell values. Other endpoints choose the mode
                // by layer type below.
                if (_EndPoint == ShadingWizardEndPoints.Absolute)
                {
                    desc.CalcMode = GridCalcMode.Sum;
                }
                else
                {
                    // For relative values, point layers are interpolated and polygon layers
                    // give the value at the cell centre; other layer types sum.
                    if (_MapLayer.Layer.Type == LayerType.Point)
                    {
                        desc.CalcMode = GridCalcMode.UniqueCount;
                    }
                    else if (_MapLayer.Layer.Type == LayerType.Geographical)
                    {
                        desc.CalcMode = GridCalcMode.Average;
                    }
                    else
                    {
                        desc.CalcMode = GridCalcMode.Sum;
                    }
                }

                desc.ColumnKey = _SelectedColumns[0].Key;
                desc.DrawEmptyCells = false;
                desc.DrawOutlines = false;
                // Fixed defaults: 250 by 250 cells, height 30 and smoothing 10. Empty cells and
                // outlines are not drawn.
                desc.GridSize = new Size(250, 250);
                desc.Height = 30;
                desc.RangeBoundsMode = RangeBoundsMode.UniqueValues;
                desc.Smoothing = 10;
                desc.LegendColumns = 1;
                desc.UseDefaultLegendText = true;

                int classCount = GuiTools.GetPresentationClassCount(_MapLayer.Layer.ObjectCount);
                desc.Ranges = new Range[classCount];
                Color[] classColors = ColorCombinationPalette.GetDefaultColorRampColors(classCount, ColorRampType.CalcRgb);

                for (int i = 0; i < classColors.Length; i++)
                {
                    RgBrush brush = new RgBrush();
                    brush.Type = RegioBrushType.Solid;
                    brush.ForeColor = classColors[i];

                    RgSymbol symbol = new RgSymbol();
                    symbol.UsesOriginalColor = false;
                    symbol.Color = classColors[i];
                    symbol.Size = 3;

                    RgPen pen = new RgPen();
                    pen.Size = 0.6f;
                    pen.Color = classColors[i];

                    desc.Ranges[i] = new Range();
                    desc.Ranges[i].Brush = brush;
                    desc.Ranges[i].Pen = pen;
                    desc.Ranges[i].Symbol = symbol;
                }

                // Grid bounds depend on cell size, calculation mode and smoothing, so the grid
                // presentation computes them. Smoothing is cast to int for the call, and the
                // bounds are copied into the styled ranges by index.
                CreateRangesResult intervalls =
                    _MapLayer.Presentations.Grid.CreateRanges(desc.GridSize, desc.ColumnKey, desc.CalcMode, (int)desc.Smoothing,
                    RangeCalcMode.FixedClasses, desc.RangeBoundsMode, desc.Ranges.Length);
                for (int i = 0; i < desc.Ranges.Length; i++)
                {
                    desc.Ranges[i].LowValue = intervalls.LowValues[i];
                    desc.Ranges[i].HighValue = intervalls.HighValues[i];
                }
            }

            _MapLayer.Presentations.Grid.Initialize(desc);
            _MapLayer.Presentations.Grid.Activate();

            // The tilt is applied whether the description was reused or built.
            _Map.TiltAngle = 30;

            if (preview)
            {
                GuiComponentAccessor.Instance.RefreshLayout(_Map.Layout, new RECTANGLE[] { _Map.Rectangle });
            }
        }
        /// <summary>
        /// Builds a ring chart over all selected columns from scratch, with no stored description,
        /// and keeps the map flat.
        /// </summary>
        private void SetDiagramMultiple(bool preview)
        {
            ChartPresentationDescription desc = ChartPresentationDescription.CreateDefault();

            #region chartdefaults

            desc.ChartDescriptions = new ChartDescription[1];
            desc.ChartDescriptions[0] = ChartDescription.CreateDefault();

            // A single chart description holds every selected column as one ring.
            desc.ChartDescriptions[0].Type = ChartType.Ring2D;
            desc.ChartDescriptions[0].ColumnKeys = new string[_SelectedColumns.Length];
            for (int i = 0; i < _SelectedColumns.Length; i++)
            {
                desc.ChartDescriptions[0].ColumnKeys[i] = _SelectedColumns[i].Key;
            }
            desc.ChartDescriptions[0].Brushes = new RgBrush[_SelectedColumns.Length];

            // One RGB-ramp color per column. For example, 3 columns give 3 brushes in selection
            // order.
            Color[] doughnutColors = ColorCombinationPalette.GetDefaultColorRampColors(_SelectedColumns.Length, ColorRampType.CalcRgb);


            for (int i = 0; i < _SelectedColumns.Length; i++)
            {
                desc.ChartDescriptions[0].Brushes[i] = new RgBrush(doughnutColors[i]);
            }

            // Charts are compared globally, so sizes relate to all objects rather than to each
            // object alone.
            desc.ChartDescriptions[0].CompareType = ChartCompareType.Global;
            desc.ChartDescriptions[0].DrawBase = true;
            desc.ChartDescriptions[0].DrawYAxis = false;
            // Chart size is capped at 8.
            desc.ChartDescriptions[0].MaximumChartSize = 8;
            desc.DrawObjectOutlines = true;
            desc.UseDefaultLegendItemStrings = true;

            #endregion

            _MapLayer.Presentations.Charts.Initialize(desc);
            _MapLayer.Presentations.Charts.Activate();

            _Map.TiltAngle = 0;

            if (preview)
            {
                GuiComponentAccessor.Instance.RefreshLayout(_Map.Layout, new RECTANGLE[] { _Map.Rectangle });
            }
        }
        /// <summary>
        /// Builds a stacked chart of the first selected column from scratch, in green with a
        /// default symbol, and keeps the map flat.
        /// </summary>
        private void SetDiagramRelative(bool preview)
        {
            ChartPresentationDescription desc = ChartPresentationDescription.CreateDefault();

            #region chartdefaults

            desc.ChartDescriptions = new ChartDescription[1];
            desc.ChartDescriptions[0] = ChartDescription.CreateDefault();

            // A single column is stacked with its base drawn; the absolute chart leaves the base
            // off.
            desc.ChartDescriptions[0].Type = ChartType.Stack2D;
            desc.ChartDescriptions[0].ColumnKeys = new string[] { _SelectedColumns[0].Key };
            desc.ChartDescriptions[0].Brushes = new RgBrush[] { new RgBrush(Color.Green) };
            // Only the relative chart sets a symbol array; the other two chart builders leave it
            // at the default.
            desc.ChartDescriptions[0].Symbols = new RgSymbol[] { RgSymbol.CreateDefault() };

            desc.ChartDescriptions[0].CompareType = ChartCompareType.Global;
            desc.ChartDescriptions[0].DrawBase = true;
            desc.DrawObjectOutlines = true;
            desc.ChartDescriptions[0].DrawYAxis = false;
            desc.UseDefaultLegendItemStrings = true;
            desc.ChartDescriptions[0].MaximumChartSize = 8;

            #endregion

            _MapLayer.Presentations.Charts.Initialize(desc);
            _MapLayer.Presentations.Charts.Activate();

            _Map.TiltAngle = 0;

            if (preview)
            {
                GuiComponentAccessor.Instance.RefreshLayout(_Map.Layout, new RECTANGLE[] { _Map.Rectangle });
            }
        }
        /// <summary>
        /// Builds a single-column chart from scratch and picks pie or bars from the first selected
        /// column's value span. The map stays flat.
        /// </summary>
        private void SetDiagramAbsolute(bool preview)
        {
            ChartPresentationDescription desc = ChartPresentationDescription.CreateDefault();

            #region chartdefaults

            desc.ChartDescriptions = new ChartDescription[1];
            desc.ChartDescriptions[0] = ChartDescription.CreateDefault();



            // Columns that span more than three orders of magnitude use a pie so small
            // values stay visible: a minimum of 0 with a maximum above 1000, or a max/min ratio
            // above 1000. For example 2 to 3000 gives 1500 and is logarithmic; 10 to 5000 gives
            // 500 and uses plain columns.
            if ((_SelectedColumns[0].Minimum == 0 && _SelectedColumns[0].Maximum > 1000) ||
                (_SelectedColumns[0].Minimum != 0 && Math.Abs(_SelectedColumns[0].Maximum / _SelectedColumns[0].Minimum) > 1000))
            {
                // A zero minimum is tested on its own, so the ratio never divides by zero. For
                // example, minimum 0 and maximum 800 gives Bars2D.
                desc.ChartDescriptions[0].Type = ChartType.Pie2D;
            }
            else
            {
                desc.ChartDescriptions[0].Type = ChartType.Bars2D;
            }


            desc.ChartDescriptions[0].ColumnKeys = new string[] { _SelectedColumns[0].Key };
            desc.ChartDescriptions[0].Brushes = new RgBrush[] { new RgBrush(Color.Green) };

            desc.ChartDescriptions[0].CompareType = ChartCompareType.Global;
            // The base is off for absolute charts; relative charts draw it.
            desc.ChartDescriptions[0].DrawBase = false;
            desc.DrawObjectOutlines = true;
            desc.ChartDescriptions[0].DrawYAxis = false;
            desc.UseDefaultLegendItemStrings = true;
            desc.ChartDescriptions[0].MaximumChartSize = 8;

            #endregion

            _MapLayer.Presentations.Charts.Initialize(desc);
            _MapLayer.Presentations.Charts.Activate();
            _Map.TiltAngle = 0;

            if (preview)
            {
                GuiComponentAccessor.Instance.RefreshLayout(_Map.Layout, new RECTANGLE[] { _Map.Rectangle });
            }
        }
        /// <summary>
        /// Applies a class symbol shading on the first selected column, with symbols growing by
        /// class.
        /// </summary>
        private void SetSymbol(bool preview)
        {
            SimplePresentationDescription desc =
                DialogManager.Instance.GetSymbolPresentationDescription(_MapLayer.Layer.Key, _SelectedColumns[0].Key);

            //Only set category ranges if they're not contained in the returned description
            if (desc.ColumnKey == Int32.MinValue.ToString())
            {
                //this is a value based visu, therefore we have to calc the class count differently
                int classCount = GuiTools.GetPresentationClassCount(_MapLayer.Layer.ObjectCount);
                Range[] ranges = new Range[classCount];
                Color[] classColors = ColorCombinationPalette.GetDefaultColorRampColors(classCount, ColorRampType.CalcRgb);

                for (int i = 0; i < classColors.Length; i++)
                {
                    RgBrush brush = new RgBrush();
                    brush.Type = RegioBrushType.Solid;
                    brush.ForeColor = classColors[i];

                    RgSymbol symbol = new RgSymbol();
                    symbol.UsesOriginalColor = false;
                    symbol.Color = classColors[i];
                    // Symbols grow by 0.25 per class from 1.5. For example, 6 classes give sizes
                    // 1.5, 1.75, 2, 2.25, 2.5 and 2.75.
                    symbol.Size = 1.5f + 0.25f * i;

                    RgPen pen = new RgPen();
                    pen.Size = 0.6f;
                    pen.Color = classColors[i];

                    ranges[i] = new Range();
                    ranges[i].Brush = brush;
                    ranges[i].Pen = pen;
                    ranges[i].Symbol = symbol;
                }

                _MapLayer.Layer.CreateRanges(_SelectedColumns[0].Key, RangeCalcMode.FixedClasses, RangeBoundsMode.UniqueValues, ranges);
                desc.ColumnKey = _SelectedColumns[0].Key;
                desc.RangeBoundsMode = RangeBoundsMode.UniqueValues;
                desc.Ranges = ranges;
                desc.DrawObjectOutlines = true;
            }

            _MapLayer.Presentations.Symbol.Initialize(desc);
            _MapLayer.Presentations.Symbol.Activate();

            _Map.TiltAngle = 0;

            if (preview)
            {
                GuiComponentAccessor.Instance.RefreshLayout(_Map.Layout, new RECTANGLE[] { _Map.Rectangle });
            }
        }
        /// <summary>
        /// Applies matched radial classes. Objects are matched to locations through the target and
        /// location columns, with five fixed bands. LocationLayer and at least one selected column
        /// are required.
        /// </summary>
        private void SetRegRadial(bool preview)
        {
            // The target key is passed before the location key here, and the first selected column
            // is passed last.
            MatchedRadialPresentationDescription desc =
                DialogManager.Instance.GetMatchedRadialPresentationDescription(_MapLayer.Layer.Key, _LocationLayer.Layer.Key, _TargetColumnKey, _LocationColumnKey, _SelectedColumns[0].Key);

            //Only set category ranges if they're not contained in the returned description
            if (desc.ColumnKey == Int32.MinValue.ToString())
            {
                //definitly only a 5 class visu as we have fixxed intervalls from 0-20|20-40|40-60|60-80|80-100
                Range[] ranges = new Range[5];
                Color[] classColors = ColorCombinationPalette.GetDefaultColorRampColors(5, ColorRampType.CalcRgb);

                for (int i = 0; i < classColors.Length; i++)
                {
                    RgBrush brush = new RgBrush();
                    brush.Type = RegioBrushType.Solid;
                    brush.ForeColor = classColors[i];

                    RgSymbol symbol = new RgSymbol();
                    symbol.UsesOriginalColor = false;
                    symbol.Color = classColors[i];
                    symbol.Size = 3;

                    RgPen pen = new RgPen();
                    pen.Size = 0.6f;
                    pen.Color = classColors[i];

                    ranges[i] = new Range();
                    ranges[i].Brush = brush;
                    ranges[i].Pen = pen;
                    ranges[i].Symbol = symbol;
                }

                // Bounds are set by hand, so unlike most range shadings no CreateRanges call is
                // made.
                ranges[0].LowValue = 0;
                ranges[0].HighValue = 20;
                ranges[1].LowValue = 20;
                ranges[1].HighValue = 40;
                ranges[2].LowValue = 40;
                ranges[2].HighValue = 60;
                ranges[3].LowValue = 60;
                ranges[3].HighValue = 80;
                ranges[4].LowValue = 80;
                ranges[4].HighValue = 100;

                desc.ColumnKey = _SelectedColumns[0].Key;
                desc.RangeBoundsMode = RangeBoundsMode.UniqueValues;
                desc.Ranges = ranges;
                // The matched variant also stores both match columns; SetRadial stores only the
                // location layer.
                desc.LocationLayerKey = _LocationLayer.Layer.Key;
                desc.LocationMatchColumnKey = _LocationColumnKey;
                desc.MatchColumnKey = _TargetColumnKey;
            }

            _MapLayer.Presentations.MatchedRadial.Initialize(desc);
            _MapLayer.Presentations.MatchedRadial.Activate();
            _Map.TiltAngle = 0;

            if (preview)
            {
                GuiComponentAccessor.Instance.RefreshLayout(_Map.Layout, new RECTANGLE[] { _Map.Rectangle });
            }
        }
        /// <summary>
        /// Applies radial classes around the location layer with the same five fixed bands, without
        /// column matching.
        /// </summary>
        private void SetRadial(bool preview)
        {
            RadialPresentationDescription desc =
                DialogManager.Instance.GetRadialPresentationDescription(_MapLayer.Layer.Key, _LocationLayer.Layer.Key, _SelectedColumns[0].Key);

            //Only set category ranges if they're not contained in the returned description
            if (desc.ColumnKey == Int32.MinValue.ToString())
            {
                //definitly only a 5 class visu as we have fixxed intervalls from 0-20|20-40|40-60|60-80|80-100
                Range[] ranges = new Range[5];
                Color[] classColors = ColorCombinationPalette.GetDefaultColorRampColors(5, ColorRampType.CalcRgb);

                for (int i = 0; i < classColors.Length; i++)
                {
                    RgBrush brush = new RgBrush();
                    brush.Type = RegioBrushType.Solid;
                    brush.ForeColor = classColors[i];

                    RgSymbol symbol = new RgSymbol();
                    symbol.UsesOriginalColor = false;
                    symbol.Color = classColors[i];
                    symbol.Size = 3;

                    RgPen pen = new RgPen();
                    pen.Size = 0.6f;
                    pen.Color = classColors[i];

                    ranges[i] = new Range();
                    ranges[i].Brush = brush;
                    ranges[i].Pen = pen;
                    ranges[i].Symbol = symbol;
                }

                // Hand-set bounds as in SetRegRadial; no range calculation is needed.
                ranges[0].LowValue = 0;
                ranges[0].HighValue = 20;
                ranges[1].LowValue = 20;
                ranges[1].HighValue = 40;
                ranges[2].LowValue = 40;
                ranges[2].HighValue = 60;
                ranges[3].LowValue = 60;
                ranges[3].HighValue = 80;
                ranges[4].LowValue = 80;
                ranges[4].HighValue = 100;

                desc.ColumnKey = _SelectedColumns[0].Key;
                desc.RangeBoundsMode = RangeBoundsMode.UniqueValues;
                desc.Ranges = ranges;
                // Only the location layer key is stored; no match columns are involved.
                desc.LocationLayerKey = _LocationLayer.Layer.Key;
            }

            _MapLayer.Presentations.Radial.Initialize(desc);
            _MapLayer.Presentations.Radial.Activate();
            _Map.TiltAngle = 0;

            if (preview)
            {
                GuiComponentAccessor.Instance.RefreshLayout(_Map.Layout, new RECTANGLE[] { _Map.Rectangle });
            }
        }
        /// <summary>
        /// Applies ABC classes limited by a grouping column. The three fixed bands are built when
        /// no stored description exists, and the method then searches for a grouping column with
        /// categories.
        /// </summary>
        private void SetRegAbc(bool preview)
        {
            AbcLimitedPresentationDescription desc = DialogManager.Instance.GetAbcLimitedPresentationDescription(_MapLayer.Layer.Key, _SelectedColumns[0].Key);

            //Only set category ranges if they're not contained in the returned description
            if (desc.ColumnKey == Int32.MinValue.ToString())
            {
                //definitly only a three class visu as we have fixxed intervalls from |0-25|25-50|50-100|
                Range[] ranges = new Range[3];
                Color[] classColors = ColorCombinationPalette.GetDefaultColorRampColors(3, ColorRampType.CalcRgb);

                for (int i = 0; i < 3; i++)
                {
                    RgBrush brush = new RgBrush();
                    brush.Type = RegioBrushType.Solid;
                    brush.ForeColor = classColors[i];

                    RgSymbol symbol = new RgSymbol();
                    symbol.UsesOriginalColor = false;
                    symbol.Color = classColors[i];
                    symbol.Size = 3;

                    RgPen pen = new RgPen();
                    pen.Size = 0.6f;
                    pen.Color = classColors[i];

                    ranges[i] = new Range();
                    ranges[i].Brush = brush;
                    ranges[i].Pen = pen;
                    ranges[i].Symbol = symbol;
                }

                // Fixed bounds set by hand; no CreateRanges call is made.
                ranges[0].LowValue = 0;
                ranges[0].HighValue = 25;
                ranges[1].LowValue = 25;
                ranges[1].HighValue = 50;
                ranges[2].LowValue = 50;
                ranges[2].HighValue = 100;

                desc.ColumnKey = _SelectedColumns[0].Key;
                desc.RangeBoundsMode = RangeBoundsMode.UniqueValues;
                desc.Ranges = ranges;

                //now lookup a valid grouping column we can use
                bool valuesChanged = false;
                // Records whether any column passed the grouping test, so the fallback below runs
                // only when none did.
                bool found = false;
                object[] _tmpVals;

                //try the owner first, so the obvious case is covered first
                _tmpVals = _MapLayer.GetCharacteristicValues(_MapLayer.Layer.OwnerColumn.Key, GuiManager.RegioApplication.Settings.LimitOfCategories, true, out valuesChanged);
                // The owner column qualifies when it has at least two values and an unset flag,
                // the same rule as HasCategory.
                if (_tmpVals.Length > 1 && !valuesChanged)
                {
                    desc.LimitColumnKey = _MapLayer.Layer.OwnerColumn.Key;
                    found = true;
                }
                else
                {
                    //if it wasnt the owner then search for any other column of the layer fullfilling our conditions
                    for (int i = 0; i < _MapLayer.Layer.Columns.Count; i++)
                    {
                        // Scans every column in layer order, the owner included again, and takes
                        // the first one that passes the same test.
                        _tmpVals = _MapLayer.GetCharacteristicValues(_MapLayer.Layer.Columns[i].Key, GuiManager.RegioApplication.Settings.LimitOfCategories, true, out valuesChanged);
                        if (!valuesChanged && _tmpVals.Length > 1)
                        {
                            desc.LimitColumnKey = _MapLayer.Layer.Columns[i].Key;
                            found = true;
                            break;
                        }
                    }
                }
                //no fitting column found ==> take owner and show message
                if (!found)
                {
                    // With no qualifying column the owner is used anyway, and a hint tells the
                    // user no suitable grouping column was found.
                    desc.LimitColumnKey = _MapLayer.Layer.OwnerColumn.Key;
                    GuiMessages.ShowHint(GuiManager.StringTable.Get("ShadingWizard_NoGroupColumnFound"));
                }
            }

            _MapLayer.Presentations.AbcLimited.Initialize(desc);
            _MapLayer.Presentations.AbcLimited.Activate();

            _Map.TiltAngle = 0;

            if (preview)
            {
                GuiComponentAccessor.Instance.RefreshLayout(_Map.Layout, new RECTANGLE[] { _Map.Rectangle });
            }
        }
        /// <summary>
        /// Applies plain ABC classes on the first selected column, with the same three fixed bands
        /// as SetRegAbc but no grouping column.
        /// </summary>
        private void SetABC(bool preview)
        {
            AbcPresentationDescription desc = DialogManager.Instance.GetAbcPresentationDescription(_MapLayer.Layer.Key, _SelectedColumns[0].Key);

            //Only set category ranges if they're not contained in the returned description
            if (desc.ColumnKey == Int32.MinValue.ToString())
            {
                //definitly only a three class visu as we have fixxed intervalls from |0-25|25-50|50-100|
                Range[] ranges = new Range[3];
                Color[] classColors = ColorCombinationPalette.GetDefaultColorRampColors(3, ColorRampType.CalcRgb);

                for (int i = 0; i < 3; i++)
                {
                    RgBrush brush = new RgBrush();
                    brush.Type = RegioBrushType.Solid;
                    brush.ForeColor = classColors[i];

                    RgSymbol symbol = new RgSymbol();
                    symbol.UsesOriginalColor = false;
                    symbol.Color = classColors[i];
                    symbol.Size = 3;

                    RgPen pen = new RgPen();
                    pen.Size = 0.6f;
                    pen.Color = classColors[i];

                    ranges[i] = new Range();
                    ranges[i].Brush = brush;
                    ranges[i].Pen = pen;
                    ranges[i].Symbol = symbol;
                }

                // Hand-set bounds; a stored description with a column key skips them and is used
                // unchanged.
                ranges[0].LowValue = 0;
                ranges[0].HighValue = 25;
                ranges[1].LowValue = 25;
                ranges[1].HighValue = 50;
                ranges[2].LowValue = 50;
                ranges[2].HighValue = 100;

                desc.ColumnKey = _SelectedColumns[0].Key;
                desc.RangeBoundsMode = RangeBoundsMode.UniqueValues;
                desc.Ranges = ranges;
            }

            // Applied inside the open transaction. Preview mode only decides whether the map
            // redraws now.
            _MapLayer.Presentations.Abc.Initialize(desc);
            _MapLayer.Presentations.Abc.Activate();

            _Map.TiltAngle = 0;

            if (preview)
            {
                GuiComponentAccessor.Instance.RefreshLayout(_Map.Layout, new RECTANGLE[] { _Map.Rectangle });
            }
        }

        /// <summary>
        /// Commits the last added presentation if it's still in undo/redo buffer.
        /// </summary>
        public void Commit()
        {
            // Only commit the transaction if we are still in it. Otherwise we'll get an error.
            if (_IsTransactionRunning)
            {
                ((ProjectResource)_Map.Layout).CommitTransaction();
                // Clearing the flag means the next SetShading starts a new transaction instead of
                // rolling this shading back. Commit does not redraw.
                _IsTransactionRunning = false;
            }
        }
        /// <summary>
        /// Rolls back the last added presentation if it's still in undo/redo buffer.
        /// </summary>
        public void Rollback()
        {
            // Only rollback the transaction if we are still in it. Otherwise we'll get an error.
            if (_IsTransactionRunning)
            {
                ((ProjectResource)_Map.Layout).RollbackTransaction();
                // Cleared right after the rollback, so the next SetShading or Rollback does not
                // roll back again.
                _IsTransactionRunning = false;

                // Redraws the map area so the removed shading disappears, even when the
                // rolled-back call had preview set to false.
                GuiComponentAccessor.Instance.RefreshLayout(_Map.Layout, new RECTANGLE[] { _Map.Rectangle });
            }
        }
        #endregion
    }
}
