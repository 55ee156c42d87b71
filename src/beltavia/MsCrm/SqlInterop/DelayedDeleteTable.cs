namespace beltavia.MsCrm.SqlInterop
{
	using System;
	using System.Data.SqlClient;
	using System.Collections.Generic;
	using System.Text;
	using beltavia.Common.Data;
	using beltavia.MsCrm.Core;
	using beltavia.MsCrm.Core.Settings;

	/// <summary>
	/// Represents a DelayedDelete table of the qat database. This type can not be inherited.
	/// </summary>
	public sealed class DelayedDeleteTable: SqlTableBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DelayedDeleteTable"/> class. 
		/// </summary>
		public DelayedDeleteTable(SQLLoginSettings settings):base("DelayedDelete", true, settings){}

		/// <summary>
		/// Retrieves objects from the DelayedDelete table.
		/// </summary>
		/// <returns>Reference to a List of DelayedDeleteObject elements.</returns>
		public List<DelayedDeleteObject> GetObjects()
		{
			var aResult = new List<DelayedDeleteObject>();
			// DISTINCT collapses duplicate inserts of the same object.
			var query = String.Format("SELECT DISTINCT ObjectId, ObjectName FROM {0}", Name);

			ReadData(query, delegate(SqlDataReader dr)
				{
					var id = new Guid(dr["ObjectId"].ToString());
					var name = dr["ObjectName"].ToString();
					aResult.Add(new DelayedDeleteObject(id, name));
				});

			return aResult;
		}

		/// <summary>
		/// Inserts a new object name with according identifier in a 'qat' database's DelayedDelete table.
		/// </summary>
		/// <param name="objId">Object identifier.</param>
		/// <param name="objName">Object name.</param>
		public void InsertObject(Guid objId, String objName)
		{
			// Single quotes are doubled because the name is placed inside a SQL string literal;
			// null is stored as an empty string.
			var safeName = (objName ?? String.Empty).Replace("'", "''");
			var query = String.Format("INSERT INTO {0} (ObjectId, ObjectName) VALUES ('{1}', '{2}')", Name, GuidHelper.ToString(objId), safeName);
			ModifyData(query);
		}

		/// <summary>
		/// Removes an object using it's identifier.
		/// </summary>
		/// <param name="objId">Object identifier.</param>
		public void RemoveObject(Guid objId)
		{
			var query = String.Format("DELETE FROM {0} WHERE (ObjectId = '{1}')", Name, GuidHelper.ToString(objId));
			ModifyData(query);
		}

		/// <summary>
		/// Removes multiple objects using object ids.
		/// </summary>
		/// <param name="objIds">Reference to a object identifier array.</param>
		public void RemoveObjects(List<Guid> objIds)
		{
			// No ids, nothing to delete (an empty WHERE clause is no statement).
			if (objIds.Count == 0)
				return;
			var sb = new StringBuilder();
			foreach (var id in objIds)
			{
				// The OR separator goes only between terms.
				if (sb.Length != 0)
					sb.Append(" OR ");

				sb.AppendFormat("(ObjectId = '{0}')", GuidHelper.ToString(id));
			}

			var query = String.Format("DELETE FROM {0} WHERE {1}", Name, sb);
			ModifyData(query);
		}
	}
}
