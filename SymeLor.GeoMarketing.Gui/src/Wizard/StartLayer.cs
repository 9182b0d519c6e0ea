/*
 * Wizard step in which the user picks a polygon, point or polyline layer of the current project as
 * the start layer, and chooses whether only its selected objects count. On the first ShowStep it
 * fills the sorted combo box and preselects the active layer. ValidateStep then opens the layer if
 * it is not loaded and, inside a layer transaction, scans the ids of the objects in use for empty
 * or repeated values. SelectedStartLayer and OnlySelected hand the choices to the rest of the
 * wizard.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Api;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    /// <summary>
    /// Summary description for StartLayer.
    /// </summary>
    internal class StartLayer : BaseExteriorStep
    {
        /// <summary>
        /// Set after the first ShowStep, so returning to this step neither adds the layers a second
        /// time nor overrides the user's choice.
        /// </summary>
        private bool _Initialized = false;

        public StartLayer()
        {
            // InitStrings runs after InitializeComponent, so the string table text replaces the
            // description set in the designer.
            InitializeComponent();

            InitStrings();
        }

        private void InitStrings()
        {
            StepTitle = "";
            StepDescription =
                GuiManager.StringTable.Get("DistanceTableStartLayerStepTitle");
        }

        public Layer SelectedStartLayer
        {
            // Null when the combo box is empty or nothing is selected; ValidateStep cancels in
            // that case.
            get { return (Layer)comboBox1.SelectedItem; }
        }

        public bool OnlySelected
        {
            get { return ckbOnlySelected.Checked; }
        }

        private void StartLayer_ShowStep(object sender, ShowStepEventArgs e)
        {
            try
            {
                if (!_Initialized)
                {
                    // Preselection prefers the active layer table and falls back to the layer of
                    // the active work layer; both may be null.
                    Layer ActivatedPrimaryLayerTable = GuiComponentAccessor.Instance.ActivatedLayerTable;
                    if (ActivatedPrimaryLayerTable == null && GuiComponentAccessor.Instance.ActivatedWorkLayer != null)
                    {
                        ActivatedPrimaryLayerTable = GuiComponentAccessor.Instance.ActivatedWorkLayer.Layer;
                    }

                    int count = 0;
                    int selindex = 0;
                    // Only polygon, point and polyline layers are offered; layers of any other
                    // type are skipped.
                    for (int i = 0; i < GuiComponentAccessor.Instance.RegioApplication.Project.Layers.Count; i++)
                    {
                        if (GuiComponentAccessor.Instance.RegioApplication.Project.Layers[i].Type == LayerType.PolygonLayer
                            || GuiComponentAccessor.Instance.RegioApplication.Project.Layers[i].Type == LayerType.PointLayer
                            || GuiComponentAccessor.Instance.RegioApplication.Project.Layers[i].Type == LayerType.PolylineLayer)
                        {
                            comboBox1.Items.Add(GuiComponentAccessor.Instance.RegioApplication.Project.Layers[i]);
                            if (ActivatedPrimaryLayerTable == GuiComponentAccessor.Instance.RegioApplication.Project.Layers[i])
                            {
                                // selindex counts in insertion order, which is not the displayed
                                // order because comboBox1 is sorted.
                                selindex = count;
                            }
                            count++;
                        }
                    }

                    if (comboBox1.Items.Count > 0)
                    {
                        // Because Sorted inserts each item at its sort position, IndexOf finds
                        // where the active layer really sits; if it is absent, selindex is still 0
                        // and the first item is selected.
                        int sortedIndex = ActivatedPrimaryLayerTable == null ? -1 : comboBox1.Items.IndexOf(ActivatedPrimaryLayerTable);
                        comboBox1.SelectedIndex = sortedIndex >= 0 ? sortedIndex : selindex;
                    }

                    if (comboBox1.SelectedItem != null)
                    {
                        // The check box starts checked only when the preselected layer already has
                        // a selection.
                        if (((Layer)comboBox1.SelectedItem).IsAnySelected())
                        {
                            ckbOnlySelected.Checked = true;
                        }
                        else
                        {
                            ckbOnlySelected.Checked = false;
                        }
                    }
                    _Initialized = true;
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void StartLayer_ValidateStep(object sender, CancelEventArgs e)
        {
            Layer layer = (Layer)comboBox1.SelectedItem;
            if (layer == null)
            {
                // Cancelling keeps the wizard on this step until a layer is chosen.
                e.Cancel = true;
                return;
            }

            bool reset = false;
            // Commit runs after the scan and rollback on any exception; the finally block closes
            // the layer only if this method loaded it.
            layer.StartTransaction();
            try
            {
                // A layer that is not open locally is loaded here, and reset marks it for closing
                // in the finally block.
                if (!layer.IsLocalOpen)
                {
                    layer.Project.LoadResource(layer);
                    reset = true;
                }
                System.Collections.Generic.Dictionary<string, bool> ids = new System.Collections.Generic.Dictionary<string, bool>();
                for (int i = 0; i < layer.ObjectCount; i++)
                {
                    // An object is checked when the box is clear, when the layer has no selection
                    // at all, or when the object itself is selected; for example, with the box
                    // checked and objects 2 and 5 selected, only those two ids are read.
                    if (!ckbOnlySelected.Checked || !layer.IsAnySelected() || layer.IsSelected(i))
                    {
                        string s = (string)layer.GetValue(i, layer.IdColumnIndex);
                        // The id column value is cast to string; the first empty or repeated id
                        // shows a hint naming the layer and ends the scan.
                        if (string.IsNullOrEmpty(s) || ids.ContainsKey(s))
                        {
                            GuiMessages.ShowHint(GuiManager.StringTable.Get("Msg_IdsNotUnique", layer.Name));
                            break;
                        }
                        ids.Add(s, true);
                    }
                }
                layer.CommitTransaction();
            }
            catch (Exception ex)
            {
                layer.RollbackTransaction();
                // On an exception the transaction is rolled back and the step is cancelled.
                e.Cancel = true;
                GuiTools.HandleUnexpectedException(this, ex);
            }
            finally
            {
                if (reset == true)
                {
                    layer.Project.CloseResource(layer);
                }
            }
        }


        #region Windows Forms Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StartLayer));
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.ckbOnlySelected = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // Description
            // 
            resources.ApplyResources(this.Description, "Description");
            // 
            // comboBox1
            // 
            this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.comboBox1, "comboBox1");
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Sorted = true;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // ckbOnlySelected
            // 
            resources.ApplyResources(this.ckbOnlySelected, "ckbOnlySelected");
            this.ckbOnlySelected.Name = "ckbOnlySelected";
            // 
            // StartLayer
            // 
            this.Controls.Add(this.ckbOnlySelected);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.comboBox1);
            this.Logo = global::SymeLor.GeoMarketing.Gui.IconResources.graph_triangle_64;
            this.Name = "StartLayer";
            this.SideBarLogo = global::SymeLor.GeoMarketing.Gui.IconResources.graph_triangle_64;
            this.StepDescription = "Willkommen beim Entfernungstabellen-Assistent!";
            this.ShowStep += new SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventHandler(this.StartLayer_ShowStep);
            this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.StartLayer_ValidateStep);
            this.Controls.SetChildIndex(this.comboBox1, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.Description, 0);
            this.Controls.SetChildIndex(this.ckbOnlySelected, 0);
            this.ResumeLayout(false);
        }
        #endregion

        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Sorted, so item positions follow sort order rather than the order of the project layers.
        /// </summary>
        private System.Windows.Forms.ComboBox comboBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox ckbOnlySelected;
        #endregion
    }
}
