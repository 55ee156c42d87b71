using beltavia.Common;

namespace beltavia.MsCrm.Core.Settings
{
    /// <summary>
    /// Reads the per-organisation ACSettings node; the module is disabled when the node is absent
    /// or DisableModule is set.
    /// </summary>
    public class ACSettings
    {
        private readonly bool m_bDisabled;

        public bool Enabled
        {
            get { return !m_bDisabled; }
        }

        public ACSettings(string sOrgName, CRMConfigFile oFile)
        {
            m_bDisabled = ModuleSettings.IsDisabled(oFile, "/configuration/" + sOrgName + "/ACSettings");
        }
    }

    /// <summary>
    /// Reads the per-organisation TSSettings node; the module is disabled when the node is absent
    /// or DisableModule is set.
    /// </summary>
    public class TSSettings
    {
        private readonly bool m_bDisabled;

        public bool Enabled
        {
            get { return !m_bDisabled; }
        }

        public TSSettings(string sOrgName, CRMConfigFile oFile)
        {
            m_bDisabled = ModuleSettings.IsDisabled(oFile, "/configuration/" + sOrgName + "/TSSettings");
        }
    }

    internal static class ModuleSettings
    {
        public static bool IsDisabled(CRMConfigFile oFile, string sNode)
        {
            return !oFile.IsNodeExists(sNode) || Convert.ObjectToBool(oFile.GetValue(sNode, "DisableModule").ToLower());
        }
    }
}
