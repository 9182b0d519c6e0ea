using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

using SymeLor.GeoMarketing.Backend.Geocoder;

namespace SymeLor.GeoMarketing.Geocoder.Countries
{
    /// <summary>
    /// Oman rules for the geocoder: a filter that only drops apostrophes, Arabic letters treated as
    /// lowercase, three-digit postcodes and the house number written before the street.
    /// </summary>
    public class OmanCountryPlugin : GenericCountryPlugin
    {
        public override string Normalize(string s)
        {
            // Capacity is twice the input so that filter output longer than the input rarely
            // forces a regrow.
            StringBuilder ret = new StringBuilder(2 * s.Length);

            foreach (Char c in _specialCharFilter.ApplyTo(s))
            {
                ret.Append(c);
            }

            return ret.ToString();
        }

        public override string[] GetCityMainWords(string cityName)
        {
            if (cityName == null)
            {
                return new string[0];
            }

            cityName = NormalizeCityName(cityName);

            // Splitting on both space and hyphen makes each part of a hyphenated name count as its
            // own word.
            string[] split = cityName.Split(new char[] { ' ', '-' });
            List<string> list = new List<string>();

            for (int i = 0; i < split.Length; i++)
            {
                // A stop word ends the scan, so no word after it is kept; with the empty stop list
                // this never fires here.
                if (_StopWords.ContainsKey(split[i]))
                {
                    break;
                }
                else if (!_UnspecificWords.ContainsKey(split[i]))
                {
                    list.Add(split[i]);
                }
            }

            return list.ToArray();
        }

        public override int GetNonFuzzyLength()
        {
            // One leading character has to match exactly before fuzzy matching is used.
            return 1;
        }

        public override string GetShortPostcode(string postcode)
        {
            if (String.IsNullOrEmpty(postcode))
            {
                return String.Empty;
            }

            // All non-digits are dropped first, so "P.C. 112" gives "1" as the short form.
            postcode = NO_NUMBER.Replace(postcode, "");

            if (postcode.Length < 1)
            {
                return String.Empty;
            }

            return postcode.Substring(0, 1);
        }

        public override bool HasPostcodeFormat(string postcode)
        {
            // The raw length is checked before stripping, so " 112" or "112a" fails even though it
            // holds three digits.
            if (String.IsNullOrEmpty(postcode) || postcode.Length != 3)
            {
                return false;
            }

            postcode = NO_NUMBER.Replace(postcode, "");
            if (postcode.Length != 3)
            {
                return false;
            }

            return true;
        }

        public override string NormalizePostcode(string postcode)
        {
            if (String.IsNullOrEmpty(postcode))
            {
                return String.Empty;
            }

            postcode = NO_NUMBER.Replace(postcode, "");

            // A single digit is padded with two dots, giving "1.." as a district-level postcode
            // pattern.
            if (postcode.Length == 1)
            {
                return postcode + "..";
            }
            else if (postcode.Length == 3)
            {
                return postcode;
            }
            else
            {
                // Any length other than 1 or 3 digits counts as unusable and returns empty.
                return String.Empty;
            }
        }

        /// <summary>
        /// Arabic letters are accepted as well as Latin, so an Arabic house letter after a number
        /// is picked up by ParseHouseNumber.
        /// </summary>
        public override bool IsLetter(char c)
        {
            /* saudiarab/oman - alphabet on the street, most probable all the attributes
            * arabic is 0600 - 06FF, 0750 - 077F
            * ARABIC_PRESENTATION_A is FB50 - FDFF
            * ARABIC_PRESENTATION_B is FE70 - FEFF
            */
            if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z')
                || (c >= 0x0600 && c <= 0x06FF) || (c >= 0x0750 && c <= 0x077F)
                    || (c >= 0xfb50 && c <= 0xfdff) || (c >= 0xfe70 && c <= 0xfeff))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Arabic has no case, so every Arabic character counts as lowercase; only Latin capitals
        /// return false.
        /// </summary>
        public override bool IsLowerLetter(char c)
        {
            /* saudiarab/oman - alphabet on the street, most probable all the attributes
                * arabic is 0600 - 06FF, 0750 - 077F
                * ARABIC_PRESENTATION_A is FB50 - FDFF
                * ARABIC_PRESENTATION_B is FE70 - FEFF
                */
            if ((c >= 'a' && c <= 'z')
                || (c >= 0x0600 && c <= 0x06FF) || (c >= 0x0750 && c <= 0x077F)
                    || (c >= 0xfb50 && c <= 0xfdff) || (c >= 0xfe70 && c <= 0xfeff))
            {
                return true;
            }
            return false;
        }

        public override bool UsesCountrySpecificAlphabet(string str)
        {
            // True as soon as a single character falls in one of the Arabic blocks.
            foreach (char c in str)
            {
                if ((c >= 0x0600 && c <= 0x06FF) || (c >= 0x0750 && c <= 0x077F)
                    || (c >= 0xfb50 && c <= 0xfdff) || (c >= 0xfe70 && c <= 0xfeff))
                {
                    return true;
                }
            }

            return false;
        }

        public override string NormalizeStreetName(string street)
        {
            // street must not be null; its Length is read before any check.
            StringBuilder retStreet = new StringBuilder(2 * street.Length);
            int checkLength = 0; // all characters, that need to be replaced

            // Letters pile up in retStreet while checkLength counts the letters of the current
            // word; a space, hyphen or digit ends the word and CheckStreetReplace_NoMulti is run
            // on it.
            foreach (Char c in _specialCharFilter.ApplyTo(street))
            {
                switch (c)
                {
                    case ' ':
                    case '-':
                        // There are many street-names and attribute-values without any characters, for example 40399 or kö or platz.
                        // So we cannot deny the points here, because k.ö. (for Königsstrasse) is a vallid spelling.
                        // Otherwise we would loose valid matches here in the geocoder.
                        break;
                    default:
                        if (!IsNumber(c))
                        {
                            checkLength++;
                            retStreet.Append(c);
                            // continue skips the word-end handling below, so this letter is added
                            // only once.
                            continue;
                        }
                        // else: its a number -> run CheckStreetReplace directly (as above)
                        break;
                }

                CheckStreetReplace_NoMulti(retStreet, checkLength, _OriginalWords, _Abbreviations, _TitleWord);
                checkLength = 0;

                // A separator is not written while the output is still empty, so leading spaces
                // and hyphens are removed; digits are always kept.
                if (retStreet.Length > 0 || IsNumber(c))
                {
                    retStreet.Append(c);
                }
            }

            // The last word has no separator after it, so the replacement is run on it here as
            // well.
            CheckStreetReplace_NoMulti(retStreet, checkLength, _OriginalWords, _Abbreviations, _TitleWord);

            return retStreet.ToString();
        }

        public override string NormalizeInputStreetName(string street)
        {
            street = NormalizeStreetName(street);

            // The search is case sensitive, so this relies on NormalizeStreetName giving lowercase
            // text; only the first match is removed and only at a word start.
            int index = street.IndexOf("house ");
            if (index > -1)
            {
                if (index == 0 || street[index - 1].Equals(' '))
                {
                    // When the keyword ends the string nothing follows it, so the text is cut at
                    // the keyword.
                    if (index + 6 < street.Length)
                    {
                        street = street.Substring(0, index) + street.Substring(index + 6);
                    }
                    else
                    {
                        street = street.Substring(0, index);
                    }
                }
            }

            index = street.IndexOf("building ");
            if (index > -1)
            {
                if (index == 0 || street[index - 1].Equals(' '))
                {
                    if (index + 9 < street.Length)
                    {
                        street = street.Substring(0, index) + street.Substring(index + 9);
                    }
                    else
                    {
                        street = street.Substring(0, index);
                    }
                }
            }

            // "number " is only looked for when "no " is absent, so at most one of the two is
            // removed.
            index = street.IndexOf("no ");
            if (index > -1)
            {
                if (index == 0 || street[index - 1].Equals(' '))
                {
                    if (index + 3 < street.Length)
                    {
                        street = street.Substring(0, index) + street.Substring(index + 3);
                    }
                    else
                    {
                        street = street.Substring(0, index);
                    }
                }
            }
            else
            {
                index = street.IndexOf("number ");
                if (index > -1)
                {
                    if (index == 0 || street[index - 1].Equals(' '))
                    {
                        if (index + 7 < street.Length)
                        {
                            street = street.Substring(0, index) + street.Substring(index + 7);
                        }
                        else
                        {
                            street = street.Substring(0, index);
                        }
                    }
                }
            }

            return street.Trim();
        }

        public override string FormatCity(string postcode, string cityName, string districtName)
        {
            StringBuilder ret = new StringBuilder();

            if (!String.IsNullOrEmpty(postcode))
            {
                ret.Append(postcode);
            }

            // Example: postcode "112", city "muscat", district "ruwi" gives "112 ruwi, muscat".
            string formattedCity = FormatCity(cityName, districtName);

            if (!String.IsNullOrEmpty(formattedCity))
            {
                if (ret.Length > 0)
                {
                    ret.Append(" ");
                }

                ret.Append(formattedCity);
            }

            return ret.ToString();
        }

        public override string FormatCity(string city, string district)
        {
            StringBuilder ret = new StringBuilder();

            // The district comes before the city and a comma separates them; either part may be
            // missing with no stray comma.
            if (!String.IsNullOrEmpty(district))
            {
                ret.Append(district);
            }

            if (!String.IsNullOrEmpty(city))
            {
                if (ret.Length > 0)
                {
                    ret.Append(", ");
                }

                ret.Append(city);
            }

            return ret.ToString();
        }

        //Object to store stopwords
        private static Dictionary<string, bool> _StopWords = null;

        private static Dictionary<string, bool> _UnspecificWords = null;

        // you may use this instead of a file
        private static string[] _StopWordsList = new string[0];

        /// <summary>
        /// These entries must be unique, because Dictionary.Add in the static constructor throws on
        /// a duplicate and the type would then fail to load.
        /// </summary>
        private static string[] _UnspecificWordsList = new string[] { "al", "municipality", "بلدية", "of", "north", "عوقد", "south", "الجنوبية" };

        // The following table together with the _TitleWord table below is used to replace words in street names
        // Keep in mind, that this filter will be applied to additional house information as well!
        //
        //The first table has the street/house long forms
        static string[] _OriginalWords = new string[] { "road", "street" };

        //The second table has the short forms of the above words.
        static string[] _Abbreviations = new string[] { "rd", "st" };

        /// <summary>
        /// These three arrays are matched by index, so an entry added to one must be added to the
        /// other two at the same position.
        /// </summary>
        static bool[] _TitleWord = new bool[] { true, true };

        /// <summary>
        /// Matches every run of non-digits, so Replace with "" leaves only the digits.
        /// </summary>
        private static Regex NO_NUMBER = new Regex("[^0-9]+", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        private static ArabianSpecialCharacterFilter _specialCharFilter;

        static OmanCountryPlugin()
        {
            // Create stop word lookup table
            _StopWords = new Dictionary<string, bool>();
            for (int i = 0; i < _StopWordsList.Length; i++)
            {
                _StopWords.Add(_StopWordsList[i], true);
            }

            // Create stop word lookup table
            _UnspecificWords = new Dictionary<string, bool>();
            for (int i = 0; i < _UnspecificWordsList.Length; i++)
            {
                _UnspecificWords.Add(_UnspecificWordsList[i], true);
            }

            Dictionary<char, string> specialChars = new Dictionary<char, string>();
            // Only the apostrophe is mapped, to an empty string, so it is removed from the text.
            specialChars.Add('\'', "");

            _specialCharFilter = new ArabianSpecialCharacterFilter(specialChars);
        }

        public override string CountryCode
        {
            get
            {
                return "OM";
            }
        }

        public override string[] GetLanguageOrder()
        {
            return new string[] { "ENG", "ARA" };
        }

        public override bool IsPostbox(string streetName)
        {
            // Matching is case sensitive and looks for substrings, so the input is expected to be
            // normalised already; streetName must not be null.
            return (streetName.Contains("post-office box") || streetName.Contains("po box") || streetName.Contains("p o box") || streetName.Contains("علبة البريد")
                || streetName.Contains("صندوق البريد"));
        }

        // Returns true or false depending on whether the house is before
        // the streetname in this particular country.
        public override bool HouseNumberBeforeStreetName
        {
            get
            {
                return true;
            }
        }

        // This function is used to parse the housenumber
        public override void ParseHouseNumber(string house, out int houseNumber, out char houseLetter)
        {
            // Set the defaults
            houseNumber = -1;
            houseLetter = '\0';

            // Search for numbers from the end
            for (int i = house.Length - 1; i >= 0; --i)
            {
                // The search runs from the end, so only the last number in the text is taken.
                if (IsNumber(house[i]))
                {
                    // Number detected. Do a second search for the beginning of the number
                    int begIndex = i;
                    while (begIndex - 1 >= 0)
                    {
                        if (!IsNumber(house[begIndex - 1]))
                        {
                            break;
                        }
                        begIndex--;
                    }

                    // Set the number.
                    houseNumber = -1;
                    // If parsing fails, for example on overflow, houseNumber is left at 0 rather
                    // than -1.
                    Int32.TryParse(house.Substring(begIndex, i - begIndex + 1), out houseNumber);

                    // Search for the Alpha characters
                    i++;
                    // The first letter anywhere after the number becomes the house letter, even
                    // one past spaces or other characters.
                    while (i < house.Length)
                    {
                        if (IsLetter(house[i]))
                        {
                            houseLetter = house[i];
                            break;
                        }
                        i++;
                    }

                    // Remove the character sequence that contains the numbers out of the original string
                    house = house.Remove(begIndex);

                    // House may look something like '56-78'.
                    // We just use the end numbers here. Then we average the numbers
                    if (house != "" && house.Contains("-"))
                    {
                        // Everything from the last hyphen onward is removed, so the number just
                        // before it is the start of the range.
                        house = house.Remove(house.LastIndexOf('-'));

                        for (i = house.Length - 1; i >= 0; --i)
                        {
                            if (IsNumber(house[i]))
                            {
                                // Number detected. Do a second search for the beginning of the number
                                int beginn = i;
                                while (beginn - 1 >= 0)
                                {
                                    if (!IsNumber(house[beginn - 1]))
                                    {
                                        break;
                                    }
                                    beginn--;
                                }

                                int secondHouseNum = -1;
                                // Set the temporary number.
                                Int32.TryParse(house.Substring(beginn, i - beginn + 1), out secondHouseNum);
                                // Example: "56-78" gives 78, then 56, and the two are combined by
                                // MiddleHouseNumber.
                                if (secondHouseNum > -1)
                                {
                                    houseNumber = MiddleHouseNumber(houseNumber, secondHouseNum);
                                }

                                // A range has no single house letter, so any letter found earlier
                                // is dropped.
                                houseLetter = '\0';

                                // Remove the character sequence that contains the numbers out of the original string
                                house = house.Remove(beginn);

                                break;
                            }
                        }
                    }

                    break;
                }
            }
        }
    }
}
