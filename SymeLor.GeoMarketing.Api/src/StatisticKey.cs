namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Keys of the statistic rows of a table element, as the backend reads them.
    /// </summary>
    public enum StatisticKey
    {
        Sum = -10002,
        Minimum = -10003,
        Maximum = -10004,
        Average = -10005
    }
}
