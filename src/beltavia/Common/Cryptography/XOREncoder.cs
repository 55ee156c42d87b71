using System;
using System.Globalization;
using System.Text;

namespace beltavia.Common.Cryptography
{
    /// <summary>
    /// XOR method encoder.
    /// </summary>
    public static class XorEncoder
    {
        /// <summary>
        /// Decode string using XOR method:
        /// 4-character HEX codes are converted to string and then information is being aggregated by key.
        /// </summary>
        /// <param name="sourceString">Encoded string.</param>
        /// <param name="key">Source string.</param>
        /// <returns>Decoded string.</returns>
        public static string Decode(string sourceString, string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new QGenericException("Cannot decode source string", "Key cannot be null or empty", 258);
            }

            // Length is read before the emptiness check, so a null source throws
            // NullReferenceException here. An empty one passes, because 0 % 4 is 0, and is
            // returned just below.
            if (sourceString.Length % 4 != 0)
            {
                throw new QGenericException("Cannot decode source string", "The length of input string is not divisible to 4.", 258);
            }

            if (String.IsNullOrEmpty(sourceString))
            {
                return sourceString;
            }

            var result = new StringBuilder();
            int ki = 0;
            // Each group of four hex digits is one char: the first byte is the high byte and the
            // second the low byte, both XORed with the same key char. Non-hex digits throw
            // FormatException.
            for (int i = 0; i < sourceString.Length / 4; i++)
            {
                string s = sourceString.Substring(i * 4, 2);
                var b1 = byte.Parse(s, NumberStyles.AllowHexSpecifier);
                s = sourceString.Substring((i * 4) + 2, 2);
                var b2 = byte.Parse(s, NumberStyles.AllowHexSpecifier);
                // Only the low 8 bits of each key char are used, and the key index wraps to 0
                // after its last char.
                byte kc = (byte)key[ki];
                b1 = (byte)(b1 ^ kc);
                b2 = (byte)(b2 ^ kc);
                result.Append((char)((b1 << 8) + b2));
                if (ki < key.Length - 1)
                {
                    ki++;
                }
                else
                {
                    ki = 0;
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Encode string using XOR method:
        /// all single characters are transformed into their HEX code
        /// and then information is being aggregated by key.
        /// </summary>
        /// <param name="sourceString">Source string.</param>
        /// <param name="key">Encode key.</param>
        /// <returns>Encoded string.</returns>
        public static string Encode(string sourceString, string key)
        {
            // The key is not checked here; an empty key throws IndexOutOfRangeException at key[0]
            // once there is input.
            var result = new StringBuilder();

            if (String.IsNullOrEmpty(sourceString))
            {
                return sourceString;
            }

            int ki = 0;
            for (int i = 0; i < sourceString.Length; i++)
            {
                char c = sourceString[i];
                // hi takes the low byte and lo the high byte. lo is written first, matching the
                // order Decode reads. Example: 'A' (0x0041) with key "K" (0x4B) gives "4B" then
                // "0A", so "4B0A".
                var hi = (byte)(c & 255);
                var lo = (byte)((c & 65280) >> 8);
                byte k = (byte)key[ki];
                byte f1 = (byte)(lo ^ k);
                result.Append(f1.ToString("X2"));
                f1 = (byte)(hi ^ k);
                result.Append(f1.ToString("X2"));

                if (ki < key.Length - 1)
                {
                    ki++;
                }
                else
                {
                    ki = 0;
                }
            }

            return result.ToString();
        }
    }
}
