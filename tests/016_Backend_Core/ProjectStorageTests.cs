/*
 * Tests how the backend stores projects. Each test works in a fresh temporary folder: it creates a
 * project, changes it through layers, layouts and transactions, then saves, copies, reorganizes,
 * autosaves or reopens it and reads the values back. CreateShops builds the usual test content, a
 * point layer with an integer "Sales" column holding 1000 and 2500. Sales reads that column back
 * from any project by the layer name "Shops". Most checks compare those two numbers, object counts
 * or keys after an operation has gone through the file. Every test closes the projects it opened.
 * Dispose forces finalization before the backend is disposed.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.BackendCore
{
    /// <summary>
    /// In the "Backend" collection, so xUnit never runs these tests in parallel with
    /// ProjectBTreeTests.
    /// </summary>
    [Collection("Backend")]
    public class ProjectStorageTests : IDisposable
    {
        /// <summary>
        /// The folder name holds a GUID, so the project files of different tests never meet.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "bc016-" + Guid.NewGuid().ToString("N"));
        readonly IBackend _backend;

        public ProjectStorageTests()
        {
            Directory.CreateDirectory(_dir);
            // As the Api's RegioApplication.LoadBackend creates it.
            _backend = new SymeLor.GeoMarketing.Backend.Backend(Path.Combine(_dir, "templates"),
                new MarshalToMainThreadDelegate((method, parameters) => method.DynamicInvoke(parameters)), true);
        }

        public void Dispose()
        {
            // A project a failed test left open is finalized while its cache is still there.
            GC.Collect();
            // Finalizers of projects still open after a failed test run here, before
            // _backend.Dispose below.
            GC.WaitForPendingFinalizers();
            _backend.Dispose();
            // An IOException while deleting the folder is swallowed so that cleanup cannot fail a
            // test.
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        string PathOf(string name) { return Path.Combine(_dir, name); }

        // A project with a point layer "Shops", a column "Sales" and two objects (1000 and 2500).
        ILayer CreateShops(IProject project, string name = "Shops")
        {
            ILayer layer = project.CreateLayer(name, LayerType.Point, project.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
            // The layer is opened and never closed here; callers get it back open and use it
            // straight away.
            layer.OpenOnce();
            layer.StartTransaction("TA_Test");
            // The new column goes at index ColumnCount, that is, last; Sales and the tests find it
            // as ColumnCount - 1.
            layer.AddColumn(layer.ColumnCount, "Sales", ColumnType.Integer, 0);
            for (int i = 0; i < 2; i++)
            {
                // The two objects are points at (0, 50) and (100, 50). Object 0 gets 1000 and
                // object 1 gets 2500.
                UnboundGeoObject point = new UnboundGeoObject(new[] { new[] { new Point(100 * i, 50) } }, new Point(100 * i, 50));
                // Repair is applied with the layer's type before the object is inserted.
                point.Repair(layer.Type);
                int index = layer.InsertGeoObject(point);
                layer[layer.ColumnCount - 1, index] = i == 0 ? 1000 : 2500;
            }
            // Committing makes both objects and their values part of the layer.
            // CommittedChangeIsUndoneAndRedone undoes its own later transaction back to these
            // values.
            layer.CommitTransaction();
            return layer;
        }

        static int[] Sales(IProject project)
        {
            // Looks the layer up by the fixed name "Shops", so this helper only fits projects
            // built with CreateShops' default name.
            ILayer layer = (ILayer)project.MemberByName("Shops");
            layer.OpenOnce();
            int column = layer.ColumnCount - 1;
            // Fails the test at once if the last column is not the expected one, rather than
            // comparing values of the wrong column.
            Assert.Equal("Sales", layer.GetColumn(column).Name);
            int[] values = new int[layer.ObjectCount];
            for (int i = 0; i < values.Length; i++)
                values[i] = Convert.ToInt32(layer[column, i]);
            // Balances the OpenOnce above, so the helper leaves the layer as open as it found it.
            layer.CloseOnce();
            return values;
        }

        [Fact]
        public void CreatedProjectReadsBackAfterSaveAndReopen()
        {
            IProject project = _backend.CreateProject(PathOf("a.rgx"));
            CreateShops(project);
            // The project is saved before it is closed, so the reopen must read both values back
            // from the file.
            project.Save();
            project.Close();

            IProject reopened = _backend.OpenProject(PathOf("a.rgx"));
            Assert.Equal(new[] { 1000, 2500 }, Sales(reopened));
            reopened.Close();
        }

        // A global replace counts only the replacements it wrote: a number column does not take
        // the text "x000", so 1000 and 2500 stay and nothing is counted.
        [Fact]
        public void ReplaceGloballyCountsNoValueANumberColumnRefused()
        {
            IProject project = _backend.CreateProject(PathOf("g.rgx"));
            ILayer layer = CreateShops(project);
            int sales = layer.ColumnCount - 1;

            // Only the Sales column is searched. PartOfField lets "1" match inside a value, and
            // the result for 1000 would be "x000".
            int count = layer.ReplaceGlobally("1", "x", new[] { layer.GetColumn(sales).ColumnID }, FindFlags.PartOfField);

            Assert.Equal(0, count);
            // The first object still holds 1000 after the refused replacement.
            Assert.Equal(1000, Convert.ToInt32(layer[sales, 0]));
            project.Close();
        }

        [Fact]
        public void CommittedChangeIsUndoneAndRedone()
        {
            IProject project = _backend.CreateProject(PathOf("u.rgx"));
            ILayer layer = CreateShops(project);
            int sales = layer.ColumnCount - 1;
            layer.StartTransaction("TA_Test");
            // Object 0 goes from 1000 to 7 in a transaction of its own, separate from the one in
            // CreateShops.
            layer[sales, 0] = 7;
            layer.CommitTransaction();

            Assert.True(layer.CanUndo());
            // Undo takes back only the last transaction, so 1000 returns while the column and
            // objects stay.
            layer.Undo();
            Assert.Equal(1000, Convert.ToInt32(layer[sales, 0]));
            Assert.True(layer.CanRedo());
            layer.Redo();
            Assert.Equal(7, Convert.ToInt32(layer[sales, 0]));
            project.Close();
        }

        // More than 1000 objects copied into a layer with a deleted object, undone: the objects
        // left keep their keys (the undo put the old sort index over the keys, so the shop of
        // key 1 got key 0, its sorted position).
        [Fact]
        public void CopyOfManyObjectsIsUndoneWithTheKeysKept()
        {
            IProject project = _backend.CreateProject(PathOf("k.rgx"));
            ILayer shops = CreateShops(project);
            // After this delete, "Shops" holds a single object, the one with key 1 and sales 2500.
            shops.DeleteObject(0);
            ILayer many = project.CreateLayer("Many", LayerType.Point, project.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
            many.StartTransaction("TA_Test");
            // 1001 objects, one more than 1000.
            for (int i = 0; i < 1001; i++)
                many.InsertGeoObject(new UnboundGeoObject(new[] { new[] { new Point(i, 60) } }, new Point(i, 60)));
            many.CommitTransaction();

            many.CopyObjectsTo(shops, null, many.GetAllObjectKeys());
            // 1 object left + 1001 copied = 1002.
            Assert.Equal(1002, shops.ObjectCount);
            // One Undo takes back the whole copy.
            shops.Undo();

            // The remaining shop must keep key 1 rather than be renumbered to its position 0.
            Assert.Equal(new[] { 1 }, shops.GetAllObjectKeys());
            Assert.Equal(2500, Convert.ToInt32(shops[shops.ColumnCount - 1, 0]));
            project.Close();
        }

        // A value above 255 written as an unsigned short into a block of the project reads back
        // whole (the value was taken as a byte).
        [Fact]
        public void UnsignedShortAbove255IsWrittenWhole()
        {
            IProject project = _backend.CreateProject(PathOf("w.rgx"));
            ILayer layer = CreateShops(project);
            Type type = typeof(SymeLor.GeoMarketing.Backend.Project);
            // AllocateBlock is non-public and is found through reflection by its (int, long)
            // signature. It is given the layer's int key and 64L, and returns the new block's
            // position.
            long block = (long)type.GetMethod("AllocateBlock", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(int), typeof(long) }, null)
                .Invoke(project, new object[] { Tools.GetIntKey(layer.Key), 64L });
            // WriteUShort is looked up by name on the concrete Project type. It writes 1000 at
            // offset 16 of the new block under the layer's key.
            type.GetMethod("WriteUShort").Invoke(project, new object[] { block, 16L, (ushort)1000, layer.Key });
            // 1000 needs two bytes; kept in one byte it would read back as 1000 - 3 * 256 = 232.
            Assert.Equal(1000, ((SymeLor.GeoMarketing.Backend.Project)project).ReadUShort(block, 16L, layer.Key));
            project.Close();
        }

        [Fact]
        public void RolledBackTransactionLeavesValuesAndObjects()
        {
            IProject project = _backend.CreateProject(PathOf("r.rgx"));
            ILayer layer = CreateShops(project);
            int sales = layer.ColumnCount - 1;
            layer.StartTransaction("TA_Test");
            // A changed value and a new object sit in the same transaction, so the rollback has to
            // undo both.
            layer[sales, 1] = 7;
            layer.InsertGeoObject(new UnboundGeoObject(new[] { new[] { new Point(5, 5) } }, new Point(5, 5)));
            layer.RollbackTransaction();

            // The rolled-back insert must not remain, so the count stays at the two objects from
            // CreateShops.
            Assert.Equal(2, layer.ObjectCount);
            Assert.Equal(2500, Convert.ToInt32(layer[sales, 1]));
            project.Close();
        }

        [Fact]
        public void SaveAsAndReorganizeKeepTheContent()
        {
            IProject project = _backend.CreateProject(PathOf("o.rgx"));
            CreateShops(project);
            // SaveAs writes "copy.rgx" while this project object stays in use for the Reorganize
            // below.
            project.SaveAs(PathOf("copy.rgx"));
            // Reorganize returns a project object that replaces the old one in this variable; that
            // returned object is the one read and closed.
            project = project.Reorganize();
            Assert.Equal(new[] { 1000, 2500 }, Sales(project));
            project.Close();

            // The copy is opened on its own to show that SaveAs wrote the content into "copy.rgx"
            // itself.
            IProject copy = _backend.OpenProject(PathOf("copy.rgx"));
            Assert.Equal(new[] { 1000, 2500 }, Sales(copy));
            copy.Close();
        }

        // J4, J6: a layer without objects is copied too (its label block is padded to a record).
        [Fact]
        public void SaveAsAndReorganizeKeepALayerWithoutObjects()
        {
            IProject project = _backend.CreateProject(PathOf("e.rgx"));
            CreateShops(project);
            // "Empty" is an area layer that never gets an object.
            project.CreateLayer("Empty", LayerType.Area, project.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
            project.SaveAs(PathOf("copy.rgx"));
            project = project.Reorganize();
            Assert.Equal(new[] { 1000, 2500 }, Sales(project));
            project.Close();

            IProject copy = _backend.OpenProject(PathOf("copy.rgx"));
            // The empty layer is found by name in the copy, and its object count is 0.
            Assert.Equal(0, ((ILayer)copy.MemberByName("Empty")).ObjectCount);
            copy.Close();
        }

        // J4, J6: the copies keep each layer's metadata (J12 finds newer templates by its keys).
        [Fact]
        public void SaveAsAndReorganizeKeepTheLayersMetadata()
        {
            IProject project = _backend.CreateProject(PathOf("m.rgx"));
            // The metadata key is set on the layer that CreateShops returns, and the project is
            // saved before SaveAs and Reorganize.
            CreateShops(project).Metadata["LayerKey"] = "TOWNGEM";
            project.Save();
            project.SaveAs(PathOf("copy.rgx"));
            project = project.Reorganize();
            // The reorganized project has to still carry the metadata value.
            Assert.Equal("TOWNGEM", ((ILayer)project.MemberByName("Shops")).Metadata["LayerKey"]);
            project.Close();

            IProject copy = _backend.OpenProject(PathOf("copy.rgx"));
            Assert.Equal("TOWNGEM", ((ILayer)copy.MemberByName("Shops")).Metadata["LayerKey"]);
            copy.Close();
        }

        [Fact]
        public void AutosavedChangeIsRecoveredAfterACrash()
        {
            IProject project = _backend.CreateProject(PathOf("c.rgx"));
            ILayer layer = CreateShops(project);
            project.Save();
            layer.StartTransaction("TA_Test");
            layer[layer.ColumnCount - 1, 0] = 7;
            // AutoSaveForRecovery throws InvalidOperationException while the transaction is still
            // open.
            Assert.Throws<InvalidOperationException>(() => project.AutoSaveForRecovery());
            layer.CommitTransaction();
            // After the commit the autosave goes through and writes "c.rgx.asv" beside the project
            // file, holding the value 7.
            project.AutoSaveForRecovery();
            // A crash leaves the recovery file behind; closing deletes it, so keep a copy.
            File.Copy(PathOf("c.rgx.asv"), PathOf("keep.asv"));
            // ThrowAway stands in for the crash: the project goes without a save, so only the
            // recovery file holds the 7.
            project.ThrowAway();
            // The recovery file is put back under the name that CanRecoverProject and
            // RecoverProject look for.
            File.Move(PathOf("keep.asv"), PathOf("c.rgx.asv"));

            Assert.True(_backend.CanRecoverProject(PathOf("c.rgx")));
            // RecoverProject returns a pair, and its Key is the recovered project.
            IProject recovered = _backend.RecoverProject(PathOf("c.rgx")).Key;
            // Object 0 holds the autosaved 7, while object 1 keeps 2500 from the saved file.
            Assert.Equal(new[] { 7, 2500 }, Sales(recovered));
            recovered.Close();
        }

        // J7: a layout made after the last save, with a rectangle on it, is autosaved; after a
        // crash the recovery brings it back, and it stays when it is opened and closed again (as
        // the Api does when it opens the project: the close reverts it).
        [Fact]
        public void AutosavedNewLayoutIsRecoveredAfterACrash()
        {
            IProject project = _backend.CreateProject(PathOf("c.rgx"));
            CreateShops(project);
            project.Save();
            // The layout is created after the last Save, so only the autosave holds it.
            ILayout layout = project.CreateLayout("New", new Size(2100, 2970), project.GetProjectFolderTree(ProjectResourceType.Layout).Folder, 0, 0);
            layout.StartTransaction("TA_Test");
            layout.AddRectangle(new RECTANGLE(100, 1000, 1000, 100));
            layout.CommitTransaction();
            project.AutoSaveForRecovery();
            File.Copy(PathOf("c.rgx.asv"), PathOf("keep.asv"));
            project.ThrowAway();
            File.Move(PathOf("keep.asv"), PathOf("c.rgx.asv"));

            IProject recovered = _backend.RecoverProject(PathOf("c.rgx")).Key;
            ILayout back = (ILayout)recovered.MemberByName("New");
            back.OpenOnce();
            // This open and close before the checks copies what happens when the Api opens the
            // project.
            back.CloseOnce();
            // After the close, the project must still return the same layout object under "New".
            Assert.Same(back, recovered.MemberByName("New"));
            back.OpenOnce();
            // The first page must hold exactly one element, and it must be a rectangle.
            Assert.IsAssignableFrom<IRectangleElement>(Assert.Single(back.GetFirstPage().Elements));
            back.CloseOnce();
            recovered.Close();
        }

        [Fact]
        public void DamagedFilesAreRefusedWithTheirReason()
        {
            File.WriteAllText(PathOf("text.rgx"), "not a project file at all");
            // Two bytes, far fewer than any project file.
            File.WriteAllBytes(PathOf("short.rgx"), new byte[] { 1, 2 });
            IProject project = _backend.CreateProject(PathOf("new.rgx"));
            CreateShops(project);
            project.Save();
            project.Close();
            byte[] bytes = File.ReadAllBytes(PathOf("new.rgx"));
            // The two bytes at offset 4 of a valid saved project are overwritten with 9999. The
            // open is expected to refuse that copy with VersionTooHigh.
            BitConverter.GetBytes((ushort)9999).CopyTo(bytes, 4);
            File.WriteAllBytes(PathOf("newer.rgx"), bytes);

            // Both the text file and the two-byte file must be refused with ProjectNotBNT3D.
            Assert.Equal(ProjectFileExceptionReason.ProjectNotBNT3D, Assert.Throws<ProjectFileException>(() => _backend.OpenProject(PathOf("text.rgx"))).Reason);
            Assert.Equal(ProjectFileExceptionReason.ProjectNotBNT3D, Assert.Throws<ProjectFileException>(() => _backend.OpenProject(PathOf("short.rgx"))).Reason);
            Assert.Equal(ProjectFileExceptionReason.VersionTooHigh, Assert.Throws<ProjectFileException>(() => _backend.OpenProject(PathOf("newer.rgx"))).Reason);
        }

        [Fact]
        public void ProjectOpenedTwiceIsSharedAndNotReorganized()
        {
            IProject project = _backend.CreateProject(PathOf("s.rgx"));
            ILayer layer = CreateShops(project);
            project.Save();
            layer.StartTransaction("TA_Test");
            layer[layer.ColumnCount - 1, 0] = 7;
            // The committed 7 is never saved; the close just below drops it.
            layer.CommitTransaction();
            project.Close();
            project = _backend.OpenProject(PathOf("s.rgx"));
            // Opening the same path again with true returns the very same project object instead
            // of a second one.
            Assert.Same(project, _backend.OpenProject(PathOf("s.rgx"), true));
            // Reorganize throws InvalidOperationException with the message "Err_NotExclusiveOpen"
            // while the project is opened twice.
            Assert.Equal("Err_NotExclusiveOpen", Assert.Throws<InvalidOperationException>(() => project.Reorganize()).Message);
            project.Close();
            // Still open for the first opener; closing without saving dropped the change.
            Assert.Equal(new[] { 1000, 2500 }, Sales(project));
            // The second Close balances the second open.
            project.Close();
        }

        [Fact]
        public void LayoutAndRelationReadBackAfterReopen()
        {
            IProject project = _backend.CreateProject(PathOf("l.rgx"));
            ILayer shops = CreateShops(project);
            project.CreateLayout("Page", new Size(2100, 2970), project.GetProjectFolderTree(ProjectResourceType.Layout).Folder, 0, 0);
            // "Depots" comes from the same helper, so it holds the same two sales values as
            // "Shops".
            ILayer depots = CreateShops(project, "Depots");
            // The keys are taken before the save. The relation is checked with them after
            // reopening, so they must survive the file round trip.
            int[] from = shops.GetAllObjectKeys(), to = depots.GetAllObjectKeys();
            // Objects with the same sales: 1000 -> 1000, 2500 -> 2500.
            project.CreateColumnValueRelation("Same", shops.GetColumn(shops.ColumnCount - 1), depots.GetColumn(depots.ColumnCount - 1), false);
            project.Save();
            project.Close();

            project = _backend.OpenProject(PathOf("l.rgx"));
            ILayout layout = (ILayout)project.MemberByName("Page");
            layout.OpenOnce();
            // The layout must come back with the size it was created with, 2100 by 2970.
            Assert.Equal(new Size(2100, 2970), layout.Size);
            IRelation same = (IRelation)project.Relations.GetByName("Same");
            // The relation, read back from the file, must map shop key from[1] (sales 2500) to
            // depot key to[1] (sales 2500).
            Assert.Equal(new[] { to[1] }, same.ConvertObjectKeys_FromTo(new[] { from[1] }));
            project.Close();
        }

        // J4: the clean layout of a new project (its default map, made clean on purpose) is
        // stored by the project's save, so it is there after reopening.
        [Fact]
        public void CleanNewLayoutIsStoredByTheProjectsSave()
        {
            IProject project = _backend.CreateProject(PathOf("n.rgx"));
            ILayout layout = project.CreateLayout("Page", new Size(2100, 2970), project.GetProjectFolderTree(ProjectResourceType.Layout).Folder, 0, 0);
            // ResetDirty marks the layout clean, so the save has nothing dirty to go on for it.
            layout.ResetDirty();
            project.Save();
            project.Close();

            project = _backend.OpenProject(PathOf("n.rgx"));
            // The layout is found by name after reopening, so the project's save stored it.
            Assert.NotNull(project.MemberByName("Page"));
            project.Close();
        }

        // J31: a new layout holds its creation time and a save stamps its save time, which the
        // auto-texts [LayoutCreatedDate]/[LayoutSavedDate] and the project properties read.
        [Fact]
        public void NewLayoutHoldsItsCreationAndSaveTimes()
        {
            IProject project = _backend.CreateProject(PathOf("t.rgx"));
            ILayout layout = project.CreateLayout("Page", new Size(2100, 2970), project.GetProjectFolderTree(ProjectResourceType.Layout).Folder, 0, 0);
            // The creation time is parsed from the metadata and must fall within the last minute.
            Assert.InRange(DateTime.Parse(layout.Metadata["LayoutCreated"]), DateTime.Now.AddMinutes(-1), DateTime.Now);
            layout.Save();
            // LayoutSaved is checked only after layout.Save, within the same one-minute window.
            Assert.InRange(DateTime.Parse(layout.Metadata["LayoutSaved"]), DateTime.Now.AddMinutes(-1), DateTime.Now);
            project.Close();
        }

        // J26: an object layer with a picture copied into another project keeps its picture (the
        // copy refers to the picture the target project got).
        [Fact]
        public void ObjectLayerWithAnImageCopiesIntoAnotherProject()
        {
            IProject source = _backend.CreateProject(PathOf("a.rgx"));
            IProject target = _backend.CreateProject(PathOf("b.rgx"));
            // The finally block closes both projects even when an assertion fails.
            try
            {
                CreateShops(target);
                // Before the copy, the target already holds two layers of its own, "Shops" and
                // "More".
                CreateShops(target, "More");
                // A name of more than 64 characters keeps the layer in the XML form.
                ILayer layer = source.CreateLayer(new string('P', 70), LayerType.Layout, source.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
                layer.OpenOnce();
                byte[] logo;
                using (Bitmap bitmap = new Bitmap(4, 4))
                using (MemoryStream png = new MemoryStream())
                {
                    bitmap.Save(png, System.Drawing.Imaging.ImageFormat.Png);
                    // The logo is a 4 by 4 PNG made in memory; its size is checked on the copy
                    // below.
                    logo = png.ToArray();
                }
                // AddImage returns the element's index, which the test uses to find the same
                // element in the copied layer.
                int index = layer.AddImage(new RectF(8, 50, 9, 51), layer.DefaultProjection, logo);
                ILayer copy = layer.DuplicateToProject(target);
                copy.OpenOnce();
                IImageElement image = (IImageElement)copy.GetElement(index);
                // The copied image's resource belongs to the target project, not to the source.
                Assert.Same(target, image.ImageResource.Project);
                Assert.Equal(new Size(4, 4), image.Image.Size);
            }
            finally
            {
                source.Close();
                target.Close();
            }
        }
    }
}
