namespace Microsoft.Crm.Sdk.Metadata
{
    #region Namespaces

    using System;
    using System.Xml.Serialization;

    #endregion

    /// <summary>
    /// Represents an object that can pass an OwnershipTypes value and be null.
    /// </summary>
    [Serializable]
    public class CrmOwnershipTypes : CrmNullable
    {
        /// <summary>
        /// Only the wrapped enum value is stored here; whether the wrapper counts as null is
        /// decided by the CrmNullable base, not by this field.
        /// </summary>
        private OwnershipTypes _value;

        /// <summary>
        /// Initializes a new instance of the <see cref="CrmOwnershipTypes"/> class.
        /// </summary>
        public CrmOwnershipTypes()
            : base()
        {
            // Intentionally left blank.
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CrmOwnershipTypes"/> class.
        /// </summary>
        /// <param name="value">Value of the new <see cref="CrmOwnershipTypes"/> instance.</param>
        public CrmOwnershipTypes(OwnershipTypes value)
            : base()
        {
            // The base constructor runs first, so any null state it sets up is in place before the
            // value is assigned.
            this._value = value;
        }

        /// <summary>
        /// Gets or sets the OwnershipTypes value for the CrmOwnershipTypes instance.
        /// </summary>
        public OwnershipTypes Value
        {
            // Returns the enum default when nothing was assigned through the constructor or
            // setter.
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
