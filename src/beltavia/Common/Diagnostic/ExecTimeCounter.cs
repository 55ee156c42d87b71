/*
 * Times one delegate call with a PerfCounter and returns the elapsed time as seconds or as a
 * TimeSpan.
 */
namespace beltavia.Common.Diagnostic
{
	using System;
	using System.Diagnostics.CodeAnalysis;

	// --------------------------------------------------------------------------

	/// <summary>
	/// Helper class for calculatuing the execution time of code
	/// </summary>
	public class ExecTimeCounter
	{
		public static float AsSeconds(CodeToExec codeBlock)
		{
			PerfCounter pc = new PerfCounter();

			pc.Start();

			codeBlock.Invoke();

			return pc.Finish();
		}

		public static TimeSpan AsTimeSpan(CodeToExec codeBlock)
		{
			double seconds = AsSeconds(codeBlock);

			// Seconds become ticks at 10,000,000 per second, with the fraction truncated: 1.5 s
			// gives 15,000,000 ticks.
			return new TimeSpan((long)(seconds * TimeSpan.TicksPerSecond));
		}
	}


	// --------------------------------------------------------------------------
}
