/*
 * These tests import a semicolon-separated text table into an existing point layer in a fresh
 * project, matching source rows to layer objects by key columns compared as text. One test matches
 * on a single name column, once with and once without the wizard's update settings. Another
 * matches on two key columns and checks the unmatched row's error data. The last drives an import
 * adapter directly, where a refused BeginImport must not stop a later one. Each test creates and
 * removes its own temp directory and backend.
 */
using System;
using System.Drawing;
using System.IO;
using TextDataSource = SymeLor.GeoMarketing.Api.Import.TextDataSource;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.BackendCore
{
    [Collection("Backend")]
    public class TableImportTests
    {
        // J8: a text table imported into a layer, its rows matched by key to the shops (the wizard's "import data" choice);
        // also with the settings the wizard's import step gives it for an existing layer (update, no object made
        // on a match: the values-only import tried to update positions it has none of, NRE at DataImporter.Properties.cs).
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TextTableImportsAndMatchesByKey(bool updateSettingsOfTheWizard)
        {
            string dir = Path.Combine(Path.GetTempPath(), "ti016-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Two rows match shops by name; "nowhere" matches none and becomes the one expected
            // error.
            File.WriteAllLines(Path.Combine(dir, "sales.csv"), new[] { "Shop;Revenue", "north;120", "south;80", "nowhere;5" });
            IBackend backend = new SymeLor.GeoMarketing.Backend.Backend(Path.Combine(dir, "templates"), null, false);
            IProject project = null;
            try
            {
                project = backend.CreateProject(Path.Combine(dir, "i.rgx"));
                IProjectFolder folder = project.GetProjectFolderTree(ProjectResourceType.Layer).Folder;
                ILayer shops = project.CreateLayer("Shops", LayerType.Point, folder);
                shops.OpenOnce();
                shops.StartTransaction("TA_Test");
                shops.AddColumn(shops.ColumnCount, "Name", ColumnType.String, 20);
                string[] names = { "south", "north" };
                for (int i = 0; i < 2; i++)
                {
                    // Object 0 is "south" at x 0 and object 1 is "north" at x 100, so the matches
                    // are not in file order.
                    UnboundGeoObject point = new UnboundGeoObject(new[] { new[] { new Point(100 * i, 50) } }, new Point(100 * i, 50));
                    point.Repair(shops.Type);
                    // InsertGeoObject returns the new object's index, used here with the last
                    // column, which is Name.
                    shops[shops.ColumnCount - 1, shops.InsertGeoObject(point)] = names[i];
                }
                shops.CommitTransaction();

                TextDataSource source = new TextDataSource();
                string error;
                Assert.True(source.InitDataSource(Path.Combine(dir, "sales.csv"), out error));
                using (IDataImporter importer = backend.CreateDataImporter())
                {
                    importer.Source = source;
                    importer.ImportMode = DataImportMode.AttributesData;
                    importer.TargetLayer = shops;
                    MatchColumnConfiguration key = new MatchColumnConfiguration();
                    // Name is still the last column here, because Revenue is only added by the
                    // import.
                    key.LayerColumn = shops.GetColumn(shops.ColumnCount - 1);
                    key.SourceColumnIndex = 0;
                    key.CompareAsText = true;
                    key.MatchType = ImportMatchType.Exact;
                    MatchConfiguration match = new MatchConfiguration();
                    match.MatchMode = ImportPositionMode.Match;
                    match.MatchColumns = new[] { key };
                    importer.FirstPointConfiguration = match;
                    TargetColumnConfiguration revenue = new TargetColumnConfiguration();
                    revenue.SourceColumnIndex = 1;
                    revenue.TargetColumnName = "Revenue";
                    importer.TargetColumns = new[] { revenue };
                    if (updateSettingsOfTheWizard)
                        importer.AdvancedGeocodeSettings = new AdvancedGeocodeSettings { CreateOnMatch = false, CreateNewObjects = true, DeleteUnmatchedObjects = true, UpdateData = true, UpdatePosition = true, BackupLayer = true };
                    importer.WriteResult();
                    Assert.Equal(1, importer.FullErrorCount);
                }

                // Revenue is appended as a new last column, so Name sits just before it.
                Assert.Equal(2, shops.ObjectCount);
                int column = shops.ColumnCount - 1;
                Assert.Equal("Revenue", shops.GetColumn(column).Name);
                // "north" must get 120 and "south" 80, wherever each ended up.
                for (int i = 0; i < 2; i++)
                    Assert.Equal((string)shops[column - 1, i] == "north" ? 120 : 80, Convert.ToInt32(shops[column, i]));
            }
            finally
            {
                // Cleanup closes the project, runs pending finalizers, disposes the backend, then
                // deletes the directory, ignoring IOException.
                if (project != null)
                    project.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
                backend.Dispose();
                try { Directory.Delete(dir, true); } catch (IOException) { }
            }
        }

        // J8 with a key of two neighbouring columns (shop and town): the row matching both gets its
        // revenue, and the row that matches nothing shows both key columns in the error list.
        [Fact]
        public void TwoNeighbouringKeyColumnsAreBothMatchColumns()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ti016-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllLines(Path.Combine(dir, "sales.csv"), new[] { "Shop;Town;Revenue", "north;Ulm;120", "nowhere;Bonn;5" });
            IBackend backend = new SymeLor.GeoMarketing.Backend.Backend(Path.Combine(dir, "templates"), null, false);
            IProject project = null;
            try
            {
                project = backend.CreateProject(Path.Combine(dir, "i.rgx"));
                ILayer shops = project.CreateLayer("Shops", LayerType.Point, project.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
                shops.OpenOnce();
                shops.StartTransaction("TA_Test");
                IColumn name = shops.AddColumn(shops.ColumnCount, "Name", ColumnType.String, 20);
                IColumn town = shops.AddColumn(shops.ColumnCount, "Town", ColumnType.String, 20);
                UnboundGeoObject point = new UnboundGeoObject(new[] { new[] { new Point(0, 50) } }, new Point(0, 50));
                point.Repair(shops.Type);
                int row = shops.InsertGeoObject(point);
                name[row] = "north";
                town[row] = "Ulm";
                shops.CommitTransaction();

                TextDataSource source = new TextDataSource();
                string error;
                Assert.True(source.InitDataSource(Path.Combine(dir, "sales.csv"), out error));
                using (IDataImporter importer = backend.CreateDataImporter())
                {
                    importer.Source = source;
                    importer.ImportMode = DataImportMode.AttributesData;
                    importer.TargetLayer = shops;
                    // The elements are assigned in place without construction, which works because
                    // MatchColumnConfiguration is a value type; with a class each element would be
                    // null.
                    MatchColumnConfiguration[] keys = new MatchColumnConfiguration[2];
                    for (int i = 0; i < 2; i++)
                    {
                        keys[i].LayerColumn = i == 0 ? name : town;
                        // Source columns 0 and 1 (Shop, Town) are matched against Name and Town,
                        // so only a row agreeing on both counts as a match.
                        keys[i].SourceColumnIndex = i;
                        keys[i].CompareAsText = true;
                        keys[i].MatchType = ImportMatchType.Exact;
                    }
                    MatchConfiguration match = new MatchConfiguration();
                    match.MatchMode = ImportPositionMode.Match;
                    match.MatchColumns = keys;
                    importer.FirstPointConfiguration = match;
                    TargetColumnConfiguration revenue = new TargetColumnConfiguration();
                    revenue.SourceColumnIndex = 2;
                    revenue.TargetColumnName = "Revenue";
                    importer.TargetColumns = new[] { revenue };
                    importer.WriteResult();
                    // The row "nowhere;Bonn;5" matches neither key and is the one error.
                    Assert.Equal(1, importer.FullErrorCount);
                    // Elements 1 to 3 of each pair's first array are expected to hold the failed
                    // row's source values in file order, both key columns included and the revenue
                    // still the text "5".
                    foreach (PairOf<object[]> failed in importer.FullErrorData)
                        Assert.Equal(new object[] { "nowhere", "Bonn", "5" }, new[] { failed[0][1], failed[0][2], failed[0][3] });
                }
                // "north;Ulm" matches on both keys, so its revenue lands in the new last column.
                Assert.Equal(120, Convert.ToInt32(shops[shops.ColumnCount - 1, row]));
            }
            finally
            {
                if (project != null)
                    project.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
                backend.Dispose();
                try { Directory.Delete(dir, true); } catch (IOException) { }
            }
        }

        // An import adapter asked for the nearest match on a text compare column refuses to begin;
        // the next import with an exact match then begins and writes its value (the refused begin
        // left its begin count and transaction open, so the next one only counted up).
        [Fact]
        public void ImportAfterARefusedBeginWritesItsValues()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ti016-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            IBackend backend = new SymeLor.GeoMarketing.Backend.Backend(Path.Combine(dir, "templates"), null, false);
            IProject project = null;
            try
            {
                project = backend.CreateProject(Path.Combine(dir, "i.rgx"));
                ILayer shops = project.CreateLayer("Shops", LayerType.Point, project.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
                shops.OpenOnce();
                shops.StartTransaction("TA_Test");
                IColumn name = shops.AddColumn(shops.ColumnCount, "Name", ColumnType.String, 20);
                IColumn revenue = shops.AddColumn(shops.ColumnCount, "Revenue", ColumnType.FloatingPoint, 0);
                UnboundGeoObject point = new UnboundGeoObject(new[] { new[] { new Point(0, 50) } }, new Point(0, 50));
                point.Repair(shops.Type);
                int row = shops.InsertGeoObject(point);
                name[row] = "north";
                shops.CommitTransaction();

                // The adapter matches against the layer it was created from, comparing source
                // column 0 ("Shop") with the layer's Name column by its ColumnID.
                IImportAdapter adapter = shops.CreateImportAdapter();
                adapter.MatchLayer = shops;
                adapter.LayerCompareColumn = new ImportColumnConfig("Shop", 0, "Name", ColumnType.String, ImportAction.Overwrite, name.ColumnID, false, null);
                adapter.ImportColumnConfigs = new[] { new ImportColumnConfig("Revenue", 1, "Revenue", ColumnType.FloatingPoint, ImportAction.Overwrite, revenue.ColumnID, false, null) };
                adapter.CompareAsText = true;
                adapter.MatchType = ImportMatchType.ChooseNearest;
                // A nearest match cannot be computed on text compare values, so BeginImport
                // refuses with ArgumentException.
                Assert.Throws<ArgumentException>(() => adapter.BeginImport());

                adapter.MatchType = ImportMatchType.Exact;
                // This second begin has to start a fresh import; if it only counted up on the
                // refused one, the value below would never be written.
                adapter.BeginImport();
                // The key "north" selects the row, and the values follow ImportColumnConfigs in
                // order, so 120.0 goes to Revenue.
                adapter.ImportData("north", new object[] { 120.0 });
                adapter.EndImport(false);
                Assert.Equal(120.0, Convert.ToDouble(revenue[row]));
            }
            finally
            {
                if (project != null)
                    project.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
                backend.Dispose();
                try { Directory.Delete(dir, true); } catch (IOException) { }
            }
        }
    }
}
