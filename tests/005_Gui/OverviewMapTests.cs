using System;
using System.Drawing;
using System.IO;
using System.Linq;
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
            // a parallel takes a point every 30 degrees: the Backend runs an edge the short way
            // round, so one edge from -180 to 180 would be none, at the date line
            foreach (int lat in new[] { -80, -60, -30, 0, 30, 60, 80 })
                grid.InsertGeoObject(new UnboundGeoObject(new[] { Enumerable.Range(0, 13).Select(i => Deg(-180 + 30 * i, lat)).ToArray() }, Deg(0, lat)));
            ILayout layout = world.CreateLayout("World", new Size(1000, 1000), world.GetProjectFolderTree(ProjectResourceType.Layout).Folder, 0, 0);
            layout.AddMap(new RECTANGLE(0, 0, 1000, 1000), new[] { grid });
            layout.Metadata["LayoutKey"] = AppConfig.OverviewLayoutKey;
            world.Save();
            world.Close();
        }

        // the page as the pane's layout control draws it: its maps through the draw cache's tiles
        static void Draw(IPage page, SymeLor.GeoMarketing.Shared.LayoutDisplayContext dc, Bitmap image)
        {
            using (Graphics g = Graphics.FromImage(image))
            {
                g.Clear(Color.White);
                page.Draw(g, new[] { dc.PixelRectangle }, dc, TimeSpan.Zero, null, new IMapLayer[0], false, image, false);
            }
        }

        static Point Deg(int lon, int lat) { return new Point(lon * 1000000, lat * 1000000); }

        /// <summary>
        /// The generated and the shipped world map both load as the overview project, and a map
        /// given the overview mixin, as the overview pane gives it, shows the graticule: its
        /// parallels as well as its meridians, and the lines on the draw cache's tile edges.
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
                ILayout layout = work.CreateLayout("L", new Size(10000, 10000), work.GetProjectFolderTree(ProjectResourceType.Layout).Folder, 0, 0);
                IMap map = layout.AddMap(new RECTANGLE(0, 10000, 10000, 0));
                IMapMixin mixin = map.RootGroup.AddMixin(AppConfig.OverviewLayoutKey, 0);
                Assert.NotNull(mixin.RootGroup);
                // as the pane's map, at its widest scale: 10 cm show some 225 degrees of longitude
                map.AutoAdjustProjection = true;
                map.CentralPoint = Deg(15, 15);
                map.Scale = 250000000f;
                SymeLor.GeoMarketing.Shared.LayoutDisplayContext dc = new SymeLor.GeoMarketing.Shared.LayoutDisplayContext();
                dc.Init(new RECTANGLE(0, 10000, 10000, 0), new RECTANGLE(0, 0, 400, 400), 1f);
                bool valid;
                Point origin = dc.ToPixel(map.GeoToLayout(Deg(0, 0), out valid));
                using (Bitmap image = new Bitmap(400, 400))
                {
                    // a line takes one of the three pixels across it
                    Func<int, int, bool> dark = (x, y) => image.GetPixel(x, y).GetBrightness() < 0.8f;
                    Func<int, bool> onEquator = x => dark(x, origin.Y - 1) || dark(x, origin.Y) || dark(x, origin.Y + 1);
                    Func<int, bool> onMeridian = y => dark(origin.X - 1, y) || dark(origin.X, y) || dark(origin.X + 1, y);
                    // the equator runs across the map (inside its frame), the meridian of 0 down
                    // it, on the edges of the tiles, without a gap
                    Func<int> equator = () => Enumerable.Range(10, 380).Count(onEquator);
                    Func<int> meridian = () => Enumerable.Range(100, 250).Count(onMeridian);
                    // the tiles are drawn in the background: the page is drawn again till they are in
                    for (int i = 0; i < 50; i++)
                    {
                        Draw(layout.GetFirstPage(), dc, image);
                        if (equator() == 380 && meridian() == 250)
                            break;
                        System.Threading.Thread.Sleep(200);
                    }
                    Assert.Equal(380, equator());
                    Assert.Equal(250, meridian());
                }
            }
            work.Close();
        }
    }
}
