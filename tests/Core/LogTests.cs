/*
 * Covers the logging stack. It tests a registry wrapper that raises QRegistryException and a CSV
 * file logger configured from the LogDir and LogLevel values under the add-on's registry key. It
 * also covers exception types that keep their codes and take their Source from an inner stack
 * trace, a formatter for method calls, and an event-log writer that registers its source and drops
 * entries its filter excludes. The file logger tests write the registry values first and create
 * the logger afterwards, so the logger picks them up.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using beltavia.Common;
using beltavia.Common.Interop;
using beltavia.Common.IO;
using beltavia.Common.Log;
using beltavia.MsCrm.Core;
using Microsoft.Win32;
using Xunit;

namespace beltavia.Tests.Core
{
    public class LogTests
    {
        [Fact]
        public void RegistryValuesAreWrittenAndReadBack()
        {
            string key = @"SOFTWARE\beltavia-tests\" + TestEnv.Name();
            // Opening the not yet existing key read-only fails with 1025; the writable open that
            // follows lets the values be written.
            Assert.Equal(1025u, Assert.Throws<QRegistryException>(() => new RegistryManager(key, false)).ErrorCode);
            var rw = new RegistryManager(key, true);
            rw.WriteValue("Sub", "N", 7, RegistryValueKind.DWord);
            rw.WriteValue("Flag", "yes", RegistryValueKind.String);
            // Writing a non-numeric string as a DWord fails, and the registry error wraps the
            // underlying exception.
            Assert.NotNull(Assert.Throws<QRegistryException>(() => rw.WriteValue("Bad", "x", RegistryValueKind.DWord)).InnerException);

            var ro = new RegistryManager(key, false);
            Assert.Equal(7, ro.ReadValue("Sub", "N", 0));
            // With a string default, the stored DWord 7 is not returned and the default comes
            // back.
            Assert.Equal("dflt", ro.ReadValue("Sub", "N", "dflt"));
            Assert.True(ro.ReadBoolValue("Flag", false));
            // A missing subkey is an error with code 1025, not a default.
            Assert.Equal(1025u, Assert.Throws<QRegistryException>(() => ro.ReadValue("Gone", "N", 0)).ErrorCode);
        }

        /// <summary>
        /// Each call points LogDir at a fresh folder and sets the level before creating a logger
        /// with a unique name, so the log file holds only this test's rows.
        /// </summary>
        static QCrmFileLoger Logger(int level)
        {
            string dir = TestEnv.NewDir();
            TestEnv.Qat().WriteValue("LogDir", dir, RegistryValueKind.String);
            TestEnv.Qat().WriteValue("LogLevel", level, RegistryValueKind.DWord);
            return QCrmFileLoger.Create(TestEnv.Name());
        }

        static List<string> Rows(QCrmFileLoger log)
        {
            var rows = new List<string>();
            // FileShare.ReadWrite allows reading while the logger may still hold the file open.
            // ReadRecords(true) takes the first line as the header, and each row is reduced to its
            // type, organization and description.
            using (var r = new CsvReader(new FileStream(log.LogPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                for (r.ReadRecords(true); r.SeekNextRecord();)
                    rows.Add(r.GetRecordField("EntryType") + "|" + r.GetRecordField("Organization") + "|" + r.GetRecordField("Description"));
            return rows;
        }

        [Fact]
        public void FileLoggerWritesCsvRowsAndLastError()
        {
            QCrmFileLoger log = Logger(1);
            log.WriteInfo("Org", "me", "started; \"ok\"");
            log.WriteDebug("hidden");
            log.WriteError(null, "me", "broken");

            // Level 1 keeps the information and error entries but drops the debug one. The
            // semicolon and quotes survive the CSV round trip, and a null organization is written
            // as <null>.
            Assert.Equal(new[] { "Information|Org|started; \"ok\"", "Error|<null>|broken" }, Rows(log));
            // The error is also written to a sibling file named after the log path without its
            // extension, plus -LastError.txt.
            Assert.EndsWith("broken", File.ReadAllText(Path.ChangeExtension(log.LogPath, null) + "-LastError.txt"));
        }

        /// <summary>
        /// Level 0 writes nothing, and level 2 writes both the debug entry and the method-enter
        /// entry.
        /// </summary>
        [Theory]
        [InlineData(0, 0)]
        [InlineData(2, 2)]
        public void LogLevelSelectsEntries(int level, int rows)
        {
            QCrmFileLoger log = Logger(level);
            log.WriteDebug("d");
            log.WriteMethodEnter("Org", "me", "Step", "a|b");
            Assert.Equal(rows, Rows(log).Count);
        }

        [Fact]
        public void LoggerReadsWhatQCrmUtilsWrites()
        {
            string dir = TestEnv.NewDir();
            QCrmUtils.SetQatRegistryValue("LogDir", dir, RegistryValueKind.String);
            QCrmUtils.SetQatRegistryValue("LogLevel", 2, RegistryValueKind.DWord);
            QCrmFileLoger log = QCrmFileLoger.Create(TestEnv.Name());
            Assert.Equal(new object[] { 2, dir }, new object[] { log.LogLevel, log.LogDir });
        }

        [Fact]
        public void NoLogDirGivesNullLogger()
        {
            // With an empty LogDir and no temp variable there is no folder to write to, so Create
            // returns the null logger; the finally block restores temp for the tests that follow.
            TestEnv.Qat().WriteValue("LogDir", "", RegistryValueKind.String);
            string temp = Environment.GetEnvironmentVariable("temp");
            Environment.SetEnvironmentVariable("temp", null);
            try { Assert.True(QCrmFileLoger.Create("none").IsNull); }
            finally { Environment.SetEnvironmentVariable("temp", temp); }
        }

        /// <summary>
        /// Returns a fixed stack trace in which each '|' becomes a line break, so the source
        /// parsing gets exact text.
        /// </summary>
        class TracedException : Exception
        {
            readonly string _trace;
            public TracedException(string trace) { _trace = trace.Replace("|", Environment.NewLine); }
            public override string StackTrace => _trace;
        }

        /// <summary>
        /// Source is the method name from the first "at" line of the inner exception's trace,
        /// without its parameter list, whether or not more lines follow.
        /// </summary>
        [Theory]
        [InlineData("   at Ns.Type.Call(Int32 x)|x")]
        [InlineData("   at Ns.Type.Call(Int32 x)")]
        public void ErrorSourceIsTheFirstMethodOfTheInnerTrace(string trace) =>
            Assert.Equal("Ns.Type.Call", new QCrmException("m", "d", 258, new TracedException(trace)).Source);

        [Fact]
        public void NegativeErrorCodeIsKept() =>
            Assert.Equal(-2147467259, (int)new QGenericException("m", "d", -2147467259).ErrorCode);

        [Fact]
        public void MethodInfoListsArgumentsByParameter()
        {
            string nl = Environment.NewLine;
            // The result is the prefix with the declaring type and method name, then a blank line,
            // then one "Type name: value" line per parameter, with null shown as <null>.
            Assert.Equal("Enter System.String.Insert()" + nl + nl + "Int32 startIndex: 3" + nl + "String value: <null>",
                LogFieldFormatter.FormatMethodInfo("Enter", typeof(string).GetMethod("Insert"), 3, null));
            // A null method gives <unknown>.
            Assert.Equal("<unknown>", LogFieldFormatter.FormatMethodInfo("Enter", null));
        }

        [Fact]
        public void EventLoggerRegistersSourceAndFiltersEntries()
        {
            string source = TestEnv.Name();
            Assert.False(EventLoger.IsEventSourceRegistered(source));
            // The constructor registers the source. The filter admits errors and traces, so the
            // warning written below does not appear in the log.
            var log = new EventLoger(source, LogFilter.Error | LogFilter.Trace);
            Assert.True(EventLoger.IsEventSourceRegistered(source));

            log.WriteWarning("dropped");
            log.WriteError("failed", 70000, 0, null);
            log.WriteTrace("step");

            // The error entry carries instance id 0 although 70000 was passed in, and the trace
            // becomes an Information entry whose message begins with "Trace." and a blank line.
            Assert.Equal(new[] { "Error/0/failed", "Information/0/Trace.||step" }, new EventLog("Application").Entries.Cast<EventLogEntry>()
                .Where(e => e.Source == source).Select(e => e.EntryType + "/" + e.InstanceId + "/" + e.Message.Replace(Environment.NewLine, "|")));
            EventLoger.UnregisterEventSource(source);
            Assert.False(EventLoger.IsEventSourceRegistered(source));
            // The shared Null logger refuses any change of its filter.
            Assert.Throws<InvalidOperationException>(() => EventLoger.Null.Filter = LogFilter.All);

            // a source is registered under the log it writes to
            new EventLoger(source, LogFilter.All, "Custom");
            Assert.NotNull(Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\Eventlog\Custom\" + source));
        }
    }
}
