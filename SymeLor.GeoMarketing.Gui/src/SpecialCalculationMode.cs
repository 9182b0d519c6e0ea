namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// The value a special calculation (CalcSpecials) writes for each object of a column.
    /// </summary>
    public enum SpecialCalculationMode
    {
        /// <summary>Distance from the column's average.</summary>
        AbsAvgDist,
        /// <summary>Distance from the column's average, in percent of the average.</summary>
        PercentAvgDist,
        /// <summary>Percent of the column's maximum.</summary>
        PercentMax,
        /// <summary>Percent of the column's sum.</summary>
        PercentSum,
        /// <summary>Per mille of the column's sum.</summary>
        PermilleSum
    }
}
