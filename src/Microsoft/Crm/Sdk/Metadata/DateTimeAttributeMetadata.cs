namespace Microsoft.Crm.Sdk.Metadata
{
    #region Namespaces

    using System;
    using System.Xml.Serialization;
    using Microsoft.Crm.Sdk;

    #endregion

    #region using directives

    #if CrmSchema
    using Microsoft.Crm.Sdk.Query;
    using Microsoft.Crm.Sdk;
    using System.Web.Services;
    using System.Xml.Serialization;
    #endif

    #if Silverlight
    using Microsoft.Crm.Sdk.Query;
    using Microsoft.Crm.Sdk;
    using System.Xml.Serialization;
    #endif

    #endregion

    /// <summary>
    /// A logical representation of a CRM DateTime field that allows you to query against 
    /// CRM’s AttributeMetadata.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public sealed class DateTimeAttributeMetadata : AttributeMetadata
    {
        private CrmDateTimeFormat _format;
        private CrmImeMode _imeMode;

        /// <summary>
        /// Initializes a new instance of the <see cref="DateTimeAttributeMetadata"/> class.
        /// </summary>
        public DateTimeAttributeMetadata()
            : base()
        {
            // Intentionally left blank.
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DateTimeAttributeMetadata"/> class.
        /// </summary>
        /// <param name="format">Format of the new <see cref="DateTimeAttributeMetadata"/> instance.</param>
        /// <seealso cref="CrmDateTimeFormat"/>
        public DateTimeAttributeMetadata(CrmDateTimeFormat format)
            : base()
        {
            this._format = format;
        }

        /// <summary>
        /// Gets or sets the date time format.
        /// </summary>
        /// <value>Date time format.</value>
        /// <seealso cref="CrmDateTimeFormat"/>
        public CrmDateTimeFormat Format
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
        /// Gets or sets the IME (input method editor) mode of this date time attribute.
        /// </summary>
        /// <value>IME mode of this date time attribute.</value>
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
