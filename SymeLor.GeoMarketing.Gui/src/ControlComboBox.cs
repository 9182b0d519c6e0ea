/*
 * Draws a fixed-height field that looks like a combo box and shows a pluggable buddy control in a
 * small untitled tool window that serves as its drop-down. Assigning BuddyControl moves the
 * buddy's UserControl into that window and subscribes to its ItemSelected event. A selection
 * stores the text, hides the window and repaints. Mouse handlers keep hot and pressed flags for
 * the drop-down button and toggle the window. OnPaint draws with visual-style renderers when they
 * are supported and with ControlPaint otherwise. A lost-focus flag keeps the click that dismissed
 * the popup from reopening it at once.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// Summary description for ControlComboBox.
	/// </summary>
	internal class ControlComboBox : System.Windows.Forms.UserControl
	{
		// --- Constants
		private const int DEFAULT_CONTROL_HEIGHT			= 21;

		// --- Constructor
		public ControlComboBox()
		{
			InitializeComponent();

			// The popup window is set up once: it stays on top, shows no title, control box or
			// taskbar entry, and takes the Location given by UpdateBuddyControlPosition.
			_BuddyControlParent.TopMost = true;
			_BuddyControlParent.ControlBox = false;
			_BuddyControlParent.Text = "";
			_BuddyControlParent.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			_BuddyControlParent.ShowInTaskbar = false;
			_BuddyControlParent.StartPosition = FormStartPosition.Manual;
			// Hiding the popup when it loses focus works like a drop-down closing on an outside
			// click.
			_BuddyControlParent.LostFocus += new EventHandler(Handle__BuddyControlParent_LostFocus);
			this.Enter += new EventHandler(Handle_ControlComboBox_Enter);
			this.Resize += new EventHandler(Handle_ControlComboBox_Resize);
			this.MouseDown += new MouseEventHandler(Handle_ControlComboBox_MouseDown);
			this.MouseUp += new MouseEventHandler(Handle_ControlComboBox_MouseUp);
			this.MouseMove += new MouseEventHandler(Handle_ControlComboBox_MouseMove);
			this.MouseEnter += new EventHandler(Handle_ControlComboBox_MouseEnter);
			this.MouseLeave += new EventHandler(Handle_ControlComboBox_MouseLeave);
		}

		// --- Public Properties
		public IControlComboBoxBuddy BuddyControl
		{
			get
			{
				return _BuddyControl;
			}
			set
			{
				// The old buddy is unsubscribed before it is replaced, so it can no longer change
				// the displayed text. Removing a new delegate works because delegates with the
				// same target and method compare equal.
				if (_BuddyControl != null)
				{
					_BuddyControl.ItemSelected -= new ItemSelectedHandler (Handle_BuddyControl_ItemSelected);
				}

				_BuddyControl = value;
				
				if (BuddyControlValid)
				{
					// The buddy starts hidden inside the popup window and is shown only by
					// SetControlVisible.
					_BuddyControl.UserControl.Visible = false;
					_BuddyControl.UserControl.Parent = _BuddyControlParent;
					_BuddyControl.ItemSelected += new ItemSelectedHandler (Handle_BuddyControl_ItemSelected);

					this.UpdateBuddyControlPosition();
				}
			}
		}

		// --- Private Methods
		private void UpdateBuddyControlPosition ()
		{
			if (BuddyControlValid && this.Parent != null)
			{
				// Right-aligns the popup with this control and places it just below. With Left 10,
				// Width 150, Top 40 and a buddy 200 wide, this gives (-40, 61) in parent
				// coordinates. The point is converted through Parent to screen coordinates, so
				// without a Parent the popup is placed later, when it opens.
				Point pos = new Point (
					this.Left + this.Width - _BuddyControl.UserControl.Width,
					this.Top + this.Height);
				pos = this.Parent.PointToScreen(pos);

				// The window's client area is sized to the buddy, and the buddy sits at its
				// origin, so the buddy fills the popup exactly.
				_BuddyControlParent.Location = pos;
				_BuddyControlParent.ClientSize = new Size (
					_BuddyControl.UserControl.Width,
					_BuddyControl.UserControl.Height);

				_BuddyControl.UserControl.Left = 0;
				_BuddyControl.UserControl.Top = 0;
			}
		}

		private bool BuddyControlValid
		{
			get
			{
				return _BuddyControl != null && _BuddyControl.UserControl != null;
			}
		}

		private Rectangle ButtonRectangle
		{
			get
			{
				if(ComboBoxRenderer.IsSupported)
				{
					// For a control 150 wide and 21 high this gives (132, 1, 17, 19) with visual
					// styles and (132, 2, 16, 17) without.
					return new Rectangle(this.Width - 18, 1, 17, this.Height - 2);
				}
				else
				{
					return new Rectangle(this.Width - 18, 2, 16, this.Height -4);
				}
			}
		}

		private Rectangle TextRectangle
		{
			get
			{
				return new Rectangle (0, 0, this.Width, DEFAULT_CONTROL_HEIGHT);
			}
		}

		private RectangleF TextRectangleF
		{
			get
			{
				return new RectangleF ((float)0, (float)0, (float)this.Width, (float)DEFAULT_CONTROL_HEIGHT);
			}
		}

		private bool PointInButtonRectangle (Point p)
		{
			Rectangle rect = this.ButtonRectangle;
			// Unlike Rectangle.Contains, the right and bottom edges count, so with the example
			// above X = 149 still hits the button.
			return rect.Left <= p.X && p.X <= rect.Right && rect.Top <= p.Y && p.Y <= rect.Bottom;
		}

		private void SetControlVisible (bool visible)
		{
			if (BuddyControlValid)
			{
				if (visible)
				{
					// Repositions before showing, because the control or its form may have moved
					// since the popup was last placed.
					this.UpdateBuddyControlPosition();
					_BuddyControlParent.Show();
					_BuddyControl.UserControl.Visible = true;
				}
				else
				{
					_BuddyControlParent.Hide();
					_BuddyControl.UserControl.Visible = false;
				}
			}
		}

		private bool IsComboBoxButtonHot
		{
			get
			{
				// Without visual styles the hot state is always reported false, since the classic
				// drawing has no hot look.
				if(!ComboBoxRenderer.IsSupported)
				{
					return false;
				}
				return _ComboBoxButtonHot;
			}
		}

		private void SetComboBoxButtonHot (bool hot)
		{
			if(ComboBoxRenderer.IsSupported)
			{
				// Repaints only under visual styles, where OnPaint draws the hot state.
				_ComboBoxButtonHot = hot;
				this.Invalidate();
			}
		}

		private void Handle__BuddyControlParent_LostFocus(object sender, EventArgs e)
		{
			this.SetControlVisible (false);
			// Set after the hide so that the MouseDown that caused the focus loss, if it lands on
			// this control, is swallowed instead of reopening the popup.
			_BuddyControlParentLostFocus = true;
		}

		private void Handle_BuddyControl_ItemSelected (string text)
		{
			// The text is stored even when no valid buddy is attached; OnPaint draws it on the
			// next paint.
			_CurrentText = text;
			if (BuddyControlValid)
			{
				if (_BuddyControl.UserControl.Visible)
				{
					this.SetControlVisible (false);
				}
			}
			// Cleared so that the next click on the control opens the popup again.
			_BuddyControlParentLostFocus = false;
			this.Invalidate();
		}

		private void Handle_ControlComboBox_Resize(object sender, System.EventArgs e)
		{
			this.UpdateBuddyControlPosition();
			// Refresh repaints at once, so the button is redrawn at its new right-hand position.
			this.Refresh();
		}

		private void Handle_ControlComboBox_Enter(object sender, EventArgs e)
		{
			// Entering the control resets the flag so that a stale lost-focus event does not
			// swallow the first click.
			_BuddyControlParentLostFocus = false;
		}

		private void Handle_ControlComboBox_MouseDown(object sender, MouseEventArgs e)
		{
			if (BuddyControlValid)
			{
				// Consumes the one click that follows a focus loss, leaving the popup closed.
				if (_BuddyControlParentLostFocus)
				{
					_BuddyControlParentLostFocus = false;
				}
				else
				{
					// Screw rechts
					Rectangle rc = this.ButtonRectangle;
					// Only a press inside the drop-down button is drawn as pressed, but a click
					// anywhere in the control toggles the popup.
					if (rc.Left <= e.X && e.X <= rc.Right && rc.Top <= e.Y && e.Y <= rc.Bottom)
					{
						this.ComboBoxButtonPressed (true);
					}
					if (!_BuddyControlParent.Visible)
					{
						this.SetControlVisible(true);
					}
					else
					{
						this.SetControlVisible(false);
					}
				}
			}
		}

		private void Handle_ControlComboBox_MouseMove(object sender, MouseEventArgs e)
		{
			// The flag is changed only when the pointer crosses the button edge, so moving within
			// one area does not repaint on every event.
			if(this.PointInButtonRectangle (e.Location))
			{
				if(!this.IsComboBoxButtonHot)
				{
					this.SetComboBoxButtonHot(true);
				}
				return;
			}


			if(this.IsComboBoxButtonHot)
			{
				this.SetComboBoxButtonHot(false);
			}
		}

		private void Handle_ControlComboBox_MouseEnter(object sender, EventArgs e)
		{
			// MouseEnter carries no coordinates, so the screen cursor position is converted to
			// client coordinates.
			Point p = this.PointToClient(MousePosition);
			if (this.PointInButtonRectangle(p))
			{
				this.SetComboBoxButtonHot(true);
			}
		}

		private void Handle_ControlComboBox_MouseLeave(object sender, EventArgs e)
		{
			if(this.IsComboBoxButtonHot)
			{
				this.SetComboBoxButtonHot(false);
			}
		}

		private void Handle_ControlComboBox_MouseUp(object sender, MouseEventArgs e)
		{
			// Any mouse release clears the pressed look; ComboBoxButtonPressed repaints only if
			// the flag actually changes.
			ComboBoxButtonPressed (false);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);
			SolidBrush sb = null;
			ComboBoxState state;
			
			if(ComboBoxRenderer.IsSupported)
			{

				// This first state covers the text box only; the button state is worked out again
				// below.
				state = (this.Enabled) ? ComboBoxState.Normal : ComboBoxState.Disabled;
				
				ComboBoxRenderer.DrawTextBox(e.Graphics, this.TextRectangle, state);
				Color col = this.Enabled ? SystemColors.WindowText : SystemColors.GrayText;
				sb = new SolidBrush(col);
				StringFormat format = new StringFormat();
				format.LineAlignment = StringAlignment.Center;
				e.Graphics.DrawString (_CurrentText, _Font, sb, this.TextRectangleF, format);
				format.Dispose();
				sb.Dispose();

				if(!this.Enabled)
				{
					state = ComboBoxState.Disabled;
				}
				else
				{
					// A pressed button takes precedence over hot, and disabled takes precedence
					// over both.
					if(_ComboBoxButtonPressed)
					{
						state = ComboBoxState.Pressed;
					}
					else
					{
						if(_ComboBoxButtonHot)
						{
							state = ComboBoxState.Hot;
						}
						else
						{
							state = ComboBoxState.Normal;
						}
					}
				}

				ComboBoxRenderer.DrawDropDownButton(e.Graphics, this.ButtonRectangle, state);

			}
			else
			{
				// The classic path fills the background itself, draws the text and button, then a
				// sunken 3D border around the whole control.
				Color bk = this.Enabled ? SystemColors.Window : SystemColors.Control;
				sb = new SolidBrush(bk);
				e.Graphics.FillRectangle (sb, this.TextRectangle);
				sb.Dispose();
				
				Color col = this.Enabled ? SystemColors.WindowText : SystemColors.GrayText;
				sb = new SolidBrush(col);
				
				StringFormat format = new StringFormat();
				format.LineAlignment = StringAlignment.Center;
				e.Graphics.DrawString (_CurrentText, _Font, sb, this.TextRectangleF, format);
				sb.Dispose();


				format.Dispose();
				ButtonState bs = (_ComboBoxButtonPressed) ? ButtonState.Pushed : ButtonState.Normal;
				if (!this.Enabled)
				{
					bs = ButtonState.Inactive;
				}
				ControlPaint.DrawComboButton (e.Graphics, this.ButtonRectangle, bs);

				ControlPaint.DrawBorder3D (e.Graphics, new Rectangle(0, 0, this.Width, this.Height), Border3DStyle.Sunken);
			}



		}

		protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified) 
		{
			// Every height request is replaced by 21, so layout and the designer can change only
			// position and width.
			base.SetBoundsCore (x, y, width, DEFAULT_CONTROL_HEIGHT, specified);
		}

		private bool IsUserControlParentOfOrEqual (IntPtr hWnd)
		{
			if (!BuddyControlValid)
			{
				return false;
			}
			// Walks up the parent chain from the control that owns the handle. The method returns
			// true when that control or any of its ancestors is the buddy's UserControl.
			Control current = Control.FromChildHandle (hWnd);
			if (current == null || !current.Equals (_BuddyControl.UserControl))
			{
				while (current != null && !current.Equals(_BuddyControl.UserControl))
				{
					current = current.Parent;
					if (current != null && current.Equals (_BuddyControl.UserControl))
					{
						return true;
					}
				}
				return false;
			}
			return true;
		}
		
		private void ComboBoxButtonPressed (bool pressed)
		{
			// The flag is changed and a repaint is requested only when the state really changes.
			if (pressed && !_ComboBoxButtonPressed)
			{
				_ComboBoxButtonPressed = true;
				this.Invalidate();
			}
			else if (!pressed && _ComboBoxButtonPressed)
			{
				_ComboBoxButtonPressed = false;
				this.Invalidate();
			}
		}
		#region Component Designer generated code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
				// Disposing the popup window also disposes its child controls, including the
				// buddy's UserControl placed there by BuddyControl.
				_BuddyControlParent.Dispose();
				_Font.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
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
			this.Size = new System.Drawing.Size(150, 21);
			this.ResumeLayout(false);

		}
		#endregion

		// --- Private Attributes
		private System.ComponentModel.IContainer components;

		private IControlComboBoxBuddy	_BuddyControl;

		/// <summary>
		/// Text drawn in the field; it changes only when the buddy raises ItemSelected.
		/// </summary>
		private string _CurrentText					= "";
		
		private Font _Font							= new System.Drawing.Font("MS Sans Serif", 8.25f);

		/// <summary>
		/// Host window for the buddy control; it is created with this control and disposed in
		/// Dispose.
		/// </summary>
		private Form _BuddyControlParent			= new System.Windows.Forms.Form();

		private bool _ComboBoxButtonPressed			= false;
		private bool _ComboBoxButtonHot				= false;
		/// <summary>
		/// True from the popup's focus loss until the next MouseDown, Enter or item selection.
		/// </summary>
		private bool _BuddyControlParentLostFocus	= false;
	}
}
