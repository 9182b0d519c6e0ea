using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Filters
{
    /// <summary>
    /// This class allows to find the most appropriate code pages allowing to read files which do not have BOMs.
    /// </summary>
    internal class CodePageFinder
    {
        /// <summary>
        /// This class allows to count the "actual" errors over in the BestFitFallback and counts the number of errors when using the cp850 or other codepages which are not an end all be all for Unicode.
        /// </summary>
        private class CountingEncoderFallback : EncoderFallback
        {
            #region Fields

            private Dictionary<char, int> _characterCounts;
            private int _errorCount;
            private Dictionary<char, bool> _charactersMet;

            #endregion

            #region Constructor

            /// <summary>
            /// Constructor for the CountingEncoderFallback
            /// </summary>
            /// <param name="characterCounts">The counts for the characters</param>
            public CountingEncoderFallback(Dictionary<char, int> characterCounts)
            {
                _characterCounts = characterCounts;
                _charactersMet = new Dictionary<char, bool>();
            }

            #endregion

            #region Overrides

            /// <summary>
            /// Creates the fallback buffer for encoding the string.
            /// </summary>
            /// <returns>the encoding buffer</returns>
            public override EncoderFallbackBuffer CreateFallbackBuffer()
            {
                return new CountingEncoderFallbackBuffer(this);
            }

            /// <summary>
            /// Gets the maxsize of the FallbackBuffer
            /// </summary>
            public override int MaxCharCount
            {
                // This mirrors the replacement fallback, because every replacement character is
                // produced by that fallback's buffer.
                get { return EncoderFallback.ReplacementFallback.MaxCharCount; }
            }

            #endregion

            #region Methods

            /// <summary>
            /// This method is used to count the different errors.
            /// </summary>
            /// <param name="c">the character that could not be encoded</param>
            public void AddMismatch(char c)
            {
                // Each distinct character adds its full occurrence count only the first time it
                // fails for the current encoding, and characters never added through AddString are
                // ignored. For example, if 'é' occurred 7 times, the first fallback for it adds 7
                // and any later fallbacks for it add nothing.
                if (_characterCounts.ContainsKey(c) && !_charactersMet.ContainsKey(c))
                {
                    _errorCount += _characterCounts[c];
                    _charactersMet[c] = true;
                }
            }

            /// <summary>
            /// resets the errors and the remembered characters
            /// </summary>
            public void Reset()
            {
                _errorCount = 0;
                _charactersMet.Clear();
            }
            #endregion

            #region Properties

            /// <summary>
            /// Gets the number of errors made by the encoding.
            /// </summary>
            public int ErrorCount
            {
                get { return _errorCount; }
            }

            #endregion
        }

        #region Helper Class CountingEncoderFallbackBuffer

        /// <summary>
        /// This class is used to Encode the string.
        /// </summary>
        private class CountingEncoderFallbackBuffer : EncoderFallbackBuffer
        {
            #region Fields

            private CountingEncoderFallback _cef;
            private EncoderFallbackBuffer _realBuffer;
            #endregion

            #region Constructor

            /// <summary>
            /// Constructor for the CountingEncoderFallbackBuffer
            /// </summary>
            /// <param name="cef">the fallback counting the errors</param>
            public CountingEncoderFallbackBuffer(CountingEncoderFallback cef)
            {
                _cef = cef;
                // The actual replacement output is delegated to the standard replacement fallback.
                // This buffer only adds the counting.
                _realBuffer = EncoderFallback.ReplacementFallback.CreateFallbackBuffer();
            }

            #endregion

            #region Overrides

            /// <summary>
            /// Method used to fallback a single character.
            /// </summary>
            /// <param name="charUnknown">character that could not be encoded</param>
            /// <param name="index">Index into the character buffer</param>
            /// <returns>status of the fallback</returns>
            public override bool Fallback(char charUnknown, int index)
            {
                // The mismatch is recorded before delegating, so it is counted even though the
                // replacement proceeds as usual.
                _cef.AddMismatch(charUnknown);
                return _realBuffer.Fallback(charUnknown, index);
            }

            /// <summary>
            /// Method used to fallback surrogate pairs.
            /// </summary>
            /// <param name="charUnknownHigh">first character that could not be encoded</param>
            /// <param name="charUnknownLow">second character that could not be encoded</param>
            /// <param name="index">Index into the character buffer</param>
            /// <returns>status of the fallback</returns>
            public override bool Fallback(char charUnknownHigh, char charUnknownLow, int index)
            {
                _cef.AddMismatch(charUnknownHigh);
                _cef.AddMismatch(charUnknownLow);
                return _realBuffer.Fallback(charUnknownHigh, charUnknownLow, index);
            }

            /// <summary>
            /// Method which gets the next replacement character.
            /// </summary>
            /// <returns>the next character</returns>
            public override char GetNextChar()
            {
                return _realBuffer.GetNextChar();
            }

            /// <summary>
            /// Method which moves to the previous character.
            /// </summary>
            /// <returns>whether the move succeeded</returns>
            public override bool MovePrevious()
            {
                return _realBuffer.MovePrevious();
            }

            /// <summary>
            /// gets the remaining number of replacement characters
            /// </summary>
            public override int Remaining
            {
                get { return _realBuffer.Remaining; }
            }

            /// <summary>
            /// resets everything in the EncoderFallbackBuffer
            /// </summary>
            public override void Reset()
            {
                _realBuffer.Reset();
            }

            #endregion
        }
        #endregion

        #region Fields
        /// <summary>
        /// Maps each character to how many times it occurred across all added strings and layer
        /// tables. It only grows, so the values from successive calls accumulate.
        /// </summary>
        private Dictionary<char, int> _characters = new Dictionary<char, int>();
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor for the CodePageFinder
        /// </summary>
        public CodePageFinder()
        {
        }
        #endregion

        #region Methods

        /// <summary>
        /// This method counts the number of characters in a string.
        /// </summary>
        /// <param name="s">the string to have its characters counted</param>
        public void AddString(string s)
        {
            foreach (char c in s)
            {
                if (_characters.ContainsKey(c))
                {
                    _characters[c] = _characters[c] + 1;
                }
                else
                {
                    _characters[c] = 1;
                }
            }
        }

        /// <summary>
        /// This method counts the number of characters in a layer's values.
        /// </summary>
        /// <param name="l">the layer to have its character counted</param>
        public void AddLayerTable(ILayer l)
        {
            // The transaction is committed in the finally block, so it is closed even when reading
            // a value throws.
            l.StartTransaction(null);
            try
            {
                for (int i = 0; i < l.ColumnCount; i++)
                {
                    IColumn c = l.GetColumn(i);
                    // Only string columns are counted; numeric and other columns never reach the
                    // encoders.
                    if (c.Type != ColumnType.String)
                    {
                        continue;
                    }
                    for (int j = 0; j < l.ObjectCount; j++)
                    {
                        // Each character is counted once per occurrence, so a value repeated in
                        // many rows weighs that many times in the error counts.
                        string val = (string)l[i, j];
                        AddString(val);
                    }
                }
            }
            finally
            {
                l.CommitTransaction();
            }
        }

        /// <summary>
        /// Method which orders the encodings regarding their errors from the added layer tables and string values.
        /// </summary>
        /// <param name="encodings">the different encodings</param>
        /// <param name="errorCounts">the number of errors from the used encoding</param>
        public void OrderEncodings(Encoding[] encodings, out int[] errorCounts)
        {
            // If no strings were added, every count is zero and the encodings keep their given
            // order.
            errorCounts = new int[encodings.Length];
            char[] chars = new char[_characters.Count];
            _characters.Keys.CopyTo(chars, 0);
            CountingEncoderFallback cef = new CountingEncoderFallback(_characters);
            for (int i = 0; i < encodings.Length; i++)
            {
                // The same fallback instance is shared by all encodings, so its counts and
                // remembered characters must be cleared before each one. Otherwise errors would
                // carry over to later encodings.
                cef.Reset();
                // The encoding is rebuilt from its WebName so that unencodable characters go
                // through the counting fallback instead of the encoding's own fallback.
                Encoding en = Encoding.GetEncoding(encodings[i].WebName, cef, DecoderFallback.ReplacementFallback);
                // The bytes are discarded. Only the fallback calls matter, and each distinct
                // character is encoded once because only the dictionary keys are passed.
                en.GetBytes(chars);
                errorCounts[i] = cef.ErrorCount;
            }
            // This is a stable insertion sort on the error counts, and it moves the encodings
            // array in step. It reorders the caller's array in place. Encodings with equal counts
            // keep their input order, so counts [3, 0, 3] become [0, 3, 3] with the first of the
            // two 3-error encodings still ahead of the second.
            for (int j = 1; j < errorCounts.Length; j++)
            {
                int key = errorCounts[j];
                Encoding encoding = encodings[j];
                int position = j - 1;
                // A strict greater-than is what keeps equal counts in their original order.
                while (position >= 0 && errorCounts[position] > key)
                {
                    errorCounts[position + 1] = errorCounts[position];
                    encodings[position + 1] = encodings[position];
                    position--;
                }
                errorCounts[position + 1] = key;
                encodings[position + 1] = encoding;
            }
        }

        /// <summary>
        /// For different encodings the column lengths may be different.  To correctly find the lengths they are calculated from the unicode length.
        /// </summary>
        /// <param name="unicodeLength">current null terminated unicode string length</param>
        /// <param name="enc">the encoding employed</param>
        /// <returns>the expected column length</returns>
        public static int GetColLength(int unicodeLength, Encoding enc)
        {
            // A single-byte encoding needs exactly one byte per character, so the length is
            // unchanged.
            if (enc.IsSingleByte)
            {
                return unicodeLength;
            }
            else
            {
                // Multi-byte encodings get their worst case size, which may be far larger than the
                // actual need. For example, UTF-8 reports 33 bytes for 10 characters.
                return enc.GetMaxByteCount(unicodeLength);
            }
        }
        #endregion
    }
}
