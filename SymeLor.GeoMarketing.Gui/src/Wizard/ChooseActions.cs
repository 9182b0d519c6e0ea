/*
 * Offers four action check boxes, a fusion box that is usable only with layout creation, a cut
 * layer list and an only-selected box. On the first show, the cut layer list is filled from the
 * Generator together with a parallel key array, and one entry is pre-selected. Picking a layer
 * zeroes the counts in the LayoutsToCreate step. On validation, every choice is copied into the
 * Generator, and the wizard's route is rewired to fit the actions. Generator must be assigned
 * before the step is shown, since both step handlers use it.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;


namespace SymeLor.GeoMarketing.Gui.Wizard {
	/// <summary>
	/// First step of the layout generator: picks the actions, the layer used for cutting, and sets
	/// the following step from the chosen actions.
	/// </summary>
	internal class ChooseActions : BaseExteriorStep {
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.CheckBox ckbHtmlExport;
		private System.Windows.Forms.CheckBox ckbPrintLayouts;
		private System.Windows.Forms.CheckBox ckbCreateBookmarks;
		private System.Windows.Forms.ComboBox cbCutLayer;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.CheckBox cbOnlySelected;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.CheckBox ckbCreateLayouts;
		private System.Windows.Forms.CheckBox ckbFusionLayouts;
        private Generator _Generator;

        /// <summary>
        /// Set by the owner before ShowStep runs; ShowStep, ValidateStep and the combo handler all
        /// read _Generator.
        /// </summary>
        public Generator Generator {
            get {
                return _Generator;
            }
            set {
                _Generator = value;
            }
        }

        /// <summary>
        /// Layer keys parallel to the combo box items; index i in cbCutLayer matches _Keys[i].
        /// </summary>
        private string[] _Keys = new string[] { };

        public ChooseActions() {
            //
            // Erforderlich fur die Windows Form-Designerunterstutzung
            //
            InitializeComponent();

            // Fires ckb_CheckedChanged, so the fusion option starts enabled.
            ckbCreateLayouts.Checked = true;
            // InitializeComponent writes a fixed German StepDescription, and this call runs after
            // it, so the string table text replaces it.
            InitStrings();
        }

        private void InitStrings() {
            StepTitle = GuiManager.StringTable.Get("ChooseActionsStepTitle");
            StepDescription = GuiManager.StringTable.Get("ChooseActionsStepDescription");
        }

        /// <summary>
        /// Die verwendeten Ressourcen bereinigen.
        /// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Vom Windows Form-Designer generierter Code
		/// <summary>
		/// Erforderliche Methode fur die Designerunterstutzung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geandert werden.
		/// </summary>
		private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChooseActions));
            this.label2 = new System.Windows.Forms.Label();
            this.ckbHtmlExport = new System.Windows.Forms.CheckBox();
            this.ckbPrintLayouts = new System.Windows.Forms.CheckBox();
            this.cbCutLayer = new System.Windows.Forms.ComboBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.ckbCreateBookmarks = new System.Windows.Forms.CheckBox();
            this.cbOnlySelected = new System.Windows.Forms.CheckBox();
            this.label3 = new System.Windows.Forms.Label();
            this.ckbCreateLayouts = new System.Windows.Forms.CheckBox();
            this.ckbFusionLayouts = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // Description
            // 
            resources.ApplyResources(this.Description, "Description");
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // ckbHtmlExport
            // 
            resources.ApplyResources(this.ckbHtmlExport, "ckbHtmlExport");
            this.ckbHtmlExport.Name = "ckbHtmlExport";
            this.ckbHtmlExport.CheckedChanged += new System.EventHandler(this.ckb_CheckedChanged);
            // 
            // ckbPrintLayouts
            // 
            resources.ApplyResources(this.ckbPrintLayouts, "ckbPrintLayouts");
            this.ckbPrintLayouts.Name = "ckbPrintLayouts";
            this.ckbPrintLayouts.CheckedChanged += new System.EventHandler(this.ckb_CheckedChanged);
            // 
            // cbCutLayer
            // 
            this.cbCutLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.cbCutLayer, "cbCutLayer");
            this.cbCutLayer.Name = "cbCutLayer";
            this.cbCutLayer.SelectedIndexChanged += new System.EventHandler(this.cbCutLayer_SelectedIndexChanged);
            // 
            // ckbCreateBookmarks
            // 
            resources.ApplyResources(this.ckbCreateBookmarks, "ckbCreateBookmarks");
            this.ckbCreateBookmarks.Name = "ckbCreateBookmarks";
            this.ckbCreateBookmarks.CheckedChanged += new System.EventHandler(this.ckb_CheckedChanged);
            // 
            // cbOnlySelected
            // 
            resources.ApplyResources(this.cbOnlySelected, "cbOnlySelected");
            this.cbOnlySelected.Name = "cbOnlySelected";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // ckbCreateLayouts
            // 
            resources.ApplyResources(this.ckbCreateLayouts, "ckbCreateLayouts");
            this.ckbCreateLayouts.Name = "ckbCreateLayouts";
            this.ckbCreateLayouts.CheckedChanged += new System.EventHandler(this.ckb_CheckedChanged);
            // 
            // ckbFusionLayouts
            // 
            resources.ApplyResources(this.ckbFusionLayouts, "ckbFusionLayouts");
            this.ckbFusionLayouts.Name = "ckbFusionLayouts";
            // 
            // ChooseActions
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.ckbFusionLayouts);
            this.Controls.Add(this.ckbCreateLayouts);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.cbOnlySelected);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cbCutLayer);
            this.Controls.Add(this.ckbPrintLayouts);
            this.Controls.Add(this.ckbHtmlExport);
            this.Controls.Add(this.ckbCreateBookmarks);
            this.Logo = ((System.Drawing.Image)(resources.GetObject("$this.Logo")));
            this.Name = "ChooseActions";
            this.NextStep = "LayoutsToCreate";
            this.StepDescription = "Willkommen im Layoutgenerator!";
            this.ShowStep += new SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventHandler(this.ChooseActions_ShowStep);
            this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.ChooseActions_ValidateStep);
            this.Controls.SetChildIndex(this.ckbCreateBookmarks, 0);
            this.Controls.SetChildIndex(this.ckbHtmlExport, 0);
            this.Controls.SetChildIndex(this.ckbPrintLayouts, 0);
            this.Controls.SetChildIndex(this.cbCutLayer, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.Controls.SetChildIndex(this.Description, 0);
            this.Controls.SetChildIndex(this.cbOnlySelected, 0);
            this.Controls.SetChildIndex(this.label3, 0);
            this.Controls.SetChildIndex(this.ckbCreateLayouts, 0);
            this.Controls.SetChildIndex(this.ckbFusionLayouts, 0);
            this.ResumeLayout(false);

		}
		#endregion

        private void ChooseActions_ShowStep(object sender, ShowStepEventArgs e)
        {
            try{
                Wizard.NextButtonText = GuiManager.StringTable.Get("WizardNext");
                // The list is filled only on the first show, so returning to this step keeps the
                // user's choice.
                if (cbCutLayer.Items.Count == 0){
                    // GetCutLayerNames returns the display names and fills _Keys through the out
                    // parameter; both come from one call, so they share one order.
                    cbCutLayer.Items.AddRange(_Generator.GetCutLayerNames(out _Keys));

                    string activeLayerKey = "";
                    // Stays 0 when there is no suitable active layer or its key is not found, so
                    // the first entry is then chosen.
                    int suggestedSelected = 0;
                    // A null result, meaning no active work layer, leaves activeLayerKey empty.
                    MapLayer mapLayer = _Generator.GuiManager.GetActiveWorkLayer();
                    if (mapLayer != null)
                    {
                        // Only a thematic or point active layer is pre-selected; otherwise the
                        // first entry is used.
                        if (mapLayer.Layer.Type == LayerType.Polygon || mapLayer.Layer.Type == LayerType.Point)
                            activeLayerKey = mapLayer.Key;
                    }

                    if (activeLayerKey != "")
                    {
                        for (int i = 0; i < _Keys.Length; i++)
                        {
                            if (activeLayerKey == _Keys[i])
                            {
                                // Example: with _Keys = {"a","b","c"} and active key "b", the loop
                                // stops at i = 1, and the second entry is pre-selected.
                                suggestedSelected = i;
                                break;
                            }
                        }
                    }

                    // Setting SelectedIndex raises cbCutLayer_SelectedIndexChanged, which resets
                    // the layout counts and sets the only-selected box.
                    if (cbCutLayer.Items.Count > 0) {
                       cbCutLayer.SelectedIndex = suggestedSelected;
                    }
                }
            } catch (Exception ex) {
                // Errors are reported rather than rethrown, so the step still shows, possibly with
                // an empty list.
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void ChooseActions_ValidateStep(object sender, System.ComponentModel.CancelEventArgs e) {
            try {
                // Cancels when no action is chosen, but the settings below are still written to
                // the generator.
                if (!ckbCreateLayouts.Checked && !ckbHtmlExport.Checked && !ckbPrintLayouts.Checked && !ckbCreateBookmarks.Checked) {
                    GuiMessages.ShowHint(GuiManager.StringTable.Get("LayoutGeneratorNoAction"));
                    e.Cancel = true;
                }
                // With nothing selected SelectedIndex is -1, and the cut layer key is set to null.
                if (cbCutLayer.SelectedIndex >= 0 && cbCutLayer.SelectedIndex < _Keys.Length)
                    _Generator.CutMapLayerKey = _Keys[cbCutLayer.SelectedIndex];
                else
                    _Generator.CutMapLayerKey = null;
                // These four flags are written before the route is chosen, because the branches
                // below read them back from the Generator.
                _Generator.CreateBookmarks = ckbCreateBookmarks.Checked;
                _Generator.CreateLayouts = ckbCreateLayouts.Checked;
                _Generator.CreatePrintouts = ckbPrintLayouts.Checked;
                _Generator.CreateHtml = ckbHtmlExport.Checked;

                // The step order depends on the actions: creating layouts goes through the target
                // folder first, bookmarks alone go straight to layout choice, everything else
                // starts at point layer setup. The back links of later steps are rewritten to
                // match each path.
                if (_Generator.CreateLayouts == true) {
                    // Examples: layouts plus HTML goes to SelectTargetFolder; bookmarks alone goes
                    // to LayoutsToCreate; bookmarks plus printouts goes to ConfigurePointLayers.
                    NextStep = "SelectTargetFolder";
                    ((Wizard.GetStep("ConfigurePointLayers")) as ConfigurePointLayers).PreviousStep = "SelectTargetFolder";
                    ((Wizard.GetStep("LayoutsToCreate")) as LayoutsToCreate).PreviousStep = "ConfigurePointLayers";
                }
                else {
                    // Bookmarks combined with HTML or printouts falls through to the else branch
                    // and so still needs point layer setup.
                    if ((_Generator.CreateBookmarks == true) && (_Generator.CreateHtml == false && _Generator.CreatePrintouts == false)) {
                        NextStep = "LayoutsToCreate";
                        ((Wizard.GetStep("LayoutsToCreate")) as LayoutsToCreate).PreviousStep = "ChooseActions";

                    }
                    else {
                        // Both back links are reset here, because an earlier pass through this
                        // step may have pointed them elsewhere.
                        NextStep = "ConfigurePointLayers";
                        ((Wizard.GetStep("ConfigurePointLayers")) as ConfigurePointLayers).PreviousStep = "ChooseActions";
                        ((Wizard.GetStep("LayoutsToCreate")) as LayoutsToCreate).PreviousStep = "ConfigurePointLayers";
                    }
                }

                // A disabled check box keeps its Checked value, so this copies the last fusion
                // choice even when CreateLayouts is false.
                _Generator.FusionLayouts = ckbFusionLayouts.Checked;
                _Generator.OnlySelected = cbOnlySelected.Checked;
            } catch (Exception ex) {
                // Cancelling on an error keeps the wizard on this step, while some Generator
                // fields may already hold the new values.
                e.Cancel = true;
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Fusion only applies when layouts are created.
        /// </summary>
        private void ckb_CheckedChanged(object sender, System.EventArgs e) {
            // Shared by all four action boxes, but only ckbCreateLayouts is read, so the other
            // boxes change nothing here.
            try {
                if (ckbCreateLayouts.Checked) {
                    ckbFusionLayouts.Enabled = true;
                }
                else {
                    ckbFusionLayouts.Enabled = false;
                }
            } catch (Exception ex) {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// A new cut layer invalidates earlier layout counts, and only-selected is pre-checked when
        /// that layer has a selection.
        /// </summary>
        private void cbCutLayer_SelectedIndexChanged(object sender, System.EventArgs e) {
            try {
                // The cast assumes the wizard holds a LayoutsToCreate step under that name; a
                // failure lands in the catch below.
                LayoutsToCreate loStep = (LayoutsToCreate)Wizard.GetStep("LayoutsToCreate");
                loStep.SetLayoutsToZero();
                // The tooltip repeats the selected layer name, so it can be read in full when
                // hovering over the combo box.
                toolTip1.SetToolTip(cbCutLayer, cbCutLayer.Text);
                // The selected index maps to a key through _Keys, and that key looks up the map
                // layer in the generator's source map.
                Layer sourceLayer = _Generator.SouceMap.MapLayers[_Keys[cbCutLayer.SelectedIndex]].Layer;
                // A null or empty selection list both count as no selection and clear the box,
                // which overwrites any earlier manual choice.
                if (sourceLayer.SelectedIndices != null && sourceLayer.SelectedIndices.Length != 0) {
                    cbOnlySelected.Checked = true;
                }
                else {
                    cbOnlySelected.Checked = false;
                }
            } catch (Exception ex) {
                // Errors, such as a key that is missing from the source map, are reported, and the
                // previous check box state stays.
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }
	}
}
