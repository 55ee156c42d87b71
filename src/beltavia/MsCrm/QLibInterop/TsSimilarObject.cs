namespace beltavia.MsCrm.QLibInterop
{
	using System;
	using beltavia.garmebex.TS;

	/// <summary>
	/// Represents similar object (result) of q.TelephoneSearch module.
	/// This type can not be inherited.
	/// </summary>
	public sealed class TsSimilarObject: SimilarObject<QTSRECORD>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="TsSimilarObject"/> class.
		/// </summary>
		public TsSimilarObject():base()
		{}

		/// <summary>
		/// Initializes a new instance of the <see cref="TsSimilarObject"/> class
		/// and assigns its record and similarity values.
		/// </summary>
		/// <param name="record">Record that will be assigned to the instance.</param>
		/// <param name="similarity">Similarity value that will be assigned to the instance.</param>
		public TsSimilarObject(QTSRECORD record, Int32 similarity):base(record, similarity)
		{}
	}
}
