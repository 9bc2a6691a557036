/*
 * Registers web API authentication. It builds fresh account options whose cookie name comes from
 * the "Cookies.Name" setting and registers them as a scoped service. It requires email settings,
 * then hands the options, mail settings and the optional authorization callback to the web API
 * configuration.
 */
using PelvoNia.Configuration;
using PelvoNia.Account;
using PelvoNia.Mail;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;

namespace PelvoNia.Web.TELLETIX.Authentication.Extension;

public static class WebApiAuthExtension
{
    /// <summary>
    /// add web api authentication
    /// </summary>
    /// <param name="services"><see cref="IServiceCollection"/></param>
    /// <param name="configuration"><see cref="IConfiguration"/></param>
    /// <param name="options"></param>
    /// <returns><see cref="IServiceCollection"/></returns>
    public static IServiceCollection AddWebApiAuthentication(this IServiceCollection services, IConfiguration configuration,
        Action<AuthorizationOptions, IServiceProvider> options = null)
    {
        // No options can be supplied by the caller, so a new object is always created.
        var accountOptions = new AccountConfigurationOptions();
        var name = configuration["Cookies.Name"];
        // Uses the same "TELLETIX_Auth" default and HttpOnly flag as the token setup.
        var cookieName = "TELLETIX_Auth";
        if (name != null)
        {
            cookieName = name;
        }

        accountOptions.Cookies = new CookiesConfiguration()
        {
            CookieName = cookieName,
            HttpOnly = true
        };
        
        services.AddScoped<AccountConfigurationOptions>(serviceProvider => accountOptions);
        var mailOptions = configuration.Get<EmailOptions>(".EmailOption");
        // Absent email settings throw before ConfigureWebApi runs, although the account options
        // are already registered by then.
        if (mailOptions == null)
            throw  new Exception("the email option can not be found in appsettings.json file. include email option to enable email service");
        
        // options may still be null here, since that is its default.
        WebApiConfiguration.ConfigureWebApi(services, accountOptions, mailOptions, options);
        return services;
    }
}
