/*
 * Edits the position, size, hyperlink and, for text boxes, paragraph style of one layout element.
 * It keeps an editable copy of these values in _data and reports each accepted edit to
 * DirtyChecker. Init loads an element, or shows a "nothing selected" label for null, fills the
 * text boxes and records the loaded values as the dirty-check baseline. The TextChanged handlers
 * parse user input back into _data and can keep width and height in proportion. ApplySettings
 * checks _data against the section bounds and writes it to the element in one transaction, and
 * DisplaySettingsChanged reloads the form when that element changes elsewhere.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls.OtherSettings
{
    internal partial class LayoutElementSettingsControl : UserControl
    {
        /// <summary>
        /// The element being edited; while it is null, ApplySettings and DisplaySettingsChanged
        /// return without doing anything.
        /// </summary>
        private LayoutElement _layoutElement;
        /// <summary>
        /// Edited values stored as integers equal to the text-box number times 1000, with
        /// TopPosition measured down from the section's top edge; this is also the object handed to
        /// DirtyChecker.
        /// </summary>
        private LayoutElementSettingsControlData _data;
        private OpenFileDialog _openFileDialog;
        /// <summary>
        /// True only while ApplySettings runs, so a DisplaySettingsChanged call raised by its own
        /// writes does not rerun Init.
        /// </summary>
        private bool _applyingSettings;

        private Label _lblNothingSelected = new Label();
        /// <summary>
        /// Reference width and height for linked resizing, on the same times-1000 scale as _data;
        /// the new value of the other box is computed from their ratio.
        /// </summary>
        private double _OldWidth;
        private double _OldHeight;
        /// <summary>
        /// Set while one handler rewrites the other box, so the TextChanged fired by that rewrite
        /// returns at once instead of recomputing in the opposite direction.
        /// </summary>
        private bool _AspectRatioSetting = false;

        public LayoutElementSettingsControl()
        {
            InitializeComponent();

            // In the designer the constructor stops here, so no handlers are registered and no
            // texts are loaded.
            if (GuiManager.Instance == null) // null in designer mode
            {
                return;
            }

            // register event handler
            tbLeft.TextChanged += handle_tbLeft_TextChanged;
            tbTop.TextChanged += handle_tbTop_TextChanged;
            tbWidth.TextChanged += handle_tbWidth_TextChanged;
            tbHeight.TextChanged += handle_tbHeight_TextChanged;
            tbLink.TextChanged += handle_tbLink_TextChanged;
            btnSearchLink.Click += handle_btnSearchLink_Click;
            cmbTextFormat.SelectionChangeCommitted += handle_cmbTextFormat_SelectionChangeCommitted;

            // texts from strings tables
            _openFileDialog = new OpenFileDialog();
            // The chosen file name is used exactly as picked, with no extension appended.
            _openFileDialog.AddExtension = false;
            _openFileDialog.Title = GuiStrings.LinkDialogCaption;
            _openFileDialog.Filter = GuiStrings.LinkFilter;

            _lblNothingSelected.Text = GuiStrings.PresentationDialog_Label_NoMapElementSelected;
            _lblNothingSelected.TextAlign = ContentAlignment.MiddleCenter;

            toolTip1.SetToolTip(btnSearchLink, GuiStrings.PresentationDialog_Tooltip_BtnSearchLink);

            // paragraph style combobox
            cmbTextFormat.Items.Clear();
            cmbTextFormat.Items.Add(GuiStrings.ParagraphStyleDefault);
            cmbTextFormat.Items.Add(GuiStrings.ParagraphStyleHeading1);
            cmbTextFormat.Items.Add(GuiStrings.ParagraphStyleHeading2);
            cmbTextFormat.Items.Add(GuiStrings.ParagraphStyleHeading3);
            cmbTextFormat.Items.Add(GuiStrings.ParagraphStyleHeading4);
            cmbTextFormat.Items.Add(GuiStrings.ParagraphStyleHeading5);

            // init
            Init(null);
        }

        #region Public Interface

        /// <summary>
        /// Loads an element into the form, or shows the placeholder label for null while leaving
        /// the previous text-box contents and _data unchanged.
        /// </summary>
        public void Init(LayoutElement layoutElement)
        {
            _layoutElement = layoutElement;

            if (layoutElement == null)
            {
                setControlVisible(_lblNothingSelected);
                return;
            }

            // init according to selected object type
            initLayoutElementSpecific(layoutElement);

            // show map element settings
            setControlVisible(pnlControlContainer);
            lblSelectedElement.Text = GuiStrings.PresentationDialog_Label_SelectedElement + " " + GuiTools.GetLabelOf(layoutElement);

            // Filling the text boxes below fires their TextChanged handlers, which call
            // DirtyChecker.DataChanged with partly loaded data; the checker stays off until
            // SetInitialData takes the loaded values as its baseline.
            DirtyChecker.IsActive = false;

            // Left
            int left = layoutElement.Rectangle.Left;   // mm
            // The text shows the stored integer divided by 1000 with two decimals; for example,
            // 25000 is shown as 25.
            tbLeft.Text = SymeLor.GeoMarketing.Shared.Tools.NumberToString(left/1000f, 2);

            // Top
            int top = layoutElement.Section.Height - layoutElement.Rectangle.Top;// mm
            // Rectangle.Top counts up from the section bottom, while the box counts down from the
            // top: a section height of 297000 and a Rectangle.Top of 287000 show 10.
            tbTop.Text = SymeLor.GeoMarketing.Shared.Tools.NumberToString(top/1000f, 2);

            // Width
            int width = layoutElement.Rectangle.AbsWidth;  // mm
            // Seeds the ratio base for linked resizing with the loaded size.
            _OldWidth = width;
            tbWidth.Text = SymeLor.GeoMarketing.Shared.Tools.NumberToString(width/1000f, 2);

            // Height
            int height = layoutElement.Rectangle.AbsHeight; // mm
            _OldHeight = height;
            tbHeight.Text = SymeLor.GeoMarketing.Shared.Tools.NumberToString(height / 1000f, 2);

            // Link
            string link = layoutElement.Hyperlink == null ? "" : layoutElement.Hyperlink;
            tbLink.Text = link;

            // if layoutelement is tableelement then only width is editable
            if (layoutElement is TableElement || layoutElement is TOCElement)
            {
                tbHeight.ReadOnly = true;
            }
            else
            {
                tbHeight.ReadOnly = false;
            }

            // DirtyChecker
            _data.LeftPosition = left;
            _data.TopPosition = top;
            _data.Width = width;
            _data.Height = height;
            _data.Link = layoutElement.Hyperlink;

            // special initilaization for TextElements
            if (layoutElement.Type == RgLayoutElementType.TextBox)
            {
                // get text heading and check the associated layout element
                TextElementCategory textCategory = checkAndUpdateHeadingLevel((TextElement)layoutElement);

                // set heading level
                cmbTextFormat.SelectedIndex = getComboItemIndexFromTextCategory(textCategory);

                // A font that matches no report style gives category -2, which maps to combo index
                // -1 and leaves the style box with no selection.
                _data.TextCategory = textCategory;
            }
            DirtyChecker.IsActive = true;
            // The baseline is taken only after every field of _data holds the loaded element's
            // values.
            DirtyChecker.SetInitialData(_data);
        }

        /// <summary>
        /// Builds the target rectangle from _data, validates it, then writes the rectangle, link
        /// and text style inside one transaction.
        /// </summary>
        public void ApplySettings()
        {

            if (_layoutElement == null)
            {
                return;
            }

            ((ProjectResource)_layoutElement.Layout).StartTransaction("TA_ChangeLayoutobjectProperties");
            try
            {
                _applyingSettings = true;

                // Reverses the top-down conversion from Init: with a section height of 297000,
                // TopPosition 10000 and height 50000, the rectangle runs from Top 287000 down to
                // Bottom 237000.
                RECTANGLE rectangle = new RECTANGLE(
                    _data.LeftPosition,   // mm
                    _layoutElement.Section.Height - _data.TopPosition,   // mm
                    _data.LeftPosition + _data.Width,  // mm
                    _layoutElement.Section.Height - (_data.TopPosition + _data.Height)); // mm

                // If the space between the top edge and the footer margin is less than the minimal
                // table height, both edges move up by the shortfall, keeping the height: footer
                // 10000, Top 30000, Bottom 5000 and minimum 50000 give Top 60000 and Bottom 35000.
                if (_layoutElement.Type == RgLayoutElementType.TOC)
                {
                    TableElement tableElement = (TableElement)_layoutElement;
                    int minHeight = tableElement.GetMinimalTableHeight();
                    if (rectangle.Top - _layoutElement.Section.FooterMargin < minHeight)
                    {
                        rectangle.Bottom = rectangle.Bottom + minHeight - (rectangle.Top - _layoutElement.Section.FooterMargin);
                        rectangle.Top = minHeight + _layoutElement.Section.FooterMargin;
                    }
                }

                // Because && binds tighter than ||, only the footer-margin test is waived for TOC
                // elements; the header-margin, left and right bounds are checked for every
                // element.
                if (rectangle.Bottom < _layoutElement.Section.FooterMargin &&
                    (_layoutElement.Type != RgLayoutElementType.TOC) ||
                    rectangle.Top > _layoutElement.Section.Height - _layoutElement.Section.HeaderMargin ||
                    rectangle.Left < 0 ||
                    rectangle.Right > _layoutElement.Section.Width)
                {
                    // On rejection the element is left unchanged and no new baseline is set, so
                    // the edited values remain dirty.
                    MessageBox.Show(
                        null,
                        GuiManager.StringTable.Get("frmPropertiesSizeInvalid"),
                        GuiManager.StringTable.Get("frmPropertiesCaptionSizeInvalid"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);

                    // Nothing is written yet; the transaction is closed before this return, and the
                    // finally block below still runs.
                    ((ProjectResource)_layoutElement.Layout).CommitTransaction();
                    return;
                }

                // Each property is assigned only when it differs from the element's current value.
                if (!_layoutElement.Rectangle.Equals(rectangle))
                {
                    _layoutElement.Rectangle = rectangle;
                }
                if (_layoutElement.Hyperlink != _data.Link)
                {
                    _layoutElement.Hyperlink = _data.Link;
                }
                if(_layoutElement is TextElement)
                {
                    ((TextElement)_layoutElement).HeadingLevel = _data.TextCategory;

                    // Maps the chosen category to the matching report-settings font; a category of
                    // -2 matches no branch, so the heading level is stored but the font is left as
                    // it is.
                    ReportSettings reportSettings = GuiManager.RegioApplication.Settings.GetReportSettings();

                    if (_data.TextCategory == (TextElementCategory)(-1))
                    {
                        _layoutElement.Font = reportSettings.Default;
                    }
                    else if (_data.TextCategory == TextElementCategory.Heading1)
                    {
                        _layoutElement.Font = reportSettings.Heading1;
                    }
                    else if (_data.TextCategory == TextElementCategory.Heading2)
                    {
                        _layoutElement.Font = reportSettings.Heading2;
                    }
                    else if (_data.TextCategory == TextElementCategory.Heading3)
                    {
                        _layoutElement.Font = reportSettings.Heading3;
                    }
                    else if (_data.TextCategory == TextElementCategory.Heading4)
                    {
                        _layoutElement.Font = reportSettings.Heading4;
                    }
                    else if (_data.TextCategory == TextElementCategory.Heading5)
                    {
                        _layoutElement.Font = reportSettings.Heading5;
                    }
                }

                // The edited values become the new dirty-check baseline once everything has been
                // written.
                DirtyChecker.SetInitialData(_data);
                ((ProjectResource)_layoutElement.Layout).CommitTransaction();
            }
            catch (Exception exc)
            {
                ((ProjectResource)_layoutElement.Layout).RollbackTransaction();
                // On failure the transaction is rolled back and the error goes to the shared
                // handler instead of being rethrown.
                GuiTools.HandleUnexpectedException(this, exc);
            }
            finally
            {
                _applyingSettings = false;
            }
        }

        /// <summary>
        /// Reloads only when the given element equals the one being edited, which replaces any
        /// unsaved edits in the form with the element's current values.
        /// </summary>
        public void DisplaySettingsChanged(LayoutElement layoutElement)
        {
            if (_applyingSettings)
            {
                return;
            }

            // nothing to do?
            if (_layoutElement == null)
            {
                return;
            }
            if (!_layoutElement.Equals(layoutElement))
            {
                return;
            }

            Init(layoutElement);
        }


        public void UpdateDirtyState()
        {
            // Resends the current _data so DirtyChecker can re-evaluate the state without any edit
            // being made.
            DirtyChecker.DataChanged(_data);
        }

        #endregion

        #region Props, Methods

        public LayoutElement LayoutElement
        {
            get { return _layoutElement; }
        }

        public bool HasAnyTextboxFocus()
        {
            // Only the five text boxes are checked; focus in the style combo box does not count.
            return (tbLeft.Focused ||
                tbTop.Focused ||
                tbWidth.Focused ||
                tbHeight.Focused ||
                tbLink.Focused);
        }

        private void initLayoutElementSpecific(LayoutElement layoutElement)
        {
            // The text-style panel is shown only for text boxes, and the minimum height is set to
            // end 2 pixels below the last visible control.
            if (layoutElement.Type == RgLayoutElementType.TextBox)
            {
                pnlTextFormat.Visible = true;
                MinimumSize = new Size(MinimumSize.Width, pnlTextFormat.Bottom + 2);
            }
            else
            {
                pnlTextFormat.Visible = false;

                MinimumSize = new Size(MinimumSize.Width, tbLink.Bottom + 2);
            }

        }

        /// <summary>
        /// Makes the given control the only child of this control, stretched over the client area;
        /// if it already is the only child, nothing changes.
        /// </summary>
        private void setControlVisible(Control control)
        {
            if (this.Controls.Count == 1 && this.Controls[0].Equals(control))
            {
                return;
            }

            while (this.Controls.Count > 0)
            {
                this.Controls.RemoveAt(0);
            }

            this.Controls.Add(control);

            // Anchoring is cleared while the control is placed and sized, then set on all four
            // sides so it resizes together with this control.
            control.Anchor = AnchorStyles.None;
            control.Location = new Point(0, 0);
            control.Size = this.ClientSize;
            control.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        }

        private TextElementCategory getTextCategoryFromComboItem(int itemIndex)
        {
            // Index 0 gives -1, the default style, and index 1 gives 0; an index of -1 would give
            // -2.
            return (TextElementCategory)(itemIndex - 1);
        }

        private int getComboItemIndexFromTextCategory(TextElementCategory textCategory)
        {
            // The inverse of the mapping above, so category -1 gives index 0 and -2 gives -1,
            // which means no selection.
            return (int)(textCategory + 1);
        }

        private TextElementCategory checkAndUpdateHeadingLevel(TextElement textElement)
        {
            // The font is compared with the report styles in order and the first match wins, so
            // the default style takes precedence if it equals a heading font; a font matching none
            // of them gives -2.
            ReportSettings reportSettings = ((ProjectResource)textElement.Layout).Application.Settings.GetReportSettings();

            if (textElement.Font.MembersEqual(reportSettings.Default))
            {
                return (TextElementCategory)(-1);
            }
            else if (textElement.Font.MembersEqual(reportSettings.Heading1))
            {
                return TextElementCategory.Heading1;
            }
            else if (textElement.Font.MembersEqual(reportSettings.Heading2))
            {
                return TextElementCategory.Heading2;
            }
            else if (textElement.Font.MembersEqual(reportSettings.Heading3))
            {
                return TextElementCategory.Heading3;
            }
            else if (textElement.Font.MembersEqual(reportSettings.Heading4))
            {
                return TextElementCategory.Heading4;
            }
            else if (textElement.Font.MembersEqual(reportSettings.Heading5))
            {
                return TextElementCategory.Heading5;
            }
            else
            {
                return (TextElementCategory)(-2);
            }
        }

        #endregion

        #region Event Handler

        private void handle_tbLeft_TextChanged(object sender, EventArgs e)
        {
            try
            {
                double value = 0;

                // NumberStyles.Any with the current culture accepts signs, group separators and
                // currency symbols; the value is multiplied by 1000 and truncated, so 12.3456
                // becomes 12345.
                if (double.TryParse(tbLeft.Text, System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.CurrentInfo, out value))
                {
                    _data.LeftPosition = (int)(value * 1000);   // mm!
                    DirtyChecker.DataChanged(_data);
                }
                else
                {
                    // Unparsable text, including an empty box, is replaced with the last accepted
                    // value, which raises TextChanged again and now parses.
                    tbLeft.Text = SymeLor.GeoMarketing.Shared.Tools.NumberToString(_data.LeftPosition / 1000f, 2);
                }
            }
            catch (Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
            }
        }

        private void handle_tbTop_TextChanged(object sender, EventArgs e)
        {
            try
            {
                double value = 0;

                // Same parsing and restoring as for the left position, applied to the distance
                // from the section's top edge.
                if (double.TryParse(tbTop.Text, System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.CurrentInfo, out value))
                {
                    _data.TopPosition = (int)(value * 1000);   // mm!
                    DirtyChecker.DataChanged(_data);
                }
                else
                {
                    tbTop.Text = SymeLor.GeoMarketing.Shared.Tools.NumberToString(_data.TopPosition / 1000f, 2);
                }
            }
            catch (Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
            }
        }

        private void handle_tbWidth_TextChanged(object sender, EventArgs e)
        {
            try
            {
                if (_AspectRatioSetting) return;
                double value = 0;

                if (double.TryParse(tbWidth.Text, System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.CurrentInfo, out value))
                {
                    // A zero entry is ignored: _data keeps its previous width, and this path never
                    // sets the _OldWidth divisor to zero.
                    if (value == 0)
                        return;
                    _data.Width = (int)(value * 1000);   // mm!


                    if (ckbLink.Checked)
                    {
                        _AspectRatioSetting = true;
                        // Dividing by the double _OldWidth keeps the fraction: with an old size of
                        // 100000 by 50000, a new width of 150000 gives a height of 75000, shown as
                        // 75.
                        double height = (_data.Width / _OldWidth)*_OldHeight;
                         
                        _data.Height = ((int)height);
                        tbHeight.Text = SymeLor.GeoMarketing.Shared.Tools.NumberToString(height/1000 , 2);

                        _AspectRatioSetting = false;
                        // Both references follow the linked result; when the boxes are unlinked
                        // only _OldWidth follows the entry, so a later linked edit scales from the
                        // new width and the last height.
                        _OldWidth = _data.Width;
                        _OldHeight = _data.Height;

                    }
                    else
                        _OldWidth = value*1000; // im mm

                    DirtyChecker.DataChanged(_data);
                }
                else
                {
                    tbWidth.Text = SymeLor.GeoMarketing.Shared.Tools.NumberToString(_data.Width / 1000f, 2);
                }
            }
            catch (Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
            }
        }

        private void handle_tbHeight_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // Mirrors the width handler with the roles of width and height swapped.
                if (_AspectRatioSetting) return;
                double value = 0;


                if (double.TryParse(tbHeight.Text, System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.CurrentInfo, out value))
                {
                    if (value == 0)
                        return;

                    _data.Height = (int)(value * 1000);   // mm!

                    if (ckbLink.Checked)
                    {
                        _AspectRatioSetting = true;
                        // With an old size of 100000 by 50000, a new height of 25000 gives a width
                        // of (25000 / 50000) * 100000 = 50000.
                        double width = (_data.Height / _OldHeight) * _OldWidth;
                        
                        _data.Width = ((int)width);
                        tbWidth.Text = SymeLor.GeoMarketing.Shared.Tools.NumberToString(width / 1000, 2);

                        _AspectRatioSetting = false;
                        _OldWidth = _data.Width;
                        _OldHeight = _data.Height;

                    }
                    else
                        _OldHeight = value*1000; // in mm

                    DirtyChecker.DataChanged(_data);
                }
                else
                {
                    tbHeight.Text = SymeLor.GeoMarketing.Shared.Tools.NumberToString(_data.Height / 1000f, 2);
                }
            }
            catch (Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
            }
        }

        private void handle_btnSearchLink_Click(object sender, EventArgs e)
        {
            try
            {
                // Cancelling leaves the link unchanged; assigning tbLink.Text runs
                // handle_tbLink_TextChanged, which copies the chosen path into _data.
                if (_openFileDialog.ShowDialog(this) == DialogResult.OK)
                {
                    tbLink.Text = _openFileDialog.FileName;
                }
            }
            catch (Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
            }
        }

        private void handle_tbLink_TextChanged(object sender, EventArgs e)
        {

            // Clearing the box stores an empty string, which ApplySettings then writes if the
            // element's current Hyperlink differs from it.
            _data.Link = tbLink.Text;
            DirtyChecker.DataChanged(_data);
        }

        void handle_cmbTextFormat_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // SelectionChangeCommitted is raised only for user selections, so the SelectedIndex
            // assignment in Init does not reach this handler.
            if (cmbTextFormat.SelectedIndex == -1)
            {
                return;
            }
            _data.TextCategory = getTextCategoryFromComboItem(cmbTextFormat.SelectedIndex);
            DirtyChecker.DataChanged(_data);
        }



        #endregion

        private void ckbLink_CheckedChanged(object sender, EventArgs e)
        {
            // Only the icon changes here; the width and height handlers read ckbLink.Checked
            // directly to decide whether to keep the proportions.
            if (ckbLink.Checked)
                ckbLink.BackgroundImage = IconResources.link_16;
            else
                ckbLink.BackgroundImage = IconResources.unlink_16;
        }








    }
}
