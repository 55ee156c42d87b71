namespace beltavia.Common.Log
{
	using System;

	// --------------------------------------------------------------------------

	/// <summary>
	/// Which entry types a logger writes; one bit per entry type
	/// </summary>
	[Flags]
	public enum LogFilter
	{
		Nothing = 0,
		Debug = 1,
		Trace = 2,
		Information = 4,
		Warning = 8,
		Error = 16,
		/// <summary>The standard level (registry LogLevel 1): no debug or trace entries</summary>
		Default = Information | Warning | Error,
		All = Debug | Trace | Information | Warning | Error
	}

	/// <summary>
	/// Type of a log entry; its name fills the EntryType column
	/// </summary>
	public enum LogEntryType
	{
		Debug,
		Trace,
		Information,
		Warning,
		Error
	}
}
