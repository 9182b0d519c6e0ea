using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Properties
{
	/// <summary>
	/// The symbol palette, and below it the size of the selected symbol when ShowSize is set. A
	/// click on a symbol takes a copy of it; a size typed in applies to that copy.
	/// </summary>
	internal class SymbolControl : PaletteEntryControl
	{
		private Panel pnlSize;
		private Label lblSize;
		private TextBox tbSize;

		private RgSymbol _SelectedSymbol = RgSymbol.CreateDefault();

		public event EventHandler SymbolSelected;

		public SymbolControl()
		{
			pnlSize = new Panel();
			lblSize = new Label();
			tbSize = new TextBox();
			pnlSize.SuspendLayout();
			lblSize.Size = new Size(86, 15);
			lblSize.Location = new Point(2, 6);
			lblSize.Text = GuiManager.StringTable.Get("SymbolControl_Size");
			tbSize.Location = new Point(90, 3);
			tbSize.Width = 50;
			tbSize.Validated += new EventHandler(handle_tbSize_Validated);
			tbSize.KeyDown += new KeyEventHandler(handle_tbSize_KeyDown);
			pnlSize.Controls.Add(lblSize);
			pnlSize.Controls.Add(tbSize);
			pnlSize.Dock = DockStyle.Bottom;
			pnlSize.Height = 28;
			Controls.Add(pnlSize);
			pnlSize.ResumeLayout(false);
			showSize();
		}

		/// <summary>
		/// Show the size of the symbol (and let it be changed)?
		/// </summary>
		public bool ShowSize
		{
			get { return pnlSize.Visible; }
			set { pnlSize.Visible = value; }
		}

		/// <summary>
		/// The current symbol; a symbol given is copied, null keeps the current one.
		/// </summary>
		public RgSymbol SelectedSymbol
		{
			get { return _SelectedSymbol; }
			set { Init(value); }
		}

		public void Init(RgSymbol symbol)
		{
			if (symbol == null) return;
			_SelectedSymbol = symbol.DeepClone();
			SelectEntry(delegate(object entry) { return _SelectedSymbol.MembersEqual((RgSymbol)entry); });
			showSize();
		}

		public bool HasAnyTextboxFocus()
		{
			return tbSize.Focused;
		}

		protected override ArrayList GetPalette(PaletteManager manager)
		{
			return manager.GetSymbolPalette();
		}

		protected override PaletteDisplayParams CreateDisplayParams(Size displaySize, ArrayList palette)
		{
			return PaletteTools.CreateSymbolPaletteDisplayParams(displaySize, palette);
		}

		protected override void DrawEntry(Graphics g, Rectangle bounds, object entry)
		{
			((RgSymbol)entry).DrawTo(g, false, PreviewBackground.White, true);
		}

		protected override void OnEntrySelected()
		{
			// The palette symbol is taken in the size the control shows.
			float size = _SelectedSymbol.Size;
			_SelectedSymbol = ((RgSymbol)SelectedEntry).DeepClone();
			if (ShowSize) _SelectedSymbol.Size = size;
			showSize();
			if (SymbolSelected != null)
				SymbolSelected(this, EventArgs.Empty);
		}

		private void showSize()
		{
			tbSize.Text = _SelectedSymbol.Size.ToString("0.##", CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// A size that is no number, or is not positive, is replaced by the symbol's size.
		/// </summary>
		private void applySize()
		{
			float size;
			if (float.TryParse(tbSize.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out size) && size > 0)
			{
				if (size != _SelectedSymbol.Size)
				{
					_SelectedSymbol.Size = size;
					if (SymbolSelected != null)
						SymbolSelected(this, EventArgs.Empty);
				}
			}
			showSize();
		}

		private void handle_tbSize_Validated(object sender, EventArgs e)
		{
			try
			{
				applySize();
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void handle_tbSize_KeyDown(object sender, KeyEventArgs e)
		{
			try
			{
				if (e.KeyCode == Keys.Enter) applySize();
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}
	}
}
