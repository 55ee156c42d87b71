/*
 * IWorkflowContext gives the primary record's images, creates CRM and metadata services, and
 * evaluates conditions and expressions. IContextService exposes one such context, and
 * IWaitNotificationService registers and unregisters listeners by Guid.
 */
namespace Microsoft.Crm.Workflow
{
    using System;
    using Microsoft.Crm.Sdk;
    using Microsoft.Crm.Sdk.Query;

    // Contracts the CRM host implements and hands to the workflow; declared here, not implemented.

    public interface IWorkflowContext
    {
        DynamicEntity PrimaryEntityImage { get; }
        DynamicEntity PrimaryEntityPreImage { get; }
        DynamicEntity PrimaryEntityPostImage { get; }

        ICrmService CreateCrmService();
        ICrmService CreateCrmService(bool asAdminUser);
        IMetadataService CreateMetadataService();
        bool EvaluateCondition(ConditionOperator op, object primaryValue, params object[] values);
        object EvaluateExpression(ExpressionOperator op, params object[] values);
        int RetrieveActivityCount(bool includeActivitiesCreatedByWorkflow);
        void PopulateEntitiesFrom(CrmWorkflow workflow, string parameterName);
    }

    public interface IContextService
    {
        IWorkflowContext Context { get; }
    }

    public interface IWaitNotificationService
    {
        Guid RegisterListener(Guid queueName, string entityName, Guid entityId);
        void UnregisterListener(Guid subscriptionId);
    }

    /// <summary>
    /// Has no named members, so any value of this type is just a number such as 0.
    /// </summary>
    public enum ExpressionOperator { }

    public enum WorkflowCompletionStatus
    {
        /// <summary>
        /// Canceled is the only member and has the value 0.
        /// </summary>
        Canceled
    }
}
