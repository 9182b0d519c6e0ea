using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Presentations.Version13;
using Infragistics.Win.UltraWinTabControl;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls.OtherSettings;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.RegioControls;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
	/// <summary>
	/// A typical UserControl for the right panel presentation dialogs
	/// </summary>
	internal class PresentationBaseControl_v13 : UserControl
	{
		/// <summary>
		/// Static and shared by every instance of this control.
		/// </summary>
		public static Color ActiveTabColor = SystemColors.GradientActiveCaption;

		/// <summary>
		/// Help topic of the dialog
		/// </summary>
		private string _HelpTopic;

		/// <summary>
		/// Static, so one help file name applies to every presentation dialog; ShowHelp shows
		/// nothing while it is null.
		/// </summary>
		private static string _HelpFileName;

		private UltraTabPageControl			_utpcFormat;
		private UltraTabControl				_ultraTabControl;

		private FormatMode _formatMode;

		/// <summary>
		/// Reference to the IndividualFormatControl contained in the "merged format tabs" 
		/// </summary>
		private IndividualFormatControl_v13 _mergeFormatControl;
		/// <summary>
		/// Indicating whether the IndividualFormatControl is currently attached to the PresentationBaseControl
		/// </summary>
		protected bool _formatControlAttached = false;

		
		/// <summary>
		/// Reference to the attached SettingsControl
		/// </summary>
		protected OtherSettingsControl _attachedSettingsControl;

		#region constants

		protected const string TAB_KEY_SETTINGS = "Settings";

		#endregion

		private System.ComponentModel.IContainer components = null;

		private string	_formatTabKey = "";
		private string	_presentationTabKey = "";
		private List<string> _visibleTabKeys = new List<string>();

				
		protected Size _standardSize = new Size(400, 400);


		public PresentationBaseControl_v13()
		{
			InitializeComponent();
		}

		#region Help

		/// <summary>
		/// Name of the helpfile to call; leave it empty to connect to another helpfile at a specific place
		/// </summary>
		public static string HelpFileName
		{
			get { return _HelpFileName; }
			set { _HelpFileName = value; }
		}

		/// <summary>
		/// Topic to show when pressing F1
		/// </summary>
		public string HelpTopic
		{
			get { return _HelpTopic; }
			set { _HelpTopic = value; }
		}

		public virtual void ShowHelp()
		{			
            // The topic is chosen in this order: the attached format control's own topic when its
            // tab is active, then the settings control's topic, then this dialog's HelpTopic.
            if (_HelpTopic == "" || _HelpFileName == null) return;

            if (this.IsFormatControlActive && this.AttachedFormatControl != null)
            {
                HelpManager.Instance.ShowHelp(GuiManager.Instance.MainForm, AttachedFormatControl.GetActiveHelpTopic());
            }
            else if (this.IsSettingsTabActive && this.AttachedSettingsControl != null)
            {
                HelpManager.Instance.ShowHelp(GuiManager.Instance.MainForm, AttachedSettingsControl.GetActiveHelpTopic());
            }
            else
            {
                HelpManager.Instance.ShowHelp(GuiManager.Instance.MainForm, _HelpTopic);
            }
		}

		#endregion

		/// <summary>
		/// Error message provided during initialization
		/// </summary>
		public virtual string InitializationErrorMessage { get { return ""; } }

		/// <summary>
		/// Initialize the PresentationBaseControl by its corresponding presentation object of type MapLayer
		/// </summary>
		public virtual bool Init(MapLayer mapLayer, bool showErrorMessage)
		{
			return false;			
		}

		public virtual void UnInitialize()
		{
		}

		/// <summary>
		/// Assign all data besides the LayerDefinition, which will be converted within AssignSettings()...
		/// </summary>
		public virtual void SetPresentationToMapLayer()
		{
		}

		public virtual void AssignSettingsToLayoutElement()
		{
			// empty
		}

		#region handle attached format control

		// to overwrite in derived classes

		/// <summary>
		/// Attaches a FormatControl by adding it to the appropriate tab
		/// </summary>
		public virtual void AttachFormatControl(IndividualFormatControl_v13 formatControl)
		{
			// In OneFormatTab mode the format control becomes the only child of the format page.
			// AttachedFormatControl and DetachFormatControl read and remove index 0, so nothing
			// else may be added to that page.
			if (_formatMode == FormatMode.OneFormatTab)
			{
				if (_utpcFormat == null) return;
				// While a control is attached, further attach calls are ignored, including calls
				// that pass a different control.
				if (!_formatControlAttached)
				{
					_utpcFormat.Controls.Add(formatControl);
					formatControl.Dock = DockStyle.Fill;
                    AdjustFormatTabsVisibility(formatControl);
                    // Disabled while the control is hosted here, and set back to true on detach.
                    formatControl.SetToolStateEnabled = false;
					_formatControlAttached = true;
				}
			}
			else if (_formatMode == FormatMode.Merged)
			{
				if (_formatControlAttached == false)
				{
					// The settings tabs are unmerged before the format control merges and merged
					// again afterwards, so their merge always follows the format merge.
					// BeginUpdate/EndUpdate keep the tab control from repainting in between.
					BasicTabControl.BeginUpdate();
                    if (_attachedSettingsControl != null)
                    {
                        _attachedSettingsControl.UnMerge(this.BasicTabControl);
                    }
					
					_mergeFormatControl = formatControl;
					_mergeFormatControl.MergeTo(_ultraTabControl);
					
                    AdjustFormatTabsVisibility(formatControl);
                    formatControl.SetToolStateEnabled = false;

					if (_attachedSettingsControl != null)
					{
						_attachedSettingsControl.MergeTo(BasicTabControl);
					}
					
					BasicTabControl.EndUpdate();

					_formatControlAttached = true;
				}
			}
		}

		/// <summary>
		/// Detaches a FormatControl by removing it
		/// </summary>
		public virtual void DetachFormatControl()
		{
			if (_formatMode == FormatMode.OneFormatTab)
			{
				if (_utpcFormat == null) return;
				if (_formatControlAttached)
				{
					IndividualFormatControl_v13 formatControl = AttachedFormatControl;
					// Index 0 relies on the format control being the only child of the format
					// page.
					_utpcFormat.Controls.RemoveAt(0);
                    formatControl.SetToolStateEnabled = true;
					_formatControlAttached = false;
				}
			}
			else if (_formatMode == FormatMode.Merged)
			{
				if (_formatControlAttached)
				{
					BasicTabControl.BeginUpdate();
                    // Only the format merge is undone here; an attached settings control stays
                    // merged.
                    AttachedFormatControl.RestoreAfterMerge();
                    AttachedFormatControl.SetToolStateEnabled = true;

                    _mergeFormatControl = null;
					BasicTabControl.EndUpdate();

					_formatControlAttached = false;
				}
			}
		}

		public virtual IndividualFormatControl_v13 AttachedFormatControl
		{
			get
			{
				// Returns null in either mode until a control is attached.
				if (!_formatControlAttached) return null;

				if (_formatMode == FormatMode.OneFormatTab)
				{
					return (IndividualFormatControl_v13)_utpcFormat.Controls[0];
				}
				else if (_formatMode == FormatMode.Merged)
				{
					return _mergeFormatControl;
				}
				else return null;
			}
		}

		public OtherSettingsControl AttachedSettingsControl
		{
			get { return _attachedSettingsControl; }
		}

		public virtual void AttachSettingsControl(OtherSettingsControl settingsControl)
		{
			// A settings control can only be attached when SettingsTabAllowed, which by default
			// means Merged mode. Attaching replaces any settings control already attached and then
			// activates the settings tab.
			if (!SettingsTabAllowed)
			{
				return;
			}
			if (_attachedSettingsControl != null)
			{
				DetachSettingsControl();
			}
			settingsControl.MergeTo(BasicTabControl);
			_attachedSettingsControl = settingsControl;
			SetActiveTab(TabPath.OtherSettings);
		}

		public virtual void DetachSettingsControl()
		{
			// Does nothing when settings tabs are not allowed or none is attached, so it is safe
			// to call repeatedly.
			if (!SettingsTabAllowed || _attachedSettingsControl == null)
			{
				return;
			}
			_attachedSettingsControl.UnMerge(BasicTabControl);
			_attachedSettingsControl = null;
		}


		#endregion

		/// <summary>
		/// Adjust visibility of tabs in UltraTabControl
		/// </summary>
		public virtual void AdjustFormatTabsVisibility()
		{
			if (AttachedFormatControl == null) return;

			AdjustFormatTabsVisibility(AttachedFormatControl);
		}

        /// <summary>
        /// Should be called when initialization is complete.
        /// Chaches visibla format control tabs
        /// </summary>
        public virtual void InitializationComplete()
        {
            if (BasicTabControl == null) return;

            // The settings control's main tab is left out of the snapshot, so RestoreTabVisibility
            // never changes that tab's visibility.
            string mainSettingsTabKey = (_attachedSettingsControl != null ? _attachedSettingsControl.MainTabKey : "");

            // Takes a snapshot of the tabs visible right now. Call it once all tabs have their
            // final visibility, because RestoreTabVisibility and MapElementSelectionChanged rely
            // on it.
            _visibleTabKeys.Clear();
            for (int i = 0; i < BasicTabControl.Tabs.Count; ++i)
            {
                if (BasicTabControl.Tabs[i].Visible && BasicTabControl.Tabs[i].Key != mainSettingsTabKey)
                {
                    _visibleTabKeys.Add(BasicTabControl.Tabs[i].Key);
                }
            }
        }

        public virtual void RestoreTabVisibility()
        {
            if (BasicTabControl == null) return;

            string mainSettingsTabKey = (_attachedSettingsControl != null ? _attachedSettingsControl.MainTabKey : "");


            // Tabs in the snapshot are shown and all others are hidden, except the main settings
            // tab. Before InitializationComplete the snapshot is empty, so this hides every other
            // tab.
            for (int i = 0; i < BasicTabControl.Tabs.Count; ++i)
            {
                if (_visibleTabKeys.Contains(BasicTabControl.Tabs[i].Key))
                {
                    BasicTabControl.Tabs[i].Visible = true;
                }
                else if (BasicTabControl.Tabs[i].Key != mainSettingsTabKey)
                {
                    BasicTabControl.Tabs[i].Visible = false;
                }
            }
        }

		/// <summary>
		/// True, if the format tab is active (-> Format.ShowPresentation())
		/// </summary>
		public virtual bool IsFormatControlActive
		{
			get
			{
				if (AttachedFormatControl == null) return false;

				if (_formatMode == FormatMode.OneFormatTab)
				{
					// In OneFormatTab mode, "active" means the single format tab exists and is the
					// active tab.
					if (_ultraTabControl.Tabs == null ||
						!_ultraTabControl.Tabs.Exists(_formatTabKey)) return false;

					return _ultraTabControl.Tabs[_formatTabKey].Active;
				}
				else if (_formatMode == FormatMode.Merged)
				{
                    // Merged mode has no single format tab, so the format control's activated
                    // format type decides.
                    return AttachedFormatControl.ActivatedFormatType != FormatType.Unknown;
				}
				else return false;
			}
		}

		/// <summary>
		/// True, if the Settings tab is active
		/// </summary>
		public virtual bool IsSettingsTabActive
		{
			get
			{
				if (_attachedSettingsControl == null) return false;
				
				// The settings tab is recognised only by the TAB_KEY_SETTINGS key.
				if (_ultraTabControl.Tabs == null ||
					!_ultraTabControl.Tabs.Exists(TAB_KEY_SETTINGS)) return false;

				return _ultraTabControl.Tabs[TAB_KEY_SETTINGS].Active;
			}
		}

		/// <summary>
		/// Activate the format tab
		/// </summary>
		public virtual void ActivateFormatTab()
		{
			// Has an effect only in OneFormatTab mode; in Merged mode the format control manages
			// its own tabs.
			if (_formatMode == FormatMode.OneFormatTab)
			{
				if (_ultraTabControl == null) return;
				if (_ultraTabControl.Tabs != null &&
					_ultraTabControl.Tabs.Exists(_formatTabKey))
				{
					_ultraTabControl.Tabs[_formatTabKey].Active = true;
					_ultraTabControl.Tabs[_formatTabKey].Selected = true;
				}
			}
		}

		/// <summary>
		/// Activate the default tab
		/// </summary>
		public virtual void ActivateDefaultTab()
		{
			if (_ultraTabControl != null)
			{
				// _presentationTabKey comes from InitTabControlParams or InitForMergedFormatTabs,
				// so one of them must run first.
				_ultraTabControl.Tabs[_presentationTabKey].Active = true;
				_ultraTabControl.Tabs[_presentationTabKey].Selected = true;
			}
		}

		/// <summary>
		/// Get the key of the active tab. Necessary to save active tab
		/// </summary>
		/// <returns>key of tab</returns>
		public virtual TabPath GetActiveTab()
		{
            if (_ultraTabControl.ActiveTab == null)
            {
                return TabPath.Undefined;
            }
			// The check order is: the data tab, then the settings tab, and anything else is asked
			// of the format control.
			string key = _ultraTabControl.ActiveTab.Key;
			if (key == _presentationTabKey) return TabPath.Data;
			else if (key == TAB_KEY_SETTINGS) return TabPath.OtherSettings;
			else if (AttachedFormatControl != null) return AttachedFormatControl.GetActiveTab();
			else return TabPath.Undefined;
		}

		/// <summary>
		/// Set the tab specified by the tabPath to active
		/// </summary>
		/// <param name="tabPath">path to the tab</param>
		public virtual void SetActiveTab(TabPath tabPath)
		{
			if (tabPath == TabPath.Data)
			{
				_ultraTabControl.Tabs[_presentationTabKey].Active = true;
				_ultraTabControl.Tabs[_presentationTabKey].Selected = true;
				return;
			}
			// A request for OtherSettings is ignored when no tab has the settings key.
			if (tabPath == TabPath.OtherSettings && _ultraTabControl.Tabs.Exists(TAB_KEY_SETTINGS))
			{
				_ultraTabControl.Tabs[TAB_KEY_SETTINGS].Active = true;
				_ultraTabControl.Tabs[TAB_KEY_SETTINGS].Selected = true;
				return;
			}
						
			// Format paths reach the format control only while one is attached; paths not listed
			// in IsFormatTabPath are ignored.
			if (IsFormatTabPath(tabPath) && AttachedFormatControl != null)
			{
				AttachedFormatControl.SetActiveTab(tabPath);
			}
		}

		public virtual void SetActiveSettingsTab(OtherSettingsTabPath tabPath)
		{
			// The main settings tab is activated before its sub-tab is chosen.
			SetActiveTab(TabPath.OtherSettings);
			if (_attachedSettingsControl != null)
			{
				_attachedSettingsControl.ActivateTab(tabPath);
			}
		}

		/// <summary>
		/// Check if any textbox of the dialog has focus
		/// </summary>
		public virtual bool HasAnyTextboxFocus()
		{
			return false;
		}

		public Size StandardSize
		{
			get { return _standardSize; }
		}
		
		public virtual bool IsFormatTypeVisible(FormatType formatType)
		{
			return false;
		}

		public virtual bool UpdateAfterColumnsChanged(Layer layer, Column column, ColumnChangeEventInfo[] changes)
		{
			return true;
		}

		public virtual bool UpdateAfterLayerContentChanged(Layer layer)
		{
			return true;
		}

		public virtual bool UpdateAfterObjectVisibilityChanged(MapLayer mapLayer)
		{
			return true;
		}

		public virtual bool UpdateAfterProjectContentChanged()
		{
			return true;
		}

		public virtual bool UpdateAfterLayerDataChanged(Layer layer, int startRow, int endRow)
		{
			return true;
		}

		public virtual bool UpdateAfterMaplayerFilterChanged(MapLayer mapLayer)
		{
			return true;
		}

		public virtual bool UpdateAfterLayerNameChanged(Layer layer)
		{
			return true;
		}

		public virtual bool UpdateAfterMapContentChanged(Map map)
		{
			return true;
		}

		public virtual void UpdateAfterZoomRectChanged(Map map)
		{
			IndividualFormatControl_v13 format = AttachedFormatControl;
			if (format != null) format.MapZoomRectChanged(map);
		}


		public bool IsFormatTabPath(TabPath tabPath)
		{
			// Every format tab path must be listed here, otherwise SetActiveTab drops it.
			// IsFormatFillTabPath is the fill subset of this list.
			return
				tabPath == TabPath.FormatFillDistribution ||
				tabPath == TabPath.FormatFillGradient ||
				tabPath == TabPath.FormatFillPattern ||
				tabPath == TabPath.FormatFillSolid ||
                tabPath == TabPath.FormatFillTexture ||
				tabPath == TabPath.FormatFontColumns ||
				tabPath == TabPath.FormatFontFont ||
				tabPath == TabPath.FormatFontSettings ||
				tabPath == TabPath.FormatPen ||
				tabPath == TabPath.FormatShadow ||
				tabPath == TabPath.FormatSymbol ||
				tabPath == TabPath.FormatTableThemes;
		}

		public bool IsFormatFillTabPath(TabPath tabPath)
		{
			return
				tabPath == TabPath.FormatFillDistribution ||
				tabPath == TabPath.FormatFillGradient ||
				tabPath == TabPath.FormatFillPattern ||
				tabPath == TabPath.FormatFillSolid ||
				tabPath == TabPath.FormatFillTexture;
		}

		#region protected methods

		/// <summary>
		/// Called when selection changes in LayoutControl. Hide/show tabs as appropriate
		/// </summary>
		/// <param name="onlyBackgroundMapsSelected">true if only maps and background maps are selected</param>
		public virtual void MapElementSelectionChanged(bool onlyBackgroundMapsSelected)
		{
			// When only maps and background maps are selected, the settings tab is the only one
			// shown. Otherwise the snapshot from InitializationComplete is restored.
			if (onlyBackgroundMapsSelected)
			{
				for (int i = 0; i < BasicTabControl.Tabs.Count; ++i)
				{
					if (BasicTabControl.Tabs[i].Key == TAB_KEY_SETTINGS)
					{
						BasicTabControl.Tabs[i].Visible = true;
					}
					else
					{
						BasicTabControl.Tabs[i].Visible = false;
					}
				}
			}
			else
			{
				RestoreTabVisibility();
			}
		}

		/// <summary>
		/// Selects OneFormatTab mode. Of the tabs with the format key, only the first gets the
		/// localized header.
		/// </summary>
		protected void InitTabControlParams(UltraTabPageControl utpFormatControl, UltraTabControl utControl, string presentationTabKey, string formatTabKey)
		{
			// Referenzen halten, ees kann je nach Presentation variieren!
			_utpcFormat = utpFormatControl;
			_ultraTabControl = utControl;
			// Both init methods set the same look: no OS themes and a light grey border.
			_ultraTabControl.UseOsThemes = Infragistics.Win.DefaultableBoolean.False;
			_ultraTabControl.Appearance.BorderColor3DBase = Color.FromArgb(220, 220, 220);
			_presentationTabKey = presentationTabKey;
			_formatTabKey = formatTabKey;

			foreach (UltraTab tab in _ultraTabControl.Tabs)
			{
				if (tab.Key == _formatTabKey)
				{
					tab.Text = GuiManager.StringTable.Get("FormatTabHeader");
					break;
				}
			}

			_formatMode = FormatMode.OneFormatTab;
		}

		/// <summary>
		/// Selects Merged mode. There is no format page here, so _utpcFormat and _formatTabKey are
		/// left unchanged.
		/// </summary>
		protected void InitForMergedFormatTabs(UltraTabControl tabControl, string presentationTabKey)
		{
			_ultraTabControl = tabControl;
			// The hosts' layout resources are not shipped: the tab control fills the host.
			_ultraTabControl.Dock = DockStyle.Fill;
			_ultraTabControl.UseOsThemes = Infragistics.Win.DefaultableBoolean.False;
			_ultraTabControl.Appearance.BorderColor3DBase = Color.FromArgb(220, 220, 220);
			_presentationTabKey = presentationTabKey;

			_formatMode = FormatMode.Merged;
		}

		/// <summary>
		/// Adjust visibility of tabs in UltraTabControl based on format type
		/// </summary>
		protected virtual void AdjustFormatTabsVisibility(IndividualFormatControl_v13 formatControl)
		{
            
		}

		protected virtual void ShowLegendSettings(MapLayer mapLayer)
		{
			LayoutControl layoutControl = GuiManager.Instance.GetActiveLayoutControl();
			if (layoutControl == null) return;

			// The current dialog values are written to the layer before the legend is selected.
			// When the map has no legend, they are still written but the layout is left as it is.
			SetPresentationToMapLayer();

			// sets Present control at visible position
			MapLegendElement legend = mapLayer.Map.GetLegend(mapLayer);
			if (legend == null) return;

			layoutControl.MaximizeActiveMap(false);
			layoutControl.SelectElement(legend.Key, true);
		}

		/// <summary>
		/// True, if a settings tab is allowed in this particular presentation
		/// </summary>
		protected virtual bool SettingsTabAllowed
		{
			// Derived classes can override this to allow the settings tab in other modes.
			get { return  _formatMode == FormatMode.Merged; }
		}

		/// <summary>
		/// Get the UltraTabControl which is currently in use: normal format mode or the "merged" variant with the format as subtabs
		/// </summary>
		protected virtual UltraTabControl BasicTabControl
		{
			get
			{
				return _ultraTabControl;
			}
		}

		#endregion

		protected override void WndProc(ref Message msg)
		{
			// Any exception raised while handling a message, including in base.WndProc, is caught
			// and dropped. The two help messages are consumed and never reach base.WndProc.
			try
			{
				// forward F1 messages to main window
				if (msg.Msg == 0x53)
				{
					this.ShowHelp();
				}
				// context help button of the system menu
				else if (msg.Msg == 0x0112 && (int)msg.WParam == 0xF180)
				{
					this.ShowHelp();
				}
				else
				{
					base.WndProc(ref msg);
				}
			}
			catch { }
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.AutoScaleMode = AutoScaleMode.Inherit;
			this.BackColor = Color.White;
			this.Name = "PresentationBaseControl_v13";
			this.ResumeLayout(false);
		}

		private enum FormatMode
		{
			OneFormatTab = 0,
			Merged = 1,
		}
	}
}
