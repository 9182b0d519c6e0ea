/*
 * Builds circular zones around the objects of a point layer into a polygon layer, then can clip
 * them, fill them with data from another layer and push zone values into a further layer. The
 * wizard pages fill the properties. Setting LocationLayer or TargetLayer loads that layer when it
 * is not open and records whether this handler must close it later. Execute runs every step inside
 * one transaction on the target layer, and any exception rolls it back and deletes a layer made
 * here. The caller then ends with Commit, Rollback or Abort. While Execute runs, application
 * progress events go to the given ProgressControl or to a dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    using LayerType = SymeLor.GeoMarketing.Api.LayerType;
    using ProjectResourceType = SymeLor.GeoMarketing.Api.ProjectResourceType;
    class CreateCircleHandler
    {
        /// <summary>
        /// When true, CreateColumns prepares a radius column and CreateCircles passes its key to
        /// the layer.
        /// </summary>
        bool _InsertRadius = true;
        /// <summary>
        /// When true, CreateColumns prepares a data column, and CreateCircles passes its key if a
        /// location data column key was also chosen.
        /// </summary>
        bool _InsertData = true;

        Project _Project;
        GuiManager _GuiManager;

        /// <summary>
        /// Point layer whose objects are the circle centres; assign it through LocationLayer so the
        /// open/close flag stays right.
        /// </summary>
        Layer _LocationLayer;
        /// <summary>
        /// Both names come from the string table and serve as source and target names of the two
        /// export matchings built in ExecuteExportData.
        /// </summary>
        string _NewCircleBoundsColumnName = GuiManager.StringTable.Get("CircleBoundsColumnName");
        string _NewCircleLocationColumnName = GuiManager.StringTable.Get("CircleLocationColumnName");
        /// <summary>
        /// Polygon layer that receives the circles; stays null until it is assigned, or until
        /// CreateAndGetTargetLayer or Execute creates it.
        /// </summary>
        Layer _TargetLayer = null;
        BaseWizard _CreateCirclesWizard;
        Layer _ClipLayer = null;

        /// <summary>
        /// True only when this handler loaded the location layer itself, so Commit, Abort or a new
        /// assignment must close it again.
        /// </summary>
        bool _CloseLocationLayer = false;
        /// <summary>
        /// True when this handler loaded the target layer, so Commit saves and closes it and Abort
        /// or a new assignment closes it.
        /// </summary>
        bool _CloseTargetLayer = false;
        bool _OnlySelected = false;
        bool _UseInfrastructure = false;
        /// <summary>
        /// Column keys that CreateCircles passes instead of fixed radii when _UseZoneBoundsColumns
        /// is true.
        /// </summary>
        string[] _ZoneBoundsColumnKeys = null;
        bool _UseZoneBoundsColumns = false;
        Column _ClipColumn = null;
        Column _LocationColumn = null;

        /// <summary>
        /// Progress-suppression setting of the GuiManager as it was before attachToProgress,
        /// restored by detachFromProgress.
        /// </summary>
        bool _OldIgnoreProgressEvents = false;

        /// <summary>
        /// Text built up by Execute and its steps for the user; a failed column check leaves its
        /// reason here instead.
        /// </summary>
        string _ExecutionMessage = "";

        List<Column> _LocationColumns = new List<Column>();

        string _NewCircleLayerName = "";
        string _NewDataColumnName = "";

        string _NewRadiusColumnName = "";

        /// <summary>
        /// Marker key; while it keeps this value, CreateCircles passes no target data column key.
        /// </summary>
        string _LocationDataColumnKey = "-2147483648";

        Column _TargetDataColumn = null;
        Column _TargetRadiusColumn = null;

        /// <summary>
        /// Column indices recorded in CreateColumns; ExecuteExportData uses them as source indices
        /// of the zone and location matchings, and they stay -1 if no column was prepared.
        /// </summary>
        int _TargetDataColumnIndex = -1;
        int _TargetRadiusColumnIndex = -1;

        bool _LinkColumns = true;
        /// <summary>
        /// True while _TargetLayer is a layer this handler made; the TargetLayer setter and
        /// Rollback delete such a layer.
        /// </summary>
        bool _TargetLayerCreated = false;

        bool _ImportData = false;
        Layer _ImportSourceLayer;
        bool _ImportSourceLayerOpened = false;
        public ImportColumnMatching[] ImportColumnMatching
        {
            get { return _ImportColumnMatching; }
            set { _ImportColumnMatching = value; }
        }
        ImportColumnMatching[] _ImportColumnMatching = null;

        Layer _ExportTargetLayer = null;
        /// <summary>
        /// Number of entries in the result array of the last push.
        /// </summary>
        int _ErrorCount = 0;
        bool _ExportData = false;
        bool _ExportZones = true;
        bool _ExportLocations = true;

        /// <summary>
        /// Fixed radii for CreateCircles; every element must be a boxed double, because the
        /// conversion to double[] throws on any other type.
        /// </summary>
        ArrayList _Radiuses = new ArrayList(new Double[] { });

        /// <summary>
        /// Mixed list for the target column choice: strings and Column objects side by side, so
        /// readers must check each entry's type.
        /// </summary>
        ArrayList _TargetColumns = new ArrayList();

        ProgressControl _ProgressControl;
        public Layer ClipLayer
        {
            get
            {
                return _ClipLayer;
            }
            set
            {
                _ClipLayer = value;
            }
        }
        public string[] ZoneBoundsColumnKeys
        {
            get
            {
                return _ZoneBoundsColumnKeys;
            }
            set
            {
                _ZoneBoundsColumnKeys = value;
            }
        }
        public bool UseInfrastructure
        {
            get
            {
                return _UseInfrastructure;
            }
            set
            {
                _UseInfrastructure = value;
            }
        }
        public bool OnlySelected
        {
            get
            {
                return _OnlySelected;
            }
            set
            {
                _OnlySelected = value;
            }
        }
        public bool InsertRadius
        {
            get
            {
                return _InsertRadius;
            }
            set
            {
                _InsertRadius = value;
            }
        }
        public bool InsertData
        {
            get
            {
                return _InsertData;
            }
            set
            {
                _InsertData = value;
            }
        }
        public bool LinkColumns
        {
            get
            {
                return _LinkColumns;
            }
            set
            {
                _LinkColumns = value;
            }
        }
        public Column TargetRadiusColumn
        {
            get
            {
                return _TargetRadiusColumn;
            }
            set
            {
                _TargetRadiusColumn = value;
            }
        }
        public string NewRadiusColumnName
        {
            get
            {
                return _NewRadiusColumnName;
            }
            set
            {
                _NewRadiusColumnName = value;
            }
        }
        public string NewDataColumnName
        {
            get
            {
                return _NewDataColumnName;
            }
            set
            {
                _NewDataColumnName = value;
            }
        }
        public Column TargetDataColumn
        {
            get
            {
                return _TargetDataColumn;
            }
            set
            {
                _TargetDataColumn = value;
            }
        }
        public string LocationDataColumnKey
        {
            get
            {
                return _LocationDataColumnKey;
            }
            set
            {
                _LocationDataColumnKey = value;
            }
        }
        public bool ImportData
        {
            get
            {
                return _ImportData;
            }
            set
            {
                _ImportData = value;
            }
        }
        public Layer ImportSourceLayer
        {
            get
            {
                return _ImportSourceLayer;
            }
            set
            {
                _ImportSourceLayer = value;
            }
        }
        public bool ImportSourceLayerOpened
        {
            get
            {
                return _ImportSourceLayerOpened;
            }
            set
            {

                _ImportSourceLayerOpened = value;
            }
        }

        public Layer ExportTargetLayer
        {
            get
            {
                return _ExportTargetLayer;
            }
            set
            {
                _ExportTargetLayer = value;
            }
        }
        public bool ExportData
        {
            get
            {
                return _ExportData;
            }
            set
            {
                _ExportData = value;
            }
        }
        public bool ExportZones
        {
            get
            {
                return _ExportZones;
            }
            set
            {
                _ExportZones = value;
            }
        }
        public bool ExportLocations
        {
            get
            {
                return _ExportLocations;
            }
            set
            {
                _ExportLocations = value;
            }
        }

        public ArrayList Radiuses
        {
            get
            {
                return _Radiuses;
            }
            set
            {
                _Radiuses = value;
            }
        }
        /// <summary>
        /// Passed unchanged to the layer's CreateCircles in both radius modes.
        /// </summary>
        public RgBrush[] Brushes { get; internal set; }
        public string NewCircleLayerName
        {
            get
            {
                return _NewCircleLayerName;
            }
            set
            {
                _NewCircleLayerName = value;
            }
        }
        public List<Column> LocationColumns
        {
            get
            {
                return _LocationColumns;
            }
        }
        public ArrayList TargetColumns
        {
            get
            {
                return _TargetColumns;
            }
        }
        public string ExecutionMessage
        {
            get
            {
                return _ExecutionMessage;
            }
        }
        /// <summary>
        /// Swaps the location layer and keeps the open/close bookkeeping, then rebuilds both column
        /// lists so the pages show current choices.
        /// </summary>
        public Layer LocationLayer
        {
            get
            {
                return _LocationLayer;
            }
            set
            {
                // Assigning the current layer again does nothing, so it is neither closed nor
                // loaded a second time.
                if (_LocationLayer == value)
                {
                    return;
                }
                // Only a layer this handler loaded is closed; a layer the user already had open
                // stays open.
                if (_LocationLayer != null && _CloseLocationLayer)
                {
                    _Project.CloseResource(_LocationLayer);
                }

                _LocationLayer = value;

                if (_LocationLayer != null && !_LocationLayer.IsLocalOpen)
                {
                    if (_Project.LoadResource(_LocationLayer))
                    {
                        _CloseLocationLayer = true;
                    }
                    else
                    {
                        // A layer that fails to load is dropped, so later steps see null just as
                        // if none were chosen.
                        _LocationLayer = null;
                        _CloseLocationLayer = false;
                    }
                }
                else
                {
                    _CloseLocationLayer = false;
                }
                // A selection switches OnlySelected on, but a layer without a selection never
                // switches it off again.
                if (_LocationLayer != null && _LocationLayer.IsAnySelected())
                {
                    _OnlySelected = true;
                }
                GetLocationColumns();
                GetTargetColumns();
            }
        }

        /// <summary>
        /// Creates the target layer on the first call only; later calls return the same layer.
        /// _LocationLayer must already be set, because its projection is cloned onto the new layer.
        /// </summary>
        public Layer CreateAndGetTargetLayer()
        {
            if (_TargetLayer == null)
            {
                // The name is made unique against the project again here, since another layer may
                // have taken it since the constructor ran.
                _TargetLayer = _Project.NewLayer(_Project.GetUniqueResourceName(_NewCircleLayerName, ProjectResourceType.Layer), LayerType.Polygon, null);
                if (_TargetLayer.IsLocalOpen == false)
                {
                    _Project.LoadResource(_TargetLayer);
                    _CloseTargetLayer = true;
                }
                else
                {
                    _CloseTargetLayer = false;
                }
                _TargetLayer.DefaultProjection = _LocationLayer.DefaultProjection.Clone();
                // Marks the layer as made here, so changing TargetLayer or calling Rollback
                // deletes it again.
                _TargetLayerCreated = true;

                _ExecutionMessage += GuiManager.StringTable.Get("CreateZones_LayerCreated", _TargetLayer.Name);
            }
            return _TargetLayer;
        }
        /// <summary>
        /// Copies the location layer's columns in their order; with no location layer the list
        /// stays empty because of the loop condition.
        /// </summary>
        void GetLocationColumns()
        {
            _LocationColumns.Clear();

            for (int i = 0; _LocationLayer != null && i < _LocationLayer.Columns.Count; i++)
            {
                _LocationColumns.Add(_LocationLayer.Columns[i]);
            }
        }
        /// <summary>
        /// Rebuilds the choice list for the target column from the current _TargetLayer, whichever
        /// layer was just changed.
        /// </summary>
        void GetTargetColumns()
        {
            _TargetColumns.Clear();
            // The first entry is always the string for a new column, so the entry at position 0
            // stands for creating one.
            _TargetColumns.Add(GuiManager.StringTable.Get("CreateCirclesNewColumn"));

            if (_TargetLayer != null)
            {
                for (int i = 0; i < _TargetLayer.Columns.Count; i++)
                {
                    _TargetColumns.Add(_TargetLayer.Columns[i]);
                }
            }
            else
            {
                // Without a target layer only the ID and Owner names are offered; CreateColumns
                // maps these names to the layer's IdColumn and OwnerColumn.
                _TargetColumns.Add(Api.RegioApplication.StringTable.Get("ColumnName_ID"));
                _TargetColumns.Add(Api.RegioApplication.StringTable.Get("ColumnName_Owner"));
            }
        }
        /// <summary>
        /// Lists candidate layers for import or export: the project's point and polygon layers
        /// other than the target and location layers, followed by external data layers of the same
        /// two types.
        /// </summary>
        public Layer[] GetExportImportLayers()
        {
            List<Layer> ret = new List<Layer>();

            foreach (Layer l in _Project.Layers)
            {
                if (l != _TargetLayer && l != _LocationLayer)
                {
                    if (l.Type == LayerType.Point || l.Type == LayerType.Polygon)
                    {
                        ret.Add(l);
                    }
                }
            }

            ret.AddRange(GuiComponentAccessor.Instance.RegioApplication.GetExternalDataLayers(new LayerType[] { LayerType.Point, LayerType.Polygon }));
            return ret.ToArray();
        }
        /// <summary>
        /// Swapping the target layer closes the old one if it was loaded here and then loads the
        /// new one when it is not open.
        /// </summary>
        public Layer TargetLayer
        {
            get
            {
                return _TargetLayer;
            }
            set
            {
                if (_TargetLayer == value)
                {
                    return;
                }
                if (_TargetLayer != null && _CloseTargetLayer)
                {
                    _Project.CloseResource(_TargetLayer);
                }
                // The layer the data step made for the circles goes again when another one is chosen.
                if (_TargetLayer != null && _TargetLayerCreated)
                {
                    _Project.DeleteResource(_TargetLayer);
                }
                // If loading the new layer fails below, the field ends up null, so Execute will
                // create a new layer.
                _TargetLayer = value;

                if (_TargetLayer != null)
                {
                    if (!_TargetLayer.IsLocalOpen)
                    {
                        if (_Project.LoadResource(_TargetLayer))
                        {
                            _CloseTargetLayer = true;
                        }
                        else
                        {
                            _TargetLayer = null;
                            _CloseTargetLayer = false;
                        }
                    }
                    else
                    {
                        _CloseTargetLayer = false;
                    }
                }

                // Always cleared, because an assigned layer is never one this handler made.
                _TargetLayerCreated = false;

            }
        }
        /// <summary>
        /// Every point layer of the project, sorted with LayerComparer; the list is built anew on
        /// each read.
        /// </summary>
        public List<Layer> LocationLayers
        {
            get
            {
                List<Layer> ret = new List<Layer>();

                for (int i = 0; i < _Project.Layers.Count; i++)
                {
                    if (_Project.Layers[i].Type == LayerType.Point)
                    {
                        ret.Add(_Project.Layers[i]);
                    }
                }
                ret.Sort(new LayerComparer());
                return ret;
            }
        }

        /// <summary>
        /// The first element is a unique name string offered for a new layer, followed by the
        /// project's non-segmented polygon layers sorted with LayerComparer.
        /// </summary>
        public ArrayList TargetLayers
        {
            get
            {
                ArrayList ret = new ArrayList();
                ret.Add(_Project.GetUniqueResourceName(GuiManager.StringTable.Get("CreateNewCircleLayer"), ProjectResourceType.Layer));

                List<Layer> list = new List<Layer>();

                for (int i = 0; i < _Project.Layers.Count; i++)
                {
                    if (_Project.Layers[i].Type == LayerType.Polygon && !_Project.Layers[i].IsSegmented)
                    {
                        list.Add(_Project.Layers[i]);
                    }
                }
                list.Sort(new LayerComparer());
                ret.AddRange(list.ToArray());
                return ret;
            }
        }
        public GuiManager GuiManager
        {
            get
            {
                return _GuiManager;
            }
        }
        public bool UseZoneBoundsColumns
        {
            get
            {
                return _UseZoneBoundsColumns;
            }
            set
            {
                _UseZoneBoundsColumns = value;
            }
        }

        /// <summary>
        /// Preselects a layer from the active work layer, or else the active layer table: a point
        /// layer becomes the location layer, a non-segmented polygon layer the target layer. The
        /// property setters are used so that loading and the column lists are handled.
        /// </summary>
        public CreateCircleHandler(Project project, GuiManager manager, BaseWizard wizard)
        {
            _Project = project;
            _GuiManager = manager;

            Layer workLayer = null;
            if (_GuiManager.GetActiveWorkLayer() != null)
            {
                workLayer = _GuiManager.GetActiveWorkLayer().Layer;
            }
            else if (_GuiManager.GetActiveLayerTable() != null)
            {
                workLayer = _GuiManager.GetActiveLayerTable();
            }
            if (workLayer != null && workLayer.Type == LayerType.Point)
            {
                LocationLayer = workLayer;
            }
            else if (workLayer != null && workLayer.Type == LayerType.Polygon && !workLayer.IsSegmented)
            {
                TargetLayer = workLayer;
            }

            // The wizard is stored only after the setters ran; it is needed later as owner of
            // dialogs and message boxes.
            _CreateCirclesWizard = wizard;

            _NewCircleLayerName = _Project.GetUniqueResourceName(GuiManager.StringTable.Get("NewCircleLayerName"), ProjectResourceType.Layer);
            _NewDataColumnName = GuiManager.StringTable.Get("CreateCircles_ColumnName");
            _NewRadiusColumnName = GuiManager.StringTable.Get("CreateCircles_RadiusColumnName");


        }

        /// <summary>
        /// Erzeugt Kreise um die Standorte auf Basis der eingestellten Parameter.
        /// </summary>
        public bool Execute(ProgressControl pc)
        {
            // Resetting here drops any message CreateAndGetTargetLayer added earlier; the check
            // below reports such a layer again.
            _ExecutionMessage = "";

            // With no target layer chosen, one is created here like in CreateAndGetTargetLayer,
            // and it is always marked for closing.
            if (_TargetLayer == null && _LocationLayer != null)
            {
                _TargetLayer = _Project.NewLayer(_Project.GetUniqueResourceName(_NewCircleLayerName, ProjectResourceType.Layer), LayerType.Polygon, null);
                _Project.LoadResource(_TargetLayer);
                _TargetLayer.DefaultProjection = _LocationLayer.DefaultProjection.Clone();
                _CloseTargetLayer = true;
                _TargetLayerCreated = true;
            }

            if (_TargetLayerCreated)
            {
                _ExecutionMessage += GuiManager.StringTable.Get("CreateCircles_LayerCreated", _TargetLayer.Name);
            }

            // If either layer is missing nothing is created, and the message reports that no layer
            // was selected.
            if (_LocationLayer != null && _TargetLayer != null)
            {
                _ProgressControl = pc;
                bool ret = false;
                try
                {

                    // Everything the steps below change on the target layer goes into this
                    // transaction; Commit or Rollback ends it.
                    _TargetLayer.StartTransaction("TA_CreateCircles");

                    // Attached before any work so that progress from column creation and circle
                    // creation reaches pc.
                    attachToProgress();

                    // Must run before CreateCircles, which reads the data and radius column keys
                    // prepared here.
                    CreateColumns();

                    int[] objectKeys;

                    // CreateCircles returns true whenever it does not throw, so ret is true on
                    // every normal path.
                    ret = CreateCircles(out objectKeys);
                    _ExecutionMessage = _ExecutionMessage + " " + GuiManager.StringTable.Get("CreateCircles_Successfull");

                    // Clipping needs the Editor feature and a clip layer, and it gets the keys of
                    // the locations actually used.
                    if (FeatureManager.SupportsFeature("Editor") && ClipLayer != null)
                    {
                        ExecuteClip(objectKeys);
                    }
                    // LinkColumns chooses between linking target columns to the source and copying
                    // values once.
                    if (_ImportData)
                    {
                        if (_LinkColumns)
                        {
                            ExecuteLinkData();
                        }
                        else
                        {
                            ExecuteImportData();
                        }

                        _ExecutionMessage = _ExecutionMessage + " " + GuiManager.StringTable.Get("Circles_ImportSuccessfull");
                    }
                    if (_ExportData)
                    {
                        ExecuteExportData();
                    }
                }
                catch
                {
                    Rollback();
                    detachFromProgress();
                    return false;
                }
                detachFromProgress();
                return ret;
            }
            else
            {
                _ExecutionMessage = GuiManager.StringTable.Get("DataTransferErrorLayerNotSelected");
                return false;
            }
        }
        /// <summary>
        /// Writes values from the circle layer into _ExportTargetLayer inside that layer's own
        /// transaction, loading the layer when needed. On success a layer loaded here is saved and
        /// closed; on failure it is rolled back, closed and the exception is rethrown so Execute
        /// rolls back too.
        /// </summary>
        void ExecuteExportData()
        {
            bool closelayer = false;
            if (_ExportTargetLayer.IsLocalOpen == false)
            {
                _Project.LoadResource(_ExportTargetLayer);
                closelayer = true;
            }
            _ExportTargetLayer.StartTransaction("TA_InsertZoneValues");

            try
            {
                ImportColumnMatching[] ics = null;

                // The array holds one matching per export flag that is set: both flags give 2, one
                // gives 1, none throws.
                if (ExportLocations && ExportZones)
                {
                    ics = new ImportColumnMatching[2];
                }
                else if (ExportLocations || ExportZones)
                {
                    ics = new ImportColumnMatching[1];
                }
                else
                {
                    throw new ArgumentException("No Data to transfer");
                }

                int cnt = 0;
                if (ExportZones)
                {
                    // The marker target key makes checkExportConfiguration insert a new column;
                    // the source index is the one CreateColumns recorded, -1 if no column was
                    // prepared.
                    ics[cnt] = new ImportColumnMatching(_NewCircleBoundsColumnName, "-2147483648", _NewCircleBoundsColumnName, _NewCircleBoundsColumnName, LayerColumnType.String, ColumnImportAction.Overwrite, _TargetDataColumnIndex, true, null);
                    cnt++;
                }
                if (ExportLocations)
                {
                    ics[cnt] = new ImportColumnMatching(_NewCircleLocationColumnName, "-2147483648", _NewCircleLocationColumnName, _NewCircleLocationColumnName, LayerColumnType.String, ColumnImportAction.Overwrite, _TargetRadiusColumnIndex, true, null);
                    cnt++;
                }

                // The adapter is created before the column check, which may still insert columns
                // into the export layer.
                ImportAdapter ia = _ExportTargetLayer.CreateImportAdapter();

                if (checkExportConfiguration(ics) == false)
                {
                    throw new ArgumentException("Column config wrong");
                }

                ia.ImportColumnMatchings = ics;

                // A polygon export layer receives clipped values; any other layer type receives
                // values by contained objects.
                if (_ExportTargetLayer.Type == LayerType.Polygon)
                {
                    LayerImportResult[] result = _TargetLayer.PushData_Clipped(ia);
                    // A null result stands for cancellation: the import is ended with true and the
                    // exception leads to a rollback.
                    if (result == null)
                    {
                        ia.EndImport(true);
                        throw new TransactionCancelledException();
                    }
                    // The count of entries returned by the push is kept in _ErrorCount.
                    _ErrorCount = result.Length;
                    ia.EndImport(false);
                }
                else
                {
                    LayerImportResult[] result = _TargetLayer.PushData_ContainedObjects(ia);
                    if (result == null)
                    {
                        ia.EndImport(true);
                        throw new TransactionCancelledException();
                    }
                    _ErrorCount = result.Length;
                    ia.EndImport(false);
                }
                _ExportTargetLayer.CommitTransaction();
            }
            catch (TransactionCancelledException)
            {
                // Both handlers roll back and close a layer loaded here before rethrowing, so no
                // transaction stays open.
                _ExportTargetLayer.RollbackTransaction();
                if (closelayer)
                {
                    _Project.CloseResource(_ExportTargetLayer);
                }
                throw;
            }

            catch
            {

                _ExportTargetLayer.RollbackTransaction();
                if (closelayer)
                {
                    _Project.CloseResource(_ExportTargetLayer);
                }
                throw;
            }
            if (closelayer)
            {
                _ExportTargetLayer.Save();
                _Project.CloseResource(_ExportTargetLayer);
            }
        }
        /// <summary>
        /// Links the circle layer's columns to the source layer instead of copying values; the
        /// check first creates any missing target columns. A source index of -1 links to the first
        /// source column in Link mode, any other index uses SummaryByMapping.
        /// </summary>
        void ExecuteLinkData()
        {
            // A null matching array makes the check fail, which ends in this exception.
            if (checkTargetConfiguration(_ImportColumnMatching) == false)
            {
                throw new ArgumentException("Column config wrong");
            }
            for (int i = 0; i < _ImportColumnMatching.Length; i++)
            {
                if (_ImportColumnMatching[i].SourceColumnIndex == -1)
                {
                    Column target = _TargetLayer.Columns[_ImportColumnMatching[i].TargetColumnKey];

                    Column source = _ImportSourceLayer.Columns[0];

                    target.LinkToSourceColumn(source, ColumnCalculationMode.Link, null);
                }
                else
                {
                    Column target = _TargetLayer.Columns[_ImportColumnMatching[i].TargetColumnKey];

                    Column source = _ImportSourceLayer.Columns[_ImportColumnMatching[i].SourceColumnIndex];
                    target.LinkToSourceColumn(source, ColumnCalculationMode.SummaryByMapping, null);
                }

            }
        }
        /// <summary>
        /// Copies values from _ImportSourceLayer into the circle layer with the given matchings
        /// after the check has created missing target columns.
        /// </summary>
        void ExecuteImportData()
        {
            ImportAdapter ia = _TargetLayer.CreateImportAdapter();

            if (checkTargetConfiguration(_ImportColumnMatching) == false)
            {
                throw new ArgumentException("Column config wrong");
            }

            ia.ImportColumnMatchings = _ImportColumnMatching;

            // Polygon sources are distributed either weighted by background layers
            // (UseInfrastructure) or by clipping; other sources go by the containing object.
            if (_ImportSourceLayer.Type == LayerType.Polygon)
            {
                LayerImportResult[] result = null;
                if (_UseInfrastructure)
                {
                    Column[] let_distribcolumns;
                    Layer[] let_distribLayers = GetTransferLayers(out let_distribcolumns);

                    result = _ImportSourceLayer.PushData_WeightedPointDistribution(ia, let_distribLayers, let_distribcolumns);

                }
                else
                {
                    result = _ImportSourceLayer.PushData_Clipped(ia);
                }

                // A null result stands for cancellation; EndImport(true) runs before the exception
                // so the adapter is closed either way.
                if (result == null)
                {
                    ia.EndImport(true);
                    throw new TransactionCancelledException();
                }
                _ErrorCount = result.Length;
                ia.EndImport(false);
            }
            else
            {
                LayerImportResult[] result = _ImportSourceLayer.PushData_ContainingObject(ia);
                if (result == null)
                {
                    ia.EndImport(true);
                    throw new TransactionCancelledException();
                }
                _ErrorCount = result.Length;
                ia.EndImport(false);
            }

        }
        /// <summary>
        /// Hands the circle layer, clip layer, location layer, the two chosen columns and the used
        /// location keys to the project's ClipZones.
        /// </summary>
        void ExecuteClip(int[] usedLocationKeys)
        {
            GuiComponentAccessor.Instance.RegioApplication.Project.ClipZones(_TargetLayer, _ClipLayer, _LocationLayer, ClipColumn, LocationColumn, usedLocationKeys);
        }
        /// <summary>
        /// Collects, from every available background project, the layers whose metadata value for
        /// LayerProvidesDataDistribution reads true in any letter case. The out array runs parallel
        /// to the result: columns[i] belongs to layer i.
        /// </summary>
        Layer[] GetTransferLayers(out Column[] columns)
        {
            List<Layer> ret = new List<Layer>();

            BackgroundProject[] projects = GuiComponentAccessor.Instance.RegioApplication.BackgroundProjectTree.AvailableBackgroundProjects;
            foreach (BackgroundProject p in projects)
            {
                foreach (Layer l in p.Layers)
                {
                    // Lowering with the invariant culture makes values such as True and TRUE match
                    // as well.
                    if (l.Metadata != null && l.Metadata.ContainsKey("LayerProvidesDataDistribution") && l.Metadata["LayerProvidesDataDistribution"].ToLower(CultureInfo.InvariantCulture).Equals("true"))
                    {
                        ret.Add(l);
                    }
                }
            }
            columns = new Column[ret.Count];
            for (int i = 0; i < ret.Count; i++)
            {
                Layer l = ret[i];
                columns[i] = null;
                for (int j = 0; j < l.Columns.Count; j++)
                {
                    Column c = l.Columns[j];

                    // When several columns carry the flag the last one wins; a layer without one
                    // keeps null at its position.
                    if (c.Metadata.ContainsKey("ColumnProvidesDataDistribution") && c.Metadata["ColumnProvidesDataDistribution"].ToLower(CultureInfo.InvariantCulture).Equals("true"))
                    {
                        columns[i] = c;
                    }
                }
            }

            return ret.ToArray();
        }
        /// <summary>
        /// Makes sure each matching points at an existing target column, inserting a new column at
        /// the end with length 50 when the key is the marker or unknown, and writing the new key
        /// and name back into the matching. Returns false with a message when an insert yields null
        /// or anything throws.
        /// </summary>
        bool checkTargetConfiguration(ImportColumnMatching[] ics)
        {
            try
            {
                for (int i = 0; i < ics.Length; i++)
                {
                    if (ics[i].TargetColumnKey == "-2147483648")
                    {
                        int index = -1;

                        Column c = _TargetLayer.InsertColumn(ics[i].SourceColumnName, ics[i].TargetColumnType, index, 50);
                        if (c != null)
                        {
                            // A new decimal column takes its decimal places from the matching
                            // source column.
                            if (c.Type == LayerColumnType.Decimal)
                            {
                                c.DecimalPlaces = _ImportSourceLayer.Columns[ics[i].SourceColumnIndex].DecimalPlaces;
                            }
                            // Writing the key back changes the caller's array, so the same array
                            // handed to the adapter afterwards carries the real keys.
                            ics[i].TargetColumnKey = c.Key;
                            ics[i].TargetColumnName = c.Name;

                        }
                        else
                        {

                            _ExecutionMessage = GuiManager.StringTable.Get("DataTransferCreatingColumnCancelled");
                            return false;

                        }
                    }
                    else
                    {
                        if (_TargetLayer.Columns.Exist(ics[i].TargetColumnKey.ToString()) == false)
                        {
                            Column c = _TargetLayer.InsertColumn(ics[i].SourceColumnName, ics[i].TargetColumnType, -1, 50);
                            if (c != null)
                            {
                                if (c.Type == LayerColumnType.Decimal)
                                {
                                    c.DecimalPlaces = _ImportSourceLayer.Columns[ics[i].SourceColumnIndex].DecimalPlaces;
                                }
                                ics[i].TargetColumnKey = c.Key;
                                ics[i].TargetColumnName = c.Name;
                            }
                            else
                            {

                                _ExecutionMessage = GuiManager.StringTable.Get("DataTransferCreatingColumnCancelled");
                                return false;


                            }

                        }
                    }


                }
            }
            catch
            {
                _ExecutionMessage = GuiManager.StringTable.Get("DataTransferErrorCreatingColumns");
                return false;
            }
            // Only polygon sources are checked for string values going into non-string target
            // columns.
            if (_ImportSourceLayer.Type == LayerType.Polygon)
            {
                List<ImportColumnMatching> failed = new List<ImportColumnMatching>();
                for (int i = 0; i < ics.Length; i++)
                {
                    if (ics[i].SourceColumnIndex != -1 && _ImportSourceLayer.Columns[ics[i].SourceColumnIndex].Type == LayerColumnType.String && _TargetLayer.Columns[ics[i].TargetColumnKey.ToString()].Type != LayerColumnType.String)
                    {
                        failed.Add(ics[i]);
                    }
                }

                if (failed.Count > 0)
                {
                    // Yes lets the transfer go on; No makes the check fail, and the caller then
                    // throws.
                    if (MessageBox.Show(_CreateCirclesWizard, GuiManager.StringTable.Get("LayerTransferTypeConversionError") + "\n" + GuiManager.StringTable.Get("LayerTransferErrorWillBeZero") + "\n" + GuiManager.StringTable.Get("LayerTransferAskContinue"), GuiManager.StringTable.Get("LayerTransferErrorCaption"), MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) == DialogResult.Yes)
                    {
                        return true;
                    }
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Prepares the export matchings on _ExportTargetLayer the same way
        /// checkTargetConfiguration does on the circle layer, but without the string type check.
        /// </summary>
        bool checkExportConfiguration(ImportColumnMatching[] ics)
        {
            try
            {
                for (int i = 0; i < ics.Length; i++)
                {
                    if (ics[i].TargetColumnKey == "-2147483648")
                    {
                        int index = -1;

                        // Inserted at the end with length 50, like the new columns of the target
                        // check.
                        Column c = _ExportTargetLayer.InsertColumn(ics[i].SourceColumnName, ics[i].TargetColumnType, index, 50);
                        if (c != null)
                        {
                            if (c.Type == LayerColumnType.Decimal)
                            {
                                c.DecimalPlaces = _ImportSourceLayer.Columns[ics[i].SourceColumnIndex].DecimalPlaces;
                            }
                            ics[i].TargetColumnKey = c.Key;
                            ics[i].TargetColumnName = c.Name;

                        }
                        else
                        {

                            _ExecutionMessage = GuiManager.StringTable.Get("DataTransferCreatingColumnCancelled");
                            return false;

                        }
                    }
                    else
                    {
                        if (_ExportTargetLayer.Columns.Exist(ics[i].TargetColumnKey.ToString()) == false)
                        {
                            Column c = _ExportTargetLayer.InsertColumn(ics[i].SourceColumnName, ics[i].TargetColumnType, -1, 50);
                            if (c != null)
                            {
                                if (c.Type == LayerColumnType.Decimal)
                                {
                                    c.DecimalPlaces = _ImportSourceLayer.Columns[ics[i].SourceColumnIndex].DecimalPlaces;
                                }
                                ics[i].TargetColumnKey = c.Key;
                                ics[i].TargetColumnName = c.Name;
                            }
                            else
                            {

                                _ExecutionMessage = GuiManager.StringTable.Get("DataTransferCreatingColumnCancelled");
                                return false;

                            }

                        }
                    }


                }
            }
            catch
            {
                _ExecutionMessage = GuiManager.StringTable.Get("DataTransferErrorCreatingColumns");
                return false;
            }

            return true;
        }
        /// <summary>
        /// Chooses the location keys, the selection or all objects, and returns them for clipping.
        /// Target column keys stay at the marker unless a column was prepared. Radii come either
        /// from per-zone bound columns or from the fixed list, in the application's distance
        /// display units.
        /// </summary>
        bool CreateCircles(out int[] usedLocationKeys)
        {
            if (_OnlySelected)
            {
                usedLocationKeys = _LocationLayer.SelectedKeys;
            }
            else
            {
                usedLocationKeys = _LocationLayer.GetAllObjectKeys();
            }


            string targetDataColumnKey = "-2147483648";
            string targetRadiusColumnKey = "-2147483648";

            // The data key is passed only when InsertData is on, a location data column key was
            // chosen and a target data column exists.
            if (_InsertData && _LocationDataColumnKey != "-2147483648" && _TargetDataColumn != null)
            {
                targetDataColumnKey = _TargetDataColumn.Key;
            }


            if (_InsertRadius && _TargetRadiusColumn != null)
            {
                targetRadiusColumnKey = TargetRadiusColumn.Key;
            }


            if (_UseZoneBoundsColumns)
            {
                _TargetLayer.CreateCircles(LocationLayer, OnlySelected, ZoneBoundsColumnKeys, _LocationLayer.Application.Settings.DistanceDisplayUnits, LocationDataColumnKey, targetDataColumnKey, targetRadiusColumnKey, Brushes);
            }
            else
            {
                // For example, a list holding 1.0 and 5.0 becomes new double[] { 1.0, 5.0 } and
                // yields two circles per location.
                _TargetLayer.CreateCircles(LocationLayer, OnlySelected, (double[])_Radiuses.ToArray(typeof(double)), _LocationLayer.Application.Settings.DistanceDisplayUnits, LocationDataColumnKey, targetDataColumnKey, targetRadiusColumnKey, Brushes);
            }


            return true;
        }
        /// <summary>
        /// Resolves the data and radius columns the user did not pick, records their indices for
        /// the export and appends a line per column to the message.
        /// </summary>
        void CreateColumns()
        {
            // If no source column comes back for the chosen key, no data column is prepared.
            Column srcColumn = _LocationLayer.Columns[_LocationDataColumnKey];

            if (_InsertData && srcColumn != null)
            {
                if (_TargetDataColumn == null)
                {
                    // Names equal to the localized ID or Owner name map to the layer's built-in
                    // columns instead of a new one.
                    if (_NewDataColumnName == Api.RegioApplication.StringTable.Get("ColumnName_ID"))
                    {
                        _TargetDataColumn = _TargetLayer.IdColumn;
                    }
                    else if (_NewDataColumnName == Api.RegioApplication.StringTable.Get("ColumnName_Owner"))
                    {
                        _TargetDataColumn = _TargetLayer.OwnerColumn;
                    }
                    else
                    {
                        Column existing = _TargetLayer.Columns.GetFirstColumnWithName(_NewDataColumnName);
                        // A column of the same name is reused only if its type matches the source;
                        // otherwise a new column with the source type and length is inserted.
                        if (existing != null && existing.Type == srcColumn.Type)
                        {
                            _TargetDataColumn = existing;
                        }
                        else
                        {
                            _TargetDataColumn = _TargetLayer.InsertColumn(_NewDataColumnName, srcColumn.Type, -1, srcColumn.Length);
                        }
                    }
                }
                if (_TargetDataColumn != null)
                {
                    _ExecutionMessage = _ExecutionMessage + " " + GuiManager.StringTable.Get("CreateCircles_DataColumn", srcColumn.Name, _TargetDataColumn.Name);
                    _TargetDataColumnIndex = _TargetDataColumn.Index;
                }
            }


            if (_InsertRadius)
            {
                if (_TargetRadiusColumn == null)
                {
                    if (_NewRadiusColumnName == Api.RegioApplication.StringTable.Get("ColumnName_ID"))
                    {
                        _TargetRadiusColumn = _TargetLayer.IdColumn;
                    }
                    else if (_NewRadiusColumnName == Api.RegioApplication.StringTable.Get("ColumnName_Owner"))
                    {
                        _TargetRadiusColumn = _TargetLayer.OwnerColumn;
                    }
                    else
                    {
                        Column existing = _TargetLayer.Columns.GetFirstColumnWithName(_NewRadiusColumnName);
                        // An existing radius column is reused whatever its type; a new one is
                        // decimal with length 0.
                        if (existing != null)
                        {
                            _TargetRadiusColumn = existing;
                        }
                        else
                        {
                            _TargetRadiusColumn = _TargetLayer.InsertColumn(_NewRadiusColumnName, LayerColumnType.Decimal, -1, 0);
                        }
                    }
                }

                if (_TargetRadiusColumn != null)
                {
                    _ExecutionMessage = _ExecutionMessage + " " + GuiManager.StringTable.Get("CreateCircles_RadiusColumn", _TargetRadiusColumn.Name);
                    _TargetRadiusColumnIndex = _TargetRadiusColumn.Index;
                }
            }

        }

        /// <summary>
        /// Suppresses the GuiManager's own progress handling and subscribes to ProgressStart;
        /// detachFromProgress must follow on every path so both are undone.
        /// </summary>
        void attachToProgress()
        {
            _OldIgnoreProgressEvents = _GuiManager.IgnoreProgressEvents(true);

            _Project.Application.ProgressStart += new ProgressHandler(Application_ProgressStart);
        }

        /// <summary>
        /// Each progress start goes to the wizard's ProgressControl when one was given, else to a
        /// dialog owned by the wizard.
        /// </summary>
        void Application_ProgressStart(SymeLor.GeoMarketing.Shared.Progress p)
        {
            if(_ProgressControl != null)
            {
                _ProgressControl.Init(p);
            }
            else
            {
            _GuiManager.ShowProgressDialog(_CreateCirclesWizard, p);
        }
        }


        void detachFromProgress()
        {
            _GuiManager.IgnoreProgressEvents(_OldIgnoreProgressEvents);

            // Removing with a new delegate works because delegates for the same method and
            // instance compare equal.
            _Project.Application.ProgressStart -= new ProgressHandler(Application_ProgressStart);
        }


        /// <summary>
        /// faßt alle bisherigen Änderungen in einer Datenbanktransaktion zusammen.
        /// </summary>
        public void Commit()
        {

            // Ends the transaction, then saves and closes the target layer only if it was loaded
            // here.
            if (_TargetLayer != null)
            {
                _TargetLayer.CommitTransaction();

                if (_CloseTargetLayer)
                {
                    _TargetLayer.Save();
                    _Project.CloseResource(_TargetLayer);
                    _CloseTargetLayer = false;
                }
            }
            if (_LocationLayer != null && _CloseLocationLayer)
            {
                _Project.CloseResource(_LocationLayer);
                _CloseLocationLayer = false;
            }

            // The target layer is added to the active map when that map does not yet contain it.
            if (_TargetLayer != null)
            {
                Map m = _GuiManager.GetActiveMap();
                if (m != null && m.ContainsLayer(_TargetLayer.Key) == false)
                {
                    m.InsertSorted(_TargetLayer);
                }

            }
            // Clearing the flag keeps the committed layer from being deleted by a later
            // TargetLayer change or Rollback.
            _TargetLayerCreated = false;
        }

        /// <summary>
        /// Verwirft alle bisherigen Änderungen seit der letzten Transaktion.
        /// </summary>
        public void Rollback()
        {
            // A layer made here is closed and deleted, and the field and both column references
            // are cleared so the next Execute starts fresh; an assigned layer only has its
            // transaction rolled back.
            if (_TargetLayer != null)
            {
                _TargetLayer.RollbackTransaction();

                if (_TargetLayerCreated)
                {
                    if (_CloseTargetLayer)
                    {
                        _Project.CloseResource(_TargetLayer);
                        _CloseTargetLayer = false;
                    }

                    _Project.DeleteResource(_TargetLayer);
                    _TargetLayer = null;
                    _TargetDataColumn = null;
                    _TargetRadiusColumn = null;
                    _TargetLayerCreated = false;
                }
            }

        }
        /// <summary>
        /// Bricht den Vorgang ab, setzt alle Änderungen zurück und schließt alle temporär geöffneten Ressourcen.
        /// </summary>
        public void Abort()
        {
            // Abort also releases an assigned target layer and the location layer when this
            // handler opened them; Rollback alone leaves them open.
            Rollback();

            // After Rollback a layer made here is already null, so this closes only an assigned
            // target layer that this handler loaded.
            if (_TargetLayer != null && _CloseTargetLayer)
            {
                _Project.CloseResource(_TargetLayer);
                _CloseTargetLayer = false;
            }

            if (_LocationLayer != null && _CloseLocationLayer)
            {
                _Project.CloseResource(_LocationLayer);
                _CloseLocationLayer = false;
            }
        }

        /// <summary>
        /// Both columns are handed to ClipZones in ExecuteClip; they can only be set from within
        /// the assembly.
        /// </summary>
        public Column ClipColumn
        {
            get { return _ClipColumn; }
            internal set { _ClipColumn = value; }
        }

        public Column LocationColumn
        {
            get { return _LocationColumn; }
            internal set { _LocationColumn = value; }
        }
    }

}
