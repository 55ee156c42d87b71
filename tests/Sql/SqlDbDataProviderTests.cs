/*
 * Runs SqlDbDataProvider's static helpers ModifyData, ReadData, ReadDataScalar and
 * ModifyDataTransaction against the SQL server fixture, giving each a new unopened connection from
 * Q. Insert, Select and Delete act on one fixed DelayedDelete row, and each test that inserts it
 * deletes it again, so the table is back as found. Failures surface as QSqlException, and the
 * connection is closed afterwards.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using beltavia.Common.Data;
using Xunit;

namespace beltavia.Tests.Sql
{
    [Collection("SqlServer")]
    public class SqlDbDataProviderTests
    {
        /// <summary>
        /// All three statements use the same ObjectId, so Select and Delete see exactly the row
        /// Insert adds.
        /// </summary>
        private const string Insert = "INSERT INTO DelayedDelete (ObjectId, ObjectName) VALUES ('{E0000000-0000-0000-0000-000000000001}', 'lead')";
        private const string Select = "SELECT ObjectName FROM DelayedDelete WHERE (ObjectId = '{E0000000-0000-0000-0000-000000000001}')";
        private const string Delete = "DELETE FROM DelayedDelete WHERE (ObjectId = '{E0000000-0000-0000-0000-000000000001}')";
        private readonly SqlServerFixture _server;

        public SqlDbDataProviderTests(SqlServerFixture server) { _server = server; }

        /// <summary>
        /// A new connection for each call, since the helpers close the connection they are given.
        /// </summary>
        private SqlConnection Q() { return new SqlConnection(_server.Settings.GetQConnString()); }

        [Fact]
        public void ModifyData_and_ReadData_round_trip_and_close_the_connection()
        {
            var conn = Q();
            Assert.Equal(1, SqlDbDataProvider.ModifyData(conn, Insert));
            // ModifyData returns the affected row count and leaves the connection closed.
            Assert.Equal(ConnectionState.Closed, conn.State);
            var names = new List<string>();
            // ReadData calls the callback once per row and returns the number of rows.
            Assert.Equal(1, SqlDbDataProvider.ReadData(Q(), Select, r => names.Add((string)r["ObjectName"])));
            Assert.Equal(new[] { "lead" }, names);
            Assert.Equal(1, SqlDbDataProvider.ModifyData(Q(), Delete));
            Assert.Equal(0, SqlDbDataProvider.ReadData(Q(), Select, r => names.Add("again")));
        }

        [Fact]
        public void ReadDataScalar_counts_and_fails_on_no_row()
        {
            // The fixture's Import table holds two rows.
            Assert.Equal(2, SqlDbDataProvider.ReadDataScalar<int>(Q(), "SELECT COUNT(*) FROM Import"));
            var e = Assert.Throws<QSqlException>(() => SqlDbDataProvider.ReadDataScalar<int>(Q(), Select));
            // With no row there is no server error, so the exception carries a null SqlException.
            Assert.Null(e.SqlException);
        }

        [Fact]
        public void ModifyDataTransaction_commits_under_a_valid_transaction_name()
        {
            // SQL Server takes transaction names of at most 32 characters.
            Assert.Equal(1, SqlDbDataProvider.ModifyDataTransaction(Q(), Insert));
            // Reading the row on a separate connection shows the transaction was committed.
            Assert.Equal(1, SqlDbDataProvider.ReadData(Q(), Select, r => { }));
            Assert.Equal(1, SqlDbDataProvider.ModifyDataTransaction(Q(), Delete));
        }

        [Fact]
        public void Errors_come_as_QSqlException()
        {
            var e = Assert.Throws<QSqlException>(() => SqlDbDataProvider.ModifyData(Q(), "DELETE FROM NoSuchTable"));
            // The server's error number is kept on the wrapped SqlException.
            Assert.Equal(208, e.SqlException.Number);
            var open = Q();
            // Passing an already open connection makes the call fail. Afterwards the connection is
            // closed, even though the caller opened it.
            open.Open();
            Assert.Throws<QSqlException>(() => SqlDbDataProvider.ReadDataScalar<int>(open, "SELECT COUNT(*) FROM Import"));
            Assert.Equal(ConnectionState.Closed, open.State);
        }
    }
}
