using System;
using System.Text;

namespace SymeLor.GeoMarketing.Backend.Geocoder
{
    /// <summary>
    /// Strings of the geocoder indexes are stored as fixed-length, zero-padded UTF-8 keys and
    /// ordered bytewise.
    /// </summary>
    internal static unsafe class FixedKey
    {
        public static void Write(string s, byte* target, int length)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(s ?? "");
            int n = Math.Min(length, bytes.Length);
            for (int i = 0; i < n; i++)
                target[i] = bytes[i];
            for (int i = n; i < length; i++)
                target[i] = 0;
        }

        public static string Read(byte* source, int length)
        {
            int n = 0;
            while (n < length && source[n] != 0)
                n++;
            byte[] bytes = new byte[n];
            for (int i = 0; i < n; i++)
                bytes[i] = source[i];
            return Encoding.UTF8.GetString(bytes);
        }

        public static int Compare(byte* a, byte* b, int length)
        {
            for (int i = 0; i < length; i++)
                if (a[i] != b[i])
                    return a[i].CompareTo(b[i]);
            return 0;
        }

        /// <summary>
        /// True when the stored key begins with the first prefixLength bytes of prefix.
        /// </summary>
        public static bool StartsWith(byte* key, byte* prefix, int prefixLength)
        {
            for (int i = 0; i < prefixLength; i++)
                if (key[i] != prefix[i])
                    return false;
            return true;
        }

        public static int ByteLength(string s, int max)
        {
            return Math.Min(max, Encoding.UTF8.GetByteCount(s ?? ""));
        }
    }
}
