/*
 * Drives a table window's column dialog and its link dialog end to end, answering each modal form
 * by name as it opens, then checks the linked column's values and that reopening the dialogs
 * brings back the saved match columns. The constructor creates a project only when none is open,
 * and Dispose replaces the project with a new one, so the layers and layout made here do not reach
 * later tests in the collection. The forms' private controls are read by reflection through Field,
 * which climbs base types until one declares the field. Pick selects the single combo item that a
 * predicate matches.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Shared;
using Xunit;
using static SymeLor.GeoMarketing.Tests.ModalDialogs;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.Tests.Gui
{
    /// <summary>
    /// J13, link columns: the column dialog's link button opens the link dialog (frmGetLinkConfig),
    /// whose source, calculation and relation the table window links the column with.
    /// </summary>
    [Collection("Started program")]
    public class LinkConfigTests : IDisposable
    {
        /// <summary>
        /// Instance members of any visibility but not static ones, so the GuiManager lookup below
        /// adds Static itself.
        /// </summary>
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        readonly StartedProgram _started;

        public LinkConfigTests(StartedProgram started)
        {
            _started = started;
            if (started.App.Project == null)
                started.NewProject();
        }

        public void Dispose()
        {
            _started.NewProject();
        }

        /// <summary>
        /// The name must be declared by the object's type or one of its bases; the loop stops at
        /// the first type in that chain that has it.
        /// </summary>
        static T Field<T>(object o, string name)
        {
            Type t = o.GetType();
            while (t.GetField(name, Any) == null) t = t.BaseType;
            return (T)t.GetField(name, Any).GetValue(o);
        }


        static void Pick(Form f, string combo, Func<object, bool> which)
        {
            ComboBox cb = Field<ComboBox>(f, combo);
            // Single throws when no item or more than one item matches, so each predicate must
            // pick out exactly one entry of the combo.
            cb.SelectedItem = cb.Items.Cast<object>().Single(which);
        }

        // J13: a new column of the regions' table sums the sales of the shops whose region column matches
        // the region's name (a column value relation); the column dialog shows that link's match columns again.
        [Fact]
        public void ColumnDialogLinksAColumnThroughMatchingColumnsOfAnotherLayer()
        {
            Project project = _started.App.Project;
            Layer shops = project.NewLayer("Link shops", LayerType.Point, null);
            project.LoadResource(shops);
            Column sales = shops.InsertColumn("Sales", LayerColumnType.Integer, -1, 0);
            Column inRegion = shops.InsertColumn("InRegion", LayerColumnType.String, -1, 10);
            shops.BeginSetValues(new[] { sales, inRegion });
            // Shops at x 8500000, 8600000 and 8700000 get sales 80, 140 and 200; the first two are
            // in West and the third in East, so the sums are West 80 + 140 = 220 and East 200.
            for (int i = 0; i < 3; i++)
            {
                int obj = shops.AddGeoObject(new[] { new Point(8500000 + 100000 * i, 50000000) });
                shops.SetValue(obj, sales.Index, 80 + 60 * i);
                shops.SetValue(obj, inRegion.Index, i < 2 ? "West" : "East");
            }
            shops.EndSetValues();
            Layer regions = project.NewLayer("Link regions", LayerType.Polygon, null);
            project.LoadResource(regions);
            Column name = regions.InsertColumn("Name", LayerColumnType.String, -1, 10);
            regions.BeginSetValues(new[] { name });
            // Two rectangles 250000 wide, starting at x 8400000 (West) and 8650000 (East), both
            // spanning y 49900000 to 50100000; the ring is closed by repeating its first point.
            foreach (int x in new[] { 8400000, 8650000 })
                regions.SetValue(regions.AddGeoObject(new[] { new Point(x, 49900000), new Point(x + 250000, 49900000), new Point(x + 250000, 50100000), new Point(x, 50100000), new Point(x, 49900000) }), name.Index, x == 8400000 ? "West" : "East");
            regions.EndSetValues();
            Layout layout = project.NewLayout("Linked map", null, new Size(21000, 29700), false);
            project.LoadResource(layout);
            Page page = layout.GetFirstPage();
            // The map is added inside a transaction that is committed right after the layer is
            // inserted.
            layout.StartTransaction("TA_Map_AddLayer");
            // The map rectangle is inset 500 from every edge of the page, given as left, top
            // (height - 500), right and bottom (500).
            MapLayer mapLayer = page.AddMap(new RECTANGLE(500, page.Section.Height - 500, page.Section.Width - 500, 500), null).ElementRoot.InsertLayer(regions, -1);
            layout.CommitTransaction();

            Form main = GuiComponentAccessor.Instance.MdiParent;
            object mapControl = main.GetType().GetProperty("MapControl", Any).GetValue(main);
            // Invoking the map control's OpenTable delegate with the map layer opens the regions'
            // table window that the ribbon's new column command then acts on.
            Field<Delegate>(mapControl, "OpenTable").DynamicInvoke(new object[] { new[] { mapLayer } });
            object gui = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any | BindingFlags.Static).GetValue(null);
            Action<string> ribbon = key => gui.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gui, new object[] { key, new object[0] });

            // Answer runs the action and handles the modal forms in the order listed: the column
            // dialog, the link dialog its link button opens, then the column dialog again to
            // confirm.
            Answer(() => ribbon("TableNewColumn"),
                On("frmColumnProperties", f => { Field<TextBox>(f, "tbTitle").Text = "ShopSales"; Field<Button>(f, "btnLink").PerformClick(); }),
                On("frmGetLinkConfig", f =>
                {
                    Pick(f, "cbSourceLayers", o => o == shops);
                    Pick(f, "cbSourceColumns", o => o.ToString().StartsWith("Sales"));
                    ComboBox relationTypes = Field<ComboBox>(f, "cbRelationType");
                    relationTypes.SelectedIndex = relationTypes.Items.Count - 1;   // matching columns, always the last
                    Pick(f, "cbMatchColSource", o => o.ToString().StartsWith("InRegion"));
                    Pick(f, "cbMatchColTarget", o => ((Column)o).Key == name.Key);
                    // With these picks the dialog's calculation mode is a link sum, which gives
                    // the sums checked below.
                    Assert.Equal(ColumnCalculationMode.LinkSum, f.GetType().GetProperty("CalculationMode").GetValue(f));
                    Field<Button>(f, "btnOk").PerformClick();
                }),
                On("frmColumnProperties", f => Field<Button>(f, "btnOK").PerformClick()));

            Column linked = regions.Columns.GetFirstColumnWithName("ShopSales");
            Assert.True(linked.IsLinkedIn);
            Assert.Equal(RelationType.ColumnValues, linked.LinkRelation.Type);
            // Row 0 is the West region and row 1 the East region, in the order they were added.
            Assert.Equal(new[] { 220.0, 200.0 }, Enumerable.Range(0, 2).Select(i => Convert.ToDouble(regions.GetValue(i, linked.Index))));

            // the column's properties open the link dialog on the relation's match columns
            Form tableForm = main.MdiChildren.Single(f => f.GetType().Name == "frmLayer" && f.GetType().GetProperty("LayerClass", Any).GetValue(f) == regions);
            object control = tableForm.GetType().GetProperty("LayerTableControl", Any).GetValue(tableForm);
            // Opening the column's properties again checks that the link dialog loads the stored
            // relation; cancelling both dialogs leaves the link as it is.
            Answer(() => control.GetType().GetMethod("ApplyProperties", Any).Invoke(control, new object[] { new[] { linked } }),
                On("frmColumnProperties", f => Field<Button>(f, "btnLink").PerformClick()),
                On("frmGetLinkConfig", f =>
                {
                    Assert.StartsWith("InRegion", Field<ComboBox>(f, "cbMatchColSource").SelectedItem.ToString());
                    Assert.Equal(name.Key, ((Column)Field<ComboBox>(f, "cbMatchColTarget").SelectedItem).Key);
                    Field<Button>(f, "btnCancel").PerformClick();
                }),
                On("frmColumnProperties", f => Field<Button>(f, "btnCancel").PerformClick()));
        }
    }
}
