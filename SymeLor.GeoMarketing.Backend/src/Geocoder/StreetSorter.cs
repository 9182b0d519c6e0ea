using System;
using System.Collections.Generic;
using System.Linq;

namespace SymeLor.GeoMarketing.Backend.Geocoder
{
    /// <summary>
    ///     Class used for sorting the street names against a target street name.
    ///     The idea is that most of streets are incomplete, or the geocoding service can't extract streetname/number
    ///     from the input string in an exact way. So the streets in the query returned are sorted
    ///     based on their similarity to the given string. The best matches are returned first.
    ///     This similarity is calculated based on the number of characters that are found in both strings.
    /// </summary>
    internal class StreetSorter
    {
        /// <summary>
        ///     The index assigned to each character of the target name.
        /// </summary>
        Dictionary<char, int> _chars;

        /// <summary>
        ///     The number of existing occurences for each character.
        /// </summary>
        int[] _numberOfLetters;

        /// <summary>
        ///     Holds the values sorted in <see cref="Sort"/>
        /// </summary>
        List<Record> _values;

        /// <summary>
        ///     Mapping between the string ids from the database and the real names of the streets.
        /// </summary>
        Dictionary<int, string> _names;

        /// <summary>
        ///     The scores below this score will be discarted.
        /// </summary>
        private int _cutoffScore = Int32.MinValue;

        #region Construction
        /// <summary>
        ///     Create a new sorter.
        /// </summary>
        /// <param name="targetName">The string against which the other names are matched.</param>
        public StreetSorter(string targetName)
        {
            // Each distinct character of the target, ignoring spaces and hyphens, gets a slot
            // index in order of first appearance. "MAIN ST" gives M,A,I,N,S,T slots 0..5, each
            // with a count of 1.
            _chars = new Dictionary<char, int>();
            List<int> occurences = new List<int>();

            int currentLetter = 0;

            for (int characterIndex = 0; characterIndex < targetName.Length; characterIndex++)
            {
                // Spaces and hyphens never count as hits, so "Saint-Jean" and "Saint Jean" score
                // the same. Matching is case-sensitive because chars are compared as they are.
                if (targetName[characterIndex].Equals(' ') ||
                    targetName[characterIndex].Equals('-')) continue;

                if (_chars.ContainsKey(targetName[characterIndex]))
                {
                    occurences[_chars[targetName[characterIndex]]]++;
                }
                else
                {
                    _chars.Add(targetName[characterIndex], currentLetter);
                    occurences.Add(1);
                    ++currentLetter;
                }
            }
            // Slot counts cap how often a character can score, so a candidate with repeated
            // letters gains no more hits than the target holds.
            _numberOfLetters = occurences.ToArray();
            _values = new List<Record>();
            _names = new Dictionary<int, string>();
        }

        /// <summary>
        ///     Clears the internal storage. The object can now be reused.
        /// </summary>
        internal void Reset()
        {
            _values.Clear();
            _names.Clear();
            _cutoffScore = Int32.MinValue;
        }
        #endregion

        #region Interface
        /// <summary>
        ///     Adds a new possible value to the collection. This doesn't touches the sorting
        /// </summary>
        /// <param name="sid">The id of the street.</param>
        /// <param name="segmentId">The id of the segment. Used for returning in the collection.</param>
        /// <param name="name">The name of the street. This is used for calculating the sortKey</param>
        /// <param name="inputLength">The input length (length of the originally searched for street)</param>
        public void Add(StreetId sid, int segmentId, string name, int inputLength)
        {
            Record v = new Record();
            v.StreetID = sid;
            v.SegmentID = segmentId;

            // Hits are scaled to a percentage of the searched length. With 6 hits and an input
            // length of 8 the score is 75. It can pass 100 when the input length is shorter than
            // the target name.
            if (inputLength > 0)
                v.SortScore = (int)(100 * ((float)GetPossibleAlignment(name) / (float)inputLength));
            else
            {
                // With no input length a candidate is all-or-nothing: any shared character scores
                // 100, none scores 0.
                if (GetPossibleAlignment(name) > 0)
                    v.SortScore = 100;
                else
                    v.SortScore = 0;
            }

            _values.Add(v);
            // Names are keyed by the street name index, so a later record with the same index
            // overwrites the stored name.
            _names[sid.StreetNameIndex] = name;
        }
        /// <summary>
        ///     Sorts the elements using the heuristic..
        /// </summary>
        public void Sort()
        {
            // The sort is ascending and unstable, so records with equal scores may come back in
            // any order.
            _values.Sort();
        }
        /// <summary>
        ///     Returns the segment ids in decreasing order of similatiry using key-value pairs. 
        ///     The street id is stored in the key, and the segment id in the value.
        /// </summary>
        /// <returns>An IEnumerable that will provide the segment ids in sorted order of similarity.</returns>
        public IEnumerable<KeyValuePair<StreetId, int>> GetAll()
        {
            // Walks from the end to give the highest scores first. Since the list is sorted
            // ascending, the first score below the cutoff ends the loop. This only holds if Sort
            // ran after the last Add.
            for (int i = _values.Count  - 1; i >= 0; i--)
            {
                Record rec = _values[i];
                if (rec.SortScore < _cutoffScore)
                    break;
                yield return new KeyValuePair<StreetId,int>(rec.StreetID, rec.SegmentID);
            }
        }
        #endregion

        #region Scoring and sorting
        /// <summary>
        ///     Internal function used for comparing the target with each of the candidates added
        ///     using <see cref="Add"/>
        /// </summary>
        private int GetPossibleAlignment(string compareStreet)
        {
            int noHits = 0;
            // Works on a copy so each candidate starts from the full counts and the stored counts
            // stay untouched across calls.
            int[] tmp = new int[_numberOfLetters.Length];
            _numberOfLetters.CopyTo(tmp, 0);
            for (int characterIndex = 0; characterIndex < compareStreet.Length; characterIndex++)
            {
                // A character scores only while its remaining count is positive, which makes the
                // result a multiset intersection size. For a target "ANNA" against "NAN" it is 3.
                if (_chars.ContainsKey(compareStreet[characterIndex]) &&
                    tmp[_chars[compareStreet[characterIndex]]] > 0)
                {
                    ++noHits;
                    --tmp[_chars[compareStreet[characterIndex]]];
                }
            }
            return noHits;
        }
        #endregion

        /// <summary>
        ///     Returns the name of the streets for the specified street name id.
        /// </summary>
        /// <param name="nameId">The id of the street.</param>
        /// <returns>The name of the for the specified name id.</returns>
        public string GetName(int nameId)
        {
            // Throws KeyNotFoundException for an index never added or cleared by Reset.
            return _names[nameId];
        }

        /// <summary>
        ///     Records having a score lower than the specified one will not be returned in <see cref="GetAll"/>.
        /// </summary>
        /// <param name="minAlignment">The cutoff score.</param>
        public void SetCutoffScore(int minAlignment)
        {
            _cutoffScore = minAlignment;
        }

        /// <summary>
        ///     Record used for associating. Since all other informations were discarded at this moment,
        ///     only the streetId, the segment id and the sort key are stored.
        /// </summary>
        private struct Record : IComparable<Record>
        {
            public StreetId StreetID;
            public int SegmentID;
            public int SortScore;
            public int CompareTo(Record other)
            {
                // Orders only by score. Street and segment ids do not take part.
                return SortScore.CompareTo(other.SortScore);
            }
        }
    }
}
