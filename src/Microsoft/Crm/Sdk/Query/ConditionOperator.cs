/*
 * Declares the operator type that IWorkflowContext.EvaluateCondition takes; it has no named
 * members.
 */
namespace Microsoft.Crm.Sdk.Query
{
    public enum ConditionOperator { }
}
