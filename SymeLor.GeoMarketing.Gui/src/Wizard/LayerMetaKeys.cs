namespace SymeLor.GeoMarketing.Gui.Wizard
{
	/// <summary>
	/// Keys of a layer's or layer template's meta data; the name of a member is the key.
	/// </summary>
	internal enum LayerMetaKeys
	{
		LayerKey,
		LayerCountry,
		LayerDomain,
		LayerSubtype
	}
}
