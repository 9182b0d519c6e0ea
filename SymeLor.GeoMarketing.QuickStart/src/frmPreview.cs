/*
 * Shows rows of string data in a read-only spreadsheet dialog. The constructor runs the designer
 * setup, then initDialog, then wires the Close button. Initialize builds a DataSet with one string
 * column per title or per cell of the widest row, gives repeated titles numbered suffixes, binds
 * the table to the sheet and sizes each column to its content. Close returns DialogResult.OK.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Gui;
using FarPoint.Win.Spread.CellType;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.QuickStart
{
	/// <summary>
	/// Summary description for frmPreview.
	/// </summary>
	public class frmPreview : LastLocationForm
	{
		private System.ComponentModel.IContainer components;
		private FarPoint.Win.Spread.FpSpread fpSpreadPreview;
		private FarPoint.Win.Spread.SheetView fpSpreadPreview_Sheet1;
		private System.Windows.Forms.Button btnClose;

		protected override void Dispose(bool disposing)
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
	
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmPreview));
			FarPoint.Win.Spread.TipAppearance tipAppearance1 = new FarPoint.Win.Spread.TipAppearance();
			this.fpSpreadPreview = new FarPoint.Win.Spread.FpSpread();
			this.fpSpreadPreview_Sheet1 = new FarPoint.Win.Spread.SheetView();
			this.btnClose = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.fpSpreadPreview)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.fpSpreadPreview_Sheet1)).BeginInit();
			this.SuspendLayout();
			// 
			// fpSpreadPreview
			// 
			this.fpSpreadPreview.About = "2.0.7.0";
			resources.ApplyResources(this.fpSpreadPreview, "fpSpreadPreview");
			this.fpSpreadPreview.BackColor = System.Drawing.SystemColors.Control;
			this.fpSpreadPreview.HorizontalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.Never;
			this.fpSpreadPreview.Name = "fpSpreadPreview";
			this.fpSpreadPreview.SelectionBlockOptions = FarPoint.Win.Spread.SelectionBlockOptions.Remove;
			this.fpSpreadPreview.Sheets.AddRange(new FarPoint.Win.Spread.SheetView[] {
																						this.fpSpreadPreview_Sheet1});
			tipAppearance1.BackColor = System.Drawing.SystemColors.Info;
			tipAppearance1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			tipAppearance1.ForeColor = System.Drawing.SystemColors.InfoText;
			this.fpSpreadPreview.TextTipAppearance = tipAppearance1;
			this.fpSpreadPreview.VerticalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.Never;
			// 
			// fpSpreadPreview_Sheet1
			// 
			this.fpSpreadPreview_Sheet1.Reset();
			this.fpSpreadPreview_Sheet1.SheetName = "Sheet1";
			// Formulas and custom names must be loaded with R1C1 reference style
			this.fpSpreadPreview_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.R1C1;
			this.fpSpreadPreview_Sheet1.ColumnHeader.DefaultStyle.BackColor = System.Drawing.SystemColors.Window;
			this.fpSpreadPreview_Sheet1.ColumnHeader.DefaultStyle.Locked = false;
			this.fpSpreadPreview_Sheet1.ColumnHeader.DefaultStyle.Parent = "HeaderDefault";
			this.fpSpreadPreview_Sheet1.DefaultStyle.BackColor = System.Drawing.SystemColors.Window;
			this.fpSpreadPreview_Sheet1.DefaultStyle.Locked = false;
			this.fpSpreadPreview_Sheet1.DefaultStyle.Parent = "DataAreaDefault";
			this.fpSpreadPreview_Sheet1.GrayAreaBackColor = System.Drawing.SystemColors.Window;
			this.fpSpreadPreview_Sheet1.HorizontalGridLine = new FarPoint.Win.Spread.GridLine(FarPoint.Win.Spread.GridLineType.None);
			this.fpSpreadPreview_Sheet1.OperationMode = FarPoint.Win.Spread.OperationMode.ReadOnly;
			this.fpSpreadPreview_Sheet1.RowHeader.Columns.Get(0).Width = 39F;
			this.fpSpreadPreview_Sheet1.RowHeader.DefaultStyle.BackColor = System.Drawing.SystemColors.Window;
			this.fpSpreadPreview_Sheet1.RowHeader.DefaultStyle.Locked = false;
			this.fpSpreadPreview_Sheet1.RowHeader.DefaultStyle.Parent = "HeaderDefault";
			this.fpSpreadPreview_Sheet1.RowHeader.Visible = false;
			this.fpSpreadPreview_Sheet1.VerticalGridLine = new FarPoint.Win.Spread.GridLine(FarPoint.Win.Spread.GridLineType.None);
			// Switch back to A1 reference style
			this.fpSpreadPreview_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.A1;
			// 
			// btnClose
			// 
			resources.ApplyResources(this.btnClose, "btnClose");
			this.btnClose.Name = "btnClose";
			this.btnClose.UseVisualStyleBackColor = true;
			// 
			// frmPreview
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.fpSpreadPreview);
			this.Name = "frmPreview";
			((System.ComponentModel.ISupportInitialize)(this.fpSpreadPreview)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.fpSpreadPreview_Sheet1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		public frmPreview()
		{
			InitializeComponent();

			initDialog();

			this.btnClose.Click += new EventHandler(this.Handle_btnClose_Click);

			this.fpSpreadPreview.SetCursor(FarPoint.Win.Spread.CursorType.SplitBar, Cursors.Arrow);
		}

		/// <summary>
		/// Initializes the dialog.
		/// </summary>
		private void initDialog()
		{
			this.ShowInTaskbar = false;
			this.HelpTopic = "PreviewDataDialog.htm";

			this.btnClose.Text = QuickStartTools.GetGuiString("ButtonText_Close");
		}

		public void Initialize(string[] colTitles, string[][] previewData)
		{
			// If either array is null, the method returns and the sheet stays empty.
			if (colTitles == null || previewData == null)
				return;

			DataSet ds = new DataSet();
			DataTable dt = ds.Tables.Add();

			// set column count
			int colCount = colTitles.Length;
			for (int i = 0; i < previewData.Length; i++)
			{
				// Column count is the larger of the title count and the longest row. For example,
				// 2 titles with rows of length 3 and 1 give 3 columns, and the third column gets
				// an empty title.
				colCount = Math.Max(colCount, previewData [i].Length);
			}

			// create columns
			for (int c = 0; c < colCount; c++)
			{
				string columnName = (c < colTitles.Length ? colTitles [c] : "");

				// DataTable rejects duplicate column names, so each name is made unique before it
				// is added.
				DataColumn col = dt.Columns.Add(getUniqueColumnName(columnName, dt));
				col.DataType = typeof(string);
			}

			// fill in the data
			for (int r = 0; r < previewData.Length; r++)
			{
				// Values fill columns from the left, so a shorter row leaves its trailing cells
				// empty.
				dt.Rows.Add(previewData [r]);
			}

			this.fpSpreadPreview_Sheet1.DataSource = ds;

			//auto resize the columns
			foreach (FarPoint.Win.Spread.Column column in this.fpSpreadPreview_Sheet1.Columns)
			{
				// Sizing runs after binding so the widths match the loaded data.
				column.Width = column.GetPreferredWidth();
			}
		}

		private string getUniqueColumnName(string name, DataTable dt)
		{
			int counter = 1;
			string newName = name;

			// while the name exists append a number
			for (bool nameExists = columnNameExists(newName, dt);
				nameExists && counter < 1000000;
				counter++)
			{
				// For example, if "Name" is taken, "Name (1)" is tried, then "Name (2)". The loop
				// stops after 999999 tries and returns the last name it tried.
				newName = name + " (" + counter.ToString() + ")";
				nameExists = columnNameExists(newName, dt);
			}

			return newName;
		}


		private bool columnNameExists(string name, DataTable dt)
		{
			foreach (DataColumn dc in dt.Columns)
			{
				if (dc.ColumnName.Equals(name))
					return true;
			}

			return false;
		}

		private void Handle_btnClose_Click(object sender, System.EventArgs e)
		{	
			// Setting DialogResult closes the form when it is shown as a modal dialog.
			this.DialogResult = DialogResult.OK;
		}
	}
}
