using beltavia.garmebex.PH;

namespace beltavia.MsCrm.Sdk {

	#region  DC processing options
	
	/// <summary>
	/// This class represents additional settings (processing options) for duplicate checker engine.
	/// </summary>
	/// <seealso cref="PluginSdk.SearchDuplicates(Microsoft.Crm.Sdk.DynamicEntity,DcProcessingOptions)"/>
	public sealed class DcProcessingOptions
	{
		#region  Private members

		/// <summary>
		/// Stored and applied by QatSdk only when non-zero; the constructor starts it at
		/// FULLNAME_IN_LASTNAME.
		/// </summary>
		private EQPHDBAddressFlags _eFlags;
		private bool _bSearchInDeactivated;
		private bool _bSearchInOtherTypes;
		private bool _bUseAdvancedSearch;
		private bool _bUseCrmSecurityPolicy;

		#endregion

		#region  Constructors and destructors

		/// <summary>
		/// Initializes a new instance of the <see cref="DcProcessingOptions"/> class.
		/// </summary>
		/// <param name="searchInDeactivated">Defines whether DC engine matches addresses from deactivated objects.</param>
		/// <param name="searchInOtherTypes">Defines whether DC engine searches address within all <see cref="CacheObjectsSetOrganization.ManagedEntityTypes">object types</see> or it
		///  must only match addresses of the same type as processed address.</param>
		/// <param name="useAdvancedSearch">Defines whether DC engine uses 'interactive' or 'local' (i.e. rule-based) search.</param>
		public DcProcessingOptions(bool searchInDeactivated, bool searchInOtherTypes, bool useAdvancedSearch)
		{
			// Security filtering starts enabled, so results are trimmed to records the current
			// user can read unless turned off.
			_eFlags = EQPHDBAddressFlags.FULLNAME_IN_LASTNAME;
			_bSearchInDeactivated = searchInDeactivated;
			_bSearchInOtherTypes = searchInOtherTypes;
			_bUseAdvancedSearch = useAdvancedSearch;
			_bUseCrmSecurityPolicy = true;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DcProcessingOptions"/> class.
		/// This parameterless constructor uses default values.
		/// </summary>
		/// <seealso cref="PluginSdk.SearchDuplicates(Microsoft.Crm.Sdk.DynamicEntity,DcProcessingOptions)"/>
		public DcProcessingOptions()
			: this(false, true, true)
		{ }

		#endregion

		#region  Properties

		/// <summary>
		/// Gets or sets the processing flags.
		/// </summary>
		public EQPHDBAddressFlags ProcessingFlags
		{
			get { return _eFlags; }
			set { _eFlags = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether DC engine matches addresses from deactivated objects.
		/// </summary>
		public bool SearchInDeactivatedObjects
		{
			get { return _bSearchInDeactivated; }
			set { _bSearchInDeactivated = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether DC engine searches address within all <see cref="CacheObjectsSetOrganization.ManagedEntityTypes">object types</see> or it
		///  must only match addresses of the same type as processed address.
		/// </summary>
		public bool SearchInOtherEntityTypes
		{
			// When true, QatSdk replaces the address type with -1 before searching.
			get { return _bSearchInOtherTypes; }
			set { _bSearchInOtherTypes = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether DC engine uses 'interactive' or 'local' (i.e. rule-based) search.
		/// </summary>
		public bool UseAdvancedSearch
		{
			get { return _bUseAdvancedSearch; }
			set { _bUseAdvancedSearch = value; }
		}


		/// <summary>
		/// Gets or sets a value indicating whether this SDK instance will use <see cref="Microsoft.Crm.Sdk.DynamicEntity">Dynamic Entities</see> obtained from local cache
		/// using effective read access policy for the current user to Microsoft Dynamics CRM.
		/// </summary>
		public bool UseCrmSecurityPolicy
		{
			get { return _bUseCrmSecurityPolicy; }
			set { _bUseCrmSecurityPolicy = value; }
		}

		#endregion
	}
	
	#endregion
}
