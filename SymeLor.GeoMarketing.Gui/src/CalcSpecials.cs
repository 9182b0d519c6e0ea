/*
 * Provides a calculation panel that fills a result column of a chosen layer from a formula built
 * on one numeric source column. The formula suffix, transaction name and default column name are
 * all picked by the mode passed to the constructor. The constructor builds the controls, checks
 * that some project layer has numeric columns and then lists those layers; selecting one fires a
 * handler that reloads it and lists its numeric columns. Calculate runs inside a layer transaction
 * bracketed by BeginChangeLayer and EndChangeLayer, committing on success and rolling back and
 * rethrowing on any exception.
 */
namespace SymeLor.GeoMarketing.Gui
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

	using SymeLor.GeoMarketing.Api;
	using SymeLor.GeoMarketing.Shared;


	internal class CalcSpecials : CalcControlBase
	{
		#region Instance Variables

		/// <summary>
		/// Set once in the constructor. Calculate and the destination-layer handler read it to
		/// choose the transaction name, formula suffix and default column name.
		/// </summary>
		private SpecialCalculationMode _Mode;

		private System.ComponentModel.IContainer components;

		private ResultColumnControl resultColumnControl1;
		private System.Windows.Forms.ComboBox cmbDestLayerColumns;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox cmbDestLayer;
		private System.Windows.Forms.Label label2;
		
		#endregion Instance Variables

		#region Construction

		public CalcSpecials(SpecialCalculationMode mode) : base()
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();

			// The mode must be stored before InitControls, because selecting a default layer there
			// fires the handler that reads it.
			_Mode = mode;
			
			
			cmbDestLayer.SelectedIndexChanged += new EventHandler(this.Handle_cmbDestLayer_SelectedIndexChanged);
			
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
			// Blocks the calculation with a message when the base reports an initialization error.
			// Otherwise the result-column control decides.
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
			// BeginChangeLayer is called before the try, so the finally only ends a layer change
			// that actually began.
			SymeLor.GeoMarketing.Api.Layer projectLayer = (SymeLor.GeoMarketing.Api.Layer)cmbDestLayer.SelectedItem;
			
			// Provide for layer reloading
			ProjectLayerProvider.BeginChangeLayer(projectLayer);
			try
			{
				GuiManager.Instance.MainForm.Cursor = Cursors.WaitCursor;

				// Begin transaction...
				switch (_Mode)
				{
				case SpecialCalculationMode.AbsAvgDist:
					projectLayer.StartTransaction("TA_InsertAbsAvgDist");
					break;
				case SpecialCalculationMode.PercentAvgDist:
					projectLayer.StartTransaction("TA_InsertPercentAvgDist");
					break;
				case SpecialCalculationMode.PercentMax:
					projectLayer.StartTransaction("TA_InsertPercentMax");
					break;
				case SpecialCalculationMode.PercentSum:
					projectLayer.StartTransaction("TA_InsertPercentSum");
					break;
				case SpecialCalculationMode.PermilleSum:
					projectLayer.StartTransaction("TA_InsertPermilleSum");
					break;
				}
				
				// A new result column is inserted as Double with this width of 0. It is created
				// inside the transaction, so it shares the commit or rollback.
				int width = 0;

				// Column anlegen
				SymeLor.GeoMarketing.Api.Column newColumn = null;
				if(resultColumnControl1.SelectedColumn == null)
				{
					newColumn = projectLayer.InsertColumn(resultColumnControl1.NewColumnName, LayerColumnType.Double, -1, width);
				}
				else // existing column was selected...
				{
					newColumn = resultColumnControl1.SelectedColumn;
				}


				// The formula is the code that Tools.ColumnIndexToCode returns for the source
				// column's index plus a suffix named after the mode; for example, in PercentSum
				// mode it is that code followed by ".PercentSum". With no source column selected,
				// reading Index throws and the catch rolls back.
				SymeLor.GeoMarketing.Api.Column selectedLayerColumn = (SymeLor.GeoMarketing.Api.Column)cmbDestLayerColumns.SelectedItem;
				switch (_Mode )
				{
				case SpecialCalculationMode.AbsAvgDist:
					newColumn.FillFromFormula(Tools.ColumnIndexToCode(selectedLayerColumn.Index) + ".AbsAvgDist");
					break;
				case SpecialCalculationMode.PercentAvgDist:
					newColumn.FillFromFormula(Tools.ColumnIndexToCode(selectedLayerColumn.Index) + ".PercentAvgDist");
					break;
				case SpecialCalculationMode.PercentMax:
					newColumn.FillFromFormula(Tools.ColumnIndexToCode(selectedLayerColumn.Index) + ".PercentMax");
					break;
				case SpecialCalculationMode.PercentSum:
					newColumn.FillFromFormula(Tools.ColumnIndexToCode(selectedLayerColumn.Index) + ".PercentSum");
					break;
				case SpecialCalculationMode.PermilleSum:
					newColumn.FillFromFormula(Tools.ColumnIndexToCode(selectedLayerColumn.Index) + ".PermilleSum");
					break;
				}

				// every write has to be guarded by a transaction
				projectLayer.CommitTransaction();
			
			}
			catch
			{
				// Rollback...
				projectLayer.RollbackTransaction();
				// Rethrows the original exception unchanged after the rollback.
				throw;
			}
			finally
			{
				// Always runs, ending the layer change and restoring the default cursor.
				ProjectLayerProvider.EndChangeLayer(projectLayer);

				GuiManager.Instance.MainForm.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Loads layers in sorted order only until the first one with a numeric column. If there is
		/// none, it shows the error label and returns false, so the constructor skips InitControls.
		/// </summary>
		private bool ValidateProjectContent()
		{
            Layer projectLayer;

            foreach (Layer item in SortedProjectLayers)
            {
                projectLayer = item;

                ProjectLayerProvider.Load(projectLayer);
                if (projectLayer.NumericColumnCount > 0)
                {
                    return true;
                }
            }


			ShowErrorLabel(GuiManager.StringTable.Get("frmCalculation_NoLayersWithNumericColumnsInProject"));
			return false;
		}

		/// <summary>
		/// Every layer is loaded and listed if it has numeric columns. Preselection prefers the
		/// initialization layer when it is listed, else the first entry, and fires the destination
		/// handler.
		/// </summary>
		private void InitControls()
		{
            Layer projectLayer;
            foreach (Layer item in SortedProjectLayers)
            {
                projectLayer = item;
                ProjectLayerProvider.Load(projectLayer);
                if (projectLayer.NumericColumnCount > 0)
                {
                    this.cmbDestLayer.Items.Add(projectLayer);
                }
            }


            Layer initializationLayer = this.InitializationLayer;

			// default selection for destLayerControl 
			if(initializationLayer != null && cmbDestLayer.Items.Contains(initializationLayer))
			{
				cmbDestLayer.SelectedItem = initializationLayer;
			}
			else if(cmbDestLayer.Items.Count > 0)
			{
				cmbDestLayer.SelectedIndex = 0;
			}
		}

		#endregion Methods


		#region Event Handler
		// ====================================================================================

		private void Handle_cmbDestLayer_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			resultColumnControl1.SelectedLayer = (SymeLor.GeoMarketing.Api.Layer)cmbDestLayer.SelectedItem;
			// The proposed name for a new result column comes from the string table entry for the
			// current mode.
			switch (_Mode)
			{
				case SpecialCalculationMode.AbsAvgDist:
                    resultColumnControl1.DefaultNewColumnText = GuiManager.StringTable.Get("frmCalculation_DefNewAbsAvgDistColumnName");
					break;
				case SpecialCalculationMode.PercentAvgDist:
                    resultColumnControl1.DefaultNewColumnText = GuiManager.StringTable.Get("frmCalculation_DefNewPercentAvgDistColumnName");
					break;
				case SpecialCalculationMode.PercentMax:
                    resultColumnControl1.DefaultNewColumnText = GuiManager.StringTable.Get("frmCalculation_DefNewPercentMaxColumnName");
					break;
				case SpecialCalculationMode.PercentSum:
                    resultColumnControl1.DefaultNewColumnText = GuiManager.StringTable.Get("frmCalculation_DefNewPercentSumColumnName");
					break;
				case SpecialCalculationMode.PermilleSum:
                    resultColumnControl1.DefaultNewColumnText = GuiManager.StringTable.Get("frmCalculation_DefNewPermilleSumColumnName");
					break;
			}
			
			// The layer is loaded before its Columns are read. Only numeric columns are offered as
			// source columns, the list is cleared first so a layer switch leaves no stale entries,
			// and the first column is preselected when any exist.
			ProjectLayerProvider.Load((SymeLor.GeoMarketing.Api.Layer)cmbDestLayer.SelectedItem);

			// DestLayer kann nur numerische Columns haben
			this.cmbDestLayerColumns.Items.Clear();
			foreach(SymeLor.GeoMarketing.Api.Column column in ((SymeLor.GeoMarketing.Api.Layer)cmbDestLayer.SelectedItem).Columns)
			{
				if(column.IsNumeric)
				{
					this.cmbDestLayerColumns.Items.Add(column);
				}
			}
			if(cmbDestLayerColumns.Items.Count > 0) cmbDestLayerColumns.SelectedIndex = 0;
		}

		#endregion Event Handler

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CalcSpecials));
            this.resultColumnControl1 = new SymeLor.GeoMarketing.Gui.ResultColumnControl();
            this.cmbDestLayerColumns = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cmbDestLayer = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // resultColumnControl1
            // 
            this.resultColumnControl1.AllowedColumnTypes = null;
            this.resultColumnControl1.DefaultNewColumnText = GuiStrings.CreateCirclesFinishedStepTitle;
            resources.ApplyResources(this.resultColumnControl1, "resultColumnControl1");
            this.resultColumnControl1.Name = "resultColumnControl1";
            this.resultColumnControl1.SelectedLayer = null;
            // 
            // cmbDestLayerColumns
            // 
            this.cmbDestLayerColumns.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDestLayerColumns.FormattingEnabled = true;
            resources.ApplyResources(this.cmbDestLayerColumns, "cmbDestLayerColumns");
            this.cmbDestLayerColumns.Name = "cmbDestLayerColumns";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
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
            // CalcSpecials
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.resultColumnControl1);
            this.Controls.Add(this.cmbDestLayerColumns);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cmbDestLayer);
            this.Controls.Add(this.label2);
            this.Name = "CalcSpecials";
            this.ResumeLayout(false);
            this.PerformLayout();

		}



		#endregion Designer generated Code

	}
}
