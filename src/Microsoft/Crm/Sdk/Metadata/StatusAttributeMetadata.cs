namespace Microsoft.Crm.Sdk.Metadata
{
    #region Namespaces

    using System;
    using System.Collections;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Serialization;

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
    /// Represents the schema definition of <see cref="StatusCode"/> for an <see cref="CrmDataTypeWrapper.state"/>.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Status", Justification = "Matches CRM naming.")]
    public sealed class StatusAttributeMetadata : EnumAttributeMetadata
    {
        /// <summary>
        /// Initialized a new instance of the <see cref="StatusAttributeMetadata"/> class.
        /// </summary>
        public StatusAttributeMetadata()
            : base()
        {
        }

        /// <summary>
        /// Gets or sets a collection of status reasons.
        /// </summary>
        /// <value>The collection of status reasons.</value>
        [XmlArrayItem(ElementName = "StatusOption", IsNullable = false, Type = typeof(StatusOption))]
        [XmlArray]
        public ArrayList Options
        {
            get
            {
                this.CreateOptionSetIfNotExist();

                if (this.OptionSet.Options == null)
                {
                    return null;
                }

#pragma warning disable 618
                return new ArrayList(this.OptionSet.Options);
#pragma warning restore 618
            }

            set
            {
                this.CreateOptionSetIfNotExist();

#pragma warning disable 618
                this.OptionSet.Options = value != null ? (Option[])value.ToArray(typeof(Option)) : null;
#pragma warning restore 618
            }
        }
    }
}
