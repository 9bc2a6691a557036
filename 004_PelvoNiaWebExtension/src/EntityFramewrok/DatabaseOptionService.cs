/*
 * Works out the DatabaseOptions used for a database connection. GetOptions applies a caller's
 * builder to a fresh options object. During an HTTP request, if the ".TestMode" settings are
 * enabled and the user has the "Test" role, it fills an empty connection string from test mode and
 * returns early. Otherwise an empty connection string is read from the
 * "ConnectionStrings.ConnectionString" configuration key, which must be present and non-empty.
 */
using PelvoNia.Configuration;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using System;
using System.Security.Claims;

namespace PelvoNia.Web.Extension.EntityFramewrok
{
    /// <summary>
    /// Settings read from the ".TestMode" configuration entry; Enabled keeps its true initializer
    /// when the JSON omits it.
    /// </summary>
    public class TestMode
    {
        [JsonProperty("ConnectionString")]
        public string ConnectionString { get; set; }

        [JsonProperty("Enabled")]
        public bool Enabled { get; set; } = true;

    }

    public class DatabaseOptionService : IDatabaseOption
    {
        public IHttpContextAccessor HttpContextAccessor { get; set; }

        public IConfiguration Configuration { get; set; }

        public DatabaseOptionService(IHttpContextAccessor httpContextAccessor,IConfiguration configuration)
        {
            HttpContextAccessor = httpContextAccessor;
            this.Configuration = configuration;
        }
        /// <summary>
        /// A connection string set by the builder always wins; the test-mode and configuration
        /// values only fill an empty one.
        /// </summary>
        public EntityFramework.DatabaseOptions GetOptions(Func<EntityFramework.DatabaseOptions,EntityFramework.DatabaseOptions> optionBuilder)
        {
            var options = new EntityFramework.DatabaseOptions();

            if (optionBuilder != null)
            {
                options = optionBuilder.Invoke(options);
            }

            var httpContext = HttpContextAccessor.HttpContext;

            if (httpContext != null)
            {
                var testMode = Configuration.Get<TestMode>(".TestMode");

                if (testMode != null)
                {
                    if (testMode.Enabled && httpContext.User.IsInRole("Test"))
                    {
                        if (string.IsNullOrEmpty(options.ConnectionString))
                        {
                            options.ConnectionString = testMode.ConnectionString;
                        }

                        // Returning here skips the configuration lookup, so a test user never
                        // reaches GetConnectionString and gets the test-mode value as it stands.
                        return options;
                    }
                }

            }

            if (string.IsNullOrEmpty(options.ConnectionString))
            {
                options.ConnectionString = GetConnectionString(Configuration);
            }

            return options;
        }

        private string GetConnectionString(IConfiguration configuration)
        {
            var connectionString = configuration["ConnectionStrings.ConnectionString"];

            // A null value and an empty value raise DatabaseExceptions with different messages;
            // both end option building.
            if (connectionString == null) throw new EntityFramework.DatabaseException("the connectionstring can not be found in appsettings.json file.{ConnectionStrings.ConnectionString} ");

            if (string.IsNullOrEmpty(connectionString)) throw new EntityFramework.DatabaseException("the connectionString value can not be null or empty");

            return connectionString;
        }
    }


    /// <summary>
    /// The service AddDatabaseOption resolves to build options during registration.
    /// </summary>
    public interface IDatabaseOption
    {
        IHttpContextAccessor HttpContextAccessor { get; set; }

        IConfiguration Configuration { get; set; }

        EntityFramework.DatabaseOptions GetOptions(Func<EntityFramework.DatabaseOptions,EntityFramework.DatabaseOptions> optionBuilder);
    }
}
