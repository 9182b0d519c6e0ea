using System;
using System.Drawing;
using System.IO;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Tests
{
    /// <summary>
    /// The background map of a made-up town for the routing jobs: a straight road north from 8° E
    /// 50° N of ten 1 km segments at 60 km/h and its routing index, in a map of a layout that has
    /// no LayoutKey, with the layers a test adds. The started program's background-maps folder
    /// points at it until Dispose.
    /// </summary>
    public sealed class BackgroundTown : IDisposable
    {
        public const int Km = 8993; // micro-degrees of latitude in one km
        readonly StartedProgram _started;
        readonly string _backgroundMaps;

        public BackgroundTown(StartedProgram started, Action<IProject> addLayers = null)
        {
            _started = started;
            _backgroundMaps = started.App.Settings.BackgroundMapsPath;
            string folder = Path.Combine(started.Dir, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            IProject town = started.App.InternalApplication.CreateProject(Path.Combine(folder, "town.symelor"));
            ILayer roads = town.CreateLayer("Roads", LayerType.Line, town.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
            IColumn speed = roads.AddColumn(0, "km/h", ColumnType.Integer, 0);
            for (int i = 0; i < 10; i++)
                speed[roads.InsertGeoObject(new UnboundGeoObject(new[] { new[] { At(i), At(i + 1) } }, At(i)))] = 60;
            town.CreateRoutingIndex("Net", new[] { roads }, 100);
            if (addLayers != null)
                addLayers(town);
            town.CreateLayout("Town", new Size(1000, 1000), town.GetProjectFolderTree(ProjectResourceType.Layout).Folder, 0, 0).AddMap(new RECTANGLE(0, 0, 1000, 1000), new[] { roads });
            town.Save();
            town.Close();
            // the program sets the UI culture at start (StringTable); the projects' language comes from it
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-US");
            started.App.Settings.BackgroundMapsPath = folder;
            started.App.BackgroundProjectTree.Refresh();
            System.Threading.Thread.CurrentThread.CurrentUICulture = culture;
        }

        /// <summary>The point of the road at a km from its start.</summary>
        public static Point At(double km) { return new Point(8000000, 50000000 + (int)(km * Km)); }

        public void Dispose()
        {
            _started.App.Settings.BackgroundMapsPath = _backgroundMaps;
            _started.App.BackgroundProjectTree.Refresh();
        }
    }
}
