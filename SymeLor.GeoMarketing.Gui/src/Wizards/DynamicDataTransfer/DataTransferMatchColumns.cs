/*
 * Wizard step where the user picks one key column in each of two layers and how they are compared:
 * as text or as numbers, with a digit counter. Initialize must hand it a TransferHandler before
 * use. Every combo, counter or radio change goes through Handle_Changed. After a column change
 * that handler re-derives the compare option, then calls UpdateDataImporter unless
 * _SetCompareOption is true. Validation demands both columns before it asks the wizard for the
 * neighbouring steps.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using Infragistics.Win.UltraWinGrid;
using System.Data.OleDb;

namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicDataTransfer
{
    internal partial class DataTransferMatchColumns : SymeLor.GeoMarketing.Gui.DynamicWizard.BaseExteriorStep
    {
        private bool _Initialized;
        private TransferHandler _TransferHandler;
        /// <summary>
        /// While true, Handle_Changed skips UpdateDataImporter, so control changes made meanwhile
        /// trigger no update.
        /// </summary>
        private bool _SetCompareOption;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.NumericUpDown nudCutDigits;
        private System.Windows.Forms.RadioButton rbCompareAsText;
        private System.Windows.Forms.RadioButton rbCompareNumeric;
        private System.Windows.Forms.ComboBox cbTarget;
        private System.Windows.Forms.ComboBox cbSource;
        private System.Windows.Forms.Label lblGeoStart;
        private System.Windows.Forms.Label lblY;
        private System.Windows.Forms.Label label3;

        public DataTransferMatchColumns()
            : base()
        {
            // InitializeComponent runs first, so the title and description it sets are replaced by
            // the string table entries that InitializeStrings loads.
            this.InitializeComponent();

            this.InitializeStrings();
        }

        private void InitializeStrings()
        {
            this.StepTitle = GuiManager.StringTable.Get("DynamicDataTransfer_MatchColumns_Title");
            this.StepDescription = GuiManager.StringTable.Get("DynamicDataTransfer_MatchColumns_Description");
        }

        internal void Initialize(TransferHandler transferHandler)
        {
            // Only stores the handler and prepares nothing else, so it can be called again to swap
            // handlers.
            this._TransferHandler = transferHandler;
        }

        /// <summary>
        /// Both key columns must be chosen. Otherwise the step is cancelled and focus moves to the
        /// first empty combo. Previous and next steps are routed only once both are set.
        /// </summary>
        private void MatchColumns_ValidateStep(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.cbSource.SelectedItem == null)
            {
                e.Cancel = true;
                this.cbSource.Focus();
                return;
            }
            // Both combos use DropDownList style, so no typed text is possible and SelectedItem is
            // null only when no entry is chosen.
            if (this.cbTarget.SelectedItem == null)
            {
                e.Cancel = true;
                this.cbTarget.Focus();
                return;
            }
            this.PreviousStep = ((DynamicDataTransferWizard)this.Wizard).GetPreviousStep(this);
            this.NextStep = ((DynamicDataTransferWizard)this.Wizard).GetNextStep(this);  
        }

        /// <summary>
        /// Shared handler for the combos, the digit counter and both radio buttons. Switching radio
        /// buttons raises CheckedChanged on both, so only the newly checked one passes, giving one
        /// update per switch.
        /// </summary>
        private void Handle_Changed(object sender, EventArgs e)
        {
            if (sender is System.Windows.Forms.ComboBox
                || sender is System.Windows.Forms.NumericUpDown
                 || (sender is System.Windows.Forms.RadioButton && ((System.Windows.Forms.RadioButton)sender).Checked))
            {
                // Lets pending window messages, such as the repaint of the changed control, run
                // before the update.
                Application.DoEvents();
                // Only a column change re-derives the compare option, so the digit counter and the
                // radio buttons keep the user's setting.
                if (sender == this.cbSource || sender == this.cbTarget)
                {
                    this.SetCompareOption();
                }

                // No update runs while _SetCompareOption is true. A column change re-derives the
                // compare option before this check.
                if (this._SetCompareOption == false)
                {
                    this.UpdateDataImporter();
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// rbCompareAsText is checked before its CheckedChanged handler is attached, so text
        /// comparison is the default and building the controls raises no update.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DataTransferMatchColumns));
            this.label2 = new System.Windows.Forms.Label();
            this.nudCutDigits = new System.Windows.Forms.NumericUpDown();
            this.rbCompareAsText = new System.Windows.Forms.RadioButton();
            this.rbCompareNumeric = new System.Windows.Forms.RadioButton();
            this.cbTarget = new System.Windows.Forms.ComboBox();
            this.cbSource = new System.Windows.Forms.ComboBox();
            this.lblGeoStart = new System.Windows.Forms.Label();
            this.lblY = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.nudCutDigits)).BeginInit();
            this.SuspendLayout();
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // nudCutDigits
            // 
            resources.ApplyResources(this.nudCutDigits, "nudCutDigits");
            this.nudCutDigits.Name = "nudCutDigits";
            this.nudCutDigits.ValueChanged += new System.EventHandler(this.Handle_Changed);
            // 
            // rbCompareAsText
            // 
            resources.ApplyResources(this.rbCompareAsText, "rbCompareAsText");
            this.rbCompareAsText.Checked = true;
            this.rbCompareAsText.Name = "rbCompareAsText";
            this.rbCompareAsText.TabStop = true;
            this.rbCompareAsText.UseVisualStyleBackColor = true;
            this.rbCompareAsText.CheckedChanged += new System.EventHandler(this.Handle_Changed);
            // 
            // rbCompareNumeric
            // 
            resources.ApplyResources(this.rbCompareNumeric, "rbCompareNumeric");
            this.rbCompareNumeric.Name = "rbCompareNumeric";
            this.rbCompareNumeric.UseVisualStyleBackColor = true;
            this.rbCompareNumeric.CheckedChanged += new System.EventHandler(this.Handle_Changed);
            // 
            // cbTarget
            // 
            resources.ApplyResources(this.cbTarget, "cbTarget");
            this.cbTarget.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbTarget.DropDownWidth = 230;
            this.cbTarget.Name = "cbTarget";
            this.cbTarget.SelectedIndexChanged += new System.EventHandler(this.Handle_Changed);
            // 
            // cbSource
            // 
            resources.ApplyResources(this.cbSource, "cbSource");
            this.cbSource.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbSource.DropDownWidth = 230;
            this.cbSource.Name = "cbSource";
            this.cbSource.SelectedIndexChanged += new System.EventHandler(this.Handle_Changed);
            // 
            // lblGeoStart
            // 
            resources.ApplyResources(this.lblGeoStart, "lblGeoStart");
            this.lblGeoStart.Name = "lblGeoStart";
            // 
            // lblY
            // 
            resources.ApplyResources(this.lblY, "lblY");
            this.lblY.Name = "lblY";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // DataTransferMatchColumns
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.nudCutDigits);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.rbCompareAsText);
            this.Controls.Add(this.rbCompareNumeric);
            this.Controls.Add(this.cbTarget);
            this.Controls.Add(this.cbSource);
            this.Controls.Add(this.lblGeoStart);
            this.Controls.Add(this.lblY);
            this.Name = "DataTransferMatchColumns";
            this.StepDescription = "Wählen Sie die beiden Abgleichspalten in den beteiligten Layern und konfigurieren Sie die Abgleichoptionen.";
            this.StepTitle = "Wie sollen die Daten zugeordnet werden?";
            this.ShowStep += new SymeLor.GeoMarketing.Gui.DynamicWizard.ShowStepEventHandler(this.MatchColumns_ShowStep);
            this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.MatchColumns_ValidateStep);
            ((System.ComponentModel.ISupportInitialize)(this.nudCutDigits)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
