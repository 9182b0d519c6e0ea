/*
 * Supplies Greek address handling for the geocoder by overriding GenericCountryPlugin hooks:
 * folding accented and variant Greek letters, five-digit postcodes written as "111 11", city
 * main-word extraction, street abbreviation through the multi-word replacement, letter
 * classification covering ASCII and Greek ranges, postbox detection and house-number parsing. The
 * static constructor builds the shared character filter and word dictionaries once for all
 * instances. Parenthesised text is removed from city and street input before normalization, and
 * GetCityMainWords also cuts everything after a "/".
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;
using SymeLor.GeoMarketing.Backend.Geocoder;

namespace SymeLor.GeoMarketing.Geocoder.Countries
{
    public class GreeceCountryPlugin : GenericCountryPlugin
    {

        private static GreekSpecialCharacterFilter _specialCharFilter;
        private static Dictionary<string, bool> _StopWords = null;
        /// <summary>
        /// Lookup sets built from the lists below; only key presence is used. The stop word list is
        /// empty, so GetCityMainWords never stops early.
        /// </summary>
        private static Dictionary<string, bool> _UnspecificWords = null;
        private static string[] _StopWordsList = new string[] { };
        /// <summary>
        /// City-name qualifiers given in both Latin and Greek spelling; these words are skipped
        /// when city main words are extracted. Dictionary.Add throws on repeats, so each entry must
        /// stay unique.
        /// </summary>
        private static string[] _UnspecificWordsList = new string[] { "νεας", "nea", "neo", "νεο", "νεον", "neos", "νεοσ", "kato", "κατω", "ano", 
               "ανω", "agia", "αγια", "archea", "αρχαια", "mega", "μεγα", "mikro", "μικρον", "aghii", "agii", 
               "αγιοι", "megali", "μεγαλη", "exo", "εξω", "paleo", "παλαιον", "loutra", "λουτρα", "messa", "μεσα","αγιου", "agios" };

        /// <summary>
        /// Parallel with _Abbreviations and _TitleWord by index, 34 entries each, Greek forms first
        /// and then Latin transliterations. Some entries span several words, e.g. "εθνικη οδοσ"
        /// maps to "ε ο", which is why NormalizeStreetName uses the Multi replacement.
        /// </summary>
        private static string[] _OriginalWords = {
               "aγιασ", "aγιου", "aγιων", "aδελφων", "ανατολη", "ανατ", "βασιλεωσ", "βασιλισσησ", 
               "βορρασ", "δυτ", "δυση", "νεα εθνικη οδοσ", "λεωφοροσ", "εθνικη οδοσ", "νοτοσ", "πλατεια","adelfon", 
               "agias", "agion", "agiou", "anatoli", "anat", "dysi", "dyt", "nea ethniki odos", "leoforos", 
               "ethniki odos", "notos", "plateia", "vasileos", "vasilissis", "vorras", "οδοσ", "odos" };


        private static string[] _Abbreviations = {
               "aγ", "aγ", "aγ", "aφων", "α", "α", "βασ", "βασ", "β", "δ", "δ", "ν ε ο", "λεωφ", "ε ο", "ν", "πλ","afon", 
               "ag", "ag", "ag", "a", "a", "d", "d", "n e o", "leof", "e o", "n", "pl", "vas", "vas", "v", "ο", "o" };


        private static bool[] _TitleWord = { true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true };

        private static Regex NO_NUMBER = new Regex("[^0-9]+", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        static GreeceCountryPlugin ()
        {
            // stopword list
            _StopWords = new Dictionary<string, bool>();
            for (int i = 0; i < _StopWordsList.Length; i++)
            {
                _StopWords.Add (_StopWordsList[i], true);
            }

            // unspecific word list
            _UnspecificWords = new Dictionary<string, bool>();
            for (int i = 0; i < _UnspecificWordsList.Length; i++)
            {
                _UnspecificWords.Add (_UnspecificWordsList[i], true);
            }
            
            // Apostrophes are dropped, and accented, diaeresis and symbol variants of Greek
            // letters, uppercase accented ones included, map to their plain lowercase letters, so
            // IsLetter's plain Greek ranges cover the result.
            var filterCharMap = new Dictionary<char, string>();
            filterCharMap.Add('\'', "");
            filterCharMap.Add('ά', "α");
            filterCharMap.Add('έ', "ε");
            filterCharMap.Add('ή', "η");
            filterCharMap.Add('ί', "ι");
            filterCharMap.Add('ΰ', "υ");
            filterCharMap.Add('ϊ', "ι");
            filterCharMap.Add('ΐ', "ι");
            filterCharMap.Add('ϋ', "υ");
            filterCharMap.Add('ό', "ο");
            filterCharMap.Add('ύ', "υ");
            filterCharMap.Add('ώ', "ω");
            filterCharMap.Add('ϐ', "β");
            filterCharMap.Add('ϑ', "θ");
            filterCharMap.Add('ϕ', "φ");
            filterCharMap.Add('ϖ', "π");
            filterCharMap.Add('ϰ', "κ");
            filterCharMap.Add('ϱ', "ρ");
            filterCharMap.Add('ϲ', "σ");
            filterCharMap.Add('ϳ', "ϳ");
            filterCharMap.Add('Ά', "α");
            filterCharMap.Add('Έ', "ε");
            filterCharMap.Add('Ή', "η");
            filterCharMap.Add('Ί', "ι");
            filterCharMap.Add('Ό', "ο");
            filterCharMap.Add('Ύ', "υ");
            filterCharMap.Add('Ώ', "ω");
            filterCharMap.Add('Ϊ', "ι");
            filterCharMap.Add('Ϋ', "υ");
            filterCharMap.Add('ϓ', "υ");
            filterCharMap.Add('ϒ', "υ");
            filterCharMap.Add('ϔ', "υ");

            _specialCharFilter = new GreekSpecialCharacterFilter(filterCharMap);
        }

        public override string  Normalize(string s)
        {
	        var sb = new StringBuilder(2 * s.Length);

            var doc = _specialCharFilter.ApplyTo(s);

            foreach (char c in doc)
	        {
		        sb.Append(c);
	        }

	        return sb.ToString();
        }

        /// <summary>
        /// Removes the span from the first "(" to the first ")" inclusive when they are in that
        /// order, e.g. "Αθηνα (Κεντρο)" becomes "Αθηνα ", then normalizes the rest.
        /// </summary>
        public override string  NormalizeCityName(string cityName)
        {
	        // remove parenthesis
	        if (cityName.Contains("(") && cityName.Contains(")")) {
		        int pi = cityName.IndexOf("(");
		        int pi2 = cityName.IndexOf(")");
		        if (pi < pi2) {
			        cityName = cityName.Remove(pi, pi2-pi+1);
		        }
	        }
	        return Normalize(cityName);
        }

        public override string[] GetCityMainWords(string cityName)
        {

	        if (cityName != null)
	        {
		        // remove parenthesis
		        if (cityName.Contains("(") && cityName.Contains(")")) {
			        int pi = cityName.IndexOf("(");
			        int pi2 = cityName.IndexOf(")");
			        if (pi < pi2) {
				        cityName = cityName.Remove(pi, pi2-pi+1);
			        }
		        }

		        // remove String after "/":
		        if (cityName.Contains("/")) {
			        // Keeps only the text before the first "/", so for a name given in two forms
			        // only the first is used.
			        cityName = cityName.Remove(cityName.IndexOf("/"));
		        }

		        cityName = NormalizeCityName(cityName);
		        // Split keeps empty entries from adjacent or trailing separators; they match no
		        // dictionary key and end up in the result.
		        var res = cityName.Split(new char[] {' ', '-'});

                //take out words after stopwords
                List<string> cim = new List<string>();
                for (int i = 0; i < res.Length; i++)
                {
                    if (_StopWords.ContainsKey(res[i]))
                    {
                        break;
                    }
                    else if (!_UnspecificWords.ContainsKey(res[i]))
                    {
                        cim.Add(res[i]);
                    }
                }

                return cim.ToArray();
	        }
	        return new string[] {};

        }


        public override int GetNonFuzzyLength()
        {
            return 2;
        }


        /// <summary>
        /// Accepts exactly five digits, "10431", or three digits, a space and two digits, "104 31".
        /// </summary>
        public override bool HasPostcodeFormat(string postcode)
        {
	        if (string.IsNullOrEmpty(postcode)) {
		        return false;
	        }

	        // 11111
	        if ( postcode.Length == 5 && IsNumber(postcode[0]) && IsNumber(postcode[1]) && IsNumber(postcode[2]) && IsNumber(postcode[3]) && IsNumber(postcode[4])) 
            {
		        return true;
	        } 
            else if ( postcode.Length == 6 && IsNumber(postcode[0]) && IsNumber(postcode[1]) && IsNumber(postcode[2])) 
            {
                // 111 11
		        if (postcode[3].Equals (' ') && IsNumber(postcode[4]) && IsNumber(postcode[5])) {
			        return true;
		        }
	        }	
	        return false;
        }


        /// <summary>
        /// Strips every non-digit and requires exactly five digits left, then inserts a space after
        /// the third, so "104-31" and "10431" both become "104 31".
        /// </summary>
        public override string NormalizePostcode(string postcode)
        {
	        // 111 11
	        if (string.IsNullOrEmpty(postcode)) {
		        return string.Empty;
	        }
	        // remove all non numeric characters
	        postcode = NO_NUMBER.Replace(postcode, "");
	        if (postcode.Length != 5) {
		        return string.Empty;
	        }
	        postcode = postcode.Insert(3, " ");
	        return postcode;
        }

        /// <summary>
        /// Same word walk as other plugins: letters build up in sb with origLength counting the
        /// current word, and each space, hyphen or digit hands the finished word to the multi-word
        /// replacement; separators are dropped while sb is empty.
        /// </summary>
        public override string  NormalizeStreetName(string street)
        {
	        var sb = new StringBuilder(2 * street.Length);

	        int origLength = 0;

            var doc = _specialCharFilter.ApplyTo(street);

	        foreach (char c in doc)
	        {
		        if (c == '-' || c == ' ' || IsNumber (c))
		        {
			        CheckStreetReplace_Multi(sb, origLength, _OriginalWords, _Abbreviations, _TitleWord);
			
			        origLength = 0;		
			
			        if (sb.Length > 0 || IsNumber(c))
			        {
				        sb.Append (c);
			        }	
			
		        }
		        else
		        {
                    origLength++;
                    sb.Append(c);
		        }		
	        }	   

	        // Checks the final word, which has no separator after it.
	        CheckStreetReplace_Multi(sb, origLength, _OriginalWords, _Abbreviations, _TitleWord);
	   
	        return sb.ToString();	     
        }

        public override bool IsLetter(char c)
        {
	        // Code points cover ASCII A-Z and a-z, Greek capitals U+0391 to U+03A9, small letters
	        // U+03B1 to U+03C9, and the yot letter U+03F3; accented Greek forms are excluded.
	        if ((c >= 65 && c <= 90) || (c >= 97 && c <= 122) || (c >= 913 && c <= 937) || (c >= 945 && c <= 969) || c == 1011)
	        {
		        return true;
	        }
	
	        return false;
        }
	
        public override bool IsLowerLetter(char c)
        {
	        if ((c >= 945 && c <= 969) || c == 1011 || (c >= 97 && c <= 122))
	        {
		        return true;
	        }
	
	        return false;
        }

        /// <summary>
        /// True as soon as one plain Greek capital or small letter appears; accented forms and yot
        /// do not count.
        /// </summary>
        public override bool UsesCountrySpecificAlphabet(String str)
        {
            foreach (var s in str)
	        {
                if (s >= 913 && s <= 937 || s >= 945 && s <= 969)
		        {
			        return true;
		        }
	        }

	        return false;
        }

        public override string  NormalizeInputStreetName(string street)
        {
	        // remove parenthesis
	        if (street.Contains("(") && street.Contains(")")) {
		        int pi = street.IndexOf("(");
		        int pi2 = street.IndexOf(")");
		        // Parentheses are removed only when the first ")" comes after the first "(";
		        // otherwise the street is passed on unchanged.
		        if (pi2 > pi) {
			        street = street.Remove(pi, pi2-pi+1);
		        }
	        }
	        return NormalizeStreetName(street);
        }

        /// <summary>
        /// Appends the letter uppercased with invariant rules, e.g. 12 with 'α' gives "12Α"; '\0'
        /// or any character outside IsLetter yields just the number.
        /// </summary>
        public override string GetFormattedHouse(int houseNumber, char houseLetter)
        {
            if (IsLetter(houseLetter))
		        return houseNumber.ToString() + houseLetter.ToString().ToUpper(CultureInfo.InvariantCulture);

	        return houseNumber.ToString();	
        }

        public override bool IsPostbox(string streetName)
        {
	        // Contains is ordinal and case-sensitive, so only these lowercase forms match.
	        return (streetName.Contains("post-office box") || streetName.Contains("po box") ||
			            streetName.Contains("p o box") || streetName.Contains("ταχυδρομικη θυριδα"));
        }

        public override string CountryCode
        {
            get
            {
                return ("GR") ; 
            }
        }

        public override String[] GetLanguageOrder() {
	        return new String[] {"GRL", "GRE"};
        }

        public override bool HouseNumberBeforeStreetName
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Takes the last digit run as the number and the first letter after it as the letter; if a
        /// "-" with an earlier digit run precedes it, both ends go to MiddleHouseNumber and the
        /// letter is cleared. E.g. "5-9α" gives 9 and 'α', then 5, and calls MiddleHouseNumber(9,
        /// 5). With no digits the outputs stay -1 and '\0'.
        /// </summary>
        public override void ParseHouseNumber(String house, out int houseNumber, out char houseLetter)
        {
	        houseNumber = -1;
	        houseLetter = '\0';
	
	        // search last digit in house number
	        for (int i = house.Length - 1; i >= 0; i--) {
		        if (IsNumber(house [i])) {
			        // search first digit in house number
			        int sd = i;
			        for (; sd - 1 >= 0; sd--) {
				        if (!IsNumber (house [sd - 1]))
					        break;
			        }
			        houseNumber = -1;
			        // int.TryParse leaves 0 when the digit run is too long for an int.
			        int.TryParse (house.Substring (sd, i - sd + 1), out houseNumber);
			        // search first letter after the last digit
			        while (i + 1 < house.Length) {
				        i++;
				        // Uses this class's IsLetter, so Greek letters after the digits are
				        // recognized as well as Latin ones.
				        if (IsLetter (house [i])) {
					        houseLetter = house [i];
					        break;
				        }
			        }
			        // remove last house number and forward
			        house = house.Remove (sd);
			
			        // if first house number is given as range then check if second house number has been set
			        if (house != "" && house.Contains("-")) {
				        // remove to last '-'
				        house = house.Remove (house.LastIndexOf ('-'));
				
				        //  search last digit in house number
				        i = house.Length - 1;
				        for (; i >= 0; i--) {
					        if (IsNumber (house [i])) {
						        // search first digit in house number
						        sd = i;
						        for (; sd - 1 >= 0 && IsNumber (house [sd - 1]); sd--) {
						        } ;
						        int nd = -1;
						        int.TryParse (house.Substring (sd, i - sd + 1), out nd);
						        if (nd > -1) {
							        houseNumber = MiddleHouseNumber (houseNumber, nd);
						        }
						        houseLetter = '\0';
						        // remove last house number and forward
						        house = house.Remove (sd);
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
