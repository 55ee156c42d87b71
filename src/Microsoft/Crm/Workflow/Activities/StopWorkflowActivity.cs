/*
 * Ends the workflow instance by throwing a StopWorkflowException carrying the configured
 * completion status and message. Execute never returns a status, so the outcome is left to the
 * fault handling that receives the exception. Status is required at design time; Message is
 * optional.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel.Serialization;

namespace Microsoft.Crm.Workflow.Activities
{
    [Description("Completes execution of workflow instance.")]
    public sealed class StopWorkflowActivity : Activity
    {
        #region Constructors

        public StopWorkflowActivity()
            : this("stopWorkflow")
        {
        }

        public StopWorkflowActivity(string name)
            : base(name)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// With no default metadata, an unset Status reads as the enum type's default value.
        /// </summary>
        public static readonly DependencyProperty StatusProperty =
        DependencyProperty.Register("Status", typeof(WorkflowCompletionStatus), typeof(StopWorkflowActivity));

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        [ValidationOption(ValidationOption.Required)]
        [Description("Status of workflow job after workflow has been stopped.")]
        [Category("CRM")]
        public WorkflowCompletionStatus Status
        {
            get
            {
                return (WorkflowCompletionStatus)GetValue(StatusProperty);
            }
            set
            {
                SetValue(StatusProperty, value);
            }
        }

        /// <summary>
        /// Message may be left null, and Execute substitutes an empty string when it is.
        /// </summary>
        public static readonly DependencyProperty MessageProperty =
        DependencyProperty.Register("Message", typeof(string), typeof(StopWorkflowActivity));

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        [ValidationOption(ValidationOption.Optional)]
        [Description("Message to be stored in workflow job after workflow has been stopped.")]
        [Category("CRM")]
        public string Message
        {
            get
            {
                return (string)GetValue(MessageProperty);
            }
            set
            {
                SetValue(MessageProperty, value);
            }
        }

        #endregion

        #region Execution Methods

        /// <summary>
        /// The two-argument exception constructor used here sets the error code (HResult) to 0. For
        /// example, Status = Canceled with Message null throws an exception with status Canceled,
        /// message "" and ErrorCode 0.
        /// </summary>
        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            throw new StopWorkflowException(Status, Message != null ? Message : String.Empty);
        }

        #endregion
    }
}
