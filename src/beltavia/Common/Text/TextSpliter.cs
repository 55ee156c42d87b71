/*
 * Splits text on line breaks or on a delimiter while ignoring those inside quoted sections; a
 * doubled quote inside a quoted section stands for a literal quote and does not close it.
 */
namespace beltavia.Common.Text
{
	using System;
	using System.Collections.Generic;

	// --------------------------------------------------------------------------

	/// <summary>
	/// Static class for quotted string splitting
	/// </summary>
	public static class TextSpliter
	{
		public static string[] SplitQuotedLines(string s, char quote)
		{
			if (string.IsNullOrEmpty(s))
				return new string[0];

			List<string> liners = new List<string>(100);
			bool quoteOpened = false;

			int start = 0;
			int length = 0;

			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];

				if (c == quote)
				{
					// find double quote

					int findDoubleQuote = s.IndexOf(quote, i + 1);

					// A quote with no later quote closes the section whatever its state, so an
					// unbalanced quote does not swallow the rest of the text.
					if ((quoteOpened) && (findDoubleQuote == (i + 1)))
						i++;
					else
						if (findDoubleQuote == -1)
							quoteOpened = false;
						else
							quoteOpened = quoteOpened ^ true;
				}
				else
					if (c == '\n') // line break
					{
						if (!quoteOpened)
						{
							// For a, quote, x, LF, y, quote, CR, LF, b the result is two lines:
							// the first keeps the quotes and the quoted LF but loses the CR, and
							// the second is b.
							length = i - start;

							// look for '\r'
							int removeCr = ((((i - 1) >= 0) && (s[i - 1] == '\r') && (length > 0))) ? 1 : 0;

							liners.Add((length - removeCr) == 0 ? string.Empty : s.Substring(start, length - removeCr));
							start = i + 1;
						}
					}
			}

			// last line without a trailing line break
			if (start < s.Length)
				liners.Add(s.Substring(start));

			return liners.ToArray();
		}

		public static string[] SplitQuotedStrings(string s, char quote, char delimiter)
		{
			if (string.IsNullOrEmpty(s))
				return new string[0];

			List<string> liners = new List<string>(100);
			// The extra delimiter closes the last field inside the loop, so "a," yields "a" and an
			// empty string.
			s += delimiter;
			bool quoteOpened = false;

			int start = 0;
			int length = 0;

			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];

				if (c == quote)
				{
					int findDoubleQuote = s.IndexOf(quote, i + 1);

					if ((quoteOpened) && (findDoubleQuote == (i + 1)))
						i++;
					else
						if (findDoubleQuote == -1)
							quoteOpened = false;
						else
							quoteOpened = quoteOpened ^ true;
				}
				else
					if (c == delimiter)
					{
						if (!quoteOpened)
						{
							length = i - start;

							if (length == 0)
								liners.Add(string.Empty);
							else
							{
								string quotted = s.Substring(start, length);

								// With quote '"' and delimiter ',', the text "a,b",c gives the
								// fields a,b and c.
								quotted = UnquoteString(quotted, quote);

								liners.Add(quotted);
							}

							start = i + 1;
						}
					}
					else
						if ((i == (s.Length - 1)))
						{
							string quotted = s.Substring(start);

							quotted = UnquoteString(quotted, quote);

							liners.Add(quotted);
						}
			}

			return liners.ToArray();
		}

		/// <summary>
		/// Strips one leading and one trailing quote, then collapses doubled quotes;
		/// "\"a\"\"b\"" becomes "a\"b".
		/// </summary>
		public static string UnquoteString(string s, char quote)
		{
			string returnString = s;

			if (returnString.Length > 0 && returnString[0] == quote)
				returnString = returnString.Substring(1);

			if (returnString.Length > 0 && returnString[returnString.Length - 1] == quote)
				returnString = returnString.Substring(0, returnString.Length - 1);

			// One quote is stripped from each end even when they are unbalanced, so a lone leading
			// quote is simply removed.
			returnString = returnString.Replace(new string(quote, 2), new string(quote, 1));

			return returnString;
		}

	}

	// --------------------------------------------------------------------------
}
