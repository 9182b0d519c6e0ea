using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using SymeLor.GeoMarketing.Backend.Geocoder;

namespace SymeLor.GeoMarketing.Geocoder.Countries {
    /// <summary>
    /// Country plugin for Vietnam. The static tables below are shared by all instances and are
    /// built once in the static constructor.
    /// </summary>
    public class VietnamCountryPlugin : GenericCountryPlugin {
        private static SpecialCharacterFilter _specialCharFilter;
        private static Dictionary<string, bool> _StopWords = null;
        private static Dictionary<string, bool> _UnspecificWords = null;
        /// <summary>
        /// This list is empty, so GetCityMainWords never stops early. Any word added here cuts off
        /// that word and everything after it in a city name.
        /// </summary>
        private static string[] _StopWordsList = new string[] { };
        /// <summary>
        /// Entries must be unique and lowercase. The static constructor adds them with
        /// Dictionary.Add, so a duplicate throws and the type fails to initialise. GetCityMainWords
        /// compares them exactly, against words that have already been normalised.
        /// </summary>
        private static string[] _UnspecificWordsList = new string[] { "xã", "phường", "thị", "trấn", "huyện", "thành", "thanh" };
        /// <summary>
        /// _OriginalWords, _Abbreviations and _TitleWord are parallel arrays. Index i pairs a full
        /// street-type word with its abbreviation and its flag, so all three must keep the same
        /// length and order.
        /// </summary>
        private static string[] _OriginalWords = new string[] { "đại lộ", "đường", "hương hộ", "quốc lộ" };
        private static string[] _Abbreviations = new string[] { "đl", "đ", "hl", "ql" };
        private static bool[] _TitleWord = new bool[] { true, true, true, true };
        /// <summary>
        /// Matches every run of non-digits. Replacing with "" leaves only the digits 0-9, e.g.
        /// "70-0000" becomes "700000".
        /// </summary>
        private static Regex NO_NUMBER = new Regex("[^0-9]+", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Builds the word lookups and the character filter used by Normalize and
        /// NormalizeStreetName.
        /// </summary>
        static VietnamCountryPlugin() {
            _StopWords = new Dictionary<string, bool>();
            for (int i = 0; i < _StopWordsList.Length; i++) {
                _StopWords.Add(_StopWordsList[i], true);
            }

            _UnspecificWords = new Dictionary<string, bool>();

            for (int i = 0; i < _UnspecificWordsList.Length; i++) {
                _UnspecificWords.Add(_UnspecificWordsList[i], true);
            }

            // Each uppercase Vietnamese letter maps to its lowercase form, and each lowercase
            // letter maps to itself. After the filter these letters are therefore all lowercase.
            // The apostrophe maps to "" so it is dropped.
            Dictionary<Char, string> karonDictionary = new Dictionary<Char, string>();
            karonDictionary['\''] = "";
            karonDictionary['á'] = "á";
            karonDictionary['à'] = "à";
            karonDictionary['ả'] = "ả";
            karonDictionary['ã'] = "ã";
            karonDictionary['ạ'] = "ạ";
            karonDictionary['ă'] = "ă";
            karonDictionary['ằ'] = "ằ";
            karonDictionary['ắ'] = "ắ";
            karonDictionary['ẳ'] = "ẳ";
            karonDictionary['ẵ'] = "ẵ";
            karonDictionary['ặ'] = "ặ";
            karonDictionary['â'] = "â";
            karonDictionary['ầ'] = "ầ";
            karonDictionary['ẩ'] = "ẩ";
            karonDictionary['ẫ'] = "ẫ";
            karonDictionary['ấ'] = "ấ";
            karonDictionary['ậ'] = "ậ";
            karonDictionary['đ'] = "đ";
            karonDictionary['é'] = "é";
            karonDictionary['è'] = "è";
            karonDictionary['ẻ'] = "ẻ";
            karonDictionary['ẽ'] = "ẽ";
            karonDictionary['ẹ'] = "ẹ";
            karonDictionary['ê'] = "ê";
            karonDictionary['ề'] = "ề";
            karonDictionary['ể'] = "ể";
            karonDictionary['ễ'] = "ễ";
            karonDictionary['ế'] = "ế";
            karonDictionary['ệ'] = "ệ";
            karonDictionary['í'] = "í";
            karonDictionary['ì'] = "ì";
            karonDictionary['ỉ'] = "ỉ";
            karonDictionary['ĩ'] = "ĩ";
            karonDictionary['ị'] = "ị";
            karonDictionary['ó'] = "ó";
            karonDictionary['ò'] = "ò";
            karonDictionary['ỏ'] = "ỏ";
            karonDictionary['õ'] = "õ";
            karonDictionary['ọ'] = "ọ";
            karonDictionary['ô'] = "ô";
            karonDictionary['ố'] = "ố";
            karonDictionary['ồ'] = "ồ";
            karonDictionary['ổ'] = "ổ";
            karonDictionary['ỗ'] = "ỗ";
            karonDictionary['ộ'] = "ộ";
            karonDictionary['ơ'] = "ơ";
            karonDictionary['ớ'] = "ớ";
            karonDictionary['ờ'] = "ờ";
            karonDictionary['ở'] = "ở";
            karonDictionary['ỡ'] = "ỡ";
            karonDictionary['ợ'] = "ợ";
            karonDictionary['ú'] = "ú";
            karonDictionary['ù'] = "ù";
            karonDictionary['ủ'] = "ủ";
            karonDictionary['ũ'] = "ũ";
            karonDictionary['ụ'] = "ụ";
            karonDictionary['ư'] = "ư";
            karonDictionary['ứ'] = "ứ";
            karonDictionary['ừ'] = "ừ";
            karonDictionary['ử'] = "ử";
            karonDictionary['ữ'] = "ữ";
            karonDictionary['ự'] = "ự";
            karonDictionary['ý'] = "ý";
            karonDictionary['ỳ'] = "ỳ";
            karonDictionary['ỷ'] = "ỷ";
            karonDictionary['ỹ'] = "ỹ";
            karonDictionary['ỵ'] = "ỵ";
            karonDictionary['Á'] = "á";
            karonDictionary['À'] = "à";
            karonDictionary['Ả'] = "ả";
            karonDictionary['Ã'] = "ã";
            karonDictionary['Ạ'] = "ạ";
            karonDictionary['Ă'] = "ă";
            karonDictionary['Ằ'] = "ằ";
            karonDictionary['Ắ'] = "ắ";
            karonDictionary['Ẳ'] = "ẳ";
            karonDictionary['Ẵ'] = "ẵ";
            karonDictionary['Ặ'] = "ặ";
            karonDictionary['Â'] = "â";
            karonDictionary['Ầ'] = "ầ";
            karonDictionary['Ẩ'] = "ẩ";
            karonDictionary['Ẫ'] = "ẫ";
            karonDictionary['Ấ'] = "ấ";
            karonDictionary['Ậ'] = "ậ";
            karonDictionary['Đ'] = "đ";
            karonDictionary['É'] = "é";
            karonDictionary['È'] = "è";
            karonDictionary['Ẻ'] = "ẻ";
            karonDictionary['Ẽ'] = "ẽ";
            karonDictionary['Ẹ'] = "ẹ";
            karonDictionary['Ê'] = "ê";
            karonDictionary['Ề'] = "ề";
            karonDictionary['Ể'] = "ể";
            karonDictionary['Ễ'] = "ễ";
            karonDictionary['Ế'] = "ế";
            karonDictionary['Ệ'] = "ệ";
            karonDictionary['Í'] = "í";
            karonDictionary['Ì'] = "ì";
            karonDictionary['Ỉ'] = "ỉ";
            karonDictionary['Ĩ'] = "ĩ";
            karonDictionary['Ị'] = "ị";
            karonDictionary['Ó'] = "ó";
            karonDictionary['Ò'] = "ò";
            karonDictionary['Ỏ'] = "ỏ";
            karonDictionary['Õ'] = "õ";
            karonDictionary['Ọ'] = "ọ";
            karonDictionary['Ô'] = "ô";
            karonDictionary['Ố'] = "ố";
            karonDictionary['Ồ'] = "ồ";
            karonDictionary['Ổ'] = "ổ";
            karonDictionary['Ỗ'] = "ỗ";
            karonDictionary['Ộ'] = "ộ";
            karonDictionary['Ơ'] = "ơ";
            karonDictionary['Ớ'] = "ớ";
            karonDictionary['Ờ'] = "ờ";
            karonDictionary['Ở'] = "ở";
            karonDictionary['Ỡ'] = "ỡ";
            karonDictionary['Ợ'] = "ợ";
            karonDictionary['Ú'] = "ú";
            karonDictionary['Ù'] = "ù";
            karonDictionary['Ủ'] = "ủ";
            karonDictionary['Ũ'] = "ũ";
            karonDictionary['Ụ'] = "ụ";
            karonDictionary['Ư'] = "ư";
            karonDictionary['Ứ'] = "ứ";
            karonDictionary['Ừ'] = "ừ";
            karonDictionary['Ử'] = "ử";
            karonDictionary['Ữ'] = "ữ";
            karonDictionary['Ự'] = "ự";
            karonDictionary['Ý'] = "ý";
            karonDictionary['Ỳ'] = "ỳ";
            karonDictionary['Ỷ'] = "ỷ";
            karonDictionary['Ỹ'] = "ỹ";
            karonDictionary['Ỵ'] = "ỵ";
            _specialCharFilter = new SpecialCharacterFilter(karonDictionary);
        }

        /// <summary>
        /// Does the specific plugin know this character?
        /// </summary>
        /// <returns>true if c is a valid character in the country encoding</returns>
        public override bool IsLetter(char c) {
            // IsLetter, IsLowerLetter and UsesCountrySpecificAlphabet each list the Vietnamese
            // letters separately. A letter added to one list should be added to the others as
            // well.
            if ((c >= 'a' && c <= 'z') ||
                (c >= 'A' && c <= 'Z'))
                return true;
            // Any accented character outside this list counts as a non-letter, so ParseHouseNumber
            // will not take it as a house letter.
            switch (c) {
                case '\xc0':
                case '\xc1':
                case '\xc2':
                case '\xc3':
                case '\xc8':
                case '\xc9':
                case '\xca':
                case '\xcc':
                case '\xcd':
                case '\xd2':
                case '\xd3':
                case '\xd4':
                case '\xd5':
                case '\xd9':
                case '\xda':
                case '\xdd':
                case '\xe0':
                case '\xe1':
                case '\xe2':
                case '\xe3':
                case '\xe8':
                case '\xe9':
                case '\xea':
                case '\xec':
                case '\xed':
                case '\xf2':
                case '\xf3':
                case '\xf4':
                case '\xf5':
                case '\xf9':
                case '\xfa':
                case '\xfd':
                case '\x102':
                case '\x103':
                case '\x110':
                case '\x111':
                case '\x128':
                case '\x129':
                case '\x168':
                case '\x169':
                case '\x1a0':
                case '\x1a1':
                case '\x1af':
                case '\x1b0':
                case '\x1ea0'://Ạ
                case '\x1ea1'://ạ
                case '\x1ea2'://Ả
                case '\x1ea3'://ả
                case '\x1ea4'://Ấ
                case '\x1ea5'://ấ
                case '\x1ea6'://Ầ
                case '\x1ea7'://ầ
                case '\x1ea8'://Ẩ
                case '\x1ea9'://ẩ
                case '\x1eaa'://Ẫ
                case '\x1eab'://ẫ
                case '\x1eac'://Ậ
                case '\x1ead'://ậ
                case '\x1eae'://Ắ
                case '\x1eaf'://ắ
                case '\x1eb0'://Ằ
                case '\x1eb1'://ằ
                case '\x1eb2'://Ẳ
                case '\x1eb3'://ẳ
                case '\x1eb4'://Ẵ
                case '\x1eb5'://ẵ
                case '\x1eb6'://Ặ
                case '\x1eb7'://ặ
                case '\x1eb8'://Ẹ
                case '\x1eb9'://ẹ
                case '\x1eba'://Ẻ
                case '\x1ebb'://ẻ
                case '\x1ebc'://Ẽ
                case '\x1ebd'://ẽ
                case '\x1ebe'://Ế
                case '\x1ebf'://ế
                case '\x1ec0'://Ề
                case '\x1ec1'://ề
                case '\x1ec2'://Ể
                case '\x1ec3'://ể
                case '\x1ec4'://Ễ
                case '\x1ec5'://ễ
                case '\x1ec6'://Ệ
                case '\x1ec7'://ệ
                case '\x1ec8'://Ỉ
                case '\x1ec9'://ỉ
                case '\x1eca'://Ị
                case '\x1ecb'://ị
                case '\x1ecc'://Ọ
                case '\x1ecd'://ọ
                case '\x1ece'://Ỏ
                case '\x1ecf'://ỏ
                case '\x1ed0'://Ố
                case '\x1ed1'://ố
                case '\x1ed2'://Ồ
                case '\x1ed3'://ồ
                case '\x1ed4'://Ổ
                case '\x1ed5'://ổ
                case '\x1ed6'://Ỗ
                case '\x1ed7'://ỗ
                case '\x1ed8'://Ộ
                case '\x1ed9'://ộ
                case '\x1eda'://Ớ
                case '\x1edb'://ớ
                case '\x1edc'://Ờ
                case '\x1edd'://ờ
                case '\x1ede'://Ở
                case '\x1edf'://ở
                case '\x1ee0'://Ỡ
                case '\x1ee1'://ỡ
                case '\x1ee2'://Ợ
                case '\x1ee3'://ợ
                case '\x1ee4'://Ụ
                case '\x1ee5'://ụ
                case '\x1ee6'://Ủ
                case '\x1ee7'://ủ
                case '\x1ee8'://Ứ
                case '\x1ee9'://ứ
                case '\x1eea'://Ừ
                case '\x1eeb'://ừ
                case '\x1eec'://Ử
                case '\x1eed'://ử
                case '\x1eee'://Ữ
                case '\x1eef'://ữ
                case '\x1ef0'://Ự
                case '\x1ef1'://ự
                case '\x1ef2'://Ỳ
                case '\x1ef3'://ỳ
                case '\x1ef4'://Ỵ
                case '\x1ef5'://ỵ
                case '\x1ef6'://Ỷ
                case '\x1ef7'://ỷ
                case '\x1ef8'://Ỹ
                case '\x1ef9'://ỹ
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Is the character in lowercase?
        /// </summary>
        public override bool IsLowerLetter(char c) {
            if (c >= 'a' && c <= 'z')
                return true;
            // Only the lowercase forms from the IsLetter list are accepted here. Uppercase forms
            // fall through to false.
            switch (c) {
                case '\xe0':
                case '\xe1':
                case '\xe2':
                case '\xe3':
                case '\xe8':
                case '\xe9':
                case '\xea':
                case '\xec':
                case '\xed':
                case '\xf2':
                case '\xf3':
                case '\xf4':
                case '\xf5':
                case '\xf9':
                case '\xfa':
                case '\xfd':
                case '\x103':
                case '\x111':
                case '\x129':
                case '\x169':
                case '\x1a1':
                case '\x1b0':
                case '\x1ea1':
                case '\x1ea3':
                case '\x1ea5':
                case '\x1ea7':
                case '\x1ea9':
                case '\x1eab':
                case '\x1ead':
                case '\x1eaf':
                case '\x1eb1':
                case '\x1eb3':
                case '\x1eb5':
                case '\x1eb7':
                case '\x1eb9':
                case '\x1ebb':
                case '\x1ebd':
                case '\x1ebf':
                case '\x1ec1':
                case '\x1ec3':
                case '\x1ec5':
                case '\x1ec7':
                case '\x1ec9':
                case '\x1ecb':
                case '\x1ecd':
                case '\x1ecf':
                case '\x1ed1':
                case '\x1ed3':
                case '\x1ed5':
                case '\x1ed7':
                case '\x1ed9':
                case '\x1edb':
                case '\x1edd':
                case '\x1edf':
                case '\x1ee1':
                case '\x1ee3':
                case '\x1ee5':
                case '\x1ee7':
                case '\x1ee9':
                case '\x1eeb':
                case '\x1eed':
                case '\x1eef':
                case '\x1ef1':
                case '\x1ef3':
                case '\x1ef5':
                case '\x1ef7':
                case '\x1ef9':
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Does the string contain a character from the countries alphabet?
        /// </summary>
        /// <returns>true if str contains a special character, false otherwise</returns>
        public override bool UsesCountrySpecificAlphabet(string str) {
            // Plain ASCII letters do not count. The method returns true on the first listed
            // accented character, and returns false for an empty string.
            foreach (char c in str) {
                switch (c) {
                    case '\xc0':
                    case '\xc1':
                    case '\xc2':
                    case '\xc3':
                    case '\xc8':
                    case '\xc9':
                    case '\xca':
                    case '\xcc':
                    case '\xcd':
                    case '\xd2':
                    case '\xd3':
                    case '\xd4':
                    case '\xd5':
                    case '\xd9':
                    case '\xda':
                    case '\xdd':
                    case '\xe0':
                    case '\xe1':
                    case '\xe2':
                    case '\xe3':
                    case '\xe8':
                    case '\xe9':
                    case '\xea':
                    case '\xec':
                    case '\xed':
                    case '\xf2':
                    case '\xf3':
                    case '\xf4':
                    case '\xf5':
                    case '\xf9':
                    case '\xfa':
                    case '\xfd':
                    case '\x102':
                    case '\x103':
                    case '\x110':
                    case '\x111':
                    case '\x128':
                    case '\x129':
                    case '\x168':
                    case '\x169':
                    case '\x1a0':
                    case '\x1a1':
                    case '\x1af':
                    case '\x1b0':
                    case '\x1ea0':
                    case '\x1ea1':
                    case '\x1ea2':
                    case '\x1ea3':
                    case '\x1ea4':
                    case '\x1ea5':
                    case '\x1ea6':
                    case '\x1ea7':
                    case '\x1ea8':
                    case '\x1ea9':
                    case '\x1eaa':
                    case '\x1eab':
                    case '\x1eac':
                    case '\x1ead':
                    case '\x1eae':
                    case '\x1eaf':
                    case '\x1eb0':
                    case '\x1eb1':
                    case '\x1eb2':
                    case '\x1eb3':
                    case '\x1eb4':
                    case '\x1eb5':
                    case '\x1eb6':
                    case '\x1eb7':
                    case '\x1eb8':
                    case '\x1eb9':
                    case '\x1eba':
                    case '\x1ebb':
                    case '\x1ebc':
                    case '\x1ebd':
                    case '\x1ebe':
                    case '\x1ebf':
                    case '\x1ec0':
                    case '\x1ec1':
                    case '\x1ec2':
                    case '\x1ec3':
                    case '\x1ec4':
                    case '\x1ec5':
                    case '\x1ec6':
                    case '\x1ec7':
                    case '\x1ec8':
                    case '\x1ec9':
                    case '\x1eca':
                    case '\x1ecb':
                    case '\x1ecc':
                    case '\x1ecd':
                    case '\x1ece':
                    case '\x1ecf':
                    case '\x1ed0':
                    case '\x1ed1':
                    case '\x1ed2':
                    case '\x1ed3':
                    case '\x1ed4':
                    case '\x1ed5':
                    case '\x1ed6':
                    case '\x1ed7':
                    case '\x1ed8':
                    case '\x1ed9':
                    case '\x1eda':
                    case '\x1edb':
                    case '\x1edc':
                    case '\x1edd':
                    case '\x1ede':
                    case '\x1edf':
                    case '\x1ee0':
                    case '\x1ee1':
                    case '\x1ee2':
                    case '\x1ee3':
                    case '\x1ee4':
                    case '\x1ee5':
                    case '\x1ee6':
                    case '\x1ee7':
                    case '\x1ee8':
                    case '\x1ee9':
                    case '\x1eea':
                    case '\x1eeb':
                    case '\x1eec':
                    case '\x1eed':
                    case '\x1eee':
                    case '\x1eef':
                    case '\x1ef0':
                    case '\x1ef1':
                    case '\x1ef2':
                    case '\x1ef3':
                    case '\x1ef4':
                    case '\x1ef5':
                    case '\x1ef6':
                    case '\x1ef7':
                    case '\x1ef8':
                    case '\x1ef9':
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Normalizes a name to remove irritating characters or diacritics, this is used to improve street name
        /// and city name matching.
        /// </summary>
        /// <returns>The normalized name</returns>
        public override string Normalize(string s) {
            // The capacity is only a sizing hint; the filter output may be shorter than s, e.g.
            // when apostrophes are dropped. A null s throws here.
            StringBuilder res = new StringBuilder(2 * s.Length);

            foreach (char c in _specialCharFilter.ApplyTo(s)) {
                res.Append(c);
            }
            return res.ToString();
        }

        /// <summary>
        /// Normalizes a cityname to remove unuseful sufixes etc. 
        /// This function is usually used for instance 
        /// to improve the city name matching.
        /// </summary>
        /// <returns>The normalized city name</returns>
        public override string NormalizeCityName(string cityName) {
            // Only the first "(" through the first ")" is removed, and only when "(" comes first.
            // For example "Huế (cũ)" becomes "Huế " with a trailing space. Later bracket pairs
            // stay in the name.
            if (cityName.Contains("(")&&cityName.Contains(")")) {
                int first = cityName.IndexOf("(");
                int second = cityName.IndexOf(")");
                if(first<second){
                    cityName = cityName.Remove(first, (second - first) + 1);
                }
            }
            return Normalize(cityName);
        }

        /// <summary>
        /// Parses a city name and returns the main words
        /// </summary>
        public override string[] GetCityMainWords(string cityName) {
            // A null name gives an empty array instead of throwing.
            if (cityName != null) {
                if (cityName.Contains("(") && cityName.Contains(")")) {
                    int first = cityName.IndexOf("(");
                    int second = cityName.IndexOf(")");
                    if (first < second) {
                        cityName = cityName.Remove(first, (second - first) + 1);
                    }
                }
                // Everything from the first "/" onwards is dropped, e.g. "Hà Nội/Hanoi" keeps "Hà
                // Nội".
                if (cityName.Contains("/")) {
                    cityName = cityName.Remove(cityName.IndexOf("/"));
                }

                // NormalizeCityName runs the bracket removal again, which strips a second bracket
                // pair if the first pass left one.
                cityName = NormalizeCityName(cityName);
                // Splitting on space and hyphen keeps empty entries for doubled separators or a
                // trailing space. Those entries are not in either word list, so they end up in the
                // result.
                string[] allwords = cityName.Split(new char[] { ' ', '-' });
                List<string> words = new List<string>();
                for (int i = 0; i < allwords.Length; i++) {
                    if (_StopWords.ContainsKey(allwords[i])) {
                        break;
                    }
                    // Generic administrative words are skipped, but the words after them are still
                    // kept.
                    if (!_UnspecificWords.ContainsKey(allwords[i]))
                        words.Add(allwords[i]);
                }
                return words.ToArray();
            } else {
                return new string[] { };
            }
        }

        /// <summary>
        /// Gets the number of characters in a city name that are not allowed contain errors 
        /// when using fuzzymatching algorithms.
        /// </summary>
        public override int GetNonFuzzyLength() {
            // The first 2 characters of a city name must match exactly during fuzzy matching.
            return 2;
        }

        /// <summary>
        /// Creates a short version of a postcode. Be sure that this method won't throw uncatched
        /// exceptions in ANY case!
        /// </summary>
        public override string GetShortPostcode(string postcode) {
            // Must never throw, so null and empty input return "" before the regex runs.
            if (string.IsNullOrEmpty(postcode)) return string.Empty;

            postcode = NO_NUMBER.Replace(postcode, "");
            if (postcode.Length < 2) return string.Empty;
            // Keeps the first two digits and pads with four dots to the 6-digit length, e.g.
            // "700000" becomes "70....". Fewer than 2 digits returns "".
            return postcode.Substring(0, 2) + "....";
        }

        /// <summary>
        /// Checks if a postcode is in the standard format for a specific country.
        /// For example in Vietnam the postcode has to consist of 6 numeric characters.
        /// </summary>
        public override bool HasPostcodeFormat(string postcode) {
            if (string.IsNullOrEmpty(postcode)) return false;
            // The length is checked before the digits are stripped, so the input must be exactly 6
            // characters and all of them digits. "70 000" fails at the second check.
            if (postcode.Length != 6) return false;
            postcode = NO_NUMBER.Replace(postcode, "");
            if (postcode.Length != 6) return false;
            return true;
        }

        /// <summary>
        /// Verifies and normalizes a postcode, this is especially necessary if it is allowed that a postcode 
        /// may be changed due to building ranges within a street.
        /// </summary>
        public override string NormalizePostcode(string postcode) {
            if (string.IsNullOrEmpty(postcode)) return string.Empty;
            // Separators are removed first, so "70-00-00" is normalised as "700000".
            postcode = NO_NUMBER.Replace(postcode, "");
            if (string.IsNullOrEmpty(postcode)) return "";
            // Only 6, 4 or 2 digits are kept. Partial codes are padded with dots to 6 characters,
            // e.g. "1234" becomes "1234..". Any other count returns "".
            if (postcode.Length != 6) {
                if (postcode.Length == 2) {
                    postcode = postcode + "....";
                    return postcode;
                } if (postcode.Length == 4) {
                    postcode = postcode + "..";
                    return postcode;
                }
                return "";
            }

            return postcode;
        }

        /// <summary>
        /// Normalizes a streetname for streetmatching
        /// This function will remove all non-alphanumeric and non-space characters
        /// and transform abbreviations of the prefixes that stand alone to indicate
        /// the type of a street (like Rd. for Road or Avenue) to the full name
        /// and replace them when they are at the beginning of the street name.
        /// </summary>
        public override string NormalizeStreetName(string street) {
            // A null street throws here. The capacity is only a sizing hint.
            StringBuilder res = new StringBuilder(2 * street.Length);
            // Counts the letters of the current word so that CheckStreetReplace_Multi can look at
            // just that word at the end of res.
            int nonCharacterCount = 0;
            foreach (char c in _specialCharFilter.ApplyTo(street)) {
                switch (c) {
                    case ' ':
                    case '-':
                        // Spaces, hyphens and digits all end the current word and drop down to the
                        // replacement check below.
                        break;

                    default:
                        if (!IsNumber(c)) {
                            // count the letters of the current word
                            nonCharacterCount++;
                            res.Append(c);
                            continue;
                        }
                        break;
                }
                // The check must run before the separator or digit is appended, because it looks
                // at the word that now ends res.
                CheckStreetReplace_Multi(res, nonCharacterCount, _OriginalWords, _Abbreviations, _TitleWord);
                nonCharacterCount = 0;

                // Separators are appended only when something precedes them, so leading spaces and
                // hyphens are dropped. Digits are always kept.
                if (res.Length > 0 || IsNumber(c))
                    res.Append(c);
            }
            // The last word has no separator after it, so it is checked here.
            CheckStreetReplace_Multi(res, nonCharacterCount, _OriginalWords, _Abbreviations, _TitleWord);

            return res.ToString();

        }

        /// <summary>
        /// Assuming that street is a streetname which is typed in manually 
        /// as a search string for geocoding, the input is normalized for
        /// street name matching use. (especially for countries like Netherlands,
        /// where the keyword "number" is used to identify housenumbers)
        /// </summary>
        /// <remarks>
        /// Note that the standard implementation just normalizes the string
        /// by calling the Normalize() function.
        /// Therefore if you need a specific normalization for user input,
        /// you should override this function
        /// </remarks>
        public override string NormalizeInputStreetName(string street) {
            // remove text in brackets
            if (street.Contains("(") && street.Contains(")")) {
                // Only the first bracket pair is removed, and only when ")" follows "(".
                int start = street.IndexOf("(");
                int end = street.IndexOf(")");
                if (end > start) {
                    street = street.Remove(start, (end - start) + 1);
                }
            }
            string tn = NormalizeStreetName(street);
            // Only the first "no " is looked at. "number " is tried only when "no " does not occur
            // at all.
            int pos = tn.IndexOf("no ");
            if (pos > -1) {

                // "no " inside a word, e.g. at the end of "hano ", is left alone, and the
                // normalised text is returned unchanged apart from trimming.
                if (pos != 0) {
                    char c = tn[pos - 1];
                    if (!c.Equals(' ')) {
                        return tn.Trim();
                    }
                }
                // Removes the three characters of "no ". For example "abc no 5" becomes "abc 5".
                if (pos + 3 < tn.Length)
                    tn = tn.Substring(0, pos) + tn.Substring(pos + 3);
                else
                    tn = tn.Substring(0, pos);
            }
            else {
                pos = tn.IndexOf("number ");
                if (pos > -1) {
                    if (pos > 0) {
                        char c = tn[pos - 1];
                        if (!c.Equals(' '))
                            return tn.Trim();
                    }
                    // Removes the seven characters of "number ", using the same rule that it must
                    // start the text or follow a space.
                    if (pos + 7 < tn.Length)
                        tn = tn.Substring(0, pos) + tn.Substring(pos + 7);
                    else
                        tn = tn.Substring(0, pos);
                }
            }
            return tn.Trim();
        }

        /// <summary>
        /// Formats a long string with country specific format for the place name result
        /// </summary>
        public override string FormatCity(string postcode, string cityName, string districtName) {
            // The result has the form "district, city postcode". Empty parts are left out along
            // with their separators.
            StringBuilder result = new StringBuilder();

            String sCity = FormatCity(cityName, districtName);
            if (!string.IsNullOrEmpty(sCity))
                result.Append(sCity);

            if (!string.IsNullOrEmpty(postcode)) {
                if (result.Length > 0)
                    result.Append(" ");
                result.Append(postcode);
            }
            return result.ToString();
        }

        /// <summary>
        /// Formats a long string with country specific format for the place name result
        /// </summary>
        public override string FormatCity(string city, string district) {
            // The district comes first, e.g. ("Huế", "Phú Hội") gives "Phú Hội, Huế".
            StringBuilder result = new StringBuilder();

            if (!string.IsNullOrEmpty(district))
                result.Append(district);

            if (!string.IsNullOrEmpty(city)) {
                if (result.Length > 0)
                    result.Append(", ");
                result.Append(city);
            }

            return result.ToString();
        }


        /// <summary>
        /// Checks if a streetname is actually a postbox description
        /// </summary>
        public override bool IsPostbox(string streetName) {
            // The match is case-sensitive and substring-based, so callers should pass a lowercased
            // name. A null name throws.
            return streetName.Contains("post-office box")
                 || streetName.Contains("po box")
                 || streetName.Contains("p o box")
                || streetName.Contains("hộp thư");
        }

        /// <summary>
        /// The country code for that country, must be in ISO-8859 code
        /// </summary>
        public override string CountryCode {
            get { return "VN"; }
        }

        /// <summary>
        /// Whether the house number of addresses in this country appear before or after the street name in the
        /// string of a complete address
        /// </summary>
        public override bool HouseNumberBeforeStreetName {
            // Addresses put the house number before the street name.
            get { return true; }
        }

        /// <summary>
        /// Splits a Housenumber string into the housenumber and the housenumber letter
        /// </summary>
        public override void ParseHouseNumber(string house, out int houseNumber, out char houseLetter) {
            //go to the end of house
            houseNumber = -1;
            // If house contains no digit at all, the result stays -1 and '\0'.
            houseLetter = '\0';
            // Scans from the end, so the last run of digits in the string is the one taken as the
            // house number.
            for (int x = house.Length - 1; x >= 0; x--) {
                if (IsNumber(house[x])) {
                    //got the first number, determine the amount of numbers in front of it (which are the house number probably)
                    int numstart = x;
                    while (numstart - 1 >= 0) {
                        if (!IsNumber(house[numstart - 1]))
                            break;
                        numstart--;
                    } //got the start of the housenumber.
                    //parse the number
                    houseNumber = -1;
                    // If the digit run does not fit in an int, TryParse fails and houseNumber
                    // becomes 0.
                    int.TryParse(house.Substring(numstart, x - numstart + 1), out houseNumber);

                    //move x to the next letter within the housenumber (if possible)
                    while (x + 1 < house.Length) {
                        x++;
                        // The first letter after the number becomes the house letter, skipping
                        // spaces and other non-letters, e.g. "12 b" gives 12 and 'b'.
                        if (IsLetter(house[x])) {
                            houseLetter = house[x];
                            break;
                        }
                    }
                    // Cuts house back to the text before the number so the start of a range can be
                    // looked for.
                    house = house.Remove(numstart);

                    //if found a number without letter, there may be a rest of a housenumber range
                    if (house != "" && house.Contains("-")) {
                        // Drops the last hyphen and everything after it. For example "10-14"
                        // leaves "10" after the step above has already read 14.
                        house = house.Remove(house.LastIndexOf('-'));
                        //there should be another number left.
                        for (int y = house.Length - 1; y >= 0; y--) {
                            if (IsNumber(house[y])) {
                                numstart = y;
                                //move the begin of the number to the start of the number
                                while (numstart - 1 >= 0 && IsNumber(house[numstart - 1]))
                                    numstart--;

                                //read the number
                                int endnumber = -1;
                                // Here endnumber holds the earlier number of the range (10 in
                                // "10-14"), and houseNumber holds the later one.
                                int.TryParse(house.Substring(numstart, y - numstart + 1), out endnumber);
                                if (endnumber > -1) {
                                    houseNumber = MiddleHouseNumber(houseNumber, endnumber);
                                }
                                // A range has no single house letter, so any letter found earlier
                                // is cleared.
                                houseLetter = '\0';
                                house = house.Remove(numstart);
                                return;
                            }
                        }
                    }
                    // Only the last number, or the last range, in the string is used.
                    return; //can leave here since we already searched for the house number.
                }
            }
        }
    }
}
