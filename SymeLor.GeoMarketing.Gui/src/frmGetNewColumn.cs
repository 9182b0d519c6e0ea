/*
 * Builds four label-and-control rows plus a check box, then widens the dialog to fit the
 * translated labels. It starts on the floating point type. The type box's index picks the entry of
 * Types, and its text comes from the matching entry of TypeNames, so both arrays must keep the
 * same order. SetParams prefills every control, and the getters read them back after OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// Asks for a new column: its name, type and length, and for number columns the decimal
	/// places and whether values are shown with thousands separators.
	/// </summary>
	internal class frmGetNewColumn : DefaultModalFormBase
	{
		private TextBox tbName;
		private ComboBox cbType;
		private NumericUpDown nudLength;
		private NumericUpDown nudDecCount;
		private CheckBox chkFormatValues;
		private Button btnOK;
		private Button btnCancel;

		private static readonly LayerColumnType[] Types = { LayerColumnType.String, LayerColumnType.Integer, LayerColumnType.FloatingPoint };
		// The resource names of Types (the text type's value has other names too, e.g. User).
		private static readonly string[] TypeNames = { "String", "Integer", "FloatingPoint" };

		public frmGetNewColumn()
		{
			SuspendLayout();
			tbName = new TextBox();
			cbType = new ComboBox();
			nudLength = new NumericUpDown();
			nudDecCount = new NumericUpDown();
			chkFormatValues = new CheckBox();
			addRow(0, "frmGetNewColumn_Name", tbName);
			addRow(1, "frmGetNewColumn_Type", cbType);
			addRow(2, "frmGetNewColumn_Length", nudLength);
			addRow(3, "frmGetNewColumn_DecCount", nudDecCount);
			cbType.DropDownStyle = ComboBoxStyle.DropDownList;
			foreach (string type in TypeNames)
				cbType.Items.Add(GuiManager.StringTable.Get("LayerColumnType_" + type));
			// Attached before the initial selection at the end of the constructor, so that
			// selection already runs updateEnabled.
			cbType.SelectedIndexChanged += new EventHandler(handle_cbType_SelectedIndexChanged);
			nudLength.Minimum = 1;
			nudLength.Maximum = 10000;
			nudDecCount.Maximum = 15;
			chkFormatValues.AutoSize = true;
			chkFormatValues.Location = new Point(10, 124);
			chkFormatValues.Text = GuiManager.StringTable.Get("frmGetNewColumn_FormatValues");
			Controls.Add(chkFormatValues);
			btnOK = new Button();
			btnCancel = new Button();
			btnOK.DialogResult = DialogResult.OK;
			btnOK.Location = new Point(124, 154);
			btnOK.Text = GuiManager.StringTable.Get("ButtonText_OK");
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.Location = new Point(205, 154);
			btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
			Controls.Add(btnOK);
			Controls.Add(btnCancel);
			AcceptButton = btnOK;
			CancelButton = btnCancel;
			// the boxes and buttons stand right of the widest label, and the dialog grows by as much
			int shift = 0;
			foreach (Control c in Controls)
				if (c is Label)
					shift = Math.Max(shift, c.Left + c.PreferredSize.Width + 6 - 130);
			foreach (Control c in Controls)
				if (!(c is Label) && c != chkFormatValues)
					c.Left += shift;
			ClientSize = new Size(290 + shift, 188);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			Text = GuiManager.StringTable.Get("frmGetNewColumn_Caption");
			ResumeLayout(false);
			PerformLayout();
			cbType.SelectedIndex = Array.IndexOf(Types, LayerColumnType.FloatingPoint);
		}

		/// <summary>
		/// Row r puts its label at y 14 + 28r and its 150-wide control at x 130 and y 12 + 28r.
		/// Rows 0 to 3 therefore sit at y 12, 40, 68 and 96, above the check box at 124.
		/// </summary>
		private void addRow(int row, string textKey, Control control)
		{
			Label label = new Label();
			label.AutoSize = true;
			label.Location = new Point(10, 14 + row * 28);
			label.Text = GuiManager.StringTable.Get(textKey);
			control.Location = new Point(130, 12 + row * 28);
			control.Size = new Size(150, 20);
			Controls.Add(label);
			Controls.Add(control);
		}

		/// <summary>
		/// Fills the dialog with the given name, type, separator setting, decimal places and length.
		/// </summary>
		public void SetParams(string columnName, LayerColumnType columnType, bool formatValues, int decCount, int length)
		{
			tbName.Text = columnName;
			int index = Array.IndexOf(Types, columnType);
			// A type that is not in Types falls back to index 0, the text type.
			cbType.SelectedIndex = index >= 0 ? index : 0;
			chkFormatValues.Checked = formatValues;
			// Clamps into the boxes' ranges (decimal places 0 to 15, length 1 to 10000), because
			// NumericUpDown throws on a value outside them. For example, a length of 0 becomes 1.
			nudDecCount.Value = Math.Max(nudDecCount.Minimum, Math.Min(nudDecCount.Maximum, decCount));
			nudLength.Value = Math.Max(nudLength.Minimum, Math.Min(nudLength.Maximum, length));
			updateEnabled();
		}

		public string ColumnName
		{
			get { return tbName.Text; }
		}

		public LayerColumnType ColumnType
		{
			get { return cbType.SelectedIndex >= 0 ? Types[cbType.SelectedIndex] : LayerColumnType.String; }
		}

		public bool FormatValues
		{
			get { return chkFormatValues.Checked; }
		}

		public int DecCount
		{
			get { return (int)nudDecCount.Value; }
		}

		public int Length
		{
			get { return (int)nudLength.Value; }
		}

		/// <summary>
		/// Separators belong to number columns, decimal places to floating point columns.
		/// </summary>
		private void updateEnabled()
		{
			// Text turns both controls off; Integer turns separators on and decimals off;
			// FloatingPoint turns both on. The getters still return the values of disabled
			// controls.
			chkFormatValues.Enabled = ColumnType != LayerColumnType.String;
			nudDecCount.Enabled = ColumnType == LayerColumnType.FloatingPoint;
		}

		private void handle_cbType_SelectedIndexChanged(object sender, EventArgs e)
		{
			updateEnabled();
		}
	}
}
