/*
 * Shows a modal options dialog that edits a copy of the application settings, split over category
 * panels, and hands that copy back to the caller. The constructor copies the source settings,
 * fills the list and combo boxes, loads the controls through SettingsToControls, and only then
 * attaches most event handlers. On OK, OnOk asks subscribers for approval, writes the controls
 * back through ControlsToSettings and closes the form. Each combo maps to an enum by item index,
 * so every Init method and its FromCombo and SetSelIndex pair must keep the same order. Numeric
 * boxes keep their last parseable value in fields and revert to it on bad input. Info-tool
 * distances are shown in the application's current unit but stored in metres, and plugin panels
 * are detached again when the dialog closes.
 */
#region Using Directives

using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

#endregion Using Directives

namespace SymeLor.GeoMarketing.Gui
{
    using GeoLengthUnit = SymeLor.GeoMarketing.Api.GeoLengthUnit;
   /// <summary>
   /// Modal options dialog. It edits a private copy of the settings, which the caller reads back
   /// through GetSettings once the dialog returns OK.
   /// </summary>
   internal class frmOptions : DefaultModalFormBase
   {
      #region Fields

      /// <summary>
      /// The working copy the dialog edits. It is filled from the caller's settings in the
      /// constructor and changed only by ControlsToSettings.
      /// </summary>
      private Settings _settings;

      private System.Windows.Forms.Button btnOK;
      private System.Windows.Forms.Button btnCancel;
      private System.Windows.Forms.ToolTip toolTip1;
      private System.ComponentModel.IContainer components;
      private System.Windows.Forms.ListBox lstCategory;
      private System.Windows.Forms.Panel pnlDirectories;
      private System.Windows.Forms.Panel pnlGeneral;
      private System.Windows.Forms.ComboBox cmbQuickInfoMode;
      private System.Windows.Forms.CheckBox chkActivateMapOnLoad;
      private System.Windows.Forms.Panel pnlUnits;
      private System.Windows.Forms.ComboBox cmbCoordinateDisplayStyle;
      private System.Windows.Forms.Label label7;
      private System.Windows.Forms.TextBox txtTemplatePath;
      private System.Windows.Forms.TextBox txtProjectPath;
      private System.Windows.Forms.Label label3;
      private System.Windows.Forms.Label label2;
      private System.Windows.Forms.Panel pnlPrint;
      private System.Windows.Forms.TextBox txtPrintOverlap;
      private System.Windows.Forms.Label label4;
      private System.Windows.Forms.CheckBox chkAdjustPrint;
      private System.Windows.Forms.ComboBox cmbDistanceDisplayUnits;
      private System.Windows.Forms.Label label9;
      private System.Windows.Forms.CheckBox chkShowQuickInfos;
      private System.Windows.Forms.CheckBox chkCreateGroupForNewMapLayers;
      private System.Windows.Forms.Panel pnlApplicationStart;
      private System.Windows.Forms.Label label5;
      private System.Windows.Forms.ComboBox cmbApplicationStartAction;
      private System.Windows.Forms.Label label1;
      private System.Windows.Forms.Button btnSearchApplicationStartProject;
      private System.Windows.Forms.TextBox txtApplicationStartProject;
      private System.Windows.Forms.Button btnSearchTemplatePath;
      private System.Windows.Forms.Button btnSearchProjectPath;
      private System.Windows.Forms.Button btnSearchImportPath;
      private System.Windows.Forms.TextBox txtImportPath;
      private System.Windows.Forms.Label label10;
      private System.Windows.Forms.Button btnSearchExportPath;
      private System.Windows.Forms.TextBox txtExportPath;
      private System.Windows.Forms.Label label6;
      private System.Windows.Forms.Panel pnlBackgroundProjectsOptions;
      private System.Windows.Forms.Label label11;
      private System.Windows.Forms.CheckedListBox clbBackgroundProjects;
      private System.Windows.Forms.CheckBox chkShowWarningBeforeDeleteteLayerObjects;
      private System.Windows.Forms.Button btnSearchBackgroundMapsPath;
      private System.Windows.Forms.TextBox txtBackgroundMapsPath;
      private System.Windows.Forms.Label label8;
      /// <summary>
      /// The "all" box above the background project list. Its state is set both by the user and by
      /// clbBackgroundProjects_SelectedIndexChanged, and cbAll_CheckedChanged reacts to both.
      /// </summary>
      private System.Windows.Forms.CheckBox cbAll;
      private System.Windows.Forms.Panel pnlLayoutTemplateOptions;
      private System.Windows.Forms.Button btnLandscape;
      private System.Windows.Forms.TextBox tbLandscape;
      private System.Windows.Forms.Label lbLandscape;
      private System.Windows.Forms.Label lbPortrait;
      private System.Windows.Forms.CheckBox ckbUseDefaultLayoutTemplates;
      private System.Windows.Forms.Button btnPortrait;
      private System.Windows.Forms.TextBox tbPortrait;
      private System.Windows.Forms.Panel pnlAutoSave;
      private System.Windows.Forms.TextBox tbAutoSave;
      private System.Windows.Forms.Label lbAutoSave;
      private System.Windows.Forms.CheckBox ckbAutoSave;
      private System.Windows.Forms.CheckBox ckbDynamicNavigation;
      /// <summary>
      /// The initializer is only a starting value. The constructor replaces it with pnlGeneral's
      /// designer location before any panel is moved.
      /// </summary>
      private Point PANEL_LOCATION = new Point(131,12);
      private Panel pnlInfoTools;
      private GroupBox groupBox2;
      private Label label12;
      private Label label13;
      private TextBox tbDriveDistance;
      private Label lblDriveDistance;
      private GroupBox groupBox1;
      private Label label14;
      private Label label15;
      private TextBox tbBuffer;
      private Label lblBuffer;
      private TextBox tbDriveTime;
      private Label lblDriveTime;
      private Label label16;
      private ComboBox cbNewProject;
      private CheckBox ckbShiftElementsUnderTable;
      private CheckBox ckbFullScreenMapping;
      private TextBox tbRadius;
      private Label lblRadius; 
      private ComboBox cmbDrawCache;
      private Label label17;
      /// <summary>
      /// Plugin panels added by AddPluginOptionSets. They are recorded here so
      /// RemovePluginPanelsFromControlsCollection can take them out of Controls before the form is
      /// disposed.
      /// </summary>
      private Collection<Panel> _PluginPanels = new Collection<Panel>();
      /// <summary>
      /// The last state cbAll_CheckedChanged saw on the "all" box. It decides what a change to
      /// Unchecked means: coming from Checked it keeps only the first project, and coming from
      /// Indeterminate it checks every project.
      /// </summary>
      private CheckState _PreviousCheckState = CheckState.Indeterminate;
      private CheckBox ckbRestoreWorkspace;
      /// <summary>
      /// Last accepted print overlap, always within 0 to 100 once the text handler has run. It is
      /// written back into the box when the text stops parsing.
      /// </summary>
      private int _PrintOverlap;
      /// <summary>
      /// Last accepted autosave minutes. It is written back when tbAutoSave holds text that does
      /// not parse as an int.
      /// </summary>
      private int _AutoSaveTime;
      /// <summary>
      /// Last accepted info-tool values, in the application's display unit rather than metres.
      /// Handle_tb_TextChanged writes them back into their boxes on bad input.
      /// </summary>
      private double _InfoBuffer;
      private double _InfoRadius;
      private double _InfoDriveDistance;
      private float _InfoDriveTime;
      private Panel pnlLanguage;
      private ComboBox cbUILanguage;
      private Label label20;
                 
      #endregion Fields


      #region Constructors

      /// <summary>
      /// Order matters here. The combos are filled before SettingsToControls, because the
      /// SetSelIndex helpers pick items by index. Most change handlers are wired only after the
      /// values are loaded, so loading does not trigger parsing or reverting in the text handlers.
      /// </summary>
      public frmOptions(Settings src)
         : base()
      {
         // Creates every control, and also wires the three background-project handlers. Those
         // handlers are therefore already live while the lists below are filled and checked.
         InitializeComponent();
         // Every category panel, built-in or plugin, is moved to this spot when it is shown, so
         // they all stack in one place.
         PANEL_LOCATION = this.pnlGeneral.Location;
         // The dialog works on a copy, so Cancel leaves the caller's settings untouched. Changes
         // only reach the copy in ControlsToSettings.
         _settings = new Settings(null);
         // Copy writes the caller's values into the new, empty Settings object. From here on the
         // dialog reads and writes only _settings.
         src.Copy(_settings);
         // This selects index 0 before the category handler is attached at the wiring below, so
         // the selection does not run Handle_lstCategory_SelectedIndexChanged.
         InitCategoryListbox();
         InitUILanguageCombo();
         InitCoordinateDisplayStyleCombo();
         InitQuickInfoModeCombo();
         InitDrawCacheCombo();
         InitDistanceDisplayUnitsCombo();
         InitApplicationStartActionCombo();
         InitNewProjectCombo();
         // Must run before SettingsToControls, because clbBackgroundProjects_SetSelected checks
         // items by their position in this filled list.
         InitBackgroundProjects();
         // This runs before the TextChanged handlers are attached, so filling the boxes does not
         // go through their validation.
         SettingsToControls();
         // From here the remaining handlers are attached. Setting control values after this point
         // would run their validation and enable logic.
         this.Closing += Handle_frmOptions_Closing;
         KeyDown += Handle_frmOptions_KeyDown;
         btnCancel.Click += Handle_btnCancel_Click;
         btnOK.Click += Handle_btnOK_Click;
         lstCategory.SelectedIndexChanged += Handle_lstCategory_SelectedIndexChanged;
         chkShowQuickInfos.CheckedChanged += Handle_chkShowQuickInfos_CheckedChanged;
         Activated += Handle_frmOptions_Activated;
         txtPrintOverlap.TextChanged += Handle_txtPrintOverlap_TextChanged;
         btnSearchApplicationStartProject.Click += Handle_btnSearchApplicationStartProject_Click;
         cmbApplicationStartAction.SelectedIndexChanged += Handle_cmbApplicationStartAction_SelectedIndexChanged;
         btnSearchProjectPath.Click += Handle_btnSearchProjectPath_Click;
         btnSearchTemplatePath.Click += Handle_btnSearchTemplatePath_Click;
         btnSearchBackgroundMapsPath.Click += Handle_btnSearchBackgroundMapsPath_Click;
         btnSearchExportPath.Click += Handle_btnSearchExportPath_Click;
         btnSearchImportPath.Click += Handle_btnSearchImportPath_Click;
         btnPortrait.Click += Handle_btnPortrait_Click;
         btnLandscape.Click += Handle_btnLandscape_Click;
         ckbUseDefaultLayoutTemplates.CheckedChanged += Handle_ckbUseDefaultLayoutTemplates_CheckedChanged;
         ckbAutoSave.CheckedChanged += Handle_ckbAutoSave_CheckedChanged;
         tbAutoSave.TextChanged += Handle_tbAutoSave_TextChanged;
         // The four info-tool boxes share one handler, which tells them apart by sender.
         tbBuffer.TextChanged += Handle_tb_TextChanged;
         tbDriveDistance.TextChanged += Handle_tb_TextChanged;
         tbDriveTime.TextChanged += Handle_tb_TextChanged;
         tbRadius.TextChanged += Handle_tb_TextChanged;
         
         // Paths can only be changed through the browse buttons, which keeps free-typed text out
         // of these fields.
         txtProjectPath.ReadOnly = true;
         txtTemplatePath.ReadOnly = true;
         txtBackgroundMapsPath.ReadOnly = true;
         txtExportPath.ReadOnly = true;
         txtImportPath.ReadOnly = true;
         tbPortrait.ReadOnly = true;
         tbLandscape.ReadOnly = true;
         // The browse buttons share one localized tooltip. The path boxes get tooltips with their
         // own text below.
         toolTip1.SetToolTip(btnSearchProjectPath, GuiManager.StringTable.Get("btnSearch_ToolTip"));
         toolTip1.SetToolTip(btnSearchTemplatePath, GuiManager.StringTable.Get("btnSearch_ToolTip"));
         toolTip1.SetToolTip(btnSearchExportPath, GuiManager.StringTable.Get("btnSearch_ToolTip"));
         toolTip1.SetToolTip(btnSearchImportPath, GuiManager.StringTable.Get("btnSearch_ToolTip"));
         toolTip1.SetToolTip(btnPortrait, GuiManager.StringTable.Get("btnSearch_ToolTip"));
         toolTip1.SetToolTip(btnLandscape, GuiManager.StringTable.Get("btnSearch_ToolTip"));
         // Runs after SettingsToControls, so each path box's tooltip shows the loaded path.
         UpdatePathToolTips();
         // These are the last accepted values. The TextChanged handlers write them back when the
         // user types something that does not parse.
         _PrintOverlap = src.PrintOverlappingRange;
         _AutoSaveTime = src.AutoSaveMinutes;
         // Distances are stored in metres and shown in the application's current display unit. For
         // example, 1500 m shown in kilometres becomes 1.5. The unit comes from the running
         // application's settings, not from the unit chosen in this dialog.
         _InfoBuffer = ApiTools.ConvertDistanceUnits(_settings.InfoToolBufferWidth, GeoLengthUnit.Meter, GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits);
         _InfoRadius = ApiTools.ConvertDistanceUnits(_settings.InfoToolRadius, GeoLengthUnit.Meter, GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits);
         _InfoDriveDistance = ApiTools.ConvertDistanceUnits(_settings.InfoToolDriveDistance, GeoLengthUnit.Meter, GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits);
         _InfoDriveTime = (float)(ApiTools.ConvertDistanceUnits(_settings.InfoToolDriveTime, GeoLengthUnit.Kilometer, GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits));
         _InfoDriveTime = src.InfoToolDriveTime;

         // HelpTopic is a property of the base class. Its value names the page linked to this
         // dialog.
         this.HelpTopic = "optionen.htm";

         
         // The start-project box is read-only, so a path can be entered only through its browse
         // button. The button and label start disabled, and the handler call at the end of the
         // constructor enables them for OpenProject.
         txtApplicationStartProject.ReadOnly = true;
         btnSearchApplicationStartProject.Enabled = false;
         label5.Enabled = false;
         
         chkShowWarningBeforeDeleteteLayerObjects.Visible = true;
         

         // Each handler is called once by hand so that the enabled and check states match the
         // loaded values. Nothing has raised these events yet.
         clbBackgroundProjects_SelectedIndexChanged(this, null);
         Handle_ckbAutoSave_CheckedChanged(this, null);
         Handle_cmbApplicationStartAction_SelectedIndexChanged(this, null);
         Handle_ckbUseDefaultLayoutTemplates_CheckedChanged(this, null);
      }

      #endregion Constructors
      #region Handlers

      /// <summary>
      /// The minutes box is editable only while autosave is on. Its value is still saved when
      /// autosave is off.
      /// </summary>
      private void Handle_ckbAutoSave_CheckedChanged(object sender, EventArgs e)
      {
         // The label is enabled or disabled together with the box, so both show the same state.
         if (ckbAutoSave.Checked)
         {
            lbAutoSave.Enabled = true;
            tbAutoSave.Enabled = true;
         }
         else
         {
            lbAutoSave.Enabled = false;
            tbAutoSave.Enabled = false;
         }

      }

      /// <summary>
      /// The template paths and their browse buttons can be used only while default templates are
      /// enabled.
      /// </summary>
      private void Handle_ckbUseDefaultLayoutTemplates_CheckedChanged(object sender, EventArgs e)
      {
         if (ckbUseDefaultLayoutTemplates.Checked)
         {
            lbLandscape.Enabled = true;
            lbPortrait.Enabled = true;
            tbLandscape.Enabled = true;
            tbPortrait.Enabled = true;
            btnLandscape.Enabled = true;
            btnPortrait.Enabled = true;
         }
         else
         {
            lbLandscape.Enabled = false;
            lbPortrait.Enabled = false;
            tbLandscape.Enabled = false;
            tbPortrait.Enabled = false;
            btnLandscape.Enabled = false;
            btnPortrait.Enabled = false;
         }
      }

      /// <summary>
      /// The file dialog starts in the folder of the stored template, not the one in the text box.
      /// An unusable path makes GetDirectoryName throw; that is swallowed, and the dialog opens in
      /// its default folder.
      /// </summary>
      private void Handle_btnLandscape_Click(object sender, EventArgs e)
      {
         // Created per click and disposed at the end of the handler, so no dialog state carries
         // over between clicks.
         OpenFileDialog od = new OpenFileDialog();
         od.Title = GuiManager.StringTable.Get("DlgCaption_ImportLayoutTemplate");
         od.Filter = GuiManager.StringTable.Get("DlgFilterName_LayoutTemplates");

         // A null template skips the initial folder. An empty or malformed string reaches
         // GetDirectoryName and lands in the catch below.
         if (_settings.LandscapeLayoutTemplate != null)
         {
            try
            {
               string InitialPath = System.IO.Path.GetDirectoryName(_settings.LandscapeLayoutTemplate);
               od.InitialDirectory = InitialPath;
            }
            catch
            {
            }

         }

         // On cancel the text box keeps its old value. The tooltip is refreshed either way.
         if (od.ShowDialog(this) == DialogResult.OK)
         {
            tbLandscape.Text = od.FileName;
         }
         
         // Refreshed even on cancel, so the tooltip always matches the text now in the box.
         toolTip1.SetToolTip(tbLandscape, tbLandscape.Text);
         od.Dispose();
         // Focus goes back to OK, so Enter afterwards confirms the dialog.
         this.btnOK.Focus();
      }

      /// <summary>
      /// Same steps as the landscape handler, applied to the portrait template. The start folder
      /// also comes from the stored setting, not from the text box.
      /// </summary>
      private void Handle_btnPortrait_Click(object sender, EventArgs e)
      {
         OpenFileDialog od = new OpenFileDialog();
         od.Title = GuiManager.StringTable.Get("DlgCaption_ImportLayoutTemplate");
         od.Filter = GuiManager.StringTable.Get("DlgFilterName_LayoutTemplates");

         if (_settings.PortraitLayoutTemplate != null)
         {
            try
            {
               string InitialPath = System.IO.Path.GetDirectoryName(_settings.PortraitLayoutTemplate);
               od.InitialDirectory = InitialPath;
            }
            catch
            {
            }

         }

         if (od.ShowDialog(this) == DialogResult.OK)
         {
            tbPortrait.Text = od.FileName;
         }

         toolTip1.SetToolTip(tbPortrait, tbPortrait.Text);
         od.Dispose();
         this.btnOK.Focus();
      }

      /// <summary>
      /// Builds a flat list of every background project in the tree, in the order GetProjects
      /// returns them.
      /// </summary>
      private void InitBackgroundProjects()
      {
         // Cleared first so that calling this again does not duplicate entries.
         clbBackgroundProjects.Items.Clear();
         System.Collections.Generic.List<BackgroundProject> Projects
            = new System.Collections.Generic.List<BackgroundProject>();

         // The walk starts at the root of the running application's background project tree. For
         // example, a root holding folder A (with project a1) and its own project r1 yields the
         // list a1, r1.
         GetProjects(Projects, GuiComponentAccessor.Instance.RegioApplication.BackgroundProjectTree.Root);

         for (int i = 0; i < Projects.Count; i++)
         {
            clbBackgroundProjects.Items.Add(Projects[i]);
         }
      }

      /// <summary>
      /// Walks the tree depth first. A node's subfolders are added before its own projects.
      /// </summary>
      private void GetProjects(System.Collections.Generic.List<BackgroundProject> projects, BackgroundProjectTreeNode backgroundProjectTreeNode)
      {
         // Recursion depth equals the folder nesting depth. A node with no folders and no projects
         // adds nothing.
         foreach (BackgroundProjectTreeNode backgroundProjectSubNode in backgroundProjectTreeNode.Folders)
         {
            GetProjects(projects, backgroundProjectSubNode);
         }

         foreach (BackgroundProject backgroundProject in backgroundProjectTreeNode.BackgroundProjects)
         {
            projects.Add(backgroundProject);
         }
      }


      /// <summary>
      /// Returns the working object itself, not a new copy, so every call gives the same instance.
      /// It holds the user's edits only after ControlsToSettings has run from an accepted OK.
      /// </summary>
      public Settings GetSettings()
      {
         return _settings;
      }
      #endregion Handlers

      #region Methods

      /// <summary>
      /// Plugin categories are added after the built-in ones. A plugin whose name and panel lists
      /// are null or differ in count is skipped completely. Each panel is also recorded so it can
      /// be taken out of Controls again when the dialog closes.
      /// </summary>
      public void AddPluginOptionSets(Collection<PluginOptionsControl> pluginOptionsControls)
      {
         // Only panels from the latest call are tracked for removal when the dialog closes.
         _PluginPanels.Clear();

         for (int plugin_index = 0; plugin_index < pluginOptionsControls.Count; plugin_index++)
         {
            // Names and panels are paired by position. For example, 2 names and 2 panels give two
            // list entries, while 2 names and 3 panels give none for that plugin.
            if ((pluginOptionsControls[plugin_index].CategoryNames != null)
               && (pluginOptionsControls[plugin_index].CategoryPanels != null)
               && (pluginOptionsControls[plugin_index].CategoryNames.Count == pluginOptionsControls[plugin_index].CategoryPanels.Count))
            {
               for (int category_index = 0; category_index < pluginOptionsControls[plugin_index].CategoryNames.Count; category_index++)
               {
                  // The panel joins the form's Controls so it can be shown at the shared location
                  // when its category is picked.
                  Controls.Add(pluginOptionsControls[plugin_index].CategoryPanels[category_index]);
                  _PluginPanels.Add(pluginOptionsControls[plugin_index].CategoryPanels[category_index]);
                  // Each entry pairs a display name with its panel.
                  // Handle_lstCategory_SelectedIndexChanged and ActivateCategory both work through
                  // these pairs.
                  lstCategory.Items.Add(new CategoryListEntry(
                     pluginOptionsControls[plugin_index].CategoryNames[category_index],
                     pluginOptionsControls[plugin_index].CategoryPanels[category_index]));
                  // A panel stays hidden until its category is selected. The selection handler
                  // then shows it at the shared location.
                  pluginOptionsControls[plugin_index].CategoryPanels[category_index].Visible = false;
               }
            }
         }

         // Resetting to the first entry makes the selection handler hide the newly added plugin
         // panels.
         lstCategory.SelectedIndex = 0;
      }

      /// <summary>
      /// The name must match exactly, including case. If no entry has that name, the current
      /// selection is kept.
      /// </summary>
      public void ActivateCategory(string categoryName)
      {
         // Every item in the list is a CategoryListEntry, because both InitCategoryListbox and
         // AddPluginOptionSets add only that type.
         foreach (CategoryListEntry cle in lstCategory.Items)
         {
            if (cle.CategoryName.Equals(categoryName))
            {
               // With duplicate names the first entry in list order wins. Setting SelectedItem
               // raises the category handler, which shows the matching panel.
               lstCategory.SelectedItem = cle;
               break;
            }
         }
      }

      /// <summary>
      /// Copies the working settings into the controls. The ordering rules are in the constructor.
      /// </summary>
      private void SettingsToControls()
      {
         tbPortrait.Text = _settings.PortraitLayoutTemplate;
         tbLandscape.Text = _settings.LandscapeLayoutTemplate;
         // Setting Checked here does not run the template handler, which is not yet attached. The
         // constructor calls that handler by hand afterwards.
         ckbUseDefaultLayoutTemplates.Checked = _settings.UseDefaultTemplates;
         txtProjectPath.Text = _settings.ProjectPath;
         txtTemplatePath.Text = _settings.TemplatePath;
         txtBackgroundMapsPath.Text = _settings.BackgroundMapsPath;
         txtExportPath.Text = _settings.ExportPath;
         txtImportPath.Text = _settings.ImportPath;
         // If the stored enum value has no case in the helper, the combo keeps no selection, and
         // reading it back falls to the default in the FromCombo method.
         CoordinateDisplayStyleCombo_SetSelIndex(_settings.CoordinateDisplayStyle);
         chkAdjustPrint.Checked = _settings.AdjustPrint;
         // The stored value is shown as it is, even outside 0 to 100. Clamping happens only once
         // the user edits the box.
         txtPrintOverlap.Text = _settings.PrintOverlappingRange.ToString();
         chkActivateMapOnLoad.Checked = _settings.ActivateMapOnLoad;
         QuickInfoModeCombo_SetSelIndex(_settings.QuickInfoMode);
         DrawCacheStrategyCombo_SetSelIndex(_settings.DrawCacheStrategy);
         chkShowQuickInfos.Checked = _settings.ShowQuickInfo;
         DistanceDisplayUnitsCombo_SetSelIndex(_settings.DistanceDisplayUnits);
         // Same rule as the quick-info checkbox handler, applied by hand because that handler is
         // not attached yet.
         cmbQuickInfoMode.Enabled = chkShowQuickInfos.Checked;
         chkCreateGroupForNewMapLayers.Checked = _settings.CreateGroupForNewMapLayers;
         
         ApplicationStartActionCombo_SetSelIndex(_settings.ApplicationStartAction);
         NewProjectCombo_SetSelIndex(_settings.NewProjectAction);
         // The saved start project is shown even when the start action is not OpenProject. It is
         // cleared only when the settings are written back.
         txtApplicationStartProject.Text = _settings.ApplicationStartProject;
         // Only the text box is enabled here. The label and browse button follow later, when the
         // start-action handler is called at the end of the constructor.
         txtApplicationStartProject.Enabled = (_settings.ApplicationStartAction == ApplicationStartAction.OpenProject);
         // The ItemCheck handler is already active here, but it only blocks unchecking, so
         // checking the stored defaults works as expected.
         clbBackgroundProjects_SetSelected(_settings.DefaultBackgroundProjects);
         // Two assignments share this line: the delete-warning checkbox and the autosave checkbox.
         chkShowWarningBeforeDeleteteLayerObjects.Checked = _settings.ShowWarningBeforeDeleteLayerObjects;         ckbAutoSave.Checked = _settings.AutoSave;
         // Filled before the TextChanged handler is attached, so the box starts with the stored
         // minutes and no validation runs.
         tbAutoSave.Text = _settings.AutoSaveMinutes.ToString();
         ckbDynamicNavigation.Checked = _settings.AdjustNavigation;
         ckbShiftElementsUnderTable.Checked = _settings.ShiftElementsUnderTable;
         ckbFullScreenMapping.Checked = _settings.FullScreenMapping;
         ckbRestoreWorkspace.Checked = _settings.RestoreWorkspace;
         // Shown with two decimals, in the current display unit. Drive time is a duration, so it
         // is not converted.
         tbBuffer.Text = ApiTools.ConvertDistanceUnits(_settings.InfoToolBufferWidth, GeoLengthUnit.Meter, GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits).ToString("N2");
         tbRadius.Text = ApiTools.ConvertDistanceUnits(_settings.InfoToolRadius, GeoLengthUnit.Meter, GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits).ToString("N2");
         tbDriveDistance.Text = ApiTools.ConvertDistanceUnits(_settings.InfoToolDriveDistance, GeoLengthUnit.Meter, GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits).ToString("N2");
         // No unit conversion is applied to drive time, so what the box shows is the stored number
         // itself.
         tbDriveTime.Text = _settings.InfoToolDriveTime.ToString("N2");
         // The unit labels beside buffer, radius and drive distance show the same unit used for
         // the conversion above. The label in the drive group shows the minutes text.
         label14.Text = GuiTools.GetDistanceUnitString(GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits);
         label15.Text = GuiTools.GetDistanceUnitString(GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits);
         label13.Text = GuiTools.GetDistanceUnitString(GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits);
         label12.Text = GuiTools.GetMinutesUnitString();

         // The culture is matched without regard to case. If nothing matches, the language combo
         // has no selection.
         foreach (CultureInfoWrapper ciw in cbUILanguage.Items)
         {
            if (ciw.CultureString.ToUpper().Equals(_settings.Culture.ToUpper()))
            {
               cbUILanguage.SelectedItem = ciw;
               break;
            }
         }
      }

      /// <summary>
      /// Checks the projects whose keys are in the stored default list. If none match, including
      /// when the list is empty, every project is checked.
      /// </summary>
      private void clbBackgroundProjects_SetSelected(string[] defaultProjects)
      {
         // The inner loop compares keys with string equality and stops at the first match. For
         // example, with items a, b, c and stored keys {"b"}, only b is checked.
         for (int i = 0; i < clbBackgroundProjects.Items.Count; i++)
         {
            // Items that are not BackgroundProject are skipped, though InitBackgroundProjects adds
            // only that type.
            if (clbBackgroundProjects.Items[i] is BackgroundProject)
            {
               for (int j = 0; j < defaultProjects.Length; j++)
               {
                  if (((BackgroundProject)clbBackgroundProjects.Items[i]).BackgroundProjectKey == defaultProjects[j])
                  {
                     clbBackgroundProjects.SetItemChecked(i, true);
                     break;
                  }
               }
            }
         }
         if (clbBackgroundProjects.CheckedItems.Count == 0)
         {
            for (int i = 0; i < clbBackgroundProjects.Items.Count; i++)
            {
               // If the stored keys were {"x"} and no project has that key, this checks all three
               // of a, b and c.
               clbBackgroundProjects.SetItemChecked(i, true);
            }
         }
      }

      /// <summary>
      /// Throws if a numeric box does not parse. OnOk catches that, so the dialog stays open.
      /// </summary>
      private void ControlsToSettings()
      {
         // The path boxes are read-only, so their text comes only from the stored values or the
         // browse dialogs.
         _settings.ProjectPath = txtProjectPath.Text;
         _settings.TemplatePath = txtTemplatePath.Text;
         _settings.BackgroundMapsPath = txtBackgroundMapsPath.Text;
         _settings.ExportPath = txtExportPath.Text;
         _settings.ImportPath = txtImportPath.Text;
         _settings.CoordinateDisplayStyle = CoordinateDisplayStyleFromCombo();
         _settings.AdjustPrint = chkAdjustPrint.Checked;
         // The text handler normally keeps this box parseable, but int.Parse still throws on text
         // it rejects. Settings assigned before a throwing line keep their new values in _settings
         // while the dialog stays open.
         _settings.PrintOverlappingRange = int.Parse(txtPrintOverlap.Text);
         _settings.ActivateMapOnLoad = chkActivateMapOnLoad.Checked;
         _settings.QuickInfoMode = QuickInfoModeFromCombo();
         _settings.DrawCacheStrategy = DrawCacheStrategyFromCombo();
         _settings.ShowQuickInfo = chkShowQuickInfos.Checked;
         // The unit chosen here is saved, but the info-tool conversion below still uses the
         // running application's unit, not this newly chosen one.
         _settings.DistanceDisplayUnits = DistanceDisplayUnitsFromCombo();
         _settings.CreateGroupForNewMapLayers = chkCreateGroupForNewMapLayers.Checked;
         _settings.ApplicationStartAction = ApplicationStartActionFromCombo();
         _settings.NewProjectAction = NewProjectActionFromCombo();
         // A start project is kept only when the start action is OpenProject. Otherwise it is
         // stored as an empty string.
         _settings.ApplicationStartProject = ((_settings.ApplicationStartAction == ApplicationStartAction.OpenProject)
            ? txtApplicationStartProject.Text : "");
         // Never empty while the list has items, because GetSelectedBackgroundProjects falls back
         // to every key.
         _settings.DefaultBackgroundProjects = GetSelectedBackgroundProjects();
         _settings.ShowWarningBeforeDeleteLayerObjects = chkShowWarningBeforeDeleteteLayerObjects.Checked;
         _settings.UseDefaultTemplates = ckbUseDefaultLayoutTemplates.Checked;
         _settings.LandscapeLayoutTemplate = tbLandscape.Text;
         _settings.PortraitLayoutTemplate = tbPortrait.Text;
         // The minutes are saved whether or not autosave is on, because the value is read from the
         // box regardless of the checkbox.
         _settings.AutoSaveMinutes = int.Parse(tbAutoSave.Text);
         _settings.AutoSave = ckbAutoSave.Checked;
         _settings.AdjustNavigation = ckbDynamicNavigation.Checked;
         _settings.ShiftElementsUnderTable = ckbShiftElementsUnderTable.Checked;
         _settings.FullScreenMapping = ckbFullScreenMapping.Checked;
         _settings.RestoreWorkspace = ckbRestoreWorkspace.Checked;

         // Values are converted back from the display unit to metres for storage. For example, 1.5
         // entered while in kilometres becomes 1500 m.
         _settings.InfoToolBufferWidth = (float)ApiTools.ConvertDistanceUnits(double.Parse(tbBuffer.Text), GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits, GeoLengthUnit.Meter);
         // The float cast narrows the converted double. Very precise input can lose digits in the
         // stored value.
         _settings.InfoToolRadius = (float)ApiTools.ConvertDistanceUnits(double.Parse(tbRadius.Text), GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits, GeoLengthUnit.Meter);
         _settings.InfoToolDriveDistance = (float)ApiTools.ConvertDistanceUnits(double.Parse(tbDriveDistance.Text), GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits, GeoLengthUnit.Meter);
         // Drive time is parsed and stored as typed, with no unit conversion, which matches how
         // SettingsToControls displayed it.
         _settings.InfoToolDriveTime = float.Parse(tbDriveTime.Text);
         // With no language selected, for example when the stored culture matched no item, the
         // copied culture stays unchanged.
         if (cbUILanguage.SelectedItem != null)
         {
            _settings.Culture = ((CultureInfoWrapper)cbUILanguage.SelectedItem).CultureString;
         }
      }

      /// <summary>
      /// Returns the keys of the checked projects. If nothing is checked, it returns all keys, so
      /// "none" is never stored.
      /// </summary>
      private string[] GetSelectedBackgroundProjects()
      {
         // CheckedItems lists the checked items in list order, so the keys come out in the same
         // order as the list.
         string[] projectNames = new string[clbBackgroundProjects.CheckedItems.Count];
         
         for (int i = 0; i < projectNames.Length; i++)
         {
            // Every item is a BackgroundProject, so this cast holds for the list built by
            // InitBackgroundProjects.
            projectNames[i] = ((BackgroundProject)clbBackgroundProjects.CheckedItems[i]).BackgroundProjectKey;
         }

         if (projectNames.Length == 0)
         {
            // With an empty project list this allocates a zero-length array, so the result is
            // empty only when there are no projects at all.
            projectNames = new string[clbBackgroundProjects.Items.Count];
            for (int i = 0; i < projectNames.Length; i++)
            {
               projectNames[i] = ((BackgroundProject)clbBackgroundProjects.Items[i]).BackgroundProjectKey;
            }
         }

         return projectNames;
      }

      /// <summary>
      /// The order of entries here is the order shown in the list. Index 0 is the General panel.
      /// </summary>
      private void InitCategoryListbox()
      {
         // Each name comes from the localized string table and is paired with the panel it shows.
         lstCategory.Items.Add(new CategoryListEntry(
            GuiManager.StringTable.Get("frmOptions_Category_General"), pnlGeneral));
         lstCategory.Items.Add(new CategoryListEntry(
            GuiManager.StringTable.Get("frmOptions_Category_Language"), pnlLanguage));
         lstCategory.Items.Add(new CategoryListEntry(
            GuiManager.StringTable.Get("frmOptions_Category_Start"), pnlApplicationStart));
         lstCategory.Items.Add(new CategoryListEntry(
            GuiManager.StringTable.Get("frmOptions_Category_Directories"), pnlDirectories));
         lstCategory.Items.Add(new CategoryListEntry(
            GuiManager.StringTable.Get("frmOptions_Category_Units"), pnlUnits));
         lstCategory.Items.Add(new CategoryListEntry(
            GuiManager.StringTable.Get("frmOptions_Category_Print"), pnlPrint));
         lstCategory.Items.Add(new CategoryListEntry(
            GuiManager.StringTable.Get("frmOptions_Category_BackgroundProject"), pnlBackgroundProjectsOptions));
         lstCategory.Items.Add(new CategoryListEntry(
            GuiManager.StringTable.Get("frmOptions_Category_LayoutTemplates"), pnlLayoutTemplateOptions));
         lstCategory.Items.Add(new CategoryListEntry(
            GuiManager.StringTable.Get("frmOptions_Category_AutoSave"), pnlAutoSave));
         lstCategory.Items.Add(new CategoryListEntry(
            GuiManager.StringTable.Get("frmOptions_Category_InfoTools"), pnlInfoTools));

         // Index 0 is selected while the category handler is still detached, so no panel is moved
         // by this call.
         lstCategory.SelectedIndex = 0;
      }

      /// <summary>
      /// Each tooltip repeats its box's full text. It must be called again after any path changes,
      /// which the folder browse handlers do on OK.
      /// </summary>
      private void UpdatePathToolTips()
      {
         toolTip1.SetToolTip(txtProjectPath, txtProjectPath.Text);
         toolTip1.SetToolTip(txtTemplatePath, txtTemplatePath.Text);
         toolTip1.SetToolTip(txtBackgroundMapsPath, txtBackgroundMapsPath.Text);
         toolTip1.SetToolTip(txtExportPath, txtExportPath.Text);
         toolTip1.SetToolTip(txtImportPath, txtImportPath.Text);
         toolTip1.SetToolTip(tbLandscape, tbLandscape.Text);
         toolTip1.SetToolTip(tbPortrait, tbPortrait.Text);
      }

      /// <summary>
      /// The position of each item is its index in CoordinateDisplayStyleFromCombo and
      /// CoordinateDisplayStyleCombo_SetSelIndex. Inserting an item here shifts every later
      /// mapping.
      /// </summary>
      private void InitCoordinateDisplayStyleCombo()
      {
         cmbCoordinateDisplayStyle.Items.Add(GuiManager.StringTable.Get("frmOptions_CoordDisplayStyle_Degrees"));
         cmbCoordinateDisplayStyle.Items.Add(GuiManager.StringTable.Get("frmOptions_CoordDisplayStyle_DegreesMinutes"));
         cmbCoordinateDisplayStyle.Items.Add(GuiManager.StringTable.Get("frmOptions_CoordDisplayStyle_DegreesMinutesSeconds"));
         cmbCoordinateDisplayStyle.Items.Add(GuiManager.StringTable.Get("frmOptions_CoordDisplayStyle_Decimal"));
      }

      /// <summary>
      /// With no selection, the result falls back to Decimal. The case indices must match the item
      /// order in InitCoordinateDisplayStyleCombo.
      /// </summary>
      private CoordinateDisplayStyle CoordinateDisplayStyleFromCombo()
      {
         // The default covers SelectedIndex -1 and any index without a case.
         CoordinateDisplayStyle cds = CoordinateDisplayStyle.Decimal;

         switch (cmbCoordinateDisplayStyle.SelectedIndex)
         {
            case 0:
               cds = CoordinateDisplayStyle.Degree;
               break;
            case 1:
               cds = CoordinateDisplayStyle.DegreeMinutes;
               break;
            case 2:
               cds = CoordinateDisplayStyle.DegreeMinutesSeconds;
               break;
            case 3:
               cds = CoordinateDisplayStyle.Decimal;
               break;
         }

         return cds;
      }

      /// <summary>
      /// A value without a case leaves the combo's current selection, which is -1 when called from
      /// SettingsToControls.
      /// </summary>
      private void CoordinateDisplayStyleCombo_SetSelIndex(CoordinateDisplayStyle cds)
      {
         switch (cds)
         {
            case CoordinateDisplayStyle.Degree:
               cmbCoordinateDisplayStyle.SelectedIndex = 0;
               break;
            case CoordinateDisplayStyle.DegreeMinutes:
               cmbCoordinateDisplayStyle.SelectedIndex = 1;
               break;
            case CoordinateDisplayStyle.DegreeMinutesSeconds:
               cmbCoordinateDisplayStyle.SelectedIndex = 2;
               break;
            case CoordinateDisplayStyle.Decimal:
               cmbCoordinateDisplayStyle.SelectedIndex = 3;
               break;
         }
      }

      /// <summary>
      /// The item order must match the indices used in QuickInfoModeFromCombo and
      /// QuickInfoModeCombo_SetSelIndex.
      /// </summary>
      private void InitQuickInfoModeCombo()
      {
         cmbQuickInfoMode.Items.Add(GuiManager.StringTable.Get("frmOptions_QuickInfoMode_AllLayers"));
         cmbQuickInfoMode.Items.Add(GuiManager.StringTable.Get("frmOptions_QuickInfoMode_SelectedLayers"));
      }

      /// <summary>
      /// The item order must match the indices used by the draw-cache mapping methods.
      /// </summary>
      private void InitDrawCacheCombo()
      {
         // This combo is cleared before filling. The other Init methods add to whatever items are
         // already there.
         cmbDrawCache.Items.Clear();
         cmbDrawCache.Items.Add(GuiManager.StringTable.Get("frmOptions_DrawCache_UseAlways"));
         cmbDrawCache.Items.Add(GuiManager.StringTable.Get("frmOptions_DrawCache_OnlyWithBackground"));
         cmbDrawCache.Items.Add(GuiManager.StringTable.Get("frmOptions_DrawCache_DirectDraw"));
      }

      private void InitUILanguageCombo()
      {
         cbUILanguage.Items.Clear();
         // One item is added per configured culture name. SettingsToControls later selects the
         // item whose culture string matches the stored one.
         foreach (string cultureName in AppConfig.AvailableCultures)
         {
            cbUILanguage.Items.Add(new CultureInfoWrapper(cultureName));
         }
      }

      /// <summary>
      /// With no selection, the result falls back to the selected-layers mode.
      /// </summary>
      private QuickInfoMode QuickInfoModeFromCombo()
      {
         // With quick info mode shown only when quick infos are on, a disabled combo still keeps
         // and returns its selection.
         QuickInfoMode qim = QuickInfoMode.DisplayQuickInfoForSelectedLayers;

         switch (cmbQuickInfoMode.SelectedIndex)
         {
            case 0:
               qim = QuickInfoMode.DisplayQuickInfoForAllLayers;
               break;
            case 1:
               qim = QuickInfoMode.DisplayQuickInfoForSelectedLayers;
               break;
         }

         return qim;
      }

      /// <summary>
      /// With no selection, the result falls back to OnlyWithBackground.
      /// </summary>
      private DrawCacheStrategy DrawCacheStrategyFromCombo()
      {
         // For example, index 2 gives Never, and index -1 gives OnlyWithBackground.
         DrawCacheStrategy dcs = DrawCacheStrategy.OnlyWithBackground;

         switch (cmbDrawCache.SelectedIndex)
         {
            case 0:
               dcs = DrawCacheStrategy.Always;
               break;
            case 1:
               dcs = DrawCacheStrategy.OnlyWithBackground;
               break;
            case 2:
               dcs = DrawCacheStrategy.Never;
               break;
         }

         return dcs;
      }

      /// <summary>
      /// Round trip: AllLayers selects 0, and 0 reads back as AllLayers, so a saved value survives
      /// an unchanged OK.
      /// </summary>
      private void QuickInfoModeCombo_SetSelIndex(QuickInfoMode qim)
      {
         switch (qim)
         {
            case QuickInfoMode.DisplayQuickInfoForAllLayers:
               cmbQuickInfoMode.SelectedIndex = 0;
               break;
            case QuickInfoMode.DisplayQuickInfoForSelectedLayers:
               cmbQuickInfoMode.SelectedIndex = 1;
               break;
         }
      }

      /// <summary>
      /// A strategy without a case leaves the combo as it is, and an empty selection reads back as
      /// OnlyWithBackground.
      /// </summary>
      private void DrawCacheStrategyCombo_SetSelIndex(DrawCacheStrategy dcs)
      {
         switch (dcs)
         {
            case DrawCacheStrategy.Always:
               cmbDrawCache.SelectedIndex = 0;
               break;
            case DrawCacheStrategy.OnlyWithBackground:
               cmbDrawCache.SelectedIndex = 1;
               break;
            case DrawCacheStrategy.Never:
               cmbDrawCache.SelectedIndex = 2;
               break;
         }
      }

      /// <summary>
      /// Index order is kilometres, metres, miles, yards, feet. Both unit mapping methods depend on
      /// this order.
      /// </summary>
      private void InitDistanceDisplayUnitsCombo()
      {
         cmbDistanceDisplayUnits.Items.Add(GuiManager.StringTable.Get("frmOptions_DistanceDisplayUnits_Kilometer"));
         cmbDistanceDisplayUnits.Items.Add(GuiManager.StringTable.Get("frmOptions_DistanceDisplayUnits_Meter"));
         cmbDistanceDisplayUnits.Items.Add(GuiManager.StringTable.Get("frmOptions_DistanceDisplayUnits_Miles"));
         cmbDistanceDisplayUnits.Items.Add(GuiManager.StringTable.Get("frmOptions_DistanceDisplayUnits_Yards"));
         cmbDistanceDisplayUnits.Items.Add(GuiManager.StringTable.Get("frmOptions_DistanceDisplayUnits_Feet"));
      }

      /// <summary>
      /// With no selection, the result falls back to km. The indices follow the item order in
      /// InitDistanceDisplayUnitsCombo.
      /// </summary>
      private GeoLengthUnit DistanceDisplayUnitsFromCombo()
      {
         // For example, index 2 gives Mile, while a missing selection gives Kilometer.
         GeoLengthUnit ddu = GeoLengthUnit.Kilometer;

         switch (cmbDistanceDisplayUnits.SelectedIndex)
         {
            case 0:
               ddu = GeoLengthUnit.Kilometer;
               break;
            case 1:
               ddu = GeoLengthUnit.Meter;
               break;
            case 2:
               ddu = GeoLengthUnit.Mile;
               break;
            case 3:
               ddu = GeoLengthUnit.Yard;
               break;
            case 4:
               ddu = GeoLengthUnit.Foot;
               break;
         }

         return ddu;
      }

      /// <summary>
      /// A unit without a case leaves the combo unselected, so confirming the dialog would store
      /// Kilometer.
      /// </summary>
      private void DistanceDisplayUnitsCombo_SetSelIndex(GeoLengthUnit ddu)
      {
         switch (ddu)
         {
            case GeoLengthUnit.Kilometer:
               cmbDistanceDisplayUnits.SelectedIndex = 0;
               break;
            case GeoLengthUnit.Meter:
               cmbDistanceDisplayUnits.SelectedIndex = 1;
               break;
            case GeoLengthUnit.Mile:
               cmbDistanceDisplayUnits.SelectedIndex = 2;
               break;
            case GeoLengthUnit.Yard:
               cmbDistanceDisplayUnits.SelectedIndex = 3;
               break;
            case GeoLengthUnit.Foot:
               cmbDistanceDisplayUnits.SelectedIndex = 4;
               break;
         }
      }

      /// <summary>
      /// The item order must match the indices in ApplicationStartActionFromCombo and
      /// ApplicationStartActionCombo_SetSelIndex.
      /// </summary>
      private void InitApplicationStartActionCombo()
      {
         // Index 1 is the only entry that maps to OpenProject, which enables the start-project
         // controls.
         cmbApplicationStartAction.Items.Add(GuiManager.StringTable.Get("frmOptions_ApplicationStartAction_OpenLastUsedProject"));
         cmbApplicationStartAction.Items.Add(GuiManager.StringTable.Get("frmOptions_ApplicationStartAction_OpenApplicationStartProject"));
         cmbApplicationStartAction.Items.Add(GuiManager.StringTable.Get("frmOptions_ApplicationStartAction_Nothing"));
         cmbApplicationStartAction.Items.Add(GuiManager.StringTable.Get("frmOptions_ApplicationStartAction_NewUnsavedProjekt"));
      }

      /// <summary>
      /// Only three actions have items here. NewProjectAction.Nothing has no entry, so the user
      /// can't choose it.
      /// </summary>
      private void InitNewProjectCombo()
      {
         cbNewProject.Items.Add(GuiManager.StringTable.Get("frmOptions_NewProject_EmptyProject"));
         cbNewProject.Items.Add(GuiManager.StringTable.Get("frmOptions_NewProject_EmptyWorksheet"));
         cbNewProject.Items.Add(GuiManager.StringTable.Get("frmOptions_NewProject_DefaultMap"));
      }

      /// <summary>
      /// With no selection, the result falls back to ShowStartDialog.
      /// </summary>
      private ApplicationStartAction ApplicationStartActionFromCombo()
      {
         // Both index 2 and a missing selection give DisplayDefaultMap.
         ApplicationStartAction asa = ApplicationStartAction.DisplayDefaultMap;

         switch (cmbApplicationStartAction.SelectedIndex)
         {
            case 0:
               asa = ApplicationStartAction.OpenLastUsedProject;
               break;
            case 1:
               asa = ApplicationStartAction.OpenProject;
               break;
            case 2:
               asa = ApplicationStartAction.DisplayDefaultMap;
               break;
            case 3:
               asa = ApplicationStartAction.DisplayEmptyProject;
               break;
         }

         return asa;
      }

      /// <summary>
      /// With no selection, the result is Nothing, which has no item in the combo.
      /// </summary>
      private NewProjectAction NewProjectActionFromCombo()
      {
         // For example, a stored Nothing leaves the combo unselected in SettingsToControls, and
         // this default returns Nothing again, so the value survives the round trip.
         NewProjectAction npa = NewProjectAction.Nothing;

         switch (cbNewProject.SelectedIndex)
         {
            case 0:
               npa = NewProjectAction.CreateNewProject;
               break;
            case 1:
               npa = NewProjectAction.CreateNewWorksheetProject;
               break;
            case 2:
               npa = NewProjectAction.DefaultMap;
               break;
         }

         return npa;
      }

      /// <summary>
      /// Nothing and ShowStartDialog share index 2. Reading back through
      /// ApplicationStartActionFromCombo always gives ShowStartDialog.
      /// </summary>
      private void ApplicationStartActionCombo_SetSelIndex(ApplicationStartAction asa)
      {
         switch (asa)
         {
            case ApplicationStartAction.OpenLastUsedProject:
               cmbApplicationStartAction.SelectedIndex = 0;
               break;
            case ApplicationStartAction.OpenProject:
               cmbApplicationStartAction.SelectedIndex = 1;
               break;
            // A stored Nothing therefore becomes DisplayDefaultMap once the dialog is confirmed
            // with OK.
            case ApplicationStartAction.Nothing:
               cmbApplicationStartAction.SelectedIndex = 2;
               break;
            case ApplicationStartAction.DisplayDefaultMap:
               cmbApplicationStartAction.SelectedIndex = 2;
               break;
            case ApplicationStartAction.DisplayEmptyProject:
               cmbApplicationStartAction.SelectedIndex = 3;
               break;
         }
      }

      /// <summary>
      /// For a value without a case, the combo keeps its current selection.
      /// </summary>
      private void NewProjectCombo_SetSelIndex(NewProjectAction npa)
      {
         // Nothing has no case, so the combo keeps no selection when that value is loaded.
         switch (npa)
         {
            case NewProjectAction.CreateNewProject:
               cbNewProject.SelectedIndex = 0;
               break;
            case NewProjectAction.CreateNewWorksheetProject:
               cbNewProject.SelectedIndex = 1;
               break;
            case NewProjectAction.DefaultMap:
               cbNewProject.SelectedIndex = 2;
               break;
         }
      }

      /// <summary>
      /// Setting the index runs the category handler, which shows that panel. Indices follow
      /// InitCategoryListbox first, then any plugin entries.
      /// </summary>
      private void SelectCategory(int CategoryIndex)
      {
         lstCategory.SelectedIndex = CategoryIndex;
      }

      /// <summary>
      /// Plugin panels are taken out of the form before it is disposed, so disposing the form does
      /// not dispose panels that plugins own.
      /// </summary>
      private void RemovePluginPanelsFromControlsCollection()
      {
         // Panels that are no longer in Controls are skipped, so a second pass does not fail.
         foreach (Panel pnl in _PluginPanels)
         {
            if (Controls.Contains(pnl))
            {
               Controls.Remove(pnl);
            }
         }
      }
      /// <summary>
      /// A subscriber can refuse OK by returning false. In that case nothing is copied and the
      /// dialog stays open. Exceptions, including parse errors in ControlsToSettings, are reported
      /// and leave the dialog open.
      /// </summary>
      private void OnOk()
      {
         try
         {
            // If the OK event returns false, the method ends without copying or closing, and no
            // exception is raised.
            if (GuiComponentAccessor.Instance.Raise_OptionsDialogOkClicked())
            {
               // Must come before the accepted event, so the event is raised only after every
               // control value has been written to _settings without a throw.
               ControlsToSettings();
               GuiComponentAccessor.Instance.Raise_OptionsDialogAccepted();
               // Setting DialogResult on a modal form closes it and makes ShowDialog return OK.
               DialogResult = DialogResult.OK;  // close form;
            }
         }
         catch (Exception e)
         {
            GuiTools.HandleUnexpectedException(this, e);
         }
      }

      private void OnCancel()
      {
         try
         {
            // The designer also sets DialogResult.Cancel on the Cancel button and makes it the
            // form's CancelButton, so Escape closes the form with Cancel too.
            DialogResult = DialogResult.Cancel;  // close form;
         }
         catch (Exception e)
         {
            GuiTools.HandleUnexpectedException(this, e);
         }
      }
      #endregion Methods

      #region Handlers

      /// <summary>
      /// Runs on both OK and Cancel, so plugin panels are always detached.
      /// </summary>
      private void Handle_frmOptions_Closing(object sender, System.ComponentModel.CancelEventArgs e)
      {
         // Closing runs for every close path, including the title bar button, before the form is
         // disposed.
         RemovePluginPanelsFromControlsCollection();
      }

      private void Handle_btnCancel_Click(object sender, EventArgs e)
      {
         OnCancel();
      }

      private void Handle_btnOK_Click(object sender, EventArgs e)
      {
         OnOk();
      }

      /// <summary>
      /// KeyPreview is on, so Enter triggers OK even while a text box has focus.
      /// </summary>
      private void Handle_frmOptions_KeyDown(object sender, KeyEventArgs e)
      {
         // Every Enter key press on the form runs the full OK path, including subscriber approval
         // and parsing.
         if (e.KeyCode.Equals(Keys.Enter))
         {
            OnOk();
         }
      }
      
      /// <summary>
      /// The folder dialog starts at the current path. The text only changes on OK.
      /// </summary>
      private void Handle_btnSearchTemplatePath_Click(object sender, EventArgs e)
      {
         // An empty text leaves SelectedPath empty, and the dialog then opens at its default
         // location.
         FolderBrowserDialog dlg = new FolderBrowserDialog();
         dlg.SelectedPath = txtTemplatePath.Text;

         // ShowDialog is called without an owner here, unlike the template file dialogs.
         if (DialogResult.OK == dlg.ShowDialog())
         {
            txtTemplatePath.Text = dlg.SelectedPath;
            // Only on OK, because a cancelled browse does not change the text.
            UpdatePathToolTips();
         }
         dlg.Dispose();
         this.btnOK.Focus();
      }

      /// <summary>
      /// Same pattern as the template path handler, for the background maps folder.
      /// </summary>
      private void Handle_btnSearchBackgroundMapsPath_Click(object sender, EventArgs e)
      {
         FolderBrowserDialog dlg = new FolderBrowserDialog();
         dlg.SelectedPath = txtBackgroundMapsPath.Text;
         if (DialogResult.OK == dlg.ShowDialog())
         {
            txtBackgroundMapsPath.Text = dlg.SelectedPath;
            UpdatePathToolTips();
         }
         dlg.Dispose();
         this.btnOK.Focus();
      }
      /// <summary>
      /// Same pattern, for the project folder. The start-project browse dialog starts from the
      /// stored project path, not from this box.
      /// </summary>
      private void Handle_btnSearchProjectPath_Click(object sender, EventArgs e)
      {
         FolderBrowserDialog dlg = new FolderBrowserDialog();
         dlg.SelectedPath = txtProjectPath.Text;

         if (DialogResult.OK == dlg.ShowDialog())
         {
            txtProjectPath.Text = dlg.SelectedPath;
            UpdatePathToolTips();
         }
         dlg.Dispose();
         this.btnOK.Focus();
      }

      /// <summary>
      /// Same pattern, for the import folder.
      /// </summary>
      private void Handle_btnSearchImportPath_Click(object sender, EventArgs e)
      {
         FolderBrowserDialog dlg = new FolderBrowserDialog();
         dlg.SelectedPath = txtImportPath.Text;

         if (DialogResult.OK == dlg.ShowDialog())
         {
            txtImportPath.Text = dlg.SelectedPath;
            UpdatePathToolTips();
         }
         dlg.Dispose();
         this.btnOK.Focus();
      }

      /// <summary>
      /// Same pattern, for the export folder.
      /// </summary>
      private void Handle_btnSearchExportPath_Click(object sender, EventArgs e)
      {
         FolderBrowserDialog dlg = new FolderBrowserDialog();
         dlg.SelectedPath = txtExportPath.Text;

         if (DialogResult.OK == dlg.ShowDialog())
         {
            txtExportPath.Text = dlg.SelectedPath;
            UpdatePathToolTips();
         }
         dlg.Dispose();
         this.btnOK.Focus();
      }

      private void Handle_chkShowQuickInfos_CheckedChanged(object sender, EventArgs e)
      {
         try
         {
            // The quick info mode combo is usable only while quick infos are shown. Its selection
            // is still saved when it is disabled.
            cmbQuickInfoMode.Enabled = chkShowQuickInfos.Checked;
         }
         catch (Exception ex)
         {
            GuiTools.HandleUnexpectedException(this, ex);
         }
      }

      private void Handle_frmOptions_Activated(object sender, EventArgs e)
      {
         try
         {
            // Runs on every activation, including when the form becomes active again after a child
            // dialog closes, so focus returns to OK.
            btnOK.Focus();
         }
         catch (Exception ex)
         {
            GuiTools.HandleUnexpectedException(this, ex);
         }
      }

      /// <summary>
      /// Keeps the overlap between 0 and 100. Text that does not parse reverts to the last accepted
      /// value. Setting Text raises this handler again, and the second pass accepts the value it
      /// just wrote.
      /// </summary>
      private void Handle_txtPrintOverlap_TextChanged(object sender, EventArgs e)
      {
         try
         {
            int intSender;
            
            try
            {
               // Any parse failure, for example empty text or letters, is caught here. For
               // example, deleting the last digit empties the box, and it refills at once with the
               // last accepted value.
               intSender = int.Parse(txtPrintOverlap.Text);
            }
            catch 
            {
               // Writing Text raises this handler again. The restored value parses, so the second
               // pass stores it and stops.
               txtPrintOverlap.Text = _PrintOverlap.ToString();
               return;
            }
            
            if (intSender < 0)
            {
               // For example, typing -5 stores 0 and writes "0", and the nested pass accepts it.
               _PrintOverlap = 0;
               txtPrintOverlap.Text = _PrintOverlap.ToString();
            }
            else if (intSender > 100)
            {
               // For example, typing 150 stores 100 and writes "100". The re-entered handler then
               // parses 100 and takes the else branch.
               _PrintOverlap = 100;
               txtPrintOverlap.Text = _PrintOverlap.ToString();
            }
            else
            {
               _PrintOverlap = intSender;
            }
         }
         catch (Exception ex)
         {
            GuiTools.HandleUnexpectedException(this, ex);
         }
      }

      /// <summary>
      /// Accepts any integer, with no range check. Text that does not parse reverts to the last
      /// accepted value.
      /// </summary>
      private void Handle_tbAutoSave_TextChanged(object sender, EventArgs e)
      {
         try
         {
            int intSender;

            try
            {
               // A number too large for an int throws an overflow exception, which is caught the
               // same way and reverts the box.
               intSender = int.Parse(tbAutoSave.Text);
            }
            catch
            {
               tbAutoSave.Text = _AutoSaveTime.ToString();
               return;
            }

            // Zero and negative minutes are accepted here as they are.
            _AutoSaveTime = intSender;
         }
         catch (Exception ex)
         {
            GuiTools.HandleUnexpectedException(this, ex);
         }
      }

      /// <summary>
      /// One handler serves all four info-tool boxes. The sender decides which stored value is
      /// restored or updated.
      /// </summary>
      private void Handle_tb_TextChanged(object sender, EventArgs e)
      {
         try
         {
            double intSender;

            try
            {
               // Parsing uses the current culture, the same culture N2 used when the boxes were
               // filled.
               intSender = double.Parse(((TextBox)sender).Text);
            }
            catch
            {
               if (sender == tbBuffer)
               {
                  // The restored value is written without N2 formatting, so 1.5 comes back as
                  // "1.5", not "1.50". The re-entered handler parses it and stores 1.5 again.
                  tbBuffer.Text = _InfoBuffer.ToString();
               }
               else if (sender == tbRadius)
               {
                  tbRadius.Text = _InfoRadius.ToString();
               }
               else if (sender == tbDriveDistance)
               {
                  tbDriveDistance.Text = _InfoDriveDistance.ToString();
               }
               else if (sender == tbDriveTime)
               {
                  tbDriveTime.Text = _InfoDriveTime.ToString();
               }
               return;
            }

            if (sender == tbBuffer)
            {
               _InfoBuffer = intSender;
            }
            else if (sender == tbRadius)
            {
               _InfoRadius = intSender;
            }
            else if (sender == tbDriveDistance)
            {
               _InfoDriveDistance = intSender;
            }
            else if (sender == tbDriveTime)
            {
               // The shared parse gives a double. Drive time is kept as a float, like the stored
               // setting.
               _InfoDriveTime = (float)intSender;
            }
         }
         catch (Exception ex)
         {
            GuiTools.HandleUnexpectedException(this, ex);
         }

      }

      /// <summary>
      /// CheckFileExists is off, so a project name can be chosen even if the file does not exist
      /// yet.
      /// </summary>
      private void Handle_btnSearchApplicationStartProject_Click(object sender, EventArgs e)
      {
         OpenFileDialog dlg = new OpenFileDialog();
         // The filter text is taken from the string table with the application name filled in.
         dlg.Filter = GuiManager.StringTable.Get("DlgFilter_OpenRegioProjects", RegioApplication.Name);
         // Starts in the stored project folder, not the folder currently in the project path box,
         // because _settings is written only on OK.
         dlg.InitialDirectory = _settings.ProjectPath;
         dlg.CheckFileExists = false;
         dlg.Title = GuiManager.StringTable.Get("DlgCaption_OpenProject");
         if (DialogResult.OK == dlg.ShowDialog())
         {
            // Only on OK. A cancelled dialog keeps the previous start project.
            txtApplicationStartProject.Text = dlg.FileName;
         }
         dlg.Dispose();
      }

      /// <summary>
      /// The start-project controls can be used only for the OpenProject action.
      /// </summary>
      private void Handle_cmbApplicationStartAction_SelectedIndexChanged(object sender, EventArgs e)
      {
         // The check goes through the index mapping, so only combo index 1 enables these controls.
         if (ApplicationStartActionFromCombo() == ApplicationStartAction.OpenProject)
         {
            txtApplicationStartProject.Enabled = true;
            btnSearchApplicationStartProject.Enabled = true;
            label5.Enabled = true;
         }
         else
         {
            txtApplicationStartProject.Enabled = false;
            btnSearchApplicationStartProject.Enabled = false;
            label5.Enabled = false;
         }
      }

      /// <summary>
      /// Hides every category panel, then shows the selected one at the shared location. A
      /// selection of -1 throws, and the exception is reported.
      /// </summary>
      private void Handle_lstCategory_SelectedIndexChanged(object sender, EventArgs e)
      {
         try
         {
            // Plugin panels are in the list too, so they are hidden along with the built-in ones.
            for (int i = 0; i < lstCategory.Items.Count; i++)
            {
               ((CategoryListEntry)lstCategory.Items[i]).Panel.Visible = false;
            }
            ((CategoryListEntry)lstCategory.Items[lstCategory.SelectedIndex]).Panel.Visible = true;
            ((CategoryListEntry)lstCategory.Items[lstCategory.SelectedIndex]).Panel.Location = PANEL_LOCATION;
         }
         catch (Exception ex)
         {
            GuiTools.HandleUnexpectedException(this, ex);
         }
      }


      
      #endregion Handlers

      #region Methods

      /// <summary>
      /// components holds the tooltip. Child controls are disposed by the base Form, which is why
      /// plugin panels are removed on Closing first.
      /// </summary>
      protected override void Dispose(bool disposing)
      {
         if (disposing && (components != null))
         {
            components.Dispose();
         }
         base.Dispose(disposing);
      }

      #region Windows Form Designer generated code


      /// <summary>
      /// Designer layout. Texts and positions come from the form's resources, KeyPreview makes the
      /// form's KeyDown see keys first, and the three background-project handlers are wired here
      /// rather than in the constructor.
      /// </summary>
      private void InitializeComponent()
      {
         this.components = new System.ComponentModel.Container();
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SymeLor.GeoMarketing.Gui.frmOptions));
         this.btnOK = new System.Windows.Forms.Button();
         this.btnCancel = new System.Windows.Forms.Button();
         this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
         this.txtPrintOverlap = new System.Windows.Forms.TextBox();
         this.tbAutoSave = new System.Windows.Forms.TextBox();
         this.lstCategory = new System.Windows.Forms.ListBox();
         this.pnlGeneral = new System.Windows.Forms.Panel();
         this.cmbDrawCache = new System.Windows.Forms.ComboBox();
         this.ckbShiftElementsUnderTable = new System.Windows.Forms.CheckBox();
         this.ckbDynamicNavigation = new System.Windows.Forms.CheckBox();
         this.chkShowWarningBeforeDeleteteLayerObjects = new System.Windows.Forms.CheckBox();
         this.chkCreateGroupForNewMapLayers = new System.Windows.Forms.CheckBox();
         this.chkShowQuickInfos = new System.Windows.Forms.CheckBox();
         this.cmbQuickInfoMode = new System.Windows.Forms.ComboBox();
         this.chkActivateMapOnLoad = new System.Windows.Forms.CheckBox();
         this.label17 = new System.Windows.Forms.Label();
         this.pnlDirectories = new System.Windows.Forms.Panel();
         this.btnSearchBackgroundMapsPath = new System.Windows.Forms.Button();
         this.txtBackgroundMapsPath = new System.Windows.Forms.TextBox();
         this.label8 = new System.Windows.Forms.Label();
         this.btnSearchTemplatePath = new System.Windows.Forms.Button();
         this.btnSearchProjectPath = new System.Windows.Forms.Button();
         this.txtTemplatePath = new System.Windows.Forms.TextBox();
         this.txtProjectPath = new System.Windows.Forms.TextBox();
         this.label3 = new System.Windows.Forms.Label();
         this.label2 = new System.Windows.Forms.Label();
         this.btnSearchImportPath = new System.Windows.Forms.Button();
         this.txtImportPath = new System.Windows.Forms.TextBox();
         this.label10 = new System.Windows.Forms.Label();
         this.btnSearchExportPath = new System.Windows.Forms.Button();
         this.txtExportPath = new System.Windows.Forms.TextBox();
         this.label6 = new System.Windows.Forms.Label();
         this.pnlUnits = new System.Windows.Forms.Panel();
         this.cmbDistanceDisplayUnits = new System.Windows.Forms.ComboBox();
         this.label9 = new System.Windows.Forms.Label();
         this.cmbCoordinateDisplayStyle = new System.Windows.Forms.ComboBox();
         this.label7 = new System.Windows.Forms.Label();
         this.pnlPrint = new System.Windows.Forms.Panel();
         this.label4 = new System.Windows.Forms.Label();
         this.chkAdjustPrint = new System.Windows.Forms.CheckBox();
         this.pnlApplicationStart = new System.Windows.Forms.Panel();
         this.ckbRestoreWorkspace = new System.Windows.Forms.CheckBox();
         this.ckbFullScreenMapping = new System.Windows.Forms.CheckBox();
         this.cbNewProject = new System.Windows.Forms.ComboBox();
         this.label16 = new System.Windows.Forms.Label();
         this.btnSearchApplicationStartProject = new System.Windows.Forms.Button();
         this.txtApplicationStartProject = new System.Windows.Forms.TextBox();
         this.label5 = new System.Windows.Forms.Label();
         this.cmbApplicationStartAction = new System.Windows.Forms.ComboBox();
         this.label1 = new System.Windows.Forms.Label();
         this.pnlBackgroundProjectsOptions = new System.Windows.Forms.Panel();
         this.clbBackgroundProjects = new System.Windows.Forms.CheckedListBox();
         this.label11 = new System.Windows.Forms.Label();
         this.cbAll = new System.Windows.Forms.CheckBox();
         this.pnlLayoutTemplateOptions = new System.Windows.Forms.Panel();
         this.btnPortrait = new System.Windows.Forms.Button();
         this.tbPortrait = new System.Windows.Forms.TextBox();
         this.btnLandscape = new System.Windows.Forms.Button();
         this.tbLandscape = new System.Windows.Forms.TextBox();
         this.lbLandscape = new System.Windows.Forms.Label();
         this.lbPortrait = new System.Windows.Forms.Label();
         this.ckbUseDefaultLayoutTemplates = new System.Windows.Forms.CheckBox();
         this.pnlAutoSave = new System.Windows.Forms.Panel();
         this.lbAutoSave = new System.Windows.Forms.Label();
         this.ckbAutoSave = new System.Windows.Forms.CheckBox();
         this.pnlInfoTools = new System.Windows.Forms.Panel();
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
         this.pnlLanguage = new System.Windows.Forms.Panel();
         this.cbUILanguage = new System.Windows.Forms.ComboBox();
         this.label20 = new System.Windows.Forms.Label();
         this.pnlGeneral.SuspendLayout();
         this.pnlDirectories.SuspendLayout();
         this.pnlUnits.SuspendLayout();
         this.pnlPrint.SuspendLayout();
         this.pnlApplicationStart.SuspendLayout();
         this.pnlBackgroundProjectsOptions.SuspendLayout();
         this.pnlLayoutTemplateOptions.SuspendLayout();
         this.pnlAutoSave.SuspendLayout();
         this.pnlInfoTools.SuspendLayout();
         this.groupBox2.SuspendLayout();
         this.groupBox1.SuspendLayout();
         this.pnlLanguage.SuspendLayout();
         this.SuspendLayout();
         // 
         // btnOK
         // 
         resources.ApplyResources(this.btnOK, "btnOK");
         this.btnOK.Name = "btnOK";
         // 
         // btnCancel
         // 
         this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
         resources.ApplyResources(this.btnCancel, "btnCancel");
         this.btnCancel.Name = "btnCancel";
         // 
         // txtPrintOverlap
         // 
         resources.ApplyResources(this.txtPrintOverlap, "txtPrintOverlap");
         this.txtPrintOverlap.Name = "txtPrintOverlap";
         this.toolTip1.SetToolTip(this.txtPrintOverlap, resources.GetString("txtPrintOverlap.ToolTip"));
         // 
         // tbAutoSave
         // 
         resources.ApplyResources(this.tbAutoSave, "tbAutoSave");
         this.tbAutoSave.Name = "tbAutoSave";
         // 
         // lstCategory
         // 
         this.lstCategory.FormattingEnabled = true;
         resources.ApplyResources(this.lstCategory, "lstCategory");
         this.lstCategory.Name = "lstCategory";
         // 
         // pnlGeneral
         // 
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
         // 
         // cmbDrawCache
         // 
         this.cmbDrawCache.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
         resources.ApplyResources(this.cmbDrawCache, "cmbDrawCache");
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
         this.cmbQuickInfoMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
         resources.ApplyResources(this.cmbQuickInfoMode, "cmbQuickInfoMode");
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
         // pnlDirectories
         // 
         this.pnlDirectories.Controls.Add(this.btnSearchBackgroundMapsPath);
         this.pnlDirectories.Controls.Add(this.txtBackgroundMapsPath);
         this.pnlDirectories.Controls.Add(this.label8);
         this.pnlDirectories.Controls.Add(this.btnSearchTemplatePath);
         this.pnlDirectories.Controls.Add(this.btnSearchProjectPath);
         this.pnlDirectories.Controls.Add(this.txtTemplatePath);
         this.pnlDirectories.Controls.Add(this.txtProjectPath);
         this.pnlDirectories.Controls.Add(this.label3);
         this.pnlDirectories.Controls.Add(this.label2);
         this.pnlDirectories.Controls.Add(this.btnSearchImportPath);
         this.pnlDirectories.Controls.Add(this.txtImportPath);
         this.pnlDirectories.Controls.Add(this.label10);
         this.pnlDirectories.Controls.Add(this.btnSearchExportPath);
         this.pnlDirectories.Controls.Add(this.txtExportPath);
         this.pnlDirectories.Controls.Add(this.label6);
         resources.ApplyResources(this.pnlDirectories, "pnlDirectories");
         this.pnlDirectories.Name = "pnlDirectories";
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
         // label8
         // 
         resources.ApplyResources(this.label8, "label8");
         this.label8.Name = "label8";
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
         // label10
         // 
         resources.ApplyResources(this.label10, "label10");
         this.label10.Name = "label10";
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
         // label6
         // 
         resources.ApplyResources(this.label6, "label6");
         this.label6.Name = "label6";
         // 
         // pnlUnits
         // 
         this.pnlUnits.Controls.Add(this.cmbDistanceDisplayUnits);
         this.pnlUnits.Controls.Add(this.label9);
         this.pnlUnits.Controls.Add(this.cmbCoordinateDisplayStyle);
         this.pnlUnits.Controls.Add(this.label7);
         resources.ApplyResources(this.pnlUnits, "pnlUnits");
         this.pnlUnits.Name = "pnlUnits";
         // 
         // cmbDistanceDisplayUnits
         // 
         this.cmbDistanceDisplayUnits.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
         this.cmbDistanceDisplayUnits.FormattingEnabled = true;
         resources.ApplyResources(this.cmbDistanceDisplayUnits, "cmbDistanceDisplayUnits");
         this.cmbDistanceDisplayUnits.Name = "cmbDistanceDisplayUnits";
         // 
         // label9
         // 
         resources.ApplyResources(this.label9, "label9");
         this.label9.Name = "label9";
         // 
         // cmbCoordinateDisplayStyle
         // 
         this.cmbCoordinateDisplayStyle.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
         resources.ApplyResources(this.cmbCoordinateDisplayStyle, "cmbCoordinateDisplayStyle");
         this.cmbCoordinateDisplayStyle.Name = "cmbCoordinateDisplayStyle";
         // 
         // label7
         // 
         resources.ApplyResources(this.label7, "label7");
         this.label7.Name = "label7";
         // 
         // pnlPrint
         // 
         this.pnlPrint.Controls.Add(this.txtPrintOverlap);
         this.pnlPrint.Controls.Add(this.label4);
         this.pnlPrint.Controls.Add(this.chkAdjustPrint);
         resources.ApplyResources(this.pnlPrint, "pnlPrint");
         this.pnlPrint.Name = "pnlPrint";
         // 
         // label4
         // 
         resources.ApplyResources(this.label4, "label4");
         this.label4.Name = "label4";
         // 
         // chkAdjustPrint
         // 
         resources.ApplyResources(this.chkAdjustPrint, "chkAdjustPrint");
         this.chkAdjustPrint.Name = "chkAdjustPrint";
         // 
         // pnlApplicationStart
         // 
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
         this.cbNewProject.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
         this.cbNewProject.FormattingEnabled = true;
         resources.ApplyResources(this.cbNewProject, "cbNewProject");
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
         this.cmbApplicationStartAction.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
         this.cmbApplicationStartAction.FormattingEnabled = true;
         resources.ApplyResources(this.cmbApplicationStartAction, "cmbApplicationStartAction");
         this.cmbApplicationStartAction.Name = "cmbApplicationStartAction";
         // 
         // label1
         // 
         resources.ApplyResources(this.label1, "label1");
         this.label1.Name = "label1";
         // 
         // pnlBackgroundProjectsOptions
         // 
         this.pnlBackgroundProjectsOptions.Controls.Add(this.clbBackgroundProjects);
         this.pnlBackgroundProjectsOptions.Controls.Add(this.label11);
         this.pnlBackgroundProjectsOptions.Controls.Add(this.cbAll);
         resources.ApplyResources(this.pnlBackgroundProjectsOptions, "pnlBackgroundProjectsOptions");
         this.pnlBackgroundProjectsOptions.Name = "pnlBackgroundProjectsOptions";
         // 
         // clbBackgroundProjects
         // 
         this.clbBackgroundProjects.CheckOnClick = true;
         this.clbBackgroundProjects.FormattingEnabled = true;
         resources.ApplyResources(this.clbBackgroundProjects, "clbBackgroundProjects");
         this.clbBackgroundProjects.Name = "clbBackgroundProjects";
         this.clbBackgroundProjects.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.clbBackgroundProjects_ItemCheck);
         this.clbBackgroundProjects.SelectedIndexChanged += new System.EventHandler(this.clbBackgroundProjects_SelectedIndexChanged);
         // 
         // label11
         // 
         resources.ApplyResources(this.label11, "label11");
         this.label11.Name = "label11";
         // 
         // cbAll
         // 
         resources.ApplyResources(this.cbAll, "cbAll");
         this.cbAll.Name = "cbAll";
         this.cbAll.UseVisualStyleBackColor = true;
         this.cbAll.CheckedChanged += new System.EventHandler(this.cbAll_CheckedChanged);
         // 
         // pnlLayoutTemplateOptions
         // 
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
         // pnlAutoSave
         // 
         this.pnlAutoSave.Controls.Add(this.tbAutoSave);
         this.pnlAutoSave.Controls.Add(this.lbAutoSave);
         this.pnlAutoSave.Controls.Add(this.ckbAutoSave);
         resources.ApplyResources(this.pnlAutoSave, "pnlAutoSave");
         this.pnlAutoSave.Name = "pnlAutoSave";
         // 
         // lbAutoSave
         // 
         resources.ApplyResources(this.lbAutoSave, "lbAutoSave");
         this.lbAutoSave.Name = "lbAutoSave";
         // 
         // ckbAutoSave
         // 
         resources.ApplyResources(this.ckbAutoSave, "ckbAutoSave");
         this.ckbAutoSave.Name = "ckbAutoSave";
         // 
         // pnlInfoTools
         // 
         this.pnlInfoTools.Controls.Add(this.groupBox2);
         this.pnlInfoTools.Controls.Add(this.groupBox1);
         resources.ApplyResources(this.pnlInfoTools, "pnlInfoTools");
         this.pnlInfoTools.Name = "pnlInfoTools";
         // 
         // groupBox2
         // 
         this.groupBox2.Controls.Add(this.label12);
         this.groupBox2.Controls.Add(this.label13);
         this.groupBox2.Controls.Add(this.tbDriveTime);
         this.groupBox2.Controls.Add(this.tbDriveDistance);
         this.groupBox2.Controls.Add(this.lblDriveTime);
         this.groupBox2.Controls.Add(this.lblDriveDistance);
         resources.ApplyResources(this.groupBox2, "groupBox2");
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
         this.groupBox1.Controls.Add(this.label14);
         this.groupBox1.Controls.Add(this.label15);
         this.groupBox1.Controls.Add(this.tbRadius);
         this.groupBox1.Controls.Add(this.tbBuffer);
         this.groupBox1.Controls.Add(this.lblRadius);
         this.groupBox1.Controls.Add(this.lblBuffer);
         resources.ApplyResources(this.groupBox1, "groupBox1");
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
         // pnlLanguage
         // 
         this.pnlLanguage.Controls.Add(this.cbUILanguage);
         this.pnlLanguage.Controls.Add(this.label20);
         resources.ApplyResources(this.pnlLanguage, "pnlLanguage");
         this.pnlLanguage.Name = "pnlLanguage";
         // 
         // cbUILanguage
         // 
         this.cbUILanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
         this.cbUILanguage.FormattingEnabled = true;
         resources.ApplyResources(this.cbUILanguage, "cbUILanguage");
         this.cbUILanguage.Name = "cbUILanguage";
         // 
         // label20
         // 
         resources.ApplyResources(this.label20, "label20");
         this.label20.Name = "label20";
         // 
         // frmOptions
         // 
         resources.ApplyResources(this, "$this");
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.CancelButton = this.btnCancel;
         this.Controls.Add(this.pnlLanguage);
         this.Controls.Add(this.pnlInfoTools);
         this.Controls.Add(this.pnlAutoSave);
         this.Controls.Add(this.pnlLayoutTemplateOptions);
         this.Controls.Add(this.pnlBackgroundProjectsOptions);
         this.Controls.Add(this.pnlApplicationStart);
         this.Controls.Add(this.pnlPrint);
         this.Controls.Add(this.pnlUnits);
         this.Controls.Add(this.pnlDirectories);
         this.Controls.Add(this.pnlGeneral);
         this.Controls.Add(this.lstCategory);
         this.Controls.Add(this.btnCancel);
         this.Controls.Add(this.btnOK);
         this.KeyPreview = true;
         this.Name = "frmOptions";
         this.pnlGeneral.ResumeLayout(false);
         this.pnlDirectories.ResumeLayout(false);
         this.pnlDirectories.PerformLayout();
         this.pnlUnits.ResumeLayout(false);
         this.pnlUnits.PerformLayout();
         this.pnlPrint.ResumeLayout(false);
         this.pnlPrint.PerformLayout();
         this.pnlApplicationStart.ResumeLayout(false);
         this.pnlApplicationStart.PerformLayout();
         this.pnlBackgroundProjectsOptions.ResumeLayout(false);
         this.pnlBackgroundProjectsOptions.PerformLayout();
         this.pnlLayoutTemplateOptions.ResumeLayout(false);
         this.pnlLayoutTemplateOptions.PerformLayout();
         this.pnlAutoSave.ResumeLayout(false);
         this.pnlAutoSave.PerformLayout();
         this.pnlInfoTools.ResumeLayout(false);
         this.groupBox2.ResumeLayout(false);
         this.groupBox2.PerformLayout();
         this.groupBox1.ResumeLayout(false);
         this.groupBox1.PerformLayout();
         this.pnlLanguage.ResumeLayout(false);
         this.pnlLanguage.PerformLayout();
         this.ResumeLayout(false);

      }

      #endregion Windows Form Designer generated code
      #endregion Methods

      #region Handlers
      /// <summary>
      /// Refuses to uncheck an item while fewer than two are checked, so at least one project
      /// always stays checked.
      /// </summary>
      private void clbBackgroundProjects_ItemCheck(object sender, ItemCheckEventArgs e)
      {
         // ItemCheck fires before the state changes, so CheckedItems still counts the item being
         // unchecked. With one checked, unchecking it is refused; with two checked, unchecking one
         // is allowed and leaves one.
         if (clbBackgroundProjects.CheckedItems.Count < 2 && e.NewValue == CheckState.Unchecked)
         {
            e.NewValue = CheckState.Checked;
         }
      }

      /// <summary>
      /// Makes the "all" box show the list state: none checked, all checked, or some checked
      /// (Indeterminate).
      /// </summary>
      private void clbBackgroundProjects_SelectedIndexChanged(object sender, EventArgs e)
      {
         // This runs when the list selection changes, which CheckOnClick ties to clicks, and once
         // from the constructor.
         if (clbBackgroundProjects.CheckedItems.Count == 0)
         {
            // Setting CheckState from Unchecked to Checked or Indeterminate raises the box's
            // CheckedChanged, so cbAll_CheckedChanged runs again from these assignments.
            cbAll.CheckState = CheckState.Unchecked;
         }
         else if (clbBackgroundProjects.CheckedItems.Count == clbBackgroundProjects.Items.Count)
         {
            cbAll.CheckState = CheckState.Checked;
         }
         else
         {

            cbAll.CheckState = CheckState.Indeterminate;
         }

      }

      /// <summary>
      /// The "all" box cycles between states. Checked checks every project. Unchecked coming from
      /// Checked keeps only the first project checked and becomes Indeterminate. Unchecked coming
      /// from Indeterminate jumps to Checked. Together these mean the user can never clear every
      /// project.
      /// </summary>
      private void cbAll_CheckedChanged(object sender, EventArgs e)
      {
         // This branch is reached when the box becomes Indeterminate from Unchecked, for example
         // through the assignment at the end of this handler. It only records the state.
         if (cbAll.CheckState == CheckState.Indeterminate)
         {
            _PreviousCheckState = CheckState.Indeterminate;
            return;
         }

         // Recording Checked here lets a later change to Unchecked take the keep-first-only path.
         if (cbAll.CheckState == CheckState.Checked)
         {
            _PreviousCheckState = CheckState.Checked;
         }

         if (cbAll.CheckState == CheckState.Checked)
         {
            clbBackgroundProjects.SuspendLayout();
            for (int i = 0; i < clbBackgroundProjects.Items.Count; i++)
            {
               // Inside this branch the condition is always true, so every item is checked.
               clbBackgroundProjects.SetItemChecked(i, cbAll.CheckState == CheckState.Checked);
            }
            clbBackgroundProjects.ResumeLayout();
         }


         if (cbAll.CheckState == CheckState.Unchecked)
         {
            // Example: from Indeterminate, a click makes the box Unchecked. This sets Checked,
            // which runs the handler again, records Checked and checks every project.
            if (_PreviousCheckState == CheckState.Indeterminate)
            {
               cbAll.CheckState = CheckState.Checked;
            }
            else if (_PreviousCheckState == CheckState.Checked)
            {
               clbBackgroundProjects.SuspendLayout();
               // Example with four projects, all checked: item 0 stays checked and items 1 to 3
               // are cleared. The ItemCheck rule allows each step because at least two items are
               // still checked before each uncheck.
               for (int i = 0; i < clbBackgroundProjects.Items.Count; i++)
               {
                  // The first project stays checked so that the at-least-one rule in the ItemCheck
                  // handler is met.
                  if (i == 0)
                  {
                     clbBackgroundProjects.SetItemChecked(i, true);
                  }
                  else
                  {
                     clbBackgroundProjects.SetItemChecked(i, false);
                  }

               }
               clbBackgroundProjects.ResumeLayout();

               // This change from Unchecked raises CheckedChanged again, and the nested call only
               // records Indeterminate through the first branch.
               cbAll.CheckState = CheckState.Indeterminate;
               _PreviousCheckState = CheckState.Indeterminate;
            }
         }
      }

      #endregion Handlers

      
   }
}
