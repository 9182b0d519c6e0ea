/*
 * A palette of brush textures built on the shared palette control. The base class gets its entries
 * from GetPalette, draws each one through DrawEntry on white, and calls OnEntrySelected, which
 * raises TextureSelected for listeners.
 */
using System;
using System.Collections;
using System.Drawing;

using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Properties
{
	/// <summary>
	/// The texture palette.
	/// </summary>
	internal class TextureControl : PaletteEntryControl
	{
		public event EventHandler TextureSelected;

		public int TextureButtonSize
		{
			// Another name for the base ButtonSize.
			get { return ButtonSize; }
			set { ButtonSize = value; }
		}

		/// <summary>
		/// A copy of the selected texture, or null.
		/// </summary>
		public RgBrush SelectedBrush
		{
			get
			{
				// Gives null when there is no selection or the selected entry is not a brush.
				RgBrush entry = SelectedEntry as RgBrush;
				return entry != null ? new RgBrush(entry) : null;
			}
		}

		public void SetTextureButtonSize()
		{
			FitButtonSize();
		}

		protected override ArrayList GetPalette(PaletteManager manager)
		{
			return manager.GetTexturePalette();
		}

		protected override void DrawEntry(Graphics g, Rectangle bounds, object entry)
		{
			((RgBrush)entry).DrawTo(g, PreviewBackground.White);
		}

		protected override void OnEntrySelected()
		{
			if (TextureSelected != null)
				TextureSelected(this, EventArgs.Empty);
		}
	}
}
