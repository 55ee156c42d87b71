namespace beltavia.MsCrm.QLibInterop
{
	using System;
	using beltavia.garmebex.TS;
	using beltavia.MsCrm.Core;

	/// <summary>
	/// Represents the result of the batch search operation provided by the TsModule module.
	/// This type can not be inherited.
	/// </summary>
	public sealed class TsBatchProcessingResult: ProcessingResultT<QTSRECORD, TsSimilarObject>
	{
		private readonly QTSRECORD _oFoundRecord;
		private readonly EBSResultFlags _eResultFlags;
		private readonly EQTSStatus _eStatus;

		/// <summary>
		/// All public constructors go through here. Similarities are null, not empty, whenever no
		/// similarity list was requested.
		/// </summary>
		private TsBatchProcessingResult(Int32 error, Exception exception, 
										TsSimilarObject[] similarities,
										QTSRECORD foundRecord,
										EBSResultFlags resultFlags,
										EQTSStatus status)
										: base(error, exception, similarities)
		{
			_oFoundRecord = foundRecord;
			_eResultFlags = resultFlags;
			_eStatus = status;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TsBatchProcessingResult"/> class.
		/// </summary>
		public TsBatchProcessingResult():this(0, null, null, new QTSRECORD(), EBSResultFlags.NONE, EQTSStatus.NOTFOUND)
		{}

		/// <summary>
		/// Initializes a new instance of the <see cref="TsBatchProcessingResult"/> class.
		/// </summary>
		/// <param name="similarities">Reference to a record similarity array.</param>
		/// <param name="foundRecord">Reference to a found record structure.</param>
		/// <param name="resultFlags">Batch search process result flags.</param>
		/// <param name="status">Process status.</param>
		public TsBatchProcessingResult(TsSimilarObject[] similarities, QTSRECORD foundRecord, EBSResultFlags resultFlags, EQTSStatus status):
			this(0, null, similarities, foundRecord, resultFlags, status)
		{}

		/// <summary>
		/// Initializes a new instance of the <see cref="TsBatchProcessingResult"/> class.
		/// </summary>
		/// <param name="foundRecord">Reference to a found record structure.</param>
		/// <param name="resultFlags">Batch search process result flags.</param>
		/// <param name="status">Process status.</param>
		public TsBatchProcessingResult(QTSRECORD foundRecord, EBSResultFlags resultFlags, EQTSStatus status):
			this(null, foundRecord, resultFlags, status)
		{}

		/// <summary>
		/// Initializes a new instance of the <see cref="TsBatchProcessingResult"/> class.
		/// </summary>
		/// <param name="error">Reference to an error code to assign.</param>
		/// <param name="exception">Reference to an exception to assign.</param>
		public TsBatchProcessingResult(Int32 error, Exception exception):
			this(error, exception, null, new QTSRECORD(), EBSResultFlags.NONE, EQTSStatus.NOTFOUND)
		{}
 
		/// <summary>
		/// Gets reference to a QTSRECORD structure that represents found record.
		/// This property is READ-ONLY.
		/// </summary>
		public QTSRECORD FoundRecord
		{
			get{return _oFoundRecord;}
		}
		
		/// <summary>
		/// Gets process result flags.
		/// This property is READ-ONLY.
		/// </summary>
		public EBSResultFlags ResultFlags
		{
			get{return _eResultFlags;}
		}
		
		/// <summary>
		/// Gets process status.
		/// This property is READ-ONLY.
		/// </summary>
		public EQTSStatus Status
		{
			get{return _eStatus;}
		}
 	}
}
