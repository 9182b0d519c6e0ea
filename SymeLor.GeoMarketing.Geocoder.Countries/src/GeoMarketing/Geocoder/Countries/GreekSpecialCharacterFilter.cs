using System.Collections.Generic;
using SymeLor.GeoMarketing.Backend.Geocoder;

namespace SymeLor.GeoMarketing.Geocoder.Countries
{
	/// <summary>
	/// Provides a filter to replace all special characters in a string by their base character.
	/// Additionally, other non-letter characters between words are replaced by a single blank.
	/// </summary>
	public class GreekSpecialCharacterFilter
	{
		#region Data Members

		private readonly Dictionary<char, string> _characters;
        private readonly bool _keepSlashes;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the GreekSpecialCharacterFilter class
		/// using a given list of special replacements.
		/// </summary>
		/// <param name="characters">The special replacement characters which should be replaced.</param>
		public GreekSpecialCharacterFilter(Dictionary<char, string> characters) : this(characters, false)
		{}
        public GreekSpecialCharacterFilter(Dictionary<char, string> characters, bool keepSlashes)
        {
            _characters = characters;
            _keepSlashes = keepSlashes;
        }
		#endregion

		#region Functions

		/// <summary>
		/// Runs the iteration over the characters of the given string removing and replacing
		/// all special characters for (and with) their ASCII Extended counterparts.
		/// </summary>
		/// <param name="s">The string to replace the special characters for.</param>
		/// <returns>A string with all special characters replaced for their ASCII Extended 
		/// counterpart.</returns>
        public IEnumerable<char> ApplyTo(string s)
        {
            // Starting in Start means leading separators never produce a blank or dash.
            GenericCountryPlugin.State state = GenericCountryPlugin.State.Start;
            string str = s;
            for (int i = 0; i < str.Length; ++i)
            {
                char c = (str[i]);
                if (c >= 'a' && c <= 'z' // Latin
                    || c >= '0' && c <= '9'
                    || (c >= '\u03b1' && c <= '\u03c9')
                    ) // Greek small
                {
                    // A pending separator is written only when the next word character arrives, so
                    // trailing separators are dropped and a run of them becomes a single
                    // character.
                    if (state == GenericCountryPlugin.State.AfterSpace)
                    {
                        yield return ' ';
                    }
                    else if (state == GenericCountryPlugin.State.AfterDash)
                    {
                        yield return '-';
                    }
                    // Final sigma is folded to the ordinary sigma so that both spellings compare
                    // equal.
                    if (c.Equals('\u03c2')) // Greek final s
                        yield return '\u03c3'; // Greek small s
                    else
                        yield return c;

                    state = GenericCountryPlugin.State.AfterWord;
                    continue;
                }
                else if (c >= 'A' && c <= 'Z') // Latin
                {
                    if (state == GenericCountryPlugin.State.AfterSpace)
                    {
                        yield return ' ';
                    }
                    else if (state == GenericCountryPlugin.State.AfterDash)
                    {
                        yield return '-';
                    }
                    yield return (char)(c - 'A' + 'a');
                    state = GenericCountryPlugin.State.AfterWord;
                    continue;
                }
                else if (c >= '\u0391' && c <= '\u03a9') // Greek capital
                {
                    if (state == GenericCountryPlugin.State.AfterSpace)
                    {
                        yield return ' ';
                    }
                    else if (state == GenericCountryPlugin.State.AfterDash)
                    {
                        yield return '-';
                    }

                    // Shifts from Greek capitals to small letters. U+03A2 has no capital, so its
                    // small form, final sigma, is never produced from this branch.
                    yield return (char)(c - '\u0391' + '\u03b1');
                    state = GenericCountryPlugin.State.AfterWord;
                    continue;
                }
                else if (c == '-') // Dash
                {
                    // A dash after a blank replaces the pending blank. A dash before any word
                    // character is ignored.
                    if (state != GenericCountryPlugin.State.Start)
                        state = GenericCountryPlugin.State.AfterDash;
                    continue;
                }
                else if (_keepSlashes && c == '/') // Slash
                {
                    // A pending dash is written out before the slash; a pending blank is dropped.
                    if (state == GenericCountryPlugin.State.AfterDash)
                    {
                        yield return '-';
                    }
                    yield return '/';
                    state = GenericCountryPlugin.State.AfterSlash;
                    continue;
                }
				else if (_characters.ContainsKey(c)) // Special character
                {
                    if (state == GenericCountryPlugin.State.AfterSpace)
                    {
                        yield return ' ';
                    }
                    else if (state == GenericCountryPlugin.State.AfterDash)
                    {
                        yield return '-';
                    }
					foreach (char converted in _characters[c])
					{
						yield return converted;
					}
					state = GenericCountryPlugin.State.AfterWord;
					continue;
				}
				else if (!char.IsLetterOrDigit(c))
				{
					// Only a word ends on punctuation. After a dash or slash the pending state
					// stays as it is.
					switch (state) {
						case GenericCountryPlugin.State.AfterWord:
							state = GenericCountryPlugin.State.AfterSpace;
							break;
						default:
							break;
					}
					continue;
				}
			}
		}

		#endregion
	}
}
