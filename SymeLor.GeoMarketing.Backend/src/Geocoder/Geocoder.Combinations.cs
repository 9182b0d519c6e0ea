using System;
using System.Collections.Generic;

namespace SymeLor.GeoMarketing.Backend.Geocoder
{
    public partial class Geocoder
    {
        /// <summary>
        /// Edit distance turning a into b, counted from position start of both strings on: each
        /// insertion, deletion or substitution costs one.
        /// </summary>
        private static int GeneralLevenshteinDistance(string a, string b, int start)
        {
            int n = Math.Max(0, a.Length - start);
            int m = Math.Max(0, b.Length - start);
            int[] previous = new int[m + 1];
            int[] current = new int[m + 1];
            for (int j = 0; j <= m; j++)
                previous[j] = j;
            for (int i = 1; i <= n; i++)
            {
                current[0] = i;
                for (int j = 1; j <= m; j++)
                {
                    int cost = a[start + i - 1] == b[start + j - 1] ? 0 : 1;
                    current[j] = Math.Min(Math.Min(previous[j] + 1, current[j - 1] + 1), previous[j - 1] + cost);
                }
                int[] swap = previous;
                previous = current;
                current = swap;
            }
            return previous[m];
        }

        /// <summary>
        /// Pairs the test parts (keys) with the original parts (values) in their order; a part
        /// without a partner on the other side is paired with an empty string.
        /// </summary>
        private static KeyValuePair<string, string>[] BuildCombination(string[] testParts, string[] origParts)
        {
            int count = Math.Max(testParts.Length, origParts.Length);
            KeyValuePair<string, string>[] result = new KeyValuePair<string, string>[count];
            for (int i = 0; i < count; i++)
                result[i] = new KeyValuePair<string, string>(
                    i < testParts.Length ? testParts[i] : string.Empty,
                    i < origParts.Length ? origParts[i] : string.Empty);
            return result;
        }
    }
}
