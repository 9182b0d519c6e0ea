/*
 * A wizard step where the user picks a layout, a pixel image size, a horizontal alignment and a
 * target HTML file for a clickable-map export. The first time the step is shown, it fills the
 * layout list sorted with LayoutComparer and preselects the wizard's current layout, or else the
 * first layout. It then derives a default pixel size from the usable map page and proposes a file
 * name in the export path. The combo box selection sets _Layout, which other code reads through
 * CurrentLayout along with FileName, ImageSize and Alignment. ValidateStep cancels the step with a
 * warning when a field is empty or not a positive integer, or when the layout's maps do not fit
 * the export.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    using LayoutLengthUnit = SymeLor.GeoMarketing.Shared.LayoutLengthUnit;
    partial class ExportLayoutAsClickableMap : BaseInteriorStep
    {
        public string FileName
        {
            get
            {
                return tbFilename.Text;
            }
        }

        /// <summary>
        /// Parses the two text boxes directly with the current culture, so this throws on
        /// non-numeric text. The values are only known to be positive integers once ValidateStep
        /// has accepted the step.
        /// </summary>
        public System.Drawing.Size ImageSize
        {
            get
            {
                return new System.Drawing.Size(Int32.Parse(tbWidth.Text), Int32.Parse(tbHeight.Text));
            }
        }

        /// <summary>
        /// rbLeft starts checked in the designer. Center is the fallback whenever neither left nor
        /// right is checked, not only when rbCenter is checked.
        /// </summary>
        public string Alignment
        {
            get
            {
                if (rbLeft.Checked)
                {
                    return "left";
                }
                else if (rbRight.Checked)
                {
                    return "right";
                }

                return "center";
            }
        }

        /// <summary>
        /// Backed by _Layout, which cbLayouts_SelectedIndexChanged also overwrites whenever the
        /// user picks another layout.
        /// </summary>
        public Layout CurrentLayout
        {
            get { return _Layout; }
            set { _Layout = value; }
        }

        public ExportLayoutAsClickableMap()
        {
            // InitStrings must run after InitializeComponent so its string-table texts replace the
            // filter, title and description assigned by the designer.
            InitializeComponent();
            InitStrings();
        }

        private void InitStrings()
        {
            saveFileDialog1.Filter = GuiManager.StringTable.Get("ExportWizardHtmlFilter");
            StepTitle = GuiManager.StringTable.Get("ExportLayoutAsClickableMapStepTitle");
            StepDescription = GuiManager.StringTable.Get("ExportLayoutAsClickableMapStepDescription"); 
        }

        private void ExportLayoutAsClickableMap_ShowStep(object sender, ShowStepEventArgs e)
        {
            try
            {
                // Cancel is re-enabled on every show. The rest runs only once per instance, so
                // going back to this step keeps the user's edits.
                Wizard.CancelEnabled = true;

                if (!_Initialized)
                {
                    Project proj = ((ExportWizard)Wizard).CurrentProject;
                    
                    saveFileDialog1.InitialDirectory = proj.Application.Settings.ExportPath;

                    cbLayouts.Items.Clear();
                    // The project's layouts are copied into a list so they can be sorted before
                    // they fill the combo box; the designer's placeholder items are cleared first.
                    List<Layout> list = new List<Layout>();
                    for (int i = 0; i < proj.Layouts.Count; i++)
                    {
                        list.Add(proj.Layouts[i]);
                    }
                    list.Sort(new LayoutComparer());
                    cbLayouts.Items.AddRange(list.ToArray());

                    // The wizard's current layout may not belong to this project's layout list; in
                    // that case the first sorted layout is used instead. Setting the selection
                    // raises SelectedIndexChanged, which assigns _Layout.
                    if (list.Contains(((ExportWizard)Wizard).CurrentLayout))
                    {
                        cbLayouts.SelectedItem = ((ExportWizard)Wizard).CurrentLayout;
                        System.Drawing.Size ps = GetUsableMapPageSize(((ExportWizard)Wizard).CurrentLayout);
                        // The page size is in layout units and is converted to millimetres and
                        // then to pixels at 96 dpi. The int cast truncates, so a result of 793.7
                        // becomes 793.
                        tbHeight.Text = ((int)UnitConverter.MmToPixel(UnitConverter.LayoutUnitsToMm(ps.Height), 96)).ToString();
                        tbWidth.Text = ((int)UnitConverter.MmToPixel(UnitConverter.LayoutUnitsToMm(ps.Width), 96)).ToString();
                    }
                    else if (cbLayouts.Items.Count > 0)
                    {
                        cbLayouts.SelectedIndex = 0;

                        System.Drawing.Size ps = GetUsableMapPageSize((Layout)cbLayouts.Items[0]);
                        tbHeight.Text = ((int)UnitConverter.MmToPixel(UnitConverter.LayoutUnitsToMm(ps.Height), 96)).ToString();
                        tbWidth.Text = ((int)UnitConverter.MmToPixel(UnitConverter.LayoutUnitsToMm(ps.Width), 96)).ToString();
                    }

                    // Depends on _Layout having been assigned by the selection change above, so it
                    // uses whichever layout ended up selected.
                    string path = _Layout.Application.Settings.ExportPath;
                    if (!path.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                    {
                        path += System.IO.Path.DirectorySeparatorChar;
                    }
                    tbFilename.Text = path + GuiTools.GetValidFilename(_Layout.Name + ".htm");
                    // Puts the caret one character before the end of the path, toward the file
                    // name part of the read-only box.
                    tbFilename.SelectionStart = tbFilename.Text.Length - 1;

                    _Initialized = true;
                }
            }
            catch (System.Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Returns a page section size in layout units. If the wizard's current map lies on this
        /// layout, its page is used; else, if the layout has exactly one map, that map's page is
        /// used; otherwise the layout's first page is used.
        /// </summary>
        private System.Drawing.Size GetUsableMapPageSize(Layout layout)
        {
            bool stillClosed = false;
            if (!layout.IsLocalOpen)
            {
                // A layout that is not open locally is loaded only for this query. stillClosed
                // records this so the finally block closes only what this method opened, on return
                // or on exception.
                layout.Project.LoadResource(layout);
                stillClosed = true;
            }

            try
            {
                Map[] maps = layout.AllMaps;
                if (Array.IndexOf<Map>(maps, ((ExportWizard)Wizard).CurrentMap) >= 0)
                {
                    return ((ExportWizard)Wizard).CurrentMap.Page.Section.Size;
                }
                else if (layout.AllMaps.Length == 1)
                {
                    return layout.AllMaps[0].Page.Section.Size;
                }
                else
                {
                    return layout.GetFirstPage().Section.Size;
                }
            }
            finally
            {
                if (stillClosed)
                {
                    layout.Project.CloseResource(layout);
                }
            }
        }

        private void btnChooseFilename_Click(object sender, System.EventArgs e)
        {
            try
            {
                // The proposed name is built from the selected layout's name, run through
                // GetValidFilename, with an .htm extension.
                saveFileDialog1.FileName = GuiTools.GetValidFilename(_Layout.Name + ".htm");
                if(saveFileDialog1.ShowDialog(this) == DialogResult.OK)
                {
                    tbFilename.Text = saveFileDialog1.FileName;
                    tbFilename.SelectionStart = tbFilename.Text.Length - 1;

                    // Only when the LRUExport setting is on does the chosen directory become the
                    // export path remembered for later exports.
                    if (GuiComponentAccessor.Instance.RegioApplication.Settings.LRUExport)
                    {
                        GuiComponentAccessor.Instance.RegioApplication.Settings.ExportPath = System.IO.Path.GetDirectoryName(saveFileDialog1.FileName);
                    }
                }
            }
            catch (System.Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Checks run in a fixed order: layout, file name, width, height, then maps. The first
        /// failure shows a warning, cancels the step and returns. For example, a width of "abc"
        /// gives the WidthNaN message, while "0" or "-5" passes parsing but gives WidthZero.
        /// </summary>
        private void ExportLayoutAsClickableMap_ValidateStep(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (cbLayouts.Text == "")
                {
                    MessageBox.Show(this, GuiManager.StringTable.Get("ExportWizardNoLayoutSelected"),
                        GuiManager.StringTable.Get("ExportWizardCannotExport"),
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    e.Cancel = true;
                    return;
                }

                if (tbFilename.Text == "")
                {
                    MessageBox.Show(this, GuiManager.StringTable.Get("ExportWizardFilenameMissing"),
                        GuiManager.StringTable.Get("ExportWizardCannotExport"),
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    tbFilename.Focus();
                    e.Cancel = true;
                    return;
                }

                int width = 0;
                if (!Int32.TryParse(tbWidth.Text, System.Globalization.NumberStyles.Integer, System.Globalization.NumberFormatInfo.CurrentInfo, out width))
                {
                    MessageBox.Show(this, GuiManager.StringTable.Get("ExportWizardWidthNaN"),
                        GuiManager.StringTable.Get("ExportWizardCannotExport"),
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    tbWidth.Focus();
                    e.Cancel = true;
                    return;
                }
                if (width <= 0)
                {
                    MessageBox.Show(this, GuiManager.StringTable.Get("ExportWizardWidthZero"),       
                        GuiManager.StringTable.Get("ExportWizardCannotExport"),
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    tbWidth.Focus();
                    e.Cancel = true;
                    return;
                }

                int height = 0;
                if (!Int32.TryParse(tbHeight.Text, System.Globalization.NumberStyles.Integer, System.Globalization.NumberFormatInfo.CurrentInfo, out height))
                {
                    MessageBox.Show(this, GuiManager.StringTable.Get("ExportWizardHeightNaN"),
                        GuiManager.StringTable.Get("ExportWizardCannotExport"),
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    e.Cancel = true;
                    tbHeight.Focus();
                    return;
                }
                if (height <= 0)
                {
                    MessageBox.Show(this, GuiManager.StringTable.Get("ExportWizardHeightZero"),        
                        GuiManager.StringTable.Get("ExportWizardCannotExport"),
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    e.Cancel = true;
                    tbHeight.Focus();
                    return;
                }

                // The layout's maps are checked with the layout temporarily loaded, in the same
                // way as GetUsableMapPageSize, and it is closed again in the finally block only if
                // this code opened it.
                int currentMapIndex = 0;
                bool isCurrentMapOnLayout = false;
                bool stillClosed = false;
                try
                {
                    if (!_Layout.IsLocalOpen)
                    {
                        _Layout.Project.LoadResource((ProjectResource)_Layout);
                        stillClosed = true;
                    }
                    for (int i = 0; i < _Layout.AllMaps.Length; i++)
                    {
                        if (_Layout.AllMaps[i] == ((ExportWizard)Wizard).CurrentMap)
                        {
                            isCurrentMapOnLayout = true;
                            currentMapIndex = i;
                            break;
                        }
                    }
                    // A layout with several maps is rejected unless the wizard's current map is
                    // one of them. A single-map layout passes even when the current map is not on
                    // it.
                    if (_Layout.AllMaps.Length > 1 && !isCurrentMapOnLayout)
                    {
                        MessageBox.Show(this, GuiManager.StringTable.Get("ExportWizardManyMaps"),
                            GuiManager.StringTable.Get("ExportWizardCannotExport"),
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        e.Cancel = true;
                    }
                    // Both map checks can fire independently; only zero maps triggers this one,
                    // since the previous check needs more than one map.
                    if (_Layout.AllMaps.Length == 0)
                    {
                        MessageBox.Show(this, GuiManager.StringTable.Get("ExportWizardNoMaps"),
                            GuiManager.StringTable.Get("ExportWizardCannotExport"),
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        e.Cancel = true;
                    }
                }
                finally
                {
                    if (stillClosed)
                    {
                        _Layout.Project.CloseResource((ProjectResource)_Layout);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any unexpected error also cancels the step so the wizard does not move on with
                // unchecked input.
                e.Cancel = true;
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void cbLayouts_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            try
            {
                // The tooltip shows the full layout name, which the drop-down list may cut off.
                toolTip1.SetToolTip(cbLayouts, cbLayouts.Text);
                // A null selection leaves the previously selected layout in _Layout.
                if (cbLayouts.SelectedItem != null)
                {
                    _Layout = (Layout)cbLayouts.SelectedItem;
                }
            }
            catch (System.Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void tbFilename_TextChanged(object sender, System.EventArgs e)
        {
            // Mirrors the full path in a tooltip because the read-only box may be too narrow to
            // show it.
            toolTip1.SetToolTip(tbFilename, tbFilename.Text);
        }
    }
}
