/*
 * Static helpers that open the application's modal pickers for column sorting, column format,
 * brush, brush sets, solid color, pen, symbol, shadow, font and page size, and hand back what the
 * user chose. Each picker follows the same path: build the form, fill it with the starting value,
 * place it, show it modally over OwnerForm, read the choice on OK, then dispose. Cancel gives
 * null, false, Color.Black or a -1,-1 size, depending on the picker. Most pickers wrap the dialog
 * in GuiManager.Instance.BeforeShowModalDialog and AfterShowModalDialog, and each exit path after
 * Before calls After.
 */
using SymeLor.GeoMarketing.Api;
using System.Windows.Forms;
using System.Drawing;

namespace SymeLor.GeoMarketing.Gui
{
    class Dialogs
    {

        /// <summary>
        /// The three out values are set to null or false first, so on Cancel the caller gets null
        /// column and mode arrays and false. They take the form's values only when ShowDialog
        /// returns OK, and they are read before the form is disposed.
        /// </summary>
        public static bool PickColumnSortParams(Form OwnerForm, Column[] LayerColumns, out Column[] SelectedColumns, out ColumnSortMode[] modes, out bool withHierarchy)
        {
            withHierarchy = false;
            bool result = false;
            SelectedColumns = null;
            modes = null;
            frmColumnSortParams frm = new frmColumnSortParams();
            frm.Init(LayerColumns);
            frm.StartPosition = FormStartPosition.CenterScreen;
            if (frm.ShowDialog(OwnerForm) == DialogResult.OK)
            {
                SelectedColumns = frm.SelectedColumns;
                modes = frm.SortModes;
                result = true;
                withHierarchy = frm.WithHierarchy;
            }
            frm.Dispose();
            return result;
        }

        /// <summary>
        /// Turns the chosen Column objects into LayerColumnDescription entries with GuiTools and
        /// passes them to the other overload, which sets result and gives the return value.
        /// </summary>
        public static bool PickColumnFormat(Form OwnerForm, Column[] SelectedColumns, bool BaseLayerColumns, out ColumnPropertiesDialogResult result)
        {
            result = default(ColumnPropertiesDialogResult);

            LayerColumnDescription[] colsdesc = GuiTools.CreateLayerColumnDescription(SelectedColumns);

            return PickColumnFormat(OwnerForm, colsdesc, BaseLayerColumns, out result);
            
        }

        public static bool PickColumnFormat(Form OwnerForm, LayerColumnDescription[] Columns, bool BaseLayerColumns, out ColumnPropertiesDialogResult result)
        {
            result = default(ColumnPropertiesDialogResult);
            // The dialog title is looked up in GuiManager.StringTable under the key
            // ColumnPropertiesDialogTitle.
            frmColumnProperties frm = new frmColumnProperties(GuiManager.StringTable.Get("ColumnPropertiesDialogTitle"));
            // Columns must hold at least one entry, because the layer of the first entry's Column
            // is passed to Init; an empty array throws here before any dialog appears.
            frm.Init(Columns, BaseLayerColumns,Columns[0].Column.Layer);
            frm.StartPosition = FormStartPosition.CenterScreen;
            // Only Cancel is checked, so any other dialog result counts as acceptance and returns
            // true.
            if (frm.ShowDialog(OwnerForm) == DialogResult.Cancel)
            {
                frm.Dispose();
                return false;
            }
            frm.Dispose();
          
            result = frm.GetResult();
            return true;
        }

        /// <summary>
        /// sender is only tested for null: when it is set, the dialog is placed at the mouse
        /// pointer through getLocation, not next to sender; when it is null, the dialog is centered
        /// on its parent.
        /// </summary>
        public static SymeLor.GeoMarketing.Api.RgBrush PickBrush(Form OwnerForm, Control sender, SymeLor.GeoMarketing.Api.RgBrush initialBrush)
        {
            Properties.FillDialog dlg = new SymeLor.GeoMarketing.Gui.Properties.FillDialog();
            dlg.init();

            dlg.SelectedBrush = initialBrush;
            if (sender != null)
            {
                dlg.StartPosition = FormStartPosition.Manual;
                dlg.Location = getLocation(dlg);
            }
            else
            {
                dlg.StartPosition = FormStartPosition.CenterParent;
            }
            GuiManager.Instance.BeforeShowModalDialog();
            // The chosen brush is copied into a local before Dispose, so the value returned is the
            // one read while the form was still alive; Cancel returns null.
            if (dlg.ShowDialog(OwnerForm) == DialogResult.OK)
            {
                SymeLor.GeoMarketing.Api.RgBrush b = dlg.SelectedBrush;
                dlg.Dispose();
                GuiManager.Instance.AfterShowModalDialog();
                return b;
            }
            dlg.Dispose();
            GuiManager.Instance.AfterShowModalDialog();
            return null;
        }

        /// <summary>
        /// Same steps as the three-argument PickBrush, with one more switch:
        /// ShowAdvancedFillOptions(false) is called only when the flag is false, so true leaves the
        /// dialog's own default in place.
        /// </summary>
        public static SymeLor.GeoMarketing.Api.RgBrush PickBrush(Form OwnerForm, Control sender, SymeLor.GeoMarketing.Api.RgBrush initialBrush, bool showAdvancedFillOptions)
        {
            Properties.FillDialog dlg = new SymeLor.GeoMarketing.Gui.Properties.FillDialog();
            dlg.init();
            if (!showAdvancedFillOptions)
            {
                dlg.ShowAdvancedFillOptions(false);
            }

            dlg.SelectedBrush = initialBrush;
            if (sender != null)
            {
                dlg.StartPosition = FormStartPosition.Manual;
                dlg.Location = getLocation(dlg);
            }
            else
            {
                dlg.StartPosition = FormStartPosition.CenterParent;
            }
            GuiManager.Instance.BeforeShowModalDialog();
            if (dlg.ShowDialog(OwnerForm) == DialogResult.OK)
            {
                SymeLor.GeoMarketing.Api.RgBrush b = dlg.SelectedBrush;
                dlg.Dispose();
                GuiManager.Instance.AfterShowModalDialog();
                return b;
            }
            dlg.Dispose();
            GuiManager.Instance.AfterShowModalDialog();
            return null;
        }

        /// <summary>
        /// Returns null on Cancel. The array made beforehand is always replaced, either by
        /// GetBrushes or by null, so its length does not set the length of the result. This picker
        /// is disposed after the result is read, like the others.
        /// </summary>
        public static RgBrush[] PickBrushes(Form OwnerForm, Control sender, int count)
        {
            // count is given both to the constructor and to the ColorCount property.
            SymeLor.GeoMarketing.Gui.frmColorRampSelect dlg = new frmColorRampSelect(count);
            dlg.ColorCount = count;

            RgBrush[] ret = new SymeLor.GeoMarketing.Api.RgBrush[count];

            if (sender != null)
            {
                dlg.StartPosition = FormStartPosition.Manual;
                dlg.Location = getLocation(dlg);
            }
            else
            {
                dlg.StartPosition = FormStartPosition.CenterParent;
            }

            GuiManager.Instance.BeforeShowModalDialog();
            if (dlg.ShowDialog(OwnerForm) == DialogResult.OK)
            {
                ret = dlg.GetBrushes();
            }
            else
            {
                ret = null;
            }
            dlg.Dispose();
            GuiManager.Instance.AfterShowModalDialog();
            return ret;
        }

        /// <summary>
        /// color is both input and output. On OK it receives the picked color. On Cancel it is
        /// overwritten with Color.Black and not left at the caller's value, so callers that want to
        /// keep the old color must test the returned DialogResult first.
        /// </summary>
        public static DialogResult PickSolidColor(Form OwnerForm, Control sender, ref Color color)
        {
            Properties.SmallColorControlForm dlg = new SymeLor.GeoMarketing.Gui.Properties.SmallColorControlForm();
            dlg.init();
            dlg.SelectedColor = color;
            if (sender != null)
            {
                dlg.StartPosition = FormStartPosition.Manual;
                dlg.Location = getLocation(dlg);
            }
            else
            {
                dlg.StartPosition = FormStartPosition.CenterParent;
            }
            GuiManager.Instance.BeforeShowModalDialog();
            if (dlg.ShowDialog(OwnerForm) == DialogResult.OK)
            {
                color = dlg.SelectedColor;
                dlg.Dispose();
                GuiManager.Instance.AfterShowModalDialog();
                return DialogResult.OK;
            }
            dlg.Dispose();
            color = Color.Black;
            GuiManager.Instance.AfterShowModalDialog();
            return DialogResult.Cancel;
        }

        /// <summary>
        /// Pen picker: initialPen goes in through SelectedPen, and the pen read back on OK is
        /// returned; Cancel returns null.
        /// </summary>
        public static SymeLor.GeoMarketing.Api.RgPen PickPen(Form OwnerForm, Control sender, SymeLor.GeoMarketing.Api.RgPen initialPen)
        {
            Properties.PenDialog dlg = new SymeLor.GeoMarketing.Gui.Properties.PenDialog();
            dlg.init();
            dlg.SelectedPen = initialPen;
            if (sender != null)
            {
                dlg.StartPosition = FormStartPosition.Manual;
                dlg.Location = getLocation(dlg);
            }
            else
            {
                dlg.StartPosition = FormStartPosition.CenterParent;
            }
            GuiManager.Instance.BeforeShowModalDialog();
            if (dlg.ShowDialog(OwnerForm) == DialogResult.OK)
            {
                SymeLor.GeoMarketing.Api.RgPen p = dlg.SelectedPen;
                dlg.Dispose();
                GuiManager.Instance.AfterShowModalDialog();
                return p;
            }
            dlg.Dispose();
            GuiManager.Instance.AfterShowModalDialog();
            return null;
        }

        /// <summary>
        /// Keeps the older signature and turns on preview clicks by passing previewClickEnabled as
        /// true.
        /// </summary>
        public static RgSymbol PickSymbol(Form OwnerForm, Control sender, RgSymbol initialSymbol, bool showSize)
        {
            return PickSymbol(OwnerForm, sender, initialSymbol, showSize, true);
        }

        public static RgSymbol PickSymbol(Form OwnerForm, Control sender, RgSymbol initialSymbol, bool showSize, bool previewClickEnabled)
        {
            Properties.SymbolDialog dlg = new SymeLor.GeoMarketing.Gui.Properties.SymbolDialog();
            dlg.init();
            // ShowSize and PreviewClickEnabled are set before SelectedSymbol, the same order as
            // the other pickers, where the dialog is set up before the starting value goes in.
            dlg.ShowSize = showSize;
            dlg.PreviewClickEnabled = previewClickEnabled;
            dlg.SelectedSymbol = initialSymbol;
            if (sender != null)
            {
                dlg.StartPosition = FormStartPosition.Manual;
                dlg.Location = getLocation(dlg);
            }
            else
            {
                dlg.StartPosition = FormStartPosition.CenterParent;
            }
            GuiManager.Instance.BeforeShowModalDialog();

            if (dlg.ShowDialog(OwnerForm) == DialogResult.OK)
            {
                RgSymbol symbol = dlg.SelectedSymbol;
                dlg.Dispose();
                GuiManager.Instance.AfterShowModalDialog();
                return symbol;
            }
            dlg.Dispose();
            GuiManager.Instance.AfterShowModalDialog();
            return null;
        }


        /// <summary>
        /// Same flow as the pen and symbol pickers, for an RgShadow; Cancel returns null.
        /// </summary>
        public static RgShadow PickShadow(Form OwnerForm, Control sender, RgShadow initialShadow)
        {
            Properties.ShadowDialog dlg = new SymeLor.GeoMarketing.Gui.Properties.ShadowDialog();
            dlg.init();
            dlg.SelectedShadow = initialShadow;
            if (sender != null)
            {
                dlg.StartPosition = FormStartPosition.Manual;
                dlg.Location = getLocation(dlg);
            }
            else
            {
                dlg.StartPosition = FormStartPosition.CenterParent;
            }

            GuiManager.Instance.BeforeShowModalDialog();
            if (dlg.ShowDialog(OwnerForm) == DialogResult.OK)
            {
                RgShadow shadow = dlg.SelectedShadow;
                dlg.Dispose();
                GuiManager.Instance.AfterShowModalDialog();
                return shadow;
            }
            dlg.Dispose();
            GuiManager.Instance.AfterShowModalDialog();
            return null;
        }

        /// <summary>
        /// When hideAlignment is false, this overload simply forwards to the five-argument
        /// PickFont. Only when it is true does it build its own dialog, adding an InitExtraControls
        /// call that the other overload never makes.
        /// </summary>
        public static RgFont PickFont(Form OwnerForm, Control sender, RgFont initialFont, bool chooseSize, bool enableEffect, bool hideAlignment)
        {
            if (!hideAlignment) return PickFont(OwnerForm, sender, initialFont, chooseSize, enableEffect);

            Properties.FontDialog dlg = new SymeLor.GeoMarketing.Gui.Properties.FontDialog();
            // The font dialog takes its starting font through Init, not through a property set
            // after init as in the other pickers.
            dlg.Init(initialFont);
            dlg.ChooseSize = chooseSize;
            dlg.EnableEffect = enableEffect;
            // The extra controls get AlignmentParams built from false and
            // AlignmentType.StringAlignment, with a second argument of false; this call is the
            // only difference from the five-argument overload.
            dlg.InitExtraControls(new SymeLor.GeoMarketing.Gui.Properties.FontControl.AlignmentParams(false, SymeLor.GeoMarketing.Gui.Properties.FontControl.AlignmentType.StringAlignment), false);
            if (sender != null)
            {
                
                dlg.StartPosition = FormStartPosition.Manual;
                dlg.Location = getLocation(dlg);
            }
            else
            {
                dlg.StartPosition = FormStartPosition.CenterParent;
            }
            GuiManager.Instance.BeforeShowModalDialog();
            if (dlg.ShowDialog(OwnerForm) == DialogResult.OK)
            {
                RgFont font = dlg.SelectedFont;
                dlg.Dispose();
                GuiManager.Instance.AfterShowModalDialog();
                return font;
            }
            dlg.Dispose();
            GuiManager.Instance.AfterShowModalDialog();
            return null;

        }


        /// <summary>
        /// Shows the font dialog with no extra controls and returns the chosen RgFont on OK, or
        /// null on Cancel.
        /// </summary>
        public static RgFont PickFont(Form OwnerForm, Control sender, RgFont initialFont, bool chooseSize, bool enableEffect)
        {
            Properties.FontDialog dlg = new SymeLor.GeoMarketing.Gui.Properties.FontDialog();
            dlg.Init(initialFont);
            dlg.ChooseSize = chooseSize;
            dlg.EnableEffect = enableEffect;
            if (sender != null)
            {

                dlg.StartPosition = FormStartPosition.Manual;
                dlg.Location = getLocation(dlg);
            }
            else
            {
                dlg.StartPosition = FormStartPosition.CenterParent;
            }
            GuiManager.Instance.BeforeShowModalDialog();
            if (dlg.ShowDialog(OwnerForm) == DialogResult.OK)
            {
                RgFont font = dlg.SelectedFont;
                dlg.Dispose();
                GuiManager.Instance.AfterShowModalDialog();
                return font;
            }
            dlg.Dispose();
            GuiManager.Instance.AfterShowModalDialog();
            return null;
        }

        /// <summary>
        /// Shortest font overload; it passes enableEffect as true and so reaches the five-argument
        /// version.
        /// </summary>
        public static RgFont PickFont(Form OwnerForm, Control sender, RgFont initialFont, bool chooseSize)
        {
            return PickFont(OwnerForm, sender, initialFont, chooseSize, true);
        }


        /// <summary>
        /// Places a dialog at the mouse pointer, pulled back when it would run past the right or
        /// bottom edge of the screen that holds the pointer. The screen's Right and Bottom edges are
        /// compared, so a monitor that does not start at 0,0 is measured from its own edges.
        /// Example: on a 1920 wide screen at the origin with
        /// a 400 wide dialog and the mouse at X 1700, X becomes 1920 - 450 = 1470.
        /// </summary>
        private static Point getLocation(Control c)
        {
            // Control.MousePosition is in screen coordinates, and Screen.FromPoint picks the
            // monitor under the pointer, so on several monitors the clamp uses that monitor's
            // bounds.
            Point p = Control.MousePosition;
            Rectangle bounds = Screen.FromPoint(p).Bounds;
            if (p.X + c.Width > bounds.Right)
            {
                p.X = bounds.Right - (c.Width + 50);
            }
            // The vertical pull-back leaves a 75 pixel margin, more than the 50 used for width.
            // Example: on a 1080 tall screen at the origin with a 300 tall dialog and the mouse at
            // Y 900, 900 + 300 passes 1080, so Y becomes 1080 - 375 = 705.
            if (p.Y + c.Height > bounds.Bottom)
            {
                p.Y = bounds.Bottom - (c.Height + 75);
            }

            return p;
        }

        /// <summary>
        /// The page setup form gets initialSize plus -1 and -1 as its other two constructor
        /// arguments. Unlike the other pickers here, this method makes no BeforeShowModalDialog or
        /// AfterShowModalDialog call.
        /// </summary>
        public static Size PickLayoutSize(Form OwnerForm, Control sender, Size initialSize)
        {
            frmPageSetup frm = new frmPageSetup(initialSize, -1,-1);
            if(sender != null)
            {
                frm.StartPosition = FormStartPosition.Manual;
                frm.Location = getLocation(frm);
            }
            else
            {
                frm.StartPosition = FormStartPosition.CenterParent;
            }
            if(frm.ShowDialog(OwnerForm) == DialogResult.OK)
            {
                Size p = frm.SelectedSize;
                frm.Dispose();
                return p;
            }
            frm.Dispose();
            // Size is a struct and cannot be null, so -1,-1 is the Cancel signal; callers must
            // test for it before using the result as a real layout size.
            return new Size(-1,-1);
        }
        


    }
}
