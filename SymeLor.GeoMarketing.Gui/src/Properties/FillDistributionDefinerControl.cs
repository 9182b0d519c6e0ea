/*
 * Lets the user build an ordered list of fills from the embedded fill palette. The add button, or
 * a double-click on a palette item, appends a brush built from the palette's selected brush. A
 * preview panel draws each list entry as a fixed-height strip, and double-clicking a strip removes
 * that entry. Each change resizes and repaints the preview. Changes made by the user or by
 * RemoveBrush also raise BrushesChanged, but assigning Brushes does not. PreviewMode hides the
 * preview, widens the palette and switches the button icon.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;

using SymeLor.GeoMarketing.Gui.Properties;

namespace SymeLor.GeoMarketing.Gui.Properties
{
    /// <summary>
    /// Summary description for FillDistributionDefinerControl.
    /// </summary>
    internal class FillDistributionDefinerControl : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Raised with null event args after an add or a removal; the Brushes setter does not raise
        /// it.
        /// </summary>
        public event EventHandler BrushesChanged;

        private System.ComponentModel.IContainer components;
        private SimpleFillControl fillControl1;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Panel panel2;
        private DoubleBufferedPanel pnlPreview;
        private System.Windows.Forms.Button btnAddSelected;
        /// <summary>
        /// Holds RgBrush entries in display order; entry i is drawn in the strip that starts at Y =
        /// _previewHeight * i.
        /// </summary>
        private ArrayList _brushes = new ArrayList();
        private System.Windows.Forms.ImageList imageList1;
        /// <summary>
        /// Pixel height of one preview strip, used both for painting and for mapping a click's Y
        /// back to a list index.
        /// </summary>
        private int _previewHeight = 20;
        private bool _previewMode = true;

        public FillDistributionDefinerControl()
        {
            InitializeComponent();

            // Replaces the designer's images so that index 0 is the arrow and index 1 the plus
            // icon, matching the ImageIndex values set in PreviewMode.
            this.imageList1.Images.Clear();
            this.imageList1.Images.Add(IconResources.arrow_right_16);
            this.imageList1.Images.Add(IconResources.plus_16);

            this.pnlPreview.Paint += new PaintEventHandler(pnlPreview_Paint);
            this.pnlPreview.DoubleClick += new EventHandler(pnlPreview_DoubleClick);
            this.btnAddSelected.Click += new EventHandler(btnAddSelected_Click);
            // Double-clicking a palette item adds the selected brush exactly as the button does.
            this.fillControl1.ItemDoubleClicked += new EventHandler(btnAddSelected_Click);

            initStrings();
            layoutPreview();
        }


        #region Properties

        /// <summary>
        /// gibt die gegenwaertige Fuellverteilung zurueck bzw. definiert die Fuellverteilung
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public RgBrush[] Brushes
        {
            // Returns a new array, so changing its elements' order or length does not alter the
            // stored list.
            get { return (RgBrush[])_brushes.ToArray(typeof(RgBrush)); }
            set
            {
                // The ArrayList constructor copies the array's elements and throws
                // ArgumentNullException on a null value.
                _brushes = new ArrayList(value);
                layoutPreview();
                pnlPreview.Refresh();
            }
        }

        public void ScalePalettes(bool scale)
        {
            fillControl1.ScalePalettes(scale);
        }
        #endregion

        /// <summary>
        /// legt fest, ob die Fuellverteilung bereits komponiert wurde oder ob nur Fuellungen hinzugefuegt werden koennen
        /// </summary>
        public bool PreviewMode
        {
            get { return _previewMode; }
            set
            {
                // The early return on an unchanged value avoids recomputing the layout.
                if (_previewMode == value) return;
                _previewMode = value;

                if (_previewMode)
                {
                    // In preview mode the palette gives up panel2's width plus the button's width
                    // and a 10-pixel margin; in both modes the button then sits 2 pixels right of
                    // the palette.
                    this.fillControl1.Size = new Size(this.ClientSize.Width - panel2.Width - this.btnAddSelected.Width - 10, this.fillControl1.Height);
                    this.btnAddSelected.Location = new Point(this.fillControl1.Left + this.fillControl1.Width + 2, this.btnAddSelected.Top);
                    this.btnAddSelected.ImageIndex = 0;
                    this.panel2.Visible = true;
                    this.pnlPreview.Visible = true;
                }
                else
                {
                    this.fillControl1.Size = new Size(this.ClientSize.Width - this.btnAddSelected.Width - 10, this.fillControl1.Height);
                    this.btnAddSelected.Location = new Point(this.fillControl1.Left + this.fillControl1.Width + 2, this.btnAddSelected.Top);
                    this.btnAddSelected.ImageIndex = 1;
                    this.panel2.Visible = false;
                    this.pnlPreview.Visible = false;
                }
            }
        }


        /// <summary>
        /// initialises the fill palette and adapts it to the screen resolution
        /// </summary>
        public void Init()
        {
            fillControl1.init();
            fillControl1.Init(fillControl1.SelectedBrush);

            checkResolution();
        }

        public void RemoveBrush(int index)
        {
            // Out-of-range indexes are ignored, with no repaint and no event.
            if (index < 0) return;

            if (index >= _brushes.Count) return;

            _brushes.RemoveAt(index);

            layoutPreview();
            pnlPreview.Refresh();
            raiseBrushesChanged();
        }

        private void layoutPreview()
        {
            // One strip per brush, but never shorter than panel2. For example, 5 brushes at 20
            // pixels give 100, so the preview takes panel2's 221; 15 brushes give 300, panel2
            // scrolls, and the preview narrows by a scroll bar's width so the bar does not cover
            // the strips.
            pnlPreview.Height = Math.Max(_previewHeight * _brushes.Count, panel2.Height);
            if (pnlPreview.Height > panel2.Height)
                this.pnlPreview.Width = panel2.Width - SystemInformation.VerticalScrollBarWidth;
            else
                this.pnlPreview.Width = panel2.Width;
        }

        private void initStrings()
        {
            toolTip1.SetToolTip(this.pnlPreview, GuiManager.StringTable.Get("ToolTip_RemoveFromFillDistList"));
            toolTip1.SetToolTip(this.btnAddSelected, GuiManager.StringTable.Get("ToolTip_AddColor"));
        }

        /// <summary>
        /// ueberprueft die aktuell eingestellte DPI-Einstellung
        /// bei Einstellungen mit mehr als 96DPI muessen die Buttons der Palette neu skaliert werden
        /// damit der Text ebenfalls skalier wird.
        /// </summary>
        private void checkResolution()
        {
            Graphics g = this.CreateGraphics();

            // Only a horizontal DPI above 96 triggers the palette's button recalculation.
            if (g.DpiX > 96)
            {
                fillControl1.RecalcButtonSizes();
            }

            g.Dispose();
        }


        private void raiseBrushesChanged()
        {
            if (BrushesChanged != null) BrushesChanged(this, null);
        }


        private void pnlPreview_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                for (int i = 0; i < _brushes.Count; i++)
                {
                    RgBrush b = (RgBrush)_brushes[i];

                    // Clipping keeps DrawTo, which gets only the Graphics, inside strip i; for
                    // example, i = 2 covers Y 40 to 59.
                    e.Graphics.SetClip(new Rectangle(0, _previewHeight * i, pnlPreview.Width, _previewHeight));

                    b.DrawTo(e.Graphics, PreviewBackground.White);

                    Pen p = new Pen(SystemColors.Control, 1F);
                    // Draws a separator in the control colour on the strip's last pixel row, Y =
                    // 20 * (i + 1) - 1.
                    e.Graphics.DrawLine(p, new Point(0, _previewHeight * (i + 1) - 1),
                        new Point(pnlPreview.Width, _previewHeight * (i + 1) - 1));
                    p.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Exceptions during painting are reported through GuiTools rather than propagated.
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void pnlPreview_DoubleClick(object sender, EventArgs e)
        {
            try
            {
                bool changed = false;

                // Element vom click?
                Point clientPosition = pnlPreview.PointToClient(Control.MousePosition);

                // The cursor position is read when the event is handled and divided by the strip
                // height, so Y 45 selects index 2. A click below the last strip gives an index at
                // or past Count: nothing is removed and no event is raised, but the preview is
                // still laid out and repainted.
                int index = clientPosition.Y / _previewHeight;
                if (index < _brushes.Count)
                {
                    _brushes.RemoveAt(clientPosition.Y / _previewHeight);
                    changed = true;
                }

                layoutPreview();
                pnlPreview.Refresh();

                if (changed) raiseBrushesChanged();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void btnAddSelected_Click(object sender, EventArgs e)
        {
            try
            {
                // Stores a new RgBrush constructed from the selected brush rather than the
                // selected instance itself.
                this._brushes.Add(new RgBrush(this.fillControl1.SelectedBrush));
                this.layoutPreview();
                this.pnlPreview.Refresh();

                this.raiseBrushesChanged();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }


        #region Component Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the container holding the tooltip and image list is disposed here; the base
            // class disposes the child controls.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FillDistributionDefinerControl));
            this.fillControl1 = new SimpleFillControl();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.panel2 = new System.Windows.Forms.Panel();
            this.pnlPreview = new DoubleBufferedPanel();
            this.btnAddSelected = new System.Windows.Forms.Button();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // fillControl1
            // 
            this.fillControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.fillControl1.Location = new System.Drawing.Point(3, 3);
            this.fillControl1.MinimumSize = new System.Drawing.Size(200, 100);
            this.fillControl1.Name = "fillControl1";
            this.fillControl1.Size = new System.Drawing.Size(211, 246);
            this.fillControl1.TabIndex = 1;
            // 
            // panel2
            // 
            this.panel2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel2.AutoScroll = true;
            this.panel2.BackColor = System.Drawing.Color.White;
            this.panel2.Controls.Add(this.pnlPreview);
            this.panel2.Location = new System.Drawing.Point(248, 25);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(70, 221);
            this.panel2.TabIndex = 34;
            // 
            // pnlPreview
            // 
            this.pnlPreview.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlPreview.BackColor = System.Drawing.Color.White;
            this.pnlPreview.Location = new System.Drawing.Point(0, 0);
            this.pnlPreview.Name = "pnlPreview";
            this.pnlPreview.Size = new System.Drawing.Size(67, 188);
            this.pnlPreview.TabIndex = 0;
            // 
            // btnAddSelected
            // 
            this.btnAddSelected.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAddSelected.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnAddSelected.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnAddSelected.ForeColor = System.Drawing.SystemColors.Control;
            this.btnAddSelected.ImageIndex = 0;
            this.btnAddSelected.ImageList = this.imageList1;
            this.btnAddSelected.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnAddSelected.Location = new System.Drawing.Point(220, 214);
            this.btnAddSelected.Name = "btnAddSelected";
            this.btnAddSelected.Size = new System.Drawing.Size(22, 24);
            this.btnAddSelected.TabIndex = 3;
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "arrow_right_16.png");
            this.imageList1.Images.SetKeyName(1, "plus_16.png");
            // 
            // FillDistributionDefinerControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.btnAddSelected);
            this.Controls.Add(this.fillControl1);
            this.MinimumSize = new System.Drawing.Size(305, 129);
            this.Name = "FillDistributionDefinerControl";
            this.Size = new System.Drawing.Size(323, 260);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
