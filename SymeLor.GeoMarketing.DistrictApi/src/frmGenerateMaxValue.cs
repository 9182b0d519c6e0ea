using System;
using System.Collections.Generic;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using Column = SymeLor.GeoMarketing.Api.Column;

namespace SymeLor.GeoMarketing.DistrictApi
{
	/// <summary>
	/// Dialog of the generate with maximum values tool: the numeric columns of the member layer
	/// with the maximum value each new owner may reach, the name pattern of the owners, whether
	/// one reached maximum ends an owner (or all must be reached), and the infrastructure and
	/// next level options (IDistrictApi.GenerateWithMaxValues).
	/// </summary>
	internal class frmGenerateMaxValue : DefaultModalFormBase
	{
		private List<Column> _NumericColumns = new List<Column>();
		private DataGridView dgvColumns = new DataGridView();
		private TextBox tbPattern = new TextBox();
		private CheckBox ckbCombineOr = new CheckBox();
		private CheckBox ckbUseInfrastructure = new CheckBox();
		private CheckBox ckbKeepNextLevel = new CheckBox();
		private Button btnOk = new Button();
		private Button btnCancel = new Button();

		public frmGenerateMaxValue(Layer memberLayer, bool hasGraph)
		{
			HelpTopic = HelpTopics.GenerateWithMaximumValues;
			Text = DistrictManager.StringTable.Get("tbDistrictGenerateMaxValue_Caption");
			ClientSize = new System.Drawing.Size(420, 330);
			FormBorderStyle = FormBorderStyle.FixedDialog;

			dgvColumns.SetBounds(10, 10, 400, 180);
			dgvColumns.AllowUserToAddRows = false;
			dgvColumns.RowHeadersVisible = false;
			dgvColumns.Columns.Add(new DataGridViewCheckBoxColumn { HeaderText = DistrictManager.StringTable.Get("frmUse") });
			dgvColumns.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = DistrictManager.StringTable.Get("frmColumn"), ReadOnly = true });
			dgvColumns.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = DistrictManager.StringTable.Get("frmMaxValue") });
			foreach (Column column in memberLayer.Columns)
			{
				if (!column.IsNumeric)
					continue;
				_NumericColumns.Add(column);
				// The column's total is the default maximum, as in the generate with radius dialog.
				dgvColumns.Rows.Add(false, column.Name, column.Sum);
			}

			tbPattern.SetBounds(10, 200, 400, 20);
			tbPattern.Text = DistrictManager.StringTable.Get("RegionNamePattern");
			ckbCombineOr.SetBounds(10, 225, 400, 20);
			ckbCombineOr.Text = DistrictManager.StringTable.Get("GenerateMaxValue_CombineOr");
			ckbUseInfrastructure.SetBounds(10, 250, 400, 20);
			ckbUseInfrastructure.Text = DistrictManager.StringTable.Get("DistrictWizardUseInfrastructure");
			ckbUseInfrastructure.Checked = hasGraph && memberLayer.Type != LayerType.Point;
			ckbUseInfrastructure.Enabled = hasGraph && memberLayer.Type != LayerType.Point;
			ckbKeepNextLevel.SetBounds(10, 275, 400, 20);
			ckbKeepNextLevel.Text = DistrictManager.StringTable.Get("GenerateMaxValue_KeepNextLevel");
			ckbKeepNextLevel.Enabled = memberLayer.OwnerLayer != null && memberLayer.OwnerLayer.OwnerLayer != null;

			btnOk.SetBounds(250, 300, 75, 23);
			btnOk.Text = DistrictManager.StringTable.Get("ButtonText_OK");
			btnOk.DialogResult = DialogResult.OK;
			// Owners can only be grown up to a maximum when at least one column has one.
			FormClosing += (s, e) => e.Cancel = DialogResult == DialogResult.OK && ColumnKeys.Length == 0;
			btnCancel.SetBounds(335, 300, 75, 23);
			btnCancel.Text = DistrictManager.StringTable.Get("ButtonText_Cancel");
			btnCancel.DialogResult = DialogResult.Cancel;
			AcceptButton = btnOk;
			CancelButton = btnCancel;
			Controls.AddRange(new Control[] { dgvColumns, tbPattern, ckbCombineOr, ckbUseInfrastructure, ckbKeepNextLevel, btnOk, btnCancel });
		}

		/// <summary>
		/// The keys of the checked columns; ColumnMaxValues pairs with them by index.
		/// </summary>
		public string[] ColumnKeys
		{
			get
			{
				List<string> result = new List<string>();
				for (int i = 0; i < dgvColumns.Rows.Count; i++)
				{
					if (true.Equals(dgvColumns.Rows[i].Cells[0].Value))
						result.Add(_NumericColumns[i].Key);
				}
				return result.ToArray();
			}
		}

		public double[] ColumnMaxValues
		{
			get
			{
				List<double> result = new List<double>();
				for (int i = 0; i < dgvColumns.Rows.Count; i++)
				{
					if (true.Equals(dgvColumns.Rows[i].Cells[0].Value))
						result.Add(Convert.ToDouble(dgvColumns.Rows[i].Cells[2].Value));
				}
				return result.ToArray();
			}
		}

		/// <summary>
		/// The naming pattern of the new owners; # is the number, appended when missing.
		/// </summary>
		public string Pattern
		{
			get { return tbPattern.Text.Contains("#") ? tbPattern.Text : tbPattern.Text + " #"; }
		}

		public bool CombineOr
		{
			get { return ckbCombineOr.Checked; }
		}

		public bool UseInfrastructureData
		{
			get { return ckbUseInfrastructure.Checked; }
		}

		public bool KeepNextLayer
		{
			get { return ckbKeepNextLevel.Checked; }
		}
	}
}
