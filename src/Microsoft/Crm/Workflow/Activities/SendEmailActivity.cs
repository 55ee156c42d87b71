/*
 * Declares a workflow step that sends an e-mail. The message and its identifiers are dependency
 * properties the designer can bind. Execute hands this activity to the
 * ISendEmailWithoutTemplateService found in the execution context and returns the status that
 * service reports. Because of PersistOnClose, the runtime saves the workflow instance once this
 * step closes, so a workflow reloaded afterwards resumes past the send rather than before it.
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
    using Microsoft.Crm.Workflow.Services;
    

    /// <summary>
    /// Sends an e-mail.
    /// </summary>
    [PersistOnClose]
    public sealed class SendEmailActivity : Activity
    {
        #region Constructors
        
        /// <summary>
        /// Chains to the named constructor with "sendemail" as the activity name, which must not
        /// clash with another activity's name in the same workflow.
        /// </summary>
        public SendEmailActivity() : this("sendemail")
        {
        }

        public SendEmailActivity(string name)
            :
            base(name)
        {
        }

        #endregion Constructors

        #region Dependency properties

        /// <summary>
        /// Email Entity.
        /// </summary>
        public static readonly DependencyProperty EntityProperty = DependencyProperty.Register(
            "Entity",
            typeof(DynamicEntity),
            typeof(SendEmailActivity));

        /// <summary>
        /// step id.
        /// </summary>
        public static readonly DependencyProperty StepIdProperty = DependencyProperty.Register(
            "StepId",
            typeof(string),
            typeof(SendEmailActivity));

        /// <summary>
        /// Email Entity Id.
        /// </summary>
        public static readonly DependencyProperty EntityIdProperty = DependencyProperty.Register(
            "EntityId",
            typeof(Guid),
            typeof(SendEmailActivity));

        #endregion Dependency properties

        #region Public properties

        /// <summary>
        /// Email Entity.
        /// </summary>
        [Category("CRM")]
        [Browsable(true)]
        [ValidationOption(ValidationOption.Required)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("Email Entity.")]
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

        /// <summary>
        /// step id.
        /// </summary>
        [Category("CRM")]
        [Browsable(true)]
        [ValidationOption(ValidationOption.Required)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("step id.")]
        public string StepId
        {
            get
            {
                // StepId is a plain string; nothing in this class checks or parses it before the
                // service receives the activity.
                return (string)GetValue(StepIdProperty);
            }
            set
            {
                SetValue(StepIdProperty, value);
            }
        }

        /// <summary>
        /// Email Entity Id.
        /// </summary>
        [Category("CRM")]
        [Browsable(true)]
        [ValidationOption(ValidationOption.Required)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("Email Entity Id.")]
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

        #endregion Public properties

        #region Activity overrides

        /// <summary>
        /// Needs an ISendEmailWithoutTemplateService registered with the runtime; the service, not
        /// this method, decides how Entity, StepId and EntityId are used.
        /// </summary>
        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            ISendEmailWithoutTemplateService service = 
                executionContext.GetService<ISendEmailWithoutTemplateService>();
            
            // Closed finishes the step and triggers the PersistOnClose save; Executing keeps the
            // step open instead.
            return service.Execute(executionContext, this);
        }

        #endregion Activity overrides
    }
}
