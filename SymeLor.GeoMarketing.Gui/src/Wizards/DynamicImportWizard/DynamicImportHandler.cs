/*
 * Runs the dynamic import wizard's work around one DataImporter that it gets from the running
 * application. Most members pass settings and commands straight through to that importer. This
 * class adds its own handling of a target layer it creates, of saved import settings kept in
 * project metadata, and of the steps around writing the result. A layer it creates is tracked by
 * _TargetLayerCreated and is closed and deleted when it is replaced or reset, or when Finish runs,
 * unless WriteResult has cleared the flag first. LoadSettings rebuilds source, mode, target layer,
 * matches and column mappings in that order, since default mappings depend on the earlier steps.
 * StoreOwners takes a snapshot before the import so that AddToMap adds only the owner layers
 * missing from it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Api.Import;
using SymeLor.GeoMarketing.Gui.Import;
using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Api.Geocoding;
using IGeocoderApi = SymeLor.GeoMarketing.Api.Geocoding.IGeocoderApi;

namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard
{
    using ProjectResourceType = SymeLor.GeoMarketing.Api.ProjectResourceType;
    using LayerType = SymeLor.GeoMarketing.Api.LayerType;
    /// <summary>
    /// Implements IImportHandler for the wizard pages and IDisposable so that a created but
    /// unwritten layer and the importer are released when the wizard closes.
    /// </summary>
    internal class DynamicImportHandler : IDisposable, IImportHandler
    {
        /// <summary>
        /// Saved import settings from project metadata. A settings entry with a new name is
        /// inserted at index 0, so the newest entries come first.
        /// </summary>
        List<ImportSettingsWrapper> _ImportSettings = new List<ImportSettingsWrapper>();

        /// <summary>
        /// Owner of dialogs and message boxes. GetDefaultMapScale also casts it to
        /// DynamicImportWizard.
        /// </summary>
        Gui.DynamicWizard.BaseWizard _Wizard;

        /// <summary>
        /// Map picker form created in the constructor and disposed in Dispose.
        /// </summary>
        frmGetPositionFromMap _FrmMap;

        /// <summary>
        /// The importer that does the reading, matching and writing; nearly every property of this
        /// class reads or writes it.
        /// </summary>
        DataImporter _DataImporter;

        /// <summary>
        /// True while the current target layer was made by this handler and has not been written.
        /// Finish, SetTargetLayer, ResetTargetLayer and Dispose delete the layer when this flag is
        /// set; WriteResult clears it so that a written layer is kept.
        /// </summary>
        bool _TargetLayerCreated;

        /// <summary>
        /// Snapshot taken by StoreOwners: for each project layer, the owner and alternative owner
        /// layers it had at that moment. AddToMap compares against it.
        /// </summary>
        Dictionary<Layer, List<Layer>> _OwnerLayers = new Dictionary<Layer, List<Layer>>();


        /// <summary>
        /// Stored here only; no other member of this class reads it.
        /// </summary>
        public ImportUserAction ImportUserAction
        {
            get { return _ImportUserAction; }
            set { _ImportUserAction = value; }
        }
        ImportUserAction _ImportUserAction = ImportUserAction.ExistingFilterSingle;


        /// <summary>
        /// Passed as CredentialsDelegate to data sources that need a login. Shows the password
        /// dialog over the wizard and returns { user, password } on OK, or null when the user
        /// cancels.
        /// </summary>
        public string[] GetCredentialsFromUser(string username, string password)
        {
            using (frmOdbcPassword pwDlg = new frmOdbcPassword(username, password))
            {
                if (pwDlg.ShowDialog(this._Wizard) == System.Windows.Forms.DialogResult.OK)
                    return new string[] { pwDlg.User, pwDlg.Password };
            }
            return null;
        }
        public frmGetPositionFromMap FrmSelectFromMap
        {
            get { return _FrmMap; }
        }

        /// <summary>
        /// Records each layer's owner layers before the import. A layer that has neither an owner
        /// nor alternative owners still gets an empty list, so AddToMap can tell that it existed
        /// when the snapshot was taken.
        /// </summary>
        internal void StoreOwners()
        {
            _OwnerLayers.Clear();
            foreach (Layer layer in GuiComponentAccessor.Instance.RegioApplication.Project.Layers)
            {
                // The guard protects against the same layer showing up twice in the project's
                // collection, which would otherwise make Add throw.
                if (!_OwnerLayers.ContainsKey(layer))
                {
                    _OwnerLayers.Add(layer, new List<Layer>());
                }
                if (layer.OwnerLayer != null)
                {
                    _OwnerLayers[layer].Add(layer.OwnerLayer);
                }
                foreach (Layer item in layer.AlternativeOwnerLayers)
                {
                    _OwnerLayers[layer].Add(item);
                }
            }
        }

        #region IImportHandlerMembers

        /// <summary>
        /// Raised only through FireMatchingChanged, which other wizard code calls.
        /// </summary>
        public event EventHandler MatchingChanged;

        /// <summary>
        /// Raised each time FirstPointConfiguration or SecondPointConfiguration is set.
        /// </summary>
        public event EventHandler FitInChanged;

        public bool CreateAutoIncrementKey
        {
            get { return _DataImporter.CreateAutoIncrementKey; }
            set { _DataImporter.CreateAutoIncrementKey = value; }
        }

        #endregion


        /// <summary>
        /// The importer must exist before anything else. LoadImportSettings reads from the project
        /// that is open when the handler is built.
        /// </summary>
        public DynamicImportHandler()
        {
            _DataImporter = GuiComponentAccessor.Instance.RegioApplication.CreateDataImporter();
            LoadImportSettings();
            _FrmMap = new frmGetPositionFromMap();
        }

        /// <summary>
        /// Deletes a layer that was created for this import and not written, then tells the
        /// importer to finish. Because WriteResult clears _TargetLayerCreated, a successful write
        /// keeps its layer.
        /// </summary>
        public void Finish()
        {
            if (_TargetLayerCreated)
            {
                // Every local open instance has to be closed before DeleteResource, so this loops
                // until IsLocalOpen is false.
                while (_DataImporter.TargetLayer.IsLocalOpen)
                    _DataImporter.TargetLayer.Project.CloseResource(_DataImporter.TargetLayer);
                _DataImporter.TargetLayer.Project.DeleteResource(_DataImporter.TargetLayer);
                _TargetLayerCreated = false;
            }
            _DataImporter.Finish();
        }

        /// <summary>
        /// The (-1, -1) value only satisfies the out rule; the wizard's own call overwrites it. If
        /// Wizard is not a DynamicImportWizard, the cast throws InvalidCastException.
        /// </summary>
        public float GetDefaultMapScale(out System.Drawing.Point centralPoint)
        {
            centralPoint = new System.Drawing.Point(-1, -1);
            return ((DynamicImportWizard)Wizard).GetDefaultMapScale(out centralPoint);
        }

        public Gui.DynamicWizard.BaseWizard Wizard
        {
            get { return this._Wizard; }
            set { this._Wizard = value; }
        }

        public bool Done
        {
            get { return _DataImporter.Done; }
        }

        public bool BackupUpdatedLayer
        {
            get
            {
                return _DataImporter.AdvancedGeocodeSettings.BackupLayer;
            }
            // Reads the settings, changes only BackupLayer and writes the whole value back, so the
            // importer's setter sees the change.
            set
            {
                var settings = _DataImporter.AdvancedGeocodeSettings;
                settings.BackupLayer = value;
                _DataImporter.AdvancedGeocodeSettings = settings;
            }
        }

        public DataImporter DataImporter
        {
            get
            {
                return this._DataImporter;
            }
        }

        public DataImportMode ImportMode
        {
            get { return _DataImporter.ImportMode; }
            set { _DataImporter.ImportMode = value; }
        }

        public IImportDataSource Source
        {
            get
            {
                return _DataImporter.Source;
            }
            // Stores the source on the importer and then calls the change hook.
            set
            {
                _DataImporter.Source = value;
                this.OnSourceChanged();
            }
        }

        public AdvancedGeocodeSettings AdvancedGeocodeSettings
        {
            get
            {
                return _DataImporter.AdvancedGeocodeSettings;
            }
            set
            {
                _DataImporter.AdvancedGeocodeSettings = value;
            }
        }

        public System.Data.DataSet SourcePreview
        {
            get { return _DataImporter.SourcePreview; }
        }

        public System.Data.DataSet TargetLayerPreview
        {
            get { return _DataImporter.TargetLayerPreview; }
        }

        public System.Data.DataSet ResultPreview
        {
            get { return _DataImporter.ResultPreview; }
        }

        public System.Data.DataSet ImportErrors
        {
            get { return _DataImporter.ImportErrors; }
        }

        public int FullErrorCount
        {
            get { return _DataImporter.FullErrorCount; }
        }

        public IEnumerable<PairOf<object[]>> FullErrorData
        {
            get { return _DataImporter.FullErrorData; }
        }

        public bool HasNewMatches
        {
            get
            {
                return _DataImporter.HasNewMatches;
            }
        }

        public Layer TargetLayer
        {
            get
            {
                return _DataImporter.TargetLayer;
            }
        }

        public bool TargetLayerCreated
        {
            get
            {
                return _TargetLayerCreated;
            }
        }

        /// <summary>
        /// Switching targets deletes the previous layer if this handler created it, so that
        /// abandoned new layers do not stay in the project. isNewLayer decides whether the new
        /// layer will be deleted in the same way later.
        /// </summary>
        public void SetTargetLayer(Layer layer, bool isNewLayer)
        {
            if (_TargetLayerCreated)
            {
                while (this._DataImporter.TargetLayer.IsLocalOpen)
                    this._DataImporter.TargetLayer.Project.CloseResource(this._DataImporter.TargetLayer);
                this._DataImporter.TargetLayer.Project.DeleteResource(this._DataImporter.TargetLayer);
            }
            _DataImporter.TargetLayer = layer;
            _TargetLayerCreated = isNewLayer;
        }

        /// <summary>
        /// Does nothing when no target is set. Otherwise it deletes a created layer and leaves the
        /// importer with no target and the flag cleared.
        /// </summary>
        public void ResetTargetLayer()
        {
            if (_DataImporter.TargetLayer != null)
            {
                if (_TargetLayerCreated)
                {
                    while (_DataImporter.TargetLayer.IsLocalOpen)
                        _DataImporter.TargetLayer.Project.CloseResource(_DataImporter.TargetLayer);
                    _DataImporter.TargetLayer.Project.DeleteResource(_DataImporter.TargetLayer);
                }
                _DataImporter.TargetLayer = null;
                _TargetLayerCreated = false;
            }
        }

        public bool ImportInProgress
        {
            get { return _DataImporter.ImportInProgress; }
        }

        public ImportResultCounts Counts
        {
            get
            {
                return _DataImporter.Counts;
            }
        }

        public MatchConfiguration FirstPointConfiguration
        {
            get
            {
                return _DataImporter.FirstPointConfiguration;
            }
            // Setting a match also seeds default column mappings when the importer has none yet,
            // because GetDefaultTargetColumns reserves the match columns. A later SetTargetColumns
            // call, as in LoadSettings, replaces them.
            set
            {
                _DataImporter.FirstPointConfiguration = value;
                TargetColumnConfiguration[] targetColumns = _DataImporter.GetTargetColumns();
                if (targetColumns == null || (targetColumns != null && targetColumns.Length == 0))
                    _DataImporter.SetTargetColumns(GetDefaultTargetColumns());
                FireFitInChanged();
            }
        }

        public MatchConfiguration? SecondPointConfiguration
        {
            get
            {
                return _DataImporter.SecondPointConfiguration;
            }
            // Same sequence as FirstPointConfiguration: store the match, fill default mappings if
            // none exist, and raise FitInChanged.
            set
            {
                _DataImporter.SecondPointConfiguration = value;
                TargetColumnConfiguration[] targetColumns = _DataImporter.GetTargetColumns();
                if (targetColumns == null || (targetColumns != null && targetColumns.Length == 0))
                    _DataImporter.SetTargetColumns(GetDefaultTargetColumns());
                FireFitInChanged();
            }
        }

        public bool OverrideAddressQuality
        {
            // Returns false while there is no importer.
            get { return _DataImporter != null && _DataImporter.OverrideAddressQuality; }
            set
            {
                if (_DataImporter != null)
                {
                    _DataImporter.OverrideAddressQuality = true;
                }
            }
        }

        public int FindBestMatch(object compareValue, bool secondPoint, MatchType matchType)
        {
            return _DataImporter.FindBestMatch(compareValue, secondPoint, matchType);
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the stored list through it.
        /// </summary>
        public ImportSettingsWrapper[] GetImportSettings()
        {
            return _ImportSettings.ToArray();
        }

        /// <summary>
        /// Parses the XML stored under the "ImportSettings" metadata key and keeps each
        /// "ImportSettings" element, at any depth, that ImportSettingsWrapper can read. A broken
        /// entry is skipped on its own. An XML error stops the read, keeps the entries read so far
        /// and raises no error.
        /// </summary>
        void LoadImportSettings()
        {
            try
            {
                _ImportSettings.Clear();
                Project proj = GuiComponentAccessor.Instance.RegioApplication.Project;
                if (proj != null && proj.Metadata.ContainsKey("ImportSettings"))
                {
                    string isData = proj.Metadata["ImportSettings"];
                    using (StringReader srImpSet = new StringReader(isData))
                    {
                        using (XmlReader xrImpSet = XmlReader.Create(srImpSet))
                        {
                            while (xrImpSet.Read())
                            {
                                // IsStartElement also skips end tags and empty text nodes that
                                // carry the same name.
                                if (xrImpSet.Name == "ImportSettings" && xrImpSet.IsStartElement())
                                {
                                    try
                                    {
                                        ImportSettingsWrapper isw = new ImportSettingsWrapper(xrImpSet);
                                        _ImportSettings.Add(isw);
                                    }
                                    catch { }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Replaces an entry with the same name in place, or else inserts the new one at the front,
        /// and then writes the whole list back to project metadata at once.
        /// </summary>
        public void AddImportSettings(string name, ImportSettingsWrapper isw)
        {
            int idx = GetImportSettingsIndex(name);
            if (idx >= 0)
                _ImportSettings[idx] = isw;
            else
                _ImportSettings.Insert(0, isw);
            SaveImportSettings();
        }

        /// <summary>
        /// Compares names with string.Equals, which is ordinal and case-sensitive, so "Import" and
        /// "import" are separate entries. Returns -1 when no entry matches.
        /// </summary>
        int GetImportSettingsIndex(string name)
        {
            for (int i = 0; i < _ImportSettings.Count; i++)
            {
                if (_ImportSettings[i].Name.Equals(name))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Saves only when something was removed.
        /// </summary>
        public void RemoveImportSettings(string name)
        {
            int idx = GetImportSettingsIndex(name);
            if (idx >= 0)
            {
                _ImportSettings.RemoveAt(idx);
                SaveImportSettings();
            }
        }

        /// <summary>
        /// Writes a "Settings" root with a count attribute and lets each wrapper write itself. This
        /// replaces the metadata value or adds it. Nothing is stored when no project is open.
        /// </summary>
        public void SaveImportSettings()
        {
            Project proj = GuiComponentAccessor.Instance.RegioApplication.Project;
            if (proj != null)
            {
                using (StringWriter swImpSet = new StringWriter())
                {
                    using (XmlWriter xwImpSet = XmlWriter.Create(swImpSet))
                    {
                        xwImpSet.WriteStartDocument();
                        xwImpSet.WriteStartElement("Settings");
                        xwImpSet.WriteAttributeString("count", _ImportSettings.Count.ToString(CultureInfo.InvariantCulture));
                        foreach (var item in _ImportSettings)
                            item.SaveTo(xwImpSet);
                        xwImpSet.WriteEndElement();
                        xwImpSet.WriteEndDocument();
                    }
                    // The XmlWriter is disposed above before the text is read, so the writer's
                    // buffered output is flushed into the StringWriter first.
                    if (proj.Metadata.ContainsKey("ImportSettings"))
                        proj.Metadata["ImportSettings"] = swImpSet.ToString();
                    else
                        proj.Metadata.Add("ImportSettings", swImpSet.ToString());
                }
            }
        }

        /// <summary>
        /// Builds the display name from the string table. The import and geocode names take the
        /// source first and the target second; the update name takes the target first. Source and
        /// TargetLayer must be set, or this throws NullReferenceException.
        /// </summary>
        public string GetImportSettingsName()
        {
            if (ImportMode == DataImportMode.Import)
                return GuiManager.StringTable.Get("ImportSettingsName", this.Source.Name, this.TargetLayer.Name);
            else if (this.AdvancedGeocodeSettings.CreateOnMatch)
                return GuiManager.StringTable.Get("GeocodeSettingsName", this.Source.Name, this.TargetLayer.Name);
            else
                return GuiManager.StringTable.Get("UpdateSettingsName", this.TargetLayer.Name, this.Source.Name);
        }

        /// <summary>
        /// All three Correct overloads pass straight through to the importer: the first two act on
        /// a set of source rows, and the last applies chosen geocode results for one row's first
        /// and second point.
        /// </summary>
        public void Correct(int[] sourceRows, Progress progress = null)
        {
            _DataImporter.Correct(sourceRows, progress);
        }

        public void Correct(int[] sourceRows, LayerImportMatching matchType, Progress progress)
        {
            _DataImporter.Correct(sourceRows, matchType, progress);
        }

        public void Correct(int sourceRow, AddressGeocodeResult? firstCorrectedResult, IAddressLocator firstGeocoder, AddressGeocodeResult? secondCorrectedResult, IAddressLocator secondGeocoder)
        {
            _DataImporter.Correct(sourceRow, firstCorrectedResult, firstGeocoder, secondCorrectedResult, secondGeocoder);
        }

        public void SetPreviewMap(Map map)
        {
            _DataImporter.SetPreviewMap(map);
        }

        public void FitInPreviewMap()
        {
            _DataImporter.FitinPreviewMap();
        }

        public TargetColumnConfiguration[] GetTargetColumns()
        {
            return _DataImporter.GetTargetColumns();
        }

        public void SetTargetColumns(TargetColumnConfiguration[] value)
        {
            _DataImporter.SetTargetColumns(value);
        }

        public void StartMatching()
        {
            _DataImporter.StartMatching();
        }

        public void ResetMatching()
        {
            _DataImporter.ResetMatching();
        }

        public void StartTarget()
        {
            _DataImporter.StartTarget();
        }

        public void ResetTarget()
        {
            _DataImporter.ResetTarget();
        }

        /// <summary>
        /// Writes the import in steps: store the geocode quality limits, optionally back up the
        /// layer being updated, let the importer write, set the projection and ID column name on a
        /// newly created layer, save, and add the layer to the active map.
        /// </summary>
        public void WriteResult()
        {
            // For geocoding runs the minimum city and street qualities of the first match are
            // copied into the global TaskSettings.
            if (ImportMode != DataImportMode.Import)
            {
                if(FirstPointConfiguration.MatchMode == ImportPositionMode.Geocode)
                {
                    TaskSettings.GeocodeCityQuality = FirstPointConfiguration.MinimumCityQuality;
                    TaskSettings.GeocodeStreetQuality =  FirstPointConfiguration.MinimumStreetQuality;
                }
            }
            if (ImportMode == DataImportMode.UpdateMapAndTable || ImportMode == DataImportMode.UpdateTable)
            {
                // A backup is made only when an existing layer is updated, not when matches create
                // rows. The layer is exported as a template under a backup name from the string
                // table and imported again into the same folder before any row changes.
                if (BackupUpdatedLayer && !AdvancedGeocodeSettings.CreateOnMatch)
                {
                    // backup layer
                    try
                    {
                        // copy layer as template
                        MemoryStream ms = new MemoryStream();
                        var format = GuiComponentAccessor.Instance.RegioApplication.GetDefaultLayerExportFormat();
                        GuiComponentAccessor.Instance.RegioApplication.Project.ExportLayerAsTemplate(this.TargetLayer, ms, format, true, GuiManager.StringTable.Get("DefaultBackupLayername", TargetLayer.Name));

                        // reload layer as new layer
                        ms.Seek(0L, SeekOrigin.Begin);
                        GuiComponentAccessor.Instance.RegioApplication.Project.ImportTemplate(ms, TargetLayer.Folder, null);
                        ms.Close();
                        ms.Dispose();
                    }
                    catch (Exception ex)
                    {
                        GuiComponentAccessor.HandleUnexpectedException(this, ex);
                    }
                }
            }

            _DataImporter.WriteResult();

            if (ImportMode != DataImportMode.Import)
            {
                if (_TargetLayerCreated)
                {
                    // For coordinate matches, a new layer takes its projection from the layer of
                    // the first match column when one is given as reference (the geocode step sets
                    // none for coordinates: then the new layer keeps its own projection). Any other
                    // mode uses the preview map projection when one exists.
                    if (FirstPointConfiguration.MatchMode == ImportPositionMode.LatLon || FirstPointConfiguration.MatchMode == ImportPositionMode.Spherical)
                    {
                        if (FirstPointConfiguration.MatchColumns != null && FirstPointConfiguration.MatchColumns.Length > 0 && FirstPointConfiguration.MatchColumns[0].Layer != null)
                        {
                        // Tracks whether this method opened the reference layer itself, so that
                        // the finally block closes only what it opened and leaves a layer the user
                        // had open untouched.
                        bool unloadNecessary = false;
                        try
                        {
                            if (!FirstPointConfiguration.MatchColumns[0].Layer.IsLocalOpen)
                            {
                                FirstPointConfiguration.MatchColumns[0].Layer.Project.LoadResource(FirstPointConfiguration.MatchColumns[0].Layer);
                                unloadNecessary = true;
                            }
                            TargetLayer.DefaultProjection = FirstPointConfiguration.MatchColumns[0].Layer.DefaultProjection;
                        }
                        finally
                        {
                            if (unloadNecessary)
                                FirstPointConfiguration.MatchColumns[0].Layer.Project.CloseResource(FirstPointConfiguration.MatchColumns[0].Layer);
                        }
                        }
                    }
                    else
                    {
                        // use projection of current map
                        Projection projection = _DataImporter.GetPreviewMapProjection();
                        if (projection != null)
                            TargetLayer.DefaultProjection = _DataImporter.GetPreviewMapProjection();
                    }

                    // set primary key column alias
                    TargetColumnConfiguration[] targetCols = GetTargetColumns();
                    for (int i = 0; i < targetCols.Length; i++)
                    {
                        if (targetCols[i].TargetColumnKey == TargetLayer.IdColumn.Key)
                        {
                            TargetLayer.IdColumn.Name = Source.Schema[targetCols[i].SourceColumnIndex].Name;
                        }
                    }
                }
            }
            // Saves only when exactly one local instance is open.
            if (TargetLayer.LocalOpenInstances == 1)
                TargetLayer.Save();
            // Cleared before AddToMap, so a later Finish or Dispose keeps the written layer.
            _TargetLayerCreated = false;

            AddToMap(TargetLayer);
        }

        /// <summary>
        /// Puts the written layer into the active map. If there is no active map, it creates one on
        /// an empty layout page when the master page is hidden; otherwise it returns without adding
        /// anything. It then adds owner layers that were not in the StoreOwners snapshot.
        /// </summary>
        private void AddToMap(Layer layer)
        {
            if (layer == null) return;

            var map = GuiComponentAccessor.Instance.ActivatedMap;
            if (map == null)
            {
                if (GuiComponentAccessor.Instance.ActivatedLayoutControl != null
                    && ((LayoutControl)GuiComponentAccessor.Instance.ActivatedLayoutControl).ActivePage.ElementCount == 0 && !((LayoutControl)GuiComponentAccessor.Instance.ActivatedLayoutControl).ShowMasterPage)
                {
                    var section = ((LayoutControl)GuiComponentAccessor.Instance.ActivatedLayoutControl).ActivePage.Section;

                    // The map is placed at 500 units from the section edges. For a 21000 × 29700
                    // section the arguments are 500, 29200, 20500 and 500. The layer key is passed
                    // as the map's initial layer list.
                    map = ((LayoutControl)GuiComponentAccessor.Instance.ActivatedLayoutControl).ActivePage.AddMap(new RECTANGLE(
                        500,
                        section.Height - 500,
                        section.Width - 500,
                        500), new string[] { layer.Key });
                    GuiComponentAccessor.Instance.ActivatedMap = map;
                }
                else
                    return;
            }

            this.SetDefaultQuickInfos(layer, this.GetTargetColumns());

            // Skipped when the map already has the layer, for example when it was just created
            // with this layer's key.
            if (!map.ContainsLayer(layer.Key))
                map.InsertSorted(layer);
            // An owner layer is added when it was missing from this layer's snapshot list. A layer
            // missing from the snapshot altogether, such as a newly created one, gets its owner
            // added by the next check.
            if (layer.OwnerLayer != null && _OwnerLayers.ContainsKey(layer) && _OwnerLayers[layer] != null && _OwnerLayers[layer].IndexOf(layer.OwnerLayer) < 0)
                map.InsertSorted(layer.OwnerLayer);
            if (layer.OwnerLayer != null && !_OwnerLayers.ContainsKey(layer))
                map.InsertSorted(layer.OwnerLayer);
            // The same snapshot rule as for OwnerLayer, applied to each alternative owner.
            foreach (Layer item in layer.AlternativeOwnerLayers)
            {
                if (_OwnerLayers.ContainsKey(layer) && _OwnerLayers[layer] != null && _OwnerLayers[layer].IndexOf(item) < 0)
                    map.InsertSorted(item);
                if (!_OwnerLayers.ContainsKey(layer))
                    map.InsertSorted(item);
            }
        }

        /// <summary>
        /// Keeps the layer's existing default quick infos in their order and appends a "Name: "
        /// entry for each target column whose key they do not already cover. Keys are checked only
        /// against the existing defaults, so two target columns with the same key both get
        /// appended.
        /// </summary>
        private void SetDefaultQuickInfos(Layer selectedTargetLayer, TargetColumnConfiguration[] targetColumns)
        {
            QuickInfoDescription[] neededQIs = new QuickInfoDescription[targetColumns.Length];
            for (int i = 0; i < targetColumns.Length; i++)
            {
                neededQIs[i] = new QuickInfoDescription(targetColumns[i].TargetColumnKey, targetColumns[i].TargetColumnName + ": ", "");
            }

            var defQIs = selectedTargetLayer.GetDefaultQuickInfos();
            var resultQIs = new List<QuickInfoDescription>();
            var alreadyQIKeys = new List<String>();
            for (int i = 0; i < defQIs.Length; i++)
            {
                resultQIs.Add(defQIs[i]);
                alreadyQIKeys.Add(defQIs[i].ColumnKey);
            }
            for (int i = 0; i < neededQIs.Length; i++)
            {
                if (!alreadyQIKeys.Contains(neededQIs[i].ColumnKey))
                    resultQIs.Add(neededQIs[i]);
            }
            selectedTargetLayer.SetDefaultQuickInfos(resultQIs.ToArray());
        }

        public void FireMatchingChanged()
        {
            if (MatchingChanged != null)
                MatchingChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Passes the chosen source rows to the importer, which drops their errors.
        /// </summary>
        internal void RemoveErrors(int[] sourceRows)
        {
            _DataImporter.RemoveErrors(sourceRows);
        }

        void FireFitInChanged()
        {
            if (FitInChanged != null)
                FitInChanged(this, EventArgs.Empty);
        }

        void OnSourceChanged()
        {
        }

        /// <summary>
        /// Builds one mapping per source column. When the rows are placed as points or lines, every
        /// column is imported as static and the target is cleared first. When attributes are
        /// imported into an existing layer, every column starts as "do nothing".
        /// </summary>
        internal TargetColumnConfiguration[] GetDefaultTargetColumns()
        {
            List<TargetColumnConfiguration> targetColumns = new List<TargetColumnConfiguration>();
            List<string> usedColumns = new List<string>();
            if (_DataImporter.ImportMode != DataImportMode.AttributesData)
            {
                // When placing rows, the columns used for matching and the ID column of a member
                // layer are reserved, so no source column gets mapped onto them by name.
                if (FirstPointConfiguration.MatchColumns != null)
                    foreach (var col in FirstPointConfiguration.MatchColumns)
                        usedColumns.Add(col.LayerColumnKey);
                if (_DataImporter.TargetLayer != null && _DataImporter.TargetLayer.MemberLayer != null)
                    usedColumns.Add(_DataImporter.TargetLayer.IdColumn.Key);
            }
            try
            {
                var schema = _DataImporter.Source.Schema;
                int idxPrimarKey = -1;
                // If the schema marks more than one primary key column, the last one wins.
                for (int i = 0; i < schema.Length; i++)
                {
                    if (schema[i].IsPrimaryKey) idxPrimarKey = i;
                }
                for (int i = 0; i < schema.Length; i++)
                {
                    TargetColumnConfiguration tcc = new TargetColumnConfiguration();
                    if (_DataImporter.ImportMode != DataImportMode.AttributesData)
                    {
                        tcc.Action = ColumnImportAction.Static;
                        tcc.ClearBeforeImport = true;
                    }
                    else
                    {
                        tcc.Action = ColumnImportAction.Nothing;
                        tcc.ClearBeforeImport = false;
                    }
                    tcc.SourceColumnIndex = schema[i].Index;
                    // Existing target layer: a source column maps to the first unreserved layer
                    // column with exactly the same name. Given source columns "Id", "Name" and
                    // "City" and a layer with columns "Name" and "City", "Name" and "City" map to
                    // those columns and "Id" gets the unmatched key.
                    if (TargetLayer != null && !_TargetLayerCreated)
                    {
                        bool found = false;
                        foreach (Column col in TargetLayer.Columns)
                        {
                            if (col.Name == schema[i].Name && !usedColumns.Contains(col.Key))
                            {
                                found = true;
                                tcc.TargetColumnKey = col.Key;
                                tcc.TargetColumnName = schema[i].Name;
                                usedColumns.Add(col.Key);
                                break;
                            }
                        }
                        if (!found)
                        {
                            tcc.TargetColumnKey = "-2147483648";
                            tcc.TargetColumnName = schema[i].Name;
                        }
                    }
                    else if (TargetLayer != null && _TargetLayerCreated && idxPrimarKey == i)
                    {
                        if (!usedColumns.Contains(TargetLayer.IdColumn.Key))
                        {
                            tcc.TargetColumnKey = TargetLayer.IdColumn.Key;
                            tcc.TargetColumnName = TargetLayer.IdColumn.Name;
                            usedColumns.Add(TargetLayer.IdColumn.Key);
                        }
                    }
                    else
                    {
                        tcc.TargetColumnKey = "-2147483648";
                        tcc.TargetColumnName = schema[i].Name;
                    }
                    if (_DataImporter.TargetLayer != null)
                    {
                        tcc.TargetLayerKey = _DataImporter.TargetLayer.Key;
                    }
                    tcc.UpdateGeocodeMatch = false;
                    targetColumns.Add(tcc);
                }
            }
            catch
            {
                return new TargetColumnConfiguration[0];
            }
            return targetColumns.ToArray();
        }

        #region IDisposable Members

        /// <summary>
        /// Stops matching and waits for a running import for at most 150 × 100 ms, that is 15
        /// seconds, before finishing. The UI thread is blocked during that wait. Then it disposes
        /// the importer and the map form.
        /// </summary>
        public void Dispose()
        {
            this._DataImporter.ResetMatching();

            for (int idx = 0; this._DataImporter.ImportInProgress && idx < 150; idx++)
                System.Threading.Thread.Sleep(100);

            this.Finish();
            if (_TargetLayerCreated && _DataImporter.TargetLayer != null)
            {
                while (this._DataImporter.TargetLayer.IsLocalOpen)
                    this._DataImporter.TargetLayer.Project.CloseResource(this._DataImporter.TargetLayer);
                this._DataImporter.TargetLayer.Project.DeleteResource(this._DataImporter.TargetLayer);
            }
            this._DataImporter.Dispose();
            if (_FrmMap != null)
            {
                _FrmMap.Dispose();
            }
        }

        #endregion

        #region IImportHandler Members

        /// <summary>
        /// Builds the summary text. Sub-counts are indented by five spaces under their totals, and
        /// each number is put into its string table entry. GetImportSettingsName needs Source and
        /// TargetLayer to be set.
        /// </summary>
        public string GetResultString()
        {
            StringBuilder result = new StringBuilder();
            result.AppendLine(GetImportSettingsName() + ":");
            result.AppendLine();
            result.AppendLine(GuiManager.StringTable.Get("DynamicImportReadFromSource", this.Counts.ReadFromSource));
            result.AppendLine();
            result.AppendLine(GuiManager.StringTable.Get("DynamicImportTotalMatches", this.Counts.TotalMatches));
            result.AppendLine("     " + GuiManager.StringTable.Get("DynamicImportMatchedPerfectly", this.Counts.MatchedPerfectly));
            result.AppendLine("     " + GuiManager.StringTable.Get("DynamicImportMatchedWithAutomaticCorrection", this.Counts.MatchedWithAutomaticCorrection));
            result.AppendLine("     " + GuiManager.StringTable.Get("DynamicImportCorrectedMatchErrors", this.Counts.CorrectedMatchErrors));
            result.AppendLine();
            result.AppendLine(GuiManager.StringTable.Get("DynamicImportTotalTargeted", this.Counts.TotalTargeted));
            result.AppendLine("     " + GuiManager.StringTable.Get("DynamicImportTargetedCorrectly", this.Counts.TargetedCorrectly));
            result.AppendLine("     " + GuiManager.StringTable.Get("DynamicImportCorrectedTargetErrors", this.Counts.CorrectedTargetErrors));
            result.AppendLine();
            result.AppendLine(GuiManager.StringTable.Get("DynamicImportTargetRowsCreated", this.Counts.TargetRowsCreated));
            result.AppendLine(GuiManager.StringTable.Get("DynamicImportTargetRowsChanged", this.Counts.TargetRowsChanged));
            result.AppendLine(GuiManager.StringTable.Get("DynamicImportTargetRowsDeleted", this.Counts.TargetRowsDeleted));

            return result.ToString();
        }

        /// <summary>
        /// Maps a special import column code to its localized default column name. For codes that
        /// name first-point values, line selects the "FirstPoint" variant. Second-point codes have
        /// a single variant. An unknown code returns an empty string.
        /// </summary>
        public static string GetSpecialColumnName(int specialImportColumn, bool line)
        {

            switch (specialImportColumn)
            {
                case -1:
                    return GuiManager.StringTable.Get("Import_DefaultColumnName_Count");
                case -17:
                    if (line)
                        return GuiManager.StringTable.Get("Import_DefaultColumnName_FirstPoint_GcCityQuality");
                    else
                        return GuiManager.StringTable.Get("Import_DefaultColumnName_GcCityQuality");
                case -20:
                    if (line)
                        return GuiManager.StringTable.Get("Import_DefaultColumnName_FirstPoint_GcCorrectedCity");
                    else
                        return GuiManager.StringTable.Get("Import_DefaultColumnName_GcCorrectedCity");
                case -42:
                    if (line)
                        return GuiManager.StringTable.Get("Import_DefaultColumnName_FirstPoint_GcInputCity");
                    else
                        return GuiManager.StringTable.Get("Import_DefaultColumnName_GcInputCity");
                case -24:
                    if (line)
                        return GuiManager.StringTable.Get("Import_DefaultColumnName_FirstPoint_GcCorrectedCityAndDistrict");
                    else
                        return GuiManager.StringTable.Get("Import_DefaultColumnName_GcCorrectedCityAndDistrict");
                case -23:
                    if (line)
                        return GuiManager.StringTable.Get("Import_DefaultColumnName_FirstPoint_GcCorrectedCountryCode");
                    else
                        return GuiManager.StringTable.Get("Import_DefaultColumnName_GcCorrectedCountryCode");
                case -21:
                    if (line)
                        return GuiManager.StringTable.Get("Import_DefaultColumnName_FirstPoint_GcCorrectedDistrict");
                    else
                        return GuiManager.StringTable.Get("Import_DefaultColumnName_GcCorrectedDistrict");
                case -19:
                    if (line)
                        return GuiManager.StringTable.Get("Import_DefaultColumnName_FirstPoint_GcCorrectedPostcode");
                    else
                        return GuiManager.StringTable.Get("Import_DefaultColumnName_GcCorrectedPostcode");
                case -41:
                    if (line)
                        return GuiManager.StringTable.Get("Import_DefaultColumnName_FirstPoint_GcInputPostcode");
                    else
                        return GuiManager.StringTable.Get("Import_DefaultColumnName_GcInputPostcode");
                case -22:
                    if (line)
                        return GuiManager.StringTable.Get("Import_DefaultColumnName_FirstPoint_GcCorrectedStreet");
                    else
                        return GuiManager.StringTable.Get("Import_DefaultColumnName_GcCorrectedStreet");
                case -43:
                    if (line)
                        return GuiManager.StringTable.Get("Import_DefaultColumnName_FirstPoint_GcInputStreet");
                    else
                        return GuiManager.StringTable.Get("Import_DefaultColumnName_GcInputStreet");
                case -18:
                    if (line)
                        return GuiManager.StringTable.Get("Import_DefaultColumnName_FirstPoint_GcStreetQuality");
                    else
                        return GuiManager.StringTable.Get("Import_DefaultColumnName_GcStreetQuality");
                case -16:
                    if (line)
                        return GuiManager.StringTable.Get("Import_DefaultColumnName_FirstPoint_GcTotalQuality");
                    else
                        return GuiManager.StringTable.Get("Import_DefaultColumnName_GcTotalQuality");
                case -33:
                    return GuiManager.StringTable.Get("Import_DefaultColumnName_SecondPoint_GcCityQuality");
                case -36:
                    return GuiManager.StringTable.Get("Import_DefaultColumnName_SecondPoint_GcCorrectedCity");
                case -45:
                    return GuiManager.StringTable.Get("Import_DefaultColumnName_SecondPoint_GcInputCity");
                case -40:
                    return GuiManager.StringTable.Get("Import_DefaultColumnName_SecondPoint_GcCorrectedCityAndDistrict");
                case -39:
                    return GuiManager.StringTable.Get("Import_DefaultColumnName_SecondPoint_GcCorrectedCountryCode");
                case -37:
                    return GuiManager.StringTable.Get("Import_DefaultColumnName_SecondPoint_GcCorrectedDistrict");
                case -35:
                    return GuiManager.StringTable.Get("Import_DefaultColumnName_SecondPoint_GcCorrectedPostcode");
                case -44:
                    return GuiManager.StringTable.Get("Import_DefaultColumnName_SecondPoint_GcInputPostcode");
                case -38:
                    return GuiManager.StringTable.Get("Import_DefaultColumnName_SecondPoint_GcCorrectedStreet");
                case -46:
                    return GuiManager.StringTable.Get("Import_DefaultColumnName_SecondPoint_GcInputStreet");
                case -34:
                    return GuiManager.StringTable.Get("Import_DefaultColumnName_SecondPoint_GcStreetQuality");
                case -32:
                    return GuiManager.StringTable.Get("Import_DefaultColumnName_SecondPoint_GcTotalQuality");
                case -2:
                    return GuiManager.StringTable.Get("Import_DefaultColumnName_TimestampCreated");
                case -3:
                    return GuiManager.StringTable.Get("Import_DefaultColumnName_TimestampUpdated");
                default:
                    return "";
            }
        }

        #endregion

        /// <summary>
        /// Restores a saved setup in a fixed order: source, mode, target layer, matches, column
        /// mappings and then geocode options. Each later step relies on the earlier ones. When the
        /// source cannot be built or initialized, Source is cleared and the method stops.
        /// </summary>
        internal void LoadSettings(ImportSettingsWrapper isw)
        {
            string errorMessage = "";

            //source
            IImportDataSource src = null;
            // Built-in source types are identified by their full type name. Any other type is
            // looked up among the application's data source factories.
            if (typeof(ClipboardDataSource).ToString() == isw.SourceType)
                src = new ClipboardDataSource();
            else if (typeof(TextDataSource).ToString() == isw.SourceType)
                src = new TextDataSource();
            else if (typeof(ODBCDataSource).ToString() == isw.SourceType)
            {
                src = new ODBCDataSource();
                ((ICredentialsDataSource)src).CredentialsDelegate = new CredentialsDelegate(GetCredentialsFromUser);
            }
            else if (typeof(OleDBDataSource).ToString() == isw.SourceType)
                src = new OleDBDataSource();
            else
            {
                foreach (var item in GuiComponentAccessor.Instance.RegioApplication.ImportDataSourceFactories)
                {
                    if (item.Type == isw.SourceType)
                    {
                        src = item.CreateDataSource(Wizard);
                        // Only factory sources that implement ICredentialsDataSource get the
                        // password prompt attached.
                        if (!(src is ICredentialsDataSource)) break;
                        ((ICredentialsDataSource)src).CredentialsDelegate = new CredentialsDelegate(GetCredentialsFromUser);
                        break;
                    }
                }
            }
            bool useExistingFilter = true;
            if (src is ODBCDataSource)
            {
                // An ODBC source is initialized with the MDI parent as its window owner; other
                // sources get only the settings.
                if (((ODBCDataSource)src).InitializeFromSettings(isw.SourceSettings, GuiComponentAccessor.Instance.MdiParent, out errorMessage))
                {
                    Source = src;
                }
                else
                {
                    // Known error codes show a message box. Other codes, including the empty
                    // message left when no source type matched, fail without a message.
                    this.ShowErrorMessage(errorMessage);
                    Source = null;
                    return;
                }
            }
            else
            {
                if (src != null && src.InitializeFromSettings(isw.SourceSettings, out errorMessage))
                {
                    Source = src;
                }
                else
                {
                    this.ShowErrorMessage(errorMessage);
                    Source = null;
                    return;
                }
            }
            //updating mode
            ImportMode = isw.DataImportMode;
            //targetlayer
            Layer targetLayer = GuiComponentAccessor.Instance.RegioApplication.Project.Layers[isw.TargetLayerKey];
            if (targetLayer != null)
            {
                this.SetTargetLayer(targetLayer, false);
            }
            else
            {
                //search for layer with the given name - generates a new layer if the layer was not found.
                foreach (Layer layer in GuiComponentAccessor.Instance.RegioApplication.Project.Layers)
                {
                    // Skips the layer this handler has just created, so a name match cannot pick
                    // it.
                    if (layer != TargetLayer || !TargetLayerCreated)
                    {
                        if (layer.Name == isw.TargetLayerName)
                        {
                            SetTargetLayer(layer, false);
                            break;
                        }
                    }
                }
                // When no layer was found, a new one is created under a unique version of the
                // saved name. Geo sources take their geometry type; address data becomes a point
                // layer or a table, depending on the mode. In other modes no layer is created and
                // TargetLayer stays null. useExistingFilter is set to false so the create-on-match
                // step below is skipped.
                if (TargetLayer == null)
                {
                    useExistingFilter = false;
                    if (src is IImportGeoDataSource)
                        this.SetTargetLayer(GetNewLayer((LayerType)((IImportGeoDataSource)src).GeometryType, isw.TargetLayerName), true);
                    else
                    { // address data
                        if (this.ImportMode == DataImportMode.UpdateMapAndTable)
                            this.SetTargetLayer(GetNewLayer(LayerType.StaticPoint, isw.TargetLayerName), true);
                        else if (this.ImportMode == DataImportMode.UpdateTable)
                            this.SetTargetLayer(GetNewLayer(LayerType.Table, isw.TargetLayerName), true);
                    }
                }
            }
            //matchings
            FirstPointConfiguration = isw.FirstMatch;
            // MatchConfiguration is a value type, so the IP geocoder list is set on a copy and
            // assigned back. The list becomes the geocoders available now when an IP geocoder is
            // present; otherwise the saved list stays.
            if (FirstPointConfiguration.MatchMode == ImportPositionMode.IPGeocode)
            {
                var firstMatch = FirstPointConfiguration;
                if (GuiComponentAccessor.Instance.RegioApplication.IsIPGeocoderPresent)
                    firstMatch.IPGeocoders = GuiComponentAccessor.Instance.RegioApplication.GeocoderApi.GetAvailableIPGeocoders();
                FirstPointConfiguration = firstMatch;
            }
            if (isw.SecondMatch.HasValue)
            {
                SecondPointConfiguration = isw.SecondMatch;
                if (SecondPointConfiguration.Value.MatchMode == ImportPositionMode.IPGeocode)
                {

                    var secondMatch = SecondPointConfiguration.Value;
                    if (GuiComponentAccessor.Instance.RegioApplication.IsIPGeocoderPresent)
                        secondMatch.IPGeocoders = GuiComponentAccessor.Instance.RegioApplication.GeocoderApi.GetAvailableIPGeocoders();
                    SecondPointConfiguration = secondMatch;
                }
            }
            //targets:
            TargetColumnConfiguration[] targetCols = isw.TargetColumns.ToArray();
            //test if every column can be used.
            targetCols = CheckForChangedColumns(targetCols, TargetLayer);
            SetTargetColumns(targetCols);
            AdvancedGeocodeSettings = isw.AdvancedGeocodeSettings;
            // For an existing target layer, a saved "create on match" setting is turned into
            // updating the geocode match on the first mapped column, and CreateOnMatch is switched
            // off.
            if (ImportMode != DataImportMode.Import && useExistingFilter && AdvancedGeocodeSettings.CreateOnMatch)
            {
                var oldTargets = GetTargetColumns();
                if (oldTargets != null && oldTargets.Length > 0)
                {
                    oldTargets[0].UpdateGeocodeMatch = true;
                    SetTargetColumns(oldTargets);
                    var settings = AdvancedGeocodeSettings;
                    settings.CreateOnMatch = false;
                    AdvancedGeocodeSettings = settings;
                }
            }
        }

        /// <summary>
        /// Returns one entry per input, in the same order. A key the layer still has is kept;
        /// otherwise the first column with the saved name provides the key; failing both, or when
        /// there is no layer, the entry gets the unmatched key.
        /// </summary>
        TargetColumnConfiguration[] CheckForChangedColumns(TargetColumnConfiguration[] targetColumns, Layer targetLayer)
        {

            List<TargetColumnConfiguration> cols = new List<TargetColumnConfiguration>();
            for (int i = 0; i < targetColumns.Length; i++)
            {
                if (targetLayer != null)
                {
                    if (targetLayer.Columns[targetColumns[i].TargetColumnKey] != null)
                        cols.Add(targetColumns[i]);
                    else
                    {
                        Column col = targetLayer.Columns.GetFirstColumnWithName(targetColumns[i].TargetColumnName);
                        if (col != null)
                        {
                            TargetColumnConfiguration tmpCol = targetColumns[i];
                            tmpCol.TargetColumnKey = col.Key;
                            cols.Add(tmpCol);
                        }
                        else
                        {
                            TargetColumnConfiguration tmpCol = targetColumns[i];
                            tmpCol.TargetColumnKey = "-2147483648";
                            cols.Add(tmpCol);
                        }
                    }
                }
                else
                {
                    TargetColumnConfiguration tmpCol = targetColumns[i];
                    tmpCol.TargetColumnKey = "-2147483648";
                    cols.Add(tmpCol);
                }
            }
            return cols.ToArray();
        }

        /// <summary>
        /// GetUniqueResourceName makes the name unique among project layers before the layer is
        /// created.
        /// </summary>
        internal Layer GetNewLayer(LayerType type, string layername)
        {
            Layer newLayer = null;

            layername = GuiComponentAccessor.Instance.RegioApplication.Project.GetUniqueResourceName(layername, ProjectResourceType.Layer);
            newLayer = GuiComponentAccessor.Instance.RegioApplication.Project.NewLayer(layername, type, null);

            return newLayer;
        }

        /// <summary>
        /// Reads settings from a file and merges them by name like AddImportSettings. It does not
        /// write to project metadata, so the entry is kept only after a later SaveImportSettings
        /// call.
        /// </summary>
        internal ImportSettingsWrapper ReadImportSettings(string path)
        {
            var isw = new ImportSettingsWrapper(path);

            var idx = GetImportSettingsIndex(isw.Name);
            if (idx >= 0)
                _ImportSettings[idx] = isw;
            else
                _ImportSettings.Insert(0, isw);
            return isw;
        }

        /// <summary>
        /// Translates source error codes into message boxes. "ErrorIllegalFileName" and
        /// "ErrorFileNotFound" show the same text, and any other code shows nothing.
        /// </summary>
        private void ShowErrorMessage(string errorMessage)
        {
            if (errorMessage == "ErrorIllegalFileName")
            {
                MessageBox.Show(Wizard, GuiManager.StringTable.Get("FileDoesNotExist"),
                                 GuiManager.StringTable.Get("FileDoesNotExistCaption"),
                                 MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            else if (errorMessage == "ErrorOpenDB")
            {
                MessageBox.Show(Wizard, GuiManager.StringTable.Get("ImportWzrd_Msg_ErrorOpenDB"),
                                 GuiManager.StringTable.Get("MsgTitle_Error"));
            }
            else if (errorMessage == "ErrorFileNotFound")
            {
                MessageBox.Show(Wizard, GuiManager.StringTable.Get("FileDoesNotExist"),
                                 GuiManager.StringTable.Get("FileDoesNotExistCaption"),
                                 MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            else if (errorMessage == "ErrorTableNotFound")
            {
                MessageBox.Show(Wizard, GuiManager.StringTable.Get("ImportTableNotAccessable"),
                                 GuiManager.StringTable.Get("MsgTitle_Error"),
                                 MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
