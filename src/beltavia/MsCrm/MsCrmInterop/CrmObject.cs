/*
 * Gives one CRM entity type a field-based interface for create, retrieve, update, delayed delete
 * and search, and adds two LINQ filter helpers that check a user's rights or ownership on a
 * record. CrmObject hands nearly all server work to a CrmObjectWrapper built in its constructor.
 * It keeps one shared field set, m_oUsedCRMFields, which a module initializer picks and every
 * retrieve method then fills, so the calls must run in order: constructor, Initialize, an
 * Initialize*Fields method, then a retrieve. After each fill, composite fields and PersonName are
 * built from the raw values, and callers get a new CRMFieldsEx rather than the shared set.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.Services.Protocols;
using System.Xml;

#region Usings
using beltavia.MsCrm.Core;
using beltavia.MsCrm.Core.Settings;
using beltavia.MsCrm.MsCrmInterop.CrmSdkWeb;
using MsCrmMetaData = beltavia.MsCrm.MsCrmInterop.CrmMetadataWeb;
using ModulesMask = beltavia.MsCrm.Core.QModules;
#endregion


namespace beltavia.MsCrm.MsCrmInterop
{
    /// <summary>
    /// Nearly every public operation first checks m_bInitialized and then delegates to
    /// m_oObjectWrapper. The used-field set is replaced by each Initialize*Fields call and
    /// overwritten by each retrieve, so one instance should not serve interleaved retrieves of
    /// different modules.
    /// </summary>
    public class CrmObject
    {
        /// <summary>
        /// Resolves the entity name to its numeric type code in the constructor and is passed on to
        /// the wrapper.
        /// </summary>
        private MsCrmObjectsNameManager _oObjNameManager;
        private MsCrmObjectsMetadataManager _oObjMetadataManager;

        /// <summary>
        /// Set only by Initialize, once the wrapper has initialized without throwing.
        /// </summary>
        protected bool m_bInitialized;

        protected CRMFieldsEx m_oCRMFieldsEx;
        /// <summary>
        /// The fields the next retrieve asks for and fills. InitializeModule and ClearFields set
        /// it, and each retrieve replaces it with the filled result.
        /// </summary>
        protected CRMFieldsEx m_oUsedCRMFields;

        protected CrmObjectWrapper m_oObjectWrapper;

        protected int m_xObjectType;
        protected string m_sObjectXMLSchemaName;

        /// <summary>
        /// Display names that GetAddressName and GetTelephoneName overwrite on each call, depending
        /// on m_sACDefaultFieldsPrefix.
        /// </summary>
        protected string m_sAddress1Name = "Adresse 1";
        protected string m_sAddress2Name = "Adresse 2";
        protected string m_sAddress3Name = "Adresse 3";

        protected string m_sTelephone1Name = "Telephone 1";
        protected string m_sTelephone2Name = "Telephone 2";

        /// <summary>
        /// These seven generic address names line up by index with the seven suffixes below.
        /// </summary>
        protected string[] m_asACFieldsNames = new string[] { "Street1","Street2","Street3","City","State","ZIP","Country" };
        /// <summary>
        /// Starts as "address", which matches none of the special cases in the name methods, so
        /// their default branch applies.
        /// </summary>
        protected string m_sACDefaultFieldsPrefix = "address";
        protected string[] m_asACDefaultFieldsSuffixes = new string[]{"line1","line2","line3","city","stateorprovince",
                                                                          "postalcode","country"};

        private bool _bIsAdmin;

        public CrmObject(string sEntityName, MsCrmObjectsNameManager objNameManager, MsCrmObjectsMetadataManager objMetadataManager, bool isAdmin)
        {
            _bIsAdmin = isAdmin;
            _oObjMetadataManager = objMetadataManager;
            _oObjNameManager = objNameManager;
            // The type code comes from the name manager's indexer, so it is fixed for the life of
            // the object.
            m_xObjectType = _oObjNameManager[sEntityName];
            m_sObjectXMLSchemaName = sEntityName;
            m_oObjectWrapper = new CrmObjectWrapper(sEntityName, _oObjNameManager, _oObjMetadataManager, _bIsAdmin);
        }
        //-----------------------------------------------------------------
        protected int GetIdxByIntCRMName(string sCRMName)
        {
            // Case-insensitive linear search over the used fields by CRM name. It returns the
            // first matching index, or -1 when none matches.
            for (int i = 0; i < m_oUsedCRMFields.Count; i++)
                if (m_oUsedCRMFields.GetCrmName(i).ToLower() == sCRMName.ToLower())
                    return i;
            return -1;
        }
        //-----------------------------------------------------------------
        public AccessRights GetAccessRights(Guid gObjId, Guid gUserId)
        {
            return m_oObjectWrapper.GetAccessRights(gObjId, gUserId);
        }
        //-----------------------------------------------------------------
        protected string XMLEncode(string str)
        {
            // The ampersand must be replaced first, or the "&" in the entities added later would
            // be escaped again. Example: a<b&c becomes a&lt;b&amp;c.
            return str.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("'", "&apos;").Replace("\"", "&quot;");
        }
        //-----------------------------------------------------------------
        public Property[] GetObjectPropertiesFromFields(CRMFieldsEx v_oFields, bool v_bIncludeEmptyFields)
        {
            return m_oObjectWrapper.GetObjectPropertiesFromFields(v_oFields, v_bIncludeEmptyFields);
        }
        public Microsoft.Crm.Sdk.Property[] GetObjectPropertiesFromFieldsSdk(CRMFieldsEx v_oFields, bool v_bIncludeEmptyFields)
        {
            return m_oObjectWrapper.GetObjectPropertiesFromFieldsSdk(v_oFields, v_bIncludeEmptyFields);
        }

        public bool IsInitialized() { return m_bInitialized; }
        public int GetObjectType() { return m_xObjectType; }
        public string GetObjectXMLSchemaName() { return m_sObjectXMLSchemaName; }

        public string GetNameOfIdField()
        {
            return GetNameOfIdField(m_sObjectXMLSchemaName);
        }

        /// <summary>
        /// Lower-cases the name and appends "id", so "Account" gives "accountid". The eight
        /// activity types listed below instead use the shared key "activityid", so "Email" gives
        /// "activityid".
        /// </summary>
        public static string GetNameOfIdField(string v_sObjectName)
        {
            string sObjectLocalName = v_sObjectName.ToLower();

            switch (sObjectLocalName)
            {
                case "task":
                case "fax":
                case "phonecall":
                case "email":
                case "letter":
                case "appointment":
                case "serviceappointment":
                case "campaignresponse":
                    // для ActivityParty.customer ім поле id - це activityid
                    return "activityid";
            }

            return string.Format("{0}id", sObjectLocalName);
        }

        /// <summary>
        /// Returns a display name for address 1 or 2, or "" when that address counts as empty for
        /// the given record. It fetches the record once per non-empty name, and each fetch replaces
        /// m_oUsedCRMFields with that address's field set. After the call, the used fields are the
        /// AC set of the last address checked, not what they were before.
        /// </summary>
        public string GetAddressName(string sObjectId, int iAddrNo)
        {
            switch (m_sACDefaultFieldsPrefix)
            {
                case ""://contact,account
                    m_sAddress1Name = "Address";
                    m_sAddress2Name = "";
                    break;
                case "shipto"://quote,...
                    m_sAddress1Name = "ShipTo";
                    m_sAddress2Name = "";
                    break;
                case "billto/shipto"://invoice
                    m_sAddress1Name = "BillTo";
                    m_sAddress2Name = "ShipTo";
                    break;
                default:
                    m_sAddress1Name = "Address1";
                    m_sAddress2Name = "Address2";
                    m_sAddress3Name = "Address3";
                    break;
            }
            // An empty name marks that address as absent from the start, so no retrieve is made
            // for it. With the default branch, both names are set and both addresses are fetched.
            bool[] empty = new bool[2] { m_sAddress1Name == "", m_sAddress2Name == "" };
            for (int i = 0; i < 2; i++)
            {
                if (!empty[i])
                {
                    // Address i+1 uses module AC1 or AC2, and Retrieve then fetches just those
                    // fields for the record.
                    InitializeACFields(i + 1);
                    CRMFieldsEx oFields = Retrieve(sObjectId);
                    empty[i] = true;
                    for (int j = 0; j < oFields.Count; j++)
                    {
                        // A willcall field alone does not make the first address count as filled.
                        // The first non-empty field that is not willcall settles it.
                        if (oFields.GetValue(j) != "")
                        {
                            if (oFields.GetCrmName(j) != "willcall")
                                empty[i] = false;
                            // For the first address one filled field settles it. For the second
                            // address the loop goes on, so a true willcall ("1" in a fetch) anywhere in
                            // it marks that address as empty even when other fields are filled.
                            if (i != 1) break;
                            if (oFields.GetCrmName(j) == "willcall" && Common.Convert.ObjectToBool(oFields.GetValue(j)))
                            {
                                empty[i] = true; break;
                            }
                        }
                    }
                }
            }

            if (iAddrNo == 1)
            {
                // Address 1 is hidden only when it is empty and address 2 is filled. Example:
                // address 1 has no values and address 2 has a city, so this returns "" for 1 and
                // "Address2" for 2. If both are empty, address 1 still gets its name.
                if (empty[0] && !empty[1])
                    return "";
                return m_sAddress1Name;
            }
            if (iAddrNo == 2)
            {
                if (empty[1] == true)
                    return "";
                return m_sAddress2Name;
            }
            return "";
        }
        /// <summary>
        /// Works like the overload above but does not touch the record. It also resets the third
        /// name, so iAddrNo 3 gives "" outside the default branch.
        /// </summary>
        public string GetAddressName(int iAddrNo)
        {
            switch (m_sACDefaultFieldsPrefix)
            {
                case ""://contact,account
                    m_sAddress1Name = "Address";
                    m_sAddress2Name = "";
                    m_sAddress3Name = "";
                    break;
                case "shipto"://quote,...
                    m_sAddress1Name = "ShipTo";
                    m_sAddress2Name = "";
                    m_sAddress3Name = "";
                    break;
                case "billto/shipto"://invoice
                    m_sAddress1Name = "BillTo";
                    m_sAddress2Name = "ShipTo";
                    m_sAddress3Name = "";
                    break;
                default:
                    m_sAddress1Name = "Address1";
                    m_sAddress2Name = "Address2";
                    m_sAddress3Name = "Address3";
                    break;
            }
            if (iAddrNo == 1)
                return m_sAddress1Name;
            if (iAddrNo == 2)
                return m_sAddress2Name;
            if (iAddrNo == 3)
                return m_sAddress3Name;
            return "";
        }

        /// <summary>
        /// Same prefix mapping as the address names, for telephones 1 and 2. Any other number gives
        /// "".
        /// </summary>
        public string GetTelephoneName(int iAddrNo)
        {
            switch (m_sACDefaultFieldsPrefix)
            {
                case ""://contact,account
                    m_sTelephone1Name = "Telephone";
                    m_sTelephone2Name = "";
                    break;
                case "shipto"://quote,...
                    m_sTelephone1Name = "ShipTo";
                    m_sTelephone2Name = "";
                    break;
                case "billto/shipto"://invoice
                    m_sTelephone1Name = "BillTo";
                    m_sTelephone2Name = "ShipTo";
                    break;
                default:
                    m_sTelephone1Name = "Telephone1";
                    m_sTelephone2Name = "Telephone2";
                    break;
            }
            if (iAddrNo == 1)
                return m_sTelephone1Name;
            if (iAddrNo == 2)
                return m_sTelephone2Name;
            return "";
        }

        public bool CanBeModified(string sObjId, Guid gUserId)
        {
            // An empty id is treated as a record not yet created, so it can be modified without
            // asking the server.
            if(sObjId == "") return true;
            AccessRights xRights = m_oObjectWrapper.GetAccessRights(new Guid(sObjId), gUserId);
            // Only the WriteAccess bit is tested. Other rights in the mask don't matter.
            return (xRights & (AccessRights.WriteAccess)) != 0;
        }

        //-----------------------------------------------------------------
        public void Initialize(MsCrmSdkWebService oService, MsCrmMetadataWebService oMDService, CRMConfigFile oConfigFile,
                               Guid oUserId, SQLLoginSettings oSQLLogin, bool bProcessDeactivatedRecords)
        {
            string sQConnString = oSQLLogin.GetQConnString();
            m_oObjectWrapper.Initialize(oService, oMDService, oUserId, oConfigFile, sQConnString, CRMObjectsDefaults.Defaults, bProcessDeactivatedRecords);
            // Set only after the wrapper call returns, so a throwing initialization leaves the
            // object unusable.
            m_bInitialized = true;
        }
        //-----------------------------------------------------------------
        protected CRMFieldsEx InitializeModule(ModulesMask xModulesMask)
        {
            if (!IsInitialized())
                throw new Exception("Object not initialized!");

            m_oUsedCRMFields = m_oObjectWrapper.GetFieldsByMask(xModulesMask);
            return new CRMFieldsEx(m_oUsedCRMFields);
        }
        //-----------------------------------------------------------------
        public CRMFieldsEx InitializeACFields()
        {
            return InitializeModule(ModulesMask.AC1 | ModulesMask.AC2);
        }
        //-----------------------------------------------------------------
        public CRMFieldsEx InitializeACFields(int iAddrNr)
        {
            // Numbers other than 1 and 2 (including 0 or 3) select the third address module.
            if (iAddrNr == 1)
                return InitializeModule(ModulesMask.AC1);
            if (iAddrNr == 2)
                return InitializeModule(ModulesMask.AC2);
            return InitializeModule(ModulesMask.AC3);
        }
        //-----------------------------------------------------------------
        public CRMFieldsEx InitializeTSFields()
        {
            return InitializeModule(ModulesMask.TS1 | ModulesMask.TS2);
        }
        //-----------------------------------------------------------------
        public CRMFieldsEx InitializeTSFields(int iAddrNr)
        {
            // Any number other than 1 selects the second telephone module.
            if (iAddrNr == 1) return InitializeModule(ModulesMask.TS1);
            return InitializeModule(ModulesMask.TS2);
        }
        //-----------------------------------------------------------------
        public CRMFieldsEx InitializePHFields(List<string> extFields)
        {
            return InitializePHFields(extFields.ToArray());
        }
        /// <summary>
        /// The extra fields are registered with the wrapper before the PH mask is resolved, so they
        /// can be part of the returned set.
        /// </summary>
        public CRMFieldsEx InitializePHFields(string[] extFields)
        {
            m_oObjectWrapper.InitializeExtPHFields(extFields);
            return InitializeModule(ModulesMask.PH);
        }
        //-----------------------------------------------------------------
        public CRMFieldsEx InitializeMergeFields()
        {
            return InitializeModule(ModulesMask.Merge);
        }
        //-----------------------------------------------------------------
        public CRMFieldsEx InitializeBatchFields()
        {
            // Asks for all three address modules, PH and both telephone modules in one set.
            return InitializeModule(ModulesMask.AC1 | ModulesMask.AC2 | ModulesMask.AC3 | ModulesMask.PH | ModulesMask.TS1 | ModulesMask.TS2);
        }
        //-----------------------------------------------------------------
        public void ClearFields()
        {
            // After this, a retrieve fetches nothing, but the retrieve methods' null checks still
            // pass.
            m_oUsedCRMFields = new CRMFieldsEx();
        }

        protected void CreateCompositeFields()
        {
            // The static overload changes the set it is given and returns it, so this reassignment
            // keeps the same object.
            m_oUsedCRMFields = CreateCompositeFields(m_oUsedCRMFields);
        }

        /// <summary>
        /// For each field with the Composite mask and key K, it appends the values of K1, K2, … in
        /// order, stopping at the first missing index. Each part is joined with one space, and
        /// empty parts add no space. Example: K="" and K1="Main", K2="5" gives K="Main 5". The main
        /// field's own value comes first, so running this twice on the same set doubles the parts.
        /// </summary>
        protected static CRMFieldsEx CreateCompositeFields(CRMFieldsEx v_oSourceFields)
        {
            for (Int32 i = 0; i < v_oSourceFields.Count; i++)
            {
                if (v_oSourceFields.CheckFieldMask(i, ModulesMask.Composite))
                {
                    string sMainKey = v_oSourceFields.KeyOf(i);
                    Int32 iIdx = 1;
                    Int32 iCurrIdx = v_oSourceFields.IndexOf(sMainKey + iIdx.ToString());
                    while (iCurrIdx >= 0)
                    {
                        string sMainVal = v_oSourceFields.GetValue(i);
                        string sCurrVal = v_oSourceFields.GetValue(iCurrIdx);
                        if (sMainVal != "" && sCurrVal != "")
                            sMainVal += " ";
                        v_oSourceFields.SetValue(i, sMainVal + sCurrVal);

                        iCurrIdx = v_oSourceFields.IndexOf(sMainKey + ++iIdx);
                    }
                }
            }

            // PersonName gets first name, last name, or both separated by a space. It is left
            // untouched when both are empty.
            bool bHasFirstName = !string.IsNullOrEmpty(v_oSourceFields["FirstName"]);
            bool bHasLastName = !string.IsNullOrEmpty(v_oSourceFields["LastName"]);
            if (bHasFirstName || bHasLastName)
            {
                if (bHasFirstName && !bHasLastName)
                    v_oSourceFields["PersonName"] = v_oSourceFields["FirstName"];
                else if (!bHasFirstName)
                    v_oSourceFields["PersonName"] = v_oSourceFields["LastName"];
                else
                    v_oSourceFields["PersonName"] = string.Format("{0} {1}", v_oSourceFields["FirstName"], v_oSourceFields["LastName"]);
            }
            return v_oSourceFields;
        }

        //-----------------------------------------------------------------
        public string Create(CRMFieldsEx oCRMFields)
        {
            // A null field set raises the same "not initialized" exception as an uninitialized
            // object.
            if (!IsInitialized() || oCRMFields == null)
                throw new Exception("Object not initialized!");

            // The wrapper's id is wrapped in braces, so the result reads like "{…}" and can be
            // passed straight to the Guid-based methods.
            return "{" + m_oObjectWrapper.Create(oCRMFields).ToString() + "}";
        }

        //-----------------------------------------------------------------
        public string Create(string sObjectXML)
        {
            if (!IsInitialized())
                throw new Exception("Object not initialized!");

            return "{" + m_oObjectWrapper.Create(sObjectXML).ToString() + "}";
        }

        //-----------------------------------------------------------------
        // Returns all fields that were set when initialize
        public CRMFieldsEx Retrieve(string sObjectId, int timeout)
        {
            // Needs Initialize and a module initializer first. The id string must parse as a Guid,
            // or the Guid constructor throws before any server call.
            if (!IsInitialized() || m_oUsedCRMFields == null)
                throw new Exception("Object not initialized!");            
            m_oUsedCRMFields = m_oObjectWrapper.Retrieve(new Guid(sObjectId), m_oUsedCRMFields, timeout);
            // Composite values are built on the shared set after the fetch, and a failure there is
            // not caught here.
            CreateCompositeFields();
            return new CRMFieldsEx(m_oUsedCRMFields);
        }

        public CRMFieldsEx Retrieve(string sObjectId)
        {
            // -1 is passed as the timeout. What it means is left to the wrapper.
            return Retrieve(sObjectId, -1);
        }

        // Returns all fields that were set when initialize
        //-----------------------------------------------------------------
        public CRMFieldsEx Retrieve2(string sObjectXML)
        {
            if (!IsInitialized() || m_oUsedCRMFields == null)
                throw new Exception("Object not initialized!");

            // Values come from the given entity XML instead of a server fetch, but go through the
            // same composite step as Retrieve.
            m_oUsedCRMFields = m_oObjectWrapper.Retrieve(m_oUsedCRMFields, sObjectXML);
            CreateCompositeFields();

            return new CRMFieldsEx(m_oUsedCRMFields);
        }

        //-----------------------------------------------------------------
        public CRMFieldsEx RetrieveFromXml(string sObjectXML)
        {
            if (!IsInitialized() || m_oUsedCRMFields == null)
                throw new Exception("Object not initialized!");

            // Create an XML document to load the XML.
            XmlDocument doc = new System.Xml.XmlDocument();
            // A null resolver keeps the parser from fetching external DTDs or entities referenced
            // by the XML.
            doc.XmlResolver = null;
            doc.LoadXml(sObjectXML);

            // Create a namespace manager and add the namespaces used in the XML
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
            // Properties are matched only under the CRM 2006 web-services namespace, so XML using
            // another namespace yields no properties and every used field stays empty.
            nsmgr.AddNamespace("ns", "http://schemas.microsoft.com/crm/2006/WebServices");

            XmlNodeList props = doc.SelectNodes("/ns:BusinessEntity/ns:Properties/ns:Property", nsmgr);
            // Every used field is cleared first, so a field the XML does not contain comes back
            // empty instead of keeping the previous record's value.
            for (int i = 0; i < m_oUsedCRMFields.Count; i++)
                m_oUsedCRMFields.SetValue(i, string.Empty);
            foreach (XmlNode prop in props)
            {
                // Fields match by CRM name ignoring case. Properties that are not in the used
                // field set are skipped.
                int iIdx = GetIdxByIntCRMName(prop.Attributes["Name"].Value);
                if (iIdx >= 0)
                    m_oUsedCRMFields.SetValue(iIdx, prop.SelectSingleNode("ns:Value", nsmgr).InnerText);
            }
            // Any exception while building composite fields is swallowed, so the raw values are
            // still returned.
            try
            {
                CreateCompositeFields();
            }
            catch (Exception e) { }

            return new CRMFieldsEx(m_oUsedCRMFields);
        }

        /// <summary>
        /// this method is used for bulk fetches
        /// </summary>
        public CRMFieldsEx RetrieveFromDynamicEntityXml(string entityXml)
        {
            // The entity element's first child holds one element per attribute, found by its Name
            // attribute. Each used field is looked up there by CRM name.
            if (!IsInitialized() || m_oUsedCRMFields == null)
                throw new Exception("Object not initialized!");

            // Create an XML document to load the XML.
            XmlDocument doc = new System.Xml.XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(entityXml);

            // If the document element has no children, an empty set is returned and the used
            // fields keep their earlier values.
            if (doc.DocumentElement != null)
            {
                XmlNode attributesEntry = doc.DocumentElement.FirstChild;
                if (attributesEntry == null)
                    return new CRMFieldsEx();

                List<string> missingAttributes = new List<string>();
                for (int i = 0; i < m_oUsedCRMFields.Count; i++)
                {
                    // The CRM name is placed into the XPath literal as it stands, and "*" matches
                    // any element name under the first child.
                    string xPath = string.Format("*[@Name='{0}']", m_oUsedCRMFields.GetCrmName(i));
                    XmlNode relevantNode = attributesEntry.SelectSingleNode(xPath);
                    if (relevantNode == null || relevantNode.Attributes == null)
                    {
                        // The missing fields are collected, but the list is not used later in this
                        // method. A field the entity lacks comes back empty, not with the previous
                        // entity's value.
                        missingAttributes.Add(m_oUsedCRMFields.KeyOf(i));
                        m_oUsedCRMFields.SetValue(i, string.Empty);
                    }
                    else
                    {
// ReSharper disable PossibleNullReferenceException
                        int iIdx = GetIdxByIntCRMName(relevantNode.Attributes["Name"].Value);
// ReSharper restore PossibleNullReferenceException
                        if (iIdx >= 0)
                            m_oUsedCRMFields.SetValue(iIdx, relevantNode.FirstChild.InnerText);
                    }
                }
            }

            try
            {
                CreateCompositeFields();
            }
            catch (Exception)
            {
            }

            return new CRMFieldsEx(m_oUsedCRMFields);
        }

        #region BAPI additions

        //-----------------------------------------------------------------
        public CRMFieldsEx RetrieveFromEntity(DynamicEntity obj)
        {
            // Unlike the other retrieves, this does not check IsInitialized. It relies on the used
            // fields already being set by a module initializer.
            if (obj == null)
            {
                throw new QCrmException(QCrmErrorMessages.ArgumentIsNull, "obj");
            }

            // The wrapper maps the entity's properties to a named array keyed like the used
            // fields. Each used field is then cleared and filled from it when its key is present,
            // so a missing property leaves that field empty.
            NamedArray namedArray = m_oObjectWrapper.GetFieldsFromProperties(obj.Properties, m_oUsedCRMFields);            
            for (int i = 0; i < m_oUsedCRMFields.Count; i++)
            {
                m_oUsedCRMFields[i] = string.Empty;
                if (namedArray.IndexOf(m_oUsedCRMFields.KeyOf(i)) != -1)
                {
                    m_oUsedCRMFields[i] = namedArray[m_oUsedCRMFields.KeyOf(i)];
                }
            }
            CreateCompositeFields();            

            return new CRMFieldsEx(m_oUsedCRMFields);
        }

        /// <summary>
        /// Same steps as the overload above, for the Microsoft.Crm.Sdk entity type.
        /// </summary>
        public CRMFieldsEx RetrieveFromEntity(Microsoft.Crm.Sdk.DynamicEntity obj)
        {
            if (obj == null)
            {
                throw new QCrmException(QCrmErrorMessages.ArgumentIsNull, "obj");
            }

            NamedArray namedArray = m_oObjectWrapper.GetFieldsFromProperties(obj.Properties, m_oUsedCRMFields);
            for (int i = 0; i < m_oUsedCRMFields.Count; i++)
            {
                m_oUsedCRMFields[i] = string.Empty;
                if (namedArray.IndexOf(m_oUsedCRMFields.KeyOf(i)) != -1)
                {
                    m_oUsedCRMFields[i] = namedArray[m_oUsedCRMFields.KeyOf(i)];
                }
            }
            CreateCompositeFields();

            return new CRMFieldsEx(m_oUsedCRMFields);
        }
        #endregion

        // Returns all fields that were set when initialize
        //-----------------------------------------------------------------
        public CRMFieldsEx[] BulkRetrieve(Guid[] asObjectIds)
        {
            if (!IsInitialized() || m_oUsedCRMFields == null)
                throw new Exception("Object not initialized!");

            // The wrapper fetches all records with the current field set. The result count can
            // differ from the number of ids asked for.
            CRMFieldsEx[] aoCRMFieldsEx = m_oObjectWrapper.RetrieveMultiple(asObjectIds, m_oUsedCRMFields);
            // The instance CreateCompositeFields works only on m_oUsedCRMFields, so each result is
            // swapped in, processed and taken back. The original set is restored afterwards.
            CRMFieldsEx oTemp = m_oUsedCRMFields;
            for (int i = 0; i < aoCRMFieldsEx.Length; i++)
            {
                m_oUsedCRMFields = aoCRMFieldsEx[i];
                try
                {
                    // A failure building composites for one record is ignored, and that record
                    // keeps its raw values.
                    CreateCompositeFields();
                }
                catch (Exception e) { }
                aoCRMFieldsEx[i] = m_oUsedCRMFields;
            }
            m_oUsedCRMFields = oTemp;

            return aoCRMFieldsEx;
        }

        /// <summary>
        /// Retrieve bulk objects by their ids
        /// </summary>
        /// <param name="asObjectIds"></param>
        /// <param name="bSort"></param>
        /// <returns></returns>
        public ArrayList BulkRetrieve(List<Guid> asObjectIds, bool bSort)
        {
            Guid[] guids = asObjectIds.ToArray();
            CRMFieldsEx[] aoCRMFieldsEx = BulkRetrieve(guids);

            List<Guid> lstReturnedGuids = new List<Guid>();
            ArrayList arFields = new ArrayList();
            // Unsorted, the results keep the server's order.
            if (!bSort) // if it is not necessary to sort result set according to query order
            {
                //We have to remove not fetch guids
                for (int i = 0; i < aoCRMFieldsEx.Length; i++)
                {
                    lstReturnedGuids.Add(new Guid(aoCRMFieldsEx[i].GetValue("ObjectId")));
                    arFields.Add(aoCRMFieldsEx[i]);
                }
            }
            else
            {
                //This is very ugly but it will work...
                Guid[] guidArray = new Guid[aoCRMFieldsEx.Length];
                for (int i = 0; i < aoCRMFieldsEx.Length; i++)
                    guidArray[i] = new Guid(aoCRMFieldsEx[i].GetValue("ObjectId"));
                // Sorted, results follow the order of the requested ids, and each requested id is
                // compared against every returned one. A requested id listed twice adds the same
                // CRMFieldsEx twice.
                for (int i = 0; i < asObjectIds.Count; i++)
                    for (int j = 0; j < guidArray.Length; j++)
                        if (asObjectIds[i] == guidArray[j])
                        {
                            lstReturnedGuids.Add(guidArray[j]);
                            arFields.Add(aoCRMFieldsEx[j]);
                            break;
                        }
            }

            // The parameter is a value copy of the list reference, so the caller's list variable
            // is not changed.
            asObjectIds = lstReturnedGuids;
            return arFields;
        }

        //-----------------------------------------------------------------
        public void Update(string sObjectId, CRMFieldsEx oCRMFieldsEx)
        {
            // A null field set raises the same "not initialized" exception.
            if (!IsInitialized() || oCRMFieldsEx == null)
                throw new Exception("Object not initialized!");

            m_oObjectWrapper.Update(new Guid(sObjectId), oCRMFieldsEx);
        }

        //-----------------------------------------------------------------
        public void Update(string sObjectId, string sObjectXML)
        {
            if (!IsInitialized() || sObjectXML == null || sObjectXML == "")
                throw new Exception("Object not initialized!");
            // Parsing through Retrieve2 also replaces the shared used-field set with the parsed
            // values before the update is sent.
            CRMFieldsEx oCRMFieldsEx = Retrieve2(sObjectXML);
            Update(sObjectId, oCRMFieldsEx);
        }

        //-----------------------------------------------------------------
        public void DeleteDelayed(Guid objId, bool deactivateBeforeDelete = true)
        {
            if (!IsInitialized())
                throw new Exception("Object not initialized!");
            // With the default argument, the record is deactivated before the delayed delete.
            m_oObjectWrapper.DeleteDelayed(objId, deactivateBeforeDelete);
        }

        //-----------------------------------------------------------------
        public void RemoveDeleteDelayed(string sObjectId)
        {
	        // There is no IsInitialized check here, and the id must parse as a Guid.
	        m_oObjectWrapper.RemoveDeleteDelayed(new Guid(sObjectId));
        }

        //-----------------------------------------------------------------
        public ArrayList Find(ref CRMObjectQuery oCRMQuery, CRMFieldsEx oCRMFieldsEx)
        {
            // Searches by the values in the given field set, not the shared one. The shared set
            // must still be non-null.
            if (!IsInitialized() || m_oUsedCRMFields == null)
                throw new Exception("Object not initialized!");

            // Builds a FetchXML query that returns only the id attribute. Each field with a
            // non-empty value and a CRM name adds a 'like' condition joined by 'and'. Values are
            // XML-escaped, and a value without wildcards makes 'like' act as an exact match. With
            // no such field, the filter has no conditions.
            string sQuery = "<fetch mapping='logical'>";
            sQuery += "<entity name='" + m_sObjectXMLSchemaName + "'>";
            sQuery += "<attribute name = '" + GetNameOfIdField() + "'/>";
            sQuery += "<filter type='and'>";
            for (int i = 0; i < oCRMFieldsEx.Count; i++)
            {
                string sFieldValue = XMLEncode(oCRMFieldsEx.GetValue(i));
                if (sFieldValue != "" && oCRMFieldsEx.GetCrmName(i) != "")
                    sQuery += "<condition attribute='" + oCRMFieldsEx.GetCrmName(i) + "' " + "operator='like' value='" + sFieldValue + "' />";
            }

            sQuery += "</filter>";
            sQuery += "</entity>";
            sQuery += "</fetch>";

            // The query goes through the caller's CRMObjectQuery, which is passed by reference.
            string sQueryResult = oCRMQuery.ExecuteQuery(sQuery);
            ArrayList alFound = new ArrayList();

            XmlDocument oQueryDoc = new System.Xml.XmlDocument();
            oQueryDoc.XmlResolver = null;
            oQueryDoc.LoadXml(sQueryResult);
            // The id attribute is named by GetNameOfIdField: activityid for activity types.
            XmlNodeList oResultList = oQueryDoc.SelectNodes(string.Format("resultset/result/{0}", GetNameOfIdField()));
            foreach (XmlNode oNode in oResultList)
                alFound.Add(oNode.InnerText);

            return alFound;
        }
    }

    // некоторые фильтры для CRM используют LINQ
    public class MsCrmFilters
    {
        /// <summary>
        /// Resolves the record behind obj, asks CRM for the user's access on it, and tests the acr
        /// bits of the returned rights with BitFlags.Test. A customer address is first replaced by
        /// its parent record, so rights are checked on the owning account or contact.
        /// </summary>
        public static bool ByAccessRights(CacheObjectsSetOrganization orgContext, Guid userId, beltavia.MsCrm.QLibInterop.DcSimilarObject obj, AccessRights acr)
        {
            if (orgContext == null)
            {
                throw new QCrmArgumentException(MethodBase.GetCurrentMethod(), "orgContext");
            }
            if (obj == null)
            {
                throw new QCrmArgumentException(MethodBase.GetCurrentMethod(), "obj");
            }
            string PartyAddress = EntityName.customeraddress.ToString();
            Guid id = obj.Record.AddressID;
            // The record's address type is turned into an entity name through the organization's
            // name table. It is compared to customeraddress without regard to case.
            string objType = orgContext.ObjectsNames[obj.Record.AddressType];
            //convert AddressID to Parent ID in case CustomerAddress
            if (string.Compare(objType, PartyAddress, true) == 0)
            {
                // Only the parentid column is read. Its value and type become the id and entity
                // name sent in the access request.
                customeraddress child = (customeraddress)orgContext.SdkService.Retrieve(PartyAddress, id, new ColumnSet() { Attributes = new string[] { "parentid" } });
                id = child.parentid.Value;
                objType = child.parentid.type;
            }

            SecurityPrincipal security = new SecurityPrincipal() { Type = SecurityPrincipalType.User, PrincipalId = userId };
            TargetOwnedDynamic target = new TargetOwnedDynamic() { EntityName = objType, EntityId = id };
            RetrievePrincipalAccessRequest req = new RetrievePrincipalAccessRequest() { Principal = security, Target = target };
            AccessRights rights = ((RetrievePrincipalAccessResponse)(orgContext.SdkService.Execute(req))).AccessRights;
            return beltavia.Common.BitFlags.Test((int)rights, (int)acr);
        }

        /// <summary>
        /// True when the user's id equals the owninguser of the record, or of the parent record for
        /// a customer address.
        /// </summary>
        public static bool ByUser(CacheObjectsSetOrganization orgContext, Guid userId, beltavia.MsCrm.QLibInterop.DcSimilarObject obj)
        {
            if (orgContext == null)
            {
                throw new QCrmArgumentException(MethodBase.GetCurrentMethod(), "orgContext");
            }
            if (obj == null)
            {
                throw new QCrmArgumentException(MethodBase.GetCurrentMethod(), "obj");
            }
            string PartyAddress = EntityName.customeraddress.ToString();
            Guid id = obj.Record.AddressID;
            string objType = orgContext.ObjectsNames[obj.Record.AddressType];
            //convert AddressID to Parent ID in case CustomerAddress
            if (string.Compare(objType, PartyAddress, true) == 0)
            {
                customeraddress child = (customeraddress)orgContext.SdkService.Retrieve(PartyAddress, id, new ColumnSet() { Attributes = new string[] { "parentid" } });
                id = child.parentid.Value;
                objType = child.parentid.type;
            }

            //get user if from CRM
            RetrieveRequest request = new RetrieveRequest()
            {
                ColumnSet = new ColumnSet() { Attributes = new string[] { "owninguser" } },
                Target = new TargetRetrieveDynamic() { EntityId = id, EntityName = objType },
                ReturnDynamicEntities = true
            };
            DynamicEntity result = (DynamicEntity)((RetrieveResponse)orgContext.SdkService.Execute(request)).BusinessEntity;
            // Single throws unless exactly one returned property is named owninguser, so a record
            // without an owner makes this method throw instead of returning false.
            var user = result.Properties.Single(prop => prop.Name == "owninguser");

            // The property is cast to LookupProperty, and the lookup's Guid is compared with
            // userId.
            Guid addrGuid = ((LookupProperty)user).Value.Value;
            return userId == addrGuid;
        }
    }
}
