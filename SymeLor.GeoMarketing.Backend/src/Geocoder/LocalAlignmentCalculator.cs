using System;
using System.Collections.Generic;

namespace SymeLor.GeoMarketing.Backend.Geocoder
{
    /// <summary>
    /// Similarity of names by local alignment (Smith-Waterman): a matching character scores 1, a
    /// mismatch or gap costs 1, and the best-scoring run of the two strings counts. With the
    /// boundary bonus an alignment that starts at the beginning of b and one that ends at its end
    /// earn one point each, so b found whole in a scores b.Length + 2.
    /// </summary>
    internal static class LocalAlignmentCalculator
    {
        public static int OptimalLocalAlignment(string a, string b, bool boundaryBonus)
        {
            if (string.IsNullOrEmpty(a) || string.IsNullOrEmpty(b))
                return 0;
            int[,] h = new int[a.Length + 1, b.Length + 1];
            // start column in b of the best run ending in each cell
            int[,] start = new int[a.Length + 1, b.Length + 1];
            int best = 0;
            for (int i = 1; i <= a.Length; i++)
            {
                for (int j = 1; j <= b.Length; j++)
                {
                    int diag = h[i - 1, j - 1] + (a[i - 1] == b[j - 1] ? 1 : -1);
                    int up = h[i - 1, j] - 1;
                    int left = h[i, j - 1] - 1;
                    int value = Math.Max(0, Math.Max(diag, Math.Max(up, left)));
                    h[i, j] = value;
                    if (value == 0)
                        start[i, j] = j;
                    else if (value == diag)
                        start[i, j] = h[i - 1, j - 1] == 0 ? j - 1 : start[i - 1, j - 1];
                    else if (value == up)
                        start[i, j] = start[i - 1, j];
                    else
                        start[i, j] = start[i, j - 1];

                    int score = value;
                    if (boundaryBonus && value > 0)
                    {
                        if (start[i, j] == 0)
                            score++;
                        if (j == b.Length)
                            score++;
                    }
                    if (score > best)
                        best = score;
                }
            }
            return best;
        }

        /// <summary>
        /// The best alignment of the input against the city, the district, or both together;
        /// choosePart tells whether the district took part in the best one.
        /// </summary>
        public static int OptimalCityAndDistrictAlignment(string city, string district, string input, bool boundaryBonus, out bool choosePart)
        {
            int cityScore = OptimalLocalAlignment(city, input, boundaryBonus);
            int districtScore = OptimalLocalAlignment(district, input, boundaryBonus);
            int bothScore = OptimalLocalAlignment(city + " " + district, input, boundaryBonus);
            choosePart = districtScore > cityScore || bothScore > cityScore;
            return Math.Max(cityScore, Math.Max(districtScore, bothScore));
        }

        /// <summary>
        /// Score 0 to 100 of a street name against the typed street text. Each house number found
        /// in the text (first and last position in houseStarts and houseEnds) is tried as the house number and cut
        /// from the text before the rest is aligned with the name; the text without any cut is tried
        /// too. The house number and letter of the best reading are returned (-1 and '\0' for none).
        /// A number at the end of the text (at its beginning when houseNumberBeforeStreetName) wins
        /// a tie.
        /// </summary>
        public static int CompareStreet(string streetName, string input, List<string> inputWords, int inputLength,
            int[] houseStarts, int[] houseEnds, int[] houseNumbers, char[] houseLetters,
            out int matchHouseNumber, out char matchHouseLetter, bool houseNumberBeforeStreetName)
        {
            matchHouseNumber = -1;
            matchHouseLetter = '\0';
            string name = (streetName ?? "").Replace(" ", "").Replace("-", "");
            int best = Score(name, input);
            int count = houseStarts == null ? 0 : Math.Min(houseStarts.Length, houseEnds.Length);
            for (int k = 0; k < count; k++)
            {
                int s = Math.Max(0, houseStarts[k]);
                int e = Math.Min(input.Length, houseEnds[k] + 1);
                if (e < s)
                    continue;
                string rest = input.Substring(0, s) + input.Substring(e);
                int score = Score(name, rest);
                bool preferred = houseNumberBeforeStreetName ? s == 0 : e >= input.TrimEnd().Length;
                if (score > best || (score == best && (preferred || matchHouseNumber < 0)))
                {
                    best = score;
                    matchHouseNumber = houseNumbers != null && k < houseNumbers.Length ? houseNumbers[k] : -1;
                    matchHouseLetter = houseLetters != null && k < houseLetters.Length ? houseLetters[k] : '\0';
                }
            }
            return best;
        }

        private static int Score(string name, string text)
        {
            string t = (text ?? "").Replace(" ", "").Replace("-", "");
            if (name.Length == 0 || t.Length == 0)
                return 0;
            int alignment = OptimalLocalAlignment(t, name, true);
            int score = 100 * alignment / (Math.Max(name.Length, t.Length) + 2);
            return Math.Max(0, Math.Min(100, score));
        }
    }
}
