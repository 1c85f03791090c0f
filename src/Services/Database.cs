/*
 * Wraps one shared ADO.NET connection, OleDb for an Access file or SqlClient for SQL Server, and
 * runs SQL text through it as non-queries, scalars, readers or filled DataSets. Each public
 * Execute or Fill overload takes plain values. It renames each ? to @ParameterN when the target is
 * SQL Server, makes one provider parameter per value and converts the values. The private overload
 * then checks its inputs and calls PrepareCommand, which opens the connection, rewrites the text
 * through the cached translator GetSQLString and attaches the parameters. Afterwards
 * CloseConnections closes the connection unless a transaction from BeginTransaction is open or the
 * target is Access.
 */
#define TRACE

using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using System.Collections;
using RenbeTor.Helpers;
using RenbeTor;

namespace RenbeTor.Services
{
    /// <summary>
    /// All state lives per instance: the connection made once in each constructor, the transaction
    /// flag and transaction, the placeholder counter and the translated-SQL cache. Nothing here is
    /// locked, so calls on one instance all share that state.
    /// </summary>
    public class Database
    {
        // Private Fields
        private DatabaseType m_DatabaseType;
        /// <summary>
        /// The server name, user name, password and database name fields feed only
        /// GetConnectionString, and only for SQL Server; the Access path ignores them.
        /// </summary>
        private string m_serverName;
        private string m_databaseName;
        private string m_userName;
        private string m_userPassword;
        /// <summary>
        /// When false, BeginTransaction, CommitTransaction and RollBackTransaction return at once,
        /// and every command runs on its own outside any transaction.
        /// </summary>
        private bool m_UseTransactions = true;
        /// <summary>
        /// Gates both the lookup in htSQL and the store into it inside GetSQLString. The
        /// ExecuteNonQuerySpecial overloads clear it for the length of their call and set it back
        /// to true afterwards.
        /// </summary>
        private bool cacheQuery = true;
        // Data Members
        #region Data Members
        string m_databasePath;
        /// <summary>
        /// Running placeholder number shared by PrepareParameterStrings, which resets it to zero
        /// for each statement, and ParameterValue, which increments it before each name it builds.
        /// </summary>
        int paramPosition;
        /// <summary>
        /// True between a successful BeginTransaction and the next Commit or Rollback. While it is
        /// set, PrepareCommand enlists commands in the transaction, CloseConnections leaves the
        /// connection open and ExecuteReader omits CloseConnection. OpenConnection also refuses to
        /// reopen a closed connection while it is set.
        /// </summary>
        bool setTransaction;
        IDbTransaction transaction;
        /// <summary>
        /// Maps the raw command text given to GetSQLString to its rewritten form for this instance;
        /// this class adds entries and never removes them.
        /// </summary>
        Hashtable htSQL = new Hashtable();
        /// <summary>
        /// Only stored and returned through the Log property; nothing else in this class reads it.
        /// </summary>
        bool m_Log;
        /// <summary>
        /// The single connection used by every command on this instance. It is created in the
        /// constructor and never replaced; PatchConnectionString alters its connection string in
        /// place.
        /// </summary>
        IDbConnection connection;
        /// <summary>
        /// Static, so one value set through CommandTimeOut applies to every instance at once. Zero,
        /// the default, leaves each command's provider timeout untouched.
        /// </summary>
        static int _commandTimeOut;
        /// <summary>
        /// Prefix that makes PrepareCommand skip GetSQLString. Text that starts with it, in any
        /// letter case, loses the prefix and the one character after it and runs exactly as
        /// written. For example, "direct SELECT 1" runs as "SELECT 1".
        /// </summary>
        private string directExecutionDirective = "direct";
        /// <summary>
        /// <para>Initializes a new instance of the <see cref="Telbebex.Framework.Core.Database" /> 
        /// class using SQL Server.</para>
        /// </summary>
        /// <param name="serverName">SQL Server name</param>
        /// <param name="userName">SQL Server user name</param>
        /// <param name="userPassword">SQL Server user password</param>
        /// <param name="databaseName">SQL Server database name</param>
        public Database(string serverName, string userName, string userPassword, string databaseName, DatabaseType dbType)
        {
            m_serverName = serverName;
            m_userName = userName;
            m_userPassword = userPassword;
            m_databaseName = databaseName;
            m_DatabaseType = dbType;
            // GetConnection reads the fields just assigned, so it must stay last; it only creates
            // the connection object, and the first command or TestConnection opens it. For
            // MSSqlServer, an empty server, database, user or password makes this constructor
            // throw NullReferenceException naming that value. Any other type needs a database
            // path, which this constructor leaves null, so it throws naming DatabasePath.
            connection = GetConnection();
        }
        /// <summary>
        /// <para>Initializes a new instance of the <see cref="Telbebex.Framework.Core.Database" /> 
        /// class using a Microsoft Access database file.</para>
        /// </summary>
        /// <param name="databasePath">Database file path</param>
        public Database(string databasePath)
        {
            m_databasePath = databasePath;

            m_DatabaseType = DatabaseType.MSAccess;
            // The path is checked while the connection string is built, so a null or empty path
            // throws NullReferenceException during construction rather than at the first command.
            connection = GetConnection();
        }

        /// <summary>
        /// Gets or sets SQL execution mode
        /// </summary>
        public bool UseTransactions
        {
            get
            {
                return m_UseTransactions;
            }
            set
            {
                // Turning this off while a transaction is open makes CommitTransaction and
                // RollBackTransaction return without acting, so that transaction stays pending on
                // the connection.
                m_UseTransactions = value;
            }
        }

        /// <summary>
        /// Gets or sets the log flag
        /// </summary>
        public bool Log
        {
            get
            {
                return m_Log;
            }
            set
            {
                m_Log = value;
            }
        }
        /// <summary>
        /// Gets database type
        /// </summary>
        public DatabaseType DatabaseType
        {
            get
            {
                return m_DatabaseType;
            }
        }

        /// <summary>
        /// Gets database path
        /// </summary>
        public string DatabasePath
        {
            get
            {
                return m_databasePath;
            }
        }


        /// <summary>
        /// Gets server name
        /// </summary>
        public string ServerName
        {
            get
            {
                return m_serverName;
            }
        }

        /// <summary>
        /// Gets user name
        /// </summary>
        public string UserName
        {
            get
            {
                return m_userName;
            }
        }

        /// <summary>
        /// Gets user password
        /// </summary>
        public string UserPassword
        {
            get
            {
                return m_userPassword;
            }
        }

        /// <summary>
        /// Gets database name
        /// </summary>
        public string DatabaseName
        {
            get
            {
                return m_databaseName;
            }
        }

        /// <summary>
        /// Sets the time to wait while trying to execute a command, before terminating the attempt and generating an error.
        /// </summary>
        public static int CommandTimeOut
        {
            // Setter only, with no getter. PrepareCommand copies the value onto each command only
            // when it is non-zero.
            set { _commandTimeOut = value; }
        }

        /// <summary>
        /// Gets a valid connection to the database server
        /// </summary>
        /// <returns>Returns the connection respectively to the database type</returns>
        private IDbConnection GetConnection()
        {
            // The connection string is built first, so the field checks in GetConnectionString
            // throw before any provider object exists.
            string connectionString = GetConnectionString();
            IDbConnection connection = null;

            // Any DatabaseType other than MSSqlServer gets an OleDbConnection. GetCommand,
            // GetDataAdapter and GetParameter split the same way, and GetDataAdapter casts the
            // command to the matching provider class, so all four switches must stay in step.
            switch (m_DatabaseType)
            {
                case DatabaseType.MSAccess:
                    connection = new OleDbConnection(connectionString);
                    break;
                case DatabaseType.MSSqlServer:
                    connection = new SqlConnection(connectionString);
                    break;
                default:
                    connection = new OleDbConnection(connectionString);
                    break;
            }

            return connection;
        }

        /// <summary>
        /// Gets a valid connection to the database server
        /// </summary>
        /// <param name="serverName"></param>
        /// <param name="userName"></param>
        /// <param name="userPassword"></param>
        /// <param name="databaseName"></param>
        /// <returns></returns>
        private IDbConnection GetConnection(string serverName, string userName, string userPassword, string databaseName)
        {
            // Overwrites the stored connection values before building, so the properties report
            // the new values. The returned connection is not assigned to the connection field that
            // every command uses.
            m_serverName = serverName;
            m_userName = userName;
            m_userPassword = userPassword;
            m_databaseName = databaseName;

            return GetConnection();
        }
        /// <summary>
        /// Opens the connection to the server
        /// </summary>
        private void OpenConnection()
        {
            // An already open connection is reused as it is.
            if (connection.State != ConnectionState.Open)
            {
                // A closed connection while a transaction is marked active cannot carry that
                // transaction any more. The method throws rather than open a new session that the
                // stored transaction does not belong to.
                if (setTransaction)
                {
                    throw new Exception("Network transaction error!");
                }
                connection.Open();
            }
        }

        /// <summary>
        /// Gets cennection string
        /// </summary>
        /// <returns></returns>
        private string GetConnectionString()
        {
            string connectionString;

            switch (m_DatabaseType)
            {
                case DatabaseType.MSAccess:
                    // Access needs only a file path. The path is appended after the fixed Jet
                    // provider settings as the final Data Source key.
                    if (string.IsNullOrEmpty(m_databasePath))
                    {
                        throw new NullReferenceException("DatabasePath");
                    }

                    connectionString = @"Provider=Microsoft.Jet.OLEDB.4.0;User ID=Admin;Mode=Share Deny None; 
                                    Jet OLEDB:Engine Type=3; 
                                    Jet OLEDB:Database Locking Mode=0;
                                    Jet OLEDB:Global Partial Bulk Ops=2;
                                    Jet OLEDB:Global Bulk Transactions=1;
                                    Jet OLEDB:Create System Database=False;
                                    Jet OLEDB:Encrypt Database=False;
                                    Jet OLEDB:Don't Copy Locale on Compact=False;
                                    Jet OLEDB:Compact Without Replica Repair=False;
                                    Jet OLEDB:Database Password=YOUR_DB_PASSWORD;
                                    Jet OLEDB:SFP=False;Data Source=" + m_databasePath;
                    break;
                case DatabaseType.MSSqlServer:
                    // SQL Server needs all four values. They are checked in this order, and the
                    // first missing one throws NullReferenceException carrying its name.
                    if (string.IsNullOrEmpty(m_serverName))
                    {
                        throw new NullReferenceException("ServerName");
                    }

                    if (string.IsNullOrEmpty(m_databaseName))
                    {
                        throw new NullReferenceException("DatabaseName");
                    }

                    if (string.IsNullOrEmpty(m_userName))
                    {
                        throw new NullReferenceException("UserName");
                    }

                    if (string.IsNullOrEmpty(m_userPassword))
                    {
                        throw new NullReferenceException("UserPassword");
                    }

                    // The keys are concatenated in a fixed order. For user u, server s and catalog
                    // d the text reads "packet size=4096;user id=u;data source=s;persist security
                    // info=True;initial catalog=d;password=" followed by the stored password.
                    connectionString = "packet size=4096;user id=" + m_userName + ";";
                    connectionString = connectionString + "data source=" + m_serverName + ";";
                    connectionString += "persist security info=True;";
                    connectionString = connectionString + "initial catalog=" + m_databaseName + ";";
                    connectionString = connectionString + "password=" + m_userPassword;
                    break;

                default:
                    // Any other DatabaseType is handled like Access and also needs a non-empty
                    // database path.
                    if (string.IsNullOrEmpty(m_databasePath))
                    {
                        throw new NullReferenceException("DatabasePath");
                    }

                    connectionString = @"Provider=Microsoft.Jet.OLEDB.4.0;User ID=Admin;Mode=Share Deny None;
                                    Jet OLEDB:Engine Type=3;
                                    Jet OLEDB:Database Locking Mode=0;
                                    Jet OLEDB:Global Partial Bulk Ops=2;
                                    Jet OLEDB:Global Bulk Transactions=1;
                                    Jet OLEDB:Create System Database=False
                                    Jet OLEDB:Encrypt Database=False;
                                    Jet OLEDB:Don't Copy Locale on Compact=False;
                                    Jet OLEDB:Compact Without Replica Repair=False;
                                    Jet OLEDB:Database Password=YOUR_DB_PASSWORD;
                                    Jet OLEDB:SFP=False;Data Source=" + m_databasePath;
                    break;
            }
            return connectionString;

        }

        /// <summary>
        /// Gets valid IDbCommand respectively to database type
        /// </summary>
        /// <returns>If it cannot find valid command, returns OleDbCommand.</returns>
        private IDbCommand GetCommand()
        {
            IDbCommand command = null;

            // Any DatabaseType other than MSSqlServer gets an OleDbCommand, matching the
            // connection type that GetConnection made.
            switch (m_DatabaseType)
            {
                case DatabaseType.MSAccess:
                    command = new OleDbCommand();
                    break;

                case DatabaseType.MSSqlServer:
                    command = new SqlCommand();
                    break;

                default:
                    command = new OleDbCommand();
                    break;
            }

            return command;
        }

        /// <summary>
        /// Gets valid IDataAdapter respectively to database type
        /// </summary>
        /// <param name="command">Command for which will be generated valid data adapter</param>
        /// <returns>If it cannot find valid commad, returns OleDbDataAdapter.</returns>
        private IDataAdapter GetDataAdapter(IDbCommand command)
        {
            IDataAdapter dataAdapter = null;

            // The cast to the concrete command class throws InvalidCastException if the command
            // came from the other provider. Commands passed here must therefore come from
            // GetCommand on the same instance.
            switch (m_DatabaseType)
            {
                case DatabaseType.MSAccess:
                    dataAdapter = new OleDbDataAdapter((OleDbCommand)command);
                    break;

                case DatabaseType.MSSqlServer:
                    dataAdapter = new SqlDataAdapter((SqlCommand)command);
                    break;

                default:
                    dataAdapter = new OleDbDataAdapter((OleDbCommand)command);
                    break;
            }

            return dataAdapter;
        }

        /// <summary>
        /// Gets valid IDbDataParameter respectively to database type
        /// </summary>
        /// <returns>If it cannot find valid command, returns OleDbParameter.</returns>
        private IDbDataParameter GetParameter()
        {
            IDbDataParameter parameter = null;

            // As in GetCommand, every type except MSSqlServer gets an OleDb parameter, which binds
            // by position rather than by name.
            switch (m_DatabaseType)
            {
                case DatabaseType.MSAccess:
                    parameter = new OleDbParameter();
                    break;

                case DatabaseType.MSSqlServer:
                    parameter = new SqlParameter();
                    break;

                default:
                    parameter = new OleDbParameter();
                    break;
            }

            return parameter;
        }
        /// <summary>
        /// Preparation of parameter string if OleDb is used
        /// </summary>
        /// <returns>string</returns>
        private string PrepareParameterStrings(string sql)
        {
            // Access keeps positional ? markers, which OleDb binds in order. SQL Server needs
            // named parameters, so each ? becomes @Parameter1, @Parameter2 and so on, from left to
            // right. For "a = ? AND b = ?" the result is "a = @Parameter1 AND b = @Parameter2",
            // which matches the names AttachParameters later gives the values in array order.
            if (m_DatabaseType != DatabaseType.MSAccess)
            {
                MatchEvaluator param = new MatchEvaluator(ParameterValue);
                // The counter restarts for each statement so that the numbering lines up with the
                // parameter array, which AttachParameters also numbers from 1.
                paramPosition = 0;
                // Regex.Replace already rewrites every ? in one pass, so the second test finds
                // none and the loop ends.
                while (Regex.Match(sql, @"\?").Success)
                {
                    sql = Regex.Replace(sql, @"\?", param);
                }
            }
            return sql;
        }
        private string ParameterValue(Match match)
        {
            string paramString = string.Empty;
            // Incrementing before building the name makes the first match @Parameter1 rather than
            // @Parameter0.
            paramPosition++;
            paramString = "@Parameter" + paramPosition;
            return paramString;
        }
        /// <summary>
        /// Gets server type
        /// </summary>
        /// <param name="val">Parameter value</param>
        /// <returns>Valid DbType</returns>
        private DbType GetDBType(ref object val)
        {
            // A null value maps to String. AssignParameterValues turns null into DBNull before it
            // reaches this method.
            if (val == null)
            {
                return DbType.String;
            }

            try
            {
                // Matching is on the full runtime type name, so only these exact framework types
                // map to their DbType. Anything else, such as System.Guid, System.Char,
                // System.SByte or System.Byte[], falls through to String.
                switch (val.GetType().ToString())
                {
                    case "System.Boolean": return DbType.Boolean;
                    case "System.Byte": return DbType.Byte;
                    case "System.DateTime": return DbType.DateTime;
                    case "System.Decimal": return DbType.Decimal;
                    case "System.Double": return DbType.Double;
                    case "System.Int16": return DbType.Int16;
                    case "System.Int32": return DbType.Int32;
                    case "System.Int64": return DbType.Int64;
                    case "System.Object": return DbType.Object;
                    case "System.Single": return DbType.Single;
                    case "System.String": return DbType.String;

                    case "System.UInt16": return DbType.UInt16;
                    case "System.UInt32": return DbType.UInt32;
                    case "System.UInt64": return DbType.UInt64;

                    default: return DbType.String;
                }
            }
            catch
            {
                return DbType.String;
            }
        }
        /// <summary>
        /// Assigns parameters to command
        /// </summary>
        /// <param name="command">Command</param>
        /// <param name="commandParameters">Parameters</param>
        private void AttachParameters(IDbCommand command, IDbDataParameter[] commandParameters)
        {
            int counter = 0;
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }
            if (commandParameters != null)
            {
                IDbDataParameter param = null;
                // Numbering starts at 1 to match ParameterValue. The counter advances only for
                // non-null entries, so a null entry in the array shifts every later name down by
                // one from its position.
                counter = 1;
                foreach (IDbDataParameter parameter in commandParameters)
                {
                    param = parameter;

                    if (param != null)
                    {
                        // Check for derived output value with no value assigned
                        if ((param.Direction == ParameterDirection.InputOutput) ||
                            (param.Direction == ParameterDirection.Input))
                        {
                            // ADO.NET providers treat a null Value differently from DBNull. Null
                            // input values are therefore turned into DBNull so that SQL NULL is
                            // sent.
                            if (param.Value == null)
                            {
                                param.Value = DBNull.Value;
                            }
                        }
                        // Add OLEDB/OleDB Parameter ("@-Parameter-Name-" or "@p1-Parameter-Name")
                        if (m_DatabaseType != DatabaseType.MSAccess)
                        {
                            // Any name the caller set is overwritten. Access parameters keep their
                            // names, but OleDb binds them by position, so only their order
                            // matters.
                            param.ParameterName = "@Parameter" + counter.ToString();
                        }

                        // A provider parameter can belong to only one command's collection at a
                        // time. The Execute methods clear cmd.Parameters after running so that the
                        // objects are released from the command.
                        command.Parameters.Add(param);
                        counter++;
                    }
                }
            }
        }

        /// <summary>
        /// Assign parameters to command
        /// </summary>
        /// <param name="commandParameters"></param>
        /// <param name="parameterValues"></param>
        private void AssignParameterValues(IDbDataParameter[] commandParameters, object[] parameterValues)
        {
            int j = 0;
            int n = 0;

            // Two null arrays mean there is nothing to assign. Every public caller builds the
            // parameter array with the same length as the value array, so the length check below
            // fails only for other callers.
            if ((commandParameters == null) && (parameterValues == null))
            {
                return;
            }

            if (commandParameters.Length != parameterValues.Length)
            {
                throw new ArgumentException("Number of parameter values and destination fields are not the same");
            }

            n = commandParameters.Length - 1;

            for (j = 0; j <= n; j++)
            {
                // Handle DBNull values
                if (parameterValues[j] is IDbDataParameter)
                {
                    IDbDataParameter parameter = (IDbDataParameter)parameterValues[j];
                    if (parameter.Value == null)
                    {
                        commandParameters[j].Value = DBNull.Value;
                    }
                    else
                    {
                        commandParameters[j].Value = parameter.Value;
                    }
                }
                else if (parameterValues[j] == null)
                {
                    // A plain null value is sent as SQL NULL, and the parameter's DbType keeps
                    // whatever the provider defaulted it to.
                    commandParameters[j].Value = DBNull.Value;
                }
                else
                {
                    // DbType is set from the value's runtime type before Value is assigned, so the
                    // branches below can read the type back to choose a conversion.
                    commandParameters[j].DbType = GetDBType(ref parameterValues[j]);

                    if (commandParameters[j].DbType == DbType.DateTime)
                    {
                        // DateTime.MinValue, the default DateTime, is sent as SQL NULL rather than
                        // as that date.
                        if (Convert.ToDateTime(parameterValues[j]) == DateTime.MinValue)
                        {
                            commandParameters[j].Value = DBNull.Value;
                        }
                        else
                        {
                            // Seconds and smaller units are dropped, so 14:37:52.5 is sent as
                            // 14:37:00. The new DateTime is built from its parts, so its Kind is
                            // Unspecified whatever the input's Kind was.
                            commandParameters[j].Value = new DateTime(
                                Convert.ToDateTime(parameterValues[j]).Year,
                                Convert.ToDateTime(parameterValues[j]).Month,
                                Convert.ToDateTime(parameterValues[j]).Day,
                                Convert.ToDateTime(parameterValues[j]).Hour,
                                Convert.ToDateTime(parameterValues[j]).Minute,
                                0
                                );
                        }
                    }
                    else if (commandParameters[j].DbType == DbType.Double)
                    {
                        // The double is converted through its current-culture string form and
                        // parsed back with the current culture. The value sent is whatever that
                        // string parses to.
                        commandParameters[j].Value = Convert.ToDouble(parameterValues[j].ToString());
                    }
                    else
                    {
                        // All other types, including the unmapped ones typed as String by
                        // GetDBType, keep their original object as Value.
                        commandParameters[j].Value = parameterValues[j];
                    }
                }
            }
        }

        /// <summary>
        /// Prepare command command to be executed based on specific parameters
        /// </summary>
        /// <param name="command">Command</param>
        /// <param name="commandType">Type of command</param>
        /// <param name="commandText">Type of command</param>
        /// <param name="commandParameters">Parameters of command</param>
        private void PrepareCommand(IDbCommand command, CommandType commandType, string commandText, IDbDataParameter[] commandParameters)
        {
            // These checks run before anything is opened, so a bad argument leaves the connection
            // and the cache untouched.
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }
            if (commandText == null || commandText.Length == 0)
            {
                throw new ArgumentNullException("commandText");
            }

            // The connection is opened before the text is rewritten. A failed open therefore adds
            // nothing to htSQL.
            OpenConnection();
            command.Connection = connection;
            // Direct text bypasses translation and caching entirely. The Substring keeps
            // everything after the prefix and one separator character, so "direct" with nothing
            // after it throws ArgumentOutOfRangeException.
            if (commandText.StartsWith(directExecutionDirective, StringComparison.OrdinalIgnoreCase))
            {
                command.CommandText = commandText.Substring(directExecutionDirective.Length + 1);
            }
            else
                command.CommandText = GetSQLString(commandText);

            command.CommandType = commandType;
            // Zero is treated as not configured, and the provider's default timeout stays.
            if (_commandTimeOut != 0)
            {
                command.CommandTimeout = _commandTimeOut;
            }
            if (commandParameters != null)
            {
                AttachParameters(command, commandParameters);
            }
            // Every command created while a transaction is marked active is enlisted in it.
            // SqlClient refuses to execute a command without this when its connection has a
            // pending local transaction.
            if (setTransaction)
            {
                command.Transaction = this.transaction;
            }
        }
        /// <summary>
        /// Close connection depending on flag
        /// </summary>
        private void CloseConnections()
        {
            // Closing would end the session that owns the open transaction, so nothing is closed
            // while one is active.
            if (setTransaction)
            {
                return;
            }
            // Check database type
            if (connection != null && connection.State == ConnectionState.Open && m_DatabaseType != DatabaseType.MSAccess)
            {
                // Only SQL Server connections are closed here. An Access connection stays open
                // after each command until ForcibleClose, PatchConnectionString or a reader opened
                // with CloseConnection closes it.
                connection.Close();
            }
        }
        /// <summary>
        /// Force close connection
        /// </summary>
        public void ForcibleClose()
        {
            // Closes regardless of the transaction flag. Closing with a transaction pending rolls
            // it back on the server, but setTransaction stays true, so the next command's
            // OpenConnection throws.
            connection.Close();
        }
        /// <summary>
        /// Fill in command parameters
        /// </summary>
        /// <param name="command">Command to be executed</param>
        /// <returns>Returns populated command</returns>
        private string ParseParameters(IDbCommand cmd)
        {
            // Rewrites the command into literal SQL text. Each @ParameterN name goes back to ?,
            // then each ? in turn takes the value of the parameter at the same index, in single
            // quotes when its DbType is DateTime or String. With values 5 (Int32) and "x"
            // (String), "a = @Parameter1 AND b = @Parameter2" becomes "a = 5 AND b = 'x'".
            // cmd.CommandText itself is changed.
            Regex rp = new Regex(@"\?");
            cmd.CommandText = Regex.Replace(cmd.CommandText, @"\@Parameter\d+", "?");
            for (int i = 0; i <= cmd.Parameters.Count - 1; i++)
            {
                DbType type = ((IDataParameter)((IList)(cmd.Parameters))[i]).DbType;
                if (type == DbType.DateTime || type == DbType.String)
                {
                    cmd.CommandText = rp.Replace(cmd.CommandText, "'" + Convert.ToString(((IDataParameter)((IList)(cmd.Parameters))[i]).Value) + "'", 1);
                }
                else
                {
                    cmd.CommandText = rp.Replace(cmd.CommandText, Convert.ToString(((IDataParameter)((IList)(cmd.Parameters))[i]).Value), 1);
                }
            }
            return cmd.CommandText;
        }

        /// <summary>
        /// <para>Change provider's data source</para>
        /// </summary>
        public void PatchConnectionString(string oldString, string newString)
        {
            // The connection is closed first because ADO.NET does not allow ConnectionString to
            // change on an open connection. Every occurrence of oldString is replaced. Any
            // exception, including one from a null argument, is swallowed, and the connection then
            // stays closed with its old string.
            try
            {
                if (connection.State == ConnectionState.Open)
                    connection.Close();

                connection.ConnectionString = connection.ConnectionString.Replace(oldString, newString);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Test the database connection
        /// </summary>
        /// <returns>True is there is established connection to the database</returns>
        public bool TestConnection()
        {
            try
            {
                // A successful test leaves the connection open. For SQL Server the next command's
                // CloseConnections closes it; for Access it stays open.
                if (connection.State != ConnectionState.Open)
                    connection.Open();

                return true;
            }
            catch (Exception excp)
            {
                // A failure is logged through ErrorLogService, with this method's name as the
                // source, and is reported to the caller only as false.
                ErrorLogService.ErrorLog(excp.Message, "Database.TestConnection");
                return false;
            }
        }

        /// <summary>
        /// Pobiera ostatnio wstawione ID z bazy danych
        /// </summary>
        /// <returns></returns>
        public int Identity(string tblName)
        {
            string sql = string.Empty;
            IDbDataParameter[] parameters = null;
            int i = 0;
            try
            {
                switch (m_DatabaseType)
                {
                    case DatabaseType.MSAccess:
                        // @@IDENTITY is scoped to the session, so it reads the last value
                        // generated on this connection. That works because CloseConnections leaves
                        // Access connections open between commands. tblName is ignored for Access.
                        sql = "SELECT @@IDENTITY";
                        break;
                    case DatabaseType.MSSqlServer:
                        // IDENT_CURRENT returns the last identity value for the named table from
                        // any session. The parameter must be named @Parameter1 because
                        // AttachParameters gives the single parameter that name.
                        sql = "SELECT IDENT_CURRENT (@Parameter1)";
                        parameters = new IDbDataParameter[] { GetParameter() };
                        parameters[0].Value = tblName;
                        break;
                }
                if (connection == null)
                {
                    throw new NullReferenceException("connection");
                }
                // Any DatabaseType other than these two leaves sql empty, which throws here, and
                // the catch below turns that into a result of 0.
                if (string.IsNullOrEmpty(sql))  // "string.IsNullOrWhiteSpace(string)" was added in .Net Framework 4.0
                {
                    throw new ArgumentNullException("commandText");
                }

                IDbCommand cmd = null;
                cmd = GetCommand();
                // This SQL still passes through GetSQLString, so it is translated and cached like
                // any other command text.
                PrepareCommand(cmd, CommandType.Text, sql, parameters);
                i = Convert.ToInt32(cmd.ExecuteScalar());
                cmd.Parameters.Clear();
                CloseConnections();

                return i;
            }
            catch
            {
                // Any exception returns 0, so 0 covers both no identity and a failed query. An
                // unknown table name makes IDENT_CURRENT return NULL, which arrives as DBNull,
                // fails Convert.ToInt32 and also ends here.
                return 0;
            }
        }
        /// <summary>
        /// Wrapper for beginning a transaction
        /// </summary>
        public void BeginTransaction()
        {
            if (!m_UseTransactions)
                return;

            // The flag is set once the transaction has begun, so a failing Open or BeginTransaction
            // leaves the instance out of transaction mode.
            if (connection.State != ConnectionState.Open)
            {
                // Opens the connection directly, because the transaction check in OpenConnection
                // only applies once the flag below is set.
                connection.Open();
            }
            // The transaction uses the provider's default isolation level. Every later command on
            // this instance is enlisted in it by PrepareCommand.
            this.transaction = connection.BeginTransaction();
            setTransaction = true;
        }

        /// <summary>
        /// Wrapper for commiting a transaction
        /// </summary>
        public void CommitTransaction()
        {
            if (!m_UseTransactions)
                return;

            if (!setTransaction)
                return;

            // The flag is cleared before Commit, so even if Commit throws, the instance leaves
            // transaction mode. The connection stays open after the commit; for SQL Server the
            // next command's CloseConnections closes it.
            setTransaction = false;
            this.transaction.Commit();
        }

        /// <summary>
        /// Wrapper for rolling back a transaction
        /// </summary>
        public void RollBackTransaction()
        {
            if (!m_UseTransactions)
                return;

            if (!setTransaction)
                return;

            // As with commit, the flag is cleared first, so a failing Rollback still returns the
            // instance to its normal close-after-each-command behaviour.
            setTransaction = false;
            this.transaction.Rollback();
        }

        /// <summary>
        /// Parse mask for input verification
        /// </summary>
        /// <param name="parameterValue">The input that will be masked</param>
        /// <param name="isInsertParse">True to parse insert</param>
        /// <returns>Returns mask input in agreement with current database engine</returns>
        public string ParseInputParameter(string parameterValue, bool isInsertParse = false)
        {
            string parsiedString = parameterValue;

            // Null and empty input are returned unchanged, with no escaping applied.
            if (string.IsNullOrEmpty(parsiedString))
            {
                return parameterValue;
            }

            switch (m_DatabaseType)
            {
                case DatabaseType.MSAccess:
                    if (!isInsertParse)
                    {
                        // Outside inserts, each of # % _ * [ is wrapped in brackets so that a LIKE
                        // pattern matches it literally; for example "50%_x" becomes "50[%][_]x".
                        // Only one of the five groups takes part in each match, so the other $n
                        // references expand to nothing.
                        parsiedString = Regex.Replace(parameterValue, @"([\#])|([\%])|([_])|([*])|([\[])", "[$1$2$3$4$5]");
                    }
                    // Each single quote is doubled for use inside a quoted SQL literal, in both
                    // modes and after bracketing; for example "it's" becomes "it''s".
                    parsiedString = Regex.Replace(parsiedString, @"([\'])", "'$1");
                    // A leading * was bracketed to [*] above, and that is replaced by %, so a
                    // leading star acts as a wildcard: "*abc" becomes "%abc". In insert mode the
                    // star is not bracketed, so it stays as typed.
                    if (parsiedString.StartsWith(@"[*]"))
                    {
                        parsiedString = @"%" + parsiedString.Substring(3);
                    }
                    break;

                case DatabaseType.MSSqlServer:
                    if (!isInsertParse)
                    {
                        // For SQL Server only %, _ and [ are bracketed; for example "a_b" becomes
                        // "a[_]b", and # and * are left alone.
                        parsiedString = Regex.Replace(parameterValue, @"([\%])|([_])|([\[])", "[$1$2$3]");
                    }
                    parsiedString = Regex.Replace(parsiedString, @"([\'])", "'$1");
                    // Here * is never bracketed, so a leading * becomes % in both modes; for
                    // example "*ab_c" becomes "%ab[_]c" outside inserts.
                    if (parsiedString.StartsWith(@"*"))
                    {
                        parsiedString = @"%" + parsiedString.Substring(1);
                    }
                    break;
            }
            // For any other DatabaseType the value is returned exactly as given.
            return parsiedString;

        }

        /// <summary>
        /// Executes SQL Query against the Database and returns the number of affected rows.
        /// </summary>
        /// <param name="commandType">Type of command</param>
        /// <param name="commandText">Sufficient SQL Query</param>
        /// <param name="commandParameters">The parameters required for the SQL Query</param>
        /// <returns>Number of affected rows</returns>
        private int ExecuteNonQuery(CommandType commandType, string commandText, params IDbDataParameter[] commandParameters)
        {
            // Shared path for the non-query overloads other than ExecuteNonQuerySpecial: prepare,
            // execute, clear the parameters, then close unless a transaction is open or the target
            // is Access. An exception from execution skips the clearing and closing.
            if (connection == null)
            {
                throw new NullReferenceException("connection");
            }
            if (commandText == null || string.IsNullOrEmpty(commandText))// "string.IsNullOrWhiteSpace(string)" was added in .Net Framework 4.0
            {
                throw new ArgumentNullException("commandText");
            }

            IDbCommand cmd = null;
            int val = 0;
            cmd = GetCommand();
            PrepareCommand(cmd, commandType, commandText, commandParameters);
            val = cmd.ExecuteNonQuery();
            // Clearing detaches the parameter objects from this command before the connection is
            // closed.
            cmd.Parameters.Clear();
            CloseConnections();
            return val;
        }
        /// <summary>
        /// Executes SQL Query against the Database and returns the number of affected rows.
        /// </summary>
        /// <param name="commandText">Sufficient SQL Query</param>
        /// <param name="commandParameters">The parameters required for the SQL Query</param>
        /// <returns>Number of affected rows</returns>
        public int ExecuteNonQuery(string commandText, params object[] commandParameters)
        {
            // The rewrite must come before GetSQLString sees the text. The cache is then keyed by
            // the @ParameterN form for SQL Server, and the SQL Server tolerance rewrite can find
            // @ParameterN names.
            commandText = PrepareParameterStrings(commandText);
            // One fresh provider parameter is made per value. A call with no values gives an empty
            // array, and passing null as the whole array throws at Length.
            IDbDataParameter[] parameters = new IDbDataParameter[commandParameters.Length];
            for (int i = 0; i <= commandParameters.Length - 1; i++)
            {
                parameters[i] = GetParameter();
            }
            AssignParameterValues(parameters, commandParameters);

            return ExecuteNonQuery(CommandType.Text, commandText, parameters);
        }
        /// <summary>
        /// Executes SQL Query against the Database and returns the number of affected rows.
        /// </summary>
        /// <param name="commandText">Sufficient SQL Query</param>
        /// <returns>Number of affected rows</returns>
        public int ExecuteNonQuery(string commandText)
        {
            // No values are given, so PrepareParameterStrings is skipped and any ? in the text
            // reaches the provider unchanged.
            return ExecuteNonQuery(CommandType.Text, commandText, (IDbDataParameter[])null);
        }
        /// <summary>
        /// Special execution for SQL Query against the Database and returns the number of affected rows.
        /// <para>Does not cache query</para>
        /// </summary>
        /// <param name="commandText">Sufficient SQL Query</param>
        /// <returns>Number of affected rows</returns>
        public int ExecuteNonQuerySpecial(string commandText)
        {
            if (connection == null)
            {
                throw new NullReferenceException("connection");
            }
            if (commandText == null || string.IsNullOrEmpty(commandText))
            {
                throw new ArgumentNullException("commandText");
            }

            IDbCommand cmd = null;
            int i = 0;
            // With cacheQuery false, GetSQLString still translates the text but neither reads nor
            // writes htSQL. The flag is set back to true after execution.
            cacheQuery = false;
            cmd = GetCommand();
            PrepareCommand(cmd, CommandType.Text, commandText, null);
            i = cmd.ExecuteNonQuery();

            cmd.Parameters.Clear();
            // Unlike ExecuteNonQuery, this disposes the command and does not call
            // CloseConnections, so the connection stays open after the call for both providers.
            cmd.Dispose();
            cacheQuery = true;

            return i;
        }
        /// <summary>
        /// Special execution for SQL Query against the Database and returns the number of affected rows.
        /// <para>Does not cache query</para>
        /// </summary>
        /// <param name="commandText">Sufficient SQL Query</param>
        /// <param name="commandParameters">The parameters required for the SQL Query</param>
        /// <returns>Number of affected rows</returns>
        public int ExecuteNonQuerySpecial(string commandText, params object[] commandParameters)
        {
            // The flag is cleared before any other step, so this call's text is translated fresh
            // rather than taken from htSQL.
            cacheQuery = false;
            commandText = PrepareParameterStrings(commandText);
            IDbDataParameter[] parameters = new IDbDataParameter[commandParameters.Length];
            for (int i = 0; i <= commandParameters.Length - 1; i++)
            {
                parameters[i] = GetParameter();
            }
            AssignParameterValues(parameters, commandParameters);

            // These checks come after the parameters have been built and filled, so a bad value
            // throws from AssignParameterValues before the connection is tested.
            if (connection == null)
            {
                throw new NullReferenceException("connection");
            }
            if (commandText == null || string.IsNullOrEmpty(commandText))// "string.IsNullOrWhiteSpace(string)" was added in .Net Framework 4.0
            {
                throw new ArgumentNullException("commandText");
            }

            IDbCommand cmd = null;
            int val = 0;
            cmd = GetCommand();
            PrepareCommand(cmd, CommandType.Text, commandText, parameters);
            val = cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();
            cmd.Dispose();
            cacheQuery = true;
            return val;
        }
        /// <summary>
        /// Executes SQL Query against the Database and returns a dataset collection with records
        /// </summary>
        /// <param name="commandText">Sufficient SQL Query</param>
        /// <param name="commandParameters">The parameters required for the SQL Query</param>
        /// <returns>DataSet with records</returns>
        private DataSet ExecuteDataset(string commandText, params IDbDataParameter[] commandParameters)
        {
            if (connection == null)
            {
                throw new NullReferenceException("connection");
            }
            if (commandText == null || string.IsNullOrEmpty(commandText))// "string.IsNullOrWhiteSpace(string)" was added in .Net Framework 4.0
            {
                throw new ArgumentNullException("commandText");
            }

            IDbCommand cmd = null;

            cmd = GetCommand();
            DataSet resultDataSet = new DataSet();
            IDataAdapter dataAdapter = null;
            // PrepareCommand runs outside the try, so a failure while opening or preparing leaves
            // no adapter to dispose.
            PrepareCommand(cmd, CommandType.Text, commandText, commandParameters);
            try
            {
                dataAdapter = GetDataAdapter(cmd);
                // Fill with no table name puts the first result set in "Table" and later ones in
                // "Table1", "Table2" and so on.
                dataAdapter.Fill(resultDataSet);
                cmd.Parameters.Clear();
            }
            finally
            {
                if (dataAdapter != null)
                {
                    // IDataAdapter does not extend IDisposable, so the adapter is cast back to its
                    // provider class to be disposed.
                    switch (m_DatabaseType)
                    {
                        case DatabaseType.MSAccess:
                            ((OleDbDataAdapter)dataAdapter).Dispose();
                            break;

                        case DatabaseType.MSSqlServer:
                            ((SqlDataAdapter)dataAdapter).Dispose();
                            break;

                        default:
                            ((OleDbDataAdapter)dataAdapter).Dispose();
                            break;
                    }
                }
            }

            // Runs only after a successful fill, because an exception from Fill leaves the method
            // through the finally block.
            CloseConnections();

            return resultDataSet;
        }

        /// <summary>
        /// Executes SQL Query against the Database and returns a dataset collection with records
        /// </summary>
        /// <param name="commandText">Sufficient SQL Query</param>
        /// <param name="commandParameters">The parameters required for the SQL Query</param>
        /// <returns>DataSet with records</returns>
        public DataSet ExecuteDataset(string commandText, params object[] commandParameters)
        {
            // Check connection,commandText
            if (connection == null)
            {
                throw new NullReferenceException("connection");
            }
            // Here the connection and text are checked before the parameter rewrite, unlike the
            // sibling overloads, which check inside the private method.
            if (commandText == null || commandText.Length == 0)
            {
                throw new ArgumentNullException("commandText");
            }

            // By C# overload resolution, a call with a query and a single string value binds to
            // ExecuteDataset(string, string) instead, and that value is taken as a table name.
            commandText = PrepareParameterStrings(commandText);
            IDbDataParameter[] parameters = new IDbDataParameter[commandParameters.Length];
            for (int i = 0; i <= commandParameters.Length - 1; i++)
            {
                parameters[i] = GetParameter();
            }
            AssignParameterValues(parameters, commandParameters);
            // With an IDbDataParameter array as the second argument, this call binds to the
            // private overload that fills default-named tables.
            return ExecuteDataset(commandText, parameters);
        }

        /// <summary>
        /// Executes SQL Query against the Database and returns a dataset collection with records
        /// </summary>
        /// <param name="commandType">Type of command</param>
        /// <param name="commandText">Sufficient SQL Query</param>
        /// <param name="fillSchemaTableName"></param>
        /// <param name="commandParameters">The parameters required for the SQL Query</param>
        /// <returns>DataSet with records</returns>
        private DataSet ExecuteDataset(CommandType commandType, string commandText, string fillSchemaTableName, params IDbDataParameter[] commandParameters)
        {
            if (connection == null)
            {
                throw new NullReferenceException("connection");
            }
            if (commandText == null || string.IsNullOrEmpty(commandText))// "string.IsNullOrWhiteSpace(string)" was added in .Net Framework 4.0
            {
                throw new ArgumentNullException("commandText");
            }

            IDbCommand cmd = null;

            cmd = GetCommand();
            PrepareCommand(cmd, commandType, commandText, commandParameters);

            DataSet resultDataSet = new DataSet();
            IDataAdapter dataAdapter = null;
            try
            {
                dataAdapter = GetDataAdapter(cmd);

                // FillSchema first adds the source's columns, primary key and constraints to the
                // named table, then Fill loads the rows into it. The returned DataTable therefore
                // carries the key and column rules, not just the data.
                switch (m_DatabaseType)
                {
                    case DatabaseType.MSAccess:
                        ((OleDbDataAdapter)dataAdapter).FillSchema(resultDataSet, SchemaType.Source, fillSchemaTableName);
                        ((OleDbDataAdapter)dataAdapter).Fill(resultDataSet, fillSchemaTableName);
                        break;

                    case DatabaseType.MSSqlServer:
                        ((SqlDataAdapter)dataAdapter).FillSchema(resultDataSet, SchemaType.Source, fillSchemaTableName);
                        ((SqlDataAdapter)dataAdapter).Fill(resultDataSet, fillSchemaTableName);
                        break;

                    default:
                        ((OleDbDataAdapter)dataAdapter).FillSchema(resultDataSet, SchemaType.Source, fillSchemaTableName);
                        ((OleDbDataAdapter)dataAdapter).Fill(resultDataSet, fillSchemaTableName);
                        break;
                }

                // Parameters are cleared only after both schema and data loading succeed; the
                // adapter is disposed either way.
                cmd.Parameters.Clear();
            }
            finally
            {
                if (dataAdapter != null)
                {
                    switch (m_DatabaseType)
                    {
                        case DatabaseType.MSAccess:
                            ((OleDbDataAdapter)dataAdapter).Dispose();
                            break;

                        case DatabaseType.MSSqlServer:
                            ((SqlDataAdapter)dataAdapter).Dispose();
                            break;

                        default:
                            ((OleDbDataAdapter)dataAdapter).Dispose();
                            break;
                    }
                }
            }
            CloseConnections();

            return resultDataSet;
        }

        /// <summary>
        /// Executes SQL Query against the Database and returns a dataset collection with records
        /// </summary>
        /// <param name="commandText">Sufficient SQL Query</param>
        /// <param name="fillSchemaTableName"></param>
        /// <returns>DataSet with records</returns>
        public DataSet ExecuteDataset(string commandText, string fillSchemaTableName)
        {
            // Without values PrepareParameterStrings is skipped, so ? markers are not renamed for
            // SQL Server.
            return ExecuteDataset(CommandType.Text, commandText, fillSchemaTableName, (IDbDataParameter[])null);
        }
        /// <summary>
        /// Executes SQL Query against the Database and returns a dataset collection with records
        /// </summary>
        /// <param name="commandText">Sufficient SQL Query</param>
        /// <param name="commandParameters">The parameters required for the SQL Query</param>
        /// <returns>DataSet with records</returns>
        public DataSet ExecuteDataset(string commandText, string fillSchemaTableName, params object[] commandParameters)
        {
            // Same preparation as the other value-taking overloads, then schema and data go into
            // the table named by fillSchemaTableName.
            commandText = PrepareParameterStrings(commandText);
            IDbDataParameter[] parameters = new IDbDataParameter[commandParameters.Length];
            for (int i = 0; i <= commandParameters.Length - 1; i++)
            {
                parameters[i] = GetParameter();
            }
            AssignParameterValues(parameters, commandParameters);
            return ExecuteDataset(CommandType.Text, commandText, fillSchemaTableName, parameters);
        }

        /// <summary>
        /// Executes SQL Query against the Database and returns a dataset collection with records
        /// </summary>
        /// <param name="queries">Sufficient SQL Queries</param>
        /// <returns>DataSet with records</returns>
        public DataSet ExecuteDataset(string[] queries)
        {
            // Check connection
            if (connection == null)
            {
                throw new NullReferenceException("connection");
            }

            DataSet resultDataSet = new DataSet();
            IDbCommand cmd = null;
            IDataAdapter dataAdapter = null;
            try
            {
                // Tables are named Table1, Table2 and so on in query order, and each is added
                // empty before its query runs, so a query that returns nothing still leaves its
                // table.
                int tableIndex = 1;
                string tableName = string.Empty;
                foreach (string sql in queries)
                {
                    tableName = "Table" + Convert.ToString(tableIndex);
                    resultDataSet.Tables.Add(tableName);

                    cmd = GetCommand();
                    // Queries take no parameters but still pass through GetSQLString and its
                    // cache, unless they start with the direct prefix.
                    PrepareCommand(cmd, CommandType.Text, sql, null);
                    dataAdapter = GetDataAdapter(cmd);
                    // Each adapter maps its default result name "Table" onto the table made for
                    // that query; without this mapping every query would fill the same "Table".
                    // Only the first result set of each query goes through the mapping.
                    dataAdapter.TableMappings.Add("Table", tableName);
                    dataAdapter.Fill(resultDataSet);


                    tableIndex += 1;
                }
            }
            finally
            {
                if (dataAdapter != null)
                {
                    switch (m_DatabaseType)
                    {
                        case DatabaseType.MSAccess:
                            ((OleDbDataAdapter)dataAdapter).Dispose();
                            break;

                        case DatabaseType.MSSqlServer:
                            ((SqlDataAdapter)dataAdapter).Dispose();
                            break;

                        default:
                            ((OleDbDataAdapter)dataAdapter).Dispose();
                            break;
                    }
                }
            }

            // The connection is closed once, after the last query, so all queries in the array run
            // on the same open session.
            CloseConnections();

            return resultDataSet;
        }
        /// <summary>
        /// Executes SQL Query against the Database and returns a data reader with records
        /// </summary>
        /// <param name="commandType">Type of command</param>
        /// <param name="commandText">Sufficient SQL Query</param>
        /// <param name="commandParameters">The parameters required for the SQL Query</param>
        /// <returns>IDataReader with records</returns>
        private IDataReader ExecuteReader(CommandType commandType, string commandText, IDbDataParameter[] commandParameters)
        {
            if (connection == null)
            {
                throw new NullReferenceException("connection");
            }
            if (commandText == null || string.IsNullOrEmpty(commandText))// "string.IsNullOrWhiteSpace(string)" was added in .Net Framework 4.0
            {
                throw new ArgumentNullException("commandText");
            }

            IDbCommand cmd = null;
            cmd = GetCommand();
            PrepareCommand(cmd, commandType, commandText, commandParameters);
            IDataReader reader;
            try
            {
                reader = null;
                // Inside a transaction the connection must stay open after the reader is closed.
                // Otherwise CloseConnection makes closing the reader close the shared connection,
                // which is the only cleanup, because CloseConnections does not run on success.
                if (this.setTransaction == true)
                {
                    reader = cmd.ExecuteReader();
                }
                else
                {
                    reader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                }
            }
            catch (Exception exc)
            {
                // On failure the connection is closed under the usual rules, then the exception is
                // thrown again.
                CloseConnections();
                throw exc;
            }
            // The caller owns the reader and must close it. With the connection string built here,
            // SQL Server accepts no other command on this connection while the reader is open.
            return reader;
        }

        /// <summary>
        /// Executes SQL Query against the Database and returns a data reader with records
        /// </summary>
        /// <param name="commandText">Sufficient SQL Query</param>
        /// <param name="commandParameters">The parameters required for the SQL Query</param>
        /// <returns>IDataReader with records</returns>
        public IDataReader ExecuteReader(string commandText, params object[] commandParameters)
        {
            // Same preparation as ExecuteNonQuery: placeholders are renamed, one parameter is made
            // per value, and the values are converted before the reader runs.
            commandText = PrepareParameterStrings(commandText);
            IDbDataParameter[] parameters = new IDbDataParameter[commandParameters.Length];
            for (int i = 0; i <= commandParameters.Length - 1; i++)
            {
                parameters[i] = GetParameter();
            }
            AssignParameterValues(parameters, commandParameters);

            return ExecuteReader(CommandType.Text, commandText, parameters);
        }

        /// <summary>
        /// Executes SQL Query against the Database and returns a data reader with records
        /// </summary>
        /// <param name="commandText">Sufficient SQL Query</param>
        /// <returns>IDataReader with records</returns>
        public IDataReader ExecuteReader(string commandText)
        {
            // Without values PrepareParameterStrings is skipped, so ? markers reach the provider
            // as written.
            return ExecuteReader(CommandType.Text, commandText, (IDbDataParameter[])null);
        }

        /// <summary>
        /// Executes SQL Query against the Database and returns the first item in Query results.
        /// </summary>
        /// <param name="commandType">Type of command</param>
        /// <param name="commandText">Sufficient SQL Query </param>
        /// <param name="commandParameters">The parameters required for the SQL Query </param>
        /// <returns>First item in the Query results</returns>
        private object ExecuteScalar(CommandType commandType, string commandText, params IDbDataParameter[] commandParameters)
        {
            if (connection == null)
            {
                throw new NullReferenceException("connection");
            }
            if (commandText == null || string.IsNullOrEmpty(commandText))// "string.IsNullOrWhiteSpace(string)" was added in .Net Framework 4.0
            {
                throw new ArgumentNullException("commandText");
            }

            IDbCommand cmd = null;
            object val = null;
            cmd = GetCommand();
            PrepareCommand(cmd, commandType, commandText, commandParameters);
            // Returns the first column of the first row, null when there are no rows, and DBNull
            // when that cell is SQL NULL. The value is passed back without conversion.
            val = cmd.ExecuteScalar();
            cmd.Parameters.Clear();
            CloseConnections();
            return val;
        }

        /// <summary>
        /// Executes SQL Query against the Database and returns the first item in Query results.
        /// </summary>
        /// <param name="commandText">Sufficient SQL Query </param>
        /// <returns>First item in the Query results</returns>
        public object ExecuteScalar(string commandText)
        {
            return ExecuteScalar(CommandType.Text, commandText, (IDbDataParameter[])null);
        }
        /// <summary>
        /// Executes SQL Query against the Database and returns the first item in Query results.
        /// </summary>
        /// <param name="commandText">Sufficient SQL Query </param>
        /// <param name="commandParameters">The parameters required for the SQL Query </param>
        /// <returns>First item in the Query results</returns>
        public object ExecuteScalar(string commandText, params object[] commandParameters)
        {
            // Placeholders are renamed and values converted exactly as for the other overloads,
            // before the scalar runs.
            commandText = PrepareParameterStrings(commandText);
            IDbDataParameter[] parameters = new IDbDataParameter[commandParameters.Length];
            for (int i = 0; i <= commandParameters.Length - 1; i++)
            {
                parameters[i] = GetParameter();
            }
            AssignParameterValues(parameters, commandParameters);

            return ExecuteScalar(CommandType.Text, commandText, parameters);
        }
        /// <summary>
        /// Method fills the DataSet with data from database
        /// </summary>
        /// <param name="commandType">The CommandType (stored procedure, text, etc.).</param>
        /// <param name="commandText">The stored procedure name or T-SQL command.</param>
        /// <param name="dataSet">A dataSet to be filled with data.</param>
        /// <param name="tableNames">This array will be used to create table mappings allowing to access the tables by a meaningful names.</param>
        /// <param name="commandParameters">An array of stored procedure parameters.</param>
        private void FillDataset(CommandType commandType, string commandText, DataSet dataSet, string[] tableNames, params IDbDataParameter[] commandParameters)
        {
            if (dataSet == null)
            {
                throw new ArgumentNullException("dataSet");
            }
            if (connection == null)
            {
                throw new NullReferenceException("connection");
            }
            if (commandText == null || string.IsNullOrEmpty(commandText))// "string.IsNullOrWhiteSpace(string)" was added in .Net Framework 4.0
            {
                throw new ArgumentNullException("commandText");
            }

            IDbCommand cmd = null;
            cmd = GetCommand();
            PrepareCommand(cmd, commandType, commandText, commandParameters);
            // The adapter is created outside the try, so the finally disposes it even when a table
            // mapping below throws.
            IDataAdapter dataAdapter = GetDataAdapter(cmd);

            try
            {
                if (tableNames != null && tableNames.Length > 0)
                {
                    // Table names are mapped in result-set order: the first result "Table" goes to
                    // tableNames[0], "Table1" to [1] and "Table2" to [2].
                    string tableName = "Table";
                    int index = 0;
                    index = 0;
                    for (; index <= tableNames.Length - 1; index++)
                    {
                        // A null or empty name throws before Fill, so no rows are loaded into the
                        // caller's DataSet.
                        if (tableNames[index] == null || tableNames[index].Length == 0)
                        {
                            throw new ArgumentException("tableNames parameter is Null or empty.", "tableNames");
                        }
                        dataAdapter.TableMappings.Add(tableName, tableNames[index]);
                        tableName = "Table" + (index + 1).ToString();
                    }
                }
                // Rows are added to the caller's DataSet. A table already present under a mapped
                // name receives these rows in addition to its own.
                dataAdapter.Fill(dataSet);
                cmd.Parameters.Clear();
            }
            finally
            {
                if (dataAdapter != null)
                {
                    switch (m_DatabaseType)
                    {
                        case DatabaseType.MSAccess:
                            ((OleDbDataAdapter)dataAdapter).Dispose();
                            break;

                        case DatabaseType.MSSqlServer:
                            ((SqlDataAdapter)dataAdapter).Dispose();
                            break;

                        default:
                            ((OleDbDataAdapter)dataAdapter).Dispose();
                            break;
                    }
                }
            }
            CloseConnections();
        }
        /// <summary>
        /// Method fills the DataSet with data from database
        /// </summary>
        /// <param name="commandText">The stored procedure name or T-SQL command.</param>
        /// <param name="dataSet">A dataSet to be filled with data.</param>
        /// <param name="tableNames">This array will be used to create table mappings allowing to access the tables by a meaningful names.</param>
        /// <param name="commandParameters">An array of stored procedure parameters.</param>
        public void FillDataset(string commandText, ref DataSet dataSet, string[] tableNames, params object[] commandParameters)
        {
            // dataSet is passed by ref but never reassigned here, so the caller's own DataSet
            // object is filled in place.
            commandText = PrepareParameterStrings(commandText);
            IDbDataParameter[] parameters = new IDbDataParameter[commandParameters.Length];
            for (int i = 0; i <= commandParameters.Length - 1; i++)
            {
                parameters[i] = GetParameter();
            }
            AssignParameterValues(parameters, commandParameters);
            FillDataset(CommandType.Text, commandText, dataSet, tableNames, parameters);
        }
        #endregion
        /// <summary>
        /// Get SQL query from hashtable which contains all find queries
        /// because database type OleDB requires different syntax for some SQL functions. 
        /// </summary>
        /// <param name="sqlString">SQL query string that must be found</param>
        /// <returns>Returns valid SQL query which is successfully pasred for syntax according database engine.</returns>
        private string GetSQLFromHashTable(string sqlString)
        {
            // A miss returns string.Empty, which GetSQLString treats as not cached.
            if (htSQL.Contains(sqlString))
            {
                return htSQL[sqlString].ToString();
            }

            return string.Empty;
        }
        /// <summary>
        /// Get SQL query from hashtable or parse if command is not priorly cached
        /// </summary>
        /// <param name="sqlString">SQL query string that must be found</param>
        /// <returns>Returns valid SQL query which is successfully pasred for syntax according database engine.</returns>
        public string GetSQLString(string sqlString)
        {
            // Each row pairs a readable form in column 0 with a case-insensitive regular
            // expression in column 1, and only column 1 is read below. Row i is replaced with the
            // template from row i of ODBC, so the two tables must keep the same row order. Rows
            // run in order, each on the previous row's output.
            string[,] SQL =  
			{
				{@"CASE %1 WHEN 1 THEN CAST(%2 AS varchar) WHEN 2 THEN CAST(%3 AS varchar) WHEN 3 THEN CAST(%4 AS varchar) WHEN 4 THEN CAST(%5 AS varchar) WHEN 5 THEN CAST(%6 AS varchar) WHEN 6 THEN CAST(%7 AS varchar) WHEN 7 THEN CAST(%8 AS varchar) WHEN 8 THEN CAST(%9 AS varchar) WHEN 9 THEN CAST(%10 AS varchar) WHEN 10 THEN CAST(%11 AS varchar) END",
				@"CASE\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+1+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+WHEN\s+2+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+WHEN\s+3+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+WHEN\s+4+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+WHEN\s+5+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+WHEN\s+6+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+WHEN\s+7+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+WHEN\s+8+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+WHEN\s+9+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+WHEN\s+10+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+END"},

				{@"CASE %1 WHEN 1 THEN CAST(%2 AS varchar) WHEN 2 THEN CAST(%3 AS varchar) WHEN 3 THEN CAST(%4 AS varchar) WHEN 4 THEN CAST(%5 AS varchar) WHEN 5 THEN CAST(%6 AS varchar) WHEN 6 THEN CAST(%7 AS varchar) WHEN 7 THEN CAST(%8 AS varchar) WHEN 8 THEN CAST(%9 AS varchar) WHEN 9 THEN CAST(%10 AS varchar) END",
				@"CASE\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+1+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+WHEN\s+2+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+WHEN\s+3+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+WHEN\s+4+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+WHEN\s+5+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+WHEN\s+6+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+WHEN\s+7+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+WHEN\s+8+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+WHEN\s+9+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+END"},

				{@"CASE %1 WHEN 1 THEN CAST(%2 AS varchar) WHEN 2 THEN CAST(%3 AS varchar) WHEN 3 THEN CAST(%4 AS varchar) WHEN 4 THEN CAST(%5 AS varchar) WHEN 5 THEN CAST(%6 AS varchar) WHEN 6 THEN CAST(%7 AS varchar) WHEN 7 THEN CAST(%8 AS varchar) WHEN 8 THEN CAST(%9 AS varchar) END",
				@"CASE\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+1+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+WHEN\s+2+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+WHEN\s+3+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+WHEN\s+4+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+WHEN\s+5+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+WHEN\s+6+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+WHEN\s+7+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+WHEN\s+8+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+END"},

				{@"CASE %1 WHEN 1 THEN CAST(%2 AS varchar) WHEN 2 THEN CAST(%3 AS varchar) WHEN 3 THEN CAST(%4 AS varchar) WHEN 4 THEN CAST(%5 AS varchar) WHEN 5 THEN CAST(%6 AS varchar) WHEN 6 THEN CAST(%7 AS varchar) WHEN 7 THEN CAST(%8 AS varchar) END",
				@"CASE\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+1+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+WHEN\s+2+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+WHEN\s+3+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+WHEN\s+4+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+WHEN\s+5+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+WHEN\s+6+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+WHEN\s+7+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+END"},



				{@"CASE %1 WHEN 1 THEN CAST(%2 AS varchar) WHEN 2 THEN CAST(%3 AS varchar) WHEN 3 THEN CAST(%4 AS varchar) WHEN 4 THEN CAST(%5 AS varchar) WHEN 5 THEN CAST(%6 AS varchar) WHEN 6 THEN CAST(%7 AS varchar) END",
				@"CASE\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+1+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+WHEN\s+2+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+WHEN\s+3+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+WHEN\s+4+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+WHEN\s+5+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+WHEN\s+6+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+END"},

				{@"CASE %1 WHEN 1 THEN CAST(%2 AS varchar) WHEN 2 THEN CAST(%3 AS varchar) WHEN 3 THEN CAST(%4 AS varchar) WHEN 4 THEN CAST(%5 AS varchar) WHEN 5 THEN CAST(%6 AS varchar) END",
				@"CASE\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+1+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+WHEN\s+2+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+WHEN\s+3+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+WHEN\s+4+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+WHEN\s+5+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+END"},



				{@"CASE %1 WHEN 1 THEN CAST(%2 AS varchar) WHEN 2 THEN CAST(%3 AS varchar) WHEN 3 THEN CAST(%4 AS varchar) WHEN 4 THEN CAST(%5 AS varchar) END",
				@"CASE\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+1+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+WHEN\s+2+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+WHEN\s+3+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+WHEN\s+4+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+END"},
				
				{@"CASE %1 WHEN 1 THEN CAST(%2 AS varchar) WHEN 2 THEN CAST(%3 AS varchar) WHEN 3 THEN CAST(%4 AS varchar) END",
				@"CASE\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+1+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+WHEN\s+2+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+WHEN\s+3+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+END"},

				{@"CASE %1 WHEN 1 THEN %2 WHEN 2 THEN %3 WHEN 3 THEN %4 WHEN 4 THEN %5 WHEN 5 THEN %6 AS WHEN 6 THEN %7 WHEN 7 THEN %8 WHEN 8 THEN %9 WHEN 9 THEN %10 WHEN 10 THEN %11 END",
				@"CASE\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+1+\s+THEN\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+2+\s+THEN\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+3+\s+THEN\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+4+\s+THEN\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+5+\s+THEN\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+6+\s+THEN\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+7+\s+THEN\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+8+\s+THEN\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+9+\s+THEN\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+10+\s+THEN\s+([\w\'\s\.\+\-\*\/]+)\s+END"},

				{@"CASE %1 WHEN 1 THEN %2 WHEN 2 THEN %3 WHEN 3 THEN %4 WHEN 4 THEN %5 WHEN 5 THEN %6 AS WHEN 6 THEN %7 WHEN 7 THEN %8 WHEN 8 THEN %9 WHEN 9 THEN %10 END",
				@"CASE\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+1+\s+THEN\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+2+\s+THEN\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+3+\s+THEN\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+4+\s+THEN\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+5+\s+THEN\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+6+\s+THEN\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+7+\s+THEN\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+8+\s+THEN\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+9+\s+THEN\s+([\w\'\s\.\+\-\*\/]+)\s+END"},

				{@"CASE %1 WHEN 1 THEN %2 WHEN 2 THEN %3 WHEN 3 THEN %4 WHEN 4 THEN %5 WHEN 5 THEN %6 AS WHEN 6 THEN %7 WHEN 7 THEN %8 WHEN 8 THEN %9 END",
				@"CASE\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+1+\s+THEN\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+2+\s+THEN\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+3+\s+THEN\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+4+\s+THEN\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+5+\s+THEN\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+6+\s+THEN\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+7+\s+THEN\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+8+\s+THEN\s+([\w\'\s\.\+\-\*\/]+)\s+END"},

				{@"CASE %1 WHEN 1 THEN %2 WHEN 2 THEN %3 WHEN 3 THEN %4 WHEN 4 THEN %5 WHEN 5 THEN %6 AS WHEN 6 THEN %7 WHEN 7 THEN %8 END",
				@"CASE\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+1+\s+THEN\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+2+\s+THEN\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+3+\s+THEN\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+4+\s+THEN\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+5+\s+THEN\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+6+\s+THEN\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+7+\s+THEN\s+([\w\'\s\.\+\-\*\/]+)\s+END"},

				{@"CASE %1 WHEN 1 THEN %2 WHEN 2 THEN %3 WHEN 3 THEN %4 WHEN 4 THEN %5 WHEN 5 THEN %6 AS WHEN 6 THEN %7 END",
				@"CASE\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+1+\s+THEN\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+2+\s+THEN\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+3+\s+THEN\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+4+\s+THEN\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+5+\s+THEN\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+6+\s+THEN\s+([\w\'\s\.\+\-\*\/]+)\s+END"},

				{@"CASE %1 WHEN 1 THEN %2 WHEN 2 THEN %3 WHEN 3 THEN %4 WHEN 4 THEN %5 WHEN 5 THEN %6 AS END",
				@"CASE\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+1+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+WHEN\s+2+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+WHEN\s+3+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+WHEN\s+4+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+WHEN\s+5+\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+END"},



				{@"CASE %1 WHEN 1 THEN %2 WHEN 2 THEN %3 WHEN 3 THEN %4 WHEN 4 THEN %5 END",
				@"CASE\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+1+\s+THEN\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+2+\s+THEN\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+3+\s+THEN\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+4+\s+THEN\s+([\w\'\s\.\+\-\*\/]+)\s+END"},			

				{@"CASE %1 WHEN 1 THEN %2 WHEN 2 THEN %3 WHEN 3 THEN %4 END",
				@"CASE\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+1+\s+THEN\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+2+\s+THEN\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+3+\s+THEN\s+([\w\'\s\.\+\-\*\/]+)\s+END"},												
			
				{@"CASE %1 WHEN %2 THEN %3 WHEN %4 THEN %5 ELSE %6 END",
				@"CASE\s+([\w\.]+)\s+WHEN\s+(\d+)\s+THEN\s+([\-\d]+)\s+WHEN\s+(\d+)\s+THEN\s+([\-\d]+)\s+ELSE\s+([\-\d]+)\s+END"},

				{@"CASE %1 WHEN CAST(%2 AS varchar) THEN CAST(%3 AS varchar) ELSE CAST(%4 AS varchar) END",
				@"CASE\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+THEN\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+ELSE\s+CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+varchar\)\s+END"},
				
				{@"SUM(CASE %1 WHEN %2 THEN %3 ELSE %4 END)",
				@"SUM\(CASE\s+([\w\'\s\.\+\-\*\/]+)\s+WHEN\s+([\w\'\s\.\+\-\*\/]+)\s+THEN\s+([\w\'\s\.\+\-\*\/]+)\s+ELSE\s+([\w\'\s\.\+\-\*\/]+)\s+END\)"},

				{@"CASE WHEN %1 AND %2 THEN %3 ELSE %4 END",
				@"CASE\s+WHEN\s+([\w\'\s\.\=\+\-\*\/\(\)]+)\s+AND\s+([\w\'\s\.\=\+\-\*\/\(\)]+)\s+THEN\s+([\w\'\s\.\+\-\*\/\(\)]+)\s+ELSE\s+([\w\'\s\.\+\-\*\/\(\)]+)\s+END"},

				{@"CASE %1 WHEN %2 THEN %3 ELSE %4 END",
				@"CASE\s*(.*?)\s*WHEN\s*(.*?)\s*THEN\s*(.*?)\s+ELSE\s*(.*?)\s*END"},

				{@"CASE WHEN %1 IS NULL THEN %2 ELSE %3 END",
				@"CASE\s+WHEN\s+([\w\'\s\.\=\+\-\*\/\(\)]+)\s+IS\s+NULL\s+THEN\s+([\w\'\s\.\=\+\-\*\/\(\)]+)\s+ELSE\s+([\w\'\s\.\=\+\-\*\/\(\)]+)\s+END"},			

				{@"LEN(%1)",
				@"LEN\(([\w\'\s\.\+\-\*\/]+)\)"},
			
				{@"SUBSTRING(%1,%2,%3)",
				@"SUBSTRING\(([\w\'\s\.\+\-\*\/]+)\,([\w\'\s\.\+\-\*\/]+)\,([\w\'\s\.\+\-\*\/]+)\)"},
				{@"CHARINDEX(%2,%1)",
				@"CHARINDEX\(([\w\'\s\.\+\-\*\/]+)\,([\w\'\s\.\+\-\*\/]+)\)"},
				{@"LTRIM(RTRIM(%1))",
				@"LTRIM\(RTRIM\(([\w\'\s\.\+\-\*\/]+)\)\)"},
				{@"LOWER(%1)",
				@"LOWER\(([\w\'\s\.\+\-\*\/]+)\)"},
				{@"UPPER(%1)",
				@"UPPER\(([\w\'\s\.\+\-\*\/]+)\)"},
				{@"DAY(%1)",
				@"DAY\(([\w\'\s\.\+\-\*\/]+)\)"},				
				{@"CAST(%1 AS char)",
				@"CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+char\)"},				
				{@"CAST(%1 AS int)",
				@"CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+int\)"},					
				{@"CAST(%1 AS bigint)",
				@"CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+bigint\)"},	
				{@"CAST(%1 AS float)",
				@"CAST\(([\w\'\s\.\+\-\*\/]+)\s+AS\s+float\)"},									
				{@"CAST(%1 AS datetime)",
				@"CAST\(([\w\(\'\s\.\)\[\]\+\-\*\/]+)\s+AS\s+datetime\)"},								
				{@"CAST(%1 AS varchar(10))",
				@"CAST\(([\w\.]+)\s+AS\s+varchar\(10\)\)"},												
				// convert - bg                
                {@"CONVERT(char, %1, 0)",
				@"CONVERT\(char\,\s+([\w\'\s\.\+\-\*\/]+)\,\s+0\)"},
				{@"CONVERT(char, %1, 1)",
				@"CONVERT\(char\,\s+([\w\'\s\.\+\-\*\/]+)\,\s+1\)"},
				{@"CONVERT(char, %1, 101)",
				@"CONVERT\(char\,\s+([\w\'\s\.\+\-\*\/]+)\,\s+101\)"},
				{@"CONVERT(char, %1, 2)",
				@"CONVERT\(char\,\s+([\w\'\s\.\+\-\*\/]+)\,\s+2\)"},
				{@"CONVERT(char, %1, 102)",
				@"CONVERT\(char\,\s+([\w\'\s\.\+\-\*\/]+)\,\s+102\)"},
				{@"CONVERT(char, %1, 3)",
				@"CONVERT\(char\,\s+([\w\'\s\.\+\-\*\/]+)\,\s+3\)"},
				{@"CONVERT(char, %1, 103)",
				@"CONVERT\(char\,\s+([\w\'\s\.\+\-\*\/]+)\,\s+103\)"},
				{@"CONVERT(char, %1, 4)",
				@"CONVERT\(char\,\s+([\w\'\s\.\+\-\*\/]+)\,\s+4\)"},
				{@"CONVERT(char, %1, 104)",
				@"CONVERT\(char\,\s+([\w\'\s\.\+\-\*\/]+)\,\s+104\)"},
				{@"CONVERT(char, %1, 5)",
				@"CONVERT\(char\,\s+([\w\'\s\.\+\-\*\/]+)\,\s+5\)"},
				{@"CONVERT(char, %1, 105)",
				@"CONVERT\(char\,\s+([\w\'\s\.\+\-\*\/]+)\,\s+105\)"},
				{@"CONVERT(char, %1, 6)",
				@"CONVERT\(char\,\s+([\w\'\s\.\+\-\*\/]+)\,\s+6\)"},
				{@"CONVERT(char, %1, 106)",
				@"CONVERT\(char\,\s+([\w\'\s\.\+\-\*\/]+)\,\s+106\)"},
				{@"CONVERT(char, %1, 7)",
				@"CONVERT\(char\,\s+([\w\'\s\.\+\-\*\/]+)\,\s+7\)"},
				{@"CONVERT(char, %1, 107)",
				@"CONVERT\(char\,\s+([\w\'\s\.\+\-\*\/]+)\,\s+107\)"},
				{@"CONVERT(char, %1, 8)",
				@"CONVERT\(char\,\s+([\w\'\s\.\+\-\*\/]+)\,\s+8\)"},
				{@"CONVERT(char, %1, 9)",
				@"CONVERT\(char\,\s+([\w\'\s\.\+\-\*\/]+)\,\s+9\)"},
				{@"CONVERT(char, %1, 10)",
				@"CONVERT\(char\,\s+([\w\'\s\.\+\-\*\/]+)\,\s+10\)"},
				{@"CONVERT(char, %1, 110)",
				@"CONVERT\(char\,\s+([\w\'\s\.\+\-\*\/]+)\,\s+110\)"},
				{@"CONVERT(char, %1, 11)",
				@"CONVERT\(char\,\s+([\w\'\s\.\+\-\*\/]+)\,\s+11\)"},
				{@"CONVERT(char, %1, 111)",
				@"CONVERT\(char\,\s+([\w\'\s\.\+\-\*\/]+)\,\s+111\)"},
				{@"CONVERT(char, %1, 12)",
				@"CONVERT\(char\,\s+([\w\'\s\.\+\-\*\/]+)\,\s+12\)"},
				{@"CONVERT(char, %1, 112)",
				@"CONVERT\(char\,\s+([\w\'\s\.\+\-\*\/]+)\,\s+112\)"},
				{@"CONVERT(char, %1, 13)",
				@"CONVERT\(char\,\s+([\w\'\s\.\+\-\*\/]+)\,\s+13\)"},
				{@"CONVERT(char, %1, 14)",
				@"CONVERT\(char\,\s+([\w\'\s\.\+\-\*\/]+)\,\s+14\)"},
				{@"CONVERT(char, %1, 20)",
				@"CONVERT\(char\,\s+([\w\'\s\.\+\-\*\/]+)\,\s+20\)"},
				{@"CONVERT(char, %1, 21)",
				@"CONVERT\(char\,\s+([\w\'\s\.\+\-\*\/]+)\,\s+21\)"},
				{@"CONVERT(char, %1, 126)",
				@"CONVERT\(char\,\s+([\w\'\s\.\+\-\*\/]+)\,\s+126\)"},
				{@"CONVERT(char, %1, 130)",
				@"CONVERT\(char\,\s+([\w\'\s\.\+\-\*\/]+)\,\s+130\)"},
				{@"CONVERT(char, %1, 131)",
				@"CONVERT\(char\,\s+([\w\'\s\.\+\-\*\/]+)\,\s+131\)"},

				{@"RIGHT(REPLICATE('%1', %2) + CAST(LTRIM(STR(%3, 50, %4)) AS varchar(%2)), %2)",
				@"RIGHT\(REPLICATE\(\'()w+\'\,\s+([\w\'\s\.\+\-\*\/]+)\)\s+\+\s+CAST\(LTRIM\(STR\(([\w\'\s\.\+\-\*\/]+)\,\s+50\,\s+([\w\'\s\.\+\-\*\/]+)\)\)\s+AS\s+varchar\(([\w\'\s\.\+\-\*\/]+)\)\)\,\s+([\w\'\s\.\+\-\*\/]+)\)"},	

				{@"ISNULL(%1,%2)",
				@"ISNULL\(([\w\'\s\.\+\,\[\]\-\*\(\)\/\=]+?)\,([\w\'\s\.\+\-\*\/\=]+)\)"},				
				{@"NOT (SELECT %1) IS NULL",
				@"NOT\s(\(SELECT([\w\'\.\s\=\%\,\+\-\*\(\)\/]+)\))\s+IS\s+NULL"},												
				{@"%1 IS NULL",
				@"([\w\'\.\+\-\*\(\)\/]+)\s+IS\s+NULL"},
				{@"IsNumeric(%1)",
				@"IsNumeric\(([\w\.]+)\)"},
				{@"'%1-%2-%3 %4:%5:%6'",
				@"\'(\d\d\d\d)\-(\d\d)\-(\d\d)\s(\d\d)\:(\d\d)\:(\d\d)\'"},
				{@"'%1-%2-%3'",
				@"\'(\d\d\d\d)\-(\d\d)\-(\d\d)'"},				
				{@"(SELECT TOP %1 %2)",
				@"\(SELECT\s+TOP\s+(\d+)([\w\s\.\=]+)\)"}, 
				{@"SELECT TOP %1 %2",
				@"SELECT\s+TOP\s+(\d+)([\w\W\s\S]+)"}, 
				// SELECT (COUNT ( -> counting when last column is used with alias - in ORDER BY clause it doesn't work from the reason - SELECT COUNT(*) AS ct ORDER BY ct DESC
				// therefore it is replaced to "SELECT COUNT(*) AS ct ORDER BY COUNT(*) DESC" - in Access SELECT COUNT % is replaced with COUNT(*) AS 1 for aliasing
				{@"SELECT COUNT%1 %2",
				@"SELECT\s+(COUNT\([\w\W\s\S]+\))\sAS\s(?<word>\w+)([\w\W\,s\S]+)\sORDER BY\s\k<word>"},
				{@"FLOOR(%1)",
				@"FLOOR\(([\w\'\s\.\+\-\*\/]+)\)"},
				{@"CEILING(%1)",
				@"CEILING\(([\w\'\s\.\+\-\*\/]+)\)"},
				// Access version
				{@"GETDATE()",
				@"GETDATE\(\)"},				
				{@"DATEPART(""ww"",%1)",
				@"DATEPART\(\""ww\""\,([\w\s\.\[\]]+)\)"},
				{@"DATEPART(""HH"",%1)",
				@"DATEPART\(\""HH\""\,([\w\s\.\[\]]+)\)"},
				{@"DATEPART(""MI"",%1)",
				@"DATEPART\(\""MI\""\,([\w\s\.\[\]]+)\)"},	
				{@"SIGN(%1)",
				@"SIGN\(([\w\'\s\.\+\-\*\/]+)\)"},
				{@"DATEPART(""dw"",%1)",
				@"DATEPART\(\""dw\""\,([\w\s\.\[\]]+)\)"},
			};
            // replacement for OleDB
            string[,] ODBC =
			{
				{
					"CHOOSE(%1,%2,%3,%4,%5,%6,%7,%8,%9,%10,%11)",
					"CHOOSE($1,$2,$3,$4,$5,$6,$7,$8,$9,$10,$11)"
				},
				{
					"CHOOSE(%1,%2,%3,%4,%5,%6,%7,%8,%9,%10)",
					"CHOOSE($1,$2,$3,$4,$5,$6,$7,$8,$9,$10)"
				},
				{
					"CHOOSE(%1,%2,%3,%4,%5,%6,%7,%8,%9)",
					"CHOOSE($1,$2,$3,$4,$5,$6,$7,$8,$9)"
				}, 
				{
					"CHOOSE(%1,%2,%3,%4,%5,%6,%7,%8)",
                    "CHOOSE($1,$2,$3,$4,$5,$6,$7,$8)"
				}, 
				{
					"CHOOSE(%1,%2,%3,%4,%5,%6,%7)",
                    "CHOOSE($1,$2,$3,$4,$5,$6,$7)"
				}, 
				{
					"CHOOSE(%1,%2,%3,%4,%5,%6)",
                    "CHOOSE($1,$2,$3,$4,$5,$6)"
				}, 
				{
					"CHOOSE(%1,%2,%3,%4,%5)",
                    "CHOOSE($1,$2,$3,$4,$5)"
				}, 
				{
					"CHOOSE(%1,%2,%3,%4)",
                    "CHOOSE($1,$2,$3,$4)"
				}, 
				{
					"CHOOSE(%1,%2,%3,%4,%5,%6,%7,%8,%9,%10,%11)",
					"CHOOSE($1,$2,$3,$4,$5,$6,$7,$8,$9,$10,$11)"
				},
				{
					"CHOOSE(%1,%2,%3,%4,%5,%6,%7,%8,%9,%10)",
                    "CHOOSE($1,$2,$3,$4,$5,$6,$7,$8,$9,$10)"
				},
				{
					"CHOOSE(%1,%2,%3,%4,%5,%6,%7,%8,%9)",
                    "CHOOSE($1,$2,$3,$4,$5,$6,$7,$8,$9)"
				}, 
				{
					"CHOOSE(%1,%2,%3,%4,%5,%6,%7,%8)",
                    "CHOOSE($1,$2,$3,$4,$5,$6,$7,$8)"
				}, 
				{
					"CHOOSE(%1,%2,%3,%4,%5,%6,%7)",
                    "CHOOSE($1,$2,$3,$4,$5,$6,$7)"
				}, 
				{
					"CHOOSE(%1,%2,%3,%4,%5,%6)",
                    "CHOOSE($1,$2,$3,$4,$5,$6)"
				}, 
				{
					"CHOOSE(%1,%2,%3,%4,%5)",
                    "CHOOSE($1,$2,$3,$4,$5)"
				}, 
				{
					"CHOOSE(%1,%2,%3,%4)",
                    "CHOOSE($1,$2,$3,$4)"
				}, 
				{
					"IIF(%1 = %2 OR %1 = %4,%3,%6)",
                    "IIF($1 = $2 OR $1 = $4,$3,$6)"
				}, 
				{ 
					"IIF(%1=%2,%3,%4)",
                    "IIF($1=$2,$3,$4)"
				},
				{
					"SUM(IIF(%1=%2,%3,%4))",
                    "SUM(IIF($1=$2,$3,$4))"
				},
				{ 
					"IIF(%1 AND %2,%3,%4)",
                    "IIF($1 AND $2,$3,$4)"
				},
				{ 
					"IIF(%1 = %2,%3,%4)",
                    "IIF($1 = $2,$3,$4)"
				},
				{ 
					"IIF(ISNULL(%1),%2,%3)",
                    "IIF(ISNULL($1),$2,$3)"
				},
				{
					"LEN(%1)",
                    "LEN($1)"
				},
				{
					"MID(%1,%2,%3)",
                    "MID($1,$2,$3)"
				},
				{
					"INSTR(%1,%2)",
                    "INSTR($2,$1)"
				},
				{
					"TRIM(%1)",
                    "TRIM($1)"
				},
				{
					"LCASE(%1)",
                    "LCASE($1)"
				},
				{
					"UCASE(%1)",
                    "UCASE($1)"
				},
				{
					"DAY(%1)",
                    "DAY($1)"
				},
				{
					"CSTR(%1)",
                    "CSTR($1)"
				},
				{
					"CINT(%1)",
                    "CINT($1)"
				},
				{
					"CDBL(%1)",
                    "CDBL($1)"
				},
				{
					"VAL(%1)",
                    "VAL($1)"
				},
				{
					"CDATE(%1)",
                    "CDATE($1)"
				},
				{
					"CSTR(%1)",
                    "CSTR($1)"
				},
				{
					"FORMAT(%1, 'MMM dd yyyy hh:nn')",
                    "FORMAT($1, 'MMM dd yyyy hh:nn')"
				},	
				{
					"FORMAT(%1, 'MM\\/dd\\/yy')",
                    "FORMAT($1, 'MM\\/dd\\/yy')"
				},	
				{
					"FORMAT(%1, 'MM\\/dd\\/yyyy')",
                    "FORMAT($1, 'MM\\/dd\\/yyyy')"
				},	
				{
					"FORMAT(%1, 'yy.MM.dd')",
                    "FORMAT($1, 'yy.MM.dd')"
				},	
				{
					"FORMAT(%1, 'yyyy.MM.dd')",
                    "FORMAT($1, 'yyyy.MM.dd')"
				},			
				{
					"FORMAT(%1, 'dd\\/MM\\/yy')",
                    "FORMAT($1, 'dd\\/MM\\/yy')"
				},		
				{
					"FORMAT(%1, 'dd\\/MM\\/yyyy')",
                    "FORMAT($1, 'dd\\/MM\\/yyyy')"
				},		
				{
					"FORMAT(%1, 'dd.MM.yy')",
                    "FORMAT($1, 'dd.MM.yy')"
				},	
				{
					"FORMAT(%1, 'dd.MM.yyyy')",
                    "FORMAT($1, 'dd.MM.yyyy')"
				},	
				{
					"FORMAT(%1, 'dd-MM-yy')",
                    "FORMAT($1, 'dd-MM-yy')"
				},		
				{
					"FORMAT(%1, 'dd-MM-yyyy')",
                    "FORMAT($1, 'dd-MM-yyyy')"
				},	
				{
					"FORMAT(%1, 'dd MMM yy')",
                    "FORMAT($1, 'dd MMM yy')"
				},	
				{
					"FORMAT(%1, 'dd MMM yyyy')",
                    "FORMAT($1, 'dd MMM yyyy')"
				},	
				{
					"FORMAT(%1, 'MMM dd, yy')",
                    "FORMAT($1, 'MMM dd, yy')"
				},	
				{
					"FORMAT(%1, 'MMM dd, yyyy')",
                    "FORMAT($1, 'MMM dd, yyyy')"
				},	
				{
					"FORMAT(%1, 'hh:nn:ss')",
                    "FORMAT($1, 'hh:nn:ss')"
				},	
				{
					"FORMAT(%1, 'MMM dd yyyy hh:nn:ss')",
                    "FORMAT($1, 'MMM dd yyyy hh:nn:ss')"
				},	
				{
					"FORMAT(%1, 'MM-dd-yy')",
                    "FORMAT($1, 'MM-dd-yy')"
				},	
				{
					"FORMAT(%1, 'MM-dd-yyyy')",
                    "FORMAT($1, 'MM-dd-yyyy')"
				},			
				{
					"FORMAT(%1, 'yy\\/MM\\/dd')",
                    "FORMAT($1, 'yy\\/MM\\/dd')"
				},		
				{
					"FORMAT(%1, 'yyyy\\/MM\\/dd')",
                    "FORMAT($1, 'yyyy\\/MM\\/dd')"
				},		
				{
					"FORMAT(%1, 'yyMMdd')",
                    "FORMAT($1, 'yyMMdd')"
				},										
				{
					"FORMAT(%1, 'yyyyMMdd')",
                    "FORMAT($1, 'yyyyMMdd')"
				},		
				{
					"FORMAT(%1, 'dd MMM yyyy HH:nn:ss')",
                    "FORMAT($1, 'dd MMM yyyy HH:nn:ss')"
				},				
				{
					"FORMAT(%1, 'HH:nn:ss')",
                    "FORMAT($1, 'HH:nn:ss')"
				},				
				{
					"FORMAT(%1, 'yyyy-MM-dd HH:nn:ss')",
                    "FORMAT($1, 'yyyy-MM-dd HH:nn:ss')"
				},		
				{
					"FORMAT(%1, 'yyyy-MM-dd HH:nn:ss')",
                    "FORMAT($1, 'yyyy-MM-dd HH:nn:ss')"
				},
				{
					"FORMAT(%1, 'yyyy-MM-dd HH:nn:ss')",
                    "FORMAT($1, 'yyyy-MM-dd HH:nn:ss')"
				},
				{
					"FORMAT(%1, 'dd MMM yyyy hh:nn:ss')",
                    "FORMAT($1, 'dd MMM yyyy hh:nn:ss')"
				},
				{
					"FORMAT(%1, 'dd\\/MM\\/yy hh:nn:ss')",
                    "FORMAT($1, 'dd\\/MM\\/yy hh:nn:ss')"
				},
				{
					"FORMAT(%3, STRING(%4-%2-1, '%1' & '.' & STRING(%4,'%1'))",
                    "FORMAT($3, STRING($4-$2-1, '$1') & '.' & STRING($4,'$1'))"
				},
				{
					"IIF(ISNULL(%1),%2,%1)",
                    "IIF(ISNULL($1),$2,$1)"
				},
				{
					"NOT ISNULL(%1)",
                    " NOT ISNULL($1)"
				},
				{
					"ISNULL(%1)",
                    "ISNULL(($1))"
				},
				{
					"IsNumeric(%1)",
					"ABS(IsNumeric($1))"
				},
				{
					"#%2-%3-%1 %4:%5:%6#",
                    "#$2-$3-$1 $4:$5:$6#"
				},
				{
					"#%2-%3-%1#",
                    "#$2-$3-$1#"
				},
				{
					"(SELECT TOP %1 %2)",
                    "(SELECT TOP $1$2)"
				}, 
				{
					"SELECT TOP %1 %2",
                    "SELECT TOP $1$2"
				}, 
				// SELECT (COUNT ( -> counting when last column is used with alias - in ORDER BY clause it doesn't work from the reason - SELECT COUNT(*) AS ct ORDER BY ct DESC
				// therefore it is replaced to "SELECT COUNT(*) AS ct ORDER BY COUNT(*) DESC"
				{
					"SELECT COUNT%1 %2",
                    "SELECT $1 AS $3$2 ORDER BY $1"
				},
				{
					"FIX(%1)",
                    "FIX($1)"
				},
				{
					"FIX(%1-0.000001)+1",
                    "FIX(($1-0.000001))+1"
				},
				// Access version
				{
					"NOW()",
                    "NOW()"
				},					
				{
					"DATEPART(\"ww\",%1)",
                    "DATEPART(\"ww\",$1)"
				},
			
				{
					"DATEPART(\"h\",%1)",
                    "DATEPART(\"h\",$1)"
				},
				
				{
					"DATEPART(\"n\",%1)",
                    "DATEPART(\"n\",$1)"
				},
				
				{
					"SGN(%1)",
                    "SGN($1)"
				},
				
				{
					"WEEKDAY(%1)",
                    "WEEKDAY($1)"
				},
			};
            int i = 0;
            // Every replacement works on this copy, and the raw sqlString stays the cache key.
            string sqlOleDBValue = sqlString;
            string existingQuery = null;
            // A cache hit returns before any translation. Changes to the tables or to the rewrites
            // below therefore do not reach texts this instance has already cached.
            if (cacheQuery)
            {
                existingQuery = GetSQLFromHashTable(sqlString);
                // A miss comes back as string.Empty, so translation continues.
                if (existingQuery != string.Empty)
                    return existingQuery;
            }
            switch (m_DatabaseType)
            {
                case DatabaseType.MSAccess:
                    // Only Access text is translated. Each row's pattern is replaced everywhere
                    // with the matching ODBC template, whose $n are the captured groups. For
                    // example, "LOWER(Name)" becomes "LCASE(Name)", and "CHARINDEX('a',Name)"
                    // becomes "INSTR(Name,'a')" with its arguments swapped.
                    for (i = 0; i <= SQL.GetUpperBound(0); i++)
                    {
                        Regex regSQL = new Regex(SQL[i, 1], RegexOptions.IgnoreCase);
                        sqlOleDBValue = regSQL.Replace(sqlOleDBValue, ODBC[i, 1]);
                    }

                    // An equality test of Price, PriceIn or Qtty against ?, preceded by whitespace
                    // or a comma, becomes a tolerance test. " Price = ?" becomes "
                    // ABS(Price-?)<0.0000001", so values within that margin count as equal.
                    // Matching is case-sensitive, and "UnitPrice = ?" is left alone because a
                    // letter precedes Price.
                    sqlOleDBValue = Regex.Replace(sqlOleDBValue, @"([\s\,]+)Price\s+\=\s+\?", "$1ABS(Price-?)<0.0000001");
                    sqlOleDBValue = Regex.Replace(sqlOleDBValue, @"([\s\,]+)PriceIn\s+\=\s+\?", "$1ABS(PriceIn-?)<0.0000001");
                    sqlOleDBValue = Regex.Replace(sqlOleDBValue, @"([\s\,]+)Qtty\s+\=\s+\?", "$1ABS(Qtty-?)<0.0000001");
                    break;

                case DatabaseType.MSSqlServer:
                    // This is the SQL Server form of the same tolerance rewrite. It targets
                    // @ParameterN names because PrepareParameterStrings has already replaced each
                    // ? by the time this runs. The pattern \d+ takes every digit, so @Parameter12
                    // stays whole.
                    sqlOleDBValue = Regex.Replace(sqlOleDBValue, @"([\s\,]+)Price\s+\=\s+(\@Parameter\d+)", "$1ABS(Price-$2)<0.0000001");
                    sqlOleDBValue = Regex.Replace(sqlOleDBValue, @"([\s\,]+)PriceIn\s+\=\s+(\@Parameter\d+)", "$1ABS(PriceIn-$2)<0.0000001");
                    sqlOleDBValue = Regex.Replace(sqlOleDBValue, @"([\s\,]+)Qtty\s+\=\s+(\@Parameter\d+)", "$1ABS(Qtty-$2)<0.0000001");
                    break;
            }

            // This runs for both providers. In text that contains INSERT, a run of two digits, a
            // dot, two digits, a dot and four digits is reordered from dd.MM.yyyy to yyyy-MM-dd.
            // The greedy first group makes each pass rewrite the last remaining match, and the
            // loop repeats until none is left; a rewritten value no longer matches.
            while (Regex.Match(sqlOleDBValue, @"(INSERT[\w\W\s\S]+)(\d\d)\.(\d\d)\.(\d\d\d\d)").Success)
                sqlOleDBValue = Regex.Replace(sqlOleDBValue, @"(INSERT[\w\W\s\S]+)(\d\d)\.(\d\d)\.(\d\d\d\d)", "$1$4-$3-$2");

            // The same reordering applies to text containing UPDATE. Both keywords are matched
            // case-sensitively, so a lower-case update keeps its dd.MM.yyyy values as written.
            while (Regex.Match(sqlOleDBValue, @"(UPDATE[\w\W\s\S]+)(\d\d)\.(\d\d)\.(\d\d\d\d)").Success)
                sqlOleDBValue = Regex.Replace(sqlOleDBValue, @"(UPDATE[\w\W\s\S]+)(\d\d)\.(\d\d)\.(\d\d\d\d)", "$1$4-$3-$2");

            // The result is stored under the raw text, so identical raw text returns it next time.
            // Texts that differ only in spacing or letter case are cached and translated
            // separately.
            if (cacheQuery == true)
                htSQL.Add(sqlString, sqlOleDBValue);

            return sqlOleDBValue;
        }
    }
}
