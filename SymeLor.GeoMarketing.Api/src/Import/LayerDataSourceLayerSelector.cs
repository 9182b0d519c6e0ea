using System;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api.Import
{
    /// <summary>
    /// Configuration control of a layer data source: a list of the project's layers; the chosen
    /// one becomes the layer the source reads.
    /// </summary>
    public class LayerDataSourceLayerSelector : UserControl
    {
        RegioApplication _Application;
        IImportDataSource _DataSource;
        ComboBox _Layers = new ComboBox();

        public LayerDataSourceLayerSelector()
        {
            _Layers.DropDownStyle = ComboBoxStyle.DropDownList;
            _Layers.Dock = DockStyle.Top;
            _Layers.SelectedIndexChanged += new EventHandler(Handle_Layers_SelectedIndexChanged);
            Controls.Add(_Layers);
            Height = _Layers.Height;
        }

        /// <summary>
        /// Fills the list with the layers of the application's open project.
        /// </summary>
        public void SetApplication(RegioApplication application)
        {
            _Application = application;
            _Layers.Items.Clear();
            if (_Application == null || _Application.Project == null)
                return;
            foreach (Layer layer in _Application.Project.GetSortedLayers())
                _Layers.Items.Add(layer);
            SelectCurrent();
        }

        /// <summary>
        /// Gets or sets the source the chosen layer is given to.
        /// </summary>
        public IImportDataSource DataSource
        {
            get { return _DataSource; }
            set
            {
                _DataSource = value;
                SelectCurrent();
            }
        }

        void SelectCurrent()
        {
            LayerDataSource source = _DataSource as LayerDataSource;
            if (source != null && source.ApiLayer != null)
                _Layers.SelectedItem = source.ApiLayer;
        }

        void Handle_Layers_SelectedIndexChanged(object sender, EventArgs e)
        {
            LayerDataSource source = _DataSource as LayerDataSource;
            Layer layer = _Layers.SelectedItem as Layer;
            if (source != null && layer != null)
                source.ApiLayer = layer;
        }
    }
}
