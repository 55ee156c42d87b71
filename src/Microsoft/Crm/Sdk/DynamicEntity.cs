/*
 * Models a CRM record as an entity name plus typed properties keyed by name without regard to
 * case. Writes through the indexer get their Property subclass from the value's runtime type in
 * NewProperty, and the new property replaces any property of that name. Reads go through
 * ObjectValue, which Property<T> implements by returning its Value, so callers need not know the
 * property type.
 */
namespace Microsoft.Crm.Sdk
{
    using System;
    using System.Collections.ObjectModel;

    /// <summary>
    /// A record of any entity: its logical name and its properties. The indexer reads and writes
    /// property values; Properties holds the Property objects themselves.
    /// </summary>
    [Serializable]
    public class DynamicEntity
    {
        public DynamicEntity(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// The property is get-only, but the collection is mutable: callers may add Property
        /// objects directly, and Add throws ArgumentException if one with the same name in any case
        /// is already there.
        /// </summary>
        public PropertyCollection Properties { get; } = new PropertyCollection();

        /// <summary>
        /// Reading a missing property throws KeyNotFoundException. Writing replaces the property
        /// with one of the type that holds the value.
        /// </summary>
        public object this[string name]
        {
            // Returns the wrapper object, not the raw value: a CrmNumberProperty gives a
            // CrmNumber, whose Value is the int.
            get { return Properties[name].ObjectValue; }
            set
            {
                // Building the new property first means a value of an unsupported type throws
                // before the old property is removed.
                Property prop = NewProperty(name, value);
                // Remove returns false when the name is absent, so the first write just adds;
                // without this step a second write would make Add throw on the duplicate key.
                Properties.Remove(name);
                Properties.Add(prop);
            }
        }

        private static Property NewProperty(string name, object value)
        {
            // Cases are tried in order against the runtime type. A null value matches no type
            // pattern and reaches the default, so null cannot be written, and a string always
            // becomes a StringProperty, never a StateProperty.
            switch (value)
            {
                case string v: return new StringProperty { Name = name, Value = v };
                case CrmBoolean v: return new CrmBooleanProperty { Name = name, Value = v };
                case CrmDateTime v: return new CrmDateTimeProperty { Name = name, Value = v };
                case CrmDecimal v: return new CrmDecimalProperty { Name = name, Value = v };
                case CrmFloat v: return new CrmFloatProperty { Name = name, Value = v };
                case CrmNumber v: return new CrmNumberProperty { Name = name, Value = v };
                case CrmMoney v: return new CrmMoneyProperty { Name = name, Value = v };
                case Owner v: return new OwnerProperty { Name = name, Value = v };
                case Lookup v: return new LookupProperty { Name = name, Value = v };
                case Picklist v: return new PicklistProperty { Name = name, Value = v };
                case Status v: return new StatusProperty { Name = name, Value = v };
                case Key v: return new KeyProperty { Name = name, Value = v };
                case EntityNameReference v: return new EntityNameReferenceProperty { Name = name, Value = v };
                case UniqueIdentifier v: return new UniqueIdentifierProperty { Name = name, Value = v };
                case DynamicEntity[] v: return new DynamicEntityArrayProperty { Name = name, Value = v };
                default: throw new ArgumentException("No property type holds a value of this type.", "value");
            }
        }
    }

    /// <summary>
    /// Properties keyed by name, ignoring case (as CRM attribute names do).
    /// </summary>
    [Serializable]
    public class PropertyCollection : KeyedCollection<string, Property>
    {
        /// <summary>
        /// With OrdinalIgnoreCase, "AccountId" and "accountid" are the same key.
        /// </summary>
        public PropertyCollection() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        protected override string GetKeyForItem(Property item)
        {
            // The key is taken when an item is added, so renaming a property afterwards leaves it
            // filed under its old name.
            return item.Name;
        }
    }

    [Serializable]
    public abstract class Property
    {
        public string Name { get; set; }

        internal abstract object ObjectValue { get; }
    }

    [Serializable]
    public abstract class Property<T> : Property
    {
        public T Value { get; set; }

        internal override object ObjectValue
        {
            get { return Value; }
        }
    }

    [Serializable] public sealed class CrmBooleanProperty : Property<CrmBoolean> { }
    [Serializable] public sealed class CrmDateTimeProperty : Property<CrmDateTime> { }
    [Serializable] public sealed class CrmDecimalProperty : Property<CrmDecimal> { }
    [Serializable] public sealed class CrmFloatProperty : Property<CrmFloat> { }
    [Serializable] public sealed class CrmNumberProperty : Property<CrmNumber> { }
    [Serializable] public sealed class CrmMoneyProperty : Property<CrmMoney> { }
    [Serializable] public sealed class StringProperty : Property<string> { }
    [Serializable] public sealed class StateProperty : Property<string> { }
    [Serializable] public sealed class OwnerProperty : Property<Owner> { }
    [Serializable] public sealed class LookupProperty : Property<Lookup> { }
    [Serializable] public sealed class PicklistProperty : Property<Picklist> { }
    [Serializable] public sealed class StatusProperty : Property<Status> { }
    [Serializable] public sealed class KeyProperty : Property<Key> { }
    [Serializable] public sealed class EntityNameReferenceProperty : Property<EntityNameReference> { }
    [Serializable] public sealed class UniqueIdentifierProperty : Property<UniqueIdentifier> { }
    [Serializable] public sealed class DynamicEntityArrayProperty : Property<DynamicEntity[]> { }
}
