/*
 * Holds the target entity type, instance id, state name and optional status code for a state
 * change, as bindable dependency properties. Execute does no work itself: it hands the activity to
 * an ISetStateActivityService taken from the execution context. It returns that service's status
 * unchanged, and the activity is persisted when it closes.
 */
namespace Microsoft.Crm.Workflow.Activities
{
    using System;
    using System.ComponentModel;
    using System.Workflow.ComponentModel;
    using System.Workflow.ComponentModel.Design;
    using System.Workflow.ComponentModel.Compiler;
    using Microsoft.Crm.Workflow.Services;
    using Microsoft.Crm.Sdk;

    //Class Header information
    [Description("Changes state and status of existing entity instance.")]
    [PersistOnClose]
    public sealed class SetStateActivity : Activity
    {
        #region Public Constructors

        public SetStateActivity()
            : this("setState")
        {
        }

        public SetStateActivity(string name)
        : base(name)
        {
        }

        #endregion

        #region Cotrol Properties

        /// <summary>
        /// The static registration must use the same name as the wrapper property below, because
        /// the wrapper reads and writes through this field.
        /// </summary>
        public static readonly DependencyProperty EntityNameProperty =
        DependencyProperty.Register("EntityName", typeof(string), typeof(SetStateActivity));

        /// <summary>
        /// ValidationOption.Required makes workflow validation report an error when EntityName is
        /// neither set nor bound.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Category("CRM")]
        [Browsable(true)]
        [Description("Type of the entity which state needs to be changed.")]
        [ValidationOption(ValidationOption.Required)]
        public string EntityName
        {
            get
            {
                return (string)GetValue(EntityNameProperty);
            }
            set
            {
                SetValue(EntityNameProperty, value);
            }
        }

        /// <summary>
        /// EntityId is a Guid value type, so an unset property reads as Guid.Empty rather than
        /// null.
        /// </summary>
        public static readonly DependencyProperty EntityIdProperty =
        DependencyProperty.Register("EntityId", typeof(Guid), typeof(SetStateActivity));

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        [ValidationOption(ValidationOption.Required)]
        [Description("Unique identifier of entity instance.")]
        [Category("CRM")]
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
        /// The state is given by name as a string, while Status below is an integer code.
        /// </summary>
        public static readonly DependencyProperty StateProperty =
        DependencyProperty.Register("State", typeof(string), typeof(SetStateActivity));

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [ValidationOption(ValidationOption.Required)]
        [Category("CRM")]
        [Description("Invariant name of state to set.")]
        public string State
        {
            get
            {
                return (string)GetValue(StateProperty);
            }
            set
            {
                SetValue(StateProperty, value);
            }
        }

        /// <summary>
        /// The metadata default of -1 means a Status that is never set reads as -1 rather than 0.
        /// Status is the only one of the four properties marked Optional, so it may be left unset.
        /// </summary>
        public static readonly DependencyProperty StatusProperty =
        DependencyProperty.Register("Status", typeof(int), typeof(SetStateActivity), new PropertyMetadata(-1));

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("Status that is valid for a specified State.")]
        [ValidationOption(ValidationOption.Optional)]
        [Browsable(true)]
        [Category("CRM")]
        public int Status
        {
            get
            {
                return (int)GetValue(StatusProperty);
            }
            set
            {
                SetValue(StatusProperty, value);
            }
        }

        #endregion

        #region Execution Methods

        /// <summary>
        /// The service's return value goes straight to the runtime. Whether the activity closes at
        /// once or keeps executing is therefore decided by the service, not here.
        /// </summary>
        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            //Retriving Service instance from RuntimeServiceExecutionContext 
            ISetStateActivityService service = executionContext.GetService<ISetStateActivityService>();

            // Pass the control to service object to perform actual work
            return service.Execute(executionContext, this);
        }

        #endregion
    }
}
