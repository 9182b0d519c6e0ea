/*
 * Runs a modal dialog in which the user picks one regular layer of the active map from a drop-down
 * and checks any number of base layers in a list; callers read both choices through CutLayer and
 * GetTargetLayers after the dialog closes. Initialize fills the drop-down and picks a starting
 * layer, and that selection fires the drop-down's change handler, which rebuilds the checked list
 * and the statistics label. A three-state "all" box and the list's item-check handler keep each
 * other in step, sharing the _Checking flag so that neither reacts to changes the other is making.
 */
#region

using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using SymeLor.GeoMarketing.Shared;

#endregion

namespace SymeLor.GeoMarketing.Gui
{
    public class frmDeleteLayerItems : DefaultModalFormBase
    {
        /// <summary>
        /// Set while one handler changes check states in code, so that the item-check handler
        /// returns at once instead of recomputing the "all" box halfway through.
        /// </summary>
        private bool _Checking;
        private IContainer components;

        private Button btnCancel;
        private Button btnOk;
        private ComboBox cbLayer;
        private Label label4;
        private Label lbStats;
        private CheckedListBox ckbCutLayers;
        private Label label2;
        private CheckBox ckbAll;

        public Layer CutLayer
        {
            get { return (Layer)cbLayer.SelectedItem; }
        }

        /// <summary>
        /// Copies the checked layers into a new array in list order; the result is empty when
        /// nothing is checked.
        /// </summary>
        public Layer[] GetTargetLayers()
        {
            Layer[] result = new Layer[ckbCutLayers.CheckedItems.Count];
            int i = 0;
            foreach (Layer layer in ckbCutLayers.CheckedItems)
            {
                result[i] = layer;
                i++;
            }
            return result;
        }


        public frmDeleteLayerItems()
        {
            InitializeComponent();
            HelpTopic = "layer_zuschneiden.htm";
        }

        /// <summary>
        /// Call before showing the dialog. If no map is active, it returns without touching the
        /// lists.
        /// </summary>
        public void Initialize()
        {
            Map map = GuiComponentAccessor.Instance.ActivatedMap;
            if (map == null)
                return;

            Collection<MapLayer> collection = map.ElementRoot.GetChildMapLayers();
            cbLayer.Items.Clear();
            ckbCutLayers.Items.Clear();
            foreach (MapLayer ml in collection)
            {
                // Several map layers can share one Layer, so Contains keeps each layer to a single
                // entry, and only Regular layers are offered.
                if (!cbLayer.Items.Contains(ml.Layer) && ml.Layer.Type == LayerType.Regular)
                    cbLayer.Items.Add(ml.Layer);
            }

            if (cbLayer.Items.Count > 0)
            {
                // Setting the selection raises SelectedIndexChanged, which fills the checked list.
                // If there are no regular layers, both lists stay empty.
                if (GuiComponentAccessor.Instance.ActivatedWorkLayer != null
                    && cbLayer.Items.Contains(GuiComponentAccessor.Instance.ActivatedWorkLayer.Layer))
                    cbLayer.SelectedItem = GuiComponentAccessor.Instance.ActivatedWorkLayer.Layer;
                else
                    cbLayer.SelectedIndex = 0;
            }
        }

        private void cbLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            Map map = GuiComponentAccessor.Instance.ActivatedMap;
            if (map == null)
                return;

            ckbCutLayers.Items.Clear();
            Collection<MapLayer> collection = map.ElementRoot.GetChildMapLayers();
            foreach (MapLayer ml in collection)
            {
                // To prevent RegExp Gkv Layer to be deleted, 
                // we removed its possibility to be selected in the Combo of the deleted layers. 
                if (!ckbCutLayers.Items.Contains(ml.Layer.BaseLayer) 
                    && ml.Layer.BaseLayer.Type != LayerType.RegExp)
                    ckbCutLayers.Items.Add(ml.Layer.BaseLayer);
            }

            // Zero selected objects and all objects selected get the same message. For example, 0
            // of 40 or 40 of 40 reports all objects, 1 reports one object, and 7 reports the count
            // 7.
            if (((Layer)cbLayer.SelectedItem).SelectedObjectCount == 0 || ((Layer)cbLayer.SelectedItem).SelectedObjectCount == ((Layer)cbLayer.SelectedItem).ObjectCount)
            {
                lbStats.Text = GuiManager.StringTable.Get("CutLayersUseAllObjects");
            }
            else if (((Layer)cbLayer.SelectedItem).SelectedObjectCount == 1)
            {
                lbStats.Text = GuiManager.StringTable.Get("CutLayersUseOneObject");
            }
            else
            {
                lbStats.Text = GuiManager.StringTable.Get("CutLayersUseNumberOfObjects", ((Layer)cbLayer.SelectedItem).SelectedObjectCount);
            }
        }

        /// <summary>
        /// All übernehmen sollte alle haken setzen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            if (ckbAll.CheckState == CheckState.Checked)
            {
                _Checking = true;
                for (int i = 0; i < ckbCutLayers.Items.Count; i++)
                {
                    ckbCutLayers.SetItemChecked(i, true);
                }
                _Checking = false;
            }
            else if (ckbAll.CheckState == CheckState.Unchecked)
            {
                _Checking = true;
                for (int i = 0; i < ckbCutLayers.Items.Count; i++)
                {
                    ckbCutLayers.SetItemChecked(i, false);
                }
                _Checking = false;
            }
            // Passing null makes the item-check handler count the list as it now stands. This also
            // replaces an Indeterminate state the user clicked into with the real state.
            ckbCutLayers_ItemCheck(ckbCutLayers, null);
        }

        /// <summary>
        /// Status auf AlleÜbernehemn rückmelden
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ckbCutLayers_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (_Checking)
                return;

            // ItemCheck fires before the new state is applied, so this count still excludes the
            // pending change and is corrected below. For example, with 3 items, 2 checked and one
            // being unchecked, the count is 2, then 1, which gives Indeterminate.
            int all = ckbCutLayers.CheckedItems.Count;

            // e wird null,wenn die Methode vom anderen Listener aufgerufen wird
            if (e != null)
            {
                if (e.CurrentValue == CheckState.Checked && e.NewValue == CheckState.Unchecked)
                {
                    all--;
                }
                else
                {
                    all++;
                }
            }
            // Guarded so that setting the "all" box here does not push check states back into the
            // list.
            _Checking = true;
            if (all == 0)
            {
                ckbAll.CheckState = CheckState.Unchecked;
            }
            else if (all == ckbCutLayers.Items.Count)
            {
                ckbAll.CheckState = CheckState.Checked;
            }
            else
            {
                ckbAll.CheckState = CheckState.Indeterminate;
            }
            _Checking = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing  && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// The OK and Cancel buttons close the modal dialog through their DialogResult values. The
        /// "all" box is three-state so it can show a partial selection.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmDeleteLayerItems));
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.cbLayer = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.lbStats = new System.Windows.Forms.Label();
            this.ckbCutLayers = new System.Windows.Forms.CheckedListBox();
            this.label2 = new System.Windows.Forms.Label();
            this.ckbAll = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            // 
            // btnOk
            // 
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Name = "btnOk";
            // 
            // cbLayer
            // 
            resources.ApplyResources(this.cbLayer, "cbLayer");
            this.cbLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbLayer.FormattingEnabled = true;
            this.cbLayer.Name = "cbLayer";
            this.cbLayer.SelectedIndexChanged += new System.EventHandler(this.cbLayer_SelectedIndexChanged);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // lbStats
            // 
            resources.ApplyResources(this.lbStats, "lbStats");
            this.lbStats.Name = "lbStats";
            // 
            // ckbCutLayers
            // 
            resources.ApplyResources(this.ckbCutLayers, "ckbCutLayers");
            this.ckbCutLayers.CheckOnClick = true;
            this.ckbCutLayers.FormattingEnabled = true;
            this.ckbCutLayers.Name = "ckbCutLayers";
            this.ckbCutLayers.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.ckbCutLayers_ItemCheck);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // ckbAll
            // 
            resources.ApplyResources(this.ckbAll, "ckbAll");
            this.ckbAll.Name = "ckbAll";
            this.ckbAll.ThreeState = true;
            this.ckbAll.UseVisualStyleBackColor = true;
            this.ckbAll.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
            // 
            // frmDeleteLayerItems
            // 
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.ckbAll);
            this.Controls.Add(this.ckbCutLayers);
            this.Controls.Add(this.lbStats);
            this.Controls.Add(this.cbLayer);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.label2);
            this.Name = "frmDeleteLayerItems";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

    }
}
