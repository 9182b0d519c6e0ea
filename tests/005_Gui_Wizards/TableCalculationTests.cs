using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using Xunit;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.Tests.Gui
{
    /// <summary>
    /// J48 "distance to the next / the assigned location" as frmCommonCalulations
    /// (CalculateTableValues) runs its controls: the location filter chosen in the dialog leaves
    /// its locations out.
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

        /// <summary>
        /// Shops A, B, C (sales 100, 200, 300) 1 km apart and a home 1 km before A, assigned to A;
        /// the control runs with the filter text the filter dialog leaves: every shop but A.
        /// </summary>
        object Run(string control, Action<Control, Layer, Layer> choose)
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
            Column shop = homes.InsertColumn("Shop", LayerColumnType.String, -1, 1);
            homes.BeginSetValues(new[] { shop });
            homes.SetValue(homes.AddGeoObject(new[] { new Point(8000000, 50000000 - 9000) }), shop.Index, "A");
            homes.EndSetValues();
            Control calc = (Control)Activator.CreateInstance(typeof(SymeLor.GeoMarketing.Gui.IntrinsicMenuController).Assembly.GetType("SymeLor.GeoMarketing.Gui." + control, true), true);
            try
            {
                choose(calc, homes, shops);
                ((CheckBox)Field(calc, "ckbUseFilter")).Checked = true;
                ((TextBox)Field(calc, "tbFilterString")).Text = Tools.ColumnIndexToCode(sales.Index) + " > 100";
                calc.GetType().GetMethod("Calculate", Any).Invoke(calc, null);
                return homes.GetValue(0, homes.Columns.Count - 1);
            }
            finally
            {
                calc.Dispose();
                // as the CalculateTableValues tool does after its dialog: the cached layer list goes
                calc.GetType().BaseType.GetMethod("Reset", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
                foreach (Layer layer in new[] { homes, shops })
                {
                    project.CloseResource(layer);
                    project.DeleteResource(layer);
                }
            }
        }

        static void Pick(Control calc, string combo, Func<object, bool> item)
        {
            ComboBox box = (ComboBox)Field(calc, combo);
            box.SelectedItem = box.Items.Cast<object>().First(item);
        }

        [Fact]
        public void DistanceToTheNextLocation_SearchesOnlyTheLocationsTheFilterKeeps()
        {
            Assert.Equal("B", Run("CalcDistanceToNextLocationControl", (calc, homes, shops) =>
                calc.GetType().GetMethod("SetValues", Any).Invoke(calc, new object[] { homes, shops })));
        }

        [Fact]
        public void DistanceToTheAssignedLocation_HasNoneWhereTheFilterLeavesItOut()
        {
            Assert.Equal(-1.0, Convert.ToDouble(Run("CalcDistanceToAssignedLocationControl", (calc, homes, shops) =>
            {
                Pick(calc, "cmbDestLayer", o => o == homes);
                Pick(calc, "cmbLocationLayer", o => o == shops);
                Pick(calc, "cmbDestLayerColumns", o => o.ToString() == "Shop");
                Pick(calc, "cmbLocationLayerColumns", o => o.ToString() == shops.IdColumn.Name);
            })));
        }
    }
}
