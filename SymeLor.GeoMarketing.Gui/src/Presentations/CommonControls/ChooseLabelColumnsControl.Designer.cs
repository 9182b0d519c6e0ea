#pragma warning disable 1591

namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls
{
	partial class ChooseLabelColumnsControl
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChooseLabelColumnsControl));
			this.lvSelected = new System.Windows.Forms.ListView();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.lvAvailable = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.btnRemoveSelected = new System.Windows.Forms.Button();
			this.btnAddSelected = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.btnDown = new System.Windows.Forms.Button();
			this.btnUp = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lvSelected
			// 
			this.lvSelected.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lvSelected.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader2});
			this.lvSelected.FullRowSelect = true;
			this.lvSelected.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.lvSelected.HideSelection = false;
			resources.ApplyResources(this.lvSelected, "lvSelected");
			this.lvSelected.Name = "lvSelected";
			this.lvSelected.ShowItemToolTips = true;
			this.lvSelected.UseCompatibleStateImageBehavior = false;
			this.lvSelected.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = GuiStrings.CreateCirclesFinishedStepTitle;
			resources.ApplyResources(this.columnHeader2, "columnHeader2");
			// 
			// lvAvailable
			// 
			this.lvAvailable.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lvAvailable.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
			this.lvAvailable.FullRowSelect = true;
			this.lvAvailable.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.lvAvailable.HideSelection = false;
			resources.ApplyResources(this.lvAvailable, "lvAvailable");
			this.lvAvailable.Name = "lvAvailable";
			this.lvAvailable.ShowItemToolTips = true;
			this.lvAvailable.UseCompatibleStateImageBehavior = false;
			this.lvAvailable.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = GuiStrings.CreateCirclesFinishedStepTitle;
			resources.ApplyResources(this.columnHeader1, "columnHeader1");
			// 
			// btnRemoveSelected
			// 
			this.btnRemoveSelected.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.btnRemoveSelected, "btnRemoveSelected");
			this.btnRemoveSelected.ForeColor = System.Drawing.SystemColors.Control;
			this.btnRemoveSelected.Name = "btnRemoveSelected";
			// 
			// btnAddSelected
			// 
			this.btnAddSelected.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.btnAddSelected, "btnAddSelected");
			this.btnAddSelected.ForeColor = System.Drawing.SystemColors.Control;
			this.btnAddSelected.Name = "btnAddSelected";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// btnDown
			// 
			this.btnDown.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.btnDown, "btnDown");
			this.btnDown.ForeColor = System.Drawing.SystemColors.Control;
			this.btnDown.Name = "btnDown";
			this.btnDown.Click += new System.EventHandler(this.btnDown_Click);
			// 
			// btnUp
			// 
			this.btnUp.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.btnUp, "btnUp");
			this.btnUp.ForeColor = System.Drawing.SystemColors.Control;
			this.btnUp.Name = "btnUp";
			this.btnUp.Click += new System.EventHandler(this.btnUp_Click);
			// 
			// ChooseLabelColumnsControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.lvSelected);
			this.Controls.Add(this.lvAvailable);
			this.Controls.Add(this.btnRemoveSelected);
			this.Controls.Add(this.btnAddSelected);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.btnDown);
			this.Controls.Add(this.btnUp);
			this.Name = "ChooseLabelColumnsControl";
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.ListView lvSelected;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ListView lvAvailable;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.Button btnRemoveSelected;
		private System.Windows.Forms.Button btnAddSelected;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btnDown;
		private System.Windows.Forms.Button btnUp;
	}
}

#pragma warning restore 1591
