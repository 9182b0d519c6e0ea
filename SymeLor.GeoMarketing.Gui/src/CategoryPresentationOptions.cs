/*
 * Hosts one locked toolbar, docked at the bottom of this user control, whose buttons set category
 * presentation options: same symbols or same lines for all categories, a colour gradient, keeping
 * line widths, and drawing vector objects. Every property and the click handler find tools in the
 * manager's Tools collection by string key, so the keys registered in InitializeComponent must
 * match these strings exactly. One ToolClick handler turns each click into the matching public
 * event. The constructor has to run InitializeComponent before any key lookup. The Resize handler
 * keeps the bottom dock area sized to the whole control.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace SymeLor.GeoMarketing.Gui
{
    ///<summary>
    ///Kontrol, welches das festlegen von Puntklevisualisierungs-Rahmenbedingungen ermöglicht.
    ///Für die einzelnen Kategorien können unterschiedliche Zeichensätze, Farben oder Größe verwendet werden
    ///Kann auch für Farbverläufe verwendet werden
    ///</summary>
    internal class CategoryPresentationOptions : System.Windows.Forms.UserControl
    {

        #region UI-Member

        /// <summary>
        /// Owns every tool, and the control's properties read and write tool state through it by
        /// key.
        /// </summary>
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsManager ultraToolbarsManager1;
        /// <summary>
        /// Only the bottom dock area ever holds the toolbar, because ultraToolbar1 is docked at
        /// Bottom and docking top, left, right or floating is disallowed.
        /// </summary>
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _GridPresentationControl_Toolbars_Dock_Area_Top;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _GridPresentationControl_Toolbars_Dock_Area_Bottom;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _GridPresentationControl_Toolbars_Dock_Area_Left;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _GridPresentationControl_Toolbars_Dock_Area_Right;
        /// <summary>
        /// Container passed to the toolbar manager's constructor, so disposing it in Dispose also
        /// disposes the manager.
        /// </summary>
        private System.ComponentModel.IContainer components;

        ///<summary>Tritt ein nachdem der Same Symbols Button gedrückt wurde</summary>
        public event EventHandler SameSymbolsClicked;
        ///<summary>Tritt ein nachdem der Same Lines Button gedrückt wurde</summary>
        public event EventHandler SameLinesClicked;
        ///<summary>Tritt auf wenn der Zustand des Keep Line Widths Buttons geändert wurde</summary>
        public event EventHandler KeepLineWidthsChanged;
        ///<summary>Wird ausgelöst wenn der ColorGradient Button gedrück wurde</summary>
        public event EventHandler ColorGradientClicked;
        ///<summary>Tritt nachdem ein Wechseln des Zustands des DrawObjects Checkbuttons zwischen angehakt und nicht angehakt auf</summary>
        public event EventHandler DrawObjectsChanged;
        #endregion

        ///<summary>Toolbarbutton, welcher erlaubt die Linienbreite beizubehalten</summary>
        public bool KeepLineWidth
        {
            // The cast works because KeepLineWidths is registered as a StateButtonTool. If the key
            // named a plain ButtonTool, this cast would throw InvalidCastException.
            get { return ((Infragistics.Win.UltraWinToolbars.StateButtonTool)ultraToolbarsManager1.Tools["KeepLineWidths"]).Checked; }
            set { ((Infragistics.Win.UltraWinToolbars.StateButtonTool)ultraToolbarsManager1.Tools["KeepLineWidths"]).Checked = value; }
        }
        
        ///<summary>Toolbarbutton, welcher angibt ob die Objekte im Darstellungsindex gezeichnet werden sollen (z.B. Vektorobjekte wie Strassen, Eisenbahn etc.)</summary>
        public bool DrawObjects
        {
            // Same cast pattern as KeepLineWidth. DrawObjects is the second state button, so
            // Checked holds its on/off state.
            get { return ((Infragistics.Win.UltraWinToolbars.StateButtonTool)ultraToolbarsManager1.Tools["DrawObjects"]).Checked; }
            set { ((Infragistics.Win.UltraWinToolbars.StateButtonTool)ultraToolbarsManager1.Tools["DrawObjects"]).Checked = value; }
  
        }


        #region public members
        ///<summary>Gibt an bzw. legt fest ob der Button Linien können für alle Kategorien gleich gesetzt sein soll angezeigt wird</summary>
        public bool ShowSameLine
        {
            // Visibility is set through SharedProps, which the root tool and the toolbar instance
            // with the same key share. Hiding the tool therefore removes the visible button.
            get { return (ultraToolbarsManager1.Tools["SameLines"].SharedProps.Visible); }
            set { ultraToolbarsManager1.Tools["SameLines"].SharedProps.Visible = value; }
        }

        
        ///<summary>Gibt an bzw. legt fest ob der Button Symbole können für alle Kategorien gleich gesetzt sein soll angezeigt wird</summary>
        public bool ShowSameSymbol
        {
            get { return ultraToolbarsManager1.Tools["SameSymbols"].SharedProps.Visible; }
            set { ultraToolbarsManager1.Tools["SameSymbols"].SharedProps.Visible = value; }
        }

        
        ///<summary>Gibt an bzw. legt fest, ob der Button "Fehler" sichtbar sein soll</summary>
        public bool ShowError
        {
            // The constructor hides the Error tool, so it only appears after a caller sets this to
            // true.
            get { return ultraToolbarsManager1.Tools["Error"].SharedProps.Visible; }
            set { ultraToolbarsManager1.Tools["Error"].SharedProps.Visible = value; }
        }

        ///<summary>Gibt an bzw. legt fest, ob der Button "Linienbreiten beibehalten" sichtbar sein soll</summary>
        public bool ShowKeepLineWidth
        {
            get { return ultraToolbarsManager1.Tools["KeepLineWidths"].SharedProps.Visible; }
            set { ultraToolbarsManager1.Tools["KeepLineWidths"].SharedProps.Visible = value; }
        }

        ///<summary>Gibt an bzw. legt fest, ob der Button "Vektorobjekte zeichen" sichtbar sein soll</summary>
        public bool ShowDrawObjects
        {
            get { return ultraToolbarsManager1.Tools["DrawObjects"].SharedProps.Visible; }
            set { ultraToolbarsManager1.Tools["DrawObjects"].SharedProps.Visible = value; }
        }

        ///<summary>Gibt an bzw. legt fest, ob die Schaltfläche Farbverlauf
        ///verwendet werden soll </summary>
        public bool ShowColorGradient
        {
            // The key "Farbverlauf" is the tool whose click raises ColorGradientClicked.
            get { return ultraToolbarsManager1.Tools["Farbverlauf"].SharedProps.Visible; }
            set { ultraToolbarsManager1.Tools["Farbverlauf"].SharedProps.Visible = value; }
        }
        #endregion
        #region Konstruktoren

        ///<summary>Standard-Konstruktor</summary>
        public CategoryPresentationOptions()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

            //set style of contextmenus
            ultraToolbarsManager1.Style = GuiConstants.ContextMenuStyle;

            //set texts
            ultraToolbarsManager1.Tools["Farbverlauf"].SharedProps.ToolTipText = GuiManager.StringTable.Get("TTFarbverlauf");
            // Tooltips are looked up in the string table by key, so they follow whatever language
            // that table serves.
            ultraToolbarsManager1.Tools["SameSymbols"].SharedProps.ToolTipText = GuiManager.StringTable.Get("TTSameSymbols");
            ultraToolbarsManager1.Tools["SameLines"].SharedProps.ToolTipText = GuiManager.StringTable.Get("TTSameLines");
            ultraToolbarsManager1.Tools["KeepLineWidths"].SharedProps.ToolTipText = GuiManager.StringTable.Get("TTKeepLineWidths");
            ultraToolbarsManager1.Tools["DrawObjects"].SharedProps.ToolTipText = GuiManager.StringTable.Get("TTDrawObjects");

            // The Error tool gets an empty tooltip and starts hidden. ShowError is the only member
            // here that can make it visible.
            ultraToolbarsManager1.Tools["Error"].SharedProps.ToolTipText = "";
            ultraToolbarsManager1.Tools["Error"].SharedProps.Visible = false;

            // This font applies to the manager-wide appearance that InitializeComponent assigned,
            // so it covers every button caption.
            ultraToolbarsManager1.Appearance.FontData.Name = "Microsoft Sans Serif";
            ultraToolbarsManager1.Appearance.FontData.SizeInPoints = 8.25F;
        }
        #endregion
        #region Dispose
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Managed components are released only when disposing is true. The base call still
            // runs in both cases.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            Infragistics.Win.Appearance appearance5 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.UltraToolbar ultraToolbar1 = new Infragistics.Win.UltraWinToolbars.UltraToolbar("UltraToolbar1");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool2 = new Infragistics.Win.UltraWinToolbars.ButtonTool("Farbverlauf");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool1 = new Infragistics.Win.UltraWinToolbars.ButtonTool("SameSymbols");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool3 = new Infragistics.Win.UltraWinToolbars.ButtonTool("SameLines");
            Infragistics.Win.UltraWinToolbars.StateButtonTool stateButtonTool2 = new Infragistics.Win.UltraWinToolbars.StateButtonTool("KeepLineWidths");
            Infragistics.Win.UltraWinToolbars.StateButtonTool stateButtonTool1 = new Infragistics.Win.UltraWinToolbars.StateButtonTool("DrawObjects");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool4 = new Infragistics.Win.UltraWinToolbars.ButtonTool("Error");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool5 = new Infragistics.Win.UltraWinToolbars.ButtonTool("Farbverlauf");
            Infragistics.Win.Appearance appearance3 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool6 = new Infragistics.Win.UltraWinToolbars.ButtonTool("SameSymbols");
            Infragistics.Win.Appearance appearance5_1 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool7 = new Infragistics.Win.UltraWinToolbars.ButtonTool("SameLines");
            Infragistics.Win.Appearance appearance4 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.StateButtonTool stateButtonTool3 = new Infragistics.Win.UltraWinToolbars.StateButtonTool("KeepLineWidths");
            Infragistics.Win.Appearance appearance6 = new Infragistics.Win.Appearance();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CategoryPresentationOptions));
            Infragistics.Win.UltraWinToolbars.StateButtonTool stateButtonTool4 = new Infragistics.Win.UltraWinToolbars.StateButtonTool("DrawObjects");
            Infragistics.Win.Appearance appearance7 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool8 = new Infragistics.Win.UltraWinToolbars.ButtonTool("Error");
            Infragistics.Win.Appearance appearance6_1 = new Infragistics.Win.Appearance();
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
            appearance5.BackColor = System.Drawing.SystemColors.Control;
            appearance5.BackColor2 = System.Drawing.SystemColors.Control;
            this.ultraToolbarsManager1.Appearance = appearance5;
            this.ultraToolbarsManager1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.ultraToolbarsManager1.DesignerFlags = 0;
            this.ultraToolbarsManager1.DockWithinContainer = this;
            this.ultraToolbarsManager1.LockToolbars = true;
            this.ultraToolbarsManager1.RuntimeCustomizationOptions = Infragistics.Win.UltraWinToolbars.RuntimeCustomizationOptions.None;
            this.ultraToolbarsManager1.ShowFullMenusDelay = 500;
            this.ultraToolbarsManager1.Style = Infragistics.Win.UltraWinToolbars.ToolbarStyle.Office2010;
            ultraToolbar1.DockedColumn = 0;
            ultraToolbar1.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Bottom;
            ultraToolbar1.DockedRow = 0;
            ultraToolbar1.IsMainMenuBar = true;
            ultraToolbar1.NonInheritedTools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            buttonTool2,
            buttonTool1,
            buttonTool3,
            stateButtonTool2,
            stateButtonTool1,
            buttonTool4});
            ultraToolbar1.Settings.AllowCustomize = Infragistics.Win.DefaultableBoolean.False;
            ultraToolbar1.Settings.AllowDockBottom = Infragistics.Win.DefaultableBoolean.True;
            ultraToolbar1.Settings.AllowDockLeft = Infragistics.Win.DefaultableBoolean.False;
            ultraToolbar1.Settings.AllowDockRight = Infragistics.Win.DefaultableBoolean.False;
            ultraToolbar1.Settings.AllowDockTop = Infragistics.Win.DefaultableBoolean.False;
            ultraToolbar1.Settings.AllowFloating = Infragistics.Win.DefaultableBoolean.False;
            ultraToolbar1.Settings.AllowHiding = Infragistics.Win.DefaultableBoolean.False;
            ultraToolbar1.Settings.FillEntireRow = Infragistics.Win.DefaultableBoolean.True;
            ultraToolbar1.Settings.GrabHandleStyle = Infragistics.Win.UltraWinToolbars.GrabHandleStyle.Hidden;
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
            appearance3.Image = SymeLor.GeoMarketing.Gui.IconResources.color_distribution_16;
            buttonTool5.SharedPropsInternal.AppearancesSmall.Appearance = appearance3;
            buttonTool5.SharedPropsInternal.Caption = "Farbverlauf";
            appearance5_1.Image = SymeLor.GeoMarketing.Gui.IconResources.pin_16;
            buttonTool6.SharedPropsInternal.AppearancesSmall.Appearance = appearance5_1;
            buttonTool6.SharedPropsInternal.Caption = "SameSymbols";
            appearance4.Image = SymeLor.GeoMarketing.Gui.IconResources.pen_type_16;
            buttonTool7.SharedPropsInternal.AppearancesSmall.Appearance = appearance4;
            buttonTool7.SharedPropsInternal.Caption = "SameLines";
            appearance6.Image = ((object)(resources.GetObject("appearance5.Image")));
            stateButtonTool3.SharedPropsInternal.AppearancesSmall.Appearance = appearance6;
            stateButtonTool3.SharedPropsInternal.Caption = "KeepLineWidths";
            appearance7.Image = SymeLor.GeoMarketing.Gui.IconResources.LayerTypeArea_16;
            stateButtonTool4.SharedPropsInternal.AppearancesSmall.Appearance = appearance7;
            stateButtonTool4.SharedPropsInternal.Caption = "DrawObjects";
            appearance6_1.Image = ((object) (((object)(SymeLor.GeoMarketing.Gui.IconResources.error_16))));
            buttonTool8.SharedPropsInternal.AppearancesSmall.Appearance = appearance6_1;
            this.ultraToolbarsManager1.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            buttonTool5,
            buttonTool6,
            buttonTool7,
            stateButtonTool3,
            stateButtonTool4,
            buttonTool8});
            this.ultraToolbarsManager1.BeforeDisplayCustomizeDialog += new Infragistics.Win.UltraWinToolbars.BeforeDisplayCustomizeDialogEventHandler(this.ultraToolbarsManager1_BeforeDisplayCustomizeDialog);
            this.ultraToolbarsManager1.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(this.ultraToolbarsManager1_ToolClick);
            // 
            // _GridPresentationControl_Toolbars_Dock_Area_Top
            // 
            this._GridPresentationControl_Toolbars_Dock_Area_Top.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._GridPresentationControl_Toolbars_Dock_Area_Top.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(223)))), ((int)(((byte)(233)))), ((int)(((byte)(245)))));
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
            this._GridPresentationControl_Toolbars_Dock_Area_Bottom.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(223)))), ((int)(((byte)(233)))), ((int)(((byte)(245)))));
            this._GridPresentationControl_Toolbars_Dock_Area_Bottom.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Bottom;
            this._GridPresentationControl_Toolbars_Dock_Area_Bottom.ForeColor = System.Drawing.SystemColors.ControlText;
            this._GridPresentationControl_Toolbars_Dock_Area_Bottom.Location = new System.Drawing.Point(0, 1);
            this._GridPresentationControl_Toolbars_Dock_Area_Bottom.Name = "_GridPresentationControl_Toolbars_Dock_Area_Bottom";
            this._GridPresentationControl_Toolbars_Dock_Area_Bottom.Size = new System.Drawing.Size(312, 27);
            this._GridPresentationControl_Toolbars_Dock_Area_Bottom.ToolbarsManager = this.ultraToolbarsManager1;
            // 
            // _GridPresentationControl_Toolbars_Dock_Area_Left
            // 
            this._GridPresentationControl_Toolbars_Dock_Area_Left.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._GridPresentationControl_Toolbars_Dock_Area_Left.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(223)))), ((int)(((byte)(233)))), ((int)(((byte)(245)))));
            this._GridPresentationControl_Toolbars_Dock_Area_Left.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Left;
            this._GridPresentationControl_Toolbars_Dock_Area_Left.ForeColor = System.Drawing.SystemColors.ControlText;
            this._GridPresentationControl_Toolbars_Dock_Area_Left.Location = new System.Drawing.Point(0, 0);
            this._GridPresentationControl_Toolbars_Dock_Area_Left.Name = "_GridPresentationControl_Toolbars_Dock_Area_Left";
            this._GridPresentationControl_Toolbars_Dock_Area_Left.Size = new System.Drawing.Size(0, 1);
            this._GridPresentationControl_Toolbars_Dock_Area_Left.ToolbarsManager = this.ultraToolbarsManager1;
            // 
            // _GridPresentationControl_Toolbars_Dock_Area_Right
            // 
            this._GridPresentationControl_Toolbars_Dock_Area_Right.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._GridPresentationControl_Toolbars_Dock_Area_Right.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(223)))), ((int)(((byte)(233)))), ((int)(((byte)(245)))));
            this._GridPresentationControl_Toolbars_Dock_Area_Right.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Right;
            this._GridPresentationControl_Toolbars_Dock_Area_Right.ForeColor = System.Drawing.SystemColors.ControlText;
            this._GridPresentationControl_Toolbars_Dock_Area_Right.Location = new System.Drawing.Point(312, 0);
            this._GridPresentationControl_Toolbars_Dock_Area_Right.Name = "_GridPresentationControl_Toolbars_Dock_Area_Right";
            this._GridPresentationControl_Toolbars_Dock_Area_Right.Size = new System.Drawing.Size(0, 1);
            this._GridPresentationControl_Toolbars_Dock_Area_Right.ToolbarsManager = this.ultraToolbarsManager1;
            // 
            // CategoryPresentationOptions
            // 
            this.Controls.Add(this._GridPresentationControl_Toolbars_Dock_Area_Right);
            this.Controls.Add(this._GridPresentationControl_Toolbars_Dock_Area_Left);
            this.Controls.Add(this._GridPresentationControl_Toolbars_Dock_Area_Bottom);
            this.Controls.Add(this._GridPresentationControl_Toolbars_Dock_Area_Top);
            this.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Name = "CategoryPresentationOptions";
            this.Size = new System.Drawing.Size(312, 28);
            this.Resize += new System.EventHandler(this.CategoryPresentationOptions_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.ultraToolbarsManager1)).EndInit();
            this.ResumeLayout(false);
		}
		#endregion
        #region UltraToolbar Events

        /// <summary>
        /// Picks the event to raise from the clicked tool's key. For example, clicking DrawObjects
        /// raises DrawObjectsChanged, and a subscriber can then read the DrawObjects property. The
        /// Error key has no case, so clicking it raises nothing.
        /// </summary>
        private void ultraToolbarsManager1_ToolClick(object sender, Infragistics.Win.UltraWinToolbars.ToolClickEventArgs e)
        {
            try
            {
                switch (e.Tool.Key)
                {
                    case "SameSymbols":
                        {
                            // The null check avoids a NullReferenceException when nothing
                            // subscribed. The sender is this control and the event args are null,
                            // so subscribers must not dereference e.
                            if (this.SameSymbolsClicked != null)
                                this.SameSymbolsClicked(this, null);
                            break;
                        }
                    case "SameLines":
                        {
                            if (this.SameLinesClicked != null)
                                this.SameLinesClicked(this, null);
                            break;
                        }
                    case "Farbverlauf":
                        {
                            if (this.ColorGradientClicked != null)
                                this.ColorGradientClicked(this, null);
                            break;
                        }
                    // The event is raised after a click on the state button, so the KeepLineWidth
                    // property can be read from the handler.
                    case "KeepLineWidths":
                        {
                            if (this.KeepLineWidthsChanged != null)
                                this.KeepLineWidthsChanged(this, null);
                            break;
                        }
                    case "DrawObjects":
                        {
                            if (this.DrawObjectsChanged != null)
                                this.DrawObjectsChanged(this, null);
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                // An exception thrown by a subscriber is caught here and handed to
                // GuiTools.HandleUnexpectedException instead of propagating into the toolbar
                // manager.
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }
        private void ultraToolbarsManager1_BeforeDisplayCustomizeDialog(object sender, Infragistics.Win.UltraWinToolbars.BeforeDisplayCustomizeDialogEventArgs e)
        {
            try
            {
                // Cancels the customize dialog on every request. This matches AllowCustomize False
                // and RuntimeCustomizationOptions None set in InitializeComponent, so users can
                // never rearrange the tools.
                e.Cancel = true;
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

		private void CategoryPresentationOptions_Resize(object sender, System.EventArgs e)
		{
			try 
			{
				// Sizes the bottom dock area to the full control. For example, resizing the
				// control to 400 by 28 makes the dock area 400 by 28, so the toolbar, with
				// FillEntireRow set, stretches across the full new width.
				this._GridPresentationControl_Toolbars_Dock_Area_Bottom.Size = new Size(this.Width, this.Height);
			}
			catch  (Exception ex)
			{
				// Layout errors during resize go to the same unexpected-exception handler as the
				// toolbar events.
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

        #endregion

    }
}
