/*
 * Report data: object keys and names, x-axis labels, and jagged arrays of potential and total
 * potential.
 */
namespace SymeLor.GeoMarketing.Interfaces
{
    public struct HuffReportData
    {
        public int[] ObjectKeys;
        public string[] ObjectNames;
        public string[] XValues;
        public double[][] Potential;
        public double[][] TotalPotential;
    }
}
