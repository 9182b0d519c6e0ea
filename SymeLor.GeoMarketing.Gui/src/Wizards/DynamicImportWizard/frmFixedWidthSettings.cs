/*
 * Sets the column starts of a fixed-width text file in a dialog. Init puts the raw preview lines
 * into a read-only, monospaced text box and copies the caller's starts. A click in the preview
 * toggles a start at the clicked character position, and leaving the positions box replaces all
 * starts with the numbers typed there. Both paths end in ShowPositions, which rewrites the
 * positions box from the list, so the two views stay in step. The caller reads ColumnIndices after
 * the dialog closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard
{
    /// <summary>
    /// Sets the column boundaries of a text file with fixed column widths: the preview lines are
    /// shown in a fixed-width font and a click on a character position adds or removes a column
    /// start there. The starts are kept as the keys of a SortedList, as TextDataSource reads them.
    /// </summary>
    internal class frmFixedWidthSettings : Form
    {
        private TextBox tbPreview;
        private TextBox tbPositions;
        /// <summary>
        /// Maps each column start to itself and only the keys are read; SortedList keeps the keys
        /// ascending, so ShowPositions lists them in order without sorting.
        /// </summary>
        private SortedList _ColumnIndices = new SortedList();

        public frmFixedWidthSettings()
        {
            tbPreview = new TextBox();
            tbPreview.Multiline = true;
            tbPreview.ReadOnly = true;
            tbPreview.WordWrap = false;
            tbPreview.ScrollBars = ScrollBars.Both;
            // With a monospaced font, a character offset within a line sits at the same screen
            // column on every line, so a clicked offset can stand for a column start.
            tbPreview.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 9f);
            tbPreview.SetBounds(12, 12, 560, 260);
            tbPreview.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            tbPreview.MouseUp += new MouseEventHandler(tbPreview_MouseUp);
            Label lbPositions = new Label();
            lbPositions.Text = GuiManager.StringTable.Get("FixedWidthSettings_Positions");
            lbPositions.SetBounds(12, 283, 150, 20);
            lbPositions.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            tbPositions = new TextBox();
            tbPositions.SetBounds(170, 280, 402, 20);
            tbPositions.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            // Typed positions take effect only when focus leaves this box.
            tbPositions.Leave += new EventHandler(tbPositions_Leave);
            Button btnOk = new Button();
            btnOk.Text = GuiManager.StringTable.Get("OK");
            btnOk.DialogResult = DialogResult.OK;
            btnOk.SetBounds(416, 312, 75, 23);
            btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            Button btnCancel = new Button();
            btnCancel.Text = GuiManager.StringTable.Get("Cancel");
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.SetBounds(497, 312, 75, 23);
            btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

            this.Text = GuiManager.StringTable.Get("FixedWidthSettings_Title");
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ClientSize = new System.Drawing.Size(584, 347);
            this.AcceptButton = btnOk;
            this.CancelButton = btnCancel;
            this.Controls.AddRange(new Control[] { tbPreview, lbPositions, tbPositions, btnOk, btnCancel });
        }

        /// <summary>
        /// Shows the raw preview lines and the current column starts.
        /// </summary>
        public void Init(string[] rawDataPreview, SortedList columnIndices, char textMarker, bool firstLineIsColumnHeader)
        {
            tbPreview.Lines = rawDataPreview ?? new string[0];
            // The list is cloned, so clicks and edits in the dialog don't change the caller's
            // list, and a cancelled dialog leaves that list as it was; a null list starts empty.
            _ColumnIndices = columnIndices == null ? new SortedList() : (SortedList)columnIndices.Clone();
            ShowPositions();
        }

        /// <summary>
        /// The column starts chosen in the dialog.
        /// </summary>
        public SortedList ColumnIndices
        {
            get { return _ColumnIndices; }
        }

        private void tbPreview_MouseUp(object sender, MouseEventArgs e)
        {
            // Worked example: a click on the X in the line "abcdX" gives a charIndex 4 past the
            // line's first character, so position is 4 and a start at offset 4 is toggled.
            int charIndex = tbPreview.GetCharIndexFromPosition(e.Location);
            int line = tbPreview.GetLineFromCharIndex(charIndex);
            int position = charIndex - tbPreview.GetFirstCharIndexFromLine(line);
            // Offset 0, the start of the line, is ignored, as tbPositions_Leave also drops numbers
            // below 1, so the list never holds the line start.
            if (position <= 0)
                return;
            // A second click at the same position removes the start again.
            if (_ColumnIndices.ContainsKey(position))
                _ColumnIndices.Remove(position);
            else
                _ColumnIndices.Add(position, position);
            ShowPositions();
        }

        private void tbPositions_Leave(object sender, EventArgs e)
        {
            SortedList indices = new SortedList();
            // Commas, semicolons and spaces all separate numbers; for example "10; 25,25 x 40"
            // yields 10, 25 and 40, while the repeated 25 and the non-number x are dropped without
            // a message.
            foreach (string part in tbPositions.Text.Split(new char[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int position;
                if (int.TryParse(part, out position) && position > 0 && !indices.ContainsKey(position))
                    indices.Add(position, position);
            }
            // The parsed list replaces the old one completely, so an empty or unparsable text
            // clears every start.
            _ColumnIndices = indices;
            ShowPositions();
        }

        private void ShowPositions()
        {
            List<string> parts = new List<string>();
            foreach (object key in _ColumnIndices.Keys)
                parts.Add(Convert.ToString(key));
            // The keys are written back in ascending order, separated by ", ", which also brings
            // the text the user typed into this form.
            tbPositions.Text = string.Join(", ", parts.ToArray());
        }
    }
}
