using System;

namespace beltavia.garmebex
{

namespace PH 
{  
  /// EQPHDBAddressFlags
  [Flags]
  public enum EQPHDBAddressFlags
  {
    /// <summary>
    /// Address options. The named members are single bits, so they can be combined.
    /// </summary>
    NONE = 0,
    // All characters of firstname and lastname are mapped into the name field (meaning that
    // both the lastname and the firstname fields are empty). This is being used when re-
    // indexing a database, that way ensuring the original input data is being applied.
    FULLNAME_IN_LASTNAME = 512,
    // Indicates, that, this address performes a lastname firstname inversion ( useful in
    // e.g. chinese environments)
    LASTNAME_FIRSTNAME_INVERSION = 1024,
    /// Only used for searching indexed data
    UPDATE_STATE_FLAG = 268435456,
    // Instructs the QPH service that two searches will be
    // performed: one with the "lastname" the other with the name "firstname" fields. This 
    // enlarges the result sets. Example: "rui silva", one search with lastname "rui", the other 
    // with lastname "silva".
    PERFORM_TWO_SEARCHES_FOR_NAME = 4096
  }

  /// <summary>
  /// Which batch phase is active. NO_BATCH (0) means single-record work.
  /// </summary>
  public enum EQPHDBBatchStatus
  {
    NO_BATCH = 0,
    INSERT = 1,
    INDEXING = 2,
    SEARCH = 3
  }

  /// EQPHDBDuplicateStatus
  public enum EQPHDBDuplicateStatus
  {
    NOT_DUPLICATES = 0,
    UNSURE = 1,
    SURE = 2
  }

  /// EQPHDBSexCode
  public enum EQPHDBSexCode
  {
    UNKNOWN = 0,
    MALE = 1,
    FEMALE = 2
  }

  /// EQPHDBSearchFalgs
  [Flags]
  public enum EQPHDBSearchFalgs
  {
    NONE = 0,
    // Instructs the QPH service to avoid presenting the input record as a match
    EXCLUDE_INPUT_ADDRESS = 1,
    // Since Version 1.3.0 
    // Enables a "cross account" technology. When set, all the addresser fields (Salutation, 
    // Firstname_Lastname,  Title,  Firm, PostnetCode and Address) are compared against 
    // the addressees fields. This will enable finding duplicates of the type:
    // House holds
    // Mr. Smith, John, Supermarket...
    // Mrs. Jane, Smith John Smith, New Address...
    ENABLE_CROSSTYPE_CHECK = 2
  }

  /// EQPHDBToleranceLevel
  public enum EQPHDBToleranceLevel
  {
    /// <summary>
    /// Unlike the QAC tolerance, there is no CUSTOM value and HIGH (3) is the top level.
    /// </summary>
    IDENT = 0,
    LOW = 1,
    STANDARD = 2,
    HIGH = 3
  }

  /// EQPHDBIndexing
  public enum EQPHDBIndexing
  {
    INSERT = 1,
    DELETE = 2,
    UPDATE = 3,
    BATCH_INSERT = 4,
    PARTIAL_UPDATE = 5
  }

  /// EQPHDBResultFalgs
  [Flags]
  public enum EQPHDBResultFalgs
  {
    NONE = 0,
    // Indicates that the number of addresses with similarity above the configured similarity
    // threshold is higher than specified on the search parameters, meaning that one or more 
    // results were left out.
    FOUND_ADDRESS_LIMIT_EXCEEDED = 1
  }

  /// EQPHDBAddressState
  public enum EQPHDBAddressState
  {
    ACTIVE = 0,
    /// <summary>
    /// The value 4 is skipped on purpose so that it matches the stored state; keep the numbers if
    /// new states are added.
    /// </summary>
    DEACTIVATED = 4
  }

  /// EQPHDBBatchIndexingType
  public enum EQPHDBBatchIndexingType
  {
    INITIAL_INDEXING = 0,
    BATCH_INDEXING = 1
  }
};
namespace TS
{
  /// EQTSInteractiveSearchFlags
  [Flags]
  public enum EQTSInteractiveSearchFlags : uint
  {
    DEFAULT = 0,
    /// <summary>
    /// The three FORMAT values form a 2-bit field (mask 3072): 3_DIGITS = SIMPLE | 2_DIGITS. Read
    /// it by masking, because HasFlag(SIMPLE) is also true for 3_DIGITS.
    /// </summary>
    FORMAT_TELNUMBER_SIMPLE = 1024,
    FORMAT_TELNUMBER_2_DIGITS = 2048,
    FORMAT_TELNUMBER_3_DIGITS = 3072,
    ADD_COUNTRY_CODE_TO_TELNUMBER = 8192
  }

  /// EQTSPhoneType
  [Flags]
  public enum EQTSPhoneType
  {
    /// <summary>
    /// A bit set, so a number can be, for example, STATION | TELEFAX = 5.
    /// </summary>
    UNKNOWN = 0,
    STATION = 1,
    MOBILE = 2,
    TELEFAX = 4
  }

  /// EQTSStatus
  public enum EQTSStatus
  {
    ERROR = -2,
    NOTFOUND = 0,
    RECORD_FOUND = 1,
    /// <summary>
    /// Here the value is 4, not the 3 used by EQACStatus.MULTIPLERESULTS, so status values cannot
    /// be mapped across by number.
    /// </summary>
    MULTIPLERESULTS= 4
  }

  /// EQTSToleranceLevel
  public enum EQTSToleranceLevel
  {
    IDENT = 0,
    LOW = 1,
    STANDARD = 2,
    HIGH = 3
  }

  /// EQTSFlags
  [Flags]
  public enum EQTSFlags : uint
  {
    RETURN_OF_NAME_IS_ALLOWED = 1,
    RETURN_OF_ADDRESS_IS_ALLOWED = 2,
    RETURN_OF_TELEPHONE_IS_ALLOWED = 4
  }

  /// EQTSBatchSearchFlags
  [Flags]
  public enum EQTSBatchSearchFlags : uint
  {
    /// <summary>
    /// The SEARCH_RULE bits 1 to 0x10 can be combined to run several rules. The upper bits use the
    /// same values as EQTSInteractiveSearchFlags.
    /// </summary>
    SEARCH_RULE_FULL_MATCH = 1,
    SEARCH_RULE_NAME_CITY_ZIP = 2,
    SEARCH_RULE_NAME_CITY = 4,
    SEARCH_RULE_ZIP_STREET_HOUSE = 8,
    SEARCH_RULE_INVERSE_FULL_MATCH = 0x00000010,
    INCLUDE_FIRSTNAME_IN_SEARCH = 256,
    USE_TOLERANCE_LEVEL = 512,
    /// <summary>
    /// The same 2-bit format field as in the interactive flags: 3072 = 1024 | 2048.
    /// </summary>
    FORMAT_TELNUMBER_SIMPLE = 1024,
    FORMAT_TELNUMBER_2_DIGITS = 2048,
    FORMAT_TELNUMBER_3_DIGITS = 3072,
    ADD_COUNTRY_CODE_TO_TELNUMBER = 8192
  }

  /// EISResultFlags
  [Flags]
  public enum EISResultFlags
  {
    /// <summary>
    /// A limit hit and an invalid query are separate bits, so both can be reported together.
    /// </summary>
    NONE = 0,
    FOUND_ADDRESS_LIMIT_EXCEEDED = 1,
    INVALID_SEARCH_QUERY = 2
  }

  /// EBSResultFlags
  [Flags]
  public enum EBSResultFlags
  {
    NONE = 0,
    FOUND_ADDRESS_LIMIT_EXCEEDED = 1,
    INVALID_SEARCH_QUERY = 2
  }
};
}
