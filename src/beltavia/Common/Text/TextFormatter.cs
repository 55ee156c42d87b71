/*
 * Hard-wraps a string into lines of exactly TextWidth minus TextIdent source characters, each
 * prefixed by an indent and ended by the newline marker. Existing markers in the source are either
 * deleted or turned into padding that pushes the following text to the start of the next line.
 */
using System;
using System.Text;

namespace beltavia.Common.Text
{
  public static class TextFormatter
  {
    public static string FormatTextBlock(FormatingOptions v_oOptions, string v_sSource)
    {
      if (String.IsNullOrEmpty(v_sSource))
        return String.Empty;

      FormatingOptions oOptions = v_oOptions ?? new FormatingOptions();

      string sTextIdent = new string(oOptions.WhiteSpace, oOptions.TextIdent);
      // Source characters per output line: TextWidth 20 with TextIdent 4 gives 16, and a result of
      // zero or less is rejected just below.
      int lineLength = oOptions.TextWidth - oOptions.TextIdent;

      if (lineLength <= 0)
        throw new ArgumentException("Invalid formating options: TextWidth must be greater than TextIdent", "v_oOptions");
      string sourceUntrimmed;
      // With KeepExistingLineBreaks off, markers are simply deleted, so the text on either side of
      // each one runs together with no separator.
      if (!oOptions.KeepExistingLineBreaks)
        sourceUntrimmed = v_sSource.Replace(oOptions.NewLineMarker, String.Empty);
      else
      {
        sourceUntrimmed = v_sSource;
        int pos = 0;
        // insert whitespace into existing line breaks
        while ((pos = sourceUntrimmed.IndexOf(oOptions.NewLineMarker, pos)) != -1)
        {
          // Pads the text before the marker out to the end of its output line. With lineLength 10
          // and a marker at index 13, posOnLine is 3, so the marker becomes 7 whitespace
          // characters and the next text starts at index 20. A marker at the very start of a line
          // becomes a whole blank line.
          int linesDisplayed = pos / lineLength;
          int posOnLine = pos - linesDisplayed * lineLength;
          sourceUntrimmed = sourceUntrimmed.Remove(pos, oOptions.NewLineMarker.Length);
          sourceUntrimmed = sourceUntrimmed.Insert(pos, new string(oOptions.WhiteSpace, lineLength - posOnLine));
        }
      }

      int linesCount = sourceUntrimmed.Length / lineLength;
      int lastLineLength = sourceUntrimmed.Length % lineLength;

      StringBuilder result = new StringBuilder(sourceUntrimmed.Length + linesCount * oOptions.NewLineMarker.Length);
      for (int line = 0; line < linesCount; ++line)
      {
        result.Append(sTextIdent);
        result.Append(sourceUntrimmed.Substring(line * lineLength, lineLength));
        result.Append(oOptions.NewLineMarker);
      }

      // The remainder is always written as a final line. A 25-character source with lineLength 10
      // gives two full lines and one of 5 characters, while a 20-character source ends with a line
      // holding only the indent.
      result.Append(sTextIdent);
      result.Append(sourceUntrimmed.Substring(linesCount * lineLength, lastLineLength));
      result.Append(oOptions.NewLineMarker);

      return result.ToString();
    }
  }
}
