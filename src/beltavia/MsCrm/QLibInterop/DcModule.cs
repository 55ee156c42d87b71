using System;
using System.Collections.Generic;
using System.Reflection;
using beltavia.MsCrm.Core;
using beltavia.garmebex.PH;
using beltavia.garmebex;

namespace beltavia.MsCrm.QLibInterop
{
    /// <summary>
    /// Represents the q.DuplicateCheck module wrapper
    /// </summary>
    public sealed class DcModule : ModuleBase
    {
        #region Fields

        /// <summary>
        /// Stays null when the constructor gets a null or empty organization name; session creation
        /// then logs in without a database config, and the config create and delete calls receive
        /// null.
        /// </summary>
        private readonly string _csDbConfigName;

        private readonly DcExtFieldsList _coExtFildsList;

        private SessionHandle _oBIndexingSession;

        private SessionHandle _oBInsertingSession;

        private bool _bBIndexingStarted;

        private bool _bBInsertingStarted;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Creates new DcModule instance
        /// </summary>
        /// <param name="orgName">Organization name</param>
        public DcModule(string orgName)
            : base(ModId.DC, "DC", "DuplicateChecker")
        {
            if (!string.IsNullOrEmpty(orgName))
            {
                // Example: organization "Contoso" gives the config name "DB_Contoso".
                _csDbConfigName = string.Format("DB_{0}", orgName);
            }

            _coExtFildsList = new DcExtFieldsList();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Object indexing count limit
        /// </summary>
        public int AddressCountLimit
        {
            // Set only from the server response during initialization, under the "AddressesCount"
            // key.
            get;
            set;
        }

        /// <summary>
        /// Returns collection of extended fields
        /// </summary>
        public DcExtFieldsList ExtFields
        {
            get
            {
                return _coExtFildsList;
            }
        }

        #endregion Properties

        #region Methods

        #region Core module methods overriding

        internal override void OnCloseSessionRequest(int session)
        {
            PhoneticHash.CloseSession(session);
        }

        internal override void OnCreateSessionRequest(string licData, out string response, out int session)
        {
            // With no organization name there is no config name, so the session is opened by login
            // alone.
            if (string.IsNullOrEmpty(_csDbConfigName))
            {
                PhoneticHash.CreateSessionByLogin(licData, out response, out session);
            }
            else
            {
                PhoneticHash.CreateSessionByConfigAndLogin(_csDbConfigName, licData, out response, out session);
            }
        }

        internal override void OnInitialize(string iniPath, string licData, double crmVersion, out bool isEnabled)
        {
            // The library must be initialized before any session can be locked, so this call has
            // to come first.
            PhoneticHash.Initialize(iniPath);

            // The session is locked before reading ServerResponse, so the limit and the enabled
            // flag are read only after the server has answered.
            using (SessionHandle mySession = LockSessionUncheckable(null))
            {
                AddressCountLimit = QServerResponse.GetIntValue(ServerResponse, "AddressesCount");

                // The module is enabled only when the server response holds a true value under
                // this module's own code.
                isEnabled = Common.Convert.ObjectToBool(QServerResponse.GetStringValue(ServerResponse, ModuleCode));

                int iFieldCount;
                PhoneticHash.GetExtendedFieldCount((int)mySession, out iFieldCount);
                // Extended field names are read by index from 0 to the count minus 1. Each call to
                // OnInitialize appends to the same list, so initializing twice would add every
                // name again.
                for (int i = 0; i < iFieldCount; i++)
                {
                    string fieldName;
                    PhoneticHash.GetExtendedFieldName((int)mySession, i, out fieldName);
                    _coExtFildsList.Add(fieldName);
                }
            }
        }

        internal override void OnValidateSessionRequest(int session, out bool isValid)
        {
            // Q.DC doesn't require additional session validation
            // By default returns that session is valid
            isValid = true;
        }

        #endregion Core module methods overriding

        // Low-level

        private void IndexAddress(SessionHandle session, int objType, Guid objId, QPHDBADDRESS obj, EQPHDBIndexing indexingType, bool isActive)
        {
            CheckIsInitializedAndEnabled();
            CheckSessionHandle(session);

            // Every indexing mode, delete included, needs a real object id; an empty Guid is
            // rejected before the library is called.
            if (objId == Guid.Empty)
            {
                throw new QCrmArgumentException(MethodBase.GetCurrentMethod(), "objId");
            }

            // The id, type and state passed as arguments always overwrite whatever the caller put
            // into obj.
            obj.AddressID = objId;
            obj.AddressType = objType;
            obj.AddressState = isActive ? EQPHDBAddressState.ACTIVE : EQPHDBAddressState.DEACTIVATED;

            try
            {
                PhoneticHash.DBIndexAddress((int)session, indexingType, obj);
            }
            catch (QATException ex)
            {
                // Low-level Q.Lib exception
                throw new QCrmQLibException("Index address error", ex, ModuleId);
            }
        }

        /// <summary>
        /// Never throws. Every failure, including the initialization and session checks, is
        /// returned as an error result carrying the module id.
        /// </summary>
        private DcProcessingResult SearchDuplicates(SessionHandle session, int objType, Guid objId, QPHDBADDRESS obj, bool includeInactive, bool useAS)
        {
            try
            {
                CheckIsInitializedAndEnabled();
                CheckSessionHandle(session);

                // An empty objId keeps any id already in obj, so a search can be made for an
                // address that has not been indexed yet.
                if (objId != Guid.Empty)
                {
                    obj.AddressID = objId;
                }

                // An object type of -1 is searched as type 0.
                obj.AddressType = (objType == -1) ? 0 : objType;

                string sFirstName = obj.FirstName ?? "";
                string sLastName = obj.LastName ?? "";

                // Only a last name and no first name means the whole name sits in LastName. The
                // flag is set only when the address type is not 2.
                if (sFirstName.Length == 0 && sLastName.Length > 0)
                {
                    if (obj.AddressType != 2)
                    {
                        obj.Flags |= EQPHDBAddressFlags.FULLNAME_IN_LASTNAME;
                    }
                }

                int addrCount;

                if (useAS)
                {
                    // The input address itself is left out of the hits, so a record never matches
                    // itself.
                    PhoneticHash.DBAdvancedSearchAdr((int)session, EQPHDBSearchFalgs.EXCLUDE_INPUT_ADDRESS, obj, out addrCount);
                }
                else
                {
                    PhoneticHash.DBSearchDuplicatesAdr((int)session, EQPHDBSearchFalgs.EXCLUDE_INPUT_ADDRESS, obj, out addrCount);
                }

                // No hits gives an empty, non-error result without calling DBGetAddresses.
                if (addrCount == 0)
                {
                    return new DcProcessingResult();
                }

                QPHDBADDRESS[] aoAddresses;
                int[] aiSimilarities;

                PhoneticHash.DBGetAddresses((int)session, out aoAddresses, out aiSimilarities, addrCount);

                var similarities = new List<DcSimilarObject>(aoAddresses.Length);
                for (int i = 0; i < aoAddresses.Length; i++)
                {
                    // Deactivated hits are dropped unless includeInactive is true, so the result
                    // can hold fewer items than addrCount.
                    if (aoAddresses[i].AddressState != EQPHDBAddressState.DEACTIVATED || includeInactive)
                    {
                        similarities.Add(new DcSimilarObject(aoAddresses[i], aiSimilarities[i]));
                    }
                }

                return new DcProcessingResult(similarities.ToArray());
            }
            catch (QATException ex)
            {
                var exDcProcException = new QCrmQLibException("Error occured while processing q.DuplicateCheck request", ex, ModuleId);
                return new DcProcessingResult((int)ModuleId, exDcProcException);
            }
            catch (Exception ex)
            {
                return new DcProcessingResult((int)ModuleId, ex);
            }
        }

        /// <summary>
        /// Specifies string fields tolerance level
        /// </summary>
        /// <param name="session">Handle to q.Duplicate check session</param>
        /// <param name="fields">Fields list for tolerance level setting</param>
        /// <param name="tolerances">Tolerance levels</param>
        public void Action_SetFieldTolerance(int session, string[] fields, EQPHDBToleranceLevel[] tolerances)
        {
            // Both arrays must be non-empty and the same length, because each field is paired by
            // position with the tolerance at the same index.
            if (fields == null || fields.Length == 0)
            {
                throw new QCrmArgumentException("Value can not be null or empty.", MethodBase.GetCurrentMethod(), "fields");
            }

            if (tolerances == null || tolerances.Length == 0)
            {
                throw new QCrmArgumentException("Value can not be null or empty.", MethodBase.GetCurrentMethod(), "tolerances");
            }

            if (fields.Length != tolerances.Length)
            {
                throw new QCrmArgumentException("fields.Length != tolerances.Length", MethodBase.GetCurrentMethod(), "fields, tolerances");
            }

            CheckIsInitializedAndEnabled();

            try
            {
                // The tolerances are applied only to the "AdvancedSearch" profile, which
                // InteractiveSearchDuplicates uses through useAS. The -1 argument is passed
                // through as it stands.
                PhoneticHash.DBSetFieldsTolerances(session, -1, "AdvancedSearch", fields, tolerances);
            }
            catch (QATException ex)
            {
                throw new QCrmQLibException("Can not set field tolerance level", ex, ModuleId);
            }
        }

        /// <summary>
        /// Specifies string field tolerance level
        /// </summary>
        /// <param name="session">Handle to q.Duplicate check session</param>
        /// <param name="field">Field name</param>
        /// <param name="tolerance">Tolerance level</param>
        public void Action_SetFieldTolerance(int session, string field, EQPHDBToleranceLevel tolerance)
        {
            Action_SetFieldTolerance(session, new[] { field }, new[] { tolerance });
        }

        /// <summary>
        /// Specifies tolerance level
        /// </summary>
        /// <param name="session">Handle to q.Duplicate check session</param>
        /// <param name="tolerance">Tolerance level</param>
        public void Action_SetToleranceLevel(int session, EQPHDBToleranceLevel tolerance)
        {
            CheckIsInitializedAndEnabled();

            try
            {
                PhoneticHash.DBSetToleranceLevel(session, tolerance);
            }
            catch (QATException ex)
            {
                throw new QCrmQLibException("Can not set tolerance level", ex, ModuleId);
            }
        }

        /// <summary>
        /// Build an address record based on input fields.
        /// </summary>
        /// <param name="fields">Named array  to build address from</param>
        /// <param name="addrNo">
        ///     Address number.
        ///     Value is QLibrariesInterop.PH.
        ///     -1   Ignore /AddrN/ fields.
        ///      1   Values are taken from primary address fields.
        ///      2   Values are taken from secondary address fields.
        /// </param>
        /// <returns>Phonetic Hash address object</returns>
        public QPHDBADDRESS CombineRecord(NamedArray fields, int addrNo)
        {
            // Only NONE, ADDR1 and ADDR2 are accepted. NONE reads unprefixed keys; the others read
            // keys prefixed "Addr1" or "Addr2", for example "Addr2City".
            if (addrNo != (int)EQPHDBAddress.NONE &&
                addrNo != (int)EQPHDBAddress.ADDR1 &&
                addrNo != (int)EQPHDBAddress.ADDR2)
            {
                throw new QCrmArgumentException(MethodBase.GetCurrentMethod(), "addrNo");
            }

            QPHDBADDRESS coResultAddress = new QPHDBADDRESS();

            string csPrefix = (addrNo == (int)EQPHDBAddress.NONE) ? string.Empty : string.Format("Addr{0}", addrNo);

            // ObjectType
            if (fields.IndexOf("ObjectType") != -1)
            {
                // A key that is missing or empty leaves the default value; a value that is not an
                // integer makes int.Parse throw.
                if (!string.IsNullOrEmpty(fields["ObjectType"]))
                {
                    coResultAddress.AddressType = int.Parse(fields["ObjectType"]);
                }
            }

            // ObjectId, AddressID
            if (fields.IndexOf("ObjectId") != -1)
            {
                if (!string.IsNullOrEmpty(fields["ObjectId"]))
                {
                    // Throws FormatException if the text is not in a Guid format.
                    coResultAddress.AddressID = new Guid(fields["ObjectId"]);
                }
            }

            // StateCode, AddressState
            if (fields.IndexOf("StateCode") != -1)
            {
                // Empty, "0" and "active" (in any case) leave the default state. Any other value,
                // such as "1" or "inactive", marks the address DEACTIVATED.
                if (!string.IsNullOrEmpty(fields["StateCode"]) && fields["StateCode"] != "0" && fields["StateCode"].ToLower() != "active")
                {
                    coResultAddress.AddressState = EQPHDBAddressState.DEACTIVATED;
                }
            }

            // CompanyName
            coResultAddress.CompanyName = fields["CompanyName"];
            coResultAddress.CompanyName1 = coResultAddress.CompanyName;

            // PersonName, FirstName and LastName
            bool bPnExist = !string.IsNullOrEmpty(fields["PersonName"]);
            bool bFnExist = !string.IsNullOrEmpty(fields["FirstName"]);
            bool bLnExist = !string.IsNullOrEmpty(fields["LastName"]);

            // FirstName and LastName take priority; PersonName is used only when both are empty,
            // and then goes into LastName as the full name.
            if (bFnExist || bLnExist)
            {
                if (bFnExist)
                {
                    coResultAddress.FirstName = fields["FirstName"];
                }
                if (bLnExist)
                {
                    coResultAddress.LastName = fields["LastName"];
                }
            }
            else if (bPnExist)
            {
                coResultAddress.LastName = fields["PersonName"];
            }

            // Country
            coResultAddress.Country = fields[string.Format("{0}Country", csPrefix)];

            // ZIP
            coResultAddress.ZIP = fields[string.Format("{0}ZIP", csPrefix)];

            // City
            coResultAddress.City = fields[string.Format("{0}City", csPrefix)];

            // Street
            coResultAddress.Street = fields[string.Format("{0}Street", csPrefix)];

            // Ext fields
            foreach (string fName in _coExtFildsList)
            {
                // Only extended fields whose key is present are copied, so an absent key does not
                // overwrite the field with an empty value.
                if (fields.IndexOf(fName) != -1)
                {
                    coResultAddress.ExtendedFields[fName] = fields[fName];
                }
            }

            return coResultAddress;
        }

        /// <summary>
        /// Build address records based on input fields.
        /// </summary>
        /// <param name="fields">Named array to build address(es) from</param>
        /// <returns>Array of phonetic hash addresses</returns>
        /// <remarks>The first returned record is a primary record with /AddrN/ fields, the second one is secondary, built on the /NameRecord/ base.</remarks>
        public QPHDBADDRESS[] CombineRecord(NamedArray fields)
        {
            // Index 0 is built from the "Addr1" keys and index 1 from the "Addr2" keys. Name,
            // company, id and state are taken from the same unprefixed keys in both.
            return new[] { CombineRecord(fields, 1), CombineRecord(fields, 2) };
        }

        /// <summary>
        /// Creates the database configuration
        /// </summary>
        public void CreateDbConfig()
        {
            CheckIsInitializedAndEnabled();

            try
            {
                PhoneticHash.DBCreateDBConfig(_csDbConfigName, "q.address for Microsoft CRM configuration.");
            }
            catch (QATException ex)
            {
                // A config that already exists counts as success, so calling this more than once
                // does no harm.
                if (ex.ErrorCode == EQATErrorCode.QPH_CONFIGURATION_ALREADY_EXISTS) return;

                throw new QCrmQLibException(string.Format("Can not create {0} database config", ModuleName), ex, ModuleId);
            }
        }

        /// <summary>
        /// Asynchronously inserts an address into database
        /// </summary>
        /// <param name="objType">CRM account object type</param>
        /// <param name="objId">CRM account object id</param>
        /// <param name="obj">An address to index</param>
        /// <param name="isActive">Whether address is active</param>
        /// <exception cref="QCrmInvalidOpException">Batch indexing is not started</exception>
        /// <exception cref="QCrmQLibException">An error occured while indexing</exception>
        /// <remarks>
        /// Only one thread can index objects at a time.
        /// </remarks>
        public void BatchInsertAddress(int objType, Guid objId, QPHDBADDRESS obj, bool isActive)
        {
            CheckIsInitializedAndEnabled();

            // Holding SyncObj lets only one thread use the single shared batch insert session at a
            // time.
            lock (SyncObj)
            {
                if (!_bBInsertingStarted)
                {
                    throw new QCrmInvalidOpException("Batch insert address error", "Batch inserting is not started");
                }

                IndexAddress(_oBInsertingSession, objType, objId, obj, EQPHDBIndexing.BATCH_INSERT, isActive);
            }
        }

        /// <summary>
        /// preAction runs on the caller's session before the search, for example to set tolerances.
        /// Unlike the interactive search, this uses the plain duplicate search rather than the
        /// advanced one.
        /// </summary>
        public DcProcessingResult BatchSearchDuplicates(SessionHandle session, int objType, Guid objId, QPHDBADDRESS obj, bool includeInactive, SearchDuplicatesPreAction preAction = null)
        {
            if (preAction != null)
            {
                preAction((int)session);
            }

            return SearchDuplicates(session, objType, objId, obj, includeInactive, false);
        }

        /// <summary>
        /// Starts batch indexing
        /// </summary>
        /// <exception cref="QCrmInvalidOpException">Indexing already started</exception>
        /// <exception cref="QCrmQLibException">Can not start indexing</exception>
        public void BeginBatchIndexing()
        {
            CheckIsInitializedAndEnabled();

            lock (SyncObj)
            {
                if (_bBIndexingStarted)
                {
                    throw new QCrmInvalidOpException("Can not start batch indexing", "Batch indexing already started");
                }

                // The session handle is kept until EndBatchIndexing, so one session lasts for the
                // whole batch.
                _oBIndexingSession = LockSession("40E1B89A-06D2-4030-81C4-B73B50D6113C");

                try
                {
                    PhoneticHash.DBRunBatchIndexing((int)_oBIndexingSession);
                }
                catch (QATException ex)
                {
                    // If the start fails, the session is released and the flag stays false, so
                    // BeginBatchIndexing can be called again. Errors from the unlock are ignored
                    // so the original error is the one thrown.
                    try
                    {
                        _oBIndexingSession.Unlock();
                    }
                    catch
                    {
                    }
                    throw new QCrmQLibException("Can not start batch indexing", ex, ModuleId);
                }

                _bBIndexingStarted = true;
            }
        }

        /// <summary>
        /// Starts batch inserting
        /// </summary>
        /// <exception cref="QCrmInvalidOpException">Batch insert already is running</exception>
        /// <exception cref="QCrmQLibException">Can not start batch insert</exception>
        public void BeginBatchInserting()
        {
            CheckIsInitializedAndEnabled();

            lock (SyncObj)
            {
                if (_bBInsertingStarted)
                {
                    throw new QCrmInvalidOpException("Can not start batch inserting", "Batch inserting already started");
                }

                // The session is held in a field until EndBatchInserting unlocks it.
                _oBInsertingSession = LockSession("40E1B89A-06D2-4030-81C4-B73B50D6113C");

                try
                {
                    PhoneticHash.DBBeginBatchInsert((int)_oBInsertingSession);
                }
                catch (QATException ex)
                {
                    try
                    {
                        _oBInsertingSession.Unlock();
                    }
                    catch
                    {
                    }
                    throw new QCrmQLibException("Can not start batch inserting", ex, ModuleId);
                }

                _bBInsertingStarted = true;
            }
        }

        /// <summary>
        /// Removes an account address from database
        /// </summary>
        /// <param name="objType">CRM account object type</param>
        /// <param name="objId">CRM account object id</param>
        public void DeleteAddress(int objType, Guid objId)
        {
            CheckIsInitializedAndEnabled();

            using (SessionHandle coSession = LockSession("40E1B89A-06D2-4030-81C4-B73B50D6113C"))
            {
                // A delete needs only the id and type, so an empty address record is sent.
                IndexAddress(coSession, objType, objId, new QPHDBADDRESS(), EQPHDBIndexing.DELETE, true);
            }
        }

        /// <summary>
        /// Deletes the database configuration
        /// </summary>
        public void DeleteDbConfig()
        {
            CheckIsInitializedAndEnabled();

            try
            {
                PhoneticHash.DBDeleteDBConfig(_csDbConfigName, true);
            }
            catch (QATException ex)
            {
                throw new QCrmQLibException(string.Format("Can not delete {0} database config", ModuleName), ex, ModuleId);
            }
        }

        /// <summary>
        /// Stops batch indexing
        /// </summary>
        /// <exception cref="QCrmInvalidOpException">Indexing is not started</exception>
        /// <exception cref="QCrmQLibException">Can not stop indexing</exception>
        public void EndBatchIndexing()
        {
            CheckIsInitializedAndEnabled();

            lock (SyncObj)
            {
                if (!_bBIndexingStarted)
                {
                    throw new QCrmInvalidOpException("Can not stop batch indexing", "Batch inxexing is not started");
                }

                try
                {
                    // The batch is cancelled only if it has not reached 100 percent.
                    // GetBatchIndexingProgress takes SyncObj again; the lock is re-entrant for the
                    // same thread, so this does not deadlock.
                    if (GetBatchIndexingProgress() != 100)
                    {
                        PhoneticHash.DBCancelBatch((int)_oBIndexingSession);
                    }
                }
                catch (QATException ex)
                {
                    throw new QCrmQLibException("Can not stop batch indexing", ex, ModuleId);
                }
                finally
                {
                    // The session is unlocked and the flag cleared even when the cancel throws, so
                    // a new batch can always be started afterwards.
                    try
                    {
                        _oBIndexingSession.Unlock();
                    }
                    catch
                    {
                    }
                    _bBIndexingStarted = false;
                }
            }
        }

        /// <summary>
        /// Stops batch inserting
        /// </summary>
        /// <exception cref="QCrmInvalidOpException">Batch inserting is not started</exception>
        /// <exception cref="QCrmQLibException">Can not stop batch insert</exception>
        public void EndBatchInserting()
        {
            CheckIsInitializedAndEnabled();

            lock (SyncObj)
            {
                if (!_bBInsertingStarted)
                {
                    throw new QCrmInvalidOpException("Can not stop batch inserting", "Batch inserting is not started");
                }

                try
                {
                    PhoneticHash.DBEndBatchInsert((int)_oBInsertingSession);
                }
                catch (QATException ex)
                {
                    throw new QCrmQLibException("Can not stop batch inserting", ex, ModuleId);
                }
                finally
                {
                    // The session is released and the flag reset even if DBEndBatchInsert fails,
                    // so a failed batch never leaves the insert mode locked.
                    try
                    {
                        _oBInsertingSession.Unlock();
                    }
                    catch
                    {
                    }
                    _bBInsertingStarted = false;
                }
            }
        }

        /// <summary>
        /// Returns indexing progress
        /// </summary>
        /// <returns></returns>
        public int GetBatchIndexingProgress()
        {
            CheckIsInitializedAndEnabled();

            lock (SyncObj)
            {
                if (!_bBIndexingStarted)
                {
                    throw new QCrmInvalidOpException("Can not get batch indexing progress", "Batch inxexing is not started");
                }

                try
                {
                    int iProgress;
                    PhoneticHash.DBGetBatchIndexingProgress((int)_oBIndexingSession, out iProgress);

                    return iProgress;
                }
                catch (QATException ex)
                {
                    throw new QCrmQLibException("Can not get batch indexing progress", ex, ModuleId);
                }
            }
        }

        public EQPHDBBatchStatus GetBatchStatus()
        {
            CheckIsInitializedAndEnabled();

            lock (SyncObj)
            {
                // Takes a session of its own rather than the batch indexing session, so this works
                // whether or not a batch is running.
                using (SessionHandle mySession = LockSession("40E1B89A-06D2-4030-81C4-B73B50D6113C"))
                {
                    try
                    {
                        EQPHDBBatchStatus curStatus;
                        PhoneticHash.DBGetBatchStatus((int)mySession, out curStatus);

                        return curStatus;
                    }
                    catch (QATException ex)
                    {
                        throw new QCrmQLibException("Can not get batch status", ex, ModuleId);
                    }
                }
            }
        }

        /// <summary>
        /// Indexes an address into database
        /// </summary>
        /// <param name="objType">CRM account object type</param>
        /// <param name="objId">CRM account object id</param>
        /// <param name="obj">An address to index</param>
        /// <param name="isActive">Whether address is active</param>
        /// <exception cref="QCrmQLibException">An error occured while indexing</exception>
        /// <remarks>
        /// Only one thread can index objects at a time.
        /// </remarks>
        public void InsertAddress(int objType, Guid objId, QPHDBADDRESS obj, bool isActive)
        {
            using (SessionHandle coSession = LockSession("40E1B89A-06D2-4030-81C4-B73B50D6113C"))
            {
                IndexAddress(coSession, objType, objId, obj, EQPHDBIndexing.INSERT, isActive);
            }
        }

        /// <summary>
        /// Retrieves matching accounts from CRM database in non-batch mode.
        /// </summary>
        /// <param name="objType">CRM account object type</param>
        /// <param name="objId">CRM account object id</param>
        /// <param name="obj">Account object address</param>
        /// <param name="includeInactive">Flag indicates whether inactive addresses should be returned</param>
        /// <returns>Account .Pairs collection</returns>
        public DcProcessingResult InteractiveSearchDuplicates(int objType, Guid objId, QPHDBADDRESS obj, bool includeInactive)
        {
            // Unlike BatchSearchDuplicates, this uses the advanced search, so tolerances set for
            // "AdvancedSearch" apply here.
            using (SessionHandle session = LockSession(null))
            {
                return SearchDuplicates(session, objType, objId, obj, includeInactive, true);
            }
        }

        /// <summary>
        /// Retrieves matching accounts from CRM database in non-batch mode.
        /// </summary>
        /// <param name="objType">CRM account object type</param>
        /// <param name="objId">CRM account object id</param>
        /// <param name="obj">Account object address</param>
        /// <param name="includeInactive">Flag indicates whether inactive addresses should be returned</param>
        /// <param name="preAction"></param>
        /// <returns>Account .Pairs collection</returns>
        public DcProcessingResult InteractiveSearchDuplicates(int objType, Guid objId, QPHDBADDRESS obj, bool includeInactive, SearchDuplicatesPreAction preAction)
        {
            using (SessionHandle session = LockSession(null))
            {
                if (preAction != null)
                {
                    preAction((int)session);
                }

                return SearchDuplicates(session, objType, objId, obj, includeInactive, true);
            }
        }

        /// <summary>
        /// Converts an address record into named array of phone hash library address fields
        /// </summary>
        /// <param name="record">An address to convert</param>
        /// <param name="addrNo">
        ///     Address number.
        ///     Value is QLibrariesInterop.PH.
        ///     -1   Ignore /AddrN/ fields.
        ///      1   Values are taken from primary address fields.
        ///      2   Values are taken from secondary address fields.
        /// </param>
        /// <returns>New instance of LIC.NamedArray with address fields</returns>
        public NamedArray SplitRecord(QPHDBADDRESS record, int addrNo)
        {
            if (addrNo != (int)EQPHDBAddress.NONE &&
                addrNo != (int)EQPHDBAddress.ADDR1 &&
                addrNo != (int)EQPHDBAddress.ADDR2)
            {
                throw new QCrmException(string.Format("Argument value '{0}' is not valid", addrNo), "addrNo", QCrmError.E_INVALIDARG);
            }

            NamedArray coParsedAddress = new NamedArray();

            string csPrefix = (addrNo == (int)EQPHDBAddress.NONE) ? string.Empty : string.Format("Addr{0}", addrNo);

            // coParsedAddress was just created, so this test always takes the Add branch.
            if (coParsedAddress.IndexOf("ObjectType") == -1)
            {
                coParsedAddress.Add("ObjectType", record.AddressType.ToString());
            }
            else
            {
                coParsedAddress["ObjectType"] = record.AddressType.ToString();
            }

            if (coParsedAddress.IndexOf("ObjectId") == -1)
            {
                coParsedAddress.Add("ObjectId", record.AddressID.ToString("B"));
            }
            else
            {
                coParsedAddress["ObjectId"] = record.AddressID.ToString("B");
            }

            if (coParsedAddress.IndexOf("StateCode") == -1)
            {
                // State 0 is written as "0" and any other state as "1". CombineRecord reads "0" as
                // active and "1" as deactivated.
                coParsedAddress.Add("StateCode", (int)record.AddressState == 0 ? "0" : "1");
            }
            else
            {
                coParsedAddress["StateCode"] = (int)record.AddressState == 0 ? "0" : "1";
            }

            coParsedAddress.Add("CompanyName", record.CompanyName);
            coParsedAddress.Add("FirstName", record.FirstName);
            coParsedAddress.Add("LastName", record.LastName);

            // PersonName
            bool isFnExist = !string.IsNullOrEmpty(record.FirstName);
            bool isLnExist = !string.IsNullOrEmpty(record.LastName);
            // Example: "Anna" and "Berg" give "Anna Berg". When only one name part is present,
            // that part alone is used.
            string sPerName = (isFnExist && isLnExist) ? string.Format("{0} {1}", record.FirstName, record.LastName) :
                ((isFnExist) ? record.FirstName : record.LastName);
            coParsedAddress.Add("PersonName", sPerName);

            // Country
            string sKeyCountry = string.Format("{0}Country", csPrefix);
            coParsedAddress.Add(sKeyCountry, record.Country);

            // ZIP
            string sKeyZIP = string.Format("{0}ZIP", csPrefix);
            coParsedAddress.Add(sKeyZIP, record.ZIP);

            // City
            string sKeyCity = string.Format("{0}City", csPrefix);
            coParsedAddress.Add(sKeyCity, record.City);

            // Street
            string sKeyStreet = string.Format("{0}Street", csPrefix);
            string sKeyStreet1 = string.Format("{0}Street1", csPrefix);
            // The house number is added after a comma, for example "Main St, 5". The same value
            // goes into both the Street key and the Street1 key.
            string sStreet = string.IsNullOrEmpty(record.House) ? record.Street : string.Format("{0}, {1}", record.Street, record.House);
            coParsedAddress.Add(sKeyStreet, sStreet);
            coParsedAddress.Add(sKeyStreet1, sStreet);

            // These keys were added above, so they are added a second time here. ObjectId uses the
            // default Guid format here instead of the braced "B" format used above, and StateCode
            // is the raw number of the enum.
            coParsedAddress.Add("ObjectType", record.AddressType.ToString());
            coParsedAddress.Add("ObjectId", record.AddressID.ToString());
            coParsedAddress.Add("StateCode", ((int)record.AddressState).ToString());

            // Ext fields
            foreach (string fName in _coExtFildsList)
            {
                if (record.ExtendedFields.ContainsKey(fName))
                {
                    coParsedAddress.Add(fName, record.ExtendedFields[fName]);
                }
            }

            return coParsedAddress;
        }

        /// <summary>
        /// Updates address fields
        /// </summary>
        /// <param name="objType">CRM account object type</param>
        /// <param name="objId">CRM account object id</param>
        /// <param name="obj">An address to index</param>
        /// <exception cref="QCrmQLibException">An error occured while indexing</exception>
        /// <remarks>
        /// Only one thread can index objects at a time.
        /// </remarks>
        public void UpdateAddress(int objType, Guid objId, QPHDBADDRESS obj)
        {
            using (SessionHandle coSession = LockSession("40E1B89A-06D2-4030-81C4-B73B50D6113C"))
            {
                IndexAddress(coSession, objType, objId, obj, EQPHDBIndexing.UPDATE, true);
            }
        }

        /// <summary>
        /// Updates address state
        /// </summary>
        /// <param name="objType">CRM account object type</param>
        /// <param name="objId">CRM account object id</param>
        /// <param name="isActive">Whether address is active</param>
        /// <exception cref="QCrmQLibException">An error occured while indexing</exception>
        /// <remarks>
        /// Only one thread can index objects at a time.
        /// </remarks>
        public void UpdateAddressState(int objType, Guid objId, bool isActive)
        {
            using (SessionHandle coSession = LockSession("40E1B89A-06D2-4030-81C4-B73B50D6113C"))
            {
                QPHDBADDRESS obj = new QPHDBADDRESS();
                // UPDATE_STATE_FLAG with a partial update limits the change to the active or
                // deactivated state; the other fields of the empty record are not written.
                obj.Flags |= EQPHDBAddressFlags.UPDATE_STATE_FLAG;
                IndexAddress(coSession, objType, objId, obj, EQPHDBIndexing.PARTIAL_UPDATE, isActive);
            }
        }

        #endregion Methods
    }
}
