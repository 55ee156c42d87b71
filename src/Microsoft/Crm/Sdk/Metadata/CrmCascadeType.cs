namespace Microsoft.Crm.Sdk.Metadata
{
    #region Namespaces

    using System;
    using System.Xml.Serialization;

    #endregion

    /// <summary>
    /// Represents an object that can pass a CascadeType value and be null.
    /// </summary>
    [Serializable]
    public class CrmCascadeType : CrmNullable
    {
        /// <summary>
        /// Cascade behavior for one relationship operation; the enum default applies until a value
        /// is set.
        /// </summary>
        private CascadeType _value;

        /// <summary>
        /// Initializes a new instance of the CrmCascadeType class.
        /// </summary>
        public CrmCascadeType()
            : base()
        {
            // Intentionally left blank.
        }

        /// <summary>
        /// Initializes a new instance of the CrmCascadeType class.
        /// </summary>
        /// <param name="value">Value of the new CrmCascadeType instance.</param>
        public CrmCascadeType(CascadeType value)
            : base()
        {
            // Stored after the CrmNullable base constructor has run.
            this._value = value;
        }

        /// <summary>
        /// Gets or sets the CascadeType value for the CrmCascadeType instance.
        /// </summary>
        public CascadeType Value
        {
            // Reading Value does not consult the base null state, so check it separately when null
            // matters.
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
