// Stand-in for the CRM 4.0 MetadataService.asmx: entity metadata read from CrmData.xml.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using beltavia.MsCrm.MsCrmInterop.CrmMetadataWeb;

namespace CrmServer
{
    internal sealed class MetadataHandler
    {
        private readonly List<EntityMetadata> _entities = new List<EntityMetadata>();

        public MetadataHandler(XmlDocument data)
        {
            foreach (XmlElement e in data.SelectNodes("/crm/metadata/entity"))
                _entities.Add(new EntityMetadata
                {
                    LogicalName = e.GetAttribute("name"),
                    ObjectTypeCode = new CrmNumber { Value = int.Parse(e.GetAttribute("code")) },
                    DisplayCollectionName = Label(e.GetAttribute("label")),
                    Attributes = e.SelectNodes("attribute").Cast<XmlElement>().Select(Attribute).ToArray()
                });
        }

        private static AttributeMetadata Attribute(XmlElement a)
        {
            var type = (AttributeType)Enum.Parse(typeof(AttributeType), a.GetAttribute("type"));
            AttributeMetadata result = type != AttributeType.Picklist ? new AttributeMetadata() : new PicklistAttributeMetadata
            {
                Options = a.SelectNodes("option").Cast<XmlElement>().Select(o => new Option
                {
                    Value = new CrmNumber { Value = int.Parse(o.GetAttribute("value")) },
                    Label = Label(o.GetAttribute("label"))
                }).ToArray()
            };
            result.LogicalName = a.GetAttribute("name");
            result.AttributeType = new CrmAttributeType { Value = type };
            return result;
        }

        private static CrmLabel Label(string text)
        {
            var label = new LocLabel { Label = text, LanguageCode = new CrmNumber { Value = 1033 } };
            return new CrmLabel { LocLabels = new[] { label }, UserLocLabel = label };
        }

        public bool HasAttribute(string entity, string attribute)
        {
            return _entities.Any(e => e.LogicalName == entity && e.Attributes.Any(a => a.LogicalName == attribute));
        }

        private EntityMetadata Entity(string name)
        {
            return _entities.FirstOrDefault(e => e.LogicalName == name)
                   ?? throw new ArgumentException("Could not find entity with logical name " + name);
        }

        public MetadataServiceResponse Execute(MetadataServiceRequest request)
        {
            switch (request)
            {
                case RetrieveAllEntitiesRequest _:
                    return new RetrieveAllEntitiesResponse
                    {
                        CrmMetadata = _entities.Select(e => new EntityMetadata
                        {
                            LogicalName = e.LogicalName, ObjectTypeCode = e.ObjectTypeCode, DisplayCollectionName = e.DisplayCollectionName
                        }).ToArray()
                    };
                case RetrieveEntityRequest entity:
                    return new RetrieveEntityResponse { EntityMetadata = Entity(entity.LogicalName) };
                case RetrieveAttributeRequest attribute:
                    return new RetrieveAttributeResponse
                    {
                        AttributeMetadata = Entity(attribute.EntityLogicalName).Attributes.FirstOrDefault(a => a.LogicalName == attribute.LogicalName)
                                            ?? throw new ArgumentException("Could not find attribute " + attribute.LogicalName)
                    };
            }
            throw new NotSupportedException(request.GetType().Name);
        }
    }
}
