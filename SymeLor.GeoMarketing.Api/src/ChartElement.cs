using System;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using System.Drawing;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Layout element of chart type.
    /// </summary>
    public class ChartElement:LayoutElement,IMapConnectedElement
    {
        public Map Map
        {
            get
            {

              // Only charts with a map layer source belong to a map; data layer charts return
              // null.
              if (SourceMapLayer != null)
                    return SourceMapLayer.Map;
                else
                    return null;
               
            }
        }
        

        /// <summary>
        /// Get descriptions for all charts.
        /// Font size need conversion since it is given in layoutunits by interface.
        /// </summary>
        public ChartDescription[] ChartDescriptions {
            get
            {
                // The backend gives font sizes in layout units; they are changed to points here,
                // so the API always works in points.
                Interfaces.ChartDescription[] iChartDescriptions = ((IChartElement)BackendElement).ChartDescriptions;
                ChartDescription[] chartDescriptions = new ChartDescription[iChartDescriptions.Length];
                
                for (int i = 0; i < iChartDescriptions.Length;i++ )
                {
                    //convert font size
                    iChartDescriptions[i].LabelFont.Size = (float)UnitConverter.LayoutUnitsToPoint(iChartDescriptions[i].LabelFont.Size);
                    chartDescriptions[i] = ApiTools.ToApi(iChartDescriptions[i], Layout.Project);
                }
                
                return chartDescriptions;
            }
            set
            {
                Interfaces.ChartDescription[] iChartDescriptions = new Interfaces.ChartDescription[value.Length];

                for (int i = 0; i < value.Length; i++)
                {
                    // The setter reverses the getter: label font sizes go from points back to
                    // layout units.
                    iChartDescriptions[i] = ApiTools.ToInterfaces(value[i], SizeFixationType.Layout);
                    
                    //convert font size
                    iChartDescriptions[i].LabelFont.Size = (float)UnitConverter.PointToLayoutUnits(value[i].LabelFont.Size);
                }
                
                ((IChartElement)BackendElement).ChartDescriptions = iChartDescriptions;
            }
        }

        /// <summary>
        /// The charts of this element as a version 15 description, one data series per chart.
        /// </summary>
        public ChartPresentationDescription15 ChartPresentationDescription15
        {
            get
            {
                ChartPresentationDescription15 description = ChartPresentationDescription15.FromChartDescriptions(ChartDescriptions, SourceModes, true);
                String[] filters = Filters;
                for (int i = 0; filters != null && i < description.DataSeries.Length && i < filters.Length; i++)
                    description.DataSeries[i].Filter = filters[i] ?? "";
                return description;
            }
        }

        /// <summary>
        /// Shows the given charts with data of the given map layer; each series keeps its source
        /// mode, and the object keys and filters of the element stay.
        /// </summary>
        public void ChangeSettings(ChartPresentationDescription15 description, MapLayer mapLayer)
        {
            ChartDataSourceMode[] sourceModes = new ChartDataSourceMode[description.DataSeries.Length];
            int[][] objectKeys = new int[description.DataSeries.Length][];
            String[] formulas = new String[description.DataSeries.Length];
            int[][] oldObjectKeys = ObjectKeys;
            String[] oldFormulas = Filters;
            for (int i = 0; i < sourceModes.Length; i++)
            {
                sourceModes[i] = description.DataSeries[i].SourceMode;
                objectKeys[i] = oldObjectKeys != null && i < oldObjectKeys.Length ? oldObjectKeys[i] : new int[0];
                formulas[i] = oldFormulas != null && i < oldFormulas.Length ? oldFormulas[i] : "";
            }
            ChangeModeSettings(mapLayer, mapLayer.Layer, description.ToChartDescriptions(), sourceModes, objectKeys, formulas);
        }

        /// <summary>
        /// Shows the given charts with data of a map layer or of a layer; each series keeps its
        /// source mode and filter, the object keys of the element stay.
        /// </summary>
        public void ChangeSettings(ChartPresentationDescription15 description, object dataSource)
        {
            MapLayer mapLayer = dataSource as MapLayer;
            Layer layer = mapLayer != null ? mapLayer.Layer : (Layer)dataSource;
            ChartDataSourceMode[] sourceModes = new ChartDataSourceMode[description.DataSeries.Length];
            int[][] objectKeys = new int[sourceModes.Length][];
            String[] formulas = new String[sourceModes.Length];
            int[][] oldObjectKeys = ObjectKeys;
            for (int i = 0; i < sourceModes.Length; i++)
            {
                sourceModes[i] = description.DataSeries[i].SourceMode;
                objectKeys[i] = oldObjectKeys != null && i < oldObjectKeys.Length ? oldObjectKeys[i] : new int[0];
                formulas[i] = description.DataSeries[i].Filter;
            }
            ChangeModeSettings(mapLayer, layer, description.ToChartDescriptions(), sourceModes, objectKeys, formulas);
        }

        /// <summary>
        /// Where the charts take their values: the source map layer, else the source layer.
        /// </summary>
        public object DataSource
        {
            get
            {
                if (SourceMapLayer != null)
                    return SourceMapLayer;
                return SourceLayer;
            }
        }

        /// <summary>
        /// Draws the charts of a version 15 description with values of a data source (a map layer
        /// or a layer) into a bitmap of the given size, as the element draws them: by the layer,
        /// with no chart renderer of a map layer.
        /// </summary>
        public Bitmap Preview15(ChartPresentationDescription15 description, object dataSource, Size size)
        {
            Layer layer = dataSource is MapLayer ? ((MapLayer)dataSource).Layer : dataSource as Layer;
            if (layer == null)
                return null;
            ChartDescription[] charts = description.ToChartDescriptions();
            Interfaces.ChartDescription[] partialCharts = new Interfaces.ChartDescription[charts.Length];
            for (int i = 0; i < charts.Length; i++)
                partialCharts[i] = ApiTools.ToInterfaces(charts[i], SizeFixationType.Layout);
            return layer.BackendLayer.GetChartPreview(partialCharts, size, false, 0);
        }

        /// <summary>
        /// Get/set layer filters.
        /// </summary>
        public String[] Filters
        {
            get { return ((IChartElement)BackendElement).Formulas; }
            set { ((IChartElement)BackendElement).Formulas = value; }
        }

        /// <summary>
        /// Get the source layer (for data layout charts) - may be null;
        /// </summary>
        public Layer SourceLayer
        {
            get 
            {
                ILayer oLayer = ((IChartElement)BackendElement).SourceLayer;

                if (oLayer == null)
                    return null;

                return Layout.Project.Layers[((IProjectMember)oLayer).Key];
            }
        }

        /// <summary>
        /// Get the source map layer (for map layout charts) - may be null.
        /// </summary>
        public MapLayer SourceMapLayer
        {
            get 
            {
                IMapLayer oMapLayer = ((IChartElement)BackendElement).SourceMapLayer;

                if (oMapLayer == null)
                    return null;

                // The owning map is matched by key among all maps of the layout.
                Map[] maps = Layout.AllMaps13;

                Map oMap=null;

                for(int i=0;i<maps.Length;i++)
                {
                    if (maps[i].Key == ((ILayoutElement)((IMapItem)oMapLayer).Map).Key)
                        oMap=maps[i];
                }
                
                // If no map matches, oMap stays null and this line throws.
                MapLayer l = oMap.MapLayers[ApiTools.ToApiMapLayerKey(((IMapItem)oMapLayer).Key)];
                
                return l;
            }
        }

        /// <summary>
        /// Get layout and map key and the map layer key for the source mode, where the chart is layouted.
        /// </summary>
        public string GetSourceMapLayerKey(out string layoutKey, out int mapKey)
        {
            IChartElement chart = (IChartElement)InternalLayoutElement;
            
            // When there is no source map layer, the out values are "" and -1.
            layoutKey = chart.SourceMapLayer!=null?((ILayoutElement)((IMapItem)chart.SourceMapLayer).Map).Layout.Key:"";
            mapKey = chart.SourceMapLayer!=null?((ILayoutElement)((IMapItem)chart.SourceMapLayer).Map).Key:-1;
                
            if(chart.SourceMapLayer==null)
                return "";

            return ApiTools.ToApiMapLayerKey(((IMapItem)chart.SourceMapLayer).Key);
            
        }

        /// <summary>
        /// Get/set data sources. Only one per map layer is allowed.
        /// </summary>
        public ChartDataSourceMode[] SourceModes
        {
            get { return ((IChartElement)BackendElement).Modes; }
            set { ((IChartElement)BackendElement).Modes = value; }
        }


        /// <summary>
        /// Get/set object keys for one mode for map layer layout.
        /// </summary>
        public int[][] ObjectKeys
        {
            get { return ((IChartElement)BackendElement).ObjectKeys; }
            set { ((IChartElement)BackendElement).ObjectKeys = value;}
        }

        /// <summary>
        /// Change the mode settings.
        /// Data layout: object keys will be ignored.
        /// Map layout: Use mapLayer = null for a layer mode.
        /// Object layout: will throw an exception.
        /// </summary>
        /// <param name="mapLayer">Set to null for layer mode.</param>
        /// <param name="layer">Data layer.</param>
        /// <param name="chartDescriptions">Chart descriptions for the sources.</param>
        /// <param name="sourceModes">Data sources</param>
        /// <param name="objectKeys">Gis object keys (only for map layout).</param>
        /// <param name="formulas">Filters.</param>
        public void ChangeModeSettings(MapLayer mapLayer, Layer layer, ChartDescription[] chartDescriptions, 
            ChartDataSourceMode[] sourceModes, int[][] objectKeys, String[] formulas)
        {
            Interfaces.ChartDescription[] iChartDescriptions = new Interfaces.ChartDescription[chartDescriptions.Length];


            for (int i = 0; i < chartDescriptions.Length; i++)
            {
                iChartDescriptions[i] = ApiTools.ToInterfaces(chartDescriptions[i], SizeFixationType.Layout);
                
                //convert font size
                iChartDescriptions[i].LabelFont.Size = (float)UnitConverter.PointToLayoutUnits(chartDescriptions[i].LabelFont.Size);

                {
                    iChartDescriptions[i].LabelFont.Fixation = SizeFixationType.Layout;
                }
            }

            ((IChartElement)BackendElement).ChangeModeSettings(mapLayer==null?null: mapLayer.BackendMapLayer, layer.BackendLayer, iChartDescriptions, sourceModes, objectKeys, formulas);

            // The backend may now point to a new source layer, so the local references are moved
            // across.
            UpdateLayerRefs();
        }

        /// <summary>
        /// Counts the source layer of this chart in the given table of layer keys.
        /// </summary>
        /// <param name="ht"></param>
        public void UpdateTableWithContainedLayers(System.Collections.Hashtable ht)
        {
            if (SourceLayer == null)
                return;

            string sourceLayer = SourceLayer.Key;

            if (!string.IsNullOrEmpty(sourceLayer))
            {
                if (ht.ContainsKey(sourceLayer))
                {
                    // The table holds boxed int counts per layer key; the first sighting stores 1.
                    int count = (int)ht[sourceLayer];
                    ht[sourceLayer] = count + 1;
                }
                else
                    ht.Add(sourceLayer, 1);
            }
           
        }

    #region internal
        #region variables
        Layer _chartLayer=null;
        #endregion

        #region cTor
        internal ChartElement(IChartElement ice,ProjectResource resource)
            : base(ice,resource)
        {
            InitType(RgLayoutElementType.Chart);

            InitContent();
        }
    #endregion // internal cTor


        protected override void BackendElementChanged(object sender, int changes, bool causedByYou, object[] data)
        {
            LayoutElementChangeTypes types = (LayoutElementChangeTypes)changes;
            base.BackendElementChanged(sender, changes, causedByYou, data);

            if ((types & LayoutElementChangeTypes.LayerSettings) != 0)
            {
                // Object layer charts report against their layer; all others report against the
                // layout.
                Application.Raise_LayoutElementLayerSettingsChanged(
                    _IsObjectLayerElement ? (ProjectResource)Layer : Layout, Key);
                UpdateLayerRefs();
            }
            if ((types & LayoutElementChangeTypes.AreaOfInterest) != 0)
            {
                Application.Raise_LayoutElementContentSettingsChanged(
                    _IsObjectLayerElement ? (ProjectResource)Layer : Layout, Key);
            }
        }

        private void UpdateLayerRefs()
        {
            // Only acts when the source layer has changed, so repeated calls do not add references
            // twice.
            if (_chartLayer == null || _chartLayer.InternalLayer != ((IChartElement)BackendElement).SourceLayer)
            {
                Layer oldChartLayer = _chartLayer;
                if (((IChartElement)BackendElement).SourceLayer != null)
                {
                    _chartLayer = Project.Layers[((IProjectMember)((IChartElement)BackendElement).SourceLayer).Key];
                    // One reference is added for each open instance of the layout, and the same
                    // number is removed from the old layer below.
                    for (int i = 0; i < Layout.LocalOpenInstances;i++ )
                        _chartLayer.AddLocalRef();
                }
                else
                {
                    _chartLayer = null;
                }
                // The new references are added before the old ones are removed, so a layer that is
                // kept never drops to zero.
                if (oldChartLayer != null)
                {
                    for (int i = 0; i < Layout.LocalOpenInstances; i++)
                        oldChartLayer.RemoveLocalRef();
                }
            }
        }

        internal void AddLayerRefs()
        {
            if (_chartLayer != null)
                _chartLayer.AddLocalRef();
        }

        internal void RemoveLayerRefs()
        {
            if (_chartLayer != null)
                _chartLayer.RemoveLocalRef();
        }


        internal void InitContent()
        {
            // No references are taken here; AddLayerRefs does that per open instance.
            _chartLayer = null;
            IChartElement chartElement = (IChartElement)InternalLayoutElement;
            if (chartElement.SourceLayer != null)
            {
                Layer layer = Project.Layers[((IProjectMember)chartElement.SourceLayer).Key];
                if (layer != null)
                    _chartLayer = layer;
            }
        }
        #endregion
    }
}
