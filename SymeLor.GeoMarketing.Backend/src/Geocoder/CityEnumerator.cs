/*
 * Finds candidate places (postcode, city and city part, held in a PG) for a city name and
 * postcode, for a free-text search string, or for a point and radius, and streams them lazily as
 * Records. Each search runs an exact phase over main-word candidates and the given postcode, then,
 * while the cutoff allows, a costlier heuristic phase over trigram candidates or nearby centroids.
 * In free-text mode the input is split into name, postcode and street spans, one child enumerator
 * is built per distinct split, and the children's streams are merged through a priority queue.
 * Init must run before enumerating because it sets every field the phases read. A per-street
 * dictionary of the best quality already emitted for each PG suppresses repeats, and the cutoff
 * and break time are rechecked as results are pulled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Text.RegularExpressions;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Compatibility;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend.Geocoder 
{
	/// <summary>
	/// Holds the search state for one Geocoder. The public Enumerate methods call Init and so
	/// overwrite that state, so one instance serves one running enumeration at a time.
	/// </summary>
	internal class CityEnumerator
	{
		/// <summary>
		/// One result: a PG, its score, the Geocoder that produced it and the normalized street
		/// text it was found with. That street text also selects which processed-PG dictionary the
		/// record is checked against.
		/// </summary>
		public struct Record : IComparable<Record>
		{
			public PG Pg;
			public int Quality;
			public Geocoder Geocoder;
			public string StreetString;

			/// <summary>
			/// Sorts by descending Quality, so List.Sort puts the best record first; equal
			/// qualities fall back to PG's own ordering to keep the sort deterministic. For
			/// example, qualities 85 and 90 sort as 90, 85.
			/// </summary>
			public int CompareTo(Record rec)
			{
				if (Quality != rec.Quality) {
					return rec.Quality.CompareTo(Quality);
				} else {
					return Pg.CompareTo(rec.Pg);
				}
			}
		}

		/// <summary>
		/// Supplies names, postcodes, indices and scoring, and is copied into every Record this
		/// enumerator yields.
		/// </summary>
		private Geocoder _gc;

		private int _cutoffScore;	// Ergebnisse mit schlechterem Score werden nicht geliefert
		private int _heuristicCutoffScore; // Unterhalb dieses Scores muss auf teure Heuristik umgeschaltet werden

		/// <summary>
		/// Empty means no city name was given, which disables the name-based lookups and lowers
		/// EstimatedQuality to 0.
		/// </summary>
		private string _normalizedName;
		private string _normalizedPostcode;
		/// <summary>
		/// -2 means no postcode was given. A value of 0 or more is a resolved postcode index. Any
		/// other value counts as a postcode that was given but not resolved, so postcode penalties
		/// still apply.
		/// </summary>
		private int _postcodeIndex;
		/// <summary>
		/// Main words of the raw city name, used both as lookup keys for exact candidates and as
		/// the comparison input to GetCityScore.
		/// </summary>
		private string[] _mainWords;

		/// <summary>
		/// Kept in UTC and compared with DateTime.UtcNow, so a caller may pass a local or a UTC
		/// time.
		/// </summary>
		private System.DateTime _breakTime;

		private const int		MAX_WORDS_PER_PART		= 10;
		/// <summary>
		/// Splits on runs of characters that are neither word characters nor hyphens, so a
		/// hyphenated name stays a single word.
		/// </summary>
		private static Regex	NO_WORD					= new Regex(@"[^\w\-]+", RegexOptions.Compiled | RegexOptions.CultureInvariant);
		private static Regex	NON_WORD_CHARACTER		= new Regex(@"\W", RegexOptions.Compiled | RegexOptions.CultureInvariant);

		// Strafpunktzahlen fuer besondere Faelle
		private const int		NO_POSTCODE_PERC		= 100;
		/// <summary>
		/// Scores are percentages out of NO_POSTCODE_PERC (100). A wholly wrong postcode scales a
		/// score to 85%, and a different city part than the one named scales it to 80%.
		/// WRONG_DISTRICT is also the best score a local search can give.
		/// </summary>
		private const int		INVALID_POSTCODE_PERC	= 85;
		private const int		WRONG_DISTRICT			= 80;


		// Member fuer lokale Enumeration
		private Point			_geoCenter;
		/// <summary>
		/// Only read by EnumerateLocal. A radius of 0 from Init(searchString) means no local
		/// combination is built.
		/// </summary>
		private float			_kmRadius;

		// Member fuer FreestyleSuche
		private List<CityEnumerator> _freeCombinations;
		/// <summary>
		/// Empty means no street: results then stay at postcode or city level instead of being
		/// expanded to every part and postcode. The value is also the key into the processed-PG
		/// dictionaries.
		/// </summary>
		private string _normalizedStreetName;

		//-----------------------------------------------------------------

		/// <summary>
		/// Create CityEnumerator to Search for Cities with similar names, postcodes, districts and optionally Streets
		/// In non-Freestyle Mode, it only returns cities with similar names, this is useful for e.g. source text parsing
		/// In Freestyle Mode, it returns split combinations of any length too, e.g. is "Name Street PLZ" is entered, it will return City1 + Street0 + PLZ0, 
		/// City0+Street0+PLZ0 and similar combinations
		/// Use Freestyle Mode e.g. for text entryforms
		/// </summary>
		/// <param name="gc">Geocoder</param>
		public CityEnumerator(Geocoder gc, int heuristicCutoff, System.DateTime breakTime)
		{
			// LoadNow runs before any lookup, so every other method can assume the Geocoder's
			// indices are present. The cutoff starts at 0 and is raised later through CutoffScore.
			this._gc = gc;
			_gc.LoadNow();
			this._cutoffScore = 0;
			this._heuristicCutoffScore = heuristicCutoff;
			this._breakTime = breakTime.ToUniversalTime();
		}

		/// <summary>
		/// Create CityEnumerator for normal Operation: returns all Postcodes matching given Name and postcode-prefix and 
		/// all Nameparts in cities which are named similar to NormalizeName
		/// </summary>
		/// <param name="gc">Geocoder</param>
		/// <param name="normName">Name to normal</param>
		/// <param name="normPc">Postcode to normalize</param>
		private CityEnumerator(Geocoder gc, string normName, string unnormName, string normPc, string normStreet, int heuristicCutoff, System.DateTime breakTime)
			: this(gc, heuristicCutoff, breakTime)
		{
			// Child constructor for free-text mode. The name arrives already normalized, but main
			// words are taken from the unnormalized text. normPc must be non-null; callers pass a
			// span only after NormalizePostcode returned non-null for it, and an empty span means
			// no postcode (-2).
			ICountryPlugin cp = _gc.CountryPlugin;
			this._normalizedName = normName;
			this._mainWords = cp.GetCityMainWords(unnormName);
			if (normPc.Equals(string.Empty)) {
				_normalizedPostcode = "";
				_postcodeIndex = -2;
			} else {
				_normalizedPostcode = normPc;
				_postcodeIndex = _gc.GetPostcodeIndex(_normalizedPostcode);
			}
			_normalizedStreetName = normStreet;
		}

		private CityEnumerator(Geocoder gc, Point geoCenter, float kmRadius, string normStreet, int heuristicCutoff, System.DateTime breakTime)
			: this(gc, heuristicCutoff, breakTime)
		{
			// Init clears the street field, so the street has to be assigned after it, as done
			// here.
			this.Init(geoCenter, kmRadius);
			_normalizedStreetName = normStreet;
		}

		public string Street
		{
			get { return _normalizedStreetName; }
			set { _normalizedStreetName = value; }
		}

		/// <summary>
		/// Sets up a name-and-postcode search. A null or empty postcode maps to the -2 sentinel;
		/// otherwise the postcode is normalized and looked up.
		/// </summary>
		private void Init(string name, string postcode)
		{
			ICountryPlugin cp = _gc.CountryPlugin;
			this._mainWords = cp.GetCityMainWords(name);
			this._normalizedName = cp.NormalizeCityName(name);
			if (postcode == null || postcode.Equals(string.Empty)) {
				_normalizedPostcode = "";
				_postcodeIndex = -2;
			} else {
				_normalizedPostcode = cp.NormalizePostcode(postcode);
				_postcodeIndex = _gc.GetPostcodeIndex(_normalizedPostcode);
			}
		}

		private void Init(string searchString)
		{
			// A radius of 0 skips the local-search combination, so only name/postcode/street
			// splits are built.
			Init(searchString, Point.Empty, 0);
		}

		/// <summary>
		/// Create CityEnumerator for local Search: returns all Cities within given Radius around given Point
		/// </summary>
		/// <param name="geoCenter">Center of Search Circle</param>
		/// <param name="kmRadius">Radius of Search Circle in Kilometers</param>
		private void Init(Point geoCenter, float kmRadius)
		{
			// Local search has no name, postcode or street, which makes EstimatedQuality 0 and
			// steers EnumerateHeuristic_NP to EnumerateLocal.
			_postcodeIndex = -2;
			_normalizedName = "";
			_normalizedPostcode = "";
			this._geoCenter = geoCenter;
			this._kmRadius = kmRadius;
			_normalizedStreetName = "";
		}

		/// <summary>
		/// Builds the free-text children. Each split of the words into a prefix words[0..from), a
		/// middle words[from..to) and a suffix words[to..end) yields up to four
		/// name/postcode/street assignments. A span is used as a postcode only when
		/// NormalizePostcode returns non-null for it. foundCombis drops a combination whose
		/// name#postcode#street text was already seen. The radius branch adds a child that treats
		/// the whole text as a street around the point.
		/// </summary>
		private void Init(string searchString, Point geoCenter, float kmRadius)
		{
			ICountryPlugin cp = _gc.CountryPlugin;
			string[] words = NO_WORD.Split(searchString);
			_freeCombinations = new List<CityEnumerator>();
			Dictionary<int, string> joinedWords = new Dictionary<int, string>();
			Dictionary<int, string> normNames = new Dictionary<int, string>();
			Dictionary<int, string> normPcs = new Dictionary<int, string>();
			Dictionary<int, string> normStreets = new Dictionary<int, string>();
			Dictionary<string, bool> foundCombis = new Dictionary<string, bool>();
			// The whole text is stored under key words.Length, which is also the suffix key for
			// to=0 and holds the same text, so later ContainsKey checks reuse it.
			if (kmRadius > 0 && words.Length < MAX_WORDS_PER_PART) {
				string j = string.Join(" ", words);
				joinedWords[words.Length] = j;
				normNames[words.Length] = cp.NormalizeCityName(j);
				normPcs[words.Length] = NormalizePostcode(j);
				string s = cp.NormalizeInputStreetName(j);
				normStreets[words.Length] = s;
				// The "##" prefix gives this entry an empty name and postcode in the same
				// name#postcode#street key format.
				foundCombis["##" + s] = true;
				_freeCombinations.Add(new CityEnumerator(_gc, geoCenter, kmRadius, s, _heuristicCutoffScore, _breakTime));
			}
			// Prefix spans use the plain word count as their key. With from=0 the prefix is "",
			// and NormalizePostcode("") returns "", so an empty prefix used as a postcode means
			// that no postcode was given.
			for (int from = 0; from < words.Length; from++) {
				if (from <= MAX_WORDS_PER_PART) {
					string s = string.Join(" ", words, 0, from);
					if (!joinedWords.ContainsKey(from)) {
						joinedWords[from] = s;
						normNames[from] = cp.NormalizeCityName(s);
						normPcs[from] = NormalizePostcode(s);
						normStreets[from] = cp.NormalizeInputStreetName(s);
					}
					for (int to = from; to < words.Length; to++) {
						// Each span is limited to MAX_WORDS_PER_PART words. The suffix never
						// becomes empty because to stays below words.Length, but the middle is
						// empty when to equals from.
						if (to - from <= MAX_WORDS_PER_PART && words.Length - to <= MAX_WORDS_PER_PART) {
							// A span is keyed as 1024*start+end. With 5 words, from=1 and to=3
							// give middleKey=1027 (words 1..2) and suffixKey=3077 (words 3..4). With from=0 the
							// key equals the prefix key "to" and holds the same text, so the
							// ContainsKey guards reuse it.
							int middleKey = 1024 * from + to;
							int suffixKey = 1024 * to + words.Length;
							if (!joinedWords.ContainsKey(middleKey)) {
								string middleText = string.Join(" ", words, from, to - from);
								joinedWords[middleKey] = middleText;
								normNames[middleKey] = cp.NormalizeCityName(middleText);
								normPcs[middleKey] = NormalizePostcode(middleText);
								normStreets[middleKey] = cp.NormalizeInputStreetName(middleText);
							}
							if (!joinedWords.ContainsKey(suffixKey)) {
								string suffixText = string.Join(" ", words, to, words.Length - to);
								joinedWords[suffixKey] = suffixText;
								normNames[suffixKey] = cp.NormalizeCityName(suffixText);
								normPcs[suffixKey] = NormalizePostcode(suffixText);
								normStreets[suffixKey] = cp.NormalizeInputStreetName(suffixText);
							}
							// CityEnumerator with Start-Part of Name and both Pcs (if available)
							if (normPcs[middleKey] != null) {
								if (!foundCombis.ContainsKey(normNames[from] + "#" + normPcs[middleKey] + "#" + normStreets[suffixKey])) {
									foundCombis.Add(normNames[from] + "#" + normPcs[middleKey] + "#" + normStreets[suffixKey], true);
									_freeCombinations.Add(new CityEnumerator(_gc, normNames[from], joinedWords[from], normPcs[middleKey], normStreets[suffixKey], _heuristicCutoffScore, _breakTime));
								}
							}
							// CityEnumerator with Middle-Part of Name and both Pcs (if available)
							if (normPcs[from] != null) {
								if (!foundCombis.ContainsKey(normNames[middleKey] + "#" + normPcs[from] + "#" + normStreets[suffixKey])) {
									foundCombis.Add(normNames[middleKey] + "#" + normPcs[from] + "#" + normStreets[suffixKey], true);
									_freeCombinations.Add(new CityEnumerator(_gc, normNames[middleKey], joinedWords[middleKey], normPcs[from], normStreets[suffixKey], _heuristicCutoffScore, _breakTime));
								}
							}
							// CityEnumerator with middle part of Name and end-Pc (if available)
							if (normPcs[suffixKey] != null) {
								if (!foundCombis.ContainsKey(normNames[middleKey] + "#" + normPcs[suffixKey] + "#" + normStreets[from])) {
									foundCombis.Add(normNames[middleKey] + "#" + normPcs[suffixKey] + "#" + normStreets[from], true);
									_freeCombinations.Add(new CityEnumerator(_gc, normNames[middleKey], joinedWords[middleKey], normPcs[suffixKey], normStreets[from], _heuristicCutoffScore, _breakTime));
								}
							}
							// CityEnumerator with end of Name and start Pc (if available)
							if (normPcs[middleKey] != null) {
								if (!foundCombis.ContainsKey(normNames[suffixKey] + "#" + normPcs[middleKey] + "#" + normStreets[from])) {
									foundCombis.Add(normNames[suffixKey] + "#" + normPcs[middleKey] + "#" + normStreets[from], true);
									_freeCombinations.Add(new CityEnumerator(_gc, normNames[suffixKey], joinedWords[suffixKey], normPcs[middleKey], normStreets[from], _heuristicCutoffScore, _breakTime));
								}
							}
						}
					}
				}
			}
			// Children with a resolved postcode come first, then name-only ones, then nameless
			// ones. Cutoff copies are made after construction because each child was built with a
			// cutoff of 0.
			_freeCombinations.Sort(CombiCompare);
			foreach (CityEnumerator gc in _freeCombinations) {
				gc._cutoffScore = _cutoffScore;
			}
		}

		/// <summary>
		/// Descending EstimatedQuality, so the most promising combination comes first.
		/// </summary>
		private static int CombiCompare(CityEnumerator a, CityEnumerator b)
		{
			return b.EstimatedQuality.CompareTo(a.EstimatedQuality);
		}

		/// <summary>
		/// A rough ranking used only to order combinations. A parent reports its best child. A leaf
		/// reports 0 without a name, 100 with a resolved postcode index, and otherwise 90
		/// (WRONG_DISTRICT + 10).
		/// </summary>
		private int EstimatedQuality
		{
			get {
				if (_freeCombinations != null) {
					int best = 0;
					foreach (CityEnumerator ce in _freeCombinations) {
						best = Math.Max(ce.EstimatedQuality, best);
					}
					return best;
				} else {
					if (_normalizedName.Equals(string.Empty)) {
						return 0;
					} else {
						return (_postcodeIndex >= 0) ? NO_POSTCODE_PERC : WRONG_DISTRICT + 10;
					}
				}
			}
		}

		// Returns null if the input holds more word characters than the normalized postcode
        private string NormalizePostcode(string s)
        {
            // An empty span means that no postcode was given, and it is kept as "" rather than
            // null so it can still be used in a combination.
            if (s.Equals(string.Empty))
            {
                return "";
            }

            // When the plugin's normalized postcode is shorter than the input with its non-word
            // characters removed, the span contains more than a postcode and null is returned. For
            // example, if "12345 Foo" normalizes to "12345", then 5 is less than 8 and the span is
            // rejected.
            string pc = _gc.CountryPlugin.NormalizePostcode(s);
            string withoutNumbers = NON_WORD_CHARACTER.Replace(s, "");
            string withoutDigits = NON_WORD_CHARACTER.Replace(pc, "");
            if (pc.Length < withoutNumbers.Length)
            {
                return null;
            }
            else
            {
                return pc;
            }
        }

		/// <summary>
		/// Scales maxScore by how far input and correct agree from the start. Characters before the
		/// first mismatch weigh 100% and the rest weigh 85%. For input "12345" and correct "12399"
		/// the first mismatch is at 3: (3*100 + 2*85)/5 = 94, so a score of 80 becomes 80*94/100 =
		/// 75. The result never exceeds maxScore. maxLen is the divisor, so at least one string
		/// must be non-empty.
		/// </summary>
		private int PostcodePenalty(int maxScore, string input, string correct)
		{
			int maxLen = Math.Max(input.Length, correct.Length);
			int firstWrongChar = Math.Min(input.Length, correct.Length);
			for (int i = 0; i < Math.Min(input.Length, correct.Length); i++) {
				if (input[i] != correct[i]) {
					firstWrongChar = i; break;
				}
			}
			int percInput = (firstWrongChar * CityEnumerator.NO_POSTCODE_PERC + (maxLen - firstWrongChar) * CityEnumerator.INVALID_POSTCODE_PERC) / maxLen;
			return maxScore * percInput / CityEnumerator.NO_POSTCODE_PERC;
		}

		private IEnumerable<CityEnumerator.Record> CreatePostcodeResults() 
		{
			// Yields results only for a resolved postcode. Record is a struct, so each yield hands
			// out a copy and reusing rec for the next PG does not change records already returned.
			if (_postcodeIndex >= 0) {
                CityEnumerator.Record rec = new CityEnumerator.Record();
                rec.Geocoder = _gc;
                rec.StreetString = _normalizedStreetName;

                // Postcode only
                if (this._normalizedName.Equals(string.Empty))
                {
                    // A postcode alone gets the full 100. Next to a name it gets 85, so name
                    // matches found through CreateCityResults can rank above it.
                    rec.Quality = CityEnumerator.NO_POSTCODE_PERC;
                }
                else
                {
                    rec.Quality = CityEnumerator.INVALID_POSTCODE_PERC;
                }

				if (this._normalizedStreetName.Equals(string.Empty)) {
					if (this._normalizedName.Equals(string.Empty)) {
						// With no name and no street, a single postcode-only PG is returned; city
						// and part stay at -1.
						rec.Pg = new PG(_postcodeIndex, -1, -1);
						yield return rec;
					} else {
						foreach (int objIndex in _gc.GetCitiesWithPostcode(_postcodeIndex)) {
							rec.Pg = new PG(_postcodeIndex, objIndex, -1);
							yield return rec;
						}
					} 
				} else {
					// A street search needs part-level PGs, so every city part that has this
					// postcode is returned.
					foreach (PartId part in _gc.GetCityPartsWithPostcode(_postcodeIndex)) {
						rec.Pg = new PG(_postcodeIndex, part.CityIndex, part.PartIndex);
						yield return rec;
					}
				}
			}
		}

		/// <summary>
		/// Scores one name candidate and turns it into records. Without a street it yields at most
		/// one record. With a street it yields one record per part and postcode of the city.
		/// Records below the cutoff are not yielded.
		/// </summary>
		private IEnumerable<CityEnumerator.Record> CreateCityResults(NameId nid, System.DateTime breakTime)
		{
			CityEnumerator.Record rec = new CityEnumerator.Record();
			rec.StreetString = this._normalizedStreetName;
			rec.Geocoder = _gc;
			int score = 0;
			// Calculate name score of city/part
			if (nid.PartIndex < 0) {
				string cn = _gc.GetCityName(nid);
				string[] words = _gc.CountryPlugin.GetCityMainWords(cn);
				cn = _gc.CountryPlugin.NormalizeCityName(cn);
				score = _gc.GetCityScore(cn, this._normalizedName, words, _mainWords, _cutoffScore, breakTime);
			} else {
				string cn = _gc.GetCityName(new NameId(nid.ObjectIndex, -1, 0));
				string pn = _gc.GetCityName(nid);
				string[] words = _gc.CountryPlugin.GetCityMainWords(cn + "-" + pn);
				string fn = _gc.CountryPlugin.NormalizeCityName(cn) + "#" + _gc.CountryPlugin.NormalizeCityName(pn);
				score = _gc.GetCityScore(fn, this._normalizedName, words, _mainWords, _cutoffScore, breakTime);
			}
			
			if (this._normalizedStreetName.Equals(string.Empty)) {
				// no Street -> only postcode instead
				bool correctPostcode = false;
				// The PG keeps the postcode only when it belongs to this city or part; otherwise
				// the postcode slot is -1.
				if (this._postcodeIndex >= 0 && _gc.PostcodeInCity(_postcodeIndex, new PartId(nid.ObjectIndex, nid.PartIndex))) {
					correctPostcode = true;
				}
				rec.Pg = new PG(correctPostcode ? this._postcodeIndex : -1, nid.ObjectIndex, nid.PartIndex);
				if (this._postcodeIndex == -2) {
					score = score * CityEnumerator.NO_POSTCODE_PERC / CityEnumerator.NO_POSTCODE_PERC;
				} else if (!correctPostcode) {
					// The penalty compares against the first valid postcode of the place. If there
					// is none, "" is used, which gives the full 85%: a score of 90 becomes
					// 90*85/100 = 76.
					string wrongPostcode = "";
					foreach (int pc in _gc.GetCityPostcodes(nid.ObjectIndex, nid.PartIndex)) {
						if (pc >= 0) {
							wrongPostcode = _gc.GetPostcode(pc); break;
						}
					}
					score = PostcodePenalty(score, this._normalizedPostcode, wrongPostcode);
				}
				rec.Quality = score;
				if (rec.Quality >= this._cutoffScore) {
					yield return rec;
				}
			} else {
				// street is given
				if (nid.PartIndex < 0) {
					// city or district
					if (_postcodeIndex == -2) {
						score = score * CityEnumerator.NO_POSTCODE_PERC / CityEnumerator.NO_POSTCODE_PERC;
					}
					// Penalties only lower a score, so a name score already below the cutoff
					// cannot produce any record and the expansion is skipped.
					if (score >= _cutoffScore) { // is city name credible?
						foreach (int partIdx in _gc.GetCityParts(nid.ObjectIndex)) {
							foreach (int pc in _gc.GetCityPostcodes(nid.ObjectIndex, partIdx)) {
								rec.Pg = new PG(pc, nid.ObjectIndex, partIdx);
								rec.Quality = score;
								// A matching postcode keeps the score. When no postcode was given
								// (-2) the score is also kept. Any other postcode is penalized
								// against the input.
								if (pc == _postcodeIndex) {
									rec.Quality = score;
								} else if (_postcodeIndex != -2) {
									rec.Quality = PostcodePenalty(score, this._normalizedPostcode, _gc.GetPostcode(pc));
								}
								if (rec.Quality >= _cutoffScore) {
									yield return rec;
								}
							}
						}
					}
				} else {
					// city or exact district
					if (_postcodeIndex == -2) {
						score = score * CityEnumerator.NO_POSTCODE_PERC / CityEnumerator.NO_POSTCODE_PERC;
					}
					if (score >= _cutoffScore) { // is city name credible?
						foreach (int partIdx in _gc.GetCityParts(nid.ObjectIndex)) {
							int sd = score;
							// Parts other than the named one are scaled to 80%; for example 90
							// becomes 72. The cutoff is then checked again before their postcodes
							// are expanded.
							if (partIdx != nid.PartIndex) {
								sd = sd * CityEnumerator.WRONG_DISTRICT / CityEnumerator.NO_POSTCODE_PERC;
							}
							if (sd >= _cutoffScore) {
								foreach (int pc in _gc.GetCityPostcodes(nid.ObjectIndex, partIdx)) {
									rec.Pg = new PG(pc, nid.ObjectIndex, partIdx);
									rec.Quality = sd;
									if (pc == _postcodeIndex) {
										rec.Quality = sd;
									} else if (_postcodeIndex != -2) {
										rec.Quality = PostcodePenalty(sd, this._normalizedPostcode, _gc.GetPostcode(pc));
									}
									if (rec.Quality >= _cutoffScore) {
										yield return rec;
									}
								}
							}
						}
					}
				}
			}
		}

		// local search (circular search)
		private IEnumerable<CityEnumerator.Record> EnumerateLocal(Dictionary<PG, int> processedPGs)
		{
			// Local scores run from 80 at the center down to 50 at the rim, so nothing can pass a
			// cutoff above 80.
			if (_cutoffScore <= CityEnumerator.WRONG_DISTRICT) {
				List<KeyValuePair<PG, int>> pgScores = new List<KeyValuePair<PG, int>>();
				foreach (KeyValuePair<PG, Point> pgCenter in _gc.GetLocalCentroids()) {
					float distance = GeometryTools.GeoDistance(this._geoCenter, pgCenter.Value);
					if (distance <= _kmRadius) {
						float percent = distance / _kmRadius;
						// The score falls linearly with distance. At 5 km in a 20 km radius,
						// 30*0.25 = 7.5 truncates to 7, giving 73.
						int score = WRONG_DISTRICT - (int)(30 * percent);
						pgScores.Add(new KeyValuePair<PG, int>(pgCenter.Key, score));
					}
				}
				pgScores.Sort(CompareScore);
				// Only the 20 best centroids are kept. The cutoff and break time are checked on
				// every step because both can change while the caller pulls results.
				if (pgScores.Count > 20) pgScores.RemoveRange(20, pgScores.Count - 20);
				foreach (KeyValuePair<PG, int> pgScore in pgScores) {
					if (pgScore.Value < _cutoffScore || DateTime.UtcNow > _breakTime) break;
					// Skips a PG only if it was already emitted at this quality or better.
					// Recording the emitted quality is left to the caller.
					if (!processedPGs.ContainsKey(pgScore.Key) || processedPGs[pgScore.Key] < pgScore.Value) {
						var rec = new Record();
						rec.Pg = pgScore.Key;
						rec.Quality = pgScore.Value;
						rec.StreetString = this._normalizedStreetName;
						rec.Geocoder = _gc;
						yield return rec;
					}
				}
			}
		}
		
		private static int CompareScore(KeyValuePair<PG, int> a, KeyValuePair<PG, int> b)
		{
			return b.Value.CompareTo(a.Value);
		}

		/// <summary>
		/// Collects all candidates for every main word plus the postcode results before yielding
		/// anything, then sorts them best first so the loop can stop at the first record below the
		/// cutoff. The same PG may be produced by several words; the processed-PG check removes the
		/// weaker repeats once the caller has recorded the stronger one.
		/// </summary>
		private IEnumerable<CityEnumerator.Record> EnumerateExact_NP(Dictionary<PG, int> processedPGs)
		{
			List<CityEnumerator.Record> result = new List<Record>();
			if (!_normalizedName.Equals("")) {
				foreach (string word in _mainWords) {
					ICollection<NameId> candidates = _gc.GetMainWordCandidates(word);
					foreach (NameId nid in candidates) {
						foreach (CityEnumerator.Record res in CreateCityResults(nid, this._breakTime)) {
							result.Add(res);
						}
					}
				}
			}
			if (_postcodeIndex >= 0) {
				foreach (CityEnumerator.Record r in CreatePostcodeResults()) {
					result.Add(r);
				}
			}
			result.Sort();
			foreach (CityEnumerator.Record rec in result) {
				if (rec.Quality < _cutoffScore) break;
				if (!processedPGs.ContainsKey(rec.Pg) || processedPGs[rec.Pg] < rec.Quality) {
					yield return rec;
				}
			}
		}

		private IEnumerable<CityEnumerator.Record> EnumerateHeuristic_NP(Dictionary<PG, int> processedPGs)
		{
			// Trigram search runs only while the cutoff is at or below the heuristic cutoff.
			// Raising the cutoff above it during enumeration ends this phase at the next check.
			if (_cutoffScore <= _heuristicCutoffScore) {
				if (_normalizedName.Equals("")) {
					// With neither name nor postcode, the only heuristic is a radius search around
					// _geoCenter, which is how the local child built in free-text mode yields
					// results.
					if (_postcodeIndex == -2) {
						foreach (CityEnumerator.Record rec in EnumerateLocal(processedPGs)) {
							yield return rec;
						}
					}
				} else {
					int normalCase = _heuristicCutoffScore;
					if (_postcodeIndex == -2) {
						normalCase = normalCase * NO_POSTCODE_PERC / NO_POSTCODE_PERC;
					}
					foreach (NameId ti in _gc.GetTrigramCandidates(_normalizedName)) {
						foreach (CityEnumerator.Record rec in CreateCityResults(ti, this._breakTime)) {
							if (_cutoffScore > normalCase) break;
							if (rec.Quality >= _cutoffScore && (!processedPGs.ContainsKey(rec.Pg) || processedPGs[rec.Pg] < rec.Quality)) {
								yield return rec;
							}
						}
						// The break time and the cutoff are rechecked after each trigram
						// candidate, so a slow candidate list stops early once time runs out or
						// the caller raises the cutoff.
						if (_cutoffScore > normalCase || System.DateTime.UtcNow > _breakTime || _cutoffScore > _heuristicCutoffScore) break;
					}
				}
			}
		}

		/// <summary>
		/// Merges the children's exact streams. The queue holds, for each child, the quality of its
		/// current record paired with the child's index, and each child has at most one entry at a
		/// time. Children with the same street string share one processed dictionary, so a PG
		/// reached through several splits is passed on only when its quality improves. Records
		/// below the cutoff are dropped, but their child is still advanced.
		/// </summary>
		private IEnumerable<CityEnumerator.Record> EnumerateExact_Free(Dictionary<string, Dictionary<PG, int>> processedPGs)
		{
			IEnumerator<CityEnumerator.Record>[] enumerators = new IEnumerator<CityEnumerator.Record>[_freeCombinations.Count];
			PriorityQueue<int, int> combinations = new PriorityQueue<int, int>(false);
			for (int i = 0; i < _freeCombinations.Count; i++) {
				// The dictionary is looked up by the child's street. CreateProcessedPGs must have
				// created an entry for every child's street before this runs.
				enumerators[i] = _freeCombinations[i].EnumerateExact_NP(processedPGs[_freeCombinations[i]._normalizedStreetName]).GetEnumerator();
				if (enumerators[i].MoveNext()) {
					combinations.Enqueue(enumerators[i].Current.Quality, i);
				}
			}
			while (combinations.Count > 0) {
				KeyValuePair<int, int> best = combinations.Dequeue();
				if (best.Key >= _cutoffScore) {
					CityEnumerator.Record rec = enumerators[best.Value].Current;
					Dictionary<PG, int> globalProcessedPGs = processedPGs[_freeCombinations[best.Value]._normalizedStreetName];
					if (!globalProcessedPGs.ContainsKey(rec.Pg) || globalProcessedPGs[rec.Pg] < best.Key) {
						yield return rec;
					}
				}
				if (enumerators[best.Value].MoveNext()) {
					combinations.Enqueue(enumerators[best.Value].Current.Quality, best.Value);
				}
			}
		}

		/// <summary>
		/// Same merge as EnumerateExact_Free, but over the children's heuristic streams.
		/// </summary>
		private IEnumerable<CityEnumerator.Record> EnumerateHeuristic_Free(Dictionary<string, Dictionary<PG, int>> processedPGs)
		{
			IEnumerator<CityEnumerator.Record>[] enumerators = new IEnumerator<CityEnumerator.Record>[_freeCombinations.Count];
			PriorityQueue<int, int> combinations = new PriorityQueue<int, int>(false);
			for (int i = 0; i < _freeCombinations.Count; i++) {
				enumerators[i] = _freeCombinations[i].EnumerateHeuristic_NP(processedPGs[_freeCombinations[i]._normalizedStreetName]).GetEnumerator();
				if (enumerators[i].MoveNext()) {
					combinations.Enqueue(enumerators[i].Current.Quality, i);
				}
			}
			while (combinations.Count > 0) {
				KeyValuePair<int, int> best = combinations.Dequeue();
				if (best.Key >= _cutoffScore) {
					CityEnumerator.Record rec = enumerators[best.Value].Current;
					Dictionary<PG, int> globalProcessedPGs = processedPGs[_freeCombinations[best.Value]._normalizedStreetName];
					if (!globalProcessedPGs.ContainsKey(rec.Pg) || globalProcessedPGs[rec.Pg] < best.Key) {
						yield return rec;
					}
				}
				if (enumerators[best.Value].MoveNext()) {
					combinations.Enqueue(enumerators[best.Value].Current.Quality, best.Value);
				}
			}
		}

		//-----------------------------------------------------------------

		public IEnumerable<CityEnumerator.Record> Enumerate(string name, string postcode)
		{
			// The exact phase runs first, so the heuristic phase only adds PGs that are new or
			// score higher than before. processedPGs is updated after each yield and is shared
			// with the inner enumerators, which use it to skip repeats.
			Init(name, postcode);
			Dictionary<PG, int> processedPGs = new Dictionary<PG, int>();
			foreach (CityEnumerator.Record rec in EnumerateExact_NP(processedPGs)) {
				if (!processedPGs.ContainsKey(rec.Pg) || processedPGs[rec.Pg] < rec.Quality) {
					yield return rec;
					processedPGs[rec.Pg] = rec.Quality;
				}
			}
			foreach (CityEnumerator.Record rec in EnumerateHeuristic_NP(processedPGs)) {
				if (!processedPGs.ContainsKey(rec.Pg) || processedPGs[rec.Pg] < rec.Quality) {
					yield return rec;
					processedPGs[rec.Pg] = rec.Quality;
				}
			}
		}

		public IEnumerable<CityEnumerator.Record> Enumerate(string searchString)
		{
			// Records carry their child's street string, so rec.StreetString selects the same
			// dictionary the child checked against.
			Init(searchString);
			Dictionary<string, Dictionary<PG, int>> processedPGs = CreateProcessedPGs();
			foreach (CityEnumerator.Record rec in EnumerateExact_Free(processedPGs)) {
				if (!processedPGs[rec.StreetString].ContainsKey(rec.Pg) || processedPGs[rec.StreetString][rec.Pg] < rec.Quality) {
					yield return rec;
					processedPGs[rec.StreetString][rec.Pg] = rec.Quality;
				}
			}
			foreach (CityEnumerator.Record rec in EnumerateHeuristic_Free(processedPGs)) {
				if (!processedPGs[rec.StreetString].ContainsKey(rec.Pg) || processedPGs[rec.StreetString][rec.Pg] < rec.Quality) {
					yield return rec;
					processedPGs[rec.StreetString][rec.Pg] = rec.Quality;
				}
			}
		}

		public IEnumerable<Record> Enumerate(Point geoCenter, float maxKmDistance)
		{
			// Radius search only. This instance's cutoff and break time still bound the results.
			Init(geoCenter, maxKmDistance);
			Dictionary<PG, int> processedPGs = new Dictionary<PG, int>();
			foreach (CityEnumerator.Record rec in EnumerateLocal(processedPGs)) {
				if (!processedPGs.ContainsKey(rec.Pg) || processedPGs[rec.Pg] < rec.Quality) {
					yield return rec;
					processedPGs[rec.Pg] = rec.Quality;
				}
			}
		}

		/// <summary>
		/// Creates one empty dictionary per distinct child street. Repeated streets just replace an
		/// empty dictionary before any use, so there is no loss.
		/// </summary>
		private Dictionary<string, Dictionary<PG, int>> CreateProcessedPGs()
		{
			var res = new Dictionary<string, Dictionary<PG, int>>();
			foreach (var f in _freeCombinations) {
				res[f._normalizedStreetName] = new Dictionary<PG, int>();
			}
			return res;
		}

		public int CutoffScore {
			get {
				return _cutoffScore;
			}
			// Propagates down to every child and grandchild. It may be set while an enumeration is
			// running, because the lazy loops read the cutoff each time they step.
			set {
				_cutoffScore = value;
				if (_freeCombinations != null) {
					foreach (CityEnumerator i in _freeCombinations) {
						i.CutoffScore = value;
					}
				}
			}
		}

		//-----------------------------------------------------------------

		public static IEnumerable<CityEnumerator.Record> Enumerate(CityEnumerator[] enumerators, string name, string postcode)
		{
			// Merges several enumerators, each with its own Geocoder, cutoff and processed
			// dictionary, for the same name and postcode. The exact phase finishes for all of them
			// before any heuristic stream starts, so every exact result comes before every
			// heuristic one. Each record is compared against its own enumerator's cutoff.
			IEnumerator<CityEnumerator.Record>[] enumerators2 = new IEnumerator<CityEnumerator.Record>[enumerators.Length];
			PriorityQueue<int, int> combinations = new PriorityQueue<int, int>(false);
			var processedPGs = new Dictionary<PG, int>[enumerators.Length];
			for (int i = 0; i < enumerators.Length; i++) {
				enumerators[i].Init(name, postcode);
				processedPGs[i] = new Dictionary<PG, int>();
				enumerators2[i] = enumerators[i].EnumerateExact_NP(processedPGs[i]).GetEnumerator();
				if (enumerators2[i].MoveNext()) {
					combinations.Enqueue(enumerators2[i].Current.Quality, i);
				}
			}
			while (combinations.Count > 0) {
				KeyValuePair<int, int> best = combinations.Dequeue();
				if (best.Key >= enumerators[best.Value].CutoffScore) {
					var rec = enumerators2[best.Value].Current;
					if (!processedPGs[best.Value].ContainsKey(rec.Pg) || processedPGs[best.Value][rec.Pg] < rec.Quality) {
						yield return rec;
						processedPGs[best.Value][rec.Pg] = rec.Quality;
					}
				}
				if (enumerators2[best.Value].MoveNext()) {
					combinations.Enqueue(enumerators2[best.Value].Current.Quality, best.Value);
				}
			}

			// The queue is empty here because the first loop ran until it drained, so it can be
			// reused for the heuristic phase.
			for (int i = 0; i < enumerators.Length; i++) {
				enumerators2[i] = enumerators[i].EnumerateHeuristic_NP(processedPGs[i]).GetEnumerator();
				if (enumerators2[i].MoveNext()) {
					combinations.Enqueue(enumerators2[i].Current.Quality, i);
				}
			}
			while (combinations.Count > 0) {
				KeyValuePair<int, int> best = combinations.Dequeue();
				if (best.Key >= enumerators[best.Value].CutoffScore) {
					var rec = enumerators2[best.Value].Current;
					if (!processedPGs[best.Value].ContainsKey(rec.Pg) || processedPGs[best.Value][rec.Pg] < rec.Quality) {
						yield return rec;
						processedPGs[best.Value][rec.Pg] = rec.Quality;
					}
				}
				if (enumerators2[best.Value].MoveNext()) {
					combinations.Enqueue(enumerators2[best.Value].Current.Quality, best.Value);
				}
			}
		}

		public static IEnumerable<CityEnumerator.Record> Enumerate(CityEnumerator[] enumerators, string searchStr)
		{
			// Free-text counterpart of the merge above. Each enumerator splits searchStr with its
			// own country plugin and keeps its own per-street dictionaries.
			IEnumerator<CityEnumerator.Record>[] enumerators2 = new IEnumerator<CityEnumerator.Record>[enumerators.Length];
			PriorityQueue<int, int> combinations = new PriorityQueue<int, int>(false);
			var processedPGs = new Dictionary<string, Dictionary<PG, int>>[enumerators.Length];
			for (int i = 0; i < enumerators.Length; i++) {
				enumerators[i].Init(searchStr);
				processedPGs[i] = enumerators[i].CreateProcessedPGs();
				enumerators2[i] = enumerators[i].EnumerateExact_Free(processedPGs[i]).GetEnumerator();
				if (enumerators2[i].MoveNext()) {
					combinations.Enqueue(enumerators2[i].Current.Quality, i);
				}
			}
			while (combinations.Count > 0) {
				KeyValuePair<int, int> best = combinations.Dequeue();
				if (best.Key >= enumerators[best.Value].CutoffScore) {
					var rec = enumerators2[best.Value].Current;
					if (!processedPGs[best.Value][rec.StreetString].ContainsKey(rec.Pg) || processedPGs[best.Value][rec.StreetString][rec.Pg] < rec.Quality) {
						yield return rec;
						processedPGs[best.Value][rec.StreetString][rec.Pg] = rec.Quality;
					}
				}
				if (enumerators2[best.Value].MoveNext()) {
					combinations.Enqueue(enumerators2[best.Value].Current.Quality, best.Value);
				}
			}

			for (int i = 0; i < enumerators.Length; i++) {
				enumerators2[i] = enumerators[i].EnumerateHeuristic_Free(processedPGs[i]).GetEnumerator();
				if (enumerators2[i].MoveNext()) {
					combinations.Enqueue(enumerators2[i].Current.Quality, i);
				}
			}
			while (combinations.Count > 0) {
				KeyValuePair<int, int> best = combinations.Dequeue();
				if (best.Key >= enumerators[best.Value].CutoffScore) {
					Record rec = enumerators2[best.Value].Current;
					if (!processedPGs[best.Value][rec.StreetString].ContainsKey(rec.Pg) || processedPGs[best.Value][rec.StreetString][rec.Pg] < rec.Quality) {
						yield return rec;
						processedPGs[best.Value][rec.StreetString][rec.Pg] = rec.Quality;
					}
				}
				if (enumerators2[best.Value].MoveNext()) {
					combinations.Enqueue(enumerators2[best.Value].Current.Quality, best.Value);
				}
			}
		}

		/// <summary>
		/// Like the free-text merge, but with a positive radius each enumerator also gets a child
		/// that searches around geoCenter, provided the text has fewer than MAX_WORDS_PER_PART
		/// words.
		/// </summary>
		public static IEnumerable<Record> Enumerate(CityEnumerator[] enumerators, string searchStr, Point geoCenter, float maxKmRadius)
		{
			IEnumerator<CityEnumerator.Record>[] enumerators2 = new IEnumerator<CityEnumerator.Record>[enumerators.Length];
			PriorityQueue<int, int> combinations = new PriorityQueue<int, int>(false);
			var processedPGs = new Dictionary<string, Dictionary<PG, int>>[enumerators.Length];
			for (int i = 0; i < enumerators.Length; i++) {
				enumerators[i].Init(searchStr, geoCenter, maxKmRadius);
				processedPGs[i] = enumerators[i].CreateProcessedPGs();
				enumerators2[i] = enumerators[i].EnumerateExact_Free(processedPGs[i]).GetEnumerator();
				if (enumerators2[i].MoveNext()) {
					combinations.Enqueue(enumerators2[i].Current.Quality, i);
				}
			}
			while (combinations.Count > 0) {
				KeyValuePair<int, int> best = combinations.Dequeue();
				if (best.Key >= enumerators[best.Value].CutoffScore) {
					CityEnumerator.Record rec = enumerators2[best.Value].Current;
					if (!processedPGs[best.Value][rec.StreetString].ContainsKey(rec.Pg) || processedPGs[best.Value][rec.StreetString][rec.Pg] < rec.Quality) {
						yield return rec;
						processedPGs[best.Value][rec.StreetString][rec.Pg] = rec.Quality;
					}
				}
				if (enumerators2[best.Value].MoveNext()) {
					combinations.Enqueue(enumerators2[best.Value].Current.Quality, best.Value);
				}
			}

			for (int i = 0; i < enumerators.Length; i++) {
				enumerators2[i] = enumerators[i].EnumerateHeuristic_Free(processedPGs[i]).GetEnumerator();
				if (enumerators2[i].MoveNext()) {
					combinations.Enqueue(enumerators2[i].Current.Quality, i);
				}
			}
			while (combinations.Count > 0) {
				KeyValuePair<int, int> best = combinations.Dequeue();
				if (best.Key >= enumerators[best.Value].CutoffScore) {
					Record rec = enumerators2[best.Value].Current;
					if (!processedPGs[best.Value][rec.StreetString].ContainsKey(rec.Pg) || processedPGs[best.Value][rec.StreetString][rec.Pg] < rec.Quality) {
						yield return rec;
						processedPGs[best.Value][rec.StreetString][rec.Pg] = rec.Quality;
					}
				}
				if (enumerators2[best.Value].MoveNext()) {
					combinations.Enqueue(enumerators2[best.Value].Current.Quality, best.Value);
				}
			}
		}

		/// <summary>
		/// Uses the CutoffScore setter, so children in free-text mode are updated as well.
		/// </summary>
		public static void SetCutoff(CityEnumerator[] enumerators, int value)
		{
			foreach (CityEnumerator ce in enumerators) {
				ce.CutoffScore = value;
			}
		}
	}
}
