/*
 * Routes every address-checking call through one static IQAC instance that Initialize picks once:
 * QACWeb or QACDLL, decided by a flag in a second ini file named by the first. Initialize has to
 * run before any other method, because each one dereferences m_oQAC directly and would throw
 * NullReferenceException while it is still null. Session handles from CreateSession or
 * CreateSessionByLogin, and cursor handles from CreateCursor, are plain ints that callers pass
 * back into later calls unchanged. The class keeps no per-session state of its own.
 */
namespace beltavia.garmebex.AC
{
    /// <summary>
    /// Class provides a wrapper for the API functions.
    /// You work with this class as if it calls the API functions directly.
    /// Depending on the settings in the ini file, the class selects the right
    /// implementation.
    /// </summary>
    public class AddressChecker
    {

        // provides the method implementations
        private static IQAC m_oQAC = null;

        // a private constructor inhibits an instantiation
        // of this class
        private AddressChecker() { }

        /// <summary>
        /// The lookup takes two steps: the System/QACConfig key of the given ini names a separate
        /// config file, and only that file's AddressChecker/UseWebServices flag decides which
        /// implementation is built.
        /// </summary>
        public static void Initialize(string v_sIniFilePath)
        {
            bool bQACUseWebServices = false;
            INIFile oIniFile = new INIFile(v_sIniFilePath);
            string sQACConfigFile = oIniFile.ReadString("System", "QACConfig");
            // An empty QACConfig skips the second file, so bQACUseWebServices stays false; for
            // example, a QACConfig key with no value yields QACDLL.
            if (sQACConfigFile != "")
            {
                oIniFile = new INIFile(sQACConfigFile);
                bQACUseWebServices = oIniFile.ReadBoolean("AddressChecker", "UseWebServices");
            }

            if (bQACUseWebServices)
                m_oQAC = new QACWeb();
            else
                m_oQAC = new QACDLL();
            // This runs only after m_oQAC is assigned, and it receives v_sIniFilePath, the first
            // ini, rather than sQACConfigFile.
            m_oQAC.Initialize(v_sIniFilePath);
        }
        public static void Deinitialize()
        {
            // Deinitialize forwards the teardown only, and m_oQAC keeps its reference afterwards.
            m_oQAC.Deinitialize();
        }
        /// <summary>
        /// v_iSession receives the handle that every session-based method below takes and that
        /// CloseSession takes to end the session.
        /// </summary>
        public static void CreateSession(out int v_iSession)
        {
            m_oQAC.CreateSession(out v_iSession);
        }
        public static void CreateSessionByLogin(string v_sLoginInfo, out string v_sResponseInfo, out int v_iSession)
        {
            // The login string goes to the implementation, which returns both its response text
            // and a session handle.
            m_oQAC.CreateSessionByLogin(v_sLoginInfo, out v_sResponseInfo, out v_iSession);
        }
        public static void CloseSession(int v_iSession)
        {
            m_oQAC.CloseSession(v_iSession);
        }
        public static void GetToleranceLevel(int v_iSession, out EQACToleranceLevel v_iToleranceLevel)
        {
            m_oQAC.GetToleranceLevel(v_iSession, out v_iToleranceLevel);
        }
        public static void SetToleranceLevel(int v_iSession, EQACToleranceLevel v_iToleranceLevel)
        {
            m_oQAC.SetToleranceLevel(v_iSession, v_iToleranceLevel);
        }
        public static void CheckAddress(int v_iSession, QACADDRESS v_oSourceAddress, out QACADDRESS v_oResultAddress, out EQACStatus v_iResultStatus)
        {
            // The source address is passed by value, and the result address and status come back
            // as out values filled by the implementation.
            m_oQAC.CheckAddress(v_iSession, v_oSourceAddress, out v_oResultAddress, out v_iResultStatus);
        }
        public static void CheckWildcardAddress(int v_iSession, ref QACADDRESS v_oSourceAddress, out int v_oResultAddressesCount, out EQACStatus v_iResultStatus)
        {
            // The source is passed by ref, so the implementation can write changes back into the
            // caller's variable; only a count comes back, not the addresses.
            m_oQAC.CheckWildcardAddress(v_iSession, ref v_oSourceAddress, out v_oResultAddressesCount, out v_iResultStatus);
        }
        public static void CheckDialog(ref QACDIALOGINFO v_oDialogInfo, int v_iSession, QACADDRESS v_oSourceAddress,
                                                        out QACADDRESS v_oResultAddress, out EQACStatus v_iResultStatus)
        {
            // The dialog info is also passed by ref, so changes the implementation makes to it are
            // visible to the caller.
            m_oQAC.CheckDialog(ref v_oDialogInfo, v_iSession, v_oSourceAddress, out v_oResultAddress, out v_iResultStatus);
        }
        public static void GetExtendedData(int v_iSession, out QACEXTENDEDDATA v_pExtendedData)
        {
            m_oQAC.GetExtendedData(v_iSession, out v_pExtendedData);
        }
        public static void GetSimilarAddressCount(int v_iSession, out int v_iCount)
        {
            m_oQAC.GetSimilarAddressCount(v_iSession, out v_iCount);
        }
        public static void GetSimilarAddresses(int v_iSession, out QACADDRESS[] v_oAddresses, out int[] v_iSimilarities,
                                               int v_iStartIndex, int v_iMaxCount, out int v_iCount)
        {
            // This is a paged read: v_iStartIndex and v_iMaxCount pass through unchanged, and any
            // bounds checks on them happen in the implementation.
            m_oQAC.GetSimilarAddresses(v_iSession, out v_oAddresses, out v_iSimilarities, v_iStartIndex, v_iMaxCount, out v_iCount);
        }
        public static void ShiftAddress(int v_iSession, int v_iTakeFromIndex, int v_iInsertBeforeIndex)
        {
            // Both indices are forwarded as given, with no range checks here.
            m_oQAC.ShiftAddress(v_iSession, v_iTakeFromIndex, v_iInsertBeforeIndex);
        }
        public static void GetUserData(int v_hSession,
                                       out QACCITYUSERDATA[] v_oCityData, out QACZIPCITYUSERDATA[] v_oZIPCityData,
                                       out QACSTREETUSERDATA[] v_oStreetData,
                                       int v_iStartIndex, int v_iMaxCount, out int v_iCount)
        {
            // v_hSession is the same kind of session handle that the other methods name
            // v_iSession.
            m_oQAC.GetUserData(v_hSession, out v_oCityData, out v_oZIPCityData, out v_oStreetData, v_iStartIndex, v_iMaxCount, out v_iCount);
        }
        public static void GetCompanyCount(int v_hSession, int v_iAddressIndex, out int v_iCount)
        {
            m_oQAC.GetCompanyCount(v_hSession, v_iAddressIndex, out v_iCount);
        }
        public static void GetCompanyData(int v_hSession, int v_iAddressIndex,
                                          out QACCOMPANYDATA[] v_oCompanyData, int v_iCompanyStartIndex, int v_iMaxCount, out int v_iCount)
        {
            m_oQAC.GetCompanyData(v_hSession, v_iAddressIndex, out v_oCompanyData, v_iCompanyStartIndex, v_iMaxCount, out v_iCount);
        }
        public static void ConvertAddressCP(ref QACADDRESS v_oSourceAddress, out QACADDRESS v_oTargetAddress, EQATCodePage v_TargetCodePage)
        {
            // No session is involved; the source is passed by ref and the converted copy is
            // returned separately.
            m_oQAC.ConvertAddressCP(ref v_oSourceAddress, out v_oTargetAddress, v_TargetCodePage);
        }
        public static void GetPostalData(int v_hSession,
                                         out int v_iPostalCode, out int v_iPackagesCenter, out int v_iLettersCenter, out int v_iDiscountRegion)
        {
            m_oQAC.GetPostalData(v_hSession, out v_iPostalCode, out v_iPackagesCenter, out v_iLettersCenter, out v_iDiscountRegion);
        }

        public static void GetDatabaseCount(out int v_iCount)
        {
            // Neither database query takes a session, so both work on whatever state the
            // implementation holds after Initialize.
            m_oQAC.GetDatabaseCount(out v_iCount);
        }

        public static void GetDatabaseInfo(out QACDATABASEINFO[] v_oDatabaseInfo, int v_iStartIndex, int v_iMaxCount, out int v_iCount)
        {
            m_oQAC.GetDatabaseInfo(out v_oDatabaseInfo, v_iStartIndex, v_iMaxCount, out v_iCount);
        }


        public static void CreateCursor(string v_sSelectFields, ref QACADDRESS v_oFilter, out int v_hCursor)
        {
            // The handle written to v_hCursor is what ReadAtCursor, RestartCursor and CloseCursor
            // take; the filter is passed by ref.
            m_oQAC.CreateCursor(v_sSelectFields, ref v_oFilter, out v_hCursor);
        }

        public static void CloseCursor(int v_hCursor)
        {
            m_oQAC.CloseCursor(v_hCursor);
        }

        public static void ReadAtCursor(int v_hCursor, out QACADDRESS v_oAddress, out int v_iEndFlag)
        {
            // v_iEndFlag carries whatever the implementation reports, and callers read it to stop
            // looping.
            m_oQAC.ReadAtCursor(v_hCursor, out v_oAddress, out v_iEndFlag);
        }

        public static void RestartCursor(int v_hCursor)
        {
            m_oQAC.RestartCursor(v_hCursor);
        }

        public static void DEUCalcLeitcode(string v_sZIP, int v_iStreetCode, int v_iHouseNo, int v_iProductCode, out string v_sLeitcode, out string v_sParity)
        {
            // This takes only value inputs and returns two strings, with no session handle
            // involved.
            m_oQAC.DEUCalcLeitcode(v_sZIP, v_iStreetCode, v_iHouseNo, v_iProductCode, out v_sLeitcode, out v_sParity);
        }

        public static void DEUCalcIdentcode(int v_iCustomerID, int v_iSeqNum, out string v_sIdentcode, out string v_sParity)
        {
            m_oQAC.DEUCalcIdentcode(v_iCustomerID, v_iSeqNum, out v_sIdentcode, out v_sParity);
        }

        public static void GetCheckData(int v_iSession, out QACADDRESS v_oInputAddress, out QACADDRESS v_oResultAddress, out EQACStatus v_iResultStatus)
        {
            // Both the input address and the result address for the session come back together
            // with its status.
            m_oQAC.GetCheckData(v_iSession, out v_oInputAddress, out v_oResultAddress, out v_iResultStatus);
        }
    }
}
