/*
 * Edits the legend texts and switches of a presentation and reports user edits through two events.
 * An owner fills the control either with init plus SetCategoryStrings or with one of the Init
 * overloads. It reads the values back through the properties, GetCategoryStrings or the matching
 * GetSettings overload. The _initializing flag is the shared guard: every programmatic write sets
 * it, so the change handlers that those writes trigger stay silent. Text box edits are collected
 * in _textChanged and committed as one LegendChanged on Enter or loss of focus, while switches
 * report at once.
 */
namespace SymeLor.GeoMarketing.Gui.Presentations
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    using SymeLor.GeoMarketing.Api;

    /// <summary>
    /// Legend page of the range based presentation editors (simple, prism, grid, symbol, ABC,
    /// distances, radial, star, Rubini, pictogram, Delaunay) and of the layout legend element.
    /// It edits title, subtitle, one text per range (category), the column count and the
    /// "show legend", "object count" and "default text" switches. The owner reads the values
    /// back and writes them into the presentation description; LegendChanged is raised once per
    /// committed edit (Enter or leaving a box, or a click on a switch), not while Init runs.
    /// </summary>
    internal class LegendControl : UserControl
    {
        /// <summary>
        /// Raised after a committed text edit or a switch change made by the user;
        /// raiseLegendChanged drops it while _initializing is set, so filling the control from a
        /// description does not raise it.
        /// </summary>
        public event EventHandler LegendChanged;
        /// <summary>
        /// Raised only when the user checks the default text switch, and before LegendChanged, so a
        /// handler that replaces the category texts does so before the change is reported.
        /// </summary>
        public event EventHandler SetDefaultTextClicked;

        private CheckBox ckbShowLegend;
        private Label lblTitle;
        private TextBox tbTitle;
        private Label lblSubTitle;
        private TextBox tbSubTitle;
        private CheckBox ckbDefaultText;
        private CheckBox ckbObjectCount;
        private Label lblColumns;
        private NumericUpDown nudColumns;
        private Label lblCategories;
        private Panel pnlCategories;

        /// <summary>
        /// Box i and _countLabels[i] belong to the same category: buildCategoryRows adds them in
        /// pairs and clears both lists together.
        /// </summary>
        private List<TextBox> _categoryBoxes = new List<TextBox>();
        private List<Label> _countLabels = new List<Label>();
        /// <summary>
        /// Counts from the last init or Init call, kept so SetCategoryStrings can rebuild rows with
        /// them; index i belongs to category i, and the array may be shorter than the number of
        /// categories.
        /// </summary>
        private int[] _counts = new int[0];

        private RgFont _titleFont = new RgFont();
        private RgFont _subTitleFont = new RgFont();
        private RgFont _categoryFont = new RgFont();

        /// <summary>
        /// While true, programmatic changes to boxes and switches raise neither LegendChanged nor
        /// SetDefaultTextClicked, and text changes do not switch the default texts off.
        /// </summary>
        private bool _initializing;
        /// <summary>
        /// Set by a user edit in the focused box and cleared on focus gain and on commit; one flag
        /// serves all boxes because only one box has focus at a time.
        /// </summary>
        private bool _textChanged;
        /// <summary>
        /// Read by buildCategoryRows for each new count label, so rows built later follow the
        /// current setting.
        /// </summary>
        private bool _showObjectCountOption = true;

        public LegendControl()
        {
            InitializeComponent();

            // The three switches report at once; the default text switch has its own handler
            // because checking it also asks the owner for default texts.
            this.ckbShowLegend.CheckedChanged += new EventHandler(handle_switch_Changed);
            this.ckbObjectCount.CheckedChanged += new EventHandler(handle_switch_Changed);
            this.nudColumns.ValueChanged += new EventHandler(handle_switch_Changed);
            this.ckbDefaultText.CheckedChanged += new EventHandler(handle_ckbDefaultText_CheckedChanged);
            // Category boxes get the same wiring when buildCategoryRows creates them.
            wireTextBox(this.tbTitle);
            wireTextBox(this.tbSubTitle);
        }

        #region init and settings

        /// <summary>
        /// Builds one text box per category string; counts[i] is shown beside box i (missing
        /// counts show nothing). Raises no event.
        /// </summary>
        public void init(string[] categoryStrings, int[] counts)
        {
            // Unlike initDescription, this only rebuilds the rows: the title, the switches and the
            // visibility of the show legend switch stay as they are.
            _initializing = true;
            try
            {
                // Null counts become an empty array, so every count label is left blank.
                _counts = counts ?? new int[0];
                buildCategoryRows(categoryStrings ?? new string[0]);
            }
            finally
            {
                _initializing = false;
            }
        }

        /// <summary>
        /// Replaces the category texts, e.g. with default texts. A different number of strings
        /// rebuilds the rows with the counts of the last init. Raises no event.
        /// </summary>
        public void SetCategoryStrings(string[] categoryStrings)
        {
            _initializing = true;
            try
            {
                string[] strings = categoryStrings ?? new string[0];
                // A different count means the boxes no longer match the categories, so all rows
                // are rebuilt and the return still runs the finally block; e.g. 3 boxes and 4
                // strings give 4 new rows, whose counts come from _counts.
                if (strings.Length != _categoryBoxes.Count)
                {
                    buildCategoryRows(strings);
                    return;
                }
                // With the same count the boxes are reused, which keeps focus and scroll position;
                // the guard stops their TextChanged from switching the default texts off.
                for (int i = 0; i < strings.Length; i++)
                {
                    _categoryBoxes[i].Text = strings[i];
                }
            }
            finally
            {
                _initializing = false;
            }
        }

        public string[] GetCategoryStrings()
        {
            // Texts in row order; an empty array when there are no rows.
            string[] result = new string[_categoryBoxes.Count];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = _categoryBoxes[i].Text;
            }
            return result;
        }

        /// <summary>
        /// Each Init overload passes the legend fields of its description to initDescription; the
        /// overloads differ only in the count option and in which string array fills the rows.
        /// </summary>
        public void Init(SimplePresentationDescription d, int[] counts)
        {
            initDescription(d.LegendTitle, d.LegendSubtitle, d.LegendRangeStrings, counts, d.UseDefaultLegendText, true, d.ShowLegendObjectCounts, d.LegendColumns);
        }

        public void Init(PrismPresentationDescription d, int[] counts)
        {
            initDescription(d.LegendTitle, d.LegendSubtitle, d.LegendRangeStrings, counts, d.UseDefaultLegendText, true, d.ShowLegendObjectCounts, d.LegendColumns);
        }

        /// <summary>
        /// Grid ranges have no object counts, so the count option is hidden.
        /// </summary>
        public void Init(GridPresentationDescription d)
        {
            // The counts array is only sized to the ranges, with every entry 0; since countOption
            // is false, the labels showing these zeros stay hidden. Null ranges give an empty
            // array and blank labels.
            int[] counts = new int[d.Ranges == null ? 0 : d.Ranges.Length];
            initDescription(d.LegendTitle, d.LegendSubtitle, d.LegendRangeStrings, counts, d.UseDefaultLegendText, false, false, d.LegendColumns);
        }

        public void Init(AbcPresentationDescription d, int[] counts)
        {
            initDescription(d.LegendTitle, d.LegendSubtitle, d.LegendRangeStrings, counts, d.UseDefaultLegendText, true, d.ShowLegendObjectCounts, d.LegendColumns);
        }

        public void Init(AbcLimitedPresentationDescription d, int[] counts)
        {
            initDescription(d.LegendTitle, d.LegendSubtitle, d.LegendRangeStrings, counts, d.UseDefaultLegendText, true, d.ShowLegendObjectCounts, d.LegendColumns);
        }

        public void Init(DistanceToNextLocationPresentationDescription d, int[] counts)
        {
            initDescription(d.LegendTitle, d.LegendSubtitle, d.LegendRangeStrings, counts, d.UseDefaultLegendText, true, d.ShowLegendObjectCounts, d.LegendColumns);
        }

        public void Init(DistanceToMatchedLocationPresentationDescription d, int[] counts)
        {
            initDescription(d.LegendTitle, d.LegendSubtitle, d.LegendRangeStrings, counts, d.UseDefaultLegendText, true, d.ShowLegendObjectCounts, d.LegendColumns);
        }

        public void Init(RadialPresentationDescription d, int[] counts)
        {
            initDescription(d.LegendTitle, d.LegendSubtitle, d.LegendRangeStrings, counts, d.UseDefaultLegendText, true, d.ShowLegendObjectCounts, d.LegendColumns);
        }

        public void Init(MatchedRadialPresentationDescription d, int[] counts)
        {
            initDescription(d.LegendTitle, d.LegendSubtitle, d.LegendRangeStrings, counts, d.UseDefaultLegendText, true, d.ShowLegendObjectCounts, d.LegendColumns);
        }

        public void Init(StarDistancesPresentationDescription d, int[] counts)
        {
            initDescription(d.LegendTitle, d.LegendSubtitle, d.LegendRangeStrings, counts, d.UseDefaultLegendText, true, d.ShowLegendObjectCounts, d.LegendColumns);
        }

        public void Init(RubiniDistancesPresentationDescription d, int[] counts)
        {
            initDescription(d.LegendTitle, d.LegendSubtitle, d.LegendRangeStrings, counts, d.UseDefaultLegendText, true, d.ShowLegendObjectCounts, d.LegendColumns);
        }

        /// <summary>
        /// Pictograms show their captions where the other types show range strings.
        /// </summary>
        public void Init(PictogramPresentationDescription d, int[] counts)
        {
            initDescription(d.LegendTitle, d.LegendSubtitle, d.LegendPictogramCaptions, counts, d.UseDefaultLegendText, true, d.ShowLegendObjectCounts, d.LegendColumns);
        }

        /// <summary>
        /// The Delaunay description keeps no object count switch, so the option is hidden.
        /// </summary>
        public void Init(DelaunayPresentationDescription d, int[] counts)
        {
            initDescription(d.LegendTitle, d.LegendSubtitle, d.LegendRangeStrings, counts, d.UseDefaultLegendText, false, false, d.LegendColumns);
        }

        /// <summary>
        /// Each GetSettings overload writes the current values into the given description and
        /// returns that same instance; use the overload that matches the Init call, so the texts go
        /// back to the field they came from.
        /// </summary>
        public SimplePresentationDescription GetSettings(SimplePresentationDescription d)
        {
            d.LegendTitle = Title; d.LegendSubtitle = SubTitle; d.LegendRangeStrings = GetCategoryStrings();
            d.UseDefaultLegendText = UseDefaultText; d.ShowLegendObjectCounts = ShowObjectCount; d.LegendColumns = LegendColumnCount;
            return d;
        }

        public PrismPresentationDescription GetSettings(PrismPresentationDescription d)
        {
            d.LegendTitle = Title; d.LegendSubtitle = SubTitle; d.LegendRangeStrings = GetCategoryStrings();
            d.UseDefaultLegendText = UseDefaultText; d.ShowLegendObjectCounts = ShowObjectCount; d.LegendColumns = LegendColumnCount;
            return d;
        }

        public GridPresentationDescription GetSettings(GridPresentationDescription d)
        {
            d.LegendTitle = Title; d.LegendSubtitle = SubTitle; d.LegendRangeStrings = GetCategoryStrings();
            // ShowLegendObjectCounts is left as it was, since Init hides the count option for this
            // type.
            d.UseDefaultLegendText = UseDefaultText; d.LegendColumns = LegendColumnCount;
            return d;
        }

        public AbcPresentationDescription GetSettings(AbcPresentationDescription d)
        {
            d.LegendTitle = Title; d.LegendSubtitle = SubTitle; d.LegendRangeStrings = GetCategoryStrings();
            d.UseDefaultLegendText = UseDefaultText; d.ShowLegendObjectCounts = ShowObjectCount; d.LegendColumns = LegendColumnCount;
            return d;
        }

        public AbcLimitedPresentationDescription GetSettings(AbcLimitedPresentationDescription d)
        {
            d.LegendTitle = Title; d.LegendSubtitle = SubTitle; d.LegendRangeStrings = GetCategoryStrings();
            d.UseDefaultLegendText = UseDefaultText; d.ShowLegendObjectCounts = ShowObjectCount; d.LegendColumns = LegendColumnCount;
            return d;
        }

        public DistanceToNextLocationPresentationDescription GetSettings(DistanceToNextLocationPresentationDescription d)
        {
            d.LegendTitle = Title; d.LegendSubtitle = SubTitle; d.LegendRangeStrings = GetCategoryStrings();
            d.UseDefaultLegendText = UseDefaultText; d.ShowLegendObjectCounts = ShowObjectCount; d.LegendColumns = LegendColumnCount;
            return d;
        }

        public DistanceToMatchedLocationPresentationDescription GetSettings(DistanceToMatchedLocationPresentationDescription d)
        {
            d.LegendTitle = Title; d.LegendSubtitle = SubTitle; d.LegendRangeStrings = GetCategoryStrings();
            d.UseDefaultLegendText = UseDefaultText; d.ShowLegendObjectCounts = ShowObjectCount; d.LegendColumns = LegendColumnCount;
            return d;
        }

        public RadialPresentationDescription GetSettings(RadialPresentationDescription d)
        {
            d.LegendTitle = Title; d.LegendSubtitle = SubTitle; d.LegendRangeStrings = GetCategoryStrings();
            d.UseDefaultLegendText = UseDefaultText; d.ShowLegendObjectCounts = ShowObjectCount; d.LegendColumns = LegendColumnCount;
            return d;
        }

        public MatchedRadialPresentationDescription GetSettings(MatchedRadialPresentationDescription d)
        {
            d.LegendTitle = Title; d.LegendSubtitle = SubTitle; d.LegendRangeStrings = GetCategoryStrings();
            d.UseDefaultLegendText = UseDefaultText; d.ShowLegendObjectCounts = ShowObjectCount; d.LegendColumns = LegendColumnCount;
            return d;
        }

        public StarDistancesPresentationDescription GetSettings(StarDistancesPresentationDescription d)
        {
            d.LegendTitle = Title; d.LegendSubtitle = SubTitle; d.LegendRangeStrings = GetCategoryStrings();
            d.UseDefaultLegendText = UseDefaultText; d.ShowLegendObjectCounts = ShowObjectCount; d.LegendColumns = LegendColumnCount;
            return d;
        }

        public RubiniDistancesPresentationDescription GetSettings(RubiniDistancesPresentationDescription d)
        {
            d.LegendTitle = Title; d.LegendSubtitle = SubTitle; d.LegendRangeStrings = GetCategoryStrings();
            d.UseDefaultLegendText = UseDefaultText; d.ShowLegendObjectCounts = ShowObjectCount; d.LegendColumns = LegendColumnCount;
            return d;
        }

        public PictogramPresentationDescription GetSettings(PictogramPresentationDescription d)
        {
            // Texts go back to the captions, the field Init read them from.
            d.LegendTitle = Title; d.LegendSubtitle = SubTitle; d.LegendPictogramCaptions = GetCategoryStrings();
            d.UseDefaultLegendText = UseDefaultText; d.ShowLegendObjectCounts = ShowObjectCount; d.LegendColumns = LegendColumnCount;
            return d;
        }

        public DelaunayPresentationDescription GetSettings(DelaunayPresentationDescription d)
        {
            d.LegendTitle = Title; d.LegendSubtitle = SubTitle; d.LegendRangeStrings = GetCategoryStrings();
            // As for grids, the object count field is not written, matching the hidden option.
            d.UseDefaultLegendText = UseDefaultText; d.LegendColumns = LegendColumnCount;
            return d;
        }

        /// <summary>
        /// Used by the layout legend element: the legend is shown there anyway, so the "show
        /// legend" switch is hidden.
        /// </summary>
        private void initDescription(string title, string subTitle, string[] strings, int[] counts, bool useDefault, bool countOption, bool showCounts, int columns)
        {
            // Each property setter below saves and restores this flag, so all of them stay silent
            // until the finally block clears it.
            _initializing = true;
            try
            {
                // The show legend switch stays hidden from here on; this control does not make it
                // visible again.
                this.ckbShowLegend.Visible = false;
                // Set before buildCategoryRows, which gives each new count label this visibility.
                this.ShowObjectCountOption = countOption;
                this.Title = title;
                this.SubTitle = subTitle;
                this.ShowObjectCount = showCounts;
                this.LegendColumnCount = columns;
                _counts = counts ?? new int[0];
                buildCategoryRows(strings ?? new string[0]);
                // Set after the texts, so loading them does not clear the switch.
                this.UseDefaultText = useDefault;
            }
            finally
            {
                _initializing = false;
            }
        }

        #endregion

        #region properties

        /// <summary>
        /// True while the title, subtitle or any category box has focus, that is, while an edit may
        /// still be uncommitted.
        /// </summary>
        public bool HasAnyTextboxFocus()
        {
            if (this.tbTitle.Focused || this.tbSubTitle.Focused)
            {
                return true;
            }
            foreach (TextBox tb in _categoryBoxes)
            {
                if (tb.Focused)
                {
                    return true;
                }
            }
            return false;
        }

        public string Title
        {
            get { return this.tbTitle.Text; }
            // Restores the previous flag instead of clearing it, so the setter also stays silent
            // when called inside initDescription.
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
            // Because of the guard, only a click on the switch raises LegendChanged; assigning
            // this property does not.
            set { bool old = _initializing; _initializing = true; this.ckbShowLegend.Checked = value; _initializing = old; }
        }

        public bool UseDefaultText
        {
            get { return this.ckbDefaultText.Checked; }
            // Because of the guard, setting this to true here does not raise
            // SetDefaultTextClicked; only a click does.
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
                // NumericUpDown throws when Value is outside Minimum..Maximum, hence the clamp: 0
                // becomes max(1, min(20, 0)) = 1, and 25 becomes 20.
                this.nudColumns.Value = Math.Max(this.nudColumns.Minimum, Math.Min(this.nudColumns.Maximum, value));
                _initializing = old;
            }
        }

        /// <summary>
        /// Shows or hides the object count switch and the counts beside the categories.
        /// </summary>
        public bool ShowObjectCountOption
        {
            get { return _showObjectCountOption; }
            set
            {
                _showObjectCountOption = value;
                this.ckbObjectCount.Visible = value;
                // Existing count labels change at once; labels built later read the field.
                foreach (Label l in _countLabels)
                {
                    l.Visible = value;
                }
            }
        }

        public bool ShowColumnCountOption
        {
            get { return this.nudColumns.Visible; }
            set
            {
                // Only visibility changes: LegendColumnCount keeps its value, and GetSettings
                // still writes it.
                this.nudColumns.Visible = value;
                this.lblColumns.Visible = value;
            }
        }

        #endregion

        #region private

        private void buildCategoryRows(string[] strings)
        {
            // Layout is suspended while rows are removed and added, and it is resumed in the
            // finally block.
            this.pnlCategories.SuspendLayout();
            try
            {
                // Disposing a control also removes it from the panel, so old rows leave no
                // controls behind and their handlers fire no more.
                foreach (TextBox tb in _categoryBoxes)
                {
                    tb.Dispose();
                }
                foreach (Label l in _countLabels)
                {
                    l.Dispose();
                }
                _categoryBoxes.Clear();
                _countLabels.Clear();
                // Scrolling back to the top first makes the positions below absolute, because in a
                // scrolled AutoScroll panel a Location is relative to the visible area.
                this.pnlCategories.AutoScrollPosition = new Point(0, 0);

                // Sizes come from the current client width and are then kept by the anchors. At
                // the designed width of 244, a box is 174 wide at x 0 and its label is 60 wide at
                // x 180; narrow panels fall back to a box width of 60 and a label x of 64.
                int width = this.pnlCategories.ClientSize.Width;
                for (int i = 0; i < strings.Length; i++)
                {
                    TextBox tb = new TextBox();
                    // Rows are 24 pixels apart; the label sits 3 lower to line up with the box
                    // text.
                    tb.Location = new Point(0, i * 24);
                    tb.Size = new Size(Math.Max(60, width - 70), 20);
                    tb.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
                    tb.Text = strings[i];
                    wireTextBox(tb);

                    Label l = new Label();
                    l.Location = new Point(Math.Max(64, width - 64), i * 24 + 3);
                    l.Size = new Size(60, 18);
                    l.Anchor = AnchorStyles.Top | AnchorStyles.Right;
                    l.TextAlign = ContentAlignment.MiddleRight;
                    // A count array shorter than the rows leaves the remaining labels blank; e.g.
                    // counts {5, 3} with three categories leave the third label empty.
                    l.Text = i < _counts.Length ? _counts[i].ToString() : "";
                    l.Visible = _showObjectCountOption;

                    _categoryBoxes.Add(tb);
                    _countLabels.Add(l);
                    this.pnlCategories.Controls.Add(tb);
                    this.pnlCategories.Controls.Add(l);
                }
            }
            finally
            {
                this.pnlCategories.ResumeLayout();
            }
        }

        /// <summary>
        /// All boxes share these four handlers, which together commit an edit on Enter or when the
        /// box loses focus.
        /// </summary>
        private void wireTextBox(TextBox tb)
        {
            tb.GotFocus += new EventHandler(handle_textbox_GotFocus);
            tb.LostFocus += new EventHandler(handle_textbox_LostFocus);
            tb.KeyDown += new KeyEventHandler(handle_textbox_KeyDown);
            tb.TextChanged += new EventHandler(handle_textbox_TextChanged);
        }

        private void raiseLegendChanged()
        {
            if (LegendChanged != null && !_initializing)
            {
                LegendChanged(this, EventArgs.Empty);
            }
        }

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
            // Programmatic checks end here, including the uncheck that handle_textbox_TextChanged
            // makes through UseDefaultText.
            if (_initializing)
            {
                return;
            }
            if (this.ckbDefaultText.Checked && SetDefaultTextClicked != null)
            {
                SetDefaultTextClicked(this, EventArgs.Empty);
            }
            raiseLegendChanged();
        }

        private void handle_textbox_GotFocus(object sender, EventArgs e)
        {
            // Starting each focus with a clean flag ties a later commit to edits made in this box.
            _textChanged = false;
        }

        private void handle_textbox_LostFocus(object sender, EventArgs e)
        {
            // Leaving a box commits only if it was edited, so tabbing through the fields raises
            // nothing.
            if (_textChanged)
            {
                _textChanged = false;
                raiseLegendChanged();
            }
        }

        private void handle_textbox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter commits and clears the flag, so leaving the box afterwards does not raise the
            // event a second time.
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
            // Changes to a box without focus do not count as edits.
            if (tb != null && tb.Focused)
            {
                _textChanged = true;
                // Set through the property, so the uncheck is silent: no LegendChanged now and no
                // SetDefaultTextClicked; the edit is reported when it is committed.
                this.UseDefaultText = false;
            }
        }

        /// <summary>
        /// Designer layout; the 1..20 range given to nudColumns here is what LegendColumnCount
        /// clamps to.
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
            this.lblCategories = new Label();
            this.pnlCategories = new Panel();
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
            // lblCategories
            // 
            this.lblCategories.Location = new Point(4, 152);
            this.lblCategories.Size = new Size(240, 18);
            this.lblCategories.Name = "lblCategories";
            this.lblCategories.Text = "Category texts";
            // 
            // pnlCategories
            // 
            this.pnlCategories.Location = new Point(4, 172);
            this.pnlCategories.Size = new Size(244, 120);
            this.pnlCategories.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom;
            this.pnlCategories.AutoScroll = true;
            this.pnlCategories.Name = "pnlCategories";
            // 
            // LegendControl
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
            this.Controls.Add(this.lblCategories);
            this.Controls.Add(this.pnlCategories);
            this.MinimumSize = new Size(200, 220);
            this.Name = "LegendControl";
            this.Size = new Size(252, 296);
            ((ISupportInitialize)(this.nudColumns)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
