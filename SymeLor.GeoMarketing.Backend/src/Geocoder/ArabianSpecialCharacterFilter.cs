/*
 * Lazily turns a string into a lowercase key, one character at a time. ASCII lowercase letters,
 * digits and characters in several Arabic Unicode blocks pass unchanged, ASCII capitals are
 * lowered, and characters in the supplied map become their mapped text. Other non-letter,
 * non-digit runs collapse into one pending space or dash, written only when a kept character
 * follows, so leading and trailing separators vanish. A GenericCountryPlugin.State value carried
 * through the loop records what came last. Nothing runs until the result is enumerated.
 */
using System.Collections.Generic;

namespace SymeLor.GeoMarketing.Backend.Geocoder
{
    public class ArabianSpecialCharacterFilter
    {
        #region Privat members

        /// <summary>
        /// Replacement text per character; it is reached only after the Arabic, ASCII, dash and
        /// (when kept) slash branches, so mapping those characters has no effect.
        /// </summary>
        private Dictionary<char, string> _characters;
        private bool _keepSlashes;
        #endregion

        #region Konstruktoren

        /// <summary>
        /// Without the flag, '/' acts as a separator unless the map lists it.
        /// </summary>
        public ArabianSpecialCharacterFilter(Dictionary<char, string> characters) : this(characters, false)
        {
        }

        public ArabianSpecialCharacterFilter(Dictionary<char, string> characters, bool keepSlashes)
        {
            _characters = characters;
            _keepSlashes = keepSlashes;
        }
        #endregion

        #region Methoden

        public IEnumerable<char> ApplyTo(string s)
        {
            var state = GenericCountryPlugin.State.Start;
            
            // check all characters individually and keep only the allowed ones                  
            foreach (var originalChar in s)
            {
                // note: uppercase letters are converted to lowercase here!
                if ((originalChar >= 'a' && originalChar <= 'z') || 
                    (originalChar >= '0' && originalChar <= '9') ||
                    (originalChar >= '\u0600' && originalChar <= '\u06FF') || // Arabic
                    (originalChar >= '\u0750' && originalChar <= '\u077F') ||
                    (originalChar >= '\uFB50' && originalChar <= '\uFDFF') ||
                    (originalChar >= '\uFE70' && originalChar <= '\uFEFF') // Arabic
                    )
                {
                    // insert pending blank or dash
                    if (state == GenericCountryPlugin.State.AfterSpace)
                        yield return ' ';
                    else if (state == GenericCountryPlugin.State.AfterDash)
                        yield return '-';

                    yield return originalChar;
                    state = GenericCountryPlugin.State.AfterWord;
                }
                else if (originalChar >= 'A' && originalChar <= 'Z')
                {
                    // insert pending blank or dash
                    if (state == GenericCountryPlugin.State.AfterSpace)
                        yield return ' ';
                    else if (state == GenericCountryPlugin.State.AfterDash)
                        yield return '-';

                    yield return (char)(originalChar - 'A' + 'a');
                    state = GenericCountryPlugin.State.AfterWord;
                }
                else if (originalChar == '-')
                {
                    // A leading dash is dropped; later it overrides a pending space, so "a - b"
                    // gives "a-b", and further separators leave it pending.
                    if (state != GenericCountryPlugin.State.Start) state = GenericCountryPlugin.State.AfterDash;
                }
                else if (_keepSlashes && originalChar == '/')
                {
                    // The slash is written at once: a pending dash goes before it but a pending
                    // space is dropped, so "a /b" gives "a/b". AfterSlash never becomes a pending
                    // space, so "a/ b" also gives "a/b".
                    if (state == GenericCountryPlugin.State.AfterDash)
                        yield return '-';

                    yield return '/';
                    state = GenericCountryPlugin.State.AfterSlash;
                }
                else if (_characters.ContainsKey(originalChar))
                {
                    // insert pending blank or dash, as necessary
                    if (state == GenericCountryPlugin.State.AfterSpace)
                        yield return ' ';
                    else if (state == GenericCountryPlugin.State.AfterDash)
                        yield return '-';

                    // replace characters by their mapped text instead of removing them
                    string s2 = _characters[originalChar];
                    // Mapped text is emitted as it stands, without lowercasing or filtering, and
                    // counts as a word for the next separator.
                    foreach (var c in s2)
                        yield return c;
                    state = GenericCountryPlugin.State.AfterWord;
                }
                else if (!char.IsLetterOrDigit(originalChar))
                {
                    // Only non-letters and non-digits reach here; letters outside the accepted
                    // ranges and the map, such as accented Latin ones, match no branch and are
                    // dropped without a separator, so "éa" gives "a".
                    switch (state)
                    {
                        case GenericCountryPlugin.State.Start:
                            break;

                        case GenericCountryPlugin.State.AfterWord:    // non-alphanumeric after a word is a space
                            state = GenericCountryPlugin.State.AfterSpace;
                            break;

                        case GenericCountryPlugin.State.AfterSpace:
                        case GenericCountryPlugin.State.AfterDash:
                        case GenericCountryPlugin.State.AfterSlash:
                            break;  // no change
                    }
                }
            }
        }
        #endregion
    }
}
