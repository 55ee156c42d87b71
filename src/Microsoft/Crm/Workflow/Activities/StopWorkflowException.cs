/*
 * Stops a workflow with a chosen completion status. The status lives in a private field and is
 * written to and read back from serialization data, while an optional error code is kept in the
 * exception's HResult. Constructors that take only a message fall back to the Canceled status.
 */
using System;
using System.Security.Permissions;
using System.Runtime.Serialization;

namespace Microsoft.Crm.Workflow.Activities
{
    [Serializable]
    public sealed class StopWorkflowException : Exception
    {
        private WorkflowCompletionStatus _status;

        /// <summary>
        /// The parameterless form chains through the message constructor to the message-and-inner
        /// constructor, giving a null message, no inner exception and status Canceled.
        /// </summary>
        public StopWorkflowException() : this(null)
        {
        }

        public StopWorkflowException(string message) : this(message, null)
        {
        }

        public StopWorkflowException(WorkflowCompletionStatus status, string message) : this(status, 0, message)
        {
        }

        public StopWorkflowException(WorkflowCompletionStatus status, int errorCode, string message) : base(message)
        {
            _status = status;
            // HResult doubles as the error code, so ErrorCode returns exactly the value passed
            // here. The status-and-message constructor passes 0.
            HResult = errorCode;
        }

        public StopWorkflowException(string message, Exception innerException) : base(message, innerException)
        {
            _status = WorkflowCompletionStatus.Canceled;
        }

        public WorkflowCompletionStatus Status
        {
            get { return _status; }
        }

        public int ErrorCode
        {
            get { return HResult; }
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            base.GetObjectData(info, context);
            // The key "Status" must match the one read by the private deserialization constructor,
            // or the status is lost on a round trip.
            info.AddValue(@"Status", _status, typeof(WorkflowCompletionStatus));
        }

        /// <summary>
        /// Used by runtime serialization. The message and HResult come back through the base
        /// Exception data, and only the status is read here.
        /// </summary>
        private StopWorkflowException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            _status = (WorkflowCompletionStatus)info.GetValue("Status", typeof(WorkflowCompletionStatus));
        }
    }
}
