namespace Microsoft.Crm.Sdk.Metadata
{
    #region Namespaces

    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Serialization;
    using Microsoft.Crm.Sdk;
    using Microsoft.Crm.Sdk.Query;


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
    /// A logical representation of a CRM Memo field that allows you to query against 
    /// CRM’s AttributeMetadata.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Memo", Justification = "Matches CRM naming.")]
    public sealed class MemoAttributeMetadata : AttributeMetadata
    {
        private CrmImeMode _imeMode;
        private CrmNumber _maxLength;
        private CrmStringFormat _format;

        /// <summary>
        /// Initializes a new instance of the <see cref="MemoAttributeMetadata"/> class.
        /// </summary>
        public MemoAttributeMetadata()
            : base()
        {
            // Intentionally left blank.
        }

        /// <summary>
        /// Gets or sets the string format mask for this memo attribute.
        /// </summary>
        /// <value>String format mask for this memo attribute.</value>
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
        /// Gets or sets the maximum length of this memo attribute.
        /// </summary>
        /// <value>Maximum length of this memo attribute.</value>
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
        /// Gets or sets the IME (input method editor) mode of this memo attribute.
        /// </summary>
        /// <value>IME mode of this memo attribute.</value>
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
    }
}
