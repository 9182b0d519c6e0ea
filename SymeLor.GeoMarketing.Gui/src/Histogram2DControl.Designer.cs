namespace SymeLor.GeoMarketing.Gui
{
    partial class Histogram2DControl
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
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblYMin = new System.Windows.Forms.Label();
            this.lblYMax = new System.Windows.Forms.Label();
            this.lblXMax = new System.Windows.Forms.Label();
            this.lblXMin = new System.Windows.Forms.Label();
            this.histogram2DView1 = new Histogram2DView();
            this.SuspendLayout();
            // 
            // lblYMin
            // 
            this.lblYMin.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblYMin.Location = new System.Drawing.Point(3, 116);
            this.lblYMin.Name = "lblYMin";
            this.lblYMin.Size = new System.Drawing.Size(100, 14);
            this.lblYMin.TabIndex = 8;
            this.lblYMin.Text = "0";
            // 
            // lblYMax
            // 
            this.lblYMax.Location = new System.Drawing.Point(3, 0);
            this.lblYMax.Name = "lblYMax";
            this.lblYMax.Size = new System.Drawing.Size(232, 14);
            this.lblYMax.TabIndex = 7;
            this.lblYMax.Text = "label3";
            // 
            // lblXMax
            // 
            this.lblXMax.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.lblXMax.Location = new System.Drawing.Point(76, 137);
            this.lblXMax.Name = "lblXMax";
            this.lblXMax.Size = new System.Drawing.Size(55, 14);
            this.lblXMax.TabIndex = 10;
            this.lblXMax.Text = "label2";
            this.lblXMax.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lblXMin
            // 
            this.lblXMin.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblXMin.Location = new System.Drawing.Point(37, 137);
            this.lblXMin.Name = "lblXMin";
            this.lblXMin.Size = new System.Drawing.Size(42, 14);
            this.lblXMin.TabIndex = 9;
            this.lblXMin.Text = "label1";
            // 
            // histogram2DView1
            // 
            this.histogram2DView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.histogram2DView1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.histogram2DView1.Brushes = null;
            this.histogram2DView1.DrawLayerType = SymeLor.GeoMarketing.Api.LayerType.Other;
            this.histogram2DView1.HistogramPixels = null;
            this.histogram2DView1.Location = new System.Drawing.Point(40, 17);
            this.histogram2DView1.MapLayer = null;
            this.histogram2DView1.Margin = new System.Windows.Forms.Padding(2);
            this.histogram2DView1.Name = "histogram2DView1";
            this.histogram2DView1.Pens = null;
            this.histogram2DView1.Size = new System.Drawing.Size(90, 113);
            this.histogram2DView1.Symbols = null;
            this.histogram2DView1.TabIndex = 0;
            this.histogram2DView1.XColumnKey = "-2147483648";
            this.histogram2DView1.XHighValues = null;
            this.histogram2DView1.XLowValues = null;
            this.histogram2DView1.XMaximum = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.histogram2DView1.XMinimum = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.histogram2DView1.XRangeBoundsMode = SymeLor.GeoMarketing.Api.RangeBoundsMode.NextLessThan;
            this.histogram2DView1.YColumnKey = "-2147483648";
            this.histogram2DView1.YHighValues = null;
            this.histogram2DView1.YLowValues = null;
            this.histogram2DView1.YMaximum = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.histogram2DView1.YMinimum = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.histogram2DView1.YRangeBoundsMode = SymeLor.GeoMarketing.Api.RangeBoundsMode.NextLessThan;
            // 
            // Histogram2DControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.histogram2DView1);
            this.Controls.Add(this.lblYMin);
            this.Controls.Add(this.lblYMax);
            this.Controls.Add(this.lblXMax);
            this.Controls.Add(this.lblXMin);
            this.MinimumSize = new System.Drawing.Size(142, 142);
            this.Name = "Histogram2DControl";
            this.Size = new System.Drawing.Size(147, 151);
            this.Resize += new System.EventHandler(this.Histogram2DControl_Resize);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label lblYMin;
        private System.Windows.Forms.Label lblYMax;
        private System.Windows.Forms.Label lblXMax;
        private System.Windows.Forms.Label lblXMin;
        private Histogram2DView histogram2DView1;
    }
}
