using System;

namespace beltavia.MsCrm.Core.Settings
{
    /// <summary>
    /// common CRM info settings
    /// </summary>
    public class CRMLoginSettings
    {
        protected string m_sCRMUserName;
        public string User
        {
            get { return m_sCRMUserName; }
        }
        protected string m_sCRMUserPwd;
        public string Password
        {
            get { return m_sCRMUserPwd; }
        }
        protected string m_sCRMUserDomain;
        public string Domain
        {
            get { return m_sCRMUserDomain; }
        }
        protected string m_sCRMBatchUserName;
        public string BatchUserName
        {
            get { return m_sCRMBatchUserName; }
        }
        protected string m_sCRMBatchUserPwd;
        public string BatchUserPwd
        {
            get { return m_sCRMBatchUserPwd; }
        }
        protected string m_sCRMBatchUserDomain;
        public string BatchUserDomain
        {
            get { return m_sCRMBatchUserDomain; }
        }
        protected string m_sCRMServer;
        public string CrmServer
        {
            get { return m_sCRMServer; }
        }
        protected string m_sCRMServicesDir;
        public string ServicesServer
        {
            get { return m_sCRMServicesDir; }
        }

        /// <summary>
        /// reads header settings from credentials  
        /// </summary>
        /// <param name="sOrgName"></param>
        /// <param name="oFile"></param>
        public CRMLoginSettings(string sOrgName, CRMConfigFile oFile)
        {
            try
            {
                //constant names
                string sCRMLogin = @"/configuration/" + sOrgName + @"/CRMSettings/CRMLogin";
                string sCRMBatchLogin = @"/configuration/" + sOrgName + @"/CRMSettings/CRMBatchLogin";

                m_sCRMUserName = oFile.GetValue(sCRMLogin, "User");
                if (m_sCRMUserName != "")
                {//we have CRM login info and work with CRM
                    // The stored password is decoded before use; a decoding failure goes to the
                    // catch below and leaves the rest unread.
                    m_sCRMUserPwd = Encoder.DecodeStr(oFile.GetValue(sCRMLogin, "Password"));
                    m_sCRMUserDomain = oFile.GetValue(sCRMLogin, "Domain");
                    m_sCRMServer = oFile.GetValue(sCRMLogin, "MSCRMServer");
                    m_sCRMServicesDir = oFile.GetValue(sCRMLogin, "MSCRMServices");
                    // A trailing '/' is appended unless the path already ends in '/' or '\', so
                    // later code can join a service name directly: "x/crm" becomes "x/crm/".
                    int iLen = m_sCRMServicesDir.Length;
                    if (iLen > 0 && m_sCRMServicesDir[iLen - 1] != '/' && m_sCRMServicesDir[iLen - 1] != '\\')
                    {
                        m_sCRMServicesDir += "/";
                    }
                }
                // Batch credentials are optional and are read separately from the main login.
                m_sCRMBatchUserName = oFile.GetValue(sCRMBatchLogin, "User");
                if (m_sCRMBatchUserName != "")
                {//we have CRM batch login info and work with CRM
                    m_sCRMBatchUserPwd = Encoder.DecodeStr(oFile.GetValue(sCRMBatchLogin, "Password"));
                    m_sCRMBatchUserDomain = oFile.GetValue(sCRMBatchLogin, "Domain");
                }
                // When the main user or services path is missing the exception is swallowed by the
                // catch below, so the constructor never throws and leaves fields partly set.
                if (m_sCRMUserName == "" || m_sCRMServicesDir == "")
                {
                    throw new Exception("Cannot read necessary info from node \"" + sCRMLogin + "\" in configuration file: \n\""
                                        + oFile.Path + "\"");
                }
            }
            catch
            {//something strange happened while processing or deciphering the CRM credentials info.
                //But this isn't the case. Program cannot work with MSCRM un some jobs...
                return;
            }
        }

        /// <summary>
        /// initializes new instance of CRMLoginSettings
        /// </summary>
        /// <param name="v_sCRMUserDomain"></param>
        /// <param name="v_sCRMUserName"></param>
        /// <param name="v_sCRMUserPwd"></param>
        /// <param name="v_sCRMServicesDir"></param>
        public CRMLoginSettings(string v_sCRMUserDomain, string v_sCRMUserName, string v_sCRMUserPwd, string v_sCRMServicesDir)
        {
            // Batch fields are reset to empty here; the server field stays unset.
            m_sCRMUserDomain = v_sCRMUserDomain;
            m_sCRMUserName = v_sCRMUserName;
            m_sCRMUserPwd = v_sCRMUserPwd;
            m_sCRMServicesDir = v_sCRMServicesDir;
            m_sCRMBatchUserDomain = "";
            m_sCRMBatchUserName = "";
            m_sCRMBatchUserPwd = "";
        }//public CRMLoginSettings(string v_sCRMUserDomain, string v_sCRMUserName, string v_sCRMUserPwd, string v_sCRMServicesDir)
    }
}
