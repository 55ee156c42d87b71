/*
 * After the usual composite-activity checks, adds a placement error unless the stage's direct
 * parent is a CrmWorkflow or a type derived from it.
 */
using System;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;

using Microsoft.Crm.Sdk;

namespace Microsoft.Crm.Workflow.Activities
{
    internal sealed class StageValidator : CompositeActivityValidator
    {
        public StageValidator()
        {
        }

        public override ValidationErrorCollection Validate(ValidationManager manager, object obj)
        {
            // Errors from the base composite validation are copied into a new collection, so the
            // placement error is reported alongside them.
            ValidationErrorCollection validationErrors = new ValidationErrorCollection(base.Validate(manager, obj));

            StageActivity stage = obj as StageActivity;

            if (stage == null)
            {
                throw new ArgumentException("StageValidator should only be applied to StageActivity.");
            }

            Activity parent = stage.Parent;

            // A detached stage with a null parent fails this check too, as does a stage nested
            // inside any other activity.
            if (parent == null || (!(parent is CrmWorkflow) && !parent.GetType().IsSubclassOf(typeof(CrmWorkflow))))
            {
                validationErrors.Add(new ValidationError("StageActivity must be added as a top-level activity into workflow derived from CrmWorkflow class.", 0));
            }

            return validationErrors;
        }
    }
}
