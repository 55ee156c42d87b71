/*
 * Declares the metadata type hierarchy and its enumerations. The XmlInclude list on
 * AttributeMetadata lets XmlSerializer write and read the four listed derived types wherever the
 * abstract base is declared. EnumAttributeMetadata builds its option set lazily.
 */
namespace Microsoft.Crm.Sdk.Metadata
{
    using System;
    using System.Xml.Serialization;

    [Serializable]
    public abstract class CrmMetadata
    {
    }

    [Serializable]
    [XmlInclude(typeof(DateTimeAttributeMetadata))]
    [XmlInclude(typeof(StringAttributeMetadata))]
    [XmlInclude(typeof(MemoAttributeMetadata))]
    [XmlInclude(typeof(StatusAttributeMetadata))]
    public abstract class AttributeMetadata : CrmMetadata
    {
    }

    /// <summary>
    /// An attribute whose values are options; they live in OptionSet, made on first use.
    /// </summary>
    [Serializable]
    public abstract class EnumAttributeMetadata : AttributeMetadata
    {
        /// <summary>
        /// [XmlIgnore] keeps the option set out of the XML, so a deserialized instance has null
        /// here until CreateOptionSetIfNotExist runs.
        /// </summary>
        [XmlIgnore]
        public OptionSetMetadata OptionSet { get; private set; }

        protected void CreateOptionSetIfNotExist()
        {
            // Repeated calls keep the existing set and whatever it already holds.
            if (OptionSet == null)
            {
                OptionSet = new OptionSetMetadata();
            }
        }
    }

    [Serializable]
    public sealed class AttributeMapMetadata : CrmMetadata
    {
    }

    [Serializable]
    public class CrmLabel
    {
    }

    // Members as in the CRM 4.0 SDK; XmlSerializer maps no enum without members.
    public enum EntityRelationshipType { OneToMany, ManyToMany }
    public enum CrmImeMode { Auto, Inactive, Active, Disabled }
    public enum CrmStringFormat { Email, Text, TextArea, Url, TickerSymbol, PhoneticGuide, VersionNumber, Phone }
    public enum CrmDateTimeFormat { DateOnly, DateAndTime }
    public enum PrivilegeType { None, Create, Read, Write, Delete, Assign, Share, Append, AppendTo }
    /// <summary>
    /// Each member has its own bit, from 1 to 0x20; without [Flags], ToString prints a combination
    /// such as 6 as the number.
    /// </summary>
    public enum OwnershipTypes { None = 1, UserOwned = 2, TeamOwned = 4, BusinessOwned = 8, OrgOwned = 0x10, BusinessParented = 0x20 }
    public enum OptionSetType { Picklist, State, Status, Boolean }
    public enum CascadeType { NoCascade, Cascade, Active, UserOwned, RemoveLink, Restrict }
    public enum AssociatedMenuGroup { Details, Sales, Service, Marketing }
    public enum AssociatedMenuBehavior { UseCollectionName, UseLabel, DoNotDisplay }

    /// <summary>
    /// The bits combine, so Append | Pointer is 5, and None (0) is the empty set.
    /// </summary>
    [Flags]
    public enum SecurityTypes { None = 0, Append = 1, ParentChild = 2, Pointer = 4, Inheritance = 8 }
}
