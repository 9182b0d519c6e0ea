/*
 * Lets the user pick a visible area or point layer of the current map and choose which of its
 * columns feed the quick-info tooltips, the table shown on click or the URL opened on click, then
 * runs the HTML clickable-map export when the step is validated. ShowStep takes the layout from
 * the ExportLayoutAsClickableMap step, loading it if needed, and fills the layer combo. Choosing a
 * layer fills the column lists and the prefix and suffix arrays in one shared column order.
 * ValidateStep copies these choices and the earlier step's image settings into a new
 * HtmlExportManager and exports behind a progress overlay.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;

/**@file   ConfigurateClickActions.cs
 * \ingroup Wizard
 * \brief   Implementation of %ConfigurateClickActions %Step of the Export Layout As Clickable Map %Wizard
 *
 * Contains the class ConfigurateClickActions, the implementation of the 
 * %ConfigurateClickActions %Step of the Export Layout As Clickable Map %Wizard
 *
 * \version         1.3.0.0, 19.05.2004
 * \since           1.3.0.0, 19.05.2004
 */

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    class ConfigurateClickActions : BaseInteriorStep
    {
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.CheckedListBox clbQuickinfoColumn;
        private System.Windows.Forms.TextBox tbPrefix;
        private System.Windows.Forms.TextBox tbSuffix;
        private System.Windows.Forms.CheckedListBox clbLinkColumn;
        private System.Windows.Forms.RadioButton rbShowTableData;
        private System.Windows.Forms.RadioButton rbOpenURL;
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private Layout _Layout = null;
        private Map _Map = null;
        /// <summary>
        /// Set after the first ShowStep; together with the layout key it lets a later ShowStep keep
        /// the user's choices when the same layout comes back.
        /// </summary>
        private bool _Initialized = false;
        /// <summary>
        /// Editable prefix per column of the selected layer, indexed like the items of the three
        /// column lists; rebuilt on every layer change, so edits are lost when another layer is
        /// picked.
        /// </summary>
        private String[] _Prefixes;
        private System.Windows.Forms.ListBox lbHyperlinkColumn;
        /// <summary>
        /// Same indexing and lifetime as _Prefixes, holding the suffixes.
        /// </summary>
        private String[] _Suffixes;
        private ProgressControl _ProgressControl = null;
        /// <summary>
        /// Holds what IgnoreProgressEvents returned when attachToProgress set it to true;
        /// detachFromProgress passes it back.
        /// </summary>
        private bool _OldIgnoreProgressEvents = false;
        private GuiManager _GuiManager;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.ComboBox cbLayer;
        private HtmlExportManager _HtmlExportManager = null;
        /// <summary>
        /// True while this step holds a layout it loaded itself; CloseIfNecessary closes that
        /// layout and clears the flag.
        /// </summary>
        private bool _Close = false;
        /// <summary>
        /// Guards clbLinkColumn_ItemCheck against the ItemCheck events raised by its own
        /// SetItemChecked calls.
        /// </summary>
        private bool _Initializing = false;		
		
        public ConfigurateClickActions(GuiManager manager)
        {
            InitializeComponent();
            _GuiManager = manager;	
            InitStrings();		
        }


        /**  @brief   Lädt alle Oberflächentexte des Steps in den aktuell gewählten Sprach-Context 
         *   @return  void
         *  
         *   Wird in Konstruktor aufgerufen. 
         */
        private void InitStrings()
        {
            StepTitle = GuiManager.StringTable.Get("ConfigurateClickActionsStepTitle");
            StepDescription = GuiManager.StringTable.Get("ConfigurateClickActionsStepDescription");
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Designer

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigurateClickActions));
            this.label2 = new System.Windows.Forms.Label();
            this.clbQuickinfoColumn = new System.Windows.Forms.CheckedListBox();
            this.tbPrefix = new System.Windows.Forms.TextBox();
            this.tbSuffix = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.clbLinkColumn = new System.Windows.Forms.CheckedListBox();
            this.rbShowTableData = new System.Windows.Forms.RadioButton();
            this.rbOpenURL = new System.Windows.Forms.RadioButton();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.lbHyperlinkColumn = new System.Windows.Forms.ListBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.cbLayer = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // Description
            // 
            resources.ApplyResources(this.Description, "Description");
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // clbQuickinfoColumn
            // 
            resources.ApplyResources(this.clbQuickinfoColumn, "clbQuickinfoColumn");
            this.clbQuickinfoColumn.Name = "clbQuickinfoColumn";
            this.clbQuickinfoColumn.SelectedIndexChanged += new System.EventHandler(this.clbQuickinfoColumn_SelectedIndexChanged);
            this.clbQuickinfoColumn.MouseLeave += new System.EventHandler(this.OnAnyListboxMouseLeave);
            this.clbQuickinfoColumn.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnAnyListBoxMouseMove);
            // 
            // tbPrefix
            // 
            resources.ApplyResources(this.tbPrefix, "tbPrefix");
            this.tbPrefix.Name = "tbPrefix";
            this.tbPrefix.TextChanged += new System.EventHandler(this.tbPrefix_TextChanged);
            // 
            // tbSuffix
            // 
            resources.ApplyResources(this.tbSuffix, "tbSuffix");
            this.tbSuffix.Name = "tbSuffix";
            this.tbSuffix.TextChanged += new System.EventHandler(this.tbSuffix_TextChanged);
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // clbLinkColumn
            // 
            this.clbLinkColumn.CheckOnClick = true;
            resources.ApplyResources(this.clbLinkColumn, "clbLinkColumn");
            this.clbLinkColumn.Name = "clbLinkColumn";
            this.clbLinkColumn.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.clbLinkColumn_ItemCheck);
            this.clbLinkColumn.MouseLeave += new System.EventHandler(this.OnAnyListboxMouseLeave);
            this.clbLinkColumn.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnAnyListBoxMouseMove);
            // 
            // rbShowTableData
            // 
            this.rbShowTableData.Checked = true;
            resources.ApplyResources(this.rbShowTableData, "rbShowTableData");
            this.rbShowTableData.Name = "rbShowTableData";
            this.rbShowTableData.TabStop = true;
            // 
            // rbOpenURL
            // 
            resources.ApplyResources(this.rbOpenURL, "rbOpenURL");
            this.rbOpenURL.Name = "rbOpenURL";
            this.rbOpenURL.CheckedChanged += new System.EventHandler(this.rbOpenURL_CheckedChanged);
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
            // lbHyperlinkColumn
            // 
            resources.ApplyResources(this.lbHyperlinkColumn, "lbHyperlinkColumn");
            this.lbHyperlinkColumn.Name = "lbHyperlinkColumn";
            this.lbHyperlinkColumn.MouseLeave += new System.EventHandler(this.OnAnyListboxMouseLeave);
            this.lbHyperlinkColumn.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnAnyListBoxMouseMove);
            // 
            // cbLayer
            // 
            this.cbLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbLayer.FormattingEnabled = true;
            resources.ApplyResources(this.cbLayer, "cbLayer");
            this.cbLayer.Name = "cbLayer";
            this.cbLayer.SelectedIndexChanged += new System.EventHandler(this.cbLayer_SelectedIndexChanged);
            // 
            // ConfigurateClickActions
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.cbLayer);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.rbOpenURL);
            this.Controls.Add(this.rbShowTableData);
            this.Controls.Add(this.tbSuffix);
            this.Controls.Add(this.tbPrefix);
            this.Controls.Add(this.clbQuickinfoColumn);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.lbHyperlinkColumn);
            this.Controls.Add(this.clbLinkColumn);
            this.Controls.Add(this.label3);
            this.Logo = ((System.Drawing.Image)(resources.GetObject("$this.Logo")));
            this.Name = "ConfigurateClickActions";
            this.NextStep = "ExportFinished";
            this.PreviousStep = "ExportLayoutAsClickableMap";
            this.StepDescription = "Wählen Sie den Layer, der die Daten enthält. Legen Sie fest, welche Daten als Qui" +
                "ckinfo, Tabelle oder Link verwendet werden sollen.";
            this.StepTitle = "Welche Interaktionsmöglichkeiten soll es geben?";
            this.ShowStep += new SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventHandler(this.ConfigurateClickActions_ShowStep);
            this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.ConfigurateClickActions_ValidateStep);
            this.Controls.SetChildIndex(this.label3, 0);
            this.Controls.SetChildIndex(this.clbLinkColumn, 0);
            this.Controls.SetChildIndex(this.lbHyperlinkColumn, 0);
            this.Controls.SetChildIndex(this.label6, 0);
            this.Controls.SetChildIndex(this.label5, 0);
            this.Controls.SetChildIndex(this.Description, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.Controls.SetChildIndex(this.clbQuickinfoColumn, 0);
            this.Controls.SetChildIndex(this.tbPrefix, 0);
            this.Controls.SetChildIndex(this.tbSuffix, 0);
            this.Controls.SetChildIndex(this.rbShowTableData, 0);
            this.Controls.SetChildIndex(this.rbOpenURL, 0);
            this.Controls.SetChildIndex(this.label4, 0);
            this.Controls.SetChildIndex(this.cbLayer, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        #region eventhandler

        /// <summary>
        /// Called, when the Step is shown
        /// </summary>
        /// <param name="sender">The Wizard</param>
        /// <param name="e">Event parameters</param>
        private void ConfigurateClickActions_ShowStep(object sender, ShowStepEventArgs e)
        {
            try
            {
                Wizard.CancelEnabled = true;
                // Returning here when the same layout, compared by Key, is shown again keeps the
                // layer, column checks and prefix edits already made. _Layout is only read once
                // _Initialized is true, so the first call never reads it while it is null.
                if (_Initialized)
                    if (_Layout.Key == ((ExportLayoutAsClickableMap)this.Wizard.GetStep("ExportLayoutAsClickableMap")).CurrentLayout.Key)
                        return;

                // A different layout replaces the old one, so a layout this step loaded earlier is
                // closed first.
                CloseIfNecessary();

                _Layout = ((ExportLayoutAsClickableMap)this.Wizard.GetStep("ExportLayoutAsClickableMap")).CurrentLayout;

                _Close = false;
                // Only a layout that was not open is loaded, and only then is _Close set, so a
                // layout that was already open stays open afterwards.
                if (!_Layout.IsLocalOpen)
                {
                    _Layout.Project.LoadResource(_Layout);
                    _Close = true;
                }
                Map m = null;
                // The map is matched by reference against the wizard's CurrentMap. A layout with
                // exactly one map uses it even without a match; several maps and no match leave m
                // null, the lists untouched and _Map null.
                for (int i = 0; i < _Layout.AllMaps.Length; i++)
                    if (_Layout.AllMaps[i] == ((ExportWizard)this.Wizard).CurrentMap)
                    {
                        m = _Layout.AllMaps[i];
                        break;
                    }

                if ((m == null) && (_Layout.AllMaps.Length == 1))
                    m = _Layout.AllMaps[0];

                if (m != null)
                {
                    cbLayer.Items.Clear();
                    clbLinkColumn.Items.Clear();
                    clbQuickinfoColumn.Items.Clear();

                    // Walks the layers from last to first so the combo lists them in reverse order
                    // of MapLayers; only area and point layers, which the image map can outline,
                    // are listed, and only with a visible object.
                    for (int i = m.MapLayers.Count - 1; i >= 0; i--)
                        if (m.MapLayers[i].Layer.Type == LayerType.Polygon || m.MapLayers[i].Layer.Type == LayerType.Point)
                            if (m.MapLayers[i].IsVisible &&
                                m.MapLayers[i].IsAnyObjectVisible())
                                cbLayer.Items.Add(m.MapLayers[i]);

                    // Selecting the first entry raises cbLayer_SelectedIndexChanged, which fills
                    // the column lists; with no eligible layer they stay empty.
                    if (cbLayer.Items.Count > 0)
                        cbLayer.SelectedIndex = 0;
                }
                _Map = m;
                _Initialized = true;
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Called to check the step
        /// </summary>
        /// <param name="sender">The Wizard</param>
        /// <param name="e">An event</param>
        private void ConfigurateClickActions_ValidateStep(object sender, CancelEventArgs e)
        {
            try
            {
                string msg = "";
                // A new manager is built on each validation and dropped afterwards, so every
                // attempt starts from the current state of the controls.
                _HtmlExportManager = new HtmlExportManager();

                _HtmlExportManager.BitmapHeight = (((ExportLayoutAsClickableMap)
                    this.Wizard.GetStep("ExportLayoutAsClickableMap")).ImageSize.Height);		
				
                _HtmlExportManager.BitmapWidth = (((ExportLayoutAsClickableMap)
                    this.Wizard.GetStep("ExportLayoutAsClickableMap")).ImageSize.Width);
						
                // Collects the keys of the checked link columns in list order. They become the
                // table columns only in table mode, because URL mode sends an empty array.
                string[] keys = new string[clbLinkColumn.CheckedIndices.Count];
                for (int i = 0; i < clbLinkColumn.CheckedIndices.Count; i++)
                {
                    Column column = (Column)clbLinkColumn.CheckedItems[i];
                    keys[i] = column.Key;
                }
                if (rbOpenURL.Checked)
                    _HtmlExportManager.DataColumnKeys = new string[0];
                else
                    _HtmlExportManager.DataColumnKeys = keys;
                _HtmlExportManager.ImageAlignment = ((ExportLayoutAsClickableMap)
                    this.Wizard.GetStep("ExportLayoutAsClickableMap")).Alignment;													
									
                _HtmlExportManager.IndexFileName = ((ExportLayoutAsClickableMap)
                    this.Wizard.GetStep("ExportLayoutAsClickableMap")).FileName;
										
                _HtmlExportManager.Page = _Map.Page;
                // In URL mode the selected hyperlink column gives the link key; table mode, and
                // URL mode without a selection, both pass the same fixed key string.
                if (rbOpenURL.Checked)
                    if (lbHyperlinkColumn.SelectedItem != null)
                        _HtmlExportManager.LinkColumnKey = ((Column)lbHyperlinkColumn.SelectedItem).Key;
                    else
                        _HtmlExportManager.LinkColumnKey = "-2147483648";
                else
                    _HtmlExportManager.LinkColumnKey = "-2147483648";
                _HtmlExportManager.MapLayer = (MapLayer)cbLayer.SelectedItem;

                // The three arrays are parallel: entry i holds the key, prefix and suffix of the
                // i-th checked quick-info column. Prefix and suffix are looked up by the item
                // index j, which equals the column index because the list and arrays were filled
                // in one loop. Example: columns A, B, C with B and C checked give CheckedIndices 1
                // and 2, so ColumnKeys is B.Key, C.Key and Prefixes is _Prefixes[1], _Prefixes[2].
                String[] ColumnKeys = new string[clbQuickinfoColumn.CheckedItems.Count];
                String[] Prefixes = new string[clbQuickinfoColumn.CheckedItems.Count];
                String[] Suffixes = new string[clbQuickinfoColumn.CheckedItems.Count];

                for (int i = 0; i < clbQuickinfoColumn.CheckedIndices.Count; i++)
                {
                    Column column = (Column)clbQuickinfoColumn.Items[clbQuickinfoColumn.CheckedIndices[i]];
                    ColumnKeys[i] = column.Key;
                    int j = clbQuickinfoColumn.CheckedIndices[i];
                    Prefixes[i] = _Prefixes[j];
                    Suffixes[i] = _Suffixes[j];
                }
                _HtmlExportManager.TooltipColumnKeys = ColumnKeys;
                _HtmlExportManager.TooltipPrefixes = Prefixes;
                _HtmlExportManager.TooltipSuffixes = Suffixes;
                this.SuspendLayout();
                // The overlay and the progress hook must be in place before the export starts, so
                // that its progress is shown inside the step.
                StartProgress();
				
                // Title and description are saved so the finally block can restore them after the
                // temporary export caption.
                string WizStepTitle = this.StepTitle;
                string WizStepDescription = this.StepDescription;
                try
                {
                this.StepTitle = GuiManager.StringTable.Get("ExportingHTML");
                this.StepDescription = "";
                // On success the finished step is pointed back here and given the file name to
                // show; on failure the step is cancelled so the wizard stays on it.
                // The picture and its areas show the page, also while the layout's window shows only its map.
                bool exported = false;
                ExportWizard.AsThePageViewShows(_Map.Page.Layout, () => exported = _HtmlExportManager.Export(out msg));
                if (exported)
                {
                    this.Wizard.GetStep("ExportFinished").PreviousStep = "ConfigurateClickActions";
                    ((ExportWizard)this.Wizard).TargetToOpen = ((ExportLayoutAsClickableMap)this.Wizard.GetStep("ExportLayoutAsClickableMap")).FileName;
                }
                else
                {
                    // Any failure other than a cancel is reported by using the returned message as
                    // a string-table key; a cancel keeps the wizard on this step without a hint.
                    if (msg != "Cancelled")
                        GuiMessages.ShowHint(GuiManager.StringTable.Get(msg));
                    e.Cancel = true;
                }
                }
                finally
                {
                // Runs whether the export returns or throws, so the caption, the overlay and the
                // progress suppression are undone before the outer catch cancels the step.
                this.StepTitle = WizStepTitle;
                this.StepDescription = WizStepDescription;
												
                StopProgress();
                this.ResumeLayout();
                }
                _HtmlExportManager = null;
            }
            catch (Exception ex)
            {
                // An exception from any part of the export, including the progress setup, keeps
                // the wizard on this step.
                e.Cancel = true;
                GuiTools.HandleUnexpectedException(this, ex);
            }	
        }

        #endregion

        #region Datenexport

        /// <summary>
        /// Shows the progress control over the step and attaches to the progress events.
        /// </summary>
        private void StartProgress()
        {
            this.SuspendLayout();
            // The overlay fills the step and is brought to the front, so it covers the
            // configuration controls while the export runs.
            _ProgressControl = new ProgressControl();
            _ProgressControl.Dock = System.Windows.Forms.DockStyle.Fill;
            _ProgressControl.BackColor = System.Drawing.Color.White;
            _ProgressControl.Location = new System.Drawing.Point(0, 0);
            _ProgressControl.Name = "progressControl1";
            _ProgressControl.Size = this.Size;
            this.Controls.Add(_ProgressControl);
            _ProgressControl.BringToFront();
            _ProgressControl.ProgressStarted += new SymeLor.GeoMarketing.Interfaces.ProgressHandler(this.progressControl_ProgressStarted);
            _ProgressControl.ProgressEnd += new SymeLor.GeoMarketing.Interfaces.ProgressHandler(this.progressControl_ProgressEnd);
            this.ResumeLayout();
            // The application's ProgressStart is hooked after the overlay exists, so
            // Application_ProgressStart finds _ProgressControl set and initialises it instead of
            // opening a dialog.
            attachToProgress();
        }

        private void StopProgress()
        {
            // Removing a newly created delegate works because delegates with the same target and
            // method compare equal.
            _ProgressControl.ProgressStarted -= new SymeLor.GeoMarketing.Interfaces.ProgressHandler(this.progressControl_ProgressStarted);
            _ProgressControl.ProgressEnd -= new SymeLor.GeoMarketing.Interfaces.ProgressHandler(this.progressControl_ProgressEnd);
            this.Controls.Remove(_ProgressControl);
            _ProgressControl.Dispose();
            _ProgressControl = null;
            // Runs after the overlay is gone, restoring the saved IgnoreProgressEvents value and
            // unhooking ProgressStart.
            detachFromProgress();
			
        }
        private void attachToProgress()
        {
            // The returned value is passed back in detachFromProgress, so the GuiManager setting
            // returns to what it was instead of being forced off.
            _OldIgnoreProgressEvents = _GuiManager.IgnoreProgressEvents(true);
            GuiManager.RegioApplication.ProgressStart += new SymeLor.GeoMarketing.Interfaces.ProgressHandler(this.Application_ProgressStart);
        }
        private void detachFromProgress()
        {
            _GuiManager.IgnoreProgressEvents(_OldIgnoreProgressEvents);
            GuiManager.RegioApplication.ProgressStart -= new SymeLor.GeoMarketing.Interfaces.ProgressHandler(this.Application_ProgressStart);
        }
        private void Application_ProgressStart(Progress p)
        {
            try
            {
                // Progress goes to the overlay while an export runs; without an overlay the
                // GuiManager shows its own progress dialog over the wizard.
                if (_ProgressControl != null)
                    _ProgressControl.Init(p);
                else
                    _GuiManager.ShowProgressDialog(this.Wizard, p);
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void progressControl_ProgressStarted(Progress prg)
        {
            try
            {
                // Once progress starts, the wizard's progress mode is enabled and its Cancel
                // button is routed to the overlay; progressControl_ProgressEnd undoes both.
                this.Wizard.EnableProgress();
                this.Wizard.CancelClicked += new EventHandler(Wizard_CancelClicked);
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void Wizard_CancelClicked(object sender, EventArgs e)
        {
            try
            {
                // The null check covers a cancel click that arrives after StopProgress has cleared
                // the overlay.
                if (_ProgressControl != null)
                    _ProgressControl.Cancel();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void progressControl_ProgressEnd(Progress prg)
        {
            try
            {
                this.Wizard.DisableProgress();
                this.Wizard.CancelClicked -= new EventHandler(Wizard_CancelClicked);
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        #endregion

        /// <summary>
        /// Schließt die Layout, wenn sie zum Ladezeitpunkt nicht geöffnet war
        /// </summary>
        public void CloseIfNecessary()
        {
            // Resetting _Close makes a second call do nothing until ShowStep loads a layout again.
            if (_Close && _Layout != null)
            {
                _Layout.Project.CloseResource(_Layout);
                _Close = false;
            }
        }

        private void cbLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (cbLayer.SelectedItem != null)
                {
                    bool WasOpen = false;
                    MapLayer ml = (MapLayer)cbLayer.SelectedItem;
                    // Quick-info keys are read from the map layer before its resource is loaded;
                    // they decide which quick-info columns start checked.
                    List<string> qikeys = GetQuickInfoKeys(ml);

                    try
                    {
                        // WasOpen is set only after LoadResource returns, so the finally block
                        // closes the layer only when this handler loaded it; a failed load skips
                        // the close and ends in the outer catch.
                        ml.Layer.Project.LoadResource(ml.Layer);
                        WasOpen = true;
                        clbLinkColumn.Items.Clear();
                        clbQuickinfoColumn.Items.Clear();
                        lbHyperlinkColumn.Items.Clear();

                        // The three lists and both arrays are filled in one loop over Columns, so
                        // index i means the same column everywhere; ValidateStep and the prefix
                        // and suffix handlers rely on this. Link columns always start unchecked.
                        _Prefixes = new string[ml.Layer.Columns.Count];
                        _Suffixes = new string[ml.Layer.Columns.Count];

                        for (int i = 0; i < ml.Layer.Columns.Count; i++)
                        {
                            _Prefixes[i] = ml.Layer.Columns[i].Prefix;
                            _Suffixes[i] = ml.Layer.Columns[i].Suffix;
                            clbLinkColumn.Items.Add(ml.Layer.Columns[i], false);
                            clbQuickinfoColumn.Items.Add(ml.Layer.Columns[i],
                                   qikeys.Contains(ml.Layer.Columns[i].Key));
                            lbHyperlinkColumn.Items.Add(ml.Layer.Columns[i]);
                        }
                    }
                    finally
                    {
                        if (WasOpen && ml!=null)
                        {
                            ml.Layer.Project.CloseResource(ml.Layer);
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private List<string> GetQuickInfoKeys(MapLayer l)
        {
            QuickInfoDescription[] desc = l.QuickInfos;
            List<string> qikeys = new List<string>();
            foreach (QuickInfoDescription d in desc)
            {
                qikeys.Add(d.ColumnKey);
            }
            return qikeys;
        }

        private void clbQuickinfoColumn_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Selecting a quick-info item loads that column's stored prefix and suffix into
                // the boxes; setting the text raises the TextChanged handlers, which write the
                // same values back.
                if (clbQuickinfoColumn.SelectedIndex != -1)
                {
                    tbPrefix.Text = _Prefixes[clbQuickinfoColumn.SelectedIndex];
                    tbSuffix.Text = _Suffixes[clbQuickinfoColumn.SelectedIndex];
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void tbPrefix_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // Edits are stored for the currently selected quick-info column; with no selection
                // the typed text is not stored.
                if (clbQuickinfoColumn.SelectedIndex != -1)
                    _Prefixes[clbQuickinfoColumn.SelectedIndex] = tbPrefix.Text;
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void tbSuffix_TextChanged(object sender, EventArgs e)
        {
            try
            {
                if (clbQuickinfoColumn.SelectedIndex != -1)
                    _Suffixes[clbQuickinfoColumn.SelectedIndex] = tbSuffix.Text;
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void clbLinkColumn_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            try
            {
                // Returning here stops the SetItemChecked calls below from running this handler's
                // logic again.
                if (_Initializing)
                    return;

                // ItemCheck fires before the new state applies, so in URL mode the other checked
                // items are cleared first and the clicked item ends up checked. After such a click
                // only that item stays checked.
                if (e.CurrentValue == CheckState.Unchecked &&
                    e.NewValue == CheckState.Checked &&
                    rbOpenURL.Checked)
                {
                    _Initializing = true;
                    foreach (int i in clbLinkColumn.CheckedIndices)
                        clbLinkColumn.SetItemChecked(i, false);
                    _Initializing = false;
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void rbOpenURL_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                // CheckedChanged fires both when rbOpenURL is checked and when picking
                // rbShowTableData unchecks it, so this one handler shows and hides the hyperlink
                // list. The first column is preselected so URL mode starts with a link column.
                if (rbOpenURL.Checked)
                {
                    lbHyperlinkColumn.Visible = true;
                    if (lbHyperlinkColumn.SelectedIndex == -1 && lbHyperlinkColumn.Items.Count > 0)
                        lbHyperlinkColumn.SelectedIndex = 0;
                }
                else
                    lbHyperlinkColumn.Visible = false;
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void OnAnyListBoxMouseMove(object sender, MouseEventArgs e)
        {
            string ItemText = "";
            if (sender is ListBox)
            {
                // The item under the cursor becomes the tooltip text; outside any item
                // IndexFromPoint gives no valid index and the text stays empty, which hides the
                // tooltip.
                int iIndex = ((ListBox)sender).IndexFromPoint(e.Location);
                if (iIndex >= 0 && iIndex < ((ListBox)sender).Items.Count)
                    ItemText = ((ListBox)sender).Items[iIndex].ToString();
            }
            else if (sender is CheckedListBox)
            {
                int iIndex = ((CheckedListBox)sender).IndexFromPoint(e.Location);
                if (iIndex >= 0 && iIndex < ((CheckedListBox)sender).Items.Count)
                    ItemText = ((CheckedListBox)sender).Items[iIndex].ToString();
            }

            // The tooltip is only set when its text changes, so moving within one item does not
            // set it again on every mouse move.
            if (toolTip1.GetToolTip((Control)sender) != ItemText)
                toolTip1.SetToolTip((Control)sender, ItemText);
        }

        private void OnAnyListboxMouseLeave(object sender, System.EventArgs e)
        {
            // Leaving the list clears its tooltip so old item text does not show on the next
            // hover.
            if (toolTip1.GetToolTip((Control)sender) != "")
                toolTip1.SetToolTip((Control)sender, "");
        }

        

    }
}
