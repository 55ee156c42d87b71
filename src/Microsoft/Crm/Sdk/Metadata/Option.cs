namespace Microsoft.Crm.Sdk.Metadata
{
    #region Namespaces

    using System;
    using System.Xml;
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
    /// Represents a single option in a picklist.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public class Option
    {
        private CrmNumber _optionValue;
        private CrmLabel _labels;
        private CrmLabel _descriptions;

        /// <summary>
        /// Initializes a new instance of the <see cref="Option"/> class.
        /// </summary>
        public Option()
        {
            this._labels = new CrmLabel();
            this._descriptions = new CrmLabel();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Option"/> class.
        /// </summary>
        public Option(CrmNumber value)
        {
            this._optionValue = value;
            this._labels = new CrmLabel();
            this._descriptions = new CrmLabel();
        }

        /// <summary>
        /// Gets or sets the integer value of this option.
        /// </summary>
        public CrmNumber Value
        {
            get
            {
                return this._optionValue;
            }

            set
            {
                this._optionValue = value;
            }
        }

        /// <summary>
        /// Gets or sets the CRM label for this option.
        /// </summary>
        public CrmLabel Label
        {
            get
            {
                return this._labels;
            }

            set
            {
                this._labels = value;
            }
        }

        /// <summary>
        /// Gets or sets the description for this option.
        /// </summary>
        [XmlElement(Namespace = "http://schemas.microsoft.com/crm/2009/WebServices")]
        public CrmLabel Description
        {
            get
            {
                return _descriptions;
            }
            set
            {
                _descriptions = value;
            }
        }
    }
}
