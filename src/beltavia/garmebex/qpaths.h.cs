/*
 * Defines the tolerance levels, status codes, bit flags, dialog options and result struct used in
 * address checking, plus an interface whose methods return all their results through out or ref
 * parameters. Many methods take an integer session, the kind of value CreateSession and
 * CreateSessionByLogin put out, and the cursor methods share the integer that CreateCursor puts
 * out. List readers such as GetSimilarAddresses, GetUserData, GetCompanyData and GetDatabaseInfo
 * take a start index and a maximum count and report how many items they filled.
 */
namespace beltavia.garmebex
{
  using System;

  namespace AC
  {
    #region Enums
    /// <summary>
    /// LOW to HIGHEST climb from 1 to 4, but CUSTOM is -1, so a plain less-than or greater-than
    /// comparison on the numbers puts CUSTOM below IDENT.
    /// </summary>
    public enum EQACToleranceLevel {
      CUSTOM             = -1,
      IDENT              = 0,
      LOW                = 1,
      STANDARD           = 2,
      HIGH               = 3,
      HIGHEST            = 4
    };

    /// <summary>
    /// Failure states are negative and the found states are small positive numbers, while OVERFULL
    /// and the two INVALID_QUERY codes sit well above them, so a range test such as "greater than
    /// zero" also counts those three.
    /// </summary>
    public enum EQACStatus {
      ERROR               = -2,
      ABROAD              = -1,
      NOTFOUND            = 0,
      CORRECT             = 1,
      AUTOCORRECTED       = 2,
      MULTIPLERESULTS     = 3,
      USERASSIGNED        = 4,
      USEREDITED          = 5,
      USERSTOPPED         = 6,
      OVERFULL            = 99,
      INVALID_QUERY       = 100,
      INVALID_QUERY_MINOR_FIELDS = 101
    };

    public enum EQACAddressType
    {
      UNKNOWN             = 0,
      STREET              = 1,
      POSTBOX             = 2,
      STREET_OR_POSTBOX   = 3,
      COMPANY             = 4,
      COMPANY_STREET      = 5,
      PACKSTATION_ADDRESS = 6
    };

    /// <summary>
    /// The uint base lets CHECK_IN_ALL_DATABASES hold 0x80000000, which is above int.MaxValue.
    /// </summary>
    [Flags]
    public enum EQACFlags : uint
    {
      NONE                             = 0x00000000,
      SHORTCITY_AVAILABLE              = 0x00000001,
      SHORTSTREET_AVAILABLE            = 0x00000002,
      CITY_WAS_RENAMED                 = 0x00000004,
      STREET_WAS_RENAMED               = 0x00000008,
      INCOMPLETE_STREET_DICTIONARY     = 0x00000010,
      NO_STREET_DICTIONARY             = 0x00800000,
      STREET_WAS_NOT_CHECKED           = 0x01000000,
      ALLOW_ABROAD                     = 0x02000000,
      NOT_FORMAT_CORRECT_ADDRESS       = 0x04000000,
      MR_ON_ZIP_HOUSE_CONFLICT         = 0x08000000,
      SPLIT_COUNTRY_ZIP_CITY           = 0x00000020,
      SPLIT_STREET_HOUSENO             = 0x00000040,
      SPLIT_HOUSENO_EXT                = 0x00000080,
      /// <summary>
      /// ZIP_MASK covers bits 0x100 through 0x8000, so masking with it also keeps
      /// SET_STATUS_TO_MR_FOR_EMPTY_HOUSE (0x4000) together with the ZIP kinds.
      /// </summary>
      ZIP_MASK                         = 0x0000FF00,
      STREET_ZIP                       = 0x00000100,
      POSTBOX_ZIP                      = 0x00000200,
      STREET_AND_POSTBOX_ZIP           = 0x00000400,
      DESKTOP_ZIP                      = 0x00000800,
      SINGLE_COMPANY_ZIP               = 0x00001000,
      SEVERAL_COMPANIES_ZIP            = 0x00002000,
      SET_STATUS_TO_MR_FOR_EMPTY_HOUSE = 0x00004000,
      VALID_ZIP                        = 0x00010000,
      VALID_CITY                       = 0x00020000,
      VALID_DISTRICT                   = 0x00040000,
      VALID_STREET                     = 0x00080000,
      VALID_HOUSE                      = 0x00100000,
      HOUSENO_CONFLICT                 = 0x00200000,
      ZIP_CONFLICT                     = 0x00400000,
      /// <summary>
      /// The country format is a three-bit number held in bits 28 to 30, not a set of independent
      /// flags, so compare (flags &amp; COUNTRY_FORMAT_MASK) with a single value. For example,
      /// ISO_NUMERIC 0x30000000 contains every bit of ISO2 0x10000000, so
      /// HasFlag(COUNTRY_FORMAT_ISO2) is also true for it.
      /// </summary>
      COUNTRY_FORMAT_MASK              = 0x70000000,
      COUNTRY_FORMAT_ISO2              = 0x10000000,
      COUNTRY_FORMAT_ISO3              = 0x20000000,
      COUNTRY_FORMAT_ISO_NUMERIC       = 0x30000000,
      COUNTRY_FORMAT_G_NAME            = 0x40000000,
      COUNTRY_FORMAT_E_NAME            = 0x50000000,
      COUNTRY_FORMAT_F_NAME            = 0x60000000,
      COUNTRY_FORMAT_CAR_CODES         = 0x70000000,
      CHECK_IN_ALL_DATABASES           = 0x80000000
    }

    /// <summary>
    /// The PAUSE values combine the SHOW_IF bits. 0x000F is 1|2|4|8, 0x000E drops
    /// SHOW_IF_EXACTLYCORRECT, and 0x000C keeps only SHOW_IF_MULTIPLERESULTS and SHOW_IF_NOTFOUND.
    /// </summary>
    [Flags]
    public enum EQACDialogShowMode
    {
      SHOW_IF_EXACTLYCORRECT  = 0x0001,
      SHOW_IF_AUTOASSIGNED    = 0x0002,
      SHOW_IF_MULTIPLERESULTS = 0x0004,
      SHOW_IF_NOTFOUND        = 0x0008,
      PAUSE_ON_NEXT_ADDRESS   = 0x000F,
      PAUSE_ON_NOT_CORRECT    = 0x000E,
      PAUSE_ON_UNRECOGNIZED   = 0x000C,
      RUN_AUTOMATICALLY       = 0x0000
    }

    [Flags]
    public enum EQACDialogStyle
    {
      INFO_FIELDS_VISIBLE    = 0x0001, 
      PROCESSING_MODE_VISIBLE= 0x0002,
      /// <summary>
      /// FILE_PROCESSING equals INFO_FIELDS_VISIBLE | PROCESSING_MODE_VISIBLE (1|2), not a bit of
      /// its own.
      /// </summary>
      FILE_PROCESSING        = 0x0003,
      EDIT_MODE              = 0x0004
    }

    public enum EQACDialogResult
    {
      /// <summary>
      /// Being zero, NOT_DISPLAYED is also the value of an unset EQACDialogResult.
      /// </summary>
      NOT_DISPLAYED = 0,
      ACCEPTED      = 1,
      CANCELED      = 2,
      STOPPED       = 3
    }
    #endregion

    #region Structures
    /// <summary>
    /// In a default-constructed value, CheckStatus is 0 and ResultAddress holds its own default.
    /// </summary>
    public struct ACDialogResult
    {
      public QACADDRESS ResultAddress;
      /// <summary>
      /// 0 - OK, &lt; 0 EQACStatus
      /// </summary>
      public int CheckStatus;
    };
    #endregion

    #region Import
    ///<summary>
    ///QAC dll functions
    ///</summary>
    internal interface IQAC
    {
      void Initialize(string v_sIniFilePath);
      void Deinitialize();
      /// <summary>
      /// The integer returned here is the session value that later calls take as their first
      /// argument.
      /// </summary>
      void CreateSession(out int v_iSession);
      void CreateSessionByLogin(string v_sLogin, out string v_sResponseInfo, out int v_iSession);
      void CloseSession(int v_iSession);
      void GetToleranceLevel(int v_iSession,
                             out EQACToleranceLevel v_iToleranceLevel);
      void SetToleranceLevel(int v_iSession,
                             EQACToleranceLevel v_iToleranceLevel);
      void CheckAddress(int v_iSession, 
                        QACADDRESS v_oSourceAddress, 
                        out QACADDRESS v_oResultAddress, 
                        out EQACStatus v_iResultStatus);
      /// <summary>
      /// The source address is passed by ref, and the call returns only a count of matching
      /// addresses, not the addresses themselves.
      /// </summary>
      void CheckWildcardAddress(int v_iSession, 
                                ref QACADDRESS v_oSourceAddress,
                                out int v_oResultAddressesCount,
                                out EQACStatus v_iResultStatus);
      void CheckDialog(ref QACDIALOGINFO v_oDialogInfo,
                       int v_iSession,
                       QACADDRESS v_oSourceAddress,
                       out QACADDRESS v_oResultAddress,
                       out EQACStatus v_iResultStatus);
      void GetExtendedData(int v_iSession, 
                           out QACEXTENDEDDATA v_pExtendedData);
      void GetSimilarAddressCount(int v_iSession,
                                  out int v_iCount);
      /// <summary>
      /// This pages through the results. v_iStartIndex and v_iMaxCount choose the window, v_iCount
      /// reports how many were filled, and v_iSimilarities gives one score per address returned.
      /// </summary>
      void GetSimilarAddresses(int v_iSession,
                               out QACADDRESS[] v_oAddresses,
                               out int[] v_iSimilarities,
                               int v_iStartIndex,
                               int v_iMaxCount,
                               out int v_iCount);
      /// <summary>
      /// Moves the address at one index so that it comes before another index within the session's
      /// result list.
      /// </summary>
      void ShiftAddress(int v_iSession,
                        int v_iTakeFromIndex,
                        int v_iInsertBeforeIndex);
      /// <summary>
      /// The three out arrays come back from a single call and share one start index, maximum count
      /// and filled count.
      /// </summary>
      void GetUserData(int v_hSession,
                       out QACCITYUSERDATA[] v_oCityData,
                       out QACZIPCITYUSERDATA[] v_oZIPCityData,
                       out QACSTREETUSERDATA[] v_oStreetData,
                       int v_iStartIndex,
                       int v_iMaxCount,
                       out int v_iCount);
      /// <summary>
      /// v_iAddressIndex chooses the address whose companies are counted. Pass the same index to
      /// GetCompanyData to read them.
      /// </summary>
      void GetCompanyCount(int v_hSession,
                           int v_iAddressIndex,
                           out int v_iCount);
      void GetCompanyData(int v_hSession,
                          int v_iAddressIndex,
                          out QACCOMPANYDATA[] v_oCompanyData,
                          int v_iCompanyStartIndex,
                          int v_iMaxCount,
                          out int v_iCount);
      /// <summary>
      /// No session is used, so this conversion does not depend on any checking state.
      /// </summary>
      void ConvertAddressCP(ref QACADDRESS v_oSourceAddress,
                            out QACADDRESS v_oTargetAddress,
                            EQATCodePage v_TargetCodePage);
      void GetPostalData(int v_hSession,
                         out int v_iPostalCode,
                         out int v_iPackagesCenter,
                         out int v_iLettersCenter,
                         out int v_iDiscountRegion);
      void GetDatabaseCount(out int v_iCount);
      void GetDatabaseInfo(out QACDATABASEINFO[] v_oDatabaseInfo,
                           int v_iStartIndex,
                           int v_iMaxCount,
                           out int v_iCount);
      /// <summary>
      /// The handle given out here is what CloseCursor, ReadAtCursor and RestartCursor take.
      /// </summary>
      void CreateCursor(string v_sSelectFields,
                        ref QACADDRESS v_oFilter,
                        out int v_hCursor);
      void CloseCursor(int v_hCursor);
      /// <summary>
      /// v_iEndFlag is an int set by each read, and it is how the caller learns that the cursor has
      /// no more rows.
      /// </summary>
      void ReadAtCursor(int v_hCursor,
                        out QACADDRESS v_oAddress,
                        out int v_iEndFlag);
      void RestartCursor(int v_hCursor);
      /// <summary>
      /// Returns the code and its parity character string as two separate outputs, without a
      /// session.
      /// </summary>
      void DEUCalcLeitcode(string v_sZIP,
                           int v_iStreetCode,
                           int v_iHouseNo,
                           int v_iProductCode,
                           out string v_sLeitcode,
                           out string v_sParity);
      void DEUCalcIdentcode(int v_iCustomerID,
                            int v_iSeqNum, 
                            out string v_sIdentcode,
                            out string v_sParity);
      /// <summary>
      /// Gives back the input and result addresses together with the status for the given session.
      /// </summary>
      void GetCheckData(int v_iSession,
                        out QACADDRESS v_oInputAddress,
                        out QACADDRESS v_oResultAddress,
                        out EQACStatus v_iResultStatus);
    }
    #endregion

  }
}
