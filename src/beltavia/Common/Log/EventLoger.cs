/*
 * Writes messages to a Windows event log under one event source, and registers that source in the
 * registry on construction when it is missing. Each Write method first checks its level against
 * the filter with BitFlags.Test and may append the calling method and its argument values. It then
 * hands the text to WriteEventlogEntry, which opens the log, maps the level to an
 * EventLogEntryType and swallows any failure. The static Null instance has no source, so every
 * call on it returns without writing.
 */
namespace beltavia.Common.Log
{
	using System;
	using System.Diagnostics;
	using System.Reflection;
	using System.Text;

	// --------------------------------------------------------------------------

	/// <summary>
	/// Simple Windows log accesser
	/// </summary>
	public class EventLoger
	{
		#region Structures & Constants

		/// <summary>
		/// Registry path under HKEY_LOCAL_MACHINE; the log name and then the source name are
		/// appended to it to form a source key.
		/// </summary>
		private const string EVENTLOG_REGKEY = @"SYSTEM\CurrentControlSet\Services\Eventlog\";
		private const string EVENTLOG_DOTNET_VERSION = "v2.0.50727";

		#endregion

		#region Members

		private readonly string m_sEventSource;
		private LogFilter m_eFilter;

		private readonly string m_sLogName;

		#endregion

		#region Constructors & Destructor

		/// <summary>
		/// Used only for Null: it has no source and the Nothing filter.
		/// </summary>
		private EventLoger()
		{
			m_eFilter = LogFilter.Nothing;
		}

		public EventLoger(string v_sEventSource)
			: this(v_sEventSource, LogFilter.Default)
		{
		}

		public EventLoger(string v_sEventSource, LogFilter v_eFiler)
			: this(v_sEventSource, v_eFiler, "Application")
		{
		}

		public EventLoger(string v_sEventSource, LogFilter v_eFiler, string v_sLogName)
		{
			if (string.IsNullOrEmpty(v_sEventSource))
				throw new ArgumentNullException("v_sEventSource");

			if (string.IsNullOrEmpty(v_sLogName))
				throw new ArgumentNullException("v_sLogName");

			// Registration happens before any field is set, so a registry failure leaves no
			// object; writing under HKEY_LOCAL_MACHINE can throw when the process lacks registry
			// rights.
			if (!IsEventSourceRegistered(v_sEventSource, v_sLogName))
				RegisterEventSource(v_sEventSource, v_sLogName);

			m_sLogName = v_sLogName;
			m_sEventSource = v_sEventSource;

			m_eFilter = v_eFiler;
		}

		#endregion

		#region Data properties

		public string EventSource
		{
			get { return m_sEventSource; }
		}

		public LogFilter Filter
		{
			get { return m_eFilter; }
			set
			{
				if (IsNull)
					throw new InvalidOperationException("Not valid on a null loger.");

				m_eFilter = value;
			}
		}

		public bool IsNull
		{
			get
			{
				// a loger without an event source is considered null
				return string.IsNullOrEmpty(m_sEventSource);
			}
		}

		public string LogName
		{
			get { return m_sLogName; }
		}

		#endregion

		#region Static members

		private static EventLogEntryType ConvertEntryType(LogEntryType v_eType)
		{
			switch (v_eType)
			{
				case LogEntryType.Error:
					{ return EventLogEntryType.Error; }

				case LogEntryType.Information:
				// Trace has no event log type of its own and is written as Information; any other
				// value also falls back to Information.
				case LogEntryType.Trace:
					{ return EventLogEntryType.Information; }

				case LogEntryType.Warning:
					{ return EventLogEntryType.Warning; }
			}

			return EventLogEntryType.Information;
		}

		private static string FormatExceptionInfo(Exception v_oException)
		{ return "[" + v_oException.GetType().FullName + "] at" + Environment.NewLine + v_oException.StackTrace; }

		private static string FormatSourceInfo(MethodBase v_oMethod, object[] v_aParams)
		{
			string methodName = GetMethodName(v_oMethod);
			string methodArgs = FormatMethodArgs(v_oMethod, v_aParams);

			// The argument block is left out when no arguments were passed: a null method with no
			// values gives "Source:", a newline, "[<unknown>]" and a newline.
			if (!string.IsNullOrEmpty(methodArgs))
				return string.Format("Source:{0}[{1}]{0}{2}", Environment.NewLine, methodName, methodArgs);
			else
				return string.Format("Source:{0}[{1}]{0}", Environment.NewLine, methodName);
		}

		private static string FormatMethodArgs(MethodBase v_oMethod, params object[] v_aValues)
		{
			if (v_oMethod == null || v_aValues == null)
				return string.Empty;

			if (v_aValues.Length == 0)
				return string.Empty;

			StringBuilder sb = new StringBuilder(100);

			ParameterInfo[] aParams = v_oMethod.GetParameters();

			// Values are matched to parameters by position. Positions missing from a shorter value
			// list throw and are written as <unknown>, as is a value whose ToString throws. For
			// Foo(int a, string b) with values {5}, the result is a='5' and b='<unknown>', each on
			// its own line.
			foreach (ParameterInfo param in aParams)
			{
				string paramName = param.Name;
				string paramValue = "<null>";

				try
				{
					if (v_aValues[param.Position] != null)
						paramValue = v_aValues[param.Position].ToString();
				}

				catch
				{
					paramValue = "<unknown>";
				}

				sb.AppendFormat("{0}='{1}'{2}", paramName, paramValue, Environment.NewLine);
			}

			return sb.ToString();
		}

		private static string GetMethodName(MethodBase v_oMethod)
		{
			if (v_oMethod == null)
				return "<unknown>";

			return v_oMethod.ReflectedType.FullName + "." + v_oMethod.Name;
		}

		public static bool IsEventSourceRegistered(string v_sEventSource, string v_sLogName = "Application")
		{
			if (string.IsNullOrEmpty(v_sEventSource))
				throw new ArgumentNullException("v_sEventSource");

			// A source counts as registered only when its key exists and holds an EventMessageFile
			// value; a bare key returns false.
			Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(EVENTLOG_REGKEY + v_sLogName + @"\" + v_sEventSource);

			if (regKey == null)
				return false;

			using (regKey)
				if (regKey.GetValue("EventMessageFile", null) != null)
					return true;

			return false;
		}

		public static void RegisterEventSource(string v_sEventSource, string v_sLogName = "Application")
		{
			if (string.IsNullOrEmpty(v_sEventSource))
				throw new ArgumentNullException("v_sEventSource");

			Microsoft.Win32.RegistryKey regKey =
				Microsoft.Win32.Registry.LocalMachine.OpenSubKey(EVENTLOG_REGKEY + v_sLogName + @"\" + v_sEventSource, true);

			// Opens the existing key for writing or creates it, so a key left without
			// EventMessageFile is completed rather than duplicated.
			regKey = regKey ??
				Microsoft.Win32.Registry.LocalMachine.CreateSubKey(
					EVENTLOG_REGKEY + v_sLogName + @"\" + v_sEventSource,
					Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);

			if (regKey == null)
				throw new Exception("Can not access system registry.");

			// get path to EventLogMessages.dll for .NET Framework v2.0.50727
			string strWinDir = Environment.GetEnvironmentVariable("windir");
			// The message DLL path is built from the windir variable and the fixed framework
			// folder in EVENTLOG_DOTNET_VERSION.
			string strEventMsgDll =
				string.Format(@"{0}\Microsoft.NET\Framework\{1}\EventLogMessages.dll",
				strWinDir,
				EVENTLOG_DOTNET_VERSION);

			using (regKey)
				regKey.SetValue("EventMessageFile", strEventMsgDll, Microsoft.Win32.RegistryValueKind.String);
		}

		public static void UnregisterEventSource(string v_sEventSource)
		{
			if (string.IsNullOrEmpty(v_sEventSource))
				throw new ArgumentNullException("v_sEventSource");

			// Works only on the Application log: both the registration check and DeleteSubKey use
			// that path.
			if (IsEventSourceRegistered(v_sEventSource))
				Microsoft.Win32.Registry.LocalMachine.DeleteSubKey(EVENTLOG_REGKEY + @"Application\" + v_sEventSource);
		}

		#endregion

		#region Logging methods

		public void WriteError(string v_sMessage)
		{
			// The entry is written only when every bit of LogFilter.Error is set in the current
			// filter.
			if (!BitFlags.Test((int)m_eFilter, (int)LogFilter.Error))
				return;

			WriteEventlogEntry(v_sMessage, LogEntryType.Error, 0, 0, null);
		}

		public void WriteError(string v_sMessage, int v_iEvID, short v_shCategory, byte[] v_aRawData)
		{
			if (!BitFlags.Test((int)m_eFilter, (int)LogFilter.Error))
				return;

			WriteEventlogEntry(v_sMessage, LogEntryType.Error, v_iEvID, v_shCategory, v_aRawData);
		}

		/// <summary>
		/// Unlike WriteError(string), this overload does no filter check itself; the check happens
		/// in the longer overload it forwards to.
		/// </summary>
		public void WriteInfo(string v_sMessage)
		{ WriteInfo(v_sMessage, 0, 0, null); }

		public void WriteInfo(string v_sMessage, int v_iEvId, short v_shCategory, byte[] v_aRawData)
		{
			if (!BitFlags.Test((int)m_eFilter, (int)LogFilter.Information))
				return;

			WriteEventlogEntry(v_sMessage, LogEntryType.Information, v_iEvId, v_shCategory, v_aRawData);
		}

		public void WriteWarning(string v_sMessage)
		{
			// Passes a null method, so the warning still carries a source block reading
			// [<unknown>].
			WriteWarning(v_sMessage, 0, 0, null, null);
		}

		public void WriteWarning(string v_sMessage, int v_iEvID, short v_shCategory, byte[] v_aRawData)
		{
			WriteWarning(v_sMessage, v_iEvID, v_shCategory, v_aRawData, null);
		}

		public void WriteWarning(string v_sMessage, int v_iEvID, short v_shCategory, byte[] v_aRawData, System.Reflection.MethodBase v_oMethod, params object[] v_aParams)
		{
			if (!BitFlags.Test((int)m_eFilter, (int)LogFilter.Warning))
				return;

			// The message, then a blank line, then the source block from FormatSourceInfo.
			string msg = string.Format("{0}{1}{1}{2}",
				v_sMessage,
				Environment.NewLine,
				FormatSourceInfo(v_oMethod, v_aParams));

			WriteEventlogEntry(msg, LogEntryType.Warning, v_iEvID, v_shCategory, v_aRawData);
		}

		public void WriteTrace(string v_sMessage)
		{ WriteTrace(v_sMessage, 0, 0, null); }

		public void WriteTrace(string v_sMessage, int v_iEvID, short v_shCategory, byte[] v_aRawData)
		{
			if (!BitFlags.Test((int)m_eFilter, (int)LogFilter.Trace))
				return;

			// Gives "Trace.", two line breaks and then the message.
			string msg = string.Format("Trace.{1}{1}{0}",
				v_sMessage,
				Environment.NewLine);

			WriteEventlogEntry(msg, LogEntryType.Trace, v_iEvID, v_shCategory, v_aRawData);
		}

		public void WriteTrace(int v_iEvID, short v_shCategory, byte[] v_aRawData, System.Reflection.MethodBase v_oMethod, params object[] v_aParams)
		{
			if (!BitFlags.Test((int)m_eFilter, (int)LogFilter.Trace))
				return;

			// Same layout as the other WriteTrace, with the source block in place of a message.
			string msg = string.Format("Trace.{1}{1}{0}",
				FormatSourceInfo(v_oMethod, v_aParams),
				Environment.NewLine);

			WriteEventlogEntry(msg, LogEntryType.Trace, v_iEvID, v_shCategory, v_aRawData);
		}

		private void WriteEventlogEntry(string v_sMessage, LogEntryType v_eType,
						int v_iEvId, short v_shCategory, byte[] v_aRawData)
		{
			// for null-loggers
			if (string.IsNullOrEmpty(m_sEventSource))
				return;

			// Any exception from opening or writing the log is caught and dropped, so a write
			// never throws to the caller.
			try
			{
				// A new EventLog on the local machine (".") for each entry, disposed by the using
				// below.
				EventLog oEventLog = new EventLog(m_sLogName, ".", m_sEventSource);

				EventLogEntryType entryType = ConvertEntryType(v_eType);

				// IDs above 65535, the largest ID the event log takes, are replaced by 0.
				int iEventID = (v_iEvId <= 65535) ? v_iEvId : 0;

				using (oEventLog)
					oEventLog.WriteEntry(v_sMessage, entryType, iEventID, v_shCategory, v_aRawData);
			}

			catch
			{
				;
			}
		}

		#endregion

		/// <summary>
		/// Shared do-nothing loger: with no source, IsNull is true and WriteEventlogEntry returns
		/// before touching the log.
		/// </summary>
		public static EventLoger Null = new EventLoger();
	}

	// --------------------------------------------------------------------------
}
