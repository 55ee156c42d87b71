/*
 * Declares one service contract per activity kind, each with an Execute that takes the runtime's
 * ActivityExecutionContext and the activity itself. The retrieve, update, set-state and two e-mail
 * services return an ActivityExecutionStatus. The workflow, stage and step services return
 * nothing, and the step service adds HandleFault and OnClosed callbacks.
 */
namespace Microsoft.Crm.Workflow.Services
{
    using System;
    using System.Workflow.ComponentModel;
    using Microsoft.Crm.Sdk;
    using Microsoft.Crm.Workflow.Activities;

    // Services the CRM host puts in the workflow runtime; the activities hand their work to them.

    public interface ICrmWorkflowService
    {
        void Execute(ActivityExecutionContext executionContext, CrmWorkflow workflow);
        void SetEntityProperty(DynamicEntity entity, string propertyName, object propertyValue);
        object FormatValue(object sourceValue, string entityName, string attributeName);
        /// <summary>
        /// Takes the target Type first and the value second, the reverse of FormatValue's order of
        /// value first.
        /// </summary>
        object ConvertToCrmType(Type targetType, object sourceValue);
    }

    public interface IStageActivityService
    {
        void Execute(ActivityExecutionContext executionContext, StageActivity activity);
    }

    public interface IStepActivityService
    {
        void Execute(ActivityExecutionContext executionContext, StepActivity activity);
        /// <summary>
        /// HandleFault receives the exception together with the step activity.
        /// </summary>
        void HandleFault(ActivityExecutionContext executionContext, Exception exception, StepActivity activity);
        /// <summary>
        /// OnClosed gets an IServiceProvider instead of an execution context.
        /// </summary>
        void OnClosed(IServiceProvider provider, StepActivity activity);
    }

    public interface IRetrieveActivityService
    {
        ActivityExecutionStatus Execute(ActivityExecutionContext executionContext, RetrieveActivity activity);
    }

    public interface IUpdateActivityService
    {
        ActivityExecutionStatus Execute(ActivityExecutionContext executionContext, UpdateActivity activity);
    }

    public interface ISetStateActivityService
    {
        ActivityExecutionStatus Execute(ActivityExecutionContext executionContext, SetStateActivity activity);
    }

    public interface ISendEmailWithoutTemplateService
    {
        ActivityExecutionStatus Execute(ActivityExecutionContext executionContext, SendEmailActivity activity);
    }

    public interface ISendEmailFromTemplateActivityService
    {
        ActivityExecutionStatus Execute(ActivityExecutionContext executionContext, SendEmailFromTemplateActivity activity);
    }
}
