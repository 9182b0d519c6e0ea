/*
 * Reads all of its content from the DistanceTableWizard each time it is shown: the calculation
 * count, whether a distance layer exists, and the result files. The files are rebuilt as link
 * labels whose Tag holds the full path. A click hands that path to the shell, and OnFinish asks
 * the wizard to commit.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    /// <summary>
    /// Last step of the distance table wizard: tells how many distances were calculated, whether a
    /// distance layer was created and which files were written (each opens on a click). Finishing
    /// takes the result over into the project.
    /// </summary>
    internal class DistanceTableFinished : BaseExteriorStep
    {
        private Label lbResult;
        private Label lbLayer;
        private Label lbFiles;
        private FlowLayoutPanel pnlFiles;

        public DistanceTableFinished()
        {
            InitializeComponent();
            StepTitle = "";
            StepDescription = GuiManager.StringTable.Get("DistanceTableFinishedStepTitle");
        }

        private void InitializeComponent()
        {
            this.lbResult = new Label();
            this.lbLayer = new Label();
            this.lbFiles = new Label();
            this.pnlFiles = new FlowLayoutPanel();
            this.SuspendLayout();
            this.lbResult.Location = new Point(16, 80);
            this.lbResult.Size = new Size(400, 20);
            this.lbResult.Name = "lbResult";
            this.lbLayer.Location = new Point(16, 106);
            this.lbLayer.Size = new Size(400, 20);
            this.lbLayer.Name = "lbLayer";
            this.lbFiles.Location = new Point(16, 132);
            this.lbFiles.Size = new Size(400, 20);
            this.lbFiles.Name = "lbFiles";
            this.pnlFiles.Location = new Point(16, 156);
            this.pnlFiles.Size = new Size(400, 100);
            this.pnlFiles.FlowDirection = FlowDirection.TopDown;
            this.pnlFiles.WrapContents = false;
            this.pnlFiles.AutoScroll = true;
            this.pnlFiles.Name = "pnlFiles";
            this.Controls.AddRange(new Control[] { lbResult, lbLayer, lbFiles, pnlFiles });
            this.Logo = global::SymeLor.GeoMarketing.Gui.IconResources.graph_triangle_64;
            this.SideBarLogo = global::SymeLor.GeoMarketing.Gui.IconResources.graph_triangle_64;
            this.Name = "DistanceTableFinished";
            this.ShowStep += new ShowStepEventHandler(this.DistanceTableFinished_ShowStep);
            this.ResumeLayout(false);
        }

        private void DistanceTableFinished_ShowStep(object sender, ShowStepEventArgs e)
        {
            try
            {
                DistanceTableWizard wizard = (DistanceTableWizard)Wizard;
                int count = wizard.GetCalcCount();
                // Zero and one have their own texts; any larger count is passed into the
                // DistanceTableResult text, e.g. 12 distances.
                if (count == 0)
                    lbResult.Text = GuiManager.StringTable.Get("DistanceTableNoResult");
                else if (count == 1)
                    lbResult.Text = GuiManager.StringTable.Get("DistanceTableOneResult");
                else
                    lbResult.Text = GuiManager.StringTable.Get("DistanceTableResult", count);

                // The layer line keeps its fixed text and is only shown or hidden.
                lbLayer.Visible = wizard.DistanceLayerCreated();
                lbLayer.Text = GuiManager.StringTable.Get("DistanceTableFinishedLayerCreated");

                string[] files = wizard.GetResultFiles();
                lbFiles.Visible = files.Length > 0;
                // Any file count other than one takes the two-files text; with no files the label
                // is hidden anyway.
                lbFiles.Text = GuiManager.StringTable.Get(files.Length == 1 ? "DistanceTableFinishedOneFile" : "DistanceTableFinishedTwoFiles");
                // Clearing first keeps a second visit to the step from listing the files twice.
                pnlFiles.Controls.Clear();
                foreach (string file in files)
                {
                    LinkLabel link = new LinkLabel();
                    link.AutoSize = true;
                    link.Text = Path.GetFileName(file);
                    // The label shows only the file name; the full path in Tag is what a click
                    // opens.
                    link.Tag = file;
                    link.LinkClicked += new LinkLabelLinkClickedEventHandler(this.link_LinkClicked);
                    pnlFiles.Controls.Add(link);
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void link_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // Process.Start opens the file with the program the system associates with its
                // type; a missing file or association ends in the exception handler.
                Process.Start((string)((LinkLabel)sender).Tag);
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>Finishing keeps the result: the distance layer goes into the active map.</summary>
        protected override void OnFinish()
        {
            try
            {
                ((DistanceTableWizard)Wizard).Commit();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
            // base.OnFinish runs after the catch, whether or not Commit succeeded.
            base.OnFinish();
        }
    }
}
