/*
 * Supplies Romania-specific rules to the geocoder's generic country plugin. These are folding of
 * Romanian diacritics to plain Latin letters, filler words dropped from city names, tables pairing
 * street and building words with abbreviations, six-digit postcode checks and house-number
 * parsing. The static constructor builds the lookup dictionaries and the character filter shared
 * by Normalize and NormalizeStreetName. City and input street names first lose a parenthesized
 * part, and city names also lose anything after a slash, before normalization. NormalizeStreetName
 * hands each finished word to the base helper CheckStreetReplace_NoMulti with the abbreviation
 * tables, and NormalizeInputStreetName then strips number markers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using SymeLor.GeoMarketing.Backend.Geocoder;

namespace SymeLor.GeoMarketing.Geocoder.Countries
{
  public class RomaniaCountryPlugin : GenericCountryPlugin
  {
    /// <summary>
    /// Assigned only in the static constructor, which runs before any instance exists, so the
    /// normalizers use it without a null check.
    /// </summary>
    static private Backend.Geocoder.SpecialCharacterFilter _specialCharFilter;

    #region Constructor

    static RomaniaCountryPlugin()
    {
      _StopWords = null;
      _UnspecificWords = null;

      _StopWordsList = new string[] {
            };
      _UnspecificWordsList = new string[] {
                "sectorul",
                "de"
            };
      // This array is parallel to _Abbreviations and _TitleWord by index, so several long forms
      // can share one abbreviation: sosea and soseaua both pair with sos. All three arrays must
      // keep their 16 entries aligned.
      _OriginalWords = new string[]
      {
                "strada",
                "sosea",
                "soseaua",
                "bulevardul",
                "calea",
                "comuna",
                "etaj",
                "drumul",
                "drum",
                "bloc",
                "apartamente",
                "apartament",
                "aleea",
                "alee",
                "fundatura",
                "intrarea",
            };

      _Abbreviations = new string[]
            {
                "str",
                "sos",
                "sos",
                "bd",
                "cal",
                "com",
                "et",
                "dr",
                "dr",
                "bl",
                "ap",
                "ap",
                "al",
                "al",
                "fnd",
                "intr",
            };

      _TitleWord = new bool[] {                 
                        true,
                        true,
                        true,
                        true,
                        true,
                        true,
                        true,
                        true,
                        true,
                        true,
                        true,
                        true,
                        true,
                        true,
                        true,
                        true,
                    };

      // Dictionary.Add throws on a repeated key, which would leave the type unusable, so list
      // entries must be unique.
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
      // Circumflex and breve vowels fold to plain a and i, so spellings with and without
      // diacritics compare equal.
      specialCharactersUsages['Â'] = "a";
      specialCharactersUsages['â'] = "a";
      specialCharactersUsages['Ă'] = "a"; 
      specialCharactersUsages['ă'] = "a";
      specialCharactersUsages['Î'] = "i"; 
      specialCharactersUsages['î'] = "i";
      specialCharactersUsages['Ş'] = "s"; 
      specialCharactersUsages['ş'] = "s";
      specialCharactersUsages['Ţ'] = "t"; 
      specialCharactersUsages['ţ'] = "t";     
      // These are the comma-below forms of S, s, T and t; together with the cedilla forms above,
      // text using either convention folds to the same plain letters.
      specialCharactersUsages['\u0218'] = "s";
      specialCharactersUsages['\u0219'] = "s";
      specialCharactersUsages['\u021A'] = "t";
      specialCharactersUsages['\u021B'] = "t";
      _specialCharFilter = new Backend.Geocoder.SpecialCharacterFilter(specialCharactersUsages);
    }

    #endregion

    #region Common Country Plugin functionality

    /// <summary>
    /// Lookups use the default ordinal, case-sensitive comparer, so words must match the stored
    /// lowercase forms exactly.
    /// </summary>
    static Dictionary<string, bool> _StopWords = null;
    static Dictionary<string, bool> _UnspecificWords = null;
    static string[] _StopWordsList = new string[] { };
    static string[] _UnspecificWordsList = new string[] { "sectorul", "de" };

	static string[] _OriginalWords = { "strada", "sosea", "soseaua", "bulevardul", "calea", "comuna", "etaj", "drumul", "drum", "bloc", "apartamente", "apartament", "aleea", "alee", "fundatura", "intrarea",};

	static string[] _Abbreviations = {"str","sos","sos", "bd","cal","com","et","dr","dr","bl", "ap", "ap", "al", "al", "fnd", "intr",};

	static bool[] _TitleWord = {true,true,true,true,true,true,true,true,true,true,true,true,true,true,true,true, };
    
    /// <summary>
    /// Matches any run of characters other than ASCII 0-9, so replacing matches with "" keeps only
    /// the digits.
    /// </summary>
    private static Regex NO_NUMBER = new Regex("[^0-9]+", RegexOptions.Compiled | RegexOptions.CultureInvariant);
    
    #region GenericCountryPlugin Members

    public override string[] GetCityMainWords(string cityName)
    {
      if (cityName != null)
      {
        // Only the first '(' and the first ')' are used, and only when '(' comes first: "Izvoru
        // (Arges)" becomes "Izvoru ".
        if (cityName.Contains("(") && cityName.Contains(")"))
        {
          int start = cityName.IndexOf("(");
          int end = cityName.IndexOf(")");
          if (start < end)
          {
            cityName = cityName.Remove(start, end - start + 1);
          }
        }

        // Everything from the first slash on is dropped, so only the first of several names
        // separated by '/' remains.
        if (cityName.Contains("/"))
        {
          cityName = cityName.Remove(cityName.IndexOf("/"));
        }

        cityName = NormalizeCityName(cityName);

        string[] names = cityName.Split(new char[] { ' ', '-' });
        List<string> mainNames = new List<string>();

        for (int i = 0; i < names.Length; i++)
        {
          // "sectorul" and "de" are skipped wherever they appear, and the empty stop list never
          // ends the loop early.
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

    public override int GetNonFuzzyLength()
    {
      return 2;
    }

    public override bool HasPostcodeFormat(string postcode)
    {
      // A postcode is valid only when the raw text is exactly six characters and all six are
      // digits: "010011" passes, while "01001a" strips to five digits and fails.
      if (String.IsNullOrEmpty(postcode) || postcode.Length != 6)
        return false;
      postcode = NO_NUMBER.Replace(postcode, "");
      if (postcode.Length != 6)
        return false;

      return true;
    }

    public override string NormalizePostcode(string postcode)
    {
      if (String.IsNullOrEmpty(postcode))
        return String.Empty;
      // Non-digits are stripped first, so "RO-010011" becomes "010011". Five digits are
      // left-padded with a zero ("10011" becomes "010011"), and any other length gives "".
      postcode = NO_NUMBER.Replace(postcode, "");
      if (postcode.Length != 6)
      {
        if (postcode.Length == 5)
          postcode = postcode.PadLeft(6, '0');
        else
          postcode = "";
      }

      return postcode;
    }

    public override string Normalize(string s)
    {
      // Capacity is doubled because the filter maps each char to a string; a null s throws here.
      StringBuilder builder = new StringBuilder(2 * s.Length);

      foreach (char ch in _specialCharFilter.ApplyTo(s))
        builder.Append(ch);

      return builder.ToString();
    }


    public override string NormalizeStreetName(string street)
    {
      StringBuilder sb = new StringBuilder(2 * street.Length);

      // nonLettersCount counts the non-digit characters of the word in progress and tells
      // CheckStreetReplace_NoMulti how long a tail of sb to examine. For "strada 3", the space
      // arrives with a count of 6.
      int nonLettersCount = 0;

      foreach(char ch in _specialCharFilter.ApplyTo(street))
      {
        switch (ch)
        {
          case ' ':
          case '-':
            CheckStreetReplace_NoMulti(sb, nonLettersCount, _OriginalWords, _Abbreviations, _TitleWord);
            nonLettersCount = 0;
            // Separators are not copied while the builder is still empty, so leading spaces and
            // hyphens vanish.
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
              // A digit closes the word too, so "bl4" has "bl" checked with a count of 2 before
              // the 4 is added.
              CheckStreetReplace_NoMulti(sb, nonLettersCount, _OriginalWords, _Abbreviations, _TitleWord);
              nonLettersCount = 0;
            }
            sb.Append(ch);
            break;
        }
      }
      
      // The final word has no separator after it, so it is checked here after the loop.
      CheckStreetReplace_NoMulti(sb, nonLettersCount, _OriginalWords, _Abbreviations, _TitleWord);

      return sb.ToString();
    }

    public override string NormalizeInputStreetName(string street)
    {
      // The parenthesized part goes before normalization, using only the first '(' and first ')'
      // and only when they appear in that order.
      if (street.Contains("(") && street.Contains(")"))
      {
        int start = street.IndexOf("(");
        int end = street.IndexOf(")");
        if (end > start)
        {
          street = street.Remove(start, end - start + 1);
        }
      }
      street = NormalizeStreetName(street);
      
      // "numar " and then "nr " are each examined at their first occurrence and removed when they
      // start the text or follow a space, so "lipscani nr 5" becomes "lipscani 5". Matching is
      // case-sensitive.
      int index = street.IndexOf("numar ");
      if (index > -1)
      {
        if (index == 0 || street[index - 1].Equals(' '))
        {
          // When the marker ends the string, everything from the marker on is cut off.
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
      
      index = street.IndexOf("nr ");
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

      return street.Trim();
    }

    #endregion

    public override bool IsPostbox(string streetName)
    {
      // These are case-sensitive substring tests, so the name must already be lowercase to match
      // any of these postbox phrases.
      return streetName.Contains("postfata")
          || streetName.Contains("post office box")
          || streetName.Contains("po box")
          || streetName.Contains("p o box")
          || streetName.Contains("postfach");
    }

    #endregion

    public override string CountryCode
    {
      get
      {
        return "RO";
      }
    }

    public override bool HouseNumberBeforeStreetName
    {
      get
      {
        return false;
      }
    }

    /// <summary>
    /// The last digit run becomes the number and the first letter after it the letter, so "7b"
    /// gives 7 and 'b'. In "3a-5", 5 is found first; the text before the last hyphen, "3a", then
    /// yields 3, the result becomes MiddleHouseNumber(5, 3), and the letter is cleared. Without
    /// digits, the outputs stay -1 and '\0'.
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
          house = house.Remove(houseNumberStart);

          // Only the text before the last remaining hyphen is searched, and its last digit run
          // becomes the other end of the range.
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
  }
}
