namespace Microsoft.Crm.Sdk.Metadata
{
    #region Namespaces

    using System;
    using System.Web.Services;
    using System.Xml.Serialization;

    #endregion

    #region using directives

    #if CrmSchema
    using Microsoft.Crm.Sdk.Query;
    using Microsoft.Crm.Sdk;
    using System.Web.Services;
    #endif

    #if Silverlight
    using Microsoft.Crm.Sdk.Client.Query;
    using Microsoft.Crm.Sdk.Client;
    using System.Xml.Serialization;
    #endif

    #endregion

    /// <summary>
    /// Represents a logical and physical definition of a CRM entity.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public sealed class EntityMetadata : CrmMetadata
    {
        private string _schemaName;
        private string _logicalName;
        private CrmNumber _objectTypeCode;
        private CrmLabel _displayName;
        private CrmLabel _displayCollectionName;
        private CrmLabel _description;
        private CrmBoolean _isCustomEntity;
        private CrmBoolean _isCustomizable;
        private CrmBoolean _isAvailableOffline;
        private CrmBoolean _isIntersect;
        private CrmBoolean _canTriggerWorkflow;
        private CrmNumber _workflowSupport;
        private CrmBoolean _isDuplicateCheckSupported;
        private CrmBoolean _isCollaboration;
        private CrmBoolean _autoRouteToOwnerQueue;
        private CrmBoolean _isconnectionsenabled;
        private string _iconLargeName;
        private string _iconMediumName;
        private string _iconSmallName;
        private CrmBoolean _isMailMergeEnabled;
        private CrmBoolean _isAuditEnabled;
        private CrmBoolean _isImportable;
        private CrmBoolean _isChildEntity;
        private string _reportViewName;
        private string _primaryField;
        private string _primaryKey;
        private CrmOwnershipTypes _ownershipType;
        private CrmBoolean _isDocumentMangementEnabled;
        private AttributeMetadata[] _attributes;
        private ManyToManyMetadata[] _manyToManyRelationships;
        private OneToManyMetadata[] _oneToManyRelationships;
        private OneToManyMetadata[] _manyToOneRelationships;
        private SecurityPrivilegeMetadata[] _privileges;
        private CrmBoolean _isActivity;
        private CrmBoolean _isActivityParty;
        private CrmBoolean _isEnabledForCharts;
        private CrmBoolean _isValidForAdvancedFind;
        private string _recurrenceBaseEntityLogicalName;
        private CrmNumber _activityTypeMask;

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityMetadata"/> class.
        /// </summary>
        public EntityMetadata()
            : base()
        {
            this._displayName = new CrmLabel();
            this._displayCollectionName = new CrmLabel();
            this._description = new CrmLabel();
            
            this._attributes = new AttributeMetadata[0];
            this._manyToManyRelationships = new ManyToManyMetadata[0];
            this._oneToManyRelationships = new OneToManyMetadata[0];
            this._manyToOneRelationships = new OneToManyMetadata[0];
            this._privileges = new SecurityPrivilegeMetadata[0];
        }

        /// <summary>
        /// Gets or sets the schema name of this entity.
        /// </summary>
        /// <value>Schema name of this entity.</value>
        public string SchemaName
        {
            get
            {
                return this._schemaName; 
            }

            set
            {
                this._schemaName = value; 
            }
        }

        /// <summary>
        /// Gets or sets the logical name of this entity.
        /// </summary>
        /// <value>Logical name of this entity.</value>
        public string LogicalName
        {
            get
            {
                return this._logicalName; 
            }

            set
            {
                this._logicalName = value; 
            }
        }

        /// <summary>
        /// Gets or sets the object type code of this entity.
        /// </summary>
        /// <value>Object type code of this entity.</value>
        public CrmNumber ObjectTypeCode
        {
            get
            {
                return this._objectTypeCode; 
            }

            set
            {
                this._objectTypeCode = value; 
            }
        }
        
        /// <summary>
        /// Gets or sets the localized display name of this entity.
        /// </summary>
        /// <value>Localized name of this entity.</value>
        public CrmLabel DisplayName
        {
            get
            {
                return this._displayName; 
            }

            set
            {
                this._displayName = value; 
            }
        }
        
        /// <summary>
        /// Gets or sets the localized collection name of this entity.
        /// </summary>
        /// <value>Localized collection name of this entity.</value>
        public CrmLabel DisplayCollectionName
        {
            get
            {
                return this._displayCollectionName; 
            }

            set
            {
                this._displayCollectionName = value; 
            }
        }
        
        /// <summary>
        /// Gets or sets the localized description of this entity.
        /// </summary>
        /// <value>Localized description of this entity.</value>
        public CrmLabel Description
        {
            get
            {
                return this._description; 
            }

            set
            {
                this._description = value; 
            }
        }
        
        /// <summary>
        /// Gets or sets a value indicating whether this entity is custom entity.
        /// </summary>
        /// <value><lang cref="true"/> if this entity is custom entity; otherwise, <lang cref="false"/>.</value>
        public CrmBoolean IsCustomEntity
        {
            get
            {
                return this._isCustomEntity; 
            }

            set
            {
                this._isCustomEntity = value; 
            }
        }
        
        /// <summary>
        /// Gets or sets a value indicating whether this entity is customizable.
        /// </summary>
        /// <value><lang cref="true"/> if this entity is customizable; otherwise, <lang cref="false"/>.</value>
        public CrmBoolean IsCustomizable
        {
            get
            {
                return this._isCustomizable; 
            }

            set
            {
                this._isCustomizable = value; 
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this entity is available offline.
        /// </summary>
        /// <value><lang cref="true"/> if this entity is available offline; otherwise, <lang cref="false"/>.</value>
        public CrmBoolean IsAvailableOffline
        {
            get
            {
                return this._isAvailableOffline;
            }

            set
            {
                this._isAvailableOffline = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this entity is an "intersect entity" supporting many-to-many relationship.
        /// </summary>
        /// <value><lang cref="true"/> if this entity is an "intersect entity"; otherwise, <lang cref="false"/>.</value>
        public CrmBoolean IsIntersect
        {
            get
            {
                return this._isIntersect; 
            }

            set
            {
                this._isIntersect = value; 
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this entity can trigger workflow.
        /// </summary>
        public CrmBoolean CanTriggerWorkflow
        {
            get
            {
                return this._canTriggerWorkflow; 
            }

            set
            {
                this._canTriggerWorkflow = value; 
            }
        }

        /// <summary>
        /// Gets or sets the level of workflow support on this entity.
        /// </summary>
        public CrmNumber WorkflowSupport
        {
            get
            {
                return this._workflowSupport; 
            }

            set
            {
                this._workflowSupport = value; 
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this entity support duplicate detection.
        /// </summary>
        public CrmBoolean DuplicateDetection
        {
            get
            {
                return this._isDuplicateCheckSupported;
            }

            set
            {
                this._isDuplicateCheckSupported = value;
            }
        }
        
        /// <summary>
        /// Gets or sets a value indicating whether this entity is a collaboration entity.
        /// </summary>
        public CrmBoolean IsCollaboration
        {
            get
            {
                return this._isCollaboration; 
            }

            set
            {
                this._isCollaboration = value; 
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this entity supports "auto route cases to queues".
        /// </summary>
        public CrmBoolean AutoRouteToOwnerQueue
        {
            get
            {
                return this._autoRouteToOwnerQueue; 
            }

            set
            {
                this._autoRouteToOwnerQueue = value; 
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this entity support connections 
        /// </summary>
        public CrmBoolean IsConnectionsEnabled
        {
            get
            {
                return this._isconnectionsenabled; 
            }

            set
            {
                this._isconnectionsenabled = value; 
            }
        }

        /// <summary>
        /// Gets or sets the icon name from large icon image list.
        /// </summary>
        public string IconLargeName
        {
            get
            {
                return this._iconLargeName; 
            }

            set
            {
                this._iconLargeName = value; 
            }
        }

        /// <summary>
        /// Gets or sets the icon name from Medium icon image list.
        /// </summary>
        /// <value>The name of the icon medium.</value>
        public string IconMediumName
        {
            get
            {
                return this._iconMediumName; 
            }

            set
            {
                this._iconMediumName = value; 
            }
        }
         
        /// <summary>
        /// Gets or sets the icon name from small icon image list.
        /// </summary>
        /// <value>The name of the small icon.</value>
        public string IconSmallName
        {
            get
            {
                return this._iconSmallName; 
            }

            set
            {
                this._iconSmallName = value; 
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this entity support mail merge flag.
        /// </summary>
        public CrmBoolean IsMailMergeEnabled 
        {
            get
            {
                return this._isMailMergeEnabled; 
            }

            set
            {
                this._isMailMergeEnabled = value; 
            }
        }
        
        /// <summary>
        /// Gets or sets a value indicating whether this entity has auditing enabled.
        /// </summary>
        public CrmBoolean IsAuditEnabled 
        {
            get
            {
                return this._isAuditEnabled; 
            }

            set
            {
                this._isAuditEnabled = value; 
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether data can be imported into this  entity.
        /// </summary>
        public CrmBoolean IsImportable
        {
            get
            {
                return this._isImportable; 
            }

            set
            {
                this._isImportable = value; 
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this is child entity.
        /// </summary>
        public CrmBoolean IsChildEntity 
        {
            get
            {
                return this._isChildEntity; 
            }

            set
            {
                this._isChildEntity = value; 
            }
        }

        /// <summary>
        /// Gets or sets the report view which support reporting.
        /// </summary>
        public string ReportViewName 
        {
            get
            {
                return this._reportViewName; 
            }

            set
            {
                this._reportViewName = value; 
            }
        }
       
        /// <summary>
        /// Gets or sets the name of the "primary" attribute. 
        /// </summary>
        public string PrimaryField 
        {
            get
            {
                return this._primaryField; 
            }

            set
            {
                this._primaryField = value; 
            }
        }

        /// <summary>
        /// Gets or sets the name of the primary key for this entity.
        /// </summary>
        public string PrimaryKey 
        {
            get
            {
                return this._primaryKey; 
            }

            set
            {
                this._primaryKey = value; 
            }
        }

        /// <summary>
        /// Gets or sets the ownership type. 
        /// </summary>
        public CrmOwnershipTypes OwnershipType
        {
            get
            {
                return this._ownershipType;
            }

            set
            {
                this._ownershipType = value;
            }
        }
        
        /// <summary>
        /// Gets or sets a value indicating whether document management is enabled.
        /// </summary>
        public CrmBoolean IsDocumentManagementEnabled
        {
            get
            {
                return this._isDocumentMangementEnabled; 
            }

            set
            {
                this._isDocumentMangementEnabled = value; 
            }
        }
        
        /// <summary>
        /// Gets or sets array of attributes containing additional information about the attributes this entity supports.
        /// </summary>
        [XmlArray]
        [XmlArrayItem(ElementName = "Attribute", IsNullable = false, Type = typeof(AttributeMetadata))]
        public AttributeMetadata[] Attributes
        {
            get
            {
                return this._attributes; 
            }

            set
            {
                this._attributes = value; 
            }
        }

        /// <summary>
        /// Gets or sets a list of OneToMany (One to Many) relationship for this entity.
        /// </summary>
        [XmlArrayItem(ElementName = "From", IsNullable = false, Type = typeof(OneToManyMetadata))]
        [XmlArray]
        public OneToManyMetadata[] ManyToOneRelationships
        {
            get
            {
                return this._manyToOneRelationships; 
            }

            set
            {
                this._manyToOneRelationships = value; 
            }
        }

        /// <summary>
        /// Gets or sets a list of OneToMany (One to Many) relationship for this entity.
        /// </summary>
        [XmlArray]
        [XmlArrayItem(ElementName = "To", IsNullable = false, Type = typeof(OneToManyMetadata))]
        public OneToManyMetadata[] OneToManyRelationships
        {
            get
            {
                return this._oneToManyRelationships; 
            }

            set
            {
                this._oneToManyRelationships = value; 
            }
        }

        /// <summary>
        /// Gets or sets an array of security privileges which support security roles.
        /// </summary>
        [XmlArray]
        [XmlArrayItem(ElementName = "Privilege", IsNullable = false, Type = typeof(SecurityPrivilegeMetadata))]
        public SecurityPrivilegeMetadata[] Privileges
        {
            get
            {
                return this._privileges; 
            }

            set
            {
                this._privileges = value; 
            }
        }

        /// <summary>
        /// Gets or sets an array of many to many relationships for the entity.
        /// </summary>
        [XmlArray]
        [XmlArrayItem(ElementName = "Intersect", IsNullable = false, Type = typeof(ManyToManyMetadata))]
        public ManyToManyMetadata[] ManyToManyRelationships
        {
            get
            {
                return this._manyToManyRelationships; 
            }

            set
            {
                this._manyToManyRelationships = value; 
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the entity is an activity entity type.
        /// </summary>
        public CrmBoolean IsActivity
        {
            get
            {
                return this._isActivity; 
            }

            set
            {
                this._isActivity = value; 
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the entity is an activity party entity type.
        /// </summary>
        public CrmBoolean IsActivityParty
        {
            get
            {
                return this._isActivityParty; 
            }

            set
            {
                this._isActivityParty = value; 
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the entity is enabled for 'Charts'.
        /// </summary>
        public CrmBoolean IsEnabledForCharts
        {
            get
            {
                return this._isEnabledForCharts; 
            }

            set
            {
                this._isEnabledForCharts = value; 
            }
        }

        /// <summary>
        /// Gets or sets the valid for Advanced Find value for the entity.
        /// </summary>
        public CrmBoolean IsValidForAdvancedFind
        {
            get
            {
                return this._isValidForAdvancedFind; 
            }

            set
            {
                this._isValidForAdvancedFind = value; 
            }
        }

        /// <summary>
        /// Gets or sets the logical name of the entity that this entity extends.
        /// </summary>
        public string RecurrenceBaseEntityLogicalName
        {
            get
            {
                return this._recurrenceBaseEntityLogicalName; 
            }

            set
            {
                this._recurrenceBaseEntityLogicalName = value; 
            }
        }

        /// <summary>
        /// Gets or sets the activity type mask.
        /// </summary>
        /// <value>The actvity type mask value.</value>
        public CrmNumber ActivityTypeMask
        {
            get
            {
                return this._activityTypeMask; 
            }

            set
            {
                this._activityTypeMask = value; 
            }
        }
    }
}
