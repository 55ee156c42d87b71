/*
 * Tests for the Microsoft.Crm.Sdk types. They cover DynamicEntity property access and replacement
 * and an independent copy made through BinaryFormatter; the equality rules of Key, Lookup and
 * Customer; and XmlSerializer round trips of option-set and entity metadata. Each test builds the
 * objects, copies or compares them, and checks the values that come back.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using Microsoft.Crm.Sdk;
using Microsoft.Crm.Sdk.Metadata;
using Xunit;

namespace beltavia.Tests.Microsoft.Crm
{
    public class SdkTests
    {
        [Fact]
        public void DynamicEntity_LookupReplaceAndBinaryClone()
        {
            Guid id = Guid.NewGuid();
            var entity = new DynamicEntity("account");
            // Properties are added both as typed objects and through the indexer, which stores a
            // string value as a StringProperty.
            entity.Properties.Add(new KeyProperty { Name = "accountid", Value = new Key(id) });
            entity.Properties.Add(new StringProperty { Name = "address1_city", Value = "Bern" });
            entity["address1_line1"] = "Main 1";

            // PluginSdk: the collection gives the Property, the entity indexer its value.
            Assert.True(entity.Properties.Contains("AccountId"));
            // The collection lookup returns the Property object itself, so the Guid is reached
            // through KeyProperty.Value.Value.
            Assert.Equal(id, ((KeyProperty)entity.Properties["accountid"]).Value.Value);
            Assert.Equal("Main 1", entity["address1_line1"]);
            Assert.IsType<StringProperty>(entity.Properties["address1_line1"]);
            // The indexer refuses an int value with ArgumentException.
            Assert.Throws<ArgumentException>(() => entity["x"] = 1);

            // DynamicEntityHelper.SetProperty: remove by name, add the new one.
            entity.Properties.Remove("ADDRESS1_CITY");
            entity.Properties.Add(new StringProperty { Name = "address1_city", Value = "Basel" });
            // Remove also matches names without regard to case, so ADDRESS1_CITY drops the old
            // city and the count stays at three.
            Assert.Equal(3, entity.Properties.Count);

            var stream = new MemoryStream();
            // The entity and every property in it must be serializable for BinaryFormatter to
            // write it.
            new BinaryFormatter().Serialize(stream, entity);
            stream.Position = 0;
            // The copy is independent: changing its city leaves the original at Basel.
            var clone = (DynamicEntity)new BinaryFormatter().Deserialize(stream);
            clone["address1_city"] = "Genf";

            Assert.Equal("account", clone.Name);
            // The indexer returns the Key object, which compares equal by its Guid.
            Assert.Equal(new Key(id), clone["accountid"]);
            Assert.Equal("Genf", clone["address1_city"]);
            Assert.Equal("Basel", entity["address1_city"]);

            // CrmWorkflow.SetInnerEntityProperty reads a party list back as DynamicEntity[].
            var parties = new[] { new DynamicEntity("activityparty") };
            entity["to"] = parties;
            // The indexer returns the same array instance that was stored, not a copy.
            Assert.Same(parties, (DynamicEntity[])entity["to"]);
        }

        [Fact]
        public void KeyLookupCustomer_EqualityAndNull()
        {
            Guid id = Guid.NewGuid();
            Assert.Equal(new Key(id), new Key(id));
            Assert.Equal(Guid.Empty, Key.Null.Value);
            // Keys with the same Guid are equal, but a Key never equals a Lookup, even one with
            // the same Guid.
            Assert.False(new Key(id).Equals(new Lookup("account", id)));

            // Lookup equality ignores the entity type name and compares the Guid.
            Assert.Equal(new Lookup("account", id), new Lookup("contact", id));
            // Lookup.Null equals only itself, not a lookup built from a null type and Guid.Empty.
            Assert.NotEqual(Lookup.Null, new Lookup(null, Guid.Empty));
            Assert.Equal(Lookup.Null, Lookup.Null);

            Customer nullCustomer = Customer.Null;
            Assert.True(nullCustomer.IsNull && nullCustomer.IsNullSpecified);
            // Unlike Lookup, two Customers with the same type and id are not equal.
            Assert.NotEqual(new Customer("account", id), new Customer("account", id));
        }

        [Fact]
        public void OptionSetMetadata_XmlRoundTrip()
        {
            // IsGlobal is a CrmBoolean and the option value a CrmNumber, so the copy is read
            // through their Value properties.
            var optionSet = new OptionSetMetadata { Name = "color", IsGlobal = new CrmBoolean { Value = true } };
            optionSet.OptionSetType = new CrmOptionSetType(OptionSetType.Picklist);
            optionSet.Options = new[] { new Option(new CrmNumber(7)) };

            var serializer = new XmlSerializer(typeof(OptionSetMetadata));
            var writer = new StringWriter();
            serializer.Serialize(writer, optionSet);
            var copy = (OptionSetMetadata)serializer.Deserialize(new StringReader(writer.ToString()));

            Assert.Equal("color", copy.Name);
            Assert.True(copy.IsGlobal.Value);
            Assert.Equal(OptionSetType.Picklist, copy.OptionSetType.Value);
            Assert.Equal(7, Assert.Single(copy.Options).Value.Value);
        }

        [Fact]
        public void EntityMetadata_XmlRoundTripWithAttributes()
        {
            var entity = new EntityMetadata { LogicalName = "contact" };
            // The array is typed as the base AttributeMetadata. The round trip must bring each
            // element back as its derived type, with MaxLength kept.
            entity.Attributes = new AttributeMetadata[] { new StringAttributeMetadata { MaxLength = new CrmNumber(50) }, new StatusAttributeMetadata() };

            var serializer = new XmlSerializer(typeof(EntityMetadata));
            var writer = new StringWriter();
            serializer.Serialize(writer, entity);
            var copy = (EntityMetadata)serializer.Deserialize(new StringReader(writer.ToString()));

            Assert.Equal(50, Assert.IsType<StringAttributeMetadata>(copy.Attributes[0]).MaxLength.Value);
            Assert.IsType<StatusAttributeMetadata>(copy.Attributes[1]);
        }
    }
}
