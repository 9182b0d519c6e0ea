namespace SymeLor.GeoMarketing.Gui.ReportPresenter
{
	partial class ReportPresenterControl
	{
		/// <summary> 
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TabPage tabPage_Maps;
        private SymeLor.GeoMarketing.Gui.ReportPresenter.LayoutsEditorControl layoutsEditorControl1;
        private System.Windows.Forms.TabPage tabPage_Preview;
        private SymeLor.GeoMarketing.Gui.PdfReportViewer pdfReportViewer1;
        private System.Windows.Forms.TabControl tabControl1;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReportPresenterControl));
            this.tabPage_Maps = new System.Windows.Forms.TabPage();
            this.layoutsEditorControl1 = new SymeLor.GeoMarketing.Gui.ReportPresenter.LayoutsEditorControl();
            this.tabPage_Preview = new System.Windows.Forms.TabPage();
            this.pdfReportViewer1 = new SymeLor.GeoMarketing.Gui.PdfReportViewer();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage_Maps.SuspendLayout();
            this.tabPage_Preview.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabPage_Maps
            // 
            this.tabPage_Maps.BackColor = System.Drawing.SystemColors.Control;
            this.tabPage_Maps.Controls.Add(this.layoutsEditorControl1);
            resources.ApplyResources(this.tabPage_Maps, "tabPage_Maps");
            this.tabPage_Maps.Name = "tabPage_Maps";
            // 
            // layoutsEditorControl1
            // 
            this.layoutsEditorControl1.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.layoutsEditorControl1, "layoutsEditorControl1");
            this.layoutsEditorControl1.Name = "layoutsEditorControl1";
            // 
            // tabPage_Preview
            // 
            this.tabPage_Preview.BackColor = System.Drawing.SystemColors.Control;
            this.tabPage_Preview.Controls.Add(this.pdfReportViewer1);
            resources.ApplyResources(this.tabPage_Preview, "tabPage_Preview");
            this.tabPage_Preview.Name = "tabPage_Preview";
            // 
            // pdfReportViewer1
            // 
            resources.ApplyResources(this.pdfReportViewer1, "pdfReportViewer1");
            this.pdfReportViewer1.LastPageZoom = 100;
            this.pdfReportViewer1.Name = "pdfReportViewer1";
            this.pdfReportViewer1.PageNumber = 0;
            this.pdfReportViewer1.PrintButtonVisible = true;
            this.pdfReportViewer1.SaveButtonVisible = true;
            this.pdfReportViewer1.ToolbarVisible = true;
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage_Preview);
            this.tabControl1.Controls.Add(this.tabPage_Maps);
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            // 
            // ReportPresenterControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl1);
            this.Name = "ReportPresenterControl";
            this.tabPage_Maps.ResumeLayout(false);
            this.tabPage_Preview.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.ResumeLayout(false);

		}

	}

    /// <summary>
    /// Container für Karte, Kartenreiter mit Inhalten etc.
    /// </summary>
    public class MapBookmarksContainer
    {
        public SymeLor.GeoMarketing.Api.Map Map;
        public SymeLor.GeoMarketing.Api.MapBookmark[] Bookmarks;

        public MapBookmarksContainer(SymeLor.GeoMarketing.Api.Map map, SymeLor.GeoMarketing.Api.MapBookmark[] bookmarks)
        {
            Map = map;
            Bookmarks = bookmarks;
        }
    }
}
