using beltavia.MsCrm.Core;
using beltavia.garmebex.AC;

namespace beltavia.MsCrm.Sdk {

	#region  AC processing options
	
	/// <summary>
	/// This class represents additional settings (processing options) for address validation engine.
	/// </summary>
	/// <seealso cref="PluginSdk.CheckAddress(Microsoft.Crm.Sdk.DynamicEntity,AcProcessingOptions)"/>
	public class AcProcessingOptions
	{
		#region  Internal class properties

		/// <summary>
		/// Represents 'default' processing flags. 
		/// </summary>
		public const EQACFlags DefaultProcessingFlags = (EQACFlags.ALLOW_ABROAD | EQACFlags.SPLIT_COUNTRY_ZIP_CITY | EQACFlags.SPLIT_STREET_HOUSENO | EQACFlags.COUNTRY_FORMAT_G_NAME);

		/// <summary>
		/// Tolerance and flags are stored apart; QatSdk applies the flags only when they are
		/// non-zero.
		/// </summary>
		private EQACFlags _eAcFlags;
		private EQACToleranceLevel _eToleranceLevel;


		#endregion

		#region  Constructors and destructors

		/// <summary>
		/// Initializes a new instance of the <see cref="AcProcessingOptions"/> class.
		/// </summary>
		/// <param name="tolerance">Engine tolerance level.</param>
		/// <param name="flags">Processing flags - combination of <see cref="EQACFlags"/> value(s).</param>
		public AcProcessingOptions(EQACToleranceLevel tolerance, EQACFlags flags)
		{
			// A flags value of 0 is allowed and means the address keeps its own flags during
			// checking.
			_eAcFlags = flags;
			_eToleranceLevel = tolerance;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AcProcessingOptions"/> class.
		/// </summary>
		/// <param name="tolerance">Engine tolerance level.</param>
		public AcProcessingOptions(EQACToleranceLevel tolerance)
			: this(tolerance, DefaultProcessingFlags)
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="AcProcessingOptions"/> class.
		/// This parameterless constructor initializes engine with tolerance level set to STANDARD.
		/// </summary>
		/// <seealso cref="AcProcessingOptions(EQACToleranceLevel,EQACFlags)"/>
		public AcProcessingOptions()
			: this(EQACToleranceLevel.STANDARD)
		{ }

		#endregion

		#region  Properties

		/// <summary>
		/// Gets or sets the processing flags (combination of value(s) of <see cref="EQACFlags"/> enumeration).
		/// </summary>
		public EQACFlags ProcessingFlags
		{
			get { return _eAcFlags; }
			set { _eAcFlags = value; }
		}

		/// <summary>
		/// Gets or sets tolerance level used by AddressChecker engine.
		/// </summary>
		public EQACToleranceLevel ToleranceLevel
		{
			get { return _eToleranceLevel; }
			set { _eToleranceLevel = value; }
		}

		#endregion
	}
	
	#endregion
}
