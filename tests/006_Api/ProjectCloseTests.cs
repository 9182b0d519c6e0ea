using System;
using System.Drawing;
using System.IO;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Api
{
    [Collection("Started program")]
    public class ProjectCloseTests
    {
        readonly StartedProgram _started;

        public ProjectCloseTests(StartedProgram started)
        {
            _started = started;
        }

        // A virtual map left open (its layout changed, never stored) is reverted by the project's
        // close; the close ends without an error.
        [Fact]
        public void CloseProject_WithAnOpenVirtualMap_Closes()
        {
            RegioApplication app = _started.App;
            if (app.Project != null)
                Assert.True(app.CloseProject());
            Project project = app.NewProject(Path.Combine(_started.Dir, "virtual-map.rgx"));
            project.CreateVirtualMap();
            try
            {
                Assert.True(app.CloseProject());
                Assert.Null(app.Project);
            }
            finally
            {
                _started.NewProject();
            }
        }

        // A second refresh of the background tree closes the background projects of the first
        // (the root was cleared before Clear ran, so they stayed open with their layers).
        [Fact]
        public void SecondBackgroundTreeRefresh_ClosesTheProjectsOfTheFirst()
        {
            using (new BackgroundTown(_started))
            {
                LayerCollection layers = _started.App.BackgroundProjectTree.AvailableBackgroundProjects[0].Layers;
                Assert.Equal(1, layers.Count);
                _started.App.BackgroundProjectTree.Refresh();
                Assert.Equal(0, layers.Count);
            }
        }

        // A report map that took the background maps (as the QuickStart reports' maps do), closed
        // with its project, lets the background tree be refreshed whole: its background items go
        // with the map (they answered the tree's refresh on a disposed project, and the tree stayed
        // empty: the next report map lost its layers).
        [Fact]
        public void ClosedReportMapWithABackgroundMap_LeavesTheBackgroundTreeWhole()
        {
            RegioApplication app = _started.App;
            string backgroundMaps = app.Settings.BackgroundMapsPath;
            string folder = Path.Combine(_started.Dir, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            IProject town = app.InternalApplication.CreateProject(Path.Combine(folder, "town.symelor"));
            ILayer roads = town.CreateLayer("Roads", SymeLor.GeoMarketing.Shared.LayerType.Line, town.GetProjectFolderTree(SymeLor.GeoMarketing.Shared.ProjectResourceType.Layer).Folder);
            town.CreateLayout("Town", new Size(1000, 1000), town.GetProjectFolderTree(SymeLor.GeoMarketing.Shared.ProjectResourceType.Layout).Folder, 0, 0).AddMap(new RECTANGLE(0, 0, 1000, 1000), new[] { roads });
            town.Save();
            town.Close();
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-US");
            app.Settings.BackgroundMapsPath = folder;
            app.BackgroundProjectTree.Refresh();
            System.Threading.Thread.CurrentThread.CurrentUICulture = culture;
            try
            {
                Map report = app.Project.CreateVirtualMap();
                report.InitDefault();
                app.Project.CloseVirtualMap(report);
                Assert.True(app.CloseProject());
                app.BackgroundProjectTree.Refresh();
                Assert.NotNull(app.BackgroundProjectTree.Root);
            }
            finally
            {
                app.Settings.BackgroundMapsPath = backgroundMaps;
                app.BackgroundProjectTree.Refresh();
                _started.NewProject();
            }
        }
    }
}
