namespace SymeLor.GeoMarketing.Gui.ReportPresenter
{
	partial class LayoutsEditorControl : System.Windows.Forms.UserControl
	{
		/// <summary> 
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel pnlFill;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsManager ultraToolbarsManager1;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _LayoutsEditorControl_Toolbars_Dock_Area_Left;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _LayoutsEditorControl_Toolbars_Dock_Area_Right;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _LayoutsEditorControl_Toolbars_Dock_Area_Top;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _LayoutsEditorControl_Toolbars_Dock_Area_Bottom;

        /// <summary> 
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LayoutsEditorControl));
            Infragistics.Win.UltraWinToolbars.UltraToolbar ultraToolbar1 = new Infragistics.Win.UltraWinToolbars.UltraToolbar("UltraToolbar1");
            Infragistics.Win.UltraWinToolbars.ComboBoxTool comboBoxToolMapSelector = new Infragistics.Win.UltraWinToolbars.ComboBoxTool("MapSelector");
            Infragistics.Win.UltraWinToolbars.ComboBoxTool comboBoxTool4 = new Infragistics.Win.UltraWinToolbars.ComboBoxTool("MapSelector");
            Infragistics.Win.ValueList valueList2 = new Infragistics.Win.ValueList(0);
            this.pnlFill = new System.Windows.Forms.Panel();
            this.ultraToolbarsManager1 = new Infragistics.Win.UltraWinToolbars.UltraToolbarsManager(this.components);
            this._LayoutsEditorControl_Toolbars_Dock_Area_Left = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this._LayoutsEditorControl_Toolbars_Dock_Area_Right = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this._LayoutsEditorControl_Toolbars_Dock_Area_Top = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this._LayoutsEditorControl_Toolbars_Dock_Area_Bottom = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            ((System.ComponentModel.ISupportInitialize)(this.ultraToolbarsManager1)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlFill
            // 
            this.pnlFill.Cursor = System.Windows.Forms.Cursors.Default;
            resources.ApplyResources(this.pnlFill, "pnlFill");
            this.pnlFill.Name = "pnlFill";
            // 
            // ultraToolbarsManager1
            // 
            this.ultraToolbarsManager1.DesignerFlags = 1;
            this.ultraToolbarsManager1.DockWithinContainer = this;
            this.ultraToolbarsManager1.ShowFullMenusDelay = 500;
            this.ultraToolbarsManager1.Style = Infragistics.Win.UltraWinToolbars.ToolbarStyle.Office2010;
            ultraToolbar1.DockedColumn = 0;
            ultraToolbar1.DockedRow = 0;
            ultraToolbar1.NonInheritedTools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            comboBoxToolMapSelector});
            ultraToolbar1.Settings.AllowCustomize = Infragistics.Win.DefaultableBoolean.False;
            ultraToolbar1.Settings.AllowFloating = Infragistics.Win.DefaultableBoolean.False;
            ultraToolbar1.Settings.GrabHandleStyle = Infragistics.Win.UltraWinToolbars.GrabHandleStyle.None;
            resources.ApplyResources(ultraToolbar1, "ultraToolbar1");
            this.ultraToolbarsManager1.Toolbars.AddRange(new Infragistics.Win.UltraWinToolbars.UltraToolbar[] {
            ultraToolbar1});
            resources.ApplyResources(comboBoxTool4.SharedPropsInternal, "comboBoxTool4.SharedPropsInternal");
            comboBoxTool4.ValueList = valueList2;
            comboBoxTool4.ForceApplyResources = "SharedPropsInternal";
            this.ultraToolbarsManager1.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            comboBoxTool4});
            // 
            // _LayoutsEditorControl_Toolbars_Dock_Area_Left
            // 
            this._LayoutsEditorControl_Toolbars_Dock_Area_Left.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._LayoutsEditorControl_Toolbars_Dock_Area_Left.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(223)))), ((int)(((byte)(233)))), ((int)(((byte)(245)))));
            this._LayoutsEditorControl_Toolbars_Dock_Area_Left.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Left;
            this._LayoutsEditorControl_Toolbars_Dock_Area_Left.ForeColor = System.Drawing.SystemColors.ControlText;
            resources.ApplyResources(this._LayoutsEditorControl_Toolbars_Dock_Area_Left, "_LayoutsEditorControl_Toolbars_Dock_Area_Left");
            this._LayoutsEditorControl_Toolbars_Dock_Area_Left.Name = "_LayoutsEditorControl_Toolbars_Dock_Area_Left";
            this._LayoutsEditorControl_Toolbars_Dock_Area_Left.ToolbarsManager = this.ultraToolbarsManager1;
            // 
            // _LayoutsEditorControl_Toolbars_Dock_Area_Right
            // 
            this._LayoutsEditorControl_Toolbars_Dock_Area_Right.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._LayoutsEditorControl_Toolbars_Dock_Area_Right.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(223)))), ((int)(((byte)(233)))), ((int)(((byte)(245)))));
            this._LayoutsEditorControl_Toolbars_Dock_Area_Right.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Right;
            this._LayoutsEditorControl_Toolbars_Dock_Area_Right.ForeColor = System.Drawing.SystemColors.ControlText;
            resources.ApplyResources(this._LayoutsEditorControl_Toolbars_Dock_Area_Right, "_LayoutsEditorControl_Toolbars_Dock_Area_Right");
            this._LayoutsEditorControl_Toolbars_Dock_Area_Right.Name = "_LayoutsEditorControl_Toolbars_Dock_Area_Right";
            this._LayoutsEditorControl_Toolbars_Dock_Area_Right.ToolbarsManager = this.ultraToolbarsManager1;
            // 
            // _LayoutsEditorControl_Toolbars_Dock_Area_Top
            // 
            this._LayoutsEditorControl_Toolbars_Dock_Area_Top.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._LayoutsEditorControl_Toolbars_Dock_Area_Top.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(223)))), ((int)(((byte)(233)))), ((int)(((byte)(245)))));
            this._LayoutsEditorControl_Toolbars_Dock_Area_Top.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Top;
            this._LayoutsEditorControl_Toolbars_Dock_Area_Top.ForeColor = System.Drawing.SystemColors.ControlText;
            resources.ApplyResources(this._LayoutsEditorControl_Toolbars_Dock_Area_Top, "_LayoutsEditorControl_Toolbars_Dock_Area_Top");
            this._LayoutsEditorControl_Toolbars_Dock_Area_Top.Name = "_LayoutsEditorControl_Toolbars_Dock_Area_Top";
            this._LayoutsEditorControl_Toolbars_Dock_Area_Top.ToolbarsManager = this.ultraToolbarsManager1;
            // 
            // _LayoutsEditorControl_Toolbars_Dock_Area_Bottom
            // 
            this._LayoutsEditorControl_Toolbars_Dock_Area_Bottom.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._LayoutsEditorControl_Toolbars_Dock_Area_Bottom.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(223)))), ((int)(((byte)(233)))), ((int)(((byte)(245)))));
            this._LayoutsEditorControl_Toolbars_Dock_Area_Bottom.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Bottom;
            this._LayoutsEditorControl_Toolbars_Dock_Area_Bottom.ForeColor = System.Drawing.SystemColors.ControlText;
            resources.ApplyResources(this._LayoutsEditorControl_Toolbars_Dock_Area_Bottom, "_LayoutsEditorControl_Toolbars_Dock_Area_Bottom");
            this._LayoutsEditorControl_Toolbars_Dock_Area_Bottom.Name = "_LayoutsEditorControl_Toolbars_Dock_Area_Bottom";
            this._LayoutsEditorControl_Toolbars_Dock_Area_Bottom.ToolbarsManager = this.ultraToolbarsManager1;
            // 
            // LayoutsEditorControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.pnlFill);
            this.Controls.Add(this._LayoutsEditorControl_Toolbars_Dock_Area_Left);
            this.Controls.Add(this._LayoutsEditorControl_Toolbars_Dock_Area_Right);
            this.Controls.Add(this._LayoutsEditorControl_Toolbars_Dock_Area_Top);
            this.Controls.Add(this._LayoutsEditorControl_Toolbars_Dock_Area_Bottom);
            this.Name = "LayoutsEditorControl";
            ((System.ComponentModel.ISupportInitialize)(this.ultraToolbarsManager1)).EndInit();
            this.ResumeLayout(false);

		}

	}
}
