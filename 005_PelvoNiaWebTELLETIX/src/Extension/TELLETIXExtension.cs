namespace PelvoNia.Web.TELLETIX.Extension;

using PelvoNia.Web.Extension;
using PelvoNia.Account;
using Microsoft.Extensions.Hosting;
using PelvoNia.Configuration;
using PelvoNia.Web.Security;
using System.IO;
using Microsoft.Extensions.DependencyInjection;
using System.Reflection;
using PelvoNia.Web.TELLETIX.Authentication;
using Microsoft.AspNetCore.Http;
using PelvoNia.Web.TELLETIX.Authentication.Extension;
using Microsoft.AspNetCore.Routing;
using PelvoNia.Web.TELLETIX;
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using PelvoNia.Web.TELLETIX.Http;
using System.Security.Claims;
using PelvoNia.EntityFramework;
using PelvoNia.Web.TELLETIX.Services;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;

/// <summary>
/// Startup wiring. The Add methods run on the service collection and the Use methods run on the
/// built endpoint builder.
/// </summary>
public static class TELLETIXExtension
{
    /// <summary>
    /// Register TELLETIX services(AddSecurity,AddApiRequest,AddDatabaseOption,AddDateFormat,AddEntityDbContextFromRuntime,AddRuntimeService) and AddIdentityAuthentication
    /// </summary>
    /// <typeparam name="TUser"></typeparam>
    /// <param name="services"></param>
    /// <param name="accountConfigurationOptions"></param>
    /// <returns></returns>
    public static IServiceCollection AddTELLETIX<TUser>(this IServiceCollection services, AccountConfigurationOptions accountConfigurationOptions = null) where TUser : UserIdentity
    {
        // Both GetEntryAssembly and the working directory decide what is scanned and which
        // appsettings.json is loaded. Running from another directory changes the configuration
        // file.
        var entryAssembly = Assembly.GetEntryAssembly();

        var configuration = new Configuration(new ConfigurationOption
        {
            ConfigurationPath = Path.Combine(Directory.GetCurrentDirectory(), "appsettings.json")
        });

        // The factory returns one shared instance, so every scope sees the same configuration
        // despite the scoped registration.
        services.AddScoped<IConfiguration>(x => configuration);

        // add security
        services.AddSecurity();

        // add Http context accessor
        services.AddHttpContextAccessor();

        // add other service
        services.AddApiRequest();

        // database configuration
        services.AddDatabaseOption();

        // Register Date Format
        services.AddDateFormat(configuration);

        // Register database contexts from entry assembly
        services.AddEntityDbContextFromRuntime(entryAssembly);

        // resolve database options
        var databaseOption = services.BuildServiceProvider().CreateScope().ServiceProvider.GetService<DatabaseOptions>();


        // Register AddIdentityAuthentication
        services.AddIdentityAuthentication<TUser>(configuration, databaseOption, accountConfigurationOptions);

        // register runtime services from entry assembly
        services.AddRuntimeService(entryAssembly);

        return services;
    }

    /// <summary>
    /// Register TELLETIX services(AddSecurity,AddApiRequest,AddDatabaseOption,AddDateFormat,AddRuntimeService) and AddWebApiAuthentication
    /// </summary>
    /// <param name="services"></param>
    /// <returns></returns>
    public static IServiceCollection AddWebApiTELLETIX(this IServiceCollection services)
    {
        var entryAssembly = Assembly.GetEntryAssembly();

        var configuration = new Configuration(new ConfigurationOption
        {
            ConfigurationPath = Path.Combine(Directory.GetCurrentDirectory(), "appsettings.json")
        });

        services.AddScoped<IConfiguration>(x => configuration);

        // add security
        services.AddSecurity();

        // add Http context accessor
        services.AddHttpContextAccessor();

        // add other service
        services.AddApiRequest();

        services.AddDatabaseOption();

        // Register web api authentication
        services.AddWebApiAuthentication(configuration,(policy,sp) =>
        {
            // Requests an authenticated user on the WebApiTokenScheme for every endpoint using the
            // default policy.
            policy.DefaultPolicy = new AuthorizationPolicyBuilder("WebApiTokenScheme").RequireAuthenticatedUser().Build();
        });


        // Register Date Format
        services.AddDateFormat(configuration);

        // register runtime services from entry assembly
        services.AddRuntimeService(entryAssembly);

        return services;
    }

    public static IServiceCollection AddMemoryCleanUp(this IServiceCollection services)
    {
        services.AddMemoryCache();

        services.AddSingleton<MemoryLimit>();

        services.AddHostedService<MemoryCleanupService>();

        return services;
    }

    /// <summary>
    /// Registers routes and then creates the account tables through a scope that is never disposed.
    /// ApplicationContext&lt;TUser&gt; must already be registered, which AddTELLETIX arranges.
    /// </summary>
    public static IEndpointRouteBuilder UseTELLETIX<TUser>(this IEndpointRouteBuilder endpoint) where TUser : UserIdentity
    {
        var entryAssembly = Assembly.GetEntryAssembly();

        // register route service for mvc controller
        RouteService.RegisterAllServiceAsRoute(entryAssembly, endpoint);

        var applicationContext = endpoint.ServiceProvider.CreateScope().ServiceProvider.GetRequiredService<ApplicationContext<TUser>>();

        applicationContext.CreateAccountTables();

        return endpoint;
    }

    public static IEndpointRouteBuilder UseTELLETIXApi(this IEndpointRouteBuilder endpoint)
    {
        var entryAssembly = Assembly.GetEntryAssembly();

        // register route service for mvc controller
        RouteService.RegisterAllServiceAsRoute(entryAssembly, endpoint);

        return endpoint;
    }

    /// <summary>
    /// Creates the account tables only, without registering routes.
    /// </summary>
    public static IEndpointRouteBuilder UseAuth<TUser>(this IEndpointRouteBuilder endpoint) where TUser : UserIdentity
    {
        var applicationContext = endpoint.ServiceProvider.CreateScope().ServiceProvider.GetRequiredService<ApplicationContext<TUser>>();

        applicationContext.CreateAccountTables();

        return endpoint;
    }
}
