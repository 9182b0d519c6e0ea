/*
 * A wizard step where the user picks a point layer of locations, an optional numeric weight column
 * of that layer, and either object count or a numeric base-layer column to optimize by. When the
 * step is shown, the lists are filled from the DistrictHandler and earlier choices are
 * preselected. Changing the location layer refills the weight list. On validation the choices are
 * written back to the handler, and a string entry in a list is stored as null. Each list shows its
 * selected text as a tooltip.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Gui.Wizard;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;

namespace SymeLor.GeoMarketing.DistrictApi.DistrictWizard
{
    internal partial class ChooseGenerateWithLocationsOptions : BaseInteriorStep
    {
        /// <summary>
        /// The same handler is passed to every step of the wizard. This step reads it when shown
        /// and writes the user's choices to it on validation.
        /// </summary>
        DistrictHandler _DistrictHandler;

        public ChooseGenerateWithLocationsOptions(DistrictHandler districtHandler)
        {
            _DistrictHandler = districtHandler;
            InitializeComponent();
            InitStrings();
        }

        /// <summary>
        /// The step title and description come from the localized string table, not from the
        /// designer resources.
        /// </summary>
        private void InitStrings()
        {
            StepTitle = DistrictManager.StringTable.Get("ChooseGenerateWithLocationsOptionsStepTitle");
            StepDescription = DistrictManager.StringTable.Get("ChooseGenerateWithLocationsOptionsStepDescription");
        }

        private void ChooseGenerateWithLocationsOptions_ShowStep(object sender, Gui.Wizard.ShowStepEventArgs e)
        {
            try
            {
                // All three lists are rebuilt every time the step is shown, so no entries are
                // duplicated and the lists match the handler's current state.
                cbLocationLayer.Items.Clear();
                cbWeight.Items.Clear();
                comboBox1.Items.Clear();

                // The object-count entry is a plain string placed at index 0. ValidateStep treats
                // any string selection as "no column" and stores null.
                comboBox1.Items.Add(DistrictManager.StringTable.Get("DistrictWizardGenerateWithObjectCount"));

                cbLocationLayer.Items.AddRange(_DistrictHandler.GetPointLayers().ToArray());

                // An earlier layer is restored only if it is still offered. Otherwise the first
                // layer is selected, or nothing is selected when there are no point layers.
                if (_DistrictHandler.LocationLayer != null && cbLocationLayer.Items.Contains(_DistrictHandler.LocationLayer))
                {
                    // Setting the selection raises cbLocationLayer_SelectedIndexChanged, which
                    // fills cbWeight. With no point layers, cbWeight therefore stays empty.
                    cbLocationLayer.SelectedItem = _DistrictHandler.LocationLayer;
                }
                else if (cbLocationLayer.Items.Count > 0)
                {
                    cbLocationLayer.SelectedIndex = 0;
                }

                comboBox1.Items.AddRange(_DistrictHandler.GetBaseLayerNumericColumns().ToArray());
                if (_DistrictHandler.OptimizeColumn != null)
                {
                    comboBox1.SelectedItem = _DistrictHandler.OptimizeColumn;
                }
                else
                {
                    // Index 0 always holds the object-count string, so with no stored column the
                    // step defaults to optimizing by object count.
                    comboBox1.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        private void ChooseGenerateWithLocationsOptions_ValidateStep(object sender, CancelEventArgs e)
        {
            try
            {
                // With no layer selected, SelectedItem is null and LocationLayer becomes null.
                _DistrictHandler.LocationLayer = (Layer)cbLocationLayer.SelectedItem;
                // The "no weight" entry is a string. Any other item is cast to Column.
                if (cbWeight.SelectedItem is string)
                {
                    _DistrictHandler.PointLayerWeightColumn = null;
                }
                else
                {
                    _DistrictHandler.PointLayerWeightColumn = (Column)cbWeight.SelectedItem;
                }

                if (comboBox1.SelectedItem is string)
                {
                    _DistrictHandler.OptimizeColumn = null;
                }
                else
                {
                    _DistrictHandler.OptimizeColumn = (Column)comboBox1.SelectedItem;
                }
            }
            catch (Exception ex)
            {
                // Cancelling keeps the wizard on this step after a failure.
                e.Cancel = true;
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        private void cbLocationLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                toolTip1.SetToolTip(cbLocationLayer, cbLocationLayer.Text);
                // The weight columns depend on the chosen layer, so the list is rebuilt on every
                // layer change and starts with the "no weight" string.
                cbWeight.Items.Clear();
                cbWeight.Items.Add(DistrictManager.StringTable.Get("NoOptimizeWeightColumn"));

                cbWeight.Items.AddRange(_DistrictHandler.GetPointLayerNumericColumns((Layer)cbLocationLayer.SelectedItem).ToArray());
                // The earlier weight column is kept if the new layer also offers it. Otherwise "no
                // weight" at index 0 is selected.
                if (_DistrictHandler.PointLayerWeightColumn != null && cbWeight.Items.Contains(_DistrictHandler.PointLayerWeightColumn))
                {
                    cbWeight.SelectedItem = _DistrictHandler.PointLayerWeightColumn;
                }
                else if (cbWeight.Items.Count > 0)
                {
                    cbWeight.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
            
        }

        private void cbWeight_SelectedIndexChanged(object sender, EventArgs e)
        {
            toolTip1.SetToolTip(cbWeight, cbWeight.Text);
        }

        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            toolTip1.SetToolTip(comboBox1, comboBox1.Text);
        }
    }
}
