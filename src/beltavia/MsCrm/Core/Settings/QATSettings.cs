/*
 * Groups an organization's CRMSettings with the AC, PH, BP and TS settings objects, all built from
 * the same CRMConfigFile, and adds the organization's country list.
 */
using System;
using System.Xml;

namespace beltavia.MsCrm.Core.Settings
{
    public class QATSettings
    {
        private CRMSettings m_oCRMSettings;
        private ACSettings m_oACSettings;
        private PHSettings m_oPHSettings;
        private BPSettings m_oBPSettings;
        private TSSettings m_oTSSettings;

        #region Public Properties

        public CRMSettings CRM
        {
            get { return m_oCRMSettings; }
        }

        public ACSettings AC
        {
            get { return m_oACSettings; }
        }

        public PHSettings DC
        {
            get { return m_oPHSettings; }
        }

        public BPSettings BP
        {
            get { return m_oBPSettings; }
        }

        public TSSettings TS
        {
            get { return m_oTSSettings; }
        }

        public string[] CountryList
        {
            get;
            private set;
        }
        #endregion

        public QATSettings(string sOrgCode, CRMSettings oCRMSettings)
        {
            m_oCRMSettings = oCRMSettings;
            m_oACSettings = new ACSettings(sOrgCode, oCRMSettings.ConfigFile);
            m_oPHSettings = new PHSettings(sOrgCode, oCRMSettings.ConfigFile);
            m_oBPSettings = new BPSettings(sOrgCode, oCRMSettings.ConfigFile);
            m_oTSSettings = new TSSettings(sOrgCode, oCRMSettings.ConfigFile);

            // The list is split on single spaces, so "DE AT CH" gives three entries and a double
            // space adds an empty one. Without the node, or with empty text, the property stays
            // null.
            XmlNode oCountryList = m_oCRMSettings.ConfigFile.GetNode(string.Format("/configuration/{0}/CountryList", sOrgCode));
            if (oCountryList != null && !string.IsNullOrEmpty(oCountryList.InnerText))
            {
                this.CountryList = oCountryList.InnerText.Split(' ');
            }
        }

        /// <summary>
        /// Builds the CRMSettings from the default configuration file first, then reads the other
        /// sections from that same file.
        /// </summary>
        public QATSettings(string sOrgCode)
            : this(sOrgCode, new CRMSettings(sOrgCode))
        {
        }
    }
}
