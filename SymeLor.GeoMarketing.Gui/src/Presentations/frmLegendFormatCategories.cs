/*
 * Provides a modal dialog that edits the font and alignment of four legend levels. Init clones the
 * caller's fonts into private arrays and fills a list view with one row per level, each row drawn
 * in its own font, and each row's Tag holds the RgFont it shows. Picking a font with the button or
 * by double-click replaces the selected row's font and the array entry at that row's index. The
 * alignment buttons write into the alignment array for the selected row. The caller reads Fonts
 * and Alignments afterwards. Display fonts built here are disposed when they are replaced and when
 * the form is disposed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;

using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
    /// <summary>
    /// Modal dialog for the fonts and alignments of four legend levels. Index 0 to 2 are headings 1
    /// to 3, and index 3 is the default text.
    /// </summary>
    internal class frmLegendFormatCategories : DefaultModalFormBase
    {
        // Designer members

        private IContainer components;
        /// <summary>
        /// Both buttons close the dialog through their DialogResult. Edits go straight into the
        /// private arrays, so OK and Cancel differ only in the result the caller checks.
        /// </summary>
        private Button btnOk;
        private Button btnCancel;
        private ListView lvCategoryFonts;
        private ColumnHeader columnHeader1;
        private RadioButton rbAlignCenter;
        private RadioButton rbAlignRight;
        private RadioButton rbAlignLeft;
        private Button btnFont;

        // Private members

        private RgFont[] _categoryFonts = new RgFont[4];
        /// <summary>
        /// Both arrays have four slots in list row order. Until Init fills them, the fonts are null
        /// and the alignments are Near, the enum's zero value.
        /// </summary>
        private StringAlignment[] _categoryAlignments = new StringAlignment[4];

        /// <summary>
        /// Holds no images. In details view a ListView row is as tall as its small images, so the
        /// image height sets the row height.
        /// </summary>
        private ImageList _imageList = new ImageList();

        // Constructor

        public frmLegendFormatCategories()
        {
            InitializeComponent();
            lvCategoryFonts.SmallImageList = _imageList;

            HelpTopic = "legende_einfuegen.htm";
            // This runs after InitializeComponent, so these strings replace the texts that
            // ApplyResources set.
            initStrings();

            btnFont.Click += new EventHandler(handle_btnFont_Click);
            lvCategoryFonts.DoubleClick += new EventHandler(handle_lvCategoryFonts_DoubleClick);
            // A selection change enables the alignment buttons and checks the one that matches the
            // selected row.
            lvCategoryFonts.SelectedIndexChanged += new EventHandler(handle_lvCategoryFonts_SelectedIndexChanged);
            rbAlignLeft.CheckedChanged += new EventHandler(handle_rbAlignment_CheckedChanged);
            rbAlignCenter.CheckedChanged += new EventHandler(handle_rbAlignment_CheckedChanged);
            // All three alignment buttons share one handler that writes to the selected row.
            rbAlignRight.CheckedChanged += new EventHandler(handle_rbAlignment_CheckedChanged);
        }

        // Public Interface

        public void Init(RgFont[] fonts, StringAlignment[] alignments)
        {
            // Arrays of any other length are ignored. The list then stays empty and Fonts returns
            // the unfilled array.
            if (fonts.Length != 4 || alignments.Length != 4)
            {
                return;
            }

            // Indexing fonts[i] throws if the caller passes a null entry.
            for (int i = 0; i < 4; i++)
            {
                // The fonts are cloned so that editing here does not change the caller's objects
                // until it reads Fonts.
                _categoryFonts[i] = (RgFont)fonts[i].Clone();
                _categoryAlignments[i] = alignments[i];
            }

            // If Init runs again, the fonts of the old rows are released before those rows are
            // dropped.
            disposeItemFonts();
            lvCategoryFonts.Items.Clear();

            ListViewItem lvi;

            // Items must be added in array order, because pickFont and the alignment handlers use
            // the item index into the arrays.
            lvi = new ListViewItem(GuiStrings.LegendFontHeading1);
            // A new item has no Tag, so setItemFont keeps the list view's own font instead of
            // disposing it.
            setItemFont(_categoryFonts[0], lvi);
            lvCategoryFonts.Items.Add(lvi);

            lvi = new ListViewItem(GuiStrings.LegendFontHeading2);
            setItemFont(_categoryFonts[1], lvi);
            lvCategoryFonts.Items.Add(lvi);

            lvi = new ListViewItem(GuiStrings.LegendFontHeading3);
            setItemFont(_categoryFonts[2], lvi);
            lvCategoryFonts.Items.Add(lvi);

            lvi = new ListViewItem(GuiStrings.LegendFontDefault);
            setItemFont(_categoryFonts[3], lvi);
            lvCategoryFonts.Items.Add(lvi);

            // This runs once after all four rows exist, so the height fits the tallest of them.
            updateListViewItemHeight();
        }

        /// <summary>
        /// Returns the dialog's own array, not a copy.
        /// </summary>
        public RgFont[] Fonts
        {
            get
            {
                return _categoryFonts;
            }
        }

        public StringAlignment[] Alignments
        {
            get
            {
                // Like Fonts, this returns the dialog's own array, which the alignment handler
                // changes while the dialog is open.
                return _categoryAlignments;
            }
        }

        // Internals

        private void initStrings()
        {
            btnOk.Text = GuiStrings.ButtonText_OK;
            btnCancel.Text = GuiStrings.ButtonText_Cancel;
            Text = GuiStrings.frmLegendFormatCategories_Title;
        }

        /// <summary>
        /// Builds a System.Drawing.Font from the RgFont's family, size and style, and copies its
        /// colours onto the row.
        /// </summary>
        private void setItemFont(RgFont font, ListViewItem lvi)
        {
            // An item with a Tag already holds a font created here, which is released once replaced.
            Font oldFont = lvi.Tag != null ? lvi.Font : null;
            // The new font is created and assigned before the old one is disposed, so the row
            // never holds a released font.
            lvi.Font = new Font(font.FontFamily, font.Size, font.Style);
            if (oldFont != null)
            {
                oldFont.Dispose();
            }
            lvi.ForeColor = font.ForeColor;
            lvi.BackColor = font.BackColor;
            // The Tag keeps the RgFont for measuring row height and as the preset in the font
            // picker.
            lvi.Tag = font;
        }

        /// <summary>
        /// Only rows with a Tag carry a font created by setItemFont. Rows without one use the list
        /// view's font, which is left alone.
        /// </summary>
        private void disposeItemFonts()
        {
            foreach (ListViewItem lvi in lvCategoryFonts.Items)
            {
                if (lvi.Tag != null)
                {
                    lvi.Font.Dispose();
                }
            }
        }

        private void updateListViewItemHeight()
        {
            float h = 0;

            // The form's Graphics is used for measuring and is disposed after the loop.
            Graphics g = CreateGraphics();
            Font f = null;

            for (int i = 0; i < lvCategoryFonts.Items.Count; i++)
            {
                RgFont rgf = (RgFont)lvCategoryFonts.Items[i].Tag;
                // A separate Font is built for each row only for measuring and is disposed right
                // after use.
                f = new Font(rgf.FontFamily, rgf.Size, rgf.Style);
                SizeF measured = g.MeasureString(lvCategoryFonts.Items[i].Text, f);
                h = Math.Max(h, measured.Height);
                f.Dispose();
            }

            g.Dispose();

            // Example: the tallest text measures 20 px, which gives a 30 px row. The clamp to
            // 1..256 matches the sizes ImageList accepts, since larger ones throw.
            _imageList.ImageSize = new Size(1, (int)Math.Min(256, Math.Max(1, Math.Ceiling(h * 1.5f))));

            // Layout and refresh make the rows redraw at the new image height.
            lvCategoryFonts.PerformLayout();
            lvCategoryFonts.Refresh();
        }

        private void pickFont()
        {
            // With no row selected, neither button nor double-click opens the picker.
            if (lvCategoryFonts.SelectedIndices.Count > 0)
            {
                // The selected row's current RgFont is passed to the picker as its preset.
                RgFont newFont = Dialogs.PickFont(this, null, (RgFont)lvCategoryFonts.SelectedItems[0].Tag, true);

                // A null result leaves both the list and the array unchanged.
                if (newFont != null)
                {
                    // MultiSelect is off, so this loop handles the single selected item.
                    foreach (ListViewItem lvi in lvCategoryFonts.SelectedItems)
                    {
                        setItemFont(newFont, lvi);
                        // The array receives the same RgFont object that the row's Tag now holds.
                        _categoryFonts[lvi.Index] = (RgFont)lvi.Tag;
                    }

                    // A new font can change the tallest row, so the row height is measured again.
                    updateListViewItemHeight();
                }
            }
        }

        // Event handlers

        private void handle_lvCategoryFonts_DoubleClick(object sender, EventArgs e)
        {
            pickFont();
        }

        private void handle_btnFont_Click(object sender, EventArgs e)
        {
            pickFont();
        }

        private void handle_lvCategoryFonts_SelectedIndexChanged(object sender, EventArgs e)
        {
            // With nothing selected, the alignment buttons are disabled so no change can be lost.
            if (lvCategoryFonts.SelectedIndices.Count > 0)
            {
                rbAlignLeft.Enabled = true;
                rbAlignCenter.Enabled = true;
                rbAlignRight.Enabled = true;

                // Checking a button below also triggers handle_rbAlignment_CheckedChanged, which
                // writes the same value back.
                switch (_categoryAlignments[lvCategoryFonts.SelectedIndices[0]])
                {
                    case (StringAlignment.Near):
                        rbAlignLeft.Checked = true;
                        break;

                    case (StringAlignment.Far):
                        rbAlignRight.Checked = true;
                        break;

                    case (StringAlignment.Center):
                        rbAlignCenter.Checked = true;
                        break;
                }
            }
            else
            {
                rbAlignLeft.Enabled = false;
                rbAlignCenter.Enabled = false;
                rbAlignRight.Enabled = false;
            }
        }

        /// <summary>
        /// Fires for both the button turning off and the one turning on. Reading the current state
        /// gives the same result either way. With nothing selected the change is not stored.
        /// </summary>
        private void handle_rbAlignment_CheckedChanged(object sender, EventArgs e)
        {
            if (lvCategoryFonts.SelectedIndices.Count > 0)
            {
                if (rbAlignLeft.Checked)
                {
                    _categoryAlignments[lvCategoryFonts.SelectedIndices[0]] = StringAlignment.Near;
                }
                else if (rbAlignRight.Checked)
                {
                    _categoryAlignments[lvCategoryFonts.SelectedIndices[0]] = StringAlignment.Far;
                }
                else if (rbAlignCenter.Checked)
                {
                    _categoryAlignments[lvCategoryFonts.SelectedIndices[0]] = StringAlignment.Center;
                }
            }
        }

        // Designer

        protected override void Dispose(bool disposing)
        {
            // The row fonts are released before base.Dispose disposes the list view that holds
            // them.
            if (disposing)
            {
                disposeItemFonts();
            }
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// MultiSelect is off and HideSelection is false, so exactly one row at most stays
        /// highlighted while the font or alignment buttons have focus.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmLegendFormatCategories));
            this.btnOk = new Button();
            this.btnCancel = new Button();
            this.lvCategoryFonts = new ListView();
            this.columnHeader1 = new ColumnHeader();
            this.rbAlignCenter = new RadioButton();
            this.rbAlignRight = new RadioButton();
            this.rbAlignLeft = new RadioButton();
            this.btnFont = new Button();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            this.btnOk.DialogResult = DialogResult.OK;
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.Name = "btnOk";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = DialogResult.Cancel;
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            // 
            // lvCategoryFonts
            // 
            this.lvCategoryFonts.Columns.AddRange(new ColumnHeader[] { this.columnHeader1 });
            this.lvCategoryFonts.Cursor = Cursors.Hand;
            this.lvCategoryFonts.FullRowSelect = true;
            this.lvCategoryFonts.HeaderStyle = ColumnHeaderStyle.None;
            this.lvCategoryFonts.HideSelection = false;
            resources.ApplyResources(this.lvCategoryFonts, "lvCategoryFonts");
            this.lvCategoryFonts.MultiSelect = false;
            this.lvCategoryFonts.Name = "lvCategoryFonts";
            this.lvCategoryFonts.UseCompatibleStateImageBehavior = false;
            this.lvCategoryFonts.View = View.Details;
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // rbAlignCenter
            // 
            resources.ApplyResources(this.rbAlignCenter, "rbAlignCenter");
            this.rbAlignCenter.BackColor = SystemColors.ControlLightLight;
            this.rbAlignCenter.BackgroundImage = IconResources.text_align_center_16;
            this.rbAlignCenter.ForeColor = Color.Transparent;
            this.rbAlignCenter.Name = "rbAlignCenter";
            this.rbAlignCenter.TabStop = true;
            this.rbAlignCenter.UseVisualStyleBackColor = false;
            // 
            // rbAlignRight
            // 
            resources.ApplyResources(this.rbAlignRight, "rbAlignRight");
            this.rbAlignRight.BackColor = SystemColors.ControlLightLight;
            this.rbAlignRight.BackgroundImage = IconResources.text_align_right_16;
            this.rbAlignRight.ForeColor = Color.Transparent;
            this.rbAlignRight.Name = "rbAlignRight";
            this.rbAlignRight.TabStop = true;
            this.rbAlignRight.UseVisualStyleBackColor = false;
            // 
            // rbAlignLeft
            // 
            resources.ApplyResources(this.rbAlignLeft, "rbAlignLeft");
            this.rbAlignLeft.BackColor = SystemColors.ControlLightLight;
            this.rbAlignLeft.BackgroundImage = IconResources.text_align_left_16;
            this.rbAlignLeft.ForeColor = Color.Transparent;
            this.rbAlignLeft.Name = "rbAlignLeft";
            this.rbAlignLeft.TabStop = true;
            this.rbAlignLeft.UseVisualStyleBackColor = false;
            // 
            // btnFont
            // 
            resources.ApplyResources(this.btnFont, "btnFont");
            this.btnFont.BackColor = Color.Transparent;
            this.btnFont.Cursor = Cursors.Hand;
            this.btnFont.ForeColor = SystemColors.Control;
            this.btnFont.Image = IconResources.font_16;
            this.btnFont.Name = "btnFont";
            this.btnFont.UseVisualStyleBackColor = false;
            // 
            // frmLegendFormatCategories
            // 
            this.AcceptButton = this.btnOk;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.rbAlignCenter);
            this.Controls.Add(this.rbAlignRight);
            this.Controls.Add(this.rbAlignLeft);
            this.Controls.Add(this.btnFont);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.lvCategoryFonts);
            this.Name = "frmLegendFormatCategories";
            this.ResumeLayout(false);
        }
    }
}
