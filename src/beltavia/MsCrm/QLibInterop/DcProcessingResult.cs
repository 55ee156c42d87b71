namespace beltavia.MsCrm.QLibInterop
{
	using System;
	using beltavia.MsCrm.Core;
	using beltavia.garmebex.PH;

	/// <summary>
	/// Represents a processing result of DataConstruct.
	/// This type can not be inherited.
	/// </summary>
	public sealed class DcProcessingResult: ProcessingResultT<QPHDBADDRESS, DcSimilarObject>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DcProcessingResult"/> class.
		/// </summary>
		/// <param name="error">Error code.</param>
		/// <param name="exception">Reference to an exception.</param>
		public DcProcessingResult(Int32 error, Exception exception):
			base(error, exception, new DcSimilarObject[]{})
		{}

		/// <summary>
		/// Initializes a new instance of the <see cref="DcProcessingResult"/> class.
		/// </summary>
		/// <param name="similarities">Reference to a DcSimilarObject array.</param>
		public DcProcessingResult(DcSimilarObject[] similarities):
			base(0, null, similarities)
		{}

		/// <summary>
		/// Initializes a new instance of the <see cref="DcProcessingResult"/> class.
		/// </summary>
		public DcProcessingResult():this(0, null)
		{}

		/// <summary>
		/// Returns splitted records.
		/// </summary>
		/// <param name="dc">Reference to the q.DataConstruct from witch this result object was obtained.</param>
		/// <param name="fields">Reference to values of the split record.</param>
		/// <param name="similarities">Reference to similarity values for the split record.</param>
		/// <param name="addrNo">Fields address number.</param>
		public void Split(DcModule dc, out NamedArray[] fields, out Int32[] similarities, Int32 addrNo)
		{
			// Pairs are split by the base type, so fields and similarities come back with the same
			// length and order; fields[i] belongs with similarities[i].
			QPHDBADDRESS[] records;
			SplitSimilarityPairs(out records, out similarities);
			fields = new NamedArray[records.Length];
			// Every record is split with the same address number, so all the rows land in the same
			// Addr1/Addr2 (or unprefixed) field set.
			for (Int32 i = 0; i < records.Length; ++i) 
				fields[i] = dc.SplitRecord(records[i], addrNo);
		}
	}
}
