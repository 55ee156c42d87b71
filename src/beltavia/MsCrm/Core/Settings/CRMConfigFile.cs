using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections.Generic;
using System.Windows.Forms;

namespace beltavia.MsCrm.Core.Settings
{
    /// <summary>
    /// Loads the whole settings XML and gives XPath access relative to the root element; paths look
    /// like "/configuration/&lt;org&gt;/&lt;section&gt;".
    /// </summary>
    public class CRMConfigFile
    {
        //this is the root node for our settings
        //Node - "configuration/YourServerOrgName/YourServiceCode"
        //YourServerOrgName - from CRM Server
        //YourServiceCode - 2-char service code, like "AC", "BP", "TS"

        #region Constants
        public static string DefName = "beltavia.config";
        protected string m_sConfigFileName = "";
        #endregion

        public string Path { get { return m_sConfigFileName; } }

        protected System.Xml.XmlDocument _xmlConfig;
        public XmlDocument Document { get { return _xmlConfig; } }


        public CRMConfigFile()
        {
            _xmlConfig = new XmlDocument();
            // Setting the resolver to null stops the document from fetching external DTDs or
            // entities while loading.
            _xmlConfig.XmlResolver = null;
            // An empty name means the default file in the Windows directory.
            Load("");
        }

        public CRMConfigFile(string source, bool sourceIsFileName = true)
        {
            _xmlConfig = new XmlDocument();
            _xmlConfig.XmlResolver = null;
            if (sourceIsFileName)
                Load(source);
            else
                _xmlConfig.LoadXml(source);
        }

        protected void Load(string v_sConfigFile)
        {
            if (v_sConfigFile != "")
            {
                m_sConfigFileName = v_sConfigFile;
            }
            else
            {
                //get Windows directory
                m_sConfigFileName = Environment.GetEnvironmentVariable("windir");
                // Fails if the windir variable is not set, because concatenation then gives a path
                // starting with a backslash.
                m_sConfigFileName = m_sConfigFileName + "\\" + DefName;
            }
            // The file is read as Windows-1252; a file saved in another encoding may have its
            // non-ASCII characters misread.
            using (StreamReader oReader = new StreamReader(m_sConfigFileName, Encoding.GetEncoding(1252)))
                _xmlConfig.Load(oReader);
        }

        public bool IsNodeExists(string v_sNode)
        {
            var node = _xmlConfig.DocumentElement.SelectSingleNode(v_sNode);
            // Only an element counts; an XPath that matches an attribute or text node reports
            // false.
            if (!(node is XmlElement))
                return false;
            return true;
        }

        public string GetValue(string v_sNode, string v_sKey) {return ConfigFile.GetValue(_xmlConfig.DocumentElement, v_sNode, v_sKey);}
        public NamedArray GetAttributes(string v_sNode) {return ConfigFile.GetAttributes(_xmlConfig.DocumentElement, v_sNode);}
        /// <summary>
        /// returns XmlElement if found by specified XPath or null otherwise
        /// </summary>
        /// <param name="v_sNode"></param>
        /// <returns></returns>
        public XmlElement GetNode(string v_sNode)
        {
            return _xmlConfig.DocumentElement.SelectSingleNode(v_sNode) as XmlElement;
        }
        /// <summary>
        /// get child nodes by path
        /// </summary>
        /// <param name="v_sNode"></param>
        /// <returns></returns>
        public XmlNodeList GetChildNodes(string v_sNode)
        {
            return _xmlConfig.DocumentElement.SelectNodes(v_sNode);
        }
        public List<XmlNode> GetOrganizations()
        {
            List<XmlNode> res = new List<XmlNode>();
            var nodes = _xmlConfig.DocumentElement.ChildNodes;
            foreach (XmlNode node in nodes)
            {
                // Every top-level element except qDefaults is treated as an organisation;
                // comments and other non-element nodes are skipped.
                if (node.Name == "qDefaults" || node.NodeType != XmlNodeType.Element)
                    continue;
                res.Add(node);
            }
            return res;
        }
        /// <summary>
        /// Save writes Windows-1252, the code page Load reads.
        /// </summary>
        public void Save() { using (StreamWriter oWriter = new StreamWriter(m_sConfigFileName, false, Encoding.GetEncoding(1252))) _xmlConfig.Save(oWriter); }
    }
}
