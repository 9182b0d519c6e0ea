/*
 * Draws a combo-box look-alike that, when clicked, shows an assigned ControlComboBoxBuddyControl
 * inside a top-most PopupControlParentForm. The popup is placed under the control, or above it
 * when there is no room below on the screen. The buddy keeps a back-reference through
 * IControlComboBox, so it can change the text painted in the box and close the popup itself.
 * Painting uses visual-style renderers when they are available and falls back to ControlPaint
 * drawing otherwise, while the mouse handlers only update hot and pressed flags and invalidate.
 * Opening and closing run through setControlVisible, which raises BeforeDropDown before showing
 * and AfterCloseUp after hiding.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace SymeLor.GeoMarketing.Gui.CommonControls
{
    internal class ControlComboBox : System.Windows.Forms.UserControl, IControlComboBox
    {
        #region Instanzeigenschaften

        /// <summary>
        /// Fixed height of the control; SetBoundsCore forces it and textRectangle uses it as the
        /// height of the text area.
        /// </summary>
        private const int DEFAULT_CONTROL_HEIGHT = 21;

        private ControlComboBoxBuddyControl _BuddyControl;

        /// <summary>
        /// True from a MouseDown inside the button rectangle, with a buddy assigned, until the next
        /// MouseUp; OnPaint draws the button pressed while it is set.
        /// </summary>
        private bool _dropDownButtonPressed = false;
        /// <summary>
        /// The hot flags are set by the mouse handlers and pick the hot renderers in OnPaint.
        /// </summary>
        private bool _dropDownButtonHot = false;
        private bool _textBoxHot = false;

        /// <summary>
        /// Renderers are created on the first visual-styles paint and re-targeted by
        /// getOrCreateRenderer on later paints.
        /// </summary>
        private VisualStyleRenderer _vsrDropDownNormal;
        private VisualStyleRenderer _vsrDropDownHot;
        private VisualStyleRenderer _vsrDropDownDisabled;
        private VisualStyleRenderer _vsrDropDownPressed;

        private VisualStyleRenderer _vsrTextBoxNormal;
        private VisualStyleRenderer _vsrTextBoxHot;
        private VisualStyleRenderer _vsrTextBoxDisabled;

        private System.ComponentModel.IContainer components = null;

        public event EventHandler BeforeDropDown;
        public event EventHandler AfterCloseUp;

        /// <summary>
        /// Text shown in the box; it changes only through IControlComboBox.SetText.
        /// </summary>
        private string _currentText = "";
        /// <summary>
        /// Text is drawn with this font rather than with the control's Font property.
        /// </summary>
        private Font _font = SystemFonts.DefaultFont;

        /// <summary>
        /// Popup window owned by this control; it hosts the buddy control and is disposed in
        /// Dispose.
        /// </summary>
        private PopupControlParentForm _buddyControlParent = new PopupControlParentForm();

        /// <summary>
        /// Set when the popup loses activation because of a click on this control, so that the
        /// same click does not open it again.
        /// </summary>
        private bool _closedByClickOnControl = false;

        #endregion


        #region Konstruktoren

		public ControlComboBox()
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();

            // TopMost keeps the popup above other windows. The Deactivate hook closes the popup
            // when it loses activation, and the manual start position lets the Location set in
            // updateBuddyControlPosition take effect.
            this._buddyControlParent.TopMost = true;
            this._buddyControlParent.Deactivate += new EventHandler(this.handle_BuddyControlParent_Deactivate);
            this._buddyControlParent.StartPosition = FormStartPosition.Manual;            

            // Resize re-places the popup so it stays aligned with the control's new right edge.
            this.Resize += new EventHandler(handle_ControlComboBox_Resize);            
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.handle_ControlComboBox_MouseDown);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.handle_ControlComboBox_MouseUp);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.handle_ControlComboBox_MouseMove);
            this.MouseEnter += new System.EventHandler(this.handle_ControlComboBox_MouseEnter);
            this.MouseLeave += new System.EventHandler(this.handle_ControlComboBox_MouseLeave);
		}
		#endregion

        #region public Eigenschaften

        public ControlComboBoxBuddyControl BuddyControl
        {
            get
            {
                return this._BuddyControl;
            }
            set
            {
                // Assigning null only clears the field. A non-null buddy is hidden, moved into the
                // popup form and given this control as its ComboBox, which routes its SetText and
                // HideControl calls back here.
                _BuddyControl = value;
                if (buddyControlValid)
                {
                    _BuddyControl.Visible = false;
                    _BuddyControl.Parent = this._buddyControlParent;

                    _BuddyControl.ComboBox = this;

                    updateBuddyControlPosition();
                }
            }
        }
        #endregion

        #region private Methoden

        private void updateBuddyControlPosition()
        {
            if (buddyControlValid && this.Parent != null)
            {
                Rectangle screenBounds = Screen.FromControl(this).Bounds;

                // The popup's right edge is aligned with this control's right edge, directly below
                // it. Right and Top are in the parent's client coordinates, so without a Parent the
                // popup is placed later, when it opens. Example: Right=300, popup width 200, Top=40,
                // height 21 gives (100, 61) before conversion to screen coordinates.
                int dropwdownX = this.Right - this._buddyControlParent.Width;
                int dropdownY = this.Top + this.Height;

                Point dropDownPosition = this.Parent.PointToScreen(
                    new Point(dropwdownX, dropdownY)
                );
                // Only a negative left edge is clamped to 0; a popup that runs past the right
                // screen edge is left as is.
                int adaptedLeft = dropDownPosition.X < 0 ? 0 : dropDownPosition.X;
                // When the popup would pass the screen's bottom, it is placed directly above the
                // control instead. Example: Top=700 in a parent at screen y 0, Height 21, popup
                // height 200, screen bottom 768 gives 721+200 > 768, so Y becomes 700-200 = 500.
                int adaptedTop = (dropDownPosition.Y + this._buddyControlParent.Height) > screenBounds.Bottom ?
                    this.Parent.PointToScreen(new Point(dropwdownX, this.Top - this._buddyControlParent.Height)).Y :
                    dropDownPosition.Y;

                this._buddyControlParent.Location = new Point(adaptedLeft, adaptedTop);
            }
        }

        private bool buddyControlValid
        {
            get { return this._BuddyControl != null; }
        }

        private Rectangle buttonRectangle
        {
            get
            {
                // With visual styles the button is a full-height strip at the right edge, as wide
                // as a vertical scroll bar. Without them it is 16 pixels wide and inset 2 pixels
                // from the top, bottom and right. Example: Width 150 and height 21 give (132, 2,
                // 16, 17).
                if (Application.RenderWithVisualStyles)
                {
                    int scrollBarWidth = SystemInformation.VerticalScrollBarWidth;
                    return new Rectangle(this.Width - scrollBarWidth, 0, scrollBarWidth, this.Height);
                }
                else
                {
                    return new Rectangle(this.Width - 18,
                        2,
                        16,
                        this.Height - 4);
                }
            }
        }

        private Rectangle textRectangle
        {
            get
            {
                // The text area spans the full width, so it also lies under the button, which
                // OnPaint draws afterwards on top of it.
                return new Rectangle(0, 0, this.Width, DEFAULT_CONTROL_HEIGHT);
            }
        }

        private bool pointInButtonRectangle(Point p)
        {
            Rectangle r = buttonRectangle;
            // Both edges count as inside, so a point exactly on Right or Bottom still hits.
            return p.X >= r.Left && p.X <= r.Right && p.Y >= r.Top && p.Y <= r.Bottom;
        }

        private bool pointInTextRectangle(Point p)
        {
            Rectangle r = textRectangle;
            return p.X >= r.Left && p.X <= r.Right && p.Y >= r.Top && p.Y <= r.Bottom;
        }

        private void setControlVisible(bool visible)
        {
            if (this.buddyControlValid)
            {
                // Returning early when the buddy is already in the requested state keeps the
                // events from firing twice. For example, a MouseDown can ask to close a popup that
                // the Deactivate handler has already hidden.
                if (visible == this._BuddyControl.Visible)
                {
                    return;
                }

                if (visible)
                {
                    // The position is recomputed right before showing, because
                    // updateBuddyControlPosition does nothing while the control has no Parent.
                    // BeforeDropDown handlers run while the popup is still hidden.
                    this.updateBuddyControlPosition();
                    this.raiseBeforeDropDown();
                    this._buddyControlParent.Show();
                    this._BuddyControl.Visible = true;
                }
                else
                {
                    // AfterCloseUp is raised only after both the form and the buddy are hidden.
                    this._buddyControlParent.Hide();
                    this._BuddyControl.Visible = false;
                    this.raiseAfterCloseUp();
                }

            }
        }

        /// <summary>
        /// Reuses an existing renderer by switching it to the new element, so repeated paints do
        /// not allocate new renderers.
        /// </summary>
        private VisualStyleRenderer getOrCreateRenderer(VisualStyleRenderer originalRenderer, VisualStyleElement vsElement)
        {
            if (originalRenderer == null)
            {
                originalRenderer = new VisualStyleRenderer(vsElement);
            }
            else
            {
                originalRenderer.SetParameters(vsElement);
            }
            return originalRenderer;
        }

        /// <summary>
        /// Returns false, leaving the renderer fields unchanged, unless visual styles are on and
        /// the checked elements are defined by the current theme; OnPaint then falls back to
        /// classic drawing.
        /// </summary>
        private bool initRenderers()
        {
            VisualStyleElement vsDropDownNormal = VisualStyleElement.ToolBar.SplitButtonDropDown.Normal;
            VisualStyleElement vsDropDownHot = VisualStyleElement.ComboBox.DropDownButton.Hot;
            VisualStyleElement vsDropDownDisabled = VisualStyleElement.ComboBox.DropDownButton.Disabled;
            VisualStyleElement vsDropDownPressed = VisualStyleElement.ComboBox.DropDownButton.Pressed;

            VisualStyleElement vsTxtNormal = VisualStyleElement.TextBox.TextEdit.Normal;
            VisualStyleElement vsTxtHot = VisualStyleElement.TextBox.TextEdit.Hot;
            VisualStyleElement vsTxtDisabled = VisualStyleElement.TextBox.TextEdit.Disabled;

            if (Application.RenderWithVisualStyles &&
                VisualStyleRenderer.IsElementDefined(vsDropDownNormal) &&
                VisualStyleRenderer.IsElementDefined(vsDropDownHot) &&
                VisualStyleRenderer.IsElementDefined(vsTxtNormal) &&
                VisualStyleRenderer.IsElementDefined(vsTxtHot) &&
                VisualStyleRenderer.IsElementDefined(vsTxtDisabled) &&
                VisualStyleRenderer.IsElementDefined(vsDropDownDisabled)
                )
            {

                _vsrDropDownNormal = getOrCreateRenderer(_vsrDropDownNormal, vsDropDownNormal);
                _vsrDropDownHot = getOrCreateRenderer(_vsrDropDownHot, vsDropDownHot);
                _vsrDropDownDisabled = getOrCreateRenderer(_vsrDropDownDisabled, vsDropDownDisabled);
                _vsrDropDownPressed = getOrCreateRenderer(_vsrDropDownPressed, vsDropDownPressed);

                _vsrTextBoxNormal = getOrCreateRenderer(_vsrTextBoxNormal, vsTxtNormal);
                _vsrTextBoxHot = getOrCreateRenderer(_vsrTextBoxHot, vsTxtHot);
                _vsrTextBoxDisabled = getOrCreateRenderer(_vsrTextBoxDisabled, vsTxtDisabled);

                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion

        #region Event-Handler

        #region override-Methoden

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (Application.RenderWithVisualStyles)
            {
                // initRenderers runs again on every paint and re-checks that the theme defines the
                // elements before any renderer is used.
                if (this.initRenderers())
                {
                    if (this.Enabled)
                    {
                        if (this._textBoxHot)
                        {
                            _vsrTextBoxHot.DrawBackground(e.Graphics, textRectangle);
                        }
                        else
                        {
                            _vsrTextBoxNormal.DrawBackground(e.Graphics, textRectangle);
                        }
                    }
                    else
                    {
                        _vsrTextBoxDisabled.DrawBackground(e.Graphics, textRectangle);
                    }                    

                    // Text is left-aligned and vertically centered in the 21-pixel text area; the
                    // brush and format are disposed right after drawing.
                    SolidBrush txtBrush = new SolidBrush(this.Enabled ? SystemColors.WindowText : SystemColors.GrayText);
                    StringFormat txtFormat = new StringFormat();
                    txtFormat.LineAlignment = StringAlignment.Center;
                    RectangleF txtRect = new RectangleF(textRectangle.Left,
                        textRectangle.Top,
                        textRectangle.Width,
                        textRectangle.Height);
                    e.Graphics.DrawString(_currentText, _font, txtBrush, txtRect, txtFormat);
                    txtFormat.Dispose();
                    txtBrush.Dispose();

                    if (this.Enabled)
                    {
                        // Pressed takes priority over hot, so the button stays drawn pressed while
                        // the mouse is held down, even if the pointer moves off the button.
                        if (_dropDownButtonPressed)
                        {
                            _vsrDropDownPressed.DrawBackground(e.Graphics, buttonRectangle);
                        }
                        else if (_dropDownButtonHot)
                        {
                            _vsrDropDownHot.DrawBackground(e.Graphics, buttonRectangle);
                        }
                        else
                        {
                            _vsrDropDownNormal.DrawBackground(e.Graphics, buttonRectangle);
                        }
                    }
                    else
                    {
                        _vsrDropDownDisabled.DrawBackground(e.Graphics, buttonRectangle);
                    }

                }
                else
                {
                    this.drawVisualStylesDisabled(e);
                }

            }
            else
            {
                this.drawVisualStylesDisabled(e);
            }
        }

        /// <summary>
        /// Classic drawing paints the background, the text, the combo button and then a sunken 3D
        /// border around the whole control, each layer over the previous one.
        /// </summary>
        private void drawVisualStylesDisabled(PaintEventArgs e)
        {
            SolidBrush b = null;
            // draw text background
            Color backColor = this.Enabled ? SystemColors.Window : SystemColors.Control;
            
            b = new SolidBrush(backColor);
            e.Graphics.FillRectangle(b, this.textRectangle);
            b.Dispose();
            // draw text
            Color textColor = this.Enabled ? SystemColors.WindowText : SystemColors.GrayText;
            b = new SolidBrush(textColor);
            StringFormat txtFormat = new StringFormat();
            txtFormat.LineAlignment = StringAlignment.Center;
            RectangleF txtRect = new RectangleF(textRectangle.Left,
                textRectangle.Top,
                textRectangle.Width,
                textRectangle.Height);

            e.Graphics.DrawString(_currentText, _font, b, txtRect, txtFormat);
            txtFormat.Dispose();
            b.Dispose();            
            // draw button
            ButtonState buttonState = _dropDownButtonPressed ? ButtonState.Pushed : ButtonState.Normal;
            if (!this.Enabled)
            {
                buttonState = ButtonState.Inactive;
            }
            
            ControlPaint.DrawComboButton(e.Graphics, this.buttonRectangle, buttonState);
            // draw rect around control            
            ControlPaint.DrawBorder3D(e.Graphics, new Rectangle(0, 0, this.Width, this.Height), Border3DStyle.Sunken);
        }

        protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
        {
            // The requested height is dropped and replaced by 21, whatever the caller or designer
            // asks, while width and position pass through. Example: SetBounds(10, 10, 200, 50)
            // gives a 200 x 21 control.
            base.SetBoundsCore(x, y, width, DEFAULT_CONTROL_HEIGHT, specified);
        }
        #endregion        

        #endregion

        #region private Hilfsmethoden
        /// <summary>
        /// Returns true when hWnd belongs to the buddy control or to any control nested inside it.
        /// It works by walking up the Parent chain from the control that owns the handle. It
        /// returns false when there is no buddy or when no control owns the handle.
        /// </summary>
        private bool isUserControlParentOfOrEqual(IntPtr hWnd)
        {
            if (!buddyControlValid)
            {
                return false;
            }
            Control childControl = System.Windows.Forms.Control.FromChildHandle(hWnd);
            while (childControl != null)
            {
                if (childControl.Equals(_BuddyControl))
                {
                    return true;
                }
                childControl = childControl.Parent;
            }
            return false;
        }        

        private void comboBoxButtonPressed(bool pressed)
        {
            // Invalidates only when the pressed state actually changes, so repeated calls cause no
            // extra repaints.
            if (pressed && !this._dropDownButtonPressed)
            {
                this._dropDownButtonPressed = true;
                this.Invalidate();
            }
            else if (!pressed && this._dropDownButtonPressed)
            {
                this._dropDownButtonPressed = false;
                this.Invalidate();
            }
        }

        private void raiseBeforeDropDown()
        {
            // Both events pass null as their EventArgs, so handlers get no event data.
            EventHandler h = this.BeforeDropDown;
            if (h != null)
            {
                h(this, null);
            }
        }

        private void raiseAfterCloseUp()
        {
            EventHandler h = this.AfterCloseUp;
            if (h != null)
            {
                h(this, null);
            }
        }
        #endregion

        #region Interface implementation IControlComboBox
        void IControlComboBox.SetText(string text)
        {
            // Stores the text and invalidates, so the next paint shows it.
            this._currentText = text;
            this.Invalidate();
        }

        void IControlComboBox.HideControl()
        {
            // Closes through setControlVisible, so AfterCloseUp fires just as it does when a click
            // closes the popup.
            if (buddyControlValid && this._BuddyControl.Visible)
            {
                this.setControlVisible(false);
            }
        }
        #endregion

        private void handle_BuddyControlParent_Deactivate(object sender, System.EventArgs e)
        {
            // Records whether the popup lost activation while a mouse button was down over this
            // control. MouseDown reads and clears this flag, so that click closes the popup
            // instead of reopening it.
            this._closedByClickOnControl = Control.MouseButtons != MouseButtons.None
                && this.RectangleToScreen(this.ClientRectangle).Contains(Control.MousePosition);
            setControlVisible(false);
        }

        private void handle_ControlComboBox_Resize(object sender, System.EventArgs e)
        {
            this.updateBuddyControlPosition();
            // Refresh repaints at once, since the button and text rectangles depend on the current
            // width.
            this.Refresh();
        }

        private void handle_ControlComboBox_MouseMove(object sender, MouseEventArgs e)
        {
            bool oldButtonHot = this._dropDownButtonHot;
            bool oldTextBoxHot = this._textBoxHot;

            this._dropDownButtonHot = this.pointInButtonRectangle(e.Location);
            this._textBoxHot = this.pointInTextRectangle(e.Location);

            // Repaints only when a hot flag changes, not on every mouse move.
            if (oldButtonHot != this._dropDownButtonHot || oldTextBoxHot != this._textBoxHot)
            {
                this.Invalidate();
            }
        }

        private void handle_ControlComboBox_MouseEnter(object sender, System.EventArgs e)
        {
            // MouseEnter only turns hot flags on; MouseMove and MouseLeave turn them off again.
            if (this.pointInButtonRectangle(this.PointToClient(MousePosition)))
            {
                this._dropDownButtonHot = true;
            }
            if (this.pointInTextRectangle(this.PointToClient(MousePosition)))
            {
                this._textBoxHot = true;
            }
            this.Invalidate();
        }

        private void handle_ControlComboBox_MouseLeave(object sender, System.EventArgs e)
        {
            this._dropDownButtonHot = false;
            this._textBoxHot = false;
            this.Invalidate();
        }

        private void handle_ControlComboBox_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // The hit test is done before the buddy check, but the button is marked pressed only
            // when a buddy is assigned.
            bool insideDropButton = e.X >= this.buttonRectangle.Left
                    && e.X <= this.buttonRectangle.Right
                    && e.Y >= this.buttonRectangle.Top
                    && e.Y <= this.buttonRectangle.Bottom;

            if (!this.buddyControlValid)
            {
                return;
            }
            if (insideDropButton)
            {
                this.comboBoxButtonPressed(true);
            }

            // Any click on the control toggles the popup, not only a click on the button. If the
            // Deactivate handler already hid the popup for this click and set the flag, the flag
            // is cleared here and the else branch finds the popup hidden and does nothing. The
            // next click sees the flag false and opens the popup.
            bool closedByThisClick = this._closedByClickOnControl;
            this._closedByClickOnControl = false;
            if (!_buddyControlParent.Visible && !closedByThisClick)
            {
                this.setControlVisible(true);
            }
            else
            {
                this.setControlVisible(false);
            }
        }

        private void handle_ControlComboBox_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Any mouse-up releases the pressed look, wherever the button was pressed.
            this.comboBoxButtonPressed(false);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
            {
                // Disposing the popup form also disposes the controls it contains, including an
                // assigned buddy control.
                this._buddyControlParent.Deactivate -= new EventHandler(this.handle_BuddyControlParent_Deactivate);
                this._buddyControlParent.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ControlComboBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Name = "ControlComboBox";
            this.Size = new System.Drawing.Size(150, DEFAULT_CONTROL_HEIGHT);
            this.ResumeLayout(false);
        }
    }
}
