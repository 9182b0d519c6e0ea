/*
 * Supplies Slovenian address rules for the generic geocoder plugin: accent folding, reducing a
 * city name to its distinctive words, four-digit postcode checks, street-name abbreviation and
 * house-number parsing. The static constructor builds the word lookups and the character filter,
 * and the shared static state is only written there. Every normalizing method then streams its
 * text through that one filter. The city and street methods first cut out the first parenthesized
 * span and then delegate to the matching normalizer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SymeLor.GeoMarketing.Geocoder.Countries
{
    // Slovenia
    public class SloveniaCountryPlugin: SymeLor.GeoMarketing.Backend.Geocoder.GenericCountryPlugin
    {
        /// <summary>
        /// Shared by Normalize and NormalizeStreetName; built once from the character table in the
        /// static constructor.
        /// </summary>
        private static SymeLor.GeoMarketing.Backend.Geocoder.SpecialCharacterFilter _specialCharFilter;
        /// <summary>
        /// Used as a set: only the keys matter and every value is true. The default comparer is
        /// case-sensitive, so only exactly matching words hit.
        /// </summary>
        private static Dictionary<string, bool> _StopWords = null;
        private static Dictionary<string, bool> _UnspecificWords = null;
        /// <summary>
        /// In GetCityMainWords the first stop word ends the list of main words.
        /// </summary>
        private static string[] _StopWordsList = new string[3] { "na", "pri", "ob" };
        /// <summary>
        /// These words are skipped in GetCityMainWords, but scanning goes on past them.
        /// </summary>
        private static string[] _UnspecificWordsList = new string[6] { "vas", "v", "slov", "goricah", "sveti", "sveta" };

        /// <summary>
        /// Parallel to _Abbreviations and _TitleWord by index ("cesta" pairs with "c"), so all
        /// three must keep the same length and order.
        /// </summary>
        private static string[] _OriginalWords = new string[] { "cesta", "ulica", "trgovina" };
        private static string[] _Abbreviations = new string[] { "c", "ul", "trg" };
        private static bool[] _TitleWord = new bool[] { true, true, true };

        /// <summary>
        /// Matches each run of non-digits, so replacing matches with "" leaves only the characters
        /// 0 to 9.
        /// </summary>
        private static Regex NO_NUMBER = new Regex("[^0-9]+", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so each word list must hold distinct entries.
        /// </summary>
        static SloveniaCountryPlugin()
        {
            int i;
            _StopWords = new Dictionary<string, bool>();
            for (i = 0; i < _StopWordsList.Length; i++)
                _StopWords.Add(_StopWordsList[i], true);

            _UnspecificWords = new Dictionary<string, bool>();
            for (i = 0; i < _UnspecificWordsList.Length; i++)
                _UnspecificWords.Add(_UnspecificWordsList[i], true);

            // Folds upper- and lower-case accented letters to lower-case base letters, turns æ and
            // œ into two letters and deletes the apostrophe.
            var charOption = new Dictionary<Char, string>()
            {
                {'\'', ""},
                {'à', "a"},
                {'á', "a"},
                {'â', "a"},
                {'ä', "a"},
                {'ç', "c"},
                {'č', "c"},
                {'é', "e"},
                {'è', "e"},
                {'ê', "e"},
                {'ë', "e"},
                {'î', "i"},
                {'í', "i"},
                {'ì', "i"},
                {'ï', "i"},
                {'ô', "o"},
                {'ò', "o"},
                {'ó', "o"},
                {'ö', "o"},
                {'š', "s"},
                {'ù', "u"},
                {'ú', "u"},
                {'ü', "u"},
                {'û', "u"},
                {'ÿ', "y"},
                {'ž', "z"},
                {'ñ', "n"},
                {'æ', "ae"},
                {'œ', "oe"},
                {'À', "a"},
                {'Á', "a"},
                {'Â', "a"},
                {'Ä', "a"},
                {'Ç', "c"},
                {'Č', "c"},
                {'É', "e"},
                {'È', "e"},
                {'Ê', "e"},
                {'Ë', "e"},
                {'Î', "i"},
                {'Ì', "i"},
                {'Í', "i"},
                {'Ï', "i"},
                {'Ô', "o"},
                {'Ò', "o"},
                {'Ó', "o"},
                {'Ö', "o"},
                {'Š', "s"},
                {'Ù', "u"},
                {'Ú', "u"},
                {'Ü', "u"},
                {'Û', "u"},
                {'Ÿ', "y"},
                {'Ž', "z"},
                {'Ñ', "n"},
                {'Æ', "ae"},
                {'Œ', "oe"},
            };
            
            _specialCharFilter = new SymeLor.GeoMarketing.Backend.Geocoder.SpecialCharacterFilter(charOption);
        }

        /// <summary>
        /// Reserves twice the input length because one character can become two ("æ" becomes "ae").
        /// s must not be null.
        /// </summary>
        public override string Normalize(string s)
        {
            var sb = new StringBuilder(2 * s.Length);
            foreach (char c in _specialCharFilter.ApplyTo(s))
            {
                sb.Append(c);
            }
            return sb.ToString();
        }

        public override string NormalizeCityName(string cityName)
        {
            // Only the first "(" and the first ")" count, and the span is removed only when "("
            // comes first. "Kranj (mesto)" becomes "Kranj " with its trailing space kept.
            if ((cityName.Contains("(")) &&
                (cityName.Contains(")")))
            {
                int start = cityName.IndexOf("(");
                int end = cityName.IndexOf(")");

                if (start < end)
                    cityName = cityName.Remove(start, end - start + 1);
            }
            return this.Normalize(cityName);
        }

        public override string[] GetCityMainWords(string cityName)
        {
            // A null name gives an empty array instead of an exception.
            if (cityName == null)
                return new string[] { };

            if ((cityName.Contains("(")) &&
                (cityName.Contains(")")))
            {
                int start = cityName.IndexOf("(");
                int end = cityName.IndexOf(")");

                if (start < end)
                    cityName = cityName.Remove(start, end - start + 1);
            }

            if (cityName.Contains("/"))
            {
                // Keeps only the text before the first "/", so "Koper/Capodistria" gives "Koper".
                cityName = cityName.Remove(cityName.IndexOf("/"));
            }

            cityName = this.NormalizeCityName(cityName);
            // Consecutive separators yield empty entries, and these are kept because "" is in
            // neither lookup.
            string[] words = cityName.Split(new char[] { ' ', '-' });

            List<string> mainwords = new List<string>();
            // Example: "sveti jurij ob scavnici" skips "sveti", keeps "jurij" and stops at "ob",
            // which gives ["jurij"].
            foreach (var word in words)
            {
                if (_StopWords.ContainsKey(word))
                    break;

                if (!_UnspecificWords.ContainsKey(word))
                    mainwords.Add(word);
            }
            return mainwords.ToArray();
        }

        public override int GetNonFuzzyLength()
        {
            return 2;
        }
   
        /// <summary>
        /// Example: "SI-1000" is lower-cased to "si-1000" and the prefix is stripped, leaving
        /// "1000", so the result is true.
        /// </summary>
        public override bool HasPostcodeFormat ( string postcode)
        {
            if (string.IsNullOrEmpty ( postcode))
                return false;

            postcode = postcode.ToLower ();

            if ( postcode.StartsWith ( "si-"))
                postcode = postcode.Substring ( 3);

            // This length test still counts non-digits, so the second test after stripping checks
            // that all four characters are digits: "10a0" passes here but shrinks to "100".
            if ( postcode.Length != 4)
                return false;

            postcode = NO_NUMBER.Replace ( postcode, "");

            if ( postcode.Length != 4)
                return false;

            return true;
        }

        /// <summary>
        /// Unlike HasPostcodeFormat, this strips non-digits anywhere, so "SI-1000" and "1000
        /// Ljubljana" both give "1000". "1000 2000" leaves eight digits and so gives "".
        /// </summary>
        public override string NormalizePostcode(string postcode)
        {
            if (string.IsNullOrEmpty(postcode))
                return string.Empty;

            postcode = NO_NUMBER.Replace(postcode, "");

            if ( postcode.Length != 4)
                postcode = "";

            return postcode; 
        }
        
        /// <summary>
        /// street must not be null. spaces_added counts the letters appended since the last space,
        /// hyphen or digit, which is the length of the word now at the end of result. That length
        /// goes to CheckStreetReplace_NoMulti together with the three parallel tables.
        /// </summary>
        public override string NormalizeStreetName(string street)
        {
            var result = new StringBuilder(2 * street.Length);
            int spaces_added = 0;

            foreach (char c in _specialCharFilter.ApplyTo(street))      
            {      
                switch (c)
                {
                    case ' ':
                    case '-':
                    {
                        // The word is checked before the separator is appended, so it is still at
                        // the very end of result.
                        CheckStreetReplace_NoMulti( result, spaces_added, _OriginalWords, _Abbreviations, _TitleWord);                                                                
                        spaces_added = 0;                        
                        
                        // Separators are dropped while nothing has been appended yet, unless
                        // IsNumber accepts them, so the output does not start with a space or
                        // hyphen.
                        if ( result.Length <= 0 && ( !IsNumber ( c)) )
                            continue;
                        else
                            result.Append ( c);
                        break;
                    }
                    default:
                    {
                        if ( IsNumber ( c ) )
                        {       
                            // A digit also closes a letter word, so in "cesta5" the word "cesta"
                            // is checked before the 5. Digits never add to the count.
                            CheckStreetReplace_NoMulti ( result, spaces_added, _OriginalWords, _Abbreviations, _TitleWord);                                                                
                            spaces_added = 0;                             
                            
                            result.Append ( c);
                        }
                        else                        
                        {
                            spaces_added ++;                                 

                            result.Append ( c); 
                        }
                        break;                                                        
                    }
                }    
            }                        
            
            // The last word has no separator after it, so it must be checked here or it would
            // never be checked.
            CheckStreetReplace_NoMulti ( result, spaces_added, _OriginalWords, _Abbreviations, _TitleWord);                                                                            

            return result.ToString();
        }

        public override string NormalizeInputStreetName(string street)
        {
            // Same first-parenthesis removal as NormalizeCityName, then street normalization.
            if ((street.Contains("(")) &&
                (street.Contains(")")))
            {
                int start = street.IndexOf("(");
                int end = street.IndexOf(")");

                if (end > start)
                    street = street.Remove(start, end - start + 1);
            }
            return this.NormalizeStreetName(street);
        }

        public override bool IsPostbox(string streetName)
        {
            // The tests are case-sensitive substring checks, except "p p ", which only matches at
            // the start.
            return (streetName.Contains("postni predal") ||
                    streetName.Contains("post-office box") ||
                    streetName.Contains("po box") ||
                    streetName.Contains("p o box") ||
                    streetName.Contains("postfach") ||
                    streetName.StartsWith("p p ") ||
                    streetName.Contains ( "postni predal"));
        }

        public override string CountryCode
        {
            get { return "SI"; }
        }
        
        public override bool HouseNumberBeforeStreetName
        {
            get { return false; }
        }

        /// <summary>
        /// Example: 12 with 'a' gives "12A". When IsLetter rejects the letter, only the number is
        /// returned.
        /// </summary>
        public override string GetFormattedHouse(int houseNumber, char houseLetter)
        {
            if (IsLetter(houseLetter))
                return houseNumber.ToString() + houseLetter.ToString().ToUpper(System.Globalization.CultureInfo.InvariantCulture);
            else
                return houseNumber.ToString();
        }

        /// <summary>
        /// Only the last run of digits becomes the house number. A digit run just before a dash
        /// that precedes it marks a range. With no digits at all, the results stay -1 and '\0'.
        /// </summary>
        public override void ParseHouseNumber(string house, out int houseNumber, out char houseLetter)
        {
            // default values
            houseNumber = -1; 
            houseLetter = '\0';

            // Scans backwards so that the last digit found ends the chosen number run.
            for (int i = house.Length - 1; i >= 0; i--)
            {
                if (IsNumber(house[i]))
                {
                    int j = i;
                    while (((j - 1) >= 0) && (IsNumber(house[j - 1])))
                        j--;

                    houseNumber = -1;
                    // When TryParse fails, for example on a digit run too long for an int,
                    // houseNumber is set to 0, not -1.
                    int.TryParse(house.Substring(j, i - j + 1), out houseNumber);

                    // Takes the first letter after the number and skips anything else, so "5 a"
                    // yields 'a'.
                    while ((i + 1) < house.Length)
                    {
                        i++;
                        if (IsLetter(house[i]))
                        {
                            houseLetter = house[i];
                            break;
                        }
                    }

                    // remove the number also from house
                    house = house.Remove(j);

                    // if there is a '-' followed by a number then this is the end number of the house number
                    // the NEW hernumber is the middle between these 
                    if (
                        (house != "") &&
                        house.Contains("-"))
                    {
                        // remove '-' and all non numbers after it
                        house = house.Remove(house.LastIndexOf('-'));
                        // The text is now everything before the last dash. Its final digit run is
                        // the other end of the range. For "3-5b", houseNumber 5 combines with 3
                        // through MiddleHouseNumber.
                        i = house.Length - 1;

                        while (i >= 0)
                        {
                            if (IsNumber(house[i]))
                            {
                                j = i;
                                while (((j - 1) >= 0) && (IsNumber(house[j - 1])))
                                    j--;

                                int endHouseNumber = -1;
                                int.TryParse(house.Substring(j, i - j + 1), out endHouseNumber);

                                if (endHouseNumber > -1)
                                {
                                    houseNumber = MiddleHouseNumber(houseNumber, endHouseNumber);
                                }

                                // A range clears the letter, so "3-5b" ends with no letter.
                                houseLetter = '\0';
                                house = house.Remove(j);

                                break;
                            }

                            i--;
                        }
                    }

                    // Stops after the first digit run found from the end, so earlier numbers are
                    // ignored unless they form a range with it.
                    break;
                }
            }
        }
    }
}
