/*
 * Shows one column group's settings in a modal dialog and writes them back to that same object
 * when OK is pressed. The constructor copies each property into a control and fills the two type
 * lists from the group's allowed types. The chosen colour is held in the colour button's BackColor
 * until then. The OK handler checks that name and key are not blank, then assigns the types and
 * the remaining fields, showing a warning and keeping the dialog open on a failure. Cancel closes
 * through its DialogResult and never runs that handler.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.DataApi
{
	/// <summary>
	/// Edits the properties of one column group: name, key, description, unit, colour, chart and
	/// report type. The group passed in is changed only when the dialog is closed with OK.
	/// </summary>
	internal class frmGroupProperties : DefaultModalFormBase
	{
		/// <summary>
		/// The same instance the caller passed in, returned unchanged by GroupProperties; edits are
		/// written to it directly.
		/// </summary>
		private ColumnGroupProperties _GroupProperties;

		private System.Windows.Forms.Label lblName;
		private System.Windows.Forms.TextBox tbName;
		private System.Windows.Forms.Label lblKey;
		private System.Windows.Forms.TextBox tbKey;
		private System.Windows.Forms.Label lblDescription;
		private System.Windows.Forms.TextBox tbDescription;
		private System.Windows.Forms.Label lblUnit;
		private System.Windows.Forms.TextBox tbUnit;
		private System.Windows.Forms.Label lblColor;
		private System.Windows.Forms.Button btnColor;
		private System.Windows.Forms.Label lblChartType;
		private System.Windows.Forms.ComboBox cbChartType;
		private System.Windows.Forms.Label lblReportType;
		private System.Windows.Forms.ComboBox cbReportType;
		private System.Windows.Forms.CheckBox cbShowInStatistics;
		private System.Windows.Forms.CheckBox cbShowInCharts;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnCancel;

		public frmGroupProperties(ColumnGroupProperties groupProperties)
		{
			InitializeComponent();
			_GroupProperties = groupProperties;

			btnOk.Text = DataManager.StringTable.Get("ButtonText_OK");
			btnCancel.Text = DataManager.StringTable.Get("ButtonText_Cancel");

			tbName.Text = groupProperties.GroupName;
			tbKey.Text = groupProperties.GroupKey;
			tbDescription.Lines = groupProperties.GroupDescription;
			tbUnit.Text = groupProperties.GroupUnit;
			btnColor.BackColor = groupProperties.GroupColor;
			cbShowInStatistics.Checked = groupProperties.ShowInStatistics;
			cbShowInCharts.Checked = groupProperties.ShowInCharts;

			// The current type is selected only if it is among the allowed types; otherwise the
			// list stays unselected and OK leaves that type as it was.
			foreach (ColumnGroupChartType type in groupProperties.AllowedChartTypes)
			{
				// The display text is looked up under the prefix followed by the enum member's
				// name.
				cbChartType.Items.Add(new TypeItem(type, DataManager.StringTable.Get("ColumnGroupChart" + type.ToString())));
				if (type == groupProperties.ChartType)
					cbChartType.SelectedIndex = cbChartType.Items.Count - 1;
			}
			foreach (ColumnGroupReportType type in groupProperties.AllowedReportTypes)
			{
				cbReportType.Items.Add(new TypeItem(type, DataManager.StringTable.Get("ColumnGroupReport" + type.ToString())));
				if (type == groupProperties.ReportType)
					cbReportType.SelectedIndex = cbReportType.Items.Count - 1;
			}
		}

		/// <summary>
		/// The edited group.
		/// </summary>
		public ColumnGroupProperties GroupProperties
		{
			get { return _GroupProperties; }
		}

		private void btnColor_Click(object sender, EventArgs e)
		{
			using (ColorDialog dlg = new ColorDialog())
			{
				// The dialog starts at the current colour, and cancelling it leaves the button
				// colour unchanged.
				dlg.Color = btnColor.BackColor;
				if (dlg.ShowDialog(this) == DialogResult.OK)
					btnColor.BackColor = dlg.Color;
			}
		}

		/// <summary>
		/// Enter also runs this, since the button is the AcceptButton. Returning without setting
		/// DialogResult keeps the dialog open for correction.
		/// </summary>
		private void btnOk_Click(object sender, EventArgs e)
		{
			// Name and key are tested after trimming, so whitespace-only input counts as blank.
			if (tbName.Text.Trim() == "")
			{
				MessageBox.Show(this, DataManager.StringTable.Get("GroupNameEmpty"), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			if (tbKey.Text.Trim() == "")
			{
				MessageBox.Show(this, DataManager.StringTable.Get("GroupKeyEmpty"), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			try
			{
				// An ArgumentException from either type setter is reported as a type mismatch.
				if (cbChartType.SelectedItem != null)
					_GroupProperties.ChartType = (ColumnGroupChartType)((TypeItem)cbChartType.SelectedItem).Value;
				if (cbReportType.SelectedItem != null)
					_GroupProperties.ReportType = (ColumnGroupReportType)((TypeItem)cbReportType.SelectedItem).Value;
			}
			catch (ArgumentException)
			{
				MessageBox.Show(this, DataManager.StringTable.Get("GroupChartTypeNoMatch"), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			try
			{
				_GroupProperties.GroupName = tbName.Text.Trim();
				_GroupProperties.GroupKey = tbKey.Text.Trim();
				_GroupProperties.GroupDescription = tbDescription.Lines;
				// Unlike name and key, the unit is stored without trimming.
				_GroupProperties.GroupUnit = tbUnit.Text;
				_GroupProperties.GroupColor = btnColor.BackColor;
				_GroupProperties.ShowInStatistics = cbShowInStatistics.Checked;
				_GroupProperties.ShowInCharts = cbShowInCharts.Checked;
			}
			catch (Exception)
			{
				MessageBox.Show(this, DataManager.StringTable.Get("GroupDataInvalid"), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			DialogResult = DialogResult.OK;
			Close();
		}

		/// <summary>
		/// A chart or report type with its display text.
		/// </summary>
		private class TypeItem
		{
			public readonly object Value;
			private readonly string _Text;

			public TypeItem(object value, string text)
			{
				Value = value;
				_Text = text;
			}

			/// <summary>
			/// The combo boxes show this text because they display each item's ToString result.
			/// </summary>
			public override string ToString()
			{
				return _Text;
			}
		}

		#region Initialization
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmGroupProperties));
			this.lblName = new System.Windows.Forms.Label();
			this.tbName = new System.Windows.Forms.TextBox();
			this.lblKey = new System.Windows.Forms.Label();
			this.tbKey = new System.Windows.Forms.TextBox();
			this.lblDescription = new System.Windows.Forms.Label();
			this.tbDescription = new System.Windows.Forms.TextBox();
			this.lblUnit = new System.Windows.Forms.Label();
			this.tbUnit = new System.Windows.Forms.TextBox();
			this.lblColor = new System.Windows.Forms.Label();
			this.btnColor = new System.Windows.Forms.Button();
			this.lblChartType = new System.Windows.Forms.Label();
			this.cbChartType = new System.Windows.Forms.ComboBox();
			this.lblReportType = new System.Windows.Forms.Label();
			this.cbReportType = new System.Windows.Forms.ComboBox();
			this.cbShowInStatistics = new System.Windows.Forms.CheckBox();
			this.cbShowInCharts = new System.Windows.Forms.CheckBox();
			this.btnOk = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			resources.ApplyResources(this.lblName, "lblName");
			this.lblName.Name = "lblName";
			resources.ApplyResources(this.tbName, "tbName");
			this.tbName.Name = "tbName";
			resources.ApplyResources(this.lblKey, "lblKey");
			this.lblKey.Name = "lblKey";
			resources.ApplyResources(this.tbKey, "tbKey");
			this.tbKey.Name = "tbKey";
			resources.ApplyResources(this.lblDescription, "lblDescription");
			this.lblDescription.Name = "lblDescription";
			this.tbDescription.Multiline = true;
			resources.ApplyResources(this.tbDescription, "tbDescription");
			this.tbDescription.Name = "tbDescription";
			resources.ApplyResources(this.lblUnit, "lblUnit");
			this.lblUnit.Name = "lblUnit";
			resources.ApplyResources(this.tbUnit, "tbUnit");
			this.tbUnit.Name = "tbUnit";
			resources.ApplyResources(this.lblColor, "lblColor");
			this.lblColor.Name = "lblColor";
			resources.ApplyResources(this.btnColor, "btnColor");
			this.btnColor.Name = "btnColor";
			this.btnColor.Click += new System.EventHandler(this.btnColor_Click);
			resources.ApplyResources(this.lblChartType, "lblChartType");
			this.lblChartType.Name = "lblChartType";
			this.cbChartType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.cbChartType, "cbChartType");
			this.cbChartType.Name = "cbChartType";
			resources.ApplyResources(this.lblReportType, "lblReportType");
			this.lblReportType.Name = "lblReportType";
			this.cbReportType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.cbReportType, "cbReportType");
			this.cbReportType.Name = "cbReportType";
			resources.ApplyResources(this.cbShowInStatistics, "cbShowInStatistics");
			this.cbShowInStatistics.Name = "cbShowInStatistics";
			resources.ApplyResources(this.cbShowInCharts, "cbShowInCharts");
			this.cbShowInCharts.Name = "cbShowInCharts";
			resources.ApplyResources(this.btnOk, "btnOk");
			this.btnOk.Name = "btnOk";
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Name = "btnCancel";
			this.AcceptButton = this.btnOk;
			this.CancelButton = this.btnCancel;
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.lblName);
			this.Controls.Add(this.tbName);
			this.Controls.Add(this.lblKey);
			this.Controls.Add(this.tbKey);
			this.Controls.Add(this.lblDescription);
			this.Controls.Add(this.tbDescription);
			this.Controls.Add(this.lblUnit);
			this.Controls.Add(this.tbUnit);
			this.Controls.Add(this.lblColor);
			this.Controls.Add(this.btnColor);
			this.Controls.Add(this.lblChartType);
			this.Controls.Add(this.cbChartType);
			this.Controls.Add(this.lblReportType);
			this.Controls.Add(this.cbReportType);
			this.Controls.Add(this.cbShowInStatistics);
			this.Controls.Add(this.cbShowInCharts);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.btnCancel);
			this.Name = "frmGroupProperties";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
