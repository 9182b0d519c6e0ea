/*
 * Builds small projects through the API on the shared started program and checks layout tables. It
 * covers rows for objects selected in a layer, a switch to static texts after a column was
 * deleted, and a sort kept over a save and reopen. It also covers statistics-only rows and the
 * sorting of a text table. Each test creates a project under a fresh file name, fills a point or
 * polygon layer between BeginSetValues and EndSetValues, and adds the table inside a layout
 * transaction. The invariant culture fixes number texts such as "50.00" and the parsing of
 * "1,200"; Dispose closes the project and restores the culture.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using Xunit;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.Tests.Api
{
    /// <summary>
    /// A layout table sorted as the Gui's sort commands do it (GuiManager.mcDataSortAsc/Desc and
    /// the sort dialog set TableElement.SortColumns).
    /// </summary>
    [Collection("Started program")]
    public class TableElementSortTests : IDisposable
    {
        readonly RegioApplication _app;
        readonly string _file;
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the thread's
        /// culture before it is replaced with the invariant culture.
        /// </summary>
        readonly CultureInfo _culture = Thread.CurrentThread.CurrentCulture;

        public TableElementSortTests(StartedProgram started)
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            _app = started.App;
            // Every test instance gets its own file name, so a project saved by one test never
            // collides with another test's project.
            _file = Path.Combine(started.Dir, Guid.NewGuid().ToString("N") + ".rgx");
        }

        public void Dispose()
        {
            // Closes whatever project the test left open; the result of CloseProject is not
            // checked.
            _app.CloseProject();
            Thread.CurrentThread.CurrentCulture = _culture;
        }

        /// <summary>
        /// Treats row 0 as the header and returns column 0 of each following row. Three object rows
        /// give three names, and a statistics-only table gives { "Sum" }.
        /// </summary>
        static string[] Names(TableElement table)
        {
            string[] names = new string[table.GetRowCount() - 1];
            for (int row = 1; row < table.GetRowCount(); row++)
                names[row - 1] = table.GetText(row, 0);
            return names;
        }

        // J31: a table switched to the objects selected in its layer (the table pane's "Selected in layer") lists those
        // objects with their values (the switch was rolled back: the table kept all objects; once switched, its cells were blank)
        [Fact]
        public void ObjectsSelectedInTheLayer_AreTheRowsWithTheirValues()
        {
            Project project = _app.NewProject(_file);
            Layer layer = project.NewLayer("Shops", LayerType.Point, null);
            project.LoadResource(layer);
            Column name = layer.InsertColumn("Name", LayerColumnType.String, -1, 20);
            layer.BeginSetValues(new[] { name });
            for (int i = 0; i < 3; i++)
                layer.SetValue(layer.AddGeoObject(new[] { new Point(8000000 + 1000 * i, 50000000) }), name.Index, "Shop " + i);
            layer.EndSetValues();
            Layout layout = project.NewLayout("Table", null, new Size(21000, 29700), false);
            project.LoadResource(layout);
            layout.StartTransaction("TA_AddTable");
            TableElement table = layout.GetFirstPage().AddTable(layer, new[] { name.Key }, new[] { layer.GetObjectKey(0), layer.GetObjectKey(1), layer.GetObjectKey(2) },
                new RECTANGLE(1000, 20000, 15000, 15000), new[] { 1f }, null, new[] { "Average", "Sum", "Maximum", "Minimum" }, true, false, false);
            layout.CommitTransaction();

            // With objects 0 and 2 selected, the switch must list exactly those two objects, in
            // layer order, with their names filled in.
            layer.SelectObject(0, true);
            layer.SelectObject(2, true);
            table.SetObjectsMode(layer, new[] { name.Key }, null, new[] { -2 }, null, true, true);
            Assert.Equal(new[] { "Shop 0", "Shop 2" }, Names(table));
        }

        // A table switched to its own texts (SetStaticMode, the table pane's "Text") after one of its layer columns was
        // deleted from the layer keeps the texts of the other column (the switch threw a NullReferenceException)
        [Fact]
        public void SwitchingToTextsAfterALayerColumnWasDeleted_KeepsTheOtherColumn()
        {
            Project project = _app.NewProject(_file);
            Layer layer = project.NewLayer("Shops", LayerType.Point, null);
            project.LoadResource(layer);
            Column sales = layer.InsertColumn("Sales", LayerColumnType.FloatingPoint, -1, 0);
            Column name = layer.InsertColumn("Name", LayerColumnType.String, -1, 20);
            layer.BeginSetValues(new[] { name });
            for (int i = 0; i < 2; i++)
                layer.SetValue(layer.AddGeoObject(new[] { new Point(8000000 + 1000 * i, 50000000) }), name.Index, "Shop " + i);
            layer.EndSetValues();
            Layout layout = project.NewLayout("Table", null, new Size(21000, 29700), false);
            project.LoadResource(layout);
            layout.StartTransaction("TA_AddTable");
            TableElement table = layout.GetFirstPage().AddTable(layer, new[] { sales.Key, name.Key }, new[] { layer.GetObjectKey(0), layer.GetObjectKey(1) },
                new RECTANGLE(1000, 20000, 15000, 15000), new[] { 0.5f, 0.5f }, null, new[] { "Average", "Sum", "Maximum", "Minimum" }, true, false, false);
            layout.CommitTransaction();

            // Deleting Sales leaves the table pointing at a layer column that no longer exists.
            // After the switch, the names are still read from column index 1, where Name stood
            // beside Sales.
            layer.DeleteColumns(sales);
            table.SetStaticMode();
            Assert.Equal(new[] { "Shop 0", "Shop 1" }, new[] { table.GetText(1, 1), table.GetText(2, 1) });
        }

        [Fact]
        public void SortColumns_OrderTheRows_AndStayAfterSaveAndReopen()
        {
            Project project = _app.NewProject(_file);
            Layer layer = project.NewLayer("Shops", LayerType.Polygon, null);
            project.LoadResource(layer);
            Column name = layer.InsertColumn("Name", LayerColumnType.String, -1, 20);
            Column sales = layer.InsertColumn("Sales", LayerColumnType.FloatingPoint, -1, 0);
            layer.BeginSetValues(new[] { name, sales });
            decimal[] values = { 20m, 30m, 10m };
            for (int i = 0; i < values.Length; i++)
            {
                int x = 8000000 + 1000 * i, y = 50000000;
                // Each object is a closed 500 by 500 square whose first point is repeated at the
                // end. Squares are shifted by 1000 per object, so they do not overlap.
                int index = layer.AddGeoObject(new[] { new Point(x, y), new Point(x + 500, y), new Point(x + 500, y + 500), new Point(x, y + 500), new Point(x, y) });
                layer.SetValue(index, name.Index, "Shop " + i);
                layer.SetValue(index, sales.Index, values[i]);
            }
            layer.EndSetValues();

            Layout layout = project.NewLayout("Table", null, new Size(21000, 29700), false);
            project.LoadResource(layout);
            Page page = layout.GetFirstPage();
            layout.StartTransaction("TA_AddTable");
            TableElement table = page.AddTable(layer, new[] { name.Key, sales.Key }, new[] { layer.GetObjectKey(0), layer.GetObjectKey(1), layer.GetObjectKey(2) },
                new RECTANGLE(1000, 20000, 15000, 15000), new[] { 0.5f, 0.5f }, null, new[] { "Average", "Sum", "Maximum", "Minimum" }, true, false, false);
            layout.CommitTransaction();
            Assert.Equal(new[] { "Shop 0", "Shop 1", "Shop 2" }, Names(table));

            // SortColumn takes the column key as an integer. Sales values of 20, 30 and 10 sorted
            // in descending order give Shop 1 (30), Shop 0 (20), Shop 2 (10).
            table.SortColumns = new[] { new SortColumn(int.Parse(sales.Key), ColumnSortOrder.Descending) };
            Assert.Equal(new[] { "Shop 1", "Shop 0", "Shop 2" }, Names(table));

            project.Save();
            _app.CloseProject();
            project = _app.OpenProject(_file);
            layout = project.SearchLayout("Table");
            project.LoadResource(layout);
            // The reopened layout's first page holds only the table, so element 0 is the table.
            table = (TableElement)layout.GetFirstPage().Element(0);
            // The sort is saved with the project: after reopening there is exactly one sort
            // column, still descending, and the rows come back in the same order.
            SortColumn sorted = Assert.Single(table.SortColumns);
            Assert.Equal(ColumnSortOrder.Descending, sorted.SortOrder);
            Assert.Equal(new[] { "Shop 1", "Shop 0", "Shop 2" }, Names(table));

            // Clearing the sorting (GuiManager.mcDataSortDel) gives the layer order back.
            table.SortColumns = null;
            Assert.Equal(new[] { "Shop 0", "Shop 1", "Shop 2" }, Names(table));

            // "Only statistics" in the table content dialog (LayoutTableControl_v13) hides the object rows.
            // The statistics still count the hidden objects, which come back with the object rows.
            Layer shops = project.SearchLayer("Shops");
            int[] objects = { shops.GetObjectKey(0), shops.GetObjectKey(1) };
            // Only objects 0 and 1 are listed, and the false argument hides their rows, as
            // ShowObjects confirms. Sum is 20 + 30 = 50, shown with two decimals.
            table.SetObjectsMode(shops, new[] { name.Key, sales.Key }, null, objects, new[] { (int)StatisticKey.Sum }, false, true);
            Assert.False(table.ShowObjects);
            Assert.Equal(new[] { "Sum" }, Names(table));
            Assert.Equal("50.00", table.GetText(1, 1));
            // Passing table.ObjectKeys reuses the two keys the table kept while its rows were
            // hidden, so Shop 0 and Shop 1 return above the Sum row.
            table.SetObjectsMode(shops, new[] { name.Key, sales.Key }, null, table.ObjectKeys, new[] { (int)StatisticKey.Sum }, true, true);
            Assert.Equal(new[] { "Shop 0", "Shop 1", "Sum" }, Names(table));

            // A table holding its own texts has its rows reordered once, numbers by value.
            layout.StartTransaction("TA_AddTable");
            // The first row of the array is the header, so Names reads "North" and "South"; this
            // table is bound to no layer.
            TableElement texts = layout.GetFirstPage().AddTable(new[,] { { "Location", "Potential" }, { "North", "1,200" }, { "South", "300" } },
                new RECTANGLE(1000, 4000, 15000, 1000), new[] { 0.5f, 0.5f }, new[] { "Average", "Sum", "Maximum", "Minimum" }, false, false);
            layout.CommitTransaction();
            // Sorting column 1 in ascending order compares "1,200" and "300" as the numbers 1200
            // and 300, so South comes first.
            texts.SortColumns = new[] { new SortColumn(1, ColumnSortOrder.Ascending) };
            Assert.Equal(new[] { "South", "North" }, Names(texts));
            // Afterwards SortColumns reads null: the text rows were reordered once, and no sort
            // stays on the table.
            Assert.Null(texts.SortColumns);
        }
    }
}
