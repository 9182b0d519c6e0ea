using System;
using System.Collections;
using System.Drawing;

using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Properties
{
	/// <summary>
	/// The gradient palette. In mapping mode the gradients are shown and handed out in the colours
	/// set with SetPaletteForeColor and SetPaletteBackColor instead of their own.
	/// </summary>
	internal class GradientControl : PaletteEntryControl
	{
		private bool _mappingMode;
		private Color _foreColor = Color.Empty;
		private Color _backColor = Color.Empty;

		public event EventHandler GradientSelected;

		public bool MappingMode
		{
			get { return _mappingMode; }
			set
			{
				_mappingMode = value;
				RedrawEntries();
			}
		}

		public int GradientButtonSize
		{
			get { return ButtonSize; }
			set { ButtonSize = value; }
		}

		/// <summary>
		/// A copy of the selected gradient (in the palette colours in mapping mode), or null.
		/// </summary>
		public RgBrush SelectedBrush
		{
			get
			{
				RgBrush entry = SelectedEntry as RgBrush;
				return entry != null ? mapColors(entry) : null;
			}
		}

		/// <summary>
		/// Sets the foreground colour of the shown gradients without raising an event.
		/// </summary>
		public void SetPaletteForeColor(Color color)
		{
			_foreColor = color;
			RedrawEntries();
		}

		/// <summary>
		/// Sets the background colour of the shown gradients without raising an event.
		/// </summary>
		public void SetPaletteBackColor(Color color)
		{
			_backColor = color;
			RedrawEntries();
		}

		public void SetGradientButtonSize()
		{
			FitButtonSize();
		}

		protected override ArrayList GetPalette(PaletteManager manager)
		{
			return manager.GetGradientPalette();
		}

		protected override void DrawEntry(Graphics g, Rectangle bounds, object entry)
		{
			mapColors((RgBrush)entry).DrawTo(g, PreviewBackground.White);
		}

		protected override void OnEntrySelected()
		{
			if (GradientSelected != null)
				GradientSelected(this, EventArgs.Empty);
		}

		private RgBrush mapColors(RgBrush entry)
		{
			RgBrush brush = new RgBrush(entry);
			if (_mappingMode)
			{
				if (!_foreColor.IsEmpty) brush.ForeColor = _foreColor;
				if (!_backColor.IsEmpty) brush.BackColor = _backColor;
			}
			return brush;
		}
	}
}
