/*
 * A Windows Forms user control that edits the settings for zone generation: speed profile, overlap
 * mode, routing providers, smoothing and compactness. Initialize must run first. It fills the
 * lists from the router API and preselects values from an ExtendedZoneParams, and the public
 * getters then read back what the user chose. A summary checkbox mirrors the provider list as
 * checked, unchecked or indeterminate, and toggling it sets every provider to its Checked value. A
 * bool field stops the two from re-triggering each other.
 */
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Api.Routing;

namespace SymeLor.GeoMarketing.QuickStart.TaskLocationRanking
{
	/// <summary>
	/// Container control for parameters for zones generation.
	/// </summary>
	internal class ZoneParamsControl : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label lblSpeedProfile;
		private System.Windows.Forms.ComboBox cmbSpeedProfile;
		private System.Windows.Forms.ComboBox cmbZoneType;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.CheckedListBox chklbRoutingProviders;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.CheckBox chkAllRoutingProviders;

		/// <summary>
		/// variable for Handle_chkAllRoutingProviders_CheckedChanged routine.
		/// Is used to suppress an unwanted behavior.
		/// </summary>
		private bool _chkAllRoutingProviders_CheckedChanged_Enabled = true;

		private SymeLor.GeoMarketing.RegioControls.SliderControl scSmoothing;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.CheckBox chkMakeCompact;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;

		/// <summary>
		/// Constructor.
		/// </summary>
		public ZoneParamsControl()
		{
			InitializeComponent();

			// enable check box click-selection
			chklbRoutingProviders.CheckOnClick = true;

			// add events for "all-routers" checkbox
			chkAllRoutingProviders.CheckedChanged += new System.EventHandler(Handle_chkAllRoutingProviders_CheckedChanged);
			// With CheckOnClick set above, a click both selects and toggles an item, so the
			// summary checkbox is recomputed on each selection change and on each check change.
			chklbRoutingProviders.SelectedIndexChanged += new System.EventHandler(Handle_chklbRoutingProviders_SelectedIndexChanged);
			chklbRoutingProviders.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(Handle_chklbRoutingProviders_ItemCheck);
		}

		/// <summary>
		/// Returns the selected speed profile.
		/// </summary>
		public SpeedProfile SpeedProfile
		{
			// Returns null while nothing is selected, which stays so after Initialize when the
			// router API offers no speed profiles.
			get { return (SpeedProfile)cmbSpeedProfile.SelectedItem; }
		}

		/// <summary>
		/// Returns the selected overlap mode.
		/// </summary>
		public IsochronOverlapMode OverlapMode
		{
			// Initialize always selects an entry, but before it runs SelectedItem is null and the
			// member access throws.
			get { return ((ComboBoxItem_OverlapMode)cmbZoneType.SelectedItem).OverlapMode; }
		}

		/// <summary>
		/// Returns the selected routers.
		/// </summary>
		public IRoutingProvider[] GetRoutingProviders()
		{
			// Providers come back in list order, and the array is empty when none are checked.
			IRoutingProvider[] routers = new IRoutingProvider[chklbRoutingProviders.CheckedItems.Count];
			for (int i = 0; i < chklbRoutingProviders.CheckedItems.Count; i++)
			{
				routers[i] = chklbRoutingProviders.CheckedItems[i] as IRoutingProvider;
			}
			return routers;
		}

		/// <summary>
		/// The smoothing value.
		/// </summary>
		public int Smoothing
		{
			// Initialize sets the range to 0 to 10, replacing the designer's 0 to 100 with default
			// 50.
			get { return scSmoothing.Value;}
		}

		/// <summary>
		/// Make Zones compact?
		/// </summary>
		public bool MakeZonesCompact
		{
			get { return chkMakeCompact.Checked; }
		}

		
		/// <summary>
		/// Accessor to enable or disable the SpeedProfile combobox.
		/// </summary>
		public bool SpeedProfileAvailable
		{
			get { return cmbSpeedProfile.Enabled; }
			set 
			{
				cmbSpeedProfile.Enabled = value;
				// The label is switched together with the combo box so it also shows as disabled.
				lblSpeedProfile.Enabled = value;
			}
		}

		/// <summary>
		/// Does initialization.
		/// </summary>
		public void Initialize(frmTask.ExtendedZoneParams extZoneParams)
		{
			// speedprofile
			this.cmbSpeedProfile.Items.Clear();
			SpeedProfile[] speedProfiles = GuiComponentAccessor.Instance.RegioApplication.RouterApi.GetSpeedProfiles();
			SpeedProfile selectedSpeedProfile = null;
			foreach(SpeedProfile speedProfile in speedProfiles)
			{
				this.cmbSpeedProfile.Items.Add(speedProfile);

				// A profile matches on Type, and a Custom profile must also match on Name. A
				// stored Custom profile named "Truck" selects only the Custom entry with that
				// name. When several match, the last one in the list wins.
				if ((extZoneParams.SpeedProfile != null) && (speedProfile.Type == extZoneParams.SpeedProfile.Type))
				{
                    //For custom speed profile the name of the speed profile has also to match.
                    if (extZoneParams.SpeedProfile.Type != SpeedProfileType.Custom ||
                        extZoneParams.SpeedProfile.Name.Equals(speedProfile.Name))
                    {
                        selectedSpeedProfile = speedProfile;
                    }
				}
			}
			// select speed profile
			if (selectedSpeedProfile != null)
			{
				cmbSpeedProfile.SelectedItem = selectedSpeedProfile;
			}
			else if (cmbSpeedProfile.Items.Count > 0)
			{
				// With no stored match the first profile is used, and with an empty list nothing
				// is selected.
				cmbSpeedProfile.SelectedIndex = 0;
			}
			
			// zone type
			cmbZoneType.Items.Clear();
			// The order of these items must stay in step with the indices in the switch below.
			cmbZoneType.Items.Add(new ComboBoxItem_OverlapMode(IsochronOverlapMode.NearestCenter));
			cmbZoneType.Items.Add(new ComboBoxItem_OverlapMode(IsochronOverlapMode.AsObjects));
			cmbZoneType.Items.Add(new ComboBoxItem_OverlapMode(IsochronOverlapMode.AsOverlap));
			
			// select zone type
			switch(extZoneParams.ZoneOverlapMode)
			{
				case IsochronOverlapMode.NearestCenter:
					cmbZoneType.SelectedIndex = 0;
					break;
				case IsochronOverlapMode.AsObjects:
					cmbZoneType.SelectedIndex = 1;
					break;
				case IsochronOverlapMode.AsOverlap:
					cmbZoneType.SelectedIndex = 2;
					break;
				default:
					// An unknown mode falls back to NearestCenter.
					cmbZoneType.SelectedIndex = 0;
					break;
			}

			// routers
			chklbRoutingProviders.Items.Clear();
			chklbRoutingProviders.Items.AddRange(GuiComponentAccessor.Instance.RegioApplication.RouterApi.GetProviders());
			for (int i = 0; i < chklbRoutingProviders.Items.Count; i++)
			{
				IRoutingProvider router = (IRoutingProvider)chklbRoutingProviders.Items[i];
				// Providers are matched to the stored ones by Name, not by reference, and null
				// stored entries are skipped. RoutingProviders itself must not be null, since its
				// Length is read.
				chklbRoutingProviders.SetItemChecked(i, false);
				for (int j = 0; j < extZoneParams.RoutingProviders.Length; j++)
				{
					if (extZoneParams.RoutingProviders[j] != null && extZoneParams.RoutingProviders[j].Name.Equals(router.Name))
					{
						chklbRoutingProviders.SetItemChecked(i, true);
						break;
					}
				}
			}
			// This call is needed here because the ItemCheck handler skips its deferred update
			// while the control has no window handle yet.
			updateAllProviderCheckbox();

			// smoothing
			scSmoothing.Minimum = 0;
			scSmoothing.Maximum = 10;
			// Eleven ticks over 0 to 10 give one tick per integer step.
			scSmoothing.TickCount = 11;
			scSmoothing.Value = extZoneParams.ZoneSmoothingFactor;
			
			// make zones compact
			chkMakeCompact.Checked = extZoneParams.MakeZonesCompact;
		}
		
		
		/// <summary>
		/// Update the check state of the all provider checkbox.
		/// </summary>
		private void updateAllProviderCheckbox()
		{
			// avoid trigger CheckedChanged Event
			// otherwise might run into an endless loop
			_chkAllRoutingProviders_CheckedChanged_Enabled = false;

			// The finally restores the flag even if setting the state throws, and any such
			// exception is swallowed.
			try
			{
				// With three providers, zero checked gives Unchecked, three gives Checked and one
				// or two give Indeterminate. An empty list also ends up Unchecked, because 0
				// checked is caught first.
				if (chklbRoutingProviders.CheckedItems.Count == 0)
				{
					chkAllRoutingProviders.CheckState = System.Windows.Forms.CheckState.Unchecked;
				}
				else if (chklbRoutingProviders.CheckedItems.Count == chklbRoutingProviders.Items.Count)
				{
					chkAllRoutingProviders.CheckState = System.Windows.Forms.CheckState.Checked;
				}
				else
				{
					chkAllRoutingProviders.CheckState = System.Windows.Forms.CheckState.Indeterminate;
				}
			}
			catch {}
			finally
			{
				_chkAllRoutingProviders_CheckedChanged_Enabled = true;
			}
		}

		private void Handle_chklbRoutingProviders_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			updateAllProviderCheckbox();
		}

		private void Handle_chklbRoutingProviders_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
		{
			// ItemCheck is raised before the new state is applied, so the update is deferred.
			if (IsHandleCreated)
			{
				// BeginInvoke queues the update until after the new state is committed, because
				// CheckedItems still holds the old state while this handler runs.
				BeginInvoke(new System.Windows.Forms.MethodInvoker(updateAllProviderCheckbox));
			}
		}

		/// <summary>
		/// CheckedChanged event of the all provider checkbox.
		/// </summary>
		private void Handle_chkAllRoutingProviders_CheckedChanged(object sender, System.EventArgs e)
		{
			// When the flag is false, the change came from updateAllProviderCheckbox, and ignoring
			// it keeps a partial selection from being overwritten. An Indeterminate state reports
			// Checked as true.
			if (_chkAllRoutingProviders_CheckedChanged_Enabled)
			{
				for (int i = 0; i < chklbRoutingProviders.Items.Count; i++)
				{
					// Each SetItemChecked raises ItemCheck, which queues an update that then
					// leaves the summary fully Checked or Unchecked.
					chklbRoutingProviders.SetItemChecked(i, chkAllRoutingProviders.Checked);
				}
			}
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					// This releases the designer's component container.
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZoneParamsControl));
			this.lblSpeedProfile = new System.Windows.Forms.Label();
			this.cmbSpeedProfile = new System.Windows.Forms.ComboBox();
			this.cmbZoneType = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.chklbRoutingProviders = new System.Windows.Forms.CheckedListBox();
			this.label3 = new System.Windows.Forms.Label();
			this.chkAllRoutingProviders = new System.Windows.Forms.CheckBox();
			this.scSmoothing = new SymeLor.GeoMarketing.RegioControls.SliderControl();
			this.label4 = new System.Windows.Forms.Label();
			this.chkMakeCompact = new System.Windows.Forms.CheckBox();
			this.label5 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lblSpeedProfile
			// 
			resources.ApplyResources(this.lblSpeedProfile, "lblSpeedProfile");
			this.lblSpeedProfile.Name = "lblSpeedProfile";
			// 
			// cmbSpeedProfile
			// 
			resources.ApplyResources(this.cmbSpeedProfile, "cmbSpeedProfile");
			this.cmbSpeedProfile.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbSpeedProfile.FormattingEnabled = true;
			this.cmbSpeedProfile.Name = "cmbSpeedProfile";
			// 
			// cmbZoneType
			// 
			resources.ApplyResources(this.cmbZoneType, "cmbZoneType");
			this.cmbZoneType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbZoneType.FormattingEnabled = true;
			this.cmbZoneType.Name = "cmbZoneType";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// chklbRoutingProviders
			// 
			resources.ApplyResources(this.chklbRoutingProviders, "chklbRoutingProviders");
			this.chklbRoutingProviders.FormattingEnabled = true;
			this.chklbRoutingProviders.Name = "chklbRoutingProviders";
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// chkAllRoutingProviders
			// 
			resources.ApplyResources(this.chkAllRoutingProviders, "chkAllRoutingProviders");
			this.chkAllRoutingProviders.Name = "chkAllRoutingProviders";
			this.chkAllRoutingProviders.UseVisualStyleBackColor = true;
			// 
			// scSmoothing
			// 
			resources.ApplyResources(this.scSmoothing, "scSmoothing");
			this.scSmoothing.Border3DSide = System.Windows.Forms.Border3DSide.All;
			this.scSmoothing.Border3DStyle = System.Windows.Forms.Border3DStyle.Flat;
			this.scSmoothing.Maximum = 100;
			this.scSmoothing.Minimum = 0;
			this.scSmoothing.Name = "scSmoothing";
			this.scSmoothing.ShowToolTips = false;
			this.scSmoothing.TickCount = 5;
			this.scSmoothing.ToolTipSuffix = " ";
			this.scSmoothing.Value = 50;
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// chkMakeCompact
			// 
			resources.ApplyResources(this.chkMakeCompact, "chkMakeCompact");
			this.chkMakeCompact.Name = "chkMakeCompact";
			this.chkMakeCompact.UseVisualStyleBackColor = true;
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
			// ZoneParamsControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.label6);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.chkMakeCompact);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.scSmoothing);
			this.Controls.Add(this.chkAllRoutingProviders);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.chklbRoutingProviders);
			this.Controls.Add(this.cmbZoneType);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.cmbSpeedProfile);
			this.Controls.Add(this.lblSpeedProfile);
			this.Name = "ZoneParamsControl";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		
	}

}
