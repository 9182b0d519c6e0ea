/*
 * Adapts a generic country plugin to Turkish addresses: it cuts city names down to match words,
 * checks and normalizes five-digit postcodes, folds Turkish letters to ASCII, normalizes street
 * names word by word, spots post boxes, joins district and city, and parses house numbers with
 * letter suffixes and ranges. The static constructor builds the word lookups and the character
 * filter once, before any member runs. After that, every method reads this static data and keeps
 * no state between calls. Street normalization hands each finished word, together with the word
 * tables, to a base-class check.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SymeLor.GeoMarketing.Backend.Geocoder;
using System.Data.SqlClient;


namespace SymeLor.GeoMarketing.Geocoder.Countries
{
    public class TurkeyCountryPlugin : GenericCountryPlugin
    {
        /// <summary>
        /// Shared by Normalize and NormalizeStreetName; built in the static constructor from the
        /// character map set up there.
        /// </summary>
        private static SpecialCharacterFilter _specialCharFilter;
        /// <summary>
        /// Filled from _StopWordsList. Dictionary.Add throws on a repeated key, so a duplicate
        /// entry in either list makes type initialization fail.
        /// </summary>
        private static Dictionary<string, bool> _StopWords = null;
        private static Dictionary<string, bool> _UnspecificWords = null;
        private static string[] _StopWordsList =
        {   
        };
        private static string[] _UnspecificWordsList =
        {
            "kucuk",
            "buyuk",
            "asagi",
        };
        /// <summary>
        /// Passed with _Abbreviations and _TitleWord to CheckStreetReplace_NoMulti. The per-line
        /// grouping matches _Abbreviations, so entry i of one lines up with entry i of the other;
        /// keep both in step when editing.
        /// </summary>
        private static string[] _OriginalWords =
        {
             "sokak", "sokaklar", "sokaklarin", "sok", "sokagi",
			 "cadde","caddesi","cad",
             "bulvar","bulvari",
             "albay","bati", "binbasi",
             "cikmaz",
             "docent","dogu","doktor","gazi","gecit","general","guney","guneybati","guneydogu",
             "hanim","kopru","kuzey","kuzeybati","kuzeydogu","maresal","mimar","mudur","muhendis",
             "numara",
             "profesor",
			 "sehit","sitesi","sokak","tegmen",
             "universite",
             "viyaduk",
             "yarbay","yokus","yuzbasi",
             "mahallesi","mahalle","mah","no"
        };
        private static string[] _Abbreviations =
        {
             "sk", "sk", "sk", "sk", "sk",
             "cd", "cd", "cd",
             "blv", "blv",
             "alb", "b", "bnb",
             "cik",
             "doc", "d", "dr", "gz", "gct", "gen", "g", "gb", "gd",
             "hn", "kop", "k", "kb", "kd", "mar", "mim", "mud", "muh",
             "",
             "prof",
             "sht", "sit", "sok", "tgm",
             "univ",
             "viy",
             "yrb","yk", "yzb",
             "","","",""
        };
        private static bool[] _TitleWord =
        {
            true, true, true, true, true, true, true, true, true,
            true, true, true, true, true, true, true, true,
            true, true, true, true, true, true, true, true, true, true,
            true,
            true,
            true, true, true, true, true, true, true, true, true, true, true, true, true,
            true,
            true, 
            true, true, true,
        };
        /// <summary>
        /// Matches runs of anything but ASCII digits, so replacing matches with "" keeps only 0-9.
        /// </summary>
        private static Regex NO_NUMBER = new Regex("[^0-9]+", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        static TurkeyCountryPlugin()
        {

            _StopWords = new Dictionary<string, bool>();
            for (int i = 0; i < _StopWordsList.Length; i++)
            {
                _StopWords.Add(_StopWordsList[i], true);
            }
            _UnspecificWords = new Dictionary<string, bool>();
            for (int i = 0; i < _UnspecificWordsList.Length; i++)
            {
                _UnspecificWords.Add(_UnspecificWordsList[i], true);
            }
            Dictionary<char, string> filters = new Dictionary<char, string>();
            // The apostrophe is dropped, and the dotted, dotless and capital forms of i all fold
            // to plain "i".
            filters['\''] = "";
            filters['â'] = "a";
            filters['Ç'] = "c";
            filters['ç'] = "c";
            filters['Ğ'] = "g";
            filters['ğ'] = "g";
            filters['İ'] = "i";
            filters['i'] = "i";
            filters['I'] = "i";
            filters['ı'] = "i";
            filters['î'] = "i";
            filters['Ö'] = "o";
            filters['ö'] = "o";
            filters['Ş'] = "s";
            filters['ş'] = "s";
            filters['Ü'] = "u";
            filters['ü'] = "u";  
            _specialCharFilter = new SpecialCharacterFilter(filters);
        }

        public override string[] GetCityMainWords(string cityName)
        {            
            if (cityName != null)
            {
                //remove districts
                if (cityName.Contains("(") && cityName.Contains(")"))
                {
                    int start = cityName.IndexOf("(");
                    int end = cityName.IndexOf(")");
                    if (start < end)
                        cityName = cityName.Remove(start, end - start + 1);
                }

                if (cityName.Contains("/"))
                {
                    cityName = cityName.Remove(cityName.IndexOf("/"));
                }

                cityName = NormalizeCityName(cityName);
                string[] words = cityName.Split(new char[] { ' ', '-' });
                List<string> _result = new List<string>();
                for (int i = 0; i < words.Length; i++)
                {
                    // A stop word ends the scan and keeps only the words before it; unspecific
                    // words are skipped but scanning goes on.
                    if (_StopWords.ContainsKey(words[i]))
                        break;
                    if (_UnspecificWords.ContainsKey(words[i]))
                        continue;
                    if (words[i].Length > 0 && IsNumber(words[i][0]))
                        continue;
                    // This also drops the empty strings that Split produces for a trailing or
                    // doubled separator.
                    if (words[i].Length < 2)
                        continue;
                    _result.Add(words[i]);
                }
                return _result.ToArray();
            }
            else
            {
                // A null name gives an empty array rather than throwing.
                return new string[0];
            }
        }

        public override int GetNonFuzzyLength()
        {
            return 2;
        }

        public override bool HasPostcodeFormat(string postcode)
        {
            //The Turkey zip code system, known as the posta kodu, contains 5 digits.
            if (string.IsNullOrEmpty(postcode) || postcode.Length != 5)
                return false;
            // The length was already checked to be 5, so this passes only when all five characters
            // are digits: "06100" is true, while "0610A" shrinks to "0610" and is false.
            postcode = NO_NUMBER.Replace(postcode, "");
            if (postcode.Length != 5)
                return false;
            return true;
        }

        public override string NormalizePostcode(string postcode)
        {
            if (string.IsNullOrEmpty(postcode))
                return string.Empty;
            // Digits are kept and four are left-padded. For example, "TR-06100" gives "06100",
            // "6100" gives "06100", and "123" gives the empty string.
            postcode = NO_NUMBER.Replace(postcode, "");
            if (postcode.Length != 5)
            {
                if (postcode.Length == 4)
                    postcode = postcode.PadLeft(5, '0');
                else
                    return string.Empty;
            }
            return postcode;
        }

        public override string Normalize(string s)
        {
            // A null s throws here.
            StringBuilder sb = new StringBuilder(2 * s.Length);
            foreach (var c in _specialCharFilter.ApplyTo(s))
            {
                sb.Append(c);
            }
            return sb.ToString();
        }

        public override string NormalizeStreetName(string street)
        {
            StringBuilder sb = new StringBuilder(2 * street.Length);

            // Counts the characters of the word currently being built in sb; it is reset at each
            // space, hyphen or digit.
            int next_number_in_street = 0;

            foreach (char c in _specialCharFilter.ApplyTo(street))
            {
                if (c != ' ' && c != '-' && !IsNumber(c))
                {
                    next_number_in_street++;
                    sb.Append(c);
                    continue;
                }

                // A space, hyphen or digit ends the current word. The check gets the buffer and
                // the word's length so it can work on the tail just added.
                CheckStreetReplace_NoMulti(sb, next_number_in_street, _OriginalWords, _Abbreviations, _TitleWord);
                next_number_in_street = 0;

                // Spaces and hyphens are dropped while nothing has been written yet, which trims
                // leading separators; digits are always appended.
                if (sb.Length <= 0 && !IsNumber(c))
                    continue;
                sb.Append(c);
            }
            // The last word has no separator after it, so it is checked here.
            CheckStreetReplace_NoMulti(sb, next_number_in_street, _OriginalWords, _Abbreviations, _TitleWord);

            return sb.ToString();
        }

        public override string NormalizeInputStreetName(string street)
        {
            if (street.Contains("(") && street.Contains(")"))
            {
                int start = street.IndexOf("(");
                int end = street.IndexOf(")");
                if (end > start)
                    street = street.Remove(start, end - start + 1);
            }
            street = NormalizeStreetName(street);
            return street;
        }

        public override bool IsPostbox(string streetName)
        {
           /*
            posta kutusu : "posta kutusu", "pk No", "pk numarasi"
            */
            if (string.IsNullOrEmpty(streetName))
                return false;
            // The prefix needs a digit right after "pk ", so "pk 12" matches and "pk box" does
            // not. All the literals are lowercase and the comparisons keep case, so "PK 12" does
            // not match.
            if (streetName.Length > 3 && streetName.StartsWith("pk ") && IsNumber(streetName[3]))
                return true;
            return
                streetName.Contains("po box")
                || streetName.Contains("p o box")
                || streetName.Contains("post-office box")
                || streetName.Contains("posta kutusu")
                || streetName.Contains("posta abone kutusu");
        }

        public override string CountryCode
        {
            get { return "TR"; }
        }

        public override bool HouseNumberBeforeStreetName
        {
            get { return false; }
        }

        public override string FormatCity(string cityName, string districtName)
        {
            // District comes first. For example, ("Ankara", "Cankaya") gives "Cankaya, Ankara"; if
            // one part is missing, the other is returned alone with no comma.
            StringBuilder builder = new StringBuilder();
            if (!string.IsNullOrEmpty(districtName))
                builder.Append(districtName);

            if (!string.IsNullOrEmpty(cityName))
            {
                if (builder.Length > 0)
                    builder.Append(", ");
                builder.Append(cityName);
            }
            return builder.ToString();
        }

        public override void ParseHouseNumber(string house, out int houseNumber, out char houseLetter)
        {
            // These values remain when no digit is found: -1 and the null character.
            houseNumber = -1;
            houseLetter = (char)0;
            house = house.Replace("/", " ");
            //72-A
            int idash = house.IndexOf('-');
            // Joins a number and its letter across a hyphen. For example, "72-A" becomes "72A". A
            // hyphen between two numbers, as in "10-14", is kept so the range step below can see
            // it.
            if (idash > -1 && idash > 0 && idash + 1 < house.Length && IsNumber(house[idash - 1]) && IsLetter(house[idash + 1]))
                house = house.Remove(idash, 1);
            // Scans from the end for the last run of digits. For "72A", the run "72" gives 72, and
            // the forward scan then picks 'A' as the letter.
            for (int i = house.Length - 1; i >= 0; i--)
            {
                if (IsNumber(house[i]))
                {
                    int n = i;
                    while (n - 1 >= 0)
                    {
                        if (!IsNumber(house[n - 1]))
                            break;
                        n--;
                    }
                    houseNumber = -1;
                    // If the run is too long for int, TryParse fails and writes 0.
                    int.TryParse(house.Substring(n, i - n + 1), out houseNumber);
                    while (i + 1 < house.Length)
                    {
                        i++;
                        if (IsLetter(house[i]))
                        {
                            houseLetter = house[i];
                            break;
                        }
                    }
                    house = house.Remove(n);
                    if (string.IsNullOrEmpty(house) || !house.Contains("-"))
                        break;
                    // A range case. For "10-14", the last run gives 14 and the text left is "10-".
                    // Cutting at the last hyphen leaves "10", and the result is
                    // MiddleHouseNumber(14, 10), with the later number passed first.
                    house = house.Remove(house.LastIndexOf('-'));
                    for (i = house.Length - 1; i >= 0; i--)
                    {
                        if (IsNumber(house[i]))
                        {
                            n = i;
                            while (n - 1 >= 0 && IsNumber(house[n - 1]))
                                n--;
                            int houseNumber2 = -1;
                            int.TryParse(house.Substring(n, i - n + 1), out houseNumber2);
                            if (houseNumber2 > -1)
                                houseNumber = MiddleHouseNumber(houseNumber, houseNumber2);
                            // A range result carries no letter, so any letter found after the last
                            // number is cleared.
                            houseLetter = (char)0;
                            house = house.Remove(n);
                            break;
                        }
                    }
                    break;
                }
            }
        }
    }
}
