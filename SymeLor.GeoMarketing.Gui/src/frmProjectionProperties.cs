/*
 * Shows a dialog in which the user picks one of the supplied projections from a combo box and
 * edits its integer parameters in a two-column grid, where each value is shown divided by one
 * million. The constructor clones the given current projection, and initGui puts that clone into
 * the array in place of the entry of the same type and selects it, which runs
 * cbProjections_SelectedIndexChanged to fill the grid. Grid edits come back through
 * fpSpread1_Sheet1_CellChanged, which rounds them to integers and stores them in both the array
 * entry and _CurrentProjection. The _Inserting and _DontFire flags keep that handler from reacting
 * to the form's own writes to the grid. The preview panel draws _CurrentProjection, and the caller
 * reads CurrentProjection once the dialog has closed.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using FarPoint.Win.Spread;

using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// Summary description for frmProjectionProperties.
	/// </summary>
	internal class frmProjectionProperties : SymeLor.GeoMarketing.Shared.DefaultModalFormBase
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox cbProjections;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOk;
		private FarPoint.Win.Spread.FpSpread fpSpread1;
		private FarPoint.Win.Spread.SheetView fpSpread1_Sheet1;
		private System.Windows.Forms.Label label2;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// The caller's array itself, not a copy: initGui replaces one of its entries with the
		/// clone, and edits are written back into the selected entry.
		/// </summary>
		private Projection[] _Projections;
		private Projection _CurrentProjection;
		private System.Windows.Forms.Button btnPreview;
		private System.Windows.Forms.Panel pnlPreview;
		private System.Windows.Forms.ToolTip toolTip1;
		/// <summary>
		/// True while cbProjections_SelectedIndexChanged is filling the grid, so CellChanged
		/// ignores those writes.
		/// </summary>
		private bool _Inserting;
		/// <summary>
		/// True while CellChanged rewrites the value column, so those writes do not start the
		/// handler again.
		/// </summary>
		private bool _DontFire;
		/// <summary>
		/// The clone of the projection selected in the combo box, with the grid edits applied; it
		/// is meant to be read after the dialog closes.
		/// </summary>
		public Projection CurrentProjection
		{
			get{return _CurrentProjection;}
		}

		public frmProjectionProperties(Projection[] projections, Projection currentProjection)
		{
			if (projections == null)
			{
				throw new System.NullReferenceException("frmProjectionProperties: There are no Projections available!");
			}
			else
			{
				_Projections = projections;
			}

			// With no current projection the field stays null, and initGui then selects the first
			// entry.
			if (currentProjection != null)
			{
				_CurrentProjection = currentProjection.Clone();
			}

			// Controls must exist before strings are set, and initGui must run last because
			// selecting an index fills the grid.
			InitializeComponent();
			InitStrings();
			initGui();

			this.HelpTopic = "projektion_einstellen.htm";

			// F2-Taste für Editieren verfügbar machen (Excel-Style)
			InputMap im = (InputMap)fpSpread1.GetInputMap(FarPoint.Win.Spread.InputMapMode.WhenAncestorOfFocused);
			// F2 starts editing a cell and F3 is bound to no action.
			Keystroke startEdit = new Keystroke(Keys.F2, Keys.None);
			Keystroke dontStartEdit = new Keystroke(Keys.F3, Keys.None);
			im.Put(startEdit, SpreadActions.StartEditing);
			im.Put(dontStartEdit, SpreadActions.None);

			this.VisibleChanged += new System.EventHandler(this.frmProjectionProperties_VisibleChanged);

		}

		/// <summary>
		/// This runs on every visibility change, hiding as well as showing. For example, above 96
		/// DPI a grid 400 wide gets 260 for the first column and 140 minus two 3D border widths for
		/// the second.
		/// </summary>
		private void frmProjectionProperties_VisibleChanged(object sender, System.EventArgs e) 
		{
			// responsive design
			Graphics GR = this.CreateGraphics();
			if(GR.DpiX > 96)
			{
				this.fpSpread1_Sheet1.Columns[0].Width = (float)this.fpSpread1.Width * 0.65F;
				this.fpSpread1_Sheet1.Columns[1].Width = (this.fpSpread1.Width - this.fpSpread1_Sheet1.Columns[0].Width) - (2 * SystemInformation.Border3DSize.Width);
			}
			GR.Dispose();
		}


		private void initGui()
		{
			int index = -1;
			for(int i=0; i<_Projections.Length; i++)
			{
				// Items are added in array order, so SelectedIndex indexes _Projections directly.
				cbProjections.Items.Add(GuiManager.StringTable.Get(_Projections[i].Name));
				if (_CurrentProjection != null)
				{
					if (_Projections[i].ProjectionType == _CurrentProjection.ProjectionType)
					{
						index = i;
						// If several entries match the type, the last one is selected and each of
						// them is replaced by the same clone.
						_Projections[i] = _CurrentProjection;
					}
				}
				else
				{
					index = 0;
				}
			}
			// An empty array always throws here, even when no current projection was given.
			if (index == -1)
			{
				throw new System.ArgumentException("frmProjectionProperties: Type of currentProjection not found in projections!");
			}
			else
			{
				cbProjections.SelectedIndex = index;
			}

		}

		private void InitStrings()
		{
			btnCancel.Text			= GuiManager.StringTable.Get("ButtonText_Cancel");			
			btnOk.Text				= GuiManager.StringTable.Get("ButtonText_OK");			

			// Spread-Header
			fpSpread1_Sheet1.ColumnHeader.Cells.Get(0,0).Value = GuiManager.StringTable.Get("frmProjectPropertiesParameter");
			fpSpread1_Sheet1.ColumnHeader.Cells.Get(0,1).Value = GuiManager.StringTable.Get("frmProjectPropertiesValue");		
			fpSpread1_Sheet1.Columns.Get(0).Label = GuiManager.StringTable.Get("frmProjectPropertiesParameter");
			fpSpread1_Sheet1.Columns.Get(1).Label = GuiManager.StringTable.Get("frmProjectPropertiesValue");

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
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Vom Windows Form-Designer generierter Code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmProjectionProperties));
			FarPoint.Win.Spread.TipAppearance tipAppearance1 = new FarPoint.Win.Spread.TipAppearance();
			FarPoint.Win.Spread.CellType.NumberCellType numberCellType1 = new FarPoint.Win.Spread.CellType.NumberCellType();
			this.label1 = new System.Windows.Forms.Label();
			this.cbProjections = new System.Windows.Forms.ComboBox();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOk = new System.Windows.Forms.Button();
			this.fpSpread1 = new FarPoint.Win.Spread.FpSpread();
			this.fpSpread1_Sheet1 = new FarPoint.Win.Spread.SheetView();
			this.pnlPreview = new System.Windows.Forms.Panel();
			this.label2 = new System.Windows.Forms.Label();
			this.btnPreview = new System.Windows.Forms.Button();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// cbProjections
			// 
			this.cbProjections.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.cbProjections, "cbProjections");
			this.cbProjections.Name = "cbProjections";
			this.cbProjections.SelectedIndexChanged += new System.EventHandler(this.cbProjections_SelectedIndexChanged);
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Name = "btnCancel";
			// 
			// btnOk
			// 
			resources.ApplyResources(this.btnOk, "btnOk");
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk.Name = "btnOk";
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// fpSpread1
			// 
			this.fpSpread1.About = "2.0.7.0";
			resources.ApplyResources(this.fpSpread1, "fpSpread1");
			this.fpSpread1.BackColor = System.Drawing.SystemColors.Control;
			this.fpSpread1.EditModeReplace = true;
			this.fpSpread1.HorizontalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.Never;
			this.fpSpread1.Name = "fpSpread1";
			this.fpSpread1.Sheets.AddRange(new FarPoint.Win.Spread.SheetView[] {
																				   this.fpSpread1_Sheet1});
			tipAppearance1.BackColor = System.Drawing.SystemColors.Info;
			tipAppearance1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			tipAppearance1.ForeColor = System.Drawing.SystemColors.InfoText;
			this.fpSpread1.TextTipAppearance = tipAppearance1;
			this.fpSpread1.TextTipPolicy = FarPoint.Win.Spread.TextTipPolicy.Fixed;
			this.fpSpread1.VerticalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.AsNeeded;
			// 
			// fpSpread1_Sheet1
			// 
			this.fpSpread1_Sheet1.Reset();
			this.fpSpread1_Sheet1.SheetName = "Sheet1";
			// Formulas and custom names must be loaded with R1C1 reference style
			this.fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.R1C1;
			this.fpSpread1_Sheet1.ColumnCount = 2;
			this.fpSpread1_Sheet1.RowCount = 5;
			this.fpSpread1_Sheet1.RowHeader.ColumnCount = 0;
			this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 0).Value = "Parameter";
			this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 1).Value = "Wert";
			this.fpSpread1_Sheet1.Columns.Get(0).HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.Left;
			this.fpSpread1_Sheet1.Columns.Get(0).Label = "Parameter";
			this.fpSpread1_Sheet1.Columns.Get(0).Locked = true;
			this.fpSpread1_Sheet1.Columns.Get(0).Resizable = false;
			this.fpSpread1_Sheet1.Columns.Get(0).VerticalAlignment = FarPoint.Win.Spread.CellVerticalAlignment.Center;
			this.fpSpread1_Sheet1.Columns.Get(0).Width = 124F;
			numberCellType1.SpinButton = true;
			numberCellType1.SpinWrap = true;
			this.fpSpread1_Sheet1.Columns.Get(1).CellType = numberCellType1;
			this.fpSpread1_Sheet1.Columns.Get(1).HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.Right;
			this.fpSpread1_Sheet1.Columns.Get(1).Label = "Wert";
			this.fpSpread1_Sheet1.Columns.Get(1).Resizable = false;
			this.fpSpread1_Sheet1.Columns.Get(1).VerticalAlignment = FarPoint.Win.Spread.CellVerticalAlignment.Center;
			this.fpSpread1_Sheet1.Columns.Get(1).Width = 178F;
			((FarPoint.Win.Spread.Column)(this.fpSpread1_Sheet1.RowHeader.Columns.Default)).Resizable = false;

			this.fpSpread1_Sheet1.CellChanged += new FarPoint.Win.Spread.SheetViewEventHandler(this.fpSpread1_Sheet1_CellChanged);

			// Reset to A1 reference style
			this.fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.A1;
			// 
			// pnlPreview
			// 
			resources.ApplyResources(this.pnlPreview, "pnlPreview");
			this.pnlPreview.Name = "pnlPreview";
			this.pnlPreview.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlPreview_Paint);
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// btnPreview
			// 
			resources.ApplyResources(this.btnPreview, "btnPreview");
			this.btnPreview.Name = "btnPreview";
			this.btnPreview.Click += new System.EventHandler(this.btnPreview_Click);
			// 
			// frmProjectionProperties
			// 
			this.AcceptButton = this.btnOk;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this.btnCancel;
			this.Controls.Add(this.btnPreview);
			this.Controls.Add(this.pnlPreview);
			this.Controls.Add(this.fpSpread1);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.cbProjections);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label2);
			this.Name = "frmProjectionProperties";
			((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		#region Events
		private void cbProjections_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				// Missing parameters are filled with the defaults and stored in the array entry,
				// so selecting this entry again keeps them.
				if (_Projections[cbProjections.SelectedIndex].Parameters == null)
				{
					// 1. Assign default projection parameters
					int[] pars = new int[_Projections[cbProjections.SelectedIndex].ParameterCount];
					for (int i = 0; i < pars.Length; i++)
					{
						pars[i] = _Projections[cbProjections.SelectedIndex].GetParameterDescription(i).DefaultValue;
					}
					_Projections[cbProjections.SelectedIndex].Parameters = pars;
				}
				
				// 2. Clone current projection
				_CurrentProjection = _Projections[cbProjections.SelectedIndex].Clone();

				// 3. Display projection parameters
				fpSpread1_Sheet1.RowCount = _CurrentProjection.ParameterCount;
				// Parameters and their limits are integers in millionths, so a stored 8200000 is
				// shown as 8.2, with range checking done on the same scale.
				double factor = 1000000;
				_Inserting = true;
				for(int i=0; i<_CurrentProjection.ParameterCount; i++)
				{
					fpSpread1_Sheet1.Cells[i, 0].Text = GuiManager.StringTable.Get(_CurrentProjection.GetParameterDescription(i).Name);
					double min = _CurrentProjection.GetParameterDescription(i).MinValue / factor;
					double max = _CurrentProjection.GetParameterDescription(i).MaxValue / factor;
					fpSpread1_Sheet1.Cells[i, 1].CellType = getNumberCellType(min, max);
					fpSpread1_Sheet1.Cells[i, 1].Value = _CurrentProjection.Parameters[i] / factor;
				}
				_Inserting = false;

				// 4. Refresh ToolTip
				toolTip1.SetToolTip(cbProjections, cbProjections.Text);
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}

		}

		private FarPoint.Win.Spread.CellType.NumberCellType getNumberCellType(double min, double max)
		{
			FarPoint.Win.Spread.CellType.NumberCellType numberCell = new FarPoint.Win.Spread.CellType.NumberCellType();
			numberCell.DecimalPlaces = -1;
			numberCell.MinimumValue = min;
			numberCell.MaximumValue = max;

			return numberCell;
		}

		private void fpSpread1_Sheet1_CellChanged(object sender, FarPoint.Win.Spread.SheetViewEventArgs e)
		{
			try
			{
				bool outOfRange = false;
				// Only a user edit gets past this check.
				if (!_DontFire && !_Inserting)
				{
					// Column 0 is locked; a change anywhere else skips the store but still reaches
					// the refresh below.
					if (e.Column == 1)
					{
						int[] currParams = _CurrentProjection.Parameters;

						if (fpSpread1_Sheet1.Cells[e.Row, e.Column].Value != null && fpSpread1_Sheet1.Cells[e.Row, e.Column].Value is double)
						{
							// Rounded to whole millionths of a degree: 8.2 is stored as 8200000 (the
							// product 8199999.999... truncated showed 8.199999), 12.3456789 as 12345679.
							currParams[e.Row] = (int)Math.Round(((double)fpSpread1_Sheet1.Cells[e.Row, e.Column].Value) * 1000000);

							// Writing to the array entry keeps the edit when the user switches to
							// another projection and back, because selection clones from the
							// array.
							_Projections[cbProjections.SelectedIndex].Parameters = currParams;
							_CurrentProjection.Parameters = currParams;
						}
						else
						{
							// A cell without a double value (for example, cleared) is neither
							// stored nor refreshed.
							outOfRange = true;
						}
					}
					if (!outOfRange)
					{
						int[] currParams = _CurrentProjection.Parameters;

						_DontFire = true;
						for (int i = 0; i < currParams.Length; i++)
						{
							// The refresh shows the rounded integer, so a typed 12.3456789 is
							// displayed as 12.345679.
							fpSpread1_Sheet1.Cells[i, 1].Value = currParams[i] / 1000000.0;
						}
						_DontFire = false;
					}
				}	
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}

		}
		#endregion

		#region Button-Events
		private void btnPreview_Click(object sender, System.EventArgs e)
		{
			try
			{
				pnlPreview.Refresh();
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		#endregion

		#region PreviewPanel Paint-Event
		private void pnlPreview_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			try
			{
				// Painting can happen before any projection or parameters are set; in that case
				// the panel is left blank.
				if (_CurrentProjection != null && _CurrentProjection.Parameters != null)
				{
					_CurrentProjection.DrawPreview(e.Graphics, pnlPreview.Width);
				}
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}
		#endregion

		/// <summary>
		/// The OK button's DialogResult property sets the result; this handler only closes the
		/// form.
		/// </summary>
		private void btnOk_Click(object sender, System.EventArgs e)
		{
			try
			{
				this.Close();
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}

		}




	}
}
