namespace beltavia.MsCrm.SqlInterop
{
	using System;
	using beltavia.Common;
	using beltavia.MsCrm.Core;

	/// <summary>
	/// Provides static access to modifier identifiers.
	/// </summary>
	public static class ModifierIds
	{
		/// <summary>
		/// Gets modifier id for bacth process. 
		/// This propery is READ-ONLY.
		/// </summary>
		public static Guid Batch { get { return new Guid("{BAC00000-0000-0000-0000-000000000000}"); } }
	}
}
