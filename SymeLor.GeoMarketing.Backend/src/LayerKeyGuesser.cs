/*
 * Guesses a layer key, language and version year from a free-text layer name, and turns a layer
 * key into metadata entries. Analyze lowercases the name, takes the first year from GetVersion,
 * finds a country by substring, then takes the first matching keyword from that country's list or
 * from the shared "*" list, and fills the key template's {S} and {C} slots; BuildCityKey can then
 * replace size-class keys. FillMetadata calls Analyze only when "LayerKey" or "LayerLanguage" is
 * missing, splits the key on '.', and adds only metadata keys not already present. The static
 * tables are loaded once from two embedded tab-separated resources on the first Analyze call.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Reflection;

using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{

    /// <summary>
    /// Guesses the best fitting layerkey, version et cetera from a given layer name. Useful for layer import.
    /// </summary>
    public static class LayerKeyGuesser
    {
        /// <summary>
        /// Analyzes a layer name and returns a best-fit-guess for all available variables.
        /// </summary>
        /// <param name="layerName">Name of the layer to be analyzed</param>
        /// <returns>Full information about the given layer</returns>
        public static Result Analyze(string layerName)
        {
            // The tables are built lazily here, so FillMetadata reaches them only through its
            // Analyze call; GetVersion and BuildCityKey never need them.
            if (!_initialized)
                Initialize();
            Result result = new Result();

            // Runs of whitespace collapse to one space and the name is lowercased, so keywords and
            // country patterns, which Initialize also lowercases, match regardless of case or
            // spacing; a null name throws here.
            layerName = MULTISPACE_REGEX.Replace(layerName, " ").ToLowerInvariant();

            result.Version = GetVersion(layerName);

            string country = null;
            // The first entry in table order whose pattern is a substring wins, so a short pattern
            // listed early can hide a longer one listed later.
            foreach(KeyValuePair<string, string> pair in _countryList)
                if(layerName.Contains(pair.Key))
                {
                    country = pair.Value;
                    break;
                }

            bool found = false;
            // The country's own keywords are tried first; if none match, or no country was found,
            // the shared "*" list is the fallback, again first match wins.
            if (country != null && _keywordList.ContainsKey(country))
            {
                foreach (LayerKeyword kw in _keywordList[country]) {
                    if (layerName.Contains(kw.Keyword))
                    {
                        result.LayerKey = kw.LayerKey;
                        result.Language = kw.Language;
                        found = true;
                        break;
                    }
                }
            }

            if (!found)
            {
                foreach (LayerKeyword kw in _keywordList["*"])
                {
                    if (layerName.Contains(kw.Keyword))
                    {
                        result.LayerKey = kw.LayerKey;
                        result.Language = kw.Language;
                        found = true;
                        break;
                    }
                }
            }

            if (found)
            {
                // Ordinal string comparison of four-digit years: "2007" or later selects the "TA"
                // source prefix, earlier or missing years select "SymeLor".
                if (result.Version != null && result.Version.CompareTo("2007") >= 0)
                    result.LayerKey = result.LayerKey.Replace("{S}", "TA");
                else
                    result.LayerKey = result.LayerKey.Replace("{S}", "SymeLor");
                if (country != null)
                {
                    result.LayerKey = result.LayerKey.Replace("{C}", country);
                    // KeyComplete is set only when a country filled the {C} slot; without a
                    // country the slot is emptied, leaving a key like "SymeLor..06.03".
                    result.KeyComplete = true;
                }
                else
                    result.LayerKey = result.LayerKey.Replace("{C}", "");

                // Only these two size-class endings are refined from city-size phrases in the
                // name; if no phrase matches, BuildCityKey returns the key unchanged.
                if (result.LayerKey.EndsWith(".06.03") || result.LayerKey.EndsWith(".06.05"))
                    result.LayerKey = BuildCityKey(layerName, country, result.LayerKey);
            }
            else if (country != null)
                result.LayerKey = "." + country;

            return result;
        }

        
        /// <summary>
        /// Matches a range like " 5k - 10k" or " 5.000 - 10.000": values are in thousands, the
        /// ".000" or "k" suffix is required on both ends, and the range must follow a space and end
        /// at a space or the end of the name.
        /// </summary>
        static readonly Regex FROM_TO_CITYSIZE_REGEX = new Regex(@"(?<=\s)([0-9]{1,3}(?:[.,][0-9]{3})*)(?:[.,]000|K|k)\s*-\s*([0-9]{1,3}(?:[.,][0-9]{3})*)(?:[.,]000|K|k)(?=(?:\s|$))", RegexOptions.CultureInvariant | RegexOptions.Compiled);

        /// <summary>
        /// Matches "unter", "under" or "&lt;" before one size in thousands, such as "under 10k".
        /// </summary>
        static readonly Regex UNDER_CITYSIZE_REGEX = new Regex(@"(?:unter\s+|under\s+|\<\s*)([0-9]{1,3}(?:[.,][0-9]{3})*)(?:[.,]000|K|k)(?=(?:\s|$))", RegexOptions.CultureInvariant | RegexOptions.Compiled);

        /// <summary>
        /// Matches "über", "ueber", "over" or "&gt;" before one size in thousands, such as "over
        /// 100.000".
        /// </summary>
        static readonly Regex OVER_CITYSIZE_REGEX = new Regex(@"(?:über\s+|ueber\s+|over\s+|\>\s*)([0-9]{1,3}(?:[.,][0-9]{3})*)(?:[.,]000|K|k)(?=(?:\s|$))", RegexOptions.CultureInvariant | RegexOptions.Compiled);


        /// <summary>
        /// Builds the ".06.03.<city size>" or ".06.05.<city size>" layer key
        /// </summary>
        /// <param name="layerName">Name of the layer to be checked for appropriate variables</param>
        /// <param name="country">Country abbreviation</param>
        /// <param name="origKey">Previously identified country/class part of the layerkey</param>
        /// <returns>The complete layer key</returns>
        public static string BuildCityKey(string layerName, string country, string origKey)
        {
            // A null country leaves an empty country part, giving a key with two adjacent dots.
            if (country == null)
                country = "";
            // Range, then under, then over is tried; the first form that matches decides, and a
            // size of at most 10 thousand selects ".06.03", anything larger ".06.05".
            Match match;
            match = FROM_TO_CITYSIZE_REGEX.Match(layerName);
            if (match.Success)
            {
                // Group separators are stripped before parsing: "1.500k" gives 1500. Example " 5k
                // - 10k" gives a=5, b=10, entry "5_10K", and since b is 10 the key ends
                // ".06.03.5_10K".
                int a = int.Parse(match.Groups[1].Value.Replace(",", "").Replace(".", ""));
                int b = int.Parse(match.Groups[2].Value.Replace(",", "").Replace(".", ""));
                string entry = (a + "_" + b + "K");
                // Only the upper bound of the range picks the class, so "5k - 20k" gives
                // ".06.05.5_20K".
                if (b <= 10)
                    return "SymeLor." + country + ".06.03." + entry;
                else
                    return "SymeLor." + country + ".06.05." + entry;
            }
            else
            {
                match = UNDER_CITYSIZE_REGEX.Match(layerName);
                if (match.Success)
                {
                    int a = int.Parse(match.Groups[1].Value.Replace(",", "").Replace(".", ""));
                    string entry = (a + "K");
                    if (a <= 10)
                        return "SymeLor." + country + ".06.03." + entry;
                    else
                        return "SymeLor." + country + ".06.05." + entry;
                }
                else
                {
                    match = OVER_CITYSIZE_REGEX.Match(layerName);
                    if (match.Success)
                    {
                        int a = int.Parse(match.Groups[1].Value.Replace(",", "").Replace(".", ""));
                        // The "o_" prefix marks an open upper range: "over 50k" gives entry
                        // "o_50K" and, with 50 above 10, the ".06.05" class.
                        string entry = ("o_" + a + "K");
                        if (a <= 10)
                            return "SymeLor." + country + ".06.03." + entry;
                        else
                            return "SymeLor." + country + ".06.05." + entry;
                    }
                }
            }

            return origKey;
        }

        /// <summary>
        /// Takes a four-digit 19xx or 20xx value not touching other digits, so "roads 2008" yields
        /// "2008" while "12008" yields nothing.
        /// </summary>
        static readonly Regex YEAR_REGEX = new Regex(@"(?<![0-9])((?:19|20)[0-9]{2})(?![0-9])", RegexOptions.CultureInvariant | RegexOptions.Compiled);
        static readonly Regex MULTISPACE_REGEX = new Regex(@"\s+", RegexOptions.CultureInvariant | RegexOptions.Compiled);

        /// <summary>
        /// Extracts the (assumed) version year from the given layer name
        /// </summary>
        /// <param name="layerName">Name of the layer to be analyzed</param>
        /// <returns>The year part of the layer name; null if no appropriate part found</returns>
        public static string GetVersion(string layerName)
        {
            // Only the first qualifying year in the name is returned.
            Match match = YEAR_REGEX.Match(layerName);
            if (match.Success)
                return match.Value;
            return null;
        }

        /// <summary>
        /// Guesses the none-given metadata key-value-pairs and adds them to the given dictionary.
        /// Already existing keys will not be overwritten! ("LayerKey" and "LayerLanguage" are required, 
        /// need to be given if cannot be figured out automatically)
        /// </summary>
        /// <param name="layerName">Layer name as which the layer shall be added</param>
        /// <param name="metadata">Metadata dictionary of the layer</param>
        public static void FillMetadata(string layerName, IDictionary<string, string> metadata)
        {
            // Each value stays null unless the key has enough dot-separated parts, and null values
            // are never written.
            string subtype = null, scale = null, country = null, domain = null, source = null;
            Result res = new Result();
            // Analyze runs if either required key is missing; a caller-given LayerKey still wins
            // over the guessed key, while language and version come from the guess.
            if (!metadata.ContainsKey("LayerKey") || !metadata.ContainsKey("LayerLanguage"))
            {
                res = Analyze(layerName);
                if (metadata.ContainsKey("LayerKey"))
                {
                    res.LayerKey = metadata["LayerKey"];
                    res.KeyComplete = true;
                }
            }
            else
            {
                // Both required keys are given, so no guessing is done except reading the version
                // year from the name when "LayerVersion" is absent.
                res.LayerKey = metadata["LayerKey"];
                res.KeyComplete = true;
                res.Language = metadata["LayerLanguage"];
                if (metadata.ContainsKey("LayerVersion"))
                    res.Version = metadata["LayerVersion"];
                else
                    res.Version = GetVersion(layerName);
            }

            if (res.LayerKey != null)
            {
                string toSplit = res.LayerKey;
                // Anything after the first '/' is ignored when splitting the key into parts.
                if (toSplit.Contains("/")) toSplit = toSplit.Substring(0, toSplit.IndexOf('/'));
                string[] parts = toSplit.Split('.');
                if (parts.Length > 1)
                {
                    // Only the two known source prefixes set a source; any other first part leaves
                    // it null.
                    switch(parts[0].ToLowerInvariant())
                    {
                        case "symelor":
                            source = "SymeLor GeoMarketing GmbH";
                            break;
                        case "ta":
                            source = "TomTom International BV";
                            break;
                    }
                    // A key from Analyze with no country, like "SymeLor..06.03", gives an empty
                    // country here, which is still written.
                    country = parts[1].ToUpperInvariant();
                    if (parts.Length > 2)
                    {
                        // The third and fourth parts must be integers or int.Parse throws; an
                        // integer with no enum member is cast anyway and its ToString gives the
                        // number itself.
                        LayerDomain ldom = (LayerDomain)int.Parse(parts[2]);
                        domain = ldom.ToString();
                        if (parts.Length > 3)
                        {
                            // The fourth part is read through the subtype enum that belongs to the
                            // domain; for any other domain it is kept as its parsed number.
                            switch (ldom)
                            {
                                case LayerDomain.HydroLine:
                                    subtype = ((DomainSubtype_HydroLine)int.Parse(parts[3])).ToString();
                                    break;
                                case LayerDomain.HydroArea:
                                    subtype = ((DomainSubtype_HydroArea)int.Parse(parts[3])).ToString();
                                    break;
                                case LayerDomain.LandUse:
                                    subtype = ((DomainSubtype_LandUse)int.Parse(parts[3])).ToString();
                                    break;
                                case LayerDomain.Misc:
                                    subtype = ((DomainSubtype_MiscRegion)int.Parse(parts[3])).ToString();
                                    break;
                                case LayerDomain.Point:
                                    subtype = ((DomainSubtype_Point)int.Parse(parts[3])).ToString();
                                    break;
                                case LayerDomain.Transport:
                                    subtype = ((DomainSubtype_Transport)int.Parse(parts[3])).ToString();
                                    break;
                                case LayerDomain.User:
                                    subtype = ((DomainSubtype_User)int.Parse(parts[3])).ToString();
                                    break;
                                case LayerDomain.Elevation:
                                    subtype = ((DomainSubtype_Elevation)int.Parse(parts[3])).ToString();
                                    break;
                                default:
                                    subtype = int.Parse(parts[3]).ToString();
                                    break;
                            }
                            if (parts.Length > 4)
                            {
                                // The fifth part is taken as the scale text without parsing.
                                scale = parts[4];
                            }
                        }
                    }
                }
            }

            // The key is written only when it is complete; when the caller gave a key the check on
            // the dictionary keeps it from being overwritten.
            if (res.KeyComplete && !metadata.ContainsKey("LayerKey"))
                metadata["LayerKey"] = res.LayerKey;
            if (country != null && !metadata.ContainsKey("LayerCountry"))
                metadata["LayerCountry"] = country;
            if (domain != null && !metadata.ContainsKey("LayerDomain"))
                metadata["LayerDomain"] = domain;
            if (subtype != null && !metadata.ContainsKey("LayerSubtype"))
                metadata["LayerSubtype"] = subtype;
            if (scale != null && !metadata.ContainsKey("LayerScale"))
                metadata["LayerScale"] = scale;
            if (source != null && !metadata.ContainsKey("LayerSource"))
                metadata["LayerSource"] = source;
            if (res.Language != null && !metadata.ContainsKey("LayerLanguage"))
                metadata["LayerLanguage"] = res.Language;
            if (res.Version != null && !metadata.ContainsKey("LayerVersion"))
                metadata["LayerVersion"] = res.Version;
        }

        /// <summary>
        /// One row of the keyword table: the lowercased substring to look for, the key template
        /// with {S} and {C} slots, and the language to report.
        /// </summary>
        struct LayerKeyword
        {
            public string Keyword;
            public string LayerKey;
            public string Language;

            public LayerKeyword(string kw, string lk, string lang)
            {
                Keyword = kw;
                LayerKey = lk;
                Language = lang;
            }
        }

        /// <summary>
        /// Builds both lookup tables from embedded resources; lines starting with "#" and lines
        /// with too few tab-separated columns are skipped.
        /// </summary>
        static void Initialize()
        {
            _countryList = new List<KeyValuePair<string,string>>();
            _keywordList = new Dictionary<string, List<LayerKeyword>>();
            _keywordList["*"] = new List<LayerKeyword>();

            using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("SymeLor.GeoMarketing.Backend.LayerCountryTable.txt"))
            using(StreamReader sr = new StreamReader(s, Encoding.UTF8))
            {
                string line = sr.ReadLine();
                while (line != null)
                {
                    if (!line.StartsWith("#"))
                    {
                        string[] parts = line.Split('\t');
                        if (parts.Length >= 2)
                        {
                            // Column one is the lowercased name pattern and column two the country
                            // code; each code gets an empty keyword list so the second table can
                            // add to it.
                            _countryList.Add(new KeyValuePair<string, string>(parts[0].ToLowerInvariant(), parts[1]));

                            if(!_keywordList.ContainsKey(parts[1]))
                                _keywordList[parts[1]] = new List<LayerKeyword>();
                        }
                    }
                    line = sr.ReadLine();
                }
            }
            
            using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("SymeLor.GeoMarketing.Backend.LayerKeywordTable.txt"))
            using (StreamReader sr = new StreamReader(s, Encoding.UTF8))
            {
                string line = sr.ReadLine();
                while (line != null)
                {                    
                    if (!line.StartsWith("#"))
                    {
                        string[] parts = line.Split('\t');
                        if (parts.Length >= 4)
                            _keywordList[parts[0]].Add(new LayerKeyword(parts[1].ToLowerInvariant(), parts[2], parts[3]));
                    }
                    line = sr.ReadLine();
                }
            }
            // Set only after both tables load, so a failed load leaves the flag false and the next
            // Analyze call tries again.
            _initialized = true;
        }

        static bool _initialized = false;
        static List<KeyValuePair<string, string>> _countryList = null;
        static Dictionary<string, List<LayerKeyword>> _keywordList = null;


        /// <summary>
        /// Returned by value; LayerKey, Version and Language stay null when nothing was found, and
        /// KeyComplete is true only when a country filled the key.
        /// </summary>
        public struct Result
        {
            public bool KeyComplete;
            public string LayerKey;
            public string Version;

            public string Language;
        }
    }

}
