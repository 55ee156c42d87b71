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
    /// Represents a one-to-many relationship.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public sealed class OneToManyMetadata : RelationshipMetadata
    {
        private string _referencedAttribute;
        private string _referencedEntity;
        private string _referencingAttribute;
        private string _referencingEntity;
        private CrmCascadeType _cascadeAssign;
        private CrmCascadeType _cascadeDelete;
        private CrmCascadeType _cascadeMerge;
        private CrmCascadeType _cascadeReparent;
        private CrmCascadeType _cascadeShare;
        private CrmCascadeType _cascadeUnshare;
        private CrmAssociatedMenuBehavior _associatedMenuBehavior;
        private CrmAssociatedMenuGroup _associatedMenuGroup;
        private CrmLabel _associatedMenuLabel;
        private CrmNumber _associatedMenuOrder;

        /// <summary>
        /// Initializes a new instance of the <see cref="OneToManyMetadata"/> class.
        /// </summary>
        public OneToManyMetadata():base()
        {
            RelationshipType = EntityRelationshipType.OneToMany;
        }

        /// <summary>
        /// Gets or sets the behavior for the assign operation.
        /// </summary>
        /// <value>Behavior for the assign operation.</value>
        public CrmCascadeType CascadeAssign
        {
            get
            {
                return this._cascadeAssign; 
            }

            set
            {
                this._cascadeAssign = value; 
            }
        }

        /// <summary>
        /// Gets or sets the behavior for the delete operation.
        /// </summary>
        /// <value>Behavior for the delete operation.</value>
        public CrmCascadeType CascadeDelete
        {
            get
            {
                return this._cascadeDelete; 
            }

            set
            {
                this._cascadeDelete = value; 
            }
        }

        /// <summary>
        /// Gets or sets the behavior for the merge operation.
        /// </summary>
        /// <value>Behavior for the merge operation.</value>
        public CrmCascadeType CascadeMerge
        {
            get
            {
                return this._cascadeMerge; 
            }

            set
            {
                this._cascadeMerge = value; 
            }
        }

        /// <summary>
        /// Gets or sets the behavior for the reparent operation.
        /// </summary>
        public CrmCascadeType CascadeReparent
        {
            get
            {
                return this._cascadeReparent; 
            }

            set
            {
                this._cascadeReparent = value; 
            }
        }

        /// <summary>
        /// Gets or sets the behavior for the share operation.
        /// </summary>
        /// <value>Behavior for the share operation.</value>
        public CrmCascadeType CascadeShare
        {
            get
            {
                return this._cascadeShare; 
            }

            set
            {
                this._cascadeShare = value; 
            }
        }

        /// <summary>
        /// Gets or sets the behavior for the unshare operation.
        /// </summary>
        /// <value>Behavior for the unshare operation.</value>
        public CrmCascadeType CascadeUnshare
        {
            get
            {
                return this._cascadeUnshare; 
            }

            set
            {
                this._cascadeUnshare = value; 
            }
        }

        /// <summary>
        /// Gets or sets the name of the primary attribute.
        /// </summary>
        /// <value>Name of the primary attribute.</value>
        public string ReferencedAttribute
        {
            get
            {
                return this._referencedAttribute;
            }

            set
            {
                this._referencedAttribute = value;
            }
        }

        /// <summary>
        /// Gets or sets name of the primary entity.
        /// </summary>
        /// <value>Name of the primary entity.</value>
        public string ReferencedEntity
        {
            get
            {
                return this._referencedEntity; 
            }

            set
            {
                this._referencedEntity = value; 
            }
        }

        /// <summary>
        /// Gets or sets the name of the foreign attribute.
        /// </summary>
        /// <value>Name of the foreign attribute.</value>
        public string ReferencingAttribute
        {
            get
            {
                return this._referencingAttribute;
            }

            set
            {
                this._referencingAttribute = value; 
            }
        }

        /// <summary>
        /// Gets or sets the name of the foreign entity.
        /// </summary>
        /// <value>Name of foreign entity.</value>
        public string ReferencingEntity
        {
            get
            {
                return this._referencingEntity;
            }

            set
            {
                this._referencingEntity = value; 
            }
        }

        /// <summary>
        /// Gets or sets the behavior of the associated menu for this relationship.
        /// </summary>
        /// <value>Behavior of the associated menu for this relationship.</value>
        /// <seealso cref="CrmAssociatedMenuBehavior"/>
        public CrmAssociatedMenuBehavior AssociatedMenuBehavior
        {
            get
            {
                return this._associatedMenuBehavior; 
            }

            set
            {
                this._associatedMenuBehavior = value; 
            }
        }

        /// <summary>
        /// Gets or sets the group to which the associated menu item should be added.
        /// </summary>
        /// <value>Group to which the associated menu item should be added.</value>
        /// <seealso cref="CrmAssociatedMenuGroup"/>
        public CrmAssociatedMenuGroup AssociatedMenuGroup
        {
            get
            {
                return this._associatedMenuGroup; 
            }

            set
            {
                this._associatedMenuGroup = value; 
            }
        }

        /// <summary>
        /// Gets or sets the ordinal for sorting the associated menu for this relationship.
        /// </summary>
        /// <value>Ordinal for sorting the associated menu for this relationship.</value>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "Int", Justification = "Matches CRM naming.")]
        public CrmNumber AssociatedMenuOrder
        {
            get
            {
                return this._associatedMenuOrder; 
            }

            set
            {
                this._associatedMenuOrder = value; 
            }
        }

        /// <summary>
        /// Gets or sets the displayed label for the associated menu.
        /// </summary>
        /// <value>The associated menu displayed label.</value>
        public CrmLabel AssociatedMenuLabel
        {
            get
            {
                return this._associatedMenuLabel; 
            }

            set
            {
                this._associatedMenuLabel = value; 
            }
        }
    }
}
