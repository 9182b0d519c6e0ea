using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Infragistics.Win.UltraWinToolbars;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Properties
{
    /// <summary>
    /// The list the fast format popups of the ribbon show: one entry a row, drawn by the
    /// derived control; a click closes the popup and applies the entry to the selected map layers or elements.
    /// </summary>
    internal abstract class DockableFormatListControl : UserControl
    {
        protected readonly ListBox List = new ListBox();

        protected DockableFormatListControl(int itemHeight)
        {
            List.DrawMode = DrawMode.OwnerDrawFixed;
            List.ItemHeight = itemHeight;
            List.IntegralHeight = false;
            List.BorderStyle = BorderStyle.None;
            List.Dock = DockStyle.Fill;
            List.DrawItem += new DrawItemEventHandler(Handle_List_DrawItem);
            List.MouseClick += new MouseEventHandler(Handle_List_MouseClick);
            Controls.Add(List);
            Size = new Size(140, itemHeight * 8);
        }

        protected abstract void DrawEntry(Graphics g, Rectangle bounds, object entry);

        protected abstract void Apply(object entry);

        private void Handle_List_DrawItem(object sender, DrawItemEventArgs e)
        {
            e.DrawBackground();
            if (e.Index >= 0 && e.Index < List.Items.Count)
            {
                Rectangle r = new Rectangle(e.Bounds.X + 2, e.Bounds.Y + 1, e.Bounds.Width - 4, e.Bounds.Height - 2);
                if (r.Width > 0 && r.Height > 0)
                    DrawEntry(e.Graphics, r, List.Items[e.Index]);
            }
            e.DrawFocusRectangle();
        }

        private void Handle_List_MouseClick(object sender, MouseEventArgs e)
        {
            int index = List.IndexFromPoint(e.Location);
            if (index >= 0)
            {
                // a pick closes the popup of the tool that shows the list, as a click on a menu item does
                foreach (ToolBase tool in GuiManager.Instance.Toolbar.UltraToolbarsManager.Tools)
                    if (tool is PopupControlContainerTool && tool.Control == this)
                        ((PopupControlContainerTool)tool).ClosePopup();
                Apply(List.Items[index]);
            }
        }

        /// <summary>
        /// Draws a pen or symbol preview into its own bitmap, so it stays within the row.
        /// </summary>
        protected static void DrawPreview(Graphics g, Rectangle bounds, Action<Graphics> draw)
        {
            using (Bitmap bmp = new Bitmap(bounds.Width, bounds.Height))
            {
                using (Graphics bg = Graphics.FromImage(bmp))
                {
                    bg.Clear(Color.White);
                    // The previews fill the clip bounds, which an unclipped bitmap lacks.
                    bg.SetClip(new Rectangle(0, 0, bounds.Width, bounds.Height));
                    draw(bg);
                }
                g.DrawImage(bmp, bounds.Location);
            }
        }

        protected static void DrawText(Graphics g, Rectangle bounds, string text, Font font)
        {
            TextRenderer.DrawText(g, text, font, bounds, SystemColors.ControlText, TextFormatFlags.VerticalCenter | TextFormatFlags.Left);
        }
    }

    /// <summary>
    /// The pens of the palette.
    /// </summary>
    internal class DockablePenControl : DockableFormatListControl
    {
        public DockablePenControl()
            : base(20)
        {
        }

        /// <summary>
        /// Fills the list from the pen palette.
        /// </summary>
        public void init()
        {
            List.Items.Clear();
            ArrayList palette = PaletteManager.GetManager().GetPenPalette();
            if (palette != null)
            {
                foreach (object pen in palette)
                    List.Items.Add(pen);
            }
        }

        protected override void DrawEntry(Graphics g, Rectangle bounds, object entry)
        {
            DrawPreview(g, bounds, bg => ((RgPen)entry).DrawTo(bg, PreviewBackground.White));
        }

        protected override void Apply(object entry)
        {
            GuiManager.Instance.ApplyPen(((RgPen)entry).DeepClone());
        }
    }

    /// <summary>
    /// The symbols of the palette.
    /// </summary>
    internal class DockableSymbolControl : DockableFormatListControl
    {
        public DockableSymbolControl()
            : base(24)
        {
        }

        /// <summary>
        /// Fills the list from the symbol palette.
        /// </summary>
        public void init()
        {
            List.Items.Clear();
            ArrayList palette = PaletteManager.GetManager().GetSymbolPalette();
            if (palette != null)
            {
                foreach (object symbol in palette)
                    List.Items.Add(symbol);
            }
        }

        protected override void DrawEntry(Graphics g, Rectangle bounds, object entry)
        {
            DrawPreview(g, new Rectangle(bounds.X, bounds.Y, bounds.Height, bounds.Height), bg => ((RgSymbol)entry).DrawTo(bg, false, PreviewBackground.White, true));
        }

        protected override void Apply(object entry)
        {
            GuiManager.Instance.ApplySymbol(((RgSymbol)entry).DeepClone());
        }
    }

    /// <summary>
    /// Pen widths in millimetres; the chosen width is given to the pens of the selection, which keep their colour.
    /// </summary>
    internal class DockablePenWidthControl : DockableFormatListControl
    {
        private static readonly float[] Widths = { 0.1f, 0.2f, 0.35f, 0.5f, 0.7f, 1f, 1.5f, 2f, 3f };

        public DockablePenWidthControl()
            : base(18)
        {
            foreach (float width in Widths)
                List.Items.Add(width);
        }

        protected override void DrawEntry(Graphics g, Rectangle bounds, object entry)
        {
            float width = (float)entry;
            int pixels = Math.Max(1, (int)Math.Round(width * g.DpiY / 25.4f));
            Rectangle label = new Rectangle(bounds.X, bounds.Y, 50, bounds.Height);
            DrawText(g, label, width.ToString("0.##", CultureInfo.CurrentCulture) + " mm", Font);
            g.FillRectangle(Brushes.Black, bounds.X + 54, bounds.Y + (bounds.Height - pixels) / 2, Math.Max(0, bounds.Width - 56), pixels);
        }

        protected override void Apply(object entry)
        {
            GuiManager.Instance.ApplyPenSize((float)entry);
        }
    }

    /// <summary>
    /// Symbol size factors; the chosen factor is given to the symbols of the selection, which keep their colour.
    /// </summary>
    internal class DockableSymbolSizeControl : DockableFormatListControl
    {
        private static readonly float[] Sizes = { 0.25f, 0.5f, 0.75f, 1f, 1.5f, 2f, 3f, 4f };

        public DockableSymbolSizeControl()
            : base(18)
        {
            foreach (float size in Sizes)
                List.Items.Add(size);
        }

        protected override void DrawEntry(Graphics g, Rectangle bounds, object entry)
        {
            DrawText(g, bounds, ((float)entry).ToString("0.##", CultureInfo.CurrentCulture), Font);
        }

        protected override void Apply(object entry)
        {
            GuiManager.Instance.ApplySymbolSize((float)entry);
        }
    }
}
