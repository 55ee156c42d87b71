/*
 * Plain holder of text layout settings in public fields. The chained constructors default to no
 * indent, a width of 80, the system line break, spaces as white space and existing line breaks not
 * kept.
 */
namespace beltavia.Common.Text
{
	using System;
	using System.Diagnostics.CodeAnalysis;

	// --------------------------------------------------------------------------

	/// <summary>
	/// Class for storing formating and wrapping options
	/// </summary>
	public sealed class FormatingOptions
	{
		public bool KeepExistingLineBreaks;
		public string NewLineMarker;
		public int TextIdent;
		public int TextWidth;
		public char WhiteSpace;

		public FormatingOptions() 
			: this(0)
		{
		}

		public FormatingOptions(int v_iIdent) 
			: this(v_iIdent, 80, Environment.NewLine)
		{
		}

		public FormatingOptions(int v_iIdent, int v_iTextWidth, string v_sNewLineMarker)
		{
			TextIdent = v_iIdent;
			TextWidth = v_iTextWidth;
			NewLineMarker = v_sNewLineMarker;

			KeepExistingLineBreaks = false;

			WhiteSpace = ' ';
		}
	}


	// --------------------------------------------------------------------------
}
