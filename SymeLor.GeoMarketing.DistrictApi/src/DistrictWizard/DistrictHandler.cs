/*
 * Holds every choice the district wizard collects and turns the current map into the lists the
 * wizard steps offer. The steps read and write its properties; list methods such as GetPointLayers
 * scan the map of the layer passed to the constructor. GetMaxSecondLevel gives the upper limit for
 * second-level regions, and GetSettingText summarises all choices. The properties only store
 * values and do no checks, so methods that read a layer or column need the step that sets it to
 * have run first. HasGraph passes a layer to the district backend.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Interfaces.District;
using SymeLor.GeoMarketing.Shared;
using System.Linq;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.DistrictApi.DistrictWizard
{
    class DistrictHandler
    {
        MapLayer _CurrentMapLayer;

        /// <summary>
        /// Field initializers run before the constructor body, so both patterns are read from the
        /// string table each time a handler is created and can then be overwritten through their
        /// properties.
        /// </summary>
        string _OwnerPatternString = DistrictManager.StringTable.Get("RegionNamePattern");

        string _SecondLevelRegionPatternString = DistrictManager.StringTable.Get("SecondLevelRegionPattern");

        Layer _BaseLayer;

        Layer _LocationLayer;

        Layer _CustomerLayer;

        Column _OptimizeColumn;

        Column _CustomerLayerMatchColumn;

        Column _LocationLayerMatchColumn;

        Column _PointLayerWeightColumn;

        DistrictWizardAction _DistrictWizardAction;

        /// <summary>
        /// Default region count until a wizard step sets another value.
        /// </summary>
        int _RegionCount = 5;

        bool _CreateSecondLevel = false;

        Column _SecondLevelOptimizeColumn;

        /// <summary>
        /// Default number of second-level regions per region.
        /// </summary>
        int _SecondLevelRegionCount = 2;

        Layer _NamingLayer;

        Layer _SecondLevelNamingLayer;

        Column _NamingColumn;

        Column _SecondLevelNamingColumn;

        /// <summary>
        /// Backend used only by HasGraph.
        /// </summary>
        IDistrictFacade _DistrictBackend;

        bool _UseGraph;

        public bool UseGraph
        {
            get { return _UseGraph; }
            set { _UseGraph = value; }
        }

        /// <summary>
        /// Gets or sets the point layer weight column.
        /// </summary>
        /// <value>The point layer weight column.</value>
        public Column PointLayerWeightColumn
        {
            get { return _PointLayerWeightColumn; }
            set { _PointLayerWeightColumn = value; }
        }

        public Layer BaseLayer
        {
            get { return _BaseLayer; }
            set { _BaseLayer = value; }
        }

        /// <summary>
        /// Gets or sets the location layer.
        /// </summary>
        /// <value>The location layer.</value>
        public Layer LocationLayer
        {
            get { return _LocationLayer; }
            set { _LocationLayer = value; }
        }

        public Layer CustomerLayer
        {
            get { return _CustomerLayer; }
            set { _CustomerLayer = value; }
        }

        public Column OptimizeColumn
        {
            get { return _OptimizeColumn; }
            set { _OptimizeColumn = value; }
        }

        public string OwnerPatternString
        {
            get { return _OwnerPatternString; }
            set { _OwnerPatternString = value; }
        }

        public string SecondLevelRegionPatternString
        {
            get { return _SecondLevelRegionPatternString; }
            set { _SecondLevelRegionPatternString = value; }
        }

        /// <summary>
        /// Gets or sets the region count.
        /// </summary>
        /// <value>The region count.</value>
        public int RegionCount
        {
            get { return _RegionCount; }
            set { _RegionCount = value; }
        }

        public Column CustomerLayerMatchColumn
        {
            get { return _CustomerLayerMatchColumn; }
            set { _CustomerLayerMatchColumn = value; }
        }

        public Column LocationLayerMatchColumn
        {
            get { return _LocationLayerMatchColumn; }
            set { _LocationLayerMatchColumn = value; }
        }

        public DistrictWizardAction DistrictWizardAction
        {
            get { return _DistrictWizardAction; }
            set { _DistrictWizardAction = value; }
        }

        public bool CreateSecondLevel
        {
            get { return _CreateSecondLevel; }
            set { _CreateSecondLevel = value; }
        }

        /// <summary>
        /// Gets or sets the size of the second level.
        /// </summary>
        /// <value>The size of the second level.</value>
        public int SecondLevelRegionCount
        {
            get { return _SecondLevelRegionCount; }
            set { _SecondLevelRegionCount = value; }
        }

        /// <summary>
        /// Gets or sets the second level optimize column.
        /// </summary>
        /// <value>The second level optimize column.</value>
        public Column SecondLevelOptimizeColumn
        {
            get { return _SecondLevelOptimizeColumn; }
            set { _SecondLevelOptimizeColumn = value; }
        }

        /// <summary>
        /// Gets or sets the text layer.
        /// </summary>
        /// <value>The text layer.</value>
        public Layer NamingLayer
        {
            get { return _NamingLayer; }
            set { _NamingLayer = value; }
        }

        /// <summary>
        /// Gets or sets the text layer.
        /// </summary>
        /// <value>The text layer.</value>
        public Layer SecondLevelNamingLayer
        {
            get { return _SecondLevelNamingLayer; }
            set { _SecondLevelNamingLayer = value; }
        }

        /// <summary>
        /// Gets or sets the text column.
        /// </summary>
        /// <value>The text column.</value>
        public Column NamingColumn
        {
            get { return _NamingColumn; }
            set { _NamingColumn = value; }
        }

        /// <summary>
        /// Gets or sets the text column.
        /// </summary>
        /// <value>The text column.</value>
        public Column SecondLevelNamingColumn
        {
            get { return _SecondLevelNamingColumn; }
            set { _SecondLevelNamingColumn = value; }
        }

        /// <summary>
        /// The map layer is only used to reach its map in the layer-listing methods, so it must not
        /// be null when those are called.
        /// </summary>
        public DistrictHandler(MapLayer currentMapLayer, IDistrictFacade backend)
        {
            _CurrentMapLayer = currentMapLayer;
            _DistrictBackend = backend;
        }

        /// <summary>
        /// Returns each point layer of the map once, scanning map layers from last to first and
        /// skipping a layer already listed, e.g. map layers [P1, B, P2, P1] give [P1, P2]. The
        /// customer and subsidiary combos of the customer options step are filled from this list.
        /// </summary>
        public List<Layer> GetPointLayers()
        {
            // One layer could be in the map several times! We don't want that. :-)
            List<Layer> pointLayerList = new List<Layer>();
            for (int i = _CurrentMapLayer.Map.MapLayers.Count - 1; i >= 0; --i)
            {
                Layer layer = _CurrentMapLayer.Map.MapLayers[i].Layer;
                if (layer.Type == LayerType.PointLayer)
                {
                    if ((!pointLayerList.Contains(layer)))
                    {
                        pointLayerList.Add(layer);
                    }
                }
            }
            return pointLayerList;
        }

        /// <summary>
        /// A null layer gives null, not an empty list. Every column whose type is not Text is kept,
        /// so all non-text types count here.
        /// </summary>
        public List<Column> GetPointLayerNumericColumns(Layer layer)
        {
            if (layer == null)
            {
                return null;
            }

            List<Column> retVal = new List<Column>();
            for (int i = 0; i < layer.Columns.Count; ++i)
            {
                if (layer.Columns[i].Type != LayerColumnType.Text)
                {
                    retVal.Add(layer.Columns[i]);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Copies the columns into a new list, so changes to the list leave the layer unchanged. A
        /// null layer again gives null.
        /// </summary>
        public List<Column> GetLayerColumns(Layer layer)
        {
            if (layer == null)
            {
                return null;
            }

            List<Column> retVal = new List<Column>();
            for (int i = 0; i < layer.Columns.Count; ++i)
            {
                retVal.Add(layer.Columns[i]);
            }
            return retVal;
        }

        /// <summary>
        /// Like GetPointLayers, but segmented base layers are offered along with point layers, each
        /// listed once in reverse map order.
        /// </summary>
        public List<Layer> GetBaseLayers()
        {
            // One layer could be in the map several times! We don't want that. :-)
            List<Layer> baseLayerList = new List<Layer>();
            for (int i = _CurrentMapLayer.Map.MapLayers.Count - 1; i >= 0; --i)
            {
                Layer layer = _CurrentMapLayer.Map.MapLayers[i].Layer;
                if ((layer.Type == LayerType.BaseLayer && layer.IsSegmented) || layer.Type == LayerType.PointLayer)
                {
                    if (!baseLayerList.Contains(layer))
                    {
                        baseLayerList.Add(layer);
                    }
                }
            }
            return baseLayerList;
        }

        /// <summary>
        /// Same filter as GetPointLayerNumericColumns, applied to the BaseLayer property; returns
        /// null while no base layer is set.
        /// </summary>
        public List<Column> GetBaseLayerNumericColumns()
        {
            if (_BaseLayer == null)
            {
                return null;
            }

            List<Column> retVal = new List<Column>();
            for (int i = 0; i < _BaseLayer.Columns.Count; ++i)
            {
                if (_BaseLayer.Columns[i].Type != LayerColumnType.Text)
                {
                    retVal.Add(_BaseLayer.Columns[i]);
                }
            }
            return retVal;
        }

        public List<Column> GetBaseLayerColumns()
        {
            if (_BaseLayer == null)
            {
                return null;
            }

            List<Column> retVal = new List<Column>();
            for (int i = 0; i < _BaseLayer.Columns.Count; ++i)
            {
                retVal.Add(_BaseLayer.Columns[i]);
            }
            return retVal;
        }

        /// <summary>
        /// Upper limit for second-level regions, chosen by action. GenerateNew uses RegionCount,
        /// GenerateLocation uses the location layer's object count, and any other action uses the
        /// number of distinct owners from GetCustomerLocationOwnerCount.
        /// </summary>
        internal int GetMaxSecondLevel()
        {
            if (_DistrictWizardAction == DistrictWizardAction.GenerateNew)
            {
                return _RegionCount;
            }
            else if (_DistrictWizardAction == DistrictWizardAction.GenerateLocation)
            {
                // Reads LocationLayer, so that layer must already be set for this action.
                return _LocationLayer.ObjectCount;
            }
            else
            {
                return GetCustomerLocationOwnerCount();
            }
        }

        /// <summary>
        /// Counts owners as string values. Every value read from the customer layer's match column
        /// is added, and a location layer value is added only if its string is not yet listed, e.g.
        /// customer values "A", "B" and location values "B", "C" give 3. Needs CustomerLayer and
        /// CustomerLayerMatchColumn set.
        /// </summary>
        public int GetCustomerLocationOwnerCount()
        {
            List<string> existingOwners = new List<string>();

            bool isValueUnique;
            // The customer layer's object count is passed as the count argument, and the true flag
            // and out parameter are handled by GetCharacteristicValues; the uniqueness flag is not
            // used afterwards.
            object[] customerOwners = _CustomerLayer.GetCharacteristicValues(_CustomerLayerMatchColumn.Key, _CustomerLayer.ObjectCount, true, out isValueUnique);
            foreach (object value in customerOwners)
            {
                existingOwners.Add(value.ToString());
            }

            // The location values are read only when a location match column is set, which the
            // customer options step does only when subsidiaries are used.
            if (_LocationLayerMatchColumn != null)
            {
                customerOwners = _LocationLayer.GetCharacteristicValues(_LocationLayerMatchColumn.Key, _LocationLayer.ObjectCount, true, out isValueUnique);
                foreach (object value in customerOwners)
                {
                    if (!existingOwners.Contains(value.ToString()))
                    {
                        existingOwners.Add(value.ToString());
                    }
                }
            }

            return existingOwners.Count;
        }

        /// <summary>
        /// Builds the summary text from string table patterns filled with the current choices: base
        /// layer, action details, graph use and second level, with blank lines between parts.
        /// BaseLayer must be set, and each action case reads the fields that action's steps fill.
        /// </summary>
        public string GetSettingText()
        {
            StringBuilder textBuilder = new StringBuilder();

            textBuilder.AppendLine(DistrictManager.StringTable.Get("DistrictWizardBaseLayer", _BaseLayer.Name));
            textBuilder.AppendLine();

            // An action without a case here adds nothing for this part and goes straight to the
            // graph line.
            switch (_DistrictWizardAction)
            {
                case DistrictWizardAction.GenerateNew:
                    if (_OptimizeColumn != null)
                    {
                        textBuilder.AppendLine(DistrictManager.StringTable.Get("DistrictWizardNew", _RegionCount, _OptimizeColumn.Name));
                    }
                    else
                    {
                        textBuilder.AppendLine(DistrictManager.StringTable.Get("DistrictWizardNewWithoutData", _RegionCount));
                    }
                    textBuilder.AppendLine();
                    break;
                case DistrictWizardAction.GenerateLocation:
                    if (_OptimizeColumn == null)
                    {
                        textBuilder.AppendLine(DistrictManager.StringTable.Get("DistrictWizardLocationNoCol", _LocationLayer.Name));
                    }
                    else
                    {
                        textBuilder.AppendLine(DistrictManager.StringTable.Get("DistrictWizardLocation", _LocationLayer.Name, _OptimizeColumn.Name));
                    }
                    textBuilder.AppendLine();
                    break;
                case DistrictWizardAction.GenerateCustomer:
                    textBuilder.AppendLine(DistrictManager.StringTable.Get("DistrictWizardBaseCustomer1", _CustomerLayer.Name));
                    textBuilder.AppendLine(DistrictManager.StringTable.Get("DistrictWizardBaseCustomer2", _CustomerLayerMatchColumn.Name));
                    // A null location layer means no subsidiary layer was chosen, so the text
                    // without it is used.
                    if (_LocationLayer != null)
                    {
                        textBuilder.AppendLine(DistrictManager.StringTable.Get("DistrictWizardBaseCustomer3", _LocationLayer.Name));
                    }
                    else
                    {
                        textBuilder.AppendLine(DistrictManager.StringTable.Get("DistrictWizardBaseCustomer4"));
                    }
                    textBuilder.AppendLine();
                    break;
            }
            
            if (_UseGraph)
            {
                textBuilder.AppendLine(DistrictManager.StringTable.Get("DistrictWizardUseGraph"));
                textBuilder.AppendLine();
            }
            else
            {
                textBuilder.AppendLine(DistrictManager.StringTable.Get("DistrictWizardDontUseGraph"));
                textBuilder.AppendLine();
            }

            // The second-level optimize column is optional; without one the same-size text is
            // used.
            if (_CreateSecondLevel)
            {
                textBuilder.AppendLine(DistrictManager.StringTable.Get("DistrictWizardSecondLevel", _SecondLevelRegionCount));
                if (_SecondLevelOptimizeColumn != null)
                {
                    textBuilder.AppendLine(DistrictManager.StringTable.Get("DistrictWizardSecondLevelOptColumn", _SecondLevelOptimizeColumn.Name));
                }
                else
                {
                    textBuilder.AppendLine(DistrictManager.StringTable.Get("DistrictWizardSecondLevelOptSameSize"));
                }
            }
            else
            {
                textBuilder.AppendLine(DistrictManager.StringTable.Get("DistrictWizardNoSecondLevel"));
            }

            return textBuilder.ToString();
        }

        /// <summary>
        /// Passes the layer's inner layer to the backend, so the layer must not be null.
        /// </summary>
        public bool HasGraph(Layer layer)
        {
            return _DistrictBackend.HasDistanceGraph(layer.InternalLayer);
        }
    }
}
