using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Properties
{
	/// <summary>
	/// Picks a fill: colour, gradient, pattern or texture.
	/// </summary>
	internal class FillDialog : FormatDialogBase
	{
		private ExtendedFillControl fillControl1;

		public FillDialog()
		{
			fillControl1 = new ExtendedFillControl();
			fillControl1.Name = "fillControl1";
			AddFormatControl(fillControl1);
			// A single brush is picked here; brushes are distributed in the presentations pane.
			fillControl1.SetFillDistributionVisible(false);
			fillControl1.ItemDoubleClicked += new System.EventHandler(handle_ItemDoubleClicked);
			Text = GuiManager.StringTable.Get("FillDialog_Title");
			HelpTopic = HelpTopics.DefineFillDialog;
		}

		public RgBrush SelectedBrush
		{
			get { return fillControl1.SelectedBrush; }
			set { fillControl1.SelectedBrush = value; }
		}

		/// <summary>
		/// Reads the palettes.
		/// </summary>
		public void init()
		{
			fillControl1.init();
		}

		public void ShowAdvancedFillOptions(bool show)
		{
			fillControl1.ShowAdvancedFillOptions(show);
		}
	}
}
