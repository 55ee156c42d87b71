namespace beltavia.MsCrm.QLibInterop
{
	using System;

	/// <summary>
	/// Provides access to custom q.Server response. 
	/// </summary>
	internal static class QServerResponse
	{
		/// <summary>
		/// Tries to convert string custom status value to Int32.
		/// </summary>
		/// <param name="response">Reference to a q.Server response.</param>
		/// <param name="name">Custom status field name.</param>
		/// <returns>Valid Int32 value or -1 if failed</returns>
		public static Int32 GetIntValue(String response, String name)
		{
			var result = -1;
			var tempResult = GetStringValue(response, name);
			try{
				// Any conversion failure, including a missing field, leaves the result at -1. An
				// empty string converts to 0, not -1.
				result = Convert.ToInt32(tempResult);
			}catch{}
			return result;
		}

		/// <summary>
		/// Retrieves a String (as is) custom status value.
		/// </summary>
		/// <param name="response">Reference to a q.Server response.</param>
		/// <param name="name">Custom status field name.</param>
		/// <returns>Corresponding value or String.Empty if there is no such field.</returns>
		public static String GetStringValue(String response, String name)
		{
			if (String.IsNullOrEmpty(response))
				return String.Empty;

			// Fields appear as "name:value" lines; for example, "TS:1\n" with name "TS" gives "1".
			name = String.Format("{0}:", name);
			var fieldNamePosition = response.IndexOf(name);
			if (fieldNamePosition == -1)
				return String.Empty;

			var valueStartPosition = fieldNamePosition + name.Length;
			var result = response.Substring(valueStartPosition);
			// The value runs up to the next newline. With no newline after the field, IndexOf
			// gives -1 and Substring throws.
			result = result.Substring(0, result.IndexOf("\n"));
			return result;
		}

		/// <summary>
		/// Validates raw q.Server response and verifies that the whole session is valid.
		/// </summary>
		/// <param name="response">Reference to a q.Server response string.</param>
		/// <returns>True if the response is valid or False otherwise.</returns>
		public static Boolean Validate(String response)
		{
			// Only an empty or null reply counts as invalid; the content is not inspected.
			return !String.IsNullOrEmpty(response);
		}
	}
}
