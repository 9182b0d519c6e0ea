namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls
{
    partial class LabelControlToolbar
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            Infragistics.Win.UltraWinToolbars.UltraToolbar ultraToolbar1 = new Infragistics.Win.UltraWinToolbars.UltraToolbar("UltraToolbar1");
            Infragistics.Win.UltraWinToolbars.PopupMenuTool popupMenuTool1 = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("ObjectAlign");
            Infragistics.Win.UltraWinToolbars.PopupMenuTool popupMenuTool2 = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("ColumnAlign");
            Infragistics.Win.UltraWinToolbars.PopupMenuTool popupMenuTool3 = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("OverlapControlled_LayerOrGlobal");
            Infragistics.Win.UltraWinToolbars.StateButtonTool stateButtonTool1 = new Infragistics.Win.UltraWinToolbars.StateButtonTool("FontSizeConstant", "");
            Infragistics.Win.UltraWinToolbars.StateButtonTool stateButtonTool2 = new Infragistics.Win.UltraWinToolbars.StateButtonTool("LabelsOnTop", "");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool1 = new Infragistics.Win.UltraWinToolbars.ButtonTool("Settings");
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.PopupMenuTool popupMenuTool4 = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("ObjectAlign");
            Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool2 = new Infragistics.Win.UltraWinToolbars.ButtonTool("ObjectAlignCenter");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool3 = new Infragistics.Win.UltraWinToolbars.ButtonTool("ObjectAlignLeftTop");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool4 = new Infragistics.Win.UltraWinToolbars.ButtonTool("ObjectAlignLeft");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool5 = new Infragistics.Win.UltraWinToolbars.ButtonTool("ObjectAlignLeftBottom");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool6 = new Infragistics.Win.UltraWinToolbars.ButtonTool("ObjectAlignRightTop");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool7 = new Infragistics.Win.UltraWinToolbars.ButtonTool("ObjectAlignRight");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool8 = new Infragistics.Win.UltraWinToolbars.ButtonTool("ObjectAlignRightBottom");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool9 = new Infragistics.Win.UltraWinToolbars.ButtonTool("ObjectAlignTop");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool10 = new Infragistics.Win.UltraWinToolbars.ButtonTool("ObjectAlignBottom");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool11 = new Infragistics.Win.UltraWinToolbars.ButtonTool("ObjectAlignFree");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool12 = new Infragistics.Win.UltraWinToolbars.ButtonTool("ObjectAlignFreeLine");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool13 = new Infragistics.Win.UltraWinToolbars.ButtonTool("ObjectAlignOnLine");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool14 = new Infragistics.Win.UltraWinToolbars.ButtonTool("ObjectAlignLeft");
            Infragistics.Win.Appearance appearance3 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool15 = new Infragistics.Win.UltraWinToolbars.ButtonTool("ObjectAlignLeftTop");
            Infragistics.Win.Appearance appearance4 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool16 = new Infragistics.Win.UltraWinToolbars.ButtonTool("ObjectAlignLeftBottom");
            Infragistics.Win.Appearance appearance5 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool17 = new Infragistics.Win.UltraWinToolbars.ButtonTool("ObjectAlignRight");
            Infragistics.Win.Appearance appearance6 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool18 = new Infragistics.Win.UltraWinToolbars.ButtonTool("ObjectAlignRightTop");
            Infragistics.Win.Appearance appearance7 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool19 = new Infragistics.Win.UltraWinToolbars.ButtonTool("ObjectAlignRightBottom");
            Infragistics.Win.Appearance appearance8 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool20 = new Infragistics.Win.UltraWinToolbars.ButtonTool("ObjectAlignTop");
            Infragistics.Win.Appearance appearance9 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool21 = new Infragistics.Win.UltraWinToolbars.ButtonTool("ObjectAlignBottom");
            Infragistics.Win.Appearance appearance10 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool22 = new Infragistics.Win.UltraWinToolbars.ButtonTool("ObjectAlignFree");
            Infragistics.Win.Appearance appearance11 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool23 = new Infragistics.Win.UltraWinToolbars.ButtonTool("ObjectAlignFreeLine");
            Infragistics.Win.Appearance appearance12 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool24 = new Infragistics.Win.UltraWinToolbars.ButtonTool("ObjectAlignOnLine");
            Infragistics.Win.Appearance appearance13 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool25 = new Infragistics.Win.UltraWinToolbars.ButtonTool("ObjectAlignCenter");
            Infragistics.Win.Appearance appearance14 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.PopupMenuTool popupMenuTool5 = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("ColumnAlign");
            Infragistics.Win.Appearance appearance15 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool26 = new Infragistics.Win.UltraWinToolbars.ButtonTool("ColumnAlignLeft");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool27 = new Infragistics.Win.UltraWinToolbars.ButtonTool("ColumnAlignCenter");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool28 = new Infragistics.Win.UltraWinToolbars.ButtonTool("ColumnAlignRight");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool29 = new Infragistics.Win.UltraWinToolbars.ButtonTool("ColumnAlignLeft");
            Infragistics.Win.Appearance appearance16 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool30 = new Infragistics.Win.UltraWinToolbars.ButtonTool("ColumnAlignCenter");
            Infragistics.Win.Appearance appearance17 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool31 = new Infragistics.Win.UltraWinToolbars.ButtonTool("ColumnAlignRight");
            Infragistics.Win.Appearance appearance18 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.PopupMenuTool popupMenuTool6 = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("OverlapControlled_LayerOrGlobal");
            Infragistics.Win.Appearance appearance19 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool32 = new Infragistics.Win.UltraWinToolbars.ButtonTool("OverlapControlled_InLayer");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool33 = new Infragistics.Win.UltraWinToolbars.ButtonTool("OverlapControlled_Global");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool34 = new Infragistics.Win.UltraWinToolbars.ButtonTool("OverlapControlled_InLayer");
            Infragistics.Win.Appearance appearance20 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool35 = new Infragistics.Win.UltraWinToolbars.ButtonTool("OverlapControlled_Global");
            Infragistics.Win.Appearance appearance21 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.StateButtonTool stateButtonTool3 = new Infragistics.Win.UltraWinToolbars.StateButtonTool("FontSizeConstant", "");
            Infragistics.Win.Appearance appearance22 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.StateButtonTool stateButtonTool4 = new Infragistics.Win.UltraWinToolbars.StateButtonTool("LabelsOnTop", "");
            Infragistics.Win.Appearance appearance23 = new Infragistics.Win.Appearance();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LabelControlToolbar));
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool36 = new Infragistics.Win.UltraWinToolbars.ButtonTool("Settings");
            Infragistics.Win.Appearance appearance24 = new Infragistics.Win.Appearance();
            this.LabelControlToolbar_Fill_Panel = new System.Windows.Forms.Panel();
            this._LabelControlToolbar_Toolbars_Dock_Area_Left = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this.ultraToolbarsManager1 = new Infragistics.Win.UltraWinToolbars.UltraToolbarsManager(this.components);
            this._LabelControlToolbar_Toolbars_Dock_Area_Right = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this._LabelControlToolbar_Toolbars_Dock_Area_Top = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this._LabelControlToolbar_Toolbars_Dock_Area_Bottom = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            ((System.ComponentModel.ISupportInitialize)(this.ultraToolbarsManager1)).BeginInit();
            this.SuspendLayout();
            // 
            // LabelControlToolbar_Fill_Panel
            // 
            this.LabelControlToolbar_Fill_Panel.Cursor = System.Windows.Forms.Cursors.Default;
            this.LabelControlToolbar_Fill_Panel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LabelControlToolbar_Fill_Panel.Location = new System.Drawing.Point(0, 0);
            this.LabelControlToolbar_Fill_Panel.Name = "LabelControlToolbar_Fill_Panel";
            this.LabelControlToolbar_Fill_Panel.Size = new System.Drawing.Size(375, 0);
            this.LabelControlToolbar_Fill_Panel.TabIndex = 0;
            // 
            // _LabelControlToolbar_Toolbars_Dock_Area_Left
            // 
            this._LabelControlToolbar_Toolbars_Dock_Area_Left.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._LabelControlToolbar_Toolbars_Dock_Area_Left.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this._LabelControlToolbar_Toolbars_Dock_Area_Left.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Left;
            this._LabelControlToolbar_Toolbars_Dock_Area_Left.ForeColor = System.Drawing.SystemColors.ControlText;
            this._LabelControlToolbar_Toolbars_Dock_Area_Left.Location = new System.Drawing.Point(0, 0);
            this._LabelControlToolbar_Toolbars_Dock_Area_Left.Name = "_LabelControlToolbar_Toolbars_Dock_Area_Left";
            this._LabelControlToolbar_Toolbars_Dock_Area_Left.Size = new System.Drawing.Size(0, 0);
            this._LabelControlToolbar_Toolbars_Dock_Area_Left.ToolbarsManager = this.ultraToolbarsManager1;
            // 
            // ultraToolbarsManager1
            // 
            this.ultraToolbarsManager1.DesignerFlags = 0;
            this.ultraToolbarsManager1.DockWithinContainer = this;
            this.ultraToolbarsManager1.FormDisplayStyle = Infragistics.Win.UltraWinToolbars.FormDisplayStyle.Standard;
            this.ultraToolbarsManager1.LockToolbars = true;
            this.ultraToolbarsManager1.ShowFullMenusDelay = 500;
            this.ultraToolbarsManager1.Style = Infragistics.Win.UltraWinToolbars.ToolbarStyle.Office2013;
            ultraToolbar1.DockedColumn = 0;
            ultraToolbar1.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Bottom;
            ultraToolbar1.DockedRow = 0;
            ultraToolbar1.NonInheritedTools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            popupMenuTool1,
            popupMenuTool2,
            popupMenuTool3,
            stateButtonTool1,
            stateButtonTool2,
            buttonTool1});
            ultraToolbar1.Settings.AllowCustomize = Infragistics.Win.DefaultableBoolean.False;
            ultraToolbar1.Settings.AllowDockBottom = Infragistics.Win.DefaultableBoolean.True;
            ultraToolbar1.Settings.AllowDockLeft = Infragistics.Win.DefaultableBoolean.False;
            ultraToolbar1.Settings.AllowDockRight = Infragistics.Win.DefaultableBoolean.False;
            ultraToolbar1.Settings.AllowDockTop = Infragistics.Win.DefaultableBoolean.False;
            ultraToolbar1.Settings.AllowFloating = Infragistics.Win.DefaultableBoolean.False;
            ultraToolbar1.Settings.AllowHiding = Infragistics.Win.DefaultableBoolean.False;
            appearance1.BackColor = System.Drawing.SystemColors.Control;
            ultraToolbar1.Settings.Appearance = appearance1;
            ultraToolbar1.Settings.FillEntireRow = Infragistics.Win.DefaultableBoolean.True;
            ultraToolbar1.Settings.GrabHandleStyle = Infragistics.Win.UltraWinToolbars.GrabHandleStyle.None;
            ultraToolbar1.Settings.PaddingBottom = 2;
            ultraToolbar1.Settings.PaddingTop = 2;
            ultraToolbar1.ShowInToolbarList = false;
            ultraToolbar1.Text = "UltraToolbar1";
            this.ultraToolbarsManager1.Toolbars.AddRange(new Infragistics.Win.UltraWinToolbars.UltraToolbar[] {
            ultraToolbar1});
            popupMenuTool4.DropDownArrowStyle = Infragistics.Win.UltraWinToolbars.DropDownArrowStyle.Default;
            appearance2.Image = IconResources.label_undefined_16;
            popupMenuTool4.SharedPropsInternal.AppearancesSmall.Appearance = appearance2;
            popupMenuTool4.SharedPropsInternal.Caption = "ObjectAlign";
            popupMenuTool4.SharedPropsInternal.DisplayStyle = Infragistics.Win.UltraWinToolbars.ToolDisplayStyle.ImageOnlyOnToolbars;
            popupMenuTool4.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            buttonTool2,
            buttonTool3,
            buttonTool4,
            buttonTool5,
            buttonTool6,
            buttonTool7,
            buttonTool8,
            buttonTool9,
            buttonTool10,
            buttonTool11,
            buttonTool12,
            buttonTool13});
            appearance3.Image = IconResources.label_left_16;
            buttonTool14.SharedPropsInternal.AppearancesSmall.Appearance = appearance3;
            buttonTool14.SharedPropsInternal.Caption = "ObjectAlignLeft";
            appearance4.Image = IconResources.label_topleft_16;
            buttonTool15.SharedPropsInternal.AppearancesSmall.Appearance = appearance4;
            buttonTool15.SharedPropsInternal.Caption = "ObjectAlignLeftTop";
            appearance5.Image = IconResources.label_bottomleft_16;
            buttonTool16.SharedPropsInternal.AppearancesSmall.Appearance = appearance5;
            buttonTool16.SharedPropsInternal.Caption = "ObjectAlignLeftBottom";
            appearance6.Image = IconResources.label_right_16;
            buttonTool17.SharedPropsInternal.AppearancesSmall.Appearance = appearance6;
            buttonTool17.SharedPropsInternal.Caption = "ObjectAlignRight";
            appearance7.Image = IconResources.label_topright_16;
            buttonTool18.SharedPropsInternal.AppearancesSmall.Appearance = appearance7;
            buttonTool18.SharedPropsInternal.Caption = "ObjectAlignRightTop";
            appearance8.Image = IconResources.label_bottomright_16;
            buttonTool19.SharedPropsInternal.AppearancesSmall.Appearance = appearance8;
            buttonTool19.SharedPropsInternal.Caption = "ObjectAlignRightBottom";
            appearance9.Image = IconResources.label_top_16;
            buttonTool20.SharedPropsInternal.AppearancesSmall.Appearance = appearance9;
            buttonTool20.SharedPropsInternal.Caption = "ObjectAlignTop";
            appearance10.Image = IconResources.label_bottom_16;
            buttonTool21.SharedPropsInternal.AppearancesSmall.Appearance = appearance10;
            buttonTool21.SharedPropsInternal.Caption = "ObjectAlignBottom";
            appearance11.Image = IconResources.label_free_16;
            buttonTool22.SharedPropsInternal.AppearancesSmall.Appearance = appearance11;
            buttonTool22.SharedPropsInternal.Caption = "ObjectAlignFree";
            appearance12.Image = IconResources.label_freeline_16;
            buttonTool23.SharedPropsInternal.AppearancesSmall.Appearance = appearance12;
            buttonTool23.SharedPropsInternal.Caption = "ObjectAlignFreeLine";
            appearance13.Image = IconResources.label_online_16;
            buttonTool24.SharedPropsInternal.AppearancesSmall.Appearance = appearance13;
            buttonTool24.SharedPropsInternal.Caption = "ObjectAlignOnLine";
            appearance14.Image = IconResources.label_center_16;
            buttonTool25.SharedPropsInternal.AppearancesSmall.Appearance = appearance14;
            buttonTool25.SharedPropsInternal.Caption = "ObjectAlignCenter";
            appearance15.Image = IconResources.text_align_unknown_16;
            popupMenuTool5.SharedPropsInternal.AppearancesSmall.Appearance = appearance15;
            popupMenuTool5.SharedPropsInternal.Caption = "ColumnAlign";
            popupMenuTool5.SharedPropsInternal.DisplayStyle = Infragistics.Win.UltraWinToolbars.ToolDisplayStyle.ImageOnlyOnToolbars;
            popupMenuTool5.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            buttonTool26,
            buttonTool27,
            buttonTool28});
            appearance16.Image = IconResources.text_align_left_16;
            buttonTool29.SharedPropsInternal.AppearancesSmall.Appearance = appearance16;
            buttonTool29.SharedPropsInternal.Caption = "ColumnAlignLeft";
            appearance17.Image = IconResources.text_align_center_16;
            buttonTool30.SharedPropsInternal.AppearancesSmall.Appearance = appearance17;
            buttonTool30.SharedPropsInternal.Caption = "ColumnAlignCenter";
            appearance18.Image = IconResources.text_align_right_16;
            buttonTool31.SharedPropsInternal.AppearancesSmall.Appearance = appearance18;
            buttonTool31.SharedPropsInternal.Caption = "ColumnAlignRight";
            appearance19.Image = IconResources.labels_overlaplocal_16;
            popupMenuTool6.SharedPropsInternal.AppearancesSmall.Appearance = appearance19;
            popupMenuTool6.SharedPropsInternal.Caption = "OverlapControlled_LayerOrGlobal";
            popupMenuTool6.SharedPropsInternal.DisplayStyle = Infragistics.Win.UltraWinToolbars.ToolDisplayStyle.ImageOnlyOnToolbars;
            popupMenuTool6.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            buttonTool32,
            buttonTool33});
            appearance20.Image = IconResources.labels_overlaplocal_16;
            buttonTool34.SharedPropsInternal.AppearancesSmall.Appearance = appearance20;
            buttonTool34.SharedPropsInternal.Caption = "OverlapControlled_InLayer";
            appearance21.Image = IconResources.labels_overlapglobal_16;
            buttonTool35.SharedPropsInternal.AppearancesSmall.Appearance = appearance21;
            buttonTool35.SharedPropsInternal.Caption = "OverlapControlled_Global";
            appearance22.Image = IconResources.label_variablesize_16;
            stateButtonTool3.SharedPropsInternal.AppearancesSmall.Appearance = appearance22;
            stateButtonTool3.SharedPropsInternal.Caption = "FontSizeConstant";
            appearance23.Image = resources.GetObject("appearance23.Image");
            stateButtonTool4.SharedPropsInternal.AppearancesSmall.Appearance = appearance23;
            stateButtonTool4.SharedPropsInternal.Caption = "LabelsOnTop";
            appearance24.Image = IconResources.gearwheels_16;
            buttonTool36.SharedPropsInternal.AppearancesSmall.Appearance = appearance24;
            buttonTool36.SharedPropsInternal.Caption = "Settings";
            this.ultraToolbarsManager1.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            popupMenuTool4,
            buttonTool14,
            buttonTool15,
            buttonTool16,
            buttonTool17,
            buttonTool18,
            buttonTool19,
            buttonTool20,
            buttonTool21,
            buttonTool22,
            buttonTool23,
            buttonTool24,
            buttonTool25,
            popupMenuTool5,
            buttonTool29,
            buttonTool30,
            buttonTool31,
            popupMenuTool6,
            buttonTool34,
            buttonTool35,
            stateButtonTool3,
            stateButtonTool4,
            buttonTool36});
            // 
            // _LabelControlToolbar_Toolbars_Dock_Area_Right
            // 
            this._LabelControlToolbar_Toolbars_Dock_Area_Right.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._LabelControlToolbar_Toolbars_Dock_Area_Right.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this._LabelControlToolbar_Toolbars_Dock_Area_Right.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Right;
            this._LabelControlToolbar_Toolbars_Dock_Area_Right.ForeColor = System.Drawing.SystemColors.ControlText;
            this._LabelControlToolbar_Toolbars_Dock_Area_Right.Location = new System.Drawing.Point(375, 0);
            this._LabelControlToolbar_Toolbars_Dock_Area_Right.Name = "_LabelControlToolbar_Toolbars_Dock_Area_Right";
            this._LabelControlToolbar_Toolbars_Dock_Area_Right.Size = new System.Drawing.Size(0, 0);
            this._LabelControlToolbar_Toolbars_Dock_Area_Right.ToolbarsManager = this.ultraToolbarsManager1;
            // 
            // _LabelControlToolbar_Toolbars_Dock_Area_Top
            // 
            this._LabelControlToolbar_Toolbars_Dock_Area_Top.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._LabelControlToolbar_Toolbars_Dock_Area_Top.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this._LabelControlToolbar_Toolbars_Dock_Area_Top.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Top;
            this._LabelControlToolbar_Toolbars_Dock_Area_Top.ForeColor = System.Drawing.SystemColors.ControlText;
            this._LabelControlToolbar_Toolbars_Dock_Area_Top.Location = new System.Drawing.Point(0, 0);
            this._LabelControlToolbar_Toolbars_Dock_Area_Top.Name = "_LabelControlToolbar_Toolbars_Dock_Area_Top";
            this._LabelControlToolbar_Toolbars_Dock_Area_Top.Size = new System.Drawing.Size(375, 0);
            this._LabelControlToolbar_Toolbars_Dock_Area_Top.ToolbarsManager = this.ultraToolbarsManager1;
            // 
            // _LabelControlToolbar_Toolbars_Dock_Area_Bottom
            // 
            this._LabelControlToolbar_Toolbars_Dock_Area_Bottom.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._LabelControlToolbar_Toolbars_Dock_Area_Bottom.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this._LabelControlToolbar_Toolbars_Dock_Area_Bottom.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Bottom;
            this._LabelControlToolbar_Toolbars_Dock_Area_Bottom.ForeColor = System.Drawing.SystemColors.ControlText;
            this._LabelControlToolbar_Toolbars_Dock_Area_Bottom.Location = new System.Drawing.Point(0, -2);
            this._LabelControlToolbar_Toolbars_Dock_Area_Bottom.Name = "_LabelControlToolbar_Toolbars_Dock_Area_Bottom";
            this._LabelControlToolbar_Toolbars_Dock_Area_Bottom.Size = new System.Drawing.Size(375, 27);
            this._LabelControlToolbar_Toolbars_Dock_Area_Bottom.ToolbarsManager = this.ultraToolbarsManager1;
            // 
            // LabelControlToolbar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.LabelControlToolbar_Fill_Panel);
            this.Controls.Add(this._LabelControlToolbar_Toolbars_Dock_Area_Left);
            this.Controls.Add(this._LabelControlToolbar_Toolbars_Dock_Area_Right);
            this.Controls.Add(this._LabelControlToolbar_Toolbars_Dock_Area_Bottom);
            this.Controls.Add(this._LabelControlToolbar_Toolbars_Dock_Area_Top);
            this.Name = "LabelControlToolbar";
            this.Size = new System.Drawing.Size(375, 25);
            ((System.ComponentModel.ISupportInitialize)(this.ultraToolbarsManager1)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private Infragistics.Win.UltraWinToolbars.UltraToolbarsManager ultraToolbarsManager1;
        private System.Windows.Forms.Panel LabelControlToolbar_Fill_Panel;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _LabelControlToolbar_Toolbars_Dock_Area_Left;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _LabelControlToolbar_Toolbars_Dock_Area_Right;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _LabelControlToolbar_Toolbars_Dock_Area_Top;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _LabelControlToolbar_Toolbars_Dock_Area_Bottom;
    }
}
