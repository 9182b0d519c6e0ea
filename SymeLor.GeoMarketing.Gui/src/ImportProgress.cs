/*
 * Builds a small progress panel in code and keeps its bar and counts label in step with the row
 * values an import run sets. RowCount sets the bar's maximum and OverallRows its position, and
 * each clamps the bar value into range. Setting any of the three result counts rewrites the counts
 * label from the string table. The Control property hands the panel itself to whoever shows it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Gui.Wizard;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Panel shown while the rows of an import or geocoding run are read: what is being done, a
    /// bar up to RowCount and the counts of imported, not found and faulty rows.
    /// </summary>
    public class ImportProgress : UserControl, IImportProgress
    {
        private Label lblDescription;
        private Label lblAction;
        private ProgressBar progressBar;
        private Label lblCounts;

        private int _RowCount;
        private int _OverallRows;
        private int _ImportedRows;
        private int _NotFoundRows;
        private int _FormatErrorRows;

        public ImportProgress()
        {
            lblDescription = new Label();
            lblAction = new Label();
            progressBar = new ProgressBar();
            lblCounts = new Label();
            lblDescription.Dock = DockStyle.Top;
            lblDescription.Height = 40;
            lblDescription.TextAlign = ContentAlignment.MiddleCenter;
            lblAction.Dock = DockStyle.Top;
            lblAction.Height = 24;
            progressBar.Dock = DockStyle.Top;
            progressBar.Height = 20;
            lblCounts.Dock = DockStyle.Top;
            lblCounts.Height = 24;
            // Top-docked controls stack in reverse order of adding, so adding the counts first and
            // the description last shows description, action, bar and counts from top to bottom.
            Controls.Add(lblCounts);
            Controls.Add(progressBar);
            Controls.Add(lblAction);
            Controls.Add(lblDescription);
            BackColor = SystemColors.Window;
            // Fills the counts label at once, so it shows three zeros before any count is set.
            showCounts();
        }

        public Control Control
        {
            get { return this; }
        }

        /// <summary>Text shown above the progress, telling what the run is for.</summary>
        public string DescriptionText
        {
            get { return lblDescription.Text; }
            set { lblDescription.Text = value; }
        }

        public string Action
        {
            get { return lblAction.Text; }
            set { lblAction.Text = value; }
        }

        public int RowCount
        {
            get { return _RowCount; }
            set
            {
                _RowCount = value;
                // A negative count gives the bar a maximum of 0, while RowCount keeps the raw
                // value. The position is taken again from the stored OverallRows, clamped to the
                // new maximum. With 500 rows done, a count of 200 shows 200 of 200, and a later
                // count of 1000 shows 500.
                progressBar.Maximum = Math.Max(value, 0);
                progressBar.Value = Math.Min(_OverallRows, progressBar.Maximum);
            }
        }

        public int OverallRows
        {
            get { return _OverallRows; }
            set
            {
                _OverallRows = value;
                // Clamped into 0..Maximum for display only: with a maximum of 100, setting 150
                // fills the bar while OverallRows still returns 150.
                progressBar.Value = Math.Max(0, Math.Min(value, progressBar.Maximum));
            }
        }

        public int ImportedRows
        {
            get { return _ImportedRows; }
            set { _ImportedRows = value; showCounts(); }
        }

        public int NotFoundRows
        {
            get { return _NotFoundRows; }
            set { _NotFoundRows = value; showCounts(); }
        }

        public int FormatErrorRows
        {
            get { return _FormatErrorRows; }
            set { _FormatErrorRows = value; showCounts(); }
        }

        private void showCounts()
        {
            // The string-table entry receives the counts in the order imported, not found, faulty.
            lblCounts.Text = GuiManager.StringTable.Get("ImportProgressCounts", _ImportedRows, _NotFoundRows, _FormatErrorRows);
        }
    }
}
