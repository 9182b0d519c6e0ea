using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Properties
{
	/// <summary>
	/// A palette of pens, symbols, gradients, patterns or textures shown as a grid of buttons.
	/// A click selects an entry, a double click also raises ItemDoubleClicked. The palette is
	/// read from the PaletteManager in init; the derived control names the palette and draws an
	/// entry.
	/// </summary>
	internal abstract class PaletteEntryControl : UserControl
	{
		private Panel pnlContainer;
		private DoubleBufferedPanel pnlEntries;

		private ArrayList _palette = new ArrayList();
		/// <summary>
		/// -1 means no selection.
		/// </summary>
		private int _selectedIndex = -1;
		private int _buttonSize = 34;
		private bool _showSelected = true;
		private bool _scalePalette;

		public event EventHandler ItemDoubleClicked;

		protected PaletteEntryControl()
		{
			pnlContainer = new Panel();
			pnlEntries = new DoubleBufferedPanel();
			pnlContainer.SuspendLayout();
			SuspendLayout();
			pnlContainer.Controls.Add(pnlEntries);
			pnlContainer.Dock = DockStyle.Fill;
			// A palette taller than the container scrolls instead of being cut off.
			pnlContainer.AutoScroll = true;
			pnlEntries.Location = new Point(0, 0);
			Controls.Add(pnlContainer);
			Size = new Size(200, 150);
			pnlContainer.ResumeLayout(false);
			ResumeLayout(false);

			SizeChanged += new EventHandler(handle_SizeChanged);
			pnlEntries.Paint += new PaintEventHandler(handle_pnlEntries_Paint);
			pnlEntries.MouseUp += new MouseEventHandler(handle_pnlEntries_MouseUp);
			pnlEntries.DoubleClick += new EventHandler(handle_pnlEntries_DoubleClick);
		}

		/// <summary>
		/// The palette of the PaletteManager this control shows.
		/// </summary>
		protected abstract ArrayList GetPalette(PaletteManager manager);

		/// <summary>
		/// Draws one palette entry into its button.
		/// </summary>
		protected abstract void DrawEntry(Graphics g, Rectangle bounds, object entry);

		/// <summary>
		/// Raises the control's own selection event.
		/// </summary>
		protected abstract void OnEntrySelected();

		/// <summary>
		/// The grid layout; gradients, patterns and textures take five columns.
		/// </summary>
		protected virtual PaletteDisplayParams CreateDisplayParams(Size displaySize, ArrayList palette)
		{
			PaletteDisplayParams pdp = PaletteTools.CreatePaletteDisplayParams(displaySize, palette);
			// Rows are counted up, so a last row that is not full is shown too.
			pdp.RowCount = (palette.Count + pdp.ColumnCount - 1) / pdp.ColumnCount;
			return pdp;
		}

		/// <summary>
		/// Reads the palette (only at run time; the designer has no application).
		/// </summary>
		public void init()
		{
			if (!RegioApplication.IsRunning) return;

			_palette = GetPalette(PaletteManager.GetManager()) ?? new ArrayList();
			if (_selectedIndex >= _palette.Count) _selectedIndex = -1;
			updateDisplayPanelSize();
			pnlEntries.Refresh();
		}

		/// <summary>
		/// Clears the selection.
		/// </summary>
		public void reset()
		{
			_selectedIndex = -1;
			pnlEntries.Refresh();
		}

		/// <summary>
		/// Show which entry is selected?
		/// </summary>
		public bool ShowSelected
		{
			get { return _showSelected; }
			set
			{
				_showSelected = value;
				pnlEntries.Refresh();
			}
		}

		/// <summary>
		/// True: the buttons grow with the control so the columns fill its width; false: the
		/// buttons keep their size and as many columns are shown as fit.
		/// </summary>
		public bool ScalePalette
		{
			get { return _scalePalette; }
			set
			{
				_scalePalette = value;
				updateDisplayPanelSize();
				pnlEntries.Refresh();
			}
		}

		/// <summary>
		/// The side of a button in pixels when the palette is not scaled.
		/// </summary>
		protected int ButtonSize
		{
			get { return _buttonSize; }
			set { _buttonSize = value > 0 ? value : _buttonSize; }
		}

		/// <summary>
		/// Fits the button size to the control's width.
		/// </summary>
		protected void FitButtonSize()
		{
			PaletteDisplayParams pdp = CreateDisplayParams(new Size(pnlContainer.ClientSize.Width, 0), _palette);
			ButtonSize = pdp.ButtonSize;
			updateDisplayPanelSize();
			pnlEntries.Refresh();
		}

		protected ArrayList Palette
		{
			get { return _palette; }
		}

		/// <summary>
		/// The selected palette entry, or null.
		/// </summary>
		protected object SelectedEntry
		{
			get { return (_selectedIndex >= 0 && _selectedIndex < _palette.Count) ? _palette[_selectedIndex] : null; }
		}

		/// <summary>
		/// Selects the first entry the test accepts; none accepted clears the selection.
		/// </summary>
		protected void SelectEntry(Predicate<object> matches)
		{
			_selectedIndex = -1;
			for (int i = 0; i < _palette.Count; i++)
			{
				if (matches(_palette[i]))
				{
					_selectedIndex = i;
					break;
				}
			}
			pnlEntries.Refresh();
		}

		/// <summary>
		/// Redraws the entries, e.g. after the colours they are shown in changed.
		/// </summary>
		protected void RedrawEntries()
		{
			pnlEntries.Refresh();
		}

		private PaletteDisplayParams getDisplayParams()
		{
			if (_scalePalette)
				return CreateDisplayParams(pnlEntries.Size, _palette);

			PaletteDisplayParams pdp = CreateDisplayParams(pnlEntries.Size, _palette);
			pdp.ButtonSize = _buttonSize;
			pdp.ColumnCount = Math.Max(1, (pnlEntries.Width - pdp.MinDistance) / (_buttonSize + pdp.MinDistance));
			pdp.RowCount = (_palette.Count + pdp.ColumnCount - 1) / pdp.ColumnCount;
			return pdp;
		}

		private void updateDisplayPanelSize()
		{
			pnlEntries.Location = new Point(0, 0);
			pnlEntries.Width = pnlContainer.ClientSize.Width;
			PaletteDisplayParams pdp = getDisplayParams();
			pnlEntries.Height = Math.Max(0, pdp.RowCount * pdp.ButtonSize + (pdp.RowCount + 1) * pdp.MinDistance);
			if (pnlContainer.VerticalScroll.Visible)
			{
				// The scroll bar takes width from the entries; the layout is computed again.
				pnlEntries.Width = pnlContainer.ClientSize.Width;
				pdp = getDisplayParams();
				pnlEntries.Height = Math.Max(0, pdp.RowCount * pdp.ButtonSize + (pdp.RowCount + 1) * pdp.MinDistance);
				pnlEntries.Location = new Point(0, -pnlContainer.VerticalScroll.Value);
			}
			pnlEntries.Invalidate();
		}

		private void handle_SizeChanged(object sender, EventArgs e)
		{
			updateDisplayPanelSize();
		}

		private void handle_pnlEntries_Paint(object sender, PaintEventArgs e)
		{
			try
			{
				if (!Enabled)
				{
					e.Graphics.FillRectangle(SystemBrushes.Control, pnlEntries.ClientRectangle);
					return;
				}
				e.Graphics.FillRectangle(Brushes.White, pnlEntries.ClientRectangle);
				if (_palette.Count == 0) return;

				PaletteDisplayParams pdp = getDisplayParams();
				if (pdp.ButtonSize <= 0) return;
				for (int i = 0; i < _palette.Count; i++)
				{
					Point p = PaletteTools.GetPaletteEntryPosition(i / pdp.ColumnCount, i % pdp.ColumnCount, pdp);
					Rectangle rect = new Rectangle(p.X, p.Y, pdp.ButtonSize, pdp.ButtonSize);
					if (!e.ClipRectangle.IntersectsWith(rect)) continue;

					// Each entry is drawn into its own bitmap, so it cannot paint over its
					// neighbours.
					using (Bitmap bmp = new Bitmap(rect.Width, rect.Height))
					{
						using (Graphics bg = Graphics.FromImage(bmp))
						{
							bg.Clear(Color.White);
							// The previews fill the clip bounds, which an unclipped bitmap lacks.
							bg.SetClip(new Rectangle(0, 0, rect.Width, rect.Height));
							DrawEntry(bg, new Rectangle(0, 0, rect.Width, rect.Height), _palette[i]);
						}
						e.Graphics.DrawImage(bmp, rect.Location);
					}
					if (i == _selectedIndex && _showSelected)
					{
						// Sunken frame, as in the colour palette.
						e.Graphics.DrawRectangle(Pens.Gray, rect.Left + 1, rect.Top + 1, rect.Width - 2, rect.Height - 2);
						e.Graphics.DrawLine(Pens.Black, rect.Left + 2, rect.Bottom - 2, rect.Left + 2, rect.Top + 2);
						e.Graphics.DrawLine(Pens.Black, rect.Left + 2, rect.Top + 2, rect.Right - 2, rect.Top + 2);
					}
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void handle_pnlEntries_MouseUp(object sender, MouseEventArgs e)
		{
			try
			{
				if (e.Button != MouseButtons.Left) return;

				PaletteDisplayParams pdp = getDisplayParams();
				if (pdp.ButtonSize <= 0) return;
				PaletteEntryPosition position = PaletteTools.GetPaletteEntryPosition(e.Location, pdp);
				if (position.Row < 0 || position.Column < 0 || position.Column >= pdp.ColumnCount) return;
				int index = position.Row * pdp.ColumnCount + position.Column;
				if (index >= _palette.Count) return;

				_selectedIndex = index;
				pnlEntries.Refresh();
				OnEntrySelected();
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void handle_pnlEntries_DoubleClick(object sender, EventArgs e)
		{
			try
			{
				// The first click's MouseUp has already selected the entry.
				if (ItemDoubleClicked != null)
					ItemDoubleClicked(this, null);
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}
	}
}
