/*
 * Runs a sequence of child activities as one wait-loop pass, and before each run it lets the
 * enclosing CrmWorkflow rework the loop. It records the start time and raises a one-shot continue
 * flag that CanContinue consumes. A non-persisted flag marks whether the pass was triggered
 * manually.
 */
namespace Microsoft.Crm.Workflow.Activities
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Workflow.Activities;
    using System.Workflow.ComponentModel;
    using System.Workflow.ComponentModel.Compiler;
    using System.Workflow.Runtime;

    public class WaitLoopActivity : SequenceActivity
    {
        public static readonly DependencyProperty ContinueProperty = DependencyProperty.Register("Continue", typeof(Boolean), typeof(WaitLoopActivity));
        public static readonly DependencyProperty StartTimeProperty = DependencyProperty.Register("StartTime", typeof(DateTime), typeof(WaitLoopActivity));
        /// <summary>
        /// Marked NonSerialized, so it is left out when the activity is serialized, and a restored
        /// instance reads false.
        /// </summary>
        [NonSerialized]
        private Boolean _triggeredManually;

        public WaitLoopActivity()
            : this("waitLoop")
        {
        }

        public WaitLoopActivity(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Walks up the Parent chain to the root activity. If that root is a CrmWorkflow, it asks
        /// the root to transform this loop before the children run. The continue flag and StartTime
        /// are set before base.Execute, so the children and any check during this pass see the
        /// fresh values.
        /// </summary>
        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            Activity parent = executionContext.Activity;
            while (parent.Parent != null)
                parent = parent.Parent;
            CrmWorkflow workflow = parent as CrmWorkflow;
            if (workflow != null)
                workflow.TransformWaitLoop((WaitLoopActivity)executionContext.Activity);
            SetValue(ContinueProperty, true);
            StartTime = DateTime.UtcNow;
            return base.Execute(executionContext);
        }

        /// <summary>
        /// Reads the flag and then clears it, so after Execute only the first call returns true,
        /// and later calls return false until the flag is raised again.
        /// </summary>
        internal Boolean CanContinue()
        {
            Boolean can = (Boolean)GetValue(ContinueProperty);
            SetValue(ContinueProperty, false);
            return can;
        }

        internal Boolean TriggeredManually
        {
            get { return _triggeredManually; }
            set { _triggeredManually = value; }
        }

        [Category("CRM")]
        [Description("Date-time when activity started executing.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        public DateTime StartTime
        {
            get { return (DateTime)GetValue(StartTimeProperty); }
            set { SetValue(StartTimeProperty, value); }
        }
    }
}
