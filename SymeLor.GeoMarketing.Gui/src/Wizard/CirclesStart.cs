/*
 * Provides the first step of a wizard that gathers settings for creating circles: a source layer,
 * its location column, a target layer or a new layer name, and whether only selected objects are
 * used. ShowStep fills the combo boxes from the CreateCircleHandler's layer lists and restores
 * earlier choices. Each change of source layer rebuilds the column list, opening a closed layer
 * only for that time. ValidateStep checks the input and writes it back into the handler, so the
 * handler must be set before the step is shown or validated.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
	internal class CirclesStart : BaseExteriorStep
	{

		/// <summary>
		/// Shared state of the wizard: ShowStep reads the layer lists and earlier choices from it,
		/// and ValidateStep writes the choices into it.
		/// </summary>
		private CreateCircleHandler _CreateCircleHandler;
		public CreateCircleHandler CreateCircleHandler 
		{
			get {	return _CreateCircleHandler;			}
			set {	_CreateCircleHandler = value;			}
		}

		public CirclesStart()
		{
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();
			// Runs after InitializeComponent so the localized title and description replace the
			// fixed description set by the designer code.
			InitStrings();
		}
		private void InitStrings()
		{
			this.StepTitle = GuiManager.StringTable.Get("CirclesStartTitle");
			this.StepDescription = GuiManager.StringTable.Get("CirclesStartDescription");
		}

		/// <summary>
		/// Index 0 of the target combo box is the "new layer" entry, so a name is needed only in
		/// that case; any cancel keeps the wizard on this step.
		/// </summary>
		private void ZonesStart_ValidateStep(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				if (cbTargetLayer.SelectedIndex == 0 && tbLayerName.Text == "")
				{
					GuiMessages.ShowHint(GuiManager.StringTable.Get("CreateCircles_EnterLayerName"));
					tbLayerName.Focus();
					e.Cancel = true;
					return;
				}
				_CreateCircleHandler.LocationLayer = (Layer)cbSourceLayer.SelectedItem;
				// Records whether this method opened the layer, so the finally block closes only a
				// layer it opened itself; the early return inside the try still runs that close.
				bool lWasClosed = false;
				try
				{
					if (!((Layer)cbSourceLayer.SelectedItem).IsLocalOpen)
					{
						lWasClosed = true;
						GuiComponentAccessor.Instance.RegioApplication.Project.LoadResource((Layer)cbSourceLayer.SelectedItem);
					}
					// An empty source layer gives no locations to draw circles around, so the step
					// is cancelled.
					if (((Layer)cbSourceLayer.SelectedItem).ObjectCount == 0)
					{
						GuiMessages.ShowHint(GuiManager.StringTable.Get("LayerIsEmptyError",((Layer)cbSourceLayer.SelectedItem).Name));
						e.Cancel = true;
						return;
					}
				}
				finally
				{
					if (lWasClosed)
					{
						GuiComponentAccessor.Instance.RegioApplication.Project.CloseResource((Layer) cbSourceLayer.SelectedItem);
					}					
				}
				// When the selected entry is not a Layer, TargetLayer is cleared; the name from
				// tbLayerName is stored either way.
				if (cbTargetLayer.SelectedItem is Layer)
				{
					_CreateCircleHandler.TargetLayer = (Layer)cbTargetLayer.SelectedItem;
				}
				else
				{
					_CreateCircleHandler.TargetLayer = null;
				}
				_CreateCircleHandler.NewCircleLayerName = tbLayerName.Text;
				_CreateCircleHandler.OnlySelected = this.ckbOnlySelected.Checked;
				_CreateCircleHandler.InsertData = true;
				_CreateCircleHandler.InsertRadius = true;
				_CreateCircleHandler.NewRadiusColumnName = GuiManager.StringTable.Get("CircleLayerRadiusColumnName");
				_CreateCircleHandler.NewDataColumnName =   GuiManager.StringTable.Get("CircleLayerDataColumnName");
				// With no column selected, SelectedItem is null and the property access throws;
				// the catch below then cancels the step.
				_CreateCircleHandler.LocationDataColumnKey = ((ColumnWrapper)cbLocationColumn.SelectedItem).ColumnKey;
			}
			catch (Exception exc)
			{
				e.Cancel = true;
				GuiTools.HandleUnexpectedException(this,exc);
			}
		}

        /// <summary>
        /// Rebuilds both lists on every show; filling cbSourceLayer and setting its selection
        /// raises cbSourceLayer_SelectedIndexChanged, which rebuilds the column list.
        /// </summary>
        private void ZonesStart_ShowStep(object sender, ShowStepEventArgs e)
        {
            try
            {
                if (_CreateCircleHandler != null)
                {
                    cbSourceLayer.Items.Clear();
                    for (int i = 0; i < (_CreateCircleHandler.LocationLayers.Count); i++)
                    {
                        cbSourceLayer.Items.Add(_CreateCircleHandler.LocationLayers[i]);
                    }

                    cbTargetLayer.Items.Clear();
                    for (int i = 0; i < (_CreateCircleHandler.TargetLayers.Count); i++)
                    {
                        cbTargetLayer.Items.Add(_CreateCircleHandler.TargetLayers[i]);
                    }

                    if (cbSourceLayer.Items.Count > 0)
                    {
                        // cbSourceLayer is sorted, so the earlier layer is found by item, not by
                        // its index in LocationLayers; if it is gone, the first layer in sorted
                        // order is taken.
                        if (_CreateCircleHandler.LocationLayer != null && cbSourceLayer.Items.Contains(_CreateCircleHandler.LocationLayer))
                        {
                            cbSourceLayer.SelectedItem = _CreateCircleHandler.LocationLayer;
                        }
                        else
                        {
                            cbSourceLayer.SelectedIndex = 0;
                        }
                    }

                    if (cbTargetLayer.Items.Count > 0)
                    {
                        if (_CreateCircleHandler.TargetLayer != null && cbTargetLayer.Items.Contains(_CreateCircleHandler.TargetLayer))
                        {
                            cbTargetLayer.SelectedItem = _CreateCircleHandler.TargetLayer;
                        }
                        else
                        {
                            cbTargetLayer.SelectedIndex = 0;
                        }
                    }

                    tbLayerName.Text = _CreateCircleHandler.NewCircleLayerName;
                    ckbOnlySelected.Checked = _CreateCircleHandler.OnlySelected;
                }
            }
            catch (Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
            }
        }

		private void cbTargetLayer_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
                // The tooltip shows the full entry text, which may be cut off in the closed combo
                // box.
                toolTip1.SetToolTip(cbTargetLayer, cbTargetLayer.Text);
				// enable edit box for new layer only if existing layer is not selected
				if (cbTargetLayer.SelectedIndex == 0)
 				{
					tbLayerName.Enabled = true;
				}
				else
				{
					tbLayerName.Enabled = false;
				}
			}
			catch (Exception exc)
			{
				GuiTools.HandleUnexpectedException(this,exc);
			}
		}
		/// <summary>
		/// LoadResource runs outside the try, so if it throws nothing is closed and no columns are
		/// listed.
		/// </summary>
		private void cbSourceLayer_SelectedIndexChanged(object sender, EventArgs e)
		{
			toolTip1.SetToolTip(cbSourceLayer, cbSourceLayer.Text);
			this.cbLocationColumn.Items.Clear();
			bool lWasClosed = false;

			Layer layer = (Layer) cbSourceLayer.SelectedItem;
			if (layer != null)
			{
				if (!layer.IsLocalOpen)
				{
					layer.Project.LoadResource((Layer) layer);
					lWasClosed = true;
				}

				try
				{
					this.cbLocationColumn.Items.Clear();
					for (int c = 0 ; c  < layer.Columns.Count ; c++)
					{
						int lIndex = cbLocationColumn.Items.Add(new ColumnWrapper(layer.Columns[c]));
						// Preselects the entry that equals the layer's Id column; with no match,
						// nothing is selected inside the loop.
						if (object.Equals(layer.Columns[c], layer.IdColumn))
						{
							cbLocationColumn.SelectedIndex = lIndex;
						}
					}
					// The Id column is selected first; the first column is used only when no
					// Id column was found.
				}
				finally
				{
					if (lWasClosed)
					{
						layer.Project.CloseResource((Layer) layer);
					}
				}

				// Falls back to the first column when no Id column matched, so the list never
				// stays without a selection while it has items.
				if (cbLocationColumn.Items.Count >0 && cbLocationColumn.SelectedIndex < 0)
				{
					this.cbLocationColumn.SelectedIndex = 0;
				}
			}
		}

        private void tbLayerName_TextChanged(object sender, EventArgs e)
        {
            toolTip1.SetToolTip(tbLayerName, tbLayerName.Text);
        }

        private System.Windows.Forms.ComboBox cbLocationColumn;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.CheckBox ckbOnlySelected;
        private System.Windows.Forms.TextBox tbLayerName;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ComboBox cbTargetLayer;
        private System.Windows.Forms.ComboBox cbSourceLayer;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label1;
        private IContainer components;
        private ToolTip toolTip1;

    	/// <summary>
    	/// components owns toolTip1, so disposing the container also disposes the tooltip.
    	/// </summary>
    	protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		/// <summary>
		/// Besides building the controls, this names "ChooseCircleRadius" as the next wizard step
		/// and hooks ShowStep and ValidateStep to the handlers above.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CirclesStart));
            this.cbLocationColumn = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.ckbOnlySelected = new System.Windows.Forms.CheckBox();
            this.tbLayerName = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.cbTargetLayer = new System.Windows.Forms.ComboBox();
            this.cbSourceLayer = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // Description
            // 
            resources.ApplyResources(this.Description, "Description");
            // 
            // cbLocationColumn
            // 
            this.cbLocationColumn.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbLocationColumn.FormattingEnabled = true;
            resources.ApplyResources(this.cbLocationColumn, "cbLocationColumn");
            this.cbLocationColumn.Name = "cbLocationColumn";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // ckbOnlySelected
            // 
            resources.ApplyResources(this.ckbOnlySelected, "ckbOnlySelected");
            this.ckbOnlySelected.Name = "ckbOnlySelected";
            // 
            // tbLayerName
            // 
            resources.ApplyResources(this.tbLayerName, "tbLayerName");
            this.tbLayerName.Name = "tbLayerName";
            this.tbLayerName.TextChanged += new System.EventHandler(this.tbLayerName_TextChanged);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // cbTargetLayer
            // 
            this.cbTargetLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.cbTargetLayer, "cbTargetLayer");
            this.cbTargetLayer.Name = "cbTargetLayer";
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
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // CirclesStart
            // 
            this.Controls.Add(this.cbSourceLayer);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cbLocationColumn);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.ckbOnlySelected);
            this.Controls.Add(this.tbLayerName);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.cbTargetLayer);
            this.Controls.Add(this.label3);
            this.Name = "CirclesStart";
            this.NextStep = "ChooseCircleRadius";
            this.StepDescription = "Willkommen beim Erstellen von Kreisen!";
            this.ShowStep += new SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventHandler(this.ZonesStart_ShowStep);
            this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.ZonesStart_ValidateStep);
            this.Controls.SetChildIndex(this.Description, 0);
            this.Controls.SetChildIndex(this.label3, 0);
            this.Controls.SetChildIndex(this.cbTargetLayer, 0);
            this.Controls.SetChildIndex(this.label4, 0);
            this.Controls.SetChildIndex(this.tbLayerName, 0);
            this.Controls.SetChildIndex(this.ckbOnlySelected, 0);
            this.Controls.SetChildIndex(this.label6, 0);
            this.Controls.SetChildIndex(this.cbLocationColumn, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.Controls.SetChildIndex(this.cbSourceLayer, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

		}
	}
}
