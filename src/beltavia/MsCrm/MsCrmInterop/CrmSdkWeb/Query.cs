/*
 * Query contracts in the CRM query namespace, built for XmlSerializer. Column sets and queries
 * hang on abstract bases that name their one concrete subclass through XmlInclude. A
 * QueryExpression joins entities through LinkEntity, which nests other links to any depth, and
 * each link filters on Equal conditions.
 */
namespace beltavia.MsCrm.MsCrmInterop.CrmSdkWeb
{
    using System.Xml.Serialization;

    [XmlType(Namespace = CrmNs.Query)]
    [XmlInclude(typeof(ColumnSet))]
    public abstract class ColumnSetBase
    {
    }

    [XmlType(Namespace = CrmNs.Query)]
    public class ColumnSet : ColumnSetBase
    {
        /// <summary>
        /// The array is written as an Attributes wrapper holding one Attribute element per name,
        /// and IsNullable=false means a null entry gets no xsi:nil element.
        /// </summary>
        [XmlArrayItem("Attribute", IsNullable = false)]
        public string[] Attributes { get; set; }
    }

    [XmlType(Namespace = CrmNs.Query)]
    [XmlInclude(typeof(QueryExpression))]
    public abstract class QueryBase
    {
        public ColumnSetBase ColumnSet { get; set; }
        public string EntityName { get; set; }
    }

    [XmlType(Namespace = CrmNs.Query)]
    public class QueryExpression : QueryBase
    {
        /// <summary>
        /// Each item is a LinkEntity, and a link can hold more links, which forms a tree of joins.
        /// </summary>
        [XmlArrayItem(IsNullable = false)]
        public LinkEntity[] LinkEntities { get; set; }
    }

    [XmlType(Namespace = CrmNs.Query)]
    public class LinkEntity
    {
        public string LinkFromAttributeName { get; set; }
        public string LinkFromEntityName { get; set; }
        public string LinkToEntityName { get; set; }
        public string LinkToAttributeName { get; set; }
        /// <summary>
        /// The filter applies to the joined entity; its Conditions are held in FilterExpression.
        /// </summary>
        public FilterExpression LinkCriteria { get; set; }
        [XmlArrayItem(IsNullable = false)]
        public LinkEntity[] LinkEntities { get; set; }
    }

    [XmlType(Namespace = CrmNs.Query)]
    public class FilterExpression
    {
        [XmlArrayItem(IsNullable = false)]
        public ConditionExpression[] Conditions { get; set; }
    }

    [XmlType(Namespace = CrmNs.Query)]
    public class ConditionExpression
    {
        public string AttributeName { get; set; }
        public ConditionOperator Operator { get; set; }
        /// <summary>
        /// Items are typed object, so each Value element carries an xsi:type, and only types the
        /// serializer knows can be sent.
        /// </summary>
        [XmlArrayItem("Value", IsNullable = false)]
        public object[] Values { get; set; }
    }

    [XmlType(Namespace = CrmNs.Query)]
    public enum ConditionOperator
    {
        /// <summary>
        /// Equal is the only operator, so a condition can only test for equality with its values.
        /// </summary>
        Equal
    }
}
