using System;
using System.Collections;
using System.Drawing;

using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Properties
{
	/// <summary>
	/// The pattern palette. The patterns are shown and handed out in the colours set with
	/// SetPaletteForeColor and SetPaletteBackColor, once these are set.
	/// </summary>
	internal class PatternControl : PaletteEntryControl
	{
		private Color _foreColor = Color.Empty;
		private Color _backColor = Color.Empty;

		public event EventHandler PatternSelected;

		public int PatternButtonSize
		{
			get { return ButtonSize; }
			set { ButtonSize = value; }
		}

		/// <summary>
		/// A copy of the selected pattern in the palette colours, or null.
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
		/// Sets the foreground colour of the shown patterns without raising an event.
		/// </summary>
		public void SetPaletteForeColor(Color color)
		{
			_foreColor = color;
			RedrawEntries();
		}

		/// <summary>
		/// Sets the background colour of the shown patterns without raising an event.
		/// </summary>
		public void SetPaletteBackColor(Color color)
		{
			_backColor = color;
			RedrawEntries();
		}

		public void SetPatternButtonSize()
		{
			FitButtonSize();
		}

		protected override ArrayList GetPalette(PaletteManager manager)
		{
			return manager.GetPatternPalette();
		}

		protected override void DrawEntry(Graphics g, Rectangle bounds, object entry)
		{
			mapColors((RgBrush)entry).DrawTo(g, PreviewBackground.White);
		}

		protected override void OnEntrySelected()
		{
			if (PatternSelected != null)
				PatternSelected(this, EventArgs.Empty);
		}

		private RgBrush mapColors(RgBrush entry)
		{
			RgBrush brush = new RgBrush(entry);
			if (!_foreColor.IsEmpty) brush.ForeColor = _foreColor;
			if (!_backColor.IsEmpty) brush.BackColor = _backColor;
			return brush;
		}
	}
}
