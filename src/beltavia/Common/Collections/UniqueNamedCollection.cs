/*
 * Holds items that are told apart by name. NamedCollectionItemBase fixes a name at construction
 * and bases equality and hashing on it. UniqueNamedCollection keeps the items in one list and
 * their names in a parallel list at the same indexes. Add refuses null and any item whose name is
 * already present, lookups go through the name list, and removal takes the same index out of both
 * lists. Lookups that miss return null or -1 instead of throwing.
 */
namespace beltavia.Common.Collections
{
	using System;
	using System.Collections;
	using System.Collections.Generic;

	// --------------------------------------------------------------------------

	/// <summary>
	/// This class is a base collection for all prototype-based items
	/// </summary>
	[Serializable]
	public abstract class NamedCollectionItemBase : INamedCollectionItem, ICloneable
	{
		private readonly string _csName;

		protected NamedCollectionItemBase(string name, bool allowEmptyName)
		{
			// The cast to object makes this a reference check. A null name always throws, while an
			// empty name throws unless allowEmptyName is set.
			if ((object)name == null)
				throw new QGenericException(
				  "Item name cannot be null",
				  ExceptionFormatter.ArgumentName("name"),
				  (int)exceptionCode.ERROR_GENERIC_ARAGUMENT_NULL);

			if (name == string.Empty && !allowEmptyName)
				throw new QGenericException(
				  "Item name cannot be empty",
				  ExceptionFormatter.ArgumentName("name"),
				  (int)exceptionCode.ERROR_GENERIC_ARAGUMENT_NULL);

			_csName = name;
		}

		public string Name
		{
			get { return _csName; }
		}

		public object Clone()
		{ return beltavia.Common.Serialization.ObjectCloner.Clone(this); }

		/// <summary>
		/// Any INamedCollectionItem with the same name counts as equal, even one of another type;
		/// the string comparison is ordinal and case-sensitive.
		/// </summary>
		public override bool Equals(object obj)
		{
			if ((obj == null) ||
					(!(obj is INamedCollectionItem)))
				return false;

			return ((INamedCollectionItem)obj).Name == _csName;
		}

		public override int GetHashCode()
		{
			if ((_csName != null))
				return _csName.GetHashCode();

			return 0;
		}

		public override string ToString()
		{ return string.Format("\"{0}\"", _csName); }
	}


	/// <summary>
	/// Generic collection of uniquely named items
	/// </summary>
	/// <typeparam name="T">Item type</typeparam>
	public class UniqueNamedCollection<T>
			: ICollection<T>
			where T : NamedCollectionItemBase // can compare items by name
	{
		/// <summary>
		/// _aoItems and _asNames must stay the same length, with _asNames[i] equal to
		/// _aoItems[i].Name; every method that changes one list changes the other.
		/// </summary>
		private readonly List<T> _aoItems;
		private readonly List<string> _asNames;

		public UniqueNamedCollection()
		{
			_aoItems = new List<T>();
			_asNames = new List<string>();
		}

		~UniqueNamedCollection()
		{ Clear(); }

		// --

		public T this[string key]
		{
			get
			{
				// The name is found in the name list, and the item sits at the same index in the
				// item list.
				int i = _asNames.IndexOf(key);
				if (i >= 0)
					return _aoItems[i];
				else
					return null;
			}
		}

		public T this[int index]
		{
			get
			{
				if (index < 0 || index >= _aoItems.Count)
					return null;

				return _aoItems[index];
			}
		}

		// -- 

		public int Count
		{
			get { return _aoItems.Count; }
		}

		public virtual bool IsReadOnly
		{
			get { return false; }
		}

		// --

		public IEnumerator<T> GetEnumerator()
		{
			// using C# 2.0 foreach-interation
			foreach (T item in _aoItems)
				yield return item;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{ return GetEnumerator(); }

		// --

		public void Add(T item)
		{
			if ((object)item == null)
				throw new QGenericException("Cannot add new item to the collection",
				  ExceptionFormatter.Reason("Source object is null"),
				  (int)exceptionCode.ERROR_GENERIC_ARAGUMENT_NULL);

			// Contains matches by name through Equals, so a second item with an existing name
			// throws here even when it is a different object.
			if (Contains(item))
				throw new QGenericException("Cannot add new item to the collection",
				  ExceptionFormatter.Reason("Duplicated item key", item.Name),
				  QGenericException.ErrorTypes.InvalidOperation);

			_aoItems.Add(item);
			_asNames.Add(item.Name);
		}

		public void Clear()
		{
			_aoItems.Clear();
			_asNames.Clear();
		}

		public bool Contains(T item)
		{
			if ((object)item == null)
				return false;

			foreach (T t in _aoItems)
				if (t.Equals(item))
					return true;

			return false;
		}

		public bool ContainsKey(string itemKey)
		{ return _asNames.Contains(itemKey); }

		public void CopyTo(T[] array, int startIndex)
		{
			_aoItems.CopyTo(array, startIndex);
		}

		public int IndexOf(string itemKey)
		{ return _asNames.IndexOf(itemKey); }

		public int IndexOf(T item)
		{
			if ((object)item != null)
				return IndexOf(item.Name);

			return -1;
		}

		public string KeyOf(int index)
		{
			if (index < 0 || index >= _asNames.Count)
				return null;

			return _asNames[index];
		}

		/// <summary>
		/// A missing name gives IndexOf -1, which RemoveAt turns into false without removing
		/// anything.
		/// </summary>
		public bool Remove(string name)
		{ return RemoveAt(IndexOf(name)); }

		public bool Remove(T item)
		{ return ((object)item != null) && Remove(item.Name); }

		public bool RemoveAt(int index)
		{
			bool result = (index >= 0) && (index < _asNames.Count);

			if (result)
			{
				_aoItems.RemoveAt(index);
				_asNames.RemoveAt(index);
			}

			return result;
		}

		public override string ToString()
		{
			return string.Format("UniqueNamedCollection<{0}>, Count = {1}",
				typeof(T).Name, Count);
		}
	}

}
