namespace Microsoft.Crm.Sdk
{
    #region Namespaces

    using System;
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
    /// Represents the object that is used to send a proposed appointment to the CRM Scheduling service. 
    /// </summary>
    [Serializable]
    [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Proposal", Justification = "CRM Approved Name.")]
    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/Scheduling")]
    public sealed class AppointmentProposal
    {
        private CrmDateTime _start;
        private CrmDateTime _end;
        private Guid _siteId;
        private ProposalParty[] _proposalParties;
        private string _siteName = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="AppointmentProposal"/> class.
        /// </summary>
        public AppointmentProposal()
        {
            // Intentionally left blank.
        }

        /// <summary>
        /// Initializes a new instance of the<see cref="AppointmentProposal"/> class.
        /// </summary>
        public AppointmentProposal(CrmDateTime start, CrmDateTime end, Guid siteId, string siteName, ProposalParty[] proposalParties)
        {
            this._start = start;
            this._end = end;
            this._siteId = siteId;
            this._siteName = siteName;
            this._proposalParties = proposalParties;
        }

        /// <summary>
        /// Gets or sets the date and time for the proposed appointment start time. 
        /// </summary>
        public CrmDateTime Start
        {
            get
            {
                return this._start;
            }

            set
            {
                this._start = value;
            }
        }

        /// <summary>
        /// Gets or sets the date and time for the proposed appointment end time. 
        /// </summary>
        public CrmDateTime End
        {
            get
            {
                return this._end;
            }

            set
            {
                this._end = value;
            }
        }

        /// <summary>
        /// Gets or sets the default CRM site to be used in the proposal
        /// </summary>
        public Guid SiteId
        {
            get
            {
                return this._siteId;
            }

            set
            {
                this._siteId = value;
            }
        }

        /// <summary>
        /// Gets or sets the site name for the proposal
        /// </summary>
        public string SiteName
        {
            get
            {
                return this._siteName;
            }

            set
            {
                this._siteName = value;
            }
        }

        /// <summary>
        /// Gets or sets an array of ProposalParty objects that define the rules for scheduling a CRM appointment.
        /// </summary>
        public ProposalParty[] ProposalParties
        {
            get
            {
                return this._proposalParties; 
            }

            set
            {
                this._proposalParties = value; 
            }
        }
    }
}
