/*
 * Reads an organisation's BPSettings element from a CRMConfigFile into an enabled flag and a
 * lowercased container string.
 */
using System;

namespace beltavia.MsCrm.Core.Settings
{
    public class BPSettings
    {
        private bool m_bDisabled = false;
        private string m_sContainers = "";

        public bool Enabled
        {
            get { return !m_bDisabled; }
        }

        public string Containers
        {
            get { return m_sContainers; }
        }

        public BPSettings(string sOrgName, CRMConfigFile oFile)
        {
            string sNode = "/configuration/" + sOrgName + "/BPSettings";
            // Without the node the module is disabled and Containers stays empty.
            if (!oFile.IsNodeExists(sNode))
            {//all operations with Batch Processor will be disabled
                m_bDisabled = true;
                return;
            }
            else
            {
                // Lowercasing makes "YES" or "True" also disable; any other value leaves it
                // enabled.
                string sValue = oFile.GetValue(sNode, "DisableModule").ToLower();
                if (sValue == "1" || sValue == "yes" || sValue == "true")
                {
                    m_bDisabled = true;
                }
            }
            // Containers is read even when DisableModule disabled the module.
            m_sContainers = oFile.GetValue(sNode, "Containers").ToLower();
        }
    }
}
