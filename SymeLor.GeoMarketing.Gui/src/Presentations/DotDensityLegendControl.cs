/*
 * Edits the legend title, subtitle and item text of a dot density presentation, plus a show-legend
 * and a default-text switch, and reports committed edits through LegendChanged. Values loaded from
 * code go through property setters that raise a suppression flag, so they never fire events.
 * Typing in a focused box only marks a pending edit and clears the default-text switch; Enter or
 * losing focus then raises LegendChanged once. Checking the default-text switch first raises
 * SetDefaultTextClicked, then LegendChanged. GetSettings copies the current values back into a
 * description.
 */
namespace SymeLor.GeoMarketing.Gui.Presentations
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    using SymeLor.GeoMarketing.Api;

    /// <summary>
    /// Legend page of the dot density editor and of the layout legend element: title, subtitle,
    /// the one legend item text ("1 dot is 10 units") and the "show legend" and "default text"
    /// switches. LegendChanged is raised once per committed edit (Enter or leaving a box, or a
    /// click on a switch), not while Init runs.
    /// </summary>
    internal class DotDensityLegendControl : UserControl
    {
        public event EventHandler LegendChanged;
        public event EventHandler SetDefaultTextClicked;

        private CheckBox ckbShowLegend;
        private Label lblTitle;
        private TextBox tbTitle;
        private Label lblSubTitle;
        private TextBox tbSubTitle;
        private Label lblLegendText;
        private TextBox tbLegendText;
        private CheckBox ckbDefaultText;

        /// <summary>
        /// The fonts are only stored and handed out through the font properties below; nothing in
        /// this control reads or draws with them.
        /// </summary>
        private RgFont _titleFont = new RgFont();
        private RgFont _subTitleFont = new RgFont();
        private RgFont _legendTextFont = new RgFont();

        /// <summary>
        /// True while values are set from code; every handler that reports a change checks it and
        /// stays silent.
        /// </summary>
        private bool _initializing;
        /// <summary>
        /// Set by a focused edit and cleared on focus gain and on each commit. Example: type "abc"
        /// and press Enter for one event; tabbing out afterwards raises none, because the flag is
        /// already cleared.
        /// </summary>
        private bool _textChanged;

        public DotDensityLegendControl()
        {
            InitializeComponent();

            // Handlers are wired after InitializeComponent because the child controls only exist
            // from that point.
            this.ckbShowLegend.CheckedChanged += new EventHandler(handle_ckbShowLegend_CheckedChanged);
            this.ckbDefaultText.CheckedChanged += new EventHandler(handle_ckbDefaultText_CheckedChanged);
            foreach (TextBox tb in new TextBox[] { this.tbTitle, this.tbSubTitle, this.tbLegendText })
            {
                tb.GotFocus += new EventHandler(handle_textbox_GotFocus);
                tb.LostFocus += new EventHandler(handle_textbox_LostFocus);
                tb.KeyDown += new KeyEventHandler(handle_textbox_KeyDown);
                tb.TextChanged += new EventHandler(handle_textbox_TextChanged);
            }
        }

        #region init and settings

        /// <summary>
        /// Used by the layout legend element: the legend is shown there anyway, so the "show
        /// legend" switch is hidden.
        /// </summary>
        public void Init(DotDensityPresentationDescription d)
        {
            _initializing = true;
            try
            {
                this.ckbShowLegend.Visible = false;
                this.Title = d.LegendTitle;
                this.SubTitle = d.LegendSubtitle;
                this.LegendText = d.LegendItemString;
                // Set after the texts, so loading them does not clear the switch.
                this.UseStandardText = d.UseDefaultLegendText;
            }
            finally
            {
                _initializing = false;
            }
        }

        /// <summary>
        /// Writes the four legend values into the given description and returns that same instance.
        /// ShowLegend and the fonts are not written.
        /// </summary>
        public DotDensityPresentationDescription GetSettings(DotDensityPresentationDescription d)
        {
            d.LegendTitle = Title;
            d.LegendSubtitle = SubTitle;
            d.LegendItemString = LegendText;
            d.UseDefaultLegendText = UseStandardText;
            return d;
        }

        /// <summary>
        /// Reloads only the three texts, e.g. after default texts were computed.
        /// </summary>
        public void InitTextFromDescription(DotDensityPresentationDescription d)
        {
            // The setters suppress events, so reloading the texts neither raises LegendChanged nor
            // clears the default-text switch.
            Title = d.LegendTitle;
            SubTitle = d.LegendSubtitle;
            LegendText = d.LegendItemString;
        }

        #endregion

        #region properties

        /// <summary>
        /// True while a box has focus, which means a typed edit may not yet have been committed by
        /// Enter or by leaving the box.
        /// </summary>
        public bool HasAnyTextboxFocus()
        {
            return this.tbTitle.Focused || this.tbSubTitle.Focused || this.tbLegendText.Focused;
        }

        public string Title
        {
            get { return this.tbTitle.Text; }
            // The setter restores the previous flag value instead of resetting it to false, so a
            // call from inside Init keeps Init's suppression active. The TextChanged event fired
            // by the assignment sees the flag and returns.
            set { bool old = _initializing; _initializing = true; this.tbTitle.Text = value; _initializing = old; }
        }

        public string SubTitle
        {
            get { return this.tbSubTitle.Text; }
            set { bool old = _initializing; _initializing = true; this.tbSubTitle.Text = value; _initializing = old; }
        }

        public string LegendText
        {
            get { return this.tbLegendText.Text; }
            set { bool old = _initializing; _initializing = true; this.tbLegendText.Text = value; _initializing = old; }
        }

        /// <summary>
        /// Hidden from the property grid and from designer serialization.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public RgFont TitleFont
        {
            get { return _titleFont; }
            set { _titleFont = value; }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public RgFont SubTitleFont
        {
            get { return _subTitleFont; }
            set { _subTitleFont = value; }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public RgFont LegendTextFont
        {
            get { return _legendTextFont; }
            set { _legendTextFont = value; }
        }

        public bool ShowLegend
        {
            get { return this.ckbShowLegend.Checked; }
            set { bool old = _initializing; _initializing = true; this.ckbShowLegend.Checked = value; _initializing = old; }
        }

        public bool UseStandardText
        {
            get { return this.ckbDefaultText.Checked; }
            set { bool old = _initializing; _initializing = true; this.ckbDefaultText.Checked = value; _initializing = old; }
        }

        #endregion

        #region private

        private void raiseLegendChanged()
        {
            // Both the missing-subscriber case and loading from code end here without an event.
            if (LegendChanged != null && !_initializing)
            {
                LegendChanged(this, EventArgs.Empty);
            }
        }

        private void handle_ckbShowLegend_CheckedChanged(object sender, EventArgs e)
        {
            raiseLegendChanged();
        }

        /// <summary>
        /// Checking the box asks the owner for default texts (SetDefaultTextClicked) and then
        /// reports the change; unchecking it only reports the change.
        /// </summary>
        private void handle_ckbDefaultText_CheckedChanged(object sender, EventArgs e)
        {
            if (_initializing)
            {
                return;
            }
            // The owner's handler runs before LegendChanged, so any texts it loads are already in
            // place when listeners read the settings.
            if (this.ckbDefaultText.Checked && SetDefaultTextClicked != null)
            {
                SetDefaultTextClicked(this, EventArgs.Empty);
            }
            raiseLegendChanged();
        }

        private void handle_textbox_GotFocus(object sender, EventArgs e)
        {
            // This drops any pending mark left over from earlier, so only typing done after focus
            // counts.
            _textChanged = false;
        }

        private void handle_textbox_LostFocus(object sender, EventArgs e)
        {
            if (_textChanged)
            {
                _textChanged = false;
                raiseLegendChanged();
            }
        }

        private void handle_textbox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter commits only when something was typed. Pressing it again without further edits
            // raises nothing.
            if (e.KeyCode == Keys.Return && _textChanged)
            {
                _textChanged = false;
                raiseLegendChanged();
            }
        }

        /// <summary>
        /// Only edits made while the box has focus count as user edits; they switch default
        /// texts off without raising an event (the edit is committed on Enter or on leaving).
        /// </summary>
        private void handle_textbox_TextChanged(object sender, EventArgs e)
        {
            if (_initializing)
            {
                return;
            }
            TextBox tb = sender as TextBox;
            // The focus test separates typing from text set while the box is unfocused.
            if (tb != null && tb.Focused)
            {
                _textChanged = true;
                this.UseStandardText = false;
            }
        }

        /// <summary>
        /// Places the eight child controls at fixed positions. The three text boxes are anchored
        /// left and right, so they widen with the control above its 200 by 130 minimum size.
        /// </summary>
        private void InitializeComponent()
        {
            this.ckbShowLegend = new CheckBox();
            this.lblTitle = new Label();
            this.tbTitle = new TextBox();
            this.lblSubTitle = new Label();
            this.tbSubTitle = new TextBox();
            this.lblLegendText = new Label();
            this.tbLegendText = new TextBox();
            this.ckbDefaultText = new CheckBox();
            this.SuspendLayout();
            // 
            // ckbShowLegend
            // 
            this.ckbShowLegend.Location = new Point(4, 4);
            this.ckbShowLegend.Size = new Size(240, 20);
            this.ckbShowLegend.Name = "ckbShowLegend";
            this.ckbShowLegend.Text = "Show legend";
            // 
            // lblTitle
            // 
            this.lblTitle.Location = new Point(4, 30);
            this.lblTitle.Size = new Size(70, 18);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Text = "Title";
            // 
            // tbTitle
            // 
            this.tbTitle.Location = new Point(78, 28);
            this.tbTitle.Size = new Size(170, 20);
            this.tbTitle.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
            this.tbTitle.Name = "tbTitle";
            // 
            // lblSubTitle
            // 
            this.lblSubTitle.Location = new Point(4, 56);
            this.lblSubTitle.Size = new Size(70, 18);
            this.lblSubTitle.Name = "lblSubTitle";
            this.lblSubTitle.Text = "Subtitle";
            // 
            // tbSubTitle
            // 
            this.tbSubTitle.Location = new Point(78, 54);
            this.tbSubTitle.Size = new Size(170, 20);
            this.tbSubTitle.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
            this.tbSubTitle.Name = "tbSubTitle";
            // 
            // lblLegendText
            // 
            this.lblLegendText.Location = new Point(4, 82);
            this.lblLegendText.Size = new Size(70, 18);
            this.lblLegendText.Name = "lblLegendText";
            this.lblLegendText.Text = "Legend text";
            // 
            // tbLegendText
            // 
            this.tbLegendText.Location = new Point(78, 80);
            this.tbLegendText.Size = new Size(170, 20);
            this.tbLegendText.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
            this.tbLegendText.Name = "tbLegendText";
            // 
            // ckbDefaultText
            // 
            this.ckbDefaultText.Location = new Point(4, 106);
            this.ckbDefaultText.Size = new Size(240, 20);
            this.ckbDefaultText.Name = "ckbDefaultText";
            this.ckbDefaultText.Text = "Use default texts";
            // 
            // DotDensityLegendControl
            // 
            this.Controls.Add(this.ckbShowLegend);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.tbTitle);
            this.Controls.Add(this.lblSubTitle);
            this.Controls.Add(this.tbSubTitle);
            this.Controls.Add(this.lblLegendText);
            this.Controls.Add(this.tbLegendText);
            this.Controls.Add(this.ckbDefaultText);
            this.MinimumSize = new Size(200, 130);
            this.Name = "DotDensityLegendControl";
            this.Size = new Size(252, 134);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
