/*
 * Lets the user set the pixel widths of the map and chart images and pick the two chart colours,
 * kept in a shared ReportManager that must be assigned before the step is shown. Showing the step
 * loads the stored sizes and colours into the controls, using defaults for widths that are unset.
 * Leaving the step derives the image heights from the widths and writes the sizes and colours
 * back. Both colour buttons share one click handler, and each button's BackColor holds its colour
 * between showing and leaving.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Gui.Wizard;

namespace SymeLor.GeoMarketing.DistrictApi.ReportWizard
{
    /// <summary>
    /// Step of the district report wizard: the pixel sizes of the map and chart images and the
    /// two chart colours.
    /// </summary>
    internal class ChooseReportLayout : BaseInteriorStep
    {
        private ReportManager _ReportManager;
        private NumericUpDown nudLayoutWidth = new NumericUpDown();
        private NumericUpDown nudDiagramWidth = new NumericUpDown();
        private Button btnForeColor = new Button();
        private Button btnBackColor = new Button();
        private Label lblLayoutWidth = new Label();
        private Label lblDiagramWidth = new Label();

        public ReportManager ReportManager
        {
            get { return _ReportManager; }
            set { _ReportManager = value; }
        }

        public ChooseReportLayout()
        {
            StepTitle = DistrictManager.StringTable.Get("ChooseReportLayoutStepTitle");
            StepDescription = DistrictManager.StringTable.Get("ChooseReportLayoutStepDescription");
            lblLayoutWidth.Text = DistrictManager.StringTable.Get("ReportLayoutMapWidth");
            lblDiagramWidth.Text = DistrictManager.StringTable.Get("ReportLayoutDiagramWidth");
            btnForeColor.Text = DistrictManager.StringTable.Get("ReportLayoutForeColor");
            btnBackColor.Text = DistrictManager.StringTable.Get("ReportLayoutBackColor");
            // Both widths are limited to 100–4000 pixels; the show handler clamps stored values
            // into this range.
            nudLayoutWidth.Minimum = nudDiagramWidth.Minimum = 100;
            nudLayoutWidth.Maximum = nudDiagramWidth.Maximum = 4000;
            lblLayoutWidth.SetBounds(20, 60, 200, 20);
            nudLayoutWidth.SetBounds(230, 60, 80, 20);
            lblDiagramWidth.SetBounds(20, 90, 200, 20);
            nudDiagramWidth.SetBounds(230, 90, 80, 20);
            btnForeColor.SetBounds(20, 125, 140, 24);
            btnBackColor.SetBounds(170, 125, 140, 24);
            btnForeColor.Click += new EventHandler(btnColor_Click);
            btnBackColor.Click += new EventHandler(btnColor_Click);
            Controls.AddRange(new Control[] { lblLayoutWidth, nudLayoutWidth, lblDiagramWidth, nudDiagramWidth, btnForeColor, btnBackColor });
            ShowStep += new ShowStepEventHandler(ChooseReportLayout_ShowStep);
            ValidateStep += new CancelEventHandler(ChooseReportLayout_ValidateStep);
        }

        private void ChooseReportLayout_ShowStep(object sender, ShowStepEventArgs e)
        {
            try
            {
                // A stored width of 0 counts as unset and becomes 800. The result is clamped
                // because NumericUpDown.Value throws outside Minimum..Maximum; e.g. a stored 5000
                // shows as 4000, and 50 shows as 100.
                nudLayoutWidth.Value = Math.Max(nudLayoutWidth.Minimum, Math.Min(nudLayoutWidth.Maximum, _ReportManager.LayoutPixelSize.Width == 0 ? 800 : _ReportManager.LayoutPixelSize.Width));
                // Same as the map width, with 600 as the default.
                nudDiagramWidth.Value = Math.Max(nudDiagramWidth.Minimum, Math.Min(nudDiagramWidth.Maximum, _ReportManager.DiagramPixelSize.Width == 0 ? 600 : _ReportManager.DiagramPixelSize.Width));
                // The button face shows the colour and also stores it until validation reads it
                // back.
                btnForeColor.BackColor = _ReportManager.ForeColor;
                btnBackColor.BackColor = _ReportManager.BackColor;
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// The map keeps the proportions of the start layout; the charts are half as high as wide.
        /// </summary>
        private void ChooseReportLayout_ValidateStep(object sender, CancelEventArgs e)
        {
            try
            {
                int width = (int)nudLayoutWidth.Value;
                Size layout = _ReportManager.StartLayout.Size;
                // The height follows the start layout's aspect ratio; e.g. width 800 with a 1000 ×
                // 750 layout gives 800 * 750 / 1000 = 600. The long product avoids int overflow,
                // and Math.Max keeps a zero-width layout from dividing by zero.
                _ReportManager.LayoutPixelSize = new Size(width, (int)((long)width * layout.Height / Math.Max(1, layout.Width)));
                width = (int)nudDiagramWidth.Value;
                // Integer division, so a width of 600 gives a height of 300, and 601 also gives
                // 300.
                _ReportManager.DiagramPixelSize = new Size(width, width / 2);
                // Owner charts get the same size as the chart of all owners.
                _ReportManager.OwnerDiagramPixelSize = new Size(width, width / 2);
                _ReportManager.ForeColor = btnForeColor.BackColor;
                _ReportManager.BackColor = btnBackColor.BackColor;
            }
            catch (Exception ex)
            {
                e.Cancel = true;
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Shared by both colour buttons; sender tells which button's colour is edited.
        /// </summary>
        private void btnColor_Click(object sender, EventArgs e)
        {
            try
            {
                using (ColorDialog dlg = new ColorDialog())
                {
                    // The dialog opens on the current colour; closing it any way but OK leaves the
                    // button unchanged.
                    dlg.Color = ((Button)sender).BackColor;
                    if (dlg.ShowDialog(this) == DialogResult.OK)
                        ((Button)sender).BackColor = dlg.Color;
                }
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }
    }
}
