using PelvoNia.Web.Security;
using System.Data.Common;

namespace PelvoNia.EntityFramework
{
    /// <summary>
    /// Settings for the engine. ConnectionTimeOut defaults to 500000, MaxPoolSize to 3000 and
    /// MinPoolSize to 100.
    /// </summary>
    public class DatabaseOptions
    {
        /// <summary>
        /// setup the datbas connection
        /// </summary>
        public string? ConnectionString { get; set; }
        /// <summary>
        /// gets or sets an existing database connection
        /// </summary>
        public DbConnection? Connection { get; set; }
        /// <summary>
        /// used to to setup the database connection on server
        /// </summary>
        public ConnectionStringBuilder? ConnectionStringBuilder { get; set; }
        private bool connectionAlive = false;
        /// <summary>
        /// keep connection alive. default is false
        /// </summary>
        public bool ConnectionAlive { get => connectionAlive; set => connectionAlive = value; }
        /// <summary>
        /// gets or sets the connection timeout. default is 500000
        /// </summary>
        public int ConnectionTimeOut { get; set; } = 500000;
        /// <summary>
        ///  gets or set the maximum pool connection default :3000 connections
        /// </summary>
        public int MaxPoolSize { get; set; } = 3000;
        /// <summary>
        /// gets or set the minimum pool connection default : 100 connections
        /// </summary>
        public int MinPoolSize { get; set; } = 100;
        /// <summary>
        /// true when the connection string comes from the appsettings file
        /// </summary>
        public bool IsAppsetting { get; set; }
    }
}
