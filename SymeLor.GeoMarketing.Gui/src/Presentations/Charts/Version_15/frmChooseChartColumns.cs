/*
 * Modal dialog that lets the user tick and order the columns used as chart data series in a
 * draggable checked list. Callers first load the list through AvailableColumns, then set
 * ChartColumnKeys to tick the preselected columns and move them to the top. After the dialog
 * closes, ChartColumnKeys returns the ticked keys in list order. The sort button rebuilds the list
 * in the column order of SortLayer and keeps each entry's tick state. OK and Cancel only set
 * DialogResult.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using SymeLor.GeoMarketing.Api;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Presentations.Charts.Version_15
{
	/// <summary>
	/// Summary description for frmChooseChartColumns.
	/// </summary>
	internal class frmChooseChartColumns : SymeLor.GeoMarketing.Shared.DefaultModalFormBase
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOK;
    private DragCheckedListBox chooseChartColumnsControl1;
    private Button btnSortLayer;

    /// <summary>
    /// Must be set before the sort button is clicked, because the click handler reads its columns
    /// directly.
    /// </summary>
    public Layer SortLayer { get; set; }

		public frmChooseChartColumns()
		{
			InitializeComponent();
      // Set after InitializeComponent so that it overrides the border style applied from the
      // resources.
      this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
			initStrings();

			this.HelpTopic = "diagramme.htm#datenreihen_einstellen";

			btnOK.Click +=new EventHandler(handle_btnOK_Click);
			btnCancel.Click +=new EventHandler(handle_btnCancel_Click);
		}

    /// <param name="value"> Unloaded columns</param>
    public UnloadedColumn[] AvailableColumns
    {
			set{ 
        // Appends to the items already in the list and does not clear them first.
        chooseChartColumnsControl1.Items.AddRange(value); 
			}
		}

    public string[] ChartColumnKeys
    {
			get{
        // CheckedItems follows display order, so the keys come back in the order the user
        // arranged, not the order they were ticked.
        string[] result = new string[chooseChartColumnsControl1.CheckedIndices.Count];
        for (int i = 0; i < chooseChartColumnsControl1.CheckedIndices.Count; i++)
        {
          result[i] = ((UnloadedColumn)chooseChartColumnsControl1.CheckedItems[i]).Key;
        }
          return result;
      }
			set
			{
        // Depends on AvailableColumns having been set first. The current items are copied out, the
        // list is cleared, and it is rebuilt from the copy. Example: items A, B, C with value [C,
        // A] give C (ticked), A (ticked), B (unticked). A key with no matching column is skipped.
        UnloadedColumn[] columns = new UnloadedColumn[chooseChartColumnsControl1.Items.Count];
        chooseChartColumnsControl1.Items.CopyTo(columns, 0);
        chooseChartColumnsControl1.Items.Clear();
        IEnumerable<UnloadedColumn> ucList;
        for (int i = 0; i < value.Length; i++)
        {
          ucList = columns.Where(item => item.Key == value[i]);
          if (ucList.Count() > 0)
          {
            this.chooseChartColumnsControl1.Items.Add(ucList.First(), true);
          }
        }

        // Adds the columns that were not preselected, unticked and in their original relative
        // order.
        for (int j = 0; j < columns.Length; j++)
        {
          if (!this.chooseChartColumnsControl1.Items.Contains(columns[j]))
          {
            chooseChartColumnsControl1.Items.Add(columns[j], false);
          }
        }
			}
		}

		private void initStrings()
		{
			btnOK.Text     = GuiManager.StringTable.Get("ButtonText_OK");
			btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
		}

		private void handle_btnOK_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.OK;
		}

		private void handle_btnCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
		}

    private void btnSortLayer_Click(object sender, EventArgs e)
    {
      // Splits the current entries by tick state so that ticked ones can be placed ahead of
      // unticked ones after the reorder.
      List<UnloadedColumn> ucChecked = new List<UnloadedColumn>();
      List<UnloadedColumn> ucNotChecked = new List<UnloadedColumn>();

      foreach (UnloadedColumn uc in this.chooseChartColumnsControl1.Items)
      {
        if (chooseChartColumnsControl1.CheckedItems.Contains(uc))
        {
          ucChecked.Add(uc);
        }
        else
        {
          ucNotChecked.Add(uc);
        }
      }

      this.chooseChartColumnsControl1.Items.Clear();

      // The layer's column order drives the new order: ticked entries go first in layer order,
      // then unticked entries in layer order. An entry whose key the layer does not return is not
      // re-added.
      foreach (UnloadedColumn suc in this.SortLayer.GetUnloadedColumns())
      {
        for (int i = 0; i < ucChecked.Count; i++)
        {
          if (ucChecked[i].Key.Equals(suc.Key))
          {
            this.chooseChartColumnsControl1.Items.Add(ucChecked[i], true);
            // Stops at the first match, so each layer column adds at most one entry per pass.
            break;
          }
        }
      }

      foreach (UnloadedColumn suc in this.SortLayer.GetUnloadedColumns())
      {
        for (int i = 0; i < ucNotChecked.Count; i++)
        {
          if (ucNotChecked[i].Key.Equals(suc.Key))
          {
            this.chooseChartColumnsControl1.Items.Add(ucNotChecked[i], false);
            break;
          }
        }
      }
    }


		#region Vom Windows Form-Designer generierter Code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmChooseChartColumns));
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
      this.chooseChartColumnsControl1 = new SymeLor.GeoMarketing.Gui.DragCheckedListBox();
      this.btnSortLayer = new System.Windows.Forms.Button();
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
      this.btnOK.Name = "btnOK";
      // 
      // chooseChartColumnsControl1
      // 
      resources.ApplyResources(this.chooseChartColumnsControl1, "chooseChartColumnsControl1");
      this.chooseChartColumnsControl1.Name = "chooseChartColumnsControl1";
      this.chooseChartColumnsControl1.SelectedIndex = -1;
      this.chooseChartColumnsControl1.SelectedValue = null;
      this.chooseChartColumnsControl1.SelectionMode = System.Windows.Forms.SelectionMode.One;
      // 
      // btnSortLayer
      // 
      resources.ApplyResources(this.btnSortLayer, "btnSortLayer");
      this.btnSortLayer.FlatAppearance.BorderSize = 0;
      this.btnSortLayer.Image = global::SymeLor.GeoMarketing.Gui.IconResources.LayerTypeAll_16;
      this.btnSortLayer.Name = "btnSortLayer";
      this.btnSortLayer.UseVisualStyleBackColor = true;
      this.btnSortLayer.Click += new System.EventHandler(this.btnSortLayer_Click);
      // 
      // frmChooseChartColumns
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.btnSortLayer);
      this.Controls.Add(this.btnCancel);
      this.Controls.Add(this.btnOK);
      this.Controls.Add(this.chooseChartColumnsControl1);
      this.Name = "frmChooseChartColumns";
      this.ResumeLayout(false);

		}
		#endregion
	}
}
