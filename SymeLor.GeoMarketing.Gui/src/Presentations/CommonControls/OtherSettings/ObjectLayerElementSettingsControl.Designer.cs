using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls.OtherSettings
{
    internal partial class ObjectLayerElementSettingsControl
    {
        private IContainer components;
        private Panel pnlControlContainer;
        private GroupBox groupBox1;
        private TextBox tbLatitude;
        private TextBox tbLongtitude;
        private Label label3;
        private Label label2;
        private LayerObjectDataViewer dataViewer;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ObjectLayerElementSettingsControl));
            this.pnlControlContainer = new Panel();
            this.dataViewer = new LayerObjectDataViewer();
            this.groupBox1 = new GroupBox();
            this.tbLatitude = new TextBox();
            this.tbLongtitude = new TextBox();
            this.label3 = new Label();
            this.label2 = new Label();
            this.pnlControlContainer.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlControlContainer
            // 
            resources.ApplyResources(this.pnlControlContainer, "pnlControlContainer");
            this.pnlControlContainer.Controls.Add(this.dataViewer);
            this.pnlControlContainer.Controls.Add(this.groupBox1);
            this.pnlControlContainer.Name = "pnlControlContainer";
            // 
            // dataViewer
            // 
            resources.ApplyResources(this.dataViewer, "dataViewer");
            this.dataViewer.DataChangedMethod = null;
            this.dataViewer.Name = "dataViewer";
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.tbLatitude);
            this.groupBox1.Controls.Add(this.tbLongtitude);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // tbLatitude
            // 
            this.tbLatitude.BackColor = SystemColors.Window;
            resources.ApplyResources(this.tbLatitude, "tbLatitude");
            this.tbLatitude.Name = "tbLatitude";
            this.tbLatitude.ReadOnly = true;
            // 
            // tbLongtitude
            // 
            this.tbLongtitude.BackColor = SystemColors.Window;
            resources.ApplyResources(this.tbLongtitude, "tbLongtitude");
            this.tbLongtitude.Name = "tbLongtitude";
            this.tbLongtitude.ReadOnly = true;
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // ObjectLayerElementSettingsControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.pnlControlContainer);
            this.MinimumSize = new Size(223, 212);
            this.Name = "ObjectLayerElementSettingsControl";
            this.pnlControlContainer.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
