/*
 * A WinForms user control for editing the six grid-line pens of a table cell format: top, bottom,
 * left and right borders, plus the inner row and column lines. Init works on a new format built
 * from the caller's and loads its pens into the preview box. The user then changes pens through
 * the box, the six check boxes or the three buttons, and every new pen is a clone of the pen
 * picker's selection. When the box reports changed pens, the check boxes are resynchronised and,
 * if enabled, the dirty checker receives the updated format.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;
using SymeLor.GeoMarketing.Shared;



namespace SymeLor.GeoMarketing.Gui.Presentations
{
	internal class TableGridLinesFormatControl : System.Windows.Forms.UserControl
	{
		#region UI
			private System.Windows.Forms.Label label4;
			private System.Windows.Forms.CheckBox ckbRight;
			private System.Windows.Forms.CheckBox ckbColumn;
			private System.Windows.Forms.CheckBox ckbLeft;
			private System.Windows.Forms.CheckBox ckbRow;
			private System.Windows.Forms.CheckBox ckbBottom;
			private System.Windows.Forms.CheckBox ckbTop;
			private System.Windows.Forms.Button btnNone;
			private System.Windows.Forms.Button btnOuter;
			private System.Windows.Forms.Button btnInner;

			private CellFormatBox cellFormatBox1;
			private SymeLor.GeoMarketing.Gui.Properties.PenControl penControl1;
			private System.Windows.Forms.Label label3;
			private System.Windows.Forms.Label label5;
			/// <summary>
			/// Required designer variable.
			/// </summary>
			private System.ComponentModel.Container components = null;

			private SymeLor.GeoMarketing.Api.RgCellFormat _cellFormat = null;
			/// <summary>
			/// True while the check boxes are being set from code, so their CheckedChanged handlers
			/// return early. Without it, resyncing a visible border's check box would replace that
			/// border with a clone of the picker's pen and lose its own style.
			/// </summary>
			private bool _changingCheckBox = false;

			/// <summary>
			/// Defaults to false, in which case no DirtyChecker call is made. Set it before Init,
			/// which reads it to pause the checker and record the baseline.
			/// </summary>
			private bool _callDirtyChecker = false;
			public bool CallDirtyChecker{
				get { return _callDirtyChecker; }
				set { _callDirtyChecker = value; }
			}
		#endregion UI

		#region Konstruktor
			public TableGridLinesFormatControl()
			{
				// This call is required by the Windows.Forms Designer.
				InitializeComponent();

				// With no anchor, layout leaves these two alone, and handle_Control_SizeChanged
				// positions them instead.
				btnOuter.Anchor = AnchorStyles.None;
				ckbColumn.Anchor = AnchorStyles.None;

				this.SizeChanged += new EventHandler(handle_Control_SizeChanged);
				// The box asks for a pen through this event whenever it needs one. The handler
				// gives it a clone of the picker's selection.
				cellFormatBox1.GetPen += new CellFormatBox.GetPenEventHandler(handle_cellFormatBox1_GetPen);
				cellFormatBox1.PensChanged += new EventHandler(handle_cellFormatBox1_PensChanged);

				btnNone.Click += new System.EventHandler(this.handle_btnNone_Click);
				btnOuter.Click += new System.EventHandler(this.handle_btnOuter_Click);
				btnInner.Click += new System.EventHandler(this.handle_btnInner_Click);
				ckbTop.CheckedChanged += new System.EventHandler(this.handle_ckbTop_CheckedChanged);
				ckbRow.CheckedChanged += new System.EventHandler(this.handle_ckbRow_CheckedChanged);
				ckbBottom.CheckedChanged += new System.EventHandler(this.handle_ckbBottom_CheckedChanged);
				ckbLeft.CheckedChanged += new System.EventHandler(this.handle_ckbLeft_CheckedChanged);
				ckbColumn.CheckedChanged += new System.EventHandler(this.handle_ckbColumn_CheckedChanged);
				ckbRight.CheckedChanged += new System.EventHandler(this.handle_ckbRight_CheckedChanged);
				penControl1.init();
			}
		#endregion Konstruktor

		#region Eigenschaften
			/// <summary>
			/// Liste mit den gewählten Linien.
			/// Aufbau:
			/// LineFormats[0] = RowFormat
			/// LineFormats[1] = ColFormat
			/// LineFormats[2] = TopFormat
			/// LineFormats[3] = BottomFormat
			/// LineFormats[4] = LeftFormat
			/// LineFormats[5] = RightFormat
			/// </summary>
			public RgPen[] LineFormats
			{
				get	{
					// The array is rebuilt on every read, and its order matches the one that
					// Init(RgPen[]) expects.
					return new RgPen[6]{cellFormatBox1.RowBorder,
										cellFormatBox1.ColumnBorder,
										cellFormatBox1.TopBorder,
										cellFormatBox1.BottomBorder,
										cellFormatBox1.LeftBorder,
										cellFormatBox1.RightBorder};
				}
			}

			/// <summary>
			/// Returns the RgCellFormat instance used within this control
			///  (including any changes made by the user).
			/// </summary>
			public RgCellFormat CellFormat
			{
				// _cellFormat is null until Init runs, so reading this property earlier throws.
				// Each read first copies the box's current pens and flags into the internal
				// format.
				get { 
					_cellFormat.BottomBorder = cellFormatBox1.BottomBorder;
					_cellFormat.TopBorder = cellFormatBox1.TopBorder;
					_cellFormat.LeftBorder = cellFormatBox1.LeftBorder;
					_cellFormat.RightBorder = cellFormatBox1.RightBorder;
					_cellFormat.RowBorder = cellFormatBox1.RowBorder;
					_cellFormat.ColumnBorder = cellFormatBox1.ColumnBorder;
					_cellFormat.PensValid = cellFormatBox1.PensValid;
					// FormatValid is reset to None on every read, whatever the box holds.
					_cellFormat.FormatValid = SymeLor.GeoMarketing.Shared.CellFormat.UpdateFlags.None;
					_cellFormat.PensSet = cellFormatBox1.PensSet;
					return _cellFormat;
				}
			}
		#endregion Eigenschaften

		#region Methoden

			/// <summary>
			/// tableSize.Width counts columns and Height counts rows. For a 1×3 table, only the
			/// column check box is disabled. For 1×1, the row and column check boxes and the Inner
			/// button are all disabled, because no inner lines exist.
			/// </summary>
			public void Init(RgCellFormat format, Size tableSize)
			{
				if (_callDirtyChecker)
				{
					DirtyChecker.IsActive = false;  // «dirty» sonst ausgelöst beim anzeigen des Controls !
				}
				// Edits go to this new instance, not to the format object the caller passed in.
				_cellFormat = new RgCellFormat(format);
				cellFormatBox1.PensValid = _cellFormat.PensValid;
				cellFormatBox1.SingleColumn = ( tableSize.Width == 1 );
				cellFormatBox1.SingleRow = ( tableSize.Height == 1 );
				if (cellFormatBox1.SingleRow)
					ckbRow.Enabled = false;
				else
					ckbRow.Enabled = true;
				if (cellFormatBox1.SingleColumn)
					ckbColumn.Enabled = false;
				else
					ckbColumn.Enabled = true;
				if (cellFormatBox1.SingleColumn && cellFormatBox1.SingleRow)
					btnInner.Enabled = false;
				else
					btnInner.Enabled = true;
				// The guard covers SetBorders, so any check-box updates it causes do not write
				// pens back.
				_changingCheckBox = true;
				cellFormatBox1.SetBorders(_cellFormat);
				_changingCheckBox = false;
				cellFormatBox1.Refresh();
				if (_callDirtyChecker)
				{
					DirtyChecker.IsActive = true;
					// The baseline is read through CellFormat after the box holds the pens, so it
					// matches what the control shows.
					DirtyChecker.SetInitialData(CellFormat);
				}
			}

			/// <summary>
			/// lineFormats uses the LineFormats order and needs at least six entries, or indexing
			/// throws. A 2×2 size enables all check boxes and the Inner button.
			/// </summary>
			public void Init(RgPen[] lineFormats)
			{
				RgCellFormat cf = RgCellFormat.CreateDefault();
				cf.TopBorder = lineFormats[2];
				cf.BottomBorder = lineFormats[3];
				cf.RightBorder = lineFormats[5];
				cf.LeftBorder = lineFormats[4];
				cf.RowBorder = lineFormats[0];
				cf.ColumnBorder = lineFormats[1];
				Init(cf, new Size(2, 2));
			}

			/// <summary>
			/// Must be called whenever an update of DirtyChecker data is required
			/// but no data update has been fired via a controls user interface.
			/// </summary>
			public void UpdateDirtyState()
			{
				if (_callDirtyChecker)
				{
					// This passes _cellFormat as last synced, without copying the box's pens
					// first. cellFormatChanged, by contrast, reads through CellFormat.
					DirtyChecker.DataChanged(_cellFormat);
				}
			}

			/// <summary>
			/// Returns if any textbox within it currently owns the input focus.
			/// </summary>
			/// <returns>bool</returns>
			public bool HasAnyTextboxFocus()
			{
				return this.penControl1.HasAnyTextboxFocus();
			}

			void cellFormatChanged()
			{
				if (_callDirtyChecker)
				{
					// Going through CellFormat copies the box's current pens into _cellFormat
					// before they are reported.
					DirtyChecker.DataChanged(CellFormat);
				}
			}

			#region EventHandler
				private void handle_Control_SizeChanged(object sender, EventArgs e)
				{
					// Example: box Left 10, Width 101, btnNone Width 40 gives 10 +
					// Math.Round(50.5m) − 20. Decimal rounding goes to even, so 50.5 becomes 50
					// and the result is 40.
					int centerX = cellFormatBox1.Left
						+ (int)(Math.Round((decimal)cellFormatBox1.Width / 2))
						- (int)(Math.Round((decimal)btnNone.Width / 2));
					btnOuter.Size = btnNone.Size;
					btnOuter.Location = new Point(centerX, btnNone.Top);
					ckbColumn.Size = ckbLeft.Size;
					// ckbColumn shares btnOuter's X and ckbLeft's Y, which centres it under the
					// box between the left and right check boxes.
					ckbColumn.Location = new Point(btnOuter.Left, ckbLeft.Top);
					cellFormatBox1.Refresh();
				}

				private void handle_cellFormatBox1_PensChanged(object sender, EventArgs e)
				{
					// Each box is checked exactly when its pen is not invisible. The flag stays
					// set through cellFormatChanged so these assignments do not feed back into the
					// box.
					_changingCheckBox = true;
					ckbTop.Checked = !cellFormatBox1.TopBorder.IsInvisible;
					ckbBottom.Checked = !cellFormatBox1.BottomBorder.IsInvisible;
					ckbLeft.Checked = !cellFormatBox1.LeftBorder.IsInvisible;
					ckbRight.Checked = !cellFormatBox1.RightBorder.IsInvisible;
					ckbRow.Checked = !cellFormatBox1.RowBorder.IsInvisible;
					ckbColumn.Checked = !cellFormatBox1.ColumnBorder.IsInvisible;
					cellFormatChanged();
					_changingCheckBox = false;
				}

				private void handle_cellFormatBox1_GetPen(GetPenEventData getPen)
				{
					// Each border gets its own pen object rather than sharing the picker's
					// instance.
					getPen.Pen = (RgPen)penControl1.SelectedPen.Clone();
				}

				private void handle_btnNone_Click(object sender, EventArgs e)
				{
					// Cloning the transparent pen six times gives every border a separate
					// instance.
					RgPen pen = new RgPen(Color.Transparent);
					cellFormatBox1.SetBorders(
						(RgPen)pen.Clone(), 
						(RgPen)pen.Clone(), 
						(RgPen)pen.Clone(), 
						(RgPen)pen.Clone(), 
						(RgPen)pen.Clone(), 
						(RgPen)pen.Clone());
				}

				private void handle_btnOuter_Click(object sender, EventArgs e)
				{
					// Judging by the argument order in handle_btnInner_Click, the first four
					// arguments are top, bottom, left and right. These get the selected pen, while
					// the row and column pens are passed back unchanged.
					cellFormatBox1.SetBorders(
						(RgPen)penControl1.SelectedPen.Clone(),
						(RgPen)penControl1.SelectedPen.Clone(),
						(RgPen)penControl1.SelectedPen.Clone(),
						(RgPen)penControl1.SelectedPen.Clone(),
						cellFormatBox1.RowBorder,
						cellFormatBox1.ColumnBorder);
				}

				private void handle_btnInner_Click(object sender, EventArgs e)
				{

					// The outer four pens are kept, and only the row and column lines take the
					// selected pen.
					cellFormatBox1.SetBorders(
						cellFormatBox1.TopBorder,
						cellFormatBox1.BottomBorder,
						cellFormatBox1.LeftBorder,
						cellFormatBox1.RightBorder,
						(RgPen)penControl1.SelectedPen.Clone(),
						(RgPen)penControl1.SelectedPen.Clone());
				}

				private void handle_ckbTop_CheckedChanged(object sender, EventArgs e)
				{
					// This check box handler and the five after it follow one rule. A programmatic
					// change is ignored. A user check applies a clone of the selected pen, and an
					// uncheck applies a transparent pen.
					if (_changingCheckBox)
						return;
					if (ckbTop.Checked)
						cellFormatBox1.TopBorder = (RgPen)penControl1.SelectedPen.Clone();
					else
						cellFormatBox1.TopBorder = new RgPen(Color.Transparent);
				}

				private void handle_ckbRow_CheckedChanged(object sender, EventArgs e)
				{
					if (_changingCheckBox)
						return;
					if (ckbRow.Checked)
						cellFormatBox1.RowBorder = (RgPen)penControl1.SelectedPen.Clone();
					else
						cellFormatBox1.RowBorder = new RgPen(Color.Transparent);
				}

				private void handle_ckbBottom_CheckedChanged(object sender, EventArgs e)
				{
					if (_changingCheckBox)
						return;
					if (ckbBottom.Checked)
						cellFormatBox1.BottomBorder = (RgPen)penControl1.SelectedPen.Clone();
					else
						cellFormatBox1.BottomBorder = new RgPen(Color.Transparent);
				}

				private void handle_ckbLeft_CheckedChanged(object sender, EventArgs e)
				{
					if (_changingCheckBox)
						return;
					if (ckbLeft.Checked)
						cellFormatBox1.LeftBorder = (RgPen)penControl1.SelectedPen.Clone();
					else
						cellFormatBox1.LeftBorder = new RgPen(Color.Transparent);
				}

				private void handle_ckbColumn_CheckedChanged(object sender, EventArgs e)
				{
					if (_changingCheckBox)
						return;
					if (ckbColumn.Checked)
						cellFormatBox1.ColumnBorder = (RgPen)penControl1.SelectedPen.Clone();
					else
						cellFormatBox1.ColumnBorder = new RgPen(Color.Transparent);
				}

				private void handle_ckbRight_CheckedChanged(object sender, EventArgs e)
				{
					if (_changingCheckBox)
						return;
					if (ckbRight.Checked)
						cellFormatBox1.RightBorder = (RgPen)penControl1.SelectedPen.Clone();
					else
						cellFormatBox1.RightBorder = new RgPen(Color.Transparent);
				}
			#endregion EventHandler
		#endregion Methoden


		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only the designer's component container is disposed here. The child controls are
			// released through base.Dispose.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Vom Komponenten-Designer generierter Code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TableGridLinesFormatControl));
			this.label4 = new System.Windows.Forms.Label();
			this.ckbRight = new System.Windows.Forms.CheckBox();
			this.ckbColumn = new System.Windows.Forms.CheckBox();
			this.ckbLeft = new System.Windows.Forms.CheckBox();
			this.ckbRow = new System.Windows.Forms.CheckBox();
			this.ckbBottom = new System.Windows.Forms.CheckBox();
			this.ckbTop = new System.Windows.Forms.CheckBox();
			this.btnNone = new System.Windows.Forms.Button();
			this.btnOuter = new System.Windows.Forms.Button();
			this.btnInner = new System.Windows.Forms.Button();
			this.cellFormatBox1 = new CellFormatBox();
			this.penControl1 = new SymeLor.GeoMarketing.Gui.Properties.PenControl();
			this.label3 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.BackColor = System.Drawing.Color.White;
			this.label4.Name = "label4";
			// 
			// ckbRight
			// 
			resources.ApplyResources(this.ckbRight, "ckbRight");
			this.ckbRight.Checked = true;
			this.ckbRight.CheckState = System.Windows.Forms.CheckState.Checked;
			this.ckbRight.Name = "ckbRight";
			this.ckbRight.UseVisualStyleBackColor = true;
			// 
			// ckbColumn
			// 
			resources.ApplyResources(this.ckbColumn, "ckbColumn");
			this.ckbColumn.Checked = true;
			this.ckbColumn.CheckState = System.Windows.Forms.CheckState.Checked;
			this.ckbColumn.Name = "ckbColumn";
			this.ckbColumn.UseVisualStyleBackColor = true;
			// 
			// ckbLeft
			// 
			resources.ApplyResources(this.ckbLeft, "ckbLeft");
			this.ckbLeft.Checked = true;
			this.ckbLeft.CheckState = System.Windows.Forms.CheckState.Checked;
			this.ckbLeft.Name = "ckbLeft";
			this.ckbLeft.UseVisualStyleBackColor = true;
			// 
			// ckbRow
			// 
			resources.ApplyResources(this.ckbRow, "ckbRow");
			this.ckbRow.Checked = true;
			this.ckbRow.CheckState = System.Windows.Forms.CheckState.Checked;
			this.ckbRow.Name = "ckbRow";
			this.ckbRow.UseVisualStyleBackColor = true;
			// 
			// ckbBottom
			// 
			resources.ApplyResources(this.ckbBottom, "ckbBottom");
			this.ckbBottom.Checked = true;
			this.ckbBottom.CheckState = System.Windows.Forms.CheckState.Checked;
			this.ckbBottom.Name = "ckbBottom";
			this.ckbBottom.UseVisualStyleBackColor = true;
			// 
			// ckbTop
			// 
			resources.ApplyResources(this.ckbTop, "ckbTop");
			this.ckbTop.Checked = true;
			this.ckbTop.CheckState = System.Windows.Forms.CheckState.Checked;
			this.ckbTop.Name = "ckbTop";
			this.ckbTop.UseVisualStyleBackColor = true;
			// 
			// btnNone
			// 
			resources.ApplyResources(this.btnNone, "btnNone");
			this.btnNone.Name = "btnNone";
			this.btnNone.UseVisualStyleBackColor = true;
			// 
			// btnOuter
			// 
			resources.ApplyResources(this.btnOuter, "btnOuter");
			this.btnOuter.Name = "btnOuter";
			this.btnOuter.UseVisualStyleBackColor = true;
			// 
			// btnInner
			// 
			resources.ApplyResources(this.btnInner, "btnInner");
			this.btnInner.Name = "btnInner";
			this.btnInner.UseVisualStyleBackColor = true;
			// 
			// cellFormatBox1
			// 
			resources.ApplyResources(this.cellFormatBox1, "cellFormatBox1");
			this.cellFormatBox1.BackColor = System.Drawing.Color.White;
			this.cellFormatBox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.cellFormatBox1.BottomBorder = ((SymeLor.GeoMarketing.Api.RgPen)(resources.GetObject("cellFormatBox1.BottomBorder")));
			this.cellFormatBox1.ColumnBorder = ((SymeLor.GeoMarketing.Api.RgPen)(resources.GetObject("cellFormatBox1.ColumnBorder")));
			this.cellFormatBox1.LeftBorder = ((SymeLor.GeoMarketing.Api.RgPen)(resources.GetObject("cellFormatBox1.LeftBorder")));
			this.cellFormatBox1.Name = "cellFormatBox1";
			this.cellFormatBox1.PensValid = new bool[] {
        true,
        true,
        true,
        true,
        true,
        true};
			this.cellFormatBox1.RightBorder = ((SymeLor.GeoMarketing.Api.RgPen)(resources.GetObject("cellFormatBox1.RightBorder")));
			this.cellFormatBox1.RowBorder = ((SymeLor.GeoMarketing.Api.RgPen)(resources.GetObject("cellFormatBox1.RowBorder")));
			this.cellFormatBox1.SingleColumn = false;
			this.cellFormatBox1.SingleRow = false;
			this.cellFormatBox1.TopBorder = ((SymeLor.GeoMarketing.Api.RgPen)(resources.GetObject("cellFormatBox1.TopBorder")));
			// 
			// penControl1
			// 
			resources.ApplyResources(this.penControl1, "penControl1");
			this.penControl1.BackColor = System.Drawing.Color.White;
			this.penControl1.Cursor = System.Windows.Forms.Cursors.Hand;
			this.penControl1.Name = "penControl1";
			this.penControl1.ShowSelected = true;
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.BackColor = System.Drawing.Color.White;
			this.label3.Name = "label3";
			// 
			// label5
			// 
			resources.ApplyResources(this.label5, "label5");
			this.label5.BackColor = System.Drawing.Color.White;
			this.label5.Name = "label5";
			// 
			// TableGridLinesFormatControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.label4);
			this.Controls.Add(this.ckbRight);
			this.Controls.Add(this.ckbColumn);
			this.Controls.Add(this.ckbLeft);
			this.Controls.Add(this.ckbRow);
			this.Controls.Add(this.ckbBottom);
			this.Controls.Add(this.ckbTop);
			this.Controls.Add(this.btnNone);
			this.Controls.Add(this.btnOuter);
			this.Controls.Add(this.btnInner);
			this.Controls.Add(this.cellFormatBox1);
			this.Controls.Add(this.penControl1);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label5);
			this.MinimumSize = new System.Drawing.Size(220, 330);
			this.Name = "TableGridLinesFormatControl";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
