/*
 * Writes CSV log records through CsvLogerBase, each carrying thread, organization, user and text
 * fields built by QCrmFileLogFields. Create reads the log directory and level from the registry,
 * falls back to a QCrmLogs folder under the TEMP variable, and returns the CreateNull logger when
 * neither gives a directory. Each public write overload either returns early when the base's
 * IsNull is true or delegates to an overload that does. Error and warning writes also overwrite a
 * per-log LastError or LastWarning text file under a lock held by the instance.
 */
using System;
using System.IO;
using beltavia.Common;
using beltavia.Common.Diagnostic;
using beltavia.Common.Interop;
using beltavia.Common.Log;
using System.Threading;
using System.Reflection;

namespace beltavia.MsCrm.Core
{
    /// <summary>
    /// None cached csv logger
    /// </summary>
    public sealed class QCrmFileLogFields : CsvLogFieldsBase
    {
        public readonly string ThreadId;
        public readonly string Organization;
        public readonly string User;
        public readonly string Description;

        public QCrmFileLogFields(string orgName, string userName, string description)
        {
            Description = description;
            Organization = orgName;
            // Captured on the thread that builds the fields, as "id (name)"; an unnamed thread
            // gives a name of null, which string.Format prints as empty, e.g. "12 ()".
            ThreadId = string.Format("{0} ({1})", Thread.CurrentThread.ManagedThreadId, Thread.CurrentThread.Name);
            User = userName;
        }

        /// <summary>
        /// Used for messages with no organization or user; both fields become empty strings rather
        /// than null.
        /// </summary>
        public QCrmFileLogFields(string description)
            : this(string.Empty, string.Empty, description)
        {
        }
    }

    /// <summary>
    /// Both constructors are private, so instances come only from Create or CreateNull.
    /// </summary>
    public sealed class QCrmFileLoger : CsvLogerBase<QCrmFileLogFields>
    {
        /// <summary>
        /// Holds the raw registry level, so LogLevel reports values such as 5 even though Create
        /// maps only 0 and 2 to special filters.
        /// </summary>
        private readonly int _ciLogLevel;
        private readonly string _csLogName;
        /// <summary>
        /// Serializes this instance's writes of the LastError and LastWarning files.
        /// </summary>
        private readonly object _coSyncObj;

        private QCrmFileLoger(string logPath, int logLevel, LogFilter filter, string logName)
            : base(logPath, true, filter)
        {
            _coSyncObj = new object();
            _ciLogLevel = logLevel;
            _csLogName = logName;
        }

        /// <summary>
        /// This is a dummy object
        /// </summary>
        private QCrmFileLoger()
            : this(string.Empty, 0, LogFilter.Nothing, string.Empty)
        {
        }

        public int LogLevel
        {
            get { return _ciLogLevel; }
        }

        /// <summary>
        /// Overwrites, not appends, so the file only ever holds the latest error: a "date time,
        /// org, user" header, a blank line, then the text. LogDir and Encoding come from the base
        /// class. Every exception is swallowed, so a failing disk never turns an error report into
        /// a new error.
        /// </summary>
        private void WriteLastError(string orgName, string userName, string exceptionInfo)
        {
            try
            {
                TimeStamp tsNow = TimeStamp.Get();
                string sText = string.Format("{0} {1}, {2}, {3}\r\n\r\n{4}", tsNow.Date, tsNow.Time, orgName, userName, exceptionInfo);
                string sFilePath = Path.Combine(LogDir, string.Format("{0}-LastError.txt", _csLogName));


                lock (_coSyncObj)
                {
                    using (TextWriter twWriter = new StreamWriter(sFilePath, false, Encoding))
                    {
                        twWriter.Write(sText);
                    }
                }
            }
            catch {}
        }

        /// <summary>
        /// Same as WriteLastError but for the LastWarning file, with the same overwrite and swallow
        /// rules.
        /// </summary>
        private void WriteLastWarning(string orgName, string userName, string exceptionInfo)
        {
            try
            {
                TimeStamp tsNow = TimeStamp.Get();
                string sText = string.Format("{0} {1}, {2}, {3}\r\n\r\n{4}", tsNow.Date, tsNow.Time, orgName, userName, exceptionInfo);
                string sFilePath = Path.Combine(LogDir, string.Format("{0}-LastWarning.txt", _csLogName));


                lock (_coSyncObj)
                {
                    using (TextWriter twWriter = new StreamWriter(sFilePath, false, Encoding))
                    {
                        twWriter.Write(sText);
                    }
                }
            }
            catch {}
        }
        /// <summary>
        /// Reads a configuration from the registry and creates a new QCrmFileLoger object with that configuration
        /// </summary>
        /// <returns></returns>
        public static QCrmFileLoger Create(string logSource)
        {
            string sLogDir = string.Empty;
            // Level 1 stays in force if the registry cannot be opened or the LogLevel read throws.
            int logLevel = 1;
            try
            {
                // Any failure in this block is swallowed; a LogDir already read is kept even if
                // the LogLevel read then throws.
                RegistryManager rmQat = new RegistryManager(QCrmRegKeys.QAT, false);

                sLogDir = rmQat.ReadValue("LogDir", string.Empty);
                if (string.IsNullOrEmpty(sLogDir))
                {
                    // With no LogDir value, logs go to a QCrmLogs folder under TEMP; an unset TEMP
                    // leaves the directory empty.
                    sLogDir = Environment.GetEnvironmentVariable("temp");
                    if (!string.IsNullOrEmpty(sLogDir))
                    {
                        sLogDir = Path.Combine(sLogDir, "QCrmLogs");
                    }
                }

                logLevel = rmQat.ReadValue("LogLevel", 1);
            }
            catch
            {
            }

            // Without a directory no file logger can be built, so the caller gets the CreateNull
            // logger instead of an exception.
            if (string.IsNullOrEmpty(sLogDir))
            {
                return CreateNull();
            }

            TimeStamp tsNow = TimeStamp.Get("yyyyMMdd", "HHmmss");
            // The name is source, date and time, e.g. source "Sync" gives
            // "Sync-yyyyMMdd_HHmmss.log"; each call starts a new file, but two calls with the same
            // source in the same second share one name.
            string sLogName = string.Format("{0}-{1}_{2}", logSource, tsNow.Date, tsNow.Time);
            string sLogPath = Path.Combine(sLogDir, string.Format("{0}.log", sLogName));

            LogFilter filter = LogFilter.Default;

            // Level 0 maps to LogFilter.Nothing and 2 to LogFilter.All; 1 and any other value,
            // such as 7, keep LogFilter.Default.
            switch (logLevel)
            {
                case 0:
                    // 0 = Log_Empty;
                    filter = LogFilter.Nothing;
                    break;
                case 2:
                    // 2 = Log_Debug;
                    filter = LogFilter.All;
                    break;


                    // 1 = Log_Standard
            }

            return new QCrmFileLoger(sLogPath, logLevel, filter, sLogName);
        }

        /// <summary>
        /// Creates a new QCrmFileLoger that writes nothing (is a dummy implementation)
        /// </summary>
        /// <returns></returns>
        public static QCrmFileLoger CreateNull()
        {
            // Built with an empty path, level 0, LogFilter.Nothing and an empty log name.
            return new QCrmFileLoger();
        }

        public void WriteDebug(string orgName, string userName, string info)
        {
            if (IsNull)
            {
                return;
            }

            WriteDebug(new QCrmFileLogFields(orgName, userName, info));
        }

        public void WriteDebug(string info)
        {
            WriteDebug(string.Empty, string.Empty, info);
        }

        public void WriteError(string orgName, string userName, string exceptionInfo)
        {
            if (IsNull)
            {
                return;
            }

            WriteError(new QCrmFileLogFields(orgName, userName, exceptionInfo));
            // Runs after the CSV record and outside the filter, so even at level 0 a non-null
            // logger still rewrites the LastError file.
            WriteLastError(orgName, userName, exceptionInfo);
        }

        public void WriteError(string orgName, string userName, Exception ex)
        {
            // The exception is formatted before the IsNull check in the called overload, so this
            // cost is paid even for the CreateNull logger.
            WriteError(orgName, userName, QCrmExceptionInfoFormatter.Get(ex));
        }

        public void WriteError(string exceptionInfo)
        {
            WriteError(string.Empty, string.Empty, exceptionInfo);
        }

        public void WriteError(Exception ex)
        {
            WriteError(string.Empty, string.Empty, ex);
        }

        public void WriteInfo(string orgName, string userName, string info)
        {
            if (IsNull)
            {
                return;
            }

            WriteInfo(new QCrmFileLogFields(orgName, userName, info));
        }

        public void WriteInfo(string info)
        {
            WriteInfo(string.Empty, string.Empty, info);
        }

        public void WriteMethodEnter(string orgName, string userName, MethodBase method, params object[] args)
        {
            if (IsNull)
            {
                return;
            }

            // Recorded as a trace entry; the argument values are formatted by LogFieldFormatter
            // alongside the method.
            string sMethodInfo = LogFieldFormatter.FormatMethodInfo("[ -> ] Enter", method, args);
            WriteTrace(new QCrmFileLogFields(orgName, userName, sMethodInfo));
        }

        public void WriteMethodEnter(string orgName, string userName, string method, string args)
        {
            if (IsNull)
            {
                return;
            }


            // Each "|" in args becomes a line break, e.g. method "Load" with args "a=1|b=2" gives
            // "-->> Load", five spaces, then a=1 and b=2 on their own lines.
            string sMethodInfo = string.Format("-->> {0}", method);
            if (!string.IsNullOrEmpty(args))
            {
                sMethodInfo += string.Format("     {0}{1}", Environment.NewLine, args.Replace("|", Environment.NewLine));
            }

            WriteTrace(new QCrmFileLogFields(orgName, userName, sMethodInfo));
        }

        public void WriteMethodEnter(string orgName, string userName, string method)
        {
            WriteMethodEnter(orgName, userName, method, string.Empty);
        }

        public void WriteMethodLeave(string orgName, string userName, MethodBase method)
        {
            if (IsNull)
            {
                return;
            }

            string sMethodInfo = LogFieldFormatter.FormatMethodInfo("[ <- ] Leave", method);
            WriteTrace(new QCrmFileLogFields(orgName, userName, sMethodInfo));
        }

        public void WriteMethodLeave(string orgName, string userName, string method, string retVal)
        {
            if (IsNull)
            {
                return;
            }

            string sMethodInfo = string.Format("<<-- {0}", method);
            if (!string.IsNullOrEmpty(retVal))
            {
                // A non-empty return value goes on its own line after the method name, e.g. "<<--
                // Load" then "retVal: 3".
                sMethodInfo += string.Format("     {0}retVal: {1}", Environment.NewLine, retVal);
            }
            WriteTrace(new QCrmFileLogFields(orgName, userName, sMethodInfo));
        }

        public void WriteMethodLeave(string orgName, string userName, string method)
        {
            WriteMethodLeave(orgName, userName, method, string.Empty);
        }

        public void WriteWarning(string orgName, string userName, string info)
        {
            if (IsNull)
            {
                return;
            }

            WriteWarning(new QCrmFileLogFields(orgName, userName, info));
            // As with errors, the LastWarning file is rewritten regardless of the filter.
            WriteLastWarning(orgName, userName, info);
        }

        public void WriteWarning(string info)
        {
            WriteWarning(string.Empty, string.Empty, info);
        }
    }
}
