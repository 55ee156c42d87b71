namespace beltavia.MsCrm.QLibInterop
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Provides managed access to the extated field list of a DataConstruct module.
	/// This type can not be instantiated or inherited.
	/// </summary>
	public sealed class DcExtFieldsList: IEnumerable<String>
	{
		/// <summary>
		/// Add keeps names unique, so Count is the number of distinct fields.
		/// </summary>
		private readonly List<String> _casExtFields;
		
		internal DcExtFieldsList()
		{
			_casExtFields = new List<String>();
		}

		/// <summary>
		/// Gets an array of all available fields.
		/// This property is READ-ONLY.
		/// </summary>
		public String[] All
		{
			// Returns a copy, so callers cannot change the list through it.
			get{return _casExtFields.ToArray();}
		}

		/// <summary>
		/// Gets in integer values that represents valid extended fields count for the corresponding module. 
		/// This property is READ-ONLY.
		/// </summary>
		public Int32 Count
		{
			get{return _casExtFields.Count;}
		}

		#region IEnumerable implementation

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

		internal void Add(String name)
		{
			if (!_casExtFields.Contains(name))
				_casExtFields.Add(name);
		}

		/// <summary>
		/// Checks if the specified field is present in the field list.
		/// </summary>
		/// <param name="name">Field name to check.</param>
		/// <returns>True if the specified field is present, False otherwise.</returns>
		public Boolean Contains(String name)
		{
			return _casExtFields.Contains(name);
		}

		/// <summary>
		/// Return an enumerator object for extended field list object.
		/// </summary>
		/// <returns>Reference to an extended field enumerator object.</returns>
		public IEnumerator<String> GetEnumerator()
		{
			foreach(var ext in _casExtFields)
				yield return ext;
		}

		/// <summary>
		/// Implicitly converts this object into a String array.
		/// </summary>
		/// <param name="obj">Reference to a EXTFIELDLIST.</param>
		/// <returns>String array that represents access to the EXTFIELDLIST.</returns>
		public static implicit operator String[](DcExtFieldsList obj)
		{
			// A null list throws here, since All is read from it.
			return obj.All;
		}
	}
}
