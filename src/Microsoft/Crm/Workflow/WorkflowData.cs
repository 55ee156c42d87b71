/*
 * Carries everything a workflow run is given: the activation and plugin type ids, the primary
 * entity's name, id and images, the message name, the parameter and shared-variable bags, and the
 * list of entity dependencies. Every property reads and writes one private field with no checks,
 * so the object is only as complete as its creator makes it. UserId and OrganizationId still store
 * their values, but the compiler warns wherever they are used.
 */
namespace Microsoft.Crm.Workflow
{
    using System;
    using System.Collections.ObjectModel;

    using Microsoft.Crm.Sdk;

    /// <summary>
    /// Encapsulates all of the workflow data required to run a CRM workflow.
    /// </summary>
    public sealed class WorkflowData
    {
        private Guid _activationId;
        private Guid _pluginTypeId;
        private String _primaryEntityName;
        private Guid _primaryEntityId;
        private DynamicEntity _primaryEntityPreImage;
        private DynamicEntity _primaryEntityPostImage;
        /// <summary>
        /// There are three separate image slots, for the pre-image, the post-image and one general
        /// image. None is derived from another, so setting one leaves the others unchanged.
        /// </summary>
        private DynamicEntity _primaryEntityImage;
        private String _messageName;
        private PropertyBag _inputParameters;
        private PropertyBag _outputParameters;
        private PropertyBag _sharedVariables;
        private Guid _userId;      // deprecated
        private Guid _organizationId;      // deprecated

        /// <summary>
        /// Stays null after the default constructor until a collection is assigned, so code that
        /// enumerates it must handle null.
        /// </summary>
        private Collection<EntityDependencyBase> _entityDependencies;

        ///<summary>
        /// Default constructor.
        ///</summary>
        public WorkflowData()
        {
        }

        public Guid ActivationId
        {
            get { return _activationId; }
            set { _activationId = value; }
        }

        public Guid PluginTypeId
        {
            get { return _pluginTypeId; }
            set { _pluginTypeId = value; }
        }

        public String PrimaryEntityName
        {
            get { return _primaryEntityName; }
            set { _primaryEntityName = value; }
        }

        public Guid PrimaryEntityId
        {
            get { return _primaryEntityId; }
            set { _primaryEntityId = value; }
        }
        public DynamicEntity PrimaryEntityPreImage
        {
            get { return _primaryEntityPreImage; }
            set { _primaryEntityPreImage = value; }
        }

        public DynamicEntity PrimaryEntityPostImage
        {
            get { return _primaryEntityPostImage; }
            set { _primaryEntityPostImage = value; }
        }

        public DynamicEntity PrimaryEntityImage
        {
            get { return _primaryEntityImage; }
            set { _primaryEntityImage = value; }
        }

        public String MessageName
        {
            get { return _messageName; }
            set { _messageName = value; }
        }


        /// <summary>
        /// The setter only stores what it is given, and checks or merges nothing with any earlier
        /// bag.
        /// </summary>
        public PropertyBag InputParameters
        {
            get { return _inputParameters; }
            set
            {
                _inputParameters = value;
            }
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

        [Obsolete("Use IWorkflowContext.UserId instead.")]
        public Guid UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }

        [Obsolete("Use IWorkflowContext.OrganizationIdId instead.")]
        public Guid OrganizationId
        {
            get { return _organizationId; }
            set { _organizationId = value; }
        }

        /// <summary>
        /// Setting this replaces the whole collection. The getter returns the stored collection
        /// itself, so items added through it change this object's list.
        /// </summary>
        public Collection<EntityDependencyBase> EntityDependencies
        {
            get { return _entityDependencies; }
            set { _entityDependencies = value; }
        }
    }
}
