/*
 * Collects the numeric codes of the generic exceptions in the nested ErrorTypes class and gives
 * two aliases for the invalid-argument code.
 */
namespace beltavia.Common
{
	// --------------------------------------------------------------------------

	/// <summary>
	/// Error codes of the generic exceptions; 256 is the generic error code
	/// </summary>
	public partial class QGenericException
	{
		public static class ErrorTypes
		{
			public const int InternalCodingError = 256;
			public const int InvalidArgument = 257;
			public const int InvalidDataFormat = 258;
			public const int InvalidOperation = 259;
			public const int ObjectAlreadyInitialized = 260;
			public const int ObjectNotInitialized = 261;
			public const int OperationTimeout = 262;
			/// <summary>
			/// 513 is also the code that QCrmConfigurationException passes to its base.
			/// </summary>
			public const int FileNotFound = 513;
		}
	}

	public enum exceptionCode
	{
		/// <summary>
		/// Both members share the value 257, so ToString of that value cannot tell which name was
		/// meant.
		/// </summary>
		ERROR_GENERIC_ARAGUMENT_NULL = QGenericException.ErrorTypes.InvalidArgument,
		ERROR_GENERIC_ARAGUMENT_WRONG = QGenericException.ErrorTypes.InvalidArgument
	}

	public static class QErrorCode
	{
		public const int ERR_INVALIDARG = QGenericException.ErrorTypes.InvalidArgument;
	}
}
