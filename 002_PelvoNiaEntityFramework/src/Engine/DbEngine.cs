/*
 * Runs SQL text and stored procedures over one database connection and maps result rows to
 * objects. The constructor picks the connection: a SqlConnection built from a connection string
 * with pool limits appended, or a caller-supplied DbConnection when no string is available. Each
 * Execute method calls _checkStatus to open the connection, builds a command on the shared
 * _command field, binds parameters through DbParameter.SetParameter, logs the text to the console
 * and runs it. Failures are rethrown as DatabaseException through IsPoolRelatedException. Scalar
 * and non-query calls close the connection themselves, reader calls leave it open, and the
 * ToObject wrappers close it after mapping.
 */
using PelvoNia.EntityFramework.Parameters;
using PelvoNia.EntityFramework.TableDesign;

using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace PelvoNia.EntityFramework.Engine
{
    public class DbEngine
    {
        /// <summary>
        /// The single connection used by every call. Calls on one instance share it, and several of
        /// them close it when they finish, so calls must not overlap.
        /// </summary>
        public System.Data.Common.DbConnection? _connection;
        /// <summary>
        /// Reassigned by each Execute call and disposed when that call's using block ends, so it is
        /// valid only inside one call.
        /// </summary>
        DbCommand? _command;
        /// <summary>
        /// Copied from options.ConnectionTimeOut and applied as CommandTimeout to every command,
        /// including the ARITHABORT one.
        /// </summary>
        public int _connectionTimeOut;
        public DatabaseOptions? _options;
        public string? _connectionString;
        /// <summary>
        /// Throws DatabaseException on null options. A non-empty options.ConnectionString wins over
        /// ConnectionStringBuilder. options.Connection is used only when neither yields a non-empty
        /// string, and is then taken as is, without pool settings. When a string exists, a new
        /// SqlConnection is created and options.Connection is ignored.
        /// </summary>
        public DbEngine(DatabaseOptions options)
        {
            if (options == null) throw new DatabaseException("database option can not be null");
            _connectionString = string.IsNullOrEmpty(options.ConnectionString) ? ConnectionStringBuilder.BuildConnectionString(options.ConnectionStringBuilder) : options.ConnectionString;
            if (string.IsNullOrEmpty(_connectionString))
            {
                if (options.Connection == null) throw new DatabaseException("the connectionString can not be null or empty with null dbConnection. provide one out of the two");
                _connection = options.Connection;
            }else
            {
                _connection = new SqlConnection(appendPoolSize(_connectionString, options.MinPoolSize, options.MaxPoolSize));
            }
            _connectionTimeOut = options.ConnectionTimeOut;
            _options = options;
        }

        /// <summary>
        /// Appends pool limits and adds a separator only when needed. For example,
        /// "Server=s;Database=d" with min 1 and max 10 becomes "Server=s;Database=d; Max Pool Size=
        /// 10; Min Pool Size = 1". Trim affects only the check, so a trailing "; " is kept and no
        /// second semicolon is added.
        /// </summary>
        private string appendPoolSize(string connectionString, int minSize,int maxSize)
        {
            string poolSettings = $" Max Pool Size= {maxSize}; Min Pool Size = {minSize}";
            if (connectionString.Trim().EndsWith(";"))
            {
                connectionString += poolSettings;
            }
            else
            {
                connectionString = connectionString + ";"+poolSettings;
            }
            return connectionString;
        }

        /// <summary>
        /// Opens the connection only when it is not already Open, and skips a null connection
        /// without error. SET ARITHABORT ON is sent only when this call opens the connection, so an
        /// already-open connection does not get it again. The scalar, non-query and ToObject paths
        /// close the connection in finally, so the next call opens it afresh.
        /// </summary>
        public void _checkStatus(bool isArithAbortOn=false)
        {
            if (_connection != null)
            {
                if (_connection.State != ConnectionState.Open)
                {
                    _connection.Open();
                    if (isArithAbortOn)
                    {
                        using (var _arithAbort = _connection.CreateCommand())
                        {
                            _arithAbort.CommandTimeout = _connectionTimeOut;
                            _arithAbort.CommandText = "SET ARITHABORT ON ";
                            _arithAbort.CommandType = CommandType.Text;
                            Console.WriteLine(_arithAbort.CommandText);
                            _arithAbort.ExecuteNonQuery();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns any exception into a DatabaseException, which the caller throws. For a
        /// SqlException matching a fixed list of error numbers, or whose message contains
        /// "connection pool" (only together with one particular number), "broken" or
        /// "transport-level error", it clears this connection's pool and then all pools, and
        /// returns a generic message. Otherwise only the original message is carried over, not the
        /// exception type or stack.
        /// </summary>
        private DatabaseException IsPoolRelatedException (Exception exception)
        {
            if (exception is SqlException sqlexception)
            {

                bool isPoolRelated = (((sqlexception.Number == -2 && sqlexception.Message.Contains("connection pool")) || sqlexception.Message.Contains("broken") ||
                (sqlexception.Message.Contains("transport-level error")) || sqlexception.Number == 233) || sqlexception.Number == 10053 || sqlexception.Number == 10054) ||
                (sqlexception.Number == 64 || sqlexception.Number == 258 || sqlexception.Number == 10060);

                if (isPoolRelated)
                {
                    System.Data.SqlClient.SqlConnection.ClearPool(_connection as System.Data.SqlClient.SqlConnection);
                    System.Data.SqlClient.SqlConnection.ClearAllPools();

                    return new DatabaseException("Refresh the page to fix the pool logs");

                }
            }
            return new DatabaseException(exception.Message);
        }

        /// <summary>
        /// Returns the first column of the first row, or null when no row comes back. The
        /// connection is closed in finally on success and on failure.
        /// </summary>
        public async Task<object?> ExcuteScalar(string sql)
        {
            try
            {
                _checkStatus();
                using (_command = _connection.CreateCommand())
                {
                    _command.CommandTimeout = _connectionTimeOut;
                    _command.CommandText = sql;
                    _command.CommandType = CommandType.Text;
                    Console.WriteLine(sql);
                    return await _command.ExecuteScalarAsync();
                }
            }
            catch (Exception ex) { throw IsPoolRelatedException(ex); }
            finally
            {
                _connection.Close();
            }
        }

        /// <summary>
        /// Binds dbTable.Columns as parameters, passing isForInsert on to SetParameter, and returns
        /// the affected row count. dbTable is used without a null check, so a null one surfaces as
        /// a DatabaseException from the catch.
        /// </summary>
        public async Task<int> ExecuteNoQuery(string sql, DbTable dbTable, bool isForInsert = true)
        {
            try
            {
                _checkStatus();
                using (_command = _connection.CreateCommand())
                {
                    _command.CommandTimeout = _connectionTimeOut;
                    _command.CommandText = sql;
                    _command.CommandType = CommandType.Text;
                    PelvoNia.EntityFramework.Parameters.DbParameter.SetParameter(_command, dbTable.Columns, isForInsert);
                    Console.WriteLine(sql);
                    var result = await _command.ExecuteNonQueryAsync();
                    // Clearing runs only after a successful execution; on failure the catch and
                    // finally run instead.
                    _command.Parameters.Clear();
                    return result;
                }
            }
            catch (Exception ex) { throw IsPoolRelatedException(ex); }
            finally
            {
                _connection.Close();
            }
        }
        /// <summary>
        /// Same flow for a QueryTable; a null queryTable runs the SQL with no parameters bound.
        /// </summary>
        public async Task<int> ExecuteNoQuery(string sql, QueryTable queryTable)
        {
            try
            {
                _checkStatus();
                using (_command = _connection.CreateCommand())
                {
                    _command.CommandTimeout = _connectionTimeOut;
                    _command.CommandText = sql;
                    _command.CommandType = CommandType.Text;
                    if (queryTable != null)
                    {
                        PelvoNia.EntityFramework.Parameters.DbParameter.SetParameter(_command, queryTable);
                    }
        
                    Console.WriteLine(sql);
                    var result = await _command.ExecuteNonQueryAsync();
                    _command.Parameters.Clear();
                    return result;
                }
            }
            catch (Exception ex) { throw IsPoolRelatedException(ex); }
            finally
            {
                _connection.Close();
            }
        }
        /// <summary>
        /// Same flow with parameters taken from expression nodes; null nodes mean nothing is bound.
        /// </summary>
        public async Task<int> ExecuteNoQuery(string sql, IEnumerable<ExpressionNode> expressionNodes)
        {
            try
            {
                _checkStatus();
                using (_command = _connection.CreateCommand())
                {
                    _command.CommandTimeout = _connectionTimeOut;
                    _command.CommandText = sql;
                    _command.CommandType = CommandType.Text;
                    if (expressionNodes != null)
                    {
                        PelvoNia.EntityFramework.Parameters.DbParameter.SetParameter(_command, expressionNodes);
                    }

                    Console.WriteLine(sql);
                    var result = await _command.ExecuteNonQueryAsync();
                    _command.Parameters.Clear();
                    return result;
                }
            }
            catch (Exception ex) { throw IsPoolRelatedException(ex); }
            finally
            {
                _connection.Close();
            }
        }
        /// <summary>
        /// Runs a stored procedure by name. The name, not SQL text, goes into CommandText and to
        /// the console, and CommandType.StoredProcedure makes the provider call it directly.
        /// </summary>
        public async Task<int> ExecuteStoreProcedure(string storeProcedureName, IEnumerable<ExpressionNode> expressionNodes)
        {
            try
            {
                _checkStatus();
                using (_command = _connection.CreateCommand())
                {
                    _command.CommandTimeout = _connectionTimeOut;
                    _command.CommandText = storeProcedureName;
                    _command.CommandType = CommandType.StoredProcedure;
                    if (expressionNodes != null)
                    {
                        PelvoNia.EntityFramework.Parameters.DbParameter.SetParameter(_command, expressionNodes);
                    }

                    Console.WriteLine(storeProcedureName);
                    var result = await _command.ExecuteNonQueryAsync();
                    _command.Parameters.Clear();
                    return result;
                }
            }
            catch (Exception ex) { throw IsPoolRelatedException(ex); }
            finally
            {
                _connection.Close();
            }
        }

        /// <summary>
        /// Returns an open reader and has no finally block, so the connection stays open while the
        /// reader is consumed. The caller, or a ToObject wrapper, must close the connection
        /// afterwards.
        /// </summary>
        public async Task<DbDataReader?> ExecuteReader(string sql, QueryTable queryTable,bool isArithAbortOn=false)
        {
            try
            {
                _checkStatus();

                using (_command = _connection.CreateCommand())
                {
                    _command.CommandTimeout = _connectionTimeOut;
                    _command.CommandText = sql;
                    _command.CommandType = CommandType.Text;
                    if (queryTable != null)
                    { 
                        PelvoNia.EntityFramework.Parameters.DbParameter.SetParameter(_command, queryTable);
                    }

                    Console.WriteLine(sql);
                    var result = await _command.ExecuteReaderAsync();
                    _command.Parameters.Clear();
                    return result;
                }
            }catch (Exception ex) { throw IsPoolRelatedException(ex); }
        }
        /// <summary>
        /// Reader variant whose parameters come from expression nodes; null nodes mean no
        /// parameters. The connection is left open, as in the QueryTable overload.
        /// </summary>
        public async Task<DbDataReader?> ExecuteReader(string sql, IEnumerable<ExpressionNode> nodes, bool isArithAbortOn = false)
        {
            try
            {
                _checkStatus();

                using (_command = _connection.CreateCommand())
                {
                    _command.CommandTimeout = _connectionTimeOut;
                    _command.CommandText = sql;
                    _command.CommandType = CommandType.Text;
                    if (nodes != null)
                    {
                        PelvoNia.EntityFramework.Parameters.DbParameter.SetParameter(_command, nodes);
                    }

                    Console.WriteLine(sql);
                    var result = await _command.ExecuteReaderAsync();
                    _command.Parameters.Clear();
                    return result;
                }
            }
            catch (Exception ex) { throw IsPoolRelatedException(ex); }
        }
        /// <summary>
        /// Stored-procedure reader: the connection stays open for the returned reader, and
        /// parameters come from nodes when they are not null.
        /// </summary>
        public async Task<DbDataReader?> ExecuteStoreProcedureReader(string storeProcedure, IEnumerable<ExpressionNode> nodes, bool isArithAbortOn = false)
        {
            try
            {
                _checkStatus();

                using (_command = _connection.CreateCommand())
                {
                    _command.CommandTimeout = _connectionTimeOut;
                    _command.CommandText = storeProcedure;
                    _command.CommandType = CommandType.StoredProcedure;
                    if (nodes != null)
                    {
                        PelvoNia.EntityFramework.Parameters.DbParameter.SetParameter(_command, nodes);
                    }

                    Console.WriteLine(storeProcedure);
                    var result = await _command.ExecuteReaderAsync();
                    _command.Parameters.Clear();
                    return result;
                }
            }
            catch (Exception ex) { throw IsPoolRelatedException(ex); }
        }
        /// <summary>
        /// Parameterless reader variant: nothing is bound, so the SQL must be complete on its own.
        /// </summary>
        public async Task<DbDataReader?> ExecuteReader(string sql,bool isArithAbortOn = false)
        {
            try
            {
                _checkStatus();

                using (_command = _connection.CreateCommand())
                {
                    _command.CommandTimeout = _connectionTimeOut;
                    _command.CommandText = sql;
                    _command.CommandType = CommandType.Text;

                    Console.WriteLine(sql);
                    var result = await _command.ExecuteReaderAsync();
                    _command.Parameters.Clear();
                    return result;
                }
            }
            catch (Exception ex) { throw IsPoolRelatedException(ex); }
        }
        /// <summary>
        /// Synchronous wrapper. .Result blocks until ExecuteReader finishes, and the reader goes to
        /// DbReader.GetReader with a null second argument. The reader is disposed and the
        /// connection closed when this method returns. Any failure is rethrown as a new
        /// DatabaseException carrying ex.Message.
        /// </summary>
        public IEnumerable<T> ExecuteReaderToObject<T>(string sql, QueryTable queryTable,bool isArithAbortOn=false)
        {
            try
            {
                using (var result = this.ExecuteReader(sql, queryTable,isArithAbortOn).Result)
                {
                    var list = DbReader.GetReader<T>(result, null);
                    queryTable = null;
                    return list;
                } 
            }
            catch(Exception ex) { throw new DatabaseException(ex.Message); }
            finally { _connection.Close(); }
        }

        /// <summary>
        /// Same synchronous wrapper over the expression-node reader; the connection is closed in
        /// finally.
        /// </summary>
        public IEnumerable<T> ExecuteReaderToObject<T>(string sql, IEnumerable<ExpressionNode> nodes, bool isArithAbortOn = false)
        {
            try
            {
                using (var result = this.ExecuteReader(sql, nodes, isArithAbortOn).Result)
                {
                    return DbReader.GetReader<T>(result, null);
                }
            }
            catch (Exception ex) { throw new DatabaseException(ex.Message); }
            finally { _connection.Close(); }
        }
        /// <summary>
        /// Same wrapper over the stored-procedure reader, closing the connection once GetReader
        /// returns.
        /// </summary>
        public IEnumerable<T> ExecuteStoreProcedureReaderToObject<T>(string storeProcedure, IEnumerable<ExpressionNode> nodes, bool isArithAbortOn = false)
        {
            try
            {
                using (var result = this.ExecuteStoreProcedureReader(storeProcedure, nodes, isArithAbortOn).Result)
                {
                    return DbReader.GetReader<T>(result, null);
                }
            }
            catch (Exception ex) { throw new DatabaseException(ex.Message); }
            finally { _connection.Close(); }
        }

        /// <summary>
        /// Same wrapper for SQL with no parameters.
        /// </summary>
        public IEnumerable<T> ExecuteReaderToObject<T>(string sql, bool isArithAbortOn = false)
        {
            try
            {
                using (var result = this.ExecuteReader(sql, isArithAbortOn).Result)
                {
                    return DbReader.GetReader<T>(result, null);
                }
            }
            catch (Exception ex) { throw new DatabaseException(ex.Message); }
            finally { _connection.Close(); }
        }
    }
}
