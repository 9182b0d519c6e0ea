namespace SymeLor.GeoMarketing.Api {

	/// <summary>
	/// Specifies the dialog to be opened at application startup
	/// after all settings and gui extensions were initialized.
	/// </summary>
	public enum GuiStartAction {
		/// <summary>
		/// Show no dialog.
		/// </summary>
		None,
		/// <summary>
		/// Open a project or session through a file open dialog.
		/// </summary>
		OpenProjectOrSession,
		/// <summary>
		/// Use the provided DynamicSettings parameter to create
		/// a project with illustrations (typically done in macros).
		///
		/// WARNING: There are no DynamicSettings for macros. In
		/// this case all the norma (*.tnt;*.ptnt;*.xml) files are displayed.
		/// </summary>
		UseSettings
	};
}
