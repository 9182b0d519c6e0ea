/*
 * Adapts the generic country plugin to Argentine addresses: it supplies the country code,
 * character folding, city keyword extraction, postcode checks and padding, and street and
 * house-number parsing. A static constructor builds the shared lookup tables and the character
 * filter once, before any member runs, and instances only read them afterwards. Street input flows
 * through NormalizeInputStreetName, which strips unit, floor and number markers before and after
 * calling NormalizeStreetName, where words are matched against three parallel replacement tables.
 * Postcodes are padded with dots to eight characters, so short and full forms have the same
 * length.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using SymeLor.GeoMarketing.Backend.Geocoder;

namespace SymeLor.GeoMarketing.Geocoder.Countries
{
	public class ArgentinaCountryPlugin : GenericCountryPlugin
	{
		private static SpecialCharacterFilter _specialCharFilter;

		/// <summary>
		/// Lookup sets filled from the word lists in the static constructor; only the keys are
		/// read.
		/// </summary>
		private static Dictionary<string,bool> _StopWords = null;
		private static Dictionary<string,bool> _UnspecificWords = null;
		
		/// <summary>
		/// Empty, so the stop-word check in GetCityMainWords never ends the loop early.
		/// </summary>
		private static string[] _StopWordsList = new string[] {};
		/// <summary>
		/// Entries must be unique, because Dictionary.Add throws on a duplicate key and type
		/// initialization would then fail.
		/// </summary>
		private static string[] _UnspecificWordsList = new string[] {"capital" , "ciudad" , "del" , "de" , "el" , "general" , "los" , "las" , "la" , "oeste" , "parque" , "santa" , "san" , "valle" , "villa"  };

		/// <summary>
		/// Index-aligned with _Abbreviations and _TitleWord: phrase i pairs with abbreviation i and
		/// flag i, so an insertion must be made at the same index in all three arrays. Longer
		/// phrases are listed before shorter ones that share their start, such as "avenida de las"
		/// before "avenida".
		/// </summary>
		private static string[] _OriginalWords =  new string[] {"avda" , "avenida de las" , "avenida de los" , "avenida de la" , "avenida del" , "avenida de" , "avenida" , "av del" , "av la" , "av de" , "av l" , "av d" , "bajada" , "calle de las" , "calle de los" , "calle de la" , "calle del" , "calle de" , "calle" , "c en" , "c dels" , "c del" , "c n" , "c les" , "c las" , "c la" , "c l" , "c de" , "c d" , "camino del" , "camino de la" , "camino de" , "camino a" , "camino" , "pasaje del los" , "pasaje del" , "pasaje de la" , "pasaje de" , "pasaje" , "paseo de los" , "paseo de" , "paseo" , "plaza" , "rotonda de" , "rotonda" , "sur" , "oficina" };
		private static string[] _Abbreviations = new string[] {"av" , "av" , "av" , "av" , "av" , "av" , "av" , "av" , "av" , "av" , "av" , "av" , "bda" , "c" , "c" , "c" , "c" , "c" , "c" , "c" , "c" , "c" , "c" , "c" , "c" , "c" , "c" , "c" , "c" , "cno" , "cno" , "cno" , "cno" , "cno" , "pje" , "pje" , "pje" , "pje" , "pje" , "p" , "p" , "p" , "pl" , "rda" , "rda" , "s" , ""  };
		private static bool[] _TitleWord = new bool[] {true , true , true , true , true , true , true , true , true , true , true , true , true , true , true , true , true , true , true , true , true , true , true , true , true , true , true , true , true , true , true , true , true , true , true , true , true , true , true , true , true , true , true , true , true , true , true }; 

		private static Regex NO_NUMBER = new Regex("[^0-9]+", RegexOptions.CultureInvariant | RegexOptions.Compiled);		
		private static Regex ONLY_NUMBERS = new Regex("^[0-9]+$", RegexOptions.CultureInvariant | RegexOptions.Compiled);

		static ArgentinaCountryPlugin()
		{
			_StopWords = new Dictionary<string,bool>();
			for (int i=0; i<_StopWordsList.Length; i++)
			{
				_StopWords.Add(_StopWordsList[i],true);
			}
			_UnspecificWords = new Dictionary<string,bool>();
			for (int i=0; i<_UnspecificWordsList.Length; i++)
			{
				_UnspecificWords.Add(_UnspecificWordsList[i],true);
			}

			// Accented lower- and upper-case vowels, ñ, ç and ŀ fold to a plain lower-case letter,
			// while apostrophes and º map to an empty replacement.
			Dictionary<char,string> sf = new Dictionary<char,string>();

			sf['à'] = "a"; 
			sf['á'] = "a"; 
			sf['ó'] = "o"; 
			sf['ò'] = "o"; 
			sf['ú'] = "u"; 
			sf['ù'] = "u"; 
			sf['ü'] = "u"; 
			sf['è'] = "e"; 
			sf['é'] = "e"; 
			sf['í'] = "i"; 
			sf['ì'] = "i"; 
			sf['ï'] = "i"; 
			sf['ñ'] = "n"; 
			sf['ç'] = "c"; 
			sf['ŀ'] = "l"; 

			sf['Á'] = "a"; 
			sf['À'] = "a"; 
			sf['Ò'] = "o"; 
			sf['Ó'] = "o"; 
			sf['Ù'] = "u"; 
			sf['Ú'] = "u"; 
			sf['Ü'] = "u"; 
			sf['È'] = "e"; 
			sf['É'] = "e"; 
			sf['Í'] = "i"; 
			sf['Ì'] = "i"; 
			sf['Ï'] = "i"; 
			sf['Ñ'] = "n"; 
			sf['Ç'] = "c"; 
			sf['Ŀ'] = "l"; 
			
			sf['\''] = "";
			sf['º'] = "";
			sf['’'] = "";

			_specialCharFilter = new SpecialCharacterFilter(sf);
		}

		/// <summary>
		/// Only the character filter changes the text; s must not be null, because its length sizes
		/// the builder.
		/// </summary>
		public override string Normalize(string s)
		{
			StringBuilder sb = new StringBuilder(2*s.Length);

			foreach (char c in _specialCharFilter.ApplyTo(s))
			{
				sb.Append(c);
			}

			return sb.ToString();
		}

		/// <summary>
		/// Puts the district first: ("Rosario", "Centro") gives "Centro, Rosario", and either part
		/// on its own is returned without a comma.
		/// </summary>
		public override string FormatCity(string cityName, string districtName)
		{
			StringBuilder sb = new StringBuilder();

			if (!string.IsNullOrEmpty(districtName))
				sb.Append(districtName);
			if (!string.IsNullOrEmpty(cityName))
			{
				if (sb.Length > 0)
					sb.Append(", ");
				sb.Append(cityName);
			}

			return sb.ToString();
		}

		public override string CountryCode
		{
			get { return "AR"; }
		}

		public override string[] GetCityMainWords(string cityName)
		{
			if (cityName != null)
			{	
				// Removes only the first parenthesised part, and only when the first "(" comes
				// before the first ")": "Villa Allende (Córdoba)" becomes "Villa Allende ".
				if (cityName.Contains("(") && cityName.Contains(")"))
				{
					int start = cityName.IndexOf("(");
					int end = cityName.IndexOf(")");

					if (start < end)
						cityName = cityName.Remove(start, end - start + 1);
				}

				cityName = NormalizeCityName(cityName);

                // Use dash as a space for city name, e.g. Winterthur-Töss, St. Gallen-St. Fiden
				string[] ma = cityName.Split(' ', '-');
				
				List<string> s = new List<string>();

				// Drops unspecific words and keeps the rest in their order; if normalization
				// yields "villa general belgrano", the result is ["belgrano"].
				for (int i=0; i<ma.Length; i++)
				{
					if (_StopWords.ContainsKey(ma[i]))
						break;

					if (!_UnspecificWords.ContainsKey(ma[i]))
						s.Add(ma[i]);
				}

				return s.ToArray();
			}
			return new string[] {};
		}		

		public override int GetNonFuzzyLength()
		{
			return 2;
		}

		public override bool HasPostcodeFormat(string plz)
		{		
			// Full code: a letter, four digits and three letters, such as "C1425DKA"; plz must not
			// be null.
			if (plz.Length == 8 &&
				IsLetter(plz[0]) &&
				IsNumber(plz[1]) && 
				IsNumber(plz[2]) && 
				IsNumber(plz[3]) && 
				IsNumber(plz[4]) && 
				IsLetter(plz[5]) && 
				IsLetter(plz[6]) && 
				IsLetter(plz[7]))
			{
				return true;
			}

			return false;
		}

		public override string NormalizePostcode(string plz)
		{
			if (string.IsNullOrEmpty(plz))
				return string.Empty;

			// Trailing dots are trimmed first, so a value this method has already padded, e.g.
			// "C1425...", normalizes to itself.
			plz = plz.TrimEnd('.');

			if (plz.Length == 8 &&
				IsLetter(plz[0]) &&
				IsNumber(plz[1]) && 
				IsNumber(plz[2]) && 
				IsNumber(plz[3]) && 
				IsNumber(plz[4]) && 
				IsLetter(plz[5]) && 
				IsLetter(plz[6]) && 
				IsLetter(plz[7]))
			{
				return plz;
			}

			if (plz.Length == 5 &&
				IsLetter(plz[0]) && 
				IsNumber(plz[1]) && 
				IsNumber(plz[2]) && 
				IsNumber(plz[3]) && 
				IsNumber(plz[4]))
			{
				// A letter plus four digits is padded to eight characters: "C1425" becomes
				// "C1425...".
				return plz + "...";
			}

			if (plz.Length == 3 &&
				IsLetter(plz[0]) &&
				IsNumber(plz[1]) && 
				IsNumber(plz[2]))
			{		
				// A letter plus two digits is also padded to eight characters: "C14" becomes
				// "C14.....".
				return plz + ".....";
			}

			return string.Empty;
		}

		public override string NormalizeStreetName(string street)
		{
			StringBuilder sb = new StringBuilder(2*street.Length);

			// Counts the letters appended since the last space, dash or digit; this is passed as
			// the length of the word ending at the builder's tail.
			int state = 0;

			foreach (char c in _specialCharFilter.ApplyTo(street))
			{			
				switch(c)
				{
					case ' ': 
						break;
					case '-':
						break;
					default:
						if (IsNumber(c))
							break;
                        
						sb.Append(c);
						state++;
						continue;
				}

				GenericCountryPlugin.CheckStreetReplace_Multi(sb, state, _OriginalWords, _Abbreviations, _TitleWord);
				state = 0;
				
				// Leading spaces and dashes are dropped while the builder is still empty, but a
				// digit is always kept.
				if (sb.Length>0 || IsNumber(c)) 
					sb.Append(c);
			}

			// The last word has no separator after it, so it gets its replacement check here.
			GenericCountryPlugin.CheckStreetReplace_Multi(sb, state, _OriginalWords, _Abbreviations, _TitleWord);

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

			int i;
			// Walks backwards so that each 'º' is removed together with the digits right before
			// it: "Belgrano 3º" becomes "Belgrano ". After a removal, i points to the start of the
			// removed run, so the scan carries on leftwards.
			for(i = street.Length-1; i >= 0; i--)
			{
				char c = street[i]; 

				if (c.Equals('º'))
				{
					int end = i;
					for (; i > 0 && IsNumber(street[i-1]); i--);
					street = street.Remove(i,end-i+1);
				}
			}

			// Cuts from " s/n" to the end when it ends the string or is followed by a space; the
			// upper-case form is tried only when no lower-case one occurs.
			int index = street.IndexOf(" s/n");
			if (index > -1)
			{
				if (street.Length == index+4 || street[index+4].Equals(' '))
					street = street.Substring(0, index);
			}
			else
			{
				index = street.IndexOf(" S/N");
				if (index > -1)
				{
					if (street.Length == index+4 || street[index+4].Equals(' '))
						street = street.Substring(0, index);
				}
			}

			//remove c/o
			index = street.IndexOf(" c/o");
			if (index > -1)
			{
				if (street.Length == index+4 || street[index+4].Equals(' '))
					street = street.Substring(0, index);
			}
			else
			{
				index = street.IndexOf(" C/O");
				if (index > -1)
				{
					if (street.Length == index+4 || street[index+4].Equals(' '))
						street = street.Substring(0, index);
				} 
			}

			// The floor and unit markers below are searched after normalization, so they are
			// matched against the normalized text.
			street = NormalizeStreetName(street);

			//remove piso
			index = street.IndexOf(" piso");
			// Cuts from " piso" to the end, so anything after it, e.g. a following "dpto 4", is
			// removed too.
			if (index > -1)
			{
				if (street.Length == index+5 || street[index+5].Equals(' '))
					street = street.Substring(0, index);
			}

			//remove dpto
			index = street.IndexOf(" dpto");
			if (index > -1)
			{
				if (street.Length == index+5 || street[index+5].Equals(' '))
					street = street.Substring(0, index);
			}

			//remove departamento
			index = street.IndexOf(" departamento");
			if (index > -1)
			{
				if (street.Length == index+13 || street[index+13].Equals(' '))
					street = street.Substring(0, index);
			}

			//remove No.
			index = street.IndexOf("no ");
			// Only the first "no " is examined, and it is removed with its space only at the start
			// or after a space. "numero " is tried only when no "no " occurs at all.
			if (index > -1)
			{
				if (index == 0 || street[index-1].Equals(' '))
				{
					if (index + 3 < street.Length)
						street = street.Substring(0, index) + street.Substring(index+3);
					else
						street = street.Substring(0, index);
				}
			}
			else
			{
				index = street.IndexOf("numero ");
				if (index > -1)
				{
					if (index == 0 || street[index-1].Equals(' '))
					{
						if (index + 7 < street.Length)
							street = street.Substring(0, index) + street.Substring(index+7);
						else
							street = street.Substring(0, index);
					}
				}
			}

			return street.Trim();
		}

		public override bool IsPostbox(string streetName)
		{
			// Contains is case-sensitive here, so only the lower-case forms match.
			return	streetName.Contains("p o box") ||
				streetName.Contains("po box") ||
				streetName.Contains("p o b") ||
				streetName.Contains("apartado") ||
				streetName.Contains("apartado") ||
				streetName.Contains("aptdo") ||
				streetName.Contains("apdo") ||
				streetName.Contains("casilla postal") ||
				streetName.Contains("casilla de correo");
		}

		public override bool HouseNumberBeforeStreetName
		{
			get
			{ 
				return false; 
			}
		}

		/// <summary>
		/// Takes the last digit run as the number and a letter right after it, optionally across
		/// one '/' or '-': "1234/B" gives 1234 and 'B'. With no digit, the outputs stay -1 and
		/// '\0'. If a run overflows int, TryParse leaves 0.
		/// </summary>
		public override void ParseHouseNumber(string house, out int houseNumber, out char houseLetter)
		{
			houseNumber = -1;
			houseLetter = '\0';

			for (int i=house.Length-1; i>=0; i--)
			{
				if (IsNumber(house[i]))
				{
					int end = i;
					while(--i >= 0 && IsNumber(house[i]))
					{}

					houseNumber = -1;

					int.TryParse(house.Substring(i+1, end - i), out houseNumber);

					int start = i + 1;
					i = end + 1;
					if (i < house.Length && (house[i].Equals('/') || house[i].Equals('-')))
						i++;

					if (i < house.Length && IsLetter(house[i]))
						houseLetter = house[i];
		
					house = house.Remove(start);

					// A range such as "1200-1250" is cut at the last '-' before the number and the
					// digits ahead of it are parsed; here 1250 and 1200 go to MiddleHouseNumber
					// and the letter is cleared.
					if (string.IsNullOrEmpty(house) || ! house.Contains("-"))
						break;

					house = house.Remove(house.LastIndexOf('-'));

					for (i = house.Length-1; i>=0; i--)
					{
						if (IsNumber(house[i]))
						{
							end = i;
							while(--i >= 0 && IsNumber(house[i]))
							{}

							int secHN = -1;
							int.TryParse(house.Substring(i+1, end - i), out secHN);
							if (secHN > -1)
							{
								houseNumber = MiddleHouseNumber(houseNumber, secHN);
							}

							houseLetter = '\0';
							house = house.Remove(i+1);

							break;
						}
					}	
					break;
				}
			}
		}
	}
}
