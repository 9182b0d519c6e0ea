/*
 * Wizard step where the user picks a customer point layer and its match column, and can optionally
 * pick a second point layer (the subsidiaries) with its own match column; the choices go into the
 * DistrictHandler that the wizard steps share. ShowStep fills the customer combo from
 * GetPointLayers and selects an item, which fires cbCustomerLayer_SelectedIndexChanged. That
 * handler fills the column list and the subsidiary combo, and selecting a subsidiary fills that
 * layer's column list in the same way. ValidateStep writes the selections back to the handler. The
 * mouse handlers show the list item under the cursor as a tooltip.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Wizard;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.DistrictApi.DistrictWizard
{
    internal partial class ChooseGenerateWithCustomersOptions : BaseInteriorStep
    {
        DistrictHandler _DistrictHandler;

        /// <summary>
        /// The handler is stored before the designer controls and step strings are set up. Its
        /// earlier choices are used for preselection each time the step is shown.
        /// </summary>
        public ChooseGenerateWithCustomersOptions(DistrictHandler districtHandler)
        {
            _DistrictHandler = districtHandler;
            InitializeComponent();
            InitStrings();
        }

        private void InitStrings()
        {
            StepTitle = DistrictManager.StringTable.Get("ChooseGenerateWithCustomersOptionsStepTitle");
            StepDescription = DistrictManager.StringTable.Get("ChooseGenerateWithCustomersOptionsStepDescription");
        }

        /// <summary>
        /// First link of the selection chain: a new customer layer rebuilds the column list and the
        /// subsidiary combo. The subsidiary selection made here then rebuilds the subsidiary column
        /// list through cbSubsidiaries_SelectedIndexChanged.
        /// </summary>
        private void cbCustomerLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // The tooltip is updated before the null check, so it follows the combo text even
                // when nothing is selected.
                toolTip1.SetToolTip(cbCustomerLayer, cbCustomerLayer.Text);

                if (cbCustomerLayer.SelectedItem == null)
                {
                    return;
                }

                Layer customerLayer = (Layer)cbCustomerLayer.SelectedItem;

                // Clearing first keeps columns of a previously chosen layer from piling up; the
                // first column is preselected so ValidateStep has a match column whenever the
                // layer has any.
                lbCustomerColumns.Items.Clear();
                for (int i = 0; i < customerLayer.Columns.Count; ++i)
                {
                    lbCustomerColumns.Items.Add(customerLayer.Columns[i]);
                }
                if (lbCustomerColumns.Items.Count > 0)
                {
                    lbCustomerColumns.SelectedIndex = 0;
                }

                // The customer layer is left out so it cannot also be the subsidiary layer, e.g.
                // point layers [A, B, C] with customer B give subsidiaries [A, C].
                cbSubsidiaries.Items.Clear();
                List<Layer> allPointLayers = _DistrictHandler.GetPointLayers();
                for (int i = 0; i < allPointLayers.Count; ++i)
                {
                    if (customerLayer != allPointLayers[i])
                    {
                        cbSubsidiaries.Items.Add(allPointLayers[i]);
                    }
                }

                // Prefers the location layer chosen on an earlier pass if it is still offered;
                // otherwise the first entry is used, and with no entries nothing is selected.
                if (_DistrictHandler.LocationLayer != null && cbSubsidiaries.Items.Contains(_DistrictHandler.LocationLayer))
                {
                    cbSubsidiaries.SelectedItem = _DistrictHandler.LocationLayer;
                }
                else if (cbSubsidiaries.Items.Count > 0)
                {
                    cbSubsidiaries.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this,ex);
            }
        }

        /// <summary>
        /// The checkbox only switches the subsidiary controls on or off. ValidateStep reads Checked
        /// to decide whether their values are kept.
        /// </summary>
        private void ckbUseSubsidiary_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (ckbUseSubsidiary.Checked)
                {
                    lbSubsidiaries.Enabled = true;
                    cbSubsidiaries.Enabled = true;
                    lblSubsidiaries.Enabled = true;
                }
                else
                {
                    lbSubsidiaries.Enabled = false;
                    cbSubsidiaries.Enabled = false;
                    lblSubsidiaries.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        private void cbSubsidiaries_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                toolTip1.SetToolTip(cbSubsidiaries, cbSubsidiaries.Text);

                if (cbSubsidiaries.SelectedItem == null)
                {
                    return;
                }

                Layer pointLayer = (Layer)cbSubsidiaries.SelectedItem;

                lbSubsidiaries.Items.Clear();
                for (int i = 0; i < pointLayer.Columns.Count; ++i)
                {
                    lbSubsidiaries.Items.Add(pointLayer.Columns[i]);
                }

                // Reselects the earlier match column if it belongs to this layer, falling back to
                // the first column.
                if (_DistrictHandler.LocationLayerMatchColumn != null 
                    && lbSubsidiaries.Items.Contains(_DistrictHandler.LocationLayerMatchColumn))
                {
                    lbSubsidiaries.SelectedItem = _DistrictHandler.LocationLayerMatchColumn;
                }
                else if (lbSubsidiaries.Items.Count > 0)
                {
                    lbSubsidiaries.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Runs each time the step is shown, so the layer list reflects the map's current point
        /// layers.
        /// </summary>
        private void ChooseGenerateWithCustomersOptions_ShowStep(object sender, ShowStepEventArgs e)
        {
            try
            {
                cbCustomerLayer.Items.Clear();
                cbCustomerLayer.Items.AddRange(_DistrictHandler.GetPointLayers().ToArray());

                // With fewer than two point layers, no other layer is left once the customer layer
                // is excluded, so the subsidiary option is disabled.
                if (cbCustomerLayer.Items.Count > 1)
                {
                    ckbUseSubsidiary.Enabled = true;
                }
                else
                {
                    ckbUseSubsidiary.Enabled = false;
                }

				// Setting the selection here starts the selection chain that fills the other
				// controls.
				if (_DistrictHandler.CustomerLayer != null && cbCustomerLayer.Items.Contains(_DistrictHandler.CustomerLayer))
				{
					cbCustomerLayer.SelectedItem = _DistrictHandler.CustomerLayer;
				}
				else if (cbCustomerLayer.Items.Count > 0)
				{
					cbCustomerLayer.SelectedIndex = 0;
				}
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// A cast of a null SelectedItem yields null, so an empty control stores null in the
        /// handler.
        /// </summary>
        private void ChooseGenerateWithCustomersOptions_ValidateStep(object sender, CancelEventArgs e)
        {
            try
            {
                _DistrictHandler.CustomerLayer = (Layer)cbCustomerLayer.SelectedItem;
                _DistrictHandler.CustomerLayerMatchColumn = (Column)lbCustomerColumns.SelectedItem;

                if (ckbUseSubsidiary.Checked)
                {
                    _DistrictHandler.LocationLayer = (Layer)cbSubsidiaries.SelectedItem;
                    _DistrictHandler.LocationLayerMatchColumn = (Column)lbSubsidiaries.SelectedItem;
                }
                else
                {
                    // Clearing both values leaves GetSettingText and GetCustomerLocationOwnerCount
                    // working with the customer layer alone.
                    _DistrictHandler.LocationLayer = null;
                    _DistrictHandler.LocationLayerMatchColumn = null;
                }
            }
            catch (Exception ex)
            {
                // Cancelling keeps the wizard on this step after the error is reported.
                e.Cancel = true;
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        private void OnAnyListBoxMouseMove(object sender, MouseEventArgs e)
        {
            String item = "";

            if (sender is ListBox)
            {
                // IndexFromPoint gives a negative value when the point is over no item, and the
                // range check covers that case, which leaves the tip empty.
                int idx = ((ListBox)sender).IndexFromPoint(e.Location);
                if (idx >= 0 && idx < ((ListBox)sender).Items.Count)
                {
                    item = ((ListBox)sender).Items[idx].ToString();
                }
            }
            else if (sender is CheckedListBox)
            {
                int idx = ((CheckedListBox)sender).IndexFromPoint(e.Location);
                if (idx >= 0 && idx < ((CheckedListBox)sender).Items.Count)
                {
                    item = ((CheckedListBox)sender).Items[idx].ToString();
                }
            }

            // The tip is only set when the text differs, so it is not reassigned on every mouse
            // move over the same item.
            if (toolTip1.GetToolTip(((Control)sender)) != item)
            {
                toolTip1.SetToolTip(((Control)sender), item);
            }
        }

        private void OnAnyListboxMouseLeave(object sender, EventArgs e)
        {
            toolTip1.SetToolTip(((Control)sender), "");
        }

    }
}
