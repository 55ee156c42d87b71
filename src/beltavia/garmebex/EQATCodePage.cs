namespace beltavia.garmebex
{
  /// <summary>
  /// Code page of the strings passed to the engines (Windows code page numbers)
  /// </summary>
  public enum EQATCodePage
  {
    /// The system's ANSI code page
    CPSYSTEM = 0,
    UTF16LE = 1200
  }
}
