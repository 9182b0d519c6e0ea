/*
 * Implements a two-level chart picker: a left list of twelve chart groups and a right list of the
 * chart types inside the selected group. initGui fills the left list with localized group names
 * and builds one fixed array of items per group, each carrying a localized caption plus the enum
 * name as a second subitem. Choosing a group refills the right list from that group's array, and
 * choosing a type parses the enum name back into a ChartType, stores it and raises ChartSelected.
 * The ChartType setter runs the same path in reverse, finding the group that holds a type and
 * selecting both rows. _InitializedIndex is shared between the setter and the group handler so
 * that a group that is already loaded is not refilled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
    internal class ChartTypeControl : UserControl
    {
        #region Public Events
        /// <summary>
        /// Handler signature for ChartSelected; it receives the type parsed from the chosen
        /// right-hand row.
        /// </summary>
        public delegate void ChartSelectedEventHandler(ChartType chartType);
        /// <summary>
        /// Raised only from listView2_SelectedIndexChanged, after _ChartType has been updated, so
        /// subscribers reading ChartType see the new value.
        /// </summary>
        public event ChartSelectedEventHandler ChartSelected;
        #endregion

        #region Private Fields
        /// <summary>
        /// One item array per group; index i must match row i of listView1 as filled in initGui,
        /// because both the setter and the group handler use a row index directly as an index into
        /// this array.
        /// </summary>
        private ListViewItem[][] _ChartGroups = new ListViewItem[12][];
        /// <summary>
        /// Group whose items are currently in listView2; -1 means no group has been loaded yet, so
        /// the first group click always fills the list.
        /// </summary>
        private int _InitializedIndex = -1;

        private ListView listView2;
        private ColumnHeader columnHeader2;
        private ListView listView1;
        private ColumnHeader columnHeader1;
        private IContainer components;
        private ImageList ilSmall;
        private ImageList ilBig;
        #endregion

        #region Public Properties
        /// <summary>
        /// Reading returns the last stored type; writing also moves both list selections to show
        /// that type.
        /// </summary>
        public ChartType ChartType
        {
            get { return _ChartType; }
            // Scans every group for an item whose enum-name subitem equals value.ToString(); the
            // first match wins and both loops stop.
            set
            {
                bool found = false;
                for (int idx = 0; idx < _ChartGroups.Length; idx++)
                {
                    foreach (ListViewItem item in _ChartGroups[idx])
                    {
                        if (item.SubItems[1].Text == value.ToString())
                        {
                            // Selects the group row and records it as loaded, so a later group
                            // selection event for the same row returns early instead of refilling
                            // and jumping to the first item.
                            listView1.Items[idx].Selected = true;
                            _InitializedIndex = idx;
                            // Refills listView2 with the group and preselects the row whose
                            // caption equals the match's caption.
                            fillListView2(idx, item.Text);

                            // Selects again by comparing each caption with the localized name of
                            // value; initGui builds captions from the same lookup, so this picks
                            // the same row fillListView2 already selected.
                            for (int n = 0; n < listView2.Items.Count; n++)
                            {
                                string s = GuiManager.StringTable.Get(value.ToString());
                                if (listView2.Items[n].Text == s)
                                {
                                    listView2.Items[n].Selected = true;
                                }
                            }

                            found = true;
                            break;
                        }
                    }
                    if (found)
                    {
                        break;
                    }
                }

                // Stored even when no group contains the value; in that case neither list
                // selection changes.
                _ChartType = value;
            }
        }
        #endregion
       
        #region CTOR
        public ChartTypeControl()
        {
            InitializeComponent();
            initGui();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Replaces the resource-loaded group rows with localized names and builds the per-group
        /// item arrays; these arrays are built once and reused on every refill.
        /// </summary>
        private void initGui()
        {
            listView1.Items.Clear();
            // The second argument is an image index into ilSmall, whose twelve images are keyed 0
            // to 11 in InitializeComponent.
            listView1.Items.Add(new ListViewItem(GuiManager.StringTable.Get("ChartName_00"), 5));
            listView1.Items.Add(new ListViewItem(GuiManager.StringTable.Get("ChartName_01"), 7));
            listView1.Items.Add(new ListViewItem(GuiManager.StringTable.Get("ChartName_02"), 8));
            listView1.Items.Add(new ListViewItem(GuiManager.StringTable.Get("ChartName_03"), 11));
            listView1.Items.Add(new ListViewItem(GuiManager.StringTable.Get("ChartName_04"), 1));
            listView1.Items.Add(new ListViewItem(GuiManager.StringTable.Get("ChartName_05"), 10));
            listView1.Items.Add(new ListViewItem(GuiManager.StringTable.Get("ChartName_06"), 2));
            listView1.Items.Add(new ListViewItem(GuiManager.StringTable.Get("ChartName_07"), 0));
            listView1.Items.Add(new ListViewItem(GuiManager.StringTable.Get("ChartName_08"), 3));
            listView1.Items.Add(new ListViewItem(GuiManager.StringTable.Get("ChartName_09"), 9));
            listView1.Items.Add(new ListViewItem(GuiManager.StringTable.Get("ChartName_10"), 4));
            listView1.Items.Add(new ListViewItem(GuiManager.StringTable.Get("ChartName_11"), 6));

            // Each item holds a localized caption in Text and the enum name in SubItems[1]; the
            // image index points into ilBig, which listView2 uses and whose keys run 0 to 52.
            ListViewItem[] arr;

            arr = new ListViewItem[6];
            arr[0] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.Diagram2D.ToString()), ChartType.Diagram2D.ToString() }, 21);
            arr[1] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.DiagramArea2D.ToString()), ChartType.DiagramArea2D.ToString() }, 22);
            arr[2] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.DiagramSpline2D.ToString()), ChartType.DiagramSpline2D.ToString() }, 23);
            arr[3] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.DiagramStackenColumn2D.ToString()), ChartType.DiagramStackenColumn2D.ToString() }, 24);
            arr[4] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.DiagramStackenCylinder2D.ToString()), ChartType.DiagramStackenCylinder2D.ToString() }, 25);
            arr[5] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.DiagramStackenBar2D.ToString()), ChartType.DiagramStackenBar2D.ToString() }, 26);
            // Group 0 matches listView1 row 0 ("ChartName_00"); each later block fills the slot
            // matching its own row.
            _ChartGroups[0] = arr;

            arr = new ListViewItem[6];
            arr[0] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.Diagram3D.ToString()), ChartType.Diagram3D.ToString() }, 29);
            arr[1] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.DiagramArea3D.ToString()), ChartType.DiagramArea3D.ToString() }, 30);
            arr[2] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.DiagramSpline3D.ToString()), ChartType.DiagramSpline3D.ToString() }, 31);
            arr[3] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.DiagramStackenColumn3D.ToString()), ChartType.DiagramStackenColumn3D.ToString() }, 32);
            arr[4] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.DiagramStackenCylinder3D.ToString()), ChartType.DiagramStackenCylinder3D.ToString() }, 33);
            arr[5] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.DiagramStackenBar3D.ToString()), ChartType.DiagramStackenBar3D.ToString() }, 34);
            _ChartGroups[1] = arr;

            arr = new ListViewItem[6];
            arr[0] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.Diagram100.ToString()), ChartType.Diagram100.ToString() }, 35);
            arr[1] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.DiagramArea100.ToString()), ChartType.DiagramArea100.ToString() }, 36);
            arr[2] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.DiagramSpline100.ToString()), ChartType.DiagramSpline100.ToString() }, 37);
            arr[3] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.DiagramStackenColumn100.ToString()), ChartType.DiagramStackenColumn100.ToString() }, 38);
            arr[4] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.DiagramStackenCylinder100.ToString()), ChartType.DiagramStackenCylinder100.ToString() }, 39);
            arr[5] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.DiagramStackenBar100.ToString()), ChartType.DiagramStackenBar100.ToString() }, 40);
            _ChartGroups[2] = arr;

            arr = new ListViewItem[4];
            arr[0] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.DiagramRadar.ToString()), ChartType.DiagramRadar.ToString() }, 51);
            arr[1] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.DiagramRadarArea.ToString()), ChartType.DiagramRadarArea.ToString() }, 49);
            arr[2] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.DiagramRadarLine.ToString()), ChartType.DiagramRadarLine.ToString() }, 50);
            arr[3] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.DiagramRadarColumn.ToString()), ChartType.DiagramRadarColumn.ToString() }, 48);
            _ChartGroups[3] = arr;

            arr = new ListViewItem[8];
            arr[0] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.Value.ToString()), ChartType.Value.ToString() }, 5);
            arr[1] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.ValueArea.ToString()), ChartType.ValueArea.ToString() }, 6);
            arr[2] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.ValueBar.ToString()), ChartType.ValueBar.ToString() }, 7);
            arr[3] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.ValueStackenBar.ToString()), ChartType.ValueStackenBar.ToString() }, 10);
            arr[4] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.ValueColumn.ToString()), ChartType.ValueColumn.ToString() }, 11);
            arr[5] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.ValueStackenColumn.ToString()), ChartType.ValueStackenColumn.ToString() }, 8);
            arr[6] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.ValueLine.ToString()), ChartType.ValueLine.ToString() }, 9);
            arr[7] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.ValueCylinder.ToString()), ChartType.ValueCylinder.ToString() }, 12);
            _ChartGroups[4] = arr;

            arr = new ListViewItem[7];
            arr[0] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.Value3D.ToString()), ChartType.Value3D.ToString() }, 41);
            arr[1] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.ValueArea3D.ToString()), ChartType.ValueArea3D.ToString() }, 42);
            arr[2] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.ValueBar3D.ToString()), ChartType.ValueBar3D.ToString() }, 43);
            arr[3] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.ValueStackenBar3D.ToString()), ChartType.ValueStackenBar3D.ToString() }, 44);
            arr[4] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.ValueColumn3D.ToString()), ChartType.ValueColumn3D.ToString() }, 45);
            arr[5] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.ValueStackenColumn3D.ToString()), ChartType.ValueStackenColumn3D.ToString() }, 46);
            arr[6] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.ValueCylinder3D.ToString()), ChartType.ValueCylinder3D.ToString() }, 47);
            _ChartGroups[5] = arr;

            arr = new ListViewItem[4];
            arr[0] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.GridBar.ToString()), ChartType.GridBar.ToString() }, 14);
            arr[1] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.GridColumn.ToString()), ChartType.GridColumn.ToString() }, 13);
            arr[2] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.GridProgress.ToString()), ChartType.GridProgress.ToString() }, 16);
            arr[3] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.GridIcon.ToString()), ChartType.GridIcon.ToString() }, 15);
            _ChartGroups[6] = arr;

            arr = new ListViewItem[5];
            arr[0] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.MapBubble.ToString()), ChartType.MapBubble.ToString() }, 0);
            arr[1] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.MapPie.ToString()), ChartType.MapPie.ToString() }, 1);
            arr[2] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.MapRadar.ToString()), ChartType.MapRadar.ToString() }, 2);
            arr[3] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.MapBar.ToString()), ChartType.MapBar.ToString() }, 3);
            arr[4] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.MapThermometer.ToString()), ChartType.MapThermometer.ToString() }, 4);
            _ChartGroups[7] = arr;

            arr = new ListViewItem[2];
            arr[0] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.FlowMapArrow.ToString()), ChartType.FlowMapArrow.ToString() }, 17);
            arr[1] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.FlowMapRoute.ToString()), ChartType.FlowMapRoute.ToString() }, 18);
            _ChartGroups[8] = arr;

            arr = new ListViewItem[1];
            // A single-item group; choosing its row therefore always selects this one type.
            arr[0] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.CsvData.ToString()), ChartType.CsvData.ToString() }, 52);
            _ChartGroups[9] = arr;

            arr = new ListViewItem[2];
            arr[0] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.NetworkPie.ToString()), ChartType.NetworkPie.ToString() }, 19);
            arr[1] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.NetworkLine.ToString()), ChartType.NetworkLine.ToString() }, 20);
            _ChartGroups[10] = arr;

            arr = new ListViewItem[2];
            arr[0] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.MapPoints.ToString()), ChartType.MapPoints.ToString() }, 27);
            arr[1] = new ListViewItem(new string[] { GuiManager.StringTable.Get(ChartType.MapPoints3D.ToString()), ChartType.MapPoints3D.ToString() }, 28);
            _ChartGroups[11] = arr;
        }

        /// <summary>
        /// Handles a click on a group row and loads that group's types, selecting the first one.
        /// </summary>
        private void listView1_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // During a selection change the list can briefly have nothing selected; that state
                // is ignored, so the previous group stays shown.
                if (listView1.SelectedIndices.Count > 0)
                {
                    int selIndex = listView1.SelectedIndices[0];
                    // Returning here keeps the current type selection when the already-loaded
                    // group is reselected, for example right after the ChartType setter.
                    if (selIndex == _InitializedIndex)
                    {
                        return;
                    }

                    _InitializedIndex = selIndex;
                    fillListView2(selIndex, "");

                    // Selecting the first row makes listView2 report a selection change, which in
                    // turn updates _ChartType and raises ChartSelected for that type.
                    if (listView2.Items.Count > 0)
                    {
                        listView2.Items[0].Selected = true;
                    }
                }
            }
            catch (Exception fail)
            {
                GuiTools.HandleUnexpectedException(this, fail);
            }
        }

        /// <summary>
        /// Shows group groupNumber in listView2, selects the item whose caption equals selectedItem
        /// (an empty string selects nothing), and sizes the column to the longest caption.
        /// </summary>
        private void fillListView2(int groupNumber, string selectedItem)
        {
            // The cached items are added again on each call, so clearing first removes them from
            // the list before they are re-added.
            listView2.Items.Clear();
            int maxSize = 0;

            foreach (ListViewItem item in _ChartGroups[groupNumber])
            {
                listView2.Items.Add(item);

                if (item.Text == selectedItem)
                {
                    item.Selected = true;
                }

                if (maxSize < item.Text.Length)
                {
                    maxSize = item.Text.Length;
                }
            }

            // Chooses between two fixed widths: a 30-character caption gives 250, a 20-character
            // one gives 150. listView2_Resize overwrites this width whenever the list is resized.
            if (maxSize > 25)
            {
                listView2.Columns[0].Width = 250;
            }
            else
            {
                listView2.Columns[0].Width = 150;
            }
        }

        #endregion

        #region Private Fields
        /// <summary>
        /// Last chosen or assigned type; it keeps the enum's default value until the setter runs or
        /// the user picks a row.
        /// </summary>
        private ChartType _ChartType;
        #endregion

        /// <summary>
        /// Disposes the container that owns both image lists before the base control disposes
        /// itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the two lists and their image lists from the form's resources, loads the twelve
        /// resource group rows (keys "listView1.Items", then "listView1.Items1" to
        /// "listView1.Items11") that initGui later replaces, assigns ilBig to the type list and
        /// ilSmall to the group list, and wires the selection, resize and Load handlers.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ChartTypeControl));
            listView2 = new ListView();
            columnHeader2 = new ColumnHeader();
            ilBig = new ImageList(components);
            listView1 = new ListView();
            columnHeader1 = new ColumnHeader();
            ilSmall = new ImageList(components);
            SuspendLayout();

            resources.ApplyResources(listView2, "listView2");
            listView2.Columns.AddRange(new ColumnHeader[] { columnHeader2 });
            listView2.HeaderStyle = ColumnHeaderStyle.None;
            listView2.HideSelection = false;
            listView2.MultiSelect = false;
            listView2.Name = "listView2";
            listView2.SmallImageList = ilBig;
            listView2.UseCompatibleStateImageBehavior = false;
            listView2.View = View.Details;
            listView2.Resize += new EventHandler(listView2_Resize);
            listView2.SelectedIndexChanged += new EventHandler(listView2_SelectedIndexChanged);

            resources.ApplyResources(columnHeader2, "columnHeader2");

            ilBig.ImageStream = (ImageListStreamer)resources.GetObject("ilBig.ImageStream");
            ilBig.TransparentColor = Color.Transparent;
            for (int idx = 0; idx <= 52; idx++)
            {
                ilBig.Images.SetKeyName(idx, "");
            }

            resources.ApplyResources(listView1, "listView1");
            listView1.Columns.AddRange(new ColumnHeader[] { columnHeader1 });
            listView1.FullRowSelect = true;
            listView1.HeaderStyle = ColumnHeaderStyle.None;
            listView1.HideSelection = false;
            ListViewItem[] resourceItems = new ListViewItem[12];
            resourceItems[0] = (ListViewItem)resources.GetObject("listView1.Items");
            for (int idx = 1; idx < resourceItems.Length; idx++)
            {
                resourceItems[idx] = (ListViewItem)resources.GetObject("listView1.Items" + idx);
            }
            listView1.Items.AddRange(resourceItems);
            listView1.MultiSelect = false;
            listView1.Name = "listView1";
            listView1.SmallImageList = ilSmall;
            listView1.UseCompatibleStateImageBehavior = false;
            listView1.View = View.Details;
            listView1.Resize += new EventHandler(listView1_Resize);
            listView1.SelectedIndexChanged += new EventHandler(listView1_SelectedIndexChanged);

            resources.ApplyResources(columnHeader1, "columnHeader1");

            ilSmall.ImageStream = (ImageListStreamer)resources.GetObject("ilSmall.ImageStream");
            ilSmall.TransparentColor = Color.Transparent;
            for (int idx = 0; idx <= 11; idx++)
            {
                ilSmall.Images.SetKeyName(idx, "");
            }

            Controls.Add(listView2);
            Controls.Add(listView1);
            Name = "ChartTypeControl";
            resources.ApplyResources(this, "$this");
            Load += new EventHandler(ChartTypeControl_Load);
            ResumeLayout(false);
        }

        /// <summary>
        /// Converts the chosen row back into a ChartType and notifies subscribers.
        /// </summary>
        private void listView2_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // An empty selection happens while the selection moves between rows; returning
                // here avoids reading SubItems of a missing item.
                if (listView2.SelectedItems.Count == 0)
                {
                    return;
                }

                // Parses the enum-name subitem rather than the localized caption, so the result
                // does not depend on the UI language; the field is set directly to avoid the
                // property setter's search and reselection.
                _ChartType = (ChartType)Enum.Parse(typeof(ChartType), listView2.SelectedItems[0].SubItems[1].Text);
                if (ChartSelected != null)
                {
                    ChartSelected(_ChartType);
                }
            }
            catch (Exception fail)
            {
                GuiTools.HandleUnexpectedException(this, fail);
            }

        }

        /// <summary>
        /// When the control is first loaded, scrolls any rows preselected through the ChartType
        /// setter into view.
        /// </summary>
        private void ChartTypeControl_Load(object sender, EventArgs e)
        {
            try
            {
                if (listView1.SelectedItems.Count > 0)
                {
                    listView1.SelectedItems[0].EnsureVisible();
                }
                if (listView2.SelectedItems.Count > 0)
                {
                    listView2.SelectedItems[0].EnsureVisible();
                }
            }
            catch (Exception fail)
            {
                GuiTools.HandleUnexpectedException(this, fail);
            }
        }

        /// <summary>
        /// Stretches the single column to the list's client width; for example, with a width of
        /// 200, a scrollbar width of 17 and a 3D border width of 2, it becomes 200 - 17 - 4 = 179.
        /// </summary>
        private void listView1_Resize(object sender, EventArgs e)
        {
            try
            {
                listView1.Columns[0].Width = listView1.Width - SystemInformation.VerticalScrollBarWidth - 2 * SystemInformation.Border3DSize.Width;
            }
            catch (Exception fail)
            {
                GuiTools.HandleUnexpectedException(this, fail);
            }
        }

        /// <summary>
        /// Same sizing as the group list; it replaces the 150 or 250 width chosen in fillListView2
        /// each time the list is resized.
        /// </summary>
        private void listView2_Resize(object sender, EventArgs e)
        {
            try
            {
                listView2.Columns[0].Width = listView2.Width - SystemInformation.VerticalScrollBarWidth - 2 * SystemInformation.Border3DSize.Width;
            }
            catch (Exception fail)
            {
                GuiTools.HandleUnexpectedException(this, fail);
            }
        }

    }
}
