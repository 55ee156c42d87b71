namespace Microsoft.Crm.Sdk.Metadata
{
    #region Namespaces

    using System;
    using System.Xml.Serialization;

    #endregion

    /// <summary>
    /// Represents an object that can pass an AssociatedMenuGroup value and be null.
    /// </summary>
    [Serializable]
    public class CrmAssociatedMenuGroup : CrmNullable
    {
        /// <summary>
        /// Menu group for a relationship; a parameterless instance keeps the enum default.
        /// </summary>
        private AssociatedMenuGroup _value;

        /// <summary>
        /// Initializes a new instance of the CrmAssociatedMenuGroup class.
        /// </summary>
        public CrmAssociatedMenuGroup():base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the CrmAssociatedMenuGroup class.
        /// </summary>
        /// <param name="value">Value of the new CrmAssociatedMenuGroup instance.</param>
        public CrmAssociatedMenuGroup(AssociatedMenuGroup value): base()
        {
            // Stored after the CrmNullable base constructor has run.
            this._value = value;
        }

        /// <summary>
        /// Gets or sets the AssociatedMenuGroup value for the CrmAssociatedMenuGroup instance.
        /// </summary>
        public AssociatedMenuGroup Value
        {
            // Returns the raw enum whether or not the base marks this instance as null.
            get { return _value; }
            set { _value = value; }
        }
    }
}
