/*
 * Provides a compact two-swatch colour chooser: ultraButton2 shows and edits the foreground colour
 * and ultraButton1 the background colour. A left mouse release opens colorControl1 as a popup just
 * below the pressed swatch and remembers that swatch in _Sender, so colorControl1_ColorSelected
 * can store the pick in the matching property. A right release opens a modal ColorPicker near the
 * mouse instead. Either path sets the property and then raises ForegroundChanged or
 * BackgroundChanged. Each swatch paints its stored colour with a border that gains a white
 * top-left edge while the mouse is over it, and event handlers pass any exception to
 * GuiTools.HandleUnexpectedException.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Properties;

namespace SymeLor.GeoMarketing.Gui
{
    internal partial class ForeBackColorSelector : UserControl
    {
        #region private members

        /// <summary>
        /// The swatch button that last opened the popup; it stays set after the popup closes, and
        /// while it is null a popup selection changes nothing.
        /// </summary>
        private object _Sender;
        /// <summary>
        /// Hover flags set by the MouseEnter and MouseLeave handlers and read by the Paint handlers
        /// to add the highlight edge.
        /// </summary>
        private bool _ForeGroundHighlight = false;
        private bool _BackGroundHighlight = false;

        /// <summary>
        /// Initial colours, copied to the swatch buttons in the constructor in place of the
        /// designer's White and DimGray back colours.
        /// </summary>
        private Color _Foreground = Color.Red;
        private Color _Background = Color.White;

        #endregion

        #region public property

        /// <summary>
        /// Raised only after a user pick through the popup or the dialog, never by assigning
        /// Foreground or Background in code; handlers receive null as the EventArgs.
        /// </summary>
        [Browsable(true),
        Category("Colors"),
        Description("Foreground Color selected by user")]
        public event EventHandler ForegroundChanged;

        [Browsable(true),
        Category("Colors"),
        Description("Background Color selected by user")]
        public event EventHandler BackgroundChanged;

        public Color Foreground
        {
            get { return _Foreground; }
            set
            {
                _Foreground = value;
                // A fully transparent colour (alpha 0) gives the button the system control colour
                // as its back colour rather than the colour itself, while the field keeps the
                // transparent value.
                if (value.A == 0)
                    ultraButton2.BackColor = SystemColors.Control;
                else
                    ultraButton2.BackColor = value;
            }
        }

        public Color Background
        {
            get { return _Background; }
            set
            {
                _Background = value;
                if (value.A == 0)
                    ultraButton1.BackColor = SystemColors.Control;
                else
                    ultraButton1.BackColor = value;
            }
        }

        #endregion

        #region public methods

        public ForeBackColorSelector()
        {
            InitializeComponent();

            this.Cursor = Cursors.Hand;

            ultraButton1.BackColor = this._Background;
            ultraButton2.BackColor = this._Foreground;

            colorControl1.ButtonSize = 14;
            // Without a GuiManager instance the colour control is not initialised here, and
            // colorControl1.Init then runs only through init().
            if (GuiManager.Instance != null)
            {
                // correct sizes when create before init()
                colorControl1.Init();
                colorControl1.SetSizeFixed(14);
            }
        }

        public void init()
        {
            colorControl1.Init();
        }

        #endregion

        #region private methods

        private void button_up(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.Button == MouseButtons.Right)
                {
                    // On a right release, a modal ColorPicker starts from the swatch's current
                    // colour and is placed near the mouse by getLocation.
                    ColorPicker pick = new ColorPicker();

                    if (sender == ultraButton1)
                        pick.CurrentColor = this._Background;
                    else
                        pick.CurrentColor = this._Foreground;

                    pick.Location = this.getLocation(pick);

                    DialogResult res = pick.ShowDialog(this);

                    // Only OK applies the colour; the dialog is disposed afterwards whatever the
                    // result.
                    if (res == DialogResult.OK)
                    {
                        if (sender == ultraButton2)
                        {
                            this.Foreground = pick.CurrentColor;
                            if (ForegroundChanged != null)
                                ForegroundChanged.Invoke(this, null);
                        }
                        else
                        {
                            this.Background = pick.CurrentColor;
                            if (BackgroundChanged != null)
                                BackgroundChanged.Invoke(this, null);
                        }
                    }

                    pick.Dispose();
                }

                // normal mouse click shows the popup-window
                else if (e.Button == MouseButtons.Left)
                {
                    Infragistics.Win.PopupInfo p = new Infragistics.Win.PopupInfo(this);
                    // Bottom-left corner of the pressed button in control coordinates; for
                    // example, ultraButton1 at (8, 8) with height 20 gives (8, 28), which is then
                    // converted to screen coordinates for the popup position.
                    Point offset = new Point((sender as Infragistics.Win.Misc.UltraButton).Location.X, (sender as Infragistics.Win.Misc.UltraButton).Location.Y + (sender as Infragistics.Win.Misc.UltraButton).Height);
                    offset = this.PointToScreen(offset);
                    p.PreferredLocation = new Point(offset.X, offset.Y);

                    // Remembered so that colorControl1_ColorSelected knows which property the
                    // popup's choice belongs to.
                    _Sender = sender;

                    if (sender == ultraButton1)
                    {
                        colorControl1.SelectedColor = this.Background;
                    }
                    else
                        colorControl1.SelectedColor = this.Foreground;

                    ultraPopupControlContainer1.Show(p);
                }
            }
            catch (Exception ue)
            {
                GuiTools.HandleUnexpectedException(this, ue);
            }
        }

        /// <summary>
        /// Clamps the mouse position against the right and bottom edges of the screen of this control. Example: screen width
        /// 1920, dialog width 300, mouse X 1800; 2100 exceeds 1920, so X becomes 1920 - 350 = 1570.
        /// </summary>
        private Point getLocation(Control c)
        {
            Point mouse = Control.MousePosition;

            if ((mouse.X + c.Width) > Screen.FromControl(this).Bounds.Right)
                mouse.X = Screen.FromControl(this).Bounds.Right - (c.Width + 50);

            // The bottom margin is 75 pixels rather than 50. For example, screen bottom 1080,
            // dialog height 400 and mouse Y 900 give 1300 > 1080, so Y becomes 1080 - 475 = 605.
            if ((mouse.Y + c.Height) > Screen.FromControl(this).Bounds.Bottom)
                mouse.Y = Screen.FromControl(this).Bounds.Bottom - (c.Height + 75);

            return mouse;
        }

        private void colorControl1_ColorSelected(object sender, EventArgs e)
        {
            try
            {
                // Any _Sender other than ultraButton2 is treated as the background swatch.
                if (_Sender != null)
                {
                    if (_Sender == ultraButton2)
                    {
                        Foreground = colorControl1.SelectedColor;
                        // The popup is closed before the change event is raised, so handlers run
                        // with it already hidden.
                        ultraPopupControlContainer1.Close();
                        if (ForegroundChanged != null)
                            ForegroundChanged.Invoke(this, null);
                    }
                    else
                    {
                        Background = colorControl1.SelectedColor;
                        ultraPopupControlContainer1.Close();
                        if (BackgroundChanged != null)
                            BackgroundChanged.Invoke(this, null);
                    }
                }
            }
            catch (Exception ue)
            {
                GuiTools.HandleUnexpectedException(this, ue);
            }
        }

        private void ultraButton2_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                // The stored colour, not the button's BackColor, is drawn through RgBrush over a
                // white preview background, and the border is drawn afterwards so it stays on top.
                RgBrush rgb = new RgBrush(_Foreground);
                rgb.DrawTo(e.Graphics, PreviewBackground.White);
                rgb = null;

                drawBorder(e.Graphics, ultraButton2, _ForeGroundHighlight);
            }
            catch (Exception ue)
            {
                GuiTools.HandleUnexpectedException(this, ue);
            }
        }

        private void ultraButton1_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                RgBrush rgb = new RgBrush(_Background);
                rgb.DrawTo(e.Graphics, PreviewBackground.White);
                rgb = null;

                drawBorder(e.Graphics, ultraButton1, _BackGroundHighlight);
            }
            catch (Exception ue)
            {
                GuiTools.HandleUnexpectedException(this, ue);
            }
        }

        private void drawBorder(Graphics g, Control control, bool selected)
        {
            // Width - 1 and Height - 1 keep the one-pixel outline inside the control; for a 20 by
            // 20 button it covers pixels 0 to 19.
            g.DrawRectangle(Pens.Black, 0, 0, control.Width - 1, control.Height - 1);

            if (selected)
            {
                g.DrawLine(Pens.White, new Point(0, control.Height), new Point(0, 0));
                g.DrawLine(Pens.White, new Point(0, 0), new Point(control.Width, 0));
            }

        }

        private void ultraButton2_MouseEnter(object sender, EventArgs e)
        {
            try
            {
                _ForeGroundHighlight = true;
                // Refresh repaints at once so the paint handler picks up the new flag.
                ultraButton2.Refresh();
            }
            catch (Exception ue)
            {
                GuiTools.HandleUnexpectedException(this, ue);
            }
        }

        private void ultraButton1_MouseEnter(object sender, EventArgs e)
        {
            try
            {
                _BackGroundHighlight = true;
                ultraButton1.Refresh();
            }
            catch (Exception ue)
            {
                GuiTools.HandleUnexpectedException(this, ue);
            }
        }

        private void ultraButton1_MouseLeave(object sender, EventArgs e)
        {
            try
            {
                _BackGroundHighlight = false;
                ultraButton1.Refresh();
            }
            catch (Exception ue)
            {
                GuiTools.HandleUnexpectedException(this, ue);
            }
        }

        private void ultraButton2_MouseLeave(object sender, EventArgs e)
        {
            try
            {
                _ForeGroundHighlight = false;
                ultraButton2.Refresh();
            }
            catch (Exception ue)
            {
                GuiTools.HandleUnexpectedException(this, ue);
            }
        }

        private void ForeBackColorSelector_Load(object sender, EventArgs e)
        {
            Graphics g = this.CreateGraphics();
            // Above 96 DPI, for example 120 at 125% scaling, the popup's buttons are resized by
            // SetButtonSize; at 96 or below the button size set in the constructor stays.
            if (g.DpiX > 96.0)
                colorControl1.SetButtonSize();

            g.Dispose();
        }
        #endregion
    }
}
