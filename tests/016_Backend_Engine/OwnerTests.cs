/*
 * Each run builds its own backend and project in a fresh temp directory, draws two adjacent
 * squares into a polygon layer, gives that layer an owner layer and groups both squares under
 * owner "A", then under "B". The assertions check that moving all members away deletes the emptied
 * owner, and that deleting an owner lets the same squares be grouped under that name again.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.BackendCore
{
    [Collection("Backend")]
    public class OwnerTests
    {
        // J55: an owner left without members is deleted, so its name is free again (a second district
        // generate renames new owners to the same names); deleting an owner frees its members.
        [Fact]
        public void EmptiedOwnerIsDeleted_AndDeletingAnOwnerFreesItsMembers()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ow016-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            IBackend backend = new SymeLor.GeoMarketing.Backend.Backend(Path.Combine(dir, "templates"), null, false);
            IProject project = null;
            try
            {
                project = backend.CreateProject(Path.Combine(dir, "o.rgx"));
                ILayer areas = project.CreateLayer("Areas", LayerType.Polygon, project.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
                areas.OpenOnce();
                areas.StartTransaction("TA_Test");
                for (int i = 0; i < 2; i++)
                {
                    // Squares are 10000 units wide, so with i = 0 at x 8000000 and i = 1 at x
                    // 8010000 the second shares the first's east edge; each ring ends on its start
                    // point and the label point sits at the centre.
                    int x = 8000000 + 10000 * i, y = 50000000;
                    UnboundGeoObject area = new UnboundGeoObject(new[] { new[] { new Point(x, y), new Point(x + 10000, y), new Point(x + 10000, y + 10000), new Point(x, y + 10000), new Point(x, y) } }, new Point(x + 5000, y + 5000));
                    area.Repair(areas.Type);
                    areas.InsertGeoObject(area);
                }
                areas.CommitTransaction();
                areas.CreateOwnerLayer();
                // The object keys of positions 0 and 1, passed as a method group.
                int[] keys = Enumerable.Range(0, 2).Select(areas.GetObjectKey).ToArray();
                areas.AggregateObjects(keys, "A");
                // Both members move from "A" to "B", so "A" is left empty and the owner layer
                // still holds one object.
                areas.AggregateObjects(keys, "B");
                ILayer owners = areas.OwnerLayer;
                Assert.Equal(1, owners.ObjectCount);

                // Deleting the only owner must free both squares, or the next grouping would have
                // nothing to regroup.
                owners.DeleteObject(0);
                Assert.Equal(0, owners.ObjectCount);
                areas.AggregateObjects(keys, "B");
                Assert.Equal(1, owners.ObjectCount);
            }
            finally
            {
                if (project != null)
                    project.Close();
                // Finalizers of objects the test left unreferenced run before the backend is
                // disposed.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                backend.Dispose();
                // A directory still held open must not fail the test, so IOException is swallowed.
                try { Directory.Delete(dir, true); } catch (IOException) { }
            }
        }
    }
}
