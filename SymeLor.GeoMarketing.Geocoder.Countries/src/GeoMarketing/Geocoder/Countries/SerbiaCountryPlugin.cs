/*
 * Applies Serbian rules for the geocoder, overriding the generic plugin for city words, postcodes,
 * letters, street names and house numbers. A static constructor fills the word dictionaries and
 * builds one character filter, which Normalize and NormalizeStreetName both read, so all instances
 * share the same tables. The city and input-street methods first strip a bracketed part and then
 * hand off to the normalizers. Every postcode method first reduces its input to digits with one
 * shared regex. House numbers are read from the right, and a hyphenated range is collapsed through
 * MiddleHouseNumber.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using SymeLor.GeoMarketing.Backend.Geocoder;

namespace SymeLor.GeoMarketing.Geocoder.Countries {
  public class SerbiaCountryPlugin : GenericCountryPlugin {
    /// <summary>
    /// Built once in the static constructor from the character map there, and read by both
    /// Normalize and NormalizeStreetName.
    /// </summary>
    private static CyrillicSpecialCharacterFilter _specialCharFilter;

    static Dictionary<string, bool> _StopWords = null;
    static Dictionary<string, bool> _UnspecificWords = null;

    static string[] _StopWordsList = new string[] { };
    /// <summary>
    /// Words dropped from a city's main words; the dictionary uses the default case-sensitive
    /// comparer, so only these exact lowercase forms match.
    /// </summary>
    static string[] _UnspecificWordsList = new string[] { "нови", "novi" };
    /// <summary>
    /// _OriginalWords, _Abbreviations and _TitleWord are passed together and line up by index,
    /// "ulica" with "ul" and "улица" with "ул", so all three must keep the same length and order.
    /// </summary>
    static private string[] _OriginalWords = new[] { 
      "ulica", "улица",
    };
    static private string[] _Abbreviations = new[] { 
      "ul", "ул", 
    };
    static private bool[] _TitleWord = new[] { 
      true, 
      true, 
    };

    static SerbiaCountryPlugin() {
      _StopWords = new Dictionary<string, bool>();
      for (int i = 0; i < _StopWordsList.Length; i++) {
        _StopWords.Add(_StopWordsList[i], true);
      }

      _UnspecificWords = new Dictionary<string, bool>();
      for (int i = 0; i < _UnspecificWordsList.Length; i++) {
        _UnspecificWords.Add(_UnspecificWordsList[i], true);
      }

      // Apostrophes map to nothing, and each Latin letter with a diacritic maps in both cases to
      // its lowercase base letter, so with this map 'Č' and 'č' both become "c".
      Dictionary<char, string> specialChar = new Dictionary<char, string>();
      specialChar['\''] = "";
      specialChar['Č'] = "c";
      specialChar['č'] = "c";
      specialChar['Ć'] = "c";
      specialChar['ć'] = "c";
      specialChar['Đ'] = "d";
      specialChar['đ'] = "d";
      specialChar['Š'] = "s";
      specialChar['š'] = "s";
      specialChar['Ž'] = "z";
      specialChar['ž'] = "z";
      _specialCharFilter = new CyrillicSpecialCharacterFilter(specialChar);
    }

    public override string[] GetCityMainWords(string cityName) {
      if (cityName != null) {
        //filter the part in bricke if it comes
        if (cityName.Contains("(") && cityName.Contains(")")) {
          int startPosition = cityName.IndexOf("(");
          int endPosition = cityName.IndexOf(")");
          if (startPosition < endPosition) {
            cityName = cityName.Remove(startPosition, endPosition - startPosition + 1);
          }
        }

        // Everything from the first "/" on is cut, so "Beograd/Београд" keeps only "Beograd".
        if (cityName.Contains("/")) { //filter things after "/"
          cityName = cityName.Remove(cityName.IndexOf("/"));
        }

        //Normalize the city name
        cityName = this.NormalizeCityName(cityName);

        //split the city name into 'words'
        string[] words = cityName.Split(new char[] { ' ', '-' });

        // Empty pieces from adjacent separators are kept, since neither dictionary has an empty
        // key; with no stop words listed, the loop never ends early.
        List<string> mainWords = new List<string>();
        for (int i = 0; i < words.Length; i++) {
          if (_StopWords.ContainsKey(words[i])) {
            break;
          }
          if (!_UnspecificWords.ContainsKey(words[i])) {
            mainWords.Add(words[i]);
          }
        }
        return mainWords.ToArray();
      }
      return new string[] { };
    }

    public override int GetNonFuzzyLength() {
      return 2;
    }

    private static Regex NO_NUMBER = new Regex("[^0-9]+", RegexOptions.Compiled | RegexOptions.CultureInvariant);

    public override string GetShortPostcode(string postcode) {
      if (string.IsNullOrEmpty(postcode)) return string.Empty;

      // Keeps only the digits, then the first two plus "...", so "11 000" gives "11000" and then
      // "11..."; fewer than two digits gives an empty string.
      postcode = NO_NUMBER.Replace(postcode, "");
      if (postcode.Length < 2) return string.Empty;

      return postcode.Substring(0, 2) + "...";
    }

    public override bool HasPostcodeFormat(string postcode) {
      // The raw length must already be 5 and must stay 5 once non-digits are removed, so "11000"
      // passes while "11 00" and "1100A" fail.
      if (string.IsNullOrEmpty(postcode) || postcode.Length != 5) return false;

      postcode = NO_NUMBER.Replace(postcode, "");
      if (postcode.Length != 5) return false;

      return true;
    }

    public override string NormalizePostcode(string postcode) {
      if (string.IsNullOrEmpty(postcode)) return string.Empty;

      postcode = NO_NUMBER.Replace(postcode, "");
      if (string.IsNullOrEmpty(postcode)) return string.Empty;

      // Five digits are a full postcode, and two digits come back in the "xx..." form
      // GetShortPostcode builds, so "11..." normalizes to itself; any other count gives an empty
      // string.
      if (postcode.Length == 5) return postcode;
      if (postcode.Length == 2) return postcode + "...";

      return string.Empty;
    }

    public override bool IsLetter(char c) {
      // '\u0400'..'\u045F' covers the Cyrillic letters from Ѐ to џ, including ђ, ј, љ, њ, ћ
      // and their capitals.
      if ((c >= '\u0400' && c <= '\u045F') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z')) {
        return true;
      }
      return false;
    }

    public override bool IsLowerLetter(char c) {
      // The first 'а' is Cyrillic U+0430, so this range runs from а to я and on through ѐ to џ.
      if ((c >= 'а' && c <= '\u045F') || (c >= 'a' && c <= 'z')) {
        return true;
      }
      return false;
    }

    public override bool UsesCountrySpecificAlphabet(string str) {
      // 'А' and 'я' here are Cyrillic U+0410 and U+044F, so only that block counts, and a string
      // holding only letters from Ѐ–Џ or ѐ–џ returns false.
      foreach (char c in str)
        if (c >= 'А' && c <= 'я')
          return true;

      return false;
    }

    public override string Normalize(string s) {
      // The capacity is doubled as headroom; the result is exactly the filter's output.
      StringBuilder res = new StringBuilder(2 * s.Length);
      foreach (char c in _specialCharFilter.ApplyTo(s)) {
        res.Append(c);
      }
      return res.ToString();
    }

    public override string NormalizeStreetName(string street) {
      StringBuilder sb = new StringBuilder(2 * street.Length);

      // Counts the non-digit characters of the current word since the last space, hyphen or digit,
      // and is passed to CheckStreetReplace_NoMulti as the length of the word that just ended in
      // sb.
      int replacementConsumeChars = 0;
      foreach (char c in _specialCharFilter.ApplyTo(street)) {
        switch (c) {
          case ' ':
          case '-':
            // A space or hyphen closes a word, which is checked before the separator is appended;
            // a separator is skipped while sb is empty, so leading ones are dropped.
            CheckStreetReplace_NoMulti(sb, replacementConsumeChars, _OriginalWords, _Abbreviations, _TitleWord);
            replacementConsumeChars = 0;
            if (sb.Length > 0) {
              sb.Append(c);
            }
            break;
          default:
            if (!IsNumber(c)) {
              replacementConsumeChars++;
            } else {
              // A character IsNumber accepts also closes the word, so for "ul5" the two letters
              // "ul" are checked before the 5 is appended.
              CheckStreetReplace_NoMulti(sb, replacementConsumeChars, _OriginalWords, _Abbreviations, _TitleWord);
              replacementConsumeChars = 0;
            }
            sb.Append(c);
            break;
        }
      }

      // Closes the last word, which no separator follows.
      CheckStreetReplace_NoMulti(sb, replacementConsumeChars, _OriginalWords, _Abbreviations, _TitleWord);

      return sb.ToString();
    }

    public override string NormalizeInputStreetName(string street) {
      //filter the part in bricke if it comes: ex: Банатска 71А (ФОНАН) 
      if (street.Contains("(") && street.Contains(")")) {
        int startPosition = street.IndexOf("(");
        int endPosition = street.IndexOf(")");
        if (endPosition > startPosition) {
          street = street.Remove(startPosition, endPosition - startPosition + 1);
        }
      }

      return NormalizeStreetName(street);
    }

    public override bool IsPostbox(string streetName) {
      // string.Contains is ordinal and case-sensitive, so these lowercase patterns match only text
      // that is already lowercase.
      return (streetName.Contains("po box") || streetName.Contains("p o box")
        || streetName.Contains("post-office box") || streetName.Contains("poste restante")
        || streetName.Contains("postanski pregradak")
        || streetName.Contains("vojna posta"));
    }

    public override string CountryCode {
      get { return "RS"; }
    }

    public override bool HouseNumberBeforeStreetName {
      get { return false; }
    }

    public override string[] GetLanguageOrder() {
      return new string[] { "SCC", "SCY" };
    }

    public override void ParseHouseNumber(string house, out int houseNumber, out char houseLetter) {
      houseNumber = -1;
      houseLetter = '\0';

      // Scans from the right for the last run of digits; with no digit at all, the outputs stay -1
      // and '\0'.
      for (int i = house.Length - 1; i >= 0; i--) {
        if (IsNumber(house[i])) {
          int firstNumberCharPos = i;
          for (; firstNumberCharPos - 1 >= 0 && IsNumber(house[firstNumberCharPos - 1]); firstNumberCharPos--)
            ;

          houseNumber = -1;
          // int.TryParse sets its output to 0 when a run overflows int.
          int.TryParse(house.Substring(firstNumberCharPos, (i - firstNumberCharPos + 1)), out houseNumber);
          // The house letter is the first letter after the digits, skipping anything else, so "12
          // b" gives 12 and 'b'.
          for (; i + 1 < house.Length;) {
            i++;
            if (IsLetter(house[i])) {
              houseLetter = house[i];
              break;
            }
          }

          house = house.Remove(firstNumberCharPos);

          // Without a hyphen to the left of the number, as in "5b", the first number and letter
          // stand.
          if (string.IsNullOrEmpty(house) || !house.Contains("-")) break;

          // Drops the last hyphen and everything after it, so "10-14a" is now "10" and the search
          // restarts on that text.
          house = house.Remove(house.LastIndexOf('-'));

          for (i = house.Length - 1; i >= 0; i--) {
            if (IsNumber(house[i])) {
              firstNumberCharPos = i;
              for (; firstNumberCharPos - 1 >= 0 && IsNumber(house[firstNumberCharPos - 1]); firstNumberCharPos--)
                ;

              int secondNumber = -1;
              int.TryParse(house.Substring(firstNumberCharPos, (i - firstNumberCharPos + 1)), out secondNumber);
              if (secondNumber > -1) {
                // For "10-14a" this calls MiddleHouseNumber(14, 10), the right-hand number first,
                // and the letter is then cleared.
                houseNumber = MiddleHouseNumber(houseNumber, secondNumber);
              }
              houseLetter = '\0';

              house = house.Remove(firstNumberCharPos);
              return;
            }
          }
          // No digit before the hyphen, as in "a-5", leaves 5 as the number.
          return;
        }
      }
    }
  }
}
