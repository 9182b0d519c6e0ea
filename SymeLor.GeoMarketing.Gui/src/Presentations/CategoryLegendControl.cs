/*
 * Loads legend settings from one of four presentation description types into the edit controls,
 * and writes them back into a given description through the matching GetSettings overload. The
 * _initializing flag silences change reporting: initDescription sets it for the whole load, and
 * each property setter sets it around its own write and then restores the previous value, so
 * changes made in code never raise LegendChanged. Text edits are tracked in _textChanged between
 * focus events and reported on Enter or on focus loss, while the switches and the column count
 * report at once. The sort buttons only report the requested mode, and the three font properties
 * are only stored and handed back; no control here edits them.
 */
namespace SymeLor.GeoMarketing.Gui.Presentations
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    using SymeLor.GeoMarketing.Api;

    /// <summary>
    /// Legend page of the category based presentation editors (characteristics, star and Rubini
    /// characteristics, flows) and of the layout legend element. The category texts come from
    /// the data, so only title, subtitle, column count and the "show legend", "object count" and
    /// "default text" switches are edited here. LegendChanged is raised once per committed edit
    /// (Enter or leaving a box, or a click on a switch), not while Init runs.
    /// </summary>
    internal class CategoryLegendControl : UserControl
    {
        /// <summary>
        /// Carries the requested mode only; the control does not update _sortMode, so GetSettings
        /// writes the mode from the last characteristics Init.
        /// </summary>
        public delegate void SortClickedEventHandler(CategoryLegendControl sender, CategorySortMode sortMode);

        public event EventHandler LegendChanged;
        /// <summary>
        /// Raised only when the user checks the box, not on unchecking and not while loading.
        /// </summary>
        public event EventHandler SetDefaultTextClicked;
        public event SortClickedEventHandler SortClicked;

        /// <summary>
        /// Every initDescription call hides this box and nothing here shows it again, so it is
        /// visible only until the first Init; ShowLegend still reads and writes its state.
        /// </summary>
        private CheckBox ckbShowLegend;
        private Label lblTitle;
        private TextBox tbTitle;
        private Label lblSubTitle;
        private TextBox tbSubTitle;
        private CheckBox ckbDefaultText;
        private CheckBox ckbObjectCount;
        private Label lblColumns;
        private NumericUpDown nudColumns;
        private Button btnSortValues;
        private Button btnSortFrequency;
        private ListBox lbCategories;

        private RgFont _titleFont = new RgFont();
        private RgFont _subTitleFont = new RgFont();
        private RgFont _categoryFont = new RgFont();

        /// <summary>
        /// True while values are being loaded. It is read by raiseLegendChanged and by the
        /// default-text and text-changed handlers.
        /// </summary>
        private bool _initializing;
        /// <summary>
        /// Set by a focused text edit and cleared on focus gain and on each commit, so one edit
        /// raises LegendChanged at most once.
        /// </summary>
        private bool _textChanged;
        /// <summary>
        /// Set only by the characteristics Init and written back only by the characteristics
        /// GetSettings.
        /// </summary>
        private CategorySortMode _sortMode;

        public CategoryLegendControl()
        {
            InitializeComponent();

            this.ckbShowLegend.CheckedChanged += new EventHandler(handle_switch_Changed);
            this.ckbObjectCount.CheckedChanged += new EventHandler(handle_switch_Changed);
            // The column count shares the switch handler, so each up/down step raises
            // LegendChanged at once.
            this.nudColumns.ValueChanged += new EventHandler(handle_switch_Changed);
            this.ckbDefaultText.CheckedChanged += new EventHandler(handle_ckbDefaultText_CheckedChanged);
            this.btnSortValues.Click += new EventHandler(handle_btnSortValues_Click);
            this.btnSortFrequency.Click += new EventHandler(handle_btnSortFrequency_Click);
            // Both boxes share one set of handlers and the single _textChanged flag, which is why
            // the flag is reset on focus gain.
            foreach (TextBox tb in new TextBox[] { this.tbTitle, this.tbSubTitle })
            {
                tb.GotFocus += new EventHandler(handle_textbox_GotFocus);
                tb.LostFocus += new EventHandler(handle_textbox_LostFocus);
                tb.KeyDown += new KeyEventHandler(handle_textbox_KeyDown);
                tb.TextChanged += new EventHandler(handle_textbox_TextChanged);
            }
        }

        #region init and settings

        /// <summary>
        /// The overloads without preview lines leave the sort buttons and the category list hidden.
        /// </summary>
        public void Init(StarCharacteristicsPresentationDescription d)
        {
            initDescription(d.LegendTitle, d.LegendSubtitle, d.UseDefaultLegendText, d.ShowLegendObjectCounts, d.LegendColumns);
        }

        public void Init(RubiniCharacteristicsPresentationDescription d)
        {
            initDescription(d.LegendTitle, d.LegendSubtitle, d.UseDefaultLegendText, d.ShowLegendObjectCounts, d.LegendColumns);
        }

        public void Init(FlowPresentationDescription d)
        {
            initDescription(d.LegendTitle, d.LegendSubtitle, d.UseDefaultLegendText, d.ShowLegendObjectCounts, d.LegendColumns);
        }

        /// <summary>
        /// Characteristics also show their categories, one preview line each (value and object
        /// count, in the order of lines), and offer sorting.
        /// </summary>
        public void Init(CharacteristicsPresentationDescription d, ValueBasedRendererDataPreviewLine[] lines)
        {
            initDescription(d.LegendTitle, d.LegendSubtitle, d.UseDefaultLegendText, d.ShowLegendObjectCounts, d.LegendColumns);
            _sortMode = d.SortMode;
            this.btnSortValues.Visible = true;
            this.btnSortFrequency.Visible = true;
            this.lbCategories.Visible = true;
            this.lbCategories.BeginUpdate();
            this.lbCategories.Items.Clear();
            // A null array leaves the list empty, because it was already cleared above.
            if (lines != null)
            {
                foreach (ValueBasedRendererDataPreviewLine line in lines)
                {
                    // Example: a value North with 12 objects is shown as "North (12)".
                    this.lbCategories.Items.Add(String.Format("{0} ({1})", line.Value, line.ObjectCount));
                }
            }
            this.lbCategories.EndUpdate();
        }

        /// <summary>
        /// The returned value is d with its legend fields and sort mode overwritten from the
        /// controls; its other fields keep the values they had.
        /// </summary>
        public CharacteristicsPresentationDescription GetSettings(CharacteristicsPresentationDescription d)
        {
            d.LegendTitle = Title; d.LegendSubtitle = SubTitle; d.UseDefaultLegendText = UseDefaultText;
            d.ShowLegendObjectCounts = ShowObjectCount; d.LegendColumns = LegendColumnCount;
            d.SortMode = _sortMode;
            return d;
        }

        /// <summary>
        /// Same as the characteristics overload, except that the sort mode is not written.
        /// </summary>
        public StarCharacteristicsPresentationDescription GetSettings(StarCharacteristicsPresentationDescription d)
        {
            d.LegendTitle = Title; d.LegendSubtitle = SubTitle; d.UseDefaultLegendText = UseDefaultText;
            d.ShowLegendObjectCounts = ShowObjectCount; d.LegendColumns = LegendColumnCount;
            return d;
        }

        public RubiniCharacteristicsPresentationDescription GetSettings(RubiniCharacteristicsPresentationDescription d)
        {
            d.LegendTitle = Title; d.LegendSubtitle = SubTitle; d.UseDefaultLegendText = UseDefaultText;
            d.ShowLegendObjectCounts = ShowObjectCount; d.LegendColumns = LegendColumnCount;
            return d;
        }

        public FlowPresentationDescription GetSettings(FlowPresentationDescription d)
        {
            d.LegendTitle = Title; d.LegendSubtitle = SubTitle; d.UseDefaultLegendText = UseDefaultText;
            d.ShowLegendObjectCounts = ShowObjectCount; d.LegendColumns = LegendColumnCount;
            return d;
        }

        /// <summary>
        /// Reloads only title and subtitle, e.g. after default texts were computed.
        /// </summary>
        public void InitTextFromDescription(CharacteristicsPresentationDescription d)
        {
            // Title and SubTitle suppress events, so reloading the texts raises no LegendChanged
            // and does not clear the default-text switch.
            Title = d.LegendTitle;
            SubTitle = d.LegendSubtitle;
        }

        public void InitTextFromDescription(StarCharacteristicsPresentationDescription d)
        {
            Title = d.LegendTitle;
            SubTitle = d.LegendSubtitle;
        }

        public void InitTextFromDescription(RubiniCharacteristicsPresentationDescription d)
        {
            Title = d.LegendTitle;
            SubTitle = d.LegendSubtitle;
        }

        public void InitTextFromDescription(FlowPresentationDescription d)
        {
            Title = d.LegendTitle;
            SubTitle = d.LegendSubtitle;
        }

        /// <summary>
        /// Used by the layout legend element: the legend is shown there anyway, so the "show
        /// legend" switch is hidden. Sorting is offered for characteristics only.
        /// </summary>
        private void initDescription(string title, string subTitle, bool useDefault, bool showCounts, int columns)
        {
            _initializing = true;
            try
            {
                // Hidden on every load; the characteristics Init shows the sort buttons and the
                // list again after this call.
                this.ckbShowLegend.Visible = false;
                this.btnSortValues.Visible = false;
                this.btnSortFrequency.Visible = false;
                this.lbCategories.Visible = false;
                this.Title = title;
                this.SubTitle = subTitle;
                this.ShowObjectCount = showCounts;
                this.LegendColumnCount = columns;
                // Set after the texts, so loading them does not clear the switch.
                this.UseDefaultText = useDefault;
            }
            finally
            {
                // Placed in finally so that a throwing setter cannot leave change reporting
                // switched off for good.
                _initializing = false;
            }
        }

        #endregion

        #region properties

        public bool HasAnyTextboxFocus()
        {
            return this.tbTitle.Focused || this.tbSubTitle.Focused;
        }

        public string Title
        {
            get { return this.tbTitle.Text; }
            // The old flag is saved and restored so that a call inside initDescription does not
            // end the load's quiet period early.
            set { bool old = _initializing; _initializing = true; this.tbTitle.Text = value; _initializing = old; }
        }

        public string SubTitle
        {
            get { return this.tbSubTitle.Text; }
            set { bool old = _initializing; _initializing = true; this.tbSubTitle.Text = value; _initializing = old; }
        }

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
        public RgFont CategoryFont
        {
            get { return _categoryFont; }
            set { _categoryFont = value; }
        }

        public bool ShowLegend
        {
            get { return this.ckbShowLegend.Checked; }
            set { bool old = _initializing; _initializing = true; this.ckbShowLegend.Checked = value; _initializing = old; }
        }

        public bool UseDefaultText
        {
            get { return this.ckbDefaultText.Checked; }
            set { bool old = _initializing; _initializing = true; this.ckbDefaultText.Checked = value; _initializing = old; }
        }

        public bool ShowObjectCount
        {
            get { return this.ckbObjectCount.Checked; }
            set { bool old = _initializing; _initializing = true; this.ckbObjectCount.Checked = value; _initializing = old; }
        }

        /// <summary>
        /// Values outside 1..20 are clamped.
        /// </summary>
        public int LegendColumnCount
        {
            get { return (int)this.nudColumns.Value; }
            set
            {
                bool old = _initializing;
                _initializing = true;
                // Example: 0 becomes 1 and 25 becomes 20. NumericUpDown.Value throws
                // ArgumentOutOfRangeException for values outside Minimum..Maximum.
                this.nudColumns.Value = Math.Max(this.nudColumns.Minimum, Math.Min(this.nudColumns.Maximum, value));
                _initializing = old;
            }
        }

        #endregion

        #region private

        private void raiseLegendChanged()
        {
            // Every path that reports a change passes through here, so this single _initializing
            // check covers the switches, the default-text box and the text commits.
            if (LegendChanged != null && !_initializing)
            {
                LegendChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The new value is not read here; listeners get it through the properties or through
        /// GetSettings.
        /// </summary>
        private void handle_switch_Changed(object sender, EventArgs e)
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
            // SetDefaultTextClicked runs before LegendChanged, so any texts the owner loads
            // through InitTextFromDescription are already in place when the change is reported.
            if (this.ckbDefaultText.Checked && SetDefaultTextClicked != null)
            {
                SetDefaultTextClicked(this, EventArgs.Empty);
            }
            raiseLegendChanged();
        }

        private void handle_btnSortValues_Click(object sender, EventArgs e)
        {
            if (SortClicked != null)
            {
                SortClicked(this, CategorySortMode.Values);
            }
        }

        private void handle_btnSortFrequency_Click(object sender, EventArgs e)
        {
            if (SortClicked != null)
            {
                SortClicked(this, CategorySortMode.Frequency);
            }
        }

        private void handle_textbox_GotFocus(object sender, EventArgs e)
        {
            // Reset on entry, so a commit covers only the edits made during this focus.
            _textChanged = false;
        }

        private void handle_textbox_LostFocus(object sender, EventArgs e)
        {
            if (_textChanged)
            {
                // Cleared before raising, so a later Enter or focus loss does not report the same
                // edit again.
                _textChanged = false;
                raiseLegendChanged();
            }
        }

        private void handle_textbox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter without any edit raises nothing.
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
            // Text changes made while the box has no focus are not counted as user edits.
            if (tb != null && tb.Focused)
            {
                _textChanged = true;
                // Set through the property, so the default-text handler sees _initializing and
                // raises nothing; the switch change is reported with the text commit.
                this.UseDefaultText = false;
            }
        }

        /// <summary>
        /// The nudColumns Minimum and Maximum set here give the 1..20 range that LegendColumnCount
        /// clamps to. The sort buttons and the category list start hidden.
        /// </summary>
        private void InitializeComponent()
        {
            this.ckbShowLegend = new CheckBox();
            this.lblTitle = new Label();
            this.tbTitle = new TextBox();
            this.lblSubTitle = new Label();
            this.tbSubTitle = new TextBox();
            this.ckbDefaultText = new CheckBox();
            this.ckbObjectCount = new CheckBox();
            this.lblColumns = new Label();
            this.nudColumns = new NumericUpDown();
            this.btnSortValues = new Button();
            this.btnSortFrequency = new Button();
            this.lbCategories = new ListBox();
            ((ISupportInitialize)(this.nudColumns)).BeginInit();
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
            // ckbDefaultText
            // 
            this.ckbDefaultText.Location = new Point(4, 80);
            this.ckbDefaultText.Size = new Size(240, 20);
            this.ckbDefaultText.Name = "ckbDefaultText";
            this.ckbDefaultText.Text = "Use default texts";
            // 
            // ckbObjectCount
            // 
            this.ckbObjectCount.Location = new Point(4, 102);
            this.ckbObjectCount.Size = new Size(240, 20);
            this.ckbObjectCount.Name = "ckbObjectCount";
            this.ckbObjectCount.Text = "Show object counts";
            // 
            // lblColumns
            // 
            this.lblColumns.Location = new Point(4, 128);
            this.lblColumns.Size = new Size(110, 18);
            this.lblColumns.Name = "lblColumns";
            this.lblColumns.Text = "Legend columns";
            // 
            // nudColumns
            // 
            this.nudColumns.Location = new Point(118, 126);
            this.nudColumns.Size = new Size(50, 20);
            this.nudColumns.Minimum = 1;
            this.nudColumns.Maximum = 20;
            this.nudColumns.Value = 1;
            this.nudColumns.Name = "nudColumns";
            // 
            // btnSortValues
            // 
            this.btnSortValues.Location = new Point(4, 154);
            this.btnSortValues.Size = new Size(120, 23);
            this.btnSortValues.Name = "btnSortValues";
            this.btnSortValues.Text = "Sort by values";
            this.btnSortValues.Visible = false;
            // 
            // btnSortFrequency
            // 
            this.btnSortFrequency.Location = new Point(128, 154);
            this.btnSortFrequency.Size = new Size(120, 23);
            this.btnSortFrequency.Name = "btnSortFrequency";
            this.btnSortFrequency.Text = "Sort by frequency";
            this.btnSortFrequency.Visible = false;
            // 
            // lbCategories
            // 
            this.lbCategories.Location = new Point(4, 181);
            this.lbCategories.Size = new Size(244, 82);
            this.lbCategories.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom;
            this.lbCategories.IntegralHeight = false;
            this.lbCategories.SelectionMode = SelectionMode.None;
            this.lbCategories.Name = "lbCategories";
            this.lbCategories.Visible = false;
            // 
            // CategoryLegendControl
            // 
            this.Controls.Add(this.ckbShowLegend);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.tbTitle);
            this.Controls.Add(this.lblSubTitle);
            this.Controls.Add(this.tbSubTitle);
            this.Controls.Add(this.ckbDefaultText);
            this.Controls.Add(this.ckbObjectCount);
            this.Controls.Add(this.lblColumns);
            this.Controls.Add(this.nudColumns);
            this.Controls.Add(this.btnSortValues);
            this.Controls.Add(this.btnSortFrequency);
            this.Controls.Add(this.lbCategories);
            this.MinimumSize = new Size(200, 160);
            this.Name = "CategoryLegendControl";
            this.Size = new Size(252, 267);
            ((ISupportInitialize)(this.nudColumns)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
