/*
 * A modal dialog for picking a value from a layer. It shows the layer in a data viewer, starts on
 * the exact match for a given lookup value, and lets the user search onward. Setting DisplayLayer
 * attaches the layer and calls InitPosition, so the column key, value and import adapter from the
 * constructor must already be in place. Each change of active cell stores the cell text as
 * Selection and the row's layer index in RowIndex, which the search button uses as its starting
 * point. Closing detaches the layer from the viewer.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using FindFlags = SymeLor.GeoMarketing.Api.FindFlags;

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// Summary description for frmLookupValue.
	/// </summary>
	internal class frmLookupValue : DefaultModalFormBase
	{
		private SymeLor.GeoMarketing.Gui.LayerDataViewer layerDataViewer1;
		private System.Windows.Forms.Label lblLayerName;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button button4;
		private System.Windows.Forms.TextBox tbSearch;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox textBox1;
		private string _LookupValue = null;
		private string returnvalue;
		private System.Windows.Forms.ToolTip toolTip1;

		/// <summary>
		/// Sentinel key meaning no column; InitPosition and the search compare against this exact
		/// string.
		/// </summary>
		private string _LookupColKey = "-2147483648";
		/// <summary>
		/// Layer row, not sorted-view row, from which the next search starts; -1 until a cell is
		/// activated.
		/// </summary>
		private int RowIndex = -1;

		private ImportAdapter _ImportAdapter = null;

		public Layer DisplayLayer 
		{
			get 
			{ 
				return layerDataViewer1.Layer; 
			}
			set 
			{
				layerDataViewer1.AttachLayer(value);
				// value must not be null, since its Name is read here.
				lblLayerName.Text = value.Name;
				InitPosition();
			}
		}

		private void InitPosition()
		{
			// Does nothing unless a real column key, a lookup value and an adapter were all given.
			if (_LookupColKey != "-2147483648" && _LookupValue != null && _ImportAdapter != null)
			{
				int index = _ImportAdapter.FindBestMatch(_LookupValue, LayerImportMatching.Exact);
				// Any match index from 0 upwards is jumped to.
				if (index >= 0)
				{
					// Scrolls so the hit sits up to five rows below the top; for example, index 12
					// shows from row 7, and index 3 shows from row 0.
					layerDataViewer1.BringIntoView(Math.Max(0, index - 5));
					layerDataViewer1.ActivateCell(index, layerDataViewer1.Layer.Columns[_LookupColKey].Index);
				}
			}
		}

		public string Selection 
		{
			get 
			{
				return returnvalue;
			}
		}


		public frmLookupValue(ImportAdapter ia, string lookupColKey, string lookupValue)
		{
			InitializeComponent();
			InitStrings();
			HelpTopic = "aufgetretene_fehler_beheben.htm";
			_ImportAdapter = ia;

			_LookupColKey = lookupColKey;
			_LookupValue = lookupValue;
			tbSearch.Text = lookupValue;
		}

		#region StringTable

		private void InitStrings()
		{
			btnOK.Text = GuiManager.StringTable.Get("ButtonText_OK");
			btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");

		}

		#endregion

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

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmLookupValue));
			this.layerDataViewer1 = new SymeLor.GeoMarketing.Gui.LayerDataViewer();
			this.lblLayerName = new System.Windows.Forms.Label();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.button4 = new System.Windows.Forms.Button();
			this.tbSearch = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// layerDataViewer1
			// 
			resources.ApplyResources(this.layerDataViewer1, "layerDataViewer1");
			this.layerDataViewer1.Name = "layerDataViewer1";
			this.layerDataViewer1.ActiveCellChanged += new SymeLor.GeoMarketing.Gui.LayerDataViewer.ActiveCellChangedHandler(this.layerDataViewer1_ActiveCellChanged);
			// 
			// lblLayerName
			// 
			resources.ApplyResources(this.lblLayerName, "lblLayerName");
			this.lblLayerName.Name = "lblLayerName";
			// 
			// btnOK
			// 
			resources.ApplyResources(this.btnOK, "btnOK");
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Name = "btnOK";
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Name = "btnCancel";
			// 
			// button4
			// 
			resources.ApplyResources(this.button4, "button4");
			this.button4.Cursor = System.Windows.Forms.Cursors.Hand;
			this.button4.FlatAppearance.BorderSize = 0;
			this.button4.ForeColor = System.Drawing.SystemColors.Control;
			this.button4.Name = "button4";
			this.toolTip1.SetToolTip(this.button4, resources.GetString("button4.ToolTip"));
			this.button4.Click += new System.EventHandler(this.button4_Click);
			// 
			// tbSearch
			// 
			resources.ApplyResources(this.tbSearch, "tbSearch");
			this.tbSearch.Name = "tbSearch";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// textBox1
			// 
			this.textBox1.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(192)));
			resources.ApplyResources(this.textBox1, "textBox1");
			this.textBox1.Name = "textBox1";
			this.textBox1.ReadOnly = true;
			// 
			// frmLookupValue
			// 
			this.AcceptButton = this.btnOK;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this.btnCancel;
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.button4);
			this.Controls.Add(this.tbSearch);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.layerDataViewer1);
			this.Controls.Add(this.lblLayerName);
			this.Name = "frmLookupValue";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmLookupValue_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		private void layerDataViewer1_ActiveCellChanged(int ActiveRow, int ActiveCol)
		{
			try 
			{
				// ActiveRow indexes the sorted view, so the value is read from it; RowIndex then
				// keeps that row's layer row as the search start for button4_Click.
				returnvalue = layerDataViewer1.SortedLayerView.GetValue(ActiveRow, ActiveCol).ToString();
				textBox1.Text = returnvalue;
				RowIndex = layerDataViewer1.SortedLayerView.GetOriginalIndex(ActiveRow);
			} 
			catch (Exception ex) 
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Searches for the tbSearch text as part of a field in the selected columns, or only in
		/// the active cell's column if none are selected; with neither it returns without
		/// searching.
		/// </summary>
		private void button4_Click(object sender, System.EventArgs e)
		{
			try {
				int[] columnIndices = layerDataViewer1.GetSelectedColumnIndices();
				if (columnIndices.Length == 0) 
				{
					int activeRow;
					int activeCol;
					layerDataViewer1.GetActiveCell(out activeRow, out activeCol);
					if (activeCol > -1) 
					{
						columnIndices = new int[]{ activeCol };
					} 
				}
				if (columnIndices.Length == 0) return;
				string[] colKeys = new string[columnIndices.Length];
				for (int i = 0; i < columnIndices.Length; i++) 
				{
					colKeys[i] = layerDataViewer1.Layer.Columns[columnIndices[i]].Key;
				}
			
				string newColumnKey = "-2147483648";
				// RowIndex and newColumnKey are passed by ref, so the found layer row and column
				// key come back in them.
				layerDataViewer1.Layer.FindValue(tbSearch.Text, colKeys, FindFlags.PartOfField, ref RowIndex, ref newColumnKey);

				if (newColumnKey != "-2147483648" && RowIndex != -1) 
				{
					// The hit is a layer row, so it is mapped to its position in the sorted view
					// before scrolling and activating, using the same five-row margin as
					// InitPosition.
					int r = layerDataViewer1.SortedLayerView.GetSortedIndex(RowIndex);

					layerDataViewer1.BringIntoView(Math.Max(0, r - 5));
					layerDataViewer1.ActivateCell(r, layerDataViewer1.Layer.Columns[newColumnKey].Index);
				} 
				else 
				{
					// With no hit, the user is told the end of the layer was reached and the view
					// goes back to the top.
					GuiMessages.ShowHint(GuiManager.StringTable.Get("SearchHitEndOfLayer"));
					layerDataViewer1.BringIntoView(0);
				}
			} 
			catch (Exception ex) 
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void frmLookupValue_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			try 
			{
				// Exceptions while detaching are reported, and the close still goes ahead.
				layerDataViewer1.DetachLayer();
			} 
			catch (Exception ex) 
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}
	}
}
