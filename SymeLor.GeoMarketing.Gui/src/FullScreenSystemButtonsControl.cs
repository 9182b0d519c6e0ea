/*
 * Provides a small bar with an expand/collapse button and a close button whose clicks are
 * forwarded to FullScreenManager. The Expanded property swaps the button image between Plus and
 * Minus, refreshes its tooltip and notifies FullScreenManager, but only when the value actually
 * changes. The nested MapComboBoxItem builds a map's display text from its layout name and its
 * position within the layout.
 */
namespace SymeLor.GeoMarketing.Gui
{
	using System.Drawing;
	using System.Windows.Forms;
	using System;
	using SymeLor.GeoMarketing.Api;

	internal partial class FullScreenSystemButtonsControl : UserControl
	{
		#region Nested type: MapComboBoxItem
		private class MapComboBoxItem
		{
			public Map Map;
			public int IndexInLayoutMapsCollection;
			public int NumberOfLayoutMaps;

			public MapComboBoxItem(Map map, int indexInLayoutMapsCollection, int numberOfLayoutMaps)
			{
				Map = map;
				IndexInLayoutMapsCollection = indexInLayoutMapsCollection;
				NumberOfLayoutMaps = numberOfLayoutMaps;
			}

			/// <summary>
			/// The text is the layout name alone when the layout has one map, and otherwise the
			/// name plus the localized map label and a one-based index; for example, index 0 of 3
			/// gives "Name (&lt;label&gt; 1)". A null Map yields an empty string.
			/// </summary>
			public override string ToString()
			{
				if (Map != null)
				{
					if (NumberOfLayoutMaps == 1)
					{
						return Map.Layout.Name;
					}

					return Map.Layout.Name + " (" + GuiManager.StringTable.Get("Fullscreen_Map") + " " + (IndexInLayoutMapsCollection + 1) + ")";
				}

				return "";
			}
		}
		#endregion

        private bool _expanded;

        public FullScreenSystemButtonsControl()
        {
            InitializeComponent();
            this.BackColor = Infragistics.Win.Office2003Colors.DockAreaGradientLight;
            btnClose.Click += Handle_btnClose_Click;
            btnExpandCollapse.Click += Handle_btnExpandCollapse_Click;
            
            // The field is set directly rather than through Expanded, so construction sends no
            // notification to FullScreenManager.
            _expanded = false;
            
            btnExpandCollapse.Image = Properties.Resources.Plus;
            toolTip1.SetToolTip(btnExpandCollapse, getExpandCollapseButtonTooltip());
            this.initStrings();
        }

        public bool Expanded
        {
            get
            {
                return _expanded;
            }
            set
            {
                if (_expanded != value)
                {
                    _expanded = value;
                    btnExpandCollapse.Image = _expanded ? Properties.Resources.Minus : Properties.Resources.Plus;
                    toolTip1.SetToolTip(btnExpandCollapse, getExpandCollapseButtonTooltip());
                    FullScreenManager.ExpandedChanged(_expanded);
                }
            }
        }
        public void SetGoToTooltip(string result)
        {
        }

        private void Handle_btnExpandCollapse_Click(object sender, EventArgs e)
        {
            this.Expanded = !this.Expanded;
        }

        private void Handle_btnClose_Click(object sender, EventArgs e)
        {
            FullScreenManager.CloseButtonClicked();
        }

        private void initStrings()
        {
            toolTip1.SetToolTip(btnClose, GuiManager.StringTable.Get("Fullscreen_Tooltip_Close"));
            toolTip1.SetToolTip(btnExpandCollapse, getExpandCollapseButtonTooltip());
        }

        private string getExpandCollapseButtonTooltip()
        {
            // The tooltip names the action the next click performs: expand while collapsed,
            // collapse while expanded.
            return (!Expanded) ? GuiManager.StringTable.Get("Fullscreen_Tooltip_Expand") : GuiManager.StringTable.Get("Fullscreen_Tooltip_Collapse");
        }

    }
}
