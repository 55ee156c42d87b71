using System;
using System.Data.SqlClient;
using beltavia.Common.Log;

namespace beltavia.Common.Data
{
    /// <summary>
    /// Defines a base class for SQL database table.
    /// </summary>
    public abstract class SqlDbTableBase
    {
        #region Private members

        #region Members

        /// <summary>
        /// One lock guards the lazily created connection and makes every command on this instance
        /// run one at a time over that connection.
        /// </summary>
        private readonly object _coSyncObj;
        private readonly string _csName;
        private SqlConnection _oConnection;

        #endregion  // Members

        #endregion  // Private members

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="SqlDbTableBase"/> class.
        /// </summary>
        /// <param name="name">The name of the table.</param>
        protected SqlDbTableBase(string name)
        {
            _csName = name;
            _coSyncObj = new object();
        }

        #endregion  // Construction

        #region Events

        /// <summary>
        /// Occurs when SQL command executed.
        /// </summary>
        public event SqlEventProcessHandler SqlEventProcessed;

        #endregion  // Events

        #region Public methods

        /// <summary>
        /// Gets the records count.
        /// </summary>
        /// <returns>The count of records in the table.</returns>
        public virtual long GetRecordsCount()
        {
            return GetRecordsCount(string.Empty);
        }

        #endregion  // Public methods

        #region Protected properties

        /// <summary>
        /// Gets the SQL connection for this instance.
        /// </summary>
        protected SqlConnection Connection
        {
            get
            {
                lock (_coSyncObj)
                {
                    // The connection is created once and reused. If creation throws, the field
                    // stays null and the next access tries again. Monitor locks are reentrant, so
                    // the command methods can read this property while already holding the same
                    // lock.
                    _oConnection = _oConnection ?? InitializeConnectionRequest();
                    return _oConnection;
                }
            }
        }

        #endregion  // Protected properties

        #region Public properties

        /// <summary>
        /// Gets the name of this instance.
        /// </summary>
        public string Name
        {
            get { return _csName; }
        }

        #endregion  // Public properties

        #region Private methods

        /// <summary>
        /// Fires the on command processed.
        /// </summary>
        /// <param name="method">The method.</param>
        /// <param name="command">The command.</param>
        /// <param name="recordsProcessed">The records processed.</param>
        /// <param name="ex">Exception object</param>
        private void FireOnCommandProcessed(string method, string command, int recordsProcessed, Exception ex)
        {
            // Handler exceptions are swallowed so a listener cannot change the outcome of the
            // command being reported.
            try
            {
                if (SqlEventProcessed != null)
                {
                    var args = new SqlEventProcessArgs();
                    args.ConnectionString = Connection.ConnectionString;
                    args.EventType = SqlEventType.ExecuteCommand;
                    args.Exception = ex;
                    args.MethodName = method;
                    args.RecordsProcessed = recordsProcessed;
                    args.SqlCommand = command;
                    SqlEventProcessed(this, args);
                }
            }
            catch
            {
                // nothing to do
            }
        }

        /// <summary>
        /// Fires the on connection initializing.
        /// </summary>
        /// <param name="connString">The string.</param>
        /// <param name="ex">Exception object</param>
        private void FireOnConnectionInitializing(string connString, Exception ex)
        {
            try
            {
                if (SqlEventProcessed != null)
                {
                    var args = new SqlEventProcessArgs();
                    args.ConnectionString = connString;
                    args.EventType = SqlEventType.InitializeConnection;
                    args.Exception = ex;
                    SqlEventProcessed(this, args);
                }
            }
            catch
            {
                // nothing to do
            }
        }

        /// <summary>
        /// Initialize the connection database request.
        /// </summary>
        /// <returns>Returns the aquired connection.</returns>
        private SqlConnection InitializeConnectionRequest()
        {
            try
            {
                SqlConnection currConnection = OnInitializeConnectionRequest();
                // Listeners hear of success with the new connection string. On failure they get an
                // empty string and the exception, which is then rethrown unchanged.
                FireOnConnectionInitializing(currConnection.ConnectionString, null);
                return currConnection;
            }
            catch (Exception ex)
            {
                FireOnConnectionInitializing(string.Empty, ex);
                throw;
            }
        }

        #endregion  // Private methods

        #region Protected abstract methods

        /// <summary>
        /// Initalizes the connection to SQL database.
        /// </summary>
        /// <returns>Returns the successfully connected SqlConnection object.</returns>
        protected abstract SqlConnection OnInitializeConnectionRequest();

        #endregion   // Protected abstract methods

        #region Protected methods

        /// <summary>
        /// Gets the records count.
        /// </summary>
        /// <param name="filter">The filter string.</param>
        /// <returns>The count of records matching the filter in the table.</returns>
        protected int GetRecordsCount(string filter)
        {
            // Name and filter go into the statement text as given, so filter must be a complete
            // SQL condition. The parentheses keep any OR inside it grouped as one term.
            string sQuery
                = string.IsNullOrEmpty(filter)
                      ? string.Format("SELECT COUNT(*) FROM {0}", Name)
                      : string.Format("SELECT COUNT(*) FROM {0} WHERE ({1})", Name, filter);
            // COUNT(*) yields an int on SQL Server, hence int here; the public overload widens it
            // to long.
            return ReadDataScalar<int>(sQuery);
        }

        /// <summary>
        /// Modifies the data in the database.
        /// </summary>
        /// <param name="command">The SQL command.</param>
        /// <returns>Returns the records affected.</returns>
        protected int ModifyData(string command)
        {
            // The lock is held through the provider call and the event. Handlers therefore run
            // while it is held, and further commands on this instance wait.
            lock (_coSyncObj)
            {
                try
                {
                    int processed = SqlDbDataProvider.ModifyData(Connection, command);
                    FireOnCommandProcessed("ModifyData", command, processed, null);
                    return processed;
                }
                catch (QSqlException ex)
                {
                    FireOnCommandProcessed("ModifyData", command, 0, ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Modifies the data in the database as transaction.
        /// </summary>
        /// <param name="command">The SQL command.</param>
        /// <returns>Returns the records affected.</returns>
        protected int ModifyDataTransaction(string command)
        {
            lock (_coSyncObj)
            {
                try
                {
                    int processed = SqlDbDataProvider.ModifyDataTransaction(Connection, command);
                    FireOnCommandProcessed("ModifyDataTransaction", command, processed, null);
                    return processed;
                }
                catch (QSqlException ex)
                {
                    FireOnCommandProcessed("ModifyDataTransaction", command, 0, ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Reads the data from the database.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="func">The callback function.</param>
        /// <returns>Returns the records copied.</returns>
        protected int ReadData(string command, DataReadFunc func)
        {
            lock (_coSyncObj)
            {
                try
                {
                    int copied = SqlDbDataProvider.ReadData(Connection, command, func);
                    FireOnCommandProcessed("ReadData", command, copied, null);
                    return copied;
                }
                catch (QSqlException ex)
                {
                    FireOnCommandProcessed("ReadData", command, 0, ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Reads the data from the database.
        /// </summary>
        /// <typeparam name="T">The return type.</typeparam>
        /// <param name="command">The command to execute.</param>
        /// <returns>Returns the value returned by execution of the given command.</returns>
        protected T ReadDataScalar<T>(string command)
        {
            lock (_coSyncObj)
            {
                try
                {
                    T returnValue = SqlDbDataProvider.ReadDataScalar<T>(Connection, command);
                    // Scalar reads are reported under the name "ReadData" with a count of 1.
                    FireOnCommandProcessed("ReadData", command, 1, null);
                    return returnValue;
                }
                catch (QSqlException ex)
                {
                    FireOnCommandProcessed("ReadData", command, 0, ex);
                    throw;
                }
            }
        }
        #endregion  // Protected methods
    }
}
