/*
 * Shows and edits the application's settings as an options control split into pages. Initialize
 * copies the given Settings into a private working copy, fills the lists and combos, writes the
 * copy into the controls, appends plugin category panels and only then attaches the change
 * handlers. The category list shows one panel at a time inside panel1. TextChanged handlers keep
 * the numeric boxes parsable by falling back to backup fields. OnOk raises a confirming event,
 * reads the controls back with ControlsToSettings and hands the copy to CopyWithCheck on the live
 * settings; Cancel re-runs Initialize. The working copy is null until Initialize has run.
 */
namespace SymeLor.GeoMarketing.Gui.Controls
{
	using System;
    using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Drawing;
	using System.Windows.Forms;
    using Infragistics.Win.UltraWinGrid;
    using SymeLor.GeoMarketing.Api;
    using FarPoint.Win.Spread;
    using FarPoint.Win.Spread.CellType;
	using Infragistics.Win.UltraWinToolbars;
    using System.Reflection;

	/// <summary>
	/// Zusammenfassung für OptionsControl.
	/// </summary>
	internal class OptionsControl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// The working copy built in Initialize; all controls read from and write to it, and only
		/// OnOk passes it on to the application's settings. It is null until the first Initialize.
		/// </summary>
		private Settings _settings;
		/// <summary>
		/// Last accepted print overlap, always kept between 0 and 100 by
		/// Handle_txtPrintOverlap_TextChanged and written back into the box when its text fails to
		/// parse.
		/// </summary>
		private int _PrintOverlap;
		/// <summary>
		/// Last auto-save minute count that parsed as an integer; Handle_tbAutoSave_TextChanged
		/// puts it back into the box when the text stops parsing.
		/// </summary>
		private int _AutoSaveTime;
        /// <summary>
        /// Last parsable buffer value in the display unit, seeded by Initialize and restored into
        /// tbBuffer by Handle_tb_TextChanged on bad input.
        /// </summary>
        private double _InfoBuffer;
        /// <summary>
        /// Last parsable radius value in the display unit, handled the same way as the buffer
        /// value.
        /// </summary>
        private double _InfoRadius;
        /// <summary>
        /// Last parsable drive distance in the display unit, handled the same way as the buffer
        /// value.
        /// </summary>
        private double _InfoDriveDistance;
        /// <summary>
        /// Last parsable drive time in minutes, restored into tbDriveTime on bad input.
        /// </summary>
        private float _InfoDriveTime;
        /// <summary>
        /// True while the handlers of EnableListeners are attached; both EnableListeners and
        /// DisableListeners check it, so calls in any order attach or detach each handler once.
        /// </summary>
        private bool _EventHandlerAttached = false;

        private System.ComponentModel.IContainer components;
        private Panel pnlLanguage;
        private ComboBox cbUILanguage;
        private Label label20;
        private Panel pnlInfoTools;
        private GroupBox groupBox2;
        private Label label12;
        private Label label13;
        private TextBox tbDriveTime;
        private TextBox tbDriveDistance;
        private Label lblDriveTime;
        private Label lblDriveDistance;
        private GroupBox groupBox1;
        private Label label14;
        private Label label15;
        private TextBox tbRadius;
        private TextBox tbBuffer;
        private Label lblRadius;
        private Label lblBuffer;
        private Panel pnlAutoSave;
        private TextBox tbAutoSave;
        private Label lbAutoSave;
        private CheckBox ckbAutoSave;
        private Panel pnlLayoutTemplateOptions;
        private Button btnPortrait;
        private TextBox tbPortrait;
        private Button btnLandscape;
        private TextBox tbLandscape;
        private Label lbLandscape;
        private Label lbPortrait;
        private CheckBox ckbUseDefaultLayoutTemplates;
        
        private Panel pnlBackgroundProjectsOptions;
        private CheckedListBox clbBackgroundProjects;
        private Label label11;
        private CheckBox cbAll;
        private Panel pnlApplicationStart;
        private CheckBox ckbRestoreWorkspace;
        private CheckBox ckbFullScreenMapping;
        private ComboBox cbNewProject;
        private Label label16;
        private Button btnSearchApplicationStartProject;
        private TextBox txtApplicationStartProject;
        private Label label5;
        private ComboBox cmbApplicationStartAction;
        private Label label1;
        
        private Panel pnlPrint;
        private TextBox txtPrintOverlap;
        private Label label4;
        private CheckBox chkAdjustPrint;
        private Panel pnlUnits;
        private ComboBox cmbDistanceDisplayUnits;
        private Label label9;
        private ComboBox cmbCoordinateDisplayStyle;
        private Label label7;
        private Panel pnlDirectories;
        private Button btnSearchBackgroundMapsPath;
        private TextBox txtBackgroundMapsPath;
        private Label label8;
        private Button btnSearchTemplatePath;
        private Button btnSearchProjectPath;
        private TextBox txtTemplatePath;
        private TextBox txtProjectPath;
        private Label label3;
        private Label label2;
        private Button btnSearchImportPath;
        private TextBox txtImportPath;
        private Label label10;
        private Button btnSearchExportPath;
        private TextBox txtExportPath;
        private Label label6;
        private Panel pnlGeneral;
        private ComboBox cmbDrawCache;
        private CheckBox ckbShiftElementsUnderTable;
        private CheckBox ckbDynamicNavigation;
        private CheckBox chkShowWarningBeforeDeleteteLayerObjects;
        private CheckBox chkCreateGroupForNewMapLayers;
        private CheckBox chkShowQuickInfos;
        private ComboBox cmbQuickInfoMode;
        private CheckBox chkActivateMapOnLoad;
        private Label label17;
        private ListBox lstCategory;
		/// <summary>
		/// Plugin panels added by the last AddPluginOptionSets call.
		/// RemovePluginPanelsFromControlsCollection uses the list to take them out of panel1 before
		/// a new set is added.
		/// </summary>
		private Collection<Panel> _PluginPanels = new Collection<Panel>();

		private Button btnCancel;

        private Label lbTitle;
        private Panel panel1;
        private Label label33;
        private Label label25;
        private Label label27;
        private Label label21;
        private Label label24;
        private Label label26;
        private Label label19;
        private Label label23;
        private Label label22;
        private Label label18;
        private ToolTip toolTip1;
        private CheckBox ckbLRUProject;
        private CheckBox ckbLRUImport;
        private CheckBox ckbLRUExport;
        private Button btnShortcuts;
        private Panel pnlDistrictingTools;
        private Label label28;
        /// <summary>
        /// Grid for the districting levels: column 0 holds the 1-based level number, column 1 the
        /// layer name and column 2 the object name pattern.
        /// </summary>
        private FarPoint.Win.Spread.FpSpread fpSpread1;
        private FarPoint.Win.Spread.SheetView fpSpread1_Sheet1;
        private Button btnAdd;
        private Button btnRemove;
        
        private NumericUpDown nudLayoutSnapSize;
        private CheckBox ckbSnapOnGrid;
        private Label label29;
        private CheckBox ckbSnapOnLayoutElements;
        private Button btnKeyboardShortcuts;

        /// <summary>
        /// The cbAll state last handled by Handle_cbAll_CheckedChanged; it decides what an
        /// Unchecked state means. It starts as Indeterminate, so an Unchecked state seen before any
        /// other state turns cbAll to Checked.
        /// </summary>
        CheckState _PreviousCheckState = CheckState.Indeterminate;


        #region public 

        /// <summary>
        /// Only builds the controls; the page holds no settings and no handlers from
        /// EnableListeners until Initialize is called.
        /// </summary>
        public OptionsControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Public save entry used from outside the control; errors are reported inside OnOk, so
		/// this call does not throw them.
		/// </summary>
		public void SaveOptions()
		{
			this.OnOk();
		}

		/// <summary>
		/// Can run many times on the same control: the Cancel handler calls it again with the live
		/// settings, so every step below first clears what an earlier call filled.
		/// </summary>
		public void Initialize(Settings src)
		{
            // store active category to restore the same category after options dialog is reinit-ed
            int activeCategory = this.lstCategory.SelectedIndex;

            // Handlers are detached while combos, check boxes and text boxes are filled, otherwise
            // the TextChanged and CheckedChanged handlers would fire on half-loaded values and
            // could rewrite them from stale backup fields.
            this.DisableListeners();
			// Work on a private copy of src so that edits on this page touch the live settings
			// only when OnOk copies them back; Cancel relies on this by re-initialising from the
			// application settings.
			this._settings = new Settings(null);
			src.Copy(this._settings);

			// The built-in categories must be in the list before AddPluginOptionSets appends the
			// plugin entries and before the saved index is restored at the end.
			this.InitCategoryListbox();
			// The combos get their items before SettingsToControls because the SetSelIndex helpers
			// select by position; for example Meter selects index 1, which needs at least two
			// items in cmbDistanceDisplayUnits.
			this.InitUILanguageCombo();
			this.InitCoordinateDisplayStyleCombo();
			this.InitQuickInfoModeCombo();
			this.InitDrawCacheCombo();
			this.InitDistanceDisplayUnitsCombo();
			this.InitApplicationStartActionCombo();
			this.InitNewProjectCombo();
			// The project list is filled before SettingsToControls so that
			// clbBackgroundProjects_SetSelected finds the items whose keys it has to check.
			this.InitBackgroundProjects();

			// Runs while the handlers are detached, so filling the boxes starts no validation and
			// no dependent enabling; the direct handler calls further down take care of those.
			this.SettingsToControls();
            
			// Add plugin options
			this.RemovePluginPanelsFromControlsCollection();
			// A fresh, empty collection on each call, so categories from an earlier Initialize are
			// not added twice.
			Collection<PluginOptionsControl> _PluginOptionsControls = new Collection<PluginOptionsControl>();
            // Plugins fill this collection during the event; an empty collection simply adds no
            // categories.
            GuiComponentAccessor.Instance.Raise_BeforeShowOptionsDialog(_PluginOptionsControls);
            this.AddPluginOptionSets(_PluginOptionsControls);

            // Listeners go back on only after all controls hold their loaded values and the plugin
            // categories exist.
            this.EnableListeners();


            //FilePathDialog initialization
            txtProjectPath.ReadOnly = true;
            // The path boxes take text only from the folder and file dialogs opened by the search
            // buttons, which set Text directly; typing into them is blocked.
            txtTemplatePath.ReadOnly = true;
            txtBackgroundMapsPath.ReadOnly = true;
            txtExportPath.ReadOnly = true;
            txtImportPath.ReadOnly = true;
            tbPortrait.ReadOnly = true;
            tbLandscape.ReadOnly = true;

            // All six search buttons share one localized tool tip text from the string table.
            this.toolTip1.SetToolTip(this.btnSearchProjectPath, GuiManager.StringTable.Get("btnSearch_ToolTip"));
            this.toolTip1.SetToolTip(this.btnSearchTemplatePath, GuiManager.StringTable.Get("btnSearch_ToolTip"));
            this.toolTip1.SetToolTip(this.btnSearchExportPath, GuiManager.StringTable.Get("btnSearch_ToolTip"));
            this.toolTip1.SetToolTip(this.btnSearchImportPath, GuiManager.StringTable.Get("btnSearch_ToolTip"));
            this.toolTip1.SetToolTip(this.btnPortrait, GuiManager.StringTable.Get("btnSearch_ToolTip"));
            this.toolTip1.SetToolTip(this.btnLandscape, GuiManager.StringTable.Get("btnSearch_ToolTip"));

            // Replaces the fixed header texts set in InitializeComponent with localized ones from
            // the string table, in the same column order as the grid contents.
            fpSpread1_Sheet1.ColumnHeader.Cells[0, 0].Text = GuiManager.StringTable.Get("TerritoryLevel");
            fpSpread1_Sheet1.ColumnHeader.Cells[0, 1].Text = GuiManager.StringTable.Get("TerritoryNamePattern");
            fpSpread1_Sheet1.ColumnHeader.Cells[0, 2].Text = GuiManager.StringTable.Get("TerritoryObjectPattern");

            // Gives each path box its loaded text as a tool tip, so a path wider than the box can
            // still be read in full.
            this.UpdatePathToolTips();
			
            // Store loaded values to be able to restore the values on a textbox TextChanged Event
			this._PrintOverlap = src.PrintOverlappingRange;
			this._AutoSaveTime = src.AutoSaveMinutes;
            // Stored distances are in metres and the text boxes show the application's display
            // unit, so the backups are converted the same way as in SettingsToControls.
            this._InfoBuffer = ApiTools.ConvertDistanceUnits(_settings.InfoToolBufferWidth, GeoLengthUnit.Meter, GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits);
            this._InfoRadius = ApiTools.ConvertDistanceUnits(_settings.InfoToolRadius, GeoLengthUnit.Meter, GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits);
            this._InfoDriveDistance = ApiTools.ConvertDistanceUnits(_settings.InfoToolDriveDistance, GeoLengthUnit.Meter, GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits);
            this._InfoDriveTime = (float)ApiTools.ConvertDistanceUnits(_settings.InfoToolDriveTime, GeoLengthUnit.Kilometer, GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits);
            // Drive time is kept in minutes and is not a distance, so the value taken from src is
            // the one that stands.
            this._InfoDriveTime = src.InfoToolDriveTime;

			// Disable textboxes that are manipulated only internally
			this.txtApplicationStartProject.ReadOnly = true;

			// Disable controls that aren't used for the moment
			this.btnSearchApplicationStartProject.Enabled = false;
			// Handle_cmbApplicationStartAction_SelectedIndexChanged, called a few lines below,
			// sets btnSearchApplicationStartProject and label5 again from the combo, so these two
			// states hold only while the start action is something other than OpenProject.
			this.label5.Enabled = false;
			this.chkShowWarningBeforeDeleteteLayerObjects.Visible = true;

			// The handlers are called directly with null event args to bring dependent enabled
			// states and the "all" check box in line with the loaded values, since they were
			// detached while the values were set.
			this.Handle_clbBackgroundProjects_SelectedIndexChanged(this, null);
			// These handlers read neither sender nor e, which is why null event arguments are
			// enough for the direct calls.
			this.Handle_ckbAutoSave_CheckedChanged(this, null);
			this.Handle_cmbApplicationStartAction_SelectedIndexChanged(this, null);
            this.Handle_ckbUseDefaultLayoutTemplates_CheckedChanged(this, null);

            //selct saved category
            if (activeCategory >= 0)
            {
                // An index from the previous call can lie past the end when fewer plugin
                // categories were added this time; for example, a saved 12 with only the 11
                // built-in entries left is skipped, and the selection made by AddPluginOptionSets
                // stays.
                if (activeCategory < this.lstCategory.Items.Count)
                {
                    this.lstCategory.SelectedIndex = activeCategory;
                }
            }
        }

        #endregion

        #region private methods

        // A distance box's text for metres: in the display unit with two decimals.
        private static string DistanceText(float metres)
        {
            // N2 uses the current culture's separators, for example "1,234.50" in English and
            // "1.234,50" in German; DistanceMetres compares a box against this same text, so both
            // must stay formatted alike.
            return ApiTools.ConvertDistanceUnits(metres, GeoLengthUnit.Meter, GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits).ToString("N2");
        }

        // The metres a distance box stands for: the stored ones while it shows them, else its text read in the display unit.
        private static float DistanceMetres(TextBox box, float stored)
        {
            // The stored value is kept when the box text equals DistanceText of it. Any other text
            // goes through double.Parse in the current culture and is converted from the display
            // unit to metres. Text that does not parse throws out of ControlsToSettings into the
            // catch in OnOk.
            return box.Text == DistanceText(stored) ? stored : (float)ApiTools.ConvertDistanceUnits(double.Parse(box.Text), GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits, GeoLengthUnit.Meter);
        }

        /// <summary>
        /// The flag keeps each handler attached at most once; attaching twice would make every
        /// event run its handler twice.
        /// </summary>
        private void EnableListeners()
        {
            if (!this._EventHandlerAttached)
            {
                //controls on the view
                this.cbAll.CheckedChanged += new System.EventHandler(this.Handle_cbAll_CheckedChanged);
                this.clbBackgroundProjects.SelectedIndexChanged += new System.EventHandler(this.Handle_clbBackgroundProjects_SelectedIndexChanged);
                this.clbBackgroundProjects.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.Handle_clbBackgroundProjects_ItemCheck);
                // The control's own KeyDown: Return saves through OnOk, and other keys are ignored
                // by the handler.
                this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Handle_frmOptions_KeyDown);
                this.btnCancel.Click += new System.EventHandler(this.Handle_btnCancel_Click);
                this.lstCategory.SelectedIndexChanged += new System.EventHandler(this.Handle_lstCategory_SelectedIndexChanged);
                this.chkShowQuickInfos.CheckedChanged += new System.EventHandler(this.Handle_chkShowQuickInfos_CheckedChanged);
                this.txtPrintOverlap.TextChanged += new System.EventHandler(this.Handle_txtPrintOverlap_TextChanged);
                this.btnSearchApplicationStartProject.Click += new System.EventHandler(this.Handle_btnSearchApplicationStartProject_Click);
                this.cmbApplicationStartAction.SelectedIndexChanged += new System.EventHandler(this.Handle_cmbApplicationStartAction_SelectedIndexChanged);
                this.btnSearchProjectPath.Click += new System.EventHandler(this.Handle_btnSearchProjectPath_Click);
                this.btnSearchTemplatePath.Click += new System.EventHandler(this.Handle_btnSearchTemplatePath_Click);
                this.btnSearchBackgroundMapsPath.Click += new System.EventHandler(this.Handle_btnSearchBackgroundMapsPath_Click);
                this.btnSearchExportPath.Click += new System.EventHandler(this.Handle_btnSearchExportPath_Click);
                this.btnSearchImportPath.Click += new System.EventHandler(this.Handle_btnSearchImportPath_Click);
                this.btnPortrait.Click += new System.EventHandler(this.Handle_btnPortrait_Click);
                this.btnLandscape.Click += new System.EventHandler(this.Handle_btnLandscape_Click);
                this.ckbUseDefaultLayoutTemplates.CheckedChanged += new System.EventHandler(this.Handle_ckbUseDefaultLayoutTemplates_CheckedChanged);
                this.ckbAutoSave.CheckedChanged += new System.EventHandler(this.Handle_ckbAutoSave_CheckedChanged);
                this.tbAutoSave.TextChanged += new System.EventHandler(this.Handle_tbAutoSave_TextChanged);
                // One handler serves the four info tool boxes and tells them apart by sender.
                this.tbBuffer.TextChanged += new System.EventHandler(this.Handle_tb_TextChanged);
                this.tbRadius.TextChanged += new System.EventHandler(this.Handle_tb_TextChanged);
                this.tbDriveDistance.TextChanged += new System.EventHandler(this.Handle_tb_TextChanged);
                this.tbDriveTime.TextChanged += new System.EventHandler(this.Handle_tb_TextChanged);
                _EventHandlerAttached = true;
            }
        }

        /// <summary>
        /// Detaching is skipped when nothing is attached, which makes this call harmless before the
        /// first EnableListeners.
        /// </summary>
        private void DisableListeners()
        {
            // Removing with a new delegate works because C# delegates compare equal when their
            // target and method match. This list has to mirror EnableListeners entry for entry, or
            // a handler stays attached and runs during loading.
            if (_EventHandlerAttached)
            {
                //controls on the view
                this.cbAll.CheckedChanged -= new System.EventHandler(this.Handle_cbAll_CheckedChanged);
                this.clbBackgroundProjects.SelectedIndexChanged -= new System.EventHandler(this.Handle_clbBackgroundProjects_SelectedIndexChanged);
                this.clbBackgroundProjects.ItemCheck -= new System.Windows.Forms.ItemCheckEventHandler(this.Handle_clbBackgroundProjects_ItemCheck);
                this.KeyDown -= new System.Windows.Forms.KeyEventHandler(this.Handle_frmOptions_KeyDown);
                this.btnCancel.Click -= new System.EventHandler(this.Handle_btnCancel_Click);
                this.lstCategory.SelectedIndexChanged -= new System.EventHandler(this.Handle_lstCategory_SelectedIndexChanged);
                this.chkShowQuickInfos.CheckedChanged -= new System.EventHandler(this.Handle_chkShowQuickInfos_CheckedChanged);
                this.txtPrintOverlap.TextChanged -= new System.EventHandler(this.Handle_txtPrintOverlap_TextChanged);
                this.btnSearchApplicationStartProject.Click -= new System.EventHandler(this.Handle_btnSearchApplicationStartProject_Click);
                this.cmbApplicationStartAction.SelectedIndexChanged -= new System.EventHandler(this.Handle_cmbApplicationStartAction_SelectedIndexChanged);
                this.btnSearchProjectPath.Click -= new System.EventHandler(this.Handle_btnSearchProjectPath_Click);
                this.btnSearchTemplatePath.Click -= new System.EventHandler(this.Handle_btnSearchTemplatePath_Click);
                this.btnSearchBackgroundMapsPath.Click -= new System.EventHandler(this.Handle_btnSearchBackgroundMapsPath_Click);
                this.btnSearchExportPath.Click -= new System.EventHandler(this.Handle_btnSearchExportPath_Click);
                this.btnSearchImportPath.Click -= new System.EventHandler(this.Handle_btnSearchImportPath_Click);
                this.btnPortrait.Click -= new System.EventHandler(this.Handle_btnPortrait_Click);
                this.btnLandscape.Click -= new System.EventHandler(this.Handle_btnLandscape_Click);
                this.ckbUseDefaultLayoutTemplates.CheckedChanged -= new System.EventHandler(this.Handle_ckbUseDefaultLayoutTemplates_CheckedChanged);
                this.ckbAutoSave.CheckedChanged -= new System.EventHandler(this.Handle_ckbAutoSave_CheckedChanged);
                this.tbAutoSave.TextChanged -= new System.EventHandler(this.Handle_tbAutoSave_TextChanged);
                this.tbBuffer.TextChanged -= new System.EventHandler(this.Handle_tb_TextChanged);
                this.tbRadius.TextChanged -= new System.EventHandler(this.Handle_tb_TextChanged);
                this.tbDriveDistance.TextChanged -= new System.EventHandler(this.Handle_tb_TextChanged);
                this.tbDriveTime.TextChanged -= new System.EventHandler(this.Handle_tb_TextChanged);
                _EventHandlerAttached = false;
            }
        }

        /// <summary>
        /// The label and the box follow the check box. A disabled box keeps its text, and
        /// ControlsToSettings still parses and stores it as AutoSaveMinutes.
        /// </summary>
        private void Handle_ckbAutoSave_CheckedChanged(object sender, System.EventArgs e)
        {
            if (this.ckbAutoSave.Checked)
            {
                this.lbAutoSave.Enabled = true;
                this.tbAutoSave.Enabled = true;
            }
            else
            {
                this.lbAutoSave.Enabled = false;
                this.tbAutoSave.Enabled = false;
            }
        }

        /// <summary>
        /// Handles the use of default layout templates.
        /// </summary>
        private void Handle_ckbUseDefaultLayoutTemplates_CheckedChanged(object sender, System.EventArgs e)
        {
            // All six template controls follow the check box; ControlsToSettings stores both
            // template paths whether the box is checked or not.
            if (this.ckbUseDefaultLayoutTemplates.Checked)
            {
                this.lbLandscape.Enabled = true;
                this.lbPortrait.Enabled = true;
                this.tbLandscape.Enabled = true;
                this.tbPortrait.Enabled = true;
                this.btnLandscape.Enabled = true;
                this.btnPortrait.Enabled = true;
            }
            else
            {
                this.lbLandscape.Enabled = false;
                this.lbPortrait.Enabled = false;
                this.tbLandscape.Enabled = false;
                this.tbPortrait.Enabled = false;
                this.btnLandscape.Enabled = false;
                this.btnPortrait.Enabled = false;
            }
        }

        /// <summary>
        /// Handles the click-event of the btnLandscape button.
        /// </summary>
        private void Handle_btnLandscape_Click(object sender, System.EventArgs e)
        {
            // A new dialog is built per click and disposed at the end. OpenFileDialog expects its
            // Filter string in description|pattern form and throws ArgumentException when it is
            // not, so the string table entry must keep that form.
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Title = GuiManager.StringTable.Get("DlgCaption_ImportLayoutTemplate");
            openFileDialog.Filter = GuiManager.StringTable.Get("DlgFilterName_LayoutTemplates");

            // GetDirectoryName can throw on a malformed stored path; in that case the dialog just
            // opens in its default folder.
            if (this._settings.LandscapeLayoutTemplate != null)
            {
                try
                {
                    string path = System.IO.Path.GetDirectoryName(this._settings.LandscapeLayoutTemplate);
                    openFileDialog.InitialDirectory = path;
                }
                catch
                {
                }
            }
            
            if (openFileDialog.ShowDialog(this) == DialogResult.OK)
            {
                // Only the box changes here; the new path reaches
                // _settings.LandscapeLayoutTemplate when ControlsToSettings runs.
                this.tbLandscape.Text = openFileDialog.FileName;
            }

            // The tool tip is refreshed even on cancel so it always shows the current text of the
            // read-only box.
            toolTip1.SetToolTip(this.tbLandscape, this.tbLandscape.Text);            
            
            openFileDialog.Dispose();
        }

        /// <summary>
        /// Handles the click-event of the btnPortrait button.
        /// </summary>
        private void Handle_btnPortrait_Click(object sender, System.EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Title = GuiManager.StringTable.Get("DlgCaption_ImportLayoutTemplate");
            openFileDialog.Filter = GuiManager.StringTable.Get("DlgFilterName_LayoutTemplates");

            // Same start-folder rule as the landscape dialog: a bad stored path is ignored.
            if (this._settings.PortraitLayoutTemplate != null)
            {
                try
                {
                    string path = System.IO.Path.GetDirectoryName(this._settings.PortraitLayoutTemplate);
                    openFileDialog.InitialDirectory = path;
                }
                catch
                {
                }
            }
            
            // As in the landscape dialog, the box changes only on OK, and the tool tip below is
            // refreshed after a cancel too.
            if (openFileDialog.ShowDialog(this) == DialogResult.OK)
            {
                this.tbPortrait.Text = openFileDialog.FileName;
            }

            toolTip1.SetToolTip(this.tbPortrait, this.tbPortrait.Text);
            
            openFileDialog.Dispose();
        }

        /// <summary>
        /// Initializes the background project list box.
        /// </summary>
        private void InitBackgroundProjects()
        {       
            // Cleared first because Initialize runs again on Cancel and would otherwise add every
            // project a second time.
            this.clbBackgroundProjects.Items.Clear();
            
            List<BackgroundProject> projects = new List<BackgroundProject>();
            // The root is handed in as it is; GetProjects stops at once on a null root and leaves
            // the list empty.
            this.GetProjects(projects, GuiComponentAccessor.Instance.RegioApplication.BackgroundProjectTree.Root);

            // Each project is added as an object. The list box shows its ToString text, sorts by
            // it, and gives the objects back to GetSelectedBackgroundProjects and
            // clbBackgroundProjects_SetSelected.
            for (int i = 0; i < projects.Count; i++)
            {
                clbBackgroundProjects.Items.Add(projects[i]);
            }
        }

        /// <summary>
        /// Walks the tree depth first, adding projects of subfolders before those of the node
        /// itself; null nodes, folders and projects are skipped. The list box sorts its items, so
        /// the walk order does not decide the shown order.
        /// </summary>
        private void GetProjects(List<BackgroundProject> projects, BackgroundProjectTreeNode backgroundProjectTreeNode)
        {            
            if (projects != null && backgroundProjectTreeNode != null)
            {
                if (backgroundProjectTreeNode.Folders != null)
                {
                    foreach (BackgroundProjectTreeNode node in backgroundProjectTreeNode.Folders)
                    {
                        if (node != null) 
                        {
                            // Recursion depth equals folder depth; each subfolder's projects land
                            // in the same list before those of the current node.
                            this.GetProjects(projects, node);
                        }
                    }
                }

                if (backgroundProjectTreeNode.BackgroundProjects != null)
                {
                    foreach (BackgroundProject project in backgroundProjectTreeNode.BackgroundProjects)
                    {
                        if (project != null)
                        {
                            projects.Add(project);
                        }
                    }
                }
            }
        }
		

		/// <summary>
		/// Returns the working copy itself, not a duplicate, so changes made through the result
		/// reach what OnOk later copies; before Initialize it returns null.
		/// </summary>
		public Settings GetSettings()
		{
			return this._settings;
		}

        #endregion

		#region plugin options support

		/// <summary>
		/// Each plugin must supply as many names as panels; a plugin whose counts differ, or that
		/// returns null for either, is skipped as a whole.
		/// </summary>
		public void AddPluginOptionSets(Collection<PluginOptionsControl> pluginOptionsControls)
		{
			// Only the bookkeeping is reset here. Initialize has already removed the old panels
			// from panel1, and InitCategoryListbox has dropped their entries from the category
			// list.
			this._PluginPanels.Clear();

			for (int j = 0; j < pluginOptionsControls.Count; j++)
			{
				if (pluginOptionsControls[j].CategoryNames != null && 
					pluginOptionsControls[j].CategoryPanels != null && 
					pluginOptionsControls[j].CategoryNames.Count == pluginOptionsControls[j].CategoryPanels.Count)
				{
					for (int i = 0; i < pluginOptionsControls[j].CategoryNames.Count; i++)
					{
						// Panels are docked to fill panel1 and hidden, so only the category chosen
						// in the list becomes visible, like the built-in panels.
						this.panel1.Controls.Add(pluginOptionsControls[j].CategoryPanels[i]);
						pluginOptionsControls[j].CategoryPanels[i].Dock = DockStyle.Fill;
						this._PluginPanels.Add(pluginOptionsControls[j].CategoryPanels[i]);
						// Each entry ties the shown name to its panel;
						// Handle_lstCategory_SelectedIndexChanged uses the panel and
						// ActivateCategory the name.
						this.lstCategory.Items.Add(new CategoryListEntry(pluginOptionsControls[j].CategoryNames[i], pluginOptionsControls[j].CategoryPanels[i]));
						pluginOptionsControls[j].CategoryPanels[i].Visible = false;
					}
				}
			}

			// Selecting the first category again hides the freshly added plugin panels and shows
			// the general page; Initialize may afterwards restore the previous selection.
			this.lstCategory.SelectedIndex = 0;
		}

		/// <summary>
		/// Matches the category name exactly, case included; an unknown name leaves the selection
		/// unchanged.
		/// </summary>
		public void ActivateCategory(string categoryName)
		{			
			// Every list item is a CategoryListEntry, since InitCategoryListbox and
			// AddPluginOptionSets add nothing else. Setting SelectedItem runs the category handler
			// while it is attached, which shows the matching panel.
			foreach (CategoryListEntry entry in this.lstCategory.Items)
			{
				if (entry.CategoryName.Equals(categoryName))
				{
					this.lstCategory.SelectedItem = entry;
					return;
				}
			}
		}

		#endregion
		
		private void SettingsToControls()
		{
            // Runs with the handlers from EnableListeners detached, so none of the TextChanged
            // validators or CheckedChanged handlers wired there react to the values written here.
            this.tbPortrait.Text = this._settings.PortraitLayoutTemplate;
            this.tbLandscape.Text = this._settings.LandscapeLayoutTemplate;
            this.ckbUseDefaultLayoutTemplates.Checked = this._settings.UseDefaultTemplates;
			this.txtProjectPath.Text = this._settings.ProjectPath;
			this.txtTemplatePath.Text = this._settings.TemplatePath;
			this.txtBackgroundMapsPath.Text = this._settings.BackgroundMapsPath;
			this.txtExportPath.Text = this._settings.ExportPath;
			this.txtImportPath.Text = this._settings.ImportPath;
			// Each combo is selected through its SetSelIndex helper; a value the helper has no
			// case for leaves that combo at -1, because its items were just cleared and re-added.
			this.CoordinateDisplayStyleCombo_SetSelIndex(this._settings.CoordinateDisplayStyle);
            this.chkAdjustPrint.Checked = _settings.AdjustPrint;
            // Written as a plain integer in the current culture, which
            // Handle_txtPrintOverlap_TextChanged and ControlsToSettings parse back with int.Parse.
            this.txtPrintOverlap.Text = this._settings.PrintOverlappingRange.ToString();
			this.chkActivateMapOnLoad.Checked = _settings.ActivateMapOnLoad;
			this.QuickInfoModeCombo_SetSelIndex(this._settings.QuickInfoMode);
			this.DrawCacheStrategyCombo_SetSelIndex(this._settings.DrawCacheStrategy);
			this.chkShowQuickInfos.Checked = _settings.ShowQuickInfo;
            this.DistanceDisplayUnitsCombo_SetSelIndex(_settings.DistanceDisplayUnits);
			// Set here directly because Handle_chkShowQuickInfos_CheckedChanged is detached while
			// loading.
			this.cmbQuickInfoMode.Enabled = chkShowQuickInfos.Checked;
            this.chkCreateGroupForNewMapLayers.Checked = this._settings.CreateGroupForNewMapLayers;
            this.ApplicationStartActionCombo_SetSelIndex(_settings.ApplicationStartAction);
            this.NewProjectCombo_SetSelIndex(_settings.NewProjectAction);
            this.txtApplicationStartProject.Text = _settings.ApplicationStartProject;
			// The start-project box is usable only while the start action is to open a specific
			// project.
			this.txtApplicationStartProject.Enabled = _settings.ApplicationStartAction == ApplicationStartAction.OpenProject;
			// The project list was refilled just before, so all items start unchecked and only the
			// keys listed in the settings get checked.
			this.clbBackgroundProjects_SetSelected(_settings.DefaultBackgroundProjects);
			this.chkShowWarningBeforeDeleteteLayerObjects.Checked = _settings.ShowWarningBeforeDeleteLayerObjects;
			this.ckbAutoSave.Checked = _settings.AutoSave;
			// Written as a plain integer, the form Handle_tbAutoSave_TextChanged and
			// ControlsToSettings read back.
			this.tbAutoSave.Text = _settings.AutoSaveMinutes.ToString();
			this.ckbDynamicNavigation.Checked = _settings.AdjustNavigation;
			this.ckbShiftElementsUnderTable.Checked = _settings.ShiftElementsUnderTable;
			this.ckbFullScreenMapping.Checked = _settings.FullScreenMapping;
			this.ckbRestoreWorkspace.Checked = _settings.RestoreWorkspace;
            // Stored in metres, shown in the display unit with two decimals; for example 5000 m
            // shown in metres reads "5,000.00" in an English culture.
            this.tbBuffer.Text = DistanceText(_settings.InfoToolBufferWidth); // Convert into default unit
            this.tbRadius.Text = DistanceText(_settings.InfoToolRadius);
            this.tbDriveDistance.Text = DistanceText(_settings.InfoToolDriveDistance);
            // Drive time is shown as is, without unit conversion.
            this.tbDriveTime.Text = ((double)_settings.InfoToolDriveTime).ToString("N2");
            // The unit labels follow the live application settings, not the Units combo on this
            // page; picking another unit there relabels nothing until the page is saved and filled
            // again.
            this.label14.Text = GuiTools.GetDistanceUnitString(GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits);
            this.label15.Text = GuiTools.GetDistanceUnitString(GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits);
            this.label13.Text = GuiTools.GetDistanceUnitString(GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits);
            // The drive time label shows a minutes unit text, matching the unconverted drive time
            // above.
            this.label12.Text = GuiTools.GetMinutesUnitString();


            // Culture strings are compared without case, so "de" in the settings matches "DE" from
            // the configured list; no match leaves the combo without a selection.
            foreach(CultureInfoWrapper culture in this.cbUILanguage.Items)
            { 
                if (culture.CultureString.ToUpper().Equals(_settings.Culture.ToUpper()))
                {
                    this.cbUILanguage.SelectedItem = culture;
                    break;
                }
            }
            
            // The CheckedChanged handlers of these three boxes are wired in InitializeComponent
            // and stay attached, so setting them here already enables or disables the matching
            // path box and search button.
            this.ckbLRUImport.Checked = _settings.LRUImport;
            this.ckbLRUExport.Checked = _settings.LRUExport;
            this.ckbLRUProject.Checked = _settings.LRUProject;
            // German names are the default; the English set is used only when the culture is "EN".
            String[] territoryLayerNames = _settings.TerritoryLayerNames_de;
            String[]  territoryObjectPatternNames = _settings.TerritoryObjectPattern_de;

            // The compare is exact after ToUpper, so "en" or "En" selects the English set, while a
            // culture string such as "en-US" falls back to the German one.
            if (_settings.Culture.ToUpper().Equals("EN"))
            {
                territoryLayerNames = _settings.TerritoryLayerNames_en;
                territoryObjectPatternNames = _settings.TerritoryObjectPattern_en;
            }

            // The grid gets as many rows as the longer of the two arrays; in rows beyond the
            // shorter array that column stays as it was. Column 0 holds the 1-based level number.
            int iterations = Math.Max(territoryLayerNames.Length, territoryObjectPatternNames.Length);           
            // Replaces the row count of the grid, including the five rows set up in
            // InitializeComponent; for example, four layer names and six patterns give six rows.
            this.fpSpread1_Sheet1.RowCount = iterations;

            for(int i = 0; i < iterations; i++)
            {
                // Level numbers start at 1; btnAdd_Click continues this numbering for new rows.
                this.fpSpread1_Sheet1.Cells[i,0].Text = (i+1).ToString();
                if (i < territoryLayerNames.Length)
                {
                    this.fpSpread1_Sheet1.Cells[i, 1].Text = territoryLayerNames[i];
                }

                if (i < territoryObjectPatternNames.Length)
                {
                    this.fpSpread1_Sheet1.Cells[i, 2].Text = territoryObjectPatternNames[i];
                }
            }
            
            // The stored snap size is 100 times the displayed value, so a stored 500 shows as 5;
            // integer division drops any remainder below 100.
            nudLayoutSnapSize.Value = this._settings.LayoutSnapSize / 100;
            ckbSnapOnGrid.Checked = this._settings.SnapOnGrid;
            ckbSnapOnLayoutElements.Checked = this._settings.SnapOnLayoutElements;
		}

		/// <summary>
		/// Checks every list item whose key is in defaultProjects. If none matches, for example
		/// with an empty array, all items are checked, so at least one background project is always
		/// selected.
		/// </summary>
		private void clbBackgroundProjects_SetSelected(string[] defaultProjects)
		{
			// Keys are compared with string equality, which is ordinal and case-sensitive. The
			// handlers are detached while this runs, so the ItemCheck guard plays no part here.
			for (int i=0; i<this.clbBackgroundProjects.Items.Count; i++)
			{
				if(this.clbBackgroundProjects.Items[i] is BackgroundProject)
				{
					for (int j = 0; j < defaultProjects.Length; j++)
					{
						if(((BackgroundProject)this.clbBackgroundProjects.Items[i]).BackgroundProjectKey == defaultProjects[j])
						{
							this.clbBackgroundProjects.SetItemChecked(i, true);
							break;
						}
					}
				}
			}

			// With an empty list the fallback loop does nothing and no project is checked.
			if(this.clbBackgroundProjects.CheckedItems.Count == 0)
			{
				for (int i=0; i<this.clbBackgroundProjects.Items.Count; i++)
				{
					this.clbBackgroundProjects.SetItemChecked(i, true);
				}
			}
		}
		
		/// <summary>
		/// Copies every control back into the private settings copy. int.Parse and double.Parse
		/// throw on text that does not parse; OnOk catches this.
		/// </summary>
		private void ControlsToSettings()
		{
			// Fields are written in order, so a parse failure part way down leaves the earlier
			// fields already changed in _settings; OnOk then skips CopyWithCheck, and the live
			// settings keep their old values.
			this._settings.ProjectPath = this.txtProjectPath.Text;
			this._settings.TemplatePath = this.txtTemplatePath.Text.ToString();
			this._settings.BackgroundMapsPath = this.txtBackgroundMapsPath.Text;
			this._settings.ExportPath = this.txtExportPath.Text;
			this._settings.ImportPath = this.txtImportPath.Text;
			// Combo values go through the FromCombo helpers, which map each index back to the
			// value its SetSelIndex counterpart selected, with a default for -1.
			this._settings.CoordinateDisplayStyle = CoordinateDisplayStyleFromCombo();
            this._settings.AdjustPrint = chkAdjustPrint.Checked;
			// The box holds an integer from 0 to 100 while its handler is attached, so this parse
			// normally succeeds.
			this._settings.PrintOverlappingRange = int.Parse(this.txtPrintOverlap.Text);
			this._settings.ActivateMapOnLoad = this.chkActivateMapOnLoad.Checked;
			this._settings.QuickInfoMode = QuickInfoModeFromCombo();
			this._settings.DrawCacheStrategy = DrawCacheStrategyFromCombo();
			this._settings.ShowQuickInfo = this.chkShowQuickInfos.Checked;
			this._settings.DistanceDisplayUnits = DistanceDisplayUnitsFromCombo();
			this._settings.CreateGroupForNewMapLayers = this.chkCreateGroupForNewMapLayers.Checked;
			this._settings.ApplicationStartAction = ApplicationStartActionFromCombo();
			this._settings.NewProjectAction = NewProjectActionFromCombo();
			// The start project is kept only for the OpenProject action; any other action stores
			// an empty string.
			this._settings.ApplicationStartProject = (this._settings.ApplicationStartAction == ApplicationStartAction.OpenProject) ? this.txtApplicationStartProject.Text : "";
			// GetSelectedBackgroundProjects never returns an empty list while projects exist,
			// since it falls back to all keys.
			this._settings.DefaultBackgroundProjects = GetSelectedBackgroundProjects();
			this._settings.ShowWarningBeforeDeleteLayerObjects = chkShowWarningBeforeDeleteteLayerObjects.Checked;
            this._settings.UseDefaultTemplates = ckbUseDefaultLayoutTemplates.Checked;
            this._settings.LandscapeLayoutTemplate = tbLandscape.Text;
            this._settings.PortraitLayoutTemplate = tbPortrait.Text;
			// Parsed even while auto-save is switched off, because the disabled box keeps its last
			// text.
			this._settings.AutoSaveMinutes = int.Parse(this.tbAutoSave.Text);
			this._settings.AutoSave = this.ckbAutoSave.Checked;
			this._settings.AdjustNavigation = ckbDynamicNavigation.Checked;
			this._settings.ShiftElementsUnderTable = ckbShiftElementsUnderTable.Checked;
			this._settings.FullScreenMapping = ckbFullScreenMapping.Checked;
			this._settings.RestoreWorkspace = ckbRestoreWorkspace.Checked;
            // The reverse of the display conversion: user input in the display unit is stored in
            // metres as a float. A box left as shown keeps the stored metres, which its two decimals
            // would round (1234 m shown as 1.23 km came back as 1230 m).
            this._settings.InfoToolBufferWidth = DistanceMetres(this.tbBuffer, _settings.InfoToolBufferWidth);
            this._settings.InfoToolRadius = DistanceMetres(this.tbRadius, _settings.InfoToolRadius);
            this._settings.InfoToolDriveDistance = DistanceMetres(this.tbDriveDistance, _settings.InfoToolDriveDistance);
            // Drive time is stored in minutes as typed, without the unit conversion the distances
            // get, matching how SettingsToControls shows it.
            this._settings.InfoToolDriveTime = float.Parse(this.tbDriveTime.Text);

            // Set only when a language is selected and it differs, ignoring case, from the culture
            // held before this save; it decides below which language set receives the grid.
            bool bCultureChanged = false;

            // The culture check must happen before Culture is overwritten, because the grid rows
            // still hold the names of the language that was shown when the page was filled. It
            // compares without case, as SettingsToControls matched the combo entry ("DE" is "de").
            // Without a selection (a stored culture that matches no entry) the culture is kept.
            CultureInfoWrapper selectedCulture = (CultureInfoWrapper)this.cbUILanguage.SelectedItem;
            if (selectedCulture != null)
            {
                if (this._settings.Culture.ToUpper() != selectedCulture.CultureString.ToUpper())
                {
                    bCultureChanged = true;
                }

                // The selected wrapper's CultureString is stored exactly as configured, case
                // included.
                this._settings.Culture = selectedCulture.CultureString;
            }

            this._settings.LRUImport = this.ckbLRUImport.Checked;
            this._settings.LRUExport = this.ckbLRUExport.Checked;
            this._settings.LRUProject = this.ckbLRUProject.Checked;

            // Stored as 100 times the up-down value, the inverse of the division in
            // SettingsToControls: 5 is stored as 500.
            _settings.LayoutSnapSize = (int)nudLayoutSnapSize.Value * 100;
            _settings.SnapOnGrid = ckbSnapOnGrid.Checked;
            _settings.SnapOnLayoutElements = ckbSnapOnLayoutElements.Checked;

            // One entry per grid row, in row order; empty cells are stored as empty strings, so
            // rows added with btnAdd_Click are saved even when left blank.
            String[] territoryLayerNames = new String[this.fpSpread1_Sheet1.RowCount];
            String[] territoryObjectPatternNames = new String[this.fpSpread1_Sheet1.RowCount];
            int iterations = Math.Max(territoryLayerNames.Length, territoryObjectPatternNames.Length);

            for (int i = 0; i < this.fpSpread1_Sheet1.RowCount; i++)
            {
                territoryLayerNames[i] = this.fpSpread1_Sheet1.Cells[i, 1].Text;
                territoryObjectPatternNames[i] = this.fpSpread1_Sheet1.Cells[i, 2].Text;
            }

            // With an unchanged culture the grid is saved to the set of that culture. After a
            // change it goes to the set of the old language: a new culture "DE" means the grid
            // showed the English set, anything else means it showed the German set.
            if (!bCultureChanged)
            {
                if (this._settings.Culture.ToUpper().Equals("EN"))
                {
                    _settings.TerritoryLayerNames_en = territoryLayerNames;
                    _settings.TerritoryObjectPattern_en = territoryObjectPatternNames;
                }
                else
                {
                    _settings.TerritoryLayerNames_de = territoryLayerNames;
                    _settings.TerritoryObjectPattern_de = territoryObjectPatternNames;
                }                
            }
            else
            {
                if (this._settings.Culture.ToUpper().Equals("DE"))
                {
                    _settings.TerritoryLayerNames_en = territoryLayerNames;
                    _settings.TerritoryObjectPattern_en = territoryObjectPatternNames;
                }
                else
                {
                    _settings.TerritoryLayerNames_de = territoryLayerNames;
                    _settings.TerritoryObjectPattern_de = territoryObjectPatternNames;
                }  
            }
		}

		/// <summary>
		/// Returns the keys of the checked projects; with none checked, the keys of all projects
		/// are returned, matching the rule in clbBackgroundProjects_SetSelected.
		/// </summary>
		private String[] GetSelectedBackgroundProjects()
		{
			// All checked items are BackgroundProject objects added by InitBackgroundProjects. The
			// keys follow the list's sorted order, not the order of DefaultBackgroundProjects.
			String[] projects = new String[this.clbBackgroundProjects.CheckedItems.Count];
			for (int i=0; i<projects.Length; i++)
			{
				projects[i] = ((BackgroundProject)this.clbBackgroundProjects.CheckedItems[i]).BackgroundProjectKey;
			}

			if(projects.Length == 0) //if no background project was checked add all project to the controls.ControlsToSettings
			{
				projects = new String[this.clbBackgroundProjects.Items.Count];
				for (int i=0; i<projects.Length; i++)
				{
					projects[i] = ((BackgroundProject)this.clbBackgroundProjects.Items[i]).BackgroundProjectKey;
				}
			}
			return projects;
		}



		#region Kategorien

		/// <summary>
		/// The order here fixes the list indexes that Initialize saves and restores; plugin
		/// categories are always appended after these eleven entries.
		/// </summary>
		private void InitCategoryListbox()
		{
			this.lstCategory.Items.Clear();
			
			this.lstCategory.Items.Add(new CategoryListEntry(GuiManager.StringTable.Get("frmOptions_Category_General"), this.pnlGeneral));
			this.lstCategory.Items.Add(new CategoryListEntry(GuiManager.StringTable.Get("frmOptions_Category_Language"), this.pnlLanguage));
			this.lstCategory.Items.Add(new CategoryListEntry(GuiManager.StringTable.Get("frmOptions_Category_Start"), this.pnlApplicationStart));
			this.lstCategory.Items.Add(new CategoryListEntry(GuiManager.StringTable.Get("frmOptions_Category_Directories"), this.pnlDirectories));
			this.lstCategory.Items.Add(new CategoryListEntry(GuiManager.StringTable.Get("frmOptions_Category_Units"), this.pnlUnits));
			this.lstCategory.Items.Add(new CategoryListEntry(GuiManager.StringTable.Get("frmOptions_Category_Print"), this.pnlPrint));
			this.lstCategory.Items.Add(new CategoryListEntry(GuiManager.StringTable.Get("frmOptions_Category_BackgroundProject"), this.pnlBackgroundProjectsOptions));
            this.lstCategory.Items.Add(new CategoryListEntry(GuiManager.StringTable.Get("frmOptions_Category_LayoutTemplates"), this.pnlLayoutTemplateOptions));
			this.lstCategory.Items.Add(new CategoryListEntry(GuiManager.StringTable.Get("frmOptions_Category_AutoSave"), this.pnlAutoSave));
			this.lstCategory.Items.Add(new CategoryListEntry(GuiManager.StringTable.Get("frmOptions_Category_InfoTools"), this.pnlInfoTools));
            this.lstCategory.Items.Add(new CategoryListEntry(GuiManager.StringTable.Get("frmOptions_Category_Districting"), this.pnlDistrictingTools));

			// During Initialize the category handler is detached, so this selection alone does not
			// change which panel is visible.
			this.lstCategory.SelectedIndex = 0;
		}

        /// <summary>
        /// Refreshes all seven path tool tips at once; each folder search handler calls it after a
        /// new path was chosen.
        /// </summary>
        private void UpdatePathToolTips()
        {
            this.toolTip1.SetToolTip(this.txtProjectPath, this.txtProjectPath.Text);
            this.toolTip1.SetToolTip(this.txtTemplatePath, this.txtTemplatePath.Text);
            this.toolTip1.SetToolTip(this.txtBackgroundMapsPath, this.txtBackgroundMapsPath.Text);
            this.toolTip1.SetToolTip(this.txtExportPath, this.txtExportPath.Text);
            this.toolTip1.SetToolTip(this.txtImportPath, this.txtImportPath.Text);
            this.toolTip1.SetToolTip(this.tbLandscape, this.tbLandscape.Text);
            this.toolTip1.SetToolTip(this.tbPortrait, this.tbPortrait.Text);
        }

		#endregion
		
		#region *** Combos ***

        #region Coordinate Display Styl

        /// <summary>
        /// The items are cleared first because Initialize runs again on Cancel. Their order fixes
        /// the indexes used in CoordinateDisplayStyleFromCombo and
        /// CoordinateDisplayStyleCombo_SetSelIndex: Degrees 0, DegreesMinutes 1,
        /// DegreesMinutesSeconds 2, Decimal 3.
        /// </summary>
        private void InitCoordinateDisplayStyleCombo() 
        {
            this.cmbCoordinateDisplayStyle.Items.Clear();
            this.cmbCoordinateDisplayStyle.Items.Add(GuiManager.StringTable.Get("frmOptions_CoordDisplayStyle_Degrees"));
            this.cmbCoordinateDisplayStyle.Items.Add(GuiManager.StringTable.Get("frmOptions_CoordDisplayStyle_DegreesMinutes"));
            this.cmbCoordinateDisplayStyle.Items.Add(GuiManager.StringTable.Get("frmOptions_CoordDisplayStyle_DegreesMinutesSeconds"));
            this.cmbCoordinateDisplayStyle.Items.Add(GuiManager.StringTable.Get("frmOptions_CoordDisplayStyle_Decimal"));
        }
        
        /// <summary>
        /// Index -1, with nothing selected, falls back to DecimalDegrees.
        /// </summary>
        private SymeLor.GeoMarketing.Shared.CoordinateDisplayStyle CoordinateDisplayStyleFromCombo()
        {
            // The indexes in these switches must follow the order of the items added in
            // InitCoordinateDisplayStyleCombo.
            SymeLor.GeoMarketing.Shared.CoordinateDisplayStyle Result = SymeLor.GeoMarketing.Shared.CoordinateDisplayStyle.DecimalDegrees;
            switch(this.cmbCoordinateDisplayStyle.SelectedIndex)
            {
                case 0:
                    Result = SymeLor.GeoMarketing.Shared.CoordinateDisplayStyle.Degrees;
                    break;
                case 1:
                    Result = SymeLor.GeoMarketing.Shared.CoordinateDisplayStyle.DegreesMinutes;
                    break;
                case 2:
                    Result = SymeLor.GeoMarketing.Shared.CoordinateDisplayStyle.DegreesMinutesSeconds;
                    break;
                case 3:
                    Result = SymeLor.GeoMarketing.Shared.CoordinateDisplayStyle.DecimalDegrees;
                    break;
            }
            return Result;
        }

        /// <summary>
        /// A value without a case leaves the previous selection in place.
        /// </summary>
        private void CoordinateDisplayStyleCombo_SetSelIndex(SymeLor.GeoMarketing.Shared.CoordinateDisplayStyle cds) 
        {
            switch (cds) 
            {
                case (SymeLor.GeoMarketing.Shared.CoordinateDisplayStyle.Degrees):
                    this.cmbCoordinateDisplayStyle.SelectedIndex = 0;
                    break;
                case (SymeLor.GeoMarketing.Shared.CoordinateDisplayStyle.DegreesMinutes):
                    this.cmbCoordinateDisplayStyle.SelectedIndex = 1;
                    break;
                case (SymeLor.GeoMarketing.Shared.CoordinateDisplayStyle.DegreesMinutesSeconds):
                    this.cmbCoordinateDisplayStyle.SelectedIndex = 2;
                    break;
                case (SymeLor.GeoMarketing.Shared.CoordinateDisplayStyle.DecimalDegrees):
                    this.cmbCoordinateDisplayStyle.SelectedIndex = 3;
                    break;
                // The items were just cleared and re-added, so the previous selection here is -1,
                // and saving without a change then stores DecimalDegrees.
                default:
                    break;
            }
        }
        #endregion

        #region Quick Info Mode
        
        /// <summary>
        /// Index 0 is AllLayers and index 1 SelectedLayers, the mapping QuickInfoModeFromCombo and
        /// QuickInfoModeCombo_SetSelIndex both use.
        /// </summary>
        private void InitQuickInfoModeCombo() 
        {
			this.cmbQuickInfoMode.Items.Clear();
			this.cmbQuickInfoMode.Items.Add(GuiManager.StringTable.Get("frmOptions_QuickInfoMode_AllLayers"));
			this.cmbQuickInfoMode.Items.Add(GuiManager.StringTable.Get("frmOptions_QuickInfoMode_SelectedLayers"));
        }

        /// <summary>
        /// Index 0 is UseAlways, 1 OnlyWithBackground and 2 DirectDraw, as
        /// DrawCacheStrategyFromCombo and DrawCacheStrategyCombo_SetSelIndex expect.
        /// </summary>
        private void InitDrawCacheCombo()
        {
			this.cmbDrawCache.Items.Clear();
			this.cmbDrawCache.Items.Add(GuiManager.StringTable.Get("frmOptions_DrawCache_UseAlways"));
			this.cmbDrawCache.Items.Add(GuiManager.StringTable.Get("frmOptions_DrawCache_OnlyWithBackground"));
			this.cmbDrawCache.Items.Add(GuiManager.StringTable.Get("frmOptions_DrawCache_DirectDraw"));
        }

		/// <summary>
		/// One wrapper per configured culture string. SettingsToControls picks the entry by
		/// CultureString ignoring case, and ControlsToSettings stores the selected entry's
		/// CultureString.
		/// </summary>
		private void InitUILanguageCombo()
		{
			this.cbUILanguage.Items.Clear();

			foreach (string culture in SymeLor.GeoMarketing.Shared.AppConfig.AvailableCultures)
			{ 
				this.cbUILanguage.Items.Add(new CultureInfoWrapper(culture));
			}
		}
        
        /// <summary>
        /// The indexes follow InitQuickInfoModeCombo; nothing selected gives SelectedLayers.
        /// </summary>
        private QuickInfoMode QuickInfoModeFromCombo()
        {
			QuickInfoMode Result = QuickInfoMode.SelectedLayers;
            switch (this.cmbQuickInfoMode.SelectedIndex) 
            {
                case 0:
                    Result = QuickInfoMode.AllLayers;
                    break;
                case 1:
                    Result = QuickInfoMode.SelectedLayers;
                    break;
            }
            return Result;
        }
        
		/// <summary>
		/// The indexes follow InitDrawCacheCombo; nothing selected gives OnlyWithBackground.
		/// </summary>
		private DrawCacheStrategy DrawCacheStrategyFromCombo()
		{
			DrawCacheStrategy Result = DrawCacheStrategy.OnlyWithBackground;
			switch (this.cmbDrawCache.SelectedIndex)
			{
				case 0:
					Result = DrawCacheStrategy.UseAlways;
					break;
				case 1:
					Result = DrawCacheStrategy.OnlyWithBackground;
					break;
				case 2:
					Result = DrawCacheStrategy.DirectDraw;
					break;
			}
			return Result;
		}

        /// <summary>
        /// A value without a case leaves the freshly cleared combo at -1; QuickInfoModeFromCombo
        /// then turns that into SelectedLayers on save.
        /// </summary>
        private void QuickInfoModeCombo_SetSelIndex(QuickInfoMode qim) 
        {
            switch (qim) 
            {
                case QuickInfoMode.AllLayers:
                    this.cmbQuickInfoMode.SelectedIndex = 0;
                    break;
                case QuickInfoMode.SelectedLayers:
                    this.cmbQuickInfoMode.SelectedIndex = 1;
                    break;
                default:
                    break;
            }
        }

		/// <summary>
		/// Values without a case leave the combo at -1, which DrawCacheStrategyFromCombo saves as
		/// OnlyWithBackground.
		/// </summary>
		private void DrawCacheStrategyCombo_SetSelIndex(DrawCacheStrategy dcs) 
		{
			switch (dcs) 
			{
				case DrawCacheStrategy.UseAlways:
					this.cmbDrawCache.SelectedIndex = 0;
					break;
				case DrawCacheStrategy.OnlyWithBackground:
					this.cmbDrawCache.SelectedIndex = 1;
					break;
				case DrawCacheStrategy.DirectDraw:
					this.cmbDrawCache.SelectedIndex = 2;
					break;
			}
		}

		#endregion

		#region Distance Display Units

        /// <summary>
        /// The order Kilometer, Meter, Miles, Yards, Feet fixes the indexes 0 to 4 used by the two
        /// helpers below.
        /// </summary>
        private void InitDistanceDisplayUnitsCombo()
        {
			this.cmbDistanceDisplayUnits.Items.Clear();
			this.cmbDistanceDisplayUnits.Items.Add(GuiManager.StringTable.Get("frmOptions_DistanceDisplayUnits_Kilometer"));
			this.cmbDistanceDisplayUnits.Items.Add(GuiManager.StringTable.Get("frmOptions_DistanceDisplayUnits_Meter"));
			this.cmbDistanceDisplayUnits.Items.Add(GuiManager.StringTable.Get("frmOptions_DistanceDisplayUnits_Miles"));
            this.cmbDistanceDisplayUnits.Items.Add(GuiManager.StringTable.Get("frmOptions_DistanceDisplayUnits_Yards"));
            this.cmbDistanceDisplayUnits.Items.Add(GuiManager.StringTable.Get("frmOptions_DistanceDisplayUnits_Feet"));
        }

        /// <summary>
        /// The indexes follow InitDistanceDisplayUnitsCombo; nothing selected gives Kilometer.
        /// </summary>
        private GeoLengthUnit DistanceDisplayUnitsFromCombo()
        {
			GeoLengthUnit Result = GeoLengthUnit.Kilometer;
            switch (this.cmbDistanceDisplayUnits.SelectedIndex)
            {
                case 0:
                    Result = GeoLengthUnit.Kilometer;
                    break;
                case 1:
                    Result = GeoLengthUnit.Meter;
                    break;
                case 2:
                    Result = GeoLengthUnit.Mile;
                    break;
                case 3:
                    Result = GeoLengthUnit.Yard;
                    break;
                case 4:
                    Result = GeoLengthUnit.Foot;
                    break;
            }
            return Result;
        }

        /// <summary>
        /// A unit outside the five cases leaves the combo at -1, which
        /// DistanceDisplayUnitsFromCombo saves as Kilometer.
        /// </summary>
        private void DistanceDisplayUnitsCombo_SetSelIndex(GeoLengthUnit ddu)
        {
            switch (ddu)
            {
                case (GeoLengthUnit.Kilometer):
                    this.cmbDistanceDisplayUnits.SelectedIndex = 0;
                    break;
                case (GeoLengthUnit.Meter):
                    this.cmbDistanceDisplayUnits.SelectedIndex = 1;
                    break;
                case (GeoLengthUnit.Mile):
                    this.cmbDistanceDisplayUnits.SelectedIndex = 2;
                    break;
                case (GeoLengthUnit.Yard):
                    this.cmbDistanceDisplayUnits.SelectedIndex = 3;
                    break;
                case (GeoLengthUnit.Foot):
                    this.cmbDistanceDisplayUnits.SelectedIndex = 4;
                    break;
            }
        }

		#endregion

		#region Application Start combos

		/// <summary>
		/// Index 1 stands for OpenProject, the value that enables the start project box in
		/// Handle_cmbApplicationStartAction_SelectedIndexChanged and that ControlsToSettings needs
		/// to keep the project path.
		/// </summary>
		private void InitApplicationStartActionCombo()
		{
			this.cmbApplicationStartAction.Items.Clear();
			this.cmbApplicationStartAction.Items.Add(GuiManager.StringTable.Get("frmOptions_ApplicationStartAction_OpenLastUsedProject"));
			this.cmbApplicationStartAction.Items.Add(GuiManager.StringTable.Get("frmOptions_ApplicationStartAction_OpenApplicationStartProject"));
			this.cmbApplicationStartAction.Items.Add(GuiManager.StringTable.Get("frmOptions_ApplicationStartAction_Nothing"));
			this.cmbApplicationStartAction.Items.Add(GuiManager.StringTable.Get("frmOptions_ApplicationStartAction_NewUnsavedProjekt"));
		}

		/// <summary>
		/// The order EmptyProject, EmptyWorksheet, DefaultMap gives indexes 0 to 2 for
		/// NewProjectActionFromCombo and NewProjectCombo_SetSelIndex.
		/// </summary>
		private void InitNewProjectCombo()
		{
			this.cbNewProject.Items.Clear();
			this.cbNewProject.Items.Add(GuiManager.StringTable.Get("frmOptions_NewProject_EmptyProject"));
			this.cbNewProject.Items.Add(GuiManager.StringTable.Get("frmOptions_NewProject_EmptyWorksheet"));
			this.cbNewProject.Items.Add(GuiManager.StringTable.Get("frmOptions_NewProject_DefaultMap"));
		}

		/// <summary>
		/// The indexes follow InitApplicationStartActionCombo; nothing selected gives Nothing.
		/// </summary>
		private ApplicationStartAction ApplicationStartActionFromCombo()
		{
			ApplicationStartAction Result = ApplicationStartAction.Nothing;
			switch (this.cmbApplicationStartAction.SelectedIndex)
			{
				case 0:
					Result = ApplicationStartAction.OpenLastUsedProject;
					break;
				case 1:
					Result = ApplicationStartAction.OpenProject;
					break;
				case 2:
					Result = ApplicationStartAction.Nothing;
					break;
				case 3:
					Result = ApplicationStartAction.NewUnsavedProjekt;
					break;
			}
			return Result;
		}

		/// <summary>
		/// The indexes follow InitNewProjectCombo; nothing selected gives NewProjectAction.Nothing,
		/// which the combo cannot show.
		/// </summary>
		private NewProjectAction NewProjectActionFromCombo()
		{
			NewProjectAction Result = NewProjectAction.Nothing;
			switch (this.cbNewProject.SelectedIndex)
			{
				case 0:
					Result = NewProjectAction.EmptyProject;
					break;
				case 1:
					Result = NewProjectAction.EmptyWorksheet;
					break;
				case 2:
					Result = NewProjectAction.DefaultMap;
					break;
			}
			return Result;
		}	

		/// <summary>
		/// ShowOpenFileDialog has no item of its own and is shown on the same item as Nothing, so
		/// saving afterwards stores Nothing.
		/// </summary>
		private void ApplicationStartActionCombo_SetSelIndex(ApplicationStartAction asa)
		{
			switch (asa)
			{
				case (ApplicationStartAction.OpenLastUsedProject):
					this.cmbApplicationStartAction.SelectedIndex = 0;
					break;
				case (ApplicationStartAction.OpenProject):
					this.cmbApplicationStartAction.SelectedIndex = 1;
					break;
				case (ApplicationStartAction.ShowOpenFileDialog):
					this.cmbApplicationStartAction.SelectedIndex = 2;
					break;
                case (ApplicationStartAction.Nothing):
					this.cmbApplicationStartAction.SelectedIndex = 2;
					break;
				case (ApplicationStartAction.NewUnsavedProjekt):
					this.cmbApplicationStartAction.SelectedIndex = 3;
					break;
			}				
		}

		/// <summary>
		/// NewProjectAction.Nothing has no case, so the combo stays at -1 and saving stores Nothing
		/// again; the value survives a save unchanged.
		/// </summary>
		private void NewProjectCombo_SetSelIndex(NewProjectAction npa)
		{
			switch (npa)
			{
				case (NewProjectAction.EmptyProject):
					this.cbNewProject.SelectedIndex = 0;
					break;
				case (NewProjectAction.EmptyWorksheet):
					this.cbNewProject.SelectedIndex = 1;
					break;
				case (NewProjectAction.DefaultMap):
					this.cbNewProject.SelectedIndex = 2;
					break;
			}				
		}
		#endregion


		/// <summary>
		/// Setting SelectedIndex runs the category handler while it is attached; an index outside
		/// the list makes the ListBox throw ArgumentOutOfRangeException.
		/// </summary>
		private void SelectCategory(int CategoryIndex)
		{
			this.lstCategory.SelectedIndex = CategoryIndex;	
		}

		#endregion

		#region *** Event Handler ***

		/// <summary>
		/// Only detaches the panels from panel1; _PluginPanels is cleared later in
		/// AddPluginOptionSets.
		/// </summary>
		private void RemovePluginPanelsFromControlsCollection()
		{
            // The panels are only taken out of panel1, not disposed; each stays referenced in
            // _PluginPanels until AddPluginOptionSets clears the list.
            foreach (var pluginPanel in this._PluginPanels)
            {
                if (panel1.Controls.Contains(pluginPanel))
                {
                    this.panel1.Controls.Remove(pluginPanel);
                }
            }
		}

        /// <summary>
        /// Save the settings in _settings and copy the _settings into Api.Settings.
        /// </summary>
		private void OnOk() 
		{
            try
            {
                // A false result skips both the read-back and the copy, leaving the page, the
                // working copy and the live settings as they were.
                if (GuiComponentAccessor.Instance.Raise_OptionsDialogOkClicked())
                {
                    // Runs before Raise_OptionsDialogAccepted, so the working copy already holds
                    // the page's values when that event is raised. A parse failure here jumps to
                    // the outer catch, and the event is not raised.
                    this.ControlsToSettings();
                    GuiComponentAccessor.Instance.Raise_OptionsDialogAccepted();

                    try
                    {
                        // The working copy is the source and the live application settings the
                        // destination of CopyWithCheck.
                        Settings src = GetSettings();
                        Settings dest = GuiManager.RegioApplication.Settings;

                        // A changed background maps folder makes the copy slower, so the wait
                        // cursor is shown only then; finally resets it in every case, the copy
                        // throwing included.
                        if (src.BackgroundMapsPath != dest.BackgroundMapsPath)
                        {
                            GuiManager.Instance.MainForm.Cursor = Cursors.WaitCursor;
                        }
                        src.CopyWithCheck(dest);
                        
                    }
                    finally
                    {
                        GuiManager.Instance.MainForm.Cursor = Cursors.Default;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are reported here and not rethrown, so SaveOptions, the OK handler and
                // the Return key all return normally after a failed save.
                GuiTools.HandleUnexpectedException(this, ex);
            }
			
		}

		/// <summary>
		/// Takes the plugin panels out of panel1 so they are no longer children of this control
		/// when it closes.
		/// </summary>
		private void Handle_frmOptions_Closing(object sender, System.ComponentModel.CancelEventArgs e) 
		{
			this.RemovePluginPanelsFromControlsCollection();
		}
		
		/// <summary>
		/// Cancel throws the edits away by reloading the page from the live application settings.
		/// </summary>
		private void Handle_btnCancel_Click(object sender, System.EventArgs e) 
		{
            // The edits exist only in the controls and in _settings, so reloading both from the
            // live settings discards them; Initialize keeps the current category through the index
            // it saves first.
            Initialize(GuiComponentAccessor.Instance.RegioApplication.Settings);
		}

        /// <summary>
        /// Same save path as SaveOptions and the Return key.
        /// </summary>
        private void Handle_btnOK_Click(Object sender, System.EventArgs e)
        {
            this.OnOk();
        }

        /// <summary>
        /// Return saves without closing anything here; every other key is ignored.
        /// </summary>
        private void Handle_frmOptions_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode.Equals(Keys.Return))
            {
                this.OnOk();
            }
        }

		private void Handle_btnSearchTemplatePath_Click(object sender, EventArgs e)
		{
			// The current box text is passed as the start folder. A null result, which the check
			// below treats as no choice, leaves the path and the tool tips unchanged.
			string path = GuiTools.AskUserForFolder(this.txtTemplatePath.Text, GuiManager.StringTable.Get("ChooseFolder"), this);
            if (path != null)
            {
                this.txtTemplatePath.Text = path;
                this.UpdatePathToolTips();
            }
		}

		private void Handle_btnSearchBackgroundMapsPath_Click(object sender, EventArgs e)
		{
			// Same pattern as the template path: the box changes only when a folder came back.
			string path = GuiTools.AskUserForFolder(this.txtBackgroundMapsPath.Text, GuiManager.StringTable.Get("ChooseFolder"), this);
            if (path != null)
            {
                this.txtBackgroundMapsPath.Text = path;
                this.UpdatePathToolTips();
            }
		}

		private void Handle_btnSearchProjectPath_Click(object sender, EventArgs e)
		{
			// Same pattern as the template path; the box stays read-only and changes only through
			// this dialog.
			string path = GuiTools.AskUserForFolder(this.txtProjectPath.Text, GuiManager.StringTable.Get("ChooseFolder"), this);
            if (path != null)
            {
                this.txtProjectPath.Text = path;
                this.UpdatePathToolTips();
            }
		}

		private void Handle_btnSearchImportPath_Click(object sender, EventArgs e)
		{
			// Same pattern as the template path; the import path box is disabled instead while
			// ckbLRUImport is checked.
			string path = GuiTools.AskUserForFolder(this.txtImportPath.Text, GuiManager.StringTable.Get("ChooseFolder"), this);
            if (path != null)
            {
                this.txtImportPath.Text = path;
                this.UpdatePathToolTips();
            }
		}

		private void Handle_btnSearchExportPath_Click(object sender, EventArgs e)
		{
			// Same pattern as the template path; the export path box is disabled instead while
			// ckbLRUExport is checked.
			string path = GuiTools.AskUserForFolder(this.txtExportPath.Text, GuiManager.StringTable.Get("ChooseFolder"), this);
            if (path != null)
            {
                this.txtExportPath.Text = path;
                this.UpdatePathToolTips();
            }
		}


		private void Handle_chkShowQuickInfos_CheckedChanged(object sender, EventArgs e)
		{
			try
			{
				// Keeps the mode combo usable only while quick infos are shown; SettingsToControls
				// sets the same state directly while loading.
				this.cmbQuickInfoMode.Enabled = this.chkShowQuickInfos.Checked;
			}
			catch (System.Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Keeps the overlap an integer from 0 to 100: text that does not parse is replaced by the
		/// last good value, and values out of range are clamped, e.g. 150 becomes 100. Setting Text
		/// inside the handler fires it again, with a value that is then valid.
		/// </summary>
		private void Handle_txtPrintOverlap_TextChanged(Object sender, EventArgs e)
		{
			try
			{
				int checkN;

				try
				{
					checkN = int.Parse(this.txtPrintOverlap.Text);
				}
				catch
				{
					// Setting Text runs this handler again with the last good value, which parses
					// and is in range, so it ends after one extra pass. An empty box fails to
					// parse too, so clearing it brings back the old value, for example "15".
					this.txtPrintOverlap.Text = this._PrintOverlap.ToString();
					return;
				}
				
				if (checkN < 0)
				{
					this._PrintOverlap = 0;
					// For example, typing "-5" stores 0 and rewrites the box to "0", which passes
					// on the next run.
					this.txtPrintOverlap.Text = this._PrintOverlap.ToString();
				}
				else if (checkN > 100)
				{
					this._PrintOverlap = 100;
					this.txtPrintOverlap.Text = this._PrintOverlap.ToString();
				}
				else
				{
					this._PrintOverlap = checkN;
				}
			}
			catch (System.Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Only forces parsable integer text; there is no range check, so 0 or negative minutes
		/// pass through.
		/// </summary>
		private void Handle_tbAutoSave_TextChanged(object sender, EventArgs e)
		{
			try
			{
				int checkN;

				try
				{
					checkN = int.Parse(this.tbAutoSave.Text);
				}
				catch
				{
					// Empty or non-numeric text is replaced by the last parsed value, so the box
					// always holds an integer when ControlsToSettings reads it.
					this.tbAutoSave.Text = this._AutoSaveTime.ToString();
					return;
				}
				this._AutoSaveTime = checkN;
			}
			catch (System.Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

        /// <summary>
        /// Implements the change event for the textbox displaying the infotool buffer
        /// </summary>
        private void Handle_tb_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // The boxes show and are read back with decimals (ControlsToSettings), so they take
                // them as typed; an integer check undid each decimal point typed (2.5 came out as 52).
                double checkN;

                try
                {
                    // Parsed as double in the current culture, the same parse DistanceMetres and
                    // the drive time save use.
                    checkN = double.Parse(((TextBox)sender).Text);
                }
                catch
                {
                    if (sender == this.tbBuffer)
                    {
                        // The restored text uses the default double format instead of N2, so it
                        // differs from DistanceText and DistanceMetres converts it back as a typed
                        // value.
                        this.tbBuffer.Text = this._InfoBuffer.ToString();
                    }
                    else if (sender == this.tbRadius)
                    {
                        this.tbRadius.Text = this._InfoRadius.ToString();
                    }
                    else if (sender == this.tbDriveDistance)
                    {
                        this.tbDriveDistance.Text = _InfoDriveDistance.ToString();
                    }
                    else if (sender == this.tbDriveTime)
                    {
                        this.tbDriveTime.Text = this._InfoDriveTime.ToString();
                    }
                    return;
                }

                // Each box keeps its own last good value, in the unit the box shows.
                if (sender == this.tbBuffer)
                {
                    this._InfoBuffer = checkN;
                }
                else if (sender == this.tbRadius)
                {
                    this._InfoRadius = checkN;
                }
                else if (sender == this.tbDriveDistance)
                {
                    this._InfoDriveDistance = checkN;
                }
                else if (sender == this.tbDriveTime)
                {
                    this._InfoDriveTime = (float)checkN;
                }

            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }

        }

		private void Handle_btnSearchApplicationStartProject_Click(Object sender, EventArgs e)
		{
			OpenFileDialog dlgOpenFile = new OpenFileDialog();
			// The application's name is passed into the string table entry to build the filter.
			dlgOpenFile.Filter = GuiManager.StringTable.Get("DlgFilter_OpenRegioProjects", Api.RegioApplication.Name);
			// Starts in the project folder of the loaded settings, not in a folder picked on this
			// page but not yet saved.
			dlgOpenFile.InitialDirectory = this._settings.ProjectPath;
			// Lets a file name through that does not exist yet.
			dlgOpenFile.CheckFileExists = false;
			dlgOpenFile.Title = GuiManager.StringTable.Get("DlgCaption_OpenProject");
			if (dlgOpenFile.ShowDialog() == DialogResult.OK)
			{
				this.txtApplicationStartProject.Text = dlgOpenFile.FileName;
			}
			dlgOpenFile.Dispose();
		}

		private void Handle_cmbApplicationStartAction_SelectedIndexChanged(Object sender, EventArgs e)
		{
			// The test goes through ApplicationStartActionFromCombo, so index 1 enables the
			// project box, its button and its label, and every other index, -1 included, disables
			// them.
			if (this.ApplicationStartActionFromCombo() == ApplicationStartAction.OpenProject)
			{
				this.txtApplicationStartProject.Enabled = true;
				this.btnSearchApplicationStartProject.Enabled = true;
				this.label5.Enabled = true;
			}
			else
			{
				this.txtApplicationStartProject.Enabled = false;
				this.btnSearchApplicationStartProject.Enabled = false;
				this.label5.Enabled = false;
			}
		}

        #region categories

		/// <summary>
		/// Hides every category panel and then shows the selected one. With no selection the index
		/// is -1 and the resulting exception is reported through HandleUnexpectedException.
		/// </summary>
		private void Handle_lstCategory_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				// Hiding every panel first leaves exactly one panel visible afterwards, plugin
				// panels included; when the lookup below throws, all stay hidden.
				for (int i = 0; i < this.lstCategory.Items.Count; i++)
				{
					((CategoryListEntry)this.lstCategory.Items[i]).Panel.Visible = false;
				}
				((CategoryListEntry)this.lstCategory.Items[this.lstCategory.SelectedIndex]).Panel.Visible = true;
			}
			catch (System.Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

        #endregion

		/// <summary>
		/// cbAll cycles through three states. Checked checks all projects. Unchecked coming from
		/// Checked leaves only the first project checked and shows Indeterminate, because at least
		/// one project must stay checked. Unchecked coming from Indeterminate jumps to Checked.
		/// Setting CheckState here fires the handler again, which the stored previous state lets it
		/// handle.
		/// </summary>
		private void Handle_cbAll_CheckedChanged(object sender, EventArgs e)
		{			
			//checkbox can only be changed into Indeterminate state by user action. Therefore, the new state is set in the following code:
			if(this.cbAll.CheckState == System.Windows.Forms.CheckState.Indeterminate)
			{
				this._PreviousCheckState = CheckState.Indeterminate;
				return;
			}
			if(this.cbAll.CheckState == System.Windows.Forms.CheckState.Checked)
			{
				this._PreviousCheckState = CheckState.Checked;
				clbBackgroundProjects.SuspendLayout();

				for(int i=0; i<this.clbBackgroundProjects.Items.Count; i++)
				{
					// Inside this branch the state is Checked, so every item is checked; the
					// ItemCheck guard only blocks unchecking and does not interfere.
					this.clbBackgroundProjects.SetItemChecked(i, this.cbAll.CheckState == System.Windows.Forms.CheckState.Checked);
				}
				clbBackgroundProjects.ResumeLayout();
			}
			if(this.cbAll.CheckState == System.Windows.Forms.CheckState.Unchecked)
			{
				if(this._PreviousCheckState == System.Windows.Forms.CheckState.Indeterminate)
				{
					// Setting Checked runs this handler again through the Checked branch above,
					// which checks every project.
					this.cbAll.CheckState = System.Windows.Forms.CheckState.Checked;
				}
				else if(this._PreviousCheckState == System.Windows.Forms.CheckState.Checked)
				{
					clbBackgroundProjects.SuspendLayout();

					for(int i=0; i<this.clbBackgroundProjects.Items.Count; i++)
					{
						if(i == 0)
						{
							// Item 0, the first in sorted order, is checked first, so the
							// ItemCheck guard, which refuses to uncheck the last checked item,
							// never blocks the unchecks that follow.
							this.clbBackgroundProjects.SetItemChecked(i, true);
						}
						else
						{
							this.clbBackgroundProjects.SetItemChecked(i, false);
						}
					}
					clbBackgroundProjects.ResumeLayout();
					this.cbAll.CheckState = CheckState.Indeterminate;
					this._PreviousCheckState = CheckState.Indeterminate;
				}
			}
		}

		/// <summary>
		/// A test to be sure that at least one item is always checked.
		/// </summary>
		private void Handle_clbBackgroundProjects_ItemCheck(object sender, ItemCheckEventArgs e)
		{
			// ItemCheck fires before the change, so CheckedItems still holds the old state; when
			// one item or none is checked, an uncheck is turned back into a check.
			if(this.clbBackgroundProjects.CheckedItems.Count < 2 && e.NewValue == CheckState.Unchecked)
			{
				e.NewValue = System.Windows.Forms.CheckState.Checked;
			}
		}

		/// <summary>
		/// Mirrors the list into cbAll: none checked gives Unchecked, all checked gives Checked,
		/// any other mix gives Indeterminate.
		/// </summary>
		private void Handle_clbBackgroundProjects_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Initialize calls this directly with null arguments once the list is filled, which
			// sets cbAll to match the loaded selection.
			if(this.clbBackgroundProjects.CheckedItems.Count == 0)
			{
				this.cbAll.CheckState = CheckState.Unchecked;
			}
			else if(this.clbBackgroundProjects.CheckedItems.Count == this.clbBackgroundProjects.Items.Count)
			{
				this.cbAll.CheckState = System.Windows.Forms.CheckState.Checked;
			}
			else
			{
				this.cbAll.CheckState = System.Windows.Forms.CheckState.Indeterminate;
			}
		}

        /// <summary>
        /// Event handler for last used directory for data export
        /// </summary>
        private void ckbLRUExport_CheckedChanged(object sender, EventArgs e)
        {
            // While the last used export folder is chosen, the fixed path box and its search
            // button are disabled; the path is still saved by ControlsToSettings.
            this.txtExportPath.Enabled = !this.ckbLRUExport.Checked;
            this.btnSearchExportPath.Enabled = !this.ckbLRUExport.Checked;
        }
        
        /// <summary>
        /// Event handler for last used directory for data import
        /// </summary>
        private void ckbLRUImport_CheckedChanged(object sender, EventArgs e)
        {
            // Same rule for import: the fixed path stays stored but cannot be changed while the
            // last used folder is chosen.
            this.txtImportPath.Enabled = !this.ckbLRUImport.Checked;
            this.btnSearchImportPath.Enabled = !this.ckbLRUImport.Checked;
        }

        /// <summary>
        /// Event handler for last used directory for project files
        /// </summary>
        private void ckbLRUProject_CheckedChanged(object sender, EventArgs e)
        {
            // Same rule for project files as for import and export.
            this.txtProjectPath.Enabled = !this.ckbLRUProject.Checked;
            this.btnSearchProjectPath.Enabled = !this.ckbLRUProject.Checked;
        }

        /// <summary>
        /// The application menu is closed first so the toolbar customize dialog is not opened
        /// behind it.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            GuiManager.Instance.Toolbar.UltraToolbarsManager.Ribbon.ApplicationMenu2010.CloseUp();
            GuiManager.Instance.Toolbar.UltraToolbarsManager.Customize();
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            // A new row gets the next level number and "#" as its object pattern.
            this.fpSpread1_Sheet1.RowCount = this.fpSpread1_Sheet1.RowCount + 1;
            // The new level number equals the new row count, continuing the 1-based numbering from
            // SettingsToControls; the name cell starts empty.
            this.fpSpread1_Sheet1.Cells[this.fpSpread1_Sheet1.RowCount - 1, 0].Text = this.fpSpread1_Sheet1.RowCount.ToString();
            this.fpSpread1_Sheet1.Cells[this.fpSpread1_Sheet1.RowCount - 1, 2].Text = "#"; //empty pattern counts as whole wildcard
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            // Removes the last row; with no rows left the count would become -1, and what the
            // sheet does with that is not handled here.
            this.fpSpread1_Sheet1.RowCount = this.fpSpread1_Sheet1.RowCount - 1;
        }

        private void btnKeyboardShortcuts_Click(object sender, EventArgs e)
        {
            try
            {

                // CustomizeDialogKeyboard has no public constructor, so reflection creates it with
                // non-public binding flags from the main form's toolbar and true. A change to that
                // constructor shows up only at run time, through the catch below.
                var toolbarDialog = typeof(CustomizeDialogKeyboard);
                //the constructor is not public. Therefore a little trick is needed to create the Object.
                var instance = toolbarDialog.Assembly.CreateInstance(toolbarDialog.FullName, false, BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { ((frmMain)GuiComponentAccessor.Instance.MdiParent).UltraToolbar, true }, null, null); //create an instance of CustomizeDialogKeyboard
                ((CustomizeDialogKeyboard)instance).ShowDialog(this); 
            }
            catch (Exception exc)
            {
                // Failures here are reported through
                // GuiComponentAccessor.HandleUnexpectedException, not through GuiTools like the
                // other handlers in this control.
                GuiComponentAccessor.HandleUnexpectedException(this, exc);
            }
        }



		#endregion

        /// <summary>
        /// components holds toolTip1, which was created with it, so disposing it releases the tool
        /// tip; the child controls are disposed by the base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Builds the layout: texts, sizes and positions come from the resources, all eleven
        /// built-in panels go into panel1, and the grid starts with three columns, five rows and a
        /// locked level column. Only the LRU boxes, the two shortcut buttons and the grid's add and
        /// remove buttons get handlers here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OptionsControl));
            FarPoint.Win.Spread.TipAppearance tipAppearance1 = new FarPoint.Win.Spread.TipAppearance();
            this.pnlLanguage = new System.Windows.Forms.Panel();
            this.label25 = new System.Windows.Forms.Label();
            this.cbUILanguage = new System.Windows.Forms.ComboBox();
            this.label20 = new System.Windows.Forms.Label();
            this.pnlInfoTools = new System.Windows.Forms.Panel();
            this.label27 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.label12 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.tbDriveTime = new System.Windows.Forms.TextBox();
            this.tbDriveDistance = new System.Windows.Forms.TextBox();
            this.lblDriveTime = new System.Windows.Forms.Label();
            this.lblDriveDistance = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label14 = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.tbRadius = new System.Windows.Forms.TextBox();
            this.tbBuffer = new System.Windows.Forms.TextBox();
            this.lblRadius = new System.Windows.Forms.Label();
            this.lblBuffer = new System.Windows.Forms.Label();
            this.pnlAutoSave = new System.Windows.Forms.Panel();
            this.label21 = new System.Windows.Forms.Label();
            this.tbAutoSave = new System.Windows.Forms.TextBox();
            this.ckbAutoSave = new System.Windows.Forms.CheckBox();
            this.lbAutoSave = new System.Windows.Forms.Label();
            this.pnlLayoutTemplateOptions = new System.Windows.Forms.Panel();
            this.label24 = new System.Windows.Forms.Label();
            this.btnPortrait = new System.Windows.Forms.Button();
            this.tbPortrait = new System.Windows.Forms.TextBox();
            this.btnLandscape = new System.Windows.Forms.Button();
            this.tbLandscape = new System.Windows.Forms.TextBox();
            this.lbLandscape = new System.Windows.Forms.Label();
            this.lbPortrait = new System.Windows.Forms.Label();
            this.ckbUseDefaultLayoutTemplates = new System.Windows.Forms.CheckBox();
            this.pnlBackgroundProjectsOptions = new System.Windows.Forms.Panel();
            this.label26 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.clbBackgroundProjects = new System.Windows.Forms.CheckedListBox();
            this.cbAll = new System.Windows.Forms.CheckBox();
            this.pnlApplicationStart = new System.Windows.Forms.Panel();
            this.label19 = new System.Windows.Forms.Label();
            this.ckbRestoreWorkspace = new System.Windows.Forms.CheckBox();
            this.ckbFullScreenMapping = new System.Windows.Forms.CheckBox();
            this.cbNewProject = new System.Windows.Forms.ComboBox();
            this.label16 = new System.Windows.Forms.Label();
            this.btnSearchApplicationStartProject = new System.Windows.Forms.Button();
            this.txtApplicationStartProject = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.cmbApplicationStartAction = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.pnlPrint = new System.Windows.Forms.Panel();
            this.label23 = new System.Windows.Forms.Label();
            this.txtPrintOverlap = new System.Windows.Forms.TextBox();
            this.chkAdjustPrint = new System.Windows.Forms.CheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this.pnlUnits = new System.Windows.Forms.Panel();
            this.label22 = new System.Windows.Forms.Label();
            this.cmbDistanceDisplayUnits = new System.Windows.Forms.ComboBox();
            this.label9 = new System.Windows.Forms.Label();
            this.cmbCoordinateDisplayStyle = new System.Windows.Forms.ComboBox();
            this.label7 = new System.Windows.Forms.Label();
            this.pnlDirectories = new System.Windows.Forms.Panel();
            this.ckbLRUProject = new System.Windows.Forms.CheckBox();
            this.ckbLRUImport = new System.Windows.Forms.CheckBox();
            this.ckbLRUExport = new System.Windows.Forms.CheckBox();
            this.label18 = new System.Windows.Forms.Label();
            this.btnSearchBackgroundMapsPath = new System.Windows.Forms.Button();
            this.txtBackgroundMapsPath = new System.Windows.Forms.TextBox();
            this.btnSearchTemplatePath = new System.Windows.Forms.Button();
            this.btnSearchProjectPath = new System.Windows.Forms.Button();
            this.txtTemplatePath = new System.Windows.Forms.TextBox();
            this.txtProjectPath = new System.Windows.Forms.TextBox();
            this.btnSearchImportPath = new System.Windows.Forms.Button();
            this.txtImportPath = new System.Windows.Forms.TextBox();
            this.btnSearchExportPath = new System.Windows.Forms.Button();
            this.txtExportPath = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.pnlGeneral = new System.Windows.Forms.Panel();
            this.btnKeyboardShortcuts = new System.Windows.Forms.Button();
            this.ckbSnapOnLayoutElements = new System.Windows.Forms.CheckBox();
            this.nudLayoutSnapSize = new System.Windows.Forms.NumericUpDown();
            this.ckbSnapOnGrid = new System.Windows.Forms.CheckBox();
            this.label29 = new System.Windows.Forms.Label();
            this.btnShortcuts = new System.Windows.Forms.Button();
            this.label33 = new System.Windows.Forms.Label();
            this.cmbDrawCache = new System.Windows.Forms.ComboBox();
            this.ckbShiftElementsUnderTable = new System.Windows.Forms.CheckBox();
            this.ckbDynamicNavigation = new System.Windows.Forms.CheckBox();
            this.chkShowWarningBeforeDeleteteLayerObjects = new System.Windows.Forms.CheckBox();
            this.chkCreateGroupForNewMapLayers = new System.Windows.Forms.CheckBox();
            this.chkShowQuickInfos = new System.Windows.Forms.CheckBox();
            this.cmbQuickInfoMode = new System.Windows.Forms.ComboBox();
            this.chkActivateMapOnLoad = new System.Windows.Forms.CheckBox();
            this.label17 = new System.Windows.Forms.Label();
            this.lstCategory = new System.Windows.Forms.ListBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lbTitle = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pnlDistrictingTools = new System.Windows.Forms.Panel();
            this.btnAdd = new System.Windows.Forms.Button();
            this.btnRemove = new System.Windows.Forms.Button();
            this.fpSpread1 = new FarPoint.Win.Spread.FpSpread();
            this.fpSpread1_Sheet1 = new FarPoint.Win.Spread.SheetView();
            this.label28 = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.pnlLanguage.SuspendLayout();
            this.pnlInfoTools.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.pnlAutoSave.SuspendLayout();
            this.pnlLayoutTemplateOptions.SuspendLayout();
            this.pnlBackgroundProjectsOptions.SuspendLayout();
            this.pnlApplicationStart.SuspendLayout();
            this.pnlPrint.SuspendLayout();
            this.pnlUnits.SuspendLayout();
            this.pnlDirectories.SuspendLayout();
            this.pnlGeneral.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudLayoutSnapSize)).BeginInit();
            this.panel1.SuspendLayout();
            this.pnlDistrictingTools.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlLanguage
            // 
            this.pnlLanguage.Controls.Add(this.label25);
            this.pnlLanguage.Controls.Add(this.cbUILanguage);
            this.pnlLanguage.Controls.Add(this.label20);
            resources.ApplyResources(this.pnlLanguage, "pnlLanguage");
            this.pnlLanguage.Name = "pnlLanguage";
            // 
            // label25
            // 
            resources.ApplyResources(this.label25, "label25");
            this.label25.ForeColor = System.Drawing.Color.FromArgb(0, 65, 134);
            this.label25.Name = "label25";
            // 
            // cbUILanguage
            // 
            resources.ApplyResources(this.cbUILanguage, "cbUILanguage");
            this.cbUILanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbUILanguage.FormattingEnabled = true;
            this.cbUILanguage.Name = "cbUILanguage";
            // 
            // label20
            // 
            resources.ApplyResources(this.label20, "label20");
            this.label20.Name = "label20";
            // 
            // pnlInfoTools
            // 
            this.pnlInfoTools.Controls.Add(this.label27);
            this.pnlInfoTools.Controls.Add(this.groupBox2);
            this.pnlInfoTools.Controls.Add(this.groupBox1);
            resources.ApplyResources(this.pnlInfoTools, "pnlInfoTools");
            this.pnlInfoTools.Name = "pnlInfoTools";
            // 
            // label27
            // 
            resources.ApplyResources(this.label27, "label27");
            this.label27.ForeColor = System.Drawing.Color.FromArgb(0, 65, 134);
            this.label27.Name = "label27";
            // 
            // groupBox2
            // 
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Controls.Add(this.label12);
            this.groupBox2.Controls.Add(this.label13);
            this.groupBox2.Controls.Add(this.tbDriveTime);
            this.groupBox2.Controls.Add(this.tbDriveDistance);
            this.groupBox2.Controls.Add(this.lblDriveTime);
            this.groupBox2.Controls.Add(this.lblDriveDistance);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // label12
            // 
            resources.ApplyResources(this.label12, "label12");
            this.label12.Name = "label12";
            // 
            // label13
            // 
            resources.ApplyResources(this.label13, "label13");
            this.label13.Name = "label13";
            // 
            // tbDriveTime
            // 
            resources.ApplyResources(this.tbDriveTime, "tbDriveTime");
            this.tbDriveTime.Name = "tbDriveTime";
            // 
            // tbDriveDistance
            // 
            resources.ApplyResources(this.tbDriveDistance, "tbDriveDistance");
            this.tbDriveDistance.Name = "tbDriveDistance";
            // 
            // lblDriveTime
            // 
            resources.ApplyResources(this.lblDriveTime, "lblDriveTime");
            this.lblDriveTime.Name = "lblDriveTime";
            // 
            // lblDriveDistance
            // 
            resources.ApplyResources(this.lblDriveDistance, "lblDriveDistance");
            this.lblDriveDistance.Name = "lblDriveDistance";
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.label14);
            this.groupBox1.Controls.Add(this.label15);
            this.groupBox1.Controls.Add(this.tbRadius);
            this.groupBox1.Controls.Add(this.tbBuffer);
            this.groupBox1.Controls.Add(this.lblRadius);
            this.groupBox1.Controls.Add(this.lblBuffer);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // label14
            // 
            resources.ApplyResources(this.label14, "label14");
            this.label14.Name = "label14";
            // 
            // label15
            // 
            resources.ApplyResources(this.label15, "label15");
            this.label15.Name = "label15";
            // 
            // tbRadius
            // 
            resources.ApplyResources(this.tbRadius, "tbRadius");
            this.tbRadius.Name = "tbRadius";
            // 
            // tbBuffer
            // 
            resources.ApplyResources(this.tbBuffer, "tbBuffer");
            this.tbBuffer.Name = "tbBuffer";
            // 
            // lblRadius
            // 
            resources.ApplyResources(this.lblRadius, "lblRadius");
            this.lblRadius.Name = "lblRadius";
            // 
            // lblBuffer
            // 
            resources.ApplyResources(this.lblBuffer, "lblBuffer");
            this.lblBuffer.Name = "lblBuffer";
            // 
            // pnlAutoSave
            // 
            this.pnlAutoSave.Controls.Add(this.label21);
            this.pnlAutoSave.Controls.Add(this.tbAutoSave);
            this.pnlAutoSave.Controls.Add(this.ckbAutoSave);
            this.pnlAutoSave.Controls.Add(this.lbAutoSave);
            resources.ApplyResources(this.pnlAutoSave, "pnlAutoSave");
            this.pnlAutoSave.Name = "pnlAutoSave";
            // 
            // label21
            // 
            resources.ApplyResources(this.label21, "label21");
            this.label21.ForeColor = System.Drawing.Color.FromArgb(0, 65, 134);
            this.label21.Name = "label21";
            // 
            // tbAutoSave
            // 
            resources.ApplyResources(this.tbAutoSave, "tbAutoSave");
            this.tbAutoSave.Name = "tbAutoSave";
            // 
            // ckbAutoSave
            // 
            resources.ApplyResources(this.ckbAutoSave, "ckbAutoSave");
            this.ckbAutoSave.Name = "ckbAutoSave";
            // 
            // lbAutoSave
            // 
            resources.ApplyResources(this.lbAutoSave, "lbAutoSave");
            this.lbAutoSave.Name = "lbAutoSave";
            // 
            // pnlLayoutTemplateOptions
            // 
            this.pnlLayoutTemplateOptions.Controls.Add(this.label24);
            this.pnlLayoutTemplateOptions.Controls.Add(this.btnPortrait);
            this.pnlLayoutTemplateOptions.Controls.Add(this.tbPortrait);
            this.pnlLayoutTemplateOptions.Controls.Add(this.btnLandscape);
            this.pnlLayoutTemplateOptions.Controls.Add(this.tbLandscape);
            this.pnlLayoutTemplateOptions.Controls.Add(this.lbLandscape);
            this.pnlLayoutTemplateOptions.Controls.Add(this.lbPortrait);
            this.pnlLayoutTemplateOptions.Controls.Add(this.ckbUseDefaultLayoutTemplates);
            resources.ApplyResources(this.pnlLayoutTemplateOptions, "pnlLayoutTemplateOptions");
            this.pnlLayoutTemplateOptions.Name = "pnlLayoutTemplateOptions";
            // 
            // label24
            // 
            resources.ApplyResources(this.label24, "label24");
            this.label24.ForeColor = System.Drawing.Color.FromArgb(0, 65, 134);
            this.label24.Name = "label24";
            // 
            // btnPortrait
            // 
            resources.ApplyResources(this.btnPortrait, "btnPortrait");
            this.btnPortrait.Name = "btnPortrait";
            this.btnPortrait.UseVisualStyleBackColor = true;
            // 
            // tbPortrait
            // 
            resources.ApplyResources(this.tbPortrait, "tbPortrait");
            this.tbPortrait.Name = "tbPortrait";
            // 
            // btnLandscape
            // 
            resources.ApplyResources(this.btnLandscape, "btnLandscape");
            this.btnLandscape.Name = "btnLandscape";
            this.btnLandscape.UseVisualStyleBackColor = true;
            // 
            // tbLandscape
            // 
            resources.ApplyResources(this.tbLandscape, "tbLandscape");
            this.tbLandscape.Name = "tbLandscape";
            // 
            // lbLandscape
            // 
            resources.ApplyResources(this.lbLandscape, "lbLandscape");
            this.lbLandscape.Name = "lbLandscape";
            // 
            // lbPortrait
            // 
            resources.ApplyResources(this.lbPortrait, "lbPortrait");
            this.lbPortrait.Name = "lbPortrait";
            // 
            // ckbUseDefaultLayoutTemplates
            // 
            resources.ApplyResources(this.ckbUseDefaultLayoutTemplates, "ckbUseDefaultLayoutTemplates");
            this.ckbUseDefaultLayoutTemplates.Name = "ckbUseDefaultLayoutTemplates";
            // 
            // pnlBackgroundProjectsOptions
            // 
            this.pnlBackgroundProjectsOptions.Controls.Add(this.label26);
            this.pnlBackgroundProjectsOptions.Controls.Add(this.label11);
            this.pnlBackgroundProjectsOptions.Controls.Add(this.clbBackgroundProjects);
            this.pnlBackgroundProjectsOptions.Controls.Add(this.cbAll);
            resources.ApplyResources(this.pnlBackgroundProjectsOptions, "pnlBackgroundProjectsOptions");
            this.pnlBackgroundProjectsOptions.Name = "pnlBackgroundProjectsOptions";
            // 
            // label26
            // 
            resources.ApplyResources(this.label26, "label26");
            this.label26.ForeColor = System.Drawing.Color.FromArgb(0, 65, 134);
            this.label26.Name = "label26";
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.Name = "label11";
            // 
            // clbBackgroundProjects
            // 
            resources.ApplyResources(this.clbBackgroundProjects, "clbBackgroundProjects");
            this.clbBackgroundProjects.CheckOnClick = true;
            this.clbBackgroundProjects.FormattingEnabled = true;
            this.clbBackgroundProjects.Name = "clbBackgroundProjects";
            this.clbBackgroundProjects.Sorted = true;
            // 
            // cbAll
            // 
            resources.ApplyResources(this.cbAll, "cbAll");
            this.cbAll.Name = "cbAll";
            this.cbAll.UseVisualStyleBackColor = true;
            // 
            // pnlApplicationStart
            // 
            this.pnlApplicationStart.Controls.Add(this.label19);
            this.pnlApplicationStart.Controls.Add(this.ckbRestoreWorkspace);
            this.pnlApplicationStart.Controls.Add(this.ckbFullScreenMapping);
            this.pnlApplicationStart.Controls.Add(this.cbNewProject);
            this.pnlApplicationStart.Controls.Add(this.label16);
            this.pnlApplicationStart.Controls.Add(this.btnSearchApplicationStartProject);
            this.pnlApplicationStart.Controls.Add(this.txtApplicationStartProject);
            this.pnlApplicationStart.Controls.Add(this.label5);
            this.pnlApplicationStart.Controls.Add(this.cmbApplicationStartAction);
            this.pnlApplicationStart.Controls.Add(this.label1);
            resources.ApplyResources(this.pnlApplicationStart, "pnlApplicationStart");
            this.pnlApplicationStart.Name = "pnlApplicationStart";
            // 
            // label19
            // 
            resources.ApplyResources(this.label19, "label19");
            this.label19.ForeColor = System.Drawing.Color.FromArgb(0, 65, 134);
            this.label19.Name = "label19";
            // 
            // ckbRestoreWorkspace
            // 
            resources.ApplyResources(this.ckbRestoreWorkspace, "ckbRestoreWorkspace");
            this.ckbRestoreWorkspace.Name = "ckbRestoreWorkspace";
            // 
            // ckbFullScreenMapping
            // 
            resources.ApplyResources(this.ckbFullScreenMapping, "ckbFullScreenMapping");
            this.ckbFullScreenMapping.Name = "ckbFullScreenMapping";
            // 
            // cbNewProject
            // 
            resources.ApplyResources(this.cbNewProject, "cbNewProject");
            this.cbNewProject.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbNewProject.FormattingEnabled = true;
            this.cbNewProject.Name = "cbNewProject";
            // 
            // label16
            // 
            resources.ApplyResources(this.label16, "label16");
            this.label16.Name = "label16";
            // 
            // btnSearchApplicationStartProject
            // 
            resources.ApplyResources(this.btnSearchApplicationStartProject, "btnSearchApplicationStartProject");
            this.btnSearchApplicationStartProject.Name = "btnSearchApplicationStartProject";
            this.btnSearchApplicationStartProject.UseVisualStyleBackColor = true;
            // 
            // txtApplicationStartProject
            // 
            resources.ApplyResources(this.txtApplicationStartProject, "txtApplicationStartProject");
            this.txtApplicationStartProject.Name = "txtApplicationStartProject";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // cmbApplicationStartAction
            // 
            resources.ApplyResources(this.cmbApplicationStartAction, "cmbApplicationStartAction");
            this.cmbApplicationStartAction.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbApplicationStartAction.FormattingEnabled = true;
            this.cmbApplicationStartAction.Name = "cmbApplicationStartAction";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // pnlPrint
            // 
            this.pnlPrint.Controls.Add(this.label23);
            this.pnlPrint.Controls.Add(this.txtPrintOverlap);
            this.pnlPrint.Controls.Add(this.chkAdjustPrint);
            this.pnlPrint.Controls.Add(this.label4);
            resources.ApplyResources(this.pnlPrint, "pnlPrint");
            this.pnlPrint.Name = "pnlPrint";
            // 
            // label23
            // 
            resources.ApplyResources(this.label23, "label23");
            this.label23.ForeColor = System.Drawing.Color.FromArgb(0, 65, 134);
            this.label23.Name = "label23";
            // 
            // txtPrintOverlap
            // 
            resources.ApplyResources(this.txtPrintOverlap, "txtPrintOverlap");
            this.txtPrintOverlap.Name = "txtPrintOverlap";
            // 
            // chkAdjustPrint
            // 
            resources.ApplyResources(this.chkAdjustPrint, "chkAdjustPrint");
            this.chkAdjustPrint.Name = "chkAdjustPrint";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // pnlUnits
            // 
            this.pnlUnits.Controls.Add(this.label22);
            this.pnlUnits.Controls.Add(this.cmbDistanceDisplayUnits);
            this.pnlUnits.Controls.Add(this.label9);
            this.pnlUnits.Controls.Add(this.cmbCoordinateDisplayStyle);
            this.pnlUnits.Controls.Add(this.label7);
            resources.ApplyResources(this.pnlUnits, "pnlUnits");
            this.pnlUnits.Name = "pnlUnits";
            // 
            // label22
            // 
            resources.ApplyResources(this.label22, "label22");
            this.label22.ForeColor = System.Drawing.Color.FromArgb(0, 65, 134);
            this.label22.Name = "label22";
            // 
            // cmbDistanceDisplayUnits
            // 
            resources.ApplyResources(this.cmbDistanceDisplayUnits, "cmbDistanceDisplayUnits");
            this.cmbDistanceDisplayUnits.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDistanceDisplayUnits.FormattingEnabled = true;
            this.cmbDistanceDisplayUnits.Name = "cmbDistanceDisplayUnits";
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // cmbCoordinateDisplayStyle
            // 
            resources.ApplyResources(this.cmbCoordinateDisplayStyle, "cmbCoordinateDisplayStyle");
            this.cmbCoordinateDisplayStyle.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbCoordinateDisplayStyle.Name = "cmbCoordinateDisplayStyle";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // pnlDirectories
            // 
            this.pnlDirectories.Controls.Add(this.ckbLRUProject);
            this.pnlDirectories.Controls.Add(this.ckbLRUImport);
            this.pnlDirectories.Controls.Add(this.ckbLRUExport);
            this.pnlDirectories.Controls.Add(this.label18);
            this.pnlDirectories.Controls.Add(this.btnSearchBackgroundMapsPath);
            this.pnlDirectories.Controls.Add(this.txtBackgroundMapsPath);
            this.pnlDirectories.Controls.Add(this.btnSearchTemplatePath);
            this.pnlDirectories.Controls.Add(this.btnSearchProjectPath);
            this.pnlDirectories.Controls.Add(this.txtTemplatePath);
            this.pnlDirectories.Controls.Add(this.txtProjectPath);
            this.pnlDirectories.Controls.Add(this.btnSearchImportPath);
            this.pnlDirectories.Controls.Add(this.txtImportPath);
            this.pnlDirectories.Controls.Add(this.btnSearchExportPath);
            this.pnlDirectories.Controls.Add(this.txtExportPath);
            this.pnlDirectories.Controls.Add(this.label8);
            this.pnlDirectories.Controls.Add(this.label3);
            this.pnlDirectories.Controls.Add(this.label2);
            this.pnlDirectories.Controls.Add(this.label10);
            this.pnlDirectories.Controls.Add(this.label6);
            resources.ApplyResources(this.pnlDirectories, "pnlDirectories");
            this.pnlDirectories.Name = "pnlDirectories";
            // 
            // ckbLRUProject
            // 
            resources.ApplyResources(this.ckbLRUProject, "ckbLRUProject");
            this.ckbLRUProject.Name = "ckbLRUProject";
            this.ckbLRUProject.UseVisualStyleBackColor = true;
            this.ckbLRUProject.CheckedChanged += new System.EventHandler(this.ckbLRUProject_CheckedChanged);
            // 
            // ckbLRUImport
            // 
            resources.ApplyResources(this.ckbLRUImport, "ckbLRUImport");
            this.ckbLRUImport.Name = "ckbLRUImport";
            this.ckbLRUImport.UseVisualStyleBackColor = true;
            this.ckbLRUImport.CheckedChanged += new System.EventHandler(this.ckbLRUImport_CheckedChanged);
            // 
            // ckbLRUExport
            // 
            resources.ApplyResources(this.ckbLRUExport, "ckbLRUExport");
            this.ckbLRUExport.Name = "ckbLRUExport";
            this.ckbLRUExport.UseVisualStyleBackColor = true;
            this.ckbLRUExport.CheckedChanged += new System.EventHandler(this.ckbLRUExport_CheckedChanged);
            // 
            // label18
            // 
            resources.ApplyResources(this.label18, "label18");
            this.label18.ForeColor = System.Drawing.Color.FromArgb(0, 65, 134);
            this.label18.Name = "label18";
            // 
            // btnSearchBackgroundMapsPath
            // 
            resources.ApplyResources(this.btnSearchBackgroundMapsPath, "btnSearchBackgroundMapsPath");
            this.btnSearchBackgroundMapsPath.Name = "btnSearchBackgroundMapsPath";
            this.btnSearchBackgroundMapsPath.UseVisualStyleBackColor = true;
            // 
            // txtBackgroundMapsPath
            // 
            resources.ApplyResources(this.txtBackgroundMapsPath, "txtBackgroundMapsPath");
            this.txtBackgroundMapsPath.Name = "txtBackgroundMapsPath";
            // 
            // btnSearchTemplatePath
            // 
            resources.ApplyResources(this.btnSearchTemplatePath, "btnSearchTemplatePath");
            this.btnSearchTemplatePath.Name = "btnSearchTemplatePath";
            this.btnSearchTemplatePath.UseVisualStyleBackColor = true;
            // 
            // btnSearchProjectPath
            // 
            resources.ApplyResources(this.btnSearchProjectPath, "btnSearchProjectPath");
            this.btnSearchProjectPath.Name = "btnSearchProjectPath";
            this.btnSearchProjectPath.UseVisualStyleBackColor = true;
            // 
            // txtTemplatePath
            // 
            resources.ApplyResources(this.txtTemplatePath, "txtTemplatePath");
            this.txtTemplatePath.Name = "txtTemplatePath";
            // 
            // txtProjectPath
            // 
            resources.ApplyResources(this.txtProjectPath, "txtProjectPath");
            this.txtProjectPath.Name = "txtProjectPath";
            // 
            // btnSearchImportPath
            // 
            resources.ApplyResources(this.btnSearchImportPath, "btnSearchImportPath");
            this.btnSearchImportPath.Name = "btnSearchImportPath";
            this.btnSearchImportPath.UseVisualStyleBackColor = true;
            // 
            // txtImportPath
            // 
            resources.ApplyResources(this.txtImportPath, "txtImportPath");
            this.txtImportPath.Name = "txtImportPath";
            // 
            // btnSearchExportPath
            // 
            resources.ApplyResources(this.btnSearchExportPath, "btnSearchExportPath");
            this.btnSearchExportPath.Name = "btnSearchExportPath";
            this.btnSearchExportPath.UseVisualStyleBackColor = true;
            // 
            // txtExportPath
            // 
            resources.ApplyResources(this.txtExportPath, "txtExportPath");
            this.txtExportPath.Name = "txtExportPath";
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // pnlGeneral
            // 
            this.pnlGeneral.Controls.Add(this.btnKeyboardShortcuts);
            this.pnlGeneral.Controls.Add(this.ckbSnapOnLayoutElements);
            this.pnlGeneral.Controls.Add(this.nudLayoutSnapSize);
            this.pnlGeneral.Controls.Add(this.ckbSnapOnGrid);
            this.pnlGeneral.Controls.Add(this.label29);
            this.pnlGeneral.Controls.Add(this.btnShortcuts);
            this.pnlGeneral.Controls.Add(this.label33);
            this.pnlGeneral.Controls.Add(this.cmbDrawCache);
            this.pnlGeneral.Controls.Add(this.ckbShiftElementsUnderTable);
            this.pnlGeneral.Controls.Add(this.ckbDynamicNavigation);
            this.pnlGeneral.Controls.Add(this.chkShowWarningBeforeDeleteteLayerObjects);
            this.pnlGeneral.Controls.Add(this.chkCreateGroupForNewMapLayers);
            this.pnlGeneral.Controls.Add(this.chkShowQuickInfos);
            this.pnlGeneral.Controls.Add(this.cmbQuickInfoMode);
            this.pnlGeneral.Controls.Add(this.chkActivateMapOnLoad);
            this.pnlGeneral.Controls.Add(this.label17);
            resources.ApplyResources(this.pnlGeneral, "pnlGeneral");
            this.pnlGeneral.Name = "pnlGeneral";
            this.toolTip1.SetToolTip(this.pnlGeneral, resources.GetString("pnlGeneral.ToolTip"));
            // 
            // btnKeyboardShortcuts
            // 
            resources.ApplyResources(this.btnKeyboardShortcuts, "btnKeyboardShortcuts");
            this.btnKeyboardShortcuts.Name = "btnKeyboardShortcuts";
            this.btnKeyboardShortcuts.UseVisualStyleBackColor = true;
            this.btnKeyboardShortcuts.Click += new System.EventHandler(this.btnKeyboardShortcuts_Click);
            // 
            // ckbSnapOnLayoutElements
            // 
            resources.ApplyResources(this.ckbSnapOnLayoutElements, "ckbSnapOnLayoutElements");
            this.ckbSnapOnLayoutElements.Name = "ckbSnapOnLayoutElements";
            this.ckbSnapOnLayoutElements.UseVisualStyleBackColor = true;
            // 
            // nudLayoutSnapSize
            // 
            resources.ApplyResources(this.nudLayoutSnapSize, "nudLayoutSnapSize");
            this.nudLayoutSnapSize.Name = "nudLayoutSnapSize";
            // 
            // ckbSnapOnGrid
            // 
            resources.ApplyResources(this.ckbSnapOnGrid, "ckbSnapOnGrid");
            this.ckbSnapOnGrid.Name = "ckbSnapOnGrid";
            this.ckbSnapOnGrid.UseVisualStyleBackColor = true;
            // 
            // label29
            // 
            resources.ApplyResources(this.label29, "label29");
            this.label29.Name = "label29";
            // 
            // btnShortcuts
            // 
            resources.ApplyResources(this.btnShortcuts, "btnShortcuts");
            this.btnShortcuts.ForeColor = System.Drawing.Color.Transparent;
            this.btnShortcuts.Image = IconResources.gearwheels_16;
            this.btnShortcuts.Name = "btnShortcuts";
            this.btnShortcuts.UseVisualStyleBackColor = true;
            this.btnShortcuts.Click += new System.EventHandler(this.button1_Click);
            // 
            // label33
            // 
            resources.ApplyResources(this.label33, "label33");
            this.label33.ForeColor = System.Drawing.Color.FromArgb(0, 65, 134);
            this.label33.Name = "label33";
            // 
            // cmbDrawCache
            // 
            resources.ApplyResources(this.cmbDrawCache, "cmbDrawCache");
            this.cmbDrawCache.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDrawCache.FormattingEnabled = true;
            this.cmbDrawCache.Name = "cmbDrawCache";
            // 
            // ckbShiftElementsUnderTable
            // 
            resources.ApplyResources(this.ckbShiftElementsUnderTable, "ckbShiftElementsUnderTable");
            this.ckbShiftElementsUnderTable.Name = "ckbShiftElementsUnderTable";
            this.ckbShiftElementsUnderTable.UseVisualStyleBackColor = true;
            // 
            // ckbDynamicNavigation
            // 
            resources.ApplyResources(this.ckbDynamicNavigation, "ckbDynamicNavigation");
            this.ckbDynamicNavigation.Name = "ckbDynamicNavigation";
            this.ckbDynamicNavigation.UseVisualStyleBackColor = true;
            // 
            // chkShowWarningBeforeDeleteteLayerObjects
            // 
            resources.ApplyResources(this.chkShowWarningBeforeDeleteteLayerObjects, "chkShowWarningBeforeDeleteteLayerObjects");
            this.chkShowWarningBeforeDeleteteLayerObjects.Name = "chkShowWarningBeforeDeleteteLayerObjects";
            this.chkShowWarningBeforeDeleteteLayerObjects.UseVisualStyleBackColor = true;
            // 
            // chkCreateGroupForNewMapLayers
            // 
            resources.ApplyResources(this.chkCreateGroupForNewMapLayers, "chkCreateGroupForNewMapLayers");
            this.chkCreateGroupForNewMapLayers.Name = "chkCreateGroupForNewMapLayers";
            this.chkCreateGroupForNewMapLayers.UseVisualStyleBackColor = true;
            // 
            // chkShowQuickInfos
            // 
            resources.ApplyResources(this.chkShowQuickInfos, "chkShowQuickInfos");
            this.chkShowQuickInfos.Name = "chkShowQuickInfos";
            this.chkShowQuickInfos.UseVisualStyleBackColor = true;
            // 
            // cmbQuickInfoMode
            // 
            resources.ApplyResources(this.cmbQuickInfoMode, "cmbQuickInfoMode");
            this.cmbQuickInfoMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbQuickInfoMode.FormattingEnabled = true;
            this.cmbQuickInfoMode.Name = "cmbQuickInfoMode";
            // 
            // chkActivateMapOnLoad
            // 
            resources.ApplyResources(this.chkActivateMapOnLoad, "chkActivateMapOnLoad");
            this.chkActivateMapOnLoad.Name = "chkActivateMapOnLoad";
            // 
            // label17
            // 
            resources.ApplyResources(this.label17, "label17");
            this.label17.Name = "label17";
            // 
            // lstCategory
            // 
            resources.ApplyResources(this.lstCategory, "lstCategory");
            this.lstCategory.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lstCategory.ForeColor = System.Drawing.Color.FromArgb(0, 65, 134);
            this.lstCategory.FormattingEnabled = true;
            this.lstCategory.Name = "lstCategory";
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Image = IconResources.refresh_32;
            this.btnCancel.Name = "btnCancel";
            // 
            // lbTitle
            // 
            resources.ApplyResources(this.lbTitle, "lbTitle");
            this.lbTitle.ForeColor = System.Drawing.SystemColors.GrayText;
            this.lbTitle.Name = "lbTitle";
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this.pnlGeneral);
            this.panel1.Controls.Add(this.pnlApplicationStart);
            this.panel1.Controls.Add(this.pnlAutoSave);
            this.panel1.Controls.Add(this.pnlUnits);
            this.panel1.Controls.Add(this.pnlPrint);
            this.panel1.Controls.Add(this.pnlLayoutTemplateOptions);
            this.panel1.Controls.Add(this.pnlLanguage);
            this.panel1.Controls.Add(this.pnlBackgroundProjectsOptions);
            this.panel1.Controls.Add(this.pnlInfoTools);
            this.panel1.Controls.Add(this.pnlDirectories);
            this.panel1.Controls.Add(this.pnlDistrictingTools);
            this.panel1.Name = "panel1";
            // 
            // pnlDistrictingTools
            // 
            this.pnlDistrictingTools.Controls.Add(this.btnAdd);
            this.pnlDistrictingTools.Controls.Add(this.btnRemove);
            this.pnlDistrictingTools.Controls.Add(this.fpSpread1);
            this.pnlDistrictingTools.Controls.Add(this.label28);
            resources.ApplyResources(this.pnlDistrictingTools, "pnlDistrictingTools");
            this.pnlDistrictingTools.Name = "pnlDistrictingTools";
            // 
            // btnAdd
            // 
            resources.ApplyResources(this.btnAdd, "btnAdd");
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnRemove
            // 
            resources.ApplyResources(this.btnRemove, "btnRemove");
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            // 
            // fpSpread1
            // 
            this.fpSpread1.About = "2.0.7.0";
            resources.ApplyResources(this.fpSpread1, "fpSpread1");
            this.fpSpread1.AllowUserZoom = false;
            this.fpSpread1.BackColor = System.Drawing.SystemColors.Control;
            this.fpSpread1.ColumnSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.Never;
            this.fpSpread1.HorizontalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.AsNeeded;
            this.fpSpread1.Name = "fpSpread1";
            this.fpSpread1.RowSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.Never;
            this.fpSpread1.Sheets.AddRange(new FarPoint.Win.Spread.SheetView[] { this.fpSpread1_Sheet1 });
            tipAppearance1.BackColor = System.Drawing.SystemColors.Info;
            tipAppearance1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            tipAppearance1.ForeColor = System.Drawing.SystemColors.InfoText;
            this.fpSpread1.TextTipAppearance = tipAppearance1;
            this.fpSpread1.TextTipDelay = 50;
            this.fpSpread1.TextTipPolicy = FarPoint.Win.Spread.TextTipPolicy.Floating;
            // 
            // fpSpread1_Sheet1
            // 
            this.fpSpread1_Sheet1.Reset();
            this.fpSpread1_Sheet1.SheetName = "Sheet1";
            this.fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.R1C1;
            this.fpSpread1_Sheet1.ColumnCount = 3;
            this.fpSpread1_Sheet1.RowCount = 5;
            this.fpSpread1_Sheet1.RowHeader.ColumnCount = 0;
            this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 0).Value = "Ebene";
            this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 1).Value = "Name";
            this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 2).Value = "Objektnamen";
            this.fpSpread1_Sheet1.Columns.Get(0).Label = "Ebene";
            this.fpSpread1_Sheet1.Columns.Get(0).Locked = true;
            this.fpSpread1_Sheet1.Columns.Get(0).Width = 50F;
            this.fpSpread1_Sheet1.Columns.Get(1).Label = "Name";
            this.fpSpread1_Sheet1.Columns.Get(1).Width = 200F;
            this.fpSpread1_Sheet1.Columns.Get(2).Label = "Objektnamen";
            this.fpSpread1_Sheet1.Columns.Get(2).Locked = false;
            this.fpSpread1_Sheet1.Columns.Get(2).Resizable = false;
            this.fpSpread1_Sheet1.Columns.Get(2).VerticalAlignment = FarPoint.Win.Spread.CellVerticalAlignment.Center;
            this.fpSpread1_Sheet1.Columns.Get(2).Width = 200F;
            this.fpSpread1_Sheet1.RowHeader.Columns.Default.Resizable = false;
            this.fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.A1;
            // 
            // label28
            // 
            resources.ApplyResources(this.label28, "label28");
            this.label28.ForeColor = System.Drawing.Color.FromArgb(0, 65, 134);
            this.label28.Name = "label28";
            // 
            // OptionsControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.lbTitle);
            this.Controls.Add(this.lstCategory);
            this.MinimumSize = new System.Drawing.Size(600, 560);
            this.Name = "OptionsControl";
            this.pnlLanguage.ResumeLayout(false);
            this.pnlLanguage.PerformLayout();
            this.pnlInfoTools.ResumeLayout(false);
            this.pnlInfoTools.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.pnlAutoSave.ResumeLayout(false);
            this.pnlAutoSave.PerformLayout();
            this.pnlLayoutTemplateOptions.ResumeLayout(false);
            this.pnlLayoutTemplateOptions.PerformLayout();
            this.pnlBackgroundProjectsOptions.ResumeLayout(false);
            this.pnlBackgroundProjectsOptions.PerformLayout();
            this.pnlApplicationStart.ResumeLayout(false);
            this.pnlApplicationStart.PerformLayout();
            this.pnlPrint.ResumeLayout(false);
            this.pnlPrint.PerformLayout();
            this.pnlUnits.ResumeLayout(false);
            this.pnlUnits.PerformLayout();
            this.pnlDirectories.ResumeLayout(false);
            this.pnlDirectories.PerformLayout();
            this.pnlGeneral.ResumeLayout(false);
            this.pnlGeneral.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudLayoutSnapSize)).EndInit();
            this.panel1.ResumeLayout(false);
            this.pnlDistrictingTools.ResumeLayout(false);
            this.pnlDistrictingTools.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

	}

}
