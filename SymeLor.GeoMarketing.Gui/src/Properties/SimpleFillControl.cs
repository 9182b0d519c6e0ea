/*
 * A WinForms user control for choosing a fill brush. It offers four tabbed palettes (solid colors,
 * gradients, patterns, textures), a transparency slider with a matching percent text box, a
 * fore/back color selector and a preview panel. Every edit works on one shared RgBrush in
 * _SelectedBrush. A palette selection replaces that brush and resets the other palettes, while the
 * slider, text box, color selector and preview-click dialogs change it in place; each path then
 * repaints the preview and raises BrushChanged. Callers set a brush through Init or SelectedBrush.
 * Palette double-clicks are forwarded as ItemDoubleClicked only after init has been called.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Infragistics.Win.UltraWinTabControl;
using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Api;
using System.Resources;

namespace SymeLor.GeoMarketing.Gui.Properties
{
    class SimpleFillControl : UserControl
    {
        /// <summary>
        /// Raised with this control as sender, whichever palette was double-clicked, and only once
        /// init has subscribed to the palettes.
        /// </summary>
        public event EventHandler ItemDoubleClicked;
        /// <summary>
        /// Raised through fireBrushChanged with null event args, so handlers must not read e.
        /// </summary>
        public event EventHandler BrushChanged;

        /// <summary>
        /// The brush every handler reads and edits. Palette selections swap in a new RgBrush, while
        /// the transparency, color and preview-click handlers mutate this instance in place.
        /// </summary>
        [NonSerialized]
        private RgBrush _SelectedBrush = new RgBrush();
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public RgBrush SelectedBrush
        {
            get { return _SelectedBrush; }
            set
            {
                // Setting a brush goes through the same path as Init, so a null value keeps the
                // current brush but still re-applies the slider enable state and repaints.
                Init(value);
            }
        }

        public SimpleFillControl()
        {
            InitializeComponent();

            if (GuiManager.Instance == null) //Design mode
                return;

            // The tab is found by its key, which InitializeComponent sets to "Texture".
            // ShowAdvancedFillOptions(true) makes index 3, this same tab, visible again.
            this.ultraTabControl2.Tabs["Texture"].Visible = false;
        }

        public void ScalePalettes(bool scale)
        {
            // Passes the flag to the gradient, pattern and texture palettes; the solid color
            // palette is not affected.
            this.gradientControl1.ScalePalette = scale;
            this.patternControl1.ScalePalette = scale;
            this.textureControl1.ScalePalette = scale;
        }

        public void ShowAdvancedFillOptions(bool show)
        {
            // Indexes follow the AddRange order: 0 Solid, 1 Gradient, 2 Pattern, 3 Texture. Only
            // the Solid tab stays visible whatever the flag is.
            this.ultraTabControl2.Tabs[1].Visible = show;
            this.ultraTabControl2.Tabs[2].Visible = show;
            this.ultraTabControl2.Tabs[3].Visible = show;
        }

        public void Init(RgBrush brush)
        {
            // A null brush skips tab selection and brush replacement, so the steps after this
            // block act on the brush already held.
            if ( brush != null )
            {
                if (brush.Type == RegioBrushType.Gradient)
                {
                    ultraTabControl2.Tabs["Gradient"].Active = true;
                    ultraTabControl2.Tabs["Gradient"].Selected = true;
                    // A Hand cursor is set only for Solid and Pattern, the two types whose preview
                    // click opens an editor in pnlBrushPreview_MouseUp.
                    pnlBrushPreview.Cursor = Cursors.Default;
                }
                else if (brush.Type == RegioBrushType.Pattern)
                {
                    ultraTabControl2.Tabs["Pattern"].Active = true;
                    ultraTabControl2.Tabs["Pattern"].Selected = true;
                    pnlBrushPreview.Cursor = Cursors.Hand;
                }
                else if (brush.Type == RegioBrushType.Solid)
                {
                    ultraTabControl2.Tabs["Solid"].Active = true;
                    ultraTabControl2.Tabs["Solid"].Selected = true;
                    pnlBrushPreview.Cursor = Cursors.Hand;
                }
                else if (brush.Type == RegioBrushType.Texture)
                {
                    ultraTabControl2.Tabs["Texture"].Active = true;
                    ultraTabControl2.Tabs["Texture"].Selected = true;
                    pnlBrushPreview.Cursor = Cursors.Default;
                }

                // Gradient and pattern brushes push their two colors into the selector and both
                // palettes. The slider is set to 0 without reading the brush's alpha.
                if (brush.Type == RegioBrushType.Gradient || brush.Type == RegioBrushType.Pattern)
                {
                    this.fbcsGradient.Foreground = brush.ForeColor; 
                    this.fbcsGradient.Background = brush.BackColor; 

                    this.gradientControl1.SetPaletteForeColor(brush.ForeColor);
                    this.gradientControl1.SetPaletteBackColor(brush.BackColor);

                    this.patternControl1.SetPaletteForeColor(brush.ForeColor);
                    this.patternControl1.SetPaletteBackColor(brush.BackColor);

                    this.scTransparence.Value = 0;
                    // The caller's instance is stored without copying, so later slider and color
                    // edits change the caller's object as well.
                    this._SelectedBrush = brush;
                }
                else
                {
                    // The slider holds transparency as 255 minus alpha. For example, a ForeColor
                    // alpha of 204 gives 51, which the slider handler would show as "20 %".
                    scTransparence.Value = 255 - brush.ForeColor.A; 
                    this._SelectedBrush = brush;
                }
            }

            // Texture brushes have no transparency edit, so the slider and text box are disabled.
            // Any other type re-enables them.
            if (_SelectedBrush.Type == RegioBrushType.Texture)
            {
                this.scTransparence.Enabled = false;
                this.tbTransparency.Enabled = false;
            }
            else
            {
                this.scTransparence.Enabled = true;
                this.tbTransparency.Enabled = true;
            }

            pnlBrushPreview.Refresh();
        }

        /// <summary>
        /// Re-entrance guard between the slider and text box handlers. Each one sets the other
        /// control's value while this is true, so the other handler returns at once instead of
        /// echoing the change back.
        /// </summary>
        private bool _Changing;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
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
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab1 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab2 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab3 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab4 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SimpleFillControl));
            this.ultraTabPageControl6 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.ultraTabPageControl7 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.ultraTabPageControl8 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.ultraTabPageControl9 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.scTransparence = new SymeLor.GeoMarketing.RegioControls.SliderControl();
            this.label1 = new System.Windows.Forms.Label();
            this.ultraTabControl2 = new Infragistics.Win.UltraWinTabControl.UltraTabControl();
            this.ultraTabSharedControlsPage2 = new Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage();
            this.tbTransparency = new System.Windows.Forms.TextBox();
            this.fbcsGradient = new ForeBackColorSelector();
            this.pnlBrushPreview = new SymeLor.GeoMarketing.Gui.Properties.DoubleBufferedPanel();
            this.colorControl1 = new ColorControl();
            this.gradientControl1 = new GradientControl();
            this.patternControl1 = new PatternControl();
            this.textureControl1 = new TextureControl();
            this.ultraTabPageControl6.SuspendLayout();
            this.ultraTabPageControl7.SuspendLayout();
            this.ultraTabPageControl8.SuspendLayout();
            this.ultraTabPageControl9.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl2)).BeginInit();
            this.ultraTabControl2.SuspendLayout();
            this.SuspendLayout();
            // 
            // ultraTabPageControl6
            // 
            this.ultraTabPageControl6.Controls.Add(this.colorControl1);
            resources.ApplyResources(this.ultraTabPageControl6, "ultraTabPageControl6");
            this.ultraTabPageControl6.Name = "ultraTabPageControl6";
            // 
            // ultraTabPageControl7
            // 
            this.ultraTabPageControl7.Controls.Add(this.gradientControl1);
            resources.ApplyResources(this.ultraTabPageControl7, "ultraTabPageControl7");
            this.ultraTabPageControl7.Name = "ultraTabPageControl7";
            // 
            // ultraTabPageControl8
            // 
            this.ultraTabPageControl8.Controls.Add(this.patternControl1);
            resources.ApplyResources(this.ultraTabPageControl8, "ultraTabPageControl8");
            this.ultraTabPageControl8.Name = "ultraTabPageControl8";
            // 
            // ultraTabPageControl9
            // 
            this.ultraTabPageControl9.Controls.Add(this.textureControl1);
            resources.ApplyResources(this.ultraTabPageControl9, "ultraTabPageControl9");
            this.ultraTabPageControl9.Name = "ultraTabPageControl9";
            // 
            // scTransparence
            // 
            resources.ApplyResources(this.scTransparence, "scTransparence");
            this.scTransparence.Border3DSide = System.Windows.Forms.Border3DSide.All;
            this.scTransparence.Border3DStyle = System.Windows.Forms.Border3DStyle.Flat;
            this.scTransparence.Maximum = 255;
            this.scTransparence.Minimum = 0;
            this.scTransparence.Name = "scTransparence";
            this.scTransparence.ShowToolTips = false;
            this.scTransparence.TickCount = 5;
            this.scTransparence.ToolTipSuffix = global::SymeLor.GeoMarketing.Gui.FormulaResources.String1;
            this.scTransparence.Value = 0;
            this.scTransparence.ValueChanged += new SymeLor.GeoMarketing.RegioControls.SliderControl.ValueChangedEventHandler(this.scTransparence_ValueChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // ultraTabControl2
            // 
            resources.ApplyResources(this.ultraTabControl2, "ultraTabControl2");
            this.ultraTabControl2.Controls.Add(this.ultraTabSharedControlsPage2);
            this.ultraTabControl2.Controls.Add(this.ultraTabPageControl6);
            this.ultraTabControl2.Controls.Add(this.ultraTabPageControl7);
            this.ultraTabControl2.Controls.Add(this.ultraTabPageControl8);
            this.ultraTabControl2.Controls.Add(this.ultraTabPageControl9);
            this.ultraTabControl2.Name = "ultraTabControl2";
            this.ultraTabControl2.SharedControlsPage = this.ultraTabSharedControlsPage2;
            ultraTab1.Key = "Solid";
            ultraTab1.TabPage = this.ultraTabPageControl6;
            resources.ApplyResources(ultraTab1, "ultraTab1");
            ultraTab1.ForceApplyResources = "";
            ultraTab2.Key = "Gradient";
            ultraTab2.TabPage = this.ultraTabPageControl7;
            resources.ApplyResources(ultraTab2, "ultraTab2");
            ultraTab2.ForceApplyResources = "";
            ultraTab3.Key = "Pattern";
            ultraTab3.TabPage = this.ultraTabPageControl8;
            resources.ApplyResources(ultraTab3, "ultraTab3");
            ultraTab3.ForceApplyResources = "";
            ultraTab4.Key = "Texture";
            ultraTab4.TabPage = this.ultraTabPageControl9;
            resources.ApplyResources(ultraTab4, "ultraTab4");
            ultraTab4.ForceApplyResources = "";
            this.ultraTabControl2.Tabs.AddRange(new Infragistics.Win.UltraWinTabControl.UltraTab[] {
            ultraTab1,
            ultraTab2,
            ultraTab3,
            ultraTab4});
            this.ultraTabControl2.SelectedTabChanged += new Infragistics.Win.UltraWinTabControl.SelectedTabChangedEventHandler(this.ultraTabControl2_SelectedTabChanged);
            // 
            // ultraTabSharedControlsPage2
            // 
            resources.ApplyResources(this.ultraTabSharedControlsPage2, "ultraTabSharedControlsPage2");
            this.ultraTabSharedControlsPage2.Name = "ultraTabSharedControlsPage2";
            // 
            // tbTransparency
            // 
            resources.ApplyResources(this.tbTransparency, "tbTransparency");
            this.tbTransparency.Name = "tbTransparency";
            this.tbTransparency.TextChanged += new System.EventHandler(this.tbTransparency_TextChanged);
            // 
            // fbcsGradient
            // 
            resources.ApplyResources(this.fbcsGradient, "fbcsGradient");
            this.fbcsGradient.Background = System.Drawing.Color.White;
            this.fbcsGradient.Cursor = System.Windows.Forms.Cursors.Hand;
            this.fbcsGradient.Foreground = System.Drawing.Color.Black;
            this.fbcsGradient.Name = "fbcsGradient";
            this.fbcsGradient.ForegroundChanged += new System.EventHandler(this.fbcsGradient_ForegroundChanged);
            this.fbcsGradient.BackgroundChanged += new System.EventHandler(this.fbcsGradient_BackgroundChanged);
            // 
            // pnlBrushPreview
            // 
            resources.ApplyResources(this.pnlBrushPreview, "pnlBrushPreview");
            this.pnlBrushPreview.BackColor = System.Drawing.Color.Orchid;
            this.pnlBrushPreview.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlBrushPreview.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pnlBrushPreview.Name = "pnlBrushPreview";
            this.pnlBrushPreview.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlBrushPreview_Paint);
            this.pnlBrushPreview.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pnlBrushPreview_MouseUp);
            // 
            // colorControl1
            // 
            resources.ApplyResources(this.colorControl1, "colorControl1");
            this.colorControl1.BackColor = System.Drawing.SystemColors.Control;
            this.colorControl1.ButtonSize = 14;
            this.colorControl1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.colorControl1.Name = "colorControl1";
            this.colorControl1.SelectedColor = System.Drawing.Color.White;
            this.colorControl1.ShowSelected = false;
            this.colorControl1.ColorSelected += new System.EventHandler(this.colorControl1_ColorSelected);
            // 
            // gradientControl1
            // 
            this.gradientControl1.BackColor = System.Drawing.SystemColors.Control;
            this.gradientControl1.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this.gradientControl1, "gradientControl1");
            this.gradientControl1.GradientButtonSize = 34;
            this.gradientControl1.MappingMode = true;
            this.gradientControl1.Name = "gradientControl1";
            this.gradientControl1.ScalePalette = false;
            this.gradientControl1.ShowSelected = false;
            this.gradientControl1.GradientSelected += new System.EventHandler(this.gradientControl1_GradientSelected);
            // 
            // patternControl1
            // 
            this.patternControl1.BackColor = System.Drawing.SystemColors.Control;
            this.patternControl1.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this.patternControl1, "patternControl1");
            this.patternControl1.Name = "patternControl1";
            this.patternControl1.PatternButtonSize = 34;
            this.patternControl1.ScalePalette = false;
            this.patternControl1.ShowSelected = false;
            this.patternControl1.PatternSelected += new System.EventHandler(this.patternControl1_PatternSelected);
            // 
            // textureControl1
            // 
            this.textureControl1.BackColor = System.Drawing.SystemColors.Control;
            this.textureControl1.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this.textureControl1, "textureControl1");
            this.textureControl1.Name = "textureControl1";
            this.textureControl1.ScalePalette = false;
            this.textureControl1.ShowSelected = false;
            this.textureControl1.TextureButtonSize = 34;
            this.textureControl1.TextureSelected += new System.EventHandler(this.textureControl1_TextureSelected);
            // 
            // SimpleFillControl
            // 
            this.Controls.Add(this.tbTransparency);
            this.Controls.Add(this.fbcsGradient);
            this.Controls.Add(this.scTransparence);
            this.Controls.Add(this.pnlBrushPreview);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.ultraTabControl2);
            this.MinimumSize = new System.Drawing.Size(200, 100);
            this.Name = "SimpleFillControl";
            resources.ApplyResources(this, "$this");
            this.ultraTabPageControl6.ResumeLayout(false);
            this.ultraTabPageControl7.ResumeLayout(false);
            this.ultraTabPageControl8.ResumeLayout(false);
            this.ultraTabPageControl9.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl2)).EndInit();
            this.ultraTabControl2.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private ForeBackColorSelector fbcsGradient;
        private SymeLor.GeoMarketing.RegioControls.SliderControl scTransparence;
        private DoubleBufferedPanel pnlBrushPreview;
        private System.Windows.Forms.Label label1;
        private Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl2;
        private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage2;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl6;
        private ColorControl colorControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl7;
        private GradientControl gradientControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl8;
        private PatternControl patternControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl9;
        private TextureControl textureControl1;
        private System.Windows.Forms.TextBox tbTransparency;
        private System.ComponentModel.Container components = null;

        #endregion

        /// <summary>
        /// Builds a fresh solid brush from the picked color and re-enables the transparency
        /// controls, which a texture choice may have disabled.
        /// </summary>
        private void colorControl1_ColorSelected(object sender, EventArgs e)
        {
            try
            {
                this.scTransparence.Enabled = true;
                this.tbTransparency.Enabled = true;
                this.label1.Enabled = true;
                _SelectedBrush = new RgBrush();
                _SelectedBrush.ForeColor = colorControl1.SelectedColor;
                _SelectedBrush.Type = RegioBrushType.Solid;
                fireBrushChanged();
                pnlBrushPreview.Cursor = Cursors.Hand;
                // When the slider already holds the matching value, the preview is refreshed
                // directly. Otherwise the refresh is left to the assignment below and the slider's
                // change handler.
                if ((255 - colorControl1.SelectedColor.A) == scTransparence.Value)
                {
                    pnlBrushPreview.Refresh();
                }
                scTransparence.Value = (255 - colorControl1.SelectedColor.A);
                // Clearing the other palettes leaves the solid palette as the only one showing a
                // choice.
                gradientControl1.reset();
                patternControl1.reset();
                textureControl1.reset();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void pnlBrushPreview_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                if (_SelectedBrush != null)
                {
                    // The clip leaves out the panel's last pixel column and row, so the brush is
                    // drawn only inside that area.
                    e.Graphics.SetClip(new Rectangle(0, 0, pnlBrushPreview.Width - 1, pnlBrushPreview.Height - 1));
                    _SelectedBrush.DrawTo(e.Graphics, PreviewBackground.ControlColor);
                    e.Graphics.ResetClip();
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Turns the slider value (0 to 255, transparency) into alpha 255 - Value. Solid brushes
        /// change only ForeColor, gradients change both colors, and patterns change only BackColor.
        /// Any other type keeps its colors, but the text box and preview still update. For example,
        /// Value 128 gives alpha 127 and the text box shows 128 / 255 * 100 = 50.2, rounded to "50
        /// %".
        /// </summary>
        private void scTransparence_ValueChanged(int Value)
        {
            try
            {
                if (!_Changing)
                {
                    _Changing = true;
                    if (_SelectedBrush.Type == RegioBrushType.Solid)
                        _SelectedBrush.ForeColor = Color.FromArgb(255 - Value, _SelectedBrush.ForeColor);
                    else if (_SelectedBrush.Type == RegioBrushType.Gradient)
                    {
                        _SelectedBrush.ForeColor = Color.FromArgb(255 - Value, _SelectedBrush.ForeColor);
                        _SelectedBrush.BackColor = Color.FromArgb(255 - Value, _SelectedBrush.BackColor);
                    }
                    else if (_SelectedBrush.Type == RegioBrushType.Pattern)
                    {
                        _SelectedBrush.BackColor = Color.FromArgb(255 - Value, _SelectedBrush.BackColor);
                    }

                    this.tbTransparency.Text = ((int)Math.Round((double)(Value / 255f * 100f), 0)).ToString() + " %";

                    pnlBrushPreview.Refresh();
                    fireBrushChanged();
                    // The flag is cleared only after the text box has been written, so its
                    // TextChanged handler has already returned without acting.
                    _Changing = false;
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Reads the percent text back into the slider, accepting input with or without a "%" sign
        /// and surrounding spaces.
        /// </summary>
        private void tbTransparency_TextChanged(object sender, EventArgs e)
        {
            if (!_Changing)
            {
                _Changing = true;

                String text = this.tbTransparency.Text;
                if (text.Contains("%"))
                    text = text.Replace("%", "");
                text = text.Trim();

                int val = -1;

                if (int.TryParse(text, out val))
                {

                    if (scTransparence.Value != val)
                    {
                       
                        // Percent input is clamped to 0 to 100 before scaling. For example, "150
                        // %" becomes 100, which sets the slider to 255 (alpha 0), and "40" sets it
                        // to round(40 * 255 / 100) = 102 (alpha 153).
                        val = Math.Max(0, Math.Min(100, val));

                        scTransparence.Value = (int)Math.Round((double)(val * 255f / 100f), 0);

                        // Applies the same per-type alpha rule as the slider handler. It is
                        // repeated here because the slider handler returns early while _Changing
                        // is set.
                        if (_SelectedBrush.Type == RegioBrushType.Solid)
                            _SelectedBrush.ForeColor = Color.FromArgb(255 - scTransparence.Value, _SelectedBrush.ForeColor);
                        else if (_SelectedBrush.Type == RegioBrushType.Gradient)
                        {
                            _SelectedBrush.ForeColor = Color.FromArgb(255 - scTransparence.Value, _SelectedBrush.ForeColor);
                            _SelectedBrush.BackColor = Color.FromArgb(255 - scTransparence.Value, _SelectedBrush.BackColor);
                        }
                        else if (_SelectedBrush.Type == RegioBrushType.Pattern)
                            _SelectedBrush.BackColor = Color.FromArgb(255 - scTransparence.Value, _SelectedBrush.BackColor);
                        
                        pnlBrushPreview.Refresh();
                        fireBrushChanged();
                    }
                   
                }
                else
                {
                    //keep old value
                    this.tbTransparency.Text = ((int)Math.Round((double)(scTransparence.Value / 255f * 100f), 0)).ToString() + " %";
                }
                // Cleared on both the parsed and the unparsed path, so the next edit in either
                // control is handled again.
                _Changing = false;
            }
        }

        private void gradientControl1_GradientSelected(object sender, EventArgs e)
        {
            try
            {
                this.scTransparence.Enabled = true;
                this.tbTransparency.Enabled = true;
                this.label1.Enabled = true;
                // The slider is reset before the new brush is stored, so any slider-driven alpha
                // change lands on the outgoing brush, not on the palette's new one.
                scTransparence.Value = 0;
                this._SelectedBrush = new RgBrush(gradientControl1.SelectedBrush);
                pnlBrushPreview.Cursor = Cursors.Default;
                // The selector takes the new gradient's colors, which keeps its later edits in
                // step with the brush.
                this.fbcsGradient.Foreground = this._SelectedBrush.ForeColor;
                this.fbcsGradient.Background = this._SelectedBrush.BackColor;
                fireBrushChanged();
                this.pnlBrushPreview.Refresh();
                this.colorControl1.Reset();
                this.patternControl1.reset();
                this.textureControl1.reset();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void patternControl1_PatternSelected(object sender, EventArgs e)
        {
            try
            {
                this.scTransparence.Enabled = true;
                this.tbTransparency.Enabled = true;
                this.label1.Enabled = true;
                scTransparence.Value = 0;
                // A new brush is built from the palette's choice, so later in-place edits do not
                // touch the palette's own brush object.
                _SelectedBrush = new RgBrush(patternControl1.SelectedBrush);
                pnlBrushPreview.Cursor = Cursors.Hand;
                this.fbcsGradient.Foreground = this._SelectedBrush.ForeColor;
                this.fbcsGradient.Background = this._SelectedBrush.BackColor;
                fireBrushChanged();
                pnlBrushPreview.Refresh();
                gradientControl1.reset();
                colorControl1.Reset();
                textureControl1.reset();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void textureControl1_TextureSelected(object sender, EventArgs e)
        {
            try
            {
                // Texture brushes take no transparency, so the slider, text box and label are all
                // disabled until another palette choice re-enables them.
                this.scTransparence.Enabled = false;
                this.tbTransparency.Enabled = false;
                this.label1.Enabled = false;
                // The slider and color selector are left unchanged here, since textures use
                // neither.
                _SelectedBrush = new RgBrush(textureControl1.SelectedBrush);
                pnlBrushPreview.Cursor = Cursors.Default;
                fireBrushChanged();
                pnlBrushPreview.Refresh();
                gradientControl1.reset();
                patternControl1.reset();
                colorControl1.Reset();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        // pnlBrushPreview used to edit ForeColor of solid brush or ForeColor AND BackColor of pattern brush
        private void pnlBrushPreview_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                // Only solid and pattern brushes open an editor. Clicks on gradient or texture
                // previews do nothing, which matches the Default cursor Init and the palette
                // handlers set for them.
                if (_SelectedBrush != null)
                {
                    if (_SelectedBrush.Type == RegioBrushType.Solid)
                    {   
                        ColorPicker picker = new ColorPicker();
                        picker.CurrentColor = _SelectedBrush.ForeColor;
                        picker.Location = getLocation(picker);
                        DialogResult result = picker.ShowDialog(this);
                        if (result == DialogResult.OK)
                        {
                            _SelectedBrush.ForeColor = picker.CurrentColor;
                            fireBrushChanged();
                            pnlBrushPreview.Refresh();
                            // Syncs the slider to the alpha chosen in the picker. For example, a
                            // fully opaque pick (alpha 255) moves it to 0.
                            scTransparence.Value = 255 - _SelectedBrush.ForeColor.A;
                        }
                    }
                    else if (_SelectedBrush.Type == RegioBrushType.Pattern)
                    {
                        PatternDefinerForm patternDefiner = new PatternDefinerForm();
                        // The dialog receives the current brush object itself. On OK its
                        // SelectedBrush replaces ours, while on cancel the existing brush is kept.
                        patternDefiner.SelectedBrush = _SelectedBrush;
                        patternDefiner.Location = getLocation(patternDefiner);
                        if (patternDefiner.ShowDialog(this) == DialogResult.OK)
                        {
                            _SelectedBrush = patternDefiner.SelectedBrush;
                            fireBrushChanged();
                            pnlBrushPreview.Refresh();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void ultraTabControl2_SelectedTabChanged(object sender, SelectedTabChangedEventArgs e)
        {
            try
            {
                // The color selector is shown only on the Gradient and Pattern tabs, matched by
                // the tab keys set in InitializeComponent.
                if (e.Tab.Key == "Gradient" || e.Tab.Key == "Pattern")
                    this.fbcsGradient.Visible = true;
                else
                    this.fbcsGradient.Visible = false;
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void fbcsGradient_ForegroundChanged(object sender, EventArgs e)
        {
            try
            {
                // Both colors are copied even though only one changed, so the brush always matches
                // the selector's pair.
                if (_SelectedBrush.Type == RegioBrushType.Gradient || _SelectedBrush.Type == RegioBrushType.Pattern)
                {
                    this._SelectedBrush.ForeColor = this.fbcsGradient.Foreground;
                    this._SelectedBrush.BackColor = this.fbcsGradient.Background; 
                }

                // The palettes are recolored even when the current brush is solid or texture, so
                // the next gradient or pattern picked from them uses the selector's colors.
                this.gradientControl1.SetPaletteForeColor(fbcsGradient.Foreground);
                this.patternControl1.SetPaletteForeColor(fbcsGradient.Foreground);
                this.gradientControl1.SetPaletteBackColor(fbcsGradient.Background);
                this.patternControl1.SetPaletteBackColor(fbcsGradient.Background);

                fireBrushChanged();
                this.pnlBrushPreview.Refresh();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void fbcsGradient_BackgroundChanged(object sender, EventArgs e)
        {
            try
            {
                // Mirrors the foreground handler, so a change to either color leaves the brush,
                // selector and both palettes holding the same pair.
                if (_SelectedBrush.Type == RegioBrushType.Gradient || _SelectedBrush.Type == RegioBrushType.Pattern)
                {
                    this._SelectedBrush.ForeColor = this.fbcsGradient.Foreground;
                    this._SelectedBrush.BackColor = this.fbcsGradient.Background;
                }

                this.gradientControl1.SetPaletteForeColor(fbcsGradient.Foreground);
                this.patternControl1.SetPaletteForeColor(fbcsGradient.Foreground);
                this.gradientControl1.SetPaletteBackColor(fbcsGradient.Background);
                this.patternControl1.SetPaletteBackColor(fbcsGradient.Background);

                fireBrushChanged();
                this.pnlBrushPreview.Refresh();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Places a dialog at the mouse, pulled left or up when it would pass the screen's right or
        /// bottom edge. For example, with width 1920, a dialog 400 wide and the mouse at X 1700, X
        /// becomes 1920 - 400 - 50 = 1470.
        /// </summary>
        private Point getLocation(Control c)
        {
            // The mouse position and the screen bounds are both in screen coordinates, so they can
            // be compared directly.
            Point p = Control.MousePosition;
            if (p.X + c.Width > Screen.FromControl(this).Bounds.Right)
            {
                p.X = Screen.FromControl(this).Bounds.Right - c.Width - 50;
            }
            if (p.Y + c.Height > Screen.FromControl(this).Bounds.Bottom)
            {
                p.Y = Screen.FromControl(this).Bounds.Bottom - c.Height - 75;
            }
            return p;
        }

        /// <summary>
        /// Initializes the child palettes and subscribes to their double-click events. Each call
        /// adds another subscription, so calling it twice would raise ItemDoubleClicked twice per
        /// double-click.
        /// </summary>
        public void init()
        { 
            this.colorControl1.Init();
            this.gradientControl1.init();
            this.patternControl1.init();
            this.textureControl1.init();
            this.fbcsGradient.init();

            this.colorControl1.ItemDoubleClicked += handle_ItemDoubleClicked;
            this.gradientControl1.ItemDoubleClicked += handle_ItemDoubleClicked;
            this.patternControl1.ItemDoubleClicked += handle_ItemDoubleClicked;
            this.textureControl1.ItemDoubleClicked += handle_ItemDoubleClicked;
        }

        private void handle_ItemDoubleClicked(object sender, EventArgs e)
        {
            try
            {
                // The null check skips raising the event when no one has subscribed.
                if (ItemDoubleClicked != null)
                    ItemDoubleClicked(this, new EventArgs());
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Each palette recomputes its own button size, and the whole control is then repainted to
        /// show the new layout.
        /// </summary>
        internal void RecalcButtonSizes()
        {
            this.colorControl1.SetButtonSize();
            this.gradientControl1.SetGradientButtonSize();
            this.patternControl1.SetPatternButtonSize();
            this.textureControl1.SetTextureButtonSize();

            this.Refresh();
        }

        private void fireBrushChanged()
        {
            // Null args are passed, and this method is called after each brush edit, in some
            // handlers before the preview refresh.
            if (this.BrushChanged != null)
                this.BrushChanged(this, null);
        }
    }
}
