/*
 * Lets the user pair a column of a point layer with a column of the given map layer, and raises
 * MatchingChanged when that pairing changes. Init(mapLayer) fills the target column list and the
 * list of candidate point layers. Init(string, string, string) then restores a stored choice by
 * key. Selecting a layer in the combo box reloads the location column list, and each selection
 * change ends in fireMatchingChanged, which stays silent while _Initializing is set. Each list box
 * and the combo box has a parallel ArrayList of keys, so index i in a control maps to the key at
 * index i.
 */
namespace SymeLor.GeoMarketing.DistrictApi
{
    using SymeLor.GeoMarketing.Api;
    using SymeLor.GeoMarketing.Gui;
    using SymeLor.GeoMarketing.Interfaces;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;

    internal class MatchLocationControl : UserControl
    {
        /// <summary>
        /// Backing delegate for MatchingChanged; fireMatchingChanged invokes it with this control
        /// as sender and a null EventArgs.
        /// </summary>
        private EventHandler _MatchingChanged;
        private ComboBox cbLocationLayer;
        private Label label3;
        private ListBox lbLocation;
        private ListBox lbTarget;
        private System.ComponentModel.IContainer components;
        private MapLayer _MapLayer;
        private bool _ShowNoLocations;
        private TextBox textBox1;
        private Label label1;
        /// <summary>
        /// Holds one layer resource key per combo box entry, in the same order; the no-locations
        /// entry has the key "".
        /// </summary>
        private System.Collections.ArrayList _LayerKeys = new System.Collections.ArrayList();
        /// <summary>
        /// Keys of the target layer's columns, parallel to lbTarget.Items and filled once per
        /// Init(mapLayer).
        /// </summary>
        private System.Collections.ArrayList _TargetColumnKeys = new System.Collections.ArrayList();
        /// <summary>
        /// Keys of the selected location layer's columns, parallel to lbLocation.Items and rebuilt
        /// on every layer change.
        /// </summary>
        private System.Collections.ArrayList _LocationColumnKeys = new System.Collections.ArrayList();
        private ToolTip toolTip1;
        /// <summary>
        /// True only inside Init(mapLayer), where it stops MatchingChanged from being raised while
        /// the lists are filled.
        /// </summary>
        private bool _Initializing;

        public event EventHandler MatchingChanged
        {
            // Synchronized locks on this instance, so handlers added and removed from different
            // threads do not lose each other's changes.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this._MatchingChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this._MatchingChanged -= value;
            }
        }

        public MatchLocationControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Must be called after ShowNoLocation is set, because that flag decides whether the
        /// no-locations entry is added. Returns false for a null layer, or when the combo box ends
        /// up empty, which can only happen with ShowNoLocation off and no other point layer on the
        /// map.
        /// </summary>
        public bool Init(SymeLor.GeoMarketing.Api.MapLayer mapLayer)
        {
            if (mapLayer != null)
            {
                this._Initializing = true;
                this._MapLayer = mapLayer;
                this.textBox1.Text = ((ProjectResource)this._MapLayer.Layer).Name;
                // Keys and control items are cleared together so the parallel lists stay aligned.
                this._LayerKeys.Clear();
                this._TargetColumnKeys.Clear();
                this._LocationColumnKeys.Clear();
                this.cbLocationLayer.Items.Clear();
                this.lbLocation.Items.Clear();
                this.lbTarget.Items.Clear();
                foreach (Column column in this._MapLayer.Layer.Columns)
                {
                    this.lbTarget.Items.Add(column.Name);
                    this._TargetColumnKeys.Add(column.Key);
                }
                if (this._ShowNoLocations)
                {
                    // Added before any layer, so the no-locations entry is index 0 whenever it is
                    // shown.
                    this._LayerKeys.Add("");
                    this.cbLocationLayer.Items.Add(DistrictManager.StringTable.Get("NoLocations", new object[0]));
                }
                MapLayer layer = null;
                // Walks from the last map layer down, so the last layer is listed first. Only
                // point layers (the locations) other than this control's own layer are offered.
                for (int i = ((MapElement)this._MapLayer).Map.MapLayers.Count - 1; i >= 0; i--)
                {
                    layer = ((MapElement)this._MapLayer).Map.MapLayers[i];
                    // The own layer is excluded by its map element key, while _LayerKeys stores
                    // the layer's resource key, which cbLocationLayer_SelectedIndexChanged uses to
                    // look the layer up in the project.
                    if ((layer.Layer.Type == SymeLor.GeoMarketing.Api.LayerType.Point) && (((MapElement)layer).Key != ((MapElement)this._MapLayer).Key))
                    {
                        this.cbLocationLayer.Items.Add(((ProjectResource)layer.Layer).Name);
                        this._LayerKeys.Add(((ProjectResource)layer.Layer).Key);
                    }
                }
                if (this._LayerKeys.Count == 0)
                {
                    this._Initializing = false;
                    return false;
                }
                // Runs cbLocationLayer_SelectedIndexChanged, which fills the location columns;
                // MatchingChanged is not raised because _Initializing is still true.
                this.cbLocationLayer.SelectedIndex = 0;
                this._Initializing = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Restores a stored choice after Init(mapLayer). The layer is selected before the location
        /// column because a layer change rebuilds lbLocation. A key that is not found gives IndexOf
        /// -1, which clears that selection. "-2147483648" is the value LocationColumnKey returns
        /// when nothing is selected and is read here as no stored column. Returns true when a
        /// default replaced a stored key; with ShowNoLocation on, only the target column can set
        /// it.
        /// </summary>
        public bool Init(string layerKey, string locationColumnKey, string matchColumnKey)
        {
            bool usedDefault = false;
            if (this._ShowNoLocations)
            {
                // With ShowNoLocation on, index 0 is the no-locations entry, so an empty key
                // selects it and counts as a stored choice.
                if (layerKey == "")
                {
                    this.cbLocationLayer.SelectedIndex = 0;
                }
                else
                {
                    this.cbLocationLayer.SelectedIndex = this._LayerKeys.IndexOf(layerKey);
                }
                // Without a stored column, lbLocation keeps whatever selection the layer change
                // left.
                if (locationColumnKey != "-2147483648")
                {
                    this.lbLocation.SelectedIndex = this._LocationColumnKeys.IndexOf(locationColumnKey);
                }
            }
            else
            {
                // Without ShowNoLocation, an empty key falls back to the first point layer and is
                // reported as a default.
                if (layerKey == "")
                {
                    this.cbLocationLayer.SelectedIndex = 0;
                    usedDefault = true;
                }
                else
                {
                    this.cbLocationLayer.SelectedIndex = this._LayerKeys.IndexOf(layerKey);
                }
                if (locationColumnKey == "-2147483648")
                {
                    this.lbLocation.SelectedIndex = 0;
                    usedDefault = true;
                }
                else
                {
                    this.lbLocation.SelectedIndex = this._LocationColumnKeys.IndexOf(locationColumnKey);
                }
            }
            // Example: Init("", "-2147483648", "-2147483648") with ShowNoLocation off selects the
            // first layer, its first column and the first target column, and returns true.
            if (matchColumnKey == "-2147483648")
            {
                this.lbTarget.SelectedIndex = 0;
                usedDefault = true;
                return usedDefault;
            }
            this.lbTarget.SelectedIndex = this._TargetColumnKeys.IndexOf(matchColumnKey);
            return usedDefault;
        }

        protected override void Dispose(bool disposing)
        {
            if ((disposing && (this.components != null))) { this.components.Dispose(); }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Wires both list boxes to the shared tooltip handlers; sizes and positions come from the
        /// resource file, and MatchLocationControl_Resize adjusts them later.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MatchLocationControl));
            this.cbLocationLayer = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.lbLocation = new System.Windows.Forms.ListBox();
            this.lbTarget = new System.Windows.Forms.ListBox();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            this.cbLocationLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.cbLocationLayer, "cbLocationLayer");
            this.cbLocationLayer.Name = "cbLocationLayer";
            this.cbLocationLayer.SelectedIndexChanged += new System.EventHandler(this.cbLocationLayer_SelectedIndexChanged);
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            resources.ApplyResources(this.lbLocation, "lbLocation");
            this.lbLocation.Name = "lbLocation";
            this.lbLocation.SelectedIndexChanged += new System.EventHandler(this.lbLocation_SelectedIndexChanged);
            this.lbLocation.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnAnyListBoxMouseMove);
            this.lbLocation.MouseLeave += new System.EventHandler(this.OnAnyListboxMouseLeave);
            resources.ApplyResources(this.lbTarget, "lbTarget");
            this.lbTarget.Name = "lbTarget";
            this.lbTarget.SelectedIndexChanged += new System.EventHandler(this.lbTarget_SelectedIndexChanged);
            this.lbTarget.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnAnyListBoxMouseMove);
            this.lbTarget.MouseLeave += new System.EventHandler(this.OnAnyListboxMouseLeave);
            resources.ApplyResources(this.textBox1, "textBox1");
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.lbTarget);
            this.Controls.Add(this.lbLocation);
            this.Controls.Add(this.cbLocationLayer);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label1);
            this.Name = "MatchLocationControl";
            resources.ApplyResources(this, "$this");
            this.Resize += new System.EventHandler(this.MatchLocationControl_Resize);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Read by both Init overloads; changing it after Init(mapLayer) leaves the layer list as
        /// it was built.
        /// </summary>
        public bool ShowNoLocation
        {
            get
            {
                return this._ShowNoLocations;
            }
            set
            {
                this._ShowNoLocations = value;
            }
        }

        /// <summary>
        /// Returns "" both when nothing is selected and for the no-locations entry. The setter
        /// selects the first entry whose key equals the value and leaves the selection unchanged
        /// when none matches, whereas Init clears it.
        /// </summary>
        public string LocationLayerKey
        {
            get
            {
                if (this.cbLocationLayer.SelectedIndex != -1)
                {
                    return (string)this._LayerKeys[this.cbLocationLayer.SelectedIndex];
                }
                return "";
            }
            set
            {
                for (int i = 0; i < this._LayerKeys.Count; i++)
                {
                    if (((string)this._LayerKeys[i]) == value)
                    {
                        this.cbLocationLayer.SelectedIndex = i;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns "-2147483648" when no column is selected, the value Init reads as no stored
        /// column; the setter leaves the selection unchanged for an unknown key.
        /// </summary>
        public string LocationColumnKey
        {
            get
            {
                if (this.lbLocation.SelectedIndex != -1)
                {
                    return (string)this._LocationColumnKeys[this.lbLocation.SelectedIndex];
                }
                return "-2147483648";
            }
            set
            {
                for (int i = 0; i < this._LocationColumnKeys.Count; i++)
                {
                    if ((string)this._LocationColumnKeys[i] == value)
                    {
                        this.lbLocation.SelectedIndex = i;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns "" when no target column is selected; the setter leaves the selection unchanged
        /// for an unknown key.
        /// </summary>
        public string TargetColumnKey
        {
            get
            {
                if (this.lbTarget.SelectedIndex != -1)
                {
                    return (string)this._TargetColumnKeys[this.lbTarget.SelectedIndex];
                }
                return "";
            }
            set
            {
                for (int i = 0; i < this._TargetColumnKeys.Count; i++)
                {
                    if ((string)this._TargetColumnKeys[i] == value)
                    {
                        this.lbTarget.SelectedIndex = i;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Splits the width into two columns: the combo box and location list on the left, and the
        /// target list, name box and its label on the right. Example: a width of 401 gives
        /// halfWidth 200, so the left controls get 200 pixels and the right ones 198 pixels
        /// starting at x 202, keeping their Y.
        /// </summary>
        private void MatchLocationControl_Resize(object sender, EventArgs e)
        {
            try
            {
                int halfWidth = this.Width / 2;
                this.lbLocation.Width = halfWidth;
                this.cbLocationLayer.Width = halfWidth;
                this.lbTarget.Width = halfWidth - 2;
                this.textBox1.Width = halfWidth - 2;
                Point location = this.lbTarget.Location;
                this.lbTarget.Location = new Point(halfWidth + 2, location.Y);
                location = this.textBox1.Location;
                this.textBox1.Location = new Point(halfWidth + 2, location.Y);
                location = this.label1.Location;
                this.label1.Location = new Point(halfWidth + 2, location.Y);
            }
            catch (Exception exception)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, exception);
            }
        }

        /// <summary>
        /// Rebuilds the location column list for the chosen layer, and each path leads to
        /// fireMatchingChanged: directly for the no-locations entry, an empty column list or no
        /// selection, and through lbLocation_SelectedIndexChanged when the first column gets
        /// selected.
        /// </summary>
        private void cbLocationLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                this.toolTip1.SetToolTip(this.cbLocationLayer, this.cbLocationLayer.Text);
                this.toolTip1.SetToolTip(this.textBox1, this.textBox1.Text);
                this.lbLocation.Items.Clear();
                this._LocationColumnKeys.Clear();
                if ((this.cbLocationLayer.SelectedIndex > -1) && "".Equals(this._LayerKeys[this.cbLocationLayer.SelectedIndex]))
                {
                    this.fireMatchingChanged();
                }
                else if (this.cbLocationLayer.SelectedIndex > -1)
                {
                    // Looks the layer up by its resource key in the project that owns this
                    // control's layer.
                    Layer layer = ((ProjectResource)this._MapLayer.Layer).Project.Layers[(string)this._LayerKeys[this.cbLocationLayer.SelectedIndex]];
                    // True only when this method opened the layer, so the finally block does not
                    // close a layer that was already open.
                    bool isLocalOpen = false;
                    try
                    {
                        if (!((ProjectResource)layer).IsLocalOpen)
                        {
                            ((ProjectResource)layer).Project.LoadResource((ProjectResource)layer);
                            isLocalOpen = true;
                        }
                        foreach (Column column in layer.Columns)
                        {
                            this.lbLocation.Items.Add(column.Name);
                            this._LocationColumnKeys.Add(column.Key);
                        }
                    }
                    finally
                    {
                        if (isLocalOpen)
                        {
                            ((ProjectResource)layer).Project.CloseResource((ProjectResource)layer);
                        }
                    }
                    // Selecting index 0 raises lbLocation_SelectedIndexChanged, which fires the
                    // event; an empty list has no selection to trigger that, so the event is fired
                    // directly.
                    if (this.lbLocation.Items.Count > 0)
                    {
                        this.lbLocation.SelectedIndex = 0;
                    }
                    else
                    {
                        this.fireMatchingChanged();
                    }
                }
                else
                {
                    this.fireMatchingChanged();
                }
            }
            catch (Exception exception)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, exception);
            }
        }

        /// <summary>
        /// Passes null for the EventArgs, so handlers cannot read anything from them.
        /// </summary>
        private void fireMatchingChanged()
        {
            if (!this._Initializing && this._MatchingChanged != null)
            {
                this._MatchingChanged(this, null);
            }
        }

        private void lbLocation_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Ignores the -1 state, such as after the list is cleared, so only a real
                // selection raises MatchingChanged.
                if (this.lbLocation.SelectedIndex > -1)
                {
                    this.fireMatchingChanged();
                }
            }
            catch (Exception exception)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, exception);
            }
        }

        private void lbTarget_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (this.lbTarget.SelectedIndex > -1)
                {
                    this.fireMatchingChanged();
                }
            }
            catch (Exception exception)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, exception);
            }
        }

        /// <summary>
        /// Shows the text of the item under the pointer as the list box tooltip. The bounds check
        /// rejects the no-item result of IndexFromPoint, which leaves an empty tooltip.
        /// </summary>
        private void OnAnyListBoxMouseMove(object sender, MouseEventArgs e)
        {
            string toolTip = "";
            if (sender is ListBox)
            {
                int itemIndex = ((ListBox)sender).IndexFromPoint(e.Location);
                if ((itemIndex >= 0) && (itemIndex < ((ListBox)sender).Items.Count))
                {
                    toolTip = ((ListBox)sender).Items[itemIndex].ToString();
                }
            }
            else if (sender is CheckedListBox)
            {
                int itemIndex = ((CheckedListBox)sender).IndexFromPoint(e.Location);
                if ((itemIndex >= 0) && (itemIndex < ((CheckedListBox)sender).Items.Count))
                {
                    toolTip = ((CheckedListBox)sender).Items[itemIndex].ToString();
                }
            }
            // SetToolTip is called only when the text differs, not on every mouse move.
            if (this.toolTip1.GetToolTip((Control)sender) != toolTip)
            {
                this.toolTip1.SetToolTip((Control)sender, toolTip);
            }
        }

        /// <summary>
        /// Clears the tooltip when the pointer leaves, so an item text does not stay on the list
        /// box.
        /// </summary>
        private void OnAnyListboxMouseLeave(object sender, EventArgs e)
        {
            if (this.toolTip1.GetToolTip((Control)sender) != "")
            {
                this.toolTip1.SetToolTip((Control)sender, "");
            }
        }
    }
}
