namespace beltavia.MsCrm.SqlInterop
{
	using System;
	using System.Data.SqlClient;
	using System.Collections.Generic;
	using System.Text;
	using beltavia.MsCrm.Core;
	using beltavia.MsCrm.Core.Settings;
	using beltavia.MsCrm.QLibInterop;
	using beltavia.Common.Data;

	/// <summary>
	/// Represents Crm objects view table. This type can not be inherited.
	/// </summary>
	public class CrmObjectsView: SqlTableBase
	{
		private static String GetLastWord(String source)
		{
			// With no dot, LastIndexOf gives -1 and the whole name is returned; "a.b.Name" gives
			// "Name".
			return source.Substring(source.LastIndexOf('.') + 1);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CrmObjectsView"/> class. 
		/// </summary>
		public CrmObjectsView(SQLLoginSettings settings):base(String.Empty, false, settings)
		{}

		/// <summary>
		/// Retrieves CRM objects form the view according to the provided query.
		/// </summary>
		/// <param name="fields">Reference to a fields array to retrieve.</param>
		/// <param name="query">Reference to a query string.</param>
		/// <returns>Reference to a list of retrieved records.</returns>
		public List<CRMFieldsEx> BulkRetrieve(CRMFieldsEx fields, String query)
		{
			var aoRecords = new List<CRMFieldsEx>();
			ReadData(query, delegate(SqlDataReader reader)
				{
					var values = new CRMFieldsEx(fields);
					for (var i = 0; i < values.Count; ++i)
					{
						// Composite fields have no column in the view and are set to an empty
						// string; every other field must exist in the reader as a column named by
						// its last CRM-name part.
						var value = !values.CheckFieldMask(i, QModules.Composite) ?
									reader[GetLastWord(values.GetCrmName(i))].ToString() : String.Empty;

						values.SetValue(i, value);
					}
					aoRecords.Add(values);
				});

			return aoRecords;
		}
		
		/// <summary>
		/// Gets number of records from the view according to the query base.
		/// </summary>
		/// <param name="objName">Entity name to query.</param>
		/// <param name="processInactive">Flag that indicates whether to process inactive records or not.</param>
		public Int32 GetCount(String objName, Boolean processInactive)
		{
			var sql = new StringBuilder();
			sql.Append("SELECT COUNT(*) ");
			sql.AppendFormat("FROM {0} ", objName);
			sql.Append("WHERE (1=1)");

			if (!processInactive)
				sql.Append(" AND (StateCode = 0)");

			// For customeraddress, only address numbers above 2 are counted; 1 and 2 are excluded.
			if (String.Compare(objName, "customeraddress", true) == 0)
				sql.Append(" AND (AddressNumber > 2)");

			return ReadDataScalar<Int32>(sql.ToString());
		}
		
		/// <summary>
		/// Gets count of entity records using it's name.
		/// </summary>
		/// <param name="objName">Reference to an entity name.</param>
		/// <returns>Integer value.</returns>
		public Int32 GetCount(String objName)
		{
			// This overload counts inactive records as well.
			return GetCount(objName, true);
		}



		/// <summary>
		/// Gets entity identifers according to the specified filter options.
		/// </summary>
		/// <param name="objName">Entity name to query.</param>
		/// <param name="idFieldName">Entity id field to use.</param>
		/// <param name="processInactive">Flag that indicates whether to process inactive records or not.</param>
		public List<String> GetIds(String objName, String idFieldName, Boolean processInactive)
		{
			var sql = new StringBuilder();
			sql.AppendFormat("SELECT {0} ", idFieldName);
			sql.AppendFormat("FROM {0} ", objName);
			sql.Append("WHERE (1=1)");

			if (!processInactive)
				sql.Append(" AND (StateCode = 0)");

			var sResult = new List<String>();
			ReadData(sql.ToString(), delegate(SqlDataReader dr)
				{
					sResult.Add(dr[idFieldName].ToString());
				});

			return sResult;
		}

		/// <summary>
		/// Gets entity identifers according to the specified filter options.
		/// </summary>
		/// <param name="objName">Entity name to query.</param>
		/// <param name="idFieldName">Entity id field to use.</param>
		public List<String> GetIds(String objName, String idFieldName)
		{
			// This overload includes inactive records.
			return GetIds(objName, idFieldName, true);
		}
	}
}
