using System;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Presentations.Charts.Version_15
{
    /// <summary>
    /// The list of chart types a data series can take, each shown with its image. The data series
    /// dialog fills it (Init) and reads the chosen entry back.
    /// </summary>
    internal class ChooseDataSeriesTypeControl : UserControl
    {
        private ListView lvTypes;

        public ChooseDataSeriesTypeControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// One entry per display string, with the image of the same index in imageKeys.
        /// indexOfSelected is selected; an index outside the list selects nothing.
        /// </summary>
        public void Init(string[] displayStrings, string[] imageKeys, ImageList imageList, int indexOfSelected)
        {
            lvTypes.BeginUpdate();
            lvTypes.Items.Clear();
            lvTypes.LargeImageList = imageList;
            lvTypes.SmallImageList = imageList;
            for (int i = 0; i < displayStrings.Length; i++)
            {
                ListViewItem item = new ListViewItem(displayStrings[i]);
                if (imageKeys != null && i < imageKeys.Length)
                    item.ImageKey = imageKeys[i];
                lvTypes.Items.Add(item);
            }
            if (indexOfSelected >= 0 && indexOfSelected < lvTypes.Items.Count)
            {
                lvTypes.Items[indexOfSelected].Selected = true;
                lvTypes.Items[indexOfSelected].Focused = true;
                lvTypes.EnsureVisible(indexOfSelected);
            }
            lvTypes.EndUpdate();
        }

        /// <summary>
        /// The selected entry, or null.
        /// </summary>
        public ListViewItem SelectedItem
        {
            get { return lvTypes.SelectedItems.Count > 0 ? lvTypes.SelectedItems[0] : null; }
        }

        /// <summary>
        /// The index of the selected entry in the order of Init, or -1.
        /// </summary>
        public int SelectedIndex
        {
            get { return lvTypes.SelectedIndices.Count > 0 ? lvTypes.SelectedIndices[0] : -1; }
        }

        public void Clear()
        {
            lvTypes.Items.Clear();
        }

        private void InitializeComponent()
        {
            this.lvTypes = new ListView();
            this.SuspendLayout();
            // 
            // lvTypes
            // 
            this.lvTypes.Dock = DockStyle.Fill;
            this.lvTypes.HideSelection = false;
            this.lvTypes.MultiSelect = false;
            this.lvTypes.View = View.LargeIcon;
            this.lvTypes.Name = "lvTypes";
            // 
            // ChooseDataSeriesTypeControl
            // 
            this.Controls.Add(this.lvTypes);
            this.Name = "ChooseDataSeriesTypeControl";
            this.ResumeLayout(false);
        }
    }
}
