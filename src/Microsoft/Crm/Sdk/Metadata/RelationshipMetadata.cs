namespace Microsoft.Crm.Sdk.Metadata
{
    #region Namespaces

    using System;
    using System.Xml.Serialization;

    #endregion

    #region using directives

    #if CrmSchema
    using Microsoft.Crm.Sdk.Query;
    using Microsoft.Crm.Sdk;
    using System.Web.Services;
    #endif

    #if Silverlight
    using Microsoft.Crm.Sdk.Query;
    using Microsoft.Crm.Sdk;
    using System.Xml.Serialization;
    #endif

    #endregion

    /// <summary>
    /// The base class for relationship types such as 
    /// OneToMany (which is cannot turn on or off)
    /// ManyToMany and OneToMany (which is can turn on or off)
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    [XmlInclude(typeof(OneToManyMetadata))]
    [XmlInclude(typeof(ManyToManyMetadata))]
    public class RelationshipMetadata : CrmMetadata
    {
        private EntityRelationshipType _relationshipType;
        private string _schemaName;
        private CrmBoolean _isCustomRelationship;
        private CrmBoolean _isValidForAdvancedFind;
        private SecurityTypes _securityType;

        /// <summary>
        /// Initializes a new instance of the <see cref="RelationshipMetadata"/> class.
        /// </summary>
        public RelationshipMetadata()
            : base()
        {
            // Intentionally left blank.
        }

        /// <summary>
        /// Gets or sets the logical name of this relationship.
        /// </summary>
        /// <value>The logical name of this relationship.</value>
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
        /// Gets or sets a value indicating whether this is custom relationship.
        /// </summary>
        /// <value><lang cref="true"/> if this is a custom relationship; otherwise, <lang cref="false"/>.</value>
        public CrmBoolean IsCustomRelationship
        {
            get
            {
                return this._isCustomRelationship; 
            }

            set
            {
                this._isCustomRelationship = value; 
            }
        }

        /// <summary>
        /// Gets or sets the type of the relationship e.g. OneToMany
        /// </summary>
        public EntityRelationshipType RelationshipType
        {
            get
            {
                return this._relationshipType; 
            }

            set
            {
                this._relationshipType = value; 
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this relationship is valid for advanced find.
        /// </summary>
        /// <value><lang cref="true"/> if this is valid for advanced find; otherwise, <lang cref="false"/>.</value>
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
        /// Gets or sets the security type.
        /// </summary>
        public SecurityTypes SecurityType
        {
            get
            {
                return this._securityType; 
            }

            set
            {
                this._securityType = value; 
            }
        }
    }
}
