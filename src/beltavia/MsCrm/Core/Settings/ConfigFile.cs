using System;
using System.Xml;

namespace beltavia.MsCrm.Core.Settings
{
    /// <summary>
    /// XPath reads of a settings node, relative to the given root; a missing node or attribute
    /// gives an empty value, never null.
    /// </summary>
    public static class ConfigFile
    {
        public static string GetValue(XmlNode v_xmlRoot, string v_sNodeXPath, string v_sAttribute)
        {
            XmlNode xmlNode = v_xmlRoot.SelectSingleNode(v_sNodeXPath);
            XmlAttribute xmlAttr = (xmlNode == null || xmlNode.Attributes == null) ? null : xmlNode.Attributes[v_sAttribute];
            return (xmlAttr != null) ? xmlAttr.Value : String.Empty;
        }

        public static NamedArray GetAttributes(XmlNode v_xmlRoot, string v_sNodeXPath)
        {
            NamedArray asAttributes = new NamedArray();
            XmlNode xmlNode = v_xmlRoot.SelectSingleNode(v_sNodeXPath);
            if (xmlNode != null && xmlNode.Attributes != null)
            {
                foreach (XmlAttribute xmlAttr in xmlNode.Attributes)
                {
                    asAttributes.Add(xmlAttr.Name, xmlAttr.Value);
                }
            }
            return asAttributes;
        }
    }
}
