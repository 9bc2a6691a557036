/*
 * Tests the extensions that turn configuration into DatabaseOptions and register DbContext types.
 * Each case writes a settings file, registers an IConfiguration over it and an
 * IHttpContextAccessor holding an optional request, then calls AddDatabaseOption,
 * AddEntityDbContext or AddEntityDbContextFromRuntime and reads back the resolved connection
 * string. One case builds a DbContext subclass at run time to show that contexts are found by
 * scanning an assembly. The last case covers ReplaceService, which leaves one registration per
 * service type.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using PelvoNia.Configuration;
using PelvoNia.EntityFramework;
using PelvoNia.Web.Extension;
using Xunit;

namespace Backend.Tests.Extension
{
    public class EntityFrameworkExtensionTests
    {
        /// <summary>
        /// A context type must have a constructor taking DatabaseOptions for the container to build
        /// it.
        /// </summary>
        public class SchoolContext : DbContext
        {
            public SchoolContext(DatabaseOptions options) : base(options) { }
        }

        private const string Main = "Server=main;Database=School";
        private const string Test = "Server=test;Database=School";

        /// <summary>
        /// A null context leaves the accessor without a request, as outside any HTTP call; the
        /// configuration is one shared instance returned in every scope.
        /// </summary>
        private static IServiceCollection Services(string json, HttpContext context = null)
        {
            var configuration = new Configuration(new ConfigurationOption { ConfigurationPath = ConfigurationExtensionTests.WriteSettings(json) });
            return new ServiceCollection()
                .AddSingleton<IHttpContextAccessor>(new HttpContextAccessor { HttpContext = context })
                .AddScoped<IConfiguration>(_ => configuration);
        }

        /// <summary>
        /// The "cookie" authentication type makes the identity authenticated, so its role claim
        /// counts.
        /// </summary>
        private static HttpContext Request(string role) =>
            new DefaultHttpContext { User = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.Role, role) }, "cookie")) };

        /// <summary>
        /// A null builder means the connection string comes only from configuration and the
        /// request.
        /// </summary>
        private static string ConnectionString(IServiceCollection services, Func<DatabaseOptions, DatabaseOptions> builder = null) =>
            services.AddDatabaseOption(builder).BuildServiceProvider().GetRequiredService<DatabaseOptions>().ConnectionString;

        [Fact]
        public void TestModeConnectionStringServesOnlyTestUsersWhenEnabled()
        {
            // The doubled braces are literal braces in the interpolated string; ENABLED is left as
            // a placeholder so the same JSON can carry an unquoted true or false.
            var settings = $"{{ \"ConnectionStrings\": {{ \"ConnectionString\": \"{Main}\" }}, \"TestMode\": {{ \"Enabled\": ENABLED, \"ConnectionString\": \"{Test}\" }} }}";
            var enabled = settings.Replace("ENABLED", "true");

            // Test mode takes effect only when Enabled is true and the user holds the "Test" role;
            // a "Teacher", no request at all, or Enabled false each fall back to the main string.
            Assert.Equal(Test, ConnectionString(Services(enabled, Request("Test"))));
            Assert.Equal(Main, ConnectionString(Services(enabled, Request("Teacher"))));
            Assert.Equal(Main, ConnectionString(Services(enabled)));
            Assert.Equal(Main, ConnectionString(Services(settings.Replace("ENABLED", "false"), Request("Test"))));
            // A connection string from the builder wins over both.
            Assert.Equal("Server=own", ConnectionString(Services(enabled, Request("Test")), o => { o.ConnectionString = "Server=own"; return o; }));
        }

        [Fact]
        public void MissingConnectionStringThrows()
        {
            // An absent section and an empty string both throw while the option is being
            // registered, before anything is resolved.
            Assert.Throws<DatabaseException>(() => Services("{ }").AddDatabaseOption());
            Assert.Throws<DatabaseException>(() => Services("{ \"ConnectionStrings\": { \"ConnectionString\": \"\" } }").AddDatabaseOption());
        }

        [Fact]
        public void AddEntityDbContextResolvesTheContextWithTheBuiltOptions()
        {
            // The builder supplies the connection string, so the empty settings file is never
            // consulted for it.
            var services = Services("{ }").AddEntityDbContext<SchoolContext>(o => { o.ConnectionString = Main; return o; }, PelvoNia.Web.Extension.LifeTime.Scope);
            using var scope = services.BuildServiceProvider().CreateScope();

            var context = scope.ServiceProvider.GetRequiredService<SchoolContext>();

            // Scope lifetime means the same instance within one scope.
            Assert.Same(context, scope.ServiceProvider.GetRequiredService<SchoolContext>());
            Assert.Equal(Main, context.Database._options.ConnectionString);
        }

        [Fact]
        public void AddEntityDbContextFromRuntimeRegistersTheAssemblysContext()
        {
            // An assembly holding exactly one DbContext subclass: ContextType(DatabaseOptions o) : base(o).
            var type = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("RuntimeContexts"), AssemblyBuilderAccess.Run)
                .DefineDynamicModule("RuntimeContexts").DefineType("RuntimeContext", TypeAttributes.Public, typeof(DbContext));
            // The emitted constructor loads this and the options argument, then calls DbContext's
            // constructor with them, matching what the container needs.
            var il = type.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, new[] { typeof(DatabaseOptions) }).GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Call, typeof(DbContext).GetConstructor(new[] { typeof(DatabaseOptions) }));
            il.Emit(OpCodes.Ret);
            var contextType = type.CreateType();

            var services = Services($"{{ \"ConnectionStrings\": {{ \"ConnectionString\": \"{Main}\" }} }}").AddEntityDbContextFromRuntime(contextType.Assembly);
            var context = (DbContext)services.BuildServiceProvider().GetRequiredService(contextType);

            Assert.Equal(Main, context.Database._options.ConnectionString);
            // An assembly with no DbContext subclass throws instead of registering nothing.
            Assert.Throws<DatabaseException>(() => Services("{ }").AddEntityDbContextFromRuntime(typeof(string).Assembly));
        }

        private class Marker { }

        [Fact]
        public void ReplaceServiceAddsOrReplacesTheOneRegistration()
        {
            // The first call adds the instance because no Marker registration exists yet.
            Marker first = new(), second = new();
            var services = new ServiceCollection().ReplaceService(first, PelvoNia.Web.Extension.LifeTime.Scope);
            Assert.Same(first, services.BuildServiceProvider().CreateScope().ServiceProvider.GetRequiredService<Marker>());

            services.ReplaceService(second, PelvoNia.Web.Extension.LifeTime.Transient);

            // After the second call only one Marker descriptor remains, now Transient, so
            // resolving from the root provider is allowed and returns the new instance.
            var descriptor = Assert.Single(services, d => d.ServiceType == typeof(Marker));
            Assert.Equal(ServiceLifetime.Transient, descriptor.Lifetime);
            Assert.Same(second, services.BuildServiceProvider().GetRequiredService<Marker>());
        }
    }
}
