/*
 * Defines the XML shapes exchanged with the CRM 4.0 web service: business entities, the property
 * types a DynamicEntity carries, and the value types inside those properties. Entities and
 * properties live in the WebServices namespace and values in the 2006 CoreTypes namespace. The
 * abstract bases BusinessEntity and Property list their subclasses in XmlInclude, so XmlSerializer
 * tags each instance with xsi:type and restores the right class on reading. These classes share
 * names with the Microsoft.Crm.Sdk types but are separate types; here the reference values carry
 * the entity type, and for Lookup a name, as attributes, with the Guid as element text.
 */
namespace beltavia.MsCrm.MsCrmInterop.CrmSdkWeb
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Member names are lowercase as written, so EntityName.systemuser.ToString() gives
    /// "systemuser".
    /// </summary>
    public enum EntityName
    {
        appointment, campaignresponse, customeraddress, email, fax, letter, phonecall, role, serviceappointment, systemuser, task
    }

    /// <summary>
    /// Only the listed subclasses can stand where a BusinessEntity is declared; serializing any
    /// other derived type makes XmlSerializer throw InvalidOperationException.
    /// </summary>
    [XmlType(Namespace = CrmNs.WebServices)]
    [XmlInclude(typeof(DynamicEntity))]
    [XmlInclude(typeof(customeraddress))]
    [XmlInclude(typeof(role))]
    [XmlInclude(typeof(systemuser))]
    public abstract class BusinessEntity
    {
    }

    [XmlType(Namespace = CrmNs.WebServices)]
    public class BusinessEntityCollection
    {
        /// <summary>
        /// With IsNullable = false, null entries of the array are left out instead of being written
        /// as nil elements.
        /// </summary>
        [XmlArrayItem(IsNullable = false)]
        public BusinessEntity[] BusinessEntities { get; set; }
    }

    [XmlType(Namespace = CrmNs.WebServices)]
    public class DynamicEntity : BusinessEntity
    {
        [XmlArrayItem(IsNullable = false)]
        public Property[] Properties { get; set; }

        /// <summary>
        /// Written as an attribute, so an account record serializes as a DynamicEntity element with
        /// Name="account" that holds its Properties.
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }
    }

    [XmlType(Namespace = CrmNs.WebServices)]
    public class customeraddress : BusinessEntity
    {
        public Lookup parentid { get; set; }
    }

    [XmlType(Namespace = CrmNs.WebServices)]
    public class role : BusinessEntity
    {
        public string name { get; set; }
    }

    [XmlType(Namespace = CrmNs.WebServices)]
    public class systemuser : BusinessEntity
    {
        public string domainname { get; set; }
        public string fullname { get; set; }
    }

    /// <summary>
    /// All 16 property classes below are listed, so each element of DynamicEntity.Properties
    /// carries its xsi:type, and a property class left out of the list could not be serialized.
    /// Unlike the SDK's property types, none of these holds nested entities.
    /// </summary>
    [XmlType(Namespace = CrmNs.WebServices)]
    [XmlInclude(typeof(CrmBooleanProperty))]
    [XmlInclude(typeof(CrmDateTimeProperty))]
    [XmlInclude(typeof(CrmDecimalProperty))]
    [XmlInclude(typeof(CrmFloatProperty))]
    [XmlInclude(typeof(CrmMoneyProperty))]
    [XmlInclude(typeof(CrmNumberProperty))]
    [XmlInclude(typeof(CustomerProperty))]
    [XmlInclude(typeof(EntityNameReferenceProperty))]
    [XmlInclude(typeof(KeyProperty))]
    [XmlInclude(typeof(LookupProperty))]
    [XmlInclude(typeof(OwnerProperty))]
    [XmlInclude(typeof(PicklistProperty))]
    [XmlInclude(typeof(StateProperty))]
    [XmlInclude(typeof(StatusProperty))]
    [XmlInclude(typeof(StringProperty))]
    [XmlInclude(typeof(UniqueIdentifierProperty))]
    public abstract class Property
    {
        [XmlAttribute]
        public string Name { get; set; }
    }

    [XmlType(Namespace = CrmNs.WebServices)]
    public class CrmBooleanProperty : Property { public CrmBoolean Value { get; set; } }

    [XmlType(Namespace = CrmNs.WebServices)]
    public class CrmDateTimeProperty : Property { public CrmDateTime Value { get; set; } }

    [XmlType(Namespace = CrmNs.WebServices)]
    public class CrmDecimalProperty : Property { public CrmDecimal Value { get; set; } }

    [XmlType(Namespace = CrmNs.WebServices)]
    public class CrmFloatProperty : Property { public CrmFloat Value { get; set; } }

    [XmlType(Namespace = CrmNs.WebServices)]
    public class CrmMoneyProperty : Property { public CrmMoney Value { get; set; } }

    [XmlType(Namespace = CrmNs.WebServices)]
    public class CrmNumberProperty : Property { public CrmNumber Value { get; set; } }

    [XmlType(Namespace = CrmNs.WebServices)]
    public class CustomerProperty : Property { public Customer Value { get; set; } }

    [XmlType(Namespace = CrmNs.WebServices)]
    public class EntityNameReferenceProperty : Property { public EntityNameReference Value { get; set; } }

    [XmlType(Namespace = CrmNs.WebServices)]
    public class KeyProperty : Property { public Key Value { get; set; } }

    [XmlType(Namespace = CrmNs.WebServices)]
    public class LookupProperty : Property { public Lookup Value { get; set; } }

    [XmlType(Namespace = CrmNs.WebServices)]
    public class OwnerProperty : Property { public Owner Value { get; set; } }

    [XmlType(Namespace = CrmNs.WebServices)]
    public class PicklistProperty : Property { public Picklist Value { get; set; } }

    /// <summary>
    /// StateProperty holds a plain string, while StatusProperty wraps an int.
    /// </summary>
    [XmlType(Namespace = CrmNs.WebServices)]
    public class StateProperty : Property { public string Value { get; set; } }

    [XmlType(Namespace = CrmNs.WebServices)]
    public class StatusProperty : Property { public Status Value { get; set; } }

    [XmlType(Namespace = CrmNs.WebServices)]
    public class StringProperty : Property { public string Value { get; set; } }

    [XmlType(Namespace = CrmNs.WebServices)]
    public class UniqueIdentifierProperty : Property { public UniqueIdentifier Value { get; set; } }

    /// <summary>
    /// The value types use the 2006 CoreTypes namespace, not CoreTypes2007; with a changed
    /// namespace XmlSerializer would skip these elements on reading and leave the values null.
    /// </summary>
    [XmlType(Namespace = CrmNs.CoreTypes)]
    public class CrmBoolean { [XmlText] public bool Value { get; set; } }

    /// <summary>
    /// The time stays text here; nothing in these classes parses it.
    /// </summary>
    [XmlType(Namespace = CrmNs.CoreTypes)]
    public class CrmDateTime { [XmlText] public string Value { get; set; } }

    [XmlType(Namespace = CrmNs.CoreTypes)]
    public class CrmDecimal { [XmlText] public decimal Value { get; set; } }

    [XmlType(Namespace = CrmNs.CoreTypes)]
    public class CrmFloat { [XmlText] public double Value { get; set; } }

    [XmlType(Namespace = CrmNs.CoreTypes)]
    public class CrmMoney { [XmlText] public decimal Value { get; set; } }

    [XmlType(Namespace = CrmNs.CoreTypes)]
    public class CrmNumber { [XmlText] public int Value { get; set; } }

    [XmlType(Namespace = CrmNs.CoreTypes)]
    public class Customer
    {
        [XmlAttribute] public string type { get; set; }
        /// <summary>
        /// The Guid is the element text and type is an attribute beside it, so a customer reads as
        /// type="account" plus the record's id.
        /// </summary>
        [XmlText] public Guid Value { get; set; }
    }

    [XmlType(Namespace = CrmNs.CoreTypes)]
    public class EntityNameReference { [XmlText] public string Value { get; set; } }

    [XmlType(Namespace = CrmNs.CoreTypes)]
    public class Key { [XmlText] public Guid Value { get; set; } }

    [XmlType(Namespace = CrmNs.CoreTypes)]
    public class Lookup
    {
        [XmlAttribute] public string type { get; set; }
        [XmlAttribute] public string name { get; set; }
        /// <summary>
        /// Lookup is the only reference type here that also carries a name attribute.
        /// </summary>
        [XmlText] public Guid Value { get; set; }
    }

    [XmlType(Namespace = CrmNs.CoreTypes)]
    public class Owner
    {
        [XmlAttribute] public string type { get; set; }
        [XmlText] public Guid Value { get; set; }
    }

    [XmlType(Namespace = CrmNs.CoreTypes)]
    public class Picklist
    {
        [XmlAttribute] public string name { get; set; }
        [XmlText] public int Value { get; set; }
    }

    [XmlType(Namespace = CrmNs.CoreTypes)]
    public class Status { [XmlText] public int Value { get; set; } }

    [XmlType(Namespace = CrmNs.CoreTypes)]
    public class UniqueIdentifier { [XmlText] public Guid Value { get; set; } }
}
