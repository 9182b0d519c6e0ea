/*
 * Wizard step that offers two display types for location-based shading through two radio buttons,
 * with rbDefault preselected. On validation it stores the matching end point in the shading
 * handler and routes the wizard: the lines option leads to ChooseLocationLayer, the other option
 * to ChooseLocationLayer2. ChooseShading's PreviousStep is set to that same step, so Back returns
 * along the chosen path. ShadingHandler must be assigned before validation.
 */
using System;
using System.ComponentModel;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Wizard;

namespace SymeLor.GeoMarketing.Gui.Wizards.ShadingWizard
{
	internal class ChooseLocationConstraints: BaseInteriorStep
	{
		#region members
		
        //attributes
        private ShadingHandler _ShadingHandler;

        // controls
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.RadioButton rbLines;
        private System.Windows.Forms.RadioButton rbDefault;
        #endregion

		#region properties
        public ShadingHandler ShadingHandler
        {
            get { return _ShadingHandler; }
            set { _ShadingHandler = value; }
        }
        #endregion

        #region constructor

        public ChooseLocationConstraints()
		{
			// Dieser Aufruf ist für den Windows Form-Designer erforderlich.
			InitializeComponent();
			InitStrings();
		}

        /// <summary>
        /// Overrides the designer's fixed title and description with string-table entries.
        /// </summary>
        private void InitStrings()
        {
            StepTitle = GuiManager.StringTable.Get("ChooseLocationConstraintsStepTitle");
            StepDescription = GuiManager.StringTable.Get("ChooseLocationConstraintsStepDescription");
        }
        #endregion
        
        #region wizard stuff

        /// <summary>
        /// Only rbLines is tested, so any state other than rbLines being checked counts as the
        /// default choice.
        /// </summary>
        private void ChooseLocationConstraints_ValidateStep(object sender, CancelEventArgs e)
        {
            try
            {
                if (this.rbLines.Checked)
                {
                    _ShadingHandler.EndPoint = ShadingWizardEndPoints.LocationLine;
                    NextStep = "ChooseLocationLayer";
                    this.Wizard.GetStep("ChooseShading").PreviousStep = "ChooseLocationLayer";
                }
                else
                {
                    _ShadingHandler.EndPoint = ShadingWizardEndPoints.LocationDefault;
                    NextStep = "ChooseLocationLayer2";
                    this.Wizard.GetStep("ChooseShading").PreviousStep = "ChooseLocationLayer2";
                }
            }
            catch (Exception ex)
            {
                // If setting the end point or looking up ChooseShading throws, the step is
                // cancelled and the wizard stays here.
                e.Cancel = true;
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }
        #endregion

        #region designer

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChooseLocationConstraints));
            this.rbLines = new System.Windows.Forms.RadioButton();
            this.rbDefault = new System.Windows.Forms.RadioButton();
            this.SuspendLayout();
            // 
            // Description
            // 
            resources.ApplyResources(this.Description, "Description");
            // 
            // rbLines
            // 
            resources.ApplyResources(this.rbLines, "rbLines");
            this.rbLines.Name = "rbLines";
            this.rbLines.UseVisualStyleBackColor = true;
            // 
            // rbDefault
            // 
            this.rbDefault.Checked = true;
            resources.ApplyResources(this.rbDefault, "rbDefault");
            this.rbDefault.Name = "rbDefault";
            this.rbDefault.TabStop = true;
            this.rbDefault.UseVisualStyleBackColor = true;
            // 
            // ChooseLocationConstraints
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.rbDefault);
            this.Controls.Add(this.rbLines);
            this.Name = "ChooseLocationConstraints";
            this.StepDescription = "Beim Verwenden von Standorten für die Darstellung auf der Landkarte haben Sie die Auswahl zwischen zwei unterschiedlichen Darstellungstypen.";
            this.StepTitle = "Wie soll die fertige Landkarte aussehen?";
            this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.ChooseLocationConstraints_ValidateStep);
            this.Controls.SetChildIndex(this.Description, 0);
            this.Controls.SetChildIndex(this.rbLines, 0);
            this.Controls.SetChildIndex(this.rbDefault, 0);
            this.ResumeLayout(false);
        }

        #endregion
	}
}
