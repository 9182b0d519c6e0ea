using SymeLor.GeoMarketing.Api.Geocoding;
using SymeLor.GeoMarketing.Shared;
using SymelorI = SymeLor.GeoMarketing.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace SymeLor.GeoMarketing.Api.Import
{
    /// <summary>
    /// Imports data on platform level
    /// </summary>
    public class DataImporter : IDisposable
    {
        SymelorI.IDataImporter _BackendDataImporter;
        RegioApplication _Application;

        /// <summary>
        /// Initializes a new instance of this class.
        /// </summary>
        internal DataImporter(RegioApplication application)
        {
            _Application = application;
            _BackendDataImporter = _Application.InternalApplication.CreateDataImporter();

            _BackendDataImporter.ResultReady            += new EventHandler(Handle_BackendDataImporter_ResultReady);
            _BackendDataImporter.SourcePreviewChanged   += new EventHandler(Handle_BackendDataImporter_SourcePreviewChanged);
            _BackendDataImporter.ResultPreviewChanged   += new EventHandler(Handle_BackendDataImporter_ResultPreviewChanged);
            _BackendDataImporter.TargetPreviewChanged   += new EventHandler(Handle_BackendDataImporter_TargetPreviewChanged);
            _BackendDataImporter.ErrorSetChanged        += new EventHandler(Handle_BackendDataImporter_ErrorSetChanged); 

        }

        #region API method wrappers

        /// <summary>
        /// Event raised when import results are ready
        /// </summary>
        public event EventHandler ResultReady;

        /// <summary>
        /// Event raised when the source data set in a map preview might changed
        /// </summary>
        public event EventHandler SourcePreviewChanged;

        /// <summary>
        /// Event raised when the target data set in a map preview might changed
        /// </summary>
        public event EventHandler TargetPreviewChanged;

        /// <summary>
        /// Event raised when the result data set in a map preview might changed
        /// </summary>
        public event EventHandler ResultPreviewChanged;

        /// <summary>
        /// Event raised when the geocoding errors might changed
        /// </summary>
        public event EventHandler ErrorSetChanged;

        /// <summary>
        /// The order matters. Matching is reset first, then the source is detached and disposed.
        /// Finish then closes the auto-opened layers before the backend importer itself is
        /// disposed.
        /// </summary>
        public void Dispose()
        {
            ResetMatching();
            // The source is read before it is detached. Setting Source to null would otherwise
            // dispose it through the setter, and the explicit Dispose call after it would run a
            // second time.
            IImportDataSource source = Source;
            Source = null;
            // The source is disposed only if it implements IDisposable. The backend importer holds
            // no reference to it any longer at this point.
            if (source != null && source is IDisposable)
            {
                ((IDisposable)source).Dispose();
            }

            Finish();

            _BackendDataImporter.Dispose();
            _BackendDataImporter    = null;
        }

        List<Layer> _LayersToClose = new List<Layer>();
        /// <summary>
        /// Closes the target layer, that was openend automatically. Please also call
        /// this method after the import has finisehd, even when no errors occured.
        /// So in general "always call it", it won't hurt.
        /// </summary>
        public void Finish()
        {
            // The finally block clears the list even if closing a layer throws. A later Finish
            // then never tries to close the same layers again.
            try
            {
                foreach (Layer layer in _LayersToClose)
                {
                    // Layers that are already disposed, or no longer open locally, are skipped, so
                    // calling Finish repeatedly does no harm.
                    if (!layer.IsDisposed)
                    {
                        if (layer.IsLocalOpen)
                            layer.Project.CloseResource(layer);
                    }
                }
            }
            finally
            {
                _LayersToClose.Clear();
            }
        }

        void Handle_BackendDataImporter_SourcePreviewChanged(object sender, EventArgs e)
        {
            if (SourcePreviewChanged != null)
            {
                SourcePreviewChanged(this, null);
            }
        }

        void Handle_BackendDataImporter_ResultPreviewChanged(object sender, EventArgs e)
        {
            if (ResultPreviewChanged != null)
            {
                ResultPreviewChanged(this, null);
            }
        }

        void Handle_BackendDataImporter_TargetPreviewChanged(object sender, EventArgs e)
        {
            if (TargetPreviewChanged != null)
            {
                TargetPreviewChanged(this, null);
            }
        }

        void Handle_BackendDataImporter_ErrorSetChanged(object sender, EventArgs e)
        {
            if (ErrorSetChanged != null)
            {
                ErrorSetChanged(this, null);
            }
        }

        void Handle_BackendDataImporter_ResultReady(object sender, EventArgs e)
        {
            if (ResultReady != null)
            {
                ResultReady(this, e);
            }
        }

        /// <summary>
        /// Gets or sets if an auto increment key column should be created
        /// </summary>
        public bool CreateAutoIncrementKey
        {
            get
            {
                return _BackendDataImporter.CreateAutoIncrementKey; 
            }
            set
            {
                _BackendDataImporter.CreateAutoIncrementKey = value;
            }
        }

        /// <summary>
        /// Finds the best matching value for a given value. Can be used for
        /// CSV or geocoded data.
        /// </summary>
        /// <param name="compareValue">The value to find in the table</param>
        /// <param name="secondPoint">If true, attribute/key column of the
        /// second point matching is used</param>
        /// <returns>Returns the row index of the found value</returns>
        /// <exception cref="InvalidOperationException">Properties are not correctly set up</exception>
        /// <exception cref="ArgumentNullException">Value is null</exception>
        public int FindBestMatch(object compareValue, bool secondPoint, MatchType matchType)
        {
            // The public bool is mapped to the backend's match mode: 1 means the first point
            // matching, 2 means the second.
            int matchMode = 1;
            if (secondPoint) matchMode = 2;
            return _BackendDataImporter.FindBestMatch(compareValue, matchMode, (SymeLor.GeoMarketing.Interfaces.ImportMatchType)matchType);
        }

        /// <summary>
        /// Sets a map to display the values read for the preview.
        /// </summary>
        /// <param name="map">The map to use</param>
        public void SetPreviewMap(Map map)
        {
            // Only the map's internal map is handed over, and map must not be null here.
            // ResetPreviewMap clears the preview map.
            _BackendDataImporter.PreviewMap = map.InternalMap;
        }

        /// <summary>
        /// Returns the projection of the preview map, or null if no preview map
        /// is set. The projection may differ from the one set by a call to
        /// <see cref="SetPreviewMap"/>, as the importer may choose a different,
        /// more suitable one for the views it uses.
        /// </summary>
        /// <returns>Returns the projection of the preview map</returns>
        public Projection GetPreviewMapProjection()
        {
            // A new Projection wrapper is built on each call.
            return _BackendDataImporter.PreviewMap != null ? new Projection( _BackendDataImporter.PreviewMap.Projection ) : null;
        }

        /// <summary>
        /// Resets the preview map, so no preview map is used anyway
        /// </summary>
        public void ResetPreviewMap()
        {
            _BackendDataImporter.PreviewMap = null;
        }

        /// <summary>
        /// After the data source and target layer has been set, this method finds the point/polygon/data values that match
        /// the best the ID values given by SourceIDColumnIndex. 
        /// Works only for CSV attribute files and geocoded address files, don't call it in another case.
        /// Runs asynchronously.
        /// </summary>
        public void StartMatching()
        {
            _BackendDataImporter.StartMatching();
        }

        /// <summary>
        /// Resets the matching, for example after changing import properties.
        /// </summary>
        public void ResetMatching()
        {
            _BackendDataImporter.ResetMatching();
        }

        /// <summary>
        /// Gets true if new (not existing before) matches were found
        /// </summary>
        public bool HasNewMatches
        {
            get
            {
                return _BackendDataImporter.Counts.HasNewMatches;
            }
        }

        /// <summary>
        /// Returns the content of the target layer with assigned geocoding results.
        /// </summary>
        /// <returns>A DataTable with the geocoding result. May be null if no geocoded target layer is given.</returns>
        /// <exception cref="System.InvalidOperationException">When target layer wasn't set or when no geocodings exist</exception>
        /// <exception cref="System.OutOfMemoryException">When target layer is too large</exception>
        public DataSet TargetLayerPreview
        {
            get
            {
                return _BackendDataImporter.TargetLayerPreview;
            }
        }

        /// <summary>
        /// Gets the RegioApplication object these object belongs to.
        /// </summary>
        public RegioApplication Application
        {
            get
            {
                return _Application; 
            }
        }

        /// <summary>
        /// Calculates the boundings of the currently displayed preview, and fits it in the preview map.
        /// </summary>
        public void FitinPreviewMap()
        {
            _BackendDataImporter.FitInPreviewMap();
        }

        /// <summary>
        /// After setting the import properties, this starts the data import into
        /// the target layer. Needs to be called to start importing. This method
        /// is asynchronous.
        /// </summary>
        public void StartTarget()
        {
            _BackendDataImporter.StartTarget();
        }

        /// <summary>
        /// Resets geocoding for the target part without resetting the source part.
        /// </summary>
        public void ResetTarget()
        {
            _BackendDataImporter.ResetTarget();
        }

        /// <summary>
        /// Removes one error from the error list.
        /// </summary>
        /// <param name="sourceRowIndex">Index of the source row to use, zero-based</param>
        /// <exception cref="ArgumentOutOfRangeException">Index doesn't exist in the table
        /// or no data source is set</exception>
        public void RemoveError(int sourceRowIndex)
        {
            // The single-row overload delegates to the array overload, so both behave the same.
            RemoveErrors(new int[] { sourceRowIndex });
        }

        /// <summary>
        /// Removes all errors in Errors referring the specified source rows.
        /// </summary>
        /// <param name="sourceRowIndices">Indices of the source row to use, zero-based</param>
        /// <exception cref="ArgumentOutOfRangeException">Index doesn't exist in the table
        /// or no data source is set</exception>
        public void RemoveErrors(int[] sourceRowIndices)
        {
            _BackendDataImporter.RemoveErrors(sourceRowIndices);
        }

        /// <summary>
        /// Corrects one error occured while data import.
        /// </summary>
        /// <param name="sourceRowIndex">The source row index to correct. This has to be a row index in Errors.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">Row is not in Errors or the interfaces doesn't exist in Geocoders</exception>
        public void Correct(int sourceRowIndex)
        {
            // A null progress means the correction runs without progress notification.
            Correct(new int[] { sourceRowIndex }, null);
        }

        /// <summary>
        /// Corrects one error occured while data import, informing about it in a progress window.
        /// </summary>
        /// <param name="sourceRowIndices">Indices of the source data to correct. This has to be a row index in Errors.</param>
        /// <param name="progress">The Progress object to notify about correction progress</param>
        /// <exception cref="System.ArgumentOutOfRangeException">Row is not in Errors or the interfaces doesn't exist in Geocoders</exception>
        public void Correct(int[] sourceRowIndices, SymeLor.GeoMarketing.Shared.Progress progress)
        {
            if (!OverrideAddressQuality)
            {
                _BackendDataImporter.Correct(sourceRowIndices, progress);
                return;
            }
            // With OverrideAddressQuality the rows are corrected accepting any address quality:
            // the minimum qualities are set to 0 for the correction and restored afterwards.
            MatchConfiguration first = FirstPointConfiguration;
            MatchConfiguration? second = SecondPointConfiguration;
            try
            {
                MatchConfiguration anyFirst = first;
                anyFirst.MinimumCityQuality = 0;
                anyFirst.MinimumStreetQuality = 0;
                FirstPointConfiguration = anyFirst;
                if (second.HasValue)
                {
                    MatchConfiguration anySecond = second.Value;
                    anySecond.MinimumCityQuality = 0;
                    anySecond.MinimumStreetQuality = 0;
                    SecondPointConfiguration = anySecond;
                }
                _BackendDataImporter.Correct(sourceRowIndices, progress);
            }
            finally
            {
                FirstPointConfiguration = first;
                SecondPointConfiguration = second;
            }
        }

        /// <summary>
        /// Gets or sets if Correct accepts results of any address quality, ignoring the minimum
        /// city and street qualities of the match configurations.
        /// </summary>
        public bool OverrideAddressQuality { get; set; }

        /// <summary>
        /// Corrects one error occured while data import.
        /// </summary>
        /// <param name="sourceRowIndex">The source row index to correct. This has to be a row index in Errors.</param>
        /// <param name="matchType">The match by which the error shall be corrected,
        /// either by first or second matchings</param>
        /// <exception cref="System.ArgumentOutOfRangeException">Row is not in Errors or the interfaces doesn't exist in Geocoders</exception>
        public void Correct(int sourceRowIndex, LayerImportMatching matchType)
        {
            Correct(new int[] { sourceRowIndex }, matchType, null);
        }

        /// <summary>
        /// Corrects one error occured while data import, informing about it in a progress window.
        /// </summary>
        /// <param name="sourceRowIndices">Indices of the source data to correct. This has to be a row index in Errors.</param>
        /// <param name="matchType">The match by which the error shall be corrected,
        /// either by the first or the second match</param>
        /// <param name="progress">The Progress object to notify about correction progress</param>
        /// <exception cref="System.ArgumentOutOfRangeException">Row is not in Errors or the interfaces doesn't exist in Geocoders</exception>
        public void Correct(int[] sourceRowIndices, LayerImportMatching matchType, SymeLor.GeoMarketing.Shared.Progress progress)
        {
            _BackendDataImporter.Correct(sourceRowIndices, ApiTools.ToInterfaces(matchType), progress);
        }

        /// <summary>
        /// Corrects the first or the second or both geocodings of one specified source row error 
        /// </summary>
        /// <param name="sourceRowIndex">Index of the source data to correct. May be less than zero to target the values.</param>
        /// <param name="firstCorrectedResult">The corrected result for the first geocoding</param>
        /// <param name="firstGeocoder">The geocoder to use for the first geocoding</param>
        /// <param name="secondCorrectedResult">The corrected result for the second geocoding, has to be not null if second geocoding exists</param>
        /// <param name="secondGeocoder">The geocoder to use for the second geocoding, has to be
        /// not null if second geocoding exists</param>
        public void Correct(int sourceRowIndex, AddressGeocodeResult? firstCorrectedResult, IAddressLocator firstGeocoder,
            AddressGeocodeResult? secondCorrectedResult, IAddressLocator secondGeocoder)
        {
            // The nullable API results are converted only when a value is present. A missing
            // result reaches the backend as null, so that geocoding is left uncorrected.
            SymelorI.GeocodeResult? internalFirstResult = null;
            if (firstCorrectedResult.HasValue)
            {
                internalFirstResult = ApiTools.ToInterfaces(firstCorrectedResult.Value);
            }
            SymelorI.GeocodeResult? internalSecondResult = null;
            if (secondCorrectedResult.HasValue)
            {
                internalSecondResult = ApiTools.ToInterfaces(secondCorrectedResult.Value);
            }

            // The first geocoder must not be null, because its InternalGeocoder is read
            // unconditionally. A null second geocoder is passed on as null.
            _BackendDataImporter.Correct(sourceRowIndex, internalFirstResult, firstGeocoder.InternalGeocoder,
                internalSecondResult, (secondGeocoder==null?null:secondGeocoder.InternalGeocoder));
        }

        /// <summary>
        /// Writes an import result to the target layer, after the initialization
        /// is completed.
        /// </summary>
        public void WriteResult()
        {
            // primitive call for best performance if possible
            if (TargetLayer.Project == _Application.Project)
            {
                _BackendDataImporter.WriteResult();
            }
            else
            {
                _BackendDataImporter.WriteResult(_Application.Project.InternalProject );
            }
         }

        /// <summary>
        /// Gets true if import/geocoding process in currently active
        /// (in both modes, source, target)
        /// </summary>
        public bool ImportInProgress
        {
            get 
            {
                // The null check lets the property be read after Dispose without throwing. It then
                // reports false.
                return _BackendDataImporter != null && _BackendDataImporter.ImportInProgress;
            }
        }

        /// <summary>
        /// Gets true if import/geocoding process finished without errors
        /// and the data is completely ok. Not that the optional messages
        /// are also errors in this context.
        /// False means that there are virtually progress or errors
        /// or messages.
        /// </summary>
        public bool Done
        {
            get
            {
                return _BackendDataImporter.Done; 
            }
        }

        /// <summary>
        /// Gets or sets the data source
        /// </summary>
        public SymeLor.GeoMarketing.Shared.IImportDataSource Source
        {
            get
            {
                return _BackendDataImporter.Source; 
            }
            set
            {
                // The old source is disposed only when the new value is a different reference.
                // Assigning the same source again keeps it alive.
                if (_BackendDataImporter.Source != value)
                {
                    SymeLor.GeoMarketing.Shared.IImportDataSource oldValue = _BackendDataImporter.Source;
                    // The backend is switched to the new source before the old one is disposed, so
                    // the backend never holds a disposed source.
                    _BackendDataImporter.Source = value;
                    if ((oldValue != null) && (oldValue is IDisposable))
                    {
                        ((IDisposable)oldValue).Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the target layer
        /// </summary>
        public Layer TargetLayer
        {
            get
            {
                if (_BackendDataImporter.TargetLayer == null)
                    return null;
                // Layers opened through OpenLayer are searched first, so layers from another
                // project are found too. Only when none of them matches is the main project's
                // layer collection used.
                foreach (Layer layer in _LayersToClose)
                {
                    if (layer.Key.Equals( _BackendDataImporter.TargetLayer.Key ) && 
                        layer.Project.InternalProject == _BackendDataImporter.TargetLayer.Project)
                        return layer;
                }
                // Reached only when the backend target layer was not opened through this wrapper.
                // The lookup then assumes it belongs to the application's main project.
                return _Application.Project.Layers[ _BackendDataImporter.TargetLayer.Key ];
            }
            set
            {
                // OpenLayer runs before the backend receives the layer, so the backend never gets
                // a layer that has not been loaded. Setting null opens nothing and only clears the
                // backend target.
                OpenLayer(value);
                _BackendDataImporter.TargetLayer = (value == null ? null : value.InternalLayer); 
            }
        }

        private void OpenLayer(Layer value)
        {
            // The BaseLayer is tracked, not the passed wrapper, so opening the same base layer
            // twice loads it only once and closes it only once in Finish.
            if (value != null && !_LayersToClose.Contains(value.BaseLayer))
            {
                // The layer is loaded before it is handed to the backend. It is recorded so Finish
                // can close it again.
                value.Project.LoadResource(value.BaseLayer);
                _LayersToClose.Add(value.BaseLayer); 
            }
        }

        /// <summary>
        /// Gets or sets the total import mode
        /// </summary>
        public DataImportMode ImportMode
        {
            get 
            {
                return _BackendDataImporter.ImportMode;
            }
            set
            {
                _BackendDataImporter.ImportMode = value;
            } 
        }
    
        /// <summary>
        /// Gets or sets the matching configuration for the first (or only) point of matching
        /// </summary>
        public MatchConfiguration FirstPointConfiguration
        {
            get 
            {
                // A new struct is built from the backend on every get. Changing its fields has no
                // effect until it is assigned back.
                return new MatchConfiguration(_BackendDataImporter.FirstPointConfiguration, this._Application);
            }
            set 
            {
                // Only the Assignables and Reference modes use the match-column layers. Those
                // layers are loaded and recorded for Finish before the configuration is handed
                // over.
                if (value.MatchMode == ImportPositionMode.Assignables ||
				    value.MatchMode == ImportPositionMode.Reference)
                {
                    if (value.MatchColumns != null)
                    {
                        foreach (MatchColumnConfiguration mcc in value.MatchColumns)
                        {
                            OpenLayer(mcc.Layer);
                        }
                    }
                }

                // The conversion runs after the layers are opened, because
                // GetInternalMatchConfiguration looks up columns on those layers.
                _BackendDataImporter.FirstPointConfiguration = value.GetInternalMatchConfiguration(_Application); 
            } 
        }

        /// <summary>
        /// Gets or sets the matching configuration for the second (or secondary) point of matching
        /// </summary>
        public MatchConfiguration? SecondPointConfiguration
        {
            get 
            {
                // A null backend configuration is returned as null, not as a default
                // configuration.
                if (_BackendDataImporter.SecondPointConfiguration == null)
                    return null;
                return new MatchConfiguration( _BackendDataImporter.SecondPointConfiguration, this._Application ); 
            }
            set
            {
                // Null clears the second point matching completely, so only one point of matching
                // is used.
                if (value == null)
                {
                    _BackendDataImporter.SecondPointConfiguration = null;
                }
                else
                {
                    // Same rule as for the first point: match-column layers are opened only in the
                    // Assignables and Reference modes.
                    if (value.Value.MatchMode == ImportPositionMode.Assignables ||
				        value.Value.MatchMode == ImportPositionMode.Reference   )
                    {
                        if (value.Value.MatchColumns != null)
                        {
                            foreach (MatchColumnConfiguration mcc in value.Value.MatchColumns)
                            {
                                OpenLayer(mcc.Layer);
                            }
                        }
                    } 

                    _BackendDataImporter.SecondPointConfiguration = value.Value.GetInternalMatchConfiguration(_Application); 
                }
            }
        }

        /// <summary>
        /// Gets the current target column configuration
        /// </summary>
        public TargetColumnConfiguration[] GetTargetColumns()
        {
            // A null backend configuration is returned as null, not as an empty array.
            if (_BackendDataImporter.TargetColumns == null)
                return null;
            // A new array of copies is returned. Changing it has no effect until it is passed back
            // through SetTargetColumns.
            TargetColumnConfiguration[] targets = new TargetColumnConfiguration[ _BackendDataImporter.TargetColumns.Length ];
            for (int index = 0; index < targets.Length; index++)
            {
                targets[index] = new TargetColumnConfiguration( _BackendDataImporter.TargetColumns[index] );
                // Entries read back with no backend column have an empty layer key. They get the
                // current target layer's key so callers always see a layer, unless no target layer
                // is set.
                if (targets[index].TargetLayerKey == "" && TargetLayer != null)
                {
                    targets[index].TargetLayerKey = TargetLayer.Key;
                }
            }
            return targets;
        }

        /// <summary>
        /// Sets the target column configuration
        /// </summary>
        public void SetTargetColumns(TargetColumnConfiguration[] tccs)
        {
            if (tccs == null)
            {
                // Null clears the whole target column configuration.
                _BackendDataImporter.TargetColumns = null;
            }
            else
            {
                // Each entry resolves its column against the backend's current target layer. The
                // target layer should therefore be set before the target columns.
                // Columns marked NoOperation are left out: the backend knows no such action.
                List<SymelorI.TargetColumnConfiguration> newCfgs = new List<SymelorI.TargetColumnConfiguration>();
                for (int index = 0; index < tccs.Length; index++)
                {
                    if (tccs[index].Action == ColumnImportAction.NoOperation)
                        continue;
                    newCfgs.Add(tccs[index].GetBackendTargetColumnConfig(_Application, 
                        _BackendDataImporter.TargetLayer));
                }
                _BackendDataImporter.TargetColumns = newCfgs.ToArray();
            }
        }

        /// <summary>
        /// Gets or sets if multiple matches (polygon assignables, ...) are allowed or not.
        /// </summary>
        public bool AllowMultiMatch
        {
            get
            {
                return _BackendDataImporter.AllowMultiMatch; 
            }
            set
            {
                _BackendDataImporter.AllowMultiMatch = value;
            }
        }

        /// <summary>
        /// Gets or sets the preveiw size, that means the number of rows getting imported
        /// in a dry run for the preview.
        /// </summary>
        public int PreviewSize
        {
            get
            {
                return _BackendDataImporter.PreviewSize; 
            }
            set
            {
                _BackendDataImporter.PreviewSize = value;
            }
        }

        /// <summary>
        /// Gets a preview which results from geocoding the source
        /// </summary>
        public DataSet SourcePreview
        {
            get
            {
                return _BackendDataImporter.SourcePreview;
            }
        }

        
        /// <summary>
        /// Gets all geocoding results based on the given target layer and import configuration that has been set up
        /// </summary>
        public DataSet ResultPreview
        {
            get
            {
                return _BackendDataImporter.ResultPreview; 
            }
        }

        /// <summary>
        /// Gets the errors (or messages) raised while data assignment
        /// or first geocoding.
        /// </summary>
        public DataSet ImportErrors
        {
            get
            {
                return _BackendDataImporter.ImportErrors; 
            }
        }

        /// <summary>
        /// Gets the real error count, opposed to ImportErrors.Tables[0].Rows.Count
        /// </summary>
        public int FullErrorCount
        {
            get
            {
                return _BackendDataImporter.FullErrorCount;
            }
        }

        public IEnumerable<PairOf<object[]>> FullErrorData
        {
            get
            {
                return _BackendDataImporter.FullErrorData;
            }
        }

        /// <summary>
        /// Gets or sets address advanced geocoding settings governing the 
        /// tolerated accuracies
        /// </summary>
        public AdvancedGeocodeSettings AdvancedGeocodeSettings
        {
            get
            {
                return _BackendDataImporter.AdvancedGeocodeSettings; 
            }
            set
            {
                _BackendDataImporter.AdvancedGeocodeSettings = value;
            }
        }

        /// <summary>
        /// Gets the import result counts
        /// </summary>
        public ImportResultCounts Counts
        {
            get
            {
                // A new wrapper is built around the backend counts on each read.
                return new ImportResultCounts(_BackendDataImporter.Counts);
            }
        }

        #endregion
    }

    /// <summary>
    /// Defines the properties of the matching 
    /// </summary>
    public struct MatchConfiguration
    {
        /// <summary>
        /// Defines the matching mode
        /// </summary>
        public ImportPositionMode MatchMode;
        /// <summary>
        /// Defines the configuration of the match columns
        /// </summary>
        public MatchColumnConfiguration[] MatchColumns;
        /// <summary>
        /// Defines the index of the IP address columns in the CSV file used for matching.
        /// </summary>
        public int SourceIPColumnIndex;
        /// <summary>
        /// Defines the index of the latitude columns in the CSV file used for matching.
        /// </summary>
        public int SourceLatitudeColumnIndex;
        /// <summary>
        /// Defines the index of the longitude columns in the CSV file used for matching.
        /// </summary>
        public int SourceLongitudeColumnIndex;
        /// <summary>
        /// Defines the index of the street columns in the CSV file used for matching.
        /// </summary>
        public int SourceStreetColumnIndex;
        /// <summary>
        /// Defines the index of the postcode columns in the CSV file used for matching.
        /// </summary>
        public int SourcePostcodeColumnIndex;
        /// <summary>
        /// Defines the index of the city columns in the CSV file used for matching.
        /// </summary>
        public int SourceCityColumnIndex;
        /// <summary>
        /// Defines the minimum city quality to accept a street geocoding result
        /// </summary>
        public int MinimumCityQuality;
        /// <summary>
        /// Defines the minimum street quality to accept a street geocoding result
        /// </summary>
        public int MinimumStreetQuality;
        /// <summary>
        /// Defines the used geocoders
        /// </summary>
        public IAddressLocator[] Geocoders;
        /// <summary>
        /// Defines the used IP geocoders
        /// </summary>
        public IIPLocator[] IPGeocoders;
        /// <summary>
        /// Defines the maximum distance for matches
        /// </summary>
        public double MaxLocationDistance;

        /// <summary>
        /// Holds backend layers, not API layers. It is set only through SetTransferLayers, or
        /// copied from a backend configuration.
        /// </summary>
        SymelorI.ILayer[] TransferLayers;

        /// <summary>
        /// Sets the layers to be transferred to the preview map. May be null
        /// if no layers should be displayed beneath the preview.
        /// </summary>
        /// <param name="layers">The layers to be transferred to the preview map</param>
        public void SetTransferLayers(Layer[] layers)
        {
            // Null means no layers are shown beneath the preview.
            if (layers == null)
            {
                TransferLayers = null;
                return;
            } 
            else
            {
                TransferLayers = new SymelorI.ILayer[layers.Length];
                for (int index = 0; index < layers.Length; index++)
                {
                    TransferLayers[index] = layers[index].InternalLayer;
                }
            }
        }

        /// <summary>
        /// Creates a default match configuration
        /// </summary>
        /// <returns>The created default configuration</returns>
        public static MatchConfiguration CreateDefault()
        {
            // Same defaults as the constructor with a null backend configuration, except that IP
            // fields and MaxLocationDistance keep their zero defaults. -1 marks a column index as
            // unused.
            MatchConfiguration config = new MatchConfiguration();
            config.Geocoders = null;
            config.MatchColumns = null;
            config.MatchMode = ImportPositionMode.Reference;
            config.MinimumCityQuality = 50;
            config.MinimumStreetQuality = 50;
            config.SourceCityColumnIndex = -1;
            config.SourceLatitudeColumnIndex = -1;
            config.SourceLongitudeColumnIndex = -1;
            config.SourcePostcodeColumnIndex = -1;
            config.SourceStreetColumnIndex = -1;
            config.SetTransferLayers(null);
            return config;
        }

        /// <summary>
        /// A null backend configuration yields defaults: Reference mode, quality thresholds of 50,
        /// all column indices -1 and an unlimited MaxLocationDistance.
        /// </summary>
        internal MatchConfiguration(SymelorI.MatchConfiguration? match, RegioApplication application)
        {
            if (match == null)
            {
                Geocoders = null;
                IPGeocoders = null;
                MatchColumns = null;
                MatchMode = ImportPositionMode.Reference;
                MinimumCityQuality = 50;
                MinimumStreetQuality = 50;
                SourceCityColumnIndex = -1;
                SourceLatitudeColumnIndex = -1;
                SourceLongitudeColumnIndex = -1;
                SourcePostcodeColumnIndex = -1;
                SourceStreetColumnIndex = -1;
                SourceIPColumnIndex = -1;
                MaxLocationDistance = double.PositiveInfinity;
                TransferLayers = null;
            } 
            else
            {
                SymelorI.MatchConfiguration backMatch = (SymelorI.MatchConfiguration)match;
                IAddressLocator[] geocoders = null;
                // Geocoders are looked up only if a geocoder is present in the application.
                if (application.IsGeocoderPresent)
                    geocoders = application.GeocoderApi.GetAvailableGeocoders();                

                IIPLocator[] ipgeocoders = null;
                 if (application.IsIPGeocoderPresent)
                    ipgeocoders = application.GeocoderApi.GetAvailableIPGeocoders();  
                
                if (backMatch.Geocoders == null)
                {
                    Geocoders = null;
                } 
                else
                {
                    // Each backend geocoder is mapped back to the API locator wrapping the same
                    // internal instance. Entries with no matching locator stay null.
                    Geocoders = new IAddressLocator[backMatch.Geocoders.Length];
                    for (int index = 0; index < Geocoders.Length; index++)
                    {
                        for (int locatorIndex = 0; locatorIndex < geocoders.Length; locatorIndex++)
                            if (geocoders[locatorIndex].InternalGeocoder == backMatch.Geocoders[index])
                                Geocoders[index] = geocoders[locatorIndex];
                    }
                }
                if (backMatch.IPGeocoders == null)
                {
                    IPGeocoders = null;
                } 
                else
                {
                    // Same reference matching as for the address geocoders, but for IP locators.
                    IPGeocoders = new IIPLocator[backMatch.IPGeocoders.Length];
                    for (int index = 0; index < IPGeocoders.Length; index++)
                    {
                        for (int locatorIndex = 0; locatorIndex < ipgeocoders.Length; locatorIndex++)
                            if (ipgeocoders[locatorIndex].InternalIPGeocoder == backMatch.IPGeocoders[index])
                                IPGeocoders[index] = ipgeocoders[locatorIndex];
                    }
                }
                if (backMatch.MatchColumns == null)
                {
                    MatchColumns = null;
                } 
                else
                {
                    MatchColumns = new MatchColumnConfiguration[backMatch.MatchColumns.Length];
                    for (int index = 0; index < MatchColumns.Length; index++)
                    {
                        MatchColumns[index] = new MatchColumnConfiguration(backMatch.MatchColumns[index], application);
                    }
                }
                
                MatchMode = backMatch.MatchMode;
                MinimumCityQuality = backMatch.MinimumCityQuality;
                MinimumStreetQuality = backMatch.MinimumStreetQuality;
                SourceCityColumnIndex = backMatch.SourceCityColumnIndex;
                SourceLatitudeColumnIndex = backMatch.SourceLatitudeColumnIndex;
                SourceLongitudeColumnIndex = backMatch.SourceLongitudeColumnIndex;
                SourcePostcodeColumnIndex = backMatch.SourcePostcodeColumnIndex;
                SourceStreetColumnIndex = backMatch.SourceStreetColumnIndex;
                SourceIPColumnIndex = backMatch.SourceIPColumnIndex;
                MaxLocationDistance = backMatch.MaxLocationDistance;
                // The backend layer array is taken over as is, without being wrapped.
                TransferLayers = backMatch.TransferLayers;
            }
        }

        internal SymelorI.MatchConfiguration GetInternalMatchConfiguration(RegioApplication application)
        {
            SymelorI.MatchConfiguration config = new SymelorI.MatchConfiguration();
            if (Geocoders != null)
            {
                config.Geocoders = new SymelorI.IGeocoder[Geocoders.Length];
                for (int index = 0; index < Geocoders.Length; index++)
                    config.Geocoders[index] = Geocoders[index].InternalGeocoder;
            } 
            else 
                config.Geocoders = null;
            if (IPGeocoders != null)
            {
                config.IPGeocoders = new SymelorI.IIPGeocoder[IPGeocoders.Length];
                for (int index = 0; index < IPGeocoders.Length; index++)
                    config.IPGeocoders[index] = IPGeocoders[index].InternalIPGeocoder;
            } 
            else
                config.IPGeocoders = null;
            // Null match columns are sent to the backend as an empty array, never as null.
            // Geocoders and IP geocoders, by contrast, stay null.
            if (MatchColumns != null)
            {
                config.MatchColumns = new SymelorI.MatchColumnConfiguration[MatchColumns.Length];
                for (int index = 0; index < MatchColumns.Length; index++)
                    config.MatchColumns[index] = MatchColumns[index].GetInternalMatchColumnConfiguration(application);
            } 
            else
                config.MatchColumns = new SymelorI.MatchColumnConfiguration[0];
            config.MatchMode = MatchMode;
            config.MinimumCityQuality = MinimumCityQuality;
            config.MinimumStreetQuality = MinimumStreetQuality;
            config.SourceCityColumnIndex = SourceCityColumnIndex;
            config.SourceLatitudeColumnIndex = SourceLatitudeColumnIndex;
            config.SourceLongitudeColumnIndex = SourceLongitudeColumnIndex;
            config.SourcePostcodeColumnIndex = SourcePostcodeColumnIndex;
            config.SourceStreetColumnIndex = SourceStreetColumnIndex;
            config.SourceIPColumnIndex = SourceIPColumnIndex;
            config.MaxLocationDistance = MaxLocationDistance;
            config.TransferLayers = TransferLayers;
            return config;
        }
    }

    /// <summary>
    /// Specifies the way a column of data gets matched with a layer with attributes
    /// </summary>
    public struct MatchColumnConfiguration
    {
        /// <summary>
        /// Gets or sets the layer for attribute matching
        /// </summary>
        public Layer Layer;
        /// <summary>
        /// Gets or sets the name of the layer column to use for attribute matching
        /// </summary>
        public string LayerColumnKey;
        /// <summary>
        /// Gets the name of the layer column to use for attribute matching
        /// </summary>
        public string LayerColumnName;
        /// <summary>
        /// Gets or sets the attribute to use as the import source column
        /// </summary>
        public int SourceColumnIndex;
        /// <summary>
        /// Gets or sets if both attributes should be compared as texts. If you want
        /// to match strings this should be true, if integer than false.
        /// </summary>
        public bool CompareAsText;
        /// <summary>
        /// Gets or sets the number of characters that gets removed from the back
        /// of the source attribute value before matching.
        /// </summary>
        public int TrimmedCharacters;
        /// <summary>
        /// Gets or sets how shall the source attribute value be matched with
        /// the target value.
        /// </summary>
        public MatchType MatchType;
        /// <summary>
        /// Gets or sets if use aliases and other keys from source rows.
        /// </summary>
        public bool UseAdditionalMatchings;

        public MatchColumnConfiguration(SymelorI.MatchColumnConfiguration matchColumnConfiguration, 
            RegioApplication application)
        {
            CompareAsText = matchColumnConfiguration.CompareAsText;
            Layer = null;
            // Without a layer column, the key is the API form of NoColumnKey, the name is empty
            // and the layer is null.
            if (matchColumnConfiguration.LayerColumn == null)
            {
                LayerColumnKey = ApiTools.ToApiColumnKey(RegioConstants.NoColumnKey);
                LayerColumnName = "";
                Layer = null;
            }
            else
            {
                // The layer is resolved in the main project first, then in the background
                // projects. It can be null if neither holds it.
                Layer = FindApiLayer(application, matchColumnConfiguration.LayerColumn.Layer);
                LayerColumnKey = ApiTools.ToApiColumnKey(matchColumnConfiguration.LayerColumn.ColumnID);
                // The column may already be disposed. Reading its name then throws, and "---" is
                // shown instead, so the configuration can still be read.
                try 
                {
                    LayerColumnName = matchColumnConfiguration.LayerColumn.Name;
                }
                catch (ObjectDisposedException) 
                {
                    LayerColumnName = "---";
                }
            }
            MatchType = (MatchType)matchColumnConfiguration.MatchType;
            SourceColumnIndex = matchColumnConfiguration.SourceColumnIndex;
            TrimmedCharacters = matchColumnConfiguration.TrimmedCharacters;
            UseAdditionalMatchings = matchColumnConfiguration.UseAdditionalMatchings;
        }

        /// <summary>
        /// The main project takes precedence. A background project must match the layer's own
        /// project as well as its key, because keys alone can repeat across projects.
        /// </summary>
        private static Layer FindApiLayer(RegioApplication application, SymelorI.ILayer iLayer)
        {
            if (application.Project.Layers.Exist(iLayer.Key))
                return application.Project.Layers[iLayer.Key];
            foreach (BackgroundProject bgproject in application.BackgroundProjectTree.AvailableBackgroundProjects)
            {
                if (bgproject.InternalProject == iLayer.Project && bgproject.Layers.Exist(iLayer.Key))
                    return bgproject.Layers[iLayer.Key];
            }
            return null;
        }

        internal SymelorI.MatchColumnConfiguration GetInternalMatchColumnConfiguration(RegioApplication application)
        {
            SymelorI.MatchColumnConfiguration mcc = new SymelorI.MatchColumnConfiguration();
            mcc.CompareAsText = CompareAsText;
            // With no layer, LayerColumn keeps its default. A key that no longer exists on the
            // layer gives null as well.
            if (Layer != null)
            {
                if (Layer.Columns[LayerColumnKey] != null)
                  mcc.LayerColumn = Layer.Columns[LayerColumnKey].InternalColumn;
                else
                  mcc.LayerColumn = null;
            }
            mcc.MatchType = (SymeLor.GeoMarketing.Interfaces.ImportMatchType)MatchType;
            mcc.SourceColumnIndex = SourceColumnIndex;
            mcc.TrimmedCharacters = TrimmedCharacters;
            mcc.UseAdditionalMatchings = UseAdditionalMatchings;
            return mcc;
        }
    }

    /// <summary>
    /// Describes the edit actions that can be done to a target column
    /// </summary>
    public struct TargetColumnConfiguration
    {
        /// <summary>
        /// Gets or sets the column index in the data source that should be
        /// transferred to the target column
        /// </summary>
        public int SourceColumnIndex;
        /// <summary>
        /// Gets or sets the key of the layer containing the column
        /// <see cref="TargetColumnKey"/>
        /// </summary>
        public string TargetLayerKey;
        /// <summary>
        /// Gets or sets the key of the column
        /// </summary>
        public string TargetColumnKey;
        /// <summary>
        /// Gets the name of the target column, for column which still exist in the
        /// source layer and all newly created columns.
        /// </summary>
        public string TargetColumnName;
        /// <summary>
        /// Gets or sets the base action that should be done during import
        /// </summary>
        public ColumnImportAction Action;
        /// <summary>
        /// Gets or sets if the target column should be cleared before the import to replace
        /// its values completely
        /// </summary>
        public bool ClearBeforeImport;
        /// <summary>
        /// Gets or sets if the target column should be updated, when a match has been found,
        /// even if it already contains a geocode match
        /// </summary>
        public bool UpdateGeocodeMatch;

        internal TargetColumnConfiguration(SymelorI.TargetColumnConfiguration targetConfig)
        {
            Action = ApiTools.ToApi(targetConfig.Action);
            ClearBeforeImport = targetConfig.ClearBeforeImport;
            SourceColumnIndex = targetConfig.SourceColumnIndex;
            if (targetConfig.TargetColumn != null)
            {
                TargetColumnKey = ApiTools.ToApiColumnKey(targetConfig.TargetColumn.ColumnID);
                // The layer key comes from the column's own layer, so it can differ from the
                // importer's target layer.
                TargetLayerKey = targetConfig.TargetColumn.Layer.Key;
            } else
            {
                // The backend target column is null here, so the key is set to this fixed text,
                // and the layer key stays empty until GetTargetColumns fills it from TargetLayer.
                TargetColumnKey = "-2147483648";
                TargetLayerKey = "";
            }
            TargetColumnName = targetConfig.TargetColumnName;
            UpdateGeocodeMatch = targetConfig.UpdateGeocodeMatch;
        }

        internal SymelorI.TargetColumnConfiguration GetBackendTargetColumnConfig(RegioApplication application, SymelorI.ILayer BackendTargetLayer )
        {
            SymelorI.TargetColumnConfiguration targetConfig = new SymelorI.TargetColumnConfiguration();
            targetConfig.Action = ApiTools.ToShared(Action);
            targetConfig.ClearBeforeImport = ClearBeforeImport;
            targetConfig.SourceColumnIndex = SourceColumnIndex;
            // Without a backend target layer no column can be resolved, so the key is dropped.
            if (BackendTargetLayer == null)
            {
                targetConfig.TargetColumn = null; 
            }
            else
            {
                // The API key string is converted back to a backend column ID, then looked up on
                // the target layer. An unknown ID yields whatever GetColumnByID returns.
                targetConfig.TargetColumn = BackendTargetLayer.GetColumnByID(ApiTools.ToBackendColumnKey(TargetColumnKey));
            }
            targetConfig.TargetColumnName = TargetColumnName;
            targetConfig.UpdateGeocodeMatch = UpdateGeocodeMatch;
            return targetConfig;
        }

        /// <summary>
        /// Converts a given element of this structure into its string presentation
        /// </summary>
        /// <returns>Returns the name of this target configuration</returns>
        public override string ToString()
        {
            // A null name falls back to the localized "UnmatchedColumn" text.
            if (TargetColumnName != null)
                return TargetColumnName;
            return RegioApplication.StringTable.Get("UnmatchedColumn");
        }
    }
}
