using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Properties
{
	/// <summary>
	/// The pen palette with the width of the selected pen in millimetres below it. A click on a
	/// pen takes a copy of it; a width typed in applies to that copy.
	/// </summary>
	internal class PenControl : PaletteEntryControl
	{
		private Panel pnlWidth;
		private Label lblWidth;
		private TextBox tbWidth;

		private RgPen _SelectedPen = new RgPen(Color.Black);

		public event EventHandler PenSelected;

		public PenControl()
		{
			pnlWidth = new Panel();
			lblWidth = new Label();
			tbWidth = new TextBox();
			pnlWidth.SuspendLayout();
			lblWidth.Size = new Size(86, 15);
			lblWidth.Location = new Point(2, 6);
			lblWidth.Text = GuiManager.StringTable.Get("PenControl_Width");
			tbWidth.Location = new Point(90, 3);
			tbWidth.Width = 50;
			tbWidth.Validated += new EventHandler(handle_tbWidth_Validated);
			tbWidth.KeyDown += new KeyEventHandler(handle_tbWidth_KeyDown);
			pnlWidth.Controls.Add(lblWidth);
			pnlWidth.Controls.Add(tbWidth);
			pnlWidth.Dock = DockStyle.Bottom;
			pnlWidth.Height = 28;
			Controls.Add(pnlWidth);
			pnlWidth.ResumeLayout(false);
			showWidth();
		}

		/// <summary>
		/// The current pen; a pen given is copied, null keeps the current one.
		/// </summary>
		public RgPen SelectedPen
		{
			get { return _SelectedPen; }
			set { Init(value); }
		}

		public void Init(RgPen pen)
		{
			if (pen == null) return;
			_SelectedPen = pen.DeepClone();
			SelectEntry(delegate(object entry) { return _SelectedPen.MembersEqual((RgPen)entry); });
			showWidth();
		}

		public bool HasAnyTextboxFocus()
		{
			return tbWidth.Focused;
		}

		protected override ArrayList GetPalette(PaletteManager manager)
		{
			return manager.GetPenPalette();
		}

		protected override void DrawEntry(Graphics g, Rectangle bounds, object entry)
		{
			((RgPen)entry).DrawTo(g, PreviewBackground.White);
		}

		protected override void OnEntrySelected()
		{
			_SelectedPen = ((RgPen)SelectedEntry).DeepClone();
			showWidth();
			if (PenSelected != null)
				PenSelected(this, EventArgs.Empty);
		}

		private void showWidth()
		{
			tbWidth.Text = _SelectedPen.Size.ToString("0.##", CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// A width that is no number, or is negative, is replaced by the pen's width.
		/// </summary>
		private void applyWidth()
		{
			float width;
			if (float.TryParse(tbWidth.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out width) && width >= 0)
			{
				if (width != _SelectedPen.Size)
				{
					_SelectedPen.Size = width;
					if (PenSelected != null)
						PenSelected(this, EventArgs.Empty);
				}
			}
			showWidth();
		}

		private void handle_tbWidth_Validated(object sender, EventArgs e)
		{
			try
			{
				applyWidth();
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void handle_tbWidth_KeyDown(object sender, KeyEventArgs e)
		{
			try
			{
				if (e.KeyCode == Keys.Enter) applyWidth();
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}
	}
}
