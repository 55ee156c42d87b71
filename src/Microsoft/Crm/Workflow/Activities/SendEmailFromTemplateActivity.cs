/*
 * Declares a workflow step that sends an e-mail built from a template. RegardingType and
 * RegardingId name a record, TemplateId names a template, and Entity is an e-mail entity property,
 * all stored as bindable dependency properties. Execute fetches an
 * ISendEmailFromTemplateActivityService from the execution context and passes this activity to it,
 * so that service reads and writes these four properties and decides the returned status.
 * PersistOnClose makes the runtime save the workflow instance when the step closes, so a later
 * reload resumes after the send. Unlike the other two activities here, the class is not sealed, so
 * a subclass inherits this Execute unless it overrides it.
 */
namespace Microsoft.Crm.Workflow.Activities
{
    using System;
	using System.ComponentModel;
    using System.Security.Permissions;
    using System.Workflow.ComponentModel;
    using System.Workflow.ComponentModel.Compiler;
    using System.Workflow.ComponentModel.Serialization;

    using Microsoft.Crm.Sdk;
    using Microsoft.Crm.Workflow.Services;
    using System.Workflow.ComponentModel.Design;
    
    /// <summary>
    /// Workflow activity representing SendEmailFromTemplate service
    /// </summary>
    [PersistOnClose]
    public class SendEmailFromTemplateActivity : Activity
    {
        #region Constructors
        
        /// <summary>
        /// Chains to the named constructor with "sendEmailFromTemplate" as the activity name; a
        /// workflow holding two such steps must give one of them another name.
        /// </summary>
        public SendEmailFromTemplateActivity() : this("sendEmailFromTemplate")
        {
        }

        public SendEmailFromTemplateActivity(string name)
            :
            base(name)
        {
        }

        #endregion Constructors
        
        #region Dependency properties

        /// <summary>
        /// Regarding entity type.
        /// </summary>
        public static DependencyProperty RegardingTypeProperty = DependencyProperty.Register(
            "RegardingType", 
            typeof(string), 
            typeof(SendEmailFromTemplateActivity));

        /// <summary>
        /// Regarding entity id.
        /// </summary>
        public static DependencyProperty RegardingIdProperty = DependencyProperty.Register(
            "RegardingId", 
            typeof(Guid), 
            typeof(SendEmailFromTemplateActivity));

        /// <summary>
        /// Email template Id.
        /// </summary>
        public static DependencyProperty TemplateIdProperty = DependencyProperty.Register(
            "TemplateId", 
            typeof(Guid), 
            typeof(SendEmailFromTemplateActivity));

        /// <summary>
        /// Email Entity.
        /// </summary>
        public static readonly DependencyProperty EntityProperty = DependencyProperty.Register(
            "Entity",
            typeof(DynamicEntity),
            typeof(SendEmailFromTemplateActivity));

        #endregion Dependency properties

        #region Public properties

        /// <summary>
        /// Name of entity to instantiate email from.
        /// </summary>
        [Category("CRM")]
        [Browsable(true)]
        [ValidationOption(ValidationOption.Required)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("Name of entity to instantiate email from.")]
        public string RegardingType
        {
            get
            {
                // The cast fixes the type of the object kept in the dependency-property store;
                // bindings set in the designer resolve through GetValue.
                return (string)GetValue(RegardingTypeProperty);
            }
            set
            {
                SetValue(RegardingTypeProperty, value);
            }
        }

        /// <summary>
        /// Id of entity to instantiate email from.
        /// </summary>
        [Category("CRM")]
        [Browsable(true)]
        [ValidationOption(ValidationOption.Required)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("Id of entity to instantiate email from.")]
        public Guid RegardingId
        {
            get
            {
                return (Guid)GetValue(RegardingIdProperty);
            }
            set
            {
                SetValue(RegardingIdProperty, value);
            }
        }

        /// <summary>
        /// Id of email template.
        /// </summary>
        [Category("CRM")]
        [Browsable(true)]
        [ValidationOption(ValidationOption.Required)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("Id of email template.")]
        public Guid TemplateId
        {
            get
            {
                return (Guid)GetValue(TemplateIdProperty);
            }
            set
            {
                SetValue(TemplateIdProperty, value);
            }
        }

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

        #endregion Public properties

        #region Activity overrides

        /// <summary>
        /// Requires an ISendEmailFromTemplateActivityService registered with the workflow runtime;
        /// with none, GetService returns null and the call below throws.
        /// </summary>
        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            ISendEmailFromTemplateActivityService service = 
                executionContext.GetService<ISendEmailFromTemplateActivityService>();

            // Closed ends the step and brings the PersistOnClose save; Executing keeps it open
            // until it is closed through the context.
            return service.Execute(executionContext, this);
        }

        #endregion Activity overrides
    }
}
