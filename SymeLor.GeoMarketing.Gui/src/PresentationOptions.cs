/*
 * A user control that hosts one bottom-docked toolbar and turns its clicks and combo edits into
 * events for its owner: distribution, color-gradient, ramp, load and save clicks, a class count,
 * and a range-bounds mode. The constructor has to run InitializeComponent first, because every
 * later step looks tools up by key in the collection that method fills. Owners push state in
 * through SetClasses and SetRangeBoundsMode. Both set _Initializing so that the value-changed
 * handlers do not echo those changes back as events. The class-count handler checks typed input
 * against 1..100 and, when it rejects an entry, restores the last value given to SetClasses.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
	internal partial class PresentationOptions : UserControl
	{
		#region IMPLEMENTATION -> Members

		/// <summary>
		/// This is the fallback count restored after a bad entry until SetClasses is first called.
		/// </summary>
		private int _ClassCount = 5;
		/// <summary>
		/// Cached reference to the "Rangebounds" combo, assigned in the constructor;
		/// SetRangeBoundsMode and cbRangeMode_ToolValueChanged read its SelectedIndex.
		/// </summary>
		private Infragistics.Win.UltraWinToolbars.ComboBoxTool cbRangeMode;
		/// <summary>
		/// Cached reference to the "Ranges" combo, which holds the class count as text; SetClasses
		/// writes it and cbRanges_ToolValueChanged reads it.
		/// </summary>
		private Infragistics.Win.UltraWinToolbars.ComboBoxTool cbRanges;
		/// <summary>
		/// Re-entrancy guard for cbRanges_ToolValueChanged, true only while that handler writes a
		/// corrected value back into the combo.
		/// </summary>
		private bool _InvalidNumberRead=false;
		/// <summary>
		/// Set by SetClasses and SetRangeBoundsMode around their writes, so both value-changed
		/// handlers return at once instead of raising events.
		/// </summary>
		private bool _Initializing=false;

		#endregion IMPLEMENTATION -> Members
		#region INITIALISE -> PresentationOptions
		/// <summary>
		/// Builds the designer layout, then caches the two combos, fills their lists and replaces
		/// captions and tooltips with localized strings.
		/// </summary>
		public PresentationOptions()
		{
            InitializeComponent();
			// Tools are looked up by the designer keys, so a renamed key breaks this lookup and
			// cast.
			cbRangeMode = (Infragistics.Win.UltraWinToolbars.ComboBoxTool)ultraToolbarsManager1.Tools["Rangebounds"];
			// The handler is attached before the items are cleared and added, so it is in place
			// for any later change to the selection.
			cbRangeMode.ToolValueChanged+=new Infragistics.Win.UltraWinToolbars.ToolEventHandler(this.cbRangeMode_ToolValueChanged);
			cbRangeMode.ValueList.ValueListItems.Clear();
			// The item order here defines the index-to-RangeBoundsMode mapping used by both switch
			// statements.
			cbRangeMode.ValueList.ValueListItems.Add("> a");
			cbRangeMode.ValueList.ValueListItems.Add("< a");
			cbRangeMode.ValueList.ValueListItems.Add("≥ a");
			cbRangeMode.ValueList.ValueListItems.Add("≤ a");
			cbRangeMode.ValueList.ValueListItems.Add("≥ a - < b");
			cbRangeMode.ValueList.ValueListItems.Add("> a - ≤ b");
            // The "Ranges" key is looked up twice in this constructor, once here for the cached
            // field and once below for its tooltip.
            cbRanges = (Infragistics.Win.UltraWinToolbars.ComboBoxTool)ultraToolbarsManager1.Tools["Ranges"];
            cbRanges.ToolValueChanged += new Infragistics.Win.UltraWinToolbars.ToolEventHandler(this.cbRanges_ToolValueChanged);



            // The list offers only whole numbers 1 through 100, but the combo also accepts typed
            // text, which cbRanges_ToolValueChanged checks.
            cbRanges.ValueList.ValueListItems.Clear();
            // The 1..100 range matches the clamp to 100 in cbRanges_ToolValueChanged.
            for (int i = 1; i <= 100; i++)
            {
				cbRanges.ValueList.ValueListItems.Add(i.ToString());
			}
            // These replace the fixed German captions set in InitializeComponent with localized
            // strings.
            this.ultraToolbarsManager1.Tools["BtnUniformly"].SharedProps.Caption = GuiManager.StringTable.Get("BtnUniformly");
            this.ultraToolbarsManager1.Tools["BtnEqual"].SharedProps.Caption = GuiManager.StringTable.Get("BtnEqual");
            this.ultraToolbarsManager1.Tools["BtnNatural"].SharedProps.Caption = GuiManager.StringTable.Get("BtnNatural");
            this.ultraToolbarsManager1.Tools["BtnLogarithmic"].SharedProps.Caption = GuiManager.StringTable.Get("BtnLogarithmic");
            this.ultraToolbarsManager1.Tools["BtnStatistical"].SharedProps.Caption = GuiManager.StringTable.Get("BtnStatistical");
            
            

            // The tooltip string keys differ from the tool keys; for example, the tool "Laden"
            // takes its tooltip from "TTRangesLaden".
            this.ultraToolbarsManager1.Tools["Ranges"].SharedProps.ToolTipText = GuiManager.StringTable.Get("TTBtnRanges");
            this.ultraToolbarsManager1.Tools["Rangebounds"].SharedProps.ToolTipText = GuiManager.StringTable.Get("TTBtnRangebounds");
            this.ultraToolbarsManager1.Tools["Farbverlauf"].SharedProps.ToolTipText = GuiManager.StringTable.Get("TTFarbverlauf");
            this.ultraToolbarsManager1.Tools["Laden"].SharedProps.ToolTipText = GuiManager.StringTable.Get("TTRangesLaden");
            this.ultraToolbarsManager1.Tools["Speichern"].SharedProps.ToolTipText = GuiManager.StringTable.Get("TTRangesSpeichern");
            this.ultraToolbarsManager1.Tools["Verteilung"].SharedProps.ToolTipText = GuiManager.StringTable.Get("TTVerteilung");

            // The designer appearance sets only back colors, so the toolbar font is fixed here
            // instead.
            this.ultraToolbarsManager1.Appearance.FontData.Name = "Microsoft Sans Serif";
            this.ultraToolbarsManager1.Appearance.FontData.SizeInPoints = 8.25F;


            this.ultraToolbarsManager1.Tools["SymbolRamp"].SharedProps.ToolTipText = GuiManager.StringTable.Get("TTSymbolDistribution");
            // The ramp buttons start hidden. Owners reveal them through ShowSymbolDistribution and
            // ShowPenDistribution.
            this.ultraToolbarsManager1.Tools["SymbolRamp"].SharedProps.Visible = false;
            this.ultraToolbarsManager1.Tools["PenRamp"].SharedProps.ToolTipText = GuiManager.StringTable.Get("TTPenDistribution");
            this.ultraToolbarsManager1.Tools["PenRamp"].SharedProps.Visible = false;
        }
		#endregion INITIALISE -> PresentationOptions

		/// <summary>
		/// SharedProps apply to every instance of a tool key, so this shows or hides the
		/// "Verteilung" popup, and with it every distribution button the popup holds.
		/// </summary>
		public void ShowDistribution(bool visible)
		{
			this.ultraToolbarsManager1.Tools["Verteilung"].SharedProps.Visible=visible;
		}
        public void ShowSymbolDistribution(bool visible)
		{
			this.ultraToolbarsManager1.Tools["SymbolRamp"].SharedProps.Visible=visible;
		}
        public void ShowPenDistribution(bool visible)
        {
            this.ultraToolbarsManager1.Tools["PenRamp"].SharedProps.Visible = visible;
        }

		/// <summary>
		/// Toggles the "Farbverlauf" button, whose clicks raise ColorGradientClicked.
		/// </summary>
		public void ShowColorGradient(bool visible)
		{
			this.ultraToolbarsManager1.Tools["Farbverlauf"].SharedProps.Visible=visible;
		}
		
		/// <summary>
		/// classCount is not range-checked here. Whatever is passed becomes the fallback that
		/// cbRanges_ToolValueChanged restores after a rejected entry, and it is shown as the
		/// combo's text.
		/// </summary>
		public void SetClasses(int classCount)
		{
			_ClassCount=classCount;
			// The flag stays set only for the assignment, so the value handler ignores this
			// change.
			_Initializing=true;
			// Values are stored as strings because the list items are strings and the handler
			// casts Value to string.
			cbRanges.Value=classCount.ToString();
			_Initializing=false;
		}
		
		/// <summary>
		/// The cases set the same indices that cbRangeMode_ToolValueChanged maps back, so a mode
		/// survives a round trip. A mode with no case leaves the current selection as it is.
		/// </summary>
		public void SetRangeBoundsMode(RangeBoundsMode rbm)
		{
			// Suppresses RangeBoundsModeChanged while the selection is set from outside.
			_Initializing=true;			
			switch (rbm)
			{
				case RangeBoundsMode.GreaterLow :
					cbRangeMode.SelectedIndex=0;
					break;
				case RangeBoundsMode.LessHigh :
					cbRangeMode.SelectedIndex=1;
					break;
                case RangeBoundsMode.GreaterEqualLow:
					cbRangeMode.SelectedIndex=2;
					break;
				case RangeBoundsMode.LessEqualHigh :
					cbRangeMode.SelectedIndex=3;
					break;
				case RangeBoundsMode.GreaterEqualLow_LessHigh:
					cbRangeMode.SelectedIndex=4;
					break;
                case RangeBoundsMode.GreaterLow_LessEqualHigh:
					cbRangeMode.SelectedIndex=5;
					break;
			}
			_Initializing=false;
		}
		

		#region MEMORY MANAGEMENT

		// IDE PARTS BEGIN ///////////////////////////////////////////////////////////////////

	

        #region Dispose

        /// <summary>
        /// Bereinigt alle verwendeten Ressourcen.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                // ultraToolbarsManager1 was created with this container, so disposing components
                // disposes it too.
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		#endregion Dispose


		#endregion MEMORY MANAGEMENT


		#region IDE PARTS

        /// <summary>
        /// Created with the components container, so Dispose releases it; the dock areas below
        /// attach to it.
        /// </summary>
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsManager ultraToolbarsManager1;

        /// <summary>
        /// Of the four dock areas, only the bottom one holds the toolbar, and
        /// PresentationOptions_Resize sizes it; the others stay zero-sized.
        /// </summary>
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _GridPresentationControl_Toolbars_Dock_Area_Top;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _GridPresentationControl_Toolbars_Dock_Area_Bottom;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _GridPresentationControl_Toolbars_Dock_Area_Left;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _GridPresentationControl_Toolbars_Dock_Area_Right;
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components;

		#region Windows Form Designer generated code

		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.UltraToolbar ultraToolbar1 = new Infragistics.Win.UltraWinToolbars.UltraToolbar("UltraToolbar1");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool1 = new Infragistics.Win.UltraWinToolbars.ButtonTool("Farbverlauf");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool2 = new Infragistics.Win.UltraWinToolbars.ButtonTool("SymbolRamp");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool3 = new Infragistics.Win.UltraWinToolbars.ButtonTool("PenRamp");
            Infragistics.Win.UltraWinToolbars.PopupMenuTool popupMenuTool1 = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("Verteilung");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool4 = new Infragistics.Win.UltraWinToolbars.ButtonTool("Laden");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool5 = new Infragistics.Win.UltraWinToolbars.ButtonTool("Speichern");
            Infragistics.Win.UltraWinToolbars.ComboBoxTool comboBoxTool1 = new Infragistics.Win.UltraWinToolbars.ComboBoxTool("Ranges");
            Infragistics.Win.UltraWinToolbars.ComboBoxTool comboBoxTool2 = new Infragistics.Win.UltraWinToolbars.ComboBoxTool("Rangebounds");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool6 = new Infragistics.Win.UltraWinToolbars.ButtonTool("BtnUniformly");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool7 = new Infragistics.Win.UltraWinToolbars.ButtonTool("BtnEqual");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool8 = new Infragistics.Win.UltraWinToolbars.ButtonTool("BtnNatural");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool9 = new Infragistics.Win.UltraWinToolbars.ButtonTool("BtnLogarithmic");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool10 = new Infragistics.Win.UltraWinToolbars.ButtonTool("Farbverlauf");
            Infragistics.Win.Appearance appearance3 = new Infragistics.Win.Appearance();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PresentationOptions));
            Infragistics.Win.UltraWinToolbars.PopupMenuTool popupMenuTool2 = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("Verteilung");
            Infragistics.Win.Appearance appearance4 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool11 = new Infragistics.Win.UltraWinToolbars.ButtonTool("BtnUniformly");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool12 = new Infragistics.Win.UltraWinToolbars.ButtonTool("BtnEqual");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool13 = new Infragistics.Win.UltraWinToolbars.ButtonTool("BtnStatistical");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool14 = new Infragistics.Win.UltraWinToolbars.ButtonTool("BtnNatural");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool15 = new Infragistics.Win.UltraWinToolbars.ButtonTool("BtnLogarithmic");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool16 = new Infragistics.Win.UltraWinToolbars.ButtonTool("Laden");
            Infragistics.Win.Appearance appearance5 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool17 = new Infragistics.Win.UltraWinToolbars.ButtonTool("Speichern");
            Infragistics.Win.Appearance appearance6 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ComboBoxTool comboBoxTool3 = new Infragistics.Win.UltraWinToolbars.ComboBoxTool("Ranges");
            Infragistics.Win.Appearance appearance7 = new Infragistics.Win.Appearance();
            Infragistics.Win.ValueList valueList1 = new Infragistics.Win.ValueList(0);
            Infragistics.Win.Appearance appearance8 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ComboBoxTool comboBoxTool4 = new Infragistics.Win.UltraWinToolbars.ComboBoxTool("Rangebounds");
            Infragistics.Win.ValueList valueList2 = new Infragistics.Win.ValueList(0);
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool18 = new Infragistics.Win.UltraWinToolbars.ButtonTool("BtnStatistical");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool19 = new Infragistics.Win.UltraWinToolbars.ButtonTool("SymbolRamp");
            Infragistics.Win.Appearance appearance18 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool20 = new Infragistics.Win.UltraWinToolbars.ButtonTool("PenRamp");
            Infragistics.Win.Appearance appearance19 = new Infragistics.Win.Appearance();
            this.ultraToolbarsManager1 = new Infragistics.Win.UltraWinToolbars.UltraToolbarsManager(this.components);
            this._GridPresentationControl_Toolbars_Dock_Area_Top = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this._GridPresentationControl_Toolbars_Dock_Area_Bottom = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this._GridPresentationControl_Toolbars_Dock_Area_Left = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this._GridPresentationControl_Toolbars_Dock_Area_Right = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            ((System.ComponentModel.ISupportInitialize)(this.ultraToolbarsManager1)).BeginInit();
            this.SuspendLayout();
            // 
            // ultraToolbarsManager1
            // 
            this.ultraToolbarsManager1.AlwaysShowMenusExpanded = Infragistics.Win.DefaultableBoolean.True;
            appearance2.BackColor = System.Drawing.SystemColors.Control;
            appearance2.BackColor2 = System.Drawing.SystemColors.Control;
            this.ultraToolbarsManager1.Appearance = appearance2;
            this.ultraToolbarsManager1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.ultraToolbarsManager1.DesignerFlags = 0;
            this.ultraToolbarsManager1.DockWithinContainer = this;
            this.ultraToolbarsManager1.LockToolbars = true;
            this.ultraToolbarsManager1.RuntimeCustomizationOptions = Infragistics.Win.UltraWinToolbars.RuntimeCustomizationOptions.None;
            this.ultraToolbarsManager1.ShowFullMenusDelay = 500;
            this.ultraToolbarsManager1.Style = Infragistics.Win.UltraWinToolbars.ToolbarStyle.Office2003;
            ultraToolbar1.DockedColumn = 0;
            ultraToolbar1.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Bottom;
            ultraToolbar1.DockedRow = 0;
            ultraToolbar1.IsMainMenuBar = true;
            comboBoxTool1.InstanceProps.Width = 51;
            comboBoxTool2.InstanceProps.Width = 79;
            ultraToolbar1.NonInheritedTools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            buttonTool1,
            buttonTool2,
            buttonTool3,
            popupMenuTool1,
            buttonTool4,
            buttonTool5,
            comboBoxTool1,
            comboBoxTool2});
            ultraToolbar1.Settings.AllowCustomize = Infragistics.Win.DefaultableBoolean.False;
            ultraToolbar1.Settings.AllowDockBottom = Infragistics.Win.DefaultableBoolean.True;
            ultraToolbar1.Settings.AllowDockLeft = Infragistics.Win.DefaultableBoolean.False;
            ultraToolbar1.Settings.AllowDockRight = Infragistics.Win.DefaultableBoolean.False;
            ultraToolbar1.Settings.AllowDockTop = Infragistics.Win.DefaultableBoolean.False;
            ultraToolbar1.Settings.AllowFloating = Infragistics.Win.DefaultableBoolean.False;
            ultraToolbar1.Settings.AllowHiding = Infragistics.Win.DefaultableBoolean.False;
            ultraToolbar1.Settings.FillEntireRow = Infragistics.Win.DefaultableBoolean.True;
            ultraToolbar1.Settings.GrabHandleStyle = Infragistics.Win.UltraWinToolbars.GrabHandleStyle.None;
            ultraToolbar1.Settings.PaddingBottom = 2;
            ultraToolbar1.Settings.PaddingTop = 2;
            ultraToolbar1.ShowInToolbarList = false;
            ultraToolbar1.Text = "UltraToolbar1";
            this.ultraToolbarsManager1.Toolbars.AddRange(new Infragistics.Win.UltraWinToolbars.UltraToolbar[] {
            ultraToolbar1});
            this.ultraToolbarsManager1.ToolbarSettings.AllowCustomize = Infragistics.Win.DefaultableBoolean.False;
            this.ultraToolbarsManager1.ToolbarSettings.PaddingBottom = 0;
            this.ultraToolbarsManager1.ToolbarSettings.PaddingLeft = 4;
            this.ultraToolbarsManager1.ToolbarSettings.PaddingRight = 0;
            this.ultraToolbarsManager1.ToolbarSettings.PaddingTop = 0;
            this.ultraToolbarsManager1.ToolbarSettings.ToolSpacing = 3;
            buttonTool6.SharedPropsInternal.Caption = "Gleichverteilt";
            buttonTool7.SharedPropsInternal.Caption = "Gleiche Abstände";
            buttonTool8.SharedPropsInternal.Caption = "Natürliche Grenzen";
            buttonTool9.SharedPropsInternal.Caption = "Logarithmische Abstände";
            appearance3.Image = ((object)(resources.GetObject("appearance2.Image")));
            buttonTool10.SharedPropsInternal.AppearancesSmall.Appearance = appearance3;
            buttonTool10.SharedPropsInternal.Caption = "Farbverlauf";
            popupMenuTool2.DropDownArrowStyle = Infragistics.Win.UltraWinToolbars.DropDownArrowStyle.DoubleArrow;
            appearance4.Image = ((object)(resources.GetObject("appearance3.Image")));
            popupMenuTool2.SharedPropsInternal.AppearancesSmall.Appearance = appearance4;
            popupMenuTool2.SharedPropsInternal.Caption = "Verteilung";
            popupMenuTool2.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            buttonTool11,
            buttonTool12,
            buttonTool13,
            buttonTool14,
            buttonTool15});
            appearance5.Image = ((object)(resources.GetObject("appearance4.Image")));
            buttonTool16.SharedPropsInternal.AppearancesSmall.Appearance = appearance5;
            buttonTool16.SharedPropsInternal.Caption = "Laden";
            appearance6.Image = ((object)(resources.GetObject("appearance5.Image")));
            buttonTool17.SharedPropsInternal.AppearancesSmall.Appearance = appearance6;
            buttonTool17.SharedPropsInternal.Caption = "Speichern";
            appearance7.TextHAlignAsString = "Right";
            comboBoxTool3.EditAppearance = appearance7;
            comboBoxTool3.SharedPropsInternal.Caption = "Ranges";
            appearance8.TextHAlignAsString = "Right";
            valueList1.Appearance = appearance8;
            comboBoxTool3.ValueList = valueList1;
            comboBoxTool4.SharedPropsInternal.Caption = "Rangebounds";
            comboBoxTool4.ValueList = valueList2;
            buttonTool18.SharedPropsInternal.Caption = "Statistisch verteilt";
            appearance18.Image = ((object)(resources.GetObject("appearance18.Image")));
            buttonTool19.SharedPropsInternal.AppearancesSmall.Appearance = appearance18;
            buttonTool19.SharedPropsInternal.Caption = "SymbolRamp";
            appearance19.Image = ((object)(resources.GetObject("appearance19.Image")));
            buttonTool20.SharedPropsInternal.AppearancesSmall.Appearance = appearance19;
            buttonTool20.SharedPropsInternal.Caption = "PenRamp";
            this.ultraToolbarsManager1.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            buttonTool6,
            buttonTool7,
            buttonTool8,
            buttonTool9,
            buttonTool10,
            popupMenuTool2,
            buttonTool16,
            buttonTool17,
            comboBoxTool3,
            comboBoxTool4,
            buttonTool18,
            buttonTool19,
            buttonTool20});
            this.ultraToolbarsManager1.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(this.ultraToolbarsManager1_ToolClick);
            this.ultraToolbarsManager1.BeforeDisplayCustomizeDialog += new Infragistics.Win.UltraWinToolbars.BeforeDisplayCustomizeDialogEventHandler(this.ultraToolbarsManager1_BeforeDisplayCustomizeDialog);
            // 
            // _GridPresentationControl_Toolbars_Dock_Area_Top
            // 
            this._GridPresentationControl_Toolbars_Dock_Area_Top.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._GridPresentationControl_Toolbars_Dock_Area_Top.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(215)))), ((int)(((byte)(215)))), ((int)(((byte)(229)))));
            this._GridPresentationControl_Toolbars_Dock_Area_Top.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Top;
            this._GridPresentationControl_Toolbars_Dock_Area_Top.ForeColor = System.Drawing.SystemColors.ControlText;
            this._GridPresentationControl_Toolbars_Dock_Area_Top.Location = new System.Drawing.Point(0, 0);
            this._GridPresentationControl_Toolbars_Dock_Area_Top.Name = "_GridPresentationControl_Toolbars_Dock_Area_Top";
            this._GridPresentationControl_Toolbars_Dock_Area_Top.Size = new System.Drawing.Size(312, 0);
            this._GridPresentationControl_Toolbars_Dock_Area_Top.ToolbarsManager = this.ultraToolbarsManager1;
            // 
            // _GridPresentationControl_Toolbars_Dock_Area_Bottom
            // 
            this._GridPresentationControl_Toolbars_Dock_Area_Bottom.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._GridPresentationControl_Toolbars_Dock_Area_Bottom.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(215)))), ((int)(((byte)(215)))), ((int)(((byte)(229)))));
            this._GridPresentationControl_Toolbars_Dock_Area_Bottom.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Bottom;
            this._GridPresentationControl_Toolbars_Dock_Area_Bottom.ForeColor = System.Drawing.SystemColors.ControlText;
            this._GridPresentationControl_Toolbars_Dock_Area_Bottom.Location = new System.Drawing.Point(0, -1);
            this._GridPresentationControl_Toolbars_Dock_Area_Bottom.Name = "_GridPresentationControl_Toolbars_Dock_Area_Bottom";
            this._GridPresentationControl_Toolbars_Dock_Area_Bottom.Size = new System.Drawing.Size(312, 29);
            this._GridPresentationControl_Toolbars_Dock_Area_Bottom.ToolbarsManager = this.ultraToolbarsManager1;
            // 
            // _GridPresentationControl_Toolbars_Dock_Area_Left
            // 
            this._GridPresentationControl_Toolbars_Dock_Area_Left.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._GridPresentationControl_Toolbars_Dock_Area_Left.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(215)))), ((int)(((byte)(215)))), ((int)(((byte)(229)))));
            this._GridPresentationControl_Toolbars_Dock_Area_Left.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Left;
            this._GridPresentationControl_Toolbars_Dock_Area_Left.ForeColor = System.Drawing.SystemColors.ControlText;
            this._GridPresentationControl_Toolbars_Dock_Area_Left.Location = new System.Drawing.Point(0, 0);
            this._GridPresentationControl_Toolbars_Dock_Area_Left.Name = "_GridPresentationControl_Toolbars_Dock_Area_Left";
            this._GridPresentationControl_Toolbars_Dock_Area_Left.Size = new System.Drawing.Size(0, 0);
            this._GridPresentationControl_Toolbars_Dock_Area_Left.ToolbarsManager = this.ultraToolbarsManager1;
            // 
            // _GridPresentationControl_Toolbars_Dock_Area_Right
            // 
            this._GridPresentationControl_Toolbars_Dock_Area_Right.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._GridPresentationControl_Toolbars_Dock_Area_Right.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(215)))), ((int)(((byte)(215)))), ((int)(((byte)(229)))));
            this._GridPresentationControl_Toolbars_Dock_Area_Right.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Right;
            this._GridPresentationControl_Toolbars_Dock_Area_Right.ForeColor = System.Drawing.SystemColors.ControlText;
            this._GridPresentationControl_Toolbars_Dock_Area_Right.Location = new System.Drawing.Point(312, 0);
            this._GridPresentationControl_Toolbars_Dock_Area_Right.Name = "_GridPresentationControl_Toolbars_Dock_Area_Right";
            this._GridPresentationControl_Toolbars_Dock_Area_Right.Size = new System.Drawing.Size(0, 0);
            this._GridPresentationControl_Toolbars_Dock_Area_Right.ToolbarsManager = this.ultraToolbarsManager1;
            // 
            // PresentationOptions
            // 
            this.Controls.Add(this._GridPresentationControl_Toolbars_Dock_Area_Right);
            this.Controls.Add(this._GridPresentationControl_Toolbars_Dock_Area_Left);
            this.Controls.Add(this._GridPresentationControl_Toolbars_Dock_Area_Top);
            this.Controls.Add(this._GridPresentationControl_Toolbars_Dock_Area_Bottom);
            this.Name = "PresentationOptions";
            this.Size = new System.Drawing.Size(312, 28);
            this.Resize += new System.EventHandler(this.PresentationOptions_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.ultraToolbarsManager1)).EndInit();
            this.ResumeLayout(false);

        }


		#endregion Windows Form Designer generated code


        /// <summary>
        /// Wired in InitializeComponent. It dispatches on the clicked tool's key, and each case
        /// raises its event only when a handler is attached.
        /// </summary>
        private void ultraToolbarsManager1_ToolClick(object sender, Infragistics.Win.UltraWinToolbars.ToolClickEventArgs e)
        {
            try
            {
                // Keys with no case, such as the two combo tools, fall through without any action.
                switch (e.Tool.Key)
                {

                    // The keys do not match the enum names one to one; for example, "BtnUniformly"
                    // reports EqualDistance and "BtnEqual" reports EqualNumber.
                    case "BtnUniformly":
                        {
                            if (this.DistributionChanged != null)
                            {
                                this.DistributionChanged(RangeCalcMode.EqualDistance);
                            }
                            break;
                        }

                    case "BtnEqual":
                        {
                            if (this.DistributionChanged != null)
                            {
                                this.DistributionChanged(RangeCalcMode.EqualNumber);
                            }
                            break;
                        }
                    case "BtnNatural":
                        {
                            if (this.DistributionChanged != null)
                            {
                                this.DistributionChanged(RangeCalcMode.Natural);
                            }
                            break;
                        }
                    case "BtnLogarithmic":
                        {
                            if (this.DistributionChanged != null)
                            {
                                this.DistributionChanged(RangeCalcMode.Logarithmic);
                            }
                            break;
                        }
                    case "BtnStatistical":
                        {
                            if (this.DistributionChanged != null)
                            {
                                this.DistributionChanged(RangeCalcMode.Statistical);
                            }
                            break;
                        }
                    case "Farbverlauf":
                        {
                            if (this.ColorGradientClicked != null)
                            {
                                // Click events pass null EventArgs, so subscribers must not
                                // dereference e.
                                this.ColorGradientClicked(this, null);
                            }
                            break;
                        }
                    case "Laden":
                        {
                            if (this.LoadRangesClicked != null)
                            {
                                this.LoadRangesClicked(this, null);
                            }
                            break;
                        }
                    case "Speichern":
                        {
                            if (this.SaveRangesClicked != null)
                            {
                                this.SaveRangesClicked(this, null);
                            }
                            break;
                        }
                    // Clicking the "Verteilung" tool opens its popup. The five distribution
                    // buttons inside it then come back through this same handler under their own
                    // keys.
                    case "Verteilung":
                        {
                            ((Infragistics.Win.UltraWinToolbars.PopupToolBase)((Infragistics.Win.UltraWinToolbars.PopupMenuTool)(e.Tool))).ShowPopup();
                            break;

                        }
                    // "SymbolRamp" and "PenRamp" can only be clicked after the owner makes them
                    // visible, because the constructor hides them.
                    case "SymbolRamp":
                        {
                            if (this.SymbolRampClicked != null)
                            {
                                this.SymbolRampClicked(this, null);
                            }
                            break;

                        }
                    case "PenRamp":
                        {
                            if (this.PenRampClicked != null)
                            {
                                this.PenRampClicked(this, null);
                            }
                            break;

                        }



                }
            }
            catch (Exception ex)
            {
                // Exceptions thrown by subscribers are caught here as well, because the events are
                // raised inside this try.
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Converts the selected index of the "Rangebounds" combo into a RangeBoundsMode and
        /// reports it through RangeBoundsModeChanged.
        /// </summary>
        private void cbRangeMode_ToolValueChanged(object sender, Infragistics.Win.UltraWinToolbars.ToolEventArgs e)
        {
			try
			{
				// A SelectedIndex set by SetRangeBoundsMode is not echoed back as
				// RangeBoundsModeChanged.
				if (_Initializing) return;
				RangeBoundsMode rbm;
				// The indices must follow the item order added in the constructor and used by
				// SetRangeBoundsMode. Reordering one place without the others swaps modes.
				switch (cbRangeMode.SelectedIndex)
				{
					case 0 :
						rbm = RangeBoundsMode.GreaterLow;
						break;
					case 1 :
						rbm = RangeBoundsMode.LessHigh;
						break;
					case 2 :
						rbm = RangeBoundsMode.GreaterEqualLow;
						break;
					case 3 :
						rbm = RangeBoundsMode.LessEqualHigh;
						break;
					case 4 :
						rbm = RangeBoundsMode.GreaterEqualLow_LessHigh;
						break;
					case 5 :
						rbm = RangeBoundsMode.GreaterLow_LessEqualHigh;
						break;
					default :
                        // SelectedIndex is -1 when nothing is selected, and that case falls back
                        // to LessEqualHigh.
                        rbm = RangeBoundsMode.LessEqualHigh;
						break;
				}
				if (this.RangeBoundsModeChanged != null) RangeBoundsModeChanged(rbm);
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		
        }

		/// <summary>
		/// Returns -1 as a sentinel for unparsable input; cbRanges_ToolValueChanged treats it like
		/// zero or any negative entry. The cast truncates nothing, because the Integer style admits
		/// no fractional part.
		/// </summary>
		private int stringToInt(string s)
		{
			double dbl ;
			// NumberStyles.Integer allows a sign and surrounding blanks but no decimal point or
			// thousands separator. " 12 " gives 12, while "12.5", "" and null give -1.
			if (double.TryParse(s,NumberStyles.Integer,NumberFormatInfo.CurrentInfo, out dbl)) return (int)dbl;
			else return(-1);
		}

        /// <summary>
        /// Checks a class count the user picked or typed. Values from 1 to 100 are reported through
        /// ClassCountChanged, larger values are clamped to 100 and reported, and anything else
        /// reverts to _ClassCount without an event.
        /// </summary>
        private void cbRanges_ToolValueChanged(object sender, Infragistics.Win.UltraWinToolbars.ToolEventArgs e)
        {
			try
			{
				// Programmatic changes from SetClasses set _Initializing so this handler returns
				// before raising ClassCountChanged back to the caller.
				if (_Initializing) return;
                // The combo is disabled while the entry is processed. The nested call raised by a
                // corrective write also passes through here and re-enables the combo before the
                // outer call finishes.
                this.cbRanges.SharedProps.Enabled = false;
				if (!_InvalidNumberRead)
				{
					// Writing cbRanges.Value below raises this handler again. _InvalidNumberRead
					// makes that nested call skip parsing, so the correction neither raises an
					// event nor recurses.
					int gg = stringToInt((string)this.cbRanges.Value);
					// Entries above the list maximum are clamped to 100 and still reported. For
					// example, "250" becomes "100" and ClassCountChanged(100) fires.
					if (gg>100)
					{
						gg = 100;
						_InvalidNumberRead=true;
						this.cbRanges.Value = "100";
						_InvalidNumberRead=false;
					}
					// Zero, -1 from a failed parse, or a typed negative reaches the else branch.
					if (gg >= 1)
					{
						if (this.ClassCountChanged != null) this.ClassCountChanged(gg);
					}
					else
					{
						_InvalidNumberRead=true;
						// A rejected entry reverts to _ClassCount, which only SetClasses updates,
						// so no event is raised for it.
						this.cbRanges.Value = _ClassCount.ToString();
						_InvalidNumberRead=false;
					}
				}
                // Re-enabled on the normal path; the catch below does the same when processing
                // throws, so the combo does not stay disabled.
                this.cbRanges.SharedProps.Enabled = true;
			}
			catch (Exception ex)
			{
				// Restores the combo before reporting, so it stays usable after the error is
				// handled.
				this.cbRanges.SharedProps.Enabled = true;
				GuiTools.HandleUnexpectedException(this, ex);
			}
		
        }
	
		#endregion IDE PARTS

        /// <summary>
        /// Wired in InitializeComponent; it cancels the customize dialog every time it would open.
        /// </summary>
        private void ultraToolbarsManager1_BeforeDisplayCustomizeDialog(object sender, Infragistics.Win.UltraWinToolbars.BeforeDisplayCustomizeDialogEventArgs e)
        {
            try
            {
                // Customisation is blocked completely, matching LockToolbars and
                // RuntimeCustomizationOptions.None.
                e.Cancel=true;
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }

        }

        /// <summary>
        /// Wired in InitializeComponent; it keeps the toolbar's dock area the same size as the
        /// control whenever the control is resized.
        /// </summary>
        private void PresentationOptions_Resize(object sender, EventArgs e)
        {
            try
            {
                // The only toolbar docks at the bottom, so its dock area is stretched to cover the
                // whole control.
                _GridPresentationControl_Toolbars_Dock_Area_Bottom.Size = new System.Drawing.Size(this.Width, this.Height);
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }

        }
	}
}
