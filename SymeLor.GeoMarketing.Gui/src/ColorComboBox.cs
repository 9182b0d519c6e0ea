/*
 * A Windows Forms drop-down that lists colour ramps from the palette manager, followed by one text
 * entry that opens a dialog to define a new ramp, and paints each entry as a row of coloured
 * stripes. The selected ramp is sampled into ColorCount colours, optionally reversed; a right
 * click toggles the order. Setting Colors either selects the ramp that yields exactly those
 * colours or keeps the array as a custom set that overrides the ramp. The _Init flag silences
 * ColorsChanged while the list or selection is changed in bulk, so listeners only hear about
 * user-visible changes.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;

namespace SymeLor.GeoMarketing.Gui
{
	internal class ColorComboBox: ComboBox
	{
		private EventHandler _ColorsChanged;
		public event EventHandler ColorsChanged
		{	add
			{	EventHandler d1 = _ColorsChanged;EventHandler d2;
				// Lock-free subscribe: if another thread swapped the delegate between the read and
				// the exchange, CompareExchange returns the newer value and the loop retries with
				// it.
				do
				{	d2 = d1;	d1 = System.Threading.Interlocked.CompareExchange<EventHandler>(ref _ColorsChanged,(EventHandler)System.Delegate.Combine(d2,value),d2);
				}while( d1 != d2 );
			}
			remove
			{	EventHandler d1 = _ColorsChanged;EventHandler d2;
				do
				{	d2 = d1;	d1 = System.Threading.Interlocked.CompareExchange<EventHandler>(ref _ColorsChanged,(EventHandler)System.Delegate.Remove(d2,value),d2);
				}while( d1 != d2 );
			}
		}
		bool _Init;
		Color[] _Colors;
		/// <summary>
		/// Applies to ramp sampling through GetColors; a custom _Colors array is flipped in place
		/// by the setter instead.
		/// </summary>
		bool _Reverse;
		public bool Reverse
		{
			get
			{
				return _Reverse;
			}
			set
			{
				_Reverse = value;
				if(_Colors != null)
				{
					// Builds a mirrored copy, so [A,B,C] becomes [C,B,A]; this runs on every
					// assignment, even when the value is unchanged.
					Color[] tempColors = new Color[_Colors.Length];
					for(int i = 0; i < _Colors.Length; i++)
					{
						tempColors[i] = _Colors[_Colors.Length - 1 - i];
					}
					_Colors = tempColors;
				}
				this.Refresh();
				fireColorsChanged();
			}
		}
		/// <summary>
		/// True only when no custom colour array is set and the selection is a ramp.
		/// </summary>
		public bool IsRamp
		{
			get 
			{
				if(this._Colors == null)
				{
					if (this.SelectedItem is RgColorRamp)
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Selection to fall back to when the new-ramp dialog is cancelled.
		/// </summary>
		int _LastIndex = -1;

		public ColorComboBox()
		{
			// Writes base properties directly because this class's own DropDownStyle and DrawMode
			// setters discard values; owner drawing routes all painting through OnDrawItem.
			base.DropDownStyle = ComboBoxStyle.DropDownList;
			base.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.SelectedIndexChanged += new EventHandler(ColorComboBox_SelectedIndexChanged);
			this.MouseUp += new MouseEventHandler(ColorComboBox_MouseUp);
		}

		private void ColorComboBox_MouseUp(object sender, MouseEventArgs e)
		{
			if(e.Button == MouseButtons.Right)
			{
				this.Reverse = !this.Reverse;
			}
		}

		private void ColorComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.PerformLayout();
			// The only string item is the trailing new-ramp entry, so choosing it opens the
			// dialog.
			if(this.SelectedItem is string)
			{
				if(GetUserRamp())
				{
					this._Colors = null;
				}
			}
			else
			{
				this._Colors = null;
				fireColorsChanged();
			}
			this._LastIndex = this.SelectedIndex;
			this.Refresh();
		}

		private void fireColorsChanged()
		{
			// Passes null rather than EventArgs.Empty, so handlers must not read the args.
			if(_Init) return;
			if(this._ColorsChanged != null) this._ColorsChanged(this, null);
		}

		/// <summary>
		/// Number of colours sampled from a ramp for drawing and for the Colors getter.
		/// </summary>
		int _ColorCount = 5;

		public void Init()
		{
			_Init = true;
			this._Colors = null;
			ArrayList ramps = SymeLor.GeoMarketing.Gui.PaletteManager.GetManager().GetColorRampPalette();
			this.Items.Clear();
			for(int i = 0; i < ramps.Count; i++)
			{
				Items.Add(ramps[i]);
			}
			// Fallback so the list always holds at least one ramp, computed from red, yellow and
			// dark green.
			if(this.Items.Count == 0)
			{
				RgColorRamp ramp = new RgColorRamp();
				ramp.ColorRampType = ColorRampType.CalcRgb;
				ramp.Colors = new Color[3]{Color.Red, Color.Yellow, Color.DarkGreen};
				this.Items.Add(ramp);
			}
			this.Items.Add(GuiManager.StringTable.Get("NewColorRamp"));
			// Selecting index 0 runs the selection handler, but its ColorsChanged call is silenced
			// by _Init.
			if(this.Items.Count > 1)
				this.SelectedIndex = 0;
			_Init = false;
		}

		public new ComboBoxStyle DropDownStyle
		{
			get { return base.DropDownStyle; }
			set
			{
			}
		}
		public new System.Windows.Forms.DrawMode DrawMode
		{
			get { return base.DrawMode; }
			set
			{
			}
		}

		public int ColorCount
		{
			get { return this._ColorCount; }
			set
			{
				this._ColorCount = value;
				this.Refresh();
			}
		}

		public Color[] Colors
		{
			get
			{
				// Precedence: custom array, then the selected ramp sampled at _ColorCount,
				// otherwise null, which includes the new-ramp entry.
				if(_Colors != null)
					return _Colors;
				if(SelectedItem == null)
					return null;
				if(SelectedItem is RgColorRamp)
				{
					return ((RgColorRamp)SelectedItem).GetColors(_ColorCount, _Reverse);
				}
				return null;
			}
			set
			{
				
				int reverse = -1;
				int notReverse = -1;
				for(int i = 0; i < Items.Count; i++)
				{
					Color[] colors = null;
					Color[] reverseColors = null;
					if(Items[i] is RgColorRamp)
					{
						// Each ramp is sampled at the length of the incoming array in both orders.
						// For example, if three colours equal ramp 2 sampled forward, reverse
						// becomes 2 and the box selects 2 with _Reverse false. A later match
						// overwrites an earlier one.
						colors = ((RgColorRamp)Items[i]).GetColors(value.Length, false);
						reverseColors = ((RgColorRamp)Items[i]).GetColors(value.Length, true);
						bool isRamp = true;
						bool isRevRamp = true;
						for(int j = 0; j < colors.Length; j++)
						{
							if(!colors[j].Equals(value[j]))
							{
								isRamp = false;
								break;
							}
						}
						for(int j = colors.Length - 1; j >= 0; j--)
						{
							if(!reverseColors[j].Equals(value[j]))
							{
								isRevRamp = false;
								break;
							}
						}
						if(isRamp) reverse = i;
						if(isRevRamp) notReverse = i;
					}
				}
				if(reverse >= 0)
				{
					this._Init = true;
					this._Reverse = false;
					if(this.SelectedIndex != reverse)
						this.SelectedIndex = reverse;
					else
						this.ColorComboBox_SelectedIndexChanged(this, null);
					this._Init = false;
				}
				else if(notReverse >= 0)
				{
					this._Init = true;
					this._Reverse = true;
					if(this.SelectedIndex != notReverse)
						this.SelectedIndex = notReverse;
					else
						this.ColorComboBox_SelectedIndexChanged(this, null);
					this._Init = false;
				}
				else
				{
					// No ramp matches, so the array becomes a custom override shown in the closed
					// box.
					_Colors = value;
				}
				this.Refresh();
			}
		}

		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			if(e.Index < 0) return;
			object item = this.Items[e.Index];
			Color[] colors;
			if(item is string)
			{
				// String entries are drawn as text only where the bounds start at x = 0; elsewhere
				// they fall through and show the custom colours, if any.
				if(e.Bounds.Left == 0)
				{
					using(Brush fb = new SolidBrush(this.ForeColor))
						e.Graphics.DrawString((string)item, this.Font
							, fb, new PointF(e.Bounds.X + 3, e.Bounds.Y + 1));
					return;
				}
			}
			colors = null;
			if(item is RgColorRamp)
			{
				colors = ((RgColorRamp)item).GetColors(this._ColorCount, this._Reverse);
			}
			if(e.Bounds.Left > 0 && this._Colors != null)
				colors = this._Colors;
			if(colors == null || colors.Length == 0)
			{
				e.DrawFocusRectangle();
				return;
			}
 
			// Each stripe gets an equal share, so 100 pixels with 5 colours gives 20 each. The
			// last stripe spans 100 − 80 + 2 = 22 pixels to absorb rounding.
			float width = (float)((float)e.Bounds.Width * 1.0 / colors.Length);
			Brush b = new SolidBrush(Color.White);
			for(int i = 0; i < colors.Length; i++)
			{
				// Disposes the previous brush before creating the next, so only one is alive at a
				// time.
				b.Dispose();
				b = new SolidBrush(colors[i]);
				if(i < colors.Length - 1)
					e.Graphics.FillRectangle(b, (float)width * i, (float)e.Bounds.Y, 
						(float)width, (float)e.Bounds.Height);
				else
					e.Graphics.FillRectangle(b, (float)width * i, (float)e.Bounds.Y, 
						(float)(e.Bounds.Width - width * i + 2.0), (float)e.Bounds.Height);
			}
			b.Dispose();
			if(e.Bounds.X == 0)
				e.Graphics.DrawRectangle(Pens.White, e.Bounds);
			e.DrawFocusRectangle();
		}
		
		private bool GetUserRamp()
		{
			frmColorRamp frm = null;

			frm = new frmColorRamp();
			frm.Initialize(new RgColorRamp(), this._ColorCount);
			if (frm.ShowDialog(this) == DialogResult.OK)
			{
				if (!frm.UserDefinedSaved)
				{
					// Slot right after the stored ramps: the unsaved user ramp is inserted there
					// once, before the text entry, and later replaced, so at most one is kept.
					int ind = SymeLor.GeoMarketing.Gui.PaletteManager.GetManager().GetColorRampPalette().Count;
					if(this.Items[ind] is string)
					{
						this.Items.Insert(ind, frm.ColorRamp);
					}
					else
					{
						this.Items[ind] = frm.ColorRamp;
					}
					if(this.SelectedIndex == ind)
					{
						this.Refresh();
						this.ColorComboBox_SelectedIndexChanged(this, null);
					}else this.SelectedIndex = ind;
					this._LastIndex = ind;
					frm.Dispose();
					return true;
				}
				else
				{
					// Saved ramps are now part of the palette, so the list is rebuilt and the
					// entry just before the text item is selected. The event is fired once after
					// _Init is cleared.
					this._Init = true;
					this._Colors = null;
					ArrayList ramps = SymeLor.GeoMarketing.Gui.PaletteManager.GetManager().GetColorRampPalette();
					this.Items.Clear();
					for(int i = 0; i < ramps.Count; i++)
					{
						Items.Add(ramps[i]);
					}
					this.Items.Add(GuiManager.StringTable.Get("NewColorRamp"));
					this.SelectedIndex = this.Items.Count - 2;
					this._Init = false;
					frm.Dispose();
					fireColorsChanged();
					return true;
				}
			}
			else
			{
				frm.Dispose();
				// Restoring the selection runs the handler, which clears _Colors, so the custom
				// array is saved and put back.
				Color[] tempColors = this._Colors;
				if(this._LastIndex < 0)
				{
					if(Items.Count > 0)
						this.SelectedIndex = 0;
				}
				else
				{
					this.SelectedIndex = this._LastIndex;
				}
				this._Colors = tempColors;
			}
			return false;
		}

	}
}
