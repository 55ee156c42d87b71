/*
 * Holds one organization's SQL Server connection settings and builds connection strings from them
 * for the CRM database and the add-on database. Settings come either from the SQLLogin element
 * under the organization's CRMSettings in the config file or from constructor arguments. Both
 * paths finish in ConfigureTables, which fixes the add-on catalog name and the import and reports
 * table names.
 */
using System;
using System.Linq;
using System.Text;

namespace beltavia.MsCrm.Core.Settings
{
    /// <summary>
    /// SQL connection settings for one organization, read from the config file or supplied
    /// directly. The add-on's own database is always "&lt;org&gt;_beltavia".
    /// </summary>
    public class SQLLoginSettings
    {
        protected string m_sSQLServer;

        protected string m_sSQLCRMInitialCatalog;
        protected string m_sSQLQInitialCatalog;

        /// <summary>
        /// Stored uppercase; GetConnString treats only "SQL" as SQL authentication.
        /// </summary>
        protected string m_sSQLAuthMode;
        protected string m_sSQLUserDomain;
        protected string m_sSQLUserName;
        protected string m_sSQLUserPwd;

        /// <summary>
        /// Stays true unless the config-file constructor reads a value; the argument constructor
        /// never changes it.
        /// </summary>
        protected bool m_bSQLPoolingEnabled = true;

        protected bool m_bSQLImportTableEnabled;
        protected string m_sSQLImportTableName;

        protected bool m_bSQLReportsTableEnabled;
        protected string m_sSQLReportsTableName;

        #region Public Properties

        public string Server
        {
            get { return this.m_sSQLServer; }
        }

        public string CRMInitialCatalog
        {
            get { return this.m_sSQLCRMInitialCatalog; }
        }

        public string QInitialCatalog
        {
            get { return this.m_sSQLQInitialCatalog; }
        }

        public string AuthMode
        {
            get { return this.m_sSQLAuthMode; }
        }

        public string UserDomain
        {
            get { return this.m_sSQLUserDomain; }
        }

        public string UserName
        {
            get { return this.m_sSQLUserName; }
        }

        public string UserPwd
        {
            get { return this.m_sSQLUserPwd; }
        }

        public bool PoolingEnabled
        {
            get { return m_bSQLPoolingEnabled; }
        }

        public bool ImportTableEnabled
        {
            get { return m_bSQLImportTableEnabled; }
        }

        public string ImportTableName
        {
            get { return m_sSQLImportTableName; }
        }

        public bool ReportsTableEnabled
        {
            get { return m_bSQLReportsTableEnabled; }
        }

        public string ReportsTableName
        {
            get { return m_sSQLReportsTableName; }
        }
        #endregion

        #region Initialization

        /// <summary>
        /// This constructor reads the settings from the configuration file.
        /// </summary>
        /// <param name="sOrgName">The organization name.</param>
        /// <param name="oFile">The config file from which the settings are read.</param>
        public SQLLoginSettings(string sOrgName, CRMConfigFile oFile)
        {
            // Every exception in this block is swallowed, including the one thrown below for a
            // missing server or MSCRMDatabase. A bad config therefore leaves those fields null,
            // and construction still succeeds with the table settings configured.
            try
            {
                string sBaseNode = "/configuration/" + sOrgName + "/CRMSettings/SQLLogin";
                string sPoolingEnabled = "";

                m_sSQLServer = oFile.GetValue(sBaseNode, "Server");
                // Without a Server value, none of the other values are read.
                if (!string.IsNullOrEmpty(m_sSQLServer))
                {
                    m_sSQLCRMInitialCatalog = oFile.GetValue(sBaseNode, "MSCRMDatabase");
                    m_sSQLAuthMode = oFile.GetValue(sBaseNode, "AuthMode").ToUpper();
                    m_sSQLUserDomain = oFile.GetValue(sBaseNode, "Domain");
                    m_sSQLUserName = oFile.GetValue(sBaseNode, "User");
                    // The config value is passed through Encoder.DecodeStr before it is stored;
                    // the argument constructor stores its password unchanged.
                    m_sSQLUserPwd = Encoder.DecodeStr(oFile.GetValue(sBaseNode, "Password"));
                    sPoolingEnabled = oFile.GetValue(sBaseNode, "Pooling").ToLower();
                }

                if (string.IsNullOrEmpty(m_sSQLServer) || string.IsNullOrEmpty(m_sSQLCRMInitialCatalog))
                {
                    throw new Exception("Cannot read necessary info from node " +
                                        "\"" + sBaseNode + "\"" +
                                        " in configuration file: " + "\n\"" + oFile.Path + "\"");
                }

                // An empty org-level Pooling value falls back to SQLPooling under
                // /configuration/CRMSettings.
                if (string.IsNullOrEmpty(sPoolingEnabled))
                {
                    sPoolingEnabled = oFile.GetValue("/configuration/CRMSettings", "SQLPooling");
                }
                m_bSQLPoolingEnabled = beltavia.Common.Convert.ObjectToBool(sPoolingEnabled);
            }
            catch { ;}

            ConfigureTables(sOrgName);
        }

        /// <summary>
        /// This constructor sets the settings supplied.
        /// </summary>
        public SQLLoginSettings(string sOrgName, string sSQLServer,
                                 string sSQLCRMInitialCatalog,
                                 string sSQLAuthMode,
                                 string sSQLUserDomain,
                                 string sSQLUserName,
                                 string sSQLUserPwd
                               )
        {
            m_sSQLServer = sSQLServer;
            m_sSQLCRMInitialCatalog = sSQLCRMInitialCatalog;
            // sSQLAuthMode must not be null, because it is uppercased here.
            m_sSQLAuthMode = sSQLAuthMode.ToUpper();
            m_sSQLUserDomain = sSQLUserDomain;
            m_sSQLUserName = sSQLUserName;
            m_sSQLUserPwd = sSQLUserPwd;

            ConfigureTables(sOrgName);
        }

        protected void ConfigureTables(string sOrgName)
        {
            m_sSQLQInitialCatalog = sOrgName + "_beltavia";

            m_bSQLImportTableEnabled = true;
            m_sSQLImportTableName = "Import";

            m_bSQLReportsTableEnabled = true;
            m_sSQLReportsTableName = "Reports";
        }

        #endregion

        #region Methods

        /// <summary>
        /// With AuthMode "SQL", server "srv", user "u", password "p", app "app", catalog "c" and
        /// pooling off, this gives "Packet Size=4096;Application Name=app;Data Source=srv;Initial
        /// Catalog=c;Connect Timeout=600;User Id=u;Password=p;Pooling=False". Any other AuthMode,
        /// including null, uses Integrated Security=SSPI.
        /// </summary>
        public string GetConnString(string sAppName, string sInitialCatalog)
        {
            string sConnString =
                "Packet Size=4096;" +
                "Application Name=" + sAppName + ";" +
                "Data Source=" + Server + ";" +
                "Initial Catalog=" + sInitialCatalog + ";" +
                "Connect Timeout=600;";
            if (this.AuthMode == "SQL")
            {
                sConnString +=
                    "User Id=" + UserName + ";" +
                    "Password=" + UserPwd;
            }
            else
            {
                sConnString +=
                    "Integrated Security=SSPI";
            }

            if (!this.PoolingEnabled)
            {
                // The leading semicolon is needed because the authentication part ends without
                // one.
                sConnString += ";Pooling=False";
            }

            return sConnString;
        }

        public string GetCRMConnString()
        {
            return GetConnString("beltavia_for_CRM", CRMInitialCatalog);
        }

        /// <summary>
        /// Uses the same application name as GetCRMConnString; only the catalog differs.
        /// </summary>
        public string GetQConnString()
        {
            return GetConnString("beltavia_for_CRM", QInitialCatalog);
        }

        #endregion
    }
}
