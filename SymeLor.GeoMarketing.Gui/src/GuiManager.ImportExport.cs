using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Wizard;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Handlers of the tool keys FileImport and FileExport: they open the import wizard and the export
    /// wizard on the open project.
    /// </summary>
    internal partial class GuiManager
    {
        /// <summary>
        /// FileImport: imports a table (text, database, clipboard) as a layer or into a layer.
        /// </summary>
        internal void mcFileImport()
        {
            if (_Application.Project == null)
            {
                return;
            }
            using (Wizards.DynamicImportWizard.DynamicImportWizard dialog = new Wizards.DynamicImportWizard.DynamicImportWizard())
            {
                dialog.ImportUserAction = Import.ImportUserAction.VisibleImport;
                dialog.StartPosition = FormStartPosition.CenterParent;
                dialog.ShowDialog(_mainForm);
            }
        }

        /// <summary>
        /// Imports dropped data files one after the other, each through the import wizard with the
        /// file preset. Cancelling one wizard skips the remaining files and sets cancelled.
        /// </summary>
        internal void TryImportDataFiles(System.Collections.ArrayList fileNames, Import.ImportUserAction importUserAction, out bool cancelled)
        {
            cancelled = false;
            foreach (string fileName in fileNames)
            {
                using (Wizards.DynamicImportWizard.DynamicImportWizard dialog = new Wizards.DynamicImportWizard.DynamicImportWizard())
                {
                    dialog.PresetPath = fileName;
                    dialog.ImportUserAction = importUserAction;
                    dialog.StartPosition = FormStartPosition.CenterParent;
                    if (dialog.ShowDialog(_mainForm) == DialogResult.Cancel)
                    {
                        cancelled = true;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// FileExport: exports the active layer table as text, or layouts as images or as a clickable map.
        /// </summary>
        internal void mcFileExport()
        {
            if (_Application.Project == null)
            {
                return;
            }
            using (ExportWizard dialog = new ExportWizard(this))
            {
                dialog.CurrentProject = _Application.Project;
                dialog.CurrentLayout = GetActiveLayout();
                dialog.CurrentLayer = GetActiveLayerTable();
                if (dialog.CurrentLayer == null && GetActiveWorkLayer() != null)
                {
                    dialog.CurrentLayer = GetActiveWorkLayer().Layer;
                }
                dialog.CurrentMap = GetActiveMap();
                dialog.StartPosition = FormStartPosition.CenterParent;
                dialog.ShowDialog(_mainForm);
            }
        }
    }
}
