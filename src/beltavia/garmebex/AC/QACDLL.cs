/*
 * Wraps the native QAC.dll functions for address checking, similar-address lists, company and user
 * data, code-page conversion, database info, cursors and two code calculations, and exposes them
 * through the IQAC methods. Every public method forwards its arguments to one stdcall import and
 * treats any nonzero uint return as failure. On failure it reads a message into a 256-character
 * buffer and throws QATException with the code and that message. Calls that need no handle read
 * the message from QACGetError, as do session creation, session close and cursor create and close;
 * other calls taking a session handle use QACGetSessionError; cursor read and restart use
 * QACGetCursorError. The class keeps no state besides the DLL name; sessions and cursors live as
 * Int32 handles that the create methods return and later calls pass back.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace beltavia.garmebex.AC
{
    internal class QACDLL : IQAC
    {
        /// <summary>
        /// Every DllImport attribute below names this constant, so renaming the library means
        /// changing only this value; the runtime loads the library at the first call of any import.
        /// </summary>
        const string m_sDllName = "QAC.dll";

        //Interface IQAC
        #region Interface IQAC

        #region Function QACInitialize
        [DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall)]
        static extern private UInt32 QACInitialize(string v_pszIniFilePath);
        #endregion
        #region Function QACFinalize
        /// <summary>
        /// Takes no handle, so a failure here can only be explained through the process-wide
        /// QACGetError message.
        /// </summary>
        [DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall)]
        static extern private UInt32 QACFinalize();
        #endregion
        #region Function QACCreateSession
        /// <summary>
        /// The session handle is written by the native side into the out parameter; it is the Int32
        /// that every session-based call below expects.
        /// </summary>
        [DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall)]
        static extern private uint QACCreateSession(out Int32 v_phSession);
        #endregion
        #region Function QACCreateSessionByLogin
        /// <summary>
        /// The StringBuilder is marshalled as a writable buffer whose usable size the caller states
        /// in v_iInfoSize, so both must agree or the native side may write past what the builder
        /// holds.
        /// </summary>
        [DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall)]
        static extern private uint QACCreateSessionByLogin(string v_sLoginInfo, StringBuilder v_sResponseInfo, Int32 v_iInfoSize, out Int32 v_phSession);
        #endregion
        #region Function QACCloseSession
        /// <summary>
        /// Closing takes the handle by value; the handle must not be reused afterwards by the
        /// wrappers that expect a live session.
        /// </summary>
        [DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall)]
        static extern private uint QACCloseSession(Int32 v_hSession);
        #endregion
        #region Function QACGetToleranceLevel
        /// <summary>
        /// The tolerance level comes back as the EQACToleranceLevel enum, marshalled as its
        /// underlying integer.
        /// </summary>
        [DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall)]
        static extern private uint QACGetToleranceLevel(Int32 v_hSession, out EQACToleranceLevel v_piToleranceLevel);
        #endregion
        #region Function QACSetToleranceLevel
        [DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall)]
        static extern private uint QACSetToleranceLevel(Int32 v_hSession, EQACToleranceLevel v_iToleranceLevel);
        #endregion
        #region Function QACCheckAddress
        /// <summary>
        /// The source address is passed by reference, which hands the native side a pointer to the
        /// struct; the result and status are written into out parameters.
        /// </summary>
        [DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall)]
        static extern private uint QACCheckAddress(Int32 v_hSession, ref QACADDRESS v_pSourceAddress, out QACADDRESS v_pResultAddress, out EQACStatus v_piResultStatus);
        #endregion
        #region Function QACCheckWildcardAddress
        /// <summary>
        /// Unlike QACCheckAddress this returns only a count and a status, not a result address.
        /// </summary>
        [DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall)]
        static extern private uint QACCheckWildcardAddress(Int32 v_hSession, ref QACADDRESS v_pSourceAddress, out Int32 v_pResultAddressesCount, out EQACStatus v_piResultStatus);
        #endregion
        #region Function QACCheckDialog
        /// <summary>
        /// Dialog info comes first here, before the session handle, so argument order differs from
        /// the other session calls.
        /// </summary>
        [DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall)]
        static extern private uint QACCheckDialog(ref QACDIALOGINFO v_pDialogInfo, Int32 v_hSession,
            ref QACADDRESS v_pSourceAddress, out QACADDRESS v_pResultAddress, out EQACStatus v_piResultStatus);
        #endregion
        #region Function QACGetExtendedData
        /// <summary>
        /// Fills one QACEXTENDEDDATA struct for the given session.
        /// </summary>
        [DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall)]
        static extern private uint QACGetExtendedData(Int32 v_hSession, out QACEXTENDEDDATA v_pExtendedData);
        #endregion

        #region Function QACGetSimilarAddressCount
        /// <summary>
        /// Reports how many similar addresses the session currently holds.
        /// </summary>
        [DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall)]
        static extern private uint QACGetSimilarAddressCount(Int32 v_hSession, out Int32 v_piCount);
        #endregion
        #region Function QACGetSimilarAddresses
        /// <summary>
        /// In and Out on the LPArray parameters make the marshaller copy array contents back after
        /// the call, so entries the native side writes reach the managed arrays; both arrays must
        /// hold at least v_iMaxCount elements.
        /// </summary>
        [DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall)]
        static extern private uint QACGetSimilarAddresses(Int32 v_hSession,
            [MarshalAs(UnmanagedType.LPArray), In, Out]QACADDRESS[] v_pAddresses,
            [MarshalAs(UnmanagedType.LPArray), In, Out]int[] v_piSimilarities, Int32 v_iStartIndex,
            Int32 v_iMaxCount, out Int32 v_piCount);
        #endregion
        #region Function QACShiftAddress
        /// <summary>
        /// Takes two indices into the session's address list; range checks on them happen only on
        /// the native side.
        /// </summary>
        [DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall)]
        static extern private uint QACShiftAddress(Int32 v_hSession, Int32 v_iTakeFromIndex, Int32 v_iInsertBeforeIndex);
        #endregion
        #region Function QACGetCompanyCount
        /// <summary>
        /// Counts company entries for one address index within the session.
        /// </summary>
        [DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall)]
        static extern private uint QACGetCompanyCount(Int32 v_hSession, Int32 v_iAddressIndex, out Int32 v_piCount);
        #endregion
        #region Function QACGetCompanyData
        /// <summary>
        /// Same copy-back array marshalling as QACGetSimilarAddresses, with a separate start index
        /// for the company list.
        /// </summary>
        [DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall)]
        static extern private uint QACGetCompanyData(Int32 v_hSession, Int32 v_iAddressIndex,
            [MarshalAs(UnmanagedType.LPArray), In, Out]QACCOMPANYDATA[] v_pCompanyData,
            Int32 v_iCompanyStartIndex, Int32 v_iMaxCount, out Int32 v_piCount);
        #endregion
        #region Function QACGetUserData
        /// <summary>
        /// Three parallel arrays are filled in one call, each sized for v_iMaxCount entries, with
        /// one shared start index and count.
        /// </summary>
        [DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall)]
        static extern private uint QACGetUserData(Int32 v_hSession,
            [MarshalAs(UnmanagedType.LPArray), In, Out]QACCITYUSERDATA[] v_pCityData,
            [MarshalAs(UnmanagedType.LPArray), In, Out]QACZIPCITYUSERDATA[] v_pZIPCityData,
            [MarshalAs(UnmanagedType.LPArray), In, Out]QACSTREETUSERDATA[] v_pStreetData,
            Int32 v_iStartIndex, Int32 v_iMaxCount, out Int32 v_piCount);
        #endregion
        #region Function QACConvertAddressCP
        /// <summary>
        /// No session handle is involved, so this conversion works on the two address structs
        /// alone.
        /// </summary>
        [DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall)]
        static extern private uint QACConvertAddressCP([In] ref QACADDRESS v_pSourceAddress, out QACADDRESS v_pTargetAddress, EQATCodePage v_iTargetCodePage);
        #endregion
        #region FunctionQACGetPostalData
        /// <summary>
        /// Returns four separate integers through out parameters in one call.
        /// </summary>
        [DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall)]
        static extern private uint QACGetPostalData(Int32 v_hSession, out Int32 v_piPostalCode, out Int32 v_piPackagesCenter, out Int32 v_piLettersCenter, out Int32 v_piDiscountRegion);
        #endregion
        #region Function QACGetDatabaseCount
        /// <summary>
        /// Process-wide query with no handle, like QACGetDatabaseInfo below.
        /// </summary>
        [DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall)]
        static extern private uint QACGetDatabaseCount(out Int32 v_piCount);
        #endregion
        #region Function QACGetDatabaseInfo
        /// <summary>
        /// Database info uses the same start index, max count and returned count pattern as the
        /// other array-filling imports.
        /// </summary>
        [DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall)]
        static extern private uint QACGetDatabaseInfo([MarshalAs(UnmanagedType.LPArray), In, Out]QACDATABASEINFO[] v_pDatabaseInfo, Int32 v_iStartIndex, Int32 v_iMaxCount, out Int32 v_piCount);
        #endregion
        #region Function QACCreateCursor
        /// <summary>
        /// The select string and filter address define what the cursor reads; the cursor handle is
        /// returned through the out parameter.
        /// </summary>
        [DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall)]
        static extern private uint QACCreateCursor(string v_pszSelectFields, [In] ref QACADDRESS v_pFilter, out Int32 v_phCursor);
        #endregion
        #region Function QACCloseCursor
        /// <summary>
        /// Closes a handle from QACCreateCursor; reading with it afterwards is outside what the
        /// wrappers support.
        /// </summary>
        [DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall)]
        static extern private uint QACCloseCursor(Int32 v_hCursor);
        #endregion
        #region Function QACReadAtCursor
        /// <summary>
        /// Each call yields one address plus an end flag that the caller uses to detect the end of
        /// the result set.
        /// </summary>
        [DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall)]
        static extern private uint QACReadAtCursor(Int32 v_hCursor, out QACADDRESS v_pAddress, out Int32 v_piEndFlag);
        #endregion
        #region Function QACRestartCursor
        /// <summary>
        /// Restarts reading for an existing cursor handle without creating a new one.
        /// </summary>
        [DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall)]
        static extern private uint QACRestartCursor(Int32 v_hCursor);
        #endregion
        #region Function QACGetError
        /// <summary>
        /// These three error imports return nothing; they write an ANSI message into the builder
        /// limited by v_iMaxSize, which the wrappers set to the builder's capacity.
        /// </summary>
        [DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        static extern private void QACGetError(StringBuilder v_pszMessage, Int32 v_iMaxSize);
        #endregion
        #region Function QACGetSessionError
        /// <summary>
        /// Reads the last error recorded for one session handle rather than the process-wide one.
        /// </summary>
        [DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        static extern private void QACGetSessionError(Int32 v_hSession, StringBuilder v_pszMessage, Int32 v_iMaxSize);
        #endregion
        #region Function QACGetCursorError
        /// <summary>
        /// Reads the last error recorded for one cursor handle.
        /// </summary>
        [DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        static extern private void QACGetCursorError(Int32 v_hCursor, StringBuilder v_pszMessage, Int32 v_iMaxSize);
        #endregion
        #region Function QACDEUCalcLeitcode
        /// <summary>
        /// The two StringBuilder arguments are output buffers sized by their capacity, since no
        /// length parameter is passed.
        /// </summary>
        [DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall)]
        static extern private uint QACDEUCalcLeitcode(string v_pszZIP, int v_iStreetCode, int v_iHouseNo, int v_iProductCode, StringBuilder v_pszLeitcode, StringBuilder v_pszParity);
        #endregion
        #region Function QACDEUCalcIdentcode
        /// <summary>
        /// Same buffer pattern as QACDEUCalcLeitcode, taking two integers as input.
        /// </summary>
        [DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall)]
        static extern private uint QACDEUCalcIdentcode(int v_iCustomerID, int v_iSeqNum, StringBuilder v_pszIdentcode, StringBuilder v_pszParity);
        #endregion
        #region Function QACGetCheckData
        /// <summary>
        /// All three address and status parameters are ref rather than out, so the managed side
        /// must initialize them before the call.
        /// </summary>
        [DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall)]
        static extern private uint QACGetCheckData(Int32 v_hSession, ref QACADDRESS v_pInputAddress, ref QACADDRESS v_pResultAddress, ref EQACStatus v_piResultStatus);
        #endregion


        /// <summary>
        /// Initialization tolerates a second call: a return of OBJECT_ALREADY_INITIALIZED is
        /// treated like success, so calling Initialize twice returns quietly instead of throwing.
        /// </summary>
        public void Initialize(string v_sIniFilePath)
        {
            UInt32 u32Res = QACInitialize(v_sIniFilePath);
            if (u32Res != 0 && u32Res != (uint)EQATErrorCode.OBJECT_ALREADY_INITIALIZED)
            {
                // A capacity of 256 is passed as the maximum size, so the message is limited to
                // what fits in this buffer.
                StringBuilder sError = new StringBuilder(256);
                QACGetError(sError, sError.Capacity);
                throw new beltavia.garmebex.QATException(u32Res, sError.ToString());
            }
        }

        /// <summary>
        /// Unlike Initialize, every nonzero result throws here, including any code returned for a
        /// repeated finalize.
        /// </summary>
        public void Deinitialize()
        {
            UInt32 u32Res = QACFinalize();
            if (u32Res != 0)
            {
                StringBuilder sError = new StringBuilder(256);
                QACGetError(sError, sError.Capacity);
                throw new beltavia.garmebex.QATException(u32Res, sError.ToString());
            }
        }

        /// <summary>
        /// A failure message comes from QACGetError, because no valid session exists yet to query.
        /// </summary>
        public void CreateSession(out Int32 v_iSession)
        {
            UInt32 u32Res = QACCreateSession(out v_iSession);
            if (u32Res != 0)
            {
                StringBuilder sError = new StringBuilder(256);
                QACGetError(sError, sError.Capacity);
                throw new beltavia.garmebex.QATException(u32Res, sError.ToString());
            }
        }

        /// <summary>
        /// The login text gets an explicit terminator, and its length including that terminator
        /// sets both the response buffer's capacity and the size passed to the native side; for
        /// login "abc" the string becomes "abc\0", length 4, so the response buffer holds 4
        /// characters.
        /// </summary>
        public void CreateSessionByLogin(string v_sLoginInfo, out string v_sResponseInfo, out Int32 v_iSession)
        {
            v_sLoginInfo = v_sLoginInfo + "\0";
            StringBuilder v_sResponseInfoBld = new StringBuilder(v_sLoginInfo.Length);
            UInt32 u32Res = QACCreateSessionByLogin(v_sLoginInfo, v_sResponseInfoBld, v_sLoginInfo.Length, out v_iSession);
            if (u32Res != 0)
            {
                StringBuilder sError = new StringBuilder(256);
                QACGetError(sError, sError.Capacity);
                throw new beltavia.garmebex.QATException(u32Res, sError.ToString());
            }
            // The response text is read only after a successful call; on failure the exception
            // leaves v_sResponseInfo unassigned to the caller.
            v_sResponseInfo = v_sResponseInfoBld.ToString();
        }

        /// <summary>
        /// QACGetError is used here rather than QACGetSessionError, even though a session handle is
        /// at hand.
        /// </summary>
        public void CloseSession(Int32 v_iSession)
        {
            UInt32 u32Res = QACCloseSession(v_iSession);
            if (u32Res != 0)
            {
                StringBuilder sError = new StringBuilder(256);
                QACGetError(sError, sError.Capacity);
                throw new beltavia.garmebex.QATException(u32Res, sError.ToString());
            }
        }

        /// <summary>
        /// Session-based calls from here on read their failure text through QACGetSessionError with
        /// the same handle.
        /// </summary>
        public void GetToleranceLevel(Int32 v_iSession, out EQACToleranceLevel v_iToleranceLevel)
        {
            UInt32 u32Res = QACGetToleranceLevel(v_iSession, out v_iToleranceLevel);
            if (u32Res != 0)
            {
                StringBuilder sError = new StringBuilder(256);
                QACGetSessionError(v_iSession, sError, sError.Capacity);
                throw new beltavia.garmebex.QATException(u32Res, sError.ToString());
            }
        }

        /// <summary>
        /// The enum value is passed straight through; whether it is accepted is decided natively,
        /// and a rejection surfaces as QATException.
        /// </summary>
        public void SetToleranceLevel(Int32 v_iSession, EQACToleranceLevel v_iToleranceLevel)
        {
            UInt32 u32Res = QACSetToleranceLevel(v_iSession, v_iToleranceLevel);
            if (u32Res != 0)
            {
                StringBuilder sError = new StringBuilder(256);
                QACGetSessionError(v_iSession, sError, sError.Capacity);
                throw new beltavia.garmebex.QATException(u32Res, sError.ToString());
            }
        }

        /// <summary>
        /// The source is taken by value, so the ref passed to the native side points at a local
        /// copy and the caller's struct is never changed.
        /// </summary>
        public void CheckAddress(Int32 v_iSession, QACADDRESS v_oSourceAddress, out QACADDRESS v_oResultAddress, out EQACStatus v_iResultStatus)
        {
            UInt32 u32Res = QACCheckAddress(v_iSession, ref v_oSourceAddress, out v_oResultAddress, out v_iResultStatus);
            if (u32Res != 0)
            {
                StringBuilder sError = new StringBuilder(256);
                QACGetSessionError(v_iSession, sError, sError.Capacity);
                throw new beltavia.garmebex.QATException(u32Res, sError.ToString());
            }
        }

        /// <summary>
        /// Here the source is a ref parameter of the wrapper itself, so any change the native side
        /// makes to it is visible to the caller.
        /// </summary>
        public void CheckWildcardAddress(Int32 v_iSession, ref QACADDRESS v_oSourceAddress, out Int32 v_oResultAddressesCount, out EQACStatus v_iResultStatus)
        {
            UInt32 u32Res = QACCheckWildcardAddress(v_iSession, ref v_oSourceAddress, out v_oResultAddressesCount, out v_iResultStatus);
            if (u32Res != 0)
            {
                StringBuilder sError = new StringBuilder(256);
                QACGetSessionError(v_iSession, sError, sError.Capacity);
                throw new beltavia.garmebex.QATException(u32Res, sError.ToString());
            }
        }

        /// <summary>
        /// The dialog info round-trips by ref, while the source address is again a local copy as in
        /// CheckAddress.
        /// </summary>
        public void CheckDialog(ref QACDIALOGINFO v_oDialogInfo, Int32 v_iSession, QACADDRESS v_oSourceAddress, out QACADDRESS v_oResultAddress, out EQACStatus v_iResultStatus)
        {
            UInt32 u32Res = QACCheckDialog(ref v_oDialogInfo, v_iSession, ref v_oSourceAddress, out v_oResultAddress, out v_iResultStatus);
            if (u32Res != 0)
            {
                StringBuilder sError = new StringBuilder(256);
                QACGetSessionError(v_iSession, sError, sError.Capacity);
                throw new beltavia.garmebex.QATException(u32Res, sError.ToString());
            }
        }

        /// <summary>
        /// The extended data struct is filled directly into the caller's out parameter.
        /// </summary>
        public void GetExtendedData(Int32 v_iSession, out QACEXTENDEDDATA v_pExtendedData)
        {
            UInt32 u32Res = QACGetExtendedData(v_iSession, out v_pExtendedData);
            if (u32Res != 0)
            {
                StringBuilder sError = new StringBuilder(256);
                QACGetSessionError(v_iSession, sError, sError.Capacity);
                throw new beltavia.garmebex.QATException(u32Res, sError.ToString());
            }
        }

        /// <summary>
        /// The count is reported as it stands in the session at the time of the call.
        /// </summary>
        public void GetSimilarAddressCount(Int32 v_iSession, out Int32 v_iCount)
        {
            UInt32 u32Res = QACGetSimilarAddressCount(v_iSession, out v_iCount);
            if (u32Res != 0)
            {
                StringBuilder sError = new StringBuilder(256);
                QACGetSessionError(v_iSession, sError, sError.Capacity);
                throw new beltavia.garmebex.QATException(u32Res, sError.ToString());
            }
        }

        /// <summary>
        /// Both arrays are allocated at v_iMaxCount before the call and v_iCount tells how many
        /// were filled; with max count 10 and count 3, entries 0 to 2 hold data and 3 to 9 stay
        /// default. A negative max count throws OverflowException from the allocation before the
        /// native call.
        /// </summary>
        public void GetSimilarAddresses(Int32 v_iSession, out QACADDRESS[] v_oAddresses, out int[] v_iSimilarities, Int32 v_iStartIndex, Int32 v_iMaxCount, out Int32 v_iCount)
        {
            v_iSimilarities = new int[v_iMaxCount];
            v_oAddresses = new QACADDRESS[v_iMaxCount];
            UInt32 u32Res = QACGetSimilarAddresses(v_iSession, v_oAddresses, v_iSimilarities, v_iStartIndex, v_iMaxCount, out v_iCount);
            if (u32Res != 0)
            {
                StringBuilder sError = new StringBuilder(256);
                QACGetSessionError(v_iSession, sError, sError.Capacity);
                throw new beltavia.garmebex.QATException(u32Res, sError.ToString());
            }
        }

        /// <summary>
        /// Both indices go straight to the native side; this wrapper adds no range check.
        /// </summary>
        public void ShiftAddress(Int32 v_iSession, Int32 v_iTakeFromIndex, Int32 v_iInsertBeforeIndex)
        {
            UInt32 u32Res = QACShiftAddress(v_iSession, v_iTakeFromIndex, v_iInsertBeforeIndex);
            if (u32Res != 0)
            {
                StringBuilder sError = new StringBuilder(256);
                QACGetSessionError(v_iSession, sError, sError.Capacity);
                throw new beltavia.garmebex.QATException(u32Res, sError.ToString());
            }
        }

        /// <summary>
        /// All three arrays get the same length v_iMaxCount, so entry i of each refers to the same
        /// returned position; only the first v_iCount entries are meaningful.
        /// </summary>
        public void GetUserData(Int32 v_hSession, out QACCITYUSERDATA[] v_oCityData, out QACZIPCITYUSERDATA[] v_oZIPCityData, out QACSTREETUSERDATA[] v_oStreetData, Int32 v_iStartIndex, Int32 v_iMaxCount, out Int32 v_iCount)
        {
            v_oCityData = new QACCITYUSERDATA[v_iMaxCount];
            v_oZIPCityData = new QACZIPCITYUSERDATA[v_iMaxCount];
            v_oStreetData = new QACSTREETUSERDATA[v_iMaxCount];
            UInt32 u32Res = QACGetUserData(v_hSession, v_oCityData, v_oZIPCityData, v_oStreetData, v_iStartIndex, v_iMaxCount, out v_iCount);
            if (u32Res != 0)
            {
                StringBuilder sError = new StringBuilder(256);
                QACGetSessionError(v_hSession, sError, sError.Capacity);
                throw new beltavia.garmebex.QATException(u32Res, sError.ToString());
            }
        }

        /// <summary>
        /// The address index selects which address's companies are counted.
        /// </summary>
        public void GetCompanyCount(Int32 v_hSession, Int32 v_iAddressIndex, out Int32 v_iCount)
        {
            UInt32 u32Res = QACGetCompanyCount(v_hSession, v_iAddressIndex, out v_iCount);
            if (u32Res != 0)
            {
                StringBuilder sError = new StringBuilder(256);
                QACGetSessionError(v_hSession, sError, sError.Capacity);
                throw new beltavia.garmebex.QATException(u32Res, sError.ToString());
            }
        }

        /// <summary>
        /// The array is sized to v_iMaxCount and filled from v_iCompanyStartIndex; unused slots
        /// beyond v_iCount keep default values.
        /// </summary>
        public void GetCompanyData(Int32 v_hSession, Int32 v_iAddressIndex, out QACCOMPANYDATA[] v_oCompanyData, Int32 v_iCompanyStartIndex, Int32 v_iMaxCount, out Int32 v_iCount)
        {
            v_oCompanyData = new QACCOMPANYDATA[v_iMaxCount];
            UInt32 u32Res = QACGetCompanyData(v_hSession, v_iAddressIndex, v_oCompanyData, v_iCompanyStartIndex, v_iMaxCount, out v_iCount);
            if (u32Res != 0)
            {
                StringBuilder sError = new StringBuilder(256);
                QACGetSessionError(v_hSession, sError, sError.Capacity);
                throw new beltavia.garmebex.QATException(u32Res, sError.ToString());
            }
        }

        /// <summary>
        /// No session is involved, so the failure text comes from QACGetError.
        /// </summary>
        public void ConvertAddressCP(ref QACADDRESS v_oSourceAddress, out QACADDRESS v_oTargetAddress, EQATCodePage v_TargetCodePage)
        {
            UInt32 u32Res = QACConvertAddressCP(ref v_oSourceAddress, out v_oTargetAddress, v_TargetCodePage);
            if (u32Res != 0)
            {
                StringBuilder sError = new StringBuilder(256);
                QACGetError(sError, sError.Capacity);
                throw new beltavia.garmebex.QATException(u32Res, sError.ToString());
            }
        }

        /// <summary>
        /// All four values are only meaningful when no exception is thrown.
        /// </summary>
        public void GetPostalData(Int32 v_hSession, out Int32 v_iPostalCode, out Int32 v_iPackagesCenter, out Int32 v_iLettersCenter, out Int32 v_iDiscountRegion)
        {
            UInt32 u32Res = QACGetPostalData(v_hSession, out v_iPostalCode, out v_iPackagesCenter, out v_iLettersCenter, out v_iDiscountRegion);
            if (u32Res != 0)
            {
                StringBuilder sError = new StringBuilder(256);
                QACGetSessionError(v_hSession, sError, sError.Capacity);
                throw new beltavia.garmebex.QATException(u32Res, sError.ToString());
            }
        }

        /// <summary>
        /// Process-wide query; failure text comes from QACGetError.
        /// </summary>
        public void GetDatabaseCount(out Int32 v_iCount)
        {
            UInt32 u32Res = QACGetDatabaseCount(out v_iCount);
            if (u32Res != 0)
            {
                StringBuilder sError = new StringBuilder(256);
                QACGetError(sError, sError.Capacity);
                throw new beltavia.garmebex.QATException(u32Res, sError.ToString());
            }
        }

        /// <summary>
        /// Same sizing rule as the other list methods: the array length is v_iMaxCount and v_iCount
        /// says how much of it holds data.
        /// </summary>
        public void GetDatabaseInfo(out QACDATABASEINFO[] v_oDatabaseInfo, Int32 v_iStartIndex, Int32 v_iMaxCount, out Int32 v_iCount)
        {
            v_oDatabaseInfo = new QACDATABASEINFO[v_iMaxCount];
            UInt32 u32Res = QACGetDatabaseInfo(v_oDatabaseInfo, v_iStartIndex, v_iMaxCount, out v_iCount);
            if (u32Res != 0)
            {
                StringBuilder sError = new StringBuilder(256);
                QACGetError(sError, sError.Capacity);
                throw new beltavia.garmebex.QATException(u32Res, sError.ToString());
            }
        }

        /// <summary>
        /// No cursor handle exists yet when this fails, so the message comes from QACGetError.
        /// </summary>
        public void CreateCursor(string v_sSelectFields, ref QACADDRESS v_oFilter, out Int32 v_hCursor)
        {
            UInt32 u32Res = QACCreateCursor(v_sSelectFields, ref v_oFilter, out v_hCursor);
            if (u32Res != 0)
            {
                StringBuilder sError = new StringBuilder(256);
                QACGetError(sError, sError.Capacity);
                throw new beltavia.garmebex.QATException(u32Res, sError.ToString());
            }
        }

        /// <summary>
        /// Uses QACGetError rather than QACGetCursorError when closing fails.
        /// </summary>
        public void CloseCursor(Int32 v_hCursor)
        {
            UInt32 u32Res = QACCloseCursor(v_hCursor);
            if (u32Res != 0)
            {
                StringBuilder sError = new StringBuilder(256);
                QACGetError(sError, sError.Capacity);
                throw new beltavia.garmebex.QATException(u32Res, sError.ToString());
            }
        }

        /// <summary>
        /// The end flag is passed back unchanged; interpreting it is left to the caller.
        /// </summary>
        public void ReadAtCursor(Int32 v_hCursor, out QACADDRESS v_oAddress, out Int32 v_iEndFlag)
        {
            UInt32 u32Res = QACReadAtCursor(v_hCursor, out v_oAddress, out v_iEndFlag);
            if (u32Res != 0)
            {
                StringBuilder sError = new StringBuilder(256);
                QACGetCursorError(v_hCursor, sError, sError.Capacity);
                throw new beltavia.garmebex.QATException(u32Res, sError.ToString());
            }
        }

        /// <summary>
        /// Restart failures are explained through the cursor's own error text.
        /// </summary>
        public void RestartCursor(Int32 v_hCursor)
        {
            UInt32 u32Res = QACRestartCursor(v_hCursor);
            if (u32Res != 0)
            {
                StringBuilder sError = new StringBuilder(256);
                QACGetCursorError(v_hCursor, sError, sError.Capacity);
                throw new beltavia.garmebex.QATException(u32Res, sError.ToString());
            }
        }

        /// <summary>
        /// Output buffer sizes are fixed by the builders' capacities, since the import passes no
        /// length.
        /// </summary>
        public void DEUCalcLeitcode(string v_sZIP, int v_iStreetCode, int v_iHouseNo, int v_iProductCode, out string v_sLeitcode, out string v_sParity)
        {
            StringBuilder sLeitcode = new StringBuilder(15); //15 Ziffern
            StringBuilder sParity = new StringBuilder(2); 	//1 Buchstabe

            UInt32 u32Res = QACDEUCalcLeitcode(v_sZIP, v_iStreetCode, v_iHouseNo, v_iProductCode, sLeitcode, sParity);
            if (u32Res != 0)
            {
                StringBuilder sError = new StringBuilder(256);
                QACGetError(sError, sError.Capacity);
                throw new beltavia.garmebex.QATException(u32Res, sError.ToString());
            }
            // Both strings are read only after success; on failure the exception is thrown first
            // and nothing is assigned.
            v_sLeitcode = sLeitcode.ToString();
            v_sParity = sParity.ToString();
        }

        /// <summary>
        /// Both output buffers get capacity 256, well beyond the fixed sizes used for the Leitcode
        /// buffers.
        /// </summary>
        public void DEUCalcIdentcode(int v_iCustomerID, int v_iSeqNum, out string v_sIdentcode, out string v_sParity)
        {
            StringBuilder sIdentcode = new StringBuilder(256);
            StringBuilder sParity = new StringBuilder(256);

            UInt32 u32Res = QACDEUCalcIdentcode(v_iCustomerID, v_iSeqNum, sIdentcode, sParity);
            if (u32Res != 0)
            {
                StringBuilder sError = new StringBuilder(256);
                QACGetError(sError, sError.Capacity);
                throw new beltavia.garmebex.QATException(u32Res, sError.ToString());
            }
            v_sIdentcode = sIdentcode.ToString();
            v_sParity = sParity.ToString();
        }

        /// <summary>
        /// Because the import takes ref parameters, all three outputs are set to defaults first; if
        /// the native call leaves the status untouched, the caller sees NOTFOUND and default
        /// addresses.
        /// </summary>
        public void GetCheckData(Int32 v_iSession, out QACADDRESS v_oInputAddress, out QACADDRESS v_oResultAddress, out EQACStatus v_iResultStatus)
        {
            v_oInputAddress = new QACADDRESS();
            v_oResultAddress = new QACADDRESS();
            v_iResultStatus = EQACStatus.NOTFOUND;
            UInt32 u32Res = QACGetCheckData(v_iSession, ref v_oInputAddress, ref v_oResultAddress, ref v_iResultStatus);
            if (u32Res != 0)
            {
                StringBuilder sError = new StringBuilder(256);
                QACGetSessionError(v_iSession, sError, sError.Capacity);
                throw new beltavia.garmebex.QATException(u32Res, sError.ToString());
            }
        }
        #endregion

    }
}
