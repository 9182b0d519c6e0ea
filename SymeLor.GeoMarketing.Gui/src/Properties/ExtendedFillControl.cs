/*
 * Provides a fill editor in which a brush is chosen from solid-color, gradient, pattern, texture
 * or distribution tabs, adjusted with a shared transparency slider and text box, and shown in a
 * preview panel. Every editing path replaces or mutates the single _SelectedBrush field, repaints
 * the preview, and then calls fireBrushChanged, which notifies the shared DirtyChecker when
 * enabled and raises BrushChanged. Init loads an existing brush by activating the matching tab and
 * setting the colors and slider, with the DirtyChecker switched off during loading. The _Changing
 * flag keeps the slider and text box handlers from feeding back into each other. The palettes are
 * empty until init() is called, which also hooks their double-click events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.RegioControls;
using Infragistics.Win.UltraWinTabControl;

namespace SymeLor.GeoMarketing.Gui.Properties
{
	internal class ExtendedFillControl: UserControl
	{
		#region Controls
		private ForeBackColorSelector fbcsGradient;
		private SliderControl scTransparence;
		private DoubleBufferedPanel pnlBrushPreview;
		private System.Windows.Forms.Label label1;
		private UltraTabControl ultraTabControl2;
		private UltraTabSharedControlsPage ultraTabSharedControlsPage2;
		private UltraTabPageControl ultraTabPageControl6;
		private ColorControl colorControl1;
		private UltraTabPageControl ultraTabPageControl7;
		private GradientControl gradientControl1;
		private UltraTabPageControl ultraTabPageControl8;
		private PatternControl patternControl1;
		private UltraTabPageControl ultraTabPageControl9;
		private TextureControl textureControl1;
		private System.Windows.Forms.TextBox tbTransparency;
		private UltraTabPageControl ultraTabPageControl1;
		private ColorProperty.FillDistributionControl fillDistributionControl1;
		private System.ComponentModel.Container components;
		#endregion

		/// <summary>
		/// When true, Init, fireBrushChanged, UpdateDirtyState and the tab-change handler report to
		/// the shared DirtyChecker; when false, none of them touch it.
		/// </summary>
		private bool _callDirtyChecker;
		/// <summary>
		/// Re-entrancy guard shared by the slider and text box handlers: while one of them updates
		/// the other control, the second handler returns at once instead of recomputing the brush.
		/// </summary>
		private bool _Changing;

		#region Con-/Destructors
		public ExtendedFillControl()
		{
			InitializeComponent();

			// Attached after InitializeComponent, so building the tabs does not reach the
			// dirty-state handler.
			ultraTabControl2.ActiveTabChanged += new ActiveTabChangedEventHandler(handle_ultraTabControl2_ActiveTabChanged);

			//bei Flächendarstellungen brauchen wir Texturen nicht
			ultraTabControl2.Tabs["Texture"].Visible = false;
			// The active tab color is taken from the shared presentation control class so this tab
			// strip matches the other property pages.
			ultraTabControl2.ActiveTabAppearance.BackColor = Presentations.PresentationBaseControl_v13.ActiveTabColor;
		}
		#endregion
		#region Public properties

		/// <summary>
		/// Sagt ob der DirtyChecker bei veränderungen/Tabwechseln  aufgerufen werden soll, oder nicht.
		/// </summary>
		public bool CallDirtyChecker
		{
			get { return _callDirtyChecker; }
			set { _callDirtyChecker = value; }
		}

		/// <summary>
		/// Starts as a blank RgBrush rather than null, so handlers that read its Type before Init
		/// runs still have an object to read.
		/// </summary>
		[NonSerialized]
		private RgBrush _SelectedBrush = new RgBrush();
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public RgBrush SelectedBrush
		{
			get { return _SelectedBrush; }
			// Assigning goes through Init, so the tabs, colors and slider are updated along with
			// the field, and a null value leaves the current brush in place.
			set { Init(value); }
		}
        /// <summary>
        /// Die im Fill-Distribution selektiert Fill-Options.
        /// </summary>
        public RgBrush[] DistributionBrushes
        {
            get
            {
                // Read from the distribution control on each access; nothing is cached here.
                return fillDistributionControl1.GetBrushes();
            }
        }
		#endregion
		#region Public methode

		/// <summary>
		/// Steuert ob die Paletten scalieren sollen.
		/// </summary>
		/// <param name="scale"></param>
		public void ScalePalettes(bool scale)
		{
			// The solid color palette has no ScalePalette setting here and is not affected.
			gradientControl1.ScalePalette = scale;
			patternControl1.ScalePalette = scale;
			textureControl1.ScalePalette = scale;
		}

        /// <summary>
        /// Zeigt die zusätzlichen Fill-Options (Pattern, Gradient und Texture) an.
        /// </summary>
        /// <param name="show"></param>
        public void ShowAdvancedFillOptions(bool show)
        {
            // The indices follow the AddRange order in InitializeComponent (0 Solid, 1 Gradient, 2
            // Pattern, 3 Texture), so passing true also makes the Texture tab visible again after
            // the constructor hid it.
            ultraTabControl2.Tabs[1].Visible = show;
            ultraTabControl2.Tabs[2].Visible = show;
            ultraTabControl2.Tabs[3].Visible = show;
        }

        /// <summary>
        /// Initialisiert das Control mit einem RgBrush
        /// </summary>
        /// <param name="brush"></param>
		public void Init(RgBrush brush)
		{
			// A null brush skips the loading block, but the enable and disable step below still
			// runs against the brush already held.
			if( brush != null)
			{
				// The DirtyChecker is switched off while controls are set from the brush and
				// switched back on afterwards with this brush recorded as the initial data.
				if(_callDirtyChecker)
				{
					Presentations.CommonControls.DirtyChecker.IsActive = false;
				}

				// The tab is chosen from the brush type; setting both Active and Selected makes
				// the page show and the tab header highlight.
				if (brush.Type == RegioBrushType.Gradient)
				{
					ultraTabControl2.Tabs["Gradient"].Active = true;
					ultraTabControl2.Tabs["Gradient"].Selected = true;
					// The Default cursor marks that clicking the preview does nothing for
					// gradients; MouseUp only opens dialogs for Solid and Pattern brushes.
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
					ultraTabControl2.Tabs["Solid"].Active = true;
					ultraTabControl2.Tabs["Solid"].Selected = true;
					pnlBrushPreview.Cursor = Cursors.Hand;
				}

				// Gradient and pattern brushes carry two colors, so the fore/back selector and
				// both palettes are loaded from them.
				if (brush.Type == RegioBrushType.Gradient || brush.Type == RegioBrushType.Pattern)
				{
					fbcsGradient.Foreground = brush.ForeColor;
					fbcsGradient.Background = brush.BackColor;

					//This fires the ColorChanged Event in the GradientControl which would call reset in the fbcsControl and set it back to an empty value.
					//That's why we set the color directly without firing the event.
					gradientControl1.SetPaletteForeColor(brush.ForeColor);
					gradientControl1.SetPaletteBackColor(brush.BackColor);

					//This fires the ColorChanged Event in the PatternControl which would call reset in the fbcsControl and set it back to an empty value.
					//That's why we set the color directly without firing the event.
					patternControl1.SetPaletteForeColor(brush.ForeColor);
					patternControl1.SetPaletteBackColor(brush.BackColor);

                    // Checken, ob bei Gradient/Pattern ForeColor und BackColor transparent sind
                    if (brush.ForeColor.A == brush.BackColor.A)
                    {
                        // _SelectedBrush is replaced before the slider is set, so a ValueChanged
                        // from it leaves the previous brush alone.
                        _SelectedBrush = brush;
                        // The slider stores transparency as 255 minus alpha, so two colors that
                        // both have alpha 64 give a slider value of 191, shown as 75 %.
                        scTransparence.Value = 255 - brush.ForeColor.A;
                    }
                    else
                    {
                        // When the two alphas differ, no single transparency describes the brush,
                        // and the slider is set to 0.
                        scTransparence.Value = 0;
                    }

					// The brush is stored in both branches, so after this block _SelectedBrush
					// refers to the object that was passed in.
					_SelectedBrush = brush;
				}
				else
				{
					_SelectedBrush = brush;
					// The brush is stored before the slider is set, so a ValueChanged from the
					// slider writes alpha 255 - (255 - A) = A back onto the new brush and leaves
					// its color unchanged.
					scTransparence.Value = 255 - brush.ForeColor.A;
				}

				// Re-enabled only after the slider has been set, so the recorded initial data
				// already includes the brush as loaded.
				if(_callDirtyChecker)
				{
					Presentations.CommonControls.DirtyChecker.IsActive = true;
					Presentations.CommonControls.DirtyChecker.SetInitialData(_SelectedBrush);
				}
			}

			// Slider & Textfeld für Texturen deaktivieren
			if (_SelectedBrush.Type == RegioBrushType.Texture)
			{
				// Texture brushes have no transparency setting here, so both inputs are disabled;
				// every other type turns them back on.
				scTransparence.Enabled = false;
				tbTransparency.Enabled = false;
            }
            else // Slider & Textfeld für alle anderen aktivieren
			{
				scTransparence.Enabled = true;
				tbTransparency.Enabled = true;
			}

			// Repaints the preview whether or not a new brush was loaded.
			pnlBrushPreview.Refresh();
		}

        /// <summary>
        /// Meldet den aktuell selektierten Brush als geändert an den DirtyChecker.
        /// </summary>
        public void UpdateDirtyState()
        {
            // Unlike fireBrushChanged, this reports to the DirtyChecker only and does not raise
            // BrushChanged.
            if (_callDirtyChecker)
            {
                Presentations.CommonControls.DirtyChecker.DataChanged(_SelectedBrush);
            }
        }

        /// <summary>
        /// Sagt ob der FillDistribution-Tab sichtbar ist.
        /// </summary>
        public void SetFillDistributionVisible(bool visible)
        {
            // The tab is looked up by the key assigned in InitializeComponent.
            this.ultraTabControl2.Tabs["Distribution"].Visible = visible;
        }

        /// <summary>
        /// Sagt ob der FIllDistribution-Tab aktiv ist.
        /// </summary>
        public bool IsFillDistributionActive
        {
            // The setter sets both Active and Selected, the same pair used by Init and
            // SetActiveTab.
            get { return this.ultraTabControl2.Tabs["Distribution"].Active; }
            set
            {
                this.ultraTabControl2.Tabs["Distribution"].Active = value;
                this.ultraTabControl2.Tabs["Distribution"].Selected = value;
            }
        }

        /// <summary>
        /// Gibt den akutell aktiven Tab zurück.
        /// </summary>
        /// <returns>das aktuelle <see cref="Presentations.TabPath"/>.</returns>
        public Presentations.TabPath GetActiveTab()
        {
            // Maps the active tab key to a TabPath; a key not listed here gives TabPath.Undefined.
            switch (ultraTabControl2.ActiveTab.Key)
            {
                case "Solid": return Presentations.TabPath.FormatFillSolid;
                case "Gradient": return Presentations.TabPath.FormatFillGradient;
                case "Pattern": return Presentations.TabPath.FormatFillPattern;
                case "Texture": return Presentations.TabPath.FormatFillTexture;
                case "Distribution": return Presentations.TabPath.FormatFillDistribution;
                default: return Presentations.TabPath.Undefined;
            }
        }

        /// <summary>
        /// Setzt den aktuell aktiven FillTab.
        /// </summary>
        /// <param name="tabPath">.<see cref="Presentations.TabPath"/>.</param>
        public void SetActiveTab(Presentations.TabPath tabPath)
        {
            // A request for a hidden tab, or a TabPath not listed here, leaves the active tab
            // unchanged.
            switch (tabPath)
            {
                case Presentations.TabPath.FormatFillSolid:
                    if (ultraTabControl2.Tabs["Solid"].Visible)
                    {
                        ultraTabControl2.Tabs["Solid"].Active = true;
                        ultraTabControl2.Tabs["Solid"].Selected = true;
                    }
                    break;

                case Presentations.TabPath.FormatFillGradient:
                    if (ultraTabControl2.Tabs["Gradient"].Visible)
                    {
                        ultraTabControl2.Tabs["Gradient"].Active = true;
                        ultraTabControl2.Tabs["Gradient"].Selected = true;
                    }
                    break;

                case Presentations.TabPath.FormatFillPattern:
                    if (ultraTabControl2.Tabs["Pattern"].Visible)
                    {
                        ultraTabControl2.Tabs["Pattern"].Active = true;
                        ultraTabControl2.Tabs["Pattern"].Selected = true;
                    }
                    break;

                case Presentations.TabPath.FormatFillTexture:
                    if (ultraTabControl2.Tabs["Texture"].Visible)
                    {
                        ultraTabControl2.Tabs["Texture"].Active = true;
                        ultraTabControl2.Tabs["Texture"].Selected = true;
                    }
                    break;

                case Presentations.TabPath.FormatFillDistribution:
                    if (ultraTabControl2.Tabs["Distribution"].Visible)
                    {
                        ultraTabControl2.Tabs["Distribution"].Active = true;
                        ultraTabControl2.Tabs["Distribution"].Selected = true;
                    }
                    break;
            }
        }
		#endregion
		#region Private methods
		/// <summary>
		/// Behandelt das Dispose des Controls
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			// Disposes the designer component container only for an explicit dispose, then lets
			// the base class release the child controls.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Erzeugt und konfiguriert die Controls.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExtendedFillControl));
			Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
			UltraTab ultraTab1 = new UltraTab();
			UltraTab ultraTab2 = new UltraTab();
			UltraTab ultraTab3 = new UltraTab();
			UltraTab ultraTab4 = new UltraTab();
			UltraTab ultraTab5 = new UltraTab();
			this.ultraTabPageControl6 = new UltraTabPageControl();
			this.colorControl1 = new ColorControl();
			this.ultraTabPageControl7 = new UltraTabPageControl();
			this.gradientControl1 = new GradientControl();
			this.ultraTabPageControl8 = new UltraTabPageControl();
			this.patternControl1 = new PatternControl();
			this.ultraTabPageControl9 = new UltraTabPageControl();
			this.textureControl1 = new TextureControl();
			this.ultraTabPageControl1 = new UltraTabPageControl();
			this.fillDistributionControl1 = new ColorProperty.FillDistributionControl();
			this.scTransparence = new SliderControl();
			this.label1 = new System.Windows.Forms.Label();
			this.ultraTabControl2 = new UltraTabControl();
			this.ultraTabSharedControlsPage2 = new UltraTabSharedControlsPage();
			this.tbTransparency = new System.Windows.Forms.TextBox();
			this.fbcsGradient = new ForeBackColorSelector();
			this.pnlBrushPreview = new DoubleBufferedPanel();
			this.ultraTabPageControl6.SuspendLayout();
			this.ultraTabPageControl7.SuspendLayout();
			this.ultraTabPageControl8.SuspendLayout();
			this.ultraTabPageControl9.SuspendLayout();
			this.ultraTabPageControl1.SuspendLayout();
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
			// colorControl1
			// 
			resources.ApplyResources(this.colorControl1, "colorControl1");
			this.colorControl1.BackColor = System.Drawing.Color.White;
			this.colorControl1.ButtonSize = 14;
			this.colorControl1.Cursor = System.Windows.Forms.Cursors.Hand;
			this.colorControl1.Name = "colorControl1";
			this.colorControl1.SelectedColor = System.Drawing.Color.White;
			this.colorControl1.ShowSelected = false;
			this.colorControl1.ColorSelected += new System.EventHandler(this.colorControl1_ColorSelected);
			// 
			// ultraTabPageControl7
			// 
			this.ultraTabPageControl7.Controls.Add(this.gradientControl1);
			resources.ApplyResources(this.ultraTabPageControl7, "ultraTabPageControl7");
			this.ultraTabPageControl7.Name = "ultraTabPageControl7";
			// 
			// gradientControl1
			// 
			this.gradientControl1.BackColor = System.Drawing.Color.White;
			this.gradientControl1.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.gradientControl1, "gradientControl1");
			this.gradientControl1.GradientButtonSize = 34;
			this.gradientControl1.MappingMode = true;
			this.gradientControl1.Name = "gradientControl1";
			this.gradientControl1.ScalePalette = false;
			this.gradientControl1.ShowSelected = false;
			this.gradientControl1.GradientSelected += new System.EventHandler(this.gradientControl1_GradientSelected);
			// 
			// ultraTabPageControl8
			// 
			this.ultraTabPageControl8.Controls.Add(this.patternControl1);
			resources.ApplyResources(this.ultraTabPageControl8, "ultraTabPageControl8");
			this.ultraTabPageControl8.Name = "ultraTabPageControl8";
			// 
			// patternControl1
			// 
			this.patternControl1.BackColor = System.Drawing.Color.White;
			this.patternControl1.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.patternControl1, "patternControl1");
			this.patternControl1.Name = "patternControl1";
			this.patternControl1.PatternButtonSize = 34;
			this.patternControl1.ScalePalette = false;
			this.patternControl1.ShowSelected = false;
			this.patternControl1.PatternSelected += new System.EventHandler(this.patternControl1_PatternSelected);
			// 
			// ultraTabPageControl9
			// 
			this.ultraTabPageControl9.Controls.Add(this.textureControl1);
			resources.ApplyResources(this.ultraTabPageControl9, "ultraTabPageControl9");
			this.ultraTabPageControl9.Name = "ultraTabPageControl9";
			// 
			// textureControl1
			// 
			this.textureControl1.BackColor = System.Drawing.Color.White;
			this.textureControl1.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.textureControl1, "textureControl1");
			this.textureControl1.Name = "textureControl1";
			this.textureControl1.ScalePalette = false;
			this.textureControl1.ShowSelected = false;
			this.textureControl1.TextureButtonSize = 34;
			this.textureControl1.TextureSelected += new System.EventHandler(this.textureControl1_TextureSelected);
			// 
			// ultraTabPageControl1
			// 
			this.ultraTabPageControl1.Controls.Add(this.fillDistributionControl1);
			resources.ApplyResources(this.ultraTabPageControl1, "ultraTabPageControl1");
			this.ultraTabPageControl1.Name = "ultraTabPageControl1";
			// 
			// fillDistributionControl1
			// 
			resources.ApplyResources(this.fillDistributionControl1, "fillDistributionControl1");
			this.fillDistributionControl1.Name = "fillDistributionControl1";
			// 
			// scTransparence
			// 
			resources.ApplyResources(this.scTransparence, "scTransparence");
			this.scTransparence.BackColor = System.Drawing.Color.White;
			this.scTransparence.Border3DSide = System.Windows.Forms.Border3DSide.All;
			this.scTransparence.Border3DStyle = System.Windows.Forms.Border3DStyle.Flat;
			this.scTransparence.Maximum = 255;
			this.scTransparence.Minimum = 0;
			this.scTransparence.Name = "scTransparence";
			this.scTransparence.ShowToolTips = false;
			this.scTransparence.TickCount = 5;
			this.scTransparence.ToolTipSuffix = "";
			this.scTransparence.Value = 0;
			this.scTransparence.ValueChanged += new SliderControl.ValueChangedEventHandler(this.scTransparence_ValueChanged);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// ultraTabControl2
			// 
			resources.ApplyResources(this.ultraTabControl2, "ultraTabControl2");
			appearance1.BackGradientStyle = Infragistics.Win.GradientStyle.None;
			appearance1.BackHatchStyle = Infragistics.Win.BackHatchStyle.None;
			appearance1.BorderColor = System.Drawing.Color.FromArgb(206, 210, 214);
			this.ultraTabControl2.Appearance = appearance1;
			this.ultraTabControl2.Controls.Add(this.ultraTabSharedControlsPage2);
			this.ultraTabControl2.Controls.Add(this.ultraTabPageControl6);
			this.ultraTabControl2.Controls.Add(this.ultraTabPageControl7);
			this.ultraTabControl2.Controls.Add(this.ultraTabPageControl8);
			this.ultraTabControl2.Controls.Add(this.ultraTabPageControl9);
			this.ultraTabControl2.Controls.Add(this.ultraTabPageControl1);
			this.ultraTabControl2.Name = "ultraTabControl2";
			this.ultraTabControl2.SharedControlsPage = this.ultraTabSharedControlsPage2;
			this.ultraTabControl2.Style = UltraTabControlStyle.PropertyPageFlat;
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
			ultraTab5.Key = "Distribution";
			ultraTab5.TabPage = this.ultraTabPageControl1;
			resources.ApplyResources(ultraTab5, "ultraTab5");
			ultraTab5.ForceApplyResources = "";
			this.ultraTabControl2.Tabs.AddRange(new UltraTab[] {
				ultraTab1,
				ultraTab2,
				ultraTab3,
				ultraTab4,
				ultraTab5});
			this.ultraTabControl2.UseFlatMode = Infragistics.Win.DefaultableBoolean.True;
			this.ultraTabControl2.UseOsThemes = Infragistics.Win.DefaultableBoolean.False;
			this.ultraTabControl2.SelectedTabChanged += new SelectedTabChangedEventHandler(this.ultraTabControl2_SelectedTabChanged);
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
			// ExtendedFillControl
			// 
			this.BackColor = System.Drawing.Color.FromArgb(246, 250, 254);
			this.Controls.Add(this.tbTransparency);
			this.Controls.Add(this.fbcsGradient);
			this.Controls.Add(this.scTransparence);
			this.Controls.Add(this.pnlBrushPreview);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.ultraTabControl2);
			this.MinimumSize = new System.Drawing.Size(200, 100);
			this.Name = "ExtendedFillControl";
			resources.ApplyResources(this, "$this");
			this.ultraTabPageControl6.ResumeLayout(false);
			this.ultraTabPageControl7.ResumeLayout(false);
			this.ultraTabPageControl8.ResumeLayout(false);
			this.ultraTabPageControl9.ResumeLayout(false);
			this.ultraTabPageControl1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.ultraTabControl2)).EndInit();
			this.ultraTabControl2.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// Behandelt das ColorSelected Event des ColorControls
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void colorControl1_ColorSelected(object sender, EventArgs e)
		{
			try
			{
				// A solid color supports transparency, so the slider, text box and label are
				// enabled again after a texture selection disabled them.
				scTransparence.Enabled = true;
				tbTransparency.Enabled = true;
				label1.Enabled = true;

				// A fresh RgBrush is built instead of changing the old one, so a brush object
				// handed over through Init or SelectedBrush is left as it was.
				_SelectedBrush = new RgBrush();
				_SelectedBrush.ForeColor = colorControl1.SelectedColor;
				_SelectedBrush.Type = RegioBrushType.Solid;

				// BrushChanged is raised before the slider is moved, so listeners first see the
				// color with its alpha from the palette.
				fireBrushChanged();

				pnlBrushPreview.Cursor = Cursors.Hand;
				// When the slider already holds the new value, the preview is refreshed here;
				// otherwise the refresh is left to the slider's ValueChanged handler, which
				// repaints when it runs.
				if (255 - colorControl1.SelectedColor.A == scTransparence.Value)
				{
					pnlBrushPreview.Refresh();
				}
				// Example: a palette color with alpha 255 sets the slider to 0, which is 0 %
				// transparency.
				scTransparence.Value = 255 - colorControl1.SelectedColor.A;

				// The other palettes are reset, so only the palette the brush came from keeps a
				// selection.
				gradientControl1.reset();
				patternControl1.reset();
				textureControl1.reset();
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Behandelt das Paint-Event des BrushPreview Panels
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void pnlBrushPreview_Paint(object sender, PaintEventArgs e)
		{
			try
			{
				// Checks for a brush before drawing, because the Pattern dialog path replaces
				// _SelectedBrush with whatever the dialog returns.
				if (_SelectedBrush != null)
				{
					// Clips drawing to one pixel less than the panel's width and height, draws the
					// brush over a white preview background, then removes the clip.
					e.Graphics.SetClip(new Rectangle(0, 0, (pnlBrushPreview.Width - 1), (pnlBrushPreview.Height - 1)));
					_SelectedBrush.DrawTo(e.Graphics, PreviewBackground.White);
					e.Graphics.ResetClip();
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Behandelt das ValueChanged Event des Transparenz Sliders
		/// </summary>
		/// <param name="Value"></param>
		private void scTransparence_ValueChanged(int Value)
		{
			try
			{
				// Returns at once when the text box handler set the slider, because that handler
				// applies the alpha to the brush itself.
				if (_Changing)
					return;

				_Changing = true;

				// Texture brushes get no alpha change, but the text box and preview are still
				// updated below.
				if (_SelectedBrush.Type == RegioBrushType.Solid)
				{
					// Changes the held brush in place; the slider value v becomes alpha 255 - v,
					// and the RGB part is kept.
					_SelectedBrush.ForeColor = Color.FromArgb(255 - Value, _SelectedBrush.ForeColor);
				}
				else if (_SelectedBrush.Type == RegioBrushType.Gradient || _SelectedBrush.Type == RegioBrushType.Pattern)
				{
					// Gradients and patterns get the same alpha on both colors, which is the case
					// Init reads back as one slider value.
					_SelectedBrush.ForeColor = Color.FromArgb(255 - Value, _SelectedBrush.ForeColor);
					_SelectedBrush.BackColor = Color.FromArgb(255 - Value, _SelectedBrush.BackColor);
				}

				// Shows the slider as a rounded percentage: a value of 127 gives 127 / 255 * 100 =
				// 49.8, shown as "50 %".
				tbTransparency.Text = ((int)Math.Round(((float)Value / 255 * 100), 0)).ToString() + " %";

				pnlBrushPreview.Refresh();
				fireBrushChanged();

				_Changing = false;
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// behandelt das ValueChanged event der Transparenz Textbox
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void tbTransparency_TextChanged(object sender, EventArgs e)
		{
			// Returns at once when the slider handler is writing its own formatted text into the
			// box.
			if (_Changing)
				return;

			_Changing = true;

			string text = tbTransparency.Text;
			// Strips the "%" sign and spaces so both "40" and "40 %" parse as 40.
			if (text.Contains("%"))
			{
				text = text.Replace("%", "");
			}
			text = text.Trim();

			int transparency;
			// Text that is not a whole number is replaced with the percentage for the current
			// slider value.
			if (int.TryParse(text, out transparency))
			{
				// Clamps input to 0..100, so "150" is treated as 100 and "-5" as 0.
				int value = Math.Max(0, Math.Min(100, transparency));
				// Example: 40 % gives 40 * 255 / 100 = 102, which becomes alpha 255 - 102 = 153.
				int sliderValue = (int)Math.Round(((value * 255.0) / 100), 0);
				// When the value maps to the current slider position, nothing is changed and no
				// BrushChanged is raised.
				if (scTransparence.Value != sliderValue)
				{
					// If setting the slider raises ValueChanged, the _Changing flag makes that
					// handler return, so the brush colors are updated here instead.
					scTransparence.Value = sliderValue;

					if (_SelectedBrush.Type == RegioBrushType.Solid)
					{
						_SelectedBrush.ForeColor = Color.FromArgb(255 - scTransparence.Value, _SelectedBrush.ForeColor);
					}
					else if (_SelectedBrush.Type == RegioBrushType.Gradient)
					{
						_SelectedBrush.ForeColor = Color.FromArgb(255 - scTransparence.Value, _SelectedBrush.ForeColor);
						_SelectedBrush.BackColor = Color.FromArgb(255 - scTransparence.Value, _SelectedBrush.BackColor);
					}
					else if (_SelectedBrush.Type == RegioBrushType.Pattern)
					{
						_SelectedBrush.ForeColor = Color.FromArgb(255 - scTransparence.Value, _SelectedBrush.ForeColor);
						_SelectedBrush.BackColor = Color.FromArgb(255 - scTransparence.Value, _SelectedBrush.BackColor);
					}

					pnlBrushPreview.Refresh();
					fireBrushChanged();
				}
			}
			else
			{
				// Writing the text re-enters this handler, but _Changing is still true, so it
				// returns at once.
				tbTransparency.Text = ((int)Math.Round((float)scTransparence.Value * 100 / 255, 0)).ToString() + " %";
			}

			_Changing = false;
		}

		/// <summary>
		/// Behandelt das GradientBrushSelected Event des GradientControls
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void gradientControl1_GradientSelected(object sender, EventArgs e)
		{
			try
			{
				scTransparence.Enabled = true;
				tbTransparency.Enabled = true;
				label1.Enabled = true;
				// The slider is reset before _SelectedBrush is replaced, so any ValueChanged it
				// raises acts on the previous brush.
				scTransparence.Value = 0;

				// A new RgBrush is built from the palette's selection, and the fore/back selector
				// is then loaded from its colors.
				_SelectedBrush = new RgBrush(gradientControl1.SelectedBrush);
				pnlBrushPreview.Cursor = Cursors.Default;
				fbcsGradient.Foreground = _SelectedBrush.ForeColor;
				fbcsGradient.Background = _SelectedBrush.BackColor;

				fireBrushChanged();

				pnlBrushPreview.Refresh();

				//evtl. muss das colorControl zurückgesetzt werden
				colorControl1.Reset();
				// The other palettes are reset, so only the gradient palette keeps a selection.
				patternControl1.reset();
				textureControl1.reset();
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Behandelt das PatternSelected Event des PatternControls
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void patternControl1_PatternSelected(object sender, EventArgs e)
		{
			try
			{
				scTransparence.Enabled = true;
				tbTransparency.Enabled = true;
				label1.Enabled = true;
				// As with gradients, the slider is reset before the new brush is stored.
				scTransparence.Value = 0;

				_SelectedBrush = new RgBrush(patternControl1.SelectedBrush);
				pnlBrushPreview.Cursor = Cursors.Hand;
				fbcsGradient.Foreground = _SelectedBrush.ForeColor;
				fbcsGradient.Background = _SelectedBrush.BackColor;

				fireBrushChanged();

				pnlBrushPreview.Refresh();

				//evtl. muss das colorControl zurückgesetzt werden
				gradientControl1.reset();
				colorControl1.Reset();
				textureControl1.reset();
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// behandelt das TextureSelected Event des TextureControls
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void textureControl1_TextureSelected(object sender, EventArgs e)
		{
			try
			{
				// Textures take no transparency here, so the slider, text box and label are
				// disabled.
				scTransparence.Enabled = false;
				tbTransparency.Enabled = false;
				label1.Enabled = false;

				// The slider value is left where it was, because it is disabled for this brush
				// type.
				_SelectedBrush = new RgBrush(textureControl1.SelectedBrush);
				pnlBrushPreview.Cursor = Cursors.Default;

				fireBrushChanged();

				pnlBrushPreview.Refresh();
				//evtl. muss das colorControl zurückgesetzt werden
				gradientControl1.reset();
				patternControl1.reset();
				colorControl1.Reset();
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Behandelt das MouseUp Event des BrushPreview Panels
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void pnlBrushPreview_MouseUp(object sender, MouseEventArgs e)
		{
			try
			{
				// Only Solid and Pattern brushes open a dialog on click; gradient and texture
				// brushes ignore the click.
				if (_SelectedBrush != null)
				{
					if (_SelectedBrush.Type == RegioBrushType.Solid)
					{
						// Opens a color picker at the mouse position, moved back onto the screen
						// by getLocation.
						ColorPicker dlg = new ColorPicker();
						dlg.CurrentColor = _SelectedBrush.ForeColor;
						dlg.Location = getLocation(dlg);
						// The before and after calls around the modal dialog go to the GUI manager
						// and are made whatever result the dialog returns.
						GuiManager.Instance.BeforeShowModalDialog();
						DialogResult dlgResult = dlg.ShowDialog(GuiManager.Instance.MainForm);
						GuiManager.Instance.AfterShowModalDialog();
						if (dlgResult == DialogResult.OK)
						{
							_SelectedBrush.ForeColor = dlg.CurrentColor;
							fireBrushChanged();

							pnlBrushPreview.Refresh();

							// BrushChanged is raised and the preview repainted before the slider
							// is set, so the slider then shows the transparency of the color
							// picked in the dialog.
							scTransparence.Value = 255 - _SelectedBrush.ForeColor.A;
						}
						dlg.Dispose();
					}
					else if (_SelectedBrush.Type == RegioBrushType.Pattern)
					{
						PatternDefinerForm dlg = new PatternDefinerForm();
						dlg.SelectedBrush = _SelectedBrush;
						dlg.Location = getLocation(dlg);
						// The pattern dialog gets this control as its owner, while the color
						// picker uses the main form.
						if (dlg.ShowDialog(this) == DialogResult.OK)
						{
							// The brush returned by the dialog replaces _SelectedBrush and is the
							// one reported in the change notification.
							_SelectedBrush = dlg.SelectedBrush;
							fireBrushChanged();

							pnlBrushPreview.Refresh();
						}
						dlg.Dispose();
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
            // A null tab is ignored, so no layout change is made.
            if (e.Tab == null)
            {
                return;
            }

            try
            {
                if (e.Tab.Key == "Distribution")
                {
                    // The distribution page fills the whole control, so the selector, slider, text
                    // box, label and preview are hidden.
                    this.ultraTabControl2.Height = this.Height;
                    this.fbcsGradient.Visible = false;
                    this.label1.Visible = false;
                    this.scTransparence.Visible = false;
                    this.tbTransparency.Visible = false;
                    this.pnlBrushPreview.Visible = false;
                }
                else if ((e.Tab.Key == "Gradient") || (e.Tab.Key == "Pattern"))
                {
                    // Leaves room for the preview below the tabs: with a control height of 300 and
                    // a preview height of 40, the tab control gets 300 - 40 - 10 = 250.
                    this.ultraTabControl2.Height = this.Height - this.pnlBrushPreview.Height - 10;
                    this.fbcsGradient.Visible = true;
                    this.label1.Visible = true;
                    this.scTransparence.Visible = true;
                    this.tbTransparency.Visible = true;
                    this.pnlBrushPreview.Visible = true;
                }
                else
                {
                    this.ultraTabControl2.Height = this.Height - this.pnlBrushPreview.Height - 10;
                    // Solid and Texture tabs get the same layout as Gradient and Pattern, but
                    // without the fore/back selector, because those brushes have no second color
                    // to edit here.
                    this.fbcsGradient.Visible = false;
                    this.label1.Visible = true;
                    this.scTransparence.Visible = true;
                    this.tbTransparency.Visible = true;
                    this.pnlBrushPreview.Visible = true;
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

		/// <summary>
		/// Behandelt das ForeGroundChanged Event des FBCSControls
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void fbcsGradient_ForegroundChanged(object sender, EventArgs e)
		{
			try
			{
				// Only two-color brushes take both selector colors; a solid or texture brush stays
				// unchanged, but the palettes below are still recolored.
				if (_SelectedBrush.Type == RegioBrushType.Gradient || _SelectedBrush.Type == RegioBrushType.Pattern)
				{
					_SelectedBrush.ForeColor = fbcsGradient.Foreground;
					_SelectedBrush.BackColor = fbcsGradient.Background;
				}
				// The Set methods recolor the palettes without raising their ColorChanged events,
				// so the selector is not reset.
				gradientControl1.SetPaletteForeColor(fbcsGradient.Foreground);
				patternControl1.SetPaletteForeColor(fbcsGradient.Foreground);

				gradientControl1.SetPaletteBackColor(fbcsGradient.Background);
				patternControl1.SetPaletteBackColor(fbcsGradient.Background);
				fireBrushChanged();

				pnlBrushPreview.Refresh();
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Behandelt das BackGroundChanged Event des FBCSControls
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void fbcsGradient_BackgroundChanged(object sender, EventArgs e)
		{
			try
			{
				if (_SelectedBrush.Type == RegioBrushType.Gradient || _SelectedBrush.Type == RegioBrushType.Pattern)
				{
					_SelectedBrush.ForeColor = fbcsGradient.Foreground;
					_SelectedBrush.BackColor = fbcsGradient.Background;
				}
				gradientControl1.SetPaletteForeColor(fbcsGradient.Foreground);
				patternControl1.SetPaletteForeColor(fbcsGradient.Foreground);

				gradientControl1.SetPaletteBackColor(fbcsGradient.Background);
				patternControl1.SetPaletteBackColor(fbcsGradient.Background);
				fireBrushChanged();

				pnlBrushPreview.Refresh();
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		///  Stellt die gewünschte Location des Dialogs (den man gerade aufmacht) fest
		/// </summary>
		/// <param name="c">Ziel - Dialog/Form</param>
		/// <returns></returns>
		private Point getLocation(Control c)
		{
			// Only the right and bottom edges are checked, using the screen's Bounds right and
			// bottom edges against the mouse position.
			Point targetLocation = Control.MousePosition;
			// Example: on a screen with its right edge at 1920, a 400-pixel-wide dialog and the
			// mouse at X = 1700, 1700 + 400 > 1920, so X becomes 1920 - 450 = 1470.
			if (targetLocation.X + c.Width > Screen.FromControl(this).Bounds.Right)
			{
				// Adds a 50-pixel margin horizontally when the dialog is moved left.
				targetLocation.X = Screen.FromControl(this).Bounds.Right - (c.Width + 50);
			}

			// Applies the same check to the bottom edge, with a 75-pixel margin; the left and top
			// edges are not checked.
			if (targetLocation.Y + c.Height > Screen.FromControl(this).Bounds.Bottom)
			{
				targetLocation.Y = Screen.FromControl(this).Bounds.Bottom - (c.Height + 75);
			}

			return targetLocation;
		}

        /// <summary>
        /// Initiale Befüllung der Paletten
        /// </summary>
		public void init()
		{
			// Must be called before the palettes can be used; the constructor only builds empty
			// controls.
			colorControl1.Init();
			gradientControl1.init();
			patternControl1.init();
			textureControl1.init();
			fbcsGradient.init();
            this.fillDistributionControl1.Init();

			// Each call adds another subscription, so calling init twice raises ItemDoubleClicked
			// twice for each double click.
			colorControl1.ItemDoubleClicked += new EventHandler(handle_ItemDoubleClicked);
			gradientControl1.ItemDoubleClicked += new EventHandler(handle_ItemDoubleClicked);
			patternControl1.ItemDoubleClicked += new EventHandler(handle_ItemDoubleClicked);
			textureControl1.ItemDoubleClicked += new EventHandler(handle_ItemDoubleClicked);
		}

        /// <summary>
        /// Dirty wird auslöst wenn des Tabs von Distribution wegwechselt.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void handle_ultraTabControl2_ActiveTabChanged(object sender, ActiveTabChangedEventArgs e)
        {
            // Ignores the first activation, which has no previous tab, and any change to no tab.
            if (e.PreviousActiveTab == null || e.Tab == null)
            {
                return;
            }

            // Leaving the distribution tab reports the current brush as changed, so its edits
            // reach the DirtyChecker.
            if (e.PreviousActiveTab.Key == "Distribution")
            {
                if (_callDirtyChecker)
                    Presentations.CommonControls.DirtyChecker.DataChanged(_SelectedBrush);
            }
            else if (e.Tab.Key == "Distribution")
            {
                // Entering the distribution tab only shows the dirty state; no data is reported.
                if (_callDirtyChecker)
                    Presentations.CommonControls.DirtyChecker.ShowDirtyState(true);
            }
        }

		/// <summary>
		/// Behandelt das DoubleClick-Event aller teilControls.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void handle_ItemDoubleClicked(object sender, EventArgs e)
		{
            try
            {
                // Forwards a double click from any of the four palettes as a single event sent by
                // this control.
                if (ItemDoubleClicked != null)
                {
                    ItemDoubleClicked(this, new EventArgs());
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
		}

		/// <summary>
		/// Event bei "ItemDoubleClicked" (von aussen ereichbar)
		/// </summary>
		public event EventHandler ItemDoubleClicked;

		/// <summary>
		/// Event bei "BrushChanged" (von aussen ereichbar)
		/// </summary>
		public event System.EventHandler BrushChanged;

		#region internal
        /// <summary>
        /// Passt die Buttongroessen an die Groesse des Controls an
        /// </summary>
		internal void RecalcButtonSizes()
		{
			// Each palette recomputes its own button size, and the whole control is repainted once
			// after all four are done.
			colorControl1.SetButtonSize();
			gradientControl1.SetGradientButtonSize();
			patternControl1.SetPatternButtonSize();
			textureControl1.SetTextureButtonSize();
			this.Refresh();
		}
		#endregion internal
		#endregion Private

        /// <summary>
        /// Meldet den Brush als geändert an den DirtyChecker und löst BrushChanged aus.
        /// </summary>
		private void fireBrushChanged()
		{
			// The DirtyChecker receives the same brush object that listeners can read through
			// SelectedBrush.
			if (_callDirtyChecker)
			{
				Presentations.CommonControls.DirtyChecker.DataChanged(_SelectedBrush);
			}

			if (BrushChanged != null)
			{
				// Raised with null event arguments, so handlers must read the brush from
				// SelectedBrush and not from the arguments.
				BrushChanged(this, null);
			}
		}
	}
}
