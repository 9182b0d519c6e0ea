namespace SymeLor.GeoMarketing.Api
{
	/// <summary>
	/// Selects which values should be changed.
	/// </summary>
	public enum AttributeUpdateType
	{
		/// <summary>
		/// OnlySize is 0, and the rest take 1 to 3 in order.
		/// </summary>
		OnlySize = 0,
		OnlyType,
		OnlyColor,
		All
	};

	/// <summary>
	/// Selects which ObjectMerit-Values should be changed.
	/// </summary>
	public enum AttributeSizingMode
	{
        /// <summary>
        /// placeholder value
        /// </summary>
        Undefined = 0,
        /// <summary>
        /// same sizes for all data objects
        /// </summary>
        Equal,
        /// <summary>
        /// sizes by scale
        /// </summary>
        Scaled,
        /// <summary>
        /// template-own scaling - target ranges are given by the template
        /// </summary>
        RangeDefined,
        /// <summary>
        /// min/max-, 2/3-, above avg/below avg, money-, count/mean / 3-sigma-scaling
        /// - possibly different ranges per attribute possible
        /// </summary>
        LayerDefined
    };

}
