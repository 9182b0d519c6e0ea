/*
 * Wraps an api Layer so that it can serve as an import data source. Data, schema, preview,
 * settings and geo data are forwarded to the source that the layer returns from
 * GetLayerDataSource. Setting ApiLayer raises BeforeChange, moves this object's handlers from the
 * old internal source to the new one, and then raises AfterChange. Change events raised by the
 * internal source are re-raised here. While no layer is set, Name falls back to a string-table
 * entry, but the forwarding members need ApiLayer to be set first.
 */
using System;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Api.Import
{
    /// <summary>
    /// Provides the data of an api layer as an import data source.
    /// </summary>
    public class LayerDataSource: ILayerDataSource
    {

        /// <summary>
        /// The api layer.
        /// </summary>
        private Layer _Layer;

        /// <summary>
        /// The internal data source of the layer.
        /// </summary>
        private IImportDataSource _InternalLayerDataSource;
            
        /// <summary>
        /// Gets/sets the api layer providing the data.
        /// </summary>
        public Layer ApiLayer {
            get {
                return _Layer;
            }
            set
            {
                // Assigning the layer that is already set does nothing, so no events fire and the
                // handlers are not attached twice.
                if (_Layer != value)
                {
                    if (BeforeChange != null)
                    {
                        BeforeChange(this, EventArgs.Empty);
                    }
                    _Layer = value;
                    // The handlers are detached from the previous source so that it can no longer
                    // raise this object's events; on the first assignment there is no previous
                    // source.
                    if(_InternalLayerDataSource != null)
                    {
                        _InternalLayerDataSource.BeforeChange -= _InternalLayerDataSource_BeforeChange;
                        _InternalLayerDataSource.AfterChange -= _InternalLayerDataSource_AfterChange;
                    }

                    // Each layer change fetches a new internal source, so every forwarding member
                    // follows the current layer.
                    _InternalLayerDataSource = _Layer.GetLayerDataSource();

                    _InternalLayerDataSource.BeforeChange += new EventHandler(_InternalLayerDataSource_BeforeChange);
                    _InternalLayerDataSource.AfterChange += new EventHandler(_InternalLayerDataSource_AfterChange);

                    if (AfterChange != null)
                    {
                        AfterChange(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// The internal layer.
        /// </summary>
        public ILayer Layer {
            get {
                return _Layer.InternalLayer;
            }
        }

        void _InternalLayerDataSource_BeforeChange(object sender, EventArgs e)
        {
            if (BeforeChange != null)
            {
                // The inner source's sender is passed on unchanged, so subscribers see the
                // internal source, not this wrapper, as the sender.
                BeforeChange(sender, e);
            }
        }

        void _InternalLayerDataSource_AfterChange(object sender, EventArgs e)
        {
            if (AfterChange != null)
            {
                AfterChange(sender, e);
            }
        }

        #region ILayerDataSource
        /// <summary>
        /// The name of the data source.
        /// </summary>
        public string Name
        {
            get {
                if (_Layer != null) {
                    return _Layer.Name;
                }
                // Label shown while no layer is assigned.
                return RegioApplication.StringTable.Get("EmptyLayerDataSource");
            }
        }
        #endregion
        public IEnumerable<object[]> GetData()
        {
            return _InternalLayerDataSource.GetData();
        }

        public SourceColumnDescription[] Schema
        {
            get { return _InternalLayerDataSource.Schema; }
        }

        public bool SupportsRawDataPreview
        {
            get { return _InternalLayerDataSource.SupportsRawDataPreview; }
        }

        public string[] RawDataPreview
        {
            get { return _InternalLayerDataSource.RawDataPreview; }
        }

        /// <summary>
        /// Raised before the data source changes.
        /// </summary>
        public event EventHandler BeforeChange;
        /// <summary>
        /// Raised after the data source has changed.
        /// </summary>
        public event EventHandler AfterChange;

        public string GetSettings()
        {
            return _InternalLayerDataSource.GetSettings();
        }

        public bool InitializeFromSettings(string settings, out string errorMessage)
        {
            return _InternalLayerDataSource.InitializeFromSettings(settings, out errorMessage);
        }
        #region IImportGeoDataSource Members

        public SymeLor.GeoMarketing.Shared.LayerType GeometryType
        {
            get
            {

                // The geometry type comes from the api layer itself, converted to the shared enum,
                // and not from the internal source.
                return ApiTools.ToShared(_Layer.Type);
            }
        }

        public IEnumerable<KeyValuePair<object[], System.Drawing.Point[][]>> GetGeoData()
        {
            // The cast requires the layer's source to also implement IImportGeoDataSource; if it
            // does not, an InvalidCastException is thrown.
            return ((IImportGeoDataSource)_InternalLayerDataSource).GetGeoData();
        }

        #endregion

    }
}
