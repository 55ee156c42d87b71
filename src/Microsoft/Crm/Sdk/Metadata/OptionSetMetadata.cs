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
    using Microsoft.Crm.Sdk.Client.Query;
    using Microsoft.Crm.Sdk.Client;
    using System.Xml.Serialization;
    #endif

    #endregion

    /// <summary>
    /// Represents an option set metadata.
    /// Custom picklists can be defined as their own entity
    /// with reusable choices and labels.
    /// </summary>
    /// <remarks>You can create a global option set and link it to an attribute of CRM
    /// entity. You can select a previously created option set as the options for an
    /// additional picklist on the same entity.
    /// </remarks>
    [Serializable]
    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2009/WebServices")]
    public sealed class OptionSetMetadata : CrmMetadata
    {
        private string _name;
        private CrmOptionSetType _optionSetType;
        private Option[] _options;
        private CrmBoolean _isGlobal;
        private CrmBoolean _isCustomOptionSet;
        private CrmLabel _displayName;
        private CrmLabel _description;
        
        /// <summary>
        /// Creates a new instance of an option set.
        /// </summary>
        public OptionSetMetadata()
            : base()
        {
            this._options = new Option[0];
            this._displayName = new CrmLabel();
            this._description = new CrmLabel();
        }

        /// <summary>
        /// Gets or sets the name of the option set.
        /// </summary>
        public string Name
        {
            get
            {
                return this._name;
            }

            set
            {
                this._name = value;
            }
        }

        /// <summary>
        /// Gets or sets a value that specifies the option set type.
        /// </summary>
        public CrmOptionSetType OptionSetType
        {
            get
            {
                return this._optionSetType;
            }

            set
            {
                this._optionSetType = value;
            }
        }

        /// <summary>
        /// Gets or sets the collection of metadta defining the available
        /// options.
        /// </summary>
        [XmlArray]
        [XmlArrayItem(ElementName = "Option", IsNullable = false, Type = typeof(Option))]
        public Option[] Options
        {
            get
            {
                return this._options;
            }

            set
            {
                this._options = value;
            }
        }

        /// <summary>
        /// Gets or sets a value that specifies whether the option set is an
        /// available option set for all entities that support custom attributes.
        /// </summary>
        public CrmBoolean IsGlobal
        {
            get
            {
                return this._isGlobal;
            }

            set
            {
                this._isGlobal = value;
            }
        }

        /// <summary>
        /// Gets or sets a value that specifies whether the option set is a custom
        /// option set.
        /// </summary>
        public CrmBoolean IsCustomOptionSet
        {
            get
            {
                return this._isCustomOptionSet;
            }

            set
            {
                this._isCustomOptionSet = value;
            }
        }

        /// <summary>
        /// Gets or sets the localized display name of this option set.
        /// </summary>
        /// <value>Localized name of this option set.</value>
        public CrmLabel DisplayName
        {
            get
            {
                return _displayName;
            }
            set
            {
                _displayName = value;
            }
        }

        /// <summary>
        /// Gets or sets the description for the option set.
        /// </summary>
        public CrmLabel Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
            }
        }
    }
}
