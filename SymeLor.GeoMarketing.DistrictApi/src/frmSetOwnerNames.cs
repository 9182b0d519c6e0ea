/*
 * Modal dialog where the user checks point layers and, for each one, picks a column whose key is
 * returned to the caller, along with an editable region pattern. _ColumnKeys holds one key per
 * list entry, in the same order as clbPointLayers, and is seeded with each layer's IdColumn key.
 * Selecting an entry loads that layer's columns into cbColumn and reselects its stored key;
 * changing cbColumn writes the new key back into that slot. The cbAll box and the ItemCheck
 * handler keep each other in step, with _Checking preventing feedback during bulk checking. After
 * OK the caller reads PointLayers, ColumnKeys and RegionPattern; OK is refused while no layer is
 * checked.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.DistrictApi
{
    internal partial class frmSetOwnerNames : SymeLor.GeoMarketing.Shared.DefaultModalFormBase
    {
        private Layer _TargetLayer;
        /// <summary>
        /// Indexed like clbPointLayers.Items, which is the sorted order, not like the constructor's
        /// pointLayers list.
        /// </summary>
        private string[] _ColumnKeys;
        /// <summary>
        /// True while cbAll checks or unchecks every item, so clbPointLayers_ItemCheck skips
        /// recomputing cbAll's state in the middle of the loop.
        /// </summary>
        private bool _Checking = false;

        public Layer TargetLayer
        {
            get { return _TargetLayer; }
        }

        /// <summary>
        /// Returns the checked layers in list order; the array is empty when nothing is checked.
        /// </summary>
        public Layer[] PointLayers
        {
            get
            {
                Layer[] result = new Layer[clbPointLayers.CheckedItems.Count];
                for (int i = 0; i < clbPointLayers.CheckedItems.Count; i++)
                {
                    result[i] = (Layer)clbPointLayers.CheckedItems[i];
                }
                return result;
            }
        }

        public string[] ColumnKeys
        {
            get
            {
                // CheckedIndices lines up with CheckedItems, so result[i] is the key chosen for
                // PointLayers[i]. For example, with entries 0 and 2 checked, the result holds
                // _ColumnKeys[0] and _ColumnKeys[2].
                string[] result = new string[clbPointLayers.CheckedItems.Count];
                for (int i = 0; i < clbPointLayers.CheckedItems.Count; i++)
                {
                    result[i] = _ColumnKeys[clbPointLayers.CheckedIndices[i]];
                }
                return result;
            }
        }

        public string RegionPattern
        {
            get { return tbPattern.Text; }
            set { tbPattern.Text = value; }
        }

        public frmSetOwnerNames(Layer target, List<Layer> pointLayers)
        {
            InitializeComponent();
            _TargetLayer = target;
            // The pattern box starts with the localized default; callers can replace it through
            // RegionPattern.
            tbPattern.Text = DistrictManager.StringTable.Get("RegionNamePattern");

            // Layers are sorted ascending by ObjectCount, with the layer array reordered together
            // with the counts. For counts 30, 5 and 12, the list shows the layers in the order 5,
            // 12, 30. The list and _ColumnKeys are both filled from this sorted array, so their
            // indices match.
            Layer[] sortedLayers = pointLayers.ToArray();
            int[] objectCounts = new int[sortedLayers.Length];
            for (int i = 0; i < sortedLayers.Length; i++)
            {
                objectCounts[i] = sortedLayers[i].ObjectCount;
            }
            Array.Sort<int, Layer>(objectCounts, sortedLayers);

            clbPointLayers.Items.AddRange(sortedLayers);
            _ColumnKeys = new string[pointLayers.Count];

            for (int i = 0; i < pointLayers.Count; i++)
            {
                _ColumnKeys[i] = sortedLayers[i].IdColumn.Key;
            }

            // Selecting the first entry raises SelectedIndexChanged, which loads that layer's
            // columns into cbColumn.
            if (clbPointLayers.Items.Count > 0)
            {
                clbPointLayers.SelectedIndex = 0;
            }
            this.HelpTopic = "SetOwnerNamesDialog.htm";
        }

        private void clbPointLayers_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // cbColumn is refilled from the selected layer, and the column whose key equals
                // the stored key is selected. That selection raises cbColumn_SelectedIndexChanged,
                // which writes the same key back. If no key matches, nothing is selected and the
                // stored key is kept.
                if (clbPointLayers.SelectedItem != null)
                {
                    cbColumn.Items.Clear();
                    Layer temp = (Layer)clbPointLayers.SelectedItem;
                    for (int i = 0; i < temp.Columns.Count; i++)
                    {
                        cbColumn.Items.Add(temp.Columns[i]);
                    }
                    if (cbColumn.Items.Count > 0)
                    {
                        for (int i = 0; i < cbColumn.Items.Count; i++)
                        {
                            if (((Column)cbColumn.Items[i]).Key == _ColumnKeys[clbPointLayers.SelectedIndex])
                            {
                                cbColumn.SelectedIndex = i;
                                break;
                            }
                        }

                    }
                }
                // cbAll mirrors the checked count: no checked layers gives Unchecked, all checked
                // gives Checked, and anything in between gives Indeterminate.
                if (clbPointLayers.CheckedItems.Count == 0)
                {
                    cbAll.CheckState = CheckState.Unchecked;
                }
                else if (clbPointLayers.CheckedItems.Count == clbPointLayers.Items.Count)
                {
                    cbAll.CheckState = CheckState.Checked;
                }
                else
                {
                    cbAll.CheckState = CheckState.Indeterminate;
                }
            }
            catch (Exception ex)
            {
                SymeLor.GeoMarketing.Gui.GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        private void cbAll_CheckedChanged(object sender, EventArgs e)
        {
            _Checking = true;
            // Indeterminate is only set by code from the check count, so it is skipped here and
            // changes no items.
            if (cbAll.CheckState == CheckState.Checked || cbAll.CheckState == CheckState.Unchecked)
            {
                clbPointLayers.SuspendLayout();
                for (int i = 0; i < clbPointLayers.Items.Count; i++)
                {
                    clbPointLayers.SetItemChecked(i, cbAll.CheckState == CheckState.Checked);
                }
                clbPointLayers.ResumeLayout();
            }
            _Checking = false;
        }

        private void cbColumn_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Stores the chosen column's key in the slot of the currently selected layer;
                // ColumnKeys returns it if that layer is checked.
                _ColumnKeys[clbPointLayers.SelectedIndex] = ((Column)cbColumn.SelectedItem).Key;
                toolTip1.SetToolTip(cbColumn, cbColumn.Text);
            }
            catch (Exception ex)
            {
                SymeLor.GeoMarketing.Gui.GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        private void frmSetOwnerNames_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // OK without a checked layer is refused here, where the OK button's DialogResult
                // closes the form (Mono closes it before the button's Click runs).
                if (DialogResult == DialogResult.OK && clbPointLayers.CheckedItems.Count == 0)
                {
                    e.Cancel = true;
                    Messages.ShowInformation(DistrictManager.StringTable.Get("SetOwnerNamesChooseMinOneLayer"));
                }
            }
            catch (Exception ex)
            {
                SymeLor.GeoMarketing.Gui.GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        private void OnAnyListBoxMouseMove(object sender, MouseEventArgs e)
        {
            // Uses the text of the item under the pointer as the tooltip. IndexFromPoint gives a
            // negative index over empty space, which leaves an empty tip.
            string le_tip = "";
            if (sender is ListBox)
            {
                int le_i = ((ListBox)sender).IndexFromPoint(e.Location);
                if (le_i >= 0 && le_i < ((ListBox)sender).Items.Count)
                {
                    le_tip = ((ListBox)sender).Items[le_i].ToString();
                }
            }
            else if (sender is CheckedListBox)
            {
                int le_i = ((CheckedListBox)sender).IndexFromPoint(e.Location);
                if (le_i >= 0 && le_i < ((CheckedListBox)sender).Items.Count)
                {
                    le_tip = ((CheckedListBox)sender).Items[le_i].ToString();
                }
            }
            // The tip is set only when it differs, so moving within one item leaves the shown
            // tooltip alone.
            if (toolTip1.GetToolTip((Control)sender) != le_tip)
            {
                toolTip1.SetToolTip((Control)sender, le_tip);
            }
        }

        private void OnAnyListboxMouseLeave(object sender, EventArgs e)
        {
            // Clearing on leave keeps the last hovered item's text from staying attached to the
            // list.
            if (toolTip1.GetToolTip((Control)sender) != "")
            {
                toolTip1.SetToolTip((Control)sender, "");
            }
        }

        private void tbPattern_TextChanged(object sender, EventArgs e)
        {
            toolTip1.SetToolTip(tbPattern, tbPattern.Text);
        }

        private void clbPointLayers_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // During cbAll's bulk update, cbAll already holds the intended state.
            if (_Checking)
            {
                return;
            }

            // ItemCheck fires before the change is applied, so CheckedItems still has the old
            // count and is adjusted by one. With 4 items and 3 checked, checking the last one
            // gives 4 and cbAll becomes Checked; unchecking one of the 3 gives 2 and cbAll becomes
            // Indeterminate.
            int checkedItems = this.clbPointLayers.CheckedItems.Count;

            if (e.CurrentValue == CheckState.Checked && e.NewValue == CheckState.Unchecked)
            {
                checkedItems--;
            }
            else
            {
                checkedItems++;
            }
            if (checkedItems == 0)
            {
                cbAll.CheckState = CheckState.Unchecked;
            }
            else if (checkedItems == clbPointLayers.Items.Count)
            {
                cbAll.CheckState = CheckState.Checked;
            }
            else
            {
                cbAll.CheckState = CheckState.Indeterminate;
            }

        }
    }
}
