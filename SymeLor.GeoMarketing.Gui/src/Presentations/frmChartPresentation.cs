/*
 * Runs a modal dialog that edits a map layer's chart presentation, which holds one or two chart
 * descriptions, each edited by its own ChartControl on a separate tab. init loads the layer's
 * current description, falls back to the description DialogManager keeps for the layer key when
 * the first chart has no columns, drops columns the layer no longer has, and then binds both
 * controls. The two-diagrams checkbox grows or shrinks the description array, keeping the second
 * chart in a field while it is hidden. Event handlers keep the two controls in step. OK validates
 * every chart, hands the description to DialogManager and applies it to the layer inside a layout
 * transaction.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Presentations 
{
	internal class frmChartPresentation : DefaultModalFormBase, IChartPresentationOwner
	{
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.CheckBox ckbTwoDiagrams;
        private Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl2;
        private System.Windows.Forms.Panel panel1;
        private ChartControl cCPrimary;
        private ChartControl cCSecondary;
        private System.ComponentModel.Container components;

        /// <summary>
        /// Set only by init, and read by the column filter, the validation and OK, so init must run
        /// before the dialog is shown.
        /// </summary>
        private SymeLor.GeoMarketing.Api.MapLayer _MapLayer;
        /// <summary>
        /// Keeps the second chart while the checkbox is unchecked, so checking it again restores
        /// the same settings; a default description is used until then.
        /// </summary>
        private SymeLor.GeoMarketing.Api.ChartDescription _SecondChartDescription = SymeLor.GeoMarketing.Api.ChartDescription.CreateDefault();
        /// <summary>
        /// The description both ChartControls edit; Init hands each control this form as owner,
        /// with index 0 or 1 to pick its chart.
        /// </summary>
        private SymeLor.GeoMarketing.Api.ChartPresentationDescription _ChartPresentationDescription = SymeLor.GeoMarketing.Api.ChartPresentationDescription.CreateDefault();

        /// <summary>
        /// The setter only swaps the reference; it neither rebinds the controls nor filters
        /// columns.
        /// </summary>
        public SymeLor.GeoMarketing.Api.ChartPresentationDescription PresentationDescription
        {
            get 
            {
                return _ChartPresentationDescription;
            }
            set 
            {
                _ChartPresentationDescription = value;
            }
        }

        /// <summary>
        /// Becomes true after the first time the form is visible, so listeners are activated only
        /// once.
        /// </summary>
        private bool _Done;

		public frmChartPresentation() 
		{
			InitializeComponent();
            this.HelpTopic = "ChartsPresentation.htm";
            // Must follow InitializeComponent, which creates the buttons; the string-table texts
            // then replace the texts applied from resources.
            this.initStrings();
		}

        public void init(SymeLor.GeoMarketing.Api.MapLayer mapLayer)
        {
            _MapLayer = mapLayer;

            _ChartPresentationDescription = mapLayer.Presentations.Charts.GetDescription();
            // ChartDescriptions[0] is assumed to exist, and a first chart with no column keys is
            // treated as a presentation that was never configured.
            if (_ChartPresentationDescription.ChartDescriptions[0].ColumnKeys.Length == 0)
            {
                // The stored description for this layer key is used only when its first chart has
                // columns; otherwise the layer's own empty description is kept.
                if (DialogManager.Instance.GetChartPresentationDescription(_MapLayer.Layer.Key).ChartDescriptions[0].ColumnKeys.Length != 0)
                {
                    _ChartPresentationDescription = DialogManager.Instance.GetChartPresentationDescription(_MapLayer.Layer.Key);
                }

                // When neither source has columns, defaults are set: the legend title becomes the
                // layer name, and outlines are off for object layers and on for all others.
                if (_ChartPresentationDescription.ChartDescriptions[0].ColumnKeys.Length == 0)
                { // no description
                    _ChartPresentationDescription.LegendTitle = mapLayer.Layer.Name;
                    
					// objects - no outlines by default
					if (_MapLayer.Layer.Type == SymeLor.GeoMarketing.Api.LayerType.Object) 
					{
						_ChartPresentationDescription.DrawObjectOutlines = false;
					}
					else 
					{
						_ChartPresentationDescription.DrawObjectOutlines = true;
					}
				}
			}

            // filter deleted attributes
            this.checkForLostColumns();

            // Runs after the column filter, so both controls start from the cleaned description;
            // the second control is initialised even when only one chart exists.
            cCPrimary.Init(mapLayer, mapLayer.Layer, this, 0, false);
            cCSecondary.Init(mapLayer, mapLayer.Layer, this, 1, false);

            // The designer starts the checkbox checked, and setting Checked to true again raises
            // no CheckedChanged, so the handler is called directly to set size, tab and dual mode.
            // Setting it to false does raise the event, which collapses the form.
            if (_ChartPresentationDescription.ChartDescriptions.Length > 1)
            {
                ckbTwoDiagrams.Checked = true;
                ckbTwoDiagrams_CheckedChanged(ckbTwoDiagrams, new System.EventArgs());
            }
            else if (_ChartPresentationDescription.ChartDescriptions.Length == 1)
            {
                ckbTwoDiagrams.Checked = false;
            }
        }

        /// <summary>
        /// Rebuilds each chart's four parallel arrays from the entries whose column key still
        /// exists in the layer. For example, keys {A,B,C} with B deleted become {A,C}, and the
        /// captions, brushes and symbols at indices 0 and 2 are kept. Captions, brushes and symbols
        /// must be at least as long as ColumnKeys.
        /// </summary>
        private void checkForLostColumns()
        {
            for (int i = 0; i < _ChartPresentationDescription.ChartDescriptions.Length; i++)
            {
                SymeLor.GeoMarketing.Api.ChartDescription chartDescr = _ChartPresentationDescription.ChartDescriptions[i];

                ArrayList columnKeys = new ArrayList();
                ArrayList columnCaptions = new ArrayList();
                ArrayList brushes = new ArrayList();
                ArrayList symbols = new ArrayList();

                for (int j = 0; j < chartDescr.ColumnKeys.Length; j++)
                {
                    string columnKey = chartDescr.ColumnKeys[j];
                    if (_MapLayer.Layer.Columns.Exist(columnKey))
                    {
                        columnKeys.Add(columnKey);
                        columnCaptions.Add(chartDescr.LegendColumnCaptions[j]);
                        brushes.Add(chartDescr.Brushes[j]);
                        symbols.Add(chartDescr.Symbols[j]);
                    }
                }

                // The arrays are replaced only when a column was dropped, and the result is
                // written back into slot i.
                if (columnKeys.Count < chartDescr.ColumnKeys.Length)
                {
                    chartDescr.ColumnKeys = (string[])columnKeys.ToArray(typeof(string));
                    chartDescr.LegendColumnCaptions = (string[])columnCaptions.ToArray(typeof(string));
                    chartDescr.Symbols = (SymeLor.GeoMarketing.Api.RgSymbol[])symbols.ToArray(typeof(SymeLor.GeoMarketing.Api.RgSymbol));
                    chartDescr.Brushes = (SymeLor.GeoMarketing.Api.RgBrush[])brushes.ToArray(typeof(SymeLor.GeoMarketing.Api.RgBrush));

                    _ChartPresentationDescription.ChartDescriptions[i] = chartDescr;
                }
            }
        }

        private void initStrings()
        {
            this.btnOK.Text = GuiManager.StringTable.Get("ButtonText_OK");
            this.btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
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
		/// Erforderliche Methode für die Designerunterstützung. Der Inhalt der 
		/// Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmChartPresentation));
            this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.cCPrimary = new SymeLor.GeoMarketing.Gui.Presentations.ChartControl();
            this.ultraTabPageControl2 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.cCSecondary = new SymeLor.GeoMarketing.Gui.Presentations.ChartControl();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.ckbTwoDiagrams = new System.Windows.Forms.CheckBox();
            this.ultraTabControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabControl();
            this.ultraTabSharedControlsPage1 = new Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage();
            this.panel1 = new System.Windows.Forms.Panel();
            this.ultraTabPageControl1.SuspendLayout();
            this.ultraTabPageControl2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).BeginInit();
            this.ultraTabControl1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // ultraTabPageControl1
            // 
            this.ultraTabPageControl1.Controls.Add(this.cCPrimary);
            resources.ApplyResources(this.ultraTabPageControl1, "ultraTabPageControl1");
            this.ultraTabPageControl1.Name = "ultraTabPageControl1";
            // 
            // cCPrimary
            // 
            this.cCPrimary.DrawGeoObjects = false;
            this.cCPrimary.DualMode = false;
            this.cCPrimary.ForeColor = System.Drawing.SystemColors.ControlText;
            resources.ApplyResources(this.cCPrimary, "cCPrimary");
            this.cCPrimary.Name = "cCPrimary";
            this.cCPrimary.ChartDescriptionChanged += new System.EventHandler(this.cCPrimary_ChartDescriptionChanged);
            this.cCPrimary.DrawGeoObjectsChanged += new SymeLor.GeoMarketing.Gui.Presentations.ChartControl.DrawGeoObjectEventHandler(this.cCPrimary_DrawGeoObjectsChanged);
            this.cCPrimary.LegendChanged += new System.EventHandler(this.cCPrimary_LegendChanged);
            // 
            // ultraTabPageControl2
            // 
            this.ultraTabPageControl2.Controls.Add(this.cCSecondary);
            resources.ApplyResources(this.ultraTabPageControl2, "ultraTabPageControl2");
            this.ultraTabPageControl2.Name = "ultraTabPageControl2";
            // 
            // cCSecondary
            // 
            resources.ApplyResources(this.cCSecondary, "cCSecondary");
            this.cCSecondary.DrawGeoObjects = false;
            this.cCSecondary.DualMode = false;
            this.cCSecondary.Name = "cCSecondary";
            this.cCSecondary.ChartDescriptionChanged += new System.EventHandler(this.cCSecondary_ChartDescriptionChanged);
            this.cCSecondary.DrawGeoObjectsChanged += new SymeLor.GeoMarketing.Gui.Presentations.ChartControl.DrawGeoObjectEventHandler(this.cCSecondary_DrawGeoObjectsChanged);
            this.cCSecondary.LegendChanged += new System.EventHandler(this.cCSecondary_LegendChanged);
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
            // ckbTwoDiagrams
            // 
            resources.ApplyResources(this.ckbTwoDiagrams, "ckbTwoDiagrams");
            this.ckbTwoDiagrams.Checked = true;
            this.ckbTwoDiagrams.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckbTwoDiagrams.Name = "ckbTwoDiagrams";
            this.ckbTwoDiagrams.CheckedChanged += new System.EventHandler(this.ckbTwoDiagrams_CheckedChanged);
            // 
            // ultraTabControl1
            // 
            this.ultraTabControl1.Controls.Add(this.ultraTabSharedControlsPage1);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl1);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl2);
            resources.ApplyResources(this.ultraTabControl1, "ultraTabControl1");
            this.ultraTabControl1.UseFlatMode = Infragistics.Win.DefaultableBoolean.True;
            this.ultraTabControl1.MaxVisibleTabRows = 1;
            this.ultraTabControl1.Name = "ultraTabControl1";
            this.ultraTabControl1.SharedControlsPage = this.ultraTabSharedControlsPage1;
            this.ultraTabControl1.Style = Infragistics.Win.UltraWinTabControl.UltraTabControlStyle.VisualStudio2005Toolbox;
            this.ultraTabControl1.TabOrientation = Infragistics.Win.UltraWinTabs.TabOrientation.LeftTop;
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab1 = new Infragistics.Win.UltraWinTabControl.UltraTab(true);
            ultraTab1.Key = "Primary";
            ultraTab1.TabPage = this.ultraTabPageControl1;
            resources.ApplyResources(ultraTab1, "ultraTab1");
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab2 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            ultraTab2.Key = "Secondary";
            ultraTab2.TabPage = this.ultraTabPageControl2;
            resources.ApplyResources(ultraTab2, "ultraTab2");
            this.ultraTabControl1.Tabs.AddRange(new Infragistics.Win.UltraWinTabControl.UltraTab[] {
            ultraTab1,
            ultraTab2});
            // 
            // ultraTabSharedControlsPage1
            // 
            resources.ApplyResources(this.ultraTabSharedControlsPage1, "ultraTabSharedControlsPage1");
            this.ultraTabSharedControlsPage1.Name = "ultraTabSharedControlsPage1";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.ckbTwoDiagrams);
            this.panel1.Controls.Add(this.btnCancel);
            this.panel1.Controls.Add(this.btnOK);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // frmChartPresentation
            // 
            this.AcceptButton = this.btnOK;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.ultraTabControl1);
            this.Name = "frmChartPresentation";
            this.VisibleChanged += new System.EventHandler(this.frmChartPresentation_VisibleChanged);
            this.ultraTabPageControl1.ResumeLayout(false);
            this.ultraTabPageControl2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
            this.ultraTabControl1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion

        /// <summary>
        /// Validates first, so an invalid description leaves the dialog open and changes nothing.
        /// Any exception, including one rethrown after a rollback, is reported, and the dialog
        /// stays open.
        /// </summary>
        private void btnOK_Click(object sender, System.EventArgs e) 
		{
			try 
			{
                if (this.descriptionOK())
                {
                    // Runs before the transaction, so DialogManager keeps this description even if
                    // applying it fails.
                    DialogManager.Instance.AddChartPresentationDescription(_MapLayer.Layer.Key, _ChartPresentationDescription);

                    // Initialize, Activate and the legend flag are applied in a single
                    // transaction; if any of them throws, everything is rolled back.
                    _MapLayer.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");
                    try
                    {
                        _MapLayer.Presentations.Charts.Initialize(_ChartPresentationDescription);
                        _MapLayer.Presentations.Charts.Activate();
                        // Only the primary control's legend setting is applied; the legend
                        // handlers keep the secondary control's setting matched to it.
                        _MapLayer.IsLegendVisible = cCPrimary.ShowLegend;
                        _MapLayer.Map.Layout.CommitTransaction();
                    }
                    catch
                    {
                        _MapLayer.Map.Layout.RollbackTransaction();
                        throw;
                    }

                    // Set explicitly because the OK button has no DialogResult in the designer.
                    DialogResult = DialogResult.OK;

                    this.Close();
                }
			} 
			catch (Exception ex) {
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

        /// <summary>
        /// Checks the charts in order and stops at the first failure with a warning. Count chart
        /// types need a non-zero UnitsPerCube, every chart needs at least one column, and a
        /// required column count above zero must be met exactly. For example, a type that requires
        /// 3 columns but has 2 shows ColumnCountWrongN with "3"; a required count of 0 allows any
        /// number of columns.
        /// </summary>
        private bool descriptionOK()
        {
            foreach (SymeLor.GeoMarketing.Api.ChartDescription chartDescription in _ChartPresentationDescription.ChartDescriptions)
            {
                switch (chartDescription.Type)
                {
                    case SymeLor.GeoMarketing.Api.ChartType.Count2D:
                    case SymeLor.GeoMarketing.Api.ChartType.Count25D:
                    case SymeLor.GeoMarketing.Api.ChartType.Count3D:
                    case SymeLor.GeoMarketing.Api.ChartType.MultiCount:
                    case SymeLor.GeoMarketing.Api.ChartType.MultiCount25D:
                        if (chartDescription.UnitsPerCube == 0)
                        {
                            MessageBox.Show(this, GuiManager.StringTable.Get("UnitsPerCubeIsZero"), GuiManager.StringTable.Get("ChartConstraintsErrorCaption"),
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return false;
                        }
                        break;
                    default:
                        break;
                }
                if (chartDescription.ColumnKeys.Length == 0)
                {
                    MessageBox.Show(this, GuiManager.StringTable.Get("ColumnCountZero"), GuiManager.StringTable.Get("ChartConstraintsErrorCaption"),
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                if (_MapLayer.Presentations.Charts.GetRequiredColumnCount(chartDescription.Type) > 0 &&
                    _MapLayer.Presentations.Charts.GetRequiredColumnCount(chartDescription.Type) != chartDescription.ColumnKeys.Length)
                {
                    // A requirement of one column gets its own message; any larger number is
                    // passed into the text.
                    if (_MapLayer.Presentations.Charts.GetRequiredColumnCount(chartDescription.Type) == 1)
                    {
                        MessageBox.Show(this, GuiManager.StringTable.Get("ColumnCountWrong1"), GuiManager.StringTable.Get("ChartConstraintsErrorCaption"),
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else
                    {
                        MessageBox.Show(this, GuiManager.StringTable.Get("ColumnCountWrongN", _MapLayer.Presentations.Charts.GetRequiredColumnCount(chartDescription.Type).ToString()), GuiManager.StringTable.Get("ChartConstraintsErrorCaption"),
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Activates both controls' listeners on the first visible change, after init has bound
        /// them; later show or hide changes do nothing.
        /// </summary>
        private void frmChartPresentation_VisibleChanged(object sender, System.EventArgs e)
        {
            try
            {
                if (!_Done)
                {
                    if (this.Visible)
                    {
                        this.cCPrimary.ActivateListeners();
                        this.cCSecondary.ActivateListeners();
                        _Done = true;
                    }
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Keeps the description's array length in line with the checkbox: one chart when
        /// unchecked, two when checked.
        /// </summary>
        private void ckbTwoDiagrams_CheckedChanged(object sender, System.EventArgs e)
        {
            try
            {
                if (ckbTwoDiagrams.Checked)
                {
                    // Extends the array only from exactly one chart, adding the kept or default
                    // second chart; an existing second chart is left as it is.
                    if (_ChartPresentationDescription.ChartDescriptions.Length == 1)
                    {
                        SymeLor.GeoMarketing.Api.ChartDescription staticChartDescr = _ChartPresentationDescription.ChartDescriptions[0];
                        _ChartPresentationDescription.ChartDescriptions = new ChartDescription[2] {staticChartDescr, _SecondChartDescription};
                    }
                    Size newSize = this.ClientSize;
                    // Grows the client area so the full tab control plus the button panel fits and
                    // the Secondary tab can be reached.
                    newSize.Height = this.ultraTabControl1.Height + this.panel1.Height;
                    this.ClientSize = newSize;
                    this.ultraTabControl1.Tabs["Secondary"].Visible = true;
                    cCPrimary.DualMode = true;
                    cCSecondary.DualMode = true;
                }
                else
                {
                    // Moves the second chart into _SecondChartDescription before trimming the
                    // array, so it is not lost.
                    if (_ChartPresentationDescription.ChartDescriptions.Length == 2)
                    {
                        SymeLor.GeoMarketing.Api.ChartDescription staticChartDescr = _ChartPresentationDescription.ChartDescriptions[0];
                        _SecondChartDescription = _ChartPresentationDescription.ChartDescriptions[1];
                        _ChartPresentationDescription.ChartDescriptions = new ChartDescription[1] {staticChartDescr};
                    }
                    Size newSize = this.ClientSize;
                    // Shrinks the form to the primary chart control plus the button panel, with
                    // one extra pixel.
                    newSize.Height = this.cCPrimary.Height + this.panel1.Height + 1;
                    this.ClientSize = newSize;
                    cCPrimary.DualMode = false;
                    cCSecondary.DualMode = false;
                    this.ultraTabControl1.Tabs["Secondary"].Visible = false;
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// A change in either chart refreshes both views, because in dual mode each view can depend
        /// on the other chart.
        /// </summary>
        private void cCPrimary_ChartDescriptionChanged(object sender, EventArgs e)
        {
            try
            {
                this.cCPrimary.initView();
                this.cCSecondary.initView();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Keeps the geo-object drawing flag equal in both controls; the secondary handler below
        /// does the reverse.
        /// </summary>
        private void cCPrimary_DrawGeoObjectsChanged(bool draw)
        {
            try
            {
                this.cCSecondary.DrawGeoObjects = draw;
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void cCSecondary_ChartDescriptionChanged(object sender, EventArgs e)
        {
            try
            {
                this.cCPrimary.initView();
                this.cCSecondary.initView();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void cCSecondary_DrawGeoObjectsChanged(bool draw)
        {
            try
            {
                this.cCPrimary.DrawGeoObjects = draw;
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Copies the primary control's legend choice into the secondary control, and the secondary
        /// handler below copies it back the other way, so the single legend flag applied on OK
        /// matches both.
        /// </summary>
        private void cCPrimary_LegendChanged(object sender, EventArgs e)
        {
            try
            {
                this.cCSecondary.reInitLegend(this.cCPrimary.ShowLegend);
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void cCSecondary_LegendChanged(object sender, EventArgs e)
        {
            try
            {
                this.cCPrimary.reInitLegend(this.cCSecondary.ShowLegend);
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }
    }
}
