/*
 * Supplies the Australian rules used by the generic country plug-in: cleaning city and street
 * names, checking and padding four-digit postcodes, spotting postbox text and splitting house
 * numbers. The static constructor runs once, before any instance is used. It builds the word
 * dictionaries and the shared character filter, which Normalize and NormalizeStreetName read every
 * character through. City text is trimmed of bracketed parts, normalized, split and filtered
 * against the dictionaries. Street words are rewritten through CheckStreetReplace_NoMulti using
 * three index-aligned tables, and house strings are parsed from their last digit run backwards.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SymeLor.GeoMarketing.Backend.Geocoder;
using System.Text.RegularExpressions;

namespace SymeLor.GeoMarketing.Geocoder.Countries
{
  public class AustraliaCountryPlugin : GenericCountryPlugin
  {
    private static SpecialCharacterFilter _specialCharFilter = null;

     #region StopWordList
    /// <summary>
    /// Filled by the static constructor from the two lists below; the default comparer is
    /// case-sensitive, so only tokens spelled exactly as listed, here all lowercase, match.
    /// </summary>
    private static Dictionary<string, bool> _StopWords = null;
    private static Dictionary<string, bool> _UnspecificWords = null;

    /// <summary>
    /// Empty, so GetCityMainWords never stops early and always scans the whole name.
    /// </summary>
    private static string[] _StopWordsList = new string[] { };
    /// <summary>
    /// Words dropped when picking a city's main words, e.g. "north bondi beach" keeps only "bondi".
    /// </summary>
    private static string[] _UnspecificWordsList = new string[] { 
"bay",
"beach",
"bridge",
"brook",
"camp",
"cape",
"central",
"coast",
"cove",
"creek",
"downs",
"east",
"estate",
"farm",
"flat",
"forest",
"glen",
"grove",
"harbour",
"heights",
"heads",
"head",
"hills",
"hill",
"island",
"lagoon",
"lakes",
"lake",
"little",
"lower",
"main",
"mountains",
"mountain",
"mount",
"new",
"north",
"old",
"park",
"peninsula",
"plains",
"plain",
"point",
"port",
"region",
"river",
"rocks",
"road",
"saint",
"southern",
"south",
"spring",
"st",
"swamp",
"the",
"town",
"upper",
"vale",
"valley",
"view",
"village",
"western",
"west"
                                            };



    #endregion

    /// <summary>
    /// Pairs by index with _Abbreviations and _TitleWord, so all three arrays must keep the same
    /// length and order; e.g. "street" sits at the same index as "st", and both "center" and
    /// "centre" pair with "ctr".
    /// </summary>
    private static string[] _OriginalWords = new string[]
                                                 {
                                                   "alley",
"arcade",
"avenue",
"boulevard",
"bridge",
"bypass",
"causeway",
"center",
"centre",
"chase",
"circle",
"close",
"corner",
"court",
"cove",
"crescent",
"crest",
"dale",
"drive",
"east",
"expressway",
"extension",
"freeway",
"gardens",
"garden",
"glen",
"green",
"grove",
"heights",
"highway",
"hill",
"junction",
"key",
"lane",
"motorway",
"north",
"parkway",
"passage",
"place",
"plaza",
"point",
"port",
"rest",
"ridge",
"road",
"route",
"south",
"square",
"street",
"terrace",
"track",
"trail",
"underpass",
"view",
"vista",
"walk",
"way",
"west"
                                                 };


    private static string[] _Abbreviations = new string[]
                                                 {
                                                   "aly",
"arc",
"ave",
"blvd",
"brdge",
"byp",
"cswy",
"ctr",
"ctr",
"ch",
"cir",
"cl",
"cor",
"ct",
"cv",
"cres",
"crst",
"dl",
"dr",
"e",
"expy",
"ext",
"fwy",
"gdns",
"gdn",
"gln",
"grn",
"grv",
"hts",
"hwy",
"hl",
"jct",
"ky",
"ln",
"mtwy",
"n",
"pkwy",
"psge",
"pl",
"plz",
"pt",
"prt",
"rst",
"rdg",
"rd",
"rte",
"s",
"sq",
"st",
"ter",
"trk",
"trl",
"upas",
"vw",
"vis",
"wk",
"wy",
"w"
                                                 };


    /// <summary>
    /// One flag per _OriginalWords index, all true here; CheckStreetReplace_NoMulti receives it
    /// together with the other two tables.
    /// </summary>
    private static bool[] _TitleWord = new bool[]{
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
true,
true,
true,
true,
true,
true,
true,
true,
true,
true
                                                 };

    /// <summary>
    /// Matches each run of characters outside 0-9, so Replace with "" keeps only ASCII digits, e.g.
    /// "NSW 2000" becomes "2000".
    /// </summary>
    protected static Regex NO_NUMBER = new Regex("[^0-9]+", RegexOptions.Compiled | RegexOptions.CultureInvariant);
    /// <summary>
    /// Dictionary.Add throws on a repeated key, so a duplicate in either list would make the type
    /// initializer fail.
    /// </summary>
    static AustraliaCountryPlugin()
    {
      int i = 0;
      _StopWords = new Dictionary<string, bool>();
      for (i = 0; i < _StopWordsList.Length; i++)
      {
        _StopWords.Add(_StopWordsList[i], true);
      }
      _UnspecificWords = new Dictionary<string, bool>();
      for (i = 0; i < _UnspecificWordsList.Length; i++)
      {
        _UnspecificWords.Add(_UnspecificWordsList[i], true);
      }

      // One character code maps to an empty string, so the filter drops that character from every
      // name it handles.
      Dictionary<char, string> specialCharacterDictionary = new Dictionary<char, string>();
      specialCharacterDictionary[(char)0x27] = "";
     
      _specialCharFilter = new SymeLor.GeoMarketing.Backend.Geocoder.SpecialCharacterFilter(specialCharacterDictionary);
    }

    public override string Normalize(string s)
    {
      StringBuilder sb = new StringBuilder(2 * s.Length);

      foreach (char c in _specialCharFilter.ApplyTo(s))
        sb.Append(c);

      return sb.ToString();
    }

    /// <summary>
    /// Normalize the city name
    /// </summary>
    /// <param name="cityName"></param>
    /// <returns></returns>
    public override string NormalizeCityName(string cityName)
    {
      // Removes only the first "(" through the first ")" inclusive, and only if "(" comes first:
      // "Sydney (NSW)" becomes "Sydney " with its trailing space kept.
      if (cityName.Contains("(") && cityName.Contains(")"))
      {
        int pos_open = cityName.IndexOf("(");
        int pos_close = cityName.IndexOf(")");
        if (pos_open < pos_close)
        {
          cityName = cityName.Remove(pos_open, pos_close - pos_open + 1);
        }
      }
      return Normalize(cityName);
    }

    /// <summary>
    /// Return a list of city main words
    /// </summary>
    /// <param name="cityName"></param>
    /// <returns></returns>
    public override string[] GetCityMainWords(string cityName)
    {
      // Null gives an empty array; otherwise everything from the first "/" is cut, e.g.
      // "Albury/Wodonga" keeps "Albury".
      if (cityName != null)
      {
        if (cityName.Contains("(") && cityName.Contains(")"))
        {
          int pos_open = cityName.IndexOf("(");
          int pos_close = cityName.IndexOf(")");
          if (pos_open < pos_close)
          {
            cityName = cityName.Remove(pos_open, pos_close - pos_open + 1);
          }
        }
        if (cityName.Contains("/"))
        {
          cityName = cityName.Remove(cityName.IndexOf("/"));
        }
        cityName = NormalizeCityName(cityName);

        // Split keeps empty entries, so doubled separators or a trailing space left by a removed
        // bracket give empty tokens, which pass both lookups and end up in the result.
        string[] citySplit = cityName.Split(new char[] { ' ', '-' });

        List<string> citySplitAustralia = new List<string>();

        for (int i = 0; i < citySplit.Length; i++)
        {
          // A stop word would end the scan and discard itself and every later word.
          if (_StopWords.ContainsKey(citySplit[i]))
          {
            break;
          }
         
          if (!_UnspecificWords.ContainsKey(citySplit[i]))
          {
            citySplitAustralia.Add(citySplit[i]);
          }
        }
        return citySplitAustralia.ToArray();
      }
      return new string[] { };
    }


    /// <summary>
    /// X first characters of a name that should not be fuzzy
    /// </summary>
    /// <returns></returns>
    public override int GetNonFuzzyLength()
    {
      return 2;
    }



    /// <summary>
    /// Normalize the postcode
    /// </summary>
    /// <param name="postcode"></param>
    /// <returns></returns>
    public override string NormalizePostcode(string postcode)
    {
      if (string.IsNullOrEmpty(postcode))
      {
        return string.Empty;
      }

      postcode = NO_NUMBER.Replace(postcode, "");

      if (string.IsNullOrEmpty(postcode))
      {
        return "";
      }

      // Four digits pass unchanged, three get one leading zero ("800" becomes "0800"), and any
      // other count yields an empty string.
      if (postcode.Length != 4)
      {
        if (postcode.Length == 3)
          postcode = "0" + postcode;
        else
          postcode = string.Empty;
      }
      return postcode;
    }

    /// <summary>
    /// Does the postcode have the right format?
    /// </summary>
    /// <param name="postcode"></param>
    /// <returns></returns>
    public override bool HasPostcodeFormat(string postcode)
    {
      // The raw input must already be exactly four characters, all digits: "0800" passes, "800"
      // fails on length, and "A800" fails because stripping leaves three; nothing is padded here.
      if (string.IsNullOrEmpty(postcode) || postcode.Length != 4)
        return false;

      postcode = NO_NUMBER.Replace(postcode, "");

      if (postcode.Length != 4)
        return false;

      return true;
    }

    /// <summary>
    /// Normalize street name
    /// </summary>
    /// <param name="street"></param>
    /// <returns></returns>
    public override string NormalizeStreetName(string street)
    {
      // partLength counts the characters of the word currently at the end of sb, so each
      // CheckStreetReplace_NoMulti call is handed that word's length with the three tables.
      StringBuilder sb = new StringBuilder(2 * street.Length);
      int partLength = 0;

      foreach (char c in _specialCharFilter.ApplyTo(street))
      {

        switch (c)
        {
          // A space or hyphen closes the current word and is appended only when sb already holds
          // text, so leading separators are dropped.
          case ' ':
          case '-':
            CheckStreetReplace_NoMulti(sb, partLength, _OriginalWords, _Abbreviations, _TitleWord);
            partLength = 0;
            if (sb.Length > 0 || IsNumber(c))
              sb.Append(c);
            break;
          default:
            // A digit also closes the word before it and is always appended; digits never count
            // towards partLength, so in "12a" only "a" is passed on as a word.
            if (IsNumber(c))
            {
              CheckStreetReplace_NoMulti(sb, partLength, _OriginalWords, _Abbreviations, _TitleWord);
              partLength = 0;
              if (sb.Length > 0 || IsNumber(c))
                sb.Append(c);
            }
            else
            {
              partLength++;
              sb.Append(c);
            }
            break;
        }
      }
      // The last word has no separator after it, so it is handed over here; a trailing separator
      // in the input stays.
      CheckStreetReplace_NoMulti(sb, partLength, _OriginalWords, _Abbreviations, _TitleWord);
      return sb.ToString();

    }

    /// <summary>
    /// normalize input street name
    /// </summary>
    /// <param name="street"></param>
    /// <returns></returns>
    public override string NormalizeInputStreetName(string street)
    {
      if (street.Contains("(") && street.Contains(")"))
      {
        int pos_open = street.IndexOf("(");
        int pos_close = street.IndexOf(")");
        if (pos_close > pos_open)
        {
          street = street.Remove(pos_open, pos_close - pos_open + 1);
        }
      }
      return NormalizeStreetName(street);
    }
    /// <summary>
    /// Format the city name in an ERP acceptable way
    /// </summary>
    /// <param name="postcode"></param>
    /// <param name="cityName"></param>
    /// <param name="districtName"></param>
    /// <returns></returns>
    public override string FormatCity(string postcode, string cityName, string districtName)
    {
      // Puts the postcode after the district and city with one space: ("2000", "Sydney", "The
      // Rocks") gives "The Rocks, Sydney 2000"; empty parts add no separator.
      StringBuilder sb = new StringBuilder();
      string cityD = FormatCity(cityName, districtName);
      if (!string.IsNullOrEmpty(cityD))
      {
        sb.Append(cityD);
      }
      if (!string.IsNullOrEmpty(postcode))
      {
        if (sb.Length > 0)
          sb.Append(" ");
        sb.Append(postcode);
      }

      return sb.ToString();
    }

    /// <summary>
    /// Format the city name in an ERP acceptable way
    /// </summary>
    /// <param name="city"></param>
    /// <param name="district"></param>
    /// <returns></returns>
    public override string FormatCity(string city, string district)
    {
      StringBuilder sb = new StringBuilder();
      if (!string.IsNullOrEmpty(district))
      {
        sb.Append(district);
      }
      if (!string.IsNullOrEmpty(city))
      {
        if (sb.Length > 0)
          sb.Append(", ");
        sb.Append(city);
      }

      return sb.ToString();
    }

    /// <summary>
    /// Check if the street can be a postbox
    /// </summary>
    /// <param name="streetName"></param>
    /// <returns></returns>
    public override bool IsPostbox(string streetName)
    {
      // Case-sensitive substring tests, so only lowercase text matches, and the phrase may appear
      // anywhere in the name.
      return streetName.Contains("post-office box") ||
        streetName.Contains("po box") ||
        streetName.Contains("p o box") ||
        streetName.Contains("private bag") ||
        streetName.Contains("pigeon hole") ||
        streetName.Contains("pigeonhole");
    }

    /// <summary>
    /// TwoLetter Country Code
    /// </summary>
    public override string CountryCode
    {
      get { return "AU"; }
    }

    /// <summary>
    /// True if the house number comes before street name
    /// </summary>
    /// <returns></returns>
    public override bool HouseNumberBeforeStreetName
    {
      get { return true; }
    }

    /// <summary>
    /// Parse a house number
    /// </summary>
    /// <param name="house"></param>
    /// <param name="houseNumber"></param>
    /// <param name="houseLetter"></param>
    public override void ParseHouseNumber(string house, out int houseNumber, out char houseLetter)
    {
      houseNumber = -1;
      houseLetter = '\0';
      // Starts at the last digit and walks left to the start of its run, so only the last number
      // is taken: "unit 3/12" gives 12 and no letter.
      for (int i = house.Length - 1; i >= 0; i--)
      {
        if (IsNumber(house[i]))
        {
          int start = i;
          while (start > 0)
          {
            if (!IsNumber(house[start - 1]))
              break;
            start--;
          }
          houseNumber = -1;
          // A run too long for an int makes TryParse fail and leaves houseNumber at 0.
          int.TryParse(house.Substring(start, i - start + 1), out houseNumber);
          // Takes the first character after the run that IsLetter accepts, not only the one right
          // after it.
          while (i + 1 < house.Length)
          {
            i++;
            if (IsLetter(house[i]))
            {
              houseLetter = house[i];
              break;
            }
          }

          house = house.Remove(start);

          // A hyphen before the number marks a range: the text up to the last hyphen is searched
          // for its last digit run, both numbers go to MiddleHouseNumber and the letter is
          // cleared, e.g. "12-16a" passes 16 and 12.
          if (house != "" && house.Contains("-"))
          {
            house = house.Remove(house.LastIndexOf('-'));
            for (i = house.Length - 1; i >= 0; i--)
            {
              if (IsNumber(house[i]))
              {
                start = i;
                while (start > 0 && IsNumber(house[start - 1]))
                  start--;
                int houseNumber2 = -1;
                int.TryParse(house.Substring(start, i - start + 1), out houseNumber2);
                if (houseNumber2 > -1)
                  houseNumber = MiddleHouseNumber(houseNumber, houseNumber2);
                houseLetter = '\0';
                house = house.Remove(start);
                break;
              }
            }
          }
          break;
        }
      }
    }
    public AustraliaCountryPlugin()
    {
    }
  }
}
