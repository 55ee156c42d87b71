namespace beltavia.Common.Diagnostic
{
	/// <summary>
	/// A block of code whose execution time is measured
	/// </summary>
	public delegate void CodeToExec();
}
