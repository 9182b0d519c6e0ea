namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// How an RgColorRamp makes its colours: calculated between its colours in RGB or HLS, at
	/// random, over two or three colour areas, or taken from a colour combination.
	/// </summary>
	public enum ColorRampType
	{
		CalcRgb,
		CalcHls,
		RandomHls,
		RandomRgb,
		RandomHls3,
		RandomRgb3,
		CalcTwoColors,
		CalcThreeColors,
		// Other versions' names of these values, which callers in this code use:
		ThreeAreas = CalcThreeColors,
		ExtremesToMiddle = CalcThreeColors,
		Diverging = CalcThreeColors,
		RandomThreeColors,
		Mixed = RandomThreeColors,
		CustomColorCombination,
		Distinct = CustomColorCombination,
		RoundRobinAcrossColors = CustomColorCombination
	}
}
