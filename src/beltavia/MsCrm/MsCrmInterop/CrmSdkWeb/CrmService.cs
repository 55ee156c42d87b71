/*
 * Calls the CRM 4.0 web service over SOAP. Each operation builds a wrapped, literal request
 * through SoapHttpClientProtocol.Invoke with its arguments in declared order, and casts the first
 * element of the result array where there is a result. Each method with a SoapHeader attribute
 * sends the CrmAuthenticationTokenValue field as a header, so that token must be set before those
 * calls. CrmNs holds the XML namespaces used by the types in this file and in BusinessEntities.cs.
 */
namespace beltavia.MsCrm.MsCrmInterop.CrmSdkWeb
{
    using System;
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    internal static class CrmNs
    {
        public const string WebServices = "http://schemas.microsoft.com/crm/2007/WebServices";
        /// <summary>
        /// Only the authentication token uses CoreTypes2007; the value types use the 2006 CoreTypes
        /// namespace.
        /// </summary>
        public const string CoreTypes2007 = "http://schemas.microsoft.com/crm/2007/CoreTypes";
        public const string CoreTypes = "http://schemas.microsoft.com/crm/2006/CoreTypes";
        public const string Query = "http://schemas.microsoft.com/crm/2006/Query";
    }

    /// <remarks>Client of the CRM 4.0 CrmService.asmx (2007 endpoint).</remarks>
    [WebServiceBinding(Name = "CrmServiceSoap", Namespace = CrmNs.WebServices)]
    public class CrmService : SoapHttpClientProtocol
    {
        /// <summary>
        /// Each SoapHeader attribute matches this member by its name, so renaming the member alone
        /// breaks the header binding.
        /// </summary>
        public CrmAuthenticationToken CrmAuthenticationTokenValue;

        [SoapHeader("CrmAuthenticationTokenValue")]
        [SoapDocumentMethod(CrmNs.WebServices + "/Create", RequestNamespace = CrmNs.WebServices, ResponseNamespace = CrmNs.WebServices, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public Guid Create(BusinessEntity entity)
        {
            // Invoke returns the return value first and then any out parameters, so [0] is the
            // Guid the service returns.
            return (Guid)Invoke("Create", new object[] { entity })[0];
        }

        [SoapHeader("CrmAuthenticationTokenValue")]
        [SoapDocumentMethod(CrmNs.WebServices + "/Retrieve", RequestNamespace = CrmNs.WebServices, ResponseNamespace = CrmNs.WebServices, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public BusinessEntity Retrieve(string entityName, Guid id, ColumnSetBase columnSet)
        {
            // The result is deserialized as whichever BusinessEntity subclass its xsi:type names,
            // taken from the XmlInclude list.
            return (BusinessEntity)Invoke("Retrieve", new object[] { entityName, id, columnSet })[0];
        }

        [SoapHeader("CrmAuthenticationTokenValue")]
        [SoapDocumentMethod(CrmNs.WebServices + "/RetrieveMultiple", RequestNamespace = CrmNs.WebServices, ResponseNamespace = CrmNs.WebServices, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public BusinessEntityCollection RetrieveMultiple(QueryBase query)
        {
            return (BusinessEntityCollection)Invoke("RetrieveMultiple", new object[] { query })[0];
        }

        [SoapHeader("CrmAuthenticationTokenValue")]
        [SoapDocumentMethod(CrmNs.WebServices + "/Update", RequestNamespace = CrmNs.WebServices, ResponseNamespace = CrmNs.WebServices, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void Update(BusinessEntity entity)
        {
            Invoke("Update", new object[] { entity });
        }

        public void UpdateAsync(BusinessEntity entity)
        {
            // Passing "Update" builds the request from Update's attributes, header included. The
            // method returns without waiting, and the empty callback means no result or error
            // reaches the caller.
            InvokeAsync("Update", new object[] { entity }, delegate { }, null);
        }

        [SoapHeader("CrmAuthenticationTokenValue")]
        [SoapDocumentMethod(CrmNs.WebServices + "/Delete", RequestNamespace = CrmNs.WebServices, ResponseNamespace = CrmNs.WebServices, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void Delete(string entityName, Guid id)
        {
            Invoke("Delete", new object[] { entityName, id });
        }

        [SoapHeader("CrmAuthenticationTokenValue")]
        [SoapDocumentMethod(CrmNs.WebServices + "/Execute", RequestNamespace = CrmNs.WebServices, ResponseNamespace = CrmNs.WebServices, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("Response")]
        public Response Execute(Request Request)
        {
            // In the wrapped style the parameter name becomes the element name, so Request keeps
            // its capital letter; [return: XmlElement] names the reply element Response.
            return (Response)Invoke("Execute", new object[] { Request })[0];
        }

        [SoapHeader("CrmAuthenticationTokenValue")]
        [SoapDocumentMethod(CrmNs.WebServices + "/Fetch", RequestNamespace = CrmNs.WebServices, ResponseNamespace = CrmNs.WebServices, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string Fetch(string fetchXml)
        {
            return (string)Invoke("Fetch", new object[] { fetchXml })[0];
        }
    }

    /// <summary>
    /// XmlRoot writes the header element in the WebServices namespace, while its type lives in the
    /// 2007 CoreTypes namespace; OrganizationName goes inside it as a child element.
    /// </summary>
    [XmlType(Namespace = CrmNs.CoreTypes2007)]
    [XmlRoot(Namespace = CrmNs.WebServices, IsNullable = false)]
    public class CrmAuthenticationToken : SoapHeader
    {
        public string OrganizationName { get; set; }
    }
}
