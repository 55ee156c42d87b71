using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace beltavia.Common
{
    /// <summary>
    /// Common converter class.
    /// </summary>
    public static class Convert
    {
        /// <summary>
        /// Converts the time span value to string.
        /// </summary>
        /// <param name="timeSpan">The time span value.</param>
        public static string TimeSpanToString(TimeSpan timeSpan)
        {
            // Fractions of a millisecond are cut off, and hours are not wrapped at 24. Example:
            // 3,723,045 ms gives hours 1 with 123,045 left, minutes 2 with 3,045 left, and seconds
            // 3 with 45 left, so the result is "1:2:3.045". Only the milliseconds are zero-padded.
            // A negative span makes every nonzero part negative, since integer division truncates
            // toward zero.
            long total = (long)timeSpan.TotalMilliseconds;
            long hours = total / 3600000;
            long left = total - 3600000 * hours;
            long minutes = left / 60000;
            left -= 60000 * minutes;
            long seconds = left / 1000;
            left -= 1000 * seconds;
            return string.Format("{0}:{1}:{2}.{3:000}", hours, minutes, seconds, left);
        }

        /// <summary>
        /// Align the hex string with boundary 1.
        /// </summary>
        /// <param name="v_sHexString">The string to align</param>
        /// <param name="v_bToUpper">UpperCase align</param>
        /// <returns>Reutrns the aligned string.</returns>
        public static string AlignHexString(string v_sHexString, bool v_bToUpper)
        {
            // default align boundary is 1
            return AlignHexString(v_sHexString, v_bToUpper, 1);
        }

        /// <summary>
        /// Align the hex string with boundary 1.
        /// </summary>
        /// <param name="v_sHexString">The string to align</param>
        /// <param name="v_bToUpper">UpperCase align</param>
        /// <param name="v_iBounadary">Aligned string boundary should be 2^v_iBounadary</param>
        /// <returns>Reutrns the aligned string.</returns>
        public static string AlignHexString(string v_sHexString, bool v_bToUpper, int v_iBounadary)
        {
            // The upper-cased copy is used only for validation, so lower-case digits pass. The
            // returned text keeps its original case unless v_bToUpper is set. A null string throws
            // NullReferenceException here.
            string upper = v_sHexString.ToUpper();

            // check of char is HEX
            foreach (char ch in upper)
            {
                short chCode = System.Convert.ToInt16(ch);
                // Only 0x30 to 0x39 ('0' to '9') and 0x41 to 0x46 ('A' to 'F') are accepted.
                // Anything else, including whitespace or a "0x" prefix, throws FormatException. An
                // empty string passes and comes back empty.
                if ((chCode > 0x2f && chCode < 0x3a) || (chCode > 0x40 && chCode < 0x47))
                {
                    continue;
                }
                throw new FormatException("Invalid character in the source string.");
            }

            // Boundary 0 returns the text unpadded, so an odd length stays odd. Returning here
            // also keeps the modulo further down from dividing by zero.
            if (v_iBounadary == 0)
            {
                if (v_bToUpper)
                {
                    return v_sHexString.ToUpper();
                }
                return v_sHexString;
            }

            // An odd length gets one leading zero so the digits form whole bytes: "ABC" becomes
            // "0ABC".
            int rest = v_sHexString.Length % 2;
            string result = new string('0', rest) + v_sHexString;

            if (v_iBounadary == 1)
            {
                if (v_bToUpper)
                {
                    return result.ToUpper();
                }
                return result;
            }

            // For boundaries above 1 the text is padded at the front to a multiple of v_iBounadary
            // * 2 characters, that is, whole groups of v_iBounadary bytes. Example with boundary
            // 4: "0ABC" has 4 characters, so rest2 is 4 and rest3 is 4, giving "00000ABC".
            int rest2 = result.Length % (v_iBounadary * 2);

            if (rest2 != 0)
            {
                int rest3 = v_iBounadary * 2 - rest2;
                result = new string('0', rest3) + result;
            }

            if (v_bToUpper)
            {
                return result.ToUpper();
            }
            return result;
        }

        /// <summary>
        /// Base64 formatted string to stream
        /// </summary>
        /// <param name="v_oSourse">The source stream to be converted</param>
        /// <param name="v_eOptions">Base64 formatting options</param>
        /// <returns>Resulting string of source stream conversion</returns>
        public static string Base64StreamToString(MemoryStream v_oSourse, Base64FormattingOptions v_eOptions)
        {
            // ToArray returns the whole buffer whatever the position, so the rewind only leaves
            // the caller's stream positioned at its start.
            v_oSourse.Seek(0, SeekOrigin.Begin);
            return System.Convert.ToBase64String(v_oSourse.ToArray(), v_eOptions);
        }

        /// <summary>
        /// Base64 encoded string to stream.
        /// </summary>
        /// <param name="v_sSourse">The source Base64 encoded string to be converted</param>
        /// <returns>Resulting stream of source string conversion</returns>
        public static MemoryStream Base64StringToStream(string v_sSourse)
        {
            // Empty input is rejected along with null; Base64Formatter.Deserialize screens out
            // both before calling here. Malformed text throws FormatException from
            // FromBase64String.
            if (String.IsNullOrEmpty(v_sSourse))
            {
                throw new ArgumentNullException("v_sSourse", "String can not be null or empty");
            }
            return new MemoryStream(System.Convert.FromBase64String(v_sSourse));
        }

        /// <summary>
        /// Converts array of bytes to HexString.
        /// </summary>
        /// <param name="v_aBytes">The array to convert.</param>
        /// <param name="v_bToUpper">Convert to upper case.</param>
        /// <returns>The result string.</returns>
        public static string ByteArrayToHexString(byte[] v_aBytes, bool v_bToUpper)
        {
            // BitConverter yields text like "0A-FF". With the dashes removed it is already upper
            // case and of even length, so neither the flag nor the alignment changes it. A null
            // array gives an empty string.
            return v_aBytes != null ? AlignHexString(BitConverter.ToString(v_aBytes).Replace("-", string.Empty), v_bToUpper) : string.Empty;
        }

        /// <summary>
        /// Converts array of bytes to HexString align boundary [0255]
        /// </summary>
        /// <param name="v_aBytes">The array to align.</param>
        /// <param name="v_bToUpper">Convert to upper case.</param>
        /// <param name="v_iAlignBoundary">The align boundary [0255]</param>
        /// <returns>The result string</returns>
        public static string ByteArrayToHexString(byte[] v_aBytes, bool v_bToUpper, int v_iAlignBoundary)
        {
            // Here alignment can add leading zero bytes: { 0x0A } with boundary 4 becomes
            // "0000000A". Boundary 0 leaves the text unchanged.
            return v_aBytes != null ? AlignHexString(BitConverter.ToString(v_aBytes).Replace("-", string.Empty), v_bToUpper, v_iAlignBoundary) : string.Empty;
        }

        /// <summary>
        /// Converts array of bytes in the specified encoding to string.
        /// </summary>
        /// <param name="v_aBytes">Array of bytes to convert.</param>
        /// <returns>Result string.</returns>
        public static string ByteArrayToString(byte[] v_aBytes)
        {
            // Encoding.Default depends on the platform and machine settings, so bytes produced
            // elsewhere may decode differently.
            return ByteArrayToString(v_aBytes, Encoding.Default);
        }

        /// <summary>
        /// Converts array of bytes in the specified encoding to string.
        /// </summary>
        /// <param name="v_aBytes">Array of bytes to convert.</param>
        /// <param name="v_oEncoding">Encoding of the string.</param>
        /// <returns>Result string</returns>
        public static string ByteArrayToString(byte[] v_aBytes, Encoding v_oEncoding)
        {
            return v_aBytes != null ? v_oEncoding.GetString(v_aBytes) : string.Empty;
        }

        /// <summary>
        /// Coverts HexString to Array of Bytes
        /// </summary>
        /// <param name="v_sHexString">The string to convert</param>
        /// <param name="v_bTrimLeft">Trim left of the string.</param>
        /// <returns>Result array of bytes</returns>
        public static byte[] HexStringToByteArray(string v_sHexString, bool v_bTrimLeft)
        {
            // Trimming drops leading zero bytes as well as a leading zero nibble. "000A1B" trims
            // to "A1B", realigns to "0A1B" and yields { 0x0A, 0x1B }. A string of only zeros
            // yields an empty array.
            string sHexStr = v_bTrimLeft ? v_sHexString.TrimStart('0') : v_sHexString;
            return HexStringToByteArray(sHexStr, 1);
        }

        /// <summary> 
        /// Coverts HexString to Array of Bytes 
        /// </summary> 
        /// <param name="v_sHexString">The string to convert.</param> 
        /// <param name="v_iAlignBoundary">Align boundary</param> <returns>The result array of bytes.</returns> 
        public static byte[] HexStringToByteArray(string v_sHexString, int v_iAlignBoundary)
        {
            // Alignment makes the length even for every boundary except 0. With boundary 0 an odd
            // final digit is dropped, so "ABC" yields { 0xAB }. Invalid characters throw
            // FormatException before any parsing.
            string hex = AlignHexString(v_sHexString, true, v_iAlignBoundary);

            var bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = byte.Parse(hex.Substring(2 * i, 2), NumberStyles.AllowHexSpecifier);
            }

            return bytes;
        }

        /// <summary>
        /// Normalize file name by replacing invalid characters with underscore '_' character.
        /// </summary>
        /// <param name="v_sFileName">The file name to normalize.</param>
        /// <returns>Normalized file name.</returns>
        public static string NormalizeFileName(string v_sFileName)
        {
            return NormalizeFileName(v_sFileName, '_');
        }

        /// <summary>
        /// Normalize file name by replacing invalid characters with valid character.
        /// </summary>
        /// <param name="v_sFileName">The file name to normalize.</param>
        /// <param name="v_cValidChar">The valid character to replace invalid character.</param>
        /// <returns>Normalized file name.</returns>
        public static string NormalizeFileName(string v_sFileName, char v_cValidChar)
        {
            if (string.IsNullOrEmpty(v_sFileName))
            {
                throw new ArgumentException("String cannot be null or empty", "v_sFileName");
            }

            string result = v_sFileName;

            // The platform's set of invalid name characters includes the directory separators, so
            // a full path is flattened into a single name.
            foreach (char invalidChar in Path.GetInvalidFileNameChars())
            {
                result = result.Replace(invalidChar, v_cValidChar);
            }

            return result;
        }

        /// <summary>
        /// Objects to string.
        /// </summary>
        /// <param name="v_oObject">The object.</param>
        /// <returns>Returns object's ToString() method result overwise will return <see cref="string.Empty"/>.</returns>
        public static string ObjectToString(object v_oObject)
        {
            return v_oObject != null
              ? v_oObject.ToString()
              : string.Empty;
        }

        /// <summary>
        /// Convert string to byte array
        /// </summary>
        /// <param name="v_sString">The string</param>
        /// <param name="v_oEncoding">The encoding</param>
        /// <returns>Returns byte representation of string</returns>
        public static byte[] StringToByteArray(string v_sString, Encoding v_oEncoding)
        {
            return v_oEncoding.GetBytes(v_sString);
        }

        /// <summary>
        /// Converts an object to boolean value representation.
        /// </summary>
        /// <param name="sourceObject">The object to convert.</param>
        /// <returns>Reutrns a boolean representation of object.</returns>
        public static bool ObjectToBool(object sourceObject)
        {
            if (sourceObject == null)
            {
                return false;
            }

            string result = sourceObject.ToString();

            if (string.IsNullOrEmpty(result))
            {
                return false;
            }

            result = result.ToLower();

            // Matching is case-insensitive on the ToString text, with no trimming. A DWORD 1 read
            // from the registry, or the boolean true, gives true; 2, "0", "no" and " yes" give
            // false.
            switch (result)
            {
                case "1":
                case "true":
                case "y":
                case "yes":
                case "ok":
                case "allow":
                case "allowed":
                case "on":
                case "enable":
                case "enabled":
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Converts the string for output.
        /// </summary>
        /// <param name="obj">The object to convert</param>
        /// <returns>Returns value replaced with the <c>empty</c> if <paramref name="obj"/> is empty otherwise <c>null</c> or object ToString() method result.</returns>
        public static string ObjToStrRepr(object obj)
        {
            if (obj == null)
            {
                // Null and an empty ToString result get distinct markers so the two can be told
                // apart in output.
                return "<null>";
            }

            string result = obj.ToString();
            return result == string.Empty ? "<empty>" : result;
        }

        /// <summary>
        /// Prepares string to be a valid XML fragment that can be transfered to serializer
        /// or transfered in traditional XML string.
        /// </summary>
        /// <param name="v_sString">String value to convert.</param>
        /// <returns>Serialized string value in form of XML string.</returns>
        public static string StringToXmlString(string v_sString)
        {
            if (v_sString != null)
            {
                // "&" has to be escaped first. Done later, it would turn the "&" of "&lt;" into
                // "&amp;lt;".
                return v_sString.Replace("&", "&amp;")
                  .Replace("<", "&lt;")
                  .Replace(">", "&gt;")
                  .Replace("'", "&apos;")
                  .Replace("\"", "&quot;");
            }
            return string.Empty;
        }

        /// <summary>
        /// Prepares XML string to be a valid non XML string containing all escaped characters substituted.
        /// </summary>
        /// <param name="v_sXmlString">XML compiled string.</param>
        /// <returns>Valid string with escape characters and symbols.</returns>
        public static string XmlStringToString(string v_sXmlString)
        {
            if (v_sXmlString != null)
            {
                // "&amp;" has to be decoded last, so "&amp;lt;" becomes the literal "&lt;" rather
                // than "<". Only these five named entities are handled; numeric references such as
                // "&#60;" stay as they are.
                return v_sXmlString.Replace("&lt;", "<")
                  .Replace("&gt;", ">")
                  .Replace("&apos;", "'")
                  .Replace("&quot;", "\"")
                  .Replace("&amp;", "&");
            }
            return string.Empty;
        }
    }
}
