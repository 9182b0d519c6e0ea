/*
 * A dialog for picking a symbol, with a palette control and a white preview strip docked at the
 * top. The preview draws whatever the palette has selected and is repainted when the palette
 * reports a new selection or when SelectedSymbol is set from outside. When preview clicks are
 * allowed, a click swaps the selection for a symbol loaded from a chosen file and keeps the
 * current size. The palette is filled only when init is called.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Properties
{
	/// <summary>
	/// Picks a symbol from the symbol palette and sets its size. Above the palette a preview
	/// shows the current symbol; when preview clicks are enabled, a click on it loads a symbol
	/// from an image file.
	/// </summary>
	internal class SymbolDialog : FormatDialogBase
	{
		private SymbolControl symbolControl1;
		private DoubleBufferedPanel pnlPreview;
		/// <summary>
		/// Read by the click handler. The property setter also switches the preview cursor to
		/// match.
		/// </summary>
		private bool _previewClickEnabled = true;

		public SymbolDialog()
		{
			symbolControl1 = new SymbolControl();
			symbolControl1.Name = "symbolControl1";
			symbolControl1.ScalePalette = true;
			symbolControl1.ShowSelected = true;
			AddFormatControl(symbolControl1);
			pnlPreview = new DoubleBufferedPanel();
			pnlPreview.Name = "pnlPreview";
			pnlPreview.Dock = DockStyle.Top;
			pnlPreview.Height = 48;
			pnlPreview.BackColor = Color.White;
			pnlPreview.Paint += new PaintEventHandler(handle_pnlPreview_Paint);
			pnlPreview.Click += new EventHandler(handle_pnlPreview_Click);
			Controls.Add(pnlPreview);
			// The preview is added after the palette and the palette is then brought to the front,
			// so docking lays out the preview's top strip before the palette.
			symbolControl1.BringToFront();
			symbolControl1.SymbolSelected += new EventHandler(handle_symbolControl1_SymbolSelected);
			symbolControl1.ItemDoubleClicked += new EventHandler(handle_ItemDoubleClicked);
			// Set through the property rather than the field alone, so the preview shows the hand
			// cursor from the start.
			PreviewClickEnabled = true;
			Text = GuiManager.StringTable.Get("SymbolDialog_Title");
			HelpTopic = HelpTopics.DefineSymbolDialog;
		}

		public RgSymbol SelectedSymbol
		{
			get { return symbolControl1.SelectedSymbol; }
			set
			{
				symbolControl1.SelectedSymbol = value;
				// Refresh repaints at once, so the preview shows a symbol set from code without
				// waiting for a palette event.
				pnlPreview.Refresh();
			}
		}

		public bool ShowSize
		{
			get { return symbolControl1.ShowSize; }
			set { symbolControl1.ShowSize = value; }
		}

		public bool PreviewClickEnabled
		{
			get { return _previewClickEnabled; }
			set
			{
				_previewClickEnabled = value;
				pnlPreview.Cursor = value ? Cursors.Hand : Cursors.Default;
			}
		}

		/// <summary>
		/// Reads the symbol palette.
		/// </summary>
		public void init()
		{
			symbolControl1.init();
		}

		private void handle_symbolControl1_SymbolSelected(object sender, EventArgs e)
		{
			pnlPreview.Refresh();
		}

		private void handle_pnlPreview_Paint(object sender, PaintEventArgs e)
		{
			try
			{
				// With the preview height of 48, the square is 40 pixels with a 4-pixel top
				// margin. For example, a panel 300 pixels wide places it at x = (300 - 40) / 2 =
				// 130.
				int side = pnlPreview.Height - 8;
				// A panel 8 pixels high or less would give a square of zero or negative size, so
				// nothing is drawn.
				if (side <= 0) return;
				Rectangle r = new Rectangle((pnlPreview.Width - side) / 2, 4, side, side);
				// Draws into an off-screen bitmap clipped to the square, so the symbol cannot
				// paint past it, and then copies the result onto the panel.
				using (Bitmap bmp = new Bitmap(side, side))
				{
					using (Graphics g = Graphics.FromImage(bmp))
					{
						g.Clear(Color.White);
						g.SetClip(new Rectangle(0, 0, side, side));
						symbolControl1.SelectedSymbol.DrawTo(g, false, PreviewBackground.White, true);
					}
					e.Graphics.DrawImage(bmp, r.Location);
				}
			}
			catch (Exception ex)
			{
				// Errors are reported here instead of escaping the paint or click event.
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void handle_pnlPreview_Click(object sender, EventArgs e)
		{
			try
			{
				if (!_previewClickEnabled) return;
				using (OpenFileDialog ofd = new OpenFileDialog())
				{
					ofd.CheckFileExists = true;
					// Cancelling the file dialog leaves the current symbol unchanged.
					if (ofd.ShowDialog(this) != DialogResult.OK) return;
					RgSymbol symbol = new RgSymbol(ofd.FileName);
					// The loaded image keeps the size the dialog shows.
					symbol.Size = symbolControl1.SelectedSymbol.Size;
					// Set through the property so the palette selection changes and the preview
					// repaints.
					SelectedSymbol = symbol;
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}
	}
}
