namespace Microsoft.Crm.Sdk.Metadata
{
    #region Namespaces

    using System;
    using System.Collections;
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
    /// Represents a mapping between a source and target entity.
    /// Mapping is a set of rules that defines the transform for
    /// transferring data between the source and target by its attributes.
    /// </summary>
    [Serializable]
    public sealed class EntityMapMetadata : CrmMetadata
    {
        private ArrayList _attributeMaps;
        private string _entitySource;
        private string _entityTarget;

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityMapMetadata"/> class.
        /// </summary>
        public EntityMapMetadata()
            : base()
        {
            // Intentionally left blank.
        }

        /// <summary>
        /// Gets or sets the list of attribute maps.
        /// </summary>
        /// <value>The list of attribute maps.</value>
        [XmlArrayItem(ElementName="AttributeMapMetadata", IsNullable=false, Type=typeof(AttributeMapMetadata))]
        [XmlArray]
        public ArrayList AttributeMaps
        {
            get
            {
                return this._attributeMaps; 
            }

            set
            {
                this._attributeMaps = value; 
            }
        }

        /// <summary>
        /// Gets or sets the source entity.
        /// </summary>
        /// <value>Source entity.</value>
        public string EntitySource
        {
            get
            {
                return this._entitySource; 
            }

            set
            {
                this._entitySource = value; 
            }
        }

        /// <summary>
        /// Gets or sets the target entity.
        /// </summary>
        /// <value>Target entity.</value>
        public string EntityTarget
        {
            get
            {
                return this._entityTarget; 
            }

            set
            {
                this._entityTarget = value; 
            }
        }
    }
}
