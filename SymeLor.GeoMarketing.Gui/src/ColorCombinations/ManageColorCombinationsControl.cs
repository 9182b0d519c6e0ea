/*
 * Lets the user edit a list of colour ramps and individual colour combinations. Selecting a list
 * entry runs updateEditors, which loads a copy of the entry into the ramp editor or the individual
 * editor and sets the type box to match; _updating is held meanwhile so those assignments do not
 * echo back. Editor changes, a new type, add, remove and reverse each replace or change the list
 * entry, and CreatePalette collects the ramps and combinations in list order. Init must run after
 * construction, because it fills the type box that updateEditors selects in by index.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.ColorCombinations
{
    /// <summary>
    /// Edits the colour combination palette: the list shows every entry of the palette, the type
    /// box and the ramp or individual editor change the selected entry, and entries can be added,
    /// removed and reversed. CreatePalette hands the edited list back; the palette itself is only
    /// written by the caller.
    /// </summary>
    internal class ManageColorCombinationsControl : UserControl
    {
        /// <summary>
        /// The entries of the type box, in their order.
        /// </summary>
        public enum ColorCombinationIndex
        {
            /// <summary>
            /// The order must match the strings Init adds to cbType, because the type box index is
            /// cast to and from this enum.
            /// </summary>
            Hls2,
            Hls3,
            Rgb2,
            Rgb3,
            TwoAreas,
            ThreeAreas,
            Mixed,
            Individual
        }

        private ColorCombinationListBox lbColorCombinations;
        private ComboBox cbType;
        private AdjustColorRampControl adjustColorRampControl1;
        private AdjustIndividualColorCombinationControl adjustIndividualColorCombinationControl1;
        private Button btnAdd;
        private Button btnRemove;
        private Button btnReverse;
        private ToolTip toolTip1;

        /// <summary>
        /// Set while the editors are filled from the list, so their change events do not write
        /// back into the list.
        /// </summary>
        private bool _updating = false;

        /// <summary>
        /// The constructor only hooks events; Init fills the editors and the type box.
        /// </summary>
        public ManageColorCombinationsControl()
        {
            InitializeComponent();
            lbColorCombinations.SelectedIndexChanged += new EventHandler(handle_lbColorCombinations_SelectedIndexChanged);
            lbColorCombinations.ColorCombinationDoubleClick += new ColorCombinationDoubleClickEventHandler(handle_lbColorCombinations_ColorCombinationDoubleClick);
            cbType.SelectedIndexChanged += new EventHandler(handle_cbType_SelectedIndexChanged);
            adjustColorRampControl1.ColorRampChanged += new EventHandler(handle_adjustColorRampControl1_ColorRampChanged);
            adjustIndividualColorCombinationControl1.BrushesChanged += new EventHandler(handle_adjustIndividualColorCombinationControl1_BrushesChanged);
            btnAdd.Click += new EventHandler(handle_btnAdd_Click);
            btnRemove.Click += new EventHandler(handle_btnRemove_Click);
            btnReverse.Click += new EventHandler(handle_btnReverse_Click);
        }

        /// <summary>
        /// Docked controls are laid out in reverse order of adding. In the right panel the type box
        /// therefore takes the top and the buttons the bottom, and both editors fill what is left,
        /// on top of each other, with one shown at a time. The right panel takes its 250 pixels
        /// before the list fills the rest.
        /// </summary>
        private void InitializeComponent()
        {
            this.lbColorCombinations = new ColorCombinationListBox();
            this.cbType = new ComboBox();
            this.adjustColorRampControl1 = new AdjustColorRampControl();
            this.adjustIndividualColorCombinationControl1 = new AdjustIndividualColorCombinationControl();
            this.btnAdd = new Button();
            this.btnRemove = new Button();
            this.btnReverse = new Button();
            this.toolTip1 = new ToolTip();
            Panel pnlRight = new Panel();
            FlowLayoutPanel pnlButtons = new FlowLayoutPanel();
            this.SuspendLayout();

            this.lbColorCombinations.Dock = DockStyle.Fill;
            this.lbColorCombinations.IntegralHeight = false;
            this.lbColorCombinations.Name = "lbColorCombinations";

            this.cbType.Dock = DockStyle.Top;
            this.cbType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbType.Name = "cbType";

            this.adjustColorRampControl1.Dock = DockStyle.Fill;
            this.adjustColorRampControl1.Name = "adjustColorRampControl1";
            this.adjustIndividualColorCombinationControl1.Dock = DockStyle.Fill;
            this.adjustIndividualColorCombinationControl1.Name = "adjustIndividualColorCombinationControl1";
            this.adjustIndividualColorCombinationControl1.Visible = false;

            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Text = "+";
            this.btnAdd.Size = new Size(30, 23);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Text = "-";
            this.btnRemove.Size = new Size(30, 23);
            this.btnReverse.Name = "btnReverse";
            this.btnReverse.Text = "<>";
            this.btnReverse.Size = new Size(30, 23);

            pnlButtons.Dock = DockStyle.Bottom;
            pnlButtons.Height = 29;
            pnlButtons.Controls.Add(this.btnAdd);
            pnlButtons.Controls.Add(this.btnRemove);
            pnlButtons.Controls.Add(this.btnReverse);

            pnlRight.Dock = DockStyle.Right;
            pnlRight.Width = 250;
            pnlRight.Controls.Add(this.adjustIndividualColorCombinationControl1);
            pnlRight.Controls.Add(this.adjustColorRampControl1);
            pnlRight.Controls.Add(pnlButtons);
            pnlRight.Controls.Add(this.cbType);

            this.Controls.Add(this.lbColorCombinations);
            this.Controls.Add(pnlRight);
            this.Name = "ManageColorCombinationsControl";
            this.Size = new Size(500, 340);
            this.ResumeLayout(false);
        }

        public void Init()
        {
            adjustColorRampControl1.Init();
            adjustIndividualColorCombinationControl1.Init();

            cbType.Items.Clear();
            cbType.Items.AddRange(new object[] {
                GuiStrings.ColorRampHls2,
                GuiStrings.ColorRampHls3,
                GuiStrings.ColorRampRgb2,
                GuiStrings.ColorRampRgb3,
                GuiStrings.ColorRampTwoAreas,
                GuiStrings.ColorRampThreeAreas,
                GuiStrings.ColorRampMixed,
                GuiStrings.ColorRampIndividual });

            toolTip1.SetToolTip(lbColorCombinations, GuiStrings.ManageColorCombis_List_Tooltip);
            toolTip1.SetToolTip(btnAdd, GuiStrings.ManageColorCombis_btnAdd_Tooltip);
            toolTip1.SetToolTip(btnRemove, GuiStrings.ManageColorCombis_btnRemove_Tooltip);
            toolTip1.SetToolTip(btnReverse, GuiStrings.ManageColorCombis_btnReverse_Tooltip);

            // Selecting the first entry runs updateEditors through SelectedIndexChanged. An empty
            // list has no selection to change, so the editors are updated directly, which disables
            // the type box and the remove and reverse buttons.
            if (lbColorCombinations.Items.Count > 0)
                lbColorCombinations.SelectedIndex = 0;
            else
                updateEditors();
        }

        /// <summary>
        /// The ramp or combination of the selected entry, or null when nothing is selected.
        /// </summary>
        public object SelectedEntry
        {
            get
            {
                ColorCombinationListEntry entry = lbColorCombinations.SelectedItem;
                return entry == null ? null : entry.ColorCombi;
            }
        }

        /// <summary>
        /// The edited entries in list order, ready for ColorCombinationPalette.SetContent.
        /// </summary>
        public ArrayList CreatePalette()
        {
            ArrayList palette = new ArrayList();
            foreach (ColorCombinationListEntry entry in lbColorCombinations.Items)
            {
                // String entries of the list are left out; only ramps and combinations go into the
                // palette.
                if (!entry.IsStringEntry)
                    palette.Add(entry.ColorCombi);
            }
            return palette;
        }

        /// <summary>
        /// The type box entry of a ramp; -1 for ramp types the box does not offer.
        /// </summary>
        internal static int getTypeIndex(RgColorRamp ramp)
        {
            // A null colour array counts as zero colours. For example, a CalcHls ramp gives Hls3
            // (1) with three colours and -1 with four, and RandomHls always gives -1.
            int count = ramp.Colors == null ? 0 : ramp.Colors.Length;
            switch (ramp.ColorRampType)
            {
                case ColorRampType.CalcHls:
                    return count == 2 ? (int)ColorCombinationIndex.Hls2 : (count == 3 ? (int)ColorCombinationIndex.Hls3 : -1);
                case ColorRampType.CalcRgb:
                    return count == 2 ? (int)ColorCombinationIndex.Rgb2 : (count == 3 ? (int)ColorCombinationIndex.Rgb3 : -1);
                case ColorRampType.CalcTwoColors:
                    return (int)ColorCombinationIndex.TwoAreas;
                case ColorRampType.CalcThreeColors:
                    return (int)ColorCombinationIndex.ThreeAreas;
                case ColorRampType.RandomThreeColors:
                    return (int)ColorCombinationIndex.Mixed;
            }
            return -1;
        }

        private void updateEditors()
        {
            object combi = SelectedEntry;
            _updating = true;
            try
            {
                // With no selection the type box and the remove and reverse buttons are disabled,
                // and both editors are hidden below.
                cbType.Enabled = combi != null;
                btnRemove.Enabled = combi != null;
                btnReverse.Enabled = combi != null;

                if (combi is RgColorCombination)
                {
                    cbType.SelectedIndex = (int)ColorCombinationIndex.Individual;
                    // The editors get copies, so the list entry changes only when a change handler
                    // writes a new copy back with UpdateSelectedItem.
                    adjustIndividualColorCombinationControl1.ColorCombination = ((RgColorCombination)combi).CreateCopy();
                    adjustColorRampControl1.Visible = false;
                    adjustIndividualColorCombinationControl1.Visible = true;
                }
                else if (combi is RgColorRamp)
                {
                    RgColorRamp ramp = (RgColorRamp)combi;
                    // Ramp types the box does not offer are shown without an editor until
                    // another type is chosen.
                    cbType.SelectedIndex = getTypeIndex(ramp);
                    adjustColorRampControl1.ColorRamp = ramp.CreateCopy();
                    adjustIndividualColorCombinationControl1.Visible = false;
                    adjustColorRampControl1.Visible = cbType.SelectedIndex != -1;
                }
                else
                {
                    cbType.SelectedIndex = -1;
                    adjustColorRampControl1.Visible = false;
                    adjustIndividualColorCombinationControl1.Visible = false;
                }
            }
            finally
            {
                _updating = false;
            }
        }

        private void handle_lbColorCombinations_SelectedIndexChanged(object sender, EventArgs e)
        {
            updateEditors();
        }

        private void handle_lbColorCombinations_ColorCombinationDoubleClick(ColorCombinationDoubleClickEventArgs e)
        {
            // A double click on a colour of an individual combination removes that colour.
            adjustIndividualColorCombinationControl1.RemoveBrush(e.Index);
        }

        private void handle_cbType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Ignored while updateEditors sets the index, when the box is cleared, or when nothing
            // is selected.
            if (_updating || cbType.SelectedIndex == -1 || SelectedEntry == null)
                return;

            ColorCombinationIndex index = (ColorCombinationIndex)cbType.SelectedIndex;
            if (index == ColorCombinationIndex.Individual)
            {
                // An entry that is already a combination stays as it is.
                RgColorRamp ramp = SelectedEntry as RgColorRamp;
                if (ramp == null)
                    return;

                // The ramp becomes single colours, as many as the list shows of it.
                RgColorCombination combi = new RgColorCombination(ramp.GetBrushes(lbColorCombinations.DefaultNumberOfColors));
                // Replacing the entry and then reloading the editors switches the view to the
                // individual editor.
                lbColorCombinations.UpdateSelectedItem(combi);
                updateEditors();
            }
            else
            {
                // A combination, or a ramp of a type the box does not offer, starts from the default
                // ramp colours.
                if (SelectedEntry is RgColorCombination || !adjustColorRampControl1.Visible)
                {
                    adjustColorRampControl1.SetToDefault();
                    adjustIndividualColorCombinationControl1.Visible = false;
                    adjustColorRampControl1.Visible = true;
                }
                // This changes only the editor; the list entry follows if the editor raises
                // ColorRampChanged.
                adjustColorRampControl1.UpdateType(index);
            }
        }

        private void handle_adjustColorRampControl1_ColorRampChanged(object sender, EventArgs e)
        {
            if (_updating || SelectedEntry == null)
                return;
            // A copy is written, so the editor's ramp and the list entry remain separate objects.
            lbColorCombinations.UpdateSelectedItem(adjustColorRampControl1.ColorRamp.CreateCopy());
        }

        private void handle_adjustIndividualColorCombinationControl1_BrushesChanged(object sender, EventArgs e)
        {
            // Brush changes are written back only while a combination is selected; when a ramp is
            // selected they are dropped.
            if (_updating || !(SelectedEntry is RgColorCombination))
                return;
            lbColorCombinations.UpdateSelectedItem(adjustIndividualColorCombinationControl1.ColorCombination.CreateCopy());
        }

        private void handle_btnAdd_Click(object sender, EventArgs e)
        {
            RgColorRamp ramp = new RgColorRamp();
            ramp.ColorRampType = RgColorRamp.DefaultColorRampType;
            // The default colours are cloned, giving this ramp its own array.
            ramp.Colors = (Color[])RgColorRamp.DefaultColors.Clone();
            // AddItem returns the new index, and selecting it loads the new ramp into the editors
            // through SelectedIndexChanged.
            lbColorCombinations.SelectedIndex = lbColorCombinations.AddItem(ramp);
        }

        private void handle_btnRemove_Click(object sender, EventArgs e)
        {
            lbColorCombinations.RemoveSelectedItem();
            // Reloads the editors for whatever is selected after the removal, or disables them
            // when nothing is selected.
            updateEditors();
        }

        private void handle_btnReverse_Click(object sender, EventArgs e)
        {
            object combi = SelectedEntry;
            if (combi is RgColorRamp)
                lbColorCombinations.UpdateSelectedItem(((RgColorRamp)combi).CreateRevertedCopy());
            else if (combi is RgColorCombination)
                lbColorCombinations.UpdateSelectedItem(((RgColorCombination)combi).CreateRevertedCopy());
            // The entry was replaced outside the editors, so they are reloaded to show the
            // reversed colours.
            updateEditors();
        }
    }
}
