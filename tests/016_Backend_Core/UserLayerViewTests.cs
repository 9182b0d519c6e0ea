/*
 * Checks that a layer's user view, taken after some points are inserted, also lists points
 * inserted later as unselected. The constructor gives each test instance its own temp folder and a
 * backend whose marshalling delegate runs the call directly on the calling thread. The test opens
 * a layer and inserts two points in one transaction. It then reads the current user view and
 * inserts two more points before checking the indices. Dispose releases the backend before
 * deleting the folder.
 */
using System;
using System.Drawing;
using System.IO;
using SymeLor.GeoMarketing.Backend;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.BackendCore
{
    /// <summary>
    /// xUnit runs classes of one collection one after another, so backend tests never overlap.
    /// </summary>
    [Collection("Backend")]
    public class UserLayerViewTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so each instance gets a distinct
        /// folder.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "uv016-" + Guid.NewGuid().ToString("N"));
        readonly IBackend _backend;

        public UserLayerViewTests()
        {
            Directory.CreateDirectory(_dir);
            // DynamicInvoke runs the marshalled method synchronously on the calling thread, so no
            // UI thread is needed.
            _backend = new SymeLor.GeoMarketing.Backend.Backend(Path.Combine(_dir, "templates"),
                new MarshalToMainThreadDelegate((method, parameters) => method.DynamicInvoke(parameters)), true);
        }

        public void Dispose()
        {
            _backend.Dispose();
            // A folder that cannot be deleted is left behind rather than failing the test.
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        static void InsertPoints(ILayer layer, int from, int count)
        {
            layer.StartTransaction("TA_Test");
            // With from 2 and count 2 the points lie at x 200 and 300, each with its centroid on
            // the point itself.
            for (int i = from; i < from + count; i++)
                layer.InsertGeoObject(new UnboundGeoObject(new[] { new[] { new Point(100 * i, 50) } }, new Point(100 * i, 50)));
            layer.CommitTransaction();
        }

        // Objects added after the view was made are unselected, and are listed as such.
        [Fact]
        public void ObjectsAddedAfterTheViewWasMadeAreListedAsUnselected()
        {
            IProject project = _backend.CreateProject(Path.Combine(_dir, "a.rgx"));
            ILayer layer = project.CreateLayer("Shops", LayerType.Point, project.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
            layer.OpenOnce();
            InsertPoints(layer, 0, 2);
            // The view is read while the layer holds indices 0 and 1; the next call adds indices 2
            // and 3.
            UserLayerView view = (UserLayerView)layer.CurrentUserView;
            InsertPoints(layer, 2, 2);

            Assert.Equal(new[] { 0, 1, 2, 3 }, view.UnselectedUnsortedIndices);
            layer.CloseOnce();
            project.Close();
        }
    }
}
