/*
 * Supplies the Cyprus-specific rules that the generic geocoder plugin calls for normalizing text,
 * splitting city names, shortening street names, checking postcodes and parsing house numbers. The
 * static constructor runs once and fills the word lists. It then builds the stop-word and
 * unspecific-word dictionaries from them and creates the Greek character filter that every
 * normalizing method depends on. Normalize, NormalizeCityName and NormalizeStreetName pass text
 * through that filter, and the street path also hands each finished word to the inherited
 * multi-word abbreviation helper with the index-aligned word, abbreviation and flag arrays.
 * Postcodes are reduced to four digits, and ParseHouseNumber reads the rightmost digit run, a
 * following letter and an optional hyphenated partner.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using SymeLor.GeoMarketing.Backend.Geocoder;

namespace SymeLor.GeoMarketing.Geocoder.Countries
{
  /// <summary>
  /// Cyprus rules: Greek and Latin script, accents folded, and multi-word street types such as
  /// "ethniki odos" abbreviated.
  /// </summary>
  public class CyprusCountryPlugin : GenericCountryPlugin
  {
    #region Constructor

    static private GreekSpecialCharacterFilter _specialCharFilter;

    /// <summary>
    /// Static field initializers run before this body, so the arrays assigned here replace the ones
    /// declared further down. For example, the accented "αγίοσ" in the field initializer is
    /// replaced by "αγιοσ".
    /// </summary>
    static CyprusCountryPlugin()
    {
      _StopWords = null;
      _UnspecificWords = null;

      // The stop-word list is empty, so GetCityMainWords never ends its scan early for Cyprus.
      _StopWordsList = new string[] {
            };
      // Holds the "kato" and "agia/agios" prefixes in both scripts. Words with a final "σ" are
      // written with "σ", matching what the filter seems to produce.
      _UnspecificWordsList = new string[] {
                "kato",
                "κατω",
                "agia",
                "αγια",
                "αγιοσ",
                "agios"
            };

		// Entries are written in filtered form (no accents, final "σ") because the abbreviation
		// helper inspects text that has already passed through the filter.
		_OriginalWords = new string[] {"ethniki odos", "λεωφοροσ","leoforos","πλατεια","plateia","οδοσ","odos"};

		// Index-aligned with _OriginalWords. "ethniki odos" spans two words, so
		// NormalizeStreetName uses the multi-word replace helper.
		_Abbreviations = new string[] {"e o","λεωφ","leof","πλ","pl","ο","o"};

      // One flag per _OriginalWords entry; the seven values must stay aligned with the seven words
      // and seven abbreviations.
      _TitleWord = new bool[] {
                        true,
                        true,
                        true,
                        true,
                        true,
                        true,
                        true
                    };

      // Dictionary.Add throws on a duplicate key, so a repeated list entry would make the type
      // initializer fail. Only key presence is used; every value is true.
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

      Dictionary<Char, string> specialCharactersUsages = new Dictionary<char, string>();
      // The apostrophe is removed. The accented and variant letters below map to the base
      // lowercase letter, so accented and plain spellings match.
      specialCharactersUsages['\''] = ""; //used as silent sign for old-greek
      specialCharactersUsages['ά'] = "α";
      specialCharactersUsages['έ'] = "ε";
      specialCharactersUsages['ή'] = "η";
      specialCharactersUsages['ί'] = "ι";
      specialCharactersUsages['ΰ'] = "υ";
      specialCharactersUsages['ϊ'] = "ι";
      specialCharactersUsages['ΐ'] = "ι";
      specialCharactersUsages['ϋ'] = "υ";
      specialCharactersUsages['ό'] = "ο";
      specialCharactersUsages['ύ'] = "υ";
      specialCharactersUsages['ώ'] = "ω";
      specialCharactersUsages['ϐ'] = "β";
      specialCharactersUsages['ϑ'] = "θ";
      specialCharactersUsages['ϕ'] = "φ";
      specialCharactersUsages['ϖ'] = "π";
      specialCharactersUsages['ϰ'] = "κ";
      specialCharactersUsages['ϱ'] = "ρ";
      specialCharactersUsages['ϲ'] = "σ";
      // Yot maps to itself and so passes through the filter unchanged.
      specialCharactersUsages['ϳ'] = "ϳ"; // yot without tof
      // Capital accented letters fold straight to the lower-case base letter, not to a capital.
      specialCharactersUsages['Ά'] = "α";
      specialCharactersUsages['Έ'] = "ε";
      specialCharactersUsages['Ή'] = "η";
      specialCharactersUsages['Ί'] = "ι";
      specialCharactersUsages['Ό'] = "ο";
      specialCharactersUsages['Ύ'] = "υ";
      specialCharactersUsages['Ώ'] = "ω";
      specialCharactersUsages['Ϊ'] = "ι";
      specialCharactersUsages['Ϋ'] = "υ";
      specialCharactersUsages['ϓ'] = "υ";
      specialCharactersUsages['ϒ'] = "υ";
      specialCharactersUsages['ϔ'] = "υ";
      // The filter is static, so all instances share it and it is built once per application
      // domain.
      _specialCharFilter = new GreekSpecialCharacterFilter(specialCharactersUsages);
    }

    #endregion

    #region Common Country Plugin functionality

    /// <summary>
    /// Both start as null here and are filled by the static constructor before any instance method
    /// can run.
    /// </summary>
    static Dictionary<string, bool> _StopWords = null;
    static Dictionary<string, bool> _UnspecificWords = null;

    static string[] _StopWordsList = new string[] { };
    static string[] _UnspecificWordsList = new string[] { "kato", "κατω", "agia", "αγια", "αγίοσ", "agios" };
    static string[] _OriginalWords = { "ethniki odos", "λεωφοροσ", "leoforos", "πλατεια", "plateia", "οδοσ", "odos" };
    static string[] _Abbreviations = { "e o", "λεωφ", "leof", "πλ", "pl", "ο", "o" };

    static bool[] _TitleWord = { true, true, true, true, true, true, true };
    /// <summary>
    /// Matches each run of non-digit characters; replacing those runs with an empty string keeps
    /// only the digits 0-9.
    /// </summary>
    private static Regex NO_NUMBER = new Regex("[^0-9]+", RegexOptions.Compiled | RegexOptions.CultureInvariant);

    #region GenericCountryPlugin Members

    public override string Normalize(string s)
    {
      // A null string throws here. The filter output is enumerated character by character, and the
      // capacity is only a starting size for the builder.
      StringBuilder builder = new StringBuilder(2 * s.Length);
      foreach (char ch in _specialCharFilter.ApplyTo(s))
        builder.Append(ch);

      return builder.ToString();
    }

    /// <summary>
    /// Removes the first bracketed part before normalizing. GetCityMainWords does the same removal
    /// again, which has no effect the second time.
    /// </summary>
    public override string NormalizeCityName(string cityName)
    {
      if (cityName.Contains("(") && cityName.Contains(")"))
      {
        int start = cityName.IndexOf("(");
        int end = cityName.IndexOf(")");
        if (start < end)
        {
          // Removes the text from the first "(" through the first ")", so "Pafos (Paphos)" becomes
          // "Pafos " with the trailing space kept. A ")" before the "(" leaves the name unchanged.
          cityName = cityName.Remove(start, end - start + 1);
        }
      }

      return Normalize(cityName);
    }

    public override string[] GetCityMainWords(string cityName)
    {
      // A null name gives an empty array instead of reaching NormalizeCityName, which would throw
      // on it.
      if (cityName != null)
      {
        if (cityName.Contains("(") && cityName.Contains(")"))
        {
          int start = cityName.IndexOf("(");
          int end = cityName.IndexOf(")");
          if (start < end)
          {
            cityName = cityName.Remove(start, end - start + 1);
          }
        }

        if (cityName.Contains("/"))
        {
          // Only the text before the first "/" is kept, so "Lemesos/Λεμεσός" leaves "Lemesos".
          cityName = cityName.Remove(cityName.IndexOf("/"));
        }

        cityName = NormalizeCityName(cityName);

        // Split keeps empty entries, so a doubled or trailing separator, such as the space left by
        // bracket removal, adds an empty word that is not filtered out.
        string[] names = cityName.Split(new char[] { ' ', '-' });
        List<string> mainNames = new List<string>();

        for (int i = 0; i < names.Length; i++)
        {
          // With normalized words "kato" and "polemidia", "kato" is skipped as unspecific and the
          // result is just "polemidia".
          if (_StopWords.ContainsKey(names[i]))
            break;
          else if (!_UnspecificWords.ContainsKey(names[i]))
            mainNames.Add(names[i]);
        }

        return mainNames.ToArray();
      }
      else
      {
        return new string[] { };
      }
    }

    /// <summary>
    /// A value of 1, lower than Romania's 2.
    /// </summary>
    public override int GetNonFuzzyLength()
    {
      return 1;
    }

    /// <summary>
    /// Accepts exactly four characters that are all digits.
    /// </summary>
    public override bool HasPostcodeFormat(string postcode)
    {
      if (String.IsNullOrEmpty(postcode) || postcode.Length != 4)
        return false;
      // Stripping non-digits from a four-character input shows whether all four were digits:
      // "1a23" shrinks to "123" and fails.
      postcode = NO_NUMBER.Replace(postcode, "");
      if (postcode.Length != 4)
        return false;

      return true;
    }

    public override string NormalizePostcode(string postcode)
    {
      if (String.IsNullOrEmpty(postcode))
        return String.Empty;
      // Unlike HasPostcodeFormat, separators and prefixes are tolerated here: "CY-1010" and "10
      // 10" both become "1010". Any other digit count yields an empty string, and no padding is
      // done.
      postcode = NO_NUMBER.Replace(postcode, "");
      if (postcode.Length != 4)
        return String.Empty;

      return postcode;
    }

    public override string NormalizeStreetName(string street)
    {
      StringBuilder sb = new StringBuilder(2 * street.Length);

      // Counts the non-digit, non-separator characters appended since the last space, hyphen or
      // digit.
      int nonLettersCount = 0;

      foreach (char ch in _specialCharFilter.ApplyTo(street))
      {
        switch (ch)
        {
          case ' ':
          case '-':
            // A space or hyphen closes the current word. The helper gets that word's length before
            // the separator is appended.
            CheckStreetReplace_Multi(sb, nonLettersCount, _OriginalWords, _Abbreviations, _TitleWord);
            nonLettersCount = 0;
            // While the builder is still empty the separator is skipped (given IsNumber rejects
            // it), so the result does not start with a space or hyphen.
            if (sb.Length <= 0 && !IsNumber(ch)) continue;
            sb.Append(ch);
            break;

          default:
            if (!IsNumber(ch))
            {
              nonLettersCount++;
            }
            else
            {
              // A digit also ends a word, so in "odos12" the run "odos" goes to the helper before
              // "1" is appended.
              CheckStreetReplace_Multi(sb, nonLettersCount, _OriginalWords, _Abbreviations, _TitleWord);
              nonLettersCount = 0;
            }
            sb.Append(ch);
            break;
        }
      }

      // The last word has no separator after it, so it gets one more check after the loop.
      CheckStreetReplace_Multi(sb, nonLettersCount, _OriginalWords, _Abbreviations, _TitleWord);
      return sb.ToString();
    }

    public override bool IsLetter(char c)
    {
      // Greek letters are the capital and small alphabet ranges plus yot (U+03F3). Accented forms
      // count as letters only after the filter has folded them.
      if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') ||
        (c >= '\u0391' && c <= '\u03a9') ||
        (c >= '\u03b1' && c <= '\u03c9') || c == '\u03F3')
        return true;
      else
        return false;
    }

    public override bool IsLowerLetter(char c)
    {
      // Accented lower-case letters such as "ά" (U+03AC) lie outside U+03B1–U+03C9 and are not
      // counted as lower-case.
      if ((c >= '\u03b1' && c <= '\u03c9') || c == '\u03F3' || (c >= 'a' && c <= 'z'))
        return true;
      else
        return false;
    }

    public override bool UsesCountrySpecificAlphabet(string str)
    {
      // Yot and accented Greek letters fall outside these ranges, so text whose only Greek
      // characters are such letters returns false. A null string throws.
      foreach (char ch in str)
      {
        if ((ch >= '\u0391' && ch <= '\u03a9') ||
          (ch >= '\u03b1' && ch <= '\u03c9'))
          return true;
      }

      return false;
    }

    #endregion

    public override string NormalizeInputStreetName(string street)
    {
      // Removes the first bracketed part, as NormalizeCityName does, and then normalizes. Unlike
      // the Czech rules, slash-separated numbers are not reduced here.
      if (street.Contains("(") && street.Contains(")"))
      {
        int start = street.IndexOf("(");
        int end = street.IndexOf(")");
        if (end > start)
        {
          street = street.Remove(start, end - start + 1);
        }
      }
      return NormalizeStreetName(street);
    }

    /// <summary>
    /// The house letter is upper-cased with the invariant culture, so 12 and 'a' give "12A" on any
    /// machine. A character that is not a letter is left out.
    /// </summary>
    public override string GetFormattedHouse(int houseNumber, char houseLetter)
    {
      // IsLetter also accepts Greek letters, so 12 and 'β' give "12Β".
      if (IsLetter(houseLetter))
        return houseNumber.ToString() + houseLetter.ToString().ToUpper(CultureInfo.InvariantCulture);
      else
        return houseNumber.ToString();
    }

    #endregion

    public override bool IsPostbox(string streetName)
    {
      // Contains compares ordinally and case-sensitively, so these phrases match only lower-case,
      // accent-free text. A null name throws.
      return streetName.Contains("post-office box")
        || streetName.Contains("po box")
        || streetName.Contains("p o box")
        || streetName.Contains("ταχυδρομικη θυριδα");
    }

    public override string CountryCode
    {
      get
      {
        return "CY";
      }
    }

    /// <summary>
    /// Latin-transcribed Greek comes before Greek script.
    /// </summary>
    public override string[] GetLanguageOrder()
    {
      // A new array is built on each call, so a caller that changes it does not affect later
      // calls.
      string[] languageOrder = new string[2];
      languageOrder[0] = "GRL";
      languageOrder[1] = "GRE";
      return languageOrder;
    }

    public override bool HouseNumberBeforeStreetName
    {
      get
      {
        return false;
      }
    }

    public override void ParseHouseNumber(string house, out int houseNumber, out char houseLetter)
    {
      // Both outputs keep these values when the text has no digit at all.
      houseNumber = -1;
      houseLetter = '\0';
      // search last digit
      for (int i = house.Length - 1; i >= 0; i--)
      {
        // The scan stops at the rightmost digit, so earlier numbers are ignored: in "block 3 no
        // 12" only 12 is read.
        if (IsNumber(house[i]))
        {
          int houseNumberStart = i;
          // search start of house number
          while (houseNumberStart - 1 >= 0 && IsNumber(house[houseNumberStart - 1]))
          {
            houseNumberStart--;
          }

          houseNumber = -1;
          // A digit run too long for an int makes TryParse fail and leaves 0.
          int.TryParse(house.Substring(houseNumberStart, i - houseNumberStart + 1), out houseNumber);

          // search for first letter
          while (i + 1 < house.Length)
          {
            // The first letter anywhere to the right of the number is taken, so "12 b" and "12b"
            // both give 'b'.
            ++i;
            if (IsLetter(house[i]))
            {
              houseLetter = house[i];
              break;
            }
          }
          // Cutting at the number's start leaves only the text before it, which is then checked
          // for a range.
          house = house.Remove(houseNumberStart);

          // A hyphenated range is reduced to its middle number, and the letter is then cleared.
          if (house != "" && house.Contains("-"))
          {
            // For "12-16b": 16 and 'b' are read first, the text left is "12-", and it is cut to
            // "12". That 12 becomes the partner passed to MiddleHouseNumber(16, 12), and the
            // letter is cleared.
            house = house.Remove(house.LastIndexOf('-'));
            i = house.Length - 1;

            // search last digit
            for (; i >= 0; i--)
            {
              // If no digit comes before the last hyphen, as in "a-12", this loop finds nothing
              // and the first number and letter stand.
              if (IsNumber(house[i]))
              {
                // search start of house number
                houseNumberStart = i;
                while (houseNumberStart - 1 >= 0 && IsNumber(house[houseNumberStart - 1]))
                {
                  houseNumberStart--;
                }

                int nextHouseNumber = -1;
                int.TryParse(house.Substring(houseNumberStart, i - houseNumberStart + 1), out nextHouseNumber);
                if (nextHouseNumber > -1)
                {
                  houseNumber = MiddleHouseNumber(houseNumber, nextHouseNumber);
                }
                houseLetter = '\0';
                house = house.Remove(houseNumberStart);
                break;
              }
            }
          }
          // At most one number and one range partner are read.
          return;
        }
      }
    }
  }
}
