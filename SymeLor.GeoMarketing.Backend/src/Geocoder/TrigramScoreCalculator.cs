/*
 * Scores similarity by counting the city's three-character substrings found in compareName; a
 * repeated chunk counts each time, and a city shorter than three characters scores 0.
 */
using System;
using System.Linq;

namespace SymeLor.GeoMarketing.Backend.Geocoder
{
    public static class TrigramScoreCalculator
    {
        public static int TrigramScore(String compareName, String city)
        {
            int score = 0;
            for (int index = 0; index + 2 < city.Length; index++)
            {
                String chunk = city.Substring(index, 3);
                // The match is ordinal and case-sensitive.
                if (compareName.Contains(chunk))
                    score++;
            }
            return score;
        }
    }
}
