/*
 * Provides a calculation panel that writes radial values into a numeric column of a chosen
 * destination layer, using a chosen location layer and, optionally, a pair of matching columns.
 * The constructor builds the controls, checks that some project layer has numeric columns and only
 * then fills the layer combo boxes. Selecting a layer fires handlers that reload that layer and
 * refill its column combo boxes. SetValues presets the same controls from code. ValidateInput
 * gates Calculate, which wraps the work in a layer transaction between BeginChangeLayer and
 * EndChangeLayer and rolls back and rethrows on any exception.
 */
namespace SymeLor.GeoMarketing.Gui
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Collections.ObjectModel;

	using SymeLor.GeoMarketing.Api;
	using SymeLor.GeoMarketing.Shared;


	internal class CalcRadial : CalcControlBase
	{
		#region Instance Variables

		private System.ComponentModel.IContainer components;

		private ResultColumnControl resultColumnControl1;
		private System.Windows.Forms.ComboBox cmbDestLayerColumns;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox cmbDestLayer;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.RadioButton rbPercent;
		private System.Windows.Forms.RadioButton rbAbsolut;
		private System.Windows.Forms.ComboBox cmbLocalMatchCol;
		private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ComboBox cmbLocations;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.ComboBox cmbLocationMatchCol;
        private System.Windows.Forms.Label label7;
        private CheckBox ckbUseMatching;

		#endregion Instance Variables

		#region Construction

		public CalcRadial() : base()
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();

			cmbDestLayer.SelectedIndexChanged += new EventHandler(this.Handle_cmbDestLayer_SelectedIndexChanged);
			
			// When no project layer has numeric columns, ValidateProjectContent shows the error
			// label and the combo boxes stay empty.
			if (this.ValidateProjectContent())
			{
				this.InitControls();
			}
		}
		
		#endregion Construction

			#region Methods
		// ====================================================================================

		public override bool ValidateInput()
		{
			// Returns false and tells the user the calculation is unavailable when the base
			// reports an initialization error. Otherwise the answer comes from the result-column
			// control.
			if (InitializationError)
			{
				GuiMessages.ShowMessage(GuiComponentAccessor.Instance.StringTable.Get("Msg_CalculationNotAvailable"));
				return false;
			}

			// Validate ResultColumnControl...
			return resultColumnControl1.ValidateInput();
		}

		internal override void Calculate()
		{
            // The destination layer is read once and used for both the layer-change bracket and
            // the transaction. BeginChangeLayer sits before the try, so the EndChangeLayer in the
            // finally only ends a change that actually began.
            SymeLor.GeoMarketing.Api.Layer projectLayer = (SymeLor.GeoMarketing.Api.Layer)cmbDestLayer.SelectedItem;
            

			// Provide for layer reloading
			ProjectLayerProvider.BeginChangeLayer(projectLayer);
		
			try
			{
				GuiManager.Instance.MainForm.Cursor = Cursors.WaitCursor;

				// Begin transaction...
				projectLayer.StartTransaction("TA_InsertRadial");

				// Column anlegen
				SymeLor.GeoMarketing.Api.Column newColumn = null;
				// A null selection in the result-column control means a new column is wanted. It
				// is inserted inside the transaction, so it shares the same commit or rollback.
				if(resultColumnControl1.SelectedColumn == null)
				{
                    // Datei:15731 - Höhe ist immer 20
                    newColumn = projectLayer.InsertColumn(resultColumnControl1.NewColumnName, LayerColumnType.Double, -1, 20);
				}
				else // existing column was selected...
				{
					newColumn = resultColumnControl1.SelectedColumn;
				}

                // Both keys keep this value unless the matching checkbox is ticked, so
                // CalculateRadialValues always receives two strings.
                string matchingResultColumnKey = "-2147483648"; // kein Match
                string matchingDataColumnKey = "-2147483648"; // kein Match
                // When ticked, the keys of the selected local and location matching columns are
                // passed on. The last argument to CalculateRadialValues is true for absolute
                // values and false for percent values.
                if (this.ckbUseMatching.Checked)
                {
                    // If either matching combo has no selection, the cast yields null and reading
                    // Key throws. The catch then rolls back the transaction and rethrows.
                    matchingResultColumnKey = ((Column)this.cmbLocalMatchCol.SelectedItem).Key;
                    matchingDataColumnKey = ((Column)this.cmbLocationMatchCol.SelectedItem).Key;
                }

				((SymeLor.GeoMarketing.Api.Layer)cmbDestLayer.SelectedItem).CalculateRadialValues(newColumn.Key, 
                    ((SymeLor.GeoMarketing.Api.Layer)cmbLocations.SelectedItem).Key,
                    matchingResultColumnKey,
                    matchingDataColumnKey,
                    ((SymeLor.GeoMarketing.Api.Column)cmbDestLayerColumns.SelectedItem).Key,
					rbAbsolut.Checked);

				// every write has to be guarded by a transaction
                projectLayer.CommitTransaction();
			}
			catch
			{
				// Rollback...
                projectLayer.RollbackTransaction();
				// The bare throw keeps the original exception and stack trace for the caller after
				// the rollback.
				throw;
			}
			finally
			{
				// Runs on success and failure alike, ending the layer change and restoring the
				// cursor.
				ProjectLayerProvider.EndChangeLayer(projectLayer);

				GuiManager.Instance.MainForm.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Order matters here: setting the destination and location layers fires their
		/// SelectedIndexChanged handlers, which refill the column combo boxes, so value and
		/// matching columns can only be selected afterwards. Matching is switched on only when both
		/// group keys are given. Each loop selects the column whose key equals the given key; if
		/// several match, the last one wins, and if none matches, the handler's first-item default
		/// stays.
		/// </summary>
		public void SetValues(Layer destLayer, Layer locationLayer, Column valueColumn, string groupColumn, string locationGroupColumn, bool percent)
		{
			// DestLayer
			cmbDestLayer.SelectedItem = destLayer;
			// LocationLayer
			cmbLocations.SelectedItem = locationLayer;
			// ValueColumn
			cmbDestLayerColumns.SelectedItem = valueColumn;

            // Matching
            this.ckbUseMatching.Checked = false;
            if (groupColumn != null && locationGroupColumn != null)
            {
                this.ckbUseMatching.Checked = true;
                // LocalMatching
                foreach (Column maCol in this.cmbLocalMatchCol.Items)
                {
                    if (maCol.Key == groupColumn)
                    {
                        this.cmbLocalMatchCol.SelectedItem = maCol;
                    }
                }
                // LocationMatching
                foreach (Column maCol in this.cmbLocationMatchCol.Items)
                {
                    if (maCol.Key == locationGroupColumn)
                    {
                        this.cmbLocationMatchCol.SelectedItem = maCol;
                    }
                }
            }
            if (locationGroupColumn != null) this.cmbLocationMatchCol.SelectedItem = locationGroupColumn;
			//Percent?
			if(percent)
			{
				// Exactly one radio button ends up checked, and Calculate reads only rbAbsolut.
				rbPercent.Checked = true;
			}
			else
			{
				rbAbsolut.Checked = true;
			}
		}

		/// <summary>
		/// Loads layers in sorted order and stops at the first one with a numeric column, so later
		/// layers are not loaded here. An empty project, or one without numeric columns, shows the
		/// error label and returns false.
		/// </summary>
		private bool ValidateProjectContent()
		{
            Layer projectLayer;

			foreach(Layer layerListItem in SortedProjectLayers)
			{
                projectLayer = layerListItem;
                ProjectLayerProvider.Load(projectLayer);
				if(projectLayer.NumericColumnCount > 0)
				{
					return true;
				}
			}

			ShowErrorLabel(GuiManager.StringTable.Get("frmCalculation_NoLayersWithNumericColumnsInProject"));
			return false;
		}

		/// <summary>
		/// Fills both layer lists from the sorted project layers; a location layer with numeric
		/// columns lands in both lists. New result columns are restricted to Double and Integer.
		/// </summary>
		private void InitControls()
		{
			// AllowedColumnTypes of resultColumnControl1 only numeric
            System.Collections.ObjectModel.Collection<LayerColumnType> allowednewcolumntypes = new Collection<LayerColumnType>();
            allowednewcolumntypes.Add(LayerColumnType.Double);
            allowednewcolumntypes.Add(LayerColumnType.Integer);
			this.resultColumnControl1.AllowedColumnTypes = allowednewcolumntypes;

			// destLayerControl, locationLayerControl
            Layer projectLayer;

            foreach (Layer layerListItem in SortedProjectLayers)
			{
                projectLayer = layerListItem;
                ProjectLayerProvider.Load(projectLayer);
				if(projectLayer.NumericColumnCount > 0)
				{
					this.cmbDestLayer.Items.Add(projectLayer);
				}

				if(projectLayer.Type == SymeLor.GeoMarketing.Api.LayerType.Location)
				{
					this.cmbLocations.Items.Add(projectLayer);
				}
			}

            // Preselects the initialization layer only if it is in the destination list, else the
            // first entry. Each selection fires the handler that fills the matching column combo
            // boxes, and with no location layers the location match list stays empty.
            Layer initializationLayer = this.InitializationLayer;

			// default selection for destLayerControl 
            if (initializationLayer != null && this.cmbDestLayer.Items.Contains(initializationLayer))
            {
                cmbDestLayer.SelectedItem = initializationLayer;
            }
            else if (cmbDestLayer.Items.Count > 0)
            {
                cmbDestLayer.SelectedIndex = 0;
            }

			// default selection for LayerLocations
			if(cmbLocations.Items.Count > 0) cmbLocations.SelectedIndex = 0;
		}

		#endregion Methods


		#region Event Handler
		// ====================================================================================

		private void Handle_cmbDestLayer_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Splits the destination layer's columns: numeric ones become candidate value columns
			// and all others candidate local matching columns. The layer is loaded before its
			// Columns are read, and both lists are cleared so a layer switch leaves no stale
			// entries.
			resultColumnControl1.SelectedLayer = (SymeLor.GeoMarketing.Api.Layer)cmbDestLayer.SelectedItem;
            resultColumnControl1.DefaultNewColumnText = GuiManager.StringTable.Get("frmCalculation_DefNewRadialColumnName");
			
			ProjectLayerProvider.Load((Layer)this.cmbDestLayer.SelectedItem);

			// DestLayer kann nur numerische Columns haben
			this.cmbDestLayerColumns.Items.Clear();
            this.cmbLocalMatchCol.Items.Clear();
			foreach(SymeLor.GeoMarketing.Api.Column column in ((SymeLor.GeoMarketing.Api.Layer)cmbDestLayer.SelectedItem).Columns)
			{
                if (column.IsNumeric)
                {
                    this.cmbDestLayerColumns.Items.Add(column);
                }
                else
                {
                    this.cmbLocalMatchCol.Items.Add(column);
                }
			}
			if(cmbDestLayerColumns.Items.Count > 0) cmbDestLayerColumns.SelectedIndex = 0;
            if (cmbLocalMatchCol.Items.Count > 0) cmbLocalMatchCol.SelectedIndex = 0;
		}

		private void Handle_cmbLocations_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Only non-numeric location columns are offered for matching, and the first one is
			// preselected when any exist.
			ProjectLayerProvider.Load((Layer)this.cmbLocations.SelectedItem);

            // Nur nicht-numerische Columns
            // LocationLayer kann nur nicht numerische Columns haben
            this.cmbLocationMatchCol.Items.Clear();
			foreach(SymeLor.GeoMarketing.Api.Column column in ((SymeLor.GeoMarketing.Api.Layer)cmbLocations.SelectedItem).Columns)
			{
				if(!column.IsNumeric)
				{
                    this.cmbLocationMatchCol.Items.Add(column);
				}
			}
            if (cmbLocationMatchCol.Items.Count > 0) cmbLocationMatchCol.SelectedIndex = 0;
		}

		#endregion Event Handler
        private void ckbUseMatching_CheckedChanged(object sender, EventArgs e)
        {
            // The matching labels and combo boxes follow the checkbox, so they are usable only
            // while matching is on.
            this.label5.Enabled = this.ckbUseMatching.Checked;
            this.label7.Enabled = this.ckbUseMatching.Checked;
            this.cmbLocalMatchCol.Enabled = this.ckbUseMatching.Checked;
            this.cmbLocationMatchCol.Enabled = this.ckbUseMatching.Checked;
        }

		#region Dispose
		// ====================================================================================

		/// <summary>
		/// Clean up any resources being used.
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

		#endregion Dispose

		#region Designer generated Code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CalcRadial));
            this.resultColumnControl1 = new SymeLor.GeoMarketing.Gui.ResultColumnControl();
            this.cmbDestLayerColumns = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cmbDestLayer = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.rbPercent = new System.Windows.Forms.RadioButton();
            this.rbAbsolut = new System.Windows.Forms.RadioButton();
            this.cmbLocalMatchCol = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.cmbLocations = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.cmbLocationMatchCol = new System.Windows.Forms.ComboBox();
            this.label7 = new System.Windows.Forms.Label();
            this.ckbUseMatching = new System.Windows.Forms.CheckBox();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // resultColumnControl1
            // 
            this.resultColumnControl1.AllowedColumnTypes = null;
            resources.ApplyResources(this.resultColumnControl1, "resultColumnControl1");
            this.resultColumnControl1.DefaultNewColumnText = "";
            this.resultColumnControl1.Name = "resultColumnControl1";
            this.resultColumnControl1.SelectedLayer = null;
            // 
            // cmbDestLayerColumns
            // 
            resources.ApplyResources(this.cmbDestLayerColumns, "cmbDestLayerColumns");
            this.cmbDestLayerColumns.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDestLayerColumns.FormattingEnabled = true;
            this.cmbDestLayerColumns.Name = "cmbDestLayerColumns";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // cmbDestLayer
            // 
            resources.ApplyResources(this.cmbDestLayer, "cmbDestLayer");
            this.cmbDestLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDestLayer.FormattingEnabled = true;
            this.cmbDestLayer.Name = "cmbDestLayer";
            this.cmbDestLayer.SelectedIndexChanged += new System.EventHandler(this.Handle_cmbDestLayer_SelectedIndexChanged);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.rbPercent);
            this.panel1.Controls.Add(this.rbAbsolut);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // rbPercent
            // 
            resources.ApplyResources(this.rbPercent, "rbPercent");
            this.rbPercent.Checked = true;
            this.rbPercent.Name = "rbPercent";
            this.rbPercent.TabStop = true;
            this.rbPercent.UseVisualStyleBackColor = true;
            // 
            // rbAbsolut
            // 
            resources.ApplyResources(this.rbAbsolut, "rbAbsolut");
            this.rbAbsolut.Name = "rbAbsolut";
            this.rbAbsolut.UseVisualStyleBackColor = true;
            // 
            // cmbLocalMatchCol
            // 
            resources.ApplyResources(this.cmbLocalMatchCol, "cmbLocalMatchCol");
            this.cmbLocalMatchCol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbLocalMatchCol.FormattingEnabled = true;
            this.cmbLocalMatchCol.Name = "cmbLocalMatchCol";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // cmbLocations
            // 
            resources.ApplyResources(this.cmbLocations, "cmbLocations");
            this.cmbLocations.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbLocations.FormattingEnabled = true;
            this.cmbLocations.Name = "cmbLocations";
            this.cmbLocations.SelectedIndexChanged += new System.EventHandler(this.Handle_cmbLocations_SelectedIndexChanged);
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // cmbLocationMatchCol
            // 
            resources.ApplyResources(this.cmbLocationMatchCol, "cmbLocationMatchCol");
            this.cmbLocationMatchCol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbLocationMatchCol.FormattingEnabled = true;
            this.cmbLocationMatchCol.Name = "cmbLocationMatchCol";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // ckbUseMatching
            // 
            resources.ApplyResources(this.ckbUseMatching, "ckbUseMatching");
            this.ckbUseMatching.Name = "ckbUseMatching";
            this.ckbUseMatching.UseVisualStyleBackColor = true;
            this.ckbUseMatching.CheckedChanged += new System.EventHandler(this.ckbUseMatching_CheckedChanged);
            // 
            // CalcRadial
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.cmbLocationMatchCol);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.cmbLocalMatchCol);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.cmbLocations);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.resultColumnControl1);
            this.Controls.Add(this.cmbDestLayerColumns);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cmbDestLayer);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.ckbUseMatching);
            this.Name = "CalcRadial";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}



		#endregion Designer generated Code
	}
}
