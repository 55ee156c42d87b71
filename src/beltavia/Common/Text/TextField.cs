/*
 * A named string field that tells an unset value (null) apart from an empty one; names follow the
 * base rules and may not contain ':'.
 */
namespace beltavia.Common.Text
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Xml.Schema;
	using System.Xml.Serialization;
	using beltavia.Common.Collections;

	// --------------------------------------------------------------------------

	/// <summary>
	/// Simple text string wrapper
	/// </summary>
	[Serializable]
	public class TextField : NamedCollectionItemBase
	{
		private string _sValue;

		public TextField(string name, string value)
			: base(name, false)
		{
			// The base constructor runs first, so a null or empty name throws there before this
			// check.
			if (name.IndexOf(':') >= 0)
				throw new QGenericException("Illegal symbol in the text field name ':'", QGenericException.ErrorTypes.InvalidDataFormat);

			_sValue = value ?? string.Empty;
		}

		public TextField(string name)
			: base(name, false)
		{
			if (name.IndexOf(':') >= 0)
				throw new QGenericException("Illegal symbol in the text field name ':'", QGenericException.ErrorTypes.InvalidDataFormat);

			_sValue = null;
		}

		public bool HasEmptyValue
		{
			get { return string.IsNullOrEmpty(_sValue); }
		}

		public bool HasValue
		{
			get { return _sValue != null; }
		}

		public string Value
		{
			get { return _sValue; }
			// Setting null stores an empty string, so only the name-only constructor or
			// Clear(true) leave the field without a value.
			set { _sValue = value ?? string.Empty; }
		}

		// --

		public static implicit operator string(TextField obj)
		{
			// Returns null for a field with no value.
			return obj.Value;
		}

		// -- 

		public void Clear(bool setToNull)
		{ _sValue = setToNull ? null : string.Empty; }

		public override string ToString()
		{ return string.Format("[{0}]", Name); }
	}


	// --------------------------------------------------------------------------
}
