namespace SymeLor.GeoMarketing.Filters
{
	/// <summary>
	/// Keys of the renderer parameters the filters set on the layers they create
	/// (see ILayerRenderer.SetParameter).
	/// </summary>
	internal static class Parameters
	{
		/// <summary>Columns shown by a label renderer.</summary>
		public const string COLUMNS = "COLUMNS";

		/// <summary>Symbol of one object; the first value is the object index.</summary>
		public const string SYMBOL_I = "SYMBOL_I";

		/// <summary>Pen of one object; the first value is the object index.</summary>
		public const string PEN_I = "PEN_I";

		/// <summary>Label font of one object; the first value is the object index.</summary>
		public const string FONT_I = "FONT_I";
	}
}
