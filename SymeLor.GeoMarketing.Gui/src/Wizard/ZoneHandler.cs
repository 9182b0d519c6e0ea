/*
 * Configures and runs a wizard step that builds drive-time or distance zones around the objects of
 * a location layer into a point layer. Properties collect the settings, and the LocationLayer and
 * TargetLayer setters open layers and note which ones they opened. Execute snapshots the relation
 * count, creates the zone layer if none was chosen, opens a transaction, adds the result columns,
 * calls the router, then optionally clips, imports or links data, and exports the zones to another
 * layer. Execute leaves the zone layer's transaction open: Commit or Rollback ends it, and Close
 * saves and closes whatever this handler opened.
 */
using System;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Api.Routing;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text;
using System.Globalization;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using ProjectResourceType = SymeLor.GeoMarketing.Api.ProjectResourceType;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
	/// <summary>
	/// Zusammenfassung für ZoneHandler.
	/// </summary>
	internal class ZoneHandler
	{
		private Progress _Progress;
		private Project _Project;
		private GuiManager _GuiManager;
		private Layer _LocationLayer;
		private Layer _TargetLayer;
		private BaseWizard _CreateZonesWizard;
		/// <summary>
		/// True only when this handler loaded the location layer itself, so it is the one to close
		/// it.
		/// </summary>
		private bool _CloseLocationLayer;
		private bool _CloseTargetLayer;
		private bool _OnlySelected;
		/// <summary>
		/// True while the current target layer was made by this handler; Rollback and the
		/// TargetLayer setter delete it then.
		/// </summary>
		private bool _TargetLayerCreated;
		/// <summary>
		/// The GuiManager's previous progress-event setting, saved by attachToProgress and restored
		/// by detachFromProgress.
		/// </summary>
		private bool _OldIgnoreProgressEvents;
		private string _NewZoneLayerName = GuiManager.StringTable.Get("ZonesNewZoneLayerName");
		private string _NewZoneBoundsColumnName = GuiManager.StringTable.Get("ZoneBoundsColumnName");
		private string _NewZoneLocationColumnName = GuiManager.StringTable.Get("ZoneLocationColumnName");
		private string _NewTypeColumnName = GuiManager.StringTable.Get("ZoneTypeColumnName");
		private string _NewProfileColumnName = GuiManager.StringTable.Get("ZoneProfileColumnName");
		/// <summary>
		/// Column indices on the zone layer, set by CreateColumns and used by ExecuteExportData as
		/// source indices; -1 until then.
		/// </summary>
		private int _ZoneColIndex = -1;
		private int _LocationColIndex = -1;
		private string _ExecutionMessage = "";
		private bool _CreateTimeZones = true;
		private IsochronOverlapMode _OverlapMode = IsochronOverlapMode.NearestCenter;
		private bool _MakeCompact = true;
		private ProgressControl _ProgressControl;
		private IRoutingProvider[] _RoutingProviders;
		private SpeedProfile _SpeedProfile;
		private RgBrush[] _Brushes;
		private double[] _Bounds;
		private int _SmoothingFactor;
		private string _LocationNameColumnKey = Column.InvalidColumnKey;
		private bool _ExportData;
		private bool _ExportZones = true;
		private bool _ExportLocations = true;
		private bool _ImportData;
		private Layer _ImportSourceLayer;
		private bool _ImportSourceLayerOpened;
		private ImportColumnMatching[] _ImportColumnMatching;
		private Layer _ExportTargetLayer;
		private int _ErrorCount;
		/// <summary>
		/// Keys of the result columns on the zone layer, filled by CreateColumns and passed to the
		/// router in CreateZones.
		/// </summary>
		private string _ZoneColumnKey = Column.InvalidColumnKey;
		private string _LocationColumnKey = Column.InvalidColumnKey;
		private string _TypeColumnKey = Column.InvalidColumnKey;
		private string _ProfileColumnKey = Column.InvalidColumnKey;
		private List<Column> _LocationColumns = new List<Column>();
		private string _DataColumnName;
		private bool _UseInfrastructure;
		private string[] _ZoneBoundsColumnKeys;
		private bool _UseZoneBoundsColumns;
		private Column _ClipColumn;
		private Column _LocationColumn;
		private Layer _ClipLayer;
		private bool _LinkColumns = true;
		private int _RelationCount = int.MaxValue;   // the project's relations before the run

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

		public string[] ZoneBoundsColumnKeys
		{
			get { return _ZoneBoundsColumnKeys; }
			set { _ZoneBoundsColumnKeys = value; }
		}

		public bool UseZoneBoundsColumns
		{
			get { return _UseZoneBoundsColumns; }
			set { _UseZoneBoundsColumns = value; }
		}

		public bool UseInfrastructure
		{
			get { return _UseInfrastructure; }
			set { _UseInfrastructure = value; }
		}

		public bool LinkColumns
		{
			get { return _LinkColumns; }
			set { _LinkColumns = value; }
 		}

		public string DataColumnName
		{
			get { return _DataColumnName; }
			set { _DataColumnName = value; }
		}

        public bool OnlySelected
        {
            get { return _OnlySelected; }
            set { _OnlySelected = value; }
        }

		public string NewZoneLayerName
		{
			get { return _NewZoneLayerName; }
			set { _NewZoneLayerName = value; }
		}

		public string ExecutionMessage
		{
			get
			{
				return _ExecutionMessage;
			}
		}

		public Layer LocationLayer
		{
			get { return _LocationLayer; }
			set
			{
				// Assigning the layer already held does nothing, so it is neither reloaded nor
				// closed.
				if (_LocationLayer == value) return;
				if (_LocationLayer != null && _CloseLocationLayer)
				{
					_Project.CloseResource(_LocationLayer);
				}
				_LocationLayer = value;
				// Loads the layer if it is not open yet and records that this handler must close
				// it later; an already open layer is left open.
				if (!_LocationLayer.IsLocalOpen)
				{
					_Project.LoadResource(_LocationLayer);
					_CloseLocationLayer = true;
				}
				else
				{
					_CloseLocationLayer = false;
				}
				// A selection on the new layer switches to selected-only mode, but the flag is
				// never cleared here when there is none.
				if (_LocationLayer.IsAnySelected()) _OnlySelected = true;
				GetLocationColumns();
			}
		}

		public Layer ClipLayer
		{
			get { return _ClipLayer; }
			set { _ClipLayer = value; }
		}

		public IRoutingProvider[] RoutingProviders
		{
			get { return _RoutingProviders; }
			set { _RoutingProviders = value; }
		}

		public bool CreateTimeZones
		{
			get { return _CreateTimeZones; }
			set { _CreateTimeZones = value; }
		}

		public SpeedProfile SpeedProfile
		{
			get { return _SpeedProfile; }
			set { _SpeedProfile = value; }
		}

		public IsochronOverlapMode OverlapMode
		{
			get { return _OverlapMode; }
			set { _OverlapMode = value; }
		}

		public bool MakeCompact
		{
			get { return _MakeCompact; }
			set { _MakeCompact = value; }
		}

		public RgBrush[] Brushes
		{
			get { return _Brushes; }
			set { _Brushes = value; }
		}

		public double[] Bounds
		{
			get { return _Bounds; }
			set { _Bounds = value; }
		}

		public int SmoothingFactor
		{
			get { return _SmoothingFactor; }
			set { _SmoothingFactor = value; }
		}

		public string LocationNameColumnKey
		{
			get { return _LocationNameColumnKey; }
			set { _LocationNameColumnKey = value; }
		}

		public bool ExportData
		{
			get { return _ExportData; }
			set { _ExportData = value; }
		}

		public bool ExportZones
		{
			get { return _ExportZones; }
			set { _ExportZones = value; }
		}

		public bool ExportLocations
		{
			get { return _ExportLocations; }
			set { _ExportLocations = value; }
		}


        public bool ImportData
		{
			get { return _ImportData; }
			set { _ImportData = value; }
		}

		public Layer ImportSourceLayer
		{
			get { return _ImportSourceLayer; }
			set { _ImportSourceLayer = value; }
		}

		public bool ImportSourceLayerOpened
		{
			get { return _ImportSourceLayerOpened; }
			set { _ImportSourceLayerOpened = value; }
		}

		public ImportColumnMatching[] ImportColumnMatching
		{
			get { return _ImportColumnMatching; }
			set { _ImportColumnMatching = value; }
		}

		public Layer ExportTargetLayer
		{
			get { return _ExportTargetLayer; }
			set { _ExportTargetLayer = value; }
		}

		public Layer TargetLayer
		{
			get { return _TargetLayer; }
			set
			{
				// Unlike LocationLayer, null is accepted and simply leaves no target layer to
				// load.
				if (_TargetLayer == value) return;
				if (_TargetLayer != null && _CloseTargetLayer)
				{
					_Project.CloseResource(_TargetLayer);
				}
				// The layer the data step made for the zones goes again when another one is chosen.
				if (_TargetLayer != null && _TargetLayerCreated)
				{
					_Project.DeleteResource(_TargetLayer);
				}
				_TargetLayer = value;
				if (_TargetLayer != null)
				{
					if (!_TargetLayer.IsLocalOpen)
					{
						_Project.LoadResource(_TargetLayer);
						_CloseTargetLayer = true;
					}
					else
					{
						_CloseTargetLayer = false;
					}
				}
				// A layer assigned from outside is never counted as created, so Rollback will not
				// delete it.
				_TargetLayerCreated = false;
			}
		}



		/// <summary>
		/// Returns a fresh list of the project's location layers, sorted with LayerComparer, on
		/// every read.
		/// </summary>
		public List<Layer> LocationLayers
		{
			get
			{
				List<Layer> lls = new List<Layer>();
				for (int i = 0; i < _Project.Layers.Count; i++)
				{
					if (_Project.Layers[i].Type == LayerType.Location)
					{
						lls.Add(_Project.Layers[i]);
					}
				}
				lls.Sort(new LayerComparer());
				return lls;
			}
		}

		/// <summary>
		/// The first entry is a unique name string offered for a new layer; after it come the
		/// sorted point layers that are neither segmented nor have a member layer, so the list
		/// mixes a string with Layer objects.
		/// </summary>
		public ArrayList TargetLayers
		{
			get
			{
				ArrayList ls = new ArrayList();
				ls.Add(_Project.GetUniqueResourceName(GuiManager.StringTable.Get("CreateNewCircleLayer"), ProjectResourceType.Layer));
				List<Layer> lays = new List<Layer>();
				for (int i = 0; i < _Project.Layers.Count; i++)
				{
					if (_Project.Layers[i].Type == LayerType.Poi && !_Project.Layers[i].IsSegmented && _Project.Layers[i].MemberLayer == null)
					{
						lays.Add(_Project.Layers[i]);
					}
				}
				lays.Sort(new LayerComparer());
				ls.AddRange(lays.ToArray());
				return ls;
			}
		}

		/// <summary>
		/// _Project is set first because the LocationLayer and TargetLayer setters called below use
		/// it to load layers.
		/// </summary>
		public ZoneHandler(Project project, BaseWizard wizard)
		{
			_Project = project;
			_GuiManager = GuiManager.Instance;
			Layer l = null;
			// The active work layer is preferred over the active layer table; a location layer
			// presets LocationLayer, an unsegmented point layer presets TargetLayer, and any other
			// type is ignored.
			if (_GuiManager.GetActiveWorkLayer() != null)
			{
				l = _GuiManager.GetActiveWorkLayer().Layer;
			}
			else if (_GuiManager.GetActiveLayerTable() != null)
			{
				l = _GuiManager.GetActiveLayerTable();
			}
			if (l != null)
			{
				if (l.Type == LayerType.Location)
				{
					LocationLayer = l;
				}
				else if (l.Type == LayerType.Poi && !l.IsSegmented)
				{
					TargetLayer = l;
				}
			}
			_CreateZonesWizard = wizard;
			// Replaces the field's start value with a name that no layer in the application's
			// project has yet.
			_NewZoneLayerName = GuiComponentAccessor.Instance.RegioApplication.Project.GetUniqueResourceName(GuiManager.StringTable.Get("ZonesNewZoneLayerName"), ProjectResourceType.Layer);
		}


		public IRoutingProvider[] GetRoutingProviders()
		{
			return _Project.Application.RouterApi.GetProviders();
		}

        /// <summary>
        /// Offers the point and polygon layers of the project, skipping the current target and
        /// location layers, followed by the application's external data layers of those two types.
        /// </summary>
        public Layer[] GetExportImportLayers()
        {
            List<Layer> res = new List<Layer>();
            foreach(Layer l in _Project.Layers)
            {
                if (l == _TargetLayer) continue;
                if (l == _LocationLayer) continue;
                if (l.Type == LayerType.Point || l.Type == LayerType.Polygon)
                {
                    res.Add(l);
                }
            }
            res.AddRange(GuiComponentAccessor.Instance.RegioApplication.GetExternalDataLayers(new LayerType[] { LayerType.Point, LayerType.Polygon }));
            return res.ToArray();

        }

		/// <summary>
		/// Creates the zone layer only when none is set, taking the location layer's projection, so
		/// LocationLayer must be set beforehand; later calls return the same layer.
		/// </summary>
		public Layer CreateAndGetTargetLayer()
		{
			if (_TargetLayer == null)
			{
				_TargetLayer = _Project.NewLayer(_Project.GetUniqueResourceName(_NewZoneLayerName, ProjectResourceType.Layer), LayerType.Poi, null);
				if (!_TargetLayer.IsLocalOpen)
				{
					_Project.LoadResource(_TargetLayer);
					_CloseTargetLayer = true;
				}
				else
				{
					_CloseTargetLayer = false;
				}
				_TargetLayer.DefaultProjection = _LocationLayer.DefaultProjection.Clone();
				_TargetLayerCreated = true;
				_ExecutionMessage += GuiManager.StringTable.Get("CreateZones_LayerCreated", _TargetLayer.Name);
			}
			return _TargetLayer;
		}


		public void Rollback()
		{
			// Undoes the zone layer's open transaction first, then removes relations and, if this
			// handler made the layer, the layer itself.
			if (_TargetLayer != null)
			{
				_TargetLayer.RollbackTransaction();
			}
			// The relations the run made (the links', the zones' to their locations) are in no
			// transaction; they go, whether the zone layer is new or existing.
			for (int i = _Project.Relations.Count - 1; i >= _RelationCount; i--)
				_Project.DeleteRelation(_Project.Relations[i]);
			if (_TargetLayerCreated)
			{
				// The layer is closed before it is deleted, and the fields are reset so a later
				// Close or setter does not touch the deleted layer.
				if (_CloseTargetLayer)
				{
					_Project.CloseResource(_TargetLayer);
				}
				_CloseTargetLayer = false;
				_Project.DeleteResource(_TargetLayer);
				_TargetLayer = null;
				_TargetLayerCreated = false;
			}
		}


		public void Close()
		{
			// The target layer is saved only when this handler loaded it; a layer that was already
			// open is left to its owner unsaved.
			if (_TargetLayer != null)
			{
				if (_CloseTargetLayer)
				{
					_TargetLayer.Save();
					_Project.CloseResource(_TargetLayer);
					_CloseTargetLayer = false;
				}
			}
			if (_LocationLayer != null)
			{
				if (_CloseLocationLayer)
				{
					_Project.CloseResource(_LocationLayer);
				}
			}
			if (_ImportSourceLayer != null)
			{
				if (_ImportSourceLayerOpened)
				{
					_Project.CloseResource(_ImportSourceLayer);
				}
			}
		}

		public void Commit()
		{
			// Commits the zone layer's transaction and, if the active map does not show the layer
			// yet, inserts it there with a semi-transparent black pen.
			if (_TargetLayer != null)
			{
				_TargetLayer.CommitTransaction();
				Map m = _GuiManager.GetActiveMap();
				if (m != null && !m.ContainsLayer(_TargetLayer.Key))
				{
					MapLayer ml = m.InsertSorted(_TargetLayer);
					ml.Presentations.Individual.SetPen(-3, new RgPen(Color.FromArgb(100, Color.Black)), AttributeUpdateType.All);
				}

			}

		}


		public bool Execute(ProgressControl pc)
		{
			// Without a router module the run cannot start, and the exception reaches the caller
			// since it is thrown before the try block.
			if (!_Project.Application.IsRouterPresent)
			{
				throw new RegioApplicationException(ExceptionReason.ModuleLICRead, "No router present!");
			}
			// The message is cleared and the relation count taken before anything changes, so
			// Rollback can later delete only the relations this run adds.
			_ExecutionMessage = "";
			_RelationCount = _Project.Relations.Count;
			// Creates and loads a fresh layer when none was chosen and a location layer is set.
			// _TargetLayerCreated marks it so that Rollback deletes it again on failure.
			if (_TargetLayer == null && _LocationLayer != null)
			{
				_TargetLayer = _Project.NewLayer(_Project.GetUniqueResourceName(_NewZoneLayerName, ProjectResourceType.Layer), LayerType.Poi, null);
				_Project.LoadResource(_TargetLayer);
				_TargetLayer.DefaultProjection = _LocationLayer.DefaultProjection.Clone();
				_CloseTargetLayer = true;
				_TargetLayerCreated = true;
			}
			// Also true when CreateAndGetTargetLayer made the layer earlier; its own message was
			// cleared above, so the text appears once.
			if (_TargetLayerCreated)
			{
				_ExecutionMessage += GuiManager.StringTable.Get("CreateZones_LayerCreated", _TargetLayer.Name) + " ";
			}

			if (_LocationLayer != null && _TargetLayer != null)
			{
				_ProgressControl = pc;
				attachToProgress();
				try
				{
					// All zone-layer changes below run inside this transaction, which Execute does
					// not commit on success.
					_TargetLayer.StartTransaction("TA_CreateZones");
					CreateColumns();
                    int[] usedLocationKeys;
                    // A null result means every location got its zones; otherwise it is a
                    // comma-separated list of the location names the router left out.
                    string res = CreateZones(out usedLocationKeys);
                    if (res == null)
                    {
                        _ExecutionMessage += GuiManager.StringTable.Get("CreateZones_Successfull") + " ";
                    }
                    else
                    {
                        _ExecutionMessage += GuiManager.StringTable.Get("CreateZones_Suppressed", res) + " ";
                    }
                    // Clipping needs the Editor feature and a clip layer, and receives only the
                    // keys of locations that actually got zones.
                    if (FeatureManager.SupportsFeature("Editor") && ClipLayer != null)
                    {
                        ExecuteClip(usedLocationKeys);
                    }
                   
					if (_ImportData)
					{
						// Linking makes zone columns computed from the source layer's columns,
						// whereas importing copies the values once.
						if (_LinkColumns)
						{
							ExecuteLinkData();
						}
						else
						{
							ExecuteImportData();
						}
						_ExecutionMessage += GuiManager.StringTable.Get("Zones_ImportSuccessfull") + " ";
					}
					if (_ExportData)
					{
						ExecuteExportData();
					}
				}
				catch (TransactionCancelledException)
				{
					// A cancellation and any other exception are handled alike: progress events
					// are restored, the run is undone and false is returned, so the exception is
					// not passed on.
					detachFromProgress();
					Rollback();
					return false;
				}
				catch
				{
					detachFromProgress();
					Rollback();
					return false;
				}
                detachFromProgress();
				return true;
			}
			else
			{
				// Reached when no location layer was set, because a target layer is then neither
				// given nor created.
				GuiMessages.ShowError("ErrorCreatingZones");
				return false;
			}
		}

        private void ExecuteClip(int[] usedLocationKeys)
        {
            GuiComponentAccessor.Instance.RegioApplication.Project.ClipZones(_TargetLayer, _ClipLayer, _LocationLayer, ClipColumn, LocationColumn, usedLocationKeys);
        }

        private void ExecuteExportData()
        {

            // The export layer is loaded here if needed and closed again afterwards, on success as
            // on failure.
            bool closeLayer = false;
            if (!_ExportTargetLayer.IsLocalOpen)
            {
                _Project.LoadResource(_ExportTargetLayer);
                closeLayer = true;
            }
            _ExportTargetLayer.StartTransaction("TA_InsertZoneValues");
            try
            {
                ImportColumnMatching[] icms = null;
                // Both flags give two matchings, exactly one gives one, and neither throws; that
                // exception is caught below, rolled back, rethrown and then turns into a false
                // result in Execute.
                if (_ExportLocations && _ExportZones)
                {
                    icms = new ImportColumnMatching[2];
                }
                else if (_ExportLocations ^ _ExportZones)
                {
                    icms = new ImportColumnMatching[1];
                }
                else
                {
                    throw new ArgumentException("No Data to transfer");
                }
                int i = 0;
                if (_ExportZones)
                {
                    // Each matching takes its values from the zone layer's column index found by
                    // CreateColumns and overwrites a String column of the same name on the export
                    // layer.
                    icms[i] = new ImportColumnMatching(_NewZoneBoundsColumnName, Column.InvalidColumnKey, _NewZoneBoundsColumnName, _NewZoneBoundsColumnName, LayerColumnType.String, ColumnImportAction.Overwrite, _ZoneColIndex, true, null);
                    i++;
                }
                if (_ExportLocations)
                {
                    icms[i] = new ImportColumnMatching(_NewZoneLocationColumnName, Column.InvalidColumnKey, _NewZoneLocationColumnName, _NewZoneLocationColumnName, LayerColumnType.String, ColumnImportAction.Overwrite, _LocationColIndex, true, null);
                    i++;
                }
                ImportAdapter ia = _ExportTargetLayer.CreateImportAdapter();
                if (!checkExportConfiguration(icms))
                {
                    throw new ArgumentException("Column config wrong");
                }
                ia.ImportColumnMatchings = icms;
                // For a point export layer the zone layer pushes data by clipping; for any other
                // type it pushes to contained objects.
                if (_ExportTargetLayer.Type == LayerType.Poi)
                {
                    LayerImportResult[] res = _TargetLayer.PushData_Clipped(ia);
                    // A null result is treated as a cancel: the import is ended with its cancel
                    // flag and the exception makes the catch below roll back.
                    if (res == null)
                    {
                        ia.EndImport(true);
                        throw new TransactionCancelledException();
                    }
                    // The number of returned results is kept as the error count.
                    _ErrorCount = res.Length;
                    ia.EndImport(false);
                }
                else
                {
                    LayerImportResult[] res = _TargetLayer.PushData_ContainedObjects(ia);
                    if (res == null)
                    {
                        ia.EndImport(true);
                        throw new TransactionCancelledException();
                    }
                    _ErrorCount = res.Length;
                    ia.EndImport(false);
                }
                _ExportTargetLayer.CommitTransaction();
            }
            catch (TransactionCancelledException)
            {
                _ExportTargetLayer.RollbackTransaction();
                if (closeLayer) _Project.CloseResource(_ExportTargetLayer);
                throw;
            }
            catch
            {
                _ExportTargetLayer.RollbackTransaction();
                if (closeLayer) _Project.CloseResource(_ExportTargetLayer);
                throw;
            }
            // The layer is saved and closed only if this method loaded it.
            if (closeLayer)
            {
                _ExportTargetLayer.Save();
                _Project.CloseResource(_ExportTargetLayer);
            }

        }

        private void ExecuteLinkData()
        {
            // The check may add missing target columns and writes their keys back into the
            // matchings before the links are built.
            if (!checkTargetConfiguration(_ImportColumnMatching))
            {
                throw new ArgumentException("Column config wrong");
            }

            for (int i = 0; i < _ImportColumnMatching.Length; i++)
            {
                // A source index of -1 links to the source layer's first column in record
                // numbering mode; any other index links to that column as a share of value.
                if (_ImportColumnMatching[i].SourceColumnIndex == -1)
                {
                    Column targetCol = _TargetLayer.Columns[_ImportColumnMatching[i].TargetColumnKey];
                    Column sourceCol = _ImportSourceLayer.Columns[0];//always the Row Number or the ID column.
                    targetCol.LinkToSourceColumn(sourceCol, ColumnCalculationMode.RECORDNUMMERING, null);
                }
                else
                {
                    Column targetCol = _TargetLayer.Columns[_ImportColumnMatching[i].TargetColumnKey];
                    Column sourceCol = _ImportSourceLayer.Columns[_ImportColumnMatching[i].SourceColumnIndex];
                    targetCol.LinkToSourceColumn(sourceCol, ColumnCalculationMode.SHAREOFVALUE, null);
                }
            }
        }

        private void ExecuteImportData()
        {
            // The adapter is created before the check, so a failed check leaves an adapter that is
            // never ended.
            ImportAdapter ia = _TargetLayer.CreateImportAdapter();
            if (!checkTargetConfiguration(_ImportColumnMatching))
            {
                throw new ArgumentException("Column config wrong");
            }
            ia.ImportColumnMatchings = _ImportColumnMatching;
            // Point sources are split either by the background layers' distribution data or by
            // clipping; other sources push into the containing zone object.
            if (_ImportSourceLayer.Type == LayerType.Poi)
            {
                LayerImportResult[] res = null;
                if (_UseInfrastructure)
                {
                    Column[] cols = null;
                    Layer[] l = GetTransferLayers(out cols);
                    res = _ImportSourceLayer.PushData_WeightedPointDistribution(ia, l, cols);
                }
                else
                {
                    res = _ImportSourceLayer.PushData_Clipped(ia);
                }

                // As in the export, null stands for a cancel and is turned into a
                // TransactionCancelledException after ending the import with its cancel flag.
                if (res == null)
                {
                    ia.EndImport(true);
                    throw new TransactionCancelledException();
                }
                _ErrorCount = res.Length;
                ia.EndImport(false);
            }
            else
            {
                LayerImportResult[] res = _ImportSourceLayer.PushData_ContainingObject(ia);
                if (res == null)
                {
                    ia.EndImport(true);
                    throw new TransactionCancelledException();
                }
                _ErrorCount = res.Length;
                ia.EndImport(false);
            }
        }

        /// <summary>
        /// checks if there are corresponding background project with distribution information
        /// </summary>
        /// <returns></returns>
        private Layer[] GetTransferLayers(out Column[] columns)
        {

            // Only layers whose metadata flag equals "true" in any letter case are collected, from
            // every available background project.
            List<Layer> res = new List<Layer>();
            BackgroundProject[] bps = GuiComponentAccessor.Instance.RegioApplication.BackgroundProjectTree.AvailableBackgroundProjects;
            foreach (BackgroundProject bgp in bps)
            {
                foreach (Layer l in bgp.Layers)
                {
                    if (l.Metadata != null && l.Metadata.ContainsKey("LayerProvidesDataDistribution") && l.Metadata["LayerProvidesDataDistribution"].ToLower(CultureInfo.InvariantCulture).Equals("true"))
                    {
                        res.Add(l);
                    }
                }
            }
            // The returned columns line up with the returned layers by index; an entry stays null
            // when its layer has no flagged column.
            columns = new Column[res.Count];
            for (int i = 0; i < res.Count; i++)
            {
                Layer l = res[i];
                columns[i] = null;
                for (int j = 0; j < l.Columns.Count; j++)
                {
                    // The loop does not stop at a match, so when several columns are flagged the
                    // last one wins.
                    Column c = l.Columns[j];
                    if (c.Metadata.ContainsKey("ColumnProvidesDataDistribution") && c.Metadata["ColumnProvidesDataDistribution"].ToLower(CultureInfo.InvariantCulture).Equals("true"))
                    {
                        columns[i] = c;
                    }
                }
            }
            return res.ToArray();
        }

        /// <summary>
        /// Makes sure each matching has a target column on the zone layer, creating one named after
        /// the source column, 50 wide and at position -1, when its key is invalid or unknown.
        /// </summary>
        private bool checkTargetConfiguration(ImportColumnMatching[] ics)
		{
			try
			{
				for (int i = 0; i < ics.Length; i++)
				{
					//Überprüfen, die Spalte neu ist
					if (ics[i].TargetColumnKey == Column.InvalidColumnKey)
					{
						int index = -1;
						Column c = _TargetLayer.InsertColumn(ics[i].SourceColumnName, ics[i].TargetColumnType, index, 50);
						if (c != null)
						{
							if (c.Type == LayerColumnType.Double)
							{
								// A new Double column copies its decimal places from the source
								// column, so the source index must be valid for such a matching.
								c.DecimalPlaces = _ImportSourceLayer.Columns[ics[i].SourceColumnIndex].DecimalPlaces;
							}
							// The new key and name are written back into the matching, which also
							// changes the array held by the ImportColumnMatching property.
							ics[i].TargetColumnKey = c.Key;
							ics[i].TargetColumnName = c.Name;
						}
						else
						{
							// Here and in the catch the execution message is replaced, not
							// appended to.
							_ExecutionMessage = GuiManager.StringTable.Get("DataTransferCreatingColumnCancelled");
							return false;
						}
					}
					else
					{
						//falls TargetColumnKey gesetzt, aber in diesem Layer nicht vorhanden
						if (!_TargetLayer.Columns.Exist(ics[i].TargetColumnKey.ToString()))
						{
							Column c = _TargetLayer.InsertColumn(ics[i].SourceColumnName, ics[i].TargetColumnType, -1, 50);
							if (c != null)
							{
								if (c.Type == LayerColumnType.Double)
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
			// Only for point sources, any matching that sends a String source column into a
			// non-String target column triggers a Yes/No question; No makes the check fail.
			if (_ImportSourceLayer.Type == LayerType.Poi)
			{
				List<ImportColumnMatching> icl = new List<ImportColumnMatching>();
				for (int i = 0; i < ics.Length; i++)
				{
					if (ics[i].SourceColumnIndex != -1 && _ImportSourceLayer.Columns[ics[i].SourceColumnIndex].Type == LayerColumnType.String && _TargetLayer.Columns[ics[i].TargetColumnKey.ToString()].Type != LayerColumnType.String)
					{
						icl.Add(ics[i]);
					}
				}
				if (icl.Count > 0)
				{
					string ask = GuiManager.StringTable.Get("LayerTransferTypeConversionError") + "\n" + GuiManager.StringTable.Get("LayerTransferErrorWillBeZero") + "\n" + GuiManager.StringTable.Get("LayerTransferAskContinue");
					if (MessageBox.Show(_CreateZonesWizard, ask, GuiManager.StringTable.Get("LayerTransferErrorCaption"), MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes) return true;
					else return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Works like checkTargetConfiguration but adds new columns to the export layer; both
		/// matchings built by ExecuteExportData carry the invalid key and String type, so each
		/// takes the first branch and its Double step does not run.
		/// </summary>
		private bool checkExportConfiguration(ImportColumnMatching[] ics)
		{
			try
			{
				for (int i = 0; i < ics.Length; i++)
				{
					//Überprüfen, die Spalte neu ist
					if (ics[i].TargetColumnKey == Column.InvalidColumnKey)
					{
						int index = -1;
						Column c = _ExportTargetLayer.InsertColumn(ics[i].SourceColumnName, ics[i].TargetColumnType, index, 50);
						if (c != null)
						{
							if (c.Type == LayerColumnType.Double)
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
						//falls TargetColumnKey gesetzt, aber in diesem Layer nicht vorhanden
						if (!_TargetLayer.Columns.Exist(ics[i].TargetColumnKey.ToString()))
						{
							Column c = _TargetLayer.InsertColumn(ics[i].SourceColumnName, ics[i].TargetColumnType, -1, 50);
							if (c != null)
							{
								if (c.Type == LayerColumnType.Double)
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
        
		private string CreateZones(out int[] usedLocationKeys)
		{
			// Names and points both come from the same key choice, so element i of each belongs to
			// the same location object.
			string[] centerNames = GetCenterNames();
			Point[] centerPoints = GetCenterPoints(out usedLocationKeys);
            

			CreateZoneParams czp = new CreateZoneParams();
			czp.ZoneLayer = _TargetLayer;
			czp.RoutingProviders = _RoutingProviders;
			// The bounds count minutes when time zones are wanted and kilometres otherwise, always
			// measured outward from each center.
			czp.IsochronCalcMode = _CreateTimeZones ? IsochronCalcMode.Minutes : IsochronCalcMode.Kilometers;
			czp.IsochronOverlapMode = _OverlapMode;
			czp.IsochronDirection = IsochronDirection.FromCenter;
			czp.SpeedProfile = _SpeedProfile;
			czp.MakeCompact = _MakeCompact;
			czp.Smoothing = _SmoothingFactor;
			czp.LimitColumnKey = _ZoneColumnKey;
			czp.LocationColumnKey = _LocationColumnKey;
			czp.TypeColumnKey = _TypeColumnKey;
			czp.ProfileColumnKey = _ProfileColumnKey;
			czp.ZoneLocationParams = new ZoneLocationParams[centerPoints.Length];
			for (int i = 0; i < centerPoints.Length; i++)
			{
				czp.ZoneLocationParams[i] = new ZoneLocationParams(centerPoints[i], centerNames[i]);
			}
			// With bound columns every zone gets a limit of 0 and one brush per column key;
			// otherwise there is one zone per bound value; in both cases _Brushes must hold at
			// least as many entries.
			if (_UseZoneBoundsColumns)
			{
				czp.ZoneParams = new ZoneParams[_ZoneBoundsColumnKeys.Length];
				for (int i = 0; i < _ZoneBoundsColumnKeys.Length; i++)
				{
					czp.ZoneParams[i] = new ZoneParams(0, _Brushes[i]);
				}
				czp.ZoneColumnKeys = _ZoneBoundsColumnKeys;
			}
			else
			{
				czp.ZoneParams = new ZoneParams[_Bounds.Length];
				for (int i = 0; i < _Bounds.Length; i++)
				{
					czp.ZoneParams[i] = new ZoneParams(_Bounds[i], _Brushes[i]);
				}
				czp.ZoneColumnKeys = null;
			}
			czp.CenterLayer = _LocationLayer;
			czp.CenterKeys = GetCenterKeys();

			// A data column name is sent with the invalid column key as its bound key; without one
			// both arrays are empty rather than null.
			if (_DataColumnName != null)
			{
				czp.DataColumnNames = new string[] { _DataColumnName };
				czp.BoundColumnKeys = new string[] { Column.InvalidColumnKey };
			}
			else
			{
				czp.DataColumnNames = new string[0];
                czp.BoundColumnKeys = new string[0];
			}
            
			// The returned values are indices into the center arrays and name the locations for
			// which no zone was made.
			int[] unused = _Project.Application.RouterApi.CreateLocationZonesV12(czp);
			
			if (unused != null && unused.Length > 0)
			{
                List<int> removedKeys = new List<int>();
				// Keeps the keys whose position is not listed; for keys {10, 20, 30} and unused
				// {1}, usedLocationKeys becomes {10, 30} and the result names the location of key
				// 20.
				for (int i = 0; i < usedLocationKeys.Length; i++)
				{
                    if (Array.IndexOf(unused, i) < 0) removedKeys.Add(usedLocationKeys[i]);
				}
                usedLocationKeys = removedKeys.ToArray();
				StringBuilder sb = new StringBuilder();
				for (int i = 0; i < unused.Length - 1; i++)
				{
					sb.Append(centerNames[unused[i]] + ", ");
				}
				sb.Append(centerNames[unused[unused.Length - 1]]);
				return sb.ToString();
			}
			return null;
		}

		private string[] GetCenterNames()
		{
			string[] ret = null;
			int[] keys = null;
            // The selection is used only if selected-only mode is on and something is selected;
            // otherwise every object of the layer counts.
            if (_LocationLayer.IsAnySelected() && _OnlySelected)
            {
                keys = _LocationLayer.SelectedKeys;
            }
            else
            {
                keys = _LocationLayer.GetAllObjectKeys();
            }
			ret = new string[keys.Length];
			for (int i = 0; i < ret.Length; i++)
			{
				// Each name is the formatted value of the name column chosen by
				// LocationNameColumnKey, read at the object's row index.
				ret[i] = _LocationLayer.GetFormattedValue(_LocationLayer.GetObjectIndex(keys[i]), _LocationLayer.Columns[_LocationNameColumnKey].Index);
			}
			return ret;
		}

		/// <summary>
		/// Uses the same selection rule as GetCenterNames and GetCenterPoints so the router
		/// receives keys in the same order as names and points.
		/// </summary>
		private int[] GetCenterKeys()
		{
			if (_LocationLayer.IsAnySelected() && _OnlySelected)
			{
				return _LocationLayer.SelectedKeys;
			}
			return _LocationLayer.GetAllObjectKeys();
		}

		private Point[] GetCenterPoints(out int[] selectedKeys)
		{
			Point[] ret = null;
			int[] keys = null;
			if (_LocationLayer.IsAnySelected() && _OnlySelected)
			{
				keys = _LocationLayer.SelectedKeys;
			}
			else
			{
				keys = _LocationLayer.GetAllObjectKeys();
			}
			// The chosen keys are handed out so CreateZones can narrow them to the locations that
			// got zones.
			selectedKeys = keys;
			ret = new Point[keys.Length];
			for (int i = 0; i < ret.Length; i++)
			{
				// A location's center is its object's centroid.
				ret[i] = _LocationLayer.GetObjectCentroid(_LocationLayer.GetObjectIndex(keys[i]));
			}
			return ret;
		}

		private void CreateColumns()
		{
			// Each result column is reused if the zone layer already has one with that name, so
			// running again on the same layer adds no duplicates.
			Column c = _TargetLayer.Columns.GetFirstColumnWithName(_NewZoneLocationColumnName);
			if (c == null)
			{
				c = _TargetLayer.InsertColumn(_NewZoneLocationColumnName, LayerColumnType.String, -1, 32);
			}
			_LocationColumnKey = c.Key;
			_LocationColIndex = c.Index;

			c = _TargetLayer.Columns.GetFirstColumnWithName(_NewZoneBoundsColumnName);
			if (c == null)
			{
				// A new bounds column holds numbers with one decimal place, 50 wide; the location
				// and type columns are text 32 and 3 wide.
				c = _TargetLayer.InsertColumn(_NewZoneBoundsColumnName, LayerColumnType.Double, -1, 50);
				c.DecimalPlaces = 1;
			}
			_ZoneColumnKey = c.Key;
			_ZoneColIndex = c.Index;

			c = _TargetLayer.Columns.GetFirstColumnWithName(_NewTypeColumnName);
			if (c == null)
			{
				c = _TargetLayer.InsertColumn(_NewTypeColumnName, LayerColumnType.String, -1, 3);
			}
			_TypeColumnKey = c.Key;

			// The profile column is only needed with a speed profile; its width follows the
			// profile name and an existing narrower column is widened.
			if (_SpeedProfile != null)
			{
				c = _TargetLayer.Columns.GetFirstColumnWithName(_NewProfileColumnName);
				if (c == null)
				{
					c = _TargetLayer.InsertColumn(_NewProfileColumnName, LayerColumnType.String, -1, _SpeedProfile.Name.Length);
				}
                else if (c.Length < _SpeedProfile.Name.Length)
                {
                    c.Length = _SpeedProfile.Name.Length;
                }
				_ProfileColumnKey = c.Key;
			}
			else
			{
				_ProfileColumnKey = Column.InvalidColumnKey;
			}
		}

		private void attachToProgress()
		{
			// Progress events of the GuiManager are switched off while the run's own handler takes
			// over; the previous setting is returned and stored.
			_OldIgnoreProgressEvents = _GuiManager.IgnoreProgressEvents(true);
			_Project.Application.ProgressStart += new ProgressHandler(Application_ProgressStart);
			_Progress = null;
		}

		private void detachFromProgress()
		{
			_GuiManager.IgnoreProgressEvents(_OldIgnoreProgressEvents);
			// Removing a new delegate instance works because C# delegates compare equal by target
			// and method.
			_Project.Application.ProgressStart -= new ProgressHandler(Application_ProgressStart);
		}

		private void Application_ProgressStart(Progress p)
		{
			// Progress is shown in the given control when one is set, else in a progress dialog
			// owned by the wizard.
			_Progress = p;
			if (_ProgressControl != null)
			{
				_ProgressControl.Init(p);
				_ProgressControl.Refresh();
			}
			else
			{
				_GuiManager.ShowProgressDialog(_CreateZonesWizard, p);
			}
		}

		private void GetLocationColumns()
		{
			// Rebuilds the list from the current location layer's columns each time that layer
			// changes.
			_LocationColumns.Clear();
			for (int i = 0; i < _LocationLayer.Columns.Count; i++)
			{
				_LocationColumns.Add(_LocationLayer.Columns[i]);
			}
		}

	}
}
