namespace Microsoft.Crm.Workflow
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using Microsoft.Crm.Sdk;
    using Microsoft.Crm.Sdk.Query;
    using Microsoft.Crm.Workflow.Activities;
    using Microsoft.Crm.Workflow.Services;
    using System.Workflow.Activities;
    using System.Workflow.ComponentModel;
	using System.Workflow.ComponentModel.Design;
    using System.Workflow.ComponentModel.Serialization;

    /// <summary>
    /// Workflow class that encapsulates
    /// functionality common for all CRM workflows
    /// </summary>
    public class CrmWorkflow : SequentialWorkflowActivity
    {
        /// <summary>
        /// The context is not serialized with the workflow. After a reload it stays null until
        /// something assigns Context again, and the image properties return null until then.
        /// </summary>
        [NonSerialized]
        private IWorkflowContext _context;

        /// <summary>
        /// This field carries no NonSerialized attribute, so whatever is stored in PersistedContext
        /// must be serializable along with the workflow instance.
        /// </summary>
        private object _persistedContext;

        /// <summary>
        /// The service is not persisted. It is fetched again in Execute and in
        /// OnActivityExecutionContextLoad, because every helper that converts, formats or sets
        /// values goes through it.
        /// </summary>
        [NonSerialized]
        private ICrmWorkflowService _activityService;

        #region Constructor

        public CrmWorkflow() : this("CrmWorkflow")
        {
        }

        public CrmWorkflow(string name)
            :
            base(name)
        {
        }

        #endregion Constructor

        #region Runtime

        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            // The service has to be resolved and run before the base sequence starts. Child
            // activities call the conversion helpers, and those helpers dereference
            // _activityService.
            _activityService = executionContext.GetService<ICrmWorkflowService>();
            _activityService.Execute(executionContext, this);

            return base.Execute(executionContext);
        }

        #endregion Runtime

        #region Methods

        /// <summary>
        /// Returns first non-null value from list
        /// </summary>
        /// <param name="values"></param>
        public object SelectFirstNonNull(params Object[] values)
        {
            // An empty or null argument list is rejected here. If every element is null, the
            // method returns null rather than throwing.
            if (values == null || values.Length == 0)
            {
                throw new ArgumentException("Length of argument 'values' must be at least 1");
            }

            foreach (Object value in values)
            {
                if (value != null)
                {
                    return value;
                }
            }

            return null;
        }

        public bool EvaluateCondition(ConditionOperator op, object primaryValue, params object[] values)
        {
            return _context.EvaluateCondition(op, primaryValue, values);
        }

        public object EvaluateExpression(ExpressionOperator op, params object[] values)
        {
            return _context.EvaluateExpression(op, values);
        }


        public object RetrieveCurrentTime()
        {
            // The current time is always taken in UTC. Any conversion to local time is left to
            // CrmDateTime.
            return CrmDateTime.FromUniversal(DateTime.UtcNow);
        }

        /// <summary>
        /// Returns the number of Activities on the triggering entity that have a status of active
        /// </summary>
        /// <param name="includeActivitiesCreatedByWorkflow">True to include the Activities created by the workflow.</param>
        public object RetrieveActivityCount(bool includeActivitiesCreatedByWorkflow)
        {
            // The raw count is wrapped in a CrmNumber so it can be compared with other CRM typed
            // values in conditions.
            return new CrmNumber(_context.RetrieveActivityCount(includeActivitiesCreatedByWorkflow));
        }

        /// <summary>
        /// Instantiates an entity of the specified type.
        /// </summary>
        /// <param name="entityName">Logical name of an entity.</param>
        /// <returns>DynamicEntity instance.</returns>
        public static DynamicEntity CreateEntity(string entityName)
        {
            if (string.IsNullOrEmpty(entityName))
            {
                throw new ArgumentException("Value of argument 'entityName' must be a non-empty string");
            }

            return new DynamicEntity(entityName);
        }

        /// <summary>
        /// Sets specified property on an entity.
        /// </summary>
        /// <param name="entity">Entity to modify.</param>
        /// <param name="propertyName">Name of a property.</param>
        /// <param name="propertyValue">Value of a proeprty.</param>
        public void SetEntityProperty(DynamicEntity entity, string propertyName, object propertyValue)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentException("Value of argument 'propertyName' must be a non-empty string");
            }

            _activityService.SetEntityProperty(entity, propertyName, propertyValue);
        }

        /// <summary>
        /// Sets specified property on an inner entity. Inner entity is an element of the entity array property
        /// </summary>
        /// <param name="entity">Entity to modify.</param>
        /// <param name="propertyName">Collection property name.</param>
        /// <param name="innerEntityIndex">Index of inner entity in array collection.</param>
        /// <param name="innerPropertyName">Name of inner entity property to set.</param>
        public void SetInnerEntityProperty(DynamicEntity entity, string propertyName, int innerEntityIndex, string innerPropertyName, object value)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentException("Value of argument 'propertyName' must be a non-empty string");
            }

            if (string.IsNullOrEmpty(innerPropertyName))
            {
                throw new ArgumentException("Value of argument 'innerPropertyName' must be a non-empty string");
            }

            // The property must hold a DynamicEntity array. Any other value makes this cast throw,
            // and an index outside the array throws when the item is read on the next line.
            DynamicEntity[] collection = (DynamicEntity[])entity[propertyName];
            DynamicEntity item = collection[innerEntityIndex];
            _activityService.SetEntityProperty(item, innerPropertyName, value);
        }


        /// <summary>
        /// Retrieves value of an entity property.
        /// </summary>
        /// <param name="entity">Entity to retrieve property from.</param>
        /// <param name="propertyName">Name of a property.</param>
        /// <returns>Value of a property.</returns>
        public object GetEntityProperty(DynamicEntity entity, string propertyName)
        {
            // A null entity returns null instead of throwing, so missing images can be chained
            // through this method. An empty property name still throws.
            if (entity == null)
            {
                return null;
            }

            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentException("Value of argument 'propertyName' must be a non-empty string");
            }

            // An absent property returns null. The value is formatted only when the property
            // exists.
            if (!entity.Properties.Contains(propertyName))
            {
                return null;
            }

            return _activityService.FormatValue(entity[propertyName], entity.Name, propertyName);
        }

        /// <summary>
        /// Gets child activity by a specified parent.
        /// </summary>
        /// <param name="parentActivity">Parent acitvity.</param>
        /// <param name="activityName">Name of activity to find.</param>
        /// <returns>Child activity.</returns>
        public static Activity GetActivity(CompositeActivity parentActivity, string activityName)
        {
            if (parentActivity == null)
            {
                throw new ArgumentNullException("parentActivity");
            }

            // A missing child name is reported as an ArgumentException that names both the child
            // and the parent.
            Activity childActivity = parentActivity.Activities[activityName];
            if (childActivity == null)
            {
                throw new ArgumentException(string.Format(
                    CultureInfo.InvariantCulture,
                    "Activity '{0}' is not found in a specified parent activity {1}.",
                    activityName,
                    parentActivity.Name));
            }

            return childActivity;
        }

        /// <summary>
        /// Returns time span between current moment and specifid moment in terms of the workflow.
        /// </summary>
        /// <param name="moment">Input moment in time.</param>
        /// <returns>Time span between current moment and specifid moment.</returns>
        public static TimeSpan CalculateDurationUntilDateTime(CrmDateTime moment)
        {
            DateTime momentValue;
            // A null moment means the wait never ends, so the duration is measured up to
            // CrmDateTime.MaxValue.
            if (moment == null)
            {
                momentValue = CrmDateTime.MaxValue;
            }
            else
            {
                momentValue = moment.UniversalTime;
            }

            TimeSpan duration = momentValue - DateTime.UtcNow;
            // A moment already in the past is clamped to zero, so timers fire at once instead of
            // receiving a negative span. For example, a moment 5 minutes ago gives TimeSpan.Zero.
            if (duration < TimeSpan.Zero)
            {
                duration = TimeSpan.Zero;
            }

            return duration;
        }

        /// <summary>
        /// Populates an array of entities.
        /// </summary>
        /// <param name="parameterName">Name of an entity array parameter to populate.</param>
        public void PopulateEntity(string parameterName)
        {
            _context.PopulateEntitiesFrom(this, parameterName);
        }

        #endregion Methods

        #region Value conversion methods

        public string ConvertToString(object sourceValue)
        {
            return ConvertToCrmType<string>(sourceValue);
        }

        public CrmNumber ConvertToCrmNumber(object sourceValue)
        {
            return ConvertToCrmType<CrmNumber>(sourceValue);
        }

        /// <summary>
        /// Formats the value of CrmNumber type.
        /// </summary>
        /// <param name="sourceValue">The source value</param>
        /// <param name="entityName">Logical name of an entity.</param>
        /// <param name="attributeName">Logical name of an attribute target.</param>
        public CrmNumber FormatCrmNumber(object sourceValue, string entityName, string attributeName)
        {
            return FormatValue<CrmNumber>(sourceValue, entityName, attributeName);
        }

        public CrmFloat ConvertToCrmFloat(object sourceValue)
        {
            return ConvertToCrmType<CrmFloat>(sourceValue);
        }

        /// <summary>
        /// Formats the value of CrmFloat type.
        /// </summary>
        /// <param name="sourceValue">The source value.</param>
        /// <param name="entityName">Logical name of an entity.</param>
        /// <param name="attributeName">Logical name of an attribute target.</param>
        public CrmFloat FormatCrmFloat(object sourceValue, string entityName, string attributeName)
        {
            return FormatValue<CrmFloat>(sourceValue, entityName, attributeName);
        }

        public CrmMoney ConvertToCrmMoney(object sourceValue)
        {
            return ConvertToCrmType<CrmMoney>(sourceValue);
        }

        /// <summary>
        /// Formats the value of CrmMoney type.
        /// </summary>
        /// <param name="sourceValue">The source value.</param>
        /// <param name="entityName">Logical name of an entity.</param>
        /// <param name="attributeName">Logical name of an attribute target.</param>
        public CrmMoney FormatCrmMoney(object sourceValue, string entityName, string attributeName)
        {
            return FormatValue<CrmMoney>(sourceValue, entityName, attributeName);
        }

        public CrmBoolean ConvertToCrmBoolean(object sourceValue)
        {
            return ConvertToCrmType<CrmBoolean>(sourceValue);
        }

        /// <summary>
        /// Formats the value of CrmBoolean type.
        /// </summary>
        /// <param name="sourceValue">The source value.</param>
        /// <param name="entityName">Logical name of an entity.</param>
        /// <param name="attributeName">Logical name of an attribute target.</param>
        public CrmBoolean FormatCrmBoolean(object sourceValue, string entityName, string attributeName)
        {
            return FormatValue<CrmBoolean>(sourceValue, entityName, attributeName);
        }

        public CrmDecimal ConvertToCrmDecimal(object sourceValue)
        {
            return ConvertToCrmType<CrmDecimal>(sourceValue);
        }

        /// <summary>
        /// Formats the value of CrmDecimal type.
        /// </summary>
        /// <param name="sourceValue">The source value.</param>
        /// <param name="entityName">Logical name of an entity.</param>
        /// <param name="attributeName">Logical name of an attribute target.</param>
        public CrmDecimal FormatCrmDecimal(object sourceValue, string entityName, string attributeName)
        {
            return FormatValue<CrmDecimal>(sourceValue, entityName, attributeName);
        }

        public CrmDateTime ConvertToCrmDateTime(object sourceValue)
        {
            return ConvertToCrmType<CrmDateTime>(sourceValue);
        }

        public Picklist ConvertToPicklist(object sourceValue)
        {
            return ConvertToCrmType<Picklist>(sourceValue);
        }

        /// <summary>
        /// Formats the value of Picklist type.
        /// </summary>
        /// <param name="sourceValue">The source value.</param>
        /// <param name="entityName">Logical name of an entity.</param>
        /// <param name="attributeName">Logical name of an attribute target.</param>
        public Picklist FormatPicklist(object sourceValue, string entityName, string attributeName)
        {
            return FormatValue<Picklist>(sourceValue, entityName, attributeName);
        }

        public Status ConvertToStatus(object sourceValue)
        {
            return ConvertToCrmType<Status>(sourceValue);
        }

        /// <summary>
        /// Formats the value of Status type
        /// </summary>
        /// <param name="sourceValue">The source value.</param>
        /// <param name="entityName">Logical name of an entity.</param>
        /// <param name="attributeName">Logical name of an attribute target.</param>
        public Status FormatStatus(object sourceValue, string entityName, string attributeName)
        {
            return FormatValue<Status>(sourceValue, entityName, attributeName);
        }

        public Lookup ConvertToLookup(object sourceValue)
        {
            return ConvertToCrmType<Lookup>(sourceValue);
        }

        public Customer ConvertToCustomer(object sourceValue)
        {
            return ConvertToCrmType<Customer>(sourceValue);
        }

        public Owner ConvertToOwner(object sourceValue)
        {
            return ConvertToCrmType<Owner>(sourceValue);
        }

        public Key ConvertToKey(object sourceValue)
        {
            // A raw Guid, including Guid.Empty, becomes a Key directly. Null becomes Key.Null.
            // Every other value goes through the service conversion.
            if (sourceValue is Guid)
            {
                return new Key((Guid)sourceValue);
            }
            else
            {
                if (sourceValue == null)
                {
                    return Key.Null;
                }
            }

            return ConvertToCrmType<Key>(sourceValue);
        }

        public static Customer ConvertToCustomer(object sourceValue, string entityName)
        {
            return CreateCrmReference(typeof(Customer), sourceValue, entityName) as Customer;
        }

        public static Owner ConvertToOwner(object sourceValue, string entityName)
        {
            return CreateCrmReference(typeof(Owner), sourceValue, entityName) as Owner;
        }

        public static DynamicEntity[] ConvertEmailAddressToDynamicEntity(string emailAddress)
        {
            // This builds a one-element array of activityparty records that addresses the mail by
            // its literal address only.
            DynamicEntity[] activityParties = new DynamicEntity[1];
            DynamicEntity sentTo = new DynamicEntity("activityparty");
            sentTo["addressused"] = emailAddress;
            activityParties[0] = sentTo;
            return activityParties;
        }

        public static Lookup ConvertToLookup(object sourceValue, string entityName)
        {
            return CreateCrmReference(typeof(Lookup), sourceValue, entityName) as Lookup;
        }

        public string CrmBooleanToString(CrmBoolean boolean, string trueValue, string falseValue)
        {
            // A null CrmBoolean throws here, because Value is read without a check.
            if (!boolean.Value)
            {
                return falseValue;
            }
            else
            {
                return trueValue;
            }
        }

        public object ConditionOperator(CrmBoolean boolean, object trueValue, object falseValue)
        {
            if (!boolean.Value)
            {
                return falseValue;
            }
            else
            {
                return trueValue;
            }
        }

        #endregion Value conversion methods

        #region Image properties

        /// <summary>
        /// Image of a primary entity at the moment workflow is executed.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DynamicEntity PrimaryEntity
        {
            get
            {
                // The images come from the context. Before a context is assigned, or after
                // deserialization, they read as null.
                if (Context == null)
                {
                    return null;
                }

                return this.Context.PrimaryEntityImage;
            }
        }

        /// <summary>
        /// Previous image of a primary entity.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DynamicEntity PreEntity
        {
            get
            {
                if (Context == null)
                {
                    return null;
                }

                return this.Context.PrimaryEntityPreImage;
            }
        }

        /// <summary>
        /// Post-image of a primary entity.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DynamicEntity PostEntity
        {
            get
            {
                if (Context == null)
                {
                    return null;
                }

                return this.Context.PrimaryEntityPostImage;
            }
        }

        #endregion Image properties

        #region Public Properties

        public IWorkflowContext Context
        {
            get { return _context; }

            set { _context = value; }
        }

        public object PersistedContext
        {
            get { return _persistedContext; }

            set { _persistedContext = value; }
        }

        #endregion Public Properties

        #region Private members

        private static CrmReference CreateCrmReference(Type referenceType, object sourceValue, string entityName)
        {
            CrmReference crmReference = null;
            // Any reference type other than Customer or Owner falls back to a Lookup.
            if (referenceType == typeof(Customer))
            {
                crmReference = new Customer();
            }
            else if (referenceType == typeof(Owner))
            {
                crmReference = new Owner();
            }
            else
            {
                crmReference = new Lookup();
            }

            // An existing reference keeps its own entity type, and entityName is ignored. A Key or
            // a Guid takes entityName as its type.
            CrmReference reference = sourceValue as CrmReference;
            if (reference != null)
            {
                crmReference.Value = reference.Value;
                crmReference.type = reference.type;
                return crmReference;
            }

            Key key = sourceValue as Key;
            if (key != null)
            {
                crmReference.Value = key.Value;
                crmReference.type = entityName;
                return crmReference;
            }

            if (sourceValue is Guid)
            {
                Guid keyValue = (Guid)sourceValue;
                // An empty Guid gives null rather than a reference that points at no record.
                if (keyValue != Guid.Empty)
                {
                    crmReference.Value = keyValue;
                    crmReference.type = entityName;
                }
                else
                {
                    crmReference = null;
                }
            }
            else
            {
                // Any other source value, including null and strings, yields null.
                crmReference = null;
            }

            return crmReference;
        }

        private T ConvertToCrmType<T>(object sourceValue) where T : class
        {
            // If the service cannot produce a T, the "as" cast returns null rather than throwing.
            return (_activityService.ConvertToCrmType(typeof(T), sourceValue) as T);
        }

        private T FormatValue<T>(object sourceValue, string entityName, string attributeName) where T : class
        {
            return (_activityService.FormatValue(sourceValue, entityName, attributeName) as T);
        }

        #endregion Private members

        #region Execution context load handler

        protected override void OnActivityExecutionContextLoad(IServiceProvider provider)
        {
            base.OnActivityExecutionContextLoad(provider);
            // The service is resolved again when a persisted instance is loaded, because the field
            // was not serialized.
            _activityService = (ICrmWorkflowService)provider.GetService(typeof(ICrmWorkflowService));
        }


        #endregion

        #region Wait Loop Transform

        internal void TransformWaitLoop(Microsoft.Crm.Workflow.Activities.WaitLoopActivity waitLoopActivity)
        {
            // Structural changes have to be made on the transient copy and then applied. Editing
            // the live tree directly is not permitted by Workflow Foundation.
            WorkflowChanges changes = new WorkflowChanges(this);
            string path = ActivitiesHelper.BuildPath(waitLoopActivity);
            CompositeActivity transientActivity = ActivitiesHelper.FindActivityByPath(changes.TransientWorkflow, path) as CompositeActivity;
            List<Activity> insideActivities = new List<Activity>();
            // Every child is moved out, preserving their order, so that they can be re-parented
            // under the loop body. The item is read at index 0 before that index is removed.
            while (transientActivity.Activities.Count > 0)
            {
                Activity child = transientActivity.Activities[0];
                transientActivity.Activities.RemoveAt(0);
                insideActivities.Add(child);
            }
            // The names of the new activities come from the wait loop's name, so they stay unique
            // for each wait loop.
            WhileActivity whileActivity = new WhileActivity(waitLoopActivity.Name + "_while");
            transientActivity.Activities.Add(whileActivity);


            CodeCondition condition = new CodeCondition();
            // The condition is re-evaluated before each iteration through the Condition method
            // below.
            condition.Condition += Condition;

            whileActivity.Condition = condition;

            var sequence = new SequenceActivity(waitLoopActivity.Name + "_sequence");
            whileActivity.Activities.Add(sequence);

            foreach (Activity child in insideActivities)
                sequence.Activities.Add(child);

            ApplyWorkflowChanges(changes);

        }

        /// <summary>
        /// The sender is the WhileActivity, so its parent is the wait loop that decides whether the
        /// loop continues.
        /// </summary>
        internal void Condition(object sender, ConditionalEventArgs target)
        {
            WaitLoopActivity waitLoopActivity = ((Activity)sender).Parent as Microsoft.Crm.Workflow.Activities.WaitLoopActivity;
            target.Result = waitLoopActivity.CanContinue();
        }



        #endregion
    }
}
