/*
 * Reads an organization's entity type code from its GridSettings node in the config file, keeping
 * -1 when the node or a usable value is missing.
 */
using beltavia.Common;
using beltavia.MsCrm.Core;


namespace beltavia.MsCrm.Core.Settings
{
	public class GridSettings
    {
        public int QResultEntityTypeCode { get; private set;}

        #region Construction and initializing

        public GridSettings(string orgName, CRMConfigFile configFile)
        {
            InitializeDefaults();

            string sParentNode = string.Format("/configuration/{0}/GridSettings", orgName);

            // Without the node, the -1 default from InitializeDefaults stands.
            if (!configFile.IsNodeExists(sParentNode)) 
            {
                return;
            }

            string sEntityTypeCode = configFile.GetValue(sParentNode, "qResultEntityTypeCode");

            int iCode;

            // Only integers of at least 10000 are accepted: "10012" is kept, while "9999" or "abc"
            // leave -1.
            if (int.TryParse(sEntityTypeCode, out iCode) && iCode >= 10000)
            {
                QResultEntityTypeCode = iCode;
            }
        }

        /// <summary>
        /// Uses a CRMConfigFile built with its default constructor.
        /// </summary>
        public GridSettings(string orgName) : this(orgName, new CRMConfigFile())
        {
        }

        private void InitializeDefaults()
        {
            QResultEntityTypeCode = -1;
        }

        #endregion
    }
}
