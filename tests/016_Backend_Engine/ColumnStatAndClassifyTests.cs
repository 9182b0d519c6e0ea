using System;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.BackendCore
{
    [Collection("Backend")]
    public class ColumnStatAndClassifyTests
    {
        // Runs test on a point layer with an integer column "Sales" (values as given) and a text
        // column "Class", in a new project of its own backend, closed and deleted afterwards.
        static void WithShops(int[] sales, Action<ILayer, IColumn, IColumn> test)
        {
            FormulaColumnTests.InNewProject(project =>
            {
                ILayer layer = project.CreateLayer("Shops", LayerType.Point, project.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
                layer.OpenOnce();
                layer.StartTransaction("TA_Test");
                IColumn value = layer.AddColumn(layer.ColumnCount, "Sales", ColumnType.Integer, 0);
                IColumn label = layer.AddColumn(layer.ColumnCount, "Class", ColumnType.Text, 10);
                for (int i = 0; i < sales.Length; i++)
                {
                    UnboundGeoObject point = new UnboundGeoObject(new[] { new[] { new Point(10 * i, 5) } }, new Point(10 * i, 5));
                    point.Repair(layer.Type);
                    layer[layer.ColumnCount - 2, layer.InsertGeoObject(point)] = sales[i];
                }
                layer.CommitTransaction();
                test(layer, value, label);
            });
        }

        // The merge dialog's sum over the selected objects: with none selected, an integer column
        // has no sum (null), not the value of a NaN cast to int.
        [Fact]
        public void IntegerSumOverNoSelectedObjectsIsNull()
        {
            WithShops(new[] { 3, 4 }, (layer, value, label) =>
                Assert.Null(value.CalcStatForSelectedObjects(ImportAction.AddUp)));
        }

        // ABC classification of a column whose values are all zero: every object gets the first
        // class instead of the classification failing on the zero total.
        [Fact]
        public void ClassifyABC_OfAllZeroValuesLabelsEveryObject()
        {
            WithShops(new[] { 0, 0, 0 }, (layer, value, label) =>
            {
                layer.ClassifyABC(value.ColumnID, label.ColumnID, new float[] { 50, 80, 100 }, new object[] { "A", "B", "C" });
                for (int i = 0; i < 3; i++)
                    Assert.Equal("A", layer[layer.ColumnCount - 1, i]);
            });
        }
    }
}
