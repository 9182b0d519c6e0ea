namespace SymeLor.GeoMarketing.Gui
{
    partial class PagePreview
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
            DetachListeners();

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
            this.components = new System.ComponentModel.Container();
            Infragistics.Win.UltraWinToolbars.ButtonTool _ctxPageNew = new Infragistics.Win.UltraWinToolbars.ButtonTool("NewPage");
            Infragistics.Win.UltraWinToolbars.ButtonTool _ctlPageDelete = new Infragistics.Win.UltraWinToolbars.ButtonTool("DeletePage");
            Infragistics.Win.UltraWinToolbars.ButtonTool _ctxNewSect = new Infragistics.Win.UltraWinToolbars.ButtonTool("NewSection");
            Infragistics.Win.UltraWinToolbars.PopupMenuTool _ctxMenu = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("ContextMenu");
            Infragistics.Win.UltraWinToolbars.ButtonTool _ctxPageNew1 = new Infragistics.Win.UltraWinToolbars.ButtonTool("NewPage");
            Infragistics.Win.UltraWinToolbars.ButtonTool _ctlPageDelete1 = new Infragistics.Win.UltraWinToolbars.ButtonTool("DeletePage");
            Infragistics.Win.UltraWinToolbars.ButtonTool _ctxNewSect1 = new Infragistics.Win.UltraWinToolbars.ButtonTool("NewSection");
            Infragistics.Win.UltraWinToolbars.ButtonTool _ctxPageCopy = new Infragistics.Win.UltraWinToolbars.ButtonTool("DuplicatePage");
            Infragistics.Win.UltraWinToolbars.ButtonTool _ctxSectionCopy = new Infragistics.Win.UltraWinToolbars.ButtonTool("DuplicateSection");
            Infragistics.Win.UltraWinToolbars.ButtonTool _ctxPageCopy1 = new Infragistics.Win.UltraWinToolbars.ButtonTool("DuplicatePage");
            Infragistics.Win.UltraWinToolbars.ButtonTool _ctxSectionCopy1 = new Infragistics.Win.UltraWinToolbars.ButtonTool("DuplicateSection");
            this.vScrollBar1 = new System.Windows.Forms.VScrollBar();
            this.doubleBufferedPanel1 = new SymeLor.GeoMarketing.Gui.DoubleBufferedPanel();
            this.ultraToolbarsManager1 = new Infragistics.Win.UltraWinToolbars.UltraToolbarsManager(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.ultraToolbarsManager1)).BeginInit();
            this.SuspendLayout();
            // 
            // vScrollBar1
            // 
            this.vScrollBar1.Dock = System.Windows.Forms.DockStyle.Right;
            this.vScrollBar1.LargeChange = 50;
            this.vScrollBar1.Location = new System.Drawing.Point(172, 0);
            this.vScrollBar1.Name = "vScrollBar1";
            this.vScrollBar1.Size = new System.Drawing.Size(17, 129);
            this.vScrollBar1.SmallChange = 10;
            this.vScrollBar1.TabIndex = 1;
            this.vScrollBar1.ValueChanged += new System.EventHandler(this.Handle_vScrollBar1_ValueChanged);
            // 
            // doubleBufferedPanel1
            // 
            this.doubleBufferedPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.doubleBufferedPanel1.BackColor = System.Drawing.Color.White;
            this.doubleBufferedPanel1.Location = new System.Drawing.Point(0, 0);
            this.doubleBufferedPanel1.Name = "doubleBufferedPanel1";
            this.doubleBufferedPanel1.Size = new System.Drawing.Size(171, 129);
            this.doubleBufferedPanel1.TabIndex = 0;
            this.doubleBufferedPanel1.Click += new System.EventHandler(this.Handle_doubleBufferedPanel1_Click);
            this.doubleBufferedPanel1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Handle_doubleBufferedPanel1_MouseMove);
            this.doubleBufferedPanel1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Handle_doubleBufferedPanel1_MouseUp);
            this.doubleBufferedPanel1.Resize += new System.EventHandler(this.Handle_doubleBufferedPanel1_SizeChanged);
            // 
            // ultraToolbarsManager1
            // 
            this.ultraToolbarsManager1.DesignerFlags = 1;
            this.ultraToolbarsManager1.DockWithinContainer = this;
            this.ultraToolbarsManager1.ShowFullMenusDelay = 500;
            this.ultraToolbarsManager1.Style = Infragistics.Win.UltraWinToolbars.ToolbarStyle.Office2007;
            this.ultraToolbarsManager1.BeforeDisplayCustomizeDialog += new Infragistics.Win.UltraWinToolbars.BeforeDisplayCustomizeDialogEventHandler(this.Handle_BeforeDisplayCustomizeDialog);
            this.ultraToolbarsManager1.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(this.Handle_ultraToolbarsManager1_ToolClick);
            // 
            // ToolBase
            // 
            _ctxPageNew.SharedPropsInternal.Caption = "NewPage";
            _ctxPageNew.SharedPropsInternal.Category = "ContextMenu";
            _ctlPageDelete.SharedPropsInternal.Caption = "DeletePage";
            _ctlPageDelete.SharedPropsInternal.Category = "ContextMenu";
            _ctxNewSect.SharedPropsInternal.Caption = "NewSection";
            _ctxNewSect.SharedPropsInternal.Category = "ContextMenu";
            _ctxMenu.SharedPropsInternal.Caption = "ContextMenu";
            _ctxMenu.SharedPropsInternal.Category = "ContextMenu";
            _ctxMenu.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            _ctxPageNew1,
            _ctlPageDelete1,
            _ctxNewSect1,
            _ctxPageCopy,
            _ctxSectionCopy});
            _ctxPageCopy1.SharedPropsInternal.Caption = "DuplicatePage";
            _ctxPageCopy1.SharedPropsInternal.Category = "ContextMenu";
            _ctxSectionCopy1.SharedPropsInternal.Caption = "DuplicateSection";
            _ctxSectionCopy1.SharedPropsInternal.Category = "ContextMenu";
            this.ultraToolbarsManager1.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            _ctxPageNew,
            _ctlPageDelete,
            _ctxNewSect,
            _ctxMenu,
            _ctxPageCopy1,
            _ctxSectionCopy1});
            // 
            // PagePreview
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.vScrollBar1);
            this.Controls.Add(this.doubleBufferedPanel1);
            this.Name = "PagePreview";
            this.Size = new System.Drawing.Size(189, 129);
            ((System.ComponentModel.ISupportInitialize)(this.ultraToolbarsManager1)).EndInit();
            this.ResumeLayout(false);

        }
		#endregion
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsManager ultraToolbarsManager1;
    }
}
