namespace SymeLor.GeoMarketing.Backend
{
	/// <summary>
	/// Page change flags of the backend beyond those of PageChangeTypes; the values continue its
	/// bits so that both can share one change table.
	/// </summary>
	public enum PageChangeTypes_Extended
	{
		/// <summary>
		/// an interaction on the page has started; sent at once with a copy of its initiators
		/// </summary>
		InteractionStarted = 1 << 2,
	}
}
