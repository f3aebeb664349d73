// Stand-in for Microsoft.ApplicationBlocks.Data (SqlHelper, SqlHelperParameterCache), which no
// package registry serves. Written for this project from how the DAL calls it: only the overloads
// the DAL uses, each handing on to System.Data.SqlClient.
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Data.SqlClient;
using System.Transactions;

namespace Microsoft.ApplicationBlocks.Data
{
    /// <summary>
    /// Runs commands through System.Data.SqlClient. A call given a connection string opens and
    /// closes its own connection; one given a connection opens it when closed and closes it again
    /// (a reader when it is closed); one given a transaction runs on the transaction's connection.
    /// </summary>
    public static class SqlHelper
    {
        private static SqlCommand CreateCommand(SqlConnection connection, SqlTransaction transaction, CommandType commandType, string commandText, SqlParameter[] commandParameters)
        {
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
            }
            SqlCommand command = new SqlCommand(commandText, connection, transaction);
            command.CommandType = commandType;
            if (commandParameters != null)
            {
                foreach (SqlParameter parameter in commandParameters)
                {
                    if (parameter == null)
                    {
                        continue;
                    }
                    if ((parameter.Direction == ParameterDirection.Input || parameter.Direction == ParameterDirection.InputOutput) && parameter.Value == null)
                    {
                        parameter.Value = DBNull.Value;
                    }
                    command.Parameters.Add(parameter);
                }
            }
            return command;
        }

        /// <summary>
        /// Fills a procedure's discovered parameters with the values in order and returns them.
        /// </summary>
        private static SqlParameter[] AssignValues(SqlParameter[] commandParameters, object[] parameterValues)
        {
            if (commandParameters.Length != parameterValues.Length)
            {
                throw new ArgumentException("Parameter count does not match Parameter Value count.");
            }
            for (int i = 0; i < commandParameters.Length; i++)
            {
                object value = parameterValues[i];
                commandParameters[i].Value = value is IDbDataParameter dataParameter ? dataParameter.Value : value ?? DBNull.Value;
            }
            return commandParameters;
        }

        /// <summary>
        /// Runs the command and detaches its parameters; a connection it had to open is closed again.
        /// </summary>
        private static T Run<T>(SqlConnection connection, SqlTransaction transaction, CommandType commandType, string commandText, SqlParameter[] commandParameters, Func<SqlCommand, T> execute)
        {
            bool mustClose = connection.State != ConnectionState.Open;
            try
            {
                using (SqlCommand command = CreateCommand(connection, transaction, commandType, commandText, commandParameters))
                {
                    T result = execute(command);
                    command.Parameters.Clear();
                    return result;
                }
            }
            finally
            {
                if (mustClose)
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// A reader on a connection it had to open closes that connection when it is closed; its
        /// parameters stay attached while any of them is an output, to be read after the reader.
        /// </summary>
        private static SqlDataReader Reader(SqlConnection connection, SqlTransaction transaction, CommandType commandType, string commandText, SqlParameter[] commandParameters)
        {
            CommandBehavior behavior = connection.State == ConnectionState.Open ? CommandBehavior.Default : CommandBehavior.CloseConnection;
            SqlCommand command = CreateCommand(connection, transaction, commandType, commandText, commandParameters);
            SqlDataReader reader = command.ExecuteReader(behavior);
            bool canClear = true;
            foreach (SqlParameter parameter in command.Parameters)
            {
                canClear &= parameter.Direction == ParameterDirection.Input;
            }
            if (canClear)
            {
                command.Parameters.Clear();
            }
            return reader;
        }

        private static T Run<T>(string connectionString, CommandType commandType, string commandText, SqlParameter[] commandParameters, Func<SqlCommand, T> execute)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                return Run(connection, null, commandType, commandText, commandParameters, execute);
            }
        }

        private static DataSet Fill(SqlCommand command)
        {
            DataSet dataSet = new DataSet();
            using (SqlDataAdapter adapter = new SqlDataAdapter(command))
            {
                adapter.Fill(dataSet);
            }
            return dataSet;
        }

        public static int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            return Run(connectionString, commandType, commandText, commandParameters, c => c.ExecuteNonQuery());
        }

        public static int ExecuteNonQuery(string connectionString, string spName, params object[] parameterValues)
        {
            return ExecuteNonQuery(connectionString, CommandType.StoredProcedure, spName, AssignValues(SqlHelperParameterCache.GetSpParameterSet(connectionString, spName), parameterValues));
        }

        public static int ExecuteNonQuery(SqlConnection connection, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            return Run(connection, null, commandType, commandText, commandParameters, c => c.ExecuteNonQuery());
        }

        public static int ExecuteNonQuery(SqlTransaction transaction, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            return Run(transaction.Connection, transaction, commandType, commandText, commandParameters, c => c.ExecuteNonQuery());
        }

        public static int ExecuteNonQuery(SqlTransaction transaction, string spName, params object[] parameterValues)
        {
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(transaction.Connection, spName);
            return ExecuteNonQuery(transaction, CommandType.StoredProcedure, spName, AssignValues(parameters, parameterValues));
        }

        public static DataSet ExecuteDataset(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            return Run(connectionString, commandType, commandText, commandParameters, Fill);
        }

        public static DataSet ExecuteDataset(string connectionString, string spName, params object[] parameterValues)
        {
            return ExecuteDataset(connectionString, CommandType.StoredProcedure, spName, AssignValues(SqlHelperParameterCache.GetSpParameterSet(connectionString, spName), parameterValues));
        }

        public static DataSet ExecuteDataset(SqlConnection connection, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            return Run(connection, null, commandType, commandText, commandParameters, Fill);
        }

        public static DataSet ExecuteDataset(SqlTransaction transaction, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            return Run(transaction.Connection, transaction, commandType, commandText, commandParameters, Fill);
        }

        /// <summary>
        /// The reader owns the connection it opened: closing the reader closes it.
        /// </summary>
        public static SqlDataReader ExecuteReader(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            SqlConnection connection = new SqlConnection(connectionString);
            try
            {
                return Reader(connection, null, commandType, commandText, commandParameters);
            }
            catch
            {
                connection.Dispose();
                throw;
            }
        }

        public static SqlDataReader ExecuteReader(SqlConnection connection, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            return Reader(connection, null, commandType, commandText, commandParameters);
        }

        public static object ExecuteScalar(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            return Run(connectionString, commandType, commandText, commandParameters, c => c.ExecuteScalar());
        }

        public static object ExecuteScalar(SqlConnection connection, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            return Run(connection, null, commandType, commandText, commandParameters, c => c.ExecuteScalar());
        }

        public static object ExecuteScalar(SqlTransaction transaction, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            return Run(transaction.Connection, transaction, commandType, commandText, commandParameters, c => c.ExecuteScalar());
        }
    }

    /// <summary>
    /// Caches the parameters of stored procedures, asked of the server once per connection string
    /// and procedure, and hands out copies so that callers may fill them freely.
    /// </summary>
    public static class SqlHelperParameterCache
    {
        private static readonly ConcurrentDictionary<string, SqlParameter[]> cache = new ConcurrentDictionary<string, SqlParameter[]>();

        private static SqlParameter[] Clone(SqlParameter[] original)
        {
            SqlParameter[] copy = new SqlParameter[original.Length];
            for (int i = 0; i < original.Length; i++)
            {
                copy[i] = (SqlParameter)((ICloneable)original[i]).Clone();
            }
            return copy;
        }

        /// <summary>
        /// Asks outside any ambient transaction: the parameter list is the server's metadata, not
        /// part of the caller's work, and a second connection enlisted beside the caller's would
        /// need a distributed transaction.
        /// </summary>
        private static SqlParameter[] Discover(SqlConnection connection, string spName, bool includeReturnValueParameter)
        {
            using (new TransactionScope(TransactionScopeOption.Suppress))
            using (connection)
            using (SqlCommand command = new SqlCommand(spName, connection))
            {
                command.CommandType = CommandType.StoredProcedure;
                connection.Open();
                SqlCommandBuilder.DeriveParameters(command);
                if (!includeReturnValueParameter && command.Parameters.Count > 0 && command.Parameters[0].Direction == ParameterDirection.ReturnValue)
                {
                    command.Parameters.RemoveAt(0);
                }
                SqlParameter[] parameters = new SqlParameter[command.Parameters.Count];
                command.Parameters.CopyTo(parameters, 0);
                command.Parameters.Clear();
                foreach (SqlParameter parameter in parameters)
                {
                    parameter.Value = DBNull.Value;
                }
                return parameters;
            }
        }

        public static SqlParameter[] GetSpParameterSet(string connectionString, string spName)
        {
            return GetSpParameterSet(connectionString, spName, false);
        }

        public static SqlParameter[] GetSpParameterSet(string connectionString, string spName, bool includeReturnValueParameter)
        {
            string key = connectionString + ":" + spName + (includeReturnValueParameter ? ":include ReturnValue Parameter" : "");
            return Clone(cache.GetOrAdd(key, k => Discover(new SqlConnection(connectionString), spName, includeReturnValueParameter)));
        }

        /// <summary>
        /// For a connection in use (a transaction's): asks over a copy of it, which keeps the
        /// credentials the open connection no longer shows.
        /// </summary>
        internal static SqlParameter[] GetSpParameterSet(SqlConnection connection, string spName)
        {
            return Clone(cache.GetOrAdd(connection.ConnectionString + ":" + spName, k => Discover((SqlConnection)((ICloneable)connection).Clone(), spName, false)));
        }

        /// <summary>
        /// What was cached under the connection string and command text, as copies; null when
        /// nothing was.
        /// </summary>
        public static SqlParameter[] GetCachedParameterSet(string connectionString, string commandText)
        {
            SqlParameter[] cached;
            return cache.TryGetValue(connectionString + ":" + commandText, out cached) ? Clone(cached) : null;
        }
    }
}
