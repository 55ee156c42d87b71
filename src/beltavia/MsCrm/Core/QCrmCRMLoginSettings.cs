using System;
using System.Text;
using System.Xml;




namespace beltavia.MsCrm.Core
{
    /// <summary>
    /// This object keeps login-information about the CRM-Server.
    /// </summary>
    public sealed class QCrmCrmLoginSettings
    {
        /// <summary>
        /// The node name is matched case-insensitively against "crmlogin". Null or another name
        /// throws before any field is set.
        /// </summary>
        public QCrmCrmLoginSettings (XmlNode v_xmlCrmLoginSettings)
        {
            if (v_xmlCrmLoginSettings == null)
            {
                throw new QCrmException (QCrmErrorMessages.ArgumentIsNull, "v_xmlSqlSettings", QCrmException.ErrorTypes.InternalCodingError);
            }
            if (v_xmlCrmLoginSettings.Name.ToLower() != "crmlogin")
            {
                throw new QCrmException ("Invalid argument", "v_xmlCrmLoginSettings", QCrmException.ErrorTypes.InternalCodingError);
            }
            InitializeInternal(v_xmlCrmLoginSettings);
        }

        private string m_sCrmUser;
        private string m_sCrmUserDomain;
        private string m_sCrmUserPassword;
        private string m_sCrmServerUrl;
        private string m_sCrmServicesUrl;


        /// <summary>
        /// The CRM user.
        /// </summary>
        public string CrmUser { get { return m_sCrmUser; } }

        /// <summary>
        /// The domain of the CRM user.
        /// </summary>
        public string CrmUserDomain { get { return m_sCrmUserDomain; } }

        /// <summary>
        /// The password of the CRM user.
        /// </summary>
        public string CrmUserPassword { get { return m_sCrmUserPassword; } }

        /// <summary>
        /// The URL of the CRM server.
        /// </summary>
        public string CrmServerUrl { get { return m_sCrmServerUrl; } }

        /// <summary>
        /// The URL of the CRM Services (Web services).
        /// </summary>
        public string CrmServicesUrl { get { return m_sCrmServicesUrl; } }


        private void InitializeInternal(XmlNode v_xmlCrmLoginSettings)
        {
            // Attribute names are matched case-insensitively. If "User" and "user" both appear,
            // the later one wins. A missing attribute leaves its property null.
            foreach (XmlAttribute xaAttribute in v_xmlCrmLoginSettings.Attributes)
            {
                switch (xaAttribute.Name.ToLower())
                {
                    case "user": // User
                        m_sCrmUser = xaAttribute.Value;
                        break;
                    case "domain": // Domain
                        m_sCrmUserDomain = xaAttribute.Value;
                        break;
                    case "password": // Password
                        // The stored password is run through Encoder.DecodeStr, so it must be in
                        // that hex form or reading the settings throws.
                        m_sCrmUserPassword = beltavia.MsCrm.Core.Encoder.DecodeStr(xaAttribute.Value);
                        break;
                    case "mscrmserver": // CRM Server
                        m_sCrmServerUrl = xaAttribute.Value;
                        break;
                    case "mscrmservices": // CRM Services
                        m_sCrmServicesUrl = xaAttribute.Value;
                        break;

                    // Unknown attributes are skipped, so extra attributes never cause an error.
                    default:
                        // Ignore undocumented attributes.
                        continue;
                }
            }
        }

    }
}
