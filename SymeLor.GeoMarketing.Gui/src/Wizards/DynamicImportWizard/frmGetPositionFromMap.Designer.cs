namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard
{
    partial class frmGetPositionFromMap
    {
        private System.ComponentModel.IContainer components;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmGetPositionFromMap));
            Infragistics.Win.UltraWinToolbars.UltraToolbar ultraToolbar1 = new Infragistics.Win.UltraWinToolbars.UltraToolbar("UltraToolbar1");
            Infragistics.Win.UltraWinToolbars.TextBoxTool textBoxTool1 = new Infragistics.Win.UltraWinToolbars.TextBoxTool("Goto");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool1 = new Infragistics.Win.UltraWinToolbars.ButtonTool("GotoButton");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool8 = new Infragistics.Win.UltraWinToolbars.ButtonTool("Select");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool9 = new Infragistics.Win.UltraWinToolbars.ButtonTool("Pan");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool10 = new Infragistics.Win.UltraWinToolbars.ButtonTool("ZoomIn");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool11 = new Infragistics.Win.UltraWinToolbars.ButtonTool("ZoomOut");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool12 = new Infragistics.Win.UltraWinToolbars.ButtonTool("FitInAll");
            Infragistics.Win.UltraWinToolbars.TextBoxTool textBoxTool2 = new Infragistics.Win.UltraWinToolbars.TextBoxTool("Goto");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool3 = new Infragistics.Win.UltraWinToolbars.ButtonTool("GotoButton");
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool4 = new Infragistics.Win.UltraWinToolbars.ButtonTool("ZoomIn");
            Infragistics.Win.Appearance appearance3 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool2 = new Infragistics.Win.UltraWinToolbars.ButtonTool("ZoomOut");
            Infragistics.Win.Appearance appearance4 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool5 = new Infragistics.Win.UltraWinToolbars.ButtonTool("FitInAll");
            Infragistics.Win.Appearance appearance5 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool6 = new Infragistics.Win.UltraWinToolbars.ButtonTool("FitInSelected");
            Infragistics.Win.Appearance appearance6 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool7 = new Infragistics.Win.UltraWinToolbars.ButtonTool("FitInLayer");
            Infragistics.Win.Appearance appearance7 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.PopupMenuTool popupMenuTool1 = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("FitIn");
            Infragistics.Win.Appearance appearance8 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool13 = new Infragistics.Win.UltraWinToolbars.ButtonTool("Select");
            Infragistics.Win.Appearance appearance9 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool14 = new Infragistics.Win.UltraWinToolbars.ButtonTool("Pan");
            Infragistics.Win.Appearance appearance10 = new Infragistics.Win.Appearance();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.ultraToolbarsManager1 = new Infragistics.Win.UltraWinToolbars.UltraToolbarsManager(this.components);
            this.DefaultModalFormBase_Fill_Panel = new System.Windows.Forms.Panel();
            this.layoutControl1 = new SymeLor.GeoMarketing.RegioControls.LayoutControl();
            this._DefaultModalFormBase_Toolbars_Dock_Area_Left = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this._DefaultModalFormBase_Toolbars_Dock_Area_Right = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this._DefaultModalFormBase_Toolbars_Dock_Area_Top = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this._DefaultModalFormBase_Toolbars_Dock_Area_Bottom = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            ((System.ComponentModel.ISupportInitialize)(this.ultraToolbarsManager1)).BeginInit();
            this.DefaultModalFormBase_Fill_Panel.SuspendLayout();
            this.SuspendLayout();
            // 
            // textBox1
            // 
            resources.ApplyResources(this.textBox1, "textBox1");
            this.textBox1.BackColor = System.Drawing.Color.White;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.TextChanged += new System.EventHandler(this.textBox1_TextChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            // 
            // btnOk
            // 
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Name = "btnOk";
            // 
            // ultraToolbarsManager1
            // 
            this.ultraToolbarsManager1.DesignerFlags = 1;
            this.ultraToolbarsManager1.DockWithinContainer = this;
            this.ultraToolbarsManager1.DockWithinContainerBaseType = typeof(SymeLor.GeoMarketing.Shared.DefaultModalFormBase);
            this.ultraToolbarsManager1.LockToolbars = true;
            this.ultraToolbarsManager1.ShowFullMenusDelay = 500;
            this.ultraToolbarsManager1.ShowQuickCustomizeButton = false;
            this.ultraToolbarsManager1.ShowShortcutsInToolTips = true;
            ultraToolbar1.DockedColumn = 0;
            ultraToolbar1.DockedRow = 0;
            textBoxTool1.InstanceProps.Width = 223;
            ultraToolbar1.NonInheritedTools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            textBoxTool1,
            buttonTool1,
            buttonTool8,
            buttonTool9,
            buttonTool10,
            buttonTool11,
            buttonTool12});
            resources.ApplyResources(ultraToolbar1, "ultraToolbar1");
            this.ultraToolbarsManager1.Toolbars.AddRange(new Infragistics.Win.UltraWinToolbars.UltraToolbar[] {
            ultraToolbar1});
            resources.ApplyResources(textBoxTool2.SharedPropsInternal, "textBoxTool2.SharedPropsInternal");
            textBoxTool2.ForceApplyResources = "SharedPropsInternal";
            appearance1.Image = resources.GetObject("appearance1.Image");
            buttonTool3.SharedPropsInternal.AppearancesLarge.Appearance = appearance1;
            appearance2.Image = IconResources.magnifying_glass_16;
            buttonTool3.SharedPropsInternal.AppearancesSmall.Appearance = appearance2;
            resources.ApplyResources(buttonTool3.SharedPropsInternal, "buttonTool3.SharedPropsInternal");
            buttonTool3.ForceApplyResources = "SharedPropsInternal";
            appearance3.Image = IconResources.zoom_in_16;
            buttonTool4.SharedPropsInternal.AppearancesSmall.Appearance = appearance3;
            resources.ApplyResources(buttonTool4.SharedPropsInternal, "buttonTool4.SharedPropsInternal");
            buttonTool4.ForceApplyResources = "SharedPropsInternal";
            appearance4.Image = IconResources.zoom_out_16;
            buttonTool2.SharedPropsInternal.AppearancesSmall.Appearance = appearance4;
            resources.ApplyResources(buttonTool2.SharedPropsInternal, "buttonTool2.SharedPropsInternal");
            buttonTool2.ForceApplyResources = "SharedPropsInternal";
            appearance5.Image = IconResources.fit_in_16;
            buttonTool5.SharedPropsInternal.AppearancesSmall.Appearance = appearance5;
            resources.ApplyResources(buttonTool5.SharedPropsInternal, "buttonTool5.SharedPropsInternal");
            buttonTool5.ForceApplyResources = "SharedPropsInternal";
            appearance6.Image = IconResources.fit_in_selected_16;
            buttonTool6.SharedPropsInternal.AppearancesSmall.Appearance = appearance6;
            resources.ApplyResources(buttonTool6.SharedPropsInternal, "buttonTool6.SharedPropsInternal");
            buttonTool6.ForceApplyResources = "SharedPropsInternal";
            appearance7.Image = IconResources.fit_in_worklayer_16;
            buttonTool7.SharedPropsInternal.AppearancesSmall.Appearance = appearance7;
            resources.ApplyResources(buttonTool7.SharedPropsInternal, "buttonTool7.SharedPropsInternal");
            buttonTool7.ForceApplyResources = "SharedPropsInternal";
            appearance8.Image = IconResources.fit_in_16;
            popupMenuTool1.SharedPropsInternal.AppearancesSmall.Appearance = appearance8;
            resources.ApplyResources(popupMenuTool1.SharedPropsInternal, "popupMenuTool1.SharedPropsInternal");
            popupMenuTool1.SharedPropsInternal.DisplayStyle = Infragistics.Win.UltraWinToolbars.ToolDisplayStyle.ImageAndText;
            popupMenuTool1.ForceApplyResources = "SharedPropsInternal";
            appearance9.Image = IconResources.mouse_pointer_16;
            buttonTool13.SharedPropsInternal.AppearancesSmall.Appearance = appearance9;
            resources.ApplyResources(buttonTool13.SharedPropsInternal, "buttonTool13.SharedPropsInternal");
            buttonTool13.ForceApplyResources = "SharedPropsInternal";
            appearance10.Image = IconResources.hand_stop2_16;
            buttonTool14.SharedPropsInternal.AppearancesSmall.Appearance = appearance10;
            resources.ApplyResources(buttonTool14.SharedPropsInternal, "buttonTool14.SharedPropsInternal");
            buttonTool14.ForceApplyResources = "SharedPropsInternal";
            this.ultraToolbarsManager1.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            textBoxTool2,
            buttonTool3,
            buttonTool4,
            buttonTool2,
            buttonTool5,
            buttonTool6,
            buttonTool7,
            popupMenuTool1,
            buttonTool13,
            buttonTool14});
            this.ultraToolbarsManager1.AfterToolDeactivate += new Infragistics.Win.UltraWinToolbars.ToolEventHandler(this.ultraToolbarsManager1_AfterToolDeactivate);
            this.ultraToolbarsManager1.BeforeToolActivate += new Infragistics.Win.UltraWinToolbars.CancelableToolEventHandler(this.ultraToolbarsManager1_BeforeToolActivate);
            this.ultraToolbarsManager1.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(this.ultraToolbarsManager1_ToolClick);
            this.ultraToolbarsManager1.ToolKeyDown += new Infragistics.Win.UltraWinToolbars.ToolKeyEventHandler(this.ultraToolbarsManager1_ToolKeyDown);
            // 
            // DefaultModalFormBase_Fill_Panel
            // 
            this.DefaultModalFormBase_Fill_Panel.Controls.Add(this.layoutControl1);
            this.DefaultModalFormBase_Fill_Panel.Controls.Add(this.btnCancel);
            this.DefaultModalFormBase_Fill_Panel.Controls.Add(this.btnOk);
            this.DefaultModalFormBase_Fill_Panel.Controls.Add(this.label1);
            this.DefaultModalFormBase_Fill_Panel.Controls.Add(this.textBox1);
            this.DefaultModalFormBase_Fill_Panel.Cursor = System.Windows.Forms.Cursors.Default;
            resources.ApplyResources(this.DefaultModalFormBase_Fill_Panel, "DefaultModalFormBase_Fill_Panel");
            this.DefaultModalFormBase_Fill_Panel.Name = "DefaultModalFormBase_Fill_Panel";
            // 
            // layoutControl1
            // 
            this.layoutControl1.ActiveMap = null;
            resources.ApplyResources(this.layoutControl1, "layoutControl1");
            this.layoutControl1.AutoCalcSize = true;
            this.layoutControl1.AutoText = null;
            this.layoutControl1.BackColor = System.Drawing.SystemColors.AppWorkspace;
            this.layoutControl1.CheckIsHiddenByMaximizedMdiChild = false;
            this.layoutControl1.ClickType = SymeLor.GeoMarketing.Api.LayoutClickType.Select;
            this.layoutControl1.CollectRefreshRects = false;
            this.layoutControl1.ContextMenuLocked = true;
            this.layoutControl1.DoubleClickMaximizeMapAllowed = false;
            this.layoutControl1.DrawControlBorderAndShadow = false;
            this.layoutControl1.GuiContext = null;
            this.layoutControl1.InitialLayoutPosition = new System.Drawing.Point(0, 0);
            this.layoutControl1.InitialZoom = 100F;
            this.layoutControl1.InitialZoomType = SymeLor.GeoMarketing.Api.LayoutZoomType.Custom;
            this.layoutControl1.LayoutPosition = new System.Drawing.Point(27, 16);
            this.layoutControl1.Name = "layoutControl1";
            this.layoutControl1.RefreshEnabled = true;
            this.layoutControl1.RenderAsync = true;
            this.layoutControl1.ShowMasterPage = false;
            this.layoutControl1.SizeChangedHandlerEnabled = true;
            this.layoutControl1.TooltipsEnabled = true;
            this.layoutControl1.VisibleContextMenuToolKeys = null;
            this.layoutControl1.Zoom = 100F;
            this.layoutControl1.ZoomType = SymeLor.GeoMarketing.Api.LayoutZoomType.Custom;
            this.layoutControl1.MouseDown += new SymeLor.GeoMarketing.RegioControls.LayoutControl.MouseHandler(this.layoutControl1_MouseDown);
            // 
            // _DefaultModalFormBase_Toolbars_Dock_Area_Left
            // 
            this._DefaultModalFormBase_Toolbars_Dock_Area_Left.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._DefaultModalFormBase_Toolbars_Dock_Area_Left.BackColor = System.Drawing.SystemColors.Control;
            this._DefaultModalFormBase_Toolbars_Dock_Area_Left.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Left;
            this._DefaultModalFormBase_Toolbars_Dock_Area_Left.ForeColor = System.Drawing.SystemColors.ControlText;
            resources.ApplyResources(this._DefaultModalFormBase_Toolbars_Dock_Area_Left, "_DefaultModalFormBase_Toolbars_Dock_Area_Left");
            this._DefaultModalFormBase_Toolbars_Dock_Area_Left.Name = "_DefaultModalFormBase_Toolbars_Dock_Area_Left";
            this._DefaultModalFormBase_Toolbars_Dock_Area_Left.ToolbarsManager = this.ultraToolbarsManager1;
            // 
            // _DefaultModalFormBase_Toolbars_Dock_Area_Right
            // 
            this._DefaultModalFormBase_Toolbars_Dock_Area_Right.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._DefaultModalFormBase_Toolbars_Dock_Area_Right.BackColor = System.Drawing.SystemColors.Control;
            this._DefaultModalFormBase_Toolbars_Dock_Area_Right.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Right;
            this._DefaultModalFormBase_Toolbars_Dock_Area_Right.ForeColor = System.Drawing.SystemColors.ControlText;
            resources.ApplyResources(this._DefaultModalFormBase_Toolbars_Dock_Area_Right, "_DefaultModalFormBase_Toolbars_Dock_Area_Right");
            this._DefaultModalFormBase_Toolbars_Dock_Area_Right.Name = "_DefaultModalFormBase_Toolbars_Dock_Area_Right";
            this._DefaultModalFormBase_Toolbars_Dock_Area_Right.ToolbarsManager = this.ultraToolbarsManager1;
            // 
            // _DefaultModalFormBase_Toolbars_Dock_Area_Top
            // 
            this._DefaultModalFormBase_Toolbars_Dock_Area_Top.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._DefaultModalFormBase_Toolbars_Dock_Area_Top.BackColor = System.Drawing.SystemColors.Control;
            this._DefaultModalFormBase_Toolbars_Dock_Area_Top.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Top;
            this._DefaultModalFormBase_Toolbars_Dock_Area_Top.ForeColor = System.Drawing.SystemColors.ControlText;
            resources.ApplyResources(this._DefaultModalFormBase_Toolbars_Dock_Area_Top, "_DefaultModalFormBase_Toolbars_Dock_Area_Top");
            this._DefaultModalFormBase_Toolbars_Dock_Area_Top.Name = "_DefaultModalFormBase_Toolbars_Dock_Area_Top";
            this._DefaultModalFormBase_Toolbars_Dock_Area_Top.ToolbarsManager = this.ultraToolbarsManager1;
            // 
            // _DefaultModalFormBase_Toolbars_Dock_Area_Bottom
            // 
            this._DefaultModalFormBase_Toolbars_Dock_Area_Bottom.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._DefaultModalFormBase_Toolbars_Dock_Area_Bottom.BackColor = System.Drawing.SystemColors.Control;
            this._DefaultModalFormBase_Toolbars_Dock_Area_Bottom.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Bottom;
            this._DefaultModalFormBase_Toolbars_Dock_Area_Bottom.ForeColor = System.Drawing.SystemColors.ControlText;
            resources.ApplyResources(this._DefaultModalFormBase_Toolbars_Dock_Area_Bottom, "_DefaultModalFormBase_Toolbars_Dock_Area_Bottom");
            this._DefaultModalFormBase_Toolbars_Dock_Area_Bottom.Name = "_DefaultModalFormBase_Toolbars_Dock_Area_Bottom";
            this._DefaultModalFormBase_Toolbars_Dock_Area_Bottom.ToolbarsManager = this.ultraToolbarsManager1;
            // 
            // frmGetPositionFromMap
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.DefaultModalFormBase_Fill_Panel);
            this.Controls.Add(this._DefaultModalFormBase_Toolbars_Dock_Area_Left);
            this.Controls.Add(this._DefaultModalFormBase_Toolbars_Dock_Area_Right);
            this.Controls.Add(this._DefaultModalFormBase_Toolbars_Dock_Area_Bottom);
            this.Controls.Add(this._DefaultModalFormBase_Toolbars_Dock_Area_Top);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
            this.KeyPreview = true;
            this.Name = "frmGetPositionFromMap";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmGetPositionFromMap_KeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.ultraToolbarsManager1)).EndInit();
            this.DefaultModalFormBase_Fill_Panel.ResumeLayout(false);
            this.DefaultModalFormBase_Fill_Panel.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOk;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsManager ultraToolbarsManager1;
        private System.Windows.Forms.Panel DefaultModalFormBase_Fill_Panel;
        private SymeLor.GeoMarketing.RegioControls.LayoutControl layoutControl1;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _DefaultModalFormBase_Toolbars_Dock_Area_Left;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _DefaultModalFormBase_Toolbars_Dock_Area_Right;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _DefaultModalFormBase_Toolbars_Dock_Area_Top;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _DefaultModalFormBase_Toolbars_Dock_Area_Bottom;
    }
}
