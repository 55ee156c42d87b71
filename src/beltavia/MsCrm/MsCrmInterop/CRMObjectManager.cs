using System;
using System.Net;
using System.Web.Services.Protocols;
using beltavia.MsCrm.Core;
using beltavia.MsCrm.Core.Settings;

namespace beltavia.MsCrm.MsCrmInterop {
	/// <summary>
	/// The CRMObjectManager  class
	/// </summary>
	public sealed class CRMObjectManager {
		/// <summary>
		/// The CRM settings
		/// </summary>
		readonly CRMSettings m_oCRMSettings;
		/// <summary>
		/// Is object initialized
		/// </summary>
		private bool m_bInitialized;
		/// <summary>
		/// The CRM Services Directory
		/// </summary>
		private string m_sCRMServicesDir;
		/// <summary>
		/// The CRM User
		/// </summary>
		private MsCrmUser m_oCrmUser;
		/// <summary>
		/// The CRM Service
		/// </summary>
		private MsCrmSdkWebService m_oCRMService;

		/// <summary>
		/// The CRM Service for metadata operation
		/// </summary>
		private MsCrmMetadataWebService m_oMDService;

		private string m_sCrmUserName;
		/// <summary>
		/// The CRM version
		/// </summary>
		private MsCrmVersionManager _oCrmVersion;
		private MsCrmObjectsNameManager _oObjNameManager;
		private MsCrmObjectsMetadataManager _oObjMetadataManager;

		/// <summary>
		/// Passes an empty config file name, so CRMSettings falls back to its default
		/// configuration.
		/// </summary>
		public CRMObjectManager(string sOrgName, bool bUseAdminRights, MsCrmObjectsNameManager objNameManager, MsCrmObjectsMetadataManager objMetadataManager)
			: this(sOrgName, "", bUseAdminRights, objNameManager, objMetadataManager) {
		}

		public CRMObjectManager(string orgName, string sConfigFile, bool bUseAdminRights, MsCrmObjectsNameManager objNameManager, MsCrmObjectsMetadataManager objMetadataManager) {
			// The display name is turned into the internal organization name before settings load,
			// and both settings and services use the internal name.
			string sOrgName = MsCrmOrganizationNameManager.Get(orgName).InternalName;
			m_oCRMSettings = new CRMSettings(sOrgName, sConfigFile);
			try {
				if (bUseAdminRights) {
					// Admin mode takes user, password, domain and server from the configured
					// login. Otherwise empty values make Initialize use the process's default
					// network credentials and the configured server.
					Initialize(sOrgName, m_oCRMSettings.CRMLogin.User, m_oCRMSettings.CRMLogin.Password, m_oCRMSettings.CRMLogin.Domain, m_oCRMSettings.CRMLogin.ServicesServer, objNameManager, objMetadataManager);
				}
				else {
					Initialize(sOrgName, String.Empty, String.Empty, String.Empty, String.Empty, objNameManager, objMetadataManager);
				}
			}
			catch (SoapException ex) {
				// SOAP faults carry the server message in Detail (else their own message), so that
				// text is reported with code 768. Any other failure is reported with code 256.
				throw new QCrmException("Cannot initialize object manager", ex.Detail != null ? ex.Detail.InnerText : ex.Message, 768, ex);
			}
			catch (Exception ex) {
				throw new QCrmException("Cannot initialize object manager", ex.Message, 256, ex);
			}
		}

		/// <summary>
		/// Settings come from the default config file, as for the metadata service.
		/// </summary>
		public CRMObjectManager(string sOrgName, string sCRMUserName, string sCRMUserPwd, string sCRMUserDomain, string sCRMServicesDir, MsCrmObjectsNameManager objNameManager, MsCrmObjectsMetadataManager objMetadataManager) {
			m_oCRMSettings = new CRMSettings(sOrgName);
			Initialize(sOrgName, sCRMUserName, sCRMUserPwd, sCRMUserDomain, sCRMServicesDir, objNameManager, objMetadataManager);
		}

		public MsCrmSdkWebService CrmService {
			get { return m_oCRMService; }
		}

		public CRMSettings CrmSettings {
			get { return m_oCRMSettings; }
		}

		public MsCrmUser CrmUser {
			// The user is created on first access and then cached. The first call may contact the
			// service.
			get { return m_oCrmUser ?? (m_oCrmUser = new MsCrmUser(m_oCRMService)); }
		}

		public double CrmVersion {
			get { return _oCrmVersion.AsNumber; }
		}

		public MsCrmObjectsNameManager ObjectsName {
			get { return _oObjNameManager; }
		}

		public MsCrmObjectsMetadataManager ObjectsMetadata {
			get { return _oObjMetadataManager; }
		}

		/// <summary>
		/// Sets the user name before credentials are chosen, because an empty or null name selects
		/// the process default credentials.
		/// </summary>
		private void Initialize(string sOrgName, string userName, string sCRMUserPwd, string sCRMUserDomain, string sCRMServicesDir, MsCrmObjectsNameManager objNameManager, MsCrmObjectsMetadataManager objMetadataManager) {
			m_sCrmUserName = userName;
			// Only the empty string falls back to the configured server. A null directory is kept
			// as null.
			if (sCRMServicesDir != "") {
				m_sCRMServicesDir = sCRMServicesDir;
			}
			else {
				m_sCRMServicesDir = m_oCRMSettings.CRMLogin.ServicesServer;
			}

			// Do impersonalisation
			ICredentials credentials = String.IsNullOrEmpty(m_sCrmUserName) ? CredentialCache.DefaultNetworkCredentials : new NetworkCredential(m_sCrmUserName, sCRMUserPwd, sCRMUserDomain);
			m_oCRMService = MsCrmSdkWebService.CreateService(m_sCRMServicesDir, sOrgName, credentials);
			// The metadata service reads its own default config file. It does not use the
			// credentials above or sConfigFile.
			m_oMDService = MsCrmMetadataWebService.CreateService(new CRMConfigFile(), sOrgName, true);			
			
			// The version is read through the service created just above, so this line must come
			// after it.
			_oCrmVersion = new MsCrmVersionManager(m_oCRMService);
			_oObjNameManager = objNameManager;
			_oObjMetadataManager = objMetadataManager;
			
			// Let the object know it has been initialized
			m_bInitialized = true;
		}

		/// <summary>
		/// Tells whether the object has been initialized
		/// </summary>
		/// <returns>true if the object is initialized</returns>
		public bool IsInitialized() {
			return m_bInitialized;
		}

		/// <summary>
		/// Gets a CrmObject query
		/// </summary>
		/// <returns>A new CrmObject query</returns>
		public CRMObjectQuery GetCRMQuery() {
			CRMObjectQuery oCrm = new CRMObjectQuery();
			oCrm.Initialize(m_oCRMService, m_oCRMSettings.ProcessDeactivatedRecords);
			return oCrm;
		}

		/// <summary>
		/// Gets a CrmObject
		/// </summary>
		/// <param name="objName">The name of the CrmObject</param>
		/// <returns>A new CrmObject</returns>
		public CrmObject GetCRMObject(string objName) {
			// Maps the entity name to its type code through the name manager, then uses the
			// deactivated-records setting from the configuration.
			int iObjectType = ObjectsName[objName];
			return GetCRMObject(iObjectType, m_oCRMSettings.ProcessDeactivatedRecords);
		}

		/// <summary>
		/// Gets a CrmObject
		/// </summary>
		/// <param name="iObjectType">The type of the CrmObject</param>
		/// <returns>A new CrmObject</returns>
		public CrmObject GetCRMObject(int iObjectType) {
			return GetCRMObject(iObjectType, m_oCRMSettings.ProcessDeactivatedRecords);
		}

		/// <summary>
		/// Gets a CrmObject
		/// </summary>
		/// <param name="iObjectType">The type of the CrmObject</param>
		/// <param name="bProcessDeactivatedRecords">Do we process deactivated records?</param>
		/// <returns>A new CrmObject</returns>
		public CrmObject GetCRMObject(int iObjectType, bool bProcessDeactivatedRecords) {
			// Forces creation of CrmUser, so the first object fetched also looks up the current
			// user's Id.
			CrmObject oObject = new CrmObject(ObjectsName[iObjectType], ObjectsName, ObjectsMetadata, false);
			oObject.Initialize(m_oCRMService, m_oMDService, m_oCRMSettings.ConfigFile, CrmUser.Id, m_oCRMSettings.SQLLogin, bProcessDeactivatedRecords);
			return oObject;
		}

		/// <summary>
		/// Gets a CrmObject
		/// </summary>
		/// <param name="objName">The name of the CrmObject</param>
		/// <param name="bProcessDeactivatedRecords">Do we process deactivated records?</param>
		/// <returns>A new CrmObject</returns>
		public CrmObject GetCRMObject(string objName, bool bProcessDeactivatedRecords) {
			int iObjectType = ObjectsName[objName];
			return GetCRMObject(iObjectType, bProcessDeactivatedRecords);
		}

		/// <summary>
		/// Gets a CRM Customization
		/// </summary>
		/// <param name="v_sLanguageCode">The Language Code</param>
		/// <returns>A new CRMObjectCustomization</returns>
		public CRMObjectCustomization GetCRMCustomization(string v_sLanguageCode) {
			CRMObjectCustomization crm_cst = new CRMObjectCustomization();
			crm_cst.Initialize(m_oMDService, v_sLanguageCode);
			return crm_cst;
		}
	}
}
