using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Properties
{
	/// <summary>
	/// Sets the colour and the offset of a shadow.
	/// </summary>
	internal class ShadowDialog : FormatDialogBase
	{
		private ShadowControl shadowControl1;

		public ShadowDialog()
		{
			shadowControl1 = new ShadowControl();
			shadowControl1.Name = "shadowControl1";
			AddFormatControl(shadowControl1);
			ClientSize = new System.Drawing.Size(220, 150);
			Text = GuiManager.StringTable.Get("ShadowDialog_Title");
			HelpTopic = HelpTopics.DefineShadowDialog;
		}

		public RgShadow SelectedShadow
		{
			get { return shadowControl1.SelectedShadow; }
			set { shadowControl1.SelectedShadow = value; }
		}

		public void init()
		{
			shadowControl1.init();
		}
	}
}
