using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using Xunit;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using ProjectResourceType = SymeLor.GeoMarketing.Shared.ProjectResourceType;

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
                Drop(calc, project, homes, shops);
            }
        }

        static void Pick(Control calc, string combo, Func<object, bool> item)
        {
            ComboBox box = (ComboBox)Field(calc, combo);
            box.SelectedItem = box.Items.Cast<object>().First(item);
        }

        /// <summary>
        /// J48 "time to the assigned location" over a road of four 1 km segments at 60 km/h with its
        /// routing index (a reference project, as background data gives it): homes at km 0, 3.5 and
        /// 2.2 assigned to the shops at km 4, 1 and 2 get their minutes with two decimals.
        /// </summary>
        /// <summary>Disposes the calculation's control, drops its cached layer list (as the CalculateTableValues tool does
        /// after its dialog) and deletes the layers.</summary>
        void Drop(Control calc, Project project, params Layer[] layers)
        {
            if (calc != null)
                calc.Dispose();
            typeof(SymeLor.GeoMarketing.Gui.IntrinsicMenuController).Assembly.GetType("SymeLor.GeoMarketing.Gui.CalcControlBase", true).GetMethod("Reset", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
            foreach (Layer layer in layers)
            {
                project.CloseResource(layer);
                project.DeleteResource(layer);
            }
        }

        [Fact]
        public void TimeToTheAssignedLocation_IsWrittenInMinutesWithTwoDecimals()
        {
            Func<double, Point> at = km => new Point(8000000, 50000000 + (int)(km * 8993));
            IBackend backend = (IBackend)_started.App.InternalApplication;
            string netFile = Path.Combine(_started.Dir, "road.rgx");
            IProject net = backend.CreateProject(netFile);
            ILayer roads = net.CreateLayer("Roads", SymeLor.GeoMarketing.Shared.LayerType.Line, net.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
            IColumn speed = roads.AddColumn(0, "km/h", ColumnType.Integer, 0);
            for (int i = 0; i < 4; i++)
                speed[roads.InsertGeoObject(new UnboundGeoObject(new[] { new[] { at(i), at(i + 1) } }, at(i)))] = 60;
            net.CreateRoutingIndex("Net", new[] { roads }, 100);
            net.Close();
            // the project language comes from the UI culture, which the program's settings file sets
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("de-DE");
            backend.AddReferenceProject(netFile);
            System.Threading.Thread.CurrentThread.CurrentUICulture = culture;
            Project project = _started.App.Project;
            Layer shops = project.NewLayer("Assigned shops", LayerType.Point, null), homes = project.NewLayer("Homes", LayerType.Point, null);
            Control calc = null;
            try
            {
                project.LoadResource(shops);
                project.LoadResource(homes);
                foreach (int km in new[] { 1, 2, 4 })
                    shops.SetValue(shops.AddGeoObject(new[] { at(km) }), shops.IdColumn.Index, "km " + km);
                Column shop = homes.InsertColumn("Shop", LayerColumnType.String, -1, 10);
                foreach (double[] home in new[] { new double[] { 0, 4 }, new[] { 3.5, 1 }, new[] { 2.2, 2 } })
                    homes.SetValue(homes.AddGeoObject(new[] { at(home[0]) }), shop.Index, "km " + home[1]);
                calc = (Control)Activator.CreateInstance(typeof(SymeLor.GeoMarketing.Gui.IntrinsicMenuController).Assembly.GetType("SymeLor.GeoMarketing.Gui.CalcTimeToAssignedLocationControl", true), true);
                Pick(calc, "cmbDestLayer", o => o == homes);
                Pick(calc, "cmbLocationLayer", o => o == shops);
                Pick(calc, "cmbDestLayerColumns", o => o.ToString() == "Shop");
                Pick(calc, "cmbLocationLayerColumns", o => o.ToString() == shops.IdColumn.Name);
                calc.GetType().GetMethod("Calculate", Any).Invoke(calc, null);
                Assert.Equal(new[] { 5.54, 3.47, 0.28 }, Enumerable.Range(0, 3).Select(i => Math.Round(Convert.ToDouble(homes.GetValue(i, homes.Columns.Count - 1)), 2)));
            }
            finally
            {
                Drop(calc, project, homes, shops);
                // the reference projects of the background-maps folder again, as at the start
                _started.App.BackgroundProjectTree.Refresh();
            }
        }

        /// <summary>
        /// J48 "time to the next location" over the town's road from the shops at km 0 and 5: each home's
        /// minutes and shop.
        /// </summary>
        object[][] TimeToTheNextShop(params Point[] homesAt)
        {
            Project project = _started.App.Project;
            Layer shops = project.NewLayer("Next shops", LayerType.Point, null), homes = project.NewLayer("Next homes", LayerType.Point, null);
            Control calc = null;
            using (new BackgroundTown(_started))
                try
                {
                    project.LoadResource(shops);
                    project.LoadResource(homes);
                    foreach (int km in new[] { 0, 5 })
                        shops.SetValue(shops.AddGeoObject(new[] { BackgroundTown.At(km) }), shops.IdColumn.Index, "km " + km);
                    foreach (Point home in homesAt)
                        homes.AddGeoObject(new[] { home });
                    calc = (Control)Activator.CreateInstance(typeof(SymeLor.GeoMarketing.Gui.IntrinsicMenuController).Assembly.GetType("SymeLor.GeoMarketing.Gui.CalcTimeToNextLocationControl", true), true);
                    Pick(calc, "cmbDestLayer", o => o == homes);
                    Pick(calc, "cmbLocationLayer", o => o == shops);
                    calc.GetType().GetMethod("Calculate", Any).Invoke(calc, null);
                    return homesAt.Select((h, i) => new[] { homes.GetValue(i, homes.Columns.Count - 2), homes.GetValue(i, homes.Columns.Count - 1) }).ToArray();
                }
                finally
                {
                    Drop(calc, project, homes, shops);
                }
        }

        /// <summary>
        /// A home at a shop's point gets 0 minutes to that shop (the routing gave it zero and a one-point route,
        /// then reset it as never reached: no time, no shop).
        /// </summary>
        [Fact]
        public void TimeToTheNextLocation_OfAHomeAtAShop_IsZeroToThatShop()
        {
            object[][] next = TimeToTheNextShop(BackgroundTown.At(0), BackgroundTown.At(4));
            Assert.Equal(new object[] { 0.0, "km 0", "km 5" }, new[] { next[0][0], next[0][1], next[1][1] });
        }

        /// <summary>
        /// A home 20 km off the road, beyond the routing settings' snap distances (10 km, 1 km to a road), gets
        /// no time and no shop (they went on as metres to the backend, which reads km).
        /// </summary>
        [Fact]
        public void TimeToTheNextLocation_OfAHomeBeyondTheSnapDistance_HasNone()
        {
            object[][] next = TimeToTheNextShop(new Point(BackgroundTown.At(0).X + 20 * BackgroundTown.Km, BackgroundTown.At(0).Y), BackgroundTown.At(4));
            Assert.Equal(new object[] { DBNull.Value, "", "km 5" }, new[] { next[0][0], next[0][1], next[1][1] });
        }

        /// <summary>
        /// Homes all beyond the snap distances (the one above and one some 700 km east), none on the road, get no
        /// time and no shop (no destination snapped, so the routing kept its zeroed outputs: 0 minutes to the first shop).
        /// </summary>
        [Fact]
        public void TimeToTheNextLocation_OfHomesAllBeyondTheSnapDistance_HasNone()
        {
            object[][] next = TimeToTheNextShop(new Point(BackgroundTown.At(0).X + 20 * BackgroundTown.Km, BackgroundTown.At(0).Y), new Point(BackgroundTown.At(0).X + 1100 * BackgroundTown.Km, BackgroundTown.At(0).Y));
            Assert.Equal(new object[] { DBNull.Value, "", DBNull.Value, "" }, next.SelectMany(n => n));
        }

        // J48: the radial values in percent, as the radial presentation classes them: each home gets
        // the share of the homes nearer to its location than itself, the farthest less than 100.
        [Fact]
        public void RadialValues_GiveEachObjectTheShareOfTheNearerOnes()
        {
            Project project = _started.App.Project;
            Layer shops = project.NewLayer("Radial shops", LayerType.Point, null), homes = project.NewLayer("Radial homes", LayerType.Point, null);
            project.LoadResource(shops);
            project.LoadResource(homes);
            shops.BeginSetValues(new Column[0]);
            shops.AddGeoObject(new[] { new Point(8000000, 50000000) });
            shops.EndSetValues();
            Column value = homes.InsertColumn("Value", LayerColumnType.Integer, -1, 0);
            homes.BeginSetValues(new[] { value });
            for (int i = 0; i < 3; i++)
                homes.SetValue(homes.AddGeoObject(new[] { new Point(8000000, 50000000 + 9000 * (i + 1)) }), value.Index, 10 * (i + 1));
            homes.EndSetValues();
            Control calc = (Control)Activator.CreateInstance(typeof(SymeLor.GeoMarketing.Gui.IntrinsicMenuController).Assembly.GetType("SymeLor.GeoMarketing.Gui.CalcRadial", true), true);
            try
            {
                Pick(calc, "cmbDestLayer", o => o == homes);
                Pick(calc, "cmbLocations", o => o == shops);
                Pick(calc, "cmbDestLayerColumns", o => o.ToString() == "Value");
                ((RadioButton)Field(calc, "rbPercent")).Checked = true;
                calc.GetType().GetMethod("Calculate", Any).Invoke(calc, null);
                Assert.Equal(new[] { 0, 16.67, 50 }, Enumerable.Range(0, 3).Select(i => Math.Round(Convert.ToDouble(homes.GetValue(i, homes.Columns.Count - 1)), 2)));
            }
            finally
            {
                Drop(calc, project, homes, shops);
            }
        }

        /// <summary>
        /// J48 radial values opened from the radial presentation (its settings name no match columns) and then matched
        /// by the user: each home gets the share of the nearer homes of its location (the location match column was
        /// left unselected, so nothing was written).
        /// </summary>
        [Fact]
        public void RadialValuesFromThePresentation_MatchedByTheUser_GiveEachObjectTheShareOfTheNearerOnes()
        {
            Project project = _started.App.Project;
            Layer shops = project.NewLayer("Matched radial shops", LayerType.Point, null), homes = project.NewLayer("Matched radial homes", LayerType.Point, null);
            project.LoadResource(shops);
            project.LoadResource(homes);
            shops.BeginSetValues(new[] { shops.IdColumn });
            shops.SetValue(shops.AddGeoObject(new[] { new Point(8000000, 50000000) }), shops.IdColumn.Index, "A");
            shops.EndSetValues();
            Column value = homes.InsertColumn("Value", LayerColumnType.Integer, -1, 0), shop = homes.InsertColumn("Shop", LayerColumnType.String, -1, 1);
            homes.BeginSetValues(new[] { value, shop });
            for (int i = 0; i < 3; i++)
            {
                int o = homes.AddGeoObject(new[] { new Point(8000000, 50000000 + 9000 * (i + 1)) });
                homes.SetValue(o, value.Index, 10 * (i + 1));
                homes.SetValue(o, shop.Index, "A");
            }
            homes.EndSetValues();
            SymeLor.GeoMarketing.Gui.CalculationSettings settings = new SymeLor.GeoMarketing.Gui.CalculationSettings { CalculationType = SymeLor.GeoMarketing.Gui.CalculationType.Radial };
            settings.Parameters.Add("DestLayer", homes);
            settings.Parameters.Add("LocationLayer", shops);
            settings.Parameters.Add("Percent", true);
            settings.Parameters.Add("ValueColumn", homes.Columns[value.Key]);
            Form form = (Form)Activator.CreateInstance(typeof(SymeLor.GeoMarketing.Gui.IntrinsicMenuController).Assembly.GetType("SymeLor.GeoMarketing.Gui.frmCommonCalulations", true), true);
            try
            {
                form.Show();
                form.GetType().GetMethod("InitializeWithSettings", Any).Invoke(form, new object[] { settings });
                Application.DoEvents();
                Control calc = ((Panel)Field(form, "pnlControl")).Controls[0];
                ((CheckBox)Field(calc, "ckbUseMatching")).Checked = true;
                Pick(calc, "cmbLocalMatchCol", o => o.ToString() == "Shop");
                ((Button)Field(form, "btnOK")).PerformClick();
                form.GetType().GetMethod("DoCalculation", Any).Invoke(form, null);
                Assert.Equal(new[] { 0, 16.67, 50 }, Enumerable.Range(0, 3).Select(i => Math.Round(Convert.ToDouble(homes.GetValue(i, homes.Columns.Count - 1)), 2)));
            }
            finally
            {
                form.Dispose();
                Drop(null, project, homes, shops);
            }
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

        /// <summary>
        /// J48 distance and time to the assigned location: choosing the destination layer as the location layer puts the
        /// former location layer back among the destinations and selects one (under Mono, taking the chosen layer out of
        /// the destination list raised its SelectedIndexChanged with no selection: NullReferenceException).
        /// </summary>
        [Theory]
        [InlineData("CalcDistanceToAssignedLocationControl")]
        [InlineData("CalcTimeToAssignedLocationControl")]
        public void ChoosingTheDestinationAsLocation_PutsTheFormerLocationAmongTheDestinations(string control)
        {
            Project project = _started.App.Project;
            Layer shops = project.NewLayer("Swap shops", LayerType.Point, null), homes = project.NewLayer("Swap homes", LayerType.Point, null);
            Control calc = null;
            try
            {
                calc = (Control)Activator.CreateInstance(typeof(SymeLor.GeoMarketing.Gui.IntrinsicMenuController).Assembly.GetType("SymeLor.GeoMarketing.Gui." + control, true), true);
                Pick(calc, "cmbLocationLayer", o => o == homes);
                Pick(calc, "cmbDestLayer", o => o == shops);
                Pick(calc, "cmbLocationLayer", o => o == shops);
                ComboBox destinations = (ComboBox)Field(calc, "cmbDestLayer");
                Assert.Contains(homes, destinations.Items.Cast<object>());
                Assert.DoesNotContain(shops, destinations.Items.Cast<object>());
                Assert.NotNull(destinations.SelectedItem);
            }
            finally
            {
                Drop(calc, project, homes, shops);
            }
        }

        /// <summary>
        /// Runs an entry of the calculation dialog (CalculateTableValues) on four squares of 0.01 degrees at 50 degrees north,
        /// S1 10, 20, 30, 40 and S2 20, 20, 40, 20, as the tool does: OK, then DoCalculation; the values of the written column.
        /// </summary>
        object[] Calculate(string entry, int[] s1 = null)
        {
            Project project = _started.App.Project;
            Layer squares = project.NewLayer("Squares", LayerType.Polygon, null);
            project.LoadResource(squares);
            Column[] s = { squares.InsertColumn("S1", LayerColumnType.Integer, -1, 0), squares.InsertColumn("S2", LayerColumnType.Integer, -1, 0) };
            squares.BeginSetValues(s);
            for (int i = 0; i < 4; i++)
            {
                int x = 8000000 + 20000 * i;
                int o = squares.AddGeoObject(new[] { new[] { new Point(x, 50000000), new Point(x + 10000, 50000000), new Point(x + 10000, 50010000), new Point(x, 50010000), new Point(x, 50000000) } });
                squares.SetValue(o, s[0].Index, s1 == null ? 10 * (i + 1) : s1[i]);
                squares.SetValue(o, s[1].Index, i == 2 ? 40 : 20);
            }
            squares.EndSetValues();
            Form form = (Form)Activator.CreateInstance(typeof(SymeLor.GeoMarketing.Gui.IntrinsicMenuController).Assembly.GetType("SymeLor.GeoMarketing.Gui.frmCommonCalulations", true), true);
            try
            {
                form.Show();
                ((ListBox)Field(form, "lbCalculations")).SelectedItem = entry;
                Application.DoEvents();
                Pick(((Panel)Field(form, "pnlControl")).Controls[0], "cmbDestLayer", o => o == squares);
                ((Button)Field(form, "btnOK")).PerformClick();
                Assert.Equal(DialogResult.OK, form.DialogResult);
                form.GetType().GetMethod("DoCalculation", Any).Invoke(form, null);
                return Enumerable.Range(0, 4).Select(i => squares.GetValue(i, squares.Columns.Count - 1)).ToArray();
            }
            finally
            {
                form.Dispose();
                Drop(null, project, squares);
            }
        }

        /// <summary>J48 the Perimeter entry writes each square's perimeter in km (the one entry for perimeter and area made its control without a layer).</summary>
        [Fact]
        public void PerimeterEntry_WritesThePerimeterInKilometres()
        {
            Assert.Equal(3.657, Math.Round(Convert.ToDouble(Calculate("Perimeter")[0]), 3));
        }

        /// <summary>J48 the Area entry writes each square's area in square km (its formula's factor 1E-06 did not parse, so no column).</summary>
        [Fact]
        public void AreaEntry_WritesTheAreaInSquareKilometres()
        {
            Assert.Equal(0.796, Math.Round(Convert.ToDouble(Calculate("Area")[0]), 3));
        }

        /// <summary>J48 the Matrix entry splits S1 and S2 at their medians 25 and 20 (its split boxes stayed empty, so OK did nothing).</summary>
        [Fact]
        public void MatrixEntry_SplitsAtTheMedians()
        {
            Assert.Equal(new object[] { "Poor dogs", "Poor dogs", "Stars", "Cash cows" }, Calculate("Matrix"));
        }

        /// <summary>J48 the Matrix entry splits the integers 1..4 at their median 2.5 (its box showed it rounded to 3, where it split).</summary>
        [Fact]
        public void MatrixEntry_SplitsIntegersAtAHalfMedianUnrounded()
        {
            Assert.Equal(new object[] { "Poor dogs", "Poor dogs", "Stars", "Cash cows" }, Calculate("Matrix", new[] { 1, 2, 3, 4 }));
        }
    }
}
