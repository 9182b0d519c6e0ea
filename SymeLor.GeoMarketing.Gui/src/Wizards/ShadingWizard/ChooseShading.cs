/*
 * Lists the shadings that ShadingHandler reports as fitting, each under a display name from the
 * string table. Each time the step is shown, the list is rebuilt and its first entry is selected.
 * Each selection is passed to SetShading with true. Validating the step passes the selection to
 * SetShading with false and then calls Commit. Next follows whether an entry is selected.
 * Exceptions in these handlers go to GuiTools.HandleUnexpectedException, and during validation an
 * exception also cancels the step.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Gui.Wizard;

namespace SymeLor.GeoMarketing.Gui.Wizards.ShadingWizard
{
    /// <summary>
    /// Last step of the shading wizard: lists the shadings that fit the chosen layer, end point and
    /// columns. Selecting one previews it on the map; finishing sets it for good and commits it.
    /// </summary>
    internal class ChooseShading : BaseInteriorStep
    {
        private ShadingHandler _ShadingHandler;
        private ListBox lbShadings;
        private Label lblShadings;

        /// <summary>
        /// One entry of the list: the shading and its display name.
        /// </summary>
        private class ShadingEntry
        {
            public readonly Shadings Shading;

            public ShadingEntry(Shadings shading)
            {
                Shading = shading;
            }

            public override string ToString()
            {
                // The string table key is built from the enum value's name, so a value named X is
                // shown with the text stored under "ShadingWizard_Title_X".
                return GuiManager.StringTable.Get("ShadingWizard_Title_" + Shading);
            }
        }

        public ChooseShading()
        {
            InitializeComponent();
            StepTitle = GuiManager.StringTable.Get("ChooseShadingStepTitle");
            StepDescription = GuiManager.StringTable.Get("ChooseShadingStepDescription");
        }

        public ShadingHandler ShadingHandler
        {
            get { return _ShadingHandler; }
            set { _ShadingHandler = value; }
        }

        public Shadings? SelectedShading
        {
            get
            {
                ShadingEntry entry = lbShadings.SelectedItem as ShadingEntry;
                // Null when nothing is selected, which the handlers below treat as having no
                // choice.
                return entry != null ? entry.Shading : (Shadings?)null;
            }
        }

        private void ChooseShading_ShowStep(object sender, ShowStepEventArgs e)
        {
            try
            {
                lbShadings.BeginUpdate();
                lbShadings.Items.Clear();
                foreach (Shadings shading in _ShadingHandler.GetFittingShadings())
                {
                    lbShadings.Items.Add(new ShadingEntry(shading));
                }
                lbShadings.EndUpdate();
                // With an empty list Next stays disabled, so the step can't be passed without a
                // shading.
                Wizard.NextEnabled = lbShadings.Items.Count > 0;
                if (lbShadings.Items.Count > 0)
                {
                    // Setting SelectedIndex raises SelectedIndexChanged, which applies the first
                    // shading with true at once.
                    lbShadings.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void lbShadings_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                Shadings? shading = SelectedShading;
                Wizard.NextEnabled = shading.HasValue;
                if (shading.HasValue)
                {
                    // Called with true here, and with false in ChooseShading_ValidateStep just
                    // before Commit.
                    _ShadingHandler.SetShading(shading.Value, true);
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void ChooseShading_ValidateStep(object sender, CancelEventArgs e)
        {
            try
            {
                Shadings? shading = SelectedShading;
                if (!shading.HasValue)
                {
                    // Cancelling keeps the wizard on this step.
                    e.Cancel = true;
                    return;
                }
                // SetShading with false runs before Commit, so Commit works on the shading chosen
                // last.
                _ShadingHandler.SetShading(shading.Value, false);
                _ShadingHandler.Commit();
            }
            catch (Exception ex)
            {
                // After a failed SetShading or Commit the step is cancelled, so the wizard stays
                // on this step.
                e.Cancel = true;
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// IntegralHeight is turned off so the list, anchored on all sides, can take any height as
        /// the step resizes instead of snapping to whole items.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblShadings = new Label();
            this.lbShadings = new ListBox();
            this.SuspendLayout();
            this.lblShadings.AutoSize = true;
            this.lblShadings.Location = new Point(16, 12);
            this.lblShadings.Name = "lblShadings";
            this.lblShadings.Text = GuiManager.StringTable.Get("ChooseShadingListLabel");
            this.lbShadings.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lbShadings.IntegralHeight = false;
            this.lbShadings.Location = new Point(16, 32);
            this.lbShadings.Name = "lbShadings";
            this.lbShadings.Size = new Size(440, 190);
            this.lbShadings.SelectedIndexChanged += new EventHandler(this.lbShadings_SelectedIndexChanged);
            this.Controls.Add(this.lbShadings);
            this.Controls.Add(this.lblShadings);
            this.Name = "ChooseShading";
            this.Size = new Size(472, 236);
            this.ShowStep += new ShowStepEventHandler(this.ChooseShading_ShowStep);
            this.ValidateStep += new CancelEventHandler(this.ChooseShading_ValidateStep);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
