using System;
using System.Collections.Generic;
using System.Workflow.Activities;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel.Design;
using System.Workflow.ComponentModel.Serialization;
using System.Workflow.Runtime;
using System.ComponentModel;

namespace Microsoft.Crm.Workflow.Activities
{
    /// <summary>
    /// Waits for a change to the record named by EntityName and EntityId. It listens on its own
    /// workflow queue, which is registered with IWaitNotificationService.
    /// </summary>
    public sealed class WaitForEntityEventActivity : Activity, IEventActivity, IActivityEventListener<QueueEventArgs>
    {
        #region Constructors

        public WaitForEntityEventActivity():this("waitForEntityEvent")
        {
        }

        public WaitForEntityEventActivity(string name):base(name)
        {
        }

        #endregion

        #region Properties

        public static readonly DependencyProperty EntityNameProperty =
        DependencyProperty.Register("EntityName", typeof(string), typeof(WaitForEntityEventActivity));

        [Category("CRM")]
        [Description("Name of entity to wait for.")]
        [ValidationOption(ValidationOption.Required)]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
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
        /// Unlike EntityNameProperty, this field is not readonly.
        /// </summary>
        public static DependencyProperty EntityIdProperty =
        DependencyProperty.Register("EntityId", typeof(Guid), typeof(WaitForEntityEventActivity));

        [Description("Id of entity to wait for.")]
        [ValidationOption(ValidationOption.Required)]
        [Category("CRM")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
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
        /// Queue ID is set to a unique value per instance of this activity type. Queue ID is registered
        /// with the service responsible for generating a new event.
        /// </summary>
        private static readonly DependencyProperty QueueNameProperty =
        DependencyProperty.Register("QueueName", typeof(IComparable), typeof(WaitForEntityEventActivity));

        /// <summary>
        /// IsSubscribing and SubscriptionId are stored as dependency properties, so they are kept
        /// along with the rest of the activity state.
        /// </summary>
        private static readonly DependencyProperty IsSubscribingProperty =
        DependencyProperty.Register("IsSubscribing", typeof(bool), typeof(WaitForEntityEventActivity));

        private static readonly DependencyProperty SubscriptionIdProperty =
        DependencyProperty.Register("SubscriptionId", typeof(Guid), typeof(WaitForEntityEventActivity));

        #endregion

        #region Activity Overrides

        /// <summary>
        /// Each activity instance gets a new Guid as its queue name. Subscribe casts that name back
        /// to Guid when it registers with the notification service.
        /// </summary>
        protected override void Initialize(IServiceProvider provider)
        {
            base.Initialize(provider);
            SetValue(QueueNameProperty, Guid.NewGuid());
        }

        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            // If an item was already queued, for example one enqueued during Subscribe, the
            // activity closes without waiting.
            if (this.ProcessQueueItem(executionContext))
                return ActivityExecutionStatus.Closed;

            // The queue is empty. It means that we need to wait until an event is available before
            // we get to run again. Therefore, we subscribe to the 'QueueItemAvailable' event of the
            // queue and return an 'Executing' status to the runtime.
            // We also set the IsSubscribing flag to inform the Cancel method that it doesn't have to
            // unsunscribe to the queue--if it happens to be cancelled before we return.
            ((IEventActivity)this).Subscribe(executionContext, this);
            // The flag is cleared only after Subscribe returns, so the check in Cancel can tell a
            // finished subscription from one still in progress.
            this.IsSubscribing = false;

            return ActivityExecutionStatus.Executing;
        }

        /// <summary>
        /// Cancel always reports Closed, whether or not it unsubscribed.
        /// </summary>
        protected override ActivityExecutionStatus Cancel(ActivityExecutionContext executionContext)
        {
            // If execution is canceled while subscribing to the queue, we don't have to
            // unsubscribe.
            if (!this.IsSubscribing)
                ((IEventActivity)this).Unsubscribe(executionContext, this);

            return ActivityExecutionStatus.Closed;
        }

        #endregion

        #region IEventActivity

        IComparable IEventActivity.QueueName
        {
            get { return (IComparable)GetValue(QueueNameProperty); }
        }

        void IEventActivity.Subscribe(ActivityExecutionContext parentContext, IActivityEventListener<QueueEventArgs> parentEventHandler)
        {
            // Do not handle cancellation requests while inside Subscribe()
            this.IsSubscribing = true;

            // Create a new queue and subscribe to when a new event is added to the queue
            IComparable queueName = ((IEventActivity)this).QueueName;
            WorkflowQueuingService qService = parentContext.GetService<WorkflowQueuingService>();
            // The queue is created as non-transactional. Its availability event goes to the parent
            // handler, filtered by this activity's QualifiedName.
            qService.CreateWorkflowQueue(queueName, false).RegisterForQueueItemAvailable(parentEventHandler, this.QualifiedName);

            // Register the queue as a listener for the event service
            IWaitNotificationService notificationService = parentContext.GetService<IWaitNotificationService>();
            // The returned id is kept so that Unsubscribe can unregister later. Guid.Empty means
            // there is no registration.
            this.SubscriptionId = notificationService.RegisterListener((Guid)queueName, this.EntityName, this.EntityId);

            // Check if parent WaitLoopActivity should be triggered manually
            
            // Since WaitForEntityEventActivity doesn't have direct access to parent WaitLoopActivity, we do the following:
            // 1. Get the binding for EntityId property. This binding should be like "Branch1_01e937a2_1234_4a11_8c2e_5f3952403ebc"
            var binding = GetBinding(EntityIdProperty);

            // 2. If binding exists, check binding path for GUID-like string (fragment bounded by '_' character from both sides)
            if (binding != null && !string.IsNullOrEmpty(binding.Path))
            {
                string parentId = null;

                // IndexOf plus one gives 0 when there is no '_', and the last '_' lies before it
                // when there is only one, so the check that follows fails and parentId stays null.
                // For example, "a_xyz_b" gives "xyz".
                int startIndex = binding.Path.IndexOf('_') + 1;
                int lastIndex = binding.Path.LastIndexOf('_');

                if (startIndex > 0 && lastIndex >= startIndex)
                {
                    parentId = binding.Path.Substring(startIndex, lastIndex - startIndex);
                }

                if (!string.IsNullOrEmpty(parentId))
                {
                    Activity currentActivity = parentContext.Activity;
                    IfElseActivity ifElse = null;
                    IfElseBranchActivity currentIfElseBranch = null;
                    WaitLoopActivity parentWaitLoop = null;

                    // Walks the fixed chain ListenActivity, IfElseBranch, IfElse, Sequence, While,
                    // WaitLoop. A break at any level leaves parentWaitLoop null, and the manual
                    // trigger is skipped.
                    if (currentActivity is ListenActivity)
                    {
                        currentIfElseBranch = currentActivity.Parent as IfElseBranchActivity;

                        if (currentIfElseBranch != null)
                        {
                            ifElse = currentIfElseBranch.Parent as IfElseActivity;

                            if (ifElse != null)
                            {
                                SequenceActivity seq = ifElse.Parent as SequenceActivity;

                                if (seq != null)
                                {
                                    WhileActivity loop = seq.Parent as WhileActivity;

                                    if (loop != null)
                                    {
                                        parentWaitLoop = loop.Parent as WaitLoopActivity;

                                        if (parentWaitLoop != null)
                                        {
                                            currentActivity = parentWaitLoop.Parent;

                                            // Climbs from the wait loop until it finds a
                                            // CrmWorkflow. If there is none, currentActivity ends
                                            // as null and the cast below yields null.
                                            while (currentActivity != null)
                                            {
                                                if (currentActivity is CrmWorkflow)
                                                {
                                                    break;
                                                }

                                                currentActivity = currentActivity.Parent;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Check that we were able to find parent WaitLoopActivity and that Condition property has been matched
                    CrmWorkflow parentWorkflow = currentActivity as CrmWorkflow;

                    // TriggeredManually stops a single wait loop from being triggered twice.
                    if (parentWaitLoop != null && !parentWaitLoop.TriggeredManually &&
                        parentWorkflow != null && ifElse != null && currentIfElseBranch != null)
                    {
                        // 3. If true, retrieve CRM entity to retrieve matched condition value
                        parentWorkflow.PopulateEntity(parentId);

                        foreach (Activity activity in ifElse.Activities)
                        {
                            IfElseBranchActivity ifElseBranch = activity as IfElseBranchActivity;

                            // The branch that contains this listener is skipped. Only the other
                            // branches' conditions can trigger the loop.
                            if (ifElseBranch != currentIfElseBranch && ifElseBranch.Condition != null)
                            {
                                if (ifElseBranch.Condition.Evaluate(ifElseBranch, parentContext))
                                {
                                    // We got the match, triggering WaitLoopActivity manually by enqueueing empty work item
                                    WorkflowQueue queue = qService.GetWorkflowQueue(((IEventActivity)this).QueueName);

                                    // The queued item's content is never read. ProcessQueueItem
                                    // looks only at Count, so an empty string is enough to wake
                                    // it.
                                    queue.Enqueue(String.Empty);

                                    parentWaitLoop.TriggeredManually = true;

                                    // Only the first matching branch triggers the loop.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        void IEventActivity.Unsubscribe(ActivityExecutionContext parentContext, IActivityEventListener<QueueEventArgs> parentEventHandler)
        {
            // Unregister from the notification service
            if (this.SubscriptionId != Guid.Empty)
            {
                IWaitNotificationService notificationService = parentContext.GetService<IWaitNotificationService>();

                notificationService.UnregisterListener(this.SubscriptionId);
                this.SubscriptionId = Guid.Empty;
            }

            WorkflowQueuingService qService = parentContext.GetService<WorkflowQueuingService>();
            IComparable queueName = ((IEventActivity)this).QueueName;
            WorkflowQueue queue = qService.GetWorkflowQueue(queueName);

            // Unsubscribe from the queue.
            queue.UnregisterForQueueItemAvailable(parentEventHandler);
        }

        void IActivityEventListener<QueueEventArgs>.OnEvent(object sender, QueueEventArgs e)
        {
            // An event can arrive after the activity has closed. It is ignored here so the
            // activity is not closed a second time.
            if (ExecutionStatus == ActivityExecutionStatus.Closed)
                return;

            ActivityExecutionContext executionContext = sender as ActivityExecutionContext;
            // When the queue is still empty, nothing is done, and the activity keeps waiting for
            // the next event.
            if (ProcessQueueItem(executionContext))
                executionContext.CloseActivity();
        }

        private bool ProcessQueueItem(ActivityExecutionContext executionContext)
        {
            WorkflowQueuingService qService = executionContext.GetService<WorkflowQueuingService>();
            IComparable queueName = ((IEventActivity)this).QueueName;

            // A queue that does not exist means the activity has not subscribed, or the queue was
            // already deleted.
            if (!qService.Exists(queueName))
                return false;

            WorkflowQueue queue = qService.GetWorkflowQueue(queueName);
            if (queue.Count == 0)
                return false;

            // Find parent WaitLoopActivity (if any) if manual triggering has occurred 
            // and reset its internal state (WaitLoopActivity.Continue = true)

            Activity currentActivity = executionContext.Activity;

            // The nearest enclosing WaitLoopActivity is found at any depth, unlike the fixed-shape
            // walk in Subscribe.
            while (currentActivity != null)
            {
                if (currentActivity is WaitLoopActivity)
                {
                    break;
                }

                currentActivity = currentActivity.Parent;
            }

            WaitLoopActivity parentWaitLoop = currentActivity as WaitLoopActivity;

            if (parentWaitLoop != null)
            {
                // Setting Continue back to true resets the wait loop's state after it was
                // triggered.
                parentWaitLoop.SetValue(WaitLoopActivity.ContinueProperty, true);
            }

            // Unsubscribe from the queue because we are going to delete it now.
            ((IEventActivity)this).Unsubscribe(executionContext, this);

            // Delete the queue
            qService.DeleteWorkflowQueue(queueName);

            return true;
        }

        private bool IsSubscribing
        {
            get
            {
                return (bool)GetValue(IsSubscribingProperty);
            }
            set
            {
                SetValue(IsSubscribingProperty, value);
            }
        }

        private Guid SubscriptionId
        {
            get
            {
                return (Guid)GetValue(SubscriptionIdProperty);
            }
            set
            {
                SetValue(SubscriptionIdProperty, value);
            }
        }
        #endregion
    }
}
