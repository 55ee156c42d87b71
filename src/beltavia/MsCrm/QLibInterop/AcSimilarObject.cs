namespace beltavia.MsCrm.QLibInterop
{
	using System;
	using beltavia.garmebex.AC;

	/// <summary>
	/// Represents a similar object (result) of AddressCorrection module.
	/// This type can not be inherited.
	/// </summary>
	public sealed class AcSimilarObject: SimilarObject<QACADDRESS>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AcSimilarObject"/> class.
		/// </summary>
		public AcSimilarObject():base()
		{}

		/// <summary>
		/// Initializes a new instance of the <see cref="AcSimilarObject"/> class
		/// and assigns its record and similarity values.
		/// </summary>
		/// <param name="record">Record that will be assigned to the instance.</param>
		/// <param name="similarity">Similarity value that will be assigned to the instance.</param>
		public AcSimilarObject(QACADDRESS record, Int32 similarity):base(record, similarity)
		{}

		/// <summary>
		/// Gets a concatenation of the CountryId and the RegionId.
		/// This property is READ-ONLY.
		/// </summary>
		public String ProvinceCode
		{
			// For example, country 276 and region 5 give "276-05", with the region padded to two
			// digits.
			get{return String.Format("{0}-{1}", Record.CountryID_getAsInt, Record.RegionID.ToString("D2"));}
		}

		/// <summary>
		/// Gets a name of a region that the record is from.
		/// This property is READ-ONLY.
		/// </summary>
		public String ProvinceName
		{
			// This is the region's name, as opposed to the code in ProvinceCode.
			get{return Record.Region;}
		}
	}
}
