namespace Microsoft.Crm.Sdk.Metadata
{
    #region Namespaces

    using System;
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
    /// Represents a single option in a status code.
    /// </summary>
    [Serializable]
    public class StatusOption : Option
    {
        private CrmNumber _state;

        /// <summary>
        /// Initializes a new instance of the <see cref="StatusOption"/> class.
        /// </summary>
        public StatusOption()
            : base()
        {
            // Intentionally left blank.
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StatusOption"/> class.
        /// </summary>
        /// <param name="value">Status reason value of the <see cref="StatusOption"/> instance.</param>
        /// <param name="state">State value associated with the status reason value.</param>
        public StatusOption(CrmNumber value, CrmNumber state)
            : base(value)
        {
            this._state = state;
        }

        /// <summary>
        /// Gets or sets the state value for this status reason.
        /// </summary>
        /// <value>State value for this status reason.</value>
        public CrmNumber State
        {
            get
            {
                return this._state;
            }

            set
            {
                this._state = value;
            }
        }
    }
}
