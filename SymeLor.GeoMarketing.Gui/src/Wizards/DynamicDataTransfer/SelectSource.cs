/*
 * A wizard step where the user picks a source layer and a target layer from the project's
 * non-point layers, and each pick is written into the shared TransferHandler. Initialize must
 * supply that handler before the step is shown, because every event handler uses it. On each
 * ShowStep the handler's matching is reset, the target combo is filled, then the source combo.
 * Choosing a source refills the target combo so the source is left out of it. Validation blocks
 * moving on until both combos hold a selection.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using SymeLor.GeoMarketing.Shared;
using Infragistics.Win.UltraWinGrid;
using System.Data.OleDb;
using SymeLor.GeoMarketing.Gui.DynamicWizard;

namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicDataTransfer
{
    internal class SelectSource : SymeLor.GeoMarketing.Gui.DynamicWizard.BaseExteriorStep
    {
        private TransferHandler _TransferHandler;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ComboBox cbSourceLayer;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cbTargetLayer;
        private System.Windows.Forms.Label label2;
        
        public SelectSource()
            : base()
        {
            this.InitializeComponent();

            // This runs after InitializeComponent, so the string-table values replace the title
            // and description set in the designer.
            this.InitializeStrings();
        }

        private void InitializeStrings()
        {
            this.StepTitle = GuiManager.StringTable.Get("DynamicDataTransfer_SelectSource_Title");
            this.StepDescription = GuiManager.StringTable.Get("DynamicDataTransfer_SelectSource_Description");
        }

        internal void Initialize(TransferHandler transferHandler)
        {
            this._TransferHandler = transferHandler;
        }

        /// <summary>
        /// A null selection leaves the handler's SourceLayer unchanged, but the target list is
        /// still rebuilt.
        /// </summary>
        private void cbSourceLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.cbSourceLayer.SelectedItem != null)
                this._TransferHandler.SourceLayer = (SymeLor.GeoMarketing.Api.Layer)this.cbSourceLayer.SelectedItem;

            this.FillTargetCombo();
        }

        /// <summary>
        /// Items.Clear in FillTargetCombo clears the selection and fires this with null. That keeps
        /// the handler's previous TargetLayer, so FillTargetCombo can select it again.
        /// </summary>
        private void cbTargetLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.cbTargetLayer.SelectedItem != null)
                this._TransferHandler.TargetLayer = (SymeLor.GeoMarketing.Api.Layer)this.cbTargetLayer.SelectedItem;
        }

        /// <summary>
        /// On the first show the source combo is empty, so the target list holds every non-point
        /// layer. When FillSourceCombo then selects a source, the SelectedIndexChanged event
        /// refills the target list without that source.
        /// </summary>
        private void SelectSource_ShowStep(object sender, ShowStepEventArgs e)
        {
            this._TransferHandler.ResetMatching();
            this.FillTargetCombo();
            this.FillSourceCombo();

            this.NextStep = ((DynamicDataTransferWizard)this.Wizard).GetNextStep(this); 
        }

        /// <summary>
        /// Example: the project has layers P (points), B and C, and B is the source. The items are
        /// [C]. If no preferred layer is among them, the fallback selects C.
        /// </summary>
        private void FillTargetCombo()
        {
            this.cbTargetLayer.Items.Clear();

            foreach (Layer l in GuiComponentAccessor.Instance.RegioApplication.Project.Layers)
            {
                if (l.Type == LayerType.Points)
                    continue;

                if (this.cbSourceLayer.SelectedItem != null && 
                    (Layer)this.cbSourceLayer.SelectedItem == l)
                    continue;

                if (this.cbSourceLayer.SelectedItem != null && 
                    (Layer)this.cbSourceLayer.SelectedItem == l)
                    continue;

                this.cbTargetLayer.Items.Add(l);
            }

            // Preference order is the handler's existing target, then the activated work layer,
            // then the activated layer table.
            if (this._TransferHandler.TargetLayer != null
                && this.cbTargetLayer.Items.Contains(this._TransferHandler.TargetLayer))
                this.cbTargetLayer.SelectedItem = this._TransferHandler.TargetLayer;
            else if (GuiComponentAccessor.Instance.ActivatedWorkLayer != null
                && this.cbTargetLayer.Items.Contains(GuiComponentAccessor.Instance.ActivatedWorkLayer))
                this.cbTargetLayer.SelectedItem = GuiComponentAccessor.Instance.ActivatedWorkLayer;
            else if (GuiComponentAccessor.Instance.ActivatedLayerTable != null
                && this.cbTargetLayer.Items.Contains(GuiComponentAccessor.Instance.ActivatedLayerTable))
                this.cbTargetLayer.SelectedItem = GuiComponentAccessor.Instance.ActivatedLayerTable;

            // The combo is Sorted, so index 0 is the first layer in text order.
            if (this.cbTargetLayer.SelectedIndex < 0 && this.cbTargetLayer.Items.Count > 0)
                this.cbTargetLayer.SelectedIndex = 0;
        }

        private void FillSourceCombo()
        {
            // The list is built only while it is empty. Later shows keep the items and only
            // restore the selection.
            if (this.cbSourceLayer.Items.Count == 0)
            {
                this.cbSourceLayer.Items.Clear();

                foreach (Layer l in GuiComponentAccessor.Instance.RegioApplication.Project.Layers)
                {
                    if (l.Type == LayerType.Points)
                        continue;

                    this.cbSourceLayer.Items.Add(l);
                }
            }

            if (this._TransferHandler.SourceLayer != null
                && this.cbSourceLayer.Items.Contains(this._TransferHandler.SourceLayer))
                this.cbSourceLayer.SelectedItem = this._TransferHandler.SourceLayer;

            // This avoids defaulting to the selected target. If the only item is the target,
            // nothing is selected and validation cancels.
            if (this.cbSourceLayer.SelectedIndex < 0 && this.cbSourceLayer.Items.Count > 0)
            {
                if (this.cbSourceLayer.Items[0] != this.cbTargetLayer.SelectedItem)
                    this.cbSourceLayer.SelectedIndex = 0;
                else if (this.cbSourceLayer.Items.Count > 1)
                    this.cbSourceLayer.SelectedIndex = 1;
            }
        }

        /// <summary>
        /// The step is cancelled and focus moves to the first combo without a selection. On success
        /// NextStep is recomputed from the current choices.
        /// </summary>
        private void SelectSource_ValidateStep(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.cbSourceLayer.SelectedItem == null)
            {
                e.Cancel = true;
                this.cbSourceLayer.Focus();
                return;
            }
            if (this.cbTargetLayer.SelectedItem == null)
            {
                e.Cancel = true;
                this.cbTargetLayer.Focus();
                return;
            }
            this.NextStep = ((DynamicDataTransferWizard)this.Wizard).GetNextStep(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectSource));
            this.cbSourceLayer = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cbTargetLayer = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // cbSourceLayer
            // 
            resources.ApplyResources(this.cbSourceLayer, "cbSourceLayer");
            this.cbSourceLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbSourceLayer.Name = "cbSourceLayer";
            this.cbSourceLayer.Sorted = true;
            this.cbSourceLayer.SelectedIndexChanged += new System.EventHandler(this.cbSourceLayer_SelectedIndexChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // cbTargetLayer
            // 
            resources.ApplyResources(this.cbTargetLayer, "cbTargetLayer");
            this.cbTargetLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbTargetLayer.Name = "cbTargetLayer";
            this.cbTargetLayer.Sorted = true;
            this.cbTargetLayer.SelectedIndexChanged += new System.EventHandler(this.cbTargetLayer_SelectedIndexChanged);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // SelectSource
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.cbTargetLayer);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cbSourceLayer);
            this.Controls.Add(this.label1);
            this.Name = "SelectSource";
            this.StepDescription = "Übertragen Sie Daten von einem Layer auf den anderen. Wählen Sie hierzu zuerst den Layer, der die Daten enthält.";
            this.StepTitle = "Willkommen im Datentransfer-Assistenten!";
            this.ShowStep += new SymeLor.GeoMarketing.Gui.DynamicWizard.ShowStepEventHandler(this.SelectSource_ShowStep);
            this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.SelectSource_ValidateStep);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
