/*
 * Tests formula columns, column statistics and logarithmic partitions of point layers, each run
 * inside InNewProject. InNewProject builds a backend and a project in a fresh temp folder and
 * tears them down in a finally block, even when the test throws. Each test creates and opens a
 * layer, adds columns and objects between StartTransaction and CommitTransaction, and asserts on
 * the values after the commit. Formulas name a column by the code that Tools.ColumnIndexToCode
 * gives for the column's index. ColumnStatAndClassifyTests also uses the helper, which is why it
 * is internal.
 */
using System;
using System.Drawing;
using System.IO;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.BackendCore
{
    /// <summary>
    /// Shares the serialised "Backend" collection with the other backend test classes.
    /// </summary>
    [Collection("Backend")]
    public class FormulaColumnTests
    {
        // Runs test on a new project of its own backend, closed and deleted afterwards.
        internal static void InNewProject(Action<IProject> test)
        {
            string dir = Path.Combine(Path.GetTempPath(), "fc016-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            IBackend backend = new SymeLor.GeoMarketing.Backend.Backend(Path.Combine(dir, "templates"), null, false);
            // The project stays null until it is created, so if CreateProject throws, finally only
            // disposes the backend.
            IProject project = null;
            try
            {
                project = backend.CreateProject(Path.Combine(dir, "f.rgx"));
                test(project);
            }
            finally
            {
                if (project != null)
                    project.Close();
                // Forces finalizers of objects the test left unreferenced to run before the
                // backend is disposed and the folder deleted.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                backend.Dispose();
                // A failed delete is ignored so cleanup never hides the test's own result.
                try { Directory.Delete(dir, true); } catch (IOException) { }
            }
        }

        // J13: a formula column over a layer, as the Api's Column.FormulaString / CalculationMode set it.
        [Fact]
        public void FormulaColumnComputesAndRejectsAnUnknownColumn()
        {
            InNewProject(project =>
            {
                ILayer layer = project.CreateLayer("Shops", LayerType.Point, project.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
                layer.OpenOnce();
                layer.StartTransaction("TA_Test");
                layer.AddColumn(layer.ColumnCount, "Sales", ColumnType.Integer, 0);
                // Sales is the last index right after its AddColumn, so the "Double" column added
                // next is at sales + 1.
                int sales = layer.ColumnCount - 1;
                layer.AddColumn(layer.ColumnCount, "Double", ColumnType.FloatingPoint, 0);
                for (int i = 0; i < 3; i++)
                {
                    UnboundGeoObject point = new UnboundGeoObject(new[] { new[] { new Point(10 * i, 5) } }, new Point(10 * i, 5));
                    point.Repair(layer.Type);
                    // The rows get 100, 200 and 300.
                    layer[sales, layer.InsertGeoObject(point)] = 100 * (i + 1);
                }
                layer.CommitTransaction();

                IColumn result = layer.GetColumn(sales + 1);
                string code = Tools.ColumnIndexToCode(sales);
                // A valid formula makes TestFormula return null rather than an exception.
                Assert.Null(result.TestFormula(code + " * 2 + 1"));
                layer.StartTransaction("TA_Test");
                // The formula is set inside a transaction, and after the commit rows read 201, 401
                // and 601.
                result.FormulaString = code + " * 2 + 1";
                result.UseFormula = true;
                layer.CommitTransaction();
                for (int i = 0; i < 3; i++)
                    Assert.Equal(200.0 * (i + 1) + 1, Convert.ToDouble(layer[sales + 1, i]));
                // A changed input recomputes the formula column.
                layer.StartTransaction("TA_Test");
                // Row 0 becomes 7, so after the commit its formula cell holds 7 * 2 + 1 = 15.
                layer[sales, 0] = 7;
                layer.CommitTransaction();
                Assert.Equal(15.0, Convert.ToDouble(layer[sales + 1, 0]));

                // ZZ names no column; position 4 is the zero-based offset of its first letter in
                // "1 + ZZ".
                ParseException e = result.TestFormula("1 + ZZ");
                Assert.Equal("Err_InvalidColumnID", e.Message);
                Assert.Equal(4, e.Position);
            });
        }

        // FORMATVALUE and PARSENUMBER of a constant with the culture taken from a column: each row
        // uses its own row's culture (they were folded once as constants, for no row at all).
        [Fact]
        public void FormatValueAndParseNumber_TakeTheCultureOfEachRow()
        {
            InNewProject(project =>
            {
                ILayer layer = project.CreateLayer("Shops", LayerType.Point, project.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
                layer.OpenOnce();
                layer.StartTransaction("TA_Test");
                IColumn culture = layer.AddColumn(layer.ColumnCount, "Culture", ColumnType.String, 10);
                IColumn text = layer.AddColumn(layer.ColumnCount, "Text", ColumnType.String, 10);
                IColumn number = layer.AddColumn(layer.ColumnCount, "Number", ColumnType.FloatingPoint, 2);
                string[] cultures = { "de-DE", "en-US" };
                for (int i = 0; i < 2; i++)
                {
                    UnboundGeoObject point = new UnboundGeoObject(new[] { new[] { new Point(10 * i, 5) } }, new Point(10 * i, 5));
                    point.Repair(layer.Type);
                    // Row 0 gets de-DE and row 1 gets en-US.
                    culture[layer.InsertGeoObject(point)] = cultures[i];
                }
                layer.CommitTransaction();

                // Culture is third from the end, since Text and Number were added after it.
                string code = Tools.ColumnIndexToCode(layer.ColumnCount - 3);
                // Under de-DE the decimal separator is a comma, so row 0 starts "1,5" and row 1
                // starts "1.5".
                text.FillFromFormula("FORMATVALUE(1.5, " + code + ")");
                // Under de-DE "2,5" parses to 2.5; under en-US the comma is a group separator,
                // giving 25.
                number.FillFromFormula("PARSENUMBER(\"2,5\", " + code + ")");
                Assert.StartsWith("1,5", Convert.ToString(text[0]));
                Assert.StartsWith("1.5", Convert.ToString(text[1]));
                Assert.Equal(2.5, Convert.ToDouble(number[0]));
                Assert.Equal(25.0, Convert.ToDouble(number[1]));
            });
        }

        // J48 'Percent of sum' written into its own column (CalculateTableValues offers it as the result): each value is
        // its share of the sum before the fill, 14, 16, 36, 40 of 106 (the fill wrote row by row, and the sum it read
        // changed with every write: 13.21, 15.21, 34.48, 38.88).
        [Fact]
        public void FillFromFormula_ReadingItsOwnColumn_SeesTheValuesFromBeforeTheFill()
        {
            InNewProject(project =>
            {
                ILayer layer = project.CreateLayer("Areas", LayerType.Point, project.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
                layer.OpenOnce();
                layer.StartTransaction("TA_Test");
                IColumn y = layer.AddColumn(layer.ColumnCount, "Y", ColumnType.FloatingPoint, 0);
                foreach (int value in new[] { 14, 16, 36, 40 })
                {
                    UnboundGeoObject point = new UnboundGeoObject(new[] { new[] { new Point(10 * value, 5) } }, new Point(10 * value, 5));
                    point.Repair(layer.Type);
                    // The four values sum to 106.
                    y[layer.InsertGeoObject(point)] = value;
                }
                layer.CommitTransaction();

                // PercentSum reads y itself; the shares of 106 are 14/106 = 13.21, 16/106 = 15.09,
                // 36/106 = 33.96 and 40/106 = 37.74.
                y.FillFromFormula(Tools.ColumnIndexToCode(layer.ColumnCount - 1) + ".PercentSum");

                double[] got = new double[4];
                for (int i = 0; i < 4; i++)
                    got[i] = Math.Round(Convert.ToDouble(y[i]), 2);
                Assert.Equal(new[] { 13.21, 15.09, 33.96, 37.74 }, got);
            });
        }

        // The maximum's row lowered and then another row changed in the same transaction: the
        // maximum is recomputed at commit (9), instead of being the second row's new value (4).
        [Fact]
        public void Maximum_AfterTheMaximumIsLoweredAndAnotherRowChangedInOneTransaction_IsRecomputed()
        {
            InNewProject(project =>
            {
                ILayer layer = project.CreateLayer("Shops", LayerType.Point, project.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
                layer.OpenOnce();
                layer.StartTransaction("TA_Test");
                IColumn sales = layer.AddColumn(layer.ColumnCount, "Sales", ColumnType.Integer, 0);
                foreach (int value in new[] { 10, 5, 9 })
                {
                    UnboundGeoObject point = new UnboundGeoObject(new[] { new[] { new Point(10 * value, 5) } }, new Point(10 * value, 5));
                    point.Repair(layer.Type);
                    sales[layer.InsertGeoObject(point)] = value;
                }
                layer.CommitTransaction();
                // Maximum and Minimum are read as decimals, hence the m suffix.
                Assert.Equal(10m, sales.Maximum);

                layer.StartTransaction("TA_Test");
                // The maximum row drops from 10 to 1 and row 1 from 5 to 4, so the committed
                // values 1, 4, 9 give maximum 9 and minimum 1.
                sales[0] = 1;
                sales[1] = 4;
                layer.CommitTransaction();

                Assert.Equal(9m, sales.Maximum);
                Assert.Equal(1m, sales.Minimum);
            });
        }

        // Logarithmic classes of values that are all negative run upward like every other
        // partition: -100..-21.54, -21.54..-4.64, -4.64..-1 (before the outer bounds are rounded),
        // not the middle class from -4.64 down to -21.54.
        [Fact]
        public void LogarithmicPartition_OfNegativeValues_GivesAscendingClasses()
        {
            InNewProject(project =>
            {
                ILayer layer = project.CreateLayer("Shops", LayerType.Point, project.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
                layer.OpenOnce();
                layer.StartTransaction("TA_Test");
                IColumn change = layer.AddColumn(layer.ColumnCount, "Change", ColumnType.Integer, 0);
                foreach (int value in new[] { -100, -10, -1 })
                {
                    // The x coordinate uses -value so the points lie at positive x 100, 10 and 1.
                    UnboundGeoObject point = new UnboundGeoObject(new[] { new[] { new Point(-value, 5) } }, new Point(-value, 5));
                    point.Repair(layer.Type);
                    change[layer.InsertGeoObject(point)] = value;
                }
                layer.CommitTransaction();

                // The array length sets the number of classes that CreatePartition fills.
                CategoryRange[] classes = new CategoryRange[3];
                // Magnitudes 1 to 100 split into three equal log steps of 100^(1/3) ≈ 4.64 give
                // bounds 1, 4.64, 21.54 and 100; negated and ascending these are -100, -21.54,
                // -4.64 and -1.
                change.CreatePartition(PartitionType.Logarithmic, BoundInclusionMode.IncludeLower, classes, null);

                for (int i = 0; i < classes.Length; i++)
                    Assert.True(classes[i].LowerBound < classes[i].UpperBound, "class " + i + ": " + classes[i].LowerBound + " .. " + classes[i].UpperBound);
                Assert.Equal(-21.54m, Math.Round(classes[1].LowerBound, 2));
                Assert.Equal(-4.64m, Math.Round(classes[1].UpperBound, 2));
            });
        }
    }
}
