using beltavia.MsCrm.Core;
using beltavia.garmebex.AC;

namespace beltavia.MsCrm.Sdk {

	#region  Web API options for processing XML data of address validation engine.

	/// <summary>
	/// Use this class to specify AddressChecker processing options when validating XML address data.
	/// </summary>
	public class AcWebApiProcessingOptionsXml : AcWebApiProcessingOptions
	{
		#region  Private class members

		/// <summary>
		/// None of these fields is set in the constructor, so AddressNumber starts at 0 until
		/// assigned and the strings start as null.
		/// </summary>
		private uint _uiAddressFlags;
		private int _iAddressNumber;
		private string _sAddressType;
		private string _sAddressXml;
 
		#endregion

		#region  Properties

		/// <summary>
		/// Gets or sets the address XML.
		/// </summary>
		/// <remarks>Actual XML data depends on <see cref="AcProcessingOptions.ToleranceLevel"/> option. In any case XML's root element must be <c>ADDRESS</c>.
		/// <para>For example, the Web API supports <c>PROPERTY</c> element, while the Web API for Microsoft Dynamics CRM 5.0 uses 'more traditional' AVC elements like <c>Addr1State</c>. </para></remarks>
		public string AddressXml
		{
			get { return _sAddressXml; }
			set { _sAddressXml = value; }
		}

		/// <summary>
		/// Gets or sets address number.
		/// </summary>
		/// <remarks>Actual value of address number may depend on destination database: for example, Microsoft Dynamics CRM 5.0 requires it to always be 1.</remarks>
		public int AddressNumber
		{
			get { return _iAddressNumber; }
			// Assigning 0 stores -1, so a read-back never returns 0 after assignment. Example: set
			// 0 reads -1; set 3 reads 3.
			set { _iAddressNumber = (value == 0) ? -1 : value; }
		}

		/// <summary>
		/// Gets or sets a combination of AVS Flags.
		/// </summary>
		public uint AddressFlags
		{
			get { return _uiAddressFlags; }
			set { _uiAddressFlags = value; }
		}

		/// <summary>
		/// Gets or sets address type.
		/// </summary>
		public string AddressType
		{
			get { return _sAddressType; }
			set { _sAddressType = value; }
		}

		#endregion

		#region  Constructors and destructors

		/// <summary>
		/// Initializes a new instance of the <see cref="AcWebApiProcessingOptionsXml"/> class.
		/// </summary>
		/// <seealso cref="AcWebApiProcessingOptions()"/>
		public AcWebApiProcessingOptionsXml()
		{ }

		#endregion
	}

	#endregion

	#region  Web API options for processing address structure of address validation engine.

	/// <summary>
	/// Use this class to specify AddressChecker processing options when validating correct address.
	/// </summary>
	public class AcWebApiProcessingOptionsAddr : AcWebApiProcessingOptions
	{
		#region  Private class members

		/// <summary>
		/// Left unset by the constructor; callers must assign it before use.
		/// </summary>
		private QACADDRESS _oAddress;

		#endregion

		#region  Properties
		
		
		/// <summary>
		/// Gets or sets unmanaged engine <see cref="QACADDRESS">structure</see> containing particular address.
		/// </summary>
		public QACADDRESS Address
		{
			get { return _oAddress; }
			set { _oAddress = value; }
		}

		#endregion

		#region  Constructors and destructors

		/// <summary>
		/// Initializes a new instance of the <see cref="AcWebApiProcessingOptionsAddr"/> class.
		/// </summary>
		/// <seealso cref="AcWebApiProcessingOptions()"/>
		public AcWebApiProcessingOptionsAddr()
		{ }

		#endregion
	}
	
	#endregion
}
