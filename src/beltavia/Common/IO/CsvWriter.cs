using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace beltavia.Common.IO
{
    /// <summary>
    /// Writes fixed-width records. MarkupRecordFields must be called once before any value is set.
    /// Every field is quoted on output.
    /// </summary>
    public class CsvWriter : StreamWriter {
        /// <summary>
        /// Разделитель полей
        /// </summary>
        char m_cFieldDelimiter;
        /// <summary>
        /// Символ, для кавычек
        /// </summary>
        char m_cFieldQuote;
        /// <summary>
        /// Перечень имен полей
        /// </summary>
        Dictionary<string, int> m_aFieldNames;
        /// <summary>
        /// Текущая записи
        /// </summary>
        string[] m_aRecord;

        int m_iRecordLength;

        public CsvWriter(Stream v_oStream) : base(v_oStream) {
            InitializeInternal();
        }

        public CsvWriter(Stream v_oStream, Encoding v_oEncoding) : base(v_oStream, v_oEncoding) {
            InitializeInternal();
        }

        public CsvWriter(Stream v_oStream, Encoding v_oEncoding, int v_iBufferSize) : base(v_oStream, v_oEncoding, v_iBufferSize) {
            InitializeInternal();
        }

        public CsvWriter(string v_sPath) : base(v_sPath) {
            InitializeInternal();
        }

        public CsvWriter(string v_sPath, bool v_bAppend) : base(v_sPath, v_bAppend) {
            InitializeInternal();
        }

        public CsvWriter(string v_sPath, bool v_bAppend, Encoding v_oEncoding) : base(v_sPath, v_bAppend, v_oEncoding) {
            InitializeInternal();
        }

        public CsvWriter(string v_sPath, bool v_bAppend, Encoding v_oEncoding, int v_iBufferSize) : base(v_sPath, v_bAppend, v_oEncoding, v_iBufferSize) {
            InitializeInternal();
        }

        /// <summary>
        /// Инициализирует переменные
        /// </summary>
        void InitializeInternal() {
            m_cFieldDelimiter = ';'; // по умолчанию
            m_cFieldQuote = '"'; // по умолчанию
            m_aRecord = new string[0];
            m_iRecordLength = 0;
        }

        /// <summary>
        /// Устанавливает разделитель полей
        /// По умолчанию - ';'
        /// </summary>
        public char FieldDelimiter {
            get {
                return m_cFieldDelimiter;
            }
            set {
                m_cFieldDelimiter = value;
            }
        }
        /// <summary>
        /// устанавливает символ кавычек
        /// </summary>
        public char FieldQuote {
            get {
                return m_cFieldQuote;
            }
            set {
                m_cFieldQuote = value;
            }
        }
        /// <summary>
        /// Возвращает ассоциативный массив имен полей
        /// </summary>
        public Dictionary<string, int> FieldNames {
            get {
                return m_aFieldNames;
            }
        }
        /// <summary>
        /// Количество полей в записи
        /// </summary>
        public int RecordLength {
            get {
                return m_iRecordLength;
            }
        }
        /// <summary>
        /// Возвращает квотированное строковое значение
        /// </summary>
        /// <param name="v_sStr">Строковое значение</param>
        /// <param name="v_chQuote">Символ кавычки</param>
        /// <returns>Квотированное значение</returns>
        public static string QuotedStr(string v_sStr, char v_chQuote) {
            // Doubles each quote character inside the value and wraps it in quotes, e.g. a"b with
            // '"' gives "a""b". A null v_sStr throws NullReferenceException.
            string sResult = "";

            for (int iCnt=0; iCnt < v_sStr.Length; iCnt++) {
                char cval = v_sStr[iCnt];
                sResult += cval;
                if (cval == v_chQuote) {
                    sResult += cval;
                }
            }
            sResult = new String(v_chQuote, 1) + sResult + new String(v_chQuote, 1);
            return sResult;
        }
        /// <summary>
        /// Очищает внутреннее представление записи
        /// </summary>
        public void ClearRecord() {
            m_aRecord = new string[m_iRecordLength];
            for(int iCnt = 0; iCnt < m_iRecordLength; iCnt++) {
                m_aRecord[iCnt] = string.Empty;
            }
        }
        /// <summary>
        /// Отмечает количество полей в записи
        /// </summary>
        /// <param name="v_iFieldsCount">Количество полей в записи</param>
        /// <exception cref="System.InvalidOperationException">
        /// Метод может быть вызван однократно
        /// </exception>
        public void MarkupRecordFields(int v_iFieldsCount) {
            MarkupRecordFields(v_iFieldsCount, null);
        }
        public void MarkupRecordFields(string [] v_asFieldNames) {
            if (v_asFieldNames == null || v_asFieldNames.Length == 0) {
                throw new ArgumentException("v_asFieldNames can not be null or empty");
            }
            MarkupRecordFields(v_asFieldNames.Length, v_asFieldNames);
        }
        /// <summary>
        /// Отмечает количество полей в записи
        /// </summary>
        /// <param name="v_iFieldsCount">Количество полей в записи</param>
        /// <exception cref="System.InvalidOperationException">
        /// Метод может быть вызван однократно
        /// </exception>
        /// <param name="v_asFieldNames">Имена полей</param>
        public void MarkupRecordFields(int v_iFieldsCount, params string [] v_asFieldNames) {
            // This guards against a second call by the record length. After a call with a count of
            // 0 the record stays empty, so the method can be called again.
            if (m_aRecord.Length != 0) {
                throw new System.InvalidOperationException("Method can be called only once.");
            }
            if (v_asFieldNames != null && v_iFieldsCount != v_asFieldNames.Length) {
                throw new ArgumentException("Number of names does not match number of fields.");
            }
            m_iRecordLength = v_iFieldsCount;
            ClearRecord();
            if (v_asFieldNames != null) {
                m_aFieldNames = new Dictionary<string,int>(v_asFieldNames.Length);
                for (int iCnt = 0; iCnt < v_asFieldNames.Length; iCnt++) {
                    m_aFieldNames.Add(v_asFieldNames[iCnt], iCnt);
                    // The header row is written through the same path as data, so the names are
                    // quoted like values.
                    SetFieldValue(iCnt, v_asFieldNames[iCnt], true); /* Write header of file */
                }
                WriteRecord();
                ClearRecord();
            }
        }
        /// <summary>
        /// Устанавливает значение поля
        /// </summary>
        /// <param name="v_sFieldName">Имя поля</param>
        /// <param name="v_sValue">Значение поля</param>
        /// <exception cref="System.InvalidOperationException">
        /// Если вызвать метод до того, как будут указаны имена полей. Такое поведение
        /// возникает при вызове функции MarkupRecordFields(int v_iFieldsCount),
        /// т.е вариант с параметром v_asFieldNames
        /// Кроме того, после вызова данного метода (именно его, а не функции), осуществляется
        /// автоматическое квотирование значения
        /// </exception>
        /// <exception cref="System.ArgumentException">
        /// Возникает при передаче параметра v_sFieldName со значением для имени поля, которое
        /// отсутствует в ассоциативном массиве m_aFieldNames или 
        /// отсутствует
        /// </exception>
        public void SetFieldValue(string v_sFieldName, string v_sValue) {
            SetFieldValue(v_sFieldName, v_sValue, true);
        }
        public void SetFieldValue(string v_sFieldName, string v_sValue, bool v_bQuoted) {
            if (m_aFieldNames == null) {
                throw new System.InvalidOperationException("Field names was not set.");
            }
            if (!m_aFieldNames.ContainsKey(v_sFieldName)) {
                throw new System.ArgumentException(String.Format("Field name '{0}' is not valid", v_sFieldName), "v_sFieldName");
            }
            // v_bQuoted is accepted but ignored; WriteRecord quotes every field anyway.
            SetFieldValue(m_aFieldNames[v_sFieldName], v_sValue, v_bQuoted);
        }
        /// <summary>
        /// Устанавливает значение поля
        /// </summary>
        /// <param name="v_iFieldIndex">Индекс поля</param>
        /// <param name="v_sValue">Значение поля</param>
        /// <exception cref="System.InvalidOperationException">
        /// Если вызвать этот метод до того, как будут обозначены имена полей, будет выброшено
        /// это исключение такое поведение
        /// возникает при вызове варианта MarkupRecordFields, 
        /// в котором не указание имен полей
        /// </exception>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// Если в качестве индекса поля указать значение, большее или равно выделенных в записи
        /// полей 
        /// </exception>
        public void SetFieldValue(int v_iFieldIndex, string v_sValue) {
            SetFieldValue(v_iFieldIndex, v_sValue, true);
        }
        public void SetFieldValue(int v_iFieldIndex, string v_sValue, bool v_bQuoted) {
            // A set field index that is out of range throws IndexOutOfRangeException from the
            // array, not ArgumentOutOfRangeException.
            if (m_iRecordLength == 0) {
                throw new System.InvalidOperationException("You must markup record fields at first.");
            }
            string sValue = String.Empty;

            if (!String.IsNullOrEmpty(v_sValue)) {
                sValue = v_sValue;
            }

            // CRLF inside a value becomes LF, so a Windows line break in a value does not look
            // like the end of a record. A bare LF is kept inside the quotes.
            sValue = sValue.Replace("\r\n", "\n");
            
            m_aRecord[v_iFieldIndex] = sValue;
            
        }
        /// <summary>
        /// Возвращает значение поля
        /// </summary>
        /// <param name="v_iFieldIndex">Индекс поля.
        /// В случае, если по такому индексу поля не существует -
        /// генерируется исключение ArgumentException
        /// </param>
        /// <returns>Значение поля</returns>
        public string GetFieldValue(int v_iFieldIndex) {
            if (v_iFieldIndex < 0 || v_iFieldIndex >= m_aRecord.Length) {
                throw new ArgumentException(String.Format("Invalid field index {0}.", v_iFieldIndex));
            }
            return m_aRecord[v_iFieldIndex];
        }
        /// <summary>
        /// Возвращает значение поля
        /// </summary>
        /// <param name="v_sFieldName">Имя поля.
        /// В случае, если по такому поля не существует -
        /// генерируется исключение ArgumentException
        /// </param>
        /// <returns>Значение поля</returns>
        public string GetFieldValue(string v_sFieldName) {
            // Called before names were set, m_aFieldNames is null and this throws
            // NullReferenceException.
            if (!m_aFieldNames.ContainsKey(v_sFieldName)) {
                throw new ArgumentException(String.Format("Invalid field name {0}.", v_sFieldName));
            }
            int iIdx = m_aFieldNames[v_sFieldName];
            return GetFieldValue(iIdx);
        }


        /// <summary>
        /// Осуществляет запись текущей записи в поток вывода. 
        /// После записи - сбрасывает состояние записи
        /// </summary>
        /// <exception cref="System.InvalidOperationException">
        /// В случае, если не была произведена отметка полей записи (см. MarkupRecordFields),
        /// возникает это исключение.
        /// </exception>
        public void WriteRecord() {
            if (m_iRecordLength == 0) {
                throw new System.InvalidOperationException("You must markup record fields at first.");
            }
            var oSb = new StringBuilder();
            for (int iCnt = 0; iCnt < m_aRecord.Length; iCnt++) {
                if (iCnt > 0) {
                    oSb.Append(m_cFieldDelimiter);
                }
                string sStr = m_aRecord[iCnt];

                sStr = CsvWriter.QuotedStr(sStr, m_cFieldQuote);

                oSb.Append(sStr);
            }
            WriteLine(oSb);
            // Clearing after each write means a field left unset in the next record is written as
            // an empty string, not the previous value.
            ClearRecord();
        }
    }
}
