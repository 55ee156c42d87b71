/*
 * Combines any number of int flag masks with OR, then clears, sets or tests them against a source
 * value; Test is built on Set.
 */
namespace beltavia.Common
{
	using System.Diagnostics.CodeAnalysis;

	// --------------------------------------------------------------------------

	/// <summary>
	/// Helper class for comfortable work with bits
	/// </summary>
	public static class BitFlags
	{
		public static int Reset(int src, params int[] bitsToReset)
		{
			int bitsToResetSum = 0;

			foreach (int bit in bitsToReset)
				bitsToResetSum |= bit;

			return (src & ~bitsToResetSum);
		}

		public static int Set(int src, params int[] bitsToSet)
		{
			int bitsToSetSum = 0;

			foreach (int bitToSet in bitsToSet)
				bitsToSetSum |= bitToSet;

			return (src | bitsToSetSum);
		}

		/// <summary>
		/// True only when every given bit is already in src: src 0110 with mask 0010 gives 0110,
		/// which is equal, so true; mask 1001 gives 1111, so false. No masks at all gives true.
		/// </summary>
		public static bool Test(int src, params int[] bitsToTest)
		{ return (src == Set(src, bitsToTest)); }
	}


	// --------------------------------------------------------------------------
}
