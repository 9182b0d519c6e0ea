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
        // Other versions' names of these values, which callers in this code use:
        Mixed = LayerDefined,
        AbstractLow = LayerDefined,
        AbstractHi = RangeDefined,
        UsePenSize = RangeDefined,
        Manual = RangeDefined,
        LayerMaxValue = LayerDefined,
        /// <summary>
        /// placeholder value
        /// </summary>
        Undefined = 0,
        NoSizing = Equal,
        Natural = LayerDefined,
        Auto = Undefined,
        /// <summary>
        /// same sizes for all data objects
        /// </summary>
        Equal,
        Uniform = Equal,
        Quantitative = Scaled,
        Attribute = RangeDefined,
        UseCustomValueRange = RangeDefined,
        FromValue = Equal,
        CONSTANT = Equal,
        /// <summary>
        /// sizes by scale
        /// </summary>
        Scaled,
        DetailHi = Equal,
        Calculate = Scaled,
        EqualScaling = Equal,
        DetailLow = Scaled,
        /// <summary>
        /// template-own scaling - target ranges are given by the template
        /// </summary>
        RangeDefined,
        Input = RangeDefined,
        FixedSize = Equal,
        Visibility = LayerDefined,
        Quality = RangeDefined,
        /// <summary>
        /// min/max-, 2/3-, above avg/below avg, money-, count/mean / 3-sigma-scaling
        /// - possibly different ranges per attribute possible
        /// </summary>
        LayerDefined,
        Automatic = LayerDefined,
        Geometric = LayerDefined,
        ViewMaxValue = Scaled,
        FromMinMaxValues = Scaled,
        AttributeScaled = Scaled,
        Arithmetic = RangeDefined,
        UniformlyScaled = RangeDefined
    };

}
