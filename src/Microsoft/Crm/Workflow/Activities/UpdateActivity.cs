/*
 * Holds one DynamicEntity and a step identifier, both required at design time. Execute passes the
 * activity to an IUpdateActivityService taken from the execution context and returns whatever
 * status that service gives back. The activity is persisted when it closes.
 */
namespace Microsoft.Crm.Workflow.Activities
{
    using System.Workflow.ComponentModel;
    using System.Workflow.ComponentModel.Design;
    using Microsoft.Crm.Sdk;
    using System.Workflow.ComponentModel.Compiler;
    using System.ComponentModel;
    using Microsoft.Crm.Workflow.Services;
    
    /// <summary>
    /// The UpdateActivity is used to update a single entity.
    /// </summary>
    [PersistOnClose]
    public sealed class UpdateActivity : Activity
    {
        #region Constructors

        public UpdateActivity()
        : this("update")
        {
        }

        public UpdateActivity(string name)
        : base(name)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// The property value is the whole entity object itself, unlike SetStateActivity, which
        /// identifies its target by entity name and id.
        /// </summary>
        public static readonly DependencyProperty EntityProperty = DependencyProperty.Register("Entity",
        typeof(DynamicEntity), typeof(UpdateActivity));

        [Description("Entity to be updated.")]
        [Category("CRM")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [ValidationOption(ValidationOption.Required)]
        public DynamicEntity Entity
        {
            get
            {
                return (DynamicEntity)base.GetValue(EntityProperty);
            }
            set
            {
                base.SetValue(EntityProperty, value);
            }
        }

        /// <summary>
        /// StepId is a required string, so validation reports an error when it is neither set nor
        /// bound.
        /// </summary>
        public static readonly DependencyProperty StepIdProperty = DependencyProperty.Register("StepId",
        typeof(string), typeof(UpdateActivity));

        [Category("CRM")]
        [Description("Step id.")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [ValidationOption(ValidationOption.Required)]
        public string StepId
        {
            get
            {
                return (string)GetValue(StepIdProperty);
            }
            set
            {
                SetValue(StepIdProperty, value);
            }
        }

        #endregion

        #region Execution Methods

        /// <summary>
        /// Returning the service's status unchanged lets the service either close the activity at
        /// once or keep it executing.
        /// </summary>
        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            // Retreive service object
            IUpdateActivityService service = executionContext.GetService<IUpdateActivityService>();

            // Pass control to the service
            return service.Execute(executionContext, this);
        }

        #endregion
    }
}
