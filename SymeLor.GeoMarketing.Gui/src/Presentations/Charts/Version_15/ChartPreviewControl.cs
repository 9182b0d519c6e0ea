/*
 * Wraps a chart preview area and a chart type selector in one control, with the preview above the
 * selector. The Init overloads, UpdatePreview and SetDocumentChartDataSource pass straight through
 * to the inner ChartPreviewDisplay, so the host must call one Init overload before UpdatePreview
 * to get a picture. The selector is exposed through a read-only property so callers can work with
 * it directly. Resizing is handled in code, which re-places both children whenever the control's
 * size changes.
 */
using System;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Presentations.Charts.Version_15
{
    internal class ChartPreviewControl : UserControl
    {
        #region Constructor

        /// <summary>
        /// The resize handler is attached only when GuiManager.Instance exists; otherwise the
        /// children keep the fixed positions and sizes set in InitializeComponent.
        /// </summary>
        public ChartPreviewControl()
        {
            InitializeComponent();

            if (GuiManager.Instance == null)
                return;

            this.SizeChanged += handle_ChartPreviewControl_SizeChanged;
        }
        #endregion

        #region Override

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Presentation - Methods

        /// <summary>
        /// Either overload chooses what the preview renders from; the inner display keeps only the
        /// source from the most recent call.
        /// </summary>
        public void Init(ChartPresentation chartPresentation, ChartPresentationDescription15 presentationData)
        {
            chartPreviewDisplay.Init(chartPresentation, presentationData);
        }

        public void Init(ChartElement chartElement, ChartPresentationDescription15 presentationData)
        {
            chartPreviewDisplay.Init(chartElement, presentationData);
        }

        public void UpdatePreview()
        {
            chartPreviewDisplay.UpdatePreview();
        }

        public void SetDocumentChartDataSource(object dataSource)
        {
            chartPreviewDisplay.SetDocumentChartDataSource(dataSource);
        }

        public ChartTypeSelectorControl ChartTypeSelectorControl
        {
            get
            {
                return this.chartTypeSelectorControl1;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Keeps a 3-pixel margin around and between the children, leaving the selector at its
        /// current height and giving the preview all of the remaining height.
        /// </summary>
        private void handle_ChartPreviewControl_SizeChanged(object sender, EventArgs e)
        {
            this.chartPreviewDisplay.Location = new System.Drawing.Point(3, 3);
            // Example: at the designer size 272x257 with a 67-high selector, the preview becomes
            // 266x184 at (3,3), so its Bottom is 187 and the selector goes to (3,190), matching
            // the designer layout.
            this.chartPreviewDisplay.Size = new System.Drawing.Size(this.Width - 6, this.Height - this.chartTypeSelectorControl1.Height - 6);

            // Must follow the preview sizing, because the selector's top is taken from the
            // preview's new Bottom.
            this.chartTypeSelectorControl1.Location = new System.Drawing.Point(3, this.chartPreviewDisplay.Bottom + 3);
            this.chartTypeSelectorControl1.Size = new System.Drawing.Size(this.Width - 6, this.chartTypeSelectorControl1.Height);
        }

        #endregion


        #region Component Designer generated code
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private ChartPreviewDisplay chartPreviewDisplay;
        private ChartTypeSelectorControl chartTypeSelectorControl1;

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.chartTypeSelectorControl1 = new ChartTypeSelectorControl();
            this.chartPreviewDisplay = new ChartPreviewDisplay();
            this.SuspendLayout();
            // 
            // chartTypeSelectorControl1
            // 
            this.chartTypeSelectorControl1.Location = new System.Drawing.Point(3, 190);
            this.chartTypeSelectorControl1.Name = "chartTypeSelectorControl1";
            this.chartTypeSelectorControl1.Size = new System.Drawing.Size(266, 67);
            this.chartTypeSelectorControl1.TabIndex = 3;
            // 
            // chartPreviewDisplay
            // 
            this.chartPreviewDisplay.Location = new System.Drawing.Point(3, 3);
            this.chartPreviewDisplay.Name = "chartPreviewDisplay";
            this.chartPreviewDisplay.Size = new System.Drawing.Size(266, 181);
            this.chartPreviewDisplay.TabIndex = 2;
            // 
            // ChartPreviewControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.chartTypeSelectorControl1);
            this.Controls.Add(this.chartPreviewDisplay);
            this.Name = "ChartPreviewControl";
            this.Size = new System.Drawing.Size(272, 257);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
