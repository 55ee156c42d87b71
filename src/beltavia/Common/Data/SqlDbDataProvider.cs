/*
 * Static helpers that run a SQL text on a caller's SqlConnection, opening it themselves and
 * closing it again in a finally block. The connection must therefore be passed in closed. Opening
 * an already open SqlConnection throws, that error is wrapped, and the finally still closes the
 * caller's connection. Every failure leaves as a QSqlException built from the connection string
 * and the command text. A SqlException is passed whole; any other exception is passed only by its
 * message.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace beltavia.Common.Data
{
    /// <summary>
    /// Провайдер для работы с БД
    /// </summary>
    public class SqlDbDataProvider
    {
        /// <summary>
        /// Выполняет SQL-запрос на модификацию данных,
        /// т.е. INSERT INTO, UPDATE, DELETE FROM
        /// </summary>
        public static Int32 ModifyData(SqlConnection conn, string command)
        {
            try
            {
              SqlCommand sqlCommand = conn.CreateCommand();
              sqlCommand.CommandText = command;
              conn.Open();
              // ExecuteNonQuery returns the number of affected rows for INSERT, UPDATE and DELETE,
              // and -1 for other statements.
              return sqlCommand.ExecuteNonQuery();
            }
            catch (SqlException e)
            {
                throw new QSqlException(e, conn.ConnectionString, command);
            }
            catch (Exception e)
            {
                // Non-SQL failures, such as the InvalidOperationException from opening an open
                // connection, reach QSqlException only as their message text.
                throw new QSqlException(e.Message, conn.ConnectionString, command);
            }
            finally
            {
                // Runs on success and failure alike; the state test skips Close when Open never
                // succeeded.
                if (conn.State != ConnectionState.Closed)
                {
                    conn.Close();
                }
            }
        }
        /// <summary>
        /// Выполняет SQL-запрос на модификацию данных в транзакции,
        /// т.е. INSERT INTO, UPDATE, DELETE FROM
        /// </summary>
        public static Int32 ModifyDataTransaction(SqlConnection conn, string command)
        {
            // Stays null until BeginTransaction succeeds, which lets the catch blocks tell whether
            // there is anything to roll back.
            SqlTransaction trSqlTransaction = null;
            // A fresh GUID gives the transaction a unique name; its 32-digit form keeps within SQL
            // Server's limit of 32 characters on transaction names.
            System.Guid oGuid = System.Guid.NewGuid();
            string sTransactionName = oGuid.ToString("N");
            try
            {
                conn.Open();
                trSqlTransaction = conn.BeginTransaction(sTransactionName);

                SqlCommand sqlCommand = conn.CreateCommand();
                sqlCommand.CommandText = command;
                sqlCommand.Connection = conn;
                // A command on a connection with a pending local transaction must be given that
                // transaction, or ExecuteNonQuery throws.
                sqlCommand.Transaction = trSqlTransaction;

                Int32 iRetValue = sqlCommand.ExecuteNonQuery();
                trSqlTransaction.Commit();
                return iRetValue;
            }
            
            catch (SqlException e)
            {
                // A failing rollback is swallowed so that the error which caused the rollback is
                // the one rethrown; this also covers a Commit that throws.
                try
                {
                    if (trSqlTransaction != null)
                    {
                        trSqlTransaction.Rollback();
                    }
                }
                catch 
                { }

                throw new QSqlException(e, conn.ConnectionString, command);
            }
            
            catch (Exception e)
            {
                try
                {
                    if (trSqlTransaction != null)
                    {
                        trSqlTransaction.Rollback();
                    }
                } 
                catch
                { }

                throw new QSqlException(e.Message, conn.ConnectionString, command);
            }

            finally
            {
                // Closing a connection that still has an uncommitted transaction also rolls that
                // transaction back.
                if (conn.State != ConnectionState.Closed)
                {
                    conn.Close();
                }
            }
        }
        /// <summary>
        /// Выполняет SQL-запрос на выборку данных,
        /// т.е. SELECT
        /// </summary>
        public static Int32 ReadData(SqlConnection conn, string command, DataReadFunc func)
        {
            try
            {
                Int32 iNum = 0;
                SqlCommand sqlCommand = conn.CreateCommand();
                sqlCommand.CommandText = command;
                conn.Open();
                // Each row is handed to func while the reader sits on it, and rows are counted: a
                // result with three rows calls func three times and returns 3, an empty one
                // returns 0 without calling func. Only the first result set is read, and the
                // reader is disposed before the connection is closed.
                using (SqlDataReader sqlReader = sqlCommand.ExecuteReader())
                {
                    while (sqlReader.Read())
                    {
                        func(sqlReader);
                        ++iNum;
                    }
                }
                return iNum;
            }
            catch (SqlException e)
            {
                throw new QSqlException(e, conn.ConnectionString, command);
            }
            catch (Exception e)
            {
                throw new QSqlException(e.Message, conn.ConnectionString, command);
            }
            finally
            {
                if (conn.State != ConnectionState.Closed)
                {
                    conn.Close();
                }
            }
        }
        public static T ReadDataScalar<T>(SqlConnection conn, string command)
        {
            try
            {
                SqlCommand sqlCommand = conn.CreateCommand();
                sqlCommand.CommandText = command;
                conn.Open();
                // ExecuteScalar gives the first column of the first row, null when there are no
                // rows and DBNull.Value for SQL NULL; the cast unboxes, so T must match the boxed
                // type exactly (an INT column needs int, not long), and a mismatch or a null into
                // a value type throws and is wrapped below.
                return (T)sqlCommand.ExecuteScalar();
            }
            catch (Exception e)
            {
                if (e is SqlException)
                {
                    throw new QSqlException((SqlException)e, conn.ConnectionString, command);
                }
                throw new QSqlException(e.Message, conn.ConnectionString, command);
            }
            finally
            {
                if (conn.State != ConnectionState.Closed)
                {
                    conn.Close();
                }
            }

        }

    }
}
