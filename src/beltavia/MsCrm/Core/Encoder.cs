using System;
using System.Globalization;

namespace beltavia.MsCrm.Core
{
    /// <summary>
    /// This class provides methods for encription and decription of strings
    /// </summary>
    public class Encoder
    {
        /// <summary>
        /// Encodes with the fixed key "q.address". The output is four uppercase hex digits per
        /// input char. Null or empty input comes back unchanged.
        /// </summary>
        public static string EncodeStr(string v_sInputStr)
        {
            return EncodeStringXOR(v_sInputStr, "q.address");
        }

        /// <summary>
        /// Reverses EncodeStr and must use the same key. Input must be hex whose length is a
        /// multiple of 4, or it throws.
        /// </summary>
        public static string DecodeStr(string v_sInputStr)
        {
            return DecodeStringXOR(v_sInputStr, "q.address");
        }


        /// <summary>
        /// Method will encode the input string char by char. The high and the low byte of each char are XORed
        /// with the next char from a key. If the key is shorter than the string, it will start with the key again.
        /// Returns 4 chars of hex values for each input char, the high byte first.
        /// </summary>
        private static string EncodeStringXOR(string v_sInputStr, string v_sKey)
        {
            string sResult = "";
            string sTemp = "";
            int ii;
            byte byInput;
            byte byInputLow;
            byte byKey;
            int iKeyPos;

            if (string.IsNullOrEmpty(v_sInputStr) || string.IsNullOrEmpty(v_sKey))
            {
                return v_sInputStr;
            }

            iKeyPos = 0;
            for (ii = 0; ii < v_sInputStr.Length; ii++)
            {
                char chInput = v_sInputStr[ii];

                // byInput gets the low byte of the char and byInputLow gets the high byte. The
                // high byte is written first.
                byInput = (byte)(chInput & 0x00FF);
                byInputLow = (byte)((chInput & 0xFF00) >> 8);

                // Only the low 8 bits of the key char are used.
                byKey = (byte)v_sKey[iKeyPos];

                // Worked example: char 0x0041 with key byte 0x71 gives 0x00^0x71=71, then
                // 0x41^0x71=30, so the output is "7130".
                sTemp = ((byte)(byInputLow ^ byKey)).ToString("X");
                if (sTemp.Length == 1)
                {
                    sTemp = "0" + sTemp;
                }
                sResult += sTemp;

                sTemp = ((byte)(byInput ^ byKey)).ToString("X");
                if (sTemp.Length == 1)
                {
                    sTemp = "0" + sTemp;
                }
                sResult += sTemp;

                // The key position wraps around, so with this 9-char key the 10th input char uses
                // key[0] again.
                if (iKeyPos < v_sKey.Length - 1)
                {
                    iKeyPos++;
                }
                else
                {
                    iKeyPos = 0;
                }
            }
            return sResult;
        }

        /// <summary>
        /// Method will decode the input string.
        /// Takes 4 chars of hex values from the input string and returns one raw char.
        /// The number of chars in the input string must be divisible by 4.
        /// </summary>
        private static string DecodeStringXOR(string v_sInputStr, string v_sKey)
        {
            string sResult = "";
            string sTemp = "";
            int ii;
            byte byInputLow;
            byte byInputHigh;
            byte byKey;
            int iKeyPos;

            if (v_sInputStr == "" || v_sKey == "")
            {
                return v_sInputStr;
            }

            // A length that is not a multiple of 4 cannot be split into whole chars. Non-hex
            // digits make byte.Parse throw.
            if ((v_sInputStr.Length % 4) != 0)
            {
                throw new Exception("The length of input string is not divisible to 4.\nFunction: DecodeString16");
            }

            int iLoops = v_sInputStr.Length / 4;

            iKeyPos = 0;

            for (ii = 0; ii < iLoops; ii++)
            {
                sTemp = v_sInputStr.Substring(ii * 4, 2);
                byInputLow = byte.Parse(sTemp, NumberStyles.AllowHexSpecifier);
                sTemp = v_sInputStr.Substring(ii * 4 + 2, 2);
                byInputHigh = byte.Parse(sTemp, NumberStyles.AllowHexSpecifier);

                byKey = (byte)v_sKey[iKeyPos];

                byte red = (byte)(byInputLow ^ byKey);
                byte green = (byte)(byInputHigh ^ byKey);

                // The first hex pair becomes the high byte and the second pair the low byte,
                // mirroring the encoder.
                sResult += (char)((red << 8) + green);

                if (iKeyPos < v_sKey.Length - 1)
                {
                    iKeyPos++;
                }
                else
                {
                    iKeyPos = 0;
                }
            }
            return sResult;
        }
    }
}
