using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Properties
{
	/// <summary>
	/// Picks a pen from the pen palette and sets its width.
	/// </summary>
	internal class PenDialog : FormatDialogBase
	{
		private PenControl penControl1;

		public PenDialog()
		{
			penControl1 = new PenControl();
			penControl1.Name = "penControl1";
			penControl1.ShowSelected = true;
			AddFormatControl(penControl1);
			penControl1.ItemDoubleClicked += new System.EventHandler(handle_ItemDoubleClicked);
			Text = GuiManager.StringTable.Get("PenDialog_Title");
			HelpTopic = HelpTopics.DefinePenDialog;
		}

		public RgPen SelectedPen
		{
			get { return penControl1.SelectedPen; }
			set { penControl1.SelectedPen = value; }
		}

		/// <summary>
		/// Reads the pen palette.
		/// </summary>
		public void init()
		{
			penControl1.init();
		}
	}
}
