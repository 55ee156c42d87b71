/*
 * Defines metadata attributes. One marks workflow activity classes with a name and an optional
 * group name. The others mark properties with a reference target entity, an entity-and-attribute
 * target, a default value, or an input or output parameter name. Each attribute stores its
 * constructor arguments in private fields and exposes them through read-only properties, so its
 * values are fixed where it is applied. CrmInputAttribute and CrmOutputAttribute share the
 * abstract CrmParameterAttribute, so reflection code looking up the base type finds both.
 */
namespace Microsoft.Crm.Workflow
{
    using System;

    /// <summary>
    /// Only classes may carry it, and since AllowMultiple is not set, each class can carry it at
    /// most once.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CrmWorkflowActivityAttribute : Attribute
    {
        private string _groupName;
        private string _name;

        public CrmWorkflowActivityAttribute(string name)
        {
            _name = name;
            // The one-argument form leaves GroupName null, so readers must treat null as no group.
            _groupName = null;
        }

        public CrmWorkflowActivityAttribute(string name, string groupName)
        {
            _name = name;
            _groupName = groupName;
        }

        public string Name
        {
            get { return _name; }
        }

        public string GroupName
        {
            get { return _groupName; }
        }
    }

    /// <summary>
    /// Specifies logical name of an entity for references.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class CrmReferenceTargetAttribute : Attribute
    {
        private string _entityName;

        public CrmReferenceTargetAttribute(string entityName)
        {
            _entityName = entityName;
        }

        public string EntityName
        {
            get { return _entityName; }
        }
    }

    /// <summary>
    /// Specifies logical names of an entity and its attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class CrmAttributeTargetAttribute : Attribute
    {
        private string _attributeName;
        private string _entityName;

        public CrmAttributeTargetAttribute(string entityName, string attributeName)
        {
            _entityName = entityName;
            _attributeName = attributeName;
        }

        public string EntityName
        {
            get { return _entityName; }
        }

        public string AttributeName
        {
            get { return _attributeName; }
        }
    }

    /// <summary>
    /// Provides default value for the field attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class CrmDefaultAttribute : Attribute
    {
        private string _value;
        private string _entityName;

        /// <summary>
        /// Passes a null EntityName. Value is always kept as a string, whatever the type of the
        /// marked property.
        /// </summary>
        public CrmDefaultAttribute(string value) : this(value, null)
        {
        }

        public CrmDefaultAttribute(string value, string entityName)
        {
            _entityName = entityName;
            _value = value;
        }

        public string EntityName
        {
            get { return _entityName; }
        }

        public string Value
        {
            get { return _value; }
        }
    }

    /// <summary>
    /// Identifies property of the workflow class is workflow property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public abstract class CrmParameterAttribute : Attribute
    {
        private string _name;

        /// <summary>
        /// Protected, so only subclasses such as CrmInputAttribute and CrmOutputAttribute can be
        /// applied. The name is stored unchanged, with no check for null or empty.
        /// </summary>
        protected CrmParameterAttribute(string name)
        {
            _name = name;
        }

        public string Name
        {
            get { return _name; }
        }
    }

    /// <summary>
    /// Marks target property as input workflow parameter.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class CrmInputAttribute : CrmParameterAttribute
    {
        public CrmInputAttribute(string name) : base(name)
        {
        }
    }

    /// <summary>
    /// Marks target property as output workflow parameter.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class CrmOutputAttribute : CrmParameterAttribute
    {
        public CrmOutputAttribute(string name) : base(name)
        {
        }
    }
}
