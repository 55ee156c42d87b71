/*
 * A collection of TextField items that converts to and from one delimited string of name and value
 * pairs. ImportFromString splits the text into fields, then splits each field at its first
 * name-value delimiter, and adds them through the typed Add helpers so names stay unique.
 * ExportToString writes the fields back in collection order. GetNonNull filters out fields without
 * a value.
 */
namespace beltavia.Common.Text
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Text;
	using beltavia.Common.Collections;

	// --------------------------------------------------------------------------

	/// <summary>
	/// Collection of string-based fields
	/// </summary>
	public class TextFieldCollection
			: UniqueNamedCollection<TextField>
	{

		// -- Conversion

		public static TextFieldCollection ImportFromString(string s,
						string nameValueDelimiter, string fieldDelimiter,
						bool allowEmptySource, bool trimSpaces)
		{
			if (string.IsNullOrEmpty(fieldDelimiter))
				throw new QGenericException("Field delimiter cannot be null or empty",
				  ExceptionFormatter.ArgumentName("fieldDelimiter"),
				  (int)exceptionCode.ERROR_GENERIC_ARAGUMENT_NULL);

			if (string.IsNullOrEmpty(nameValueDelimiter))
				throw new QGenericException("Name-value delimiter cannot be null or empty",
				  ExceptionFormatter.ArgumentName("nameValueDelimiter"),
				  (int)exceptionCode.ERROR_GENERIC_ARAGUMENT_NULL);

			TextFieldCollection fields = new TextFieldCollection();

			if (string.IsNullOrEmpty(s))
			{
				if (!allowEmptySource)
					throw new QGenericException("Source string cannot be null or empty",
					  ExceptionFormatter.ArgumentName("s"),
					  (int)exceptionCode.ERROR_GENERIC_ARAGUMENT_WRONG);

				return fields;
			}

			// Empty pieces from adjacent or trailing field delimiters are dropped.
			string[] items = s.Split(
			  new string[] { fieldDelimiter },
			  StringSplitOptions.RemoveEmptyEntries);

			if (items.Length == 0)
				return fields;

			// for each lines
			foreach (string textField in items)
			{
				int nameValueDelimPos = textField.IndexOf(nameValueDelimiter);

				// No delimiter means a name-only field with no value: "a:1|b|c: x" with the
				// defaults gives a = "1", b without a value, and c = " x".
				if (nameValueDelimPos == -1)
				{
					fields.Add(textField);
				}
				else
				{
					string name = textField.Substring(0, nameValueDelimPos);
					string value = textField.Substring(nameValueDelimPos + nameValueDelimiter.Length);

					// Only leading blanks of the value are trimmed; the name is kept as written.
					if (trimSpaces)
						value = value.TrimStart(' ');

					// A repeated name throws from the base Add, and a name containing ':' throws
					// from TextField.
					fields.Add(name, value);
				}
			}

			return fields;
		}

		public static TextFieldCollection ImportFromString(string s,
						bool allowEmptySource, bool trimSpaces)
		{
			// A colon between name and value and a single 'ÿ' character between fields.
			return ImportFromString(s, ":", Convert.ToString('ÿ'), allowEmptySource, trimSpaces);
		}

		public static TextFieldCollection ImportFromString(string s)
		{
			return ImportFromString(s, ":", "|", false, false);
		}

		// -- 

		public TextField Add(string name, string value)
		{
			TextField item = new TextField(name, value);
			base.Add(item);
			return item;
		}

		public TextField Add(string name)
		{
			TextField item = new TextField(name);
			base.Add(item);
			return item;
		}

		// --

		public string ExportToString(string nameValueDelimiter,  string fieldDelimiter)
		{
			if (string.IsNullOrEmpty(fieldDelimiter))
				throw new QGenericException("Field delimiter cannot be null or empty",
				  ExceptionFormatter.ArgumentName("fieldDelimiter"),
				  (int)exceptionCode.ERROR_GENERIC_ARAGUMENT_NULL);

			if (string.IsNullOrEmpty(nameValueDelimiter))
				throw new QGenericException("Name-value delimiter cannot be null or empty",
				  ExceptionFormatter.ArgumentName("nameValueDelimiter"),
				  (int)exceptionCode.ERROR_GENERIC_ARAGUMENT_NULL);

			StringBuilder sb = new StringBuilder();

			foreach (TextField field in this)
			{
				// A field without a value is written with no name-value delimiter, so it reads
				// back as valueless, while an empty value gives "a:" and reads back as empty.
				// Every field, the last one included, ends with the field delimiter.
				if (field.HasValue)
					sb.AppendFormat(
						"{0}{1}{2}{3}",
						field.Name, nameValueDelimiter, field.Value, fieldDelimiter);
				else
					sb.AppendFormat("{0}{1}", field.Name, fieldDelimiter);
			}
			return sb.ToString();
		}

		public string ExportToString()
		{ return ExportToString(":", "|");
		}

		// --

		public TextFieldCollection GetNonNull(bool getCopy)
		{
			TextFieldCollection fields = new TextFieldCollection();
			// Typed as the base collection so Add takes the TextField itself, either a Clone or
			// the same instance shared with this collection.
			UniqueNamedCollection<TextField> items = fields;

			foreach (TextField field in this)
			{
				if (field.HasValue)
					if (getCopy)
						items.Add(field.Clone() as TextField);
					else
						items.Add(field);
			}

			return fields;
		}

		public override string ToString()
		{ return string.Format("Count = {0}", Count); }
	}

	// --------------------------------------------------------------------------
}
