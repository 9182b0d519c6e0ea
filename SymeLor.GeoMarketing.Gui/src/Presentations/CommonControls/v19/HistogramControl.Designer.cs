namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls.v19
{
    partial class HistogramControl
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.hScrollBar1 = new System.Windows.Forms.HScrollBar();
            this.lblMaxValue = new System.Windows.Forms.Label();
            this.lblMinValue = new System.Windows.Forms.Label();
            this.pictureBox = new System.Windows.Forms.PictureBox();
            this.zoomSlider = new SymeLor.GeoMarketing.RegioControls.SliderControl();
            this.lblZoom = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.lblRightValue = new System.Windows.Forms.Label();
            this.lblLeftValue = new System.Windows.Forms.Label();
            this.lblRangeValue = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // hScrollBar1
            // 
            this.hScrollBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.hScrollBar1.Location = new System.Drawing.Point(0, 254);
            this.hScrollBar1.Name = "hScrollBar1";
            this.hScrollBar1.Size = new System.Drawing.Size(273, 17);
            this.hScrollBar1.TabIndex = 13;
            // 
            // lblMaxValue
            // 
            this.lblMaxValue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.lblMaxValue.Location = new System.Drawing.Point(30, 236);
            this.lblMaxValue.Name = "lblMaxValue";
            this.lblMaxValue.Size = new System.Drawing.Size(243, 13);
            this.lblMaxValue.TabIndex = 12;
            this.lblMaxValue.Text = "1234567899";
            this.lblMaxValue.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblMinValue
            // 
            this.lblMinValue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblMinValue.AutoSize = true;
            this.lblMinValue.Location = new System.Drawing.Point(2, 236);
            this.lblMinValue.Name = "lblMinValue";
            this.lblMinValue.Size = new System.Drawing.Size(35, 13);
            this.lblMinValue.TabIndex = 11;
            this.lblMinValue.Text = "label1";
            this.lblMinValue.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pictureBox
            // 
            this.pictureBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pictureBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBox.Location = new System.Drawing.Point(0, 31);
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.Size = new System.Drawing.Size(273, 199);
            this.pictureBox.TabIndex = 10;
            this.pictureBox.TabStop = false;
            // 
            // zoomSlider
            // 
            this.zoomSlider.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.zoomSlider.BackColor = System.Drawing.SystemColors.Control;
            this.zoomSlider.Border3DSide = System.Windows.Forms.Border3DSide.All;
            this.zoomSlider.Border3DStyle = System.Windows.Forms.Border3DStyle.Flat;
            this.zoomSlider.Location = new System.Drawing.Point(41, 281);
            this.zoomSlider.Maximum = 100;
            this.zoomSlider.Minimum = 0;
            this.zoomSlider.Name = "zoomSlider";
            this.zoomSlider.ShowToolTips = false;
            this.zoomSlider.Size = new System.Drawing.Size(176, 11);
            this.zoomSlider.TabIndex = 15;
            this.zoomSlider.TickCount = 5;
            this.zoomSlider.ToolTipSuffix = "";
            this.zoomSlider.Value = 50;
            // 
            // lblZoom
            // 
            this.lblZoom.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.lblZoom.AutoSize = true;
            this.lblZoom.Location = new System.Drawing.Point(223, 279);
            this.lblZoom.Name = "lblZoom";
            this.lblZoom.Size = new System.Drawing.Size(35, 13);
            this.lblZoom.TabIndex = 16;
            this.lblZoom.Text = "label1";
            this.lblZoom.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(1, 281);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(34, 13);
            this.label2.TabIndex = 17;
            this.label2.Text = "Zoom";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblRightValue
            // 
            this.lblRightValue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblRightValue.Location = new System.Drawing.Point(30, 14);
            this.lblRightValue.Name = "lblRightValue";
            this.lblRightValue.Size = new System.Drawing.Size(243, 13);
            this.lblRightValue.TabIndex = 19;
            this.lblRightValue.Text = "1234567899";
            this.lblRightValue.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblLeftValue
            // 
            this.lblLeftValue.AutoSize = true;
            this.lblLeftValue.Location = new System.Drawing.Point(2, 14);
            this.lblLeftValue.Name = "lblLeftValue";
            this.lblLeftValue.Size = new System.Drawing.Size(35, 13);
            this.lblLeftValue.TabIndex = 18;
            this.lblLeftValue.Text = "label1";
            this.lblLeftValue.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblRangeValue
            // 
            this.lblRangeValue.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblRangeValue.AutoSize = true;
            this.lblRangeValue.Location = new System.Drawing.Point(111, 78);
            this.lblRangeValue.Name = "lblRangeValue";
            this.lblRangeValue.Size = new System.Drawing.Size(66, 13);
            this.lblRangeValue.TabIndex = 20;
            this.lblRangeValue.Text = "RangeValue";
            this.lblRangeValue.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // HistogramControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lblRangeValue);
            this.Controls.Add(this.lblRightValue);
            this.Controls.Add(this.lblLeftValue);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.lblZoom);
            this.Controls.Add(this.zoomSlider);
            this.Controls.Add(this.hScrollBar1);
            this.Controls.Add(this.lblMaxValue);
            this.Controls.Add(this.lblMinValue);
            this.Controls.Add(this.pictureBox);
            this.Name = "HistogramControl";
            this.Size = new System.Drawing.Size(276, 304);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.HScrollBar hScrollBar1;
        private System.Windows.Forms.Label lblMaxValue;
        private System.Windows.Forms.Label lblMinValue;
        private System.Windows.Forms.PictureBox pictureBox;
        private SymeLor.GeoMarketing.RegioControls.SliderControl zoomSlider;
        private System.Windows.Forms.Label lblZoom;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label lblRightValue;
        private System.Windows.Forms.Label lblLeftValue;
        private System.Windows.Forms.Label lblRangeValue;



    }
}
