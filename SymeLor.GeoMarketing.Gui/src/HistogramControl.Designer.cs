using System.Windows.Forms;
using System.Drawing;

namespace SymeLor.GeoMarketing.Gui
{
    partial class HistogramControl
    {
        /// <summary> 
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Komponenten-Designer generierter Code

        /// <summary> 
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblObjectCount = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.lblMaxCount = new System.Windows.Forms.Label();
            this.lblMax = new System.Windows.Forms.Label();
            this.lblMin = new System.Windows.Forms.Label();
            this.histogramView1 = new SymeLor.GeoMarketing.Gui.HistogramView();
            this.SuspendLayout();
            // 
            // lblObjectCount
            // 
            this.lblObjectCount.Location = new System.Drawing.Point(2, 2);
            this.lblObjectCount.Name = "lblObjectCount";
            this.lblObjectCount.Size = new System.Drawing.Size(232, 14);
            this.lblObjectCount.TabIndex = 0;
            this.lblObjectCount.Text = "label3";
            // 
            // label4
            // 
            this.label4.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.label4.Location = new System.Drawing.Point(2, 112);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(12, 14);
            this.label4.TabIndex = 3;
            this.label4.Text = "0";
            // 
            // lblMaxCount
            // 
            this.lblMaxCount.Location = new System.Drawing.Point(2, 22);
            this.lblMaxCount.Name = "lblMaxCount";
            this.lblMaxCount.Size = new System.Drawing.Size(232, 14);
            this.lblMaxCount.TabIndex = 1;
            this.lblMaxCount.Text = "label3";
            // 
            // lblMax
            // 
            this.lblMax.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.lblMax.Location = new System.Drawing.Point(69, 128);
            this.lblMax.Name = "lblMax";
            this.lblMax.Size = new System.Drawing.Size(44, 14);
            this.lblMax.TabIndex = 5;
            this.lblMax.Text = "label2";
            this.lblMax.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lblMin
            // 
            this.lblMin.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.lblMin.Location = new System.Drawing.Point(16, 128);
            this.lblMin.Name = "lblMin";
            this.lblMin.Size = new System.Drawing.Size(40, 14);
            this.lblMin.TabIndex = 4;
            this.lblMin.Text = "label1";
            // 
            // histogramView1
            // 
            this.histogramView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.histogramView1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.histogramView1.ColumnKey = "-2147483648";
            this.histogramView1.DrawLayerType = SymeLor.GeoMarketing.Api.LayerType.Normal;
            this.histogramView1.HistogramPixels = null;
            this.histogramView1.Location = new System.Drawing.Point(16, 38);
            this.histogramView1.MapLayer = null;
            this.histogramView1.Maximum = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.histogramView1.Minimum = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.histogramView1.Name = "histogramView1";
            this.histogramView1.RangeBoundsMode = SymeLor.GeoMarketing.Api.RangeBoundsMode.ClosedOpen;
            this.histogramView1.Ranges = null;
            this.histogramView1.Size = new System.Drawing.Size(97, 88);
            this.histogramView1.TabIndex = 2;
            // 
            // HistogramControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.lblObjectCount);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.lblMaxCount);
            this.Controls.Add(this.lblMax);
            this.Controls.Add(this.lblMin);
            this.Controls.Add(this.histogramView1);
            this.MinimumSize = new System.Drawing.Size(118, 146);
            this.Name = "HistogramControl";
            this.Size = new System.Drawing.Size(118, 146);
            this.ResumeLayout(false);

        }

        #endregion

        private Label lblObjectCount;
        private Label label4;
        private Label lblMaxCount;
        private Label lblMax;
        private Label lblMin;
        private HistogramView histogramView1;
    }
}
