using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Api;
using GeoLengthUnit = SymeLor.GeoMarketing.Api.GeoLengthUnit;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// Control containing the user interface for polygon area, perimeter and line length calculation.
	/// </summary>
	internal class CalcPerimeterAndAreaControl : CalcControlBase
	{
		private System.Windows.Forms.ComboBox cmbDestLayer;
		private Label label1;
		private ResultColumnControl resultColumnControl1;
		
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Set only when the project validates; otherwise false.
		/// </summary>
		private bool _CalcArea;

		/// <summary>
		/// Default constructor.
		/// </summary>
		public CalcPerimeterAndAreaControl()
		{
			// Runs no validation and no initialization, so the combo box stays empty and no
			// handler is attached.
			InitializeComponent();
		}

		public CalcPerimeterAndAreaControl(bool calcArea)
		{
			InitializeComponent();

			// The handler is attached only for a valid project, and before InitControls so that
			// its selection binds the result column control.
			if (ValidateProjectContent(calcArea))
			{
				_CalcArea = calcArea;
				cmbDestLayer.SelectedIndexChanged += new EventHandler(Handle_cmbDestLayer_SelectedIndexChanged);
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

			return resultColumnControl1.ValidateInput();
		}

		/// <summary>
		/// Calculates the polygon area or the perimeter/length on the base of the user input.
		/// </summary>
		internal override void Calculate()
		{
			if (_CalcArea)
			{
				Layer layer = (Layer)cmbDestLayer.SelectedItem;
				ProjectLayerProvider.BeginChangeLayer(layer);
				try
				{
					GuiManager.Instance.MainForm.Cursor = Cursors.WaitCursor;
					layer.StartTransaction("TA_InsertArea");
					Column areaColumn = null;
					if (resultColumnControl1.SelectedColumn == null)
					{
						areaColumn = layer.InsertColumn(resultColumnControl1.NewColumnName, LayerColumnType.Decimal, -1, 0);
					}
					else
						areaColumn = resultColumnControl1.SelectedColumn;

					// conversion to correct unit
					double convResult = (double)ApiTools.ConvertDistanceUnits((double)1, GeoLengthUnit.Meter, GuiManager.RegioApplication.Settings.DistanceDisplayUnits);
					// The factor converts one metre to the display unit. Squaring it scales an
					// area taken in square metres: with kilometres, 0.001 becomes 0.000001.
					convResult *= convResult;
                    // The invariant culture keeps the decimal point a dot in the formula text,
                    // whatever the user's culture.
                    areaColumn.FillFromFormula(convResult.ToString(System.Globalization.CultureInfo.InvariantCulture) + " * GeoArea()");
					layer.CommitTransaction();
				}
				catch
				{
					// A failed insert or fill is rolled back and the error is passed on to the caller.
					layer.RollbackTransaction();
					throw;
				}
				finally
				{
					ProjectLayerProvider.EndChangeLayer(layer);
					GuiManager.Instance.MainForm.Cursor = Cursors.Default;
				}
			}
			else
			{
				Layer layer = (Layer)this.cmbDestLayer.SelectedItem;
				ProjectLayerProvider.BeginChangeLayer(layer);
				try
				{
					GuiManager.Instance.MainForm.Cursor = Cursors.WaitCursor;
					layer.StartTransaction("TA_InsertLength");
					Column lengthColumn = null;
					if (resultColumnControl1.SelectedColumn == null)
					{
						lengthColumn = layer.InsertColumn(resultColumnControl1.NewColumnName, LayerColumnType.Decimal, -1, 0);
					}
					else
						lengthColumn = resultColumnControl1.SelectedColumn;

					// conversion to correct unit
					double convResult = (double)ApiTools.ConvertDistanceUnits((double)1, GeoLengthUnit.Meter, GuiManager.RegioApplication.Settings.DistanceDisplayUnits);
                    // Lengths and perimeters are linear, so the factor is not squared.
                    lengthColumn.FillFromFormula(convResult.ToString(System.Globalization.CultureInfo.InvariantCulture) + " * GeoLength()");
					layer.CommitTransaction();
				}
				catch
				{
					layer.RollbackTransaction();
					throw;
				}
				finally
				{
					ProjectLayerProvider.EndChangeLayer(layer);
					GuiManager.Instance.MainForm.Cursor = Cursors.Default;
				}
			}
		}


		/// <summary>
		/// Checks whether the content of the project is compatible with the calculation.
		/// </summary>
		/// <returns>Returns where the project content is valid.</returns>
		private bool ValidateProjectContent(bool calcArea)
		{
			// check whether there is at least one suitable polygon (or line) layer in the project
			foreach(Layer layer in SortedProjectLayers)
			{
				// An area needs a polygon layer; a perimeter or length also accepts line layers.
				if (calcArea && layer.Type == LayerType.Polygon) 
				{
					return true;			
				}

				if (!calcArea)
				{
					if (layer.Type == LayerType.Polygon || layer.Type == LayerType.Line)
						return true;
				}
			}

			string sMessage;
			if (calcArea)
				sMessage = GuiManager.StringTable.Get("frmCalculation_NoPolygonLayerFound");
			else
				sMessage = GuiManager.StringTable.Get("frmCalculation_NoPolygonOrLineLayerFound");

			ShowErrorLabel(sMessage);
			return false;
		}

		/// <summary>
		/// Initializes all controls: fills the destination layer combo box and selects a layer.
		/// </summary>
		private void InitControls()
		{
			// fill the destination layer combobox with all polygon layers (and line layers if no area is calculated)
			foreach(Layer layer in SortedProjectLayers)
			{
				// Mirrors the rule in ValidateProjectContent, so the combo box always gets at
				// least one item here.
				if (layer.Type == LayerType.Polygon) 
				{
					this.cmbDestLayer.Items.Add(layer);
				}
				else if (layer.Type == LayerType.Line && !_CalcArea)
				{
					this.cmbDestLayer.Items.Add(layer);
				}
			}

			// select the layer of the output window if possible
			Layer l = InitializationLayer;
			if ((l != null) && (cmbDestLayer.Items.Contains(l)))
			{
				cmbDestLayer.SelectedItem = l;
			}
			else if(cmbDestLayer.Items.Count > 0)
			{
				cmbDestLayer.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// When the destination layer is changed refill the column combo boxes.
		/// </summary>
		private void Handle_cmbDestLayer_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			resultColumnControl1.SelectedLayer = (Layer)cmbDestLayer.SelectedItem;
			if (_CalcArea)
			{
				resultColumnControl1.DefaultNewColumnText = GuiManager.StringTable.Get("frmCalculation_DefNewAreaColumnName", DistanceUnitString);
			}
			else
			{
				// The default column name refers to a perimeter for polygons and to a length for
				// lines.
				if (resultColumnControl1.SelectedLayer.Type == LayerType.Polygon)
				{
					resultColumnControl1.DefaultNewColumnText = GuiManager.StringTable.Get("frmCalculation_DefNewPerimeterColumnName", DistanceUnitString);
				}
				else
				{
					resultColumnControl1.DefaultNewColumnText = GuiManager.StringTable.Get("frmCalculation_DefNewLengthColumnName", DistanceUnitString);
				}
			}
		}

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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CalcPerimeterAndAreaControl));
			this.cmbDestLayer = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.resultColumnControl1 = new SymeLor.GeoMarketing.Gui.ResultColumnControl();
			this.SuspendLayout();
			// 
			// cmbDestLayer
			// 
			this.cmbDestLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbDestLayer.FormattingEnabled = true;
			resources.ApplyResources(this.cmbDestLayer, "cmbDestLayer");
			this.cmbDestLayer.Name = "cmbDestLayer";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// resultColumnControl1
			// 
			this.resultColumnControl1.AllowedColumnTypes = null;
			this.resultColumnControl1.DefaultNewColumnText = GuiStrings.CreateCirclesFinishedStepTitle;
			resources.ApplyResources(this.resultColumnControl1, "resultColumnControl1");
			this.resultColumnControl1.Name = "resultColumnControl1";
			this.resultColumnControl1.SelectedLayer = null;
			// 
			// CalcPerimeterAndAreaControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.resultColumnControl1);
			this.Controls.Add(this.cmbDestLayer);
            this.Controls.Add(this.label1);
			this.Name = "CalcPerimeterAndAreaControl";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
