/*
 * A toolbar control holds a hidden colour-gradient button and a combo box of class counts, and
 * passes the user's choices on to the owner as events. The constructor builds the designer layout,
 * fills the combo with 1 to 100 and subscribes to its value changes. SetClasses shows a count
 * without raising ClassCountChanged and stores it as the fallback that the value-changed handler
 * restores after invalid input. The flags _Initializing and _InvalidNumberRead stop that handler
 * from acting when the code itself writes cbRanges.Value. Until SetClasses is called, the fallback
 * is 1.
 */
using System;
using System.Collections.Generic;
using SymeLor.GeoMarketing;
using System.Windows.Forms;
using Infragistics.Win.UltraWinToolbars;
using Infragistics.Win.UltraWinDock;
using Infragistics.Win;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using SymeLor.GeoMarketing.RegioControls;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Toolbar panel for choosing the class count (1 to 100) and raising the colour-gradient click.
    /// </summary>
    internal class PictogramOptions : UserControl
    {
        #region constructor

        public PictogramOptions()
        {
            // This must run first because the tools and the manager used below are created here.
            InitializeComponent();
            // Tools are looked up by key, so these strings must match the keys created in
            // InitializeComponent.
            ultraToolbarsManager1.Tools["Ranges"].SharedProps.ToolTipText = GuiManager.StringTable.Get("TTBtnRanges");
            ultraToolbarsManager1.Tools["Farbverlauf"].SharedProps.ToolTipText = GuiManager.StringTable.Get("TTFarbverlauf");
            // The gradient button is hidden, so its click only fires if this line is changed.
            ultraToolbarsManager1.Tools["Farbverlauf"].SharedProps.Visible = false;
            ultraToolbarsManager1.Appearance.FontData.Name = "Microsoft Sans Serif";
            ultraToolbarsManager1.Appearance.FontData.SizeInPoints = (float)8.25;

            cbRanges = (ComboBoxTool)ultraToolbarsManager1.Tools["Ranges"];
            cbRanges.ToolValueChanged += cbRanges_ToolValueChanged;
            // Replaces the designer's list with the entries 1 to 100.
            cbRanges.ValueList.ValueListItems.Clear();
            for (int i = 1; i <= 100; i++)
            {
                cbRanges.ValueList.ValueListItems.Add(i.ToString());
            }
        }
        /// <summary>
        /// Remembers the count as the fallback for unparsable input and shows it without raising
        /// ClassCountChanged.
        /// </summary>
        public void SetClasses(int classCount)
        {
            // The fallback is stored before the value is written, so it is already current if that
            // write leads to any handling.
            _ClassCount = classCount;
            // While this flag is set, cbRanges_ToolValueChanged returns at once, so writing Value
            // does not raise ClassCountChanged.
            _Initializing = true;
            cbRanges.Value = classCount.ToString();
            _Initializing = false;
        }

        #endregion

        #region events

        /// <summary>
        /// Raised from ToolClick with null event arguments.
        /// </summary>
        public event EventHandler ColorGradientClicked;
        /// <summary>
        /// The pos parameter carries the class count, which is always between 1 and 100 when raised
        /// from the combo handler.
        /// </summary>
        public delegate void ValueEventHandler(int pos);
        /// <summary>
        /// Receives the new class count, at most 100.
        /// </summary>
        public event ValueEventHandler ClassCountChanged;

        #endregion

        #region private fields

        private UltraToolbarsManager ultraToolbarsManager1;
        private UltraToolbarsDockArea _GridPresentationControl_Toolbars_Dock_Area_Top;
        private UltraToolbarsDockArea _GridPresentationControl_Toolbars_Dock_Area_Bottom;
        private UltraToolbarsDockArea _GridPresentationControl_Toolbars_Dock_Area_Left;
        private UltraToolbarsDockArea _GridPresentationControl_Toolbars_Dock_Area_Right;
        private System.ComponentModel.IContainer components;
        private ComboBoxTool cbRanges;
        /// <summary>
        /// True only while the value-changed handler rewrites cbRanges.Value itself, so the nested
        /// call it triggers does nothing.
        /// </summary>
        private bool _InvalidNumberRead = false;
        /// <summary>
        /// The count restored after invalid input. Only SetClasses changes it.
        /// </summary>
        private int _ClassCount = 1;
        /// <summary>
        /// True only inside SetClasses.
        /// </summary>
        private bool _Initializing = false;

        #endregion

        #region component designer

        /// <summary>
        /// The components container owns ultraToolbarsManager1, because the manager was built with
        /// it, so the manager is disposed here too.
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
        /// Each key, "Farbverlauf" and "Ranges", gets two tool objects. The instances added to the
        /// manager's Tools collection carry the shared caption, image and alignment. The instances
        /// placed on the toolbar carry per-instance settings such as the combo width of 51.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            UltraToolbar ultraToolbar1 = new UltraToolbar("UltraToolbar1");
            ButtonTool buttonTool1 = new ButtonTool("Farbverlauf");
            ComboBoxTool comboBoxTool1 = new ComboBoxTool("Ranges");
            ButtonTool buttonTool2 = new ButtonTool("Farbverlauf");
            Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PictogramOptions));
            ComboBoxTool comboBoxTool2 = new ComboBoxTool("Ranges");
            Infragistics.Win.Appearance appearance3 = new Infragistics.Win.Appearance();
            ValueList valueList1 = new ValueList(0);
            Infragistics.Win.Appearance appearance4 = new Infragistics.Win.Appearance();
            this.ultraToolbarsManager1 = new UltraToolbarsManager(this.components);
            this._GridPresentationControl_Toolbars_Dock_Area_Top = new UltraToolbarsDockArea();
            this._GridPresentationControl_Toolbars_Dock_Area_Bottom = new UltraToolbarsDockArea();
            this._GridPresentationControl_Toolbars_Dock_Area_Left = new UltraToolbarsDockArea();
            this._GridPresentationControl_Toolbars_Dock_Area_Right = new UltraToolbarsDockArea();
            ((System.ComponentModel.ISupportInitialize)(this.ultraToolbarsManager1)).BeginInit();
            this.SuspendLayout();
            // 
            // ultraToolbarsManager1
            // 
            this.ultraToolbarsManager1.AlwaysShowMenusExpanded = DefaultableBoolean.True;
            appearance1.BackColor = SystemColors.Control;
            appearance1.BackColor2 = SystemColors.Control;
            this.ultraToolbarsManager1.Appearance = appearance1;
            this.ultraToolbarsManager1.Cursor = Cursors.Hand;
            this.ultraToolbarsManager1.DesignerFlags = 0;
            this.ultraToolbarsManager1.DockWithinContainer = this;
            this.ultraToolbarsManager1.LockToolbars = true;
            this.ultraToolbarsManager1.RuntimeCustomizationOptions = RuntimeCustomizationOptions.None;
            this.ultraToolbarsManager1.ShowFullMenusDelay = 500;
            this.ultraToolbarsManager1.Style = ToolbarStyle.OfficeXP;
            ultraToolbar1.DockedColumn = 0;
            ultraToolbar1.DockedPosition = DockedPosition.Bottom;
            ultraToolbar1.DockedRow = 0;
            ultraToolbar1.IsMainMenuBar = true;
            comboBoxTool1.InstanceProps.Width = 51;
            ultraToolbar1.NonInheritedTools.AddRange(new ToolBase[] {
            buttonTool1,
            comboBoxTool1});
            ultraToolbar1.Settings.AllowCustomize = DefaultableBoolean.False;
            ultraToolbar1.Settings.AllowDockBottom = DefaultableBoolean.True;
            ultraToolbar1.Settings.AllowDockLeft = DefaultableBoolean.False;
            ultraToolbar1.Settings.AllowDockRight = DefaultableBoolean.False;
            ultraToolbar1.Settings.AllowDockTop = DefaultableBoolean.False;
            ultraToolbar1.Settings.AllowFloating = DefaultableBoolean.False;
            ultraToolbar1.Settings.AllowHiding = DefaultableBoolean.False;
            ultraToolbar1.Settings.FillEntireRow = DefaultableBoolean.True;
            ultraToolbar1.Settings.GrabHandleStyle = GrabHandleStyle.None;
            ultraToolbar1.Settings.PaddingBottom = 2;
            ultraToolbar1.Settings.PaddingTop = 2;
            ultraToolbar1.ShowInToolbarList = false;
            ultraToolbar1.Text = "UltraToolbar1";
            this.ultraToolbarsManager1.Toolbars.AddRange(new UltraToolbar[] {
            ultraToolbar1});
            this.ultraToolbarsManager1.ToolbarSettings.AllowCustomize = DefaultableBoolean.False;
            this.ultraToolbarsManager1.ToolbarSettings.PaddingBottom = 0;
            this.ultraToolbarsManager1.ToolbarSettings.PaddingLeft = 4;
            this.ultraToolbarsManager1.ToolbarSettings.PaddingRight = 0;
            this.ultraToolbarsManager1.ToolbarSettings.PaddingTop = 0;
            this.ultraToolbarsManager1.ToolbarSettings.ToolSpacing = 3;
            appearance2.Image = resources.GetObject("appearance2.Image");
            buttonTool2.SharedPropsInternal.AppearancesSmall.Appearance = appearance2;
            buttonTool2.SharedPropsInternal.Caption = "Farbverlauf";
            appearance3.TextHAlignAsString = "Right";
            comboBoxTool2.EditAppearance = appearance3;
            comboBoxTool2.SharedPropsInternal.Caption = "Ranges";
            appearance4.TextHAlignAsString = "Right";
            valueList1.Appearance = appearance4;
            comboBoxTool2.ValueList = valueList1;
            this.ultraToolbarsManager1.Tools.AddRange(new ToolBase[] {
            buttonTool2,
            comboBoxTool2});
            this.ultraToolbarsManager1.ToolClick += new ToolClickEventHandler(this.ultraToolbarsManager1_ToolClick);
            this.ultraToolbarsManager1.BeforeDisplayCustomizeDialog += new BeforeDisplayCustomizeDialogEventHandler(this.ultraToolbarsManager1_BeforeDisplayCustomizeDialog);
            // 
            // _GridPresentationControl_Toolbars_Dock_Area_Top
            // 
            this._GridPresentationControl_Toolbars_Dock_Area_Top.AccessibleRole = AccessibleRole.Grouping;
            this._GridPresentationControl_Toolbars_Dock_Area_Top.BackColor = Color.FromArgb(215, 215, 229);
            this._GridPresentationControl_Toolbars_Dock_Area_Top.DockedPosition = DockedPosition.Top;
            this._GridPresentationControl_Toolbars_Dock_Area_Top.ForeColor = SystemColors.ControlText;
            this._GridPresentationControl_Toolbars_Dock_Area_Top.Location = new Point(0, 0);
            this._GridPresentationControl_Toolbars_Dock_Area_Top.Name = "_GridPresentationControl_Toolbars_Dock_Area_Top";
            this._GridPresentationControl_Toolbars_Dock_Area_Top.Size = new Size(312, 0);
            this._GridPresentationControl_Toolbars_Dock_Area_Top.ToolbarsManager = this.ultraToolbarsManager1;
            // 
            // _GridPresentationControl_Toolbars_Dock_Area_Bottom
            // 
            this._GridPresentationControl_Toolbars_Dock_Area_Bottom.AccessibleRole = AccessibleRole.Grouping;
            this._GridPresentationControl_Toolbars_Dock_Area_Bottom.BackColor = Color.FromArgb(215, 215, 229);
            this._GridPresentationControl_Toolbars_Dock_Area_Bottom.DockedPosition = DockedPosition.Bottom;
            this._GridPresentationControl_Toolbars_Dock_Area_Bottom.ForeColor = SystemColors.ControlText;
            this._GridPresentationControl_Toolbars_Dock_Area_Bottom.Location = new Point(0, -1);
            this._GridPresentationControl_Toolbars_Dock_Area_Bottom.Name = "_GridPresentationControl_Toolbars_Dock_Area_Bottom";
            this._GridPresentationControl_Toolbars_Dock_Area_Bottom.Size = new Size(312, 29);
            this._GridPresentationControl_Toolbars_Dock_Area_Bottom.ToolbarsManager = this.ultraToolbarsManager1;
            // 
            // _GridPresentationControl_Toolbars_Dock_Area_Left
            // 
            this._GridPresentationControl_Toolbars_Dock_Area_Left.AccessibleRole = AccessibleRole.Grouping;
            this._GridPresentationControl_Toolbars_Dock_Area_Left.BackColor = Color.FromArgb(215, 215, 229);
            this._GridPresentationControl_Toolbars_Dock_Area_Left.DockedPosition = DockedPosition.Left;
            this._GridPresentationControl_Toolbars_Dock_Area_Left.ForeColor = SystemColors.ControlText;
            this._GridPresentationControl_Toolbars_Dock_Area_Left.Location = new Point(0, 0);
            this._GridPresentationControl_Toolbars_Dock_Area_Left.Name = "_GridPresentationControl_Toolbars_Dock_Area_Left";
            this._GridPresentationControl_Toolbars_Dock_Area_Left.Size = new Size(0, 0);
            this._GridPresentationControl_Toolbars_Dock_Area_Left.ToolbarsManager = this.ultraToolbarsManager1;
            // 
            // _GridPresentationControl_Toolbars_Dock_Area_Right
            // 
            this._GridPresentationControl_Toolbars_Dock_Area_Right.AccessibleRole = AccessibleRole.Grouping;
            this._GridPresentationControl_Toolbars_Dock_Area_Right.BackColor = Color.FromArgb(215, 215, 229);
            this._GridPresentationControl_Toolbars_Dock_Area_Right.DockedPosition = DockedPosition.Right;
            this._GridPresentationControl_Toolbars_Dock_Area_Right.ForeColor = SystemColors.ControlText;
            this._GridPresentationControl_Toolbars_Dock_Area_Right.Location = new Point(312, 0);
            this._GridPresentationControl_Toolbars_Dock_Area_Right.Name = "_GridPresentationControl_Toolbars_Dock_Area_Right";
            this._GridPresentationControl_Toolbars_Dock_Area_Right.Size = new Size(0, 0);
            this._GridPresentationControl_Toolbars_Dock_Area_Right.ToolbarsManager = this.ultraToolbarsManager1;
            // 
            // PictogramOptions
            // 
            this.Controls.Add(this._GridPresentationControl_Toolbars_Dock_Area_Right);
            this.Controls.Add(this._GridPresentationControl_Toolbars_Dock_Area_Left);
            this.Controls.Add(this._GridPresentationControl_Toolbars_Dock_Area_Top);
            this.Controls.Add(this._GridPresentationControl_Toolbars_Dock_Area_Bottom);
            this.Name = "PictogramOptions";
            this.Size = new Size(312, 28);
            this.Resize += new EventHandler(this.PictogramOptions_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.ultraToolbarsManager1)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        /// <summary>
        /// Dispatches on the tool key. Only "Farbverlauf" is handled, so clicks on any other key do
        /// nothing.
        /// </summary>
        private void ultraToolbarsManager1_ToolClick(object sender, ToolClickEventArgs e)
        {
            try
            {
                string t = e.Tool.Key;
                switch (t)
                {
                    case "Farbverlauf":
                        // Skips raising the event when no handler is attached.
                        if (ColorGradientClicked != null)
                            ColorGradientClicked(this, null);
                        break;
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        #region private functions

        /// <summary>
        /// Integer style allows surrounding whitespace and a leading sign, e.g. " 12 " gives 12;
        /// "abc" gives -1.
        /// </summary>
        private int stringToInt(string s)
        {
            // The text is parsed as a double with integer style and then truncated to int. The -1
            // returned on failure is below 1, so the caller treats it like zero or a negative
            // entry.
            double n;
            if (double.TryParse(s, System.Globalization.NumberStyles.Integer, System.Globalization.NumberFormatInfo.CurrentInfo, out n))
                return (int)n;
            return -1;	//zum erkennen, wenn fehler
        }
        #endregion

        private void cbRanges_ToolValueChanged(object sender, ToolEventArgs e)
        {
            try
            {
                // Set by SetClasses so programmatic updates are not echoed back to listeners.
                if (_Initializing)
                    return;
                // Setting cbRanges.Value below raises this handler again; _InvalidNumberRead makes
                // that nested call skip all processing.
                cbRanges.SharedProps.Enabled = false;
                // The combo stays disabled while the entry is checked and corrected, and is
                // enabled again afterwards.
                if (_InvalidNumberRead == false)
                {
                    int val = stringToInt((string)cbRanges.Value);
                    // Entry "250" becomes 100: the box is corrected and listeners get 100.
                    if (val > 100)
                    {
                        val = 100;
                        _InvalidNumberRead = true;
                        cbRanges.Value = "100";
                        _InvalidNumberRead = false;
                    }

                    // Only counts from 1 to 100 reach here. For example, "0" gives 0 and "abc"
                    // gives -1, and both go to the else branch.
                    if (val >= 1)
                    {
                        if (ClassCountChanged != null)
                            ClassCountChanged(val);
                    }
                    else
                    {
                        // Parse failures, zero and negative entries restore the last count from
                        // SetClasses; user choices never update _ClassCount.
                        _InvalidNumberRead = true;
                        cbRanges.Value = _ClassCount.ToString();
                        _InvalidNumberRead = false;
                    }
                }
                // The catch block also re-enables the combo, so an exception does not leave it
                // disabled.
                cbRanges.SharedProps.Enabled = true;
            }
            catch (Exception ex)
            {
                cbRanges.SharedProps.Enabled = true;
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void ultraToolbarsManager1_BeforeDisplayCustomizeDialog(object sender, BeforeDisplayCustomizeDialogEventArgs e)
        {
            try
            {
                // Always cancelled, so the toolbar customize dialog never opens.
                e.Cancel = true;
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void PictogramOptions_Resize(object sender, EventArgs e)
        {
            try
            {
                // The toolbar docks at the bottom, so that dock area is stretched over the whole
                // control.
                this._GridPresentationControl_Toolbars_Dock_Area_Bottom.Size = new Size(this.Width, this.Height);
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }
    }
}
