/*
 * Supplies Qatar-specific rules to the geocoder's generic country plugin. These are a character
 * filter that deletes apostrophes, filler words dropped from city names, tables pairing street
 * words with abbreviations, Arabic-aware letter tests and house-number parsing. The static
 * constructor builds the lookup dictionaries and the filter that the instance methods share.
 * Street text passes through the filter in NormalizeStreetName, where each finished word goes to
 * the base helper CheckStreetReplace_NoMulti along with the abbreviation tables.
 * NormalizeInputStreetName then strips house and number markers from that result, and no postcode
 * is ever recognized.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using SymeLor.GeoMarketing.Backend.Geocoder;

namespace SymeLor.GeoMarketing.Geocoder.Countries
{
    public class QatarCountryPlugin : GenericCountryPlugin
  {
    #region Constructor

    /// <summary>
    /// Assigned only in the static constructor, which the runtime runs before any instance exists,
    /// so Normalize and NormalizeStreetName use it without a null check.
    /// </summary>
    static private ArabianSpecialCharacterFilter _specialCharFilter;

    static QatarCountryPlugin()
    {
      _StopWords = null;
      _UnspecificWords = null;

      _StopWordsList = new string[] {
            };
      _UnspecificWordsList = new string[] {
                "al",
                "fereej",
                "فريج"
            };

		_OriginalWords = new string[] {"gardens", "road", "street",};

		_Abbreviations = new string[] {"gdns", "rd", "st",};

      _TitleWord = new bool[] {
                        true,
                        true,
                        true,
                    };

      // List entries must be unique, because Dictionary.Add throws on a repeated key, and an
      // exception here leaves the whole type unusable through TypeInitializationException.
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

      // Each key is a character to rewrite and its value is the replacement text; an empty value
      // deletes the character, so names written with and without it normalize alike.
      Dictionary<Char, string> specialCharactersUsages = new Dictionary<char, string>();
      specialCharactersUsages['\''] = ""; //used as hamza
      _specialCharFilter = new ArabianSpecialCharacterFilter(specialCharactersUsages);
    }

    #endregion

    #region Common Country Plugin functionality

    /// <summary>
    /// Lookups use the default ordinal, case-sensitive comparer, so words must already be in the
    /// stored lowercase or Arabic-script form.
    /// </summary>
    static Dictionary<string, bool> _StopWords = null;
    static Dictionary<string, bool> _UnspecificWords = null;

    static string[] _StopWordsList = new string[] { };
    static string[] _UnspecificWordsList = new string[] { "al", "fereej", "فريج" };

	/// <summary>
	/// _OriginalWords, _Abbreviations and _TitleWord are parallel: index i of each describes one
	/// word, e.g. gardens, gdns and true. All three must therefore keep the same length and order.
	/// </summary>
	static string[] _OriginalWords = { "gardens", "road", "street" };
    static string[] _Abbreviations = { "gdns", "rd", "st" };

    static bool[] _TitleWord = { true, true, true, };
    private static Regex NO_NUMBER = new Regex("[^0-9]+", RegexOptions.Compiled | RegexOptions.CultureInvariant);

    #region GenericCountryPlugin Members

    public override string Normalize(string s)
    {
      // Capacity is doubled because the filter maps each char to a string that may be longer than
      // one char; a null s throws here.
      StringBuilder builder = new StringBuilder(2 * s.Length);

      foreach (char ch in _specialCharFilter.ApplyTo(s))
        builder.Append(ch);

      return builder.ToString();
    }

    public override string[] GetCityMainWords(string cityName)
    {
      if (cityName != null)
      {
        cityName = NormalizeCityName(cityName);

        // Split keeps empty entries, so two adjacent separators produce an empty word, which is
        // kept since no list contains it.
        string[] names = cityName.Split(new char[] { ' ', '-' });
        List<string> mainNames = new List<string>();

        for (int i = 0; i < names.Length; i++)
        {
          // A stop word would end the scan and drop itself and everything after it. With the stop
          // list empty that never happens, so only unspecific words are removed: "al wakrah" gives
          // ["wakrah"] if NormalizeCityName leaves it unchanged.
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

    public override bool IsLetter(char c)
    {
      // Accepts ASCII letters plus the Unicode Arabic, Arabic Supplement and both Arabic
      // Presentation Forms blocks.
      if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') ||
        (c >= '\u0600' && c <= '\u06ff') ||
        (c >= '\u0750' && c <= '\u077f') || (c >= '\uFB50' && c <= '\uFDFF') || (c >= '\uFE70' && c <= '\uFEFF'))
        return true;
      else
        return false;
    }

    public override bool IsLowerLetter(char c)
    {
      // Arabic script has no case, so every character in those blocks counts as lowercase, while
      // A-Z does not.
      if ((c >= 'a' && c <= 'z') || (c >= '\u0600' && c <= '\u06ff') ||
        (c >= '\u0750' && c <= '\u077f') || (c >= '\uFB50' && c <= '\uFDFF') || (c >= '\uFE70' && c <= '\uFEFF'))
        return true;
      else
        return false;
    }

    public override bool UsesCountrySpecificAlphabet(string str)
    {
      // Returns true at the first character in an Arabic block; an empty string gives false.
      foreach (char ch in str)
      {
        if ((ch >= '\u0600' && ch <= '\u06ff') ||
          (ch >= '\u0750' && ch <= '\u077f') || (ch >= '\uFB50' && ch <= '\uFDFF') || (ch >= '\uFE70' && ch <= '\uFEFF'))
          return true;
      }

      return false;
    }

    public override string NormalizeStreetName(string street)
    {
      StringBuilder sb = new StringBuilder(2 * street.Length);
      
      int nonLettersCount = 0;

      // nonLettersCount is the length of the current run of non-digit characters. It is passed to
      // CheckStreetReplace_NoMulti at each space, hyphen or digit so the helper can examine that
      // tail of sb before anything else is appended. For "street 5", the space arrives with a
      // count of 6 covering "street".
      foreach (char ch in _specialCharFilter.ApplyTo(street))
      {
        switch (ch)
        {
          case ' ':
          case '-':
            CheckStreetReplace_NoMulti(sb, nonLettersCount, _OriginalWords, _Abbreviations, _TitleWord);
            nonLettersCount = 0;
            // Separators are not copied while the builder is still empty, so leading spaces and
            // hyphens disappear.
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
              // A digit also closes the word, so in "rd5" the tail "rd" is checked with a count of
              // 2 before the 5 is appended.
              CheckStreetReplace_NoMulti(sb, nonLettersCount, _OriginalWords, _Abbreviations, _TitleWord);
              nonLettersCount = 0;
            }
            sb.Append(ch);
            break;
        }
      }

      // The last word has no separator after it, so it is checked once more after the loop.
      CheckStreetReplace_NoMulti(sb, nonLettersCount, _OriginalWords, _Abbreviations, _TitleWord);
      return sb.ToString();
    }

    public override string NormalizeInputStreetName(string street)
    {
      street = NormalizeStreetName(street);
      
      // Each marker is examined only at its first occurrence and is removed only when it starts
      // the text or follows a space; e.g. "house 12 x" becomes "12 x". Matching is case-sensitive.
      int index = street.IndexOf("house ");
      if (index > -1)
      {
        if (index == 0 || street[index - 1].Equals(' '))
        {
          // When the marker ends exactly at the end of the string, everything from the marker on
          // is simply cut off.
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
      
      // "number " is tried only when "no " does not occur anywhere, even if that occurrence lies
      // inside a longer word and was left in place.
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

      // Trim removes the space a cut marker can leave at either end.
      return street.Trim();
    }

    /// <summary>
    /// No text is ever treated as a Qatar postcode, and NormalizePostcode returns an empty string
    /// for every input.
    /// </summary>
    public override bool HasPostcodeFormat(string postcode)
    {
      return false;
    }

    public override string NormalizePostcode(string postcode)
    {
      return string.Empty;
    }

    #endregion

    public override bool IsPostbox(string streetName)
    {
      // These are case-sensitive substring tests, so the name must already be in the listed
      // lowercase or Arabic-script form; any English variant or either Arabic-script phrase marks
      // a postbox.
      return streetName.Contains("post-office box")
        || streetName.Contains("po box")
        || streetName.Contains("p o box")
        || streetName.Contains("علبة البريد")
        || streetName.Contains("صندوق البريد");
    }

    #endregion

    public override string CountryCode
    {
      get
      {
        return "QA";
      }
    }

    public override string[] GetLanguageOrder()
    {
      // A fresh array is built on each call, so a caller that changes it affects no other caller;
      // English comes first.
      string[] languageOrder = new string[2];
      languageOrder[0] = "ENG";
      languageOrder[1] = "ARA";
      return languageOrder;
    }

    public override bool HouseNumberBeforeStreetName
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// The last run of digits becomes the number and the first letter after it becomes the letter,
    /// so "12b" gives 12 and 'b'. If a hyphen precedes that number, the digits before the last
    /// hyphen form the other end of a range. For "12-14b", 14 is found first, then 12, and the
    /// result is MiddleHouseNumber(14, 12) with the letter cleared. With no digit at all, the
    /// outputs stay -1 and '\0'.
    /// </summary>
    public override void ParseHouseNumber(string house, out int houseNumber, out char houseLetter)
    {
      houseNumber = -1;
      houseLetter = '\0';
      // search last digit
      for (int i = house.Length - 1; i >= 0; i--)
      {
        if (IsNumber(house[i]))
        {
          int houseNumberStart = i;
          // search start of house number
          while (houseNumberStart - 1 >= 0 && IsNumber(house[houseNumberStart - 1]))
          {
            houseNumberStart--;
          }

          houseNumber = -1;
          // int.TryParse sets houseNumber to 0 when the digit run overflows an int.
          int.TryParse(house.Substring(houseNumberStart, i - houseNumberStart + 1), out houseNumber);

          // search for first letter
          while (i + 1 < house.Length)
          {
            ++i;
            if (IsLetter(house[i]))
            {
              houseLetter = house[i];
              break;
            }
          }
          // Cuts the string before the number, so the hyphen check below sees only what preceded
          // it.
          house = house.Remove(houseNumberStart);

          if (house != "" && house.Contains("-"))
          {
            house = house.Remove(house.LastIndexOf('-'));
            i = house.Length - 1;

            // search last digit
            for (; i >= 0; i--)
            {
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
          return;
        }
      }
    }

    /// <summary>
    /// District comes first, then city, with ", " between them only when both are present. ("Doha",
    /// "Al Sadd") gives "Al Sadd, Doha", and two empty inputs give "".
    /// </summary>
    public override string FormatCity(string city, string district)
    {
      StringBuilder address = new StringBuilder();

      if (!String.IsNullOrEmpty(district))
      {
        address.Append(district);
      }

      if (!String.IsNullOrEmpty(city))
      {
        if (address.Length > 0)
        {
          address.Append(", ");
        }

        address.Append(city);
      }
      
      return address.ToString();
    }
  }
}
