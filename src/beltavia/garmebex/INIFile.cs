using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;

namespace beltavia.garmebex
{
    public class INIFile
    {
        /// <summary>
        /// The 32K buffer bounds every read; a value, section list or key list longer than this is
        /// truncated by the API without an error being raised here.
        /// </summary>
        private const int m_iBufferSize = (1 << 15); /* 32K */
        private string m_Filename;
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
        private static extern int GetPrivateProfileInt(string lpApplicationName,string lpKeyName,int nDefault,string lpFileName);
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
        private static extern int GetPrivateProfileString(string lpApplicationName,string lpKeyName,string lpDefault,byte[] lpszReturnBuffer,int nSize,string lpFileName);
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
        private static extern int GetPrivateProfileSectionNames(byte[] lpszReturnBuffer,int nSize,string lpFileName);
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
        private static extern int WritePrivateProfileString(string lpApplicationName,string lpKeyName,string lpString,string lpFileName);
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
        private static extern int WritePrivateProfileSection(string lpAppName, string lpString, string lpFileName);
        /// <summary>
        /// Инициализация INI-файла
        /// </summary>
        /// <param name="v_sFile">Имя файла</param>
        public INIFile(string v_sFile)
        {
            m_Filename = v_sFile;
        }
        /// <summary>
        /// Чтение строкового параметра
        /// </summary>
        /// <param name="sSection">Секция</param>
        /// <param name="sKey">Параметр</param>
        /// <param name="sDefaultValue">Значение по-умолчанию</param>
        /// <returns>Прочитанное значение параметра</returns>
        public string ReadString(string sSection,string sKey,string sDefaultValue)
        {
            byte[] Buffer = new byte[m_iBufferSize];
            // The return value (characters copied) is ignored, so the whole buffer is decoded and
            // trailing zeros are stripped below instead.
            GetPrivateProfileString(sSection,sKey,sDefaultValue,Buffer,m_iBufferSize,m_Filename);
            string s = Encoding.Default.GetString(Buffer);
            // Trim removes only the padding zeros at both ends; a missing key yields the default,
            // or an empty string when the default is empty.
            return s.Trim(new Char[] {'\0'});
        }
        /// <summary>
        /// Чтение строкового параметра
        /// </summary>
        /// <param name="sSection">Секция</param>
        /// <param name="sKey">Параметр</param>
        /// <returns>Прочитанное значение параметра</returns>
        public string ReadString(string sSection,string sKey)
        {
            // An empty default makes a missing key indistinguishable from a key stored with an
            // empty value.
            return ReadString(sSection,sKey,"");
        }
        /// <summary>
        /// Чтение целочисленного параметра
        /// </summary>
        /// <param name="sSection">Секция</param>
        /// <param name="sKey">Параметр</param>
        /// <param name="iDefaultValue">Значение по-умолчанию</param>
        /// <returns>Прочитанное значение параметра</returns>
        public int ReadInteger(string sSection,string sKey,int iDefaultValue)
        {
            // The API returns the default when the key is missing; non-numeric text is not
            // reported as an error here.
            return GetPrivateProfileInt(sSection, sKey, iDefaultValue, m_Filename);
        }
        /// <summary>
        /// Чтение целочисленного параметра
        /// </summary>
        /// <param name="sSection">Секция</param>
        /// <param name="sKey">Параметр</param>
        /// <returns>Прочитанное значение параметра</returns>
        public int ReadInteger(string sSection,string sKey)
        {
            return ReadInteger(sSection,sKey,0);
        }
        /// <summary>
        /// Чтение булевского параметра
        /// </summary>
        /// <param name="sSection">Секция</param>
        /// <param name="sKey">Параметр</param>
        /// <param name="bDefaultValue">Значение по-умолчанию</param>
        /// <returns>Прочитанное значение параметра</returns>
        public bool ReadBoolean(string sSection,string sKey,bool bDefaultValue)
        {
            // "True" as written by WriteBoolean, or a hand-written 1, yes, on and the like, reads as
            // true; any other value as false.
            return Common.Convert.ObjectToBool(ReadString(sSection,sKey,bDefaultValue.ToString()));
        }
        /// <summary>
        /// Чтение булевского параметра
        /// </summary>
        /// <param name="sSection">Секция</param>
        /// <param name="sKey">Параметр</param>
        /// <returns>Прочитанное значение параметра</returns>
        public bool ReadBoolean(string sSection,string sKey)
        {
            return ReadBoolean(sSection, sKey, false);
        }
        /// <summary>
        /// Чтение секций
        /// </summary>
        /// <returns>Массив секций</returns>
        public ArrayList ReadSections()
        {
            // Any failure is turned into a null result, so callers must check for null rather than
            // expect an empty list.
            try
            {
                byte[] Buffer = new byte[m_iBufferSize];
                // The API fills the buffer with section names separated by single zeros and ending
                // in a double zero.
                GetPrivateProfileSectionNames(Buffer,m_iBufferSize,m_Filename);
                string s = Encoding.Default.GetString(Buffer);
                s = s.Trim(new Char[] {'\0'});
                // When the file has no sections the trimmed string is empty and yields an empty list.
                return new ArrayList(s.Split(new Char[] {'\0'}, StringSplitOptions.RemoveEmptyEntries));
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Чтение списка параметров
        /// </summary>
        /// <param name="sSection">Секция</param>
        /// <returns>Список параметров</returns>
        public ArrayList ReadKeys(string sSection)
        {
            try
            {
                byte[] Buffer = new byte[m_iBufferSize];
                // Passing a null key asks for all key names in the section, returned in the same
                // zero-separated form as section names.
                GetPrivateProfileString(sSection, null, null, Buffer, m_iBufferSize, m_Filename);
                string s = Encoding.Default.GetString(Buffer);
                s = s.Trim(new Char[] {'\0'});
                return new ArrayList(s.Split(new Char[] {'\0'}, StringSplitOptions.RemoveEmptyEntries));
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Запись строкового параметра
        /// </summary>
        /// <param name="sSection">Секция</param>
        /// <param name="sKey">Параметр</param>
        /// <param name="value">Значение параметра</param>
        /// <returns>true в случае успешного выполнения</returns>
        public bool WriteString(string sSection,string sKey,string value)
        {
            // The API returns zero on failure; only that case is mapped to false.
            long i = WritePrivateProfileString(sSection,sKey,value,m_Filename);
            if(i == 0)
                return false;
            else
                return true;
        }
        /// <summary>
        /// Запись целочисленного параметра
        /// </summary>
        /// <param name="sSection">Секция</param>
        /// <param name="sKey">Параметр</param>
        /// <param name="value">Значение параметра</param>
        /// <returns>true в случае успешного выполнения</returns>
        public bool WriteInteger(string sSection,string sKey,int value)
        {
            // ToString uses the current culture; integer formatting has no group separators by
            // default, so GetPrivateProfileInt can read the value back.
            return WriteString(sSection,sKey,value.ToString());
        }
        /// <summary>
        /// Запись логического параметра
        /// </summary>
        /// <param name="sSection">Секция</param>
        /// <param name="sKey">Параметр</param>
        /// <param name="value">Значение параметра</param>
        /// <returns>true в случае успешного выполнения</returns>
        public bool WriteBoolean(string sSection,string sKey,bool value)
        {
            // Writes "True" or "False", which is the form ReadBoolean can parse.
            return WriteString(sSection,sKey,value.ToString());
        }
        /// <summary>
        /// Удаление параметра
        /// </summary>
        /// <param name="sSection">Секция</param>
        /// <param name="sKey">Параметр</param>
        /// <returns>true в случае успешного выполнения</returns>
        public bool DeleteKey(string sSection,string sKey)
        {
            // A null value makes the API remove the key rather than write an empty value.
            long i = WritePrivateProfileString(sSection,sKey,null,m_Filename);
            if(i == 0)
                return false;
            else
                return true;
        }
        /// <summary>
        /// Удаление секции
        /// </summary>
        /// <param name="sSection">Секция</param>
        /// <returns>true в случае успешного выполнения</returns>
        public bool DeleteSection(string sSection)
        {
            // A null section body makes the API remove the whole section with all its keys.
            long i = WritePrivateProfileSection(sSection,null,m_Filename);
            if(i == 0)
                return false;
            else
                return true;
        }
    }    
}
