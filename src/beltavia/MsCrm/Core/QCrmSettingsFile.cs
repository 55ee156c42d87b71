using System;
using System.IO;
using System.Text;
using System.Xml;
using beltavia.Common;

namespace beltavia.MsCrm.Core
{
	/// <summary>
	/// specifies common CRM settings
	/// </summary>
	public sealed class QCrmSettingsFile
	{
		#region fields

		private XmlDocument m_xmlConfig;
		private readonly string m_csConfigPath;
		private readonly bool m_cbReadOnly;
		#endregion

		#region events

		/// <summary>
		/// raised when configuration file is being reloaded
		/// </summary>
		public event EventHandler Reloaded;
		#endregion

		#region properties

		/// <summary>
		/// root node of the configuration XML document
		/// </summary>
		public XmlNode DocumentElement
		{
			get { return m_xmlConfig.DocumentElement; }
		}

		/// <summary>
		/// specifies configuration file path location
		/// </summary>
		public string FullPath
		{
			get { return m_csConfigPath; }
		}

		/// <summary>
		/// false when configuration file was never loaded
		/// </summary>
		public bool Loaded
		{
			// Close sets the document to null, so Loaded turns false again after Close.
			get { return (m_xmlConfig != null); }
		}

		/// <summary>
		/// false when configuration file was loaded in read-only mode
		/// </summary>
		public bool ReadOnly
		{
			get { return m_cbReadOnly; }
		}

		#endregion

		#region methods

		#region constructors and destructors

		/// <summary>
		/// initializes new instance of QCrmSettingsFile
		/// </summary>
		/// <param name="v_bLoad"></param>
		public QCrmSettingsFile(bool v_bLoad)
			: this(v_bLoad, true)
		{ }

		/// <summary>
		/// initializes new instance of QCrmSettingsFile
		/// </summary>
		/// <param name="v_bLoad"></param>
		/// <param name="v_bReadOnly"></param>
		public QCrmSettingsFile(bool v_bLoad, bool v_bReadOnly)
			: this(String.Empty, v_bLoad, v_bReadOnly)
		{ }

		/// <summary>
		/// initializes new instance of QCrmSettingsFile
		/// </summary>
		/// <param name="v_sFilePath"> path to setttings file
		/// enter empty string to use default location and name(%windir%\beltavia.config) </param>
		/// <param name="v_bLoad"></param>
		/// <param name="v_bReadOnly"></param>
		public QCrmSettingsFile(string v_sFilePath, bool v_bLoad, bool v_bReadOnly)
		{
			if (!String.IsNullOrEmpty(v_sFilePath))
			{
				this.m_csConfigPath = v_sFilePath;
			}
			else
			{
                // Falls back to c:\windows when windir is not set.
                string winDir = Environment.GetEnvironmentVariable("windir") ?? "c:\\windows";
				this.m_csConfigPath = Path.Combine(winDir, "beltavia.config");
			}
			// With v_bLoad false the document stays null, and every query throws until Reload is
			// called.
			this.m_cbReadOnly = v_bReadOnly;
			if (v_bLoad)
			{
				this.Reload();
			}
		}

		#endregion
		#region editing

		/// <summary>
		/// appends child node with specified name to specified parent node
		/// returns newly added child node
		/// </summary>
		/// <param name="v_xmlParent"></param>
		/// <param name="v_sChildName"></param>
		/// <returns></returns>
		public XmlNode AppendChildNode(XmlNode v_xmlParent, string v_sChildName)
		{
			// Checked in this order: not loaded, then read-only, then null parent, each with its
			// own result code.
			if (m_xmlConfig == null)
			{
				throw new QCrmException("Unable to process request because configuration file was not loaded", String.Empty, QCrmException.ErrorTypes.InvalidOperation, null);
			}
			if (m_cbReadOnly)
			{
				throw new QCrmException("Can not modify settings file because it was opened in read-only mode", String.Empty, QCrmException.ErrorTypes.InvalidOperation, null);
			}
			if (v_xmlParent == null)
			{
				throw new QCrmException(QCrmErrorMessages.ArgumentIsNull, "v_xmlParent", QCrmException.ErrorTypes.InvalidArgument, null);
			}

			// The element is created with no namespace and is returned after it has been attached
			// to the parent.
			XmlNode xmlChild = m_xmlConfig.CreateNode(XmlNodeType.Element, v_sChildName, null);
			return v_xmlParent.AppendChild(xmlChild);
		}

		#endregion
		#region management

		/// <summary>
		/// verifies that specified node is in config document
		/// </summary>
		/// <param name="v_sNodeXPath"></param>
		/// <returns></returns>
		public bool ContainsNode(string v_sNodeXPath)
		{
			return (GetSingleNode(v_sNodeXPath) != null);
		}

		/// <summary>
		/// closes configuration file
		/// </summary>
		public void Close()
		{
			// After Close, reads throw until Reload; the read-only flag is unchanged.
			m_xmlConfig = null;
		}

		/// <summary>
		/// creates empty attribute (unlike XmlDocument.CreateAttribute also adds it to document)
		/// </summary>
		/// <param name="v_sAttributeName"></param>
		/// <returns></returns>
		public XmlAttribute CreateAttribute(string v_sAttributeName)
		{
			// The attribute is created but not attached; the caller must append it to a node.
			return m_xmlConfig.CreateAttribute(v_sAttributeName);
		}

		/// <summary>
		/// creates new configuration node (unlike XmlDocument.CreateElement also adds it to document)
		/// </summary>
		/// <param name="v_sNodeName"></param>
		/// <returns></returns>
		public XmlNode CreateNode(string v_sNodeName)
		{
			// The element is created unattached; the caller must insert it into the tree.
			return m_xmlConfig.CreateElement(v_sNodeName);
		}

		/// <summary>
		/// gets list of specified node attributes
		/// </summary>
		/// <param name="v_sNodeXPath"></param>
		/// <returns></returns>
		public NamedArray GetAttributes(string v_sNodeXPath)
		{
			NamedArray asAttributes = new NamedArray();

			XmlNode xmlNode = GetSingleNode(v_sNodeXPath);
			if (xmlNode == null)
			{
				// A missing node gives an empty list, not null.
				return asAttributes;
			}

			// Attribute order and names are kept exactly as they appear in the XML.
			foreach (XmlAttribute xmlAttr in xmlNode.Attributes)
			{
				asAttributes.Add(xmlAttr.Name, xmlAttr.Value);
			}
			return asAttributes;
		}

		/// <summary>
		/// gets attribute value for specified node
		/// </summary>
		/// <param name="v_sNodeXPath"></param>
		/// <returns></returns>
		public string GetSingleAttribute(string v_sNodeXPath, string v_sAttribute)
		{
			XmlNode xmlNode = this.GetSingleNode(v_sNodeXPath);
			if (xmlNode == null)
			{
				return String.Empty;
			}

			// A missing attribute and an empty one both give String.Empty.
			XmlAttribute xmlAttr = xmlNode.Attributes[v_sAttribute];
			if (xmlAttr != null)
			{
				return xmlAttr.Value;
			}
			return String.Empty;
		}

		/// <summary>
		/// gets inner text of specified node items
		/// </summary>
		/// <param name="v_sNodeXPath"></param>
		/// <returns></returns>
		public string GetInnerText(string v_sNodeXPath)
		{
			XmlNode xmlNode = GetSingleNode(v_sNodeXPath);
			return ((xmlNode != null) ? xmlNode.InnerText : String.Empty);
		}

		/// <summary>
		/// gets multiple nodes by query
		/// </summary>
		/// <param name="v_sNodeXPath"></param>
		/// <returns></returns>
		public XmlNodeList GetNodes(string v_sNodeXPath)
		{
			if (m_xmlConfig == null)
			{
				throw new QCrmException("Unable to process request because configuration file was not loaded", String.Empty, QCrmException.ErrorTypes.InvalidOperation, null);
			}
			XmlNode xmlRoot = m_xmlConfig.DocumentElement;
			if (xmlRoot == null)
			{
				// A document without a root element gives null, not an empty list.
				return null;
			}
			return m_xmlConfig.DocumentElement.SelectNodes(v_sNodeXPath);
		}

		/// <summary>
		/// gets single node by query
		/// </summary>
		/// <param name="v_sNodeXPath"></param>
		/// <returns></returns>
		public XmlNode GetSingleNode(string v_sNodeXPath)
		{
			if (this.m_xmlConfig == null)
			{
				throw new QCrmException("Unable to process request because configuration file was not loaded", String.Empty, QCrmException.ErrorTypes.InvalidOperation, null);
			}
			XmlNode xmlRoot = this.m_xmlConfig.DocumentElement;
			if (xmlRoot == null)
			{
				return null;
			}
			// The XPath is evaluated relative to the root element, so a relative path like
			// "org/LogSettings" starts under the root.
			return xmlRoot.SelectSingleNode(v_sNodeXPath);
		}

		/// <summary>
		/// gets child nodes of specified node
		/// </summary>
		/// <param name="v_sNodeXPath"></param>
		/// <returns></returns>
		public XmlNodeList GetChildNodes(string v_sNodeXPath)
		{
			if (m_xmlConfig == null)
			{
				throw new QCrmException("Unable to process request because configuration file was not loaded", String.Empty, QCrmException.ErrorTypes.InvalidOperation, null);
			}
			XmlNode node = GetSingleNode(v_sNodeXPath);
			if (node == null)
			{
				// Null means the parent node was not found; an existing node with no children
				// gives an empty list.
				return null;
			}
			return node.ChildNodes;
		}

		/// <summary>
		/// gets child node by specified XPath
		/// </summary>
		/// <param name="v_sNodeXPath"></param>
		/// <param name="v_sChildPath"></param>
		/// <returns></returns>
		public XmlNode GetChildNode(string v_sNodeXPath, string v_sChildPath)
		{
			if (m_xmlConfig == null)
			{
				throw new QCrmException("Unable to process request because configuration file was not loaded", String.Empty, QCrmException.ErrorTypes.InvalidOperation, null);
			}
			// The two paths are joined with '/', so neither should carry its own slash at the
			// joint.
			string sQuery = v_sNodeXPath + "/" + v_sChildPath;
			return GetSingleNode(sQuery);
		}

		/// <summary>
		/// reloads configuration data from file
		/// </summary>
		public void Reload()
		{
			// The message always names the default file, while the real path goes into the
			// description.
			if (!File.Exists(m_csConfigPath))
			{
                throw new QCrmException("Can not to locate configuration file '%windir%\\beltavia.config'", m_csConfigPath, QCrmException.ErrorTypes.FileNotFound, null);
			}

			try
			{
				// A new document is built every time, so nodes taken from the old document no
				// longer belong to the loaded one. It replaces the old one only once it has loaded.
				XmlDocument xmlConfig = new XmlDocument();
				xmlConfig.XmlResolver = null;
				using (StreamReader oReader = new StreamReader(m_csConfigPath, Encoding.GetEncoding(1252)))
					xmlConfig.Load(oReader);
				m_xmlConfig = xmlConfig;
			}
			catch (Exception oFatal)
			{
                throw new QCrmException("Can not load configuration file '%windir%\\beltavia.config'", m_csConfigPath, 514, oFatal);
			}

			// Subscribers reread their values here; the event fires only after a successful load.
			if (this.Reloaded != null)
			{
				Reloaded(this, new EventArgs());
			}
		}

		/// <summary>
		/// sets list of attributes to be present in specified node replacing all previously stored values
		/// </summary>
		/// <param name="v_sNodeXPath"></param>
		/// <param name="v_asAttributes"></param>
		/// <param name="v_bCreate"> true to enforce adding new attribute when it doesn't exist</param>
		public void SetAttributes(string v_sNodeXPath, NamedArray v_asAttributes, bool v_bCreate)
		{
			if (m_cbReadOnly)
			{
				throw new QCrmException("Can not modify settings file because it was opened in read-only mode", String.Empty, QCrmException.ErrorTypes.InvalidOperation, null);
			}

			XmlNode xmlNode = GetSingleNode(v_sNodeXPath);
			if (xmlNode == null)
			{
				throw new QCrmException("Required configuration element not found", v_sNodeXPath, 258, null);
			}
			SetAttributes(xmlNode, v_asAttributes, v_bCreate);
		}

		/// <summary>
		/// sets list of attributes to be present in specified node replacing all previously stored values
		/// </summary>
		/// <param name="v_xmlNode"></param>
		/// <param name="v_asAttributes"></param>
		/// <param name="v_bCreate"> true to enforce adding new attribute when it doesn't exist</param>
		public void SetAttributes(XmlNode v_xmlNode, NamedArray v_asAttributes, bool v_bCreate)
		{
			if (m_cbReadOnly)
			{
				throw new QCrmException("Can not modify settings file because it was opened in read-only mode", String.Empty, 258, null);
			}
			if (v_xmlNode == null)
			{
				throw new QCrmException(QCrmErrorMessages.ArgumentIsNull, "v_xmlNode", 258, null);
			}

			// Attributes are set in NamedArray order, one at a time, so an exception for a missing
			// attribute leaves the earlier ones already changed.
			for (int iIdx = 0; iIdx < v_asAttributes.Count; ++iIdx)
			{
				string csAttrName = v_asAttributes.KeyOf(iIdx);
				XmlAttribute xmlAttr = v_xmlNode.Attributes[csAttrName];
				if (xmlAttr == null && !v_bCreate)
				{
					throw new QCrmException("Required configuration element not found", String.Format("{0}[@{1}]", v_xmlNode.Name, csAttrName), 258, null);
				}
				if (xmlAttr == null)
				{
					xmlAttr = m_xmlConfig.CreateAttribute(csAttrName);
					// Append returns the attribute actually stored on the node, which is the one
					// given its value below.
					xmlAttr = v_xmlNode.Attributes.Append(xmlAttr);
				}
				xmlAttr.Value = v_asAttributes.GetValue(iIdx);
			}
		}

		/// <summary>
		/// sets single attribute value
		/// </summary>
		/// <param name="v_sNodeXPath"></param>
		/// <param name="v_sName"></param>
		/// <param name="v_sValue"></param>
		/// <param name="v_bCreate"> true to enforce creating new attribute when it doesn't exist</param>
		public void SetSingleAttribute(string v_sNodeXPath, string v_sName, string v_sValue, bool v_bCreate)
		{
			if (m_cbReadOnly)
			{
				throw new QCrmException("Can not modify settings file because it was opened in read-only mode", String.Empty, QCrmException.ErrorTypes.InvalidOperation, null);
			}

			XmlNode xmlNode = GetSingleNode(v_sNodeXPath);
			if (xmlNode == null)
			{
				throw new QCrmException("Required configuration element not found", v_sNodeXPath, 258, null);
			}
			SetSingleAttribute(xmlNode, v_sName, v_sValue, v_bCreate);
		}

		/// <summary>
		/// sets single attribute value
		/// </summary>
		/// <param name="v_xmlNode"></param>
		/// <param name="v_sAttrName"></param>
		/// <param name="v_sValue"></param>
		/// <param name="v_bCreate"> true to enforce creating new attribute when it doesn't exist </param>
		public void SetSingleAttribute(XmlNode v_xmlNode, string v_sAttrName, string v_sValue, bool v_bCreate)
		{
			if (m_cbReadOnly)
			{
				throw new QCrmException("Can not modify settings file because it was opened in read-only mode", String.Empty, QCrmException.ErrorTypes.InvalidOperation, null);
			}
			if (v_xmlNode == null)
			{
				throw new QCrmException(QCrmErrorMessages.ArgumentIsNull, "v_xmlNode", QCrmException.ErrorTypes.InvalidArgument, null);
			}

			XmlAttribute xmlAttr = v_xmlNode.Attributes[v_sAttrName];
			if (xmlAttr == null && !v_bCreate)
			{
				throw new QCrmException("Required configuration element not found", String.Format("{0}[@{1}]", v_xmlNode.Name, v_sAttrName), 258, null);
			}
			if (xmlAttr == null)
			{
				xmlAttr = m_xmlConfig.CreateAttribute(v_sAttrName);
				xmlAttr = v_xmlNode.Attributes.Append(xmlAttr);
			}
			xmlAttr.Value = v_sValue;
		}

		/// <summary>
		/// sets inner text for specified node
		/// </summary>
		/// <param name="v_sNodeXPath"></param>
		/// <returns></returns>
		public void SetInnerText(string v_sNodeXPath, string v_sValue)
		{
			if (m_cbReadOnly)
			{
				throw new QCrmException("Can not modify settings file because it was opened in read-only mode", String.Empty, QCrmException.ErrorTypes.InvalidOperation, null);
			}

			XmlNode xmlNode = GetSingleNode(v_sNodeXPath);
			if (xmlNode == null)
			{
				throw new QCrmException("Required configuration element not found", v_sNodeXPath, 258, null);
			}
			SetInnerText(xmlNode, v_sValue);
		}

		/// <summary>
		/// sets inner text for specified node
		/// </summary>
		/// <param name="v_xmlNode"></param>
		/// <returns></returns>
		public void SetInnerText(XmlNode v_xmlNode, string v_sValue)
		{
			if (m_cbReadOnly)
			{
				throw new QCrmException("Can not modify settings file because it was opened in read-only mode", String.Empty, QCrmException.ErrorTypes.InvalidOperation, null);
			}
			if (v_xmlNode == null)
			{
				throw new QCrmException(QCrmErrorMessages.ArgumentIsNull, "v_xmlNode", QCrmException.ErrorTypes.InvalidArgument, null);
			}
			// Setting InnerText replaces all child nodes of the element with a single text node.
			v_xmlNode.InnerText = v_sValue;
		}

		/// <summary>
		/// updates current state of opened settings file
		/// </summary>
		public void Update()
		{
			if (m_cbReadOnly)
			{
				throw new QCrmException("Can not modify settings file because it was opened in read-only mode", String.Empty, QCrmException.ErrorTypes.InvalidOperation, null);
			}

			try
			{
				// Saving to disk is followed by Reload, so the document is replaced and Reloaded
				// subscribers reread the saved content.
				using (StreamWriter oWriter = new StreamWriter(m_csConfigPath, false, Encoding.GetEncoding(1252)))
					m_xmlConfig.Save(oWriter);
			}
			catch (Exception eE)
			{
                throw new QCrmException(String.Format("Can not save configuration file {0}", m_csConfigPath), eE.Message, 515, eE);
			}
			Reload();
		}
		#endregion
		#endregion

	}
}
