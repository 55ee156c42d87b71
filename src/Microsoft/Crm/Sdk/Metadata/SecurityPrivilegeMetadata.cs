namespace Microsoft.Crm.Sdk.Metadata
{
    #region Namespaces

    using System;

    #endregion

    /// <summary>
    /// Contains the metadata of privileges supportedd for an entities.
    /// </summary>
    [Serializable]
    public sealed class SecurityPrivilegeMetadata
    {
        /// <summary>
        /// Every field stays at its default because the constructor assigns nothing.
        /// </summary>
        private string _name;
        /// <summary>
        /// Null until assigned, since no Key is created by the constructor.
        /// </summary>
        private Key _privilegeId;
        /// <summary>
        /// Null until assigned; readers must handle a missing privilege type.
        /// </summary>
        private CrmPrivilegeType _privilegeType;
        /// <summary>
        /// The four depth flags are plain bools rather than CrmBoolean, so they cannot be null and
        /// default to false.
        /// </summary>
        private bool _canBeBasic;
        private bool _canBeLocal;
        private bool _canBeDeep;
        private bool _canBeGlobal;

        /// <summary>
        /// Initializes a new instance of the <see cref="SecurityPrivilegeMetadata"/> class.
        /// </summary>
        public SecurityPrivilegeMetadata()
        {
            // Intentionally left blank.
        }

        /// <summary>
        /// Gets or sets the name of the privilege.
        /// </summary>
        public string Name
        {
            get
            {
                // May be null when the name was never assigned.
                return this._name; 
            }

            set
            {
                this._name = value; 
            }
        }

        /// <summary>
        /// Gets or sets the privilege id of the privilege.
        /// </summary>
        public Key PrivilegeId
        {
            get
            {
                // Null until a Key is assigned.
                return this._privilegeId; 
            }

            set
            {
                this._privilegeId = value; 
            }
        }

        /// <summary>
        /// Gets or sets the typeof the privilege such as Create, Read, Write etc_
        /// </summary>
        public CrmPrivilegeType PrivilegeType
        {
            get
            {
                // Null until a CrmPrivilegeType is assigned.
                return this._privilegeType; 
            }

            set
            {
                this._privilegeType = value; 
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this privilege can be used as a [Basic] level privilege.
        /// </summary>
        public bool CanBeBasic
        {
            get
            {
                // False unless set, so an unset flag cannot be told apart from an explicit false.
                return this._canBeBasic; 
            }

            set
            {
                this._canBeBasic = value; 
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this privilege can be used as a [Local] level privilege.
        /// </summary>
        public bool CanBeLocal
        {
            get
            {
                // False unless set, so an unset flag cannot be told apart from an explicit false.
                return this._canBeLocal; 
            }

            set
            {
                this._canBeLocal = value; 
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this privilege can be used as a [Deep] level privilege.
        /// </summary>
        public bool CanBeDeep
        {
            get
            {
                // False unless set, so an unset flag cannot be told apart from an explicit false.
                return this._canBeDeep; 
            }

            set
            {
                this._canBeDeep = value; 
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this privilege can be used as a [Global] level privilege.
        /// </summary>
        public bool CanBeGlobal
        {
            get
            {
                // False unless set, so an unset flag cannot be told apart from an explicit false.
                return this._canBeGlobal; 
            }

            set
            {
                this._canBeGlobal = value; 
            }
        }
    }
}
