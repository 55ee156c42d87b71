namespace beltavia.Common.Collections
{
	/// <summary>
	/// An item kept by its unique name
	/// </summary>
	public interface INamedCollectionItem
	{
		string Name { get; }
	}
}
