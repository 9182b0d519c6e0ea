/*
 * Lets the user write, into a destination layer, the distance to the nearest one to three
 * locations of a 1:1 location layer and those locations' ids, measured either straight-line or
 * along routes. The constructor attaches the combo handlers, checks that the project has suitable
 * layers, and only then fills the controls. Calculate takes the choices from the combos, result
 * column controls and filter, and runs them inside one layer transaction, bracketed by
 * ProjectLayerProvider.BeginChangeLayer and EndChangeLayer. A filter comes from the frmSelection
 * dialog and is passed as a predicate string on the location layer. It is cleared whenever the
 * location layer changes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api.Routing;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Api;
using GeoLengthUnit = SymeLor.GeoMarketing.Api.GeoLengthUnit;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// The distance calculation control shows all needed gui elements to calculate the distance between locations
	/// on a (polygon or point)layer and the locations of another layer.
	/// </summary>
	internal class CalcDistanceToNextLocationControl : CalcControlBase
	{
		/// <summary>
		/// True while InitControls fills and selects the combos, so the location combo handler
		/// skips re-sorting the destination combo during setup.
		/// </summary>
		private bool _Initializing;
		private Layer _SelectedLocationLayer;
		/// <summary>
		/// Settings from the last OK of the filter dialog. Reset to null when the location layer
		/// changes. Calculate hands them to DialogManager only when the filter checkbox is checked.
		/// </summary>
		private SelectionSettings _SelectionSettings;
		
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox cmbLocationLayer;
		private System.Windows.Forms.ComboBox cmbDestLayer;
		private System.Windows.Forms.Label label2;
		private SymeLor.GeoMarketing.Gui.ResultColumnControl resultColumnControl1;
		private System.Windows.Forms.CheckBox checkBox1;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.NumericUpDown numericUpDown1;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.ToolTip toolTip1;
		private ResultColumnControl resultColumnControl2;
		private Button btnFilter;
		private TextBox tbFilterString;
		private CheckBox ckbUseFilter;
		private NumericUpDown nudNextLocations;
		private Label label5;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Constructor.
		/// </summary>
		public CalcDistanceToNextLocationControl()
		{
			InitializeComponent();

			// Both handlers are attached before InitControls, so the selections it makes fire
			// them. The destination handler then sets up the result column controls for the
			// initially selected layer.
			cmbDestLayer.SelectedIndexChanged += new EventHandler(Handle_cmbDestLayer_SelectedIndexChanged);
			cmbLocationLayer.SelectedIndexChanged += new EventHandler(Handle_cmbLocationLayer_SelectedIndexChanged);

			// On failure ShowErrorLabel sets InitializationError and the combos stay empty.
			// ValidateInput then reports that the calculation is unavailable, and the base
			// DoCalculation skips Calculate.
			if (ValidateProjectContent())
			{
				InitControls();
			}
		}

		/// <summary>
		/// Validates the user input.
		/// </summary>
        /// <returns>Returns whether the user input is valid.</returns>
        public override bool ValidateInput()
		{
			if (InitializationError)
			{
                GuiMessages.ShowMessage(GuiComponentAccessor.Instance.StringTable.Get("Msg_CalculationNotAvailable"));
				return false;
			}

			// Validity is decided by the distance result column control alone.
			return resultColumnControl1.ValidateInput();
		}

		/// <summary>
		/// Calculates the distance on the base of the user input.
		/// </summary>
		internal override void Calculate()
		{
			Layer locationLayer = (Layer)cmbLocationLayer.SelectedItem;
			Layer layer = (Layer)this.cmbDestLayer.SelectedItem;
			// Paired with EndChangeLayer in the finally block, so the pair is balanced on success,
			// cancellation and error alike.
			ProjectLayerProvider.BeginChangeLayer(layer);
			try
			{
				GuiManager.Instance.MainForm.Cursor = Cursors.WaitCursor;
				layer.StartTransaction("TA_InsertDistanceToLocation");

				// The designer limits nudNextLocations to 1..3, so both arrays hold one to three
				// slots. Only slot 0 may reuse a column the user picked; the other slots always
				// get new columns.
				Column[] distanceColumns = new Column[(int)nudNextLocations.Value];
				if (resultColumnControl1.SelectedColumn == null)
				{
					// New distance columns are Decimal and shown with two decimal places.
					distanceColumns[0] = layer.InsertColumn(resultColumnControl1.NewColumnName, LayerColumnType.Decimal, -1, 0);
					distanceColumns[0].DecimalPlaces = 2;
				}
				else
					distanceColumns[0] = resultColumnControl1.SelectedColumn;

				Column[] locationIdColumns = new Column[(int)nudNextLocations.Value];
				if (resultColumnControl2.SelectedColumn == null)
				{
					// The id column is as wide as the location layer's id column, so every
					// location id fits.
					locationIdColumns[0] = layer.InsertColumn(resultColumnControl2.NewColumnName, LayerColumnType.Text, -1, locationLayer.IdColumn.Length);
				}
				else
					locationIdColumns[0] = resultColumnControl2.SelectedColumn;

				if (nudNextLocations.Value > 1)
				{
					// With a value of 3, i = 1 and 2 create "<name> (2)" and "<name> (3)" for both
					// distance and id. The base name is NewColumnName even when slot 0 reuses an
					// existing column.
					for (int i = 1; i < nudNextLocations.Value; i++)
					{
						distanceColumns[i] = layer.InsertColumn(resultColumnControl1.NewColumnName + " (" + (i + 1) + ")", LayerColumnType.Decimal, -1, 0);
						distanceColumns[i].DecimalPlaces = 2;
						locationIdColumns[i] = layer.InsertColumn(resultColumnControl2.NewColumnName + " (" + (i + 1) + ")", LayerColumnType.Text, -1, locationLayer.IdColumn.Length);
					}
				}

				// Keys are matched by index: distanceColumnKeys[i] and locationIdColumnKeys[i]
				// receive the values for the (i+1)-th nearest location.
				string[] distanceColumnKeys = new string[distanceColumns.Length];
				for(int i = 0; i < distanceColumnKeys.Length; i++)
				{
					distanceColumnKeys[i] = distanceColumns[i].Key;
				}

				string[] locationIdColumnKeys = new string[locationIdColumns.Length];
				for(int i = 0; i < locationIdColumnKeys.Length; i++)
				{
					locationIdColumnKeys[i] = locationIdColumns[i].Key;
				}

				// checkBox1 selects routed distance. InitControls hides it when no router or no
				// routing provider exists. If it is checked but no router is present, no distances
				// are computed, yet the transaction is still committed.
				if (checkBox1.Checked)
				{
					// routed distance
					if (GuiComponentAccessor.Instance.RegioApplication.IsRouterPresent)
					{
						IRoutingProvider[] routingProviders = GuiComponentAccessor.Instance.RegioApplication.RouterApi.GetProviders();
						// The radius is entered in display units and passed in kilometres, the
						// router's unit. With metres as the display unit, 50 becomes 0.05.
						float searchRadius = (float)ApiTools.ConvertDistanceUnits(
							(double)numericUpDown1.Value, 
							GuiManager.RegioApplication.Settings.DistanceDisplayUnits, 
							GeoLengthUnit.Kilometer);

						// The filter text restricts the candidate locations; null is passed when
						// the filter checkbox is unchecked.
						layer.CalculateRoutedDistanceToNearestLocation(
							locationLayer, 
							distanceColumnKeys, 
							GuiManager.RegioApplication.Settings.DistanceDisplayUnits, 
							locationIdColumnKeys, 
							locationLayer.IdColumn.Key , 
							routingProviders, 
							searchRadius, 
							false, ckbUseFilter.Checked ? tbFilterString.Text : null);
					}
				}
				else
				{
					// real distance
					layer.CalculateDistanceToNearestLocation(
						locationLayer, 
						distanceColumnKeys, 
						GuiManager.RegioApplication.Settings.DistanceDisplayUnits, 
						locationIdColumnKeys, 
						locationLayer.IdColumn.Key, ckbUseFilter.Checked ? tbFilterString.Text : null);
				}

				// Selection settings are registered only after the calculation returned without an
				// exception, just before the commit.
				if (ckbUseFilter.Checked && _SelectionSettings != null)
					DialogManager.Instance.AddSelectionSetting(_SelectionSettings);
				layer.CommitTransaction();
			}
			catch (TransactionCancelledException)
			{
				// nothing to do
			}
			catch (Exception ex)
			{
				// Other errors are shown to the user and then rolled back. A
				// TransactionCancelledException is caught above without any rollback call here.
				GuiMessages.ShowHint(GuiManager.StringTable.Get("CalculateDistancesError", ex.Message));

				// transaction is not cancelled by above call
				layer.RollbackTransaction();
			}
			finally
			{
				ProjectLayerProvider.EndChangeLayer(layer);
				GuiManager.Instance.MainForm.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Checks whether the content of the project is compatible with the calculation.
		/// </summary>
		/// <returns>Returns where the project content is valid.</returns>
		private bool ValidateProjectContent()
		{
			// Two passes over the layers: first look for any 1:1 layer, then return true at the
			// first layer that is not a Distance layer. The 1:1 layer itself satisfies the second
			// pass, so a project with just one 1:1 layer is accepted.
			Layer o2oLayer = null;
			foreach(Layer layer in SortedProjectLayers)
			{
				if (layer.Type == LayerType.OneToOne) 
				{
					o2oLayer = layer;
					break;			
				}
			}

			// is there at least one 1:1 layer in the list?
			if (o2oLayer != null) 
			{
				// can there be another layer to calculate a distance?
				foreach(Layer layer in SortedProjectLayers)

				{
					if (layer.Type != LayerType.Distance)
					{
						return true;
					}
				}
			}

			ShowErrorLabel(GuiManager.StringTable.Get("frmCalculation_NotEnoughLayersForNeighbourCalcs"));
			return false;
		}

		/// <summary>
		/// Initializes all controls: fills the combo boxes, initialises the check boxes, numeric up down and the result column controls.
		/// </summary>
		private void InitControls()
		{
			// The try block covers only the router query and label setup. Any exception there is
			// swallowed, leaving the routed-distance controls visible.
			_Initializing = true;
			try
			{
				resultColumnControl2.AllowedColumnTypes = new System.Collections.ObjectModel.Collection<LayerColumnType>() { LayerColumnType.Text };

				if (!GuiComponentAccessor.Instance.RegioApplication.IsRouterPresent ||  
					GuiComponentAccessor.Instance.RegioApplication.RouterApi.GetProviders().Length == 0)
				{
					checkBox1.Visible = false;
					numericUpDown1.Visible = false;
					label3.Visible = false;
					label4.Visible = false;
				}
				label4.Text = GuiTools.GetDistanceUnitString(GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits);
			}
			catch
			{
				// do nothing
			}

			// Called directly to bring the enabled state of the radius controls into line with the
			// checkbox's starting state. The handler ignores both arguments.
			checkBox1_CheckedChanged(this, null);


            // fill the location layer combobox with all 1:1 layers 
			foreach(Layer layer in SortedProjectLayers)
			{
				if (layer.Type == LayerType.OneToOne) 
				{
						this.cmbLocationLayer.Items.Add(layer);
				}				
			}

			// select the first 1:1 layer
			cmbLocationLayer.SelectedIndex = 0;


			// SelectedIndex 0 cannot fail because validation found a 1:1 layer. If the dialog was
			// opened from that first layer, or from no layer, the second 1:1 layer is chosen when
			// one exists, so location and destination differ. Example: sorted 1:1 layers A, B
			// opened from A gives location B, destination A.
			if (InitializationLayer == null || cmbLocationLayer.SelectedItem == InitializationLayer)
			{
				if (cmbLocationLayer.Items.Count > 1)
				{
					// if we couldn't determine the initialization layer select the second 1:1 layer if possible
					cmbLocationLayer.SelectedIndex = 1;
				}
			}

			_SelectedLocationLayer = (Layer)cmbLocationLayer.SelectedItem;
			
			// fill the destination layer combobox with all layers except distance layers 
			foreach(Layer layer in SortedProjectLayers)
			{
				// The destination list also contains the 1:1 layers, including the chosen location
				// layer.
				if (layer.Type != LayerType.Distance) 
				{
					this.cmbDestLayer.Items.Add(layer);
				}
			}

			// select the layer of the output window if possible
			Layer l = InitializationLayer;
			// Prefers the layer the dialog was opened from, if it is a valid destination;
			// otherwise the first entry is selected.
			if ((l != null) && (cmbDestLayer.Items.Contains(l)))
			{
				cmbDestLayer.SelectedItem = l;
			}
			else if(cmbDestLayer.Items.Count > 0)
			{
				// if we couldn't determine the initialization layer select the first layer
				cmbDestLayer.SelectedIndex = 0;
			}

			_Initializing = false;
		}

		/// <summary>
		/// Gets the currently selected location layer.
		/// </summary>
		private Layer SelectedLocationLayer
		{
			get
			{
				// Reads the combo directly, so it reflects the current selection even while
				// _Initializing is set.
				return (Layer)cmbLocationLayer.SelectedItem;
			}
		}

		/// <summary>
		/// When the destination layer is changed refill the column combo boxes.
		/// </summary>
		private void Handle_cmbDestLayer_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Both result controls follow the same destination layer. Their default column names
			// include the current display unit string.
			resultColumnControl1.SelectedLayer = (Layer)cmbDestLayer.SelectedItem;
			resultColumnControl1.DefaultNewColumnText = GuiManager.StringTable.Get("frmCalculation_DefNewDistanceToLocationColumnName", DistanceUnitString);

			resultColumnControl2.SelectedLayer = (Layer)cmbDestLayer.SelectedItem;
			resultColumnControl2.DefaultNewColumnText = GuiManager.StringTable.Get("frmCalculation_DefNewLocationIDColumnName", DistanceUnitString);
		}

		/// <summary>
		/// When the location layer is changed resort the destination layer combo box and clear the filter.
		/// </summary>
		private void Handle_cmbLocationLayer_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// SortLayerItems rebuilds the destination items in comparer order and keeps the
			// selected layer. The filter is cleared on every change, during setup too, because it
			// was built against the previous location layer.
			if (!_Initializing)
			{
				SortLayerItems(cmbDestLayer);
				_SelectedLocationLayer = (Layer)cmbLocationLayer.SelectedItem;
			}

			tbFilterString.Text = "";
			_SelectionSettings = null;
		}

		/// <summary>
		/// Enables or disables the search radius controls according to the routed distance checkbox.
		/// </summary>
		private void checkBox1_CheckedChanged(object sender, System.EventArgs e)
		{
			if (checkBox1.Checked)
			{
				label3.Enabled = true;
				label4.Enabled = true;
				numericUpDown1.Enabled = true;
			}
			else
			{
				label3.Enabled = false;
				label4.Enabled = false;
				numericUpDown1.Enabled = false;
			}
		}

		/// <summary>
		/// Sets the layer selection, e.g. if the user called the distance calculation from a context menu.
		/// </summary>
		/// <param name="destLayer">The layer the results are written to.</param>
		/// <param name="locationLayer">The layer containing the locations.</param>
		internal void SetValues(Layer destLayer, Layer locationLayer)
		{
			// The destination is set first. Setting the location afterwards clears any filter text
			// and selection settings.
			this.cmbDestLayer.SelectedItem = destLayer;
			this.cmbLocationLayer.SelectedItem = locationLayer;
		}

		#region filter
		private void btnFilter_Click(object sender, EventArgs e)
		{
			// The dialog works on the current location layer. Existing filter text is parsed into
			// conditions when possible; otherwise it is passed as raw text.
			frmSelection dlg = new frmSelection(SelectedLocationLayer);
			dlg.SetSelectionPropertiesInvisible();

			if (!string.IsNullOrWhiteSpace(tbFilterString.Text))
			{
				SelectionCondition[] _Conditions = null;
				bool isValid = true;
				SelectedLocationLayer.AnalysePredicate(tbFilterString.Text, out _Conditions, out isValid);
				if(_Conditions != null)
					dlg.InitializeDialog(_Conditions, isValid);
				else
					dlg.InitializeDialog(tbFilterString.Text);
			}

			// On OK the new settings replace the old ones and their text is shown. On cancel the
			// previous filter stays unchanged.
			if (dlg.ShowDialog(this.ParentForm) == DialogResult.OK)
			{
				_SelectionSettings = dlg.GetSelectionSettings();
				tbFilterString.Text = _SelectionSettings.ExtendedSelectionText;
			}
			// Disposed explicitly because a form shown with ShowDialog is not disposed when it
			// closes.
			dlg.Dispose();


		}

		private void btnReset_Click(object sender, EventArgs e)
		{
			tbFilterString.Text = "";
		}

		/// <summary>
		/// tbFilterString is read-only, so its back color only imitates an enabled or disabled
		/// look. The Filter button is usable only while the filter is on.
		/// </summary>
		private void ckbUseFilter_CheckedChanged(object sender, EventArgs e)
		{
			if (ckbUseFilter.Checked)
			{
				tbFilterString.BackColor = SystemColors.Window;
				this.btnFilter.Enabled = true;
			}
			else
			{
				tbFilterString.BackColor = SystemColors.Control;
				this.btnFilter.Enabled = false;
			}
		}
		#endregion

		/// <summary>
		/// Clean up any resources being used.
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CalcDistanceToNextLocationControl));
			this.label1 = new System.Windows.Forms.Label();
			this.cmbLocationLayer = new System.Windows.Forms.ComboBox();
			this.cmbDestLayer = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.resultColumnControl1 = new SymeLor.GeoMarketing.Gui.ResultColumnControl();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.label3 = new System.Windows.Forms.Label();
			this.numericUpDown1 = new System.Windows.Forms.NumericUpDown();
			this.label4 = new System.Windows.Forms.Label();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.resultColumnControl2 = new SymeLor.GeoMarketing.Gui.ResultColumnControl();
			this.btnFilter = new System.Windows.Forms.Button();
			this.tbFilterString = new System.Windows.Forms.TextBox();
			this.ckbUseFilter = new System.Windows.Forms.CheckBox();
			this.nudNextLocations = new System.Windows.Forms.NumericUpDown();
			this.label5 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudNextLocations)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// cmbLocationLayer
			// 
			this.cmbLocationLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbLocationLayer.FormattingEnabled = true;
			resources.ApplyResources(this.cmbLocationLayer, "cmbLocationLayer");
			this.cmbLocationLayer.Name = "cmbLocationLayer";
			// 
			// cmbDestLayer
			// 
			this.cmbDestLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbDestLayer.FormattingEnabled = true;
			resources.ApplyResources(this.cmbDestLayer, "cmbDestLayer");
			this.cmbDestLayer.Name = "cmbDestLayer";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// resultColumnControl1
			// 
			this.resultColumnControl1.AllowedColumnTypes = null;
            this.resultColumnControl1.DefaultNewColumnText = "";
			resources.ApplyResources(this.resultColumnControl1, "resultColumnControl1");
			this.resultColumnControl1.Name = "resultColumnControl1";
			this.resultColumnControl1.SelectedLayer = null;
			
			// 
			// checkBox1
			// 
			resources.ApplyResources(this.checkBox1, "checkBox1");
			this.checkBox1.Name = "checkBox1";
			this.toolTip1.SetToolTip(this.checkBox1, resources.GetString("checkBox1.ToolTip"));
			this.checkBox1.UseVisualStyleBackColor = true;
			this.checkBox1.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// numericUpDown1
			// 
			this.numericUpDown1.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
			resources.ApplyResources(this.numericUpDown1, "numericUpDown1");
			this.numericUpDown1.Maximum = new decimal(new int[] {
            40000,
            0,
            0,
            0});
			this.numericUpDown1.Name = "numericUpDown1";
			this.numericUpDown1.Value = new decimal(new int[] {
            50,
            0,
            0,
            0});
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// resultColumnControl2
			// 
			this.resultColumnControl2.AllowedColumnTypes = null;
            this.resultColumnControl2.DefaultNewColumnText = "";
			resources.ApplyResources(this.resultColumnControl2, "resultColumnControl2");
			this.resultColumnControl2.Name = "resultColumnControl2";
			this.resultColumnControl2.SelectedLayer = null;
			// 
			// btnFilter
			// 
			resources.ApplyResources(this.btnFilter, "btnFilter");
			this.btnFilter.Name = "btnFilter";
			this.btnFilter.UseVisualStyleBackColor = true;
			this.btnFilter.Click += new System.EventHandler(this.btnFilter_Click);
			// 
			// tbFilterString
			// 
			this.tbFilterString.BackColor = System.Drawing.SystemColors.Control;
			resources.ApplyResources(this.tbFilterString, "tbFilterString");
			this.tbFilterString.Name = "tbFilterString";
			this.tbFilterString.ReadOnly = true;
			// 
			// ckbUseFilter
			// 
			resources.ApplyResources(this.ckbUseFilter, "ckbUseFilter");
			this.ckbUseFilter.Name = "ckbUseFilter";
			this.ckbUseFilter.UseVisualStyleBackColor = true;
			this.ckbUseFilter.CheckedChanged += new System.EventHandler(this.ckbUseFilter_CheckedChanged);
			// 
			// nudNextLocations
			// 
			resources.ApplyResources(this.nudNextLocations, "nudNextLocations");
			this.nudNextLocations.Maximum = new decimal(new int[] {
            3,
            0,
            0,
            0});
			this.nudNextLocations.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.nudNextLocations.Name = "nudNextLocations";
			this.nudNextLocations.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// 
			// label5
			// 
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			// 
			// CalcDistanceToNextLocationControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.nudNextLocations);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.btnFilter);
			this.Controls.Add(this.tbFilterString);
			this.Controls.Add(this.ckbUseFilter);
			this.Controls.Add(this.resultColumnControl2);
			this.Controls.Add(this.numericUpDown1);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.checkBox1);
			this.Controls.Add(this.resultColumnControl1);
			this.Controls.Add(this.cmbDestLayer);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.cmbLocationLayer);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label4);
			this.Name = "CalcDistanceToNextLocationControl";
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudNextLocations)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
