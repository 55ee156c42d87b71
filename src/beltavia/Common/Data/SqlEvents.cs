namespace beltavia.Common.Data
{
	using System;
	using System.Data.SqlClient;

	// --------------------------------------------------------------------------

	/// <summary>
	/// Reads the current row of an open reader
	/// </summary>
	public delegate void DataReadFunc(SqlDataReader reader);

	public delegate void SqlEventProcessHandler(object sender, SqlEventProcessArgs e);

	public enum SqlEventType
	{
		ExecuteCommand,
		InitializeConnection
	}

	/// <summary>
	/// Describes an executed SQL command or an initialized connection
	/// </summary>
	public class SqlEventProcessArgs : EventArgs
	{
		public string ConnectionString { get; set; }
		public SqlEventType EventType { get; set; }
		public Exception Exception { get; set; }
		public string MethodName { get; set; }
		public int RecordsProcessed { get; set; }
		public string SqlCommand { get; set; }
	}
}
