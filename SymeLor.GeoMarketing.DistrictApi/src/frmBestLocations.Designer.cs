using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.DistrictApi
{
	/// <summary>
	/// Summary description for frmBestLocations.
	/// </summary>
	internal class frmBestLocations : SymeLor.GeoMarketing.Shared.DefaultModalFormBase
	{
		/// <summary>
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private List<SymeLor.GeoMarketing.Api.Column> _NumericColumns = new List<SymeLor.GeoMarketing.Api.Column>();
		private FarPoint.Win.Spread.FpSpread fpSpread1;
		private FarPoint.Win.Spread.SheetView fpSpread1_Sheet1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOk;
		private SymeLor.GeoMarketing.Api.Layer _MemberLayer;
		private SymeLor.GeoMarketing.Api.Map _Map;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.Label label1;
		private int _TableWidth;
		private FarPoint.Win.FpSlider _CurrentSlider;
		private System.Windows.Forms.ComboBox cbLocationLayer;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox tbNewName;
		private System.Windows.Forms.CheckBox ckbAvg;
		private System.Windows.Forms.CheckBox ckbMax;
		private System.Windows.Forms.ComboBox cbAvg;
		private System.Windows.Forms.ComboBox cbMax;
		private System.Windows.Forms.TextBox tbAvg;
		private System.Windows.Forms.TextBox tbMax;
		private System.Windows.Forms.Label lbAvg1;
		private System.Windows.Forms.Label lbMax1;
		private System.Windows.Forms.Label lbMax2;
		private System.Windows.Forms.Label lbAvg2;
		private CheckBox ckbUseInfrastructure;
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

		#region Vom Windows Form-Designer generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmBestLocations));
			FarPoint.Win.Spread.TipAppearance tipAppearance1 = new FarPoint.Win.Spread.TipAppearance();
			FarPoint.Win.Spread.CellType.CheckBoxCellType checkBoxCellType1 = new FarPoint.Win.Spread.CellType.CheckBoxCellType();
			FarPoint.Win.Spread.CellType.SliderCellType sliderCellType1 = new FarPoint.Win.Spread.CellType.SliderCellType();
			this.fpSpread1 = new FarPoint.Win.Spread.FpSpread();
			this.fpSpread1_Sheet1 = new FarPoint.Win.Spread.SheetView();
			this.label2 = new System.Windows.Forms.Label();
			this.panel1 = new System.Windows.Forms.Panel();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOk = new System.Windows.Forms.Button();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.label1 = new System.Windows.Forms.Label();
			this.cbLocationLayer = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.tbNewName = new System.Windows.Forms.TextBox();
			this.ckbAvg = new System.Windows.Forms.CheckBox();
			this.ckbMax = new System.Windows.Forms.CheckBox();
			this.cbAvg = new System.Windows.Forms.ComboBox();
			this.cbMax = new System.Windows.Forms.ComboBox();
			this.tbAvg = new System.Windows.Forms.TextBox();
			this.tbMax = new System.Windows.Forms.TextBox();
			this.lbAvg1 = new System.Windows.Forms.Label();
			this.lbMax1 = new System.Windows.Forms.Label();
			this.lbMax2 = new System.Windows.Forms.Label();
			this.lbAvg2 = new System.Windows.Forms.Label();
			this.ckbUseInfrastructure = new System.Windows.Forms.CheckBox();
			((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).BeginInit();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// fpSpread1
			// 
			resources.ApplyResources(this.fpSpread1, "fpSpread1");
			this.fpSpread1.About = "2.0.7.0";
			this.fpSpread1.ColumnSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.Never;
			this.fpSpread1.HorizontalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.AsNeeded;
			this.fpSpread1.Name = "fpSpread1";
			this.fpSpread1.RowSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.Never;
			this.fpSpread1.AllowUserZoom = false;
			this.fpSpread1.Sheets.AddRange(new FarPoint.Win.Spread.SheetView[] {
            this.fpSpread1_Sheet1});
			tipAppearance1.BackColor = System.Drawing.SystemColors.Info;
			tipAppearance1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			tipAppearance1.ForeColor = System.Drawing.SystemColors.InfoText;
			this.fpSpread1.TextTipAppearance = tipAppearance1;
			this.fpSpread1.TextTipPolicy = FarPoint.Win.Spread.TextTipPolicy.Floating;
			this.fpSpread1.EditModeOff += new System.EventHandler(this.fpSpread1_EditModeOff);
			this.fpSpread1.EditModeOn += new System.EventHandler(this.fpSpread1_EditModeOn);
			// 
			// fpSpread1_Sheet1
			// 
			this.fpSpread1_Sheet1.Reset();
			this.fpSpread1_Sheet1.SheetName = "Sheet1";
			// Formulas and custom names must be loaded with R1C1 reference style
			this.fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.R1C1;
			this.fpSpread1_Sheet1.ColumnCount = 3;
			this.fpSpread1_Sheet1.RowCount = 5;
			this.fpSpread1_Sheet1.RowHeader.ColumnCount = 0;
			this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 0).Value = "Verwenden";
			this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 1).Value = "Spaltentitel";
			this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 2).Value = "Gewichtung";
			this.fpSpread1_Sheet1.Columns.Get(0).CellType = checkBoxCellType1;
			this.fpSpread1_Sheet1.Columns.Get(0).HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.Center;
			this.fpSpread1_Sheet1.Columns.Get(0).Label = "Verwenden";
			this.fpSpread1_Sheet1.Columns.Get(0).Resizable = false;
			this.fpSpread1_Sheet1.Columns.Get(0).Width = 68F;
			this.fpSpread1_Sheet1.Columns.Get(1).Label = "Spaltentitel";
			this.fpSpread1_Sheet1.Columns.Get(1).Locked = true;
			this.fpSpread1_Sheet1.Columns.Get(1).Resizable = false;
			this.fpSpread1_Sheet1.Columns.Get(1).VerticalAlignment = FarPoint.Win.Spread.CellVerticalAlignment.Center;
			this.fpSpread1_Sheet1.Columns.Get(1).Width = 207F;
			sliderCellType1.Maximum = 100;
			sliderCellType1.TickSpacing = 5;
			this.fpSpread1_Sheet1.Columns.Get(2).CellType = sliderCellType1;
			this.fpSpread1_Sheet1.Columns.Get(2).Label = "Gewichtung";
			this.fpSpread1_Sheet1.Columns.Get(2).Resizable = false;
			this.fpSpread1_Sheet1.Columns.Get(2).Width = 136F;
			this.fpSpread1_Sheet1.RowHeader.Columns.Default.Resizable = false;
			// Need to set ReferenceStyle back to default for XML serialization
			this.fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.A1;
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// panel1
			// 
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Controls.Add(this.btnCancel);
			this.panel1.Controls.Add(this.btnOk);
			this.panel1.Name = "panel1";
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Name = "btnCancel";
			// 
			// btnOk
			// 
			resources.ApplyResources(this.btnOk, "btnOk");
			this.btnOk.DialogResult = DialogResult.OK;
			this.btnOk.Name = "btnOk";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// cbLocationLayer
			// 
			this.cbLocationLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbLocationLayer.FormattingEnabled = true;
			resources.ApplyResources(this.cbLocationLayer, "cbLocationLayer");
			this.cbLocationLayer.Name = "cbLocationLayer";
			this.cbLocationLayer.SelectedIndexChanged += new System.EventHandler(this.cbLocationLayer_SelectedIndexChanged);
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// tbNewName
			// 
			resources.ApplyResources(this.tbNewName, "tbNewName");
			this.tbNewName.Name = "tbNewName";
			this.tbNewName.TextChanged += new System.EventHandler(this.tbNewName_TextChanged);
			// 
			// ckbAvg
			// 
			resources.ApplyResources(this.ckbAvg, "ckbAvg");
			this.ckbAvg.Name = "ckbAvg";
			this.ckbAvg.UseVisualStyleBackColor = true;
			this.ckbAvg.CheckedChanged += new System.EventHandler(this.ckbAvg_CheckedChanged);
			// 
			// ckbMax
			// 
			resources.ApplyResources(this.ckbMax, "ckbMax");
			this.ckbMax.Name = "ckbMax";
			this.ckbMax.UseVisualStyleBackColor = true;
			this.ckbMax.CheckedChanged += new System.EventHandler(this.ckbMax_CheckedChanged);
			// 
			// cbAvg
			// 
			this.cbAvg.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.cbAvg, "cbAvg");
			this.cbAvg.FormattingEnabled = true;
			this.cbAvg.Name = "cbAvg";
			this.cbAvg.SelectedIndexChanged += new System.EventHandler(this.cbAvg_SelectedIndexChanged);
			// 
			// cbMax
			// 
			this.cbMax.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.cbMax, "cbMax");
			this.cbMax.FormattingEnabled = true;
			this.cbMax.Name = "cbMax";
			this.cbMax.SelectedIndexChanged += new System.EventHandler(this.cbMax_SelectedIndexChanged);
			// 
			// tbAvg
			// 
			resources.ApplyResources(this.tbAvg, "tbAvg");
			this.tbAvg.Name = "tbAvg";
			this.tbAvg.TextChanged += new System.EventHandler(this.tbAvg_TextChanged);
			// 
			// tbMax
			// 
			resources.ApplyResources(this.tbMax, "tbMax");
			this.tbMax.Name = "tbMax";
			this.tbMax.TextChanged += new System.EventHandler(this.tbMax_TextChanged);
			// 
			// lbAvg1
			// 
			resources.ApplyResources(this.lbAvg1, "lbAvg1");
			this.lbAvg1.Name = "lbAvg1";
			// 
			// lbMax1
			// 
			resources.ApplyResources(this.lbMax1, "lbMax1");
			this.lbMax1.Name = "lbMax1";
			// 
			// lbMax2
			// 
			resources.ApplyResources(this.lbMax2, "lbMax2");
			this.lbMax2.Name = "lbMax2";
			// 
			// lbAvg2
			// 
			resources.ApplyResources(this.lbAvg2, "lbAvg2");
			this.lbAvg2.Name = "lbAvg2";
			//
			// ckbUseInfrastructure
			// 
			resources.ApplyResources(this.ckbUseInfrastructure, "ckbUseInfrastructure");
			this.ckbUseInfrastructure.Name = "ckbUseInfrastructure";
			this.ckbUseInfrastructure.UseVisualStyleBackColor = true;
			// 
			// frmBestLocations
			// 
			this.AcceptButton = this.btnOk;
			this.CancelButton = this.btnCancel;
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.ckbUseInfrastructure);
			this.Controls.Add(this.lbMax2);
			this.Controls.Add(this.lbAvg2);
			this.Controls.Add(this.lbMax1);
			this.Controls.Add(this.lbAvg1);
			this.Controls.Add(this.tbMax);
			this.Controls.Add(this.tbAvg);
			this.Controls.Add(this.cbMax);
			this.Controls.Add(this.cbAvg);
			this.Controls.Add(this.ckbMax);
			this.Controls.Add(this.ckbAvg);
			this.Controls.Add(this.tbNewName);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.cbLocationLayer);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.fpSpread1);
			this.Controls.Add(this.label2);
			this.Name = "frmBestLocations";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frm_FormClosing);
			this.Load += new System.EventHandler(this.frmBestLocations_Load);
			((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).EndInit();
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		public string[] ColumnKeys
		{
			get
			{
				List<string> list = new List<string>();
				for (int i = 0; i < fpSpread1_Sheet1.RowCount; i++)
				{
					if (fpSpread1_Sheet1.Cells[i, 0].Text == true.ToString())
					{
						list.Add(_NumericColumns[i].Key);
					}
				}
				return list.ToArray();
			}
		}
		public double[] ColumnWeights
		{
			get
			{
				List<double> list = new List<double>();
				for (int i = 0; i < fpSpread1_Sheet1.RowCount; i++)
				{
					if (fpSpread1_Sheet1.Cells[i, 0].Text == true.ToString())
					{						
						list.Add((int)fpSpread1_Sheet1.Cells[i, 2].Value);
					}
				}
				return list.ToArray();
			}
		}
		public string NewTargetName
		{
			get
			{
				return tbNewName.Text;
			}
		}
		public Layer TargetLayer
		{
			get
			{
				if (cbLocationLayer.SelectedIndex == 0)
				{
					return null;
				}
				else
				{
					return (Layer)cbLocationLayer.SelectedItem;
				}
			}
		}
		public bool InsertAvgDistance
		{
			get
			{
				return ckbAvg.Checked;
			}
			set
			{
				ckbAvg.Checked = value;
			}
		}
		public bool InsertMaxDistance
		{
			get
			{
				return ckbMax.Checked;
			}
			set
			{
				ckbMax.Checked = value;
			}
		}
		public Column AvgColumn
		{
			get
			{
				if (cbAvg.SelectedIndex == 0)
				{
					return null;
				}
				else
				{
					return (Column)cbAvg.SelectedItem;
				}
			}
		}
		public Column MaxColumn
		{
			get
			{
				if (cbMax.SelectedIndex == 0)
				{
					return null;
				}
				else
				{
					return (Column)cbMax.SelectedItem;
				}
			}
		}
		public string AvgColumnName
		{
			get
			{
				return tbAvg.Text;
			}
			set
			{
				tbAvg.Text = value;
			}
		}
		public string MaxColumnName
		{
			get
			{
				return tbMax.Text;
			}
			set
			{
				tbMax.Text = value;
			}
		}

		public bool UseInfrastructureData => ckbUseInfrastructure.Checked;

		public frmBestLocations(Layer memberLayer, Map map, bool hasGraph)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			ckbUseInfrastructure.Checked = hasGraph && memberLayer.Type != LayerType.Location;
			ckbUseInfrastructure.Enabled = hasGraph && memberLayer.Type != LayerType.Location;
			_Map = map;
			_MemberLayer = memberLayer;
			HelpTopic = "BestLocationsDialog.htm";

			InitStrings();
			InitializeControls();
			_TableWidth = fpSpread1.Width;
		}
		private void InitStrings()
		{
			btnOk.Text = DistrictManager.StringTable.Get("ButtonText_OK");
			btnCancel.Text = DistrictManager.StringTable.Get("ButtonText_Cancel");
			fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 0).Value = DistrictManager.StringTable.Get("frmUse");
			fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 1).Value = DistrictManager.StringTable.Get("frmColumn");
			fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 2).Value = DistrictManager.StringTable.Get("frmWeight");
			fpSpread1_Sheet1.Columns.Get(0).Label = DistrictManager.StringTable.Get("frmUse");
			fpSpread1_Sheet1.Columns.Get(1).Label = DistrictManager.StringTable.Get("frmColumn");
			fpSpread1_Sheet1.Columns.Get(2).Label = DistrictManager.StringTable.Get("frmWeight");
		}
		private void InitializeControls()
		{
			if (_MemberLayer != null)
			{
				FarPoint.Win.Spread.CellType.SliderCellType sc = new FarPoint.Win.Spread.CellType.SliderCellType();
				sc.Minimum = 1;
				sc.Maximum = 5;
				sc.TickSpacing = 1;
				sc.ChangeOnFocus = true;
				fpSpread1_Sheet1.RowCount = 0;
				_NumericColumns.Clear();
				for (int i = 0; i < _MemberLayer.Columns.Count; i++)
				{
					if (_MemberLayer.Columns[i].Type != LayerColumnType.String)
					{
						_NumericColumns.Add(_MemberLayer.Columns[i]);
						fpSpread1_Sheet1.RowCount++;
						int row = fpSpread1_Sheet1.RowCount - 1;
						fpSpread1_Sheet1.Cells[row, 0].Value = false;
						fpSpread1_Sheet1.Cells[row, 1].Value = _MemberLayer.Columns[i].Name;
						fpSpread1_Sheet1.Cells[row, 2].CellType = sc;
						fpSpread1_Sheet1.Cells[row, 2].Value = 3;
					}
				}
				cbLocationLayer.Items.Clear();
				cbLocationLayer.Items.Add(DistrictManager.StringTable.Get("BestLocationsNewLayer"));
				for (int i = _Map.MapLayers.Count - 1; i >= 0; i--)
				{
					if (_Map.MapLayers[i].Layer.Type == LayerType.Location &&
						!cbLocationLayer.Items.Contains(_Map.MapLayers[i].Layer))
					{
						cbLocationLayer.Items.Add(_Map.MapLayers[i].Layer);
					}
				}
				tbAvg.Text = DistrictManager.StringTable.Get("BestLocationsAvgDistanceColumn");
				tbMax.Text = DistrictManager.StringTable.Get("BestLocationsMaxDistanceColumn");
				cbLocationLayer.SelectedIndex = 0;
				cbLocationLayer_SelectedIndexChanged(this, null);
				tbNewName.Text = DistrictManager.StringTable.Get("BestLocationsNewLayerName",_MemberLayer.OwnerLayer.Name);
			}
		}
		private void fpSpread1_EditModeOn(object sender, EventArgs e)
		{
			try
			{
				if (fpSpread1.EditingControl is FarPoint.Win.FpSlider)
				{
					_CurrentSlider = (FarPoint.Win.FpSlider)fpSpread1.EditingControl;
					_CurrentSlider.ValueChanged += new EventHandler(_CurrentSlider_ValueChanged);
					if (_CurrentSlider.Value == 1)
					{
						toolTip1.SetToolTip(_CurrentSlider, DistrictManager.StringTable.Get("OneTimeTheWeight"));
					}
					else if (_CurrentSlider.Value == 2)
					{
						toolTip1.SetToolTip(_CurrentSlider, DistrictManager.StringTable.Get("TwoTimesTheWeight"));
					}
					else if (_CurrentSlider.Value == 3)
					{
						toolTip1.SetToolTip(_CurrentSlider, DistrictManager.StringTable.Get("ThreeTimesTheWeight"));
					}
					else if (_CurrentSlider.Value == 4)
					{
						toolTip1.SetToolTip(_CurrentSlider, DistrictManager.StringTable.Get("FoutTimesTheWeight"));
					}
					else if (_CurrentSlider.Value == 5)
					{
						toolTip1.SetToolTip(_CurrentSlider, DistrictManager.StringTable.Get("FifeTimesTheWeight"));
					}
				}
			}
			catch (Exception ex)
			{
				SymeLor.GeoMarketing.Gui.GuiComponentAccessor.HandleUnexpectedException(this, ex);
			}
		}
		private void _CurrentSlider_ValueChanged(object sender, EventArgs e)
		{
			try
			{
				if (_CurrentSlider.Value == 1)
				{
					toolTip1.SetToolTip(_CurrentSlider, DistrictManager.StringTable.Get("OneTimeTheWeight"));
				}
				else if (_CurrentSlider.Value == 2)
				{
					toolTip1.SetToolTip(_CurrentSlider, DistrictManager.StringTable.Get("TwoTimesTheWeight"));
				}
				else if (_CurrentSlider.Value == 3)
				{
					toolTip1.SetToolTip(_CurrentSlider, DistrictManager.StringTable.Get("ThreeTimesTheWeight"));
				}
				else if (_CurrentSlider.Value == 4)
				{
					toolTip1.SetToolTip(_CurrentSlider, DistrictManager.StringTable.Get("FoutTimesTheWeight"));
				}
				else if (_CurrentSlider.Value == 5)
				{
					toolTip1.SetToolTip(_CurrentSlider, DistrictManager.StringTable.Get("FifeTimesTheWeight"));
				}
			}
			catch (Exception ex)
			{
				SymeLor.GeoMarketing.Gui.GuiComponentAccessor.HandleUnexpectedException(this, ex);
			}
		}
		private void fpSpread1_EditModeOff(object sender, System.EventArgs e)
		{
			try
			{
				// Ansonsten geht es daneben und man schießt die Spread-Control an die ewige Wand 
				if (_CurrentSlider == null)
				{
					return;
				}
				try
				{
					_CurrentSlider.ValueChanged -= new EventHandler(_CurrentSlider_ValueChanged);
				}
				catch
				{
				}
			}
			catch (Exception ex)
			{
				SymeLor.GeoMarketing.Gui.GuiComponentAccessor.HandleUnexpectedException(this, ex);
			}
		}

		private void cbLocationLayer_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				toolTip1.SetToolTip(cbLocationLayer, cbLocationLayer.Text);
				cbAvg.Items.Clear();
				cbMax.Items.Clear();
				cbAvg.Items.Add(DistrictManager.StringTable.Get("BestLocationNewColumn"));
				cbMax.Items.Add(DistrictManager.StringTable.Get("BestLocationNewColumn"));
				if(cbLocationLayer.SelectedIndex == 0)
				{
					label3.Enabled = true;
					tbNewName.Enabled = true;
				}
				else
				{
					label3.Enabled = false;
					tbNewName.Enabled = false;


					Layer l = (Layer)cbLocationLayer.SelectedItem;
					for (int i = 0; i < l.Columns.Count; i++)
					{
						if (l.Columns[i].Type != LayerColumnType.String)
						{
							cbAvg.Items.Add(l.Columns[i]);
							cbMax.Items.Add(l.Columns[i]);
						}
					}
				}
				cbAvg.SelectedIndex = 0;
				cbMax.SelectedIndex = 0;
				cbAvg_SelectedIndexChanged(this, null);
				cbMax_SelectedIndexChanged(this, null);

			}
			catch (Exception exception)
			{
				SymeLor.GeoMarketing.Gui.GuiComponentAccessor.HandleUnexpectedException(this, exception);
			}
		}

		private void ckbAvg_CheckedChanged(object sender, EventArgs e)
		{
			try
			{
				if (ckbAvg.Checked == true)
				{
					lbAvg1.Enabled = true;
					lbAvg2.Enabled = true;
					tbAvg.Enabled = true;
					cbAvg.Enabled = true;
				}
				else
				{
					lbAvg1.Enabled = false;
					lbAvg2.Enabled = false;
					tbAvg.Enabled = false;
					cbAvg.Enabled = false;
				}
				cbAvg_SelectedIndexChanged(this, null);
			}
			catch (Exception exception)
			{
				SymeLor.GeoMarketing.Gui.GuiComponentAccessor.HandleUnexpectedException(this, exception);
			}
		}

		private void ckbMax_CheckedChanged(object sender, EventArgs e)
		{
			try
			{
				if (ckbMax.Checked == true)
				{
					lbMax1.Enabled = true;
					lbMax2.Enabled = true;
					tbMax.Enabled = true;
					cbMax.Enabled = true;
				}
				else
				{
					lbMax1.Enabled = false;
					lbMax2.Enabled = false;
					tbMax.Enabled = false;
					cbMax.Enabled = false;
				}
				cbMax_SelectedIndexChanged(this, null);
			}
			catch (Exception exception)
			{
				SymeLor.GeoMarketing.Gui.GuiComponentAccessor.HandleUnexpectedException(this, exception);
			}
		}

		private void cbAvg_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				toolTip1.SetToolTip(cbAvg, cbAvg.Text);
				if (cbAvg.SelectedIndex == 0 && cbAvg.Enabled == true)
				{
					lbAvg2.Enabled = true;
					tbAvg.Enabled = true;
				}
				else
				{
					lbAvg2.Enabled = false;
					tbAvg.Enabled = false;
				}
			}
			catch (Exception exception)
			{
				SymeLor.GeoMarketing.Gui.GuiComponentAccessor.HandleUnexpectedException(this, exception);
			}
		}

		private void cbMax_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				toolTip1.SetToolTip(cbMax, cbMax.Text);
				if (cbMax.SelectedIndex == 0 && cbMax.Enabled == true)
				{
					lbMax2.Enabled = true;
					tbMax.Enabled = true;
				}
				else
				{
					lbMax2.Enabled = false;
					tbMax.Enabled = false;
				}
			}
			catch (Exception exception)
			{
				SymeLor.GeoMarketing.Gui.GuiComponentAccessor.HandleUnexpectedException(this, exception);
			}
		}

		private void frm_FormClosing(object sender, FormClosingEventArgs e)
		{
			try
			{
				// OK without a column asks here, where the OK button's DialogResult closes the form (Mono
				// closes it before the button's Click runs); No keeps the dialog open.
				if (DialogResult == DialogResult.OK && ColumnKeys.Length == 0)
					e.Cancel = MessageBox.Show(this,
									   DistrictManager.StringTable.Get("GenerateLocationsWithoutColumns"),
									   DistrictManager.StringTable.Get("GenerateLocationsWithoutColumnsCaption"),
									   MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No;
			}
			catch (Exception exception)
			{
				SymeLor.GeoMarketing.Gui.GuiComponentAccessor.HandleUnexpectedException(this, exception);
			}
		}

		private void tbNewName_TextChanged(object sender, EventArgs e)
		{
			toolTip1.SetToolTip(tbNewName, tbNewName.Text);
		}

		private void tbAvg_TextChanged(object sender, EventArgs e)
		{
			toolTip1.SetToolTip(tbAvg, tbAvg.Text);
		}

		private void tbMax_TextChanged(object sender, EventArgs e)
		{
			toolTip1.SetToolTip(tbMax, tbMax.Text);
		}

		private void frmBestLocations_Load(object sender, EventArgs e)
		{
			Graphics graphics = CreateGraphics();
			if (graphics.DpiX > 96)
			{
				float scaleFactor = (float)fpSpread1.Width / (float)_TableWidth;
				float rowswidth = 0;
				for (int i = 0; i < fpSpread1_Sheet1.ColumnCount -1; i++)
				{
					fpSpread1_Sheet1.Columns[i].Width = fpSpread1_Sheet1.Columns[i].Width * scaleFactor;
					rowswidth = rowswidth + (int)fpSpread1_Sheet1.Columns[i].Width;
				}
				fpSpread1_Sheet1.Columns[fpSpread1_Sheet1.ColumnCount - 1].Width = fpSpread1.Width - rowswidth -
					2 * SystemInformation.Border3DSize.Width - SystemInformation.VerticalScrollBarWidth;
			}
			graphics.Dispose();
		}
	}
}
