/*
 * Draws previews of map style objects (brushes, pens, symbols, fonts) inside spreadsheet grid
 * cells, checks numeric text typed into large-number cells, and provides a find-and-replace panel
 * for a layer's columns. The panel does no searching itself. Each button builds a FindFlags value
 * from the compare-mode combo, the direction radios and the check boxes, then raises Find, Replace
 * or ReplaceGlobally with the search text and a column key. Init must run after construction so
 * the column key list lines up with the column combo. AttachProgress and DetachProgress lock and
 * unlock the panel around a long operation.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Grid cell renderer that paints the cell value as a style preview instead of text; values of
    /// any other type leave just the cleared background.
    /// </summary>
    internal class RgCellRenderer : FarPoint.Win.Spread.CellType.IRenderer
	{
		/// <summary>
		/// When true, locked cells show only the lock back colour and their value is not drawn.
		/// </summary>
		private bool _UseLockedFormat = false;

		public bool CanBeOverflown()
		{
			return false;
		}

		public bool UseLockedFormat
		{
			get
			{
				return _UseLockedFormat;
			}
			set
			{
				_UseLockedFormat = value;
			}
		}

		/// <summary>
		/// The whole cell rectangle is clipped and cleared first, so every branch below paints over
		/// a fresh background of the cell's own colour.
		/// </summary>
		public void PaintCell(Graphics g, Rectangle r, FarPoint.Win.Spread.Appearance appearance, object value, bool isSelected, bool isLocked, float zoomFactor)
		{
			g.SetClip(r);
			if (isLocked && _UseLockedFormat)
			{
				g.Clear(appearance.LockBackColor);
			}
			else
			{
				g.Clear(appearance.BackColor);

				if (value is RgBrush)
				{
					// Brushes are inset 6 px left and right and 2 px top and bottom; a 100x20 cell
					// at (0,0) gives an 88x16 drawing area starting at (6,2).
					g.SetClip(new Rectangle(r.X + 6, r.Y + 2, r.Width - 12, r.Height - 4));
					((RgBrush)value).DrawTo(g, PreviewBackground.White); // default background color is white
				}
				else if (value is RgExtBrush)
				{
					RgExtBrush tmpRgExtBrush = (RgExtBrush)value;
					g.SetClip(new Rectangle(r.X + 6, r.Y + 2, r.Width - 12, r.Height - 4));
					tmpRgExtBrush.DrawTo(g, PreviewBackground.White); // default background color is white
				}
				else if (value is RgPen)
				{
					// The red channel alone picks the preview background: a pure white cell (R =
					// 255) gets the White preview, and any colour with R below 255 gets Circle.
					if (appearance.BackColor.R < 255)
					{
						((RgPen)value).DrawTo(g, PreviewBackground.Circle);
					}
					else
					{
						((RgPen)value).DrawTo(g, PreviewBackground.White);
					}
				}
				else if (value is RgExtPen)
				{
					RgExtPen tmpRgExtPen = (RgExtPen)value;
					if (appearance.BackColor.R < 255)
					{
						tmpRgExtPen.DrawTo(g, PreviewBackground.Circle);
					}
					else
					{
						tmpRgExtPen.DrawTo(g, PreviewBackground.White);
					}
				}
				else if (value is RgSymbol)
				{
					// Symbols use the full cell width and lose only 1 px at the top and bottom,
					// unlike brushes, which are inset on all sides.
					g.SetClip(new Rectangle(r.X, r.Y + 1, r.Width, r.Height - 2));
					if (appearance.BackColor.R < 255)
					{
						((RgSymbol)value).DrawTo(g, false, PreviewBackground.Circle, true);
					}
					else
					{
						((RgSymbol)value).DrawTo(g, false, PreviewBackground.White, true);
					}
				}
				else if (value is RgExtSymbol)
				{
					RgExtSymbol tmpRgExtSymbol = (RgExtSymbol)value;
					g.SetClip(new Rectangle(r.X, r.Y + 1, r.Width, r.Height - 2));

					if (appearance.BackColor.R < 255)
					{
						tmpRgExtSymbol.DrawTo(g, false, PreviewBackground.Circle, true);
					}
					else
					{
						tmpRgExtSymbol.DrawTo(g, false, PreviewBackground.White, true);
					}
				}
				else if (value is RgFont)
				{
					RgFont tmpRgFont = (RgFont)value;
					// The preview text is the family name plus the size with one decimal in the
					// current culture, e.g. a size of 10 gives "Arial, 10.0" under an English
					// culture.
					string tmpStrFontPreview = tmpRgFont.FontFamily + ", " + tmpRgFont.Size.ToString("N1");

					// The clipped area is whitened, then the cell is filled with the font's own
					// back colour, so the text is drawn with no extra preview background.
					g.Clear(Color.White);
					using (SolidBrush tmpBackBrush = new SolidBrush(tmpRgFont.BackColor))
					{
						g.FillRectangle(tmpBackBrush, r);
					}
					tmpRgFont.DrawTo(g, tmpStrFontPreview, PreviewBackground.None);
				}
			}

			// Clears the clip so later painting on the same Graphics is not confined to this cell.
			g.ResetClip();
		}

		public bool CanOverflow()
		{
			return false;
		}

		/// <summary>
		/// A fixed 1x1 size, so the cell's content never asks the grid for more room.
		/// </summary>
		public Size GetPreferredSize(Graphics g, Size size, FarPoint.Win.Spread.Appearance appearance, object value, float zoomFactor)
		{
			return new Size(1, 1);
		}
	}

	/// <summary>
	/// Text cell whose validation accepts numbers beyond the built-in numeric cell, as either
	/// floating point or int-range values.
	/// </summary>
	internal class RgLargeNumericCellType : FarPoint.Win.Spread.CellType.TextCellType
	{
		private bool _IsFloatingPoint = false;

		public RgLargeNumericCellType(bool isFloatingPoint)
		{
			_IsFloatingPoint = isFloatingPoint;
		}

		/// <summary>
		/// Strings are parsed with NumberStyles.Number in the current culture, so signs, group
		/// separators and a decimal point are accepted, but exponents are not. In integer mode only
		/// the range is checked: "3000000000" fails because it exceeds 2147483647, while "12.5"
		/// passes. A null value counts as valid, and any other non-string type is rejected.
		/// </summary>
		public override bool IsValid(object value)
		{
			if (value is string)
			{
				double tmpDoubleValue;
				bool tmpBoolReturn = double.TryParse((string)value, NumberStyles.Number, CultureInfo.CurrentCulture, out tmpDoubleValue);
				if (tmpBoolReturn == false)
				{
					return false;
				}

				if (_IsFloatingPoint == true)
				{
					return true;
				}
				else
				{
					return (tmpDoubleValue >= int.MinValue) && (tmpDoubleValue <= int.MaxValue);
				}
			}
			else if (value == null)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
	}


	internal class SearchInLayer : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Column key sent with the events when the "selected columns" entry of the column combo is
		/// chosen.
		/// </summary>
		public static readonly string UseSelectedColumnsKey = "-2";
		private System.Windows.Forms.ComboBox cbCompareMode;
		private System.Windows.Forms.Label label4;
		internal System.Windows.Forms.CheckBox ckbOnlySelected;
		private System.Windows.Forms.CheckBox ckbCaseSensitive;
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.Button btnReplaceAll;
		private System.Windows.Forms.Button btnReplace;
		public event System.EventHandler Close;
		public delegate void FindEventHandler(string value, string columnID, FindFlags findFlags);
		public event FindEventHandler Find;
		public delegate void ReplaceEventHandler(string value, string replacement, string columnID, FindFlags findFlags);
		public event ReplaceEventHandler Replace;
		public delegate void ReplaceGloballyEventHandler(string value, string replacement, string columnID, FindFlags findFlags);
		public event ReplaceGloballyEventHandler ReplaceGlobally;
		private System.Windows.Forms.Button btnSearch;
		private System.Windows.Forms.ComboBox cbColumn;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox tbReplace;
		private System.Windows.Forms.TextBox tbSearch;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.RadioButton rbBackwards;
		private System.Windows.Forms.RadioButton rbForward;
		private SymeLor.GeoMarketing.Api.Layer _Layer = null;

		public SymeLor.GeoMarketing.Api.Layer Layer
		{
			get { return _Layer; }
		}

		public bool MayClose
		{
			get { return _MayClose; }
		}

		/// <summary>
		/// Column keys in the same order as cbColumn.Items, so the combo's SelectedIndex picks the
		/// key passed to Find, Replace and ReplaceGlobally.
		/// </summary>
		private ArrayList _Columns = new ArrayList();
		/// <summary>
		/// Set to false only while ReplaceGlobally runs; btnClose_Click ignores close requests
		/// during that time.
		/// </summary>
		private bool _MayClose = true;
		System.ComponentModel.Container components = null;
		private ProgressButton progressButton1;

		public SearchInLayer()
			: base()
		{
			InitializeComponent();
			initCombos();

		}

		/// <summary>
		/// The order of the three compare-mode entries matters: the button handlers map indices 0,
		/// 1 and 2 to WholeField, StartOfField and PartOfField.
		/// </summary>
		private void initCombos()
		{
			this.progressButton1.Text = GuiManager.StringTable.Get("btnCancel_Text");
			this.progressButton1.Visible = false;

			this.cbCompareMode.Items.Clear();
			this.cbCompareMode.Items.Add(GuiManager.StringTable.Get("SearchMatchWholeField"));
			this.cbCompareMode.Items.Add(GuiManager.StringTable.Get("SearchMatchFieldBeginning"));
			this.cbCompareMode.Items.Add(GuiManager.StringTable.Get("SearchMatchPartOfField"));
			this.cbCompareMode.SelectedIndex = 0;

			this.cbColumn.Items.Clear();
			this.cbColumn.Items.Add(GuiManager.StringTable.Get("SearchAllColumns"));
			this.cbColumn.Items.Add(GuiManager.StringTable.Get("SearchSelectedColumns"));
			// These two keys pair with the two fixed combo entries added just above, keeping both
			// lists the same length.
			this._Columns.Add("-2147483648");
			this._Columns.Add(UseSelectedColumnsKey);
		}

		/// <summary>
		/// Appends each column's key and display text in the same order so both lists stay
		/// parallel, then selects the first entry. A null layer leaves the panel unchanged.
		/// </summary>
		public void Init(SymeLor.GeoMarketing.Api.Layer layer)
		{
			if (layer != null)
			{
				foreach (SymeLor.GeoMarketing.Api.Column tmpColumn in layer.Columns)
				{
					_Columns.Add(tmpColumn.Key);
					cbColumn.Items.Add(tmpColumn.ToString());
				}

				cbColumn.SelectedIndex = 0;
				tbSearch.Focus();
				_Layer = layer;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose (disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SearchInLayer));
			this.cbCompareMode = new System.Windows.Forms.ComboBox();
			this.label4 = new System.Windows.Forms.Label();
			this.ckbOnlySelected = new System.Windows.Forms.CheckBox();
			this.ckbCaseSensitive = new System.Windows.Forms.CheckBox();
			this.btnClose = new System.Windows.Forms.Button();
			this.btnReplaceAll = new System.Windows.Forms.Button();
			this.btnReplace = new System.Windows.Forms.Button();
			this.btnSearch = new System.Windows.Forms.Button();
			this.cbColumn = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.tbReplace = new System.Windows.Forms.TextBox();
			this.tbSearch = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.rbBackwards = new System.Windows.Forms.RadioButton();
			this.rbForward = new System.Windows.Forms.RadioButton();
			this.progressButton1 = new SymeLor.GeoMarketing.Gui.ProgressButton();
			this.SuspendLayout();
			// 
			// cbCompareMode
			// 
			this.cbCompareMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.cbCompareMode, "cbCompareMode");
			this.cbCompareMode.Name = "cbCompareMode";
			this.cbCompareMode.SelectedIndexChanged += new System.EventHandler(this.tbSearch_TextChanged);
			this.cbCompareMode.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.handle_KeyDown);
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			this.label4.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.handle_KeyDown);
			// 
			// ckbOnlySelected
			// 
			resources.ApplyResources(this.ckbOnlySelected, "ckbOnlySelected");
			this.ckbOnlySelected.Name = "ckbOnlySelected";
			this.ckbOnlySelected.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.handle_KeyDown);
			// 
			// ckbCaseSensitive
			// 
			resources.ApplyResources(this.ckbCaseSensitive, "ckbCaseSensitive");
			this.ckbCaseSensitive.Name = "ckbCaseSensitive";
			this.ckbCaseSensitive.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.handle_KeyDown);
			// 
			// btnClose
			// 
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this.btnClose, "btnClose");
			this.btnClose.Name = "btnClose";
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			this.btnClose.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.handle_KeyDown);
			// 
			// btnReplaceAll
			// 
			resources.ApplyResources(this.btnReplaceAll, "btnReplaceAll");
			this.btnReplaceAll.Name = "btnReplaceAll";
			this.btnReplaceAll.Click += new System.EventHandler(this.btnReplaceAll_Click);
			this.btnReplaceAll.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.handle_KeyDown);
			// 
			// btnReplace
			// 
			resources.ApplyResources(this.btnReplace, "btnReplace");
			this.btnReplace.Name = "btnReplace";
			this.btnReplace.Click += new System.EventHandler(this.btnReplace_Click);
			this.btnReplace.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.handle_KeyDown);
			// 
			// btnSearch
			// 
			resources.ApplyResources(this.btnSearch, "btnSearch");
			this.btnSearch.Name = "btnSearch";
			this.btnSearch.Click += new System.EventHandler(this.btnSearch_Click);
			this.btnSearch.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.handle_KeyDown);
			// 
			// cbColumn
			// 
			this.cbColumn.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.cbColumn, "cbColumn");
			this.cbColumn.Name = "cbColumn";
			this.cbColumn.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.handle_KeyDown);
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			this.label3.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.handle_KeyDown);
			// 
			// tbReplace
			// 
			resources.ApplyResources(this.tbReplace, "tbReplace");
			this.tbReplace.Name = "tbReplace";
			this.tbReplace.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbSearch_KeyDown);
			this.tbReplace.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.handle_KeyDown);
			// 
			// tbSearch
			// 
			resources.ApplyResources(this.tbSearch, "tbSearch");
			this.tbSearch.Name = "tbSearch";
			this.tbSearch.TextChanged += new System.EventHandler(this.tbSearch_TextChanged);
			this.tbSearch.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbSearch_KeyDown);
			this.tbSearch.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.handle_KeyDown);
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			this.label2.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.handle_KeyDown);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			this.label1.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.handle_KeyDown);
			// 
			// rbBackwards
			// 
			resources.ApplyResources(this.rbBackwards, "rbBackwards");
			this.rbBackwards.Name = "rbBackwards";
			this.rbBackwards.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.handle_KeyDown);
			// 
			// rbForward
			// 
			this.rbForward.Checked = true;
			resources.ApplyResources(this.rbForward, "rbForward");
			this.rbForward.Name = "rbForward";
			this.rbForward.TabStop = true;
			this.rbForward.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.handle_KeyDown);
			// 
			// progressButton1
			// 
			resources.ApplyResources(this.progressButton1, "progressButton1");
			this.progressButton1.Name = "progressButton1";
			// 
			// SearchInLayer
			// 
			this.Controls.Add(this.ckbOnlySelected);
			this.Controls.Add(this.ckbCaseSensitive);
			this.Controls.Add(this.progressButton1);
			this.Controls.Add(this.cbCompareMode);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.btnReplaceAll);
			this.Controls.Add(this.btnReplace);
			this.Controls.Add(this.btnSearch);
			this.Controls.Add(this.cbColumn);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.tbReplace);
			this.Controls.Add(this.tbSearch);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.rbBackwards);
			this.Controls.Add(this.rbForward);
			this.Name = "SearchInLayer";
			resources.ApplyResources(this, "$this");
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		/// <summary>
		/// Raises Close with null event args; exceptions from subscribers are passed to the shared
		/// handler instead of escaping the click.
		/// </summary>
		private void btnClose_Click(object sender, System.EventArgs e)
		{
			if (!_MayClose)
				return;
			try
			{
				if (Close != null)
					Close(this, null);
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// The buttons are disabled only when the search text is empty and the mode is not
		/// whole-field; empty text with the whole-field mode keeps them enabled.
		/// </summary>
		private void tbSearch_TextChanged(object sender, System.EventArgs e)
		{
			try
			{
				if (this.tbSearch.Text == "" && this.cbCompareMode.SelectedIndex != 0)
				{
					btnSearch.Enabled = false; 
					btnReplace.Enabled = false;
					btnReplaceAll.Enabled = false;
				}
				else
				{
					btnSearch.Enabled = true; 
					btnReplace.Enabled = true;
					btnReplaceAll.Enabled = true;
				}
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void btnSearch_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (Find != null)
				{
					// Starts from WholeField, so a compare-mode index outside 0 to 2 still yields
					// WholeField. The direction and both check boxes are then ORed in, e.g.
					// start-of-field with backwards and case-sensitive gives StartOfField |
					// Backwards | CaseSensitive.
					SymeLor.GeoMarketing.Api.FindFlags tmpFindFlag = FindFlags.WholeField;
					if (this.cbCompareMode.SelectedIndex == 0) { tmpFindFlag = FindFlags.WholeField; }
					else if (this.cbCompareMode.SelectedIndex == 1) { tmpFindFlag = FindFlags.StartOfField; }
					else if (this.cbCompareMode.SelectedIndex == 2) { tmpFindFlag = FindFlags.PartOfField; }
					if (this.rbBackwards.Checked) { tmpFindFlag = tmpFindFlag | FindFlags.Backwards; }
					if (this.ckbCaseSensitive.Checked) { tmpFindFlag = tmpFindFlag | FindFlags.CaseSensitive; }
					if (this.ckbOnlySelected.Checked) { tmpFindFlag = tmpFindFlag | FindFlags.OnlySelected; }

					// The column key comes from _Columns at the combo's index, so index 0 sends
					// the all-columns key and index 1 sends UseSelectedColumnsKey.
					Find(this.tbSearch.Text, (string)_Columns[cbColumn.SelectedIndex], tmpFindFlag);
				}
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void btnReplace_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (Replace != null)
				{
					SymeLor.GeoMarketing.Api.FindFlags tmpFindFlag = FindFlags.WholeField;
					if (this.cbCompareMode.SelectedIndex == 0) { tmpFindFlag = FindFlags.WholeField; }
					else if (this.cbCompareMode.SelectedIndex == 1) { tmpFindFlag = FindFlags.StartOfField; }
					else if (this.cbCompareMode.SelectedIndex == 2) { tmpFindFlag = FindFlags.PartOfField; }
					if (this.rbBackwards.Checked) { tmpFindFlag = tmpFindFlag | FindFlags.Backwards; }
					if (this.ckbCaseSensitive.Checked) { tmpFindFlag = tmpFindFlag | FindFlags.CaseSensitive; }
					if (this.ckbOnlySelected.Checked) { tmpFindFlag = tmpFindFlag | FindFlags.OnlySelected; }

					Replace(this.tbSearch.Text, this.tbReplace.Text, (string)_Columns[cbColumn.SelectedIndex], tmpFindFlag);
				}
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void btnReplaceAll_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Closing is blocked before the event is raised, and the finally block restores it
				// even if a subscriber throws.
				_MayClose = false;
				if (ReplaceGlobally != null)
				{
					SymeLor.GeoMarketing.Api.FindFlags tmpFindFlag = FindFlags.WholeField;
					if (this.cbCompareMode.SelectedIndex == 0) { tmpFindFlag = FindFlags.WholeField; }
					else if (this.cbCompareMode.SelectedIndex == 1) { tmpFindFlag = FindFlags.StartOfField; }
					else if (this.cbCompareMode.SelectedIndex == 2) { tmpFindFlag = FindFlags.PartOfField; }
					if (this.rbBackwards.Checked) { tmpFindFlag = tmpFindFlag | FindFlags.Backwards; }
					if (this.ckbCaseSensitive.Checked) { tmpFindFlag = tmpFindFlag | FindFlags.CaseSensitive; }
					if (this.ckbOnlySelected.Checked) { tmpFindFlag = tmpFindFlag | FindFlags.OnlySelected; }

					ReplaceGlobally(this.tbSearch.Text, this.tbReplace.Text, (string)_Columns[cbColumn.SelectedIndex], tmpFindFlag);
				}
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
			finally
			{
				_MayClose = true;
			}	
		}

		/// <summary>
		/// Wired to both text boxes, so Enter in the replace box also runs a search rather than a
		/// replace.
		/// </summary>
		private void tbSearch_KeyDown(object sender, KeyEventArgs e)
		{
			try
			{
				if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Return) 
				{ 
					btnSearch_Click(tbSearch, null);
				} 
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Goes through btnClose_Click, so the _MayClose guard and the exception handling apply to
		/// outside callers too.
		/// </summary>
		internal void FireClose()
		{
			this.btnClose_Click(this, null);
		}

		/// <summary>
		/// Attached to every child control's PreviewKeyDown, so Escape closes the panel wherever
		/// the focus is.
		/// </summary>
		private void handle_KeyDown(object sender, PreviewKeyDownEventArgs e)
		{
			if (e.KeyCode == Keys.Escape)
			{
				FireClose();
			}
		}

		/// <summary>
		/// Re-enables every child control, including any that were disabled before AttachProgress
		/// was called.
		/// </summary>
		public void DetachProgress()
		{
			progressButton1.Visible = false;
			progressButton1.Detach();
			foreach (Control tmpCtrl in Controls)
			{
				tmpCtrl.Enabled = true;
			}
		}

		/// <summary>
		/// Disables all controls except the progress button, which shows the cancel text set in
		/// initCombos and stays clickable.
		/// </summary>
		public void AttachProgress()
		{
			progressButton1.Visible = true;
			progressButton1.Attach();
			foreach (Control tmpCtrl in Controls)
			{
				if (tmpCtrl != this.progressButton1)
				{
					tmpCtrl.Enabled = false;
				}
			}
		}
	}
}
