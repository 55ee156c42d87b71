/*
 * Base exception carrying a message, a details string and a numeric error code, with a stack trace
 * that can be replaced once. SetSourceByStacktrace fills Source with the method named on the first
 * trace line. Format fills %Name% tokens from the public properties, and ToString joins message
 * and details.
 */
namespace beltavia.Common
{
	using System;
	using System.Data.SqlClient;
	using System.Reflection;
	using System.Text;
	using System.Xml.Serialization;

	// --------------------------------------------------------------------------

	/// <summary>
	/// Base generic exception with internal info keeper
	/// </summary>
	public partial class QGenericException : Exception
	{
		private readonly string _sDetails;
		private readonly uint _iErrorCode;

		private string _sStackTrace;

		public QGenericException(string message, string description, int error, Exception inner)
			: base(message, inner)
		{
			_sDetails = description;
			// Kept bit for bit, so a negative code such as an HRESULT reads back through (int)ErrorCode.
			_iErrorCode = unchecked((uint)error);

			_sStackTrace = string.Empty;
		}

		public QGenericException(string message, string description, int error)
			: this(message, description, error, null)
		{
		}

		/// <summary>
		/// Constructors without an explicit code use 256.
		/// </summary>
		public QGenericException(string message, string description, Exception inner)
			: this(message, description, 256, inner)
		{
		}

		public QGenericException(string message, string description)
			: this(message, description, 256)
		{
		}

		/// <summary>
		/// Details are left empty, and the ushort code is widened to int.
		/// </summary>
		public QGenericException(string message, ushort error)
			: this(message, string.Empty, error)
		{
		}

		public QGenericException(string message, Exception inner)
			: this(message, string.Empty, 256, inner)
		{
		}

		public QGenericException(string message)
			: this(message, string.Empty)
		{
		}

		// --

		public string Details
		{
			get { return _sDetails; }
		}

		public uint ErrorCode
		{
			get { return _iErrorCode; }
		}

		public string FullName
		{
			get { return GetType().FullName; }
		}

		public string Name
		{
			get { return GetType().Name; }
		}

		public virtual string StackTrace
		{
			get
			{
				if (!string.IsNullOrEmpty(_sStackTrace))
					return _sStackTrace;

				return base.StackTrace;
			}

			// Only the first non-empty value sticks and later sets are ignored; while none is set,
			// the getter falls back to the runtime trace.
			set
			{
				if (string.IsNullOrEmpty(_sStackTrace))
					_sStackTrace = value;
			}
		}

		// --

		protected void SetSourceByStacktrace()
		{
			// get current or inner stacktrace
			string trace = StackTrace;

			if (string.IsNullOrEmpty(trace))
			{
				// With no trace of its own and none on the inner exception, Source is left as it
				// was.
				if (InnerException == null ||
						string.IsNullOrEmpty(InnerException.StackTrace))
					// give up
					return;

				trace = InnerException.StackTrace;
			}

			// looking for the end of the first line
			int deffPos = trace.IndexOf(Environment.NewLine);

			// Skips the leading "   at " of the first trace line.
			string source =
				(trace.Length < 7)
				? trace
				: trace.Substring(6, Math.Max(0, (deffPos == -1 ? trace.Length : deffPos) - 6));

			if (!string.IsNullOrEmpty(source))
			{
				// Cuts off the parameter list: "   at A.B.C(Int32 x)" becomes "A.B.C".
				deffPos = source.IndexOf('(');

				if (deffPos != -1)
				{
					source = source.Substring(0, deffPos);
				}
			}

			Source = source;
		}

		// --

		public virtual string Format(string format)
		{
			if (string.IsNullOrEmpty(format))
				return string.Empty;

			StringBuilder formattedString = new StringBuilder(format);

			// Every readable public property is tried, so "%ErrorCode%: %Message%" gives "256:
			// text" for the default code; a null value becomes <null>, and unknown tokens stay as
			// they are.
			foreach (PropertyInfo property in GetType().GetProperties())
			{
				if (!property.CanRead)
					continue;

				string propName = string.Format("%{0}%", property.Name);
				object propValue = property.GetValue(this, null);
				string propValueAsString = (propValue == null)
						? "<null>"
						: propValue.ToString();

				formattedString.Replace(propName, propValueAsString);
			}

			return formattedString.ToString();
		}

		/// <summary>
		/// Bypasses any stored replacement and returns the trace recorded by the runtime.
		/// </summary>
		public string GetOriginalStackTrace()
		{ return base.StackTrace; }

		public override string ToString()
		{
			// Message alone when Details is empty, otherwise "Message: Details".
			if (!string.IsNullOrEmpty(Details))
				return string.Format("{0}: {1}", Message, Details);

			return Message;
		}
	}


	// --------------------------------------------------------------------------
}
