/*
 * Edits the legend texts of a 3D portfolio presentation (title, subtitle and symbol, colour and
 * size captions) plus the 'use default text' and 'show object count' flags. Init and
 * InitTextFromDescription load values while _initializing is set, so the change handlers stay
 * quiet, and GetSettings writes the current values back into a description. Text edits count only
 * while a textbox has focus: they set _textChanged and uncheck the default-text box, and
 * LegendChanged fires on Enter or when the box loses focus. Checking the default-text box raises
 * SetDefaultTextClicked instead, and toggling the object count raises LegendChanged at once.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
    /// <summary>
    /// Represents the child control of the legend_v13 control that holds 
    /// the 3D portfolio legend settings.
    /// </summary>
    internal class Symbol3DPortfolioLegendControl : UserControl
    {
        #region designer fields
        private TextBox tbTitle;
        private TextBox tbSubTitle;
        private IContainer components;
        private ToolTip toolTip1;
        private TextBox tbSymbolTitle;
        private TextBox tbColorTitle;
        private TextBox tbSizeTitle;
        private CheckBox ckbShowObjectCount;
        private CheckBox ckbDefaultText;
        #endregion

        #region private fields
        /// <summary>
        /// True only while Init or InitTextFromDescription copy values in; raiseLegendChanged and
        /// the checkbox and text handlers check it, so a programmatic load raises no events and
        /// does not uncheck the default-text box.
        /// </summary>
        bool _initializing;
        /// <summary>
        /// Set when the user types in a focused textbox and cleared on focus gain or once
        /// LegendChanged has been raised, so each run of typing is reported once; one flag serves
        /// all five boxes.
        /// </summary>
        bool _textChanged = false;

        /// <summary>
        /// The four fonts are only stored and handed out by the font properties below; those
        /// properties are hidden from the designer, so the values are not written into designer
        /// code.
        /// </summary>
        [NonSerialized]
        private RgFont _titleFont = new RgFont();
        [NonSerialized]
        private RgFont _subTitleFont = new RgFont();
        [NonSerialized]
        private RgFont _categoryFont = new RgFont();
        [NonSerialized]
        private RgFont _itemFont = new RgFont();
        #endregion

        #region constructor/destructor ============================================
        /// <summary>
        /// Initializes a new instance of this class
        /// </summary>
        public Symbol3DPortfolioLegendControl()
        {
            InitializeComponent();

            // Without a GuiManager instance no handlers are attached, so the control then raises
            // none of its events.
            if( GuiManager.Instance == null )
                return;

            ckbDefaultText.CheckedChanged += new EventHandler( handle_ckbDefaultText_CheckedChanged );
            ckbShowObjectCount.CheckedChanged += new EventHandler( handle_ckbShowObjectCount_CheckedChanged );

            // All five textboxes share the same four handlers, which is why a single _textChanged
            // flag is enough.
            tbTitle.GotFocus += new EventHandler( handle_textbox_GotFocus );
            tbTitle.LostFocus += new EventHandler( handle_textbox_LostFocus );
            tbTitle.KeyDown += new KeyEventHandler( handle_textbox_KeyDown );
            tbTitle.TextChanged += new EventHandler( handle_textbox_TextChanged );

            tbSubTitle.GotFocus += new EventHandler( handle_textbox_GotFocus );
            tbSubTitle.LostFocus += new EventHandler( handle_textbox_LostFocus );
            tbSubTitle.KeyDown += new KeyEventHandler( handle_textbox_KeyDown );
            tbSubTitle.TextChanged += new EventHandler( handle_textbox_TextChanged );

            tbColorTitle.GotFocus += new EventHandler( handle_textbox_GotFocus );
            tbColorTitle.LostFocus += new EventHandler( handle_textbox_LostFocus );
            tbColorTitle.KeyDown += new KeyEventHandler( handle_textbox_KeyDown );
            tbColorTitle.TextChanged += new EventHandler( handle_textbox_TextChanged );

            tbSizeTitle.GotFocus += new EventHandler( handle_textbox_GotFocus );
            tbSizeTitle.LostFocus += new EventHandler( handle_textbox_LostFocus );
            tbSizeTitle.KeyDown += new KeyEventHandler( handle_textbox_KeyDown );
            tbSizeTitle.TextChanged += new EventHandler( handle_textbox_TextChanged );

            tbSymbolTitle.GotFocus += new EventHandler( handle_textbox_GotFocus );
            tbSymbolTitle.LostFocus += new EventHandler( handle_textbox_LostFocus );
            tbSymbolTitle.KeyDown += new KeyEventHandler( handle_textbox_KeyDown );
            tbSymbolTitle.TextChanged += new EventHandler( handle_textbox_TextChanged );
        }

        /// <summary>
        /// Releases the resources used by this control.
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }
        #endregion

        #region designer ===========================================================
        /// <summary>
        /// Designer code; the object count box starts checked, so ShowObjectCount is true until
        /// Init or the user changes it.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Symbol3DPortfolioLegendControl));
            this.tbTitle = new System.Windows.Forms.TextBox();
            this.tbSubTitle = new System.Windows.Forms.TextBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.tbSymbolTitle = new System.Windows.Forms.TextBox();
            this.tbColorTitle = new System.Windows.Forms.TextBox();
            this.tbSizeTitle = new System.Windows.Forms.TextBox();
            this.ckbShowObjectCount = new System.Windows.Forms.CheckBox();
            this.ckbDefaultText = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // tbTitle
            // 
            resources.ApplyResources(this.tbTitle, "tbTitle");
            this.tbTitle.BackColor = System.Drawing.Color.White;
            this.tbTitle.Name = "tbTitle";
            this.toolTip1.SetToolTip(this.tbTitle, resources.GetString("tbTitle.ToolTip"));
            // 
            // tbSubTitle
            // 
            resources.ApplyResources(this.tbSubTitle, "tbSubTitle");
            this.tbSubTitle.BackColor = System.Drawing.Color.White;
            this.tbSubTitle.Name = "tbSubTitle";
            this.toolTip1.SetToolTip(this.tbSubTitle, resources.GetString("tbSubTitle.ToolTip"));
            // 
            // tbSymbolTitle
            // 
            resources.ApplyResources(this.tbSymbolTitle, "tbSymbolTitle");
            this.tbSymbolTitle.BackColor = System.Drawing.Color.White;
            this.tbSymbolTitle.Name = "tbSymbolTitle";
            this.toolTip1.SetToolTip(this.tbSymbolTitle, resources.GetString("tbSymbolTitle.ToolTip"));
            // 
            // tbColorTitle
            // 
            resources.ApplyResources(this.tbColorTitle, "tbColorTitle");
            this.tbColorTitle.BackColor = System.Drawing.Color.White;
            this.tbColorTitle.Name = "tbColorTitle";
            this.toolTip1.SetToolTip(this.tbColorTitle, resources.GetString("tbColorTitle.ToolTip"));
            // 
            // tbSizeTitle
            // 
            resources.ApplyResources(this.tbSizeTitle, "tbSizeTitle");
            this.tbSizeTitle.BackColor = System.Drawing.Color.White;
            this.tbSizeTitle.Name = "tbSizeTitle";
            this.toolTip1.SetToolTip(this.tbSizeTitle, resources.GetString("tbSizeTitle.ToolTip"));
            // 
            // ckbShowObjectCount
            // 
            resources.ApplyResources(this.ckbShowObjectCount, "ckbShowObjectCount");
            this.ckbShowObjectCount.Checked = true;
            this.ckbShowObjectCount.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckbShowObjectCount.Name = "ckbShowObjectCount";
            // 
            // ckbDefaultText
            // 
            resources.ApplyResources(this.ckbDefaultText, "ckbDefaultText");
            this.ckbDefaultText.Name = "ckbDefaultText";
            // 
            // Symbol3DPortfolioLegendControl
            // 
            this.Controls.Add(this.ckbDefaultText);
            this.Controls.Add(this.ckbShowObjectCount);
            this.Controls.Add(this.tbSizeTitle);
            this.Controls.Add(this.tbColorTitle);
            this.Controls.Add(this.tbSymbolTitle);
            this.Controls.Add(this.tbSubTitle);
            this.Controls.Add(this.tbTitle);
            this.MinimumSize = new System.Drawing.Size(244, 189);
            this.Name = "Symbol3DPortfolioLegendControl";
            resources.ApplyResources(this, "$this");
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        #region public methods =====================================================
        /// <summary>
        /// Modifies the settings of this control in order to show
        /// the information of the given description.
        /// </summary>
        /// <param name="description">The description object to adopt all info from</param>
        public void Init(Symbol3DPortfolioPresentationDescription description)
        {
            // Loads every legend setting. A null description or a throwing property ends the load
            // at that point with no error, leaving the remaining controls unchanged; the finally
            // block clears _initializing in every case.
            _initializing = true;
            try 
            {
                Title = description.LegendTitle;
                SubTitle = description.LegendSubtitle;
                SymbolTitle = description.LegendCaption_Symbol;
                ColorTitle = description.LegendCaption_Color;
                SizeTitle = description.LegendCaption_Size;
                // With _initializing set, these checkbox changes raise neither
                // SetDefaultTextClicked nor LegendChanged.
                UseDefaultText = description.UseDefaultLegendText;
                ShowObjectCount = description.ShowLegendObjectCounts;
            }
            catch 
            {
            }
            finally 
            {
                _initializing = false;
            }
        }

        /// <summary>
        /// Modifies the settings of this control in order to show theinformation of the given description. Only texts are adopted.
        /// </summary>
        /// <param name="description">The description object to adopt all info from</param>
        public void InitTextFromDescription(Symbol3DPortfolioPresentationDescription description)
        {
            // Loads only the five texts and leaves both checkboxes as they are; because
            // TextChanged returns early while _initializing is set, new default texts do not
            // uncheck 'use default text'.
            _initializing = true;
            try 
            {
                Title = description.LegendTitle;
                SubTitle = description.LegendSubtitle;
                SymbolTitle = description.LegendCaption_Symbol;
                ColorTitle = description.LegendCaption_Color;
                SizeTitle = description.LegendCaption_Size;
            }
            catch 
            {
            }
            finally 
            {
                _initializing = false;
            }
        }

        /// <summary>
        /// Returns a description with legend settings managed by this control.
        /// </summary>
        /// <param name="description">The description from which to start with</param>
        /// <returns>the original description with modified legend settings</returns>
        public Symbol3DPortfolioPresentationDescription GetSettings(Symbol3DPortfolioPresentationDescription description)
        {
            // The given description receives the control's current texts and both flags, and that
            // same value is returned; nothing is checked or validated.
            Symbol3DPortfolioPresentationDescription pd = description;
            pd.LegendTitle                  = Title;
            pd.LegendSubtitle               = SubTitle;
            pd.LegendCaption_Symbol         = SymbolTitle;
            pd.LegendCaption_Color          = ColorTitle;
            pd.LegendCaption_Size           = SizeTitle;
            pd.ShowLegendObjectCounts       = ShowObjectCount;
            pd.UseDefaultLegendText         = UseDefaultText;
            return pd;
        }

        /// <summary>
        /// Gets or sets the value of the 'Show object count' checkbox.
        /// </summary>
        public bool ShowObjectCount
        {
            get 
            {
                return ckbShowObjectCount.Checked;
            }
            set 
            {
                ckbShowObjectCount.Checked = value;
            }
        }

        /// <summary>
        /// Gets or sets the legend title
        /// </summary>
        public string Title
        {
            get { return tbTitle.Text; }
            set { tbTitle.Text = value; }
        }

        /// <summary>
        /// Gets or sets the legend subtitle
        /// </summary>
        public string SubTitle
        {
            get { return tbSubTitle.Text; }
            set { tbSubTitle.Text = value; }
        }

        /// <summary>
        /// Gets or sets the Symbol title (left)
        /// </summary>
        public string SymbolTitle
        {
            get { return tbSymbolTitle.Text; }
            set { tbSymbolTitle.Text = value; }
        }

        /// <summary>
        /// Gets or sets the Color title (middle)
        /// </summary>
        public string ColorTitle
        {
            get { return tbColorTitle.Text; }
            set { tbColorTitle.Text = value; }
        }

        /// <summary>
        /// Gets or sets the Size title (right)
        /// </summary>
        public string SizeTitle
        {
            get { return tbSizeTitle.Text; }
            set { tbSizeTitle.Text = value; }
        }

        /// <summary>
        /// Gets or sets the title font
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public RgFont TitleFont
        {
            get { return _titleFont; }
            set { _titleFont = value; }
        }

        /// <summary>
        /// Gets or sets the subtitle font
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public RgFont SubTitleFont
        {
            get { return _subTitleFont; }
            set { _subTitleFont = value; }
        }

        /// <summary>
        /// Gets or sets the category font
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public RgFont CategoryFont
        {
            get { return _categoryFont; }
            set { _categoryFont = value; }
        }

        /// <summary>
        /// Gets or sets the item font
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public RgFont ItemFont
        {
            get { return _itemFont; }
            set { _itemFont = value; }
        }

        /// <summary>
        /// Gets or sets the value of the 'Use default text' checkbox.
        /// </summary>
        public bool UseDefaultText
        {
            get 
            {
                return ckbDefaultText.Checked;
            }
            set 
            {
                ckbDefaultText.Checked = value;
            }
        }

        /// <summary>
        /// Determines whether any of the textbox controls has the focus.
        /// </summary>
        /// <returns>True if the focus is with this control</returns>
        public bool HasAnyTextboxFocus()
        {
            // Only the five textboxes count; focus on either checkbox returns false.
            if (tbTitle.Focused || tbSubTitle.Focused 
                || tbSymbolTitle.Focused || tbColorTitle.Focused || tbSizeTitle.Focused )
                return true;
            else
                return false;
        }
        #endregion

        #region	private tools ==============================================================
        /// <summary>
        /// Calculates the best location for the given Control.
        /// </summary>
        /// <param name="c">The control for which we want tool calculate a location</param>
        /// <returns>The best Point</returns>
        private Point getLocation(Control c)
        {
            // Starts at the mouse position and pulls it back where the control would run past the
            // screen holding this control. Example: right edge 1920, width 300, cursor X 1700
            // gives 2000 > 1920, so X becomes 1920 − 350 = 1570; bottom 1080, height 200, cursor Y
            // 950 gives 1150 > 1080, so Y becomes 1080 − 275 = 805. A position that fits is
            // returned unchanged.
            Point cursor = Control.MousePosition;
            if (cursor.X + c.Width > Screen.FromControl(this).Bounds.Right)
                cursor.X = Screen.FromControl(this).Bounds.Right - (c.Width + 50); 
            if (cursor.Y + c.Height > Screen.FromControl(this).Bounds.Bottom)
                cursor.Y = Screen.FromControl(this).Bounds.Bottom - (c.Height + 75);
            return cursor;
        }

        /// <summary>
        /// raises the LegendChanged event
        /// </summary>
        private void raiseLegendChanged()
        {
            // Suppressed while loading; the event arguments are passed as null, so subscribers
            // must not read them.
            if (LegendChanged != null && !_initializing)
                LegendChanged(this, null);
        }
        #endregion
    
        #region	event handler ==============================================================
        private void handle_ckbDefaultText_CheckedChanged(object sender, EventArgs e)
        {
            if (_initializing)
                return;

            // Only the change to checked is reported; unchecking, including the automatic uncheck
            // caused by typing, raises nothing.
            if (ckbDefaultText.Checked && SetDefaultTextClicked != null)
                SetDefaultTextClicked(this, null);
        }

        private void handle_ckbShowObjectCount_CheckedChanged(object sender, EventArgs e)
        {
            // An object count toggle is reported at once, unlike text edits, which wait for Enter
            // or focus loss.
            raiseLegendChanged();
        }

        private void handle_textbox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter reports a pending edit at once; clearing the flag keeps the following focus
            // loss from reporting it again.
            if (e.KeyCode == Keys.Return && _textChanged)
            {
                raiseLegendChanged();
                _textChanged = false;
            }
        }

        private void handle_textbox_GotFocus(object sender, EventArgs e)
        {
            // Each focus gain starts with no pending edit.
            _textChanged = false;
        }

        private void handle_textbox_LostFocus(object sender, EventArgs e)
        {
            // Leaving a box after typing reports the edit once.
            if (_textChanged)
            {
                raiseLegendChanged();
                _textChanged = false;
            }
        }

        private void handle_textbox_TextChanged(object sender, EventArgs e)
        {
            if (_initializing)
                return;

            // Only a focused textbox counts as a user edit; setting Title or the other text
            // properties while the box lacks focus changes the text without marking an edit.
            // Unchecking the default-text box here fires its CheckedChanged, which stays silent
            // because the box is now unchecked.
            if (sender is TextBox && ((TextBox)sender).Focused)
            {
                _textChanged = true;
                ckbDefaultText.Checked = false;
            }
        }
        #endregion event handler

        #region events ============================================================
        /// <summary>
        /// Occurs after the legend settings changed.
        /// </summary>
        public event EventHandler LegendChanged;

        /// <summary>
        /// Occurs if the user clicks the 'Set texts by.. ' check box.
        /// </summary>
        public event EventHandler SetDefaultTextClicked;
        #endregion events
    }
}
