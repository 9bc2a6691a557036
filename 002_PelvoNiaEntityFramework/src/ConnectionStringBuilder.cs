using System.Reflection;
namespace PelvoNia.EntityFramework
{
    public class ConnectionStringBuilder
    {
        /// <summary>
        /// i.e localhost\SQLEXPRESS,1433. IP address and port or Server name and instance name
        /// </summary>
        public string? DataSource { get; set; }
        /// <summary>
        /// seconds timeout connection.
        /// </summary>
        public int? ConnectionTimeOut { get; set; }
        /// <summary>
        /// Initial Catalog
        /// </summary>
        public string? DatabaseName { get; set; }
        /// <summary>
        /// The number of reconnections attempted after identifying that there was an idle connection failure.
        /// This must be an integer between 0 and 255. Default is 1.
        /// </summary>
        public int? ConnectRetryCount { get; set; }
        /// <summary>
        ///  Value must be between " 1 and 60 " seconds
        /// </summary>
        public int? ConnectRetryInterval { get; set; }
        /// <summary>
        /// when set to true, SQL Server uses SSL encryption for all data sent between the client and server. if the tserver doesnt have a certificate, set to false
        /// i.e Encrypt =false
        /// </summary>
        public bool? Encrypt { get; set; }
        /// <summary>
        /// When false, User ID and Password are specified in the connection. 
        /// i.e, IntegratedSecurity=false;Integrated Security=SSPI,"Integrated Security=false && TrustedConnection=false"
        /// </summary>
        public bool? IntegratedSecurity { get; set; }
        /// <summary>
        /// it decides whether to validate server Certificate.
        /// </summary>
        public bool? TrustServerCertificate { get; set; }
        /// <summary>
        /// you can perform multiple operation in a single connection
        /// </summary>
        public bool? MultipleActiveResultSets { get; set; }
        /// <summary>
        /// no need to change default value. true or false specifies whether the connection object can return information that can be used to open a connection without prompting for credentials.
        /// </summary>
        public bool? PersistSecurityInfo { get; set; }
        /// <summary>
        /// Password, works only if IntegratedSecurity is set to false
        /// </summary>
        public string? Password { get; set; }
        /// <summary>
        /// like username , works only if IntegratedSecurity is set to false
        /// </summary>
        public string? UserName { get; set; }
        /// <summary>
        ///when set to true, hosts SQL Server as a named instance under a user identity. If false, a special instance of SQL Server will be started under a system identity
        /// </summary>
        public bool? UserInstance { get; set; }
        /// <summary>
        /// Determines if authentication to database is done with Windows authentication, that is, current user Windows identity interacts with database
        /// </summary>
        public bool? TrustedConnection { get; set; }

        /// <summary>
        /// Applies the setter only when the optional setting was supplied, so unset properties
        /// leave the SqlClient default in place and are left out of the resulting string. The value
        /// is boxed, so a null int? or bool? arrives here as null.
        /// </summary>
        private static void SetConnectionStringBuilder(System.Data.SqlClient.SqlConnectionStringBuilder sqlConnectionBuilder,
            object value, Action<System.Data.SqlClient.SqlConnectionStringBuilder> builderAction)
        {
            if (value != null)
            {
                builderAction(sqlConnectionBuilder);
            }
        }

        /// <summary>
        /// sql server
        /// </summary>
        /// <returns></returns>
        public string? BuildConnectionString()
        {
            // Delegates to the static overload; because this is never null here, the result is
            // never null.
            return BuildConnectionString(this);
        }

        /// <summary>
        /// Shortcut for a local named instance using Windows authentication, e.g. databaseName
        /// "Shop" gives Data Source ".\SQLEXPRESS" and Initial Catalog "Shop".
        /// </summary>
        public static ConnectionStringBuilder UseDefaultBuilder(string databaseName, string instanceName = "SQLEXPRESS")
        {
            return DefaultConnectionStringBuilder.UseDefaultBuilder(databaseName, instanceName);
        }

        /// <summary>
        /// Maps every non-null property onto a SqlConnectionStringBuilder and returns its
        /// connection string, or null when the argument is null.
        /// </summary>
        public static string? BuildConnectionString(ConnectionStringBuilder connectionString)
        {
            if (connectionString != null)
            {
                System.Data.SqlClient.SqlConnectionStringBuilder sqlConnectionBuilder= new System.Data.SqlClient.SqlConnectionStringBuilder();
                // The "?? 0" and "?? false" fallbacks below never take effect, since each setter
                // runs only after the value has been checked for null.
                SetConnectionStringBuilder(sqlConnectionBuilder, connectionString.ConnectionTimeOut,
                    builder => builder.ConnectTimeout = connectionString.ConnectionTimeOut ?? 0);
                SetConnectionStringBuilder(sqlConnectionBuilder, connectionString.DataSource,
                    builder => builder.DataSource = connectionString.DataSource);
                SetConnectionStringBuilder(sqlConnectionBuilder, connectionString.DatabaseName,
                    builder => builder.InitialCatalog = connectionString.DatabaseName);
                SetConnectionStringBuilder(sqlConnectionBuilder, connectionString.ConnectRetryCount,
                    builder => builder.ConnectRetryCount = connectionString.ConnectRetryCount ?? 0);
                SetConnectionStringBuilder(sqlConnectionBuilder, connectionString.ConnectRetryInterval,
                    builder => builder.ConnectRetryInterval = connectionString.ConnectRetryInterval ?? 0);
                SetConnectionStringBuilder(sqlConnectionBuilder, connectionString.Encrypt,
                    builder => builder.Encrypt = connectionString.Encrypt ?? false);
                SetConnectionStringBuilder(sqlConnectionBuilder, connectionString.IntegratedSecurity,
                    builder => builder.IntegratedSecurity = connectionString.IntegratedSecurity ?? false);
                SetConnectionStringBuilder(sqlConnectionBuilder, connectionString.TrustServerCertificate,
                    builder => builder.TrustServerCertificate = connectionString.TrustServerCertificate ?? false);
                SetConnectionStringBuilder(sqlConnectionBuilder, connectionString.MultipleActiveResultSets,
                    builder => builder.MultipleActiveResultSets = connectionString.MultipleActiveResultSets ?? false);
                SetConnectionStringBuilder(sqlConnectionBuilder, connectionString.PersistSecurityInfo,
                    builder => builder.PersistSecurityInfo = connectionString.PersistSecurityInfo ?? false);
                // Trusted_Connection has no typed property on SqlConnectionStringBuilder, so it is
                // added by keyword; SqlClient treats it as a synonym of Integrated Security, and a
                // later write to either overrides the earlier one.
                SetConnectionStringBuilder(sqlConnectionBuilder, connectionString.TrustedConnection,
                    builder => builder.Add("Trusted_Connection", connectionString.TrustedConnection ?? false));
                SetConnectionStringBuilder(sqlConnectionBuilder, connectionString.Password,
                    builder => builder.Password = connectionString.Password);
                SetConnectionStringBuilder(sqlConnectionBuilder, connectionString.UserName,
                    builder => builder.UserID = connectionString.UserName);
                SetConnectionStringBuilder(sqlConnectionBuilder, connectionString.UserInstance,
                    builder => builder.UserInstance = connectionString.UserInstance ?? false);
                // Adding the same keyword again overwrites the earlier value instead of
                // duplicating it, so the resulting string holds Trusted_Connection once.
                SetConnectionStringBuilder(sqlConnectionBuilder, connectionString.TrustedConnection,
                    builder => builder.Add("Trusted_Connection", connectionString.TrustedConnection ?? false));

                return sqlConnectionBuilder.ConnectionString;
            }
            return null;
        }
    }

    /// <summary>
    /// Produces the ready local-instance defaults: Windows authentication, MARS on, and the server
    /// certificate accepted without validation.
    /// </summary>
    internal static class DefaultConnectionStringBuilder
    {
        public static ConnectionStringBuilder UseDefaultBuilder(string databaseName, string instanceName = "SQLEXPRESS")
        {
            return new ConnectionStringBuilder()
            {
                DatabaseName = databaseName,
                DataSource = @".\" + instanceName,
                TrustedConnection = true,
                MultipleActiveResultSets = true,
                IntegratedSecurity = true,
                TrustServerCertificate = true
            };
        }
    }

  

    /// <summary>
    /// One filter condition or query parameter. Children starts as an empty list, so callers can
    /// add to it without a null check.
    /// </summary>
    public class ExpressionNode
    {
        public string? Operands { get; set; }
        public object? Value { get; set; }
        public string? Name { get; set; }
        public string? Join { get; set; }
        public Type? Type { get; set; }
        public string? NameString { get; set; }

        public List<ExpressionNode>? Children { get; set; }

        public ExpressionNode() 
        { 
            Children = new List<ExpressionNode>();
        }

        public static IEnumerable<ExpressionNode> ConvertToNode(object obj)
        {
            Type objType = obj.GetType();
            var expressionNodes = new List<ExpressionNode>();
            var properties =   objType.GetProperties();
            foreach ( var property in properties )
            {
                ExpressionNode exp = new ExpressionNode();
                exp.Name = "@" + property.Name;
                exp.Value = property.GetValue(obj);
                exp.Type = property.PropertyType;
                expressionNodes.Add(exp);
            }
            return expressionNodes;
        }
    }
}
