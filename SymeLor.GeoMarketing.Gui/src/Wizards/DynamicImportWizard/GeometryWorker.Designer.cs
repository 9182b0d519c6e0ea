namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard
{
    partial class GeometryWorker
    {
        /// <summary> 
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        /// <summary> 
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GeometryWorker));
            this.layoutControl1 = new SymeLor.GeoMarketing.RegioControls.LayoutControl();
            this.label1 = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // layoutControl1
            // 
            this.layoutControl1.ActiveMap = null;
            resources.ApplyResources(this.layoutControl1, "layoutControl1");
            this.layoutControl1.AutoCalcSize = true;
            this.layoutControl1.AutoText = null;
            this.layoutControl1.BackColor = System.Drawing.SystemColors.AppWorkspace;
            this.layoutControl1.CheckIsHiddenByMaximizedMdiChild = true;
            this.layoutControl1.ClickType = SymeLor.GeoMarketing.Api.LayoutClickType.Select;
            this.layoutControl1.CollectRefreshRects = false;
            this.layoutControl1.ContextMenuLocked = false;
            this.layoutControl1.DoubleClickMaximizeMapAllowed = false;
            this.layoutControl1.DrawControlBorderAndShadow = true;
            this.layoutControl1.GuiContext = null;
            this.layoutControl1.InitialLayoutPosition = new System.Drawing.Point(0, 0);
            this.layoutControl1.InitialZoom = 100F;
            this.layoutControl1.InitialZoomType = SymeLor.GeoMarketing.Api.LayoutZoomType.Page;
            this.layoutControl1.LayoutPosition = new System.Drawing.Point(27, 16);
            this.layoutControl1.Name = "layoutControl1";
            this.layoutControl1.RefreshEnabled = true;
            this.layoutControl1.RenderAsync = true;
            this.layoutControl1.ShowMasterPage = false;
            this.layoutControl1.SizeChangedHandlerEnabled = true;
            this.layoutControl1.TooltipsEnabled = true;
            this.layoutControl1.VisibleContextMenuToolKeys = null;
            this.layoutControl1.Zoom = 100F;
            this.layoutControl1.ZoomType = SymeLor.GeoMarketing.Api.LayoutZoomType.Page;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // timer1
            // 
            this.timer1.Interval = 5000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // GeometryWorker
            // 
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.layoutControl1);
            this.Name = "GeometryWorker";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private RegioControls.LayoutControl layoutControl1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Timer timer1;
    }
}
