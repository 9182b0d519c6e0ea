/*
 * A wizard step where the user picks the source layer and the target layer for a data transfer,
 * and the picks are written into a shared DataTransferHandler. When the step is shown, both
 * drop-down lists are filled from the handler's Layers, and default choices are made so that
 * source and target differ. When the user leaves the step, the chosen layers are copied into the
 * handler, and the wizard stays on this step if either layer is still unset. DataTransferHandler
 * must be assigned before the step is shown.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
	internal class ChooseDataTransferLayers : BaseExteriorStep 
	{
		#region fields
		/// <summary>
		/// Read by both step handlers; while it is null, they throw inside their try blocks and end
		/// in the unexpected-exception handler.
		/// </summary>
		private DataTransferHandler		_DataTransferHandler;
		#endregion

		#region windows
		private System.ComponentModel.IContainer		components;
		private System.Windows.Forms.ComboBox			cbTargetLayer;
		private System.Windows.Forms.ComboBox			cbSourceLayer;
		private System.Windows.Forms.Label				label1;
		private System.Windows.Forms.Label				label2;
		private System.Windows.Forms.Label				label3;
		private System.Windows.Forms.ToolTip			toolTip1;
		#endregion

		#region properties
		public DataTransferHandler DataTransferHandler
		{
			get
			{
				return _DataTransferHandler;
			}
			set
			{
				_DataTransferHandler = value;
			}
		}
		#endregion

		#region constructor
		public ChooseDataTransferLayers()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// This must run after InitializeComponent, because the designer code assigns fixed
			// German StepTitle and StepDescription texts that these localized strings replace.
			InitStrings();
		}
		#endregion

		#region methods
		private void InitStrings()
		{
			StepTitle		= GuiManager.StringTable.Get("ChooseDataTransferLayersStepTitle");
			StepDescription	= GuiManager.StringTable.Get("ChooseDataTransferLayersStepDescription");
		}
		#endregion

		#region event handlers
		private void ChooseDataTransferLayers_ShowStep(object sender, ShowStepEventArgs e)
		{
			try
			{
				// Layer-Listen fuellen
				if (cbSourceLayer.Items.Count == 0)
				{
					// The lists are filled only when the source list is empty, so a step shown
					// again keeps the user's earlier choice. Both lists are Sorted and hold the
					// same layers, so one index means the same layer in both.
					cbSourceLayer.Items.AddRange(_DataTransferHandler.Layers.ToArray());
					cbTargetLayer.Items.AddRange(_DataTransferHandler.Layers.ToArray());

					//
					// Aktuellen Ziel-Layer auswaehlen
					//
					SymeLor.GeoMarketing.Api.Layer activeLayer = null;

					SymeLor.GeoMarketing.Api.MapLayer activeWorkLayer = _DataTransferHandler.GuiManager.GetActiveWorkLayer();
					if (activeWorkLayer != null)
					{
						activeLayer = activeWorkLayer.Layer;
					}
					else
					{
						activeLayer = _DataTransferHandler.GuiManager.GetActiveLayerTable();
					}

					if (activeLayer != null)
					{
						// If the active layer is not in the list, the target selection stays at
						// -1, and the else branch below then picks index 0 as the source.
						if (cbTargetLayer.Items.Contains(activeLayer))
						{
							cbTargetLayer.SelectedItem = activeLayer;
						}

						// Quelllayer auswaehlen
						// Annahme: Wenn der Zielayer auf dem ersten Index liegt, 
						// wird der zweite Index ausgewaehlt ansonsten normalerweise der erste Index.
						if (cbTargetLayer.SelectedIndex == 0)
						{
							// With the target at index 0, the source takes index 1 so the two
							// differ; with a single layer, the source stays unselected.
							if (cbSourceLayer.Items.Count > 1)
							{
								cbSourceLayer.SelectedIndex = 1;
							}
						}
						else
						{
							if (cbSourceLayer.Items.Count > 0)
							{
								cbSourceLayer.SelectedIndex = 0;
							}
						}
					}
					else
					{
						// falls kein aktiver auswaehlbarer Layer existiert
						// erster unspezifische auswaehlen
						if (cbSourceLayer.Items.Count > 0)
						{
							cbSourceLayer.SelectedIndex = 0;
						}

						// Source 0 and target 1 keep the two defaults apart; with only one layer,
						// the target stays unselected.
						if (cbTargetLayer.Items.Count > 1)
						{
							cbTargetLayer.SelectedIndex = 1;
						}
					}
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void ChooseDataTransferLayers_ValidateStep(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				// Called on every validation, before any new selection is assigned.
				_DataTransferHandler.CloseLayersIfNecessary();

				// An empty selection leaves the handler's earlier value in place, so the checks
				// below pass when a layer was set on an earlier visit.
				if (cbTargetLayer.SelectedItem != null)
				{
					_DataTransferHandler.TargetLayer = (SymeLor.GeoMarketing.Api.Layer) cbTargetLayer.SelectedItem;
				}
				if (cbSourceLayer.SelectedItem != null)
				{
					_DataTransferHandler.SourceLayer = (SymeLor.GeoMarketing.Api.Layer) cbSourceLayer.SelectedItem;
				}

				if (_DataTransferHandler.SourceLayer == null)
				{
					GuiMessages.ShowHint(GuiManager.StringTable.Get("DataTransferSourceLayerNotProperlySet"));
					e.Cancel = true;
					return;
				}
				if (_DataTransferHandler.TargetLayer == null)
				{
					GuiMessages.ShowHint(GuiManager.StringTable.Get("DataTransferTargetLayerNotProperlySet"));
					e.Cancel = true;
					return;
				}
			}
			catch (Exception ex)
			{
				// Setting Cancel keeps the wizard on this step after an unexpected error.
				e.Cancel = true;
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void cbSourceLayer_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// The tooltip always shows the text of the current selection.
			toolTip1.SetToolTip(this.cbSourceLayer, this.cbSourceLayer.Text);
		}		

		private void cbTargetLayer_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			toolTip1.SetToolTip(this.cbTargetLayer, this.cbTargetLayer.Text);
		}
		#endregion

		#region dispose
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}		
		#endregion

		#region designer
		// Required method for Designer support - do not modify
		// the contents of this method with the code editor.
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChooseDataTransferLayers));
			this.cbTargetLayer = new System.Windows.Forms.ComboBox();
			this.cbSourceLayer = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// Description
			// 
			resources.ApplyResources(this.Description, "Description");
			// 
			// cbTargetLayer
			// 
			this.cbTargetLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.cbTargetLayer, "cbTargetLayer");
			this.cbTargetLayer.Name = "cbTargetLayer";
			this.cbTargetLayer.Sorted = true;
			this.cbTargetLayer.SelectedIndexChanged += new System.EventHandler(this.cbTargetLayer_SelectedIndexChanged);
			// 
			// cbSourceLayer
			// 
			this.cbSourceLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.cbSourceLayer, "cbSourceLayer");
			this.cbSourceLayer.Name = "cbSourceLayer";
			this.cbSourceLayer.Sorted = true;
			this.cbSourceLayer.SelectedIndexChanged += new System.EventHandler(this.cbSourceLayer_SelectedIndexChanged);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// ChooseDataTransferLayers
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.label3);
			this.Controls.Add(this.cbTargetLayer);
			this.Controls.Add(this.cbSourceLayer);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label2);
			this.Name = "ChooseDataTransferLayers";
			this.NextStep = "ConfigureDataTransferCalculation";
			this.StepDescription = "Willkommen im Datentransfer-Assistenten!";
			this.StepTitle = "Daten transferieren";
			this.ShowStep += new SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventHandler(this.ChooseDataTransferLayers_ShowStep);
			this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.ChooseDataTransferLayers_ValidateStep);
			this.Controls.SetChildIndex(this.Description, 0);
			this.Controls.SetChildIndex(this.label2, 0);
			this.Controls.SetChildIndex(this.label1, 0);
			this.Controls.SetChildIndex(this.cbSourceLayer, 0);
			this.Controls.SetChildIndex(this.cbTargetLayer, 0);
			this.Controls.SetChildIndex(this.label3, 0);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
