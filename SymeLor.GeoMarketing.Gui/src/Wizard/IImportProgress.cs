using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    /// <summary>
    /// The progress display a DataHandler run writes to: the wizard's own ImportProgress, or one
    /// a caller hands over with AddExternalImportProgress.
    /// </summary>
    public interface IImportProgress
    {
        /// <summary>The control that shows the progress (refreshed while the rows are read).</summary>
        Control Control { get; }

        /// <summary>What is being done now, e.g. the row being tested.</summary>
        string Action { get; set; }

        /// <summary>Number of rows of the source; the progress runs up to it.</summary>
        int RowCount { get; set; }

        /// <summary>Rows handled so far, whatever their result.</summary>
        int OverallRows { get; set; }

        int ImportedRows { get; set; }

        int NotFoundRows { get; set; }

        int FormatErrorRows { get; set; }
    }
}
