/*
 * Runs a modal dialog that edits one cell format for a table selection: font and alignment, border
 * lines and fill, each on its own tab. The constructor copies the caller's format, fills the
 * alignment combo boxes and records whether the table has a single row or column. init() then
 * loads the font, pen and fill controls and the border box, and attaches the change handlers last.
 * Each user edit sets a flag in _FormatValid and calls UpdateValidFlags, which shows or hides the
 * marker panels. btnOK_Click copies every control's value into the working format, which the
 * CellFormat property returns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// Cancel never runs btnOK_Click, so after Cancel the CellFormat getter returns the caller's
	/// values, except for PensSet, which the getter copies from the box on every read.
	/// </summary>
	internal class frmCellFormat : DefaultModalFormBase
	{
		/// <summary>
		/// Working instance built in the constructor from the caller's format; OK writes into it
		/// and CellFormat returns it.
		/// </summary>
		private RgCellFormat _Format;
		/// <summary>
		/// Flags for the non-pen parts that hold one common value. Each is set once the user edits
		/// that part and is never cleared while the dialog is open.
		/// </summary>
		private SymeLor.GeoMarketing.Shared.CellFormat.UpdateFlags _FormatValid;
		/// <summary>
		/// True while code sets the border checkboxes, so their CheckedChanged handlers don't write
		/// pens back into cellFormatBox1.
		/// </summary>
		private bool _CheckChanging;

		/// <summary>
		/// Container that owns toolTip1; Dispose releases it.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOK;
		private Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl2;
		private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage2;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl6;
		private SymeLor.GeoMarketing.Gui.Properties.FontControl fontControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl7;
		private SymeLor.GeoMarketing.Gui.Properties.PenControl penControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl1;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Button btnNone;
		private System.Windows.Forms.Button btnOuter;
		private System.Windows.Forms.Button btnInner;
		private CellFormatBox cellFormatBox1;
		private SymeLor.GeoMarketing.Gui.Properties.SimpleFillControl fillControl1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox cbVAlign;
		private System.Windows.Forms.ComboBox cbHAlign;
		private System.Windows.Forms.CheckBox ckbRight;
		private System.Windows.Forms.CheckBox ckbColumn;
		private System.Windows.Forms.CheckBox ckbLeft;
		private System.Windows.Forms.CheckBox ckbRow;
		private System.Windows.Forms.CheckBox ckbBottom;
		private System.Windows.Forms.CheckBox ckbTop;
		private System.Windows.Forms.Panel pnlFont;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.Panel pnlAlign;
		private System.Windows.Forms.Panel pnlLines;
		private System.Windows.Forms.Panel pnlBrush;

		public RgCellFormat CellFormat
		{
			get
			{
				// PensSet is read from the box on every access, so the caller gets the box's
				// current state even without pressing OK.
				_Format.PensSet= this.cellFormatBox1.PensSet;
				return this._Format;
			}
		}


		public frmCellFormat(RgCellFormat format, Size tableSize)
		{
			//
			// Erforderlich für die Unterstützung des Windows Form-Designers.
			//
			InitializeComponent();
			// Returns early when GuiManager.Instance is null, before any strings are loaded or
			// handlers attached.
			if (GuiManager.Instance == null) return;
			// The dialog edits its own RgCellFormat instance rather than the one passed in.
			_Format= new RgCellFormat(format);
			// Starts from the caller's flags, so a part that was already common shows no marker
			// even before the user touches it.
			_FormatValid= _Format.FormatValid;
			// Index 0 is checked only when there is more than one row and index 1 only when there
			// is more than one column (see UpdateValidFlags). The other four are always checked.
			this.cellFormatBox1.PensValid= _Format.PensValid;
			// The box raises GetPen when it needs a pen to draw a line; the handler answers with a
			// copy of the picker's current pen.
			this.cellFormatBox1.GetPen+= new CellFormatBox.GetPenEventHandler(cellFormatBox1_GetPen);
			// Item order matters: index 0/1/2 is left/center/right here and top/middle/bottom for
			// cbVAlign, as SetContentAlignment and GetContentAlignment assume.
			cbHAlign.Items.Add(GuiManager.StringTable.Get("AlignmentLeft"));
			cbHAlign.Items.Add(GuiManager.StringTable.Get("AlignmentCenter"));
			cbHAlign.Items.Add(GuiManager.StringTable.Get("AlignmentRight"));
			cbVAlign.Items.Add(GuiManager.StringTable.Get("AlignmentTop"));
			cbVAlign.Items.Add(GuiManager.StringTable.Get("AlignmentMiddle"));
			cbVAlign.Items.Add(GuiManager.StringTable.Get("AlignmentBottom"));
			// Attached before init() runs, so the SetBorders call there already drives the
			// checkbox sync.
			this.cellFormatBox1.PensChanged+= new EventHandler(cellFormatBox1_PensChanged);
			// A table one cell wide has no inner vertical lines and one cell high has no inner
			// horizontal lines, so the matching checkbox is disabled; with a single cell, the
			// Inner button has nothing to set.
			cellFormatBox1.SingleColumn= (tableSize.Width==1);
			cellFormatBox1.SingleRow= (tableSize.Height==1);
			if (cellFormatBox1.SingleRow) ckbRow.Enabled= false;
			if (cellFormatBox1.SingleColumn) ckbColumn.Enabled= false;
			if (cellFormatBox1.SingleColumn &&
				cellFormatBox1.SingleRow) btnInner.Enabled= false;
			// Shows the markers for the caller's flags right away, before init() loads any
			// control.
			this.UpdateValidFlags();
		}


		/// <summary>
		/// Shows a marker panel for each part that still differs between the selected cells; a
		/// visible panel means "not a common value".
		/// </summary>
		private void UpdateValidFlags()
		{
			// Entries 2 to 5 always count. Entry 1 counts only when there is more than one column
			// and entry 0 only when there is more than one row, so a line that cannot exist never
			// keeps the marker visible.
			bool allLines=
				this.cellFormatBox1.PensValid[2] &&
				this.cellFormatBox1.PensValid[3] &&
				this.cellFormatBox1.PensValid[4] &&
				this.cellFormatBox1.PensValid[5];
			// Example: a table 1 column wide and 3 rows high with PensValid = [false, false, true,
			// true, true, true]. Index 1 is skipped because SingleColumn is true. Index 0 still
			// counts, so allLines is false and pnlLines is shown.
			if (!cellFormatBox1.SingleColumn)
			{
				allLines= allLines &&
					this.cellFormatBox1.PensValid[1];
			}
			if (!cellFormatBox1.SingleRow)
			{
				allLines= allLines &&
					this.cellFormatBox1.PensValid[0];
			}
			if (!allLines) this.pnlLines.Visible= true;
			else this.pnlLines.Visible= false;

			// The bit test is true only when the Alignment bit is set, either by the caller's
			// flags or by a combo box edit.
			if ((this._FormatValid & SymeLor.GeoMarketing.Shared.CellFormat.UpdateFlags.Alignment)==SymeLor.GeoMarketing.Shared.CellFormat.UpdateFlags.Alignment)
				this.pnlAlign.Visible= false;
			else this.pnlAlign.Visible= true;

			if ((this._FormatValid & SymeLor.GeoMarketing.Shared.CellFormat.UpdateFlags.Brush)==SymeLor.GeoMarketing.Shared.CellFormat.UpdateFlags.Brush)
				this.pnlBrush.Visible= false;
			else this.pnlBrush.Visible= true;

			if ((this._FormatValid & SymeLor.GeoMarketing.Shared.CellFormat.UpdateFlags.Font)==SymeLor.GeoMarketing.Shared.CellFormat.UpdateFlags.Font)
				this.pnlFont.Visible= false;
			else this.pnlFont.Visible= true;
		}


		/// <summary>
		/// Syncs the checkboxes to the box. A checkbox is checked exactly when its border is not
		/// invisible.
		/// </summary>
		private void cellFormatBox1_PensChanged(object sender, EventArgs e)
		{
			// Setting Checked raises CheckedChanged. Without this flag, each handler would replace
			// the box's pen with a clone of the picker's pen, overwriting the border's real style
			// with whatever is selected in the picker.
			_CheckChanging= true;
			this.ckbTop.Checked= !this.cellFormatBox1.TopBorder.IsInvisible;
			this.ckbBottom.Checked= !this.cellFormatBox1.BottomBorder.IsInvisible;
			this.ckbLeft.Checked= !this.cellFormatBox1.LeftBorder.IsInvisible;
			this.ckbRight.Checked= !this.cellFormatBox1.RightBorder.IsInvisible;
			this.ckbRow.Checked= !this.cellFormatBox1.RowBorder.IsInvisible;
			this.ckbColumn.Checked= !this.cellFormatBox1.ColumnBorder.IsInvisible;
			_CheckChanging= false;
		}


		/// <summary>
		/// Gives the box a copy of the selected pen so it doesn't share the picker's instance.
		/// </summary>
		private void cellFormatBox1_GetPen(GetPenEventData getPen)
		{
			// Clone returns object, hence the cast. Each request gets a fresh RgPen, so later
			// picker changes don't alter lines already drawn.
			getPen.Pen= (RgPen)this.penControl1.SelectedPen.Clone();
		}


		/// <summary>
		/// Must be called after the constructor and before the dialog is shown. Calling it twice
		/// attaches every handler twice.
		/// </summary>
		public void init()
		{
			// The controls are loaded before their change handlers are attached, so the initial
			// values don't mark font, fill or alignment as common.
			this.fontControl1.Init();
			// The parameterless Init runs first; the second call then loads the working format's
			// font.
			this.fontControl1.Init(this._Format.Font);

			this.penControl1.init();
			// The pen picker starts from the top border's pen.
			this.penControl1.Init(this._Format.TopBorder);

			this.fillControl1.init();
			// Loads the working format's background into the fill control, after its parameterless
			// init.
			this.fillControl1.Init(this._Format.Background);

			// SetBorders raises PensChanged, which sets the checkboxes; the flag keeps their
			// handlers from writing pens back.
			_CheckChanging= true;
			cellFormatBox1.SetBorders(this._Format);
			_CheckChanging= false;
			// Repaints the box so it shows the borders just loaded.
			cellFormatBox1.Refresh();
			// Sets both combo indexes while their SelectedIndexChanged handlers are still
			// detached, so loading the value does not set the Alignment flag.
			SetContentAlignment();

			// Attached last, so only user edits set the valid flags.
			fillControl1.BrushChanged+= new EventHandler(Handle_fillControl1_BrushChanged);
			fontControl1.SelectedFontChanged+= new EventHandler(Handle_fontControl1_SelectedFontChanged);
			cbHAlign.SelectedIndexChanged+= new EventHandler(Handle_cbHAlign_SelectedIndexChanged);
			cbVAlign.SelectedIndexChanged+= new EventHandler(Handle_cbVAlign_SelectedIndexChanged);
			// This second PensChanged handler (the constructor attached the first) re-evaluates
			// the line marker after every border change.
			cellFormatBox1.PensChanged+= new EventHandler(Handle_cellFormatBox1_PensChanged);
		}

		private void Handle_cellFormatBox1_PensChanged(object sender, EventArgs e)
		{
			// Re-checks only the line marker's inputs in effect, because border changes don't
			// touch _FormatValid.
			this.UpdateValidFlags();
		}

		/// <summary>
		/// Either combo box marks the whole alignment as common, because one ContentAlignment
		/// carries both axes.
		/// </summary>
		private void Handle_cbVAlign_SelectedIndexChanged(object sender, EventArgs e)
		{
			this._FormatValid|= SymeLor.GeoMarketing.Shared.CellFormat.UpdateFlags.Alignment;
			// Recomputes every marker; the one that changes here is pnlAlign, which is now hidden.
			this.UpdateValidFlags();
		}

		private void Handle_cbHAlign_SelectedIndexChanged(object sender, EventArgs e)
		{
			this._FormatValid|= SymeLor.GeoMarketing.Shared.CellFormat.UpdateFlags.Alignment;
			this.UpdateValidFlags();
		}

		private void Handle_fillControl1_BrushChanged(object sender, EventArgs e)
		{
			this._FormatValid|= SymeLor.GeoMarketing.Shared.CellFormat.UpdateFlags.Brush;
			// A fill change marks the brush as common, which hides pnlBrush.
			this.UpdateValidFlags();
		}

		private void Handle_fontControl1_SelectedFontChanged(object sender, EventArgs e)
		{
			this._FormatValid|= SymeLor.GeoMarketing.Shared.CellFormat.UpdateFlags.Font;
			// A font change marks the font as common, which hides pnlFont.
			this.UpdateValidFlags();
		}


		/// <summary>
		/// For an alignment outside the nine cases, both combo boxes stay unselected (index -1).
		/// </summary>
		private void SetContentAlignment()
		{
			// Example: BottomCenter maps to cbVAlign 2 (bottom) and cbHAlign 1 (center).
			// GetContentAlignment maps that pair back to BottomCenter.
			switch (_Format.Alignment)
			{
				case ContentAlignment.BottomCenter:
					this.cbVAlign.SelectedIndex= 2;
					this.cbHAlign.SelectedIndex= 1;
					break;
				case ContentAlignment.BottomLeft:
					this.cbVAlign.SelectedIndex= 2;
					this.cbHAlign.SelectedIndex= 0;
					break;
				case ContentAlignment.BottomRight:
					this.cbVAlign.SelectedIndex= 2;
					this.cbHAlign.SelectedIndex= 2;
					break;
				case ContentAlignment.MiddleCenter:
					this.cbVAlign.SelectedIndex= 1;
					this.cbHAlign.SelectedIndex= 1;
					break;
				case ContentAlignment.MiddleLeft:
					this.cbVAlign.SelectedIndex= 1;
					this.cbHAlign.SelectedIndex= 0;
					break;
				case ContentAlignment.MiddleRight:
					this.cbVAlign.SelectedIndex= 1;
					this.cbHAlign.SelectedIndex= 2;
					break;
				case ContentAlignment.TopCenter:
					this.cbVAlign.SelectedIndex= 0;
					this.cbHAlign.SelectedIndex= 1;
					break;
				case ContentAlignment.TopLeft:
					this.cbVAlign.SelectedIndex= 0;
					this.cbHAlign.SelectedIndex= 0;
					break;
				case ContentAlignment.TopRight:
					this.cbVAlign.SelectedIndex= 0;
					this.cbHAlign.SelectedIndex= 2;
					break;
				default:
					break;
			}
		}


		/// <summary>
		/// Falls back to TopLeft when either combo box has no selection. Example: V = 2, H = -1
		/// gives TopLeft.
		/// </summary>
		private ContentAlignment GetContentAlignment()
		{
			if (this.cbVAlign.SelectedIndex==0 && this.cbHAlign.SelectedIndex==0) return ContentAlignment.TopLeft;
			if (this.cbVAlign.SelectedIndex==0 && this.cbHAlign.SelectedIndex==1) return ContentAlignment.TopCenter;
			if (this.cbVAlign.SelectedIndex==0 && this.cbHAlign.SelectedIndex==2) return ContentAlignment.TopRight;
			if (this.cbVAlign.SelectedIndex==1 && this.cbHAlign.SelectedIndex==0) return ContentAlignment.MiddleLeft;
			if (this.cbVAlign.SelectedIndex==1 && this.cbHAlign.SelectedIndex==1) return ContentAlignment.MiddleCenter;
			if (this.cbVAlign.SelectedIndex==1 && this.cbHAlign.SelectedIndex==2) return ContentAlignment.MiddleRight;
			if (this.cbVAlign.SelectedIndex==2 && this.cbHAlign.SelectedIndex==0) return ContentAlignment.BottomLeft;
			if (this.cbVAlign.SelectedIndex==2 && this.cbHAlign.SelectedIndex==1) return ContentAlignment.BottomCenter;
			if (this.cbVAlign.SelectedIndex==2 && this.cbHAlign.SelectedIndex==2) return ContentAlignment.BottomRight;
			// Reached only when either index is outside 0 to 2, which for these lists means -1 (no
			// selection).
			return ContentAlignment.TopLeft;
		}


		#region Events

		/// <summary>
		/// All parts are written even if not common; FormatValid and PensValid tell the caller
		/// which of them apply.
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// btnOK has DialogResult OK, so this handler runs before the modal dialog closes and
			// the caller reads CellFormat.
			this._Format.Font= fontControl1.SelectedFont;
			this._Format.Background= fillControl1.SelectedBrush;
			// The box's current pens become the result, including transparent pens set by None or
			// by unchecked boxes.
			this._Format.BottomBorder= this.cellFormatBox1.BottomBorder;
			this._Format.TopBorder= this.cellFormatBox1.TopBorder;
			this._Format.LeftBorder= this.cellFormatBox1.LeftBorder;
			this._Format.RightBorder= this.cellFormatBox1.RightBorder;
			this._Format.RowBorder= this.cellFormatBox1.RowBorder;
			this._Format.ColumnBorder= this.cellFormatBox1.ColumnBorder;
			// With an alignment that had no common value and no edit, both indexes are -1 and this
			// stores TopLeft. The Alignment flag stays clear in that case.
			this._Format.Alignment= this.GetContentAlignment();
			this._Format.PensValid= this.cellFormatBox1.PensValid;
			// Holds the caller's original flags plus the bit of every part edited in this dialog.
			this._Format.FormatValid= this._FormatValid;
		}

		/// <summary>
		/// Each border gets its own clone of the transparent pen, so no two borders share one pen
		/// instance.
		/// </summary>
		private void btnNone_Click(object sender, System.EventArgs e)
		{
			// Uses the same transparent pen as the unchecked checkboxes, so the sync afterwards
			// clears all six boxes.
			RgPen pen= new RgPen(Color.Transparent);
			this.cellFormatBox1.SetBorders(
				(RgPen)pen.Clone(),
				(RgPen)pen.Clone(),
				(RgPen)pen.Clone(),
				(RgPen)pen.Clone(),
				(RgPen)pen.Clone(),
				(RgPen)pen.Clone());
		}

		/// <summary>
		/// Sets only the four outer borders; the row and column borders are passed back unchanged.
		/// </summary>
		private void btnOuter_Click(object sender, System.EventArgs e)
		{
			// SetBorders takes the pens in the order top, bottom, left, right, row, column, the
			// same order btnInner_Click uses when it passes the outer borders back.
			this.cellFormatBox1.SetBorders(
				(RgPen)this.penControl1.SelectedPen.Clone(),
				(RgPen)this.penControl1.SelectedPen.Clone(),
				(RgPen)this.penControl1.SelectedPen.Clone(),
				(RgPen)this.penControl1.SelectedPen.Clone(),
				this.cellFormatBox1.RowBorder,
				this.cellFormatBox1.ColumnBorder);
		}

		/// <summary>
		/// Sets only the inner row and column borders; the outer ones are passed back unchanged.
		/// </summary>
		private void btnInner_Click(object sender, System.EventArgs e)
		{
			// Stays disabled for a single-cell table, where there are no row or column lines.
			this.cellFormatBox1.SetBorders(
				this.cellFormatBox1.TopBorder,
				this.cellFormatBox1.BottomBorder,
				this.cellFormatBox1.LeftBorder,
				this.cellFormatBox1.RightBorder,
				(RgPen)this.penControl1.SelectedPen.Clone(),
				(RgPen)this.penControl1.SelectedPen.Clone());
		}
		#endregion

		#region Events for checking lines

		/// <summary>
		/// Unchecking stores a transparent pen, which the box reports as invisible. Checking
		/// applies a copy of the pen currently selected in the picker.
		/// </summary>
		private void ckbTop_CheckedChanged(object sender, System.EventArgs e)
		{
			// Skips the write while code is syncing the boxes from the box's pens.
			if (_CheckChanging) return;
			if (this.ckbTop.Checked) this.cellFormatBox1.TopBorder= (RgPen)this.penControl1.SelectedPen.Clone();
			else this.cellFormatBox1.TopBorder= new RgPen(Color.Transparent);
		}

		/// <summary>
		/// This box is disabled when the table has a single row, so for such tables only code sets
		/// it.
		/// </summary>
		private void ckbRow_CheckedChanged(object sender, System.EventArgs e)
		{
			if (_CheckChanging) return;
			if (this.ckbRow.Checked) this.cellFormatBox1.RowBorder= (RgPen)this.penControl1.SelectedPen.Clone();
			else this.cellFormatBox1.RowBorder= new RgPen(Color.Transparent);
		}

		/// <summary>
		/// Same pattern as ckbTop for the bottom edge: a cloned picker pen when checked, a
		/// transparent pen when unchecked.
		/// </summary>
		private void ckbBottom_CheckedChanged(object sender, System.EventArgs e)
		{
			if (_CheckChanging) return;
			if (this.ckbBottom.Checked) this.cellFormatBox1.BottomBorder= (RgPen)this.penControl1.SelectedPen.Clone();
			else this.cellFormatBox1.BottomBorder= new RgPen(Color.Transparent);
		}

		/// <summary>
		/// Same pattern for the left edge.
		/// </summary>
		private void ckbLeft_CheckedChanged(object sender, System.EventArgs e)
		{
			if (_CheckChanging) return;
			if (this.ckbLeft.Checked) this.cellFormatBox1.LeftBorder= (RgPen)this.penControl1.SelectedPen.Clone();
			else this.cellFormatBox1.LeftBorder= new RgPen(Color.Transparent);
		}

		/// <summary>
		/// This box is disabled when the table has a single column.
		/// </summary>
		private void ckbColumn_CheckedChanged(object sender, System.EventArgs e)
		{
			if (_CheckChanging) return;
			if (this.ckbColumn.Checked) this.cellFormatBox1.ColumnBorder= (RgPen)this.penControl1.SelectedPen.Clone();
			else this.cellFormatBox1.ColumnBorder= new RgPen(Color.Transparent);
		}

		/// <summary>
		/// Same pattern for the right edge.
		/// </summary>
		private void ckbRight_CheckedChanged(object sender, System.EventArgs e)
		{
			if (_CheckChanging) return;
			if (this.ckbRight.Checked) this.cellFormatBox1.RightBorder= (RgPen)this.penControl1.SelectedPen.Clone();
			else this.cellFormatBox1.RightBorder= new RgPen(Color.Transparent);
		}
		#endregion


		#region Windows Form-Designer generierter Code


		/// <summary>
		/// Bereinigen aller verwendeten Ressourcen.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only on an explicit Dispose call is the component container released; base.Dispose
			// runs in both cases.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Builds the controls, with text, sizes and positions coming from resources. The six
		/// checkboxes are set to Checked before their handlers are attached, so that first state
		/// writes no pens. cellFormatBox1 starts with all six PensValid entries true and SingleRow
		/// and SingleColumn false, and the constructor overwrites these values afterward. btnOK and
		/// btnCancel are also the form's AcceptButton and CancelButton, so Enter and Escape trigger
		/// them.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmCellFormat));
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab1 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab2 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab5 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.ultraTabControl2 = new Infragistics.Win.UltraWinTabControl.UltraTabControl();
			this.ultraTabPageControl6 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.pnlAlign = new System.Windows.Forms.Panel();
			this.pnlFont = new System.Windows.Forms.Panel();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.cbVAlign = new System.Windows.Forms.ComboBox();
			this.cbHAlign = new System.Windows.Forms.ComboBox();
			this.fontControl1 = new SymeLor.GeoMarketing.Gui.Properties.FontControl();
			this.ultraTabPageControl7 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.pnlLines = new System.Windows.Forms.Panel();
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
			this.cellFormatBox1 = new SymeLor.GeoMarketing.Gui.CellFormatBox();
			this.penControl1 = new SymeLor.GeoMarketing.Gui.Properties.PenControl();
			this.label3 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.pnlBrush = new System.Windows.Forms.Panel();
			this.fillControl1 = new SymeLor.GeoMarketing.Gui.Properties.SimpleFillControl();
			this.ultraTabSharedControlsPage2 = new Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.ultraTabPageControl6.SuspendLayout();
			this.ultraTabPageControl7.SuspendLayout();
			this.ultraTabPageControl1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.ultraTabControl2)).BeginInit();
			this.ultraTabControl2.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Name = "btnCancel";
			// 
			// btnOK
			// 
			resources.ApplyResources(this.btnOK, "btnOK");
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Name = "btnOK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// ultraTabControl2
			// 
			resources.ApplyResources(this.ultraTabControl2, "ultraTabControl2");
			this.ultraTabControl2.Controls.Add(this.ultraTabSharedControlsPage2);
			this.ultraTabControl2.Controls.Add(this.ultraTabPageControl6);
			this.ultraTabControl2.Controls.Add(this.ultraTabPageControl7);
			this.ultraTabControl2.Controls.Add(this.ultraTabPageControl1);
			this.ultraTabControl2.Name = "ultraTabControl2";
			this.ultraTabControl2.SharedControlsPage = this.ultraTabSharedControlsPage2;
			ultraTab1.Key = "Font";
			ultraTab1.TabPage = this.ultraTabPageControl6;
			resources.ApplyResources(ultraTab1, "ultraTab1");
			ultraTab1.ForceApplyResources = "";
			ultraTab2.Key = "Grid";
			ultraTab2.TabPage = this.ultraTabPageControl7;
			resources.ApplyResources(ultraTab2, "ultraTab2");
			ultraTab2.ForceApplyResources = "";
			ultraTab5.Key = "Fill";
			ultraTab5.TabPage = this.ultraTabPageControl1;
			resources.ApplyResources(ultraTab5, "ultraTab5");
			ultraTab5.ForceApplyResources = "";
			this.ultraTabControl2.Tabs.AddRange(new Infragistics.Win.UltraWinTabControl.UltraTab[] {
            ultraTab1,
            ultraTab2,
            ultraTab5});
			// 
			// ultraTabPageControl6
			// 
			this.ultraTabPageControl6.Controls.Add(this.pnlAlign);
			this.ultraTabPageControl6.Controls.Add(this.pnlFont);
			this.ultraTabPageControl6.Controls.Add(this.label2);
			this.ultraTabPageControl6.Controls.Add(this.label1);
			this.ultraTabPageControl6.Controls.Add(this.cbVAlign);
			this.ultraTabPageControl6.Controls.Add(this.cbHAlign);
			this.ultraTabPageControl6.Controls.Add(this.fontControl1);
			resources.ApplyResources(this.ultraTabPageControl6, "ultraTabPageControl6");
			this.ultraTabPageControl6.Name = "ultraTabPageControl6";
			// 
			// pnlAlign
			// 
			this.pnlAlign.BackColor = System.Drawing.Color.Transparent;
			this.pnlAlign.BackgroundImage = global::SymeLor.GeoMarketing.Gui.IconResources.speech_balloon_answer_16;
			resources.ApplyResources(this.pnlAlign, "pnlAlign");
			this.pnlAlign.Name = "pnlAlign";
			this.toolTip1.SetToolTip(this.pnlAlign, resources.GetString("pnlAlign.ToolTip"));
			// 
			// pnlFont
			// 
			this.pnlFont.BackColor = System.Drawing.Color.Transparent;
			this.pnlFont.BackgroundImage = global::SymeLor.GeoMarketing.Gui.IconResources.speech_balloon_answer_16;
			resources.ApplyResources(this.pnlFont, "pnlFont");
			this.pnlFont.Name = "pnlFont";
			this.toolTip1.SetToolTip(this.pnlFont, resources.GetString("pnlFont.ToolTip"));
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.BackColor = System.Drawing.Color.White;
			this.label2.Name = "label2";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.BackColor = System.Drawing.Color.White;
			this.label1.Name = "label1";
			// 
			// cbVAlign
			// 
			this.cbVAlign.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbVAlign.FormattingEnabled = true;
			resources.ApplyResources(this.cbVAlign, "cbVAlign");
			this.cbVAlign.Name = "cbVAlign";
			// 
			// cbHAlign
			// 
			this.cbHAlign.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbHAlign.FormattingEnabled = true;
			resources.ApplyResources(this.cbHAlign, "cbHAlign");
			this.cbHAlign.Name = "cbHAlign";
			// 
			// fontControl1
			// 
			resources.ApplyResources(this.fontControl1, "fontControl1");
			this.fontControl1.BackColor = System.Drawing.Color.White;
			this.fontControl1.EnableEffect = true;
			this.fontControl1.Name = "fontControl1";
			this.fontControl1.SizeSelectionEnabled = true;
			// 
			// ultraTabPageControl7
			// 
			this.ultraTabPageControl7.Controls.Add(this.pnlLines);
			this.ultraTabPageControl7.Controls.Add(this.label4);
			this.ultraTabPageControl7.Controls.Add(this.ckbRight);
			this.ultraTabPageControl7.Controls.Add(this.ckbColumn);
			this.ultraTabPageControl7.Controls.Add(this.ckbLeft);
			this.ultraTabPageControl7.Controls.Add(this.ckbRow);
			this.ultraTabPageControl7.Controls.Add(this.ckbBottom);
			this.ultraTabPageControl7.Controls.Add(this.ckbTop);
			this.ultraTabPageControl7.Controls.Add(this.btnNone);
			this.ultraTabPageControl7.Controls.Add(this.btnOuter);
			this.ultraTabPageControl7.Controls.Add(this.btnInner);
			this.ultraTabPageControl7.Controls.Add(this.cellFormatBox1);
			this.ultraTabPageControl7.Controls.Add(this.penControl1);
			this.ultraTabPageControl7.Controls.Add(this.label3);
			this.ultraTabPageControl7.Controls.Add(this.label5);
			resources.ApplyResources(this.ultraTabPageControl7, "ultraTabPageControl7");
			this.ultraTabPageControl7.Name = "ultraTabPageControl7";
			// 
			// pnlLines
			// 
			this.pnlLines.BackColor = System.Drawing.Color.Transparent;
			this.pnlLines.BackgroundImage = global::SymeLor.GeoMarketing.Gui.IconResources.speech_balloon_answer_16;
			resources.ApplyResources(this.pnlLines, "pnlLines");
			this.pnlLines.Name = "pnlLines";
			this.toolTip1.SetToolTip(this.pnlLines, resources.GetString("pnlLines.ToolTip"));
			// 
			// label4
			// 
			this.label4.BackColor = System.Drawing.Color.White;
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// ckbRight
			// 
			resources.ApplyResources(this.ckbRight, "ckbRight");
			this.ckbRight.Checked = true;
			this.ckbRight.CheckState = System.Windows.Forms.CheckState.Checked;
			this.ckbRight.Name = "ckbRight";
			this.ckbRight.UseVisualStyleBackColor = true;
			this.ckbRight.CheckedChanged += new System.EventHandler(this.ckbRight_CheckedChanged);
			// 
			// ckbColumn
			// 
			resources.ApplyResources(this.ckbColumn, "ckbColumn");
			this.ckbColumn.Checked = true;
			this.ckbColumn.CheckState = System.Windows.Forms.CheckState.Checked;
			this.ckbColumn.Name = "ckbColumn";
			this.ckbColumn.UseVisualStyleBackColor = true;
			this.ckbColumn.CheckedChanged += new System.EventHandler(this.ckbColumn_CheckedChanged);
			// 
			// ckbLeft
			// 
			resources.ApplyResources(this.ckbLeft, "ckbLeft");
			this.ckbLeft.Checked = true;
			this.ckbLeft.CheckState = System.Windows.Forms.CheckState.Checked;
			this.ckbLeft.Name = "ckbLeft";
			this.ckbLeft.UseVisualStyleBackColor = true;
			this.ckbLeft.CheckedChanged += new System.EventHandler(this.ckbLeft_CheckedChanged);
			// 
			// ckbRow
			// 
			resources.ApplyResources(this.ckbRow, "ckbRow");
			this.ckbRow.Checked = true;
			this.ckbRow.CheckState = System.Windows.Forms.CheckState.Checked;
			this.ckbRow.Name = "ckbRow";
			this.ckbRow.UseVisualStyleBackColor = true;
			this.ckbRow.CheckedChanged += new System.EventHandler(this.ckbRow_CheckedChanged);
			// 
			// ckbBottom
			// 
			resources.ApplyResources(this.ckbBottom, "ckbBottom");
			this.ckbBottom.Checked = true;
			this.ckbBottom.CheckState = System.Windows.Forms.CheckState.Checked;
			this.ckbBottom.Name = "ckbBottom";
			this.ckbBottom.UseVisualStyleBackColor = true;
			this.ckbBottom.CheckedChanged += new System.EventHandler(this.ckbBottom_CheckedChanged);
			// 
			// ckbTop
			// 
			resources.ApplyResources(this.ckbTop, "ckbTop");
			this.ckbTop.Checked = true;
			this.ckbTop.CheckState = System.Windows.Forms.CheckState.Checked;
			this.ckbTop.Name = "ckbTop";
			this.ckbTop.UseVisualStyleBackColor = true;
			this.ckbTop.CheckedChanged += new System.EventHandler(this.ckbTop_CheckedChanged);
			// 
			// btnNone
			// 
			resources.ApplyResources(this.btnNone, "btnNone");
			this.btnNone.Name = "btnNone";
			this.btnNone.UseVisualStyleBackColor = true;
			this.btnNone.Click += new System.EventHandler(this.btnNone_Click);
			// 
			// btnOuter
			// 
			resources.ApplyResources(this.btnOuter, "btnOuter");
			this.btnOuter.Name = "btnOuter";
			this.btnOuter.UseVisualStyleBackColor = true;
			this.btnOuter.Click += new System.EventHandler(this.btnOuter_Click);
			// 
			// btnInner
			// 
			resources.ApplyResources(this.btnInner, "btnInner");
			this.btnInner.Name = "btnInner";
			this.btnInner.UseVisualStyleBackColor = true;
			this.btnInner.Click += new System.EventHandler(this.btnInner_Click);
			// 
			// cellFormatBox1
			// 
			this.cellFormatBox1.BackColor = System.Drawing.Color.White;
			this.cellFormatBox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.cellFormatBox1.BottomBorder = ((SymeLor.GeoMarketing.Api.RgPen)(resources.GetObject("cellFormatBox1.BottomBorder")));
			this.cellFormatBox1.ColumnBorder = ((SymeLor.GeoMarketing.Api.RgPen)(resources.GetObject("cellFormatBox1.ColumnBorder")));
			this.cellFormatBox1.LeftBorder = ((SymeLor.GeoMarketing.Api.RgPen)(resources.GetObject("cellFormatBox1.LeftBorder")));
			resources.ApplyResources(this.cellFormatBox1, "cellFormatBox1");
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
			this.penControl1.BackColor = System.Drawing.Color.White;
			this.penControl1.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.penControl1, "penControl1");
			this.penControl1.Name = "penControl1";
			this.penControl1.ShowSelected = true;
			// 
			// label3
			// 
			this.label3.BackColor = System.Drawing.Color.White;
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// label5
			// 
			this.label5.BackColor = System.Drawing.Color.White;
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			// 
			// ultraTabPageControl1
			// 
			this.ultraTabPageControl1.Controls.Add(this.pnlBrush);
			this.ultraTabPageControl1.Controls.Add(this.fillControl1);
			resources.ApplyResources(this.ultraTabPageControl1, "ultraTabPageControl1");
			this.ultraTabPageControl1.Name = "ultraTabPageControl1";
			// 
			// pnlBrush
			// 
			this.pnlBrush.BackColor = System.Drawing.Color.Transparent;
			this.pnlBrush.BackgroundImage = global::SymeLor.GeoMarketing.Gui.IconResources.speech_balloon_answer_16;
			resources.ApplyResources(this.pnlBrush, "pnlBrush");
			this.pnlBrush.Name = "pnlBrush";
			this.toolTip1.SetToolTip(this.pnlBrush, resources.GetString("pnlBrush.ToolTip"));
			// 
			// fillControl1
			// 
			this.fillControl1.BackColor = System.Drawing.Color.White;
			resources.ApplyResources(this.fillControl1, "fillControl1");
			this.fillControl1.Name = "fillControl1";
			// 
			// ultraTabSharedControlsPage2
			// 
			resources.ApplyResources(this.ultraTabSharedControlsPage2, "ultraTabSharedControlsPage2");
			this.ultraTabSharedControlsPage2.Name = "ultraTabSharedControlsPage2";
			// 
			// frmCellFormat
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.ultraTabControl2);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Name = "frmCellFormat";
			this.ultraTabPageControl6.ResumeLayout(false);
			this.ultraTabPageControl6.PerformLayout();
			this.ultraTabPageControl7.ResumeLayout(false);
			this.ultraTabPageControl1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.ultraTabControl2)).EndInit();
			this.ultraTabControl2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
