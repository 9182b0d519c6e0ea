/*
 * Edits the map-scale elements selected on the active layout page. Init fills the style, map-unit
 * and layout-unit combo boxes from their enums, selects the values of one element and stores them
 * as a snapshot with DirtyChecker. Each later control change copies the control values into that
 * snapshot and passes it to DirtyChecker.DataChanged. AssignSettings writes the control values to
 * every selected MapScaleElement inside one layout transaction, with zoom-rect events of the
 * touched maps switched off. Afterwards it restores them and raises the event for maps whose scale
 * changed. The style combo box draws each entry as a rendered preview.
 */
using System;
using System.Collections.Generic;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;
using SymeLor.GeoMarketing.Shared;
using MapScaleType = SymeLor.GeoMarketing.Api.MapScaleType;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
    using GeoLengthUnit = SymeLor.GeoMarketing.Api.GeoLengthUnit;
    using LayoutLengthUnit = SymeLor.GeoMarketing.Api.LayoutLengthUnit;
	/// <summary>
	/// Summary description for MapScaleContentControl.
	/// </summary>
	internal class MapScaleContentControl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Font of the element given to Init, used only to draw the previews in cbType;
		/// AssignSettings does not write a font back.
		/// </summary>
		private RgFont						_selectedFont;

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox cbType;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox cbMapUnits;
		private System.Windows.Forms.ComboBox cbLayoutUnits;
		private MapScaleComboBox cbScale;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
        private ForeBackColorSelector foreBackColorSelector1;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.TextBox tbMap;
        private System.Windows.Forms.Label label6;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Snapshot built in Init, then changed in place by updateMapScaleContentData and handed to
        /// DirtyChecker as both initial and changed data.
        /// </summary>
        private MapScaleContentData        _mapScaleContentData;


		public MapScaleContentControl()
		{
			// This call is required by the Windows.Forms Designer.
            InitializeComponent();

            // Owner drawing with a fixed item height of 25 gives each entry room for the preview
            // drawn in handle_cbType_DrawItem.
            cbType.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            cbType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;

            cbType.IntegralHeight = false;
            cbType.ItemHeight = 25;
            cbType.MaxDropDownItems = 8;

            // Every handler ends in mapScaleChanged; unit and color changes also repaint cbType
            // because its previews use those values.
            cbType.DrawItem += handle_cbType_DrawItem;
            cbType.SelectedIndexChanged += new System.EventHandler(handle_cbType_SelectedIndexChanged);
			cbMapUnits.SelectedIndexChanged += new System.EventHandler(handle_cbMapUnits_SelectedIndexChanged);
			cbLayoutUnits.SelectedIndexChanged += new System.EventHandler(handle_cbLayoutUnits_SelectedIndexChanged);
			cbScale.ScaleValueChanged += new EventHandler(handle_cbScale_ScaleValueChanged);
			foreBackColorSelector1.ForegroundChanged += new EventHandler(handle_foreBackColorSelector1_ForegroundChanged);
			foreBackColorSelector1.BackgroundChanged += new EventHandler(handle_foreBackColorSelector1_BackgroundChanged);

			foreBackColorSelector1.init();
		}


		#region Initialize, AssignSettings
		public void Init(MapScaleElement mapScaleElement)
		{
            // The selections below raise the change handlers, so the checker is switched off until
            // the new snapshot has been built and set.
            DirtyChecker.IsActive = false;

			// The lists are filled only on the first Init; later calls just select values. cbType
			// holds the enum values as plain ints, which are cast back to MapScaleType when read.
			if (this.cbType.Items.Count == 0)
			{
				int[] values = (int[])Enum.GetValues(typeof(MapScaleType));
				foreach (int i in values)
				{
					this.cbType.Items.Add(i);
				}
			}
            // If the element's type is not in the list, the previous selection stays.
            for (int index = 0; index < cbType.Items.Count; index++)
            {
                MapScaleType type = (MapScaleType)cbType.Items[index];
                if (type == mapScaleElement.Description.Type)
                {
                    this.cbType.SelectedIndex = index;
                    break;
                }
            }

			if (this.cbMapUnits.Items.Count == 0)
			{
				int[] values = (int[])Enum.GetValues(typeof(GeoLengthUnit));
				for (int i = 0; i < values.Length; ++i)
				{
					// Each unit is wrapped so the combo box shows the localized text from
					// MapUnitListItem.ToString.
					this.cbMapUnits.Items.Add(new MapUnitListItem((GeoLengthUnit)values[i]));
				}
			}
			for (int i = 0; i < cbMapUnits.Items.Count; i++)
			{
				GeoLengthUnit temp = ((MapUnitListItem)cbMapUnits.Items[i]).MapUnits;
				if (temp == mapScaleElement.Description.MapUnit)
				{
					this.cbMapUnits.SelectedIndex = i;
					break;
				}
			}
            
            
			if (this.cbLayoutUnits.Items.Count == 0)
			{
				int[] values = (int[])Enum.GetValues(typeof(LayoutLengthUnit));
				for (int i = 0; i < values.Length; ++i)
				{
					this.cbLayoutUnits.Items.Add(new LayoutUnitListItem((LayoutLengthUnit)values[i]));
				}
			}
			for (int i = 0; i < cbLayoutUnits.Items.Count; i++)
			{
				LayoutLengthUnit temp = ((LayoutUnitListItem)cbLayoutUnits.Items[i]).LayoutUnits;
				if (temp == mapScaleElement.Description.LayoutUnit)
				{
					this.cbLayoutUnits.SelectedIndex = i;
					break;
				}
			}
			
            // The default scales are loaded before the element's own scale is set.
            cbScale.Init(GuiManager.RegioApplication.Settings.DefaultMapScales);
			cbScale.ScaleValue = mapScaleElement.Map.Scale;
			tbMap.Text = mapScaleElement.Map.ToString();
                                    		
			this._selectedFont = mapScaleElement.Description.Font;

			foreBackColorSelector1.Foreground = mapScaleElement.Description.Color;
			foreBackColorSelector1.Background = mapScaleElement.Description.SecondColor;

            this.cbType.Refresh();

            // Built only after all controls hold the element's values, so the snapshot matches
            // what is shown.
            _mapScaleContentData = MapScaleContentData.Create(mapScaleElement.Description, mapScaleElement.Map.Scale);
            DirtyChecker.IsActive = true;
            DirtyChecker.SetInitialData(_mapScaleContentData);

		}


		/// <summary>
		/// Applies to every selected MapScaleElement, not only to the one passed to Init; without
		/// an active layout control nothing happens.
		/// </summary>
		public void AssignSettings()
		{
			List<ChangedMapParams> changedMaps = new List<ChangedMapParams>();

			LayoutControl lc = GuiManager.Instance.GetActiveLayoutControl();
			if (lc == null) 
				return;

			lc.ApiLayout.StartTransaction("TA_SetMapScale");
			try
			{
				foreach (int key in lc.SelectedObjectKeys)
				{
					LayoutElement layoutElement = lc.ActivePage.SearchElement(key);
					if (layoutElement is MapScaleElement)
					{
						MapScaleElement mapScaleElement = layoutElement as MapScaleElement;

						// Both values are read before anything is changed, because the map's flag
						// and scale are altered further down.
						bool changedMapZREvtEnabled = mapScaleElement.Map.ZoomRectChangedEventEnabled;
						bool scaleChanged = (mapScaleElement.Map.Scale != cbScale.ScaleValue);

						MapScaleDescription mapScaleDesc = mapScaleElement.Description;

						if (cbType.SelectedItem != null)
						{
							mapScaleDesc.Type = (MapScaleType)cbType.SelectedItem;
						}

						if (cbMapUnits.SelectedItem != null)
						{
							MapUnitListItem item = (MapUnitListItem)cbMapUnits.SelectedItem;
							mapScaleDesc.MapUnit = item.MapUnits;
						}

						if (cbLayoutUnits.SelectedItem != null)
						{
							LayoutUnitListItem item = (LayoutUnitListItem)cbLayoutUnits.SelectedItem;
							mapScaleDesc.LayoutUnit = item.LayoutUnits;
						}

						// zoomrect changed should not be done during a transaction!
						mapScaleDesc.Color = this.foreBackColorSelector1.Foreground;
						mapScaleDesc.SecondColor = this.foreBackColorSelector1.Background;
						mapScaleElement.Description = mapScaleDesc;
						mapScaleElement.Map.ZoomRectChangedEventEnabled = false;
						mapScaleElement.Map.Scale = cbScale.ScaleValue;

						// A map is recorded only once, with the values from its first scale
						// element. A second element on the same map would see the flag already
						// false and the scale already equal, so the first entry is the one that
						// holds the original state.
						if (changedMapParamsContainsMap(changedMaps, mapScaleElement.Map) == false)
						{
							ChangedMapParams changedMap;
							changedMap.ZoomRectChangedEventEnabled = changedMapZREvtEnabled;
							changedMap.ScaleChanged = scaleChanged;
							changedMap.Map = mapScaleElement.Map;
							changedMaps.Add(changedMap);
						}
					}
				}
			
				// The applied values become the new initial data, so the edited state no longer
				// differs from it; this happens before the commit.
				updateMapScaleContentData();
                DirtyChecker.SetInitialData(_mapScaleContentData);
				lc.ApiLayout.CommitTransaction();
			}
			catch
			{
				// Any exception rolls the transaction back and is not passed on; the finally block
				// still runs.
				lc.ApiLayout.RollbackTransaction();
			}
			finally
			{
				// Runs after commit or rollback, so the events are raised outside the transaction.
				// Example: two scale elements on one map, scale changed from 50000 to 25000, give
				// one entry with ScaleChanged true and one RaiseZoomRectChanged call.
				foreach (ChangedMapParams cm in changedMaps)
				{
					cm.Map.ZoomRectChangedEventEnabled = cm.ZoomRectChangedEventEnabled;
					if (cm.ScaleChanged)
						cm.Map.RaiseZoomRectChanged();
				}
			}
		}
		#endregion Initialize, AssignSettings


		public bool HasAnyTextboxFocus()
		{
			// cbScale is the only editable text field: the other combo boxes are drop-down lists
			// and tbMap is read-only.
			return this.cbScale.Focused;
		}


		/// <summary>
		/// Recomputes the snapshot from the current control values and reports it.
		/// </summary>
		public void UpdateDirtyState()
		{
			mapScaleChanged();
		}


		#region Event Handlers

		private void mapScaleChanged()
		{
			updateMapScaleContentData();
            DirtyChecker.DataChanged(_mapScaleContentData);
		}

		/// <summary>
		/// Copies the control values into the snapshot; a combo box without a selection leaves the
		/// earlier value in place. The font is not copied.
		/// </summary>
		private void updateMapScaleContentData()
		{
            if (cbType.SelectedItem != null)
            {
                _mapScaleContentData.Description.Type = (MapScaleType)cbType.SelectedItem;
            }

			if (cbMapUnits.SelectedItem != null)
			{
				MapUnitListItem item = (MapUnitListItem)cbMapUnits.SelectedItem;
                _mapScaleContentData.Description.MapUnit = item.MapUnits;
			}

			if (cbLayoutUnits.SelectedItem != null)
			{
				LayoutUnitListItem item = (LayoutUnitListItem)cbLayoutUnits.SelectedItem;
				_mapScaleContentData.Description.LayoutUnit = item.LayoutUnits;
			}

			_mapScaleContentData.Description.Color = this.foreBackColorSelector1.Foreground;
            _mapScaleContentData.Description.SecondColor = this.foreBackColorSelector1.Background;

            _mapScaleContentData.Scale = cbScale.ScaleValue;
		}
		#endregion Event Handlers

		#region Implementation

		/// <summary>
		/// Linear search using Map.Equals.
		/// </summary>
		private bool changedMapParamsContainsMap(List<ChangedMapParams> changedMaps, Map mapX)
		{
			foreach (ChangedMapParams current in changedMaps)
			{
				if (current.Map.Equals(mapX)) 
					return true;
			}
			return false;
		}

		#endregion Implementation

		#region Event Handlers

        private void handle_cbType_DrawItem(object sender, System.Windows.Forms.DrawItemEventArgs e)
        {
            // Background and focus rectangle are drawn before the index check, so an index of -1
            // still gets cleared.
            e.DrawBackground();
            e.DrawFocusRectangle();

            if (e.Index == -1)
                return;

            // Clipping keeps the preview inside this item's bounds.
            e.Graphics.SetClip(e.Bounds);

            // A temporary description with this entry's style and the currently chosen units, font
            // and colors; it expects both unit combo boxes to have a selected item.
            MapScaleDescription desc = new MapScaleDescription();
            desc.Type = (MapScaleType)this.cbType.Items[e.Index];
            desc.MapUnit = ((MapUnitListItem)cbMapUnits.SelectedItem).MapUnits;
            desc.LayoutUnit = ((LayoutUnitListItem)cbLayoutUnits.SelectedItem).LayoutUnits;
            desc.Font = this._selectedFont;
            desc.Color = this.foreBackColorSelector1.Foreground;
            desc.SecondColor = this.foreBackColorSelector1.Background;

            desc.DrawTo(e.Graphics, BackgroundType.White);

            e.Graphics.ResetClip();
            
        }

		private void handle_cbType_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			mapScaleChanged();
		}

		private void handle_cbLayoutUnits_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Repaints the previews, which show the selected units.
			this.cbType.Refresh();
			mapScaleChanged();
		}

		private void handle_cbScale_ScaleValueChanged(object sender, EventArgs e)
		{
			mapScaleChanged();
		}

		private void handle_cbMapUnits_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			this.cbType.Refresh();
			mapScaleChanged();
		}

        private void handle_foreBackColorSelector1_ForegroundChanged(object sender, EventArgs e)
		{
			// Repaints the previews, which use the selected colors.
			this.cbType.Refresh();
			mapScaleChanged();
		}
			   
        private void handle_foreBackColorSelector1_BackgroundChanged(object sender, EventArgs e)
		{
			this.cbType.Refresh();
			mapScaleChanged();
		}

		#endregion Event Handlers

		/// <summary>
		/// Remembers per map the zoom-rect event flag before AssignSettings and whether its scale
		/// was changed, for the restore in its finally block.
		/// </summary>
		private struct ChangedMapParams
		{
			public bool ZoomRectChangedEventEnabled;
			public bool ScaleChanged;
			public Map Map;

		}

		#region component designer generated code
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
            if( disposing )
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MapScaleContentControl));
            this.label1 = new System.Windows.Forms.Label();
            this.cbType = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.cbMapUnits = new System.Windows.Forms.ComboBox();
            this.cbLayoutUnits = new System.Windows.Forms.ComboBox();
            this.cbScale = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.MapScaleComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.foreBackColorSelector1 = new SymeLor.GeoMarketing.Gui.ForeBackColorSelector();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.tbMap = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // cbType
            // 
            resources.ApplyResources(this.cbType, "cbType");
            this.cbType.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.cbType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbType.FormattingEnabled = true;
            this.cbType.Name = "cbType";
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
            // cbMapUnits
            // 
            resources.ApplyResources(this.cbMapUnits, "cbMapUnits");
            this.cbMapUnits.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbMapUnits.FormattingEnabled = true;
            this.cbMapUnits.Name = "cbMapUnits";
            // 
            // cbLayoutUnits
            // 
            resources.ApplyResources(this.cbLayoutUnits, "cbLayoutUnits");
            this.cbLayoutUnits.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbLayoutUnits.FormattingEnabled = true;
            this.cbLayoutUnits.Name = "cbLayoutUnits";
            // 
            // cbScale
            // 
            resources.ApplyResources(this.cbScale, "cbScale");
            this.cbScale.FormattingEnabled = true;
            this.cbScale.Name = "cbScale";
            this.cbScale.ScaleValue = float.NaN;
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // foreBackColorSelector1
            // 
            resources.ApplyResources(this.foreBackColorSelector1, "foreBackColorSelector1");
            this.foreBackColorSelector1.Background = System.Drawing.Color.White;
            this.foreBackColorSelector1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.foreBackColorSelector1.Foreground = System.Drawing.Color.Red;
            this.foreBackColorSelector1.Name = "foreBackColorSelector1";
            // 
            // tbMap
            // 
            resources.ApplyResources(this.tbMap, "tbMap");
            this.tbMap.Name = "tbMap";
            this.tbMap.ReadOnly = true;
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // MapScaleContentControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tbMap);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.foreBackColorSelector1);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.cbScale);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.cbLayoutUnits);
            this.Controls.Add(this.cbMapUnits);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cbType);
            this.Controls.Add(this.label1);
            this.MinimumSize = new System.Drawing.Size(200, 205);
            this.Name = "MapScaleContentControl";
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
	}

	/// <summary>
	/// Summary description for MapUnitListItem.
	/// </summary>
	internal class MapUnitListItem
	{
		private GeoLengthUnit _mapUnits;

		public MapUnitListItem(GeoLengthUnit mapUnits) 
		{
			_mapUnits = mapUnits;
		}

		public GeoLengthUnit MapUnits 
		{
			get 
			{
				return _mapUnits;
			}
		}

		public override string ToString()
		{
            // The enum name is the key for the localized display text.
            return GuiManager.StringTable.Get(_mapUnits.ToString());
		}
	}

	/// <summary>
	/// Summary description for LayoutUnitListItem.
	/// </summary>
	internal class LayoutUnitListItem
	{
		
		private LayoutLengthUnit _layoutUnits;

		public LayoutUnitListItem(LayoutLengthUnit layoutUnits) 
		{
			_layoutUnits = layoutUnits;
		}

		public LayoutLengthUnit LayoutUnits 
		{
			get 
			{
				return _layoutUnits;
			}
		}

		public override string ToString()
		{
            // The enum name is the key for the localized display text.
            return GuiManager.StringTable.Get(_layoutUnits.ToString());
		}
	}
}
