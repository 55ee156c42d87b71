/*
 * Marks a named stage of a workflow. On execution it first notifies an IStageActivityService and
 * then runs its children as an ordinary sequence. StageValidator restricts where a stage may be
 * placed, and the stage is persisted when it closes.
 */
namespace Microsoft.Crm.Workflow.Activities
{
    using System.Workflow.ComponentModel;
    using System.Workflow.ComponentModel.Compiler;
    using System.Workflow.ComponentModel.Design;
    using System.Workflow.Activities;
    using Microsoft.Crm.Sdk;
    using System.ComponentModel;
    using Microsoft.Crm.Workflow.Services;

    /// <summary>
    /// StageValidator runs during workflow validation, not at execution time.
    /// </summary>
    [ActivityValidator(typeof(StageValidator))]
    [PersistOnClose]
    public sealed class StageActivity : SequenceActivity
    {
        #region Public Constructors

        public StageActivity()
        : this("stage")
        {
        }

        public StageActivity(string name)
        : base(name)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// StageName's Required validation is declared in the property metadata rather than as an
        /// attribute on the wrapper.
        /// </summary>
        public static readonly DependencyProperty StageNameProperty =
        DependencyProperty.Register("StageName", typeof(string), typeof(StageActivity), new PropertyMetadata(DependencyPropertyOptions.Metadata, new ValidationOptionAttribute(ValidationOption.Required)));

        [Description("Name of workflow stage.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Category("CRM")]
        [Browsable(true)]
        public string StageName
        {
            get
            {
                return (string)GetValue(StageNameProperty);
            }
            set
            {
                SetValue(StageNameProperty, value);
            }
        }

        #endregion

        #region Execution Methods

        /// <summary>
        /// The service sees the stage before any child runs. base.Execute then schedules the
        /// children, and its status, not the service's, is returned to the runtime.
        /// </summary>
        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            IStageActivityService service = executionContext.GetService<IStageActivityService>();

            service.Execute(executionContext, this);

            return base.Execute(executionContext);
        }

        #endregion
    }
}
