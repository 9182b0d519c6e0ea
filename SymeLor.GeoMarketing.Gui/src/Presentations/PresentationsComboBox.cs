/*
 * Shows presentation types in an owner-drawn drop-down list, where each entry holds a type, a
 * transparency flag and the label and icon looked up from them. The combo box selects entries by
 * matching both values, and each row is painted as an icon followed by a larger label.
 */
using System;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using System.Drawing;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
	internal class PresentationsComboBox : ComboBox
	{
		public PresentationsComboBox()
		{
			// With OwnerDrawFixed, OnDrawItem paints every row at the fixed ItemHeight of 25
			// pixels.
			DrawMode = DrawMode.OwnerDrawFixed;
			DropDownStyle = ComboBoxStyle.DropDownList;
			IntegralHeight = false;
			ItemHeight = 25;
			MaxDropDownItems = 20;
		}

		public void SelectItem(LayerPresentationType type)
		{
			SelectItem(type, false);
		}

		public void SelectItem(LayerPresentationType type, bool transparent)
		{
			for (int i = 0; i < Items.Count; ++i)
			{
				PresentationsComboBoxItem it = (PresentationsComboBoxItem)Items[i];
				// Both the type and the transparency flag must match, and the first match wins; if
				// nothing matches, the selection is left as it was.
				if (it.PresentationType == type && it.Transparent == transparent)
				{
					SelectedIndex = i;
					break;
				}
			}
		}

		/// <summary>
		/// Hides the base SelectedItem with a typed version that gives null when nothing is
		/// selected.
		/// </summary>
		public PresentationsComboBoxItem SelectedItem
		{
			get
			{
				if (SelectedIndex == -1) return null;
				else return Items[SelectedIndex] as PresentationsComboBoxItem;
			}
		}

		public bool PresentationTypeExists(LayerPresentationType presentationType)
		{
			foreach (PresentationsComboBoxItem it in Items)
			{
				// The transparency flag is ignored here, so either variant of the type counts.
				if (it.PresentationType == presentationType) return true;
			}
			return false;
		}

		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			// paint the stuff
			e.DrawBackground();

			e.DrawFocusRectangle();
			// e.Bounds ist das Rechteck in das wir malen sollen...

			if (e.Index == -1) return;

			PresentationsComboBoxItem item = (PresentationsComboBoxItem)Items[e.Index];

			float height = item.Image.Height;
			// The inset centers the square icon vertically, rounded up. For example, a 25-pixel
			// row and a 16-pixel image give ceil(4.5) = 5, so the label starts at left + 16 +
			// 12.5. An image taller than the row gives 0.
			float inset = (float)Math.Max(0, Math.Ceiling((e.Bounds.Height - height) / 2f));
			SizeF size = e.Graphics.MeasureString(item.Text, e.Font);

			bool isSelected = (e.State & DrawItemState.Selected) == DrawItemState.Selected;

			// The label is drawn two points larger than the control font.
			Font font = new Font(e.Font.FontFamily, e.Font.SizeInPoints + 2);
			Color textBrushColor = isSelected ? SystemColors.HighlightText : ForeColor;
			SolidBrush textBrush = new SolidBrush(textBrushColor);

			// icon drawen
			e.Graphics.DrawImage(item.Image, e.Bounds.Left + inset, e.Bounds.Top + inset, height, height);

			// text drawen
			e.Graphics.DrawString
			(
				item.Text, 
				font,
				textBrush, 
				e.Bounds.Left + height + 2.5f * inset,
				(e.Bounds.Top + e.Bounds.Bottom) / 2 - size.Height / 2 - 1
			);
			// The brush and font are created on each draw call, so they are released here.
			textBrush.Dispose();
			font.Dispose();

			// Rufe die Basisimplementation auf:
			base.OnDrawItem(e);
		}
	}

	internal class PresentationsComboBoxItem
	{
		private LayerPresentationType _presentationType;
		private bool _transparent;
		private Image _image;
		private string _text;

		public LayerPresentationType PresentationType { get { return _presentationType; } }
		public Image Image { get { return _image; } }
		public string Text { get { return _text; } }
		public bool Transparent { get { return _transparent; } }


		/// <summary>
		/// The default item is Symbol, not transparent.
		/// </summary>
		public PresentationsComboBoxItem() : this(LayerPresentationType.Bubble)
		{
		}

		public PresentationsComboBoxItem(LayerPresentationType presentationType) :
			this(presentationType, false)
		{
		}

		/// <summary>
		/// The label and icon are looked up once here, from the type and the transparency flag.
		/// </summary>
		public PresentationsComboBoxItem(LayerPresentationType presentationType, bool transparent)
		{
			_presentationType = presentationType;
			_transparent = transparent;
			_text = GuiTools.GetPresentationString(presentationType, transparent);
			_image = GuiTools.GetPresentationImage(presentationType, transparent);
		}


		public override string ToString()
		{
			return _text;
		}
	}
}
