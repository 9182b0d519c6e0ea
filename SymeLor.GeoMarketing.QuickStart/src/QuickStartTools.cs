using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.QuickStart {
    /// <summary>
    /// Helpers shared by the quick-start tasks: strings, messages, layout bitmaps.
    /// </summary>
    internal static partial class QuickStartTools {
        /// <summary>
        /// The strings of the Gui assembly (GuiStrings), for the texts the tasks share with it.
        /// </summary>
        private static StringTable _guiStringTable = new StringTable("SymeLor.GeoMarketing.Gui.GuiStrings", typeof(GuiComponentAccessor).Assembly);

        public static string GetLocalString(string key, params object[] args) {
            return QuickStartManager.StringTable.Get(key, args);
        }

        public static string GetGuiString(string key, params object[] args) {
            return _guiStringTable.Get(key, args);
        }

        public static void ShowMessage(string text) {
            MessageBox.Show(GuiComponentAccessor.Instance.MdiParent, text);
        }

        /// <summary>
        /// Draws the first page of the layout into a bitmap of the report bitmap resolution.
        /// </summary>
        public static Bitmap CreateBitmapOfLayout(Layout layout) {
            int resolution = QuickStartManager.RegioApplication.Settings.GetReportSettings().BitmapsResolution;
            int width = (int)UnitConverter.MmToPixel(layout.GetFirstPage().Section.Size.Width / 100.0, resolution);
            int height = (int)UnitConverter.MmToPixel(layout.GetFirstPage().Section.Size.Height / 100.0, resolution);
            Bitmap bitmap = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(bitmap)) {
                g.SetClip(new Rectangle(0, 0, width, height));
                SymeLor.GeoMarketing.Shared.LayoutDisplayContext ldc = new SymeLor.GeoMarketing.Shared.LayoutDisplayContext();
                ldc.Init(new RECTANGLE(0, 0, width - 1, height - 1), layout.GetFirstPage().Section.Size, 1.0f);
                layout.InternalLayout.ExtendedMapRectangle = ldc.FromClipBoxPixelToLayout(new RECTANGLE(0, 0, width - 1, height - 1));
                // drawn directly: from the draw cache a map with background maps would still be empty
                layout.GetFirstPage().InternalPage.Draw(g, new RECTANGLE[1] { new RECTANGLE(0, 0, width - 1, height - 1) }, ldc, TimeSpan.Zero, null, new IMapLayer[0], true, bitmap, true);
            }
            return bitmap;
        }

        /// <summary>
        /// The Api calculation mode of a column aggregation mode: the Link variants for linked
        /// columns, the Aggregation variants otherwise (Count and FirstValue only for linked columns);
        /// modes without counterpart give None.
        /// </summary>
        public static ColumnCalculationMode ToApiColumnCalculationMode(ColumnAggregationMode am, bool linked) {
            switch (am) {
                case ColumnAggregationMode.Average:
                    return linked ? ColumnCalculationMode.LinkAverage : ColumnCalculationMode.AggregationAverage;
                case ColumnAggregationMode.Maximum:
                    return linked ? ColumnCalculationMode.LinkMaximum : ColumnCalculationMode.AggregationMaximum;
                case ColumnAggregationMode.Minimum:
                    return linked ? ColumnCalculationMode.LinkMinimum : ColumnCalculationMode.AggregationMinimum;
                case ColumnAggregationMode.Sum:
                    return linked ? ColumnCalculationMode.LinkSum : ColumnCalculationMode.AggregationSum;
                case ColumnAggregationMode.Count:
                    if (!linked) throw new ArgumentException("Value not legal for unlinked columns");
                    return ColumnCalculationMode.LinkCount;
                case ColumnAggregationMode.FirstValue:
                    if (!linked) throw new ArgumentException("Value not legal for unlinked columns");
                    return ColumnCalculationMode.LinkFirstValue;
                case ColumnAggregationMode.Formula:
                    return ColumnCalculationMode.Formula;
                default:
                    return ColumnCalculationMode.None;
            }
        }
    }
}
