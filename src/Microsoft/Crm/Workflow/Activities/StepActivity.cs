/*
 * Wraps one workflow step and records its outcome. It exposes a designer-visible step name plus
 * log id, status, error code and error message values that are hidden from the designer and not
 * serialized. An IStepActivityService is called at three points: before the children run, when a
 * fault reaches the step, and when it closes. Each call comes before the matching base sequence
 * behaviour, so the service always sees the step first. StepType derives the step's kind from its
 * child activities.
 */
using System;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel.Design;
using System.Workflow.Activities;
using Microsoft.Crm.Sdk;
using Microsoft.Crm.Workflow.Services;
using System.ComponentModel;

namespace Microsoft.Crm.Workflow.Activities
{
    public sealed class StepActivity : SequenceActivity
    {
        #region Constructors

        public StepActivity()
            : this("step")
        {
        }

        public StepActivity(string name)
            : base(name)
        {
        }

        #endregion

        #region Properties

        public static DependencyProperty StepNameProperty =
        DependencyProperty.Register("StepName", typeof(string), typeof(StepActivity));

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        [Description("Name of step.")]
        [Category("CRM")]
        public string StepName
        {
            get
            {
                return (string)GetValue(StepNameProperty);
            }
            set
            {
                SetValue(StepNameProperty, value);
            }
        }

        /// <summary>
        /// StepType has no backing dependency property. It is computed from the children on every
        /// read and is hidden from the designer and from serialization.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Description("Type of step.")]
        [Category("CRM")]
        public Type StepType
        {
            get
            {
                // One child gives that child's type, and two children give the second child's
                // type. Zero children, or three or more, give null.
                if (Activities.Count == 1)
                {
                    return Activities[0].GetType();
                }
                else if (Activities.Count == 2)
                {
                    return Activities[1].GetType();
                }

                return null;
            }
        }

        /// <summary>
        /// LogId, Status, ErrorCode and ErrorMessage are hidden from the designer and not
        /// serialized into the definition, so they only hold values assigned while the instance
        /// runs.
        /// </summary>
        public static DependencyProperty LogIdProperty =
        DependencyProperty.Register("LogId", typeof(Guid), typeof(StepActivity));

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [Description("Returns ID of workflow log record created by the step.")]
        [Category("CRM")]
        public Guid LogId
        {
            get
            {
                return (Guid)GetValue(LogIdProperty);
            }
            set
            {
                SetValue(LogIdProperty, value);
            }
        }

        /// <summary>
        /// This Status has no default metadata, so it reads as 0 until set, unlike
        /// SetStateActivity.Status, which defaults to -1.
        /// </summary>
        public static DependencyProperty StatusProperty =
        DependencyProperty.Register("Status", typeof(int), typeof(StepActivity));

        [Browsable(false)]
        [Category("CRM")]
        [Description("Returns status of the step and a corresponding workflow log record.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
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

        public static DependencyProperty ErrorCodeProperty =
        DependencyProperty.Register("ErrorCode", typeof(int), typeof(StepActivity));

        [Category("CRM")]
        [Description("Returns error code associated with the step.")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int ErrorCode
        {
            get
            {
                return (int)GetValue(ErrorCodeProperty);
            }
            set
            {
                SetValue(ErrorCodeProperty, value);
            }
        }

        public static DependencyProperty ErrorMessageProperty =
        DependencyProperty.Register("ErrorMessage", typeof(string), typeof(StepActivity));

        [Description("Returns error message associated with the step.")]
        [Category("CRM")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string ErrorMessage
        {
            get
            {
                return (string)GetValue(ErrorMessageProperty);
            }
            set
            {
                SetValue(ErrorMessageProperty, value);
            }
        }

        #endregion

        #region Execution Methods

        /// <summary>
        /// The service is called first. The base sequence then starts the first child, or closes at
        /// once when there are none, and its status is the one the runtime receives.
        /// </summary>
        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            IStepActivityService service = executionContext.GetService<IStepActivityService>();

            service.Execute(executionContext, this);

            //Initialise regular sub-activities.
            return base.Execute(executionContext);
        }

        /// <summary>
        /// The service is told of the exception before the sequence's own fault handling decides
        /// the resulting status.
        /// </summary>
        protected override ActivityExecutionStatus HandleFault(ActivityExecutionContext executionContext, Exception exception)
        {
            IStepActivityService service = executionContext.GetService<IStepActivityService>();

            service.HandleFault(executionContext, exception, this);

            return base.HandleFault(executionContext, exception);
        }

        /// <summary>
        /// OnClosed receives a plain IServiceProvider rather than an execution context, so the
        /// service is looked up by Type and cast.
        /// </summary>
        protected override void OnClosed(IServiceProvider provider)
        {
            IStepActivityService service = (IStepActivityService)provider.GetService(typeof(IStepActivityService));

            service.OnClosed(provider, this);

            base.OnClosed(provider);
        }

        #endregion
 
    }
    
}
