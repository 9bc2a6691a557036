/*
 * Registers cookie-based identity authentication for a user type. It settles the cookie name from
 * configuration and stores the account options as a scoped service. It then requires email
 * settings and registers a SQL Server ApplicationContext<TUser> and the account context service.
 * Finally it passes the options and mail settings to the identity configuration. The connection
 * string is read once, at registration, from the DatabaseOptions passed in.
 */
using PelvoNia.Configuration;
using PelvoNia.EntityFramework;
using PelvoNia.Account;
using PelvoNia.Mail;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace PelvoNia.Web.TELLETIX.Authentication.Extension;

public static class IdentityAuthExtension
{
    /// <summary>
    /// adds identity authentication
    /// </summary>
    /// <typeparam name="TUser"><see cref="UserIdentity"/></typeparam>
    /// <param name="services"><see cref="IServiceCollection"/></param>
    /// <param name="configuration"><see cref="IConfiguration"/></param>
    /// <param name="databaseOptions"><see cref="DatabaseOptions"/></param>
    /// <param name="accountConfigurationOptions"><see cref="AccountConfigurationOptions"/></param>
    /// <returns><see cref="IServiceCollection"/></returns>
    public static IServiceCollection AddIdentityAuthentication<TUser>(this IServiceCollection services,
        IConfiguration configuration, DatabaseOptions databaseOptions, AccountConfigurationOptions? accountConfigurationOptions = null) where TUser : UserIdentity
    {
        // When "Cookies.Name" is absent the cookie falls back to "AspNetTELLETIX_Cookies"; token and
        // API setups use a different default.
        var name = configuration["Cookies.Name"];
        var cookieName = "AspNetTELLETIX_Cookies";
        var connectionString = databaseOptions.ConnectionString;
        if (name != null)
        {
            cookieName = name;
        }

        // Options supplied by the caller are kept, but their Cookies setting is always replaced
        // with the resolved name.
        accountConfigurationOptions ??= new AccountConfigurationOptions();
        accountConfigurationOptions.Cookies = new CookiesConfiguration()
        {
            CookieName = cookieName
        };
        
        // The factory returns the same captured instance for every scope, so all scopes share one
        // options object.
        services.AddScoped<AccountConfigurationOptions>(serviceProvider => accountConfigurationOptions);

        var accountConfiguration = new AccountConfiguration<ApplicationContext<TUser>, TUser>();
        // Missing email settings stop startup with an exception before the database context and
        // identity services are registered.
        var mailOptions = configuration.Get<EmailOptions>(".EmailOption");
        if (mailOptions == null)
            throw  new Exception("the email option can not be found in appsettings.json file. include email option to enable email service");
        services.AddDbContext<ApplicationContext<TUser>>(optionsBuilder =>
        {
            
            // The command timeout is in seconds, so 50000 allows about 13.9 hours per command.
            optionsBuilder.UseSqlServer(connectionString, 
                builder => builder.CommandTimeout(50000));
        }, ServiceLifetime.Scoped, ServiceLifetime.Scoped);
        //account service
        services.AddScoped(typeof(PelvoNia.Account.AccountService.IAccountContext<>), typeof(PelvoNia.Account.AccountService.AccountContext<>));
        Thread.Sleep(100);
        // configure identity authentication
        Identity.IdentityConfiguration.ConfigureIdentity<TUser>(services, accountConfigurationOptions, mailOptions);
        return services;
    }
}
