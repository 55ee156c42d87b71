using System;
using System.Xml;
using beltavia.Common;

namespace beltavia.MsCrm.Core
{
	/// <summary>
	/// specifies CRM log settings
	/// </summary>
	public sealed class QCrmLogSettings : IQCrmSettings
	{
		#region fields

        private const string m_csLogSettings = "LogSettings";
		private bool m_bEnabled = false;
		private string m_sFolder;
		private readonly string m_csFullPath;
		private int m_iLevel;
		private readonly QCrmSettingsFile m_oSettingsFile;
		private readonly string m_csOrgName;
		#endregion

		#region methods

		#region constructors and destructors

		/// <summary>
		/// initializes new instance of QCrmLogSettings
		/// </summary>
		/// <param name="v_oSettingFile"></param>
		/// <param name="v_sOrgName"></param>
		public QCrmLogSettings(QCrmSettingsFile v_oSettingFile, string v_sOrgName)
		{
			if (v_oSettingFile == null)
			{
				throw new QCrmException(QCrmErrorMessages.ArgumentIsNull, "v_oSettingFile", QCrmException.ErrorTypes.InvalidArgument, null);
			}

			m_oSettingsFile = v_oSettingFile;
			// Subscribing to Reloaded keeps these values in step with every reload and update of
			// the shared file.
			v_oSettingFile.Reloaded += ((IQCrmSettings)this).OnReload;

			m_csOrgName = v_sOrgName;
            // The path is relative to the root element: "<org>/LogSettings".
            m_csFullPath = m_csOrgName + "/" + m_csLogSettings;
			((IQCrmSettings)this).OnReload(v_oSettingFile, new EventArgs());
		}

		#endregion

		/// <summary>
		/// enables/disables the traffic log
		/// </summary>
		public bool Enabled
		{
			get { return m_bEnabled; }
			set { m_bEnabled = value; }
		}

		/// <summary>
		/// specifies target folder for the traffic log
		/// </summary>
		public string Folder
		{
			get { return m_sFolder; }
			set { m_sFolder = value; }
		}

		/// <summary>
		/// specifies the level of details while logging
		/// </summary>
		public int Level
		{
			get { return m_iLevel; }
			set { m_iLevel = value; }
		}

		/// <summary>
		/// reloads configuration data
		/// </summary>
		/// <param name="v_sender"></param>
		/// <param name="v_e"></param>
		void IQCrmSettings.OnReload(object v_sender, EventArgs v_e)
		{
			// Defaults are restored first, so a missing node or missing children give logging off,
			// the temp folder and level 0.
			m_bEnabled = false;
			m_sFolder = Environment.GetEnvironmentVariable("temp");
			m_iLevel = 0;

			if (!m_oSettingsFile.ContainsNode(m_csFullPath))
			{
				return;
			}
			m_bEnabled = beltavia.Common.Convert.ObjectToBool(m_oSettingsFile.GetSingleAttribute(m_csFullPath, "Enabled"));

			XmlNode xmlLevel = m_oSettingsFile.GetChildNode(m_csFullPath, "Level");
			if (xmlLevel != null)
			{
				try
				{
					// A non-numeric level falls back to 0 instead of failing the reload.
					m_iLevel = Int32.Parse(xmlLevel.InnerText);
				}
				catch
				{
					m_iLevel = 0;
				}
			}

			XmlNode xmlFolder = m_oSettingsFile.GetChildNode(m_csFullPath, "Folder");
			if (xmlFolder != null && !String.IsNullOrWhiteSpace(xmlFolder.InnerText))
			{
				// The folder is trimmed; a value of only whitespace keeps the temp default.
				m_sFolder = xmlFolder.InnerText.Trim();
			}
		}

		/// <summary>
		/// creates/updates log settings element for the organization
		/// </summary>
		public void Update()
		{
			if (m_oSettingsFile.ReadOnly)
			{
				throw new QCrmException("Can not modify settings file because it was opened in read-only mode", String.Empty, QCrmException.ErrorTypes.InvalidOperation, null);
			}

			// The new element is built from the current property values, which replaces any
			// attributes or children not produced here.
			XmlAttribute xmlAttr = m_oSettingsFile.CreateAttribute("Enabled");
			xmlAttr.Value = m_bEnabled.ToString();

			XmlNode xmlFolder = m_oSettingsFile.CreateNode("Folder");
			xmlFolder.InnerText = m_sFolder;

			XmlNode xmlLevel = m_oSettingsFile.CreateNode("Level");
			xmlLevel.InnerText = m_iLevel.ToString();

			XmlNode xmlSettings = m_oSettingsFile.CreateNode(m_csLogSettings);
			xmlSettings.Attributes.Append(xmlAttr);
			xmlSettings.AppendChild(xmlFolder);
			xmlSettings.AppendChild(xmlLevel);

			// A missing organisation node is created under the root.
			XmlNode xmlOrg = m_oSettingsFile.GetSingleNode(m_csOrgName) ??
				m_oSettingsFile.AppendChildNode(m_oSettingsFile.DocumentElement, m_csOrgName);
			XmlNode xmlCurrent = m_oSettingsFile.GetSingleNode(m_csFullPath);
			if (xmlCurrent != null)
			{
				xmlOrg.ReplaceChild(xmlSettings, xmlCurrent);
			}
			// This runs after ReplaceChild as well; appending the node again moves it to the end
			// of the organisation node rather than adding a second copy. Nothing is saved to disk
			// here.
			xmlOrg.AppendChild(xmlSettings);
		}
		#endregion

	}
}
