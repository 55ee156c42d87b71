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
    /// Represents a single option in a state code.
    /// </summary>
    [Serializable]
    public class StateOption : Option
    {
        private string _invariantName;
        private CrmNumber _defaultStatus;

        /// <summary>
        /// Initializes a new instance of the <see cref="StateOption"/> class.
        /// </summary>
        public StateOption()
            : base()
        {
            // Intentionally left blank.
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StateOption"/> class.
        /// </summary>
        /// <param name="value">State value of the <see cref="StateOption"/> instance.</param>
        /// <param name="invariantName">String that contains state invariant name.</param>
        /// <param name="defaultStatus">State status</param>
        public StateOption(CrmNumber value, string invariantName, CrmNumber defaultStatus)
            : base(value)
        {
            this._defaultStatus = defaultStatus;
            this._invariantName = invariantName;
        }

        /// <summary>
        /// Gets or sets the default status.
        /// </summary>
        /// <value>Default status.</value>
        public CrmNumber DefaultStatus
        {
            get
            {
                return this._defaultStatus;
            }

            set
            {
                this._defaultStatus = value;
            }
        }

        /// <summary>
        /// Gets or sets the invariant name.
        /// </summary>
        /// <value>Invariant name.</value>
        public string InvariantName
        {
            get
            {
                return this._invariantName;
            }

            set
            {
                this._invariantName = value;
            }
        }
    }
}
