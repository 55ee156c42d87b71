namespace Microsoft.Crm.Sdk.Metadata
{
    #region Namespaces

    using System;
    using System.Xml.Serialization;

    #endregion

    /// <summary>
    /// Represents an object that can pass a PrivilegeType value and be null.
    /// </summary>
    [Serializable]
    public class CrmPrivilegeType : CrmNullable
    {
        /// <summary>
        /// Privilege kind; a parameterless instance keeps the enum default until a value is set.
        /// </summary>
        private PrivilegeType _value;

        /// <summary>
        /// Initializes a new instance of the CrmPrivilegeType class.
        /// </summary>
        public CrmPrivilegeType()
            : base()
        {
            // Intentionally left blank.
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CrmPrivilegeType"/> class.
        /// </summary>
        /// <param name="value">Value of the new CrmPrivilegeType instance.</param>
        public CrmPrivilegeType(PrivilegeType value)
            : base()
        {
            // Stored after the CrmNullable base constructor has run.
            this._value = value;
        }

        /// <summary>
        /// Gets or sets the Value of the CrmPrivilegeType object.
        /// </summary>
        public PrivilegeType Value
        {
            // Returns the raw enum; any null state held by CrmNullable is not checked here.
            get { return _value; }
            set { _value = value; }
        }
    }
}
