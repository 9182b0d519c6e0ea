/*
 * Offers drive-time or distance zones, the routing providers and a speed profile, and stores them
 * in the shared ZoneHandler. The first showing fills the provider list in sorted name order and
 * the profile list from the router API; later showings return early. Leaving requires at least one
 * checked provider and, for drive-time zones, a selected profile. Only then are the providers,
 * zone kind and profile written to the handler.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api.Routing;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
	/// <summary>
	/// Step of the ZonesWizard that chooses drive-time or distance zones, the routing providers
	/// and, for drive-time zones, the speed profile.
	/// </summary>
	internal class ZonesRoutingParameters : BaseInteriorStep
	{
		private ZoneHandler _ZoneHandler;
		public ZoneHandler ZoneHandler
		{
			get { return _ZoneHandler; }
			set { _ZoneHandler = value; }
		}

		public ZonesRoutingParameters()
		{
			InitializeComponent();
			InitStrings();
		}

		private void InitStrings()
		{
			this.StepTitle = GuiManager.StringTable.Get("ZonesRoutingParametersStepTitle");
			this.StepDescription = GuiManager.StringTable.Get("ZonesRoutingParametersStepDescription");
		}

		/// <summary>
		/// The lists are filled on the first showing only, so going back keeps the user's choices.
		/// Providers the handler already holds stay checked; at first all are checked.
		/// </summary>
		private void ZonesRoutingParameters_ShowStep(object sender, ShowStepEventArgs e)
		{
			try
			{
				if (clbRoutingProvider.Items.Count > 0 || cbSpeedProfile.Items.Count > 0) return;

				IRoutingProvider[] providers = _ZoneHandler.GetRoutingProviders();
				string[] sort = new string[providers.Length];
				for (int i = 0; i < providers.Length; i++)
					sort[i] = providers[i].Name;
				// Array.Sort reorders providers together with their names, so the list shows them
				// ordered by NaturalStringComparer instead of in the order GetRoutingProviders
				// returned.
				Array.Sort(sort, providers, new NaturalStringComparer());
				for (int i = 0; i < providers.Length; i++)
				{
					// Array.IndexOf compares with Equals, so a provider counts as chosen when an
					// equal instance is in the handler's array.
					bool check = _ZoneHandler.RoutingProviders == null || Array.IndexOf(_ZoneHandler.RoutingProviders, providers[i]) >= 0;
					clbRoutingProvider.Items.Add(providers[i], check);
				}

				SpeedProfile[] profiles = GuiComponentAccessor.Instance.RegioApplication.RouterApi.GetSpeedProfiles();
				foreach (SpeedProfile profile in profiles)
					cbSpeedProfile.Items.Add(profile);
				// A stored profile is selected only if the combo holds an equal one; otherwise the
				// first profile is selected, and with no profiles nothing is.
				if (_ZoneHandler.SpeedProfile != null && cbSpeedProfile.Items.Contains(_ZoneHandler.SpeedProfile))
					cbSpeedProfile.SelectedItem = _ZoneHandler.SpeedProfile;
				else if (cbSpeedProfile.Items.Count > 0)
					cbSpeedProfile.SelectedIndex = 0;

				// Setting rbTime raises rbTime_CheckedChanged when its value changes, which
				// enables or disables the profile controls to match.
				rbTime.Checked = _ZoneHandler.CreateTimeZones;
				rbDistance.Checked = !_ZoneHandler.CreateTimeZones;
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void ZonesRoutingParameters_ValidateStep(object sender, CancelEventArgs e)
		{
			try
			{
				if (clbRoutingProvider.CheckedItems.Count == 0)
				{
					GuiMessages.ShowHint(GuiManager.StringTable.Get("Zones_NoRoutingProviderSelected"));
					e.Cancel = true;
					return;
				}
				if (rbTime.Checked && !(cbSpeedProfile.SelectedItem is SpeedProfile))
				{
					GuiMessages.ShowHint(GuiManager.StringTable.Get("SpeedProfileNotProperlySet"));
					e.Cancel = true;
					return;
				}
				// CheckedItems keeps list order, so the handler receives the providers in the
				// sorted order shown.
				IRoutingProvider[] providers = new IRoutingProvider[clbRoutingProvider.CheckedItems.Count];
				for (int i = 0; i < providers.Length; i++)
					providers[i] = (IRoutingProvider)clbRoutingProvider.CheckedItems[i];
				_ZoneHandler.RoutingProviders = providers;
				_ZoneHandler.CreateTimeZones = rbTime.Checked;
				// Distance zones use no speed profile, so no profile column is written for them.
				_ZoneHandler.SpeedProfile = rbTime.Checked ? (SpeedProfile)cbSpeedProfile.SelectedItem : null;
			}
			catch (Exception ex)
			{
				e.Cancel = true;
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// The two radio buttons uncheck each other, so this one handler also runs when rbDistance
		/// is chosen.
		/// </summary>
		private void rbTime_CheckedChanged(object sender, EventArgs e)
		{
			cbSpeedProfile.Enabled = rbTime.Checked;
			lSpeedProfile.Enabled = rbTime.Checked;
		}

		private System.Windows.Forms.RadioButton rbTime;
		private System.Windows.Forms.RadioButton rbDistance;
		private System.Windows.Forms.Label lSpeedProfile;
		private System.Windows.Forms.ComboBox cbSpeedProfile;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.CheckedListBox clbRoutingProvider;

		private void InitializeComponent()
		{
			this.rbTime = new System.Windows.Forms.RadioButton();
			this.rbDistance = new System.Windows.Forms.RadioButton();
			this.lSpeedProfile = new System.Windows.Forms.Label();
			this.cbSpeedProfile = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.clbRoutingProvider = new System.Windows.Forms.CheckedListBox();
			this.SuspendLayout();
			// 
			// rbTime
			// 
			this.rbTime.AutoSize = true;
			this.rbTime.Checked = true;
			this.rbTime.Location = new System.Drawing.Point(16, 70);
			this.rbTime.Name = "rbTime";
			this.rbTime.Text = GuiManager.StringTable.Get("ZonesUsingTime");
			this.rbTime.CheckedChanged += new System.EventHandler(this.rbTime_CheckedChanged);
			// 
			// rbDistance
			// 
			this.rbDistance.AutoSize = true;
			this.rbDistance.Location = new System.Drawing.Point(16, 94);
			this.rbDistance.Name = "rbDistance";
			this.rbDistance.Text = GuiManager.StringTable.Get("ZonesUsingDistance");
			// 
			// lSpeedProfile
			// 
			this.lSpeedProfile.AutoSize = true;
			this.lSpeedProfile.Location = new System.Drawing.Point(16, 126);
			this.lSpeedProfile.Name = "lSpeedProfile";
			this.lSpeedProfile.Text = GuiManager.StringTable.Get("ZonesRoutingParametersSpeedProfile");
			// 
			// cbSpeedProfile
			// 
			this.cbSpeedProfile.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbSpeedProfile.Location = new System.Drawing.Point(16, 144);
			this.cbSpeedProfile.Name = "cbSpeedProfile";
			this.cbSpeedProfile.Size = new System.Drawing.Size(300, 21);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(16, 176);
			this.label1.Name = "label1";
			this.label1.Text = GuiManager.StringTable.Get("ZonesRoutingParametersRoutingProviders");
			// 
			// clbRoutingProvider
			// 
			this.clbRoutingProvider.CheckOnClick = true;
			this.clbRoutingProvider.Location = new System.Drawing.Point(16, 194);
			this.clbRoutingProvider.Name = "clbRoutingProvider";
			this.clbRoutingProvider.Size = new System.Drawing.Size(300, 94);
			// 
			// ZonesRoutingParameters
			// 
			this.Controls.Add(this.rbTime);
			this.Controls.Add(this.rbDistance);
			this.Controls.Add(this.lSpeedProfile);
			this.Controls.Add(this.cbSpeedProfile);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.clbRoutingProvider);
			this.Name = "ZonesRoutingParameters";
			this.NextStep = "ZonesNumberAndSizes";
			this.PreviousStep = "ZonesStart";
			this.ShowStep += new SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventHandler(this.ZonesRoutingParameters_ShowStep);
			this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.ZonesRoutingParameters_ValidateStep);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
