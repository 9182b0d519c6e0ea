using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Wizard;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Gui
{
    /// <summary>
    /// DataHandler, the import and geocoding engine of the QuickStart location tasks (J64).
    /// </summary>
    [Collection("Started program")]
    public class DataHandlerTests
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        readonly StartedProgram _started;

        public DataHandlerTests(StartedProgram started)
        {
            _started = started;
            if (started.App.Project == null)
                started.App.NewProject(Path.Combine(started.Dir, "datahandler.rgx"));
        }

        static object Call(object o, string name, params object[] args)
        {
            return o.GetType().GetMethod(name, Any, null, Array.ConvertAll(args, a => a.GetType()), null).Invoke(o, args);
        }

        // A text file with longitude and latitude is geocoded by its coordinates into a new point
        // layer, the way the "visualize locations" task runs it: one object per data line.
        [Fact]
        public void GeocodesATextFileByCoordinatesIntoANewPointLayer()
        {
            string csv = Path.Combine(_started.Dir, "locations.csv");
            File.WriteAllLines(csv, new[] { "Name;Lon;Lat", "North;8.5;50.1", "South;8.6;49.9", "East;8.8;50.0" });
            DataHandler handler = (DataHandler)typeof(DataHandler).GetConstructor(Any, null, new[] { typeof(Project), typeof(Control) }, null)
                .Invoke(new object[] { _started.App.Project, null });
            handler.TransferMode = DataTransferMode.Geocode;
            handler.DataSourceType = DataSourceType.File;
            handler.DataSourceFileName = csv;
            Assert.Equal("TextWizardDataDefinition", handler.InitializeDataSource(null));
            Call(handler, "QuickTextFileImport_SetDefaultSeparator");
            Call(handler, "QuickTextFileImport_SetDefaultColumnHeaders");
            Call(handler, "QuickTextFileImport_SetDefaultSourceColumns");
            Assert.Equal(3, handler.SourceColumns.Length);

            handler.SetNewPointLayer("Locations");
            handler.Matching = Array.ConvertAll(handler.SourceColumns, c => c.ColumnConfig);
            handler.GeocodeType = GeocodeType.Coordinates;
            handler.SourceStartXColumn = handler.SourceColumns[1];
            handler.SourceStartYColumn = handler.SourceColumns[2];
            handler.ShowErrorListAfterImport = false;
            handler.InsertGeocodedLayerIntoActiveMap = false;
            handler.AddExternalImportProgress(new SymeLor.GeoMarketing.Gui.ImportProgress());

            Assert.Equal("ImportFinished", Call(handler, "Execute"));
            handler.Commit();

            Assert.Equal(3, handler.MatchedRowCount);
            Assert.Equal(3, handler.GeocodeLayer.ObjectCount);
        }

        // A matching import asks for its target layer in a project that has no layer yet: the layer
        // dialog is filled with nothing to choose (setting index 0 of the empty list threw).
        [Fact]
        public void MatchingLayerChoice_InAProjectWithoutLayers_OffersNoLayer()
        {
            Assert.True(_started.App.CloseProject());
            _started.App.NewProject(Path.Combine(_started.Dir, "nolayers.rgx"));
            using (Form choose = (Form)Activator.CreateInstance(typeof(DataHandler).Assembly.GetType("SymeLor.GeoMarketing.Gui.frmChooseLayer", true), true))
            {
                choose.GetType().GetProperty("Project").SetValue(choose, _started.App.Project);
                choose.GetType().GetProperty("PreSelectedLayerName").SetValue(choose, "Shops");
                Call(choose, "Init");
                Assert.Null(choose.GetType().GetProperty("Layer").GetValue(choose));
            }
        }

        // A recorded import whose saved file is gone ends with that error and takes its progress off
        // the wizard step again.
        [Fact]
        public void RecordedImport_WhoseFileIsGone_LeavesTheStepUncovered()
        {
            DataHandler handler = (DataHandler)typeof(DataHandler).GetConstructor(Any, null, new[] { typeof(Project), typeof(Control) }, null)
                .Invoke(new object[] { _started.App.Project, null });
            handler.TransferMode = DataTransferMode.Recorded;
            handler.SavedImportFilename = Path.Combine(_started.Dir, "gone.imp");
            using (Form wizard = (Form)Activator.CreateInstance(typeof(DataHandler).Assembly.GetType("SymeLor.GeoMarketing.Gui.Wizard.CircleWizard", true), Any, null, new object[] { _started.App.Project }, null))
            {
                wizard.Show();
                Control step = (Control)wizard.GetType().GetProperty("CurrentStep").GetValue(wizard);
                int controls = step.Controls.Count;
                Assert.Equal(DataHandler.ERROR_SAVEDIMPORTDOESNOTEXIST, Call(handler, "Execute", wizard));
                Assert.Equal(controls, step.Controls.Count);
            }
        }
    }
}
