/*
 * Lists one value per object of the import layer, read on demand from its compare column, so the
 * user can pick the one an unmatched record belongs to. Initialize sets the layer, the column and
 * the list size, and must run before SetMatchValue, which preselects the best first-word match.
 * The selection drives the button's text and enabled state. A click raises ImportClicked with the
 * chosen value, or with null when nothing is selected.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Infragistics.Win.Misc;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.QuickStart
{
	/// <summary>
	/// This is a control for assigning a record of a data import whose match value was not found
	/// in the import layer. The list shows the compare column of every object of the import layer.
	/// </summary>
	internal class FixErrors_DataImportControl : System.Windows.Forms.UserControl
	{
		IImportSettings _importSettings;

		Layer _matchLayer;

		/// <summary>
		/// A value of -1 means there is no layer or the layer lacks the compare column. The list
		/// then has no rows, so getText is never asked for a row.
		/// </summary>
		int _matchColumnIndex = -1;

		/// <summary>
		/// One item is shared by every row, and RetrieveVirtualItem overwrites its text each time a
		/// row is requested.
		/// </summary>
		ListViewItem _listViewItem = new ListViewItem(new string[] { "" });

		private GroupBox grpDataImport;
		private ListView lvValues;
		private UltraButton btnImport;

		public FixErrors_DataImportControl()
		{
			grpDataImport = new GroupBox();
			lvValues = new ListView();
			btnImport = new UltraButton();
			grpDataImport.Dock = DockStyle.Fill;
			grpDataImport.TabStop = false;
			lvValues.Dock = DockStyle.Fill;
			lvValues.View = View.Details;
			lvValues.FullRowSelect = true;
			lvValues.HideSelection = false;
			lvValues.MultiSelect = false;
			lvValues.HeaderStyle = ColumnHeaderStyle.None;
			lvValues.Columns.Add("", 200);
			lvValues.VirtualMode = true;
			lvValues.RetrieveVirtualItem += new RetrieveVirtualItemEventHandler(Handle_lvValues_RetrieveVirtualItem);
			lvValues.SelectedIndexChanged += new EventHandler(Handle_lvValues_SelectedIndexChanged);
			btnImport.Dock = DockStyle.Bottom;
			btnImport.Cursor = Cursors.Hand;
			btnImport.Click += new EventHandler(Handle_btnImport_Click);
			grpDataImport.Controls.Add(lvValues);
			grpDataImport.Controls.Add(btnImport);
			Controls.Add(grpDataImport);
			Size = new Size(300, 160);
		}

		public void Initialize(IImportSettings importSettings)
		{
			_importSettings = importSettings;
			_matchLayer = _importSettings.DataHandler.ImportLayer;
			// A null layer gives -1 without reading Columns; otherwise this is the position of the
			// compare column's target key among the layer's columns.
			_matchColumnIndex = _matchLayer == null ? -1 : _matchLayer.Columns.GetIndexOf(_importSettings.DataHandler.CompareColumn.TargetColumnKey);
			// Rows are offered only when the column was found. For example, 40 objects and a found
			// column give 40 rows, while a missing column gives 0.
			lvValues.VirtualListSize = _matchColumnIndex < 0 ? 0 : _matchLayer.ObjectCount;
			grpDataImport.Text = _matchLayer == null ? "" : _matchLayer.Name;
			setImportButtonText();
		}

		/// <summary>
		/// Selects the object of the import layer that matches the first word of the value.
		/// </summary>
		public void SetMatchValue(string matchValue)
		{
			// Cleared first so that a failed match leaves no earlier selection behind.
			lvValues.SelectedIndices.Clear();
			int i = _importSettings.DataHandler.PreviousExecutionImportAdapter.FindBestMatch(matchValue, LayerImportMatching.FirstWordOnly);
			// The adapter's index is used only inside the list's range. A negative result or one
			// past the size selects nothing, and the button is then disabled.
			if (i >= 0 && i < lvValues.VirtualListSize)
			{
				lvValues.SelectedIndices.Add(i);
				lvValues.EnsureVisible(i);
			}
			setImportButtonText();
		}

		public void DisableAll()
		{
			grpDataImport.Enabled = false;
		}

		private void Handle_lvValues_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
		{
			_listViewItem.SubItems[0].Text = getText(e.ItemIndex);
			e.Item = _listViewItem;
		}

		private void Handle_lvValues_SelectedIndexChanged(object sender, EventArgs e)
		{
			setImportButtonText();
		}

		private void Handle_btnImport_Click(object sender, EventArgs e)
		{
			if (ImportClicked != null)
				ImportClicked(getSelectedValue());
		}

		private string getText(int index)
		{
			object value = _matchLayer.GetValue(index, _matchColumnIndex);
			return value == null ? "" : value.ToString();
		}

		private string getSelectedValue()
		{
			// Returns null rather than an empty string when nothing is selected, which
			// setImportButtonText uses to disable the button.
			if (lvValues.SelectedIndices.Count != 1) return null;
			return getText(lvValues.SelectedIndices[0]);
		}

		private void setImportButtonText()
		{
			string value = getSelectedValue();
			btnImport.Enabled = value != null;
			btnImport.Text = value == null ? "" : QuickStartTools.GetLocalString("FixErrorsDataImport_btnImport_Text", value);
		}

		public event ImportClickedHandler ImportClicked;
		internal delegate void ImportClickedHandler(string matchValue);
	}
}
