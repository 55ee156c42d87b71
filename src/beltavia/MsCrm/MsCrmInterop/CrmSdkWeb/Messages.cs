/*
 * Data contracts for the CRM SDK web service, shaped for XmlSerializer. The abstract Request and
 * Response bases list every concrete message with XmlInclude, so a message held in a base-typed
 * variable is written with an xsi:type naming the subclass and can be read back. Create, Update,
 * Retrieve and RetrievePrincipalAccess requests point to their record through an abstract Target
 * type whose only subclass is the dynamic variant. Principal, rights and moniker types sit in the
 * core-types namespace, and the messages in the web-services namespace.
 */
namespace beltavia.MsCrm.MsCrmInterop.CrmSdkWeb
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// XmlSerializer rejects a Request subclass that is not listed here when it is passed as a
    /// Request, so a new request type needs its own XmlInclude line.
    /// </summary>
    [XmlType(Namespace = CrmNs.WebServices)]
    [XmlInclude(typeof(CreateRequest))]
    [XmlInclude(typeof(UpdateRequest))]
    [XmlInclude(typeof(RetrieveRequest))]
    [XmlInclude(typeof(RetrievePrincipalAccessRequest))]
    [XmlInclude(typeof(SetStateDynamicEntityRequest))]
    [XmlInclude(typeof(WhoAmIRequest))]
    [XmlInclude(typeof(RetrieveVersionRequest))]
    [XmlInclude(typeof(RetrieveUserSettingsSystemUserRequest))]
    public abstract class Request
    {
    }

    /// <summary>
    /// When deserializing, an xsi:type that is not listed here fails, so every response the service
    /// can return must be included.
    /// </summary>
    [XmlType(Namespace = CrmNs.WebServices)]
    [XmlInclude(typeof(CreateResponse))]
    [XmlInclude(typeof(UpdateResponse))]
    [XmlInclude(typeof(RetrieveResponse))]
    [XmlInclude(typeof(RetrievePrincipalAccessResponse))]
    [XmlInclude(typeof(SetStateDynamicEntityResponse))]
    [XmlInclude(typeof(WhoAmIResponse))]
    [XmlInclude(typeof(RetrieveVersionResponse))]
    [XmlInclude(typeof(RetrieveUserSettingsSystemUserResponse))]
    public abstract class Response
    {
    }

    /// <summary>
    /// CreateRequest.Target is typed as this base, so the dynamic subclass goes on the wire with an
    /// xsi:type attribute.
    /// </summary>
    [XmlType(Namespace = CrmNs.WebServices)]
    [XmlInclude(typeof(TargetCreateDynamic))]
    public abstract class TargetCreate
    {
    }

    [XmlType(Namespace = CrmNs.WebServices)]
    public class TargetCreateDynamic : TargetCreate
    {
        public DynamicEntity Entity { get; set; }
    }

    [XmlType(Namespace = CrmNs.WebServices)]
    [XmlInclude(typeof(TargetUpdateDynamic))]
    public abstract class TargetUpdate
    {
    }

    [XmlType(Namespace = CrmNs.WebServices)]
    public class TargetUpdateDynamic : TargetUpdate
    {
        public DynamicEntity Entity { get; set; }
    }

    [XmlType(Namespace = CrmNs.WebServices)]
    [XmlInclude(typeof(TargetRetrieveDynamic))]
    public abstract class TargetRetrieve
    {
    }

    [XmlType(Namespace = CrmNs.WebServices)]
    public class TargetRetrieveDynamic : TargetRetrieve
    {
        /// <summary>
        /// The entity name and the record GUID together identify the single record that is read.
        /// </summary>
        public string EntityName { get; set; }
        public Guid EntityId { get; set; }
    }

    [XmlType(Namespace = CrmNs.WebServices)]
    [XmlInclude(typeof(TargetOwnedDynamic))]
    public abstract class TargetOwned
    {
    }

    [XmlType(Namespace = CrmNs.WebServices)]
    public class TargetOwnedDynamic : TargetOwned
    {
        public string EntityName { get; set; }
        public Guid EntityId { get; set; }
    }

    [XmlType(Namespace = CrmNs.WebServices)]
    public class CreateRequest : Request
    {
        public TargetCreate Target { get; set; }
    }

    [XmlType(Namespace = CrmNs.WebServices)]
    public class CreateResponse : Response
    {
        /// <summary>
        /// With no XmlElement attribute the element name is taken from the property, so this
        /// lower-case name is part of the wire format.
        /// </summary>
        public Guid id { get; set; }
    }

    [XmlType(Namespace = CrmNs.WebServices)]
    public class UpdateRequest : Request
    {
        public TargetUpdate Target { get; set; }
    }

    [XmlType(Namespace = CrmNs.WebServices)]
    public class UpdateResponse : Response
    {
    }

    [XmlType(Namespace = CrmNs.WebServices)]
    public class RetrieveRequest : Request
    {
        public TargetRetrieve Target { get; set; }
        /// <summary>
        /// Typed as the abstract base; the ColumnSet subclass that lists attribute names is made
        /// known through XmlInclude in the query types.
        /// </summary>
        public ColumnSetBase ColumnSet { get; set; }
        /// <summary>
        /// A bool is always serialized, so false is sent when the caller leaves it unset.
        /// </summary>
        public bool ReturnDynamicEntities { get; set; }
    }

    [XmlType(Namespace = CrmNs.WebServices)]
    public class RetrieveResponse : Response
    {
        public BusinessEntity BusinessEntity { get; set; }
    }

    [XmlType(Namespace = CrmNs.WebServices)]
    public class RetrievePrincipalAccessRequest : Request
    {
        public SecurityPrincipal Principal { get; set; }
        public TargetOwned Target { get; set; }
    }

    [XmlType(Namespace = CrmNs.WebServices)]
    public class RetrievePrincipalAccessResponse : Response
    {
        /// <summary>
        /// XmlSerializer writes a flags value as space-separated member names: ReadAccess plus
        /// WriteAccess (3) becomes "ReadAccess WriteAccess".
        /// </summary>
        public AccessRights AccessRights { get; set; }
    }

    [XmlType(Namespace = CrmNs.WebServices)]
    public class SetStateDynamicEntityRequest : Request
    {
        public Moniker Entity { get; set; }
        public string State { get; set; }
        /// <summary>
        /// State travels as text while Status is a number.
        /// </summary>
        public int Status { get; set; }
    }

    [XmlType(Namespace = CrmNs.WebServices)]
    public class SetStateDynamicEntityResponse : Response
    {
    }

    [XmlType(Namespace = CrmNs.WebServices)]
    public class WhoAmIRequest : Request
    {
    }

    [XmlType(Namespace = CrmNs.WebServices)]
    public class WhoAmIResponse : Response
    {
        public Guid UserId { get; set; }
    }

    [XmlType(Namespace = CrmNs.WebServices)]
    public class RetrieveVersionRequest : Request
    {
    }

    [XmlType(Namespace = CrmNs.WebServices)]
    public class RetrieveVersionResponse : Response
    {
        public string Version { get; set; }
    }

    [XmlType(Namespace = CrmNs.WebServices)]
    public class RetrieveUserSettingsSystemUserRequest : Request
    {
        public Guid EntityId { get; set; }
        public ColumnSetBase ColumnSet { get; set; }
        public bool ReturnDynamicEntities { get; set; }
    }

    [XmlType(Namespace = CrmNs.WebServices)]
    public class RetrieveUserSettingsSystemUserResponse : Response
    {
        public BusinessEntity BusinessEntity { get; set; }
    }

    /// <summary>
    /// The core-types namespace gives these elements a different XML namespace from the messages
    /// that contain them.
    /// </summary>
    [XmlType(Namespace = CrmNs.CoreTypes)]
    public class SecurityPrincipal
    {
        public SecurityPrincipalType Type { get; set; }
        public Guid PrincipalId { get; set; }
    }

    [XmlType(Namespace = CrmNs.CoreTypes)]
    public enum SecurityPrincipalType
    {
        /// <summary>
        /// User is the only member and is written as the text "User".
        /// </summary>
        User
    }

    [Flags]
    [XmlType(Namespace = CrmNs.CoreTypes)]
    public enum AccessRights
    {
        /// <summary>
        /// Each member is a single bit, so rights combine with OR; the values skip 8 and then jump
        /// to 65536, and a value containing a bit with no member name cannot be serialized.
        /// </summary>
        ReadAccess = 1,
        WriteAccess = 2,
        AppendAccess = 4,
        AppendToAccess = 16,
        CreateAccess = 32,
        DeleteAccess = 65536,
        ShareAccess = 262144,
        AssignAccess = 524288
    }

    [XmlType(Namespace = CrmNs.CoreTypes)]
    public class Moniker
    {
        /// <summary>
        /// Id and Name together name the record whose state SetStateDynamicEntityRequest changes.
        /// </summary>
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
