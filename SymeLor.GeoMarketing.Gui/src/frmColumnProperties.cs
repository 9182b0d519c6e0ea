using System;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// Edits the properties of one or more columns, or of a new column: title, type, length,
	/// decimal places, separators, line breaks, prefix and suffix. The dialog starts from the
	/// first column given; the result tells for each property whether it was changed, so that
	/// with several columns only the changed properties are applied. The column's other
	/// properties are handed on as they are.
	/// </summary>
	internal class frmColumnProperties : DefaultModalFormBase
	{
		private TextBox tbTitle;
		private ComboBox cbType;
		private NumericUpDown nudLength;
		private NumericUpDown nudDecimalPlaces;
		private CheckBox chkShowSeparator;
		private CheckBox chkMultiLine;
		private TextBox tbPrefix;
		private TextBox tbSuffix;
		private Button btnOK;
		private Button btnCancel;
		private Button btnFormula;
		private Button btnLink;
		private ColumnPropertiesDialogResult _Link;
		private Layer _Layer;
		private ColumnCalculationMode _CalculationMode;
		private string _Formula;

		private static readonly LayerColumnType[] Types = { LayerColumnType.String, LayerColumnType.Integer, LayerColumnType.FloatingPoint };
		// The resource names of Types (the text type's value has other names too, e.g. User).
		private static readonly string[] TypeNames = { "String", "Integer", "FloatingPoint" };

		private LayerColumnDescription _Initial;
		private ColumnPropertiesDialogResult _Result = new ColumnPropertiesDialogResult();

		public frmColumnProperties(string title)
		{
			SuspendLayout();
			tbTitle = new TextBox();
			cbType = new ComboBox();
			nudLength = new NumericUpDown();
			nudDecimalPlaces = new NumericUpDown();
			tbPrefix = new TextBox();
			tbSuffix = new TextBox();
			addRow(0, "frmColumnProperties_Title", tbTitle);
			addRow(1, "frmColumnProperties_Type", cbType);
			addRow(2, "frmColumnProperties_Length", nudLength);
			addRow(3, "frmColumnProperties_DecimalPlaces", nudDecimalPlaces);
			addRow(4, "frmColumnProperties_Prefix", tbPrefix);
			addRow(5, "frmColumnProperties_Suffix", tbSuffix);
			cbType.DropDownStyle = ComboBoxStyle.DropDownList;
			foreach (string type in TypeNames)
				cbType.Items.Add(GuiManager.StringTable.Get("LayerColumnType_" + type));
			cbType.SelectedIndexChanged += new EventHandler(handle_cbType_SelectedIndexChanged);
			nudLength.Maximum = 10000;
			nudDecimalPlaces.Maximum = 15;
			chkShowSeparator = new CheckBox();
			chkShowSeparator.AutoSize = true;
			chkShowSeparator.Location = new Point(10, 180);
			chkShowSeparator.Text = GuiManager.StringTable.Get("frmColumnProperties_ShowSeparator");
			chkMultiLine = new CheckBox();
			chkMultiLine.AutoSize = true;
			chkMultiLine.Location = new Point(10, 204);
			chkMultiLine.Text = GuiManager.StringTable.Get("frmColumnProperties_MultiLine");
			btnOK = new Button();
			btnCancel = new Button();
			btnFormula = new Button();
			btnFormula.AutoSize = true;
			btnFormula.Location = new Point(10, 236);
			btnFormula.Text = GuiManager.StringTable.Get("ColumnPropertiesFormula");
			btnFormula.Click += new EventHandler(handle_btnFormula_Click);
			btnOK.DialogResult = DialogResult.OK;
			btnOK.AutoSize = true;
			btnOK.Location = new Point(230, 236);
			btnOK.Text = GuiManager.StringTable.Get("ButtonText_OK");
			btnOK.Click += new EventHandler(handle_btnOK_Click);
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.AutoSize = true;
			btnCancel.Location = new Point(337, 236);
			btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
			btnLink = new Button();
			btnLink.AutoSize = true;
			btnLink.Location = new Point(240, 202);
			btnLink.Text = GuiManager.StringTable.Get("LayerTable_ctxLinkColumn");
			btnLink.Click += new EventHandler(handle_btnLink_Click);
			Controls.AddRange(new Control[] { chkShowSeparator, chkMultiLine, btnFormula, btnLink, btnOK, btnCancel });
			AcceptButton = btnOK;
			CancelButton = btnCancel;
			ClientSize = new Size(470, 268);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			Text = title;
			ResumeLayout(false);
			PerformLayout();
		}

		private void addRow(int row, string textKey, Control control)
		{
			Label label = new Label();
			label.Size = new Size(228, 16);
			label.Location = new Point(10, 14 + row * 28);
			label.Text = GuiManager.StringTable.Get(textKey);
			control.Location = new Point(240, 12 + row * 28);
			control.Size = new Size(220, 20);
			Controls.Add(label);
			Controls.Add(control);
		}

		/// <summary>
		/// Shows the properties of the first column. With several columns the title is not
		/// offered; the type and length of the base layer's existing columns stay as they are.
		/// </summary>
		public void Init(LayerColumnDescription[] columns, bool baseLayerColumns, Layer layer)
		{
			_Initial = columns[0];
			_Layer = layer;
			// A new column's description has the formula mode without a formula: it gets none.
			_CalculationMode = _Initial.CalculationMode == ColumnCalculationMode.Formula && string.IsNullOrEmpty(_Initial.Formula) ? ColumnCalculationMode.None : _Initial.CalculationMode;
			_Formula = _Initial.Formula;
			tbTitle.Text = _Initial.Name;
			tbTitle.Enabled = columns.Length == 1;
			int index = Array.IndexOf(Types, _Initial.Type);
			cbType.SelectedIndex = index >= 0 ? index : 0;
			nudLength.Value = Math.Max(nudLength.Minimum, Math.Min(nudLength.Maximum, _Initial.Length));
			nudDecimalPlaces.Value = Math.Max(nudDecimalPlaces.Minimum, Math.Min(nudDecimalPlaces.Maximum, _Initial.DecimalPlaces));
			chkShowSeparator.Checked = _Initial.ShowSeparator;
			chkMultiLine.Checked = _Initial.MultiLine;
			tbPrefix.Text = _Initial.Prefix ?? "";
			tbSuffix.Text = _Initial.Suffix ?? "";
			bool structureFixed = baseLayerColumns && _Initial.Column != null;
			btnLink.Enabled = columns.Length == 1 && frmGetLinkConfig.GetDataLayers(layer).Length > 0;
			cbType.Enabled = !structureFixed;
			nudLength.Enabled = !structureFixed;
			updateEnabled();
		}

		/// <summary>
		/// The result, made when the dialog is closed with OK; it stays readable after Dispose.
		/// </summary>
		public ColumnPropertiesDialogResult GetResult()
		{
			return _Result;
		}

		private LayerColumnType selectedType
		{
			get { return cbType.SelectedIndex >= 0 ? Types[cbType.SelectedIndex] : _Initial.Type; }
		}

		/// <summary>
		/// Separators and decimal places belong to number columns, line breaks to text columns.
		/// </summary>
		private void updateEnabled()
		{
			chkShowSeparator.Enabled = selectedType != LayerColumnType.String;
			nudDecimalPlaces.Enabled = selectedType == LayerColumnType.FloatingPoint;
			chkMultiLine.Enabled = selectedType == LayerColumnType.String;
		}

		private void handle_cbType_SelectedIndexChanged(object sender, EventArgs e)
		{
			updateEnabled();
		}

		/// <summary>
		/// The column's values come from a formula built in the formula dialog (a text formula for
		/// a text column); the column itself is left out of the formula's columns.
		/// </summary>
		private void handle_btnFormula_Click(object sender, EventArgs e)
		{
			FormulaParameterType outputType = selectedType == LayerColumnType.String ? FormulaParameterType.Text : FormulaParameterType.Numeric;
			using (frmSetFormula dlg = new frmSetFormula(outputType, _Layer, _Initial.Column, _Formula))
			{
				if (dlg.ShowDialog(this) == DialogResult.OK)
				{
					_Formula = dlg.Formula;
					_CalculationMode = ColumnCalculationMode.Formula;
				}
			}
		}

		/// <summary>
		/// The column takes its values from a column of another layer, linked as the link dialog
		/// sets it up (source, calculation, relation and its match columns, filter).
		/// </summary>
		private void handle_btnLink_Click(object sender, EventArgs e)
		{
			Column column = _Initial.Column;
			using (frmGetLinkConfig dlg = new frmGetLinkConfig(column, _Layer, column != null ? column.LinkSourceLayer : null, column != null ? column.LinkSourceColumnKey : null, false))
			{
				if (dlg.ShowDialog(this) != DialogResult.OK)
					return;
				_Link = new ColumnPropertiesDialogResult();
				_Link.LinkColumnCalculationMode = dlg.CalculationMode;
				_Link.LinkSourceLayer = dlg.SourceLayer;
				_Link.LinkSourceColumnKey = dlg.SourceColumnKey;
				_Link.LinkRelationType = dlg.RelationType;
				_Link.LinkMatchColFromKey = dlg.MatchColFromKey;
				_Link.LinkMatchColToKey = dlg.MatchColTo != null ? dlg.MatchColTo.Key : null;
				_Link.LinkPivotFormula = dlg.CountSelection;
			}
		}

		private void handle_btnOK_Click(object sender, EventArgs e)
		{
			ColumnPropertiesDialogResult r = new ColumnPropertiesDialogResult();
			r.Title = tbTitle.Text;
			r.TitleTouched = tbTitle.Enabled && r.Title != _Initial.Name;
			r.ColumnType = selectedType;
			r.ColumnTypeTouched = r.ColumnType != _Initial.Type;
			r.Length = (int)nudLength.Value;
			r.LengthTouched = r.Length != _Initial.Length;
			r.DecimalPlaces = (int)nudDecimalPlaces.Value;
			r.DecimalPlacesTouched = r.DecimalPlaces != _Initial.DecimalPlaces;
			r.ShowSeparator = chkShowSeparator.Checked;
			r.ShowSeparatorTouched = r.ShowSeparator != _Initial.ShowSeparator;
			r.MultiLine = chkMultiLine.Checked;
			r.MultiLineTouched = r.MultiLine != _Initial.MultiLine;
			r.Prefix = tbPrefix.Text;
			r.PrefixTouched = r.Prefix != (_Initial.Prefix ?? "");
			r.Suffix = tbSuffix.Text;
			r.SuffixTouched = r.Suffix != (_Initial.Suffix ?? "");
			// Handed on unchanged.
			r.Backcolor = _Initial.Backcolor;
			r.Textcolor = _Initial.Textcolor;
			r.ColumnFont = _Initial.TableFont;
			r.HyperLink = _Initial.IsHyperLink;
			r.CalculationMode = _CalculationMode;
			r.Formula = _Formula;
			r.CalculationModeTouched = _CalculationMode != _Initial.CalculationMode || _Formula != _Initial.Formula;
			r.DisplayStyle = _Initial.DisplayStyle;
			r.NegativeBarColor = _Initial.NegativeBarColor;
			r.PositiveBarColor = _Initial.PositiveBarColor;
			r.Indexed = _Initial.Indexed;
			r.IsLocked = _Initial.IsLocked;
			r.LinkColumnCalculationMode = ColumnCalculationMode.None;
			if (_Link != null)
			{
				r.LinkTouched = true;
				r.LinkColumnCalculationMode = _Link.LinkColumnCalculationMode;
				r.LinkSourceLayer = _Link.LinkSourceLayer;
				r.LinkSourceColumnKey = _Link.LinkSourceColumnKey;
				r.LinkRelationType = _Link.LinkRelationType;
				r.LinkMatchColFromKey = _Link.LinkMatchColFromKey;
				r.LinkMatchColToKey = _Link.LinkMatchColToKey;
				r.LinkPivotFormula = _Link.LinkPivotFormula;
			}
			_Result = r;
		}
	}
}
