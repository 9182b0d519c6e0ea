using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.RegioControls;

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// The members of IGuiManager (the Api's view of the GUI) that hand on to the GUI manager's
	/// own methods and fields.
	/// </summary>
	internal partial class GuiManager
	{
		#region IGuiManager

		public Form igmActiveMdiChild
		{
			get { return _mainForm == null ? null : _mainForm.ActiveMdiChild; }
		}

		public Form igmMdiParent
		{
			get { return this.MdiParent; }
		}

		public IDockManager igmDockManager
		{
			get { return this.DockManager; }
		}

		/// <summary>
		/// A layout control outside the document windows (a plug-in's) that the GUI treats as the
		/// active one; its map becomes the active map, and its mouse events come to the GUI as a
		/// layout window's do.
		/// </summary>
		public Control igmExternalActiveLayoutControl
		{
			get { return _ExternalActiveLayoutControl; }
			set { _ExternalActiveLayoutControl = (LayoutControl)value; if (value != null) _ExternalActiveLayoutControl.GuiContext = this; OnActiveMapChanged(); }
		}

		public Control igmGetLayoutControl(Layout Layout)
		{
			return this.GetLayoutControl(Layout);
		}

		public Collection<RgSymbol> igmGetPaletteSymbols()
		{
			return this.GetPaletteSymbols();
		}

		public void igmHandleUnexpectedException(object sender, Exception e, string description)
		{
			GuiTools.HandleUnexpectedException(sender, e, description);
		}

		public bool igmIgnoreProgressEvents(bool ignore)
		{
			return this.IgnoreProgressEvents(ignore);
		}

		public bool igmProgressEventsIgnored
		{
			get { return this.ProgressEventsIgnored; }
			set { this.ProgressEventsIgnored = value; }
		}

		/// <summary>
		/// Announces that nProgresses progresses follow one another, so the status bar shows them
		/// as one run (see ProgressStart and ProgressReset).
		/// </summary>
		public void igmSetProgressHint(int nProgresses)
		{
			_ProgressHint = nProgresses;
		}

		public void igmResetProgressHint()
		{
			_ProgressHint = 0;
		}

		public void igmShowExtentInStatusbar(float horizontalExtent, float verticalExtent)
		{
			this.ShowExtentInStatusbar(horizontalExtent, verticalExtent);
		}

		public void igmShowRadiusInStatusbar(float Radius)
		{
			this.ShowGeoRadiusInStatusbar(Radius);
		}

		public void igmResetExtentAndRadiusInStatusbar()
		{
			this.ResetGeoExtentOrRadiusInStatusbar();
		}

		public string igmShowProjectFilenameDialog(string InitialName)
		{
			return this.ShowProjectFilenameDialog(InitialName);
		}

		public RgBrush igmShowBrushDialog(Form Parent, RgBrush brush)
		{
			return this.ShowBrushDialog(Parent, brush);
		}

		public RgFont igmShowFontDialog(Form Parent, RgFont font)
		{
			return this.ShowFontDialog(Parent, font);
		}

		public RgPen igmShowPenDialog(Form Parent, RgPen pen)
		{
			return this.ShowPenDialog(Parent, pen);
		}

		public RgShadow igmShowShadowDialog(Form Parent, RgShadow shadow)
		{
			return this.ShowShadowDialog(Parent, shadow);
		}

		public DialogResult igmShowSolidColorDialog(Form Parent, ref Color color)
		{
			return this.ShowSolidColorDialog(Parent, ref color);
		}

		public RgSymbol igmShowSymbolDialog(Form Parent, RgSymbol symbol)
		{
			return this.ShowSymbolDialog(Parent, symbol);
		}

		#endregion
	}
}
