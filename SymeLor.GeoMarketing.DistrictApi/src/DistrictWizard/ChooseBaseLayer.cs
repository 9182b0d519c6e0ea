/*
 * Lets the user choose the base layer from the handler's base layers and whether to use its
 * distance graph, and writes both into the DistrictHandler. Each showing refills the list,
 * reselects the handler's current layer if it is still offered or else the first, and disables
 * Next when the list is empty. Picking a layer enables and checks the graph option only when
 * HasGraph is true for it. Validation refuses to leave without a selection.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Gui.Wizard;

namespace SymeLor.GeoMarketing.DistrictApi.DistrictWizard
{
    /// <summary>
    /// First step of the district wizard: the base layer whose objects are assigned to the new
    /// territories, and whether its infrastructure data (distance graph) is used.
    /// </summary>
    internal class ChooseBaseLayer : BaseInteriorStep
    {
        private DistrictHandler _DistrictHandler;
        private ComboBox cbBaseLayer = new ComboBox();
        private CheckBox ckbUseGraph = new CheckBox();

        public ChooseBaseLayer(DistrictHandler districtHandler)
        {
            _DistrictHandler = districtHandler;
            StepTitle = DistrictManager.StringTable.Get("ChooseBaseLayerStepTitle");
            StepDescription = DistrictManager.StringTable.Get("ChooseBaseLayerStepDescription");
            // DropDownList stops typed text, so SelectedItem is either null or one of the listed
            // Layer objects, which the casts rely on.
            cbBaseLayer.DropDownStyle = ComboBoxStyle.DropDownList;
            cbBaseLayer.SetBounds(20, 60, 300, 21);
            ckbUseGraph.Text = DistrictManager.StringTable.Get("DistrictWizardUseInfrastructure");
            ckbUseGraph.SetBounds(20, 95, 300, 20);
            // Attached before any showing, so setting the selection in ShowStep already updates
            // the graph checkbox for the preselected layer.
            cbBaseLayer.SelectedIndexChanged += new EventHandler(cbBaseLayer_SelectedIndexChanged);
            Controls.AddRange(new Control[] { cbBaseLayer, ckbUseGraph });
            ShowStep += new ShowStepEventHandler(ChooseBaseLayer_ShowStep);
            ValidateStep += new CancelEventHandler(ChooseBaseLayer_ValidateStep);
        }

        private void ChooseBaseLayer_ShowStep(object sender, ShowStepEventArgs e)
        {
            try
            {
                // Clearing first prevents duplicate entries when the step is shown again, such as
                // after going back.
                cbBaseLayer.Items.Clear();
                cbBaseLayer.Items.AddRange(_DistrictHandler.GetBaseLayers().ToArray());
                // The handler's layer is reselected only if Contains finds it in the fresh list;
                // otherwise the first layer is taken.
                if (_DistrictHandler.BaseLayer != null && cbBaseLayer.Items.Contains(_DistrictHandler.BaseLayer))
                    cbBaseLayer.SelectedItem = _DistrictHandler.BaseLayer;
                else if (cbBaseLayer.Items.Count > 0)
                    cbBaseLayer.SelectedIndex = 0;
                Wizard.NextEnabled = cbBaseLayer.Items.Count > 0;
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Infrastructure data can only be used when the layer has a distance graph.
        /// </summary>
        private void cbBaseLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                bool hasGraph = cbBaseLayer.SelectedItem != null && _DistrictHandler.HasGraph((Layer)cbBaseLayer.SelectedItem);
                ckbUseGraph.Enabled = hasGraph;
                // Each layer change resets the box to checked when a graph exists, dropping an
                // earlier unchecking.
                ckbUseGraph.Checked = hasGraph;
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        private void ChooseBaseLayer_ValidateStep(object sender, CancelEventArgs e)
        {
            if (cbBaseLayer.SelectedItem == null)
            {
                e.Cancel = true;
                return;
            }
            _DistrictHandler.BaseLayer = (Layer)cbBaseLayer.SelectedItem;
            // Enabled is tested too, so a layer without a graph never records UseGraph as true.
            _DistrictHandler.UseGraph = ckbUseGraph.Enabled && ckbUseGraph.Checked;
        }
    }
}
