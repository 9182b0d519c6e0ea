namespace SymeLor.GeoMarketing.QuickStart {
    
    
    /// <summary>
    ///Benutzersteuerelement, um die Datenquelle anzugeben.
    ///</summary>
    partial class DataSourceSelector {
        
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DataSourceSelector));
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.PopupMenuTool popupMenuTool1 = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("popupMenuOpenDataSource");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool3 = new Infragistics.Win.UltraWinToolbars.ButtonTool(TOOLKEY_USECLIPBOARDDATA);
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool4 = new Infragistics.Win.UltraWinToolbars.ButtonTool(TOOLKEY_USEODBCDATA);
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool1 = new Infragistics.Win.UltraWinToolbars.ButtonTool(TOOLKEY_USECLIPBOARDDATA);
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool2 = new Infragistics.Win.UltraWinToolbars.ButtonTool(TOOLKEY_USEODBCDATA);
            Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
            this.lblEncoding = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.lblTable = new System.Windows.Forms.Label();
            this.txtDataSource = new System.Windows.Forms.TextBox();
            this.cmbTables = new System.Windows.Forms.ComboBox();
            this.btnSelectDataSource = new Infragistics.Win.Misc.UltraDropDownButton();
            this.ultraToolbarsManager1 = new Infragistics.Win.UltraWinToolbars.UltraToolbarsManager(this.components);
            this._DataSourceSelector_Toolbars_Dock_Area_Left = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this._DataSourceSelector_Toolbars_Dock_Area_Right = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this._DataSourceSelector_Toolbars_Dock_Area_Top = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this._DataSourceSelector_Toolbars_Dock_Area_Bottom = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this.btnPreview = new Infragistics.Win.Misc.UltraButton();
            this.cmbEncodings = new System.Windows.Forms.ComboBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.ultraToolbarsManager1)).BeginInit();
            this.SuspendLayout();
            // 
            // lblEncoding
            // 
            resources.ApplyResources(this.lblEncoding, "lblEncoding");
            this.lblEncoding.Name = "lblEncoding";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // lblTable
            // 
            resources.ApplyResources(this.lblTable, "lblTable");
            this.lblTable.Name = "lblTable";
            // 
            // txtDataSource
            // 
            resources.ApplyResources(this.txtDataSource, "txtDataSource");
            this.txtDataSource.Name = "txtDataSource";
            // 
            // cmbTables
            // 
            this.cmbTables.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbTables.FormattingEnabled = true;
            resources.ApplyResources(this.cmbTables, "cmbTables");
            this.cmbTables.Name = "cmbTables";
            // 
            // btnSelectDataSource
            // 
            appearance1.Image = global::SymeLor.GeoMarketing.QuickStart.Properties.Resources.FileOpen;
            resources.ApplyResources(appearance1.FontData, "appearance1.FontData");
            resources.ApplyResources(appearance1, "appearance1");
            appearance1.ForceApplyResources = "FontData|";
            this.btnSelectDataSource.Appearance = appearance1;
            this.btnSelectDataSource.ButtonStyle = Infragistics.Win.UIElementButtonStyle.WindowsVistaButton;
            resources.ApplyResources(this.btnSelectDataSource, "btnSelectDataSource");
            this.btnSelectDataSource.Name = "btnSelectDataSource";
            this.btnSelectDataSource.PopupItemKey = "popupMenuOpenDataSource";
            this.btnSelectDataSource.PopupItemProvider = this.ultraToolbarsManager1;
            this.btnSelectDataSource.UseOsThemes = Infragistics.Win.DefaultableBoolean.False;
            // 
            // ultraToolbarsManager1
            // 
            this.ultraToolbarsManager1.DesignerFlags = 1;
            this.ultraToolbarsManager1.DockWithinContainer = this;
            this.ultraToolbarsManager1.ShowFullMenusDelay = 500;
            resources.ApplyResources(popupMenuTool1.SharedPropsInternal, "popupMenuTool1.SharedPropsInternal");
            popupMenuTool1.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            buttonTool3,
            buttonTool4});
            popupMenuTool1.ForceApplyResources = "SharedPropsInternal";
            resources.ApplyResources(buttonTool1.SharedPropsInternal, "buttonTool1.SharedPropsInternal");
            buttonTool1.ForceApplyResources = "SharedPropsInternal";
            resources.ApplyResources(buttonTool2.SharedPropsInternal, "buttonTool2.SharedPropsInternal");
            buttonTool2.ForceApplyResources = "SharedPropsInternal";
            this.ultraToolbarsManager1.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            popupMenuTool1,
            buttonTool1,
            buttonTool2});
            // 
            // _DataSourceSelector_Toolbars_Dock_Area_Left
            // 
            this._DataSourceSelector_Toolbars_Dock_Area_Left.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._DataSourceSelector_Toolbars_Dock_Area_Left.BackColor = System.Drawing.SystemColors.Control;
            this._DataSourceSelector_Toolbars_Dock_Area_Left.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Left;
            this._DataSourceSelector_Toolbars_Dock_Area_Left.ForeColor = System.Drawing.SystemColors.ControlText;
            resources.ApplyResources(this._DataSourceSelector_Toolbars_Dock_Area_Left, "_DataSourceSelector_Toolbars_Dock_Area_Left");
            this._DataSourceSelector_Toolbars_Dock_Area_Left.Name = "_DataSourceSelector_Toolbars_Dock_Area_Left";
            this._DataSourceSelector_Toolbars_Dock_Area_Left.ToolbarsManager = this.ultraToolbarsManager1;
            // 
            // _DataSourceSelector_Toolbars_Dock_Area_Right
            // 
            this._DataSourceSelector_Toolbars_Dock_Area_Right.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._DataSourceSelector_Toolbars_Dock_Area_Right.BackColor = System.Drawing.SystemColors.Control;
            this._DataSourceSelector_Toolbars_Dock_Area_Right.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Right;
            this._DataSourceSelector_Toolbars_Dock_Area_Right.ForeColor = System.Drawing.SystemColors.ControlText;
            resources.ApplyResources(this._DataSourceSelector_Toolbars_Dock_Area_Right, "_DataSourceSelector_Toolbars_Dock_Area_Right");
            this._DataSourceSelector_Toolbars_Dock_Area_Right.Name = "_DataSourceSelector_Toolbars_Dock_Area_Right";
            this._DataSourceSelector_Toolbars_Dock_Area_Right.ToolbarsManager = this.ultraToolbarsManager1;
            // 
            // _DataSourceSelector_Toolbars_Dock_Area_Top
            // 
            this._DataSourceSelector_Toolbars_Dock_Area_Top.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._DataSourceSelector_Toolbars_Dock_Area_Top.BackColor = System.Drawing.SystemColors.Control;
            this._DataSourceSelector_Toolbars_Dock_Area_Top.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Top;
            this._DataSourceSelector_Toolbars_Dock_Area_Top.ForeColor = System.Drawing.SystemColors.ControlText;
            resources.ApplyResources(this._DataSourceSelector_Toolbars_Dock_Area_Top, "_DataSourceSelector_Toolbars_Dock_Area_Top");
            this._DataSourceSelector_Toolbars_Dock_Area_Top.Name = "_DataSourceSelector_Toolbars_Dock_Area_Top";
            this._DataSourceSelector_Toolbars_Dock_Area_Top.ToolbarsManager = this.ultraToolbarsManager1;
            // 
            // _DataSourceSelector_Toolbars_Dock_Area_Bottom
            // 
            this._DataSourceSelector_Toolbars_Dock_Area_Bottom.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._DataSourceSelector_Toolbars_Dock_Area_Bottom.BackColor = System.Drawing.SystemColors.Control;
            this._DataSourceSelector_Toolbars_Dock_Area_Bottom.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Bottom;
            this._DataSourceSelector_Toolbars_Dock_Area_Bottom.ForeColor = System.Drawing.SystemColors.ControlText;
            resources.ApplyResources(this._DataSourceSelector_Toolbars_Dock_Area_Bottom, "_DataSourceSelector_Toolbars_Dock_Area_Bottom");
            this._DataSourceSelector_Toolbars_Dock_Area_Bottom.Name = "_DataSourceSelector_Toolbars_Dock_Area_Bottom";
            this._DataSourceSelector_Toolbars_Dock_Area_Bottom.ToolbarsManager = this.ultraToolbarsManager1;
            // 
            // btnPreview
            // 
            appearance2.Image = global::SymeLor.GeoMarketing.QuickStart.Properties.Resources.DataPreview;
            resources.ApplyResources(appearance2.FontData, "appearance2.FontData");
            resources.ApplyResources(appearance2, "appearance2");
            appearance2.ForceApplyResources = "FontData|";
            this.btnPreview.Appearance = appearance2;
            this.btnPreview.ButtonStyle = Infragistics.Win.UIElementButtonStyle.WindowsVistaButton;
            resources.ApplyResources(this.btnPreview, "btnPreview");
            this.btnPreview.Name = "btnPreview";
            this.btnPreview.UseOsThemes = Infragistics.Win.DefaultableBoolean.False;
            // 
            // cmbEncodings
            // 
            this.cmbEncodings.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbEncodings.FormattingEnabled = true;
            resources.ApplyResources(this.cmbEncodings, "cmbEncodings");
            this.cmbEncodings.Name = "cmbEncodings";
            // 
            // DataSourceSelector
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.cmbEncodings);
            this.Controls.Add(this.btnPreview);
            this.Controls.Add(this.btnSelectDataSource);
            this.Controls.Add(this.cmbTables);
            this.Controls.Add(this.txtDataSource);
            this.Controls.Add(this.lblTable);
            this.Controls.Add(this.lblEncoding);
            this.Controls.Add(this.label1);
            this.Controls.Add(this._DataSourceSelector_Toolbars_Dock_Area_Left);
            this.Controls.Add(this._DataSourceSelector_Toolbars_Dock_Area_Right);
            this.Controls.Add(this._DataSourceSelector_Toolbars_Dock_Area_Top);
            this.Controls.Add(this._DataSourceSelector_Toolbars_Dock_Area_Bottom);
            this.Name = "DataSourceSelector";
            ((System.ComponentModel.ISupportInitialize)(this.ultraToolbarsManager1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblEncoding;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lblTable;
        private System.Windows.Forms.TextBox txtDataSource;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsManager ultraToolbarsManager1;
        private System.Windows.Forms.ComboBox cmbEncodings;
        private System.Windows.Forms.ComboBox cmbTables;
        private Infragistics.Win.Misc.UltraDropDownButton btnSelectDataSource;
        private Infragistics.Win.Misc.UltraButton btnPreview;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _DataSourceSelector_Toolbars_Dock_Area_Left;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _DataSourceSelector_Toolbars_Dock_Area_Right;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _DataSourceSelector_Toolbars_Dock_Area_Top;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _DataSourceSelector_Toolbars_Dock_Area_Bottom;
        private System.Windows.Forms.ToolTip toolTip1;
    }
}
