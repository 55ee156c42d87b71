/*
 * Builds the short detail strings passed to QGenericException, such as an argument name or a
 * reason.
 */
namespace beltavia.Common
{
	using System.Diagnostics.CodeAnalysis;

	// --------------------------------------------------------------------------

	/// <summary>
	/// Formnatting class for exception details
	/// </summary>
	public static class ExceptionFormatter
	{
		public static string ArgumentName(string argName)
		{
			return string.Format("argument name: {0}", argName);
		}

		public static string Reason(string reason, string details)
		{
			// Details are added in parentheses only when present: ("busy", "x") gives "reason:
			// busy (x)", and ("busy", null) gives "reason: busy".
			return (string.IsNullOrEmpty(details))
				? string.Format("reason: {0}", reason)
				: string.Format("reason: {0} ({1})", reason, details);
		}

		public static string Reason(string reason)
		{
			return Reason(reason, null);
		}
	}


	// --------------------------------------------------------------------------
}
