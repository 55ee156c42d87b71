/*
 * Reads SQL login settings from an SQLLogin XML element and builds a connection string for a
 * database named after the organization. The constructor checks the element, then
 * InitializeInternal resets every field to a default, copies recognized attributes, requires
 * Server and MSCRMDatabase, and composes the string. Values are fixed after construction; the
 * properties only return them.
 */
using System;
using System.Text;
using System.Xml;



namespace beltavia.MsCrm.Core
{
    /// <summary>
    /// This object keeps login-information about the ms-sql-server of the CRM-System.
    /// </summary>
    public sealed class QCrmSqlSettings
    {

        public QCrmSqlSettings(XmlNode v_xmlSqlSettings, string v_sOrgName)
        {
            if (v_xmlSqlSettings == null)
            {
                throw new QCrmException(QCrmErrorMessages.ArgumentIsNull,
                                        "v_xmlSqlSettings",
                                        QCrmException.ErrorTypes.InternalCodingError,
                                        null);
            }
            // The name test ignores case, so "SQLLogin" and "sqllogin" both pass; on failure the
            // actual node name is reported as the detail.
            if (string.Compare(v_xmlSqlSettings.Name, "sqllogin", true) != 0)
            {
                throw new QCrmException("Unexpected argument value",
                                        v_xmlSqlSettings.Name,
                                        QCrmException.ErrorTypes.InternalCodingError,
                                        null);
            }
            InitializeInternal(v_xmlSqlSettings, v_sOrgName);
        }

        /// <summary>
        /// Required by InitializeInternal, yet the connection string targets QCrmDatabase instead.
        /// </summary>
        private string m_sCrmDatabase;
        /// <summary>
        /// Derived from the organization name, not read from XML.
        /// </summary>
        private string m_sQCrmDatabase;
        /// <summary>
        /// Stored upper-cased so "sql", "Sql" and "SQL" all select SQL authentication.
        /// </summary>
        private string m_sSqlAuthMode;
        private string m_sSqlConnectionString;
        private string m_sSqlImportTableName;
        /// <summary>
        /// Defaults to true when no Pooling attribute is present.
        /// </summary>
        private bool m_bSqlPooling;
        private string m_sSqlReportsTableName;
        private string m_sSqlServer;
        private string m_sSqlUserDomain;
        private string m_sSqlUserName;
        private string m_sSqlUserPwd;


        public string CrmDatabase
        {
            get { return m_sCrmDatabase; }
        }
    
        
        public string QCrmDatabase
        {
            get { return m_sQCrmDatabase; }
        }


        public string SqlAuthMode
        {
            get { return m_sSqlAuthMode; }
        }

        public string SqlConnectionString
        {
            get { return m_sSqlConnectionString; }
        }

        public string SqlImportTableName
        {
            get { return m_sSqlImportTableName; }
        }

        public bool SqlPooling
        {
            get { return m_bSqlPooling; }
        }

        public string SqlReportsTableName
        {
            get { return m_sSqlReportsTableName; }
        }

        public string SqlServer
        {
            get { return m_sSqlServer; }
        }

        public string SqlUserDomain
        {
            get { return m_sSqlUserDomain; }
        }

        public string SqlUserName
        {
            get { return m_sSqlUserName; }
        }

        public string SqlUserPwd
        {
            get { return m_sSqlUserPwd; }
        }


        private void InitializeInternal(XmlNode v_xmlSqlSettings, string v_sOrgName)
        {
            // Defaults are set first, so a missing attribute leaves an empty string rather than
            // null.
            m_sCrmDatabase = string.Empty;
            m_sSqlAuthMode = string.Empty;
            m_bSqlPooling = true;
            m_sSqlServer = string.Empty;
            m_sSqlUserDomain = string.Empty;
            m_sSqlUserName = string.Empty;
            m_sSqlUserPwd = string.Empty;

            foreach (XmlAttribute xaAttribute in v_xmlSqlSettings.Attributes)
            {
                // Attribute names are lower-cased before matching, so any casing works; names not
                // listed are ignored.
                switch (xaAttribute.Name.ToLower())
                {
                    case "server":
                        m_sSqlServer = xaAttribute.Value;
                        break;
                    case "mscrmdatabase":
                        m_sCrmDatabase = xaAttribute.Value;
                        break;
                    case "authmode":
                        m_sSqlAuthMode = xaAttribute.Value.ToUpper();
                        break;
                    case "domain":
                        m_sSqlUserDomain = xaAttribute.Value;
                        break;
                    case "user":
                        m_sSqlUserName = xaAttribute.Value;
                        break;
                    case "password":
                        // The stored value is run through Encoder.DecodeStr; an empty value stays
                        // empty, while a value whose length is not a multiple of 4 or that holds
                        // non-hex digits throws, failing construction.
                        m_sSqlUserPwd = beltavia.MsCrm.Core.Encoder.DecodeStr(xaAttribute.Value);
                        break;
                    case "pooling":
                        m_bSqlPooling = beltavia.Common.Convert.ObjectToBool(xaAttribute.Value);
                        break;
                }
            }
            // Checked after the loop, so attribute order does not matter.
            if (string.IsNullOrEmpty(m_sSqlServer))
            {
                throw new QCrmFormatException(string.Format(QCrmErrorMessages.ConfigElementNotFoundF, "SQLLogin[@Server]"));
            }
            if (string.IsNullOrEmpty(m_sCrmDatabase))
            {
                throw new QCrmFormatException(string.Format(QCrmErrorMessages.ConfigElementNotFoundF, "SQLLogin[@MSCRMDatabase]"));
            }

            // The organization name with an underscore and a fixed suffix appended.
            m_sQCrmDatabase = string.Format("{0}_beltavia", v_sOrgName);
            m_sSqlImportTableName = "Import";
            m_sSqlReportsTableName = "Reports";

            // Connect Timeout is in seconds, so 600 allows ten minutes to connect.
            m_sSqlConnectionString = string.Format("Packet Size=4096;Application Name=beltavia_for_CRM;Data Source={0};Initial Catalog={1};Connect Timeout=600;",
                                                   m_sSqlServer,
                                                   m_sQCrmDatabase);

            // Only the "SQL" mode puts user and password into the string; any other mode,
            // including an empty one, uses SSPI, and the domain is never used.
            m_sSqlConnectionString += (m_sSqlAuthMode == "SQL" ? string.Format("User Id={0};Password={1};", m_sSqlUserName, m_sSqlUserPwd) : "Integrated Security=SSPI;");
            // The bool prints as True or False, e.g. the string ends "...Integrated
            // Security=SSPI;Pooling=True".
            m_sSqlConnectionString += string.Format("Pooling={0}", m_bSqlPooling);
        }

    }
}
