namespace SymeLor.GeoMarketing.Gui
{
	partial class CompositionListResultControl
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CompositionListResultControl));
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.excelPathLabel = new System.Windows.Forms.Label();
			this.excelLinkLabel = new System.Windows.Forms.LinkLabel();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.excelPathLabel);
			this.groupBox1.Controls.Add(this.excelLinkLabel);
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// excelPathLabel
			// 
			resources.ApplyResources(this.excelPathLabel, "excelPathLabel");
			this.excelPathLabel.Name = "excelPathLabel";
			// 
			// excelLinkLabel
			// 
			resources.ApplyResources(this.excelLinkLabel, "excelLinkLabel");
			this.excelLinkLabel.Name = "excelLinkLabel";
			this.excelLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
			// 
			// CompositionListResultControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.Controls.Add(this.groupBox1);
			this.Name = "CompositionListResultControl";
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label excelPathLabel;
		private System.Windows.Forms.LinkLabel excelLinkLabel;
	}
}
