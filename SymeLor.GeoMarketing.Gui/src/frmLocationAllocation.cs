/*
 * Collects location-allocation parameters in a modal dialog, runs the calculation through a
 * LocationAllocationManager taken from the project, and exposes the result key, coverage and
 * average distance to the caller. Initialize(Project) fills the layer lists, and the
 * selection-changed handlers then rebuild the weight-column and fixed-location lists.
 * GetDialogSettings writes the parameters as key/value pairs, and Initialize(Activity) reads the
 * same keys and value formats back. btnCalculate_Click builds the settings, hooks the dialog into
 * application progress events and calls Run. The _Running and _Cancelling flags are shared with
 * btnCancel_Click and the progress handlers, and they decide whether the two buttons mean start,
 * accept, cancel or close.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using ProjectResourceType = SymeLor.GeoMarketing.Api.ProjectResourceType;
using SymeLor.GeoMarketing.Shared;

#endregion


namespace SymeLor.GeoMarketing.Gui
{
	internal partial class frmLocationAllocation : DefaultModalFormBase
	{
		# region Private fields
		/// <summary>
		/// Set by Cancel during a run and cleared by Accept. After Run returns, true keeps the
		/// dialog open with DialogResult None instead of flagging the new layer and closing.
		/// </summary>
		private bool _Cancelling = false;
		/// <summary>
		/// True from just before the manager is created until Run returns, Check fails, an
		/// exception is caught or a top-level progress reset arrives. While true, both button
		/// handlers switch from start/close to accept/cancel.
		/// </summary>
		private bool _Running = false;
		/// <summary>
		/// Replaced on every calculation, and the previous instance is disposed first. It is also
		/// disposed in Dispose.
		/// </summary>
		private SymeLor.GeoMarketing.Api.LocationAllocationManager _Manager;
		/// <summary>
		/// Value returned by IgnoreProgressEvents(true) in attachToProgress, so that
		/// detachFromProgress can restore the earlier state.
		/// </summary>
		private bool _OldIgnoreProgressEvents = false;
		#endregion


		/// <summary>
		/// Reads from the manager of the last calculation, so it needs btnCalculate_Click to have
		/// created one.
		/// </summary>
		public float Coverage
		{
			get
			{
				return _Manager.Coverage;
			}
		}

		public string AverageDistance
		{
			get
			{
				return _Manager.AverageDistance;
			}
		}

		# region Constructor
		/// <summary>
		/// Buttons start in the idle Calculate/Close state. The default layer name may later be
		/// replaced by Initialize(Activity).
		/// </summary>
		public frmLocationAllocation()
		{
			// Dieser Aufruf ist für den Windows Form-Designer erforderlich.
			InitializeComponent();

			SetButtons(false, false, false);
			
			InitMethods();
			tbLocationName.Text = GuiManager.StringTable.Get("LocationAllocationLocationLayerName");
		}

		/// <summary>
		/// Every value is a one-element array, and booleans use the invariant culture so
		/// Initialize(Activity) can compare them with true.ToString and Boolean.Parse. A demand
		/// layer must be selected, because its SelectedItem is cast unchecked.
		/// </summary>
		System.Collections.Generic.KeyValuePair<string, string[]>[] GetDialogSettings()
		{
			System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string[]>> l = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string[]>>();
			
			l.Add(new System.Collections.Generic.KeyValuePair<string, string[]>("DemandLayerKey", new string[] {((Layer)cbBaseLayer.SelectedItem).Key}));
			l.Add(new System.Collections.Generic.KeyValuePair<string, string[]>("LocationCandidatesAll", new string[] {(cbCandidates.SelectedIndex == 0).ToString(System.Globalization.CultureInfo.InvariantCulture)}));
			l.Add(new System.Collections.Generic.KeyValuePair<string, string[]>("LocationCandidatesSelected", new string[] {(cbCandidates.SelectedIndex == 1).ToString(System.Globalization.CultureInfo.InvariantCulture)}));
			// Candidate indices 0 and 1 are string-table text items, not layers, so only higher
			// indices are cast to Layer. The first two get an empty key.
			if(cbCandidates.SelectedIndex > 1)
			{
				l.Add(new System.Collections.Generic.KeyValuePair<string, string[]>("LocationCandidatesKey", new string[] {((Layer)cbCandidates.SelectedItem).Key}));
			}
			else
			{
				l.Add(new System.Collections.Generic.KeyValuePair<string, string[]>("LocationCandidatesKey", new string[] {""}));
			}
			l.Add(new System.Collections.Generic.KeyValuePair<string, string[]>("ExistingLocationsNone", new string[] {(cbFixedLocations.SelectedIndex == 0).ToString(System.Globalization.CultureInfo.InvariantCulture)}));
			// Index 0 is the "no fixed locations" text item.
			if(cbFixedLocations.SelectedIndex > 0)
			{
				l.Add(new System.Collections.Generic.KeyValuePair<string, string[]>("ExistingLocationsKey", new string[] {((Layer)cbFixedLocations.SelectedItem).Key}));
			}
			else
			{
				l.Add(new System.Collections.Generic.KeyValuePair<string, string[]>("ExistingLocationsKey", new string[] {"-2147483648"}));
			}
			l.Add(new System.Collections.Generic.KeyValuePair<string, string[]>("OptimizationMethodIndex", new string[] {cbMethod.SelectedIndex.ToString(System.Globalization.CultureInfo.InvariantCulture)}));
			// Index 0 is the number-of-objects entry. For it the column key is the same string
			// that OptimizationType and WeightColumnKey use to mean unweighted.
			l.Add(new System.Collections.Generic.KeyValuePair<string, string[]>("OptimizationCriteriumNumberOfObjects", new string[] {(cbWeightCol.SelectedIndex == 0).ToString(System.Globalization.CultureInfo.InvariantCulture)}));
			if(cbWeightCol.SelectedIndex > 0)
			{
				l.Add(new System.Collections.Generic.KeyValuePair<string, string[]>("OptimizationColumnKey", new string[] {((ColumnWrapper)cbWeightCol.SelectedItem).ColumnKey}));
			}
			else
			{
				l.Add(new System.Collections.Generic.KeyValuePair<string, string[]>("OptimizationColumnKey", new string[] {"-2147483648"}));
			}
            l.Add(new System.Collections.Generic.KeyValuePair<string, string[]>("UseDemandLimit", new string[] { cbDemandLimit.Checked.ToString(System.Globalization.CultureInfo.InvariantCulture) }));
            // The limit value is saved even when the checkbox is cleared, so it is restored
            // unchanged.
            l.Add(new System.Collections.Generic.KeyValuePair<string, string[]>("DemandLimit", new string[] { nudDemandLimit.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) }));
            l.Add(new System.Collections.Generic.KeyValuePair<string, string[]>("NumberOfLocations", new string[] {nudLocationCount.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)}));
			l.Add(new System.Collections.Generic.KeyValuePair<string, string[]>("RoutingLimit", new string[] {nudLimit.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)}));
			l.Add(new System.Collections.Generic.KeyValuePair<string, string[]>("LocationLayerName", new string[] {tbLocationName.Text}));
			l.Add(new System.Collections.Generic.KeyValuePair<string, string[]>("UseInfrastructureLA", new string[] {ckbInfrastructure.Checked.ToString(System.Globalization.CultureInfo.InvariantCulture)}));

			return l.ToArray();
		}

		/// <summary>
		/// Needs Initialize(Project) to have filled the lists first. The order matters because
		/// setting the base layer rebuilds the weight columns, and setting the candidates rebuilds
		/// the fixed locations. A stored key that matches no item leaves the current selection in
		/// place.
		/// </summary>
		public void Initialize(Activity activity)
		{
			string demandLayerKey = activity["DemandLayerKey"][0];
			foreach(Layer l in cbBaseLayer.Items)
			{
				if(l.Key == demandLayerKey)
				{
					// This fires cbBaseLayer_SelectedIndexChanged, which refills cbWeightCol and
					// overwrites the infrastructure checkbox. The weight and infrastructure values
					// are therefore restored further down.
					cbBaseLayer.SelectedItem = l;
					break;
				}
			}

			if(activity["LocationCandidatesAll"][0] == true.ToString(System.Globalization.CultureInfo.InvariantCulture))
			{
				// Each candidate change fires cbCandidates_SelectedIndexChanged, which rebuilds
				// cbFixedLocations without the chosen layer. Fixed locations are therefore
				// restored after this block.
				cbCandidates.SelectedIndex = 0;
			}
			else
			{
				if(activity["LocationCandidatesSelected"][0] == true.ToString(System.Globalization.CultureInfo.InvariantCulture))
				{
					cbCandidates.SelectedIndex = 1;
				}
				else
				{
					// Starts at 2 to skip the two text items.
					for(int i = 2; i < cbCandidates.Items.Count; i++)
					{
						if(((Layer)cbCandidates.Items[i]).Key == activity["LocationCandidatesKey"][0])
						{
							cbCandidates.SelectedIndex = i;
							break;
						}
					}
				}
			}

			if(activity["ExistingLocationsNone"][0] == true.ToString(System.Globalization.CultureInfo.InvariantCulture))
			{
				cbFixedLocations.SelectedIndex = 0;
			}
			else
			{
				for(int i = 1; i < cbFixedLocations.Items.Count; i++)
				{
					if(((Layer)cbFixedLocations.Items[i]).Key == activity["ExistingLocationsKey"][0])
					{
						cbFixedLocations.SelectedIndex = i;
						break;
					}
				}
			}


			// Int32.Parse throws on non-numeric text, and an index outside the item list makes
			// ComboBox throw ArgumentOutOfRangeException.
			cbMethod.SelectedIndex = Int32.Parse(activity["OptimizationMethodIndex"][0], System.Globalization.CultureInfo.InvariantCulture);

			if(activity["OptimizationCriteriumNumberOfObjects"][0] == true.ToString(System.Globalization.CultureInfo.InvariantCulture))
			{
				cbWeightCol.SelectedIndex = 0;
			}
			else
			{
				for(int i= 1; i < cbWeightCol.Items.Count; i++)
				{
					if(((ColumnWrapper)cbWeightCol.Items[i]).ColumnKey == activity["OptimizationColumnKey"][0])
					{
						cbWeightCol.SelectedIndex = i;
						break;
					}
				}
			}

            cbDemandLimit.Checked = Boolean.Parse(activity["UseDemandLimit"][0]);
            // A value outside the control's Minimum..Maximum makes NumericUpDown throw
            // ArgumentOutOfRangeException.
            nudDemandLimit.Value = Decimal.Parse(activity["DemandLimit"][0], System.Globalization.CultureInfo.InvariantCulture);

            nudLocationCount.Value = Decimal.Parse(activity["NumberOfLocations"][0], System.Globalization.CultureInfo.InvariantCulture);
			nudLimit.Value = Decimal.Parse(activity["RoutingLimit"][0], System.Globalization.CultureInfo.InvariantCulture);
			tbLocationName.Text = activity["LocationLayerName"][0];
			// Restored last, because the base-layer change above reset it.
			ckbInfrastructure.Checked = Boolean.Parse(activity["UseInfrastructureLA"][0]);
		}

		/// <summary>
		/// Item positions carry meaning: 0 is minimum impedance and 1 is maximum coverage.
		/// OptimizationType and the saved OptimizationMethodIndex depend on this order.
		/// </summary>
		void InitMethods()
		{
			this.cbMethod.Items.Clear();
			
			this.cbMethod.Items.Add(GuiManager.StringTable.Get("LocationAllocationMinImpedance"));
			this.cbMethod.Items.Add(GuiManager.StringTable.Get("LocationAllocationMaxCoverage"));

			this.cbMethod.SelectedIndex = 1;
		}

		/// <summary>
		/// Disposes the calculation manager as well as the designer components.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			
			if(_Manager != null)
			{
				_Manager.Dispose();
			}

			base.Dispose(disposing);
		}
		#endregion


		#region Initialize (project)
		/// <summary>
		/// Only segmented layers of type Normal can be demand layers. Returns false, before the
		/// candidate list is filled, when none exist.
		/// </summary>
		internal bool Initialize(Project project)
		{
			cbBaseLayer.Items.Clear();
			foreach(Layer l in project.Layers)
			{
				if(l.Type == LayerType.Normal && l.IsSegmented) cbBaseLayer.Items.Add(l);
			}

			Layer preferred = null;
			// When a work layer is active but not in the list, the activated layer table is not
			// considered at all.
			if(GuiComponentAccessor.Instance.ActivatedWorkLayer != null)
			{
				if(cbBaseLayer.Items.Contains(GuiComponentAccessor.Instance.ActivatedWorkLayer.Layer))
				{
					preferred = GuiComponentAccessor.Instance.ActivatedWorkLayer.Layer;
				}
			}
			else if(GuiComponentAccessor.Instance.ActivatedLayerTable != null && cbBaseLayer.Items.Contains(GuiComponentAccessor.Instance.ActivatedLayerTable))
			{
				preferred = GuiComponentAccessor.Instance.ActivatedLayerTable;
			}

			if(cbBaseLayer.Items.Count > 0)
			{
				if(preferred != null)
				{
					// Selecting a layer fires cbBaseLayer_SelectedIndexChanged, which fills the
					// weight columns.
					cbBaseLayer.SelectedItem = preferred;
				}
				else
				{
					cbBaseLayer.SelectedIndex = 0;
				}
			}
			else
			{
				return false;
			}

			cbCandidates.Items.Clear();
			
			// These two text items must stay at indices 0 and 1, since GetDialogSettings,
			// Initialize(Activity) and CandidatesAreSelected test those indices.
			cbCandidates.Items.Add(GuiManager.StringTable.Get("LocationAllocationAllBaseObjectsAreCandidates"));
			cbCandidates.Items.Add(GuiManager.StringTable.Get("LocationAllocationSelectedBaseObjectsAreCandidates"));
			foreach(Layer l2 in project.Layers)
			{
				if(l2.Type == LayerType.LocationOwner) cbCandidates.Items.Add(l2);
			}
			
			// After Clear the index is -1, so this always changes the index and fires the handler
			// that fills cbFixedLocations.
			cbCandidates.SelectedIndex = 0;

            cbDemandLimit.Text = GuiManager.StringTable.Get("CheckBoxText_DemandLimit");

			return true;
		}
		#endregion


		#region Event handlers (controls)
		/// <summary>
		/// Opens the layer temporarily when it is not already open locally, to read its columns and
		/// distance-graph flag. The finally block closes it only if it was opened here.
		/// </summary>
		private void cbBaseLayer_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(cbBaseLayer.SelectedItem != null)
			{
				Layer l = (Layer)cbBaseLayer.SelectedItem;
				bool openBefore = false;
				try
				{
					if(!l.IsLocalOpen)
					{
						openBefore = true;
						l.Project.LoadResource(l);
					}

					this.cbWeightCol.Items.Clear();
					
					this.cbWeightCol.Items.Add(GuiManager.StringTable.Get("LocationAllocationNumberOfObjects"));
					foreach(Column c in l.Columns)
					{
						// Only non-Alpha columns can be weights.
						if(c.Type != LayerColumnType.Alpha)
						{
							this.cbWeightCol.Items.Add(new ColumnWrapper(c));
						}
					}

					this.cbWeightCol.SelectedIndex = 0;

					// The user's infrastructure choice is overwritten on every base-layer change:
					// it is checked exactly when a distance graph exists.
					if(l.HasDistanceGraph)
					{
						this.ckbInfrastructure.Enabled = true;
						this.ckbInfrastructure.Checked = true;
					}
					else
					{
						this.ckbInfrastructure.Enabled = false;
						this.ckbInfrastructure.Checked = false;
					}
				}
				finally
				{
					if(openBefore)
					{
						l.Project.CloseResource(l);
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds the fixed-location list without the chosen candidate layer, keeping the earlier
		/// fixed choice when it is still listed. For example, if candidates switch to layer A while
		/// A was the fixed layer, A drops out and the selection falls back to index 0.
		/// </summary>
		private void cbCandidates_SelectedIndexChanged(object sender, EventArgs e)
		{
			Layer selected = null;
			if(cbFixedLocations.SelectedIndex > 0)
			{
				selected = (Layer)cbFixedLocations.SelectedItem;
			}

			this.cbFixedLocations.Items.Clear();
			this.cbFixedLocations.Items.Add(GuiManager.StringTable.Get("LocationAllocationNoFixedLocations"));
			foreach(Layer l in GuiComponentAccessor.Instance.RegioApplication.Project.Layers)
			{
				if(l.Type == LayerType.LocationOwner && l != cbCandidates.SelectedItem)
				{
					this.cbFixedLocations.Items.Add(l);
				}
			}

			if(selected != null && cbFixedLocations.Items.Contains(selected))
				cbFixedLocations.SelectedItem = selected;
			else
				cbFixedLocations.SelectedIndex = 0;
		}

		private void cbDemandLimit_CheckedChanged(object sender, EventArgs e)
		{
			if(cbDemandLimit.Checked)
				nudDemandLimit.Enabled = true;
			else
				nudDemandLimit.Enabled = false;
		}
		#endregion


		/// <summary>
		/// While running, this button acts as Accept. It sets WriteResult to true and cancels the
		/// progress, and clearing _Cancelling lets the accepted result be flagged and the dialog
		/// close. When idle, it starts a calculation.
		/// </summary>
		private void btnCalculate_Click(object sender, System.EventArgs e)
		{
			if(_Running)
			{
				_Cancelling = false;
				this._Manager.WriteResult = true;
				this.progressControl1.Cancel();
				SetButtons(false, false, true);
			}
			else
			{
				// A modal form closes when its DialogResult is set, so every error or cancel path
				// below resets it to None to keep the dialog open.
				this.DialogResult =DialogResult.OK;
				
				LocationAllocationSettings settings = default(LocationAllocationSettings);
				settings.DialogSettings = this.GetDialogSettings();
				settings.CandidateLocationsLayerKey = this.CandidateLayerKey;
				settings.DemandLayerKey = this.DemandLayerKey;
				settings.FixedLocationsLayerKey = this.FixedLocationsLayerKey;
				settings.NumberOfLocations = this.LocationCount;
				settings.NumberOfRuns = 25;
				settings.OptimizationType = this.OptimizationType;
				settings.RoutingLimit = this.RoutingLimit;
                settings.DemandLimit = this.DemandLimit;
				settings.WeightColumnKey = this.WeightColumnKey;
				settings.GeoLengthUnit = GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits;
				settings.UseInfrastructure = this.ckbInfrastructure.Checked;
				// The location layer name is made unique first, and the owner name is then
				// formatted from that unique name.
				settings.LocationLayerName = GuiComponentAccessor.Instance.RegioApplication.Project.GetUniqueResourceName(this.LocationLayerName, ProjectResourceType.Layer);
				settings.OwnerLayerName = GuiComponentAccessor.Instance.RegioApplication.Project.GetUniqueResourceName(GuiManager.StringTable.Get("LocationAllocationOwnerName", settings.LocationLayerName), ProjectResourceType.Layer);
				// This may show a question and temporarily open the demand layer.
				settings.CreateNewOwnerLayer = this.AskForNewOwner(this.DemandLayerKey);
				settings.UseSelectionForCandidates = this.CandidatesAreSelected;

				// Top-level progress is routed to the embedded control from here on. Failure paths
				// detach explicitly, while the success path relies on Application_ProgressReset to
				// detach.
				attachToProgress();
				this._Running = true;
				this._Cancelling = false;
				if(this._Manager != null)
				{
					this._Manager.Dispose();
				}
				this._Manager = GuiComponentAccessor.Instance.RegioApplication.Project.GetLocationAllocationManager();
				try
				{

					string error = "";
					// DemandLimitFits is consulted only when Check succeeds. Any non-empty message
					// stops the run.
					if(_Manager.Check(settings, ref error) && !_Manager.DemandLimitFits(settings))
						error = GuiStrings.Err_InvalidDemandLimit;
					if(error != "")
					{
						SetButtons(false, false, false);
						DialogResult = DialogResult.None;
						GuiMessages.ShowError(error);
						_Running = false;
						detachFromProgress();
					}
					else
					{
						// During Run the Accept button stays disabled until a child progress reset
						// reports ResultAvailable.
						SetButtons(true, false, false);
						_FlagLayerKey = _Manager.Run(settings);
						_Running = false;
 
						SetButtons(false, true, false);

                        if (!_Cancelling)
                        {
                            //Setting up layer flags
                            this._Manager.AddProperties(settings.LocationLayerName);
                            LayerInfo[] infos = new LayerInfo[1];
                            infos[0] = GuiComponentAccessor.Instance.RegioApplication.Project.GetLayerInfo(settings.LocationLayerName);
                            // Layer flags are set by a queued job on the new location layer.
                            GuiJobManager.AddJob(new SetLayerFlagsJob(true), infos);
                            DialogResult = DialogResult.OK;
                            Close();
                        }
                        else
                        {
                            DialogResult = DialogResult.None;
                        }
                
					}
				}
				catch(System.Exception ex)
				{
					//Sets a flag that no valid result is available
					_FlagLayerKey = "";
					this._Running = false;
					SetButtons(false, false, false);
					DialogResult = DialogResult.None;
					detachFromProgress();
					GuiMessages.ShowError(ex.Message);
				}
			}
		}

		bool AskForNewOwner(string demandLayerKey)
		{
			Layer demand = GuiComponentAccessor.Instance.RegioApplication.Project.Layers[demandLayerKey];
			if(demand != null)
			{
				bool openBefore = false;
				if(!demand.IsLocalOpen)
				{
					openBefore = true;
					demand.Project.LoadResource(demand);
				}

				try
				{
					if(demand.OwnerLayer != null && demand.ObjectCount > 0)
					{
						return GuiMessages.Ask(GuiManager.StringTable.Get("LocationAllocationAskNewOwner"));
					}
				}
				finally
				{
					if(openBefore)
					{
						demand.Project.CloseResource(demand);
					}
				}
			}

			return false;
		}

        /// <summary>
        /// During a run, this discards the result (WriteResult false) and keeps the dialog open
        /// through _Cancelling. Otherwise it closes with Cancel.
        /// </summary>
        private void btnCancel_Click(object sender, System.EventArgs e)
		{
			if(_Running)
			{
				this._Cancelling = true;
				this._Manager.WriteResult = false;
				SetButtons(false, false, false);
				this.progressControl1.Cancel();

			}
			else
			{
				this.DialogResult = DialogResult.Cancel;
				Close();
			}
		}

		/// <summary>
		/// Must stay paired with detachFromProgress. The delegate removal there works because
		/// delegate equality compares target and method.
		/// </summary>
		private void attachToProgress()
		{
			_OldIgnoreProgressEvents = GuiComponentAccessor.Instance.IgnoreProgressEvents(true);
			GuiComponentAccessor.Instance.RegioApplication.ProgressStart += new SymeLor.GeoMarketing.Interfaces.ProgressHandler(this.Application_ProgressStart);
			GuiComponentAccessor.Instance.RegioApplication.ProgressReset += new SymeLor.GeoMarketing.Interfaces.ProgressHandler(this.Application_ProgressReset);
		}

		private void detachFromProgress()
		{
			GuiComponentAccessor.Instance.IgnoreProgressEvents(_OldIgnoreProgressEvents);
			GuiComponentAccessor.Instance.RegioApplication.ProgressStart -= new SymeLor.GeoMarketing.Interfaces.ProgressHandler(this.Application_ProgressStart);
			GuiComponentAccessor.Instance.RegioApplication.ProgressReset -= new SymeLor.GeoMarketing.Interfaces.ProgressHandler(this.Application_ProgressReset);
		}


		/// <summary>
		/// Only top-level progress is shown. Nested progress objects are ignored.
		/// </summary>
		private void Application_ProgressStart(Progress p)
		{
			if(p.Parent != null) return;

			progressControl1.Init(p, false);
			progressControl1.BringToFront();
			progressControl1.Visible = true;
			progressControl1.Refresh();
		}

		/// <summary>
		/// A top-level reset ends the run and hides the progress control. A child reset only
		/// toggles Accept according to whether the manager has a result.
		/// </summary>
		private void Application_ProgressReset(Progress p)
		{
			if(p.Parent == null)
			{
				detachFromProgress();
				progressControl1.Visible = false;
				this.Refresh();
				_Running = false;
			}
			else
			{
				if(_Manager.ResultAvailable)  btnCalculate.Enabled = true; 
				else btnCalculate.Enabled = false;
			}
		}

		/// <summary>
		/// closing gives Accept/Cancel with Accept disabled. running gives Accept/Cancel with
		/// Accept enabled only when resultReady. Otherwise the buttons read Calculate/Close,
		/// Calculate is enabled and resultReady is ignored.
		/// </summary>
		void SetButtons(bool running, bool resultReady, bool closing)
		{
			if(closing)
			{
				btnCalculate.Text = GuiManager.StringTable.Get("ButtonText_Accept");
				btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
				btnCalculate.Enabled = false;
			}
			else
			{
				if(running)
				{
					btnCalculate.Enabled = resultReady;
					btnCalculate.Text = GuiManager.StringTable.Get("ButtonText_Accept");
					btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
				}
				else
				{
					btnCalculate.Enabled = true;
					btnCalculate.Text = GuiManager.StringTable.Get("ButtonText_Calculate");
					btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Close");
				}
			}
		}

		/// <summary>
		/// Holds the value returned by Run, or an empty string after an exception.
		/// </summary>
		public System.String FlagLayerKey
		{
			get
			{
				return _FlagLayerKey;
			}
		}

		#region Private stuff
        private string _FlagLayerKey = "";

		public string DemandLayerKey
		{
			get
			{
				return ((Layer)cbBaseLayer.SelectedItem).Key;
			}
		}

		/// <summary>
		/// Returns an empty string for the two text entries.
		/// </summary>
		string CandidateLayerKey
		{
			get
			{
				if(cbCandidates.SelectedItem is Layer) return ((Layer)cbCandidates.SelectedItem).Key;
				return "";
			}
		}

		bool CandidatesAreSelected
		{
			get	{ return cbCandidates.SelectedIndex == 1; }
		}

		string FixedLocationsLayerKey
		{
			get
			{
				if(cbFixedLocations.SelectedItem is Layer) return ((Layer)cbFixedLocations.SelectedItem).Key;
				return "";
			}
		}

		/// <summary>
		/// Returns the unweighted marker string when the number-of-objects entry is chosen.
		/// </summary>
		string WeightColumnKey
		{
			get
			{
				if(cbWeightCol.SelectedItem != null && cbWeightCol.SelectedItem is ColumnWrapper) return ((ColumnWrapper)cbWeightCol.SelectedItem).ColumnKey;
				return "-2147483648";
			}
		}

		/// <summary>
		/// The designer limits this to 1..10000.
		/// </summary>
		public int LocationCount 
		{
			get	{ return (int)this.nudLocationCount.Value; }
		}

		int RoutingLimit
		{
			get { return (int)this.nudLimit.Value; }
		}

		/// <summary>
		/// Returns float.MinValue when the checkbox is cleared. Otherwise the decimal is converted
		/// to float, which loses precision above 2^24: 16777217 becomes 16777216.
		/// </summary>
		float DemandLimit
		{
			get
			{
                if (cbDemandLimit.Checked)
                    return (float)(float)nudDemandLimit.Value;
                else
                    return float.MinValue;
			}
		}

		bool UseInfrastructure
		{
			get
			{
				return ckbInfrastructure.Checked;
			}
		}

		string LocationLayerName
		{
			get
			{
				return tbLocationName.Text;
			}
		}

		/// <summary>
		/// Combines method index and weight choice. For example, index 0 with number of objects
		/// gives MinImpedanceUnweighted, and index 1 with a column gives MaxCoverageWeighted.
		/// </summary>
		LocationAllocationOptimizationType OptimizationType
		{
			get { return cbMethod.SelectedIndex == 0 ? 
					  WeightColumnKey == "-2147483648" ? LocationAllocationOptimizationType.MinImpedanceUnweighted : LocationAllocationOptimizationType.MinImpedanceWeighted : 
					  WeightColumnKey == "-2147483648" ? LocationAllocationOptimizationType.MaxCoverageUnweighted : LocationAllocationOptimizationType.MaxCoverageWeighted; }
		}
		#endregion
    }
}
