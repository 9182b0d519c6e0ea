/*
 * Provides the settings panel for a grid presentation. Init reads the layer type and the grid
 * extent in km from a map layer, shows only the calculation methods that suit that type, and fills
 * the inputs either from an existing description or from defaults. While the user edits, the
 * change handlers keep the cell size hint, the slider percentages and the method description
 * current. GetParametersToDescription then copies the current choices back into the same
 * description. The handlers read _layerType and _GridSizeKm, so Init has to set those fields
 * before it changes any control.
 */
using System;
using System.Linq;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.RegioControls;
using System.Drawing;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
    using LayerType = SymeLor.GeoMarketing.Api.LayerType;
    /// <summary>
    /// Edits a GridPresentationDescription. Init fills the controls from it, and
    /// GetParametersToDescription writes the user's choices back into it.
    /// </summary>
    internal class GridSettingsControl : UserControl
    {
        private System.ComponentModel.IContainer components;
        private RadioButton rbSpline;
        private RadioButton rbPetrovskii;
        private Label lblCalcDescription;
        private Label lblCellSizeKm;
        private Label label5;
        private Label lblSmoothing;
        private Label lblHeight;
        /// <summary>
        /// Both sliders run from 0 to 100, as set in InitializeComponent, and their labels show the
        /// raw value as a percentage.
        /// </summary>
        private SliderControl scSmoothing;
        private SliderControl scHeight;
        private Label label3;
        private Label label4;
        private CheckBox ckbDrawLines;
        private NumericUpDown nudCellsHorizontal;
        private NumericUpDown nudCellsVertical;
        private Label label2;
        private Label label1;
        private CheckBox ckbDrawEmptyCells;
        private RadioButton rbHauptwert;
        private RadioButton rbFluss;
        private RadioButton rbÜberschneidung;

        /// <summary>
        /// No valid layer type until Init runs. While it holds this value, updateInfo leaves the
        /// description text unchanged for the proportional-sum mode.
        /// </summary>
        private LayerType _layerType = (LayerType)(-1);
        /// <summary>
        /// Used for the cell size hint until Init reads the real extent from the map layer's grid.
        /// </summary>
        private SizeF _GridSizeKm = new SizeF(100f, 100f);

        // Constructor

        public GridSettingsControl()
        {
            // The handlers are attached only after this call, so the values the designer code
            // assigns (such as 100 cells per spinner) do not run SetGridSizeText or updateInfo.
            InitializeComponent();

            // Add event handlers

            scHeight.ValueChanged += new SliderControl.ValueChangedEventHandler(handle_HeightSlider_ValueChanged);
            // The sliders only refresh their percentage labels. Their values are read again in
            // GetParametersToDescription.
            scSmoothing.ValueChanged += new SliderControl.ValueChangedEventHandler(handle_SmoothingSlider_ValueChanged);

            // Make sure gui is updated on method radio button click
            rbPetrovskii.CheckedChanged += new EventHandler(handle_MethodOption_CheckedChanged);
            rbHauptwert.CheckedChanged += new EventHandler(handle_MethodOption_CheckedChanged);
            rbÜberschneidung.CheckedChanged += new EventHandler(handle_MethodOption_CheckedChanged);
            rbFluss.CheckedChanged += new EventHandler(handle_MethodOption_CheckedChanged);

            // Provide hint of resulting cell size in tooltip:
            nudCellsHorizontal.ValueChanged += new EventHandler(handle_nudCells_ValueChanged);
            // Both spinners share one handler because the hint depends on both of them.
            nudCellsVertical.ValueChanged += new EventHandler(handle_nudCells_ValueChanged);
        }

        // Public interface

        public void Init(ref GridPresentationDescription description, MapLayer mapLayer)
        {
            // Both fields must be set before any control value changes below. The change handlers
            // call SetGridSizeText and updateInfo, and those read these fields.
            _layerType = mapLayer.Layer.Type;
            // The width and height of this extent are divided separately by the horizontal and
            // vertical cell counts in SetGridSizeText.
            _GridSizeKm = mapLayer.Presentations.Grid.GetGridSizeKm();

            // User selectable options depend on layer type
            switch (_layerType)
            {
                // Point layers start with proportional sum checked. Circle buffer is offered as an
                // alternative.
                case LayerType.Point:
                    rbHauptwert.Visible = false;
                    rbÜberschneidung.Visible = true;
                    // Checking this button runs handle_MethodOption_CheckedChanged and so
                    // updateInfo, which works here because _layerType is already set.
                    rbPetrovskii.Checked = true;
                    rbFluss.Visible = false;
                    // Spline is offered only for up to 1000 objects. Keep this limit in step with
                    // the check in the CalcMode switch below.
                    if (mapLayer.Layer.ObjectCount <= 1000)
                    {
                        rbSpline.Visible = true;
                    }
                    else
                    {
                        rbSpline.Visible = false;
                    }
                    break;

                // Line layers start with the flow mode (AddUpOverlapping) checked.
                case LayerType.Line:
                    rbHauptwert.Visible = false;
                    rbÜberschneidung.Visible = false;
                    rbFluss.Visible = true;
                    rbFluss.Checked = true;
                    rbSpline.Visible = false;
                    break;

                // Area layers start with the value-at-center mode checked.
                case LayerType.Area:
                    rbHauptwert.Visible = true;
                    rbHauptwert.Checked = true;
                    rbÜberschneidung.Visible = false;
                    rbFluss.Visible = false;
                    rbSpline.Visible = false;
                    break;

                // For any other layer type the controls stay as they are, and neither defaults nor
                // info text are applied.
                default:
                    // Returning here skips reading the description and both the hint and info
                    // refreshes below.
                    return;
            }


            // A description with Ranges already set is being edited. Without them it is new and
            // gets defaults.
            if (description.Ranges != null)
            {
                // On change of presentation
                nudCellsHorizontal.Value = description.GridSize.Width;
                // NumericUpDown throws when a value outside its Minimum..Maximum is assigned, so a
                // stored size outside 10..1000 cells fails at this point.
                nudCellsVertical.Value = description.GridSize.Height;
                ckbDrawLines.Checked = description.DrawOutlines;
                ckbDrawEmptyCells.Checked = description.DrawEmptyCells;

                // The button for the stored mode is checked whether or not the switch above made
                // it visible for this layer type.
                switch (description.CalcMode)
                {
                    case GridCalcMode.AddUpOverlapping:
                        rbFluss.Checked = true;
                        break;

                    case GridCalcMode.CircleBuffer:
                        rbÜberschneidung.Checked = true;
                        break;

                    case GridCalcMode.ProportionalSum:
                        rbPetrovskii.Checked = true;
                        break;

                    case GridCalcMode.ValueAtCenter:
                        rbHauptwert.Checked = true;
                        break;

                    case GridCalcMode.ThinPlateSpline:
                        // This uses the same 1000 object limit as the Point case. Above it
                        // rbSpline is hidden, so proportional sum is shown instead.
                        if (mapLayer.Layer.ObjectCount <= 1000)
                        {
                            rbSpline.Checked = true;
                        }
                        else
                        {
                            // Spline might not be available for too large layers
                            rbPetrovskii.Checked = true;
                        }
                        break;
                }

                // The cast drops any fraction. The sliders are set up for 0..100.
                scHeight.Value = (int)description.Height;
                scSmoothing.Value = (int)description.Smoothing;
            }
            else
            {
                // New initialisation, preset sensible defaults
                nudCellsHorizontal.Value = 250;
                // 250 lies within the spinner range of 10..1000 and is a multiple of its increment
                // of 10.
                nudCellsVertical.Value = 250;
                ckbDrawLines.Checked = false;
                ckbDrawEmptyCells.Checked = true;
                // For point and area layers this assigns false, which leaves the button checked in
                // the switch above as the selection.
                rbFluss.Checked = _layerType == LayerType.Line;
                // 10 means 10 % on the 0..100 sliders.
                scHeight.Value = 10;
                scSmoothing.Value = 10;
            }

            // ValueChanged does not fire when a value is set to what it already was, so the hint
            // is refreshed here explicitly.
            SetGridSizeText();

            // Likewise CheckedChanged does not fire if the default button was already checked, so
            // the description text is set here.
            updateInfo();
        }

        /// <summary>
        /// Example: an extent of 100 x 100 km with 300 x 250 cells gives 100/300 rounded to 0.333
        /// and 100/250 = 0.4, shown as "0.333 x 0.4 km". The spinners never go below 10, so the
        /// divisor is never zero.
        /// </summary>
        private void SetGridSizeText()
        {
            // Compute cell size from user settings
            double w = Math.Round(_GridSizeKm.Width / (float)nudCellsHorizontal.Value, 3);
            double h = Math.Round(_GridSizeKm.Height / (float)nudCellsVertical.Value, 3);

            // The doubles are converted with the current culture, so the decimal separator can be
            // a comma.
            lblCellSizeKm.Text = w + " x " + h + " km";
        }

        /// <summary>
        /// Only one radio button in the same container can be checked at a time. If none is
        /// checked, Center is used.
        /// </summary>
        public void GetParametersToDescription(ref GridPresentationDescription description)
        {
            // The order of these checks decides the result if more than one button reports
            // Checked, for example when buttons sit in different containers.
            if (rbHauptwert.Checked)
            {
                description.CalcMode = GridCalcMode.ValueAtCenter;
            }
            else if (rbPetrovskii.Checked)
            {
                description.CalcMode = GridCalcMode.ProportionalSum;
            }
            else if (rbFluss.Checked)
            {
                description.CalcMode = GridCalcMode.AddUpOverlapping;
            }
            else if (rbÜberschneidung.Checked)
            {
                description.CalcMode = GridCalcMode.CircleBuffer;
            }
            else if (rbSpline.Checked)
            {
                description.CalcMode = GridCalcMode.ThinPlateSpline;
            }
            else
            {
                // Else we have a problem
                description.CalcMode = GridCalcMode.ProportionalSum;
            }

            // The spinners have no decimal places, so the decimal to int cast loses nothing.
            description.GridSize = new Size((int)nudCellsHorizontal.Value, (int)nudCellsVertical.Value);
            // The description takes the cell counts, flags and slider values as they stand on
            // screen, including values left untouched since Init.
            description.DrawEmptyCells = ckbDrawEmptyCells.Checked;
            description.DrawOutlines = ckbDrawLines.Checked;
            // The sliders give whole numbers from 0 to 100, so a round trip through Init and this
            // method keeps whole percentages only.
            description.Height = scHeight.Value;
            description.Smoothing = scSmoothing.Value;
        }

        // Internals

        private void updateInfo()
        {
            // Throws when no method button is checked. It must therefore not run before Init has
            // checked one.
            if (rbHauptwert.Checked)
            {
                // Each text is looked up by key in GuiManager.StringTable, one key for each
                // method.
                lblCalcDescription.Text = GuiManager.StringTable.Get("GridCalcModeValueAtCenter");
            }
            else if (rbPetrovskii.Checked)
            {
                // Proportional sum has separate texts for point, line and area layers.
                if (_layerType == LayerType.Point)
                {
                    lblCalcDescription.Text = GuiManager.StringTable.Get("GridCalcModeProportionalSumPoint");
                }
                else if (_layerType == LayerType.Line)
                {
                    lblCalcDescription.Text = GuiManager.StringTable.Get("GridCalcModeProportionalSumLine");
                }
                else if (_layerType == LayerType.Area)
                {
                    lblCalcDescription.Text = GuiManager.StringTable.Get("GridCalcModeProportionalSumPolygon");
                }
            }
            else if (rbFluss.Checked)
            {
                lblCalcDescription.Text = GuiManager.StringTable.Get("GridCalcModeAddUpOverlapping");
            }
            else if (rbÜberschneidung.Checked)
            {
                lblCalcDescription.Text = GuiManager.StringTable.Get("GridCalcModeCircleBuffer");
            }
            else if (rbSpline.Checked)
            {
                lblCalcDescription.Text = GuiManager.StringTable.Get("GridCalcModeSpline");
            }
            else
            {
                // Else we have a problem
                throw new ArgumentException("This should not happen!");
            }

            // In circle mode the same input is a radius, otherwise a buffer, so the caption
            // follows the method.
            if (rbÜberschneidung.Checked)
            {
                label3.Text = GuiManager.StringTable.Get("GridRadius");
            }
            else
            {
                label3.Text = GuiManager.StringTable.Get("GridBuffer");
            }
        }

        // Event handlers

        private void handle_MethodOption_CheckedChanged(object sender, EventArgs e)
        {
            // This runs for the button being unchecked as well as for the one being checked. Each
            // call reads the current state, so the last call leaves the right text.
            updateInfo();
        }

        private void handle_HeightSlider_ValueChanged(int Value)
        {
            // Value is shown as given, since the slider range 0..100 already is the percentage.
            lblHeight.Text = Value + " %";
        }

        private void handle_SmoothingSlider_ValueChanged(int Value)
        {
            lblSmoothing.Text = Value + " %";
        }

        private void handle_nudCells_ValueChanged(object sender, EventArgs e)
        {
            // Either spinner changing refreshes the whole "w x h km" hint.
            SetGridSizeText();
        }

        // Designer

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout and texts come from the resource file through ApplyResources. The designer code
        /// sets the slider and spinner ranges that Init and SetGridSizeText rely on.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GridSettingsControl));
            this.rbSpline = new RadioButton();
            this.rbPetrovskii = new RadioButton();
            this.lblCalcDescription = new Label();
            this.lblCellSizeKm = new Label();
            this.label5 = new Label();
            this.lblSmoothing = new Label();
            this.lblHeight = new Label();
            this.scSmoothing = new SliderControl();
            this.scHeight = new SliderControl();
            this.label3 = new Label();
            this.label4 = new Label();
            this.ckbDrawLines = new CheckBox();
            this.nudCellsHorizontal = new NumericUpDown();
            this.nudCellsVertical = new NumericUpDown();
            this.label2 = new Label();
            this.label1 = new Label();
            this.ckbDrawEmptyCells = new CheckBox();
            this.rbHauptwert = new RadioButton();
            this.rbFluss = new RadioButton();
            this.rbÜberschneidung = new RadioButton();
            ((System.ComponentModel.ISupportInitialize)(this.nudCellsHorizontal)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudCellsVertical)).BeginInit();
            this.SuspendLayout();
            // 
            // rbSpline
            // 
            resources.ApplyResources(this.rbSpline, "rbSpline");
            this.rbSpline.Name = "rbSpline";
            // 
            // rbPetrovskii
            // 
            resources.ApplyResources(this.rbPetrovskii, "rbPetrovskii");
            this.rbPetrovskii.Name = "rbPetrovskii";
            // 
            // lblCalcDescription
            // 
            resources.ApplyResources(this.lblCalcDescription, "lblCalcDescription");
            this.lblCalcDescription.Name = "lblCalcDescription";
            // 
            // lblCellSizeKm
            // 
            resources.ApplyResources(this.lblCellSizeKm, "lblCellSizeKm");
            this.lblCellSizeKm.Name = "lblCellSizeKm";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // lblSmoothing
            // 
            resources.ApplyResources(this.lblSmoothing, "lblSmoothing");
            this.lblSmoothing.Name = "lblSmoothing";
            // 
            // lblHeight
            // 
            resources.ApplyResources(this.lblHeight, "lblHeight");
            this.lblHeight.Name = "lblHeight";
            // 
            // scSmoothing
            // 
            resources.ApplyResources(this.scSmoothing, "scSmoothing");
            ((Control)this.scSmoothing).BackColor = SystemColors.Control;
            this.scSmoothing.Border3DSide = Border3DSide.All;
            this.scSmoothing.Border3DStyle = Border3DStyle.Flat;
            this.scSmoothing.Maximum = 100;
            this.scSmoothing.Minimum = 0;
            ((Control)this.scSmoothing).Name = "scSmoothing";
            this.scSmoothing.ShowToolTips = false;
            this.scSmoothing.TickCount = 5;
            this.scSmoothing.ToolTipSuffix = "";
            this.scSmoothing.Value = 0;
            // 
            // scHeight
            // 
            resources.ApplyResources(this.scHeight, "scHeight");
            ((Control)this.scHeight).BackColor = SystemColors.Control;
            this.scHeight.Border3DSide = Border3DSide.All;
            this.scHeight.Border3DStyle = Border3DStyle.Flat;
            this.scHeight.Maximum = 100;
            this.scHeight.Minimum = 0;
            ((Control)this.scHeight).Name = "scHeight";
            this.scHeight.ShowToolTips = false;
            this.scHeight.TickCount = 5;
            this.scHeight.ToolTipSuffix = "";
            this.scHeight.Value = 0;
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // ckbDrawLines
            // 
            resources.ApplyResources(this.ckbDrawLines, "ckbDrawLines");
            this.ckbDrawLines.Name = "ckbDrawLines";
            // 
            // nudCellsHorizontal
            // 
            resources.ApplyResources(this.nudCellsHorizontal, "nudCellsHorizontal");
            this.nudCellsHorizontal.Increment = new decimal(new int[] { 10, 0, 0, 0 });
            this.nudCellsHorizontal.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
            this.nudCellsHorizontal.Minimum = new decimal(new int[] { 10, 0, 0, 0 });
            this.nudCellsHorizontal.Name = "nudCellsHorizontal";
            this.nudCellsHorizontal.Value = new decimal(new int[] { 100, 0, 0, 0 });
            // 
            // nudCellsVertical
            // 
            resources.ApplyResources(this.nudCellsVertical, "nudCellsVertical");
            this.nudCellsVertical.Increment = new decimal(new int[] { 10, 0, 0, 0 });
            this.nudCellsVertical.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
            this.nudCellsVertical.Minimum = new decimal(new int[] { 10, 0, 0, 0 });
            this.nudCellsVertical.Name = "nudCellsVertical";
            this.nudCellsVertical.Value = new decimal(new int[] { 100, 0, 0, 0 });
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // ckbDrawEmptyCells
            // 
            resources.ApplyResources(this.ckbDrawEmptyCells, "ckbDrawEmptyCells");
            this.ckbDrawEmptyCells.Name = "ckbDrawEmptyCells";
            // 
            // rbHauptwert
            // 
            resources.ApplyResources(this.rbHauptwert, "rbHauptwert");
            this.rbHauptwert.Name = "rbHauptwert";
            // 
            // rbFluss
            // 
            resources.ApplyResources(this.rbFluss, "rbFluss");
            this.rbFluss.Name = "rbFluss";
            // 
            // rbÜberschneidung
            // 
            resources.ApplyResources(this.rbÜberschneidung, "rbÜberschneidung");
            this.rbÜberschneidung.Name = "rbÜberschneidung";
            // 
            // GridSettingsControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.rbÜberschneidung);
            this.Controls.Add(this.rbFluss);
            this.Controls.Add(this.rbSpline);
            this.Controls.Add(this.rbPetrovskii);
            this.Controls.Add(this.lblCalcDescription);
            this.Controls.Add(this.lblCellSizeKm);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.lblSmoothing);
            this.Controls.Add(this.lblHeight);
            this.Controls.Add(this.scSmoothing);
            this.Controls.Add(this.scHeight);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.ckbDrawLines);
            this.Controls.Add(this.nudCellsHorizontal);
            this.Controls.Add(this.nudCellsVertical);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.ckbDrawEmptyCells);
            this.Controls.Add(this.rbHauptwert);
            this.Name = "GridSettingsControl";
            ((System.ComponentModel.ISupportInitialize)(this.nudCellsHorizontal)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudCellsVertical)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
