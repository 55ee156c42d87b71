/*
 * Defines the SDK's value wrappers for CRM attribute values. Most wrappers hold one typed Value
 * that XmlSerializer writes as the element's text through [XmlText]. CrmReference subclasses carry
 * the entity type and name beside a Guid. CrmDateTime keeps its time as text and converts to and
 * from a UTC DateTime on demand.
 */
namespace Microsoft.Crm.Sdk
{
    using System;
    using System.Globalization;
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    /// Base of Lookup, Customer and Owner: a record of entity <c>type</c> named by its Guid.
    /// </summary>
    [Serializable]
    public abstract class CrmReference
    {
        public string type;
        public string name;

        public Guid Value { get; set; }
        public bool IsNull { get; set; }
        public bool IsNullSpecified { get; set; }
    }

    [Serializable]
    public class Owner : CrmReference
    {
    }

    [Serializable]
    public class CrmNullable
    {
    }

    [Serializable]
    public class CrmBoolean
    {
        [XmlText]
        public bool Value { get; set; }
    }

    [Serializable]
    public class CrmNumber
    {
        public CrmNumber()
        {
        }

        /// <summary>
        /// Lets callers wrap an int in one step, e.g. new CrmNumber(5); the parameterless
        /// constructor stays because XmlSerializer needs one.
        /// </summary>
        public CrmNumber(int value)
        {
            Value = value;
        }

        [XmlText]
        public int Value { get; set; }
    }

    [Serializable]
    public class CrmFloat
    {
        [XmlText]
        public double Value { get; set; }
    }

    [Serializable]
    public class CrmDecimal
    {
        [XmlText]
        public decimal Value { get; set; }
    }

    [Serializable]
    public class CrmMoney
    {
        [XmlText]
        public decimal Value { get; set; }
    }

    /// <summary>
    /// The time is kept as text (e.g. "2008-05-27T17:00:00Z"); UniversalTime parses it.
    /// </summary>
    [Serializable]
    public class CrmDateTime
    {
        public static readonly DateTime MaxValue = DateTime.MaxValue;

        [XmlText]
        public string Value { get; set; }

        public DateTime UniversalTime
        {
            // Converts the stored text to UTC, so "2008-05-27T19:00:00+02:00" gives 17:00 UTC;
            // text that is not an xsd:dateTime makes XmlConvert throw FormatException.
            get { return XmlConvert.ToDateTime(Value, XmlDateTimeSerializationMode.Utc); }
        }

        public static CrmDateTime FromUniversal(DateTime universalTime)
        {
            // SpecifyKind only relabels the kind and does not convert, so a local 17:00 is written
            // as "...T17:00:00Z" and callers must pass a UTC time. The format drops fractions of a
            // second (17:00:00.750 becomes 17:00:00), and the invariant culture keeps the
            // separators fixed whatever the thread culture.
            return new CrmDateTime { Value = DateTime.SpecifyKind(universalTime, DateTimeKind.Utc).ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture) };
        }
    }

    [Serializable]
    public class Picklist
    {
        public string name;

        [XmlText]
        public int Value { get; set; }
    }

    [Serializable]
    public class Status
    {
        [XmlText]
        public int Value { get; set; }
    }

    [Serializable]
    public class EntityNameReference
    {
        [XmlText]
        public string Value { get; set; }
    }

    [Serializable]
    public class UniqueIdentifier
    {
        [XmlText]
        public Guid Value { get; set; }
    }

    /// <summary>
    /// Names one record: its entity name and id.
    /// </summary>
    [Serializable]
    public class Moniker
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    [Serializable]
    public class PropertyBag
    {
    }

    [Serializable]
    public sealed class ProposalParty
    {
    }

    public abstract class CallerOrigin
    {
    }

    public interface ICrmService
    {
    }

    public interface IMetadataService
    {
    }
}
