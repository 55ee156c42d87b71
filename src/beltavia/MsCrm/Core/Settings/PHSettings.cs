/*
 * Reads a module's options from the organization's PHSettings node; a missing node leaves the
 * module disabled with the field defaults. ShowSimilarity and Containers are read only when the
 * module is enabled, while Prefix is read whenever the node exists and replaces the default only
 * when non-empty. Every value read is lower-cased.
 */
using beltavia.Common;
using beltavia.MsCrm.Core;

namespace beltavia.MsCrm.Core.Settings
{
	public class PHSettings
	{
        /// <summary>
        /// Stored as disabled and exposed inverted through Enabled.
        /// </summary>
        private bool m_bDisabled;
        private bool m_bShowSimilarity = false;
        private string m_sContainers="";
        private string m_sPrefix="ralnono";

        public bool Enabled
        {
            get { return !m_bDisabled; }
        }
        public bool ShowSimilarity
        {
            get { return m_bShowSimilarity; }
        }

        public string Containers
        {
            get { return m_sContainers; }
        }

        public string Prefix
        {
            get { return m_sPrefix; }
        }

        public PHSettings(string sOrgName, CRMConfigFile oFile)
		{
            string sXPathPHSettings = "/configuration/" + sOrgName + "/PHSettings";
            // A missing node both disables the module and skips every read below, including
            // Prefix.
            if (!oFile.IsNodeExists(sXPathPHSettings))
            {
                m_bDisabled = true;
                return;
            }

            //Disabled
            string sDisable = oFile.GetValue(sXPathPHSettings, "DisableModule").ToLower();
            m_bDisabled = Convert.ObjectToBool(sDisable);

            if (!m_bDisabled)
            {
                string sTmp = oFile.GetValue(sXPathPHSettings, "ShowSimilarity").ToLower();
                // Only "1", "yes" or "true", in any case, switch this on; any other value leaves
                // it false.
                if (sTmp == "1" || sTmp == "yes" || sTmp == "true")
                    m_bShowSimilarity = true;
                //----------------------
                //Container types
                m_sContainers = oFile.GetValue(sXPathPHSettings, "Containers").ToLower();
            }

            //----------------------
            //Prefix
            string sPrefix = oFile.GetValue(sXPathPHSettings, "Prefix").ToLower();
            // An empty or missing Prefix value keeps the built-in default.
            if (!string.IsNullOrEmpty(sPrefix))
                m_sPrefix = sPrefix;
		}
	}
}
