/*
 * Edits the legend title, subtitle and per-series captions of one chart, selected by index, within
 * an owner's chart presentation description. init stores the owner, map layer and chart index and
 * fills the two text boxes, the checkbox and a one-column grid; reInit fills them again from the
 * description. While the default-text checkbox is checked, the editors are locked and disabled and
 * captions come from the map layer or its default legend texts. When it is unchecked, edits are
 * written back into the description and LegendChanged is raised. Filling is bracketed by
 * DeactivateListeners and ActivateListeners so that changes made by code are not handled as user
 * edits.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Infragistics.Win.Misc;
using Infragistics.Win.UltraWinTabControl;
using System.ComponentModel;
using SymeLor.GeoMarketing.Api;
using FarPoint.Win.Spread;
using Infragistics.Win;
using System.Drawing;
using Infragistics.Win.UltraWinTree;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
    /// <summary>
    /// One grid row per legend caption of the active chart, in a single column whose width follows
    /// the control's size.
    /// </summary>
    internal class ChartLegendControl : UserControl
    {
        private FarPoint.Win.Spread.FpSpread fpSpread1;
        private FarPoint.Win.Spread.SheetView fpSpread1_Sheet1;
        private System.Windows.Forms.TextBox tbTitle;
        private System.Windows.Forms.TextBox tbSubTitle;
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.CheckBox ckbUseDefaultText;
        private System.Windows.Forms.ToolTip toolTip1;
        /// <summary>
        /// Supplies the presentation description that every fill reads and every edit handler
        /// writes.
        /// </summary>
        private IChartPresentationOwner _MyOwner;
        /// <summary>
        /// Index into ChartDescriptions. initDialog and reInit check it against the array length,
        /// but the edit handlers and FillWithStandardTexts index with it directly, so it must be in
        /// range before the user can edit.
        /// </summary>
        private int _ActivePart;
        /// <summary>
        /// May be null. initDialog then shows empty captions in default mode.
        /// </summary>
        private SymeLor.GeoMarketing.Api.MapLayer _MapLayer;
        /// <summary>
        /// Tracks whether a grid cell is being edited, because Focused on the text boxes does not
        /// cover the grid.
        /// </summary>
        private bool _isInEditMode = false;
        
        /// <summary>
        /// neuer Konstruktor für dieses Control
        /// </summary>
        public ChartLegendControl()
        {
            // Runs before resizeColumn, which needs fpSpread1 and its sheet to exist.
            InitializeComponent();
            this.resizeColumn();

            // F2 startet den Bearbeitungsmodus der Zellen, F3 ist ohne Funktion
            FarPoint.Win.Spread.InputMap im = this.fpSpread1.GetInputMap(InputMapMode.WhenAncestorOfFocused);
            // The map applies while focus is on the grid or one of its children, so F2 opens the
            // current cell for editing.
            FarPoint.Win.Spread.Keystroke key1 = new FarPoint.Win.Spread.Keystroke(Keys.F2, Keys.None, false);
            FarPoint.Win.Spread.Keystroke key2 = new FarPoint.Win.Spread.Keystroke(Keys.F3, Keys.None, false);
            im.Put(key1, FarPoint.Win.Spread.SpreadActions.StartEditing);
            im.Put(key2, FarPoint.Win.Spread.SpreadActions.None);

            // The column width depends on the control's final size, which may change after showing
            // and on every resize.
            this.VisibleChanged += new EventHandler(ChartLegendControl_VisibleChanged);
            this.SizeChanged += new EventHandler(handle_ChartLegendControl_SizeChanged);

            // These two handlers keep _isInEditMode current for HasAnyTextboxFocus.
            this.fpSpread1.EditModeOn += new EventHandler(handle_fpSpread1_EditModeOn);
            this.fpSpread1.EditModeOff += new EventHandler(handle_fpSpread1_EditModeOff);

        }

        void handle_fpSpread1_EditModeOn(object sender, EventArgs e)
        {
            _isInEditMode = true;
        }
        void handle_fpSpread1_EditModeOff(object sender, EventArgs e)
        {
            _isInEditMode = false;
        }

        void handle_ChartLegendControl_SizeChanged(object sender, EventArgs e)
        {
            resizeColumn();
        }

        /// <summary>
        /// triggert das Verändern der Größe der Spalte nach dem Anzeigen einer PP
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChartLegendControl_VisibleChanged(object sender, EventArgs e)
        {
            resizeColumn();
        }

        #region public properties
        /// <summary>
        /// gibt zurück ob die Legende etwas enthält wenn sie angezeigt wird
        /// </summary>
        public bool ShowLegend
        {
            get { return false; }
        }
        #endregion

        /// <summary>
        /// Initialisierungsfunktion
        /// </summary>
        public void init(IChartPresentationOwner owner, SymeLor.GeoMarketing.Api.MapLayer mapLayer, int activePart)
        {
            // Fields are set first because initDialog reads all three.
            _MyOwner = owner;
            _MapLayer = mapLayer;
            _ActivePart = activePart;
            initDialog();
        }

        public bool HasAnyTextboxFocus()
        {
            // True while either text box has focus or a grid cell is in edit mode.
            return tbTitle.Focused || tbSubTitle.Focused || _isInEditMode;
        }

        

        /// <summary>
        /// Methode zum Anzeigen aller Daten
        /// </summary>
        private void initDialog()
        {
            fpSpread1.SetCursor(CursorType.Normal, System.Windows.Forms.Cursors.Default);
            // If the active index is out of range, nothing is filled and the listeners are left as
            // they were.
            if (_MyOwner.PresentationDescription.ChartDescriptions.Length > _ActivePart)
            {
                // Detaching first stops the text, checkbox and cell assignments below from running
                // the handlers that write back into the description and raise LegendChanged.
                this.DeactivateListeners();
                ChartPresentationDescription lCfg = _MyOwner.PresentationDescription;


                tbTitle.Text = lCfg.LegendTitle;
                tbSubTitle.Text = lCfg.LegendSubtitle;
                ckbUseDefaultText.Checked = lCfg.UseDefaultLegendItemStrings;
                // In default mode the caption column is locked, the text boxes are disabled and
                // the whole grid is disabled too.
                if (ckbUseDefaultText.Checked)
                {
                    fpSpread1_Sheet1.Columns[0].Locked = true;
                    tbTitle.Enabled = false;
                    tbSubTitle.Enabled = false;
                    fpSpread1.Enabled = false;
                }
                else
                {
                    fpSpread1_Sheet1.Columns[0].Locked = false;
                    tbTitle.Enabled = true;
                    tbSubTitle.Enabled = true;
                    fpSpread1.Enabled = true;
                }

                // Spreadsheet löschen
                fpSpread1_Sheet1.RowCount = lCfg.ChartDescriptions[_ActivePart].LegendColumnCaptions.Length;
                for (int i = 0; i < lCfg.ChartDescriptions[_ActivePart].LegendColumnCaptions.Length; i++)
                {
                    // In default mode a row shows the map layer's name for the column keyed by
                    // ColumnKeys[i]. A row with no matching key, no layer, or no such column stays
                    // empty. For example, 3 captions with 2 keys leave row 2 empty.
                    if (lCfg.UseDefaultLegendItemStrings)
                    {
                        if (i < lCfg.ChartDescriptions[_ActivePart].ColumnKeys.Length)
                        {
                            if (_MapLayer != null && _MapLayer.Layer.Columns.Exist(lCfg.ChartDescriptions[_ActivePart].ColumnKeys[i]))
                            {
                                fpSpread1_Sheet1.Cells[i, 0].Value = _MapLayer.Layer.Columns[lCfg.ChartDescriptions[_ActivePart].ColumnKeys[i]].Name;
                            }
                            else
                            {
                                fpSpread1_Sheet1.Cells[i, 0].Value = "";
                            }
                        }
                        else
                        {
                            fpSpread1_Sheet1.Cells[i, 0].Value = "";
                        }

                    }
                    else
                    {
                        fpSpread1_Sheet1.Cells[i, 0].Value = lCfg.ChartDescriptions[_ActivePart].LegendColumnCaptions[i];
                    }

                }
                // Reattached only inside the guarded branch, which pairs with the detach above.
                this.ActivateListeners();
            }
        }

        private void ActivateListeners()
        {
            fpSpread1_Sheet1.CellChanged +=
                new FarPoint.Win.Spread.SheetViewEventHandler(fpSpread1_Sheet1_CellChanged);
            tbTitle.TextChanged += new EventHandler(tbTitle_TextChanged);
            tbSubTitle.TextChanged += new EventHandler(tbSubTitle_TextChanged);
            ckbUseDefaultText.CheckedChanged += new EventHandler(ckbUseDefaultText_CheckedChanged);
        }

        private void DeactivateListeners()
        {
            fpSpread1_Sheet1.CellChanged -=
                new FarPoint.Win.Spread.SheetViewEventHandler(fpSpread1_Sheet1_CellChanged);
            tbTitle.TextChanged -= new EventHandler(tbTitle_TextChanged);
            tbSubTitle.TextChanged -= new EventHandler(tbSubTitle_TextChanged);
            ckbUseDefaultText.CheckedChanged -= new EventHandler(ckbUseDefaultText_CheckedChanged);
        }

        public void reInit(bool showLegend)
        {
            // Detached for the whole method, including the checkbox assignment, so CheckedChanged
            // does not fetch default texts again.
            this.DeactivateListeners();
           
            ckbUseDefaultText.Checked = _MyOwner.PresentationDescription.UseDefaultLegendItemStrings;
            if (_MyOwner.PresentationDescription.ChartDescriptions.Length > _ActivePart)
            {
                ChartPresentationDescription lCfg = _MyOwner.PresentationDescription;
                tbTitle.Text = lCfg.LegendTitle;
                tbSubTitle.Text = lCfg.LegendSubtitle;
                // Spreadsheet löschen
                fpSpread1_Sheet1.RowCount = lCfg.ChartDescriptions[_ActivePart].LegendColumnCaptions.Length;
                for (int i = 0; i < lCfg.ChartDescriptions[_ActivePart].LegendColumnCaptions.Length; i++)
                {
                    fpSpread1_Sheet1.Cells[i, 0].Value = lCfg.ChartDescriptions[_ActivePart].LegendColumnCaptions[i];
                }
            }

            // Only the column lock and the text boxes are switched here. The grid's Enabled state
            // keeps whatever value it had.
            if (ckbUseDefaultText.Checked)
            {
                fpSpread1_Sheet1.Columns[0].Locked = true;
                tbTitle.Enabled = false;
                tbSubTitle.Enabled = false;
            }
            else
            {
                fpSpread1_Sheet1.Columns[0].Locked = false;
                tbTitle.Enabled = true;
                tbSubTitle.Enabled = true;
            }
            this.ActivateListeners();
        }
        /// <summary>
        /// Löschen aller Benutzte resourcen.
        /// </summary>
        /// <param name="disposing">true wenn nicht verwaltete resourcen gelöscht werden sollen; false wenn nur globale resourcen gelöscht werden sollen.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SymeLor.GeoMarketing.Gui.Presentations.ChartLegendControl));
            FarPoint.Win.Spread.TipAppearance tipAppearance1 = new FarPoint.Win.Spread.TipAppearance();
            this.fpSpread1 = new FarPoint.Win.Spread.FpSpread();
            this.fpSpread1_Sheet1 = new FarPoint.Win.Spread.SheetView();
            this.tbTitle = new System.Windows.Forms.TextBox();
            this.tbSubTitle = new System.Windows.Forms.TextBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.ckbUseDefaultText = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).BeginInit();
            this.SuspendLayout();
            // 
            // fpSpread1
            // 
            this.fpSpread1.About = "2.0.7.0";
            this.fpSpread1.AccessibleDescription = GuiStrings.CategoryControlCategoryFormat;
            resources.ApplyResources(this.fpSpread1, "fpSpread1");
            this.fpSpread1.ColumnSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.Never;
            this.fpSpread1.HorizontalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.Always;
            this.fpSpread1.Name = "fpSpread1";
            this.fpSpread1.RowSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.Never;
            this.fpSpread1.Sheets.AddRange(new FarPoint.Win.Spread.SheetView[] {
            this.fpSpread1_Sheet1});
            tipAppearance1.BackColor = System.Drawing.SystemColors.Info;
            tipAppearance1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            tipAppearance1.ForeColor = System.Drawing.SystemColors.InfoText;
            this.fpSpread1.TextTipAppearance = tipAppearance1;
            this.fpSpread1.TextTipPolicy = FarPoint.Win.Spread.TextTipPolicy.Floating;
            this.toolTip1.SetToolTip(this.fpSpread1, resources.GetString("fpSpread1.ToolTip"));
            this.fpSpread1.VerticalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.AsNeeded;
            // 
            // fpSpread1_Sheet1
            // 
            this.fpSpread1_Sheet1.Reset();
            this.fpSpread1_Sheet1.SheetName = "Sheet1";
            // Formulas and custom names must be loaded with R1C1 reference style
            this.fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.R1C1;
            this.fpSpread1_Sheet1.ColumnCount = 1;
            this.fpSpread1_Sheet1.ColumnHeader.RowCount = 0;
            this.fpSpread1_Sheet1.RowCount = 0;
            this.fpSpread1_Sheet1.RowHeader.ColumnCount = 0;
            this.fpSpread1_Sheet1.AlternatingRows.Get(1).BackColor = System.Drawing.Color.White;
            this.fpSpread1_Sheet1.HorizontalGridLine = new FarPoint.Win.Spread.GridLine(FarPoint.Win.Spread.GridLineType.None);
            this.fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.A1;
            // 
            // tbTitle
            // 
            resources.ApplyResources(this.tbTitle, "tbTitle");
            this.tbTitle.BackColor = System.Drawing.Color.White;
            this.tbTitle.Name = "tbTitle";
            this.toolTip1.SetToolTip(this.tbTitle, resources.GetString("tbTitle.ToolTip"));
            // 
            // tbSubTitle
            // 
            resources.ApplyResources(this.tbSubTitle, "tbSubTitle");
            this.tbSubTitle.BackColor = System.Drawing.Color.White;
            this.tbSubTitle.Name = "tbSubTitle";
            this.toolTip1.SetToolTip(this.tbSubTitle, resources.GetString("tbSubTitle.ToolTip"));
            // 
            // ckbUseDefaultText
            // 
            resources.ApplyResources(this.ckbUseDefaultText, "ckbUseDefaultText");
            this.ckbUseDefaultText.Checked = true;
            this.ckbUseDefaultText.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckbUseDefaultText.Name = "ckbUseDefaultText";
            // 
            // ChartLegendControl
            // 
            this.Controls.Add(this.tbSubTitle);
            this.Controls.Add(this.tbTitle);
            this.Controls.Add(this.ckbUseDefaultText);
            this.Controls.Add(this.fpSpread1);
            this.Name = "ChartLegendControl";
            resources.ApplyResources(this, "$this");
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private void resizeColumn()
        {
            // A width of -1 is replaced by the system's vertical scroll bar width.
            int vSBW = this.fpSpread1.VerticalScrollBarWidth;
            if (vSBW == -1)
            {
                vSBW = SystemInformation.VerticalScrollBarWidth;
            }
            int width1 = this.fpSpread1.Width;
            // Subtracts the 3D border on both sides. For example, a grid 200 wide with a border of
            // 2 leaves 196.
            width1 -= 2 * SystemInformation.Border3DSize.Width;
            // More than five rows is treated as the point where the vertical scroll bar takes
            // space. With six rows and a bar of 17, the 196 becomes 179.
            if (this.fpSpread1_Sheet1.RowCount > 5)
            {
                width1 -= vSBW;
            }
            // Sets the width of the last column, which is the only one since ColumnCount is 1.
            this.fpSpread1.ActiveSheet.Columns[this.fpSpread1.ActiveSheet.ColumnCount - 1].Width = width1;
        }

        /// <summary>
        /// gibt die Mausposition zurück, an der das Tooltip angezeigt werden soll
        /// 
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        private System.Drawing.Point getLocation(Control c)
        {

            // Starts at the mouse position and pulls the point back so that c fits on the screen
            // holding this control.
            System.Drawing.Point P = Control.MousePosition;
            if ((P.X + c.Width) > Screen.FromControl(this).Bounds.Right)
            {
                Rectangle b = Screen.FromControl(this).Bounds;
                // For example, with the mouse at x 1800, c 300 wide and the screen's right edge at
                // 1920, 2100 exceeds 1920, so X becomes 1920 - 350 = 1570.
                P.X = b.Right - (c.Width + 50);
            }
            if ((P.Y + c.Height) > Screen.FromControl(this).Bounds.Bottom)
            {
                // Same rule vertically, with a 75 pixel margin instead of 50.
                P.Y = Screen.FromControl(this).Bounds.Bottom - (c.Height + 75);
            }

            return P;
        }

        #endregion

        private void ckbUseDefaultText_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                ChartPresentationDescription lCfg = _MyOwner.PresentationDescription;
                // The flag is stored before default texts are requested, so GetDefaultLegendTexts
                // receives a description that already has it set.
                lCfg.UseDefaultLegendItemStrings = ckbUseDefaultText.Checked;

                if (ckbUseDefaultText.Checked)
                {
                    try
                    {
                        // If the layer throws RegioApplicationException, lCfg keeps the flag but
                        // no new texts, and the method continues.
                        lCfg = _MapLayer.Presentations.Charts.GetDefaultLegendTexts(lCfg);
                    }
                    catch (GeoMarketing.Api.RegioApplicationException)
                    {
                    }
                    fpSpread1_Sheet1.Columns[0].Locked = true;
                    tbTitle.Enabled = false;
                    tbSubTitle.Enabled = false;
                    fpSpread1.Enabled = false;
                }
                else
                {
                    fpSpread1_Sheet1.Columns[0].Locked = false;
                    tbTitle.Enabled = true;
                    tbSubTitle.Enabled = true;
                    fpSpread1.Enabled = true;
                }


                // The description is assigned back before FillWithStandardTexts, which reads the
                // captions and titles from the owner.
                _MyOwner.PresentationDescription = lCfg;
                // The listeners stay attached here, so text box changes made by the refill also go
                // through their TextChanged handlers.
                FillWithStandardTexts();
                FireLegendChanged();
            }
            catch (Exception eErr)
            {
                GuiTools.HandleUnexpectedException(this, eErr);
            }
        }
        /// <summary>
        /// füllt Titel, Untertitel und Legendentexte aus der aktuellen Konfiguration
        /// </summary>
        private void FillWithStandardTexts()
        {
            tbSubTitle.Text = _MyOwner.PresentationDescription.LegendSubtitle;
            tbTitle.Text = _MyOwner.PresentationDescription.LegendTitle;
            // The row count is not changed here. The loop relies on rows created by initDialog or
            // reInit for a caption array of the same length.
            for (int i = 0; i < _MyOwner.PresentationDescription.ChartDescriptions[_ActivePart].LegendColumnCaptions.Length; i++)
            {
                fpSpread1_Sheet1.Cells[i, 0].Value = _MyOwner.PresentationDescription.ChartDescriptions[_ActivePart].LegendColumnCaptions[i];
            }
            FireLegendChanged();
        }

        #region public event handling
        /// <summary>
        /// der Ereignis wird gefeuert wenn etwas in der Legende verändert wird
        /// </summary>
        public event EventHandler LegendChanged;

        private void FireLegendChanged()
        {
            if (LegendChanged != null)
            {
                // Raised with null event arguments, so subscribers must not read e.
                LegendChanged(this, null);
            }
        }

        #endregion


        private void tbTitle_TextChanged(object sender, EventArgs e)
        {
            try
            {
                ChartPresentationDescription lCfg = _MyOwner.PresentationDescription;
                // Each keystroke writes the title into the description and assigns it back to the
                // owner before LegendChanged is raised.
                lCfg.LegendTitle = tbTitle.Text;
                _MyOwner.PresentationDescription = lCfg;
                FireLegendChanged();
            }
            catch (Exception eErr)
            {
                GuiTools.HandleUnexpectedException(this, eErr);
            }
        }

        private void tbSubTitle_TextChanged(object sender, EventArgs e)
        {
            try
            {
                ChartPresentationDescription lCfg = _MyOwner.PresentationDescription;
                // Same pattern as the title handler, applied to the subtitle.
                lCfg.LegendSubtitle = tbSubTitle.Text;
                _MyOwner.PresentationDescription = lCfg;
                FireLegendChanged();
            }
            catch (Exception eErr)
            {
                GuiTools.HandleUnexpectedException(this, eErr);
            }
        }

        /// <summary>
        /// der Ereignis wird von der Anwendung gefeuert wenn eine Spreadsheet-Text veränder wird
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void fpSpread1_Sheet1_CellChanged(object sender, FarPoint.Win.Spread.SheetViewEventArgs e)
        {
            try
            {
                // In default mode cell changes are ignored, so the grid cannot overwrite captions
                // supplied by the layer.
                if (!ckbUseDefaultText.Checked)
                {
                    // e.Row maps directly to a caption index because the row count was set from
                    // the caption array's length.
                    if (fpSpread1_Sheet1.Cells[e.Row, 0].Value != null)
                    {
                        // Writes into the caption array in place. Unlike the title handlers, it
                        // does not reassign PresentationDescription.
                        _MyOwner.PresentationDescription.ChartDescriptions[_ActivePart].LegendColumnCaptions[e.Row] = fpSpread1_Sheet1.Cells[e.Row, 0].Value.ToString();
                    }
                    else
                    {
                        // A cleared cell is stored as an empty string, so this handler never
                        // writes null into the captions.
                        _MyOwner.PresentationDescription.ChartDescriptions[_ActivePart].LegendColumnCaptions[e.Row] = "";
                    }
                    FireLegendChanged();
                }
            }
            catch (Exception eErr)
            {
                // Any exception, including an out-of-range index, goes to the shared handler
                // instead of escaping the grid event.
                GuiTools.HandleUnexpectedException(this, eErr);
            }
        }

    }
}
