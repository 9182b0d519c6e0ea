namespace SymeLor.GeoMarketing.Shared.Huff
{
    /// <summary>
    /// How the potential is shared out among the locations. FixShare is the wizard's name of
    /// FixSharePotential.
    /// </summary>
    public enum CalculationMethods
    {
        PowerApproach = 0,
        Huff = 1,
        HuffIS = 2,
        FixSharePotential = 3,
        FixShare = FixSharePotential,
        FixMarketShare = 4,
        Gravity = 5,
        InOut = 6,
        IntersectionIntersection_Luce = 7,
        Calculation = 8
    }
}
