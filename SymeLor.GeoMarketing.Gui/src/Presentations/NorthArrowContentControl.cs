/*
 * Edits the type and the two colours of north arrow layout elements. Init fills an owner-drawn
 * combo with the NorthArrowType values, selects the element's type and loads its colours and map.
 * It then stores a deep clone of the description as the DirtyChecker baseline. Each combo or
 * colour change copies the controls into that clone and reports it to DirtyChecker. AssignSettings
 * writes the same values into every selected north arrow on the active page inside a layout
 * transaction, then makes the clone the new baseline.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;
using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Shared;
using NorthArrowType = SymeLor.GeoMarketing.Api.NorthArrowType;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
    internal class NorthArrowContentControl : UserControl
    {
        private IContainer components;
        private ForeBackColorSelector foreBackColorSelector1;
        private ComboBox cbType;
        private Label label2;
        private Label label1;
        private Label label3;
        private TextBox tbMap;
        /// <summary>
        /// This is a working copy, not the element's own description: it is updated from the
        /// controls and compared against the baseline by DirtyChecker.
        /// </summary>
        private NorthArrowDescription _northArrowDescription;

        public NorthArrowContentControl()
        {
            InitializeComponent();
            this.cbType.DrawItem += new DrawItemEventHandler(handle_cbType_DrawItem);
            this.cbType.SelectedIndexChanged += new EventHandler(handle_cbType_SelectedIndexChanged);
            this.foreBackColorSelector1.ForegroundChanged += new EventHandler(handle_foreBackColorSelector1_ForegroundChanged);
            this.foreBackColorSelector1.BackgroundChanged += new EventHandler(handle_foreBackColorSelector1_BackgroundChanged);

            this.foreBackColorSelector1.init();
        }

        public void Init(NorthArrowElement northArrowElement)
        {
            // Checking is switched off while the controls are filled, because setting
            // SelectedIndex and the colours raises the change handlers.
            DirtyChecker.IsActive = false;

            NorthArrowDescription nad;
            nad = northArrowElement.Description;

            // The items are added only once, as boxed ints. Later Init calls reuse the list and
            // only change the selection.
            if (cbType.Items.Count == 0)
            {
                int[] values = (int[])Enum.GetValues(typeof(NorthArrowType));

                foreach (int value in values)
                {
                    cbType.Items.Add(value);
                }
            }

            // If no item matches nad.Type, the selection left over from an earlier Init stays as
            // it is.
            for (int i = 0; i < cbType.Items.Count; i++)
            {
                NorthArrowType nat = (NorthArrowType)cbType.Items[i];
                if (nat == nad.Type)
                {
                    cbType.SelectedIndex = i;
                    break;
                }
            }

            tbMap.Text = northArrowElement.Map.ToString();
            foreBackColorSelector1.Foreground = nad.Color;
            foreBackColorSelector1.Background = nad.SecondColor;
            cbType.Refresh();

            DirtyChecker.IsActive = true;

            // The clone is taken after the controls are loaded, so the baseline matches what they
            // show.
            _northArrowDescription = nad.DeepClone();

            DirtyChecker.SetInitialData(_northArrowDescription);
        }

        public void AssignSettings()
        {
            LayoutControl presView = GuiManager.Instance.GetActiveLayoutControl();
            if (presView == null)
                return;

            presView.ApiLayout.StartTransaction("TA_SetNorthArrow");
            try
            {
                // Selected elements that are not north arrows are skipped; with none selected,
                // only the working copy and the baseline are refreshed.
                foreach (int key in presView.SelectedObjectKeys)
                {
                    LayoutElement layoutElement = presView.ActivePage.SearchElement(key);

                    if (layoutElement is NorthArrowElement)
                    {
                        NorthArrowElement northArrowElement = layoutElement as NorthArrowElement;
                        NorthArrowDescription narrDesc = northArrowElement.Description;

                        // With no selection, each element keeps its current type.
                        if (cbType.SelectedItem != null)
                            narrDesc.Type = (NorthArrowType)cbType.SelectedItem;
                        narrDesc.Color = foreBackColorSelector1.Foreground;
                        narrDesc.SecondColor = foreBackColorSelector1.Background;

                        northArrowElement.Description = narrDesc;
                    }
                }
                // The values just applied become the new baseline, so after applying the control
                // reads as unchanged.
                updateNorthArrowDataFromSettings();
                DirtyChecker.SetInitialData(_northArrowDescription);
                presView.ApiLayout.CommitTransaction();
            }
            catch
            {
                // Any exception, including one from CommitTransaction, rolls back the transaction
                // and is not rethrown.
                presView.ApiLayout.RollbackTransaction();
            }
        }

        public void UpdateDirtyState()
        {
            northArrowChanged();
        }

        private void northArrowChanged()
        {
            updateNorthArrowDataFromSettings();
            DirtyChecker.DataChanged(_northArrowDescription);
        }

        private void updateNorthArrowDataFromSettings()
        {
            if (cbType.SelectedItem != null)
                _northArrowDescription.Type = (NorthArrowType)cbType.SelectedItem;

            _northArrowDescription.Color = foreBackColorSelector1.Foreground;
            _northArrowDescription.SecondColor = foreBackColorSelector1.Background;
        }

        private void handle_cbType_DrawItem(object sender, DrawItemEventArgs e)
        {
            e.DrawBackground();
            e.DrawFocusRectangle();

            // An index of -1 gets only the background and the focus rectangle.
            if (e.Index == -1)
                return;

            e.Graphics.SetClip(e.Bounds);

            // Each item previews its arrow type in the current selector colours, which is why the
            // colour handlers call cbType.Refresh.
            NorthArrowDescription narrDesc = new NorthArrowDescription();
            narrDesc.Type = (NorthArrowType)cbType.Items[e.Index];
            narrDesc.Color = foreBackColorSelector1.Foreground;
            narrDesc.SecondColor = foreBackColorSelector1.Background;

            // The preview is drawn with BackgroundType.White, whatever background colour is
            // selected.
            narrDesc.DrawTo(e.Graphics, BackgroundType.White);

            e.Graphics.ResetClip();
        }
        private void handle_cbType_SelectedIndexChanged(object sender, EventArgs e)
        {
            northArrowChanged();
        }

        private void handle_foreBackColorSelector1_ForegroundChanged(object sender, EventArgs e)
        {
            // The refresh redraws the previews in the new colour before the change is reported.
            cbType.Refresh();
            northArrowChanged();
        }

        private void handle_foreBackColorSelector1_BackgroundChanged(object sender, EventArgs e)
        {
            cbType.Refresh();
            northArrowChanged();
        }

        #region Dispose, InitializeComponent

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NorthArrowContentControl));
            this.foreBackColorSelector1 = new SymeLor.GeoMarketing.Gui.ForeBackColorSelector();
            this.cbType = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.tbMap = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // foreBackColorSelector1
            // 
            resources.ApplyResources(this.foreBackColorSelector1, "foreBackColorSelector1");
            this.foreBackColorSelector1.Background = System.Drawing.Color.White;
            this.foreBackColorSelector1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.foreBackColorSelector1.Foreground = System.Drawing.Color.Black;
            this.foreBackColorSelector1.Name = "foreBackColorSelector1";
            // 
            // cbType
            // 
            resources.ApplyResources(this.cbType, "cbType");
            this.cbType.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.cbType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbType.Name = "cbType";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // tbMap
            // 
            resources.ApplyResources(this.tbMap, "tbMap");
            this.tbMap.Name = "tbMap";
            this.tbMap.ReadOnly = true;
            // 
            // NorthArrowContentControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tbMap);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.foreBackColorSelector1);
            this.Controls.Add(this.cbType);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Name = "NorthArrowContentControl";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
