/*
 * Modal dialog that lets the user pick a customer layer and, optionally, a second layer from the
 * map's District layers, each with one of its columns, plus an infrastructure option. The
 * constructor sets that option and the help topic, then runs InitStrings and InitControls.
 * Selecting the first customer layer runs cbCustomerLayer_SelectedIndexChanged, which fills the
 * customer columns and the second layer list; selecting in that list runs
 * cbSubsidiaries_SelectedIndexChanged to fill its columns. The combo boxes and lists hold MapLayer
 * and Column objects, which the properties in the partial class cast back from SelectedItem.
 */
using System;
using SymeLor.GeoMarketing.Shared;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.DistrictApi 
{
	internal partial class frmGenerateWithLocations : DefaultModalFormBase 
	{

		#region Members

		/// <summary>
		/// Map whose layers fill both combo boxes; it is assigned before InitControls reads it.
		/// </summary>
		private Map _CurrentMap;

		#endregion

		#region Constructor

		/// <summary>
		/// hasGraph both checks and enables the infrastructure box; with false it stays unchecked
		/// and disabled, so UseInfrastructure returns false.
		/// </summary>
		public frmGenerateWithLocations(Map map,bool hasGraph)
		{
			InitializeComponent();
			
			this.ckbUseInfrastructure.Checked = hasGraph;
            this.ckbUseInfrastructure.Enabled = hasGraph;

			//Infos für das Hilfesystem
			this._CurrentMap = map;
			base.HelpTopic = "GenerateWithLocationsDialog.htm";

			this.InitStrings();
			// Must follow the _CurrentMap assignment, since it walks that map's layers and
			// triggers the selection handlers.
			this.InitControls();
		}
		#endregion

		#region Private methods

		/// <summary>
		/// Initialisiert die Zeichenketten.
		/// </summary>
		private void InitStrings()
		{
			this.btnOK.Text = DistrictManager.StringTable.Get("ButtonText_OK", new object[0]);
			this.btnCancel.Text = DistrictManager.StringTable.Get("ButtonText_Cancel", new object[0]);
		}

		/// <summary>
		/// Initialisiert die Steuerelemente.
		/// </summary>
		private void InitControls()
		{
			// Lists point layers from the last map layer down. The MapLayer objects themselves
			// are stored, so CustomerLayer can cast SelectedItem back.
			for (int i=_CurrentMap.MapLayers.Count-1;i>=0;i--)
			{
				// The type test admits only District layers, listed from the last map layer to the
				// first.
				if (_CurrentMap.MapLayers[i].Layer.Type==LayerType.District)
				{
					cbCustomerLayer.Items.Add(_CurrentMap.MapLayers[i]);
				}
			}
			// Selecting index 0 fills the customer columns and the branch layer list through
			// cbCustomerLayer_SelectedIndexChanged. With no point layer, CustomerLayer stays
			// null.
			if (cbCustomerLayer.Items.Count>0)
			{
				cbCustomerLayer.SelectedIndex = 0;
			}
		}
		#endregion

        #region Steuerelementereignisse
        private void cbCustomerLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                toolTip1.SetToolTip(cbCustomerLayer, cbCustomerLayer.Text);
                // A cleared selection only updates the tooltip and leaves the column lists as they
                // were.
                if (cbCustomerLayer.SelectedItem == null)
                {
                    return;
                }

                SymeLor.GeoMarketing.Api.Layer itemLayer = ((SymeLor.GeoMarketing.Api.MapLayer)cbCustomerLayer.SelectedItem).Layer;
                // Column objects are stored so CustomerColumn can cast SelectedItem back; the
                // first column is preselected.
                lbCustomerColumns.Items.Clear();
                for (int i = 0; i < itemLayer.Columns.Count; i++)
                {
                    lbCustomerColumns.Items.Add(itemLayer.Columns[i]);
                }
                if (lbCustomerColumns.Items.Count > 0)
                {
                    lbCustomerColumns.SelectedIndex = 0;
                }

                #region Tochterlayer gespeichert?
                // nach Subsidiaries Layer suchen
                MapLayer tempMapLayer = null;
                // The current second-layer choice is remembered before the list is cleared, so it
                // can be restored if it is still offered.
                if (cbSubsidiaries.SelectedItem != null)
                {
                    tempMapLayer = ((SymeLor.GeoMarketing.Api.MapLayer)cbSubsidiaries.SelectedItem);
                }
                cbSubsidiaries.Items.Clear();
                for (int i = _CurrentMap.MapLayers.Count - 1; i >= 0; i--)
                {
                    if (_CurrentMap.MapLayers[i].Layer.Type == LayerType.District)
                    {
                        // The chosen customer layer is left out by layer key, so the same layer
                        // cannot be picked twice.
                        if (((SymeLor.GeoMarketing.Api.MapLayer)cbCustomerLayer.SelectedItem).Layer.Key != _CurrentMap.MapLayers[i].Layer.Key)
                        {
                            cbSubsidiaries.Items.Add(_CurrentMap.MapLayers[i]);
                        }
                    }
                }
                // Tochterlayer wieder zuweisen
                if (cbSubsidiaries.Items.Count > 0)
                {
                    // Example: with customer layer A and second layer B, choosing customer layer C
                    // keeps B; choosing B as customer layer drops B from the list, so index 0 is
                    // selected instead.
                    if (tempMapLayer != null && cbSubsidiaries.Items.Contains(tempMapLayer))
                    {
                        cbSubsidiaries.SelectedItem = tempMapLayer;
                    }
                    else
                    {
                        cbSubsidiaries.SelectedIndex = 0;
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Unchecking only disables the controls and keeps their selections; SubsidiariesLayer then
        /// returns null.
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
            catch(Exception ex)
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

                SymeLor.GeoMarketing.Api.Layer itemLayer = ((SymeLor.GeoMarketing.Api.MapLayer)cbSubsidiaries.SelectedItem).Layer;
                // Fills the column list of the chosen second layer with Column objects and
                // preselects the first.
                lbSubsidiaries.Items.Clear();
                for (int i = 0; i < itemLayer.Columns.Count; i++)
                {
                    lbSubsidiaries.Items.Add(itemLayer.Columns[i]);
                }
                if (lbSubsidiaries.Items.Count > 0)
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
        /// The item under the pointer becomes the list box tooltip, with out-of-range indexes
        /// giving an empty text, and SetToolTip runs only when the text changes.
        /// </summary>
        private void OnAnyListBoxMouseMove(object sender, MouseEventArgs e)
        {
            int index;
            string tooltip = "";

            if (sender is ListBox)
            {
                index = ((ListBox)sender).IndexFromPoint(e.Location);
                if (index >= 0 && index < ((ListBox)sender).Items.Count)
                {
                    tooltip = ((ListBox)sender).Items[index].ToString();
                }
            }
            else if (sender is CheckedListBox)
            {
                index = ((CheckedListBox)sender).IndexFromPoint(e.Location);
                if (index >= 0 && index < ((CheckedListBox)sender).Items.Count)
                {
                    tooltip = ((CheckedListBox)sender).Items[index].ToString();
                }
            }

            if (toolTip1.GetToolTip((Control)sender) != tooltip)
            {
                toolTip1.SetToolTip((Control)sender, tooltip);
            }
        }

        /// <summary>
        /// Clears the tooltip when the pointer leaves the list.
        /// </summary>
        private void OnAnyListboxMouseLeave(object sender, EventArgs e)
        {
            if (toolTip1.GetToolTip((Control)sender) != "")
            {
                toolTip1.SetToolTip((Control)sender, "");
            }
        }

        #endregion
	}
}
