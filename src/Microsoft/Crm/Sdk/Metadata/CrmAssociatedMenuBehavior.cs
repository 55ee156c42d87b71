namespace Microsoft.Crm.Sdk.Metadata
{
    #region Namespaces

    using System;
    using System.Xml.Serialization;

    #endregion

    /// <summary>
    /// Represents an object that can pass an AssociatedMenuBehavior value and be null.
    /// </summary>
    [Serializable]
    public class CrmAssociatedMenuBehavior : CrmNullable
    {
        /// <summary>
        /// Menu behavior for a relationship; a parameterless instance keeps the enum default.
        /// </summary>
        private AssociatedMenuBehavior _value;

        /// <summary>
        /// Initializes a new instance of the CrmAssociatedMenuBehavior class.
        /// </summary>
        public CrmAssociatedMenuBehavior()
            : base()
        {
            // Intentionally left blank.
        }

        /// <summary>
        /// Initializes a new instance of the CrmAssociatedMenuBehavior class.
        /// </summary>
        /// <param name="value">Value of the new CrmAssociatedMenuBehavior instance.</param>
        public CrmAssociatedMenuBehavior(AssociatedMenuBehavior value)
            : base()
        {
            // Stored after the CrmNullable base constructor has run.
            this._value = value;
        }

        /// <summary>
        /// Gets or sets the AssociatedMenuBehavior value for the CrmAssociatedMenuBehavior instance.
        /// </summary>
        public AssociatedMenuBehavior Value
        {
            // Returns the stored enum as is; any null state held by CrmNullable is not checked
            // here.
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
