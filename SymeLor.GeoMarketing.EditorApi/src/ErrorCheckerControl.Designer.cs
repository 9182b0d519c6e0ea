namespace SymeLor.GeoMarketing.EditorApi
{
    internal partial class ErrorCheckerControl
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ErrorCheckerControl));
            Infragistics.Win.UltraWinToolbars.UltraToolbar ultraToolbar1 = new Infragistics.Win.UltraWinToolbars.UltraToolbar("ultraToolbar1");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool1 = new Infragistics.Win.UltraWinToolbars.ButtonTool("StartErrorCheck");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool2 = new Infragistics.Win.UltraWinToolbars.ButtonTool("ShowError");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool3 = new Infragistics.Win.UltraWinToolbars.ButtonTool("AutoCorrect");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool4 = new Infragistics.Win.UltraWinToolbars.ButtonTool("AutoCorrectAll");
            Infragistics.Win.UltraWinToolbars.PopupControlContainerTool popupControlContainerTool1 = new Infragistics.Win.UltraWinToolbars.PopupControlContainerTool("ReferenceLayers");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool5 = new Infragistics.Win.UltraWinToolbars.ButtonTool("Options");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool6 = new Infragistics.Win.UltraWinToolbars.ButtonTool("StartErrorCheck");
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool7 = new Infragistics.Win.UltraWinToolbars.ButtonTool("ShowError");
            Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool8 = new Infragistics.Win.UltraWinToolbars.ButtonTool("AutoCorrect");
            Infragistics.Win.Appearance appearance3 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.PopupControlContainerTool popupControlContainerTool2 = new Infragistics.Win.UltraWinToolbars.PopupControlContainerTool("ReferenceLayers");
            Infragistics.Win.Appearance appearance4 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool9 = new Infragistics.Win.UltraWinToolbars.ButtonTool("AutoCorrectAll");
            Infragistics.Win.Appearance appearance5 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool10 = new Infragistics.Win.UltraWinToolbars.ButtonTool("Options");
            Infragistics.Win.Appearance appearance6 = new Infragistics.Win.Appearance();
            this.pnlFill = new System.Windows.Forms.Panel();
            this.lvReferenceLayers = new System.Windows.Forms.ListView();
            this.pnlDummy = new System.Windows.Forms.Panel();
            this.pnlInfo = new System.Windows.Forms.Panel();
            this.lblStatedescription = new System.Windows.Forms.Label();
            this.lblLayerName = new System.Windows.Forms.Label();
            this.lblState = new System.Windows.Forms.Label();
            this.lblLayer = new System.Windows.Forms.Label();
            this.lvErrors = new SymeLor.GeoMarketing.Shared.MyListView();
            this._ErrorCheckerControl_Toolbars_Dock_Area_Left = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this.ultraToolbarsManager1 = new Infragistics.Win.UltraWinToolbars.UltraToolbarsManager(this.components);
            this._ErrorCheckerControl_Toolbars_Dock_Area_Right = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this._ErrorCheckerControl_Toolbars_Dock_Area_Top = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this._ErrorCheckerControl_Toolbars_Dock_Area_Bottom = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this.pnlFill.SuspendLayout();
            this.pnlInfo.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ultraToolbarsManager1)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlFill
            // 
            this.pnlFill.Controls.Add(this.lvReferenceLayers);
            this.pnlFill.Controls.Add(this.pnlDummy);
            this.pnlFill.Controls.Add(this.pnlInfo);
            this.pnlFill.Controls.Add(this.lvErrors);
            resources.ApplyResources(this.pnlFill, "pnlFill");
            this.pnlFill.Name = "pnlFill";
            // 
            // lvReferenceLayers
            // 
            this.lvReferenceLayers.CheckBoxes = true;
            this.lvReferenceLayers.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            resources.ApplyResources(this.lvReferenceLayers, "lvReferenceLayers");
            this.lvReferenceLayers.Name = "lvReferenceLayers";
            this.lvReferenceLayers.UseCompatibleStateImageBehavior = false;
            this.lvReferenceLayers.View = System.Windows.Forms.View.Details;
            // 
            // pnlDummy
            // 
            this.pnlDummy.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources(this.pnlDummy, "pnlDummy");
            this.pnlDummy.Name = "pnlDummy";
            // 
            // pnlInfo
            // 
            this.pnlInfo.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.pnlInfo.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pnlInfo.Controls.Add(this.lblStatedescription);
            this.pnlInfo.Controls.Add(this.lblLayerName);
            this.pnlInfo.Controls.Add(this.lblState);
            this.pnlInfo.Controls.Add(this.lblLayer);
            resources.ApplyResources(this.pnlInfo, "pnlInfo");
            this.pnlInfo.Name = "pnlInfo";
            // 
            // lblStatedescription
            // 
            resources.ApplyResources(this.lblStatedescription, "lblStatedescription");
            this.lblStatedescription.Name = "lblStatedescription";
            // 
            // lblLayerName
            // 
            resources.ApplyResources(this.lblLayerName, "lblLayerName");
            this.lblLayerName.Name = "lblLayerName";
            // 
            // lblState
            // 
            resources.ApplyResources(this.lblState, "lblState");
            this.lblState.Name = "lblState";
            // 
            // lblLayer
            // 
            resources.ApplyResources(this.lblLayer, "lblLayer");
            this.lblLayer.Name = "lblLayer";
            // 
            // lvErrors
            // 
            resources.ApplyResources(this.lvErrors, "lvErrors");
            this.lvErrors.Name = "lvErrors";
            this.lvErrors.UseCompatibleStateImageBehavior = false;
            this.lvErrors.View = System.Windows.Forms.View.Details;
            // 
            // _ErrorCheckerControl_Toolbars_Dock_Area_Left
            // 
            this._ErrorCheckerControl_Toolbars_Dock_Area_Left.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._ErrorCheckerControl_Toolbars_Dock_Area_Left.BackColor = System.Drawing.Color.FromArgb(215, 215, 229);
            this._ErrorCheckerControl_Toolbars_Dock_Area_Left.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Left;
            this._ErrorCheckerControl_Toolbars_Dock_Area_Left.ForeColor = System.Drawing.SystemColors.ControlText;
            resources.ApplyResources(this._ErrorCheckerControl_Toolbars_Dock_Area_Left, "_ErrorCheckerControl_Toolbars_Dock_Area_Left");
            this._ErrorCheckerControl_Toolbars_Dock_Area_Left.Name = "_ErrorCheckerControl_Toolbars_Dock_Area_Left";
            this._ErrorCheckerControl_Toolbars_Dock_Area_Left.ToolbarsManager = this.ultraToolbarsManager1;
            // 
            // ultraToolbarsManager1
            // 
            this.ultraToolbarsManager1.DesignerFlags = 1;
            this.ultraToolbarsManager1.DockWithinContainer = this;
            this.ultraToolbarsManager1.ShowFullMenusDelay = 500;
            this.ultraToolbarsManager1.Style = Infragistics.Win.UltraWinToolbars.ToolbarStyle.OfficeXP;
            ultraToolbar1.DockedColumn = 0;
            ultraToolbar1.DockedRow = 0;
            ultraToolbar1.NonInheritedTools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            buttonTool1,
            buttonTool2,
            buttonTool3,
            buttonTool4,
            popupControlContainerTool1,
            buttonTool5});
            ultraToolbar1.Settings.AllowCustomize = Infragistics.Win.DefaultableBoolean.False;
            ultraToolbar1.Settings.AllowFloating = Infragistics.Win.DefaultableBoolean.False;
            ultraToolbar1.Settings.AllowHiding = Infragistics.Win.DefaultableBoolean.False;
            ultraToolbar1.ShowInToolbarList = false;
            resources.ApplyResources(ultraToolbar1, "ultraToolbar1");
            this.ultraToolbarsManager1.Toolbars.AddRange(new Infragistics.Win.UltraWinToolbars.UltraToolbar[] {
            ultraToolbar1});
            appearance1.Image = Properties.Resources.ErrorChecker_Refresh;
            buttonTool6.SharedProps.AppearancesSmall.Appearance = appearance1;
            buttonTool6.SharedProps.Caption = resources.GetString("resource.Caption");
            appearance2.Image = Properties.Resources.ErrorChecker_ShowError;
            buttonTool7.SharedProps.AppearancesSmall.Appearance = appearance2;
            buttonTool7.SharedProps.Caption = resources.GetString("resource.Caption1");
            appearance3.Image = Properties.Resources.ErrorChecker_AutoCorrect;
            buttonTool8.SharedProps.AppearancesSmall.Appearance = appearance3;
            buttonTool8.SharedProps.Caption = resources.GetString("resource.Caption2");
            popupControlContainerTool2.ControlName = "pnlDummy";
            popupControlContainerTool2.SharedProps.AllowMultipleInstances = false;
            appearance4.Image = Properties.Resources.ErrorChecker_ReferenceLayers;
            popupControlContainerTool2.SharedProps.AppearancesSmall.Appearance = appearance4;
            popupControlContainerTool2.SharedProps.Caption = resources.GetString("resource.Caption3");
            popupControlContainerTool2.SharedProps.DisplayStyle = Infragistics.Win.UltraWinToolbars.ToolDisplayStyle.ImageOnlyOnToolbars;
            appearance5.Image = Properties.Resources.ErrorChecker_AutoCorrectAll;
            buttonTool9.SharedProps.AppearancesSmall.Appearance = appearance5;
            buttonTool9.SharedProps.Caption = resources.GetString("resource.Caption4");
            appearance6.Image = Properties.Resources.ErrorChecker_Options;
            buttonTool10.SharedProps.AppearancesSmall.Appearance = appearance6;
            buttonTool10.SharedProps.Caption = resources.GetString("resource.Caption5");
            this.ultraToolbarsManager1.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            buttonTool6,
            buttonTool7,
            buttonTool8,
            popupControlContainerTool2,
            buttonTool9,
            buttonTool10});
            // 
            // _ErrorCheckerControl_Toolbars_Dock_Area_Right
            // 
            this._ErrorCheckerControl_Toolbars_Dock_Area_Right.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._ErrorCheckerControl_Toolbars_Dock_Area_Right.BackColor = System.Drawing.Color.FromArgb(215, 215, 229);
            this._ErrorCheckerControl_Toolbars_Dock_Area_Right.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Right;
            this._ErrorCheckerControl_Toolbars_Dock_Area_Right.ForeColor = System.Drawing.SystemColors.ControlText;
            resources.ApplyResources(this._ErrorCheckerControl_Toolbars_Dock_Area_Right, "_ErrorCheckerControl_Toolbars_Dock_Area_Right");
            this._ErrorCheckerControl_Toolbars_Dock_Area_Right.Name = "_ErrorCheckerControl_Toolbars_Dock_Area_Right";
            this._ErrorCheckerControl_Toolbars_Dock_Area_Right.ToolbarsManager = this.ultraToolbarsManager1;
            // 
            // _ErrorCheckerControl_Toolbars_Dock_Area_Top
            // 
            this._ErrorCheckerControl_Toolbars_Dock_Area_Top.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._ErrorCheckerControl_Toolbars_Dock_Area_Top.BackColor = System.Drawing.Color.FromArgb(215, 215, 229);
            this._ErrorCheckerControl_Toolbars_Dock_Area_Top.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Top;
            this._ErrorCheckerControl_Toolbars_Dock_Area_Top.ForeColor = System.Drawing.SystemColors.ControlText;
            resources.ApplyResources(this._ErrorCheckerControl_Toolbars_Dock_Area_Top, "_ErrorCheckerControl_Toolbars_Dock_Area_Top");
            this._ErrorCheckerControl_Toolbars_Dock_Area_Top.Name = "_ErrorCheckerControl_Toolbars_Dock_Area_Top";
            this._ErrorCheckerControl_Toolbars_Dock_Area_Top.ToolbarsManager = this.ultraToolbarsManager1;
            // 
            // _ErrorCheckerControl_Toolbars_Dock_Area_Bottom
            // 
            this._ErrorCheckerControl_Toolbars_Dock_Area_Bottom.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._ErrorCheckerControl_Toolbars_Dock_Area_Bottom.BackColor = System.Drawing.Color.FromArgb(215, 215, 229);
            this._ErrorCheckerControl_Toolbars_Dock_Area_Bottom.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Bottom;
            this._ErrorCheckerControl_Toolbars_Dock_Area_Bottom.ForeColor = System.Drawing.SystemColors.ControlText;
            resources.ApplyResources(this._ErrorCheckerControl_Toolbars_Dock_Area_Bottom, "_ErrorCheckerControl_Toolbars_Dock_Area_Bottom");
            this._ErrorCheckerControl_Toolbars_Dock_Area_Bottom.Name = "_ErrorCheckerControl_Toolbars_Dock_Area_Bottom";
            this._ErrorCheckerControl_Toolbars_Dock_Area_Bottom.ToolbarsManager = this.ultraToolbarsManager1;
            // 
            // ErrorCheckerControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnlFill);
            this.Controls.Add(this._ErrorCheckerControl_Toolbars_Dock_Area_Left);
            this.Controls.Add(this._ErrorCheckerControl_Toolbars_Dock_Area_Right);
            this.Controls.Add(this._ErrorCheckerControl_Toolbars_Dock_Area_Top);
            this.Controls.Add(this._ErrorCheckerControl_Toolbars_Dock_Area_Bottom);
            this.Name = "ErrorCheckerControl";
            this.pnlFill.ResumeLayout(false);
            this.pnlInfo.ResumeLayout(false);
            this.pnlInfo.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ultraToolbarsManager1)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private Infragistics.Win.UltraWinToolbars.UltraToolbarsManager ultraToolbarsManager1;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _ErrorCheckerControl_Toolbars_Dock_Area_Left;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _ErrorCheckerControl_Toolbars_Dock_Area_Right;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _ErrorCheckerControl_Toolbars_Dock_Area_Top;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _ErrorCheckerControl_Toolbars_Dock_Area_Bottom;
        private System.Windows.Forms.Panel pnlFill;
        private System.Windows.Forms.Panel pnlInfo;
        private System.Windows.Forms.Label lblStatedescription;
        private System.Windows.Forms.Label lblLayerName;
        private System.Windows.Forms.Label lblState;
        private System.Windows.Forms.Label lblLayer;
        private SymeLor.GeoMarketing.Shared.MyListView lvErrors;
        private System.Windows.Forms.ListView lvReferenceLayers;
        private System.Windows.Forms.Panel pnlDummy;
    }
}
