/*
 * Collects one organization's settings from a CRMConfigFile. These are the CRM, SQL and grid
 * setting objects, the display name and license path, the shared discovery server URL, and a few
 * tuning values read from /configuration/<org>/CRMSettings. Every constructor sets the config file
 * first and then calls Initialize, which reads everything once; the properties only return the
 * stored values.
 */
using System;
using System.Xml.XPath;
using System.Security.Cryptography;

namespace beltavia.MsCrm.Core.Settings
{
    public class CRMSettings
    {
        private CRMConfigFile m_oConfigFile;
        private CRMLoginSettings m_oCRMLogin;
        private SQLLoginSettings m_oSQLLogin;
        private GridSettings _gridSettings;

        private string m_sLicense;
        private string m_sLogFile;
        private int m_iCashingInterval = 5;     // in minutes
        private int m_iBulkSizeForSQL = 100;    // number of records

        private bool m_bProcessDeactivatedRecords;
        private string m_sOrgDispName;
        private string m_sDiscoveryServerUrl;

        public CRMConfigFile ConfigFile
        {
            get { return m_oConfigFile; }
        }

        public CRMLoginSettings CRMLogin
        {
            get { return m_oCRMLogin; }
        }

        public SQLLoginSettings SQLLogin
        {
            get { return m_oSQLLogin; }
        }

        public GridSettings GridSettings
        {
            get { return _gridSettings; }
        }

        public string OrganizationDisplayName
        {
            get { return this.m_sOrgDispName; }
        }

        public string DiscoveryServerUrl
        {
            get { return m_sDiscoveryServerUrl; }
        }

        public string LicensePath
        {
            get { return this.m_sLicense; }
        }

        public string LogFile
        {
            get { return this.m_sLogFile; }
        }

        public int CashingInterval
        {
            get { return this.m_iCashingInterval; }
        }

        public int BulkSizeForSQL
        {
            get { return m_iBulkSizeForSQL; }
        }

        public bool ProcessDeactivatedRecords
        {
            get { return m_bProcessDeactivatedRecords; }
        }

        /// <summary>
        /// Uses the parameterless CRMConfigFile, as MsCrmOrganizationNameManager.Get(string) does.
        /// </summary>
        public CRMSettings(string sOrgName)
        {
            this.m_oConfigFile = new CRMConfigFile();
            this.Initialize(sOrgName);
        }

        /// <summary>
        /// This method is added for compatibility reasons.
        /// Please use CRMSettings(string sOrgName, CRMconfgFile oConfigFile) cnstructor.
        /// </summary>
        public CRMSettings(string sOrgName, string sConfigFile)
        {
            this.m_oConfigFile = new CRMConfigFile(sConfigFile, true);
            this.Initialize(sOrgName);
        }

        public CRMSettings(string sOrgName, CRMConfigFile oConfigFile)
        {
            this.m_oConfigFile = oConfigFile;
            this.Initialize(sOrgName);
        }

        protected void Initialize(string sOrgName)
        {
            // Login settings wrapper
            m_oCRMLogin = new CRMLoginSettings(sOrgName, m_oConfigFile);
            m_oSQLLogin = new SQLLoginSettings(sOrgName, m_oConfigFile);
            _gridSettings = new GridSettings(sOrgName, m_oConfigFile);

            // Other important info
            string sBaseNode = "/configuration/" + sOrgName;

            // The display name is the Name attribute of the organization element, the same
            // attribute MsCrmOrganizationNameManager resolves against.
            NamedArray oOrgInfo = m_oConfigFile.GetAttributes(sBaseNode);
            m_sOrgDispName = oOrgInfo.GetValue("Name");
            // The discovery server comes from the shared qDefaults section, not from the
            // organization element.
            m_sDiscoveryServerUrl = m_oConfigFile.GetValue("/configuration/qDefaults/CRMSettings", "CRMServer");

            m_sLicense = m_oConfigFile.GetValue(sBaseNode, "License").Trim();

            m_sLogFile = m_oConfigFile.GetValue(sBaseNode + "/CRMSettings", "LogFile").Trim();
            string sProcessDeactivatedRecords = m_oConfigFile.GetValue(sBaseNode + "/CRMSettings", "ProcessDeactivatedRecords").Trim();
			// Accepts "true" or "yes" in any case, and "1"; any other text, including an empty
			// value, gives false.
			m_bProcessDeactivatedRecords = sProcessDeactivatedRecords.ToLower() == "true" || sProcessDeactivatedRecords.ToLower() == "yes" || sProcessDeactivatedRecords == "1";
            string sCashingInterval = m_oConfigFile.GetValue(sBaseNode + "/CRMSettings", "CashingInterval").Trim();
            // Convert.ToInt32 throws on empty or non-numeric text, so a missing or invalid
            // CashingInterval falls back to 5 minutes, while "10" gives 10.
            try
            {
                this.m_iCashingInterval = Convert.ToInt32(sCashingInterval);
            }
            catch (Exception)
            {
                this.m_iCashingInterval = 5;
            }

            string sBulkSize = m_oConfigFile.GetValue(sBaseNode + "/CRMSettings", "BulkSizeForSQL").Trim();
            // TryParse writes 0 into the field when it fails, so the default of 100 has to be set
            // again here.
            if (!int.TryParse(sBulkSize, out m_iBulkSizeForSQL))
            {
                m_iBulkSizeForSQL = 100;
            }
        }
    }
}
