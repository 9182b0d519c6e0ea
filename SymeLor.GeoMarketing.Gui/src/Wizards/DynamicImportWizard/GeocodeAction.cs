/*
 * A wizard page that lets the user choose how imported rows get a location: address columns with
 * chosen geocoders, X/Y columns, a match against a layer column, or IP address columns. Each
 * location radio shows its own panel. Most control changes end in UpdateDataImporter, either
 * directly or through the 200 ms trackbar debounce. The flags _Initializing, _SetNotFoundActions,
 * _SetCompareOption and _SettingAllCkb are shared between handlers so that nested events do not
 * re-enter those updates. Initialize must supply the handler before the refresh button, validation
 * or GetDefaultMatchLayers run, and a successful validation starts the matching.
 */
namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard
{
    using LayerType = SymeLor.GeoMarketing.Api.LayerType;
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Windows.Forms;
	using System.ComponentModel;
	using SymeLor.GeoMarketing.Api;
	using SymeLor.GeoMarketing.Api.Geocoding;
	using SymeLor.GeoMarketing.Api.Import;
	using SymeLor.GeoMarketing.Shared;
	using SymeLor.GeoMarketing.RegioControls;
	using SymeLor.GeoMarketing.Gui.DynamicWizard;

	internal partial class GeocodeAction : SymeLor.GeoMarketing.Gui.DynamicWizard.BaseExteriorStep
	{
		/// <summary>
		/// Only Handle_tb_Changed reads it directly. Handle_Changed saves it, sets it while
		/// SetCompareOption runs and then restores the saved value, so trackbar changes made from
		/// there start no debounce.
		/// </summary>
		private bool _Initializing = false;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.RadioButton rbAddress;
		private System.Windows.Forms.RadioButton rbGeoData;
		private System.Windows.Forms.RadioButton rbMatchLayer;
		private System.Windows.Forms.Panel pnlAddress;
		private System.Windows.Forms.Label lbEndCity;
		private System.Windows.Forms.Label lbEndPLZ;
		private System.Windows.Forms.Label lbEndStreet;
		private System.Windows.Forms.ComboBox cbEndCity;
		private System.Windows.Forms.ComboBox cbStartCity;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.ComboBox cbEndZip;
		private System.Windows.Forms.ComboBox cbStartZip;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox cbEndStreet;
		private System.Windows.Forms.ComboBox cbStartStreet;
		private System.Windows.Forms.Label lbAddressEndpoint;
		private System.Windows.Forms.Label lbAddressStartpoint;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Panel pnlMatch;
		private System.Windows.Forms.Label lblLayerStartPoint;
		private System.Windows.Forms.ComboBox cbSourceEnd;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.ComboBox cbLayer;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.ComboBox cbSourceStart;
		private System.Windows.Forms.Label lblLayerEndPoint;
		private System.Windows.Forms.ComboBox cbMatchCol;
		private System.Windows.Forms.Panel pnlCoordinates;
		private System.Windows.Forms.Label lbEndX;
		private System.Windows.Forms.Label lbEndY;
		private System.Windows.Forms.ComboBox cbGeoEndY;
		private System.Windows.Forms.ComboBox cbGeoEndX;
		private System.Windows.Forms.ComboBox cbGeoStartY;
		private System.Windows.Forms.ComboBox cbGeoStartX;
		private System.Windows.Forms.Label lblGeoEnd;
		private System.Windows.Forms.Label lblGeoStart;
		private System.Windows.Forms.Label lblX;
		private System.Windows.Forms.Label lblY;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.NumericUpDown nudCutDigits;
		private System.Windows.Forms.RadioButton rbCompareAsText;
		private System.Windows.Forms.RadioButton rbNumeric;
		private System.Windows.Forms.Button btnRefresh;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
		private System.Windows.Forms.Panel pnlStart;
		private System.Windows.Forms.Panel pnlEnd;
		private System.Windows.Forms.Panel pnlSettings;
		private System.Windows.Forms.CheckBox ckbAdvanced;
		private System.Windows.Forms.Label lbCity3;
		private System.Windows.Forms.Label lbCity;
		private System.Windows.Forms.Label lbCity2;
		private System.Windows.Forms.TrackBar tbCity;
		private System.Windows.Forms.Label lbStreet;
		private System.Windows.Forms.Label lbStreet3;
		private System.Windows.Forms.Label lbStreet2;
		private System.Windows.Forms.TrackBar tbStreet;
		/// <summary>
		/// Created with the field, so it exists before the constructor body runs. Its Interval and
		/// Tick handler are set only at the end of the constructor, after the stored trackbar
		/// qualities are applied.
		/// </summary>
		private System.Windows.Forms.Timer _DragTimer = new System.Windows.Forms.Timer();
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
		private System.Windows.Forms.RadioButton rbIPAddress;
		private System.Windows.Forms.Panel pnlIP;
		private System.Windows.Forms.ComboBox cbEndIP;
		private System.Windows.Forms.ComboBox cbStartIP;
		private System.Windows.Forms.Label lbEndColIP;
		private System.Windows.Forms.Label lbEndIP;
		private System.Windows.Forms.Label lblIPAddressStartPoint;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.CheckBox ckbUsePOBoxData;
        private System.Windows.Forms.ComboBox cbNotFoundAction;
		private System.Windows.Forms.Label label8;
        private System.Windows.Forms.CheckedListBox clbGeocoders;
        private System.Windows.Forms.CheckBox ckbAllGeocoders;
        private System.Windows.Forms.ToolTip toolTip1;
        private Infragistics.Win.Misc.UltraPopupControlContainer ultraPopupControlContainer1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Panel panel2;
        private Infragistics.Win.Misc.UltraDropDownButton ultraDropDownButton1;
        private FlowLayoutPanel flowLayoutPanel3;
        private Panel panel5;

		/// <summary>
		/// Null until Initialize is called. btnRefresh_Click, GeocodeAction_ValidateStep and
		/// GetDefaultMatchLayers dereference it without a check, so Initialize has to come first.
		/// </summary>
		private DynamicImportHandler _DataHandler;

		public GeocodeAction()
		{
			// Creates every control and wires its handlers, so every later line that sets Checked
			// or Value already raises the events handled below.
			InitializeComponent();
			
			// Must follow InitializeComponent, which assigns a fixed title and description that
			// these string-table lookups replace. It also builds the two item arrays that
			// rbCompare_CheckedChanged needs.
			InitializeStrings();

			// While _Initializing is true, Handle_Changed and Handle_tb_Changed do not schedule an
			// importer update, so the defaults below are set without pushing half-built settings.
			_Initializing = true;
			// Checking this radio fires rbCompare_CheckedChanged, which fills cbNotFoundAction
			// with the text-mode items. The item arrays from InitializeStrings must exist before
			// this line.
			rbCompareAsText.Checked = true;
			// Passing this as the sender skips the unchecked-sender guard, so panel visibility is
			// synced to the current radio states even though no radio raised an event. Its
			// UpdateDataImporter call runs while _Initializing is still true.
			rb_CheckedChanged(this, null);
			// The designer starts this checked, so setting it false fires
			// ckbAdvanced_CheckedChanged and hides the quality trackbars and their labels.
			ckbAdvanced.Checked = false;
			// Set while _Initializing is true, so the stored qualities start no drag timer: its tick
			// would write this step's settings, before the step was ever shown, to the importer (an
			// empty second match among them). Both trackbars have a Maximum of 100, and the
			// TrackBar throws if a stored quality lies outside 0..100.
			tbCity.Value = TaskSettings.GeocodeCityQuality;
			tbStreet.Value = TaskSettings.GeocodeStreetQuality;
			_Initializing = false;

			// Debounce for the quality trackbars. Dragging raises ValueChanged for every step, but
			// the importer is updated only once 200 ms pass with no further change.
			_DragTimer.Interval = 200;
            // Attached once here; the handler stops the timer on each tick.
            _DragTimer.Tick += new EventHandler(Handle_DragTimer_Tick);
		}

		// Translations 
		private void InitializeStrings()
		{
			StepTitle = GuiManager.StringTable.Get("DynamicImportWizard_GeocodeAction_Title");
			StepDescription = GuiManager.StringTable.Get("DynamicImportWizard_GeocodeAction_Description");

			// The geocoder list takes its tooltip from the same string table as the step title and
			// description.
			this.toolTip1.SetToolTip(this.clbGeocoders, GuiManager.StringTable.Get("DynamicImportWizard_MultipleGeocodersAreSlow"));

			// Order matters here. Index 0 is Exact, which rbCompare_CheckedChanged falls back to,
			// and only this numeric list carries Nearest as a fourth entry.
			_NumericModeItems = new MatchTypeWrapper[4];
			_NumericModeItems[0] = new MatchTypeWrapper();
			_NumericModeItems[0].MatchType = MatchType.Exact;
			_NumericModeItems[0].Text = GuiManager.StringTable.Get("MatchExactSaveErrors", null);
			_NumericModeItems[1] = new MatchTypeWrapper();
			_NumericModeItems[1].MatchType = MatchType.Next;
			_NumericModeItems[1].Text = GuiManager.StringTable.Get("MatchNext", null);
			_NumericModeItems[2] = new MatchTypeWrapper();
			_NumericModeItems[2].MatchType = MatchType.Prev;
			_NumericModeItems[2].Text = GuiManager.StringTable.Get("MatchPrevious", null);
			_NumericModeItems[3] = new MatchTypeWrapper();
			_NumericModeItems[3].MatchType = MatchType.Nearest;
			_NumericModeItems[3].Text = GuiManager.StringTable.Get("MatchNearest", null);

			// The first three entries match the numeric list in the same order, so Exact, Next and
			// Previous keep their index when the mode changes.
			_TextModeItems = new MatchTypeWrapper[3];
			_TextModeItems[0] = new MatchTypeWrapper();
			_TextModeItems[0].MatchType = MatchType.Exact;
			_TextModeItems[0].Text = GuiManager.StringTable.Get("MatchExactSaveErrors", null);
			_TextModeItems[1] = new MatchTypeWrapper();
			_TextModeItems[1].MatchType = MatchType.Next;
			_TextModeItems[1].Text = GuiManager.StringTable.Get("MatchNext", null);
			_TextModeItems[2] = new MatchTypeWrapper();
			_TextModeItems[2].MatchType = MatchType.Prev;
			_TextModeItems[2].Text = GuiManager.StringTable.Get("MatchPrevious", null);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					// components holds what was created with it in InitializeComponent, the
					// tooltip and the popup container. Child controls are disposed by base.Dispose
					// through the Controls collection.
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		public void Initialize(DynamicImportHandler dataHandler)
		{
			// Stores the reference as given, with no null check; calling it again replaces the
			// handler.
			_DataHandler = dataHandler;
		}

		private void rb_CheckedChanged(object sender, System.EventArgs e)
		{
			// CheckedChanged fires for both the radio being unchecked and the one being checked.
			// Only the newly checked one is handled, so the work runs once per switch.
			if (sender is RadioButton && !((RadioButton)sender).Checked)
			{
				return;
			}

			// The four location radios share flowLayoutPanel2, so at most one is checked and at
			// most one panel shows. With none checked, all four panels stay hidden.
			pnlAddress.Visible = rbAddress.Checked;
			pnlCoordinates.Visible = rbGeoData.Checked;
			pnlMatch.Visible = rbMatchLayer.Checked;
			pnlIP.Visible = rbIPAddress.Checked;

			// Runs once per switch, for the radio that became checked.
			UpdateDataImporter();
		}

		/// <summary>
		/// True if any available background project has the geocoder's country code and is listed
		/// in the application's default background projects.
		/// </summary>
		private bool IsDefaultBGProject(IAddressLocator geocoder)
		{
			BackgroundProject[] bgp = GuiComponentAccessor.Instance.RegioApplication.BackgroundProjectTree.AvailableBackgroundProjects;
			bool defaultBGpresent = false;
			foreach (BackgroundProject current in bgp)
			{
				// A project counts only when both tests hold: its country code equals the
				// geocoder's, and its key appears in DefaultBackgroundProjects. The loop stops at
				// the first such project, and an empty project array gives false.
				if (current.CountryCode == geocoder.CountryCode && Array.IndexOf<string>(GuiComponentAccessor.Instance.RegioApplication.Settings.DefaultBackgroundProjects, current.BackgroundProjectKey) >= 0)
				{
					defaultBGpresent = true;
					break;
				}
			}
			return defaultBGpresent;
		}

		private void cbLayer_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// String items are the captions added by GetDefaultMatchLayers. When one is picked,
			// the selection moves to the next item, which is the wrapped postcode layer. A caption
			// in the last position stays selected.
			if (cbLayer.SelectedItem is string)
			{
				//string-items are only used as visual separators in the dropdown combobox, so no awt need to set the selectedindex here.
				//but if user-drag has been done with mouse, then we have to proceed to the next item. This can happen if user clicks on dropdown-button.
				if (cbLayer.SelectedIndex < cbLayer.Items.Count - 1)
				{   //proceed to next combobox-item
					cbLayer.SelectedIndex++;    //here the next combobox-item has to be LayerWrapper
				}

				return;
			}

            Layer layer = GetSelectedLayer();
			bool openedLocal = false;

			if(layer == null)
			{
				return;
			}
			// A layer that is not open is loaded only to read its columns. It is closed again at
			// the end only if it was opened here.
			if(!layer.IsLocalOpen)
			{
				// The layer must be loaded before its Columns are read below.
				layer.Project.LoadResource(layer);
				openedLocal = true;
			}

			// The list is rebuilt on every layer choice. Setting index 0 below raises
			// cbMatchCol.SelectedIndexChanged, which reaches Handle_Changed and so
			// SetCompareOption and the importer update. A layer without columns leaves the list
			// empty, and no update is triggered from here.
			cbMatchCol.Items.Clear();
			foreach(Column col in layer.Columns)
			{
				cbMatchCol.Items.Add(new ColumnWrapper(col));
			}

			if (cbMatchCol.Items.Count > 0)
			{
				cbMatchCol.SelectedIndex = 0;
			}

			// The PO box option can be used only with layers that support additional matchings.
			if(layer.SupportsAdditionalMatchings)
			{
				ckbUsePOBoxData.Enabled = true;
			}
			else
			{
				ckbUsePOBoxData.Enabled = false;
			}

			// The layer is closed only after its columns and PO box support have been read, and
			// only when this handler opened it, so a layer that was already open stays open.
			if(openedLocal)
			{
				layer.Project.CloseResource(layer);
			}
		}

        /// <summary>
        /// Project layers sit directly in cbLayer, while background layers are wrapped. Captions
        /// and an empty selection give null.
        /// </summary>
        private Layer GetSelectedLayer()
        {
            // Project layers are tested first. A caption string matches neither type and falls
            // through to null.
            if (cbLayer.SelectedItem is Layer)
            {
                return (Layer)cbLayer.SelectedItem;

            }
            else if (cbLayer.SelectedItem is DefaultLayerWrapper)
            {
                return ((DefaultLayerWrapper)cbLayer.SelectedItem).Layer;
            }
            return null;
        }

        private void Handle_Changed(object sender, System.EventArgs e)
        {
            // The previous flag is saved and restored rather than cleared, so a call that arrives
            // during the constructor's setup keeps _Initializing set when it returns.
            bool defSet = _Initializing;
            _Initializing = true;

            // Only the two source columns and the match column change the compare option; other
            // senders go straight to the update check below.
            if (sender == cbSourceStart || sender == cbSourceEnd || sender == cbMatchCol)
            {
                SetCompareOption();
            }

            _Initializing = defSet;

            // While rbCompare_CheckedChanged rebuilds cbNotFoundAction, its SelectedIndexChanged
            // lands here. The update is skipped because that method updates the importer once when
            // it finishes.
            if (!_SetCompareOption && !_SetNotFoundActions)
            {
                UpdateDataImporter();
            }
        }

		private void btnRefresh_Click(object sender, System.EventArgs e)
		{
			// Requires Initialize to have run, since the handler is asked to recompute the
			// matching.
			_DataHandler.FireMatchingChanged();
		}

		private void GeocodeAction_ValidateStep(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// The neighbouring steps are looked up again on every validation, because the wizard
			// decides them from the current settings. The step stays open when the settings check
			// reports a problem.
			PreviousStep = ((DynamicImportWizard)this.Wizard).GetPreviousStep(this);
			NextStep = ((DynamicImportWizard)this.Wizard).GetNextStep(this);
			e.Cancel = this.CancelAfterCheckSettings(false);
			// The rows are placed while the next steps show their preview.
			if (!e.Cancel)
				_DataHandler.StartMatching();
		}

		#region Helper methods


		/// <summary>
		/// The list holds the project's layers, sorted and excluding the import target and
		/// layers of unknown type. For each background project that has default layers, it then adds a
		/// caption string followed by its wrapped postcode layer, for example [A, B, "caption",
		/// wrapper].
		/// </summary>
		private object[] GetDefaultMatchLayers()
		{
			List<object> result = new List<object>();
			List<Layer> layerList = new List<Layer>();
			
            // Layers are read by index from the live project list. The import target and any
            // RectangleLayer are left out.
            for (int i = 0; i < GuiComponentAccessor.Instance.RegioApplication.Project.Layers.Count; i++)
            {
                if (GuiComponentAccessor.Instance.RegioApplication.Project.Layers[i] != _DataHandler.TargetLayer
                    && GuiComponentAccessor.Instance.RegioApplication.Project.Layers[i].Type != LayerType.RectangleLayer)
                {
                    layerList.Add(GuiComponentAccessor.Instance.RegioApplication.Project.Layers[i]);
                }
            }

			// Only the project layers are sorted. Background entries are appended afterwards, in
			// the order of AvailableBackgroundProjects.
			layerList.Sort(new LayerComparer());
			foreach(Layer curLayer in layerList)
			{
				result.Add(curLayer);
			}

			BackgroundProject[] bgp = GuiComponentAccessor.Instance.RegioApplication.BackgroundProjectTree.AvailableBackgroundProjects;
			foreach(BackgroundProject curBgp in bgp)
			{
				Layer[] bgLayers = curBgp.GetDefaultLayers();
				if(bgLayers != null && bgLayers.Length > 0)
				{
					Layer postcodeLayer = ImportTools.GetPostcodeLayer(bgLayers);
					// The caption goes in before its wrapper, which lets
					// cbLayer_SelectedIndexChanged step from a picked caption to the next item.
					// Each background project with default layers adds exactly these two entries.
					result.Add(GuiManager.StringTable.Get("DefaultLayerHGP", curBgp.BackgroundProjectName));
					result.Add(new DefaultLayerWrapper(postcodeLayer));
				}
			}

			// With no eligible project layers and no background defaults, the result is an empty
			// array.
			return result.ToArray();
		}

		private void ckbAdvanced_CheckedChanged(object sender, System.EventArgs e)
		{
			// Only visibility changes here; the trackbar values are left as they are.
			lbCity.Visible = ckbAdvanced.Checked;
			lbCity2.Visible = ckbAdvanced.Checked;
			lbCity3.Visible = ckbAdvanced.Checked;
			tbCity.Visible = ckbAdvanced.Checked;
			lbStreet.Visible = ckbAdvanced.Checked;
			lbStreet2.Visible = ckbAdvanced.Checked;
			lbStreet3.Visible = ckbAdvanced.Checked;
			tbStreet.Visible = ckbAdvanced.Checked;
		}

		#endregion

		private void GeocodeAction_SizeChanged(object sender, System.EventArgs e)
		{
			foreach(Control curCtrl in this.flowLayoutPanel1.Controls)
			{
				// The flow panels do not stretch their children, so each child is sized to the
				// panel's width by hand. In flowLayoutPanel3 the children are kept 8 pixels
				// narrower.
				curCtrl.Width = this.flowLayoutPanel1.Width;
			}
			foreach(Control curCtrl in this.flowLayoutPanel3.Controls)
			{
				curCtrl.Width = this.flowLayoutPanel3.Width-8; 
			}
		}

		#region NotFound Actions

		//optimize performance
		private bool _SetCompareOption;
		/// <summary>
		/// Handle_Changed reads both flags and skips its update while either is set.
		/// rbCompare_CheckedChanged sets _SetNotFoundActions for the length of its list swap.
		/// </summary>
		private bool _SetNotFoundActions;

		/// <summary>
		/// Built once in InitializeStrings and reused on every swap, so cbNotFoundAction always
		/// receives the same wrapper objects.
		/// </summary>
		private MatchTypeWrapper[] _TextModeItems;
		private MatchTypeWrapper[] _NumericModeItems;

		private void rbCompare_CheckedChanged(object sender, System.EventArgs e)
		{
			// Unlike rb_CheckedChanged, a sender that is not a radio is rejected too, so this
			// handler runs only from the two compare radios.
			if (!(sender is RadioButton) || !((RadioButton)sender).Checked)
			{
				return;
			}
		
			// This flag suppresses the per-item updates from Handle_Changed while the list is
			// swapped.
			_SetNotFoundActions = true;

			// The chosen action is kept across the swap when the new list contains it. Nearest
			// exists only in the numeric list, so switching to text falls back to index 0, which
			// is Exact.
			MatchType curSel = MatchType.Exact;
			if(cbNotFoundAction.SelectedItem != null)
			{
				curSel = ((MatchTypeWrapper)cbNotFoundAction.SelectedItem).MatchType;
			}
		
			// Clearing drops the selection and raises SelectedIndexChanged into Handle_Changed,
			// which skips its update because the flag is set.
			cbNotFoundAction.Items.Clear();
			if(rbCompareAsText.Checked)
			{
				cbNotFoundAction.Items.AddRange(_TextModeItems);
			}
			else
			{
				cbNotFoundAction.Items.AddRange(_NumericModeItems);
			}
		
			// Example: with Next chosen in numeric mode and text then checked, curSel is Next. It
			// is found at index 1 of the text list and selected there.
			for(int i = 0;i < cbNotFoundAction.Items.Count;i++)
			{
				if(curSel == ((MatchTypeWrapper)cbNotFoundAction.Items[i]).MatchType)
				{
					cbNotFoundAction.SelectedIndex = i;
					break;
				}
			}
			if(cbNotFoundAction.SelectedItem == null)
			{
				cbNotFoundAction.SelectedIndex = 0;
			}
		
			_SetNotFoundActions = false;			
			// One update, made after the flag is cleared, covers the whole swap.
			this.UpdateDataImporter();
		}
		
		#endregion

		#region SetLocation Options

		private void btnMatchOptions_Click(object sender, System.EventArgs e)
		{
		}

		#endregion

		#region Quality Trackbars
		private void Handle_tb_Changed(object sender, System.EventArgs e)
		{
 
			// True only while the constructor applies the stored qualities and while
			// Handle_Changed runs SetCompareOption.
			if(_Initializing)
			{
 
				return;
 
			}
 
			// Stop followed by Start restarts the 200 ms interval, so the tick fires only after
			// the user stops moving the trackbar.
			_DragTimer.Stop();
 
			_DragTimer.Start();
 
		}
		private void Handle_DragTimer_Tick(object sender, System.EventArgs e)
		{
			// The timer is one-shot per burst of changes. It stops itself so the importer is not
			// updated again every 200 ms.
			_DragTimer.Stop();
			this.UpdateDataImporter();
		}
		#endregion

		/// <summary>
		/// Set while clbGeocoders_SelectedIndexChanged writes the summary state, and read by
		/// ckbAllGeocoders_CheckedChanged so that it ignores that change.
		/// </summary>
		private bool _SettingAllCkb;

		private void clbGeocoders_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// _SettingAllCkb keeps ckbAllGeocoders_CheckedChanged from applying the summary state
			// back to every item. The summary is Unchecked when no items are checked, Checked when
			// all are, and Indeterminate otherwise. An empty list counts as unchecked.
			this._SettingAllCkb = true;
			// Example: with four geocoders and two checked, neither count test holds and the box
			// shows Indeterminate. With four of four checked, it shows Checked.
			if(clbGeocoders.CheckedItems.Count == 0)
			{
				ckbAllGeocoders.CheckState = CheckState.Unchecked;
			}
			else if(clbGeocoders.CheckedItems.Count == clbGeocoders.Items.Count)
			{
				ckbAllGeocoders.CheckState = CheckState.Checked;
			}
			else
			{
				ckbAllGeocoders.CheckState = CheckState.Indeterminate;
			}
			this._SettingAllCkb = false;
			// Runs after the flag is cleared, once per selection change, whatever summary state
			// resulted.
			this.UpdateDataImporter();
		}

		// invoked from form
		private void ckbAllGeocoders_CheckedChanged(object sender, System.EventArgs e)
		{
			if(this._SettingAllCkb)
			{
				return;
			}

			// Indeterminate changes no items, so only Checked and Unchecked set all items and
			// update the importer.
			if(ckbAllGeocoders.CheckState == CheckState.Checked)
			{
				// SetItemChecked changes the check state but not the selection, so
				// clbGeocoders_SelectedIndexChanged is not raised per item. The importer is
				// updated once, after the loop.
				for(int i = 0;i < clbGeocoders.Items.Count;i++)
				{
					clbGeocoders.SetItemChecked(i, true);
				}
				this.UpdateDataImporter();
			}
			else if(ckbAllGeocoders.CheckState == CheckState.Unchecked)
			{
				for(int i = 0;i < clbGeocoders.Items.Count;i++)
				{
					clbGeocoders.SetItemChecked(i, false);
				}
				this.UpdateDataImporter();
			}
		}

        private void ultraPopupControlContainer1_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Sets the popup panel's background to white each time it opens, matching the white
            // step and the white info button.
            this.ultraPopupControlContainer1.PopupControl.BackColor = Color.White;
        }

		#region Component Designer generated code

		/// <summary>
		/// Designer layout. All address, coordinate, IP and source combos, plus cbMatchCol,
		/// nudCutDigits, ckbUsePOBoxData and cbNotFoundAction, report to Handle_Changed, while
		/// cbLayer has its own handler. The trackbars go to Handle_tb_Changed, the four location
		/// radios to rb_CheckedChanged and the two compare radios to rbCompare_CheckedChanged. It
		/// starts ckbAdvanced checked and both trackbars at 50 on a 0..100 range. It also sets a
		/// fixed step text, NextStep and PreviousStep, which InitializeStrings and
		/// GeocodeAction_ValidateStep later replace.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GeocodeAction));
			Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
			this.rbAddress = new System.Windows.Forms.RadioButton();
			this.rbGeoData = new System.Windows.Forms.RadioButton();
			this.rbMatchLayer = new System.Windows.Forms.RadioButton();
			this.pnlAddress = new System.Windows.Forms.Panel();
			this.clbGeocoders = new System.Windows.Forms.CheckedListBox();
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.pnlStart = new System.Windows.Forms.Panel();
			this.lbAddressStartpoint = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.cbStartCity = new System.Windows.Forms.ComboBox();
			this.label5 = new System.Windows.Forms.Label();
			this.cbStartZip = new System.Windows.Forms.ComboBox();
			this.label6 = new System.Windows.Forms.Label();
			this.cbStartStreet = new System.Windows.Forms.ComboBox();
			this.pnlEnd = new System.Windows.Forms.Panel();
			this.lbAddressEndpoint = new System.Windows.Forms.Label();
			this.cbEndCity = new System.Windows.Forms.ComboBox();
			this.lbEndStreet = new System.Windows.Forms.Label();
			this.lbEndPLZ = new System.Windows.Forms.Label();
			this.cbEndZip = new System.Windows.Forms.ComboBox();
			this.lbEndCity = new System.Windows.Forms.Label();
			this.cbEndStreet = new System.Windows.Forms.ComboBox();
			this.pnlSettings = new System.Windows.Forms.Panel();
			this.lbStreet = new System.Windows.Forms.Label();
			this.lbStreet3 = new System.Windows.Forms.Label();
			this.lbStreet2 = new System.Windows.Forms.Label();
			this.tbStreet = new System.Windows.Forms.TrackBar();
			this.lbCity3 = new System.Windows.Forms.Label();
			this.lbCity = new System.Windows.Forms.Label();
			this.lbCity2 = new System.Windows.Forms.Label();
			this.tbCity = new System.Windows.Forms.TrackBar();
			this.ckbAdvanced = new System.Windows.Forms.CheckBox();
			this.ckbAllGeocoders = new System.Windows.Forms.CheckBox();
			this.label2 = new System.Windows.Forms.Label();
			this.pnlMatch = new System.Windows.Forms.Panel();
			this.flowLayoutPanel3 = new System.Windows.Forms.FlowLayoutPanel();
			this.label9 = new System.Windows.Forms.Label();
			this.cbLayer = new System.Windows.Forms.ComboBox();
			this.label11 = new System.Windows.Forms.Label();
			this.cbMatchCol = new System.Windows.Forms.ComboBox();
			this.lblLayerStartPoint = new System.Windows.Forms.Label();
			this.cbSourceStart = new System.Windows.Forms.ComboBox();
			this.lblLayerEndPoint = new System.Windows.Forms.Label();
			this.cbSourceEnd = new System.Windows.Forms.ComboBox();
			this.panel5 = new System.Windows.Forms.Panel();
			this.rbNumeric = new System.Windows.Forms.RadioButton();
			this.rbCompareAsText = new System.Windows.Forms.RadioButton();
			this.nudCutDigits = new System.Windows.Forms.NumericUpDown();
			this.ckbUsePOBoxData = new System.Windows.Forms.CheckBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.cbNotFoundAction = new System.Windows.Forms.ComboBox();
			this.pnlCoordinates = new System.Windows.Forms.Panel();
			this.cbGeoEndY = new System.Windows.Forms.ComboBox();
			this.cbGeoEndX = new System.Windows.Forms.ComboBox();
			this.cbGeoStartY = new System.Windows.Forms.ComboBox();
			this.cbGeoStartX = new System.Windows.Forms.ComboBox();
			this.lbEndX = new System.Windows.Forms.Label();
			this.lbEndY = new System.Windows.Forms.Label();
			this.lblGeoEnd = new System.Windows.Forms.Label();
			this.lblGeoStart = new System.Windows.Forms.Label();
			this.lblX = new System.Windows.Forms.Label();
			this.lblY = new System.Windows.Forms.Label();
			this.btnRefresh = new System.Windows.Forms.Button();
			this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
			this.rbIPAddress = new System.Windows.Forms.RadioButton();
			this.pnlIP = new System.Windows.Forms.Panel();
			this.cbEndIP = new System.Windows.Forms.ComboBox();
			this.cbStartIP = new System.Windows.Forms.ComboBox();
			this.lbEndColIP = new System.Windows.Forms.Label();
			this.lbEndIP = new System.Windows.Forms.Label();
			this.lblIPAddressStartPoint = new System.Windows.Forms.Label();
			this.label14 = new System.Windows.Forms.Label();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.ultraPopupControlContainer1 = new Infragistics.Win.Misc.UltraPopupControlContainer(this.components);
			this.panel1 = new System.Windows.Forms.Panel();
			this.label10 = new System.Windows.Forms.Label();
			this.label12 = new System.Windows.Forms.Label();
			this.label15 = new System.Windows.Forms.Label();
			this.panel4 = new System.Windows.Forms.Panel();
			this.panel3 = new System.Windows.Forms.Panel();
			this.panel2 = new System.Windows.Forms.Panel();
			this.ultraDropDownButton1 = new Infragistics.Win.Misc.UltraDropDownButton();
			this.pnlAddress.SuspendLayout();
			this.flowLayoutPanel1.SuspendLayout();
			this.pnlStart.SuspendLayout();
			this.pnlEnd.SuspendLayout();
			this.pnlSettings.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.tbStreet)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.tbCity)).BeginInit();
			this.pnlMatch.SuspendLayout();
			this.flowLayoutPanel3.SuspendLayout();
			this.panel5.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudCutDigits)).BeginInit();
			this.pnlCoordinates.SuspendLayout();
			this.flowLayoutPanel2.SuspendLayout();
			this.pnlIP.SuspendLayout();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// rbAddress
			// 
			resources.ApplyResources(this.rbAddress, "rbAddress");
			this.rbAddress.Name = "rbAddress";
			this.rbAddress.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
			// 
			// rbGeoData
			// 
			resources.ApplyResources(this.rbGeoData, "rbGeoData");
			this.rbGeoData.Name = "rbGeoData";
			this.rbGeoData.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
			// 
			// rbMatchLayer
			// 
			resources.ApplyResources(this.rbMatchLayer, "rbMatchLayer");
			this.rbMatchLayer.Name = "rbMatchLayer";
			this.rbMatchLayer.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
			// 
			// pnlAddress
			// 
			resources.ApplyResources(this.pnlAddress, "pnlAddress");
			this.pnlAddress.Controls.Add(this.clbGeocoders);
			this.pnlAddress.Controls.Add(this.flowLayoutPanel1);
			this.pnlAddress.Controls.Add(this.ckbAllGeocoders);
			this.pnlAddress.Controls.Add(this.label2);
			this.pnlAddress.Name = "pnlAddress";
			// 
			// clbGeocoders
			// 
			resources.ApplyResources(this.clbGeocoders, "clbGeocoders");
			this.clbGeocoders.CheckOnClick = true;
			this.clbGeocoders.FormattingEnabled = true;
			this.clbGeocoders.Name = "clbGeocoders";
			this.clbGeocoders.Sorted = true;
			this.clbGeocoders.SelectedIndexChanged += new System.EventHandler(this.clbGeocoders_SelectedIndexChanged);
			// 
			// flowLayoutPanel1
			// 
			resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
			this.flowLayoutPanel1.Controls.Add(this.pnlStart);
			this.flowLayoutPanel1.Controls.Add(this.pnlEnd);
			this.flowLayoutPanel1.Controls.Add(this.pnlSettings);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			// 
			// pnlStart
			// 
			resources.ApplyResources(this.pnlStart, "pnlStart");
			this.pnlStart.Controls.Add(this.lbAddressStartpoint);
			this.pnlStart.Controls.Add(this.label4);
			this.pnlStart.Controls.Add(this.cbStartCity);
			this.pnlStart.Controls.Add(this.label5);
			this.pnlStart.Controls.Add(this.cbStartZip);
			this.pnlStart.Controls.Add(this.label6);
			this.pnlStart.Controls.Add(this.cbStartStreet);
			this.flowLayoutPanel1.SetFlowBreak(this.pnlStart, true);
			this.pnlStart.Name = "pnlStart";
			// 
			// lbAddressStartpoint
			// 
			resources.ApplyResources(this.lbAddressStartpoint, "lbAddressStartpoint");
			this.lbAddressStartpoint.Name = "lbAddressStartpoint";
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// cbStartCity
			// 
			resources.ApplyResources(this.cbStartCity, "cbStartCity");
			this.cbStartCity.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbStartCity.DropDownWidth = 230;
			this.cbStartCity.Name = "cbStartCity";
			this.cbStartCity.SelectedIndexChanged += new System.EventHandler(this.Handle_Changed);
			// 
			// label5
			// 
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			// 
			// cbStartZip
			// 
			resources.ApplyResources(this.cbStartZip, "cbStartZip");
			this.cbStartZip.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbStartZip.DropDownWidth = 230;
			this.cbStartZip.Name = "cbStartZip";
			this.cbStartZip.SelectedIndexChanged += new System.EventHandler(this.Handle_Changed);
			// 
			// label6
			// 
			resources.ApplyResources(this.label6, "label6");
			this.label6.Name = "label6";
			// 
			// cbStartStreet
			// 
			resources.ApplyResources(this.cbStartStreet, "cbStartStreet");
			this.cbStartStreet.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbStartStreet.DropDownWidth = 230;
			this.cbStartStreet.Name = "cbStartStreet";
			this.cbStartStreet.SelectedIndexChanged += new System.EventHandler(this.Handle_Changed);
			// 
			// pnlEnd
			// 
			resources.ApplyResources(this.pnlEnd, "pnlEnd");
			this.pnlEnd.Controls.Add(this.lbAddressEndpoint);
			this.pnlEnd.Controls.Add(this.cbEndCity);
			this.pnlEnd.Controls.Add(this.lbEndStreet);
			this.pnlEnd.Controls.Add(this.lbEndPLZ);
			this.pnlEnd.Controls.Add(this.cbEndZip);
			this.pnlEnd.Controls.Add(this.lbEndCity);
			this.pnlEnd.Controls.Add(this.cbEndStreet);
			this.flowLayoutPanel1.SetFlowBreak(this.pnlEnd, true);
			this.pnlEnd.Name = "pnlEnd";
			// 
			// lbAddressEndpoint
			// 
			resources.ApplyResources(this.lbAddressEndpoint, "lbAddressEndpoint");
			this.lbAddressEndpoint.Name = "lbAddressEndpoint";
			// 
			// cbEndCity
			// 
			resources.ApplyResources(this.cbEndCity, "cbEndCity");
			this.cbEndCity.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbEndCity.DropDownWidth = 230;
			this.cbEndCity.Name = "cbEndCity";
			this.cbEndCity.SelectedIndexChanged += new System.EventHandler(this.Handle_Changed);
			// 
			// lbEndStreet
			// 
			resources.ApplyResources(this.lbEndStreet, "lbEndStreet");
			this.lbEndStreet.Name = "lbEndStreet";
			// 
			// lbEndPLZ
			// 
			resources.ApplyResources(this.lbEndPLZ, "lbEndPLZ");
			this.lbEndPLZ.Name = "lbEndPLZ";
			// 
			// cbEndZip
			// 
			resources.ApplyResources(this.cbEndZip, "cbEndZip");
			this.cbEndZip.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbEndZip.DropDownWidth = 230;
			this.cbEndZip.Name = "cbEndZip";
			this.cbEndZip.SelectedIndexChanged += new System.EventHandler(this.Handle_Changed);
			// 
			// lbEndCity
			// 
			resources.ApplyResources(this.lbEndCity, "lbEndCity");
			this.lbEndCity.Name = "lbEndCity";
			// 
			// cbEndStreet
			// 
			resources.ApplyResources(this.cbEndStreet, "cbEndStreet");
			this.cbEndStreet.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbEndStreet.DropDownWidth = 230;
			this.cbEndStreet.Name = "cbEndStreet";
			this.cbEndStreet.SelectedIndexChanged += new System.EventHandler(this.Handle_Changed);
			// 
			// pnlSettings
			// 
			this.pnlSettings.Controls.Add(this.lbStreet);
			this.pnlSettings.Controls.Add(this.lbStreet3);
			this.pnlSettings.Controls.Add(this.lbStreet2);
			this.pnlSettings.Controls.Add(this.tbStreet);
			this.pnlSettings.Controls.Add(this.lbCity3);
			this.pnlSettings.Controls.Add(this.lbCity);
			this.pnlSettings.Controls.Add(this.lbCity2);
			this.pnlSettings.Controls.Add(this.tbCity);
			this.pnlSettings.Controls.Add(this.ckbAdvanced);
			resources.ApplyResources(this.pnlSettings, "pnlSettings");
			this.pnlSettings.Name = "pnlSettings";
			// 
			// lbStreet
			// 
			resources.ApplyResources(this.lbStreet, "lbStreet");
			this.lbStreet.Name = "lbStreet";
			// 
			// lbStreet3
			// 
			resources.ApplyResources(this.lbStreet3, "lbStreet3");
			this.lbStreet3.Name = "lbStreet3";
			// 
			// lbStreet2
			// 
			resources.ApplyResources(this.lbStreet2, "lbStreet2");
			this.lbStreet2.Name = "lbStreet2";
			// 
			// tbStreet
			// 
			resources.ApplyResources(this.tbStreet, "tbStreet");
			this.tbStreet.Maximum = 100;
			this.tbStreet.Name = "tbStreet";
			this.tbStreet.TickFrequency = 10;
			this.tbStreet.Value = 50;
			this.tbStreet.ValueChanged += new System.EventHandler(this.Handle_tb_Changed);
			// 
			// lbCity3
			// 
			resources.ApplyResources(this.lbCity3, "lbCity3");
			this.lbCity3.Name = "lbCity3";
			// 
			// lbCity
			// 
			resources.ApplyResources(this.lbCity, "lbCity");
			this.lbCity.Name = "lbCity";
			// 
			// lbCity2
			// 
			resources.ApplyResources(this.lbCity2, "lbCity2");
			this.lbCity2.Name = "lbCity2";
			// 
			// tbCity
			// 
			resources.ApplyResources(this.tbCity, "tbCity");
			this.tbCity.Maximum = 100;
			this.tbCity.Name = "tbCity";
			this.tbCity.TickFrequency = 10;
			this.tbCity.Value = 50;
			this.tbCity.ValueChanged += new System.EventHandler(this.Handle_tb_Changed);
			// 
			// ckbAdvanced
			// 
			resources.ApplyResources(this.ckbAdvanced, "ckbAdvanced");
			this.ckbAdvanced.Checked = true;
			this.ckbAdvanced.CheckState = System.Windows.Forms.CheckState.Checked;
			this.ckbAdvanced.Name = "ckbAdvanced";
			this.ckbAdvanced.UseVisualStyleBackColor = true;
			this.ckbAdvanced.CheckedChanged += new System.EventHandler(this.ckbAdvanced_CheckedChanged);
			// 
			// ckbAllGeocoders
			// 
			resources.ApplyResources(this.ckbAllGeocoders, "ckbAllGeocoders");
			this.ckbAllGeocoders.Name = "ckbAllGeocoders";
			this.ckbAllGeocoders.UseVisualStyleBackColor = true;
			this.ckbAllGeocoders.CheckedChanged += new System.EventHandler(this.ckbAllGeocoders_CheckedChanged);
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// pnlMatch
			// 
			resources.ApplyResources(this.pnlMatch, "pnlMatch");
			this.pnlMatch.Controls.Add(this.flowLayoutPanel3);
			this.pnlMatch.Name = "pnlMatch";
			// 
			// flowLayoutPanel3
			// 
			resources.ApplyResources(this.flowLayoutPanel3, "flowLayoutPanel3");
			this.flowLayoutPanel3.Controls.Add(this.label9);
			this.flowLayoutPanel3.Controls.Add(this.cbLayer);
			this.flowLayoutPanel3.Controls.Add(this.label11);
			this.flowLayoutPanel3.Controls.Add(this.cbMatchCol);
			this.flowLayoutPanel3.Controls.Add(this.lblLayerStartPoint);
			this.flowLayoutPanel3.Controls.Add(this.cbSourceStart);
			this.flowLayoutPanel3.Controls.Add(this.lblLayerEndPoint);
			this.flowLayoutPanel3.Controls.Add(this.cbSourceEnd);
			this.flowLayoutPanel3.Controls.Add(this.panel5);
			this.flowLayoutPanel3.Controls.Add(this.label8);
			this.flowLayoutPanel3.Controls.Add(this.cbNotFoundAction);
			this.flowLayoutPanel3.Name = "flowLayoutPanel3";
			// 
			// label9
			// 
			resources.ApplyResources(this.label9, "label9");
			this.label9.Name = "label9";
			// 
			// cbLayer
			// 
			resources.ApplyResources(this.cbLayer, "cbLayer");
			this.cbLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbLayer.DropDownWidth = 230;
			this.cbLayer.Name = "cbLayer";
			this.cbLayer.SelectedIndexChanged += new System.EventHandler(this.cbLayer_SelectedIndexChanged);
			// 
			// label11
			// 
			resources.ApplyResources(this.label11, "label11");
			this.label11.Name = "label11";
			// 
			// cbMatchCol
			// 
			resources.ApplyResources(this.cbMatchCol, "cbMatchCol");
			this.cbMatchCol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbMatchCol.DropDownWidth = 230;
			this.cbMatchCol.Name = "cbMatchCol";
			this.cbMatchCol.SelectedIndexChanged += new System.EventHandler(this.Handle_Changed);
			// 
			// lblLayerStartPoint
			// 
			resources.ApplyResources(this.lblLayerStartPoint, "lblLayerStartPoint");
			this.lblLayerStartPoint.Name = "lblLayerStartPoint";
			// 
			// cbSourceStart
			// 
			resources.ApplyResources(this.cbSourceStart, "cbSourceStart");
			this.cbSourceStart.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbSourceStart.DropDownWidth = 230;
			this.cbSourceStart.Name = "cbSourceStart";
			this.cbSourceStart.SelectedIndexChanged += new System.EventHandler(this.Handle_Changed);
			// 
			// lblLayerEndPoint
			// 
			resources.ApplyResources(this.lblLayerEndPoint, "lblLayerEndPoint");
			this.lblLayerEndPoint.Name = "lblLayerEndPoint";
			// 
			// cbSourceEnd
			// 
			resources.ApplyResources(this.cbSourceEnd, "cbSourceEnd");
			this.cbSourceEnd.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbSourceEnd.DropDownWidth = 230;
			this.cbSourceEnd.Name = "cbSourceEnd";
			this.cbSourceEnd.SelectedIndexChanged += new System.EventHandler(this.Handle_Changed);
			// 
			// panel5
			// 
			this.panel5.Controls.Add(this.rbNumeric);
			this.panel5.Controls.Add(this.rbCompareAsText);
			this.panel5.Controls.Add(this.nudCutDigits);
			this.panel5.Controls.Add(this.ckbUsePOBoxData);
			this.panel5.Controls.Add(this.label3);
			this.panel5.Controls.Add(this.label7);
			resources.ApplyResources(this.panel5, "panel5");
			this.panel5.Name = "panel5";
			// 
			// rbNumeric
			// 
			resources.ApplyResources(this.rbNumeric, "rbNumeric");
			this.rbNumeric.Name = "rbNumeric";
			this.rbNumeric.TabStop = true;
			this.rbNumeric.UseVisualStyleBackColor = true;
			this.rbNumeric.CheckedChanged += new System.EventHandler(this.rbCompare_CheckedChanged);
			// 
			// rbCompareAsText
			// 
			resources.ApplyResources(this.rbCompareAsText, "rbCompareAsText");
			this.rbCompareAsText.Name = "rbCompareAsText";
			this.rbCompareAsText.TabStop = true;
			this.rbCompareAsText.UseVisualStyleBackColor = true;
			this.rbCompareAsText.CheckedChanged += new System.EventHandler(this.rbCompare_CheckedChanged);
			// 
			// nudCutDigits
			// 
			resources.ApplyResources(this.nudCutDigits, "nudCutDigits");
			this.nudCutDigits.Name = "nudCutDigits";
			this.nudCutDigits.ValueChanged += new System.EventHandler(this.Handle_Changed);
			// 
			// ckbUsePOBoxData
			// 
			resources.ApplyResources(this.ckbUsePOBoxData, "ckbUsePOBoxData");
			this.ckbUsePOBoxData.Name = "ckbUsePOBoxData";
			this.ckbUsePOBoxData.UseVisualStyleBackColor = true;
			this.ckbUsePOBoxData.CheckedChanged += new System.EventHandler(this.Handle_Changed);
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// label7
			// 
			resources.ApplyResources(this.label7, "label7");
			this.label7.Name = "label7";
			// 
			// label8
			// 
			resources.ApplyResources(this.label8, "label8");
			this.label8.Name = "label8";
			// 
			// cbNotFoundAction
			// 
			resources.ApplyResources(this.cbNotFoundAction, "cbNotFoundAction");
			this.cbNotFoundAction.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbNotFoundAction.FormattingEnabled = true;
			this.cbNotFoundAction.Name = "cbNotFoundAction";
			this.cbNotFoundAction.SelectedIndexChanged += new System.EventHandler(this.Handle_Changed);
			// 
			// pnlCoordinates
			// 
			resources.ApplyResources(this.pnlCoordinates, "pnlCoordinates");
			this.pnlCoordinates.Controls.Add(this.cbGeoEndY);
			this.pnlCoordinates.Controls.Add(this.cbGeoEndX);
			this.pnlCoordinates.Controls.Add(this.cbGeoStartY);
			this.pnlCoordinates.Controls.Add(this.cbGeoStartX);
			this.pnlCoordinates.Controls.Add(this.lbEndX);
			this.pnlCoordinates.Controls.Add(this.lbEndY);
			this.pnlCoordinates.Controls.Add(this.lblGeoEnd);
			this.pnlCoordinates.Controls.Add(this.lblGeoStart);
			this.pnlCoordinates.Controls.Add(this.lblX);
			this.pnlCoordinates.Controls.Add(this.lblY);
			this.pnlCoordinates.Name = "pnlCoordinates";
			// 
			// cbGeoEndY
			// 
			resources.ApplyResources(this.cbGeoEndY, "cbGeoEndY");
			this.cbGeoEndY.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbGeoEndY.DropDownWidth = 230;
			this.cbGeoEndY.Name = "cbGeoEndY";
			this.cbGeoEndY.SelectedIndexChanged += new System.EventHandler(this.Handle_Changed);
			// 
			// cbGeoEndX
			// 
			resources.ApplyResources(this.cbGeoEndX, "cbGeoEndX");
			this.cbGeoEndX.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbGeoEndX.DropDownWidth = 230;
			this.cbGeoEndX.Name = "cbGeoEndX";
			this.cbGeoEndX.SelectedIndexChanged += new System.EventHandler(this.Handle_Changed);
			// 
			// cbGeoStartY
			// 
			resources.ApplyResources(this.cbGeoStartY, "cbGeoStartY");
			this.cbGeoStartY.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbGeoStartY.DropDownWidth = 230;
			this.cbGeoStartY.Name = "cbGeoStartY";
			this.cbGeoStartY.SelectedIndexChanged += new System.EventHandler(this.Handle_Changed);
			// 
			// cbGeoStartX
			// 
			resources.ApplyResources(this.cbGeoStartX, "cbGeoStartX");
			this.cbGeoStartX.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbGeoStartX.DropDownWidth = 230;
			this.cbGeoStartX.Name = "cbGeoStartX";
			this.cbGeoStartX.SelectedIndexChanged += new System.EventHandler(this.Handle_Changed);
			// 
			// lbEndX
			// 
			resources.ApplyResources(this.lbEndX, "lbEndX");
			this.lbEndX.Name = "lbEndX";
			// 
			// lbEndY
			// 
			resources.ApplyResources(this.lbEndY, "lbEndY");
			this.lbEndY.Name = "lbEndY";
			// 
			// lblGeoEnd
			// 
			resources.ApplyResources(this.lblGeoEnd, "lblGeoEnd");
			this.lblGeoEnd.Name = "lblGeoEnd";
			// 
			// lblGeoStart
			// 
			resources.ApplyResources(this.lblGeoStart, "lblGeoStart");
			this.lblGeoStart.Name = "lblGeoStart";
			// 
			// lblX
			// 
			resources.ApplyResources(this.lblX, "lblX");
			this.lblX.Name = "lblX";
			// 
			// lblY
			// 
			resources.ApplyResources(this.lblY, "lblY");
			this.lblY.Name = "lblY";
			// 
			// btnRefresh
			// 
			resources.ApplyResources(this.btnRefresh, "btnRefresh");
			this.btnRefresh.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnRefresh.ForeColor = System.Drawing.SystemColors.Control;
			this.btnRefresh.Image = IconResources.refresh_16;
			this.btnRefresh.Name = "btnRefresh";
			this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
			// 
			// flowLayoutPanel2
			// 
			this.flowLayoutPanel2.Controls.Add(this.rbAddress);
			this.flowLayoutPanel2.Controls.Add(this.rbMatchLayer);
			this.flowLayoutPanel2.Controls.Add(this.rbGeoData);
			this.flowLayoutPanel2.Controls.Add(this.rbIPAddress);
			resources.ApplyResources(this.flowLayoutPanel2, "flowLayoutPanel2");
			this.flowLayoutPanel2.Name = "flowLayoutPanel2";
			// 
			// rbIPAddress
			// 
			resources.ApplyResources(this.rbIPAddress, "rbIPAddress");
			this.rbIPAddress.Name = "rbIPAddress";
			this.rbIPAddress.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
			// 
			// pnlIP
			// 
			resources.ApplyResources(this.pnlIP, "pnlIP");
			this.pnlIP.Controls.Add(this.cbEndIP);
			this.pnlIP.Controls.Add(this.cbStartIP);
			this.pnlIP.Controls.Add(this.lbEndColIP);
			this.pnlIP.Controls.Add(this.lbEndIP);
			this.pnlIP.Controls.Add(this.lblIPAddressStartPoint);
			this.pnlIP.Controls.Add(this.label14);
			this.pnlIP.Name = "pnlIP";
			// 
			// cbEndIP
			// 
			resources.ApplyResources(this.cbEndIP, "cbEndIP");
			this.cbEndIP.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbEndIP.DropDownWidth = 230;
			this.cbEndIP.Name = "cbEndIP";
			this.cbEndIP.SelectedIndexChanged += new System.EventHandler(this.Handle_Changed);
			// 
			// cbStartIP
			// 
			resources.ApplyResources(this.cbStartIP, "cbStartIP");
			this.cbStartIP.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbStartIP.DropDownWidth = 230;
			this.cbStartIP.Name = "cbStartIP";
			this.cbStartIP.SelectedIndexChanged += new System.EventHandler(this.Handle_Changed);
			// 
			// lbEndColIP
			// 
			resources.ApplyResources(this.lbEndColIP, "lbEndColIP");
			this.lbEndColIP.Name = "lbEndColIP";
			// 
			// lbEndIP
			// 
			resources.ApplyResources(this.lbEndIP, "lbEndIP");
			this.lbEndIP.Name = "lbEndIP";
			// 
			// lblIPAddressStartPoint
			// 
			resources.ApplyResources(this.lblIPAddressStartPoint, "lblIPAddressStartPoint");
			this.lblIPAddressStartPoint.Name = "lblIPAddressStartPoint";
			// 
			// label14
			// 
			resources.ApplyResources(this.label14, "label14");
			this.label14.Name = "label14";
			// 
			// ultraPopupControlContainer1
			// 
			this.ultraPopupControlContainer1.PopupControl = this.panel1;
			this.ultraPopupControlContainer1.UseAppStyling = false;
			this.ultraPopupControlContainer1.Opening += new System.ComponentModel.CancelEventHandler(this.ultraPopupControlContainer1_Opening);
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.label10);
			this.panel1.Controls.Add(this.label12);
			this.panel1.Controls.Add(this.label15);
			this.panel1.Controls.Add(this.panel4);
			this.panel1.Controls.Add(this.panel3);
			this.panel1.Controls.Add(this.panel2);
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Name = "panel1";
			// 
			// label10
			// 
			resources.ApplyResources(this.label10, "label10");
			this.label10.Name = "label10";
			// 
			// label12
			// 
			resources.ApplyResources(this.label12, "label12");
			this.label12.Name = "label12";
			// 
			// label15
			// 
			resources.ApplyResources(this.label15, "label15");
			this.label15.Name = "label15";
			// 
			// panel4
			// 
			resources.ApplyResources(this.panel4, "panel4");
			this.panel4.Name = "panel4";
			// 
			// panel3
			// 
			resources.ApplyResources(this.panel3, "panel3");
			this.panel3.Name = "panel3";
			// 
			// panel2
			// 
			resources.ApplyResources(this.panel2, "panel2");
			this.panel2.Name = "panel2";
			// 
			// ultraDropDownButton1
			// 
			resources.ApplyResources(this.ultraDropDownButton1, "ultraDropDownButton1");
			appearance1.BackColor = System.Drawing.Color.White;
			appearance1.BackColor2 = System.Drawing.Color.White;
			appearance1.BackColorDisabled = System.Drawing.Color.White;
			appearance1.BackColorDisabled2 = System.Drawing.Color.White;
			appearance1.BorderColor = System.Drawing.Color.White;
			appearance1.BorderColor2 = System.Drawing.Color.White;
			appearance1.ForeColor = System.Drawing.Color.White;
			appearance1.ForeColorDisabled = System.Drawing.Color.White;
			appearance1.Image = IconResources.information_16;
			this.ultraDropDownButton1.Appearance = appearance1;
			this.ultraDropDownButton1.ButtonStyle = Infragistics.Win.UIElementButtonStyle.Flat;
			this.ultraDropDownButton1.Name = "ultraDropDownButton1";
			this.ultraDropDownButton1.PopupItemKey = "panel1";
			this.ultraDropDownButton1.PopupItemProvider = this.ultraPopupControlContainer1;
			this.ultraDropDownButton1.ShowFocusRect = false;
			this.ultraDropDownButton1.ShowOutline = false;
			this.ultraDropDownButton1.Style = Infragistics.Win.Misc.SplitButtonDisplayStyle.DropDownButtonOnly;
			this.ultraDropDownButton1.UseAppStyling = false;
			this.ultraDropDownButton1.UseFlatMode = Infragistics.Win.DefaultableBoolean.True;
			this.ultraDropDownButton1.UseOsThemes = Infragistics.Win.DefaultableBoolean.False;
			// 
			// GeocodeAction
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.ultraDropDownButton1);
			this.Controls.Add(this.btnRefresh);
			this.Controls.Add(this.flowLayoutPanel2);
			this.Controls.Add(this.pnlIP);
			this.Controls.Add(this.pnlAddress);
			this.Controls.Add(this.pnlCoordinates);
			this.Controls.Add(this.pnlMatch);
			this.IsFinished = true;
			this.Name = "GeocodeAction";
			this.NextStep = FinishStep;
			this.PreviousStep = "Step3";
			this.StepDescription = "Aus Ihrer Datenquelle werden neue Punkte/Linien erzeugt. Wählen Sie den hierfür vorgesehenen Weg.";
			this.StepTitle = "Neue Objekte erzeugen";
			this.ShowStep += new SymeLor.GeoMarketing.Gui.DynamicWizard.ShowStepEventHandler(this.GeocodeAction_ShowStep);
			this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.GeocodeAction_ValidateStep);
			this.SizeChanged += new System.EventHandler(this.GeocodeAction_SizeChanged);
			this.pnlAddress.ResumeLayout(false);
			this.pnlAddress.PerformLayout();
			this.flowLayoutPanel1.ResumeLayout(false);
			this.pnlStart.ResumeLayout(false);
			this.pnlStart.PerformLayout();
			this.pnlEnd.ResumeLayout(false);
			this.pnlEnd.PerformLayout();
			this.pnlSettings.ResumeLayout(false);
			this.pnlSettings.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.tbStreet)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.tbCity)).EndInit();
			this.pnlMatch.ResumeLayout(false);
			this.flowLayoutPanel3.ResumeLayout(false);
			this.panel5.ResumeLayout(false);
			this.panel5.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudCutDigits)).EndInit();
			this.pnlCoordinates.ResumeLayout(false);
			this.pnlCoordinates.PerformLayout();
			this.flowLayoutPanel2.ResumeLayout(false);
			this.flowLayoutPanel2.PerformLayout();
			this.pnlIP.ResumeLayout(false);
			this.pnlIP.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion
	}
}
