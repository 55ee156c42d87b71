namespace Microsoft.Crm.Sdk.Metadata
{
    #region Namespaces

    using System;
    using System.Xml.Serialization;

    #endregion

    /// <summary>
    /// Represents an object that can pass an OptionSetType value and be null.
    /// </summary>
    [Serializable]
    public sealed class CrmOptionSetType : CrmNullable
    {
        /// <summary>
        /// Holds the option set type; a parameterless instance keeps the enum default until a value
        /// is set.
        /// </summary>
        private OptionSetType _value;

        /// <summary>
        /// Initializes a new instance of the <see cref="CrmOptionSetType"/> class.
        /// </summary>
        public CrmOptionSetType()
            : base()
        {
            // Intentionally left blank.
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CrmOptionSetType"/> class.
        /// </summary>
        /// <param name="value">Value of the new <see cref="CrmOptionSetType"/> instance.</param>
        public CrmOptionSetType(OptionSetType value)
            : base()
        {
            // Assigned after the CrmNullable base constructor has run.
            this._value = value;
        }

        /// <summary>
        /// Gets or sets the OptionSetType value for the CrmOptionSetType instance.
        /// </summary>
        public OptionSetType Value
        {
            // No check here; callers read the raw enum even if the base marks this instance as
            // null.
            get
            {
                return this._value;
            }

            set
            {
                this._value = value;
            }
        }
    }
}
