/*
 * Wraps the PhoneticHash library for one CRM organization's address database. It initializes the
 * library, checks this assembly's version against limits returned at login, indexes addresses,
 * searches for phonetic duplicates, and runs batch insert and batch indexing jobs. Most operations
 * open a session with the config name and login data given to the constructor and close it again.
 * Batch work is the exception: its session handles stay open in m_hSessions between the Begin and
 * End calls. DCInitialize must run first, because the config, index, search and batch methods
 * throw until it has. Addresses travel in and out as NamedArray records keyed by names such as
 * Addr1City or CompanyName, plus any extended field names read at initialization.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Reflection;
using beltavia.garmebex;
using beltavia.MsCrm.Core;
using beltavia.MsCrm.MsCrmInterop.CrmSdkWeb;
using beltavia.garmebex.PH;

namespace beltavia.MsCrm.MsCrmInterop
{
    /// <summary>
    /// Per-instance state: the initialized flag, the login response, the extended field names and
    /// the two batch session handles.
    /// </summary>
    [Obsolete("This class is obsolete since version 2.4.10060 and provided only for backward compatibility. Contact the developers for an updated SDK documentation.", false)]
    public class ClQDCWrapper
    {
        #region Private members

        protected bool m_bInitialized;
        /// <summary>
        /// -1 marks an unused slot in m_hSessions; the End, status and cancel methods compare
        /// against it.
        /// </summary>
        protected readonly int InvalidSessionHandle = -1;
        protected int m_iAddressesCount;
        /// <summary>
        /// Indexed by SessionHandle: slot 0 holds the batch insert session and slot 1 the batch
        /// indexing session. It is null before DCInitialize and after DCFinalize.
        /// </summary>
        protected int[] m_hSessions;
        public string m_sData = "";
        public string m_sDBConfigName = "";
        /// <summary>
        /// Extended field names read from the login session. It is null until DCInitialize and
        /// empty when validation was skipped. Only keys in this list are copied into or out of
        /// extended fields.
        /// </summary>
        private List<string> m_asExtFields;
        protected String m_sMSCRMVersion = "";
        /// <summary>
        /// Raw login response kept by DCInitialize and parsed by GetResponceValue; DCFinalize
        /// clears it.
        /// </summary>
        private string m_sResponse = string.Empty;

        #endregion

        public ClQDCWrapper(String sData, String sDBConfigCode)
        {
            m_bInitialized = false;
            m_sData = sData;
            // The stored name gets a DB_ prefix, so code ORG1 becomes DB_ORG1; every session and
            // config call uses this name.
            m_sDBConfigName = "DB_" + sDBConfigCode;
        }
        ~ClQDCWrapper()
        {
        }
        public List<String> ExtFields
        {
            get { return m_asExtFields; }
        }
        public String MSCRMVersion
        {
            get { return m_sMSCRMVersion; }
        }
        public int AddressesCount
        {
            get { return m_iAddressesCount; }
        }

        public void DCInitialize()
        {
            // Same as DCInitialize(true), so the version check against the login response runs.
            DCInitialize(true);
        }

        public void DCInitialize(bool v_bValidate)
        {
            // A second call while initialized does nothing: it neither validates again nor
            // re-reads the extended fields.
            if (!IsInitialized())
            {
                String sLibPath = "";
                // The library is pointed at QPH.ini in the directory named by the windir
                // environment variable, before any session is opened.
                sLibPath = Environment.GetEnvironmentVariable("windir");
                sLibPath += "\\QPH.ini";
                PhoneticHash.Initialize(sLibPath);

                if (v_bValidate)
                {
                    Version v = Assembly.GetExecutingAssembly().GetName().Version;
                    String sResponse;
                    Int32 hSession;
                    // This session is opened only to read the login response and the extended
                    // field list, and it is closed once both are read.
                    PhoneticHash.CreateSessionByConfigAndLogin(m_sDBConfigName, m_sData, out sResponse, out hSession);
                    m_sResponse = sResponse;
                    // An empty response counts as a failed check before any limit is parsed.
                    if (sResponse == "")
                    {
                        throw new Exception("Version check failed (20)!\nPossible cause: q.libraries PhoneticHash Stub version installed instead of Client version.");
                    }
                    // Fails when the assembly major version exceeds VersionLimit, or equals it
                    // with a higher minor version. With limits 2 and 4, version 2.4 passes while
                    // 2.5 and 3.0 fail.
                    if ((v.Major > GetIntResponceValue("VersionLimit")) ||
                        ((v.Major == GetIntResponceValue("VersionLimit")) && (v.Minor > GetIntResponceValue("SubversionLimit"))))
                    {
                        throw new Exception("Version check failed (25)!");
                    }
                    // The build limit is compared on its own, regardless of major and minor:
                    // version 2.3.900 against BuildLimit 800 fails here even when major and minor
                    // pass.
                    if (v.Build > GetIntResponceValue("BuildLimit"))
                    {
                        throw new Exception("Version check failed (26)!");
                    }
                    // Joins two response values with a dot, so 4 and 0 give 4.0; if both are
                    // missing the result is a lone dot.
                    m_sMSCRMVersion = GetResponceValue("MSCRMVersionLimit") + "." + GetResponceValue("MSCRMSubversionLimit");
                    // Stays 0 without validation; a missing or unparsable AddressesCount gives -1.
                    m_iAddressesCount = GetIntResponceValue("AddressesCount");
                    Int32 iExtendedFieldCount;
                    PhoneticHash.GetExtendedFieldCount(hSession, out iExtendedFieldCount);
                    m_asExtFields = new List<String>(iExtendedFieldCount);
                    for (Int32 i = 0; i < iExtendedFieldCount; i++)
                    {
                        String sFieldName;
                        PhoneticHash.GetExtendedFieldName(hSession, i, out sFieldName);
                        m_asExtFields.Add(sFieldName);
                    }
                    PhoneticHash.CloseSession(hSession);
                }
                else
                {
                    // Skipping validation leaves no extended fields, so indexing and searches
                    // ignore extended keys.
                    m_asExtFields = new List<string>();
                }

                // Two slots, one per SessionHandle value, both starting as unused.
                m_hSessions = new int[2];
                for (int i = 0; i < m_hSessions.Length; ++i)
                {
                    m_hSessions[i] = InvalidSessionHandle;
                }

                // Set last, so an exception during validation leaves the object uninitialized and
                // a later call tries again.
                m_bInitialized = true;
            }
        }

        /// <summary>
        /// Finds the first "Name:" in the response and returns the text up to the next newline. For
        /// "VersionLimit:2\nBuildLimit:800\n", VersionLimit gives "2". It returns an empty string
        /// when the name is absent, including before validation.
        /// </summary>
        public String GetResponceValue(String sValueName)
        {
            if (m_sResponse.IndexOf(sValueName + ":") < 0)
            {
                return "";
            }
            String sDelim = sValueName + ":";
            String sPre = m_sResponse.Substring(m_sResponse.IndexOf(sDelim) + sDelim.Length);
            return sPre.Substring(0, sPre.IndexOf("\n"));
        }
        private Int32 GetIntResponceValue(String sValueName)
        {
            // -1 is returned when the value is missing or not a whole number, because the
            // conversion error is swallowed. With VersionLimit missing, any non-negative major
            // version exceeds -1, so the check at (25) fails.
            Int32 iRetVal = -1;
            String sValue = GetResponceValue(sValueName);
            try
            {
                iRetVal = Convert.ToInt32(sValue);
            }
            catch (Exception)
            { }
            return iRetVal;
        }
        public Boolean IsInitialized()
        {
            return m_bInitialized;
        }
        public void DCFinalize()
        {
            m_sResponse = string.Empty;
            // Each open slot is closed through its End method, which still sees the object as
            // initialized. The flag is cleared only afterwards, because the End methods throw once
            // it is false.
            for (int i = 0; i < m_hSessions.Length; ++i)
            {
                if (this.m_hSessions[i] != InvalidSessionHandle)
                {
                    switch ((SessionHandle)i)
                    {
                        case SessionHandle.BatchIndexing:
                            {
                                EndBatchIndexing();
                                break;
                            }

                        case SessionHandle.BatchInsert:
                            {
                                EndBatchInsert();
                                break;
                            }

                        // Reached only if m_hSessions had more slots than SessionHandle has
                        // values.
                        default:
                            throw new Exception("Cannot close opened session: unknown session type.");
                    }
                }
            }
            m_hSessions = null;
            m_bInitialized = false;
        }

        #region Common

        /// <summary>
        /// The values double as indexes into m_hSessions.
        /// </summary>
        protected enum SessionHandle : int
        {
            BatchInsert = 0,
            BatchIndexing = 1
        };

        /// <summary>
        /// Copies the address fields into a QPHDBADDRESS and indexes it in the given session; the
        /// caller opens and closes that session.
        /// </summary>
        protected void IndexAddress(Int32 v_hSession,
                                    Int32 v_iObjectType, String v_sObjectId, Boolean v_bIsActive,
                                    EQPHDBIndexing v_iIndexingType,
                                    NamedArray v_oAddress)
        {
            QPHDBADDRESS qAddr;
            qAddr = new QPHDBADDRESS();
            qAddr.AddressType = v_iObjectType;
            // The object id must be text that Guid accepts; otherwise a FormatException is thrown
            // before anything is indexed.
            qAddr.AddressID = new Guid(v_sObjectId);
            if (v_bIsActive)
            {
                qAddr.AddressState = EQPHDBAddressState.ACTIVE;
            }
            else
            {
                qAddr.AddressState = EQPHDBAddressState.DEACTIVATED;
            }
            qAddr.Country = v_oAddress["Addr1Country"];
            qAddr.ZIP = v_oAddress["Addr1ZIP"];
            qAddr.City = v_oAddress["Addr1City"];
            qAddr.Street = v_oAddress["Addr1Street"];
            qAddr.CompanyName1 = v_oAddress["CompanyName"];
            qAddr.LastName = v_oAddress["PersonName"];
            // PersonName goes into LastName whole, with the same two flags the search query sets,
            // so indexed and searched names are handled alike.
            qAddr.Flags |= (EQPHDBAddressFlags.FULLNAME_IN_LASTNAME | EQPHDBAddressFlags.LASTNAME_FIRSTNAME_INVERSION);

            if (m_asExtFields.Count != 0)
            {
                for (int i = 0; i < v_oAddress.Count; ++i)
                {
                    // Only keys listed in m_asExtFields become extended fields; other keys are
                    // ignored.
                    if (m_asExtFields.Contains(v_oAddress.KeyOf(i)))
                    {
                        qAddr.ExtendedFields[v_oAddress.KeyOf(i)] = v_oAddress.GetValue(i);
                    }
                }
            }
            PhoneticHash.DBIndexAddress(v_hSession, v_iIndexingType, qAddr);
        }

        #endregion

        #region Indexing, search, uniqueness checks

        public void CreateDBConfig()
        {
            if (!IsInitialized())
            {
                throw new Exception("QDCWrapper: Object not initialized!");
            }

            // An already existing configuration is accepted silently, so the call can be repeated;
            // any other library error is rethrown.
            try
            {
                PhoneticHash.DBCreateDBConfig(m_sDBConfigName, "Configuration for MSCRM organization.");
            }
            catch (QATException ex)
            {
                if (ex.ErrorCode != EQATErrorCode.QPH_CONFIGURATION_ALREADY_EXISTS)
                {
                    throw;
                }
            }
        }

        public void DeleteDBConfig()
        {
            if (!IsInitialized())
            {
                throw new Exception("QDCWrapper: Object not initialized!");
            }
            PhoneticHash.DBDeleteDBConfig(m_sDBConfigName, true);
        }

        public void IndexAddress(Int32 v_iObjectType, String v_sObjectId, Boolean v_bIsActive, EQPHDBIndexing v_iIndexingType, NamedArray v_oAddress)
        {
            if (!IsInitialized())
            {
                throw new Exception("QDCWrapper: Object not initialized!");
            }
            Int32 hSession;
            String sResponse;
            // Each single index call opens its own session and closes it in finally, even when
            // indexing throws.
            PhoneticHash.CreateSessionByConfigAndLogin(m_sDBConfigName, m_sData, out sResponse, out hSession);
            try
            {
                IndexAddress(hSession, v_iObjectType, v_sObjectId, v_bIsActive, v_iIndexingType, v_oAddress);
            }
            finally
            {
                PhoneticHash.CloseSession(hSession);
            }
        }

        public void SearchDuplicatesIgnoreSecurity(Int32 v_iObjectType, Boolean v_bProcessInactive, bool v_bUseAdvancedSearch, NamedArray v_oAddress,
                    out NamedArray[] v_aAddresses, out int[] v_aSimilarities)
        {
            if (!IsInitialized())
            {
                throw new Exception("QDCWrapper: Object not initialized!");
            }

            // The out arrays start empty, so callers get zero-length results when every query
            // field is empty or nothing matches.
            Int32 iFoundAddresses = 0;
            v_aAddresses = new NamedArray[0];
            v_aSimilarities = new Int32[0];

            QPHDBADDRESS qAddr;

            //Init search query
            qAddr = new QPHDBADDRESS();
            // -1 from the caller is sent to the library as type 0.
            if (v_iObjectType == -1)
            {
                qAddr.AddressType = 0;
            }
            else
            {
                qAddr.AddressType = v_iObjectType;
            }
            qAddr.Country = v_oAddress["Addr1Country"];
            qAddr.ZIP = v_oAddress["Addr1ZIP"];
            qAddr.City = v_oAddress["Addr1City"];
            qAddr.Street = v_oAddress["Addr1Street"];
            qAddr.CompanyName1 = v_oAddress["CompanyName"];
            qAddr.LastName = v_oAddress["PersonName"];
            qAddr.Flags = EQPHDBAddressFlags.FULLNAME_IN_LASTNAME | EQPHDBAddressFlags.LASTNAME_FIRSTNAME_INVERSION;

            if (m_asExtFields.Count != 0)
            {
                for (int i = 0; i < v_oAddress.Count; ++i)
                {
                    if (m_asExtFields.Contains(v_oAddress.KeyOf(i)))
                    {
                        qAddr.ExtendedFields[v_oAddress.KeyOf(i)] = v_oAddress.GetValue(i);
                    }
                }
            }

            // The library is queried only when at least one name or address field has text.
            if ((qAddr.Country != "") || (qAddr.ZIP != "") || (qAddr.City != "") || (qAddr.Street != "") ||
                (qAddr.CompanyName1 != "") || (qAddr.LastName != "") || (qAddr.FirstName != ""))
            {
                String sResponse;
                Int32 hSession;
                PhoneticHash.CreateSessionByConfigAndLogin(m_sDBConfigName, m_sData, out sResponse, out hSession);
                try
                {
                    // Both searches use the same query and flags; only the duplicate search turns
                    // its invalid-query error into an empty result.
                    if (v_bUseAdvancedSearch)
                    {
                        PhoneticHash.DBAdvancedSearchAdr(hSession, EQPHDBSearchFalgs.NONE, qAddr, out iFoundAddresses);
                    }
                    else 	// Do not use advanced search - search duplicates
                    {
                        try
                        {
                            PhoneticHash.DBSearchDuplicatesAdr(hSession, EQPHDBSearchFalgs.NONE, qAddr, out iFoundAddresses);
                        } catch (QATException exc)
                        {
                            // This one error, matched by its message ignoring case, is read as no
                            // matches; other library errors propagate after the session is closed.
                            if (exc.Message.ToLower() == "server side error: invalid search query")
                            {
                                iFoundAddresses = 0;
                            } else
                            {
                                throw;
                            }
                        }
                    }

                    if (iFoundAddresses > 0)
                    {
                        QPHDBADDRESS[] addresses;
                        Int32[] similarities;
                        // Fetches iFoundAddresses records together with their similarity scores,
                        // in matching order.
                        PhoneticHash.DBGetAddresses(hSession, out addresses, out similarities, iFoundAddresses);

                        Int32 iAddressCount = 0;
                        // This first pass counts the active records so the output arrays can be
                        // sized exactly.
                        if (!v_bProcessInactive)
                        {
                            for (int iAddrIndex = 0; iAddrIndex < iFoundAddresses; iAddrIndex++)
                            {
                                if (addresses[iAddrIndex].AddressState == EQPHDBAddressState.ACTIVE)
                                {
                                    iAddressCount++;
                                }
                            }
                        }
                        else
                        {
                            iAddressCount = iFoundAddresses;
                        }
                        v_aAddresses = new NamedArray[iAddressCount];
                        v_aSimilarities = new Int32[iAddressCount];

                        Int32 iAddressIndex = 0;
                        // iAddrIndex walks the output while iAddressIndex walks the library
                        // results. For states active, deactivated, active with inactive records
                        // excluded: output 0 takes result 0, the while loop skips result 1, and
                        // output 1 takes result 2.
                        for (int iAddrIndex = 0; iAddrIndex < iAddressCount; iAddrIndex++)
                        {
                            if (!v_bProcessInactive)
                            {
                                // Skip all inactive addresses
                                while (addresses[iAddressIndex].AddressState != EQPHDBAddressState.ACTIVE)
                                {
                                    iAddressIndex++;
                                }
                            }
                            v_aAddresses[iAddrIndex] = new NamedArray();
                            v_aAddresses[iAddrIndex].Add("ObjectType", addresses[iAddressIndex].AddressType.ToString());
                            // ObjectId is written in braces, a form that new Guid accepts again in
                            // SearchDuplicatesSecurity.
                            v_aAddresses[iAddrIndex].Add("ObjectId", "{" + addresses[iAddressIndex].AddressID.ToString() + "}");
                            if (addresses[iAddressIndex].AddressState == EQPHDBAddressState.ACTIVE)
                            {
                                // StateCode is "0" for active records and empty for all others.
                                v_aAddresses[iAddrIndex].Add("StateCode", "0");
                            }
                            else
                            {
                                v_aAddresses[iAddrIndex].Add("StateCode", "");
                            }
                            v_aAddresses[iAddrIndex].Add("Addr1Country", addresses[iAddressIndex].Country);
                            v_aAddresses[iAddrIndex].Add("Addr1ZIP", addresses[iAddressIndex].ZIP);
                            v_aAddresses[iAddrIndex].Add("Addr1City", addresses[iAddressIndex].City);
                            // Street and House are joined with a space and trimmed, so an empty
                            // House leaves just the street.
                            v_aAddresses[iAddrIndex].Add("Addr1Street", (addresses[iAddressIndex].Street + " " + addresses[iAddressIndex].House).Trim());
                            v_aAddresses[iAddrIndex].Add("CompanyName", addresses[iAddressIndex].CompanyName1);
                            v_aAddresses[iAddrIndex].Add("LastName", addresses[iAddressIndex].LastName);
                            v_aAddresses[iAddrIndex].Add("FirstName", addresses[iAddressIndex].FirstName);
                            // PersonName rebuilds first plus last name; with FirstName empty and
                            // LastName Smith it is Smith.
                            v_aAddresses[iAddrIndex].Add("PersonName", (addresses[iAddressIndex].FirstName + " " + addresses[iAddressIndex].LastName).Trim());
                            // Every configured extended field is added, whether or not the query
                            // set it.
                            for (int j = 0; j < m_asExtFields.Count; j++)
                            {
                                v_aAddresses[iAddrIndex].Add(m_asExtFields[j], addresses[iAddressIndex].ExtendedFields[m_asExtFields[j]]);
                            }
                            // The score comes from the same source index, which keeps each score
                            // paired with its record.
                            v_aSimilarities[iAddrIndex] = similarities[iAddressIndex];
                            iAddressIndex++;
                        }
                    }
                }
                finally
                {
                    PhoneticHash.CloseSession(hSession);
                }
            }
        }

        public void SearchDuplicatesSecurity(CacheObjectsSetOrganization orgContext, CacheObjectsSetUser userContext, Int32 v_iObjectType, Boolean v_bProcessInactive, bool v_bUseAdvancedSearch, NamedArray v_oAddress,
                    out NamedArray[] v_aAddresses, out int[] v_aSimilarities)
        {
            NamedArray[] aAddresses;
            int[] aSimilarities;
            // Runs the unfiltered search, then keeps only the records the cached user can read,
            // preserving order and score pairing.
            SearchDuplicatesIgnoreSecurity(v_iObjectType, v_bProcessInactive, v_bUseAdvancedSearch, v_oAddress, out aAddresses, out aSimilarities);
            if (aAddresses.Length == 0)
            {
                v_aAddresses = new NamedArray[0];
                v_aSimilarities = new int[0];
                return;
            }
            var idsToInclude = new List<int>(aAddresses.Length);
            for (int i = 0; i < aAddresses.Length; i++)
            {
                var objId = aAddresses[i]["ObjectId"];
                // ObjectType and ObjectId come back from the search as text, so they are parsed
                // here. The type code selects the entity wrapper from the organization cache.
                var objType = int.Parse(aAddresses[i]["ObjectType"]);
                CrmObject crmObj = orgContext.GetCrmObjectWrapper(objType);
                // check rights to record
                AccessRights ar = crmObj.GetAccessRights(new Guid(objId), userContext.User.Id);
                // A record is kept only when ReadAccess is among its rights bits.
                if (Common.BitFlags.Test((int)ar, (int)AccessRights.ReadAccess))
                {
                    idsToInclude.Add(i);
                }
            }
            // idsToInclude holds source positions: [0, 2] copies records 0 and 2 and their scores
            // into slots 0 and 1.
            v_aAddresses = new NamedArray[idsToInclude.Count];
            v_aSimilarities = new int[idsToInclude.Count];
            for (int i = 0; i < idsToInclude.Count; i++)
            {
                v_aAddresses[i] = aAddresses[idsToInclude[i]];
                v_aSimilarities[i] = aSimilarities[idsToInclude[i]];
            }
        }

        public void SearchDuplicatesSecurity(CRMObjectManager v_oObjMan, Int32 v_iObjectType, Boolean v_bProcessInactive, bool v_bUseAdvancedSearch, NamedArray v_oAddress,
                    out NamedArray[] v_aAddresses, out int[] v_aSimilarities)
        {
            NamedArray[] aAddresses;
            int[] aSimilarities;
            // Filters like the cache-based overload, but asks the CRM web service for the object
            // manager's user. That takes one call per record, or two for a customer address.
            SearchDuplicatesIgnoreSecurity(v_iObjectType, v_bProcessInactive, v_bUseAdvancedSearch, v_oAddress, out aAddresses, out aSimilarities);
            var idsToInclude = new List<int>(aAddresses.Length);
            for (int i = 0; i < aAddresses.Length; i++)
            {
                // check the manager's user's rights to the record (to its parent for a customer address), as MsCrmFilters.ByAccessRights does
                var objId = new Guid(aAddresses[i]["ObjectId"]);
                // The numeric type code indexes ObjectsName to get the entity name the service
                // expects.
                var objType = v_oObjMan.ObjectsName[int.Parse(aAddresses[i]["ObjectType"])];
                // Only parentid is retrieved; its value and type replace the id and entity name in
                // the access request.
                if (objType == EntityName.customeraddress.ToString())
                {
                    customeraddress child = (customeraddress)v_oObjMan.CrmService.Retrieve(objType, objId, new ColumnSet() { Attributes = new string[] { "parentid" } });
                    objId = child.parentid.Value;
                    objType = child.parentid.type;
                }
                var req = new RetrievePrincipalAccessRequest() { Principal = new SecurityPrincipal() { Type = SecurityPrincipalType.User, PrincipalId = v_oObjMan.CrmUser.Id },
                                                                 Target = new TargetOwnedDynamic() { EntityName = objType, EntityId = objId } };
                AccessRights ar = ((RetrievePrincipalAccessResponse)v_oObjMan.CrmService.Execute(req)).AccessRights;
                if (Common.BitFlags.Test((int)ar, (int)AccessRights.ReadAccess))
                {
                    idsToInclude.Add(i);
                }
            }
            // An empty search result yields empty arrays without any service call.
            v_aAddresses = idsToInclude.Select(i => aAddresses[i]).ToArray();
            v_aSimilarities = idsToInclude.Select(i => aSimilarities[i]).ToArray();
        }

        #endregion

        #region Batch methods
        public void BeginBatchInsert()
        {
            if (!IsInitialized())
            {
                throw new Exception("QDCWrapper: Object not initialized!");
            }

            Int32 hSession;
            String sResponse;
            PhoneticHash.CreateSessionByConfigAndLogin(m_sDBConfigName, m_sData, out sResponse, out hSession);

            // The handle is stored before the batch starts, so the catch can close it and free the
            // slot if starting fails.
            m_hSessions[(int)SessionHandle.BatchInsert] = hSession;
            try
            {
                PhoneticHash.DBBeginBatchInsert(hSession);
            }
            catch
            {
                PhoneticHash.CloseSession(hSession);
                m_hSessions[(int)SessionHandle.BatchInsert] = InvalidSessionHandle;

                throw;
            }
        }

        public void EndBatchInsert()
        {
            if (!IsInitialized())
            {
                throw new Exception("QDCWrapper: Object not initialized!");
            }
            // Ending when no batch insert is open does nothing.
            if (m_hSessions[(int)SessionHandle.BatchInsert] == InvalidSessionHandle)
            {
                return;
            }

            try
            {
                PhoneticHash.DBEndBatchInsert(m_hSessions[(int)SessionHandle.BatchInsert]);
            }
            catch
            {
                throw;
            }
            finally
            {
                // The session is closed and the slot freed in finally, so both happen even when
                // ending the batch throws.
                PhoneticHash.CloseSession(m_hSessions[(int)SessionHandle.BatchInsert]);
                m_hSessions[(int)SessionHandle.BatchInsert] = InvalidSessionHandle;
            }
        }

        public void BatchInsert(Int32 v_iObjectType, String v_sObjectId, Boolean v_bIsActive, NamedArray v_oAddress)
        {
            if (!IsInitialized())
            {
                throw new Exception("QDCWrapper: Object not initialized!");
            }
            if (m_hSessions[(int)SessionHandle.BatchInsert] == InvalidSessionHandle)
            {
                throw new Exception("Try to call BatchInsert() before BeginBatchInsert().");
            }
            try
            {
                // Indexes into the long-lived batch session using BATCH_INSERT indexing.
                IndexAddress(m_hSessions[(int)SessionHandle.BatchInsert], v_iObjectType, v_sObjectId, v_bIsActive, EQPHDBIndexing.BATCH_INSERT, v_oAddress);
            }
            catch
            {
                // A failed insert ends the batch and closes its session before rethrowing, so the
                // next BatchInsert throws the not-begun error until BeginBatchInsert runs again.
                EndBatchInsert();
                throw;
            }
        }

        public void BeginBatchIndexing()
        {
            if (!IsInitialized())
            {
                throw new Exception("QDCWrapper: Object not initialized!");
            }

            Int32 hSession;
            String sResponse;
            PhoneticHash.CreateSessionByConfigAndLogin(m_sDBConfigName, m_sData, out sResponse, out hSession);

            // Stored first, as in BeginBatchInsert, so a failing start can close the session and
            // free the slot.
            m_hSessions[(int)SessionHandle.BatchIndexing] = hSession;
            try
            {
                PhoneticHash.DBRunBatchIndexing(hSession);
            }
            catch
            {
                PhoneticHash.CloseSession(hSession);
                m_hSessions[(int)SessionHandle.BatchIndexing] = InvalidSessionHandle;

                throw;
            }
        }

        public void EndBatchIndexing()
        {
            if (!IsInitialized())
            {
                throw new Exception("QDCWrapper: Object not initialized!");
            }
            if (m_hSessions[(int)SessionHandle.BatchIndexing] == InvalidSessionHandle)
            {
                return;
            }

            // Only the session is closed; unlike EndBatchInsert, no library end call is made
            // first.
            PhoneticHash.CloseSession(m_hSessions[(int)SessionHandle.BatchIndexing]);
            m_hSessions[(int)SessionHandle.BatchIndexing] = InvalidSessionHandle;
        }

        public EQPHDBBatchStatus GetBatchStatus()
        {
            if (!IsInitialized())
            {
                throw new Exception("QDCWrapper: Object not initialized!");
            }

            Boolean bOpen = false;
            int hSession = InvalidSessionHandle;

            // Reuses the first open batch session, insert before indexing by slot order. Only when
            // none is open is a temporary session created, and that one is closed in finally.
            foreach(int sh in m_hSessions)
            {
                if (sh != InvalidSessionHandle)
                {
                    hSession = sh;
                    break;
                }
            }

            if (hSession == InvalidSessionHandle)
            {
                String sResponse;
                PhoneticHash.CreateSessionByConfigAndLogin(m_sDBConfigName, m_sData, out sResponse, out hSession);
                bOpen = true;
            }
            try
            {
                // NO_BATCH is only the local default; the library call sets the value that is
                // returned.
                EQPHDBBatchStatus oStatus = EQPHDBBatchStatus.NO_BATCH;
                PhoneticHash.DBGetBatchStatus(hSession, out oStatus);
                return oStatus;
            }
            finally
            {
                if (bOpen)
                {
                    PhoneticHash.CloseSession(hSession);
                }
            }
        }

        public int GetBatchIndexingProgress()
        {
            if (!IsInitialized())
            {
                throw new Exception("QDCWrapper: Object not initialized!");
            }

            Boolean bOpen = false;
            int hSession = InvalidSessionHandle;

            // Chooses the session as GetBatchStatus does: an open batch session if there is one,
            // otherwise a temporary one.
            foreach (int sh in m_hSessions)
            {
                if (sh != InvalidSessionHandle)
                {
                    hSession = sh;
                    break;
                }
            }

            if (hSession == InvalidSessionHandle)
            {
                String sResponse;
                PhoneticHash.CreateSessionByConfigAndLogin(m_sDBConfigName, m_sData, out sResponse, out hSession);
                bOpen = true;
            }
            try
            {
                int iProgress;
                PhoneticHash.DBGetBatchIndexingProgress(hSession, out iProgress);
                return iProgress;
            }
            finally
            {
                if (bOpen)
                {
                    PhoneticHash.CloseSession(hSession);
                }
            }
        }

        public void DBCancelBatch()
        {
            if (!IsInitialized())
            {
                throw new Exception("QDCWrapper: Object not initialized!");
            }

            int hSession = InvalidSessionHandle;
            foreach (int sh in m_hSessions)
            {
                if (sh != InvalidSessionHandle)
                {
                    hSession = sh;
                    break;
                }
            }
            // With no batch session open there is nothing to cancel, so the call returns quietly.
            if (hSession == InvalidSessionHandle)
            {
                return;
            }
            // The handle stays recorded, so the matching End method or DCFinalize still closes the
            // session.
            PhoneticHash.DBCancelBatch(hSession);
        }

        #endregion
    }
}
