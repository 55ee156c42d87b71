namespace Microsoft.Crm.Workflow
{
    using System;
    using System.Xml.Serialization;

    using Microsoft.Crm.Sdk;

    /// <summary>
    /// Base class for all parameter dependencies.
    /// </summary>
    public abstract class ParameterDependencyBase
    {
        private String _parameterName;

        /// <summary>
        /// Default constructor.
        /// </summary>
        protected ParameterDependencyBase()
        {
        }

        /// <summary>
        /// The name is stored as given; null or empty is not rejected.
        /// </summary>
        protected ParameterDependencyBase(String parameterName)
        {
            _parameterName = parameterName;
        }

        /// <summary>
        /// Each subclass fixes the type bound to ParameterName. Entity dependencies bind
        /// DynamicEntity, custom-entity and attribute dependencies bind String, and local ones bind
        /// the type given at construction.
        /// </summary>
        public abstract Type ParameterType
        {
            get;
        }

        /// <summary>
        /// Name of the property that is bound as a dependency.
        /// </summary>
        public String ParameterName
        {
            get { return _parameterName; }
            set { _parameterName = value; }
        }
    }

    /// <summary>
    /// Depends on a custom local parameter of a given type.
    /// </summary>
    public sealed class LocalParameterDependency : ParameterDependencyBase
    {
        private Type _parameterType;

        /// <summary>
        /// This is the only constructor, and ParameterType has no setter. XmlSerializer needs a
        /// parameterless constructor, so it cannot create this type.
        /// </summary>
        public LocalParameterDependency(String parameterName, Type parameterType)
            : base(parameterName)
        {
            _parameterType = parameterType;
        }

        public override Type ParameterType
        {
            get { return _parameterType; }
        }
    }


    /// <summary>
    /// Base class for all parameter dependencies that depend on a CRM entity.
    /// </summary>
    [XmlInclude(typeof(PrimaryEntityDependency))]
    [XmlInclude(typeof(EntityCreatedByDependency))]
    [XmlInclude(typeof(RelatedEntityDependency))]
    [XmlInclude(typeof(PreImageDependency))]
    public abstract class EntityDependencyBase : ParameterDependencyBase
    {
        /// <summary>
        /// The XmlInclude list names every subclass, so a serializer built for this base type
        /// recognises them all. The attribute list is kept as one string and is not parsed or
        /// checked here.
        /// </summary>
        private String _entityAttributes;

        /// <summary>
        /// Default constructor.
        /// </summary>
        protected EntityDependencyBase()
        {
        }

        protected EntityDependencyBase(String parameterName, String entityAttributes)
            : base(parameterName)
        {
            _entityAttributes = entityAttributes;
        }

        /// <summary>
        /// Not overridden by the subclasses shown, so every entity dependency binds a
        /// DynamicEntity.
        /// </summary>
        public override Type ParameterType
        {
            get { return typeof(DynamicEntity); }
        }

        /// <summary>
        /// Specifies the list of attributes to retrieve from the primary or
        /// secondary entity. 
        /// </summary>
        public String EntityAttributes
        {
            get { return _entityAttributes; }
            set { _entityAttributes = value; }
        }
    }


    /// <summary>
    /// Depends on the pre-image, post-image, or target on which this workflow is running.
    /// </summary>
    public sealed class PrimaryEntityDependency : EntityDependencyBase
    {
        /// <summary>
        /// Raw Int32 with no range check. Any value is accepted, and its meaning as target,
        /// pre-image or post-image is decided elsewhere.
        /// </summary>
        private Int32 _type;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public PrimaryEntityDependency()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public PrimaryEntityDependency(String parameterName, String entityAttributes, Int32 type)
            : base(parameterName, entityAttributes)
        {
            _type = type;
        }

        /// <summary>
        /// Determines the PrimaryEntity that will be returned to the workflow engine.
        /// Can be target, pre-image, or post-image.
        /// </summary>
        public Int32 Type
        {
            get { return _type; }
            set { _type = value; }
        }
    }

    /// <summary>
    /// Depends on an entity related to the primary entity of the workflow.
    /// </summary>
    public sealed class RelatedEntityDependency : EntityDependencyBase
    {
        private String _relatedAttributeName;

        private String _relatedEntityName;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public RelatedEntityDependency()
        {
        }

        /// <summary>
        /// Both names are strings, so swapping relatedAttributeName and relatedEntityName still
        /// compiles.
        /// </summary>
        public RelatedEntityDependency(String parameterName, String entityAttributes,
            String relatedAttributeName, String relatedEntityName)
            : base(parameterName, entityAttributes)
        {
            _relatedAttributeName = relatedAttributeName;
            _relatedEntityName = relatedEntityName;
        }

        /// <summary>
        /// The attribute name on the primary entity that provides the mapping to
        /// the related entity.
        /// </summary>
        public String RelatedAttributeName
        {
            get { return _relatedAttributeName; }
            set { _relatedAttributeName = value; }
        }

        /// <summary>
        /// The entity name of the entity to be returned to the workflow engine.
        /// </summary>
        public String RelatedEntityName
        {
            get { return _relatedEntityName; }
            set { _relatedEntityName = value; }
        }

    }


    /// <summary>
    /// Depends on the entity created by the message.
    /// </summary>
    public sealed class EntityCreatedByDependency : EntityDependencyBase
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public EntityCreatedByDependency()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public EntityCreatedByDependency(String parameterName, String entityAttributes)
            : base(parameterName, entityAttributes)
        {
        }
    }


    /// <summary>
    /// Depends on a custom entity.
    /// </summary>
    public sealed class CustomEntityDependency : ParameterDependencyBase
    {
        private String _customEntityName;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public CustomEntityDependency()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public CustomEntityDependency(String parameterName, String customEntityName)
            : base(parameterName)
        {
            _customEntityName = customEntityName;
        }

        /// <summary>
        /// Binds a String, not a DynamicEntity, although the dependency names an entity.
        /// </summary>
        public override Type ParameterType
        {
            get { return typeof(String); }
        }

        /// <summary>
        /// Read-only after construction. XmlSerializer writes only public read/write properties, so
        /// this value is not serialized; the same holds for the attribute dependency's two names.
        /// </summary>
        public String CustomEntityName
        {
            get { return _customEntityName; }
        }
    }


    /// <summary>
    /// Depends on the value of an attribute of a dependent entity.
    /// </summary>
    public sealed class AttributeDependency : ParameterDependencyBase
    {
        private String _dependentEntityName;

        private String _dependentAttributeName;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public AttributeDependency()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public AttributeDependency(String parameterName, String dependentEntityName, String dependentAttributeName)
            : base(parameterName)
        {
            _dependentEntityName = dependentEntityName;
            _dependentAttributeName = dependentAttributeName;
        }

        /// <summary>
        /// Typed String whatever the named attribute holds.
        /// </summary>
        public override System.Type ParameterType
        {
            get { return typeof(String); }
        }

        public String DependentEntityName
        {
            get { return _dependentEntityName; }
        }

        public String DependentAttributeName
        {
            get { return _dependentAttributeName; }
        }
    }


    /// <summary>
    /// Depends on the pre-image of the target entity.
    /// </summary>
    public sealed class PreImageDependency : EntityDependencyBase
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public PreImageDependency()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public PreImageDependency(String parameterName, String entityAttributes)
            : base(parameterName, entityAttributes)
        {
        }
    }
}
