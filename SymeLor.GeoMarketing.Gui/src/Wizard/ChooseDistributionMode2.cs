/*
 * Lets the user choose between the fixed-share and the Huff calculation method for a HuffHandler,
 * show an explanation of the chosen method, and write the choice back to the handler when the step
 * is validated. On first show, the combo box is filled with two MethodWrapper items and the
 * handler's current method is preselected. Every selection change then swaps the text of the info
 * label. Validation compares the selection with the handler and, only if they differ, resets its
 * attraction column and stores the new method. The HuffHandler property must be assigned before
 * the step is shown, because both event handlers dereference it.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Shared.Huff;
using Infragistics.Win.UltraWinGrid;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    internal class ChooseDistributionMode2 : BaseExteriorStep
    {
        #region Methodenvariablen
        private HuffHandler _HuffHandler = null;
        #endregion

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ComboBox cbCalculationMethod;
        private System.Windows.Forms.Label lMethodInfo;
        private System.Windows.Forms.Label lMethodChoice;

        #region Konstruktor
        public ChooseDistributionMode2()
        {
            InitializeComponent();
            // Must run after InitializeComponent, which assigns a fixed StepDescription; this call
            // overwrites it with the localized text.
            InitStrings();
        }

        private void InitStrings()
        {
            StepTitle = GuiManager.StringTable.Get("Huff_ChooseDistributionMode2_StepTitle");
            StepDescription = GuiManager.StringTable.Get("Huff_ChooseDistributionMode2_StepDescription");
        }

        #endregion

        #region Methodentypen
        /// <summary>
        /// Pairs an enum value with its localized label; the combo box displays items through
        /// ToString, so the user sees Name while the code reads Method.
        /// </summary>
        internal struct MethodWrapper
        {
            public string Name;
            public CalculationMethods Method;

            public MethodWrapper(CalculationMethods method, string name)
            {
                Name = name;
                Method = method;
            }
            public override string ToString()
            {
                return Name;
            }
        }
        #endregion

        #region Properties

        public HuffHandler HuffHandler
        {
            get
            {
                return _HuffHandler;
            }
            set
            {
                _HuffHandler = value;
            }
        }

        /// <summary>
        /// Valid only after ShowStep has filled and selected an item; with no selection, unboxing
        /// the null SelectedItem throws.
        /// </summary>
        public CalculationMethods CalculationMethod
        {
            get
            {
                return ((MethodWrapper)cbCalculationMethod.SelectedItem).Method;
            }
        }

        #endregion

        #region Handler

        private void ChooseDistributionMode2_ShowStep(object sender, ShowStepEventArgs e)
        {
            // The list is filled on the first show only, so returning to this step keeps the
            // user's last choice instead of reloading the handler's value.
            if (cbCalculationMethod.Items.Count == 0)
            {
                cbCalculationMethod.Items.Clear();
                cbCalculationMethod.ResetText();
                cbCalculationMethod.SelectedIndex = -1;
                // Item order is relied on below: index 0 is FixShare and index 1 is Huff.
                cbCalculationMethod.Items.Add(new MethodWrapper(CalculationMethods.FixShare, GuiManager.StringTable.Get("Huff_FixSharePotentialMethod")));
                cbCalculationMethod.Items.Add(new MethodWrapper(CalculationMethods.Huff, GuiManager.StringTable.Get("Huff_HuffMethod")));

                // Changing SelectedIndex from -1 raises SelectedIndexChanged, which fills
                // lMethodInfo for the preselected method.
                switch (_HuffHandler.CalculationMethod)
                {
                    case CalculationMethods.FixShare:
                        cbCalculationMethod.SelectedIndex = 0;
                        break;
                    case CalculationMethods.Huff:
                        cbCalculationMethod.SelectedIndex = 1;
                        break;
                    // Any other method stored in the handler falls back to the first item,
                    // FixShare.
                    default:
                        cbCalculationMethod.SelectedIndex = 0;
                        break;
                }
            }
        }

        private void cbCalculationMethod_SelectedIndexChanged(object sender, EventArgs e)
        {
            switch (CalculationMethod)
            {
                case CalculationMethods.FixShare:
                    lMethodInfo.Text = GuiManager.StringTable.Get("Huff_FixSharedMethodInfoText");
                    break;

                case CalculationMethods.Huff:
                    lMethodInfo.Text = GuiManager.StringTable.Get("Huff_HuffMethodInfoText");
                    break;

                default:
                    lMethodInfo.Text = "";
                    break;
            }
        }

        private void ChooseDistributionMode2_ValidateStep(object sender, CancelEventArgs e)
        {
            try
            {
                // Only a real change touches the handler; the attraction column is set to -1
                // before the method is stored, so a column picked under the old method is not
                // carried over.
                if( _HuffHandler.CalculationMethod != CalculationMethod )
                {
                    HuffHandler.AttractionColumnID = -1;
                    
                    _HuffHandler.CalculationMethod = CalculationMethod;
                }
            }
            catch (Exception exc)
            {
                // Cancelling keeps the wizard on this step while the exception is reported.
                e.Cancel = true;
                GuiTools.HandleUnexpectedException( this, exc );
            }
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Besides laying out the controls, this wires the SelectedIndexChanged, ShowStep and
        /// ValidateStep handlers that drive the step.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChooseDistributionMode2));
            this.cbCalculationMethod = new System.Windows.Forms.ComboBox();
            this.lMethodInfo = new System.Windows.Forms.Label();
            this.lMethodChoice = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // Description
            // 
            resources.ApplyResources(this.Description, "Description");
            // 
            // cbCalculationMethod
            // 
            resources.ApplyResources(this.cbCalculationMethod, "cbCalculationMethod");
            this.cbCalculationMethod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbCalculationMethod.FormattingEnabled = true;
            this.cbCalculationMethod.Name = "cbCalculationMethod";
            this.cbCalculationMethod.SelectedIndexChanged += new System.EventHandler(this.cbCalculationMethod_SelectedIndexChanged);
            // 
            // lMethodInfo
            // 
            resources.ApplyResources(this.lMethodInfo, "lMethodInfo");
            this.lMethodInfo.Name = "lMethodInfo";
            // 
            // lMethodChoice
            // 
            resources.ApplyResources(this.lMethodChoice, "lMethodChoice");
            this.lMethodChoice.Name = "lMethodChoice";
            // 
            // ChooseDistributionMode2
            // 
            this.Controls.Add(this.lMethodInfo);
            this.Controls.Add(this.lMethodChoice);
            this.Controls.Add(this.cbCalculationMethod);
            this.Name = "ChooseDistributionMode2";
            this.StepDescription = "Willkommen beim Huff-Assistenten!";
            this.ShowStep += new ShowStepEventHandler(this.ChooseDistributionMode2_ShowStep);
            this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.ChooseDistributionMode2_ValidateStep);
            this.Controls.SetChildIndex(this.cbCalculationMethod, 0);
            this.Controls.SetChildIndex(this.lMethodChoice, 0);
            this.Controls.SetChildIndex(this.Description, 0);
            this.Controls.SetChildIndex(this.lMethodInfo, 0);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
