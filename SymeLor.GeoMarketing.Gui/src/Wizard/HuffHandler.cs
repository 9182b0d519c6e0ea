/*
 * Holds the state that a Huff wizard reads and writes, and gives it access to the current
 * project's layers, background projects and speed profiles. The wizard pages put their choices
 * into the properties: source and potential layers, column IDs, the Huff function and its
 * constants, routing settings, and the keys of result layers. Calculation results are kept here
 * too, such as per-source keys, chart values and old and new data tables, so later steps can read
 * them back. Layers are opened and closed through _Project, which must be set before Load, Close,
 * BackgroundProjects or SpeedProfiles are used. Most properties only store a value, so calls can
 * come in any order; a step that reads a property unset since construction gets its default, such
 * as null or zero.
 */
using System;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Gui.Controls;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Shared.Huff;
using FarPoint.Win.Spread;
using SymeLor.GeoMarketing.Gui;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    partial class HuffHandler
    {
        /// <summary>
        /// Returns a new list on each call, so sorting it or adding to it never changes the
        /// project's own layer collection.
        /// </summary>
        public List<Layer> Layers
        {
            get
            {
                List <Layer> finalLayerList=new List<Layer>();

                // The project is reached through GuiManager, while Load and Close act on _Project,
                // so both must refer to the same project for the listed layers to match the ones
                // loaded. _GuiManager must be set first, or this line throws.
                foreach(Layer layer in GuiManager.RegioApplication.Project.Layers)
                {
                    finalLayerList.Add(layer);
                }

                // List.Sort is not stable, so two layers that LayerComparer ranks as equal may
                // come back in either order.
                finalLayerList.Sort(new LayerComparer());

                return finalLayerList;
            }
        }
        /// <summary>
        /// Passes the layer straight to the project. Unlike Close, it does not catch exceptions.
        /// </summary>
        public void Load(Layer layer)
        {
            // Any exception from LoadResource is passed on to the caller, so a failed load
            // cannot be mistaken for a successful one.
            _Project.LoadResource(layer);
        }
        public void Close(Layer layer)
        {
            // Any exception from CloseResource is swallowed, so the caller cannot tell whether the
            // layer was really closed. Cleanup code can call this without a guard.
            try
            {
                _Project.CloseResource(layer);
            }
            catch { }
        }
        /// <summary>
        /// Copies the background projects currently offered by the application's tree into a new
        /// array on each read. The array is a snapshot, so changing it does not change the tree.
        /// </summary>
        public BackgroundProject[] BackgroundProjects
        {
            get
            {
                List<BackgroundProject> bgProjectList = new List<BackgroundProject>();

                foreach (BackgroundProject backgroundProject in _Project.Application.BackgroundProjectTree.AvailableBackgroundProjects)
                {
                    bgProjectList.Add(backgroundProject);
                }

                return bgProjectList.ToArray();
            }
        }

        #region privat Datenmember

        private bool _OldIgnoreProgressEvents;
        private Project _Project;
        private BaseWizard _HuffWizard;
        private GuiManager _GuiManager;

        private Layer _SourceLayer;

        private string _OwnLocationsString, _RouteCouplingKey;
        private Layer _PotentialLayer;
        private Project _PotentialProject;
        private BackgroundProject _PotentialBackgroundProject, _RoutingProject;
        private float _RoutingLimit;

        private SpeedProfile _SpeedProfile;
        private HuffFunctions _HuffFunction;
        private float _ConstantFactor, _Lambda;
        private string _FormulaText;
        private string _Summary;
        private bool _IsWhatIfScenario;
        private CalculationMethods _CalculationMethod;

        /// <summary>
        /// Array fields are stored and returned by reference through their properties, so a caller
        /// that changes an element of an array it got or passed in also changes the handler's
        /// state.
        /// </summary>
        private int[] _ResultColumnIDs;
        private int[] _SourceKeys, _OwnSourceKeys, _FocusedKeys;
        private string[] _BalkXValues;
        /// <summary>
        /// Jagged arrays, so each inner row can have its own length.
        /// </summary>
        private double[][] _BalkPotential, _BalkTotalPotential;

        private ProgressControl _ProgressControl;

        private RepresentationType _RepresentationType;
        private string _CoverageLayerKey, _MarketShareLayerKey, _SalesZonesLayerKey;
        private string[] _AllocationLayerKeys;
        private string[] _MarketShareChangesLayerKeys;
        private int _CoverageColumnID;
        private int[] _AllocatedPotentialColumnIDs, _AllocatedMarketShareColumnIDs, _MarketShareChangesColumnIDs;
        private int[] _ReallocationSourceFlowColumnIDs, _ReallocationTargetFlowColumnIDs;
        /// <summary>
        /// Old and new values as jagged arrays; presumably indexed in step with SourceNames and
        /// ColumnNames, though this class does not check that the sizes match.
        /// </summary>
        private double[][] _OldData, _NewData;
        private string[] _SourceNames, _ColumnNames;
        private Location[] _NewLocations;
        private int[] _ClosingLocations;
        private string _MarketShareZonesSourceColumnKey, _SalesZonesSourceColumnKey;
        #endregion


        #region öffentliche properties
        /// <summary>
        /// Der Pfad zum Logo
        /// </summary>
        public string Logo
        {
            // Stores the path as given; nothing here checks that it exists.
            get { return _LogoPath; }
            set { _LogoPath = value; }
        }

        /// <summary>
        /// Der Author des Reports
        /// </summary>
        public string Author
        {
            get { return _Author; }
            set { _Author = value; }
        }
        public GuiManager GuiManager
        {
            get { return _GuiManager; }
        }

        public Layer SourceLayer
        {
            get { return _SourceLayer; }
            set
            {
                // The inequality check only skips writing an equal value. The result is the same
                // as a plain assignment, and no event or recalculation is triggered, so the same
                // pattern in the setters below has no side effects.
                if (_SourceLayer != value) _SourceLayer = value;
            }
        }
        public RepresentationType RepresentationType 
        { 
            get { return _RepresentationType; } 
            set { _RepresentationType = value; }
        }
        public int SourceIDColumn 
        { 
            get { return _SourceIDColumn; } 
            set 
            {
                // Stores the ID as given, with no range check against the layer's columns.
                if (_SourceIDColumn != value) _SourceIDColumn = value;
            } 
        }

        public CalculationMethods CalculationMethod 
        { 
            get { return _CalculationMethod; }
            set
            {
                if (_CalculationMethod != value) _CalculationMethod = value;
            }
        }
        public string RoutingProjectName
        {
            get { return _RoutingProjectName; }
            set { _RoutingProjectName = value; }
        }


        public SpeedProfile SpeedProfile
        {
            get { return _SpeedProfile; }
            set
            {
                if (_SpeedProfile != value) _SpeedProfile = value;
            }
        }
        public int[] AbsoluteColumns
        {
            get { return _AbsoluteColumnIDs; }
            set { _AbsoluteColumnIDs = value; }
        }
        public int PotentialColumnID
        {
            get { return _PotentialColumnID; }
            set
            {
                if (_PotentialColumnID != value) _PotentialColumnID = value;
            }
        }
        public int CompetitionColumnID
        {
            get { return _CompetitionColumnID; }
            set
            {
                if (_CompetitionColumnID != value) _CompetitionColumnID = value;
            }
        }
        public string OwnLocationsString
        {
            get { return _OwnLocationsString; }
            set
            {
                if (_OwnLocationsString != value) _OwnLocationsString = value;
            }
        }

        public string RouteCouplingKey
        {
            get { return _RouteCouplingKey; }
            set
            {
                if (_RouteCouplingKey != value) _RouteCouplingKey = value;
            }
        }

        public HuffFunctions HuffFunction
        {
            get { return _HuffFunction; }
            set
            {
                if (_HuffFunction != value) _HuffFunction = value;
            }
        }
        /// <summary>
        /// Stored as float together with ConstantFactor and RoutingLimit, so double values from the
        /// UI lose precision when they are assigned.
        /// </summary>
        public float Lambda
        {
            get { return _Lambda; }
            set
            {
                if (_Lambda != value) _Lambda = value;
            }
        }

        public string FormulaText
        {
            get { return _FormulaText; }
            set
            {
                if (_FormulaText != value) _FormulaText = value;
            }
        }

        /// <summary>
        /// Holds whatever array is assigned, including null. Readers must handle null when no
        /// calculation has filled it yet.
        /// </summary>
        public int[] ResultColumnIDs
        {
            get { return _ResultColumnIDs; }
            set { _ResultColumnIDs = value; }
        }
        public int[] SourceKeys
        {
            get { return _SourceKeys; }
            set { _SourceKeys = value; }
        }
        public int[] OwnSourceKeys
        {
            get { return _OwnSourceKeys; }
            set { _OwnSourceKeys = value; }
        }
        public int[] FocusedKeys
        {
            get { return _FocusedKeys; }
            set { _FocusedKeys = value; }
        }
        public string[] BalkXValues
        {
            get { return _BalkXValues; }
            set { _BalkXValues = value; }
        }
        public double[][] BalkPotential
        {
            get { return _BalkPotential; }
            set { _BalkPotential = value; }
        }
        public double[][] BalkTotalPotential
        {
            get { return _BalkTotalPotential; }
            set { _BalkTotalPotential = value; }
        }
        public float ConstantFactor
        {
            get { return _ConstantFactor; }
            set
            {
                if (_ConstantFactor != value) _ConstantFactor = value;
            }
        }
        public float RoutingLimit
        {
            get { return _RoutingLimit; }
            set
            {
                if (_RoutingLimit != value) _RoutingLimit = value;
            }
        }

        /// <summary>
        /// Datensatz aller Geo-Basispunkte
        /// </summary>
        public Layer PotentialLayer
        {
            get { return _PotentialLayer; }
            set
            {
                if (_PotentialLayer != value) _PotentialLayer = value;
            }
        }
        public Project PotentialProject
        {
            get { return _PotentialProject; }
            set
            {
                if (_PotentialProject != value) _PotentialProject = value;
            }
        }
        public BackgroundProject PotentialBackgroundProject
        {
            get { return _PotentialBackgroundProject; }
            set
            {
                if (_PotentialBackgroundProject != value) _PotentialBackgroundProject = value;
            }
        }
        public BackgroundProject RoutingProject
        {
            get { return _RoutingProject; }
            set
            {
                if (_RoutingProject != value) _RoutingProject = value;
            }
        }
        public string Summary
        {
            get { return _Summary; }
            set
            {
                if (_Summary != value) _Summary = value;
            }
        }
        /// <summary>
        /// Fetched from the router on each read, not cached.
        /// </summary>
        public SpeedProfile[] SpeedProfiles
        {
            get
            {
                try
                {
                    // Any failure in the router call, including a null Application or RouterApi,
                    // ends in the catch below.
                    return _Project.Application.RouterApi.GetSpeedProfiles();
                }
                catch
                {
                    // Returns an empty array, not null, so callers can bind or loop over the
                    // result without a null check but must treat zero profiles as "no router
                    // available".
                    return new SpeedProfile[] { };
                }
            }
        }
        public string PotentialLayerName
        {
            get { return _PotentialLayerName; }
            set { _PotentialLayerName = value; }
        }
        public string PotentialProjectName
        {
            get { return _PotentialProjectName; }
            set { _PotentialProjectName = value; }
        }
        public string SourceLayerName
        {
            get { return _SourceLayerName; }
            set { _SourceLayerName = value; }
        }
        public int AttractionColumnID
        {
            get { return _AttractionColumnID; }
            set
            {
                if (_AttractionColumnID != value) _AttractionColumnID = value;
            }
        }

        public string MarketShareLayerKey
        {
            get { return _MarketShareLayerKey; }
            set
            {
                if (_MarketShareLayerKey != value) _MarketShareLayerKey = value;
            }
        }

        public string SalesZonesLayerKey
        {
            get { return _SalesZonesLayerKey; }
            set
            {
                if (_SalesZonesLayerKey != value) _SalesZonesLayerKey = value;
            }
        }
        /// <summary>
        /// Kept for code that expects a single key and maps onto AllocationLayerKeys.
        /// </summary>
        [Obsolete("Use AllocationLayerKeys instead.")]
        public string AllocationLayerKey
        {
            // Reads only the first key. It throws NullReferenceException if the array was never
            // set and IndexOutOfRangeException if it is empty.
            get { return _AllocationLayerKeys[0]; }
            // Replaces the whole array, so any further keys are dropped. For example, keys {"a",
            // "b"} become {"c"} after assigning "c".
            set { _AllocationLayerKeys = new string[] { value }; }
        }
        public string[] AllocationLayerKeys
        {
            get { return _AllocationLayerKeys; }
            set { _AllocationLayerKeys = value; }
        }
        public string[] MarketShareChangesLayerKeys
        {
            get { return _MarketShareChangesLayerKeys; }
            set { _MarketShareChangesLayerKeys = value; }
        }
        public string CoverageLayerKey
        {
            get { return _CoverageLayerKey; }
            set
            {
                if (_CoverageLayerKey != value) _CoverageLayerKey = value;
            }
        }
        public int CoverageColumnID
        {
            get { return _CoverageColumnID; }
            set
            {
                if (_CoverageColumnID != value) _CoverageColumnID = value;
            }
        }
        /// <summary>
        /// Single-value view of AllocatedPotentialColumnIDs, with the same rules as
        /// AllocationLayerKey.
        /// </summary>
        [Obsolete("Use AllocatedPotentialColumnIDs instead.")]
        public int AllocatedPotentialColumnID
        {
            // Throws if the array is null or empty.
            get { return _AllocatedPotentialColumnIDs[0]; }
            // Setting it discards all other column IDs. For example, {3, 7} becomes {5} after
            // assigning 5.
            set { _AllocatedPotentialColumnIDs = new int[] { value }; }
        }
        public int[] AllocatedPotentialColumnIDs
        {
            get { return _AllocatedPotentialColumnIDs; }
            set { _AllocatedPotentialColumnIDs = value; }
        }
        public int[] AllocatedMarketShareColumnIDs
        {
            get { return _AllocatedMarketShareColumnIDs; }
            set { _AllocatedMarketShareColumnIDs = value; }
        }
        public int[] MarketShareChangesColumnIDs
        {
            get { return _MarketShareChangesColumnIDs; }
            set { _MarketShareChangesColumnIDs = value; }
        }
        /// <summary>
        /// The From/To/Flow column groups for reallocation targets and sources are set separately,
        /// so a caller must fill all of them and the matching layer key before the data is
        /// consistent.
        /// </summary>
        public int ReallocationTargetFromColumnID
        {
            get { return _ReallocationTargetFromColumnID; }
            set
            {
                if (_ReallocationTargetFromColumnID != value) _ReallocationTargetFromColumnID = value;
            }
        }
        public int ReallocationTargetToColumnID
        {
            get { return _ReallocationTargetToColumnID; }
            set
            {
                if (_ReallocationTargetToColumnID != value) _ReallocationTargetToColumnID = value;
            }
        }
        public int[] ReallocationTargetFlowColumnIDs
        {
            get { return _ReallocationTargetFlowColumnIDs; }
            set { _ReallocationTargetFlowColumnIDs = value; }
        }
        public string ReallocationTargetLayerKey
        {
            get { return _ReallocationTargetLayerKey; }
            set { _ReallocationTargetLayerKey = value; }
        }
        public int ReallocationSourceFromColumnID
        {
            get { return _ReallocationSourceFromColumnID; }
            set
            {
                if (_ReallocationSourceFromColumnID != value) _ReallocationSourceFromColumnID = value;
            }
        }
        public int ReallocationSourceToColumnID
        {
            get { return _ReallocationSourceToColumnID; }
            set
            {
                if (_ReallocationSourceToColumnID != value) _ReallocationSourceToColumnID = value;
            }
        }
        public int[] ReallocationSourceFlowColumnIDs
        {
            get { return _ReallocationSourceFlowColumnIDs; }
            set { _ReallocationSourceFlowColumnIDs = value; }
        }
        public string ReallocationSourceLayerKey
        {
            get { return _ReallocationSourceLayerKey; }
            set { _ReallocationSourceLayerKey = value; }
        }
        public string NettoChangesLayerKey
        {
            get { return _NettoChangesLayerKey; }
            set { _NettoChangesLayerKey = value; }
        }
        public int PositiveNettoChangesColumnID
        {
            get { return _PositiveNettoChangesColumnID; }
            set
            {
                if (_PositiveNettoChangesColumnID != value) _PositiveNettoChangesColumnID = value;
            }
        }
        public int NegativeNettoChangesColumnID
        {
            get { return _NegativeNettoChangesColumnID; }
            set
            {
                if (_NegativeNettoChangesColumnID != value) _NegativeNettoChangesColumnID = value;
            }
        }
        /// <summary>
        /// The property name says NewLocation while the field is _NewLocationsLayerKey; both refer
        /// to the same stored key.
        /// </summary>
        public string NewLocationLayerKey
        {
            get { return _NewLocationsLayerKey; }
            set { _NewLocationsLayerKey = value; }
        }
        public string ClosingLocationsLayerKey
        {
            get { return _ClosingLocationsLayerKey; }
            set { _ClosingLocationsLayerKey = value; }
        }
        public string UnchangedLocationsLayerKey
        {
            get { return _UnchangedLocationsLayerKey; }
            set { _UnchangedLocationsLayerKey = value; }
        }
        /// <summary>
        /// Null until assigned. No copy is made in either direction.
        /// </summary>
        public double[][] OldData
        {
            get { return _OldData; }
            set { _OldData = value; }
        }
        public double[][] NewData
        {
            get { return _NewData; }
            set { _NewData = value; }
        }
        public string[] ColumnNames
        {
            get { return _ColumnNames; }
            set { _ColumnNames = value; }
        }
        public string[] SourceNames
        {
            get { return _SourceNames; }
            set { _SourceNames = value; }
        }
        /// <summary>
        /// Set directly, without the inequality check used elsewhere; the effect is the same.
        /// </summary>
        public bool IsWhatIfScenario
        {
            get { return _IsWhatIfScenario; }
            set { _IsWhatIfScenario = value; }
        }
        /// <summary>
        /// Closing locations are given as int identifiers, while NewLocations holds Location
        /// objects.
        /// </summary>
        public int[] ClosingLocations
        {
            get { return _ClosingLocations; }
            set { _ClosingLocations = value; }
        }
        public Location[] NewLocations
        {
            get { return _NewLocations; }
            set { _NewLocations = value; }
        }
        public string SalesZonesSourceColumnKey
        {
            get { return _SalesZonesSourceColumnKey; }
            set { _SalesZonesSourceColumnKey = value; }
        }
        public string MarketShareZonesSourceColumnKey
        {
            get { return _MarketShareZonesSourceColumnKey; }
            set { _MarketShareZonesSourceColumnKey = value; }
        }
        #endregion


        #region generierter Code

        /// <summary>
        /// Private constants shared by all parts of the HuffHandler partial class for building the
        /// report held in _ReportLayout.
        /// </summary>
        private const int DATACOLUMNS_PER_TABLEROW = 2;

        private const int WIDTH = 29700;

        private const int HEIGHT = 21000;

        private const int PADDING = 500;

        private const float SCALE_FACTOR = 1.1f;

        private Layout _ReportLayout;

        #endregion
    }
}
