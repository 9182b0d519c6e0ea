/*
 * Supplies an import source that creates empty layer data sources and a layer-selector control to
 * configure them, passing that control the application stored by SetApplication, so SetApplication
 * must run before CreateConfigurationControl.
 */
using System;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api.Import
{
    public class LayerDataSourceFactory : IImportDataSourceFactory, IDisposable
    {
        RegioApplication _Application;

        public string Name
        {
            get { return RegioApplication.StringTable.Get("EmptyLayerDataSource"); }
        }
        public Guid Guid
        {
            // Parsed again on every call, but always the same value, so it works as a fixed
            // identity for this factory.
            get { return new Guid("{CA283D5A-05F8-4782-B3D1-1B3E34D271CD}"); }
        }
        public string Type
        {
            get { return "SymeLor.GeoMarketing.ManagedBackend.LayerDataSource"; }
        }

        public IImportDataSource CreateDataSource(IWin32Window owner)
        {
            // The owner window is ignored, and each call returns a new, unconfigured source.
            return new LayerDataSource();
        }

        public Control CreateConfigurationControl(IImportDataSource dataSource)
        {
            var control = new LayerDataSourceLayerSelector();
            // If SetApplication has not been called yet, the selector receives null here.
            control.SetApplication (_Application);
            control.DataSource = dataSource;
            return control;
        }
        public void SetApplication(RegioApplication application)
        {
            _Application = application;
        }

        public void Dispose()
        {
        }
        public override string ToString()
        {
            return Name;
        }
    }
}
