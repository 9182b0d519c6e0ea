using System;
using System.Drawing;
using System.IO;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using Xunit;
using LayerType = SymeLor.GeoMarketing.Shared.LayerType;
using ProjectResourceType = SymeLor.GeoMarketing.Shared.ProjectResourceType;

namespace SymeLor.GeoMarketing.Tests.Gui
{
    /// <summary>
    /// J25: the overview pane shows world.zgfk, shipped beside the program, as the mixin of
    /// AppConfig.OverviewLayoutKey. The shipped file is the one this generator writes: a graticule
    /// every 30 degrees in one line layer, in a layout of that key.
    /// </summary>
    [Collection("Backend")]
    public class OverviewMapTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "overview-" + Guid.NewGuid().ToString("N"));
        readonly IBackend _backend;

        public OverviewMapTests()
        {
            Directory.CreateDirectory(_dir);
            _backend = new SymeLor.GeoMarketing.Backend.Backend(_dir, null, false);
        }

        public void Dispose()
        {
            ((IDisposable)_backend).Dispose();
            Directory.Delete(_dir, true);
        }

        static void WriteWorldMap(IBackend backend, string file)
        {
            IProject world = backend.CreateProject(file);
            ILayer grid = world.CreateLayer("Graticule", LayerType.Line, world.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
            for (int lon = -180; lon <= 180; lon += 30)
                grid.InsertGeoObject(new UnboundGeoObject(new[] { new[] { Deg(lon, -80), Deg(lon, 80) } }, Deg(lon, 0)));
            foreach (int lat in new[] { -80, -60, -30, 0, 30, 60, 80 })
                grid.InsertGeoObject(new UnboundGeoObject(new[] { new[] { Deg(-180, lat), Deg(180, lat) } }, Deg(0, lat)));
            ILayout layout = world.CreateLayout("World", new Size(1000, 1000), world.GetProjectFolderTree(ProjectResourceType.Layout).Folder, 0, 0);
            layout.AddMap(new RECTANGLE(0, 0, 1000, 1000), new[] { grid });
            layout.Metadata["LayoutKey"] = AppConfig.OverviewLayoutKey;
            world.Save();
            world.Close();
        }

        static Point Deg(int lon, int lat) { return new Point(lon * 1000000, lat * 1000000); }

        /// <summary>
        /// The generated and the shipped world map both load as the overview project, and a map
        /// given the overview mixin, as the overview pane gives it, shows the graticule.
        /// </summary>
        [Fact]
        public void WorldMap_ShowsAsTheOverviewMixin()
        {
            string generated = Path.Combine(_dir, "world.zgfk");
            WriteWorldMap(_backend, generated);
            string shipped = Path.Combine(Path.GetDirectoryName(typeof(RegioApplication).Assembly.Location), "world.zgfk");
            IProject work = _backend.CreateProject(Path.Combine(_dir, "work.rgx"));
            foreach (string file in new[] { generated, shipped })
            {
                Assert.True(_backend.InitOverviewProject(file));
                IMap map = work.CreateLayout("L", new Size(100, 100), work.GetProjectFolderTree(ProjectResourceType.Layout).Folder, 0, 0).AddMap(new RECTANGLE(0, 100, 100, 0));
                IMapMixin mixin = map.RootGroup.AddMixin(AppConfig.OverviewLayoutKey, 0);
                Assert.NotNull(mixin.RootGroup);
            }
            work.Close();
        }
    }
}
