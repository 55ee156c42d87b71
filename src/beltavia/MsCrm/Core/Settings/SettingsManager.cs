/*
 * Binds one organization name to a configuration file and builds that organization's CRMSettings
 * on first access, reusing it afterwards.
 */
using beltavia.Common;
using beltavia.Common.Log;
using System.Reflection;

namespace beltavia.MsCrm.Core.Settings
{
    /// <summary>
    /// Per orginasition x number of settings files
    /// </summary>
    public sealed class SettingsManager
    {
        private readonly string _sOrgName;
        private readonly CRMConfigFile _oSettingsFile;
        private CRMSettings _oCrmSettings;

        public SettingsManager(CRMConfigFile settingsFile, string orgName)
        {
            // A null or empty name is rejected before any field is set.
            if (string.IsNullOrEmpty(orgName))
            {
                throw new QCrmArgumentException(QCrmErrorMessages.EmptyOrganizationName, MethodBase.GetCurrentMethod(), "orgName");
            }

            _sOrgName = orgName;
            // A null file is replaced by a CRMConfigFile built with its default constructor.
            _oSettingsFile = settingsFile ?? new CRMConfigFile();
        }

        public CRMSettings CrmSettings
        {
            get
            {
                // Built on the first read from the stored name and file, then the same object is
                // returned each time.
                _oCrmSettings = _oCrmSettings ?? new CRMSettings(_sOrgName, _oSettingsFile);
                return _oCrmSettings;
            }
        }

        public CRMConfigFile SettingsFile
        {
            get { return _oSettingsFile; }
        }
    }
}
