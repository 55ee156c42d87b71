namespace Microsoft.Crm.Sdk.Metadata
{
    #region Namespaces

    using System;
    using System.Diagnostics.CodeAnalysis;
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
    /// Represents an Many-to-Many relationship metadata.
    /// </summary>
    [Serializable]
    [XmlType(Namespace="http://schemas.microsoft.com/crm/2007/WebServices")]
    public sealed class ManyToManyMetadata : RelationshipMetadata
    {
        private CrmAssociatedMenuBehavior _entity1AssociatedMenuBehavior;
        private CrmLabel _entity1AssociatedMenuLabel;
        private CrmAssociatedMenuBehavior _entity2AssociatedMenuBehavior;
        private CrmLabel _entity2AssociatedMenuLabel;
        private CrmAssociatedMenuGroup _entity1associatedMenuGroup;
        private CrmAssociatedMenuGroup _entity2associatedMenuGroup;
        private string _entity1LogicalName;
        private string _entity2LogicalName;
        private string _intersectEntityName;
        private string _entity1IntersectAttribute;
        private string _entity2IntersectAttribute;
        private CrmNumber _entity1AssociatedMenuOrder;
        private CrmNumber _entity2AssociatedMenuOrder;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ManyToManyMetadata"/> class.
        /// </summary>
        public ManyToManyMetadata():base()
        {
            RelationshipType = EntityRelationshipType.ManyToMany;
            
        }

        /// <summary>
        /// Gets or sets the logical name of the first entity.
        /// </summary>
        public string Entity1LogicalName
        {
            get { return _entity1LogicalName; }
            set { _entity1LogicalName = value; }
        }

        /// <summary>
        /// Gets or sets the logical name of the second entity.
        /// </summary>
        public string Entity2LogicalName
        {
            get { return _entity2LogicalName; }
            set { _entity2LogicalName = value; }
        }

        /// <summary>
        /// Gets or sets the name of the intersect entity on which the many to many relationship is based.
        /// </summary>
        public string IntersectEntityName
        {
            get { return _intersectEntityName; }
            set { _intersectEntityName = value; }
        }

        /// <summary>
        /// Gets or sets the attribute of the intersect entity that was used to create the relationship
        /// to the entity.
        /// </summary>
        public string Entity1IntersectAttribute
        {
            get { return _entity1IntersectAttribute; }
            set { _entity1IntersectAttribute = value; }
        }

        /// <summary>
        /// Gets or sets the attribute of the intersect entity that was used to create the relationship
        /// to the entity.
        /// </summary>
        public string Entity2IntersectAttribute
        {
            get { return _entity2IntersectAttribute; }
            set { _entity2IntersectAttribute = value; }
        }

        /// <summary>
        /// Gets or sets the behavior of the associated menu for the first entity in this relationship.
        /// </summary>
        /// <value>Behavior of the associated menu for the first entity in this relationship.</value>
        /// <seealso cref="CrmAssociatedMenuBehavior"/>
        public CrmAssociatedMenuBehavior Entity1AssociatedMenuBehavior
        {
            get
            {
                return this._entity1AssociatedMenuBehavior; 
            }

            set
            {
                this._entity1AssociatedMenuBehavior = value; 
            }
        }

        /// <summary>
        /// Gets or sets the displayed label for the associated menu of the first entity.
        /// </summary>
        /// <value>The first entity's associated menu label.</value>
        public CrmLabel Entity1AssociatedMenuLabel
        {
            get
            {
                return this._entity1AssociatedMenuLabel; 
            }

            set
            {
                this._entity1AssociatedMenuLabel = value; 
            }
        }

        /// <summary>
        /// Gets or sets the behavior of the associated menu for the second entity in this relationship.
        /// </summary>
        /// <value>Behavior of the associated menu for the second entity in this relationship.</value>
        /// <seealso cref="CrmAssociatedMenuBehavior"/>
        public CrmAssociatedMenuBehavior Entity2AssociatedMenuBehavior
        {
            get
            {
                return this._entity2AssociatedMenuBehavior; 
            }

            set
            {
                this._entity2AssociatedMenuBehavior = value; 
            }
        }

        /// <summary>
        /// Gets or sets the displayed label for the associated menu of the second entity.
        /// </summary>
        /// <value>The second entity's associated menu label.</value>
        public CrmLabel Entity2AssociatedMenuLabel
        {
            get
            {
                return this._entity2AssociatedMenuLabel; 
            }

            set
            {
                this._entity2AssociatedMenuLabel = value; 
            }
        }

        /// <summary>
        /// Gets or sets the group to which the associated menu item should be added for the first entity.
        /// </summary>
        /// <value>Group to which the associated menu item should be added for the first entity.</value>
        /// <seealso cref="CrmAssociatedMenuGroup"/>
        public CrmAssociatedMenuGroup Entity1AssociatedMenuGroup
        {
            get
            {
                return this._entity1associatedMenuGroup; 
            }

            set
            {
                this._entity1associatedMenuGroup = value; 
            }
        }

        /// <summary>
        /// Gets or sets the group to which the associated menu item should be added for the second entity.
        /// </summary>
        /// <value>Group to which the associated menu item should be added for the second entity.</value>
        /// <seealso cref="CrmAssociatedMenuGroup"/>
        public CrmAssociatedMenuGroup Entity2AssociatedMenuGroup
        {
            get
            {
                return this._entity2associatedMenuGroup; 
            }

            set
            {
                this._entity2associatedMenuGroup = value; 
            }
        }

        /// <summary>
        /// Gets or sets the ordinal for sorting the associated menu for the first entity in this relationship.
        /// </summary>
        /// <value>Ordinal for sorting the associated menu for the first entity in this relationship.</value>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "Int", Justification = "Matches CRM naming.")]
        public CrmNumber Entity1AssociatedMenuOrder
        {
            get
            {
                return this._entity1AssociatedMenuOrder; 
            }

            set
            {
                this._entity1AssociatedMenuOrder = value; 
            }
        }

        /// <summary>
        /// Gets or sets the ordinal for sorting the associated menu for the second entity in this relationship.
        /// </summary>
        /// <value>Ordinal for sorting the associated menu for the second entity in this relationship.</value>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "Int", Justification = "Matches CRM naming.")]
        public CrmNumber Entity2AssociatedMenuOrder
        {
            get
            {
                return this._entity2AssociatedMenuOrder; 
            }

            set
            {
                this._entity2AssociatedMenuOrder = value; 
            }
        }
    }
}
