namespace SymeLor.GeoMarketing.Gui
{
	partial class CompositionListProgressControl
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CompositionListProgressControl));
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.pnlCreateReport = new System.Windows.Forms.Panel();
			this.pnlCreateReportOkImage = new System.Windows.Forms.Panel();
			this.lblCreateReport = new System.Windows.Forms.Label();
			this.pnlCurrentJobImage = new System.Windows.Forms.Panel();
			this.pnlCreateMap = new System.Windows.Forms.Panel();
			this.pnlCreateMapOkImage = new System.Windows.Forms.Panel();
			this.lblCreateMap = new System.Windows.Forms.Label();
			this.pnlCreateZones = new System.Windows.Forms.Panel();
			this.pnlCreateListOkImage = new System.Windows.Forms.Panel();
			this.lblCreateList = new System.Windows.Forms.Label();
			this.progressControl1 = new ProgressControl();
			this.groupBox1.SuspendLayout();
			this.pnlCreateReport.SuspendLayout();
			this.pnlCreateMap.SuspendLayout();
			this.pnlCreateZones.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.pnlCreateReport);
			this.groupBox1.Controls.Add(this.pnlCurrentJobImage);
			this.groupBox1.Controls.Add(this.pnlCreateMap);
			this.groupBox1.Controls.Add(this.pnlCreateZones);
			this.groupBox1.Controls.Add(this.progressControl1);
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// pnlCreateReport
			// 
			this.pnlCreateReport.Controls.Add(this.pnlCreateReportOkImage);
			this.pnlCreateReport.Controls.Add(this.lblCreateReport);
			resources.ApplyResources(this.pnlCreateReport, "pnlCreateReport");
			this.pnlCreateReport.Name = "pnlCreateReport";
			// 
			// pnlCreateReportOkImage
			// 
			this.pnlCreateReportOkImage.BackgroundImage = IconResources.check_16;
			resources.ApplyResources(this.pnlCreateReportOkImage, "pnlCreateReportOkImage");
			this.pnlCreateReportOkImage.Name = "pnlCreateReportOkImage";
			// 
			// lblCreateReport
			// 
			resources.ApplyResources(this.lblCreateReport, "lblCreateReport");
			this.lblCreateReport.Name = "lblCreateReport";
			// 
			// pnlCurrentJobImage
			// 
			this.pnlCurrentJobImage.BackgroundImage = IconResources.arrow_right_16;
			resources.ApplyResources(this.pnlCurrentJobImage, "pnlCurrentJobImage");
			this.pnlCurrentJobImage.Name = "pnlCurrentJobImage";
			// 
			// pnlCreateMap
			// 
			this.pnlCreateMap.Controls.Add(this.pnlCreateMapOkImage);
			this.pnlCreateMap.Controls.Add(this.lblCreateMap);
			resources.ApplyResources(this.pnlCreateMap, "pnlCreateMap");
			this.pnlCreateMap.Name = "pnlCreateMap";
			// 
			// pnlCreateMapOkImage
			// 
			this.pnlCreateMapOkImage.BackgroundImage = IconResources.check_16;
			resources.ApplyResources(this.pnlCreateMapOkImage, "pnlCreateMapOkImage");
			this.pnlCreateMapOkImage.Name = "pnlCreateMapOkImage";
			// 
			// lblCreateMap
			// 
			resources.ApplyResources(this.lblCreateMap, "lblCreateMap");
			this.lblCreateMap.Name = "lblCreateMap";
			// 
			// pnlCreateZones
			// 
			this.pnlCreateZones.Controls.Add(this.pnlCreateListOkImage);
			this.pnlCreateZones.Controls.Add(this.lblCreateList);
			resources.ApplyResources(this.pnlCreateZones, "pnlCreateZones");
			this.pnlCreateZones.Name = "pnlCreateZones";
			// 
			// pnlCreateListOkImage
			// 
			this.pnlCreateListOkImage.BackgroundImage = IconResources.check_16;
			resources.ApplyResources(this.pnlCreateListOkImage, "pnlCreateListOkImage");
			this.pnlCreateListOkImage.Name = "pnlCreateListOkImage";
			// 
			// lblCreateList
			// 
			resources.ApplyResources(this.lblCreateList, "lblCreateList");
			this.lblCreateList.Name = "lblCreateList";
			// 
			// progressControl1
			// 
			this.progressControl1.BackColor = System.Drawing.SystemColors.Window;
			resources.ApplyResources(this.progressControl1, "progressControl1");
			this.progressControl1.Name = "progressControl1";
			// 
			// CompositionListProgressControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.Controls.Add(this.groupBox1);
			this.Name = "CompositionListProgressControl";
			this.groupBox1.ResumeLayout(false);
			this.pnlCreateReport.ResumeLayout(false);
			this.pnlCreateReport.PerformLayout();
			this.pnlCreateMap.ResumeLayout(false);
			this.pnlCreateMap.PerformLayout();
			this.pnlCreateZones.ResumeLayout(false);
			this.pnlCreateZones.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Panel pnlCreateReport;
		private System.Windows.Forms.Panel pnlCreateReportOkImage;
		private System.Windows.Forms.Label lblCreateReport;
		private System.Windows.Forms.Panel pnlCurrentJobImage;
		private System.Windows.Forms.Panel pnlCreateMap;
		private System.Windows.Forms.Panel pnlCreateMapOkImage;
		private System.Windows.Forms.Label lblCreateMap;
		private System.Windows.Forms.Panel pnlCreateZones;
		private System.Windows.Forms.Panel pnlCreateListOkImage;
		private System.Windows.Forms.Label lblCreateList;
		private ProgressControl progressControl1;
	}
}
