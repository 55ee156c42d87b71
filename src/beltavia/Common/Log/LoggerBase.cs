/*
 * Writes log entries as rows of a CSV file whose columns are the instance fields of
 * CsvLogFieldsBase followed by those declared on TFields. The constructor opens the file, builds
 * the column list by reflection and writes it as the header row. Each Write method checks its
 * level against the filter and hands the fields object to WriteEntry. WriteEntry copies every
 * field value into the writer's record by name and writes the row under a lock. A null or empty
 * path turns the logger off: the filter becomes Nothing and no file is opened.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using beltavia.Common.Diagnostic;
using beltavia.Common.IO;

namespace beltavia.Common.Log
{
    public abstract class CsvLogFieldsBase
    {
        protected string Date;
        protected string Time;
        protected string EntryType;

        /// <summary>
        /// Date and Time are taken when the fields object is built, not when it is written;
        /// EntryType is replaced in WriteEntry by the level of the Write method called.
        /// </summary>
        protected CsvLogFieldsBase()
        {
            TimeStamp oStamp = TimeStamp.Get();
            Date = oStamp.Date;
            Time = oStamp.Time;
            EntryType = LogEntryType.Information.ToString();
        }
    }

    public abstract class CsvLogerBase<TFields> where TFields : CsvLogFieldsBase
    {
        private readonly bool _bAppend;
        private readonly Encoding _oEncoding;
        /// <summary>
        /// Guards the single record buffer of _oCsvWriter, which all entries fill and write in
        /// turn.
        /// </summary>
        private readonly object _oSyncObj;
        private CsvWriter _oCsvWriter;
        private LogFilter _eFilter;
        private string _sLogDir;
        private string _sLogPath;

        #region Ctor
        protected CsvLogerBase(string logPath, bool append, LogFilter filter, Encoding encoding)
        {
            _sLogPath = logPath;
            _bAppend = append;
            _eFilter = filter;
            _oEncoding = encoding;
            _oSyncObj = new object();
            InitializeInternal();
        }

        protected CsvLogerBase(string logPath, bool append, LogFilter filter)
            : this(logPath, append, filter, Encoding.Default)
        {            
        }

        /// <summary>
        /// Without append the file is created anew, dropping earlier contents.
        /// </summary>
        protected CsvLogerBase(string logPath, LogFilter filter)
            : this(logPath, false, filter)
        {
        }

        protected CsvLogerBase(string logPath)
            : this(logPath, LogFilter.Default)
        {
        }

        protected CsvLogerBase()
            : this(null)
        {
        }
        #endregion

        #region Public & Protected methods, properties
        public Encoding Encoding
        {
            get { return _oEncoding; }
        }

        public LogFilter Filter
        {
            get { return _eFilter; }
            // Ignored when there is no path, so a disabled logger stays at Nothing.
            set
            {
                if (!String.IsNullOrEmpty(_sLogPath))
                {
                    _eFilter = value;
                }
            }
        }

        public bool IsNull
        {
            get { return (String.IsNullOrEmpty(_sLogPath) || (_eFilter == LogFilter.Nothing)); }
        }

        public string LogDir
        {
            get { return _sLogDir; }
        }

        public string LogPath
        {
            get { return _sLogPath; }
        }
        #endregion

        #region Inner logger routine
        private void InitializeInternal()
        {
            if (String.IsNullOrEmpty(_sLogPath))
            {
                _eFilter = LogFilter.Nothing;
                return;
            }

            // A relative path is resolved against the current directory.
            _sLogPath = Path.GetFullPath(_sLogPath);
            _sLogDir = Path.GetDirectoryName(_sLogPath);

            if (!String.IsNullOrEmpty(_sLogDir))
            {
                if (!Directory.Exists(_sLogDir))
                {
                    Directory.CreateDirectory(_sLogDir);
                }
            }

            // FileShare.Read lets other processes read the log while it is open; with append, the
            // header row is written again after the existing rows at each construction.
            FileMode eLogAppendMode = _bAppend ? FileMode.Append : FileMode.Create;
            FileStream oStream = new FileStream(_sLogPath, eLogAppendMode, FileAccess.Write, FileShare.Read);
            _oCsvWriter = new CsvWriter(oStream, _oEncoding);

            List<string> aoFieldNames = new List<string>();

            // DeclaredOnly on the base type yields Date, Time and EntryType.
            MemberInfo[] aoBaseFields = typeof(CsvLogFieldsBase).FindMembers(MemberTypes.Field,
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly,
                (fi, value) => true, null);

            if (aoBaseFields != null)
            {
                foreach (MemberInfo oField in aoBaseFields)
                {
                    aoFieldNames.Add(oField.Name);                    
                }
            }
            // DeclaredOnly here yields only fields declared in TFields itself, not those of
            // classes between it and CsvLogFieldsBase.
            MemberInfo[] aoUserFields = typeof(TFields).FindMembers(MemberTypes.Field,
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly,
                (fi, value) => true, null);

            if (aoUserFields != null)
            {
                foreach (MemberInfo oField in aoUserFields)
                {
                    // A name already taken is skipped, since MarkupRecordFields adds names to a
                    // dictionary and would throw on a duplicate.
                    if (!aoFieldNames.Contains(oField.Name))
                    {
                        aoFieldNames.Add(oField.Name);
                    }
                }
                // Writes the header row; MarkupRecordFields throws if called a second time on the
                // same writer.
                _oCsvWriter.MarkupRecordFields(aoFieldNames.Count, aoFieldNames.ToArray());
            }
        }

        private void WriteEntry(LogEntryType entryType, TFields fields)
        {
            if ((_eFilter == LogFilter.Nothing) || (_oCsvWriter == null))
            {
                return;
            }

            // Unlike the header lookup, this one includes inherited fields of the runtime type, so
            // it picks up the protected base fields; a field of a subclass of TFields has no
            // column and makes SetFieldValue throw ArgumentException outside the try below.
            MemberInfo[] aoMembers = fields.GetType().FindMembers(MemberTypes.Field,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                (fi, value) => true, null);

            // Filling and writing happen under one lock so two threads cannot mix their values in
            // the shared record.
            lock (_oSyncObj)
            {
                foreach (MemberInfo member in aoMembers)
                {
                    if (member is FieldInfo)
                    {
                        switch (member.Name)
                        {
                            case "EntryType":
                                _oCsvWriter.SetFieldValue(member.Name, entryType.ToString());
                                break;
                            default:
                                // A null field is written as the text <null>.
                                object oValue = (member as FieldInfo).GetValue(fields) ?? "<null>";
                                _oCsvWriter.SetFieldValue(member.Name, oValue.ToString());
                                break;
                        }
                    }
                }
                // Write and flush errors are swallowed so an error while logging does not reach
                // the caller; flushing each row keeps the file current for readers.
                try
                {
                    _oCsvWriter.WriteRecord();
                    _oCsvWriter.Flush();
                }
                catch
                {
                }
            }
        }
        #endregion

        #region Interface
        /// <summary>
        /// Записывает в лог отладочное сообщение
        /// </summary>
        /// <param name="fields">Данные сообщения</param>
        public virtual void WriteDebug(TFields fields)
        {
            // The entry is written only when BitFlags.Test accepts the filter against the Debug
            // flag; the other Write methods do the same with their own flag.
            if (BitFlags.Test((int)_eFilter, (int)LogFilter.Debug))
            {
                WriteEntry(LogEntryType.Debug, fields);
            }
        }

        /// <summary>
        /// Записывает в лог сообщение об ошибке
        /// </summary>
        /// <param name="fields">Данные сообщения</param>
        public virtual void WriteError(TFields fields)
        {
            if (BitFlags.Test((int)_eFilter, (int)LogFilter.Error))
            {
                WriteEntry(LogEntryType.Error, fields);
            }
        }

        /// <summary>
        /// Записывает в лог информационное сообщение
        /// </summary>
        /// <param name="fields">Данные сообщения</param>
        public virtual void WriteInfo(TFields fields)
        {
            if (BitFlags.Test((int)_eFilter, (int)LogFilter.Information))
            {
                WriteEntry(LogEntryType.Information, fields);
            }
        }

        /// <summary>
        /// Записывает в лог трассировочное сообщение
        /// </summary>
        /// <param name="fields">Данные сообщения</param>
        public virtual void WriteTrace(TFields fields)
        {
            if (BitFlags.Test((int)_eFilter, (int)LogFilter.Trace))
            {
                WriteEntry(LogEntryType.Trace, fields);
            }
        }

        /// <summary>
        /// Записывает в лог предупреждение 
        /// </summary>
        /// <param name="fields">Данные предупреждения</param>
        public virtual void WriteWarning(TFields fields)
        {
            if (BitFlags.Test((int)_eFilter, (int)LogFilter.Warning))
            {
                WriteEntry(LogEntryType.Warning, fields);
            }
        }
        #endregion
    }
}
