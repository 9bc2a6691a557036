using PelvoNia.Configuration;
using PelvoNia.EntityFramework;
using PelvoNia.Account;
using PelvoNia.Mail;
using PelvoNia.Web.TELLETIX.Authentication.Payload;
using PelvoNia.Web.TELLETIX.Authentication.Token;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc.Authorization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace PelvoNia.Web.TELLETIX.Authentication.Extension;

/// <summary>
/// Registers JWT token services, the user database and token authorization.
/// </summary>
public static class TokenAuthExtension
{
    /// <summary>
    /// add jwt token service
    /// </summary>
    /// <param name="services"><see cref="IServiceCollection"/></param>
    /// <param name="configuration"><see cref="IConfiguration"/></param>
    /// <param name="accountConfigurationOptions"><see cref="AccountConfigurationOptions"/></param>
    /// <param name="options"></param>
    /// <typeparam name="TUser"><see cref="UserIdentity"/></typeparam>
    /// <typeparam name="TPayload"><see cref="Payload.PayloadToken"/></typeparam>
    /// <returns><see cref="IServiceCollection"/></returns>
    public static IServiceCollection AddTokenAuthentication<TUser, TPayload>(this IServiceCollection services,
        IConfiguration configuration,
        AccountConfigurationOptions? accountConfigurationOptions, Action<AuthorizationOptions, IServiceProvider> options) where TUser : UserIdentity where TPayload : Payload.PayloadToken
    {
        // Without "Cookies.Name" the cookie is called "TELLETIX_Auth", and it is always marked
        // HttpOnly.
        var name = configuration["Cookies.Name"];
        var cookieName = "TELLETIX_Auth";
        if (name != null)
        {
            cookieName = name;
        }

        accountConfigurationOptions ??= new AccountConfigurationOptions();
        accountConfigurationOptions.Cookies = new CookiesConfiguration()
        {
            CookieName = cookieName,
            HttpOnly = true
        };
        
        // Returns this single instance from every scope, and it is the same object handed to the
        // token configuration below.
        services.AddScoped<AccountConfigurationOptions>(serviceProvider => accountConfigurationOptions);
        services.AddScoped<TokenContext<TPayload>>();
        services.AddScoped<JwtToken>();
        services.AddScoped<IJwtToken, JwtTokenService<TPayload>>();
        services.AddScoped<IPayloadToken<TPayload>, PayloadService<TPayload>>();
        // Read before the token configuration, which needs the mail options; a missing section
        // throws.
        var mailOptions = configuration.Get<EmailOptions>(".EmailOption");
        if (mailOptions == null)
            throw  new Exception("the email option can not be found in appsettings.json file. include email option to enable email service");
        // configure token authentication
        TokenConfiguration.ConfigureToken<TUser, TPayload>(services, accountConfigurationOptions, mailOptions, options);

        // configure identity context
        services.AddDbContext<ApplicationContext<TUser>>((serviceProvider, optionsBuilder) =>
        {
            // Runs each time the context options are built and reads DatabaseOptions from the
            // scope building them, so it must be registered or this line throws.
            var connectionString = serviceProvider.GetService<DatabaseOptions>().ConnectionString;
            // 500000 seconds is almost six days, ten times the identity setup's timeout.
            optionsBuilder.UseSqlServer(connectionString, 
                builder => builder.CommandTimeout(500000));
        }, ServiceLifetime.Scoped, ServiceLifetime.Scoped);
        return services;
    }

    /// <summary>
    /// configure jwt token authorization middleware;
    /// </summary>
    /// <param name="builder"><see cref="IApplicationBuilder"/></param>
    /// <typeparam name="TPayload"><see cref="Payload.PayloadToken"/></typeparam>
    /// <returns><see cref="IApplicationBuilder"/></returns>
    public static IApplicationBuilder UseGlobalToken<TPayload>(this IApplicationBuilder builder) where TPayload: Payload.PayloadToken
        => builder.UseMiddleware<GlobalTokenMiddleware<TPayload>>();
}
