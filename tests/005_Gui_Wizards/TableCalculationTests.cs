using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using Xunit;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.Tests.Gui
{
    /// <summary>
    /// J48 "distance to the next location" as frmCommonCalulations (CalculateTableValues) runs its
    /// control: the location filter chosen in the dialog leaves its locations out of the search.
    /// </summary>
    [Collection("Started program")]
    public class TableCalculationTests
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        readonly StartedProgram _started;

        public TableCalculationTests(StartedProgram started)
        {
            _started = started;
            if (started.App.Project == null)
                started.App.NewProject(Path.Combine(started.Dir, "calculations.rgx"));
        }

        static object Field(object o, string name) { return o.GetType().GetField(name, Any).GetValue(o); }

        [Fact]
        public void DistanceToTheNextLocation_SearchesOnlyTheLocationsTheFilterKeeps()
        {
            Project project = _started.App.Project;
            Layer shops = project.NewLayer("Filtered shops", LayerType.Point, null), homes = project.NewLayer("Homes", LayerType.Point, null);
            project.LoadResource(shops);
            project.LoadResource(homes);
            Column sales = shops.InsertColumn("Sales", LayerColumnType.Integer, -1, 0);
            shops.BeginSetValues(new[] { sales, shops.IdColumn });
            for (int i = 0; i < 3; i++)
            {
                int o = shops.AddGeoObject(new[] { new Point(8000000, 50000000 + 9000 * i) });
                shops.SetValue(o, sales.Index, 100 * (i + 1));
                shops.SetValue(o, shops.IdColumn.Index, "ABC".Substring(i, 1));
            }
            shops.EndSetValues();
            homes.AddGeoObject(new[] { new Point(8000000, 50000000 - 9000) });
            Control control = (Control)Activator.CreateInstance(typeof(SymeLor.GeoMarketing.Gui.IntrinsicMenuController).Assembly.GetType("SymeLor.GeoMarketing.Gui.CalcDistanceToNextLocationControl", true), true);
            try
            {
                control.GetType().GetMethod("SetValues", Any).Invoke(control, new object[] { homes, shops });
                ((CheckBox)Field(control, "ckbUseFilter")).Checked = true;
                // The text the filter dialog leaves in the box: every shop but A (sales 100).
                ((TextBox)Field(control, "tbFilterString")).Text = Tools.ColumnIndexToCode(sales.Index) + " > 100";
                control.GetType().GetMethod("Calculate", Any).Invoke(control, null);
                Assert.Equal("B", homes.GetValue(0, homes.Columns.Count - 1));
            }
            finally
            {
                control.Dispose();
                foreach (Layer layer in new[] { homes, shops })
                {
                    project.CloseResource(layer);
                    project.DeleteResource(layer);
                }
            }
        }
    }
}
