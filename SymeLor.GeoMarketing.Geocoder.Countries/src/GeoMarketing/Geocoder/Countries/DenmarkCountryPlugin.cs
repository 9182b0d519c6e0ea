/*
 * Supplies the Danish address rules by overriding GenericCountryPlugin members: character folding,
 * street-name normalization, house-number parsing with ranges, city search words and four-digit
 * postcodes. The static constructor builds one SpecialCharacterFilter that all instances share;
 * NO_NUMBER and the three parallel street-word arrays are shared static data as well.
 * NormalizeInputStreetName lowercases raw input, removes "c/o" and floor segments, then calls
 * NormalizeStreetName. That method folds characters and calls the inherited
 * CheckStreetReplace_NoMulti at each word boundary with the street-word arrays. ParseHouseNumber
 * reduces a range such as "5-11" to a single value through the inherited MiddleHouseNumber.
 */
using System;
using SymeLor.GeoMarketing.Backend.Geocoder;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;

namespace SymeLor.GeoMarketing.Geocoder.Countries
{
    #region Denmark

    public class DenmarkCountryPlugin : GenericCountryPlugin
    {
        /// <summary>
        /// Built once in the static constructor and read by Normalize and NormalizeStreetName.
        /// </summary>
        static SpecialCharacterFilter _specialCharFilter;
        /// <summary>
        /// Parallel with _Abbreviations and _TitleWord: each array holds 54 entries, and index i of
        /// all three describes one word, so an insertion must be made at the same place in all
        /// three.
        /// </summary>
        static string[] _OriginalWords = new string[] {
            "alle",
            "bakken",
            "bakke",
            "borgmester",
            "boulevarden",
            "boulevard",
            "christian",
            "doktor",
            "dronning",
            "edvard",
            "frederik",
            "gaden",
            "gade",
            "gamle",
            "gammel",
            "haveforeningen",
            "haveforening",
            "hegnet",
            "johannes",
            "kirke",
            "kronprinsesse",
            "kvarteret",
            "kvarter",
            "lille",
            "nordre",
            "norre",
            "oster",
            "ostre",
            "parken",
            "passage",
            "pladsen",
            "plads",
            "prinsesse",
            "sanct",
            "sankt",
            "sonder",
            "sondre",
            "station",
            "stien",
            "store",
            "straedet",
            "straedet",
            "straede",
            "straede",
            "toften",
            "torv",
            "vaenget",
            "vaenge",
            "vangen",
            "vejen",
            "vej",
            "vester",
            "vestre",
            "vilhelm"};
        /// <summary>
        /// Must keep the same length and order as _OriginalWords; for example, "gade" pairs with
        /// "g" and "vej" with "v".
        /// </summary>
        static string[] _Abbreviations = new string[] {
            "a",
            "bakk",
            "bakk",
            "borgm",
            "boul",
            "boul",
            "chr",
            "dr",
            "dronn",
            "edv",
            "fr",
            "g",
            "g",
            "gl",
            "gl",
            "hf",
            "hf",
            "hegn",
            "johs",
            "kr",
            "kprs",
            "kvt",
            "kvt",
            "ll",
            "ndr",
            "nr",
            "o",
            "o",
            "park",
            "pas",
            "pl",
            "pl",
            "prs",
            "sct",
            "skt",
            "sdr",
            "sdr",
            "st",
            "sti",
            "st",
            "str",
            "str",
            "str",
            "str",
            "toft",
            "t",
            "vg",
            "vg",
            "vang",
            "v",
            "v",
            "v",
            "v",
            "vilh"};
        /// <summary>
        /// One flag per _OriginalWords entry, in the same order; for example, "gade" pairs with
        /// false.
        /// </summary>
        static bool[] _TitleWord = new bool[] {
            true,
            false,
            false,
            true,
            false,
            false,
            true,
            true,
            true,
            true,
            true,
            false,
            false,
            true,
            true,
            true,
            true,
            false,
            true,
            true,
            true,
            false,
            false,
            true,
            true,
            true,
            true,
            true,
            false,
            true,
            false,
            false,
            true,
            true,
            true,
            true,
            true,
            true,
            false,
            true,
            false,
            true,
            false,
            true,
            false,
            true,
            false,
            false,
            false,
            false,
            false,
            true,
            true,
            true};

        static DenmarkCountryPlugin()
        {
            // Folds Danish and other accented letters, lower- and upper-case, to lowercase ASCII;
            // æ, ä, ö, ü, ß and œ expand to two characters, which is why callers size their
            // buffers at twice the input length. Duplicate keys here would throw during type
            // initialization.
            var charMap = new System.Collections.Generic.Dictionary<char, string>()
            {
                { 'å', "a" },
                { 'Å', "a" },
                { 'æ', "ae" },
                { 'Æ', "ae" },
                { 'ø', "o" },
                { 'Ø', "o" },
                { 'è', "e" },
                { 'é', "e" },
                { 'í', "i" },
                { 'ì', "i" },
                { 'ò', "o" },
                { 'ó', "o" },
                { 'ú', "u" },
                { 'ù', "u" },
                { 'ä', "ae" },
                { 'ö', "oe" },
                { 'ü', "ue" },
                { 'ß', "ss" },

                { 'á', "a" },
                { 'ý', "y" },
                { 'à', "a" },
                { 'â', "a" },
                { 'î', "i" },
                { 'û', "u" },
                { 'ô', "o" },
                { 'ê', "e" },
                { 'õ', "o" },
                { 'ã', "a" },
                { 'ñ', "n" },
                { 'ë', "e" },
                { 'ï', "i" },
                { 'ÿ', "y" },
                { 'ç', "c" },
                { 'č', "c" },
                { 'đ', "d" },
                { 'š', "s" },
                { 'ŧ', "t" },
                { 'ŋ', "n" },
                { 'ž', "z" },
                { 'œ', "oe" },

                { 'Ä', "ae" },
                { 'Ö', "oe" },
                { 'Ü', "ue" },
                { 'É', "e" },
                { 'Á', "a" },
                { 'Ú', "u" },
                { 'Í', "i" },
                { 'Ý', "y" },

                { 'È', "e" },
                { 'À', "a" },
                { 'Ì', "i" },
                { 'Ù', "u" },
                { 'Ò', "o" },
                { 'Ó', "o" },
                { 'Â', "a" },
                { 'Î', "i" },
                { 'Û', "u" },
                { 'Ô', "o" },
                { 'Ê', "e" },
                { 'Õ', "o" },
                { 'Ã', "a" },
                { 'Ñ', "n" },
                { 'Ë', "e" },
                { 'Ï', "i" },
                { 'Ÿ', "y" },
                { 'Ç', "c" },
                { 'Č', "c" },
                { 'Đ', "d" },
                { 'Š', "s" },
                { 'Ŧ', "t" },
                { 'Ž', "z" },
                { 'Œ', "oe" },
            };

            _specialCharFilter = new SpecialCharacterFilter(charMap);
        }

        #region Functions

        /// <summary>
        /// Collects the filter's output into a string; a null argument throws at s.Length.
        /// </summary>
        public override string Normalize(string s)
        {
            StringBuilder sb = new StringBuilder(2 * s.Length);
            foreach (char c in _specialCharFilter.ApplyTo(s))
            {
                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Works like the Colombian version, but calls CheckStreetReplace_NoMulti: characters are
        /// buffered and counted until a space, hyphen or digit ends the word. A space or hyphen is
        /// dropped while the buffer is empty.
        /// </summary>
        public override string NormalizeStreetName(string street)
        {
            #region StreetName

            StringBuilder sb = new StringBuilder(2 * street.Length);

            // In this method only characters "a-z" and numbers are accepted
            // as first things in original words
            int hiddenChars = 0;
            foreach (char c in _specialCharFilter.ApplyTo(street))
            {
                if (c != ' ' && c != '-' && !IsNumber(c))
                {
                    hiddenChars++;
                    sb.Append(c);
                    continue;
                }

                CheckStreetReplace_NoMulti(sb, hiddenChars, _OriginalWords, _Abbreviations, _TitleWord);

                hiddenChars = 0;
                if (sb.Length > 0 || IsNumber(c))
                    sb.Append(c);

            }

            // Handles the last word, which no boundary character follows.
            CheckStreetReplace_NoMulti(sb, hiddenChars, _OriginalWords, _Abbreviations, _TitleWord);

            return sb.ToString();

            #endregion
        }

        /// <summary>
        /// Matches each run of non-digits, so Replace with "" keeps only the digits.
        /// </summary>
        static Regex NO_NUMBER = new Regex("[^0-9]+", RegexOptions.Compiled | RegexOptions.CultureInvariant);
        
        #endregion

        #region Country Properties

        public override string CountryCode
        {
            get { return "DK"; }
        }

        public override bool HouseNumberBeforeStreetName
        {
            get { return false; }
        }

        /// <summary>
        /// returns a string containing the houseNumber and the houseLetter
        /// format is:
        ///  123
        ///  123A
        /// </summary>
        public override string GetFormattedHouse(int houseNumber, char houseLetter)
        {
            // (12, 'b') gives "12B" when IsLetter accepts the letter; otherwise only the number is
            // returned, as "12".
            return (IsLetter(houseLetter)) ? houseNumber.ToString() + (houseLetter.ToString()).ToUpper(CultureInfo.InvariantCulture) : houseNumber.ToString();
        }

        /// <summary>
        /// returns the number and the letter of a houseNumberText
        /// pattern: ugly and different because of multi countries!
        /// DK: "99_A_0"
        /// </summary>
        public override void ParseHouseNumber(string house, out int houseNumber, out char houseLetter)
        {
            // Stay -1 and (char)0 when the text contains no digit.
            houseNumber = -1;
            houseLetter = (char)0;

            for (int i = house.Length - 1; i >= 0; i--)
            { //reading numbers from the end, so "3B" will find the b first

                if (IsNumber(house[i]))
                {
                    int numberBegin = i;
                    for (int ib = i - 1; ib >= 0; ib--)
                        if (IsNumber(house[ib]))
                            numberBegin = ib;
                        else
                            break;

                    houseNumber = -1;
                    int.TryParse(house.Substring(numberBegin, i - numberBegin + 1), out houseNumber);

                    // Unlike the Colombian version, this takes the first letter anywhere after the
                    // number, not only the next character: "7 B" yields 'B'.
                    while (i + 1 < house.Length)
                    {
                        i++;
                        if (IsLetter(house[i]))
                        {
                            houseLetter = house[i];
                            break;
                        }
                    }

                    // remove numbers from housenumber text
                    house = house.Remove(numberBegin);

                    // ranges in denmark exist! like 5-7 and 5-11
                    if (house != "" && house.Contains("-"))
                    {
                        // Example "5-11": the first pass parsed 11 and left "5-"; cutting at the
                        // last '-' leaves "5", which is parsed and combined with 11 through
                        // MiddleHouseNumber. Any letter is cleared for a range. If no digit
                        // precedes the hyphen, houseNumber is not changed.
                        house = house.Remove(house.LastIndexOf('-'));
                        for (i = house.Length - 1; i >= 0; i--)
                        {
                            if (IsNumber(house[i]))
                            {
                                numberBegin = i;
                                while (numberBegin - 1 >= 0 && IsNumber(house[numberBegin - 1]))
                                    numberBegin--;

                                int numberEnd = -1;
                                int.TryParse(house.Substring(numberBegin, i - numberBegin + 1), out numberEnd);
                                if (numberEnd > -1)
                                    houseNumber = MiddleHouseNumber(houseNumber, numberEnd);

                                houseLetter = (char)0;
                                house = house.Remove(numberBegin);
                                break;
                            }
                        }
                    }

                    break;

                } //IsNumber

            }//for
        }//ParseHouseNumber

        #endregion

        #region CityMainWords

        /// <summary>
        /// Cuts the first bracketed group (when "(" comes before ")") and everything from the first
        /// '/', normalizes via the inherited NormalizeCityName, and splits on spaces and hyphens.
        /// Every part is kept, and null gives an empty array.
        /// </summary>
        public override string[] GetCityMainWords(string cityName)
        {
            if (cityName != null)
            {
                int index, length;
                if (cityName.Contains("(") && cityName.Contains(")"))
                {
                    index = cityName.IndexOf("(");
                    length = cityName.IndexOf(")");

                    if (index < length)
                    {
                        cityName = cityName.Remove(index, length - index + 1);
                    }
                }

                // "Kobenhavn K/Copenhagen" becomes "Kobenhavn K" before normalization.
                if (cityName.Contains("/"))
                    cityName = cityName.Remove(cityName.IndexOf("/"));

                cityName = NormalizeCityName(cityName);

                string[] cityNameParts = cityName.Split(' ', '-');

                System.Collections.Generic.List<string> searchWords = new System.Collections.Generic.List<string>();

                for (int j = 0; j < cityNameParts.Length; j++)
                {
                    searchWords.Add(cityNameParts[j]);
                }

                return searchWords.ToArray();
            }

            return new string[] { };
        }

        #endregion

        #region PostCode

        /// <summary>
        /// The first two postcode digits match exactly.
        /// </summary>
        public override int GetNonFuzzyLength()
        {
            return 2;
        }

        /// <summary>
        /// True only for exactly four characters that are all digits: "2100" passes, while "21-0"
        /// fails after stripping.
        /// </summary>
        public override bool HasPostcodeFormat(string postcode)
        {
            if (string.IsNullOrEmpty(postcode) || postcode.Length != 4)
                return false;

            postcode = NO_NUMBER.Replace(postcode, "");
            if (postcode.Length != 4)
                return false;

            return true;
        }

        /// <summary>
        /// Keeps the digits and accepts exactly four: "DK-2100" becomes "2100", while "21000" or
        /// "210" give an empty string.
        /// </summary>
        public override string NormalizePostcode(string postCode)
        {
            if (string.IsNullOrEmpty(postCode))
                return string.Empty;

            // remove everything that's not a number
            postCode = NO_NUMBER.Replace(postCode, "");

            if (postCode.Length != 4)
                postCode = "";

            return postCode;
        }

        #endregion

        #region Streetname

        /// <summary>
        /// Cuts the first bracketed group, lowercases the text, then removes at most one "c/o"
        /// segment and at most one floor segment before NormalizeStreetName; a null street throws
        /// at the first Contains call.
        /// </summary>
        public override string NormalizeInputStreetName(string street)
        {

            int index, length;
            if (street.Contains("(") && street.Contains(")"))
            {
                index = street.IndexOf("(");
                length = street.IndexOf(")");

                if (length > index)
                {
                    street = street.Remove(index, length - index + 1);
                }
            }

            street = street.ToLower();

            index = street.IndexOf("c/o");
            // The first "c/o" counts only when it starts the text or follows ',', ';' or a space,
            // and is followed by a space or the end.
            if (index > -1 && (index == 0 || street[index - 1].Equals(',') || street[index - 1].Equals(';') || street[index - 1].Equals(' ')) && (street.Length == index + 3 || (street.Length > index + 3 && street[index + 3].Equals(' '))))
            {
                string tmp_string = string.Empty;

                if (index + 3 < street.Length)
                    tmp_string = street.Substring(index + 3);

                int index_end = tmp_string.IndexOf(',');
                if (index_end < 0)
                    index_end = tmp_string.IndexOf(';');

                // Stepping back one character also drops the separator in front of "c/o".
                if (index > 0)
                    index--;

                // Removes "c/o" up to the next ',' (or ';' if no comma follows) and keeps the
                // rest: "vestergade 5, c/o firma, 3" becomes "vestergade 5, 3". Without such a
                // separator, everything from "c/o" on is cut.
                if (index_end > -1 && index_end + 1 < tmp_string.Length)
                    street = street.Substring(0, index) + tmp_string.Substring(index_end + 1);
                else
                    street = street.Substring(0, index);
            }

            // Only the first keyword found is tried, in the order "floors", "etage", "sal": if
            // "floors" occurs but fails the boundary test, the other two are not checked.
            index = street.IndexOf("floors");
            length = 6;
            if (index < 0)
            {
                index = street.IndexOf("etage");
                length = 5;
            }
            if (index < 0)
            {
                index = street.IndexOf("sal");
                length = 3;
            }

            // Same cut as for "c/o", but it removes the keyword and the text after it, not the
            // floor number in front: "vestergade 5, 2 sal" becomes "vestergade 5, 2".
            if (index > -1 && (index == 0 || street[index - 1].Equals(',') || street[index - 1].Equals(';') || street[index - 1].Equals(' ')) && (street.Length == index + length || (street.Length > index + length && street[index + length].Equals(' '))))
            {
                string tmp_string = string.Empty;

                if (index + length < street.Length)
                    tmp_string = street.Substring(index + length);

                int index_end = tmp_string.IndexOf(',');
                if (index_end < 0)
                    index_end = tmp_string.IndexOf(';');

                if (index > 0)
                    index--;

                if (index_end > -1 && index_end + 1 < tmp_string.Length)
                    street = street.Substring(0, index) + tmp_string.Substring(index_end + 1);
                else
                    street = street.Substring(0, index);
            }

            return NormalizeStreetName(street);
        }

        /// <summary>
        /// Case-sensitive substring checks against lower-case phrases.
        /// </summary>
        public override bool IsPostbox(string streetName)
        {
            return streetName.Contains("postkasse") || streetName.Contains("postboks") || streetName.Contains("p o b");
        }

        #endregion
    }

    #endregion
}
