namespace beltavia.MsCrm.SqlInterop
{
	using System;
	using System.Data.SqlClient;

	/// <summary>
	/// Represents information about records to be removed from the
	/// 'qat' database's 'DelayedDelete' table.
	/// </summary>
	public struct DelayedDeleteObject
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DelayedDeleteObject"/> class.
		/// </summary>
		/// <param name="objId">Entity id.</param>
		/// <param name="objName">Entity name.</param>
		public DelayedDeleteObject(Guid objId, String objName)
		{
			// Id and ObjName match the ObjectId and ObjectName columns of the table.
			Id = objId;
			ObjName = objName;
		}

		/// <summary>
		/// Entity id.
		/// </summary>
		public Guid Id;

		/// <summary>
		/// Entity name.
		/// </summary>
		public String ObjName;
	}
}
