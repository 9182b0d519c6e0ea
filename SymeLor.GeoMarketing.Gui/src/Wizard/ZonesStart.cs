/*
 * Collects the location layer, its name column, the zone target (an existing layer or a new layer
 * name) and the only-selected flag for the shared ZoneHandler. ShowStep rebuilds both layer lists
 * from the handler and restores earlier picks. Choosing a location layer refills the column list,
 * and choosing a target enables or disables the name box. ValidateStep checks the new-layer name
 * and that the location layer has objects, then writes each choice to the handler, keeping the
 * wizard here if anything throws.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
	/// <summary>
	/// First step of the ZonesWizard: the location layer, the column that names the locations, the
	/// zone layer (new or existing) and whether only the selected locations get zones.
	/// </summary>
	internal class ZonesStart : BaseExteriorStep
	{
		/// <summary>
		/// ShowStep does nothing while this is null; ValidateStep and
		/// cbSourceLayer_SelectedIndexChanged use it without a check.
		/// </summary>
		private ZoneHandler _ZoneHandler;
		public ZoneHandler ZoneHandler
		{
			get { return _ZoneHandler; }
			set { _ZoneHandler = value; }
		}

		public ZonesStart()
		{
			InitializeComponent();
			InitStrings();
		}

		private void InitStrings()
		{
			this.StepTitle = GuiManager.StringTable.Get("ZonesStartStepTitle");
			this.StepDescription = GuiManager.StringTable.Get("ZonesStartStepDescription");
		}

		private void ZonesStart_ValidateStep(object sender, CancelEventArgs e)
		{
			try
			{
				// Index 0 of the target list stands for creating a new layer, which needs a
				// non-empty name.
				if (cbTargetLayer.SelectedIndex == 0 && tbLayerName.Text == "")
				{
					GuiMessages.ShowHint(GuiManager.StringTable.Get("CreateCircles_EnterLayerName"));
					tbLayerName.Focus();
					e.Cancel = true;
					return;
				}
				// The handler opens the location layer and keeps it open until it is closed.
				_ZoneHandler.LocationLayer = (Layer)cbSourceLayer.SelectedItem;
				// The layer is stored on the handler before the empty check, so a refused empty
				// layer remains set there until the next attempt.
				if (_ZoneHandler.LocationLayer.ObjectCount == 0)
				{
					GuiMessages.ShowHint(GuiManager.StringTable.Get("LayerIsEmptyError", _ZoneHandler.LocationLayer.Name));
					e.Cancel = true;
					return;
				}
				// Any entry that is not a Layer, such as the new-layer entry at index 0, leaves
				// TargetLayer null.
				if (cbTargetLayer.SelectedItem is Layer)
				{
					_ZoneHandler.TargetLayer = (Layer)cbTargetLayer.SelectedItem;
				}
				else
				{
					_ZoneHandler.TargetLayer = null;
				}
				// The name is stored even when an existing layer is chosen as the target.
				_ZoneHandler.NewZoneLayerName = tbLayerName.Text;
				_ZoneHandler.OnlySelected = ckbOnlySelected.Checked;
				// Throws if no column is selected; the catch below then keeps the wizard here.
				_ZoneHandler.LocationNameColumnKey = ((ColumnWrapper)cbLocationColumn.SelectedItem).ColumnKey;
			}
			catch (Exception exc)
			{
				e.Cancel = true;
				GuiTools.HandleUnexpectedException(this, exc);
			}
		}

		/// <summary>
		/// Rebuilds both lists on each showing and restores earlier choices when they are still
		/// offered.
		/// </summary>
		private void ZonesStart_ShowStep(object sender, ShowStepEventArgs e)
		{
			try
			{
				if (_ZoneHandler != null)
				{
					cbSourceLayer.Items.Clear();
					foreach (Layer l in _ZoneHandler.LocationLayers)
					{
						cbSourceLayer.Items.Add(l);
					}

					cbTargetLayer.Items.Clear();
					foreach (object o in _ZoneHandler.TargetLayers)
					{
						cbTargetLayer.Items.Add(o);
					}

					if (cbSourceLayer.Items.Count > 0)
					{
						if (_ZoneHandler.LocationLayer != null && cbSourceLayer.Items.Contains(_ZoneHandler.LocationLayer))
						{
							// Changing the selection raises cbSourceLayer_SelectedIndexChanged,
							// which refills the column list for the chosen layer.
							cbSourceLayer.SelectedItem = _ZoneHandler.LocationLayer;
						}
						else
						{
							// cbSourceLayer is sorted, so index 0 is the first layer by display
							// text, not the first one in LocationLayers.
							cbSourceLayer.SelectedIndex = 0;
						}
					}

					if (cbTargetLayer.Items.Count > 0)
					{
						if (_ZoneHandler.TargetLayer != null && cbTargetLayer.Items.Contains(_ZoneHandler.TargetLayer))
						{
							cbTargetLayer.SelectedItem = _ZoneHandler.TargetLayer;
						}
						else
						{
							// The target list is not sorted, so index 0 is the first entry of
							// TargetLayers, the one ValidateStep treats as a new layer.
							cbTargetLayer.SelectedIndex = 0;
						}
					}

					// The handler's name is restored whether or not the name box is enabled.
					tbLayerName.Text = _ZoneHandler.NewZoneLayerName;
					ckbOnlySelected.Checked = _ZoneHandler.OnlySelected;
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
				// The name box is for a new layer only.
				tbLayerName.Enabled = cbTargetLayer.SelectedIndex == 0;
			}
			catch (Exception exc)
			{
				GuiTools.HandleUnexpectedException(this, exc);
			}
		}

		/// <summary>
		/// Fills the column list from the chosen layer, opening the layer only for as long as it
		/// takes to read the columns if it was closed. The handler's name column is chosen again
		/// when the layer has it.
		/// </summary>
		private void cbSourceLayer_SelectedIndexChanged(object sender, EventArgs e)
		{
			cbLocationColumn.Items.Clear();
			Layer layer = (Layer)cbSourceLayer.SelectedItem;
			if (layer == null) return;
			// Records whether this method opened the layer, so the finally block closes only what
			// it opened and leaves already open layers as they were.
			bool lWasClosed = false;
			if (!layer.IsLocalOpen)
			{
				layer.Project.LoadResource(layer);
				lWasClosed = true;
			}
			try
			{
				// If no column key matches, the first column is chosen; with several matches the
				// last wins. For example, columns A, B, C with the handler's key on B give
				// selected 1.
				int selected = 0;
				for (int c = 0; c < layer.Columns.Count; c++)
				{
					ColumnWrapper cw = new ColumnWrapper(layer.Columns[c]);
					if (cw.ColumnKey == _ZoneHandler.LocationNameColumnKey) selected = c;
					cbLocationColumn.Items.Add(cw);
				}
				if (cbLocationColumn.Items.Count > 0)
				{
					cbLocationColumn.SelectedIndex = selected;
				}
			}
			finally
			{
				if (lWasClosed)
				{
					layer.Project.CloseResource(layer);
				}
			}
		}

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox cbSourceLayer;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox cbLocationColumn;
		private System.Windows.Forms.CheckBox ckbOnlySelected;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox cbTargetLayer;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox tbLayerName;

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.cbSourceLayer = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.cbLocationColumn = new System.Windows.Forms.ComboBox();
			this.ckbOnlySelected = new System.Windows.Forms.CheckBox();
			this.label3 = new System.Windows.Forms.Label();
			this.cbTargetLayer = new System.Windows.Forms.ComboBox();
			this.label4 = new System.Windows.Forms.Label();
			this.tbLayerName = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(176, 70);
			this.label1.Name = "label1";
			this.label1.Text = GuiManager.StringTable.Get("ZonesStartLocationLayer");
			// 
			// cbSourceLayer
			// 
			this.cbSourceLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbSourceLayer.Location = new System.Drawing.Point(176, 88);
			this.cbSourceLayer.Name = "cbSourceLayer";
			this.cbSourceLayer.Size = new System.Drawing.Size(300, 21);
			this.cbSourceLayer.Sorted = true;
			this.cbSourceLayer.SelectedIndexChanged += new System.EventHandler(this.cbSourceLayer_SelectedIndexChanged);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(176, 118);
			this.label2.Name = "label2";
			this.label2.Text = GuiManager.StringTable.Get("ZonesStartLocationNameColumn");
			// 
			// cbLocationColumn
			// 
			this.cbLocationColumn.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbLocationColumn.Location = new System.Drawing.Point(176, 136);
			this.cbLocationColumn.Name = "cbLocationColumn";
			this.cbLocationColumn.Size = new System.Drawing.Size(300, 21);
			// 
			// ckbOnlySelected
			// 
			this.ckbOnlySelected.AutoSize = true;
			this.ckbOnlySelected.Location = new System.Drawing.Point(176, 166);
			this.ckbOnlySelected.Name = "ckbOnlySelected";
			this.ckbOnlySelected.Text = GuiManager.StringTable.Get("ZonesStartOnlySelected");
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(176, 200);
			this.label3.Name = "label3";
			this.label3.Text = GuiManager.StringTable.Get("ZonesStartZoneLayer");
			// 
			// cbTargetLayer
			// 
			this.cbTargetLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbTargetLayer.Location = new System.Drawing.Point(176, 218);
			this.cbTargetLayer.Name = "cbTargetLayer";
			this.cbTargetLayer.Size = new System.Drawing.Size(300, 21);
			this.cbTargetLayer.SelectedIndexChanged += new System.EventHandler(this.cbTargetLayer_SelectedIndexChanged);
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(176, 248);
			this.label4.Name = "label4";
			this.label4.Text = GuiManager.StringTable.Get("ZonesStartNewLayerName");
			// 
			// tbLayerName
			// 
			this.tbLayerName.Location = new System.Drawing.Point(176, 266);
			this.tbLayerName.Name = "tbLayerName";
			this.tbLayerName.Size = new System.Drawing.Size(300, 20);
			// 
			// ZonesStart
			// 
			this.Controls.Add(this.label1);
			this.Controls.Add(this.cbSourceLayer);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.cbLocationColumn);
			this.Controls.Add(this.ckbOnlySelected);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.cbTargetLayer);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.tbLayerName);
			this.Name = "ZonesStart";
			this.NextStep = "ZonesRoutingParameters";
			this.ShowStep += new SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventHandler(this.ZonesStart_ShowStep);
			this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.ZonesStart_ValidateStep);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
