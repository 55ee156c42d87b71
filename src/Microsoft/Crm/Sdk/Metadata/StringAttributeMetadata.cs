namespace Microsoft.Crm.Sdk.Metadata
{
    #region Namespaces

    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Serialization;
    using Microsoft.Crm.Sdk;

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
    /// A logical representation of a CRM String field that allows you to query against 
    /// CRM’s AttributeMetadata.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "String", Justification = "Matches CRM naming.")]
    [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "string", Justification = "Matches CRM naming.")]
    public sealed class StringAttributeMetadata : AttributeMetadata
    {
        private CrmImeMode _imeMode;
        private CrmNumber _maxLength;
        private CrmNumber _databaseLength;
        private CrmStringFormat _format;

        /// <summary>
        /// Initializes a new instance of the <see cref="StringAttributeMetadata"/> class.
        /// </summary>
        public StringAttributeMetadata()
            : base()
        {
            // Intentionally left blank.
        }

        /// <summary>
        /// Gets or sets the string format mask for this string attribute.
        /// </summary>
        /// <value>String format mask for this string attribute.</value>
        /// <seealso cref="CrmStringFormat"/>
        public CrmStringFormat Format
        {
            get
            {
                return this._format;
            }

            set
            {
                this._format = value;
            }
        }

        /// <summary>
        /// Gets or sets the maximum length of this string attribute.
        /// </summary>
        /// <value>Maximum length of this string attribute.</value>
        public CrmNumber MaxLength
        {
            get
            {
                return this._maxLength;
            }

            set
            {
                this._maxLength = value;
            }
        }

        /// <summary>
        /// Gets or sets the IME (input method editor) mode of this string attribute.
        /// </summary>
        /// <value>IME mode of this string attribute.</value>
        /// <seealso cref="CrmImeMode"/>
        public CrmImeMode ImeMode
        {
            get
            {
                return this._imeMode;
            }

            set
            {
                this._imeMode = value;
            }
        }

        /// <summary>
        /// Gets or sets the maximum length of this string attribute enforced at the database level.
        /// </summary>
        /// <value>Maximum length of this string attribute enforced at the database level.</value>
        public CrmNumber DatabaseLength
        {
            get
            { 
                return this._databaseLength; 
            }

            set 
            {
                this._databaseLength = value; 
            }
        }
    }
}
