namespace beltavia.MsCrm.MsCrmInterop
{
    /// <summary>
    /// Marks the organization and user cache sets.
    /// </summary>
    public interface ICacheObjectsSet
    {
    }

    public delegate void ItemNotificationHandler(string orgName, string userName, string message);

    public delegate object ItemCreatingHandler(string propName, out bool skipInitialize);

    public delegate void ItemInitializingHandler(string propName, object value);

    public delegate void ReinitializeRequestHandler();

    public delegate T ItemInitFunc<T>();

    /// <summary>
    /// Field types of the customization config (@Type, lower case).
    /// </summary>
    public enum FieldTypes
    {
        activityparty,
        picklist,
        reference,
        composite,
        ignore
    }
}
