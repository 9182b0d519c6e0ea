/*
 * A modal dialog that sets up the grid presentation of one map layer: cell counts, calculation
 * mode, height, smoothing, outlines and the legend. init adapts the calculation-mode radio buttons
 * to the layer type and passes the layer and this form to the embedded grid control. It then loads
 * stored settings, or defaults when the description has no ranges. When the grid control reports a
 * changed description, the legend tab is rebuilt, and legend edits are written back into that same
 * description. OK gathers every setting into the description, aligns range bounds and applies the
 * result to the map inside one layout transaction.
 */
namespace SymeLor.GeoMarketing.Gui.Presentations
{
    using Gui;
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using SymeLor.GeoMarketing.Api;
    using SymeLor.GeoMarketing.Gui.Properties;
    using Infragistics.Win.UltraWinTabControl;

    /// <summary>
    /// Zusammenfassung für frmGridPresentation.
    /// </summary>
    internal class frmGridPresentation : SymeLor.GeoMarketing.Shared.DefaultModalFormBase, IGridPresentationControlContainer
	{
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOK;
		/// <summary>
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.Container components = null;
        private LegendControl legendControl1;
        private UltraTabControl ultraTabControl1;
        private UltraTabSharedControlsPage ultraTabSharedControlsPage1;
        private UltraTabPageControl ultraTabPageControl1;
        private UltraTabPageControl ultraTabPageControl2;
        private UltraTabPageControl ultraTabPageControl3;
        private Label lblCalcDescription;
        private RadioButton rbÜberschneidung;
        private Label lblCellSizeKm;
        private Label label5;
        private Label lblSmoothing;
        private Label lblHeight;
        private SymeLor.GeoMarketing.RegioControls.SliderControl scSmoothing;
        private SymeLor.GeoMarketing.RegioControls.SliderControl scHeight;
        private Label label3;
        private Label label4;
        private RadioButton rbFluss;
        private RadioButton rbHauptwert;
        private RadioButton rbPetrovskii;
        private CheckBox ckbDrawEmptyCells;
        private CheckBox ckbDrawLines;
        private NumericUpDown nudCellsHorizontal;
        private NumericUpDown nudCellsVertical;
        private Label label2;
        private Label label1;
        private GridPresentationControl gridPresentationControl1;
        private RadioButton rbSpline;
        /// <summary>
        /// Width and height of the whole grid area in km, read from the layer in init;
        /// setCellSizeLabel divides them by the cell counts, and positive infinity in either
        /// dimension means there are no objects to span.
        /// </summary>
        private SizeF _GridSizeKm;

        public frmGridPresentation()
        {
            //
            // Erforderlich für Windows Form-Designer-Unterstützung
            //
            this.InitializeComponent();

            // Help page opened for this dialog by the base form's help handling.
            this.HelpTopic = "3d_gitternetz.htm";
        }


		/// <summary>
		/// Die verwendeten Ressourcen bereinigen.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Vom Windows Form-Designer generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmGridPresentation));
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab1 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab2 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab3 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            this.ultraTabControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabControl();
            this.ultraTabPageControl3 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.rbSpline = new System.Windows.Forms.RadioButton();
            this.rbPetrovskii = new System.Windows.Forms.RadioButton();
            this.lblCalcDescription = new System.Windows.Forms.Label();
            this.lblCellSizeKm = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.lblSmoothing = new System.Windows.Forms.Label();
            this.lblHeight = new System.Windows.Forms.Label();
            this.scSmoothing = new SymeLor.GeoMarketing.RegioControls.SliderControl();
            this.scHeight = new SymeLor.GeoMarketing.RegioControls.SliderControl();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.ckbDrawLines = new System.Windows.Forms.CheckBox();
            this.nudCellsHorizontal = new System.Windows.Forms.NumericUpDown();
            this.nudCellsVertical = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.ckbDrawEmptyCells = new System.Windows.Forms.CheckBox();
            this.rbHauptwert = new System.Windows.Forms.RadioButton();
            this.rbÜberschneidung = new System.Windows.Forms.RadioButton();
            this.rbFluss = new System.Windows.Forms.RadioButton();
            this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.gridPresentationControl1 = new SymeLor.GeoMarketing.Gui.Presentations.GridPresentationControl();
            this.ultraTabPageControl2 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.legendControl1 = new SymeLor.GeoMarketing.Gui.Presentations.LegendControl();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.ultraTabSharedControlsPage1 = new Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage();
            this.ultraTabPageControl3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudCellsHorizontal)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudCellsVertical)).BeginInit();
            this.ultraTabPageControl1.SuspendLayout();
            this.ultraTabPageControl2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).BeginInit();
            this.ultraTabControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // ultraTabPageControl3
            // 
            this.ultraTabPageControl3.Controls.Add(this.rbSpline);
            this.ultraTabPageControl3.Controls.Add(this.rbPetrovskii);
            this.ultraTabPageControl3.Controls.Add(this.lblCalcDescription);
            this.ultraTabPageControl3.Controls.Add(this.lblCellSizeKm);
            this.ultraTabPageControl3.Controls.Add(this.label5);
            this.ultraTabPageControl3.Controls.Add(this.lblSmoothing);
            this.ultraTabPageControl3.Controls.Add(this.lblHeight);
            this.ultraTabPageControl3.Controls.Add(this.scSmoothing);
            this.ultraTabPageControl3.Controls.Add(this.scHeight);
            this.ultraTabPageControl3.Controls.Add(this.label3);
            this.ultraTabPageControl3.Controls.Add(this.label4);
            this.ultraTabPageControl3.Controls.Add(this.ckbDrawLines);
            this.ultraTabPageControl3.Controls.Add(this.nudCellsHorizontal);
            this.ultraTabPageControl3.Controls.Add(this.nudCellsVertical);
            this.ultraTabPageControl3.Controls.Add(this.label2);
            this.ultraTabPageControl3.Controls.Add(this.label1);
            this.ultraTabPageControl3.Controls.Add(this.ckbDrawEmptyCells);
            this.ultraTabPageControl3.Controls.Add(this.rbHauptwert);
            this.ultraTabPageControl3.Controls.Add(this.rbÜberschneidung);
            this.ultraTabPageControl3.Controls.Add(this.rbFluss);
            resources.ApplyResources(this.ultraTabPageControl3, "ultraTabPageControl3");
            this.ultraTabPageControl3.Name = "ultraTabPageControl3";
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
            this.rbPetrovskii.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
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
            this.scSmoothing.Border3DSide = System.Windows.Forms.Border3DSide.All;
            this.scSmoothing.Border3DStyle = System.Windows.Forms.Border3DStyle.Flat;
            resources.ApplyResources(this.scSmoothing, "scSmoothing");
            this.scSmoothing.Maximum = 100;
            this.scSmoothing.Minimum = 0;
            this.scSmoothing.Name = "scSmoothing";
            this.scSmoothing.ShowToolTips = false;
            this.scSmoothing.TickCount = 5;
            this.scSmoothing.ToolTipSuffix = GuiStrings.CategoryControlCategoryFormat;
            this.scSmoothing.Value = 0;
            this.scSmoothing.ValueChanged += new SymeLor.GeoMarketing.RegioControls.SliderControl.ValueChangedEventHandler(this.scSmoothing_ValueChanged);
            // 
            // scHeight
            // 
            this.scHeight.Border3DSide = System.Windows.Forms.Border3DSide.All;
            this.scHeight.Border3DStyle = System.Windows.Forms.Border3DStyle.Flat;
            resources.ApplyResources(this.scHeight, "scHeight");
            this.scHeight.Maximum = 100;
            this.scHeight.Minimum = 0;
            this.scHeight.Name = "scHeight";
            this.scHeight.ShowToolTips = false;
            this.scHeight.TickCount = 5;
            this.scHeight.ToolTipSuffix = GuiStrings.CategoryControlCategoryFormat;
            this.scHeight.Value = 0;
            this.scHeight.ValueChanged += new SymeLor.GeoMarketing.RegioControls.SliderControl.ValueChangedEventHandler(this.scHeight_ValueChanged);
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
            this.nudCellsHorizontal.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
            resources.ApplyResources(this.nudCellsHorizontal, "nudCellsHorizontal");
            this.nudCellsHorizontal.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.nudCellsHorizontal.Minimum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.nudCellsHorizontal.Name = "nudCellsHorizontal";
            this.nudCellsHorizontal.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.nudCellsHorizontal.ValueChanged += new System.EventHandler(this.GridSizeChanged);
            this.nudCellsHorizontal.Leave += new System.EventHandler(this.GridSizeChanged);
            // 
            // nudCellsVertical
            // 
            this.nudCellsVertical.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
            resources.ApplyResources(this.nudCellsVertical, "nudCellsVertical");
            this.nudCellsVertical.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.nudCellsVertical.Minimum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.nudCellsVertical.Name = "nudCellsVertical";
            this.nudCellsVertical.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.nudCellsVertical.ValueChanged += new System.EventHandler(this.GridSizeChanged);
            this.nudCellsVertical.Leave += new System.EventHandler(this.GridSizeChanged);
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
            this.rbHauptwert.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
            // 
            // rbÜberschneidung
            // 
            resources.ApplyResources(this.rbÜberschneidung, "rbÜberschneidung");
            this.rbÜberschneidung.Name = "rbÜberschneidung";
            this.rbÜberschneidung.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
            // 
            // rbFluss
            // 
            resources.ApplyResources(this.rbFluss, "rbFluss");
            this.rbFluss.Name = "rbFluss";
            this.rbFluss.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
            // 
            // ultraTabPageControl1
            // 
            this.ultraTabPageControl1.Controls.Add(this.gridPresentationControl1);
            resources.ApplyResources(this.ultraTabPageControl1, "ultraTabPageControl1");
            this.ultraTabPageControl1.Name = "ultraTabPageControl1";
            // 
            // gridPresentationControl1
            // 
            resources.ApplyResources(this.gridPresentationControl1, "gridPresentationControl1");
            this.gridPresentationControl1.Name = "gridPresentationControl1";
            this.gridPresentationControl1.GridPresentationDescriptionChanged += new SymeLor.GeoMarketing.Gui.Presentations.GridPresentationControl.PositionAwareEventHandler(this.gridPresentationControl1_GridPresentationDescriptionChanged);
            // 
            // ultraTabPageControl2
            // 
            this.ultraTabPageControl2.Controls.Add(this.legendControl1);
            resources.ApplyResources(this.ultraTabPageControl2, "ultraTabPageControl2");
            this.ultraTabPageControl2.Name = "ultraTabPageControl2";
            // 
            // legendControl1
            // 
            this.legendControl1.LegendColumnCount = 1;
            resources.ApplyResources(this.legendControl1, "legendControl1");
            this.legendControl1.Name = "legendControl1";
            this.legendControl1.ShowColumnCountOption = true;
            this.legendControl1.ShowLegend = false;
            this.legendControl1.ShowObjectCount = false;
            this.legendControl1.ShowObjectCountOption = false;
            this.legendControl1.SubTitle = "Ein Untertitel";
            this.legendControl1.Title = "Ein Titel";
            this.legendControl1.UseDefaultText = true;
            this.legendControl1.LegendChanged += new System.EventHandler(this.legendControl1_LegendChanged);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // ultraTabControl1
            // 
            appearance1.ThemedElementAlpha = Infragistics.Win.Alpha.Opaque;
            resources.ApplyResources(appearance1.FontData, "appearance1.FontData");
            resources.ApplyResources(appearance1, "appearance1");
            appearance1.ForceApplyResources = "FontData|";
            this.ultraTabControl1.Appearance = appearance1;
            appearance2.ThemedElementAlpha = Infragistics.Win.Alpha.Transparent;
            resources.ApplyResources(appearance2.FontData, "appearance2.FontData");
            resources.ApplyResources(appearance2, "appearance2");
            appearance2.ForceApplyResources = "FontData|";
            this.ultraTabControl1.ClientAreaAppearance = appearance2;
            this.ultraTabControl1.Controls.Add(this.ultraTabSharedControlsPage1);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl1);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl2);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl3);
            resources.ApplyResources(this.ultraTabControl1, "ultraTabControl1");
            this.ultraTabControl1.Name = "ultraTabControl1";
            this.ultraTabControl1.SharedControlsPage = this.ultraTabSharedControlsPage1;
            ultraTab1.TabPage = this.ultraTabPageControl3;
            resources.ApplyResources(ultraTab1, "ultraTab1");
            ultraTab1.ForceApplyResources = "";
            ultraTab2.TabPage = this.ultraTabPageControl1;
            resources.ApplyResources(ultraTab2, "ultraTab2");
            ultraTab2.ForceApplyResources = "";
            ultraTab3.TabPage = this.ultraTabPageControl2;
            resources.ApplyResources(ultraTab3, "ultraTab3");
            ultraTab3.ForceApplyResources = "";
            this.ultraTabControl1.Tabs.AddRange(new Infragistics.Win.UltraWinTabControl.UltraTab[] {
            ultraTab1,
            ultraTab2,
            ultraTab3});
            // 
            // ultraTabSharedControlsPage1
            // 
            resources.ApplyResources(this.ultraTabSharedControlsPage1, "ultraTabSharedControlsPage1");
            this.ultraTabSharedControlsPage1.Name = "ultraTabSharedControlsPage1";
            // 
            // frmGridPresentation
            //
            resources.ApplyResources(this, "$this");
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.ultraTabControl1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Name = "frmGridPresentation";
            this.ultraTabPageControl3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.nudCellsHorizontal)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudCellsVertical)).EndInit();
            this.ultraTabPageControl1.ResumeLayout(false);
            this.ultraTabPageControl2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
            this.ultraTabControl1.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

		private void btnOK_Click(object sender, System.EventArgs e)
		{
            try
            {
                // The form is disabled while the presentation is applied, so no further input
                // reaches it; the finally block re-enables it whether applying succeeds or fails.
                Enabled = false;

                // Gridpresentation auslesen
                GridPresentationDescription gridPresentationDescription = gridPresentationControl1.PresentationDescription;

                // Range bounds are aligned before anything else is copied, so the description that
                // gets stored already has matching neighbour bounds.
                checkRanges(gridPresentationDescription);

                gridPresentationDescription.CalcMode = this.getCalcMode();

                // The NumericUpDown values are decimals limited to 10..1000 with no fractional
                // increment, so the cast to int keeps the full value.
                gridPresentationDescription.GridSize = new Size((int)nudCellsHorizontal.Value, (int)nudCellsVertical.Value);
                gridPresentationDescription.DrawEmptyCells = ckbDrawEmptyCells.Checked;
                gridPresentationDescription.DrawOutlines = ckbDrawLines.Checked;
                gridPresentationDescription.Height = scHeight.Value;
                gridPresentationDescription.Smoothing = scSmoothing.Value;
                gridPresentationDescription.LegendColumns = legendControl1.LegendColumnCount;
                gridPresentationDescription.LegendRangeStrings = legendControl1.GetCategoryStrings();
                gridPresentationDescription.LegendRangeStringsFont = legendControl1.CategoryFont;
                gridPresentationDescription.LegendSubtitle = legendControl1.SubTitle;
                gridPresentationDescription.LegendSubtitleFont = legendControl1.SubTitleFont;
                gridPresentationDescription.LegendTitle = legendControl1.Title;
                gridPresentationDescription.LegendTitleFont = legendControl1.TitleFont;
                gridPresentationDescription.UseDefaultLegendText = legendControl1.UseDefaultText;

                // Initialize, Activate, legend visibility and registration with DialogManager form
                // one transaction; any exception rolls it back and is rethrown to the outer
                // handler, which reports it and leaves the dialog open.
                gridPresentationControl1.MapLayer.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");
                try
                {
                    gridPresentationControl1.MapLayer.Presentations.Grid.Initialize(gridPresentationDescription);
                    gridPresentationControl1.MapLayer.Presentations.Grid.Activate();
                    gridPresentationControl1.MapLayer.IsLegendVisible = legendControl1.ShowLegend;
                    DialogManager.Instance.AddGridPresentationDescription(gridPresentationControl1.MapLayer.Layer.Key, gridPresentationDescription.ColumnKey, gridPresentationDescription);
                    gridPresentationControl1.MapLayer.Map.Layout.CommitTransaction();
                }
                catch
                {
                    gridPresentationControl1.MapLayer.Map.Layout.RollbackTransaction();
                    throw;
                }

                // Close is reached only after a successful commit.
                Close();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
            finally
            {
                Enabled = true;
            }

		}

        /// <summary>
        /// überprüft die Grenzen und gleicht bei gemeinsamen Grenzen die benachbarten Grenzen an
        /// </summary>
        /// <param name="gd"></param>
        private void checkRanges(GridPresentationDescription gd)
        {
            // For the two common-border modes based on equal area or periphery, each range's high
            // value is taken from the next range's low value. Example: 0–10, 12–20, 25–30 becomes
            // 0–12, 12–25, 25–30, and the last high value is not touched. With zero or one range
            // the loop does not run.
            if ((gd.RangeBoundsMode == RangeBoundsMode.EqualAreaWithCommonBorders) || (gd.RangeBoundsMode == RangeBoundsMode.EqualPeripheryWithCommonBorders))
            {
                for (int i = 0; i < gd.Ranges.Length - 1; i++)
                    gd.Ranges[i].HighValue = gd.Ranges[i + 1].LowValue;
            }
            else if((gd.RangeBoundsMode == RangeBoundsMode.ManualWithCommonBordersLow)||(gd.RangeBoundsMode == RangeBoundsMode.ManualWithCommonBordersHigh))
            {
                // For the manual common-border modes the direction is reversed: each low value is
                // copied from the previous high value. Example: 0–10, 12–20, 25–30 becomes 0–10,
                // 10–20, 20–30, and the first low value stays. Other bound modes leave the ranges
                // unchanged.
                for (int i = 1; i < gd.Ranges.Length; i++)
                    gd.Ranges[i].LowValue = gd.Ranges[i - 1].HighValue;
            }
        }
        /// <summary>
        /// Anhand der Auswahl der Radiobuttons wird die jeweilige Berechnungsmethode gewählt
        /// </summary>
        private GridCalcMode getCalcMode()
        {
            // Buttons are tested in a fixed order and the first checked one decides the mode.
            if (this.rbHauptwert.Checked)
                return GridCalcMode.ValueAtCenter;
            if (this.rbPetrovskii.Checked)
                return GridCalcMode.Sum;
            if (this.rbFluss.Checked)
                return GridCalcMode.AddUpOverlapping;
            if (this.rbÜberschneidung.Checked)
                return GridCalcMode.CircleBuffer;
            if (this.rbSpline.Checked)
                return GridCalcMode.ThinPlateSpline;
            // If no button is checked, rbPetrovskii is checked as a side effect, which raises its
            // CheckedChanged handler, and Sum is returned.
            rbPetrovskii.Checked = true;
            return GridCalcMode.Sum;
        }
        /// <summary>
        /// Initialisiert das Form
        /// </summary>
        /// <param name="mapLayer"></param>
		public bool init(MapLayer mapLayer)
		{
            // The layer type decides which modes are offered. Polygon defaults to Sum, line to
            // AddUpOverlapping, and point to ValueAtCenter.
            switch (mapLayer.Layer.Type)
            {
                case LayerType.Polygon:
                    rbHauptwert.Visible = false;
                    rbÜberschneidung.Visible = true;
                    rbPetrovskii.Checked = true;
                    rbFluss.Visible = false;
                    // Spline is offered only for polygon layers with at most 1000 objects; for
                    // example, 1001 polygons disable it.
                    if(mapLayer.Layer.ObjectCount <= 1000)
                        rbSpline.Enabled = true;
                    else
                        rbSpline.Enabled = false;
                    break;
                case LayerType.Line:
                    rbHauptwert.Visible = false;
                    rbÜberschneidung.Visible = false;
                    rbFluss.Visible = true;
                    rbFluss.Checked = true;
                    rbSpline.Enabled = false;
                    break;
                case LayerType.Point:
                    rbHauptwert.Visible = true;
                    rbHauptwert.Checked = true;
                    rbÜberschneidung.Visible = false;
                    rbFluss.Visible = false;
                    rbSpline.Enabled = false;
                    break;
                // Unsupported layer types return false before the grid control is initialised, so
                // MapLayer stays unset and the handlers that check it do nothing.
                default:
                    return false;
            }

            // The form passes itself as the container, so the grid control can call back into
            // members such as GetPartition.
            bool ok = gridPresentationControl1.init(this, mapLayer, true);
            GridPresentationDescription grid = gridPresentationControl1.PresentationDescription;
            // The grid extent must be known before setCellSizeLabel runs, because that method
            // divides it by the current cell counts.
            _GridSizeKm = gridPresentationControl1.MapLayer.Presentations.Grid.GetGridSizeKm();
            setCellSizeLabel();
            // A description with ranges is treated as previously saved settings and loaded;
            // without ranges, fixed defaults are used instead.
            if (grid.Ranges != null)
            {
                // Assigning a value outside the 10..1000 range of a NumericUpDown throws, and
                // every change raises ValueChanged, which refreshes the cell-size label.
                this.nudCellsHorizontal.Value = grid.GridSize.Width;
                this.nudCellsVertical.Value = grid.GridSize.Height;
                this.ckbDrawLines.Checked = grid.DrawOutlines;
                this.ckbDrawEmptyCells.Checked = grid.DrawEmptyCells;
                switch (grid.CalcMode)
                {
                    case GridCalcMode.AddUpOverlapping:
                        rbFluss.Checked = true;
                        break;
                    case GridCalcMode.CircleBuffer:
                        rbÜberschneidung.Checked = true;
                        break;
                    case GridCalcMode.Sum:
                        rbPetrovskii.Checked = true;
                        break;
                    case GridCalcMode.ValueAtCenter:
                        rbHauptwert.Checked = true;
                        break;
                    // A stored spline mode is used again only if spline is enabled for this layer;
                    // otherwise rbHauptwert is checked instead.
                    case GridCalcMode.ThinPlateSpline:
                        if (rbSpline.Enabled)
                            rbSpline.Checked = true;
                        else
                            rbHauptwert.Checked = true;
                        break;
                }
                // Height and smoothing are truncated to int to match the 0..100 slider range.
                scHeight.Value = (int)grid.Height;
                scSmoothing.Value = (int)grid.Smoothing;
            }
            else
            {
                nudCellsHorizontal.Value = 250;
                nudCellsVertical.Value = 250;
                ckbDrawLines.Checked = false;
                ckbDrawEmptyCells.Checked = true;
                rbFluss.Checked = true;
                scHeight.Value = 0;
                scSmoothing.Value = 0;
            }

            // Called directly so the description text and label3 match the selection even when no
            // CheckedChanged event fired, for example when the chosen button was already checked.
            rb_CheckedChanged(this, null);
			return ok;
		}

        /// <summary>
        /// Zeigt die Einstellungen in Prozent an
        /// </summary>
        private void scHeight_ValueChanged(int Value)
        {
            try
            {
                // The slider value is shown as a percentage, e.g. 40 becomes "40 %".
                lblHeight.Text = Value.ToString() + " %";
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }
        /// <summary>
        /// Zeigt die Einstellungen in Prozent an
        /// </summary>
        private void scSmoothing_ValueChanged(int Value)
        {
            try
            {
                lblSmoothing.Text = Value.ToString() + " %";
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Berechnet den gewünschte Kategorieaufteilung und die die entsprechende Partition
        /// </summary>
        /// <param name="categoryCount"></param>
        public CreateRangesResult GetPartition(int categoryCount, RangeCalcMode rcMode)
        {
            try
            {
                // Ranges are computed from the values currently shown in the dialog (cell counts,
                // calculation mode and smoothing), not from values already applied. Only the
                // column key and the bound mode come from the description, and height is not
                // passed on. The form is disabled during the calculation and re-enabled in
                // finally, even if the calculation throws.
                Enabled = false;
                Size gridSize = new Size((int)nudCellsHorizontal.Value, (int)nudCellsVertical.Value);
                return gridPresentationControl1.MapLayer.Presentations.Grid.CreateRanges(gridSize, gridPresentationControl1.PresentationDescription.ColumnKey, this.getCalcMode(), this.scSmoothing.Value, rcMode, gridPresentationControl1.PresentationDescription.RangeBoundsMode, categoryCount);
            }
            finally
            {
                Enabled = true;
            }
        }

        /// <summary>
        /// Switching buttons raises this handler for both the button being cleared and the one
        /// being checked; because it reads every button's state, both calls give the same text.
        /// </summary>
        private void rb_CheckedChanged(object sender, System.EventArgs e)
        {
            try
            {
                // Before init has supplied a layer there is no layer type to describe, so nothing
                // is updated.
                if (gridPresentationControl1.MapLayer == null)
                    return;
                if (this.rbHauptwert.Checked)
                {
                    this.lblCalcDescription.Text = GuiManager.StringTable.Get("GridCalcModeValueAtCenter");
                }
                else if (this.rbPetrovskii.Checked)
                {
                    // The Sum description depends on the layer type; other layer types leave the
                    // previous text in place.
                    switch (gridPresentationControl1.MapLayer.Layer.Type)
                    {
                        case LayerType.Polygon:
                            this.lblCalcDescription.Text = GuiManager.StringTable.Get("GridCalcModeProportionalSumPoint");
                            break;
                        case LayerType.Line:
                            this.lblCalcDescription.Text = GuiManager.StringTable.Get("GridCalcModeProportionalSumLine");
                            break;
                        case LayerType.Point:
                            this.lblCalcDescription.Text = GuiManager.StringTable.Get("GridCalcModeProportionalSumPolygon");
                            break;
                    }
                }
                else if (this.rbFluss.Checked)
                {
                    this.lblCalcDescription.Text = GuiManager.StringTable.Get("GridCalcModeAddUpOverlapping");
                }
                else if (rbÜberschneidung.Checked)
                {
                    this.lblCalcDescription.Text = GuiManager.StringTable.Get("GridCalcModeCircleBuffer");
                }
                else if (rbSpline.Checked)
                {
                    this.lblCalcDescription.Text = GuiManager.StringTable.Get("GridCalcModeSpline");
                }
                else
                {
                    // Reached when no button is checked; the exception is reported by the catch
                    // block below.
                    throw new ArgumentException("This should not happen!");
                }
                // label3 reads "radius" only for the circle-buffer mode and "buffer" for all other
                // modes.
                if (rbÜberschneidung.Checked)
                    label3.Text = GuiManager.StringTable.Get("GridRadius");
                else
                    label3.Text = GuiManager.StringTable.Get("GridBuffer");
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void GridSizeChanged(object sender, EventArgs e)
        {
            setCellSizeLabel();
        }
        private void setCellSizeLabel()
        {
            // No objects give an infinite extent, so a message is shown instead of a division
            // result.
            if ((_GridSizeKm.Width == float.PositiveInfinity) || (_GridSizeKm.Height == float.PositiveInfinity))
            {
                this.lblCellSizeKm.Text = GuiManager.StringTable.Get("GridNoObjects");
                return;
            }
            // Each extent is divided by its cell count and rounded to three decimals; e.g. 50 km
            // over 100 cells and 37.5 km over 250 cells gives "0.5 x 0.15 km". The number format
            // follows the current culture.
            this.lblCellSizeKm.Text = Math.Round(_GridSizeKm.Width / (float)this.nudCellsHorizontal.Value, 3) + " x " + Math.Round(_GridSizeKm.Height / (float)this.nudCellsVertical.Value, 3) +" km";
        }
        private void initLegend()
        {
            GridPresentationDescription grid = gridPresentationControl1.PresentationDescription;
            bool visible = false;
            // If the grid is already the layer's active presentation, the legend is shown;
            // otherwise the layer's current legend visibility is kept.
            if (gridPresentationControl1.MapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.Grid)
            {
                visible = true;
            }
            else
            {
                visible = gridPresentationControl1.MapLayer.IsLegendVisible;
            }
            // The count array has one zero entry per range, so the legend gets a row for each
            // category.
            legendControl1.init(grid.LegendRangeStrings, new int[grid.Ranges.Length]);
            legendControl1.ShowLegend = visible;
            legendControl1.Title = grid.LegendTitle;
            legendControl1.TitleFont = grid.LegendTitleFont;
            legendControl1.SubTitle = grid.LegendSubtitle;
            legendControl1.SubTitleFont = grid.LegendSubtitleFont;
            legendControl1.CategoryFont = grid.LegendRangeStringsFont;
            legendControl1.UseDefaultText = grid.UseDefaultLegendText;
            legendControl1.LegendColumnCount = grid.LegendColumns;
        }

        private void legendControl1_LegendChanged(object sender, EventArgs e)
        {
            try
            {
                GridPresentationDescription grid = gridPresentationControl1.PresentationDescription;

                // When the user switches on default text while the description still holds custom
                // text, the default texts are fetched and pushed into the legend control. In every
                // other case the legend's own texts are copied into the description.
                if (legendControl1.UseDefaultText && !grid.UseDefaultLegendText)
                {
                    grid = gridPresentationControl1.MapLayer.Presentations.Grid.GetDefaultLegendTexts(grid);
                    legendControl1.Title = grid.LegendTitle;
                    legendControl1.SubTitle = grid.LegendSubtitle;
                    legendControl1.SetCategoryStrings(grid.LegendRangeStrings);
                }
                else
                {
                    grid.LegendRangeStrings = legendControl1.GetCategoryStrings();
                    grid.LegendTitle = legendControl1.Title;
                    grid.LegendSubtitle = legendControl1.SubTitle;
                }
                // Fonts, column count and the default-text flag are copied in both cases.
                grid.LegendTitleFont = legendControl1.TitleFont;
                grid.LegendSubtitleFont = legendControl1.SubTitleFont;
                grid.LegendRangeStringsFont = legendControl1.CategoryFont;
                grid.LegendColumns = legendControl1.LegendColumnCount;
                grid.UseDefaultLegendText = legendControl1.UseDefaultText;
                // The changed description is assigned back to the grid control, so btnOK_Click
                // later reads the updated legend settings from it.
                gridPresentationControl1.PresentationDescription = grid;
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void gridPresentationControl1_GridPresentationDescriptionChanged(int position)
        {
            try
            {
                // The position argument is not used; the whole legend is rebuilt from the new
                // description.
                initLegend();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }
    }
}
