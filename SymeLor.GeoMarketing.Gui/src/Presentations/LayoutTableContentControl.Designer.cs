namespace SymeLor.GeoMarketing.Gui.Presentations
{
   partial class LayoutTableContentControl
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
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LayoutTableContentControl));
         this.lblSource = new System.Windows.Forms.Label();
         this.cbSource = new System.Windows.Forms.ComboBox();
         this.cbObjectSelection = new System.Windows.Forms.ComboBox();
         this.lblObjectSelection = new System.Windows.Forms.Label();
         this.btnChooseFilter = new System.Windows.Forms.Button();
         this.tbFilter = new System.Windows.Forms.TextBox();
         this.btnColDown = new System.Windows.Forms.Button();
         this.btnColUp = new System.Windows.Forms.Button();
         this.ckbAll = new System.Windows.Forms.CheckBox();
         this.clbColumns = new System.Windows.Forms.CheckedListBox();
         this.lblColumns = new System.Windows.Forms.Label();
         this.ckbTransposed = new System.Windows.Forms.CheckBox();
         this.ckbColumnTitle = new System.Windows.Forms.CheckBox();
         this.ckbRepeatColumnTitles = new System.Windows.Forms.CheckBox();
         this.btnShowStatistics = new System.Windows.Forms.Button();
         this.lblFilter = new System.Windows.Forms.Label();
         this.ckbAutoWrap = new System.Windows.Forms.CheckBox();
         this.rbOnlyStatistics = new System.Windows.Forms.RadioButton();
         this.rbObjectsAndStatistics = new System.Windows.Forms.RadioButton();
         this.rbOnlyObjects = new System.Windows.Forms.RadioButton();
         this.btnSortLayer = new System.Windows.Forms.Button();
         this.SuspendLayout();
         // 
         // lblSource
         // 
         resources.ApplyResources(this.lblSource, "lblSource");
         this.lblSource.Name = "lblSource";
         // 
         // cbSource
         // 
         resources.ApplyResources(this.cbSource, "cbSource");
         this.cbSource.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
         this.cbSource.FormattingEnabled = true;
         this.cbSource.Name = "cbSource";
         // 
         // cbObjectSelection
         // 
         resources.ApplyResources(this.cbObjectSelection, "cbObjectSelection");
         this.cbObjectSelection.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
         this.cbObjectSelection.FormattingEnabled = true;
         this.cbObjectSelection.Name = "cbObjectSelection";
         // 
         // lblObjectSelection
         // 
         resources.ApplyResources(this.lblObjectSelection, "lblObjectSelection");
         this.lblObjectSelection.Name = "lblObjectSelection";
         // 
         // btnChooseFilter
         // 
         resources.ApplyResources(this.btnChooseFilter, "btnChooseFilter");
         this.btnChooseFilter.Name = "btnChooseFilter";
         this.btnChooseFilter.UseVisualStyleBackColor = true;
         // 
         // tbFilter
         // 
         resources.ApplyResources(this.tbFilter, "tbFilter");
         this.tbFilter.BackColor = System.Drawing.Color.White;
         this.tbFilter.Name = "tbFilter";
         this.tbFilter.ReadOnly = true;
         // 
         // btnColDown
         // 
         resources.ApplyResources(this.btnColDown, "btnColDown");
         this.btnColDown.Cursor = System.Windows.Forms.Cursors.Hand;
         this.btnColDown.ForeColor = System.Drawing.SystemColors.Control;
         this.btnColDown.Image = global::SymeLor.GeoMarketing.Gui.IconResources.navigate_down;
         this.btnColDown.Name = "btnColDown";
         // 
         // btnColUp
         // 
         resources.ApplyResources(this.btnColUp, "btnColUp");
         this.btnColUp.Cursor = System.Windows.Forms.Cursors.Hand;
         this.btnColUp.ForeColor = System.Drawing.SystemColors.Control;
         this.btnColUp.Image = global::SymeLor.GeoMarketing.Gui.IconResources.navigate_up;
         this.btnColUp.Name = "btnColUp";
         // 
         // ckbAll
         // 
         resources.ApplyResources(this.ckbAll, "ckbAll");
         this.ckbAll.Name = "ckbAll";
         this.ckbAll.UseVisualStyleBackColor = true;
         // 
         // clbColumns
         // 
         this.clbColumns.AllowDrop = true;
         resources.ApplyResources(this.clbColumns, "clbColumns");
         this.clbColumns.CheckOnClick = true;
         this.clbColumns.FormattingEnabled = true;
         this.clbColumns.Name = "clbColumns";
         this.clbColumns.DragDrop += new System.Windows.Forms.DragEventHandler(this.Handle_clbColumns_DragDrop);
         this.clbColumns.DragEnter += new System.Windows.Forms.DragEventHandler(this.Handle_clbColumns_DragEnter);
         this.clbColumns.DragOver += new System.Windows.Forms.DragEventHandler(this.Handle_clbColumns_DragOver);
         this.clbColumns.QueryContinueDrag += new System.Windows.Forms.QueryContinueDragEventHandler(this.Handle_clbColumns_QueryContinueDrag);
         this.clbColumns.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Handle_clbColumns_MouseDown);
         this.clbColumns.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Handle_clbColumns_MouseMove);
         this.clbColumns.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Handle_clbColumns_MouseUp);
         // 
         // lblColumns
         // 
         resources.ApplyResources(this.lblColumns, "lblColumns");
         this.lblColumns.Name = "lblColumns";
         // 
         // ckbTransposed
         // 
         resources.ApplyResources(this.ckbTransposed, "ckbTransposed");
         this.ckbTransposed.Name = "ckbTransposed";
         this.ckbTransposed.UseVisualStyleBackColor = true;
         // 
         // ckbColumnTitle
         // 
         resources.ApplyResources(this.ckbColumnTitle, "ckbColumnTitle");
         this.ckbColumnTitle.Name = "ckbColumnTitle";
         this.ckbColumnTitle.UseVisualStyleBackColor = true;
         // 
         // ckbRepeatColumnTitles
         // 
         resources.ApplyResources(this.ckbRepeatColumnTitles, "ckbRepeatColumnTitles");
         this.ckbRepeatColumnTitles.Name = "ckbRepeatColumnTitles";
         this.ckbRepeatColumnTitles.UseVisualStyleBackColor = true;
         // 
         // btnShowStatistics
         // 
         resources.ApplyResources(this.btnShowStatistics, "btnShowStatistics");
         this.btnShowStatistics.Name = "btnShowStatistics";
         this.btnShowStatistics.UseVisualStyleBackColor = true;
         // 
         // lblFilter
         // 
         resources.ApplyResources(this.lblFilter, "lblFilter");
         this.lblFilter.Name = "lblFilter";
         // 
         // ckbAutoWrap
         // 
         resources.ApplyResources(this.ckbAutoWrap, "ckbAutoWrap");
         this.ckbAutoWrap.Name = "ckbAutoWrap";
         this.ckbAutoWrap.UseVisualStyleBackColor = true;
         // 
         // rbOnlyStatistics
         // 
         resources.ApplyResources(this.rbOnlyStatistics, "rbOnlyStatistics");
         this.rbOnlyStatistics.Name = "rbOnlyStatistics";
         this.rbOnlyStatistics.TabStop = true;
         this.rbOnlyStatistics.UseVisualStyleBackColor = true;
         // 
         // rbObjectsAndStatistics
         // 
         resources.ApplyResources(this.rbObjectsAndStatistics, "rbObjectsAndStatistics");
         this.rbObjectsAndStatistics.Name = "rbObjectsAndStatistics";
         this.rbObjectsAndStatistics.TabStop = true;
         this.rbObjectsAndStatistics.UseVisualStyleBackColor = true;
         // 
         // rbOnlyObjects
         // 
         resources.ApplyResources(this.rbOnlyObjects, "rbOnlyObjects");
         this.rbOnlyObjects.Name = "rbOnlyObjects";
         this.rbOnlyObjects.TabStop = true;
         this.rbOnlyObjects.UseVisualStyleBackColor = true;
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
         // LayoutTableContentControl
         // 
         resources.ApplyResources(this, "$this");
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.Controls.Add(this.btnSortLayer);
         this.Controls.Add(this.rbOnlyObjects);
         this.Controls.Add(this.rbObjectsAndStatistics);
         this.Controls.Add(this.rbOnlyStatistics);
         this.Controls.Add(this.ckbAutoWrap);
         this.Controls.Add(this.lblFilter);
         this.Controls.Add(this.ckbTransposed);
         this.Controls.Add(this.ckbColumnTitle);
         this.Controls.Add(this.ckbRepeatColumnTitles);
         this.Controls.Add(this.btnShowStatistics);
         this.Controls.Add(this.btnColDown);
         this.Controls.Add(this.btnColUp);
         this.Controls.Add(this.clbColumns);
         this.Controls.Add(this.lblColumns);
         this.Controls.Add(this.btnChooseFilter);
         this.Controls.Add(this.tbFilter);
         this.Controls.Add(this.cbObjectSelection);
         this.Controls.Add(this.lblObjectSelection);
         this.Controls.Add(this.cbSource);
         this.Controls.Add(this.lblSource);
         this.Controls.Add(this.ckbAll);
         this.Name = "LayoutTableContentControl";
         this.ResumeLayout(false);
         this.PerformLayout();

      }

      #endregion

      private System.Windows.Forms.Label lblSource;
      private System.Windows.Forms.ComboBox cbSource;
      private System.Windows.Forms.ComboBox cbObjectSelection;
      private System.Windows.Forms.Label lblObjectSelection;
      private System.Windows.Forms.Button btnChooseFilter;
      private System.Windows.Forms.TextBox tbFilter;
      private System.Windows.Forms.Button btnColDown;
      private System.Windows.Forms.Button btnColUp;
      private System.Windows.Forms.CheckBox ckbAll;
      private System.Windows.Forms.CheckedListBox clbColumns;
      private System.Windows.Forms.Label lblColumns;
      private System.Windows.Forms.CheckBox ckbTransposed;
      private System.Windows.Forms.CheckBox ckbColumnTitle;
      private System.Windows.Forms.CheckBox ckbRepeatColumnTitles;
      private System.Windows.Forms.Button btnShowStatistics;
      private System.Windows.Forms.Label lblFilter;
      private System.Windows.Forms.CheckBox ckbAutoWrap;
      private System.Windows.Forms.RadioButton rbOnlyStatistics;
      private System.Windows.Forms.RadioButton rbObjectsAndStatistics;
      private System.Windows.Forms.RadioButton rbOnlyObjects;
      private System.Windows.Forms.Button btnSortLayer;
   }
}
