/*
 * Resolves an organization identifier to a display-name and internal-name pair using the
 * configuration document. Each organization there is a child element of the root: the element name
 * is the internal name and its Name attribute is the display name. The identifier can be passed
 * directly, taken from the OrgName query parameter, or taken from the first URL path segment. The
 * request overloads feed the string overload, which builds a new CRMConfigFile and delegates to
 * the lookup that takes a config. Failures throw, except in the Boolean overload, which returns
 * false.
 */
using System;
using System.Linq;
using System.Web.UI;
using System.Web;
using System.Xml;
using beltavia.MsCrm.Core.Settings;

namespace beltavia.MsCrm.Core
{
    /// <summary>
    /// This structure describes Organization Unit Name
    /// with 2 properties: DisplayName and InternalName
    /// </summary>
    public struct MsCrmOrgName
    {
        public readonly string DisplayName;
        public readonly string InternalName;

        public MsCrmOrgName(string dispName, string internalName)
        {
            DisplayName = dispName;
            InternalName = internalName;
        }

        public override string ToString()
        {
            // Formats the pair as "Display (internal)", for example "Sales Org (org1)".
            return string.Format("{0} ({1})", DisplayName, InternalName);
        }
    }

    public static class MsCrmOrganizationNameManager
    {
        public static MsCrmOrgName Get(string orgName, CRMConfigFile config)
        {
            const string xpathformat = "*[@Name='{0}']";

            XmlDocument doc = config.Document;
            if (doc.DocumentElement == null)
            {
                throw new QCrmConfigurationException("configuration");
            }

            // Trying to resolve Organization Node by its node name (internal)

            XmlNode orgnode = null;
            try
            {
                // Tries the string as an element name first. VerifyNCName throws for anything that
                // is not a valid XML name, such as a value with spaces, and the empty catch sends
                // that case on to the attribute lookup.
                orgnode = doc.DocumentElement.SelectSingleNode(XmlConvert.VerifyNCName(orgName));
            }
            catch { }

            // Organization node found by its internal name?
            if (orgnode != null)
            {
                if (orgnode.Attributes == null || orgnode.Attributes["Name"] == null)
                {
                    throw new QCrmConfigurationException(orgnode.Name, "Name", true);
                }
                else
                {
                    return new MsCrmOrgName(orgnode.Attributes["Name"].Value, orgnode.Name);
                }
            }

            // Trying to resolve Organization Node by its name attribute (external)

            try
            {
                // The attribute lookup is skipped for values containing an apostrophe, because
                // that character would end the quoted XPath literal. With <org1 Name="Sales Org"/>
                // in the config, Get("Sales Org") lands here and returns ("Sales Org", "org1").
                if (orgName.IndexOf('\'') < 0)
                {
                    orgnode = doc.DocumentElement.SelectSingleNode(string.Format(xpathformat, orgName));
                }
            }
            catch { }

            if (orgnode != null)
            {
                return new MsCrmOrgName(orgName, orgnode.Name);
            }

            // No mapping was found -- cannot resolve
            throw new QCrmException(
                string.Format("Can not resolve organization name for '{0}'.", orgName),
                "Unknown or not valid organization name.");
        }


        public static MsCrmOrgName Get(string orgName)
        {
            CRMConfigFile cfg = new CRMConfigFile();
            return Get(orgName, cfg);
        }

        /// <summary>
        /// The OrgName query parameter wins over the path. Otherwise the first path segment after
        /// "/" is used, without its trailing '/'.
        /// </summary>
        public static MsCrmOrgName Get(HttpRequest request)
        {
            string orgName = request.QueryString["OrgName"] ?? string.Empty;
            
            // try get it from query string
            if (!string.IsNullOrEmpty(orgName))
            {
                return Get(orgName);
            }

            // try get it from url segment
            if (request.Url.Segments.Length > 1)
            {
                orgName = request.Url.Segments[1].TrimEnd('/');
            }
            
            if (string.IsNullOrEmpty(orgName))
            {
                throw new QCrmException(
                    "Unable to retrieve organization name from Url",
                    request.Url.ToString(),
                    258);
            }

            return Get(orgName);
        }

        public static bool Get(HttpRequest request, out MsCrmOrgName orgName)
        {
            // this is non-throwing version of the method
            try
            {
                string requestedName = request.QueryString["OrgName"] ?? string.Empty;

                if (!string.IsNullOrEmpty(requestedName))
                {
                    orgName = Get(requestedName);
                    return true;
                }

                if (request.Url.Segments.Length > 1)
                {
                    requestedName = request.Url.Segments[1].TrimEnd('/');
                }

                if (string.IsNullOrEmpty(requestedName))
                {
                    // Both fields of the default struct are null.
                    orgName = new MsCrmOrgName();
                    return false;
                }

                orgName = Get(requestedName);
                return true;
            }
            catch
            {
                orgName = new MsCrmOrgName();
                return false;
            }
        }
    }

}
