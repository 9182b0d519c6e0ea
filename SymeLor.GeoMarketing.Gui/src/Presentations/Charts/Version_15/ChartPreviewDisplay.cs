/*
 * Renders a chart preview into a cached bitmap and paints it onto an inner panel. One Init
 * overload sets the source: either a ChartPresentation, or a ChartElement together with a document
 * data source that SetDocumentChartDataSource can later replace; each overload clears the other
 * source. UpdatePreview discards the old bitmap, checks that there is something to draw, asks the
 * source for a bitmap the size of the panel and refreshes, after which the panel's Paint handler
 * draws it. The panel is kept the same size as the control, so the next UpdatePreview renders at
 * the control's current size.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Presentations.Charts.Version_15
{
    internal class ChartPreviewDisplay : UserControl
    {
        #region Variables

        /// <summary>
        /// Owned by this control: replaced on each successful UpdatePreview, disposed before
        /// replacement and in Dispose, and null when nothing should be drawn.
        /// </summary>
        private Bitmap _bmpPreview;
        private ChartPresentation _chartPresentation;
        private ChartElement _chartElement;

        private ChartPresentationDescription15 _presentationData;
        /// <summary>
        /// Passed only to ChartElement.Preview15; the presentation branch of UpdatePreview does not
        /// read it.
        /// </summary>
        private object _documentChartSource;

        #endregion

        #region Constructor

        public ChartPreviewDisplay()
        {
            InitializeComponent();

            // Without GuiManager.Instance neither handler is attached, so the panel never draws a
            // preview and keeps its designer size.
            if (GuiManager.Instance == null)
                return;

            this.SizeChanged += handle_ChartPreview_SizeChanged;
            this.pnlPreview.Paint += handle_pnlPreview_Paint;
        }

        #endregion

        #region Override

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            // The cached bitmap is released whenever Dispose runs, whatever the disposing flag.
            if (_bmpPreview != null)
            {
                _bmpPreview.Dispose();
                _bmpPreview = null;
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Presentation - Methods

        public void Init(ChartPresentation chartPresentation, ChartPresentationDescription15 presentationData)
        {
            _chartPresentation = chartPresentation;
            _presentationData = presentationData;
            _chartElement = null;
        }

        /// <summary>
        /// chartElement must not be null, since its DataSource is read here as the starting
        /// document source; a later SetDocumentChartDataSource call overrides it.
        /// </summary>
        public void Init(ChartElement chartElement, ChartPresentationDescription15 presentationData)
        {
            _chartPresentation = null;
            _presentationData = presentationData;
            _chartElement = chartElement;
            _documentChartSource = chartElement.DataSource;
        }

        public void SetDocumentChartDataSource(object dataSource)
        {
            _documentChartSource = dataSource;
        }

        public void UpdatePreview()
        {
            // In element mode without a data source this returns before the old bitmap is
            // disposed, so whatever preview was last drawn stays on screen.
            if (_chartElement != null && _documentChartSource == null)
            {
                return;
            }

            // From here on every early return leaves the bitmap null, so the panel paints empty.
            if (_bmpPreview != null)
            {
                _bmpPreview.Dispose();
                _bmpPreview = null;
            }

            // A zero-sized panel cannot produce a bitmap, so no rendering is attempted.
            if (pnlPreview.Width == 0 || pnlPreview.Height == 0)
                return;

            if (_presentationData == null)
                return;

            // When the description has data series, at least one must have columns; for example,
            // three series none of which has columns end here with a blank preview. Without data
            // series the check is skipped.
            if (_presentationData.HasDataSeries)
            {
                bool bFoundColumns = false;

                for (int i = 0; i < _presentationData.DataSeries.Length; i++)
                {
                    if (_presentationData.DataSeries[i].HasColumns)
                    {
                        bFoundColumns = true;
                        break;
                    }
                }

                if (bFoundColumns == false)
                    return;
            }

            // Presentation mode is checked first; if both sources are null, no bitmap is created
            // and the refresh shows an empty panel.
            if (_chartPresentation != null)
            {
                _bmpPreview = _chartPresentation.Preview15(_presentationData, pnlPreview.Size, true, 0);
            }
            else if (_chartElement != null)
            {
                _bmpPreview = _chartElement.Preview15(_presentationData, this._documentChartSource, pnlPreview.Size);
            }

            // Refresh invalidates and repaints the control and its children at once, so the
            // panel's Paint handler draws the new bitmap immediately.
            this.Refresh();
        }
        #endregion

        #region Events

        private void handle_pnlPreview_Paint(object sender, PaintEventArgs e)
        {
            if (_bmpPreview == null)
                return;

            // The bitmap is drawn stretched to the panel's current size; it maps one-to-one when
            // the panel has not been resized since the last UpdatePreview.
            e.Graphics.DrawImage(_bmpPreview, 0, 0, pnlPreview.Size.Width, pnlPreview.Size.Height);
        }

        private void handle_ChartPreview_SizeChanged(object sender, EventArgs e)
        {
            // Keeps the panel filling the whole control; no new bitmap is rendered here, so until
            // UpdatePreview runs, Paint stretches the old one.
            this.pnlPreview.Width = this.Width;
            this.pnlPreview.Height = this.Height;
        }

        #endregion


        #region Component Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel pnlPreview;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlPreview = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // pnlPreview
            // 
            this.pnlPreview.BackColor = System.Drawing.SystemColors.Window;
            this.pnlPreview.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlPreview.Location = new System.Drawing.Point(0, 0);
            this.pnlPreview.Name = "pnlPreview";
            this.pnlPreview.Size = new System.Drawing.Size(150, 150);
            this.pnlPreview.TabIndex = 0;
            // 
            // ChartPreview
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnlPreview);
            this.Name = "ChartPreview";
            this.ResumeLayout(false);

        }
        #endregion
    }
}
