namespace beltavia.MsCrm.MsCrmInterop.CrmMetadataWeb
{
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(OfflineOrigin))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ApplicationOrigin))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(AsyncServiceOrigin))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(WebServiceApiOrigin))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/crm/2007/CoreTypes")]
    public abstract class CallerOrigin {
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/crm/2007/CoreTypes")]
    public class WebServiceApiOrigin : CallerOrigin {
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/crm/2007/CoreTypes")]
    public class AsyncServiceOrigin : CallerOrigin {
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://schemas.microsoft.com/crm/2007/WebServices", IsNullable=false)]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/crm/2007/CoreTypes")]
    public class CallerOriginToken : System.Web.Services.Protocols.SoapHeader {
        
        private CallerOrigin callerOriginField;
        
        private System.Xml.XmlAttribute[] anyAttrField;
        
        /// <remarks/>
        public CallerOrigin CallerOrigin {
            get {
                return this.callerOriginField;
            }
            set {
                this.callerOriginField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr {
            get {
                return this.anyAttrField;
            }
            set {
                this.anyAttrField = value;
            }
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/crm/2007/CoreTypes")]
    public class OfflineOrigin : CallerOrigin {
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/crm/2007/CoreTypes")]
    public class ApplicationOrigin : CallerOrigin {
    }

    internal static class MetadataNs {
        public const string WebServices = "http://schemas.microsoft.com/crm/2007/WebServices";
        public const string CoreTypes = "http://schemas.microsoft.com/crm/2006/CoreTypes";
    }

    /// <remarks>Client of the CRM 4.0 MetadataService.asmx (2007 endpoint).</remarks>
    [WebServiceBinding(Name="MetadataServiceSoap", Namespace=MetadataNs.WebServices)]
    public class MetadataService : SoapHttpClientProtocol {

        public CrmAuthenticationToken CrmAuthenticationTokenValue;

        [SoapHeader("CrmAuthenticationTokenValue")]
        [SoapDocumentMethod(MetadataNs.WebServices + "/Execute", RequestNamespace=MetadataNs.WebServices, ResponseNamespace=MetadataNs.WebServices, Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlElement("Response")]
        public MetadataServiceResponse Execute(MetadataServiceRequest Request) {
            return (MetadataServiceResponse)Invoke("Execute", new object[] { Request })[0];
        }
    }

    [XmlType(Namespace="http://schemas.microsoft.com/crm/2007/CoreTypes")]
    [XmlRoot(Namespace=MetadataNs.WebServices, IsNullable=false)]
    public class CrmAuthenticationToken : SoapHeader {
        public string OrganizationName { get; set; }
    }

    [XmlType(Namespace=MetadataNs.WebServices)]
    [XmlInclude(typeof(RetrieveAllEntitiesRequest))]
    [XmlInclude(typeof(RetrieveEntityRequest))]
    [XmlInclude(typeof(RetrieveAttributeRequest))]
    public abstract class MetadataServiceRequest {
    }

    [XmlType(Namespace=MetadataNs.WebServices)]
    [XmlInclude(typeof(RetrieveAllEntitiesResponse))]
    [XmlInclude(typeof(RetrieveEntityResponse))]
    [XmlInclude(typeof(RetrieveAttributeResponse))]
    public abstract class MetadataServiceResponse {
    }

    [XmlType(Namespace=MetadataNs.WebServices)]
    public enum MetadataItems {
        EntitiesOnly
    }

    [XmlType(Namespace=MetadataNs.WebServices)]
    public enum EntityItems {
        IncludeAttributes
    }

    [XmlType(Namespace=MetadataNs.WebServices)]
    public class RetrieveAllEntitiesRequest : MetadataServiceRequest {
        public MetadataItems MetadataItems { get; set; }
        public bool RetrieveAsIfPublished { get; set; }
    }

    [XmlType(Namespace=MetadataNs.WebServices)]
    public class RetrieveAllEntitiesResponse : MetadataServiceResponse {
        [XmlArrayItem(IsNullable=false)]
        public CrmMetadata[] CrmMetadata { get; set; }
    }

    [XmlType(Namespace=MetadataNs.WebServices)]
    public class RetrieveEntityRequest : MetadataServiceRequest {
        public string LogicalName { get; set; }
        public EntityItems EntityItems { get; set; }
        public bool RetrieveAsIfPublished { get; set; }
    }

    [XmlType(Namespace=MetadataNs.WebServices)]
    public class RetrieveEntityResponse : MetadataServiceResponse {
        public EntityMetadata EntityMetadata { get; set; }
    }

    [XmlType(Namespace=MetadataNs.WebServices)]
    public class RetrieveAttributeRequest : MetadataServiceRequest {
        public string EntityLogicalName { get; set; }
        public string LogicalName { get; set; }
        public bool RetrieveAsIfPublished { get; set; }
    }

    [XmlType(Namespace=MetadataNs.WebServices)]
    public class RetrieveAttributeResponse : MetadataServiceResponse {
        public AttributeMetadata AttributeMetadata { get; set; }
    }

    [XmlType(Namespace=MetadataNs.WebServices)]
    [XmlInclude(typeof(EntityMetadata))]
    [XmlInclude(typeof(AttributeMetadata))]
    [XmlInclude(typeof(PicklistAttributeMetadata))]
    public abstract class CrmMetadata {
    }

    [XmlType(Namespace=MetadataNs.WebServices)]
    public class EntityMetadata : CrmMetadata {
        [XmlArrayItem("Attribute", IsNullable=false)]
        public AttributeMetadata[] Attributes { get; set; }
        public CrmLabel DisplayCollectionName { get; set; }
        public string LogicalName { get; set; }
        public CrmNumber ObjectTypeCode { get; set; }
    }

    [XmlType(Namespace=MetadataNs.WebServices)]
    public class AttributeMetadata : CrmMetadata {
        public CrmAttributeType AttributeType { get; set; }
        public string LogicalName { get; set; }
    }

    [XmlType(Namespace=MetadataNs.WebServices)]
    public class PicklistAttributeMetadata : AttributeMetadata {
        [XmlArrayItem(IsNullable=false)]
        public Option[] Options { get; set; }
    }

    [XmlType(Namespace=MetadataNs.WebServices)]
    public class Option {
        public CrmLabel Label { get; set; }
        public CrmNumber Value { get; set; }
    }

    [XmlType(Namespace=MetadataNs.WebServices)]
    public class CrmLabel {
        [XmlArrayItem(IsNullable=false)]
        public LocLabel[] LocLabels { get; set; }
        public LocLabel UserLocLabel { get; set; }
    }

    [XmlType(Namespace=MetadataNs.WebServices)]
    public class LocLabel {
        public string Label { get; set; }
        public CrmNumber LanguageCode { get; set; }
    }

    [XmlType(Namespace=MetadataNs.WebServices)]
    public class CrmAttributeType {
        [XmlText] public AttributeType Value { get; set; }
    }

    [XmlType(Namespace=MetadataNs.WebServices)]
    public enum AttributeType {
        Boolean, Customer, DateTime, Decimal, Float, Integer, Lookup, Memo, Money, Owner, Picklist, PrimaryKey, State, Status, String, UniqueIdentifier
    }

    [XmlType(Namespace=MetadataNs.CoreTypes)]
    public class CrmNumber {
        [XmlText] public int Value { get; set; }
    }
}
