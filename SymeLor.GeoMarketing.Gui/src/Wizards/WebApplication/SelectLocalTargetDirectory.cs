/*
 * A wizard step that holds the local output directory in a read-only text box. The box is filled
 * only through a folder dialog or the LocalTargetDirectory property. The step keeps the wizard
 * from moving on while the path is empty or names no existing directory.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Gui.Wizard;

#endregion

namespace SymeLor.GeoMarketing.Gui.Wizards.WebApplication
{
    /// <summary>
    /// Represents a step which lets the user select a directory on the 
    /// local file system.
    /// </summary>
    internal partial class SelectLocalTargetDirectory : BaseExteriorStep
    {
        #region Properties (1)

        /// <summary>
        /// Reads or sets the directory for the local output
        /// </summary>
        public string LocalTargetDirectory
        {
            get
            {
                return tbDirectory.Text;
            }
            set
            {
                tbDirectory.Text = value;
            }
        }

        #endregion Properties

        #region Constructors (1)

        /// <summary>
        /// Constructor
        /// </summary>
        public SelectLocalTargetDirectory()
        {
            InitializeComponent();
            InitializeStrings();
        }

        #endregion Constructors

        #region Methods (3)

        // Private Methods (3) 

        private void InitializeStrings()
        {
            StepDescription = GuiManager.StringTable.Get("WebApplication_TargetDirectory_StepDescription");
        }

        private void btnSelectDirectory_Click(object sender, EventArgs e)
        {
            // The dialog opens at the saved export path; a null result means the user cancelled
            // and leaves the text unchanged.
            string newDirectory = GuiTools.AskUserForFolder(GuiComponentAccessor.Instance.RegioApplication.Settings.ExportPath, GuiManager.StringTable.Get("ChooseFolder"), this);

            if (newDirectory != null)
            {
                tbDirectory.Text = newDirectory;

                // The chosen folder becomes the new export path only when LRUExport is set, so the
                // next dialog opens there.
                if (GuiComponentAccessor.Instance.RegioApplication.Settings.LRUExport)
                {
                    GuiComponentAccessor.Instance.RegioApplication.Settings.ExportPath = newDirectory;
                }
            }
        }

        private void SelectLocalTargetDiretory_ValidateStep(object sender, CancelEventArgs e)
        {
            // An empty path and a path that does not exist both cancel the step and move focus to
            // the select button.
            if (tbDirectory.Text != "")
            {
                if (!System.IO.Directory.Exists(tbDirectory.Text))
                {
                    e.Cancel = true;
                    btnSelectDirectory.Focus();
                }
            }
            else
            {
                e.Cancel = true;
                btnSelectDirectory.Focus();
            }
        }

        #endregion Methods
    }
}
