/*
 * A WinForms user control that pairs a column of the given map layer (right list, target) with a
 * column of another point layer on the same map (combo box plus left list, location).
 * Init(MapLayer) must run first: it fills the target columns and the layer choices, and selecting
 * a layer fills the location columns through the combo box handler. Init(string, string, string)
 * then restores a saved pairing. Parallel ArrayLists keep each item's key at the same index as its
 * displayed name. The _Initializing flag holds back MatchingChanged while the code changes
 * selections, and the Update methods rebuild the lists after project, map or column changes while
 * keeping earlier selections where they still exist.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using Infragistics.Win;
using Infragistics.Win.UltraWinGrid;

using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls
{
	/// <summary>
	/// Summary description for MatchLocationControl.
	/// </summary>
	internal class MatchLocationControl : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.ComboBox cbLocationLayer;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ListBox lbLocation;
		private System.Windows.Forms.ListBox lbTarget;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Key of each combo box entry, at the same index as its displayed name; the "" key stands
		/// for the no-locations entry.
		/// </summary>
		private ArrayList _LayerKeys = new ArrayList();
		private ArrayList _TargetColumnKeys = new ArrayList();
		private ArrayList _LocationColumnKeys = new ArrayList();
		private MapLayer _MapLayer = null;
		private bool _ShowNoLocations;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ToolTip toolTip1;
		/// <summary>
		/// While true, fireMatchingChanged does nothing, so selection changes made by code do not
		/// raise MatchingChanged.
		/// </summary>
		private bool _Initializing;

		public event EventHandler MatchingChanged;

		/// <summary>
		/// Read by initLocationLayers, so it must be set before Init(MapLayer) to have any effect
		/// on the layer list.
		/// </summary>
		public bool ShowNoLocation
		{
			get
			{
				return _ShowNoLocations;
			}
			set
			{
				_ShowNoLocations = value;
			}
		}

		public string LocationLayerKey
		{
			get
			{
				// Returns "" both when nothing is selected and when the no-locations entry is
				// selected, so callers cannot tell these apart.
				if(cbLocationLayer.SelectedIndex != -1)
					return (string) _LayerKeys[cbLocationLayer.SelectedIndex];
				else
					return "";
			}

			set
			{
				// An unknown key leaves the current selection as it is. A matching key changes the
				// index, which runs the combo box handler and reloads the location columns.
				for(int i=0;i<_LayerKeys.Count;i++)
				{
					if((string) _LayerKeys[i]== value)
					{
						cbLocationLayer.SelectedIndex = i;
						return;
					}
				}
			}
		}

		public string LocationColumnKey
		{
			get
			{
				// When no location column is selected, this fixed sentinel string is returned
				// instead of a key; Init(string, string, string) compares against the same text.
				if(lbLocation.SelectedIndex != -1)
					return  (string) _LocationColumnKeys[lbLocation.SelectedIndex];
				else
					return "-2147483648";
			}

			set
			{
				for(int i=0;i<_LocationColumnKeys.Count;i++)
				{
					if((string) _LocationColumnKeys[i]== value)
					{
						lbLocation.SelectedIndex = i;
						return;
					}
				}
			}
		}

		public string TargetColumnKey
		{
			get
			{
				if(lbTarget.SelectedIndex != -1)
					return  (string) _TargetColumnKeys[lbTarget.SelectedIndex];
				else
					return "";
			}

			set
			{
				for(int i=0;i<_TargetColumnKeys.Count;i++)
				{
					if((string) _TargetColumnKeys[i]== value)
					{
						lbTarget.SelectedIndex = i;
						return;
					}
				}
			}
		}

		public MapLayer MapLayer
		{
			get
			{
				return _MapLayer;
			}
		}

		public MatchLocationControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Returns false for a null layer or when no layer can be chosen. With ShowNoLocation on,
		/// the "" entry makes the layer count at least one, so only a null layer gives false.
		/// </summary>
		public bool Init(MapLayer mapLayer)
		{
			if(mapLayer == null) return false;

			_Initializing = true;
			_MapLayer= mapLayer;

			textBox1.Text = _MapLayer.Layer.Name;

			// -- Target grid
			_LocationColumnKeys.Clear();
			lbLocation.Items.Clear();
			initTargetColumns();

			// -- Location layers
			initLocationLayers();
			if(_LayerKeys.Count == 0) 
			{
				_Initializing = false;
				return false;
			}

			// Selecting index 0 runs the handler while _Initializing is true, so the location
			// columns are filled without raising MatchingChanged.
			cbLocationLayer.SelectedIndex = 0;
			_Initializing = false;
			return true;
		}

		/// <summary>
		/// Expects Init(MapLayer) to have succeeded, because index 0 of the combo box and of the
		/// target list is selected without a check. Returns true when a saved key could not be
		/// restored. The layer is chosen first because choosing it reloads the location list that
		/// the column lookup then searches.
		/// </summary>
		public bool Init(string locationLayerKey, string locationColumnKey, string matchColumnKey)
		{
			bool missing = false;

			_Initializing = true;

			// -- Choose location layer and location column
			if(_ShowNoLocations)
			{
				// -- Choose nolocation,or layer with location column
				if(locationLayerKey == "")
				{
					cbLocationLayer.SelectedIndex = 0;
				}
				else
				{
					if(_LayerKeys.Contains(locationLayerKey))
					{
						cbLocationLayer.SelectedIndex = _LayerKeys.IndexOf(locationLayerKey);
					}
					else
					{
						// -- Add error
						cbLocationLayer.SelectedIndex = 0;
						missing = true;
					}
				}

				// In no-location mode the sentinel means no column was saved, so the location list
				// is left as the layer selection set it.
				if(locationColumnKey != "-2147483648")
				{	
					// -- Location column layer
					if(_LocationColumnKeys.Contains(locationColumnKey))
					{
						lbLocation.SelectedIndex = _LocationColumnKeys.IndexOf(locationColumnKey);
					}
					else
					{
						// -- Add error
						if(lbLocation.Items.Count > 0 )
							lbLocation.SelectedIndex = 0;
						missing = true;
					}
				}
			}
			else
			{
				// -- Choose layer with location column
				if(locationLayerKey == "")
				{
					// -- Add error
					cbLocationLayer.SelectedIndex = 0;
					missing = true;
				}
				else
				{
					if(_LayerKeys.Contains(locationLayerKey))
					{
						cbLocationLayer.SelectedIndex = _LayerKeys.IndexOf(locationLayerKey);
					}
					else
					{
						// -- Add error
						missing = true;
						cbLocationLayer.SelectedIndex = 0;
					}
				}

				// Without the no-location mode a location column is required, so the sentinel
				// counts as missing.
				if(locationColumnKey == "-2147483648")
				{
					// -- Add error
					if(lbLocation.Items.Count > 0 )
						lbLocation.SelectedIndex = 0;
					missing = true;
				}
				else
				{
					// -- Location column layer
					if(_LocationColumnKeys.Contains(locationColumnKey))
					{
						lbLocation.SelectedIndex = _LocationColumnKeys.IndexOf(locationColumnKey);
					}
					else
					{
						// -- Add error
						if(lbLocation.Items.Count > 0 )
							lbLocation.SelectedIndex = 0;
						missing = true;
					}
				}
			}

			// -- Match column
			if(matchColumnKey == "-2147483648")
			{
				// -- Add error
				lbTarget.SelectedIndex = 0;
				missing = true;
			}
			else
			{
				// An unknown match key falls back to the first target column without setting
				// missing.
				if(_TargetColumnKeys.Contains(matchColumnKey))
					lbTarget.SelectedIndex = _TargetColumnKeys.IndexOf(matchColumnKey);
				else
				{
					lbTarget.SelectedIndex = 0;
				}
			}

			_Initializing = false;
			// Raised once here, after all selections are made, instead of once for each change.
			fireMatchingChanged();

			return missing;
		}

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

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MatchLocationControl));
			this.cbLocationLayer = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.lbLocation = new System.Windows.Forms.ListBox();
			this.lbTarget = new System.Windows.Forms.ListBox();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// cbLocationLayer
			// 
			this.cbLocationLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbLocationLayer.DropDownWidth = 200;
			resources.ApplyResources(this.cbLocationLayer, "cbLocationLayer");
			this.cbLocationLayer.Name = "cbLocationLayer";
			this.cbLocationLayer.SelectedIndexChanged += new System.EventHandler(this.cbLocationLayer_SelectedIndexChanged);
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// lbLocation
			// 
			resources.ApplyResources(this.lbLocation, "lbLocation");
			this.lbLocation.Name = "lbLocation";
			this.lbLocation.SelectedIndexChanged += new System.EventHandler(this.lbLocation_SelectedIndexChanged);
			// 
			// lbTarget
			// 
			resources.ApplyResources(this.lbTarget, "lbTarget");
			this.lbTarget.Name = "lbTarget";
			this.lbTarget.SelectedIndexChanged += new System.EventHandler(this.lbTarget_SelectedIndexChanged);
			// 
			// textBox1
			// 
			resources.ApplyResources(this.textBox1, "textBox1");
			this.textBox1.Name = "textBox1";
			this.textBox1.ReadOnly = true;
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// MatchLocationControl
			// 
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.lbTarget);
			this.Controls.Add(this.lbLocation);
			this.Controls.Add(this.cbLocationLayer);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label1);
			this.MinimumSize = new System.Drawing.Size(232, 180);
			this.Name = "MatchLocationControl";
			resources.ApplyResources(this, "$this");
			this.Resize += new System.EventHandler(this.MatchLocationControl_Resize);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Splits the width into two halves. For example, a width of 232 gives halves of 115 and
		/// places the right-hand controls at x = 117.
		/// </summary>
		private void MatchLocationControl_Resize(object sender, System.EventArgs e)
		{
			try
			{
				// -- Move right list and change its width
				int width = (this.Width /2) - 1;
				lbLocation.Width = width;
				cbLocationLayer.Width = width;
				lbTarget.Width = width;
				textBox1.Width = width;
				Point oldLocation = lbTarget.Location;
				lbTarget.Location = new Point(width +2, oldLocation.Y);
				oldLocation = textBox1.Location;
				textBox1.Location = new Point(width +2, oldLocation.Y);
				oldLocation = label1.Location;
				label1.Location = new Point(width +2, oldLocation.Y);

				// The lists stretch to 2 pixels above the bottom of the client area.
				lbLocation.Height	=  this.ClientSize.Height - lbLocation.Location.Y - 2;
				lbTarget.Height		= lbLocation.Height; 
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// When this runs while _Initializing is already true, fireChanged is false and the flag
		/// stays true on return. The caller that set the flag clears it.
		/// </summary>
		private void cbLocationLayer_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				// -- Update drop and list to locationLayer
				bool fireChanged = !_Initializing;
				_Initializing = true;

				toolTip1.SetToolTip(cbLocationLayer, cbLocationLayer.Text);
				toolTip1.SetToolTip(textBox1, textBox1.Text);

				lbLocation.Items.Clear();
				_LocationColumnKeys.Clear();

				// The no-locations entry has no columns, so the location list stays empty.
				if(cbLocationLayer.SelectedIndex >= 0 && "".Equals(_LayerKeys[cbLocationLayer.SelectedIndex])) 
				{
					if(fireChanged) 
					{
						_Initializing = false;
						fireMatchingChanged();
					}
					return;
				}

				if(cbLocationLayer.SelectedIndex > -1)
				{
					initLocationLayerColumns();
					// The first column is selected automatically. The lbLocation handler returns
					// early because _Initializing is still true, so MatchingChanged is raised only
					// once below.
					if(lbLocation.Items.Count > 0 )	
					{
						lbLocation.SelectedIndex = 0;
						if(fireChanged) 
						{
							_Initializing = false;
							fireMatchingChanged();
						}
						return;
					}
				}
				if(fireChanged) 
				{
					_Initializing = false;
					fireMatchingChanged();
				}

			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Map layers are added in reverse order, so the last layer in the map's list appears
		/// first, after the optional no-locations entry.
		/// </summary>
		private void initLocationLayers() 
		{
			_LayerKeys.Clear();
			cbLocationLayer.Items.Clear();

			// if (show noLocations) add NoLocationItem to list and drop
			if (_ShowNoLocations) 
			{
				_LayerKeys.Add("");
				cbLocationLayer.Items.Add(GuiManager.StringTable.Get("NoLocations"));
			}

			// Add all Point-Layers to list and drop
			for (int i= _MapLayer.Map.MapLayers.Count - 1; i >= 0; i--)
			{
				MapLayer mapLayer = _MapLayer.Map.MapLayers[i];
				if(mapLayer.Layer.Type == LayerType.Point)
				{
					// The control's own layer is left out, so it cannot be matched against itself.
					if(mapLayer.Key != _MapLayer.Key)
					{
						cbLocationLayer.Items.Add(mapLayer.Layer.Name);
						_LayerKeys.Add(mapLayer.Layer.Key);
					}
				}
			}
		}	

		private void initLocationLayerColumns()
		{
			// Looks the layer up by the selected key, so a real layer must be selected and not the
			// no-locations entry.
			Layer loc = _MapLayer.Layer.Project.Layers[LocationLayerKey];
			bool unloadLayer = false;

			// -- Init column store
			_LocationColumnKeys.Clear();
			lbLocation.Items.Clear();

			try
			{
				// A layer that is not open is loaded only long enough to read its columns. The
				// finally block closes it again even if reading the columns throws.
				if(!loc.IsLocalOpen)
				{
					loc.Project.LoadResource(loc);
					unloadLayer = true;
				}

				// -- Column Location
				foreach(Column col in loc.Columns) 
				{
					lbLocation.Items.Add(col.Name);
					_LocationColumnKeys.Add(col.Key);
				}
			}
			finally
			{
				if(unloadLayer)
					loc.Project.CloseResource(loc);
			}
		}

		private void initTargetColumns() 
		{
			// -- Init column store
			_TargetColumnKeys.Clear();
			lbTarget.Items.Clear();

			// -- Column Location
			foreach(Column col in _MapLayer.Layer.Columns)
			{
				lbTarget.Items.Add(col.Name);
				_TargetColumnKeys.Add(col.Key);
			}
		}

		private void fireMatchingChanged()
		{
			if (_Initializing)
				return;

			// Subscribers receive null instead of an EventArgs instance.
			if(MatchingChanged != null)
				MatchingChanged(this, null);
		}

		private void lbLocation_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				// Clearing the list sets the index to -1. That change is ignored, so only a real
				// selection raises MatchingChanged.
				if(lbLocation.SelectedIndex > -1)
					fireMatchingChanged();
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void lbTarget_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				if(lbTarget.SelectedIndex > -1)
					fireMatchingChanged();
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Returns true when the layer does not concern this control or when a column could be
		/// selected again. Returns false when the refreshed list has no columns at all.
		/// </summary>
		internal bool UpdateAfterColumnsChanged(Layer layer)
		{
			string locLayer = this.LocationLayerKey;
			// The empty key is excluded so that the no-locations entry never matches a layer.
			bool isLocLayer = locLayer != "" && locLayer.Equals(layer.Key);
			if(!isLocLayer && !_MapLayer.Layer.Equals(layer))
				return true;
			
			if(isLocLayer) 
			{
				string locCol = this.LocationColumnKey;
				initLocationLayerColumns();
				for(int i=0; i < _LocationColumnKeys.Count; i++) 
				{
					if( ((string) _LocationColumnKeys[i]) == locCol) 
					{
						// When the previous column is found again, the flag keeps the event from
						// firing, because the pairing has not changed.
						_Initializing = true;
						lbLocation.SelectedIndex = i;
						_Initializing = false;
						break;
					}
				}
				if(lbLocation.SelectedIndex == -1) 
				{
					if(lbLocation.Items.Count > 0) 
					{
						_Initializing = true;
						lbLocation.SelectedIndex = 0;
						_Initializing = false;
						fireMatchingChanged();
					}
					else 
					{
						return false;
					}
				}
				return true;
			}

			// The control's own layer is never offered as a location layer, so at most one of the
			// two branches applies.
			if(_MapLayer.Layer.Equals(layer)) 
			{
				string targetCol = this.TargetColumnKey;
				initTargetColumns();
				for(int i=0; i < _TargetColumnKeys.Count; i++) 
				{
					if( ((string) _TargetColumnKeys[i]) == targetCol) 
					{
						_Initializing = true;
						lbTarget.SelectedIndex = i;
						_Initializing = false;
						break;
					}
				}
				if(lbTarget.SelectedIndex == -1) 
				{
					if(lbTarget.Items.Count > 0) 
					{
						_Initializing = true;
						lbTarget.SelectedIndex = 0;
						_Initializing = false;
						fireMatchingChanged();
					}
					else 
					{
						return false;
					}
				}
				return true;
			}

			return true;
		}

		internal bool UpdateAfterProjectContentChanged()
		{
			return updateAfterProjectOrMapContentChanged();
		}

		public bool UpdateAfterMapContentChanged(Map map)
		{
			if(!_MapLayer.Map.Equals(map))
				return true;

			return updateAfterProjectOrMapContentChanged();
		}

		/// <summary>
		/// If the selected location layer no longer exists in the project, the control starts over
		/// with Init(MapLayer) and only the target column is restored. Otherwise the layer list is
		/// rebuilt and the earlier layer and column are selected again.
		/// </summary>
		internal bool updateAfterProjectOrMapContentChanged()
		{
			string locLayer = this.LocationLayerKey;
			string locCol = this.LocationColumnKey;

			// -- Location layer must exist
			if(locLayer != "" && !_MapLayer.Layer.Project.Layers.Exist(locLayer))
			{
				string targetCol = this.TargetColumnKey;
				bool result = this.Init(_MapLayer);
				_Initializing = true;
				this.TargetColumnKey = targetCol;
				_Initializing = false;
				fireMatchingChanged();
				return result;
			}

			// -- Update location layers
			initLocationLayers();
			// Reselecting the layer runs the combo box handler with the flag set, which reloads
			// the location columns without raising the event.
			_Initializing = true;
			for(int i=0; i < _LayerKeys.Count; i++) 
			{
				if( ((string) _LayerKeys[i]) == locLayer) 
				{
					cbLocationLayer.SelectedIndex = i;
					break;
				}
			}
			
			// -- Update location columns
			if(locLayer != "") 
			{
				// The list searched here is the one the combo box handler has just reloaded for
				// the reselected layer.
				for(int i=0; i < _LocationColumnKeys.Count; i++) 
				{
					if( ((string) _LocationColumnKeys[i]) == locCol) 
					{
						lbLocation.SelectedIndex = i;
						break;
					}
				}
				if(lbLocation.SelectedIndex == -1) 
				{
					if(lbLocation.Items.Count > 0) 
					{
						lbLocation.SelectedIndex = 0;
					}
					else
					{
						_Initializing = false;
						fireMatchingChanged();
						return false;
					}
				}
			}

			// A single MatchingChanged is raised after the whole rebuild.
			_Initializing = false;
			fireMatchingChanged();
			return true;
		}
	}
}
