// Stand-in for the CRM 4.0 CrmService.asmx: records in memory, seeded from CrmData.xml; the current
// user (the first systemuser there) has all rights.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using beltavia.MsCrm.MsCrmInterop.CrmSdkWeb;

namespace CrmServer
{
    internal sealed class CrmHandler
    {
        private sealed class Record
        {
            public string Entity;
            public Guid Id;
            public readonly Dictionary<string, Property> Props = new Dictionary<string, Property>(StringComparer.OrdinalIgnoreCase);
        }

        private const AccessRights AllRights = AccessRights.ReadAccess | AccessRights.WriteAccess | AccessRights.AppendAccess |
            AccessRights.AppendToAccess | AccessRights.CreateAccess | AccessRights.DeleteAccess | AccessRights.ShareAccess | AccessRights.AssignAccess;

        private readonly Dictionary<string, Record> _records = new Dictionary<string, Record>();
        private readonly MetadataHandler _metadata;
        private readonly Guid _userId;

        public CrmHandler(XmlDocument data, MetadataHandler metadata)
        {
            _metadata = metadata;
            foreach (XmlElement e in data.SelectNodes("/crm/records/*"))
            {
                Record r = Add(e.LocalName, new Guid(e.GetAttribute("id")));
                foreach (XmlElement a in e.SelectNodes("*"))
                    Set(r, a.GetAttribute("type") == "Integer"
                        ? (Property)new CrmNumberProperty { Name = a.LocalName, Value = new CrmNumber { Value = int.Parse(a.InnerText) } }
                        : new StringProperty { Name = a.LocalName, Value = a.InnerText });
            }
            _userId = _records.Values.First(r => r.Entity == "systemuser").Id;
        }

        private Record Add(string entity, Guid id)
        {
            var r = new Record { Entity = entity, Id = id };
            r.Props[entity + "id"] = new KeyProperty { Name = entity + "id", Value = new Key { Value = id } };
            _records.Add(entity + id, r);
            return r;
        }

        private Record Find(string entity, Guid id)
        {
            Record r;
            if (!_records.TryGetValue(entity + id, out r))
                throw new ArgumentException(entity + " With Id = " + id + " Does Not Exist");
            return r;
        }

        private static void Set(Record r, Property p)
        {
            if (Text(p) == null)
                r.Props.Remove(p.Name);
            else
                r.Props[p.Name] = p;
        }

        private void Default(Record r, Property p)
        {
            if (_metadata.HasAttribute(r.Entity, p.Name))
                Set(r, p);
        }

        private static void Merge(Record r, DynamicEntity entity)
        {
            foreach (Property p in entity.Properties ?? new Property[0])
                if (!(p is KeyProperty))
                    Set(r, p);
        }

        private static Guid KeyOf(DynamicEntity entity)
        {
            KeyProperty key = (entity.Properties ?? new Property[0]).OfType<KeyProperty>().FirstOrDefault(p => p.Name == entity.Name + "id");
            return key != null ? key.Value.Value : Guid.Empty;
        }

        public Guid Create(BusinessEntity entity)
        {
            var dynamic = (DynamicEntity)entity;
            Guid id = KeyOf(dynamic);
            Record r = Add(dynamic.Name, id != Guid.Empty ? id : Guid.NewGuid());
            Default(r, new OwnerProperty { Name = "ownerid", Value = new Owner { type = "systemuser", Value = _userId } });
            Default(r, new LookupProperty { Name = "owninguser", Value = new Lookup { type = "systemuser", Value = _userId } });
            Default(r, new StateProperty { Name = "statecode", Value = "Active" });
            Merge(r, dynamic);
            return r.Id;
        }

        public void Update(BusinessEntity entity)
        {
            var dynamic = (DynamicEntity)entity;
            Merge(Find(dynamic.Name, KeyOf(dynamic)), dynamic);
        }

        public void Delete(string entityName, Guid id)
        {
            _records.Remove(entityName + Find(entityName, id).Id);
        }

        public BusinessEntity Retrieve(string entityName, Guid id, ColumnSetBase columnSet)
        {
            return Typed(Find(entityName, id), columnSet);
        }

        public BusinessEntityCollection RetrieveMultiple(QueryBase query)
        {
            var q = (QueryExpression)query;
            return new BusinessEntityCollection
            {
                BusinessEntities = _records.Values
                    .Where(r => r.Entity == q.EntityName && (q.LinkEntities ?? new LinkEntity[0]).All(l => Linked(r, l)))
                    .Select(r => Typed(r, q.ColumnSet)).ToArray()
            };
        }

        public Response Execute(Request request)
        {
            switch (request)
            {
                case CreateRequest create:
                    return new CreateResponse { id = Create(((TargetCreateDynamic)create.Target).Entity) };
                case UpdateRequest update:
                    Update(((TargetUpdateDynamic)update.Target).Entity);
                    return new UpdateResponse();
                case RetrieveRequest retrieve:
                    var target = (TargetRetrieveDynamic)retrieve.Target;
                    Record r = Find(target.EntityName, target.EntityId);
                    return new RetrieveResponse { BusinessEntity = retrieve.ReturnDynamicEntities ? Dynamic(r, retrieve.ColumnSet) : Typed(r, retrieve.ColumnSet) };
                case RetrievePrincipalAccessRequest access:
                    var owned = (TargetOwnedDynamic)access.Target;
                    Find(owned.EntityName, owned.EntityId);
                    return new RetrievePrincipalAccessResponse { AccessRights = access.Principal.PrincipalId == _userId ? AllRights : 0 };
                case SetStateDynamicEntityRequest state:
                    Record s = Find(state.Entity.Name, state.Entity.Id);
                    Set(s, new StateProperty { Name = "statecode", Value = state.State });
                    if (state.Status > 0)
                        Set(s, new StatusProperty { Name = "statuscode", Value = new Status { Value = state.Status } });
                    return new SetStateDynamicEntityResponse();
                case WhoAmIRequest _:
                    return new WhoAmIResponse { UserId = _userId };
                case RetrieveVersionRequest _:
                    return new RetrieveVersionResponse { Version = "4.0.7333.3" };
                case RetrieveUserSettingsSystemUserRequest settings:
                    return new RetrieveUserSettingsSystemUserResponse { BusinessEntity = Dynamic(Find("usersettings", settings.EntityId), settings.ColumnSet) };
            }
            throw new NotSupportedException(request.GetType().Name);
        }

        public string Fetch(string fetchXml)
        {
            var fetch = new XmlDocument();
            fetch.LoadXml(fetchXml);
            var entity = (XmlElement)fetch.SelectSingleNode("fetch/entity");
            bool all = entity.SelectSingleNode("all-attributes") != null;
            List<string> attributes = entity.SelectNodes("attribute/@name").Cast<XmlNode>().Select(a => a.Value).ToList();
            var result = new StringBuilder("<resultset morerecords=\"0\">");
            foreach (Record r in _records.Values.Where(r => r.Entity == entity.GetAttribute("name") &&
                                                              entity.SelectNodes("filter").Cast<XmlElement>().All(f => Matches(r, f))))
            {
                result.Append("<result>");
                foreach (Property p in r.Props.Values.Where(p => all || attributes.Contains(p.Name, StringComparer.OrdinalIgnoreCase)))
                    result.Append(FetchValue(p));
                result.Append("</result>");
            }
            return result.Append("</resultset>").ToString();
        }

        private string FetchValue(Property p)
        {
            object value = p.GetType().GetProperty("Value").GetValue(p);
            PropertyInfo type = value == null ? null : value.GetType().GetProperty("type");
            string text = Text(p), name = "";
            Record target;
            if (type != null && _records.TryGetValue(type.GetValue(value) + new Guid(text).ToString(), out target))
                name = " name=\"" + SecurityElement.Escape(Value(target, "name") ?? Value(target, "fullname")) + "\"";
            Guid id;
            return string.Format("<{0}{1}>{2}</{0}>", p.Name, name,
                                 SecurityElement.Escape(!(p is StringProperty) && Guid.TryParse(text, out id) ? "{" + text + "}" : text));
        }

        private static bool Matches(Record r, XmlElement filter)
        {
            IEnumerable<bool> parts = filter.SelectNodes("condition").Cast<XmlElement>().Select(c => Condition(r, c))
                .Concat(filter.SelectNodes("filter").Cast<XmlElement>().Select(f => Matches(r, f)));
            return filter.GetAttribute("type") == "or" ? parts.Any(x => x) : parts.All(x => x);
        }

        private static bool Condition(Record r, XmlElement c)
        {
            string value = Value(r, c.GetAttribute("attribute"));
            IEnumerable<string> values = c.SelectNodes("value").Cast<XmlNode>().Select(v => v.InnerText)
                .Concat(c.HasAttribute("value") ? new[] { c.GetAttribute("value") } : new string[0]);
            switch (c.GetAttribute("operator"))
            {
                case "eq":
                case "in":
                    return values.Any(v => Same(value, v));
                case "ne":
                case "neq":
                    return value != null && !values.Any(v => Same(value, v));
                case "like":
                    return value != null && values.Any(v => Regex.IsMatch(value, "^" + Regex.Escape(v).Replace("%", ".*").Replace("_", ".") + "$",
                                                                             RegexOptions.IgnoreCase | RegexOptions.Singleline));
                case "null":
                    return value == null;
                case "not-null":
                    return value != null;
            }
            throw new NotSupportedException("Fetch operator " + c.GetAttribute("operator"));
        }

        private bool Linked(Record r, LinkEntity l)
        {
            return _records.Values.Any(s => s.Entity == l.LinkToEntityName &&
                                            Same(Value(r, l.LinkFromAttributeName), Value(s, l.LinkToAttributeName)) &&
                                            (l.LinkCriteria?.Conditions ?? new ConditionExpression[0]).All(c => c.Values.Any(v => Same(Value(s, c.AttributeName), Text(v)))) &&
                                            (l.LinkEntities ?? new LinkEntity[0]).All(n => Linked(s, n)));
        }

        private static bool Selected(ColumnSetBase columns, string name)
        {
            var set = columns as ColumnSet;
            return set == null || (set.Attributes ?? new string[0]).Contains(name, StringComparer.OrdinalIgnoreCase);
        }

        private static DynamicEntity Dynamic(Record r, ColumnSetBase columns)
        {
            return new DynamicEntity { Name = r.Entity, Properties = r.Props.Values.Where(p => Selected(columns, p.Name)).ToArray() };
        }

        private static BusinessEntity Typed(Record r, ColumnSetBase columns)
        {
            Type type = typeof(BusinessEntity).Assembly.GetType(typeof(BusinessEntity).Namespace + "." + r.Entity)
                        ?? throw new NotSupportedException("No typed entity " + r.Entity);
            var entity = (BusinessEntity)Activator.CreateInstance(type);
            foreach (PropertyInfo member in type.GetProperties())
            {
                Property p;
                if (Selected(columns, member.Name) && r.Props.TryGetValue(member.Name, out p))
                    member.SetValue(entity, member.PropertyType == typeof(string) ? Text(p) : p.GetType().GetProperty("Value").GetValue(p));
            }
            return entity;
        }

        private static bool Same(string a, string b)
        {
            Guid x, y;
            return a != null && b != null &&
                   (Guid.TryParse(a, out x) && Guid.TryParse(b, out y) ? x == y : string.Equals(a, b, StringComparison.OrdinalIgnoreCase));
        }

        private static string Value(Record r, string attribute)
        {
            Property p;
            return r.Props.TryGetValue(attribute, out p) ? Text(p) : null;
        }

        // The value as fetch XML shows it: states as their codes (Active/Open 0), booleans 1/0, ids upper-case.
        private static string Text(Property p)
        {
            var state = p as StateProperty;
            if (state != null)
                return state.Value == null ? null : state.Value == "Active" || state.Value == "Open" ? "0" : "1";
            object value = p.GetType().GetProperty("Value").GetValue(p);
            PropertyInfo inner = value == null || value is string ? null : value.GetType().GetProperty("Value");
            return Text(inner != null ? inner.GetValue(value) : value);
        }

        private static string Text(object value)
        {
            if (value is Guid)
                return ((Guid)value).ToString("D").ToUpperInvariant();
            if (value is bool)
                return (bool)value ? "1" : "0";
            var formattable = value as IFormattable;
            string s = formattable != null ? formattable.ToString(null, CultureInfo.InvariantCulture) : value as string;
            return string.IsNullOrEmpty(s) ? null : s;
        }
    }
}
