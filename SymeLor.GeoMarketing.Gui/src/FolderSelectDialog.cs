using System;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Asks for a folder; FileName holds the chosen folder after ShowDialog returned true.
    /// </summary>
    internal class FolderSelectDialog
    {
        public string Title { get; set; }

        public string InitialDirectory { get; set; }

        public string FileName { get; private set; }

        /// <summary>
        /// Shows the dialog over the window with the given handle; false when cancelled.
        /// </summary>
        public bool ShowDialog(IntPtr owner)
        {
            using (FolderBrowserDialog dlg = new FolderBrowserDialog())
            {
                dlg.Description = Title;
                dlg.ShowNewFolderButton = true;
                if (!string.IsNullOrEmpty(InitialDirectory))
                    dlg.SelectedPath = InitialDirectory;
                NativeWindow window = new NativeWindow();
                window.AssignHandle(owner);
                try
                {
                    if (dlg.ShowDialog(window) != DialogResult.OK)
                        return false;
                }
                finally
                {
                    window.ReleaseHandle();
                }
                FileName = dlg.SelectedPath;
                return true;
            }
        }
    }
}
