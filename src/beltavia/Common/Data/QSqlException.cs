/*
 * Exception for failed SQL work that keeps the connection string and the query text next to the
 * generic message, the details and code 1537 from its base.
 */
namespace beltavia.Common.Data
{
	using System.Data.SqlTypes;
	using System.Data.SqlClient;

	// --------------------------------------------------------------------------

	/// <summary>
	/// Generick SQL error exceptions
	/// </summary>
	public class QSqlException : QGenericException
	{
		private readonly string _sConnString;
		private readonly string _sQuery;

		private readonly SqlException _oInnerException;

		/// <summary>
		/// inner must not be null, because its Message becomes the details; it is kept only in the
		/// SqlException property and is not passed on as the base InnerException.
		/// </summary>
		public QSqlException(SqlException inner, string connString, string query)
			: base("Unable to process SQL query", inner.Message,
				 1537)
		{
			_sConnString = connString;
			_oInnerException = inner;

			_sQuery = query;
		}

		public QSqlException(string description, string connString, string query)
			: base("Unable to process SQL query", description,
				 1537)
		{
			_sConnString = connString;
			_oInnerException = null;

			_sQuery = query;
		}

		public string ConnString
		{
			get { return _sConnString; }
		}

		public SqlException SqlException
		{
			get { return _oInnerException; }
		}

		public string SqlQuery
		{
			get { return _sQuery; }
		}
	}

	// --------------------------------------------------------------------------
}
