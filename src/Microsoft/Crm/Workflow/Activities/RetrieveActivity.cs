/*
 * Declares a workflow step that fetches one entity. Its inputs and its result are dependency
 * properties, so the workflow designer can bind them to other activities. Execute does no work of
 * its own: it asks the execution context for an IRetrieveActivityService and passes this activity
 * to it. The service then reads EntityName, EntityId and Attributes through these same properties,
 * and a value it writes to Entity can be read by later steps bound to it. The status the service
 * returns is the status the runtime sees for this step.
 */
namespace Microsoft.Crm.Workflow.Activities
{
    using System;
    using System.ComponentModel;
    using System.Security.Permissions;
    using System.Workflow.ComponentModel;
    using System.Workflow.ComponentModel.Compiler;
    using System.Workflow.ComponentModel.Design;
    using System.Workflow.ComponentModel.Serialization;

    using Microsoft.Crm.Sdk;
    using Microsoft.Crm.Sdk.Metadata;
    using Microsoft.Crm.Sdk.Query;
    using Microsoft.Crm.Workflow.Services;


    /// <summary>
    /// Retrieves an entity by id.
    /// </summary>
    public sealed class RetrieveActivity : Activity
    {
        #region Constructors

        /// <summary>
        /// Chains to the named constructor with "retrieve" as the activity name. Activity names
        /// must be distinct within one workflow, so a second retrieve step needs the other
        /// constructor or a rename. CrmWorkflow.GetActivity finds children by this name.
        /// </summary>
        public RetrieveActivity() : this("retrieve")
        {
        }

        public RetrieveActivity(string name)
            :
            base(name)
        {
        }

        #endregion Constructors

        #region Depdendency properties

        /// <summary>
        /// Name of entity to retrieve.
        /// </summary>
        public static readonly DependencyProperty EntityNameProperty = DependencyProperty.Register(
            "EntityName",
            typeof(string),
            typeof(RetrieveActivity));

        /// <summary>
        /// Id of entity to retrieve.
        /// </summary>
        public static readonly DependencyProperty EntityIdProperty = DependencyProperty.Register(
            "EntityId",
            typeof(Guid),
            typeof(RetrieveActivity));

        /// <summary>
        /// Name of attributes to retrieve.
        /// </summary>
        public static readonly DependencyProperty AttributesProperty = DependencyProperty.Register(
            "Attributes",
            typeof(string[]),
            typeof(RetrieveActivity));

        /// <summary>
        /// Retrieved entity.
        /// </summary>
        public static readonly DependencyProperty EntityProperty = DependencyProperty.Register(
            "Entity",
            typeof(DynamicEntity),
            typeof(RetrieveActivity));

        #endregion Depdendency properties

        #region Public properties

        /// <summary>
        /// Name of entity to retrieve.
        /// </summary>
        [Category("CRM")]
        [Browsable(true)]
        [ValidationOption(ValidationOption.Required)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("Name of entity to retrieve.")]
        public string EntityName
        {
            get
            {
                // GetValue returns object from the activity's dependency-property store, so the
                // cast fixes the type; a designer binding on the property is resolved through this
                // store rather than a backing field.
                return (string)GetValue(EntityNameProperty);
            }
            set
            {
                SetValue(EntityNameProperty, value);
            }
        }

        /// <summary>
        /// Id of entity to retrieve.
        /// </summary>
        [Category("CRM")]
        [Browsable(true)]
        [ValidationOption(ValidationOption.Required)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("Id of entity to retrieve.")]
        public Guid EntityId
        {
            get
            {
                return (Guid)GetValue(EntityIdProperty);
            }
            set
            {
                SetValue(EntityIdProperty, value);
            }
        }

        /// <summary>
        /// Name of attributes to retrieve.
        /// </summary>
        [Category("CRM")]
        [Browsable(true)]
        [ValidationOption(ValidationOption.Required)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("Name of attributes to retrieve.")]
        public string[] Attributes
        {
            get
            {
                return (string[])GetValue(AttributesProperty);
            }
            set
            {
                SetValue(AttributesProperty, value);
            }
        }

        /// <summary>
        /// Retrieved entity.
        /// </summary>
        [Category("CRM")]
        [Browsable(true)]
        [ValidationOption(ValidationOption.Required)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("Retrieved entity.")]
        public DynamicEntity Entity
        {
            get
            {
                return (DynamicEntity)GetValue(EntityProperty);
            }
            set
            {
                SetValue(EntityProperty, value);
            }
        }

        #endregion Public properties

        #region Activity overrides

        /// <summary>
        /// Runs when the workflow runtime schedules this step. It needs an IRetrieveActivityService
        /// added to the runtime; with none, GetService yields null and the call below throws.
        /// </summary>
        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            IRetrieveActivityService service = executionContext.GetService<IRetrieveActivityService>();
            // The service's status passes straight through: Closed completes the step, while
            // Executing leaves it open until it is closed through the context.
            return service.Execute(executionContext, this);
        }

        #endregion Activity overrides
    }
}
