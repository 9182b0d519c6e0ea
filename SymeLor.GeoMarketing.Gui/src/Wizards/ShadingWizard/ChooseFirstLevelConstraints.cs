/*
 * Lets the user pick one of five data kinds for a shading wizard, and offers only the kinds that
 * the shared ShadingHandler reports for its target layer. When the step is shown, ShowStep enables
 * the supported radio buttons, checks the first of them and disables Next if none fits.
 * rb_CheckedChanged keeps the description label in line with whichever button is checked. When the
 * user moves on, ValidateStep writes the matching end point into the handler, picks the next step
 * and rewires the back links of later steps.
 */
using System;
using System.ComponentModel;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Wizard;

namespace SymeLor.GeoMarketing.Gui.Wizards.ShadingWizard
{
	/// <summary>
	/// First wizard step. The user picks how the data is shaped, and this choice sets the handler's
	/// end point and the route through the later steps.
	/// </summary>
	internal class ChooseFirstLevelConstraints: BaseInteriorStep
	{
		#region members
		
        //attributes
        private ShadingHandler _ShadingHandler;

        // shown layer
        private MapLayer _TargetLayer;

        // controls
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// One button per data kind; each is enabled only when the handler supports that kind, and
        /// all five share rb_CheckedChanged.
        /// </summary>
        private System.Windows.Forms.RadioButton rbAbsolute;
        private System.Windows.Forms.RadioButton rbRelative;
        private System.Windows.Forms.RadioButton rbMultiple;
        private System.Windows.Forms.RadioButton rbCategory;
        private System.Windows.Forms.RadioButton rbLocation;
        /// <summary>
        /// Shows the string-table text for the checked kind, or the unsuitable-layer message when
        /// no kind is enabled.
        /// </summary>
        private System.Windows.Forms.Label lblDescription;
        private System.Windows.Forms.PictureBox pictureBox1;
        #endregion

		#region properties
        /// <summary>
        /// Must be set before the step is shown, because ShowStep and ValidateStep dereference it
        /// without a null check; a missing handler goes to the unexpected-exception handler
        /// instead.
        /// </summary>
        public ShadingHandler ShadingHandler
        {
            get { return _ShadingHandler; }
            set { _ShadingHandler = value; }
        }
        #endregion

        #region constructor

        /// <summary>
        /// Builds the controls only; the handler arrives later through the ShadingHandler property.
        /// </summary>
        public ChooseFirstLevelConstraints()
		{
			// Dieser Aufruf ist für den Windows Form-Designer erforderlich.
			InitializeComponent();
            // Fills the description label for the radio button the designer left checked, before
            // any click happens.
            rb_CheckedChanged(this, null);
			// Runs after InitializeComponent, so the string-table title and description replace
			// the fixed texts that the designer assigns.
			InitStrings();
		}

        private void InitStrings()
        {
            StepTitle = GuiManager.StringTable.Get("ChooseFirstLevelConstraintsStepTitle");
            StepDescription = GuiManager.StringTable.Get("ChooseFirstLevelConstraintsStepDescription");
        }
        #endregion

        #region wizard stuff

        /// <summary>
        /// Enables only the data kinds the handler supports for the target layer. The first enabled
        /// one is checked, in the order absolute, relative, multiple, category, location.
        /// </summary>
        private void ChooseFirstLevelConstraints_ShowStep(object sender, ShowStepEventArgs e)
        {
            try
            {
                // Buttons are reset only when the layer changes, so going back to the same layer
                // keeps the user's choice.
                if (_TargetLayer != _ShadingHandler.TargetLayer)
                {
                    // Stays true until the first enabled option takes the check, so exactly one
                    // enabled button ends up checked.
                    bool rememberFlag = true;
                    // Worked case: with HasAbsolute, HasMultiple and HasLocationLayer false and
                    // HasRelative and HasCategory true, rbAbsolute is disabled, rbRelative gets
                    // Checked = true and clears the flag, rbMultiple is disabled, rbCategory is
                    // enabled with Checked = false, and rbLocation is disabled.
                    if (_ShadingHandler.HasAbsolute)
                    {
                        this.rbAbsolute.Enabled = true;
                        // Setting Checked raises CheckedChanged, so the label already follows each
                        // change made in this block.
                        this.rbAbsolute.Checked = rememberFlag;
                        rememberFlag = false;
                    }
                    else
                    {
                        this.rbAbsolute.Enabled = false;
                    }
                    if (_ShadingHandler.HasRelative)
                    {
                        this.rbRelative.Enabled = true;
                        this.rbRelative.Checked = rememberFlag;
                        rememberFlag = false;
                    }
                    else
                    {
                        this.rbRelative.Enabled = false;
                    }
                    if (_ShadingHandler.HasMultiple)
                    {
                        this.rbMultiple.Enabled = true;
                        this.rbMultiple.Checked = rememberFlag;
                        rememberFlag = false;
                    }
                    else
                    {
                        this.rbMultiple.Enabled = false;
                    }
                    if (_ShadingHandler.HasCategory)
                    {
                        this.rbCategory.Enabled = true;
                        this.rbCategory.Checked = rememberFlag;
                        rememberFlag = false;
                    }
                    else
                    {
                        this.rbCategory.Enabled = false;
                    }
                    if (_ShadingHandler.HasLocationLayer)
                    {
                        this.rbLocation.Enabled = true;
                        this.rbLocation.Checked = rememberFlag;
                        rememberFlag = false;
                    }
                    else
                    {
                        this.rbLocation.Enabled = false;
                    }

                    // remember
                    _TargetLayer = _ShadingHandler.TargetLayer;
                }
                // If no kind fits the layer, the description explains why and Next is disabled, so
                // the wizard cannot go on with nothing checked.
                if (this.rbAbsolute.Enabled == false && this.rbRelative.Enabled == false && this.rbMultiple.Enabled == false && this.rbCategory.Enabled == false && this.rbLocation.Enabled == false)
                {
                    this.lblDescription.Text = GuiManager.StringTable.Get("UnsuitableLayer");
                    this.Wizard.NextEnabled = false;
                }
                else
                {
                    // Refreshes the label even when the layer is unchanged and no CheckedChanged
                    // fired during this call.
                    rb_CheckedChanged(this, null);
                    // Re-enables Next, which an earlier show with an unsuitable layer may have
                    // turned off.
                    this.Wizard.NextEnabled = true;
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Sends the four column-based kinds to ChooseColumns and the location kind to
        /// ChooseLocationConstraints. It also rewires the back links so Back follows the path
        /// actually taken.
        /// </summary>
        private void ChooseFirstLevelConstraints_ValidateStep(object sender, CancelEventArgs e)
        {
            try
            {
                // If no button is checked, no branch runs, and NextStep and the handler's EndPoint
                // keep their earlier values.
                if (this.rbAbsolute.Checked)
                {
                    NextStep = "ChooseColumns";
                    // Resetting this link matters after an earlier location run set it to
                    // ChooseLocationLayer; without it, Back from ChooseColumns would lead to a
                    // step this path never visited.
                    this.Wizard.GetStep("ChooseColumns").PreviousStep = "ChooseFirstLevelConstraints";
                    _ShadingHandler.EndPoint = ShadingWizardEndPoints.Absolute;
                }
                else if (this.rbRelative.Checked)
                {
                    NextStep = "ChooseColumns";
                    this.Wizard.GetStep("ChooseColumns").PreviousStep = "ChooseFirstLevelConstraints";
                    _ShadingHandler.EndPoint = ShadingWizardEndPoints.Relative;
                }
                else if (this.rbMultiple.Checked)
                {
                    NextStep = "ChooseColumns";
                    this.Wizard.GetStep("ChooseColumns").PreviousStep = "ChooseFirstLevelConstraints";
                    _ShadingHandler.EndPoint = ShadingWizardEndPoints.Multiple;
                }
                else if (this.rbCategory.Checked)
                {
                    NextStep = "ChooseColumns";
                    this.Wizard.GetStep("ChooseColumns").PreviousStep = "ChooseFirstLevelConstraints";
                    // The category option maps to the Values end point.
                    _ShadingHandler.EndPoint = ShadingWizardEndPoints.Values;
                }
                else if (this.rbLocation.Checked)
                {
                    _ShadingHandler.EndPoint = ShadingWizardEndPoints.Location;
                    // Both back links are set here, so the route is right whichever path an
                    // earlier pass through the wizard took.
                    this.Wizard.GetStep("ChooseLocationConstraints").PreviousStep = "ChooseFirstLevelConstraints";
                    // On the location path ChooseColumns is reached after ChooseLocationLayer, so
                    // its back link points there.
                    this.Wizard.GetStep("ChooseColumns").PreviousStep = "ChooseLocationLayer";
                    NextStep = "ChooseLocationConstraints";
                }
            }
            catch (Exception ex)
            {
                // Cancelling keeps the wizard on this step instead of moving to a next step whose
                // set-up may be incomplete.
                e.Cancel = true;
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Shared by all five radio buttons. It also runs when a button is unchecked; the chain
        /// picks whichever one is checked now.
        /// </summary>
        private void rb_CheckedChanged(object sender, EventArgs e)
        {
            // Also called with this and null from the constructor and ShowStep, so the body uses
            // neither argument.
            try
            {
                // If no button is checked, the label keeps its previous text, which after ShowStep
                // can be the unsuitable-layer message.
                if (this.rbAbsolute.Checked)
                {
                    this.lblDescription.Text = GuiManager.StringTable.Get("ShadingWizard_Absolute");
                }
                else if (this.rbRelative.Checked)
                {
                    this.lblDescription.Text = GuiManager.StringTable.Get("ShadingWizard_Relative");
                }
                else if (this.rbMultiple.Checked)
                {
                    this.lblDescription.Text = GuiManager.StringTable.Get("ShadingWizard_Multiple");
                }
                else if (this.rbCategory.Checked)
                {
                    this.lblDescription.Text = GuiManager.StringTable.Get("ShadingWizard_Category");
                }
                else if (this.rbLocation.Checked)
                {
                    this.lblDescription.Text = GuiManager.StringTable.Get("ShadingWizard_Location");
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }
        #endregion

        #region designer

        /// <summary>
        /// Disposes the designer container only during explicit disposal, then lets the base class
        /// release the step's controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Each control's text, position and size come from the resource file through
        /// ApplyResources, and all five buttons are wired to the same CheckedChanged handler. Each
        /// SetChildIndex call moves a control to the front, so pictureBox1, the last one moved,
        /// ends up frontmost.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChooseFirstLevelConstraints));
            this.rbAbsolute = new System.Windows.Forms.RadioButton();
            this.rbRelative = new System.Windows.Forms.RadioButton();
            this.rbMultiple = new System.Windows.Forms.RadioButton();
            this.rbCategory = new System.Windows.Forms.RadioButton();
            this.rbLocation = new System.Windows.Forms.RadioButton();
            this.lblDescription = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // Description
            // 
            resources.ApplyResources(this.Description, "Description");
            // 
            // rbAbsolute
            // 
            resources.ApplyResources(this.rbAbsolute, "rbAbsolute");
            this.rbAbsolute.Name = "rbAbsolute";
            this.rbAbsolute.TabStop = true;
            this.rbAbsolute.UseVisualStyleBackColor = true;
            this.rbAbsolute.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
            // 
            // rbRelative
            // 
            resources.ApplyResources(this.rbRelative, "rbRelative");
            this.rbRelative.Name = "rbRelative";
            this.rbRelative.TabStop = true;
            this.rbRelative.UseVisualStyleBackColor = true;
            this.rbRelative.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
            // 
            // rbMultiple
            // 
            resources.ApplyResources(this.rbMultiple, "rbMultiple");
            this.rbMultiple.Name = "rbMultiple";
            this.rbMultiple.TabStop = true;
            this.rbMultiple.UseVisualStyleBackColor = true;
            this.rbMultiple.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
            // 
            // rbCategory
            // 
            resources.ApplyResources(this.rbCategory, "rbCategory");
            this.rbCategory.Name = "rbCategory";
            this.rbCategory.TabStop = true;
            this.rbCategory.UseVisualStyleBackColor = true;
            this.rbCategory.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
            // 
            // rbLocation
            // 
            resources.ApplyResources(this.rbLocation, "rbLocation");
            this.rbLocation.Name = "rbLocation";
            this.rbLocation.TabStop = true;
            this.rbLocation.UseVisualStyleBackColor = true;
            this.rbLocation.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
            // 
            // lblDescription
            // 
            resources.ApplyResources(this.lblDescription, "lblDescription");
            this.lblDescription.Name = "lblDescription";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = IconResources.information_24;
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // ChooseFirstLevelConstraints
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.lblDescription);
            this.Controls.Add(this.rbLocation);
            this.Controls.Add(this.rbCategory);
            this.Controls.Add(this.rbMultiple);
            this.Controls.Add(this.rbRelative);
            this.Controls.Add(this.rbAbsolute);
            this.Name = "ChooseFirstLevelConstraints";
            this.StepDescription = "Bitte wählen Sie die Aussage, die Ihre Daten am besten beschreibt.";
            this.StepTitle = "Wie sind Ihre Daten aufgebaut?";
            this.ShowStep += new ShowStepEventHandler(this.ChooseFirstLevelConstraints_ShowStep);
            this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.ChooseFirstLevelConstraints_ValidateStep);
            this.Controls.SetChildIndex(this.rbAbsolute, 0);
            this.Controls.SetChildIndex(this.Description, 0);
            this.Controls.SetChildIndex(this.rbRelative, 0);
            this.Controls.SetChildIndex(this.rbMultiple, 0);
            this.Controls.SetChildIndex(this.rbCategory, 0);
            this.Controls.SetChildIndex(this.rbLocation, 0);
            this.Controls.SetChildIndex(this.lblDescription, 0);
            this.Controls.SetChildIndex(this.pictureBox1, 0);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
	}
}
