using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Infragistics.Win.UltraWinToolbars;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Gui
{
    /// <summary>
    /// The categories grid of the presentations (CharacteristicsControl), the info tool distances of
    /// the options page (J66) and the print popup's layout document (J34), in the started program.
    /// </summary>
    [Collection("Started program")]
    public class OptionsAndPrintTests
    {
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        private readonly StartedProgram _started;

        public OptionsAndPrintTests(StartedProgram started)
        {
            _started = started;
        }

        private static object Call(object o, string name, params object[] args)
        {
            return o.GetType().GetMethod(name, Any, null, Array.ConvertAll(args, a => a.GetType()), null).Invoke(o, args);
        }

        // A hidden category keeps its disabled colour, and ignores clicks, when new colours rebuild
        // the grid (every row came back enabled).
        [Fact]
        public void CategoriesGrid_NewColours_KeepAHiddenCategoryDisabled()
        {
            Control grid = (Control)Activator.CreateInstance(typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.CharacteristicsControl", true));
            Call(grid, "InitContent", new object[] { "A", "B" }, new object[] { new RgBrush(), new RgBrush() }, new[] { 3, 4 }, new[] { true, false }, 0);
            Assert.False((bool)Call(grid, "isRowEnabled", 1));

            Call(grid, "SetColors", (object)new[] { Color.Red, Color.Blue });
            Assert.True((bool)Call(grid, "isRowEnabled", 0));
            Assert.False((bool)Call(grid, "isRowEnabled", 1));
        }

        // Issue 184, find 59: new styles for numeric categories reach their rows (String.CompareTo
        // threw for a number).
        [Fact]
        public void CategoriesGrid_NewStylesForNumericCategories_ReachTheirRows()
        {
            Control grid = (Control)Activator.CreateInstance(typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.CharacteristicsControl", true));
            Call(grid, "InitContent", new object[] { 1, 2 }, new object[] { new RgBrush(), new RgBrush() }, new[] { 3, 4 }, new[] { true, true }, 0);
            RgBrush brush = new RgBrush();
            Call(grid, "UpdateAttributes", new object[] { 2 }, new object[] { brush });
            Assert.Same(brush, ((RgBrush[])grid.GetType().GetProperty("Brushes").GetValue(grid))[1]);
        }

        // Issue 186, find 94: a size cell cleared in size mode gets the category's size back (the
        // parse of the empty text threw out of the grid's event).
        [Fact]
        public void CategoriesGrid_SizeCellCleared_GetsTheSizeBack()
        {
            Control grid = (Control)Activator.CreateInstance(typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.CharacteristicsControl", true));
            Call(grid, "InitContent", new object[] { "A", "B" }, new object[] { new RgBrush(), new RgBrush() }, new[] { 3, 4 }, new[] { true, true }, 0);
            grid.GetType().GetProperty("ControlMode").SetValue(grid, 3);
            grid.GetType().GetProperty("Sizes").SetValue(grid, new[] { 2f, 5f });
            FarPoint.Win.Spread.SheetView sheet = (FarPoint.Win.Spread.SheetView)grid.GetType().GetField("fpSpread1_Sheet1", Any).GetValue(grid);

            sheet.Cells[1, 0].Text = "";
            Assert.Equal(new[] { 2f, 5f }, (float[])grid.GetType().GetProperty("Sizes").GetValue(grid));
            Assert.Equal(5.0, Convert.ToDouble(sheet.Cells[1, 0].Value));
        }

        // J66: a decimal distance whose next key does not parse comes back as typed (2.1 came back
        // as 2.09999990463257).
        [Fact]
        public void ExtrasOptions_ABufferKeyThatDoesNotParse_PutsBackTheDecimalsTyped()
        {
            RegioApplication app = _started.App;
            float buffer = app.Settings.InfoToolBufferWidth;
            GeoLengthUnit unit = app.Settings.DistanceDisplayUnits;
            app.Settings.DistanceDisplayUnits = GeoLengthUnit.Kilometer;
            Form main = GuiComponentAccessor.Instance.MdiParent;
            UltraToolbarsManager ribbon = (UltraToolbarsManager)main.GetType().GetProperty("UltraToolbar", Any).GetValue(main);
            ToolBase tool = ribbon.Tools["ExtrasOptions"];
            try
            {
                typeof(UltraToolbarsManager).GetMethod("OnBeforeToolDropdown", Any).Invoke(ribbon, new object[] { tool });
                TextBox tbBuffer = (TextBox)tool.Control.Controls.Find("tbBuffer", true)[0];
                tbBuffer.Text = 2.1.ToString();
                tbBuffer.Text = 2.1.ToString() + "x";
                Assert.Equal(2.1.ToString(), tbBuffer.Text);
                typeof(UltraToolbarsManager).GetMethod("OnAfterToolCloseup", Any).Invoke(ribbon, new object[] { tool });
                Assert.Equal(2100f, app.Settings.InfoToolBufferWidth, 2);
            }
            finally
            {
                app.Settings.InfoToolBufferWidth = buffer;
                app.Settings.DistanceDisplayUnits = unit;
            }
        }

        // J34: the print popup's layout document, set again when the printers are read again, is
        // kept whole (it was disposed, then kept and printed).
        [Fact]
        public void PrintPopup_ItsLayoutDocumentSetAgain_IsNotDisposed()
        {
            Control popup = DroppedPrintPopup();
            LayoutPrintDocument document = (LayoutPrintDocument)popup.GetType().GetField("_LayoutPrintDocument", Any).GetValue(popup);
            bool disposed = false;
            document.Disposed += delegate { disposed = true; };

            // without a printer here the document has no sheets, and the page box after it takes
            // no page 1; the old document is disposed or kept before that
            try { Call(popup, "SetPrintDocument", document); }
            catch (TargetInvocationException) { }
            Assert.False(disposed);
            Assert.Same(document, popup.GetType().GetField("_LayoutPrintDocument", Any).GetValue(popup));
        }

        // Issue 186, find 95: the print popup's page box, repainted in its right half only, draws
        // there what a whole repaint draws (the entry's picture and text were drawn from the
        // repainted part's corner).
        [Fact]
        public void PrintPopupPageBox_RepaintedInPart_DrawsWhatAWholeRepaintDrawsThere()
        {
            Control box = DroppedPrintPopup().Controls.Find("cbPrintPages", true)[0];
            Rectangle part = new Rectangle(box.Width / 2, 0, box.Width - box.Width / 2, box.Height);
            using (Bitmap whole = Painted(box, new Rectangle(Point.Empty, box.Size)))
            using (Bitmap half = Painted(box, part))
                for (int x = part.Left; x < part.Right; x++)
                    for (int y = part.Top; y < part.Bottom; y++)
                        Assert.True(whole.GetPixel(x, y) == half.GetPixel(x, y), "pixel " + x + "," + y);
        }

        // The print popup of a new project, as the ribbon's print tool drops it down.
        Control DroppedPrintPopup()
        {
            _started.NewProject();
            object gm = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any).GetValue(null);
            object toolbar = gm.GetType().GetProperty("Toolbar", Any).GetValue(gm);
            UltraToolbarsManager manager = (UltraToolbarsManager)toolbar.GetType().GetProperty("UltraToolbarsManager", Any).GetValue(toolbar);
            PopupControlContainerTool print = (PopupControlContainerTool)manager.Tools["FilePrint"];
            typeof(UltraToolbarsManager).GetMethod("OnBeforeToolDropdown", Any).Invoke(manager, new object[] { print });
            return print.Control;
        }

        private static Bitmap Painted(Control box, Rectangle clip)
        {
            Bitmap bitmap = new Bitmap(box.Width, box.Height);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.SetClip(clip);
                box.GetType().GetMethod("OnPaint", Any).Invoke(box, new object[] { new PaintEventArgs(g, clip) });
            }
            return bitmap;
        }

        // Issue 184, find 60: a page picked in the spin with all sheets shown leaves the print
        // popup laying out its controls (its layout stayed suspended).
        [Fact]
        public void PrintPopup_PageSpinWithAllSheetsShown_KeepsTheLayout()
        {
            Control control = DroppedPrintPopup();
            // two groups of sheets, as a layout document without a printer here has none
            control.GetType().GetField("_RowsPerPage", Any).SetValue(control, new[] { 1, 1 });
            control.GetType().GetField("_ColumnsPerPage", Any).SetValue(control, new[] { 2, 1 });
            CheckBox all = (CheckBox)control.Controls.Find("ckbShowAllPages", true)[0];
            NumericUpDown spin = (NumericUpDown)control.Controls.Find("numUpDownPages", true)[0];
            all.Checked = true;
            try
            {
                spin.Value = 2;
                bool laidOut = false;
                control.Layout += delegate { laidOut = true; };
                control.PerformLayout();
                Assert.True(laidOut);
            }
            // back to single sheets, whose page box takes no page 1 without a printer here
            finally { try { all.Checked = false; } catch (ArgumentException) { } }
        }
    }
}
