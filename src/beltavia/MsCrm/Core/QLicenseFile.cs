/*
 * Loads a license file as Windows-1252 text and splits it at its last CRLF into public data, up to
 * and including that CRLF, and private data, everything after it. GetLicenseInfo then hex-decodes
 * the private data before its first hyphen back into Windows-1252 text. The properties stay null
 * until ReadFromFile succeeds, so an object made with the parameterless constructor needs a
 * ReadFromFile call before GetLicenseInfo.
 */
using System;
using System.Globalization;
using System.Text;
using beltavia.Common;

namespace beltavia.MsCrm.Core
{
    public class QLicenseFile
    {
        private string _sContent;
        private string _sName;
        private string _sPrivateData;
        private string _sPublicData;
        private string _sUnlockCode;

        /// <summary>
        /// Leaves every field null; call ReadFromFile before reading properties or calling
        /// GetLicenseInfo.
        /// </summary>
        public QLicenseFile()
        {
        }

        public QLicenseFile(string path)
        {
            ReadFromFile(path);
        }

        public string Content
        {
            get { return _sContent; }
        }

        public string Name
        {
            get { return _sName; }
        }

        public string PrivateData
        {
            get { return _sPrivateData; }
        }

        public string PublicData
        {
            get { return _sPublicData; }
        }

        public string UnlockCode
        {
            get { return _sUnlockCode; }
        }


        /// <summary>
        /// Needs a hyphen in PrivateData; the hex before it is read in pairs, e.g. "414243-..."
        /// gives bytes 41 42 43, i.e. "ABC".
        /// </summary>
        public string GetLicenseInfo()
        {
            int iPos = PrivateData.IndexOf('-');
            if (iPos == -1)
            {
                throw new QGenericException("Cannot retrieve license info", ExceptionFormatter.Reason("PrivateData is not in valid format"), QGenericException.ErrorTypes.InvalidDataFormat);
            }

            // The license info string is hex coded

            string sCoded = PrivateData.Substring(0, iPos);

            // Create byte[] from hexstring

            byte[] bytes = new byte[sCoded.Length / 2];

            for (int ii = 0; ii < bytes.Length; ii++)
            {
                // An odd digit count drops the last digit because the array length is rounded
                // down; a non-hex pair makes byte.Parse throw FormatException.
                bytes[ii] = byte.Parse(sCoded.Substring(2*ii, 2), NumberStyles.AllowHexSpecifier);
            }

            // Decode the bytes with the Windows-1252 code page.
            string sLicenseFile = Encoding.GetEncoding(1252).GetString(bytes);

            return sLicenseFile;
        }


        public void ReadFromFile(string path)
        {
            if (!System.IO.File.Exists(path))
            {
                // Checked first, so a missing path raises FileNotFound before any field changes.
                throw new QGenericException("Specific license file does not exists", path, QGenericException.ErrorTypes.FileNotFound);
            }

            //---------------------------------------------------------------
            // Read from path

            _sName = System.IO.Path.GetFileNameWithoutExtension(path);

            using (var stream = new System.IO.StreamReader(path, Encoding.GetEncoding(1252))) // Use Windows-1252 as code page
            {
                _sContent = stream.ReadToEnd();
            }
            //---------------------------------------------------------------
            // Extract private,public and unlock values

            if (string.IsNullOrEmpty(_sContent))
            {
                // The two-digit reason codes tell which format check failed, from 01 to 04.
                throw new QGenericException(
                    string.Format("Cannot read license file '{0}'", path),
                    ExceptionFormatter.Reason("License file format is not valid", "01"),
                    QGenericException.ErrorTypes.InvalidDataFormat
                    );
            }

            string sTemp = _sContent;

            // E.g. "ABC\r\nDEF" gives position 3: private data "DEF", public data "ABC\r\n"; a
            // file ending in CRLF yields empty private data.
            int iFlagPos = sTemp.LastIndexOf("\r\n");

            // No CRLF, or one only at the very start, leaves no public part, so this is rejected
            // as reason 02.
            if (iFlagPos <= 0)
            {
                throw new QGenericException(
                    string.Format("Cannot read license file '{0}'", path),
                    ExceptionFormatter.Reason("License file format is not valid", "02"),
                    QGenericException.ErrorTypes.InvalidDataFormat
                    );
            }

            int ii = sTemp.LastIndexOf("\x01\r\n");

            if (ii > iFlagPos)
            {
                _sUnlockCode = sTemp.Substring(ii + 1);
                sTemp = sTemp.Remove(ii);

                if (string.IsNullOrEmpty(sTemp))
                {
                    throw new QGenericException(
                        string.Format("Cannot read license file '{0}'", path),
                        ExceptionFormatter.Reason("License file format is not valid", "03"),
                        QGenericException.ErrorTypes.InvalidDataFormat
                        );
                }
            }

            // Private data is all text after the last CRLF; the public part below keeps that CRLF.
            _sPrivateData = sTemp.Substring(iFlagPos + 2);
            sTemp = sTemp.Remove(iFlagPos + 2);

            if (string.IsNullOrEmpty(sTemp))
            {
                throw new QGenericException(
                    string.Format("Cannot read license file '{0}'", path),
                    ExceptionFormatter.Reason("License file format is not valid", "04"),
                    QGenericException.ErrorTypes.InvalidDataFormat
                    );
            }

            _sPublicData = sTemp;
        }
    }
}
