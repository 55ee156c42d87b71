/*
 * Holds the data needed to run one plugin step asynchronously: the plugin type and step ids, the
 * configuration, the message and entity names, the parameter and shared-variable bags, the entity
 * images, and the user, business unit and organization ids. Each property reads and writes one
 * private field directly, with no validation, events or computed values, so a later reader gets
 * exactly what a caller stored. The type fills in nothing itself, so whoever builds an instance
 * must set every value its consumer needs.
 */
namespace Microsoft.Crm.Sdk
{
    using System;


    /// <summary>
    /// Encapsulates the async plugin execution and state data.
    /// </summary>
    public sealed class AsyncOperationData
    {
        private Guid _pluginTypeId;
        private String _configuration;
        private Int32 _stage;
        private Int32 _mode;
        private String _messageName;
        private String _primaryEntityName;
        private String _secondaryEntityName;
        private PropertyBag _inputParameters;
        private PropertyBag _outputParameters;
        private PropertyBag _sharedVariables;
        private Guid _initiatingUserId;
        private Guid _userId;    // deprecated
        private Guid _businessUnitId;
        private Guid _organizationId;
        private Guid _secureConfigurationId;
        private Int32 _invocationSource;
        private CallerOrigin _callerOrigin;
        private PropertyBag _preEntityImages;
        private PropertyBag _postEntityImages;
        private Guid _stepId;

        /// <summary>
        /// Leaves every field at its default, so the Guid properties read Guid.Empty, Stage, Mode
        /// and InvocationSource read 0, and the string properties read null until they are set.
        /// </summary>
        public AsyncOperationData()
        {
        }

        public Guid PluginTypeId
        {
            get { return _pluginTypeId; }
            set { _pluginTypeId = value; }
        }

        public Guid StepId
        {
            get { return _stepId; }
            set { _stepId = value; }
        }

        public String Configuration
        {
            get { return _configuration; }
            set { _configuration = value; }
        }

        /// <summary>
        /// Stage and Mode are plain integers, so any value, negative ones included, is stored
        /// without a range check.
        /// </summary>
        public Int32 Stage
        {
            get { return _stage; }
            set { _stage = value; }
        }

        public Int32 Mode
        {
            get { return _mode; }
            set { _mode = value; }
        }

        public String MessageName
        {
            get { return _messageName; }
            set { _messageName = value; }
        }

        public String PrimaryEntityName
        {
            get { return _primaryEntityName; }
            set { _primaryEntityName = value; }
        }

        public String SecondaryEntityName
        {
            get { return _secondaryEntityName; }
            set { _secondaryEntityName = value; }
        }

        public PropertyBag InputParameters
        {
            get { return _inputParameters; }
            set { _inputParameters = value; }
        }

        public PropertyBag OutputParameters
        {
            get { return _outputParameters; }
            set { _outputParameters = value; }
        }

        public PropertyBag SharedVariables
        {
            get { return _sharedVariables; }
            set { _sharedVariables = value; }
        }

        public Guid InitiatingUserId
        {
            get { return _initiatingUserId; }
            set { _initiatingUserId = value; }
        }

        /// <summary>
        /// The value is still stored in its own field and returned, and the Obsolete attribute only
        /// makes the compiler warn wherever this property is used.
        /// </summary>
        [Obsolete("Use AsyncExecutionContext.UserId or IIsolatablePluginExecutionContext.UserId instead")]
        public Guid UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }

        public Guid BusinessUnitId
        {
            get { return _businessUnitId; }
            set { _businessUnitId = value; }
        }

        [Obsolete("Use AsyncExecutionContext.OrganizationId or IIsolatablePluginExecutionContext.OrganizationId instead")]
        public Guid OrganizationId
        {
            get { return _organizationId; }
            set { _organizationId = value; }
        }

        /// <summary>
        /// Only an id is kept here, unlike Configuration, which holds its string directly.
        /// </summary>
        public Guid SecureConfigurationId
        {
            get { return _secureConfigurationId; }
            set { _secureConfigurationId = value; }
        }

        public Int32 InvocationSource
        {
            get { return _invocationSource; }
            set { _invocationSource = value; }
        }

        public CallerOrigin CallerOrigin
        {
            get { return _callerOrigin; }
            set { _callerOrigin = value; }
        }

        /// <summary>
        /// Pre-images and post-images sit in separate bags, so a consumer that needs both states of
        /// an entity must read both properties.
        /// </summary>
        public PropertyBag PreEntityImages
        {
            get { return _preEntityImages; }
            set { _preEntityImages = value; }
        }

        public PropertyBag PostEntityImages
        {
            get { return _postEntityImages; }
            set { _postEntityImages = value; }
        }
    }
}
