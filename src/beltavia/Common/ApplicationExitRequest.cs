/*
 * Exception used as a control-flow signal to leave the application. The static Send overloads
 * throw it with an exit code and a reason, and whatever catches it reads ExitCode and Reason. The
 * constructors are protected, so outside derived types Send is the only way to raise it.
 */
namespace beltavia.Common
{
	using System;
	using System.Diagnostics.CodeAnalysis;

	// --------------------------------------------------------------------------

	/// <summary>
	/// Special class for exitting from the application
	/// </summary>
	public class ApplicationExitRequest : Exception
	{
		private readonly int m_iExitCode;
		private readonly string m_sReason;

		/// <summary>
		/// With no code and no reason, the exit code defaults to 0 and the reason to an empty
		/// string.
		/// </summary>
		protected ApplicationExitRequest() 
			: this(0)
		{ 
		}

		protected ApplicationExitRequest(int v_iExitCode)
			: this(v_iExitCode, string.Empty)
		{
		}

		protected ApplicationExitRequest(int v_iExitCode, string v_sReason)
		{
			m_iExitCode = v_iExitCode;
			m_sReason = v_sReason;
		}

		public int ExitCode
		{
			get { return m_iExitCode; }
		}

		public string Message
		{
			get { return m_sReason; }
		}

		public string Reason
		{
			get { return m_sReason; }
		}

		// --

		public static void Send()
		{
			throw new ApplicationExitRequest();
		}

		public static void Send(int v_iExitCode)
		{
			throw new ApplicationExitRequest(v_iExitCode);
		}

		public static void Send(int v_iExitCode, string v_sReason)
		{
			throw new ApplicationExitRequest(v_iExitCode, v_sReason);
		}
	}

	// --------------------------------------------------------------------------
}
