using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using beltavia.Common.Text;

namespace beltavia.Common.IO
{
    /// <summary>
    /// Reads the whole stream into memory on ReadRecords, then splits one record into fields each
    /// time it is selected. The defaults are ';' as the delimiter and '"' as the quote.
    /// </summary>
    public class CsvReader : StreamReader, IDisposable
    {
        private string[] m_aCurrentRecord;
        private int m_iCurrentRecord;
        private char m_cFieldDelimiter;
        private bool m_bHasHeader;
        private char m_cQuoteChar;
        private Dictionary<string, int> m_aNameToIndex;
        private Dictionary<int, string> m_aIndexToName;
        private string[] m_asRecords;

        /// <summary>
        /// Pass as the quote character to turn quoting off when splitting fields.
        /// </summary>
        public static readonly char DisableQuote = (char)0x0;

        public CsvReader(Stream v_oStream)
            : base(v_oStream) {
            this.InitializeInternal();
        }
        public CsvReader(Stream v_oStream, Encoding v_oEncoding)
            : base(v_oStream, v_oEncoding) {
            this.InitializeInternal();
        }
        public CsvReader(Stream v_oStream, Encoding v_oEncoding, int v_iBufferSize)
            : base(v_oStream, v_oEncoding, false, v_iBufferSize) {
            this.InitializeInternal();
        }
        public CsvReader(string v_sPath)
            : base(v_sPath) {
            this.InitializeInternal();
        }
        public CsvReader(string v_sPath, Encoding v_oEncoding)
            : base(v_sPath, v_oEncoding, false) {
            this.InitializeInternal();
        }
        public CsvReader(string v_sPath, Encoding v_oEncoding, int v_iBufferSize)
            : base(v_sPath, v_oEncoding, false, v_iBufferSize) {
            this.InitializeInternal();
        }
        /// <summary>
        /// Возвращает номер активной записи либо
        /// -1, если запись не активирована
        /// </summary>
        /// <returns>Номер записи</returns>
        public int CurrentRecordNumber {
            get {
                return this.m_iCurrentRecord;
            }
        }
        /// <summary>
        /// Возвращает количество полей в записи либо
        /// 0, если записи не прочитаны
        /// </summary>
        /// <returns>Количество полей в записи</returns>
        public int FieldsCount {
            get {
                // Before any record is selected this is the length of the blank array made by
                // ReadRecords, which matches the header width, not 0.
                return this.m_aCurrentRecord.Length;
            }
        }
        /// <summary>
        /// Возвращает количество записей
        /// </summary>
        /// <returns>Количество записей</returns>
        public int RecordsCount {
            get {
                if (!m_bHasHeader) {
                    return m_asRecords.Length;
                }
                return m_asRecords.Length - 1;
            }
        }
        /// <summary>
        /// Очищает инициализированные структуры данных,
        /// закрывает поток на вход
        /// </summary>
        public new void Close() {
            // Close replaces the arrays with empty ones, so a later FieldsCount returns 0 rather
            // than throwing.
            m_asRecords = new string[0];
            m_aCurrentRecord = new string[0];
            m_aNameToIndex.Clear();
            m_aIndexToName.Clear();
            base.Close();
        }
        /// <summary>
        /// Вызывает закрытие потока, очищает структуры
        /// </summary>
        public new void Dispose() {
            Close();
            base.Dispose();
        }
        /// <summary>
        /// Проверяет, существует ли колонка с заданным именем
        /// </summary>
        /// <param name="v_sFieldName">Имя колонки</param>
        public bool FieldPresents(string v_sFieldName) {
            return this.m_aNameToIndex.ContainsKey(v_sFieldName);
        }
        /// <summary>
        /// Возвращает количество полей в текущей записи или 0, 
        /// если записи не прочитаны
        /// </summary>
        /// <returns>Количество полей в текущей записи</returns>
        public int GetFieldCount() {
            return m_aCurrentRecord.Length;
        }
        /// <summary>
        /// Возвращает имя поля по его индексу, если поле с таким индексом не существует,
        /// генерируется исключение ArgumentException
        /// </summary>
        /// <param name="v_iFieldIndex">Поле, с которое нужно получить</param>
        public string GetFieldName(int v_iFieldIndex) {
            if (!m_aIndexToName.ContainsKey(v_iFieldIndex)) {
                throw (new ArgumentException(String.Format("Record does not contains field '{0}'", v_iFieldIndex), "v_iFieldIndex"));
            }
            return m_aIndexToName[v_iFieldIndex];
        }
        /// <summary>
        /// Возвращает значение поля записи, если поле не существует,
        /// генерируется исключение ArgumentException
        /// </summary>
        /// <param name="v_iFieldIdx">Индекс поля, значение которого нужно получить</param>
        public string GetRecordField(int v_iFieldIdx) {
            #region params validate
            // The index must also be below the number of fields actually split from the current
            // record. Short rows therefore reject indexes that the header defines.
            if ((v_iFieldIdx < 0) || (v_iFieldIdx >= m_aCurrentRecord.Length)) {
                throw (new ArgumentException(String.Format("Record does not contains field '{0}'", v_iFieldIdx), "v_iFieldIdx"));
            }
            #endregion

            if (m_aCurrentRecord.Length != 0) {
                return m_aCurrentRecord[v_iFieldIdx];
            }
            return string.Empty;
        }
        /// <summary>
        /// Возвращает значения поля по имени
        /// генерируется исключение ArgumentException, если поле не существует
        /// </summary>
        /// <param name="v_sFieldName">Имя поля</param>
        public string GetRecordField(string v_sFieldName) {
            #region params validate
            if (!m_aNameToIndex.ContainsKey(v_sFieldName)) {
                throw (new ArgumentException(String.Format("Record does not contains field '{0}'", v_sFieldName), "v_sFieldName"));
            }
            #endregion
            int iFieldIdx = m_aNameToIndex[v_sFieldName];
            return GetRecordField(iFieldIdx);
        }
        /// <summary>
        /// Возвращает массив строк, в котором каждый элемент - значение
        /// поля текущей записи.
        /// </summary>
        /// <returns>Массив со значениями полей текущей записи</returns>
        public string[] GetRecordFields() {
            return m_aCurrentRecord;
        }
        /// <summary>
        /// Производит позиционирование на запись с указанным номером,
        /// в случае если такой записи не существует, возвращает false
        /// и не меняет текущую запись да позиционирования
        /// </summary>
        /// <param name="v_iRecordIndex">Номер записи, к который нужно установить</param>
        public bool SeekRecord(int v_iRecordIndex) {
            // A negative index is not rejected here. SeekNextRecord from -1 goes to record 0,
            // which is the header row when headers are used; that is why ReadRecords starts at 0
            // in that case.
            if (v_iRecordIndex >= m_asRecords.Length) {
                return false;
            }
            m_aCurrentRecord = this.SplitToFields(v_iRecordIndex);
            m_iCurrentRecord = v_iRecordIndex;

            return true;
        }
        /// <summary>
        /// Переводит указатель текущей записи на следующую
        /// В случае, если текущая запись - последняя - 
        /// возвращает false
        /// </summary>
        public bool SeekNextRecord() {
            return SeekRecord(m_iCurrentRecord + 1);
        }

        private void InitializeInternal() {
            m_aCurrentRecord = new string[0];
            m_iCurrentRecord = -1;
            m_aNameToIndex = new Dictionary<string, int>();
            m_aIndexToName = new Dictionary<int, string>();
            m_asRecords = new string[0];
            m_cFieldDelimiter = ';';
            m_cQuoteChar = '\"';
        }

        public int ReadRecords() {
            return ReadRecords(false);
        }
        public int ReadRecords(bool v_bHasHeader) {

            char cFieldDelimiter = m_cFieldDelimiter;
            char cQuoteChar = m_cQuoteChar;
            // InitializeInternal resets the delimiter and quote, so they are saved and restored so
            // that the overloads that set them before this call still take effect.
            this.InitializeInternal();
            m_cFieldDelimiter = cFieldDelimiter;
            m_cQuoteChar = cQuoteChar;

            // Line splitting always uses '"' as the quote, even when another quote character or
            // DisableQuote is set for field splitting.
            m_asRecords = TextSpliter.SplitQuotedLines(this.ReadToEnd(), '\"');
            if (m_asRecords.Length == 0)
            {
                return 0;
            }
            string[] asCurrentRecord = this.SplitToFields(0);

            int iCnt;
            string sName;

            for (iCnt = 0; iCnt < asCurrentRecord.Length; iCnt++)
            {
                sName = asCurrentRecord[iCnt] ?? string.Empty;
                if (!v_bHasHeader) {
                    // Without a header, columns are named "0", "1", … from the width of the first
                    // line, so name lookup uses those strings.
                    this.m_aNameToIndex.Add(iCnt.ToString(), iCnt);
                    this.m_aIndexToName.Add(iCnt, iCnt.ToString());
                } else {
                    if (m_aNameToIndex.ContainsKey(sName)) {
                        throw new System.FormatException(string.Format("Duplicated column name: '{0}'", sName));
                    }
                    this.m_aNameToIndex.Add(sName, iCnt);
                    this.m_aIndexToName.Add(iCnt, sName);
                }

            }

            var oCurrent = new List<string>(asCurrentRecord.Length);

            for (var iIdx = 0; iIdx < asCurrentRecord.Length; iIdx++) {
                oCurrent.Add(string.Empty);
            }
            m_aCurrentRecord = oCurrent.ToArray();
            // With a header the cursor sits on row 0, so the first SeekNextRecord returns the
            // first data row. The return value counts all lines, including the header, unlike
            // RecordsCount.
            m_iCurrentRecord = (v_bHasHeader) ? 0 : -1;
            m_bHasHeader = v_bHasHeader;

            return m_asRecords.Length;
        }
        public int ReadRecords(bool v_bHasHeader, char v_cQuoteChar) {
            m_cQuoteChar = v_cQuoteChar;
            return ReadRecords(v_bHasHeader);
        }
        public int ReadRecords(bool v_bHasHeader, char v_cFieldDelimiter, char v_cQuoteChar) {
            m_cFieldDelimiter = v_cFieldDelimiter;
            m_cQuoteChar = v_cQuoteChar;
            return ReadRecords(v_bHasHeader);
        }

        private string[] SplitToFields(int v_iRecordNumber) {
            if (v_iRecordNumber >= m_asRecords.Length) {
                throw new ArgumentException("Number of record is too big", "v_iRecordNumber");
            }
            return TextSpliter.SplitQuotedStrings(m_asRecords[v_iRecordNumber], m_cQuoteChar, m_cFieldDelimiter);
        }
    }
}
