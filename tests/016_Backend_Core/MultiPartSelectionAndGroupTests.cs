using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.BackendCore
{
    // One backend at a time: the cache manager is shared by all of them.
    [Collection("Backend")]
    public class MultiPartSelectionAndGroupTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "mp016-" + Guid.NewGuid().ToString("N"));
        readonly IBackend _backend;

        public MultiPartSelectionAndGroupTests()
        {
            Directory.CreateDirectory(_dir);
            _backend = new SymeLor.GeoMarketing.Backend.Backend(Path.Combine(_dir, "templates"),
                new MarshalToMainThreadDelegate((method, parameters) => method.DynamicInvoke(parameters)), true);
        }

        public void Dispose()
        {
            _backend.Dispose();
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        static ILayer Layer(IProject project, string name)
        {
            ILayer layer = project.CreateLayer(name, LayerType.Polygon, project.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
            layer.OpenOnce();
            return layer;
        }

        // J26: a layer moved to a place in the map's layer list behind a group lands in its own
        // group at that place, not ahead of the group's layers: with the root holding a group of
        // L0 and L1, then L2 and L3, moving L0 past three layers puts it between L2 and L3 (the
        // count of layers at that level, 1, was taken as the list index, so it went before L2).
        [Fact]
        public void LayerMovedBehindAGroupLandsAtItsPlaceInTheList()
        {
            IProject project = _backend.CreateProject(Path.Combine(_dir, "g.rgx"));
            ILayer[] layers = Enumerable.Range(0, 4).Select(i => Layer(project, "L" + i)).ToArray();
            ILayout layout = project.CreateLayout("Page", new Size(2100, 2970), project.GetProjectFolderTree(ProjectResourceType.Layout).Folder, 0, 0);
            layout.OpenOnce();
            IMap map = layout.GetFirstPage().AddMap(new RECTANGLE(100, 1000, 1000, 100), layers);
            IMapItemGroup root = map.RootGroup;
            IMapLayer moved = root.Items.OfType<IMapLayer>().Single(l => l.Layer.Name == "L0");
            root.CreateGroup("G", 0, 2);
            Assert.Equal(new[] { "G", "L2", "L3" }, Names(root));

            object[] args = { moved, 3 };
            root.GetType().GetMethod("MoveLayerRecursive", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(root, args);

            Assert.Equal(-1, (int)args[1]);
            Assert.Equal(new[] { "G", "L2", "L0", "L3" }, Names(root));
            project.Close();
        }

        static string[] Names(IMapItemGroup group)
        {
            return group.Items.Select(item => item is IMapLayer ? ((IMapLayer)item).Layer.Name : "G").ToArray();
        }
    }
}
